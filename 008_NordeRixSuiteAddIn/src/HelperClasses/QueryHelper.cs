/*
 * Builds pairs of filters for reading items through a SQL-like query layer over MAPI fields. One
 * is a SqlQueryWithParameters whose where text holds {n} slots filled by bound values; the other
 * is often a matching string in the mail client's bracketed [Property] filter syntax. The static
 * constructor parses every select list and where fragment once. Each public method then pairs a
 * select with a where, binds entry IDs, dates, categories or message classes, and joins fragments
 * with AND or OR. The ...Queries methods return both forms, and some of them trace both. The
 * ...Query variants delegate to them and drop the string, and private helpers format dates and
 * render queries for tracing.
 */
using System;
using Outlook = Microsoft.Office.Interop.Outlook;
using Garviria.Mapi;
using Garviria.OnCourse;
using Garviria.Data;
using C1.WPF.Schedule;


namespace NordeRixSuiteAddIn.HelperClasses
{
    public class QueryHelper
    {
        #region Interceptor Constants

        /// <summary>
        /// Expression text spliced into the parsed where clauses and evaluated by the query layer
        /// when the query runs, so the daily list for today needs no bound values. The WithUTCKind
        /// pair is compared against start and due dates, and the InUTC pair against completion
        /// times.
        /// </summary>
        private const string cLocalTodayWithUTCKind = "LocalTodayWithUTCKind()";
        private const string cLocalTomorrowWithUTCKind = "(LocalTodayWithUTCKind() + AsType(System.TimeSpan, '1'))";
        private const string cLocalTodayInUTC = "LocalTodayInUTC()";
        private const string cLocalTomorrowInUTC = "(LocalTodayInUTC() + AsType(System.TimeSpan, '1'))";

        #endregion
        #region Interceptor Query Components

        /// <summary>
        /// These select lists and where fragments are parsed once in the static constructor and
        /// shared by every call. The builders below only wrap them in new SqlQuery objects instead
        /// of parsing text again.
        /// </summary>
        private static SqlSelect s_SelectEntryId;
        private static SqlWhere s_WhereCategory;
        private static SqlWhere s_WhereMessageClass;
        private static SqlWhere s_WhereMessageClassNot;
        private static SqlWhere s_WhereComplete;
        private static SqlWhere s_WhereNotComplete;
        private static SqlWhere s_WhereProjectId;
        private static SqlWhere s_WhereEntryId;

        private static SqlSelect s_ProjectTasksSelect;
        private static SqlSelect s_SelectProjects;
        private static SqlSelect s_SelectTaskList;
        private static SqlWhere s_WhereDailyTaskListToday;
        private static SqlWhere s_WhereDailyTaskListNotToday;
        private static SqlWhere s_WhereMasterTaskList;
        private static SqlWhere s_WhereOverdueTasks;
        private static SqlSelect s_VistaGadgetSelect;
        private static SqlSelect s_MissionValuesSelect;

        private static SqlSelect s_CompassSelect;
        private static SqlWhere s_CompassWhere;

        private static SqlSelect s_GoalsSelect;

        private static SqlSelect s_SchedulerSelect;
        private static SqlWhere s_SchedulerWhere;

        private static SqlSelect s_DailyNotesSelect;
        private static SqlWhere s_DailyNotesWhere;

        private static SqlSelect s_SelectTasksNotAssignedToAProject;
        private static SqlWhere s_WhereNotAssignedToAProject;

        private static SqlSelect s_SelectTaskForProductivityReport;
        private static SqlWhere s_WhereTaskCompletedInDateRange;
        private static SqlWhere s_WhereTaskDueInDateRange;

        #endregion

