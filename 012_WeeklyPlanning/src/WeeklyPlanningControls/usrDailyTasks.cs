/*
 * Keeps seven day-by-day task grids in a weekly planner in step with Outlook tasks stored through
 * MAPI. Each grid's view name fixes its day as an offset from m_dtStartDate, and that day becomes
 * the start and due date of any task dropped, added or edited there. Row drags start in
 * grid_MouseMove, which records the source grid in m_Grid. grid_DragDrop then either creates or
 * re-dates a task for an item dropped from another panel (strDragItem), or re-dates the dragged
 * rows, and after each change all seven grids are rebound from the store. Rank and subject edits
 * are saved when the cell editor closes, new rows are saved in RowUpdated, and the row style
 * handler paints completion, lateness and priority.
 */
#region Namespaces
using System;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraGrid.Views.Base;
using Microsoft.Office.Interop;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteAddIn;
using OutlookClassLibraries;
using Garviria.Data;
using Garviria.Mapi;
using Microsoft.Office.Interop.Outlook;
#endregion

namespace WeeklyPlanning.WeeklyPlanningControls
{
	/// <summary>
	/// Summary description for usrDailyTasks.
	/// </summary>
	public partial class usrDailyTasks : System.Windows.Forms.UserControl
	{
        /// <summary>
        /// Paints one row, checking in a set order: completion wins (strike-out and complete
        /// colour), then lateness, then a priority colour from the first letter of the rank in
        /// column 3. Example: a row with rank "A2" that is not completed and is due on the grid's
        /// own day gets the high priority colour. The same row due one day before the grid's day
        /// gets the due colour instead.
        /// </summary>
        private void _GridView_rowStyle(object sender, RowStyleEventArgs e)
        {
            GridView view = sender as GridView;
            Color rowColor = Constants.NORMAL_PRIORITY_COLOR;

            // Negative handles (special rows) and handles past the last row get no styling.
            if (e.RowHandle >= 0 && view.RowCount > e.RowHandle)
            {
                // An empty rank is written back as "B", so Substring(0, 1) below has a letter to
                // read and the row shows as normal priority.
                if (view.GetRowCellDisplayText(e.RowHandle, view.Columns[3]).ToString() == "")
                {
                    view.SetRowCellValue(e.RowHandle, view.Columns[3], "B");
                }
                if (view.GetRowCellDisplayText(e.RowHandle, view.Columns[3]).Substring(0, 1).Equals("A"))
                {
                    rowColor = Constants.HIGH_PRIORITY_COLOR;
                }
                else if (view.GetRowCellDisplayText(e.RowHandle, view.Columns[3]).Substring(0, 1).Equals("C"))
                {
                    rowColor = Constants.LOW_PRIORITY_COLOR;
                }

                // Completion comes from column 0 showing "True" or the Status column showing
                // "Completed". The return keeps the lateness and priority colours from overriding
                // it.
                if (view.GetRowCellDisplayText(e.RowHandle, view.Columns[0]).Equals("True") ||
                    view.GetRowCellDisplayText(e.RowHandle, view.Columns["Status"]).Equals("Completed"))
                {
                    e.Appearance.ForeColor = Constants.COMPLETE_TASKS_COLOR;
                    e.Appearance.Font = new Font(e.Appearance.Font, FontStyle.Strikeout);
                    return;
                }

                // Rows with no date in column 1 skip the lateness test and get the priority
                // colour.
                if (!view.GetRowCellDisplayText(e.RowHandle, view.Columns[1]).Equals(""))
                {
                    // Only the date parts are compared. Example: a task in the Thursday grid
                    // (start plus 4 days) with a due date of start plus 3 days is painted as due.
                    if (Common.ManageDate(view.GetRowCellDisplayText(e.RowHandle, view.Columns[1])).Date < _Grid_Default_Date(view).Date)
                    {
                        e.Appearance.ForeColor = Constants.DUE_TASKS_COLOR;
                        return;
                    }
                }
                e.Appearance.ForeColor = rowColor;
            }
        }

