/*
 * The designer part of the save question: the question, the "Do not ask me again" box and the OK
 * and Cancel buttons.
 */
namespace QuickPrioritize
{
	partial class frmMsgBox
	{
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.CheckBox chkDoNotAsk;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblMessage = new System.Windows.Forms.Label();
			this.chkDoNotAsk = new System.Windows.Forms.CheckBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.Location = new System.Drawing.Point(12, 12);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(300, 32);
			this.lblMessage.TabIndex = 0;
			this.lblMessage.Text = "Do you want to save the changes made in Quick Prioritize?";
			// 
			// chkDoNotAsk
			// 
			this.chkDoNotAsk.AutoSize = true;
			this.chkDoNotAsk.Location = new System.Drawing.Point(12, 52);
			this.chkDoNotAsk.Name = "chkDoNotAsk";
			this.chkDoNotAsk.Size = new System.Drawing.Size(130, 17);
			this.chkDoNotAsk.TabIndex = 1;
			this.chkDoNotAsk.Text = "Do not ask me again";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(156, 80);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(237, 80);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// frmMsgBox
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(324, 115);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.chkDoNotAsk);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmMsgBox";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Quick Prioritize";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
