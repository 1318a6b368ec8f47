// Stand-in for the mail parser's Mime and MimeEntity, which are not to be had here. It parses
// through MimeKit and offers only the members that Form1 calls.
using System.IO;
using System.Linq;
using MimeKit;
using MimeKit.Utils;

namespace AlsaZa
{
    /// <summary>A parsed source message.</summary>
    public class Mime
    {
        readonly MimeMessage message;

        Mime(MimeMessage message)
        {
            this.message = message;
            MainEntity = new MimeEntity(message.Body, message.Headers);
            MimeEntities = message.BodyParts.Select(p => new MimeEntity(p, p.Headers)).ToArray();
            Attachments = message.BodyParts.Where(p => p.ContentDisposition != null).Select(p => new MimeEntity(p, p.Headers)).ToArray();
        }

        public static Mime Parse(string fileName)
        {
            return new Mime(MimeMessage.Load(fileName));
        }

        /// <summary>The message's own headers, over its top body part.</summary>
        public MimeEntity MainEntity { get; }

        /// <summary>Every part of the body.</summary>
        public MimeEntity[] MimeEntities { get; }

        /// <summary>The parts that carry a Content-Disposition, attachment or inline.</summary>
        public MimeEntity[] Attachments { get; }

        public string BodyText => message.TextBody;

        public string BodyHtml => message.HtmlBody;
    }

    /// <summary>One part of a parsed message, with its headers.</summary>
    public class MimeEntity
    {
        readonly MimeKit.MimeEntity entity;
        readonly HeaderList headers;

        public MimeEntity(MimeKit.MimeEntity entity, HeaderList headers)
        {
            this.entity = entity;
            this.headers = headers;
        }

        public string Subject => headers[HeaderId.Subject];

        public string From => headers[HeaderId.From];

        public string To => headers[HeaderId.To];

        public string Cc => headers[HeaderId.Cc];

        public System.DateTime Date => DateUtils.TryParse(headers[HeaderId.Date] ?? "", out var date) ? date.UtcDateTime : System.DateTime.MinValue;

        public string ContentDisposition_FileName => entity.ContentDisposition?.FileName;

        /// <summary>The part's content, decoded; null for a part that holds no content of its own.</summary>
        public byte[] Data => Content(true);

        /// <summary>The part's content as the message encodes it.</summary>
        public byte[] DataEncoded => Content(false);

        byte[] Content(bool decoded)
        {
            if (!(entity is MimePart part) || part.Content == null)
                return null;
            using (var stream = new MemoryStream())
            {
                if (decoded)
                    part.Content.DecodeTo(stream);
                else
                    part.Content.WriteTo(stream);
                return stream.ToArray();
            }
        }
    }
}
