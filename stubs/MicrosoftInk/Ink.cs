/*
 * Stand-in for the Tablet PC SDK's ink model (Microsoft.Ink): an Ink object owns strokes, each a
 * list of points in ink space (HIMETRIC, 2540 units to the inch) with its drawing attributes and
 * extended properties. It creates, deletes, hit-tests, clips, saves and loads strokes and copies
 * them through data objects as deep copies. Only the members the notes engine calls are here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.Ink
{
	public class Ink : IDisposable, ICloneable
	{
		/// <summary>Clipboard format name under which saved ink travels in data objects.</summary>
		public const string InkSerializedFormat = "Ink Serialized Format";

		internal readonly List<Stroke> fStrokes = new List<Stroke>();
		private int fNextId = 1;
		private ExtendedProperties fExtendedProperties = new ExtendedProperties();
		private bool fDirty;

		public Strokes Strokes
		{
			get { return new Strokes(this, fStrokes); }
		}

		public ExtendedProperties ExtendedProperties
		{
			get { return fExtendedProperties; }
		}

		public bool Dirty
		{
			get { return fDirty; }
			set { fDirty = value; }
		}

		internal void Touch()
		{
			fDirty = true;
		}

		internal Stroke AddNewStroke(List<Point> points, DrawingAttributes attributes, int id)
		{
			if (id <= 0 || FindStroke(id) != null)
			{
				id = fNextId;
			}
			fNextId = Math.Max(fNextId, id + 1);
			Stroke stroke = new Stroke(this, id, points, attributes);
			fStrokes.Add(stroke);
			fDirty = true;
			return stroke;
		}

		internal Stroke FindStroke(int id)
		{
			foreach (Stroke stroke in fStrokes)
			{
				if (stroke.Id == id)
				{
					return stroke;
				}
			}
			return null;
		}

		public Stroke CreateStroke(Point[] points)
		{
			return AddNewStroke(new List<Point>(points), new DrawingAttributes(), 0);
		}

		/// <summary>
		/// Builds a stroke from packet data laid out as the descriptions say: X and Y are read
		/// from their positions in each packet.
		/// </summary>
		public Stroke CreateStroke(int[] packetData, TabletPropertyDescriptionCollection descriptions)
		{
			int stride = Math.Max(2, descriptions != null ? descriptions.Count : 2);
			int xIndex = 0, yIndex = 1;
			if (descriptions != null)
			{
				for (int i = 0; i < descriptions.Count; i++)
				{
					if (descriptions[i].PacketPropertyId == PacketProperty.X) xIndex = i;
					if (descriptions[i].PacketPropertyId == PacketProperty.Y) yIndex = i;
				}
			}
			List<Point> points = new List<Point>();
			for (int i = 0; i + stride <= packetData.Length; i += stride)
			{
				points.Add(new Point(packetData[i + xIndex], packetData[i + yIndex]));
			}
			return AddNewStroke(points, new DrawingAttributes(), 0);
		}

		public Strokes CreateStrokes()
		{
			return new Strokes(this, null);
		}

		public Strokes CreateStrokes(int[] ids)
		{
			Strokes strokes = new Strokes(this, null);
			foreach (int id in ids)
			{
				Stroke stroke = FindStroke(id);
				if (stroke == null)
				{
					throw new ArgumentException("No stroke has the id " + id + ".", "ids");
				}
				strokes.Add(stroke);
			}
			return strokes;
		}

		public void DeleteStroke(Stroke stroke)
		{
			if (stroke != null && fStrokes.Remove(stroke))
			{
				stroke.fDeleted = true;
				fDirty = true;
			}
		}

		public void DeleteStrokes(Strokes strokes)
		{
			foreach (Stroke stroke in strokes.ToArray())
			{
				DeleteStroke(stroke);
			}
		}

		public void DeleteStrokes()
		{
			foreach (Stroke stroke in fStrokes.ToArray())
			{
				DeleteStroke(stroke);
			}
		}

		public Rectangle GetBoundingBox()
		{
			return Strokes.GetBoundingBox();
		}

		/// <summary>Strokes with at least percentIntersect percent of their length inside the rectangle.</summary>
		public Strokes HitTest(Rectangle rectangle, float percentIntersect)
		{
			Strokes hits = new Strokes(this, null);
			foreach (Stroke stroke in fStrokes)
			{
				float inside = Geometry.PercentInside(stroke.fPoints, rectangle);
				if (inside > 0f && inside >= percentIntersect)
				{
					hits.Add(stroke);
				}
			}
			return hits;
		}

		/// <summary>Strokes with at least percentIntersect percent of their points inside the lasso polygon.</summary>
		public Strokes HitTest(Point[] lasso, float percentIntersect)
		{
			Strokes hits = new Strokes(this, null);
			if (lasso == null || lasso.Length < 3)
			{
				return hits;
			}
			foreach (Stroke stroke in fStrokes)
			{
				int count = stroke.fPoints.Count;
				if (count == 0)
				{
					continue;
				}
				int inside = 0;
				foreach (Point point in stroke.fPoints)
				{
					if (Geometry.InPolygon(lasso, point))
					{
						inside++;
					}
				}
				float percent = 100f * inside / count;
				if (inside > 0 && percent >= percentIntersect)
				{
					hits.Add(stroke);
				}
			}
			return hits;
		}

		/// <summary>Strokes that pass within radius of the point.</summary>
		public Strokes HitTest(Point point, float radius)
		{
			Strokes hits = new Strokes(this, null);
			foreach (Stroke stroke in fStrokes)
			{
				if (stroke.HitTest(point, radius))
				{
					hits.Add(stroke);
				}
			}
			return hits;
		}

		/// <summary>Cuts every stroke to the parts that lie inside the rectangle.</summary>
		public void Clip(Rectangle rectangle)
		{
			foreach (Stroke stroke in fStrokes.ToArray())
			{
				stroke.Clip(rectangle);
			}
		}

		/// <summary>Copies the strokes into this ink, scaled into the rectangle.</summary>
		public void AddStrokesAtRectangle(Strokes strokes, Rectangle rectangle)
		{
			Strokes copies = CopyIn(strokes, false);
			copies.ScaleToRectangle(rectangle);
		}

		internal Strokes CopyIn(IEnumerable strokes, bool keepIds)
		{
			Strokes copies = new Strokes(this, null);
			foreach (Stroke stroke in strokes)
			{
				Stroke copy = AddNewStroke(new List<Point>(stroke.fPoints), stroke.DrawingAttributes.Clone(), keepIds ? stroke.Id : 0);
				copy.fExtendedProperties = stroke.ExtendedProperties.Clone();
				copies.Add(copy);
			}
			return copies;
		}

		public Ink Clone()
		{
			Ink ink = new Ink();
			ink.CopyIn(fStrokes, true);
			ink.fExtendedProperties = fExtendedProperties.Clone();
			ink.fDirty = false;
			return ink;
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		public byte[] Save()
		{
			return Save(PersistenceFormat.InkSerializedFormat);
		}

		public byte[] Save(PersistenceFormat format)
		{
			return Save(format, CompressionMode.Default);
		}

		/// <summary>
		/// Saves in this stand-in's own binary format; the base64 form is the ASCII text of it
		/// followed by one NUL byte, as the SDK's base64 output ends with one.
		/// </summary>
		public byte[] Save(PersistenceFormat format, CompressionMode compression)
		{
			byte[] data = InkFormat.Write(this, fStrokes);
			fDirty = false;
			if (format == PersistenceFormat.Base64InkSerializedFormat)
			{
				string text = Convert.ToBase64String(data);
				byte[] bytes = new byte[text.Length + 1];
				for (int i = 0; i < text.Length; i++)
				{
					bytes[i] = (byte)text[i];
				}
				return bytes;
			}
			return data;
		}

		/// <summary>Loads ink saved by Save, in either form, replacing the strokes it holds.</summary>
		public void Load(byte[] data)
		{
			foreach (Stroke stroke in fStrokes)
			{
				stroke.fDeleted = true;
			}
			fStrokes.Clear();
			InkFormat.Read(this, data);
			fDirty = false;
		}

		public IDataObject ClipboardCopy(InkClipboardFormats formats, InkClipboardModes modes)
		{
			return ClipboardCopy(Strokes, formats, modes);
		}

		public IDataObject ClipboardCopy(Strokes strokes, InkClipboardFormats formats, InkClipboardModes modes)
		{
			DataObject data = new DataObject();
			if (strokes != null && strokes.Count > 0)
			{
				data.SetData(InkSerializedFormat, false, new MemoryStream(InkFormat.Write(this, strokes)));
			}
			if ((modes & InkClipboardModes.ExtractOnly) == 0)
			{
				try
				{
					Clipboard.SetDataObject(data, true);
				}
				catch (Exception)
				{
				}
				if ((modes & InkClipboardModes.Cut) != 0 && strokes != null)
				{
					DeleteStrokes(strokes);
				}
			}
			return data;
		}

		public bool CanPaste()
		{
			try
			{
				return CanPaste(Clipboard.GetDataObject());
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool CanPaste(IDataObject data)
		{
			return data != null && data.GetDataPresent(InkSerializedFormat);
		}

		public Strokes ClipboardPaste()
		{
			return ClipboardPaste(Point.Empty, Clipboard.GetDataObject());
		}

		public Strokes ClipboardPaste(Point point)
		{
			return ClipboardPaste(point, Clipboard.GetDataObject());
		}

		/// <summary>
		/// Adds copies of the strokes the data object holds, with new ids, moved so that their
		/// bounding box starts at the point.
		/// </summary>
		public Strokes ClipboardPaste(Point point, IDataObject data)
		{
			byte[] bytes = InkFormat.FromDataObject(data);
			if (bytes == null)
			{
				return null;
			}
			Ink source = new Ink();
			source.Load(bytes);
			Strokes pasted = CopyIn(source.fStrokes, false);
			if (pasted.Count > 0)
			{
				Rectangle box = pasted.GetBoundingBox();
				pasted.Move(point.X - box.X, point.Y - box.Y);
			}
			return pasted;
		}

		public void Dispose()
		{
		}
	}

	/// <summary>Where a stroke enters and leaves a rectangle, as floating point indexes; -1 means the stroke starts or ends inside.</summary>
	public struct StrokeIntersection
	{
		private float fBeginIndex;
		private float fEndIndex;

		public StrokeIntersection(float beginIndex, float endIndex)
		{
			fBeginIndex = beginIndex;
			fEndIndex = endIndex;
		}

		public float BeginIndex
		{
			get { return fBeginIndex; }
			set { fBeginIndex = value; }
		}

		public float EndIndex
		{
			get { return fEndIndex; }
			set { fEndIndex = value; }
		}
	}
}
