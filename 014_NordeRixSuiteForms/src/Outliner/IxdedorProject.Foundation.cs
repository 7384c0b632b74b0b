/*
 * Reacts to a task added elsewhere by reloading the whole outline, but only when the task belongs
 * to the project shown here and no node for it exists yet.
 */
using System;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.ViewInfo;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using Garviria.Common;

namespace NordeRixSuiteForms.Outliner {
    public partial class IxdedorProject : UserControl, ICommandTarget {
        private void _ItemAdd(ProjectTaskData taskData, string projectID) {

            // The lookup is by the task's entry ID; a match means the task is already shown, so no
            // reload happens.
            TreeListNode node = FindByEntryID((String)taskData.GetValue(TaskField.EntryID));

            // If item already exists in active tree list, ignore and bail
            if (node != null) return;

            // Otherwise add item to current project
            if (projectID == this.ProjectID) {
                IxdedorProjectTrace("Added" + (String)taskData.GetValue(TaskField.Subject));

                // The new task appears through a full reload rather than by inserting a single
                // node.
                Reload();
            }
        }
    }
}
