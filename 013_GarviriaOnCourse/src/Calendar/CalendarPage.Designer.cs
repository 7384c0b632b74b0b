namespace Garviria.OnCourse.Calendar
{
    partial class CalendarPage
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

        private System.Windows.Forms.SplitContainer fSplitContainer;
        private Janus.Windows.Schedule.Calendar fCalendar;
        private TaskList fTaskView;
        private AppointmentSchedule fAppointmentSchedule;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CalendarPage));
            this.fSplitContainer = new System.Windows.Forms.SplitContainer();
            this.fTaskView = new TaskList();
            this.fCalendar = new Janus.Windows.Schedule.Calendar();
            this.fAppointmentSchedule = new Garviria.OnCourse.Calendar.AppointmentSchedule();
            this.fSplitContainer.Panel1.SuspendLayout();
            this.fSplitContainer.Panel2.SuspendLayout();
            this.fSplitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fCalendar)).BeginInit();
            this.SuspendLayout();
            // 
            // fSplitContainer
            // 
            this.fSplitContainer.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            resources.ApplyResources(this.fSplitContainer, "fSplitContainer");
            this.fSplitContainer.Name = "fSplitContainer";
            // 
            // fSplitContainer.Panel1
            // 
            this.fSplitContainer.Panel1.Controls.Add(this.fTaskView);
            this.fSplitContainer.Panel1.Controls.Add(this.fCalendar);
            // 
            // fSplitContainer.Panel2
            // 
            this.fSplitContainer.Panel2.Controls.Add(this.fAppointmentSchedule);
            // 
            // fTaskView
            // 
            this.fTaskView.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.fTaskView.CategoryFilter = new global::System.Guid( "00000000-0000-0000-0000-000000000000" );
            resources.ApplyResources(this.fTaskView, "fTaskView");
            this.fTaskView.Name = "fTaskView";
            // 
            // fCalendar
            // 
            resources.ApplyResources(this.fCalendar, "fCalendar");
            this.fCalendar.AccessibleRole = System.Windows.Forms.AccessibleRole.Pane;
            this.fCalendar.AllowDrop = true;
            this.fCalendar.CurrentDate = new System.DateTime(((long)(0)));
            this.fCalendar.FirstMonth = new System.DateTime(2006, 5, 1, 0, 0, 0, 0);
            this.fCalendar.Name = "fCalendar";
            this.fCalendar.SelectionStyle = Janus.Windows.Schedule.CalendarSelectionStyle.Week;
            // 
            // fAppointmentSchedule
            // 
            this.fAppointmentSchedule.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.fAppointmentSchedule.CategoryFilter = new global::System.Guid( "00000000-0000-0000-0000-000000000000" );
            resources.ApplyResources(this.fAppointmentSchedule, "fAppointmentSchedule");
            this.fAppointmentSchedule.Name = "fAppointmentSchedule";
            // 
            // CalendarPage
            // 
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.fSplitContainer);
            this.Name = "CalendarPage";
            this.fSplitContainer.Panel1.ResumeLayout(false);
            this.fSplitContainer.Panel2.ResumeLayout(false);
            this.fSplitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.fCalendar)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

    }
}
