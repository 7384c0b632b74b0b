/*
 * Stand-in for the Tablet PC SDK's Strokes collection (Microsoft.Ink): an ordered set of strokes
 * of one Ink, with bounds and whole-collection transforms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Microsoft.Ink
{
	public class Strokes : ICollection, IEnumerable, IDisposable
	{
		private Ink fInk;
		private List<Stroke> fList = new List<Stroke>();

		internal Strokes(Ink ink, IEnumerable<Stroke> strokes)
		{
			fInk = ink;
			if (strokes != null)
			{
				fList.AddRange(strokes);
			}
		}

		public Ink Ink
		{
			get { return fInk; }
		}

		public int Count
		{
			get { return fList.Count; }
		}

		public Stroke this[int index]
		{
			get { return fList[index]; }
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return this; }
		}

		public void CopyTo(Array array, int index)
		{
			((ICollection)fList).CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			return fList.ToArray().GetEnumerator();
		}

		internal Stroke[] ToArray()
		{
			return fList.ToArray();
		}

		public int Add(Stroke stroke)
		{
			int index = fList.IndexOf(stroke);
			if (index >= 0)
			{
				return index;
			}
			fList.Add(stroke);
			return fList.Count - 1;
		}

		public void Add(Strokes strokes)
		{
			foreach (Stroke stroke in strokes.fList.ToArray())
			{
				Add(stroke);
			}
		}

		public void Remove(Stroke stroke)
		{
			fList.Remove(stroke);
		}

		public void Remove(Strokes strokes)
		{
			foreach (Stroke stroke in strokes.fList.ToArray())
			{
				fList.Remove(stroke);
			}
		}

		public void RemoveAt(int index)
		{
			fList.RemoveAt(index);
		}

		public void Clear()
		{
			fList.Clear();
		}

		public bool Contains(Stroke stroke)
		{
			return fList.Contains(stroke);
		}

		public int IndexOf(Stroke stroke)
		{
			return fList.IndexOf(stroke);
		}

		public Rectangle GetBoundingBox()
		{
			Rectangle box = Rectangle.Empty;
			bool first = true;
			foreach (Stroke stroke in fList)
			{
				if (stroke.fPoints.Count == 0)
				{
					continue;
				}
				Rectangle r = stroke.GetBoundingBox();
				box = first ? r : Rectangle.Union(box, r);
				first = false;
			}
			return box;
		}

		public void Transform(Matrix matrix)
		{
			Transform(matrix, false);
		}

		public void Transform(Matrix matrix, bool applyOnPenWidth)
		{
			foreach (Stroke stroke in fList)
			{
				stroke.Transform(matrix, applyOnPenWidth);
			}
		}

		public void Move(float offsetX, float offsetY)
		{
			foreach (Stroke stroke in fList)
			{
				stroke.Move(offsetX, offsetY);
			}
		}

		public void Scale(float scaleX, float scaleY)
		{
			foreach (Stroke stroke in fList)
			{
				stroke.Scale(scaleX, scaleY);
			}
		}

		public void Shear(float horizontalMultiplier, float verticalMultiplier)
		{
			foreach (Stroke stroke in fList)
			{
				stroke.Shear(horizontalMultiplier, verticalMultiplier);
			}
		}

		public void Rotate(float degrees, Point point)
		{
			foreach (Stroke stroke in fList)
			{
				stroke.Rotate(degrees, point);
			}
		}

		/// <summary>Maps the collection's bounding box onto the rectangle, every stroke alike.</summary>
		public void ScaleToRectangle(Rectangle rectangle)
		{
			Rectangle box = GetBoundingBox();
			foreach (Stroke stroke in fList)
			{
				Geometry.MapRectangle(box, rectangle, stroke);
			}
		}

		public void Clip(Rectangle rectangle)
		{
			foreach (Stroke stroke in fList.ToArray())
			{
				stroke.Clip(rectangle);
				if (stroke.Deleted)
				{
					fList.Remove(stroke);
				}
			}
		}

		public override string ToString()
		{
			// Always empty here; the SDK returns the text recognized from the strokes.
			return string.Empty;
		}

		public void Dispose()
		{
		}
	}
}
