/*
 * Base class for page shapes defined by a bounding box, a line colour and an optional fill.
 * Subclasses supply the outline through GraphicsPath and their snap points through GetSnapPoints.
 * The base draws that path with a LINE_WIDTH pen and hit-tests it. AlignWithPage adjusts the box
 * to near-squares, similar shapes, other shapes' snap points and the page's ruled lines.
 * SaveBaseAttributes and LoadBaseAttributes write and read the box and colours as XML attributes,
 * and the colour properties and the shape snap search lock SyncRoot.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Security.Permissions;
using System.Xml;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

namespace Garviria.OnCourse.Ink
{
	public abstract class ShapeElement
		: DrawElement
	{
		/// <summary>
		/// Both constants are in the same units as BoundingBox; SNAP_DISTANCE limits page-line
		/// snapping on each axis.
		/// </summary>
		internal const int SNAP_DISTANCE = 150;
		internal const int LINE_WIDTH = 100;

		private Color fLineColor;
		private Color fFillColor;

		/// <summary>
		/// New shapes draw a black line with no fill.
		/// </summary>
		protected ShapeElement(Page page, Rectangle boundingBox)
			: base(page, boundingBox)
		{
			fLineColor = Color.Black;
			fFillColor = Color.Empty;
		}

		/// <summary>
		/// Creates the shape with a null page, so page-dependent methods such as AlignWithPage need
		/// a page first.
		/// </summary>
		protected ShapeElement(Rectangle boundingBox)
			: this(null, boundingBox)
		{
		}

		public virtual Point[] GetSnapPoints()
		{
			lock (SyncRoot)
			{
				// Base shapes offer no snap points, so other shapes never snap to them.
				return new Point[0];
			}
		}

		public Color LineColor
		{
			get
			{
				lock (SyncRoot)
				{
					return fLineColor;
				}
			}
			set
			{
				lock (SyncRoot)
				{
					fLineColor = value;
				}
			}
		}

		public Color FillColor
		{
			get
			{
				lock (SyncRoot)
				{
					return fFillColor;
				}
			}
			set
			{
				lock (SyncRoot)
				{
					fFillColor = value;
				}
			}
		}

		public override void Draw(DrawElementArgs args)
		{
			if (args.DrawFlags)
			{
				DrawHighlightFlags(args.Graphics, args.ClipRectangle);
			}

			GraphicsPath clippedPath = GraphicsPath;
			Pen pen = new Pen(LineColor, LINE_WIDTH);
			pen.LineJoin = LineJoin.MiterClipped;

			// Adjust tracker rectangle to include the pen width
			RectangleF pathBounds = clippedPath.GetBounds();
			if (pathBounds != RectangleF.Empty)
			{
				// The stroke is widened into a copy, so the bounds include the pen width without
				// changing the path that is drawn.
				GraphicsPath trackerPath = clippedPath.Clone() as GraphicsPath;
				trackerPath.Widen(pen);
				pathBounds = trackerPath.GetBounds();
				trackerPath.Dispose();
				Rectangle trackerRectangle = new Rectangle((int)pathBounds.Left, (int)pathBounds.Top, (int)pathBounds.Width, (int)pathBounds.Height);
				// If the stroked shape is larger than the box, it is scaled to fit. Matrix calls
				// prepend, so points move to the origin, then scale, then move to the box corner.
				// Example: a box 1000 wide with a stroked width of 1100 gives scaleX of about
				// 0.91.
				if (trackerRectangle.Width > BoundingBox.Width || trackerRectangle.Height > BoundingBox.Height)
				{
					float scaleX = ((float)BoundingBox.Width / (float)trackerRectangle.Width);
					float scaleY = ((float)BoundingBox.Height / (float)trackerRectangle.Height);
					Matrix matrix = new Matrix();
					matrix.Translate(BoundingBox.Left, BoundingBox.Top);
					matrix.Scale(scaleX, scaleY);
					matrix.Translate(-trackerRectangle.Left, -trackerRectangle.Top);
					clippedPath.Transform(matrix);
					matrix.Dispose();
				}
			}

			if (pathBounds.Width >= 1.0f || pathBounds.Height > 1.0f)
			{ // If the rectangle doesn't have any size, it will throw an exception
				// The fill is drawn before the outline, so the line stays visible on top.
				if (FillColor != Color.Empty)
				{
					using (SolidBrush brush = new SolidBrush(FillColor))
					{
						args.Graphics.FillPath(brush, clippedPath);
					}
				}
				args.Graphics.DrawPath(pen, clippedPath);
			}
			pen.Dispose();

			DrawSelection(args.Graphics, args.ClipRectangle, args.Selection, args.HighlightElementColor);

			if (args.DrawFlags)
			{
				DrawFlags(args.Graphics, args.ClipRectangle);
			}
		}

		public override bool HitTest(Point location)
		{
			GraphicsPath clippedPath = GraphicsPath;
			// Unfilled shapes hit only on their stroke; filled shapes hit anywhere inside.
			if (FillColor.IsEmpty)
			{
				using (Pen pen = new Pen(Color.Black, LINE_WIDTH))
				{
					return clippedPath.IsOutlineVisible(location, pen);
				}
			}
			else
			{
				return clippedPath.IsVisible(location);
			}
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		protected internal virtual void AlignWithPage()
		{
			// align bounding box
			if (BoundingBox.Width > 0 && BoundingBox.Height > 0)
			{
				// Step one squares near-square boxes. Example: width 1000 and height 1100 give a
				// ratio of about 0.91 and a diff of 25, and Inflate(25, -25) then yields 1050 by
				// 1050 around the same centre.
				double ratio = (double)BoundingBox.Width / (double)BoundingBox.Height;
				if (1.25 > ratio && ratio > 0.8)
				{
					int diff = (BoundingBox.Height - BoundingBox.Width) / 4;
					Rectangle boundingBox = BoundingBox;
					boundingBox.Inflate(diff, -diff);
					boundingBox.Height = boundingBox.Width;
					this.BoundingBox = boundingBox;
				}
			}

			// align with another shape
			lock (SyncRoot)
			{
				// Step two copies the width or height of any other non-line shape within the 0.8
				// to 1.25 ratio. Later shapes in the list win, because each pass starts from the
				// updated box.
				foreach (DrawElement element in Page.DrawElements)
				{
					if (element != this && element is ShapeElement && !(element is LineElement))
					{
						// see if the width or height can be set to the other shape
						Rectangle other = element.BoundingBox;
						Rectangle bounds = BoundingBox;
						// A zero width makes this ratio infinite or NaN, so that side is never
						// copied.
						double ratio = (double)other.Width / (double)bounds.Width;
						if (1.25 > ratio && ratio > 0.8)
						{
							bounds.Width = other.Width;
						}
						ratio = (double)other.Height / (double)bounds.Height;
						if (1.25 > ratio && ratio > 0.8)
						{
							bounds.Height = other.Height;
						}
						this.BoundingBox = bounds;
					}
				}
			}

			// Step three works on the top-left and bottom-right corners. Each moves to the nearest
			// snap point of another shape when that point lies within 300 on both axes; otherwise
			// each axis snaps separately to a page line within SNAP_DISTANCE.
			Point from = this.BoundingBox.Location;
			Point to = new Point(this.BoundingBox.Right, this.BoundingBox.Bottom);
			bool aligned1 = false;
			bool aligned2 = false;
			Point snapPoint;

			// set origin to closest snap point
			snapPoint = FindSnapShapePosition(from);
			if (Math.Abs(snapPoint.X - from.X) < 300 && Math.Abs(snapPoint.Y - from.Y) < 300)
			{
				from.X = snapPoint.X;
				from.Y = snapPoint.Y;
				aligned1 = true;
			}

			// set end to closest snap point
			snapPoint = FindSnapShapePosition(to);
			if (Math.Abs(snapPoint.X - to.X) < 300 && Math.Abs(snapPoint.Y - to.Y) < 300)
			{
				to.X = snapPoint.X;
				to.Y = snapPoint.Y;
				aligned2 = true;
			}

			if (!aligned1)
			{
				// align origin with horzontal/vertial lines
				snapPoint = FindSnapPagePosition(from);
				if (Math.Abs(from.X - snapPoint.X) < SNAP_DISTANCE)
				{
					from.X = snapPoint.X;
				}
				if (Math.Abs(from.Y - snapPoint.Y) < SNAP_DISTANCE)
				{
					from.Y = snapPoint.Y;
				}
			}

			if (!aligned2)
			{
				// align end with horzontal/vertial lines
				snapPoint = FindSnapPagePosition(to);
				if (Math.Abs(to.X - snapPoint.X) < SNAP_DISTANCE)
				{
					to.X = snapPoint.X;
				}
				if (Math.Abs(to.Y - snapPoint.Y) < SNAP_DISTANCE)
				{
					to.Y = snapPoint.Y;
				}
			}

			// The box is rebuilt from the two corners, so snapping can change its size as well as
			// its position.
			BoundingBox = Rectangle.FromLTRB(from.X, from.Y, to.X, to.Y);
		}

		public virtual GraphicsPath GraphicsPath
		{
			get
			{
				// The base path is empty, and Draw skips it because its bounds have no size.
				return new GraphicsPath();
			}
		}

		internal Point FindSnapShapePosition(Point point)
		{
			// Starts at Int32.MinValue on both axes and is returned unchanged when no other shape
			// offers a snap point; each candidate replaces it when closer to point.
			Point snap = new Point(System.Int32.MinValue, System.Int32.MinValue);
			lock (SyncRoot)
			{
				foreach (DrawElement element in Page.DrawElements)
				{
					if (element != this && element is ShapeElement)
					{
						Point[] elementSnaps = (element as ShapeElement).GetSnapPoints();
						foreach (Point elementSnap in elementSnaps)
						{
							if (Distance(elementSnap, point) < Distance(point, snap))
							{
								snap = elementSnap;
							}
						}
					}
				}
			}
			return snap;
		}

		internal Point FindSnapPagePosition(Point point)
		{
			Point snap = new Point(System.Int32.MinValue, System.Int32.MinValue);

			// Each axis is handled on its own: before the first ruled line it snaps to that line,
			// otherwise it rounds to the nearest line. Example: before 200, between 500 and X 1300
			// give 200 + round(2.2) * 500 = 1200. Math.Round rounds halves to even, and with zero
			// spacing the axis keeps Int32.MinValue.
			if (point.X < Page.Stationery.VerticalLineSpaceBefore)
			{
				snap.X = Page.Stationery.VerticalLineSpaceBefore;
			}
			else if (Page.Stationery.VerticalLineSpaceBetween > 0)
			{
				snap.X = Page.Stationery.VerticalLineSpaceBefore +
					(int)(Math.Round((double)(point.X - Page.Stationery.VerticalLineSpaceBefore) /
					Page.Stationery.VerticalLineSpaceBetween) * Page.Stationery.VerticalLineSpaceBetween);
			}

			if (point.Y < Page.Stationery.HorizontalLineSpaceBefore)
			{
				snap.Y = Page.Stationery.HorizontalLineSpaceBefore;
			}
			else if (Page.Stationery.HorizontalLineSpaceBetween > 0)
			{
				snap.Y = Page.Stationery.HorizontalLineSpaceBefore +
					(int)(Math.Round((double)(point.Y - Page.Stationery.HorizontalLineSpaceBefore) /
					Page.Stationery.HorizontalLineSpaceBetween) * Page.Stationery.HorizontalLineSpaceBetween);
			}

			return snap;
		}

		internal void SaveBaseAttributes(XmlWriter xml)
		{
			lock (SyncRoot)
			{
				xml.WriteAttributeString("x", BoundingBox.X.ToString(System.Globalization.CultureInfo.InvariantCulture));
				xml.WriteAttributeString("y", BoundingBox.Y.ToString(System.Globalization.CultureInfo.InvariantCulture));
				xml.WriteAttributeString("width", BoundingBox.Width.ToString(System.Globalization.CultureInfo.InvariantCulture));
				xml.WriteAttributeString("height", BoundingBox.Height.ToString(System.Globalization.CultureInfo.InvariantCulture));
				// Colours are written as HTML colour strings; fillColor is left out when empty,
				// which matches the load default.
				xml.WriteAttributeString("lineColor", ColorTranslator.ToHtml(LineColor));
				if (FillColor != Color.Empty)
				{
					xml.WriteAttributeString("fillColor", ColorTranslator.ToHtml(FillColor));
				}
			}
		}

		internal static void LoadBaseAttributes(ShapeElement shape, XmlReader xml)
		{
			Rectangle bounds = Rectangle.Empty;
			Color lineColor = Color.Black;
			Color fillColor = Color.Empty;
			// Missing attributes keep the defaults (zero box fields, black line, no fill), and
			// unknown names are ignored.
			while (xml.MoveToNextAttribute())
			{
				switch (xml.Name)
				{
					case "x":
						bounds.X = Convert.ToInt32(xml.Value, System.Globalization.CultureInfo.InvariantCulture);
						break;
					case "y":
						bounds.Y = Convert.ToInt32(xml.Value, System.Globalization.CultureInfo.InvariantCulture);
						break;
					case "width":
						bounds.Width = Convert.ToInt32(xml.Value, System.Globalization.CultureInfo.InvariantCulture);
						break;
					case "height":
						bounds.Height = Convert.ToInt32(xml.Value, System.Globalization.CultureInfo.InvariantCulture);
						break;
					case "lineColor":
						lineColor = ColorTranslator.FromHtml(xml.Value);
						break;
					case "fillColor":
						fillColor = ColorTranslator.FromHtml(xml.Value);
						break;
				}
			}
			shape.BoundingBox = bounds;
			shape.LineColor = lineColor;
			shape.FillColor = fillColor;
		}

		private double Distance(Point a, Point b)
		{
			// Plain Euclidean distance between two points.
			return Math.Sqrt(Math.Pow(a.Y - b.Y, 2) + Math.Pow(a.X - b.X, 2));
		}
	}
}
