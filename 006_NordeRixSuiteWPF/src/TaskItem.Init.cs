/*
 * The rest of TaskItem: opening the Outlook task behind the wrapper from its entry and store ids,
 * and letting it go again. The inspector-closed event of the add-in is followed while the
 * wrapper lives.
 */
using System;
using NordeRixSuiteAddIn;

namespace NordeRixSuiteWPF
{
    public partial class TaskItem
    {
        private void CommonInitialization(string entryId, string storeId)
        {
            m_taskItem = (Microsoft.Office.Interop.Outlook.TaskItem)Connect.OutlookNamespace.GetItemFromID(entryId, storeId);
            Connect.TaskInspectorClosed += new Connect.TaskInspectorClosedDelegate(Connect_TaskInspectorClosed);
        }

        public virtual void Dispose()
        {
            Connect.TaskInspectorClosed -= new Connect.TaskInspectorClosedDelegate(Connect_TaskInspectorClosed);
            m_taskItem = null;
        }
    }
}
