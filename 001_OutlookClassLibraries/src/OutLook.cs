/*
 * Wraps the Outlook default Tasks folder for the planner. Each public method opens its own
 * OutlookFolderHelper on that folder, finds items by entry id or by a task-list query, and closes
 * the helper when it is done. AddNewTask is the single path that creates tasks.
 * MoveTaskToMasterTask and the master branch of ChangeTaskDate both use it to build a replacement
 * item and then delete the original, so turning a task into a master task gives it a new entry id.
 * GetOutlookTask goes the other way: it reads query rows and sorts them by rank into three tables
 * that the caller owns. A save-prompt preference is kept in the user registry in inverted form,
 * and errors are caught inside each method rather than passed to callers.
 */
using System;
using System.Windows.Forms;

//Addin namespaces
using NordeRixSuiteForms;

//Outlook namespaces
using Outlook = Microsoft.Office.Interop.Outlook ;
using NordeRixSuiteAddIn;
using System.Data;
using Garviria.Data;
using Garviria.Mapi;
using NordeRixSuiteAddIn.HelperClasses;
using System.Reflection;

namespace OutlookClassLibraries
{
    /// <summary>
    /// Static helper class with no fields, so nothing carries over from one call to the next.
    /// </summary>
    public class OutLook
    {
        /// <summary>
        /// Creates a task in the Tasks folder, saves it and returns it. A master task gets
        /// Constants.NULL_DATE as both start and due date and ignores the date strings; a daily
        /// task takes its dates through Common.ManageDate. The rank is always written to the A1
        /// user property, but the project id is written only when sAgxpid is not null. If the
        /// failure happens before the item is created, the method returns null; a later failure is
        /// reported and the created but unsaved item is still returned.
        /// </summary>
        public static Outlook.TaskItem AddNewTask( bool bIsComplete,  string sSubject,  string sStatus,  string dtStartDate,  string dtEndDate,  string sPriority_Importance,  string sCategories,  string sRank,  bool IsMasterTask,  string sAgxpid)
        {
            Outlook.TaskItem newTask = null;
            OutlookFolderHelper folderHelper;
            SqlQueryWithParameters query = null;
            string sort = null;

            try
            {

                folderHelper = new OutlookFolderHelper(Outlook.OlDefaultFolders.olFolderTasks);

                // The first flag passed to the query builder is the inverse of IsMasterTask, the
                // same pairing that GetOutlookTask uses.
                if (IsMasterTask)
                {
                    QueryHelper.GetTaskListQueries(false, DateTime.Now.Date, true, "", out query,out sort);
                }
                else
                {
                    QueryHelper.GetTaskListQueries(true, DateTime.Now.Date, true, "", out query,out sort);
                }

                folderHelper.GetItems(query, sort);

                newTask = (Outlook.TaskItem)(folderHelper.CreateItem("IPM.Task"));
                newTask.Categories = sCategories;
                newTask.MessageClass = "IPM.Task";
                if (IsMasterTask)
                {
                    newTask.StartDate = Constants.NULL_DATE.Date;
                    newTask.DueDate = Constants.NULL_DATE.Date;
                }
                else
                {
                    newTask.StartDate = Common.ManageDate(dtStartDate);
                    newTask.DueDate = Common.ManageDate(dtEndDate);
                }
                newTask.Complete = bIsComplete;
                newTask.Status = Common.TaskStatus(sStatus);
                // "HIGH" and "NORMAL" map directly, in any case and with surrounding spaces; any
                // other text, including an empty string, becomes low importance.
                newTask.Importance = _GetOutlookImportance(sPriority_Importance);
                newTask.Subject = sSubject;
                if (sAgxpid != null)
                {
                    OutlookHelper.SetTextUserProperty(newTask, MapiFields.Field_QuadeLin_PROJECTID, sAgxpid);
                }
                OutlookHelper.SetTextUserProperty(newTask, MapiFields.Field_QuadeLin_A1, sRank);
                // Save comes after every property write, including the user properties set through
                // OutlookHelper, so that all of them are stored on the item together.
                newTask.Save();
                folderHelper.Close();
            }
            catch (System.Exception ex)
            {

                Common.ReportErrorToGarviria(ex, "Exception in OutlookClassLibraries/OutLook/AddNewTask");
            }
            return newTask;

        }

