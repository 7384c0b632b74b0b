/*
 * Draws hover markers over ink and text blocks, runs pointer-driven editing modes, autoscrolls
 * while dragging, and hosts a web browser fed from the document's own web parts. OnMouseTimer is
 * the polling hub: each tick it converts the pointer to ink space and, depending on the overlay's
 * mode and whether the stylus is down, updates hover bubbles, insert-space lines, shape outlines,
 * column guides or the selection. ShowWebParts creates the browser and starts navigation;
 * HttpHandler answers its requests, counting them in fPendingRequests and stamping fTicks.
 * WebTimer_Tick waits for a quiet period before repainting, and the marshalled navigate-complete
 * handler stores the loaded document in fDocument2 for link and text hit tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Ink;
namespace Garviria.OnCourse.Ink
{
	public partial class Scribble
		: Garviria.OnCourse.Ink.Doodle
	{
		//--------------------------------------------------------------------------
		#region Constants
		private static float[] fZoomLevels = new float[] {0.33f, 0.5f, 0.67f, 0.75f, 1.0f, 1.25f, 1.5f, 2.0f, 4.0f, 8.0f};
		#endregion

		//--------------------------------------------------------------------------
		#region Internal Types
		private enum FitOperation
		{
			/// <summary>
			/// Fit targets: the page width, the page height, or the whole page.
			/// </summary>
			Width,
			Height,
			Page,
		}
		#endregion

		//--------------------------------------------------------------------------
		#region BubbleInfo
		/// <summary>
		/// Represents information about the location of a bubble shown on a drawing element or paragraph.
		/// </summary>
		private class BubbleInfo
		{
			/// <summary>
			/// Element the bubble belongs to; for a text element a bubble is kept for each
			/// paragraph that is hovered.
			/// </summary>
			public DrawElement Element = null;
			/// <summary>
			/// Paragraph index within a text element, or -1 when the bubble covers the whole
			/// element or the element is not text.
			/// </summary>
			public int TextParagraph = -1;
			/// <summary>
			/// Ink-space area to invalidate and draw: a square marker for paragraph bubbles, or a
			/// strip along the top of the element when WholeBox is set.
			/// </summary>
			public Rectangle BubbleRectangle = Rectangle.Empty;
			/// <summary>
			/// True for the strip shown across the top of a text element under the pointer; its
			/// element bounds are invalidated too, so the column guides get redrawn.
			/// </summary>
			public bool WholeBox = false;

			/// <summary>
			/// Ink-space x offsets of the column boundaries, measured from the element's left edge
			/// and accumulated from the column widths.
			/// </summary>
			public ArrayList ColumnBreaks = new ArrayList();
			public bool SizeHit = false;
			public int ColumnHit = -1;
		}
		#endregion

		//--------------------------------------------------------------------------
		#region LastClickInfo
		private class LastClickInfo
		{
			/// <summary>
			/// Starts at tick zero, the earliest DateTime value.
			/// </summary>
			public DateTime Time = new DateTime(0L);
			public Element Element = null;
			public int Paragraph = -1;
			/// <summary>
			/// A range of -1 to -1 stands for no word.
			/// </summary>
			public CursorRange Word = new CursorRange(-1, -1);
		}
		#endregion

		//--------------------------------------------------------------------------
		#region HighlightRectangle
		private class HighlightRectangle
		{
			public Rectangle Rectangle = Rectangle.Empty;
			public Color Color = Color.Empty;
			/// <summary>
			/// Pairs an area with the colour it is painted in; Rectangle2DComparer sorts lists of
			/// these.
			/// </summary>
			public HighlightRectangle(Rectangle rectangle, Color color)
			{
				Rectangle = rectangle;
				Color = color;
			}
		}
		#endregion

		//--------------------------------------------------------------------------
		#region Rectangle2DComparer
		internal class Rectangle2DComparer
			: IComparer
		{
			/// <summary>
			/// Sorts null after any rectangle, and throws unless both arguments are
			/// HighlightRectangle. A rectangle wholly above the other sorts first, then one wholly
			/// to its left. Example: (0,0,10,10) against (0,20,10,10) gives -1, because the first
			/// one's bottom 10 is at or above the second one's top 20.
			/// </summary>
			public int Compare(object x, object y)
			{
				if (x == null && y != null)
				{
					return 1;
				}
				else if (x != null && y == null)
				{
					return -1;
				}
				else if (x == null && y == null)
				{
					return 0;
				}
				else
				{
					if (x.GetType() != y.GetType())
					{
						throw new ArgumentException("x is not the same type as y.");
					}
					if (!(x is HighlightRectangle) || !(y is HighlightRectangle))
					{
						throw new ArgumentException("Rectangle2DComparer is only valid on HighlightRectangle objects.");
					}

					Rectangle rx = ((HighlightRectangle)x).Rectangle;
					Rectangle ry = ((HighlightRectangle)y).Rectangle;

					if (rx.Equals(ry))
					{
						return 0;
					}
					else if (rx.Bottom <= ry.Top)
					{
						return -1;
					}
					else if (ry.Bottom <= rx.Top)
					{
						return 1;
					}
					else if (rx.Right <= ry.Left)
					{
						return -1;
					}
					else if (ry.Right <= rx.Left)
					{
						return 1;
					}
					else if (rx.Top < ry.Top)
					{
						return -1;
					}
					else if (ry.Top < rx.Top)
					{
						return 1;
					}
					else if (rx.Left < ry.Left)
					{
						return -1;
					}
					else if (ry.Left < rx.Left)
					{
						return 1;
					}

					return 0;
				}
			}
		}
		#endregion

		//--------------------------------------------------------------------------
		#region Scale2d
		private struct Scale2d
		{
			/// <summary>
			/// Horizontal and vertical scale factors, kept apart so GetPointCursor can map a point
			/// in each direction.
			/// </summary>
			public float X;
			public float Y;
			public Scale2d(float x, float y)
			{
				this.X = x;
				this.Y = y;
			}
		}
		#endregion
		//--------------------------------------------------------------------------
		#region Internal Types

		/// <summary>Edges of a rectangle that snap: Horizontal is the left and right edges, Vertical the top and bottom.</summary>
		[Flags]
		internal enum SnapLocations
		{
			None = 0,
			Left = 1,
			Right = 2,
			Top = 4,
			Bottom = 8,
			Horizontal = Left | Right,
			Vertical = Top | Bottom,
			All = Horizontal | Vertical
		}

		/// <summary>What an axis snapped to: nothing, the default grid, another element or a ruled line.</summary>
		internal enum SnapType
		{
			None,
			Default,
			Element,
			Line
		}

		internal class SnapInfo
		{
			/// <summary>
			/// Filled in by Snap; here only SourceRectangle is read, and its Bottom becomes the
			/// snapped y of an insert-space drag.
			/// </summary>
			public Rectangle SourceRectangle = Rectangle.Empty;
			public SnapType VerticalType = SnapType.None;
			public SnapType HorizontalType = SnapType.None;
			public SnapLocations TargetLocations = SnapLocations.None;
			public SnapLocations SourceLocations = SnapLocations.None;
			public Rectangle TargetVerticalRectangle = Rectangle.Empty;
			public Rectangle TargetHorizontalRectangle = Rectangle.Empty;
			public Element TargetVerticalElement = null;
			public Element TargetHorizontalElement = null;
		}
		#endregion

		/// <summary>
		/// In active content mode the browser fills the client area and takes input. Otherwise it
		/// is placed at the bottom-right corner of the client area, sized from the web parts, and
		/// the page is drawn itself using the loaded document. A browser built for the other mode
		/// is disposed and rebuilt. When there is no URL, it moves out of view and goes to
		/// about:blank.
		/// </summary>
		private void ShowWebParts()
		{
			if (fWebUrl != null)
			{
				if (this.Page.ActiveContentMode)
				{
					// A browser created for the background mode lacks the on-top flags and size,
					// so it is replaced instead of reused.
					if (!fWebBrowserOnTop && fWebBrowser != null)
					{
						Controls.Remove(fWebBrowser);
						fWebBrowser.Dispose();
						fWebBrowser = null;
					}
					if (fWebBrowser == null)
					{
						try
						{
							fWebBrowser = new Garviria.Win32.WebBrowser();
							fWebBrowser.NavigateComplete += new Garviria.Win32.NavigateCompleteEventHandler(WebBrowser_NavigateComplete);
							fWebBrowser.DocumentComplete += new Garviria.Win32.DocumentCompleteEventHandler(WebBrowser_DocumentComplete);
							fWebBrowser.NewWindow += new Garviria.Win32.NewWindowEventHandler(WebBrowser_NewWindow);
							fWebBrowser.NavigateError += new Garviria.Win32.NavigateErrorEventHandler(WebBrowser_NavigateError);
							fWebBrowser.BeforeNavigate += new Garviria.Win32.BeforeNavigateEventHandler(WebBrowser_BeforeNavigate);
							fWebBrowser.ShowContextMenu += new Garviria.Win32.ShowContextMenuEventHandler(WebBrowser_ShowContextMenu);

							fWebBrowser.HostFlags = Garviria.Win32.HostFlags.DLG_MODELESS | Garviria.Win32.HostFlags.NO3DBORDER | Garviria.Win32.HostFlags.NO3DOUTERBORDER;

							fWebBrowser.Location = new Point(0, 0);
							fWebBrowser.Size = ClientSize;
							fWebBrowser.DownloadControl = Garviria.Win32.DownloadControl.ALLOW_ACTIVEX | Garviria.Win32.DownloadControl.ALLOW_RESIZE | Garviria.Win32.DownloadControl.DOWNLOAD_IMAGES | Garviria.Win32.DownloadControl.DOWNLOAD_VIDEOS;
							fWebBrowser.BackColor = BackColor;
							fWebBrowser.ForeColor = ForeColor;

							Controls.Add(fWebBrowser);

							fWebBrowserOnTop = true;
							// Reset because the on-top browser owns its own document;
							// This_NavigateComplete only stores a document when the browser is not
							// on top.
							fDocument2 = null;
							fTxtRange = null;
							UpdateScrollSize();
							if (ContainsFocus)
							{
								fWebBrowser.Focus();
							}
						}
						catch (Exception)
						{
						}
					}
				}
				else
				{
					// Replace an on-top browser, since the background one needs the border and
					// silent download flags set below.
					if (fWebBrowserOnTop && fWebBrowser != null)
					{
						Controls.Remove(fWebBrowser);
						fWebBrowser.Dispose();
						fWebBrowser = null;
					}
					if (fWebBrowser == null)
					{
						try
						{
							fWebBrowser = new Garviria.Win32.WebBrowser();
							fWebBrowser.NavigateComplete += new Garviria.Win32.NavigateCompleteEventHandler(WebBrowser_NavigateComplete);
							fWebBrowser.DocumentComplete += new Garviria.Win32.DocumentCompleteEventHandler(WebBrowser_DocumentComplete);
							fWebBrowser.NewWindow += new Garviria.Win32.NewWindowEventHandler(WebBrowser_NewWindow);
							fWebBrowser.NavigateError += new Garviria.Win32.NavigateErrorEventHandler(WebBrowser_NavigateError);
							fWebBrowser.BeforeNavigate += new Garviria.Win32.BeforeNavigateEventHandler(WebBrowser_BeforeNavigate);
							fWebBrowser.ShowContextMenu += new Garviria.Win32.ShowContextMenuEventHandler(WebBrowser_ShowContextMenu);

							// We need to pass BORDER on the PocketPC, and NO3DBORDER/NO3DOUTERBORDER
							// on the desktop.  One of those will obviously not be supported.  We need
							// a border to visually display when the WebBrowser has control of the mouse.
							// There is no other visual indication when on the PocketPC.
							fWebBrowser.HostFlags = Garviria.Win32.HostFlags.DLG_MODELESS | Garviria.Win32.HostFlags.BORDER | Garviria.Win32.HostFlags.NO3DBORDER | Garviria.Win32.HostFlags.NO3DOUTERBORDER;

							// Placing it at the client size moves it past the visible area, so it
							// loads and lays out without covering the drawing surface.
							fWebBrowser.Location = new Point(ClientSize.Width, ClientSize.Height);
							fWebBrowser.DownloadControl = Garviria.Win32.DownloadControl.SILENT | Garviria.Win32.DownloadControl.DOWNLOAD_IMAGES;
							fWebBrowser.BackColor = BackColor;
							fWebBrowser.ForeColor = ForeColor;

							Controls.Add(fWebBrowser);

							fWebBrowserOnTop = false;
							fDocument2 = null;
							fTxtRange = null;
							UpdateScrollSize();
						}
						catch (Exception)
						{
							if (fWebBrowser == null)
							{
								return;
							}
						}
					}

					Graphics g = this.CreateGraphics();
					// fWebParts sizes are in ink units of 2540 per inch, so multiplying by DPI and
					// dividing by 2540 gives pixels; at 96 DPI a width of 25400 becomes 960
					// pixels.
					Size size = new Size(fWebParts.Width * (int)g.DpiX / HIMETRIC_PER_INCH, fWebParts.Height * (int)g.DpiY / HIMETRIC_PER_INCH);
					fWebBrowser.Size = size;
					g.Dispose();
				}
				// The counters are reset before the timer starts, so WebTimer_Tick waits for
				// HttpHandler to report the new page's requests.
				lock (this)
				{
					fPendingRequests = 0;
					fTicks = DateTime.Now.Ticks;
				}
				fWebBrowser.Navigate(fWebUrl);
				fWebTimer.Start();
			}
			else
			{
				if (fWebBrowser != null)
				{
					if (fWebBrowserOnTop)
					{
						fWebBrowserOnTop = false;
						fDocument2 = null;
						fTxtRange = null;
						fWebBrowser.Location = new Point(ClientSize.Width, ClientSize.Height);
						UpdateScrollSize();
						if (ContainsFocus)
						{
							// Focus returns to the surface because the browser that held it is
							// moved out of view.
							this.Focus();	// "this." required for picture control
						}
					}
					fWebBrowser.Navigate("about:blank");
				}
			}
		}

		private void WebBrowser_NavigateError(object sender, Garviria.Win32.NavigateErrorEventArgs e)
		{
			// Every navigation error is marked cancelled.
			e.Cancel = true;
		}

		//--------------------------------------------------------------------------
		#region Methods

		//--------------------------------------------------------------------------
		/// <summary>
		/// Method that provides the timer derived class a timer tick
		/// for the overlay.  This method should be overridden by the
		/// derived class.
		/// </summary>
		/// <param name="x">The x property of the Cursor location on the
		/// overlay control in pixel coordinates.</param>
		/// <param name="y">The y property of the Cursor location on the
		/// overlay control in pixel coordinates.</param>
		protected override void OnMouseTimer(int x, int y)
		{
			// Only a changed pointer position is processed, so an idle pointer costs nothing; the
			// autoscroll check below still runs on every tick.
			if (fLastMousePoint.X != x || fLastMousePoint.Y != y)
			{
				fLastMousePoint = new Point(x, y);

				// From here on every comparison and stored position uses ink space, not pixels.
				Point location = Overlay.PixelToInkSpace(new Point(x, y));
				if (!Overlay.IsStylusDown)
				{
					if (Overlay.CurrentMode is InsertSpaceMode)
					{
						InsertSpaceMode m = Overlay.CurrentMode as InsertSpaceMode;
						Graphics g = CreateGraphics();
						// Before the drag, StartY follows the pointer; the 3-pixel bands around
						// the new and the previous line are repainted so the old guide line is
						// erased.
						int startyy = location.Y;

						Rectangle r = new Rectangle(0, Overlay.InkSpaceToPixelY(startyy) - 1, ClientRectangle.Width, 3);
						if (m.StartY != -1)
						{
							r = Rectangle.Union(r, new Rectangle(0, Overlay.InkSpaceToPixelY(m.StartY) - 1, ClientRectangle.Width, 3));
						}
						Invalidate(r);

						m.StartY = startyy;
						g.Dispose();
					}
					else if (Overlay.CurrentMode is InsertShapeMode)
					{
						InsertShapeMode m = Overlay.CurrentMode as InsertShapeMode;
						Rectangle r = m.ShapeElement.BoundingBox;
						// The shape preview follows the pointer at a default size; invalidating
						// the union of the old and new bounds erases the previous outline.
						m.Start = location;
						location.Offset(SHAPE_DEFAULT_SIZE, SHAPE_DEFAULT_SIZE);
						m.End = location;
						r = Rectangle.Union(r, m.ShapeElement.BoundingBox);
						Invalidate(this.Page, r);
					}
					else if ((Overlay.CurrentMode is MouseMode && Overlay.StylusMode == Overlay.CurrentMode) || (Overlay.CurrentMode is LassoMode))
					{
						bool hotSpot = false;
						ArrayList bubbles = new ArrayList();
						// fHotSpot is cleared for each tick and set by the first flag or hyperlink
						// found; elements are scanned from topmost to bottom, so the topmost match
						// wins.
						fHotSpot = false;
						for (int ii = Page.DrawElements.Count - 1; ii >= 0; ii--)
						{
							DrawElement element = Page.DrawElements[ii] as DrawElement;
							Point bubblePoint = Point.Empty;
							TextElement te = element as TextElement;
							// A text element is tested once per paragraph; any other element
							// counts as a single paragraph, index 0.
							for (int paragraph = 0; paragraph < (te != null ? te.Paragraphs : 1); paragraph++)
							{
								Rectangle r = Rectangle.Empty;
								if (te != null)
								{
									r = te.GetParagraphBoundingBoxWithAdornments(paragraph);
								}
								else
								{
									r = element.BoundingBoxWithAdornments;
								}
								// The hit area is widened to the left by 317 units so the pointer
								// still counts while it is in the margin where the bubble sits.
								r.X -= 317;
								r.Width += 317;
								if (r.Contains(location))
								{
									if (!fHotSpot)
									{
										Rectangle[] rectangles = null;
										if (te != null)
										{
											rectangles = te.GetParagraphFlagBoundingBoxes(paragraph);
										}
										else
										{
											rectangles = element.GetFlagBoundingBoxes();
										}
										foreach (Rectangle rectangle in rectangles)
										{
											if (rectangle.Contains(location))
											{
												fHotSpot = true;
												fHyperlinkHotSpot = false;
												hotSpot = true;
												break;
											}
										}
									}

									if (!fHotSpot)
									{
										string link = GetHyperlink(element, location);
										if (link.Length > 0)
										{
											fHotSpot = true;
											fHyperlinkHotSpot = true;
											hotSpot = true;
										}
									}

									Rectangle box;
									if (te != null)
									{
										box = te.GetParagraphBoundingBoxWithAdornments(paragraph);
										// For text, the bubble is aligned with the first line's
										// baseline, found from the line's top plus its ascent.
										int line = te.GetCursorLine(te.GetStartOfParagraphCursor(paragraph)).Index;
										int baseLine = te.GetLineBoundingBox(line).Y + te.GetLineAscent(line);
										bubblePoint.Y = baseLine - 158;
									}
									else
									{
										box = element.BoundingBoxWithAdornments;
										bubblePoint.Y = element.BoundingBox.Y + 158;
									}
									bubblePoint.X = box.X - 158;
									// The marker is a 317-unit square centred on bubblePoint,
									// which lies 158 units left of the paragraph's box.
									Rectangle bubbleR = new Rectangle(bubblePoint.X - 158, bubblePoint.Y - 158, 317, 317);

									r = bubbleR;
									// The reactive area runs from the marker to the element's
									// right edge and covers the paragraph's height, never less
									// than the marker itself, so hovering anywhere on the
									// paragraph keeps its bubble.
									r.Width = Math.Max(317, element.BoundingBox.Right - bubbleR.X);
									r.Height = Math.Max(317, box.Height);

									if (r.Contains(location))
									{
										BubbleInfo bubbleInfo = new BubbleInfo();
										bubbleInfo.Element = element;
										bubbleInfo.TextParagraph = paragraph;
										bubbleInfo.BubbleRectangle = bubbleR;
										bubbleInfo.WholeBox = false;
										// Inserting at the front while scanning topmost first
										// leaves the list in the order of Page.DrawElements.
										bubbles.Insert(0, bubbleInfo);
									}
								}
							}
							if (te != null && te.HitTest(location))
							{
								Rectangle r = element.BoundingBox;
								r.Height = 317;
								BubbleInfo bubbleInfo = new BubbleInfo();
								bubbleInfo.Element = element;
								bubbleInfo.TextParagraph = -1;
								bubbleInfo.BubbleRectangle = r;
								bubbleInfo.WholeBox = true;
								int columns = te.Columns;
								int x2 = 0;
								// Column breaks are cumulative widths: columns 1000, 1500 and 2000
								// wide give breaks at 1000 and 2500; the last column adds no
								// break.
								for (int col = 0; col < columns - 1; col++)
								{
									int width = te.GetColumnWidth(col);
									bubbleInfo.ColumnBreaks.Add(width + x2);
									x2 += width;
								}
								bubbles.Insert(0, bubbleInfo);
								hotSpot = true;
							}
						}
						// Both the previous and the new bubbles are invalidated, so stale markers
						// are erased and new ones painted in one repaint.
						foreach (BubbleInfo bubbleInfo in fBubbles)
						{
							if (bubbleInfo.WholeBox)
							{
								Overlay.Invalidate(bubbleInfo.Element.BoundingBox);
							}
							Overlay.Invalidate(bubbleInfo.BubbleRectangle);
						}
						foreach (BubbleInfo bubbleInfo in bubbles)
						{
							if (bubbleInfo.WholeBox)
							{
								Overlay.Invalidate(bubbleInfo.Element.BoundingBox);
							}
							Overlay.Invalidate(bubbleInfo.BubbleRectangle);
						}
						fBubbles = bubbles;

						fWebLink = null;
						// The web link is looked up only when no ink flag, hyperlink or text
						// element claimed the pointer. The point is turned into pixels and shifted
						// by the body offset, and the chain of ancestors is walked up to the
						// nearest anchor or image-map area.
						if (fDocument2 != null && fDocument2.body != null && !hotSpot)
						{
							Graphics g = this.CreateGraphics();
							mshtml.IHTMLElement ele = fDocument2.body;
							Point pt = new Point(
								(int)(location.X * g.DpiX / HIMETRIC_PER_INCH) + ele.offsetLeft,
								(int)(location.Y * g.DpiY / HIMETRIC_PER_INCH) + ele.offsetTop);
							g.Dispose();
							ele = fDocument2.elementFromPoint(pt.X, pt.Y);
							while (ele != null)
							{
								if (ele is mshtml.IHTMLAnchorElement)
								{
									mshtml.IHTMLAnchorElement anchor = ele as mshtml.IHTMLAnchorElement;
									fWebLink = anchor.href;
									break;
								}
								else if (ele is mshtml.IHTMLAreaElement)
								{
									mshtml.IHTMLAreaElement area = ele as mshtml.IHTMLAreaElement;
									fWebLink = area.href;
									break;
								}
								ele = ele.parentElement;
							}
						}
					}
					else
					{
						// Other modes show no hover markers.
						ClearBubbles();
					}
				}
				else
				{
					if (Overlay.CurrentMode is InsertSpaceMode)
					{
						InsertSpaceMode m = Overlay.CurrentMode as InsertSpaceMode;
						Graphics g = CreateGraphics();
						int endy = location.Y;
						// Snap to nearby bottom of ink.
						if (SnapToLine && (Control.ModifierKeys & Keys.Shift) == 0)
						{
							Rectangle src = Rectangle.FromLTRB(0, endy, Overlay.PixelToInkSpaceX(ClientRectangle.Right), endy);
							SnapInfo info = Snap(this.Selection, src, SnapLocations.Vertical, SnapLocations.Vertical);
							// The snapped edge is moved by the mode's OffsetY, so the line keeps
							// the distance between where the drag grabbed it and the line itself.
							endy = info.SourceRectangle.Bottom + m.OffsetY;
						}
						// Three bands are repainted: the start line, the previous end line and the
						// new end line.
						Rectangle r = new Rectangle(0, Overlay.InkSpaceToPixelY(m.StartY) - 1, ClientRectangle.Width, 3);
						if (m.EndY != -1)
						{
							r = Rectangle.Union(r, new Rectangle(0, Overlay.InkSpaceToPixelY(m.EndY) - 1, ClientRectangle.Width, 3));
						}
						r = Rectangle.Union(r, new Rectangle(0, Overlay.InkSpaceToPixelY(endy) - 1, ClientRectangle.Width, 3));
						Invalidate(r);

						m.EndY = endy;
						g.Dispose();
					}
					else if (Overlay.CurrentMode is ColumnSizeMode)
					{
						ColumnSizeMode m = Overlay.CurrentMode as ColumnSizeMode;
						// The guide is redrawn only when the pointer moves by a whole pixel; moves
						// smaller than a pixel are left alone.
						if (InkSpaceToPixelX(m.TrackingXPosition) != InkSpaceToPixelX(location.X))
						{
							Graphics g = CreateGraphics();
							IntPtr hdc = g.GetHdc();
							Rectangle r = m.ColumnRectangle;
							Rectangle r2 = InkSpaceToPixel(r);
							Win32.RECT rect = new Win32.RECT();
							rect.left = r2.Left;
							rect.top = r2.Top;
							rect.right = r2.Right;
							rect.bottom = r2.Bottom;
							// DrawFocusRect draws by XOR, so drawing it at the old place erases
							// the old guide before it is drawn at the new place; the two calls
							// must stay paired.
							Win32.DrawFocusRect(hdc, ref rect);
							// The column guide moves by the horizontal distance since the last
							// tick; its width and vertical extent stay the same.
							r.X += location.X - m.TrackingXPosition;
							m.ColumnRectangle = r;
							m.TrackingXPosition = location.X;
							r2 = InkSpaceToPixel(r);
							rect.left = r2.Left;
							rect.top = r2.Top;
							rect.right = r2.Right;
							rect.bottom = r2.Bottom;
							Win32.DrawFocusRect(hdc, ref rect);
							g.ReleaseHdc(hdc);
							g.Dispose();
						}
					}
					else if (Overlay.CurrentMode is InsertShapeMode)
					{
						InsertShapeMode m = Overlay.CurrentMode as InsertShapeMode;
						Rectangle r = m.ShapeElement.BoundingBox;
						m.End = location;
						r = Rectangle.Union(r, m.ShapeElement.BoundingBox);
						Invalidate(this.Page, r);
					}
					else if (Overlay.CurrentMode is SelectionMode)
					{
						SelectionMode m = Overlay.CurrentMode as SelectionMode;

						if (m.CursorElement != null)
						{
							DrawElement element = this.Page.DrawElementHitTest(location);
							// While the pointer stays inside the text element where the drag
							// began, the selection is text, running from the start cursor to the
							// cursor under the pointer.
							if (element is TextElement && element == m.CursorElement)
							{
								if (m.State == SelectionModeState.Element)
								{
									StopDrawingTrackingRectangle();
									TrackingRectangle = Rectangle.Empty;
									m.State = SelectionModeState.Text;
								}
								Scale2d scale = GetScale();
								int cursor = m.CursorElement.GetPointCursor(location, scale.X, scale.Y);
								if (cursor != m.Cursor)
								{
									SetSelection(ElementSelection.CreateSelection(this.Page, m.CursorElement, m.Cursor, cursor), true, true);
								}
								else
								{
									// When both cursors are the same, the selection collapses to a
									// caret.
									SetSelection(ScribbleSelection.CreateSelection(this.Page, m.CursorElement, m.Cursor), true, true);
								}
							}
							else
							{
								if (m.State == SelectionModeState.Text)
								{
									m.State = SelectionModeState.Element;
									// On leaving the element, the anchor goes to the opposite
									// corner, so the rectangle to the pointer covers the whole
									// element. Example: leaving above or left of it puts the
									// anchor at its bottom-right corner.
									if (location.X < m.CursorElement.BoundingBox.X || location.Y < m.CursorElement.BoundingBox.Y)
									{
										m.Anchor = new Point(m.CursorElement.BoundingBox.Right, m.CursorElement.BoundingBox.Bottom);
									}
									else
									{
										m.Anchor = new Point(m.CursorElement.BoundingBox.X, m.CursorElement.BoundingBox.Y);
									}
									SetSelection(ElementSelection.CreateSelection(this.Page, location, null, new DrawElement[] {m.CursorElement}), true, true);
								}
							}
						}
						if (m.State == SelectionModeState.Element)
						{
							// A drag over loaded web content becomes an HTML text selection; if
							// the range between anchor and pointer is empty, or the browser calls
							// fail, it falls back to a plain point selection.
							if (m.CursorElement == null && fDocument2 != null && fDocument2.body != null)
							{
								Graphics g = this.CreateGraphics();
								try
								{
									mshtml.IHTMLTxtRange r1 = fDocument2.selection.createRange() as mshtml.IHTMLTxtRange;
									mshtml.IHTMLElement ele = fDocument2.body;
									Point pt1 = new Point((int)(m.Anchor.X * g.DpiX / HIMETRIC_PER_INCH) + ele.offsetLeft, (int)(m.Anchor.Y * g.DpiY / HIMETRIC_PER_INCH) + ele.offsetTop);
									Point pt2 = new Point((int)(location.X * g.DpiX / HIMETRIC_PER_INCH) + ele.offsetLeft, (int)(location.Y * g.DpiY / HIMETRIC_PER_INCH) + ele.offsetTop);
									r1.moveToPoint(pt1.X, pt1.Y);
									mshtml.IHTMLTxtRange r2 = fDocument2.selection.createRange() as mshtml.IHTMLTxtRange;
									r2.moveToPoint(pt2.X, pt2.Y);
									r1.setEndPoint("EndToEnd", r2);
									if (r1.compareEndPoints("StartToEnd", r1) != 0)
									{
										SetSelection(HtmlSelection.CreateSelection(this.Page, m.Anchor, location, null), true, true);
									}
									else
									{
										SetSelection(ScribbleSelection.CreateSelection(this.Page, location), true, true);
									}
									
								}
								catch (Exception ex)
								{
									Debug.WriteLine(ex.Message);
									SetSelection(ScribbleSelection.CreateSelection(this.Page, location), true, true);
								}
								finally
								{
									g.Dispose();
								}
							}
							else if (m.CursorElement == null && this.Page.IBinder != null)
							{
								TrackingRectangle = new Rectangle(Math.Min(m.Anchor.X, location.X), Math.Min(m.Anchor.Y, location.Y), Math.Abs(m.Anchor.X - location.X), Math.Abs(m.Anchor.Y - location.Y));

								BinderSelectionInfo info = this.Page.IBinder.GetSelectionInfo(m.Anchor, location);
								if (info.Rectangles.Length > 0)
								{
									SetSelection(BinderSelection.CreateSelection(this.Page, m.Anchor, location, info), true, true);
								}
								else
								{
									SetSelection(ScribbleSelection.CreateSelection(this.Page, location), true, true);
								}

								if (!IsDrawingTrackingRectangle)
								{
									StartDrawingTrackingRectangle();
								}
							}
							else
							{
								TrackingRectangle = new Rectangle(Math.Min(m.Anchor.X, location.X), Math.Min(m.Anchor.Y, location.Y), Math.Abs(m.Anchor.X - location.X), Math.Abs(m.Anchor.Y - location.Y));
								// A zero-width or zero-height drag selects nothing, so a simple
								// click does not clear what was picked.
								if (!TrackingRectangle.IsEmpty && TrackingRectangle.Width > 0 && TrackingRectangle.Height > 0)
								{
									// Takes strokes and elements with at least 80 percent of their
									// extent inside the rectangle.
									Strokes strokes = this.Ink.HitTest(TrackingRectangle, 80.0f);
									DrawElement[] operands = this.Page.DrawElementsInRectangle(TrackingRectangle, 80.0f);
									Strokes groupStrokes = this.Ink.CreateStrokes();
									foreach (DrawElement element in this.Page.DrawElements)
									{
										if (element is GroupElement)
										{
											groupStrokes.Add(((GroupElement)element).GetStrokes(true));
										}
									}
									// Strokes owned by groups are removed, so grouped ink is
									// selected only through its GroupElement.
									strokes.Remove(groupStrokes);
									SetSelection(ElementSelection.CreateSelection(this.Page, location, strokes, operands), true, true);

									if (!IsDrawingTrackingRectangle)
									{
										StartDrawingTrackingRectangle();
									}
								}
							}
						}
					}
				}
			}

			// While dragging a selection or an insert-space line, the view scrolls once the
			// pointer nears or leaves the visible area.
			if (Overlay.IsStylusDown && ((Overlay.CurrentMode is SelectionMode) || (Overlay.CurrentMode is InsertSpaceMode)))
			{
				EnsurePointVisible(x, y);
			}

			base.OnMouseTimer (x, y);
		}

		private void DragTimer_Tick(object sender, EventArgs e)
		{
			// The timer can still fire once after the control has been disposed.
			if (this.IsDisposed)
			{
				return;
			}

			if (fDragTimer.Enabled)
			{
				// Stopping before the scroll and starting after it means the next interval is
				// counted from the end of this scroll.
				fDragTimer.Stop();
				// fDragPoint is in screen coordinates and is turned into client pixels for
				// EnsurePointVisible.
				Point point = PointToClient(fDragPoint);
				EnsurePointVisible(point.X, point.Y);
				fDragTimer.Start();
			}
		}

		private void WebTimer_Tick(object sender, EventArgs e)
		{
			lock (this)
			{
				// The lock matches HttpHandler, which updates the count and timestamp on another
				// thread. Ten million ticks make one second.
				if (fPendingRequests > 0 || DateTime.Now.Ticks - fTicks <= 10000000L)
				{
					// Keep checking the web timer if there are still pending requests or
					// the last request was less than a second ago.
					return;
				}
			}
			fWebTimer.Stop();
			// Only the background browser needs a repaint; an on-top browser paints itself.
			if (!fWebBrowserOnTop)
			{
				Invalidate();
			}
		}

		private void EnsurePointVisible(int x, int y)
		{
			Point location = Overlay.PixelToInkSpace(new Point(x, y));
			// Listeners are told before and after each check, whether or not a scroll happens.
			OnVisibilityEnsuring(new RectangleEventArgs(new Rectangle(location, Size.Empty)));

			int vscrollPos;
			// A point above the view scrolls up by one small step, but never above 0; one below
			// the visible height scrolls down by one step, but never past the maximum less a page.
			// Example: position 1000, step 500, point at 800 gives 500; from 200 it gives 0.
			if (location.Y < fVScrollPos)
			{
				vscrollPos = Math.Max(fVScrollPos - fSmallChange.Height, 0);
			}
			else if (location.Y > fVScrollPos + fLargeChange.Height)
			{
				vscrollPos = Math.Max(Math.Min(fVScrollPos + fSmallChange.Height, fScrollMax.Height - fLargeChange.Height), 0);
			}
			else
			{
				vscrollPos = fVScrollPos;
			}
			int hscrollPos = fHScrollPos;
			// Insert-space drags are vertical only, so horizontal scrolling is left out.
			if (!(Overlay.CurrentMode is InsertSpaceMode))
			{
				if (location.X < fHScrollPos)
				{
					hscrollPos = Math.Max(fHScrollPos - fSmallChange.Width, 0);
				}
				else if (location.X > fHScrollPos + fLargeChange.Width)
				{
					hscrollPos = Math.Max(Math.Min(fHScrollPos + fSmallChange.Width, fScrollMax.Width - fLargeChange.Width), 0);
				}
			}

			if (fVScrollPos != vscrollPos || fHScrollPos != hscrollPos)
			{
				// Moving the remembered pointer by the scroll distance makes it differ from the
				// real pointer, so the next timer tick reprocesses the drag at the new scroll.
				fLastMousePoint.Offset(hscrollPos - fHScrollPos, vscrollPos - fVScrollPos);

				fVScrollPos = vscrollPos;
				fHScrollPos = hscrollPos;
				Matrix t = Overlay.ViewTransform;
				// The existing translation is removed first and the scroll offsets are then
				// prepended, so the view's offset always equals the current scroll positions and
				// never builds up.
				t.Translate(0, -t.OffsetY, MatrixOrder.Append);
				t.Translate(-t.OffsetX, 0, MatrixOrder.Append);
				t.Translate(0, -fVScrollPos, MatrixOrder.Prepend);
				t.Translate(-fHScrollPos, 0, MatrixOrder.Prepend);
				Overlay.ViewTransform = t;
				UpdateScrollSize();
				Invalidate();
			}
			OnVisibilityEnsured(new RectangleEventArgs(new Rectangle(location, Size.Empty)));
		}

		private void WebBrowser_BeforeNavigate(object sender, Garviria.Win32.BeforeNavigateEventArgs e)
		{
			// about:blank always loads, since ShowWebParts uses it to clear the browser.
			if (String.Compare(e.Url, "about:blank", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
			{
				// allow about:blank to navigate
			}
			else if (String.Compare(e.Url, 0, fBaseUrl, 0, fBaseUrl.Length) == 0)
			{
				// allow all navigation within the base url.
			}
			else 
			{
				// Any other URL is blocked. It is opened outside only when the web timer is not
				// running, so requests made while a page is still loading are dropped without
				// opening anything.
				if (!fWebTimer.Enabled)
				{
					LaunchHyperlink(e.Url);
				}
				// Do not navigate.
				e.Cancel = true;
			}
		}

		private void WebBrowser_NavigateComplete(object sender, Garviria.Win32.NavigateCompleteEventArgs e)
		{
			if (IsHandleCreated)
			{
				// The browser event is handed to the delegate in fNavigateComplete on the UI
				// thread; BeginInvoke needs the window handle, so the event is skipped when there
				// is none.
				BeginInvoke(fNavigateComplete, new object[]{sender, e});
			}
		}

		private void WebBrowser_ShowContextMenu(object sender, Garviria.Win32.ShowContextMenuEventArgs e)
		{
		}

		private void HttpHandler(Garviria.OnCourse.Web.LocalHttpRequest request, Garviria.OnCourse.Web.LocalHttpResponse response)
		{
			try
			{
				lock (this)
				{
					// Counted under the same lock that WebTimer_Tick uses; the finally block below
					// always undoes it and stamps the time, so the count goes back to zero even
					// when writing fails.
					fPendingRequests++;
				}
				// Copied to a local so the loop keeps working on the same collection even if the
				// field is replaced meanwhile.
				WebParts webParts = fWebParts;
				if (webParts != null)
				{
					// Leading and trailing slashes are removed, and parts are matched ignoring
					// case; "/Images/a.png" finds a part located at "images/a.png".
					string localPath = request.LocalPath.Trim(new char[] {'/'});

					foreach (WebPart webPart in webParts)
					{
						if (String.Compare(webPart.Location, localPath, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
						{
							byte[] data = null;
							if (webPart.ContentTransferEncoding != null
								&& String.Compare(webPart.ContentTransferEncoding, "base64", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
							{
								data = Convert.FromBase64String(webPart.Data);
							}
							else if (webPart.ContentTransferEncoding != null
								&& String.Compare(webPart.ContentTransferEncoding, "utf-8", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
							{
								data = System.Text.Encoding.UTF8.GetBytes(webPart.Data);
								// UTF-8 text gets a three-byte byte order mark in front unless it
								// already starts with one, so the browser decodes it as UTF-8.
								if (data.Length < 3 || data[0] != 0xef || data[1] != 0xbb || data[2] != 0xbf)
								{
									byte[] data2 = new byte[data.Length + 3];
									data2[0] = 0xef;	// byte order mark
									data2[1] = 0xbb;	// byte order mark
									data2[2] = 0xbf;	// byte order mark
									data.CopyTo(data2, 3);
									data = data2;
								}
							}
							else
							{
								// With no recognised encoding, the text is sent as code page 1252
								// bytes.
								data = System.Text.Encoding.GetEncoding(1252).GetBytes(webPart.Data);
							}
							
							if (data != null)
							{
								response.ContentType = webPart.ContentType;
								response.AddHeader("Content-Length", data.Length.ToString(System.Globalization.CultureInfo.InvariantCulture));
								response.BinaryWrite(data, 0, data.Length);
								// The first matching part is served; anything not found falls
								// through to the 404 reply.
								return;
							}
						}
					}
				}
				response.StatusCode = System.Net.HttpStatusCode.NotFound;
				response.StatusDescription = "Not Found";
				response.Write("404 Not Found");
			}
			finally
			{
				lock (this)
				{
					fPendingRequests--;
					fTicks = DateTime.Now.Ticks;
				}
			}
		}
		#endregion

		//--------------------------------------------------------------------------
		#region Event Handlers

		//--------------------------------------------------------------------------
		private void This_NavigateComplete(object sender, Garviria.Win32.NavigateCompleteEventArgs e)
		{
			if (this.IsDisposed)
			{
				return;
			}
			// The document is stored only for the background browser, where hover links and HTML
			// selections hit-test against it; the on-top browser handles its own input.
			if (!fWebBrowserOnTop)
			{
				// The check on e.WebBrowser ignores a late event from a browser that has since
				// been replaced.
				if (fWebUrl != null && e.WebBrowser == fWebBrowser)
				{
					fDocument2 = fWebBrowser.Document as mshtml.IHTMLDocument2;
				}
			}
		}
		#endregion
	}
}
