/*
 * Part of the Tablet PC SDK stand-in: the plane geometry its strokes rest on (bounds, segment
 * clipping against rectangles, point in polygon, distances and partial point lists).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Microsoft.Ink
{
	/// <summary>
	/// Plane geometry over polylines of integer points, with no shared state. ClipSegment's
	/// Liang-Barsky parameter range for one segment feeds both InsideSpans, which merges the
	/// clipped ranges of adjoining segments into spans of fractional point indexes, and
	/// PercentInside, which weighs each range by its segment's length and counts points instead
	/// when the polyline has no length. PointAt and Part turn such fractional indexes back into
	/// points by interpolating between neighbours. The rest gives bounds, an even-odd
	/// point-in-polygon test, and point-to-segment distance with the clamped segment parameter.
	/// </summary>
	internal static class Geometry
	{
		public static Rectangle Bounds(List<Point> points)
		{
			if (points.Count == 0)
			{
				return Rectangle.Empty;
			}
			int left = int.MaxValue, top = int.MaxValue, right = int.MinValue, bottom = int.MinValue;
			foreach (Point p in points)
			{
				left = Math.Min(left, p.X);
				top = Math.Min(top, p.Y);
				right = Math.Max(right, p.X);
				bottom = Math.Max(bottom, p.Y);
			}
			return Rectangle.FromLTRB(left, top, right, bottom);
		}

		/// <summary>Maps a stroke's points from one box onto another.</summary>
		public static void MapRectangle(Rectangle from, Rectangle to, Stroke stroke)
		{
			float sx = from.Width == 0 ? 1f : (float)to.Width / from.Width;
			float sy = from.Height == 0 ? 1f : (float)to.Height / from.Height;
			using (Matrix matrix = new Matrix())
			{
				matrix.Translate(to.X, to.Y);
				matrix.Scale(sx, sy);
				matrix.Translate(-from.X, -from.Y);
				stroke.Transform(matrix);
			}
		}

		/// <summary>Liang-Barsky: the parameter range of the segment a-b inside the rectangle.</summary>
		public static bool ClipSegment(PointF a, PointF b, RectangleF r, out float t0, out float t1)
		{
			t0 = 0f;
			t1 = 1f;
			float dx = b.X - a.X, dy = b.Y - a.Y;
			float[] p = { -dx, dx, -dy, dy };
			float[] q = { a.X - r.Left, r.Right - a.X, a.Y - r.Top, r.Bottom - a.Y };
			for (int i = 0; i < 4; i++)
			{
				if (p[i] == 0f)
				{
					if (q[i] < 0f) return false;
				}
				else
				{
					float t = q[i] / p[i];
					if (p[i] < 0f)
					{
						if (t > t1) return false;
						if (t > t0) t0 = t;
					}
					else
					{
						if (t < t0) return false;
						if (t < t1) t1 = t;
					}
				}
			}
			return true;
		}

		/// <summary>The spans (as floating point index pairs) of a polyline inside the rectangle.</summary>
		public static List<PointF> InsideSpans(List<Point> points, Rectangle rectangle)
		{
			List<PointF> spans = new List<PointF>();
			if (points.Count == 1)
			{
				if (rectangle.Contains(points[0]) || (rectangle.Right == points[0].X || rectangle.Bottom == points[0].Y) && Contains(rectangle, points[0]))
				{
					spans.Add(new PointF(0f, 0f));
				}
				return spans;
			}
			for (int i = 0; i + 1 < points.Count; i++)
			{
				float t0, t1;
				if (ClipSegment(points[i], points[i + 1], rectangle, out t0, out t1))
				{
					float begin = i + t0, end = i + t1;
					if (spans.Count > 0 && Math.Abs(spans[spans.Count - 1].Y - begin) < 1e-4f)
					{
						spans[spans.Count - 1] = new PointF(spans[spans.Count - 1].X, end);
					}
					else
					{
						spans.Add(new PointF(begin, end));
					}
				}
			}
			return spans;
		}

		private static bool Contains(Rectangle r, Point p)
		{
			return p.X >= r.Left && p.X <= r.Right && p.Y >= r.Top && p.Y <= r.Bottom;
		}

		/// <summary>Percentage of the polyline's length inside the rectangle (of its points, for a dot).</summary>
		public static float PercentInside(List<Point> points, Rectangle rectangle)
		{
			if (points.Count == 0)
			{
				return 0f;
			}
			double total = 0, inside = 0;
			for (int i = 0; i + 1 < points.Count; i++)
			{
				double length = Length(points[i], points[i + 1]);
				total += length;
				float t0, t1;
				if (ClipSegment(points[i], points[i + 1], rectangle, out t0, out t1))
				{
					inside += length * (t1 - t0);
				}
			}
			if (total <= 0)
			{
				int count = 0;
				foreach (Point p in points)
				{
					if (Contains(rectangle, p)) count++;
				}
				return 100f * count / points.Count;
			}
			if (inside <= 0)
			{
				return 0f;
			}
			return (float)Math.Max(100.0 * inside / total, 1e-20);
		}

		public static double Length(Point a, Point b)
		{
			double dx = b.X - a.X, dy = b.Y - a.Y;
			return Math.Sqrt(dx * dx + dy * dy);
		}

		public static bool InPolygon(Point[] polygon, Point p)
		{
			bool inside = false;
			for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
			{
				if (((polygon[i].Y > p.Y) != (polygon[j].Y > p.Y)) &&
					(p.X < (double)(polygon[j].X - polygon[i].X) * (p.Y - polygon[i].Y) / (double)(polygon[j].Y - polygon[i].Y) + polygon[i].X))
				{
					inside = !inside;
				}
			}
			return inside;
		}

		public static float Distance(Point p, Point a, Point b)
		{
			float t;
			return Distance(p, a, b, out t);
		}

		public static float Distance(Point p, Point a, Point b, out float t)
		{
			double dx = b.X - a.X, dy = b.Y - a.Y;
			double len2 = dx * dx + dy * dy;
			t = 0f;
			if (len2 > 0)
			{
				t = (float)Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2));
			}
			double cx = a.X + t * dx - p.X, cy = a.Y + t * dy - p.Y;
			return (float)Math.Sqrt(cx * cx + cy * cy);
		}

		public static Point PointAt(List<Point> points, float findex)
		{
			int i = (int)Math.Floor(findex);
			if (i >= points.Count - 1)
			{
				return points[points.Count - 1];
			}
			float t = findex - i;
			return new Point((int)Math.Round(points[i].X + t * (points[i + 1].X - points[i].X)),
				(int)Math.Round(points[i].Y + t * (points[i + 1].Y - points[i].Y)));
		}

		/// <summary>The part of a polyline between two floating point indexes.</summary>
		public static List<Point> Part(List<Point> points, float begin, float end)
		{
			List<Point> part = new List<Point>();
			part.Add(PointAt(points, begin));
			for (int i = (int)Math.Floor(begin) + 1; i < end && i < points.Count; i++)
			{
				part.Add(points[i]);
			}
			if (end > begin)
			{
				part.Add(PointAt(points, end));
			}
			return part;
		}
	}
}