        static QueryHelper()
        {
            s_SelectEntryId = new SqlSelect(MapiFields.Field_PR_ENTRYID);
            // In String.Format the doubled braces survive as a literal {0}, which becomes the slot
            // later filled by a SqlQueryWithParameters value, while the single {0} is replaced now
            // by the field name, giving '<field> = {0}'.
            s_WhereCategory = SqlWhere.Parse(String.Format("{0} = {{0}}", MapiFields.Field_Categories));
            s_WhereMessageClass = SqlWhere.Parse(String.Format("{0} = {{0}}", MapiFields.Field_PR_MESSAGE_CLASS));
            s_WhereMessageClassNot = SqlWhere.Parse(String.Format("{0} <> {{0}}", MapiFields.Field_PR_MESSAGE_CLASS));
            // Booleans are written as AsType(System.Boolean, ...) casts rather than bare literals,
            // and these two fragments take no bound values.
            s_WhereComplete = SqlWhere.Parse(String.Format("{0} = AsType(System.Boolean, 'true')", MapiFields.Field_Task_Completed));
            s_WhereNotComplete = SqlWhere.Parse(String.Format("{0} = AsType(System.Boolean, 'false')", MapiFields.Field_Task_Completed));
            s_WhereProjectId = SqlWhere.Parse(String.Format("{0} = {{0}}", MapiFields.Field_FranklinCovey_PROJECTID));
            s_WhereEntryId = SqlWhere.Parse(String.Format("{0} = {{0}}", MapiFields.Field_PR_ENTRYID));

            // This is the widest select here. Single-item lookups by entry ID reuse it, so they
            // return the same columns as a whole project query.
            s_ProjectTasksSelect = new SqlSelect(
                MapiFields.Field_PR_ENTRYID,
                MapiFields.Field_PR_SUBJECT,
                MapiFields.Field_Task_Completed,
                MapiFields.Field_FranklinCovey_SEQUENCE,
                MapiFields.Field_FranklinCovey_FULLPATH,
                MapiFields.Field_Task_Status,
                MapiFields.Field_Task_DateDue,
                MapiFields.Field_Task_DateStart,
                MapiFields.Field_Task_FractionComplete,
                MapiFields.Field_PR_SENDER_NAME,
                MapiFields.Field_FranklinCovey_A1,
                MapiFields.Field_PR_IMPORTANCE,
                MapiFields.Field_FranklinCovey_TYPE,
                MapiFields.Field_PR_DISPLAY_TO,
                MapiFields.Field_Categories,
                MapiFields.Field_FranklinCovey_FLAG,
                MapiFields.Field_FranklinCovey_PROJECTID,
                MapiFields.Field_Task_ActualWork,
                MapiFields.Field_Task_TotalWork,
                MapiFields.Field_Task_DateTimeCompleted
                );

            // Holds only the columns needed to list projects. It is used with or without the
            // not-complete filter.
            s_SelectProjects = new SqlSelect(
                MapiFields.Field_PR_ENTRYID,
                MapiFields.Field_PR_SUBJECT,
                MapiFields.Field_Task_Completed,
                MapiFields.Field_FranklinCovey_SEQUENCE,
                MapiFields.Field_FranklinCovey_PROJECTID
                );

            // Every fragment ANDed into a task-list query below is built on this same select, so
            // the combined query keeps one column set.
            s_SelectTaskList = new SqlSelect(
                MapiFields.Field_PR_STORE_ENTRYID,
                MapiFields.Field_PR_ENTRYID,
                MapiFields.Field_PR_SUBJECT,
                MapiFields.Field_Task_Completed,
                MapiFields.Field_Task_Status,
                MapiFields.Field_Task_DateDue,
                MapiFields.Field_Task_DateStart,
                MapiFields.Field_Task_FractionComplete,
                MapiFields.Field_PR_SENDER_NAME,
                MapiFields.Field_FranklinCovey_A1,
                MapiFields.Field_PR_IMPORTANCE,
                MapiFields.Field_PR_DISPLAY_TO,
                MapiFields.Field_Categories,
                MapiFields.Field_FranklinCovey_PROJECTID
                );

            // Today's list: open tasks with a due date that started before tomorrow, or have no
            // start and are due before tomorrow, plus tasks completed today. Mapping: {0} start,
            // {1} due, {2} complete, {3} completion time, {5} local tomorrow, {6} and {7} today
            // and tomorrow in UTC. Any due date before tomorrow qualifies, so open overdue tasks
            // stay on today's list.
            s_WhereDailyTaskListToday = SqlWhere.Parse(String.Format(
                "(({0} < {5} OR ({0} = null AND {1} < {5})) AND {2} = AsType(System.Boolean, 'false')"
                + " AND (NOT {1} = null)) OR ({2} = AsType(System.Boolean, 'true') AND {3} >= {6} AND {3} < {7})",
                MapiFields.Field_Task_DateStart, MapiFields.Field_Task_DateDue, MapiFields.Field_Task_Completed, MapiFields.Field_Task_DateTimeCompleted,
                cLocalTodayWithUTCKind, cLocalTomorrowWithUTCKind, cLocalTodayInUTC, cLocalTomorrowInUTC
                ));

            // Another day's list with four bound values: {0} the local day start, {1} the next
            // local day start, and {2} and {3} the same bounds in UTC for completion times. Unlike
            // the today form, it also needs the due date on or after the day start, so tasks
            // already overdue before that day drop out.
            s_WhereDailyTaskListNotToday = SqlWhere.Parse(String.Format(
                "(({0} <= {{0}} OR ({0} = null AND {1} < {{1}}))"
                + " AND {1} >= {{0}} AND {2} = AsType(System.Boolean, 'false')"
                + " AND (NOT {1} = null)) OR ({2} = AsType(System.Boolean, 'true') AND {3}"
                + " >= {{2}} AND {3} < {{3}})",
                MapiFields.Field_Task_DateStart, MapiFields.Field_Task_DateDue, MapiFields.Field_Task_Completed, MapiFields.Field_Task_DateTimeCompleted
                ));

            // The master list holds tasks with neither a start nor a due date. The daily forms
            // require a due date for open tasks, so an open task never lands in both lists.
            s_WhereMasterTaskList = SqlWhere.Parse(String.Format("{0} = null AND {1} = null", MapiFields.Field_Task_DateStart, MapiFields.Field_Task_DateDue));

            // Open tasks whose due date is before Today(), which is evaluated when the query runs;
            // no values are bound.
            s_WhereOverdueTasks = SqlWhere.Parse(String.Format(
                "(NOT {0} = null) AND {0} < Today() AND {1} = AsType(System.Boolean, 'false')",
                MapiFields.Field_Task_DateDue, MapiFields.Field_Task_Completed
                ));

            // GetVistaGadgetQueries uses this with no where clause, so it returns these four
            // columns for every item.
            s_VistaGadgetSelect = new SqlSelect(
                MapiFields.Field_PR_ENTRYID,
                MapiFields.Field_PR_SUBJECT,
                MapiFields.Field_PR_LAST_MODIFICATION_TIME,
                MapiFields.Field_PR_MESSAGE_CLASS
                );

            s_MissionValuesSelect = new SqlSelect(
                MapiFields.Field_PR_SUBJECT,
                MapiFields.Field_PR_ENTRYID,
                MapiFields.Field_FranklinCovey_Order,
                MapiFields.Field_PR_STORE_ENTRYID
                );

            s_CompassSelect = new SqlSelect(
                MapiFields.Field_FranklinCovey_ParentID,
                MapiFields.Field_PR_SUBJECT,
                MapiFields.Field_PR_ENTRYID,
                MapiFields.Field_FranklinCovey_IsRole,
                MapiFields.Field_FranklinCovey_IsSaw,
                MapiFields.Field_FranklinCovey_LinkID,
                MapiFields.Field_FranklinCovey_LinkType,
                MapiFields.Field_FranklinCovey_SawItem,
                MapiFields.Field_FranklinCovey_SortOrder,
                MapiFields.Field_FranklinCovey_WeekOf,
                MapiFields.Field_FranklinCovey_WeekOfRestriction,
                MapiFields.Field_Task_Completed
                );
            // Matches message class and week-of restriction, both bound as strings. The week is
            // the MMddyyyy text from GetCompassWeekString, so matching is exact text equality, not
            // a date comparison.
            s_CompassWhere = SqlWhere.Parse(String.Format(
                "{0} = {{0}} AND {1} = {{1}}",
                MapiFields.Field_PR_MESSAGE_CLASS, MapiFields.Field_FranklinCovey_WeekOfRestriction
                ));

            s_GoalsSelect = new SqlSelect(
                MapiFields.Field_Task_Completed,
                MapiFields.Field_PR_SUBJECT,
                MapiFields.Field_Task_DateDue,
                MapiFields.Field_PR_ENTRYID,
                MapiFields.Field_PR_STORE_ENTRYID,
                MapiFields.Field_FranklinCovey_ParentID,
                MapiFields.Field_FranklinCovey_LinkType,
                MapiFields.Field_FranklinCovey_LinkID,
                MapiFields.Field_FranklinCovey_Order
                );

            s_SchedulerSelect = new SqlSelect(
                MapiFields.Field_PR_STORE_ENTRYID,
                MapiFields.Field_PR_ENTRYID,
                MapiFields.Field_Appointment_IsRecurring,
                MapiFields.Field_Appointment_ReminderOn,
                MapiFields.Field_Appointment_AllDay,
                MapiFields.Field_PR_SUBJECT,
                MapiFields.Field_Appointment_StartTime,
                MapiFields.Field_Appointment_EndTime,
                MapiFields.Field_Appointment_RecurStartTime,
                MapiFields.Field_Appointment_RecurEndTime
                );
            // Tests whether an item overlaps the window [{0},{1}], with both ends inclusive. A
            // non-recurring appointment matches if its start or end falls inside the window or it
            // spans the whole window. Recurring ones get the same test on their recurrence start
            // and end. An item wholly inside matches through the first clause, and one starting
            // before and ending after matches through the third.
            s_SchedulerWhere = SqlWhere.Parse(String.Format(
                "({0} = AsType(System.Boolean, 'false') AND (({1} >= {{0}} AND {1} <= {{1}}) "
                +"OR ({2} >= {{0}} AND {2} <= {{1}}) OR ({1} < {{0}} AND {2} > {{1}}))) OR ("
                + "{0} = AsType(System.Boolean, 'true') AND (({3} >= {{0}} AND {3} <= {{1}}) "
                + "OR ({4} >= {{0}} AND {4} <= {{1}}) OR ({3} < {{0}} AND {4} > {{1}})))",
                MapiFields.Field_Appointment_IsRecurring, MapiFields.Field_Appointment_StartTime, MapiFields.Field_Appointment_EndTime,
                MapiFields.Field_Appointment_RecurStartTime, MapiFields.Field_Appointment_RecurEndTime
                ));


            s_DailyNotesSelect = new SqlSelect(MapiFields.Field_PR_ENTRYID);
            // The message class is quoted straight into the text here instead of bound. Only the
            // half-open journal start range [{0},{1}) takes values, so bounds one day apart cover
            // exactly one day.
            s_DailyNotesWhere = SqlWhere.Parse(String.Format(
                "{0} = '{1}' AND {2} >= {{0}} AND {2} < {{1}}", 
                MapiFields.Field_PR_MESSAGE_CLASS, 
                "IPM.Activity.Daily Record",
                MapiFields.Field_Journal_StartTime
                ));

            s_SelectTasksNotAssignedToAProject = new SqlSelect(
                MapiFields.Field_PR_SUBJECT,
                MapiFields.Field_PR_ENTRYID,
                MapiFields.Field_Task_Status,
                MapiFields.Field_Task_Completed,
                MapiFields.Field_FranklinCovey_SEQUENCE,
                MapiFields.Field_FranklinCovey_FULLPATH,
                MapiFields.Field_FranklinCovey_A1,
                MapiFields.Field_PR_IMPORTANCE,
                MapiFields.Field_Task_DateDue,
                MapiFields.Field_PR_DISPLAY_TO
                );
            // Open tasks whose project ID is null or an empty string; both count as unassigned.
            s_WhereNotAssignedToAProject = SqlWhere.Parse(String.Format(
                "{0} = AsType(System.Boolean, 'false') AND ({1} = null OR {1} = '')",
                MapiFields.Field_Task_Completed, MapiFields.Field_FranklinCovey_PROJECTID
                ));

            s_SelectTaskForProductivityReport = new SqlSelect(
                MapiFields.Field_PR_STORE_ENTRYID, 
                MapiFields.Field_PR_ENTRYID,
                MapiFields.Field_PR_SUBJECT,
                MapiFields.Field_Task_Completed,
                MapiFields.Field_FranklinCovey_A1
                );
            // Half-open range on completion time; GetTasksCompletedInDateRange binds UTC bounds.
            s_WhereTaskCompletedInDateRange = SqlWhere.Parse(String.Format(
                "{0} = AsType(System.Boolean, 'true') AND {1} >= {{0}} AND {1} < {{1}}",
                MapiFields.Field_Task_Completed, MapiFields.Field_Task_DateTimeCompleted
                ));

            // Half-open range on due date; GetTasksDueInDateRange binds midnight bounds with
            // unspecified kind.
            s_WhereTaskDueInDateRange = SqlWhere.Parse(String.Format(
                "{0} >= {{0}} AND {0} < {{1}}", MapiFields.Field_Task_DateDue
                ));
        }