        /// <summary>
        /// Stores the inverse of the argument under PromptSaveInQuickPrioritize, so passing true
        /// (suppress) writes false (do not prompt).
        /// </summary>
        public static void SaveQpSupressSetting(bool bQpSupressSetting)
        {
            try
            {
                RegistryHelper.SetBooleanUserValue("PromptSaveInQuickPrioritize", !bQpSupressSetting);
            }
            catch (System.Exception ex)
            {
                Common.ReportErrorToGarviria(ex, "Exception in OutlookClassLibraries/OutLook/SaveQpSupressSetting");
            }

        }

        /// <summary>
        /// Reads PromptSaveInQuickPrioritize, defaulting to true when no value is stored, and
        /// returns the inverse. With no stored value it returns false; after
        /// SaveQpSupressSetting(true) it returns true. If the read throws, the initial true is kept
        /// and the method also returns false.
        /// </summary>
        public static bool QpSupressSetting()
        {

            bool bQPSupress = true;
            try
            {
                bQPSupress = RegistryHelper.GetBooleanUserValue("PromptSaveInQuickPrioritize", true);
            }
            catch (System.Exception ex)
            {

                Common.ReportErrorToGarviria(ex, "Exception in OutlookClassLibraries/OutLook/QpSupressSetting");
            }

          return !bQPSupress;
        }

        /// <summary>
        /// Deletes the item with the given entry id from the Tasks folder; any failure is reported
        /// under the label DeleteTask.
        /// </summary>
        public static void DeleteTaskItems(string sEntryID)
        {
            try
            {
                OutlookFolderHelper folderHelper = new OutlookFolderHelper(Outlook.OlDefaultFolders.olFolderTasks);

                folderHelper.DeleteItem(sEntryID);

                folderHelper.Close();
            }
            catch (System.Exception ex)
            {
                Common.ReportErrorToGarviria(ex, "Exception in OutlookClassLibraries/OutLook/DeleteTask");
            }
        }

        /// <summary>
        /// Turns a task into a master task in three steps: AddNewTask creates a copy with no dates,
        /// the original's rich text body is copied to it, and the original is deleted. After this
        /// call the caller's entry id no longer points to a live item; the new item has its own id.
        /// </summary>
        public static void MoveTaskToMasterTask(string sEntryID, Outlook.OlImportance taskImportance, string sSubject, bool IsComplete, Outlook.OlTaskStatus taskStatus, string sRank, string sIxdedorPid, string sCategories)
        {
            try
            {
                // A null id returns before any folder is opened.
                if (sEntryID == null)
                    return;

                OutlookFolderHelper folderHelper = new OutlookFolderHelper(Outlook.OlDefaultFolders.olFolderTasks);

                Outlook.TaskItem request = folderHelper.GetItemByID(sEntryID) as Outlook.TaskItem;
                string sImp = "LOW";
                string sStatus = "";
                // Importance is turned back into the text AddNewTask expects: high and normal map
                // by name, and anything else becomes "LOW".
                if (taskImportance.Equals(Outlook.OlImportance.olImportanceHigh))
                    sImp = "HIGH";
                else if (taskImportance.Equals(Outlook.OlImportance.olImportanceNormal))
                    sImp = "NORMAL";
                sStatus = Common.GetQuadeLinStatus(taskStatus.ToString());
                Outlook.TaskItem newItem = AddNewTask(IsComplete, sSubject, sStatus, "", "", sImp, sCategories, sRank, true, sIxdedorPid);

                // The body copy reads from sEntryID, so it must run before the original is
                // deleted.
                OutlookHelper.CopyRichTextBody(sEntryID, newItem.EntryID);
                request.Delete();

                Connect.CleanlyReleaseComObject(request);
                folderHelper.Close();
            }
            catch (System.Exception ex)
            {
                Common.ReportErrorToGarviria(ex, "Exception in OutlookClassLibraries/OutLook/MoveTaskToMasterTask");
            }
        }

