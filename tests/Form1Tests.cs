/*
 * Drives Form1 end to end: each test builds source folders of EML files with FormRun, loads a root
 * into the tree with the paths to tick, converts to one target and then checks what was written to
 * the output folder. The form is reached only inside the lambda given to FormRun.With, while
 * checks on files and on FormRun.MessageBoxes, the boxes a run reported, mostly come after it.
 * Outputs are read back with MimeKit, OpenMcdf and MsgKit, so the tests check each format's
 * content, not only file names. ConvertTwo and Decoded are shared helpers at the end.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MimeKit;
using OpenMcdf;
using Xunit;

namespace AlsaZa.Tests
{
    public class Form1Tests
    {
        [Fact]
        public void Starts_in_demo_mode_and_shows_the_trail_message_on_convert()
        {
            FormRun.With(form =>
            {
                // A fresh form is in demo mode: its title ends with the demo suffix, and all five
                // demo labels, hidden in the designer, are shown.
                Assert.EndsWith(" - Demo Version", form.Text);
                Assert.All(new Control[] { form.CQmekE30J5, form.A5Ces61NGI, form.MMCeOdL5n4, form.K5BeJOoDXl, form.crBeXSwCfi }, c => Assert.True(c.Visible));
                // Deleted first so the check below sees a file written by this run, not one left
                // by an earlier run; File.Delete does nothing when the file is absent.
                var bodyPage = Path.Combine(Application.StartupPath, "temp", "BodyEmpty.txt");
                File.Delete(bodyPage);

                // An empty source folder is enough: the run still shows the trail message and
                // writes the body page.
                FormRun.Convert(form, ".eml", FormRun.NewFolder());

                Assert.Equal("Software is running in Demo Version", form.Alert.trailMessage1);
                Assert.Contains("only attachments", File.ReadAllText(bodyPage));
                // A finished run leaves the tree enabled again and the bar back in Marquee style,
                // the control's resting style.
                Assert.True(form.treeViewMailFolder.Enabled);
                Assert.Equal(ProgressBarStyle.Marquee, form.Alert.ProgressStyle);
            });
        }

        [Fact]
        public void Load_shows_the_folder_tree_and_one_entry_per_folder()
        {
            var root = FormRun.NewFolder("Inbox", Path.Combine("Inbox", "Work"), "Sent");
            FormRun.With(form =>
            {
                // Loading twice must replace, not add to, the tree and FolderCollection: one top
                // node and four entries, one per folder including the root.
                FormRun.Load(form, root);
                FormRun.Load(form, root);

                var top = form.treeViewMailFolder.Nodes.Cast<TreeNode>().Single();
                Assert.Equal(root, top.Text);
                Assert.Equal(new[] { "Inbox", "Sent" }, top.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(root + @"\Inbox\Work", top.Nodes[0].Nodes[0].FullPath);
                // Sorted because the test fixes which folders FolderCollection holds, not their
                // order.
                Assert.Equal(new[] { root, root + @"\Inbox", root + @"\Inbox\Work", root + @"\Sent" },
                    form.FolderCollection.Select(v => v.TreeNode.FullPath).OrderBy(p => p));
            });
        }

        [Fact]
        public void Eml_mirrors_the_ticked_folders_only()
        {
            var root = FormRun.NewFolder("Inbox", Path.Combine("Inbox", "Work"), "Sent");
            FormRun.WriteEml(root, "Root");
            FormRun.WriteEml(Path.Combine(root, "Inbox", "Work"), "Work");
            // Inbox gets two messages with the same subject, to show how a repeated name is
            // numbered.
            foreach (var folder in new[] { "Inbox", "Inbox", "Sent" })
                FormRun.WriteEml(Path.Combine(root, folder), folder + " 1");
            var output = FormRun.NewFolder();

            FormRun.With(form =>
            {
                // Ticks the root, Inbox and Work by their paths below the root; Sent stays
                // unticked, so no Sent folder is made.
                FormRun.Load(form, root, "", @"\Inbox", @"\Inbox\Work");
                FormRun.Convert(form, ".eml", output);
            });

            // A folder of one message, the root too, lands in its own folder; a repeated subject is numbered.
            Assert.Equal(new[] { "Root.eml" }, Directory.GetFiles(output).Select(Path.GetFileName));
            Assert.Equal(new[] { "Inbox 1 (2).eml", "Inbox 1.eml" }, Directory.GetFiles(Path.Combine(output, "Inbox")).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { "Work.eml" }, Directory.GetFiles(Path.Combine(output, "Inbox", "Work")).Select(Path.GetFileName));
            Assert.False(Directory.Exists(Path.Combine(output, "Sent")));
            Assert.Empty(FormRun.MessageBoxes);
            var message = MimeMessage.Load(Path.Combine(output, "Inbox", "Inbox 1.eml"));
            Assert.Equal("Inbox 1", message.Subject);
            Assert.Equal("alice@example.com", message.From.Mailboxes.Single().Address);
            // The attachment that WriteEml's messages carry comes through byte for byte, compared
            // after decoding.
            Assert.Equal(new byte[] { 0, 1, 2 }, Decoded(message.Attachments.OfType<MimePart>().Single()));
        }

        [Fact]
        public void Msg_is_an_outlook_message_marked_read()
        {
            var output = ConvertTwo(".msg");

            var file = Path.Combine(output, "Two 1.msg");
            using (var root = RootStorage.OpenRead(file))
            using (var properties = root.OpenStream("__properties_version1.0"))
            {
                var entry = new byte[16];
                // Walks the 16-byte property entries after the 32-byte header until the
                // PR_MESSAGE_FLAGS tag, then checks the read bit in the value at offset 8.
                properties.Position = 32;
                while (properties.Read(entry, 0, 16) == 16 && System.BitConverter.ToUInt32(entry, 0) != 0x0E070003) { }
                Assert.Equal(1u, System.BitConverter.ToUInt32(entry, 8) & 1);
            }
            using (var msg = File.OpenRead(file))
            using (var eml = new MemoryStream())
            {
                // Turning the MSG back into EML shows the subject survived the conversion.
                MsgKit.Converter.ConvertMsgToEml(msg, eml);
                eml.Position = 0;
                Assert.Equal("Two 1", MimeMessage.Load(eml).Subject);
            }
        }

        [Fact]
        public void Mbox_is_a_one_message_mbox_with_from_lines_quoted()
        {
            var output = ConvertTwo(".mbox");

            var file = Path.Combine(output, "Two 1.mbox");
            var text = File.ReadAllText(file);
            // The day is padded to two places, so a single-digit day leaves two spaces after the
            // month, as the {2,2} field in WriteMbox writes it.
            Assert.StartsWith("From alice@example.com Tue Dec  1 10:00:00 2026\n", text);
            // Status: RO comes from the read flag the conversion sets on each message.
            Assert.Contains("\nStatus: RO\n", text);
            // A body line beginning with "From " is written with a leading '>', so an mbox reader
            // does not take it for the start of a new message.
            Assert.Contains("\n>From the start of a line.", text);
            using (var stream = File.OpenRead(file))
            {
                var parser = new MimeParser(stream, MimeFormat.Mbox);
                Assert.Equal("Two 1", parser.ParseMessage().Subject);
                // Reaching the end after one message proves the file holds exactly one entry.
                Assert.True(parser.IsEndOfStream);
            }
        }

        [Fact]
        public void Html_page_is_named_after_the_subject_and_escapes_the_text()
        {
            var output = ConvertTwo(".html");

            var html = File.ReadAllText(Path.Combine(output, "Two 1.html"));
            // The From header is HTML-encoded, so the address's angle brackets do not become
            // markup; a plain-text body goes inside pre.
            Assert.Contains("<b>From:</b> Alice &lt;alice@example.com&gt;", html);
            Assert.Contains("<pre>Text of Two 1", html);
        }

        [Fact]
        public void Demo_converts_30_messages_a_folder_against_the_full_count()
        {
            var root = FormRun.NewFolder();
            // 31 messages, one over the demo's limit of 30 a folder.
            for (int i = 1; i <= 31; i++)
                FormRun.WriteEml(root, "Capped " + i);
            var output = FormRun.NewFolder();

            FormRun.With(form =>
            {
                FormRun.Load(form, root, "");
                FormRun.Convert(form, ".eml", output);

                // The bar's maximum counts every message in the folder, while its value and the
                // last status stop at the 30th, the last one converted.
                Assert.Equal(31, form.Alert.ProgressMaximumValue);
                Assert.Equal(30, form.Alert.ProgressValue);
                Assert.StartsWith("Processing Item - Number: 30 Subject: Capped ", form.Alert.prStatus);
            });

            Assert.Equal(30, Directory.GetFiles(output).Length);
        }

        [Fact]
        public void Conversion_keeps_the_html_body_and_named_attachments_and_cleans_the_file_name()
        {
            var root = FormRun.NewFolder();
            // The subject holds each of the nine characters Windows forbids in file names, and
            // each becomes '-'; the body nests plain and HTML alternatives, an inline image with
            // no file name and a named text attachment.
            FormRun.WriteEml(root, "a/b\\c:d?e*f\"g<h>i|j",
                "Content-Type: multipart/mixed; boundary=\"m\"\r\n\r\n--m\r\nContent-Type: multipart/alternative; boundary=\"a\"\r\n\r\n"
                + "--a\r\nContent-Type: text/plain\r\n\r\nplain\r\n--a\r\nContent-Type: text/html\r\n\r\n<p>rich</p>\r\n--a--\r\n"
                + "--m\r\nContent-Type: image/png\r\nContent-Disposition: inline\r\n\r\nPNG\r\n"
                + "--m\r\nContent-Type: text/plain\r\nContent-Disposition: attachment; filename=\"kept.txt\"\r\n\r\nkept\r\n--m--\r\n");
            FormRun.WriteEml(root, "Text only", "Content-Type: text/plain\r\n\r\nonly text\r\n");
            // Without a Subject header this message is reported rather than written.
            File.WriteAllText(Path.Combine(root, "no-subject.eml"), "From: a@example.com\r\n\r\nno subject\r\n");
            var output = FormRun.NewFolder();

            FormRun.With(form =>
            {
                FormRun.Load(form, root, "");
                FormRun.Convert(form, ".eml", output);
            });

            // The message without a subject is not written, and the run says so.
            Assert.Equal(2, Directory.GetFiles(output).Length);
            Assert.Equal(new[] { "1 message(s) could not be converted." }, FormRun.MessageBoxes);

            var message = MimeMessage.Load(Path.Combine(output, "a-b-c-d-e-f-g-h-i-j.eml"));
            // Of the two alternatives only the HTML one is kept, so TextBody is null.
            Assert.Equal("<p>rich</p>", message.HtmlBody.Trim());
            Assert.Null(message.TextBody);
            // Only the named part comes through as an attachment of the result.
            Assert.Equal(new[] { "kept.txt" }, message.Attachments.Select(a => a.ContentDisposition.FileName));
            var text = MimeMessage.Load(Path.Combine(output, "Text only.eml"));
            // A plain-only message keeps its text and gains no HTML part.
            Assert.Equal("only text", text.TextBody.Trim());
            Assert.Null(text.HtmlBody);
        }

        [Fact]
        public void Pst_store_holds_each_ticked_folder_with_its_messages()
        {
            var root = FormRun.NewFolder("Inbox", Path.Combine("Inbox", "Work"));
            foreach (var folder in new[] { "Inbox", Path.Combine("Inbox", "Work") })
                for (int i = 1; i <= 2; i++)
                    FormRun.WriteEml(Path.Combine(root, folder), Path.GetFileName(folder) + " " + i);
            var output = FormRun.NewFolder();
            var afterError = FormRun.NewFolder();

            FormRun.With(form =>
            {
                FormRun.Load(form, root, "", @"\Inbox", @"\Inbox\Work");
                FormRun.Convert(form, ".pst", output);
                // A ticked folder gone before the next run stops it with an error, and the store
                // still holds what was converted before.
                Directory.Delete(Path.Combine(root, "Inbox", "Work"), true);
                FormRun.Convert(form, ".pst", afterError);
            });

            // Only the second run shows a message box, for its deleted folder.
            Assert.Single(FormRun.MessageBoxes);
            // Both Inbox messages reach the store despite the error; the prefix would also match
            // \Inbox\Work, so a count of two also shows no Work message got in.
            Assert.Equal(2, File.ReadLines(Path.Combine(afterError, "AlsaZa.pst")).Count(l => l.StartsWith("X-Folder: \\Inbox")));

            var store = Path.Combine(output, "AlsaZa.pst");
            // The root gets no folder line, as the stub's store skips its first, root, folder;
            // each ticked subfolder has class Container, and a blank line ends the list.
            Assert.Equal(new[] { @"Folder: \Inbox (Container)", @"Folder: \Inbox\Work (Container)", "" }, File.ReadLines(store).Take(3));
            using (var stream = File.OpenRead(store))
            {
                var parser = new MimeParser(stream, MimeFormat.Mbox);
                // Pairs each entry's X-Folder header with its subject; sorting drops the order in
                // which the store wrote them.
                var found = Enumerable.Range(0, 4).Select(_ => parser.ParseMessage()).Select(m => m.Headers["X-Folder"] + " " + m.Subject);
                Assert.Equal(new[] { @"\Inbox Inbox 1", @"\Inbox Inbox 2", @"\Inbox\Work Work 1", @"\Inbox\Work Work 2" }, found.OrderBy(s => s));
                // Exactly four messages follow, two for each folder.
                Assert.True(parser.IsEndOfStream);
            }
        }

        /// <summary>Converts a folder of two messages, "Two 1" and "Two 2", to the target.</summary>
        static string ConvertTwo(string target)
        {
            var root = FormRun.NewFolder();
            FormRun.WriteEml(root, "Two 1");
            FormRun.WriteEml(root, "Two 2");
            var output = FormRun.NewFolder();
            FormRun.With(form =>
            {
                FormRun.Load(form, root, "");
                FormRun.Convert(form, target, output);
            });
            // Exactly one file for each message, named by its subject plus the target's extension,
            // and nothing else in the output.
            Assert.Equal(new[] { "Two 1" + target, "Two 2" + target }, Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(n => n));
            return output;
        }

        static byte[] Decoded(MimePart part)
        {
            using (var stream = new MemoryStream())
            {
                // Decodes the transfer encoding, so callers compare the attachment's bytes, not
                // its base64 text.
                part.Content.DecodeTo(stream);
                return stream.ToArray();
            }
        }
    }
}
