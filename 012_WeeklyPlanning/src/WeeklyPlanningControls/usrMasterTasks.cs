/*
 * Hosts the master task panel: a DevExpress grid bound to a DataTable that _RefreshData rebuilds
 * from the default Outlook Tasks folder, filtered by the category combo. Grid edits, status-band
 * clicks, context-menu commands and keys are written back to the stored task, mostly by opening
 * its MAPI message by entry ID and updating a fixed set of properties, and then the table is
 * rebuilt. m_HitInfo is captured on every mouse-down and names the row that the menu, open,
 * forward and complete commands act on, so those paths need a prior mouse-down. Static flags such
 * as m_bIsNewRow, m_IsNewTaskItem and m_IsEmptySubject pass state from one grid event to the next,
 * and because they are static every instance of the control shares them. Drag and drop with the
 * daily list runs through the public events, the MasterTskDragItem and DragFrom properties and the
 * shared Constants.DAILYTASKENTRY_ID value.
 */
namespace WeeklyPlanning.WeeklyPlanningControls
{
    #region

    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;

    using Garviria.Data;
    using Garviria.Mapi;

    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Views.Base;
    using DevExpress.XtraGrid.Views.Grid;
    using DevExpress.XtraGrid.Views.Grid.ViewInfo;

    using Microsoft.Office.Interop.Outlook;

    using NordeRixSuiteAddIn;
    using NordeRixSuiteAddIn.HelperClasses;

    using OutlookClassLibraries;

    using OL = Microsoft.Office.Interop.Outlook;
    using Message = Garviria.Mapi.Message;
    using Row = Garviria.Data.Row;

    // END OF Include files
    #endregion

    /// <summary>Summary description for usrMasterTasks</summary>
    public class usrMasterTasks : UserControl
    {
        #region Private variables

        #region constants
        /// <summary>
        /// Win32 keyboard message codes. ProcessCmdKey acts only on WM_KEYDOWN messages and passes
        /// every other message to the base class untouched.
        /// </summary>
        public const uint WM_KEYDOWN = 0x100;
        public const uint WM_KEYUP = 0x0101;
        #endregion

        #endregion

        #region interface declaration

        /// <summary>
        /// Raised on a left mouse-down over a data row with that row's subject.
        /// Constants.DAILYTASKENTRY_ID is set to the row's entry ID just before, so a listener can
        /// prepare for a drag that MouseMove may start next.
        /// </summary>
        public delegate void MasterDragItem(string eDragItem);

        /// <summary>
        /// Shared signature for MasterEnableToolbarEvent and MasterEnableToolbarEventPaste. Load
        /// raises the first one with false so the host starts with its toolbar disabled.
        /// </summary>
        public delegate void MasterEnableToolbar(bool eDragItem);

        /// <summary>
        /// Raised at the end of every drop on this grid that carried a non-empty MasterTskDragItem,
        /// after the new master task has been created and the grid reloaded.
        /// </summary>
        public delegate void MasterTaskDropFired();

        /// <summary>
        /// Raised after a task is forwarded to a date, after a saved assignment, and from
        /// _OpenTaskWindow under a date check, so that the daily task list can reload.
        /// </summary>
        public delegate void RefreshDailyTask();

        #endregion

        #region VARIABLES
        /// <summary>
        /// Set by InitNewRow when the user starts a new row by typing in it. RowUpdated consumes
        /// and clears it, and only then creates the stored task for the committed row.
        /// </summary>
        static bool m_bIsNewRow;
        /// <summary>
        /// Subject captured by ShowingEditor before a Subject edit. It is put back when the user
        /// chooses OK on the empty-subject prompt instead of deleting the task.
        /// </summary>
        static string m_sSubject = "";
        /// <summary>
        /// True while the new-item row shows the not-completed image. MouseUp toggles it in the
        /// status band, and FocusedRowChanged sets it back to true whenever focus lands on the
        /// new-item row. CustomDrawCell reads it to draw that row and to write the matching
        /// IsCompleted and Status values into it.
        /// </summary>
        static bool bChecking = true;
        /// <summary>
        /// True while NewTaskWindow is feeding a task saved in the Outlook window into the grid.
        /// InitNewRow then copies oTaskItem into the new row instead of marking a typed row, and
        /// clears the flag.
        /// </summary>
        static bool m_IsNewTaskItem;

        static bool m_IsNewDragDrop;
        /// <summary>
        /// Set by ProcessCmdKey when Return, Up or Down is pressed over an empty editor. The
        /// HiddenEditor call that follows sees it, skips its own empty-subject prompt once and
        /// clears it.
        /// </summary>
        static bool m_IsEmptySubject;
        /// <summary>
        /// Hit information from the last mouse-down on the grid. Context-menu commands,
        /// double-click, ShowingEditor, _OpenTaskWindow and the drag
        /// start all read its RowHandle, so they act on the row last pressed.
        /// </summary>
        private GridHitInfo m_HitInfo;
        /// <summary>
        /// Task created by NewTaskWindow and read by InitNewRow while m_IsNewTaskItem is set. Local
        /// variables with the same name in other methods hide this field.
        /// </summary>
        private TaskItem oTaskItem;
        #endregion

        #region events
        public event MasterDragItem MasterDragItemEvent;

        public event MasterEnableToolbar MasterEnableToolbarEvent;

        public event MasterEnableToolbar MasterEnableToolbarEventPaste;

        public event MasterTaskDropFired MasterTaskDropFiredEvent;

        public event RefreshDailyTask RefreshDailyTaskEvent;
        #endregion

        #region OMEGA STATICS
        /// <summary>
        /// holds the TaskNameOfDrag 
        /// </summary>
        public string MasterTskDragItem {
            // Subject of the task being dragged, set from outside the control. DragDrop ignores
            // drops while it is blank and clears it after a handled drop.
            get { return strDragItem; }
            set { strDragItem = value; }
        }
        /// <summary>
        /// holds where the drag is from
        /// </summary>
        public string DragFrom {
            // Write-only marker of the drag source. DragDrop compares it with "daily" to choose
            // between moving a task out of the daily list and creating a new task from the dragged
            // text.
            set { sDragFrom = value; }
        }
        #endregion
        /// <summary>
        /// Entry ID of the master task created by the most recent drop.
        /// </summary>
        string sDragEntryID = "";
        string strDragItem = "";
        string sDragFrom = "";


        /// <summary>
        /// Helper bound to the default Outlook Tasks folder. Every read, create, print and delete
        /// in this control goes through it, except the lookup in UpdateWeeklyPlannerTask, which
        /// builds its own helper.
        /// </summary>
        NordeRixSuiteAddIn.HelperClasses.OutlookFolderHelper m_folderHelper;

        /// <summary>MasterTasks.cs constructor - initializes UI Elements </summary>
        public usrMasterTasks() {
            // If binding the Tasks folder fails, the error is reported and swallowed,
            // m_folderHelper stays null, and the designer controls are still built below.
            try {
              m_folderHelper = new OutlookFolderHelper(OL.OlDefaultFolders.olFolderTasks);
            } catch (System.Exception ex) {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "An error occured while initializing MasterTasks folder helper in usrMasterTasks().");
            }
            // Required for Windows UI Elements support
            InitializeComponent();
        }

        #region CANXXX HELPER METHODS
        /// <summary>
        /// True only when a data row or the new-item row is focused and its active editor is a
        /// TextEdit with a non-empty selection. CanCut returns the same answer.
        /// </summary>
        public bool CanCopy() {
            var bEnable = false;
            if (this.gridViewMasterTask.FocusedRowHandle >= 0 ||
                this.gridViewMasterTask.FocusedRowHandle.Equals(GridControl.NewItemRowHandle)) {
                if (this.gridViewMasterTask.ActiveEditor is TextEdit) {
                    var te = this.gridViewMasterTask.ActiveEditor as TextEdit;

                    if (te != null && te.SelectionLength > 0) {
                        bEnable = true;
                    }
                }
            }
            return bEnable;
        }

        public bool CanCut() {
            return this.CanCopy();
        }

