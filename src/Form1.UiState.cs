/*
 * Switches the form's controls between working, idle and licensing states. Worker_Begin shows a
 * wait cursor, sets the progress bar to blocks and disables the mail-folder tree; Worker_Complete
 * reverses each step and returns the bar to marquee. software_activation_check records demo or
 * full mode in a string field that settrialmessage reads afterwards, so the check must run first.
 */
using System.Windows.Forms;

namespace AlsaZa
{
    public partial class Form1 : Form
    {
        void Worker_Cancel()
        {
            Alert.ProgressStyle = ProgressBarStyle.Blocks;
            // ExpandAll opens every node currently in the tree.
            treeViewMailFolder.ExpandAll();
        }

        void Worker_Begin()
        {
            this.Cursor = Cursors.WaitCursor;
            Alert.ProgressStyle = ProgressBarStyle.Blocks;
            treeViewMailFolder.Enabled = false;
        }

        void Worker_Complete()
        {
            treeViewMailFolder.Enabled = true;
            this.Cursor = Cursors.Default;
            Alert.ProgressStyle = ProgressBarStyle.Marquee;
        }

        void Progress_Canceled()
        {
            Alert.ProgressStyle = ProgressBarStyle.Marquee;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] void software_activation_check()
        {
            // A false result selects demo mode, adding a title suffix and showing five controls; a
            // true result hides the same five.
            if (!software_activation())
            {
                vkby1diY1N = "DemoVersion";
                this.Text = LU1yWYbIss.pd_title + " - Demo Version";
                CQmekE30J5.Visible = true;
                A5Ces61NGI.Visible = true;
                MMCeOdL5n4.Visible = true;
                K5BeJOoDXl.Visible = true;
                crBeXSwCfi.Visible = true;
            }
            else
            {
                vkby1diY1N = "FullVersion";
                this.Text = LU1yWYbIss.pd_title + " - Full Version";
                CQmekE30J5.Visible = false;
                A5Ces61NGI.Visible = false;
                MMCeOdL5n4.Visible = false;
                K5BeJOoDXl.Visible = false;
                crBeXSwCfi.Visible = false;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] void settrialmessage()
        {
            // Compares with the exact string written by software_activation_check; any other
            // value, including null before the check runs, clears the message.
            if (vkby1diY1N == "DemoVersion")
            {
                Alert.trailMessage1 = "Software is running in Demo Version";
            }
            else
            {
                Alert.trailMessage1 = "";
            }

            // The tree remains disabled until Worker_Complete re-enables it.
            treeViewMailFolder.Enabled = false;
        }

        static void Frm_FormClosed(object sender, FormClosedEventArgs arg) {}

        static void Convert_FormClosed(object sender, FormClosedEventArgs arg) {}

        void Progress_Reset()
        {
            Alert.ProgressStyle = ProgressBarStyle.Marquee;
        }

        void Tree_BeginUpdate()
        {
            // Redrawing stays suspended until a matching EndUpdate call; pair every begin with an
            // end.
            treeViewMailFolder.BeginUpdate();
        }

        void Tree_EndUpdate()
        {
            treeViewMailFolder.EndUpdate();
        }

        void SourceTree_BeginUpdate()
        {
            // Acts on the same tree as Tree_BeginUpdate, so the two pairs share one update count.
            treeViewMailFolder.BeginUpdate();
        }

        void SourceTree_EndUpdate()
        {
            treeViewMailFolder.EndUpdate();
        }
    }
}
