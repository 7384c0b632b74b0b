/*
 * Shows a week of tasks in seven day grids, named Sunday to Saturday and dated from m_dtStartDate,
 * and lets a right-click menu act on the task under the mouse. A mouse-down on any grid stores
 * that grid, its first view and the hit info in m_Grid, m_GridView and m_HitInfo. The menu, delete
 * and cut/copy handlers read those fields, so a mouse-down must come before them. Menu actions
 * change the stored task through folderHelper or a MAPI message opened by entry ID, and then all
 * seven grids are rebound. Rank letters map to importance in both directions: A is high, B is
 * normal and C is low.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using OutlookClassLibraries;
using Garviria.Mapi;
using NordeRixSuiteAddIn.HelperClasses;
using DataTable = System.Data.DataTable;
using Garviria.Data;
using Microsoft.Office.Interop.Outlook;
using NordeRixSuiteAddIn;
using Column = DevExpress.XtraGrid.Columns.GridColumn;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid;
namespace WeeklyPlanning.WeeklyPlanningControls
{
    public partial class usrDailyTasks : System.Windows.Forms.UserControl
    {
        #region method

        /// <summary>
        /// Creates a task in the task folder and writes its status, importance, completion, dates,
        /// subject and rank in a single MAPI property update. It returns the created item, or null
        /// if creation itself threw. Errors are sent to the error reporter and not rethrown, so a
        /// failure after CreateItem still returns the item.
        /// </summary>
        private TaskItem AddNewWeeklyPlannerDailyTask(bool IsComplete, string sSubject, string sStatus, string dtStartDate, string dtEndDate, OlImportance sPriority_Importance, string sRank)
        {
            TaskItem newTaskItem = null;
            try
            {

                SqlQueryWithParameters sqlqueryParameters;
                string queryText;
                // Loads folderHelper's item set with a task-list query before CreateItem is called
                // on it, the same step the New Task menu action runs.
                QueryHelper.GetTaskListQueries(true, System.DateTime.Now.Date, true, "", out sqlqueryParameters, out queryText);
                folderHelper.GetItems(sqlqueryParameters, queryText);

                newTaskItem = (TaskItem)folderHelper.CreateItem("IPM.Task");

                newTaskItem.MessageClass = "IPM.Task";
                // The item is saved first so it has an EntryID, which the message store needs to
                // open it for the property write below.
                newTaskItem.Save();

                using (Garviria.Mapi.Message datatemp = (Garviria.Mapi.Message)Connect.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(newTaskItem.EntryID), Garviria.Mapi.AccessFlags.Modify))
                {
                    // The column map names exactly the nine properties this row carries, and they
                    // are assigned below.
                    Garviria.Data.Row newRow = new Garviria.Data.Row(new Garviria.Data.ColumnMap(true, Garviria.Mapi.MapiFields.Field_Task_Status, Garviria.Mapi.MapiFields.Field_PR_IMPORTANCE, Garviria.Mapi.MapiFields.Field_Task_Completed, Garviria.Mapi.MapiFields.Field_PR_MESSAGE_CLASS, Garviria.Mapi.MapiFields.Field_PR_SUBJECT, Garviria.Mapi.MapiFields.Field_FranklinCovey_A1, Garviria.Mapi.MapiFields.Field_Task_DateDue, Garviria.Mapi.MapiFields.Field_Task_DateStart, Garviria.Mapi.MapiFields.Field_Task_FractionComplete));
                    // The branch just below overwrites this status in both cases, so the final
                    // value depends only on IsComplete: 2 when complete and 0 otherwise.
                    newRow[Garviria.Mapi.MapiFields.Field_Task_Status] = OutlookClassLibraries.Common.TaskStatus(sStatus);
                    newRow[Garviria.Mapi.MapiFields.Field_PR_IMPORTANCE] = sPriority_Importance;
                    newRow[Garviria.Mapi.MapiFields.Field_Task_Completed] = IsComplete;
                    // A complete task gets fraction 1.0 and today's completion date. An open task
                    // gets 0.0 and the null date constant.
                    if (IsComplete)
                    {
                        newRow[Garviria.Mapi.MapiFields.Field_Task_FractionComplete] = 1.0;
                        OutlookHelper.SetTaskDateCompleted(ref newRow, System.DateTime.Today);
                        newRow[Garviria.Mapi.MapiFields.Field_Task_Status] = 2;
                    }
                    else
                    {
                        newRow[Garviria.Mapi.MapiFields.Field_Task_FractionComplete] = 0.0;
                        OutlookHelper.SetTaskDateCompleted(ref newRow, Constants.NULL_DATE);
                        newRow[Garviria.Mapi.MapiFields.Field_Task_Status] = 0;
                    }

                    newRow[Garviria.Mapi.MapiFields.Field_Task_DateStart] = Common.ManageDate(dtStartDate);
                    newRow[Garviria.Mapi.MapiFields.Field_Task_DateDue] = Common.ManageDate(dtEndDate);
                    newRow[Garviria.Mapi.MapiFields.Field_PR_MESSAGE_CLASS] = "IPM.Task";
                    newRow[Garviria.Mapi.MapiFields.Field_PR_SUBJECT] = sSubject;
                    newRow[Garviria.Mapi.MapiFields.Field_FranklinCovey_A1] = sRank;

                    // All fields are written in one UpdateProps call on the message opened with
                    // Modify access, and the using block disposes the message afterwards.
                    datatemp.UpdateProps(newRow);
                }
            }
            catch (System.Exception fex)
            {
                Common.ReportErrorToGarviria(fex, "Exception in AddNewWeeklyPlannerDailyTask");
            }
            return newTaskItem;
        }

        /// <summary>
        /// Normalises rank text. Null or empty becomes "B", and a leading letter other than A, B or
        /// C is replaced by B. A non-digit second character is dropped, up to two times. The text
        /// is cut to two characters when the third character is not a digit. Examples: null gives
        /// "B", "Z7" gives "B7", "AX3" gives "A3" and "A1X" gives "A1".
        /// </summary>
        private string _ManageTaskRank(string sRank)
        {
            if (sRank == null)
                sRank = "B";
            if (sRank.Equals(""))
                sRank = "B";
            // Only the first character is replaced and the rest is kept, so "Z7" becomes "B7".
            if (!sRank.StartsWith("A") && !sRank.StartsWith("B") && !sRank.StartsWith("C"))
                sRank = "B" + sRank.Substring(1);
            char[] myArray = sRank.ToCharArray();
            if (myArray.Length > 1)
            {
                try
                {
                    // int.Parse on a single character serves only as a digit test. A non-digit
                    // throws, and the catch removes that character.
                    int iNum = int.Parse(myArray[1].ToString());
                }
                catch
                {
                    sRank = sRank.Substring(0, 1) + sRank.Substring(2, sRank.Length - 2);
                }
            }

            // A second pass on the refreshed array removes one more non-digit, so "AXY3" becomes
            // "AY3" and then "A3".
            myArray = sRank.ToCharArray();
            if (myArray.Length > 1)
            {
                try
                {
                    int iNum = int.Parse(myArray[1].ToString());
                }
                catch
                {
                    sRank = sRank.Substring(0, 1) + sRank.Substring(2, sRank.Length - 2);
                }
            }
            // Reads the third character from the array taken before the second pass. A non-digit
            // there keeps only the first two characters, so "A1X" becomes "A1".
            if (myArray.Length > 2)
            {
                try
                {
                    int iNum = int.Parse(myArray[2].ToString());
                }
                catch
                {
                    sRank = sRank.Substring(0, 2);
                }
            }
            return sRank;

        }

        /// <summary>
        /// One handler serves all seven grids. It records the hit grid, view and hit info for the
        /// menu and clipboard methods, and focuses the clicked row. It sets Constants.bClipBoard,
        /// which tsbDelete_Click requires. Any exception here is swallowed.
        /// </summary>
        private void _Grid_MouseDown(object sender, MouseEventArgs e)
        {
            Constants.bClipBoard = true;
            try
            {
                GridControl senderGrid = sender as GridControl;
                m_GridView = (GridView)senderGrid.Views[0];
                m_Grid = senderGrid;
                m_HitInfo = m_GridView.CalcHitInfo(new System.Drawing.Point(e.X, e.Y));
                // Focusing the hit row keeps FocusedRowHandle equal to m_HitInfo.RowHandle, which
                // _DeleteTask relies on when it is called from the menu.
                m_GridView.FocusedRowHandle = m_HitInfo.RowHandle;
                DataRowView r = ((GridView)m_Grid.Views[0]).GetRow(m_HitInfo.RowHandle) as DataRowView;
                // Only a data row updates the shared Constants values. A footer or empty-area
                // click leaves the values from the previous click in place.
                if (r != null)
                {
                    dragItemHandlers.Invoke(r[2].ToString(), _Grid_Default_Date(m_GridView));
                    Constants.DAILYTASKENTRY_ID = r[4].ToString();
                    Constants.Grid_Date = _Grid_Default_Date(m_GridView);
                }

                if (e.Button.Equals(MouseButtons.Right))
                {
                    // A right-click on the footer offers only New Task. A right-click on a task
                    // cell gets the full task menu, and other areas show no menu.
                    if (m_HitInfo.RowHandle.Equals(GridControl.InvalidRowHandle) && m_HitInfo.HitTest.Equals(GridHitTest.Footer))
                        _ContextMenu_AddTask(new Point(e.X, e.Y), senderGrid);
                    else if (m_HitInfo.RowHandle >= 0 && m_HitInfo.HitTest.Equals(GridHitTest.RowCell))  //Click on Task
                        _ContextMenu_ControlTask(new Point(e.X, e.Y), senderGrid);
                }
                senderGrid.Focus();
            }
            catch
            { }
        }

        /// <summary>
        /// Every menu item goes to menuItem_Click, which dispatches on the item's Text, so each
        /// text must match a case label there.
        /// </summary>
        private void _ContextMenu_AddTask(Point point, GridControl grdCtrl)
        {
            ContextMenu _contextMenu = new ContextMenu();
            MenuItem _menuItem = new MenuItem();
            _contextMenu.MenuItems.Add(_menuItem);
            _menuItem.Index = 0;
            _menuItem.Text = "New Task...";
            _menuItem.Click += new EventHandler(menuItem_Click);
            _contextMenu.Show(grdCtrl, point);
        }

        /// <summary>
        /// Builds the per-task menu in a fixed order. The fourth item's text depends on the
        /// completion flag in column 0, which decides whether the click completes or reopens the
        /// task.
        /// </summary>
        private void _ContextMenu_ControlTask(Point p, GridControl grdCtrl)
        {
            ContextMenu _contextMenu = new ContextMenu();
            MenuItem _menuItem = new MenuItem();
            _contextMenu.MenuItems.Add(_menuItem);
            _menuItem.Index = 0;
            _menuItem.Text = "Open...";
            _menuItem.Click += new EventHandler(menuItem_Click);

            _menuItem = new MenuItem();
            _contextMenu.MenuItems.Add(_menuItem);
            _menuItem.Index = 1;
            _menuItem.Text = "Print";
            _menuItem.Click += new EventHandler(menuItem_Click);

            _menuItem = new MenuItem();
            _contextMenu.MenuItems.Add(_menuItem);
            _menuItem.Index = 2;
            _menuItem.Text = "Forward...";
            _menuItem.Click += new EventHandler(menuItem_Click);

            _menuItem = new MenuItem();
            _contextMenu.MenuItems.Add(_menuItem);
            _menuItem.Index = 3;
            // An empty display text in column 0 is first set to false, because Boolean.Parse
            // throws on an empty string.
            if (m_GridView.GetRowCellDisplayText(m_HitInfo.RowHandle, m_GridView.Columns[0]).ToString() == "")
                m_GridView.SetRowCellValue(m_HitInfo.RowHandle, m_GridView.Columns[0], false);
            if (Boolean.Parse(m_GridView.GetRowCellDisplayText(m_HitInfo.RowHandle, m_GridView.Columns[0]).ToString()))
                _menuItem.Text = "Mark Incomplete";
            else
                _menuItem.Text = "Mark Complete";
            _menuItem.Click += new EventHandler(menuItem_Click);

            _menuItem = new MenuItem();
            _contextMenu.MenuItems.Add(_menuItem);
            _menuItem.Index = 4;
            _menuItem.Text = "Assign Task...";
            _menuItem.Click += new EventHandler(menuItem_Click);

            _menuItem = new MenuItem();
            _contextMenu.MenuItems.Add(_menuItem);
            _menuItem.Index = 5;
            _menuItem.Text = "Delete";
            _menuItem.Click += new EventHandler(menuItem_Click);

            _contextMenu.Show(grdCtrl, p);
        }

        /// <summary>
        /// Moves a stored task to a new start date through the Outlook object model and saves it.
        /// The due date is left as it is. A null entry ID returns at once, and errors go to the
        /// error reporter.
        /// </summary>
        private void UpdateWeeklyPlannerDailyTask(string sEntryID, DateTime dtstartDate, bool bIsComplete)
        {
            try
            {

                if (sEntryID == null)
                    return;
                OutlookFolderHelper objFolderHelper = new OutlookFolderHelper(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderTasks);
                TaskItem objTaskItem = objFolderHelper.GetItemByID(sEntryID) as TaskItem;
                objTaskItem.StartDate = dtstartDate;
                objTaskItem.Save();
                Connect.CleanlyReleaseComObject(objTaskItem);
            }
            catch (System.Exception fex)
            {
                Common.ReportErrorToGarviria(fex, "Exception in UpdateWeeklyPlannerDailyTaskDate");
            }
        }
        /// <summary>
        /// Dispatches on the clicked item's text. Task actions read their row from m_HitInfo and
        /// take the task's entry ID from column 6. Whatever the action, all seven day grids are
        /// rebound at the end.
        /// </summary>
        void menuItem_Click(object sender, EventArgs e)
        {

            MenuItem m = (MenuItem)sender;
            // Defaults used by the complete and incomplete cases. Only a rank starting with A or C
            // changes the importance from normal.
            Microsoft.Office.Interop.Outlook.OlImportance sPriority_Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceNormal;
            string sStatus = "olTaskNotStarted";
            string sRank = "";
            switch (m.Text)
            {
                case "Open...":
                    _OpenTaskWindow();
                    break;

                case "Forward...":
                    // A month picker chooses the new date. Only OK moves the task, and the start
                    // date becomes the selected date.
                    using (MonthPopup _popupGrid = new MonthPopup())
                    {
                        _popupGrid.StartPosition = FormStartPosition.CenterParent;
                        bool bline_IsComplete = false;
                        if (_popupGrid.ShowProperlyResizedDialog() == DialogResult.OK)
                        {
                            if (m_GridView.GetRowCellValue(m_HitInfo.RowHandle, Status).ToString().Equals("Completed"))
                                bline_IsComplete = true;
                            UpdateWeeklyPlannerDailyTask(m_GridView.GetRowCellValue(m_HitInfo.RowHandle, m_GridView.Columns[6]).ToString(), _popupGrid.SelectedDate, bline_IsComplete);
                        }
                    }
                    break;

                case "New Task...":
                    SqlQueryWithParameters sqlqueryParameters;
                    string queryText;
                    QueryHelper.GetTaskListQueries(false, System.DateTime.Now.Date, true, "", out sqlqueryParameters, out queryText);
                    folderHelper.GetItems(sqlqueryParameters, queryText);

                    // The new task is dated to the clicked grid's day and shown modally.
                    // Display(true) blocks until the user closes the form.
                    TaskItem appointment = (TaskItem)folderHelper.CreateItem("IPM.Task");
                    appointment.StartDate = _Grid_Default_Date(m_GridView);
                    appointment.DueDate = _Grid_Default_Date(m_GridView);
                    appointment.Categories = "";
                    appointment.Display(true);
                    try
                    {
                        // A task still without a subject after the form closes is deleted, so
                        // cancelling leaves no blank task in the folder. Exceptions here are
                        // ignored.
                        if (appointment.Subject == null || appointment.Subject.ToString().Equals(System.String.Empty))
                            appointment.Delete();
                    }
                    catch { }
                    Connect.CleanlyReleaseComObject(appointment);
                    break;

                case "Print":

                    folderHelper.PrintItem(m_GridView.GetRowCellValue(m_HitInfo.RowHandle, m_GridView.Columns[6]).ToString());
                    break;

                case "Assign Task...":
                    folderHelper.AssignTask(m_GridView.GetRowCellValue(m_HitInfo.RowHandle, m_GridView.Columns[6]).ToString());
                    break;

                case "Delete":
                    _DeleteTask();
                    break;

                // The grid row is updated first, and then the stored task through UpdateTask,
                // using importance taken from the rank letter.
                case "Mark Complete":
                    m_GridView.SetRowCellValue(m_HitInfo.RowHandle, m_GridView.Columns[0], true);
                    m_GridView.SetRowCellValue(m_HitInfo.RowHandle, m_GridView.Columns[2], CheckState.Checked);
                    m_GridView.SetRowCellValue(m_HitInfo.RowHandle, m_GridView.Columns["Status"], "Completed");
                    sRank = m_GridView.GetRowCellDisplayText(m_HitInfo.RowHandle, m_GridView.Columns[3]).ToString();
                    // Substring(0, 1) needs a non-empty rank. For example, "A2" gives high, "C1"
                    // gives low and "B4" stays normal.
                    if (sRank.Substring(0, 1).Equals("A"))
                        sPriority_Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceHigh;
                    else if (sRank.Substring(0, 1).Equals("C"))
                        sPriority_Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceLow;
                    UpdateTask(m_GridView.GetRowCellDisplayText(m_HitInfo.RowHandle, m_GridView.Columns[6]).ToString(), sPriority_Importance, m_GridView.GetRowCellDisplayText(m_HitInfo.RowHandle, m_GridView.Columns[4]).ToString(),
                       true, Common.TaskStatus(m_GridView.GetRowCellDisplayText(m_HitInfo.RowHandle, m_GridView.Columns[5]).ToString()), sRank, _Grid_Default_Date(m_GridView));
                    m_GridView.LayoutChanged();

                    break;

                // Mirrors Mark Complete with false, Unchecked and the status "Normal".
                case "Mark Incomplete":
                    m_GridView.SetRowCellValue(m_HitInfo.RowHandle, m_GridView.Columns[0], false);
                    m_GridView.SetRowCellValue(m_HitInfo.RowHandle, m_GridView.Columns[2], CheckState.Unchecked);
                    m_GridView.SetRowCellValue(m_HitInfo.RowHandle, m_GridView.Columns["Status"], "Normal");
                    sRank = m_GridView.GetRowCellDisplayText(m_HitInfo.RowHandle, m_GridView.Columns[3]).ToString();
                    if (sRank.Substring(0, 1).Equals("A"))
                        sPriority_Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceHigh;
                    else if (sRank.Substring(0, 1).Equals("C"))
                        sPriority_Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceLow;
                    UpdateTask(m_GridView.GetRowCellDisplayText(m_HitInfo.RowHandle, m_GridView.Columns[6]).ToString(), sPriority_Importance, m_GridView.GetRowCellDisplayText(m_HitInfo.RowHandle, m_GridView.Columns[4]).ToString(),
                       false, Common.TaskStatus(m_GridView.GetRowCellDisplayText(m_HitInfo.RowHandle, m_GridView.Columns[5]).ToString()), sRank, _Grid_Default_Date(m_GridView));
                    m_GridView.LayoutChanged();
                    break;
                default:
                    break;
            }
            // Rebinding every day from m_dtStartDate, at offsets 0 to 6, reloads all grids from
            // the store. A task moved or created on another day of the week then shows up in its
            // own grid.
            _BindDataGrid(m_dtStartDate, gridControlSun);
            _BindDataGrid(m_dtStartDate.AddDays(1), gridControMON);
            _BindDataGrid(m_dtStartDate.AddDays(2), gridControlTue);
            _BindDataGrid(m_dtStartDate.AddDays(3), gridControlWed);
            _BindDataGrid(m_dtStartDate.AddDays(4), gridControlThu);
            _BindDataGrid(m_dtStartDate.AddDays(5), gridControlFri);
            _BindDataGrid(m_dtStartDate.AddDays(6), gridControlSat);

        }
        /// <summary>
        /// Opens the hit task modally and compares its importance before and after. When the form
        /// closes with the item saved and the importance changed, the rank is reset to the bare
        /// letter for the new importance, so "B3" raised to high becomes "A". Exceptions are
        /// swallowed.
        /// </summary>
        private void _OpenTaskWindow()
        {
            try
            {
                TaskItem objTaskItem = folderHelper.GetItemByID(m_GridView.GetRowCellValue(m_HitInfo.RowHandle, m_GridView.Columns[6]).ToString()) as TaskItem;
                string beforeImportance = "";
                string afterImportance;

                beforeImportance = objTaskItem.Importance.ToString();
                objTaskItem.Display(1);
                // An item that is not Saved after the form closes is released with no rank change.
                if (objTaskItem.Saved)
                    afterImportance = objTaskItem.Importance.ToString();
                else
                {
                    Connect.CleanlyReleaseComObject(objTaskItem);
                    return;
                }
                if (beforeImportance != afterImportance)
                {
                    // "A" is the fallback and covers high importance. Normal maps to B and low
                    // maps to C.
                    string sRank = "A";
                    if (afterImportance.Equals(Microsoft.Office.Interop.Outlook.OlImportance.olImportanceNormal.ToString()))
                        sRank = "B";
                    else if (afterImportance.Equals(Microsoft.Office.Interop.Outlook.OlImportance.olImportanceLow.ToString()))
                        sRank = "C";

                    // The rank is written as a single MAPI property on the message opened by the
                    // item's entry ID.
                    using (Garviria.Mapi.Message datatemp = (Garviria.Mapi.Message)Connect.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(objTaskItem.EntryID), Garviria.Mapi.AccessFlags.Modify))
                    {
                        Garviria.Data.Row rankRow = new Garviria.Data.Row(new Garviria.Data.ColumnMap(true, Garviria.Mapi.MapiFields.Field_FranklinCovey_A1));
                        rankRow[Garviria.Mapi.MapiFields.Field_FranklinCovey_A1] = sRank;
                        datatemp.UpdateProps(rankRow);
                    }
                }
                Connect.CleanlyReleaseComObject(objTaskItem);
            }
            catch
            {

            }
        }

        #endregion

        #region Grid Events
        /// <summary>
        /// When an editor opens in column 4 of a data row, the cell's current subject is kept in
        /// m_sSubject before the user changes it. A hit on the new-item row returns at once.
        /// </summary>
        private void gridView_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_HitInfo.RowHandle.Equals(GridControl.NewItemRowHandle))
                return;
            if (m_HitInfo.RowHandle >= 0)
            {
                GridView _gridView = sender as GridView;
                if (_gridView.FocusedColumn.AbsoluteIndex.Equals(4))
                {
                    m_sSubject = _gridView.GetRowCellValue(m_HitInfo.RowHandle, _gridView.Columns[4]).ToString();
                }
            }
        }

        /// <summary>
        /// Deletes the focused task from the store and removes its row from the grid. The row
        /// removal is outside the try block, so it runs whether or not the store delete succeeded.
        /// A focused new-item row returns at once.
        /// </summary>
        private void _DeleteTask()
        {
            if (m_GridView.FocusedRowHandle.Equals(GridControl.NewItemRowHandle))
                return;
            TaskItem objTaskItem;
            try
            {
                objTaskItem = folderHelper.GetItemByID(m_GridView.GetRowCellDisplayText(m_GridView.FocusedRowHandle, m_GridView.Columns[6]).ToString()) as TaskItem;
                objTaskItem.Delete();
                Connect.CleanlyReleaseComObject(objTaskItem);
            }
            catch (System.Exception fex)
            {
                Common.ReportErrorToGarviria(fex, "Exception in _DeleteTask");
            }
            m_GridView.DeleteRow(m_GridView.FocusedRowHandle);
        }

        /// <summary>
        /// Clears Constants.bTest on the first resize after it was set, and does nothing else.
        /// </summary>
        private void usrDailyTask_Resize(object sender, EventArgs e)
        {
            if (Constants.bTest)
            {
                Constants.bTest = false;
            }
        }
        #endregion

        #region Custom methods
        /// <summary>
        /// Turns off the focused-row highlight in each day view.
        /// </summary>
        private void ClearSelection()
        {
            this.gridViewSun.OptionsSelection.EnableAppearanceFocusedRow = false;
            this.gridViewMon.OptionsSelection.EnableAppearanceFocusedRow = false;
            this.gridViewTue.OptionsSelection.EnableAppearanceFocusedRow = false;
            this.gridViewWed.OptionsSelection.EnableAppearanceFocusedRow = false;
            this.gridViewThu.OptionsSelection.EnableAppearanceFocusedRow = false;
            this.gridViewFri.OptionsSelection.EnableAppearanceFocusedRow = false;
            this.gridViewSat.OptionsSelection.EnableAppearanceFocusedRow = false;
            this.gridViewMon.OptionsSelection.EnableAppearanceFocusedRow = false;

        }
        #endregion

        #region EditForms
        private void grid_CustomRowCellEditForEditing(object sender, DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventArgs e)
        {
        }
        private void grid_EditorKeyUp(object sender, KeyEventArgs e)
        {
        }

        private void grid_repositoryItemTextEdit_MouseUp(object sender, MouseEventArgs e)
        {
        }
        #endregion

        #region --  '_ EditForms --
        /// <summary>
        /// Cut works on the grid from the last mouse-down. The clipboard is cleared first, so it
        /// ends up empty when nothing is selected. The editor text is rebuilt without the
        /// selection: in "Meeting notes" with start 4 and length 4, "Meet" plus "notes" gives
        /// "Meetnotes". The active editor is cast to TextEdit.
        /// </summary>
        public void tsbCut_Click()
        {
            System.Windows.Forms.Clipboard.Clear();

            GridView _gridView = (GridView)m_Grid.Views[0];
            if (_gridView.FocusedRowHandle >= 0 || _gridView.FocusedRowHandle.Equals(GridControl.NewItemRowHandle))
                if (_gridView.ActiveEditor != null && !((DevExpress.XtraEditors.TextEdit)_gridView.ActiveEditor).SelectedText.Equals(""))
                {
                    System.Windows.Forms.Clipboard.SetText(((DevExpress.XtraEditors.TextEdit)_gridView.ActiveEditor).SelectedText);
                    ((DevExpress.XtraEditors.TextEdit)_gridView.ActiveEditor).Text = ((DevExpress.XtraEditors.TextEdit)_gridView.ActiveEditor).Text.Substring(0, ((DevExpress.XtraEditors.TextEdit)_gridView.ActiveEditor).SelectionStart) + ((DevExpress.XtraEditors.TextEdit)_gridView.ActiveEditor).Text.Substring(((DevExpress.XtraEditors.TextEdit)_gridView.ActiveEditor).SelectionStart + ((DevExpress.XtraEditors.TextEdit)_gridView.ActiveEditor).SelectionLength);
                }
        }

        /// <summary>
        /// Paste finds its grid through ReturnGrid, by the first open editor, rather than through
        /// m_Grid, and returns when no grid is editing.
        /// </summary>
        public void tsbPaste_Click()
        {
            GridControl activeGrid = ReturnGrid();
            if (activeGrid == null)
                return;
            GridView _gridView = (GridView)activeGrid.Views[0];
            if (_gridView.FocusedRowHandle >= 0 || _gridView.FocusedRowHandle.Equals(GridControl.NewItemRowHandle))
                if (_gridView.ActiveEditor != null)
                    ((DevExpress.XtraEditors.TextEdit)_gridView.ActiveEditor).Paste();
        }

        /// <summary>
        /// Copy does not clear the clipboard, so the clipboard is left as it was when no text is
        /// selected.
        /// </summary>
        public void tsbCopy_Click()
        {
            GridView _gridView = (GridView)m_Grid.Views[0];
            if (_gridView.FocusedRowHandle >= 0 || _gridView.FocusedRowHandle.Equals(GridControl.NewItemRowHandle))
                if (_gridView.ActiveEditor != null && ((DevExpress.XtraEditors.TextEdit)_gridView.ActiveEditor).SelectedText != "")
                {
                    System.Windows.Forms.Clipboard.SetText(((DevExpress.XtraEditors.TextEdit)_gridView.ActiveEditor).SelectedText);
                }
        }

        /// <summary>
        /// Runs only after a grid mouse-down has set bClipBoard, and only for a focused data row
        /// (handle 0 or more), then deletes through _DeleteTask.
        /// </summary>
        public void tsbDelete_Click()
        {
            if (Constants.bClipBoard)
            {
                GridView _gridView = (GridView)m_Grid.Views[0];
                if (_gridView.RowCount >= 0 && _gridView.FocusedRowHandle >= 0)
                    _DeleteTask();
            }
        }

        /// <summary>
        /// Checks the day views from Sunday to Saturday and returns the grid of the first one that
        /// has an open editor. It returns null when none is editing.
        /// </summary>
        private GridControl ReturnGrid()
        {
            if (this.gridViewSun.ActiveEditor != null)
            {
                return this.gridControlSun;
            }
            else if (this.gridViewMon.ActiveEditor != null)
            {
                return this.gridControMON;
            }
            else if (this.gridViewTue.ActiveEditor != null)
            {
                return this.gridControlTue;
            }
            else if (this.gridViewWed.ActiveEditor != null)
            {
                return this.gridControlWed;
            }
            else if (this.gridViewThu.ActiveEditor != null)
            {
                return this.gridControlThu;
            }
            else if (this.gridViewFri.ActiveEditor != null)
            {
                return this.gridControlFri;
            }
            else if (this.gridViewSat.ActiveEditor != null)
            {
                return this.gridControlSat;
            }
            else
                return null;
        }

        private void usrDailyTasks_Click(object sender, EventArgs e)
        {
        }

        private void grid_repositoryItemTextEdit_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void grid_repositoryItemTextEdit_MouseEnter(object sender, EventArgs e)
        {
        }
        #endregion
    }
}
