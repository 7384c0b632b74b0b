/*
 * Connects three child controls: usrCompass for roles and big rocks, usrCalendar for the week
 * schedule, and usrDailyTasks for the task grid. Drag events from one control copy the dragged
 * item and its source into the other two. Toolbar commands go to whichever of compass or daily
 * tasks last received focus. Week navigation works through the hidden calendarCombo1, whose
 * CloseUp handler reloads both the calendar and the daily tasks for the chosen date.
 * Application_Idle keeps the edit buttons enabled or disabled by polling the focused control, and
 * both splitter positions are loaded from and saved to per-user registry values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NordeRixSuiteAddIn;
using Outlook = Microsoft.Office.Interop.Outlook;
using WeeklyPlanning.WeeklyPlanningControls;
using DevExpress.Utils.Paint;
using OutlookClassLibraries;

namespace WeeklyPlanning.WeeklyPlanningPages
{
	public partial class CompassPage : UserControl
	{
        /// <summary>
        /// "C" after the compass gets focus, "D" after the daily tasks does; while it is still
        /// empty, every edit command falls to the daily tasks branch.
        /// </summary>
        private string usr = "";
        /// <summary>
        /// True until splitContainer1 first reports a move; that first move restores the saved
        /// distance instead of storing it.
        /// </summary>
        bool start = true;
        /// <summary>
        /// Same role as start, but for splitContainer2.
        /// </summary>
        bool startPage = true;
        /// <summary>
        /// Last date picked in the combo, starting at today; used as the base for week stepping
        /// while the combo text is empty.
        /// </summary>
        DateTime dtcalClick = DateTime.Now.Date;

		/// <summary>
		/// When the access check fails, the folder is switched and the constructor returns before
		/// InitializeComponent, so no child controls or handlers exist on this instance.
		/// </summary>
		public CompassPage()
		{
            if (!NordeRixSuiteAddIn.HelperClasses.ProductHelper.CheckAccessRights(NordeRixSuiteAddIn.HelperClasses.ProductHelper.Product.NordeRixOutlook))
            {
                Connect.SwitchFolders(Connect.Folder.NordeRixHome);
                return;
            }

			InitializeComponent();

            // Leaving stopResizingCompass false is what lets the SplitterMoved handlers below
            // write distances to the registry.
            Constants.stopResizingMission = true;
            Constants.stopResizingGoals = true;
            Constants.stopResizingMasterDailyTask = true;
            Constants.stopResizingCompass = false;
            // The combo is placed 280 pixels left of the toolbar's right edge and stays hidden
            // until the drop button is clicked.
            calendarCombo1.Location = new Point(toolStrip1.Width - 280, -20);

			// Unsubscribed by Application_Idle itself once the control is disposing.
			Application.Idle += new EventHandler(Application_Idle);
            // Defaults are 500 and 275 when no value is stored for the user.
            splitContainer1.SplitterDistance = NordeRixSuiteAddIn.HelperClasses.RegistryHelper.GetIntUserValue("WeeklyPlanningCompassSplit", 500);
            splitContainer2.SplitterDistance = NordeRixSuiteAddIn.HelperClasses.RegistryHelper.GetIntUserValue("WeeklyPlanningDailyTaskCompassSplit", 275);
            // The handlers are attached only after the saved distances are applied, so those two
            // assignments are never written back to the registry.
            splitContainer1.SplitterMoved +=new SplitterEventHandler(splitContainer1_SplitterMoved);
            splitContainer2.SplitterMoved +=new SplitterEventHandler(splitContainer2_SplitterMoved);
        }

        /// <summary>
        /// True reloads the daily task grid; false reloads the calendar's schedule data.
        /// </summary>
        private void usrCompass1_RefreshDailyTaskEventCompass(bool eCompassItem)
        {
            if (eCompassItem)
            {
                usrDailyTasks1._BindGrid();
            }
            else
            {
                usrCalendar1.GetScheduleData();
            }
        }

        /// <summary>
        /// On the first move the saved distance is reapplied. Setting SplitterDistance here can
        /// raise this event again, and that second call takes the save branch.
        /// </summary>
        private void splitContainer2_SplitterMoved(object sender, SplitterEventArgs e)
        {
            if (startPage)
            {
                startPage = false;
                splitContainer2.SplitterDistance = NordeRixSuiteAddIn.HelperClasses.RegistryHelper.GetIntUserValue("WeeklyPlanningDailyTaskCompassSplit", 275);
            }
            else
            {
                if (!Constants.stopResizingCompass)
                    NordeRixSuiteAddIn.HelperClasses.RegistryHelper.SetIntUserValue("WeeklyPlanningDailyTaskCompassSplit", splitContainer2.SplitterDistance);
            }
        }

        /// <summary>
        /// Copies the calendar's FullWeek setting to the daily tasks before realigning, so the
        /// grids lay out for the same number of days.
        /// </summary>
        private void usrCalendar1_DateHoursChangeEvent(usrCalendar.SetValues eSetValues)
        {
            this.usrDailyTasks1.FullWeek = eSetValues.FullWeek;
            usrDailyTasks1.AlignGrids();
        }
        
        /// <summary>
        /// Drag started in the daily tasks: the calendar and compass receive the item, and the
        /// compass marks it as a "Task".
        /// </summary>
        private void usrDailyTasks1_DragItemEvent(string eDragItem, DateTime dtDeadline)
        {
            this.usrCalendar1.DragItem = eDragItem;
            this.usrCompass1.CompDragItem = eDragItem;
            this.usrCompass1.CompDragItemType = "Task";
        }

        /// <summary>
        /// Drag started in the compass: both other controls receive the item with DragFrom
        /// "compass", and the compass type becomes "Appointment".
        /// </summary>
        private void usrCompass1_CompassDragItemEvent(string eDragItem)
        {
            this.usrCalendar1.DragItem = eDragItem;
            this.usrCalendar1.DragFrom = "compass";

            this.usrDailyTasks1.DailyTskDragItem = eDragItem;

            this.usrCompass1.CompDragItemType = "Appointment";

            this.usrDailyTasks1.DragFrom = "compass";
        }

        /// <summary>
        /// Drag started in the calendar: the daily tasks also record DragFrom as "compass", the
        /// same value a compass drag sets.
        /// </summary>
        private void usrCalendar1_CalenderDragItemEvent(string eDragItem, DateTime dtDeadLine)
        {
            this.usrDailyTasks1.DailyTskDragItem = eDragItem;
            
            this.usrCompass1.CompDragItem = eDragItem;
            this.usrCompass1.CompDragItemType = "Appointment";
            this.usrDailyTasks1.DragFrom = "compass";
        }

        /// <summary>
        /// Shows today's week, then runs CloseUp. With empty combo text, CloseUp only hides the
        /// combo; otherwise it reloads everything for the combo's date.
        /// </summary>
        private void usrCompass1_Load(object sender, EventArgs e)
        {
            if (Constants.bShowWeeklyPlanner)
            {
                Constants.bShowWeeklyPlanner = false;
            }

            usrCalendar1.AddDates(DateTime.Now.Date);
            tsbLabel.Text = usrCalendar1.tsbLabelValue;

            calendarCombo1_CloseUp(sender, e); 
        }

        /// <summary>
        /// Toggles the hidden combo; showing it also opens its drop-down at once.
        /// </summary>
        private void tsbpicDrop_Click(object sender, EventArgs e)
        {
            if (calendarCombo1.Visible == true)
            {
                calendarCombo1.Visible = false;
            }
            else
            {
                calendarCombo1.Visible = true;
                calendarCombo1.DroppedDown = true;
            }
        }

        private void calendar1_CurrentDateChanged(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Moves the calendar one week forward, then shifts the combo text by the same 7 days so
        /// CloseUp reloads that week. Example: combo text 10 Aug becomes 17 Aug. If the text is
        /// empty, dtcalClick plus 7 days is used, so CloseUp always finds a date here.
        /// </summary>
        private void tsbpicRight_Click(object sender, EventArgs e)
        {
            usrCalendar1.picRight_Click(sender, e);
            tsbLabel.Text = usrCalendar1.tsbLabelValue;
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

        /// <summary>
        /// Mirror of tsbpicRight_Click with minus 7 days. Example: 10 Aug becomes 3 Aug.
        /// </summary>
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

        private void tsbAddRole_Click(object sender, EventArgs e)
        {
            usrCompass1.tsbAddRole_Click(sender, e);
        }

        private void tsbAddStep_Click(object sender, EventArgs e)
        {
            usrCompass1.tsbAddStep_Click(sender, e);
        }

        /// <summary>
        /// Delete, cut, copy and paste all branch on usr in the same way.
        /// </summary>
        private void tsbDelete_Click(object sender, EventArgs e)
        {
            if (usr == "C")
            {
                usrCompass1.tsbDelete_Click(sender, e);
            }
            else
            {
                usrDailyTasks1.tsbDelete_Click();
            }
        }

        private void tsbCut_Click(object sender, EventArgs e)
        {
            if (usr == "C")
            {
                usrCompass1.tsbCut_Click(sender, e);

            }
            else
            {
                usrDailyTasks1.tsbCut_Click();
            }
        }

        private void tsbCopy_Click(object sender, EventArgs e)
        {
            if (usr == "C")
            {
                usrCompass1.tsbCopy_Click(sender, e);
            }
            else
            {
                usrDailyTasks1.tsbCopy_Click();
            }
        }

        private void tsbPaste_Click(object sender, EventArgs e)
        {
            if (usr == "C")
            {
                usrCompass1.tsbPaste_Click(sender, e);
            }
            else
            {
                usrDailyTasks1.tsbPaste_Click();
            }
        }

        private void tsbClearBigRock_Click(object sender, EventArgs e)
        {
            usrCompass1.tsbClearBigRock_Click(sender, e);
        }

        private void tsbClearAll_Click(object sender, EventArgs e)
        {
            usrCompass1.tsbClearAll_Click(sender, e);
        }

        /// <summary>
        /// Mirrors usr as a bool and picks whose Can* methods Application_Idle consults.
        /// </summary>
        private bool m_IsDaily = true;

        /// <summary>
        /// Copy and cut are always enabled or disabled together.
        /// </summary>
        private void usrCompass1_CompasEnableToolbarEvent(bool eDragItem)
        {
            
            if (eDragItem == true)
            {
                tsbCopy.Enabled = true;
                tsbCut.Enabled = true;
            }
            else
            {
                tsbCopy.Enabled = false;
                tsbCut.Enabled = false;
            }
        }

        private void usrCompass1_CompasEnableToolbarEventPaste(bool eDragItem)
        {
            if (eDragItem == true)
            {
                tsbPaste.Enabled = true;
            }
            else
            {
                tsbPaste.Enabled = false;
            }
        }

        private void usrDailyTasks1_MasterEnableToolbarEvent_Daily(bool eDragItem)
        {
            
            if (eDragItem == true)
            {
                tsbCopy.Enabled = true;
                tsbCut.Enabled = true;
            }
            else
            {
                tsbCopy.Enabled = false;
                tsbCut.Enabled = false;
            }
        }

        private void usrDailyTasks1_MasterEnableToolbarEventPaste_Daily(bool eDragItem)
        {
            if (eDragItem == true)
            {
                tsbPaste.Enabled = true;
            }
            else
            {
                tsbPaste.Enabled = false;
            }
        }
        
        private void usrCalendar1_DataDropedEvent()
        {
            usrCompass1.ChangeAppointmentIcon(true);
        }
        
        private void usrDailyTasks1_DataDropedEvent()
        {
            usrCompass1.ChangeTaskIcon(true);
        }

        /// <summary>
        /// Disables all four edit buttons; Application_Idle may enable them again on later idle
        /// passes.
        /// </summary>
        private void usrCompass1_CompasEnableToolbarEvent_FormInit(bool eDragItem)
        {
            tsbCut.Enabled = false;
            tsbCopy.Enabled = false;
            tsbPaste.Enabled = false;
            tsbDelete.Enabled = false;
        }

        private void usrCompass1_CompasEnableToolbarEventDelete(bool eDragItem)
        {
            if (eDragItem == true)
            {
                tsbDelete.Enabled = true;
            }
            else
            {
                tsbDelete.Enabled = false;
            }
        }
        
        private void usrDailyTasks1_CompassDropedEvent()
        {
            usrCompass1.ChangeTaskIcon(true);
        }

        private void usrCalendar1_LostFocusEvent()
        {
            //Focus on daily tasks
            this.usrDailyTasks1.Focus();
        }
        
        /// <summary>
        /// On each idle pass, walks the toolbar and computes copy, cut, delete and paste state from
        /// the focused control's Can* methods; all other buttons keep their current state. Because
        /// this runs repeatedly, it overrides whatever the Enable event handlers set.
        /// </summary>
        void Application_Idle(object sender, EventArgs e)
        {
            if (this.Disposing || this.IsDisposed)
            {
                Application.Idle -= new EventHandler(Application_Idle);
            }
            else
            {

                // check toolbar buttons
                for (int i = 0; i < toolStrip1.Items.Count; i++)
                {
                    // Separators and the label fail the cast and are skipped.
                    ToolStripButton item = toolStrip1.Items[i] as ToolStripButton;
                    if (item != null)
                    {
                        bool enabled = item.Enabled;

                        // workout value from user control
                        bool newEnabled = enabled;
                        if (item == tsbCopy)
                        {
                            if (m_IsDaily == true)
                            {
                                newEnabled = usrDailyTasks1.CanCopy();
                            }
                            else
                            {
                                newEnabled = usrCompass1.CanCopy();
                            }
                        }

                        else if (item == tsbCut)
                        {
                            
                            if (m_IsDaily == true)
                            {
                                newEnabled = usrDailyTasks1.CanCut();
                            }
                            else
                            {
                                newEnabled = usrCompass1.CanCut();
                            }
                        }

                        else if (item == tsbDelete)
                        {
                            if (m_IsDaily == true)
                            {
                                newEnabled = usrDailyTasks1.CanDelete();
                            }
                            else
                            {
                                newEnabled = usrCompass1.CanDelete();
                            }
                        }

                        else if (item == tsbPaste)
                        {
                            if (m_IsDaily == true)
                            {
                                newEnabled = usrDailyTasks1.CanPaste();
                            }
                            else
                            {
                                newEnabled = usrCompass1.CanPaste();
                            }
                        }
                        // Returns after the first change, so at most one button changes per idle
                        // event; the rest catch up on later idle events.
                        if (enabled != newEnabled)
                        {
                            item.Enabled = newEnabled;
                            return;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Same restore-then-save logic as splitContainer2, but the daily task grids are realigned
        /// after every move, including the first.
        /// </summary>
        private void splitContainer1_SplitterMoved(object sender, SplitterEventArgs e)
        {
            if (start)
            {
                start = false;
                splitContainer1.SplitterDistance = NordeRixSuiteAddIn.HelperClasses.RegistryHelper.GetIntUserValue("WeeklyPlanningCompassSplit", 500);
            }
            else
            {
                if (!Constants.stopResizingCompass)
                    NordeRixSuiteAddIn.HelperClasses.RegistryHelper.SetIntUserValue("WeeklyPlanningCompassSplit", splitContainer1.SplitterDistance);
            }
            usrDailyTasks1.AlignGrids();
        }

        /// <summary>
        /// Hides the combo, then reloads only if its text holds a date. Empty text, such as after
        /// the null button, leaves the calendar and tasks unchanged. The text is read with
        /// DateTime.Parse, so it must be parseable in the current culture.
        /// </summary>
        private void calendarCombo1_CloseUp(object sender, EventArgs e)
        {
            calendarCombo1.DroppedDown = false;
            calendarCombo1.Visible = false;
            this.calendarCombo1.DropDownCalendar.Update();

            if (calendarCombo1.Text != "")
            {
                usrCalendar1.AddDates(DateTime.Parse(calendarCombo1.Text));
                usrCalendar1.GetScheduleData();
                usrCalendar1.SetScheduler();
                tsbLabel.Text = usrCalendar1.tsbLabelValue;

                usrDailyTasks1.ControlCurrentDate = DateTime.Parse(calendarCombo1.Text);
                
                //Align the grids
                bCloseUp = true;
                // Alignment is deferred: timer1 has a 500 ms interval, so AlignGrids runs about
                // half a second after the reload.
                timer1.Enabled = true;
                dtcalClick = DateTime.Parse(calendarCombo1.Text);

            }
        }

        /// <summary>
        /// Set only by CloseUp; lets timer1_Tick act only when an alignment was requested.
        /// </summary>
        bool bCloseUp = false;
        /// <summary>
        /// Stops the timer and clears the flag before aligning, so each CloseUp produces one
        /// AlignGrids call.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (bCloseUp == true)
            {
                timer1.Enabled = false;
                bCloseUp = false;
                usrDailyTasks1.AlignGrids();
            }
        }

        /// <summary>
        /// Focus entering the daily tasks routes later toolbar commands and idle checks to that
        /// control.
        /// </summary>
        private void usrDailyTasks1_Enter(object sender, EventArgs e)
        {
            usr = "D";
            m_IsDaily = true;
        }
        
        /// <summary>
        /// Focus entering the compass routes later toolbar commands and idle checks to the compass.
        /// </summary>
        private void usrCompass1_Enter(object sender, EventArgs e)
        {
            usr = "C";
            m_IsDaily = false;
        }
	}
}
