using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Garviria.OnCourse.Dialogs
{
    public partial class ProgressWorker : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ProgressBar fProgress;
        private System.Windows.Forms.Button fCancel;
        private System.Windows.Forms.Label fStatus;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Windows Form Designer generated code

        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressWorker));
			this.fProgress = new System.Windows.Forms.ProgressBar();
			this.fCancel = new System.Windows.Forms.Button();
			this.fStatus = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// fProgress
			// 
			resources.ApplyResources(this.fProgress, "fProgress");
			this.fProgress.AccessibleRole = System.Windows.Forms.AccessibleRole.ProgressBar;
			this.fProgress.Name = "fProgress";
			// 
			// fCancel
			// 
			resources.ApplyResources(this.fCancel, "fCancel");
			this.fCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.fCancel.Name = "fCancel";
			this.fCancel.UseVisualStyleBackColor = true;
			this.fCancel.Click += new System.EventHandler(this.Cancel_Click);
			// 
			// fStatus
			// 
			this.fStatus.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
			resources.ApplyResources(this.fStatus, "fStatus");
			this.fStatus.Name = "fStatus";
			// 
			// ProgressWorker
			// 
			resources.ApplyResources(this, "$this");
			this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ControlBox = false;
			this.Controls.Add(this.fStatus);
			this.Controls.Add(this.fCancel);
			this.Controls.Add(this.fProgress);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProgressWorker";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();

        }

		#endregion
	}
}