        /// <summary>
        /// Maps a grid view's Name to its day: the Sun view is m_dtStartDate itself, and each
        /// following weekday adds one day, up to Sat at plus 6. This day is the date given to new,
        /// dropped and edited tasks and the reference for lateness.
        /// </summary>
        private DateTime _Grid_Default_Date(GridView grdView)
        {
            switch (grdView.Name)
            {
                case "gridViewSun":
                    return m_dtStartDate;
                case "gridViewMon":
                    return m_dtStartDate.AddDays(1);
                case "gridViewTue":
                    return m_dtStartDate.AddDays(2);
                case "gridViewWed":
                    return m_dtStartDate.AddDays(3);
                case "gridViewThu":
                    return m_dtStartDate.AddDays(4);
                case "gridViewFri":
                    return m_dtStartDate.AddDays(5);
                case "gridViewSat":
                    return m_dtStartDate.AddDays(6);
                // An unknown view name shows a message and falls back to m_dtStartDate, so the
                // caller still gets a date.
                default:
                    MessageBox.Show("This function need alteration.");
                    return m_dtStartDate;
            }
        }

        /// <summary>
        /// Each comition :on Drag drop, il korchka activity madhun , ya data gridmadhe sit ahet , aani karr tya dat la new date , new grid and draw.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        #region "On Drag Drop Event"
        private void grid_DragDrop(object sender, DragEventArgs e)
        {
            GridControl grid = sender as GridControl;
            // The drop point arrives in screen coordinates and is converted to the grid's client
            // coordinates before hit testing.
            Point p = grid.PointToClient(new Point(e.X, e.Y));
            GridView view = (GridView)grid.Views[0];
            GridHitInfo hitInfo = view.CalcHitInfo(p);

            #region Cut, Paste,Becket and Drag & Drop
            // A non-empty strDragItem means the drop carries an item from outside this control's
            // own row drag. This branch handles it and returns before the row-move code below
            // runs.
            if (strDragItem.Trim() != "")
            {
                // An empty DAILYTASKENTRY_ID means there is no existing task to move, so a new one
                // is created. It gets the drop grid's day as start and due date, normal
                // importance, and the rank that _ManageTaskRank gives for an empty string.
                if (Constants.DAILYTASKENTRY_ID.ToString() == "")
                {

                    OlImportance nRank = OlImportance.olImportanceNormal;
                    string sTaskRank = _ManageTaskRank("");
                    TaskItem addTask = AddNewWeeklyPlannerDailyTask(false, strDragItem, "Normal", _Grid_Default_Date(view).ToString(), _Grid_Default_Date(view).ToString(), nRank, sTaskRank);
                    // Fills row 0 of the target view: columns 0 and 2 false, column 1 the day, 3
                    // the rank, 4 the subject, 5 the status text converted from the new task's
                    // Status, and 6 its entry ID.
                    view.SetRowCellValue(0, view.Columns[0], false);
                    view.SetRowCellValue(0, view.Columns[1], _Grid_Default_Date(view));
                    view.SetRowCellValue(0, view.Columns[2], false);
                    view.SetRowCellValue(0, view.Columns[3], sTaskRank);
                    view.SetRowCellValue(0, view.Columns[4], strDragItem);
                    view.SetRowCellValue(0, view.Columns[5], Common.GetQuadeLinStatus(addTask.Status.ToString()));
                    view.SetRowCellValue(0, view.Columns[6], addTask.EntryID.ToString());
                    // The TaskItem is a COM object and is released as soon as its values have been
                    // copied into the row.
                    NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(addTask);
                }
                else
                {
                    // Otherwise the stored entry ID names an existing task, which is re-dated to
                    // this grid's day with its completion kept. Clearing the ID afterwards stops a
                    // later drop from moving the same task again.
                    TaskItem _task = folderHelper.GetItemByID(Constants.DAILYTASKENTRY_ID.ToString()) as TaskItem;
                    UpdateWeeklyPlannerDailyTaskDate(Constants.DAILYTASKENTRY_ID.ToString(), _Grid_Default_Date(view), _task.Complete);
                    Constants.DAILYTASKENTRY_ID = "";
                    NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(_task);
                }

                // All seven grids are rebound, since the task may have left another day's grid as
                // well as joined this one.
                _BindDataGrid(m_dtStartDate, gridControlSun);
                _BindDataGrid(m_dtStartDate.AddDays(1), gridControMON);
                _BindDataGrid(m_dtStartDate.AddDays(2), gridControlTue);
                _BindDataGrid(m_dtStartDate.AddDays(3), gridControlWed);
                _BindDataGrid(m_dtStartDate.AddDays(4), gridControlThu);
                _BindDataGrid(m_dtStartDate.AddDays(5), gridControlFri);
                _BindDataGrid(m_dtStartDate.AddDays(6), gridControlSat);
                // strDragFrom names the panel the drop came from ("dailytask", "goals" or
                // "compass") and picks which follow-up call runs. Only the "goals" call receives
                // the drop day.
                if (strDragFrom.Trim().Equals("dailytask"))
                {
                    dataDropedHandlers();
                }
                if (strDragFrom.Trim().Equals("goals"))
                {
                    goalsDropedHandlers(_Grid_Default_Date(view));
                }
                if (strDragFrom.Trim().Equals("compass"))
                {
                    compassDropedHandlers();
                }
                // strDragItem is cleared so that the next drop, unless it sets a new item, takes
                // the row-move path.
                strDragItem = "";
                dailyTaskDropFiredHandlers();

                return;
            }

            #endregion Cut, Paste,Becket and Drag & Drop

            // On the row-move path, m_Grid is the source grid recorded in grid_MouseMove. For each
            // selected row, the task whose entry ID is in field 4 of that row is
            // re-dated to the target day, keeping the completion from field 0, which must be text
            // bool.Parse accepts ("True" or "False"). The selected rows are then deleted from the
            // source view.
            int[] rowHandles = ((GridView)m_Grid.Views[0]).GetSelectedRows();
            for (int row = 0; row < rowHandles.Length; row++)
            {
                DataRowView _DataRowView = ((GridView)m_Grid.Views[0]).GetRow(rowHandles[row]) as DataRowView;
                UpdateWeeklyPlannerDailyTaskDate(_DataRowView[4].ToString(), _Grid_Default_Date(view), bool.Parse(_DataRowView[0].ToString()));
            }
            ((GridView)m_Grid.Views[0]).DeleteSelectedRows();
            // Rebinding after the delete reloads every day from the store, so the moved task
            // reappears in the target grid.
            _BindGrid();
            
        }

