/*
 * Runs a weekly planning page that ties a goals outline, a week calendar and a daily task list
 * together under one toolbar. The constructor checks access rights, restores the saved splitter
 * sizes and hooks the idle handler; the goals control's Load event then opens the current week.
 * Toolbar commands go to whichever list last took focus, which usr and m_IsDaily track. The child
 * controls raise events that pass drag data to each other and turn toolbar buttons on or off.
 * Every week change sets calendarCombo1's text and goes through calendarCombo1_CloseUp, which
 * reloads the calendar and uses timer1 to realign the daily grids.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteAddIn;
using WeeklyPlanning.WeeklyPlanningControls;
using Outlook = Microsoft.Office.Interop.Outlook;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;

using Janus.Windows.CalendarCombo;
using Janus.Windows.Schedule;


namespace WeeklyPlanning.WeeklyPlanningPages
{
    public partial class WeeklyPlanningGoalsPage : UserControl
    {
        /// <summary>
        /// Holds the same choice as usr as a flag: true while the daily task list owns the toolbar.
        /// Application_Idle reads it to pick which control answers CanCopy, CanCut, CanDelete and
        /// CanPaste.
        /// </summary>
        private bool m_IsDaily = false;
        /// <summary>
        /// Picks the toolbar target. "G" sends delete, cut, copy, paste and the branch moves to
        /// usrGoals1; "D" sends the first four to usrDailyTasks1. Only the two Enter handlers set
        /// it, and it starts on the goals outline.
        /// </summary>
        private String usr = "G";
        /// <summary>
        /// One-shot flags for splitContainer1 and splitContainer2. The first SplitterMoved of each
        /// reapplies the stored distance instead of saving it, and after that the flag stays false.
        /// </summary>
        bool start = true;
        bool startPage = true;
        /// <summary>
        /// Last date chosen through calendarCombo1_CloseUp, starting at today. The week arrows step
        /// seven days from it when the combo text is empty.
        /// </summary>
        private DateTime dtcalClick = DateTime.Now.Date;
        public WeeklyPlanningGoalsPage()
        {
            ProductHelper.Product[] products = {ProductHelper.Product.ProjectsPlus};

            // Without rights to the Project product the page switches to MyDay and returns before
            // InitializeComponent. In that case no child controls, handlers or saved sizes are set
            // up.
            if (!ProductHelper.CheckAccessRights(products))
            {
                Connect.SwitchFolders(Connect.Folder.Today);
                return;
            }

            // Only the Goals flag is cleared here, and the splitter handlers below save sizes only
            // while stopResizingGoals is false.
            OutlookClassLibraries.Constants.stopResizingMission = true;
            OutlookClassLibraries.Constants.stopResizingCompass = true;
            OutlookClassLibraries.Constants.stopResizingMasterDailyTask = true;
            OutlookClassLibraries.Constants.stopResizingGoals = false;
            // The goals outline is shown inside the weekly planner: its Load takes this flag and
            // shows the tree alone, leaving its commands to this page's toolbar.
            OutlookClassLibraries.Constants.bShowWeeklyPlanner = true;

            InitializeComponent();

            // The four branch buttons take their images by index from the shared small image list;
            // the other buttons get theirs from the resource file.
            this.toolStrip1.ImageList = NordeRixSuiteAddIn.Images.ToolbarImages.SmallImages;
            this.tsbLeft.ImageIndex = 13;
            this.tsbRight.ImageIndex = 14;
            this.tsbUp.ImageIndex = 15;
            this.tsbDown.ImageIndex = 16;

            // Places the hidden date combo relative to the toolbar's width; it is shown only while
            // a date is being picked.
            this.calendarCombo1.Location = new Point(this.toolStrip1.Width - 500, -20);

            // Application.Idle is a static event, so it keeps this page referenced until
            // Application_Idle unsubscribes once the page is disposing or disposed.
            Application.Idle += new EventHandler(Application_Idle);

            //Refresh Split on Goals
            this.splitContainer1.SplitterDistance = RegistryHelper.GetIntUserValue("WeeklyPlanningGoalsWeeklySplit", 450);
            this.splitContainer2.SplitterDistance = RegistryHelper.GetIntUserValue("WeeklyPlanningDailyTaskGoalsSplit", 275);

            // Both handlers are subscribed only after the two distances are restored, so restoring
            // them does not write back to the registry.
            this.splitContainer1.SplitterMoved += new SplitterEventHandler(splitContainer1_SplitterMoved);
            this.splitContainer2.SplitterMoved += new SplitterEventHandler(splitContainer2_SplitterMoved);
        }

        private void splitContainer2_SplitterMoved(object sender, SplitterEventArgs e)
        {
            // The first move reapplies the stored distance (default 275). Later moves save the new
            // distance: if the user drags to 320, then 320 is written under the same key.
            if (startPage)
            {
                startPage = false;
                this.splitContainer2.SplitterDistance = RegistryHelper.GetIntUserValue("WeeklyPlanningDailyTaskGoalsSplit", 275);
            }
            else if (!OutlookClassLibraries.Constants.stopResizingGoals)
                RegistryHelper.SetIntUserValue("WeeklyPlanningDailyTaskGoalsSplit", splitContainer2.SplitterDistance);
        }

        /// <summary>
        /// Passes the calendar's full-week setting to the daily task list, then realigns its grids
        /// for that setting.
        /// </summary>
        void usrCalendar1_DateHoursChangeEvent(usrCalendar.SetValues eSetValues)
        {
            this.usrDailyTasks1.FullWeek = eSetValues.FullWeek;
            this.usrDailyTasks1.AlignGrids();
        }

        /// <summary>
        /// Passes on a drag that began in the daily task list. The calendar and goals outline get
        /// the payload, and the goals outline also gets the deadline, so either can take the drop;
        /// the item type is marked "Task".
        /// </summary>
        void usrDailyTasks1_DragItemEvent(string eDragItem, DateTime dtDeadline)
        {
            this.usrCalendar1.DragItem = eDragItem;
            this.usrGoals1.GoalsDragData = eDragItem;
            this.usrGoals1.DeadLine = dtDeadline;
            this.usrDailyTasks1.DragFrom = "goals";
            this.usrGoals1.GoalsDragItemType = "Task";
        }

        /// <summary>
        /// Passes a drag from the goals outline to the calendar and the daily task list, marks both
        /// as coming from "goals" and sets the item type to "Appointment".
        /// </summary>
        void usrGoals1_GoalsDragItemEvent(string eDragItem)
        {
            this.usrCalendar1.DragItem = eDragItem;
            this.usrDailyTasks1.DailyTskDragItem = eDragItem;
            this.usrCalendar1.DragFrom = "goals";
            this.usrGoals1.GoalsDragItemType = "Appointment";
            this.usrDailyTasks1.DragFrom = "goals";
        }

        /// <summary>
        /// The shared bShowWeeklyPlanner flag is cleared after the toolbar is shown, so one request
        /// to show it is used up by one load.
        /// </summary>
        private void usrGoals1_Load(object sender, EventArgs e)
        {
            if (OutlookClassLibraries.Constants.bShowWeeklyPlanner)
            {
                OutlookClassLibraries.Constants.bShowWeeklyPlanner = false;
                this.toolStrip1.Visible = true;
            }
            // Opens the current week first. The CloseUp call that follows always hides the combo,
            // but it reloads the calendar only when the combo already holds a date.
            this.usrCalendar1.AddDates(DateTime.Now.Date);
            this.tsbLabel.Text = this.usrCalendar1.tsbLabelValue;

            calendarCombo1_CloseUp(sender, e);
        }

        /// <summary>
        /// Moves the calendar one week forward, then shifts the combo's date by seven days and runs
        /// CloseUp. CloseUp reloads the calendar, the daily task date and dtcalClick from that
        /// text, so a combo date D ends on the week of D+7.
        /// </summary>
        private void tsbpicRight_Click(object sender, System.EventArgs e)
        {
            this.usrCalendar1.picRight_Click(sender, e);
            this.tsbLabel.Text = usrCalendar1.tsbLabelValue;
            if (this.calendarCombo1.Text.ToString() != "")
            {
                // The date makes a round trip through text in the current culture, because CloseUp
                // parses the same string back.
                this.calendarCombo1.Text = DateTime.Parse(this.calendarCombo1.Text).AddDays(7).ToString();
            }
            else
            {
                this.calendarCombo1.Text = this.dtcalClick.AddDays(7).ToString();
            }
            calendarCombo1_CloseUp(sender, e);

        }

        /// <summary>
        /// Toggles the date combo: hides it if shown, otherwise shows it with its drop-down open.
        /// Closing the drop-down raises CloseUp, handled below.
        /// </summary>
        private void tsbpicDrop_Click(object sender, System.EventArgs e)
        {
            if (this.calendarCombo1.Visible)
            {
                this.calendarCombo1.Visible = false;
            }
            else
            {
                this.calendarCombo1.Visible = true;
                this.calendarCombo1.DroppedDown = true;
            }
        }

        /// <summary>
        /// Handles a pick in calendar1, which the designer creates hidden. It loads that week,
        /// updates the label, hides calendar1 again and aligns the daily grids to the picked date.
        /// </summary>
        private void calendar1_Click(object sender, System.EventArgs e)
        {
            this.usrCalendar1.AddDates(this.calendar1.CurrentDate);
            this.tsbLabel.Text = this.usrCalendar1.tsbLabelValue;
            this.calendar1.Visible = false;
            this.usrDailyTasks1.ControlCurrentDate = calendar1.CurrentDate;
            this.usrDailyTasks1.AlignGrids();
        }

        /// <summary>
        /// Same as tsbpicRight_Click but one week back: a combo date D becomes D-7, or dtcalClick-7
        /// when the combo is empty.
        /// </summary>
        private void tsbpicLeft_Click(object sender, System.EventArgs e)
        {
            this.usrCalendar1.picLeft_Click(sender, e);
            this.tsbLabel.Text = usrCalendar1.tsbLabelValue;
            if (this.calendarCombo1.Text.ToString() != "")
            {
                this.calendarCombo1.Text = DateTime.Parse(this.calendarCombo1.Text).AddDays(-7).ToString();
            }
            else
            {
                this.calendarCombo1.Text = this.dtcalClick.AddDays(-7).ToString();
            }
            calendarCombo1_CloseUp(sender, e);
        }

        /// <summary>
        /// Copies the goals outline's selection state onto Cut and Copy; Application_Idle may
        /// change them again later from CanCut and CanCopy.
        /// </summary>
        void usrGoals1_GoalsEnableToolbarEventCutCopy(bool eDragItem)
        {
            if (eDragItem)
            {
                this.tsbCopy.Enabled = true;
                this.tsbCut.Enabled = true;

            }
            else
            {
                this.tsbCopy.Enabled = false;
                this.tsbCut.Enabled = false;
            }
        }

        void usrGoals1_GoalsToolbarEventPaste(bool eDragItem)
        {
            if (eDragItem)
            {
                this.tsbPaste.Enabled = true;
            }
            else
            {
                this.tsbPaste.Enabled = false;
            }
        }

        /// <summary>
        /// Add Step is enabled before the goals outline adds the goal; Application_Idle later sets
        /// it from CanAddStep.
        /// </summary>
        private void tsbAddGoal_Click(object sender, EventArgs e)
        {
            this.tsbAddStep.Enabled = true;
            this.usrGoals1.tsbAddGoal_Click(sender, e);
        }

        private void tsbAddStep_Click(object sender, System.EventArgs e)
        {
            this.usrGoals1.tsbAddStep_Click(sender, e);
        }

        /// <summary>
        /// Sends delete to the control chosen by usr. The goals outline gets the click arguments;
        /// the daily task list takes none.
        /// </summary>
        private void tsbDelete_Click(object sender, System.EventArgs e)
        {
            if (this.usr == "G")
            {
                this.usrGoals1.tsbDelete_Click(sender, e);
            }
            else
                this.usrDailyTasks1.tsbDelete_Click();
        }

        /// <summary>
        /// Paste is enabled as soon as something is cut or copied, before the target control acts.
        /// Application_Idle may change it later from CanPaste.
        /// </summary>
        private void tsbCut_Click(object sender, System.EventArgs e)
        {
            this.tsbPaste.Enabled = true;

            if (this.usr == "G")
            {
                this.usrGoals1.tsbCut_Click(sender, e);
            }
            else
                this.usrDailyTasks1.tsbCut_Click();
        }

        private void tsbCopy_Click(object sender, System.EventArgs e)
        {
            this.tsbPaste.Enabled = true;

            if (this.usr == "G")
            {
                this.usrGoals1.tsbCopy_Click(sender, e);
            }
            else
                this.usrDailyTasks1.tsbCopy_Click();
        }

        /// <summary>
        /// Any exception from either paste is caught and dropped, so a failed paste leaves the page
        /// open and shows no message.
        /// </summary>
        private void tsbPaste_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (this.usr == "G")
                {
                    this.usrGoals1.tsbPaste_Click(sender, e);
                }
                else
                    this.usrDailyTasks1.tsbPaste_Click();
            }
            catch { }
        }

        /// <summary>
        /// Entering either list moves the toolbar to it. Both fields change together so the click
        /// handlers and Application_Idle agree on the target.
        /// </summary>
        private void usrDailyTasks1_Enter(object sender, EventArgs e)
        {
            this.usr = "D";
            this.m_IsDaily = true;
        }

        private void usrGoals1_Enter(object sender, EventArgs e)
        {
            this.usr = "G";
            this.m_IsDaily = false;
        }

        private void usrGoals1_LostFocus(object sender, EventArgs e)
        {
        }

        private void usrGoals1_Leave(object sender, EventArgs e)
        {
        }

        private void usrGoals1_Disposed(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Passes a drag that started in the calendar to the daily task list and the goals outline,
        /// with its deadline, and marks the item type as "Appointment".
        /// </summary>
        void usrCalendar1_CalenderDragItemEvent(string eDragItem, DateTime dtDeadLine)
        {
            this.usrDailyTasks1.DailyTskDragItem = eDragItem;
            this.usrGoals1.DeadLine = dtDeadLine;
            this.usrGoals1.GoalsDragData = eDragItem;
            this.usrGoals1.GoalsDragItemType = "Appointment";
        }

        void usrDailyTasks1_MasterEnableToolbarEventPaste_Daily(bool eDragItem)
        {
            if (eDragItem)
            {
                this.tsbPaste.Enabled = true;
            }
            else
            {
                this.tsbPaste.Enabled = false;
            }
        }

        private void usrDailyTasks1_MasterEnableToolbarEvent_Daily(bool eDragItem)
        {
            if (eDragItem)
            {
                this.tsbCopy.Enabled = true;
                this.tsbCut.Enabled = true;

            }
            else
            {
                this.tsbCopy.Enabled = false;
                this.tsbCut.Enabled = false;
            }
        }

        /// <summary>
        /// After a drop on the calendar, the goals outline updates its schedule icon for that
        /// deadline.
        /// </summary>
        void usrCalendar1_GoalsDropedEvent(DateTime dtDeadLine)
        {
            this.usrGoals1.ChangeGoalsScheduleIcon(false, dtDeadLine, false);
        }

        /// <summary>
        /// One flag drives both Add Step and Delete.
        /// </summary>
        void usrGoals1_GoalsEnableToolbarEventDelete_Steps(bool eDragItem)
        {
            if (eDragItem)
            {
                this.tsbAddStep.Enabled = true;
                this.tsbDelete.Enabled = true;
            }
            else
            {
                this.tsbAddStep.Enabled = false;
                this.tsbDelete.Enabled = false;
            }
        }

        /// <summary>
        /// true rebinds the daily task grid; false reloads the calendar's schedule data.
        /// </summary>
        void usrGoals1_RefreshDailyTaskEventGoals(bool eGoalItem)
        {
            if (eGoalItem)
                this.usrDailyTasks1._BindGrid();
            else
                this.usrCalendar1.GetScheduleData();
        }

        /// <summary>
        /// Moves focus to the daily task list. If focus was elsewhere, its Enter handler then sets
        /// usr to "D".
        /// </summary>
        void usrCalendar1_LostFocusEvent()
        {
            this.usrDailyTasks1.Focus();
        }

        /// <summary>
        /// After a drop on the daily task list, the goals outline updates its task icon for that
        /// deadline.
        /// </summary>
        void usrDailyTasks1_GoalsDropedEvent(DateTime dtDeadLine)
        {
            this.usrGoals1.ChangeGoalsTaskIcon(dtDeadLine, false, false);
        }

        void Application_Idle(object sender, EventArgs e)
        {
            //We have idle here because we can wait until the 
            //last possible millisecond when we have to update everything.

            if (this.Disposing || this.IsDisposed)
            {
                // Removing a freshly created delegate works because delegate removal matches on
                // target and method.
                Application.Idle -= new EventHandler(Application_Idle);
                return;
            }

            // Walks the toolbar, skipping separators and the label, and asks the active list
            // whether each edit command is available now.
            for (int i = 0; i < this.toolStrip1.Items.Count; ++i)
            {
                ToolStripButton b = this.toolStrip1.Items[i] as ToolStripButton;
                if (b != null)
                {
                    bool old = b.Enabled;
                    bool newEnabled = old;

                    if (b == this.tsbCopy)
                    {
                        if (this.m_IsDaily)
                        {
                            newEnabled = this.usrDailyTasks1.CanCopy();
                        }
                        else
                        {
                            newEnabled = this.usrGoals1.CanCopy();
                        }
                    }
                    else if (b == this.tsbCut)
                    {
                        if (this.m_IsDaily)
                        {
                            newEnabled = this.usrDailyTasks1.CanCut();
                        }
                        else
                        {
                            newEnabled = this.usrGoals1.CanCut();
                        }
                    }
                    else if (b == this.tsbDelete)
                    {
                        if (this.m_IsDaily)
                        {
                            newEnabled = this.usrDailyTasks1.CanDelete();
                        }
                        else
                        {
                            newEnabled = this.usrGoals1.CanDelete();
                        }
                    }
                    else if (b == this.tsbPaste)
                    {
                        if (this.m_IsDaily)
                        {
                            newEnabled = this.usrDailyTasks1.CanPaste();
                        }
                        else
                        {
                            newEnabled = this.usrGoals1.CanPaste();
                        }
                    }
                    else if (b == this.tsbAddStep)
                    {
                        // Add Step follows CanAddStep only for the goals outline; while the daily
                        // list is active it keeps its current state.
                        if (!this.m_IsDaily)
                        {
                            newEnabled = this.usrGoals1.CanAddStep();
                        }
                    }

                    // At most one button changes per idle pass because the loop stops at the first
                    // change. Other out-of-date buttons catch up on later idle events.
                    if (old != newEnabled)
                    {
                        b.Enabled = newEnabled;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Hides the combo. When the combo holds a date, it loads that week into the calendar,
        /// reloads its schedule, refreshes the label, passes the date to the daily task list and
        /// stores it in dtcalClick. When the combo is empty, for example after its null button,
        /// only the combo's visibility changes.
        /// </summary>
        private void calendarCombo1_CloseUp(object sender, EventArgs e)
        {
            this.calendarCombo1.DroppedDown = false;
            this.calendarCombo1.Visible = false;
            this.calendarCombo1.DropDownCalendar.Update();

            if (this.calendarCombo1.Text != "")
            {
                this.usrCalendar1.AddDates(DateTime.Parse(this.calendarCombo1.Text));
                this.usrCalendar1.GetScheduleData();
                this.usrCalendar1.SetScheduler();
                this.tsbLabel.Text = this.usrCalendar1.tsbLabelValue;
                this.usrDailyTasks1.ControlCurrentDate = DateTime.Parse(this.calendarCombo1.Text);
                // Grid alignment is put off: timer1, at 500 ms, runs AlignGrids once on its next
                // tick.
                this.bCloseUp = true;
                this.timer1.Enabled = true;

                this.dtcalClick = DateTime.Parse(this.calendarCombo1.Text);
            }
        }

        /// <summary>
        /// Set together with timer1 in CloseUp and cleared on the first tick, so each date change
        /// aligns the grids once.
        /// </summary>
        bool bCloseUp = false;

        /// <summary>
        /// This is a hack.
        /// It is currently the only way to guarantee that the DailyTask grid will show proper
        /// times for the entire week.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (this.bCloseUp)
            {
                this.timer1.Enabled = false;
                this.bCloseUp = false;
                this.usrDailyTasks1.AlignGrids();
            }
        }
        /// <summary>
        /// Follows the same restore-then-save pattern as splitContainer2. The first move restores
        /// with a default of 500, and later moves save under WeeklyPlanningGoalsWeeklySplit.
        /// </summary>
        private void splitContainer1_SplitterMoved(object sender, SplitterEventArgs e)
        {
            if (start)
            {
                start = false;
                this.splitContainer1.SplitterDistance = RegistryHelper.GetIntUserValue("WeeklyPlanningGoalsWeeklySplit", 500);
            }
            else if (!OutlookClassLibraries.Constants.stopResizingGoals)
                RegistryHelper.SetIntUserValue("WeeklyPlanningGoalsWeeklySplit", splitContainer1.SplitterDistance);

            // Every move, including the first, realigns the daily grids to the new width.
            this.usrDailyTasks1.AlignGrids();
        }

        /// <summary>
        /// The branch moves act only on the goals outline; while the daily list is active a click
        /// does nothing.
        /// </summary>
        private void tsbLeft_Click(object sender, EventArgs e)
        {
            if (this.usr == "G")
            {
                this.usrGoals1.tsbLeft_Click(sender, e);
            }
        }

        private void tsbRight_Click(object sender, EventArgs e)
        {
            if (this.usr == "G")
            {
                this.usrGoals1.tsbRight_Click(sender, e);
            }
        }

        private void tsbUp_Click(object sender, EventArgs e)
        {
            if (this.usr == "G")
            {
                this.usrGoals1.tsbUp_Click(sender, e);
            }
        }

        private void tsbDown_Click(object sender, EventArgs e)
        {
            if (this.usr == "G")
            {
                this.usrGoals1.tsbDown_Click(sender, e);
            }
        }

        /// <summary>
        /// Maps a button name from the goals outline to one of the four branch buttons and sets its
        /// Enabled state; any other name is ignored. The designer creates these buttons disabled.
        /// </summary>
        private void usrGoals1_IndentationRules(bool bIndent, string sIndentButton)
        {
            switch (sIndentButton)
            {
                case "Up":
                    if (bIndent)
                    {
                        this.tsbUp.Enabled = true;
                    }
                    else
                    {
                        this.tsbUp.Enabled = false;
                    }
                    break;

                case "Down":
                    if (bIndent)
                    {
                        this.tsbDown.Enabled = true;
                    }
                    else
                    {
                        this.tsbDown.Enabled = false;
                    }
                    break;

                case "Left":
                    if (bIndent)
                    {
                        this.tsbLeft.Enabled = true;
                    }
                    else
                    {
                        this.tsbLeft.Enabled = false;
                    }
                    break;

                case "Right":
                    if (bIndent)
                    {
                        this.tsbRight.Enabled = true;
                    }
                    else
                    {
                        this.tsbRight.Enabled = false;
                    }
                    break;
            }
        }
    }
}
