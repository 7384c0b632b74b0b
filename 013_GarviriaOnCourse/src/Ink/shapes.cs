/*
 * Defines the drawable shapes of a note page: rectangle, ellipse, diamond, triangle, star, line
 * and a temporary fill shape, each deriving from ShapeElement. Every shape reads and writes its
 * own XML element. Each builds a GraphicsPath from its bounding box for drawing and hit testing,
 * lists snap points, and returns a copy of itself. A line keeps its two endpoints and its bounding
 * box in step, so moving an endpoint resizes the box and resizing the box moves the endpoints. The
 * file also holds stroke selections compared by stroke id and the event arguments that carry a
 * selection to listeners.
 */
namespace Garviria.OnCourse.Ink {
	using System;
	using System.Xml;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Globalization;
	using Microsoft.Ink;

	/// <summary>
	/// Represent a rectangle shape.
	/// </summary>
	public class RectangleElement : ShapeElement {
		/// <summary>Constructs a new rectangle shape.</summary>
		public RectangleElement(Page page, System.Drawing.Rectangle boundingBox)
			: base(page, boundingBox) {
		}

		/// <summary>Constructs a new rectangle shape.</summary>
		public RectangleElement()
			: this(null, Rectangle.Empty) {
		}
		/// <summary>Loads a rectangle shape from an XML file.</summary>
		public static RectangleElement FromXml(Page page, System.Xml.XmlReader xml) {
			// The shape starts with an empty box, and LoadBaseAttributes then fills in the shared
			// attributes from the reader's current element.
			RectangleElement rec = new RectangleElement(page, Rectangle.Empty);
			LoadBaseAttributes(rec, xml);
			Flags flags = null;
			// Reading attributes leaves the reader on an attribute node, so it must return to the
			// element before IsEmptyElement and Read mean anything.
			xml.MoveToElement();
			if (!xml.IsEmptyElement) {
				xml.Read();
				// Child nodes are consumed until the element's own end tag. Each pass must advance
				// the reader, either through LoadFlags or through Skip, or the loop would never
				// end.
				while (xml.NodeType != XmlNodeType.EndElement) {
					if ((xml.NodeType == XmlNodeType.Element) && (xml.Name == "flags")) {
						// If several flags children appear, the last one read is the one applied.
						flags = LoadFlags(xml);					
					} else {
						xml.Skip();
					}
				}
			}
			if (flags != null) {
				rec.SetFlags(flags);
			}
			// Skip moves past the end tag, or past the whole element when it was empty, and leaves
			// the reader on the next sibling for the caller.
			xml.Skip();
			return rec;
		}
		/// <summary>Returns the vertices on the rectangle.</summary>
		public override Point[] GetSnapPoints() {
			// Eight points, clockwise from the top-left corner: corners alternating with edge
			// midpoints. Integer division rounds the midpoints down, so a box at X 0 and 1001 wide
			// gives a top midpoint at X 500.
			lock (SyncRoot) {
				return new Point[]{
									  new Point(BoundingBox.Left, BoundingBox.Top),
									  new Point(BoundingBox.Left+BoundingBox.Width/2, BoundingBox.Top),
									  new Point(BoundingBox.Right, BoundingBox.Top),
									  new Point(BoundingBox.Right, BoundingBox.Top+BoundingBox.Height/2),
									  new Point(BoundingBox.Right, BoundingBox.Bottom),
									  new Point(BoundingBox.Left+BoundingBox.Width/2, BoundingBox.Bottom),
									  new Point(BoundingBox.Left, BoundingBox.Bottom),
									  new Point(BoundingBox.Left, BoundingBox.Top+BoundingBox.Height/2)
								  };
			}
		}
		/// <summary>Returns a GraphicsPath that may be used to draw the shape or
		/// to perform hit testing for the shape.</summary>
		/// <remarks><c>GraphicsPath</c> is inherently unthread-safe.</remarks>
		public override GraphicsPath GraphicsPath {
			get {
				GraphicsPath gp = new GraphicsPath();
				// Rectangle is a struct, so this copy can be shrunk without changing the element's
				// own box.
				Rectangle boundingBox = BoundingBox;
				// Every shape path is drawn 50 units inside the stored box on each side. A box at
				// (0,0) sized 1000 by 600 yields a path at (50,50) sized 900 by 500, while snap
				// points still use the full box.
				boundingBox.Inflate(-50, -50);
				gp.AddRectangle(boundingBox);
				return gp;
			}
		}
		/// <summary>Saves the shape to an XML file.</summary>
		public override void Save(XmlWriter xml) {
			lock (SyncRoot) {
				// The element name is what a loader uses to pick the shape type. The child flags
				// element is written after the base attributes, the order FromXml expects.
				xml.WriteStartElement("rectangle");
				SaveBaseAttributes(xml);
				SaveFlags(xml);
				xml.WriteEndElement();
			}
		}
		/// <summary>Returns a new copy of the shape.</summary>
		public override object Clone() {
			// The copy carries over the page, bounding box, both colours and the flags.
			RectangleElement rec = new RectangleElement(Page, BoundingBox) {
				LineColor = LineColor,
				FillColor = FillColor
			};
			rec.SetFlags(GetFlags());
			return rec;
		}
	}