        /// <summary>
        /// Moves a task to one day and rewrites its completion fields through MAPI. Start and due
        /// both get dtDueDate's date part, so the time of day is dropped. A null entry ID returns
        /// without any change.
        /// </summary>
        private void UpdateWeeklyPlannerDailyTaskDate(string sEntryID, DateTime dtDueDate, bool bIsComplete)
        {
            Garviria.Mapi.Message msg = null;
            try
            {
                if (sEntryID == null)
                {
                    return;
                }
                
                // Opens the message with modify access, using the entry ID converted from its
                // string form to bytes.
                msg = (Garviria.Mapi.Message)(NordeRixSuiteAddIn.Connect.MessageStore.OpenEntry(NordeRixSuiteAddIn.HelperClasses.OutlookHelper.GetByteEntryID(sEntryID),
                    AccessFlags.MapiModify));
                // Fetches the task's date and completion properties into a Row, whose values are
                // then overwritten and saved with UpdateProps.
                Row r = msg.GetProps(new ColumnMap(true, MapiFields.Field_Task_DateStart, MapiFields.Field_Task_DateDue, MapiFields.Field_Task_Completed,
                    MapiFields.Field_Task_DateTimeCompleted, MapiFields.Field_Task_FractionComplete));
                r[MapiFields.Field_Task_DateStart] = dtDueDate.Date;
                r[MapiFields.Field_Task_DateDue] = dtDueDate.Date;
                r[MapiFields.Field_Task_Completed] = bIsComplete;
                // A complete task gets fraction 1.0, today as its completed date and status 2
                // (OlTaskStatus complete). Otherwise it gets fraction 0.0, the library's null date
                // and status 0 (not started), so an incomplete task that is moved also has its
                // progress set to zero.
                if (bIsComplete)
                {
                    r[Garviria.Mapi.MapiFields.Field_Task_FractionComplete] = 1.0;
                    NordeRixSuiteAddIn.HelperClasses.OutlookHelper.SetTaskDateCompleted(ref r, DateTime.Today);
                    r[Garviria.Mapi.MapiFields.Field_Task_Status] = 2;
                }
                else
                {
                     r[Garviria.Mapi.MapiFields.Field_Task_FractionComplete] = 0.0;
                    NordeRixSuiteAddIn.HelperClasses.OutlookHelper.SetTaskDateCompleted(ref r, OutlookClassLibraries.Constants.NULL_DATE);
                    r[Garviria.Mapi.MapiFields.Field_Task_Status] =0;
                }
                msg.UpdateProps(r, Garviria.Mapi.MapiFields.Flags_Save);
            }
            catch (System.Exception ex)
            {
                // Errors are reported and swallowed, so callers carry on and rebind the grids
                // whether or not the save succeeded.
                Common.ReportErrorToGarviria(ex, "Exception in UpdateWeeklyPlannerDailyTaskDate");
            }
            finally
            {
                if (msg != null)
                    msg.Dispose();
            }
        }

