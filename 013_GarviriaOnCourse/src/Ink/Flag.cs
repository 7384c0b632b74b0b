/*
 * Flag holds one tag's type name, two icon indices, a checked state and two colours. Save writes
 * these as the attributes of a single "flag" element, and Load reads them back in any order; any
 * attribute that is missing keeps the default from the parameterless constructor. FlagImages cuts
 * 32-pixel square icons from one resource bitmap. Each icon is cut the first time its index is
 * requested and cached after that.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;

using Garviria.OnCourse.Properties;

namespace Garviria.OnCourse.Ink
{
	public class Flag : ICloneable
	{
		public const int NoImage = 80;

		private string		fType;
		/// <summary>
		/// Both icon indices start at NoImage, so a Flag made with the parameterless constructor is
		/// not checkable until it is given two different icons.
		/// </summary>
		private int			fIconIndex		= NoImage;
		private int			fCheckedIconIndex	= NoImage;
		private bool		fChecked;
		private Color		fForeColor;
		private Color		fBackColor;

		public Flag()
		{}

		public Flag(string type, int iconIndex, int checkedIconIndex, bool check, Color foreColor, Color backColor)
		{
			fType				= type;
			fIconIndex			= iconIndex;
			fCheckedIconIndex	= checkedIconIndex;
			fChecked			= check;
			fForeColor			= foreColor;
			fBackColor			= backColor;
		}

		public Flag(Flag flag)
		{
			fType				= flag.TypeName;
			fIconIndex			= flag.IconIndex;
			fCheckedIconIndex	= flag.CheckedIconIndex;
			fChecked			= flag.Checked;
			fForeColor			= flag.ForeColor;
			fBackColor			= flag.BackColor;
		}

		public string TypeName
		{
			get { return fType; } 
			set { fType = value; }
		}

		public int IconIndex
		{
			get { return fIconIndex; } 
			set { fIconIndex = value; }
		}

		public int CheckedIconIndex
		{
			get { return fCheckedIconIndex; } 
			set { fCheckedIconIndex = value; }
		}

		public bool Checked
		{
			get { return fChecked; } 
			set { fChecked = value; }
		}

		/// <summary>
		/// A flag counts as checkable only when its plain and checked icons differ. With equal
		/// indices, toggling Checked would change nothing visible.
		/// </summary>
		public bool IsCheckable
		{ 
			get { return fIconIndex != fCheckedIconIndex; }
		}
		public Color ForeColor
		{
			get { return fForeColor; } 
			set { fForeColor = value; }
		}

		public Color BackColor
		{
			get { return fBackColor; } 
			set { fBackColor = value; }
		}

		internal void Save(XmlWriter writer)
		{
			writer.WriteStartElement("flag");
			writer.WriteAttributeString("type", TypeName);
			writer.WriteAttributeString("iconindex", IconIndex.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("checkediconindex", CheckedIconIndex.ToString(CultureInfo.InvariantCulture));
			// bool.ToString gives "True" or "False", which bool.Parse in Load accepts.
			// ColorTranslator.ToHtml writes either a "#rrggbb" value or a colour name, and
			// FromHtml reads both.
			writer.WriteAttributeString("checked", Checked.ToString());
			writer.WriteAttributeString("backcolor", ColorTranslator.ToHtml(BackColor));
			writer.WriteAttributeString("forecolor", ColorTranslator.ToHtml(ForeColor));
			writer.WriteEndElement();
		}

		/// <summary>
		/// The reader must be positioned on the flag element. Unknown attributes are ignored, and a
		/// malformed number or boolean throws FormatException from int.Parse or bool.Parse.
		/// </summary>
		internal static Flag Load(XmlReader xml)
		{
			Flag flag = new Flag();
			while(xml.MoveToNextAttribute())
			{
				switch(xml.Name)
				{
					case "type":
						flag.TypeName = xml.Value;
						break;

					case "iconindex":
						flag.IconIndex = int.Parse(xml.Value, CultureInfo.InvariantCulture);
						break;

					case "checkediconindex":
						flag.CheckedIconIndex = int.Parse(xml.Value, CultureInfo.InvariantCulture);
						break;

					case "checked":
						flag.Checked = bool.Parse(xml.Value);
						break;

					case "backcolor":
						flag.BackColor = ColorTranslator.FromHtml(xml.Value);
						break;

					case "forecolor":
						flag.ForeColor = ColorTranslator.FromHtml(xml.Value);
						break;
				}
			}
			// After the attributes, Read moves the reader on to the next node, so the caller's
			// loop continues after this element instead of reading it again.
			xml.Read();
			return flag;
		}

		public object Clone()
		{
			return new Flag(TypeName, IconIndex, CheckedIconIndex, Checked, ForeColor, BackColor);
		}
	}

	public sealed class FlagImages
	{
		private static Image[] fImages = null;
		private static Bitmap fMainImage = null;
		private static int fImagesAcross;
		private static int fImagesDown;

		private FlagImages()
		{
		}

		/// <summary>
		/// Integer division drops any partial icon at the right or bottom edge. A 320x96 bitmap,
		/// for example, gives 10 across, 3 down and 30 cache slots.
		/// </summary>
		static FlagImages()
		{
			fMainImage = Resources.Flags;
			int imageSize = 32;
			fImagesAcross = fMainImage.Width/imageSize;
			fImagesDown = fMainImage.Height/imageSize;
			int imageCount = fImagesAcross * fImagesDown;
			fImages = new Image[imageCount];
		}

		private static Image CreateImage(int index)
		{
			int imageSize = 32;
			// Icons are numbered down each column first. With 3 icons down, index 7 gives row 1
			// and column 2, so its rectangle starts at (64, 32).
			int row = index%fImagesDown;
			int column = index/fImagesDown;
			Rectangle rectangle = new Rectangle(imageSize*column, imageSize*row, imageSize, imageSize);
			return fMainImage.Clone(rectangle, fMainImage.PixelFormat);
		}

		public static Image GetImage(int index)
		{
			// An index outside the cache's range throws IndexOutOfRangeException. The cache has no
			// locking, so two threads asking for the same icon at once may each cut a copy.
			if(fImages[index] == null)
				fImages[index] = CreateImage(index);
			return fImages[index];
		}
	}
}
