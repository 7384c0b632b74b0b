/*
 * Shows a borderless popup grid of flag images, plus a wide "no flag" label, and returns the
 * chosen cell's map value. Load sizes the cells from the label's measured width and builds one
 * rectangle per cell. Paint draws the images, divider lines and label from those rectangles. Mouse
 * moves track the hovered cell in fSelected and redraw only the old and new cells. A click stores
 * that cell's map value and closes the form, and Load must run before any painting or hit testing
 * uses fRectangles.
 */
namespace Garviria.OnCourse.Dialogs
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.Threading;
	using Garviria.OnCourse.Ink;
	using Garviria.OnCourse.Properties;

	public class ChooseFlag : Form
	{
		/// <summary>
		/// These sizes are static and Load rewrites SQUARESIZE and ROWSIZE, so every instance
		/// shares the last values computed.
		/// </summary>
		private static int SQUARESIZE = 16;
		private static int SPACE = 4;
		private static int ROWSIZE = SQUARESIZE + SPACE;
		private static int ROWS = 12;
		private static int COLUMNS = 10;
		private Rectangle[][] fRectangles;
		private Point fLocation;
		/// <summary>
		/// Hovered cell as column X and row Y; (-1, -1) means none, and the handlers test only Y
		/// for that.
		/// </summary>
		private Point fSelected;
		private Panel fPanel;
		/// <summary>
		/// Value returned by IconIndex; it stays 80 unless a click lands on a cell.
		/// </summary>
		private int fFlag;
		/// <summary>
		/// Indexed as [row][column]. Cells holding 80 draw no image, and row 0, columns 5 to 9, lie
		/// under the no-flag label.
		/// </summary>
		private int[][] fMap = 
			{
				new int[]{ 128, 160, 176, 192, 144, 80, 80, 80, 80, 80}, 
				new int[]{ 129, 161, 177, 193, 145, 132, 164, 180, 196, 148}, 
				new int[]{ 130, 162, 178, 194, 146, 133, 165, 181, 197, 149}, 
				new int[]{ 131, 163, 179, 195, 147, 134, 166, 182, 198, 150}, 

				new int[]{ 0, 32, 48, 64, 16, 10, 42, 58, 74, 26}, 
				new int[]{ 1, 33, 49, 65, 17, 4, 36, 52, 68, 20}, 
				new int[]{ 2, 34, 50, 66, 18, 5, 37, 53, 69, 21}, 
				new int[]{ 3, 35, 51, 67, 19, 8, 40, 56, 72, 24}, 

				new int[]{ 84, 85, 86, 87, 88, 108, 109, 110, 111, 112}, 
				new int[]{ 89, 90, 91, 96, 97, 113, 114, 115, 116, 117}, 
				new int[]{ 98, 99, 100, 101, 102, 118, 119, 120, 121, 122}, 
				new int[]{ 103, 104, 105, 106, 107, 123, 124, 125, 126, 127} 
			};

		public ChooseFlag()
		{
			this.fFlag = 80;
			this.fSelected = new Point(-1, -1);

			//create all controls
			this.fPanel = new Panel();
			this.fPanel.BackColor = Color.White;
			this.fPanel.BorderStyle = BorderStyle.FixedSingle;
			this.fPanel.Dock = DockStyle.Fill;
			this.fPanel.Location = new Point(0, 0);
			this.fPanel.Name = "fPanel";
			this.fPanel.Size = new System.Drawing.Size(88, 112);
			this.fPanel.TabIndex = 0;
			this.fPanel.Click += new EventHandler(Panel_Click);
			this.fPanel.Paint += new PaintEventHandler(Panel_Paint);
			this.fPanel.MouseMove += new MouseEventHandler(Panel_MouseMove);
			this.fPanel.MouseLeave += new EventHandler(Panel_MouseLeave);

			//form properties
			this.ClientSize = new Size(88, 112);
			this.ControlBox = false;
			this.Controls.Add(this.fPanel);
			this.FormBorderStyle = FormBorderStyle.None;
			this.MaximizeBox = false;
			this.Name = "ColorPicker";
			this.ShowInTaskbar = false;
			this.Load += new EventHandler(ColorPicker_Load);
		}

		/// <summary>Shows the flag chooser as a popup.</summary>
		public DialogResult ShowPopup(Point location)
		{
			// Load reads this to place the form, so it has to be set before Show.
			this.fLocation = location;
			this.DialogResult = DialogResult.None;
			this.Show();
			// Panel_Click closes the form, which drops focus and ends the loop. Focus moving
			// elsewhere also ends it, and DialogResult then stays None.
			while (this.ContainsFocus)
			{
				Application.DoEvents();
				Thread.Sleep(100);
			}
			this.Close();
			return this.DialogResult;
		}

		/// <summary>Returns the icon index for the selected flag.</summary>
		public int IconIndex
		{ 
			get { return this.fFlag; }
		}
		private void ColorPicker_Load(object sender, EventArgs e)
		{
			//update the location
			this.Location = this.fLocation;

			//calculate the new sizes
			int len = Math.Max(ROWSIZE * COLUMNS, MeasureNoneLabel() * 2 + SPACE * 2);
			// Cells widen only when the label needs more room. With the default ROWSIZE of 20 and
			// a label measuring 110, len is max(200, 228) = 228, so SQUARESIZE is 22 - 4 = 18 and
			// ROWSIZE is 22.
			ChooseFlag.SQUARESIZE = len / COLUMNS - ChooseFlag.SPACE;
			ChooseFlag.ROWSIZE = ChooseFlag.SQUARESIZE + ChooseFlag.SPACE;
			this.Size = new Size(ROWSIZE * COLUMNS + SPACE * 2 + 2, ROWSIZE * ROWS + SPACE * 4 + 2);

			//calculate rectangles
			this.fRectangles = new Rectangle[ROWS][];
			for (int i = 0; i < ROWS; i++)
			{
				this.fRectangles[i] = new Rectangle[COLUMNS];
				for (int j = 0; j < COLUMNS; j++)
				{
					// Every fifth column and every fourth row adds a SPACE gap. With ROWSIZE 20,
					// column 5 starts at 2 + 100 + 4 = 106, while column 4 ends at 102.
					this.fRectangles[i][j] = new Rectangle(
						SPACE/2 + j * ChooseFlag.ROWSIZE + j/5 * ChooseFlag.SPACE,
						SPACE/2 + i * ChooseFlag.ROWSIZE + i/4 * ChooseFlag.SPACE,
						ChooseFlag.ROWSIZE, ChooseFlag.ROWSIZE);
				}
			}
		}
		private void Panel_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.InterpolationMode = InterpolationMode.Bicubic;
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

			//paint flags
			for (int i = 0; i < ROWS; i++)
			{
				for (int j = 0; j < COLUMNS; j++)
				{
					int flag = this.fMap[i][j];
					if (flag == 80) { continue; }

					Rectangle rect = this.fRectangles[i][j];
					rect.Inflate(-SPACE/2, -SPACE/2);
					e.Graphics.DrawImage(FlagImages.GetImage(flag), rect);
				}
			}

			//paint line
			int position = SPACE + ChooseFlag.ROWSIZE * 5;
			// With ROWSIZE 20, position is 104, which lies in the 102 to 106 gap between columns 4
			// and 5.
			e.Graphics.DrawLine(Pens.Gray, position, SPACE, position, this.fPanel.ClientSize.Height - SPACE);

			//paint lines
			int[] locations = new int[]{4, 8};
			for (int i = 0; i < locations.Length; i++)
			{
				int y = locations[i];
				// For y = 4 with ROWSIZE 20, a = 4 + 80 = 84, which lies in the gap between row 3
				// (ends at 82) and row 4 (starts at 86).
				int a = SPACE * (y/4) + ChooseFlag.ROWSIZE * y;
				e.Graphics.DrawLine(Pens.Gray, SPACE, a, position - SPACE, a);
				e.Graphics.DrawLine(Pens.Gray, position + SPACE, a, this.fPanel.ClientSize.Width - SPACE, a);
			}

			//paint none
			this.DrawNoneLabel(false);

			//update selection
			DrawSelection(this.fSelected);
		}
		private void Panel_Click(object sender, EventArgs e)
		{
			if (this.fSelected.Y != -1)
			{
				// A click over the no-flag label also arrives here and stores 80 with OK.
				this.fFlag = this.fMap[this.fSelected.Y][this.fSelected.X];
				this.DialogResult = DialogResult.OK;
			}
			this.Close();
		}
		private void Panel_MouseMove(object sender, MouseEventArgs e)
		{
			//check for selection changes
			Point newselection = new Point(-1, -1);
			for (int i = 0; i < ROWS; i++)
			{
				for (int j = 0; j < COLUMNS; j++)
				{
					if(this.fRectangles[i][j].Contains(e.X, e.Y))
					{
						newselection = new Point(j, i);
						// Setting i to ROWS ends the outer loop after break leaves the inner one,
						// so the first hit wins.
						i = ROWS;
						break;
					}
				}
			}
			// Redrawing only on a change keeps movement inside one cell from repainting anything.
			if (newselection != this.fSelected)
			{
				this.HideSelection(this.fSelected);
				this.fSelected = newselection;
				this.DrawSelection(this.fSelected);
			}
		}
		private void Panel_MouseLeave(object sender, EventArgs e)
		{
			this.HideSelection(this.fSelected);
			this.fSelected = new Point(-1, -1);
		}
		private void HideSelection(Point selection)
		{
			if (selection.Y == -1) { return; }
			// Any of the five cells under the label redraws the whole label unhighlighted instead
			// of a single cell.
			if (selection.Y == 0 && selection.X >= 5 && selection.X <= 9)
			{
				this.DrawNoneLabel(false);
			}
			else
			{
				// This draws straight onto the panel outside Paint, so a later full repaint calls
				// DrawSelection again to restore the highlight.
				using (Graphics g = Graphics.FromHwnd(this.fPanel.Handle))
				{
					Rectangle rect = this.fRectangles[selection.Y][selection.X];
					g.FillRectangle(Brushes.White, rect);
					g.DrawRectangle(Pens.White, rect);
					int flag = this.fMap[selection.Y][selection.X];
					if (flag != 80)
					{
						rect.Inflate(-SPACE/2, -SPACE/2);
						g.DrawImage(FlagImages.GetImage(flag), rect);
					}
				}
			}
		}
		private void DrawSelection(Point selection)
		{
			if (selection.Y == -1) { return; }
			if (selection.Y == 0 && selection.X >= 5 && selection.X <= 9)
			{
				this.DrawNoneLabel(true);
			}
			else
			{
				using (Graphics g = Graphics.FromHwnd(this.fPanel.Handle))
				{
					Rectangle rect = this.fRectangles[selection.Y][selection.X];
					g.FillRectangle(SystemBrushes.Info, rect);
					g.DrawRectangle(SystemPens.Highlight, rect);
					int flag = this.fMap[selection.Y][selection.X];
					if (flag != -1)
					{
						rect.Inflate(-SPACE/2, -SPACE/2);
						g.DrawImage(FlagImages.GetImage(flag), rect);
					}
				}
			}
		}
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ChooseFlag));
			this.SuspendLayout();
			resources.ApplyResources(this, "$this");
			this.AccessibleRole = AccessibleRole.Dialog;
			this.Name = "ChooseFlag";
			this.ResumeLayout(false);
		}
		private void DrawNoneLabel(bool selected)
		{
			Color forecolor = Color.Black;
			Color backcolor = Color.White;
			Color bordercolor = Color.White;
			if (selected)
			{
				backcolor = Color.FromKnownColor(KnownColor.Info);
				bordercolor = Color.FromKnownColor(KnownColor.Highlight);
			}
			using (Graphics g = Graphics.FromHwnd(this.fPanel.Handle))
			{
				// The union of the first and last label cells covers all five columns of the right
				// half of row 0.
				Rectangle rect = Rectangle.Union(this.fRectangles[0][5], this.fRectangles[0][9]);
				using (SolidBrush backBrush = new SolidBrush(backcolor))
				{
					g.FillRectangle(backBrush, rect);
				}
				using (Pen borderPen = new Pen(bordercolor))
				{
					g.DrawRectangle(borderPen, rect);
				}
				using (StringFormat format = new StringFormat())
				using (FontFamily family = new FontFamily("Arial"))
				using (Font font = new Font("Arial", 8, Format.GetSafeFontStyle(family, FontStyle.Regular)))
				using (SolidBrush foreBrush = new SolidBrush(forecolor))
				{
					format.Alignment = StringAlignment.Center;
					format.LineAlignment = StringAlignment.Center;
					format.Trimming = StringTrimming.None;
					g.DrawString(Resources.NoFlagImage, font, foreBrush, rect, format);
				}
			}
		}
		private int MeasureNoneLabel()
		{
			using (Graphics g = Graphics.FromHwnd(this.fPanel.Handle))
			using (StringFormat format = new StringFormat())
			using (FontFamily family = new FontFamily("Arial"))
			using (Font font = new Font("Arial", 8, Format.GetSafeFontStyle(family, FontStyle.Regular)))
			{
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Center;
				format.Trimming = StringTrimming.None;
				// This is the text width within a 1000-pixel layout width, truncated to int. Load
				// doubles it so the label fits in half the grid width.
				return (int)g.MeasureString(Resources.NoFlagImage, font, 1000, format).Width;
			}
		}
	}
}
