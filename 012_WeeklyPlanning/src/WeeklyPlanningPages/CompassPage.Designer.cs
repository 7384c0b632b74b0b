using System;
using System.ComponentModel;
using System.Drawing; 
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using WeeklyPlanning.WeeklyPlanningControls;
using DevExpress.Utils.Paint;

namespace WeeklyPlanning.WeeklyPlanningPages
{
    partial class CompassPage
    {
        private System.ComponentModel.IContainer components;

		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CompassPage));
            this.timer1 = new System.Windows.Forms.Timer();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.usrCompass1 = new WeeklyPlanning.WeeklyPlanningControls.usrCompass();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.calendar1 = new Janus.Windows.Schedule.Calendar();
            this.usrCalendar1 = new WeeklyPlanning.WeeklyPlanningControls.usrCalendar();
            this.usrDailyTasks1 = new WeeklyPlanning.WeeklyPlanningControls.usrDailyTasks();
            this.splitContainer3 = new System.Windows.Forms.SplitContainer();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbAddRole = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbAddStep = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbCut = new System.Windows.Forms.ToolStripButton();
            this.tsbCopy = new System.Windows.Forms.ToolStripButton();
            this.tsbPaste = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbClearBigRock = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbClearAll = new System.Windows.Forms.ToolStripButton();
            this.tsbpicRight = new System.Windows.Forms.ToolStripButton();
            this.tsbpicDrop = new System.Windows.Forms.ToolStripButton();
            this.tsbLabel = new System.Windows.Forms.ToolStripLabel();
            this.tsbpicLeft = new System.Windows.Forms.ToolStripButton();
            this.calendarCombo1 = new Janus.Windows.CalendarCombo.CalendarCombo();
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
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.usrCompass1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Size = new System.Drawing.Size(612, 486);
            this.splitContainer1.SplitterDistance = 234;
            this.splitContainer1.TabIndex = 0;
            // 
            // usrCompass1
            // 
            this.usrCompass1.BackColor = System.Drawing.SystemColors.Control;
            this.usrCompass1.CompDragItem = "";
            this.usrCompass1.CompDragItemType = "";
            this.usrCompass1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.usrCompass1.Location = new System.Drawing.Point(0, 0);
            this.usrCompass1.Name = "usrCompass1";
            this.usrCompass1.Size = new System.Drawing.Size(234, 486);
            this.usrCompass1.TabIndex = 0;
            this.usrCompass1.CompasEnableToolbarEventDelete += new WeeklyPlanning.WeeklyPlanningControls.usrCompass.CompasEnableToolbar(this.usrCompass1_CompasEnableToolbarEventDelete);
            this.usrCompass1.CompasEnableToolbarEvent_FormInit += new WeeklyPlanning.WeeklyPlanningControls.usrCompass.CompasEnableToolbar(this.usrCompass1_CompasEnableToolbarEvent_FormInit);
            this.usrCompass1.Load += new System.EventHandler(this.usrCompass1_Load);
            this.usrCompass1.CompasEnableToolbarEventPaste += new WeeklyPlanning.WeeklyPlanningControls.usrCompass.CompasEnableToolbar(this.usrCompass1_CompasEnableToolbarEventPaste);
            this.usrCompass1.CompassDragItemEvent += new WeeklyPlanning.WeeklyPlanningControls.usrCompass.CompassDragItem(this.usrCompass1_CompassDragItemEvent);
            this.usrCompass1.CompasEnableToolbarEvent += new WeeklyPlanning.WeeklyPlanningControls.usrCompass.CompasEnableToolbar(this.usrCompass1_CompasEnableToolbarEvent);
            this.usrCompass1.Enter += new System.EventHandler(this.usrCompass1_Enter);
            this.usrCompass1.RefreshDailyTaskEventCompass += new WeeklyPlanning.WeeklyPlanningControls.usrCompass.RefreshDailyTask(this.usrCompass1_RefreshDailyTaskEventCompass);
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
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.usrDailyTasks1);
            this.splitContainer2.Size = new System.Drawing.Size(374, 486);
            this.splitContainer2.SplitterDistance = 214;
            this.splitContainer2.TabIndex = 0;
            // 
            // calendar1
            // 
            this.calendar1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.calendar1.CurrentDate = new System.DateTime(2007, 8, 10, 0, 0, 0, 0);
            this.calendar1.FirstMonth = new System.DateTime(2007, 8, 1, 0, 0, 0, 0);
            this.calendar1.Location = new System.Drawing.Point(203, -6);
            this.calendar1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.calendar1.Name = "calendar1";
            this.calendar1.Size = new System.Drawing.Size(148, 136);
            this.calendar1.TabIndex = 2;
            this.calendar1.Visible = false;
            this.calendar1.CurrentDateChanged += new System.EventHandler(this.calendar1_CurrentDateChanged);
            // 
            // usrCalendar1
            // 
            this.usrCalendar1.AutoScroll = true;
            this.usrCalendar1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.usrCalendar1.DragFrom = "";
            this.usrCalendar1.DragItem = "";
            this.usrCalendar1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
                ((byte)(0)));
            this.usrCalendar1.Location = new System.Drawing.Point(0, 0);
            this.usrCalendar1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.usrCalendar1.Name = "usrCalendar1";
            this.usrCalendar1.Size = new System.Drawing.Size(374, 214);
            this.usrCalendar1.TabIndex = 0;
            this.usrCalendar1.tsbLabelValue = "Week of Jul 22 - Jul 28";
            this.usrCalendar1.CalenderDragItemEvent += new WeeklyPlanning.WeeklyPlanningControls.usrCalendar.CalenderDragItem(this.usrCalendar1_CalenderDragItemEvent);
            this.usrCalendar1.LostFocusEvent += new WeeklyPlanning.WeeklyPlanningControls.usrCalendar.DataDroped(this.usrCalendar1_LostFocusEvent);
            this.usrCalendar1.DataDropedEvent += new WeeklyPlanning.WeeklyPlanningControls.usrCalendar.DataDroped(this.usrCalendar1_DataDropedEvent);
            this.usrCalendar1.DateHoursChangeEvent += new WeeklyPlanning.WeeklyPlanningControls.usrCalendar.DateHoursChange(this.usrCalendar1_DateHoursChangeEvent);
            // 
            // usrDailyTasks1
            // 
            this.usrDailyTasks1.ControlCurrentDate = new System.DateTime(2007, 8, 10, 0, 0, 0, 0);
            this.usrDailyTasks1.DailyTskDragItem = "";
            this.usrDailyTasks1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.usrDailyTasks1.DragFrom = "";
            this.usrDailyTasks1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
                ((byte)(0)));
            this.usrDailyTasks1.FullWeek = false;
            this.usrDailyTasks1.Location = new System.Drawing.Point(0, 0);
            this.usrDailyTasks1.Name = "usrDailyTasks1";
            this.usrDailyTasks1.Size = new System.Drawing.Size(374, 268);
            this.usrDailyTasks1.TabIndex = 0;
            this.usrDailyTasks1.DragItemEvent += new WeeklyPlanning.WeeklyPlanningControls.usrDailyTasks.DragItem(this.usrDailyTasks1_DragItemEvent);
            this.usrDailyTasks1.DataDropedEvent += new WeeklyPlanning.WeeklyPlanningControls.usrDailyTasks.DataDroped(this.usrDailyTasks1_DataDropedEvent);
            this.usrDailyTasks1.MasterEnableToolbarEventPaste_Daily += new WeeklyPlanning.WeeklyPlanningControls.usrDailyTasks.MasterEnableToolbar(this.usrDailyTasks1_MasterEnableToolbarEventPaste_Daily);
            this.usrDailyTasks1.CompassDropedEvent += new WeeklyPlanning.WeeklyPlanningControls.usrDailyTasks.DataDroped(this.usrDailyTasks1_CompassDropedEvent);
            this.usrDailyTasks1.MasterEnableToolbarEvent_Daily += new WeeklyPlanning.WeeklyPlanningControls.usrDailyTasks.MasterEnableToolbar(this.usrDailyTasks1_MasterEnableToolbarEvent_Daily);
            this.usrDailyTasks1.Enter += new System.EventHandler(this.usrDailyTasks1_Enter);
            // 
            // splitContainer3
            // 
            this.splitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer3.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer3.Location = new System.Drawing.Point(0, 0);
            this.splitContainer3.Name = "splitContainer3";
            this.splitContainer3.Orientation = System.Windows.Forms.Orientation.Horizontal;
            //
            // Add the CalendarCombo to splitContainer2's Panel1
            // This adds the CalendarCombo to the user control.
            //
            this.splitContainer2.Panel1.Controls.Add(this.calendarCombo1);
            // 
            // splitContainer3.Panel1
            // 
            this.splitContainer3.Panel1.Controls.Add(this.toolStrip1);
            // 
            // splitContainer3.Panel2
            // 
            this.splitContainer3.Panel2.Controls.Add(this.splitContainer1);
            this.splitContainer3.Size = new System.Drawing.Size(612, 515);
            this.splitContainer3.SplitterDistance = 25;
            this.splitContainer3.TabIndex = 1;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
                ((byte)(0)));
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbAddRole,
            this.toolStripSeparator1,
            this.tsbAddStep,
            this.toolStripSeparator3,
            this.tsbDelete,
            this.toolStripSeparator2,
            this.tsbCut,
            this.tsbCopy,
            this.tsbPaste,
            this.toolStripSeparator4,
            this.tsbClearBigRock,
            this.toolStripSeparator5,
            this.tsbClearAll,
            this.tsbpicRight,
            this.tsbpicDrop,
            this.tsbLabel,
            this.tsbpicLeft});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(612, 25);
            this.toolStrip1.TabIndex = 3;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tsbAddRole
            // 
            this.tsbAddRole.Font = new System.Drawing.Font("Arial", 8.25F);
            this.tsbAddRole.Name = "tsbAddRole";
            this.tsbAddRole.Size = new System.Drawing.Size(71, 22);
            this.tsbAddRole.Text = "Add Role";
            this.tsbAddRole.Click += new System.EventHandler(this.tsbAddRole_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbAddStep
            // 
            this.tsbAddStep.Font = new System.Drawing.Font("Arial", 8.25F);
            this.tsbAddStep.Name = "tsbAddStep";
            this.tsbAddStep.Size = new System.Drawing.Size(92, 22);
            this.tsbAddStep.Text = "Add Big Rock";
            this.tsbAddStep.Click += new System.EventHandler(this.tsbAddStep_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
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
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbClearBigRock
            // 
            this.tsbClearBigRock.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbClearBigRock.Image = ((System.Drawing.Image)(resources.GetObject("tsbClearBigRock.Image")));
            this.tsbClearBigRock.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbClearBigRock.Name = "tsbClearBigRock";
            this.tsbClearBigRock.Size = new System.Drawing.Size(87, 22);
            this.tsbClearBigRock.Text = "Clear Big Rocks";
            this.tsbClearBigRock.Click += new System.EventHandler(this.tsbClearBigRock_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbClearAll
            // 
            this.tsbClearAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbClearAll.Image = ((System.Drawing.Image)(resources.GetObject("tsbClearAll.Image")));
            this.tsbClearAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbClearAll.Name = "tsbClearAll";
            this.tsbClearAll.Size = new System.Drawing.Size(51, 22);
            this.tsbClearAll.Text = "Clear All";
            this.tsbClearAll.Click += new System.EventHandler(this.tsbClearAll_Click);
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
            this.tsbLabel.Text = "";
            this.tsbLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tsbpicLeft
            // 
            this.tsbpicLeft.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsbpicLeft.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbpicLeft.Image = ((System.Drawing.Image)(resources.GetObject("tsbpicLeft.Image")));
            this.tsbpicLeft.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbpicLeft.Name = "tsbpicLeft";
            this.tsbpicLeft.Size = new System.Drawing.Size(23, 20);
            this.tsbpicLeft.Text = "";
            this.tsbpicLeft.Click += new System.EventHandler(this.tsbpicLeft_Click);
            // 
            // calendarCombo1
            // 
            this.calendarCombo1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.calendarCombo1.DropDownCalendar.FirstMonth = System.DateTime.Now.Date;
            this.calendarCombo1.DropDownCalendar.Name = "";
            this.calendarCombo1.Location = new System.Drawing.Point(600, -5);
            this.calendarCombo1.Name = "calendarCombo1";
            this.calendarCombo1.ShowNullButton = true;
            this.calendarCombo1.Size = new System.Drawing.Size(19, 20);
            this.calendarCombo1.TabIndex = 8;
            this.calendarCombo1.Visible = false;
            this.calendarCombo1.CloseUp += new System.EventHandler(this.calendarCombo1_CloseUp);
            // 
            // CompassPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer3);
            this.Name = "CompassPage";
            this.Size = new System.Drawing.Size(612, 515);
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
        private WeeklyPlanning.WeeklyPlanningControls.usrCompass usrCompass1;
        private WeeklyPlanning.WeeklyPlanningControls.usrCalendar usrCalendar1;
        private WeeklyPlanning.WeeklyPlanningControls.usrDailyTasks usrDailyTasks1;
        private SplitContainer splitContainer3;
        private ToolStrip toolStrip1;
        private ToolStripButton tsbAddRole;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton tsbAddStep;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton tsbDelete;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton tsbCut;
        private ToolStripButton tsbCopy;
        private ToolStripButton tsbPaste;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripButton tsbClearBigRock;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripButton tsbClearAll;
        private ToolStripButton tsbpicRight;
        private ToolStripButton tsbpicDrop;
        private ToolStripLabel tsbLabel;
        private ToolStripButton tsbpicLeft;
        private Janus.Windows.Schedule.Calendar calendar1;
        private Janus.Windows.CalendarCombo.CalendarCombo calendarCombo1;
        private Timer timer1;
    }
}