        /// <summary>
        /// Needed to get the row key values id and then please proceed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private int GetDragObject(object sender, IDataObject data)
        {
            // Reads the row-drag payload built in grid_MouseMove, {row handle, source grid}. Data
            // with no object[] payload gives 0, a payload whose first item is not an int gives -1,
            // and otherwise the result is the dragged row handle.
            object[] items = data.GetData(typeof(object[])) as object[];
            if (items == null)
                return 0;
            if (items[0] is int)
                return (int)items[0];
            return -1;
        }

        
        /// <summary>
        /// Cut and paste and Drag & Drop 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void grid_MouseMove(object sender, MouseEventArgs e)
        {
            // Starts a row drag once the mouse, with the left button down, leaves a drag-size
            // rectangle centred on m_HitInfo's hit point, and only if that point was on a row.
            // Example: with a 4x4 drag size the rectangle reaches 2 pixels either side of the hit
            // point, so moving 3 pixels starts the drag and moving 1 does not.
            grdMouseMove = sender as GridControl;
            if (m_HitInfo == null)
                return;
            if (e.Button.Equals(System.Windows.Forms.MouseButtons.Left))
            {
                Rectangle dragRect = new Rectangle(new Point(m_HitInfo.HitPoint.X - SystemInformation.DragSize.Width / 2,
                    m_HitInfo.HitPoint.Y - SystemInformation.DragSize.Height / 2), SystemInformation.DragSize);
                if (!dragRect.Contains(new Point(e.X, e.Y)) && m_HitInfo.InRow)
                {
                    // m_Grid records the source grid for grid_DragDrop's row-move path.
                    m_Grid = grdMouseMove;
                    grdMouseMove.DoDragDrop(new object[] { m_HitInfo.RowHandle, grdMouseMove }, System.Windows.Forms.DragDropEffects.All);
                }
            }
        }

        
        /// <summary>
        /// Chooses the drag effect. Bit 8 of KeyState is the Ctrl key, which turns Move into Copy
        /// when over a row other than the dragged one, or over the invalid row handle. Every other
        /// position shows Move. Data with no object[] payload counts as row handle 0 here.
        /// </summary>
        private void grid_DragOver(object sender, DragEventArgs e)
        {
            GridControl grid = sender as GridControl;
            GridView view = (GridView)grid.Views[0];
            Point p = grid.PointToClient(new Point(e.X, e.Y));
            GridHitInfo hitInfo = view.CalcHitInfo(p);
            int nDragObject = GetDragObject(grid, e.Data);
            if (hitInfo.InRow && nDragObject >= 0 && nDragObject != hitInfo.RowHandle)
            {
                e.Effect = (e.KeyState & 8) != 0 ? System.Windows.Forms.DragDropEffects.Copy : System.Windows.Forms.DragDropEffects.Move;
            }
            else if (hitInfo.RowHandle.Equals(GridControl.InvalidRowHandle))
            {
                e.Effect = (e.KeyState & 8) != 0 ? System.Windows.Forms.DragDropEffects.Copy : System.Windows.Forms.DragDropEffects.Move;
            }
            else
                e.Effect = System.Windows.Forms.DragDropEffects.Move;
        }