        /// <summary>
        /// Only data rows have handles of zero or more. The new-item row and an unfocused grid
        /// (handle -1, as set in Load) therefore report false.
        /// </summary>
        public bool CanDelete() {
            if (this.gridViewMasterTask.FocusedRowHandle >= 0) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Needs text on the clipboard and a TextEdit editor open on a data row or the new-item
        /// row. Unlike CanCopy, no selection is required, because a paste goes in at the caret.
        /// </summary>
        public bool CanPaste() {
            var bEnable = false;
            if (Clipboard.ContainsText()) {
                if (this.gridViewMasterTask.FocusedRowHandle >= 0 ||
                    this.gridViewMasterTask.FocusedRowHandle.Equals(GridControl.NewItemRowHandle)) {
                    if (this.gridViewMasterTask.ActiveEditor is TextEdit) {
                        var te = this.gridViewMasterTask.ActiveEditor as TextEdit;

                        if (te != null) {
                            bEnable = true;
                        }
                    }
                }
            }
            return bEnable;
        }
        #endregion

        #region CONTROL EVENTS
        /// <summary>
        /// Index 0 of the combo is always the "&lt;All Categories&gt;" entry. _RefreshData tests
        /// for index 0 and the create paths test for that exact text, so the two must stay in step.
        /// </summary>
        private void usrMasterTasks_Load(object sender, EventArgs e)
        {
            // Fill the categories combo box
            var sortedCategoriesList = Common.GetSortedCategories();
            cmbMasterTasks.Items.Add("<All Categories>");
            cmbMasterTasks.Items.AddRange(sortedCategoriesList.ToArray());
            // Moving the selection from -1 to 0 fires SelectedIndexChanged, which performs the
            // first _RefreshData. Nothing else in Load fills the grid.
            cmbMasterTasks.SelectedIndex = 0;

            this.m_HitInfo = new GridHitInfo();
            this.gridViewMasterTask.Focus();
            // Handle -1 leaves no row focused, so CanDelete and the clipboard checks report false
            // until the user picks a row.
            this.gridViewMasterTask.FocusedRowHandle = -1;
            // Raised without a null check, so the host must subscribe before the control loads.
            this.MasterEnableToolbarEvent(false);
        }

        /// <summary>populates DataTable with columns appropriate to Master Tasks view </summary>
        void _CreateMasterTasksTable(System.Data.DataTable dt) {
            // Column names must match the FieldName values of the grid columns for binding to
            // work. Every column is a string: IsCompleted holds text such as "True" that
            // bool.Parse reads back, and DueDate holds text that Convert.ToDateTime parses again
            // in RowStyle.
            dt.Columns.Add("Rank", typeof(string));
            dt.Columns.Add("Subject", typeof(string));
            dt.Columns.Add("Status", typeof(string));
            dt.Columns.Add("EntryID", typeof(string));
            dt.Columns.Add("DueDate", typeof(string));
            dt.Columns.Add("IsCompleted", typeof(string));
            dt.Columns.Add("Categories", typeof(string));
        }

        /// <summary>
        /// Paints the row color depending on the messages
        /// </summary>
        private void gridViewA_RowStyle(object sender, RowStyleEventArgs e) {
            // Any exception is swallowed and the row keeps its default appearance, for example
            // Substring on an empty rank or a due date that does not parse.
            try {
                // The first letter of the rank picks the base colour: A gives the high colour, C
                // the low one, and anything else stays normal. For example, rank "A2" uses
                // HIGH_PRIORITY_COLOR and "B5" keeps NORMAL_PRIORITY_COLOR.
                var rank_TextColor = Constants.NORMAL_PRIORITY_COLOR;
                if (e.RowHandle == -1) {
                    return;
                }

                // Only data rows inside the current row count are styled. The new-item row keeps
                // the grid's own look.
                if (e.RowHandle != GridControl.NewItemRowHandle && 
                    e.RowHandle >= 0 && this.gridViewMasterTask.RowCount > e.RowHandle) {
                    
                    if (this.gridViewMasterTask.GetRowCellDisplayText(e.RowHandle, this.Rank).Substring(
                        0, 1).Equals("A")) {
                        rank_TextColor = Constants.HIGH_PRIORITY_COLOR;
                    }
                    else if (this.gridViewMasterTask.GetRowCellDisplayText(e.RowHandle, this.Rank).Substring(
                        0, 1).Equals("C")) {
                        rank_TextColor = Constants.LOW_PRIORITY_COLOR;
                    }

                    // Completed takes precedence over every date rule: the row is struck out in
                    // the completed colour whatever its rank.
                    if (this.gridViewMasterTask.GetRowCellValue(e.RowHandle, this.Status).Equals("Completed")) {
                        e.Appearance.ForeColor = Constants.COMPLETE_TASKS_COLOR;
                        e.Appearance.Font = new Font(e.Appearance.Font, FontStyle.Strikeout);
                    }
                    else {
                        // DueDate is stored as text and parsed back here. NULL_DATE marks an
                        // undated task, which keeps its rank colour.
                        DateTime taskdate = System.Convert.ToDateTime(this.gridViewMasterTask.GetRowCellDisplayText(e.RowHandle, this.DueDate));

                        if (taskdate.Equals(Constants.NULL_DATE))
                        {
                            e.Appearance.ForeColor = rank_TextColor;
                        }
                        else if (System.Convert.ToDateTime(this.gridViewMasterTask.GetRowCellDisplayText(e.RowHandle, this.DueDate)).Date >= System.Convert.ToDateTime(System.DateTime.Now.ToShortDateString()).Date)
                        {
                            e.Appearance.ForeColor = rank_TextColor;
                        }
                        else {
                            // Only a due date strictly before today turns the row to the overdue
                            // colour. Both sides are compared by date alone, so a task due today
                            // still uses its rank colour.
                            e.Appearance.ForeColor = Constants.DUE_TASKS_COLOR;
                        }
                    }
                }
            } catch {
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the whole DataTable from the store and rebinds it, so any grid state that was
        /// not saved is replaced by what the query returns. The category combo chooses the filter.
        /// </summary>
        public void _RefreshData() {
            var table = new System.Data.DataTable();

            // populate the TaskTable with its appropriate columns
            this._CreateMasterTasksTable(table);

            SqlQueryWithParameters fcPrefs;
            string sFilter;

            // If its zero, then it is '<All Categories>' otherwise get the whole text in the combo.
            if (this.cmbMasterTasks.SelectedIndex.Equals(0))
            {
                // Index 0 is "<All Categories>" and is passed on as an empty category. Any other
                // choice passes the combo's text as the category filter.
                QueryHelper.GetTaskListQueries(false, DateTime.Now.Date, false, "", out fcPrefs, out sFilter);
            }
            else
            {
                QueryHelper.GetTaskListQueries(false, DateTime.Now.Date, false, this.cmbMasterTasks.Text, out fcPrefs, out sFilter);
            }
            
            // Any failure in the query or in mapping the rows is swallowed, and the previously
            // bound table stays in place.
            try {
                var taskitems = m_folderHelper.GetItems(fcPrefs, sFilter);
                string sRank;
                string sCategories;

                // BeginLoadData suspends notifications and constraints while the rows are added.
                // EndLoadData after the loop turns them back on before the table is bound.
                table.BeginLoadData();
                
                foreach (Row richtaskitem in taskitems) {
                    // Retrieve the rank, earlier A1 A2 A3 ..
                    sRank = richtaskitem.GetField(MapiFields.Field_QuadeLin_A1, "").ToString().Trim();
                    
                    // A blank rank falls back on PR_IMPORTANCE: 0 gives C, 2 gives A, and 1 or any
                    // other value gives B. These match the MAPI low, normal and high importance
                    // values.
                    if (sRank.Equals(string.Empty)) {
                        // Because some tasks which were single dimensional earlier do not have the Ai field, we force the rank
                        // to be set according the flag "Priority Importance"
                        if (richtaskitem.GetField(MapiFields.Field_PR_IMPORTANCE, "1").ToString().Equals("0")) {
                            sRank = "C";
                        } else if (richtaskitem.GetField(MapiFields.Field_PR_IMPORTANCE, "1").ToString().Equals("2")) {
                            sRank = "A";
                        } else {
                            sRank = "B";
                        }
                    }
                    sCategories = OutlookHelper.TurnObjectIntoCategoriesString(richtaskitem.GetField(MapiFields.Field_Categories, null));
                    // Values are added in the table's column order: Rank, Subject, Status,
                    // EntryID, DueDate, IsCompleted, Categories. A missing due date is passed to
                    // Common.ManageDate as DateTime.Now, and the completed flag becomes the text
                    // True or False.
                    table.Rows.Add(sRank, 
                                   richtaskitem.GetField(MapiFields.Field_PR_SUBJECT, ""), 
                                   Common.GetQuadeLinStatus(richtaskitem.GetField(MapiFields.Field_Task_Status, "0").ToString()), 
                                   OutlookHelper.GetGlobalStringEntryID(richtaskitem), 
                                   Common.ManageDate(richtaskitem.GetField(MapiFields.Field_Task_DateDue, DateTime.Now).ToString()),
                                   richtaskitem.GetField(MapiFields.Field_Task_Completed, false).ToString(),
                                   sCategories
                        );
                }

                table.EndLoadData();
                // Assigning a new table rebinds the grid. The default sort on Categories, Rank and
                // Status is then applied, with Rank going through CustomColumnSort.
                this.gridMasterTasks.DataSource = table;
            } catch {
            }
        }

        /// <summary>
        /// Each category change reloads the grid with the new filter.
        /// </summary>
        private void cmbMasterTasks_SelectedIndexChanged(object sender, EventArgs e) {
            this._RefreshData();
        }

        #region Clipboard/CanNot Methods and Events
        /// <summary>
        /// Handles the Click event of the tsbCut control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        public void tsbCut_Click(object sender, EventArgs e) {
            // Clear the clipboard to cut
            Clipboard.Clear();
            
            // check if the row selected is the row to enter a new item
            if (this.gridViewMasterTask.FocusedRowHandle >= 0 ||
                this.gridViewMasterTask.FocusedRowHandle.Equals(GridControl.NewItemRowHandle)) {
                this.tsbCut.Enabled = true;
                
                // check if the subject columns and enable only if a text has been selected.
                if (this.gridViewMasterTask.ActiveEditor != null && !((TextEdit)this.gridViewMasterTask.ActiveEditor).SelectedText.Equals(string.Empty)) {
                    // Copies the selection to the clipboard, then rebuilds the editor text from
                    // the part before SelectionStart and the part after the selection. For "Call
                    // Bob" with SelectionStart 5 and SelectionLength 3, the result is "Call ".
                    Clipboard.SetText((((TextEdit)this.gridViewMasterTask.ActiveEditor)).SelectedText);

                    ((TextEdit)this.gridViewMasterTask.ActiveEditor).Text =
                        ((TextEdit)this.gridViewMasterTask.ActiveEditor).Text.Substring(0,
                                                                              ((TextEdit)this.gridViewMasterTask.ActiveEditor).
                                                                                  SelectionStart) +
                        ((TextEdit)this.gridViewMasterTask.ActiveEditor).Text.Substring(((TextEdit)this.gridViewMasterTask.ActiveEditor).SelectionStart + ((TextEdit)this.gridViewMasterTask.ActiveEditor).SelectionLength);
                }
                else {
                    this.tsbCut.Enabled = false;
                }
            }

            this.tsbCut.Enabled = false;
        }

        /// <summary>
        /// Sets the clip board properties.
        /// </summary>
        private void _SetClipBoardProperties()
        {
        }

        /// <summary>
        /// Copies only when an editor is open on a data row or the new-item row and some text is
        /// selected. Otherwise the clipboard is left as it was.
        /// </summary>
        public void tsbCopy_Click(object sender, EventArgs e) {
            if (this.gridViewMasterTask.FocusedRowHandle >= 0 ||
                this.gridViewMasterTask.FocusedRowHandle.Equals(GridControl.NewItemRowHandle)) {
                if (this.gridViewMasterTask.ActiveEditor != null && ((TextEdit)this.gridViewMasterTask.ActiveEditor).SelectedText != string.Empty) {
                    Clipboard.SetText(((TextEdit)this.gridViewMasterTask.ActiveEditor).SelectedText);
                }
            }
        }

        /// <summary>
        /// Pastes into the open editor at its caret. With no editor open the click does nothing.
        /// </summary>
        public void tsbPaste_Click(object sender, EventArgs e) {
            if (this.gridViewMasterTask.FocusedRowHandle >= 0 ||
                this.gridViewMasterTask.FocusedRowHandle.Equals(GridControl.NewItemRowHandle)) {
                if (this.gridViewMasterTask.ActiveEditor != null) {
                    ((TextEdit)this.gridViewMasterTask.ActiveEditor).Paste();
                }
            }
        }

        private void toolStrip1_MouseEnter(object sender, EventArgs e) {
            this._SetClipBoardProperties();
        }
        #endregion

        /// <summary>
        /// Deletes the stored task by the EntryID shown in the focused row, then removes the grid
        /// row. The grid row is removed even when the store delete throws, because that exception
        /// is only reported. On the new-item row, or with no row focused, no store call is made.
        /// </summary>
        private void _DeleteTask() {
            if (this.gridViewMasterTask.FocusedRowHandle >= 0) {
                try {
                    m_folderHelper.DeleteItem(this.gridViewMasterTask.GetRowCellDisplayText(this.gridViewMasterTask.FocusedRowHandle, this.EntryID).ToString());
                } catch (System.Exception ex) {
                    OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in _DeleteTask");
                }
            }

            // Delete the row in the grid.
            this.gridViewMasterTask.DeleteRow(this.gridViewMasterTask.FocusedRowHandle);
        }

        /// <summary>
        /// Runs only while the shared Constants.bClipBoard flag is false and a data row is focused.
        /// This control only ever clears that flag, on mouse-down, on editor key-up and when a cell
        /// editor is created.
        /// </summary>
        public void tsbDelete_Click(object sender, EventArgs e) {
            if (!Constants.bClipBoard) {
                if (this.gridViewMasterTask.RowCount >= 0 && this.gridViewMasterTask.FocusedRowHandle >= 0) {
                    this._DeleteTask();
                }
            }
        }

        /// <summary>
        /// manages tasks ranks
        /// </summary>
        string _ManageTaskRank(string sRank) {
            // Normalises a typed rank to a letter A, B or C followed by digits. Null or empty
            // becomes "B".
            if (sRank == null) {
                sRank = "B";
            }

            if (sRank.Equals(string.Empty)) {
                sRank = "B";
            }

            // Ranks are: A, A1, A2, B, B..'n', C, C1, C2...'n'
            if (!sRank.StartsWith("A") &&
                !sRank.StartsWith("B") &&
                !sRank.StartsWith("C")) {
                // An unknown first letter is replaced by B and the rest is kept, so "D5" becomes
                // "B5" and "X" becomes "B".
                sRank = "B" + sRank.Substring(1);
            }

            var dd = sRank.ToCharArray();

            // If the second character is not a digit, it is cut out: "AX3" becomes "A3" and "AB"
            // becomes "A".
            if (dd.Length > 1) {
                try {
                    int.Parse(dd[1].ToString());
                } catch {
                    sRank = sRank.Substring(0, 1) + sRank.Substring(2);
                }
            }

            // dd is read again so the second-character check runs once more on the shortened text.
            // For example, "AXY" loses X, then Y, and ends as "A".
            dd = sRank.ToCharArray();

            if (dd.Length > 1) {
                try {
                    int.Parse(dd[1].ToString());
                } catch {
                    sRank = sRank.Substring(0, 1) + sRank.Substring(2);
                }
            }

            // This check uses dd as read above. A non-digit third character truncates the rank to
            // two characters, so "A1X" becomes "A1" while "A12" is kept. The rank editor's
            // MaxLength of 3 keeps typed input within these checks.
            if (dd.Length > 2) {
                try {
                    int.Parse(dd[2].ToString());
                } catch {
                    sRank = sRank.Substring(0, 2);
                }
            }
            return sRank;
        }

        /// <summary>
        /// updates the tasks Rank and Subject
        /// </summary>
        void _UpdateTask(int iRow, string sRank, bool bIsCompleted) {
            // Priority/Importance of the task
            var oTaskImportance = OlImportance.olImportanceNormal;

            // Retrieve the Outlook item for the Concerned row in the Master tasks grid.
            try {
                // Looks up the task in iRow and releases it at once. If the
                // lookup throws, the method returns without writing anything.
                var oTaskItem = m_folderHelper.GetItemByID(this.gridViewMasterTask.GetRowCellValue(iRow, this.EntryID).ToString()) as TaskItem;
                NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(oTaskItem);
            } catch {
                return;
            }

            // If it it class A then importance is High
            if (sRank.Substring(0, 1).Equals("A")) {
                // The rank letter sets the importance: A is high, C is low and anything else stays
                // normal, so "B3" is saved as normal.
                oTaskImportance = OlImportance.olImportanceHigh;
            } else if (sRank.Substring(0, 1).Equals("C")) {
                oTaskImportance = OlImportance.olImportanceLow;
            }

            try {
                if (this.gridViewMasterTask.GetRowCellDisplayText(iRow, this.Subject).ToString() == null) {
                    return;
                }

                // Opens the task's MAPI message by its binary entry ID for modification. The using
                // block disposes it after UpdateProps has committed the row.
                using (var om = (Message)NordeRixSuiteAddIn.Connect.MessageStore.OpenEntry(
                    OutlookHelper.GetByteEntryID(this.gridViewMasterTask.GetRowCellDisplayText(iRow, this.EntryID).ToString()),
                        AccessFlags.Modify)) {

                    // Create the values we want to save on the message
                    var row =
                        new Row(
                            new ColumnMap(
                                true, 
                                MapiFields.Field_Task_Status, 
                                MapiFields.Field_PR_IMPORTANCE,
                                MapiFields.Field_Task_Completed, 
                                MapiFields.Field_PR_MESSAGE_CLASS, 
                                MapiFields.Field_PR_SUBJECT, 
                                MapiFields.Field_QuadeLin_A1,
                                MapiFields.Field_Categories,
                                MapiFields.Field_Task_FractionComplete,
                                MapiFields.Field_Task_DateTimeCompleted, 
                                MapiFields.Field_Task_DateDue,
                                MapiFields.Field_Task_DateStart));

                    // Common.TaskStatus turns the status text in the grid back into the stored
                    // status value.
                    row[MapiFields.Field_Task_Status] = Common.TaskStatus(this.gridViewMasterTask.GetRowCellValue(iRow, this.Status).ToString());
                    row[MapiFields.Field_PR_IMPORTANCE] = oTaskImportance;
                    row[MapiFields.Field_Task_Completed] = bIsCompleted;

                    // Completing a task stamps today as the completed date and 100 percent done.
                    // Clearing it writes NULL_DATE and 0 percent, so both fields always agree with
                    // the completed flag.
                    if (bIsCompleted) {
                        OutlookHelper.SetTaskDateCompleted(ref row, DateTime.Today);
                        row[MapiFields.Field_Task_FractionComplete] = 1.0;
                    }
                    else {
                        OutlookHelper.SetTaskDateCompleted(ref row, Constants.NULL_DATE);
                        row[MapiFields.Field_Task_FractionComplete] = 0.0;
                    }

                    row[MapiFields.Field_PR_MESSAGE_CLASS] = "IPM.Task";
                    row[MapiFields.Field_PR_SUBJECT] = this.gridViewMasterTask.GetRowCellDisplayText(iRow, this.Subject).ToString();
                    // The rank goes into its own property, which _RefreshData reads before it
                    // considers the importance fallback.
                    row[MapiFields.Field_QuadeLin_A1] = sRank;

                    // Update the message and save.
                    om.UpdateProps(row, SaveChangesFlags.SaveChanges);
                }
            } catch {
            }
        }

        /// <summary>
        /// Occurs after editor is hidden.
        /// All the updates to a task are done at this event.
        /// </summary>
        private void gridViewA_HiddenEditor(object sender, EventArgs e)
        {
            // to handle empty subject
            if (m_IsEmptySubject)
            {
                // ProcessCmdKey has already prompted for this empty subject. Returning here avoids
                // a second prompt and resets the flag for the next edit.
                m_IsEmptySubject = false;
                return;
            }

            // current affected row
            var iRow = this.gridViewMasterTask.FocusedRowHandle;

            // The new-item row is handled by RowUpdated when it is committed, not here.
            if (iRow.Equals(GridControl.NewItemRowHandle))
            {
                return;
            }

            // If the rank field has been edited.
            if (this.gridViewMasterTask.FocusedColumn.Equals(this.Rank))
            {
                // A rank edit is normalised, written back to the cell and saved. For example, "d7"
                // typed into the upper-case editor arrives as "D7" and is saved as "B7".
                var rank = this.gridViewMasterTask.GetRowCellDisplayText(iRow, this.Rank).ToString();

                rank = this._ManageTaskRank(rank);
                this.gridViewMasterTask.SetRowCellValue(iRow, this.Rank, rank);

                // IsCompleted is held as text, so it is parsed to a bool before it is saved.
                this._UpdateTask(iRow, rank, bool.Parse(this.gridViewMasterTask.GetRowCellDisplayText(iRow, this.IsCompleted).ToString()));

                this.gridViewMasterTask.LayoutChanged();
            }

            // If the Subject field has been edited
            else if (this.gridViewMasterTask.FocusedColumn.Equals(this.Subject))
            {
                // A blank subject is never saved. Cancel deletes the task; OK puts back the
                // subject captured in ShowingEditor.
                if (this.gridViewMasterTask.GetRowCellDisplayText(iRow, this.Subject).ToString().Trim().Equals(
                        string.Empty))
                {
                    if (MessageBox.Show(
                                "There are details associated with this task. Press OK to enter the subject",
                                "Delete Confirmation",
                                MessageBoxButtons.OKCancel).Equals(DialogResult.Cancel))
                    {
                        this._DeleteTask();
                    }
                    else
                    {
                        this.gridViewMasterTask.SetRowCellValue(iRow, this.Subject, m_sSubject);
                        this.gridViewMasterTask.LayoutChanged();
                    }

                    return;
                }

                // A subject change is saved together with the row's current rank and completed
                // state.
                var sRank = this.gridViewMasterTask.GetRowCellDisplayText(iRow, this.Rank).ToString();

                this._UpdateTask(
                        iRow,
                        sRank,
                        bool.Parse(this.gridViewMasterTask.GetRowCellDisplayText(iRow, this.IsCompleted).ToString()));

                this.gridViewMasterTask.LayoutChanged();
            }
        }

        #region gridview events
        private void repositoryItemCheckEdit7_CheckedChanged(object sender, EventArgs e) {
        }

        /// <summary>Fires each time we add a row</summary>
        /// <remarks>this is when the new TasksEntryID in the Grid gets set</remarks>
        private void gridViewA_RowUpdated(object sender, RowObjectEventArgs e) {
            // If the new-item row still has focus when an update fires, the row with handle 0 is
            // removed from the grid instead of being saved.
            if (this.gridViewMasterTask.FocusedRowHandle.Equals(GridControl.NewItemRowHandle)) {
                this.gridViewMasterTask.DeleteRow(0);
            }
            else {
                // Only rows that InitNewRow marked as typed by the user are stored here. Rows
                // added by NewTaskWindow are already saved in Outlook and are not marked.
                if (m_bIsNewRow) {
                    m_bIsNewRow = false;

                    var iRow = this.gridViewMasterTask.FocusedRowHandle;
                    // Rank and importance come from the typed rank. An untouched rank cell is
                    // blank, so it becomes B and is saved with Normal importance.
                    var sRank = this._ManageTaskRank(this.gridViewMasterTask.GetRowCellDisplayText(iRow, this.Rank).ToString());
                    var sImportance = "Normal";

                    // Manage the priority
                    if (sRank.Substring(0, 1).Equals("A")) {
                        sImportance = "High";
                    }
                    else if (sRank.Substring(0, 1).Equals("C")) {
                        sImportance = "Low";
                    }

                    // Subject fetch to insert the task
                    var sSubject = this.gridViewMasterTask.GetRowCellDisplayText(iRow, this.Subject).ToString();
                    if (sSubject.Equals(string.Empty)) {
                        sSubject = string.Empty;
                    }

                    // retrieve the categories and set the task categories
                    var sCategories = string.Empty;
                    // A new task takes the category chosen in the combo, which a reload under the
                    // same filter still matches. Under "<All Categories>" it gets no category.
                    if (!this.cmbMasterTasks.SelectedItem.ToString().Equals("<All Categories>")) {
                        sCategories = this.cmbMasterTasks.SelectedItem.ToString();
                    }

                    // Determine if task = completed
                    bool complete = false;
                    if (this.gridViewMasterTask.GetRowCellValue(iRow, this.Status).ToString().Equals("Completed")) {
                        complete = true;
                    }

                    // A row left with a blank subject is removed from the grid and never stored.
                    if (sSubject.Equals(string.Empty)) {
                        this.gridViewMasterTask.DeleteRow(iRow);
                    }
                    else {
                        SqlQueryWithParameters fColPref;
                        string sPackedFilter;
                        
                        // Get the User default task folder
                        QueryHelper.GetTaskListQueries(false, DateTime.Now.Date, true, "", out fColPref, out sPackedFilter);
                        m_folderHelper.GetItems(fColPref, sPackedFilter);

                        // Create the task.
                        TaskItem oTaskItem = null;
                        try {
                            // The item is saved once through the object model so that it has an
                            // entry ID. Its MAPI message is then opened to write the remaining
                            // properties.
                            oTaskItem
                                = (TaskItem)m_folderHelper.CreateItem("IPM.Task");
                            oTaskItem.MessageClass = "IPM.Task";
                            oTaskItem.Categories = sCategories;
                            oTaskItem.Save();
                            
                            // get createed message
                            using (var om = (Message)NordeRixSuiteAddIn.Connect.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(oTaskItem.EntryID), AccessFlags.Modify)) {
                                // Retrieve the rank, because some tasks at this point have a dimensonal rank
                                var row = new Row(new ColumnMap(true,
                                                                MapiFields.Field_Task_Status,
                                                                MapiFields.Field_PR_IMPORTANCE,
                                                                MapiFields.Field_Task_Completed,
                                                                MapiFields.Field_PR_MESSAGE_CLASS,
                                                                MapiFields.Field_PR_SUBJECT,
                                                                MapiFields.Field_QuadeLin_A1,
                                                                MapiFields.Field_Task_FractionComplete,
                                                                MapiFields.Field_Task_DateTimeCompleted,
                                                                MapiFields.Field_Task_DateDue,
                                                                MapiFields.Field_Task_DateStart));

                                // Set the columns
                                row[MapiFields.Field_Task_Completed] = complete;

                                if (complete) {
                                    row[MapiFields.Field_Task_FractionComplete] = 1.0; // Percentage Complete = 100%
                                    OutlookHelper.SetTaskDateCompleted(ref row, DateTime.Today);
                                    // 2 and 0 are the Outlook task status values for complete and
                                    // not started.
                                    row[MapiFields.Field_Task_Status] = 2;
                                }
                                else {
                                    row[MapiFields.Field_Task_FractionComplete] = 0.0; // Percentage Complete = 0%
                                    OutlookHelper.SetTaskDateCompleted(ref row, Constants.NULL_DATE);
                                    row[MapiFields.Field_Task_Status] = 0;
                                }

                                // _GetOutlookImportance maps the word High, Normal or Low back to
                                // the object-model importance value.
                                row[MapiFields.Field_PR_IMPORTANCE] = _GetOutlookImportance(sImportance);
                                row[MapiFields.Field_PR_MESSAGE_CLASS] = "IPM.Task";
                                row[MapiFields.Field_PR_SUBJECT] = sSubject;
                                row[MapiFields.Field_QuadeLin_A1] = sRank;

                                // Save the message.
                                om.UpdateProps(row, SaveChangesFlags.SaveChanges);
                            }

                            // Update the Entry ID for the new task in the master task grid
                            this.gridViewMasterTask.SetRowCellValue(iRow, this.Rank, sRank);
                            this.gridViewMasterTask.SetRowCellValue(iRow, this.Subject, sSubject);
                            // The new entry ID is written into the row so later edits can find the
                            // stored task. The reload below then rebinds the row from the store.
                            this.gridViewMasterTask.SetRowCellValue(iRow, this.EntryID, oTaskItem.EntryID.ToString());
                            this.gridViewMasterTask.SetRowCellValue(iRow, this.DueDate, Constants.NULL_DATE);
                            this.gridViewMasterTask.SetRowCellValue(iRow, this.IsCompleted, complete);

                            this.gridViewMasterTask.LayoutChanged();

                            // The reload rebinds from the store, so the grid shows the saved rank
                            // and subject in their sorted position.
                            this._RefreshData();
                        } catch (System.Exception ex) {
                            // Failures are reported. The finally block releases the item whether
                            // or not creation succeeded; it is still null if CreateItem itself
                            // threw.
                            OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in gridViewA_RowUpdated");
                        } finally {
                            // Standard cleanup
                            NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(oTaskItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares case-insensitively after trimming: " high " gives High and "Normal" gives
        /// Normal, while "Low", an empty string or any other word falls through to Low.
        /// </summary>
        private static OlImportance _GetOutlookImportance(string sPriorityImportance)
        {
            switch (sPriorityImportance.Trim().ToUpper())
            {
                case "HIGH":
                    return OlImportance.olImportanceHigh;
                case "NORMAL":
                    return OlImportance.olImportanceNormal;
                default:
                    break;
            }

            return OlImportance.olImportanceLow;
        }

        /// <summary>Fires when a new row is added in the code</summary>
        /// <remarks>This event is when new Tasks get added from any place.</remarks>
        private void gridViewA_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            // Exceptions while filling the row are swallowed, and the row keeps whatever cells
            // were already set.
            try
            {
                // When NewTaskWindow is adding a task saved in Outlook, the new row is filled from
                // oTaskItem and the flag is cleared. Otherwise the user started the row, and
                // m_bIsNewRow tells RowUpdated to create the task.
                if (m_IsNewTaskItem)
                {
                    this.gridViewMasterTask.SetRowCellValue(e.RowHandle, this.Subject, oTaskItem.Subject);

                    string sImportance = oTaskItem.Importance.ToString();
                    // The rank starts at A and drops to B for normal importance or C for low,
                    // comparing the enum names as text. This is the reverse of the
                    // rank-to-importance rule in _UpdateTask.
                    string sRank = "A";

                    if (sImportance.Equals("olImportanceNormal"))
                    {
                        sRank = "B";
                    }
                    else if (sImportance.Equals("olImportanceLow"))
                    {
                        sRank = "C";
                    }

                    this.gridViewMasterTask.SetRowCellValue(e.RowHandle, this.Rank, sRank);
                    this.gridViewMasterTask.SetRowCellValue(e.RowHandle, this.EntryID, oTaskItem.EntryID);
                    this.gridViewMasterTask.SetRowCellValue(e.RowHandle, this.DueDate, Constants.NULL_DATE);
                    this.gridViewMasterTask.SetRowCellValue(e.RowHandle, this.IsCompleted, oTaskItem.Complete);

                    // Outlook status names become the grid's status words: complete gives
                    // Completed, waiting gives Delegate, in progress gives In Process, and
                    // anything else gives Normal.
                    if (oTaskItem.Status.ToString().Equals("olTaskComplete"))
                    {
                        this.gridViewMasterTask.SetRowCellValue(e.RowHandle, this.Status, "Completed");
                    }
                    else if (oTaskItem.Status.ToString().Equals("olTaskWaiting"))
                    {
                        this.gridViewMasterTask.SetRowCellValue(e.RowHandle, this.Status, "Delegate");
                    }
                    else if (oTaskItem.Status.ToString().Equals("olTaskInProgress"))
                    {
                        this.gridViewMasterTask.SetRowCellValue(e.RowHandle, this.Status, "In Process");
                    }
                    else
                    {
                        this.gridViewMasterTask.SetRowCellValue(e.RowHandle, this.Status, "Normal");
                    }
                    this.gridViewMasterTask.LayoutChanged();
                    m_IsNewTaskItem = false;
                }
                else
                {
                    m_bIsNewRow = true;
                }
            }
            catch {
            }
        }


        /// <summary>Fires when mouse button is pressed.</summary>
        /// <remarks>Creates drag object.</remarks>
        private void gridMasterTasks_MouseDown(object sender, MouseEventArgs e) {
            // Every mouse-down clears the shared clipboard flag, which lets the Delete toolbar
            // button act again.
            Constants.bClipBoard = false;

            try {
                // The hit information is kept for later handlers, and the pressed row is focused
                // so that commands based on focus agree with it.
                this.m_HitInfo = this.gridViewMasterTask.CalcHitInfo(new Point(e.X, e.Y));
                this.gridViewMasterTask.FocusedRowHandle = m_HitInfo.RowHandle;

                // Create the context menu.
                if (e.Button.Equals(MouseButtons.Right)) {
                    // if we're clicking on blank space then add the call up the menu to add a task
                    if (this.m_HitInfo.RowHandle.Equals(GridControl.InvalidRowHandle) &&
                        this.m_HitInfo.HitTest.Equals(GridHitTest.EmptyRow)) {
                        // A right-click on empty space below the rows offers only New Task, and a
                        // right-click on a data row offers the full task menu. Headers and the
                        // new-item row get no menu.
                        _ContextMenu_AddTask(new Point(e.X, e.Y), gridMasterTasks);
                    }
                    // if we're clicking on a valid cell then we bring up the tasks menu
                    else if (this.m_HitInfo.RowHandle >= 0 && this.m_HitInfo.HitTest.Equals(GridHitTest.RowCell)) {
                        _ContextMenu_ControlTask(new Point(e.X, e.Y), gridMasterTasks);
                    }
                }

                // Send the drag task information to inform parent
                if (e.Button.Equals(MouseButtons.Left)) {
                    // Make sure we aren't in the row for new tasks
                    if (!this.m_HitInfo.RowHandle.Equals(GridControl.NewItemRowHandle) &&
                        m_HitInfo != null &&
                        m_HitInfo.RowHandle >= 0) {
                        // A left press on a data row records its entry ID in the shared constant
                        // and announces its subject, ahead of any drag that MouseMove may start.
                        Constants.DAILYTASKENTRY_ID =
                            this.gridViewMasterTask.GetRowCellValue(this.m_HitInfo.RowHandle, this.EntryID).ToString();
                        this.MasterDragItemEvent(
                            this.gridViewMasterTask.GetRowCellValue(this.m_HitInfo.RowHandle, this.Subject).ToString());
                    }
                }
            } catch {
            }
        }

        /// <summary>
        /// Build the context menu for when a task is SELECTED and RIGHT-CLICKED
        /// </summary>
        void _ContextMenu_ControlTask(Point point, GridControl grdCtrl) {
            // Parent menu
            ContextMenu oMs = new ContextMenu();

            // menuItem_Click tells the items apart by their Text, so a caption changed here must
            // also be changed in its switch cases.
            MenuItem oParentMenu = new MenuItem();
            oMs.MenuItems.Add(oParentMenu);
            oParentMenu.Index = 0;
            oParentMenu.Text = "Open...";
            oParentMenu.Click += new System.EventHandler(menuItem_Click);

            // Parent menu
            oParentMenu = new MenuItem();
            oMs.MenuItems.Add(oParentMenu);
            oParentMenu.Index = 1;
            oParentMenu.Text = "Print";
            oParentMenu.Click += new System.EventHandler(menuItem_Click);

            // Parent menu
            oParentMenu = new MenuItem();
            oMs.MenuItems.Add(oParentMenu);
            oParentMenu.Index = 2;
            oParentMenu.Text = "Forward...";
            oParentMenu.Click += new System.EventHandler(menuItem_Click);

            // Parent menu
            oParentMenu = new MenuItem();
            oMs.MenuItems.Add(oParentMenu);
            oParentMenu.Index = 3;
            // The fourth item toggles: a completed row offers Mark Incomplete and any other row
            // Mark Complete. IsCompleted is text, so it is parsed first.
            if(bool.Parse(this.gridViewMasterTask.GetRowCellDisplayText(this.m_HitInfo.RowHandle, this.IsCompleted).ToString()))
            {
                oParentMenu.Text = "Mark Incomplete";
            }
            else
            {
                oParentMenu.Text = "Mark Complete";
            }

            oParentMenu.Click += new System.EventHandler(menuItem_Click);

            // Parent menu
            oParentMenu = new MenuItem();
            oMs.MenuItems.Add(oParentMenu);
            oParentMenu.Index = 4;
            oParentMenu.Text = "Assign Task...";
            oParentMenu.Click += new System.EventHandler(menuItem_Click);

            // Parent menu
            oParentMenu = new MenuItem();
            oMs.MenuItems.Add(oParentMenu);
            oParentMenu.Index = 5;
            oParentMenu.Text = "Delete";
            oParentMenu.Click += new System.EventHandler(menuItem_Click);

            // The menu is shown at the click point in the grid's coordinates.
            oMs.Show(grdCtrl, point);
        }

        /// <summary>Build the context menu for when we select blank and right click</summary>
        void _ContextMenu_AddTask(Point point, GridControl grdCtrl) {
            ContextMenu oMs = new ContextMenu();

            MenuItem oParentMenu = new MenuItem();
            oMs.MenuItems.Add(oParentMenu);
            oParentMenu.Index = 0;
            oParentMenu.Text = "New Task...";
            // New Task... uses the category currently selected in the combo.
            oParentMenu.Click += new System.EventHandler(menuItem_Click);

            oMs.Show(grdCtrl, point);
        }

            #region ITEM EVENTS
        /// <summary>
        /// Dispatches on the clicked item's caption. Any exception from a command is swallowed, so
        /// the menu never shows an error.
        /// </summary>
        private void menuItem_Click(object sender, EventArgs e) {
            try {
                MenuItem oMenuItem = (MenuItem)sender;
                switch (oMenuItem.Text) {
                    case "Open...":
                        this._OpenTaskWindow();
                        break;
                    case "Forward...":
                        // Forward asks for a date in MonthPopup. On OK the task is recreated with
                        // that start and due date and the master copy is deleted. Both lists
                        // reload even when the dialog is cancelled.
                        using (MonthPopup oCal = new MonthPopup()) {
                            oCal.StartPosition = FormStartPosition.CenterParent;
                            bool bIsComplete = false;
                            if (oCal.ShowProperlyResizedDialog() == DialogResult.OK) {
                                if (this.gridViewMasterTask.GetRowCellValue(this.m_HitInfo.RowHandle, this.Status).ToString().Equals("Completed")) {
                                    bIsComplete = true;
                                }

                                this.UpdateWeeklyPlannerTask(this.gridViewMasterTask.GetRowCellValue(this.m_HitInfo.RowHandle, this.EntryID).ToString(), oCal.SelectedDate, bIsComplete, this.gridViewMasterTask.GetRowCellValue(this.m_HitInfo.RowHandle, this.Rank).ToString());
                            }
                        }

                        this._RefreshData();
                        RefreshDailyTaskEvent();
                        break;
                    case "New Task...":
                        // Passes the selected combo entry to NewTaskWindow as the category for the
                        // new task.
                        var sCategory = this.cmbMasterTasks.SelectedItem.ToString();
                        this.NewTaskWindow(sCategory);
                        break;
                    case "Print":
                        // Print sends the task under the last mouse-down to the folder helper by
                        // its entry ID.
                        m_folderHelper.PrintItem(this.gridViewMasterTask.GetRowCellValue(this.m_HitInfo.RowHandle, this.EntryID).ToString());
                        break;
                    case "Assign Task...":
                        // Assign turns the task into an assignment and shows it. The lists reload
                        // only if the item reports itself saved afterwards, and the COM object is
                        // released either way.
                        TaskItem oTask = m_folderHelper.GetItemByID(this.gridViewMasterTask.GetRowCellValue(this.m_HitInfo.RowHandle, this.EntryID).ToString()) as TaskItem;
                        oTask.Assign();
                        oTask.Display(1);

                        if (oTask.Saved) {
                            this._RefreshData();
                            RefreshDailyTaskEvent();
                        }

                        // Standerd Cleanup.
                        NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(oTask);

                        break;
                    case "Delete":
                        this._DeleteTask();
                        break;
                    // Mark Complete updates the cells, saves through _UpdateTask and then removes
                    // the row from the grid; Mark Incomplete keeps the row. Both rely on m_HitInfo
                    // still naming the row that was clicked.
                    case "Mark Complete":
                        this.gridViewMasterTask.SetRowCellValue(this.m_HitInfo.RowHandle, this.IsCompleted, true);
                        this.gridViewMasterTask.SetRowCellValue(this.m_HitInfo.RowHandle, this.Status, "Completed");
                        _UpdateTask(this.m_HitInfo.RowHandle, this.gridViewMasterTask.GetRowCellDisplayText(this.m_HitInfo.RowHandle, this.Rank).ToString(), true);
                        this.gridViewMasterTask.DeleteRow(this.m_HitInfo.RowHandle);
                        this.gridViewMasterTask.LayoutChanged();
                        break;
                    case "Mark Incomplete":
                        this.gridViewMasterTask.SetRowCellValue(this.m_HitInfo.RowHandle, this.IsCompleted, false);
                        this.gridViewMasterTask.SetRowCellValue(this.m_HitInfo.RowHandle, this.Status, "Normal");
                        _UpdateTask(this.m_HitInfo.RowHandle, this.gridViewMasterTask.GetRowCellDisplayText(this.m_HitInfo.RowHandle, this.Rank).ToString(), false);
                        this.gridViewMasterTask.LayoutChanged();
                            break;
                    default:
                        break;
                }
            } catch {
            }
        }

        /// <summary>
        /// To update weekly planner Task.
        /// </summary>
        /// <param name="sEntryID">Entry id of the outlook task</param>
        /// <param name="dtDueDate">DueDate of the task.</param>
        /// <param name="bIsComplete">If complete</param>
        /// <param name="rank">Rank</param>
        private void UpdateWeeklyPlannerTask(string sEntryID, DateTime dtDueDate, bool bIsComplete, string rank)
        {
            TaskItem oTaskMaster = null;
            TaskItem oNewTask = null;

            try
            {
                // Copies the master task into a new task dated dtDueDate and then deletes the
                // master, which moves it from the undated list to the dated one. A null entry ID
                // does nothing. Failures are reported, and a failure after the new task is saved
                // leaves both tasks in the store.
                if (sEntryID == null)
                {
                    return;
                }

                // Builds its own Tasks folder helper for the lookup; creation still goes through
                // m_folderHelper.
                OutlookFolderHelper ofh = new OutlookFolderHelper(OlDefaultFolders.olFolderTasks);

                oTaskMaster = null;
                oTaskMaster = ofh.GetItemByID(sEntryID) as TaskItem; // this is a task we want to copy

                SqlQueryWithParameters fColPref;
                string sPackedFilter;
                
                QueryHelper.GetTaskListQueries(false, DateTime.Now.Date, true, "", out fColPref, out sPackedFilter);
                m_folderHelper.GetItems(fColPref, sPackedFilter);

                oNewTask = (TaskItem)m_folderHelper.CreateItem("IPM.Task");

                oNewTask.MessageClass = "IPM.Task";
                // Categories, start date and due date are set through the object model before the
                // first Save. The other properties are written through MAPI afterwards.
                oNewTask.Categories = oTaskMaster.Categories;
                oNewTask.StartDate = dtDueDate;
                oNewTask.DueDate = dtDueDate;
                oNewTask.Save();
                
                // Use the entry ID to open and update message props
                using (var om = (Message)NordeRixSuiteAddIn.Connect.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(oNewTask.EntryID), AccessFlags.Modify))
                {
                    Row row = new Row(new ColumnMap(true,
                                                    MapiFields.Field_Task_Status,
                                                    MapiFields.Field_PR_IMPORTANCE,
                                                    MapiFields.Field_Task_Completed,
                                                    MapiFields.Field_PR_MESSAGE_CLASS,
                                                    MapiFields.Field_PR_SUBJECT,
                                                    MapiFields.Field_QuadeLin_A1,
                                                    MapiFields.Field_Task_FractionComplete,
                                                    MapiFields.Field_Task_DateTimeCompleted,
                                                    MapiFields.Field_Task_DateDue,
                                                    MapiFields.Field_Task_DateStart));
                    
                    // update
                    row[MapiFields.Field_Task_Completed] = bIsComplete;

                    if (bIsComplete)
                    {
                        row[MapiFields.Field_Task_FractionComplete] = 1.0; // Percentage Complete = 100%
                        OutlookHelper.SetTaskDateCompleted(ref row, DateTime.Today);
                        row[MapiFields.Field_Task_Status] = 2;
                    }
                    else
                    {
                        row[MapiFields.Field_Task_FractionComplete] = 0.0; // Percentage Complete = 0%
                        OutlookHelper.SetTaskDateCompleted(ref row, Constants.NULL_DATE);
                        row[MapiFields.Field_Task_Status] = 0;
                    }

                    // Importance and subject come from the master task and the rank from the grid.
                    // Status and completion follow bIsComplete, as in the other create paths.
                    row[MapiFields.Field_PR_IMPORTANCE] = oTaskMaster.Importance;
                    row[MapiFields.Field_PR_MESSAGE_CLASS] = "IPM.Task";
                    row[MapiFields.Field_PR_SUBJECT] = oTaskMaster.Subject;
                    row[MapiFields.Field_QuadeLin_A1] = rank;

                    // Save
                    om.UpdateProps(row, SaveChangesFlags.SaveChanges);

                    // Delete the master task
                    oTaskMaster.Delete();
                }

            } 
            catch (System.Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(
                        ex, "Exception in UpdateWeeklyPlannerDailyTaskDate");
            }
            finally
            {
                NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(oNewTask);
                NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(oTaskMaster);
            }
        }
            #endregion
        #endregion

        /// <summary>Stores the subject of the row immediately prior to editing</summary>
        private void gridViewA_ShowingEditor(object sender, CancelEventArgs e) {
            // get new entry row out of the way
            if (this.m_HitInfo.RowHandle.Equals(GridControl.NewItemRowHandle)) {
                return;
            }

            // Store the subject value
            if (this.gridViewMasterTask.FocusedColumn.AbsoluteIndex.Equals(6) && this.gridViewMasterTask.FocusedRowHandle >= 0) {
                // AbsoluteIndex 6 is the Subject column in the designer's column order
                // (IsCompleted, DueDate, Status, Rank, EntryID, Categories, Subject, colCheckBox).
                // Its value is kept so that an emptied subject can be put back.
                m_sSubject = this.gridViewMasterTask.GetRowCellValue(this.gridViewMasterTask.FocusedRowHandle, this.Subject).ToString();
            }
        }

        /// <summary>This event fires when the user double clicks grid</summary>
        /// <remarks>
        /// double click in the rank/subject cells opens the task in windows Outlook 
        /// double click in the new item row creats a new task
        /// </remarks>
        private void gridViewA_DoubleClick(object sender, EventArgs e) {
            // The combo is read before the header check, so it must have a selection even for
            // clicks that end up doing nothing.
            var sCategory = this.cmbMasterTasks.SelectedItem.ToString();

            // If its the header row.
            if (this.m_HitInfo.RowHandle.Equals(GridControl.InvalidRowHandle)) {
                // InvalidRowHandle covers the column headers and the empty space below the rows.
                return;
            }

            // if the user clicks on the new item row
            if (this.m_HitInfo.RowHandle.Equals(GridControl.NewItemRowHandle)) {
                this.NewTaskWindow(sCategory);
            }
            else {
                // Absolute indexes 3 and 6 are Rank and Subject in the designer's column order.
                // Double-clicks in other columns do nothing.
                var column = this.gridViewMasterTask.FocusedColumn.AbsoluteIndex;
                if (column.Equals(3) || // [3] = Rank
                    this.gridViewMasterTask.FocusedColumn.AbsoluteIndex.Equals(6)) { // [6] = Subject
                    this._OpenTaskWindow();
                }
            }
        }

        /// <summary>
        /// Opens the task under the last mouse-down in Outlook. If the user saved it, the subject,
        /// status and possibly a new rank are copied back into the grid and the store, and then the
        /// grid reloads.
        /// </summary>
        private void _OpenTaskWindow() {
            SqlQueryWithParameters fColPref;
            string sPackedFilter;

            try {
                var bIsCompleted = false;
                var oTask = m_folderHelper.GetItemByID(this.gridViewMasterTask.GetRowCellValue(this.m_HitInfo.RowHandle, this.EntryID).ToString()) as TaskItem;

                var newPriority = "";
                var sRank = "";

                // Importance as it stands before the window opens. It is compared below with the
                // value read after the window closes.
                var oldPriority = oTask.Importance.ToString();

                // Display is given a modal argument, so the lines after it run once the window
                // closes. Focus then returns to this control.
                oTask.Display(1);
                this.Focus();

                // Check if there are changes in the document.
                if (oTask.Saved) {
                    newPriority = oTask.Importance.ToString();
                }
                else {
                    // Standerd Cleanup.
                    NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(oTask);

                    // Unsaved or cancelled edits leave the grid untouched and skip the reload.
                    return;
                }

                this.gridViewMasterTask.SetRowCellValue(this.m_HitInfo.RowHandle, this.Subject, oTask.Subject);
                // Only the complete state is mapped back; waiting and in-progress tasks show as
                // Normal after an edit here.
                if (oTask.Status.ToString().Equals("olTaskComplete")) {
                    bIsCompleted = true;
                    this.gridViewMasterTask.SetRowCellValue(this.m_HitInfo.RowHandle, this.Status, "Completed");
                }
                else {
                    this.gridViewMasterTask.SetRowCellValue(this.m_HitInfo.RowHandle, this.Status, "Normal");
                }

                // The rank is rewritten only when the two importance reads differ or the task is
                // complete. The letter comes from newPriority: normal gives B, low gives C and
                // high gives A, which drops any digits the rank had.
                if (newPriority != oldPriority || bIsCompleted) {
                    sRank = "A";

                    if (newPriority.Equals("olImportanceNormal")) {
                        sRank = "B";
                    }
                    else if (newPriority.Equals("olImportanceLow")) {
                        sRank = "C";
                    }

                    // Get the User default task folder
                    QueryHelper.GetTaskListQueries(false, DateTime.Now.Date, true, "", out fColPref, out sPackedFilter);
                    m_folderHelper.GetItems(fColPref, sPackedFilter);

                    // get createed message
                    using (var om = (Message)NordeRixSuiteAddIn.Connect.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(oTask.EntryID), AccessFlags.Modify)) {
                        // Retrieve the rank, because some tasks at this point have a dimensonal rank
                        var row = new Row(new ColumnMap(true,
                                                        MapiFields.Field_QuadeLin_A1,
                                                        MapiFields.Field_Task_DateDue,
                                                        MapiFields.Field_Task_DateStart,
                                                        MapiFields.Field_Task_DateTimeCompleted,
                                                        MapiFields.Field_Task_FractionComplete,
                                                        MapiFields.Field_Task_Status)); // 6 fields

                        // Only the rank property is assigned in this row, though the column map
                        // names six fields.
                        row[MapiFields.Field_QuadeLin_A1] = sRank;

                        om.UpdateProps(row, SaveChangesFlags.SaveChanges);
                    }

                    this.gridViewMasterTask.SetRowCellValue(this.m_HitInfo.RowHandle, this.Rank, sRank);
                    this.gridViewMasterTask.LayoutChanged();
                }

                // If either date's year differs from 4501, RefreshDailyTaskEvent is raised so the
                // daily list reloads.
                if (oTask.StartDate.Year != 4501 || oTask.DueDate.Year != 4501) {
                    this.RefreshDailyTaskEvent();
                }

                // Standerd Cleanup.
                NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(oTask);

                this._RefreshData();
            } catch {
                // On any failure the grid is still reloaded, so it shows the state in the store.
                this._RefreshData();
            }
        }

        /// <summary>
        /// Lets the user create a task in an Outlook window. The task starts with NULL_DATE start
        /// and due dates, so it belongs to the undated master list.
        /// </summary>
        private void NewTaskWindow(string sCategory) {
            // Set before the window opens, so the AddNewRow below takes the InitNewRow path that
            // copies oTaskItem.
            m_IsNewTaskItem = true;

            SqlQueryWithParameters fColPref;
            string sPackedFilter;
        
            try {
                QueryHelper.GetTaskListQueries(false, DateTime.Now.Date, true, "", out fColPref, out sPackedFilter);
                m_folderHelper.GetItems(fColPref, sPackedFilter);

                oTaskItem
                    = (TaskItem)m_folderHelper.CreateItem("IPM.Task");
                oTaskItem.StartDate = Constants.NULL_DATE;
                oTaskItem.DueDate = Constants.NULL_DATE;
                oTaskItem.Categories = sCategory == string.Empty ? "" : sCategory;
                oTaskItem.Display(1);
                this.Focus();

                // If the task was not saved, the flag is cleared so no grid row is filled from it.
                if (!oTaskItem.Saved) {
                    m_IsNewTaskItem = false;
                }

                // A task without a subject is deleted from the store. Otherwise a grid row is
                // added and committed, and InitNewRow fills it from oTaskItem.
                if (oTaskItem.Subject == null || oTaskItem.Subject.ToString().Equals(string.Empty)) {
                    oTaskItem.Delete();
                } else {
                    // PostEditor commits any open cell first, so AddNewRow starts from a clean
                    // state. UpdateCurrentRow then commits the added row.
                    this.gridViewMasterTask.PostEditor();
                    this.gridViewMasterTask.AddNewRow();
                    this.gridViewMasterTask.UpdateCurrentRow();
                    this.gridViewMasterTask.FocusedColumn = this.Subject;
                }
            } catch {
            }
        }

        private void gridMasterTasks_KeyUp(object sender, KeyEventArgs e) {
        }

        #region GEN DRAGDROP ROUTINES
        /// <summary>Get datatype of the current drag object.</summary>
        /// <remarks>Retrieves an integer element from the first position of the drag object array.</remarks>
        int GetDragObject(object sender, IDataObject data) {
            // The drag payload built in MouseMove is an object array whose first element is the
            // source row handle.
            var dragObject = data.GetData(typeof(object[])) as object[];

            // No object array gives 0. An array whose first element is not an int gives -1, which
            // DragOver treats as no row.
            if (dragObject == null) {
                return 0;
            }

            if (dragObject[0] is int) {
                return (int)dragObject[0];
            }

            return -1;
        }

        /// <summary>Fires multiple times while dragging object.</summary>
        /// <remarks>You can use this event to determine what effect the drag operation should be allowed.</remarks>
        private void gridMasterTasks_DragOver(object sender, DragEventArgs e) {
            // get the control
            var control = sender as GridControl;

            // The first view of the target grid does the hit test, on the drop point converted
            // from screen to client coordinates.
            var grdCtrl = (GridView)control.Views[0];

            // convert screen point to client control coordinate.
            var pt = control.PointToClient(new Point(e.X, e.Y));

            var hitInfo = grdCtrl.CalcHitInfo(pt);
            
            // get drag object
            var rowHandle = this.GetDragObject(control, e.Data);

            // A drop over the row being dragged from skips the first two branches and ends in the
            // final branch, which always moves.
            if (hitInfo.InRow && rowHandle >= 0 && rowHandle != hitInfo.RowHandle)
            {
                // we're dragging a valid row; holding CTRL copies it
                e.Effect = (e.KeyState & 8) != 0 ? DragDropEffects.Copy : DragDropEffects.Move;
            }
            else if ( // are we dragging to empty space or the new item row
                hitInfo.RowHandle.Equals(GridControl.InvalidRowHandle) ||
                hitInfo.RowHandle.Equals(GridControl.NewItemRowHandle))
            {
                e.Effect = (e.KeyState & 8) != 0 ? DragDropEffects.Copy : DragDropEffects.Move;
            }
            else // other
            {
                e.Effect = DragDropEffects.Move;
            }
        }

        /// <summary>This is the main entry point to Master Tasks drag routines which call WeeklyPlanner</summary>
        private void gridMasterTasks_MouseMove(object sender, MouseEventArgs e) {
            // A drag starts only after the left button moves outside a box the size of the system
            // drag size, centred on the mouse-down point. With a 4 by 4 drag size the box spans
            // from two pixels before the press to one pixel after it, so moving two pixels right
            // starts the drag.
            try {
                var control = (GridControl)sender;

                // Nothing can be dragged until a mouse-down has recorded hit information.
                if (this.m_HitInfo == null) {
                    return;
                }

                // evaluate only when the left button is pressed
                if (e.Button.Equals(MouseButtons.Left)) {
                    // calculate a horizontal and vertical threshold from the point the mouse button down ocurs
                    var r = new Rectangle(
                            new Point(this.m_HitInfo.HitPoint.X - SystemInformation.DragSize.Width / 2,
                                    this.m_HitInfo.HitPoint.Y - SystemInformation.DragSize.Height / 2),
                                    SystemInformation.DragSize);

                    // evaluate if mouse event position if is within the row boundaries, and if besides is at a valid row
                    if (!r.Contains(new Point(e.X, e.Y)) && this.m_HitInfo.InRow) {
                        // pass on information to WP allowing control to COPY or MOVE the task
                        control.DoDragDrop(
                            new object[] { this.m_HitInfo.RowHandle, control },
                            DragDropEffects.All);
                    }
                }
            } catch (System.Exception ex) {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in gridMasterTasks_MouseMove");
            }
        }

        /// <summary>Drop a Dragged task on Masters grid</summary>
        private void gridMasterTasks_DragDrop(object sender, DragEventArgs e) {
            TaskItem oTaskItem;

            m_IsNewDragDrop = true;

            // pass  cursor location to the hit-testing Grid Control
            var pt = new Point(e.X, e.Y);
            this.gridViewMasterTask.CalcHitInfo(pt);

            // Drops are handled only when a drag subject has been set. A drop with a blank
            // MasterTskDragItem does nothing and raises no event.
            if (this.MasterTskDragItem.Trim() != string.Empty) {
                var sCategory = string.Empty;

                // A task from the daily list is moved: its rank is looked up in the daily query
                // for Constants.Grid_Date and normalised, a new undated master task takes that
                // rank and the daily task's rich-text body, and then the daily task is deleted.
                if (this.sDragFrom == "daily") {
                    try {
                        var sRank = string.Empty;
                        if (!this.cmbMasterTasks.SelectedItem.ToString().Equals("<All Categories>")) {
                            sCategory = this.cmbMasterTasks.SelectedItem.ToString();
                        }

                        oTaskItem
                                = m_folderHelper.GetItemByID(Constants.DAILYTASKENTRY_ID.ToString()) as TaskItem;

                        SqlQueryWithParameters fColPref;
                        string sPackedFilter;

                        QueryHelper.GetTaskListQueries(true, Constants.Grid_Date, false, "", out fColPref, out sPackedFilter);
                        var oTasks = m_folderHelper.GetItems(fColPref);

                        // Scans the daily rows for the one whose entry ID matches the dragged
                        // task. If none matches, sRank stays empty and becomes B.
                        foreach (Row oRichTask in oTasks) {
                            if (OutlookHelper.GetGlobalStringEntryID(oRichTask).Equals(oTaskItem.EntryID)) {
                                sRank = oRichTask[MapiFields.Field_QuadeLin_A1] == null ? string.Empty : oRichTask[MapiFields.Field_QuadeLin_A1].ToString();
                                break;
                            }
                        }

                        sRank = this._ManageTaskRank(sRank);

                        // Create task and move it to master task folder.
                        var oTask = AddNewTask(false, this.strDragItem, string.Empty, Constants.NULL_DATE.ToString(), Constants.NULL_DATE.ToString(), "Normal", sCategory, sRank);
                        
                        // sDragEntryID records the new task, and the rich-text body is copied to
                        // it from the daily task by entry ID before the daily task is deleted.
                        this.sDragEntryID = oTask.EntryID;
                        OutlookHelper.CopyRichTextBody(oTaskItem.EntryID, this.sDragEntryID);

                        NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(oTask);

                        // The table is rebound by _RefreshData below, so the row that stays on
                        // screen comes from the store.
                        this.gridViewMasterTask.PostEditor();
                        this.gridViewMasterTask.AddNewRow();
                        this.gridViewMasterTask.UpdateCurrentRow();

                        // Delete the corresponding task from daily task folder.
                        oTaskItem.Delete();

                        NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(oTaskItem);
                        // Clearing the shared entry ID ends this drag, so a later drop does not
                        // reuse it.
                        Constants.DAILYTASKENTRY_ID = string.Empty;
                        this._RefreshData();
                    } catch {
                    }
                } else {
                    // From any other source, a new master task is created with the dragged text as
                    // its subject, the filtered category and the default rank B.
                    if (!this.cmbMasterTasks.SelectedItem.ToString().Equals("<All Categories>")) {
                        sCategory = this.cmbMasterTasks.SelectedItem.ToString();
                    }

                    var sRank = this._ManageTaskRank(string.Empty);
                    oTaskItem = AddNewTask(false, this.strDragItem, string.Empty, Constants.NULL_DATE.ToString(), Constants.NULL_DATE.ToString(), "Normal", sCategory, sRank);
                    if (oTaskItem != null) {
                        this.sDragEntryID = oTaskItem.EntryID;
                        NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(oTaskItem);
                    }
                    this.gridViewMasterTask.PostEditor();
                    this.gridViewMasterTask.AddNewRow();
                    this.gridViewMasterTask.UpdateCurrentRow();

                    this._RefreshData();
                }

                // Raised after either branch, even when the daily branch failed inside its
                // swallowed try. The drag subject is then cleared.
                this.MasterTaskDropFiredEvent(); // Send the MTE to Daily screen
                this.strDragItem = string.Empty;
            }
        }

        #endregion

        /// <summary>Create a task with the specified attributes.</summary>
        /// <returns>The objTask object.</returns>
        TaskItem AddNewTask(
            bool bIsComplete,
            string sSubject,
            string sStatus,
            string dtStartDate,
            string dtEndDate,
            string sPriority_Importance,
            string sCategories,
            string sRank
        )
        {
            // The TaskItem object created.
            OL.TaskItem result = null;

            SqlQueryWithParameters fColPref;
            string sPackedFilter;            

            // Creates and saves a task through the object model, then writes status, importance,
            // completion, subject and rank through MAPI. Returns the new TaskItem, which the
            // caller releases, or null after a reported failure.
            try
            {       
                // Get the User default task folder   
                QueryHelper.GetTaskListQueries(false, DateTime.Now.Date, true, "", out fColPref, out sPackedFilter);
                m_folderHelper.GetItems(fColPref, sPackedFilter);

                var oNewTask = (TaskItem)m_folderHelper.CreateItem("IPM.Task");

                oNewTask.MessageClass = "IPM.Task";
                // Categories are set before the first Save; the other properties wait until the
                // entry ID exists.
                oNewTask.Categories = sCategories;
                oNewTask.Save();

                // Use the entry ID to open and update message props
                using (var om = (Message)NordeRixSuiteAddIn.Connect.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(oNewTask.EntryID), AccessFlags.Modify))
                {
                    Row row = new Row(new ColumnMap(true,
                                                    MapiFields.Field_Task_Status,
                                                    MapiFields.Field_PR_IMPORTANCE,
                                                    MapiFields.Field_Task_Completed,
                                                    MapiFields.Field_PR_MESSAGE_CLASS,
                                                    MapiFields.Field_PR_SUBJECT,
                                                    MapiFields.Field_QuadeLin_A1,
                                                    MapiFields.Field_Categories,
                                                    MapiFields.Field_Task_DateDue,
                                                    MapiFields.Field_Task_DateStart,
                                                    MapiFields.Field_Task_FractionComplete,
                                                    MapiFields.Field_Task_DateTimeCompleted));

                    row[MapiFields.Field_Task_Status] = Common.TaskStatus(sStatus);
                    row[MapiFields.Field_PR_IMPORTANCE] = _GetOutlookImportance(sPriority_Importance);
                    // bIsComplete drives the completed date and fraction: today and 1.0, or
                    // NULL_DATE and 0.0.
                    row[MapiFields.Field_Task_Completed] = bIsComplete;

                    if (bIsComplete)
                    {
                        row[MapiFields.Field_Task_FractionComplete] = 1.0; // Percentage Complete = 100%
                        OutlookHelper.SetTaskDateCompleted(ref row, DateTime.Today);
                    }
                    else
                    {
                        row[MapiFields.Field_Task_FractionComplete] = 0.0; // Percentage Complete = 0%
                        OutlookHelper.SetTaskDateCompleted(ref row, Constants.NULL_DATE);
                    }

                    row[MapiFields.Field_PR_MESSAGE_CLASS] = "IPM.Task";
                    row[MapiFields.Field_PR_SUBJECT] = sSubject;
                    row[MapiFields.Field_Task_Status] = Common.TaskStatus("");
                    row[MapiFields.Field_QuadeLin_A1] = sRank;

                    om.UpdateProps(row, SaveChangesFlags.SaveChanges);
                }

                result = oNewTask;
            }
            catch (System.Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(
                    ex, "Exception in OutlookClassLibraries/OutLook/AddNewTask");
            }

            return result;
        }

        /// <summary>Resets the clipboard flag when a cell editor is requested</summary>
        private void gridViewA_CustomRowCellEditForEditing(object sender, CustomRowCellEditEventArgs e) {
            // Creating any cell editor clears the shared clipboard flag, which lets the Delete
            // toolbar button act again.
            Constants.bClipBoard = false;
        }

        private void gridMasterTasks_EditorKeyUp(object sender, KeyEventArgs e) {
            // A key-up in any cell editor clears the flag as well.
            Constants.bClipBoard = false;
        }

        #region repositoryItemTextEdit_grid (MOUSE MOTION)
        private void repositoryItemTextEdit_grid_MouseUp(object sender, MouseEventArgs e) {
        }

        private void repositoryItemTextEdit_grid_MouseMove(object sender, MouseEventArgs e) {
        }

        private void repositoryItemTextEdit_grid_MouseEnter(object sender, EventArgs e) {
        }
        #endregion

        #region repositoryItemTextEdit1 (KEY STROKES)
        private void repositoryItemTextEdit1_KeyDown(object sender, KeyEventArgs e) {
        }

        private void repositoryItemTextEdit1_KeyPress(object sender, KeyPressEventArgs e) {
        }

        private void repositoryItemTextEdit1_KeyUp(object sender, KeyEventArgs e) {
        }
        #endregion

        #region ItemTextEdit_Rank (COMBO BOX THING)
        private void ItemTextEdit_Rank_KeyDown(object sender, KeyEventArgs e) {
        }
        #endregion

        #region GridView_repositoryItemCheckEdit7
        private void GridView_repositoryItemCheckEdit7_CheckedChanged(object sender, EventArgs e) {
        }
        #endregion

        private void gridViewA_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e) {
            try {
                // Completed task.
                if (e.RowHandle >= 0 && e.Column.Name == "colCheckBox") {
                    // The image index follows the status: Completed 1, In Process 2, Delegate 3,
                    // anything else 0. The bounds check skips drawing when the list holds fewer
                    // images.
                    var sColValue = this.gridViewMasterTask.GetRowCellValue(e.RowHandle, this.Status).ToString();
                    var iColValue = 0;

                    if (sColValue.Equals("Completed")) {
                        iColValue = 1;
                    }

                    if (sColValue.Equals("In Process")) {
                        iColValue = 2;
                    }

                    if (sColValue.Equals("Delegate")) {
                        iColValue = 3;
                    }

                    if (iColValue >= 0 && iColValue < this.imageList1.Images.Count) {
                        var im = this.imageList1.Images[iColValue];

                        // The image sits 2 pixels in from the left and is centred vertically. For
                        // a 20-pixel-high cell and a 16-pixel image, the top offset is (20 - 16) /
                        // 2 = 2.
                        e.Graphics.DrawImage(im,
                            new Point(e.Bounds.X + 2, e.Bounds.Y + (e.Bounds.Height - this.imageList1.ImageSize.Height)/2));
                    }
                }

                // New task.
                if (e.RowHandle.Equals(GridControl.NewItemRowHandle) && e.Column.Name == "colCheckBox") {
                    // The new-item row's image follows bChecking. Drawing it also writes the
                    // matching IsCompleted and Status into that row, so a typed task is created in
                    // the state shown.
                    if (bChecking) {
                        // Check image.
                        var im = this.imageList1.Images[0];
                        e.Graphics.DrawImage(im, new Point(e.Bounds.X + 2, e.Bounds.Y + (e.Bounds.Height - this.imageList1.ImageSize.Height) / 2));
                        this.gridViewMasterTask.SetRowCellValue(e.RowHandle, this.IsCompleted, false);
                        this.gridViewMasterTask.SetRowCellValue(e.RowHandle, this.Status, "Normal");
                    }
                    else {
                        // Unchecked Image.
                        var im = this.imageList1.Images[1];
                        e.Graphics.DrawImage(im, new Point(e.Bounds.X + 2, e.Bounds.Y + (e.Bounds.Height - this.imageList1.ImageSize.Height) / 2));
                        this.gridViewMasterTask.SetRowCellValue(e.RowHandle, this.IsCompleted, true);
                        this.gridViewMasterTask.SetRowCellValue(e.RowHandle, this.Status, "Completed");
                    }
                }
            } catch {
            }
        }

        private void gridViewA_MouseUp(object sender, MouseEventArgs e) {
            // Only releases between x = 8 and x = 16 in grid coordinates count as clicks on the
            // status image; all others are ignored.
            if (e.X >= 8 && e.X <= 16)
            {
                var bIsCompleted = false;

                // iRow and sHeader come from the focused row, which MouseDown set to the row that
                // was pressed.
                var iRow = this.gridViewMasterTask.FocusedRowHandle;

                var sHeader = this.gridViewMasterTask.GetRowCellDisplayText(this.gridViewMasterTask.FocusedRowHandle, this.Rank).ToString();

                // Get the point in the grid
                var p = new Point(e.X, e.Y);

                // On the new-item row the click toggles its status and bChecking when the first
                // visible column is focused. Nothing is saved until the row is committed.
                if (this.gridViewMasterTask.CalcHitInfo(p).RowHandle == GridControl.NewItemRowHandle) {
                    if (this.gridViewMasterTask.FocusedColumn.VisibleIndex.Equals(0)) {
                        if (bChecking) {
                            this.gridViewMasterTask.SetRowCellValue(
                                    this.gridViewMasterTask.CalcHitInfo(p).RowHandle, this.Status, "Completed");
                            bChecking = false;
                        }
                        else {
                            this.gridViewMasterTask.SetRowCellValue(
                                    this.gridViewMasterTask.CalcHitInfo(p).RowHandle, this.Status, "Normal");
                            bChecking = true;
                        }
                    }
                }
                else {
                    // Check if the point is in the Row and not in the empty space.
                    if (this.gridViewMasterTask.CalcHitInfo(p).RowHandle >= 0) {
                        // Each test below compares the status read here, before any change, so at
                        // most one branch runs. Normal, In Process and Delegate become Completed,
                        // are saved and leave the grid. Completed becomes Normal and stays.
                        string sStatus = this.gridViewMasterTask.GetRowCellValue(this.gridViewMasterTask.CalcHitInfo(p).RowHandle, this.Status).ToString();

                        if (sStatus.Equals("Normal")) {
                            this.gridViewMasterTask.SetRowCellValue(this.gridViewMasterTask.CalcHitInfo(p).RowHandle, this.Status, "Completed");
                            this.gridViewMasterTask.SetRowCellValue(this.gridViewMasterTask.CalcHitInfo(p).RowHandle, this.IsCompleted, true);
                            bIsCompleted = true;
                            _UpdateTask(iRow, sHeader, bIsCompleted);
                            this.gridViewMasterTask.DeleteRow(this.gridViewMasterTask.CalcHitInfo(p).RowHandle);
                        }

                        if (sStatus.Equals("In Process")) {
                            this.gridViewMasterTask.SetRowCellValue(this.gridViewMasterTask.CalcHitInfo(p).RowHandle, this.Status, "Completed");
                            this.gridViewMasterTask.SetRowCellValue(this.gridViewMasterTask.CalcHitInfo(p).RowHandle, this.IsCompleted, true);
                            bIsCompleted = true;
                            _UpdateTask(iRow, sHeader, bIsCompleted);
                            this.gridViewMasterTask.DeleteRow(this.gridViewMasterTask.CalcHitInfo(p).RowHandle);
                        }

                        if (sStatus.Equals("Delegate")) {
                            this.gridViewMasterTask.SetRowCellValue(this.gridViewMasterTask.CalcHitInfo(p).RowHandle, this.Status, "Completed");
                            this.gridViewMasterTask.SetRowCellValue(this.gridViewMasterTask.CalcHitInfo(p).RowHandle, this.IsCompleted, true);
                            bIsCompleted = true;
                            _UpdateTask(iRow, sHeader, bIsCompleted);
                            this.gridViewMasterTask.DeleteRow(this.gridViewMasterTask.CalcHitInfo(p).RowHandle);
                        }

                        if (sStatus.Equals("Completed")) {
                            this.gridViewMasterTask.SetRowCellValue(this.gridViewMasterTask.CalcHitInfo(p).RowHandle, this.Status, "Normal");
                            this.gridViewMasterTask.SetRowCellValue(this.gridViewMasterTask.CalcHitInfo(p).RowHandle, this.IsCompleted, false);
                            bIsCompleted = false;
                            _UpdateTask(iRow, sHeader, bIsCompleted);
                        }

                        this.gridViewMasterTask.LayoutChanged();
                    }
                }
            }
        }

        private void gridViewA_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e) {
            // Entering the new-item row always resets it to the not-completed state.
            if (this.gridViewMasterTask.FocusedRowHandle.Equals(GridControl.NewItemRowHandle)) {
                bChecking = true;
            }
        }

        #region Clipboard handling
        /// <summary>Performs cut, copy, paste, and delete routine functions.</summary>
        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData) {
            if (msg.Msg == WM_KEYDOWN) {
                switch (keyData & Keys.KeyCode) {
                    case Keys.Delete:
                        // Delete acts only while the grid itself has focus and swallows the key.
                        if (this.gridMasterTasks.Focused) {
                            this._DeleteTask();
                            return true;
                        }
                        break;
                    case Keys.C:
                        // Ctrl+C with a selection on a data row copies and swallows the key. Any
                        // other C press passes through.
                        if ((keyData & Keys.Modifiers) == Keys.Control) {
                            if (this.gridViewMasterTask.FocusedRowHandle >= 0) {
                                var te = this.gridViewMasterTask.ActiveEditor as TextEdit;

                                if (te != null && te.SelectionLength > 0) {
                                    te.Copy();
                                    return true;
                                }
                            }
                        }
                        break;
                    case Keys.Return:
                        // An empty editor on a data row below the first sets m_IsEmptySubject, so
                        // the HiddenEditor call that follows stays quiet. In the Subject column it
                        // also prompts the user to delete the task or restore its subject.
                        if (this.gridViewMasterTask.FocusedRowHandle > 0 && this.gridViewMasterTask.ActiveEditor != null && this.gridViewMasterTask.ActiveEditor.Text == string.Empty) {
                            m_IsEmptySubject = true;

                            if (this.gridViewMasterTask.FocusedColumn.Equals(this.Subject)) {
                                if (MessageBox.Show("There are details associated with this task. Press OK to enter the subject", "Delete Confirmation", MessageBoxButtons.OKCancel).Equals(DialogResult.Cancel)) {
                                    this._DeleteTask();
                                }
                                else {
                                    this.gridViewMasterTask.SetRowCellValue(this.gridViewMasterTask.FocusedRowHandle, this.Subject, m_sSubject);

                                    this.gridViewMasterTask.LayoutChanged();
                                    this.gridViewMasterTask.FocusedColumn = this.Subject;
                                    this.gridViewMasterTask.ShowEditor();
                                }

                                return true;
                            }
                        }
                        else {
                            // Otherwise a non-empty editor, or the new-item row, turns Return into
                            // navigation: from Subject it moves down a row, and from Rank it moves
                            // right into Subject. Return itself is swallowed.
                            if ((this.gridViewMasterTask.ActiveEditor != null && this.gridViewMasterTask.ActiveEditor.Text != string.Empty) || this.gridViewMasterTask.FocusedRowHandle.Equals(GridControl.NewItemRowHandle)) {
                                if (this.gridViewMasterTask.FocusedColumn.Equals(this.Subject)) {
                                    SendKeys.Send("{DOWN}");
                                }
                                if (this.gridViewMasterTask.FocusedColumn.Equals(this.Rank)) {
                                    SendKeys.Send("{RIGHT}");
                                }
                                return true;
                            }
                        }
                        break;
                    case Keys.Right:
                        // Without Shift, Right on fully selected text moves the caret to the end
                        // instead of leaving the cell, and Left moves it to the start. Partial
                        // selections and Shift keep the normal behaviour.
                        if ((keyData & Keys.Modifiers) != Keys.Shift) {
                            if (this.gridViewMasterTask.ActiveEditor != null) {
                                var te = this.gridViewMasterTask.ActiveEditor as TextEdit;

                                if (te != null && te.SelectionLength > 0 && te.SelectionLength == te.Text.Length) {
                                    te.SelectionLength = 0;
                                    te.SelectionStart = te.Text.Length;

                                    return true;
                                }
                            }
                        }
                        break;
                    case Keys.Left:
                        if ((keyData & Keys.Modifiers) != Keys.Shift) {
                            if (this.gridViewMasterTask.ActiveEditor != null) {
                                var te = this.gridViewMasterTask.ActiveEditor as TextEdit;

                                if (te != null && te.SelectionLength > 0 && te.SelectionLength == te.Text.Length) {
                                    te.SelectionLength = 0;
                                    te.SelectionStart = 0;

                                    return true;
                                }
                            }
                        }
                        break;
                    case Keys.Down:
                    case Keys.Up:
                        // Up and Down get the same empty-subject handling as Return, so leaving a
                        // row with a blank Subject through them raises the same prompt.
                        if (this.gridViewMasterTask.FocusedRowHandle > 0 && this.gridViewMasterTask.ActiveEditor != null && this.gridViewMasterTask.ActiveEditor.Text == string.Empty) {
                            m_IsEmptySubject = true;
                            
                            if (this.gridViewMasterTask.FocusedColumn.Equals(this.Subject)) {
                                if (MessageBox.Show(
                                                "There are details associated with this task. Press OK to enter the subject",
                                                "Delete Confirmation",
                                                MessageBoxButtons.OKCancel).Equals(DialogResult.Cancel))
                                {
                                    this._DeleteTask();
                                }
                                else
                                {
                                    this.gridViewMasterTask.SetRowCellValue(this.gridViewMasterTask.FocusedRowHandle, this.Subject, m_sSubject);

                                    this.gridViewMasterTask.LayoutChanged();
                                    this.gridViewMasterTask.FocusedColumn = this.Subject;
                                    this.gridViewMasterTask.ShowEditor();
                                }

                                return true;
                            }
                        }

                        break;
                }
            }

            // Unhandled keys and all other messages go to the default processing.
            return base.ProcessCmdKey(ref msg, keyData);
        }

