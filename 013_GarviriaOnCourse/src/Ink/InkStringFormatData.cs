/*
 * Supplies clipboard data objects that hand out their content only when a format is asked for: one
 * holds a plain string, the other the markup and text of an HTML range. Each constructor stores
 * its content and registers the formats it serves with the base class. GetDelayedData then returns
 * the matching content, or null for any other format. For HTML, a CF_HTML header with fragment
 * offsets is built in front of the UTF-8 markup on every request.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using mshtml;

namespace Garviria.OnCourse.Ink
{
    /// <summary>
    /// Clipboard data holding plain text.
    /// </summary>
    internal class PlainTextData : Data
    {
        string fText;
        public PlainTextData(string text)
            : base()
        {
            fText = text;
            // Both string formats return the same stored text, so a paste target asking for either
            // one gets it.
            AddFormat(DataFormats.UnicodeText);
            AddFormat(DataFormats.StringFormat);
        }

        public override object GetDelayedData(string format, bool autoConvert)
        {
            if (format == DataFormats.UnicodeText ||
                format == DataFormats.StringFormat)
            {
                return fText;
            }
            else
                return null;
        }
    }

    internal class HtmlData : Data
    {
        byte[] fHtml;
        string fText;

        public HtmlData(IHTMLTxtRange txtRange)
            : base()
        {
            // The markup is kept as UTF-8 bytes with a trailing CRLF, because the CF_HTML offsets
            // written later count bytes, not characters.
            fHtml = new UTF8Encoding().GetBytes(txtRange.htmlText + "\r\n");
            fText = txtRange.text;
            AddFormat(DataFormats.Html);
            AddFormat(DataFormats.UnicodeText);
            AddFormat(DataFormats.StringFormat);
        }

        public override object GetDelayedData(string format, bool autoConvert)
        {
            if (format == DataFormats.Html)
            {
                // Internal clipboard format for "CF_HTML" is defined
                // in MSDN: "Customizing Clipboard Formats for the Microsoft 
                // Win32 API"
                MemoryStream stream = new MemoryStream();

                string version = "Version:1.0\r\n";

                // Offsets of information required
                string startHTML = "StartHTML:-1\r\n";
                string endHTML = "EndHTML:-1\r\n";
                string startFragment = "StartFragment:";
                string endFragment = "EndFragment:";

                // Each offset is written as eight zero-padded digits plus CRLF, which is ten
                // characters, so the header length is known before the numbers are formatted.
                int offset = 10; // Standard size

                // The header adds up to 13 + 14 + 12 + 14 + 12 + 20 = 85 characters, so the
                // fragment starts at byte 85, straight after the header.
                int startFragmentInt = version.Length +
                    startHTML.Length +
                    endHTML.Length +
                    startFragment.Length +
                    endFragment.Length +
                    2 * offset;
                int endFragmentInt = startFragmentInt;
                // Example: 100 bytes of markup give 00000185, and this is the value written on the
                // EndFragment line.
                int endHTMLInt = endFragmentInt + fHtml.Length;

                // Write buffer information
                StreamWriter writer = new StreamWriter(stream);
                writer.Write(version);
                writer.Write(startHTML);
                writer.Write(endHTML);
                writer.Write(startFragment);
                writer.Write(
                    startFragmentInt.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(8, '0') + "\r\n");
                writer.Write(endFragment);
                writer.Write(
                    endHTMLInt.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(8, '0') + "\r\n");
                // Flushing before the raw bytes are written keeps the header ahead of the markup.
                // The writer's default UTF-8 encoding adds no byte-order mark, so offset 85 still
                // lands on the markup.
                writer.Flush();

                // Write HTML
                stream.Write(fHtml, 0, fHtml.Length);

                stream.Position = 0;
                System.IO.StreamReader reader = new System.IO.StreamReader(stream, new ASCIIEncoding());

                return reader.ReadToEnd();
            }
            else if (format == DataFormats.UnicodeText ||
                format == DataFormats.StringFormat)
            {
                return fText;
            }
            return null;
        }
    }
}
