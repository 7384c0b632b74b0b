/*
 * Static helpers shared between a day planner and Outlook. They style a calendar control, turn the
 * configured first weekday into schedule, calendar and integer forms, pair the A, B and C task
 * grids with ranks and Outlook importance, and translate task statuses in both directions. The
 * project and category lookups report any failure and return null, while Project_ComboCell lets
 * exceptions reach the caller. MoveTaskDate writes each selected grid row as a change request into
 * a table the caller owns, then removes moved rows from the grid. Every failure ends in
 * ReportErrorToGarviria, which finds its reporting method by reflection at run time.
 */
#region Using Directives

using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;

using Microsoft.Office.Interop.Outlook;
 
using Janus.Windows.Schedule;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;

using NordeRixSuiteForms.Outliner;
using NordeRixSuiteAddIn.HelperClasses;


#endregion

namespace OutlookClassLibraries
{
    #region Common Class Definition

    /// <summary>
    ///  Common class for General Class Library
    /// </summary>
    public class Common
    {
        #region Constructor

        /// <summary>
        /// Common Constructor
        /// </summary>
        public Common()
        {
        }
        #endregion

        #region Public Methods


        //Fill the projects list
        public static ArrayList FillProjectsComboCell()
        {
            //Get projects from outliner
            ArrayList alProjects = null;

            // Any exception from building or querying the list is reported and swallowed, so
            // callers receive null instead and must check for it.
            try
            {
                //Get all projects
                ProjectList pl = new ProjectList();
                alProjects = pl.GetProjects(true);
            }
            catch (System.Exception err)
            {
                //Error
                ReportErrorToGarviria(err, "Exception in OutlookClassLibraries/Common/FillProjectsComboCell");
            }

            return alProjects;
        }


        //Set Calendar control properties
        public static void Set_Calendar_Properties(Calendar calendar)
        {

            // Header and day-header text share one color constant, and the selected-day foreground
            // constant is also used for ordinary day text.
            calendar.HeadersFormatStyle.ForeColor = Constants.CALENDAR_HEADERSFORMATSTYLE_FORECOLOR;
            calendar.DaysHeadersFormatStyle.ForeColor = Constants.CALENDAR_HEADERSFORMATSTYLE_FORECOLOR;
            calendar.SelectedFormatStyle.BackColor = Constants.CALENDAR_SELECTEDFORMATSTYLE_BACKCOLOR;
            calendar.SelectedFormatStyle.ForeColor = Constants.CALENDAR_SELECTEDFORMATSTYLE_FORECOLOR;
            calendar.DaysFormatStyle.ForeColor = Constants.CALENDAR_SELECTEDFORMATSTYLE_FORECOLOR;
            calendar.UseThemes = false;
            calendar.HeadersFormatStyle.BackColor = Constants.WHITE_COLOR;
            calendar.HeaderAppearance = Janus.Windows.Schedule.Appearance.Flat;
            calendar.UseMonthSelector = false;
            calendar.ShowTrailingDays = false;
            // Both the current date and the first shown month come from the clock at call time, so
            // the control opens on the month containing today.
            calendar.CurrentDate = DateTime.Now;
            calendar.FirstMonth = DateTime.Now;
            // The week start comes from the shared Constants.FIRST_DAY setting, which keeps this
            // calendar in step with schedules set up through GetFirstScheduleDayOfWeek.
            calendar.FirstDayOfWeek = GetFirstCalendarDayOfWeek();
        }


        /// <summary>
        /// function to obtain the windows culture-specific first day of week for schedule.
        /// </summary>
        /// <returns></returns>
        public static ScheduleDayOfWeek GetFirstScheduleDayOfWeek()
        {
            // Maps the Day value in Constants.FIRST_DAY one-for-one onto the schedule enum, and
            // any value outside the seven days falls back to Sunday, the same default the two
            // sibling methods use.
            switch (Constants.FIRST_DAY)
            {
                case Day.Sunday:
                    return ScheduleDayOfWeek.Sunday;

                case Day.Monday:
                    return ScheduleDayOfWeek.Monday;

                case Day.Tuesday:
                    return ScheduleDayOfWeek.Tuesday;

                case Day.Wednesday:
                    return ScheduleDayOfWeek.Wednesday;

                case Day.Thursday:
                    return ScheduleDayOfWeek.Thursday;

                case Day.Friday:
                    return ScheduleDayOfWeek.Friday;

                case Day.Saturday:
                    return ScheduleDayOfWeek.Saturday;

                default:
                    return ScheduleDayOfWeek.Sunday;
            }
        }