	/// <summary>Represents an ellipse shape.</summary>
	public class EllipseElement : ShapeElement {
		/// <summary>Constructs a new ellipse shape.</summary>
		public EllipseElement(Page page, System.Drawing.Rectangle boundingBox) : base(page, boundingBox) {
		}
		/// <summary>Constructs a new ellipse shape.</summary>
		public EllipseElement() : this(null, Rectangle.Empty) {
		}
		/// <summary>Loads an ellipse shape from an XML file.</summary>
		public static EllipseElement FromXml(Page page, System.Xml.XmlReader xml) {
			// Uses the same read pattern as the rectangle loader: base attributes, an optional
			// flags child, then a Skip past the element.
			EllipseElement ellipse = new EllipseElement(page, Rectangle.Empty);
			LoadBaseAttributes(ellipse, xml);
			Flags flags = null;
			xml.MoveToElement();
			if (!xml.IsEmptyElement) {
				xml.Read();
				while (xml.NodeType != XmlNodeType.EndElement) {
					if ((xml.NodeType == XmlNodeType.Element) && (xml.Name == "flags")) {
						flags = LoadFlags(xml);
					} else {
						xml.Skip();
					}
				}
			}
			if (flags != null) {
				ellipse.SetFlags(flags);
			}
			xml.Skip();
			return ellipse;
		}
		/// <summary>Returns the vertices on the ellipse.</summary>
		public override Point[] GetSnapPoints() {
			lock (SyncRoot) {
				// The four points where the ellipse meets its box: top, right, bottom and left
				// edge midpoints.
				return new Point[]{
									  new Point(BoundingBox.Left+BoundingBox.Width/2, BoundingBox.Top),
									  new Point(BoundingBox.Right, BoundingBox.Top+BoundingBox.Height/2),
									  new Point(BoundingBox.Left+BoundingBox.Width/2, BoundingBox.Bottom),
									  new Point(BoundingBox.Left, BoundingBox.Top+BoundingBox.Height/2)
								  };
			}
		}
		/// <summary>Returns a GraphicsPath that may be used to draw the shape or
		/// to perform hit testing for the shape.</summary>
		/// <remarks><c>GraphicsPath</c> is inherently unthread-safe.</remarks>
		public override GraphicsPath GraphicsPath {
			get {
				GraphicsPath gp = new GraphicsPath();
				Rectangle boundingBox = BoundingBox;
				boundingBox.Inflate(-50, -50);
				gp.AddEllipse(boundingBox);
				return gp;
			}
		}
		/// <summary>Saves the shape to an XML file.</summary>
		public override void Save(XmlWriter xml) {
			lock (SyncRoot) {
				xml.WriteStartElement("ellipse");
				SaveBaseAttributes(xml);
				SaveFlags(xml);
				xml.WriteEndElement();
			}
		}
		/// <summary>Returns a new copy of the shape.</summary>
		public override object Clone() {
			EllipseElement ellipse = new EllipseElement(Page, BoundingBox) {
				LineColor = LineColor,
				FillColor = FillColor
			};
			ellipse.SetFlags(GetFlags());
			return ellipse;
		}
	}
	/// <summary>Represents a diamond shape.</summary>
	public class DiamondElement : ShapeElement {
		/// <summary>Constructs a new diamond shape.</summary>
		public DiamondElement(Page page, System.Drawing.Rectangle boundingBox) : base(page, boundingBox) {
		}
		/// <summary>Constructs a new diamond shape.</summary>
		public DiamondElement() : this(null, Rectangle.Empty) {
		}
		/// <summary>Loads a diamond shape from an XML file.</summary>
		public static DiamondElement FromXml(Page page, System.Xml.XmlReader xml) {
			DiamondElement diamond = new DiamondElement(page, Rectangle.Empty);
			LoadBaseAttributes(diamond, xml);
			Flags flags = null;
			xml.MoveToElement();
			if (!xml.IsEmptyElement) {
				xml.Read();
				while (xml.NodeType != XmlNodeType.EndElement) {
					if ((xml.NodeType == XmlNodeType.Element) && (xml.Name == "flags")) {
						flags = LoadFlags(xml);
					} else {
						xml.Skip();
					}
				}
			}
			if (flags != null) {
				diamond.SetFlags(flags);
			}
			xml.Skip();
			return diamond;
		}
		/// <summary>Returns the vertices on the diamond.</summary>
		public override Point[] GetSnapPoints() {
			lock (SyncRoot) {
				// The diamond's corners sit on the box's edge midpoints, so these snap points
				// match its drawn vertices but ignore the 50-unit inset of the path.
				return new Point[]{
									  new Point(BoundingBox.Left+BoundingBox.Width/2, BoundingBox.Top),
									  new Point(BoundingBox.Right, BoundingBox.Top+BoundingBox.Height/2),
									  new Point(BoundingBox.Left+BoundingBox.Width/2, BoundingBox.Bottom),
									  new Point(BoundingBox.Left, BoundingBox.Top+BoundingBox.Height/2)
								  };
			}
		}
		/// <summary>Returns a GraphicsPath that may be used to draw the shape or
		/// to perform hit testing for the shape.</summary>
		/// <remarks><c>GraphicsPath</c> is inherently unthread-safe.</remarks>
		public override GraphicsPath GraphicsPath {
			get {
				Rectangle boundingBox = BoundingBox;
				boundingBox.Inflate(-50, -50);
				GraphicsPath gp = new GraphicsPath();
				// The polygon goes left, top, right, bottom around the inset box.
				Point[] points = new Point[]{
				   new Point(boundingBox.Left, boundingBox.Top+boundingBox.Height/2),
				   new Point(boundingBox.Left+boundingBox.Width/2, boundingBox.Top),
				   new Point(boundingBox.Right, boundingBox.Top+boundingBox.Height/2),
				   new Point(boundingBox.Left+boundingBox.Width/2, boundingBox.Bottom)
							   };
				gp.AddPolygon(points);
				// Closing the figure joins the last vertex back to the first, so fills and hit
				// tests treat the shape as a closed outline.
				gp.CloseFigure();
				return gp;
			}
		}
		/// <summary>Saves the shape to an XML file.</summary>
		public override void Save(XmlWriter xml) {
			lock (SyncRoot) {
				xml.WriteStartElement("diamond");
				SaveBaseAttributes(xml);
				SaveFlags(xml);
				xml.WriteEndElement();
			}
		}
		/// <summary>Returns a new copy of the shape.</summary>
		public override object Clone() {
			DiamondElement diamond = new DiamondElement(Page, BoundingBox) {
				LineColor = LineColor,
				FillColor = FillColor
			};
			diamond.SetFlags(GetFlags());
			return diamond;
		}
	}