        #region Generated Queries


        /// <summary>
        /// fieldIds become the select list. The entry ID is bound in the byte form returned by
        /// OutlookHelper.GetByteEntryID, because the entry ID column is a binary MAPI property.
        /// </summary>
        public static SqlQueryWithParameters GetPropertiesWhereEntryId(string entryId, params FieldId[] fieldIds)
        {
            return new SqlQueryWithParameters(
                new SqlQuery(new SqlSelect(fieldIds), s_WhereEntryId),
                OutlookHelper.GetByteEntryID(entryId)
                );
        }

        /// <summary>
        /// A non-empty project ID becomes the single bound value of the SQL form and is quoted into
        /// the string filter. The string filter's property name comes from OutlookHelper's mapping
        /// for the project ID field. Null or empty IDs take the else branch.
        /// </summary>
        public static void GetProjectTasksQueries(string projectID,
            out SqlQueryWithParameters sqlQueryWithParameters, out String outlookQuery)
        {
            if (projectID != null && projectID.Length > 0)
            {
                sqlQueryWithParameters = new SqlQueryWithParameters(
                    new SqlQuery(s_ProjectTasksSelect, s_WhereProjectId),
                    projectID);

                outlookQuery =
                    String.Format("[{0}]='{1}'",
                        OutlookHelper.GetOutlookObjectModelPropertyName(MapiFields.Field_FranklinCovey_PROJECTID),
                        projectID)
                        ;
            }
            else
            {
                // Here null is bound as the value of the same '= {0}' fragment, while the string
                // filter tests the property for null directly.
                sqlQueryWithParameters = new SqlQueryWithParameters(
                    new SqlQuery(s_ProjectTasksSelect, s_WhereProjectId),
                    null
                    );

                outlookQuery =
                    String.Format("[{0}] = null",
                        OutlookHelper.GetOutlookObjectModelPropertyName(MapiFields.Field_FranklinCovey_PROJECTID))
                        ;
            }

            // Trace the query.
            TracingHelper.WriteInfo(GetTraceString(sqlQueryWithParameters), TracingHelper.s_SqlQueries);
            TracingHelper.WriteInfo("Outlook Query: " + outlookQuery,
                TracingHelper.s_SqlQueries);
        }

