/*
 * Hit-tests pointer positions against comment bubbles, text, binder and HTML selections, flags and
 * links, and launches a link either by jumping to the page whose first web part has the same
 * address or by starting an http, https, ftp or mailto target outside the control. The format
 * methods merge formatting over a selection into one Format: the `initialized` flags record which
 * properties have taken a first value, and each property's Valid flag turns false once a later
 * value disagrees. Properties no part of the selection set fall back to the pen's drawing
 * attributes or fCurrentAttributes. MoveToPoint and MoveToCursor place the caret or extend the
 * selection within one element, over a tracking rectangle on one page, or as a range of whole
 * pages.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

using Microsoft.Ink;

using mshtml;

namespace Garviria.OnCourse.Ink
{
	public partial class Scribble : Doodle
	{
		//
		// Implementation
		//

		//
		// Tooltips
		//

		private BubbleInfo BubbleHitTest(int x, int y)
		{
			// Returns a copy of the first bubble in fBubbles whose rectangle holds the point, or
			// null when none does, so later bubbles never win over earlier ones.
			Point point = new Point(x,y);

			foreach (BubbleInfo bi in fBubbles)
			{
				if (bi.BubbleRectangle.Contains(point))
				{
					// A fresh BubbleInfo, with ColumnBreaks cloned, lets the caller set SizeHit
					// and ColumnHit without touching the entries kept in fBubbles.
					BubbleInfo info = new BubbleInfo();

					info.BubbleRectangle = bi.BubbleRectangle;
					info.Element = bi.Element;
					info.TextParagraph = bi.TextParagraph;
					info.WholeBox = bi.WholeBox;
					info.ColumnBreaks = (ArrayList)bi.ColumnBreaks.Clone();
					info.SizeHit = false;

					if (bi.WholeBox)
					{
						// On whole-box bubbles the rightmost 380 units of the bubble form the size
						// zone; for a bubble with Right = 5000 that is X from 4620 up to 5000.
						Rectangle br = bi.BubbleRectangle;
						br.Width = 380;
						br.X = bi.BubbleRectangle.Right - br.Width;

						if (br.Contains(point))
						{
							info.SizeHit = true;
						}

						// Each column break gets a 380-wide zone centred on it, offset from the
						// bubble's left edge: a break at 1000 on a bubble at X = 200 covers 1010
						// to 1389. If zones overlap the highest index wins; with no hit ColumnHit
						// keeps whatever the new BubbleInfo holds.
						for (int i=0; i<info.ColumnBreaks.Count; i++)
						{
							int x1 = (int)info.ColumnBreaks[i];
							Rectangle bc = bi.BubbleRectangle;
							bc.X = bc.X + x1 - 190;
							bc.Width = 380;

							if (bc.Contains(point))
							{
								info.ColumnHit = i;
							}
						}
					}

					return info;
				}
			}

			return null;
		}
	
		private void ClearBubbles()
		{
			//
			// Erase all active bubbles
			//

			foreach (BubbleInfo bi in fBubbles)
			{
				// Each bubble area is invalidated before the list is cleared so the overlay
				// repaints it away; whole-box bubbles also repaint their element's bounding box.
				Overlay.Invalidate(bi.BubbleRectangle);
				if (bi.WholeBox)
				{
					Overlay.Invalidate(bi.Element.BoundingBox);
				}
			}

			fBubbles.Clear();
		}

		//
		// Mouse pointers
		//

		private bool OverTextSelection(int x, int y)
		{
			// True only when the point is inside a selected range of a text element and also on
			// that range's line box, so a click in blank space past the end of a selected line
			// does not count.
			Point point = new Point(x,y);
			ElementSelection s = Selection as ElementSelection;
			Scale2d scale = GetScale();

			if (s == null)
			{
				return false;
			}

			foreach (ElementSelectionPage sp in s)
			{
				foreach (ElementSelectionElement se in sp)
				{
					if (se.Count > 0 && se.Element is TextElement)
					{
						TextElement element = se.Element as TextElement;

						if (element.HitTest(point))
						{
							int cursor = element.GetPointCursor(point, scale.X, scale.Y);

							foreach (ElementSelectionRange r in se)
							{
								// Ranges may run either way, so the test uses the half-open span
								// [min, max): anchor 12 and cursor 5 match cursors 5 through 11
								// but not 12.
								if (cursor >= Math.Min(r.Anchor,r.Cursor) && cursor < Math.Max(r.Anchor,r.Cursor))
								{
									if (element.GetLineBoundingBox(element.GetCursorLine(cursor).Index).Contains(point))
									{
										return true;
									}
								}
							}
						}
					}
				}
			}

			return false;
		}

		private bool OverBinderSelection(int x, int y)
		{
			BinderSelection bs = Selection as BinderSelection;

			// Binder rectangles are tested only while the binder selection's cursor page is the
			// page shown and that page has an IBinder.
			if (bs != null && Page.IBinder != null && bs.CursorPage == Page)
			{
				//
				// Select document element
				//

				foreach (Rectangle rc in bs.Info.Rectangles)
				{
					if (rc.Contains(x, y))
					{
						return true;
					}
				}
			}

			return false;
		}

		private bool OverHtmlSelection(int x, int y)
		{
			try
			{
				HtmlSelection hs = Selection as HtmlSelection;

				if (fDocument2 != null && hs != null && hs.CursorPage == Page && fTxtRange != null)
				{
					Graphics graphics = this.CreateGraphics();
					IHTMLElement element = fDocument2.body;

					// Converts the point to HTML client pixels at the screen DPI and adds the
					// body's offsets; at 96 DPI an x of 2540 becomes 96 plus offsetLeft.
					Point point = new Point((int)(x * graphics.DpiX / 2540.0F) + element.offsetLeft,
											(int)(y * graphics.DpiY / 2540.0F) + element.offsetTop);
					graphics.Dispose();
					
					IHTMLTextRangeMetrics2 p2 = fTxtRange as IHTMLTextRangeMetrics2;

					if (p2 != null)
					{
						// Each client rectangle of the selected text range is tested, so a
						// selection that wraps over several lines is hit on any of them.
						IHTMLRectCollection rectangles = p2.getClientRects();

						foreach (IHTMLRect rectangle in rectangles)
						{
							Rectangle rc = Rectangle.FromLTRB(rectangle.left, rectangle.top, rectangle.right, rectangle.bottom);

							if (rc.Contains(point))
							{
								return true;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// A COM or MSHTML failure is logged and treated as not over the selection.
				Debug.WriteLine("OverHtmlSelection caught exception: " + e.Message);
			}

			return false;
		}

		private bool OverFlag()
		{
			// fHotSpot marks a hot spot under the pointer and fHyperlinkHotSpot tells link from
			// flag, so this and OverHyperlink never both return true.
			return fHotSpot && !fHyperlinkHotSpot;
		}

		private Rectangle GetFlagRectangle(int x, int y)
		{
			Point point = new Point(x,y);

			// Walks DrawElements from last to first, so elements later in the list are tested
			// first; the first flag rectangle holding the point is returned, else Rectangle.Empty.
			for (int i = Page.DrawElements.Count-1; i >= 0; i--)
			{
				DrawElement drawElement = Page.DrawElements[i] as DrawElement;

				if (drawElement.BoundingBoxWithAdornments.Contains(point))
				{
					Rectangle[] rectangles = new Rectangle[]{};

					if (drawElement is TextElement)
					{
						TextElement textElement = drawElement as TextElement;

						// For text, only flags of a paragraph whose adorned box holds the point
						// are considered; if boxes overlap the last such paragraph wins.
						for (int j=0; j<textElement.Paragraphs; j++)
						{
							if (textElement.GetParagraphBoundingBoxWithAdornments(j).Contains(point))
							{
								rectangles = textElement.GetParagraphFlagBoundingBoxes(j);
							}
						}
					}
					else
					{
						rectangles = drawElement.GetFlagBoundingBoxes();
					}

					for (int j=0; j<rectangles.Length; j++)
					{
						Rectangle rectangle = rectangles[j];

						if (rectangle.Contains(point))
						{
							return rectangle;
						}
					}
				}
			}

			return Rectangle.Empty;
		}

		private bool OverHyperlink()
		{
			// Link behaviour is suppressed while the right button is down on the overlay.
			return fHotSpot && fHyperlinkHotSpot && !Overlay.RightButton;
		}

		private void LaunchHyperlink(string url)
		{
			// Calls from other threads are posted back to the control's thread and return at once;
			// the check on IsDisposed covers a control closed before the posted call runs.
			if (InvokeRequired)
			{
				BeginInvoke(new HyperlinkDelegate(LaunchHyperlink), new object[]{url});
				return;
			}

			if (IsDisposed)
			{
				return;
			}

			try
			{
				// UriBuilder turns the text into an absolute URI, giving a string with no scheme
				// the http scheme; text it cannot parse throws UriFormatException, which is caught
				// at the end so nothing happens.
				UriBuilder builder = new UriBuilder(url);

				url = builder.Uri.AbsoluteUri;

				//
				// Check for ability to cancel event
				//

				HyperlinkCancelEventArgs e = new HyperlinkCancelEventArgs(url);
				// Handlers see the normalised URL and may set Cancel to stop both the page jump
				// and the outside launch.
				OnLaunchingHyperlink(e);

				//
				// Launch URL
				//

				if (!e.Cancel)
				{
					//
					// Try to find the page index and go to that page
					//

					Uri uri = new Uri(url);
					
					// The fragment is cut off before comparing, so two addresses differing only
					// after '#' match the same page.
					url = uri.AbsoluteUri.Substring(0, uri.AbsoluteUri.Length - uri.Fragment.Length);

					// Only the first web part of each page is compared, without regard to case;
					// the first matching page becomes PageIndex and nothing is started outside.
					for (int i=0; i<fDocument.Pages.Count; i++)
					{
						Page page = fDocument.Pages[i];
						WebParts parts = page.WebParts;

						if (parts.Count > 0)
						{
							uri = new Uri(parts[0].Location);

							string url2 = uri.AbsoluteUri.Substring(0, uri.AbsoluteUri.Length - uri.Fragment.Length);

							if (String.Compare(url, url2, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
							{
								PageIndex = i;
								return;
							}
						}
					}

					// With no page matched, the URL held by the event args is parsed as absolute
					// and started only when its scheme passes IsBrowsableScheme; any other scheme
					// is ignored.
					Uri target = new Uri(e.Url, UriKind.Absolute);

					if (IsBrowsableScheme(target))
					{
						Process.Start(target.AbsoluteUri);
					}
				}
			}
			catch (UriFormatException)
			{
			}
		}

		private static bool IsBrowsableScheme(Uri uri)
		{
			string scheme = uri.Scheme;

			return String.Equals(scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) ||
				   String.Equals(scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) ||
				   String.Equals(scheme, Uri.UriSchemeFtp, StringComparison.OrdinalIgnoreCase) ||
				   String.Equals(scheme, Uri.UriSchemeMailto, StringComparison.OrdinalIgnoreCase);
		}
		
		private void LaunchHyperlink(int x, int y)
		{
			Point point = new Point(x,y);
			// Only the topmost element under the point is searched; an empty string from
			// GetHyperlink means no link, and nothing is launched.
			DrawElement element = Page.DrawElementHitTest(point);

			if (element != null)
			{
				string url = GetHyperlink(element, point);

				if (url.Length > 0)
				{
					LaunchHyperlink(url);
				}
			}
		}

		private string GetHyperlink(DrawElement element, Point point)
		{
			// Text elements give the link at the point at the current scale; other elements are
			// searched depth-first through child draw elements under the point, the first
			// non-empty link found is returned, and String.Empty is returned when there is none,
			// never null.
			if (element is TextElement)
			{
				Scale2d scale = GetScale();
				TextElement textElement = element as TextElement;
				string url = textElement.GetPointLink(point, scale.X, scale.Y);

				if (url != null && url.Length > 0)
				{
					return url;
				}
			}
			else
			{
				if (element.Elements.Count > 0)
				{
					for (int i=0; i<element.Elements.Count; i++)
					{
						Element child = element.Elements[i];

						if (child is DrawElement)
						{
							DrawElement drawElement = child as DrawElement;

							if (drawElement.HitTest(point))
							{
								string url = GetHyperlink(child as DrawElement, point);

								if (url.Length > 0)
								{
									return url;
								}
							}
						}
					}
				}
			}

			return String.Empty;
		}

		//
		// Text formatting
		//

		internal Format GetFormatFromSelection(Selection selection)
		{
			// Style and Mask start as All so later merges can only clear bits, and `initialized`
			// starts as None so the first part seen supplies each value.
			Format format = new Format();

			format.Style = FormatFlags.All;
			format.Mask = FormatFlags.All;

			//
			// Stroke/Element/Page selection
			//

			FormatFlags initialized = FormatFlags.None;

			if (selection is ElementSelection)
			{
				foreach (ElementSelectionPage sp in selection as ElementSelection)
				{
					foreach (ElementSelectionElement se in sp)
					{
						// Text elements with selected ranges are read range by range; any other
						// element is read whole, children included, and each page's selected
						// strokes are merged after its elements.
						if (se.Count > 0 && se.Element is TextElement)
						{
							foreach (ElementSelectionRange sr in se)
							{
								this.GetFormatFromRange(ref initialized, format, se.Element as TextElement, sr.Anchor, sr.Cursor);
							}
						}
						else
						{
							this.GetFormatFromElement(ref initialized, format, se.Element);
						}
					}

					Strokes strokes = sp.GetStrokes();

					if (strokes != null && strokes.Count > 0)
					{
						this.GetFormatFromStrokes(ref initialized, format, strokes);
					}
				}
			}
			else if (selection is PageSelection)
			{
				// A page selection merges every draw element and all ink on each selected page.
				foreach (Page pg in selection as PageSelection)
				{
					foreach (DrawElement de in pg.DrawElements)
					{
						this.GetFormatFromElement(ref initialized, format, de);
					}

					Strokes strokes = pg.Ink.Strokes;

					if (strokes != null && strokes.Count > 0)
					{
						this.GetFormatFromStrokes(ref initialized, format, strokes);
					}
				}
			}

			//
			// Merge over current attributes
			//

			if ((initialized & FormatFlags.Color) == 0)
			{
				// Any property no part of the selection set falls back here; colour uses the pen's
				// default only for an empty selection in a writing instrument mode, otherwise
				// fCurrentAttributes.
				if (Selection.IsEmpty && Overlay.CurrentMode is WritingInstrumentMode)
				{
					format.Color = Overlay.DefaultDrawingAttributes.Color;
				}
				else
				{
					format.Color = fCurrentAttributes.Color;
				}
			}

			if ((initialized & FormatFlags.Size) == 0)
			{
				format.Size = new Size((int)(Overlay.DefaultDrawingAttributes.Width), (int)(Overlay.DefaultDrawingAttributes.Height));
			}

			if ((initialized & FormatFlags.PenTip) == 0)
			{
				format.PenTip = Overlay.DefaultDrawingAttributes.PenTip;
			}

			if ((initialized & FormatFlags.FillColor) == 0)
			{
				format.FillColor = Color.Empty;
			}

			if ((initialized & FormatFlags.FontName) == 0)
			{
				format.FontName = fCurrentAttributes.Font.FontFamily.Name;
			}

			if ((initialized & FormatFlags.FontSize) == 0)
			{
				format.FontSize = fCurrentAttributes.Font.SizeInPoints;
			}

			if ((initialized & FormatFlags.Link) == 0)
			{
				format.Link = fCurrentAttributes.Link;
			}

			if ((initialized & FormatFlags.Baseline) == 0)
			{
				format.Baseline = fCurrentAttributes.Baseline;
			}

			if ((initialized & FormatFlags.Alignment) == 0)
			{
				format.Alignment = fCurrentAttributes.Alignment;
			}

			if ((initialized & FormatFlags.ListFormat) == 0)
			{
				format.ListFormat = fCurrentAttributes.ListFormat;
			}

			if ((initialized & FormatFlags.AllStyles) == 0)
			{
				format.Style = (FormatFlags)fCurrentAttributes.Font.Style;
			}

			//
			// Check for valid font styles
			//

			if ((format.Mask & FormatFlags.AllStyles) != 0)
			{
				FontStyle style = FontStyle.Regular;

				style |= (FontStyle)format.Style;

				FormatFlags mask = format.Mask;

				if (format.FontNameValid)
				{
					try
					{
						using (FontFamily family = new FontFamily(format.FontName))
						{
							style = Garviria.OnCourse.Ink.Format.GetSafeFontStyle(family, style);
						}
					}
					catch (Exception)
					{
					}
				}

				format.Style = (FormatFlags)style;
				format.Mask = mask;
			}

			return format;
		}

		private void GetFormatFromRange(ref FormatFlags initialized, Format format, TextElement text, int anchor, int cursor)
		{
			// The range is read as start and length whatever its direction: anchor 20 with cursor
			// 8 reads 12 characters from 8.
			Format p = text.GetCursorFormat(Math.Min(anchor,cursor), Math.Abs(anchor-cursor));

			// Each property follows the same rule: the first range sets the value and its Valid
			// flag and marks it initialized; a later range with a different or invalid value
			// clears Valid, and the first value stays.
			if ((initialized & FormatFlags.Color) == 0)
			{
				format.Color = p.Color;
				format.ColorValid = p.ColorValid;

				initialized |= FormatFlags.Color;
			}
			else if (format.Color != p.Color || !p.ColorValid)
			{
				format.ColorValid = false;
			}

			if ((initialized & FormatFlags.Link) == 0)
			{
				format.Link = p.Link;
				format.LinkValid = p.LinkValid;

				initialized |= FormatFlags.Link;
			}
			else if (format.Link != p.Link || !p.LinkValid)
			{
				format.LinkValid = false;
			}

			if ((initialized & FormatFlags.Baseline) == 0)
			{
				format.Baseline = p.Baseline;
				format.BaselineValid = p.BaselineValid;

				initialized |= FormatFlags.Baseline;
			}
			else if (format.Baseline != p.Baseline || !p.BaselineValid)
			{
				format.BaselineValid = false;
			}

			if ((initialized & FormatFlags.ListFormat) == 0)
			{
				format.ListFormat = p.ListFormat;
				format.ListFormatValid = p.ListFormatValid;

				initialized |= FormatFlags.ListFormat;
			}
			else if (format.ListFormat != p.ListFormat || !p.ListFormatValid)
			{
				format.ListFormatValid = false;
			}

			if ((initialized & FormatFlags.Alignment) == 0)
			{
				format.Alignment = p.Alignment;
				format.AlignmentValid = p.AlignmentValid;

				initialized |= FormatFlags.Alignment;
			}
			else if (format.Alignment != p.Alignment || !p.AlignmentValid)
			{
				format.AlignmentValid = false;
			}

			if ((initialized & FormatFlags.FontName) == 0)
			{
				format.FontName = p.FontName;
				format.FontNameValid = p.FontNameValid;

				initialized |= FormatFlags.FontName;
			}
			else if (format.FontName != p.FontName || !p.FontNameValid)
			{
				format.FontNameValid = false;
			}

			if ((initialized & FormatFlags.FontSize) == 0)
			{
				format.FontSize = p.FontSize;
				format.FontSizeValid = p.FontSizeValid;

				initialized |= FormatFlags.FontSize;
			}
			else if (format.FontSize != p.FontSize || !p.FontSizeValid)
			{
				format.FontSizeValid = false;
			}

			FormatFlags style = FormatFlags.None;

			if (p.Bold)
			{
				style |= FormatFlags.Bold;
			}

			if (p.Italic)
			{
				style |= FormatFlags.Italic;
			}

			if (p.Underline)
			{
				style |= FormatFlags.Underline;
			}

			if (p.Strikeout)
			{
				style |= FormatFlags.Strikeout;
			}

			// Property bits of Mask are kept and style bits are reduced to those set in both
			// masks, so a style mixed in any range stays mixed.
			format.Mask = (format.Mask & FormatFlags.AllProperties) | (format.Mask & p.Mask);

			FormatFlags mask = format.Mask & FormatFlags.AllStyles;

			if ((initialized & FormatFlags.AllStyles) == 0)
			{
				format.Style = style;

				initialized |= FormatFlags.AllStyles;
			}
			else
			{
				// Bitwise AND keeps a style only if every range has it: ranges Bold|Italic and
				// Bold leave Bold.
				format.Style &= style;
			}

			// Reapplies the style mask worked out above, keeping the property bits of Mask as they
			// stand.
			format.Mask = (format.Mask & FormatFlags.AllProperties) | mask;
		}

		private void GetFormatFromElement(ref FormatFlags initialized, Format format, Element element)
		{
			// Ink words and drawings merge through their strokes, text through its whole span from
			// the first paragraph's start to the last one's end, and shapes through line and fill
			// colour; every kind then recurses into its children.
			if (element is InkWordElement || element is InkDrawingElement)
			{
				Strokes strokes = (element as InkElement).GetStrokes();
				this.GetFormatFromStrokes(ref initialized, format, strokes);
			}
			else if (element is TextElement)
			{
				TextElement text = element as TextElement;
				this.GetFormatFromRange(ref initialized, format, text, text.GetStartOfParagraphCursor(0), text.GetEndOfParagraphCursor(text.Paragraphs-1));
			}
			else if (element is ShapeElement)
			{
				Color color = (element as ShapeElement).LineColor;

				if ((initialized & FormatFlags.Color) == 0)
				{
					format.Color = color;

					initialized |= FormatFlags.Color;
				}
				else if (format.Color != color)
				{
					format.ColorValid = false;
				}

				Color fillColor = (element as ShapeElement).FillColor;

				if ((initialized & FormatFlags.FillColor) == 0)
				{
					format.FillColor = fillColor;

					initialized |= FormatFlags.FillColor;
				}
				else if (format.FillColor != fillColor)
				{
					format.FillColorValid = false;
				}
			}

			//
			// Recurse through child elements
			//

			foreach (Element e in element.Elements)
			{
				this.GetFormatFromElement(ref initialized, format, e);
			}
		}
		
		/// <summary>
		/// Merges only the given strokes, then fills unset properties and checks the style exactly
		/// as GetFormatFromSelection does.
		/// </summary>
		internal Format GetFormatFromStrokes(Strokes strokes)
		{
			Format format = new Format();
			
			format.Style = FormatFlags.All;
			format.Mask = FormatFlags.All;

			FormatFlags initialized = FormatFlags.None;

			this.GetFormatFromStrokes(ref initialized, format, strokes);

			//
			// Merge over current attributes
			//

			if ((initialized & FormatFlags.Color) == 0)
			{
				if (Selection.IsEmpty && Overlay.CurrentMode is WritingInstrumentMode)
				{
					format.Color = Overlay.DefaultDrawingAttributes.Color;
				}
				else
				{
					format.Color = fCurrentAttributes.Color;
				}
			}

			if ((initialized & FormatFlags.Size) == 0)
			{
				format.Size = new Size((int)(Overlay.DefaultDrawingAttributes.Width), (int)(Overlay.DefaultDrawingAttributes.Height));
			}

			if ((initialized & FormatFlags.PenTip) == 0)
			{
				format.PenTip = Overlay.DefaultDrawingAttributes.PenTip;
			}

			if ((initialized & FormatFlags.FillColor) == 0)
			{
				format.FillColor = Color.Empty;
			}

			if ((initialized & FormatFlags.FontName) == 0)
			{
				format.FontName = fCurrentAttributes.Font.FontFamily.Name;
			}

			if ((initialized & FormatFlags.FontSize) == 0)
			{
				format.FontSize = fCurrentAttributes.Font.SizeInPoints;
			}

			if ((initialized & FormatFlags.Link) == 0)
			{
				format.Link = fCurrentAttributes.Link;
			}

			if ((initialized & FormatFlags.Baseline) == 0)
			{
				format.Baseline = fCurrentAttributes.Baseline;
			}

			if ((initialized & FormatFlags.Alignment) == 0)
			{
				format.Alignment = fCurrentAttributes.Alignment;
			}

			if ((initialized & FormatFlags.ListFormat) == 0)
			{
				format.ListFormat = fCurrentAttributes.ListFormat;
			}

			if ((initialized & FormatFlags.AllStyles) == 0)
			{
				format.Style = (FormatFlags)fCurrentAttributes.Font.Style;
			}

			//
			// Check for valid font styles
			//

			if ((format.Mask & FormatFlags.AllStyles) != 0)
			{
				FontStyle style = FontStyle.Regular;

				style |= (FontStyle)format.Style;

				FormatFlags mask = format.Mask;

				if (format.FontNameValid)
				{
					try
					{
						FontFamily family = new FontFamily(format.FontName);
						style = Garviria.OnCourse.Ink.Format.GetSafeFontStyle(family, style);
					}
					catch (Exception)
					{
					}
				}

				format.Style = (FormatFlags)style;
				format.Mask = mask;
			}

			return format;
		}

		private void GetFormatFromStrokes(ref FormatFlags initialized, Format format, Strokes strokes)
		{
			//
			// Cannot get format for large number of strokes
			//

			if (strokes.Count > 100)
			{
				format.ColorValid = false;
				format.BoldValid = false;
				format.ItalicValid = false;
				format.SizeValid = false;
				format.PenTipValid = false;

				initialized |= FormatFlags.Bold | 
							   FormatFlags.Italic | 
							   FormatFlags.Underline | 
							   FormatFlags.Strikeout |
							   FormatFlags.Size | 
							   FormatFlags.Color | 
							   FormatFlags.PenTip;
			}
			else
			{
				foreach (Stroke stroke in strokes)
				{
					//
					// Get format from stroke
					//

					if ((initialized & FormatFlags.Color) == 0)
					{
						// The first stroke supplies the colour; any later stroke of another colour
						// clears ColorValid.
						format.Color = stroke.DrawingAttributes.Color;

						initialized |= FormatFlags.Color;
					}
					else if (format.Color != stroke.DrawingAttributes.Color)
					{
						format.ColorValid = false;
					}

					FormatFlags style = Garviria.OnCourse.Ink.Format.GetStyle(stroke.DrawingAttributes);

					if ((initialized & FormatFlags.AllStyles) == 0)
					{
						format.Style = style;

						initialized |= FormatFlags.AllStyles;
					}
					else
					{
						// Bits where this stroke and the merged style differ in Bold or Italic are
						// cleared from Mask as mixed, and Style drops them, while other style bits
						// stay: Bold then plain clears Bold from both.
						FormatFlags mask = (style ^ format.Style) & (FormatFlags.Bold|FormatFlags.Italic);
						format.Mask &= ~mask;
						format.Style &= style | ~(FormatFlags.Bold|FormatFlags.Italic);
					}

					Size size = new Size((int)(stroke.DrawingAttributes.Width), (int)(stroke.DrawingAttributes.Height));

					// A bold stroke's width is divided by 1.5 before comparing sizes, so a bold
					// stroke 90 wide counts as 60 and matches a plain stroke 60 wide.
					if ((style & FormatFlags.Bold) != 0)
					{
						size.Width = (int)(size.Width/1.5f);
					}

					if ((initialized & FormatFlags.Size) == 0)
					{
						format.Size = size;

						initialized |= FormatFlags.Size;
					}
					else if (format.Size != size)
					{
						format.SizeValid = false;
					}

					if ((initialized & FormatFlags.PenTip) == 0)
					{
						format.PenTip = stroke.DrawingAttributes.PenTip;

						initialized |= FormatFlags.PenTip;
					}
					else if (format.PenTip != stroke.DrawingAttributes.PenTip)
					{
						// Any later stroke with another pen tip clears PenTipValid.
						format.PenTipValid = false;
					}
				}
			}
		}

		//
		// Mouse
		//

		private bool MoveToPoint(Page cursorPage, Point point, bool select, bool guideX, bool guideY, bool ensureSelectionVisible)
		{
			TextElement cursorElement = null;
			int cursor = 0;
			
			//
			// Get position laterally
			//

			DrawElement element = cursorPage.DrawElementHitTest(point);

			// A text cursor is taken only when the hit element is text and the point is at least
			// 317 units below its top and above its bottom; otherwise the caret is placed freely
			// from SnapCaret.
			if (element is TextElement && point.Y >= element.BoundingBox.Y+317 && point.Y < element.BoundingBox.Bottom)
			{
				cursorElement = element as TextElement;

				Scale2d scale = GetScale();

				cursor = cursorElement.GetPointCursor(point, scale.X, scale.Y);
			}

			//
			// Compute caret location
			//

			CaretPlacement placement = SnapCaret(cursorPage, point.X, point.Y);
			
			// The snapped caret's ascent and descent are kept in fNowhereAttributes for text typed
			// where no element exists.
			fNowhereAttributes.LineSpacingAscent = placement.Ascent;
			fNowhereAttributes.LineSpacingDescent = placement.Descent;

			if (select)
			{
				ScribbleSelection selection = (base.Selection as ScribbleSelection);

				// Extending inside the same text element, that of the selection or of the active
				// selection mode, makes a text range rather than a rectangle selection.
				if (cursorElement != null && (cursorElement == selection.CursorElement || (Overlay.CurrentMode is SelectionMode && cursorElement == (Overlay.CurrentMode as SelectionMode).CursorElement)))
				{
					if (Overlay.CurrentMode is SelectionMode)
					{
						//
						//Stop tracking rectangle
						//
						StopDrawingTrackingRectangle();

						SelectionMode mode = Overlay.CurrentMode as SelectionMode;
						
						//
						//Check to see if doing selection with keyboard pushing in the same place
						//

                        if (mode.Cursor != cursor)
                        {
                            SetSelection(ElementSelection.CreateSelection(cursorPage, cursorElement, mode.Cursor, cursor), guideX, guideY);
                        }
                        else
                        {
						    SetSelection(ScribbleSelection.CreateSelection(cursorPage, cursorElement, cursor), guideX, guideY);
                        }
						
						//
						// Turn on stylus mode
						//
						Overlay.CurrentMode = Overlay.StylusMode;
					}
					else
					{
						if (selection is ElementSelection)
						{
							//
							// Check to see if moving cursor in the same paragraph
							//

							int anchor = (selection as ElementSelection)[0][0][0].Anchor;

                            if (anchor != cursor)
                            {
                                SetSelection(ElementSelection.CreateSelection(cursorPage, cursorElement, (selection as ElementSelection)[0][0][0].Anchor, cursor), guideX, guideY);
                            }
                            else
                            {
                                SetSelection(ScribbleSelection.CreateSelection(cursorPage, cursorElement, cursor), guideX, guideY);
                            }
							
						}
						else
						{
                            if (selection.Cursor != cursor)
                            {
                                SetSelection(ElementSelection.CreateSelection(cursorPage, cursorElement, selection.Cursor, cursor), guideX, guideY);
                            }
                            else
                            {
                                SetSelection(ScribbleSelection.CreateSelection(cursorPage, cursorElement, cursor), guideX, guideY);
                            }
						}
					}
				}
				else
				{
					//
					// Turn on mode
					//

					SelectionMode mode;

					// Entering selection mode from the keyboard records the page of the current
					// selection and an anchor that the tracking rectangle is drawn from.
					if (!(Overlay.CurrentMode is SelectionMode))
					{
						mode = new SelectionMode();

						if (selection is PageSelection)
						{
							mode.CursorPage = (selection as PageSelection)[0];
						}
						else if (selection is ElementSelection)
						{
							mode.CursorPage = (selection as ElementSelection)[0].Page;
						}
						else
						{
							mode.CursorPage = selection.CursorPage;
						}

						mode.KeyboardMode = true;
						
						if (selection.CursorElement != null)
						{
							//Send element and cursor
							mode.CursorElement = selection.CursorElement;

							if (selection is ElementSelection)
							{
								mode.Cursor = (selection as ElementSelection)[0][0][0].Anchor;
							}
							else
							{
								mode.Cursor = selection.Cursor;
							}

							//Since there is a cursor element, send anchor for 4 point selection box
							if (point.X < selection.CursorElement.BoundingBox.X ||
								point.Y < selection.CursorElement.BoundingBox.Y)
							{
								mode.Anchor = new Point (selection.CursorElement.BoundingBox.Right, selection.CursorElement.BoundingBox.Bottom);
							}
							else
							{
								mode.Anchor = new Point (selection.CursorElement.BoundingBox.X, selection.CursorElement.BoundingBox.Y);
							}
						}
						else
						{
							//Entrance from element selection: choose a corner of selection box as anchor
							if (selection is ElementSelection)
							{
								Rectangle r = this.SelectionBoundingBox;
								Point p = Point.Empty;

								//Choose from left or right
								if (point.X < r.X)
								{
									p.X = r.Right;
								}
								else
								{
									p.X = r.Left;
								}

								//Choose from top or bottom
								if (point.Y > r.Y)
								{
									p.Y = r.Top;
								}
								else
								{
									p.Y = r.Bottom;
								}
								
								//Input selected anchor corner
								mode.Anchor = p;
							}
							else
							{
								//Entrance from caret or page selection: send caret location
								mode.Anchor = selection.CaretLocation;
							}
						}

						Overlay.CurrentMode = mode;
					}
					else
					{
						mode = (Overlay.CurrentMode as SelectionMode);
					}

					//First time selecting with mouse
					//May have entered through ctl + shift + arrow
					if (cursorPage == mode.CursorPage)
					{
						mode.State = SelectionModeState.Element;
						
						ScribbleSelection new_selection = null;

						TrackingRectangle = new Rectangle(Math.Min(mode.Anchor.X, point.X), 
									Math.Min(mode.Anchor.Y, point.Y), 
									Math.Max(Math.Abs(mode.Anchor.X-point.X), 60), 
									Math.Max(Math.Abs(mode.Anchor.Y-point.Y), 60));

						if (!TrackingRectangle.IsEmpty && TrackingRectangle.Width > 0 && TrackingRectangle.Height > 0)
						{
							//Select stroke elements
							Strokes strokes = Ink.HitTest(TrackingRectangle, 80);
							DrawElement[] drawElements = Page.DrawElementsInRectangle(TrackingRectangle, 80);
							
							//Find selection element strokes
							Strokes selectionStrokes = Ink.CreateStrokes();
							// Strokes owned by group elements are removed so they are not also
							// picked as loose ink.
							foreach (DrawElement de in cursorPage.DrawElements)
							{
								if (de is GroupElement)
								{
									selectionStrokes.Add((de as GroupElement).GetStrokes(true));
								}
							}
	
							//Remove selection strokes
							strokes.Remove(selectionStrokes);

							if ((strokes != null && strokes.Count > 0) || drawElements.Length > 0)
							{
								new_selection = ElementSelection.CreateSelection(cursorPage,
														placement.Location,
														strokes,
														drawElements);
							}
	
							StartDrawingTrackingRectangle();
						}

						// When nothing falls inside the rectangle the selection becomes a caret at
						// the snapped location.
						if (new_selection == null)
						{
							new_selection = ScribbleSelection.CreateSelection(cursorPage, placement.Location);
						}

						SetSelection(new_selection, guideX, guideY);
					}
					else
					{
						//Stop tracking rectangle
						if (mode.State == SelectionModeState.Element)
						{
							StopDrawingTrackingRectangle();
						}
						
						// On another page the selection becomes whole pages from the mode's page
						// to the pointer's page, both included, in the direction of travel: from 2
						// to 5 gives 2, 3, 4, 5 and from 5 to 2 gives 5, 4, 3, 2.
						mode.State = SelectionModeState.Page;

						//Moving across pages
						int start_index = Document.Pages.IndexOf(mode.CursorPage);
						int end_index = Document.Pages.IndexOf(cursorPage);
						
						ArrayList list = new ArrayList();
						if (end_index > start_index)
						{
							//Moving forward across the pages
							for (int i = start_index; i <= end_index; i++)
							{
								list.Add(Document.Pages[i]);
							}
						}
						else
						{
							//Moving backwards across the pages
							for (int i = start_index; i >= end_index; i--)
							{
								list.Add(Document.Pages[i]);
							}
						}

						//Add all pages between selection to the PageSelection
						SetSelection(PageSelection.CreateSelection(cursorPage, list.ToArray(typeof(Page)) as Page[]), false, false);	
					}
				}
			}
			else
			{
				if (cursorElement != null)
				{
					SetSelection(ScribbleSelection.CreateSelection(cursorPage, cursorElement, cursor), guideX, guideY);
				}
				else
				{
					SetSelection(ScribbleSelection.CreateSelection(cursorPage, placement.Location), guideX, guideY);
				}
			}

			//
			// Update scrollbar
			//

			Point p3 = new Point(fCaretPlacement.X+317, fCaretPlacement.Y+fCaretPlacement.Descent+317);

			if (p3.X > fScrollMax.Width || p3.Y > fScrollMax.Height)
			{
				UpdateScrollSize();
			}

			//
			// Ensure the selection is made visible
			//

			if (ensureSelectionVisible)
			{
				EnsureSelectionVisible();
			}

			// True when the resulting selection is not empty.
			return !Selection.IsEmpty;
		}

		private bool MoveToCursor(Page cursorPage, TextElement cursorElement, int cursor, bool select, bool guideX, bool guideY)
		{
			if (select)
			{
				ScribbleSelection selection = (base.Selection as ScribbleSelection);

				// In the same element the range grows from the existing anchor, or from the caret
				// when none is set; in another element, or without select, the selection collapses
				// to a caret at the cursor.
				if (selection.CursorElement == cursorElement) 
				{
					int anchor;
					if (selection is ElementSelection)
					{
						anchor = (selection as ElementSelection)[0][0][0].Anchor;
					}
					else
					{
						anchor = selection.Cursor;
					}

					SetSelection(ElementSelection.CreateSelection(cursorPage, cursorElement, anchor, cursor), guideX, guideY);
				}
				else
				{
					SetSelection(ScribbleSelection.CreateSelection(cursorPage, cursorElement, cursor), guideX, guideY);
				}
			}
			else
			{
				SetSelection(ScribbleSelection.CreateSelection(cursorPage, cursorElement, cursor), guideX, guideY);
			}

			//
			// Make sure the element can be selected/caret's location is visible
			//

			if (StylusMode is MouseMode)
			{
				// Scrolling the selection into view happens only when StylusMode is a MouseMode.
				EnsureSelectionVisible();
			}

			//
			// Return
			//

			return !Selection.IsEmpty;
		}
	}
}