        //function to obtain the culture-specific first day of week for calendar.
        public static CalendarDayOfWeek GetFirstCalendarDayOfWeek()
        {
            // Uses the same mapping as GetFirstScheduleDayOfWeek but targets the calendar enum, so
            // calendar and schedule controls start the week on the same day.
            switch (Constants.FIRST_DAY)
            {
                case Day.Sunday:
                    return CalendarDayOfWeek.Sunday;

                case Day.Monday:
                    return CalendarDayOfWeek.Monday;

                case Day.Tuesday:
                    return CalendarDayOfWeek.Tuesday;

                case Day.Wednesday:
                    return CalendarDayOfWeek.Wednesday;

                case Day.Thursday:
                    return CalendarDayOfWeek.Thursday;

                case Day.Friday:
                    return CalendarDayOfWeek.Friday;

                case Day.Saturday:
                    return CalendarDayOfWeek.Saturday;

                default:
                    return CalendarDayOfWeek.Sunday;
            }
        }


        //function to obtain the culture-specific first day of week as a number (Sunday = 0).
        public static int GetFirstIntDayOfWeek()
        {
            // Numbers follow a Sunday-based week: for example, FIRST_DAY Wednesday gives 3, and an
            // unmatched value gives 0, the same result as Sunday.
            switch (Constants.FIRST_DAY)
            {
                case Day.Sunday:
                    return 0;

                case Day.Monday:
                    return 1;

                case Day.Tuesday:
                    return 2;

                case Day.Wednesday:
                    return 3;

                case Day.Thursday:
                    return 4;

                case Day.Friday:
                    return 5;

                case Day.Saturday:
                    return 6;

                default:
                    return 0;
            }
        }


        /// <summary>
        /// Get the grid importance
        /// </summary>
        /// <param name="gridControl">Grid control</param>
        /// <returns></returns>
        public static OlImportance GetGridImportance(GridControl gridControl)
        {
            // Importance is chosen by the control's Name alone: gridATask gives high, gridBTask
            // gives normal, and every other name gives low, so renaming a grid changes the
            // importance of its tasks.
            switch (gridControl.Name)
            {
                case "gridATask":
                    return OlImportance.olImportanceHigh;

                case "gridBTask":
                    return OlImportance.olImportanceNormal;

                default:
                    return OlImportance.olImportanceLow;
            }
        }


        /// <summary>
        /// function to get the grid rank
        /// </summary>
        /// <param name="sGridName">Task Grid Name</param>
        /// <returns></returns>
        public static string GetGridRank(string sGridName)
        {
            // Uses the same grid names as GetGridImportance, so rank and importance stay paired as
            // A with high, B with normal and C with low. A null name throws here because Equals is
            // called on it.
            if (sGridName.Equals("gridATask"))
            {
                return "A";
            }
            else if (sGridName.Equals("gridBTask"))
            {
                return "B";
            }
            else
            {
                return "C";
            }
        }
        /// <summary>
        /// Function to get sorted master category from outlook
        /// </summary>
        /// <returns></returns>
        public static ArrayList GetSortedCategories()
        {
            ArrayList alCategories = null;

            // On failure the error is reported and null is returned, so callers cannot tell an
            // error from a missing list without a null check.
            try
            {
                alCategories = OutlookHelper.GetSortedMasterCategoryList();
            }
            catch (System.Exception err)
            {
                //Error
                ReportErrorToGarviria(err, "Prob. in outllookclasslib/GetCategories");
            }

            return alCategories;
        }

        //Projects datatable for combo cell from projects list
        public static DataTable Project_ComboCell()
        {
            // There is no try block here, unlike FillProjectsComboCell, so any failure from
            // ProjectList reaches the caller.
            ProjectList pl = new ProjectList();
            ArrayList alproject = pl.GetProjects(true);
            Project p;
            // Both columns are added without a type and therefore hold strings, so a project ID of
            // 42 is stored as the text "42".
            DataTable dtprojects = new DataTable("Projects");
            dtprojects.Columns.Add("ProjectId");
            dtprojects.Columns.Add("ProjectName");
            for (int i = 0; i < alproject.Count; i++)
            {
                // Entries must be Project instances, because the as cast yields null for any other
                // type.
                p = alproject[i] as Project;
                DataRow dr = dtprojects.NewRow();
                dr["ProjectId"] = p.ProjectID.ToString();
                dr["ProjectName"] = p.Name.ToString();
                dtprojects.Rows.Add(dr);
            }
            return dtprojects;
        }

