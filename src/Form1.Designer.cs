namespace AlsaZa
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblSourceFolder = new System.Windows.Forms.Label();
            this.txtSourceFolder = new System.Windows.Forms.TextBox();
            this.btnLoadFolder = new System.Windows.Forms.Button();
            this.treeViewMailFolder = new System.Windows.Forms.TreeView();
            this.EmailViewer = new System.Windows.Forms.WebBrowser();
            this.lblTarget = new System.Windows.Forms.Label();
            this.cmbTarget = new System.Windows.Forms.ComboBox();
            this.lblOutputFolder = new System.Windows.Forms.Label();
            this.txtOutputFolder = new System.Windows.Forms.TextBox();
            this.btnConvert = new System.Windows.Forms.Button();
            this.Alert = new AlsaZa.ProgressAlert();
            this.CQmekE30J5 = new System.Windows.Forms.Label();
            this.A5Ces61NGI = new System.Windows.Forms.Label();
            this.MMCeOdL5n4 = new System.Windows.Forms.Label();
            this.K5BeJOoDXl = new System.Windows.Forms.Label();
            this.crBeXSwCfi = new System.Windows.Forms.Label();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // lblSourceFolder
            // 
            this.lblSourceFolder.AutoSize = true;
            this.lblSourceFolder.Location = new System.Drawing.Point(12, 15);
            this.lblSourceFolder.Text = "Source folder:";
            // 
            // txtSourceFolder
            // 
            this.txtSourceFolder.Location = new System.Drawing.Point(110, 12);
            this.txtSourceFolder.Size = new System.Drawing.Size(560, 20);
            // 
            // btnLoadFolder
            // 
            this.btnLoadFolder.Location = new System.Drawing.Point(680, 10);
            this.btnLoadFolder.Size = new System.Drawing.Size(100, 23);
            this.btnLoadFolder.Text = "Load";
            this.btnLoadFolder.Click += new System.EventHandler(this.btnLoadFolder_Click);
            // 
            // treeViewMailFolder
            // 
            this.treeViewMailFolder.CheckBoxes = true;
            this.treeViewMailFolder.Location = new System.Drawing.Point(12, 42);
            this.treeViewMailFolder.Size = new System.Drawing.Size(300, 330);
            // 
            // EmailViewer
            // 
            this.EmailViewer.Location = new System.Drawing.Point(322, 42);
            this.EmailViewer.Size = new System.Drawing.Size(458, 330);
            // 
            // lblTarget
            // 
            this.lblTarget.AutoSize = true;
            this.lblTarget.Location = new System.Drawing.Point(12, 385);
            this.lblTarget.Text = "Save as:";
            // 
            // cmbTarget
            // 
            this.cmbTarget.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTarget.Items.AddRange(new object[] { ".pst", ".eml", ".oft", ".rtf", ".msg", ".mbox", ".html" });
            this.cmbTarget.Location = new System.Drawing.Point(110, 382);
            this.cmbTarget.Size = new System.Drawing.Size(100, 21);
            // 
            // lblOutputFolder
            // 
            this.lblOutputFolder.AutoSize = true;
            this.lblOutputFolder.Location = new System.Drawing.Point(220, 385);
            this.lblOutputFolder.Text = "Output folder:";
            // 
            // txtOutputFolder
            // 
            this.txtOutputFolder.Location = new System.Drawing.Point(310, 382);
            this.txtOutputFolder.Size = new System.Drawing.Size(360, 20);
            // 
            // btnConvert
            // 
            this.btnConvert.Location = new System.Drawing.Point(680, 380);
            this.btnConvert.Size = new System.Drawing.Size(100, 23);
            this.btnConvert.Text = "Convert";
            this.btnConvert.Click += new System.EventHandler(this.btnConvert_Click);
            // 
            // Alert
            // 
            this.Alert.Location = new System.Drawing.Point(12, 412);
            this.Alert.Size = new System.Drawing.Size(768, 70);
            // 
            // CQmekE30J5
            // 
            this.CQmekE30J5.AutoSize = true;
            this.CQmekE30J5.Location = new System.Drawing.Point(12, 492);
            this.CQmekE30J5.Text = "Demo Version";
            this.CQmekE30J5.Visible = false;
            // 
            // A5Ces61NGI
            // 
            this.A5Ces61NGI.AutoSize = true;
            this.A5Ces61NGI.Location = new System.Drawing.Point(110, 492);
            this.A5Ces61NGI.Text = "Only 30 Email Per Folder";
            this.A5Ces61NGI.Visible = false;
            // 
            // MMCeOdL5n4
            // 
            this.MMCeOdL5n4.AutoSize = true;
            this.MMCeOdL5n4.Location = new System.Drawing.Point(270, 492);
            this.MMCeOdL5n4.Text = "will be Converted";
            this.MMCeOdL5n4.Visible = false;
            // 
            // K5BeJOoDXl
            // 
            this.K5BeJOoDXl.AutoSize = true;
            this.K5BeJOoDXl.Location = new System.Drawing.Point(390, 492);
            this.K5BeJOoDXl.Text = "in the Demo Version.";
            this.K5BeJOoDXl.Visible = false;
            // 
            // crBeXSwCfi
            // 
            this.crBeXSwCfi.AutoSize = true;
            this.crBeXSwCfi.Location = new System.Drawing.Point(530, 492);
            this.crBeXSwCfi.Text = "Activate to convert every message.";
            this.crBeXSwCfi.Visible = false;
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // Form1
            // 
            this.ClientSize = new System.Drawing.Size(792, 520);
            this.Controls.Add(this.lblSourceFolder);
            this.Controls.Add(this.txtSourceFolder);
            this.Controls.Add(this.btnLoadFolder);
            this.Controls.Add(this.treeViewMailFolder);
            this.Controls.Add(this.EmailViewer);
            this.Controls.Add(this.lblTarget);
            this.Controls.Add(this.cmbTarget);
            this.Controls.Add(this.lblOutputFolder);
            this.Controls.Add(this.txtOutputFolder);
            this.Controls.Add(this.btnConvert);
            this.Controls.Add(this.Alert);
            this.Controls.Add(this.CQmekE30J5);
            this.Controls.Add(this.A5Ces61NGI);
            this.Controls.Add(this.MMCeOdL5n4);
            this.Controls.Add(this.K5BeJOoDXl);
            this.Controls.Add(this.crBeXSwCfi);
            this.Name = "Form1";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblSourceFolder;
        internal System.Windows.Forms.TextBox txtSourceFolder;
        internal System.Windows.Forms.Button btnLoadFolder;
        internal System.Windows.Forms.TreeView treeViewMailFolder;
        private System.Windows.Forms.WebBrowser EmailViewer;
        private System.Windows.Forms.Label lblTarget;
        internal System.Windows.Forms.ComboBox cmbTarget;
        private System.Windows.Forms.Label lblOutputFolder;
        internal System.Windows.Forms.TextBox txtOutputFolder;
        internal System.Windows.Forms.Button btnConvert;
        internal AlsaZa.ProgressAlert Alert;
        internal System.Windows.Forms.Label CQmekE30J5;
        internal System.Windows.Forms.Label A5Ces61NGI;
        internal System.Windows.Forms.Label MMCeOdL5n4;
        internal System.Windows.Forms.Label K5BeJOoDXl;
        internal System.Windows.Forms.Label crBeXSwCfi;
        internal System.ComponentModel.BackgroundWorker backgroundWorker1;
    }
}
