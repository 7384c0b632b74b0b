/*
 * Edits one flag in place: its name, the icon it shows and the icon it shows once checked (the
 * same icon makes a flag that cannot be checked; a click on an icon picks it from the flag
 * chooser), and its text and highlight colours. The caller sets Flag and Colors; the flag is
 * changed only when the dialog closes with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Garviria.OnCourse.Ink;

namespace Garviria.OnCourse.Dialogs
{
	public class ModifyFlag : Form
	{
		/// <summary>
		/// The index shown as an empty preview: Icon returns null for it without asking FlagImages.
		/// </summary>
		private const int NoIcon = 80;
		/// <summary>The highest icon index the flag chooser offers.</summary>
		private const int LastIcon = 198;
		/// <summary>
		/// The flag being edited; it is written only in OnClosing, after OK.
		/// </summary>
		private Flag fFlag;
		private ColorCollection fColors;
		/// <summary>
		/// Working colours, kept apart from the flag until OK; an empty colour shows as the system
		/// control colour on its button.
		/// </summary>
		private Color fForeColor;
		private Color fBackColor;
		private TextBox fName;
		private NumericUpDown fIcon;
		private NumericUpDown fCheckedIcon;
		private Button fIconPreview;
		private Button fCheckedIconPreview;
		private Button fForeColorButton;
		private Button fBackColorButton;
		private Button fOK;
		private Button fCancel;

		public ModifyFlag()
		{
			InitializeComponent();
		}

		public Flag Flag
		{
			get { return fFlag; }
			set
			{
				fFlag = value;
				fName.Text = value.TypeName ?? string.Empty;
				// The flag's indices are clamped into the spinners' range of 0 to LastIcon, since
				// a Value outside Minimum and Maximum throws; for example, an index of 250 shows
				// as 198.
				fIcon.Value = Math.Max(fIcon.Minimum, Math.Min(fIcon.Maximum, value.IconIndex));
				fCheckedIcon.Value = Math.Max(fCheckedIcon.Minimum, Math.Min(fCheckedIcon.Maximum, value.CheckedIconIndex));
				fForeColor = value.ForeColor;
				fBackColor = value.BackColor;
				UpdatePreview();
			}
		}

		public ColorCollection Colors
		{
			get { return fColors; }
			set { fColors = value; }
		}

		/// <summary>
		/// Returns null, and so a blank preview, for NoIcon and for any index that FlagImages
		/// rejects with IndexOutOfRangeException.
		/// </summary>
		private static Image Icon(decimal index)
		{
			try
			{
				return (int)index == NoIcon ? null : FlagImages.GetImage((int)index);
			}
			catch (IndexOutOfRangeException)
			{
				return null;
			}
		}

		private void UpdatePreview()
		{
			fIconPreview.Image = Icon(fIcon.Value);
			fCheckedIconPreview.Image = Icon(fCheckedIcon.Value);
			fForeColorButton.BackColor = fForeColor.IsEmpty ? SystemColors.Control : fForeColor;
			fBackColorButton.BackColor = fBackColor.IsEmpty ? SystemColors.Control : fBackColor;
		}

		/// <summary>
		/// Opens the colour chooser just below the button, seeded with the shared Colors when set
		/// and allowing no colour. The old colour comes back unless the chooser closes with OK.
		/// </summary>
		private Color PickColor(Control button, Color color)
		{
			using (ChooseColor dialog = new ChooseColor())
			{
				if (fColors != null) dialog.Colors = fColors;
				dialog.AllowNone = true;
				dialog.Color = color;
				return dialog.ShowPopup(button.PointToScreen(new Point(0, button.Height))) == DialogResult.OK ? dialog.Color : color;
			}
		}

		private void ForeColor_Click(object sender, EventArgs e)
		{
			fForeColor = PickColor(fForeColorButton, fForeColor);
			UpdatePreview();
		}

		private void BackColor_Click(object sender, EventArgs e)
		{
			fBackColor = PickColor(fBackColorButton, fBackColor);
			UpdatePreview();
		}

		/// <summary>
		/// Both preview buttons share this handler: the sender decides which spinner gets the
		/// chosen index. Setting Value fires Icon_ValueChanged, which redraws the preview.
		/// </summary>
		private void IconPreview_Click(object sender, EventArgs e)
		{
			Control preview = (Control)sender;
			NumericUpDown icon = preview == fIconPreview ? fIcon : fCheckedIcon;
			using (ChooseFlag chooser = new ChooseFlag())
			{
				if (chooser.ShowPopup(preview.PointToScreen(new Point(0, preview.Height))) == DialogResult.OK)
				{
					icon.Value = chooser.IconIndex;
				}
			}
		}

		private void Icon_ValueChanged(object sender, EventArgs e)
		{
			UpdatePreview();
		}

		/// <summary>
		/// Copies the working values into the flag only when the dialog closes with OK and a flag
		/// was set; any other close leaves the flag as it was.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);
			if (DialogResult == DialogResult.OK && fFlag != null)
			{
				fFlag.TypeName = fName.Text;
				fFlag.IconIndex = (int)fIcon.Value;
				fFlag.CheckedIconIndex = (int)fCheckedIcon.Value;
				fFlag.ForeColor = fForeColor;
				fFlag.BackColor = fBackColor;
			}
		}

		/// <summary>
		/// Puts a label at the left margin, 3 pixels below row y so its text lines up with the
		/// field on that row, and adds it to the form at once.
		/// </summary>
		private Label AddLabel(string text, int y)
		{
			Label label = new Label();
			label.Text = text;
			label.AutoSize = true;
			label.Location = new Point(12, y + 3);
			this.Controls.Add(label);
			return label;
		}

		/// <summary>
		/// Labels are added to Controls before the fields through AddLabel. Both spinners keep a
		/// Minimum of 0, take LastIcon as Maximum and share Icon_ValueChanged.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			AddLabel("&Name:", 12);
			this.fName = new TextBox();
			this.fName.Location = new Point(120, 12);
			this.fName.Size = new Size(200, 20);
			AddLabel("&Icon:", 44);
			this.fIcon = new NumericUpDown();
			this.fIcon.Location = new Point(120, 44);
			this.fIcon.Size = new Size(60, 20);
			this.fIcon.Maximum = LastIcon;
			this.fIcon.ValueChanged += new EventHandler(Icon_ValueChanged);
			this.fIconPreview = new Button();
			this.fIconPreview.Location = new Point(190, 38);
			this.fIconPreview.Size = new Size(32, 32);
			this.fIconPreview.Click += new EventHandler(IconPreview_Click);
			AddLabel("C&hecked icon:", 84);
			this.fCheckedIcon = new NumericUpDown();
			this.fCheckedIcon.Location = new Point(120, 84);
			this.fCheckedIcon.Size = new Size(60, 20);
			this.fCheckedIcon.Maximum = LastIcon;
			this.fCheckedIcon.ValueChanged += new EventHandler(Icon_ValueChanged);
			this.fCheckedIconPreview = new Button();
			this.fCheckedIconPreview.Location = new Point(190, 78);
			this.fCheckedIconPreview.Size = new Size(32, 32);
			this.fCheckedIconPreview.Click += new EventHandler(IconPreview_Click);
			AddLabel("&Text colour:", 124);
			this.fForeColorButton = new Button();
			this.fForeColorButton.Location = new Point(120, 120);
			this.fForeColorButton.Size = new Size(60, 23);
			this.fForeColorButton.Click += new EventHandler(ForeColor_Click);
			AddLabel("&Highlight:", 156);
			this.fBackColorButton = new Button();
			this.fBackColorButton.Location = new Point(120, 152);
			this.fBackColorButton.Size = new Size(60, 23);
			this.fBackColorButton.Click += new EventHandler(BackColor_Click);
			this.fOK = new Button();
			this.fOK.Text = "OK";
			this.fOK.DialogResult = DialogResult.OK;
			this.fOK.Location = new Point(164, 192);
			this.fCancel = new Button();
			this.fCancel.Text = "Cancel";
			this.fCancel.DialogResult = DialogResult.Cancel;
			this.fCancel.Location = new Point(245, 192);
			this.Controls.AddRange(new Control[] { fName, fIcon, fIconPreview, fCheckedIcon, fCheckedIconPreview, fForeColorButton, fBackColorButton, fOK, fCancel });
			this.AcceptButton = this.fOK;
			this.CancelButton = this.fCancel;
			this.ClientSize = new Size(334, 227);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "ModifyFlag";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
