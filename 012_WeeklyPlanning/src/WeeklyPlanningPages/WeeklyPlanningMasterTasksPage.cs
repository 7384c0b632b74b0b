/*
 * Coordinates a three-panel weekly planner: a master task list, a week calendar and a daily task
 * grid, with one shared toolbar above them. The panel controls raise events, and this page relays
 * each one to the other panels, so a drag, drop or date change in one panel reaches the other two.
 * The toolbar routes delete, cut, copy and paste to whichever list last took focus. On each idle
 * pass, the toolbar's enabled states are re-synced from the lists' Can* queries. Splitter
 * positions are read from and saved to per-user registry values.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

using WeeklyPlanning.WeeklyPlanningControls;


using NordeRixSuiteAddIn.HelperClasses;


using OutlookClassLibraries;


using NordeRixSuiteAddIn;

namespace WeeklyPlanning.WeeklyPlanningPages
{
    public partial class WeeklyPlanningMasterTasksPage : UserControl
    {
        /// <summary>
        /// Holds "M" once the master list has been entered and "D" once the daily list has; while
        /// it is still empty, toolbar actions fall to the daily-list branch.
        /// </summary>
        string usr = "";
        /// <summary>
        /// Set by calendarCombo1_CloseUp so that the next timer tick realigns the daily grids once.
        /// </summary>
        bool bCloseUp = false;
        /// <summary>
        /// The last date applied from the combo, and today's date before any. Week stepping falls
        /// back to it when the combo text is empty.
        /// </summary>
        DateTime dtcalClick = System.DateTime.Now.Date;

        /// <summary>
        /// These two flags are true only until each splitter's first SplitterMoved event, which
        /// restores the stored position instead of saving.
        /// </summary>
        bool start = true;
        bool startPage = true;

        /// <summary>
        /// If the access check fails, the host switches folders and the constructor returns before
        /// InitializeComponent, so no child controls or handlers are created.
        /// </summary>
        public WeeklyPlanningMasterTasksPage()
        {

            ProductHelper.Product[] reqProducts = new ProductHelper.Product[1];
            if (!ProductHelper.CheckAccessRights(reqProducts))
            {
                NordeRixSuiteAddIn.Connect.SwitchFolders(NordeRixSuiteAddIn.Connect.Folder.Compass);
                return;
            }
            // Marks this page as the one whose splitters may be saved; both SplitterMoved handlers
            // check stopResizingMasterDailyTask before writing to the registry.
            Constants.stopResizingMission = true;
            Constants.stopResizingGoals = true;
            Constants.stopResizingCompass = true;
            Constants.stopResizingMasterDailyTask = false;
            InitializeComponent();
            // Places the hidden date combo 255 pixels from the toolbar's right edge, near the
            // right-aligned week buttons, and above the visible area.
            calendarCombo1.Location = new Point(toolStrip1.Width - 255, -20);
            // The handler removes itself once the page is disposing.
            Application.Idle += new EventHandler(Application_Idle);
            // Restores the saved splitter widths, with defaults of 350 and 275 when no value is
            // stored.
            splitContainer1.SplitterDistance = RegistryHelper.GetIntUserValue("WeeklyPlanningMasterTaskSplit", 350);
            splitContainer2.SplitterDistance = RegistryHelper.GetIntUserValue("WeeklyPlanningDailyTaskCalendarSplit", 275);

            // The SplitterMoved handlers are attached only after the restore above, so that
            // restore does not pass through them.
            this.splitContainer1.SplitterMoved += new SplitterEventHandler(splitContainer1_SplitterMoved);
            this.splitContainer2.SplitterMoved += new SplitterEventHandler(splitContainer2_SplitterMoved);
        }


        void splitContainer2_SplitterMoved(object sender, SplitterEventArgs e)
        {

            // The first event only re-applies the stored value, so an initial move does not
            // overwrite the saved size.
            if (startPage)
            {
                startPage = false;
                splitContainer2.SplitterDistance = RegistryHelper.GetIntUserValue("WeeklyPlanningDailyTaskCalendarSplit", 275);
            }
            else
            {
                if (!Constants.stopResizingMasterDailyTask)
                {

                    RegistryHelper.SetIntUserValue("WeeklyPlanningDailyTaskCalendarSplit", splitContainer2.SplitterDistance);

                }

            }
        }

        private void usrMasterTasks1_Load(object sender, EventArgs e)
        {
            if (Constants.bShowWeeklyPlanner)
            {
                Constants.bShowWeeklyPlanner = false;
            }

            // Shows the week that contains today, then copies the week caption into the toolbar
            // label.
            usrCalendar1.AddDates(System.DateTime.Now.Date);
            tsbLabel.Text = usrCalendar1.tsbLabelValue;

            // Reloads the calendar and daily grid only if the combo already holds a date; an empty
            // combo makes this call only hide the combo.
            calendarCombo1_CloseUp(sender, e);

            tsbCopy.Enabled = false;

            tsbPaste.Enabled = false;

            tsbCut.Enabled = false;
        }

        private void usrCalendar1_DateHoursChangeEvent(usrCalendar.SetValues eSetValues)
        {
            usrDailyTasks1.FullWeek = eSetValues.FullWeek;
            usrDailyTasks1.AlignGrids();
        }

        /// <summary>
        /// The drag string is relayed to the calendar and the master list, and the master list is
        /// told where the drag began.
        /// </summary>
        private void usrDailyTasks1_DragItemEvent(string eDragItem, DateTime dtDeadline)
        {
            usrCalendar1.DragItem = eDragItem;
            usrMasterTasks1.MasterTskDragItem = eDragItem;
            usrMasterTasks1.DragFrom = "daily";
        }

        private void usrMasterTasks1_MasterDragItemEvent(string eDragItem)
        {
            usrCalendar1.DragItem = eDragItem;

            usrDailyTasks1.DailyTskDragItem = eDragItem;
        }

        /// <summary>
        /// The same relay as the daily drag, but the source is tagged "calender"; the master list
        /// receives that exact spelling.
        /// </summary>
        private void usrCalendar1_CalenderDragItemEvent(string eDragItem, DateTime dtDeadLine)
        {
            usrDailyTasks1.DailyTskDragItem = eDragItem;
            usrMasterTasks1.MasterTskDragItem = eDragItem;
            usrMasterTasks1.DragFrom = "calender";
        }
        private void WeeklyPlanningMasterTasksPage_Load(object sender, EventArgs e)
        {

        }

        private void tsbpicDrop_Click(object sender, EventArgs e)
        {
            // The button toggles the combo. When it shows the combo, it also opens the drop-down,
            // and closing the drop-down runs calendarCombo1_CloseUp, which hides it again.
            if (calendarCombo1.Visible)
            {
                calendarCombo1.Visible = false;
            }
            else
            {
                calendarCombo1.Visible = true;
                calendarCombo1.DroppedDown = true;
            }
        }

        private void tsbpicRight_Click(object sender, EventArgs e)
        {
            usrCalendar1.picRight_Click(sender, e);
            tsbLabel.Text = usrCalendar1.tsbLabelValue;
            // Steps the combo date by one week, then reloads through CloseUp. For example, with an
            // empty combo and dtcalClick set to today, the text becomes today plus 7 days, and
            // CloseUp parses it, loads that week and stores it back in dtcalClick.
            if (calendarCombo1.Text.ToString() != "")
            {
                calendarCombo1.Text = DateTime.Parse(calendarCombo1.Text).AddDays(7).ToString();
            }
            else
            {
                calendarCombo1.Text = dtcalClick.AddDays(7).ToString();
            }
            calendarCombo1_CloseUp(sender, e);
        }

        private void tsbpicLeft_Click(object sender, EventArgs e)
        {
            usrCalendar1.picLeft_Click(sender, e);
            tsbLabel.Text = usrCalendar1.tsbLabelValue;
            if (calendarCombo1.Text.ToString() != "")
            {
                calendarCombo1.Text = DateTime.Parse(calendarCombo1.Text).AddDays(-7).ToString();
            }
            else
            {
                calendarCombo1.Text = dtcalClick.AddDays(-7).ToString();
            }
            calendarCombo1_CloseUp(sender, e);
        }

        private void usrMasterTasks1_MasterEnableToolbarEvent(bool eDragItem)
        {
            // The flag argument is ignored: every edit button is disabled until the idle pass
            // re-enables whichever ones the lists allow.
            tsbCut.Enabled = false;
            tsbPaste.Enabled = false;
            tsbCopy.Enabled = false;
            tsbDelete.Enabled = false;

        }

        private void tsbDelete_Click(object sender, EventArgs e)
        {
            // Anything other than "M" goes to the daily list.
            if (usr == "M")
            {
                usrMasterTasks1.tsbDelete_Click(sender, e);
            }
            else
            {
                usrDailyTasks1.tsbDelete_Click();
            }

            tsbCut.Enabled = false;
            tsbCopy.Enabled = false;
            tsbPaste.Enabled = false;
        }

        private void tsbCut_Click(object sender, EventArgs e)
        {
            // Paste is enabled right away, ahead of the cut itself; the idle pass may change it
            // again later.
            tsbPaste.Enabled = true;
            if (usr == "M")
            {

                usrMasterTasks1.tsbCut_Click(usrDailyTasks1, e);
            }
            else
            {

                usrDailyTasks1.tsbCut_Click();
            }
        }

        private void tsbCopy_Click(object sender, EventArgs e)
        {
            tsbPaste.Enabled = true;
            if (usr == "M")
            {
                usrMasterTasks1.tsbCopy_Click(sender, e);
            }
            else
            {
                usrDailyTasks1.tsbCopy_Click();
            }
        }

        private void tsbPaste_Click(object sender, EventArgs e)
        {
            if (usr == "M")
            {
                usrMasterTasks1.tsbPaste_Click(sender, e);
            }
            else
            {
                usrDailyTasks1.tsbPaste_Click();
            }
        }

        private void usrMasterTasks1_MasterEnableToolbarEventPaste(bool eDragItem)
        {
            if (eDragItem)
            {
                tsbPaste.Enabled = true;
            }
            else
                tsbPaste.Enabled = false;
        }

        private void usrDailyTasks1_MasterEnableToolbarEventPaste_Daily(bool eDragItem)
        {
            if (eDragItem)
            {
                tsbPaste.Enabled = true;
            }
            else
                tsbPaste.Enabled = false;

        }

        private void usrDailyTasks1_MasterEnableToolbarEvent_Daily(bool eDragItem)
        {
            tsbCut.Enabled = false;
            tsbCopy.Enabled = false;
            tsbDelete.Enabled = false;
            tsbPaste.Enabled = false;
        }

        private void usrDailyTasks1_Enter(object sender, EventArgs e)
        {
            usr = "D";
        }

        private void usrMasterTasks1_Enter(object sender, EventArgs e)
        {
            usr = "M";
        }

        private void usrCalendar1_LostFocusEvent()
        {
            // Moves focus to the daily grid whenever the calendar reports it lost focus, and that
            // fires usrDailyTasks1_Enter, which sets usr to "D".
            usrDailyTasks1.Focus();
        }

        private void Application_Idle(object sender, EventArgs e)
        {

            // Stops listening once teardown starts, so no toolbar queries run against controls
            // being disposed.
            if (this.Disposing || this.IsDisposed)
            {
                Application.Idle -= new EventHandler(Application_Idle);
                return;
            }

            // Non-button items, such as the separator and label, are skipped. Which list is
            // queried depends on Constants.bClipBoard and not on usr.
            for (int i = 0; i < toolStrip1.Items.Count; i++)
            {
                ToolStripButton tb = toolStrip1.Items[i] as ToolStripButton;
                if (tb == null) continue;

                bool bEnabled = tb.Enabled;
                bool bValue = bEnabled;

                if (tb == tsbCopy)
                {
                    if (Constants.bClipBoard)
                        bValue = usrDailyTasks1.CanCopy();

                    else
                        bValue = usrMasterTasks1.CanCopy();
                }
                else if (tb == tsbCut)
                {
                    if (Constants.bClipBoard)
                        bValue = usrDailyTasks1.CanCut();
                    else
                        bValue = usrMasterTasks1.CanCut();
                }
                else if (tb == tsbDelete)
                {
                    if (Constants.bClipBoard)
                        bValue = usrDailyTasks1.CanDelete();

                    else
                        bValue = usrMasterTasks1.CanDelete();
                }
                else if (tb == tsbPaste)
                {
                    if (Constants.bClipBoard)
                        bValue = usrDailyTasks1.CanPaste();
                    else
                        bValue = usrMasterTasks1.CanPaste();
                }

                // At most one button changes state per idle pass: the loop breaks after the first
                // change, and the next idle event picks up the rest.
                if (bEnabled != bValue)
                {
                    tb.Enabled = bValue;
                    break;
                }
            }
        }

        private void calendarCombo1_CloseUp(object sender, EventArgs e)
        {
            calendarCombo1.DroppedDown = false;
            calendarCombo1.Visible = false;
            calendarCombo1.DropDownCalendar.Update();
            // When the text is empty, only the hide and update steps run, and the calendar, daily
            // grid and dtcalClick are left as they were.
            if (calendarCombo1.Text != "")
            {
                usrCalendar1.AddDates(DateTime.Parse(calendarCombo1.Text));
                usrCalendar1.GetScheduleData();
                usrCalendar1.SetScheduler();
                tsbLabel.Text = usrCalendar1.tsbLabelValue;
                usrDailyTasks1.ControlCurrentDate = DateTime.Parse(calendarCombo1.Text);
                // The grid realignment is deferred to the timer's first tick, 500 ms later, rather
                // than run right after the reload.
                bCloseUp = true;
                timer1.Enabled = true;

                dtcalClick = DateTime.Parse(calendarCombo1.Text);
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // The timer is disabled on its first tick, so each CloseUp produces one AlignGrids
            // call.
            if (bCloseUp)
            {
                timer1.Enabled = false;
                bCloseUp = false;
                usrDailyTasks1.AlignGrids();
            }
        }

        private void splitContainer1_SplitterMoved(object sender, SplitterEventArgs e)
        {
            if (start)
            {
                start = false;
                splitContainer1.SplitterDistance = RegistryHelper.GetIntUserValue("WeeklyPlanningMasterTaskSplit", 350);
            }
            else
            {

                if (!Constants.stopResizingMasterDailyTask)
                {
                    RegistryHelper.SetIntUserValue("WeeklyPlanningMasterTaskSplit", splitContainer1.SplitterDistance);
                }
            }
            // This runs on every move, including the first restoring one, because a change in the
            // master panel width changes the daily grid's width.
            usrDailyTasks1.AlignGrids();
        }
        private void usrMasterTasks1_RefreshDailyTaskEvent()
        {
            // Each panel's drop refreshes the other panel: a change in the master list rebinds the
            // daily grid, and a drop in the daily grid refreshes the master data.
            usrDailyTasks1._BindGrid();
        }
        private void usrDailyTasks1_DailyTaskDropFiredEvent()
        {
            usrMasterTasks1._RefreshData();
        }
        private void usrMasterTasks1_MasterTaskDropFiredEvent()
        {
            usrDailyTasks1._LoadPage();
        }
    }

}
