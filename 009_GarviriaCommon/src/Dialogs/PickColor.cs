/*
 * Shows a borderless popup with a grid of preset colours and a "More Colors..." band beneath it,
 * and returns the user's choice. ShowPopup shows the form modelessly and pumps messages until the
 * form loses focus. Meanwhile the panel's mouse handlers track the hovered cell and band and
 * redraw them directly, and the click handler stores the result in DialogResult and Color. Paint
 * redraws the whole grid, then layers the current hover state on top.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;

namespace Garviria.Common.Dialogs
{
	public class PickColor : Form
	{
		/// <summary>
		/// Each cell is a 16-pixel square plus a 4-pixel gap, so cells step 20 pixels across and
		/// down.
		/// </summary>
		const int SQUARESIZE = 16;
		const int SPACE = 4;
		const int ROWSIZE = SQUARESIZE + SPACE;

		Point  fLocation;
		Color fCurrentColor = Color.Empty;

		/// <summary>
		/// Hovered cell as (column, row); (-1, -1) means none, and the draw helpers test only Y for
		/// that.
		/// </summary>
		Point fSelected;
		int fRows;
		int fColumns;
		Color[] fColors;
		bool fMoreSelected;

		private System.Windows.Forms.Panel fPanel;
		private System.ComponentModel.Container components;

		public PickColor(int rows, int columns)
		{
			InitializeComponent();

			fRows = rows;
			fColumns = columns;

			// The Colors setter can swap in an array of any length, so every reader checks the
			// index against fColors.Length.
			fColors = new Color[rows * columns];
			fSelected = new Point(-1, -1);
		}
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.fPanel = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// fPanel
			// 
			this.fPanel.BackColor = System.Drawing.Color.White;
			this.fPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.fPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.fPanel.Location = new System.Drawing.Point(0, 0);
			this.fPanel.Name = "fPanel";
			this.fPanel.Size = new System.Drawing.Size(88, 112);
			this.fPanel.TabIndex = 0;
			this.fPanel.Click += new System.EventHandler(this.fPanel_Click);
			this.fPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.fPanel_Paint);
			this.fPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.fPanel_MouseMove);
			this.fPanel.MouseLeave += new System.EventHandler(this.fPanel_MouseLeave);
			// 
			// ColorPicker
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(88, 112);
			this.ControlBox = false;
			this.Controls.Add(this.fPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.Name = "ColorPicker";
			this.ShowInTaskbar = false;
			this.Text = "ColorPicker";
			this.Load += new System.EventHandler(this.ColorPicker_Load);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// DialogResult is reset to None so that closing without a choice reports None, not a
		/// result left from an earlier use.
		/// </summary>
		public DialogResult ShowPopup(Point location)
		{
			fLocation = location;
			this.DialogResult = DialogResult.None;
			this.Show();

			// Polls every 100 ms while focus stays inside the form; clicking elsewhere ends the
			// loop and closes the popup.
			while(this.ContainsFocus)
			{
				Application.DoEvents();
				Thread.Sleep(100);
			}
			this.Close();

			return this.DialogResult;
		}

		public Color Color
		{
			get { return fCurrentColor; }
			set { fCurrentColor = value; }
		}

		public Color[] Colors
		{
			get { return fColors; }
			set { fColors = value; }
		}

		#region Event handlers
		private void fPanel_Paint(object sender, PaintEventArgs e)
		{
			// draw color grid
			Rectangle rect = new Rectangle(SPACE, SPACE, SQUARESIZE, SQUARESIZE);
			// Cells are laid out row-major, so cell (i, j) uses fColors[j * fColumns + i]; cells
			// with no colour are painted white.
			for(int j = 0; j < fRows; j++) 
			{
				for(int i = 0; i < fColumns; i++)
				{
					// fill rectangle
					Color color = Color.White;
					if(fColors != null && j * fColumns + i < fColors.Length)
					{
						color = fColors[j * fColumns + i];
					}
					SolidBrush brush = new SolidBrush(color);
					e.Graphics.FillRectangle(brush, rect);
					brush.Dispose();

					// draw rectangle
					e.Graphics.DrawRectangle(Pens.Gray, rect);

					// next cell
					rect.Offset(ROWSIZE, 0);
				}

				// Steps back across the whole row and down one row.
				rect.Offset(-ROWSIZE * fColumns, ROWSIZE);
			}

			// draw line
			int top = SPACE + ROWSIZE * fRows;
			e.Graphics.DrawLine(Pens.Gray, SPACE, top, ROWSIZE * fColumns, top);

			// draw continue
			DrawMore(fMoreSelected);

			// draw selected rect
			DrawSelection(fSelected);

		}

		private void ColorPicker_Load(object sender, EventArgs e)
		{
			this.Location = fLocation;
			// Client space is the grid plus one extra row for the band; for 4 rows and 4 columns
			// that gives 86 by 111.
			this.Size = new Size(ROWSIZE * fColumns + SPACE + 2, ROWSIZE * (fRows + 1) + SPACE * 2 + 3);
		}

		private void fPanel_Click(object sender, EventArgs e)
		{
			if(fMoreSelected)
			{
				ColorDialog dialog = new ColorDialog();
				dialog.FullOpen = true;
				dialog.AnyColor = true;
				// Fills the dialog's 16 custom slots with the first 16 preset colours as Win32
				// values, padding with white.
				int[] custom = new int[16];
				for(int i = 0; i < 16; i++)
				{
					if(i < fColors.Length) 
					{
						custom[i] = ColorTranslator.ToWin32(fColors[i]);
					}
					else
					{
						custom[i] = ColorTranslator.ToWin32(Color.White);
					}
				}
				dialog.CustomColors = custom;
				Close();

				// The dialog runs modally inside this handler, which runs inside ShowPopup's
				// DoEvents call, so the result and colour are stored before that loop resumes.
				this.DialogResult = dialog.ShowDialog(this.Parent);
				this.fCurrentColor = dialog.Color;
			}
			else 
			{
				// With no hovered cell the index is negative and fails the range check, so the
				// popup closes with DialogResult still None.
				int index = fSelected.Y * fColumns + fSelected.X;
				if(fColors != null && index >= 0 && index < fColors.Length)
				{
					Color color = fColors[index];
					// An Empty entry is not selectable.
					if(color != Color.Empty)
					{
						this.DialogResult = DialogResult.OK;
						this.fCurrentColor = color;
					}
				}

				Close();
			}
		}

		private void fPanel_MouseMove(object sender, MouseEventArgs e)
		{
			// set selection
			int row = (e.Y + 2) / ROWSIZE;
			int col = (e.X + 2) / ROWSIZE;

			if(row >= fRows || col >= fColumns) 
			{
				row = -1;
				col = -1;
			}

			Point selection = new Point(col, row);
			if(selection != fSelected)
			{
				HideSelection(this.fSelected);
				this.fSelected = selection;
				DrawSelection(this.fSelected);
			}

			// set more selection
			bool more = e.Y >= SPACE * 3 / 2 + fRows * ROWSIZE + 1
				&& e.Y <= SPACE * 3 / 2 + (fRows + 1) * ROWSIZE + 1;
			
			// Redrawn only when hover state changes, to avoid flicker on every move.
			if(this.fMoreSelected != more)
			{
				this.fMoreSelected = more;
				DrawMore(fMoreSelected);
			}
		}

		private void fPanel_MouseLeave(object sender, EventArgs e)
		{
			HideSelection(fSelected);
			fSelected = new Point(-1, -1);

			// set more selection
			if (fMoreSelected)
			{
				this.fMoreSelected = false;
				DrawMore(fMoreSelected);
			}
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Repaints the outer frame in white and the cell's inner border in gray, undoing
		/// DrawSelection.
		/// </summary>
		private void HideSelection(Point selection)
		{
			if (selection.Y == -1)
				return;

			Graphics g = Graphics.FromHwnd(this.fPanel.Handle);
			Rectangle rect = new Rectangle(SPACE / 2 + this.fSelected.X * ROWSIZE, SPACE / 2 + this.fSelected.Y * ROWSIZE, ROWSIZE, ROWSIZE);
			g.DrawRectangle(Pens.White, rect);

			rect.Inflate(-SPACE / 2, -SPACE / 2);
			g.DrawRectangle(Pens.Gray, rect);
			g.Dispose();
		}

		private void DrawSelection(Point selection)
		{
			if (selection.Y == -1)
				return;

			Graphics g = Graphics.FromHwnd(this.fPanel.Handle);
			Rectangle rect = new Rectangle(SPACE / 2 + this.fSelected.X * ROWSIZE, SPACE / 2 + this.fSelected.Y * ROWSIZE, ROWSIZE, ROWSIZE);
			g.DrawRectangle(Pens.Black, rect);

			rect.Inflate(-SPACE / 2, -SPACE / 2);
			g.DrawRectangle(Pens.Black, rect);
			g.Dispose();
		}

		private void DrawMore(bool selected)
		{
			Color foreground = Color.Black;
			Color background = Color.White;
			if(selected)
			{
				foreground = Color.White;
				background = Color.Blue;
			}
			Graphics g = Graphics.FromHwnd(this.fPanel.Handle);
			// The band starts 6 + 1 pixels below the grid, matching the hover test in
			// fPanel_MouseMove; with 4 rows it spans y = 87 to 107.
			Rectangle rect = new Rectangle(SPACE / 2, fRows * ROWSIZE + SPACE * 3 / 2 + 1, fColumns * ROWSIZE, ROWSIZE);
			using(SolidBrush backBrush = new SolidBrush(background))
				g.FillRectangle(backBrush, rect);

			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center ;
			using(Font font = new Font("Arial", 8))
			using(SolidBrush foreBrush = new SolidBrush(foreground))
				g.DrawString("More Colors...", font, foreBrush, rect, format);
			format.Dispose();
			g.Dispose();
		}
		#endregion
	}
}
