/*
 * Stand-in for DevExpress.Utils: the shared enums, key shortcut and appearance objects that the
 * grid, tree-list and editor stand-ins use. An AppearanceObject holds colours and a font, and its
 * Options say which of them override the control's defaults; one that sets no font gives the
 * default font.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DevExpress.Utils
{
	public enum DefaultBoolean
	{
		True,
		False,
		Default
	}

	public enum EditorShowMode
	{
		Default,
		MouseDown,
		MouseUp,
		Click,
		MouseDownFocused
	}

	public enum HorzAlignment
	{
		Default,
		Near,
		Center,
		Far
	}

	public enum VertAlignment
	{
		Default,
		Top,
		Center,
		Bottom
	}

	public class KeyShortcut
	{
		private Keys fKey;

		public KeyShortcut(Keys key)
		{
			fKey = key;
		}

		public Keys Key
		{
			get { return fKey; }
		}

		public static KeyShortcut Empty
		{
			get { return new KeyShortcut(Keys.None); }
		}
	}

	public class AppearanceOptions
	{
		public bool UseBackColor { get; set; }
		public bool UseForeColor { get; set; }
		public bool UseFont { get; set; }
		public bool UseBorderColor { get; set; }
		public bool UseTextOptions { get; set; }
		public bool UseImage { get; set; }
	}

	public class TextOptions
	{
		public HorzAlignment HAlignment { get; set; }
		public VertAlignment VAlignment { get; set; }
	}

	public class AppearanceObject
	{
		private Color fBackColor = Color.Empty;
		private Color fForeColor = Color.Empty;
		private Font fFont = null;
		private AppearanceOptions fOptions = new AppearanceOptions();
		private TextOptions fTextOptions = new TextOptions();

		public Color BackColor
		{
			get { return fBackColor; }
			set { fBackColor = value; fOptions.UseBackColor = true; }
		}

		public Color BackColor2 { get; set; }

		public Color ForeColor
		{
			get { return fForeColor; }
			set { fForeColor = value; fOptions.UseForeColor = true; }
		}

		public Color BorderColor { get; set; }

		public Font Font
		{
			get { return fFont ?? Control.DefaultFont; }
			set { fFont = value; fOptions.UseFont = value != null; }
		}

		public LinearGradientMode GradientMode { get; set; }

		public Image Image { get; set; }

		public AppearanceOptions Options
		{
			get { return fOptions; }
		}

		public TextOptions TextOptions
		{
			get { return fTextOptions; }
		}

		/// <summary>Copies the colours and font that this appearance sets over the given defaults.</summary>
		public void Combine(ref Color backColor, ref Color foreColor, ref Font font)
		{
			if (fOptions.UseBackColor && !fBackColor.IsEmpty) backColor = fBackColor;
			if (fOptions.UseForeColor && !fForeColor.IsEmpty) foreColor = fForeColor;
			if (fOptions.UseFont && fFont != null) font = fFont;
		}

		/// <summary>
		/// The library's Assign copies every setting; this one copies only the two colours, the
		/// second back colour, the font and three of the use flags.
		/// </summary>
		public void Assign(AppearanceObject source)
		{
			fBackColor = source.fBackColor;
			fForeColor = source.fForeColor;
			fFont = source.fFont;
			BackColor2 = source.BackColor2;
			fOptions.UseBackColor = source.fOptions.UseBackColor;
			fOptions.UseForeColor = source.fOptions.UseForeColor;
			fOptions.UseFont = source.fOptions.UseFont;
		}

		/// <summary>
		/// The library's Reset clears every setting; this one leaves the second and border colours,
		/// the gradient, the image and the text options as they were.
		/// </summary>
		public void Reset()
		{
			fBackColor = Color.Empty;
			fForeColor = Color.Empty;
			fFont = null;
			fOptions = new AppearanceOptions();
		}
	}
}

namespace DevExpress.Utils.Drawing
{
	/// <summary>Brushes for one paint pass; they are freed with the cache.</summary>
	public class GraphicsCache : IDisposable
	{
		private Graphics fGraphics;
		private System.Collections.Generic.List<Brush> fBrushes = new System.Collections.Generic.List<Brush>();

		public GraphicsCache(Graphics graphics)
		{
			fGraphics = graphics;
		}

		public Graphics Graphics
		{
			get { return fGraphics; }
		}

		/// <summary>
		/// Each call makes a new brush that is held until Dispose, where the library hands back a
		/// cached brush for each colour.
		/// </summary>
		public Brush GetSolidBrush(Color color)
		{
			Brush brush = new SolidBrush(color);
			fBrushes.Add(brush);
			return brush;
		}

		public Brush GetGradientBrush(Rectangle rect, Color color1, Color color2, LinearGradientMode mode)
		{
			if (rect.Width <= 0 || rect.Height <= 0) return GetSolidBrush(color1);
			Brush brush = new LinearGradientBrush(rect, color1, color2, mode);
			fBrushes.Add(brush);
			return brush;
		}

		public void Dispose()
		{
			foreach (Brush brush in fBrushes) brush.Dispose();
			fBrushes.Clear();
		}
	}
}
