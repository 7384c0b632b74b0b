/*
 * Rules for the tasks of the project outline and the task pad (014): the status picture of a task,
 * a task's duration in days from its dates, work in minutes shown in the unit that fits it, dates
 * shown for reports, and the row ID at the end of an outline path.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using NordeRixSuiteAddIn.Images;

namespace NordeRixSuiteAddIn.HelperClasses
{
    public sealed partial class TaskHelper
    {
        /// <summary>
        /// The units work is shown in; the values are the positions of the work unit combo boxes.
        /// </summary>
        public enum WorkUnit
        {
            Minutes = 0,
            Hours = 1,
            Days = 2,
            Weeks = 3,
        }

        /// <summary>
        /// Minutes in each unit, by WorkUnit value: Outlook's working day of 8 hours and week of 5
        /// days.
        /// </summary>
        private static readonly int[] s_minutesPerUnit = { 1, 60, 480, 2400 };

        /// <summary>
        /// The gesture picture of a task: complete, in process, forwarded (deferred), delegated
        /// (waiting, or assigned to someone else) or normal.
        /// </summary>
        public static ToolbarImages.ImageIndex StatusImage(OlTaskStatus status, OlTaskOwnership ownership)
        {
            switch (status)
            {
                case OlTaskStatus.olTaskComplete:
                    return ToolbarImages.ImageIndex.ImgGestureComplete;
                case OlTaskStatus.olTaskInProgress:
                    return ToolbarImages.ImageIndex.ImgGestureInProcess;
                case OlTaskStatus.olTaskDeferred:
                    return ToolbarImages.ImageIndex.ImgGestureForward;
                case OlTaskStatus.olTaskWaiting:
                    return ToolbarImages.ImageIndex.ImgGestureDelegate;
            }
            return ownership == OlTaskOwnership.olDelegatedTask ? ToolbarImages.ImageIndex.ImgGestureDelegate : ToolbarImages.ImageIndex.ImgGestureNotComplete;
        }

        /// <summary>
        /// Days from start to due, both counted: a task starting and due on the same day lasts 1.
        /// Without both dates (or with due before start) it is 0.
        /// </summary>
        public static decimal CalculateDuration(DateTime startDate, DateTime dueDate)
        {
            if (startDate == OutlookHelper.NULL_DATE || dueDate == OutlookHelper.NULL_DATE || dueDate.Date < startDate.Date)
            {
                return 0;
            }
            return (decimal)(dueDate.Date - startDate.Date).TotalDays + 1;
        }

        /// <summary>
        /// The largest unit that holds the minutes a whole number of times; no work shows in hours.
        /// </summary>
        public static WorkUnit GetWorkUnit(int minutes)
        {
            if (minutes == 0)
            {
                return WorkUnit.Hours;
            }
            for (int unit = (int)WorkUnit.Weeks; unit > (int)WorkUnit.Minutes; unit--)
            {
                if (minutes % s_minutesPerUnit[unit] == 0)
                {
                    return (WorkUnit)unit;
                }
            }
            return WorkUnit.Minutes;
        }

        /// <summary>
        /// Minutes in one unit, by its combo position.
        /// </summary>
        public static int GetFactor(int unitIndex)
        {
            return s_minutesPerUnit[unitIndex];
        }

        public static decimal GetDisplayWork(int minutes, WorkUnit unit)
        {
            return (decimal)minutes / s_minutesPerUnit[(int)unit];
        }

        public static string GetWorkUnitText(int minutes, WorkUnit unit)
        {
            string text = unit.ToString().ToLower();
            return GetDisplayWork(minutes, unit) == 1 ? text.Substring(0, text.Length - 1) : text;
        }

        public static string GetDurationText(decimal days)
        {
            return days == 1 ? "1 day" : days.ToString() + " days";
        }

        /// <summary>
        /// "None" for no date, else the date in the user's short format.
        /// </summary>
        public static string GetDateDisplayString(DateTime date)
        {
            return date == OutlookHelper.NULL_DATE ? "None" : date.ToShortDateString();
        }

        /// <summary>
        /// An outline path is the row IDs from the top down, joined by dots; the last is the row's own.
        /// </summary>
        public static string GetMyIDFromFullpath(string fullpath)
        {
            if (fullpath == null)
            {
                return "";
            }
            return fullpath.Substring(fullpath.LastIndexOf('.') + 1);
        }
    }
}