        #endregion "On Drag Drop Event"

        #region "Event Focused Row Chage And Check Status"

        /// <summary>
        /// Runs when a cell editor closes and saves the edited rank (column 3) or subject (column
        /// 4) to the task whose entry ID is in column 6. The new item row returns at once, because
        /// new rows are saved in _GridView_RowUpdated instead.
        /// </summary>
        private void gridView_HiddenEditor(object sender, EventArgs e)
        {
            GridView view = sender as GridView;
            if (view.FocusedRowHandle.Equals(DevExpress.XtraGrid.GridControl.NewItemRowHandle))
            {
                return;
            }
            int focCol = view.FocusedColumn.AbsoluteIndex;
            if (focCol.Equals(3))
            {
                // The typed rank is normalised by _ManageTaskRank and written back. Its first
                // letter sets importance: A is high, C is low, anything else is normal. Example:
                // rank "C1" saves as low importance.
                string sRank = view.GetRowCellDisplayText(view.FocusedRowHandle, view.Columns[3]).ToString();
                sRank = _ManageTaskRank(sRank);
                int nRow = view.FocusedRowHandle;
                view.SetRowCellValue(nRow, view.Columns[3], sRank);
                OlImportance nRank = OlImportance.olImportanceNormal;
                if (sRank.Substring(0, 1).Equals("A"))
                {
                    nRank = OlImportance.olImportanceHigh;
                }
                else if (sRank.Substring(0, 1).Equals("C"))
                {
                    nRank = OlImportance.olImportanceLow;
                }
                // An empty completion cell becomes false, so the bool.Parse calls below have
                // "False" to read.
                if (view.GetRowCellDisplayText(nRow, view.Columns[0]).ToString() == "")
                {
                    view.SetRowCellValue(nRow, view.Columns[0], false);
                }
                // m_IsClick picks which rank is saved: m_sRankText when it is set, otherwise the
                // normalised cell value.
                if (m_IsClick)
                {
                    UpdateTask(view.GetRowCellDisplayText(nRow, view.Columns[6]).ToString(), nRank, view.GetRowCellDisplayText(nRow, view.Columns[4]).ToString(),
                     bool.Parse(view.GetRowCellDisplayText(nRow, view.Columns[0]).ToString()), Common.TaskStatus(view.GetRowCellDisplayText(nRow, view.Columns[5]).ToString()), m_sRankText, _Grid_Default_Date(view));
                }
                else
                {
                    UpdateTask(view.GetRowCellDisplayText(nRow, view.Columns[6]).ToString(), nRank, view.GetRowCellDisplayText(nRow, view.Columns[4]).ToString(),
                     bool.Parse(view.GetRowCellDisplayText(nRow, view.Columns[0]).ToString()), Common.TaskStatus(view.GetRowCellDisplayText(nRow, view.Columns[5]).ToString()), sRank, _Grid_Default_Date(view));
                }
            }
            else if (view.FocusedColumn.AbsoluteIndex.Equals(4))
            {
                int nRow = view.FocusedRowHandle;
                // A blank subject brings up a prompt. Cancel deletes the task from the store and
                // removes its row, while OK puts back m_sSubject.
                if (view.GetRowCellDisplayText(nRow, view.Columns[4]).ToString().Trim().Equals(""))
                {
                    if (MessageBox.Show("There are details associated with this task. Press OK to enter the subject", "Delete Confirmation", System.Windows.Forms.MessageBoxButtons.OKCancel).Equals(System.Windows.Forms.DialogResult.Cancel))
                    {
                        TaskItem _Task = folderHelper.GetItemByID(view.GetRowCellDisplayText(nRow, view.Columns[6]).ToString()) as TaskItem;
                        _Task.Delete();
                        NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(_Task);
                        view.DeleteRow(nRow);
                    }
                    else
                    {
                        view.SetRowCellValue(nRow, view.Columns[4], m_sSubject);
                    }
                }
                else
                {
                    OlImportance nRank = OlImportance.olImportanceNormal;
                    string sRank = view.GetRowCellDisplayText(view.FocusedRowHandle, view.Columns[3]).ToString();
                    // Importance is recomputed from the rank cell as above. Substring(0, 1) needs
                    // a non-empty rank, which the row style handler supplies by writing "B" into
                    // empty rank cells when it paints a row.
                    if (sRank.Substring(0, 1).Equals("A"))
                    {
                        nRank = OlImportance.olImportanceHigh;
                    }
                    else if (sRank.Substring(0, 1).Equals("C"))
                    {
                        nRank = OlImportance.olImportanceLow;
                    }
                    nRow = view.FocusedRowHandle;
                    // With m_IsClick set, the subject saved is m_sSubjectText rather than the cell
                    // text.
                    if (m_IsClick)
                    {
                        UpdateTask(view.GetRowCellDisplayText(nRow, view.Columns[6]).ToString(), nRank, m_sSubjectText,
                     bool.Parse(view.GetRowCellDisplayText(nRow, view.Columns[0]).ToString()), Common.TaskStatus(view.GetRowCellDisplayText(nRow, view.Columns[5]).ToString()), sRank, _Grid_Default_Date(view));
                    }
                    else
                    {
                        UpdateTask(view.GetRowCellDisplayText(nRow, view.Columns[6]).ToString(), nRank, view.GetRowCellDisplayText(nRow, view.Columns[4]).ToString(),
                     bool.Parse(view.GetRowCellDisplayText(nRow, view.Columns[0]).ToString()), Common.TaskStatus(view.GetRowCellDisplayText(nRow, view.Columns[5]).ToString()), sRank, _Grid_Default_Date(view));
                    }
                }
            }
            // Rebinds and forces a layout pass so the colours reflect the saved rank or
            // completion.
            _BindGrid();
            view.LayoutChanged();
        }

