using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Collections;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using Microsoft.Ink;

using Garviria.OnCourse.Web;
using Garviria.OnCourse.Properties;

namespace Garviria.OnCourse.Ink.EditOperations
{
	/// <summary>
	/// An EditOperation the inserts or deletes elements.
	/// It can be used for SOME nested operations.
	/// </summary>
	internal class EditElements : EditOperation
	{
		private Scribble fScribble;					// The scribble.
		private ScribbleSelection fOldSelection;	// The selection that generated
													// the operation.  Can be either
													// EmptySelection or ElementSelection.
		private ScribbleSelection fNewSelection;	// The new selection to use when the 
													// operation is redone.
		private ScribbleSelection fOldEmptySelection;	// The new EmptySelection to use when the 
														// operation is undone.
		private ScribbleSelection fNewEmptySelection;	// The new EmptySelection to use when the 
														// operation is redone.
		private CascadeElements fCascade = null;		// For cascading page elements.
		private bool fInsert;						// Whether or not to insert or delete.
		private bool fSelect;						// Whether or not to restore the selection.
		private ArrayList fPages;					// The pages.
		
		/// <summary>
		/// Initializes a new instance of the EditElements class with the
		/// specified ink object.
		/// </summary>
		/// <param name="scribble">The scribble to be used for painting.</param>
		public EditElements(Scribble scribble) : base(scribble)
		{
			fScribble = scribble;
			fPages = new ArrayList();
		}
		
		/// <summary>
		/// Undoes the operation specified in the constructor.
		/// </summary>
		/// <param name="selection"></param>
		/// <returns></returns>
		public override Selection Undo(Selection selection)
		{
			if (fCascade != null)
			{
				fCascade.Undo(selection);
			}
			
			if (fInsert)
			{
				return DeleteElements();
			}
		
			return InsertElements();
		}
		
		/// <summary>
		/// Redoes the operation specified in the constructor.
		/// </summary>
		/// <param name="selection"></param>
		/// <returns></returns>
		public override Selection Redo(Selection selection)
		{
			Selection sel;
			if (fInsert)
			{
				sel = InsertElements();
			}
			else
			{
				sel = DeleteElements();
			}
			
			if (fCascade != null)
			{
				fCascade.Redo(sel);
			}
			return sel;
		}

		/// <summary>
		/// A stroke is being inserted. A stroke has its own
		/// undo/redo info so cannot nest this operation.
		///
		/// An empty selection with empty range is returned.
		/// </summary>
		/// <param name="selection"></param>
		/// <param name="stroke"></param>
		/// <returns></returns>
		public Selection StrokeInserted(
			Selection selection,
			Stroke stroke)
		{
			// Lookup old properties.
			Strokes oldStrokes = stroke.Ink.CreateStrokes();
			oldStrokes.Add(stroke);
			fOldSelection = ElementSelection.CreateSelection((selection as ScribbleSelection).CursorPage,
				(selection as ScribbleSelection).CaretLocation, oldStrokes);
			fInsert = true;
			fSelect = false;
		
			// Add stroke to page.
			PageInfo pageInfo = new PageInfo(fOldSelection.CursorPage);
			pageInfo.SaveStrokes(oldStrokes);
			fPages.Add(pageInfo);

			// Notify painting system.
			fScribble.InternalChanged();

			// Lookup new properties.
			Point[] pts = stroke.GetPoints();
			fNewSelection = ElementSelection.CreateSelection(pageInfo.Page,
				fOldSelection.CaretLocation, oldStrokes);
			fNewEmptySelection = ScribbleSelection.CreateSelection(pageInfo.Page, pts[pts.Length - 1]);
			fOldEmptySelection = fNewEmptySelection;
		
			return fNewEmptySelection;
		}
		
		/// <summary>
		/// A stroke is being deleted. A stroke has its own
		/// undo/redo info so cannot nest this operation.
		///
		/// An empty selection with empty range is returned.
		/// </summary>
		/// <param name="selection"></param>
		/// <param name="stroke"></param>
		/// <returns></returns>
		public Selection StrokeDeleting(
			Selection selection,
			Stroke stroke)
		{
			// Lookup old properties.
			Strokes oldStrokes = stroke.Ink.CreateStrokes();
			oldStrokes.Add(stroke);
			fOldSelection = ElementSelection.CreateSelection((selection as ScribbleSelection).CursorPage,
				(selection as ScribbleSelection).CaretLocation, oldStrokes);
			fInsert = false;
			fSelect = false;
			
			// Remove stroke from page.
			PageInfo pageInfo = new PageInfo(fOldSelection.CursorPage);
			pageInfo.SaveStrokes(oldStrokes);
			fPages.Add(pageInfo);

			// Notify painting system.
			fScribble.InternalChanged();

			// Lookup new properties.
			Point[] pts = stroke.GetPoints();
			fNewSelection = ElementSelection.CreateSelection(pageInfo.Page,
				fOldSelection.CaretLocation, oldStrokes);
			fNewEmptySelection = ScribbleSelection.CreateSelection(pageInfo.Page, pts[0]);
			fOldEmptySelection = fNewEmptySelection;

			return fNewEmptySelection;
		}
		
		/// <summary>
		/// Inserts a collection of DrawElements on a Page.
		/// The cursor is inserted like a string.
		///
		/// An ElementSelection containting the strokes of the new
		/// text element, containing a full range.
		/// </summary>
		/// <param name="selection"></param>
		/// <param name="index"></param>
		/// <param name="elements"></param>
		/// <returns></returns>
		public Selection Insert(
			Selection selection,
			int index,
			DrawElement[] elements
			)
		{
			// Lookup old properties.
			fOldSelection = (selection as ScribbleSelection);
			fInsert = true;
			fSelect = false;

			// Load element info now.
			PageInfo pageInfo = new PageInfo(fOldSelection.CursorPage);
			index = Math.Min(pageInfo.Page.DrawElements.Count, index);
			Point pos = Point.Empty;
			for (int i = 0; i < elements.Length; i++)
			{
				if (elements[i] is GroupElement)
				{
					// Verify.
					throw new ArgumentException("Insert can not insert Group elements.");
				}
				
				ElementInfo info = new ElementInfo(index + i, elements[i]);
				pageInfo.Elements.Add(info);
				if (i == 0)
				{
					pos = info.Element.BoundingBox.Location;
				}
				else
				{
					pos.X = Math.Min(info.Element.BoundingBox.Location.X, pos.X);
					pos.Y = Math.Min(info.Element.BoundingBox.Location.Y, pos.Y);
				}
			}
			fPages.Add(pageInfo);

			// Lookup new properties.
			fNewSelection = ElementSelection.CreateSelection(pageInfo.Page, pos, null,
				elements);
			fNewEmptySelection = ScribbleSelection.CreateSelection(pageInfo.Page, pos);
			fOldEmptySelection = fNewEmptySelection;

			// Insert elements.
			return InsertElements();
		}

		/// <summary>
		/// Inserts a text range at the cursor.
		/// There can either be no specified CursorTextElement,
		/// or it must be the first page and the selection is
		/// empty.
		/// 
		/// An ElementSelection containting the strokes of the new
		/// text element, containing a full range.
		/// </summary>
		/// <param name="selection"></param>
		/// <param name="range"></param>
		/// <returns></returns>
		public Selection Insert(
			Selection selection,
			TextRange range
			)
		{
			// Lookup old properties.
			fOldSelection = (selection as ScribbleSelection);
			fInsert = true;
			fSelect = false;

			// Load text element info now.
			PageInfo pageInfo = new PageInfo(fOldSelection.CursorPage);
			int index;
			TextElement text;
			int cursor;
			if (fOldSelection.CursorElement != null)
			{
				index = pageInfo.Page.DrawElements.IndexOf(fOldSelection.CursorElement);
				text = fOldSelection.CursorElement;
				cursor = fOldSelection.Cursor;
				fOldEmptySelection = fOldSelection;
			}
			else
			{
				index = pageInfo.Page.DrawElements.Count;
				Point pos = fOldSelection.CaretLocation;
				text = new TextElement(pageInfo.Page, pos.X, pos.Y, 0, fScribble.CurrentAttributes);
				cursor = 0;
				fOldEmptySelection = ScribbleSelection.CreateSelection(pageInfo.Page, pos);
			}
			Rectangle oldBounds = text.BoundingBox;

			ElementInfo info = new ElementInfo(index, text);
			RangeInfo rangeInfo = new RangeInfo(cursor);
			rangeInfo.Range = range;
			rangeInfo.Width = text.BoundingBox.Width;
			rangeInfo.AutoWidth = text.AutoWidth;
			info.Ranges.Add(rangeInfo);
			pageInfo.Elements.Add(info);
			fPages.Add(pageInfo);

			// Update page padding.
			pageInfo.Page.UpdateSize();

			// Lookup new properties.
			fNewSelection = ElementSelection.CreateSelection(pageInfo.Page,
				info.Element as TextElement, cursor, cursor + rangeInfo.Range.Length);
			fNewEmptySelection = ScribbleSelection.CreateSelection(pageInfo.Page,
				info.Element as TextElement, cursor + rangeInfo.Range.Length);
			
			// Insert element.
			Selection sel = InsertElements();
			Rectangle newBounds = text.BoundingBox;
			if (newBounds.Height > oldBounds.Height)
			{
				// Cascade elements below it.
				fCascade = new CascadeElements(fScribble);
				fCascade.Do(fNewSelection, text, oldBounds, newBounds);
			}
			
			return sel;
		}

