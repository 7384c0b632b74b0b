/*
 * Keeps an observable list of projects, which are task items in a Projects folder, and rebuilds it
 * whenever that folder reports an add, change or removal. After each rebuild it raises the
 * matching parameterless event. The folder helper made in the constructor is the shared state:
 * LoadProjectList queries it, CreateProject writes new project items into it, and Close detaches
 * the handlers and closes it. CreateProject also shows a dialog and can import outline tasks from
 * an XML template into the default tasks folder. It records the expanded state of each imported
 * task in an ExpandedStateTracker keyed by the new project ID.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;

using Microsoft.Office.Interop.Outlook;
using Garviria.Mapi;
using Garviria.Data;
using NordeRixSuiteAddIn.HelperClasses;

namespace NordeRixSuiteWPF.Projects
{
    public class ProjectList : ObservableCollection<Project>
    {
        public delegate void EmptyDelegate();

        public event EmptyDelegate ProjectAdded;
        public event EmptyDelegate ProjectChanged;
        public event EmptyDelegate ProjectDeleted;

        /// <summary>
        /// Changing the value reloads the whole list at once. Setting the value it already has does
        /// nothing.
        /// </summary>
        public bool ShowHidden
        {
            get
            {
                return m_showHidden;
            }
            set
            {
                if (m_showHidden != value)
                {
                    m_showHidden = value;
                    LoadProjectList();
                }
            }
        }

        private OutlookFolderHelper m_folderHelper;
        private bool m_showHidden;

        public ProjectList()
            : base()
        {
            // After construction, this helper's folder events and ShowHidden changes are the only
            // triggers that reload the list.
            m_folderHelper = new OutlookFolderHelper("", "Projects");
            m_folderHelper.ItemAdd += new ItemAddEventHandler(m_folderHelper_ItemAdd);
            m_folderHelper.ItemChange += new ItemChangeEventHandler(m_folderHelper_ItemChange);
            m_folderHelper.ItemRemove += new ItemRemoveEventHandler(m_folderHelper_ItemRemove);

            // The list is filled at construction, so it has content before any caller reads it.
            LoadProjectList();
        }

        /// <summary>
        /// Rebuilds from scratch: it clears the collection, then adds one Project per query row.
        /// Each Clear and Add raises collection change notifications to any bound view.
        /// </summary>
        private void LoadProjectList()
        {
            try
            {

                this.Clear();

                SqlQueryWithParameters sqlQuery;
                string filterClause;
                // The query and filter depend on ShowHidden, so hidden projects appear only while
                // it is true.
                QueryHelper.GetProjectsQueries(ShowHidden, out sqlQuery, out filterClause);

                RowCollection rows = m_folderHelper.GetItems(sqlQuery, filterClause);

                foreach (Garviria.Data.Row row in rows)
                {
                    // The second argument to GetField is the fallback used when a field is absent,
                    // so a missing subject becomes "" and a missing completion flag becomes false.
                    string name = (string)row.GetField(MapiFields.Field_PR_SUBJECT, "");
                    string entryID = OutlookHelper.GetGlobalStringEntryID(row);
                    bool completed = (bool)row.GetField(MapiFields.Field_Task_Completed, false);
                    string sequence = (string)row.GetField(MapiFields.Field_QuadeLin_SEQUENCE, "");
                    string projectID = (string)row.GetField(MapiFields.Field_QuadeLin_PROJECTID, "");

                    // Rows lacking an entry ID or a project ID are skipped, so every Project in
                    // the list has both.
                    if (entryID != null && entryID.Length > 0
                        && projectID != null && projectID.Length > 0)
                    {
                        this.Add(new Project(name, entryID, completed, projectID, sequence));
                    }
                }

                TracingHelper.WriteInfo(string.Format("Loaded {0} projects", Count), TracingHelper.s_ProjectList);
            }
            catch (System.Exception e)
            {
                // Any failure is rethrown as a new exception that carries the original message and
                // stack trace, with the original as the inner exception. The folder event handlers
                // that call this also receive it.
                throw new System.Exception(string.Format("Unexpected error occurred trying to load the project list.\r\n\r\nDetails: {0}\r\n\r\n{1}", e.Message, e.StackTrace), e);
            }
        }

        /// <summary>
        /// Close the folder helper instance while closing the PPforWPF application
        /// </summary>
        public void Close()
        {
            try
            {
                // Handlers are removed in their own try block, so a failure here does not stop the
                // helper from being closed below.
                m_folderHelper.ItemAdd -= new ItemAddEventHandler(m_folderHelper_ItemAdd);
                m_folderHelper.ItemChange -= new ItemChangeEventHandler(m_folderHelper_ItemChange);
                m_folderHelper.ItemRemove -= new ItemRemoveEventHandler(m_folderHelper_ItemRemove);
            }
            catch
            {
            }

            try
            {
                // Errors while closing are swallowed. The field is cleared only if Close returns
                // normally.
                m_folderHelper.Close();
                m_folderHelper = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Method for getting the Project Name
        /// </summary>
        /// <param name="ProjectId">ProjectId</param>
        /// <returns>Returns the project name</returns>
        public string GetProjectName(string ProjectId)
        {
            // A linear scan that returns the first matching name, or "" when no project has the
            // ID. ProjectCombo treats "" as an unknown project.
            foreach (Project project in Items)
            {
                if (project.ProjectID == ProjectId)
                    return project.Name;
            }
            return "";
        }

        /// <summary>
        /// Method for creating a new Project
        /// </summary>
        /// <returns>Returns the taskitem to be created newly</returns>
        public Microsoft.Office.Interop.Outlook.TaskItem CreateProject(out string projectID)
        {
            // When the dialog is cancelled, the method returns null and leaves projectID as "".
            Microsoft.Office.Interop.Outlook.TaskItem newTaskItem = null;
            projectID = "";

            NordeRixSuiteForms.Outliner.CreateProject scf_createproject = new NordeRixSuiteForms.Outliner.CreateProject();
            if (scf_createproject.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // This new GUID string becomes the project ID. It links every imported task to
                    // the project and also names the tracker's state file.
                    projectID = System.Guid.NewGuid().ToString();
                    newTaskItem = (Microsoft.Office.Interop.Outlook.TaskItem)m_folderHelper.CreateItem("IPM.Task");
                    newTaskItem.Subject = scf_createproject.ProjectName;
                    newTaskItem.Complete = false;
                    // Marks the new item as a PROJECT outliner entry that carries the project ID
                    // and a cleared flag. It is saved before any import starts.
                    OutlookHelper.SetOutlinerUserProperties(newTaskItem, "", projectID, "", OutlookHelper.OutlinerType.FCProject, TaskHelper.FlagType.Clear);
                    newTaskItem.Save();
                }
                catch (System.Exception e)
                {
                    // If the project item cannot be created, the method throws here and never
                    // attempts an import.
                    throw new System.Exception(string.Format("Failed to create new project '{0}'.\r\n\r\nDetails: {1}", scf_createproject.ProjectName, e.Message), e);
                }

                // Now import if necessary.
                if (scf_createproject.TemplateFileName != "")
                {
                    try
                    {
                        // A template read error is swallowed below, so the import goes ahead only
                        // if at least one table was loaded. Otherwise the project exists with no
                        // tasks.
                        System.Data.DataSet ds = new System.Data.DataSet();
                        try
                        {
                            System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                            // DTDs are ignored and no resolver is set, so the reader does not
                            // fetch external entities while loading the template.
                            settings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
                            settings.XmlResolver = null;
                            using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(scf_createproject.TemplateFileName, settings))
                            {
                                ds.ReadXml(reader);
                            }
                        }
                        catch
                        {
                        }

                        // Only the first table's rows are imported.
                        if (ds != null && ds.Tables != null && ds.Tables.Count > 0)
                        {
                            // Imported tasks go to the default Tasks folder, not the Projects
                            // folder, and are tied to the project only by projectID.
                            OutlookFolderHelper folderHelper = new OutlookFolderHelper(OlDefaultFolders.olFolderTasks);
                            try
                            {

                            SqlQueryWithParameters query;
                            string filterClause;
                            QueryHelper.GetProjectTasksQueries(projectID, out query, out filterClause);
                            RowCollection rows = folderHelper.GetItems(query, filterClause);


                            // Maps element name to a GUID
                            System.Collections.Hashtable nameMap = new System.Collections.Hashtable();

                            // Read the current expanded state
                            ExpandedStateTracker tracker = new ExpandedStateTracker(projectID);

                            // Write the data!
                            foreach (System.Data.DataRow dr in ds.Tables[0].Rows)
                            {
                                // The fullpath column is a dot-separated chain of element names.
                                // Each name maps to one GUID, reused whenever the same name
                                // appears again, so child rows share their parents' IDs. For
                                // example, rows "A", "A.B" and "A.C" become "g1", "g1.g2" and
                                // "g1.g3". The map is keyed by name alone, so equal names anywhere
                                // in the file get the same GUID.
                                string[] array = ((string)dr["fullpath"]).Split('.');

                                string fullpath = "";
                                foreach (string element in array)
                                {
                                    string guid = (string)nameMap[element];
                                    if (guid == null)
                                    {
                                        guid = System.Guid.NewGuid().ToString();
                                        nameMap[element] = guid;
                                    }

                                    fullpath = fullpath + guid + ".";
                                }
                                // strip off the last period
                                fullpath = fullpath.Substring(0, fullpath.Length - 1);

                                // Defaults to TASK_OR_GOAL when the type column is missing or not
                                // numeric. Parsing as a double and casting truncates, so "2" and
                                // "2.0" give the same type.
                                OutlookHelper.OutlinerType outlinerType = OutlookHelper.OutlinerType.FCTask;
                                try
                                {
                                    outlinerType = (OutlookHelper.OutlinerType)double.Parse((string)dr["type"]);
                                }
                                catch
                                {
                                }

                                OlImportance importance = TaskHelper.GetImportanceFromPriorityAndRank((string)dr["priorityAndRank"]);

                                // CreateOutlinerTask fills this through the ref argument. The
                                // follow-up updates below use it to find the new item.
                                string entryID = "";
                                // Each import option picks either the template value or a default:
                                // normal importance, NULL_DATE, an empty rank, or flag 0.
                                // DateTime.Parse and int.Parse throw on bad data, which ends the
                                // whole import through the outer catch. Tasks created by earlier
                                // rows remain.
                                folderHelper.CreateOutlinerTask((string)dr["subject"],
                            scf_createproject.ImportPriorityAndRank ? importance : OlImportance.olImportanceNormal,
                                    scf_createproject.ImportStartDate ? DateTime.Parse((string)dr["startDate"]) : OutlookHelper.NULL_DATE,
                                    scf_createproject.ImportDueDate ? DateTime.Parse((string)dr["dueDate"]) : OutlookHelper.NULL_DATE,
                                fullpath,
                                projectID,
                                (string)dr["sortKey"],
                                outlinerType,
                                scf_createproject.ImportPriorityAndRank ? (string)dr["priorityAndRank"] : "",
                                (TaskHelper.FlagType)(scf_createproject.ImportFlag ? int.Parse((string)dr["flag"]) : 0),
                                out entryID);

                                // Expanded state is keyed by the item's own ID taken from its
                                // fullpath. It defaults to expanded when that option is off. State
                                // reaches disk only at tracker.Save after the loop.
                                tracker[TaskHelper.GetMyIDFromFullpath(fullpath)] = scf_createproject.ImportExpanded ? bool.Parse((string)dr["expanded"]) : true;

                                // The created item is reopened only when categories or notes need
                                // setting, which avoids a COM fetch per row otherwise.
                                if (scf_createproject.ImportCategories || scf_createproject.ImportNotes)
                                {
                                    Microsoft.Office.Interop.Outlook.TaskItem taskItem = null;
                                    try
                                    {
                                        taskItem = (Microsoft.Office.Interop.Outlook.TaskItem)folderHelper.GetItemByID(entryID);
                                        // Import the categories:
                                        if (scf_createproject.ImportCategories)
                                        {
                                            taskItem.Categories = (string)dr["categories"];
                                            taskItem.Save();
                                        }

                                        // Import the notes:
                                        if (scf_createproject.ImportNotes)
                                        {
                                            // A true value means the code falls back to plain-text
                                            // notes. That happens when the RTF column is empty or
                                            // when reading or applying it throws.
                                            bool reverted = false;
                                            try
                                            {
                                                string rtf = (string)dr["notesRichText"];

                                                if (rtf.Length > 0)
                                                    OutlookHelper.SetRTFBody(taskItem.EntryID, rtf);
                                                else
                                                    reverted = true;
                                            }
                                            catch
                                            {
                                                reverted = true;
                                            }

                                            if (reverted)
                                            {
                                                object o = dr["notesPlainText"];
                                                // Plain text is applied only when the column holds a
                                                // string, so a DBNull value leaves the body empty.
                                                if (o != null && o is string)
                                                {
                                                    taskItem.Body = (string)o;
                                                    taskItem.Save();
                                                }
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        // The reopened COM item is released in finally, whether or
                                        // not the category or note updates succeed.
                                        if (taskItem != null)
                                        {
                                            NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(taskItem);
                                            taskItem = null;
                                        }
                                    }

                                }

                                // Import other properties like Status and Percent Completed
                                if (scf_createproject.ImportStatus)
                                    folderHelper.UpdateMAPIProperty(entryID, MapiFields.Field_Task_Status, (OlTaskStatus)int.Parse((string)dr["status"]));
                                // The completed flag and the completion fraction are written
                                // together under one option, so they stay consistent with the
                                // template.
                                if (scf_createproject.ImportPercentComplete)
                                {
                                    folderHelper.UpdateMAPIProperty(entryID, MapiFields.Field_Task_Completed, bool.Parse((string)dr["complete"]));
                                    folderHelper.UpdateMAPIProperty(entryID, MapiFields.Field_Task_FractionComplete, double.Parse((string)dr["percentComplete"]));
                                }
                                // Work-to-date and total-work values are parsed as integers. A
                                // non-integer value throws and ends the import.
                                if (scf_createproject.ImportWorkToDate)
                                    folderHelper.UpdateMAPIProperty(entryID, MapiFields.Field_Task_ActualWork, int.Parse((string)dr["workToDate"]));
                                if (scf_createproject.ImportTotalWork)
                                    folderHelper.UpdateMAPIProperty(entryID, MapiFields.Field_Task_TotalWork, int.Parse((string)dr["totalWork"]));
                            }

                            // All expanded states collected during the loop are written to disk in
                            // one go.
                            tracker.Save();

                            }
                            finally
                            {
                            // Closes the temporary tasks-folder helper created for this import.
                            folderHelper.Close();
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        // The error names the template file. The project item saved earlier is
                        // kept.
                        if (newTaskItem != null)
                        {
                            NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(newTaskItem);
                            newTaskItem = null;
                        }
                        throw new System.Exception(string.Format("Failed to import template data from '{0}'.\r\n\r\nDetails: {1}", scf_createproject.TemplateFileName, e.Message), e);
                    }
                }
            }

            // The caller receives the new COM task item and is responsible for releasing it;
            // ProjectCombo does so in its finally block.
            return newTaskItem;
        }

        /// <summary>
        /// Every folder event reloads the full list before raising its own event, so subscribers
        /// always see the updated contents.
        /// </summary>
        void m_folderHelper_ItemAdd(object sender, ItemChangeOrAddEventArgs e)
        {
            LoadProjectList();
            if (ProjectAdded != null)
                ProjectAdded();
        }

        /// <summary>
        /// Any change to a project item, such as a rename or completion, rebuilds the whole list
        /// rather than patching one entry.
        /// </summary>
        void m_folderHelper_ItemChange(object sender, ItemChangeOrAddEventArgs e)
        {
            LoadProjectList();
            if (ProjectChanged != null)
                ProjectChanged();
        }

        /// <summary>
        /// A removal reloads the list from the folder, since the event gives no item to remove
        /// directly.
        /// </summary>
        void m_folderHelper_ItemRemove(object sender)
        {
            LoadProjectList();
            if (ProjectDeleted != null)
                ProjectDeleted();
        }
    }
}
