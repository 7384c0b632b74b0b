namespace Garviria.OnCourse.Calendar
{
    partial class TaskDetail
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TaskDetail));
            this.label1 = new System.Windows.Forms.Label();
            this.fSubject = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.fPriority = new System.Windows.Forms.ComboBox();
            this.fCompleted = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.fStartDate = new Janus.Windows.CalendarCombo.CalendarCombo();
            this.label4 = new System.Windows.Forms.Label();
            this.fDueDate = new Janus.Windows.CalendarCombo.CalendarCombo();
            this.fDescription = new Garviria.Win32.WebBrowser();
            this.fToolStrip = new System.Windows.Forms.ToolStrip();
            this.fSaveAndClose = new System.Windows.Forms.ToolStripButton();
            this.fClose = new System.Windows.Forms.ToolStripButton();
            this.fDelete = new System.Windows.Forms.ToolStripButton();
            this.fBorder = new System.Windows.Forms.Panel();
            this.fCategory = new System.Windows.Forms.ComboBox();
            this.fCategoryLabel = new System.Windows.Forms.Label();
            this.fTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.fToolStrip.SuspendLayout();
            this.fBorder.SuspendLayout();
            this.fTableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            resources.ApplyResources(this.label1, "label1");
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label1.Name = "label1";
            // 
            // fSubject
            // 
            resources.ApplyResources(this.fSubject, "fSubject");
            this.fSubject.AccessibleRole = System.Windows.Forms.AccessibleRole.Text;
            this.fTableLayoutPanel.SetColumnSpan(this.fSubject, 3);
            this.fSubject.Name = "fSubject";
            this.fSubject.TextChanged += new System.EventHandler(this.Subject_TextChanged);
            // 
            // label2
            // 
            this.label2.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            resources.ApplyResources(this.label2, "label2");
            this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label2.Name = "label2";
            // 
            // fPriority
            // 
            this.fPriority.AccessibleRole = System.Windows.Forms.AccessibleRole.DropList;
            resources.ApplyResources(this.fPriority, "fPriority");
            this.fPriority.FormattingEnabled = true;
            this.fPriority.Items.AddRange(new object[] {
            resources.GetString("fPriority.Items"),
            resources.GetString("fPriority.Items1"),
            resources.GetString("fPriority.Items2")});
            this.fPriority.Name = "fPriority";
            // 
            // fCompleted
            // 
            this.fCompleted.AccessibleRole = System.Windows.Forms.AccessibleRole.CheckButton;
            resources.ApplyResources(this.fCompleted, "fCompleted");
            this.fCompleted.Name = "fCompleted";
            this.fCompleted.UseVisualStyleBackColor = true;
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
            this.fStartDate.AccessibleRole = System.Windows.Forms.AccessibleRole.DropList;
            resources.ApplyResources(this.fStartDate, "fStartDate");
            // 
            // 
            // 
            this.fStartDate.DropDownCalendar.FirstMonth = new System.DateTime(2006, 4, 1, 0, 0, 0, 0);
            this.fStartDate.DropDownCalendar.Name = "";
            this.fStartDate.Name = "fStartDate";
            this.fStartDate.Nullable = true;
            this.fStartDate.ShowNullButton = true;
            this.fStartDate.ValueChanged += new System.EventHandler(this.StartDate_ValueChanged);
            // 
            // label4
            // 
            this.label4.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // fDueDate
            // 
            this.fDueDate.AccessibleRole = System.Windows.Forms.AccessibleRole.DropList;
            resources.ApplyResources(this.fDueDate, "fDueDate");
            // 
            // 
            // 
            this.fDueDate.DropDownCalendar.FirstMonth = new System.DateTime(2006, 4, 1, 0, 0, 0, 0);
            this.fDueDate.DropDownCalendar.Name = "";
            this.fDueDate.Name = "fDueDate";
            this.fDueDate.Nullable = true;
            this.fDueDate.ShowNullButton = true;
            this.fDueDate.ValueChanged += new System.EventHandler(this.DueDate_ValueChanged);
            // 
            // fDescription
            // 
            this.fDescription.AccessibleRole = System.Windows.Forms.AccessibleRole.Text;
            resources.ApplyResources(this.fDescription, "fDescription");
            this.fDescription.DownloadControl = ((Garviria.Win32.DownloadControl)((Garviria.Win32.DownloadControl.DLCTL_DLIMAGES | Garviria.Win32.DownloadControl.DLCTL_VIDEOS) 
            | Garviria.Win32.DownloadControl.DLCTL_BGSOUNDS));
            this.fDescription.Name = "fDescription";
            this.fDescription.UserMode = true;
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
            this.fCategory.AccessibleRole = System.Windows.Forms.AccessibleRole.DropList;
            this.fTableLayoutPanel.SetColumnSpan(this.fCategory, 3);
            resources.ApplyResources(this.fCategory, "fCategory");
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
            resources.ApplyResources(this.fTableLayoutPanel, "fTableLayoutPanel");
            this.fTableLayoutPanel.Controls.Add(this.label1, 0, 0);
            this.fTableLayoutPanel.Controls.Add(this.fBorder, 0, 4);
            this.fTableLayoutPanel.Controls.Add(this.fCategory, 1, 3);
            this.fTableLayoutPanel.Controls.Add(this.fCategoryLabel, 0, 3);
            this.fTableLayoutPanel.Controls.Add(this.fSubject, 1, 0);
            this.fTableLayoutPanel.Controls.Add(this.label2, 0, 1);
            this.fTableLayoutPanel.Controls.Add(this.fDueDate, 3, 2);
            this.fTableLayoutPanel.Controls.Add(this.fPriority, 1, 1);
            this.fTableLayoutPanel.Controls.Add(this.fStartDate, 1, 2);
            this.fTableLayoutPanel.Controls.Add(this.fCompleted, 2, 1);
            this.fTableLayoutPanel.Controls.Add(this.label3, 0, 2);
            this.fTableLayoutPanel.Controls.Add(this.label4, 2, 2);
            this.fTableLayoutPanel.Name = "fTableLayoutPanel";
            // 
            // TaskDetail
            // 
            this.Controls.Add(this.fTableLayoutPanel);
            this.Controls.Add(this.fToolStrip);
            this.MinimumSize = new System.Drawing.Size(400, 300);
            this.Name = "TaskDetail";
            resources.ApplyResources(this, "$this");
            this.Enter += new System.EventHandler(this.TaskDetail_Enter);
            this.fToolStrip.ResumeLayout(false);
            this.fToolStrip.PerformLayout();
            this.fBorder.ResumeLayout(false);
            this.fTableLayoutPanel.ResumeLayout(false);
            this.fTableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox fSubject;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox fPriority;
        private System.Windows.Forms.CheckBox fCompleted;
        private System.Windows.Forms.Label label3;
        private Janus.Windows.CalendarCombo.CalendarCombo fStartDate;
        private System.Windows.Forms.Label label4;
        private Janus.Windows.CalendarCombo.CalendarCombo fDueDate;
        private Garviria.Win32.WebBrowser fDescription;
        private System.Windows.Forms.ToolStrip fToolStrip;
        private System.Windows.Forms.ToolStripButton fSaveAndClose;
        private System.Windows.Forms.ToolStripButton fDelete;
        private System.Windows.Forms.Panel fBorder;
        private System.Windows.Forms.ComboBox fCategory;
        private System.Windows.Forms.Label fCategoryLabel;
        private System.Windows.Forms.TableLayoutPanel fTableLayoutPanel;
        private System.Windows.Forms.ToolStripButton fClose;
    }
}
