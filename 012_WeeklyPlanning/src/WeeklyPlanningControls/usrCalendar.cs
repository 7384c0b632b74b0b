/*
 * Shows one week of the default Outlook calendar folder in a Janus schedule control and turns user
 * gestures into changes on the Outlook items. GetScheduleData rebuilds every on-screen entry from
 * a folder query over the seven days starting at dtStartDate, which AddDates works out from the
 * configured first weekday. Navigation, view changes and most edits end by calling it, either
 * directly or through timer1. New items come from NewSchedule and are either saved at once or
 * shown in an Outlook inspector; timer2 or timer1 then polls until the user saves and adds the
 * entry or reloads the week. Shared fields such as aptSelectedAppoinment, oAptTask and the
 * captured drag times carry state from one mouse, drag, menu or scheduler event to the next. View
 * preferences are kept in per-user registry values, and Outlook's own calendar options supply the
 * work days and work hours.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Janus.Windows.Schedule;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteAddIn;
using Garviria.Data;
using Garviria.Common;
using System.Collections;
using OutlookClassLibraries;
using Garviria.Mapi;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

namespace WeeklyPlanning.WeeklyPlanningControls
{
    /// <summary>
    /// Reports back to its host through events: DateHoursChangeEvent for view and week changes,
    /// CalenderDragItemEvent for drags that start here, and DataDropedEvent or GoalsDropedEvent for
    /// drops that come from other panels.
    /// </summary>
    public class usrCalendar : System.Windows.Forms.UserControl
    {
        #region Declarations
        /// <summary>
        /// Appointment last targeted by a click, right-click or drag. The open, print, delete, drop
        /// and recurrence-removal handlers all act on it, and it is null when a right-click lands
        /// on an empty slot.
        /// </summary>
        ScheduleAppointment aptSelectedAppoinment = null;

        /// <summary>
        /// Raised with the shared weekValues instance whenever the week mode or date changes. It is
        /// invoked without a null check, so the host must subscribe before Load runs.
        /// </summary>
        public delegate void DateHoursChange(SetValues eSetValues);
        public event DateHoursChange DateHoursChangeEvent;

        /// <summary>
        /// Raised from DragEnter with the dragged appointment's text and start day when a drag
        /// begins inside the calendar.
        /// </summary>
        public delegate void CalenderDragItem(string eDragItem, DateTime dtDeadLine);
        public event CalenderDragItem CalenderDragItemEvent;

        /// <summary>
        /// DataDropedEvent fires after an external drop whose DragFrom value is "compass".
        /// </summary>
        public delegate void DataDroped();
        public event DataDroped DataDropedEvent, LostFocusEvent;

        /// <summary>
        /// GoalsDropedEvent fires with the drop day when DragFrom is "goals".
        /// </summary>
        public delegate void DataDropedDate(DateTime dtDeadLine);
        public event DataDropedDate GoalsDropedEvent;

        DateTime m_dtCurrentDate = new DateTime(4501, 1, 1);
        /// <summary>
        /// Original start and end of the appointment being dragged, captured in AppointmentDrag. A
        /// declined drop into the past uses them to put the appointment back, and fnDragnDrop
        /// compares them with the new times to see what moved.
        /// </summary>
        DateTime dtaptStartDate = DateTime.Now.Date;
        DateTime dtaptEndDate = DateTime.Now.Date;
        /// <summary>
        /// strDragFrom names the panel an incoming drop came from; DragDrop trims it and compares
        /// it with fixed names to decide which drop event to raise.
        /// </summary>
        String strtsbLableString = "", strDragFrom = "";
        /// <summary>
        /// One SetValues instance is reused for every DateHoursChangeEvent, so a handler that keeps
        /// the reference will see later updates.
        /// </summary>
        SetValues weekValues = new SetValues();
        public string tsbLabelValue
        { get { return strtsbLableString; } set { strtsbLableString = value; } }

        public string DragFrom
        { get { return strDragFrom; } set { strDragFrom = value; } }

        /// <summary>
        /// Helper over the default calendar folder that carries every lookup, query and item
        /// creation. It stays null if the constructor fails to create it.
        /// </summary>
        OutlookFolderHelper m_folderHelper = null;
        /// <summary>
        /// Subject for an item dragged in from another panel. It is set through DragItem before the
        /// drop and cleared after it, and DragDrop ignores an external drop while it is empty or
        /// blank.
        /// </summary>
        string strDragItem = "";
        public string DragItem
        { get { return strDragItem; } set { strDragItem = value; } }

        /// <summary>
        /// First day of the displayed week, set by AddDates; GetScheduleData queries from this day
        /// through six days later.
        /// </summary>
        DateTime dtStartDate = DateTime.Now.Date;
        DateTime dtDeletedDate = DateTime.Now.Date;

        Microsoft.Office.Interop.Outlook.RecurrencePattern aptRecurancePattern = null;

        bool isEdited = false;

        /// <summary>
        /// Outlook item that AddingAppointment copies into a new schedule entry; BindAppointment
        /// adds an entry and relies on this field being set first. GetScheduleData resets it to
        /// null at the start of every reload.
        /// </summary>
        Microsoft.Office.Interop.Outlook.AppointmentItem oAptTask = null;

        /// <summary>
        /// Original dates of recurrence exceptions collected in GetScheduleData; the
        /// AppointmentAdded handler deletes the matching occurrences and then clears the list.
        /// </summary>
        ArrayList arRectDate = new ArrayList();

        /// <summary>
        /// Number of work days found in Outlook's options, counted in SetScheduler.
        /// </summary>
        int iWorkWeek = 0;

        /// <summary>
        /// Set on Load; the recurrence-removal handler schedules a reload only after this is true.
        /// </summary>
        private bool bLoaded = false;

        /// <summary>
        /// isDroped limits DragOver to one effect update per drag. IsRecurringLoad asks timer1 for
        /// a full reload. bIsDragEnter marks a drag that began on an appointment in this calendar.
        /// isRecDeleted means arRectDate holds exception dates still to be applied.
        /// </summary>
        private bool isDroped = false, IsRecurringLoad = false, bIsDragEnter = false, isRecDeleted = false;
        /// <summary>
        /// ntaskItem is a new recurring item left open for the user, and timer1 reloads once
        /// Outlook reports it saved. taskItem is the last item NewSchedule created, which timer2
        /// watches.
        /// </summary>
        Microsoft.Office.Interop.Outlook.AppointmentItem ntaskItem = null;
        Microsoft.Office.Interop.Outlook.AppointmentItem taskItem = null;

        /// <summary>
        /// Recurrence choice dialog, reused for each delete of a recurring appointment.
        /// </summary>
        RecurranceOption frm = new RecurranceOption();
        /// <summary>
        /// Set by the RemovingRecurrentAppointment handler once it has taken charge of the Outlook
        /// side of a delete. The delete paths then skip DeleteScheduleData and reset the flag.
        /// </summary>
        bool isRecurranceDeleted;

        bool isAllDayEventDrag = false;
        #endregion

        #region Designer Declarations
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStripMenuItem mnuNewAppointment;
        private System.Windows.Forms.ToolStripMenuItem mnuNewAllDayEvent;
        private System.Windows.Forms.ToolStripMenuItem mnuNewMeetingRequest;
        private System.Windows.Forms.ToolStripSeparator mnuSeperator1;
        private System.Windows.Forms.ToolStripMenuItem mnuNewRecurringAppoinment;
        private System.Windows.Forms.ToolStripMenuItem mnuNewRecurringEvent;
        private System.Windows.Forms.ToolStripMenuItem mnuNewRecurringMeeting;
        private System.Windows.Forms.ToolStripSeparator mnuSeperator2;
        private System.Windows.Forms.ToolStripMenuItem mnuViewFullWeek;
        private System.Windows.Forms.ToolStripSeparator mnuSeperator3;
        private System.Windows.Forms.ToolStripMenuItem mnu60Minutes;
        private System.Windows.Forms.ToolStripMenuItem mnu30Minutes;
        private System.Windows.Forms.ToolStripMenuItem mnu15Minutes;
        private System.Windows.Forms.ToolStripMenuItem mnu10Minutes;
        private System.Windows.Forms.ToolStripMenuItem mnu5Minutes;
        private System.Windows.Forms.ToolStripSeparator mnuSeperator4;
        private System.Windows.Forms.ToolStripMenuItem mnu12Hours;
        private System.Windows.Forms.ToolStripMenuItem mnu24Hours;
        private System.Windows.Forms.ContextMenuStrip ctmDeleteOpenPrint;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem printToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem mnuViewWorkWeek;
        /// <summary>
        /// Janus schedule that displays the week. Every entry on it is rebuilt from Outlook and
        /// keyed by the item's global entry ID.
        /// </summary>
        private Janus.Windows.Schedule.Schedule myscheduler;
        /// <summary>
        /// timer1 polls for a full reload and timer2 polls until a newly created item is saved;
        /// both tick every 10 ms while enabled.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Timer timer2;
        #endregion

        #region Methods

        /// <summary>
        /// Creates the calendar folder helper before the controls are built. A failure is reported
        /// and construction goes on with m_folderHelper left null.
        /// </summary>
        public usrCalendar()
        {
            try
            {
                m_folderHelper = new OutlookFolderHelper(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderCalendar);
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "An error occurred while initializing the Calender folder helper.");
            }
            InitializeComponent();
        }
        #region Load form

        /// <summary>
        /// Restores the saved view settings, tells the host the week mode and date, then wires the
        /// menu handlers, loads the week, configures the view and applies Outlook's work hours. A
        /// stored hour format of 0 (never set) or 24 means 24-hour, and any other value gives
        /// 12-hour.
        /// </summary>
        void usrScheduler_Load(object sender, EventArgs e)
        {
            bLoaded = true;
            if ((RegistryHelper.GetIntUserValue("WeeklyPlanningCalendarView24Hours", 0) == 0) || (RegistryHelper.GetIntUserValue("WeeklyPlanningCalendarView24Hours", 0) == 24))
            {
                mnu24Hours.Checked = true;
                mnu12Hours.Checked = false;
                myscheduler.TimeFormat = Janus.Windows.Schedule.TimeFormat.Hours24;
            }
            else
            {
                myscheduler.TimeFormat = Janus.Windows.Schedule.TimeFormat.Hours12;
                mnu24Hours.Checked = false;
                mnu12Hours.Checked = true;
            }

            // Every interval item is unchecked first, so the switch below leaves exactly one
            // checked.
            mnu60Minutes.Checked = false;
            mnu30Minutes.Checked = false;
            mnu15Minutes.Checked = false;
            mnu10Minutes.Checked = false;
            mnu5Minutes.Checked = false;
            myscheduler.Interval = Interval.Minutes60;

            // Saved interval in minutes; any value other than 60, 30, 15, 10 or 5 falls back to
            // 60.
            switch (RegistryHelper.GetIntUserValue("WeeklyPlanningCalendarViewMinutes", 60))
            {
                case 60:
                    myscheduler.Interval = Interval.Minutes60;
                    mnu60Minutes.Checked = true;
                    break;
                case 30:
                    myscheduler.Interval = Interval.Minutes30;
                    mnu30Minutes.Checked = true;
                    break;
                case 15:
                    myscheduler.Interval = Interval.Minutes15;
                    mnu15Minutes.Checked = true;
                    break;
                case 10:
                    myscheduler.Interval = Interval.Minutes10;
                    mnu10Minutes.Checked = true;
                    break;
                case 5:
                    myscheduler.Interval = Interval.Minutes5;
                    mnu5Minutes.Checked = true;
                    break;
                default:
                    myscheduler.Interval = Interval.Minutes60;
                    mnu60Minutes.Checked = true;
                    break;
            }

            // 0, which is also the default, selects the work week and anything else the full week;
            // SetScheduler reads the checked item later.
            if (RegistryHelper.GetIntUserValue("WeeklyPlanningCalendarViewWorkWeek", 0) == 0)
            {
                mnuViewWorkWeek.Checked = true;
                mnuViewFullWeek.Checked = false;
            }
            else
            {
                mnuViewWorkWeek.Checked = false;
                mnuViewFullWeek.Checked = true;
            }

            weekValues.FullWeek = mnuViewFullWeek.Checked;
            weekValues.ControlCurrentDate = m_dtCurrentDate;
            DateHoursChangeEvent(weekValues);
            // The interval, hour-format and week-mode menu items get their click handlers here
            // rather than in InitializeComponent, so they are live only once the control has
            // loaded.
            AddHandlers();
            GetScheduleData();
            SetScheduler();
            GetStartEndHours();
        }

        /// <summary>
        /// Puts the schedule in week view. The work-day mask comes from Outlook's WorkDay option,
        /// and full-week mode replaces it with all seven days. Weeks receives the number of work
        /// days counted from the mask. Any error is swallowed and leaves the view as it was.
        /// </summary>
        public void SetScheduler()
        {
            try
            {
                myscheduler.View = Janus.Windows.Schedule.ScheduleView.DayWeekMonthView;
                myscheduler.Date = m_dtCurrentDate;
                myscheduler.FirstDayOfWeek = Common.GetFirstScheduleDayOfWeek();
                myscheduler.WorkWeek = GetWeekDays();
                // A flags value formats as comma-separated names, so the number of parts equals
                // the number of days set: a Monday to Friday mask gives "Monday, Tuesday,
                // Wednesday, Thursday, Friday" and iWorkWeek becomes 5.
                String[] sArray = GetWeekDays().ToString().Split(',');
                iWorkWeek = sArray.Length;
                myscheduler.Weeks = iWorkWeek;		
                if (mnuViewWorkWeek.Checked == true)
                {
                    mnuViewFullWeek.Checked = false;
                }
                else
                {
                    myscheduler.WorkWeek = DefaultWeekDays();
                }
                myscheduler.View = Janus.Windows.Schedule.ScheduleView.WorkWeekView;		
                myscheduler.FirstDayOfWeek = Common.GetFirstScheduleDayOfWeek();
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        /// <summary>
        /// The five interval items share one handler, as do the two hour items and the two week
        /// items; each handler tells its items apart by the sender.
        /// </summary>
        private void AddHandlers()
        {

            mnu60Minutes.Click += new EventHandler(mnuMinutes_Click);
            mnu30Minutes.Click += new EventHandler(mnuMinutes_Click);
            mnu15Minutes.Click += new EventHandler(mnuMinutes_Click);
            mnu10Minutes.Click += new EventHandler(mnuMinutes_Click);
            mnu5Minutes.Click += new EventHandler(mnuMinutes_Click);
            mnu12Hours.Click += new EventHandler(mnuHoursFormat_Click);
            mnu24Hours.Click += new EventHandler(mnuHoursFormat_Click);
            mnuViewFullWeek.Click += new EventHandler(mnuViewWeek_Click);
            mnuViewWorkWeek.Click += new EventHandler(mnuViewWeek_Click);
        }

        /// <summary>
        /// Sets dtStartDate to the configured first weekday on or before dt, stores dt as the
        /// current date and builds the toolbar label. It does not reload the data, so callers
        /// follow it with GetScheduleData. Errors are swallowed.
        /// </summary>
        public void AddDates(DateTime dt)
        {
            try
            {
                weekValues.FullWeek = mnuViewFullWeek.Checked;
                myscheduler.Dates.Clear();
                // intWeek maps the first-weekday name to 0 for Sunday through 6 for Saturday,
                // which matches DayOfWeek's numbering.
                int iStart = intWeek(Common.GetFirstScheduleDayOfWeek().ToString());
                int iDt = (int)dt.DayOfWeek;

                // With Monday (1) as the first day: for a Sunday (0), iStart > iDt, so the start
                // is dt - (7 - 1) = dt - 6, the previous Monday. For a Wednesday (3) the start is
                // dt - 2. A Monday is kept as it is.
                if (iStart > iDt)
                {
                    dtStartDate = dt.AddDays(-(7 - (iStart - iDt)));
                }
                else if (iStart == iDt)
                {
                    dtStartDate = dt;
                }
                else if (iDt > iStart)
                {
                    dtStartDate = dt.AddDays(-(iDt - iStart));
                }
                else
                {
                    dtStartDate = dt.AddDays(-iDt);
                }
                m_dtCurrentDate = dt;
                // The label always spans the start day and six days later, with abbreviated month
                // names, even when only work days are shown.
                tsbLabelValue = "Week of " + Month3Char(dtStartDate) + " " + dtStartDate.Day + " - " + Month3Char(dtStartDate.AddDays(6)) + " " + dtStartDate.AddDays(6).Day;
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Abbreviated month name in the current culture.
        /// </summary>
        private String Month3Char(DateTime dt)
        {
            return dt.ToString("MMM");
        }

        /// <summary>
        /// The menu item's text begins with the number of minutes, so "15 Minutes" yields 15. Text
        /// with no space, or with a prefix that is not a number, falls back to 60. The value is
        /// saved to the registry, which Load reads back, before it is applied.
        /// </summary>
        private void mnuMinutes_Click(object sender, EventArgs e)
        {
            mnu60Minutes.Checked = false;
            mnu30Minutes.Checked = false;
            mnu15Minutes.Checked = false;
            mnu10Minutes.Checked = false;
            mnu5Minutes.Checked = false;
            int iRemember;
            try { iRemember = Int32.Parse(sender.ToString().Substring(0, sender.ToString().IndexOf(" "))); }
            catch { iRemember = 60; }
            RegistryHelper.SetIntUserValue("WeeklyPlanningCalendarViewMinutes", iRemember);
            switch (iRemember)
            {
                case 60: myscheduler.Interval = Interval.Minutes60; mnu60Minutes.Checked = true; break;
                case 30: myscheduler.Interval = Interval.Minutes30; mnu30Minutes.Checked = true; break;
                case 15: myscheduler.Interval = Interval.Minutes15; mnu15Minutes.Checked = true; break;
                case 10: myscheduler.Interval = Interval.Minutes10; mnu10Minutes.Checked = true; break;
                case 5: myscheduler.Interval = Interval.Minutes5; mnu5Minutes.Checked = true; break;
                default: myscheduler.Interval = Interval.Minutes60; mnu60Minutes.Checked = true; break;
            }
        }

        /// <summary>
        /// Compares the clicked item's text with "12 Hours"; any other sender selects 24-hour. The
        /// registry stores 12 or 24, and Load reads it back.
        /// </summary>
        private void mnuHoursFormat_Click(object sender, EventArgs e)
        {
            mnu12Hours.Checked = false;
            mnu24Hours.Checked = false;
            if (sender.ToString() == "12 Hours")
            {
                myscheduler.TimeFormat = Janus.Windows.Schedule.TimeFormat.Hours12;
                mnu12Hours.Checked = true;
                RegistryHelper.SetIntUserValue("WeeklyPlanningCalendarView24Hours", 12);
            }
            else
            {
                myscheduler.TimeFormat = Janus.Windows.Schedule.TimeFormat.Hours24;
                mnu24Hours.Checked = true;
                RegistryHelper.SetIntUserValue("WeeklyPlanningCalendarView24Hours", 24);
            }
        }

        /// <summary>
        /// When the selection starts at midnight, meaning no time slot was picked, the item starts
        /// on the half hour after the current one. At 14:47, dt rounds down to 14:30 and the
        /// appointment runs 15:00 to 15:30; at 14:10 it runs 14:30 to 15:00.
        /// </summary>
        private void mnuNewAppointment_Click(object sender, EventArgs e)
        {
            if (myscheduler.SelectedDays.Start.TimeOfDay.ToString() == "00:00:00")
            {
                // Takes the current minute (0 to 59) from the formatted time. Below 30 it rounds
                // dt down to the hour; otherwise it rounds to the half hour.
                int iMinutes = System.Convert.ToInt16(System.DateTime.Now.ToString("min").Substring(0, System.DateTime.Now.ToString("min").Length - 2));
                DateTime dt;
                if (iMinutes < 30)
                {
                    dt = new System.DateTime(
                        System.DateTime.Now.Year,
                        System.DateTime.Now.Month,
                        System.DateTime.Now.Day,
                        System.DateTime.Now.Hour,
                        0,
                        0);
                }
                else
                {
                    dt = new System.DateTime(
                        System.DateTime.Now.Year,
                        System.DateTime.Now.Month,
                        System.DateTime.Now.Day,
                        System.DateTime.Now.Hour,
                        30,
                        0);
                }
                
                // The empty subject makes NewSchedule show the item in Outlook. timer2 is started
                // before returning so that the item is added once the user saves it.
                oAptTask = NewSchedule(dt.AddMinutes(30), dt.AddHours(1), false, false, false, "");
                timer2.Enabled = true;
                return;
            }
            else
            {
                oAptTask = NewSchedule(myscheduler.SelectedDays.Start, myscheduler.SelectedDays.End, false, false, false, "");
            }
            // timer2 waits until the user saves the new item in Outlook and then adds it to the
            // schedule.
            timer2.Enabled = true;
        }
     
        /// <summary>
        /// Flips between work week and full week based on the current check and saves 1 for full
        /// week or 0 for work week. It then recomputes the week, reconfigures the view, reloads and
        /// notifies the host.
        /// </summary>
        private void mnuViewWeek_Click(object sender, EventArgs e)
        {
            if (mnuViewWorkWeek.Checked)
            {
                mnuViewFullWeek.Checked = true;
                mnuViewWorkWeek.Checked = false;
                RegistryHelper.SetIntUserValue("WeeklyPlanningCalendarViewWorkWeek", 1);
            }
            else
            {
                mnuViewFullWeek.Checked = false;
                mnuViewWorkWeek.Checked = true;
                RegistryHelper.SetIntUserValue("WeeklyPlanningCalendarViewWorkWeek", 0);
            }
            AddDates(m_dtCurrentDate);
            SetScheduler();
            GetScheduleData();
            weekValues.FullWeek = mnuViewFullWeek.Checked;
            weekValues.ControlCurrentDate = m_dtCurrentDate;
            DateHoursChangeEvent(weekValues);
        }

        /// <summary>
        /// Opens the double-clicked item in Outlook and then refreshes its entry. An occurrence of
        /// a series has an empty key, so the master's key finds the Outlook item. A single item's
        /// on-screen copy is deleted and re-added by BindAppointment from the returned Outlook
        /// item. A recurring one is reloaded by timer1 instead, because its occurrences come from
        /// the pattern.
        /// </summary>
        private void myscheduler_AppointmentDoubleClick(object sender, AppointmentEventArgs e)
        {
            try
            {
                if (myscheduler.SelectedAppointments.Count == 1)
                {
                    ScheduleAppointment selAptmt = myscheduler.SelectedAppointments[0];
                    String entryId = "";
                    entryId = (e.Appointment.Key.ToString() == "") ? selAptmt.MasterAppointment.Key : selAptmt.Key;
                    // The on-screen times are passed back, but EditScheduleData writes them to
                    // Outlook only for non-recurring items.
                    oAptTask = EditScheduleData(selAptmt.StartTime, selAptmt.EndTime, entryId, true, false);
                    if (!selAptmt.IsRecurring)
                    { selAptmt.Delete(); if (oAptTask != null) { BindAppointment(); } }
                    if (selAptmt.IsRecurring == true)
                    {
                        isRecurranceDeleted = false;
                        timer1.Enabled = true;
                        IsRecurringLoad = true;
                    }
                }
            }
            catch (Exception ex)
            { Common.ReportErrorToGarviria(ex, "Exception in WeeklyPlanningControls/usrCalender/myscheduler_AppointmentDoubleClick"); }
        }

        /// <summary>
        /// Moves one week back: AddDates shifts dtStartDate by seven days, GetScheduleData reloads
        /// that range, and MovePrevious pages the control.
        /// </summary>
        public void picLeft_Click(object sender, EventArgs e)
        {
            AddDates(m_dtCurrentDate.AddDays(-7));
            GetScheduleData();
            myscheduler.MovePrevious();
        }

        /// <summary>
        /// Double-clicking empty space creates an item over the selected slots with no subject, so
        /// Outlook shows it for editing; timer2 adds it once it is saved.
        /// </summary>
        private void myscheduler_DoubleClick(object sender, EventArgs e)
        {
            oAptTask = NewSchedule(myscheduler.SelectedDays.Start, myscheduler.SelectedDays.End, false, false, false, "");
            timer2.Enabled = true;
        }

        private void myscheduler_Validated(object sender, EventArgs e)
        {
        }

        public void picRight_Click(object sender, EventArgs e)
        {
            AddDates(m_dtCurrentDate.AddDays(7));
            GetScheduleData();
            myscheduler.MoveNext();
        }

        /// <summary>
        /// Uses the same half-hour rounding as New Appointment but with the all-day flag. The
        /// all-day area is turned on first so the new event has somewhere to appear.
        /// </summary>
        private void mnuNewAllDayEvent_Click(object sender, EventArgs e)
        {
            myscheduler.ShowAllDayArea = true;
            if (myscheduler.SelectedDays.Start.TimeOfDay.ToString() == "00:00:00")
            {
                int iMinutes = System.Convert.ToInt16(System.DateTime.Now.ToString("min").Substring(0, System.DateTime.Now.ToString("min").Length - 2));
                DateTime dt;
                if (iMinutes < 30)
                {
                    dt = new System.DateTime(
                        System.DateTime.Now.Year,
                        System.DateTime.Now.Month,
                        System.DateTime.Now.Day,
                        System.DateTime.Now.Hour,
                        0,
                        0);
                }
                else
                {
                    dt = new System.DateTime(
                        System.DateTime.Now.Year,
                        System.DateTime.Now.Month,
                        System.DateTime.Now.Day,
                        System.DateTime.Now.Hour,
                        30,
                        0);
                }
                oAptTask = NewSchedule(dt.AddMinutes(30), dt.AddHours(1), true, false, false, "");
            }
            else
            {
                oAptTask = NewSchedule(myscheduler.SelectedDays.Start, myscheduler.SelectedDays.End, true, false, false, "");
            }
            timer2.Enabled = true;
        }
        
        /// <summary>
        /// Uses the same timing rules as New Appointment; the meeting flag makes NewSchedule set
        /// the meeting status.
        /// </summary>
        private void mnuNewMeetingRequest_Click(object sender, EventArgs e)
        {
            if (myscheduler.SelectedDays.Start.TimeOfDay.ToString() == "00:00:00")
            {
                int iMinutes = System.Convert.ToInt16(System.DateTime.Now.ToString("min").Substring(0, System.DateTime.Now.ToString("min").Length - 2));
                DateTime dt;
                if (iMinutes < 30)
                {
                    dt = new System.DateTime(
                        System.DateTime.Now.Year,
                        System.DateTime.Now.Month,
                        System.DateTime.Now.Day,
                        System.DateTime.Now.Hour,
                        0,
                        0);
                }
                else
                {
                    dt = new System.DateTime(
                        System.DateTime.Now.Year,
                        System.DateTime.Now.Month,
                        System.DateTime.Now.Day,
                        System.DateTime.Now.Hour,
                        30,
                        0);
                }
                oAptTask = NewSchedule(dt.AddMinutes(30), dt.AddHours(1), false, true, false, "");
            }
            else
            {
                oAptTask = NewSchedule(myscheduler.SelectedDays.Start, myscheduler.SelectedDays.End, false, true, false, "");
            }
            timer2.Enabled = true;
        }

        /// <summary>
        /// Creates a recurring item and opens Outlook's recurrence dialog on it. The returned item
        /// is not kept in oAptTask. NewSchedule stores it in ntaskItem, and timer1 reloads the week
        /// once it is saved.
        /// </summary>
        private void mnuNewRecurringAppoinment_Click(object sender, EventArgs e)
        {
            if (myscheduler.SelectedDays.Start.TimeOfDay.ToString() == "00:00:00")
            {
                int iMinutes = System.Convert.ToInt16(System.DateTime.Now.ToString("min").Substring(0, System.DateTime.Now.ToString("min").Length - 2));
                DateTime dt;
                if (iMinutes < 30)
                {
                    dt = new System.DateTime(
                        System.DateTime.Now.Year,
                        System.DateTime.Now.Month,
                        System.DateTime.Now.Day,
                        System.DateTime.Now.Hour,
                        0,
                        0);
                }
                else
                {
                    dt = new System.DateTime(
                        System.DateTime.Now.Year,
                        System.DateTime.Now.Month,
                        System.DateTime.Now.Day,
                        System.DateTime.Now.Hour,
                        30,
                        0);
                }
                NewSchedule(dt.AddMinutes(30), dt.AddHours(1), false, false, true, "");
            }
            else
            {
                NewSchedule(myscheduler.SelectedDays.Start, myscheduler.SelectedDays.End, false, false, true, "");
            }
            timer1.Enabled = true;
        }

        /// <summary>
        /// Chooses the context menu before it opens. A right-click in the content area gets the
        /// Open/Print/Delete menu and remembers the appointment under the cursor, which is null
        /// over an empty slot. A right-click anywhere else gets the create-and-view menu. Any other
        /// button remembers the first selected appointment for a later drag or delete.
        /// </summary>
        private void myscheduler_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                if (myscheduler.HitTest(e.X, e.Y) == Janus.Windows.Schedule.HitTest.ContentArea)
                {
                    aptSelectedAppoinment = myscheduler.GetAppointmentAt(e.X, e.Y);
                    myscheduler.ContextMenuStrip = ctmDeleteOpenPrint;
                }
                else
                {
                    myscheduler.ContextMenuStrip = contextMenuStrip1;
                }
            }
            else
            {
                if (myscheduler.SelectedAppointments.Count != 0)
                { aptSelectedAppoinment = myscheduler.SelectedAppointments[0]; }
            }
        }

        /// <summary>
        /// Opens the remembered appointment in Outlook and then refreshes it. A recurring item, or
        /// one whose recurrence changed in the dialog, gets a full reload; otherwise its old entry
        /// is deleted from the schedule. Recurring, online-meeting and all-day items are then
        /// reloaded by timer1, and any other item is re-added through BindAppointment. An exception
        /// also ends in a timer1 reload.
        /// </summary>
        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (aptSelectedAppoinment != null)
                {
                    ScheduleAppointment selAptmt = aptSelectedAppoinment;
                    if (selAptmt.Key.ToString() == "")
                    { oAptTask = EditScheduleData(selAptmt.StartTime, selAptmt.EndTime, selAptmt.MasterAppointment.Key, true, false); }
                    else
                    { oAptTask = EditScheduleData(selAptmt.StartTime, selAptmt.EndTime, selAptmt.Key, true, false); }
                    if (oAptTask.Subject == null)
                    {

                    }
                    else
                    {
                        if (oAptTask.IsRecurring)
                        {
                            GetScheduleData();
                        }
                        else if (oAptTask.IsRecurring != selAptmt.IsRecurring)
                        {
                            GetScheduleData();
                        }
                        else
                        {
                            selAptmt.Delete();
                        }
                        if (oAptTask.IsRecurring || oAptTask.IsOnlineMeeting || oAptTask.AllDayEvent)
                        {
                            timer1.Enabled = true;
                            IsRecurringLoad = true;
                        }
                        else
                        {
                            if (oAptTask != null) { BindAppointment(); }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                timer1.Enabled = true;
                IsRecurringLoad = true;
            }
        }

        /// <summary>
        /// Prints the Outlook item behind the remembered appointment, using the master item for a
        /// series. An empty key makes PrintScheduleData return without printing.
        /// </summary>
        private void printToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (aptSelectedAppoinment != null)
            {
                ScheduleAppointment selAptmt = aptSelectedAppoinment;
                if (selAptmt.IsRecurring)
                {
                    PrintScheduleData(selAptmt.MasterAppointment.Key);
                }
                else
                {
                    PrintScheduleData(selAptmt.Key);
                }
            }
        }

        /// <summary>
        /// Removes the remembered appointment from the schedule first. If the
        /// RemovingRecurrentAppointment handler has already set isRecurranceDeleted, the Outlook
        /// side is handled, and only the flag reset and a reload remain. Otherwise
        /// DeleteScheduleData deletes the Outlook item; for an occurrence of a series it deletes
        /// only that occurrence, as the schedule does when the handler leaves the removal to it.
        /// </summary>
        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (aptSelectedAppoinment != null)
                {
                    ScheduleAppointment selAptmt = aptSelectedAppoinment;
                    DateTime dtStart = selAptmt.StartTime;
                    String entryId = "";
                    // An empty key marks an occurrence of a series, so the master's key identifies
                    // the Outlook item.
                    entryId = (selAptmt.Key.ToString() == "") ? selAptmt.MasterAppointment.Key : selAptmt.Key;
                    selAptmt.Delete();
                    if (!isRecurranceDeleted) { DeleteScheduleData(entryId, false, dtStart); }
                    else { isRecurranceDeleted = false; timer1.Enabled = true; IsRecurringLoad = true; }
                }
            }
            catch (Exception ex) { }
        }

        #region myscheduler Events

        /// <summary>
        /// Fills a new schedule entry from oAptTask when one is pending, so an entry added with
        /// only a start time, as BindAppointment does, takes the Outlook item's subject, body,
        /// entry ID, reminder, all-day flag and times. If there is no pending item, or its subject
        /// is null, the entry keeps what it was given.
        /// </summary>
        private void myscheduler_AddingAppointment(object sender, AddAppointmentEventArgs e)
        {
            if (oAptTask == null || oAptTask.Subject == null)
            {
            }
            else
            {
                isEdited = true;
                e.Appointment.Text = oAptTask.Subject;
                e.Appointment.Description = oAptTask.Body;
                e.Appointment.Key = oAptTask.EntryID;
                e.Appointment.Reminder.Enabled = oAptTask.ReminderSet;
                e.Appointment.AllDayEvent = oAptTask.AllDayEvent;
                e.Appointment.EndTime = oAptTask.End;
                e.Appointment.StartTime = oAptTask.Start;
                isEdited = false;
            }
        }

        /// <summary>
        /// Maps Outlook recurrence types to the schedule's equivalents; any type not listed becomes
        /// YearNth.
        /// </summary>
        private Janus.Windows.Schedule.RecurrenceType fnRecurranceType(Microsoft.Office.Interop.Outlook.OlRecurrenceType olRecurrenceType)
        {
            switch (olRecurrenceType)
            {
                case OlRecurrenceType.olRecursDaily: return RecurrenceType.Daily;
                case OlRecurrenceType.olRecursMonthly: return RecurrenceType.Monthly;
                case OlRecurrenceType.olRecursYearly: return RecurrenceType.Yearly;
                case OlRecurrenceType.olRecursWeekly: return RecurrenceType.Weekly;
                case OlRecurrenceType.olRecursMonthNth: return RecurrenceType.MonthNth;
                default: return RecurrenceType.YearNth;
            }
        }

        /// <summary>
        /// Copies an Outlook day mask into a schedule day-flag set one day at a time, so only the
        /// seven days carry over. An empty mask gives 0, which the caller compares with None before
        /// using the result.
        /// </summary>
        private Janus.Windows.Schedule.ScheduleDayOfWeek GetScheduleDayOfWeek(Microsoft.Office.Interop.Outlook.OlDaysOfWeek daysOfWeek)
        {
            Janus.Windows.Schedule.ScheduleDayOfWeek scheduleDayOfWeek = 0;
            if (((daysOfWeek) & OlDaysOfWeek.olSunday) == OlDaysOfWeek.olSunday)
            {
                scheduleDayOfWeek |= Janus.Windows.Schedule.ScheduleDayOfWeek.Sunday;
            }
            if (((daysOfWeek) & OlDaysOfWeek.olMonday) == OlDaysOfWeek.olMonday)
            {
                scheduleDayOfWeek |= Janus.Windows.Schedule.ScheduleDayOfWeek.Monday;
            }
            if (((daysOfWeek) & OlDaysOfWeek.olTuesday) == OlDaysOfWeek.olTuesday)
            {
                scheduleDayOfWeek |= Janus.Windows.Schedule.ScheduleDayOfWeek.Tuesday;
            }
            if (((daysOfWeek) & OlDaysOfWeek.olWednesday) == OlDaysOfWeek.olWednesday)
            {
                scheduleDayOfWeek |= Janus.Windows.Schedule.ScheduleDayOfWeek.Wednesday;
            }
            if (((daysOfWeek) & OlDaysOfWeek.olThursday) == OlDaysOfWeek.olThursday)
            {
                scheduleDayOfWeek |= Janus.Windows.Schedule.ScheduleDayOfWeek.Thursday;
            }
            if (((daysOfWeek) & OlDaysOfWeek.olFriday) == OlDaysOfWeek.olFriday)
            {
                scheduleDayOfWeek |= Janus.Windows.Schedule.ScheduleDayOfWeek.Friday;
            }
            if (((daysOfWeek) & OlDaysOfWeek.olSaturday) == OlDaysOfWeek.olSaturday)
            {
                scheduleDayOfWeek |= Janus.Windows.Schedule.ScheduleDayOfWeek.Saturday;
            }
            return scheduleDayOfWeek;
        }
         
       /// <summary>
       /// Handles both kinds of drop. If no drag began on an appointment here (bIsDragEnter false),
       /// the drop came from another panel: a 30-minute item titled with DragItem is created at the
       /// drop time, all-day when it lands on the all-day area, and the source panel is notified.
       /// Otherwise fnDragnDrop writes the move of an existing appointment to Outlook. A drop on a
       /// day before today asks for confirmation first.
       /// </summary>
       private void myscheduler_DragDrop(object sender, DragEventArgs e)
        {
            // Clears the DragOver guard so that the next drag sets its effect again.
            isDroped = false;
            if (bIsDragEnter == false)
            {
                if (strDragItem.Trim() != "")
                {
                    // The scheduler fills this control from its origin, so these client
                    // coordinates also serve the scheduler's GetDateTimeAt and HitTest.
                    System.Drawing.Point p1 = this.PointToClient(new System.Drawing.Point(e.X, e.Y));
                    DateTime dt = myscheduler.GetDateTimeAt(p1);
                    if (dt.Date < System.DateTime.Now.Date)
                    {
                        if (System.Windows.Forms.MessageBox.Show("Are you sure you want to schedule this item on a date that is in the past?",
                         "Calender", System.Windows.Forms.MessageBoxButtons.YesNo).Equals(System.Windows.Forms.DialogResult.Yes))
                        {
                            if (myscheduler.HitTest(p1.X, p1.Y) == Janus.Windows.Schedule.HitTest.AllDayArea)
                            {
                                // Because a subject is given, NewSchedule saves the item at once
                                // instead of showing it; timer2 then adds it to the schedule.
                                oAptTask = NewSchedule(dt.AddHours(0), dt.AddMinutes(30), true, false, false, strDragItem);
                            }
                            else
                            {
                                oAptTask = NewSchedule(dt.AddHours(0), dt.AddMinutes(30), false, false, false, strDragItem);
                            }
                            timer2.Enabled = true;
                            if (strDragFrom.Trim().Equals("compass"))
                            {
                                DataDropedEvent();
                            }
                            if (strDragFrom.Trim().Equals("goals"))
                            {
                                GoalsDropedEvent(dt.Date);
                            }
                        }
                    }
                    else
                    {
                        if (myscheduler.HitTest(p1.X, p1.Y) == Janus.Windows.Schedule.HitTest.AllDayArea)
                        {
                            oAptTask = NewSchedule(dt, dt.AddMinutes(30), true, false, false, strDragItem);
                        }
                        else
                        {
                            oAptTask = NewSchedule(dt, dt.AddMinutes(30), false, false, false, strDragItem);
                        }
                        timer2.Enabled = true;
                        if (strDragFrom.Trim().Equals("compass"))
                        {
                            DataDropedEvent();
                        }
                        if (strDragFrom.Trim().Equals("goals"))
                        {
                            GoalsDropedEvent(dt.Date);
                        }
                    }
                    // Cleared so that a later drop without a new DragItem is ignored.
                    strDragItem = "";
                }
            }
            else
            {
                try
                {
                    Point p1 = this.PointToClient(new Point(e.X, e.Y));
                    DateTime dt = myscheduler.GetDateTimeAt(p1);
                    if (dt.Date < System.DateTime.Now.Date)
                    {
                        if (System.Windows.Forms.MessageBox.Show("Are you sure you want to schedule this item on a date that is in the past?",
                            "Calender", System.Windows.Forms.MessageBoxButtons.YesNo).Equals(System.Windows.Forms.DialogResult.Yes))
                        {
                            fnDragnDrop(p1);
                        }
                        else
                        {
                            // When the user declines, a recurring appointment is restored by
                            // reloading the week, and a single one gets back the times captured
                            // when the drag started.
                            if (aptSelectedAppoinment.IsRecurring)
                            {
                                timer1.Enabled = true;
                                IsRecurringLoad = true;
                            }
                            else
                            {
                                aptSelectedAppoinment.EndTime = dtaptEndDate;
                                aptSelectedAppoinment.StartTime = dtaptStartDate;
                            }
                            bIsDragEnter = false;
                        }
                    }
                    else
                    {
                        fnDragnDrop(p1);
                    }
                    // Reset after every internal drop, whether or not the move was applied.
                    OutlookClassLibraries.Constants.DAILYTASKENTRY_ID = "";
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Writes an in-calendar move to Outlook. aptSelectedAppoinment already carries the new
        /// times, and dtaptStartDate/dtaptEndDate hold the old ones. A recurring series is never
        /// moved as a whole: the affected occurrence is deleted, a separate single appointment is
        /// created at the new place, and timer1 reloads. A single appointment is updated in place
        /// and saved.
        /// </summary>
        private void fnDragnDrop(System.Drawing.Point p1)
        {
            ScheduleAppointment oAptSelected = aptSelectedAppoinment;
            String entryId = "";
            entryId = (oAptSelected.Key.ToString() == "") ? oAptSelected.MasterAppointment.Key : oAptSelected.Key;
            Microsoft.Office.Interop.Outlook.AppointmentItem item = m_folderHelper.GetItemByID(entryId) as Microsoft.Office.Interop.Outlook.AppointmentItem;
            if (item.IsRecurring)
            {
                // Times are compared as short-time text and dates as short-date text, so
                // differences under a minute are ignored. The original occurrence is deleted for a
                // non-all-day item when both ends moved on the same day, when only the start moved,
                // when it moved to another day, or when nothing moved. For example, Tue
                // 9:00–10:00 dropped on Wed
                // 9:00–10:00 matches the date clause.
                if (!item.AllDayEvent &&
                    ((DateTime.Parse(aptSelectedAppoinment.StartTime.ToString("t")) != DateTime.Parse(dtaptStartDate.ToString("t")) && DateTime.Parse(aptSelectedAppoinment.EndTime.ToString("t")) != DateTime.Parse(dtaptEndDate.ToString("t")) && DateTime.Parse(aptSelectedAppoinment.StartTime.ToString("d")) == DateTime.Parse(dtaptStartDate.ToString("d")))
                    || DateTime.Parse(aptSelectedAppoinment.StartTime.ToString("d")) != DateTime.Parse(dtaptStartDate.ToString("d"))
                    || (DateTime.Parse(aptSelectedAppoinment.StartTime.ToString("t")) != DateTime.Parse(dtaptStartDate.ToString("t")) && DateTime.Parse(aptSelectedAppoinment.EndTime.ToString("t")) == DateTime.Parse(dtaptEndDate.ToString("t")))
                    || (DateTime.Parse(aptSelectedAppoinment.StartTime.ToString("t")) == DateTime.Parse(dtaptStartDate.ToString("t")) && DateTime.Parse(aptSelectedAppoinment.EndTime.ToString("t")) == DateTime.Parse(dtaptEndDate.ToString("t")) && DateTime.Parse(aptSelectedAppoinment.StartTime.ToString("d")) == DateTime.Parse(dtaptStartDate.ToString("d")))))
                {
                 DeleteScheduleData(entryId, false, dtaptStartDate);
                }
                // When the start changed and the end stayed the same, the new item lasts 30
                // minutes from the new start, and the original occurrence is deleted above.
                if (DateTime.Parse(aptSelectedAppoinment.StartTime.ToString("t")) != DateTime.Parse(dtaptStartDate.ToString("t")) && DateTime.Parse(aptSelectedAppoinment.EndTime.ToString("t")) == DateTime.Parse(dtaptEndDate.ToString("t")))
                {
                    oAptTask = NewSchedule(oAptSelected.StartTime, oAptSelected.StartTime.AddMinutes(30), false, false, false, oAptSelected.Text);
                }
                else
                { 
                // A drop on a day header gives a one-hour item at the new start; a drop anywhere
                // else keeps the dragged start and end.
                if (myscheduler.HitTest(p1.X, p1.Y) == Janus.Windows.Schedule.HitTest.DayHeaders)
                {
                    oAptTask = NewSchedule(oAptSelected.StartTime, oAptSelected.StartTime.AddHours(1), false, false, false, oAptSelected.Text);
                }
                else
                {
                    oAptTask = NewSchedule(oAptSelected.StartTime, oAptSelected.EndTime, false, false, false, oAptSelected.Text);
                }
                }
                timer1.Enabled = true;
                IsRecurringLoad = true;
            }
            else
            {
                // A single item takes the entry's subject and new start. It becomes all-day only
                // when exactly one appointment is selected and the drop lands on the all-day area.
                // A header drop gives one hour and forces a reload.
                item.Subject = oAptSelected.Text;
                item.Start = oAptSelected.StartTime;
                if (myscheduler.HitTest(p1.X, p1.Y) == Janus.Windows.Schedule.HitTest.AllDayArea)
                {
                    if (myscheduler.SelectedAppointments.Count == 1)
                    {
                        item.AllDayEvent = true;
                    }
                }
                else if (myscheduler.HitTest(p1.X, p1.Y) == Janus.Windows.Schedule.HitTest.DayHeaders)
                {
                    item.End = oAptSelected.StartTime.AddHours(1);
                    item.AllDayEvent = false;
                    timer1.Enabled = true;
                    IsRecurringLoad = true;
                }
                else
                {
                    item.End = oAptSelected.EndTime;
                    item.AllDayEvent = false;
                }

                item.Save();
                isAllDayEventDrag = false;
                aptSelectedAppoinment=null;
            }
            bIsDragEnter = false;
            Connect.CleanlyReleaseComObject(item);
        }

        /// <summary>
        /// Sets the effect only on the first DragOver of each drag; DragDrop clears isDroped again.
        /// A selected appointment that is both all-day and recurring is copied, and everything else
        /// is moved.
        /// </summary>
        private void myscheduler_DragOver(object sender, DragEventArgs e)
        {
            if (isDroped == false)
            {
                isDroped = true;
                if (myscheduler.SelectedAppointments.Count != 0)
                {
                    if ((myscheduler.SelectedAppointments[0].AllDayEvent) && (myscheduler.SelectedAppointments[0].IsRecurring))
                    {
                        e.Effect = DragDropEffects.Copy;
                    }
                    else
                    {
                        e.Effect = DragDropEffects.Move;
                    }
                }
                else
                {
                    e.Effect = DragDropEffects.Move;
                }
            }
        }

        private void myscheduler_AppointmentDropped(object sender, AppointmentEventArgs e)
        {
        }

        private void myscheduler_AppointmentChanged(object sender, AppointmentChangeEventArgs e)
        {
        }

        /// <summary>
        /// The Delete key (key code 46) removes the first selected appointment under the same rules
        /// as the Delete menu item, except that no reload is scheduled here when the recurrence
        /// handler has taken charge.
        /// </summary>
        private void myscheduler_KeyUp(object sender, KeyEventArgs e)
        {
            if (myscheduler.SelectedAppointments.Count == 0)
                return;
            if (e.KeyValue.Equals(46))
            {
                ScheduleAppointment selAptmt = myscheduler.SelectedAppointments[0];
                DateTime dtStart = selAptmt.StartTime;
                String entryId = "";
                entryId = (selAptmt.Key.ToString() == "") ? selAptmt.MasterAppointment.Key : selAptmt.Key;
                selAptmt.Delete();
                if (!isRecurranceDeleted) { DeleteScheduleData(entryId, false, dtStart); }
                else { isRecurranceDeleted = false; }
                // Forgotten afterwards so that later menu commands do not act on the removed
                // appointment.
                aptSelectedAppoinment = null;
            }
        }

        /// <summary>
        /// Remembers the appointment only when exactly one is selected; with none or several, the
        /// previous value stays.
        /// </summary>
        private void myscheduler_Click(object sender, EventArgs e)
        {
            if (myscheduler.SelectedAppointments.Count == 1)
            { aptSelectedAppoinment = myscheduler.SelectedAppointments[0]; }
        }

        /// <summary>
        /// Recurring all-day event: both the all-day and recurrence flags are passed, and the
        /// timing rules match New Appointment.
        /// </summary>
        private void mnuNewRecurringEvent_Click(object sender, EventArgs e)
        {
            if (myscheduler.SelectedDays.Start.TimeOfDay.ToString() == "00:00:00")
            {
                int iMinutes = System.Convert.ToInt16(System.DateTime.Now.ToString("min").Substring(0, System.DateTime.Now.ToString("min").Length - 2));
                DateTime dt;
                if (iMinutes < 30)
                {
                    dt = new System.DateTime(
                        System.DateTime.Now.Year,
                        System.DateTime.Now.Month,
                        System.DateTime.Now.Day,
                        System.DateTime.Now.Hour,
                        0,
                        0);
                }
                else
                {
                    dt = new System.DateTime(
                        System.DateTime.Now.Year,
                        System.DateTime.Now.Month,
                        System.DateTime.Now.Day,
                        System.DateTime.Now.Hour,
                        30,
                        0);
                }
                oAptTask = NewSchedule(dt.AddMinutes(30), dt.AddHours(1), true, false, true, "");
            }
            else
            {
                oAptTask = NewSchedule(myscheduler.SelectedDays.Start, myscheduler.SelectedDays.End, true, false, true, "");
            }
            timer1.Enabled = true;
        }

        /// <summary>
        /// Recurring meeting: both the meeting and recurrence flags are passed, and timer1 reloads
        /// once the item is saved.
        /// </summary>
        private void mnuNewRecurringMeeting_Click(object sender, EventArgs e)
        {
            if (myscheduler.SelectedDays.Start.TimeOfDay.ToString() == "00:00:00")
            {
                int iMinutes = System.Convert.ToInt16(System.DateTime.Now.ToString("min").Substring(0, System.DateTime.Now.ToString("min").Length - 2));
                DateTime dt;
                if (iMinutes < 30)
                {
                    dt = new System.DateTime(
                        System.DateTime.Now.Year,
                        System.DateTime.Now.Month,
                        System.DateTime.Now.Day,
                        System.DateTime.Now.Hour,
                        0,
                        0);
                }
                else
                {
                    dt = new System.DateTime(
                        System.DateTime.Now.Year,
                        System.DateTime.Now.Month,
                        System.DateTime.Now.Day,
                        System.DateTime.Now.Hour,
                        30,
                        0);
                }
                oAptTask = NewSchedule(dt.AddMinutes(30), dt.AddHours(1), false, true, true, "");
            }
            else
            {
                oAptTask = NewSchedule(myscheduler.SelectedDays.Start, myscheduler.SelectedDays.End, false, true, true, "");
            }
            timer1.Enabled = true;
        }

        /// <summary>
        /// A drag that starts with exactly one appointment selected is treated as an internal move;
        /// a drag from another panel (its rows come as an object array) never is, whatever is
        /// selected here. The host gets the appointment's text and day, and DragDrop later takes
        /// the fnDragnDrop path. Errors, including one from a missing subscriber, are swallowed.
        /// </summary>
        private void myscheduler_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                bIsDragEnter = myscheduler.SelectedAppointments.Count == 1 && !e.Data.GetDataPresent(typeof(object[]));
                if (bIsDragEnter)
                {
                    CalenderDragItemEvent(myscheduler.SelectedAppointments[0].Text, myscheduler.SelectedAppointments[0].StartTime.Date);
                }
            }
            catch (Exception ex)
            {

            }
        }
        #endregion
        #endregion

        #region Retrive and Manage Scheduler Objects

        /// <summary>
        /// Rebuilds every schedule entry for the seven days starting at dtStartDate from a query on
        /// the Outlook calendar folder. Each row becomes an entry keyed by its global entry ID.
        /// Recurring rows also load the Outlook item to copy its pattern and exception dates. A
        /// failure is reported, and the entries added before it stay.
        /// </summary>
        public void GetScheduleData()
        {
            SqlQueryWithParameters sqlContacts;
            try
            {
                // Clearing oAptTask and the exception list first keeps any pending item and stale
                // exception dates out of the reload.
                oAptTask = null;
                arRectDate.Clear();
                myscheduler.Appointments.Clear();
                // Each bound is converted to local time and then relabeled as UTC without shifting
                // its clock value.
                QueryHelper.GetSchedulerQuery(
                    System.DateTime.SpecifyKind(dtStartDate.ToLocalTime(), DateTimeKind.Utc),
                    System.DateTime.SpecifyKind(dtStartDate.AddDays(7).ToLocalTime(), DateTimeKind.Utc), out sqlContacts);
                RowCollection rcolTasks = m_folderHelper.GetItems(sqlContacts);

                foreach (Garviria.Data.Row rowTask in rcolTasks)
                {
                    ScheduleAppointment aptSchedule = new ScheduleAppointment();
                    aptSchedule.Reminder.Enabled = rowTask.GetField(MapiFields.Field_Appointment_ReminderOn, false);
                    // One all-day row is enough to turn on the all-day area; nothing here turns it
                    // off again.
                    if (rowTask.GetField(MapiFields.Field_Appointment_AllDay, false))
                    {
                        myscheduler.ShowAllDayArea = true;
                    }
                    isEdited = rowTask.GetField(MapiFields.Field_Appointment_AllDay, false);
                    aptSchedule.Key = OutlookHelper.GetGlobalStringEntryID(rowTask);
                    aptSchedule.Text = rowTask.GetField(MapiFields.Field_PR_SUBJECT, "").ToString();
                    // A missing start or end defaults to today's midnight; the parsed values are
                    // converted to local time.
                    DateTime stDate = System.DateTime.Parse(rowTask.GetField(MapiFields.Field_Appointment_StartTime, DateTime.Now.Date).ToString()).ToLocalTime();
                    DateTime endDate = System.DateTime.Parse(rowTask.GetField(MapiFields.Field_Appointment_EndTime, DateTime.Now.Date).ToString()).ToLocalTime();
                    // Widening to the extreme range first means neither assignment below passes
                    // through a state where the end comes before the start. Rebuilding from
                    // components also drops fractions of a second.
                    aptSchedule.StartTime = DateTime.MinValue;
                    aptSchedule.EndTime = DateTime.MaxValue;
                    aptSchedule.EndTime = new DateTime(endDate.Year, endDate.Month, endDate.Day,endDate.Hour,endDate.Minute,endDate.Second);
                    aptSchedule.StartTime = new DateTime(stDate.Year, stDate.Month, stDate.Day,stDate.Hour,stDate.Minute,stDate.Second);

                    if (bool.Parse(rowTask[MapiFields.Field_Appointment_IsRecurring].ToString()))
                    {
                        // Looked up by the same global entry ID used as the key, and released once
                        // the pattern has been copied.
                        Microsoft.Office.Interop.Outlook.AppointmentItem item = m_folderHelper.GetItemByID(OutlookHelper.GetGlobalStringEntryID(rowTask)) as Microsoft.Office.Interop.Outlook.AppointmentItem;
                        aptRecurancePattern = item.GetRecurrencePattern();
                        Janus.Windows.Schedule.RecurrencePattern recurancePattern = new Janus.Windows.Schedule.RecurrencePattern();
                        // Only positive values are copied, so the schedule's defaults stay for
                        // parts the Outlook pattern leaves unset.
                        if (aptRecurancePattern.DayOfMonth > 0)
                        {
                            recurancePattern.DayOfMonth = aptRecurancePattern.DayOfMonth;
                        }
                        Janus.Windows.Schedule.ScheduleDayOfWeek day = GetScheduleDayOfWeek(aptRecurancePattern.DayOfWeekMask);
                        if (day != Janus.Windows.Schedule.ScheduleDayOfWeek.None)
                        {
                            recurancePattern.DayOfWeek = day;
                        }
                        if (aptRecurancePattern.Exceptions.Count != 0)
                        {
                            // Outlook collections are 1-based, hence i + 1. isRecDeleted tells the
                            // AppointmentAdded handler to delete the occurrences on these dates
                            // and then clear the list.
                            for (int i = 0; i < aptRecurancePattern.Exceptions.Count; i++)
                            {
                                isRecDeleted = true;
                                arRectDate.Add(aptRecurancePattern.Exceptions[i + 1].OriginalDate);
                            }
                        }

                        if (aptRecurancePattern.Interval > 0)
                        {
                            recurancePattern.Interval = aptRecurancePattern.Interval;
                        }
                        if (aptRecurancePattern.MonthOfYear > 0)
                        {
                            recurancePattern.MonthOfYear = aptRecurancePattern.MonthOfYear;
                        }
                        if (aptRecurancePattern.Occurrences > 0)
                        {
                            recurancePattern.Occurrences = aptRecurancePattern.Occurrences;
                        }
                        recurancePattern.PatternEndDate = aptRecurancePattern.PatternEndDate;
                        recurancePattern.PatternStartDate = aptRecurancePattern.PatternStartDate;
                        // End mode: no end date takes priority, then a positive occurrence count,
                        // and otherwise the pattern end date.
                        if (aptRecurancePattern.NoEndDate)
                        {
                            recurancePattern.RecurrenceEndMode = Janus.Windows.Schedule.RecurrenceEndMode.EndsNever;
                        }
                        else if (aptRecurancePattern.Occurrences > 0)
                        {
                            recurancePattern.RecurrenceEndMode = Janus.Windows.Schedule.RecurrenceEndMode.EndsAfterOccurrences;
                        }
                        else
                        {
                            recurancePattern.RecurrenceEndMode = Janus.Windows.Schedule.RecurrenceEndMode.EndsAfterDate;
                        }
                        recurancePattern.RecurrenceType = fnRecurranceType(aptRecurancePattern.RecurrenceType);
                        aptSchedule.RecurrencePattern = recurancePattern;
                        Connect.CleanlyReleaseComObject(item);
                    }
                    myscheduler.Appointments.Add(aptSchedule);
                }
            }
            catch (Exception ex)
            { Common.ReportErrorToGarviria(ex, "Exception in WeeklyPlanningControls/usrCalender/GetScheduleData"); }
        }

        /// <summary>
        /// Creates an Outlook appointment from the given range and flags, keeps it in taskItem for
        /// timer2 and returns it. Items that are not all-day get a reminder. A recurring item is
        /// shown and the inspector's Recurrence button is run, with ntaskItem set so timer1 reloads
        /// after a save. Otherwise a blank subject shows the item for editing, and a given subject
        /// saves it at once. On error, null is returned.
        /// </summary>
        public Microsoft.Office.Interop.Outlook.AppointmentItem NewSchedule(DateTime dtStart, DateTime dtEnd, bool blnAllDayEvent, bool blnMeeting, bool blnRecurrance, string sSubject)
        {
            SqlQueryWithParameters sqlContacts;
            String entryId;
            try
            {
                QueryHelper.GetSchedulerQueries(
                   dtStart,
                   dtStart.AddDays(7),
                   out sqlContacts, out entryId);
                m_folderHelper.GetItems(sqlContacts, entryId);
                taskItem = (Microsoft.Office.Interop.Outlook.AppointmentItem)m_folderHelper.CreateItem("IPM.Appointment");
                Microsoft.Office.Interop.Outlook.Inspector NewInspector = null;
                Microsoft.Office.Core.CommandBar cmdbar = null;
                Microsoft.Office.Core.CommandBarButton cmdbarbutton = null;
                if (!blnAllDayEvent)
                {
                    taskItem.ReminderSet = true;
                }
                if (blnMeeting)
                {
                    taskItem.MeetingStatus = Microsoft.Office.Interop.Outlook.OlMeetingStatus.olMeeting;
                }
                taskItem.Subject = sSubject;
                taskItem.Start = OutlookClassLibraries.Common.ManageDate(dtStart.ToString());
                taskItem.End = OutlookClassLibraries.Common.ManageDate(dtEnd.ToString());
                if (blnAllDayEvent)
                {
                    taskItem.AllDayEvent = true;
                }
                if (blnRecurrance)
                {
                    taskItem.Display(0);
                    // Relies on the item just displayed being the active inspector, whose Standard
                    // command bar holds the Recurrence button.
                    NewInspector = Connect.ApplicationObject.ActiveInspector();
                    cmdbar = NewInspector.CommandBars["Standard"];
                    cmdbarbutton = cmdbar.Controls["Rec&urrence..."] as Microsoft.Office.Core.CommandBarButton;
                    cmdbarbutton.Execute();
                    ntaskItem = taskItem;
                }
                else
                {
                    if (sSubject.Trim() == "")
                    {
                        taskItem.Display(0);
                    }
                    else
                    {
                        // ISBINDAPPOINTMENT is set only for items saved without being shown.
                        taskItem.Save(); OutlookClassLibraries.Constants.ISBINDAPPOINTMENT = true;
                    }
                }
            }
            catch (Exception e)
            { Common.ReportErrorToGarviria(e, "Exception in WeeklyPlanningControls/usrCalender/NewSchedule"); taskItem = null; }

            return taskItem;
        }

        /// <summary>
        /// Deletes an Outlook item by entry ID. With isRecurance false on a recurring item, only
        /// the occurrence starting at dtStart goes; otherwise the whole item, series included, is
        /// deleted. A missing item is ignored, and Outlook's message for an occurrence that no
        /// longer exists is not reported.
        /// </summary>
        public void DeleteScheduleData(String sEntryID, Boolean isRecurance, DateTime dtStart)
        {
            try
            {
                Microsoft.Office.Interop.Outlook.AppointmentItem item = m_folderHelper.GetItemByID(sEntryID) as Microsoft.Office.Interop.Outlook.AppointmentItem;
                if (item == null) return;
                if ((isRecurance == false) && (item.IsRecurring))
                {
                    Microsoft.Office.Interop.Outlook.RecurrencePattern aptRecurancePattern = null;
                    Microsoft.Office.Interop.Outlook.AppointmentItem aptItems = null;
                    aptRecurancePattern = item.GetRecurrencePattern();
                    // GetOccurrence needs the occurrence's exact start; a start that matches no
                    // occurrence throws and lands in the catch.
                    aptItems = aptRecurancePattern.GetOccurrence(dtStart);
                    aptItems.Delete();
                    Connect.CleanlyReleaseComObject(aptRecurancePattern);
                    Connect.CleanlyReleaseComObject(aptItems);
                }
                else
                {
                    item.Delete();
                }
                Connect.CleanlyReleaseComObject(item);
            }
            catch (Exception ex)
            {
                if (ex.Message.ToString() != "You changed one of the recurrences of this item, and this instance no longer exists. Close any open items and try again.")
                {
                    Common.ReportErrorToGarviria(ex, "Exception in WeeklyPlanningControls/usrCalender/DeleteScheduleData");
                }
            }
        }

        /// <summary>
        /// Returns true when the item exists and, if it recurs, has an occurrence starting exactly
        /// at dtStart; otherwise GetOccurrence throws and the result is false. A missing item gives
        /// false, and a non-recurring item gives true.
        /// </summary>
        public bool fnIsRecurring(String sEntryID, DateTime dtStart)
        {
            try
            {
                Microsoft.Office.Interop.Outlook.AppointmentItem item = m_folderHelper.GetItemByID(sEntryID) as Microsoft.Office.Interop.Outlook.AppointmentItem;
                if (item == null) return false;
                if (item.IsRecurring)
                {
                    Microsoft.Office.Interop.Outlook.RecurrencePattern aptRecurancePattern = null;
                    AppointmentItem aptItems = null;
                    aptRecurancePattern = item.GetRecurrencePattern();
                    aptItems = aptRecurancePattern.GetOccurrence(dtStart);
                    Connect.CleanlyReleaseComObject(aptRecurancePattern);
                    Connect.CleanlyReleaseComObject(aptItems);
                }
                Connect.CleanlyReleaseComObject(item);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// An empty entry ID returns without printing; any failure is reported with an empty
        /// context message.
        /// </summary>
        public void PrintScheduleData(String sEntryID)
        {
            try
            {
                if (sEntryID == "")
                {
                    return;
                }
                Microsoft.Office.Interop.Outlook.AppointmentItem item = m_folderHelper.GetItemByID(sEntryID) as Microsoft.Office.Interop.Outlook.AppointmentItem;
                item.PrintOut();
                Connect.CleanlyReleaseComObject(item);
            }
            catch (Exception ex)
            {
                Common.ReportErrorToGarviria(ex, "");
            }
        }

        /// <summary>
        /// Turns off the item's reminder, then either shows the item for the user or saves the
        /// change straight away.
        /// </summary>
        public void ChangeScheduleData(String sEntryID, Boolean blnDisplay)
        {
            try
            {
                Microsoft.Office.Interop.Outlook.AppointmentItem item = m_folderHelper.GetItemByID(sEntryID) as Microsoft.Office.Interop.Outlook.AppointmentItem;
                item.ReminderSet = false;

                if (blnDisplay)
                {
                    item.Display(true);
                }
                else
                {
                    item.Save();
                }
                Connect.CleanlyReleaseComObject(item);
            }
            catch (Exception ex)
            { Common.ReportErrorToGarviria(ex, "Exception in WeeklyPlanningControls/usrCalender/ChangeScheduleData"); }
        }

        /// <summary>
        /// Loads the item by entry ID, moves it to the given times unless it recurs, can mark it
        /// all-day, and then shows it or saves it. The item is returned even after a failure, so a
        /// caller can receive null or a partly updated item.
        /// </summary>
        public Microsoft.Office.Interop.Outlook.AppointmentItem EditScheduleData(DateTime dtStart, DateTime dtEnd, String sEntryID, Boolean blnDisplay, Boolean blnAllDayEvent)
        {
            Microsoft.Office.Interop.Outlook.AppointmentItem item = null;
            try
            {
                item = m_folderHelper.GetItemByID(sEntryID) as Microsoft.Office.Interop.Outlook.AppointmentItem;
                if (!item.IsRecurring)
                {
                    item.Start = dtStart;
                    item.End = dtEnd;
                }
                if (blnAllDayEvent)
                {
                    item.AllDayEvent = true;
                }                
                if (blnDisplay)
                {
                    item.Display(1);
                }
                else
                {
                    item.Save();
                }
            }
            catch (Exception ex)
            {
                Common.ReportErrorToGarviria(ex, "Exception in WeeklyPlanningControls/usrCalender/EditScheduleData");
            }
            return item;
        }

        /// <summary>
        /// Reads Outlook's calendar start and end options, stored in minutes, and applies them as
        /// the first visible time and the work hours. Any fractional hour becomes half past: 510
        /// gives 8.5, which splits into "8" and "5" and so becomes 8:30; 1020 gives 17, which
        /// becomes 17:00. A missing option gives midnight.
        /// </summary>
        private void GetStartEndHours()
        {
            double dblStartHour = 0, dblEndHour = 0;
            RegistryKey rkey;
            RegistryKey rke = Microsoft.Win32.Registry.CurrentUser;
            // The first four characters of Outlook's version string select the Office key for the
            // running Outlook.
            rkey = rke.OpenSubKey("Software\\Microsoft\\Office\\" + Connect.ApplicationObject.Version.Substring(0, 4) + "\\Outlook\\Options\\Calendar");
            if ((rkey != null) && (rkey.GetValue("CalDefStart") != null))
            {
                dblStartHour = double.Parse(rkey.GetValue("CalDefStart").ToString()) / 60;
            }
            else
            {
                dblStartHour = 0;
            }
            if ((rkey != null) && (rkey.GetValue("CalDefEnd") != null))
            {
                dblEndHour = double.Parse(rkey.GetValue("CalDefEnd").ToString()) / 60;
            }
            else
            {
                dblEndHour = 0;
            }
            if (rkey != null) { rkey.Close(); }
            rke.Close();

            string[] dblValArray = dblStartHour.ToString(System.Globalization.CultureInfo.InvariantCulture).Split('.');
            string[] dblEndValArray = dblEndHour.ToString(System.Globalization.CultureInfo.InvariantCulture).Split('.');

            if (dblValArray.Length > 1)
            {
                myscheduler.FirstVisibleTime = new TimeSpan(int.Parse(dblValArray[0]), 30, 0);
                myscheduler.WorkStartTime = new TimeSpan(int.Parse(dblValArray[0]), 30, 0);
            }
            else
            {
                myscheduler.FirstVisibleTime = new TimeSpan(int.Parse(dblValArray[0]), 0, 0);
                myscheduler.WorkStartTime = new TimeSpan(int.Parse(dblValArray[0]), 0, 0);
            }

            if (dblEndValArray.Length > 1)
            {
                myscheduler.WorkEndTime = new TimeSpan(int.Parse(dblEndValArray[0]), 30, 0);
            }
            else
            {
                myscheduler.WorkEndTime = new TimeSpan(int.Parse(dblEndValArray[0]), 0, 0);
            }
        }

        /// <summary>
        /// Decodes Outlook's WorkDay option, a bit mask read from the highest bit down: 128 Sunday,
        /// 64 Monday, 32 Tuesday, 16 Wednesday, 8 Thursday, 4 Friday, 2 Saturday. For example, 124
        /// = 64 + 32 + 16 + 8 + 4 gives Monday to Friday. A missing value or 0 gives all seven
        /// days, and bit 1 maps to no day.
        /// </summary>
        private Janus.Windows.Schedule.ScheduleDayOfWeek GetWeekDays()
        {
            int iDaysValue = 0;
            Janus.Windows.Schedule.ScheduleDayOfWeek weekDays = 0;
            RegistryKey rkey;
            RegistryKey rke = Microsoft.Win32.Registry.CurrentUser;
            rkey = rke.OpenSubKey("Software\\Microsoft\\Office\\" + Connect.ApplicationObject.Version.Substring(0, 4) + "\\Outlook\\Options\\Calendar");
            if ((rkey != null) && (rkey.GetValue("WorkDay") != null))
            {
                iDaysValue = int.Parse(rkey.GetValue("WorkDay").ToString());
            }
            else
            {
                iDaysValue = 0;
            }
            if (rkey != null) { rkey.Close(); }
            rke.Close();

            if (iDaysValue.Equals(0))
            {
                weekDays |= Janus.Windows.Schedule.ScheduleDayOfWeek.Sunday;
                weekDays |= Janus.Windows.Schedule.ScheduleDayOfWeek.Monday;
                weekDays |= Janus.Windows.Schedule.ScheduleDayOfWeek.Tuesday;
                weekDays |= Janus.Windows.Schedule.ScheduleDayOfWeek.Wednesday;
                weekDays |= Janus.Windows.Schedule.ScheduleDayOfWeek.Thursday;
                weekDays |= Janus.Windows.Schedule.ScheduleDayOfWeek.Friday;
                weekDays |= Janus.Windows.Schedule.ScheduleDayOfWeek.Saturday;
            }
            else
            {
                if (iDaysValue >= 128)
                {
                    weekDays |= Janus.Windows.Schedule.ScheduleDayOfWeek.Sunday;
                    iDaysValue = iDaysValue - 128;
                }

                if (iDaysValue >= 64)
                {
                    weekDays |= Janus.Windows.Schedule.ScheduleDayOfWeek.Monday;
                    iDaysValue = iDaysValue - 64;
                }

                if (iDaysValue >= 32)
                {
                    weekDays |= Janus.Windows.Schedule.ScheduleDayOfWeek.Tuesday;
                    iDaysValue = iDaysValue - 32;
                }

                if (iDaysValue >= 16)
                {
                    weekDays |= Janus.Windows.Schedule.ScheduleDayOfWeek.Wednesday;
                    iDaysValue = iDaysValue - 16;
                }

                if (iDaysValue >= 8)
                {
                    weekDays |= Janus.Windows.Schedule.ScheduleDayOfWeek.Thursday;
                    iDaysValue = iDaysValue - 8;
                }

                if (iDaysValue >= 4)
                {
                    weekDays |= Janus.Windows.Schedule.ScheduleDayOfWeek.Friday;
                    iDaysValue = iDaysValue - 4;
                }

                if (iDaysValue >= 2)
                {
                    weekDays |= Janus.Windows.Schedule.ScheduleDayOfWeek.Saturday;
                    iDaysValue = iDaysValue - 2;
                }
            }
            return weekDays;
        }

        /// <summary>
        /// All seven days, used for the full-week view.
        /// </summary>
        private Janus.Windows.Schedule.ScheduleDayOfWeek DefaultWeekDays()
        {
            Janus.Windows.Schedule.ScheduleDayOfWeek weekDays = 0;
            weekDays |= Janus.Windows.Schedule.ScheduleDayOfWeek.Sunday;
            weekDays |= Janus.Windows.Schedule.ScheduleDayOfWeek.Monday;
            weekDays |= Janus.Windows.Schedule.ScheduleDayOfWeek.Tuesday;
            weekDays |= Janus.Windows.Schedule.ScheduleDayOfWeek.Wednesday;
            weekDays |= Janus.Windows.Schedule.ScheduleDayOfWeek.Thursday;
            weekDays |= Janus.Windows.Schedule.ScheduleDayOfWeek.Friday;
            weekDays |= Janus.Windows.Schedule.ScheduleDayOfWeek.Saturday;
            return weekDays;
        }

        /// <summary>
        /// Turns a day name into 0 (Sunday) through 6 (Saturday); any other text gives 7.
        /// </summary>
        private int intWeek(string sWeek)
        {
            switch (sWeek)
            {
                case "Sunday": return 0;
                case "Monday": return 1;
                case "Tuesday": return 2;
                case "Wednesday": return 3;
                case "Thursday": return 4;
                case "Friday": return 5;
                case "Saturday": return 6;
                default: return 7;
            }
        }

        #endregion

        /// <summary>
        /// Adds an entry at the pending item's start and leaves AddingAppointment to fill in the
        /// rest from oAptTask. Nothing is added when there is no pending item or its subject is
        /// null. Outlook's moved-or-deleted error, raised by an item that is gone, is not reported.
        /// </summary>
        private void BindAppointment()
        {
            try
            {
                if ((oAptTask == null) || (oAptTask.Subject == null))
                    return;
               myscheduler.Appointments.Add(oAptTask.Start, "");
            }
            catch (Exception ex)
            {
                if (ex.Message.ToString() != "The item has been moved or deleted.")
                {
                    Common.ReportErrorToGarviria(ex, "Exception in WeeklyPlanningControls/usrCalender/BindAppointment");
                }
            }
        }

        /// <summary>
        /// Handles the scheduler's RemovingRecurrentAppointment event. Unless exception dates are
        /// pending, it checks that the remembered occurrence exists in Outlook, asks whether to
        /// remove the series or one occurrence, and deletes in Outlook accordingly.
        /// isRecurranceDeleted is set before the dialog, so the calling delete path skips its own
        /// delete even when the user cancels, which cancels the removal. Errors are swallowed.
        /// </summary>
        private void myscheduler_RemovingRecurrentAppointment(object sender, RemovingRecurrentAppointmentEventArgs e)
        {
            try
            {
                if (isRecDeleted == false)
                {
                    // Uses the master key, so the remembered appointment must be an occurrence; if
                    // it is null, the exception is swallowed and no dialog appears.
                    if (fnIsRecurring((aptSelectedAppoinment).MasterAppointment.Key, (aptSelectedAppoinment).StartTime))
                    {
                        isRecurranceDeleted = true;
                        frm.ShowRecurrenceOptionDialog(e.RecurrentAppointment.Text, true);
                        if (frm.DialogResult == DialogResult.OK)
                        {
                            e.DeleteTheSeries = frm.ApplyToTheSeries;
                            if (frm.ApplyToTheSeries)
                            {
                                DeleteScheduleData((aptSelectedAppoinment).MasterAppointment.Key, true, (aptSelectedAppoinment).StartTime);
                            }
                            else
                            {
                                DeleteScheduleData((aptSelectedAppoinment).MasterAppointment.Key, false, (aptSelectedAppoinment).StartTime);
                            }
                            aptSelectedAppoinment = null;
                            // A reload is scheduled only once Load has run.
                            if (bLoaded)
                            {
                                isRecurranceDeleted = true;
                                timer1.Enabled = true;
                                IsRecurringLoad = true;
                            }
                        }
                        else
                        {
                            e.Cancel = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Captures the dragged appointment and its original times when a drag begins. For a
        /// recurring entry the occurrence at its start time supplies them; otherwise the entry
        /// itself does. fnDragnDrop and a declined past-date drop rely on these values.
        /// </summary>
        private void myscheduler_AppointmentDrag(object sender, AppointmentDragEventArgs e)
        {
            if (e.Appointment != null)
            {
                aptSelectedAppoinment = e.Appointment;
                if (e.Appointment.IsRecurring)
                {
                    ScheduleAppointment[] dt = e.Appointment.RecurrencePattern.GetOccurrence(e.Appointment.StartTime);
                    // GetOccurrence returns an array, and its first element is taken as the
                    // dragged occurrence.
                    isAllDayEventDrag = dt[0].AllDayEvent;
                    dtaptStartDate = dt[0].StartTime;
                    dtaptEndDate = dt[0].EndTime;
                }
                else
                {
                    isAllDayEventDrag = e.Appointment.AllDayEvent;
                    dtaptStartDate = aptSelectedAppoinment.StartTime;
                    dtaptEndDate = aptSelectedAppoinment.EndTime;
                }
            }
        }

        /// <summary>
        /// Two triggers share this timer: IsRecurringLoad asks for one reload, and a pending
        /// recurring item in ntaskItem causes a reload once Outlook marks it saved. Any exception
        /// stops the timer after one more reload.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                if (IsRecurringLoad)
                {
                    timer1.Enabled = ntaskItem != null;
                    GetScheduleData();
                    IsRecurringLoad = false;
                }

                if (ntaskItem == null)
                {
                    timer1.Enabled = false;
                }
                else if (ntaskItem.Saved)
                {
                    timer1.Enabled = false;
                    GetScheduleData();
                    ntaskItem = null;
                }
            }
            catch (Exception ex)
            {
                timer1.Enabled = false;
                GetScheduleData();
            }
        }

        /// <summary>
        /// Applies pending recurrence exceptions. For each original date in arRectDate, the new
        /// entry's occurrences on that day are deleted, so days Outlook lists as exceptions are not
        /// drawn from the pattern. The list and flag are then cleared, so they apply only to the
        /// entry added right after they were collected. Errors are swallowed.
        /// </summary>
        private void myscheduler_AppointmentAdded(object sender, AppointmentEventArgs e)
        {
            try
            {
                if (isRecDeleted)
                {
                    for (int i = 0; i < arRectDate.Count; i++)
                    {
                        ScheduleAppointment[] dt = e.Appointment.RecurrencePattern.GetOccurrence(DateTime.Parse(arRectDate[i].ToString()));
                        for (int j = 0; j < dt.Length; j++)
                        {
                            DateTime dtDt = dt[j].StartTime;
                            // Dates are compared as short-date text, which ignores the time of
                            // day.
                            if (dtDt.ToString("d") == (DateTime.Parse(arRectDate[i].ToString()).ToString("d")))
                            {
                                dt[j].Delete();
                            }
                        }
                    }
                    arRectDate.Clear();
                    isRecDeleted = false;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Once Outlook reports the item from NewSchedule saved, it is added through
        /// BindAppointment and polling stops; until then the timer keeps ticking. BindAppointment
        /// reads oAptTask, which the creating handler set to the same item.
        /// </summary>
        private void timer2_Tick(object sender, EventArgs e)
        {
            if (taskItem != null && taskItem.Saved)
            {
                BindAppointment();
                taskItem = null;
                timer2.Enabled = false;
            }
        }

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the control. The schedule is created with manual add, no built-in edit, delete
        /// or day resize, and drop enabled, so every change goes through the handlers above. The
        /// week, interval and hour-format menu items get no click handler here; AddHandlers wires
        /// them at Load. Both timers tick every 10 ms while enabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.myscheduler = new Janus.Windows.Schedule.Schedule();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuNewAppointment = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuNewAllDayEvent = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuNewMeetingRequest = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSeperator1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuNewRecurringAppoinment = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuNewRecurringEvent = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuNewRecurringMeeting = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSeperator2 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuViewWorkWeek = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuViewFullWeek = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSeperator3 = new System.Windows.Forms.ToolStripSeparator();
            this.mnu60Minutes = new System.Windows.Forms.ToolStripMenuItem();
            this.mnu30Minutes = new System.Windows.Forms.ToolStripMenuItem();
            this.mnu15Minutes = new System.Windows.Forms.ToolStripMenuItem();
            this.mnu10Minutes = new System.Windows.Forms.ToolStripMenuItem();
            this.mnu5Minutes = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSeperator4 = new System.Windows.Forms.ToolStripSeparator();
            this.mnu12Hours = new System.Windows.Forms.ToolStripMenuItem();
            this.mnu24Hours = new System.Windows.Forms.ToolStripMenuItem();
            this.ctmDeleteOpenPrint = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.printToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.myscheduler)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.ctmDeleteOpenPrint.SuspendLayout();
            this.SuspendLayout();
            // 
            // myscheduler
            // 
            this.myscheduler.AddNewMode = Janus.Windows.Schedule.AddNewMode.Manual;
            this.myscheduler.AllowDayResize = false;
            this.myscheduler.AllowDelete = false;
            this.myscheduler.AllowDrop = true;
            this.myscheduler.AllowEdit = false;
            this.myscheduler.ContextMenuStrip = this.contextMenuStrip1;
            this.myscheduler.CustomDateFormat = "ddd, MMM dd";
            this.myscheduler.Date = new System.DateTime(2007, 7, 30, 0, 0, 0, 0);
            this.myscheduler.Dates.Add(new System.DateTime(2007, 7, 30, 0, 0, 0, 0));
            this.myscheduler.Dates.Add(new System.DateTime(2007, 7, 31, 0, 0, 0, 0));
            this.myscheduler.Dates.Add(new System.DateTime(2007, 8, 1, 0, 0, 0, 0));
            this.myscheduler.Dates.Add(new System.DateTime(2007, 8, 2, 0, 0, 0, 0));
            this.myscheduler.Dates.Add(new System.DateTime(2007, 8, 3, 0, 0, 0, 0));
            this.myscheduler.Dock = System.Windows.Forms.DockStyle.Fill;
            this.myscheduler.FirstVisibleTime = System.TimeSpan.Parse("00:00:00");
            this.myscheduler.Font = new System.Drawing.Font("Arial", 8.25F);
            this.myscheduler.HighlightCurrentTime = Janus.Windows.Schedule.TriState.True;
            this.myscheduler.Interval = Janus.Windows.Schedule.Interval.Minutes5;
            this.myscheduler.Location = new System.Drawing.Point(0, 0);
            this.myscheduler.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.myscheduler.Name = "myscheduler";
            this.myscheduler.RecurrenceExceptionImageIndex = -1;
            this.myscheduler.SettingsKey = "myscheduler";
            this.myscheduler.ShowTimeHintOnAppointments = Janus.Windows.Schedule.TimeHintOnAppointments.Always;
            this.myscheduler.Size = new System.Drawing.Size(939, 274);
            this.myscheduler.TabIndex = 0;
            this.myscheduler.ThemedAreas = Janus.Windows.Schedule.ThemedArea.All;
            this.myscheduler.TimeFormat = Janus.Windows.Schedule.TimeFormat.Hours24;
            this.myscheduler.UseCompatibleTextRendering = false;
            this.myscheduler.View = Janus.Windows.Schedule.ScheduleView.WorkWeekView;
            this.myscheduler.VisualStyle = Janus.Windows.Schedule.VisualStyle.Office2007;
            this.myscheduler.VisualStyleAreas.AllDayAreaStyle = Janus.Windows.Schedule.VisualStyle.Office2007;
            this.myscheduler.VisualStyleAreas.AppointmentsBorder = Janus.Windows.Schedule.VisualStyle.Office2007;
            this.myscheduler.VisualStyleAreas.ControlBorderStyle = Janus.Windows.Schedule.VisualStyle.Office2007;
            this.myscheduler.VisualStyleAreas.GridLineStyle = Janus.Windows.Schedule.VisualStyle.Office2007;
            this.myscheduler.VisualStyleAreas.HeadersStyle = Janus.Windows.Schedule.VisualStyle.Office2007;
            this.myscheduler.VisualStyleAreas.TimeNavigatorStyle = Janus.Windows.Schedule.VisualStyle.Office2007;
            this.myscheduler.WorkEndTime = System.TimeSpan.Parse("15:30:00");
            this.myscheduler.WorkStartTime = System.TimeSpan.Parse("08:30:00");
            this.myscheduler.DragDrop += new System.Windows.Forms.DragEventHandler(this.myscheduler_DragDrop);
            this.myscheduler.Click += new System.EventHandler(this.myscheduler_Click);
            this.myscheduler.RemovingRecurrentAppointment += new Janus.Windows.Schedule.RemovingRecurrentAppointmentEventHandler(this.myscheduler_RemovingRecurrentAppointment);
            this.myscheduler.AppointmentChanged += new Janus.Windows.Schedule.AppointmentChangeEventHandler(this.myscheduler_AppointmentChanged);
            this.myscheduler.AppointmentDropped += new Janus.Windows.Schedule.AppointmentEventHandler(this.myscheduler_AppointmentDropped);
            this.myscheduler.AppointmentAdded += new Janus.Windows.Schedule.AppointmentEventHandler(this.myscheduler_AppointmentAdded);
            this.myscheduler.AddingAppointment += new Janus.Windows.Schedule.AddAppointmentEventHandler(this.myscheduler_AddingAppointment);
            this.myscheduler.MouseDown += new System.Windows.Forms.MouseEventHandler(this.myscheduler_MouseDown);
            this.myscheduler.AppointmentDoubleClick += new Janus.Windows.Schedule.AppointmentEventHandler(this.myscheduler_AppointmentDoubleClick);
            this.myscheduler.AppointmentDrag += new Janus.Windows.Schedule.AppointmentDragEventHandler(this.myscheduler_AppointmentDrag);
            this.myscheduler.DoubleClick += new System.EventHandler(this.myscheduler_DoubleClick);
            this.myscheduler.KeyUp += new System.Windows.Forms.KeyEventHandler(this.myscheduler_KeyUp);
            this.myscheduler.Validated += new System.EventHandler(this.myscheduler_Validated);
            this.myscheduler.DragOver += new System.Windows.Forms.DragEventHandler(this.myscheduler_DragOver);
            this.myscheduler.DragEnter += new System.Windows.Forms.DragEventHandler(this.myscheduler_DragEnter);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuNewAppointment,
            this.mnuNewAllDayEvent,
            this.mnuNewMeetingRequest,
            this.mnuSeperator1,
            this.mnuNewRecurringAppoinment,
            this.mnuNewRecurringEvent,
            this.mnuNewRecurringMeeting,
            this.mnuSeperator2,
            this.mnuViewWorkWeek,
            this.mnuViewFullWeek,
            this.mnuSeperator3,
            this.mnu60Minutes,
            this.mnu30Minutes,
            this.mnu15Minutes,
            this.mnu10Minutes,
            this.mnu5Minutes,
            this.mnuSeperator4,
            this.mnu12Hours,
            this.mnu24Hours});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(216, 358);
            // 
            // mnuNewAppointment
            // 
            this.mnuNewAppointment.Name = "mnuNewAppointment";
            this.mnuNewAppointment.Size = new System.Drawing.Size(215, 22);
            this.mnuNewAppointment.Text = "New Appointment";
            this.mnuNewAppointment.Click += new System.EventHandler(this.mnuNewAppointment_Click);
            // 
            // mnuNewAllDayEvent
            // 
            this.mnuNewAllDayEvent.Name = "mnuNewAllDayEvent";
            this.mnuNewAllDayEvent.Size = new System.Drawing.Size(215, 22);
            this.mnuNewAllDayEvent.Text = "New All Day Event";
            this.mnuNewAllDayEvent.Click += new System.EventHandler(this.mnuNewAllDayEvent_Click);
            // 
            // mnuNewMeetingRequest
            // 
            this.mnuNewMeetingRequest.Name = "mnuNewMeetingRequest";
            this.mnuNewMeetingRequest.Size = new System.Drawing.Size(215, 22);
            this.mnuNewMeetingRequest.Text = "New Meeting Request";
            this.mnuNewMeetingRequest.Click += new System.EventHandler(this.mnuNewMeetingRequest_Click);
            // 
            // mnuSeperator1
            // 
            this.mnuSeperator1.Name = "mnuSeperator1";
            this.mnuSeperator1.Size = new System.Drawing.Size(212, 6);
            // 
            // mnuNewRecurringAppoinment
            // 
            this.mnuNewRecurringAppoinment.Name = "mnuNewRecurringAppoinment";
            this.mnuNewRecurringAppoinment.Size = new System.Drawing.Size(215, 22);
            this.mnuNewRecurringAppoinment.Text = "New Recurring Appoinment";
            this.mnuNewRecurringAppoinment.Click += new System.EventHandler(this.mnuNewRecurringAppoinment_Click);
            // 
            // mnuNewRecurringEvent
            // 
            this.mnuNewRecurringEvent.Name = "mnuNewRecurringEvent";
            this.mnuNewRecurringEvent.Size = new System.Drawing.Size(215, 22);
            this.mnuNewRecurringEvent.Text = "New Recurring Event";
            this.mnuNewRecurringEvent.Click += new System.EventHandler(this.mnuNewRecurringEvent_Click);
            // 
            // mnuNewRecurringMeeting
            // 
            this.mnuNewRecurringMeeting.Name = "mnuNewRecurringMeeting";
            this.mnuNewRecurringMeeting.Size = new System.Drawing.Size(215, 22);
            this.mnuNewRecurringMeeting.Text = "New Recurring Meeting";
            this.mnuNewRecurringMeeting.Click += new System.EventHandler(this.mnuNewRecurringMeeting_Click);
            // 
            // mnuSeperator2
            // 
            this.mnuSeperator2.Name = "mnuSeperator2";
            this.mnuSeperator2.Size = new System.Drawing.Size(212, 6);
            // 
            // mnuViewWorkWeek
            // 
            this.mnuViewWorkWeek.Checked = true;
            this.mnuViewWorkWeek.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mnuViewWorkWeek.Name = "mnuViewWorkWeek";
            this.mnuViewWorkWeek.Size = new System.Drawing.Size(215, 22);
            this.mnuViewWorkWeek.Text = "View Work Week";
            // 
            // mnuViewFullWeek
            // 
            this.mnuViewFullWeek.Name = "mnuViewFullWeek";
            this.mnuViewFullWeek.Size = new System.Drawing.Size(215, 22);
            this.mnuViewFullWeek.Text = "View Full Week";
            // 
            // mnuSeperator3
            // 
            this.mnuSeperator3.Name = "mnuSeperator3";
            this.mnuSeperator3.Size = new System.Drawing.Size(212, 6);
            // 
            // mnu60Minutes
            // 
            this.mnu60Minutes.Checked = true;
            this.mnu60Minutes.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mnu60Minutes.Name = "mnu60Minutes";
            this.mnu60Minutes.Size = new System.Drawing.Size(215, 22);
            this.mnu60Minutes.Text = "60 Minutes";
            // 
            // mnu30Minutes
            // 
            this.mnu30Minutes.Name = "mnu30Minutes";
            this.mnu30Minutes.Size = new System.Drawing.Size(215, 22);
            this.mnu30Minutes.Text = "30 Minutes";
            // 
            // mnu15Minutes
            // 
            this.mnu15Minutes.Name = "mnu15Minutes";
            this.mnu15Minutes.Size = new System.Drawing.Size(215, 22);
            this.mnu15Minutes.Text = "15 Minutes";
            // 
            // mnu10Minutes
            // 
            this.mnu10Minutes.Name = "mnu10Minutes";
            this.mnu10Minutes.Size = new System.Drawing.Size(215, 22);
            this.mnu10Minutes.Text = "10 Minutes";
            // 
            // mnu5Minutes
            // 
            this.mnu5Minutes.Name = "mnu5Minutes";
            this.mnu5Minutes.Size = new System.Drawing.Size(215, 22);
            this.mnu5Minutes.Text = "5 Minutes";
            // 
            // mnuSeperator4
            // 
            this.mnuSeperator4.Name = "mnuSeperator4";
            this.mnuSeperator4.Size = new System.Drawing.Size(212, 6);
            // 
            // mnu12Hours
            // 
            this.mnu12Hours.Name = "mnu12Hours";
            this.mnu12Hours.Size = new System.Drawing.Size(215, 22);
            this.mnu12Hours.Text = "12 Hours";
            // 
            // mnu24Hours
            // 
            this.mnu24Hours.Checked = true;
            this.mnu24Hours.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mnu24Hours.Name = "mnu24Hours";
            this.mnu24Hours.Size = new System.Drawing.Size(215, 22);
            this.mnu24Hours.Text = "24 Hours";
            // 
            // ctmDeleteOpenPrint
            // 
            this.ctmDeleteOpenPrint.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.printToolStripMenuItem,
            this.toolStripMenuItem1,
            this.deleteToolStripMenuItem});
            this.ctmDeleteOpenPrint.Name = "ctmDeleteOpenPrint";
            this.ctmDeleteOpenPrint.Size = new System.Drawing.Size(117, 76);
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            this.openToolStripMenuItem.Text = "Open";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // printToolStripMenuItem
            // 
            this.printToolStripMenuItem.Name = "printToolStripMenuItem";
            this.printToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            this.printToolStripMenuItem.Text = "Print";
            this.printToolStripMenuItem.Click += new System.EventHandler(this.printToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(113, 6);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            this.deleteToolStripMenuItem.Text = "Delete";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 10;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // timer2
            // 
            this.timer2.Interval = 10;
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // usrCalendar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.myscheduler);
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "usrCalendar";
            this.Size = new System.Drawing.Size(939, 274);
            this.Load += new System.EventHandler(this.usrScheduler_Load);
            ((System.ComponentModel.ISupportInitialize)(this.myscheduler)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ctmDeleteOpenPrint.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region Class SetValues

        /// <summary>
        /// Carries the week mode and current date to DateHoursChangeEvent subscribers; a new
        /// instance defaults to the current time and full week.
        /// </summary>
        public class SetValues
        {
            DateTime dtControlCurrentDate = DateTime.Now;
            bool bln12FullWeek = true;

            public DateTime ControlCurrentDate { get { return dtControlCurrentDate; } set { dtControlCurrentDate = value; } }
            public bool FullWeek { get { return bln12FullWeek; } set { bln12FullWeek = value; } }
        }
        #endregion
    }
}
