/*
 * Shows one project's tasks as an outline and keeps that outline in step with the task items
 * stored in Outlook. LoadTree turns each query row into a node and creates placeholder ancestors
 * so that rows can arrive in any order. Every node's Tag holds a ProjectTaskData, and each node
 * carries a sort key and a dotted full path of MyID values. TreeFixUp(true) walks the whole tree
 * in display order and repairs sort keys that do not strictly increase. It also creates Outlook
 * tasks for nodes with a blank EntryID and sets Step or SummaryStep from whether a node has
 * children. Each command method has a Can method that gates it, and those gates fail first when no
 * project is loaded.
 */
namespace NordeRixSuiteForms.Outliner {
    using System;
    using System.Diagnostics;
    using System.Windows.Forms;
    using Microsoft.Office.Interop.Outlook;
    using Garviria.OnCourse;
    using Garviria.Mapi;
    using Garviria.Data;
    using Garviria.Common;
    using NordeRixSuiteAddIn;
    using NordeRixSuiteAddIn.HelperClasses;
    using DevExpress.XtraTreeList;
    using DevExpress.XtraTreeList.Nodes;
	using DevExpress.XtraTreeList.Nodes.Operations;
	using DevExpress.XtraTreeList.Columns;
    using Garviria.Data.ProfileManager;

    public partial class IxdedorProject : System.Windows.Forms.UserControl, Garviria.Common.ICommandTarget {

        /// <summary>
        /// Schedule-time is enabled only when a project is loaded and at least one node is
        /// selected; the treeList null check runs after IsClear.
        /// </summary>
        private bool CanScheduleTime() {
            if (IsClear()) return false;
            else if (treeList is object && 0 < treeList.Selection.Count) return true;
            else return false;
        }

        #region Functions

        /// <summary>
        /// Inserts a new step just above the focused node, at the same level. The new key lies
        /// between the preceding node's key and the focused node's key, and the new node takes the
        /// focused node's sibling index, which pushes the focused node down by one. CanInsertTask
        /// makes sure exactly one node is selected, so FocusedNode is expected to be set.
        /// </summary>
        private void OnInsertTask() {
            DevExpress.XtraTreeList.Nodes.TreeListNode node = treeList.FocusedNode;
            string sortKey = GetSortKey(node, false);
            int idx = treeList.GetNodeIndex(node);
            // NewNode creates the Outlook task before the node exists, so the node already has the
            // EntryID the call returned.
            TreeListNode insertedNode = NewNode(node.ParentNode, sortKey);
            // This overrides the position TreeListAppendNode derived from the sort key, so the
            // node lands exactly where the focused node was.
            treeList.SetNodeIndex(insertedNode, idx);
            // With false, no node is updated and no task is created; the walk only reads keys.
            TreeFixUp(false);
            SetFocusAndSelection(insertedNode);
            // This refreshes the parent's derived fields now that it has one more child.
            UpdateCascadingFields(insertedNode.ParentNode);
        }

        /// <summary>
        /// Insert needs exactly one selected node, because the insert position is taken from that
        /// single node.
        /// </summary>
        private bool CanInsertTask() {
            if (IsClear()) return false;
            else if (treeList == null) return false;
            else if (treeList.Selection.Count != 1) return false;
            return true;
        }

        /// <summary>
        /// Hands each selected task that is not already delegated to outlookHelper.AssignTask,
        /// using its EntryID. Delegated tasks are reported one message at a time and skipped, so a
        /// mixed selection still assigns the rest.
        /// </summary>
        private void OnAssignTask() {
            for (int i = 0; i < treeList.Selection.Count; i++) {
                TreeListNode node = treeList.Selection[i];
                ProjectTaskData data = (ProjectTaskData)node.Tag;
                if ((OlTaskOwnership)data.GetValue(TaskField.Ownership) == OlTaskOwnership.olDelegatedTask) {
                    MessageBox.Show(string.Format("Skipping '{0}' because it is already assigned", (string)data.GetValue(TaskField.Subject)), "Assign Task", MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);
                    continue;
                }
                outlookHelper.AssignTask((string)((ProjectTaskData)node.Tag).GetValue(TaskField.EntryID));
            }
        }