        /// <summary>
        /// Writes a task's status, importance, completion, message class, subject and rank fields
        /// in one UpdateProps call. The Row is built new here rather than read from the store, so
        /// only these columns are written. A null entry ID returns early.
        /// </summary>
        private void UpdateTask(string sEntryID, OlImportance taskImportance, string sSubject, bool IsComplete, OlTaskStatus taskStatus, string sRank, DateTime dtDueDate)
        {
            Garviria.Mapi.Message msg = null;
            try
            {
                if (sEntryID == null)
                {
                    return;
                }
                msg = (Garviria.Mapi.Message)(NordeRixSuiteAddIn.Connect.MessageStore.OpenEntry(NordeRixSuiteAddIn.HelperClasses.OutlookHelper.GetByteEntryID(sEntryID),
                    AccessFlags.MapiModify));
                Row r = new Row(new ColumnMap(true, MapiFields.Field_Task_Status, MapiFields.Field_PR_IMPORTANCE, MapiFields.Field_Task_Completed,
                    MapiFields.Field_PR_MESSAGE_CLASS, MapiFields.Field_PR_SUBJECT, MapiFields.Field_QuadeLin_A1,MapiFields.Field_Task_FractionComplete));
                // taskStatus is written first, but the completion branch below then sets status to
                // 2 or 0 in every case.
                r[MapiFields.Field_Task_Status] = taskStatus;
                r[MapiFields.Field_PR_IMPORTANCE] = taskImportance;
                r[MapiFields.Field_Task_Completed] = IsComplete;
                if (IsComplete)
                {
                    r[Garviria.Mapi.MapiFields.Field_Task_FractionComplete] = 1.0;
                    NordeRixSuiteAddIn.HelperClasses.OutlookHelper.SetTaskDateCompleted(ref r, DateTime.Today);
                    r[Garviria.Mapi.MapiFields.Field_Task_Status] = 2;
                }
                else
                {
                    r[Garviria.Mapi.MapiFields.Field_Task_FractionComplete] = 0.0;
                    NordeRixSuiteAddIn.HelperClasses.OutlookHelper.SetTaskDateCompleted(ref r, OutlookClassLibraries.Constants.NULL_DATE);
                    r[Garviria.Mapi.MapiFields.Field_Task_Status] =0;
                }
                // The message class is set to "IPM.Task", the Outlook task class, and the rank is
                // stored in Field_QuadeLin_A1.
                r[MapiFields.Field_PR_MESSAGE_CLASS] = "IPM.Task";
                r[MapiFields.Field_PR_SUBJECT] = sSubject;
                r[MapiFields.Field_QuadeLin_A1] = sRank;
                msg.UpdateProps(r, Garviria.Mapi.MapiFields.Flags_Save);
            }
            catch (System.Exception ex)
            {
                // Failures are reported and swallowed, as in the date update.
                Common.ReportErrorToGarviria(ex, "Exception in Update Task");
            }
            finally
            {
                if (msg != null)
                    msg.Dispose();
            }
        }