	/// <summary>Represents a triangle shape.</summary>
	public class TriangleElement : ShapeElement {
		/// <summary>
		/// IsoscelesUp is the default, and Save omits the type attribute for it, so a file without
		/// the attribute loads back as this value.
		/// </summary>
		private TriangleType fType = TriangleType.IsoscelesUp;

		/// <summary>Constructs a new triangle shape.</summary>
		public TriangleElement(Page page, System.Drawing.Rectangle boundingBox, TriangleType type) : base(page, boundingBox) {
			fType = type;
		}

		/// <summary>Constructs a new triangle shape.</summary>
		public TriangleElement(TriangleType type) : this(null, Rectangle.Empty, type) {
		}

		/// <summary>Gets or sets the triangle type.</summary>
		public TriangleType Type {
			get {
				lock (SyncRoot) {
					return fType;
				}
			}
			set {
				lock (SyncRoot) {
					fType = value;
				}
			}
		}
		/// <summary>Returns the vertices on the triangle.</summary>
		public override Point[] GetSnapPoints() {
			lock (SyncRoot) {
				// An upward triangle snaps at its apex and along its base: right corner, base
				// midpoint and left corner. Any other type is treated as the inverted form, with
				// the base on top and the apex at the bottom middle.
				if (fType == TriangleType.IsoscelesUp) {
					return new Point[]{
										  new Point(BoundingBox.Left+BoundingBox.Width/2, BoundingBox.Top),
										  new Point(BoundingBox.Right, BoundingBox.Bottom),
										  new Point(BoundingBox.Left+BoundingBox.Width/2, BoundingBox.Bottom),
										  new Point(BoundingBox.Left, BoundingBox.Bottom)
									  };
				} else {
					return new Point[]{
										  new Point(BoundingBox.Left, BoundingBox.Top),
										  new Point(BoundingBox.Left+BoundingBox.Width/2, BoundingBox.Top),
										  new Point(BoundingBox.Right, BoundingBox.Top),
										  new Point(BoundingBox.Left+BoundingBox.Width/2, BoundingBox.Bottom)
									  };
				}
			}
		}
		/// <summary>Loads a triangle shape from an XML file.</summary>
		public static TriangleElement FromXml(Page page, System.Xml.XmlReader xml) {
			TriangleElement triangle = new TriangleElement(page, Rectangle.Empty, TriangleType.IsoscelesUp);
			LoadBaseAttributes(triangle, xml);
			xml.MoveToFirstAttribute();
			// Looks for a type attribute among the attributes it steps through. Enum.Parse throws
			// when the text names no TriangleType member.
			while (xml.MoveToNextAttribute()) {
				switch (xml.Name) {
					case "type":
						triangle.Type = (TriangleType)Enum.Parse(typeof(TriangleType), xml.Value);
						break;
				}
			}
			Flags flags = null;
			xml.MoveToElement();
			if (!xml.IsEmptyElement) {
				xml.Read();
				while (xml.NodeType != XmlNodeType.EndElement) {
					if ((xml.NodeType == XmlNodeType.Element) && (xml.Name == "flags")) {
						flags = LoadFlags(xml);
					} else {
						xml.Skip();
					}
				}
			}
			if (flags != null) {
				triangle.SetFlags(flags);
			}
			xml.Skip();
			return triangle;
		}
		/// <summary>Returns a GraphicsPath that may be used to draw the shape or
		/// to perform hit testing for the shape.</summary>
		/// <remarks><c>GraphicsPath</c> is inherently unthread-safe.</remarks>
		public override GraphicsPath GraphicsPath {
			get {
				Rectangle boundingBox = BoundingBox;
				boundingBox.Inflate(-50, -50);
				GraphicsPath gp = new GraphicsPath();
				Point[] points;
				// Both forms span the full inset width and height. An upward triangle has its base
				// on the bottom edge; the other form has its base on the top edge.
				if (fType == TriangleType.IsoscelesUp) {
					points = new Point[]{
											new Point(boundingBox.Left, boundingBox.Bottom),
											new Point(boundingBox.Left+boundingBox.Width/2, boundingBox.Top),
											new Point(boundingBox.Right, boundingBox.Bottom)
										};
				} else {
					points = new Point[]{
											new Point(boundingBox.Left, boundingBox.Top),
											new Point(boundingBox.Right, boundingBox.Top),
											new Point(boundingBox.Left+boundingBox.Width/2, boundingBox.Bottom)
										};
				}
				gp.AddPolygon(points);
				gp.CloseFigure();
				return gp;
			}
		}
		/// <summary>Saves the shape to an XML file.</summary>
		public override void Save(XmlWriter xml) {
			lock (SyncRoot) {
				xml.WriteStartElement("triangle");
				SaveBaseAttributes(xml);
				// Writing the type only when it differs from the default keeps the common case
				// short, and it matches the default that FromXml assumes.
				if (fType != TriangleType.IsoscelesUp)
					xml.WriteAttributeString("type", fType.ToString());
				SaveFlags(xml);
				xml.WriteEndElement();
			}
		}
		/// <summary>Returns a new copy of the shape.</summary>
		public override object Clone() {
			TriangleElement triangle = new TriangleElement(Page, BoundingBox, Type) {
				LineColor = LineColor,
				FillColor = FillColor
			};
			triangle.SetFlags(GetFlags());
			return triangle;
		}
	}