		/// <summary>
		/// Deletes a number of characters. If repeat is positive deletes
		/// forward, otherwise, deletes backwards.
		///
		/// An empty selection containting selection's TextElement if
		/// text elements were not all deleted.
		/// </summary>
		/// <param name="selection"></param>
		/// <param name="repeat">Number of times to repeat.
		/// If negative, deletes backwards.</param>
		/// <returns></returns>
		public Selection Delete(
			Selection selection,
			int repeat)
		{
			// Lookup old properties.
			fOldSelection = (selection as ScribbleSelection);
			fOldEmptySelection = ScribbleSelection.CreateSelection(fOldSelection.CursorPage,
				fOldSelection.CaretLocation);
			
			Page page = null;
			TextElement text = null;
			int cursor = 0;
			int length = 0;

			if (fOldSelection is ElementSelection)
			{
				// Verify
				fInsert = false;
				fSelect = true;
				
				// Query element selection.
				ElementSelection elementSel = selection as ElementSelection;
				foreach (ElementSelectionPage pageSel in elementSel)
				{
					PageInfo pageInfo = new PageInfo(pageSel.Page);

					// Query strokes to delete.
					Strokes strokesToDelete = pageSel.GetStrokes();
					foreach (ElementSelectionElement elementSel2 in pageSel)
					{
						// Lookup draw element index.
						if (elementSel2.Count > 0)
						{
							// Delete text ranges.
							int drawIndex = pageInfo.Page.DrawElements.IndexOf(elementSel2.Element);

							TextElement txt = elementSel2.Element as TextElement;
							ElementInfo info = new ElementInfo(drawIndex, txt);
							foreach (ElementSelectionRange range in elementSel2)
							{
								int rAnchor = Math.Min(range.Anchor, range.Cursor);
								int rCursor = Math.Max(range.Anchor, range.Cursor);

								RangeInfo rangeInfo = new RangeInfo(rAnchor);
								if ((rAnchor == 0 || txt[rAnchor - 1] == '\r') && txt[rCursor] == '\r')
								{
									if (rAnchor == 0)
									{
										// Account for special case: deleting newline char at end.
										// Undo will not be able to restore this correctly.
										// Fix this by subtituting the deletion a "\r".
										rangeInfo.Tail = TextElement.CreateTextRangeFromRawText(new string('\r',1), 
											fScribble.CurrentAttributes, 0, 0);
									}
									rCursor++;
								}
								rangeInfo.Range = txt.GetTextRange(rAnchor, rCursor - rAnchor);
								rangeInfo.Width = txt.BoundingBox.Width;
								rangeInfo.AutoWidth = txt.AutoWidth;

								TextIndex paragraph = txt.GetCursorParagraph(rangeInfo.Cursor);
								if (paragraph.Offset == 0)
								{
									// Expand delete to include paragraph as well.
									rangeInfo.ColumnShift = Math.Min(
										txt.GetParagraphColumn(paragraph.Index) - 
										txt.GetParagraphColumn(txt.GetCursorParagraph(
											Math.Min(rangeInfo.Cursor + rangeInfo.Range.Length,
											txt.Length)).Index), 0);
									rangeInfo.LevelShift = Math.Min(
										txt.GetParagraphLevel(paragraph.Index) - 
										txt.GetParagraphLevel(txt.GetCursorParagraph(
											Math.Min(rangeInfo.Cursor + rangeInfo.Range.Length,
											txt.Length)).Index), 0);
								}
								if (rangeInfo.ColumnShift != 0)
								{
									// Shift columns here.
									int c = Math.Min(
										rangeInfo.Cursor + rangeInfo.Range.Length,
										txt.Length);
									TextIndex par = txt.GetCursorParagraph(c);
									int pc = txt.GetParagraphColumn(par.Index);
									int pn = par.Index + 1;
									while (pn < txt.Paragraphs && txt.GetParagraphColumn(pn) >= pc)
									{
										pn++;
									}
									rangeInfo.ColumnMax = txt.GetEndOfParagraphCursor(pn - 1) 
										- c;
								}
								if (rangeInfo.LevelShift != 0)
								{
									// Shift levels here.
									int c = Math.Min(
										rangeInfo.Cursor + rangeInfo.Range.Length,
										txt.Length);
									TextIndex par = txt.GetCursorParagraph(c);
									int pc = txt.GetParagraphLevel(par.Index);
									int pn = par.Index + 1;
									while (pn < txt.Paragraphs && txt.GetParagraphLevel(pn) >= pc)
									{
										pn++;
									}
									rangeInfo.LevelMax = txt.GetEndOfParagraphCursor(pn - 1)
										 - c;
								}

								info.Ranges.Add(rangeInfo);
							}
							info.Ranges.Sort();
							pageInfo.Elements.Add(info);
						}
						else
						{
							// Delete group element.
							int drawIndex = pageInfo.Page.DrawElements.IndexOf(
								elementSel2.Element);
							ElementInfo info = new ElementInfo(drawIndex, 
								elementSel2.Element);
							pageInfo.Elements.Add(info);
							
							if (info.Element is GroupElement)
							{
								// Remove group strokes.
								Strokes grouped = (elementSel2.Element as GroupElement).
									GetStrokes(true);
								if (grouped != null && grouped.Count > 0)
								{
									strokesToDelete.Add(grouped);
								}
							}							
						}
					}
					pageInfo.Elements.Sort();
					pageInfo.SaveStrokes(strokesToDelete);
					fPages.Add(pageInfo);
				}
				
				// Handle special case of single text element cursor over deletion.
				if (fOldSelection.CursorElement != null)
				{
					// Verify we deleted only one text element and one range strip.
					Debug.Assert(fPages.Count == 1);
					PageInfo pageInfo = fPages[0] as PageInfo;

					Debug.Assert(pageInfo.Elements.Count == 1);
					ElementInfo info = pageInfo.Elements[0] as ElementInfo;

					Debug.Assert(info.Ranges.Count == 1);
					RangeInfo rangeInfo = info.Ranges[0] as RangeInfo;

					page = pageInfo.Page;
					text = info.Element as TextElement;
					cursor = Math.Min(rangeInfo.Cursor, text.Length - rangeInfo.Range.Length);
					length = rangeInfo.Range.Length;

					fOldEmptySelection = ScribbleSelection.CreateSelection(page, text, cursor);
				}
			}
			else if (fOldSelection.CursorElement != null)
			{
				// Verify.
				fInsert = false;
				fSelect = false;
				
				// Prepare page and element information.
				PageInfo pageInfo = new PageInfo(fOldSelection.CursorPage);
				int drawIndex = pageInfo.Page.DrawElements.IndexOf(fOldSelection.CursorElement);
				TextElement txt = fOldSelection.CursorElement;
				ElementInfo info = new ElementInfo(drawIndex, txt);
				
				// Get and verify range.
				int curPos = fOldSelection.Cursor;
				if (repeat < 0)
				{
					// Can't delete past the start.
					repeat = Math.Max(-curPos, repeat);
				}
				else
				{
					// Can't delete past the end.
					repeat = Math.Min(txt.Length - curPos, repeat);
				}

				RangeInfo rangeInfo = new RangeInfo(Math.Min(curPos, curPos + repeat));
				int cursor2 = Math.Max(curPos, curPos + repeat);
				rangeInfo.Range = txt.GetTextRange(rangeInfo.Cursor, cursor2 - rangeInfo.Cursor);
				rangeInfo.Width = txt.BoundingBox.Width;
				rangeInfo.AutoWidth = txt.AutoWidth;
				TextIndex paragraph = txt.GetCursorParagraph(rangeInfo.Cursor);
				if (paragraph.Offset == 0)
				{
					// Expand delete to include paragraph as well.
					rangeInfo.ColumnShift = Math.Min(
						txt.GetParagraphColumn(paragraph.Index) - 
						txt.GetParagraphColumn(txt.GetCursorParagraph(
							Math.Min(rangeInfo.Cursor + rangeInfo.Range.Length,
							txt.Length)).Index), 0);
					rangeInfo.LevelShift = Math.Min(
						txt.GetParagraphLevel(paragraph.Index) - 
						txt.GetParagraphLevel(txt.GetCursorParagraph(
							Math.Min(rangeInfo.Cursor + rangeInfo.Range.Length,
							txt.Length)).Index), 0);
				}
				if (rangeInfo.ColumnShift != 0)
				{
					// Shift columns here.
					int c = Math.Min(
						rangeInfo.Cursor + rangeInfo.Range.Length,
						txt.Length);
					TextIndex par = txt.GetCursorParagraph(c);
					int pc = txt.GetParagraphColumn(par.Index);
					int pn = par.Index + 1;
					while (pn < txt.Paragraphs && txt.GetParagraphColumn(pn) >= pc)
					{
						pn++;
					}
					rangeInfo.ColumnMax = txt.GetEndOfParagraphCursor(pn - 1) 
						- c;
				}
				if (rangeInfo.LevelShift != 0)
				{
					// Shift levels here.
					int c = Math.Min(
						rangeInfo.Cursor + rangeInfo.Range.Length,
						txt.Length);
					TextIndex par = txt.GetCursorParagraph(c);
					int pc = txt.GetParagraphLevel(par.Index);
					int pn = par.Index + 1;
					while (pn < txt.Paragraphs && txt.GetParagraphLevel(pn) >= pc)
					{
						pn++;
					}
					rangeInfo.LevelMax = txt.GetEndOfParagraphCursor(pn - 1) 
						 - c;
				}

				info.Ranges.Add(rangeInfo);
				
				pageInfo.Elements.Add(info);
				fPages.Add(pageInfo);
				
				// Store return values.
				page = pageInfo.Page;
				text = info.Element as TextElement;
				cursor = rangeInfo.Cursor;
				length = rangeInfo.Range.Length;
				
				fOldEmptySelection = ScribbleSelection.CreateSelection(page, text, 
					repeat < 0 ? cursor - repeat : cursor);
			}
			else
			{
				// Don't delete anything.
				return selection;
			}
		
			if (page != null && text != null)
			{
				if (text.Length - length > 0)
				{
					fNewSelection = ScribbleSelection.CreateSelection(page, text, cursor);
				}
				else
				{
					// Set selection to be on next text element.
					Matrix view = new Matrix();
					view.Multiply(fScribble.Overlay.ObjectTransform, MatrixOrder.Prepend);
					view.Multiply(fScribble.Overlay.ViewTransform, MatrixOrder.Prepend);
					float xform = view.Elements[0];
					float dx = view.Elements[3];
					fNewSelection = ScribbleSelection.CreateSelection(page, text.GetCursorCaret(
						cursor, xform, dx).Location);
				}
			}
			else
			{
				fNewSelection = ScribbleSelection.CreateSelection(fOldSelection.CursorPage, 
					fOldSelection.CaretLocation);
			}
			fNewEmptySelection = fNewSelection;
		
			// Remove element.
			return DeleteElements();
		}
		
		public Selection Delete(Selection selection)
		{
			return Delete(selection, 1);
		}

		/// <summary>
		/// Pastes data at a given location.
		///
		/// An ElementSelection containting the strokes of the new
		/// elements, containing ranges for text element insertions.
		/// </summary>
		/// <param name="selection"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		public Selection Paste(
			Selection selection, 
			int x, 
			int y,
			Rectangle rectangle,			// Either bounding box or mouse rect.
			IDataObject data)
		{
			Debug.Assert(selection.IsEmpty);
			if (!CanPaste(data) || !selection.IsEmpty)
			{
				return selection;
			}
			fOldSelection = (selection as ScribbleSelection);
			fOldEmptySelection = ScribbleSelection.CreateSelection(fOldSelection.CursorPage,
				fOldSelection.CaretLocation);
			Rectangle drawBox = Rectangle.Empty;
			if (fOldSelection.CursorElement != null)
			{
				drawBox = fOldSelection.CursorElement.BoundingBox;
			}

			Page page = fOldSelection.CursorPage;
			int index = fScribble.Document.Pages.IndexOf(page);
			if (data.GetDataPresent(TextData.ClipboardFormat.Name))
			{
				// This handles text paste from OnCourse.
				TextReader reader = new StringReader((string) data.GetData(
					TextData.ClipboardFormat.Name));
				LoadRangesFromStream(reader, fOldSelection as ScribbleSelection, x, y, rectangle);
			}
			else if (data.GetDataPresent(ElementData.ClipboardFormat.Name))
			{
				// This handles element paste from OnCourse.
				TextReader reader = new StringReader((string) data.GetData(
					ElementData.ClipboardFormat.Name));
				LoadElementsFromStream(reader, page, x, y, rectangle);
			}
			else if (HasInkSerializedFormat(data))
			{
				// Ink will handle Microsoft Word to scribble conversion.
				fScribble.InternalStrokesAdding(page);
				Strokes strokes = page.Ink.ClipboardPaste(new Point(x, y), data);
				PageInfo newPage = new PageInfo(page);
				newPage.SaveStrokes(strokes);
				fPages.Add(newPage);
			}
			else if (data.GetDataPresent(DataFormats.Html))
			{
				// Handles Internet Explorer to scribble conversion.
				String dataString = (String) data.GetData(DataFormats.Html, false);

				// Find possible sourceURL.
				// Don't use real parser, just use Regex.
				Regex sourceRegex = new Regex(@"SourceURL:(?<source>.*)", 
					RegexOptions.Compiled);
				Match sourceMatch = sourceRegex.Match(dataString);

				// Find possible MS word URL.
				Regex msWordNamespaceRegex = new Regex(@"(?<msword>urn:schemas-microsoft-com:office:word)", 
					RegexOptions.Compiled);
				Match msWordMatch = msWordNamespaceRegex.Match(dataString);
				
				String sourceUrl = "";
				Uri url = null;
				if (sourceMatch.Success)
				{
					sourceUrl = sourceMatch.Groups["source"].Value.Trim();
					try 
					{
						url = new Uri(sourceUrl);
					}
					catch (UriFormatException)
					{
						// Don't set any url.
					}
				}

				LoadRangesFromHtml(dataString, sourceUrl, fOldSelection as ScribbleSelection, x, y, rectangle);
			}
			else if (data.GetDataPresent(DataFormats.Rtf))
			{
				// This handles RTF paste from Wordpad, Word, etc.
				Object rtfData = data.GetData(DataFormats.Rtf);
				LoadRangesFromRtf((String)rtfData, fOldSelection as ScribbleSelection, x, y, rectangle);
			}
			else if (data.GetDataPresent(DataFormats.FileDrop))
			{
				// This handles File drop.
				String[] files = (String[])data.GetData(DataFormats.FileDrop);
				LoadRangesFromFiles(files, fOldSelection as ScribbleSelection, x, y, rectangle);
			}
			else if (data.GetDataPresent(DataFormats.UnicodeText))
			{
				// This handles UnicodeText paste from Wordpad, Word, etc.
				String dataString = (String) data.GetData(DataFormats.UnicodeText);
				LoadRangesFromString(dataString, fOldSelection as ScribbleSelection, x, y, rectangle);
			}
			else if (data.GetDataPresent(DataFormats.StringFormat))
			{
				// This handles plain text paste from Notepad, Word, etc.
				String dataString = (String) data.GetData(DataFormats.StringFormat);
				LoadRangesFromString(dataString, fOldSelection as ScribbleSelection, x, y, rectangle);
			}
			else if (data.GetDataPresent(DataFormats.Bitmap))
			{
				// This handles Bitmap paste
				PageInfo newPage = new PageInfo(page);
				Object bitmapData = data.GetData(DataFormats.Bitmap);
				
				Image image = null;
				Stream imageStream = null;
				if (bitmapData is Stream)
				{
					imageStream = (Stream) bitmapData;
					image = Image.FromStream(imageStream);
				}
				else if (bitmapData is Image)
				{
					image = bitmapData as Image;
					imageStream = new MemoryStream();
					image.Save(imageStream, ImageFormat.Bmp);
				}

				if (image != null)
				{
					// Compute initial picture box.
					Rectangle pictureBox = Rectangle.Empty;
					pictureBox.X = x;
					pictureBox.Y = y;
					using (Graphics gr = Graphics.FromHwnd(IntPtr.Zero))
					{
						pictureBox.Width = (new PixelMapX(gr)).P2H(image.Width);
						pictureBox.Height = (new PixelMapY(gr)).P2H(image.Height);
					}

					PictureElement pictureElement = new PictureElement(page, pictureBox, imageStream);
					ElementInfo pictureInfo = new ElementInfo(page.DrawElements.Count, pictureElement);
					newPage.Elements.Add(pictureInfo);
					fPages.Add(newPage);

					// Insert picture.
					page.DrawElements.Add(pictureElement);
					fScribble.InternalInvalidate(page, pictureElement.BoundingBoxWithAdornments);
				}
			}

			// Verify that something was pasted.
			if (fPages.Count == 0)
			{
				return selection;
			}

			fInsert = true;
			fSelect = true;

			// Store off created strokes.
			ArrayList selectionPages = new ArrayList();
			foreach (object obj in fPages)
			{
				PageInfo pageInfo = (PageInfo) obj;
				
				// Convert TextRange to ElementSelectionRange.
				ArrayList selectionElements = new ArrayList();

				Strokes strokes = pageInfo.GetStrokes();
				if (strokes == null)
				{
					strokes = pageInfo.Page.Ink.CreateStrokes();
				}

				foreach (ElementInfo elementInfo in pageInfo.Elements)
				{
					ArrayList ranges = new ArrayList();
					foreach (RangeInfo range in elementInfo.Ranges)
					{
						if (range.Cursor != 0 || (range.Range.Length !=
							(elementInfo.Element as TextElement).Length))
						{
						    ranges.Add(new ElementSelectionRange(
						        range.Cursor, range.Range.Length));
						}
					}

					// Remove group strokes from strokes collection.
					if (elementInfo.Element is GroupElement)
					{
						// Remove group strokes.
					    strokes.Remove((elementInfo.Element as GroupElement).
							GetStrokes(true));
					}

					selectionElements.Add(new ElementSelectionElement(elementInfo.Element,
						ranges.ToArray(typeof(ElementSelectionRange)) 
						as ElementSelectionRange[]));	
				}
				selectionPages.Add(new ElementSelectionPage(pageInfo.Page, 
					pageInfo.Page.InkIds.CreateStrokeIds(strokes),
					selectionElements.ToArray(typeof(ElementSelectionElement))
					as ElementSelectionElement[]));
			}
			ElementSelection selectionDest =  ElementSelection.CreateSelection(
				fOldSelection.CursorPage,
				selectionPages.ToArray(typeof(ElementSelectionPage))
				as ElementSelectionPage[]);

			// Compute a nice looking bounding box
			Rectangle snapRect = fScribble.GetSnapRectangle(selectionDest);
		
			// Snap the source and destination together.
			Scribble.SnapInfo snap2 = fScribble.Snap(selectionDest,
				snapRect, 
				Scribble.SnapLocations.All,
				Scribble.SnapLocations.Left | Scribble.SnapLocations.Bottom);
			
			// Compute movement
			Point offs2 = new Point(snap2.SourceRectangle.Left - snapRect.Left,
				snap2.SourceRectangle.Top - snapRect.Top);

			foreach (ElementSelectionPage page2 in 
				selectionDest)
			{
				// Move strokes in page.
				Strokes strokes = page2.GetStrokes();
				if (strokes != null && strokes.Count > 0)
				{
					strokes.Move(offs2.X, offs2.Y);
					
					fScribble.InternalStrokesAdded(page2.Page, strokes);
				}

				// Move individual elements.
				foreach (ElementSelectionElement element in page2)
				{
					if (element.Count == 0)
					{
					    Rectangle bounds = element.Element.BoundingBox;
					    bounds.Offset(offs2);
						element.Element.BoundingBox = bounds;
					}
				}
			}
			if (fNewSelection == null)
			{
				fNewSelection = selectionDest;
			}

			// Update page size.
			foreach (object obj2 in fPages)
			{
				PageInfo pageInfo = (PageInfo) obj2;
				pageInfo.Page.UpdateSize();
			}
			fNewEmptySelection = ScribbleSelection.CreateSelection(
				(selection as ScribbleSelection).CursorPage,
				(selection as ScribbleSelection).CaretLocation);

			// Notify painting system.
			fScribble.InternalChanged();

			// Cascade paste elements.
			if (fOldSelection.CursorElement != null)
			{
				Rectangle newBounds = (fOldSelection.CursorElement.BoundingBox);
				if (newBounds.Height > drawBox.Height)
				{
					fCascade = new CascadeElements(fScribble);
					fCascade.Do(fNewSelection, fOldSelection.CursorElement,
						drawBox, newBounds);
				}
			}

			return fNewSelection;
		}
		
