/*
 * Holds the shared values of the planner libraries: dialog texts, user property and folder names,
 * rank letters, message classes, two sets of status names, grid and calendar colors, and mutable
 * static flags that forms read and write between calls. Nothing here has behavior; callers read
 * the values directly by name. The static fields keep whatever value a caller last assigned for
 * the life of the process.
 */
using System;
using System.Data;

namespace OutlookClassLibraries
{
    /// <summary>
    /// Public holder type that can be instantiated, although every member is either const or
    /// static.
    /// </summary>
    public class Constants : Object
    {
        #region Constants

        public const string ASSIGN_TASK_ON_PRIOR_DATE = @"Are you sure you want to assign a deadline that is prior to today";
        public const string UPDATE_TASK_CONFIRM_DIALOGUE_MESSAGE = @"There are details associated with this task. Press OK to enter the subject";
        public const string SAVE_CONFIRM_DIALOGUE_MESSAGE = @"Do you want save to earlier date?";
        public const string DELETE_DIALOGUE_MESSAGE = @"Do you want delete this task(s)?";
        public const string ADD_MASTER_TASK = @"Click here to add a new Master Task";
        public const string ADD_DAILY_TASK = @"Click here to add a new Daily Task";
        public const string FORWARD_TASK = "Select a date above to \"Forward\"\nthe task.";
        /// <summary>
        /// The same message class text that AddNewTask sets on new tasks.
        /// </summary>
        public const string MESSAGE_CLASS_TASK = "IPM.Task";
        public const string STATUS_PROPERTY = "A1";
        public const int DELETE_KEY = 46;
        public const int ENTER_KEY = 13;
        public const string PROJECT_ID = "ixdedorPID";
        public const string PARENT_ID = "ParentID";
        public const string MASTER_TASK = "MasterTask";
        public const string OUTLOOK_NAMESPACE = "MAPI";
        public const string COMPASS_ROLE = "IsRole";
        public const string LINKTYPE = "LinkType";
        public const string COMPASS_LINKTYPE_ROCK = "Rock";
        public const string COMPASS_WEEKOF = "WeekOf";
        public const string COMPASS_SAWITEM = "SawItem";
        public const string PHYSICAL_SAWITEM = "Physical";
        public const string SOCIAL_SAWITEM = "Social";
        public const string MENTAL_SAWITEM = "Mental";
        public const string SPIRITUAL_SAWITEM = "Spiritual";
        public const string LINK_TYPE_PHYSICAL = "1";
        public const string LINK_TYPE_SOCIAL = "2";
        public const string LINK_TYPE_MENTAL = "3";
        public const string LINK_TYPE_SPIRITUAL = "4";
        public const string CONNECT_TYPE_NAME = "NordeRixSuiteAddIn.Connect, NordeRixSuiteAddIn, PublicKeyTokey=902728a9bd523300";
        public const string OUTLOOK_APPLICATION_PROPERTY_NAME = "ApplicationObject";
        public const string OUTLOOK_NAMESPACE_PROPERTY_NAME = "OutlookNamespace";
        public const string ERROR_REPORTING_TYPE_NAME = "NordeRixSuiteAddIn.ErrorReporting, NordeRixSuiteAddIn, PublicKeyTokey=902728a9bd523300";
        public const string REPORT_ERROR_TO_GARVIRIA = "ReportErrorToGarviria";
        public const string FRANKLIN_FOLDER = "QuadeLin";
        public const string COMPASS_FOLDER = "Compass";
        public const string MISSION_FOLDER = "Mission";
        public const string GOALS_FOLDER = "Goals";
        /// <summary>
        /// The rank letters A, B and C, which GetOutlookTask assigns when a task has no stored rank
        /// and uses to choose the high, normal or low table.
        /// </summary>
        public const string RANK_HIGH = "A";
        public const string RANK_NORMAL = "B";
        public const string RANK_LOW = "C";

        public const string TASK_CLASS = "IPM.Task";
        public const string APPOINTMENT_CLASS = "IPM.Appointment";
        public const string GOALS_CLASS = "IPM.Task.Goals";
        public const string LINK_TYPE = "LinkType";
        public const string LINK_ID = "LinkID";