	/// <summary>
	/// Represent a star shape.
	/// </summary>
	public class StarElement : ShapeElement {
		/// <summary>Constructs a new star shape.</summary>
		public StarElement(Page page, System.Drawing.Rectangle boundingBox)
			: base(page, boundingBox) {
		}

		/// <summary>Constructs a new star shape.</summary>
		public StarElement()
			: this(null, Rectangle.Empty) {
		}
		/// <summary>Loads a star shape from an XML file.</summary>
		public static StarElement FromXml(Page page, System.Xml.XmlReader xml) {
			StarElement star = new StarElement(page, Rectangle.Empty);
			LoadBaseAttributes(star, xml);
			Flags flags = null;
			xml.MoveToElement();
			if (!xml.IsEmptyElement) {
				xml.Read();
				while (xml.NodeType != XmlNodeType.EndElement) {
					if ((xml.NodeType == XmlNodeType.Element) && (xml.Name == "flags")) {
						flags = LoadFlags(xml);					
					} else {
						xml.Skip();
					}
				}
			}
			if (flags != null) {
				star.SetFlags(flags);
			}
			xml.Skip();
			return star;
		}
		/// <summary>Returns the vertices on the star.</summary>
		public override Point[] GetSnapPoints() {
			lock (SyncRoot) {
				// The five outer points lie at 0, 72, 144, 216 and 288 degrees measured clockwise
				// from straight up.
				double spikeAngle = Math.PI/5.0;
				Point[] vertices = new Point[5];
				// These radii are chosen so the star touches the box. At 144 degrees the offset is
				// height times cos 36, so the lowest points land on Top plus height times (1 + cos
				// 36), which is the bottom edge. The X radius times sin 72 equals half the width.
				// For a 1000 by 1000 box at the origin, height is about 553 and width about 526,
				// which puts the top point at (500,0) and the right point near (1000,382).
				double height = BoundingBox.Height/(1.0 + Math.Cos(spikeAngle));
				double width = BoundingBox.Width/(Math.Cos(spikeAngle/2.0)*2.0);
				// The centre sits one vertical radius below the top, not at the middle of the box,
				// because the star's points reach farther up than down.
				PointF center = new PointF(BoundingBox.Left+BoundingBox.Width/2, (float)(BoundingBox.Top+height));
  
				// The int casts truncate toward zero, so vertices can fall up to one unit short of
				// the exact geometry.
				for(int i = 0; i < 5; i++)
					vertices[i] = new Point((int)(center.X + Math.Sin(spikeAngle*i*2)*width),
						(int)(center.Y - Math.Cos(spikeAngle*i*2)*height));
				return vertices;
			}
		}
		/// <summary>Returns a GraphicsPath that may be used to draw the shape or
		/// to perform hit testing for the shape.</summary>
		/// <remarks><c>GraphicsPath</c> is inherently unthread-safe.</remarks>
		public override GraphicsPath GraphicsPath {
			get {
				Rectangle boundingBox = BoundingBox;
				boundingBox.Inflate(-50, -50);
				GraphicsPath gp = new GraphicsPath();
				double spikeAngle = Math.PI/5.0;
				double height = boundingBox.Height/(1.0 + Math.Cos(spikeAngle));
				double width = boundingBox.Width/(Math.Cos(spikeAngle/2.0)*2.0);
				// Inner points use half of the outer radii, with the X radius paired with
				// mid_height and the Y radius with mid_width.
				double mid_height = width*0.5;
				double mid_width = height*0.5;
				PointF center = new PointF(boundingBox.Left+boundingBox.Width/2, (float)(boundingBox.Top+height));

				// Each segment runs from outer point i to the inner point at the odd angle after
				// it. GraphicsPath joins each new line to the end of the previous one, so the
				// figure traces outer, inner, outer and so on around the star.
				for( int i = 0; i < 5; i++ ) {
					gp.AddLine(
						(float)(center.X + Math.Sin(spikeAngle*i*2)*width),
						(float)(center.Y - Math.Cos(spikeAngle*i*2)*height),
						(float)(center.X + Math.Sin(spikeAngle*(i*2+1))*mid_height),
						(float)(center.Y - Math.Cos(spikeAngle*(i*2+1))*mid_width)
						);
				}
				// Closing the figure adds the last edge, from the fifth inner point back to the
				// top point.
				gp.CloseFigure();
				return gp;
			}
		}
		/// <summary>Saves the shape to an XML file.</summary>
		public override void Save(XmlWriter xml) {
			lock (SyncRoot) {
				xml.WriteStartElement("star");
				SaveBaseAttributes(xml);
				SaveFlags(xml);
				xml.WriteEndElement();
			}
		}
		/// <summary>Returns a new copy of the shape.</summary>
		public override object Clone() {
			StarElement star = new StarElement(Page, BoundingBox) {
				LineColor = LineColor,
				FillColor = FillColor
			};
			star.SetFlags(GetFlags());
			return star;
		}
	}