		/// <summary>
		/// Determines if Paste can occur with the specified data.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static bool CanPaste(IDataObject data)
		{
			if (data.GetDataPresent(ElementData.ClipboardFormat.Name))
			{
				return true;
			}

			if (data.GetDataPresent(TextData.ClipboardFormat.Name))
			{
				return true;
			}
			else if (data.GetDataPresent(DataFormats.Rtf))
			{
				return true;
			}
			else if (data.GetDataPresent(DataFormats.UnicodeText) ||
				data.GetDataPresent(DataFormats.StringFormat))
			{
				return true;
			}
			else if (data.GetDataPresent(DataFormats.FileDrop))
			{
				return true;
			}
			else if (data.GetDataPresent(DataFormats.Html))
			{
				return true;
			}
			else if (data.GetDataPresent(DataFormats.Bitmap))
			{
				return true;
			}
			
			return HasInkSerializedFormat(data);
		}

		/// <summary>
		/// Determines if paste should drop into text if text selection
		/// is present.  Otherwise, text paste will drop a container element.
		///
		///
		/// Certain systems (ie Microsoft Word) will paste without a "StringFormat"
		/// if you hit ctrl+v twice.  In this case, the IDataObject type is
		/// "System.Windows.Forms.DataObject.DataStoreDataObject" and is 
		/// useless in everyway.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static bool DoesPasteAsText(IDataObject data)
		{
			if (data.GetDataPresent(TextData.ClipboardFormat.Name))
			{
				return true;
			}
			else if (data.GetDataPresent(ElementData.ClipboardFormat.Name))
			{
				return false;
			}
			else if (HasInkSerializedFormat(data))
			{
				// Ink drops container no matter what.
				return false;
			}
			else if (data.GetDataPresent(DataFormats.Html))
			{
				return true;
			}
			else if (data.GetDataPresent(DataFormats.Rtf))
			{
				return true;
			}
			else if (data.GetDataPresent(DataFormats.FileDrop))
			{
				return false;
			}
			else if (data.GetDataPresent(DataFormats.UnicodeText))
			{
				return true;
			}
			else if (data.GetDataPresent(DataFormats.StringFormat))
			{
				return true;
			}
			
			// Image we don't recognize, so paste as container element.
			return false;
		}
		
		/// <summary>
		/// Copy information to system clipboard.
		/// </summary>
		/// <param name="selection">Selection to lookup information.</param>
		/// <param name="metaData">Metadata to place on the element data.</param>
		/// <returns>The data object to place on the clipboard.</returns>
		public static IDataObject Copy(Selection selection, ElementData.MetaData metaData)
		{
			if (selection is ElementSelection)
			{
				ElementSelection selection2 = selection as ElementSelection;
				if (selection2.IsAllTextRanges)
				{
					// Copy text ranges.
					ArrayList textranges = new ArrayList();
					foreach (ElementSelectionPage page in selection2)
					{
						foreach (ElementSelectionElement element in 
							page)
						{
							if (!(element.Element is TextElement))
							{
								continue;
							}
							
							TextElement text = element.Element as TextElement;
							foreach (ElementSelectionRange range in
								element)
							{
								int rAnchor = Math.Min(range.Anchor, range.Cursor);
								int rCursor = Math.Max(range.Anchor, range.Cursor);
								if ((rAnchor == 0 || text.GetRawText()[rAnchor - 1] == '\r') &&
									text.GetRawText()[rCursor] == '\r')
								{
									// Expand for paragraphs.
									rCursor++;
								}
								textranges.Add(text.GetTextRange(rAnchor, rCursor - rAnchor));
							}
						}
					}
					
					// Convert ranges into text data.
					TextData data = new TextData(textranges.ToArray(typeof(TextRange)) as
						TextRange[]);
					return data;
				}
				else
				{
					// Copy element selection.
					ElementSelectionPage[] pages = selection2.ToArray();
					return new ElementData(pages, metaData);
				}
			}
			return null;
		}

		/// <summary>
		/// Inserts all the element info onto the page.
		/// </summary>
		/// <returns></returns>
		private Selection InsertElements()
		{
			Page cursorPage = fInsert ? fNewSelection.CursorPage : fOldSelection.CursorPage;

			// Insert all elements.
			foreach (PageInfo pageInfo in fPages)
			{
				Strokes strokes = pageInfo.LoadStrokes();
				if (strokes != null && strokes.Count > 0)
				{
					fScribble.InternalStrokesAdding(pageInfo.Page);

					// Workaround for Ink bug.
					Strokes groupedStrokes = strokes.Ink.CreateStrokes();
					groupedStrokes.Add(strokes);
					foreach (ElementInfo elementInfo in pageInfo.Elements)
					{
						if (elementInfo.Element is GroupElement)
						{
							// Remove group strokes.
						    groupedStrokes.Remove((elementInfo.Element as GroupElement).
								GetStrokes(true));
						}
					}
					 
					fScribble.InternalStrokesAdded(pageInfo.Page, groupedStrokes);

					// Group strokes do not set their invalid rect.
					fScribble.InternalInvalidate(pageInfo.Page, strokes.GetBoundingBox());
				}

				for (int i = 0; i < pageInfo.Elements.Count; i++)
				{
					// Insert element.
					ElementInfo elementInfo = pageInfo.Elements[i] as ElementInfo;
					if (elementInfo.Ranges.Count > 0)
					{
						// Just insert text for each position.
						TextElement text = elementInfo.Element as TextElement;
					
						// Insert element if it was left empty.
						Rectangle oldBounds;
						if (text.IsEmpty)
						{
							pageInfo.Page.DrawElements.Insert(elementInfo.Index, text);
							oldBounds = Rectangle.Empty;
						}
						else
						{
							oldBounds = text.BoundingBoxWithAdornments;
						}

						// Insert ranges.
						// Paragraphs must be changed, but not invalidated until
						// ranges are inserted.
						int rangeParagraphs = text.Paragraphs;
						for (int j = 0; j < elementInfo.Ranges.Count; j++)
						{
							// Load current state of range.
							RangeInfo rangeInfo = elementInfo.Ranges[j] as RangeInfo;

							if (!fInsert)
							{
								if (!rangeInfo.AutoWidth)
								{
									Rectangle bounds = text.BoundingBox;
									bounds.Width = rangeInfo.Width;
									text.BoundingBox = bounds;
								}
								text.AutoWidth = rangeInfo.AutoWidth;
							}

							if (rangeInfo.ColumnShift != 0)
							{
								// Out shift back into column range.
								text.ShiftColumn(rangeInfo.Cursor, rangeInfo.ColumnMax, -rangeInfo.ColumnShift);
								fScribble.InternalInvalidate(pageInfo.Page, text.BoundingBoxWithAdornments);
							}

							if (rangeInfo.LevelShift != 0)
							{
								// Out shift back into level range.
								text.ShiftLevel(rangeInfo.Cursor, rangeInfo.LevelMax, -rangeInfo.LevelShift);
								fScribble.InternalInvalidate(pageInfo.Page, text.BoundingBoxWithAdornments);
							}
							
							// Insert into text.
							int end = text.Insert(rangeInfo.Cursor, rangeInfo.Range);
							if (rangeInfo.Tail != null)
							{
								// Chop off extra carriage.
								text.Delete(text.Length, 1);
							}

							// Invalidate.
							fScribble.InternalInvalidate(pageInfo.Page,
								text.GetParagraphBoundingBox(text.GetCursorParagraph(rangeInfo.Cursor).Index));

						}
						Rectangle newBounds = text.BoundingBoxWithAdornments;
						int textParagraphs = text.Paragraphs;


						// Shrink bounding box now.
						if (!oldBounds.Equals(newBounds) || rangeParagraphs !=
							textParagraphs)
						{
							// Update bounding box and underlying picture.
							fScribble.InternalInvalidate(pageInfo.Page, oldBounds);
							fScribble.InternalInvalidate(pageInfo.Page, newBounds);

							// Update page size.
							pageInfo.Page.UpdateSize();
						}
					}
					else
					{
						// Insert some other element type.
						pageInfo.Page.DrawElements.Insert(elementInfo.Index,
							elementInfo.Element);
						fScribble.InternalInvalidate(pageInfo.Page, 
							elementInfo.Element.BoundingBoxWithAdornments);
					}
				}

				// Update page size.
				pageInfo.Page.UpdateSize();
			}
			
			// Post-process. Cause stroke recognition to occur.
			fScribble.InternalChanged();
			
			if (!fSelect)
			{
				// Return an empty selection of the first and last pages.
				return fInsert ? fNewEmptySelection : fOldEmptySelection;
			}
			else if (!fInsert)
			{
				// Return the old selection.
				return fOldSelection;
			}
			return fNewSelection;
		}
		