        /// <summary>
        /// Rewrites status, importance, categories, subject, rank and project id on an existing
        /// task, then saves it. Unlike AddNewTask, this passes the project id to
        /// SetTextUserProperty even when sIxdedorPid is null.
        /// </summary>
        public static void UpdateTask(string sEntryID, Outlook.OlImportance taskImportance, string sSubject, bool IsComplete, Outlook.OlTaskStatus taskStatus, string sRank, string sIxdedorPid, string sCategories, System.DateTime dtDueDate)
        {
            try
            {
                if (sEntryID == null)
                    return;

                OutlookFolderHelper folderHelper = new OutlookFolderHelper(Outlook.OlDefaultFolders.olFolderTasks);

                Outlook.TaskItem request = folderHelper.GetItemByID(sEntryID) as Outlook.TaskItem;
                request.Status = taskStatus;
                request.Importance = taskImportance;
                request.Categories = sCategories;
                request.Subject = sSubject;
                OutlookHelper.SetTextUserProperty(request, MapiFields.Field_QuadeLin_A1, sRank);
                OutlookHelper.SetTextUserProperty(request, MapiFields.Field_QuadeLin_PROJECTID, sIxdedorPid);
                request.Save();

                Connect.CleanlyReleaseComObject(request);
                folderHelper.Close();
            }
            catch (System.Exception ex)
            {
                Common.ReportErrorToGarviria(ex, "Exception in OutlookClassLibraries/OutLook/UpdateTask");
            }
        }

        /// <summary>
        /// Moves a task to a new date or, when IsMasterTask is true, turns it into a master task.
        /// The master path builds a replacement through AddNewTask and deletes the original. The
        /// other path edits the existing item in place and sets both start and due date to the
        /// selected day.
        /// </summary>
        public static void ChangeTaskDate(string sEntryID, bool IsComplete, System.DateTime dtSelectedDate, Outlook.OlImportance taskImportance, string sSubject, Outlook.OlTaskStatus taskStatus, string sRank, string sIxdedorPid, string sCategories, bool IsMasterTask)
        {
            Outlook.TaskItem request = null;
            try
            {
                if (sEntryID == null)
                    return;

                OutlookFolderHelper folderHelper = new OutlookFolderHelper(Outlook.OlDefaultFolders.olFolderTasks);

                request = folderHelper.GetItemByID(sEntryID) as Outlook.TaskItem;

                if (IsMasterTask)
                {
                    // On this path the fallback is "HIGH": any importance other than low or normal
                    // maps to "HIGH".
                    string sImp = "HIGH";
                    if (taskImportance.Equals(Outlook.OlImportance.olImportanceLow))
                        sImp = "LOW";
                    else if (taskImportance.Equals(Outlook.OlImportance.olImportanceNormal))
                        sImp = "NORMAL";
                    // The status text is the enum name with its first six characters removed, so
                    // olTaskInProgress becomes "InProgress". Unlike MoveTaskToMasterTask, this
                    // path makes no copy of the body.
                    Outlook.TaskItem newItem = AddNewTask(IsComplete, sSubject, taskStatus.ToString().Substring(6), "", "", sImp, sCategories, sRank, true, sIxdedorPid);

                    if (newItem != null && newItem.Saved)
                        request.Delete();

                    Connect.CleanlyReleaseComObject(request);
                    folderHelper.Close();
                    return;
                }

                request.Status = taskStatus;
                request.Importance = taskImportance;
                request.Complete = IsComplete;
                request.Subject = sSubject;
                if (IsMasterTask)
                {
                    request.StartDate = Constants.NULL_DATE;
                    request.DueDate = Constants.NULL_DATE;

                }
                else
                {
                    // Only the date part is kept, so 14:30 on a given day is stored as midnight of
                    // that day for both start and due.
                    request.StartDate = dtSelectedDate.Date;
                    request.DueDate = dtSelectedDate.Date;
                }

                OutlookHelper.SetTextUserProperty(request, MapiFields.Field_QuadeLin_A1, sRank);
                OutlookHelper.SetTextUserProperty(request, MapiFields.Field_QuadeLin_PROJECTID, sIxdedorPid);
                request.Categories = sCategories;
                request.Save();

                Connect.CleanlyReleaseComObject(request);
                folderHelper.Close();
            }
            catch (System.Exception ex)
            {
                Common.ReportErrorToGarviria(ex, "Exception in OutlookClassLibraries/OutLook/ChangeTaskDate");
            }
        }

