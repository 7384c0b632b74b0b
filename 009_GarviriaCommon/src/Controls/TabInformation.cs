/*
 * Per-tab state of a tab strip: label, colour, icon, an active flag, a caller tag, an outline path,
 * and Start and End positions along the strip.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Garviria.Common.Controls
{
	/// <summary>
	/// Per-tab state: label, colour, icon, an active flag, a caller tag, a GraphicsPath, and Start
	/// and End positions. Length is End minus Start, which is 100 for a new tab.
	/// </summary>
	public class TabInformation
	{
		private Image fIcon;
		private string fLabel = "";
		private Color fColor = Color.Empty;
		private int fStart = 0;
		private int fEnd = 100;
		private bool fActive = true;
		private GraphicsPath fPath = new GraphicsPath();
		private object fTag = null;

		public TabInformation()
		{
		}

		public string  Label
		{
			get
			{
				return fLabel;
			}
			set 
			{
				fLabel = value;
			}
		}

		public Color Color
		{
			get
			{
				return fColor;
			}
			set
			{
				fColor = value;
			}
		}

		public int Start
		{
			get
			{
				return fStart;
			}
			set
			{
				fStart = value;
			}
		}

		public int End
		{
			get
			{
				return fEnd;
			}
			set
			{
				fEnd = value;
			}
		}

		public Image Icon
		{
			get
			{
				return fIcon;
			}
			set
			{
				fIcon = value;
			}
		}

		public bool Active
		{
			get
			{
				return fActive;
			}
			set
			{
				fActive = value;
			}
		}

		public GraphicsPath Path
		{
			get
			{
				return fPath;
			}
			set
			{
				fPath = value;
			}
		}

		public object Tag
		{
			get
			{
				return fTag;
			}
			set
			{
				fTag = value;
			}
		}
		public int Length
		{
			get
			{
				return fEnd - fStart;
			}
		}
	}
}