	/// <summary>Represents a line shape.</summary>
	/// <seealso cref="LineWnd">See LineWnd for creation interface.</seealso>
	public class LineElement : ShapeElement {
		/// <summary>
		/// Start and end live in the same coordinates as the bounding box, and the box is always
		/// rebuilt from them.
		/// </summary>
		private Point fStart = Point.Empty; // Starting point for a line
		private Point fEnd = Point.Empty; // End point for a line
		private bool fStartArrow = false;
		private bool fEndArrow = false;

		/// <summary>Constructs a new line shape.</summary>
		public LineElement(Page page, System.Drawing.Rectangle boundingBox) : base(page, boundingBox) {
		}

		/// <summary>Constructs a new line shape.</summary>
		public LineElement() : this(null, Rectangle.Empty) {
		}
		/// <summary>Gets or sets the bounding box.</summary>
		public override Rectangle BoundingBox {
			get {
				return base.BoundingBox;
			}
			set {
				// The old box must be read before Start and End change, because each of their
				// setters overwrites base.BoundingBox.
				Rectangle oldBoundingBox = base.BoundingBox;
				// Each endpoint moves to the matching corner of the new box. A line from the old
				// top-left to the old bottom-right stays a top-left to bottom-right line after a
				// resize.
				Point newStart = MapCorner(value, oldBoundingBox, Start);
				Point newEnd = MapCorner(value, oldBoundingBox, End);
				Start = newStart;
				End = newEnd;
				// This assignment comes last so the requested box replaces the interim boxes that
				// the Start and End setters computed.
				base.BoundingBox = value;
			}

		}
		/// <summary>Gets or sets the start point for the line.</summary>
		public Point Start { 
			get { 
				lock (SyncRoot) {
					return fStart;
				}
			} 
			set {
				lock (SyncRoot) {
					fStart = value;
					// The box is the smallest rectangle holding both endpoints. It writes
					// base.BoundingBox directly, which skips the override and so does not remap
					// the endpoints again.
					Rectangle box = Rectangle.FromLTRB(Math.Min(fStart.X, fEnd.X), 
						Math.Min(fStart.Y, fEnd.Y), Math.Max(fStart.X, fEnd.X), 
						Math.Max(fStart.Y, fEnd.Y));
					// A horizontal or vertical line would otherwise get a zero-sized box. For
					// Start (100,200) and End (100,500) the box becomes X 100, Y 200, width 1,
					// height 300.
					box.Width = Math.Max(box.Width, 1);
					box.Height = Math.Max(box.Height, 1);
					base.BoundingBox = box;
				}
			} 
		}
		/// <summary>Gets or sets the end point for the line.</summary>
		public Point End { 
			get { 
				lock (SyncRoot) {
					return fEnd; 
				}
			} 
			set {
				lock (SyncRoot) {
					fEnd = value;
					Rectangle box = Rectangle.FromLTRB(Math.Min(fStart.X, fEnd.X), 
						Math.Min(fStart.Y, fEnd.Y), Math.Max(fStart.X, fEnd.X), 
						Math.Max(fStart.Y, fEnd.Y));
					box.Width = Math.Max(box.Width, 1);
					box.Height = Math.Max(box.Height, 1);
					base.BoundingBox = box;
				}
			} 
		}
		/// <summary>Gets or sets whether the line has an arrow at the start.</summary>
		public bool StartArrow {
			get {
				lock (SyncRoot) {
					return fStartArrow;
				}
			} 
			set {
				lock (SyncRoot) {
					fStartArrow = value;
				}
			} 
		}
		/// <summary>Gets or sets a flag indicating whether the line has an arrow at the end.</summary>
		public bool EndArrow {
			get {
				lock (SyncRoot) {
					return fEndArrow;
				}
			} 
			set {
				lock (SyncRoot) {
					fEndArrow = value;
				}
			} 
		}