        #endregion

        private void gridMasterTasks_MouseEnter(object sender, EventArgs e) {
        }

        private void gridMasterTasks_Resize(object sender, EventArgs e) {
            // The Subject width tracks the grid width minus a fixed 53 pixels. ColumnAutoWidth is
            // off, so this handler is what resizes the column.
            var width = this.gridMasterTasks.Size.Width;
            this.gridViewMasterTask.Columns["Subject"].Width = width - 53;
        }

        private void gridViewMasterTask_CustomColumnSort(object sender, CustomColumnSortEventArgs e) {
            // Rank is the only column with the custom sort mode. Each side's key is built from its
            // rank text, a fixed not-started status and its subject, and the keys are compared
            // with string.CompareTo. A failed subject lookup leaves an empty subject, and
            // e.Handled makes the grid use this result.
            var rankText1 = e.Value1 as string;
            var subject1 = "";
            try {
                var view = (GridView)sender;
                subject1 = (string)view.GetRowCellValue(e.RowHandle1, "Subject");
            } catch {}

            var rankText2 = e.Value2 as string;
            var subject2 = "";
            try {
                var view = (GridView)sender;
                subject2 = (string)view.GetRowCellValue(e.RowHandle2, "Subject");
            } catch {}

            var rank1 = TaskHelper.GetSortString(rankText1, OlTaskStatus.olTaskNotStarted, subject1);
            var rank2 = TaskHelper.GetSortString(rankText2, OlTaskStatus.olTaskNotStarted, subject2);

            e.Handled = true;
            e.Result = rank1.CompareTo(rank2);
        }

