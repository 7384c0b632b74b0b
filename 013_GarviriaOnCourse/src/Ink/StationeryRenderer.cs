/*
 * Paints a page's stationery onto a GDI+ surface in up to three layers: the background, then the
 * ruling and margin lines, then the title box. Each layer is driven by the settings of the
 * Stationery it holds. Draw is the single entry point. It saves the graphics state, runs the
 * enabled layers in that order so later ones paint over earlier ones, and restores the state. The
 * layer methods share the fStationery and fDate fields and take the clip rectangle, so lines and
 * tiles are produced only across the area being repainted. SetPenStyle turns a line style into the
 * dash pattern used by every line layer.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Garviria.OnCourse.Properties;

namespace Garviria.OnCourse.Ink
{
    /// <summary>
    /// Renders a stationery instance.
    /// </summary>
    public class StationeryRenderer
    {
        /// <summary>
        /// Source of every setting drawn; when it is null, Draw paints nothing.
        /// </summary>
        Stationery fStationery = null;
        /// <summary>
        /// DateTime.MinValue means no date; DrawTitle prints a date only when this differs from it.
        /// </summary>
        DateTime fDate = DateTime.MinValue;
        /// <summary>
        /// The three layer switches start on, so a new renderer draws every layer until one is
        /// turned off.
        /// </summary>
        bool fRenderBackground = true;
        bool fRenderTitle = true;
        bool fRenderLines = true;

        /// <summary>
        /// Hide the default constructor
        /// </summary>
        internal StationeryRenderer()
        {
        }

        /// <summary>
        /// Initializes a new instance of the StationeryRenderer class.
        /// </summary>
        /// <param name="stationery"></param>
        internal StationeryRenderer(Stationery stationery)
        {
            fStationery = stationery;
        }

        /// <summary>
        /// Initializes a new instance of the StationeryRenderer class.
        /// </summary>
        /// <param name="stationery"></param>
        internal StationeryRenderer(Stationery stationery, DateTime titleDate)
        {
            fStationery = stationery;
            fDate = titleDate;
        }

        /// <summary>
        /// Gets or sets the stationery instance for this renderer.
        /// </summary>
        public Stationery Stationery
        {
            get
            {
                return fStationery;
            }

            set
            {
                // Takes effect at the next Draw; nothing from the previous stationery is cached.
                fStationery = value;
            }
        }

        /// <summary>
        /// Gets or sets the title date for the renderer.  If this is not set, the title date portion of the stationery won't be rendered.
        /// </summary>
        public DateTime TitleDate
        {
            get
            {
                return fDate;
            }

            set
            {
                // Setting DateTime.MinValue hides the date again.
                fDate = value;
            }
        }

        /// <summary>
        /// Gets or sets whether or not to render the background.
        /// </summary>
        public bool RenderBackground
        {
            get
            {
                return fRenderBackground;
            }

            set
            {
                fRenderBackground = value;
            }
        }

        /// <summary>
        /// Gets or sets whether or not to render the lines.
        /// </summary>
        public bool RenderLines
        {
            get
            {
                return fRenderLines;
            }

            set
            {
                fRenderLines = value;
            }
        }

        /// <summary>
        /// Gets or sets whether or not to render the title.
        /// </summary>
        public bool RenderTitle
        {
            get
            {
                return fRenderTitle;
            }

            set
            {
                fRenderTitle = value;
            }
        }

        #region Rendering
        /// <summary>
        /// Draws the renderer to the specified <paramref name="graphics">graphics</paramref> object.
        /// </summary>
        /// <param name="graphics">The graphics object.</param>
        /// <param name="clipRectangle">The clip rectangle.</param>
        /// <param name="extent">The extent of the renderer..</param>
        internal void Draw(Graphics graphics, Rectangle clipRectangle, Size extent)
        {
            // Saving the whole state here and restoring it at the end keeps the text hint, and
            // anything the layers change, out of the caller's later drawing.
            GraphicsState state = graphics.Save();

            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            // With no stationery nothing is drawn, but the state is still saved and restored.
            if (fStationery != null)
            {
                // Background comes first, then lines, then title, so a solid title box covers the
                // ruling beneath it.
                if (fRenderBackground)
                {
                    DrawBackground(graphics, clipRectangle, extent);
                }

                if (fRenderLines)
                {
                    DrawLines(graphics, clipRectangle, extent);
                }

                if (fRenderTitle)
                {
                    DrawTitle(graphics, clipRectangle, extent);
                }
            }

            graphics.Restore(state);
        }

        private void DrawBackground(Graphics graphics, Rectangle clipRectangle, Size extent)
        {
            // Only the Solid colour style fills, and it fills only the clip rectangle rather than
            // the whole extent.
            if (fStationery.BackgroundColorStyle == StationeryColorStyle.Solid)
            {
                graphics.FillRectangle(new SolidBrush(fStationery.BackgroundColor), clipRectangle);
            }

            // Every condition must hold for the image to be drawn; a positive width and height
            // also keep the tiling loops below advancing.
            if (fStationery.BackgroundImageStyle != StationeryImageStyle.None &&
                fStationery.BackgroundImageTransparency > 0 &&
                fStationery.BackgroundImage != null &&
                fStationery.BackgroundImageSize.Width > 0 &&
                fStationery.BackgroundImageSize.Height > 0)
            {
                // w and h are the area the image is aligned against, which is the full extent by
                // default.
                int w = extent.Width;
                int h = extent.Height;
                // With AlignImageWithMinSize, a positive MinWidth or MinHeight replaces that side
                // of the extent, so placement stays fixed as the page grows. A zero or negative
                // minimum keeps the extent value.
                if (fStationery.AlignImageWithMinSize)
                {
                    if (fStationery.MinWidth > 0)
                    {
                        w = fStationery.MinWidth;
                    }

                    if (fStationery.MinHeight > 0)
                    {
                        h = fStationery.MinHeight;
                    }
                }

                // Do the interesting parts
                Image image = fStationery.BackgroundImage;
                ImageAttributes attributes = new ImageAttributes();
                // The identity colour matrix with Matrix33 set scales each pixel's alpha by the
                // transparency: 0.5 draws the image at half its opacity, and 1 leaves it
                // unchanged.
                ColorMatrix matrix = new ColorMatrix();
                matrix.Matrix33 = fStationery.BackgroundImageTransparency;
                attributes.SetColorMatrix(matrix);
                // The image is drawn at BackgroundImageSize, not its pixel size. drawRect starts
                // at the origin, which is the final place for TopLeft and the first cell for Tile.
                Size size = fStationery.BackgroundImageSize;
                Rectangle drawRect = new Rectangle(0, 0, size.Width, size.Height);
                // Each case aligns against w and h. For example, Center with w of 1000 and an
                // image width of 200 gives X = (1000 - 200) / 2 = 400. Offsets go negative when
                // the image is larger than the area, pushing it past the top or left edge.
                switch (fStationery.BackgroundImageStyle)
                {
                    case StationeryImageStyle.Bottom:
                        drawRect.Location = new Point((w - size.Width) / 2, (h - size.Height));
                        break;
                    case StationeryImageStyle.BottomLeft:
                        drawRect.Location = new Point(0, (h - size.Height));
                        break;
                    case StationeryImageStyle.BottomRight:
                        drawRect.Location = new Point((w - size.Width), (h - size.Height));
                        break;
                    case StationeryImageStyle.Center:
                        drawRect.Location = new Point((w - size.Width) / 2, (h - size.Height) / 2);
                        break;
                    case StationeryImageStyle.Left:
                        drawRect.Location = new Point(0, (h - size.Height) / 2);
                        break;
                    case StationeryImageStyle.Right:
                        drawRect.Location = new Point((w - size.Width), (h - size.Height) / 2);
                        break;
                    case StationeryImageStyle.Stretch:
                        // Stretch ignores BackgroundImageSize and fills the whole w by h area.
                        drawRect = new Rectangle(0, 0, w, h);
                        break;
                    case StationeryImageStyle.Tile:
                        break;
                    case StationeryImageStyle.Top:
                        drawRect.Location = new Point((w - size.Width) / 2, 0);
                        break;
                    case StationeryImageStyle.TopLeft:
                        break;
                    case StationeryImageStyle.TopRight:
                        drawRect.Location = new Point(w - size.Width, 0);
                        break;
                }

                if (fStationery.BackgroundImageStyle != StationeryImageStyle.Tile)
                {
                    // The full source image is scaled into drawRect with the alpha attributes
                    // applied.
                    graphics.DrawImage(image, drawRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
                }
                else
                {
                    // Tiles are drawn under an identity transform, with their corners mapped
                    // through the saved transform by hand. Each tile therefore lands in device
                    // space where the scrolled or scaled page places it. The saved transform is
                    // put back after the loop.
                    Matrix oldTransform = graphics.Transform;
                    graphics.Transform = new Matrix();

                    // Rows start at the origin and step by the tile height up to the clip bottom;
                    // rows wholly above the clip top are skipped. Only tiles touching the
                    // repainted area are drawn, and positions are compared with clipRectangle
                    // before any transform.
                    for (int t = drawRect.Y; t < clipRectangle.Bottom; t += drawRect.Height)
                    {
                        if (t + drawRect.Height < clipRectangle.Top)
                            continue;

                        // Columns follow the same rule against the clip's left and right edges.
                        for (int l = drawRect.X; l < clipRectangle.Right; l += drawRect.Width)
                        {
                            if (l + drawRect.Width < clipRectangle.Left )
                                continue;

                            // Since we have a transform, due to scrollable controls and such, we have to transform our points appropriately.
                            Point[] pts = new Point[2] { new Point(l, t), new Point(l + drawRect.Width, t + drawRect.Height) };
                            // Mapping both corners scales the tile's size along with its position.
                            oldTransform.TransformPoints(pts);

                            // FromLTRB builds the device rectangle from the two mapped corners.
                            Rectangle transformedRect = Rectangle.FromLTRB(pts[0].X, pts[0].Y, pts[1].X, pts[1].Y);

                            graphics.DrawImage(image, transformedRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
                        }
                    }

                    graphics.Transform = oldTransform;
                }
            }
        }

        private void DrawLines(Graphics graphics, Rectangle clipRectangle, Size extent)
        {
            //// Draw our lines
            float lineWidth;

            if (fStationery.HorizontalLineStyle != StationeryLineStyle.None)
            {
                lineWidth = (float)26.0d;
                Pen pen = new Pen(fStationery.HorizontalLineColor, lineWidth);
                // A spacing of zero or less becomes 1, so the loop always advances.
                int space = Math.Max(fStationery.HorizontalLineSpaceBetween, 1);

                SetPenStyle(pen, fStationery.HorizontalLineStyle);

                float pos = fStationery.HorizontalLineSpaceBefore;
                // A negative start moves forward by whole spacings to the first non-negative line.
                // For example, -50 with a spacing of 30 adds ceil(50 / 30) * 30 = 60, giving 10.
                if (pos < 0) pos += (float)(Math.Ceiling(-pos / (float)space) * (float)space);
                while (pos < clipRectangle.Top) pos += space;
                // Lines are drawn until the clip bottom and span only the clip width.
                for (; pos < clipRectangle.Bottom; pos += space)
                {
                    float lpos = pos;
                    graphics.DrawLine(pen, clipRectangle.Left, lpos, clipRectangle.Right, lpos);
                    if (fStationery.HorizontalLineStyle == StationeryLineStyle.Double)
                    {
                        // The second line of a Double rule sits four pen widths below the first,
                        // even when that falls beyond the clip bottom.
                        lpos += lineWidth * 4.0f;
                        graphics.DrawLine(pen, clipRectangle.Left, lpos, clipRectangle.Right, lpos);
                    }
                }
            }

            if (fStationery.VerticalLineStyle != StationeryLineStyle.None)
            {
                lineWidth = (float)26.0d;
                Pen pen = new Pen(fStationery.VerticalLineColor, lineWidth);
                int space = Math.Max(fStationery.VerticalLineSpaceBetween, 1);

                SetPenStyle(pen, fStationery.VerticalLineStyle);

                // Vertical rules use the same start and step rules along the x axis, bounded by
                // the clip's left and right.
                float pos = fStationery.VerticalLineSpaceBefore;
                if (pos < 0) pos += (float)(Math.Ceiling(-pos / (float)space) * (float)space); 
                while (pos < clipRectangle.Left) pos += space;
                for (; pos < clipRectangle.Right; pos += space)
                {
                    float lpos = pos;
                    graphics.DrawLine(pen, lpos, clipRectangle.Top, lpos, clipRectangle.Bottom);
                    if (fStationery.VerticalLineStyle == StationeryLineStyle.Double)
                    {
                        lpos += lineWidth * 4.0f;
                        graphics.DrawLine(pen, lpos, clipRectangle.Top, lpos, clipRectangle.Bottom);
                    }
                }
            }


            // Draw our margins
            if (fStationery.LeftMarginLineStyle != StationeryLineStyle.None)
            {
                lineWidth = (float)26.0d;
                Pen pen = new Pen(fStationery.LeftMarginLineColor, lineWidth);
                SetPenStyle(pen, fStationery.LeftMarginLineStyle);
                // The left margin is one line at x = LeftMarginLineSpacing, drawn from the clip
                // top to the clip bottom whether or not that x lies inside the clip.
                float lpos = fStationery.LeftMarginLineSpacing;
                graphics.DrawLine(pen, lpos, clipRectangle.Top, lpos, clipRectangle.Bottom);
                if (fStationery.LeftMarginLineStyle == StationeryLineStyle.Double)
                {
                    lpos += lineWidth * 4.0f;
                    graphics.DrawLine(pen, lpos, clipRectangle.Top, lpos, clipRectangle.Bottom);
                }
            }

            if (fStationery.RightMarginLineStyle != StationeryLineStyle.None)
            {
                lineWidth = (float)26.0d;
                Pen pen = new Pen(fStationery.RightMarginLineColor, lineWidth);
                SetPenStyle(pen, fStationery.RightMarginLineStyle);
                // RightMarginLineSpacing is also used as an x measured from the left, not from the
                // page's right edge.
                float lpos = fStationery.RightMarginLineSpacing;
                graphics.DrawLine(pen, lpos, clipRectangle.Top, lpos, clipRectangle.Bottom);

                if (fStationery.RightMarginLineStyle == StationeryLineStyle.Double)
                {
                    lpos += lineWidth * 4.0f;
                    graphics.DrawLine(pen, lpos, clipRectangle.Top, lpos, clipRectangle.Bottom);
                }
            }
        }

        /// <summary>
        /// Builds the title box outline, fills it for solid styles and strokes it. It then writes
        /// the title and optional date inside a baseline band along the box bottom.
        /// </summary>
        private void DrawTitle(Graphics graphics, Rectangle clipRectangle, Size extent)
        {
            // Nothing is drawn for the None style or for a box with zero width or height.
            if (fStationery.TitleRectangleStyle == StationeryRectangleStyle.None || fStationery.TitleRectangle.Height == 0 || fStationery.TitleRectangle.Width == 0)
                return;

            // Draw the box
            GraphicsPath path = new GraphicsPath();
            // Corners are quarter arcs of a 500 by 500 box, giving each rounded corner a radius of
            // 250.
            int arcsize = 500;
            // position starts at the top-left corner and is moved clockwise through the other
            // three corners below.
            Rectangle position = new Rectangle(fStationery.TitleRectangle.Location, new Size(arcsize, arcsize));
            switch (fStationery.TitleRectangleStyle)
            {
                case StationeryRectangleStyle.OutlineSquare:
                case StationeryRectangleStyle.SolidSquare:
                    path.AddRectangle(fStationery.TitleRectangle);
                    break;

                case StationeryRectangleStyle.OutlineRoundRectangle:
                case StationeryRectangleStyle.SolidRoundRectangle:
                case StationeryRectangleStyle.SolidRoundRectangleDottedBaseline:
                    // Arcs go top-left, top-right, bottom-right, bottom-left. The path joins each
                    // arc to the next with a straight edge, and CloseFigure adds the left edge.
                    path.AddArc(position, 180.0f, 90.0f);
                    position.X = fStationery.TitleRectangle.Right - arcsize;
                    path.AddArc(position, 270.0f, 90.0f);

                    position.Y = fStationery.TitleRectangle.Bottom - arcsize;
                    path.AddArc(position, 0.0f, 90.0f);

                    position.X = fStationery.TitleRectangle.Left;
                    path.AddArc(position, 90.0f, 90.0f);
                    break;
            }

            path.CloseFigure();
            // Only the Solid styles fill, using the title background colour; outline styles leave
            // what is beneath visible.
            if (fStationery.TitleRectangleStyle == StationeryRectangleStyle.SolidRoundRectangle || fStationery.TitleRectangleStyle == StationeryRectangleStyle.SolidRoundRectangleDottedBaseline || fStationery.TitleRectangleStyle == StationeryRectangleStyle.SolidSquare)
            {
                SolidBrush brush = new SolidBrush(fStationery.TitleBackgroundColor);
                graphics.FillPath(brush, path);
            }

            float lineWidth = (float)26.0d;
            Pen pen = new Pen(fStationery.TitleForegroundColor, lineWidth);
            // The outline is always stroked in the foreground colour, on top of any fill.
            graphics.DrawPath(pen, path);

            int baselineSpace = fStationery.TitleBaselineSpaceAfter;
            int padding = 275;
            // The band is inset by the padding on both sides and is TitleBaselineSpaceAfter high,
            // ending at the box bottom. For example, a box from x 1000 to 9000 with a space of 800
            // gives a band from 1275 to 8725 covering the box's last 800 units.
            Rectangle baselineRect = new Rectangle(fStationery.TitleRectangle.Left + padding, fStationery.TitleRectangle.Bottom - baselineSpace, fStationery.TitleRectangle.Width - (padding*2), baselineSpace);
            if (fStationery.TitleRectangleStyle == StationeryRectangleStyle.SolidRoundRectangleDottedBaseline)
            {
                // The dotted baseline reuses the outline pen and runs along the band's top edge.
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
                pen.DashPattern = new float[2] { 3, 3 };
                graphics.DrawLine(pen, baselineRect.Left, baselineRect.Top, baselineRect.Right, baselineRect.Top);
            }

            SolidBrush textBrush = new SolidBrush(fStationery.TitleForegroundColor);
            string titleText = fStationery.TitleText;
            // An empty title falls back to the NoteTitle resource text.
            if (titleText.Length == 0)
            {
                titleText = Resources.NoteTitle;
            }
            // The font size is 25400 divided by the vertical DPI, so it changes with the device;
            // at 96 DPI it is about 264.6.
            Font font = new Font("Arial", 25400f / graphics.DpiY, Format.GetSafeFontStyle(new FontFamily("Arial"), FontStyle.Regular));
            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Near;
            // Title and date share the band: both are vertically centred, and the title sits at
            // the near, left end.
            sf.LineAlignment = StringAlignment.Center;
            DrawText(graphics, titleText, font, textBrush, baselineRect, sf);
            // The date shows only for the Short date style and only once a date is set. It uses
            // the current culture's short date form and is right-aligned in the same band.
            if (fStationery.TitleDateStyle == StationeryDateStyle.Short)
            {
                if (fDate != DateTime.MinValue)
                {
                    sf.Alignment = StringAlignment.Far;
                    string titleDate = fDate.ToShortDateString();
                    DrawText(graphics, titleDate, font, textBrush, baselineRect, sf);
                }
            }
        }

        /// <summary>
        /// Fills the text's outlines, as the page's text elements are drawn: Mono's print surface
        /// puts DrawString's text at the device pixels of its place taken as points. The font's
        /// points become the page's pixels as DrawString takes them.
        /// </summary>
        private static void DrawText(Graphics graphics, string text, Font font, Brush brush, Rectangle layout, StringFormat format)
        {
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddString(text, font.FontFamily, (int)font.Style, font.SizeInPoints * graphics.DpiY / 72f, layout, format);
                graphics.FillPath(brush, path);
            }
        }

        /// <summary>
        /// Maps a line style to a dash style. GDI+ scales each DashPattern entry by the pen width,
        /// so {3, 3} gives dashes and gaps of 78 with the 26-wide pens used here. Double draws
        /// solid because the caller adds the second line, and None leaves the pen unchanged.
        /// </summary>
        private static void SetPenStyle(Pen pen, StationeryLineStyle lineStyle)
        {
            switch (lineStyle)
            {
                case StationeryLineStyle.Solid:
                case StationeryLineStyle.Double:
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                    break;

                case StationeryLineStyle.Dot:
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
                    pen.DashPattern = new float[2] { 3, 3 };
                    break;

                case StationeryLineStyle.Dash:
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
                    pen.DashPattern = new float[2] { 18, 6};
                    break;

                case StationeryLineStyle.DashDot:
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
                    pen.DashPattern = new float[4] { 9, 6, 3, 6 };
                    break;

                case StationeryLineStyle.DashDotDot:
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
                    pen.DashPattern = new float[6] { 9, 3, 3, 3, 3, 3 };
                    break;
            }
        }
        #endregion

    }
}
