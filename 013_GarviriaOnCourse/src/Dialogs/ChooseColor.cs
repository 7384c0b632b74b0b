/*
 * Draws a palette of fRows by fColumns colour squares on a panel, with an optional "no colour"
 * strip above it and a "more colours" strip below. The clicked choice is reported through Color
 * and DialogResult. ColorPicker_Load sizes the form and builds two parallel jagged arrays:
 * fRectangles holds each cell's bounds, and fMap holds what the cell means, either a palette index
 * or the NONE or MORE marker. Mouse moves hit-test those rectangles and redraw the old and new
 * hovered cells directly, while the paint handler redraws everything from the same arrays. A click
 * turns the hovered cell into a result and closes the form, and ShowPopup waits for focus to leave
 * before returning that result.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Garviria.OnCourse.Ink;
using Garviria.OnCourse.Properties;

namespace Garviria.OnCourse.Dialogs
{
	/// <summary>
	/// Dialog used for selecting a color, either from a predefined palette, by specifying
    /// more colors to display, or by supplying a user selected color.
    /// To use as a popup, call ShowPopup()
    /// To use as a dialog, call ShowDialog()
	/// </summary>
	public class ChooseColor : Form
	{
        /// <summary>
        /// Top-left screen position applied in Load. Only ShowPopup sets it.
        /// </summary>
        private System.Drawing.Point fLocation;
        /// <summary>
        /// The hovered cell, as (column, row) into fRectangles and fMap. (-1, -1) means no cell,
        /// and only Y is tested for that.
        /// </summary>
        private System.Drawing.Point fSelected;
        private int fRows;
        private int fColumns;
        private System.Drawing.Rectangle[][] fRectangles;
        private int[][] fMap;
        /// <summary>
        /// Pixel sizes shared by all instances. Load recomputes SQUARESIZE and ROWSIZE from the
        /// measured form width.
        /// </summary>
        private static int SQUARESIZE = 16;
        private static int SPACE = 4;
        private static int ROWSIZE = SQUARESIZE + SPACE;
        /// <summary>
        /// Markers stored in fMap for the two strips. They are negative so they never clash with
        /// palette indexes, which start at 0.
        /// </summary>
        private static int NONE = -1;
        private static int MORE = -2;
        private System.Windows.Forms.Panel fPanel;
        private ColorCollection fColors = new ColorCollection();
        private Color fCurrentColor = Color.Empty;
        private bool fAllowNone = false;
        private bool fAllowMore = true;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ChooseColor()
        {
            // Required for Windows Form Designer support
            InitializeComponent();
            I18N.LocalizeControl(this);

            fRows = 4;
            fColumns = 4;
            fColors = new ColorCollection();
            fSelected = new Point(-1, -1);
        }

        /// <summary>
        /// Initializes the component. This method is called from the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseColor));
            this.fPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // fPanel
            // 
            resources.ApplyResources(this.fPanel, "fPanel");
            this.fPanel.AccessibleRole = System.Windows.Forms.AccessibleRole.Pane;
            this.fPanel.BackColor = System.Drawing.Color.White;
            this.fPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.fPanel.Name = "fPanel";
            this.fPanel.MouseLeave += new System.EventHandler(this.fPanel_MouseLeave);
            this.fPanel.Click += new System.EventHandler(this.fPanel_Click);
            this.fPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.fPanel_MouseMove);
            this.fPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.fPanel_Paint);
            // 
            // ChooseColor
            // 
            resources.ApplyResources(this, "$this");
            this.ControlBox = false;
            this.Controls.Add(this.fPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Name = "ChooseColor";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.ColorPicker_Load);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// This method is used when the color chooser dialog is used as a popup,
        /// and not as a dialog
        /// </summary>
        /// <param name="location">The screen location to display the dialog (the top left corner).</param>
        /// <returns>DialogResult.OK of a color is chosen; otherwise DialogResult.Cancel.</returns>
        public DialogResult ShowPopup(Point location)
        {
            fLocation = location;
            // The form is shown modeless, and messages are pumped here, polling every 100 ms,
            // until it loses focus. That happens when a click handler closes it or the user clicks
            // elsewhere. If no handler set a result, None is returned.
            DialogResult = DialogResult.None;
            base.Show();
            while (this.ContainsFocus)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(100);
            }
            Close();
            return this.DialogResult;
        }

        /// <summary>
        /// The new color to use. This is only valid if ShowPopup() (or ShowDialog())
        /// returns DialogResult.OK.
        /// </summary>
        public Color Color
        {
            get {return fCurrentColor;}
            set 
            {
                fCurrentColor = value; 
            }
        }

        /// <summary>
        /// If true then user is allowed to select additional colors; 
        /// if false they are limited to the current collection.
        /// </summary>
        public bool AllowMore 
        {
            get { return fAllowMore; }
            set { fAllowMore = value; }
        }

        /// <summary>
        /// If true then user is allowed to select no colors, otherwise;
        /// if false then all selections will need to specify a color.
        /// </summary>
        public bool AllowNone
        {
            get { return fAllowNone; }
            set { fAllowNone = value; }
        }

        /// <summary>
        /// The colors to be displayed in the dialog. This list will be modified
        /// if the user chooses to specify a new color.
        /// </summary>
        public ColorCollection Colors
        {
            get { return fColors; }
            set { fColors = value; }
        }

        private void fPanel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            // Cells are painted from the arrays built in Load, so Load must have run before any
            // paint.
            for (int row = 0; row < fRectangles.Length; row++)
            {
                for (int col = 0; col < fRectangles[row].Length; col++)
                {
                    int index = fMap[row][col];
                    if (index == NONE)
                    {
                        DrawString(Resources.NoColor, false, fRectangles[row][col]);
                    }
                    else if (index == MORE)
                    {
                        DrawString(Resources.MoreColorsButton, false, fRectangles[row][col]);
                    }
                    else
                    {
                        // Palette indexes past the end of the collection are drawn white. With 16
                        // cells and 10 colours, cells 10 to 15 are white squares.
                        Color color = Color.White;
                        if (fColors != null
                            && index < fColors.Count)
                        {
                            color = fColors[index];
                        }
                        Rectangle r = fRectangles[row][col];
                        e.Graphics.DrawRectangle(Pens.White, r);
                        // Shrinking by SPACE/2 on each side leaves a white margin. A 20 by 20 cell
                        // gives a 16 by 16 swatch.
                        r.Inflate(-SPACE / 2, -SPACE / 2);
                        using (SolidBrush br = new SolidBrush(color))
                            e.Graphics.FillRectangle(br, r);
                        e.Graphics.DrawRectangle(Pens.Gray, r);
                    }
                }
            }
            if (fAllowNone)
            {
                // Separator under the NONE strip at y = ROWSIZE + SPACE, which is 24 pixels with
                // the default sizes.
                e.Graphics.DrawLine(Pens.Black, SPACE, ROWSIZE + SPACE, fPanel.ClientSize.Width - SPACE, ROWSIZE + SPACE);
            }
            if (fAllowMore)
            {
                // Separator above the MORE strip, the same distance up from the panel's bottom
                // edge.
                e.Graphics.DrawLine(Pens.Black, SPACE, fPanel.ClientSize.Height - ROWSIZE - SPACE, fPanel.ClientSize.Width - SPACE, fPanel.ClientSize.Height - ROWSIZE - SPACE);
            }
            // Reapplies the hover highlight, which this repaint would otherwise wipe.
            DrawSelection(fSelected);
        }

        private void ColorPicker_Load(object sender, System.EventArgs e)
        {
            Location = fLocation;
            // Counts total rows and vertical gaps. A 4 by 4 grid with both strips gives 6 rows and
            // 3 gaps.
            int rows = fRows + (fAllowNone? 1: 0) + (fAllowMore? 1: 0);
            int gaps = 1 + (fAllowNone? 1: 0) + (fAllowMore? 1: 0);
            // The form must be wide enough for the grid and both strip labels. With the default
            // sizes the grid alone needs 20*4+4+2 = 86 pixels.
            int width = (int) Math.Max(Math.Max(ROWSIZE * fColumns + SPACE + 2, MeasureString(Resources.NoColor).Width), MeasureString(Resources.MoreColorsButton).Width);
            // The square size is derived back from that width so the columns fill it. For 86
            // pixels, (86-2-4)/4-4 = 16, giving a ROWSIZE of 20, so a wider label widens every
            // square.
            SQUARESIZE = (width - 2 - SPACE) / fColumns - (SPACE);
            ROWSIZE = SQUARESIZE + SPACE;
            // For a width of 86, 6 rows and 3 gaps, the form is 86 by 20*6+4*3+2 = 134 pixels.
            Size = new Size(ROWSIZE * fColumns + SPACE + 2, ROWSIZE * rows + SPACE * gaps + 2);
            fRectangles = new Rectangle[rows][];
            fMap = new int[rows][];
            int top = SPACE/2;
            int row = 0;
            if (fAllowNone)
            {
                fRectangles[row] = new Rectangle[1];
                // Each strip is a single cell spanning the full width of the grid.
                fRectangles[row][0] = new Rectangle(SPACE / 2, top, ROWSIZE * fColumns, ROWSIZE);
                fMap[row] = new int[1];
                fMap[row][0] = NONE;
                row++;
                // The extra SPACE leaves room for the separator drawn in Paint.
                top += ROWSIZE + SPACE;
            }
            for (int grow = 0; grow < fRows; grow++)
            {
                fRectangles[row] = new Rectangle[fColumns];
                fMap[row] = new int[fColumns];
                for (int col = 0; col < fColumns; col++)
                {
                    fRectangles[row][col] = new Rectangle(SPACE / 2 + col * ROWSIZE, top, ROWSIZE, ROWSIZE);
                    // Palette indexes run row by row: grid row 2, column 3 of a 4-column grid maps
                    // to colour 11.
                    fMap[row][col] = col + grow * fColumns;
                }
                top += ROWSIZE;
                row++;
            }
            if (fAllowMore)
            {
                fRectangles[row] = new Rectangle[1];
                // Adding SPACE to top puts the gap for the separator above this strip.
                fRectangles[row][0] = new Rectangle(SPACE / 2, top + SPACE, ROWSIZE * fColumns, ROWSIZE);
                fMap[row] = new int[1];
                fMap[row][0] = MORE;
            }
        }

        private void fPanel_Click(object sender, System.EventArgs e)
        {
            // A click outside every cell closes the form without setting DialogResult.
            if (fSelected.Y == -1)
            {
                Close();
            }
            else
            {
                int selected = fMap[fSelected.Y][fSelected.X];
                if (selected == MORE)
                {
                    // Show more color chooser
                    ColorDialog dialog = new ColorDialog();
                    dialog.FullOpen = true;
                    dialog.AnyColor = true;
                    // The system colour dialog takes 16 custom colours as Win32 colour values. The
                    // first 16 palette colours are passed, and any remaining slots are padded with
                    // white.
                    int[] customColors = new int[16];
                    for (int i = 0; i < 16; i++)
                    {
                        if (i < fColors.Count)
                        {
                            customColors[i] = ColorTranslator.ToWin32(fColors[i]);
                        }
                        else
                        {
                            customColors[i] = ColorTranslator.ToWin32(Color.White);
                        }
                    }
                    dialog.CustomColors = customColors;
                    // The popup closes before the colour dialog opens. The dialog's result becomes
                    // this form's DialogResult, which ShowPopup then returns.
                    Close();
                    DialogResult = dialog.ShowDialog(this.Parent);
                    fCurrentColor = dialog.Color;
                    dialog.Dispose();
                    if (DialogResult == DialogResult.OK) 
                    {
                        // An accepted colour is appended to the shared collection, so it shows in
                        // the palette next time and in any other holder of that collection.
                        fColors.Add(fCurrentColor);
                    }
                }
                else if (selected == NONE)
                {
                    // Choosing NONE is a valid result, reported as OK with Color.Empty.
                    DialogResult = DialogResult.OK;
                    fCurrentColor = Color.Empty;
                    Close();
                }
                else
                {
                    // Only a cell backed by a real, non-empty colour gives OK. A white filler cell
                    // just closes the form and leaves DialogResult unchanged.
                    if (fColors != null
                        && selected >= 0
                        && selected < fColors.Count
                        && fColors[selected] != Color.Empty)
                    {
                        DialogResult = DialogResult.OK;
                        fCurrentColor = fColors[selected];
                    }
                    Close();
                }
            }
        }

        private void fPanel_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Point selection = new Point(-1, -1);
            for (int row = 0; row < fRectangles.Length; row++)
            {
                for (int col = 0; col < fRectangles[row].Length; col++)
                {
                    if (fRectangles[row][col].Contains(e.X, e.Y))
                    {
                        selection = new Point(col, row);
                        // Setting row past the end, together with the break, exits both loops at
                        // the first hit.
                        row = fRectangles.Length;
                        break;
                    }
                }
            }
            // Redraw only when the hovered cell changes, restoring the old cell before
            // highlighting the new one.
            if (selection != fSelected)
            {
                HideSelection(fSelected);
                fSelected = selection;
                DrawSelection(fSelected);
            }
        }

        private void fPanel_MouseLeave(object sender, System.EventArgs e)
        {
            // Leaving the panel removes the highlight and resets the selection, so a later click
            // closes the form without a choice.
            HideSelection(fSelected);
            fSelected = new Point(-1, -1);
        }

        private void HideSelection(Point selection)
        {
            // Nothing to restore when no cell is hovered.
            if (selection.Y == -1)
                return;
            using (Graphics gr = this.fPanel.CreateGraphics())
            {
                int index = fMap[selection.Y][selection.X];
                if (index == NONE)
                {
                    // Strips are redrawn through DrawString, which uses its own Graphics, in the
                    // unselected style.
                    DrawString(Resources.NoColor, false, fRectangles[selection.Y][selection.X]);
                }
                else if (index == MORE)
                {
                    DrawString(Resources.MoreColorsButton, false, fRectangles[selection.Y][selection.X]);
                }
                else
                {
                    Rectangle r = fRectangles[selection.Y][selection.X];
                    // The whole cell is filled white first to erase the Info-coloured highlight
                    // drawn by DrawSelection.
                    gr.FillRectangle(Brushes.White, r);
                    gr.DrawRectangle(Pens.White, r);
                    r.Inflate(-SPACE / 2, -SPACE / 2);
                    Color color = Color.White;
                    if (fColors != null
                        && index < fColors.Count)
                    {
                        color = fColors[index];
                    }
                    using (SolidBrush br = new SolidBrush(color))
                        gr.FillRectangle(br, r);
                    gr.DrawRectangle(Pens.Gray, r);
                }
            }
        }

        private void DrawSelection(Point selection)
        {
            if (selection.Y == -1)
                return;
            using (Graphics gr = this.fPanel.CreateGraphics())
            {
                int index = fMap[selection.Y][selection.X];
                if (index == NONE)
                {
                    DrawString(Resources.NoColor, true, fRectangles[selection.Y][selection.X]);
                }
                else if (index == MORE)
                {
                    DrawString(Resources.MoreColorsButton, true, fRectangles[selection.Y][selection.X]);
                }
                else
                {
                    Rectangle r = fRectangles[selection.Y][selection.X];
                    // The hovered cell gets an Info-coloured background with a Highlight border,
                    // and the colour swatch is redrawn on top.
                    gr.FillRectangle(SystemBrushes.Info, r);
                    gr.DrawRectangle(SystemPens.Highlight, r);
                    r.Inflate(-SPACE / 2, -SPACE / 2);
                    Color color = Color.White;
                    if (fColors != null
                        && index < fColors.Count)
                    {
                        color = fColors[index];
                    }
                    using (SolidBrush br = new SolidBrush(color))
                        gr.FillRectangle(br, r);
                    gr.DrawRectangle(Pens.Gray, r);
                }
            }
        }

        private void DrawString(string text, bool selected, Rectangle rectangle)
        {
            // Unselected strips are white with a white border, so the border vanishes. Selected
            // strips use the Info background and a Highlight border.
            Color bColor = Color.White;
            Color hColor = Color.White;
            if (selected)
            {
                bColor = Color.FromKnownColor(KnownColor.Info);
                hColor = Color.FromKnownColor(KnownColor.Highlight);
            }
            // Uses the same font and format as MeasureString, so the widths measured in Load
            // match the drawn text.
            using (Graphics gr = this.fPanel.CreateGraphics())
            using (SolidBrush brush = new SolidBrush(bColor))
            using (Pen pen = new Pen(hColor))
            using (StringFormat format = new StringFormat())
            using (FontFamily family = new FontFamily("Arial"))
            using (Font font = new Font("Arial", 8, Format.GetSafeFontStyle(family, FontStyle.Regular)))
            {
                gr.FillRectangle(brush, rectangle);
                gr.DrawRectangle(pen, rectangle);
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                format.Trimming = StringTrimming.None;
                gr.DrawString(text, font, Brushes.Black, rectangle, format);
            }
        }

        private SizeF MeasureString(string text)
        {
            using (Graphics gr = this.fPanel.CreateGraphics())
            using (StringFormat format = new StringFormat())
            using (FontFamily family = new FontFamily("Arial"))
            using (Font font = new Font("Arial", 8, Format.GetSafeFontStyle(family, FontStyle.Regular)))
            {
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                format.Trimming = StringTrimming.None;
                // The 1000-pixel layout width keeps a label on one line unless it is longer than
                // that.
                return gr.MeasureString(text, font, 1000, format);
            }
        }
	}
}
