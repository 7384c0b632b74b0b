/*
 * Shows a dialog in which the user picks a date from a drop-down calendar combo; the choice is
 * exposed through Date, which the caller reads after OK. After the designer layout and
 * localization run, the combo is switched to a custom display format. That format equals the
 * current culture's short date pattern.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Globalization;

namespace Garviria.OnCourse.Calendar
{
	internal class GoToDate : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private Janus.Windows.CalendarCombo.CalendarCombo fDate;
		private System.Windows.Forms.Button fOK;
		private System.Windows.Forms.Button fCancel;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public GoToDate()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			I18N.LocalizeControl(this);
			// Switching to the custom format lets CustomFormat take the culture's short date
			// pattern, so the field shows dates the way the user's regional settings do.
			fDate.DateFormat = Janus.Windows.CalendarCombo.DateFormat.Custom;
			fDate.CustomFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
		}

		public DateTime Date
		{
			get { return fDate.Value; }
			set { fDate.Value = value; }
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GoToDate));
			this.label1 = new System.Windows.Forms.Label();
			this.fDate = new Janus.Windows.CalendarCombo.CalendarCombo();
			this.fOK = new System.Windows.Forms.Button();
			this.fCancel = new System.Windows.Forms.Button();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// fDate
			// 
			resources.ApplyResources(this.fDate, "fDate");
			this.fDate.AccessibleRole = System.Windows.Forms.AccessibleRole.DropList;
			this.tableLayoutPanel1.SetColumnSpan(this.fDate, 2);
			this.fDate.DropDownCalendar.FirstMonth = new System.DateTime(2006, 4, 1, 0, 0, 0, 0);
			this.fDate.DropDownCalendar.Name = "";
			this.fDate.Name = "fDate";
			this.fDate.Nullable = true;
			// 
			// fOK
			// 
			this.fOK.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			resources.ApplyResources(this.fOK, "fOK");
			this.tableLayoutPanel1.SetColumnSpan(this.fOK, 2);
			this.fOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.fOK.Name = "fOK";
			this.fOK.UseVisualStyleBackColor = true;
			// 
			// fCancel
			// 
			this.fCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			resources.ApplyResources(this.fCancel, "fCancel");
			this.fCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.fCancel.Name = "fCancel";
			this.fCancel.UseVisualStyleBackColor = true;
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.label1, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.fCancel, 2, 1);
			this.tableLayoutPanel1.Controls.Add(this.fDate, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.fOK, 0, 1);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// GoToDate
			// 
			this.AcceptButton = this.fOK;
			resources.ApplyResources(this, "$this");
			this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.fCancel;
			this.Controls.Add(this.tableLayoutPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GoToDate";
			this.ShowInTaskbar = false;
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
