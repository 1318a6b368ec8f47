using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlsaZa.Tests
{
    /// <summary>Runs Form1 as the program does, shown on a UI thread, and drives it
    /// through its controls.</summary>
    static class FormRun
    {
        // Mono's Windows Forms pumps one UI thread well, so every form of the run lives on this one.
        static readonly BlockingCollection<Action> uiWork = new BlockingCollection<Action>();

        static FormRun()
        {
            var thread = new Thread(() =>
            {
                foreach (var work in uiWork.GetConsumingEnumerable())
                    work();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void With(Action<Form1> body)
        {
            Exception error = null;
            using (var finished = new ManualResetEventSlim())
            {
                uiWork.Add(() =>
                {
                    try
                    {
                        using (var form = new Form1())
                        {
                            form.Show();
                            body(form);
                        }
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finished.Set();
                });
                finished.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Types the folder, presses Load and ticks the folders named by their path
        /// below it ("" for the folder itself).</summary>
        public static void Load(Form1 form, string folder, params string[] ticked)
        {
            form.txtSourceFolder.Text = folder;
            form.btnLoadFolder.PerformClick();
            foreach (var v in form.FolderCollection)
                v.TreeNode.Checked = ticked.Contains(v.TreeNode.FullPath.Substring(folder.Length));
        }

        /// <summary>Chooses the target and output folder, presses Convert and waits for the run
        /// to complete.</summary>
        public static void Convert(Form1 form, string target, string output)
        {
            bool done = false;
            form.backgroundWorker1.RunWorkerCompleted += (s, e) => done = true;
            form.cmbTarget.SelectedItem = target;
            form.txtOutputFolder.Text = output;
            MessageBoxes.Clear();
            using (var closer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                closer.Tick += (s, e) => CloseMessageBoxes();
                closer.Start();
                form.btnConvert.PerformClick();
                for (var until = DateTime.Now.AddSeconds(15); !done && DateTime.Now < until; Thread.Sleep(10))
                    Application.DoEvents();
            }
            Assert.True(done, "the run did not complete");
        }

        /// <summary>The texts of the message boxes that the last Convert showed; each is closed as
        /// a user presses OK.</summary>
        public static readonly List<string> MessageBoxes = new List<string>();
        static readonly HashSet<Form> closedBoxes = new HashSet<Form>();

        static void CloseMessageBoxes()
        {
            foreach (var box in Application.OpenForms.Cast<Form>().Where(f => !(f is Form1) && closedBoxes.Add(f)).ToArray())
            {
                // Mono's message box keeps its text in this field; its Text is the caption.
                var text = box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                MessageBoxes.Add((string)text?.GetValue(box) ?? box.Text);
                box.BeginInvoke(new Action(box.Close));
            }
        }

        public static string NewFolder(params string[] subFolders)
        {
            var folder = Path.Combine(Path.GetTempPath(), "alsaza-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (var sub in subFolders)
                Directory.CreateDirectory(Path.Combine(folder, sub));
            return folder;
        }

        /// <summary>Writes a message with a text body and a named attachment, or with the MIME
        /// body given.</summary>
        public static void WriteEml(string folder, string subject, string mimeBody = null)
        {
            File.WriteAllText(Path.Combine(folder, Guid.NewGuid().ToString("N") + ".eml"),
                "From: Alice <alice@example.com>\r\nTo: Bob <bob@example.com>\r\nSubject: " + subject
                + "\r\nDate: Tue, 1 Dec 2026 10:00:00 +0000\r\nMIME-Version: 1.0\r\n"
                + (mimeBody ?? "Content-Type: multipart/mixed; boundary=\"b\"\r\n\r\n--b\r\nContent-Type: text/plain\r\n\r\nText of "
                    + subject + "\r\nFrom the start of a line.\r\n--b\r\nContent-Type: application/octet-stream\r\n"
                    + "Content-Disposition: attachment; filename=\"a.bin\"\r\nContent-Transfer-Encoding: base64\r\n\r\nAAEC\r\n--b--\r\n"));
        }
    }
}