		/// <summary>
		/// Removes all the specified elements on the page.
		/// </summary>
		/// <returns></returns>
		private Selection DeleteElements()
		{
			Page cursorPage = fInsert ? fNewSelection.CursorPage : fOldSelection.CursorPage;
			
			// Remove all elements.
			foreach (PageInfo pageInfo in fPages)
			{
				Strokes strokes = pageInfo.GetStrokes();
				if (strokes != null && strokes.Count > 0)
				{
					// Workaround for Ink bug.
					Strokes groupedStrokes = strokes.Ink.CreateStrokes();
					groupedStrokes.Add(strokes);
					foreach (ElementInfo elementInfo in pageInfo.Elements)
					{
						if (elementInfo.Element is GroupElement)
						{
							// Remove group strokes.
						    groupedStrokes.Remove((elementInfo.Element as GroupElement).
								GetStrokes(true));
						}
					}
					 
					
					fScribble.InternalStrokesDeleting(pageInfo.Page,
						groupedStrokes);
					Rectangle invalidRect = strokes.GetBoundingBox();
					pageInfo.Page.Ink.DeleteStrokes(strokes);
					fScribble.InternalStrokesDeleted(pageInfo.Page);
					fScribble.InternalInvalidate(pageInfo.Page, invalidRect);
				}

				for (int i = pageInfo.Elements.Count - 1; i >= 0; i--)
				{
					// Remove element.
					ElementInfo elementInfo = pageInfo.Elements[i] as ElementInfo;
					if (elementInfo.Ranges.Count > 0)
					{
						// Delete all ranges in this element.
						TextElement text = elementInfo.Element as TextElement;
						Rectangle oldBounds = text.BoundingBoxWithAdornments;
						int oldParagraphs = text.Paragraphs;

						// Delete ranges.
						for (int j = elementInfo.Ranges.Count - 1; j >= 0; j--)
						{
							// Load current state of range.
							RangeInfo rangeInfo = elementInfo.Ranges[j] as RangeInfo;
							
							// Invalidate old stuff.
							fScribble.InternalInvalidate(pageInfo.Page, 
								text.GetParagraphBoundingBox(text.GetCursorParagraph(rangeInfo.Cursor).Index));

							// Restore the element width.
							if (fInsert)
							{
								if (!rangeInfo.AutoWidth)
								{
									Rectangle bounds = text.BoundingBox;
									bounds.Width = rangeInfo.Width;
									text.BoundingBox = bounds;
								}
								text.AutoWidth = rangeInfo.AutoWidth;
							}

							if (rangeInfo.Tail != null)
							{
								// Put back in the extra carriage.
								text.Insert(text.Length + 1, rangeInfo.Tail);
							}

							// Delete range.
							text.Delete(rangeInfo.Cursor, rangeInfo.Range.Length);
							if (rangeInfo.ColumnShift != 0)
							{
								// The the column range back in.
								text.ShiftColumn(rangeInfo.Cursor, rangeInfo.ColumnMax, rangeInfo.ColumnShift);
								fScribble.InternalInvalidate(pageInfo.Page, text.BoundingBoxWithAdornments);
							}
							if (rangeInfo.LevelShift != 0)
							{
								// The the level range back in.
								text.ShiftLevel(rangeInfo.Cursor, rangeInfo.LevelMax, rangeInfo.LevelShift);
								fScribble.InternalInvalidate(pageInfo.Page, text.BoundingBoxWithAdornments);
							}

							// Invalidate new stuff.
							fScribble.InternalInvalidate(pageInfo.Page, 
								text.GetParagraphBoundingBox(text.GetCursorParagraph(rangeInfo.Cursor).Index));
						}
						
						// Update bounding box.
						// Delete element if empty text.
						Rectangle newBounds;
						if (text.IsEmpty)
						{
							pageInfo.Page.DrawElements.RemoveAt(elementInfo.Index);
							newBounds = Rectangle.Empty;
						}
						else
						{
							newBounds = text.BoundingBoxWithAdornments;
						}
						int newParagraphs = text.Paragraphs;

						if (!oldBounds.Equals(newBounds) || oldParagraphs != newParagraphs)
						{
							fScribble.InternalInvalidate(pageInfo.Page, oldBounds);
							fScribble.InternalInvalidate(pageInfo.Page, newBounds);

							// Update page size.
							pageInfo.Page.UpdateSize();
						}
					}
					else
					{
						// Remove this elements.
						pageInfo.Page.DrawElements.RemoveAt(elementInfo.Index);
						fScribble.InternalInvalidate(pageInfo.Page, 
							elementInfo.Element.BoundingBoxWithAdornments);
					}
				}
				
				// Update page size.
				pageInfo.Page.UpdateSize();
			}

			// Notify painting system.
			fScribble.InternalChanged();

			// Return new selection of page and element.
			if (!fSelect)
			{
				return fInsert ? fOldEmptySelection : fNewEmptySelection;
			}
			
			if (fInsert)
			{
				return fOldSelection;
			}
			return fNewSelection;
		}

		/// <summary>
		/// Loads the clipboard data.
		/// </summary>
		/// <param name="reader">Reader containing XML.</param>
		/// <param name="cursorPage">Page to load strokes on.</param>
		/// <param name="x">Left position of the paste.</param>
		/// <param name="y">Top position of the paste.</param>
		/// <param name="rectangle">Rectangle containing either the
		/// strokes of the data or the mouse position.  Straight paste
		/// will use an Empty rectangle.</param>
		private void LoadElementsFromStream(TextReader reader, Page cursorPage,
			int x, int y, Rectangle rectangle)
		{
			XmlTextReader xInput = new XmlTextReader(reader);
			xInput.XmlResolver = null;
			xInput.MoveToContent();
			
			bool strokesSelected = false;
			if (!xInput.IsEmptyElement && xInput.Name == "elements")
			{
				// Fill new page info.
				PageInfo pageInfo = new PageInfo(cursorPage);
				int drawIndex = cursorPage.DrawElements.Count;

				// Read more information.
				xInput.Read();
				Strokes strokes = cursorPage.Ink.CreateStrokes();
				Rectangle strokesRect = Rectangle.Empty;
				Strokes clipStrokes = null;
				while (xInput.NodeType != XmlNodeType.EndElement)
				{
					if (xInput.NodeType == XmlNodeType.Element)
					{
						if (xInput.Name == "strokes")
						{
							// Restart element type.
							Rectangle pageb = Rectangle.Empty;
							
							// Read rest of attributes.
							while (xInput.MoveToNextAttribute())
							{
								switch (xInput.Name)
								{
									case "x": 
										pageb.X = Convert.ToInt32(xInput.Value, 
											CultureInfo.InvariantCulture);
										break;
									case "y": 
										pageb.Y = Convert.ToInt32(xInput.Value, 
											CultureInfo.InvariantCulture);
										break;
									case "width": 
										pageb.Width = Convert.ToInt32(xInput.Value, 
											CultureInfo.InvariantCulture);
										break;
									case "height": 
										pageb.Height = Convert.ToInt32(xInput.Value, 
											CultureInfo.InvariantCulture);
										break;
								}
							}
							xInput.MoveToElement();

							// Read more data off.
							xInput.Read();
							if (!strokesSelected)
							{
								// Notify Ink system.
								fScribble.InternalStrokesAdding(cursorPage);
							}
							clipStrokes = InkElement.LoadInk(xInput, cursorPage.Ink,
								pageb);
							strokes.Add(clipStrokes);
							
							// Compute stroke bounding box.
							strokesRect = strokesRect.IsEmpty ? 
								pageb : Rectangle.Union(strokesRect, pageb);

							// Read end element.
							xInput.Read();
						}
						else
						{
							// Create new element.
							DrawElement element = 
								(cursorPage.Factory(xInput)) as DrawElement;
							if (element != null)
							{
								ElementInfo elementInfo = 
									new ElementInfo(drawIndex++, element);
								pageInfo.Elements.Add(elementInfo);

								// Compute stroke bounding box.
								strokesRect = strokesRect.IsEmpty ? 
									element.BoundingBox : 
									Rectangle.Union(strokesRect, element.BoundingBox);

								if (element is GroupElement)
								{
									// Add group strokes.
									Strokes grouped = (element as GroupElement).
										GetStrokes(true);
									if (grouped != null && grouped.Count > 0)
									{
										strokes.Add(grouped);
									}
								}
							}
						}
					}
					else
					{
						xInput.Skip();
					}
				}

				// Offset strokes to make them appear in the correct position.
				if (clipStrokes != null && clipStrokes.Count > 0)
				{
					clipStrokes.Move(
						x - strokesRect.X, 
						y - strokesRect.Y);
				}

				// Offset all elements to be around this position.
				foreach (ElementInfo info in pageInfo.Elements)
				{
					Rectangle pageb = info.Element.BoundingBox;
					
					// Adjust.
					pageb.Offset(x - strokesRect.X, y - strokesRect.Y);
					info.Element.BoundingBox = pageb;
					cursorPage.DrawElements.Add(info.Element);
				}
				
				// Update page bounds.
				cursorPage.UpdateSize();
				
				// Add selection information.
				fPages.Add(pageInfo);

				// Add stroke information.
				pageInfo.SaveStrokes(strokes);
			}
		}

		private void LoadRangesFromStream(TextReader reader, ScribbleSelection selection, int x,
			int y, Rectangle rectangle)
		{
			XmlTextReader xInput = new XmlTextReader(reader);
			xInput.XmlResolver = null;
			xInput.MoveToContent();
			
			// Check for valid data.
			ArrayList selections = new ArrayList();
			if (!xInput.IsEmptyElement && xInput.Name == "textranges")
			{
				// Read more information.
				xInput.Read();
				Rectangle bounds = Rectangle.Empty;
				while (xInput.NodeType != XmlNodeType.EndElement)
				{
					if (xInput.NodeType == XmlNodeType.Element)
					{
						if (xInput.Name == "textrange")
						{
							selections.Add(TextElement.LoadTextRange(xInput));
						}
						else
						{
							// Read off.
							xInput.Skip();
						}
					}
					else
					{
						xInput.Skip();
					}
				}
			}
			
			if (selections.Count == 0)
			{
				// Unhandled.
				return;
			}
			
			// Create new text element.
			Page page = selection.CursorPage;
			PageInfo pageInfo = new PageInfo(page);
			int index;
			TextElement text;
			int cursor;
			int columnOffset = 0;
			int levelOffset = 0;
			if (selection.CursorElement != null)
			{
				// Compute old offsets.
				index = pageInfo.Page.DrawElements.IndexOf(selection.CursorElement);
				text = selection.CursorElement;
				cursor = selection.Cursor;

				int par = text.GetCursorParagraph(cursor).Index;
				columnOffset = text.GetParagraphColumn(par);
				levelOffset = text.GetParagraphLevel(par);
			}
			else
			{
				index = pageInfo.Page.DrawElements.Count;
				Point pos = selection.CaretLocation;
				text = new TextElement(pageInfo.Page, pos.X, pos.Y, 0, fScribble.CurrentAttributes);
				cursor = 0;
			}
			text.SuspendFormatter = true;

			ElementInfo info = new ElementInfo(index, text);

			// Load data into text element.
			ArrayList realSelections = new ArrayList();
			foreach (TextRange range in selections)
			{
				// Account for paragraph column.
				realSelections.Add(TextElement.CreateRelativeRange(range,
					columnOffset, levelOffset));
			}
			selections = realSelections;
			int cursor2 = cursor;
			int cursor3 = 0;
			foreach (TextRange range in selections)
			{
				// Save new loaded information.
				text.Insert(cursor, range);
				RangeInfo rangeInfo = new RangeInfo(cursor);
				rangeInfo.Range = range;
				rangeInfo.Width = text.BoundingBox.Width;
				rangeInfo.AutoWidth = text.AutoWidth;
				info.Ranges.Add(rangeInfo);

				cursor += range.Length;

				if (info.Ranges.Count == 1)
				{
					cursor3 = range.Length;
				}
			}
			text.SuspendFormatter = false;
			if (selection.CursorElement == null)
			{
				// Add element now.
				page.DrawElements.Add(text);
			}

			// Add element selection now.
			pageInfo.Elements.Add(info);

			// Store page selection.
			fPages.Add(pageInfo);

			// Notify painting system.
			fScribble.InternalInvalidate(page, text.BoundingBoxWithAdornments);

			if (selections.Count == 1)
			{
				// Put cursor at end of loaded text, but only of one text
				// range was found.
				fNewSelection = ScribbleSelection.CreateSelection(page, text, cursor2 + cursor3);
			}
		}

		private void LoadRangesFromString(
			string data, ScribbleSelection selection, int x,
			int y, Rectangle rectangle)
		{
			// Create new text element.
			Page page = selection.CursorPage;
			PageInfo pageInfo = new PageInfo(page);
			int index;
			TextElement text;
			int cursor;
			if (selection.CursorElement != null)
			{
				index = pageInfo.Page.DrawElements.IndexOf(selection.CursorElement);
				text = selection.CursorElement;
				cursor = selection.Cursor;
			}
			else
			{
				index = pageInfo.Page.DrawElements.Count;
				Point pos = selection.CaretLocation;
				text = new TextElement(pageInfo.Page, pos.X, pos.Y, 0, fScribble.CurrentAttributes);
				cursor = 0;
			}
			text.SuspendFormatter = true;

			ElementInfo info = new ElementInfo(index, text);

			// Load data into text element.
			int end = text.Insert(cursor, data, 
				fScribble.CurrentAttributes);
			int length = end - cursor;
			// Save new loaded information.
			RangeInfo rangeInfo = new RangeInfo(cursor);
			rangeInfo.Range = text.GetTextRange(cursor, length);
			rangeInfo.Width = text.BoundingBox.Width;
			rangeInfo.AutoWidth = text.AutoWidth;
			info.Ranges.Add(rangeInfo);
			text.SuspendFormatter = false;
			if (selection.CursorElement == null)
			{
				// Add element now.
				page.DrawElements.Add(text);
			}

			// Add element selection now.
			pageInfo.Elements.Add(info);

			// Store page selection.
			fPages.Add(pageInfo);

			// Notify painting system.
			fScribble.InternalInvalidate(page, text.BoundingBoxWithAdornments);

			// Put cursor at end of loaded text.
			fNewSelection = ScribbleSelection.CreateSelection(page, text, end);
		}