        /// <summary>
        /// Enabled when at least one selected task is not delegated, which matches the rows
        /// OnAssignTask would actually process. If every selected task is already delegated, the
        /// loop finds nothing and the method returns false.
        /// </summary>
        private bool CanAssignTask() {
            if (IsClear()) return false;
            else if (treeList == null) return false;
            else if (treeList.Selection.Count < 1) return false;
            else {
                for (int i = 0; i < treeList.Selection.Count; i++) {
                    ProjectTaskData data = (ProjectTaskData)(treeList.Selection[i].Tag);
                    if ((OlTaskOwnership)data.GetValue(TaskField.Ownership) != OlTaskOwnership.olDelegatedTask) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces the focused delegated task with a copy that the user owns. The copy gets "
        /// (copy)" appended to its subject and is saved, and only then is the original deleted. If
        /// the copy or the save throws, the original is still there. Only the focused node is used,
        /// whatever else is selected.
        /// </summary>
        private void OnCreateUnassignedCopy() {
            TreeListNode node = treeList.FocusedNode;
            ProjectTaskData data = (ProjectTaskData)node.Tag;
            if ((OlTaskOwnership)data.GetValue(TaskField.Ownership) != OlTaskOwnership.olDelegatedTask) {
                MessageBox.Show(string.Format("Skipping '{0}' because it is not assigned", (string)data.GetValue(TaskField.Subject)), "Create Unassigned Copy", MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                return;
            }
            // Declining this prompt leaves both the task and the tree untouched.
            DialogResult result = MessageBox.Show("If you create an unassigned copy of this task, you will own the copy, and you will no longer receive updates for the task you assigned.",
                "Create Unassigned Copy", MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Exclamation);
            if (result == DialogResult.OK) {
                TaskItem task = null;
                TaskItem copy = null;
                try {
                    task = (TaskItem)outlookHelper.GetItemByID((string)data.GetValue(TaskField.EntryID));
                    copy = (TaskItem)task.Copy();
                    copy.Subject += " (copy)";
                    copy.Save();
                    task.Delete();
                } catch (System.Exception e) {
                    ShowUnhandledException(e, "An unexpected error occurred while creating an unassigned copy of the task.");
                } finally {
                    if (task is object) {
                        Connect.CleanlyReleaseComObject(task);
                        task = null;
                    }
                    if (copy is object) {
                        Connect.CleanlyReleaseComObject(copy);
                        copy = null;
                    }
                }
            }
        }

        /// <summary>
        /// Detaches tasks from the project without deleting them. For each node, the project-ID
        /// user property is cleared, the node is removed from the tree, and the task is saved. A
        /// failure on one node is reported and the loop moves on to the next.
        /// </summary>
        private void OnRemoveFromProject() {
            // The list comes from SelectionFillInGaps(true), so it can hold more nodes than the
            // user selected by hand; the count shown in the prompt is the count of this list.
            System.Collections.ArrayList selection = SelectionFillInGaps(true);
            // A single item is removed without a prompt. For more than one, Cancel is the default
            // button.
            if (selection.Count > 1) { // prompt only if there is more than 1 item
                string confirmationMessage = "Are you sure you want to remove all " + selection.Count + " items from the project?";
                DialogResult result = MessageBox.Show(confirmationMessage, "Confirm Remove", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                if (result != DialogResult.OK) {
                    return;
                }
            }
            foreach (TreeListNode node in selection) {
                ProjectTaskData data = (ProjectTaskData)node.Tag;
                TaskItem task = null;
                try {
                    String EntryID = (String)data.GetValue(TaskField.EntryID);
                    task = (TaskItem)outlookHelper.GetItemByID(EntryID);
                    // Setting the project ID to an empty string is what takes the task out of this
                    // project's query; the Outlook item itself is kept.
                    OutlookHelper.SetTextUserProperty(task, MapiFields.Field_QuadeLin_PROJECTID, "");
                    // The node is deleted only while it is still attached to a tree, so nodes that
                    // are already detached are skipped here.
                    if (node.TreeList is object) {
                        treeList.DeleteNode(node);
                    }
                    // The save comes after the node is removed, so if the save throws, the node is
                    // already gone from the view.
                    task.Save();
                } catch (System.Exception e) {
                    ShowUnhandledException(e, "An unexpected error occurred while removing a task from the project.");
                } finally {
                    if (task is object) {
                        Connect.CleanlyReleaseComObject(task);
                        task = null;
                    }
                }
            }
        }

        /// <summary>
        /// Removal is allowed for any non-empty selection once a project is loaded.
        /// </summary>
        private bool CanRemoveFromProject() {
            if (IsClear()) return false;
            else if (treeList == null) return false;
            else if (treeList.Selection.Count < 1) return false;
            return true;
        }

        #endregion

        #region Windowing

        /// <summary>
        /// ticks1 and ticks2 are TimeSpan ticks of 100 ns each, and the difference is formatted by
        /// TimeSpan.ToString. For example, a difference of 15,000,000 ticks is written as
        /// 00:00:01.5000000.
        /// </summary>
        private void TraceElapsedTime(String step, long ticks1, long ticks2) {
            TimeSpan elapsed = new TimeSpan(ticks2 - ticks1);
            IxdedorProjectTrace(String.Format("Elapsed time for {0} is {1}ms", step, elapsed.ToString()));
        }

        /// <summary>
        /// Writes the message only when TraceSwitch is at verbose level, so trace calls cost only
        /// the level check otherwise.
        /// </summary>
        private static void IxdedorProjectTrace(String message) {
            if (TraceSwitch.TraceVerbose) {
                Trace.WriteLine(message);
            }
        }

        /// <summary>
        /// Same as the single-argument form, with a category passed through to Trace.WriteLine.
        /// </summary>
        private static void IxdedorProjectTrace(String message, String category) {
            if (TraceSwitch.TraceVerbose) {
                Trace.WriteLine(message, category);
            }
        }
        #endregion

        /// <summary>
        /// Returns the index at which a node with sortKey belongs among the given siblings, or
        /// among the top-level nodes when parent is null. Because the walk runs backwards and
        /// overwrites idx, the result is the smallest index whose key is ordinally greater than
        /// sortKey, or Count if there is none. For sibling keys "1", "3", "5" and sortKey "4": i=2
        /// sets idx to 2, and i=1 and i=0 do not compare smaller, so the result is 2.
        /// </summary>
        private int GetAnticipatedSiblingOrder(TreeListNode parent, string sortKey) {
            TreeListNodes nodes;
            if (parent is null) nodes = treeList.Nodes;
            else nodes = parent.Nodes;

            int idx = nodes.Count;
            for (int i = nodes.Count - 1; i >= 0; i--) { // walk backwards in the list
                string parentSortKey = (string)((ProjectTaskData)nodes[i].Tag).GetValue(TaskField.SortKey);
                // The comparison is ordinal, so keys compare character by character without
                // culture rules, which is the same comparison TreeFixUpTraverse uses.
                int ret = string.CompareOrdinal(sortKey, parentSortKey);
                if (ret < 0) {
                    idx = i;
                }
            }
            return idx;
        }

        /// <summary>
        /// Starts the walk with an empty previous key, so any valid first key compares as greater
        /// than it.
        /// </summary>
        private void TreeFixUp(bool bMakeChanges) {
            string sort = "";
            string subject = "";
            TreeFixUpTraverse(bMakeChanges, treeList.Nodes, ref sort, ref subject);
        }

        /// <summary>
        /// Walks the tree depth-first in display order. Because sort is passed by ref, a node's key
        /// is compared against the last key seen anywhere above it, not just against its previous
        /// sibling. Keys must therefore strictly increase over the whole outline. When bMakeChanges
        /// is true, keys that are out of order or invalid are replaced, missing tasks are created,
        /// and node types are corrected.
        /// </summary>
        private void TreeFixUpTraverse(bool bMakeChanges, TreeListNodes nodes, ref string sort, ref string subject) {
            if (nodes.Count == 0) {
                return;
            }
            for (int i = 0; i < nodes.Count; i++) {
                TreeListNode node = nodes[i];
                ProjectTaskData data = (ProjectTaskData)node.Tag;
                String sortKey = (String)data.GetValue(TaskField.SortKey);
                String nodeSubject = (String)data.GetValue(TaskField.Subject);
                String EntryID = (String)data.GetValue(TaskField.EntryID);
                int ret = string.CompareOrdinal(sort, sortKey);
                // An equal key counts as out of order, just like a smaller one, and an invalid key
                // is replaced even when it is in order.
                if (ret >= 0 || !Tumbler.IsValid(sortKey)) { // our sort order was not valid, so split it
                    if (bMakeChanges) {
                        // The replacement key comes from TumblerSplit with the previous key as the
                        // lower bound and an empty upper bound, and the new key is written back to
                        // the node.
                        sortKey = Tumbler.TumblerSplit(sort, "");
                        ret = string.CompareOrdinal(sort, sortKey);
                        UpdateItem(TaskField.SortKey, node, sortKey); // and update it
                    }
                }
                // Whether or not it was replaced, this key becomes the lower bound for the next
                // node in display order, including this node's own children.
                sort = sortKey; // sortKey is ok, remember it
                subject = nodeSubject;
                // A blank EntryID marks a node that has no Outlook task yet, such as a placeholder
                // ancestor made by InsertNodeInTree; a task is created for it here.
                if (bMakeChanges && EntryID.Length == 0) { // if EntryID is blank, it means we are adding a new item/row to the tree
                    System.DateTime startDate = OutlookHelper.NULL_DATE;
                    System.DateTime dueDate = OutlookHelper.NULL_DATE;
                    String fullpath = (String)data.GetValue(TaskField.FullPath);
                    // Events are suspended while the task is created, and ResumeEvents sits in
                    // finally so events come back even if creation throws.
                    outlookHelper.SuspendEvents();
                    try {
                        outlookHelper.CreateOutlinerTask("", OlImportance.olImportanceNormal, startDate, dueDate, fullpath, fProject.ProjectID, sortKey,
                            OutlookHelper.OutlinerType.FCTask, "", TaskHelper.FlagType.NotFlagged, out EntryID);
                    } catch (System.Exception e) {
                        ShowUnhandledException(e, "Failed to create a new task step.");
                    } finally {
                        outlookHelper.ResumeEvents();
                    }
                    // The node's fields are then set to match the task that was just created,
                    // including the subject text shown for it.
                    UpdateItem(TaskField.EntryID, node, EntryID);
                    UpdateItem(TaskField.Subject, node, "<Item was deleted outside of Projects>");
                    UpdateItem(TaskField.StartDate, node, startDate);
                    UpdateItem(TaskField.DueDate, node, dueDate);
                    UpdateItem(TaskField.Type, node, OutlookHelper.OutlinerType.FCGauge);
                    UpdateItem(TaskField.Expanded, node, true);
                }
                OutlookHelper.OutlinerType actualType = (OutlookHelper.OutlinerType)(Int32)data.GetValue(TaskField.Type);
                // A node with children must be Summary or SummaryStep; any other type becomes
                // SummaryStep. A leaf must be Step. Types are only written when bMakeChanges is
                // true.
                if (node.HasChildren) {
                    if (actualType != OutlookHelper.OutlinerType.FCGauge && actualType != OutlookHelper.OutlinerType.FCHeading) {
                        if (bMakeChanges) UpdateItem(TaskField.Type, node, OutlookHelper.OutlinerType.FCGauge);
                    }
                } else {
                    if (actualType != OutlookHelper.OutlinerType.FCTask) {
                        if (bMakeChanges) UpdateItem(TaskField.Type, node, OutlookHelper.OutlinerType.FCTask);
                    }
                }
                if (node.Nodes.Count > 0) { // if it has children, traverse them
                    TreeFixUpTraverse(bMakeChanges, node.Nodes, ref sort, ref subject);
                }
            }
        }

        #region errors
        /// <summary>
        /// Every failure in this control is passed here with a one-line summary, and forwarded with
        /// the exception to the shared error-reporting helper.
        /// </summary>
        private void ShowUnhandledException(System.Exception e, String summary) {
            ErrorReporting.ReportErrorToGarviria(e, summary);
        }
        #endregion
        #region more fields
        /// <summary>
        /// True while no project is loaded; every Can method checks this first.
        /// </summary>
        public bool IsClear() {
            return fWindowState == WindowState.NoProjectsLoaded;
        }
        #endregion

        #region static private functions
        /// <summary>
        /// Builds the task query for fProject.ProjectID and adds a node for each returned row. Rows
        /// may come in any order, because InsertNodeInTree creates missing ancestors as
        /// placeholders and fills them when their own rows arrive.
        /// </summary>
        private void LoadTree() {
            Garviria.Data.SqlQueryWithParameters query;
            String subquery;
            QueryHelper.GetProjectTasksQueries(fProject.ProjectID, out query, out subquery);
            Garviria.Data.RowCollection rows = outlookHelper.GetItems(query, subquery);
            foreach (Garviria.Data.Row row in rows) {
                NewNode(row);
            }
        }

        /// <summary>
        /// Returns a new sort key next to the given node, found by locating the node by MyID and
        /// reading a neighbour's key. With bAfter false, the key lies between the PrevNode's key
        /// (or "" if there is none) and this node's key. With bAfter true, it lies between this
        /// node's key and the PostNode's key (or ""). Both bounds are passed to
        /// Tumbler.TumblerSplit.
        /// </summary>
        private string GetSortKey(TreeListNode node, bool bAfter) {
            ProjectTaskData data = (ProjectTaskData)node.Tag;
            string myID = (string)data.GetValue(TaskField.MyID);
            string prevSortKey = "";
            string postSortKey = "";

            TreeListOperationFindLocation op = new TreeListOperationFindLocation(TaskField.MyID, myID);
            this.treeList.NodesIterator.DoOperation(op);

            if (bAfter) {
                prevSortKey = (string)data.GetValue(TaskField.SortKey);
                if (op.PostNode is object)
                    postSortKey = (string)((ProjectTaskData)op.PostNode.Tag).GetValue(TaskField.SortKey);
            } else {
                if (op.PrevNode is object)
                    prevSortKey = (string)((ProjectTaskData)op.PrevNode.Tag).GetValue(TaskField.SortKey);
                postSortKey = (string)data.GetValue(TaskField.SortKey);
            }
            string key = Tumbler.TumblerSplit(prevSortKey, postSortKey);
            return key;
        }

        /// <summary>
        /// Searches the whole tree for the node whose MyID column matches; InsertNodeInTree treats
        /// a null result as "not in the tree yet".
        /// </summary>
        private TreeListNode FindMyID(string strID) {
            TreeListOperationFindNodeByText op = new TreeListOperationFindNodeByText(TaskField.MyID, strID);
            treeList.NodesIterator.DoOperation(op);
            return op.Node;
        }

        /// <summary>
        /// Searches the whole tree for the node whose EntryID column matches strID.
        /// </summary>
        private TreeListNode FindByEntryID(string strEntryID) {
            TreeListOperationFindNodeByText op = new TreeListOperationFindNodeByText(TaskField.EntryID, strEntryID);
            treeList.NodesIterator.DoOperation(op);
            return op.Node;
        }

        /// <summary>
        /// Performs the same EntryID lookup as FindByEntryID.
        /// </summary>
        private TreeListNode FindEntryID(string strEntryID) {
            TreeListOperationFindNodeByText op = new TreeListOperationFindNodeByText(TaskField.EntryID, strEntryID);
            treeList.NodesIterator.DoOperation(op);
            return op.Node;
        }

        /// <summary>
        /// Returns the focused node's sort key, so a position can be saved and later restored with
        /// SetCursorFromKey; a focused node is required.
        /// </summary>
        private string CursorKey() {
            TreeListNode cursor = treeList.FocusedNode;
            ProjectTaskData cursorData = (ProjectTaskData)cursor.Tag;
            String cursorSortKey = (String)cursorData.GetValue(TaskField.SortKey);
            return cursorSortKey;
        }

        /// <summary>
        /// Returns, among the visible nodes of this level and of every expanded subtree, the one
        /// with the smallest sort key strictly greater than key. If no key is greater, it returns
        /// the last visible node of the subtree. It returns null only for an empty collection. For
        /// top-level collapsed keys "1", "2", "3" and key "1": the start is "3"; "2" is greater
        /// than "1" and less than "3", so it replaces it; "3" is not less than "2"; the result is
        /// "2".
        /// </summary>
        private TreeListNode SetCursorFromKeyTraverse(TreeListNodes nodes, String key) {
            if (nodes.Count == 0) {
                return null;
            }

            TreeListNode bestNode = nodes[nodes.Count - 1];

            // in AddOn it is a HACK to set the initial bestNode to the last node in the list.  it handles any sub nodes that need to be scanned.

            while (bestNode.Nodes.Count > 0) {
                ProjectTaskData bestData = (ProjectTaskData)bestNode.Tag;
                bool bExpanded = (bool)bestData.GetValue(TaskField.Expanded);
                if (!bExpanded) {
                    break;
                }
                bestNode = bestNode.Nodes[bestNode.Nodes.Count - 1];
            }

            for (int i = 0; i < nodes.Count; i++) {
                TreeListNode node = nodes[i];
                ProjectTaskData data = (ProjectTaskData)node.Tag;
                String sortKey = (String)data.GetValue(TaskField.SortKey);
                if (string.CompareOrdinal(sortKey, key) > 0 && string.CompareOrdinal(sortKey, (String)((ProjectTaskData)bestNode.Tag).GetValue(TaskField.SortKey)) < 0) {
                    bestNode = node;
                }

                // Only expanded subtrees are searched, so hidden children can never become the
                // cursor.
                bool bExpanded = (bool)data.GetValue(TaskField.Expanded);
                if (bExpanded) {
                    if (node.Nodes.Count > 0) {
                        // The recursion only happens for a non-empty child list, so the result
                        // here is never null.
                        TreeListNode bestChildNode = SetCursorFromKeyTraverse(node.Nodes, key);
                        ProjectTaskData bestChildData = (ProjectTaskData)bestChildNode.Tag;
                        String bestChildSortKey = (String)bestChildData.GetValue(TaskField.SortKey);
                        if (string.CompareOrdinal(bestChildSortKey, key) > 0 && string.CompareOrdinal(bestChildSortKey, (String)((ProjectTaskData)bestNode.Tag).GetValue(TaskField.SortKey)) < 0) {
                            bestNode = bestChildNode;
                        }
                    }
                }
            }
            return bestNode;
        }

        /// <summary>
        /// Moves focus and selection to the node just after key in display order, or to the last
        /// visible node if nothing follows it.
        /// </summary>
        private void SetCursorFromKey(string key) {
            TreeListNode bestNode = SetCursorFromKeyTraverse(treeList.Nodes, key);
            SetFocusAndSelection(bestNode);
        }

        /// <summary>
        /// Removes a node and swallows any exception, so a failed delete leaves the tree as it was
        /// without a message.
        /// </summary>
        private void TreeListDeleteNode(TreeListNode node) {
            try {
                ProjectTaskData data = (ProjectTaskData)node.Tag;
                string sortKey = (String)data.GetValue(TaskField.Subject);
                treeList.DeleteNode(node);
            } catch {
            }
        }

        /// <summary>
        /// Clears the tree through a node operation that is given this control.
        /// </summary>
        private void DeleteAllNodes() {
            TreeListOperationDeleteAllNodes op = new TreeListOperationDeleteAllNodes(this);
            this.treeList.NodesIterator.DoOperation(op);
        }

        /// <summary>
        /// Date columns show a blank cell for NULL_DATE, so the returned object is either an empty
        /// string or the DateTime.
        /// </summary>
        private object MakeEditDate(System.DateTime date) {
            if (date == OutlookHelper.NULL_DATE) { // if the date is empty, set the column to empty so it shows nothing
                return "";
            } else {
                return date;
            }
        }

        /// <summary>
        /// Creates a new step under parent, or at top level when parent is null, with the given
        /// sort key. The Outlook task is created first, then the node is appended. Returns null and
        /// creates nothing when the full path would exceed 2048 characters.
        /// </summary>
        private TreeListNode NewNode(TreeListNode parent, string sortKey) {
            string myID = System.Guid.NewGuid().ToString();
            String fullpath = "";
            if (parent is object) {
                ProjectTaskData parentData = (ProjectTaskData)parent.Tag;
                // A child's path is its parent's path, a dot, and its own MyID. For example, a
                // parent path "a.b" and a new id g give "a.b.g".
                fullpath = (String)parentData.GetValue(TaskField.FullPath);
                fullpath += ".";
            }
            fullpath += myID;
            // With GUID ids of 36 characters and one dot per level, at most 55 levels fit within
            // 2048.
            if (fullpath.Length > 2048) {
                return null;
            }
            OutlookHelper.OutlinerType type = OutlookHelper.OutlinerType.FCTask;
            System.DateTime startDate = OutlookHelper.NULL_DATE;
            System.DateTime dueDate = OutlookHelper.NULL_DATE;
            string EntryID = "";
            outlookHelper.SuspendEvents();
            try {
                outlookHelper.CreateOutlinerTask("", OlImportance.olImportanceNormal, startDate, dueDate, fullpath, fProject.ProjectID, sortKey,
                    type, "", TaskHelper.FlagType.NotFlagged, out EntryID); // NOTE: need all these fields here, otherwise this function overwrites them
            } catch (System.Exception e) {
                ShowUnhandledException(e, "Failed to create a new task step.");
            } finally {
                outlookHelper.ResumeEvents();
            }
            // If the create call failed and EntryID is still blank, a later TreeFixUp(true)
            // creates the task for this node. New steps start as own tasks, not started, expanded,
            // and owned by the default user.
            TreeListNode node = TreeListAppendNode("", "", TaskHelper.FlagType.NotFlagged, startDate, dueDate, 0, EntryID, fullpath, type, OlTaskStatus.olTaskNotStarted,
                sortKey, OlTaskOwnership.olOwnTask, true, OutlookHelper.GetDefaultUser(), string.Empty, myID, MakeEditDate(startDate), MakeEditDate(dueDate), parent);
            return node;
        }

        /// <summary>
        /// Loads a row from a query as a node placed by its stored path, with no new sort key.
        /// </summary>
        private void NewNode(Garviria.Data.Row row) {
            NewNode(row, "", null);
        }

        /// <summary>
        /// Reads a query row into node values, using a default for every missing field, and passes
        /// them to InsertNodeInTree.
        /// </summary>
        private TreeListNode NewNode(Garviria.Data.Row row, string newSortKey, TreeListNode parent) {
            String subject = row.GetField(MapiFields.Field_PR_SUBJECT, "");
            System.DateTime startDate = row.GetField(MapiFields.Field_Task_DateStart, OutlookHelper.NULL_DATE);
            System.DateTime dueDate = row.GetField(MapiFields.Field_Task_DateDue, OutlookHelper.NULL_DATE);
            bool bCompleted = row.GetField(MapiFields.Field_Task_Completed, false);
            string EntryID = OutlookHelper.GetGlobalStringEntryID(row);
            OlTaskStatus status = (OlTaskStatus)row.GetField(MapiFields.Field_Task_Status, 0);
            // The fraction is scaled and truncated, so 0.755 becomes 75.
            int percentComplete = (Int32)(100 * (Double)row.GetField(MapiFields.Field_Task_FractionComplete, 0.0));
            String sortKey = row.GetField(MapiFields.Field_QuadeLin_SEQUENCE, "");
            String fullPath = row.GetField(MapiFields.Field_QuadeLin_FULLPATH, "");
            // The expanded state is looked up by MyID, the last segment of the path, so it
            // survives a reload of the tree.
            bool bExpanded = fExpandedStateTracker[TaskHelper.GetMyIDFromFullpath(fullPath)];
            String priorityAndRank = row.GetField(MapiFields.Field_QuadeLin_A1, "");
            TaskHelper.FlagType flags = (TaskHelper.FlagType)(Int32)((double)row.GetField(MapiFields.Field_QuadeLin_FLAG, 0.0));
            String owner = row.GetField(MapiFields.Field_PR_SENDER_NAME, "");
            String categories = OutlookHelper.TurnObjectIntoCategoriesString(row.GetField(MapiFields.Field_Categories, null));
            String assignedTo = row.GetField(MapiFields.Field_PR_DISPLAY_TO, "");
            // A task counts as delegated exactly when its display-to field is non-empty.
            OlTaskOwnership ownership = (assignedTo == "" ? OlTaskOwnership.olOwnTask : OlTaskOwnership.olDelegatedTask);

            OutlookHelper.OutlinerType type = OutlookHelper.OutlinerType.FCTask;
            // Any failure while reading or converting the stored type leaves the type as None.
            try {
                type = (OutlookHelper.OutlinerType)((Int32)(double)row.GetField(MapiFields.Field_QuadeLin_TYPE, OutlookHelper.OutlinerType.FCTask));
            } catch {
            }
            TreeListNode node = InsertNodeInTree(subject, priorityAndRank, flags, startDate, dueDate, percentComplete, EntryID, fullPath, type, status, sortKey,
                ownership, bExpanded, owner, categories, newSortKey, parent);
            return node;
        }

        #endregion

        #region code not part of the original outliner

        /// <summary>
        /// Appends a node under parent with the given column values and a ProjectTaskData tag. It
        /// then moves the node to the index that GetAnticipatedSiblingOrder gives for sortKey, so
        /// siblings stay in key order. The index is computed before the append, so Count does not
        /// yet include the new node.
        /// </summary>
        public TreeListNode TreeListAppendNode(String subject, String priorityAndRank, TaskHelper.FlagType flag, System.DateTime startDate,
            System.DateTime dueDate, int percentComplete, String entryID, String fullpath, OutlookHelper.OutlinerType type, OlTaskStatus outlookStatus,
            string sortKey, OlTaskOwnership ownership, bool expanded, String owner, String categories, String myID, Object startDateEdit, Object dueDateEdit,
            TreeListNode parent) {
            int sortOrderIndex = GetAnticipatedSiblingOrder(parent, sortKey);
            // The cell order must match the column order: subject, priority and rank, flag as an
            // int, owner, categories, start, due, duration, sort key.
            TreeListNode node = treeList.AppendNode(new object[] { subject, priorityAndRank, (Int32)flag, owner, categories, startDateEdit, dueDateEdit,
                TaskHelper.CalculateDuration(startDate, dueDate), sortKey }, parent);
            node.Tag = new ProjectTaskData(subject, priorityAndRank, flag, startDate, dueDate, percentComplete, entryID, myID, fullpath, type, outlookStatus, sortKey,
                ownership, expanded, owner, categories);
            treeList.SetNodeIndex(node, sortOrderIndex);
            return node;
        }

        /// <summary>
        /// Places a task in the tree by its full path; MyID is the last dot-separated segment. If a
        /// node with that MyID already exists, the node is overwritten. The exception is a node
        /// that has a subject and a later due date than the new data, in which case nothing changes
        /// and null is returned. Otherwise the path is walked from the top, reusing existing
        /// ancestors and creating blank placeholder ancestors, and the task is appended under the
        /// last one.
        /// </summary>
        public TreeListNode InsertNodeInTree(String subject, String priorityAndRank, TaskHelper.FlagType flag, System.DateTime startDate,
            System.DateTime dueDate, int percentComplete, String entryID, String fullpath, OutlookHelper.OutlinerType type, OlTaskStatus outlookStatus, string sortKey,
            OlTaskOwnership ownership, bool expanded, String owner, String categories, string newSortKey, TreeListNode parent) {
            string[] split = fullpath.Split(new char[] { '.' });
            string myID = split[split.Length - 1];
            object startDateEdit = MakeEditDate(startDate);
            object dueDateEdit = MakeEditDate(dueDate);
            if (newSortKey.Length > 0) {
                // we are adding a new node.  add it, then let the FixUp pass add the associated item/row.
                return TreeListAppendNode(subject, priorityAndRank, flag, startDate, dueDate, percentComplete, entryID, fullpath, type, outlookStatus,
                    newSortKey, ownership, expanded, owner, categories, myID, startDateEdit, dueDateEdit, parent);
            }
            TreeListNode existingNode;
            {
                // A placeholder made earlier for this MyID has an empty subject, so the date check
                // is skipped and the real row fills it.
                existingNode = FindMyID(myID);
                if (existingNode is object) {
                    // we found the node in existing tree!
                    ProjectTaskData data = (ProjectTaskData)existingNode.Tag;
                    String oldFullPath = (String)data.GetValue(TaskField.FullPath);
                    String oldSubject = (String)data.GetValue(TaskField.Subject);
                    if (oldSubject.Length > 0) {
                        DateTime oldDueDate = (DateTime)data.GetValue(TaskField.DueDate);
                        if (dueDate < oldDueDate) {
                            // we are adding a proxy task (should not override an existing task if dates are in the past)
                            return null;
                        }
                    }
                    data.SetRowData(existingNode, subject, priorityAndRank, flag, startDate, dueDate, percentComplete, entryID, myID, fullpath, type, outlookStatus,
                        sortKey, ownership, expanded, owner, categories);
                    // The existing node's children are kept, so fields derived from them are
                    // recalculated after the overwrite.
                    UpdateCascadingFields(existingNode);
                } else {
                    // we did not find the node in existing tree
                    fullpath = "";
                    // existingNode starts as null here, so the first segment goes at top level.
                    // For "a.b.c" with none of them present: a is appended at top level, b under a
                    // with path "a.b", then c under b with path "a.b.c".
                    for (int i = 0; i < split.Length; i++) {
                        myID = split[i];
                        if (i != 0) fullpath += ".";

                        fullpath += myID;
                        if (i == split.Length - 1) {
                            existingNode = TreeListAppendNode(subject, priorityAndRank, flag, startDate, dueDate, percentComplete, entryID, fullpath, type, outlookStatus,
                                sortKey, ownership, expanded, owner, categories, myID, startDateEdit, dueDateEdit, existingNode);
                        } else {
                            // we need to add the parent path, which is similar to a proxy task
                            TreeListNode node = FindMyID(split[i]);
                            // A placeholder gets a blank subject and EntryID, empty dates, and the
                            // child's sort key. Its blank EntryID is what TreeFixUp(true) later
                            // uses to create a task for it.
                            if (node is null) {
                                existingNode = TreeListAppendNode("", "", TaskHelper.FlagType.NotFlagged, OutlookHelper.NULL_DATE, OutlookHelper.NULL_DATE, 0, "",
                                    fullpath, OutlookHelper.OutlinerType.FCTask, outlookStatus, sortKey, OlTaskOwnership.olOwnTask, expanded,
                                    OutlookHelper.GetDefaultUser(), string.Empty, myID, "", "", existingNode);
                            } else {
                                existingNode = node;
                            }
                        }
                    }
                }
            }
            // Null here means a newer task was kept as it was.
            return existingNode;
        }

        /// <summary>
        /// Returns the sibling collection that holds childNode: the top-level nodes at level 0,
        /// otherwise its parent's children.
        /// </summary>
        private TreeListNodes GetParentNodes(TreeListNode childNode) {
            if (childNode.Level == 0) {
                return treeList.Nodes;
            }
            return childNode.ParentNode.Nodes;
        }

        /// <summary>
        /// Returns null for top-level nodes, matching the null parent that NewNode and
        /// TreeListAppendNode use for top level.
        /// </summary>
        private TreeListNode GetParentNode(TreeListNode childNode) {
            if (childNode.Level == 0) {
                return null;
            }
            return childNode.ParentNode;
        }

        /// <summary>
        /// Rewrites FullPath for every node below nodes, giving each one the given path, a dot, and
        /// its own MyID. The caller passes the new path of the nodes' parent. For example, "x" with
        /// child a and grandchild b gives "x.a" and "x.a.b".
        /// </summary>
        private void AdjustPath(TreeListNodes nodes, String fullPath) {
            for (int i = 0; i < nodes.Count; i++) {
                TreeListNode node = nodes[i];
                string fullpath = fullPath + ".";
                fullpath += ((ProjectTaskData)node.Tag).GetValue(TaskField.MyID);
                UpdateItem(TaskField.FullPath, node, fullpath);
                AdjustPath(node.Nodes, fullpath);
            }
        }
        #endregion
    }
}