        #region CODE GENERATED
        /// <summary>Required designer variable.</summary>
        private System.ComponentModel.Container components = null;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbMasterTasks;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton tsbDelete;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton tsbCut;
        private System.Windows.Forms.ToolStripButton tsbCopy;
        private System.Windows.Forms.ToolStripButton tsbPaste;
        /// <summary>
        /// The grid whose main view, gridViewMasterTask, holds every column used in this control.
        /// AllowDrop is set in InitializeComponent so that it can receive drags.
        /// </summary>
        private DevExpress.XtraGrid.GridControl gridMasterTasks;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewMasterTask;
        /// <summary>
        /// The column fields follow. Their designer order fixes the AbsoluteIndex values 0 to 7
        /// that ShowingEditor and DoubleClick test for Rank (3) and Subject (6).
        /// </summary>
        private DevExpress.XtraGrid.Columns.GridColumn IsCompleted;
        private DevExpress.XtraGrid.Columns.GridColumn DueDate;
        private DevExpress.XtraGrid.Columns.GridColumn Status;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit7;
        private DevExpress.XtraGrid.Columns.GridColumn Rank;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit38;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit39;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox ProjectComboBoxA;
        private DevExpress.XtraGrid.Columns.GridColumn EntryID;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit40;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit41;
        private DevExpress.XtraGrid.Columns.GridColumn Categories;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox ComboCategoriesA;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox12;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit42;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageEdit repositoryItemImageEdit5;
        private DevExpress.XtraEditors.Repository.RepositoryItemPictureEdit repositoryItemPictureEdit5;
        private DevExpress.XtraGrid.Columns.GridColumn Subject;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repTxtSubject;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageEdit repositoryItemImageEdit1;
        /// <summary>
        /// Status image column. Its FieldName "1" matches no table column, so its cells show only
        /// what CustomDrawCell paints.
        /// </summary>
        private DevExpress.XtraGrid.Columns.GridColumn colCheckBox;
        /// <summary>
        /// Status images, indexed directly by CustomDrawCell: 0 and 1 serve the not-completed and
        /// completed states, and 2 and 3 serve In Process and Delegate.
        /// </summary>
        private System.Windows.Forms.ImageList imageList1;