		/// <summary>Loads a line shape from an XML file.</summary>
		public static LineElement FromXml(Page page, System.Xml.XmlReader xml) {
			// Endpoints and arrows are collected into locals and applied afterwards, so the
			// bounding box is rebuilt from the final coordinates. An attribute that is absent
			// keeps the default of (0,0) or false.
			LineElement line = new LineElement(page, Rectangle.Empty);
			LoadBaseAttributes(line, xml);
			xml.MoveToFirstAttribute();
			Point start = line.Start;
			Point end = line.End;
			bool startArrow = line.StartArrow;
			bool endArrow = line.EndArrow;
			while (xml.MoveToNextAttribute()) {
				switch (xml.Name) {
					case "startX":
						// Coordinates are parsed with the invariant culture to match how Save
						// writes them; text that is not a number throws FormatException.
						start.X = int.Parse(xml.Value, CultureInfo.InvariantCulture);
						break;
					case "startY":
						start.Y = int.Parse(xml.Value, CultureInfo.InvariantCulture);
						break;
					case "endX":
						end.X = int.Parse(xml.Value, CultureInfo.InvariantCulture);
						break;
					case "endY":
						end.Y = int.Parse(xml.Value, CultureInfo.InvariantCulture);
						break;
					case "startArrow":
						startArrow = bool.Parse(xml.Value);
						break;
					case "endArrow":
						endArrow = bool.Parse(xml.Value);
						break;
				}
			}
			// Start is set before End, so the box briefly spans the new start and the old end
			// until End is set.
			line.Start = start;
			line.End = end;
			line.StartArrow = startArrow;
			line.EndArrow = endArrow;
			Flags flags = null;
			xml.MoveToElement();
			if (!xml.IsEmptyElement) {
				xml.Read();
				while (xml.NodeType != XmlNodeType.EndElement) {
					if ((xml.NodeType == XmlNodeType.Element) && (xml.Name == "flags")) {
						flags = LoadFlags(xml);
					} else {
						xml.Skip();
					}
				}
			}
			if (flags != null) {
				line.SetFlags(flags);
			}
			xml.Skip();
			return line;
		}
		/// <summary>Returns a GraphicsPath that may be used to draw the shape or
		/// to perform hit testing for the shape.</summary>
		/// <remarks><c>GraphicsPath</c> is inherently unthread-safe.</remarks>
		public override GraphicsPath GraphicsPath {
			get {
				GraphicsPath gp = new GraphicsPath();
				gp.AddLine(Start, End);
				return gp;
			}
		}
		/// <summary>Draws the shape on a graphics device.</summary>
		public override void Draw(DrawElementArgs args) {
			if (args.DrawFlags) {
				DrawHighlightFlags(args.Graphics, args.ClipRectangle);
			}

			// The pen is 100 units wide. AdjustableArrowCap sizes scale with pen width, so each
			// arrowhead is about three pen widths wide and tall.
			using (Pen pen = new Pen(LineColor, 100)) {
				if (fStartArrow) {
					using (AdjustableArrowCap startCap = new AdjustableArrowCap(3, 3)) {
						pen.CustomStartCap = startCap;
					}
				}
				if (fEndArrow) {
					using (AdjustableArrowCap endCap = new AdjustableArrowCap(3, 3)) {
						pen.CustomEndCap = endCap;
					}
				}
				// The line is drawn from Start and End instead of the GraphicsPath or box, so arrow
				// caps point along the line's own direction.
				args.Graphics.DrawLine( pen, Start, End );
			}

			// Layer order is highlight flags, then the line, then the selection marks, then the
			// flags on top.
			DrawSelection(args.Graphics, args.ClipRectangle, args.Selection, args.HighlightElementColor);

			if (args.DrawFlags) {
				DrawFlags(args.Graphics, args.ClipRectangle);
			}

		}
		/// <summary>Saves the shape to an XML file.</summary>
		public override void Save(XmlWriter xml) {
			lock (SyncRoot) {
				xml.WriteStartElement("line");
				SaveBaseAttributes(xml);
				xml.WriteAttributeString("startX", fStart.X.ToString(CultureInfo.InvariantCulture));
				xml.WriteAttributeString("startY", fStart.Y.ToString(CultureInfo.InvariantCulture));
				xml.WriteAttributeString("endX", fEnd.X.ToString(CultureInfo.InvariantCulture));
				xml.WriteAttributeString("endY", fEnd.Y.ToString(CultureInfo.InvariantCulture));
				// Arrow attributes are written only when true, which matches the false default
				// that FromXml uses when they are absent.
				if(fStartArrow)
					xml.WriteAttributeString("startArrow", fStartArrow.ToString(CultureInfo.InvariantCulture));
				if(fEndArrow)
					xml.WriteAttributeString("endArrow", fEndArrow.ToString(CultureInfo.InvariantCulture));
				SaveFlags(xml);
				xml.WriteEndElement();
			}
		}

