using System.Windows.Forms;

namespace AlsaZa
{
    /// <summary>
    /// The progress control of Form1 (Alert): the demo trail message, the status of the item in
    /// work and a progress bar, which is in Marquee style at rest.
    /// </summary>
    public class ProgressAlert : UserControl
    {
        readonly Label lblTrailMessage = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 20 };
        readonly Label lblStatus = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 20 };
        readonly ProgressBar progressBar = new ProgressBar { Dock = DockStyle.Top, Style = ProgressBarStyle.Marquee };

        public ProgressAlert()
        {
            Controls.Add(progressBar);
            Controls.Add(lblStatus);
            Controls.Add(lblTrailMessage);
        }

        public string trailMessage1
        {
            get { return lblTrailMessage.Text; }
            set { lblTrailMessage.Text = value; }
        }

        public string prStatus
        {
            get { return lblStatus.Text; }
            set { lblStatus.Text = value; }
        }

        public int ProgressMaximumValue
        {
            get { return progressBar.Maximum; }
            set { progressBar.Maximum = value; }
        }

        public int ProgressValue
        {
            get { return progressBar.Value; }
            set { progressBar.Value = value; }
        }

        public ProgressBarStyle ProgressStyle
        {
            get { return progressBar.Style; }
            set { progressBar.Style = value; }
        }
    }
}
