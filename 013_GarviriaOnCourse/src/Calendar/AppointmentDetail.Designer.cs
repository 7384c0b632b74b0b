namespace Garviria.OnCourse.Calendar
{
    partial class AppointmentDetail
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AppointmentDetail));
            this.fToolStrip = new System.Windows.Forms.ToolStrip();
            this.fSaveAndClose = new System.Windows.Forms.ToolStripButton();
            this.fClose = new System.Windows.Forms.ToolStripButton();
            this.fDelete = new System.Windows.Forms.ToolStripButton();
            this.fSubject = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.fStartDate = new Janus.Windows.CalendarCombo.CalendarCombo();
            this.fEndDate = new Janus.Windows.CalendarCombo.CalendarCombo();
            this.fStartTime = new Janus.Windows.CalendarCombo.CalendarCombo();
            this.fEndTime = new Janus.Windows.CalendarCombo.CalendarCombo();
            this.fAllDay = new System.Windows.Forms.CheckBox();
            this.fDescription = new Garviria.Win32.WebBrowser();
            this.fLocation = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.fBorder = new System.Windows.Forms.Panel();
            this.fCategory = new System.Windows.Forms.ComboBox();
            this.fCategoryLabel = new System.Windows.Forms.Label();
            this.fTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.fToolStrip.SuspendLayout();
            this.fBorder.SuspendLayout();
            this.fTableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // fToolStrip
            // 
            resources.ApplyResources(this.fToolStrip, "fToolStrip");
            this.fToolStrip.AccessibleRole = System.Windows.Forms.AccessibleRole.ToolBar;
            this.fToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.fToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fSaveAndClose,
            this.fClose,
            this.fDelete});
            this.fToolStrip.Name = "fToolStrip";
            // 
            // fSaveAndClose
            // 
            resources.ApplyResources(this.fSaveAndClose, "fSaveAndClose");
            this.fSaveAndClose.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.fSaveAndClose.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.fSaveAndClose.Image = global::Garviria.OnCourse.Properties.Resources.disk_blue;
            this.fSaveAndClose.Name = "fSaveAndClose";
            this.fSaveAndClose.Click += new System.EventHandler(this.Save_Click);
            // 
            // fClose
            // 
            resources.ApplyResources(this.fClose, "fClose");
            this.fClose.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.fClose.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.fClose.Name = "fClose";
            this.fClose.Click += new System.EventHandler(this.Close_Click);
            // 
            // fDelete
            // 
            resources.ApplyResources(this.fDelete, "fDelete");
            this.fDelete.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.fDelete.Image = global::Garviria.OnCourse.Properties.Resources.delete2;
            this.fDelete.Name = "fDelete";
            this.fDelete.Click += new System.EventHandler(this.Delete_Click);
            // 
            // fSubject
            // 
            resources.ApplyResources(this.fSubject, "fSubject");
            this.fSubject.AccessibleRole = System.Windows.Forms.AccessibleRole.Text;
            this.fTableLayoutPanel.SetColumnSpan(this.fSubject, 3);
            this.fSubject.Name = "fSubject";
            this.fSubject.TextChanged += new System.EventHandler(this.Subject_TextChanged);
            // 
            // label1
            // 
            this.label1.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            resources.ApplyResources(this.label1, "label1");
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label1.Name = "label1";
            // 
            // label2
            // 
            this.label2.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            resources.ApplyResources(this.label2, "label2");
            this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label2.Name = "label2";
            // 
            // label3
            // 
            this.label3.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            resources.ApplyResources(this.label3, "label3");
            this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label3.Name = "label3";
            // 
            // fStartDate
            // 
            resources.ApplyResources(this.fStartDate, "fStartDate");
            this.fStartDate.AccessibleRole = System.Windows.Forms.AccessibleRole.ButtonDropDown;
            this.fStartDate.DropDownCalendar.FirstMonth = new System.DateTime(2006, 4, 1, 0, 0, 0, 0);
            this.fStartDate.DropDownCalendar.Name = "";
            this.fStartDate.Name = "fStartDate";
            this.fStartDate.ValueChanged += new System.EventHandler(this.StartDate_ValueChanged);
            // 
            // fEndDate
            // 
            resources.ApplyResources(this.fEndDate, "fEndDate");
            this.fEndDate.AccessibleRole = System.Windows.Forms.AccessibleRole.ButtonDropDown;
            this.fEndDate.DropDownCalendar.FirstMonth = new System.DateTime(2006, 4, 1, 0, 0, 0, 0);
            this.fEndDate.DropDownCalendar.Name = "";
            this.fEndDate.Name = "fEndDate";
            this.fEndDate.ValueChanged += new System.EventHandler(this.EndDate_ValueChanged);
            // 
            // fStartTime
            // 
            resources.ApplyResources(this.fStartTime, "fStartTime");
            this.fStartTime.AccessibleRole = System.Windows.Forms.AccessibleRole.SpinButton;
            this.fStartTime.DropDownCalendar.FirstMonth = new System.DateTime(2006, 4, 1, 0, 0, 0, 0);
            this.fStartTime.DropDownCalendar.Name = "";
            this.fStartTime.Name = "fStartTime";
            this.fStartTime.ShowDropDown = false;
            this.fStartTime.ShowUpDown = true;
            this.fStartTime.ValueChanged += new System.EventHandler(this.StartTime_ValueChanged);
            // 
            // fEndTime
            // 
            resources.ApplyResources(this.fEndTime, "fEndTime");
            this.fEndTime.AccessibleRole = System.Windows.Forms.AccessibleRole.SpinButton;
            this.fEndTime.DropDownCalendar.FirstMonth = new System.DateTime(2006, 4, 1, 0, 0, 0, 0);
            this.fEndTime.DropDownCalendar.Name = "";
            this.fEndTime.Name = "fEndTime";
            this.fEndTime.ShowDropDown = false;
            this.fEndTime.ShowUpDown = true;
            this.fEndTime.ValueChanged += new System.EventHandler(this.EndTime_ValueChanged);
            // 
            // fAllDay
            // 
            resources.ApplyResources(this.fAllDay, "fAllDay");
            this.fAllDay.AccessibleRole = System.Windows.Forms.AccessibleRole.CheckButton;
            this.fAllDay.Name = "fAllDay";
            this.fAllDay.UseVisualStyleBackColor = true;
            this.fAllDay.CheckedChanged += new System.EventHandler(this.AllDay_CheckedChanged);
            // 
            // fDescription
            // 
            resources.ApplyResources(this.fDescription, "fDescription");
            this.fDescription.AccessibleRole = System.Windows.Forms.AccessibleRole.Text;
            this.fDescription.DownloadControl = Garviria.Win32.DownloadControl.DLCTL_DLIMAGES | Garviria.Win32.DownloadControl.DLCTL_VIDEOS | Garviria.Win32.DownloadControl.DLCTL_BGSOUNDS;
            this.fDescription.Name = "fDescription";
            this.fDescription.UserMode = true;
            // 
            // fLocation
            // 
            resources.ApplyResources(this.fLocation, "fLocation");
            this.fLocation.AccessibleRole = System.Windows.Forms.AccessibleRole.Text;
            this.fTableLayoutPanel.SetColumnSpan(this.fLocation, 3);
            this.fLocation.Name = "fLocation";
            // 
            // label4
            // 
            this.label4.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            resources.ApplyResources(this.label4, "label4");
            this.label4.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label4.Name = "label4";
            // 
            // fBorder
            // 
            this.fBorder.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.fTableLayoutPanel.SetColumnSpan(this.fBorder, 4);
            this.fBorder.Controls.Add(this.fDescription);
            resources.ApplyResources(this.fBorder, "fBorder");
            this.fBorder.Name = "fBorder";
            // 
            // fCategory
            // 
            resources.ApplyResources(this.fCategory, "fCategory");
            this.fCategory.AccessibleRole = System.Windows.Forms.AccessibleRole.DropList;
            this.fTableLayoutPanel.SetColumnSpan(this.fCategory, 3);
            this.fCategory.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.fCategory.FormattingEnabled = true;
            this.fCategory.Name = "fCategory";
            // 
            // fCategoryLabel
            // 
            this.fCategoryLabel.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            resources.ApplyResources(this.fCategoryLabel, "fCategoryLabel");
            this.fCategoryLabel.Name = "fCategoryLabel";
            // 
            // fTableLayoutPanel
            // 
            this.fTableLayoutPanel.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            resources.ApplyResources(this.fTableLayoutPanel, "fTableLayoutPanel");
            this.fTableLayoutPanel.Controls.Add(this.label1, 0, 0);
            this.fTableLayoutPanel.Controls.Add(this.fBorder, 0, 5);
            this.fTableLayoutPanel.Controls.Add(this.fCategory, 1, 4);
            this.fTableLayoutPanel.Controls.Add(this.fCategoryLabel, 0, 4);
            this.fTableLayoutPanel.Controls.Add(this.fSubject, 1, 0);
            this.fTableLayoutPanel.Controls.Add(this.label4, 0, 1);
            this.fTableLayoutPanel.Controls.Add(this.fLocation, 1, 1);
            this.fTableLayoutPanel.Controls.Add(this.fEndTime, 2, 3);
            this.fTableLayoutPanel.Controls.Add(this.fAllDay, 3, 2);
            this.fTableLayoutPanel.Controls.Add(this.fEndDate, 1, 3);
            this.fTableLayoutPanel.Controls.Add(this.label2, 0, 2);
            this.fTableLayoutPanel.Controls.Add(this.label3, 0, 3);
            this.fTableLayoutPanel.Controls.Add(this.fStartDate, 1, 2);
            this.fTableLayoutPanel.Controls.Add(this.fStartTime, 2, 2);
            this.fTableLayoutPanel.Name = "fTableLayoutPanel";
            // 
            // AppointmentDetail
            // 
            this.Controls.Add(this.fTableLayoutPanel);
            this.Controls.Add(this.fToolStrip);
            this.MinimumSize = new System.Drawing.Size(400, 300);
            this.Name = "AppointmentDetail";
            resources.ApplyResources(this, "$this");
            this.Enter += new System.EventHandler(this.AppointmentDetail_Enter);
            this.fToolStrip.ResumeLayout(false);
            this.fToolStrip.PerformLayout();
            this.fBorder.ResumeLayout(false);
            this.fTableLayoutPanel.ResumeLayout(false);
            this.fTableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ToolStrip fToolStrip;
        private System.Windows.Forms.ToolStripButton fSaveAndClose;
        private System.Windows.Forms.ToolStripButton fDelete;
        private System.Windows.Forms.TextBox fSubject;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private Janus.Windows.CalendarCombo.CalendarCombo fStartDate;
        private Janus.Windows.CalendarCombo.CalendarCombo fEndDate;
        private Janus.Windows.CalendarCombo.CalendarCombo fStartTime;
        private Janus.Windows.CalendarCombo.CalendarCombo fEndTime;
        private System.Windows.Forms.CheckBox fAllDay;
        private Garviria.Win32.WebBrowser fDescription;
        private System.Windows.Forms.TextBox fLocation;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Panel fBorder;
        private System.Windows.Forms.ComboBox fCategory;
        private System.Windows.Forms.Label fCategoryLabel;
        private System.Windows.Forms.TableLayoutPanel fTableLayoutPanel;
        private System.Windows.Forms.ToolStripButton fClose;
    }
}