		/// <summary>Returns the vertices on the line.</summary>
		public override Point[] GetSnapPoints() {
			lock (SyncRoot) {
				// A line snaps only at its two endpoints.
				return new Point[] {fStart, fEnd};
			}
		}
		/// <summary>Aligns the line with nearby geometry on the page.</summary>
		protected internal override void AlignWithPage() {
			// Works on local copies and assigns Start and End only at the end, so the bounding box
			// is rebuilt once from the adjusted points.
			Point start = Start;
			Point end = End;
			bool alignedStart = false;
			bool alignedEnd = false;
			Point snapVertice;
			if (!alignedStart) {
				snapVertice = FindSnapShapePosition(start);
				// Snapping to another shape's point needs both axes within 150 units and moves
				// both coordinates. For example, an endpoint at (1000,1000) with a shape point at
				// (1100,950) moves to (1100,950).
				if ((Math.Abs(snapVertice.X - start.X) < 150) &&
					(Math.Abs(snapVertice.Y - start.Y) < 150)) {
					start.X = snapVertice.X;
					start.Y = snapVertice.Y;
					alignedStart = true;
				}
			}
			if (!alignedEnd) {
				snapVertice = FindSnapShapePosition(end);
				if ((Math.Abs(snapVertice.X - end.X) < 150) &&
					(Math.Abs(snapVertice.Y - end.Y) < 150)) {
					end.X = snapVertice.X;
					end.Y = snapVertice.Y;
					alignedEnd = true;
				}
			}
			// An endpoint that found no shape point tries page geometry instead, and each axis
			// snaps on its own. Either axis snapping marks the endpoint as aligned.
			if (!alignedStart) {
				snapVertice = FindSnapPagePosition(start);
				if (Math.Abs(snapVertice.X - start.X) < 150) {
					start.X = snapVertice.X;
					alignedStart = true;
				}
				if (Math.Abs(snapVertice.Y - start.Y) < 150) {
					start.Y = snapVertice.Y;
					alignedStart = true;
				}
			}
			if (!alignedEnd) {
				snapVertice = FindSnapPagePosition(end);
				if (Math.Abs(snapVertice.X - end.X) < 150) {
					end.X = snapVertice.X;
					alignedEnd = true;
				}
				if (Math.Abs(snapVertice.Y - end.Y) < 150) {
					end.Y = snapVertice.Y;
					alignedEnd = true;
				}
			}
			// Atan2 of dy and dx gives the direction of the line. Adding 2π maps negative results
			// into the range 0 to 2π.
			double angle = Math.Atan2(end.Y-start.Y, end.X-start.X);
			if (angle < 0) angle += 2*Math.PI;
			// This divides the circle into 32 steps of 11.25 degrees. Only directions within 5.625
			// degrees of horizontal, vertical or diagonal reach a case, and every other direction
			// leaves the points as they were.
			switch ((int)Math.Round(angle/Math.PI*16)) {
				// For a near-horizontal line, 0 and 32 both mean rightward and 16 means leftward.
				// With no endpoint snapped, both Y values take their integer mean: (0,0) to
				// (1000,50) gives about 0.25 steps, rounds to 0, and both Y values become 25.
				// Otherwise the free endpoint copies the Y of the snapped one.
				case 0: case 16: case 32:
					if (!alignedStart && !alignedEnd) {
						end.Y = start.Y = (start.Y+end.Y)/2;
					} else if (!alignedStart) {
						start.Y = end.Y;
					} else if (!alignedEnd) {
						end.Y = start.Y;
					}
					break;
				// Near-vertical lines, downward at 8 and upward at 24, are straightened the same
				// way using X.
				case 8: case 24:
					if (!alignedStart && !alignedEnd) {
						start.X = end.X = (start.X+end.X)/2;
					} else if (!alignedStart) {
						start.X = end.X;
					} else if (!alignedEnd) {
						end.X = start.X;
					}
					break;
				// Directions 4 and 20 are the diagonals where dx and dy share a sign. The free
				// endpoint is moved along its shorter axis so that dy equals dx. For (0,0) to
				// (1000,950) the direction is about 3.87 steps, rounds to 4, and the end becomes
				// (1000,1000).
				case 4: case 20:
					if  (Math.Abs(end.X-start.X) > Math.Abs(end.Y-start.Y)) {
						if (!alignedEnd) {
							// The end point is preferred. The start is adjusted only when the end
							// has already snapped; when both have snapped, neither moves.
							end.Y = start.Y+end.X-start.X;
						} else if (!alignedStart) {
							start.Y = end.Y+start.X-end.X;
						}
					} else {
						if (!alignedEnd) {
							end.X = start.X+end.Y-start.Y;
						} else if (!alignedStart) {
							start.X = end.X+start.Y-end.Y;
						}
					}
					break;
				// Directions 12 and 28 are the other diagonal, where dy equals minus dx, and the
				// same preference for moving the end applies.
				case 12: case 28:
					if  (Math.Abs(end.X-start.X) > Math.Abs(end.Y-start.Y)) {
						if (!alignedEnd) {
							end.Y = start.Y-end.X+start.X;
						} else if (!alignedStart) {
							start.Y = end.Y-start.X+end.X;
						}
					} else {
						if (!alignedEnd) {
							end.X = start.X-end.Y+start.Y;
						} else if (!alignedStart) {
							start.X = end.X-start.Y+end.Y;
						}
					}
					break;
			}
			// Assigning through the properties rebuilds the bounding box from the adjusted
			// endpoints.
			Start = start;
			End = end;
		}
		private Point MapCorner(Rectangle newRectangle, Rectangle oldRectangle, Point oldPoint) {
			// Only an exact match with the top-left, top-right or bottom-right corner is
			// recognised. Any other point, including the bottom-left corner, maps to the new
			// bottom-left corner.
			if (oldPoint == new Point(oldRectangle.Left, oldRectangle.Top)) return new Point(newRectangle.Left, newRectangle.Top);
			else if (oldPoint == new Point(oldRectangle.Right, oldRectangle.Top)) return new Point(newRectangle.Right, newRectangle.Top);
			else if (oldPoint == new Point(oldRectangle.Right, oldRectangle.Bottom)) return new Point(newRectangle.Right, newRectangle.Bottom);
			else return new Point(newRectangle.Left, newRectangle.Bottom);
		}
		/// <summary>Returns a new copy of the shape.</summary>
		public override object Clone() {
			// The box is passed to the constructor and Start and End are then set, so the copy's
			// box is rebuilt from the copied endpoints.
			LineElement line = new LineElement(Page, BoundingBox) {
				LineColor = LineColor,
				FillColor = FillColor,
				Start = Start,
				End = End,
				StartArrow = StartArrow,
				EndArrow = EndArrow
			};
			line.SetFlags(GetFlags());
			return line;
		}
	}
	/// <summary>Represent a temporary shape.</summary>
	internal class FillElement : ShapeElement {
		/// <summary>Constructs a shape that fills the window.</summary>
		public FillElement(Page page, Rectangle boundingBox) : base(page, boundingBox) {
		}
		/// <summary>Throws an <c>InvalidOperationException</c>.</summary>
		public override void Draw(DrawElementArgs args) {
			// A fill shape exists only as a temporary region and cannot be drawn or saved; callers
			// must not hand it to drawing or saving code.
			throw new InvalidOperationException("FillShape is a temporary shape");
		}
		/// <summary>Throws an <c>InvalidOperationException</c>.</summary>
		public override void Save(XmlWriter xml) {
			throw new InvalidOperationException("FillShape is a temporary shape");
		}
		/// <summary>Returns a new copy of the shape.</summary>
		public override object Clone() {
			// The copy keeps only the page and the box, since this shape has no other state.
			return new FillElement(Page, BoundingBox);
		}
	}
	/// <summary>Encapsulates the concept of a selection of page contents.</summary>
	public class Selection {
		/// <summary>Constructs an empty <see cref="Selection" />.</summary>
		protected Selection() {
		}
		/// <summary>Constructs an empty <see cref="Selection" />.</summary>
		public static Selection CreateSelection() {
			return new Selection();
		}
		/// <summary>Returns whether the selection is empty.</summary>
		public virtual bool IsEmpty {
			get {
				// The base selection holds nothing, so it always reports empty.
				return true;
			}
		}
		/// <summary>Compares the selection to another object.</summary>
		public override bool Equals(object obj) {
			// Any Selection instance, including a StrokeSelection, compares equal to a base
			// selection.
			if (obj is Selection) {
				return true;
			}
			else
				return false;
		}
		/// <summary>Returns a hash code for the selection.</summary>
		public override int GetHashCode() {
			// A constant hash code agrees with Equals, which treats all base selections as equal.
			return 0;
		}

	}
	/// <summary>A selection of strokes on a page.</summary>
	/// <seealso cref="Selection">See Selection for more information.</seealso>
	public sealed class StrokeSelection : Selection {
		private StrokeIds fStrokeIds;

