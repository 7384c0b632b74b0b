/*
 * Runs a font dialog around one working Font (fFont), a requested style (fFontStyle), a baseline,
 * a colour and a FormatFlags mask that records which attributes are decided. A caller sets
 * ChosenFont, Style, Baseline and Color, then Mask, so that the bits it clears show as blank text
 * or indeterminate check boxes. Setting Color afterwards marks colour as decided again. The list,
 * text box, check box and colour handlers rebuild fFont and set mask bits. They then call
 * UpdateFromFontStyle to sync the check boxes and invalidate fSample, whose Paint draws the
 * preview. fIgnoreEvent stops a list selection that writes its text box from re-running that box's
 * search.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using Garviria.OnCourse.Ink;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Garviria.OnCourse.Dialogs
{
	public class FormatFont : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button fOK;
		private System.Windows.Forms.Button fCancel;
		private System.Windows.Forms.TextBox fFontName;
		private System.Windows.Forms.TextBox fFontSize;
		private System.Windows.Forms.ListBox fFontNames;
		private System.Windows.Forms.ListBox fFontSizes;
		private System.Windows.Forms.Button fColorButton;
		private System.Windows.Forms.CheckBox fBold;
		private System.Windows.Forms.CheckBox fItalic;
		private System.Windows.Forms.CheckBox fUnderline;
		private System.Windows.Forms.Panel fSample;
		private System.Windows.Forms.CheckBox fStrikeout;
		private System.Windows.Forms.CheckBox fSuperscript;
		private System.Windows.Forms.CheckBox fSubscript;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
		
		/// <summary>
		/// The working font, always replaced and never mutated, and returned by ChosenFont.
		/// </summary>
		Font fFont = Control.DefaultFont;
		/// <summary>
		/// Style bits as requested. fFont gets them only after Format.GetSafeFontStyle is applied
		/// for the current family, so fFont.Style can differ from this.
		/// </summary>
		FontStyle fFontStyle = Control.DefaultFont.Style;
		Baseline fBaseline = Baseline.Normal;
		Color fColor = Control.DefaultForeColor;
		/// <summary>
		/// A set bit means that attribute is decided. A cleared bit shows as an empty text box, an
		/// indeterminate check box or a transparent colour swatch.
		/// </summary>
		FormatFlags fMask = FormatFlags.All;
		ColorCollection fColors = new ColorCollection();
		/// <summary>
		/// True only while a list selection writes into its own text box, so that box's TextChanged
		/// handler returns at once.
		/// </summary>
		bool fIgnoreEvent = false;
		Garviria.OnCourse.Ink.InputScopeProvider fInputScopeProvider;

		private System.ComponentModel.IContainer components = null;

		#region Constructors
		/// <summary>
		/// The size list gets fixed whole-number entries and the name list gets every installed
		/// family, before the default font is shown.
		/// </summary>
		public FormatFont()
		{
			InitializeComponent();
			I18N.LocalizeControl(this);

			fColors = new ColorCollection();
			fFontSizes.Items.AddRange(new string[] {"8", "9", "10", "11", "12", "14", "16", "18", "20", "22", "24", "26", "28", "36", "48", "72"});

			using (System.Drawing.Text.InstalledFontCollection fonts = new System.Drawing.Text.InstalledFontCollection())
				foreach (System.Drawing.FontFamily fam in fonts.Families)
					fFontNames.Items.Add(fam.Name);
			
			Load += new EventHandler(Font_Load);						

			// When the family is in the list, this selection runs FontNames_SelectedIndexChanged,
			// which fills the name text box and rebuilds fFont.
			fFontNames.SelectedItem = fFont.FontFamily.Name;
			// FontSize_TextChanged then selects the list entry only if the text matches one
			// exactly; otherwise no size is selected.
			fFontSize.Text = fFont.SizeInPoints.ToString(CultureInfo.CurrentCulture);
			UpdateColorButton(fColorButton, fColor);
			UpdateFromFontStyle();
		}

		#endregion

		#region Data Properties

		public Font ChosenFont
		{
			get
			{
				return fFont;
			}
			// Name and size text are written only when their mask bits are set, so undecided
			// fields stay blank. The text write can in turn select the list entry and rebuild
			// fFont.
			set
			{
				fFont = value;
				fFontStyle = value.Style;
				if ((fMask & FormatFlags.FontName) == FormatFlags.FontName)
					fFontName.Text = fFont.FontFamily.Name;
				if ((fMask & FormatFlags.FontSize) == FormatFlags.FontSize)
					fFontSize.Text = fFont.SizeInPoints.ToString(CultureInfo.CurrentCulture);
				UpdateFromFontStyle();
				fSample.Invalidate();
			}
		}

		public string FontName
		{
			get
			{
				return fFont.FontFamily.Name;
			}
			// If the name does not resolve to a family, the ArgumentException is swallowed and
			// both fFont and the text box stay unchanged.
			set
			{
				try
				{
					fFont = new Font(value, fFont.SizeInPoints, Format.GetSafeFontStyle(new FontFamily(value), fFontStyle));
					if ((fMask & FormatFlags.FontName) == FormatFlags.FontName)
						fFontName.Text = value;
				}
				catch (ArgumentException) // Font not found
				{
				}
			}
		}

		public float FontSize
		{
			get
			{
				return fFont.SizeInPoints;
			}
			set
			{
				// Sizes below 4 give a 10-point font, for example 2 becomes 10. The new font keeps
				// fFont.Style rather than fFontStyle.
				float fontSize = (value < 4F) ? 10F : value;
				fFont = new Font(fFont.FontFamily, fontSize, fFont.Style);
				if ((fMask & FormatFlags.FontSize) == FormatFlags.FontSize)
					fFontSize.Text = fontSize.ToString(CultureInfo.CurrentCulture);
			}
		}

		public Color Color
		{
			get
			{
				return fColor;
			}
			// Marks colour as decided, so the button shows the swatch even after Mask cleared the
			// bit.
			set
			{
				fColor = value;
				fMask |= FormatFlags.Color;
				UpdateColorButton(fColorButton, value);
				fSample.Invalidate();
			}
		}

		public ColorCollection Colors
		{
			get
			{
				return fColors;
			}
			set
			{
				fColors = value;
			}
		}

		public Baseline Baseline
		{
			get
			{
				return fBaseline;
			}
			set
			{
				fBaseline = value;
				UpdateFromFontStyle();
				fSample.Invalidate();
			}
		}

		public FormatFlags Style
		{
			get
			{
				// Reads the filtered fFont.Style, not fFontStyle. The casts in both directions
				// treat FormatFlags style bits as FontStyle values bit for bit.
				return (FormatFlags) fFont.Style;
			}
			set
			{
				fFontStyle = (FontStyle) value;
				fFont = new Font(fFont, Format.GetSafeFontStyle(fFont.FontFamily, fFontStyle));
				UpdateFromFontStyle();
				fSample.Invalidate();
			}
		}

		public FormatFlags Mask
		{
			get
			{
				return fMask;
			}
			// Only cleared bits change controls; a set bit never turns an indeterminate box back.
			// fMask is stored after the text boxes are blanked, so mask changes made by their
			// TextChanged handlers are overwritten by value.
			set
			{
				if ((value & FormatFlags.Bold) != FormatFlags.Bold)
					fBold.CheckState = CheckState.Indeterminate;
				if ((value & FormatFlags.Italic) != FormatFlags.Italic)
					fItalic.CheckState = CheckState.Indeterminate;
				if ((value & FormatFlags.Underline) != FormatFlags.Underline)
					fUnderline.CheckState = CheckState.Indeterminate;
				if ((value & FormatFlags.Strikeout) != FormatFlags.Strikeout)
					fStrikeout.CheckState = CheckState.Indeterminate;
				if ((value & FormatFlags.Baseline) != FormatFlags.Baseline)
				{
					fSuperscript.CheckState = CheckState.Indeterminate;
					fSubscript.CheckState = CheckState.Indeterminate;
				}
				if ((value & FormatFlags.FontName) != FormatFlags.FontName)
					fFontName.Text = String.Empty;
				if ((value & FormatFlags.FontSize) != FormatFlags.FontSize)
					fFontSize.Text = String.Empty;

				fMask = value;
				UpdateColorButton(fColorButton, fColor);
				fSample.Invalidate();
			}
		}

		#endregion

		#region InitializeComponent

		/// <summary>
		/// Every check box has AutoCheck off, so only its Click handler and UpdateFromFontStyle
		/// change its state.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormatFont));
			this.fFontName = new System.Windows.Forms.TextBox();
			this.fFontSize = new System.Windows.Forms.TextBox();
			this.fFontNames = new System.Windows.Forms.ListBox();
			this.fFontSizes = new System.Windows.Forms.ListBox();
			this.fColorButton = new System.Windows.Forms.Button();
			this.fBold = new System.Windows.Forms.CheckBox();
			this.fItalic = new System.Windows.Forms.CheckBox();
			this.fUnderline = new System.Windows.Forms.CheckBox();
			this.fSample = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.fSubscript = new System.Windows.Forms.CheckBox();
			this.fSuperscript = new System.Windows.Forms.CheckBox();
			this.fStrikeout = new System.Windows.Forms.CheckBox();
			this.fOK = new System.Windows.Forms.Button();
			this.fCancel = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.fInputScopeProvider = new Garviria.OnCourse.Ink.InputScopeProvider(this.components);
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.groupBox1.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// fFontName
			// 
			resources.ApplyResources(this.fFontName, "fFontName");
			this.fFontName.AccessibleRole = System.Windows.Forms.AccessibleRole.Text;
			this.fFontName.Name = "fFontName";
			this.fFontName.TextChanged += new System.EventHandler(this.FontName_TextChanged);
			// 
			// fFontSize
			// 
			resources.ApplyResources(this.fFontSize, "fFontSize");
			this.fFontSize.AccessibleRole = System.Windows.Forms.AccessibleRole.Text;
			this.fInputScopeProvider.SetInputScope(this.fFontSize, Garviria.OnCourse.Ink.InputScope.Digits);
			this.fFontSize.MinimumSize = new System.Drawing.Size(80, 0);
			this.fFontSize.Name = "fFontSize";
			this.fFontSize.TextChanged += new System.EventHandler(this.FontSize_TextChanged);
			// 
			// fFontNames
			// 
			resources.ApplyResources(this.fFontNames, "fFontNames");
			this.fFontNames.AccessibleRole = System.Windows.Forms.AccessibleRole.List;
			this.fFontNames.Name = "fFontNames";
			this.fFontNames.SelectedIndexChanged += new System.EventHandler(this.FontNames_SelectedIndexChanged);
			// 
			// fFontSizes
			// 
			resources.ApplyResources(this.fFontSizes, "fFontSizes");
			this.fFontSizes.AccessibleRole = System.Windows.Forms.AccessibleRole.List;
			this.fFontSizes.Name = "fFontSizes";
			this.fFontSizes.SelectedIndexChanged += new System.EventHandler(this.FontSizes_SelectedIndexChanged);
			// 
			// fColorButton
			// 
			this.fColorButton.AccessibleRole = System.Windows.Forms.AccessibleRole.ButtonDropDown;
			resources.ApplyResources(this.fColorButton, "fColorButton");
			this.fColorButton.Name = "fColorButton";
			this.fColorButton.Click += new System.EventHandler(this.ColorButton_Click);
			// 
			// fBold
			// 
			this.fBold.AccessibleRole = System.Windows.Forms.AccessibleRole.CheckButton;
			resources.ApplyResources(this.fBold, "fBold");
			this.fBold.AutoCheck = false;
			this.fBold.Name = "fBold";
			this.fBold.Click += new System.EventHandler(this.Bold_Click);
			// 
			// fItalic
			// 
			this.fItalic.AccessibleRole = System.Windows.Forms.AccessibleRole.CheckButton;
			resources.ApplyResources(this.fItalic, "fItalic");
			this.fItalic.AutoCheck = false;
			this.fItalic.Name = "fItalic";
			this.fItalic.Click += new System.EventHandler(this.Italic_Click);
			// 
			// fUnderline
			// 
			this.fUnderline.AccessibleRole = System.Windows.Forms.AccessibleRole.CheckButton;
			resources.ApplyResources(this.fUnderline, "fUnderline");
			this.fUnderline.AutoCheck = false;
			this.fUnderline.Name = "fUnderline";
			this.fUnderline.Click += new System.EventHandler(this.Underline_Click);
			// 
			// fSample
			// 
			this.fSample.AccessibleRole = System.Windows.Forms.AccessibleRole.Pane;
			resources.ApplyResources(this.fSample, "fSample");
			this.fSample.BackColor = System.Drawing.SystemColors.Window;
			this.fSample.Name = "fSample";
			this.fSample.Paint += new System.Windows.Forms.PaintEventHandler(this.Sample_Paint);
			// 
			// label1
			// 
			this.label1.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
			resources.ApplyResources(this.label1, "label1");
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Name = "label1";
			// 
			// label2
			// 
			this.label2.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
			resources.ApplyResources(this.label2, "label2");
			this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label2.Name = "label2";
			// 
			// label3
			// 
			this.label3.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
			resources.ApplyResources(this.label3, "label3");
			this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label3.Name = "label3";
			// 
			// groupBox1
			// 
			this.groupBox1.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.tableLayoutPanel2.SetColumnSpan(this.groupBox1, 2);
			this.groupBox1.Controls.Add(this.tableLayoutPanel1);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.fBold, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.fColorButton, 2, 1);
			this.tableLayoutPanel1.Controls.Add(this.label1, 2, 0);
			this.tableLayoutPanel1.Controls.Add(this.fSubscript, 1, 2);
			this.tableLayoutPanel1.Controls.Add(this.fItalic, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.fSuperscript, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.fStrikeout, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.fUnderline, 0, 2);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// fSubscript
			// 
			this.fSubscript.AccessibleRole = System.Windows.Forms.AccessibleRole.CheckButton;
			resources.ApplyResources(this.fSubscript, "fSubscript");
			this.fSubscript.AutoCheck = false;
			this.fSubscript.Name = "fSubscript";
			this.fSubscript.Click += new System.EventHandler(this.Subscript_Click);
			// 
			// fSuperscript
			// 
			this.fSuperscript.AccessibleRole = System.Windows.Forms.AccessibleRole.CheckButton;
			resources.ApplyResources(this.fSuperscript, "fSuperscript");
			this.fSuperscript.AutoCheck = false;
			this.fSuperscript.Name = "fSuperscript";
			this.fSuperscript.Click += new System.EventHandler(this.Superscript_Click);
			// 
			// fStrikeout
			// 
			this.fStrikeout.AccessibleRole = System.Windows.Forms.AccessibleRole.CheckButton;
			resources.ApplyResources(this.fStrikeout, "fStrikeout");
			this.fStrikeout.AutoCheck = false;
			this.fStrikeout.Name = "fStrikeout";
			this.fStrikeout.Click += new System.EventHandler(this.Strikeout_Click);
			// 
			// fOK
			// 
			this.fOK.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			resources.ApplyResources(this.fOK, "fOK");
			this.fOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.fOK.Name = "fOK";
			// 
			// fCancel
			// 
			this.fCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			resources.ApplyResources(this.fCancel, "fCancel");
			this.fCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.fCancel.Name = "fCancel";
			// 
			// groupBox2
			// 
			this.groupBox2.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.tableLayoutPanel2.SetColumnSpan(this.groupBox2, 2);
			this.groupBox2.Controls.Add(this.fSample);
			this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// tableLayoutPanel2
			// 
			resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
			this.tableLayoutPanel2.Controls.Add(this.label2, 0, 0);
			this.tableLayoutPanel2.Controls.Add(this.groupBox2, 0, 4);
			this.tableLayoutPanel2.Controls.Add(this.fFontName, 0, 1);
			this.tableLayoutPanel2.Controls.Add(this.fFontSizes, 1, 2);
			this.tableLayoutPanel2.Controls.Add(this.label3, 1, 0);
			this.tableLayoutPanel2.Controls.Add(this.fFontSize, 1, 1);
			this.tableLayoutPanel2.Controls.Add(this.fFontNames, 0, 2);
			this.tableLayoutPanel2.Controls.Add(this.groupBox1, 0, 3);
			this.tableLayoutPanel2.Controls.Add(this.fCancel, 2, 2);
			this.tableLayoutPanel2.Controls.Add(this.fOK, 2, 1);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			// 
			// FormatFont
			// 
			this.AcceptButton = this.fOK;
			resources.ApplyResources(this, "$this");
			this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
			this.CancelButton = this.fCancel;
			this.ControlBox = false;
			this.Controls.Add(this.tableLayoutPanel2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "FormatFont";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Event Handlers

		void Font_Load(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Draws a 32x16 image with a 20x14 swatch and a small triangle with corners (26,6), (30,6)
		/// and (28,8). An empty or undecided colour is filled transparent, leaving only the grey
		/// outline.
		/// </summary>
		void UpdateColorButton(Button button, Color color)
		{
			Bitmap image = new Bitmap(32, 16);

			if (color.IsEmpty || (fMask & FormatFlags.Color) != FormatFlags.Color)
				color = Color.Transparent;

			using (Graphics g = Graphics.FromImage(image))
			{
				g.PageUnit = GraphicsUnit.Pixel;
				g.FillRectangle(Brushes.Transparent, 0, 0, 32, 14);
				Rectangle rectColor = new Rectangle(0, 0, 20, 14);
				using (SolidBrush brushColor = new SolidBrush(color))
					g.FillRectangle(brushColor, rectColor);
				g.DrawRectangle(Pens.LightGray, rectColor);

				Point ptTriangle = new Point(28, 7);
				Point[] points = new Point[] { new Point(ptTriangle.X-2, ptTriangle.Y-1), new Point(ptTriangle.X+2, ptTriangle.Y-1), new Point(ptTriangle.X, ptTriangle.Y+1) };
				g.FillPolygon(Brushes.Black, points);
				g.DrawPolygon(Pens.Black, points);
			}
			Image oldImage = button.Image;
			button.Image = image;
			if (oldImage != null)
				oldImage.Dispose();
			fColorButton.Invalidate();
		}
		
		void FontNames_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The index is -1 after ClearSelected in FontName_TextChanged, and nothing is rebuilt
			// then.
			if (fFontNames.SelectedIndex == -1)
				return;

			fIgnoreEvent = true;
			fFontName.Text = (string)fFontNames.SelectedItem;
			fIgnoreEvent = false;

			FontFamily family;
			try
			{
				family = new FontFamily(fFontName.Text);
			}
			catch (ArgumentException) // Font not found
			{
				// A family that cannot be built falls back to the generic sans-serif family, so
				// fFont always gets a valid family.
				family = new FontFamily(System.Drawing.Text.GenericFontFamilies.SansSerif);
			}  
			
			fMask |= FormatFlags.FontName;
			FontStyle style = Format.GetSafeFontStyle(family, fFontStyle);
			fFont = new Font(family, fFont.SizeInPoints, style);
			// A new family can lack bold or italic, so the check box states and enabling are
			// refreshed.
			UpdateFromFontStyle();
			fSample.Invalidate();
		}

		void FontSizes_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (fFontSizes.SelectedIndex == -1)
				return;

			fIgnoreEvent = true;
			fFontSize.Text = (string)fFontSizes.SelectedItem;
			fIgnoreEvent = false;

			fMask |= FormatFlags.FontSize;
			FontStyle style = Format.GetSafeFontStyle(fFont.FontFamily, fFontStyle);
			// The list holds only whole-number strings, so this parse succeeds in any culture.
			fFont = new Font(fFont.FontFamily, float.Parse(fFontSize.Text, CultureInfo.CurrentCulture), style);
			fSample.Invalidate();
		}

		private void Sample_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Works on a clone so the shrunk preview font never replaces fFont.
			Font font = (Font) fFont.Clone();
			if (fBaseline != Baseline.Normal)
			{
				Font scaled = new Font(font.FontFamily, font.SizeInPoints * 0.75F, font.Style);
				font.Dispose();
				font = scaled;
			}
			using (font)
			using (StringFormat format = new StringFormat())
			using (SolidBrush brush = new SolidBrush(fColor))
			{
				format.LineAlignment = StringAlignment.Center;
				format.Alignment = StringAlignment.Center;
				// Uses fColor even when the Color bit is cleared.
				e.Graphics.DrawString("AaBbYyZz", font, brush, fSample.ClientRectangle, format);
			}
		}
		
		private void FontName_TextChanged(object sender, System.EventArgs e)
		{
			if (fIgnoreEvent)
				return;

			// FindString is a case-insensitive prefix match used only to scroll; only an exact
			// match selects an entry.
			int index = fFontNames.FindString(fFontName.Text);
			int exact = fFontNames.FindStringExact(fFontName.Text);
			if (index != -1)
				fFontNames.TopIndex = index;
			if (exact != -1)
			{
				if (fFontNames.SelectedIndex != exact)
				{
					// Selecting the entry rewrites the text box and moves the caret, so the typed
					// caret position is put back.
					int selectionStart = fFontName.SelectionStart;
					fFontNames.SelectedIndex = exact;
					if (selectionStart != -1)
					{
						fFontName.SelectionStart = selectionStart;
						fFontName.SelectionLength = 0;
					}
				}
				fMask |= FormatFlags.FontName;
			}
			else 
			{
				// With no exact match, fFont is left unchanged. The mask bit follows only whether
				// a family of that name can be built; for example, a partial name clears it.
				fFontNames.ClearSelected();
				try
				{
					FontFamily family = new FontFamily(fFontName.Text);
					fMask |= FormatFlags.FontName;
				}
				catch (Exception) // Font not found
				{
					fMask &= ~FormatFlags.FontName;
				}
			}
		}

		private void FontSize_TextChanged(object sender, System.EventArgs e)
		{
			if (fIgnoreEvent)
				return;

			// Typing "1" scrolls to "10", the first entry starting with "1", but selects nothing.
			int index = fFontSizes.FindString(fFontSize.Text);
			int exact = fFontSizes.FindStringExact(fFontSize.Text);
			if (index != -1)
				fFontSizes.TopIndex = index;
			if (exact != -1)
			{
				if (fFontSizes.SelectedIndex != exact)
				{
					int selectionStart = fFontSize.SelectionStart;
					fFontSizes.SelectedIndex = exact;
					if (selectionStart != -1)
					{
						fFontSize.SelectionStart = selectionStart;
						fFontSize.SelectionLength = 0;
					}
				}
				fMask |= FormatFlags.FontSize;
			}
			else 
			{
				fFontSizes.ClearSelected();
				try
				{
					// A parsed value that makes a valid font is applied and marks the size decided.
					// Empty or non-numeric text throws FormatException and clears the bit.
					float fontSize = float.Parse(fFontSize.Text, CultureInfo.CurrentCulture);
					fFont = new Font(fFont.FontFamily, fontSize, Format.GetSafeFontStyle(fFont.FontFamily, fFontStyle));
					fMask |= FormatFlags.FontSize;
					fSample.Invalidate();
				}
				catch (FormatException) // Font size not a number
				{
					fMask &= ~FormatFlags.FontSize;
				}
				catch (ArgumentException) // Font size not usable
				{
					fMask &= ~FormatFlags.FontSize;
				}
			}
		}

		private void ColorButton_Click(object sender, System.EventArgs e)
		{
			ChooseColor dialog = new ChooseColor();
			dialog.Colors = fColors;
			dialog.AllowNone = false;

			// Anchors the popup at the button's bottom-left corner in screen coordinates; only OK
			// changes the colour.
			Point ptToolbar = fColorButton.PointToScreen(new Point(0, fColorButton.Height));

			if (dialog.ShowPopup(ptToolbar) == DialogResult.OK)
			{
				fColor = dialog.Color;
				fMask |= FormatFlags.Color;
				UpdateColorButton(fColorButton, fColor);
				fSample.Invalidate();
			}
		}

		private void Bold_Click(object sender, System.EventArgs e)
		{			
			// Checked is also true for an indeterminate box, so indeterminate is tested explicitly
			// and always turns bold on and marks it decided.
			bool set = !fBold.Checked || fBold.CheckState == CheckState.Indeterminate;
			if (set)
			{
				if (fBold.CheckState == CheckState.Indeterminate)
				{
					fBold.CheckState = CheckState.Checked;
					fMask |= FormatFlags.Bold;
				}
				fFontStyle |= FontStyle.Bold;
			}
			else
				fFontStyle &= ~FontStyle.Bold;
			// GetSafeFontStyle may drop bold for this family, and UpdateFromFontStyle then shows
			// what fFont really has.
			fFont = new Font(fFont, Format.GetSafeFontStyle(fFont.FontFamily, fFontStyle));
			UpdateFromFontStyle();
			fSample.Invalidate();
		}

		private void Italic_Click(object sender, System.EventArgs e)
		{
			// Same three-way rule as bold: indeterminate or unchecked turns italic on; checked
			// turns it off.
			bool set = !fItalic.Checked || fItalic.CheckState == CheckState.Indeterminate;
			if (set)
			{
				if (fItalic.CheckState == CheckState.Indeterminate)
				{
					fItalic.CheckState = CheckState.Checked;
					fMask |= FormatFlags.Italic;
				}
				fFontStyle |= FontStyle.Italic;
			}
			else
				fFontStyle &= ~FontStyle.Italic;
			fFont = new Font(fFont, Format.GetSafeFontStyle(fFont.FontFamily, fFontStyle));
			UpdateFromFontStyle();
			fSample.Invalidate();
		}

		private void Underline_Click(object sender, System.EventArgs e)
		{
			// Same rule as bold, applied to underline.
			bool set = !fUnderline.Checked || fUnderline.CheckState == CheckState.Indeterminate;
			if (set)
			{
				if (fUnderline.CheckState == CheckState.Indeterminate)
				{
					fUnderline.CheckState = CheckState.Checked;
					fMask |= FormatFlags.Underline;
				}
				fFontStyle |= FontStyle.Underline;
			}
			else
				fFontStyle &= ~FontStyle.Underline;
			fFont = new Font(fFont, Format.GetSafeFontStyle(fFont.FontFamily, fFontStyle));
			UpdateFromFontStyle();
			fSample.Invalidate();
		}

		private void Strikeout_Click(object sender, System.EventArgs e)
		{
			// Same rule as bold, applied to strikeout.
			bool set = !fStrikeout.Checked || fStrikeout.CheckState == CheckState.Indeterminate;
			if (set)
			{
				if (fStrikeout.CheckState == CheckState.Indeterminate)
				{
					fStrikeout.CheckState = CheckState.Checked;
					fMask |= FormatFlags.Strikeout;
				}
				fFontStyle |= FontStyle.Strikeout;
			}
			else
				fFontStyle &= ~FontStyle.Strikeout;
			fFont = new Font(fFont, Format.GetSafeFontStyle(fFont.FontFamily, fFontStyle));
			UpdateFromFontStyle();
			fSample.Invalidate();
		}

		private void Superscript_Click(object sender, System.EventArgs e)
		{
			// Like the style boxes, an indeterminate box marks the Baseline mask bit as decided.
			if (!fSuperscript.Checked || fSuperscript.CheckState == CheckState.Indeterminate)
			{
				if (fSuperscript.CheckState == CheckState.Indeterminate)
				{
					fSuperscript.CheckState = CheckState.Checked;
					fMask |= FormatFlags.Baseline;
				}
				// The subscript box is unchecked by UpdateFromFontStyle, unless it is
				// indeterminate, in which case it stays that way.
				fBaseline = Baseline.Superscript;
			}
			else
				fBaseline = Baseline.Normal;
			UpdateFromFontStyle();
			fSample.Invalidate();
		}

		private void Subscript_Click(object sender, System.EventArgs e)
		{
			// Mirrors Superscript_Click: either box can set its baseline, and unchecking returns
			// to Normal.
			if (!fSubscript.Checked || fSubscript.CheckState == CheckState.Indeterminate)
			{
				if (fSubscript.CheckState == CheckState.Indeterminate)
				{
					fSubscript.CheckState = CheckState.Checked;
					fMask |= FormatFlags.Baseline;
				}
				fBaseline = Baseline.Subscript;
			}
			else
				fBaseline = Baseline.Normal;
			UpdateFromFontStyle();
			fSample.Invalidate();
		}

		private void UpdateFromFontStyle()
		{
			// Indeterminate boxes are skipped, so only a click ends the indeterminate state.
			if (fBold.CheckState != CheckState.Indeterminate)
			{
				if ((fFont.Style & FontStyle.Bold) == FontStyle.Bold)
					fBold.Checked = true;
				else
					fBold.Checked = false;
			}
			if (fItalic.CheckState != CheckState.Indeterminate)
			{
				if ((fFont.Style & FontStyle.Italic) == FontStyle.Italic)
					fItalic.Checked = true;
				else
					fItalic.Checked = false;
			}
			if (fUnderline.CheckState != CheckState.Indeterminate)
			{
				if ((fFont.Style & FontStyle.Underline) == FontStyle.Underline)
					fUnderline.Checked = true;
				else
					fUnderline.Checked = false;
			}
			if (fStrikeout.CheckState != CheckState.Indeterminate)
			{
				if ((fFont.Style & FontStyle.Strikeout) == FontStyle.Strikeout)
					fStrikeout.Checked = true;
				else
					fStrikeout.Checked = false;
			}
			if (fSuperscript.CheckState != CheckState.Indeterminate)
			{
				if (fBaseline == Baseline.Superscript)
					fSuperscript.Checked = true;
				else
					fSuperscript.Checked = false;
			}
			if (fSubscript.CheckState != CheckState.Indeterminate)
			{
				if (fBaseline == Baseline.Subscript)
					fSubscript.Checked = true;
				else
					fSubscript.Checked = false;
			}

			FontFamily family = fFont.FontFamily;
			// hybridStyle needs both bold and italic, so each box ends up enabled exactly when the
			// family reports its own style.
			bool hybridStyle = family.IsStyleAvailable(FontStyle.Bold) && family.IsStyleAvailable(FontStyle.Italic);
			if (!family.IsStyleAvailable(FontStyle.Bold) && !hybridStyle)
				fBold.Enabled = false;
			else
				fBold.Enabled = true;
			if (!family.IsStyleAvailable(FontStyle.Italic) && !hybridStyle)
				fItalic.Enabled = false;
			else
				fItalic.Enabled = true;
			// Underline and strikeout are enabled straight from the family's own report.
			if (!family.IsStyleAvailable(FontStyle.Underline))
				fUnderline.Enabled = false;
			else
				fUnderline.Enabled = true;
			if (!family.IsStyleAvailable(FontStyle.Strikeout))
				fStrikeout.Enabled = false;
			else
				fStrikeout.Enabled = true;
		}

		#endregion
	}
}
