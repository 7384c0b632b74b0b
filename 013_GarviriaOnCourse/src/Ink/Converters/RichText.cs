/*
 * Converts between RTF streams and note documents. Import hands an RtfReader the nested Parser,
 * which gets callbacks for groups, text, control symbols and keywords. The Parser keeps a stack of
 * Format snapshots, one per open group, and appends styled runs to one TextElement; it moves to a
 * new page when the text reaches the page height or on a page break. Export walks the chosen pages
 * in order and replays typed text and recognised ink words into an offscreen RichTextBox, setting
 * selection attributes before each append. It then writes the box's RTF to the stream.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Ink;

using Garviria.OnCourse.Ink.Converters.RtfParser;

namespace Garviria.OnCourse.Ink.Converters
{
	/// <summary>
	/// Holds only static entry points and the nested Parser; the private constructor means it is
	/// never instantiated.
	/// </summary>
	public sealed class RichText
	{
		const string Space = " ";
		const string NewLine = "\n";
		const string Tab = "\t";
		
		private RichText()
		{
		}
		
		/// <summary>
		/// Parse runs the reader, which calls back into the parser; the parser's Document is
		/// created in StartRtfDocument, so it is only filled after Parse returns.
		/// </summary>
		public static Document ImportScribble(Stream stream, Size pageSize, ProgressCallback progressCallback)
		{

			RichText.Parser rtfparser;
			RtfReader rtfreader;
			
			rtfparser = new RichText.Parser(pageSize);	
			rtfreader = new RtfReader(rtfparser);			
			
			rtfreader.LoadRtfFile(stream);
			rtfreader.Parse();
			
			return rtfparser.Document;
		}
		
		/// <summary>
		/// Exports every page in document order by building the index list 0..Count-1.
		/// </summary>
		public static void ExportScribble(Document document, Stream stream )
		{
			int[] pages = new int[document.Pages.Count];
			for (int i = 0; i < pages.Length; i++)
			{
				pages[i] = i;
			}
			ExportScribble(document, stream, pages);
		}

        public static void ExportScribble(Document document, Stream stream, int page) {
            int[] pageArr = new int[] { page };
            ExportScribble(document, stream, pageArr);
        }
		
		/// <summary>
		/// Pages are written in the order the array gives them, so a repeated index is exported
		/// twice. Background analysis is awaited first so the ink word elements read below are
		/// present before export.
		/// </summary>
		public static void ExportScribble(Document document, Stream stream, int[] pages)
		{
			document.WaitForBackgroundAnalysis();
			System.Windows.Forms.RichTextBox rtfBox = new System.Windows.Forms.RichTextBox();
			rtfBox.Clear();
			
			foreach (int page in pages)
			{
				Page documentPage = document.Pages[page];
				ArrayList elements = new ArrayList();
				elements.AddRange(documentPage.InkElements.ToArray());
				elements.AddRange(documentPage.DrawElements.ToArray());
				// ArrayList.Sort uses each element's IComparable implementation, so text and ink
				// are emitted in the order Element defines.
				elements.Sort();
				
				foreach (Element element in elements)
				{
					// Export the text elements.
					if (element is TextElement)
					{
						TextElement textElement = element as TextElement;
								
						int index = 0;
						// Each pass emits one run bounded by both the paragraph end and the
						// character-run end, so one set of attributes covers the whole run.
						// Example: index 0, paragraph 0..10, character run ending at 4 gives
						// length min(10, 5) - 0 = 5; five characters are appended and index
						// becomes 5.
						do
						{
							int currentIndex = textElement.GetCursorParagraph(index).Index;
							int startOfParagraph = textElement.GetStartOfParagraphCursor(currentIndex);
							int endOfParagraph = textElement.GetEndOfParagraphCursor(currentIndex);
							
							int currentCharacterIndex = textElement.GetCursorCharacter(index).Index;
							int startOfCharacter = textElement.GetStartOfCharacterCursor(currentCharacterIndex);
							int endOfCharacter = textElement.GetEndOfCharacterCursor(currentCharacterIndex);
							
							// Only moves index forward to the start of the current paragraph or
							// run, never back.
							index = Math.Max(Math.Max(startOfParagraph, startOfCharacter), index);
							int length = Math.Min(endOfParagraph, endOfCharacter + 1) - index;
							// A zero-length step advances by one so the loop cannot stall; the
							// loop ends once index passes Length.
							if (length == 0)
							{
								index++;
							}
							else
							{
								TextAttributes attributes = textElement.GetCursorAttributes(index + 1);
								// Selection properties set on the empty selection at the end of
								// the box apply to the text appended next, so they must be set
								// before AppendText.
								rtfBox.SelectionColor = attributes.Color;
								rtfBox.SelectionFont = attributes.Font;
								switch (attributes.Alignment)
								{
									case Alignment.Center:
										rtfBox.SelectionAlignment = HorizontalAlignment.Center;
										break;
									case Alignment.Right:
										rtfBox.SelectionAlignment = HorizontalAlignment.Right;
										break;
									case Alignment.Left:
									default:
										rtfBox.SelectionAlignment = HorizontalAlignment.Left;
										break;
								}
								switch (attributes.Baseline)
								{
									case Baseline.Superscript:
										// Offsets are in pixels; import maps \super and \sub back
										// to Baseline values, so only the direction of the offset
										// survives a round trip.
										rtfBox.SelectionCharOffset = 5;
										break;
									case Baseline.Subscript:
										rtfBox.SelectionCharOffset = -5;
										break;
									case Baseline.Normal:
									default:
										rtfBox.SelectionCharOffset = 0;
										break;
								}
								
								// List prefixes are written once, at the start of a list
								// paragraph, after one tab per paragraph level.
								if (attributes.ListFormat != ListFormat.None && index == startOfParagraph)
								{
									int level = textElement.GetParagraphLevel(currentIndex);
									for (int i = 0; i < level; i++)
									{
										rtfBox.AppendText(Tab);
									}
									// Counts earlier paragraphs at the same level whose first
									// cursor has Numbered list format, plus one. Example:
									// paragraphs 0 and 2 at level 1 are numbered, so paragraph 3
									// at level 1 gets "3. ". Bulleted paragraphs also get a
									// number, since any list format other than None reaches this
									// code.
									int column = 1;
									for (int i = 0; i < currentIndex; i++)
									{
										if (textElement.GetParagraphLevel(i) == level)
										{
											int start = textElement.GetStartOfParagraphCursor(i);
											TextAttributes lastAttributes = textElement.GetCursorAttributes(start);
											if (lastAttributes.ListFormat == ListFormat.Numbered)
											{
												column++;
											}
										}
									}
									
									string bullet = string.Format(CultureInfo.CurrentCulture, "{0}.", column);
									rtfBox.AppendText(bullet + Space);
								}
								
								rtfBox.AppendText(textElement.GetPlainText(index, length));
								index = index + length;
								// The newline is appended only when a run ends exactly at the
								// paragraph end, so a paragraph split into several runs gets one
								// break.
								if (index == endOfParagraph)
								{
									rtfBox.AppendText(NewLine);
								}
							}
						} while (index <= textElement.Length);
					}
					else if (element is InkParagraphElement)
					{
						AddWords((element as InkParagraphElement).Elements, rtfBox);
					}
				}
			}
			
			// Disposing the StreamWriter also closes the caller's stream.
			StreamWriter writer = new StreamWriter(stream);
			try
			{
				writer.Write(rtfBox.Rtf);
			}
			finally
			{
				if (writer != null)
					writer.Dispose();
			}
			rtfBox.Dispose();
		}
		
		/// <summary>
		/// Walks the element tree depth first. Each word takes its colour and bold or italic style
		/// from its first stroke. A word with no strokes keeps the previous selection formatting.
		/// Every word is followed by a space.
		/// </summary>
		static void AddWords(Elements elements, System.Windows.Forms.RichTextBox rtfBox)
		{
			if (elements == null)
				return;

			foreach (Element element in elements)
			{
				if (element is InkWordElement)
				{
					InkWordElement wordElement = element as InkWordElement;
					Strokes strokes = wordElement.GetStrokes();
					if (strokes.Count > 0)
					{
						Stroke stroke = strokes[0];
						FontStyle fontStyle = FontStyle.Regular;
						FormatFlags flags = Format.GetStyle(stroke.DrawingAttributes);
						if ((flags & FormatFlags.Bold) == FormatFlags.Bold)
						{
							fontStyle |= FontStyle.Bold;
						}
						if ((flags & FormatFlags.Italic) == FormatFlags.Italic)
						{
							fontStyle |= FontStyle.Italic;
						}
						rtfBox.SelectionColor = stroke.DrawingAttributes.Color;
						
						FontFamily fontFamily;
						try
						{
							// The FontFamily constructor throws ArgumentException when the family
							// is not installed, which selects the generic sans serif fallback.
							fontFamily = new FontFamily("Lucida Handwriting");
						}
						catch (ArgumentException)
						{
							fontFamily = new FontFamily(GenericFontFamilies.SansSerif);
						}
						rtfBox.SelectionFont = new Font(fontFamily, 12.0f, Format.GetSafeFontStyle(fontFamily, fontStyle));
					}
					rtfBox.AppendText(wordElement.Text);
					rtfBox.AppendText(Space);
				}
				// Children are visited after the element's own word text. A line element gets its
				// newline only after all its contents.
				AddWords(element.Elements, rtfBox);
				if (element is InkLineElement)
				{
					rtfBox.AppendText(NewLine);
				}
			}
		}
		
		/// <summary>
		/// Receives reader callbacks in document order. fGroupLevel tracks brace depth, and the
		/// fIn… and fIgnoreLevel fields store the depth at which a special group began.
		/// fNewParagraph defers paragraph breaks until more text arrives.
		/// </summary>
		class Parser : RtfParser.SARParser
		{
			public    Parser( Size pageSize )
			{
				fPageSize = pageSize;
			}

			public Document Document {
				get { return fDocument; }
			}
			
			public override void StartRtfDocument()
			{
				// Resets all state, so parsing starts from one page, empty tables and a default
				// 12-point Times New Roman format.
				fDocument = new Document();
				fPage = new Page(fDocument);
				fDocument.Pages.Add(fPage);
				
				fFontTable = new Hashtable();
				fCharSetTable = new Hashtable();
				fColorTable = new ArrayList();
				
				fGroupLevel = 0;
				
				fFormat = new Format();
				fFormat.Font = new Font("Times New Roman",12.0f,Garviria.OnCourse.Ink.Format.GetSafeFontStyle(new FontFamily("Times New Roman"),System.Drawing.FontStyle.Regular));
				
				fFormatList = new ArrayList();
				
				// The formatter stays suspended during bulk insertion and is re-enabled only
				// briefly, when height must be measured or the element is committed.
				fText = new TextElement(fPage, 1270, 1000, fPageSize.Width, new TextAttributes(fFormat.Font));
				fText.SuspendFormatter = true;
			}
			
			public override void EndRtfDocument()
			{
				// A nonzero group level here means unbalanced braces in the input.
				Debug.Assert((fGroupLevel == 0));
				
				// The last text element is committed to the current page only here, so a parse
				// that never reaches the end adds no text.
				fText.SuspendFormatter = false;
				fPage.DrawElements.Add(fText);
				fPage.UpdateSize();
			}
			
			public override void StartRtfGroup()
			{
				fGroupLevel++;
				// Pushes a snapshot so formatting changed inside the group is undone when it
				// closes.
				fFormatList.Add(fFormat.Clone());
			}
			
			public override void EndRtfGroup()
			{
				fGroupLevel--;
				fFormat = (Format) fFormatList[fFormatList.Count - 1];
				fFormatList.RemoveAt(fFormatList.Count - 1);
				
				// A flag clears only when its own group closes. Example: "{\rtf1{\fonttbl{\f0
				// Arial;}}}" sets fInFontTable to 2. Closing the font entry drops the level to 2,
				// which is not below 2, so the flag stays set. Closing the table drops it to 1 and
				// clears the flag.
				if ((fGroupLevel < fInFontTable))
				{
					fInFontTable = 0;
				}
				if ((fGroupLevel < fInColorTable))
				{
					fInColorTable = 0;
				}
				if ((fGroupLevel < fIgnoreLevel))
				{
					fIgnoreLevel = 0;
				}
				if ((fGroupLevel < fInListText))
				{
					fInListText = 0;
				}
			}
			
			public override void RtfText(string text)
			{
				if ((fIgnoreLevel > 0))
				{
					return;
				}
				
				if ((fInFontTable > 0))
				{
					// The first name seen for a font id wins; the ';' separators are trimmed.
					if (!(fFontTable.ContainsKey(fId)))
					{
						fFontTable.Add(fId,text.Trim(';'));
					}
				}
				else if ((fInColorTable > 0))
				{
					// Each text piece in the colour table, normally a ';', stores the colour built
					// so far from \red, \green and \blue. Because \colortbl resets to black, the
					// leading ';' makes entry 0 black.
					fColorTable.Add(fFormat.Color);
				}
				else if ((fInListText > 0))
				{
					// Any letter or digit in the list marker text makes the list numbered;
					// otherwise it stays Bullet, as set by \listtext.
					for (int index = 0; (index < text.Length); index++)
					{
						if (char.IsLetterOrDigit(text, index))
						{
							fLastListFormat = ListFormat.Numbered;
							break;
						}
					}
				}
				else
				{
					// A paragraph break is inserted lazily here, so a trailing \par adds no empty
					// paragraph at the end.
					if (fNewParagraph)
					{
						fNewParagraph = false;
						NewParagraph();
					}
					
					if (text.IndexOf('\r') >= 0)
						text = text.Replace( "\r", "");
					
					if (text.IndexOf('\n') >= 0)
						text = text.Replace( "\n", "" );

					
					if ((fIgnoreUnicodeCount > 0))
					{
						if ((fIgnoreUnicodeCount > text.Length))
						{
							fIgnoreUnicodeCount = (fIgnoreUnicodeCount - text.Length);
							text = string.Empty;
						}
						else
						{
							text = text.Substring(fIgnoreUnicodeCount);
							fIgnoreUnicodeCount = 0;
						}
					}
					
					// Appends at the end with the current format; paragraph column and level are
					// always 0 on import.
					fText.Insert(fText.Length, text.Trim('\r','\n'), new TextAttributes(fFormat.Font, fFormat.Color, null, fFormat.Baseline, fFormat.Alignment, fFormat.ListFormat, 0, 0));
				}
			}
			
			public override void RtfControl(string key, bool hasParam, int param)
			{
				if ((fIgnoreLevel > 0))
				{
					return;
				}
				
				switch (key)
				{
					case "*":
						// "\*" marks the enclosing group as an unknown destination, which is
						// skipped until it closes.
						fIgnoreLevel = fGroupLevel;
						return;
					
					case "'":
						// Each escaped byte is decoded alone, using the encoding of the current
						// font's charset.
						RtfText(GetEncoding(fFormat.CharSet).GetString(new byte[] { (byte)param }));
						return;
					
					case "{":
					case "}":
					case "\\":
						RtfText(key);
						return;
					
					case "~":
						RtfText(" ");
						return;
					
					case "_":
						RtfText("-");
						return;
				}
				
				// Unknown control symbols only raise a debug assertion; in release builds they are
				// ignored.
				System.Diagnostics.Debug.Fail("Unknown Control: " + key);
			}
			
			public override void RtfKeyword(string key, bool hasParam, int param)
			{
				if ((fIgnoreLevel > 0)) return;
				
				switch (key)
				{
					// Special, ignored Rtf keywords.
					case "aftncn":
					case "aftnsep":
					case "aftnsepc":
					case "annotation":
					case "background":
					case "bkmkend":
					case "bkmkstart":
					case "buptim":
					case "category":
					case "datafield":
					case "do":
					case "field":
					case "filetbl":
					case "footer":
					case "footerl":
					case "footerr":
					case "footerf":
					case "footnote":
					case "header":
					case "headerl":
					case "headerr":
					case "headerf":
					case "htmltag":
					case "info":
					case "listtable":
					case "listoverridetable":
					case "mhtmltag":
					case "objclass":
					case "objdata":
					case "object":
					case "pict":
					case "pxe":
					case "rxe":
					case "shppict":
					case "stylesheet":
					case "svb":
					case "tc":
					case "template":
					case "txe":
					case "ud":
					case "upr":
					case "xe":
						// Skipped destinations stop all three callbacks until the group at this
						// depth closes. Keywords not listed in this switch do nothing.
						fIgnoreLevel = fGroupLevel;
						return;
					
					case "fonttbl":
						fInFontTable = fGroupLevel;
						return;
					
					case "colortbl":
						fInColorTable = fGroupLevel;
						fFormat.Color = Color.Black;
						return;
					
					case "listtext":
						fLastListFormat = ListFormat.Bullet;
						fInListText = fGroupLevel;
						return;
					
					case "f":
						// Inside the font table "\f" records the entry being defined. Elsewhere it
						// selects that font, and ids with no table entry are ignored.
						if ((fInFontTable > 0))
						{
							fId = param;
							fFormat.CharSet = 0;
						}
						else if (fFontTable.ContainsKey(param))
						{
							fFormat.FontName = fFontTable[param].ToString();
							if (fCharSetTable.ContainsKey(param))
							{
								fFormat.CharSet = (int) fCharSetTable[param];
							}
							else
							{
								fFormat.CharSet = 0;
							}
							CreateFont();
						}
						return;
					
					case "fcharset":
						Debug.Assert((fInFontTable > 0));
						if (!(fCharSetTable.ContainsKey(fId)))
						{
							fCharSetTable.Add(fId, param);
						}
						return;
					
					case "fs":
						// Sizes are in half-points with integer division: \fs24 gives 12 and \fs25
						// also gives 12.
						fFormat.FontSize = param / 2;
						CreateFont();
						return;
					
					case "cf":
						// The parameter indexes fColorTable in the order the colour table listed
						// its entries.
						fFormat.Color = (Color) fColorTable[param];
						return;
					
					case "par":
						// A second \par with no text between calls RtfText, which flushes the
						// first break and inserts a space, so an empty paragraph holds one space.
						if (fNewParagraph)
						{
							RtfText(Space);
						}
						fNewParagraph = true;
						return;
					
					case "red":
						// Each component replaces one channel and keeps the others from the colour
						// built so far.
						fFormat.Color = Color.FromArgb(param, fFormat.Color.G, fFormat.Color.B);
						return;
					
					case "green":
						fFormat.Color = Color.FromArgb(fFormat.Color.R, param, fFormat.Color.B);
						return;
						
					case "blue":
						fFormat.Color = Color.FromArgb(fFormat.Color.R, fFormat.Color.G, param);
						return;
						
					case "tab":
						RtfText( "    " );
						return;
					
					case "pard":
						// Resets paragraph properties but leaves the font as it is.
						fFormat.ListFormat = ListFormat.None;
						fFormat.Alignment = Alignment.Left;
						fFormat.Baseline = Baseline.Normal;
						return;
					
					case "plain":
						fFormat.ListFormat = ListFormat.None;
						fFormat.Alignment = Alignment.Left;
						fFormat.Baseline = Baseline.Normal;
						fFormat.FontStyle = FontStyle.Regular;
						fFormat.FontSize = 12.0f;
						// Font 0 from the table becomes the base font when present; otherwise the
						// current font name is kept.
						if (fFontTable.ContainsKey(0))
						{
							fFormat.FontName = fFontTable[0].ToString();
						}
						CreateFont();
						return;
					
					case "ql":
						fFormat.Alignment = Alignment.Left;
						return;
						
					case "qc":
						fFormat.Alignment = Alignment.Center;
						return;
						
					case "qr":
						fFormat.Alignment = Alignment.Right;
						return;
						
					case "b":
						// A bare keyword sets the style; any parameter, as in \b0, clears it.
						if ((hasParam == false))
						{
							fFormat.FontStyle = (fFormat.FontStyle | FontStyle.Bold);
						}
						else
						{
							fFormat.FontStyle = (fFormat.FontStyle & ~FontStyle.Bold);
						}
						CreateFont();
						return;
					
					case "i":
						if ((hasParam == false))
						{
							fFormat.FontStyle = (fFormat.FontStyle | FontStyle.Italic);
						}
						else
						{
							fFormat.FontStyle = (fFormat.FontStyle & ~FontStyle.Italic);
						}
						CreateFont();
						return;
					
					case "ul":
						fFormat.FontStyle = (fFormat.FontStyle | FontStyle.Underline);
						CreateFont();
						return;
					
					case "ulnone":
						fFormat.FontStyle = (fFormat.FontStyle & ~FontStyle.Underline);
						CreateFont();
						return;
					
					case "strike":
						if ((hasParam == false))
						{
							fFormat.FontStyle = (fFormat.FontStyle | FontStyle.Strikeout);
						}
						else
						{
							fFormat.FontStyle = (fFormat.FontStyle & ~FontStyle.Strikeout);
						}
						CreateFont();
						return;
					
					case "super":
						fFormat.Baseline = Baseline.Superscript;
						return;
						
					case "sub":
						fFormat.Baseline = Baseline.Subscript;
						return;
						
					case "ls":
						fFormat.ListFormat = fLastListFormat;
						return;
						
					case "u":
						RtfText(((char)param).ToString());
						// The fallback count is set after the character is inserted, so only the
						// characters that follow are skipped.
						fIgnoreUnicodeCount = fUnicodeCount;
						return;
						
					case "uc":
						fUnicodeCount = param;
						return;
					
					case "ansicpg":
						fCodePage = param;
						return;
						
					case "line":
						NewLine();
						// A line break keeps the text in the same paragraph, and any pending \par
						// before it is discarded.
						fNewParagraph = false;
						return;
					
					case "page":
						NewPage();
						fNewParagraph = false;
						return;
				}
			}
			
			/// <summary>
			/// Inserts the break, then turns the formatter on so BoundingBox reflects the content.
			/// When the height reaches the page height, the element is committed and a new page
			/// with the same stationery receives a fresh element. The paragraph that overflowed
			/// stays on the old page.
			/// </summary>
			void NewParagraph()
			{
				fText.Insert(fText.Length, RichText.NewLine, new TextAttributes(fFormat.Font, fFormat.Color, null, fFormat.Baseline, fFormat.Alignment, fFormat.ListFormat, 0, 0));
				fText.SuspendFormatter = false;
				
				if (( fText.BoundingBox.Height >= fPageSize.Height ))
				{
					fPage.DrawElements.Add(fText);
					fPage.UpdateSize();
					
					Stationery stationery = fPage.Stationery;
					fPage = new Page(fDocument);
					fPage.Stationery = stationery;
					fDocument.Pages.Add(fPage);
					
				fText = new TextElement(fPage, 1270, 1000, fPageSize.Width, new TextAttributes(fFormat.Font));
				}
				
				fText.SuspendFormatter = true;
			}
			
			/// <summary>
			/// Commits the current element and starts a new page unconditionally, keeping the
			/// stationery.
			/// </summary>
			void NewPage()
			{
				fText.SuspendFormatter = false;
				fPage.DrawElements.Add(fText);
				fPage.UpdateSize();
				
				Stationery stationery = fPage.Stationery;
				fPage = new Page(fDocument);
				fPage.Stationery = stationery;
				fDocument.Pages.Add(fPage);
				
				fText = new TextElement(fPage, 1270, 1000, fPageSize.Width, new TextAttributes(fFormat.Font));
				fText.SuspendFormatter = true;
			}
			
			void NewLine()
			{
				int paragraphIndex = fText.GetCursorParagraph(fText.Length).Index;

				// A form-feed character marks a line break inside the paragraph; it carries the
				// paragraph's column and level so the line stays in that paragraph.
				fText.Insert(fText.Length, TextElement.CreateTextRangeFromRawText('\f'.ToString(), new TextAttributes(fFormat.Font), fText.GetParagraphColumn(paragraphIndex), fText.GetParagraphLevel(paragraphIndex)));
			}
			
			void CreateFont()
			{
				// If the font cannot be created, the previous Font object stays in effect while
				// the name, size and style fields keep the new values.
				try
				{
					fFormat.Font = new Font(fFormat.FontName, fFormat.FontSize, fFormat.FontStyle);
				}
				catch
				{
					return;
				}
			}
			
			/// <summary>
			/// Maps RTF \fcharset values to code pages. Unlisted charsets use the document's
			/// \ansicpg value, which defaults to 1252. A code page that cannot be loaded falls back
			/// to Encoding.GetEncoding(0), the system default ANSI code page.
			/// </summary>
			Encoding GetEncoding(int charset)
			{
				int codePage = fCodePage;
				switch (charset)
				{
					case 77:
						codePage = 10000;
						break;
					
					case 128:
						codePage = 932;
						break;
					
					case 130:
						codePage = 1361;
						break;
					
					case 134:
						codePage = 936;
						break;
					
					case 136:
						codePage = 950;
						break;
					
					case 161:
						codePage = 1253;
						break;
					
					case 162:
						codePage = 1254;
						break;
					
					case 163:
						codePage = 1258;
						break;
					
					case 177:
					case 181:
						codePage = 1255;
						break;
					
					case 178:
					case 179:
					case 180:
						codePage = 1256;
						break;
					
					case 186:
						codePage = 1257;
						break;
					
					case 204:
						codePage = 1251;
						break;
					
					case 222:
						codePage = 874;
						break;
					
					case 238:
						codePage = 1250;
						break;
					
					case 254:
						codePage = 437;
						break;
						
					default:
						break;
				}
				
				try
				{
					return Encoding.GetEncoding(codePage);
				}
				catch
				{
					return Encoding.GetEncoding(0);
				}
			}
			
			/// <summary>
			/// Mutable character and paragraph state. One instance is current, and clones saved per
			/// group restore it when the group closes.
			/// </summary>
			class Format
			{
				public      Font Font
				{
					get { return fFont; }
					set { fFont = value; }
				}
								
				public string FontName
				{
					get { return fFontName; }
					set { fFontName = value; }
				}
					
				public float FontSize
				{
					get { return fFontSize; }
					set { fFontSize = value; }
				}
					
				public      FontStyle FontStyle
				{
					get { return fFontStyle; }
					set { fFontStyle = value; }
				}
					
				public      int CharSet
				{
					get { return fCharSet; }
					set { fCharSet = value; }
				}
					
				public      Color Color
				{
					get { return fColor; }
					set { fColor = value; }
				}
					
				public      Alignment Alignment
				{
					get { return fAlignment; }
					set { fAlignment = value; }
				}
					
				public      Baseline Baseline
				{
					get { return fBaseline; }
					set { fBaseline = value; }
				}
					
				public      ListFormat ListFormat
				{
					get { return fListFormat; }
					set { fListFormat = value; }
				}
				
				/// <summary>
				/// Copies every field; the Font reference is shared between the copies.
				/// </summary>
				public      Format Clone()
				{
					Format format = new Format();
					
					format.Font = Font;
					format.FontName = FontName;
					format.FontSize = FontSize;
					format.FontStyle = FontStyle;
					format.Color = Color;
					format.Alignment = Alignment;
					format.Baseline = Baseline;
					format.ListFormat = ListFormat;
					format.CharSet = CharSet;
					
					return format;
				}
				
				#region Format members
				Font fFont;
				
				string fFontName = string.Empty;
				
				float fFontSize = 12.0f;
				
				FontStyle fFontStyle = FontStyle.Regular;
				
				int fCharSet = 0;
				
			     Color fColor = Color.Black;
				
				Alignment fAlignment = Alignment.Left;
				Baseline fBaseline = Baseline.Normal;
				ListFormat fListFormat = ListFormat.None;
				#endregion
			}
			
			#region Parser members
			Document fDocument;
			Page fPage;
			TextElement fText;
			
			int fGroupLevel;
			
			/// <summary>
			/// Maps font ids to names; fCharSetTable maps the same ids to \fcharset values, and the
			/// first value seen wins.
			/// </summary>
			Hashtable fFontTable;
			Hashtable fCharSetTable;
			ArrayList fColorTable;
			
			ArrayList fFormatList;
			
			bool fNewParagraph = false;
			
			/// <summary>
			/// Id of the font-table entry being read, used as the key by both the name and the
			/// charset tables.
			/// </summary>
			int fId = -1;
			/// <summary>
			/// These hold the group depth at which the table, list text or ignored group began; 0
			/// means not inside one.
			/// </summary>
			int fInFontTable = 0;
			int fInColorTable = 0;
			int fInListText = 0;
			int fIgnoreLevel = 0;
			int fUnicodeCount = 1;
			int fIgnoreUnicodeCount = 0;
			int fCodePage = 1252;
			
			Format fFormat = new Format();
			/// <summary>
			/// List type of the most recent \listtext marker, applied to the format by \ls.
			/// </summary>
			ListFormat fLastListFormat = ListFormat.Bullet;
			
			Size fPageSize = Size.Empty;
			#endregion
		}
	}
}
