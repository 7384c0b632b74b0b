/*
 * Asks for a hyperlink: the text to show and the address it opens. The caller sets the title
 * (insert or edit), DisplayText and Url, shows the dialog and reads both back after OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garviria.OnCourse.Dialogs
{
	public class EditHyperlink : Form
	{
		private Label fDisplayTextLabel;
		private TextBox fDisplayText;
		private Label fUrlLabel;
		private TextBox fUrl;
		private Button fOK;
		private Button fCancel;

		public EditHyperlink()
		{
			InitializeComponent();
		}

		public string DisplayText
		{
			get { return fDisplayText.Text; }
			// A null value shows as an empty box.
			set { fDisplayText.Text = value ?? string.Empty; }
		}

		public string Url
		{
			get { return fUrl.Text; }
			set { fUrl.Text = value ?? string.Empty; }
		}

		/// <summary>
		/// OK and Cancel set DialogResult themselves and are the accept and cancel buttons, so
		/// Enter and Escape close the dialog with no handlers. Each label comes just before its box
		/// in Controls, so its ampersand shortcut moves focus to that box.
		/// </summary>
		private void InitializeComponent()
		{
			this.fDisplayTextLabel = new Label();
			this.fDisplayText = new TextBox();
			this.fUrlLabel = new Label();
			this.fUrl = new TextBox();
			this.fOK = new Button();
			this.fCancel = new Button();
			this.SuspendLayout();
			this.fDisplayTextLabel.Text = "&Text to display:";
			this.fDisplayTextLabel.Location = new Point(12, 15);
			this.fDisplayTextLabel.AutoSize = true;
			this.fDisplayText.Location = new Point(110, 12);
			this.fDisplayText.Size = new Size(260, 20);
			this.fDisplayText.Name = "fDisplayText";
			this.fUrlLabel.Text = "&Address:";
			this.fUrlLabel.Location = new Point(12, 45);
			this.fUrlLabel.AutoSize = true;
			this.fUrl.Location = new Point(110, 42);
			this.fUrl.Size = new Size(260, 20);
			this.fUrl.Name = "fUrl";
			this.fOK.Text = "OK";
			this.fOK.DialogResult = DialogResult.OK;
			this.fOK.Location = new Point(214, 76);
			this.fOK.Name = "fOK";
			this.fCancel.Text = "Cancel";
			this.fCancel.DialogResult = DialogResult.Cancel;
			this.fCancel.Location = new Point(295, 76);
			this.fCancel.Name = "fCancel";
			this.AcceptButton = this.fOK;
			this.CancelButton = this.fCancel;
			this.ClientSize = new Size(384, 111);
			this.Controls.AddRange(new Control[] { this.fDisplayTextLabel, this.fDisplayText, this.fUrlLabel, this.fUrl, this.fOK, this.fCancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "EditHyperlink";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