        //Manage date time
        public static DateTime ManageDate(string sDate)
        {
            try
            {
                // Null, empty text and the literal "None" all mean no date and map to the
                // Constants.NULL_DATE marker.
                if (sDate == null || sDate.Equals(string.Empty) || sDate.Equals("None"))
                {
                    return Constants.NULL_DATE;
                }
                else
                {
                    // Parsing follows the current thread culture, so the same text can give
                    // different days on differently configured machines.
                    return DateTime.Parse(sDate);
                }
            }
            catch
            {
                // Text that cannot be parsed gives the NULL_DATE marker, the same as no date.
                return Constants.NULL_DATE;
            }
        }


        //Function to convert planner status into outlook tasks status
        public static OlTaskStatus TaskStatus(string status)
        {
            // Several spellings map to one Outlook status: "Complete" and "Completed" both give
            // olTaskComplete, and "Normal" and "NotStarted" both give olTaskNotStarted. Matching
            // is case-sensitive, and unknown text, including null, falls through to not started.
            switch (status)
            {
                case "Completed":
                    return OlTaskStatus.olTaskComplete;

                case "Complete":
                    return OlTaskStatus.olTaskComplete;

                case "Deffered":
                    return OlTaskStatus.olTaskDeferred;

                case "InProgress":
                    return OlTaskStatus.olTaskInProgress;

                case "In Process":
                    return OlTaskStatus.olTaskInProgress;

                case "InProcess":
                    return OlTaskStatus.olTaskInProgress;

                case "NotStarted":
                    return OlTaskStatus.olTaskNotStarted;

                case "Normal":
                    return OlTaskStatus.olTaskNotStarted;

                case "Waiting":
                    return OlTaskStatus.olTaskWaiting;

                case "Delegate":
                    return OlTaskStatus.olTaskWaiting;

                default:
                    return OlTaskStatus.olTaskNotStarted;
            }
        }


        /// <summary>
        /// Function to get the planner status from outlook status coding 
        /// </summary>
        /// <param name="taskStatus">Outlook standard status</param>
        /// <returns></returns>
        public static string GetQuadeLinStatus(string taskStatus)
        {
            // Accepts the full enum text, the bare member name or a digit string; for example "2"
            // and "olTaskComplete" both give "Completed". Deferred maps to "Forward", which
            // TaskStatus does not list, so a deferred task that goes through both methods comes
            // back as not started, while "Delegate" and "In Process" come back as waiting and in
            // progress.
            switch (taskStatus)
            {
                case "Outlook.OlTaskStatus.olTaskNotStarted":
                    return "Normal";
                case "olTaskNotStarted":
                    return "Normal";
                case "0":
                    return "Normal";
                case "2":
                    return "Completed";
                case "Outlook.OlTaskStatus.olTaskComplete":
                    return "Completed";
                case "olTaskComplete":
                    return "Completed";
                case "Outlook.OlTaskStatus.olTaskWaiting":
                    return "Delegate";
                case "olTaskWaiting":
                    return "Delegate";
                case "3":
                    return "Delegate";
                case "Outlook.OlTaskStatus.olTaskInProgress":
                    return "In Process";
                case "olTaskInProgress":
                    return "In Process";
                case "1":
                    return "In Process";
                case "4":
                    return "Forward";
                case "olTaskDeferred":
                    return "Forward";
                case "Outlook.OlTaskStatus.olTaskDeferred":
                    return "Forward";
                default:
                    return "Normal";
            }
        }


