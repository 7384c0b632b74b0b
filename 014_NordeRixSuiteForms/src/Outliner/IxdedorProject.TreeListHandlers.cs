/*
 * Backs the project outline panel: a tree of task nodes, each carrying a ProjectTaskData in its
 * Tag, that is edited in place and shown through the tree list's event handlers. Copying a branch
 * collects the selected tasks' entry IDs into a data object, then adds an HTML table built from
 * the visible columns, wrapped in the HTML clipboard header. Mouse, focus and editor handlers
 * decide when a task is opened, created or deleted for having an empty subject. Per-cell editor
 * and draw handlers keep parent nodes from editing values that belong to leaves. A pair of timers
 * holds back and debounces saving the column layout to the registry.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.ViewInfo;
using DevExpress.XtraTreeList.Localization;
using Microsoft.Office.Interop.Outlook;
using Garviria.Common;
using Garviria.Common.Command;
using NordeRixSuiteAddIn.HelperClasses;
using Garviria.Mapi;
namespace NordeRixSuiteForms.Outliner
{
    public partial class IxdedorProject : System.Windows.Forms.UserControl, ICommandTarget
    {
        /// <summary>
        /// Static, so every panel instance shares one switch named "IxdedorProject"; its level is
        /// set through the usual .NET trace configuration.
        /// </summary>
        static System.Diagnostics.TraceSwitch TraceSwitch = new System.Diagnostics.TraceSwitch("IxdedorProject", "A trace switch for Projects");

        private static string HtmlText(string text)
        {
            if (text == null)
            {
                return ("");
            }
            return (text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;"));
        }

        /// <summary>
        /// Builds a bare table with two fixed columns (status and percent) followed by one column
        /// per visible tree column, in visible order. Rows come from SelectionFillInGaps(false)
        /// when justSelectedNodes is true, otherwise from EntireProjectToArrayList. Cell text is
        /// taken from task values with markup characters escaped.
        /// </summary>
        public string GenerateDetailHtml(bool justSelectedNodes)
        {
            string detailsHtmlText = "<table>";

            // Gather the dictionaries that describe what's displayed.
            Hashtable cols = new Hashtable();
            // Both tables are keyed by VisibleIndex, so hidden columns all land on key -1 and are
            // never read by the loops that start at 0.
            Hashtable width = new Hashtable();
            foreach (TreeListColumn col in this.treeList.Columns)
            {
                // Captions drive the body loop below, so a column's data only appears if its
                // caption matches one of the names tested there.
                cols[col.VisibleIndex] = col.Caption;
                width[col.VisibleIndex] = col.VisibleWidth;
            }

            // Add fields:  "Checkbox","Priority","Flag","Subject","Owner","Categories","Start Date","Due Date", "Duration"
            detailsHtmlText += "<tr><td nowrap width='20'><b>Status</b></td><td nowrap width='20'><b>%</b></td>";
            // Stops at the first missing index; with visible indexes 0, 1 and 2 the loop writes
            // three header cells and ends when cols[3] is null.
            for (int i = 0; cols[i] != null; i++)
            {
                detailsHtmlText += "<td nowrap width='" + width[i] + "'><b>" + cols[i] + "</b></td>";
            }
            detailsHtmlText += "</tr>";

            ArrayList taskNodes = null;
            if (justSelectedNodes == true)
            {
                taskNodes = SelectionFillInGaps(false);
            }
            else
            {
                taskNodes = EntireProjectToArrayList();
            }

            foreach (TreeListNode node in taskNodes)
            {
                // Nodes without a Tag produce no row at all, so they add nothing to the table.
                if (node.Tag != null)
                {
                    ProjectTaskData taskData = (ProjectTaskData)node.Tag;

                    detailsHtmlText += "<tr>";

                    // Get status and percent complete.
                    OlTaskStatus Status = (OlTaskStatus)taskData.GetValue(TaskField.Status);
                    string statusMsg;
                    // Any status outside the five known values falls to default, which writes a
                    // non-breaking space rather than an empty cell.
                    switch (Status)
                    {
                        case OlTaskStatus.olTaskComplete:
                            statusMsg = "Complete";
                            break;

                        case OlTaskStatus.olTaskDeferred:
                            statusMsg = "Deferred";
                            break;

                        case OlTaskStatus.olTaskInProgress:
                            statusMsg = "In Process";
                            break;

                        case OlTaskStatus.olTaskNotStarted:
                            statusMsg = "Not Started";
                            break;

                        case OlTaskStatus.olTaskWaiting:
                            statusMsg = "Waiting";
                            break;

                        default:
                            statusMsg = "&nbsp;";   // So the cell will contain something
                            break;
                    }
                    // The percent value is cast to int and written with a trailing "%", so 50
                    // becomes "50%".
                    detailsHtmlText += "<td nowrap>" + statusMsg + "</td><td nowrap>" + ((int)taskData.GetValue(TaskField.PercentComplete)).ToString() + "%</td>";

                    // Add columns
                    for (int i = 0; cols[i] != null; i++)
                    {
                        // Matching is exact and case-sensitive on the caption, so renaming a
                        // column caption changes which branch fills its cell.
                        string colName = (string)cols[i];

                        if (colName.Equals("Outline"))
                        {
                            detailsHtmlText += "<td nowrap>" + HtmlText((String)taskData.GetValue(TaskField.Subject)) + "</td>";
                        }

                        else if (colName.Equals("A1"))
                        {
                            detailsHtmlText += "<td nowrap>" + HtmlText((String)taskData.GetValue(TaskField.PriorityAndRank)) + "</td>";
                        }

                        else if (colName.Equals("Flag"))
                        {
                            // Flag values 1, 2 and 3 each give a coloured empty cell; every other
                            // value gives a plain empty cell.
                            switch ((int)taskData.GetValue(TaskField.Flag))
                            {
                                case 1:
                                    detailsHtmlText += "<td nowrap bgcolor=\"#FF0000\">&nbsp;</td>";
                                    break;

                                case 2:
                                    detailsHtmlText += "<td nowrap bgcolor=\"FFFF00\">&nbsp;</td>";
                                    break;

                                case 3:
                                    detailsHtmlText += "<td nowrap bgcolor=\"00FF00\">&nbsp;</td>";
                                    break;

                                default:
                                    detailsHtmlText += "<td nowrap>&nbsp;</td>";
                                    break;
                            }
                        }

                        else if (colName.Equals("Owner"))
                        {
                            detailsHtmlText += "<td nowrap>" + HtmlText((String)taskData.GetValue(TaskField.Owner)) + "</td>";
                        }

                        else if (colName.Equals("Categories"))
                        {
                            detailsHtmlText += "<td nowrap>" + HtmlText((String)taskData.GetValue(TaskField.Categories)) + "</td>";
                        }

                        else if (colName.Equals("Start Date") &&
                            ((System.DateTime)(taskData.GetValue(TaskField.StartDate)) != OutlookHelper.NULL_DATE))
                        {
                            // Reached only when the start date is not NULL_DATE; a null start date
                            // fails this test and falls through to the final else, which writes a
                            // blank cell.
                            detailsHtmlText += "<td nowrap>" + ((System.DateTime)(taskData.GetValue(TaskField.StartDate))).ToShortDateString() + "</td>";
                        }

                        else if (colName.Equals("Due Date") &&
                            ((System.DateTime)(taskData.GetValue(TaskField.DueDate)) != OutlookHelper.NULL_DATE))
                        {
                            // Same rule as the start date: a NULL_DATE due date ends in the blank
                            // cell at the bottom of this chain.
                            detailsHtmlText += "<td nowrap>" + ((System.DateTime)(taskData.GetValue(TaskField.DueDate))).ToShortDateString() + "</td>";
                        }

                        else if (colName.Equals("Duration"))
                        {
                            // Duration is computed from both raw dates by
                            // TaskHelper.CalculateDuration rather than read from the node's
                            // Duration cell.
                            detailsHtmlText += "<td nowrap>" +
                                TaskHelper.CalculateDuration((DateTime)taskData.GetValue(TaskField.StartDate),
                                                            (DateTime)taskData.GetValue(TaskField.DueDate)) + "</td>";
                        }

                        else
                        {
                            // Every column that matched nothing still gets a cell, which keeps
                            // each row's cells lined up under the header row.
                            detailsHtmlText += "<td nowrap>&nbsp;</td>";
                        }
                    }
                    detailsHtmlText += "</tr>";
                }
            }
            detailsHtmlText += "</table>";

            return (detailsHtmlText);
        }

        /// <summary>
        /// Places one data object on the clipboard carrying two forms of the same selection: the
        /// task entries built by OutlookHelper.CreateFCTaskDataObject and an HTML table from
        /// GenerateDetailHtml(true).
        /// </summary>
        private void OnCopyBranch()
        {
            string[] entryIDs = CollectEntryIDs(true);

            // The entry IDs are paired with the current store ID from outlookHelper, so the task
            // data names items within that store.
            DataObject dataObj = OutlookHelper.CreateFCTaskDataObject(entryIDs, outlookHelper.StoreID, true);

            // Get the latest and greatest details.
            string details = GenerateDetailHtml(true);

            // Construct Html source text for details.
            Encoding e = Encoding.UTF8;
            // This is the standard HTML clipboard header, whose offsets count bytes from the start
            // of the whole payload. The fixed six-digit padding keeps the header's length the same
            // whatever numbers are filled in.
            const string HTML_FORMAT_DESCRIPTION = "Version:0.9\r\nStartHTML:{0:000000}\r\nEndHTML:{1:000000}\r\nStartFragment:{2:000000}\r\nEndFragment:{3:000000}\r\n";
            string prefix = "<html>\r\n<head>\r\n<meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + e.WebName + "\">\r\n<title>HTML clipboard</title>\r\n</head>\r\n<body>\r\n<!--StartFragment-->";
            string suffix = "<!--EndFragment-->\r\n</body>\r\n</html>\r\n";

            // We need to know how many bytes are used to describe the header, but
            // this itself could vary depending on how long the numbers turn out to be
            // and what features are in use.
            // Formatting with zeros gives a header exactly as long as the real one, since every
            // number is padded to six digits.
            string header = string.Format(HTML_FORMAT_DESCRIPTION, 0, 0, 0, 0);
            int headerBytes = e.GetByteCount(header);
            int prefixBytes = e.GetByteCount(prefix);
            // Byte counts are taken in UTF-8, not in characters, because the header offsets are
            // byte positions; non-ASCII subjects would otherwise shift every offset.
            int detailsBytes = e.GetByteCount(details);
            int suffixBytes = e.GetByteCount(suffix);

            // Finally build the actual html source text.
            // With header H, prefix P, details D and suffix S bytes: StartHTML = H, EndHTML =
            // H+P+D+S, StartFragment = H+P and EndFragment = H+P+D. For example, H=105, P=150 and
            // D=400 give a fragment at bytes 255 to 655.
            string htmlDetailsText = string.Format(HTML_FORMAT_DESCRIPTION, headerBytes,
                headerBytes + prefixBytes + detailsBytes + suffixBytes,
                headerBytes + prefixBytes,
                headerBytes + prefixBytes + detailsBytes) +
                prefix + details + suffix;

            // The HTML is handed over as a byte stream, so the byte offsets in the header match
            // the bytes the reader receives. Passing true allows conversion to other formats.
            dataObj.SetData(DataFormats.Html, true, new System.IO.MemoryStream(e.GetBytes(htmlDetailsText)));

            // Put the data onto the clipboard.
            Clipboard.SetDataObject(dataObj, false);
        }

        /// <summary>
        /// These nested Command subclasses carry no state of their own; the command's type alone
        /// tells the command handling which action is meant.
        /// </summary>
        internal class AddTasksCommand : Command
        {
            public AddTasksCommand() { }
        }

        public class NewTaskCommand : Command
        {
            public NewTaskCommand() { }
        }

        public class MoveBranchUp : Command
        {
            public MoveBranchUp() { }
        }

        public class MoveBranchDown : Command
        {
            public MoveBranchDown() { }
        }

        public class MoveBranchLeft : Command
        {
            public MoveBranchLeft() { }
        }

        public class MoveBranchRight : Command
        {
            public MoveBranchRight() { }
        }

        private class OpenTask : Command
        {
            public OpenTask() { }
        }

        private class DeleteText : Command
        {
            public DeleteText() { }
        }

        private class SelectAll : Command
        {
            public SelectAll() { }
        }

        private class PrintItem : Command
        {
            public PrintItem() { }
        }

        public class ScheduleTime : Command
        {
            public ScheduleTime() { }
        }

        private class InsertTask : Command
        {
            public InsertTask() { }
        }

        private class AssignTask : Command
        {
            public AssignTask() { }
        }

        private class RemoveFromProject : Command
        {
            public RemoveFromProject() { }
        }

        private class FieldChooser : Command
        {
            public FieldChooser() { }
        }

        /// <summary>
        /// Carries which OutlinerType the view should switch to; the value is set by the
        /// constructor and can be changed later through the property.
        /// </summary>
        private class ShowAs : Command
        {
            OutlookHelper.OutlinerType fType;

            public ShowAs(OutlookHelper.OutlinerType type)
            {
                fType = type;
            }

            public OutlookHelper.OutlinerType OutlinerType
            {
                get
                {
                    return fType;
                }
                set
                {
                    fType = value;
                }
            }
        }

        /// <summary>
        /// Carries the task status a gesture applies; the status is supplied at construction and
        /// can be read or replaced through Status.
        /// </summary>
        private class Gesture : Command
        {
            OlTaskStatus fStatus;

            public Gesture(OlTaskStatus status)
            {
                fStatus = status;
            }

            public OlTaskStatus Status
            {
                get
                {
                    return fStatus;
                }
                set
                {
                    fStatus = value;
                }
            }
        }

        /// <summary>
        /// Opens the focused task through OnOpenTask. Any exception is reported with
        /// ShowUnhandledException instead of escaping into the UI event that triggered it.
        /// </summary>
        private void ShowInspector()
        {
            try
            {
                OnOpenTask();
            }
            catch (System.Exception ex)
            {
                ShowUnhandledException(ex, "An unexpected error occurred while displaying the project item.");
            }
        }

        private void textEditOutline_DoubleClick(object sender, EventArgs e)
        {
            ShowInspector();
        }

        private void textEditOutline_Enter(object sender, EventArgs e)
        {
            // Records when the outline editor gained focus; the click handler below measures from
            // this moment.
            fFirstClick = System.DateTime.Now;
        }

        /// <summary>
        /// Treats a click that comes within the system double-click time of the editor gaining
        /// focus as a double-click. With a 500 ms setting, focus at t and a click at t+300 ms opens
        /// the task, while a click at t+600 ms does nothing. This catches the second click of a
        /// double-click that first had to activate the editor.
        /// </summary>
        private void textEditOutline_Click(object sender, EventArgs e)
        {
            int doubleClick = SystemInformation.DoubleClickTime;

            if (fFirstClick + new System.TimeSpan(0, 0, 0, 0, doubleClick) > System.DateTime.Now)
            {
                ShowInspector();
            }
        }

        private void treeList_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // Commits any pending edit before the selection changes, so typed text is not lost
                // when the right-clicked node takes focus.
                this.treeList.PostEditor();
                Point pt = new Point(e.X, e.Y);
                TreeListHitInfo info = treeList.CalcHitInfo(pt);
                if (info.Node != null)
                {
                    // If the node that's hit is already selected, don't change the selection,
                    //  otherwise, make it so.
                    bool alreadySelected = false;
                    for (int i = 0; i < this.treeList.Selection.Count; i++)
                    {
                        TreeListNode n = this.treeList.Selection[i];
                        if (n == info.Node)
                        {
                            alreadySelected = true;
                        }
                    }
                    // Right-clicking inside an existing multi-selection keeps it whole, for
                    // example so a context action applies to all of it. Right-clicking outside the
                    // selection replaces it with the clicked node alone.
                    if (alreadySelected == false)
                    {
                        this.treeList.Selection.Clear();
                    }

                    this.treeList.SetFocusedNode(info.Node);
                    this.treeList.Selection.Add(info.Node);
                    this.treeList.ShowEditor();
                }
            }

            else if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                Point pt = new Point(e.X, e.Y);
                TreeListHitInfo info = treeList.CalcHitInfo(pt);
                IxdedorProjectTrace(info.HitInfoType.ToString());
                // A left click on empty space below the rows hits no node. It commits the current
                // edit, focuses the last visible node and creates a new task after it.
                if ((info.Node == null) && (info.HitInfoType == DevExpress.XtraTreeList.HitInfoType.Empty))
                {
                    this.treeList.PostEditor();
                    // This case was totally ignored by the Treelist (above), so we need
                    //  to do something...like create a new task and drop them into it
                    this.SetFocusAndSelection(this.treeList.GetNodeByVisibleIndex(this.treeList.VisibleNodesCount - 1));
                    OnNewTask();
                }
            }
        }

        /// <summary>
        /// Returns false for a null node or an empty tree. When the node is focused with its
        /// Outline cell being edited, the editor's uncommitted text decides the answer; otherwise
        /// the stored subject does, so null and "" both count as empty.
        /// </summary>
        private bool IsEmptySubject(TreeListNode node)
        {
            if ((node == null) || (this.treeList.Nodes == null) || (this.treeList.Nodes.Count == 0))
            {
                return (false);
            }

            if ((node == this.treeList.FocusedNode) && (this.treeList.FocusedColumn == this.Outline))
            {
                // The Outline column's editor is cast to TextEdit here. If no editor is active,
                // the check falls through to the stored subject below.
                TextEdit editor = (TextEdit)this.treeList.ActiveEditor;
                if (editor != null)
                {
                    if ((editor.Text == null) || editor.Text.Length == 0)
                    {
                        return (true);
                    }
                    else
                    {
                        return (false);
                    }
                }
            }

            string subject = (string)((ProjectTaskData)node.Tag).GetValue(TaskField.Subject);
            if ((subject == null) || subject.Length == 0)
            {
                return (true);
            }
            else
            {
                return (false);
            }
        }

        private void RemoveEmptySubject(TreeListNode node)
        {
            if (IsEmptySubject(node))
            {
                this.DeleteNode(node);
            }
        }

        /// <summary>
        /// Leaving a node deletes it if its subject is empty. This cleans up blank tasks created by
        /// clicking empty space or by AddFirstTask once the user moves on without typing.
        /// </summary>
        private void treeList_FocusedNodeChanged(object sender, DevExpress.XtraTreeList.FocusedNodeChangedEventArgs e)
        {
            RemoveEmptySubject(e.OldNode);
        }

        /// <summary>
        /// Creates the first task of an empty project. It switches to the project window state,
        /// adds a top-level node at the path from Tumbler.TumblerSplit, focuses it and opens its
        /// editor so typing starts at once. The wait cursor covers the work and is set back to
        /// Default at the end.
        /// </summary>
        private void AddFirstTask()
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            string path = Tumbler.TumblerSplit("", "");
            this.SetWindowState(WindowState.Project);
            TreeListNode newnode = this.NewNode(null, path);
            this.SetFocusAndSelection(newnode);

            this.treeList.ShowEditor();

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        private void labelStartClickHere_Click(object sender, EventArgs e)
        {
            AddFirstTask();
        }

        private void treeList_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                Point pt = new Point(e.X, e.Y);
                TreeListHitInfo info = treeList.CalcHitInfo(pt);

                // A plain left click reduces the selection to the clicked node. With exactly
                // Control or exactly Shift held, the tree list's own multi-select result is left
                // alone.
                if ((info.Node != null) && (Control.ModifierKeys != Keys.Control) && (Control.ModifierKeys != Keys.Shift))
                {
                    this.SetFocusAndSelection(info.Node);
                }
            }
        }

        /// <summary>
        /// Accepts A, B or C in either case, followed by an optional rank kept only when it is from
        /// 1 to 99. For example, "b12" gives "B12", "A150" gives "A", "Cx" gives "C" (the failed
        /// parse leaves rank 0), "A" gives "A" and "D5" gives "". Null or empty input gives "".
        /// </summary>
        private string ValidatePriorityAndRank(string priorityAndRank)
        {
            string result = "";

            if ((priorityAndRank == null) || (priorityAndRank.Length == 0))
            {
                return ("");
            }

            string priority = priorityAndRank.Substring(0, 1).ToUpper();
            if (priority.Equals("A") || priority.Equals("B") || priority.Equals("C"))
            {
                result = priority;

                int rank = 0;
                try
                {
                    rank = Int32.Parse(priorityAndRank.Substring(1));
                }
                catch
                {
                    // Do nothing
                }
                if ((rank > 0) && (rank < 100))
                {
                    result += rank.ToString();
                }
            }
            else
            {
                result = "";
            }

            return (result);
        }

        /// <summary>
        /// Titles the field chooser and keeps it above other windows. It then shows or hides the
        /// all-in-use overlay to match the current columns.
        /// </summary>
        private void treeList_ShowCustomizationForm(object sender, System.EventArgs e)
        {
            this.treeList.CustomizationForm.Text = "Field Chooser";
            this.treeList.CustomizationForm.TopMost = true;
            CustomizeCustomizationForm();
        }

        private void CustomizeCustomizationForm()
        {
            // The flag stays true only if no column has VisibleIndex -1, meaning no hidden column
            // is left for the chooser to offer.
            bool tooManyVisibleColumns = true;
            foreach (TreeListColumn col in treeList.Columns)
            {
                if (col.VisibleIndex == -1)
                {
                    tooManyVisibleColumns = false;
                }
            }
            if (tooManyVisibleColumns)
            {
                // A new label sized to the chooser's display area is created only when one is not
                // already on the form. BringToFront then puts it over the empty list either way.
                if (!(treeList.CustomizationForm.Controls.Contains(labelAllColumnsInUse)))
                {
                    labelAllColumnsInUse = new Label();
                    labelAllColumnsInUse.Text = "All columns in use";
                    labelAllColumnsInUse.Font = new Font("Microsoft Sans Serif", 10);
                    labelAllColumnsInUse.BackColor = SystemColors.Window;
                    labelAllColumnsInUse.Width = this.treeList.CustomizationForm.DisplayRectangle.Width;
                    labelAllColumnsInUse.Height = this.treeList.CustomizationForm.DisplayRectangle.Height;
                    this.treeList.CustomizationForm.Controls.Add(labelAllColumnsInUse);
                }
                labelAllColumnsInUse.BringToFront();
            }
            else
            {
                // Once a column is hidden again, the overlay is removed so the chooser's list can
                // be used.
                if (treeList.CustomizationForm.Controls.Contains(labelAllColumnsInUse))
                {
                    treeList.CustomizationForm.Controls.Remove(labelAllColumnsInUse);
                }
            }

        }

        /// <summary>
        /// Fires after any column change, including a user drag of a column edge. Priority, both
        /// dates and Flag are forced back to their constant widths.
        /// </summary>
        private void treeList_ColumnChanged(object sender, DevExpress.XtraTreeList.ColumnChangedEventArgs e)
        {
            // Keep the fixed-width columns at their fixed widths.
            if (this.PriorityAndRank.Width != PRIORITY_AND_RANK_COLUMN_WIDTH)
            {
                this.PriorityAndRank.Width = PRIORITY_AND_RANK_COLUMN_WIDTH;
            }
            if (this.StartDate.Width != DATE_COLUMN_WIDTH)
            {
                this.StartDate.Width = DATE_COLUMN_WIDTH;
            }
            if (this.DueDate.Width != DATE_COLUMN_WIDTH)
            {
                this.DueDate.Width = DATE_COLUMN_WIDTH;
            }
            if (this.Flag.Width != FLAG_COLUMN_WIDTH)
            {
                this.Flag.Width = FLAG_COLUMN_WIDTH;
            }

            // Hiding or showing a column changes whether any column is still free, so an open
            // chooser's overlay is refreshed here.
            if (this.treeList.CustomizationForm != null)
            {
                CustomizeCustomizationForm();
            }
        }

        // Just about the only thing this is used for is to have something to hang
        //  onto in the node that knows what the data display type is since the node
        //  is empty of useful data at the top of the list.
        public partial class ProjectTaskData
        {
            private string fSubject;
            private string fPriorityAndRank;
            private TaskHelper.FlagType fFlag;
            private System.DateTime fStartDate;
            private System.DateTime fDueDate;
            private string fEntryID;
            private string fMyID;
            private string fSortKey;
            private string fFullPath;
            private OutlookHelper.OutlinerType fType;
            private OlTaskStatus fStatus;
            private OlTaskOwnership fOwnership;
            private int fPercentComplete;
            private bool fExpanded;
            private string fOwner;
            private string fCategories;

            public ProjectTaskData(
                string subject,
                string priorityAndRank,
                TaskHelper.FlagType flag,
                DateTime startDate,
                DateTime dueDate,
                int percentComplete,
                string entryID,
                string myID,
                string fullPath,
                OutlookHelper.OutlinerType displayType,
                OlTaskStatus status,
                string sortKey,
                OlTaskOwnership ownership,
                bool expanded,
                string owner,
                string categories)
            {
                // Passes every value on to SetRowData with null as its first argument; the fields
                // above are not set directly in this constructor.
                SetRowData(null,
                    subject,
                    priorityAndRank,
                    flag,
                    startDate,
                    dueDate,
                    percentComplete,
                    entryID,
                    myID,
                    fullPath,
                    displayType,
                    status,
                    sortKey,
                    ownership,
                    expanded,
                    owner,
                    categories);
            }

            /// <summary>
            /// Reads the task's stored user properties, using "" or 0 when one is absent. A task
            /// with none of them set gets an empty path, an empty sort key and flag and type values
            /// of 0.
            /// </summary>
            public ProjectTaskData(TaskItem task)
            {
                // Get this task's full path and MyID fields (to see if this
                // task finally exists).
                string fullPath = OutlookHelper.GetTextUserProperty(task,
                    MapiFields.Field_QuadeLin_FULLPATH,
                    "");
                string sortKey = OutlookHelper.GetTextUserProperty(task,
                    MapiFields.Field_QuadeLin_SEQUENCE,
                    "");
                string projectID = OutlookHelper.GetTextUserProperty(task,
                    MapiFields.Field_QuadeLin_PROJECTID,
                    "");
                string priorityAndRank = OutlookHelper.GetTextUserProperty(task,
                    MapiFields.Field_QuadeLin_A1,
                    "");
                TaskHelper.FlagType flag =
                    (TaskHelper.FlagType)OutlookHelper.GetIntUserProperty(task,
                    MapiFields.Field_QuadeLin_FLAG, 0);
                OutlookHelper.OutlinerType displayType =
                    (OutlookHelper.OutlinerType)OutlookHelper.GetIntUserProperty(task,
                    MapiFields.Field_QuadeLin_TYPE, 0);

                // Pull off my ID (since the full path contains me)
                char[] fullPathSplitters = { '.' };
                string[] fullPathComponents = fullPath.Split(fullPathSplitters);
                string myID;
                if (fullPathComponents.Length == 0)
                {
                    myID = "";
                }
                else
                {
                    // The node's own ID is the last dot-separated part of its full path, so
                    // "3.1.4" gives "4" and an empty path gives "".
                    myID = fullPathComponents[fullPathComponents.Length - 1];
                }

                // Figure out my expanded state
                bool expandedState;
                // The shared s_expandedStateTracker is used only when it belongs to this task's
                // project. Otherwise a tracker is built for this one lookup, and the shared one is
                // left unchanged.
                if (projectID.Equals(s_expandedStateTracker.ProjectID))
                {
                    // Same project as currently cached, use it
                    expandedState = s_expandedStateTracker[myID];
                }
                else
                {
                    // Different project, create a new tracker
                    ExpandedStateTracker newTracker = new ExpandedStateTracker(projectID);
                    expandedState = newTracker[myID];
                }

                SetRowData(null,
                    task.Subject,
                    priorityAndRank,
                    flag,
                    task.StartDate,
                    task.DueDate,
                    task.PercentComplete,
                    task.EntryID,
                    myID,
                    fullPath,
                    displayType,
                    task.Status,
                    sortKey,
                    task.Ownership,
                    expandedState,
                    OutlookHelper.GetOwner(task),
                    task.Categories);
            }
        }

        /// <summary>
        /// Chooses a per-cell editor for each cell. Values that belong to leaf tasks get read-only
        /// or unselectable editors on parent nodes, and cells with nothing to edit get one too.
        /// </summary>
        private void treeList_CustomNodeCellEdit(object sender, DevExpress.XtraTreeList.GetCustomNodeCellEditEventArgs e)
        {
            // Put a special repository item if we are looking at this owned task
            // on the connected client.

            ProjectTaskData taskData;
            if (e.Column == this.Owner)
            {
                taskData = (ProjectTaskData)e.Node.Tag;
                if (taskData != null)
                {
                    // Tasks whose ownership is olDelegatedTask get the already-assigned button
                    // editor, whose button makes an unassigned copy instead of reassigning.
                    if ((OlTaskOwnership)taskData.GetValue(TaskField.Ownership) == OlTaskOwnership.olDelegatedTask)
                    {
                        e.RepositoryItem = this.buttonEditAlreadyAssigned;
                    }

                    // Checked after the ownership test so it takes priority: a row with an empty
                    // subject gets an unselectable Owner cell even if delegated.
                    if (IsEmptySubject(e.Node))
                    {
                        e.RepositoryItem = this.textEditUnselectable;
                    }
                }
            }

            if (e.Column == this.PriorityAndRank)
            {
                taskData = (ProjectTaskData)e.Node.Tag;
                if (taskData != null)
                {
                    // Non-leaf nodes can have their priorities marked
                    // by the rollup (below), so don't allow editing...
                    if ((e.Node.Nodes != null) && (e.Node.Nodes.Count > 0))
                    {
                        e.RepositoryItem = this.textEditUnselectable;
                    }
                }
            }

            // Give the Duration column a readonly text edit control if the duration is zero
            // or there are subtasks.
            if (e.Column == this.Duration)
            {
                taskData = (ProjectTaskData)e.Node.Tag;
                if (taskData != null)
                {
                    bool hasDuration = false;
                    try
                    {
                        // A null or non-decimal Duration value makes the cast throw, and the catch
                        // treats that the same as zero duration, leaving the cell read-only.
                        decimal duration = (decimal)e.Node["Duration"];
                        if (duration > 0) hasDuration = true;
                    }
                    catch
                    {
                        // do nothing
                    }
                    if ((hasDuration == false) ||
                        ((e.Node.Nodes != null) && (e.Node.Nodes.Count > 0)))
                    {
                        e.RepositoryItem = this.textEditReadOnly;
                    }
                }
            }
            if (e.Column == this.StartDate || e.Column == this.DueDate)
            {
                // Parent nodes get read-only date editors for both start and due dates. Leaf nodes
                // keep the default editor.
                if (e.Node.Nodes != null && e.Node.Nodes.Count > 0)
                {
                    e.RepositoryItem = this.dateEditReadOnly;
                }
            }
        }
        private void treeList_LayoutUpdated(object sender, System.EventArgs e)
        {
            // Restarting the timer on every layout change debounces the save, so a burst of
            // changes writes the registry once after the timer's interval passes with no further
            // change. Nothing is scheduled while saving is disabled.
            if (this.saveProjectLayoutEnabled)
            {
                this.delayProjectLayoutSaveTimer.Stop();
                this.delayProjectLayoutSaveTimer.Start();
            }
        }

        private void allowProjectLayoutSaveTimer_Tick(object sender, System.EventArgs e)
        {
            // One-shot: the timer stops itself and re-enables layout saving, which
            // DelaySavingProjectLayoutShort or Long turned off.
            this.allowProjectLayoutSaveTimer.Stop();
            this.saveProjectLayoutEnabled = true;
        }

        private void ownerAlertTimer_Tick(object sender, System.EventArgs e)
        {
            // Stopped first so the message appears once per start. The message names the task
            // whose subject is held in fOwnerAlertSubject.
            ownerAlertTimer.Stop();

            // They don't own it...Tell them so...
            MessageBox.Show(this, String.Format("You do not own the '{0}' task. Your changes may be overwritten by the task owner.", fOwnerAlertSubject),
                "", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Turns off layout saving for 2000 ms, so layout changes made during that time do not
        /// start a save. The Long variant below does the same for 6000 ms.
        /// </summary>
        private void DelaySavingProjectLayoutShort()
        {
            allowProjectLayoutSaveTimer.Interval = 2000;
            this.saveProjectLayoutEnabled = false;
            allowProjectLayoutSaveTimer.Start();
        }

        private void DelaySavingProjectLayoutLong()
        {
            allowProjectLayoutSaveTimer.Interval = 6000;
            this.saveProjectLayoutEnabled = false;
            allowProjectLayoutSaveTimer.Start();
        }

        private void treeList_CustomDrawNodeCell(object sender, DevExpress.XtraTreeList.CustomDrawNodeCellEventArgs e)
        {
            // Don't draw priorities on non-leaf nodes
            if ((e.Column == this.PriorityAndRank) &&
                ((ProjectTaskData)e.Node.Tag != null) &&
                (e.Node.Nodes.Count != 0))
            {
                e.CellText = "";
            }

            // Integral days cut off the "s"
            if (e.Column == this.Duration && ((ProjectTaskData)e.Node.Tag != null))
            {
                // The cell value is cast to decimal. Zero draws as blank, 1 as "1 day" and
                // anything else with "days", so 2.5 shows "2.5 days".
                decimal duration = (decimal)e.CellValue;
                if (duration == 0)
                {
                    e.CellText = "";
                }
                else if (duration == 1)
                {
                    e.CellText = duration.ToString() + " day";
                }
                else
                {
                    e.CellText = duration.ToString() + " days";
                }
            }

        }

        private void delayProjectLayoutSaveTimer_Tick(object sender, System.EventArgs e)
        {
            // One-shot save. The home-page flag picks the cHomePageLayoutRegistryString key,
            // otherwise cLayoutRegistryString is used, so the two layouts are stored apart.
            this.delayProjectLayoutSaveTimer.Stop();
            if (this.treeList != null)
            {
                if (fIsNordeRixHome)
                {
                    treeList.SaveLayoutToRegistry(RegistryHelper.GetDevExpressLayoutKey(cHomePageLayoutRegistryString));
                }
                else
                {
                    treeList.SaveLayoutToRegistry(RegistryHelper.GetDevExpressLayoutKey(cLayoutRegistryString));
                }
            }
        }

        private void treeList_SelectionChanged(object sender, System.EventArgs e)
        {
            TaskSelectionChangedDelegate p = TaskSelectionChanged;
            if (p != null)
            {
                p();
            }
        }

        /// <summary>
        /// Runs only when the focused node's StartDate holds a DateTime. A due date before the
        /// start date is rejected unless either date is NULL_DATE or the due date is MinValue. For
        /// example, start on the 10th and due on the 5th shows the warning and sets Cancel, keeping
        /// focus in the editor.
        /// </summary>
        private void dateEditDueDate_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {

            TreeListNode node = treeList.FocusedNode;
            if (node["StartDate"] is System.DateTime)
            {

                System.DateTime startDate = (System.DateTime)node["StartDate"];
                System.DateTime dueDate = ((DateEdit)sender).DateTime;

                if (dueDate != System.DateTime.MinValue && dueDate != OutlookHelper.NULL_DATE
                    && startDate != OutlookHelper.NULL_DATE
                    && dueDate < startDate)
                {
                    // Showing the box moves focus, which can raise Validating again while it is
                    // open. The flag stops a second warning from appearing, though e.Cancel is
                    // still set on that second pass.
                    if (!(this.currentlyWarningAboutDate))
                    {
                        this.currentlyWarningAboutDate = true;
                        MessageBox.Show(this, "The due date of a task cannot occur before its start date", "Outlook", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        this.currentlyWarningAboutDate = false;
                    }

                    e.Cancel = true;
                }

            }
        }

        private void buttonEditOwner_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            // Assignment goes through OnAction wrapped in PostEditorAction instead of calling
            // OnAssignTask directly.
            this.OnAction(new PostEditorAction(this.OnAssignTask), false);
        }

        private void buttonEditAlreadyAssigned_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            this.OnCreateUnassignedCopy();
        }

        /// <summary>
        /// Every text change in the outline editor is written to the focused node's subject through
        /// UpdateItem, not only when editing ends.
        /// </summary>
        private void textEditOutline_EditValueChanged(object sender, System.EventArgs e)
        {
            if (treeList != null)
            {
                TreeListNode node = treeList.FocusedNode;
                if ((node != null) && (treeList.ActiveEditor != null))
                {
                    this.UpdateItem(TaskField.Subject, node, ((TextEdit)treeList.ActiveEditor).Text);
                }
            }
        }
    }
}
