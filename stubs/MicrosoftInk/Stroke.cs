/*
 * Stand-in for the Tablet PC SDK's Stroke (Microsoft.Ink): a point list in ink space with its
 * drawing attributes and extended properties. It transforms, measures, hit-tests, splits at a
 * floating point index and clips to a rectangle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Microsoft.Ink
{
	public class Stroke
	{
		private Ink fInk;
		private int fId;
		internal List<Point> fPoints;
		internal bool fDeleted;
		private DrawingAttributes fDrawingAttributes;
		internal ExtendedProperties fExtendedProperties = new ExtendedProperties();

		internal Stroke(Ink ink, int id, List<Point> points, DrawingAttributes attributes)
		{
			fInk = ink;
			fId = id;
			fPoints = points;
			fDrawingAttributes = attributes ?? new DrawingAttributes();
		}

		public int Id
		{
			get { return fId; }
		}

		public Ink Ink
		{
			get { return fInk; }
		}

		public bool Deleted
		{
			get { return fDeleted; }
		}

		public DrawingAttributes DrawingAttributes
		{
			get { return fDrawingAttributes; }
			set { fDrawingAttributes = value ?? new DrawingAttributes(); fInk.Touch(); }
		}

		public ExtendedProperties ExtendedProperties
		{
			get { return fExtendedProperties; }
		}

		public int PacketCount
		{
			get { return fPoints.Count; }
		}

		public Point[] GetPoints()
		{
			return fPoints.ToArray();
		}

		public Point[] GetPoints(int index, int count)
		{
			return fPoints.GetRange(index, count).ToArray();
		}

		public Point GetPoint(int index)
		{
			return fPoints[index];
		}

		public void SetPoints(Point[] points)
		{
			fPoints = new List<Point>(points);
			fInk.Touch();
		}

		/// <summary>The stand-in keeps no Bezier fit: the flattened curve is the point list.</summary>
		public Point[] GetFlattenedBezierPoints(int fittingError)
		{
			return fPoints.ToArray();
		}

		public Point[] GetFlattenedBezierPoints()
		{
			return fPoints.ToArray();
		}

		/// <summary>The bounds of the points, grown by half the pen size on each side.</summary>
		public Rectangle GetBoundingBox()
		{
			Rectangle box = Geometry.Bounds(fPoints);
			if (fPoints.Count > 0)
			{
				int dx = (int)Math.Ceiling(fDrawingAttributes.Width / 2f);
				int dy = (int)Math.Ceiling((fDrawingAttributes.PenTip == PenTip.Ball ? fDrawingAttributes.Width : fDrawingAttributes.Height) / 2f);
				box.Inflate(dx, dy);
			}
			return box;
		}

		public void Transform(Matrix matrix)
		{
			Transform(matrix, false);
		}

		public void Transform(Matrix matrix, bool applyOnPenWidth)
		{
			Point[] points = fPoints.ToArray();
			if (points.Length > 0)
			{
				matrix.TransformPoints(points);
			}
			fPoints = new List<Point>(points);
			if (applyOnPenWidth)
			{
				float[] e = matrix.Elements;
				float scale = (float)Math.Sqrt(Math.Abs(e[0] * e[3] - e[1] * e[2]));
				fDrawingAttributes.Width *= scale;
				fDrawingAttributes.Height *= scale;
			}
			fInk.Touch();
		}

		public void Move(float offsetX, float offsetY)
		{
			using (Matrix matrix = new Matrix())
			{
				matrix.Translate(offsetX, offsetY);
				Transform(matrix);
			}
		}

		public void Scale(float scaleX, float scaleY)
		{
			using (Matrix matrix = new Matrix())
			{
				matrix.Scale(scaleX, scaleY);
				Transform(matrix);
			}
		}

		public void Shear(float horizontalMultiplier, float verticalMultiplier)
		{
			using (Matrix matrix = new Matrix())
			{
				matrix.Shear(horizontalMultiplier, verticalMultiplier);
				Transform(matrix);
			}
		}

		public void Rotate(float degrees, Point point)
		{
			using (Matrix matrix = new Matrix())
			{
				matrix.RotateAt(degrees, point);
				Transform(matrix);
			}
		}

		public void ScaleToRectangle(Rectangle rectangle)
		{
			Geometry.MapRectangle(GetBoundingBox(), rectangle, this);
		}

		/// <summary>Whether any part of the stroke passes within radius (plus half the pen width) of the point.</summary>
		public bool HitTest(Point point, float radius)
		{
			float reach = radius + fDrawingAttributes.Width / 2f;
			if (fPoints.Count == 1)
			{
				return Geometry.Distance(point, fPoints[0], fPoints[0]) <= reach;
			}
			for (int i = 0; i + 1 < fPoints.Count; i++)
			{
				if (Geometry.Distance(point, fPoints[i], fPoints[i + 1]) <= reach)
				{
					return true;
				}
			}
			return false;
		}

		public bool HitTest(Rectangle rectangle, float percentIntersect)
		{
			float inside = Geometry.PercentInside(fPoints, rectangle);
			return inside > 0f && inside >= percentIntersect;
		}

		public float NearestPoint(Point point)
		{
			float distance;
			return NearestPoint(point, out distance);
		}

		/// <summary>The floating point index of the stroke's point nearest to the given point.</summary>
		public float NearestPoint(Point point, out float distance)
		{
			distance = float.MaxValue;
			float index = 0f;
			if (fPoints.Count == 1)
			{
				distance = Geometry.Distance(point, fPoints[0], fPoints[0]);
			}
			for (int i = 0; i + 1 < fPoints.Count; i++)
			{
				float t;
				float d = Geometry.Distance(point, fPoints[i], fPoints[i + 1], out t);
				if (d < distance)
				{
					distance = d;
					index = i + t;
				}
			}
			return index;
		}

		/// <summary>
		/// The spans of the stroke inside the rectangle. A span that starts at the first point
		/// has BeginIndex -1 and one that ends at the last point has EndIndex -1.
		/// </summary>
		public StrokeIntersection[] GetRectangleIntersections(Rectangle rectangle)
		{
			List<StrokeIntersection> result = new List<StrokeIntersection>();
			foreach (PointF span in Geometry.InsideSpans(fPoints, rectangle))
			{
				float begin = span.X <= 0f ? -1f : span.X;
				float end = span.Y >= fPoints.Count - 1 ? -1f : span.Y;
				result.Add(new StrokeIntersection(begin, end));
			}
			return result.ToArray();
		}

		/// <summary>
		/// Cuts the stroke at the floating point index: this stroke keeps the points up to it and
		/// a new stroke of the same ink gets the rest, which is returned.
		/// </summary>
		public Stroke Split(float findex)
		{
			int last = fPoints.Count - 1;
			if (findex < 0f) findex = 0f;
			if (findex > last) findex = last;
			Point cut = Geometry.PointAt(fPoints, findex);
			int whole = (int)Math.Floor(findex);
			List<Point> tail = new List<Point>();
			tail.Add(cut);
			for (int i = whole + 1; i <= last; i++)
			{
				if (i > findex) tail.Add(fPoints[i]);
			}
			List<Point> head = fPoints.GetRange(0, whole + 1);
			if (findex > whole)
			{
				head.Add(cut);
			}
			fPoints = head;
			Stroke stroke = fInk.AddNewStroke(tail, fDrawingAttributes.Clone(), 0);
			stroke.fExtendedProperties = fExtendedProperties.Clone();
			return stroke;
		}

		/// <summary>Keeps only the parts inside the rectangle; each further part becomes a new stroke.</summary>
		public void Clip(Rectangle rectangle)
		{
			List<PointF> spans = Geometry.InsideSpans(fPoints, rectangle);
			if (spans.Count == 0)
			{
				fInk.DeleteStroke(this);
				return;
			}
			List<Point> source = fPoints;
			for (int i = 1; i < spans.Count; i++)
			{
				Stroke stroke = fInk.AddNewStroke(Geometry.Part(source, spans[i].X, spans[i].Y), fDrawingAttributes.Clone(), 0);
				stroke.fExtendedProperties = fExtendedProperties.Clone();
			}
			fPoints = Geometry.Part(source, spans[0].X, spans[0].Y);
			fInk.Touch();
		}

		public override string ToString()
		{
			return "Stroke " + fId;
		}
	}
}