        /// <summary>
        /// When the moveTask is perfomed by the use (without dragging) then this function will be called.
        /// </summary>
        /// <param name="gridView">grid</param>
        /// <param name="dtSelectedDate">New date</param>
        public static void MoveTaskDate(DateTime dtSelectedDate, GridControl Grid, DateTime dtCurrentDate, bool IsMasterTask, ref DataTable datatb)
        {
            //Delete the value of grid and updated into database
            try
            {
                int iRow = 0; //selected row
                GridView GridView = (GridView)Grid.Views[0];

                bool bIsCompleted = false;

                // Row handles are captured once, before any row is deleted, so both loops below
                // work from the same list.
                int[] iSelectedRow = GridView.GetSelectedRows();

                for (int iCounter = 0; iCounter < iSelectedRow.Length; iCounter++)
                {
                    iRow = iSelectedRow[iCounter];
                    bIsCompleted = false;
                    // Column positions are fixed: display text "Checked" in column 2 marks a
                    // completed task, and columns 7, 4, 10, 3 and 9 feed the request row, so
                    // reordering the grid's columns changes what is recorded.
                    if (GridView.GetRowCellDisplayText(iRow, GridView.Columns[2]).ToString().Equals("Checked"))//The value of cmpeleted set checked when completed status selected
                        bIsCompleted = true;
                    // datatb must already have at least twelve columns. dr[2] keeps its default,
                    // and dr[3] tags the row as a ChangeTaskDate request that carries the new
                    // date, the grid name and the master flag.
                    DataRow dr = datatb.NewRow();
                    dr[0] = (GridView.GetRowCellDisplayText(iRow, GridView.Columns[7]).ToString());
                    dr[1] = bIsCompleted;
                    dr[3] = "ChangeTaskDate";
                    dr[4] = dtSelectedDate.Date;
                    dr[5] = Grid.Name.ToString();
                    dr[6] = (GridView.GetRowCellDisplayText(iRow, GridView.Columns[4])).ToString();
                    dr[7] = (GridView.GetRowCellDisplayText(iRow, GridView.Columns[10])).ToString();
                    dr[8] = (GridView.GetRowCellDisplayText(iRow, GridView.Columns[3])).ToString();
                    dr[9] = (GridView.GetRowCellDisplayText(iRow, GridView.Columns[9])).ToString();
                    // Categories is read by column name from the cell value rather than the
                    // display text. A null value throws here, which skips all remaining rows and
                    // goes to the catch.
                    dr[10] = ((GridView.GetRowCellValue(iRow, GridView.Columns["Categories"])).ToString());
                    dr[11] = (IsMasterTask);
                    datatb.Rows.Add(dr);
                    //Changing  the display value of grid for further use
                    GridView.GetDataRow(iRow)["DueDate"] = dtSelectedDate.ToShortDateString();
                }

                //Deleting the value from grid which is droped
                for (int i = iSelectedRow.Length - 1; i > -1; i--)
                {
                    // Rows are deleted from the last selected handle back to the first, so earlier
                    // deletions do not shift handles still to be used. A task moved to a future
                    // date is always removed. Otherwise it stays only when the grid shows today or
                    // the date did not change, and the task is neither completed in data column 0
                    // nor a master task.
                    if (!(dtSelectedDate.Date > DateTime.Now.Date))
                    {
                        // For example, if the grid shows today and an open, non-master task is
                        // moved to today or an earlier day, it stays visible with its updated
                        // DueDate; the same task moved to tomorrow is deleted. bool.Parse needs
                        // column 0 to hold True or False text.
                        if (((dtCurrentDate.Date == DateTime.Now.Date) || (dtSelectedDate.Date == dtCurrentDate.Date)) && !bool.Parse(GridView.GetDataRow(iSelectedRow[i])[0].ToString()) && !IsMasterTask) //if the calendar is the current calendar then do not delete the row
                        {
                            continue;
                        }
                    }
                    GridView.DeleteRow(iSelectedRow[i]);
                }
            }
            catch (System.Exception err)
            {
                //Error
                ReportErrorToGarviria(err, "Exception in OutlookClassLibraries/Common/MoveTaskDate");
            }
        }


        //Function to report error
        public static void ReportErrorToGarviria(System.Exception err, string description)
        {
            try
            {
                // The reporting type is resolved by assembly-qualified name with throwOnError set
                // and case-sensitive lookup, so a missing assembly or type ends up in the catch
                // below.
                Type t = Type.GetType("NordeRixSuiteAddIn.ErrorReporting, NordeRixSuiteAddIn, PublicKeyTokey=902728a9bd523300", true, false);
                // The lookup asks for an overload taking exactly an Exception and a string, and
                // Invoke with a null target succeeds only if that method is static.
                System.Reflection.MethodInfo objMethod = t.GetMethod("ReportErrorToGarviria", new Type[] { typeof(System.Exception), typeof(string) });
                object[] errObj = new object[2];
                errObj[0] = err;
                errObj[1] = description;
                objMethod.Invoke(null, errObj);
            }
            catch
            {
                // Any failure in the lookup or in the reporter is reduced to this one message box,
                // and the original exception is not shown.
                System.Windows.Forms.MessageBox.Show("Error reporting failed.  Check that the product is properly installed.", "NordeRix Suite Error");
            }
        }

        #endregion
        #region Helper Methods
        /// <summary>
        /// Releases one reference on the COM wrapper through Marshal.ReleaseComObject and does
        /// nothing for null input.
        /// </summary>
        internal static void CleanlyReleaseComObject(object obj)
        {
            if (obj != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
                obj = null;
            }
        }
        #endregion
    }
    #endregion
}
