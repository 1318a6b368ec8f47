// Stand-in for the mail library's MapiMessage and save options, which are not to be used here
// (paid licence). Only the members that Form1 calls: EML and mbox are written through MimeKit,
// MSG through MsgKit (its read flag set through OpenMcdf), and the HTML page here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Aspose.Email.Mapi;
using MimeKit;
using MimeKit.IO;
using MimeKit.IO.Filters;
using OpenMcdf;

namespace Aspose.Email
{
    /// <summary>
    /// An enum of three values here; in Aspose.Email, MailMessageSaveType is a class whose static
    /// members name the save formats.
    /// </summary>
    public enum MailMessageSaveType { OutlookMessageFormat, MboxFormat, HtmlFormat }

    public class SaveOptions
    {
        internal MailMessageSaveType SaveType;

        public static SaveOptions CreateSaveOptions(MailMessageSaveType saveType)
        {
            return new SaveOptions { SaveType = saveType };
        }
    }
}

namespace Aspose.Email.Mapi
{
    public enum BodyContentType { PlainText, Html, Rtf }

    [Flags]
    public enum MapiMessageFlags { MSGFLAG_READ = 1 }

    /// <summary>Attachments by file name and content.</summary>
    public class MapiAttachmentCollection : List<KeyValuePair<string, byte[]>>
    {
        public void Add(string fileName, byte[] data)
        {
            Add(new KeyValuePair<string, byte[]>(fileName, data));
        }
    }

    public class MapiMessage
    {
        string body;
        BodyContentType bodyType;
        MapiMessageFlags flags;

        public string Subject { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string Cc { get; set; }
        public DateTime Date { get; set; }
        public MapiAttachmentCollection Attachments { get; } = new MapiAttachmentCollection();

        public void SetMessageFlags(MapiMessageFlags flags)
        {
            this.flags = flags;
        }

        public void SetBodyContent(string content, BodyContentType contentType)
        {
            body = content;
            bodyType = contentType;
        }

        /// <summary>Writes the message as EML.</summary>
        public void Save(string fileName)
        {
            // Writes EML whatever the file's extension, unlike Aspose's MapiMessage, whose
            // one-argument Save writes an Outlook MSG file.
            using (var stream = File.Create(fileName))
                ToMimeMessage().WriteTo(stream);
        }

        public void Save(string fileName, SaveOptions options)
        {
            using (var stream = File.Create(fileName))
            {
                switch (options.SaveType)
                {
                    case MailMessageSaveType.OutlookMessageFormat:
                        using (var eml = new MemoryStream())
                        {
                            ToMimeMessage().WriteTo(eml);
                            eml.Position = 0;
                            MsgKit.Converter.ConvertEmlToMsg(eml, stream);
                        }
                        // The read bit is set only if the file MsgKit wrote already has a
                        // PR_MESSAGE_FLAGS entry, and is dropped otherwise, unlike Aspose, whose
                        // MSG keeps the flags given to SetMessageFlags.
                        if (flags.HasFlag(MapiMessageFlags.MSGFLAG_READ))
                            MarkMsgRead(stream);
                        break;
                    case MailMessageSaveType.MboxFormat:
                        WriteMbox(stream, null);
                        break;
                    case MailMessageSaveType.HtmlFormat:
                        var html = "<html><head><meta charset=\"utf-8\"><title>" + Encode(Subject) + "</title></head><body>\n"
                            + "<p><b>From:</b> " + Encode(From) + "<br>\n<b>To:</b> " + Encode(To) + "<br>\n<b>Cc:</b> " + Encode(Cc)
                            + "<br>\n<b>Date:</b> " + Date.ToString("f", CultureInfo.InvariantCulture) + "<br>\n<b>Subject:</b> " + Encode(Subject) + "</p>\n<hr>\n"
                            + (bodyType == BodyContentType.Html ? body : "<pre>" + Encode(body) + "</pre>") + "\n</body></html>\n";
                        var bytes = Encoding.UTF8.GetBytes(html);
                        stream.Write(bytes, 0, bytes.Length);
                        break;
                }
            }
        }

        /// <summary>Writes the message as one mbox entry: a From line, the message with its body
        /// lines that begin "From " quoted, and a blank line. A folder, where given, goes into an
        /// X-Folder header.</summary>
        internal void WriteMbox(Stream stream, string folder)
        {
            var message = ToMimeMessage();
            if (flags.HasFlag(MapiMessageFlags.MSGFLAG_READ))
                message.Headers.Add("Status", "RO");
            if (folder != null)
                message.Headers.Add("X-Folder", folder);
            var sender = message.From.Mailboxes.FirstOrDefault()?.Address ?? "MAILER-DAEMON";
            var date = message.Date.UtcDateTime;
            var fromLine = Encoding.ASCII.GetBytes(string.Format(CultureInfo.InvariantCulture, "From {0} {1:ddd MMM} {2,2} {1:HH:mm:ss yyyy}\n", sender, date, date.Day));
            stream.Write(fromLine, 0, fromLine.Length);
            var options = FormatOptions.Default.Clone();
            options.NewLineFormat = NewLineFormat.Unix;
            var filtered = new FilteredStream(stream);
            filtered.Add(new MboxFromFilter());
            message.WriteTo(options, filtered);
            filtered.Flush();
            stream.WriteByte((byte)'\n');
        }

        MimeMessage ToMimeMessage()
        {
            var message = new MimeMessage();
            if (Subject != null)
                message.Subject = Subject;
            AddAddresses(message.From, From);
            AddAddresses(message.To, To);
            AddAddresses(message.Cc, Cc);
            if (Date > DateTime.MinValue)
                message.Date = Date;
            MimeEntity content = new TextPart(bodyType == BodyContentType.Html ? "html" : bodyType == BodyContentType.Rtf ? "rtf" : "plain") { Text = body ?? "" };
            if (Attachments.Count > 0)
            {
                var mixed = new Multipart("mixed") { content };
                foreach (var attachment in Attachments)
                    mixed.Add(new MimePart(MimeTypes.GetMimeType(attachment.Key))
                    {
                        Content = new MimeContent(new MemoryStream(attachment.Value)),
                        ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                        ContentTransferEncoding = ContentEncoding.Base64,
                        FileName = attachment.Key
                    });
                content = mixed;
            }
            message.Body = content;
            return message;
        }

        /// <summary>Sets the read bit of PR_MESSAGE_FLAGS (0x0E070003) among the MSG file's
        /// top-level properties: a 32-byte header, then one 16-byte entry a property.</summary>
        static void MarkMsgRead(Stream msg)
        {
            using (var root = RootStorage.Open(msg, StorageModeFlags.LeaveOpen))
            using (var properties = root.OpenStream("__properties_version1.0"))
            {
                var entry = new byte[16];
                for (properties.Position = 32; properties.Read(entry, 0, 16) == 16;)
                    if (BitConverter.ToUInt32(entry, 0) == 0x0E070003)
                    {
                        properties.Position -= 8;
                        properties.Write(BitConverter.GetBytes(BitConverter.ToUInt32(entry, 8) | (uint)MapiMessageFlags.MSGFLAG_READ), 0, 4);
                        break;
                    }
            }
        }

        static void AddAddresses(InternetAddressList addresses, string value)
        {
            if (value != null && InternetAddressList.TryParse(value, out var parsed))
                addresses.AddRange(parsed);
        }

        static string Encode(string text)
        {
            return WebUtility.HtmlEncode(text ?? "");
        }
    }
}