		private StrokeSelection(StrokeIds strokeIds) {
			fStrokeIds = strokeIds;
		}
		/// <summary>Constructs a new StrokeSelection.</summary>
		public static StrokeSelection CreateSelection(InkIds inkIds, Strokes strokes) {
			return new StrokeSelection(inkIds.CreateStrokeIds(strokes));
		}

		/// <summary>Returns whether the selection is empty.</summary>
		public override bool IsEmpty {
			get {
				// A null id collection and an empty one both count as empty.
				return fStrokeIds == null || fStrokeIds.Count == 0;
			}
		}
		/// <summary>Compares the selection to another object.</summary>
		public override bool Equals(object obj) {
			if (obj is StrokeSelection) {
				StrokeSelection other = obj as StrokeSelection;
				// Two selections are equal when they have the same count and every id of this one
				// appears in the other. For example, ids {3,7} and {7,3} are equal, while {3,7}
				// and {3,8} are not.
				if (fStrokeIds.Count != other.fStrokeIds.Count) {
					return false;
				}
				foreach (int id in fStrokeIds) {
					if (!other.fStrokeIds.Contains(id)) {
						return false;
					}
				}
				return true;
			}
			else
				return false;
		}
		/// <summary>Returns a hash code for the selection.</summary>
		public override int GetHashCode() {
			// Using the count keeps hashing consistent with Equals, because equal selections
			// always have equal counts.
			return fStrokeIds.Count;
		}
		/// <summary>Returns the strokes selected.</summary>
		public Strokes GetStrokes() {
			// The strokes are looked up from the stored ids each time this is called.
			return fStrokeIds.GetStrokes();
		}
		/// <summary>Returns the bounding box.</summary>
		public Rectangle GetBoundingBox() {
			// An empty or missing selection returns Rectangle.Empty instead of asking an empty
			// stroke set for its bounds.
			if (fStrokeIds != null && fStrokeIds.Count > 0) {
				return fStrokeIds.GetStrokes().GetBoundingBox();
			}
			else
				return Rectangle.Empty;
		}

	}
	/// <summary>Arguments for <c>OnSelectionChanged</c> events sent by controls
	/// that provide selection notification.</summary>
	/// <seealso cref="InkDisplay.SelectionChanged">See InkDisplay for more information.</seealso>
	public class SelectionEventArgs : EventArgs {
		private Selection fSelection;
		/// <summary>Constructs a new <see cref="SelectionEventArgs" />.</summary>
		public SelectionEventArgs(Selection selection) {
			// The selection is stored exactly as given and returned unchanged by the Selection
			// property.
			fSelection = selection;
		}
		/// <summary>Returns the new selection.</summary>
		public Selection Selection {
			get {
				return fSelection;
			}
		}
	}
	/// <summary>Arguments for <c>OnSelectionChanged</c> events sent by controls
	/// that provide stroke selection notification.</summary>
	/// <seealso cref="InkDisplay.SelectionChanged">See InkDisplay for more information.</seealso>
	public class StrokeSelectionEventArgs : EventArgs {
		private StrokeSelection fSelection;

		/// <summary>Constructs a new <see cref="StrokeSelectionEventArgs" />.</summary>
		public StrokeSelectionEventArgs(StrokeSelection selection) {
			// The stroke selection is stored exactly as given so listeners receive the typed
			// StrokeSelection without a cast.
			fSelection = selection;
		}
		/// <summary>Returns the new stroke selection.</summary>
		public StrokeSelection Selection {
			get {
				return fSelection;
			}
		}
	}
}
