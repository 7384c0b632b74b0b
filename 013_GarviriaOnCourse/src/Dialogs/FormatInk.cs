/*
 * Shows a modal dialog that edits a Format describing ink. The caller sets Format, and optionally
 * WritingInstruments, Colors and UsePens, before showing it, then reads Format back afterwards. On
 * Load the controls are filled from whichever Format fields are marked valid, and then the flags
 * are reset. Each custom control's handler writes straight into the Format; tip shape and
 * thickness recompute the stroke size together. Pressing OK with the preset option checked instead
 * copies colour, tip and size from the chosen pen or highlighter and clears bold and italic.
 */
using Garviria.OnCourse.Ink;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garviria.OnCourse.Dialogs
{
    public class FormatInk : Form
    {
        /// <summary>
        /// Chooses pens rather than highlighters, both for the preset list and for the width table
        /// (9 pen widths versus 5 highlighter widths).
        /// </summary>
        bool fUsePens = true;
        /// <summary>
        /// When null, the preset option is disabled and only custom formatting is offered.
        /// </summary>
        WritingInstruments fPens;
        ColorCollection fColors;
        Format fFormat = new Format();
        Button fCancel;
        Button fOK;
        RadioButton fPen;
        RadioButton fCustom;
        GroupBox fGroup;
        ComboBox fThickness;
        Button fColorButton;
        Label fLabel3;
        Label fLabel2;
        CheckBox fBold;
        CheckBox fItalic;
        ComboBox fPenCombo;
        Label fLabel4;
        TableLayoutPanel tableLayoutPanel1;
        TableLayoutPanel tableLayoutPanel2;
        ComboBox fTipCombo;

        public FormatInk()
        {
            InitializeComponent();
            I18N.LocalizeControl(this);
            fColors = new ColorCollection();
        }

        /// <summary>
        /// Serves as both input and result: it is read on Load to fill the controls, then changed
        /// in place by the handlers and by OK.
        /// </summary>
        public Format Format
        {
            get { return fFormat; }
            set { fFormat = value; }
        }

        public WritingInstruments WritingInstruments
        {
            get { return fPens; }
            set { fPens = value; }
        }

        public ColorCollection Colors
        {
            get { return fColors; }
            set { fColors = value; }
        }

        public bool UsePens
        {
            get { return fUsePens; }
            set { fUsePens = value; }
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormatInk));
            this.fCancel = new System.Windows.Forms.Button();
            this.fOK = new System.Windows.Forms.Button();
            this.fPen = new System.Windows.Forms.RadioButton();
            this.fCustom = new System.Windows.Forms.RadioButton();
            this.fGroup = new System.Windows.Forms.GroupBox();
            this.fLabel4 = new System.Windows.Forms.Label();
            this.fItalic = new System.Windows.Forms.CheckBox();
            this.fBold = new System.Windows.Forms.CheckBox();
            this.fThickness = new System.Windows.Forms.ComboBox();
            this.fColorButton = new System.Windows.Forms.Button();
            this.fLabel3 = new System.Windows.Forms.Label();
            this.fLabel2 = new System.Windows.Forms.Label();
            this.fTipCombo = new System.Windows.Forms.ComboBox();
            this.fPenCombo = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.fGroup.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // fCancel
            // 
            resources.ApplyResources(this.fCancel, "fCancel");
            this.fCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.fCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.fCancel.Name = "fCancel";
            // 
            // fOK
            // 
            resources.ApplyResources(this.fOK, "fOK");
            this.fOK.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.tableLayoutPanel2.SetColumnSpan(this.fOK, 2);
            this.fOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.fOK.Name = "fOK";
            this.fOK.Click += new System.EventHandler(this.fOK_Click);
            // 
            // fPen
            // 
            this.fPen.AccessibleRole = System.Windows.Forms.AccessibleRole.RadioButton;
            resources.ApplyResources(this.fPen, "fPen");
            this.fPen.Name = "fPen";
            this.fPen.CheckedChanged += new System.EventHandler(this.fPen_CheckedChanged);
            // 
            // fCustom
            // 
            this.fCustom.AccessibleRole = System.Windows.Forms.AccessibleRole.RadioButton;
            resources.ApplyResources(this.fCustom, "fCustom");
            this.fCustom.Checked = true;
            this.tableLayoutPanel2.SetColumnSpan(this.fCustom, 3);
            this.fCustom.Name = "fCustom";
            this.fCustom.TabStop = true;
            this.fCustom.CheckedChanged += new System.EventHandler(this.fCustom_CheckedChanged);
            // 
            // fGroup
            // 
            this.fGroup.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            resources.ApplyResources(this.fGroup, "fGroup");
            this.tableLayoutPanel2.SetColumnSpan(this.fGroup, 3);
            this.fGroup.Controls.Add(this.tableLayoutPanel1);
            this.fGroup.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.fGroup.Name = "fGroup";
            this.fGroup.TabStop = false;
            // 
            // fLabel4
            // 
            this.fLabel4.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            resources.ApplyResources(this.fLabel4, "fLabel4");
            this.fLabel4.Name = "fLabel4";
            // 
            // fItalic
            // 
            this.fItalic.AccessibleRole = System.Windows.Forms.AccessibleRole.CheckButton;
            this.fItalic.AutoCheck = false;
            resources.ApplyResources(this.fItalic, "fItalic");
            this.fItalic.Name = "fItalic";
            this.fItalic.Click += new System.EventHandler(this.fItalic_Click);
            // 
            // fBold
            // 
            this.fBold.AccessibleRole = System.Windows.Forms.AccessibleRole.CheckButton;
            resources.ApplyResources(this.fBold, "fBold");
            this.fBold.AutoCheck = false;
            this.fBold.Name = "fBold";
            this.fBold.Click += new System.EventHandler(this.fBold_Click);
            // 
            // fThickness
            // 
            resources.ApplyResources(this.fThickness, "fThickness");
            this.fThickness.AccessibleRole = System.Windows.Forms.AccessibleRole.DropList;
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
            this.fThickness.SelectionChangeCommitted += new System.EventHandler(this.fThickness_SelectionChangeCommitted);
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
            // fLabel3
            // 
            this.fLabel3.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            resources.ApplyResources(this.fLabel3, "fLabel3");
            this.fLabel3.Name = "fLabel3";
            // 
            // fLabel2
            // 
            this.fLabel2.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            resources.ApplyResources(this.fLabel2, "fLabel2");
            this.fLabel2.Name = "fLabel2";
            // 
            // fTipCombo
            // 
            resources.ApplyResources(this.fTipCombo, "fTipCombo");
            this.fTipCombo.AccessibleRole = System.Windows.Forms.AccessibleRole.DropList;
            this.fTipCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.fTipCombo.Items.AddRange(new object[] {
            resources.GetString("fTipCombo.Items"),
            resources.GetString("fTipCombo.Items1")});
            this.fTipCombo.Name = "fTipCombo";
            this.fTipCombo.SelectionChangeCommitted += new System.EventHandler(this.fTipCombo_SelectionChangeCommitted);
            // 
            // fPenCombo
            // 
            resources.ApplyResources(this.fPenCombo, "fPenCombo");
            this.fPenCombo.AccessibleRole = System.Windows.Forms.AccessibleRole.DropList;
            this.tableLayoutPanel2.SetColumnSpan(this.fPenCombo, 2);
            this.fPenCombo.Name = "fPenCombo";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.fColorButton, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.fLabel2, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.fLabel3, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.fItalic, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.fLabel4, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.fBold, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.fThickness, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.fTipCombo, 1, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.fPen, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.fPenCombo, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.fCustom, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.fCancel, 2, 3);
            this.tableLayoutPanel2.Controls.Add(this.fOK, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.fGroup, 0, 2);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // FormatInk
            // 
            AcceptButton = fOK;
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
            resources.ApplyResources(this, "$this");
            CancelButton = fCancel;
            this.Controls.Add(this.tableLayoutPanel2);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormatInk";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            Load += new EventHandler(FormatInk_Load);
            this.fGroup.ResumeLayout(false);
            this.fGroup.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Must run after the properties are set. Selections made here go through SelectedIndex,
        /// which does not raise SelectionChangeCommitted, so no handler rewrites the Format while
        /// it is being shown.
        /// </summary>
        void FormatInk_Load(object sender, EventArgs e)
        {
            if (fPens == null)
                fPen.Enabled = false;
            else
            {
                fPenCombo.Items.Clear();
                if (fUsePens)
                {
                    foreach (PenMode m in fPens.Pens)
                        fPenCombo.Items.Add(m.GetDisplayName());
                }
                else
                {
                    foreach (HighlighterMode m in fPens.Highlighters)
                        fPenCombo.Items.Add(m.GetDisplayName());
                }
                fPenCombo.SelectedIndex = 0;
            }

            fThickness.Items.Clear();
            if (fUsePens)
            {
                for (int i = 0; i < 9; i++)
                    fThickness.Items.Add(PenWidth.GetInfoByIndex(i).Name);
            }
            else
            {
                for (int i = 0; i < 5; i++)
                    fThickness.Items.Add(HighlighterWidth.GetInfoByIndex(i).Name);
            }

            // A field whose Valid flag is false is shown as undecided: a blank swatch, an
            // indeterminate box, or no selection.
            if (!fFormat.ColorValid)
                UpdateColorButton(this.fColorButton, System.Drawing.Color.Empty);
            else
                UpdateColorButton(this.fColorButton, fFormat.Color);

            if (fFormat.BoldValid)
                fBold.Checked = fFormat.Bold;
            else
                fBold.CheckState = CheckState.Indeterminate;

            if (fFormat.ItalicValid)
                fItalic.Checked = fFormat.Italic;
            else
                fItalic.CheckState = CheckState.Indeterminate;

            if (fFormat.SizeValid)
            {
                int height = fFormat.Size.Height;
                if (fUsePens)
                    fThickness.SelectedIndex = PenWidth.GetInfoByHeight(height).Index;
                else
                    fThickness.SelectedIndex = HighlighterWidth.GetInfoByHeight(height).Index;
            }

            if (fFormat.PenTipValid)
                fTipCombo.SelectedIndex = fFormat.PenTip == Microsoft.Ink.PenTip.Rectangle ? 0 : 1;

            // Reset flags.
            fFormat.ResetFlags();
        }

        /// <summary>
        /// Draws a 32×16 image: a 20×14 swatch in the colour with a light grey border, and a small
        /// black triangle on the right as a drop-down arrow. An empty colour becomes transparent,
        /// leaving only the border visible.
        /// </summary>
        void UpdateColorButton(Button button, Color color)
        {
            Bitmap b = new Bitmap(32, 16);

            if (color.IsEmpty)
                color = Color.Transparent;

            using (Graphics g = Graphics.FromImage(b))
            {
                g.PageUnit = GraphicsUnit.Pixel;
                g.FillRectangle(Brushes.Transparent, 0, 0, 32, 14);
                Rectangle r = new Rectangle(0, 0, 20, 14);
                using (SolidBrush bl = new SolidBrush(color))
                    g.FillRectangle(bl, r);
                g.DrawRectangle(Pens.LightGray, r);
                Point p = new Point(28, 7);
                Point[] pa = new Point[3];
                pa[0] = new Point(p.X - 2, p.Y - 1);
                pa[1] = new Point(p.X + 2, p.Y - 1);
                pa[2] = new Point(p.X + 0, p.Y + 1);
                g.FillPolygon(Brushes.Black, pa);
                g.DrawPolygon(Pens.Black, pa);
            }
            Image old = button.Image;
            button.Image = b;
            if (old != null)
                old.Dispose();
        }

        void ColorButtonClick(object sender, EventArgs e)
        {
            ChooseColor f = new ChooseColor();
            f.Colors = fColors;
            // Opens the popup just below the button's lower-left corner.
            Point p = fColorButton.PointToScreen(new Point(0, fColorButton.Height));
            // Only OK changes the colour; cancelling leaves the Format untouched.
            if (f.ShowPopup(p) == DialogResult.OK)
            {
                fFormat.Color = f.Color;
                UpdateColorButton(this.fColorButton, fFormat.Color);
            }
        }

        /// <summary>
        /// AutoCheck is off, so this handler does the toggling. An indeterminate box becomes
        /// checked on the first click and then alternates; each click writes Bold into the Format.
        /// </summary>
        void fBold_Click(object sender, EventArgs e)
        {
            if (fBold.CheckState == CheckState.Indeterminate)
            {
                fBold.Checked = true;
                fBold.CheckState = CheckState.Checked;
            }
            else
                fBold.Checked = !fBold.Checked;

            fFormat.Bold = fBold.Checked;
        }

        /// <summary>
        /// Same cycle as bold, writing Italic.
        /// </summary>
        void fItalic_Click(object sender, EventArgs e)
        {
            if (fItalic.CheckState == CheckState.Indeterminate)
            {
                fItalic.Checked = true;
                fItalic.CheckState = CheckState.Checked;
            }
            else
                fItalic.Checked = !fItalic.Checked;

            fFormat.Italic = fItalic.Checked;
        }

        void fPen_CheckedChanged(object sender, EventArgs e)
        {
            fPenCombo.Enabled = fPen.Checked;
        }

        void fCustom_CheckedChanged(object sender, EventArgs e)
        {
            fGroup.Enabled = fCustom.Checked;
        }

        /// <summary>
        /// The button's DialogResult closes the dialog afterwards. With the custom option the
        /// handlers have already filled the Format, so nothing more happens here.
        /// </summary>
        void fOK_Click(object sender, EventArgs e)
        {
            if (fPen.Checked)
            {
                // Reset common attributes, when using a predefined pen.
                fFormat.Bold = false;
                fFormat.Italic = false;

                WritingInstrumentMode m;
                // The combo was filled from this same list in Load, so its index lines up with it.
                if (fUsePens)
                    m = fPens.Pens[fPenCombo.SelectedIndex];
                else
                    m = fPens.Highlighters[fPenCombo.SelectedIndex];

                fFormat.Color = m.Attributes.Color;
                fFormat.PenTip = m.Attributes.PenTip;
                fFormat.Size = m.Size;
            }
        }

        /// <summary>
        /// A ball tip gives a square size of height×height; any other tip gets half the height as
        /// width. For example, height 8 with a rectangle tip gives 4×8, and height 7 gives 3×7 by
        /// integer division.
        /// </summary>
        void fThickness_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // If the tip was never set, it is marked valid and shown, so the size computed below
            // matches the visible tip.
            if (!fFormat.PenTipValid)
            {
                // Work around issue with combo box not set.
                fFormat.PenTipValid = true;
                fTipCombo.SelectedIndex = fFormat.PenTip == Microsoft.Ink.PenTip.Rectangle ? 0 : 1;
            }

            int height = 0;
            if (fUsePens)
                height = PenWidth.GetInfoByIndex(fThickness.SelectedIndex).Height;
            else
                height = HighlighterWidth.GetInfoByIndex(fThickness.SelectedIndex).Height;

            if (fFormat.PenTip == Microsoft.Ink.PenTip.Ball)
                fFormat.Size = new Size(height, height);
            else
                fFormat.Size = new Size(height / 2, height);
        }

        /// <summary>
        /// Keeps the current height and reshapes the width for the new tip: an 8×8 ball switched to
        /// rectangle becomes 4×8, and switching back gives 8×8.
        /// </summary>
        void fTipCombo_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // If the size was never set, it is marked valid and the thickness list shows the
            // current height.
            if (!fFormat.SizeValid)
            {
                // Work around issue with combo box not set.
                fFormat.SizeValid = true;
                int height = fFormat.Size.Height;
                if (fUsePens)
                    fThickness.SelectedIndex = PenWidth.GetInfoByHeight(height).Index;
                else
                    fThickness.SelectedIndex = HighlighterWidth.GetInfoByHeight(height).Index;
            }

            fFormat.PenTip = fTipCombo.SelectedIndex == 0 ? Microsoft.Ink.PenTip.Rectangle : Microsoft.Ink.PenTip.Ball;

            int height2 = fFormat.Size.Height;
            if (fFormat.PenTip == Microsoft.Ink.PenTip.Ball)
                fFormat.Size = new Size(height2, height2);
            else
                fFormat.Size = new Size(height2 / 2, height2);
        }
    }
}