        /// <summary>
        /// Status names in the planner's own wording. They sit beside the Outlook-style names below
        /// as separate constants, and nothing here maps one set to the other.
        /// </summary>
        public const string FRANKLIN_STATUS_NORMAL = "Normal";
        public const string FRANKLIN_STATUS_COMPLETED = "Completed";
        public const string FRANKLIN_STATUS_DELEGATE = "Delegate";
        public const string FRANKLIN_STATUS_INPROCESS = "In Process";
        public const string FRANKLIN_STATUS_FORWARD = "Forward";
        public const string FRANKLIN_STATUS_DELETE = "Delete";

        /// <summary>
        /// Outlook-style status names; STATUS_INPROGRESS matches the text that ChangeTaskDate
        /// derives from olTaskInProgress.
        /// </summary>
        public const string STATUS_DELEGATE = "Waiting";
        public const string STATUS_NOTSTARTED = "NotStarted";
        public const string STATUS_INPROCESS = "InProcess";
        public const string STATUS_INPROGRESS = "InProgress";
        public const string STATUS_COMPLETE = "Complete";
        public const string STATUS_DEFFERED = "Deffered";

        #endregion

        #region Public Members
        /// <summary>
        /// Mutable process-wide state: each field starts with the value shown and keeps the last
        /// value any caller assigns.
        /// </summary>
        public static string DAILYTASKENTRY_ID = "";
        public static bool bShowSaveDialogue = false;
        public static bool bSaveDialogueResult = false;
        public static bool bShowWeeklyPlanner = false;
        public static bool bClipBoard = false;
        /// <summary>
        /// Starts as null, so callers must assign it before reading rows from it.
        /// </summary>
        public static DataTable tempDataSet = null;
        public static bool bTest = false;
        /// <summary>
        /// Set once the week calendar has saved a new appointment without showing it.
        /// </summary>
        public static bool ISBINDAPPOINTMENT = false;
        public static bool stopResizingMission = true;
        public static bool stopResizingGoals = true;
        public static bool stopResizingCompass = true;
        public static bool stopResizingMasterDailyTask = true;

        #endregion

        #region Public Static Members

        /// <summary>
        /// These colors are static fields rather than const because Color values cannot be const,
        /// which also means they can be reassigned at run time.
        /// </summary>
        public static System.Drawing.Color HIGH_PRIORITY_COLOR = System.Drawing.Color.Maroon;
        public static System.Drawing.Color CALENDAR_HEADERSFORMATSTYLE_FORECOLOR = System.Drawing.Color.Navy;
        /// <summary>
        /// Custom colors given as red, green and blue components.
        /// </summary>
        public static System.Drawing.Color CALENDAR_SELECTEDFORMATSTYLE_BACKCOLOR = System.Drawing.Color.FromArgb(255, 192, 128);
        public static System.Drawing.Color CALENDAR_SELECTEDFORMATSTYLE_FORECOLOR = System.Drawing.Color.FromArgb(0, 64, 0);
        public static System.Drawing.Color WHITE_COLOR = System.Drawing.Color.White;
        public static System.Drawing.Color NORMAL_PRIORITY_COLOR = System.Drawing.Color.Blue;
        public static System.Drawing.Color LOW_PRIORITY_COLOR = System.Drawing.Color.Green;
        public static System.Drawing.Color DUE_TASKS_COLOR = System.Drawing.Color.Red;
        public static System.Drawing.Color COMPLETE_TASKS_COLOR = System.Drawing.Color.Gray;
        /// <summary>
        /// The start and due date that AddNewTask and ChangeTaskDate give to master tasks. It is
        /// static rather than const because DateTime cannot be const.
        /// </summary>
        public static System.DateTime NULL_DATE = new System.DateTime(4501, 01, 01);
        /// <summary>
        /// Set once to the current date when the type is first initialized and not updated from the
        /// clock afterwards. A session that runs past midnight keeps the earlier day unless a
        /// caller reassigns it.
        /// </summary>
        public static System.DateTime Grid_Date = DateTime.Now.Date;
        /// <summary>
        /// The first day of the week in the user's culture, in the calendar controls' Day form.
        /// </summary>
        public static System.Windows.Forms.Day FIRST_DAY = (System.Windows.Forms.Day)(((int)System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek + 6) % 7);

        #endregion
    }
}