        #endregion full row

        private void CheckEdit_CheckedChanged(object sender, EventArgs e)
        {
        }

        #region New Row Chage

        /// <summary>
        /// Marks that the next RowUpdated comes from the new item row, so that only that update
        /// creates a task.
        /// </summary>
        private void gridView_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            m_bIsNewRow = true;
        }

        /// <summary>
        /// Creates a task from a finished new row. The flag is cleared first so that later edits to
        /// ordinary rows are not saved as new tasks.
        /// </summary>
        private void _GridView_RowUpdated(object sender, RowObjectEventArgs e)
        {
            if (m_bIsNewRow)
            {
                GridView view = sender as GridView;
                m_bIsNewRow = false;
                string sRank = _ManageTaskRank(view.GetRowCellDisplayText(view.FocusedRowHandle, view.Columns[3]).ToString());
                int nRow = view.FocusedRowHandle;
                OlImportance nRank = OlImportance.olImportanceNormal;
                if (sRank.Substring(0, 1).Equals("A"))
                {
                    nRank = OlImportance.olImportanceHigh;
                }
                else if (sRank.Substring(0, 1).Equals("C"))
                {
                    nRank = OlImportance.olImportanceLow;
                }
                string sSuject = view.GetRowCellDisplayText(nRow, view.Columns[4]).ToString();
                if (sSuject.Equals(""))
                {
                    sSuject = "";
                }
                // A "Checked" display text in column 2 marks the new task complete with status
                // text "Complete". Anything else gives an unchecked task with an empty status.
                string sStatus = view.GetRowCellDisplayText(nRow, view.Columns[2]).ToString();
                sStatus = sStatus.Equals("Checked") ? "Complete" : "";
                bool sIsChecked = false;
                if (view.GetRowCellDisplayText(nRow, view.Columns[2]).ToString().Equals("Checked"))
                {
                    sIsChecked = true;
                }
                // A new row with no subject is removed without creating a task.
                if (sSuject.Equals(""))
                {
                    view.DeleteRow(nRow);
                    return;
                }
                // The new task's start and due dates are the grid's day as a short date string.
                // Rebinding all seven grids then replaces the typed row with the stored task.
                AddNewWeeklyPlannerDailyTask(sIsChecked, sSuject, sStatus, _Grid_Default_Date(view).ToShortDateString(), _Grid_Default_Date(view).ToShortDateString(), nRank, sRank);
                _BindDataGrid(m_dtStartDate, gridControlSun);
                _BindDataGrid(m_dtStartDate.AddDays(1), gridControMON);
                _BindDataGrid(m_dtStartDate.AddDays(2), gridControlTue);
                _BindDataGrid(m_dtStartDate.AddDays(3), gridControlWed);
                _BindDataGrid(m_dtStartDate.AddDays(4), gridControlThu);
                _BindDataGrid(m_dtStartDate.AddDays(5), gridControlFri);
                _BindDataGrid(m_dtStartDate.AddDays(6), gridControlSat);
            }
        }
        #endregion full row
    }
}
