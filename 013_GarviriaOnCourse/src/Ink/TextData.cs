/*
 * Packages selected text ranges, or ready-made RTF and plain strings, as clipboard data that is
 * produced only when a consumer asks for a format. The ranges constructor offers the internal XML
 * format, plain text, RTF and HTML. The string constructor offers only plain text and RTF. For RTF
 * and HTML, the ranges are first merged into one scratch TextElement, with a carriage-return
 * paragraph between them. That element is then walked run by run: each step takes the longest
 * stretch that stays inside both the current paragraph and the current character item, reads its
 * attributes and emits the matching markup. HTML output is finally wrapped in the clipboard
 * fragment header, which carries byte offsets.
 */
using System;
using System.IO;
using System.Web;
using System.Text;
using System.Xml;
using System.Drawing;
using System.Data;
using System.Drawing.Drawing2D;
using System.Globalization;
using Microsoft.Ink;
using System.Windows.Forms;

namespace Garviria.OnCourse.Ink
{
	/// <summary>
	///  A <see cref="DataObject"/> for text stored in the ink font renderer
	/// data formats.
	/// </summary>
	internal class TextData : Data
	{
		// the data formats internal to ink font renderer
		public static DataFormats.Format ClipboardFormat
		{
			get
			{
				// GetFormat registers the name the first time it is used and returns the same
				// registered format afterwards, so the format id stays the same for the life of
				// the process.
				return DataFormats.GetFormat("Garviria.OnCourse.Ink.Text");
			}
		}

		private const string Tab = "\t";
		private const string NewLine = "\n";

		/// <summary>
		/// Set only by the ranges constructor. The string constructor leaves this null and offers
		/// no format that serializes ranges.
		/// </summary>
		private TextRange[] fTextRanges = null;
		/// <summary>
		/// Prebuilt RTF and plain text from the string constructor. When non-empty, they are
		/// returned as they are instead of being generated from the ranges.
		/// </summary>
		private string fRtfData = string.Empty;
		private string fPlainData = string.Empty;

		#region ClipboardDataObject methods

		/// <summary>
		/// Keeps the array by reference and announces five formats. Nothing is converted until
		/// GetDelayedData is asked for one of them.
		/// </summary>
		public TextData(TextRange[] ranges)
		{
			fTextRanges = ranges;
			AddFormat(ClipboardFormat.Name);
			AddFormat(DataFormats.UnicodeText);
			AddFormat(DataFormats.StringFormat);
			AddFormat(DataFormats.Rtf);
			AddFormat(DataFormats.Html);
		}

		/// <summary>
		/// Wraps text that already exists in both RTF and plain form, so only the text formats are
		/// announced.
		/// </summary>
		public TextData(string rtfData, string plainData)
		{
			fRtfData = rtfData;
			fPlainData = plainData;
			AddFormat(DataFormats.UnicodeText);
			AddFormat(DataFormats.StringFormat);
			AddFormat(DataFormats.Rtf);
		}

		/// <summary>
		/// Builds the payload for one requested format. It returns a string for the internal XML,
		/// for plain text and for stored RTF, and a stream for generated RTF and for HTML. Any
		/// other format gives null. The autoConvert flag is not consulted.
		/// </summary>
		public override object GetDelayedData(string format, bool autoConvert)
		{
			if (format == ClipboardFormat.Name)
			{
				// convert the text ranges to an XML string
				TextWriter writer = new StringWriter(CultureInfo.InvariantCulture);
				// SerializeRanges writes and flushes the whole XML document into the string writer
				// before ToString reads it back.
				SerializeRanges(writer);
				return writer.ToString();
			}

			if (format == DataFormats.Html)
			{
				Stream stream = new MemoryStream();
				// ExportToHtml writes the fragment header followed by the UTF-8 body into this
				// stream.
				ExportToHtml(stream);
				return stream;
			}
			
			if (format == DataFormats.Rtf)
			{
				// Stored RTF takes precedence. An empty string counts as absent and falls through
				// to generation from the ranges, when there are ranges.
				if (fRtfData.Length > 0 || fTextRanges == null)
					return fRtfData;
				Stream stream = new MemoryStream();
				ExportToRtf(stream);
				return stream;
			}

			if (format == DataFormats.UnicodeText || format == DataFormats.StringFormat)
			{
				if (fPlainData.Length > 0 || fTextRanges == null)
					return fPlainData;

				// Joins the ranges' plain text with CRLF. The separator is added only when
				// something has already been written: ranges "ab" and "cd" give "ab\r\ncd", and an
				// empty array gives an empty string.
				StringBuilder builder = new StringBuilder();
				foreach (TextRange range in fTextRanges)
				{
					if(builder.Length > 0)
						builder.Append("\r\n");

					builder.Append(TextElement.GetPlainTextFromTextRange(range));
				}
				return builder.ToString();
			}

			return null;
		}