        /// <summary>
        /// Runs the full builder, tracing included, and discards the string filter.
        /// </summary>
        public static void GetProjectTasksQuery(string projectID,
            out SqlQueryWithParameters sqlQueryWithParameters)
        {
            String outlookQuery;
            GetProjectTasksQueries(projectID, out sqlQueryWithParameters, out outlookQuery);
        }

        /// <summary>
        /// Builds the first ID's query, then ORs each further ID's query onto the running result,
        /// so n IDs give one query that matches any of them. Index 0 is read without a check, so
        /// the array needs at least one element. Three IDs give ((q0 OR q1) OR q2).
        /// </summary>
        public static void GetProjectTasksWhereEntryIDs(string[] entryIDs,
            out SqlQueryWithParameters sqlQueryWithParameters)
        {
            GetProjectTaskWhereEntryID(entryIDs[0], out sqlQueryWithParameters);
            for (int i = 1; i < entryIDs.Length; i++)
            {
                SqlQueryWithParameters sqlQueryWithParametersSingle;
                GetProjectTaskWhereEntryID(entryIDs[i], out sqlQueryWithParametersSingle);
                sqlQueryWithParameters = SqlQueryWithParameters.CombineQueriesWithOr(
                    sqlQueryWithParameters,
                    sqlQueryWithParametersSingle
                    );
            }
        }