		private void LoadRangesFromRtf(
			string data, ScribbleSelection selection, int x,
			int y, Rectangle rectangle)
		{
			// Create new text element.
			Page page = selection.CursorPage;
			PageInfo pageInfo = new PageInfo(page);
			int index;
			TextElement text;
			int cursor;
			if (selection.CursorElement != null)
			{
				index = pageInfo.Page.DrawElements.IndexOf(selection.CursorElement);
				text = selection.CursorElement;
				cursor = selection.Cursor;
			}
			else
			{
				index = pageInfo.Page.DrawElements.Count;
				Point pos = selection.CaretLocation;
				text = new TextElement(pageInfo.Page, pos.X, pos.Y, 0, fScribble.CurrentAttributes);
				cursor = 0;
			}
			text.SuspendFormatter = true;

			ElementInfo elementInfo = new ElementInfo(index, text);
			
			// Load rich text.
			System.Windows.Forms.RichTextBox richText = new System.Windows.Forms.RichTextBox();
			richText.Rtf = data;
			int length = richText.TextLength;
			String dataString = richText.Text;

			// Create text information.
			int startCursor = cursor;
			for (int i = 0; i < length; i++)
			{
				// Load color, font, point size, etc and text from offset.
				richText.Select(i, 1);
				String character = dataString.Substring(i, 1);
				if (character == "\t")
				{
					character = "    ";
				}

				if (richText.SelectionLength != 1)
				{
					// Insert stop before.
					richText.Select(i + 1, 0);
				}

				Baseline baseline = Baseline.Normal;
				if (richText.SelectionCharOffset > 0)
				{
					baseline = Baseline.Superscript;
				}
				else if (richText.SelectionCharOffset < 0)
				{
					baseline = Baseline.Subscript;
				}

				Alignment alignment = Alignment.Left;
				switch (richText.SelectionAlignment)
				{
					case HorizontalAlignment.Center:
						alignment = Alignment.Center;
						break;
					case HorizontalAlignment.Right:
						alignment = Alignment.Right;
						break;
				}

				ListFormat bullet = richText.SelectionBullet ? 
					ListFormat.Bullet : ListFormat.None;

				// Adjust paragraph formatting (block).
				TextIndex paragraph = text.GetCursorParagraph(cursor);
				if (paragraph.Offset == 0)
				{
					Format format = new Format();
					format.Alignment = alignment;
					format.ListFormat = bullet;
					ParagraphRange range = text.GetParagraphRange(cursor, 0,
						format);
					text.ApplyParagraphRange(range);
				}

				// Insert char.
				cursor = text.Insert(cursor, character, 
					new TextAttributes(richText.SelectionFont, 
					richText.SelectionColor,  null,
					baseline, alignment, bullet, 0, 0));
			}
			text.SuspendFormatter = false;
			
			richText.Dispose();

			// Save new loaded information.
			int cursor2 = cursor;
			int length2 = cursor2 - startCursor;
			RangeInfo rangeInfo = new RangeInfo(startCursor);
			rangeInfo.Range = text.GetTextRange(startCursor, length2);
			rangeInfo.Width = text.BoundingBox.Width;
			rangeInfo.AutoWidth = text.AutoWidth;
			elementInfo.Ranges.Add(rangeInfo);

			if (selection.CursorElement == null)
			{
				// Add element now.
				page.DrawElements.Add(text);
			}

			// Add element selection now.
			pageInfo.Elements.Add(elementInfo);

			// Store page selection.
			fPages.Add(pageInfo);

			// Notify painting system.
			fScribble.InternalInvalidate(page, text.BoundingBoxWithAdornments);

			// Put cursor at end of loaded text.
			fNewSelection = ScribbleSelection.CreateSelection(page, text, cursor2);
		}
		
		private void LoadRangesFromFiles(
			string[] files, ScribbleSelection selection, int x,
			int y, Rectangle rectangle)
		{
			// Create new text element.
			Page page = selection.CursorPage;
			PageInfo pageInfo = new PageInfo(page);
			int index;
			TextElement text;
			int cursor;
			if (selection.CursorElement != null)
			{
				index = pageInfo.Page.DrawElements.IndexOf(selection.CursorElement);
				text = selection.CursorElement;
				cursor = selection.Cursor;
			}
			else
			{
				index = pageInfo.Page.DrawElements.Count;
				Point pos = selection.CaretLocation;
				text = new TextElement(pageInfo.Page, pos.X, pos.Y, 0, fScribble.CurrentAttributes);
				cursor = 0;
			}
			text.SuspendFormatter = true;

			ElementInfo elementInfo = new ElementInfo(index, text);

			// Load links.
			int cursor2 = cursor;
			for (int i = 0; i < files.Length; i++)
			{
				String file = files[i];
				TextAttributes attr = text.GetCursorAttributes(cursor);
				if (i > 0)
				{
					cursor = text.Insert(cursor, '\r'.ToString(), attr);
				}
				attr.Link = file;
				cursor = text.Insert(cursor, file, attr);
			}

			// Save new loaded information.
			text.SuspendFormatter = false;
			int cursor3 = cursor;
			int length3 = cursor3 - cursor2;
			RangeInfo rangeInfo = new RangeInfo(cursor2);
			rangeInfo.Range = text.GetTextRange(cursor2, length3);
			rangeInfo.Width = text.BoundingBox.Width;
			rangeInfo.AutoWidth = text.AutoWidth;
			elementInfo.Ranges.Add(rangeInfo);

			if (selection.CursorElement == null)
			{
				// Add element now.
				page.DrawElements.Add(text);
			}

			// Add element selection now.
			pageInfo.Elements.Add(elementInfo);

			// Store page selection.
			fPages.Add(pageInfo);

			// Notify painting system.
			fScribble.InternalInvalidate(page, text.BoundingBoxWithAdornments);

			// Put cursor at end of loaded text.
			fNewSelection = ScribbleSelection.CreateSelection(page, text, cursor3);
		}
		
