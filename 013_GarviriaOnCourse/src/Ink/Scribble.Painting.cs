/*
 * Paints a notebook page in two passes and turns lasso strokes and the current selection into
 * selections, bounding boxes, strokes and clipboard data. PaintBackground draws the stationery,
 * then any binder content and the embedded HTML document; binder and standards-mode documents are
 * copied from cached GDI bitmaps. PaintForeground then draws the page elements, highlights, grab
 * bubbles, mode feedback and the bullet shown before typing begins. The selection overrides share
 * one rule: a PageSelection covers the whole page, and an ElementSelection covers only the entry
 * whose Page is this control's page. GetDataObject relies on the bounding-box helper called with
 * visible false, so it can measure a selection that is not on this page.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using mshtml;
using Microsoft.Ink;
using Garviria.Win32;

namespace Garviria.OnCourse.Ink
{
	public partial class Scribble : Doodle
	{
		protected override void PaintBackground(PaintEventArgs e)
		{
			base.PaintBackground(e);

			Size documentSize = Page.Size;

			// The title is drawn only on the first page (PageIndex 0), and only when
			// RenderStationeryTitle is set.
			StationeryRenderer renderer = new StationeryRenderer(Page.Stationery, Document.Date);
			renderer.RenderTitle = RenderStationeryTitle && PageIndex == 0;
			renderer.Draw(e.Graphics, e.ClipRectangle, documentSize);

			if (this.Page.IBinder != null)
			{
				Matrix transform = e.Graphics.Transform;
				int dpiX = (int) e.Graphics.DpiX;
				int dpiY = (int) e.Graphics.DpiY;

				// Elements[0] and Elements[3] are the transform's x and y scale, and multiplying
				// by HIMETRIC_PER_INCH / dpi turns them into a zoom factor. If M11 equals dpiX /
				// HIMETRIC_PER_INCH, scaleX is 1, which is actual size; halving M11 gives 0.5.
				float scaleX = transform.Elements[0] * HIMETRIC_PER_INCH / dpiX;
				float scaleY = transform.Elements[3] * HIMETRIC_PER_INCH / dpiY;

				// The cached bitmap is used only at zoom 1 or below, on blank stationery, and only
				// when no binder selection has its cursor on this page, because a selection has to
				// be drawn live with its anchor and cursor points.
				if (scaleX <= 1 && scaleY <= 1 && !(Selection is BinderSelection && ((BinderSelection) Selection).CursorPage == this.Page) &&
					Page.Stationery.IsBlank)
				{
					// The blit works in device pixels, so the world transform is cleared and its
					// translation is reapplied by hand as an offset.
					e.Graphics.Transform = new Matrix();
					Point translation = new Point((int) transform.Elements[4], (int) transform.Elements[5]);
					IntPtr hDestDC = e.Graphics.GetHdc();
					IntPtr hsrcDesc = Win32.CreateCompatibleDC(hDestDC);

					// The cache is rebuilt whenever the binder object or either zoom factor
					// changes, and the old GDI bitmap is deleted first.
					if (Page.IBinder != fCachedBinder || scaleX != fCachedBinderScaleX || scaleY != fCachedBinderScaleY)
					{
						if (fCachedBinderBitmap != IntPtr.Zero)
						{
							Win32.DeleteObject(fCachedBinderBitmap);
							fCachedBinderBitmap = IntPtr.Zero;
						}

						int width = Page.IBinder.Width;
						int height = Page.IBinder.Height;

						// The binder size in HIMETRIC units becomes device pixels at the current
						// zoom, so the cache holds exactly the pixels that will be blitted.
						width = (int) (width * scaleX * dpiX / HIMETRIC_PER_INCH);
						height = (int) (height * scaleY * dpiY / HIMETRIC_PER_INCH);

						fCachedBinderBitmap = Win32.CreateCompatibleBitmap(hDestDC, width, height);
						// SelectObject returns the object that was selected before, so storing the
						// result in the same field swaps the two. While the cached bitmap is
						// selected into the memory DC, the field holds the DC's original bitmap;
						// the matching call below swaps them back.
						fCachedBinderBitmap = Win32.SelectObject(hsrcDesc, fCachedBinderBitmap);

						using (Graphics g = Graphics.FromHdc(hsrcDesc))
						{
							g.ScaleTransform(scaleX * g.DpiX / HIMETRIC_PER_INCH, scaleY * g.DpiY / HIMETRIC_PER_INCH);
							// The fill uses the control's back colour unless the stationery
							// declares a solid background colour, so the cached image matches the
							// page behind it.
							Color backgroundColor = BackColor;

							if (this.Page.Stationery.BackgroundColorStyle == StationeryColorStyle.Solid)
							{
								backgroundColor = this.Page.Stationery.BackgroundColor;
							}

							g.FillRectangle(new SolidBrush(backgroundColor), 0, 0,
								Page.IBinder.Width, Page.IBinder.Height);
							// Empty anchor and cursor points draw the binder with no selection,
							// which is the only state the cache may hold.
							Page.IBinder.Draw(g, new Rectangle(new Point(0,
								0), new Size(Page.IBinder.Width, Page.IBinder.Height)), Point.Empty, Point.Empty);
						}

						fCachedBinderBitmap = Win32.SelectObject(hsrcDesc, fCachedBinderBitmap);
						fCachedBinder = Page.IBinder;
						fCachedBinderScaleX = scaleX;
						fCachedBinderScaleY = scaleY;
					}

					// The clip rectangle is in ink space and is scaled into cache pixels the same
					// way as the bitmap size. It is inflated by one pixel so that truncation at
					// the edges does not leave unpainted seams.
					Rectangle rect = Rectangle.FromLTRB((int) (e.ClipRectangle.X * scaleX * dpiX /
						HIMETRIC_PER_INCH), (int) (e.ClipRectangle.Y * scaleY * dpiY /
						HIMETRIC_PER_INCH), (int) (e.ClipRectangle.Right * scaleX * dpiX /
						HIMETRIC_PER_INCH), (int) (e.ClipRectangle.Bottom * scaleY * dpiY /
						HIMETRIC_PER_INCH));
					rect.Inflate(1, 1);

					// The cached bitmap is selected in only for the blit and swapped out again, so
					// the field always holds it between paints.
					fCachedBinderBitmap = Win32.SelectObject(hsrcDesc, fCachedBinderBitmap);
					Win32.BitBlt(hDestDC, rect.X + translation.X, rect.Y + translation.Y, rect.Width,
						rect.Height, hsrcDesc, rect.X, rect.Y, 0xCC0020);
					fCachedBinderBitmap = Win32.SelectObject(hsrcDesc, fCachedBinderBitmap);

					Win32.DeleteDC(hsrcDesc);
					e.Graphics.ReleaseHdc(hDestDC);
					e.Graphics.Transform = transform;
				}
				else
				{
					BinderSelection selection = Selection as BinderSelection;

					// When the binder selection's cursor lies on this page, the binder is drawn
					// with the selection's anchor and cursor points.
					if (selection != null && selection.CursorPage == this.Page)
					{
						Page.IBinder.Draw(e.Graphics, e.ClipRectangle, selection.AnchorPoint, selection.CursorPoint);
					}
					else
					{
						Page.IBinder.Draw(e.Graphics, e.ClipRectangle, Point.Empty, Point.Empty);
					}
				}
			}

			// Render document

			if (fDocument2 != null)
			{
				if (fDocument2.body != null)
				{
					Matrix transform = e.Graphics.Transform;
					e.Graphics.Transform = new Matrix();

					int dpiX = (int) e.Graphics.DpiX;
					int dpiY = (int) e.Graphics.DpiY;

					// The zoom factor is derived as in the binder branch; 1 means the HTML is
					// drawn at its own pixel size.
					float scaleX = transform.Elements[0] * HIMETRIC_PER_INCH / dpiX;
					float scaleY = transform.Elements[3] * HIMETRIC_PER_INCH / dpiY;

					Point translation = new Point((int) transform.Elements[4], (int) transform.Elements[5]);

					IntPtr hDestDC = e.Graphics.GetHdc();

					int maxWidthScreenPixels = Win32.GetDeviceCaps(hDestDC, Win32.HORZRES);
					int maxHeightScreenPixels = Win32.GetDeviceCaps(hDestDC, Win32.VERTRES);

					string compatMode = null;

					if (fDocument2 is IHTMLDocument5)
					{
						compatMode = ((IHTMLDocument5)fDocument2).compatMode;
					}

					// String.Compare treats null as less than any string, so a document without
					// IHTMLDocument5 takes one of the other branches.
					if (String.Compare(compatMode, "CSS1Compat") == 0)
					{
						// The document is in standards mode which means everything has been sized
						// with pixel size in mind. So, we just grab a copy of the document, cache
						// it, and blt it. It's more code that the other ways we have to render the
						// page to avoid small print problems, but it's way faster.

						IntPtr hsrcDesc = Win32.CreateCompatibleDC(hDestDC);

						// The standards-mode bitmap is created and rendered only once; later
						// paints reuse it, so this branch never picks up changes to the document.
						if (fCachedCompatBitmap == IntPtr.Zero)
						{
							int colorBits = Win32.GetDeviceCaps(hDestDC, Win32.BITSPIXEL);
							int width = fWebBrowser.Width;
							// The height is capped so the bitmap stays within a fixed byte budget.
							// Bytes per pixel are rounded up from the colour depth, so 32 bits
							// gives (32+7)/8 = 4, and the height becomes the budget / 4 / width
							// unless the browser is shorter.
							int height = Math.Min(26214400 /
								((colorBits + 7) / 8) / width, fWebBrowser.Height);
							fCachedCompatBitmap = Win32.CreateCompatibleBitmap(hDestDC, width, height);
							fCachedCompatBitmap = Win32.SelectObject(hsrcDesc, fCachedCompatBitmap);

							Rectangle drawRect = new Rectangle(0, 0, fWebBrowser.Width, fWebBrowser.Height);
							fWebBrowser.DrawDocument(hsrcDesc, drawRect);
						}
						else
						{
							fCachedCompatBitmap = Win32.SelectObject(hsrcDesc, fCachedCompatBitmap);
						}

						Point[] points = new Point[]
						{
							new Point(e.ClipRectangle.Left, e.ClipRectangle.Top),
							new Point(e.ClipRectangle.Right, e.ClipRectangle.Bottom)
						};

						// The clip corners go through the saved page transform to get the
						// destination rectangle in device pixels.
						transform.TransformPoints(points);

						Rectangle clipRect = Rectangle.FromLTRB(
							points[0].X,
							points[0].Y,
							points[1].X,
							points[1].Y);

						// Source coordinates undo the translation and the zoom. With translation.X
						// 10, clipRect.X 50 and scaleX 2, the copy starts at source x (50-10)/2 =
						// 20 and covers clipRect.Width/2 source pixels.
						Win32.StretchBlt(hDestDC, clipRect.X, clipRect.Y, clipRect.Width, clipRect.Height,
							hsrcDesc, (int) ((-translation.X + clipRect.X) / scaleX),
							(int) ((-translation.Y + clipRect.Y) / scaleY),
							(int) (clipRect.Width / scaleX),
							(int) (clipRect.Height / scaleY), 0xCC0020);

						fCachedCompatBitmap = Win32.SelectObject(hsrcDesc, fCachedCompatBitmap);
						Win32.DeleteDC(hsrcDesc);
					}
					else if (scaleX != 1 || scaleY != 1)
					{
						// The area to render is clamped to one screen's worth of pixels divided by
						// the zoom, and to the web parts' size converted from HIMETRIC to pixels
						// plus the translation.
						Size maxSizeMargin = new Size(
							Math.Min((int) (maxWidthScreenPixels / scaleX),
								fWebParts.Width * dpiX / HIMETRIC_PER_INCH + translation.X),
							Math.Min((int) (maxHeightScreenPixels / scaleY),
								fWebParts.Height * dpiY / HIMETRIC_PER_INCH + translation.Y));

						IntPtr hsrcDesc = Win32.CreateCompatibleDC(hDestDC);
						IntPtr hbitmap = Win32.CreateCompatibleBitmap(hDestDC,
							maxWidthScreenPixels, maxHeightScreenPixels);
						hbitmap = Win32.SelectObject(hsrcDesc, hbitmap);

						// The body is rendered in screen-sized tiles. For each tile, the viewport
						// origin is shifted by the tile's offset so the body's matching slice
						// lands at 0,0; the tile is then stretched into place. With a 1920-pixel
						// screen and a width of 3000, tiles start at 0 and 1920, and the second
						// one copies 1080 pixels.
						for (int top = 0; top < maxSizeMargin.Height; top += maxHeightScreenPixels)
						{
							for (int left = 0; left < maxSizeMargin.Width; left += maxWidthScreenPixels)
							{
								Win32.POINT lpPoint = new Win32.POINT();
								Win32.SetViewportOrgEx(hsrcDesc, translation.X - left,
									translation.Y - top, ref lpPoint);

								Garviria.Win32.IHTMLElementRender element = (fDocument2.body as Garviria.Win32.IHTMLElementRender);

								if (element != null)
								{
									element.DrawToDC(hsrcDesc);
								}

								// The viewport origin is put back after each DrawToDC so the next
								// tile starts from the same base.
								Win32.SetViewportOrgEx(hsrcDesc, lpPoint.x, lpPoint.y, ref lpPoint);

								int width = Math.Min(maxSizeMargin.Width - left, maxWidthScreenPixels);
								int height = Math.Min(maxSizeMargin.Height - top,
									maxHeightScreenPixels);

								Win32.StretchBlt(hDestDC, (int) (left * scaleX),
									(int) (top * scaleY), (int) (width * scaleX),
									(int) (height * scaleY), hsrcDesc, 0, 0, width, height, 0xCC0020);
							}
						}

						hbitmap = Win32.SelectObject(hsrcDesc, hbitmap);
						Win32.DeleteObject(hbitmap);
						Win32.DeleteDC(hsrcDesc);
					}
					else
					{
						// At zoom 1, the body draws straight into the target DC, with the page
						// translation applied through the viewport origin and undone afterwards.
						Win32.POINT lpPoint = new Win32.POINT();
						Win32.SetViewportOrgEx(hDestDC, translation.X, translation.Y, ref lpPoint);

						Garviria.Win32.IHTMLElementRender element = (fDocument2.body as Garviria.Win32.IHTMLElementRender);

						if (element != null)
						{
							element.DrawToDC(hDestDC);
						}

						Win32.SetViewportOrgEx(hDestDC, lpPoint.x, lpPoint.y, ref lpPoint);
					}

					e.Graphics.ReleaseHdc(hDestDC);
					// The transform cleared for device-pixel drawing is restored, so later
					// painting keeps the page's zoom and scroll.
					e.Graphics.Transform = transform;
				}
			}
		}

		protected override void PaintForeground(PaintEventArgs e)
		{
			// We use anti-alias here because it looks better when drawing the gripper circles and
			// any other element we draw here beside what's being rendered by the ink engine.
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			// The same argument object is reused for the list bullet drawn at the end of this
			// method.
			DrawElementArgs args = new DrawElementArgs(e.Graphics, e.ClipRectangle, Selection, HighlightElementColor);

			foreach (DrawElement element in fPage.DrawElements)
			{
				element.Draw(args);
			}

			Point pointPosition = new Point(Cursor.Position.X, Cursor.Position.Y);
			pointPosition = PointToClient(pointPosition);

			// The cursor's screen position is turned into client pixels and then into ink space,
			// because the bubble hit test uses ink coordinates.
			BubbleInfo info = BubbleHitTest(PixelToInkSpaceX(pointPosition.X), PixelToInkSpaceY(pointPosition.Y));
			if (info != null)
			{
				// Hide grabbers if the mouse is inside a bubble

				base.PaintStrokes(e);

				// Inside a bubble, only the strokes and the selection box are painted, so the base
				// foreground with its grabbers is skipped.
				if (!SelectionBoundingBox.IsEmpty)
				{
					PaintSelectionBoundingBox(e);
				}
			}
			else
			{
				base.PaintForeground(e);
			}

			if (fHighlightRectangles != null && fHighlightRectangles.Length > 0)
			{
				foreach (HighlightRectangle hr in fHighlightRectangles)
				{
					SolidBrush hrBrush = new SolidBrush(Color.FromArgb(100, hr.Color));
					e.Graphics.FillRectangle(hrBrush, hr.Rectangle);
				}

				// fLastHighlightIndex of -1 means no current match, so only the translucent fills
				// are drawn.
				if (fLastHighlightIndex != -1)
				{
					e.Graphics.DrawRectangle(new Pen(ForeColor),
						fHighlightRectangles[fLastHighlightIndex].Rectangle);
				}
			}

			// A find match inside a group element gets no highlight box.
			if (fFindCursor != null && !fFindCursor.Box.IsEmpty &&
				!(fFindCursor.Element is GroupElement))
			{
				SolidBrush hrBrush = new SolidBrush(Color.FromArgb(100, fHighlightColor));
				e.Graphics.FillRectangle(hrBrush, fFindCursor.Box);
			}

			if (fBubbles.Count > 0)
			{
				e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
				Color fillColor = Color.FromArgb(180, GrabHandleColor);

				Color alphaWhite = Color.FromArgb(180, Color.White);
				Color alphaBlack = Color.FromArgb(180, Color.Black);
				SolidBrush fillBrush = new SolidBrush(fillColor);
				SolidBrush whiteBrush = new SolidBrush(alphaWhite);
				SolidBrush blackBrush = new SolidBrush(alphaBlack);

				foreach (BubbleInfo bi in fBubbles)
				{
					// WholeBox bubbles outline the element and draw a bar with two arrow
					// triangles, column-break markers and a row of grip dots. All other bubbles
					// are a single round gradient.
					if (bi.WholeBox)
					{
						Pen drawPen = new Pen(fillColor);
						e.Graphics.DrawRectangle(drawPen, bi.Element.BoundingBox);

						// The bar is filled in pixel space, as the selection's frame is drawn: Mono
						// fails (OutOfMemory) on a gradient as wide as a page in ink units. The brush
						// is as wide as the bar is high, as a vertical gradient is the same all across:
						// on screen Mono streaks one far wider than high, the scale of its width over
						// its height overflowing the X server's fixed-point gradient.
						Matrix transform = e.Graphics.Transform;
						Rectangle bar = TransformRectangle(transform, bi.BubbleRectangle);
						LinearGradientBrush drawBrush = new LinearGradientBrush(
							new Rectangle(bar.X, bar.Y, bar.Height, bar.Height), fillColor, alphaWhite, LinearGradientMode.Vertical);

						// The blend factors never exceed 0.5, so the gradient never reaches pure
						// white.
						Blend blend = new Blend(4);
						blend.Factors = new float[] { 0, 0.1f, 0.4f, 0.5f };
						blend.Positions = new float[] { 0, 0.35f, 0.75f, 1 };

						drawBrush.Blend = blend;
						e.Graphics.Transform = new Matrix();
						e.Graphics.FillRectangle(drawBrush, bar);
						e.Graphics.Transform = transform;

						int arrowWidth = ARROW_WIDTH;
						int arrowHeight = arrowWidth * 2;
						int centerBarY = bi.BubbleRectangle.Y + bi.BubbleRectangle.Height / 2;
					
						// The first triangle has its tip half an arrow width in from the right
						// edge and points right. The second starts 3.5 widths in, with its tip at
						// leftCenterBarX, and points left. The two sit one width apart.
						int leftCenterBarX = bi.BubbleRectangle.Right - arrowWidth * 7 / 2;
						Point[] leftArrowPoints = new Point[]
						{
							new Point(bi.BubbleRectangle.Right - arrowWidth / 2, centerBarY),
							new Point(bi.BubbleRectangle.Right - arrowWidth * 3 / 2, centerBarY - arrowHeight / 2),
							new Point(bi.BubbleRectangle.Right - arrowWidth * 3 / 2, centerBarY + arrowHeight / 2),
						};

						Point[] rightArrowPoints = new Point[]
						{
							new Point(leftCenterBarX, centerBarY),
							new Point(leftCenterBarX + arrowWidth, centerBarY - arrowHeight / 2),
							new Point(leftCenterBarX + arrowWidth, centerBarY + arrowHeight / 2),
						};

						e.Graphics.FillPolygon(whiteBrush, leftArrowPoints);
						e.Graphics.FillPolygon(whiteBrush, rightArrowPoints);

						// Multi-column indicator
						if (bi.ColumnBreaks.Count > 0)
						{
							Color columnFillColor = Color.FromArgb(230, GrabHandleColor);
							Color columnAlphaWhite = Color.FromArgb(230, BackColor);
							LinearGradientBrush columnDrawBrush = new LinearGradientBrush(
								bi.BubbleRectangle, columnFillColor, columnAlphaWhite, LinearGradientMode.Vertical);

							Blend columnBlend = new Blend(4);
							columnBlend.Factors = new float[] { 0, 0.1f, 0.4f, 0.5f };
							columnBlend.Positions = new float[] { 0, 0.35f, 0.75f, 1 };

							columnDrawBrush.Blend = columnBlend;

							Pen columnOutlinePen = new Pen(whiteBrush);

							// Each marker is 380 units wide and centred on its break offset: it
							// starts 190 before the offset and is outlined on both sides.
							foreach (int offsetX in bi.ColumnBreaks)
							{
								Rectangle cb = bi.BubbleRectangle;
								cb.X += offsetX;
								cb.X -= 190;
								cb.Width = 380;

								e.Graphics.FillRectangle(columnDrawBrush, cb);
								e.Graphics.DrawLine(columnOutlinePen,
									cb.Location, new Point(cb.X, cb.Bottom));
								e.Graphics.DrawLine(columnOutlinePen,
									new Point(cb.Right, cb.Y), new Point(cb.Right, cb.Bottom));
							}
						}

						const int GrabBubbleXOffset = 39;
						const int GrabBubbleYOffset = 39;
						const int GrabSpacing = 118;

						int bubbleY = bi.BubbleRectangle.Y + bi.BubbleRectangle.Height / 3;
						int bubbleX = bi.BubbleRectangle.X + bi.BubbleRectangle.Width / 2;
						int sizeX = GRIPPER_BUBBLE_SIZE;
						int sizeY = GRIPPER_BUBBLE_SIZE;

						// Loop step 0 draws the centre dot, and steps 1 and 2 add a pair 118 and
						// 236 units either side. Every dot has a black shadow 39 units down and to
						// the right, so there are five dots in all.
						for (int i = 0; i < 3; i++)
						{
							int offsetX = i * GrabSpacing;

							// Shadows
							e.Graphics.FillEllipse(blackBrush,
								new Rectangle(bubbleX + GrabBubbleXOffset - offsetX,
									bubbleY + GrabBubbleYOffset, sizeX, sizeY));
							e.Graphics.FillEllipse(whiteBrush,
								new Rectangle(bubbleX - offsetX, bubbleY, sizeX, sizeY));
							
							if (i != 0)
							{
								// Shadows
								e.Graphics.FillEllipse(blackBrush,
									new Rectangle(bubbleX + GrabBubbleXOffset + offsetX,
										bubbleY + GrabBubbleYOffset, sizeX, sizeY));
								e.Graphics.FillEllipse(whiteBrush,
									new Rectangle(bubbleX + offsetX, bubbleY, sizeX, sizeY));
							}
						}
					}
					else
					{
						GraphicsPath path = new GraphicsPath();
						path.AddEllipse(bi.BubbleRectangle.X, bi.BubbleRectangle.Y, bi.BubbleRectangle.Width, bi.BubbleRectangle.Height);

						// The round bubble fades from translucent white at its centre to the
						// grab-handle colour at its edge.
						PathGradientBrush brush = new PathGradientBrush(path);
						brush.CenterColor = alphaWhite;
						brush.SurroundColors = new Color[] { fillColor };

						e.Graphics.FillPath(brush, path);
					}
				}

				e.Graphics.SmoothingMode = SmoothingMode.Default;
			}

			if (Overlay.CurrentMode is InsertSpaceMode)
			{
				InsertSpaceMode mode = Overlay.CurrentMode as InsertSpaceMode;
				Pen pen = new Pen(Color.Black);
				pen.DashStyle = DashStyle.Dash;

				// In insert-space mode, -1 marks an edge that has not been placed yet, and each
				// placed edge is drawn as a dashed line across the visible width.
				if (mode.StartY != -1)
				{
					e.Graphics.DrawLine(pen, new Point(Overlay.PixelToInkSpaceX(0), mode.StartY),
						new Point(Overlay.PixelToInkSpaceX(ClientRectangle.Width), mode.StartY));
				}

				if (mode.EndY != -1)
				{
					e.Graphics.DrawLine(pen, new Point(Overlay.PixelToInkSpaceX(0), mode.EndY),
						new Point(Overlay.PixelToInkSpaceX(ClientRectangle.Width), mode.EndY));
				}

				// The band between the lines is shaded only when EndY is above StartY, and it
				// covers the rows strictly between them. StartY 500 and EndY 300 give Y 301 and
				// height 199.
				if (mode.StartY != -1 && mode.EndY != -1 && mode.EndY < mode.StartY)
				{
					Rectangle rect = new Rectangle(Overlay.PixelToInkSpaceX(0), mode.EndY + 1,
						Overlay.PixelToInkSpaceX(ClientRectangle.Width),
						mode.StartY - mode.EndY - 1);

					Color color = Color.FromKnownColor(KnownColor.InactiveCaption);
					SolidBrush brush = new SolidBrush(Color.FromArgb(100, color.R, color.G, color.B));
					e.Graphics.FillRectangle(brush, rect);
				}
			}
			else if (Overlay.CurrentMode is InsertShapeMode)
			{
				InsertShapeMode mode = Overlay.CurrentMode as InsertShapeMode;
				// While a shape is being inserted, its element is drawn here even though it is not
				// yet in the page's element list.
				mode.ShapeElement.Draw(new DrawElementArgs(e.Graphics, e.ClipRectangle, Selection, HighlightElementColor));
			}
			else if (Selection is PageSelection)
			{
				PageSelection selection = Selection as PageSelection;

				foreach (Page page in selection)
				{
					if (page == this.Page)
					{
						// The focus rectangle spans the page, or the visible client area when that
						// is larger. Client pixels hidden by scrollbars are left out before
						// converting to ink space, and the result is inset by 100 units.
						Size size = ClientSize;

						if (fHScrollVisible)
						{
							size.Height -= SystemInformation.HorizontalScrollBarHeight;
						}

						if (fVScrollVisible)
						{
							size.Width -= SystemInformation.VerticalScrollBarWidth;
						}

						size = PixelToInkSpace(size);
						Rectangle rect = new Rectangle(Point.Empty, new Size(Math.Max(Page.Width,
							size.Width), Math.Max(Page.Height, size.Height)));

						rect.Inflate(-100, -100);
						// Drawn in pixel space, as the selection's frame is: at ink scale Mono's
						// dotted pen takes minutes to draw.
						Matrix save = e.Graphics.Transform;
						e.Graphics.Transform = new Matrix();
						ControlPaint.DrawFocusRectangle(e.Graphics, TransformRectangle(save, rect));
						e.Graphics.Transform = save;
						break;
					}
				}
			}

			// A bullet preview is drawn only in mouse mode, with an empty selection and no cursor
			// element, when the attributes for the next text have a list format.
			if ((Overlay.CurrentMode is MouseMode) && (Selection.IsEmpty) && ((ScribbleSelection)Selection).CursorElement == null)
			{
				if (fNowhereAttributes.ListFormat != ListFormat.None)
				{
					// Draw the bullet or list number
					TextElement listBullet = new TextElement(Page, fCaretPlacement.Location.X, fCaretPlacement.Location.Y, 0, fNowhereAttributes);
					listBullet.SuspendFormatter = true;
					listBullet.SuspendFormatter = false;
					listBullet.Draw(args);
				}
			}
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);

			// Text typed outside any element takes its attributes from the control, so a font
			// change rebuilds them and makes them current.
			fNowhereAttributes = new TextAttributes(fNowhereAttributes, Font);
			fCurrentAttributes = fNowhereAttributes;
		}

		protected override void OnForeColorChanged(EventArgs e)
		{
			base.OnForeColorChanged(e);

			fNowhereAttributes = new TextAttributes(fNowhereAttributes,
				fNowhereAttributes.Font, ForeColor);
			fCurrentAttributes = fNowhereAttributes;

			// The web view follows the control's colours, and the web parts are reloaded so the
			// change shows.
			if (fWebBrowser != null)
			{
				fWebBrowser.ForeColor = ForeColor;
				LoadWebParts();
			}
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged(e);

			if (fWebBrowser != null)
			{
				fWebBrowser.BackColor = BackColor;
				LoadWebParts();
			}
		}

		/// <summary>
		/// A page selection yields every stroke on this page, and an element selection yields the
		/// strokes of its entry for this page. Anything else, or a selection with no part on this
		/// page, gives null.
		/// </summary>
		protected override Strokes GetSelectionStrokes(Selection selection)
		{
			if (selection is PageSelection)
			{
				PageSelection ps = selection as PageSelection;

				foreach (Page page in ps)
				{
					if (page == this.Page)
					{
						return page.Ink.Strokes;
					}
				}

				return null;
			}
			else if (selection is ElementSelection)
			{
				ElementSelection es = selection as ElementSelection;

				foreach (ElementSelectionPage esp in es)
				{
					if (esp.Page == this.Page)
					{
						return esp.GetStrokes();
					}
				}

				return null;
			}
			else
			{
				return null;
			}
		}

		protected override Rectangle GetSelectionBoundingBox(Selection selection)
		{
			return GetSelectionBoundingBox(selection, true);
		}

		/// <summary>
		/// When visible is true, only a part on this page counts; when false, the first page entry
		/// is measured, whatever page it is on. A PageSelection gives the page, or the client area
		/// when that is larger, inset by 100 units.
		/// </summary>
		private Rectangle GetSelectionBoundingBox(Selection selection, bool visible)
		{
			if (selection is PageSelection)
			{
				PageSelection ps = selection as PageSelection;

				foreach (Page page in ps)
				{
					if (!visible || page == this.Page)
					{
						Size size = PixelToInkSpace(ClientSize);
						Rectangle rect = new Rectangle(Point.Empty, new Size(Math.Max(Page.Width,
							size.Width), Math.Max(Page.Height, size.Height)));

						rect.Inflate(-100, -100);
						return rect;
					}
				}

				return Rectangle.Empty;
			}
			else if (selection is ElementSelection)
			{
				ElementSelection es = selection as ElementSelection;

				// A selection with a cursor element, such as a text caret, has no bounding box.
				if (es.CursorElement != null)
				{
					return Rectangle.Empty;
				}
				else
				{
					foreach (ElementSelectionPage esp in es)
					{
						if (!visible || esp.Page == this.Page)
						{
							// The box starts with the strokes' bounds and is widened by each
							// selected element's bounds; an empty box is replaced outright, so the
							// union never includes the origin.
							Rectangle boundingBox = Rectangle.Empty;

							Strokes strokes = esp.GetStrokes();

							if (strokes != null && strokes.Count > 0)
							{
								boundingBox = strokes.GetBoundingBox();
							}

							foreach (ElementSelectionElement e in esp)
							{
								if (!boundingBox.IsEmpty)
								{
									boundingBox = Rectangle.Union(boundingBox, e.Element.BoundingBox);
								}
								else
								{
									boundingBox = e.Element.BoundingBox;
								}
							}

							return boundingBox;
						}
					}

					return Rectangle.Empty;
				}
			}
			else
			{
				return Rectangle.Empty;
			}
		}

		protected override Selection CreateSelectionFromLasso(Point[] points, bool lassoComplete)
		{
			// Two points or fewer count as a tap rather than a lasso.
			if (points.Length > 2)
			{
				// Go through every element on the page and display ellipses on each spot we want
				// to check. If that spot also has a bit of the lasso we shade in that element, if
				// not, we don't shade in that element yet, but we may have another point of a
				// lasso, so we save it off until we know for sure that it's safe to be used. If
				// there isn't another lasso point on the element, then we don't use it.

				Microsoft.Ink.Ink includeInk = new Microsoft.Ink.Ink();
				ArrayList includeElements = new ArrayList();
				ArrayList elementPoints = new ArrayList();
				// Each element's bounding box is walked clockwise as a closed polyline sampled
				// every stepSize units. A 400-wide box gives 400/158+1 = 3 top samples, at X,
				// X+158 and X+316, before the right edge adds Right.
				int stepSize = 158;

				Strokes inkSelection = this.Ink.CreateStrokes();
				foreach (DrawElement element in this.Page.DrawElements)
				{
					Rectangle eRect = element.BoundingBox;

					int stepsX = Math.Abs(eRect.Right - eRect.X) / stepSize + 1;
					int stepsY = Math.Abs(eRect.Bottom - eRect.Y) / stepSize + 1;
					elementPoints.Clear();

					for (int j = 0; j < stepsX; ++j)
					{
						elementPoints.Add(new Point(eRect.X + stepSize * j, eRect.Y));
					}

					for (int j = 0; j < stepsY; ++j)
					{
						elementPoints.Add(new Point(eRect.Right, eRect.Y + stepSize * j));
					}

					for (int j = 0; j < stepsX; ++j)
					{
						elementPoints.Add(new Point(eRect.Right - stepSize * j, eRect.Bottom));
					}

					for (int j = 0; j < stepsY; ++j)
					{
						elementPoints.Add(new Point(eRect.X, eRect.Bottom - stepSize * j));
					}

					elementPoints.Add(new Point(eRect.X, eRect.Y));

					// The outline is added to a scratch Ink as a stroke and tested against the
					// lasso. An element is taken when the Ink hit test finds at least 80 percent
					// of its outline inside the lasso. The stroke is deleted afterwards, so the
					// scratch ink holds one outline at a time.
					Stroke stroke = includeInk.CreateStroke(
						(Point[]) elementPoints.ToArray(typeof(Point)));

					Strokes indicatedStr = includeInk.HitTest(points, 80f);

					if (indicatedStr != null && indicatedStr.Count > 0)
					{
						includeElements.Add(element);
					}

					includeInk.DeleteStroke(stroke);
				}

				// Loose strokes are taken by the same 80-percent rule against the page's own ink.
				inkSelection = this.Ink.HitTest(points, 80f);

				Strokes groupInk = this.Ink.CreateStrokes();

				foreach (DrawElement element in this.Page.DrawElements)
				{
					if (element is GroupElement)
					{
						groupInk.Add(((GroupElement)element).GetStrokes(true));
					}
				}

				// Strokes owned by group elements are removed, so a group is selected only as a
				// whole element through the outline test above.
				inkSelection.Remove(groupInk);

				if ((inkSelection != null && inkSelection.Count > 0) || includeElements.Count > 0)
				{
					return CreateSelection(Selection, inkSelection,
						(DrawElement[]) includeElements.ToArray(typeof(DrawElement)));
				}
				else if (lassoComplete)
				{
					// An empty completed lasso becomes a caret snapped near its final point. An
					// empty lasso still being drawn gives an empty page selection.
					CaretPlacement caret = SnapCaret(Page,
						points[points.Length - 1].X, points[points.Length - 1].Y);

					return CreateSelection(Page, caret.X, caret.Y);
				}
				else
				{
					return CreateSelection(Page);
				}
			}
			else if (lassoComplete)
			{
				CaretPlacement caret = SnapCaret(Page,
					points[points.Length - 1].X, points[points.Length - 1].Y);

				return CreateSelection(Page, caret.X, caret.Y);
			}
			else
			{
				return CreateSelection(Page);
			}

		}

		protected override void OnUpdateSizeHandles(ArrayList handles)
		{
			base.OnUpdateSizeHandles (handles);

			if (Selection is PageSelection)
			{
				// A page selection shows no size handles at all; an element selection adds each
				// selected element's own handles.
				handles.Clear();
			}
			else if (Selection is ElementSelection)
			{
				ElementSelection es = Selection as ElementSelection;

				foreach (ElementSelectionPage esp in es)
				{
					foreach (ElementSelectionElement se in esp)
					{
						se.Element.UpdateSizeHandles(handles);
					}
				}
			}
		}

		protected override IDataObject GetDataObject()
		{
			// The copy is anchored at the point where the stylus last went down.
			return GetDataObject(fStylusDownPoint);
		}

		private IDataObject GetDataObject(Point originalPoint)
		{
			if (Selection is PageSelection)
			{
				return Garviria.OnCourse.Ink.EditOperations.EditPages.Copy(Selection);
			}
			else if (Selection is ElementSelection)
			{
				// The metadata keeps the full selection box, measured with visible false, together
				// with the anchor point. LineOffset records how far the snap rectangle's left edge
				// sits right of that box and how far its bottom sits above the box's bottom.
				ElementData.MetaData m = new ElementData.MetaData();
				Rectangle selectionRect = GetSnapRectangle(Selection as ElementSelection);
				Rectangle boundingBox = GetSelectionBoundingBox(Selection, false);

				m.BoundingBox = boundingBox;
				m.OriginalPoint = originalPoint;
				m.LineOffset = new Size(selectionRect.X - boundingBox.X,
					boundingBox.Bottom - selectionRect.Bottom);

				return Garviria.OnCourse.Ink.EditOperations.EditElements.Copy(Selection, m);
			}
			else if (Selection is BinderSelection)
			{
				// A binder selection is copied as its plain text only.
				return new PlainTextData(((BinderSelection) Selection).Info.Text);
			}
			else if (Selection is HtmlSelection)
			{
				return ((HtmlSelection) Selection).DataObject;
			}
			else
			{
				return base.GetDataObject ();
			}
		}
		
	}
}
