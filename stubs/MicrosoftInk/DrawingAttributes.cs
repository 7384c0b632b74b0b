/*
 * Stand-in for the Tablet PC SDK's drawing attributes, extended properties and enumerations
 * (Microsoft.Ink): pen colour, size, tip and raster operation, and Guid-keyed values that travel
 * with ink, strokes and attributes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace Microsoft.Ink
{
	public class DrawingAttributes : ICloneable
	{
		private Color fColor = Color.Black;
		private float fWidth = 53f;
		private float fHeight = 1f;
		private PenTip fPenTip = PenTip.Ball;
		private RasterOperation fRasterOperation = RasterOperation.CopyPen;
		private int fTransparency;
		private bool fAntiAliased = true;
		private bool fFitToCurve;
		private bool fIgnorePressure;
		private ExtendedProperties fExtendedProperties = new ExtendedProperties();

		public DrawingAttributes()
		{
		}

		public DrawingAttributes(Color color)
		{
			fColor = color;
		}

		public DrawingAttributes(float width)
		{
			fWidth = width;
		}

		public DrawingAttributes(Pen pen)
		{
			fColor = pen.Color;
			fWidth = pen.Width;
		}

		public Color Color
		{
			get { return fColor; }
			set { fColor = value; }
		}

		/// <summary>Pen width in ink space units.</summary>
		public float Width
		{
			get { return fWidth; }
			set { fWidth = value; }
		}

		/// <summary>Pen height in ink space units; used by the rectangle tip.</summary>
		public float Height
		{
			get { return fHeight; }
			set { fHeight = value; }
		}

		public PenTip PenTip
		{
			get { return fPenTip; }
			set { fPenTip = value; }
		}

		public RasterOperation RasterOperation
		{
			get { return fRasterOperation; }
			set { fRasterOperation = value; }
		}

		/// <summary>0 is opaque, 255 fully transparent.</summary>
		public int Transparency
		{
			get { return fTransparency; }
			set { fTransparency = value; }
		}

		public bool AntiAliased
		{
			get { return fAntiAliased; }
			set { fAntiAliased = value; }
		}

		public bool FitToCurve
		{
			get { return fFitToCurve; }
			set { fFitToCurve = value; }
		}

		public bool IgnorePressure
		{
			get { return fIgnorePressure; }
			set { fIgnorePressure = value; }
		}

		public ExtendedProperties ExtendedProperties
		{
			get { return fExtendedProperties; }
		}

		public DrawingAttributes Clone()
		{
			DrawingAttributes copy = (DrawingAttributes)MemberwiseClone();
			copy.fExtendedProperties = fExtendedProperties.Clone();
			return copy;
		}

		object ICloneable.Clone()
		{
			return Clone();
		}
	}

	public class ExtendedProperty
	{
		private Guid fId;
		private object fData;

		internal ExtendedProperty(Guid id, object data)
		{
			fId = id;
			fData = data;
		}

		public Guid Id
		{
			get { return fId; }
		}

		public object Data
		{
			get { return fData; }
			set { fData = value; }
		}
	}

	public class ExtendedProperties : ICollection, IEnumerable
	{
		private List<ExtendedProperty> fList = new List<ExtendedProperty>();

		public int Count
		{
			get { return fList.Count; }
		}

		public ExtendedProperty this[int index]
		{
			get { return fList[index]; }
		}

		public ExtendedProperty this[Guid id]
		{
			get
			{
				foreach (ExtendedProperty property in fList)
				{
					if (property.Id == id)
					{
						return property;
					}
				}
				throw new ArgumentException("No extended property has this id.", "id");
			}
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return this; }
		}

		/// <summary>Adds the value, or replaces the value of a property with the same id.</summary>
		public ExtendedProperty Add(Guid id, object data)
		{
			// This stub keeps any object as the data. The SDK's ExtendedProperties.Add takes only
			// a fixed set of data types and throws ArgumentException for others, so a value that
			// works here may be refused there.
			foreach (ExtendedProperty property in fList)
			{
				if (property.Id == id)
				{
					property.Data = data;
					return property;
				}
			}
			ExtendedProperty added = new ExtendedProperty(id, data);
			fList.Add(added);
			return added;
		}

		public bool DoesPropertyExist(Guid id)
		{
			foreach (ExtendedProperty property in fList)
			{
				if (property.Id == id)
				{
					return true;
				}
			}
			return false;
		}

		public bool Contains(Guid id)
		{
			return DoesPropertyExist(id);
		}

		public void Remove(Guid id)
		{
			fList.RemoveAll(p => p.Id == id);
		}

		public void Remove(ExtendedProperty property)
		{
			fList.Remove(property);
		}

		public void Clear()
		{
			fList.Clear();
		}

		public void CopyTo(Array array, int index)
		{
			((ICollection)fList).CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			return fList.ToArray().GetEnumerator();
		}

		internal ExtendedProperties Clone()
		{
			ExtendedProperties copy = new ExtendedProperties();
			foreach (ExtendedProperty property in fList)
			{
				object data = property.Data is ICloneable && !(property.Data is string) ? ((ICloneable)property.Data).Clone() : property.Data;
				copy.fList.Add(new ExtendedProperty(property.Id, data));
			}
			return copy;
		}
	}

	public enum PenTip
	{
		Ball = 0,
		Rectangle = 1
	}

	public enum RasterOperation
	{
		Black = 1,
		NotMergePen = 2,
		MaskNotPen = 3,
		NotCopyPen = 4,
		MaskPenNot = 5,
		Not = 6,
		XOrPen = 7,
		NotMaskPen = 8,
		MaskPen = 9,
		NotXOrPen = 10,
		NoOperation = 11,
		MergeNotPen = 12,
		CopyPen = 13,
		MergePenNot = 14,
		MergePen = 15,
		White = 16
	}

	public enum PersistenceFormat
	{
		InkSerializedFormat = 0,
		Base64InkSerializedFormat = 1,
		Gif = 2,
		Base64Gif = 3
	}

	public enum CompressionMode
	{
		Default = 0,
		Maximum = 1,
		NoCompression = 2
	}

	[Flags]
	public enum InkClipboardFormats
	{
		None = 0,
		InkSerializedFormat = 1,
		SketchInk = 2,
		TextInk = 6,
		EnhancedMetafile = 8,
		Metafile = 32,
		Bitmap = 64,
		PasteMask = 7,
		CopyMask = 127
	}

	[Flags]
	public enum InkClipboardModes
	{
		Copy = 0,
		Cut = 1,
		ExtractOnly = 48,
		DelayedCopy = 32,
		Default = 0
	}

	public enum InkOverlayEraserMode
	{
		StrokeErase = 0,
		PointErase = 1
	}

	public enum CollectionMode
	{
		InkOnly = 0,
		GestureOnly = 1,
		InkAndGesture = 2
	}

	public enum SelectionHitResult
	{
		None = 0,
		NorthWest = 1,
		SouthEast = 2,
		NorthEast = 3,
		SouthWest = 4,
		East = 5,
		West = 6,
		North = 7,
		South = 8,
		Selection = 9
	}

	public enum ApplicationGesture
	{
		AllGestures = 0,
		NoGesture = 0xF000,
		Scratchout = 0xF001,
		Triangle = 0xF002,
		Square = 0xF003,
		Star = 0xF004,
		Check = 0xF005,
		Curlicue = 0xF010,
		DoubleCurlicue = 0xF011,
		Circle = 0xF020,
		DoubleCircle = 0xF021,
		SemiCircleLeft = 0xF028,
		SemiCircleRight = 0xF029,
		ChevronUp = 0xF030,
		ChevronDown = 0xF031,
		ChevronLeft = 0xF032,
		ChevronRight = 0xF033,
		ArrowUp = 0xF038,
		ArrowDown = 0xF039,
		ArrowLeft = 0xF03A,
		ArrowRight = 0xF03B,
		Up = 0xF058,
		Down = 0xF059,
		Left = 0xF05A,
		Right = 0xF05B,
		UpDown = 0xF060,
		DownUp = 0xF061,
		LeftRight = 0xF062,
		RightLeft = 0xF063,
		UpLeftLong = 0xF064,
		UpRightLong = 0xF065,
		DownLeftLong = 0xF066,
		DownRightLong = 0xF067,
		UpLeft = 0xF068,
		UpRight = 0xF069,
		DownLeft = 0xF06A,
		DownRight = 0xF06B,
		LeftUp = 0xF06C,
		LeftDown = 0xF06D,
		RightUp = 0xF06E,
		RightDown = 0xF06F,
		Exclamation = 0xF0A4,
		Tap = 0xF0F0,
		DoubleTap = 0xF0F1
	}

	public enum RecognitionConfidence
	{
		Strong = 0,
		Intermediate = 1,
		Poor = 2
	}

	public enum RecognitionStatus
	{
		NoError = 0,
		Interrupted = 1,
		ProcessFailed = 2,
		InkAddedFailed = 4
	}

	public enum InkDivisionType
	{
		Segment = 0,
		Line = 1,
		Paragraph = 2,
		Drawing = 3
	}

	/// <summary>Ids of the packet properties a real-time stylus can report (values of this stand-in's own).</summary>
	public static class PacketProperty
	{
		public static readonly Guid X = new Guid("6a3c2f10-51d4-4b0e-9c11-0a7e5d000001");
		public static readonly Guid Y = new Guid("6a3c2f10-51d4-4b0e-9c11-0a7e5d000002");
		public static readonly Guid Z = new Guid("6a3c2f10-51d4-4b0e-9c11-0a7e5d000003");
		public static readonly Guid PacketStatus = new Guid("6a3c2f10-51d4-4b0e-9c11-0a7e5d000004");
		public static readonly Guid TimerTick = new Guid("6a3c2f10-51d4-4b0e-9c11-0a7e5d000005");
		public static readonly Guid NormalPressure = new Guid("6a3c2f10-51d4-4b0e-9c11-0a7e5d000006");
	}

	public class TabletPropertyMetrics
	{
		public int Minimum;
		public int Maximum;
		public float Resolution;
	}

	public class TabletPropertyDescription
	{
		private Guid fId;
		private TabletPropertyMetrics fMetrics;

		public TabletPropertyDescription(Guid packetPropertyId, TabletPropertyMetrics metrics)
		{
			fId = packetPropertyId;
			fMetrics = metrics;
		}

		public Guid PacketPropertyId
		{
			get { return fId; }
		}

		public TabletPropertyMetrics TabletPropertyMetrics
		{
			get { return fMetrics; }
		}
	}

	public class TabletPropertyDescriptionCollection : IEnumerable
	{
		private List<TabletPropertyDescription> fList = new List<TabletPropertyDescription>();

		public TabletPropertyDescriptionCollection()
		{
		}

		public int Count
		{
			get { return fList.Count; }
		}

		public TabletPropertyDescription this[int index]
		{
			get { return fList[index]; }
		}

		public void Add(TabletPropertyDescription description)
		{
			fList.Add(description);
		}

		public IEnumerator GetEnumerator()
		{
			return fList.GetEnumerator();
		}
	}

	/// <summary>The one tablet of this stand-in: the mouse.</summary>
	public class Tablet
	{
		/// <summary>
		/// The name is fixed to "Mouse" here, whereas the SDK's Tablet reports the name of the
		/// tablet device it stands for.
		/// </summary>
		public string Name
		{
			get { return "Mouse"; }
		}

		/// <summary>
		/// This returns the primary screen's bounds in pixels. The SDK's Tablet gives the device's
		/// own maximum input rectangle in tablet coordinates, so the size and units can differ.
		/// </summary>
		public Rectangle MaximumInputRectangle
		{
			get { return Screen.PrimaryScreenBounds; }
		}

		private static class Screen
		{
			public static Rectangle PrimaryScreenBounds
			{
				get { return System.Windows.Forms.Screen.PrimaryScreen.Bounds; }
			}
		}
	}
}