		/// <summary>
		/// Load Elements and ranges from Html. In many case, this cannot be
		/// totally accurate, due to style data stored in older <font> elements, etc.
		/// </summary>
		/// <param name="data">The string data.</param>
		/// <param name="sourceUrl">The URL where the source was copied from.
		/// This URL is used to resolve relative href loactions.</param>
		/// <param name="selection">The current selection.</param>
		/// <param name="x">The x location of the paste.</param>
		/// <param name="y">The y location of the paste.</param>
		/// <param name="rectangle">The desired rectangle to paste into.</param>
		private void LoadRangesFromHtml(
			string data, string sourceUrl, ScribbleSelection selection, int x,
			int y, Rectangle rectangle)
		{
			// Create page and reference drawing surface.
			Page page = selection.CursorPage;
			PageInfo pageInfo = new PageInfo(page);
			Graphics graphics = fScribble.CreateGraphics();
			PixelMapX pmX = new PixelMapX(graphics);
			PixelMapY pmY = new PixelMapY(graphics);
			graphics.Dispose();
			
			// Create new text element.
			int index;
			TextElement text;
			int cursor;
			bool createdNew = false;
			if (selection.CursorElement != null)
			{
				index = pageInfo.Page.DrawElements.IndexOf(selection.CursorElement);
				text = selection.CursorElement;
				cursor = selection.Cursor;
			}
			else
			{
				index = pageInfo.Page.DrawElements.Count;
				Point pos = selection.CaretLocation;
				text = new TextElement(pageInfo.Page, pos.X, pos.Y, 0, fScribble.CurrentAttributes);
				cursor = 0;
				createdNew = true;
			}
			text.SuspendFormatter = true;

			ElementInfo elementInfo = new ElementInfo(index, text);

			// Locate actual fragment.
			Regex startFragment = new Regex(@"StartFragment:(?<start>\d*)", 
				RegexOptions.Compiled);
			Regex endFragment = new Regex(@"EndFragment:(?<end>\d*)", 
				RegexOptions.Compiled);
			Match startMatch = startFragment.Match(data);
			Match endMatch = endFragment.Match(data);

			// Load body from fragment.  Use style from body when possible.
			HtmlParser parser = new HtmlParser();
			parser.Source = data;
			if (startMatch.Success)
			{
				int start = int.Parse(startMatch.Groups["start"].Value, CultureInfo.InvariantCulture);
				if (endMatch.Success)
				{
					int end = int.Parse(endMatch.Groups["end"].Value, CultureInfo.InvariantCulture);
					parser.Source = data.Substring(start, end - start);
				}
				else 
				{
					parser.Source = data.Substring(start);
				}
			}

			// The string comes from an encoded 8-bit char array, but
			// it is some OEM character set.
			int codePage = CultureInfo.CurrentUICulture.TextInfo.ANSICodePage;
			parser.Source = System.Text.Encoding.UTF8.GetString(
				System.Text.Encoding.GetEncoding(codePage).GetBytes(parser.Source));
			int cursor2 = cursor;
			StringBuilder toBuild = new StringBuilder();
			
			// Use default font, and text size specified by Word.
			TextAttributes attr = new TextAttributes(
				new Font("Times New Roman", 12f, 
				(FontStyle) Format.GetSafeFontStyle(
				new FontFamily("Times New Roman"),
				FontStyle.Regular)));
			Stack attrStack = new Stack();
			attrStack.Push(attr);
			int topY = 0;
			bool inTabel = false;
			bool charsOn = false;
			bool inPre = false;

			while (!parser.Eof())
			{
				char c = parser.Parse();
				if (c == 0)
				{
					if (toBuild.Length > 0)
					{
						// Get paste info.
						cursor2 = text.Insert(cursor2, toBuild.ToString(), attr);
						toBuild = new StringBuilder();
					}
					
					AttributeList tag = parser.GetTag();
					String tagName = tag.Name.ToLower(CultureInfo.InvariantCulture);
					bool endTag = false;
					if (tagName[0] == '/')
					{
						// End tag.
						endTag= true;
						tagName = tagName.Substring(1);
					}
					if (tagName[tagName.Length - 1] == '/')
					{
						// Single tag.
						endTag = true;
						tagName = tagName.Substring(0, tagName.Length - 1);
					}
					
					switch (tagName)
					{
						case "h1":
						case "h2":
						case "h3":
						case "h4":
						case "h5":
						case "h6":	
							// Start header tags.
							if (!endTag && text.GetPlainText().Trim().Length > 0 &&
								cursor2 != 0 && (text.GetRawText()[cursor2 - 1] != '\r'))
							{
								cursor2 = text.Insert(cursor2, '\r'.ToString(), attr);
							}

							if (endTag)
							{
								if (attrStack.Count > 1)
								{
									attrStack.Pop();
								}
							}
							else
							{
								TextAttributes hattr = attr;
								float size = attr.Font.SizeInPoints;
								switch (tagName[1])
								{
									case '1':
										size = 19f;break;
									case '2':
										size = 14.5f;break;
									case '3':
										size = 13f;break;
									case '4':
										size = 12;break;
									case '5':
										size = 11f;break;
									case '6':
										size = 9.5f;break;
								}
								hattr.Font = new Font(
									attr.Font.FontFamily,
									size,
									(FontStyle) Format.GetSafeFontStyle(attr.Font.FontFamily,
										attr.Font.Style | FontStyle.Bold));
								attrStack.Push(hattr);
							}
							attr = (TextAttributes) attrStack.Peek();
							break;
						case "big":	// Big
							if (endTag)
							{
								// End font.
								if (attrStack.Count > 1)
								{
									attrStack.Pop();
								}
							}
							else
							{
								TextAttributes hattr = attr;
								hattr.Font = new Font(
									attr.Font.FontFamily,
									attr.Font.SizeInPoints + 1.5f,
									attr.Font.Style);
								attrStack.Push(hattr);
							}
							attr = (TextAttributes) attrStack.Peek();
							break;
						case "small":	// Small
							if (endTag)
							{
								// End font.
								if (attrStack.Count > 1)
								{
									attrStack.Pop();
								}
							}
							else
							{
								TextAttributes hattr = attr;
								hattr.Font = new Font(
									attr.Font.FontFamily,
									attr.Font.SizeInPoints - 1.5f,
									attr.Font.Style);
								attrStack.Push(hattr);
							}
							attr = (TextAttributes) attrStack.Peek();
							break;
						case "tt":		// Typewriter
						case "samp":	// Sample
						case "kbd":		// Keyboard
						case "code":	// Code
							if (endTag)
							{
								// End font.
								if (attrStack.Count > 1)
								{
									attrStack.Pop();
								}
							}
							else
							{
								TextAttributes hattr = attr;
								FontFamily family = new FontFamily(GenericFontFamilies.Monospace);
								hattr.Font = new Font(
									family,
									10f,
									(FontStyle) Format.GetSafeFontStyle(family,
										attr.Font.Style));
								attrStack.Push(hattr);
							}
							attr = (TextAttributes) attrStack.Peek();
							break;
						case "optgroup":// Option Group
							if (tag["label"] != null)
							{
								// Insert group label.
								cursor2 = text.Insert(cursor2, 
									tag["label"].Value, attr);
							}

							if (text.GetPlainText().Trim().Length > 0 && cursor2 != 0 
								&& (text.GetRawText()[cursor2 - 1] != '\r'))
							{
								cursor2 = text.Insert(cursor2, '\r'.ToString(), attr);
							}

							if (endTag)
							{
								// Unshift for option groups.
								int level = text.GetParagraphLevel(
									text.GetCursorParagraph(cursor2).Index);
								text.ShiftLevel(cursor2, 0, -level);
								
							}
							else
							{
								// Shift for option groups.
								text.ShiftLevel(cursor2, 0, 1);
							}
							break;
						case "dd":		// Definition Data
							if (text.GetPlainText().Trim().Length > 0 && cursor2 != 0 
								&& (text.GetRawText()[cursor2 - 1] != '\r'))
							{
								cursor2 = text.Insert(cursor2, '\r'.ToString(), attr);
							}
							if (endTag)
							{
								// Unshift for dd.
								int level = text.GetParagraphLevel(
									text.GetCursorParagraph(cursor2).Index);
								text.ShiftLevel(cursor2, 0, -level);
							}
							else
							{
								// Shift for dd.
								text.ShiftLevel(cursor2, 0, 1);
							}
							break;
						case "dt":		// Definition Title
							if (!endTag)
							{
								if (text.GetPlainText().Trim().Length > 0 && cursor2 != 0 
									&& (text.GetRawText()[cursor2 - 1] != '\r'))
								{
									cursor2 = text.Insert(cursor2, '\r'.ToString(), attr);
								}
								int level = text.GetParagraphLevel(
									text.GetCursorParagraph(cursor2).Index);
								text.ShiftLevel(cursor2, 0, -level);
							}
							break;
						case "legend":	// Form Legend
							// Ignore end.
							if (endTag && text.GetPlainText().Trim().Length > 0 && cursor2 != 0 
								&& (text.GetRawText()[cursor2 - 1] != '\r'))
							{
								cursor2 = text.Insert(cursor2, '\r'.ToString(), attr);
							}
							break;
						case "form":	// Form
						case "li":		// List Item
						case "option":	// Select Option
							if (!endTag && text.GetPlainText().Trim().Length > 0 
								&& cursor2 != 0 && (text.GetRawText()[cursor2 - 1] != '\r'))
							{
								cursor2 = text.Insert(cursor2, '\r'.ToString(), attr);
							}
							break;
						case "hr":		// Horizontal line
							if (text.GetPlainText().Trim().Length > 0 && cursor2 != 0 
								&& (text.GetRawText()[cursor2 - 1] != '\r'))
							{
								cursor2 = text.Insert(cursor2, '\r'.ToString(), attr);
							}
							cursor2 = text.Insert(cursor2, 
								"------------------------------------------------------------", attr);
							cursor2 = text.Insert(cursor2, '\r'.ToString(), attr);
							break;
						
						case "center":	// Center
							if (endTag)
							{
								// Left align.
								attr.Alignment = Alignment.Left;
								cursor2 = text.Insert(cursor2, '\r'.ToString(), attr);
							}
							else
							{
								if (text.GetPlainText().Trim().Length > 0 
									&& cursor2 != 0 && (text.GetRawText()[cursor2 - 1] != '\r'))
								{
									cursor2 = text.Insert(cursor2, '\r'.ToString(), attr);
								}
								attr.Alignment = Alignment.Center;
							}
							break;
						case "dir":		// Directory
						case "menu":	// Menu
						case "ul":		// Unordered list
							if (text.GetPlainText().Trim().Length > 0 && cursor2 != 0 
								&& (text.GetRawText()[cursor2 - 1] != '\r'))
							{
								cursor2 = text.Insert(cursor2, '\r'.ToString(), attr);
							}
							if (endTag)
							{
								attr.ListFormat = ListFormat.None;
							}
							else
							{
								attr.ListFormat = ListFormat.Bullet;
							}
							Format listFormat = new Format();
							listFormat.ListFormat = attr.ListFormat;
							ParagraphRange range = text.GetParagraphRange(cursor2, 0,
							    listFormat);
							text.ApplyParagraphRange(range);
							break;
						case "ol":		// Ordered list
							if (text.GetPlainText().Trim().Length > 0 && cursor2 != 0 
								&& (text.GetRawText()[cursor2 - 1] != '\r'))
							{
								cursor2 = text.Insert(cursor2, '\r'.ToString(), attr);
							}
							if (endTag)
							{
								attr.ListFormat = ListFormat.None;
							}
							else
							{
								attr.ListFormat = ListFormat.Numbered;
							}
							listFormat = new Format();
							listFormat.ListFormat = attr.ListFormat;
							range = text.GetParagraphRange(cursor2, 0,
								listFormat);
							text.ApplyParagraphRange(range);
							break;
						case "table":	// Table
							// Nested column num.
							inTabel = !endTag;
							if (!inTabel)
							{
								// Retrieve column num.
								int par = text.GetCursorParagraph(cursor2).Index;
								int num = text.GetParagraphColumn(par);
								text.ShiftColumn(cursor2, 0, -num);
							}

							if (inTabel && text.GetPlainText().Trim().Length > 0 
								&& cursor2 != 0 && (text.GetRawText()[cursor2 - 1] != '\r'))
							{
								cursor2 = text.Insert(cursor2, '\r'.ToString(), attr);
							}
							break;
						case "tr":		// Table row.
							if (endTag)
							{
								// Nested column num.
								int par = text.GetCursorParagraph(cursor2).Index;
								int num = text.GetParagraphColumn(par);
								text.ShiftColumn(cursor2, 0, -num);
							}
							break;
						case "td":	// Table cell
						case "th":  // Table header
							if (endTag)
							{
								if (tagName == "th")
								{
									if (attrStack.Count > 1)
									{
										attrStack.Pop();
									}
								}
								// Add to columns.
								cursor2 = text.Insert(cursor2, '\r'.ToString(), attr);
								text.ShiftColumn(cursor2, 0, 1);
							}
							else
							{
								if (tagName == "th")
								{
									TextAttributes headerAttr = attr;
									headerAttr.Font = new Font(attr.Font, 
										(FontStyle) Format.GetSafeFontStyle(
										attr.Font.FontFamily,
										attr.Font.Style | FontStyle.Bold));
									attrStack.Push(headerAttr);
								}

								if (tag["width"] != null)
								{
									// Check for valid width attribute, and
									// append to end of data just to be safe.
									string width = tag["width"].Value;
									int columnWidth = -1;
									if (width.EndsWith("%"))
									{
										// Parse as a real.
										int textBoundsWidth = page.Stationery.MinWidth;
										if (textBoundsWidth == 0)
										{
											// Right now just use 20320 micrometers.
											textBoundsWidth = 20320;
										}
										textBoundsWidth -= text.BoundingBox.Left;

										try
										{
											float columnPercent = float.Parse(width.Substring(0, width.Length - 1),
												CultureInfo.InvariantCulture);
											columnPercent = columnPercent / 100f;
											columnWidth = (int) (textBoundsWidth * 
												(columnPercent));
										}
										catch (FormatException)
										{
											// Ignore invalid.
										}
									}
									else
									{
										if (width.EndsWith("px"))
										{
											width = width.Substring(0, width.Length - 2);
										}
										try
										{
											columnWidth = int.Parse(
												width, CultureInfo.InvariantCulture);
										}
										catch (Exception)
										{
											// Don't set.
										}
									}
									if (columnWidth > 0)
									{
										// Append widths to column data.
										text.SetColumnWidth(
											text.GetParagraphColumn(
											    text.GetCursorParagraph(cursor2).Index),
											columnWidth);
									}
								}
							}
							attr = (TextAttributes) attrStack.Peek();
							break;
						case "blockquote":	// Quote
							if (text.GetPlainText().Trim().Length > 0 && cursor2 != 0 
								&& (text.GetRawText()[cursor2 - 1] != '\r'))
							{
								cursor2 = text.Insert(cursor2, '\r'.ToString(), attr);
							}
							if (endTag)
							{
								// Unshift for blockquote.
								int level = text.GetParagraphLevel(
									text.GetCursorParagraph(cursor2).Index);
								text.ShiftLevel(cursor2, 0, -level);
								
							}
							else
							{
								// Shift for blockquote.
								text.ShiftLevel(cursor2, 0, 1);
							}
							break;
						case "a":		// Anchor
							if (endTag)
							{
								// End link.
								attr.Link = string.Empty;
							}
							else if (tag["href"] != null)
							{
								attr.Link = ResolveHref(sourceUrl, tag["href"].Value);
							}
							break;
						case "b":	// Bold
						case "strong":
							if (endTag)
							{
								// End font.
								if (attrStack.Count > 1)
								{
									attrStack.Pop();
								}
							}
							else
							{
								TextAttributes hattr = attr;
								hattr.Font = new Font(
									attr.Font,
									(FontStyle) Format.GetSafeFontStyle(attr.Font.FontFamily,
										attr.Font.Style | FontStyle.Bold));
								attrStack.Push(hattr);
							}
							attr = (TextAttributes) attrStack.Peek();
							break;
						
						case "i":		// Italic
						case "em":		// Emphasis
						case "dfn":		// Definition
						case "var":		// Variable
						case "cite":	// Citation
						case "address":	// Address
							if (endTag)
							{
								// End font.
								if (attrStack.Count > 1)
								{
									attrStack.Pop();
								}
							}
							else
							{
								TextAttributes hattr = attr;
								hattr.Font = new Font(
									attr.Font,
									(FontStyle) Format.GetSafeFontStyle(attr.Font.FontFamily,
										attr.Font.Style | FontStyle.Italic));
								attrStack.Push(hattr);
							}
							attr = (TextAttributes) attrStack.Peek();
							break;
						case "ins":	// Inserted
						case "u":	// Underlined
							if (endTag)
							{
								// End font.
								if (attrStack.Count > 1)
								{
									attrStack.Pop();
								}
							}
							else
							{
								TextAttributes hattr = attr;
								hattr.Font = new Font(
									attr.Font,
									(FontStyle) Format.GetSafeFontStyle(attr.Font.FontFamily,
										attr.Font.Style | FontStyle.Underline));
								attrStack.Push(hattr);
							}
							attr = (TextAttributes) attrStack.Peek();
							break;
						
						case "strike":	// Strikethrough
						case "del":	// Deleted
						case "s":		// Strikethrough
							if (endTag)
							{
								// End font.
								if (attrStack.Count > 1)
								{
									attrStack.Pop();
								}
							}
							else
							{
								TextAttributes hattr = attr;
								hattr.Font = new Font(
									attr.Font,
									(FontStyle) Format.GetSafeFontStyle(attr.Font.FontFamily,
										attr.Font.Style | FontStyle.Strikeout));
								attrStack.Push(hattr);
							}
							attr = (TextAttributes) attrStack.Peek();
							break;
						
						case "sup":	// Superscript
							if (endTag)
							{
								// End font.
								attr.Baseline = Baseline.Normal;
							}
							else
							{
								attr.Baseline = Baseline.Superscript;
							}
							break;
						case "sub":	// Subscript
							if (endTag)
							{
								// End font.
								attr.Baseline = Baseline.Normal;
							}
							else
							{
								attr.Baseline = Baseline.Subscript;
							}
							break;
						case "input":	// Textbox
							if (tag["value"] != null)
							{
								toBuild.Append(tag["value"].Value);
							}
							break;
						case "font":	// Change font.
							if (endTag)
							{
								// Pop back.
								if (attrStack.Count > 1)
								{
									attrStack.Pop();
								}
								attr = (TextAttributes) attrStack.Peek();
							}
							else
							{
								// Push new state.
								attrStack.Push(attr);

								// String new name.
								String name = attr.Font.Name;
								float size = attr.Font.SizeInPoints;

								// Override name if font face defined.
								if (tag["face"] != null)
								{
									name = tag["face"].Value;
									if (name.IndexOf(",") != -1)
									{
										name = name.Substring(0, name.IndexOf(","));
									}
								}

								// Set color attribute.
								if (tag["color"] != null && tag["color"].Value.Length > 0)
								{
									String colorStr = tag["color"].Value;
									if (colorStr[0] == '#')
									{
										attr.Color = ColorTranslator.FromHtml(tag["color"].Value);
									}
									else if (colorStr.IndexOf("rgb") == 0)
									{
										try
										{
											// Parse out tripoint.
											colorStr = colorStr.Substring(colorStr.IndexOf("(") + 1).Trim();
											int red = int.Parse(colorStr.Substring(0, colorStr.IndexOf(',')).Trim(),
												CultureInfo.InvariantCulture);
											colorStr = colorStr.Substring(colorStr.IndexOf(',') + 1).Trim();
											int green = int.Parse(colorStr.Substring(0, colorStr.IndexOf(',')).Trim(),
												CultureInfo.InvariantCulture);
											colorStr = colorStr.Substring(colorStr.IndexOf(',') + 1).Trim();
											colorStr = colorStr.Substring(0, colorStr.IndexOf(')')).Trim();
											int blue = int.Parse(colorStr,
												CultureInfo.InvariantCulture);
											attr.Color = Color.FromArgb(red, green, blue);
										}
										catch (Exception)
										{
											// Ignore color parse failure
										}
									}
									else
									{
										attr.Color = Color.FromName(tag["color"].Value);
									}
								}

								// Intentional overriding.
								try
								{
									if (tag["point-size"] != null)
									{
										size = float.Parse(tag["point-size"].Value,
											CultureInfo.InvariantCulture);
									}

									// Intentional overriding.
									if (tag["size"] != null)
									{
										String sizeStr = tag["size"].Value;
										if (sizeStr.Length > 0)
										{
											if (sizeStr[0] == '-')
											{
												int sizeAdd = int.Parse(sizeStr.Substring(1),
													CultureInfo.InvariantCulture);
												size = Math.Max((size - sizeAdd * 2), 8);
											}
											else if (sizeStr[0] == '+')
											{
												int sizeAdd = int.Parse(sizeStr.Substring(1),
													CultureInfo.InvariantCulture);
												size = Math.Min((size + sizeAdd * 2), 72);
											}
											else
											{
												int sizeNum = int.Parse(sizeStr,
													CultureInfo.InvariantCulture);
												if (sizeNum >= 1 && sizeNum <= 7)
												{
													size = (sizeNum - 1) * 2 + 8f;
												}
											}
										}
									}
								}
								catch (FormatException)
								{
									// Ignore invalid size.
								}

								// Update font info.
								try
								{
									FontFamily fam = new FontFamily(name);
									attr.Font = new Font(fam, size, 
										(FontStyle) Format.GetSafeFontStyle(fam, attr.Font.Style));
								}
								catch (System.ArgumentException)
								{
									// Keep the current font if the family can't be found.
								}
							}
							break;
						case "img":	// Image
							if (!endTag && tag["src"] != null)
							{
								String url = ResolveHref(sourceUrl, tag["src"].Value);
								if (url.Length > 0)
								{
									Stream stream = GetStreamFromUrl(url);
									if (stream != null)
									{
										Image image = null;
										try
										{
											image = Image.FromStream(stream);
										}
										catch (Exception)
										{
											// Unsupported image type.
										}
										
										if (image != null)
										{
											// Eat any charbuffer.
											if (toBuild.Length > 0)
											{
												// Get paste info.
												cursor2 = text.Insert(cursor2, toBuild.ToString(), attr);
												toBuild = new StringBuilder();
											}

											// Currently only aligns at bottom.
											int par = text.GetCursorParagraph(cursor2).Index;
											int num = text.GetParagraphColumn(par);
											text.ShiftColumn(cursor2, 0, -num);

											// Realize element up until this point.  An anseamulous
											// packet occurs if align contains ranges.
											text.SuspendFormatter = false;

											// Boundary of element.
											int pY = text.BoundingBox.Bottom;
											int pX = text.GetSnapRectangle().Left;
											int pD = pY - text.GetLineDescent(text.GetCursorLine(cursor2).Index);

											// Insert work up until this point.
											if (text.GetPlainText().Trim().Length > 0)
											{
												RangeInfo toAdd = new RangeInfo(cursor);
												toAdd.Range = text.GetTextRange(cursor, cursor2 - cursor);
												toAdd.Width = text.BoundingBox.Width;
												toAdd.AutoWidth = text.AutoWidth;
												elementInfo.Ranges.Add(toAdd);
												if (createdNew)
												{
													page.DrawElements.Add(text);
												}
												pageInfo.Elements.Add(elementInfo);
												fScribble.InternalInvalidate(page, 
													text.BoundingBoxWithAdornments);
											}
											else if (topY > 0)
											{
												// Reset top to last loaded image.
												pY = topY;
											}
											else
											{
												// Reset top to last loaded image.
												pY = text.BoundingBox.Top + 317; // Pt0.25 default
											}

											// Paste image and reset position computations.
											Rectangle imageBounds = new Rectangle(pX, pY, 
												pmX.P2H(image.Width),
												pmY.P2H(image.Height));
											PictureElement imageElement = new PictureElement(pageInfo.Page, 
												imageBounds, stream);
											elementInfo = new ElementInfo(pageInfo.Page.DrawElements.Count,
												imageElement);
											page.DrawElements.Add(imageElement);
											pageInfo.Elements.Add(elementInfo);
											fScribble.InternalInvalidate(page, 
												imageElement.BoundingBoxWithAdornments);

											// Compute relative position.
											topY = pY + imageElement.BoundingBox.Height;
											int lineSpace = attr.LineSpacing;
											if (lineSpace == 0)
											{
												lineSpace = pmY.P2H((int)attr.Font.GetHeight());
											}
											pD += ((pY - pD + imageElement.BoundingBox.Height)
												/ lineSpace + 2) * lineSpace;

											// Carry over line spacing to the new text element.
											attr.LineSpacingAscent = text.LineSpacingAscent;
											attr.LineSpacingDescent = text.LineSpacingDescent;

											// Start a new text element.
											text = new TextElement(page, pX, pD, 0, attr);
											cursor = cursor2 = 0;
											createdNew = true;
											elementInfo = new ElementInfo(
												page.DrawElements.Count,
												text);
											text.SuspendFormatter = true;
										}
									}
								}
							}
							break;
						case "script":	// <script>...</script>
						case "head":	// <head>...</head>
						case "style":	// <style>...</style>
							if (!endTag)
							{
								// Ignore everything between opening and closing tags
								string closeMark = "/" + tagName;
								while (!parser.Eof())
								{
									c = parser.Parse();
									if (c == 0)
									{
										tag = parser.GetTag();
										string innerTag = tag.Name.ToLower(CultureInfo.InvariantCulture);
										if (innerTag == closeMark)
										{
											break;
										}
									}
								}
							}
							break;
						case "pre":
						case "p":
						case "div":
						case "br":
						case "span":
						case "q":
							// Handle most basic tags (that don't mark elements)
							// as carriage return.
							if (endTag)
							{
								if (inPre)
								{
									// End de-emphasize.
									if (attrStack.Count > 1)
									{
										attrStack.Pop();
									}
									attr = (TextAttributes) attrStack.Peek();
									inPre = false;
								}
							}
							else
							{
								if (inPre)
								{
									// End de-emphasize.
									if (attrStack.Count > 1)
									{
										attrStack.Pop();
									}
									attr = (TextAttributes) attrStack.Peek();
									inPre = false;
								}

								if (tagName == "pre")
								{
									// Eat the newline handle the pre command and anything
									// until the next pre command (for things like email quoting).
									attrStack.Push(attr);
									inPre = true;
									FontFamily fam = new FontFamily(GenericFontFamilies.Monospace);
									attr.Font = new Font(fam, 
										attr.Font.SizeInPoints, 
										(FontStyle) Format.GetSafeFontStyle(fam, attr.Font.Style));
								}

								if (tag["style"] != null)
								{
									// Apply style attribute.
									attrStack.Push(attr);
									inPre = true;
									string[] styles = 
										tag["style"].Value.Split(';');
									foreach (string style in styles)
									{
										if (style.Length == 0)
										{
											continue;
										}

										try
										{
											string[] keyAndValue = style.Split(':');
											Debug.Assert(keyAndValue.Length == 2);

											string key = keyAndValue[0].Trim().ToLower(
												CultureInfo.InvariantCulture);
											string value = keyAndValue[1].Trim().ToLower(
												CultureInfo.InvariantCulture);
											
											// Handle case where actual value is sandwiched
											// between two quotes.
											if (value[0] == '"')
											{
												value = value.Substring(1);
											}
											if (value[value.Length - 1] == '"')
											{
												value = value.Substring(0, value.Length - 1);
											}
											
											switch (key)
											{
												case "color":
													// Set color attribute.
													if (value[0] == '#')
													{
														attr.Color = ColorTranslator.FromHtml(value);
													}
													else if (value.IndexOf("rgb") == 0)
													{
														try
														{
															// Parse out tripoint.
															value = value.Substring(value.IndexOf("(") + 1).Trim();
															int red = int.Parse(value.Substring(0, value.IndexOf(',')).Trim(),
																CultureInfo.InvariantCulture);
															value = value.Substring(value.IndexOf(',') + 1).Trim();
															int green = int.Parse(value.Substring(0, value.IndexOf(',')).Trim(),
																CultureInfo.InvariantCulture);
															value = value.Substring(value.IndexOf(',') + 1).Trim();
															value = value.Substring(0, value.IndexOf(')')).Trim();
															int blue = int.Parse(value,
																CultureInfo.InvariantCulture);
															attr.Color = Color.FromArgb(red, green, blue);
														}
														catch (Exception)
														{
															// Ignore color parse failure
														}
													}
													else
													{
														attr.Color = Color.FromName(value);
													}
													break;
												case "font-size":
													// Set absolute size attribute (may be relative).
													float size = attr.Font.SizeInPoints;
													string endSize = value.Length > 0 ?
														value.Substring(Math.Max(0, value.Length - 2)) : 
														String.Empty;
													switch (endSize)
													{
														case "pt":
														case "em": 
														case "ex":
															value = value.Substring(0, 
																value.Length - "pt".Length);
															size = float.Parse(value,
																CultureInfo.InvariantCulture);
															break;
														case "pc":
															value = value.Substring(0, 
																value.Length - "pt".Length);
															size = float.Parse(value,
																CultureInfo.InvariantCulture);
															size = size * 12f;
															break;
														case "px":
														case "in":
														case "cm":
														case "mm":
															break;
														default:
															if ((value.Length > 1) && (value[value.Length - 1] == '%'))
															{
																size = 12f * 
																	int.Parse(value.Substring(0, value.Length - 1),
																	CultureInfo.InvariantCulture) / 100f;
															}
															else
															{
																switch (int.Parse(value,
																	CultureInfo.InvariantCulture))
																{
																	case 1: size = 8.0f; break;
																	case 2: size = 10.0f; break;
																	default: size = 12.0f; break;
																	case 4: size = 14.0f; break;
																	case 5: size = 18.0f; break;
																	case 6: size = 24.0f; break;
																	case 7: size = 36.0f; break;
																}
															}
															break;
													}
													attr.Font = new Font(
														attr.Font.FontFamily,
														size,
														(FontStyle) Format.GetSafeFontStyle(
														attr.Font.FontFamily,
														attr.Font.Style));
													break;
												case "top":
													foreach (string subStyle in styles)
													{
														string[] keyAndValue2 = subStyle.Split(':');
														Debug.Assert(keyAndValue2.Length == 2);
														string key2 = keyAndValue2[0].Trim().ToLower(
															CultureInfo.InvariantCulture);
														if (key2 == "position")
														{
															string value2 = keyAndValue2[1].Trim().ToLower(
															CultureInfo.InvariantCulture);
													
															// Handle case where actual value is sandwiched
															// between two quotes.
															if (value2[0] == '"')
															{
																value2 = value2.Substring(1);
															}
															if (value2[value2.Length - 1] == '"')
															{
																value2 = value2.Substring(0, value2.Length - 1);
															}
															if (value2 == "relative")
															{
																if (value.EndsWith("pt"))
																{
																	value = value.Substring(0, value.Length - "pt".Length);
																}
																float fval = float.Parse(value,
																	CultureInfo.InvariantCulture);
																if (fval < 0)
																{
																	attr.Baseline = Baseline.Superscript;
																}
																else if (fval > 0)
																{
																	attr.Baseline = Baseline.Subscript;
																}
															}
														}
													}
													break;
												case "font-family":
												case "mso-symbol-font-family":
													// Set font name attribute.
													value = value.Trim(new char[] {'\'', '"'});
													value = value.Split(',')[0];
													value = value.Trim();
													try
													{
														FontFamily fam = new FontFamily(value);
														attr.Font = new Font(
															fam, attr.Font.Size, 
															(FontStyle) Format.GetSafeFontStyle(fam, attr.Font.Style));
													}
													catch (System.ArgumentException)
													{
														// The font isn't found, or
														// it doesn't support the base font (such as italics.)
														// Ignore to avoid breaking Mozilla/IE standard behavior.
													}
													break;
												case "text-decoration":
													// Set effect attribute.
													switch (value) 
													{
														case "underline":
															attr.Font = new Font(attr.Font,
																(FontStyle) 
																Format.GetSafeFontStyle(attr.Font.FontFamily,
																attr.Font.Style | FontStyle.Underline));
															break;
														case "line-through":
															attr.Font = new Font(attr.Font,
																(FontStyle) 
																Format.GetSafeFontStyle(attr.Font.FontFamily,
																attr.Font.Style | FontStyle.Strikeout));
															break;
													}
													break;
												case "text-align":
													// Set alignment attribute.
													switch (value)
													{
														case "center":
															attr.Alignment = Alignment.Center;
															break;
														case "right":
															attr.Alignment = Alignment.Right;
															break;
													}
													break;
												case "font-style":
													// Set font style attribute.
													if (value == "italic")
													{
														attr.Font = new Font(attr.Font,
															(FontStyle) 
															Format.GetSafeFontStyle(attr.Font.FontFamily,
															attr.Font.Style | FontStyle.Italic));
													}
													break;
												case "font-weight":
													// Set font weight attribute.
													if (value == "normal" || value == "lighter")
													{
														attr.Font = new Font(attr.Font,
															(FontStyle) 
															Format.GetSafeFontStyle(attr.Font.FontFamily,
															attr.Font.Style & ~FontStyle.Bold));
													}
													else
													{
														attr.Font = new Font(attr.Font,
															(FontStyle) 
															Format.GetSafeFontStyle(attr.Font.FontFamily,
															attr.Font.Style | FontStyle.Bold));
													}
													break;
											}
										}
										catch
										{
											// Ignore invalid keys.  Prevents style fields from breaking paste.
										}
									}
								}
							}
								
							// Append a newline to each tag.
							switch (tagName)
							{
								case "pre":
									if (!endTag && text.GetPlainText().Trim().Length > 0 && cursor2 != 0
										&& (text.GetRawText()[cursor2 - 1] != '\r'))
									{
										cursor2 = text.Insert(cursor2, '\r'.ToString(), attr);
									}
									charsOn = !endTag;
									break;
								case "p":
								case "div":
									if (!endTag && text.GetPlainText().Trim().Length > 0 && cursor2 != 0
										&& (text.GetRawText()[cursor2 - 1] != '\r'))
									{
										cursor2 = text.Insert(cursor2, '\r'.ToString(), attr);
									}
									break;
								case "br":
									// Word 2003/Mozilla 1.7 pastes unix style newlines as <br />.
									if (!endTag)
									{
										cursor2 = text.Insert(cursor2, '\r'.ToString(), attr);
									}
									break;
							}

							break;
					}
				}
				else
				{
					if (charsOn)
					{
						toBuild.Append((char) c);
					}
					else if (char.IsWhiteSpace(c))
					{
						// Skip white spaces, but preserve content before a tag occurs.
						if ((cursor2 > 0 && text.GetRawText()[cursor2 - 1] != '\r') ||
							toBuild.ToString().Trim().Length > 0)
						{
					        // Don't append any white spaces after "\r".  Moz 1.7 puts them here.
					        if (toBuild.Length == 0 || !Char.IsWhiteSpace(toBuild[toBuild.Length - 1]))
					        {
					            toBuild.Append(' ');
					        }
					    }
					}
					else
					{
						toBuild.Append((char) c);
					}
				}
			}
				
			if (toBuild.Length > 0)
			{
				// Insert remaining text.
				cursor2 = text.Insert(cursor2, toBuild.ToString(), attr);
			}

			// Account for text paragraphs.
			int parNum = text.GetCursorParagraph(cursor2).Index;
			int colNum = text.GetParagraphColumn(parNum);
			text.ShiftColumn(cursor2, 0, -colNum);
			
			// Append the link to source document from where it was grabbed.
			if (sourceUrl.Length > 0)
			{
				Uri uri = null;
				try
				{
					uri = new Uri(sourceUrl);
				}
				catch (UriFormatException)
				{
					// Don't set any url.
				}
				
				if (uri != null && uri.Scheme != Uri.UriSchemeFile)
				{
					if (text.GetPlainText().Trim().Length > 0) cursor2 = text.Insert(cursor2, '\r'.ToString(), attr);
					TextAttributes urlAttributes = new TextAttributes(attr, attr.Font);
					attr.Font = new Font(
						attr.Font.Name,
						8f,
						attr.Font.Style);
					attr.Color = Color.Gray;
					DateTime dt = DateTime.Now;
					String msg = String.Format(CultureInfo.CurrentCulture,
						Resources.PastedFrom,
						dt.ToShortDateString(),
						dt.ToShortTimeString());
					cursor2 = text.Insert(cursor2, msg + " <", attr);
					attr.Link = sourceUrl;
					cursor2 = text.Insert(cursor2, sourceUrl, attr);
					attr.Link = String.Empty;
					cursor2 = text.Insert(cursor2, ">", attr);
					attr = urlAttributes;
					cursor2 = text.Insert(cursor2, '\r'.ToString(), attr);
				}
			}
				
			// Append remaining data.
			text.SuspendFormatter = false;
			if (text.GetPlainText().Trim().Length > 0)
			{
				RangeInfo rangeInfo = new RangeInfo(cursor);
				rangeInfo.Range = text.GetTextRange(cursor, cursor2 - cursor);
				rangeInfo.Width = text.BoundingBox.Width;
				rangeInfo.AutoWidth = text.AutoWidth;
				elementInfo.Ranges.Add(rangeInfo);
				if (createdNew)
				{
					page.DrawElements.Add(text);
				}
				pageInfo.Elements.Add(elementInfo);
			}
			fPages.Add(pageInfo);
			fScribble.InternalInvalidate(page, text.BoundingBoxWithAdornments);

			// Put cursor at end of loaded text.
			// Return pasted elements if no information was loaded.
			if (pageInfo.Elements.Count > 1)
			{
				ArrayList elements = new ArrayList();
				foreach (ElementInfo info in pageInfo.Elements)
				{
					elements.Add(info.Element);
				}
				fNewSelection = ElementSelection.CreateSelection(pageInfo.Page, null, 
					elements.ToArray(typeof(DrawElement)) as DrawElement[]);
			}
			else
			{
				fNewSelection = ScribbleSelection.CreateSelection(page, text, cursor2);
			}
		}

