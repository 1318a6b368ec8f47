using System.Windows.Forms;

namespace AlsaZa
{
    /// <summary>The product's details as its assembly states them.</summary>
    public class clsProductDetails
    {
        public string pd_title = Application.ProductName;
    }
}