        /// <summary>
        /// A single-item lookup using the project-task select, with the entry ID bound in byte
        /// form.
        /// </summary>
        public static void GetProjectTaskWhereEntryID(string entryID,
            out SqlQueryWithParameters sqlQueryWithParameters)
        {
            sqlQueryWithParameters = new SqlQueryWithParameters(
                new SqlQuery(s_ProjectTasksSelect, s_WhereEntryId),
                OutlookHelper.GetByteEntryID(entryID));
        }

        /// <summary>
        /// Hidden here means completed. With showHidden, the not-complete filter is dropped and the
        /// string filter stays empty; otherwise both forms require Complete to be false.
        /// </summary>
        public static void GetProjectsQueries(bool showHidden,
            out SqlQueryWithParameters sqlQueryWithParameters, out String outlookQuery)
        {
            outlookQuery = "";
            if (showHidden)
            {
                sqlQueryWithParameters = new SqlQueryWithParameters(
                    new SqlQuery(s_SelectProjects));
            }
            else
            {
                sqlQueryWithParameters = new SqlQueryWithParameters(
                    new SqlQuery(s_SelectProjects, s_WhereNotComplete)
                    );
                outlookQuery += "[Complete]=false";
            }

            // Trace the query.
            TracingHelper.WriteInfo(GetTraceString(sqlQueryWithParameters), TracingHelper.s_SqlQueries);
            TracingHelper.WriteInfo("Outlook Query: " + outlookQuery,
                TracingHelper.s_SqlQueries);
        }

        /// <summary>
        /// Runs the full builder, tracing included, and discards the string filter.
        /// </summary>
        public static void GetProjectsQuery(bool showHidden,
            out SqlQueryWithParameters sqlQueryWithParameters)
        {
            String outlookQuery;
            GetProjectsQueries(showHidden, out sqlQueryWithParameters, out outlookQuery);
        }