		private string ResolveHref(string sourceUrl, string href)
		{
			if (sourceUrl.Length == 0 || href.Length == 0)
			{
				return href;
			}
			
			// Expand to source reference.
			try
			{
				UriBuilder url = new UriBuilder(sourceUrl);
				if (href[0] == '/')
				{
					// Href begins with a slash - path is absolute.
					url.Path = href;
					url.Query = "";
					href = url.ToString();
				}
				else if (href.IndexOf(Uri.SchemeDelimiter) == -1)
				{
					// Href doesn't begin with a slash - path is relative.
					String path = url.Path.Substring(0, url.Path.LastIndexOf("/"));
					url.Path = path + "/" + href;
					url.Query = "";
					href = url.ToString();
				}
			}
			catch (UriFormatException)
			{
				// Skip this link.
				href = String.Empty;
			}
		
			return href;
		}

		// Downloads the image from the web into memory.
		private Stream GetStreamFromUrl(string url)
		{
			System.Net.WebResponse response = null;
			Stream instream = null;
			try 
			{
				Uri uri = new Uri(url);
				if (uri.IsUnc)
				{
					// Images on network shares are not fetched.
					return null;
				}

				System.Net.WebRequest request = System.Net.WebRequest.Create(uri);
				// ten seconds
				request.Timeout = 10000;
				response = request.GetResponse();

				byte[] buf = new byte[256];
				instream = response.GetResponseStream();
				int done = 0;
				Stream outstream = new MemoryStream();
				while (response.ContentLength < 0 || done < response.ContentLength) 
				{
					int chunk = instream.Read(buf, 0, 256);
					if (chunk <= 0)
					{
						break;
					}
					outstream.Write(buf, 0, chunk);
					done += chunk;
				}
				outstream.Seek(0, SeekOrigin.Begin);
				return outstream;
			}
			catch (System.Security.SecurityException source)
			{
				System.Console.WriteLine("Can't download:" + source);
				return null;
			}
			catch (System.NotSupportedException source)
			{
				System.Console.WriteLine("Can't download:" + source);
				return null;
			}
			catch (System.Net.WebException source)
			{
				System.Console.WriteLine("Can't download:" + source);
				return null;
			}
			catch (System.IO.IOException source)
			{
				System.Console.WriteLine("Can't download:" + source);
				return null;
			}
			catch (System.UriFormatException source)
			{
				System.Console.WriteLine("Can't download:" + source);
				return null;
			}
			finally 
			{
				if (instream != null)
				{
					instream.Close();
				}
				if (response != null)
				{
					response.Close();
				}
			}
		}

