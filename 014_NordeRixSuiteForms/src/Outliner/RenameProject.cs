/*
 * Asks for a project's new name. The caller sets CurrentName before showing the dialog and reads
 * NewName after OK. OK stays disabled while the name is empty or unchanged.
 */
using System;
using System.Windows.Forms;

namespace NordeRixSuiteForms.Outliner
{
	/// <summary>
	/// A rename dialog whose OK button follows the text box. TextChanged re-checks the trimmed text
	/// against CurrentName on every edit.
	/// </summary>
	public class RenameProject : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox fName;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private string fCurrentName = "";
		private System.ComponentModel.Container components = null;

		public RenameProject()
		{
			InitializeComponent();
			// Passing nulls runs the check once before any text exists, so OK starts disabled.
			Name_TextChanged(null, null);
		}

		public string CurrentName
		{
			get { return fCurrentName; }
			set
			{
				// The field is set before the text so that the TextChanged raised by the next line
				// compares against the new name.
				fCurrentName = value;
				fName.Text = value;
				fName.SelectAll();
			}
		}

		public string NewName
		{
			get { return fName.Text.Trim(); }
		}

		private void Name_TextChanged(object sender, EventArgs e)
		{
			// The comparison is case-sensitive and uses the trimmed text, so padding the name with
			// spaces keeps OK disabled.
			btnOK.Enabled = NewName.Length > 0 && NewName != fCurrentName;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.fName = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Project name:";
			// 
			// fName
			// 
			this.fName.Location = new System.Drawing.Point(88, 9);
			this.fName.Name = "fName";
			this.fName.Size = new System.Drawing.Size(240, 20);
			this.fName.TabIndex = 1;
			this.fName.TextChanged += new System.EventHandler(this.Name_TextChanged);
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(172, 40);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(253, 40);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			// 
			// RenameProject
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(338, 72);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.fName);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RenameProject";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Rename Project";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
