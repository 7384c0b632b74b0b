/*
 * Builds a single MIME HTML archive from selected ink pages. Each page is rendered to an image,
 * re-encoded as a base64 PNG part and referenced from a generated HTML body by its Content-ID. The
 * public ExportScribble overloads fill in defaults (all pages, a new MhtmlInformation, a new
 * Renderer) and all lead to the five-argument version, which drives MimeHtml. MimeHtml collects
 * Attachment objects. On Save it writes the multipart/related header, the HTML part and then each
 * image part, with the same random boundary before each one. HtmlBody must be set before Save, and
 * attachments are written in the order they were added.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Drawing;

namespace Garviria.OnCourse.Ink.Converters
{
    public sealed class Mhtml
    {
        /// <summary>
        /// The class has only static members, and the private constructor blocks instances.
        /// </summary>
        private Mhtml() { }

        /// <summary>
        /// Exports a document to a stream in Base64 MHT.
        /// </summary>
        /// <param name="document">The agscribble document to export.</param>
        /// <param name="stream">The stream to export the document to.</param>
        public static void ExportScribble(Document document, Stream stream)
        {
            ExportScribble(document, stream, new MhtmlInformation());
        }

        /// <summary>
        /// Exports a document to a stream in Base64 MHT with MHT export information.
        /// </summary>
        /// <param name="document">The agscribble document to export.</param>
        /// <param name="stream">The stream to export the document to.</param>
        /// <param name="information">The additional MHT export information.</param>
        public static void ExportScribble(Document document, Stream stream, MhtmlInformation information)
        {
            // Builds the full selection 0..Count-1, so a three-page document yields {0, 1, 2}. An
            // empty document yields an empty array, and the export then holds only the top and
            // bottom text.
            int[] pages = new int[document.Pages.Count];

            for (int i = 0; i < pages.Length; i++)
            {
                pages[i] = i;
            }

            ExportScribble(document, stream, information, pages);
        }

        /// <summary>
        /// Exports a document to a stream in Base64 MHT with MHT export information and a one page selection.
        /// </summary>
        /// <param name="document">The agscribble document to export.</param>
        /// <param name="stream">The stream to export the document to.</param>
        /// <param name="information">The additional MHT export information.</param>
        /// <param name="page">Which page to export.</param>
        public static void ExportScribble(Document document, Stream stream, MhtmlInformation information, int page)
        {
            ExportScribble(document, stream, information, new int[] { page });
        }

        /// <summary>
        /// Exports a document to a stream in Base64 MHT with MHT export information and a multi-page selection.
        /// </summary>
        /// <param name="document">The agscribble document to export.</param>
        /// <param name="stream">The stream to export the document to.</param>
        /// <param name="information">The additional MHT export information.</param>
        /// <param name="pages">The page indexes to export.</param>
        public static void ExportScribble(Document document, Stream stream, MhtmlInformation information, int[] pages)
        {
            ExportScribble(document, stream, information, pages, new Renderer());
        }

        /// <summary>
        /// Exports a document to a stream in Base64 MHT with MHT export information and a multi-page selection.
        /// </summary>
        /// <param name="document">The agscribble document to export.</param>
        /// <param name="stream">The stream to export the document to.</param>
        /// <param name="information">The additional MHT export information.</param>
        /// <param name="pages">The page indexes to export.</param>
        /// <param name="renderer">Renderer to use.</param>
        public static void ExportScribble(Document document, Stream stream, MhtmlInformation information, int[] pages, Renderer renderer)
        {
            // The HTML text and the image parts are built side by side: each selected page adds
            // one attachment and one IMG tag that points at it by Content-ID.
            MimeHtml mhtml = new MimeHtml();

            StringBuilder html = new StringBuilder();

            html.Append("<HTML>\r\n");

            // Title, top, bottom and break text are inserted verbatim, so any markup they hold
            // becomes part of the page.
            if (information.Title.Length > 0)
            {
                html.AppendFormat("<TITLE>{0}</TITLE>\r\n", information.Title);
            }

            html.Append("<HEAD>\r\n");
            html.Append("</HEAD>\r\n");
            html.Append("<BODY>\r\n");
            
            html.Append(information.TopText);

            for (int i = 0; i < pages.Length; i++)
            {
                int page = pages[i];

                // The break text goes only between pages, so three pages get two breaks and a
                // single page gets none.
                if (i > 0)
                {
                    html.Append(information.BreakText);
                }

                // The page is rendered into memory and rewound so that the Bitmap reads the image
                // from its first byte.
                Stream pageStream = new MemoryStream();

                Image.ExportPage(document, page, pageStream, renderer);
                pageStream.Seek(0, SeekOrigin.Begin);

                Bitmap pageBitmap = new Bitmap(pageStream);

                // The attachment ID and the cid: reference use the same page index, so page 3
                // gives Content-ID Page_3.png and src='cid:Page_3.png'. Selecting the same index
                // twice produces two parts with one Content-ID.
                mhtml.AddAttachment(pageBitmap, string.Format(CultureInfo.InvariantCulture, "Page_{0}.png", page));

                pageBitmap.Dispose();
                pageStream.Dispose();

                html.Append(string.Format(CultureInfo.InvariantCulture, "<IMG src='cid:Page_{0}.png'><BR><BR>\r\n", page));
            }

            html.Append(information.BottomText);

            html.Append("</BODY>\r\n");
            html.Append("</HTML>");

            // The setter rewrites every '=' as '=3D', so <IMG src='...'> is stored as <IMG
            // src=3D'...'> to match the quoted-printable label of the HTML part.
            mhtml.HtmlBody = html.ToString();

            mhtml.Save(stream);
        }
    }

    /// <summary>
    /// Represents one MIME part. Its header lines are stored already formatted, such as
    /// "Content-Type: image/png", and Save writes them as given, followed by a blank line, the data
    /// and another blank line.
    /// </summary>
    class Attachment
    {
        private string fData = null;
        private string fContentType = null;
        private string fTransferEncoding = null;
        private string fContentId = null;

        /// <summary>
        /// Passes an empty content ID, which Save treats as having no Content-ID header.
        /// </summary>
        public Attachment(string data, string contentType, string transferEncoding)
            : this(data, contentType, transferEncoding, "")
        {
        }

        public Attachment(string data, string contentType, string transferEncoding, string contentId)
        {
            fData = data;
            fContentType = contentType;
            fTransferEncoding = transferEncoding;
            fContentId = contentId;
        }

        public void Save(StreamWriter strWriter)
        {
            strWriter.WriteLine(fContentType);
            strWriter.WriteLine(fTransferEncoding);
            if (fContentId.Length > 0)
            {
                strWriter.WriteLine(fContentId);
            }
            strWriter.WriteLine("");
            strWriter.WriteLine(fData);
            strWriter.WriteLine("");
        }
    }

    /// <summary>
    /// Holds the HTML body and the image parts in memory and writes them all in one Save call.
    /// </summary>
    class MimeHtml
    {
        private const int MAX_MIME_LINE = 76;       // RFC Standard line length

        private string fHtmlBody = null;
        private string fBoundary = null;

        private System.Collections.ArrayList fAttachments = null;

        public MimeHtml()
        {
            fAttachments = new System.Collections.ArrayList();

            // This placeholder is stored directly and skips the setter's '=' escaping. It contains
            // no '=', so nothing would change either way.
            fHtmlBody = "<HTML><HEAD></HEAD><BODY>Replace the HtmlBody property.</BODY></HTML>";

            System.Random rand = new Random();

            // The boundary separates every part in Save. The random number makes it unlikely to
            // appear inside the HTML or the base64 data.
            fBoundary = string.Format(CultureInfo.InvariantCulture, "====_=_GarviriaMhtmlBoundary{0}====", rand.Next(int.MaxValue));
        }

        /// <summary>
        /// Splits text into 76-character lines, each ending in CRLF. For example, 200 characters
        /// become lines of 76, 76 and 48, and an empty string returns an empty string. The capacity
        /// estimate adds two characters per full line for the line breaks.
        /// </summary>
        private string ToMimeLines(string input)
        {
            StringBuilder sb = new StringBuilder(input.Length + ((input.Length / MAX_MIME_LINE) * 2));

            for (int pos = 0; pos < input.Length; pos += MAX_MIME_LINE)
            {
                string line;

                if (input.Length > pos + MAX_MIME_LINE)
                {
                    line = input.Substring(pos, MAX_MIME_LINE);
                }
                else
                {
                    line = input.Substring(pos);
                }

                sb.Append(line);
                sb.Append("\r\n");
            }

            return sb.ToString();
        }

        public string HtmlBody
        {
            get { return fHtmlBody; }
            // The escaping happens once, on assignment, so the getter returns the escaped text.
            set { fHtmlBody = value.Replace("=", "=3D"); }
        }

        public void Save(Stream stream)
        {
            // The writer is flushed but not disposed, which leaves the caller's stream open.
            StreamWriter strWriter = new StreamWriter(stream);

            // header
            strWriter.WriteLine("MIME-Version: 1.0");

            // Message Body
            string data = "This is a multi-part message in MIME format.";
            string contentType = string.Format(CultureInfo.InvariantCulture, "Content-Type: multipart/related;\r\n boundary=\"{0}\"", fBoundary);
            string transferEncoding = "Content-Transfer-Encoding: binary";

            // The top-level part carries the multipart/related header with the boundary, plus a
            // preamble line that MIME readers skip.
            Attachment bodyAtt = new Attachment(data, contentType, transferEncoding);

            bodyAtt.Save(strWriter);

            // Internal HTML Body
            strWriter.WriteLine("--" + fBoundary);

            Attachment htmlBodyAtt = new Attachment(fHtmlBody, "Content-Type: text/html; charset=utf-8", "Content-Transfer-Encoding: quoted-printable");

            htmlBodyAtt.Save(strWriter);

            // All the attachments
            foreach (Attachment att in fAttachments)
            {
                // Each part is preceded by a "--" boundary line. The final boundary adds a
                // trailing "--" to close the multipart.
                strWriter.WriteLine("--" + fBoundary);

                att.Save(strWriter);
            }

            // closing
            strWriter.WriteLine("--" + fBoundary + "--");

            strWriter.Flush();
        }

        /// <summary>
        /// Accepts only System.Drawing.Image objects; anything else throws ApplicationException.
        /// The image is re-encoded as PNG, base64 encoded and wrapped into 76-character lines.
        /// </summary>
        public void AddAttachment(object attachment, string contentId)
        {
            if (attachment is System.Drawing.Image)
            {
                System.Drawing.Image pic = (System.Drawing.Image)attachment;

                MemoryStream ms = new MemoryStream();

                pic.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Seek(0, System.IO.SeekOrigin.Begin);

                // GetBuffer returns the whole internal buffer, which can be larger than the
                // written data, so the length is limited to ms.Length.
                string data = ToMimeLines(Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length));
                // A non-empty ID becomes a full header line, so "Page_0.png" becomes "Content-ID:
                // <Page_0.png>". An empty ID stays empty, and the header is left out.
                if (contentId.Length > 0)
                    contentId = "Content-ID: <" + contentId + ">";

                Attachment att = new Attachment(data, "Content-Type: image/png", "Content-Transfer-Encoding: base64", contentId);

                fAttachments.Add(att);
            }
            else
                throw new ApplicationException("The MimeHtml class doesn't support this attachment object type");
        }
    }
}
