/*
 * A dialog for editing a shape's line and fill colours. The caller sets Format and optionally
 * Colors. On load, swatches are drawn from the current values and ResetFlags is called. Each
 * button opens a ChooseColor popup whose choice is written back into Format, and only the fill
 * popup allows choosing no colour.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Color = System.Drawing.Color;

namespace Garviria.OnCourse.Dialogs
{
	public class FormatShape : System.Windows.Forms.Form
	{
		Garviria.OnCourse.Ink.ColorCollection fColors;
		Garviria.OnCourse.Ink.Format fFormat = new Garviria.OnCourse.Ink.Format();

		System.Windows.Forms.Button fOK;
		System.Windows.Forms.Button fCancel;
		private System.Windows.Forms.Label fLineColorLabel;
		private System.Windows.Forms.Label fFillColorLabel;
		private System.Windows.Forms.Button fLineColorButton;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.Button fFillColorButton;

		public FormatShape()
		{
			InitializeComponent();
			I18N.LocalizeControl(this);
			// A fresh collection is created here, and the Colors setter can replace it before the
			// dialog is shown.
			fColors = new Garviria.OnCourse.Ink.ColorCollection();
		}
		public Garviria.OnCourse.Ink.Format Format
		{
			get { return fFormat; }
			set { fFormat = value; }
		}
		public Garviria.OnCourse.Ink.ColorCollection Colors
		{
			get { return fColors; }
			set { fColors = value; }
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormatShape));
			this.fLineColorLabel = new System.Windows.Forms.Label();
			this.fOK = new System.Windows.Forms.Button();
			this.fCancel = new System.Windows.Forms.Button();
			this.fFillColorLabel = new System.Windows.Forms.Label();
			this.fLineColorButton = new System.Windows.Forms.Button();
			this.fFillColorButton = new System.Windows.Forms.Button();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// fLineColorLabel
			// 
			this.fLineColorLabel.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
			resources.ApplyResources(this.fLineColorLabel, "fLineColorLabel");
			this.fLineColorLabel.Name = "fLineColorLabel";
			// 
			// fOK
			// 
			resources.ApplyResources(this.fOK, "fOK");
			this.fOK.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.fOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.fOK.Name = "fOK";
			// 
			// fCancel
			// 
			resources.ApplyResources(this.fCancel, "fCancel");
			this.fCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.fCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.fCancel.Name = "fCancel";
			// 
			// fFillColorLabel
			// 
			this.fFillColorLabel.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
			resources.ApplyResources(this.fFillColorLabel, "fFillColorLabel");
			this.fFillColorLabel.Name = "fFillColorLabel";
			// 
			// fLineColorButton
			// 
			resources.ApplyResources(this.fLineColorButton, "fLineColorButton");
			this.fLineColorButton.AccessibleRole = System.Windows.Forms.AccessibleRole.ButtonDropDown;
			this.fLineColorButton.BackColor = System.Drawing.SystemColors.Control;
			this.fLineColorButton.Name = "fLineColorButton";
			this.fLineColorButton.UseVisualStyleBackColor = false;
			this.fLineColorButton.Click += new System.EventHandler(this.LineColorButton_Click);
			// 
			// fFillColorButton
			// 
			resources.ApplyResources(this.fFillColorButton, "fFillColorButton");
			this.fFillColorButton.AccessibleRole = System.Windows.Forms.AccessibleRole.ButtonDropDown;
			this.fFillColorButton.BackColor = System.Drawing.SystemColors.Control;
			this.fFillColorButton.Name = "fFillColorButton";
			this.fFillColorButton.UseVisualStyleBackColor = false;
			this.fFillColorButton.Click += new System.EventHandler(this.FillColorButton_Click);
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.fLineColorLabel, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.fCancel, 1, 2);
			this.tableLayoutPanel1.Controls.Add(this.fOK, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.fFillColorButton, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.fLineColorButton, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.fFillColorLabel, 0, 1);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// FormatShape
			// 
			this.AcceptButton = this.fOK;
			resources.ApplyResources(this, "$this");
			this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
			this.CancelButton = this.fCancel;
			this.ControlBox = false;
			this.Controls.Add(this.tableLayoutPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "FormatShape";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.FormatShape_Load);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		private void LineColorButton_Click(object sender, EventArgs e)
		{
			ChooseColor form = new ChooseColor();
			form.Colors = fColors;
			// The popup opens at the button's lower-left corner, in screen coordinates.
			Point p = fLineColorButton.PointToScreen(new Point(0, fLineColorButton.Height));
			if (form.ShowPopup(p) == DialogResult.OK)
			{
				fFormat.Color = form.Color;
				UpdateColorButton(fLineColorButton, form.Color);
			}
		}
		private void FillColorButton_Click(object sender, EventArgs e)
		{
			ChooseColor form = new ChooseColor();
			form.Colors = fColors;
			form.AllowNone = true;
			Point p = fFillColorButton.PointToScreen(new Point(0, fFillColorButton.Height));
			if (form.ShowPopup(p) == DialogResult.OK)
			{
				fFormat.FillColor = form.Color;
				UpdateColorButton(fFillColorButton, form.Color);
			}
		}

		/// <summary>
		/// Draws a 32x16 image: a 20x14 swatch with a light grey border on the left and a small
		/// black downward triangle centred at (28, 7). An empty colour is drawn as transparent.
		/// </summary>
		private void UpdateColorButton(Button button, Color color)
		{
			Bitmap image = new Bitmap(32, 16);
			if (color.IsEmpty)
				color = Color.Transparent;
			using (Graphics g = Graphics.FromImage(image))
			{
				g.PageUnit = GraphicsUnit.Pixel;
				g.FillRectangle(Brushes.Transparent, 0, 0, 32, 14);
				Rectangle r = new Rectangle(0, 0, 20, 14);
				using (SolidBrush b = new SolidBrush(color))
				{
					g.FillRectangle(b, r);
					g.DrawRectangle(Pens.LightGray, r);
				}
				Point p = new Point(28, 7);
				Point[] pc = new Point[]{ new Point(p.X - 2, p.Y - 1), 
									  new Point(p.X + 2, p.Y - 1), 
									  new Point(p.X, p.Y + 1)};
				g.FillPolygon(Brushes.Black, pc);
				g.DrawPolygon(Pens.Black, pc);
			}
			Image oldImage = button.Image;
			button.Image = image;
			if (oldImage != null)
				oldImage.Dispose();
		}
		private void FormatShape_Load(object sender, EventArgs e)
		{
			// An invalid colour is shown as an empty, transparent swatch instead of a colour
			// value.
			if (!fFormat.ColorValid)
				UpdateColorButton(fLineColorButton, Color.Empty);
			else
				UpdateColorButton(fLineColorButton, fFormat.Color);
			if (!fFormat.FillColorValid)
				UpdateColorButton(fFillColorButton, Color.Empty);
			else
				UpdateColorButton(fFillColorButton, fFormat.FillColor);
			// Runs after the validity checks above, so those checks see the values the caller
			// supplied.
			fFormat.ResetFlags();
		}
	}
}
