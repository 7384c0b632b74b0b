using System.Drawing;
using System.Windows.Forms;
using NordeRixSuiteAddIn.HelperClasses;
using WeeklyPlanning.WeeklyPlanningControls;
namespace WeeklyPlanning.WeeklyPlanningPages
{
    partial class WeeklyPlanningMasterTasksPage
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WeeklyPlanningMasterTasksPage));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.usrMasterTasks1 = new usrMasterTasks();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.calendar1 = new Janus.Windows.Schedule.Calendar();
            this.usrCalendar1 = new usrCalendar();
            this.usrDailyTasks1 = new usrDailyTasks();
            this.splitContainer3 = new System.Windows.Forms.SplitContainer();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbCut = new System.Windows.Forms.ToolStripButton();
            this.tsbCopy = new System.Windows.Forms.ToolStripButton();
            this.tsbPaste = new System.Windows.Forms.ToolStripButton();
            this.tsbpicRight = new System.Windows.Forms.ToolStripButton();
            this.tsbpicDrop = new System.Windows.Forms.ToolStripButton();
            this.tsbLabel = new System.Windows.Forms.ToolStripLabel();
            this.tsbpicLeft = new System.Windows.Forms.ToolStripButton();
            this.calendarCombo1 = new Janus.Windows.CalendarCombo.CalendarCombo();
            this.timer1 = new System.Windows.Forms.Timer();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.calendar1)).BeginInit();
            this.splitContainer3.Panel1.SuspendLayout();
            this.splitContainer3.Panel2.SuspendLayout();
            this.splitContainer3.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Enabled = false;
            this.timer1.Tick += new System.EventHandler(timer1_Tick);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.usrMasterTasks1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Size = new System.Drawing.Size(629, 437);
            this.splitContainer1.SplitterDistance = 208;
            this.splitContainer1.TabIndex = 0;
            // 
            // usrMasterTasks1
            // 
            this.usrMasterTasks1.BackColor = System.Drawing.Color.White;
            this.usrMasterTasks1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.usrMasterTasks1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.usrMasterTasks1.Location = new System.Drawing.Point(0, 0);
            this.usrMasterTasks1.MasterTskDragItem = "";
            this.usrMasterTasks1.Name = "usrMasterTasks1";
            this.usrMasterTasks1.Size = new System.Drawing.Size(208, 437);
            this.usrMasterTasks1.TabIndex = 0;
            this.usrMasterTasks1.Enter += new System.EventHandler(this.usrMasterTasks1_Enter);
            this.usrMasterTasks1.MasterEnableToolbarEvent += new usrMasterTasks.MasterEnableToolbar(this.usrMasterTasks1_MasterEnableToolbarEvent);
            this.usrMasterTasks1.Load += new System.EventHandler(this.usrMasterTasks1_Load);
            this.usrMasterTasks1.MasterEnableToolbarEventPaste += new usrMasterTasks.MasterEnableToolbar(this.usrMasterTasks1_MasterEnableToolbarEventPaste);
            this.usrMasterTasks1.MasterDragItemEvent += new WeeklyPlanningControls.usrMasterTasks.MasterDragItem(this.usrMasterTasks1_MasterDragItemEvent);
            this.usrMasterTasks1.MasterTaskDropFiredEvent += new WeeklyPlanningControls.usrMasterTasks.MasterTaskDropFired(this.usrMasterTasks1_MasterTaskDropFiredEvent);
            this.usrMasterTasks1.RefreshDailyTaskEvent += new WeeklyPlanningControls.usrMasterTasks.RefreshDailyTask(this.usrMasterTasks1_RefreshDailyTaskEvent);
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.calendar1);
            this.splitContainer2.Panel1.Controls.Add(this.usrCalendar1);
            this.splitContainer2.Panel1.Controls.Add(this.calendarCombo1);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.usrDailyTasks1);
            this.splitContainer2.Size = new System.Drawing.Size(417, 437);
            this.splitContainer2.SplitterDistance = 172;
            this.splitContainer2.TabIndex = 0;
            // 
            // calendar1
            // 
            this.calendar1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.calendar1.CurrentDate = new System.DateTime(2007, 6, 6, 0, 0, 0, 0);
            this.calendar1.FirstMonth = new System.DateTime(2007, 6, 1, 0, 0, 0, 0);
            this.calendar1.Location = new System.Drawing.Point(47, 4);
            this.calendar1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.calendar1.Name = "calendar1";
            this.calendar1.Size = new System.Drawing.Size(148, 136);
            this.calendar1.TabIndex = 0;
            this.calendar1.Visible = false;
            // 
            // usrCalendar1
            // 
            this.usrCalendar1.AutoScroll = true;
            this.usrCalendar1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.usrCalendar1.DragFrom = "";
            this.usrCalendar1.DragItem = "";
            this.usrCalendar1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.usrCalendar1.Location = new System.Drawing.Point(0, 0);
            this.usrCalendar1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.usrCalendar1.Name = "usrCalendar1";
            this.usrCalendar1.Size = new System.Drawing.Size(417, 172);
            this.usrCalendar1.TabIndex = 0;
            this.usrCalendar1.tsbLabelValue = "Week of Jul 29 - Aug 4";
            this.usrCalendar1.CalenderDragItemEvent += new  WeeklyPlanningControls.usrCalendar.CalenderDragItem(this.usrCalendar1_CalenderDragItemEvent);
            this.usrCalendar1.LostFocusEvent += new WeeklyPlanningControls.usrCalendar.DataDroped(this.usrCalendar1_LostFocusEvent);
            this.usrCalendar1.DateHoursChangeEvent += new  WeeklyPlanningControls.usrCalendar.DateHoursChange(this.usrCalendar1_DateHoursChangeEvent);
            // 
            // usrDailyTasks1
            // 
            this.usrDailyTasks1.ControlCurrentDate = new System.DateTime(2007, 8, 10, 0, 0, 0, 0);
            this.usrDailyTasks1.DailyTskDragItem = "";
            this.usrDailyTasks1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.usrDailyTasks1.DragFrom = "";
            this.usrDailyTasks1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.usrDailyTasks1.FullWeek = false;
            this.usrDailyTasks1.Location = new System.Drawing.Point(0, 0);
            this.usrDailyTasks1.Name = "usrDailyTasks1";
            this.usrDailyTasks1.Size = new System.Drawing.Size(417, 261);
            this.usrDailyTasks1.TabIndex = 0;
            this.usrDailyTasks1.MasterEnableToolbarEventPaste_Daily += new  WeeklyPlanningControls.usrDailyTasks.MasterEnableToolbar(this.usrDailyTasks1_MasterEnableToolbarEventPaste_Daily);
            this.usrDailyTasks1.DragItemEvent += new WeeklyPlanningControls.usrDailyTasks.DragItem(this.usrDailyTasks1_DragItemEvent);
            this.usrDailyTasks1.Enter += new System.EventHandler(this.usrDailyTasks1_Enter);
            this.usrDailyTasks1.MasterEnableToolbarEvent_Daily += new WeeklyPlanningControls.usrDailyTasks.MasterEnableToolbar(this.usrDailyTasks1_MasterEnableToolbarEvent_Daily);
            this.usrDailyTasks1.DailyTaskDropFiredEvent += new WeeklyPlanningControls.usrDailyTasks.DailyTaskDropFired(this.usrDailyTasks1_DailyTaskDropFiredEvent);
            // 
            // splitContainer3
            // 
            this.splitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer3.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer3.Location = new System.Drawing.Point(0, 0);
            this.splitContainer3.Name = "splitContainer3";
            this.splitContainer3.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer3.Panel1
            // 
            this.splitContainer3.Panel1.Controls.Add(this.toolStrip1);
            // 
            // splitContainer3.Panel2
            // 
            this.splitContainer3.Panel2.Controls.Add(this.splitContainer1);
            this.splitContainer3.Size = new System.Drawing.Size(629, 466);
            this.splitContainer3.SplitterDistance = 25;
            this.splitContainer3.TabIndex = 1;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbDelete,
            this.toolStripSeparator2,
            this.tsbCut,
            this.tsbCopy,
            this.tsbPaste,
            this.tsbpicRight,
            this.tsbpicDrop,
            this.tsbLabel,
            this.tsbpicLeft});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(629, 25);
            this.toolStrip1.TabIndex = 3;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tsbDelete
            // 
            this.tsbDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbDelete.Image = ((System.Drawing.Image)(resources.GetObject("tsbDelete.Image")));
            this.tsbDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbDelete.Name = "tsbDelete";
            this.tsbDelete.Size = new System.Drawing.Size(23, 22);
            this.tsbDelete.Text = "Delete Item";
            this.tsbDelete.Click += new System.EventHandler(this.tsbDelete_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbCut
            // 
            this.tsbCut.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbCut.Image = ((System.Drawing.Image)(resources.GetObject("tsbCut.Image")));
            this.tsbCut.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbCut.Name = "tsbCut";
            this.tsbCut.Size = new System.Drawing.Size(23, 22);
            this.tsbCut.Text = "Cut";
            this.tsbCut.Click += new System.EventHandler(this.tsbCut_Click);
            // 
            // tsbCopy
            // 
            this.tsbCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbCopy.Image = ((System.Drawing.Image)(resources.GetObject("tsbCopy.Image")));
            this.tsbCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbCopy.Name = "tsbCopy";
            this.tsbCopy.Size = new System.Drawing.Size(23, 22);
            this.tsbCopy.Text = "Copy";
            this.tsbCopy.Click += new System.EventHandler(this.tsbCopy_Click);
            // 
            // tsbPaste
            // 
            this.tsbPaste.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbPaste.Image = ((System.Drawing.Image)(resources.GetObject("tsbPaste.Image")));
            this.tsbPaste.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbPaste.Name = "tsbPaste";
            this.tsbPaste.Size = new System.Drawing.Size(23, 22);
            this.tsbPaste.Text = "Paste";
            this.tsbPaste.Click += new System.EventHandler(this.tsbPaste_Click);
            // 
            // tsbpicRight
            // 
            this.tsbpicRight.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsbpicRight.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbpicRight.Image = ((System.Drawing.Image)(resources.GetObject("tsbpicRight.Image")));
            this.tsbpicRight.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbpicRight.Name = "tsbpicRight";
            this.tsbpicRight.Size = new System.Drawing.Size(23, 22);
            this.tsbpicRight.Text = "";
            this.tsbpicRight.Click += new System.EventHandler(this.tsbpicRight_Click);
            // 
            // tsbpicDrop
            // 
            this.tsbpicDrop.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsbpicDrop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbpicDrop.Image = ((System.Drawing.Image)(resources.GetObject("tsbpicDrop.Image")));
            this.tsbpicDrop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbpicDrop.Name = "tsbpicDrop";
            this.tsbpicDrop.Size = new System.Drawing.Size(23, 22);
            this.tsbpicDrop.Text = "";
            this.tsbpicDrop.Click += new System.EventHandler(this.tsbpicDrop_Click);
            // 
            // tsbLabel
            // 
            this.tsbLabel.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsbLabel.AutoSize = false;
            this.tsbLabel.Name = "tsbLabel";
            this.tsbLabel.Size = new System.Drawing.Size(140, 20);
            this.tsbLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tsbpicLeft
            // 
            this.tsbpicLeft.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsbpicLeft.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbpicLeft.Image = ((System.Drawing.Image)(resources.GetObject("tsbpicLeft.Image")));
            this.tsbpicLeft.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbpicLeft.Name = "tsbpicLeft";
            this.tsbpicLeft.Size = new System.Drawing.Size(23, 22);
            this.tsbpicLeft.Text = "";
            this.tsbpicLeft.Click += new System.EventHandler(this.tsbpicLeft_Click);
            // 
            // calendarCombo1
            // 
            this.calendarCombo1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.calendarCombo1.DropDownCalendar.FirstMonth = System.DateTime.Now.Date;
            this.calendarCombo1.DropDownCalendar.Name = "";
            this.calendarCombo1.Name = "calendarCombo1";
            this.calendarCombo1.ShowNullButton = true;
            this.calendarCombo1.Size = new System.Drawing.Size(19, 20);
            this.calendarCombo1.TabIndex = 8;
            this.calendarCombo1.Visible = false;
            this.calendarCombo1.CloseUp += new System.EventHandler(calendarCombo1_CloseUp);
            // 
            // WeeklyPlanningMasterTasksPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer3);
            this.Name = "WeeklyPlanningMasterTasksPage";
            this.Size = new System.Drawing.Size(629, 466);
            this.Load += new System.EventHandler(this.WeeklyPlanningMasterTasksPage_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.calendar1)).EndInit();
            this.splitContainer3.Panel1.ResumeLayout(false);
            this.splitContainer3.Panel1.PerformLayout();
            this.splitContainer3.Panel2.ResumeLayout(false);
            this.splitContainer3.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private SplitContainer splitContainer1;
        private SplitContainer splitContainer2;
        private SplitContainer splitContainer3;
        private ToolStrip toolStrip1;
        private ToolStripButton tsbDelete;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton tsbCut;
        private ToolStripButton tsbCopy;
        private ToolStripButton tsbPaste;
        private ToolStripButton tsbpicRight;
        private ToolStripButton tsbpicDrop;
        private ToolStripLabel tsbLabel;
        private ToolStripButton tsbpicLeft;
        private usrCalendar usrCalendar1;
        private usrMasterTasks usrMasterTasks1;
        private usrDailyTasks usrDailyTasks1;
        private Janus.Windows.Schedule.Calendar calendar1;

        private Janus.Windows.CalendarCombo.CalendarCombo calendarCombo1;

        private Timer timer1;

    }
}