		#endregion

		#region Serialization methods

		/// <summary>
		/// Writes an indented textranges root element with namespace and version attributes, and
		/// one child per range through TextElement.SaveTextRange. The Flush call pushes the
		/// buffered XML into the caller's writer.
		/// </summary>
		private void SerializeRanges(TextWriter writer)
		{
			// write a small XML header
			XmlTextWriter xml = new XmlTextWriter(writer);
			xml.Formatting = Formatting.Indented;
			xml.WriteStartElement("textranges");
			xml.WriteAttributeString("xmlns", "http://www.inkvendor.example/namespace/ink");
			xml.WriteAttributeString("version", "1.0");
			
			foreach (TextRange range in fTextRanges)
				TextElement.SaveTextRange(xml, range);

			xml.WriteEndElement();
			xml.Flush();
		}
		#endregion

		#region Rich text format export methods
		/// <summary>
		/// Builds RTF by replaying the merged text run by run into a hidden RichTextBox. Before
		/// each AppendText it sets the selection color, font, alignment and character offset, so
		/// each run keeps its own formatting. The box's Rtf string is then written into the stream.
		/// </summary>
		private void ExportToRtf(Stream stream)
		{
			// A throwaway page and document host the scratch TextElement that all ranges are
			// merged into.
			Page page = new Page(new Document());
			TextAttributes attr = new TextAttributes(Control.DefaultFont);

			// simulate single-row input, so we can convert multi-row input to simpler TextElement
			TextElement text = new TextElement(page, 0, 0, 0, attr);

			// index follows the end of the merged text. Every range after the first is preceded by
			// a '\r' inserted with the attributes found at that point, which starts a new
			// paragraph: ranges "ab" and "cd" merge into "ab\rcd".
			int index = 0;
			foreach(TextRange range in fTextRanges)
			{
				attr = text.GetCursorAttributes(index);
				if(text.Length > 0)
				{
					text.Insert(index++, '\r'.ToString(), attr);
				}
				text.Insert(index, range); // one TextRange no longer ignores attributes of destination
				index = text.Length;
			}

			// turn all the paragraphs in the cursor into one giant string that we will add
			// to the RichTextBox control.
			// Essentially, we are constructing one big paragraph of multiple TextAttributes
			// Applying a series of TextAttributes to an empty RichTextBox -- regardless of
			// "AppendText" or "OverwriteText" will only end up having the last TextAttribute applied.
			RichTextBox box = new RichTextBox();
			// index1 is the cursor into the merged text. Each pass clamps it to the start of its
			// paragraph and its character item, then takes a run that ends at whichever comes
			// first, the paragraph end or one past the item end. A zero-length run, as at a
			// paragraph boundary, only advances the cursor by one.
			int index1 = 0;
			box.Clear();
			do
			{
				int paragraphIndex = text.GetCursorParagraph(index1).Index;
				int paragraphBeginIndex = text.GetStartOfParagraphCursor(paragraphIndex);
				int paragraphEndIndex = text.GetEndOfParagraphCursor(paragraphIndex);

				int itemIndex = text.GetCursorCharacter(index1).Index;
				int itemBeginIndex = text.GetStartOfCharacterCursor(itemIndex);
				int itemEndIndex = text.GetEndOfCharacterCursor(itemIndex);

				index1 = Math.Max(Math.Max(paragraphBeginIndex, itemBeginIndex), index1);

				int itemLength = Math.Min(paragraphEndIndex, itemEndIndex + 1) - index1;
				if (itemLength == 0)
				{
					++index1;
					continue;
				}

				// Attributes are read at index1 + 1 rather than at index1, the same offset the
				// HTML export uses.
				attr = text.GetCursorAttributes(index1+1);
				box.SelectionColor = attr.Color;
				box.SelectionFont = attr.Font;
				switch (attr.Alignment)
				{
					case Alignment.Center:
						box.SelectionAlignment = HorizontalAlignment.Center;
						break;
					case Alignment.Right:
						box.SelectionAlignment = HorizontalAlignment.Right;
						break;
					default:
					case Alignment.Left:
						box.SelectionAlignment = HorizontalAlignment.Left;
						break;
				}

				switch (attr.Baseline)
				{
					case Baseline.Superscript:
						// Superscript and subscript become a RichTextBox character offset of plus
						// or minus 5. Every other baseline resets it to zero.
						box.SelectionCharOffset = 5;
						break;
					case Baseline.Subscript:
						box.SelectionCharOffset = -5;
						break;
					default:
					case Baseline.Normal:
						box.SelectionCharOffset = 0;
						break;
				}

				// A list paragraph gets a text prefix only on its first run: one tab per nesting
				// level, then a number. The number is one plus the count of earlier paragraphs at
				// the same level whose first cursor is Numbered. For example, at level 0 with two
				// earlier numbered level-0 paragraphs, the prefix is "3. ".
				if ((attr.ListFormat != ListFormat.None) && (index1 == paragraphBeginIndex))
				{
					int level = text.GetParagraphLevel(paragraphIndex);
					for (int i = 0; i < level; i++)
					{
						box.AppendText(Tab);
					}

					int enumeration = 1;
					for (int i = 0; i < paragraphIndex; i++)
					{
						if (text.GetParagraphLevel(i) != level)
							continue;

						int j = text.GetStartOfParagraphCursor(i);
						TextAttributes other = text.GetCursorAttributes(j);
						if (other.ListFormat == ListFormat.Numbered)
							++enumeration;
					}

					string enumerationString = string.Format(CultureInfo.CurrentCulture, "{0}.", enumeration);
					box.AppendText(enumerationString + " ");
				}

				// GetPlainText with index1 and itemLength extracts exactly this run, and the
				// cursor then moves past it.
				box.AppendText(text.GetPlainText(index1, itemLength));
				index1 += itemLength;

				// insert a line break, since an 'empty' paragraph will not have the attributes ever applied.
				if (index1 == paragraphEndIndex && index1 < text.Length)
				{
					// The condition skips this newline after the final paragraph, so the text
					// never ends in an extra empty line.
					box.AppendText("\n");
				}
			} while (index1 < text.Length);

			// The writer is flushed but not closed, so the stream stays open for the caller.
			StreamWriter writer = new StreamWriter(stream);
			writer.Write(box.Rtf);
			writer.Flush();
			box.Dispose();
		}
		#endregion

