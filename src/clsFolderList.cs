using System.Collections.Generic;
using System.Windows.Forms;

namespace AlsaZa
{
    /// <summary>A source folder: its node in the tree and, while it is converted, its messages.</summary>
    public class clsFolderList
    {
        public TreeNode TreeNode;
        public List<Mime> MessageList;
        public List<clsMessageHeader> MessageHeaderList;
    }

    /// <summary>One entry per message of a folder; DoWork reads only how many there are.</summary>
    public class clsMessageHeader
    {
    }
}
