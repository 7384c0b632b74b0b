/*
 * Writes one worksheet as Excel XML Spreadsheet text straight to a file stream, so calls emit XML
 * in the order they are made. The needed order is: check Initialized, register styles with
 * AddStyle and columns with AddColumn, then call Open to write the header, styles and columns.
 * Next comes NewRow, SetCell calls and EndRow for each row, then Close, and optionally Run to open
 * the finished file. Style indexes from AddStyle are written as IDs offset by 21, so style 0
 * becomes s21; SetStyle, NewRow and SetCell all apply the same offset so they stay in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace NordeRixSuiteAddIn.HelperClasses
{
	public class ExcelExporter
	{
		/// <summary>
		/// Style flags are combined with bitwise OR and passed to AddStyle; SetStyle tests each bit
		/// on its own.
		/// </summary>
		public const int XLS_NOSTYLE			= 0x0000;

		public const int XLS_HCENTER			= 0x0001;
		public const int XLS_HLEFT				= 0x0002;
		public const int XLS_HRIGHT				= 0x0004;

		public const int XLS_VTOP				= 0x0008;
		public const int XLS_VCENTER			= 0x0010;
		public const int XLS_VBOTTOM			= 0x0020;

		public const int XLS_WRAP				= 0x0040;

		public const int XLS_BORDER				= 0x0080;

		public const int XLS_BOLD				= 0x0100;
		public const int XLS_LINE				= 0x0200;
		public const int XLS_ITALICS			= 0x0400;

		/// <summary>
		/// The number-format flags choose how Excel shows a cell; the trailing comments name the
		/// cell value each pairs with.
		/// </summary>
		public const int XLS_DATE				= 0x0800;					// dateTime
		public const int XLS_TIME				= 0x1000;					// dateTime
		public const int XLS_CURRENCY			= 0x2000;					// float
		public const int XLS_PERCENT			= 0x4000;					// float

		/// <summary>
		/// Horizontal alignments by name, with the style bits AddStyle takes; SetStyle knows no
		/// fill alignment, so HFill leaves Excel's general alignment.
		/// </summary>
		public enum eAlignmentType
		{
			HFill = XLS_NOSTYLE,
			HCenter = XLS_HCENTER,
			HLeft = XLS_HLEFT,
			HRight = XLS_HRIGHT,
		}

		/// <summary>
		/// Immutable style record; a FontSize of -1 and a Transparent Color mean no size and no
		/// fill are written.
		/// </summary>
		private class StyleDefinition
		{
			private int m_styleBits;
			public int StyleBits
			{
				get { return m_styleBits; }
			}

			private int m_fontSize = -1;
			public int FontSize
			{
				get { return m_fontSize; }
			}
			
			private Color m_color = Color.Transparent;
			public Color Color
			{
				get { return m_color; }
			}

			public StyleDefinition(int styleBits)
			{
				m_styleBits = styleBits;
			}

			public StyleDefinition(int styleBits, int fontSize)
			{
				m_styleBits = styleBits;
				m_fontSize = fontSize;
			}

			public StyleDefinition(int styleBits, int fontSize, Color color)
			{
				m_styleBits = styleBits;
				m_fontSize = fontSize;
				m_color = color;
			}
		}

		private class ColumnDefinition
		{
			private double m_width;
			public double Width
			{
				get { return m_width; }
			}

			public ColumnDefinition(double width)
			{
				m_width = width;
			}
		}

		private System.IO.TextWriter m_textWriter;
		private List<StyleDefinition> m_styles;
		private List<ColumnDefinition> m_columns;
		private string m_filename;

		/// <summary>
		/// If the StreamWriter cannot be created, the user is told and the lists stay null, so
		/// every later call except Initialized and Run would throw NullReferenceException.
		/// </summary>
		public ExcelExporter(string filename)
		{
			m_filename = filename;

			try
			{
				// This may throw an due to file locking
				m_textWriter = new System.IO.StreamWriter(m_filename);
			}
			catch
			{
				// Notify user
				MessageBox.Show(String.Format("File \"{0}\" could not be created.  Please make sure the file is not currently open.", m_filename), "Error exporting project to Excel", MessageBoxButtons.OK, MessageBoxIcon.Error);

				// Return without initializing member variables
				return;
			}

			m_styles = new List<StyleDefinition>();
			m_columns = new List<ColumnDefinition>();
		}

		public bool Initialized
		{
			get {
				return m_textWriter != null;
			}
		}

		/// <summary>
		/// Must follow every AddStyle and AddColumn call, because only styles and columns
		/// registered by then are written. lineCount becomes the table's ExpandedRowCount, so it is
		/// given the number of rows the caller will write; the column count comes from m_columns.
		/// </summary>
		public void Open(int lineCount, string name)
		{
			// Write Excel Headers
			m_textWriter.Write("<?xml version=\"1.0\"?>\n");
			m_textWriter.Write("<?mso-application progid=\"Excel.Sheet\"?>\n");
			m_textWriter.Write("<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\"\n");
			m_textWriter.Write(" xmlns:o=\"urn:schemas-microsoft-com:office:office\"\n");
			m_textWriter.Write(" xmlns:x=\"urn:schemas-microsoft-com:office:excel\"\n");
			m_textWriter.Write(" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">\n");

			// Write all styles defined
			m_textWriter.Write(" <Styles>\n");
			m_textWriter.Write("  <Style ss:ID=\"Default\" ss:Name=\"Normal\">\n");
			m_textWriter.Write("   <Alignment ss:Vertical=\"Bottom\"/>\n");
			m_textWriter.Write("  </Style>\n");
			for(int index = 0; index < m_styles.Count; index++)
				this.SetStyle(index);
			m_textWriter.Write(" </Styles>\n");

			// Start new worksheet
			m_textWriter.Write(" <Worksheet ss:Name=\"{0}\">\n", MakeXML(name));

			// Start table
			m_textWriter.Write("  <Table ss:ExpandedColumnCount=\"{0}\" ss:ExpandedRowCount=\"{1}\">\n", m_columns.Count, lineCount);

			// Write all defined columns
			for (int index = 0; index < m_columns.Count; index++)
			{
				// A positive width is written in points as given; AddColumn() stores 0, which asks
				// Excel to auto-fit the column.
				if(m_columns[index].Width > 0)
					m_textWriter.Write("   <Column ss:Width=\"{0}\"/>\n", m_columns[index].Width.ToString(CultureInfo.InvariantCulture));
				else
					m_textWriter.Write("   <Column ss:AutoFitWidth=\"1\"/>\n");
			}
		}

		/// <summary>
		/// Opens the file through its shell association; call it after Close so the file is
		/// complete and released.
		/// </summary>
		public void Run()
		{
			if(!String.IsNullOrEmpty(m_filename))
				Process.Start(m_filename);
		}

		/// <summary>
		/// Closes the elements that Open began, so it must follow the last EndRow; the writer is
		/// disposed here, so any later write throws ObjectDisposedException.
		/// </summary>
		public void Close()
		{
			// Close table
			m_textWriter.Write("  </Table>\n");

			// Close worksheet
			m_textWriter.Write(" </Worksheet>\n");

			// End of document
			m_textWriter.Write("</Workbook>\n");

			m_textWriter.Flush();
			m_textWriter.Close();
			m_textWriter.Dispose();
		}

		public void NewRow()
		{
			NewRow(-1, 0);
		}

		public void NewRow(int styleIndex)
		{
			NewRow(styleIndex, 0);
		}

		/// <summary>
		/// A negative styleIndex leaves out the row style and a height of 0 leaves out the height;
		/// for example NewRow(2, 15) writes a row with style ID s23 and height 15.
		/// </summary>
		public void NewRow(int styleIndex, float height)
		{
			m_textWriter.Write("   <Row");
			if(styleIndex >= 0)
				m_textWriter.Write(" ss:StyleID=\"s{0}\"", styleIndex+21);
			if(height != 0)
				m_textWriter.Write(" ss:Height=\"{0}\"", height.ToString(CultureInfo.InvariantCulture));
			m_textWriter.Write(">\n");
		}

		public void EndRow()
		{
			m_textWriter.Write("   </Row>\n");
		}

		/// <summary>
		/// Writes one Style element for a registered style; it is called only from Open.
		/// </summary>
		private void SetStyle(int styleIndex)
		{
			m_textWriter.Write("  <Style ss:ID=\"s{0}\">\n", styleIndex+21);

			StyleDefinition sd = m_styles[styleIndex];

			// Write Interior
			if(sd.Color != Color.Transparent)
				m_textWriter.Write("   <Interior ss:Color=\"{0}\" ss:Pattern=\"Solid\"/>\n", string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}", sd.Color.R, sd.Color.G, sd.Color.B));

			// Write Alignment
			m_textWriter.Write("   <Alignment");
			// When several horizontal bits are set the last test wins, so Right beats Left beats
			// Center; the vertical tests likewise give Bottom over Top over Center.
			string horizontal = "";
			if((sd.StyleBits & XLS_HCENTER) == XLS_HCENTER)
				horizontal = "Center";
			if((sd.StyleBits & XLS_HLEFT) == XLS_HLEFT)
				horizontal = "Left";
			if((sd.StyleBits & XLS_HRIGHT) == XLS_HRIGHT)
				horizontal = "Right";
			if(!String.IsNullOrEmpty(horizontal))
				m_textWriter.Write(" ss:Horizontal=\"{0}\"", horizontal);
			string vertical = "";
			if((sd.StyleBits & XLS_VCENTER) == XLS_VCENTER)
				vertical = "Center";
			if((sd.StyleBits & XLS_VTOP) == XLS_VTOP)
				vertical = "Top";
			if((sd.StyleBits & XLS_VBOTTOM) == XLS_VBOTTOM)
				vertical = "Bottom";
			if(!String.IsNullOrEmpty(vertical))
				m_textWriter.Write(" ss:Vertical=\"{0}\"", vertical);
			if((sd.StyleBits & XLS_WRAP) == XLS_WRAP)
				m_textWriter.Write(" ss:WrapText=\"1\"");
			m_textWriter.Write("/>\n");

			// Write NumberFormat
			if((sd.StyleBits & XLS_DATE) == XLS_DATE)
				m_textWriter.Write("  <NumberFormat ss:Format=\"Short Date\"/>");
			if((sd.StyleBits & XLS_TIME) == XLS_TIME)
				m_textWriter.Write("  <NumberFormat ss:Format=\"Short Time\"/>");
			if((sd.StyleBits & XLS_CURRENCY) == XLS_CURRENCY)
				m_textWriter.Write("  <NumberFormat ss:Format=\"Currency\"/>");
			if((sd.StyleBits & XLS_PERCENT) == XLS_PERCENT)
				m_textWriter.Write("  <NumberFormat ss:Format=\"0%\"/>");

			// Write Border
			if((sd.StyleBits & XLS_BORDER) == XLS_BORDER)
			{
				m_textWriter.Write("   <Borders>\n");
				m_textWriter.Write("    <Border ss:Position=\"Bottom\" ss:LineStyle=\"Continuous\" ss:Weight=\"1\"/>\n");
				m_textWriter.Write("    <Border ss:Position=\"Left\" ss:LineStyle=\"Continuous\" ss:Weight=\"1\"/>\n");
				m_textWriter.Write("    <Border ss:Position=\"Right\" ss:LineStyle=\"Continuous\" ss:Weight=\"1\"/>\n");
				m_textWriter.Write("    <Border ss:Position=\"Top\" ss:LineStyle=\"Continuous\" ss:Weight=\"1\"/>\n");
				m_textWriter.Write("   </Borders>\n");
			}

			// Write Font
			m_textWriter.Write("   <Font x:Family=\"Swiss\"");
			// FontSize -1 is the unset default, so any size from 0 up is written.
			if(sd.FontSize >= 0)
				m_textWriter.Write(" ss:Size=\"{0}\"", sd.FontSize);
			if((sd.StyleBits & XLS_BOLD) == XLS_BOLD)
				m_textWriter.Write(" ss:Bold=\"1\"");
			if((sd.StyleBits & XLS_LINE) == XLS_LINE)
				m_textWriter.Write(" ss:Underline=\"Single\"");
			if((sd.StyleBits & XLS_ITALICS) == XLS_ITALICS)
				m_textWriter.Write(" ss:Italic=\"1\"");
			m_textWriter.Write("/>\n");

			m_textWriter.Write("  </Style>\n");
		}

		/// <summary>
		/// The ampersand is replaced first so the entities produced by the later replacements are
		/// not escaped a second time; quotes are escaped because the worksheet name lands inside an
		/// attribute.
		/// </summary>
		private string MakeXML(string text)
		{
			text = text.Replace("&", "&amp;");
			text = text.Replace("<", "&lt;");
			text = text.Replace(">", "&gt;");
			text = text.Replace("\"", "&quot;");
			text = text.Replace("ö", "&#246;");
			text = text.Replace("ä", "&#228;");
			text = text.Replace("ü", "&#252;");
			text = text.Replace("Ö", "&#214;");
			text = text.Replace("Ä", "&#196;");
			text = text.Replace("Ü", "&#220;");
			text = text.Replace("ß", "&#223;");

			return text;
		}

		/// <summary>
		/// Each call wraps a new object, so IndexOf finds the one just added and returns Count
		/// minus one; the first style gets 0, which is referenced later as s21.
		/// </summary>
		private int AddStyle(StyleDefinition styleDefinition)
		{
			m_styles.Add(styleDefinition);
			return m_styles.IndexOf(styleDefinition);
		}

		public int AddStyle(int styleBits)
		{
			return this.AddStyle(new StyleDefinition(styleBits));
		}

		public int AddStyle(int styleBits, int fontSize)
		{
			return this.AddStyle(new StyleDefinition(styleBits, fontSize));
		}

		public int AddStyle(int styleBits, int fontSize, Color color)
		{
			return this.AddStyle(new StyleDefinition(styleBits, fontSize, color));
		}

		public void AddColumn()
		{
			m_columns.Add(new ColumnDefinition(0));
		}

		public void AddColumn(double width)
		{
			m_columns.Add(new ColumnDefinition(width));
		}

		public void SetCell(string data)
		{
			this.SetCell(data, -1);
		}

		/// <summary>
		/// A styleIndex of -1 or less writes the cell without a style; the text goes through
		/// MakeXML, while the number and date overloads write their values without escaping.
		/// </summary>
		public void SetCell(string data, int styleIndex)
		{
			if(styleIndex > -1)
				m_textWriter.Write("    <Cell ss:StyleID=\"s{0}\"><Data ss:Type=\"String\">{1}</Data></Cell>\n", styleIndex+21, MakeXML(data));
			else
				m_textWriter.Write("    <Cell><Data ss:Type=\"String\">{0}</Data></Cell>\n", MakeXML(data));
		}

		public void SetCell(DateTime data)
		{
			this.SetCell(data, -1);
		}

		/// <summary>
		/// The "s" format gives the sortable form year-month-day, a T, then hours:minutes:seconds,
		/// with no time zone.
		/// </summary>
		public void SetCell(DateTime data, int styleIndex)
		{
			if(styleIndex > -1)
				m_textWriter.Write("    <Cell ss:StyleID=\"s{0}\"><Data ss:Type=\"DateTime\">{1}</Data></Cell>\n", styleIndex+21, data.ToString("s"));
			else
				m_textWriter.Write("    <Cell><Data ss:Type=\"DateTime\">{0}</Data></Cell>\n", data.ToString("s"));
		}

		public void SetCell(int data)
		{
			this.SetCell(data, -1);
		}

		/// <summary>
		/// Integers are routed through the float overload, so they are written as Number cells.
		/// </summary>
		public void SetCell(int data, int styleIndex)
		{
			this.SetCell((float) data, styleIndex);
		}

		public void SetCell(float data)
		{
			this.SetCell(data, -1);
		}

		public void SetCell(float data, int styleIndex)
		{
			if(styleIndex > -1)
				m_textWriter.Write("    <Cell ss:StyleID=\"s{0}\"><Data ss:Type=\"Number\">{1}</Data></Cell>\n", styleIndex+21, data.ToString(CultureInfo.InvariantCulture));
			else
				m_textWriter.Write("    <Cell><Data ss:Type=\"Number\">{0}</Data></Cell>\n", data.ToString(CultureInfo.InvariantCulture));
		}
	}
}
