/*
 * Lets the user edit pen and highlighter settings on a working copy, so the caller's instruments
 * change only when OK is pressed. The caller must set WritingInstruments before the form loads. On
 * load, a fresh WritingInstruments is built and the caller's attributes are copied into it
 * property by property. The control handlers then change only that copy. OK_Click copies every
 * attribute back into the caller's objects, so Cancel leaves them untouched.
 */
#region Using Directives

using Garviria.OnCourse.Ink;
using Microsoft.Ink;
using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace Garviria.OnCourse.Dialogs {
	public class DefinePen : Form {
		/// <summary>
		/// Working copy edited by the handlers; Load replaces it with a fresh set.
		/// </summary>
		private WritingInstruments fPens;
		/// <summary>
		/// Caller's instruments; written only in OK_Click.
		/// </summary>
		private WritingInstruments fOriginalPens;
		private TabControl fTabControl;
		private Button fOK;
		private Button fCancel;
		private ComboBox fThickness;
		private TabPage fPenPage;
		private TabPage fHighlighterPage;
		private Label fLabel1;
		private ListBox fListBox;
		private Label fLabel3;
		/// <summary>
		/// When true, Load opens the dialog on the highlighter tab.
		/// </summary>
		private bool fShowHighlighter = false;
		/// <summary>
		/// Palette handed to every ChooseColor popup.
		/// </summary>
		private ColorCollection fColors;
		private CheckBox fPressure2;
		private ComboBox fThickness2;
		private Button fColorButton2;
		private ComboBox fTipCombo2;
		private ListBox fListBox2;
		private Label fLabel8;
		private Label fLabel7;
		private Label fLabel6;
		private TableLayoutPanel tableLayoutPanel1;
		private TableLayoutPanel tableLayoutPanel2;
		private TableLayoutPanel tableLayoutPanel3;
		private Label fLabel4;
		private ComboBox fTipCombo;
		private Button fColorButton;
		private Label fLabel2;
		private CheckBox fPressure;
		private Label fLabel5;

		public DefinePen() {
			this.InitializeComponent();
			I18N.LocalizeControl(this);

			this.fColors = new ColorCollection();
			this.fPens = new WritingInstruments();
		}

		public bool ShowHighlighter {
			get { return this.fShowHighlighter; }
			set { this.fShowHighlighter = value; }
		}

		/// <summary>
		/// Must be non-null before the form loads, and must hold at least as many pens and
		/// highlighters as a new WritingInstruments, because Load and OK_Click index it by the
		/// working copy's counts.
		/// </summary>
		public WritingInstruments WritingInstruments {
			get { return this.fOriginalPens; }
			set { this.fOriginalPens = value; }
		}

		public ColorCollection Colors {
			get { return this.fColors; }
			set { this.fColors = value; }
		}

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DefinePen));
			this.fTabControl = new System.Windows.Forms.TabControl();
			this.fPenPage = new System.Windows.Forms.TabPage();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.fLabel1 = new System.Windows.Forms.Label();
			this.fListBox = new System.Windows.Forms.ListBox();
			this.fThickness = new System.Windows.Forms.ComboBox();
			this.fLabel4 = new System.Windows.Forms.Label();
			this.fTipCombo = new System.Windows.Forms.ComboBox();
			this.fLabel3 = new System.Windows.Forms.Label();
			this.fColorButton = new System.Windows.Forms.Button();
			this.fLabel2 = new System.Windows.Forms.Label();
			this.fPressure = new System.Windows.Forms.CheckBox();
			this.fHighlighterPage = new System.Windows.Forms.TabPage();
			this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
			this.fLabel5 = new System.Windows.Forms.Label();
			this.fListBox2 = new System.Windows.Forms.ListBox();
			this.fLabel6 = new System.Windows.Forms.Label();
			this.fColorButton2 = new System.Windows.Forms.Button();
			this.fLabel7 = new System.Windows.Forms.Label();
			this.fThickness2 = new System.Windows.Forms.ComboBox();
			this.fLabel8 = new System.Windows.Forms.Label();
			this.fTipCombo2 = new System.Windows.Forms.ComboBox();
			this.fPressure2 = new System.Windows.Forms.CheckBox();
			this.fOK = new System.Windows.Forms.Button();
			this.fCancel = new System.Windows.Forms.Button();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.fTabControl.SuspendLayout();
			this.fPenPage.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.fHighlighterPage.SuspendLayout();
			this.tableLayoutPanel3.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// fTabControl
			// 
			resources.ApplyResources(this.fTabControl, "fTabControl");
			this.fTabControl.AccessibleRole = System.Windows.Forms.AccessibleRole.PageTabList;
			this.tableLayoutPanel1.SetColumnSpan(this.fTabControl, 2);
			this.fTabControl.Controls.Add(this.fPenPage);
			this.fTabControl.Controls.Add(this.fHighlighterPage);
			this.fTabControl.Name = "fTabControl";
			this.fTabControl.SelectedIndex = 0;
			// 
			// fPenPage
			// 
			resources.ApplyResources(this.fPenPage, "fPenPage");
			this.fPenPage.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.fPenPage.Controls.Add(this.tableLayoutPanel2);
			this.fPenPage.Name = "fPenPage";
			// 
			// tableLayoutPanel2
			// 
			resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
			this.tableLayoutPanel2.Controls.Add(this.fLabel1, 0, 0);
			this.tableLayoutPanel2.Controls.Add(this.fListBox, 0, 1);
			this.tableLayoutPanel2.Controls.Add(this.fThickness, 1, 2);
			this.tableLayoutPanel2.Controls.Add(this.fLabel4, 0, 3);
			this.tableLayoutPanel2.Controls.Add(this.fTipCombo, 1, 3);
			this.tableLayoutPanel2.Controls.Add(this.fLabel3, 0, 2);
			this.tableLayoutPanel2.Controls.Add(this.fColorButton, 1, 4);
			this.tableLayoutPanel2.Controls.Add(this.fLabel2, 0, 4);
			this.tableLayoutPanel2.Controls.Add(this.fPressure, 2, 4);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			// 
			// fLabel1
			// 
			this.fLabel1.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
			resources.ApplyResources(this.fLabel1, "fLabel1");
			this.tableLayoutPanel2.SetColumnSpan(this.fLabel1, 3);
			this.fLabel1.Name = "fLabel1";
			// 
			// fListBox
			// 
			resources.ApplyResources(this.fListBox, "fListBox");
			this.fListBox.AccessibleRole = System.Windows.Forms.AccessibleRole.List;
			this.tableLayoutPanel2.SetColumnSpan(this.fListBox, 3);
			this.fListBox.Items.AddRange(new object[] {
            resources.GetString("fListBox.Items"),
            resources.GetString("fListBox.Items1"),
            resources.GetString("fListBox.Items2"),
            resources.GetString("fListBox.Items3"),
            resources.GetString("fListBox.Items4")});
			this.fListBox.Name = "fListBox";
			this.fListBox.SelectedIndexChanged += new System.EventHandler(this.ListBox_SelectedIndexChanged);
			// 
			// fThickness
			// 
			resources.ApplyResources(this.fThickness, "fThickness");
			this.fThickness.AccessibleRole = System.Windows.Forms.AccessibleRole.DropList;
			this.tableLayoutPanel2.SetColumnSpan(this.fThickness, 2);
			this.fThickness.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.fThickness.Items.AddRange(new object[] {
            resources.GetString("fThickness.Items"),
            resources.GetString("fThickness.Items1"),
            resources.GetString("fThickness.Items2"),
            resources.GetString("fThickness.Items3"),
            resources.GetString("fThickness.Items4"),
            resources.GetString("fThickness.Items5"),
            resources.GetString("fThickness.Items6"),
            resources.GetString("fThickness.Items7"),
            resources.GetString("fThickness.Items8")});
			this.fThickness.Name = "fThickness";
			this.fThickness.SelectedIndexChanged += new System.EventHandler(this.Thickness_SelectedIndexChanged);
			// 
			// fLabel4
			// 
			this.fLabel4.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
			resources.ApplyResources(this.fLabel4, "fLabel4");
			this.fLabel4.Name = "fLabel4";
			// 
			// fTipCombo
			// 
			resources.ApplyResources(this.fTipCombo, "fTipCombo");
			this.fTipCombo.AccessibleRole = System.Windows.Forms.AccessibleRole.DropList;
			this.tableLayoutPanel2.SetColumnSpan(this.fTipCombo, 2);
			this.fTipCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.fTipCombo.Items.AddRange(new object[] {
            resources.GetString("fTipCombo.Items"),
            resources.GetString("fTipCombo.Items1")});
			this.fTipCombo.Name = "fTipCombo";
			this.fTipCombo.SelectedIndexChanged += new System.EventHandler(this.TipCombo_SelectedIndexChanged);
			// 
			// fLabel3
			// 
			this.fLabel3.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
			resources.ApplyResources(this.fLabel3, "fLabel3");
			this.fLabel3.Name = "fLabel3";
			// 
			// fColorButton
			// 
			resources.ApplyResources(this.fColorButton, "fColorButton");
			this.fColorButton.AccessibleRole = System.Windows.Forms.AccessibleRole.ButtonDropDown;
			this.fColorButton.BackColor = System.Drawing.SystemColors.Control;
			this.fColorButton.Name = "fColorButton";
			this.fColorButton.UseVisualStyleBackColor = false;
			this.fColorButton.Click += new System.EventHandler(this.ColorButtonClick);
			// 
			// fLabel2
			// 
			this.fLabel2.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
			resources.ApplyResources(this.fLabel2, "fLabel2");
			this.fLabel2.Name = "fLabel2";
			// 
			// fPressure
			// 
			resources.ApplyResources(this.fPressure, "fPressure");
			this.fPressure.AccessibleRole = System.Windows.Forms.AccessibleRole.CheckButton;
			this.fPressure.Name = "fPressure";
			this.fPressure.CheckedChanged += new System.EventHandler(this.Pressure_CheckedChanged);
			// 
			// fHighlighterPage
			// 
			resources.ApplyResources(this.fHighlighterPage, "fHighlighterPage");
			this.fHighlighterPage.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.fHighlighterPage.Controls.Add(this.tableLayoutPanel3);
			this.fHighlighterPage.Name = "fHighlighterPage";
			// 
			// tableLayoutPanel3
			// 
			resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
			this.tableLayoutPanel3.Controls.Add(this.fLabel5, 0, 0);
			this.tableLayoutPanel3.Controls.Add(this.fListBox2, 0, 1);
			this.tableLayoutPanel3.Controls.Add(this.fLabel6, 0, 4);
			this.tableLayoutPanel3.Controls.Add(this.fColorButton2, 1, 4);
			this.tableLayoutPanel3.Controls.Add(this.fLabel7, 0, 2);
			this.tableLayoutPanel3.Controls.Add(this.fThickness2, 1, 2);
			this.tableLayoutPanel3.Controls.Add(this.fLabel8, 0, 3);
			this.tableLayoutPanel3.Controls.Add(this.fTipCombo2, 1, 3);
			this.tableLayoutPanel3.Controls.Add(this.fPressure2, 2, 4);
			this.tableLayoutPanel3.Name = "tableLayoutPanel3";
			// 
			// fLabel5
			// 
			resources.ApplyResources(this.fLabel5, "fLabel5");
			this.tableLayoutPanel3.SetColumnSpan(this.fLabel5, 3);
			this.fLabel5.Name = "fLabel5";
			// 
			// fListBox2
			// 
			resources.ApplyResources(this.fListBox2, "fListBox2");
			this.fListBox2.AccessibleRole = System.Windows.Forms.AccessibleRole.List;
			this.tableLayoutPanel3.SetColumnSpan(this.fListBox2, 3);
			this.fListBox2.Items.AddRange(new object[] {
            resources.GetString("fListBox2.Items"),
            resources.GetString("fListBox2.Items1"),
            resources.GetString("fListBox2.Items2"),
            resources.GetString("fListBox2.Items3"),
            resources.GetString("fListBox2.Items4")});
			this.fListBox2.Name = "fListBox2";
			this.fListBox2.SelectedIndexChanged += new System.EventHandler(this.ListBox2_SelectedIndexChanged);
			// 
			// fLabel6
			// 
			this.fLabel6.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
			resources.ApplyResources(this.fLabel6, "fLabel6");
			this.fLabel6.Name = "fLabel6";
			// 
			// fColorButton2
			// 
			resources.ApplyResources(this.fColorButton2, "fColorButton2");
			this.fColorButton2.AccessibleRole = System.Windows.Forms.AccessibleRole.ButtonDropDown;
			this.fColorButton2.BackColor = System.Drawing.SystemColors.Control;
			this.fColorButton2.Name = "fColorButton2";
			this.fColorButton2.UseVisualStyleBackColor = false;
			this.fColorButton2.Click += new System.EventHandler(this.ColorButton2Click);
			// 
			// fLabel7
			// 
			this.fLabel7.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
			resources.ApplyResources(this.fLabel7, "fLabel7");
			this.fLabel7.Name = "fLabel7";
			// 
			// fThickness2
			// 
			resources.ApplyResources(this.fThickness2, "fThickness2");
			this.fThickness2.AccessibleRole = System.Windows.Forms.AccessibleRole.DropList;
			this.tableLayoutPanel3.SetColumnSpan(this.fThickness2, 2);
			this.fThickness2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.fThickness2.Items.AddRange(new object[] {
            resources.GetString("fThickness2.Items"),
            resources.GetString("fThickness2.Items1"),
            resources.GetString("fThickness2.Items2"),
            resources.GetString("fThickness2.Items3"),
            resources.GetString("fThickness2.Items4"),
            resources.GetString("fThickness2.Items5"),
            resources.GetString("fThickness2.Items6"),
            resources.GetString("fThickness2.Items7"),
            resources.GetString("fThickness2.Items8")});
			this.fThickness2.Name = "fThickness2";
			this.fThickness2.SelectedIndexChanged += new System.EventHandler(this.Thickness2_SelectedIndexChanged);
			// 
			// fLabel8
			// 
			this.fLabel8.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
			resources.ApplyResources(this.fLabel8, "fLabel8");
			this.fLabel8.Name = "fLabel8";
			// 
			// fTipCombo2
			// 
			resources.ApplyResources(this.fTipCombo2, "fTipCombo2");
			this.fTipCombo2.AccessibleRole = System.Windows.Forms.AccessibleRole.DropList;
			this.tableLayoutPanel3.SetColumnSpan(this.fTipCombo2, 2);
			this.fTipCombo2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.fTipCombo2.Items.AddRange(new object[] {
            resources.GetString("fTipCombo2.Items"),
            resources.GetString("fTipCombo2.Items1")});
			this.fTipCombo2.Name = "fTipCombo2";
			this.fTipCombo2.SelectedIndexChanged += new System.EventHandler(this.TipCombo2_SelectedIndexChanged);
			// 
			// fPressure2
			// 
			resources.ApplyResources(this.fPressure2, "fPressure2");
			this.fPressure2.AccessibleRole = System.Windows.Forms.AccessibleRole.CheckButton;
			this.fPressure2.Name = "fPressure2";
			this.fPressure2.CheckedChanged += new System.EventHandler(this.Pressure2_CheckedChanged);
			// 
			// fOK
			// 
			this.fOK.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			resources.ApplyResources(this.fOK, "fOK");
			this.fOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.fOK.Name = "fOK";
			this.fOK.Click += new System.EventHandler(this.OK_Click);
			// 
			// fCancel
			// 
			this.fCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			resources.ApplyResources(this.fCancel, "fCancel");
			this.fCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.fCancel.Name = "fCancel";
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.fTabControl, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.fCancel, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.fOK, 0, 1);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// DefinePen
			// 
			this.AcceptButton = this.fOK;
			this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.fCancel;
			this.Controls.Add(this.tableLayoutPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DefinePen";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.PenDefinition_Load);
			this.fTabControl.ResumeLayout(false);
			this.fPenPage.ResumeLayout(false);
			this.fPenPage.PerformLayout();
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			this.fHighlighterPage.ResumeLayout(false);
			this.fHighlighterPage.PerformLayout();
			this.tableLayoutPanel3.ResumeLayout(false);
			this.tableLayoutPanel3.PerformLayout();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Opens the colour popup just below the button's bottom-left corner. On OK it recolours
		/// the selected working pen, redraws the swatch and refreshes the pen's list text. The
		/// selected index is saved and restored around the item replacement so the same entry stays
		/// selected.
		/// </summary>
		private void ColorButtonClick(object sender, EventArgs e) {
			ChooseColor chooseColor = new ChooseColor();
			chooseColor.Colors = this.fColors;
			Point loc = this.fColorButton.PointToScreen(new Point(0, this.fColorButton.Height));
			if (chooseColor.ShowPopup(loc) == DialogResult.OK) {
				PenMode pen = this.fPens.Pens[this.fListBox.SelectedIndex] as PenMode;
				pen.Attributes.Color = chooseColor.Color;
				UpdateColorButton(this.fColorButton, pen.Attributes.Color);
				int selectedIndex = this.fListBox.SelectedIndex;
				this.fListBox.Items[selectedIndex] = pen.GetDisplayName();
				this.fListBox.SelectedIndex = selectedIndex;
			}
		}

		/// <summary>
		/// Same flow as ColorButtonClick, for the selected highlighter.
		/// </summary>
		private void ColorButton2Click(object sender, EventArgs e) {
			ChooseColor chooseColor = new ChooseColor();
			chooseColor.Colors = this.fColors;
			Point loc = this.fColorButton2.PointToScreen(new Point(0, this.fColorButton2.Height));
			if (chooseColor.ShowPopup(loc) == DialogResult.OK) {
				HighlighterMode pen = this.fPens.Highlighters[this.fListBox2.SelectedIndex] as HighlighterMode;
				pen.Attributes.Color = chooseColor.Color;
				UpdateColorButton(this.fColorButton2, pen.Attributes.Color);
				int selectedIndex = this.fListBox2.SelectedIndex;
				this.fListBox2.Items[selectedIndex] = pen.GetDisplayName();
				this.fListBox2.SelectedIndex = selectedIndex;
			}
		}

		/// <summary>
		/// The thickness lists are filled before any list selection because
		/// ListBox_SelectedIndexChanged picks a thickness row by index. The counts of 9 and 5 must
		/// match the rows that PenWidth and HighlighterWidth return.
		/// </summary>
		private void PenDefinition_Load(object sender, EventArgs e) {
			this.fThickness.Items.Clear();
			for (int i = 0; i < 9; ++i)
				this.fThickness.Items.Add(PenWidth.GetInfoByIndex(i).Name);

			this.fThickness2.Items.Clear();
			for (int i = 0; i < 5; ++i)
				this.fThickness2.Items.Add(HighlighterWidth.GetInfoByIndex(i).Name);

			// Attributes are copied by value, not shared, so edits reach the caller only through
			// OK_Click.
			this.fPens = new WritingInstruments();
			for (int i = 0; i < this.fPens.Pens.Count; ++i)
				this.CopyAttributes(this.fPens.Pens[i].Attributes, this.fOriginalPens.Pens[i].Attributes);

			for (int i = 0; i < this.fPens.Highlighters.Count; ++i)
				this.CopyAttributes(this.fPens.Highlighters[i].Attributes, this.fOriginalPens.Highlighters[i].Attributes);

			this.fListBox.Items.Clear();
			foreach (PenMode pen in this.fPens.Pens)
				this.fListBox.Items.Add(pen.GetDisplayName());
			// Selecting entry 0 raises ListBox_SelectedIndexChanged, which loads the pen-tab
			// controls. Setting the thickness there also runs Thickness_SelectedIndexChanged,
			// which rewrites the pen's size from the table row.
			this.fListBox.SelectedIndex = 0;

			this.fListBox2.Items.Clear();
			foreach (HighlighterMode pen in this.fPens.Highlighters)
				this.fListBox2.Items.Add(pen.GetDisplayName());
			this.fListBox2.SelectedIndex = 0;

			// Tab index 1 is the highlighter page, the second page added to the tab control.
			if (this.fShowHighlighter) {
				this.fTabControl.SelectedIndex = 1;
			}
		}

		/// <summary>
		/// Runs before the form closes with DialogResult.OK. It copies into the existing attribute
		/// objects rather than replacing them, so the caller's pens keep their identity.
		/// </summary>
		private void OK_Click(object sender, EventArgs e) {
			for (int i = 0; i < this.fPens.Pens.Count; ++i)
				this.CopyAttributes(this.fOriginalPens.Pens[i].Attributes, this.fPens.Pens[i].Attributes);

			for (int i = 0; i < this.fPens.Highlighters.Count; ++i)
				this.CopyAttributes(this.fOriginalPens.Highlighters[i].Attributes, this.fPens.Highlighters[i].Attributes);
		}

		/// <summary>
		/// Only these nine properties are carried over; anything else on dest keeps its old value.
		/// </summary>
		private void CopyAttributes(DrawingAttributes dest, DrawingAttributes source) {
			dest.AntiAliased = source.AntiAliased;
			dest.Color = source.Color;
			dest.FitToCurve = source.FitToCurve;
			dest.Height = source.Height;
			dest.IgnorePressure = source.IgnorePressure;
			dest.PenTip = source.PenTip;
			dest.RasterOperation = source.RasterOperation;
			dest.Transparency = source.Transparency;
			dest.Width = source.Width;
		}

		#region Pen Tab Code
		private void ListBox_SelectedIndexChanged(object sender, EventArgs e) {
			// SelectedIndex is -1 while the list is empty, for example right after Items.Clear in
			// Load.
			if (this.fListBox.SelectedIndex < 0)
				return;

			PenMode pen = this.fPens.Pens[this.fListBox.SelectedIndex] as PenMode;
			this.UpdateColorButton(this.fColorButton, pen.Attributes.Color);
			// Maps the pen's current height back to its thickness row.
			this.fThickness.SelectedIndex = PenWidth.GetInfoByHeight(pen.Size.Height).Index;
			// Tip list: row 1 is ball, row 0 is rectangle.
			if (pen.Attributes.PenTip == PenTip.Ball) {
				this.fTipCombo.SelectedIndex = 1;
			} else {
				this.fTipCombo.SelectedIndex = 0;
			}

			this.fPressure.Checked = !pen.Attributes.IgnorePressure;
		}

		private void ListBox2_SelectedIndexChanged(object sender, EventArgs e) {
			if (this.fListBox2.SelectedIndex < 0)
				return;

			HighlighterMode pen = this.fPens.Highlighters[this.fListBox2.SelectedIndex] as HighlighterMode;
			this.UpdateColorButton(this.fColorButton2, pen.Attributes.Color);
			this.fThickness2.SelectedIndex = HighlighterWidth.GetInfoByHeight(pen.Size.Height).Index;
			if (pen.Attributes.PenTip == PenTip.Ball) {
				this.fTipCombo2.SelectedIndex = 1;
			} else {
				this.fTipCombo2.SelectedIndex = 0;
			}

			this.fPressure2.Checked = !pen.Attributes.IgnorePressure;
		}

		/// <summary>
		/// Ball tips get a square size. Other tips get half the height as width: height 10 gives a
		/// 5 by 10 tip, and height 1 gives width 0 through integer division.
		/// </summary>
		private void Thickness_SelectedIndexChanged(object sender, EventArgs e) {
			PenMode pen = this.fPens.Pens[this.fListBox.SelectedIndex] as PenMode;
			PenSizeInformation info = PenWidth.GetInfoByIndex(this.fThickness.SelectedIndex);
			if (pen.Attributes.PenTip == PenTip.Ball) {
				pen.Size = new Size(info.Height, info.Height);
			} else {
				pen.Size = new Size(info.Height / 2, info.Height); // width should be smaller than height for chisel
			}

			int selectedIndex = this.fListBox.SelectedIndex;
			this.fListBox.Items[selectedIndex] = pen.GetDisplayName();
			this.fListBox.SelectedIndex = selectedIndex;
		}

		private void Thickness2_SelectedIndexChanged(object sender, EventArgs e) {
			HighlighterMode pen = this.fPens.Highlighters[this.fListBox2.SelectedIndex] as HighlighterMode;
			PenSizeInformation info = HighlighterWidth.GetInfoByIndex(this.fThickness2.SelectedIndex);
			if (pen.Attributes.PenTip == PenTip.Ball) {
				pen.Size = new Size(info.Height, info.Height);
			} else {
				pen.Size = new Size(info.Height / 2, info.Height); // width should be smaller than height for chisel
			}

			int selectedIndex = this.fListBox2.SelectedIndex;
			this.fListBox2.Items[selectedIndex] = pen.GetDisplayName();
			this.fListBox2.SelectedIndex = selectedIndex;
		}

		/// <summary>
		/// Keeps the current height and only reshapes the width. Height 8 becomes 4 by 8 for
		/// rectangle and 8 by 8 for ball. The list text is not refreshed here.
		/// </summary>
		private void TipCombo_SelectedIndexChanged(object sender, EventArgs e) {
			PenMode pen = this.fPens.Pens[this.fListBox.SelectedIndex] as PenMode;
			int height = pen.Size.Height;
			if (this.fTipCombo.SelectedIndex == 0) {
				pen.Size = new Size(height / 2, height);
				pen.Attributes.PenTip = PenTip.Rectangle;
			} else {
				pen.Size = new Size(height, height);
				pen.Attributes.PenTip = PenTip.Ball;
			}
		}

		private void TipCombo2_SelectedIndexChanged(object sender, EventArgs e) {
			HighlighterMode pen = this.fPens.Highlighters[this.fListBox2.SelectedIndex] as HighlighterMode;
			int height = pen.Size.Height;
			if (this.fTipCombo2.SelectedIndex == 0) {
				pen.Size = new Size(height / 2, height);
				pen.Attributes.PenTip = PenTip.Rectangle;
			} else {
				pen.Size = new Size(height, height);
				pen.Attributes.PenTip = PenTip.Ball;
			}
		}

		/// <summary>
		/// A checked box means pressure is used, so IgnorePressure stores the inverse.
		/// </summary>
		private void Pressure_CheckedChanged(object sender, System.EventArgs e) {
			this.fPens.Pens[this.fListBox.SelectedIndex].Attributes.IgnorePressure = !this.fPressure.Checked;
		}

		private void Pressure2_CheckedChanged(object sender, System.EventArgs e) {
			this.fPens.Highlighters[this.fListBox2.SelectedIndex].Attributes.IgnorePressure = !this.fPressure2.Checked;
		}

		/// <summary>
		/// Draws a 32 by 16 image with a 20 by 14 colour swatch on the left, outlined in light
		/// gray. A small black triangle centred at (28, 7) on the right marks the button as a
		/// drop-down.
		/// </summary>
		private void UpdateColorButton(Button button, System.Drawing.Color color) {
			Bitmap bitmap = new Bitmap(32, 16);
			using (Graphics g = Graphics.FromImage(bitmap)) {
				g.PageUnit = GraphicsUnit.Pixel;

				g.FillRectangle(Brushes.Transparent, 0, 0, 32, 14);

				Rectangle rc = new Rectangle(0, 0, 20, 14);

				using (SolidBrush brush = new SolidBrush(color))
					g.FillRectangle(brush, rc);
				g.DrawRectangle(Pens.LightGray, rc);

				Point center = new Point(28, 7);
				Point[] points = new Point[]
				{
					new Point(center.X - 2, center.Y - 1),
					new Point(center.X + 2, center.Y - 1),
					new Point(center.X + 0, center.Y + 1),
				};
				g.FillPolygon(Brushes.Black, points);
				g.DrawPolygon(Pens.Black, points);
			}
			Image oldImage = button.Image;
			button.Image = bitmap;
			if (oldImage != null)
				oldImage.Dispose();
		}
		#endregion
	}
}