        /// <summary>
        /// Builds a base query for the chosen list kind, then ANDs optional filters in a fixed
        /// order. Not-complete is added when completed tasks are excluded, category when one is
        /// given, and the exclusion of summary items always. Each step appends ' AND ...' to the
        /// string filter, which works because every base string is non-empty.
        /// </summary>
        public static void GetTaskListQueries(bool isDaily, DateTime selectedDate,
            bool includeCompletedTasks, String category,
            out SqlQueryWithParameters sqlQueryWithParameters, out String outlookQuery)
        {
            /* 
            NOTE: We must check the time portion of dates so
            that when we pass UTC time down it is accurate.  The 
            server-side intercepter environment does not support 
            converting to UTC time.
            */

            #region Build Sql Query

            if (isDaily)
            {
                // Only the date part is compared with DateTime.Today, so any time on the current
                // day selects the parameterless today form.
                DateTime selectedDateTrimmed = selectedDate.Date;
                if (selectedDateTrimmed.Equals(DateTime.Today))
                {
                    #region Selected date is today

                    // No values are bound; the day bounds come from the functions in the where
                    // text.
                    sqlQueryWithParameters = new SqlQueryWithParameters(
                        new SqlQuery(s_SelectTaskList, s_WhereDailyTaskListToday)
                        );

                    // Outlook filters don't respect UTC time.
                    // We treat tasks completed today to be date completed falls 
                    // anywhere in the local day, and they will only be filtered if 
                    // the date changes.
                    outlookQuery = String.Format(
                        "((([StartDate] < '{1}' OR ([StartDate] = null AND [DueDate] < '{1}'))"
                        + " AND [Complete] = false AND (NOT [DueDate] = null))"
                        + " OR ([Complete] = true AND [DateCompleted] >= '{0}' AND [DateCompleted] < '{1}'))",
                        CreateOutlookDateString(DateTime.Today),
                        CreateOutlookDateString(DateTime.Today.AddDays(1d))
                        );

                    #endregion
                }
                else
                {
                    #region Selected date not today

                    // The four values line up with {0} to {3} of the not-today where clause. The
                    // local day start and next day start test start and due dates, and their
                    // ToUniversalTime forms test completion times. At UTC-5, a selected day binds
                    // 05:00 UTC that day and 05:00 UTC the next day for completions. A date of
                    // unspecified kind is treated as local by ToUniversalTime.
                    sqlQueryWithParameters = new SqlQueryWithParameters(
                        new SqlQuery(s_SelectTaskList, s_WhereDailyTaskListNotToday),
                        selectedDate.Date, selectedDate.Date.AddDays(1),
                        selectedDate.Date.ToUniversalTime(),
                        selectedDate.Date.AddDays(1).ToUniversalTime()
                        );

                    // CreateOutlookDateString drops the time part, so passing selectedDate with
                    // its time still gives whole-day bounds.
                    outlookQuery =
                        // Outlook dates won't respect UTC, thus a simple local time date 
                        // would not display sychronized tasks properly.
                        String.Format(
                        "((([StartDate] <= '{0}' OR ([StartDate] = null AND [DueDate] < '{1}')) AND [DueDate] >= '{0}'"
                        + " AND [Complete] = false AND (NOT [DueDate] = null))"
                        + " OR ([Complete] = true AND [DateCompleted] >= '{0}'"
                        + " AND [DateCompleted] < '{1}'))",
                        CreateOutlookDateString(selectedDate),
                        CreateOutlookDateString(selectedDate.AddDays(1))
                        );                    

                    #endregion
                }

            }
            else
            {
                // Master task list.
                sqlQueryWithParameters = new SqlQueryWithParameters(
                    new SqlQuery(s_SelectTaskList, s_WhereMasterTaskList)
                    );

                // The string form of the master filter, matching s_WhereMasterTaskList.
                outlookQuery = "[StartDate] = null AND [DueDate] = null";
            }
            #endregion

            // This AND also removes the completed-today branch of the daily forms, so only open
            // tasks remain.
            if (!includeCompletedTasks) // Don't add completed task to the lists.
            {
                // Both sides use s_SelectTaskList, so the merged query keeps the task-list
                // columns.
                sqlQueryWithParameters = SqlQueryWithParameters.CombineQueriesWithAnd(
                    sqlQueryWithParameters,
                    new SqlQueryWithParameters(new SqlQuery(s_SelectTaskList, s_WhereNotComplete))
                    );
                outlookQuery += " AND [Complete]=false";
            }

            // Null and empty both mean no category filter. Otherwise the value is bound in the SQL
            // form and quoted into the string filter.
            if (category != null && category != "")
            {
                sqlQueryWithParameters = SqlQueryWithParameters.CombineQueriesWithAnd(
                    sqlQueryWithParameters,
                    new SqlQueryWithParameters(
                        new SqlQuery(s_SelectTaskList, s_WhereCategory), category
                        ));

                outlookQuery += " AND [Category]='" + category.Replace("'", "''") + "'";
            }

            // Filter out fc task summaries.
            sqlQueryWithParameters = SqlQueryWithParameters.CombineQueriesWithAnd(
                sqlQueryWithParameters,
                new SqlQueryWithParameters(
                    new SqlQuery(s_SelectTaskList, s_WhereMessageClassNot),
                    "IPM.Task.FCSummary"
                    ));

            // The string filter excludes the same summary message class that the SQL form excludes
            // just above.
            outlookQuery += String.Format(" AND [MessageClass] <> '{0}'", "IPM.Task.FCSummary");

            // Trace the query.
            TracingHelper.WriteInfo(GetTraceString(sqlQueryWithParameters), TracingHelper.s_SqlQueries);
            TracingHelper.WriteInfo("Outlook Query: " + outlookQuery,
                TracingHelper.s_SqlQueries);
        }

        /// <summary>
        /// Runs the full builder, tracing included, and discards the string filter.
        /// </summary>
        public static void GetTaskListQuery(bool isDaily, DateTime selectedDate,
            bool includeCompletedTasks, string category,
            out SqlQueryWithParameters sqlQueryWithParameters)
        {
            String outlookQuery;
            GetTaskListQueries(isDaily, selectedDate, includeCompletedTasks, category,
                out sqlQueryWithParameters, out outlookQuery);
        }

        /// <summary>
        /// Same OR-accumulation as GetProjectTasksWhereEntryIDs, but with the task-list select; the
        /// array also needs at least one element.
        /// </summary>
        public static void GetTaskListWhereEntryIDs(string[] entryIDs,
            out SqlQueryWithParameters sqlQueryWithParameters)
        {
            GetTaskListWhereEntryID(entryIDs[0], out sqlQueryWithParameters);
            for (int i = 1; i < entryIDs.Length; i++)
            {
                SqlQueryWithParameters sqlQueryWithParametersSingle;
                GetTaskListWhereEntryID(entryIDs[i], out sqlQueryWithParametersSingle);
                sqlQueryWithParameters = SqlQueryWithParameters.CombineQueriesWithOr(
                    sqlQueryWithParameters,
                    sqlQueryWithParametersSingle
                    );
            }
        }