		private static bool HasInkSerializedFormat(IDataObject data)
		{
			String format;
			foreach (String format2 in data.GetFormats())
			{
				format = format2;
				if (Microsoft.Ink.Ink.InkSerializedFormat == format)
				{
					// Ink compatible format found.
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Describes an individual page to insert/delete elements onto.
		/// </summary>
		private class PageInfo
		{
			private Page fPage;
			private StrokeIds fStrokeIds;
			private IDataObject fStrokeData;
			private Rectangle fStrokeRectangle;
			private ArrayList fElements;

			/// <summary>
			/// Creates a new instance of the element data connected to the specified page. 
			/// </summary>
			/// <param name="page">The page.</param>
			public PageInfo(Page page)
			{
				fPage = page;
				fStrokeIds = null;
				fStrokeData = null;
				fStrokeRectangle = Rectangle.Empty;
				fElements = new ArrayList();
			}

			/// <summary>
			/// Gets the page these elements and strokes are part of.
			/// </summary>
			public Page Page
			{
				get { return fPage; }
			}

			/// <summary>
			/// Gets the elements part of this collection.
			/// </summary>
			public ArrayList Elements
			{
				get { return fElements; }
			}

			/// <summary>
			/// Save strokes in the IDStore.
			/// </summary>
			/// <param name="strokes"></param>
			public void SaveStrokes(Strokes strokes)
			{
				if (strokes != null && strokes.Count > 0)
				{
					fStrokeIds = fPage.InkIds.CreateStrokeIds(strokes);
					fStrokeData = strokes.Ink.ClipboardCopy(strokes, 
						InkClipboardFormats.InkSerializedFormat,
						InkClipboardModes.ExtractOnly);
					fStrokeRectangle = strokes.GetBoundingBox();
				}
			}

			/// <summary>
			/// Retrieve stored stokes.
			/// </summary>
			/// <returns></returns>
			public Strokes LoadStrokes()
			{
				if (fStrokeData != null)
				{
					Strokes strokes = fPage.Ink.ClipboardPaste(
						new Point(0, 0), fStrokeData);
					strokes.ScaleToRectangle(fStrokeRectangle);
					fPage.InkIds.Remap(strokes, fStrokeIds);
					return strokes;
				}
				return null;
			}

			public bool AnyStrokes
			{
				get { return fStrokeData != null; }
			}

			public Strokes GetStrokes()
			{
				if (fStrokeIds != null)
				{
					return fStrokeIds.GetStrokes();
				}
				return null;
			}
		}

		/// <summary>
		/// This class stores the ranges of text to replace in order
		/// to perform the insertion or deletion.
		/// </summary>
		private class ElementInfo : IComparable
		{
			private int fIndex;
			private DrawElement fElement;
			private ArrayList fRanges;

			public ElementInfo(int index, DrawElement element)
			{
				fIndex = index;
				fElement = element;
				fRanges = new ArrayList();
			}

			public int Index
			{
				get { return fIndex; }
			}
			
			public DrawElement Element
			{
				get { return fElement; }
			}
			
			public ArrayList Ranges
			{
				get { return fRanges; }
			}
			
			public int CompareTo(object obj)
			{
				if (obj is ElementInfo)
				{
					return fIndex - (obj as ElementInfo).fIndex;
				}
				return 0;
			}
		}

		private class RangeInfo : IComparable
		{
			private int fCursor;
			private TextRange fRange;
			private TextRange fTail;
			private int fWidth;
			private bool fAutoWidth;
			private int fColumnShift;
			private int fColumnMax;
			private int fLevelShift;
			private int fLevelMax;
			
			public RangeInfo(int cursor)
			{
				fCursor = cursor;
				fRange = null;
				fTail = null;
				fWidth = 0;
				fAutoWidth = false;
				fColumnShift = 0;
				fColumnMax = 0;
				fLevelShift = 0;
				fLevelMax = 0;
			}
			
			public int Cursor
			{
				get { return fCursor; }
			}
			
			public TextRange Range
			{
				get { return fRange; }
				set { fRange = value; }
			}
			
			public TextRange Tail
			{
				get { return fTail; }
				set { fTail = value; }
			}
			
			public int Width
			{
				get { return fWidth; }
				set { fWidth = value; }
			}
			
			public bool AutoWidth
			{
				get { return fAutoWidth; }
				set { fAutoWidth = value; }
			}
			
			public int ColumnShift
			{
				get { return fColumnShift; }
				set { fColumnShift = value; }
			}
			
			public int ColumnMax
			{
				get { return fColumnMax; }
				set { fColumnMax = value; }
			}
			
			public int LevelShift
			{
				get { return fLevelShift; }
				set { fLevelShift = value; }
			}
			
			public int LevelMax
			{
				get { return fLevelMax; }
				set { fLevelMax = value; }
			}
			
			public int CompareTo(object obj)
			{
				if (obj is RangeInfo)
				{
					return fCursor - (obj as RangeInfo).fCursor;
				}
				return 0;
			}
		}
	}
}