        /// <summary>
        /// Maps priority text to Outlook importance, ignoring case and surrounding spaces; a null
        /// argument throws when Trim is called.
        /// </summary>
        private static Outlook.OlImportance _GetOutlookImportance(string sPriorityImportance)
        {
            switch (sPriorityImportance.Trim().ToUpper())
            {
                case "HIGH":
                    {
                        return Outlook.OlImportance.olImportanceHigh;
                    }
                case "NORMAL":
                    {
                        return Outlook.OlImportance.olImportanceNormal;
                    }
                default:
                    {
                        return Outlook.OlImportance.olImportanceLow;
                    }
            }
        }

        /// <summary>
        /// Fills three caller-owned tables with the tasks for date dt, or with master-list tasks
        /// when bMasterTask is true. Each row goes to dtHigh, dtNormal or dtLow depending on the
        /// first letter of its rank, and rows already in the tables are kept, not cleared. Each
        /// table needs eleven columns that accept, in this order: completed flag, rank, subject,
        /// status text, true, global entry id, due date, completed text, project id twice, and
        /// categories.
        /// </summary>
        public static void GetOutlookTask(bool bMasterTask, System.Data.DataTable dtHigh, System.Data.DataTable dtNormal, System.Data.DataTable dtLow, System.DateTime dt)
        {

            OutlookFolderHelper folderHelper;
            SqlQueryWithParameters query = null;

            try
            {
                folderHelper = new OutlookFolderHelper(Outlook.OlDefaultFolders.olFolderTasks);

                if (bMasterTask)
                {
                    QueryHelper.GetTaskListQuery(false, dt.Date, false, "", out query);
                }
                else
                {
                    QueryHelper.GetTaskListQuery(true, dt.Date, false, "", out query);
                }

                RowCollection items = folderHelper.GetItems(query);

                string sRank = "";
                string sCats = "";
                string sIxdedorID = "";

                foreach(Row row in items)
                {
                    // Reset for each row so that no value carries over from the previous item.
                    sRank = "";
                    sCats = "";
                    sIxdedorID = "";

                    if (row[MapiFields.Field_QuadeLin_A1] == null)
                    {
                        sRank = string.Empty;
                    }
                    else
                    {
                        sRank = row[MapiFields.Field_QuadeLin_A1].ToString();
                    }
                    sIxdedorID = row.GetField<object>(MapiFields.Field_QuadeLin_PROJECTID, "").ToString();
                    // When no rank is stored, it is derived from the MAPI importance: "2" gives A,
                    // "1" gives B, and anything else gives C.
                    if (sRank.Equals(string.Empty))
                    {
                        if (row[MapiFields.Field_PR_IMPORTANCE].ToString().Equals("1"))
                        {
                            sRank = "B";
                        }
                        else if (row[MapiFields.Field_PR_IMPORTANCE].ToString().Equals("2"))
                        {
                            sRank = "A";
                        }
                        else
                        {
                            sRank = "C";
                        }
                    }
                    // Only the first letter chooses the table. "A2" gives 2 (high) and "B" gives 1
                    // (normal). Any other rank, such as "C3" or "X", gives 0 and goes to the low
                    // table with its text unchanged.
                    int iRank = 0;

                    if (sRank.StartsWith("A"))
                    {
                        iRank = 2;
                    }
                    else if ((sRank.StartsWith("B")))
                    {
                        iRank = 1;
                    }

                    if (row[MapiFields.Field_Categories] == null)
                    {
                        sCats = "";
                    }
                    else
                    {
                        sCats = OutlookHelper.TurnObjectIntoCategoriesString(row[MapiFields.Field_Categories]);
                    }
                    // Items whose subject is missing or only whitespace are skipped.
                    if (row.GetField<string>(MapiFields.Field_PR_SUBJECT, "") != null && !(row.GetField<string>(MapiFields.Field_PR_SUBJECT, "").ToString().Trim().Equals(string.Empty)))
                    {
                        // A task with no due date (a master task) has no due-date value in its
                        // row; it reads as empty text, which ManageDate turns into NULL_DATE.
                        switch (iRank)
                        {
                            case 2:
                                {
                                    if (sRank.Trim().Equals(""))
                                    {
                                        sRank = "A";
                                    }
                                   
                                        // bool.Parse needs the completed field to read "True" or
                                        // "False". Any other value throws, which ends the loop and
                                        // leaves the rows added so far in the tables; the same
                                        // applies to the two cases below.
                                        dtHigh.Rows.Add(bool.Parse(row[MapiFields.Field_Task_Completed].ToString()), sRank, row[MapiFields.Field_PR_SUBJECT].ToString(), Common.GetQuadeLinStatus(row[MapiFields.Field_Task_Status].ToString()), true, OutlookHelper.GetGlobalStringEntryID( row), Common.ManageDate(Convert.ToString(row[MapiFields.Field_Task_DateDue])), row[MapiFields.Field_Task_Completed].ToString(), sIxdedorID, sIxdedorID, sCats);
                                    }
                                
                                break;
                            case 1:
                                {
                                    if (sRank.Trim().Equals(""))
                                    {
                                        sRank = "B";
                                    }
                                    
                                        dtNormal.Rows.Add(bool.Parse(row[MapiFields.Field_Task_Completed].ToString()), sRank, row[MapiFields.Field_PR_SUBJECT].ToString(), Common.GetQuadeLinStatus(row[MapiFields.Field_Task_Status].ToString()), true, OutlookHelper.GetGlobalStringEntryID(row), Common.ManageDate(Convert.ToString(row[MapiFields.Field_Task_DateDue])), row[MapiFields.Field_Task_Completed].ToString(), sIxdedorID, sIxdedorID, sCats);
                                    }
                                
                                break;
                            default:
                                {
                                    if (sRank.Trim().Equals(""))
                                    {
                                        sRank = "C";
                                    }
                                    
                                        dtLow.Rows.Add(bool.Parse(row[MapiFields.Field_Task_Completed].ToString()), sRank, row[MapiFields.Field_PR_SUBJECT].ToString(), Common.GetQuadeLinStatus(row[MapiFields.Field_Task_Status].ToString()), true, OutlookHelper.GetGlobalStringEntryID(row), Common.ManageDate(Convert.ToString(row[MapiFields.Field_Task_DateDue])), row[MapiFields.Field_Task_Completed].ToString(), sIxdedorID, sIxdedorID, sCats);
                                    }
                                
                                break;
                        }
                    }

                }
                folderHelper.Close();
            }
            catch (System.Exception ex)
            {
                Common.ReportErrorToGarviria(ex, "Exception in OutlookClassLibraries/OutLook/GetOutlookTask");
            }
        }
    }
}
