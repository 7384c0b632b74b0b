/*
 * Stand-in for the Tablet PC SDK's ink Renderer (Microsoft.Ink): draws strokes with GDI+ through
 * its object and view matrices, then from ink space (HIMETRIC) to the device pixels of the
 * Graphics. Like the SDK renderer it ignores the Graphics' own world transform.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Microsoft.Ink
{
	public class Renderer
	{
		private const float HIMETRIC_PER_INCH = 2540f;
		private Matrix fView = new Matrix();
		private Matrix fObject = new Matrix();

		public void SetViewTransform(Matrix matrix)
		{
			fView = matrix != null ? matrix.Clone() : new Matrix();
		}

		public void SetObjectTransform(Matrix matrix)
		{
			fObject = matrix != null ? matrix.Clone() : new Matrix();
		}

		public void GetViewTransform(ref Matrix matrix)
		{
			matrix = fView.Clone();
		}

		public void GetObjectTransform(ref Matrix matrix)
		{
			matrix = fObject.Clone();
		}

		/// <summary>Moves the view by an offset in ink space.</summary>
		public void Move(float offsetX, float offsetY)
		{
			fView.Translate(offsetX, offsetY, MatrixOrder.Prepend);
		}

		/// <summary>Scales the view after its present transform.</summary>
		public void Scale(float scaleX, float scaleY)
		{
			fView.Scale(scaleX, scaleY, MatrixOrder.Append);
		}

		/// <summary>
		/// applyOnPenWidth is ignored, and Draw scales every pen width with the full matrix; in the
		/// SDK the pen width stays unscaled when this is false.
		/// </summary>
		public void Scale(float scaleX, float scaleY, bool applyOnPenWidth)
		{
			Scale(scaleX, scaleY);
		}

		public void Rotate(float degrees)
		{
			fView.Rotate(degrees, MatrixOrder.Append);
		}

		private Matrix DeviceMatrix(Graphics graphics)
		{
			Matrix matrix = fObject.Clone();
			matrix.Multiply(fView, MatrixOrder.Append);
			matrix.Scale(graphics.DpiX / HIMETRIC_PER_INCH, graphics.DpiY / HIMETRIC_PER_INCH, MatrixOrder.Append);
			return matrix;
		}

		public void InkSpaceToPixel(Graphics graphics, ref Point point)
		{
			Point[] points = { point };
			InkSpaceToPixel(graphics, ref points);
			point = points[0];
		}

		public void InkSpaceToPixel(Graphics graphics, ref Point[] points)
		{
			using (Matrix matrix = DeviceMatrix(graphics))
			{
				matrix.TransformPoints(points);
			}
		}

		public void PixelToInkSpace(Graphics graphics, ref Point point)
		{
			Point[] points = { point };
			PixelToInkSpace(graphics, ref points);
			point = points[0];
		}

		public void PixelToInkSpace(Graphics graphics, ref Point[] points)
		{
			using (Matrix matrix = DeviceMatrix(graphics))
			{
				if (matrix.IsInvertible)
				{
					matrix.Invert();
					matrix.TransformPoints(points);
				}
			}
		}

		public void Draw(Graphics graphics, Strokes strokes)
		{
			foreach (Stroke stroke in strokes)
			{
				Draw(graphics, stroke, stroke.DrawingAttributes);
			}
		}

		public void Draw(Graphics graphics, Stroke stroke)
		{
			Draw(graphics, stroke, stroke.DrawingAttributes);
		}

		public void Draw(Graphics graphics, Stroke stroke, DrawingAttributes attributes)
		{
			if (stroke == null || stroke.Deleted || stroke.fPoints.Count == 0)
			{
				return;
			}
			GraphicsState state = graphics.Save();
			try
			{
				graphics.PageUnit = GraphicsUnit.Pixel;
				graphics.ResetTransform();
				graphics.SmoothingMode = attributes.AntiAliased ? SmoothingMode.AntiAlias : SmoothingMode.None;
				using (Matrix matrix = DeviceMatrix(graphics))
				{
					PointF[] points = new PointF[stroke.fPoints.Count];
					for (int i = 0; i < points.Length; i++)
					{
						points[i] = stroke.fPoints[i];
					}
					matrix.TransformPoints(points);
					float[] e = matrix.Elements;
					float scale = (float)Math.Sqrt(Math.Abs(e[0] * e[3] - e[1] * e[2]));
					float width = Math.Max(1f, attributes.Width * scale);
					int alpha = 255 - Math.Max(0, Math.Min(255, attributes.Transparency));
					// The SDK's MaskPen blends the pen color with the ink beneath it; here that is
					// only approximated by capping the alpha at 110.
					if (attributes.RasterOperation == RasterOperation.MaskPen)
					{
						alpha = Math.Min(alpha, 110);
					}
					Color color = Color.FromArgb(alpha, attributes.Color);
					if (points.Length == 1 || IsDot(points))
					{
						using (Brush brush = new SolidBrush(color))
						{
							RectangleF dot = new RectangleF(points[0].X - width / 2f, points[0].Y - width / 2f, width, width);
							if (attributes.PenTip == PenTip.Ball)
								graphics.FillEllipse(brush, dot);
							else
								graphics.FillRectangle(brush, dot);
						}
					}
					else
					{
						// Mono's print surface (PostScript, whose visible clip is empty) takes a pen's width in
						// points while it takes the points in device pixels: there the width is given in points.
						using (Pen pen = new Pen(color, graphics.IsVisibleClipEmpty ? width * 72f / graphics.DpiX : width))
						{
							bool ball = attributes.PenTip == PenTip.Ball;
							pen.StartCap = ball ? LineCap.Round : LineCap.Square;
							pen.EndCap = ball ? LineCap.Round : LineCap.Square;
							pen.LineJoin = ball ? LineJoin.Round : LineJoin.Miter;
							graphics.DrawLines(pen, points);
						}
					}
				}
			}
			finally
			{
				graphics.Restore(state);
			}
		}

		private static bool IsDot(PointF[] points)
		{
			foreach (PointF p in points)
			{
				if (Math.Abs(p.X - points[0].X) > 0.5f || Math.Abs(p.Y - points[0].Y) > 0.5f)
				{
					return false;
				}
			}
			return true;
		}
	}
}