        /// <summary>
        /// A single-item lookup using the task-list select, with the entry ID bound in byte form.
        /// </summary>
        public static void GetTaskListWhereEntryID(string entryID,
            out SqlQueryWithParameters sqlQueryWithParameters)
        {
            sqlQueryWithParameters = new SqlQueryWithParameters(
                new SqlQuery(s_SelectTaskList, s_WhereEntryId),
                OutlookHelper.GetByteEntryID(entryID));
        }

        /// <summary>
        /// Selects only entry IDs and builds no string filter; nothing is bound because Today() is
        /// evaluated when the query runs.
        /// </summary>
        public static void GetOverdueTasks(out SqlQueryWithParameters sqlQueryWithParameters)
        {
            sqlQueryWithParameters = new SqlQueryWithParameters(
                new SqlQuery(s_SelectEntryId, s_WhereOverdueTasks)
                );
        }

        /// <summary>
        /// No where clause on the SQL side, and the string filter is returned empty.
        /// </summary>
        public static void GetVistaGadgetQueries(out SqlQueryWithParameters sqlQueryWithParameters,
            out string outlookQuery)
        {
            sqlQueryWithParameters = new SqlQueryWithParameters(
                new SqlQuery(s_VistaGadgetSelect)
                );

            outlookQuery = "";
        }

        /// <summary>
        /// The mission message class is bound as a value in the SQL form and written literally into
        /// the string filter.
        /// </summary>
        public static void GetMissionValuesQueries(out SqlQueryWithParameters sqlQueryWithParameters,
            out string outlookQuery)
        {
            GetMissionValuesQuery(out sqlQueryWithParameters);
            outlookQuery = String.Format("[MessageClass] = '{0}'","IPM.Task.Mission");
        }

        public static void GetMissionValuesQuery(out SqlQueryWithParameters sqlQueryWithParameters)
        {
            sqlQueryWithParameters = new SqlQueryWithParameters(
                new SqlQuery(s_MissionValuesSelect, s_WhereMessageClass),
                "IPM.Task.Mission"
                );
        }

        /// <summary>
        /// Both forms use the same MMddyyyy text from GetCompassWeekString. The string filter's
        /// property name comes from OutlookHelper's mapping for the week restriction field.
        /// </summary>
        public static void GetCompassQueries(DateTime week,
            out SqlQueryWithParameters sqlQueryWithParameters, out string outlookQuery)
        {
            GetCompassQuery(week, out sqlQueryWithParameters);
            outlookQuery = String.Format(
                "[MessageClass] = '{0}' AND [{1}] = '{2}'",
                "IPM.Task.Compass",
                OutlookHelper.GetOutlookObjectModelPropertyName(
                MapiFields.Field_FranklinCovey_WeekOfRestriction),
                GetCompassWeekString(week));
        }

        /// <summary>
        /// Binds the compass message class to {0} and the week text to {1} of s_CompassWhere.
        /// </summary>
        public static void GetCompassQuery(DateTime week,
            out SqlQueryWithParameters sqlQueryWithParameters)
        {
            sqlQueryWithParameters = new SqlQueryWithParameters(
                new SqlQuery(s_CompassSelect, s_CompassWhere),
                "IPM.Task.Compass",  GetCompassWeekString(week)
                );
        }

        /// <summary>
        /// Month, day and four-digit year with no separators, and any time part ignored. Because
        /// matching is by exact text, two different days of one week give different strings and
        /// different results.
        /// </summary>
        private static string GetCompassWeekString(DateTime week)
        {
            return week.ToString("MMddyyyy");
        }

        /// <summary>
        /// The goals message class is bound in the SQL form and written literally into the string
        /// filter.
        /// </summary>
        public static void GetGoalsQueries(
            out SqlQueryWithParameters sqlQueryWithParameters, out string outlookQuery)
        {
            GetGoalsQuery(out sqlQueryWithParameters);
            outlookQuery = String.Format("[MessageClass] = '{0}'", "IPM.Task.Goals");
        }

        public static void GetGoalsQuery(out SqlQueryWithParameters sqlQueryWithParameters)
        {
            sqlQueryWithParameters = new SqlQueryWithParameters(
                new SqlQuery(s_GoalsSelect, s_WhereMessageClass),
                "IPM.Task.Goals"
                );
        }

        /// <summary>
        /// The string filter admits every recurring appointment whatever its dates and applies the
        /// inclusive overlap test only to the others. The SQL form also tests recurring items
        /// against their recurrence start and end.
        /// </summary>
        public static void GetSchedulerQueries(DateTime startDate, DateTime endDate,
            out SqlQueryWithParameters sqlQueryWithParameters, out string outlookQuery)
        {            
            GetSchedulerQuery(startDate, endDate, out sqlQueryWithParameters);

            outlookQuery = String.Format("[IsRecurring] = true OR (([Start] >= '{0}' AND [Start] <= '{1}')"
                + " OR ([End] >= '{0}' AND [End] <= '{1}') OR "
                + "([Start] < '{0}' AND [End] > '{1}'))",
                CreateOutlookDateString(startDate), CreateOutlookDateString(endDate));
        }