		#region HTML export methods
		/// <summary>
		/// Merges the ranges exactly as ExportToRtf does, turns the result into an HTML fragment,
		/// and writes that fragment with its clipboard header into the stream.
		/// </summary>
		private void ExportToHtml(Stream stream)
		{
			Page page = new Page(new Document());
			TextAttributes attr = new TextAttributes(Control.DefaultFont);

			// simulate single-row input, so we can convert multi-row input to simpler TextElement
			TextElement text = new TextElement(page, 0, 0, 0, attr);

			int index = 0;
			foreach (TextRange range in fTextRanges)
			{
				attr = text.GetCursorAttributes(index);
				if (text.Length > 0)
				{
					text.Insert(index++, '\r'.ToString(), attr);
				}
				text.Insert(index, range); // one TextRange no longer ignores attributes of destination
				index = text.Length;
			}

			string s  = GetHtmlFromTextElement(text);
			ApplyHtmlFragmentHeader(stream, s);
		}

		// This methods are internal so it can be unit tested.
		internal static string GetHtmlFromTextElement(TextElement textElement)
		{
			// Walks the element with the same paragraph and item clamping as the RTF export,
			// writing markup only where something changes. attr holds the previous run's
			// attributes, and first stays false until one run has been written, so the tags opened
			// for a run are closed when the next run differs. Paragraphs placed in columns are
			// laid out as a table, with table and lastColumn tracking the open cell. Tags still
			// open after the last run are closed in reverse order of opening.
			StringBuilder html = new StringBuilder();
			TextWriter writer = new StringWriter(html, CultureInfo.InvariantCulture);

			TextAttributes attr = textElement.GetCursorAttributes(0);
			bool first = false;
			// Surround the text element with <font> tags
			int index = 0;
			int lastColumn = 0;
			int lastRow = 0;
			bool table = false;
			do
			{
				int paragraphIndex = textElement.GetCursorParagraph(index).Index;
				int paragraphBeginIndex = textElement.GetStartOfParagraphCursor(paragraphIndex);
				int paragraphEndIndex = textElement.GetEndOfParagraphCursor(paragraphIndex);

				int paragraphColumn = textElement.GetParagraphColumn(paragraphIndex);
				// Column of the next paragraph. It decides whether a table starts at this
				// paragraph or whether an open table ends here.
				int paragraphNextColumn = (paragraphIndex < textElement.Paragraphs) ?
					textElement.GetParagraphColumn(paragraphIndex + 1) : 0;

				int itemIndex = textElement.GetCursorCharacter(index).Index;
				int itemBeginIndex = textElement.GetStartOfCharacterCursor(itemIndex);
				int itemEndIndex = textElement.GetEndOfCharacterCursor(itemIndex);

				index = Math.Max(Math.Max(paragraphBeginIndex, itemBeginIndex), index);

				int itemLength = Math.Min(paragraphEndIndex, itemEndIndex + 1) - index;
				if (itemLength == 0)
				{
					++index;
					continue;
				}

				TextAttributes newAttr = textElement.GetCursorAttributes(index + 1);

				// Paragraph-level markup (table cells, list wrappers, line breaks and list items)
				// is written only on a paragraph's first run.
				if (index == paragraphBeginIndex)
				{
					// A column-0 paragraph with no column after it ends an open table. The current
					// cell is closed, empty cells pad the row up to textElement.Columns, and then
					// the row and table are closed.
					if (table && paragraphColumn == 0 && paragraphNextColumn == 0 && lastColumn > 0)
					{
						writer.Write("</td>");
						for (int i = lastColumn; i < (textElement.Columns - 1); ++i)
						{
							writer.Write("<td/>");
						}
						writer.Write("</tr></table>");
						table = false;
					}

					// On the first run, or whenever the list format differs from the previous
					// paragraph, the old list element is closed and the new one is opened.
					if (!first || attr.ListFormat != newAttr.ListFormat)
					{
						if (first && attr.ListFormat != ListFormat.None)
						{
							switch (attr.ListFormat)
							{
								case ListFormat.Bullet:
									writer.Write("</ul>");
									break;
								case ListFormat.Numbered:
									writer.Write("</ol>");
									break;
								default:
									break;
							}
						}

						switch (newAttr.ListFormat)
						{
							case ListFormat.Bullet:
								writer.Write("<ul>");
								break;
							case ListFormat.Numbered:
								writer.Write("<ol>");
								break;
							default:
								break;
						}
					}

					// keep the line break between plain paragraphs
					if (first
						&& newAttr.Alignment == Alignment.Left
						&& attr.ListFormat == ListFormat.None
						&& newAttr.ListFormat == ListFormat.None
						&& !table
						&& lastColumn == 0)
					{
						writer.Write("<br/>");
					}

					// A column-0 paragraph followed by a later-column paragraph opens a table.
					// Inside a table, a higher column closes the cell and opens the next one. The
					// same or a lower column pads the row with empty cells, starts a new row, and
					// pads up to the paragraph's column.
					if (paragraphColumn == 0 && paragraphNextColumn > paragraphColumn && lastColumn == 0)
					{
						writer.Write("<table><tr><td>");
						table = true;
					}
					else if (table)
					{
						writer.Write("</td>");
						if (paragraphColumn > lastColumn)
						{
							for (int i = lastColumn + 1; i < paragraphColumn; ++i)
							{
								writer.Write("<td/>");
							}
							writer.Write("<td>");
						}
						else
						{
							for (int i = lastColumn; i < (textElement.Columns - 1); ++i)
							{
								writer.Write("<td/>");
							}
							writer.Write("</tr><tr>");
							for (int i = 0; i < paragraphColumn; ++i)
							{
								writer.Write("<td/>");
							}
							writer.Write("<td>");
						}
					}
					lastColumn = paragraphColumn;

					switch (newAttr.ListFormat)
					{
						case ListFormat.None:
							break;
						default:
							// Every paragraph in a bullet or numbered list is wrapped in li. The
							// matching close tag is written when the run reaches the paragraph
							// end.
							writer.Write("<li>");
							break;
					}
				}
				
				// Inline formatting is reopened on the first run, or when color, font name, size,
				// style, alignment or baseline differs from the previous run. The old tags are
				// closed first, innermost first.
				if (!first 
					|| newAttr.Color != attr.Color 
					|| newAttr.Font.Name != attr.Font.Name
					|| newAttr.Font.SizeInPoints != attr.Font.SizeInPoints
					|| newAttr.Font.Style != attr.Font.Style
					|| newAttr.Alignment != attr.Alignment
					|| newAttr.Baseline != attr.Baseline)
				{
					if (first)
					{
						switch (attr.Baseline)
						{
							case Baseline.Superscript:
								writer.Write("</sup>");
								break;
							case Baseline.Subscript:
								writer.Write("</sub>");
								break;
							default:
								break;
						}

						switch (attr.Alignment)
						{
							case Alignment.Center:
							case Alignment.Right:
								writer.Write("</div>");
								break;
							default:
								break;
						}

						if ((attr.Font.Style & FontStyle.Underline) == FontStyle.Underline)
							writer.Write("</u>");
						if ((attr.Font.Style & FontStyle.Italic) == FontStyle.Italic)
							writer.Write("</i>");
						if ((attr.Font.Style & FontStyle.Bold) == FontStyle.Bold)
							writer.Write("</b>");
						writer.Write("</font>");
					}

					// Size
					float points = newAttr.Font.SizeInPoints;
					// Point size maps to the HTML font size scale of 1 to 7 by thresholds. For
					// example, 11 points gives 2, 12 gives 3, 20 gives 5 and 40 gives 7.
					int size = 7;
					if (points < 10) //<8>6.6 (Small)
						size = 1;
					else if (points < 12)
						size = 2;  //<8>9 (Small)
					else if (points < 13.5) //<8>9.9 (Normal)
						size = 3;
					else if (points < 18)
						size = 4;//<8>13.2 (Normal)
					else if (points < 24)
						size = 5;//<8>18.5 (Large)
					else if (points < 36)
						size = 6; //<8>24 (Large)
					else //<8>36 (Very Large)
						size = 7;

					// ColorTranslator.ToHtml renders the color as an HTML color name or a hex
					// value.
					writer.Write(string.Format(CultureInfo.InvariantCulture, "<font color=\"{0}\" face=\"{1}\" size=\"{2}\">", 
						ColorTranslator.ToHtml(newAttr.Color), 
						newAttr.Font.Name,
						size));

					if ((newAttr.Font.Style & FontStyle.Bold) == FontStyle.Bold)
						writer.Write("<b>");
					if ((newAttr.Font.Style & FontStyle.Italic) == FontStyle.Italic)
						writer.Write("<i>");
					if ((newAttr.Font.Style & FontStyle.Underline) == FontStyle.Underline)
						writer.Write("<u>");
					switch (newAttr.Alignment)
					{
						case Alignment.Center:
							writer.Write("<div align=\"center\">");
							break;
						case Alignment.Right:
							writer.Write("<div align=\"right\">");
							break;
						case Alignment.Left:
							break;
					}

					switch (newAttr.Baseline)
					{
						case Baseline.Superscript:
							writer.Write("<sup>");
							break;
						case Baseline.Subscript:
							writer.Write("<sub>");
							break;
						default:
							break;
					}
				}

				// HtmlEncode escapes the run's text straight into the writer, so characters such
				// as < and & in the text cannot form markup.
				HttpUtility.HtmlEncode(textElement.GetPlainText(index, itemLength), writer);
				index += itemLength;

				// close the list item at the end of the paragraph
				if (index == paragraphEndIndex && index < textElement.Length)
				{
					switch (newAttr.ListFormat)
					{
						case ListFormat.None:
							break;
						default:
							writer.Write("</li>");
							break;
					}
				}

				// From here on, attr describes the run just written and is what the next run is
				// compared against.
				first = true;
				attr = newAttr;
			} while (index < textElement.Length);

			// Closes the list, baseline, alignment, style and font tags of the last run, but only
			// if at least one run was written.
			if (first)
			{
				switch (attr.ListFormat)
				{
					case ListFormat.Bullet:
						writer.Write("</ul>");
						break;
					case ListFormat.Numbered:
						writer.Write("</ol>");
						break;
					default:
						break;
				}

				switch (attr.Baseline)
				{
					case Baseline.Superscript:
						writer.Write("</sup>");
						break;
					case Baseline.Subscript:
						writer.Write("</sub>");
						break;
					default:
						break;
				}

				switch (attr.Alignment)
				{
					case Alignment.Center:
					case Alignment.Right:
						writer.Write("</div>");
						break;
					default:
					case Alignment.Left:
						break;
				}

				if ((attr.Font.Style & FontStyle.Underline) == FontStyle.Underline)
					writer.Write("</u>");
				if ((attr.Font.Style & FontStyle.Italic) == FontStyle.Italic)
					writer.Write("</i>");
				if ((attr.Font.Style & FontStyle.Bold) == FontStyle.Bold)
					writer.Write("</b>");
				writer.Write("</font>");
			}

			// An open table is closed the same way as when a later paragraph returns to column 0.
			if (table)
			{
				writer.Write("</td>");
				for (int i = lastColumn; i < (textElement.Columns - 1); ++i)
				{
					writer.Write("<td/>");
				}
				writer.Write("</tr></table>");
			}
			writer.Flush();
			return html.ToString();
		}

