/*
 * Lays out and draws an InkString: runs of text and handwritten ink words, each ink word scaled so
 * that its stored 500-unit height fills the line. Format breaks the text into lines at blanks
 * (or only at line breaks when not wrapping), in the pixels of the device context; Draw paints the
 * lines with the text colour and renders the ink words. ToString gives the text with each ink word
 * as one U+FFFF character, and GetInkTextWord the word at such a position. The font is the one
 * last made by CreateFont for the device context.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Text;

namespace Garviria.OnCourse.Ink
{
	/// <summary>One handwritten word of an InkString: its recognised text and its ink.</summary>
	internal sealed class InkTextWord
	{
		private string fText;
		private Microsoft.Ink.Ink fInk;

		internal InkTextWord(string text, Microsoft.Ink.Ink ink)
		{
			fText = text;
			fInk = ink;
		}

		public string Text
		{
			get { return fText; }
		}

		public Microsoft.Ink.Ink Ink
		{
			get { return fInk; }
		}
	}

	/// <summary>One formatted line: positions Start to End of the formatter's text, Width pixels wide.</summary>
	internal sealed class InkTextLine
	{
		private int fStart;
		private int fEnd;
		private float fWidth;

		internal InkTextLine(int start, int end, float width)
		{
			fStart = start;
			fEnd = end;
			fWidth = width;
		}

		public int Start
		{
			get { return fStart; }
		}

		public int End
		{
			get { return fEnd; }
		}

		public float Width
		{
			get { return fWidth; }
		}
	}

	internal sealed class InkTextFormatter
	{
		internal const char InkWordMark = '\uffff';
		private const float InkHeight = 500f;

		[ThreadStatic]
		private static Font sFont;
		private static string sInkPrefix;

		private StringBuilder fText = new StringBuilder();
		private Hashtable fWords = new Hashtable();
		private Color fColor;
		private bool fRenderInk;
		private HotkeyPrefix fHotkeyPrefix;

		public InkTextFormatter(InkString text, Color color, bool renderInk)
			: this(text, color, renderInk, HotkeyPrefix.None)
		{
		}

		public InkTextFormatter(InkString text, Color color, bool renderInk, HotkeyPrefix hotkeyPrefix)
		{
			fColor = color;
			fRenderInk = renderInk;
			fHotkeyPrefix = hotkeyPrefix;
			Parse(text.ToString());
		}

		/// <summary>The first seven characters every saved base64 ink starts with; the InkString leaves them out.</summary>
		private static string InkPrefix
		{
			get
			{
				if (sInkPrefix == null)
				{
					byte[] empty = new Microsoft.Ink.Ink().Save(Microsoft.Ink.PersistenceFormat.Base64InkSerializedFormat);
					sInkPrefix = Encoding.UTF8.GetString(empty, 0, 7);
				}
				return sInkPrefix;
			}
		}

		/// <summary>Splits the encoded text: '\' escapes, '{text|ink|alternates}' is an ink word.</summary>
		private void Parse(string encoded)
		{
			int index = 0;
			while (index < encoded.Length)
			{
				char c = encoded[index++];
				if (c == InkString.InkEscape && index < encoded.Length)
				{
					fText.Append(encoded[index++]);
				}
				else if (c == InkString.InkOpen)
				{
					StringBuilder word = new StringBuilder();
					StringBuilder data = new StringBuilder();
					int part = 0;
					while (index < encoded.Length && encoded[index] != InkString.InkClose)
					{
						char d = encoded[index++];
						if (part == 0 && d == InkString.InkEscape && index < encoded.Length) word.Append(encoded[index++]);
						else if (d == InkString.InkSeparator) part++;
						else if (part == 0) word.Append(d);
						else if (part == 1) data.Append(d);
					}
					index++;
					Microsoft.Ink.Ink ink = new Microsoft.Ink.Ink();
					if (data.Length > 0)
					{
						try
						{
							ink.Load(Encoding.UTF8.GetBytes(InkPrefix + data.ToString()));
						}
						catch (Exception)
						{
							ink = new Microsoft.Ink.Ink();
						}
					}
					fWords[fText.Length] = new InkTextWord(word.ToString(), ink);
					fText.Append(InkWordMark);
				}
				else
				{
					fText.Append(c);
				}
			}
		}

		public override string ToString()
		{
			return fText.ToString();
		}

		public InkTextWord GetInkTextWord(int position)
		{
			return fWords[position] as InkTextWord;
		}

		/// <summary>Makes a GDI font for the device context and remembers it as the font to lay out with.</summary>
		public static IntPtr CreateFont(IntPtr dc, Font font)
		{
			sFont = font;
			return font.ToHfont();
		}

		public static int DpiY(IntPtr dc)
		{
			try
			{
				using (Graphics graphics = Graphics.FromHdc(dc))
				{
					return (int)graphics.DpiY;
				}
			}
			catch (Exception)
			{
				using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
				{
					return (int)graphics.DpiY;
				}
			}
		}

		private static Font CurrentFont
		{
			get { return sFont ?? SystemFonts.DefaultFont; }
		}

		private float Width(Graphics measure, int position, float inkScale, float dpi)
		{
			char c = fText[position];
			if (c == InkWordMark)
			{
				InkTextWord word = GetInkTextWord(position);
				Rectangle box = word != null ? word.Ink.GetBoundingBox() : Rectangle.Empty;
				return box.Width * inkScale * dpi / 2540f;
			}
			if (c == '\r' || c == '\n') return 0f;
			using (StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone())
			{
				format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
				return measure.MeasureString(c.ToString(), CurrentFont, PointF.Empty, format).Width;
			}
		}

		/// <summary>Breaks the text into lines no wider than the rectangle (when wrapping and it has a width).</summary>
		public ArrayList Format(IntPtr dc, RectangleF layoutRectangle, bool wrapping, float inkScale, int baseGap)
		{
			ArrayList lines = new ArrayList();
			using (Bitmap bitmap = new Bitmap(1, 1))
			using (Graphics measure = Graphics.FromImage(bitmap))
			{
				float dpi = measure.DpiY;
				float limit = wrapping && layoutRectangle.Width > 0 ? layoutRectangle.Width : float.MaxValue;
				int start = 0, lastBlank = -1;
				float x = 0f, widthAtBlank = 0f;
				for (int i = 0; i < fText.Length; i++)
				{
					char c = fText[i];
					if (c == '\r' || c == '\n')
					{
						lines.Add(new InkTextLine(start, i, x));
						if (c == '\r' && i + 1 < fText.Length && fText[i + 1] == '\n') i++;
						start = i + 1;
						x = 0f;
						lastBlank = -1;
						continue;
					}
					float w = Width(measure, i, inkScale, dpi) + (c == InkWordMark ? baseGap : 0);
					if (x + w > limit && i > start && c != ' ')
					{
						if (lastBlank > start)
						{
							lines.Add(new InkTextLine(start, lastBlank, widthAtBlank));
							start = lastBlank;
							x = 0f;
							for (int k = start; k < i; k++) x += Width(measure, k, inkScale, dpi);
						}
						else
						{
							lines.Add(new InkTextLine(start, i, x));
							start = i;
							x = 0f;
						}
						lastBlank = -1;
					}
					x += w;
					if (c == ' ')
					{
						lastBlank = i + 1;
						widthAtBlank = x;
					}
				}
				lines.Add(new InkTextLine(start, fText.Length, x));
			}
			return lines;
		}

		/// <summary>Paints the lines one under the other from the rectangle's top, aligned in it.</summary>
		public void Draw(IntPtr dc, ArrayList lines, RectangleF layoutRectangle, float inkScale, int baseGap, int baseline, int descent, int lineGap, StringAlignment alignment, Rectangle clipRectangle, int offsetX, int offsetY, bool clip)
		{
			Graphics graphics;
			try
			{
				graphics = Graphics.FromHdc(dc);
			}
			catch (Exception)
			{
				return;
			}
			using (graphics)
			using (Brush brush = new SolidBrush(fColor))
			using (StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone())
			{
				format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
				format.HotkeyPrefix = fHotkeyPrefix;
				if (clip && !clipRectangle.IsEmpty) graphics.SetClip(clipRectangle);
				float dpi = graphics.DpiY;
				float y = layoutRectangle.Y + offsetY;
				foreach (InkTextLine line in lines)
				{
					float x = layoutRectangle.X + offsetX;
					if (alignment == StringAlignment.Center) x += (layoutRectangle.Width - line.Width) / 2f;
					else if (alignment == StringAlignment.Far) x += layoutRectangle.Width - line.Width;
					int runStart = line.Start;
					for (int i = line.Start; i <= line.End; i++)
					{
						bool word = i < line.End && fText[i] == InkWordMark;
						if ((word || i == line.End) && i > runStart)
						{
							string run = fText.ToString(runStart, i - runStart);
							graphics.DrawString(run, CurrentFont, brush, x, y, format);
							x += graphics.MeasureString(run, CurrentFont, PointF.Empty, format).Width;
						}
						if (word)
						{
							InkTextWord inkWord = GetInkTextWord(i);
							if (fRenderInk && inkWord != null && inkWord.Ink.Strokes.Count > 0)
							{
								DrawInk(graphics, inkWord.Ink, x, y + baseline, inkScale, dpi);
							}
							x += Width(graphics, i, inkScale, dpi) + baseGap;
							runStart = i + 1;
						}
					}
					y += baseline + descent + lineGap;
				}
			}
		}

		/// <summary>Renders an ink word with its baseline (ink y 0) at the given pixel position.</summary>
		private void DrawInk(Graphics graphics, Microsoft.Ink.Ink ink, float x, float baselineY, float inkScale, float dpi)
		{
			Rectangle box = ink.GetBoundingBox();
			Microsoft.Ink.Renderer renderer = new Microsoft.Ink.Renderer();
			using (Matrix view = new Matrix())
			{
				view.Translate(x * 2540f / dpi, baselineY * 2540f / dpi);
				view.Scale(inkScale, inkScale);
				view.Translate(-box.X, 0);
				renderer.SetViewTransform(view);
			}
			foreach (Microsoft.Ink.Stroke stroke in ink.Strokes)
			{
				Microsoft.Ink.DrawingAttributes attributes = stroke.DrawingAttributes.Clone();
				attributes.Color = fColor;
				renderer.Draw(graphics, stroke, attributes);
			}
		}
	}
}