        /// <summary>
        /// startDate and endDate fill {0} and {1} as given, time and kind included, and both bounds
        /// are inclusive.
        /// </summary>
        public static void GetSchedulerQuery(DateTime startDate, DateTime endDate,
            out SqlQueryWithParameters sqlQueryWithParameters)
        {
            sqlQueryWithParameters = new SqlQueryWithParameters(
                new SqlQuery(s_SchedulerSelect, s_SchedulerWhere),
                startDate, endDate
                );
        }

        public static void GetDailyNotesQueries(DateTime date,
            out SqlQueryWithParameters sqlQueryWithParameters, out string outlookQuery)
        {
            // SpecifyKind relabels the value as local without moving its ticks, so the end is
            // exactly 24 hours later. A date carrying a time starts the window at that time, not
            // at midnight.
            DateTime startDate = DateTime.SpecifyKind(date, DateTimeKind.Local);
            DateTime endDate = startDate.AddDays(1);
            sqlQueryWithParameters = new SqlQueryWithParameters(
                new SqlQuery(s_DailyNotesSelect, s_DailyNotesWhere),
                startDate, endDate
                );
            // Unlike the date-only filters, this string keeps hours and minutes on a 12-hour clock
            // with AM/PM, so a window that starts mid-day is kept.
            outlookQuery = String.Format("[MessageClass] = '{0}' AND [Start] >= '{1}' AND [Start] < '{2}'",
                "IPM.Activity.Daily Record",
                CreateOutlookDateTimeString(startDate), 
                CreateOutlookDateTimeString(endDate));
        }

        /// <summary>
        /// Binds nothing; the where fragment itself excludes completed tasks and matches null or
        /// empty project IDs.
        /// </summary>
        public static void GetTasksNotAssignedToAProject(out SqlQueryWithParameters sqlQueryWithParameters)
        {
            sqlQueryWithParameters = new SqlQueryWithParameters(
                new SqlQuery(s_SelectTasksNotAssignedToAProject, s_WhereNotAssignedToAProject));
        }

        /// <summary>
        /// Bounds run from midnight of startDate to midnight after endDate, both converted to UTC,
        /// and the range is half-open, so completions on endDate are included. Start and end on the
        /// same day give a 24-hour window.
        /// </summary>
        public static void GetTasksCompletedInDateRange(DateTime startDate, DateTime endDate,
            out SqlQueryWithParameters sqlQueryWithParameters)
        {
            sqlQueryWithParameters = new SqlQueryWithParameters(
                new SqlQuery(s_SelectTaskForProductivityReport, s_WhereTaskCompletedInDateRange),
                startDate.Date.ToUniversalTime(), endDate.AddDays(1).Date.ToUniversalTime());
        }

        public static void GetTasksDueInDateRange(DateTime startDate, DateTime endDate,
            out SqlQueryWithParameters sqlQueryWithParameters)
        {
            // Rebuilding with DateTimeKind.Unspecified keeps the ticks but drops the kind, so no
            // UTC conversion applies. The range then runs from startDate's midnight to the
            // midnight after endDate, half-open.
            DateTime startLocal = new DateTime(startDate.Ticks, DateTimeKind.Unspecified);
            DateTime endLocal = new DateTime(endDate.Ticks, DateTimeKind.Unspecified);
            sqlQueryWithParameters = new SqlQueryWithParameters(
                new SqlQuery(s_SelectTaskForProductivityReport, s_WhereTaskDueInDateRange),
                startLocal.Date, endLocal.Date.AddDays(1));
        }

        #endregion

        #region Private Helpers

        /// <summary>
        /// Full month name, two-digit day and four-digit year in the current culture. The time is
        /// dropped, so callers passing a date with a time still get a plain day.
        /// </summary>
        private static string CreateOutlookDateString(DateTime dateTime)
        {
            return dateTime.ToString("MMMM dd, yyyy");
        }

        /// <summary>
        /// hh is the 12-hour clock and tt the AM/PM designator; seconds are dropped.
        /// </summary>
        private static string CreateOutlookDateTimeString(DateTime dateTime)
        {
            return dateTime.ToString("MMMM dd, yyyy hh:mm tt");
        }

        /// <summary>
        /// Writes the query text, then each bound value on its own line labelled P0, P1 and so on,
        /// using its ToString. Byte-array entry IDs therefore print as their type name, not their
        /// bytes.
        /// </summary>
        private static string GetTraceString(SqlQueryWithParameters sqlQueryWithParameters)
        {            
            string s = "sqlQueryWithParameters.Query: " + sqlQueryWithParameters.Query.ToString() + "\r\n";            

            for (int j = 0; j < sqlQueryWithParameters.Parameters.Length; j++)
            {
                s += "  P" + j + ": "
                    + sqlQueryWithParameters.Parameters[j].ToString() + "\r\n";
            }

            return s;
        }

        #endregion

    }

}