		#endregion

		#region HTML fragment utilities

		/// <summary>
		/// Writes the clipboard HTML header: version, StartHTML and EndHTML set to -1, then
		/// StartFragment and EndFragment as eight-digit offsets, followed by the UTF-8 body plus a
		/// trailing CRLF. The offsets count bytes from the start of the header.
		/// </summary>
		internal static void ApplyHtmlFragmentHeader(Stream stream, string html)
		{
			// capture UTF8 bytes so we know how to calculate the correct byte count for the header
			byte[] bodyBytes = (new UTF8Encoding()).GetBytes(html + "\r\n");

			StreamWriter writer = new StreamWriter(stream);

			string version = "Version:1.0\r\n";
			string startHTML = "StartHTML:-1\r\n";
			string endHTML = "EndHTML:-1\r\n";
			string startFragmentAnchorText = "StartFragment:";
			string endFragmentAnchorText = "EndFragment:";
			int marginSize = 10; // calculate space to put the margins in the HTML surround header so once its added the fragment's bytes are correct on the clipboard

			// calculate where the fragment starts after wrapping it
			int startFragmentIndex = version.Length + startHTML.Length + endHTML.Length + startFragmentAnchorText.Length + endFragmentAnchorText.Length + 2 * marginSize;
			int endFragmentIndex = startFragmentIndex + bodyBytes.Length;

			// write the header
			writer.Write(version);
			writer.Write(startHTML);
			writer.Write(endHTML);
			writer.Write(startFragmentAnchorText);
			writer.Write(startFragmentIndex.ToString(CultureInfo.InvariantCulture).PadLeft(8, '0'));
			writer.Write("\r\n");
			writer.Write(endFragmentAnchorText);
			writer.Write(endFragmentIndex.ToString(CultureInfo.InvariantCulture).PadLeft(8, '0'));
			writer.Write("\r\n");
			// The header is flushed before the body bytes go straight to the stream, so the header
			// lands ahead of the body.
			writer.Flush();

			// Write the body itself.
			stream.Write(bodyBytes, 0, bodyBytes.Length);
		}
		#endregion
	}
}
