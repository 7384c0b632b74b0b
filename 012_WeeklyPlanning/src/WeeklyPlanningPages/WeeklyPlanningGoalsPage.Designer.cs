namespace WeeklyPlanning.WeeklyPlanningPages
{
    partial class WeeklyPlanningGoalsPage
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WeeklyPlanningGoalsPage));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.usrGoals1 = new WeeklyPlanning.WeeklyPlanningControls.usrGoals();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.calendar1 = new Janus.Windows.Schedule.Calendar();
            this.usrCalendar1 = new WeeklyPlanning.WeeklyPlanningControls.usrCalendar();
            this.calendarCombo1 = new Janus.Windows.CalendarCombo.CalendarCombo();
            this.usrDailyTasks1 = new WeeklyPlanning.WeeklyPlanningControls.usrDailyTasks();
            this.splitContainer3 = new System.Windows.Forms.SplitContainer();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbAddGoal = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbAddStep = new System.Windows.Forms.ToolStripButton();
            this.tsbDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbCut = new System.Windows.Forms.ToolStripButton();
            this.tsbCopy = new System.Windows.Forms.ToolStripButton();
            this.tsbPaste = new System.Windows.Forms.ToolStripButton();
            this.tsbpicRight = new System.Windows.Forms.ToolStripButton();
            this.tsbpicDrop = new System.Windows.Forms.ToolStripButton();
            this.tsbLabel = new System.Windows.Forms.ToolStripLabel();
            this.tsbpicLeft = new System.Windows.Forms.ToolStripButton();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.tsbDown = new System.Windows.Forms.ToolStripButton();
            this.tsbLeft = new System.Windows.Forms.ToolStripButton();
            this.tsbUp = new System.Windows.Forms.ToolStripButton();
            this.tsbRight = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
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
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.usrGoals1);
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Size = new System.Drawing.Size(1098, 528);
            this.splitContainer1.SplitterDistance = 450;
            this.splitContainer1.TabIndex = 0;
            // 
            // usrGoals1
            // 
            this.usrGoals1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.usrGoals1.DragFrom = "";
            this.usrGoals1.GoalsDragData = "";
            this.usrGoals1.GoalsDragItemType = "";
            this.usrGoals1.Location = new System.Drawing.Point(0, 0);
            this.usrGoals1.Name = "usrGoals1";
            this.usrGoals1.Size = new System.Drawing.Size(450, 528);
            this.usrGoals1.TabIndex = 0;
            this.usrGoals1.Enter += new System.EventHandler(this.usrGoals1_Enter);
            this.usrGoals1.RefreshDailyTaskEventGoals += new WeeklyPlanning.WeeklyPlanningControls.usrGoals.RefreshDailyTask(this.usrGoals1_RefreshDailyTaskEventGoals);
            this.usrGoals1.Load += new System.EventHandler(this.usrGoals1_Load);
            this.usrGoals1.GoalsEnableToolbarEventDelete_Steps += new WeeklyPlanning.WeeklyPlanningControls.usrGoals.GoalsEnableToolbar(this.usrGoals1_GoalsEnableToolbarEventDelete_Steps);
            this.usrGoals1.GoalsEnableToolbarEventCutCopy += new WeeklyPlanning.WeeklyPlanningControls.usrGoals.GoalsEnableToolbar(this.usrGoals1_GoalsEnableToolbarEventCutCopy);
            this.usrGoals1.GoalsToolbarEventPaste += new WeeklyPlanning.WeeklyPlanningControls.usrGoals.GoalsEnableToolbar(this.usrGoals1_GoalsToolbarEventPaste);
            this.usrGoals1.GoalsDragItemEvent += new WeeklyPlanning.WeeklyPlanningControls.usrGoals.GoalsDragItem(this.usrGoals1_GoalsDragItemEvent);
            this.usrGoals1.IndentationRules += new WeeklyPlanning.WeeklyPlanningControls.usrGoals.Indentation(this.usrGoals1_IndentationRules);
            this.usrGoals1.Disposed += new System.EventHandler(this.usrGoals1_Disposed);
            this.usrGoals1.Leave += new System.EventHandler(this.usrGoals1_Leave);
            this.usrGoals1.LostFocus += new System.EventHandler(this.usrGoals1_LostFocus);
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer2.Panel1.Controls.Add(this.calendar1);
            this.splitContainer2.Panel1.Controls.Add(this.usrCalendar1);
            this.splitContainer2.Panel1.Controls.Add(this.calendarCombo1);
            this.splitContainer2.Panel2.Controls.Add(this.usrDailyTasks1);
            this.splitContainer2.Size = new System.Drawing.Size(644, 528);
            this.splitContainer2.SplitterDistance = 231;
            this.splitContainer2.TabIndex = 0;
            // 
            // calendar1
            // 
            this.calendar1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.calendar1.CurrentDate = new System.DateTime(2007, 6, 6, 0, 0, 0, 0);
            this.calendar1.FirstMonth = new System.DateTime(2007, 6, 1, 0, 0, 0, 0);
            this.calendar1.Location = new System.Drawing.Point(46, 4);
            this.calendar1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.calendar1.Name = "calendar1";
            this.calendar1.Size = new System.Drawing.Size(148, 136);
            this.calendar1.TabIndex = 3;
            this.calendar1.Visible = false;
            this.calendar1.Click += new System.EventHandler(this.calendar1_Click);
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
            this.usrCalendar1.Size = new System.Drawing.Size(644, 231);
            this.usrCalendar1.TabIndex = 0;
            this.usrCalendar1.tsbLabelValue = "Week of Jul 29 - Aug 4";
            this.usrCalendar1.CalenderDragItemEvent += new WeeklyPlanning.WeeklyPlanningControls.usrCalendar.CalenderDragItem(this.usrCalendar1_CalenderDragItemEvent);
            this.usrCalendar1.GoalsDropedEvent += new WeeklyPlanning.WeeklyPlanningControls.usrCalendar.DataDropedDate(this.usrCalendar1_GoalsDropedEvent);
            this.usrCalendar1.LostFocusEvent += new WeeklyPlanning.WeeklyPlanningControls.usrCalendar.DataDroped(this.usrCalendar1_LostFocusEvent);
            this.usrCalendar1.DateHoursChangeEvent += new WeeklyPlanning.WeeklyPlanningControls.usrCalendar.DateHoursChange(this.usrCalendar1_DateHoursChangeEvent);
            // 
            // calendarCombo1
            // 
            this.calendarCombo1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.calendarCombo1.DropDownCalendar.FirstMonth = new System.DateTime(2007, 9, 1, 0, 0, 0, 0);
            this.calendarCombo1.DropDownCalendar.Name = "";
            this.calendarCombo1.Location = new System.Drawing.Point(600, -5);
            this.calendarCombo1.Name = "calendarCombo1";
            this.calendarCombo1.ShowNullButton = true;
            this.calendarCombo1.Size = new System.Drawing.Size(19, 20);
            this.calendarCombo1.TabIndex = 8;
            this.calendarCombo1.Visible = false;
            this.calendarCombo1.CloseUp += new System.EventHandler(this.calendarCombo1_CloseUp);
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
            this.usrDailyTasks1.Size = new System.Drawing.Size(644, 293);
            this.usrDailyTasks1.TabIndex = 0;
            this.usrDailyTasks1.MasterEnableToolbarEventPaste_Daily += new WeeklyPlanning.WeeklyPlanningControls.usrDailyTasks.MasterEnableToolbar(this.usrDailyTasks1_MasterEnableToolbarEventPaste_Daily);
            this.usrDailyTasks1.DragItemEvent += new WeeklyPlanning.WeeklyPlanningControls.usrDailyTasks.DragItem(this.usrDailyTasks1_DragItemEvent);
            this.usrDailyTasks1.Enter += new System.EventHandler(this.usrDailyTasks1_Enter);
            this.usrDailyTasks1.GoalsDropedEvent += new WeeklyPlanning.WeeklyPlanningControls.usrDailyTasks.DataDropedDate(this.usrDailyTasks1_GoalsDropedEvent);
            this.usrDailyTasks1.MasterEnableToolbarEvent_Daily += new WeeklyPlanning.WeeklyPlanningControls.usrDailyTasks.MasterEnableToolbar(this.usrDailyTasks1_MasterEnableToolbarEvent_Daily);
            // 
            // splitContainer3
            // 
            this.splitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer3.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer3.Location = new System.Drawing.Point(0, 0);
            this.splitContainer3.Name = "splitContainer3";
            this.splitContainer3.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer3.Panel1.Controls.Add(this.toolStrip1);
            this.splitContainer3.Panel2.Controls.Add(this.splitContainer1);
            this.splitContainer3.Size = new System.Drawing.Size(1098, 557);
            this.splitContainer3.SplitterDistance = 25;
            this.splitContainer3.TabIndex = 1;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbAddGoal,
            this.toolStripSeparator1,
            this.tsbAddStep,
            this.toolStripSeparator2,
            this.tsbLeft,
            this.tsbRight,
            this.tsbUp,
            this.tsbDown,
            this.toolStripSeparator3,
            this.tsbDelete,
            this.tsbCut,
            this.tsbCopy,
            this.tsbPaste,
            this.tsbpicRight,
            this.tsbpicDrop,
            this.tsbLabel,
            this.tsbpicLeft});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1098, 25);
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tsbAddGoal
            // 
            this.tsbAddGoal.Font = new System.Drawing.Font("Arial", 8.25F);
            this.tsbAddGoal.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAddGoal.Name = "tsbAddGoal";
            this.tsbAddGoal.Size = new System.Drawing.Size(59, 22);
            this.tsbAddGoal.Text = "New Goal";
            this.tsbAddGoal.Click += new System.EventHandler(this.tsbAddGoal_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbAddStep
            // 
            this.tsbAddStep.Font = new System.Drawing.Font("Arial", 8.25F);
            this.tsbAddStep.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAddStep.Name = "tsbAddStep";
            this.tsbAddStep.Size = new System.Drawing.Size(117, 22);
            this.tsbAddStep.Text = "Add Intermediate Step";
            this.tsbAddStep.Click += new System.EventHandler(this.tsbAddStep_Click);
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
            this.tsbpicLeft.Click += new System.EventHandler(this.tsbpicLeft_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // tsbDown
            // 
            this.tsbDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbDown.Enabled = false;
            this.tsbDown.Name = "tsbDown";
            this.tsbDown.Size = new System.Drawing.Size(23, 22);
            this.tsbDown.Text = "Move Branch Down";
            this.tsbDown.Click += new System.EventHandler(this.tsbDown_Click);
            // 
            // tsbLeft
            // 
            this.tsbLeft.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbLeft.Enabled = false;
            this.tsbLeft.Name = "tsbLeft";
            this.tsbLeft.Size = new System.Drawing.Size(23, 22);
            this.tsbLeft.Text = "Outdent Branch";
            this.tsbLeft.Click += new System.EventHandler(this.tsbLeft_Click);
            // 
            // tsbUp
            // 
            this.tsbUp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbUp.Enabled = false;
            this.tsbUp.Name = "tsbUp";
            this.tsbUp.Size = new System.Drawing.Size(23, 22);
            this.tsbUp.Text = "Move Branch Up";
            this.tsbUp.Click += new System.EventHandler(this.tsbUp_Click);
            // 
            // tsbRight
            // 
            this.tsbRight.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbRight.Enabled = false;
            this.tsbRight.Name = "tsbRight";
            this.tsbRight.Size = new System.Drawing.Size(23, 22);
            this.tsbRight.Text = "Indent Branch";
            this.tsbRight.Click += new System.EventHandler(this.tsbRight_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // WeeklyPlanningGoalsPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer3);
            this.Name = "WeeklyPlanningGoalsPage";
            this.Size = new System.Drawing.Size(1098, 557);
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

        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.SplitContainer splitContainer3;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton tsbAddGoal;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton tsbAddStep;
        private System.Windows.Forms.ToolStripButton tsbDelete;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton tsbCut;
        private System.Windows.Forms.ToolStripButton tsbCopy;
        private System.Windows.Forms.ToolStripButton tsbPaste;
        private System.Windows.Forms.ToolStripButton tsbpicRight;
        private System.Windows.Forms.ToolStripButton tsbpicDrop;
        private System.Windows.Forms.ToolStripLabel tsbLabel;
        private System.Windows.Forms.ToolStripButton tsbpicLeft;
        private WeeklyPlanning.WeeklyPlanningControls.usrGoals usrGoals1;
        private WeeklyPlanning.WeeklyPlanningControls.usrCalendar usrCalendar1;
        private WeeklyPlanning.WeeklyPlanningControls.usrDailyTasks usrDailyTasks1;
        private Janus.Windows.Schedule.Calendar calendar1;
        private Janus.Windows.CalendarCombo.CalendarCombo calendarCombo1;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.ToolStripButton tsbLeft;
        private System.Windows.Forms.ToolStripButton tsbRight;
        private System.Windows.Forms.ToolStripButton tsbUp;
        private System.Windows.Forms.ToolStripButton tsbDown;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
    }
}
