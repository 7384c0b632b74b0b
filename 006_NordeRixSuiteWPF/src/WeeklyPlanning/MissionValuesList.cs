/*
 * Lists mission and value task entries from a dedicated Outlook folder. The constructor fetches
 * the folder, builds a folder helper from its entry ID and name, subscribes to ItemAdd and loads
 * existing items through a query. The folder COM object is released straight away, while the
 * helper lives until Dispose. AddNewMissionValue only creates and saves an item; the ItemAdd
 * handler is what puts it in the list, skipping entry IDs that are already present.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using NordeRixSuiteAddIn.HelperClasses;
using Garviria.Data;

namespace NordeRixSuiteWPF.WeeklyPlanning
{
    public class MissionValuesList : GenericTaskList
    {
        OutlookFolderHelper m_folderHelper;
        public MissionValuesList()
        {
            MAPIFolder folder = null;
            try
            {
                // The folder is needed only for its entry ID and name, and it is released in
                // finally even when setup fails.
                folder = NordeRixSuiteAddIn.Connect.GetFolderThatMustBeReleased(NordeRixSuiteAddIn.Connect.Folder.MissionValues);
                m_folderHelper = new OutlookFolderHelper(folder.EntryID, folder.Name);

                m_folderHelper.ItemAdd += new ItemAddEventHandler(m_folderHelper_ItemAdd);
                LoadList();
            }
            catch (System.Exception e)
            {
                // Setup errors are reported rather than thrown, so the list can exist empty, with
                // no helper, if the folder could not be opened.
                NordeRixSuiteAddIn.ErrorReporting.ReportErrorToGarviria(e, "An error occured while initializing the Mission/Values folder helper.");
            }
            finally
            {
                NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(folder);
            }
        }

        public void AddNewMissionValue()
        {
            Microsoft.Office.Interop.Outlook.TaskItem item = null;
            try
            {
                // Nothing is added to the list here; the new item appears when the folder helper
                // raises ItemAdd.
                item = (Microsoft.Office.Interop.Outlook.TaskItem)m_folderHelper.CreateItem("IPM.Task.Mission");
                item.MessageClass = "IPM.Task.Mission";
                item.Save();
            }
            
            catch (System.Exception e)
            {
                NordeRixSuiteAddIn.ErrorReporting.ReportErrorToGarviria(e, "An error occured while adding a new Mission/Value");
            }
            finally
            {
                NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(item);
            }
        }

        private void m_folderHelper_ItemAdd(object sender, ItemChangeOrAddEventArgs e)
        {
            // The added object is cast to TaskItem, so a different item type in the folder would
            // throw here.
            Microsoft.Office.Interop.Outlook.TaskItem item = (Microsoft.Office.Interop.Outlook.TaskItem)e.ChangedOrAddedObject;

            string entryID = item.EntryID;

            bool found = false;
            // A linear check by entry ID keeps an item that is already loaded from being listed
            // twice.
            foreach (TaskItem item2 in Items)
            {
                if (item2.EntryId == entryID)
                {
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                // Built from the entry ID and the helper's store ID, whereas LoadList builds
                // entries from query rows.
                Add(new TaskItem(entryID, m_folderHelper.StoreID));
            }
        }

        private void LoadList()
        {
            // The list is cleared first, so loading always reflects only the current query
            // results.
            ClearItems();

            SqlQueryWithParameters sqlQuery;
            string filterClause;
            NordeRixSuiteAddIn.HelperClasses.QueryHelper.GetMissionValuesQueries(out sqlQuery, out filterClause);

            RowCollection rows = m_folderHelper.GetItems(sqlQuery, filterClause);

            foreach (Garviria.Data.Row row in rows)
            {
                Add(new TaskItem(row));
            }
        }

        public override void Dispose()
        {
            // Each shutdown step has its own swallowed try, so base.Dispose always runs even if
            // the helper is already null or fails to close.
            try
            {
                m_folderHelper.ItemAdd -= new ItemAddEventHandler(m_folderHelper_ItemAdd);
            }
            catch
            {
            }

            try
            {
                m_folderHelper.Close();
                m_folderHelper = null;
            }
            catch
            {
            }

            base.Dispose();
        }
    }
}