        /// <summary>Clean up any resources being used.</summary>
        protected override void Dispose( bool disposing ) {
            // Disposes the designer container, which owns imageList1.
            if( disposing ) {
                if( components != null ) {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>Required method for Designer support - do not modify the contents of this method with the code editor.</summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(usrMasterTasks));
            this.label1 = new System.Windows.Forms.Label();
            this.cmbMasterTasks = new System.Windows.Forms.ComboBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbCut = new System.Windows.Forms.ToolStripButton();
            this.tsbCopy = new System.Windows.Forms.ToolStripButton();
            this.tsbPaste = new System.Windows.Forms.ToolStripButton();
            this.gridMasterTasks = new DevExpress.XtraGrid.GridControl();
            this.gridViewMasterTask = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.IsCompleted = new DevExpress.XtraGrid.Columns.GridColumn();
            this.DueDate = new DevExpress.XtraGrid.Columns.GridColumn();
            this.Status = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemCheckEdit7 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.Rank = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemTextEdit38 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.EntryID = new DevExpress.XtraGrid.Columns.GridColumn();
            this.Categories = new DevExpress.XtraGrid.Columns.GridColumn();
            this.ComboCategoriesA = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.Subject = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repTxtSubject = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.colCheckBox = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemTextEdit39 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.repositoryItemComboBox12 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.repositoryItemTextEdit41 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.repositoryItemTextEdit40 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.repositoryItemTextEdit42 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.ProjectComboBoxA = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.repositoryItemImageEdit5 = new DevExpress.XtraEditors.Repository.RepositoryItemImageEdit();
            this.repositoryItemPictureEdit5 = new DevExpress.XtraEditors.Repository.RepositoryItemPictureEdit();
            this.repositoryItemImageEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemImageEdit();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridMasterTasks)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewMasterTask)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit38)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ComboCategoriesA)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repTxtSubject)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit39)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemComboBox12)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit41)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit40)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit42)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ProjectComboBoxA)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageEdit5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemPictureEdit5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageEdit1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(136, 22);
            this.label1.TabIndex = 0;
            this.label1.Text = "Master Tasks";
            // 
            // cmbMasterTasks
            // 
            this.cmbMasterTasks.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbMasterTasks.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbMasterTasks.FormattingEnabled = true;
            this.cmbMasterTasks.Location = new System.Drawing.Point(145, 4);
            this.cmbMasterTasks.Name = "cmbMasterTasks";
            this.cmbMasterTasks.Size = new System.Drawing.Size(178, 21);
            this.cmbMasterTasks.TabIndex = 1;
            this.cmbMasterTasks.SelectedIndexChanged += new System.EventHandler(this.cmbMasterTasks_SelectedIndexChanged);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbDelete,
            this.toolStripSeparator2,
            this.tsbCut,
            this.tsbCopy,
            this.tsbPaste});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(326, 25);
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";
            this.toolStrip1.Visible = false;
            this.toolStrip1.MouseEnter += new System.EventHandler(this.toolStrip1_MouseEnter);
            // 
            // tsbDelete
            // 
            this.tsbDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbDelete.Image = ((System.Drawing.Image)(resources.GetObject("tsbDelete.Image")));
            this.tsbDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbDelete.Name = "tsbDelete";
            this.tsbDelete.Size = new System.Drawing.Size(23, 22);
            this.tsbDelete.Text = "Delete Item";
            this.tsbDelete.Click += new System.EventHandler(this.tsbDelete_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbCut
            // 
            this.tsbCut.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbCut.Image = ((System.Drawing.Image)(resources.GetObject("tsbCut.Image")));
            this.tsbCut.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbCut.Name = "tsbCut";
            this.tsbCut.Size = new System.Drawing.Size(23, 22);
            this.tsbCut.Text = "Cut";
            this.tsbCut.Click += new System.EventHandler(this.tsbCut_Click);
            // 
            // tsbCopy
            // 
            this.tsbCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbCopy.Image = ((System.Drawing.Image)(resources.GetObject("tsbCopy.Image")));
            this.tsbCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbCopy.Name = "tsbCopy";
            this.tsbCopy.Size = new System.Drawing.Size(23, 22);
            this.tsbCopy.Text = "Copy";
            this.tsbCopy.Click += new System.EventHandler(this.tsbCopy_Click);
            // 
            // tsbPaste
            // 
            this.tsbPaste.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbPaste.Image = ((System.Drawing.Image)(resources.GetObject("tsbPaste.Image")));
            this.tsbPaste.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbPaste.Name = "tsbPaste";
            this.tsbPaste.Size = new System.Drawing.Size(23, 22);
            this.tsbPaste.Text = "Paste";
            this.tsbPaste.Click += new System.EventHandler(this.tsbPaste_Click);
            // 
            // gridMasterTasks
            // 
            this.gridMasterTasks.AllowDrop = true;
            this.gridMasterTasks.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridMasterTasks.EmbeddedNavigator.Name = "";
            this.gridMasterTasks.Location = new System.Drawing.Point(0, 27);
            this.gridMasterTasks.MainView = this.gridViewMasterTask;
            this.gridMasterTasks.Name = "gridMasterTasks";
            this.gridMasterTasks.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemTextEdit38,
            this.repositoryItemTextEdit39,
            this.repositoryItemComboBox12,
            this.repositoryItemTextEdit41,
            this.repositoryItemTextEdit40,
            this.repositoryItemTextEdit42,
            this.ProjectComboBoxA,
            this.repositoryItemCheckEdit7,
            this.repositoryItemImageEdit5,
            this.repositoryItemPictureEdit5,
            this.ComboCategoriesA,
            this.repTxtSubject,
            this.repositoryItemImageEdit1});
            this.gridMasterTasks.Size = new System.Drawing.Size(326, 588);
            this.gridMasterTasks.TabIndex = 23;
            this.gridMasterTasks.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewMasterTask});
            this.gridMasterTasks.Resize += new System.EventHandler(this.gridMasterTasks_Resize);
            this.gridMasterTasks.DragDrop += new System.Windows.Forms.DragEventHandler(this.gridMasterTasks_DragDrop);
            this.gridMasterTasks.MouseEnter += new System.EventHandler(this.gridMasterTasks_MouseEnter);
            this.gridMasterTasks.MouseMove += new System.Windows.Forms.MouseEventHandler(this.gridMasterTasks_MouseMove);
            this.gridMasterTasks.KeyUp += new System.Windows.Forms.KeyEventHandler(this.gridMasterTasks_KeyUp);
            this.gridMasterTasks.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gridMasterTasks_MouseDown);
            this.gridMasterTasks.DragOver += new System.Windows.Forms.DragEventHandler(this.gridMasterTasks_DragOver);
            this.gridMasterTasks.EditorKeyUp += new System.Windows.Forms.KeyEventHandler(this.gridMasterTasks_EditorKeyUp);
            // 
            // gridViewMasterTask
            // 
            this.gridViewMasterTask.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.HotFlat;
            this.gridViewMasterTask.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.IsCompleted,
            this.DueDate,
            this.Status,
            this.Rank,
            this.EntryID,
            this.Categories,
            this.Subject,
            this.colCheckBox});
            this.gridViewMasterTask.DetailTabHeaderLocation = DevExpress.XtraTab.TabHeaderLocation.Bottom;
            this.gridViewMasterTask.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.None;
            this.gridViewMasterTask.GridControl = this.gridMasterTasks;
            this.gridViewMasterTask.HorzScrollStep = 50;
            this.gridViewMasterTask.Name = "gridViewMasterTask";
            this.gridViewMasterTask.NewItemRowText = "Click here to add new Master Task";
            this.gridViewMasterTask.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.Click;
            this.gridViewMasterTask.OptionsCustomization.AllowFilter = false;
            this.gridViewMasterTask.OptionsCustomization.AllowGroup = false;
            this.gridViewMasterTask.OptionsHint.ShowCellHints = false;
            this.gridViewMasterTask.OptionsHint.ShowColumnHeaderHints = false;
            this.gridViewMasterTask.OptionsSelection.EnableAppearanceFocusedRow = false;
            this.gridViewMasterTask.OptionsSelection.MultiSelect = true;
            this.gridViewMasterTask.OptionsSelection.UseIndicatorForSelection = false;
            this.gridViewMasterTask.OptionsView.ColumnAutoWidth = false;
            this.gridViewMasterTask.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Top;
            this.gridViewMasterTask.OptionsView.ShowGroupPanel = false;
            this.gridViewMasterTask.OptionsView.ShowIndicator = false;
            this.gridViewMasterTask.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
            new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.Categories, DevExpress.Data.ColumnSortOrder.Ascending),
            new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.Rank, DevExpress.Data.ColumnSortOrder.Ascending),
            new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.Status, DevExpress.Data.ColumnSortOrder.Ascending)});
            this.gridViewMasterTask.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.gridViewA_FocusedRowChanged);
            this.gridViewMasterTask.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.gridViewA_ShowingEditor);
            this.gridViewMasterTask.InitNewRow += new DevExpress.XtraGrid.Views.Grid.InitNewRowEventHandler(this.gridViewA_InitNewRow);
            this.gridViewMasterTask.DoubleClick += new System.EventHandler(this.gridViewA_DoubleClick);
            this.gridViewMasterTask.CustomColumnSort += new DevExpress.XtraGrid.Views.Base.CustomColumnSortEventHandler(this.gridViewMasterTask_CustomColumnSort);
            this.gridViewMasterTask.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gridViewA_MouseUp);
            this.gridViewMasterTask.RowStyle += new DevExpress.XtraGrid.Views.Grid.RowStyleEventHandler(this.gridViewA_RowStyle);
            this.gridViewMasterTask.RowUpdated += new DevExpress.XtraGrid.Views.Base.RowObjectEventHandler(this.gridViewA_RowUpdated);
            this.gridViewMasterTask.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.gridViewA_CustomDrawCell);
            this.gridViewMasterTask.HiddenEditor += new System.EventHandler(this.gridViewA_HiddenEditor);
            this.gridViewMasterTask.CustomRowCellEditForEditing += new DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventHandler(this.gridViewA_CustomRowCellEditForEditing);
            // 
            // IsCompleted
            // 
            this.IsCompleted.FieldName = "IsCompleted";
            this.IsCompleted.MinWidth = 10;
            this.IsCompleted.Name = "IsCompleted";
            this.IsCompleted.OptionsColumn.AllowEdit = false;
            this.IsCompleted.OptionsColumn.AllowFocus = false;
            this.IsCompleted.OptionsColumn.AllowMove = false;
            this.IsCompleted.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.IsCompleted.OptionsColumn.FixedWidth = true;
            this.IsCompleted.OptionsColumn.ShowInCustomizationForm = false;
            this.IsCompleted.OptionsFilter.AllowAutoFilter = false;
            this.IsCompleted.OptionsFilter.AllowFilter = false;
            this.IsCompleted.OptionsFilter.ImmediateUpdateAutoFilter = false;
            this.IsCompleted.Width = 42;
            // 
            // DueDate
            // 
            this.DueDate.Caption = "DueDate";
            this.DueDate.FieldName = "DueDate";
            this.DueDate.MinWidth = 10;
            this.DueDate.Name = "DueDate";
            this.DueDate.OptionsColumn.AllowEdit = false;
            this.DueDate.OptionsColumn.AllowFocus = false;
            this.DueDate.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.True;
            this.DueDate.OptionsColumn.AllowMove = false;
            this.DueDate.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.DueDate.OptionsColumn.FixedWidth = true;
            this.DueDate.OptionsColumn.ShowCaption = false;
            this.DueDate.OptionsColumn.ShowInCustomizationForm = false;
            this.DueDate.Width = 10;
            // 
            // Status
            // 
            this.Status.ColumnEdit = this.repositoryItemCheckEdit7;
            this.Status.FieldName = "Status";
            this.Status.Name = "Status";
            this.Status.OptionsColumn.AllowMove = false;
            this.Status.OptionsColumn.FixedWidth = true;
            this.Status.Width = 20;
            // 
            // repositoryItemCheckEdit7
            // 
            this.repositoryItemCheckEdit7.AutoHeight = false;
            this.repositoryItemCheckEdit7.Name = "repositoryItemCheckEdit7";
            this.repositoryItemCheckEdit7.NullStyle = DevExpress.XtraEditors.Controls.StyleIndeterminate.Unchecked;
            this.repositoryItemCheckEdit7.CheckedChanged += new System.EventHandler(this.repositoryItemCheckEdit7_CheckedChanged);
            this.repositoryItemCheckEdit7.Enter += new System.EventHandler(this.GridView_repositoryItemCheckEdit7_CheckedChanged);
            // 
            // Rank
            // 
            this.Rank.Caption = "A1";
            this.Rank.ColumnEdit = this.repositoryItemTextEdit38;
            this.Rank.FieldName = "Rank";
            this.Rank.Name = "Rank";
            this.Rank.OptionsColumn.AllowMove = false;
            this.Rank.OptionsColumn.AllowSize = false;
            this.Rank.OptionsColumn.FixedWidth = true;
            this.Rank.OptionsColumn.ShowInCustomizationForm = false;
            this.Rank.OptionsFilter.AllowAutoFilter = false;
            this.Rank.OptionsFilter.AllowFilter = false;
            this.Rank.OptionsFilter.ImmediateUpdateAutoFilter = false;
            this.Rank.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.Rank.Visible = true;
            this.Rank.VisibleIndex = 1;
            this.Rank.Width = 37;
            // 
            // repositoryItemTextEdit38
            // 
            this.repositoryItemTextEdit38.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.repositoryItemTextEdit38.MaxLength = 3;
            this.repositoryItemTextEdit38.Name = "repositoryItemTextEdit38";
            this.repositoryItemTextEdit38.MouseUp += new System.Windows.Forms.MouseEventHandler(this.repositoryItemTextEdit_grid_MouseUp);
            this.repositoryItemTextEdit38.MouseEnter += new System.EventHandler(this.repositoryItemTextEdit_grid_MouseEnter);
            this.repositoryItemTextEdit38.MouseMove += new System.Windows.Forms.MouseEventHandler(this.repositoryItemTextEdit_grid_MouseMove);
            this.repositoryItemTextEdit38.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ItemTextEdit_Rank_KeyDown);
            // 
            // EntryID
            // 
            this.EntryID.Caption = "EntryID";
            this.EntryID.FieldName = "EntryID";
            this.EntryID.MinWidth = 10;
            this.EntryID.Name = "EntryID";
            this.EntryID.OptionsColumn.AllowEdit = false;
            this.EntryID.OptionsColumn.AllowFocus = false;
            this.EntryID.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.True;
            this.EntryID.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.EntryID.OptionsColumn.FixedWidth = true;
            this.EntryID.OptionsColumn.ShowInCustomizationForm = false;
            this.EntryID.Width = 10;
            // 
            // Categories
            // 
            this.Categories.Caption = "Categories";
            this.Categories.ColumnEdit = this.ComboCategoriesA;
            this.Categories.FieldName = "Categories";
            this.Categories.Name = "Categories";
            this.Categories.ShowButtonMode = DevExpress.XtraGrid.Views.Base.ShowButtonModeEnum.ShowOnlyInEditor;
            // 
            // ComboCategoriesA
            // 
            this.ComboCategoriesA.AutoHeight = false;
            this.ComboCategoriesA.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.ComboCategoriesA.Name = "ComboCategoriesA";
            // 
            // Subject
            // 
            this.Subject.Caption = "Subject";
            this.Subject.ColumnEdit = this.repTxtSubject;
            this.Subject.FieldName = "Subject";
            this.Subject.MinWidth = 250;
            this.Subject.Name = "Subject";
            this.Subject.OptionsColumn.AllowMove = false;
            this.Subject.Visible = true;
            this.Subject.VisibleIndex = 2;
            this.Subject.Width = 283;
            // 
            // repTxtSubject
            // 
            this.repTxtSubject.AutoHeight = false;
            this.repTxtSubject.Name = "repTxtSubject";
            this.repTxtSubject.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.repositoryItemTextEdit1_KeyPress);
            this.repTxtSubject.MouseUp += new System.Windows.Forms.MouseEventHandler(this.repositoryItemTextEdit_grid_MouseUp);
            this.repTxtSubject.MouseEnter += new System.EventHandler(this.repositoryItemTextEdit_grid_MouseEnter);
            this.repTxtSubject.MouseMove += new System.Windows.Forms.MouseEventHandler(this.repositoryItemTextEdit_grid_MouseMove);
            this.repTxtSubject.KeyUp += new System.Windows.Forms.KeyEventHandler(this.repositoryItemTextEdit1_KeyUp);
            this.repTxtSubject.KeyDown += new System.Windows.Forms.KeyEventHandler(this.repositoryItemTextEdit1_KeyDown);
            // 
            // colCheckBox
            // 
            this.colCheckBox.FieldName = "1";
            this.colCheckBox.Name = "colCheckBox";
            this.colCheckBox.OptionsColumn.AllowEdit = false;
            this.colCheckBox.OptionsColumn.AllowMove = false;
            this.colCheckBox.OptionsColumn.AllowSize = false;
            this.colCheckBox.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.colCheckBox.OptionsColumn.FixedWidth = true;
            this.colCheckBox.OptionsColumn.ReadOnly = true;
            this.colCheckBox.Visible = true;
            this.colCheckBox.VisibleIndex = 0;
            this.colCheckBox.Width = 20;
            // 
            // repositoryItemTextEdit39
            // 
            this.repositoryItemTextEdit39.AutoHeight = false;
            this.repositoryItemTextEdit39.Name = "repositoryItemTextEdit39";
            // 
            // repositoryItemComboBox12
            // 
            this.repositoryItemComboBox12.AutoHeight = false;
            this.repositoryItemComboBox12.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryItemComboBox12.Items.AddRange(new object[] {
            "Normal",
            "Completed",
            "Forward",
            "Delete",
            "Delegate",
            "In Process"});
            this.repositoryItemComboBox12.Name = "repositoryItemComboBox12";
            this.repositoryItemComboBox12.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // repositoryItemTextEdit41
            // 
            this.repositoryItemTextEdit41.AutoHeight = false;
            this.repositoryItemTextEdit41.Name = "repositoryItemTextEdit41";
            // 
            // repositoryItemTextEdit40
            // 
            this.repositoryItemTextEdit40.AutoHeight = false;
            this.repositoryItemTextEdit40.Name = "repositoryItemTextEdit40";
            // 
            // repositoryItemTextEdit42
            // 
            this.repositoryItemTextEdit42.AutoHeight = false;
            this.repositoryItemTextEdit42.Name = "repositoryItemTextEdit42";
            // 
            // ProjectComboBoxA
            // 
            this.ProjectComboBoxA.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.ProjectComboBoxA.AllowNullInput = DevExpress.Utils.DefaultBoolean.False;
            this.ProjectComboBoxA.AutoComplete = false;
            this.ProjectComboBoxA.AutoHeight = false;
            this.ProjectComboBoxA.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.ProjectComboBoxA.ImmediatePopup = true;
            this.ProjectComboBoxA.Name = "ProjectComboBoxA";
            this.ProjectComboBoxA.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.ProjectComboBoxA.UseCtrlScroll = false;
            // 
            // repositoryItemImageEdit5
            // 
            this.repositoryItemImageEdit5.AutoHeight = false;
            this.repositoryItemImageEdit5.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryItemImageEdit5.Name = "repositoryItemImageEdit5";
            // 
            // repositoryItemPictureEdit5
            // 
            this.repositoryItemPictureEdit5.Name = "repositoryItemPictureEdit5";
            // 
            // repositoryItemImageEdit1
            // 
            this.repositoryItemImageEdit1.AutoHeight = false;
            this.repositoryItemImageEdit1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryItemImageEdit1.Name = "repositoryItemImageEdit1";
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "");
            this.imageList1.Images.SetKeyName(1, "");
            this.imageList1.Images.SetKeyName(2, "In Process.gif");
            this.imageList1.Images.SetKeyName(3, "Delegate.gif");
            // 
            // usrMasterTasks
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.gridMasterTasks);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.cmbMasterTasks);
            this.Controls.Add(this.label1);
            this.Name = "usrMasterTasks";
            this.Size = new System.Drawing.Size(326, 616);
            this.Load += new System.EventHandler(this.usrMasterTasks_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridMasterTasks)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewMasterTask)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit38)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ComboCategoriesA)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repTxtSubject)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit39)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemComboBox12)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit41)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit40)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit42)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ProjectComboBoxA)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageEdit5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemPictureEdit5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageEdit1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
