/*
 * Keeps three task grids in step with Outlook. _GetTasks loads three tables with the same columns
 * from Outlook and binds them; after that, edits and drag-and-drop change only those in-memory
 * tables and raise the shared isChanged flag. A mouse-down stores its hit point in m_HitInfo, a
 * mouse-move turns it into a drag and records the source grid in m_Grid, and the drop handler
 * rebuilds the target table with new rank strings and removes moved rows from the source. Actions
 * queued in Constants.tempDataSet reach Outlook only through _SaveUpdateInfoBackToOutLook, either
 * at once when bSavedClick is set or after a confirmation; the queue is then cleared and the grids
 * refreshed. The drop code relies on the column positions fixed by _CreateDataTableColumns.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using OutlookClassLibraries;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

using WeeklyPlanning;
using DevExpress.XtraGrid.Localization;
using DevExpress.XtraGrid.Columns;
using NordeRixSuiteAddIn;

namespace QuickPrioritize
{
    public partial class frmQuickPrioritize : Form
    {
        /// <summary>
        /// Save tasks back to Outlook
        /// </summary>
        private void _SaveUpdateInfoBackToOutLook()
        {
            // Errors here are caught and reported. If an Outlook call throws,
            // later actions are not applied and the clearing loops are never reached.
            try
            {
                // Nothing happens unless the grids were edited or tempDataSet holds more than two
                // rows; with no edit flag and two or fewer rows the call returns without effect.
                if (isChanged || Constants.tempDataSet.Rows.Count > 2)
                {
                    // bSavedClick selects the direct path, which applies the queued actions with
                    // no dialog and clears the flag at the end, so the next call takes the
                    // confirming path.
                    if (bSavedClick == true)
                    {
                        // Actions are applied grouped by type, in the order delete, reschedule,
                        // complete, move; each Select filters the queue on its Action column.
                        foreach (DataRow selectedRow in Constants.tempDataSet.Select("Action='Delete'"))
                        {
                            OutLook.DeleteTaskItems(selectedRow["Item"].ToString());
                        }

                        // For reschedules, column 5 is compared with grid names: gridBTask gives
                        // Normal importance, gridCTask gives Low, and any other value, including
                        // gridATask's name, stays High.
                        DataRow[] rows = Constants.tempDataSet.Select("Action='ChangeTaskDate'");
                        for (int i = 0; i < rows.Length; i++)
                        {
                            Microsoft.Office.Interop.Outlook.OlImportance i_Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceHigh;
                            if (rows[i][5].ToString().Equals(gridBTask.Name.ToString()))
                            {
                                i_Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceNormal;
                            }
                            else if (rows[i][5].ToString().Equals(gridCTask.Name.ToString()))
                            {
                                i_Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceLow;
                            }
                            // Columns are used by position: 1 is parsed as a bool, 4 goes through
                            // Common.ManageDate and 7 through Common.TaskStatus. Convert.ToBoolean
                            // throws on text other than True or False, which ends the whole save
                            // in the catch.
                            OutLook.ChangeTaskDate(rows[i][0].ToString(), Convert.ToBoolean(rows[i][1].ToString()), Common.ManageDate(rows[i][4].ToString()), i_Importance, rows[i][6].ToString(), Common.TaskStatus(rows[i][7].ToString()), rows[i][8].ToString(), rows[i][9].ToString(), rows[i][10].ToString(), false);
                        }

                        // Completions pick importance differently: by the first letter of column 8
                        // instead of a grid name, so a value starting with "B" gives Normal, "C"
                        // gives Low, anything else High.
                        rows = Constants.tempDataSet.Select("Action='MarkComplete'");
                        for (int i = 0; i < rows.Length; i++)
                        {
                            Microsoft.Office.Interop.Outlook.OlImportance i_Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceHigh;
                            if (rows[i][8].ToString().StartsWith("B"))
                            {
                                i_Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceNormal;
                            }
                            else if (rows[i][8].ToString().StartsWith("C"))
                            {
                                i_Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceLow;
                            }
                            // The bool argument is always true and the status always
                            // olTaskComplete, whatever the row holds.
                            OutLook.UpdateTask(rows[i][0].ToString(), i_Importance, rows[i][6].ToString(), Convert.ToBoolean("True"), Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskComplete, rows[i][8].ToString(), rows[i][9].ToString(), rows[i][10].ToString(), Common.ManageDate(rows[i][4].ToString()));
                        }

                        // Moves use the same grid-name rule for importance as reschedules.
                        rows = Constants.tempDataSet.Select("Action='MoveTaskToMasterTask'");
                        for (int i = 0; i < rows.Length; i++)
                        {
                            Microsoft.Office.Interop.Outlook.OlImportance i_Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceHigh;
                            if (rows[i][5].ToString().Equals(gridBTask.Name.ToString()))
                            {
                                i_Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceNormal;
                            }
                            else if (rows[i][5].ToString().Equals(gridCTask.Name.ToString()))
                            {
                                i_Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceLow;
                            }

                            OutLook.MoveTaskToMasterTask(rows[i][0].ToString(), i_Importance, rows[i][6].ToString(), Convert.ToBoolean(rows[i][1].ToString()), Common.TaskStatus(rows[i][7].ToString()), rows[i][8].ToString(), rows[i][9].ToString(), rows[i][10].ToString());
                        }

                        // Applied rows of the four handled actions are deleted from the queue. i
                        // is stepped back after each Delete so the same position is checked again,
                        // and rows with any other Action value stay.
                        for (int i = 0; i < Constants.tempDataSet.Rows.Count; i++)
                        {
                            if (Constants.tempDataSet.Rows[i]["Action"].ToString().Equals("MoveTaskToMasterTask"))
                            {
                                Constants.tempDataSet.Rows[i].Delete();
                                i--;
                            }
                            else if (Constants.tempDataSet.Rows[i]["Action"].ToString().Equals("ChangeTaskDate"))
                            {
                                Constants.tempDataSet.Rows[i].Delete();
                                i--;
                            }
                            else if (Constants.tempDataSet.Rows[i]["Action"].ToString().Equals("Delete"))
                            {
                                Constants.tempDataSet.Rows[i].Delete();
                                i--;
                            }
                            else if (Constants.tempDataSet.Rows[i]["Action"].ToString().Equals("MarkComplete"))
                            {
                                Constants.tempDataSet.Rows[i].Delete();
                                i--;
                            }
                        }
                        // Each grid is refreshed with the importance Common.GetGridImportance
                        // derives from it, so the views reflect what was just written.
                        _UpdateGrid(gridViewA, Common.GetGridImportance(gridATask));
                        _UpdateGrid(gridViewB, Common.GetGridImportance(gridBTask));
                        _UpdateGrid(gridViewC, Common.GetGridImportance(gridCTask));

                        bSavedClick = false;
                    }
                    else
                    {
                        // While bStart is true the confirming path is skipped entirely, leaving
                        // isChanged and the queue untouched.
                        if (bStart == false)
                        {
                            frmMsgBox frmMsgBox;
                            // The user is asked through frmMsgBox only when QpSupressSetting
                            // returns false. The answer is then read from
                            // Constants.bSaveDialogueResult, which this method itself sets only in
                            // the suppressed case.
                            if (OutLook.QpSupressSetting().Equals(false))
                            {
                                frmMsgBox = new frmMsgBox();
                                frmMsgBox.ShowDialog();
                                frmMsgBox.Dispose();
                            }
                            else
                            {
                                // With the prompt suppressed, the save counts as confirmed.
                                Constants.bSaveDialogueResult = true;
                            }
                            if (Constants.bSaveDialogueResult == true)
                            {
                                // This write-back sequence mirrors the direct path step for step,
                                // so a change to one belongs in the other.
                                foreach (DataRow selectedRow in Constants.tempDataSet.Select("Action='Delete'"))
                                {
                                    OutLook.DeleteTaskItems(selectedRow["Item"].ToString());
                                }

                                DataRow[] rows = Constants.tempDataSet.Select("Action='ChangeTaskDate'");
                                for (int i = 0; i < rows.Length; i++)
                                {
                                    Microsoft.Office.Interop.Outlook.OlImportance i_Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceHigh;
                                    if (rows[i][5].ToString().Equals(gridBTask.Name.ToString()))
                                    {
                                        i_Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceNormal;
                                    }
                                    else if (rows[i][5].ToString().Equals(gridCTask.Name.ToString()))
                                    {
                                        i_Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceLow;
                                    }
                                    OutLook.ChangeTaskDate(rows[i][0].ToString(), Convert.ToBoolean(rows[i][1].ToString()), Common.ManageDate(rows[i][4].ToString()), i_Importance, rows[i][6].ToString(), Common.TaskStatus(rows[i][7].ToString()), rows[i][8].ToString(), rows[i][9].ToString(), rows[i][10].ToString(), false);
                                }

                                rows = Constants.tempDataSet.Select("Action='MarkComplete'");
                                for (int i = 0; i < rows.Length; i++)
                                {
                                    Microsoft.Office.Interop.Outlook.OlImportance i_Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceHigh;
                                    if (rows[i][8].ToString().StartsWith("B"))
                                    {
                                        i_Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceNormal;
                                    }
                                    else if (rows[i][8].ToString().StartsWith("C"))
                                    {
                                        i_Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceLow;
                                    }
                                    OutLook.UpdateTask(rows[i][0].ToString(), i_Importance, rows[i][6].ToString(), Convert.ToBoolean("True"), Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskComplete, rows[i][8].ToString(), rows[i][9].ToString(), rows[i][10].ToString(), Common.ManageDate(rows[i][4].ToString()));
                                }

                                rows = Constants.tempDataSet.Select("Action='MoveTaskToMasterTask'");
                                for (int i = 0; i < rows.Length; i++)
                                {
                                    Microsoft.Office.Interop.Outlook.OlImportance i_Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceHigh;
                                    if (rows[i][5].ToString().Equals(gridBTask.Name.ToString()))
                                    {
                                        i_Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceNormal;
                                    }
                                    else if (rows[i][5].ToString().Equals(gridCTask.Name.ToString()))
                                    {
                                        i_Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceLow;
                                    }

                                    OutLook.MoveTaskToMasterTask(rows[i][0].ToString(), i_Importance, rows[i][6].ToString(), Convert.ToBoolean(rows[i][1].ToString()), Common.TaskStatus(rows[i][7].ToString()), rows[i][8].ToString(), rows[i][9].ToString(), rows[i][10].ToString());
                                }

                                for (int i = 0; i < Constants.tempDataSet.Rows.Count; i++)
                                {
                                    if (Constants.tempDataSet.Rows[i]["Action"].ToString().Equals("MoveTaskToMasterTask"))
                                    {
                                        Constants.tempDataSet.Rows[i].Delete();
                                        i--;
                                    }
                                    else if (Constants.tempDataSet.Rows[i]["Action"].ToString().Equals("ChangeTaskDate"))
                                    {
                                        Constants.tempDataSet.Rows[i].Delete();
                                        i--;
                                    }
                                    else if (Constants.tempDataSet.Rows[i]["Action"].ToString().Equals("Delete"))
                                    {
                                        Constants.tempDataSet.Rows[i].Delete();
                                        i--;
                                    }
                                    else if (Constants.tempDataSet.Rows[i]["Action"].ToString().Equals("MarkComplete"))
                                    {
                                        Constants.tempDataSet.Rows[i].Delete();
                                        i--;
                                    }
                                }
                                _UpdateGrid(gridViewA, Common.GetGridImportance(gridATask));
                                _UpdateGrid(gridViewB, Common.GetGridImportance(gridBTask));
                                _UpdateGrid(gridViewC, Common.GetGridImportance(gridCTask));

                            }
                            else
                            {
                                // Declined: the queued actions are dropped without touching
                                // Outlook, and no grid is refreshed, so the in-memory edits stay
                                // on screen.
                                for (int i = 0; i < Constants.tempDataSet.Rows.Count; i++)
                                {
                                    if (Constants.tempDataSet.Rows[i]["Action"].ToString().Equals("MoveTaskToMasterTask"))
                                    {
                                        Constants.tempDataSet.Rows[i].Delete();
                                        i--;
                                    }
                                    else if (Constants.tempDataSet.Rows[i]["Action"].ToString().Equals("ChangeTaskDate"))
                                    {
                                        Constants.tempDataSet.Rows[i].Delete();
                                        i--;
                                    }
                                    else if (Constants.tempDataSet.Rows[i]["Action"].ToString().Equals("Delete"))
                                    {
                                        Constants.tempDataSet.Rows[i].Delete();
                                        i--;
                                    }
                                    else if (Constants.tempDataSet.Rows[i]["Action"].ToString().Equals("MarkComplete"))
                                    {
                                        Constants.tempDataSet.Rows[i].Delete();
                                        i--;
                                    }
                                }
                            }
                            // Reached after either answer, so the change flag is reset whether or
                            // not anything was written; the calendar control then gets the plan
                            // calendar's current date.
                            isChanged = false;

                            usrCalendar1.ChangeDateAndColor = this.planCalendar.CurrentDate;
                        }
                    }
                } 
            }
            catch (Exception ex)
            {
                Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/_SaveUpdateInfoBackToOutLook");
            }
        }

        /// <summary>
        /// Get all Tasks for Programs to show
        /// </summary>
        private void _GetTasks()
        {
            // Loads tasks for the plan calendar's current date into three new tables and rebinds
            // the grids, which replaces any unsaved in-memory ordering.
            try
            {
                DataTable dtHigh = new DataTable();
                DataTable dtNormal = new DataTable();
                DataTable dtLow = new DataTable();

                // All three tables get the same column layout, which the drag-drop code reads by
                // position.
                _CreateDataTableColumns(dtHigh);
                _CreateDataTableColumns(dtNormal);
                _CreateDataTableColumns(dtLow);

                // The first argument to GetOutlookTask is true only while the add box still shows
                // its placeholder text; once anything else is typed it is false.
                if (textBoxAddATask.Text == "Click here to add a new Master Task")
                {
                    OutLook.GetOutlookTask(true, dtHigh, dtNormal, dtLow, this.planCalendar.CurrentDate.Date);
                }
                else
                {
                    OutLook.GetOutlookTask(false, dtHigh, dtNormal, dtLow, this.planCalendar.CurrentDate.Date);
                }

                // Tables bind in a fixed order: the first to grid A, the second to B, the third to
                // C.
                this.gridATask.DataSource = dtHigh;
                this.gridBTask.DataSource = dtNormal;
                this.gridCTask.DataSource = dtLow;
                _FillProjectCombo();               

                // Sorting by PriorityRank sets the row order that the drop handler walks by row
                // handle.
                this.gridViewA.Columns["PriorityRank"].SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
                this.gridViewB.Columns["PriorityRank"].SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
                this.gridViewC.Columns["PriorityRank"].SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;

                // ArrangeRankInGrid runs on each grid only after its sort is applied.
                ArrangeRankInGrid(this.gridATask);
                ArrangeRankInGrid(this.gridBTask);
                ArrangeRankInGrid(this.gridCTask);

                // Selection is cleared so no row starts out among the selected rows that a drag or
                // the delete menu acts on.
                this.gridViewA.ClearSelection();
                this.gridViewB.ClearSelection();
                this.gridViewC.ClearSelection();
                
            }
            catch (Exception ex)
            {
                Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/_GetTasks");
            }
        }
        /// <summary>
        /// Rebuilds the three project lists. They are always cleared first, so when
        /// m_hideProjectColumn is set they stay empty.
        /// </summary>
        private void _FillProjectCombo()
        {
            try
            {
                ProjectComboBoxA.Items.Clear();
                ProjectComboBoxB.Items.Clear();
                ProjectComboBoxC.Items.Clear();

                if (!m_hideProjectColumn)
                {
                    // m_dtProjects is refreshed together with the lists, while the list entries
                    // come from FillProjectsComboCell.
                    m_dtProjects = Common.Project_ComboCell();

                    ArrayList colProjects = Common.FillProjectsComboCell();
                    // A blank entry goes first in each list so a task can have no project; project
                    // names follow only if any were returned.
                    ProjectComboBoxA.Items.Add(string.Empty);
                    ProjectComboBoxB.Items.Add(string.Empty);
                    ProjectComboBoxC.Items.Add(string.Empty);

                    if (colProjects.Count > 0)
                    {
                        ProjectComboBoxA.Items.AddRange(colProjects.ToArray());
                        ProjectComboBoxB.Items.AddRange(colProjects.ToArray());
                        ProjectComboBoxC.Items.AddRange(colProjects.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/_FillProject_toComboBoxA_B_C");
            }
        }       

        /// <summary>
        /// Creates a datatable with columns
        /// </summary>
        /// <param name="dt">Data Table</param>
        private void _CreateDataTableColumns(DataTable dt)
        {
            // Column order matters, because the drop handler writes PriorityRank as index 1.
            // Calling this on a table that already has these columns
            // throws on the duplicate name, and the error is reported with the table left partly
            // built.
            try
            {
                dt.Columns.Add("Status", typeof(bool));
                dt.Columns.Add("PriorityRank", typeof(string));
                dt.Columns.Add("Subject", typeof(string));
                dt.Columns.Add("Rank", typeof(string));
                dt.Columns.Add("IsChanged", typeof(bool));
                dt.Columns.Add("ItemRank", typeof(string));

                dt.Columns.Add("DueDate", typeof(string));
                dt.Columns.Add("IsCompleted", typeof(string));
                dt.Columns.Add("Project", typeof(string));

                dt.Columns.Add("ProjId", typeof(string));
                dt.Columns.Add("Categories", typeof(string));
            }
            catch (Exception ex)
            {
                Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/_CreateDataTableColumns");
            }
        }

        /// <summary>
        /// when we change a grids value then it creates an update
        /// </summary>
        /// <param name="gridView">Passing value of gridView</param>
        /// <param name="e">event args coming from Grid</param>
        private void _GridViewCellValueChanging(GridView gridView, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            try
            {
                // Any edit marks the form changed and sets the row's IsChanged cell, whatever
                // column was edited.
                isChanged = true;
                gridView.SetRowCellValue(e.RowHandle, gridView.Columns["IsChanged"], true);
                // Status and Rank are kept in step: ticking Status or choosing "Completed" in Rank
                // puts both into the completed state.
                if ((e.Column.FieldName.Equals("Status") && e.Value.ToString().Equals("True")) || (e.Column.FieldName.Equals("Rank") && e.Value.ToString().Equals("Completed")))
                {
                    gridView.SetRowCellValue(e.RowHandle, gridView.Columns["Rank"], "Completed");
                    gridView.SetRowCellValue(e.RowHandle, gridView.Columns["Status"], true);
                    // LayoutChanged redraws the view so the row style handler re-evaluates colour
                    // and strike-out for the row.
                    gridView.LayoutChanged();
                }
                else if ((e.Column.FieldName.Equals("Status") && e.Value.ToString().Equals("False")) || (e.Column.FieldName.Equals("Rank") && e.Value.ToString() != "Completed"))
                {
                    gridView.SetRowCellValue(e.RowHandle, gridView.Columns["Rank"], "Normal");
                    gridView.SetRowCellValue(e.RowHandle, gridView.Columns["Status"], false);
                    gridView.LayoutChanged();
                }
            }
            catch (Exception ex)
            {
                Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/_GridViewCellValueChanging");
            }
        }

        /// <summary>
        /// function to color code the grids according to the due and other dates and tasks categories
        /// </summary>
        /// <param name="gridView">Passing value of gridView</param>
        /// <param name="e">event args coming from Grid</param>
        /// <param name="rowColor">Color decided by the programmer depending upon his/her choice</param>
        private void _GridView_RowStyle(GridView gridView, DevExpress.XtraGrid.Views.Grid.RowStyleEventArgs e, System.Drawing.Color rowColor)
        {
            try
            {
                // Only real data rows are styled: negative handles and handles at or past RowCount
                // are left alone.
                if (e.RowHandle >= 0 && gridView.RowCount > e.RowHandle)
                {
                    // Completion wins over dates: a row whose Status shows "Checked" or whose Rank
                    // shows "Completed" gets COMPLETE_TASKS_COLOR and strike-out.
                    if (gridView.GetRowCellDisplayText(e.RowHandle, gridView.Columns["Status"]).Equals("Checked") || gridView.GetRowCellDisplayText(e.RowHandle, gridView.Columns["Rank"]).Equals("Completed"))
                    {
                        e.Appearance.ForeColor = Constants.COMPLETE_TASKS_COLOR;
                        e.Appearance.Font = new Font(e.Appearance.Font, FontStyle.Strikeout);
                    }
                    else if (Convert.ToDateTime(gridView.GetRowCellDisplayText(e.RowHandle, gridView.Columns[1])).Date.Equals(Constants.NULL_DATE.Date) || Convert.ToDateTime(gridView.GetRowCellDisplayText(e.RowHandle, gridView.Columns[1])).Date >= Convert.ToDateTime(DateTime.Now.ToShortDateString()).Date)
                    {
                        // The grid's column at position 1 is parsed as a date. NULL_DATE, today or
                        // a later date keeps the colour the caller passed; with today the 10th, a
                        // date of the 10th keeps rowColor.
                        e.Appearance.ForeColor = rowColor;
                    }
                    else
                    {
                        // Earlier dates are overdue: with today the 10th, a date of the 9th gets
                        // DUE_TASKS_COLOR. Text that is not a date throws and is reported, leaving
                        // the default style.
                        e.Appearance.ForeColor = Constants.DUE_TASKS_COLOR;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/_GridView_RowStyle");
            }
        }

        /// <summary>
        /// Gets the dragged row handle from the drag data
        /// </summary>
        /// <param name="sender">DragDropEvent</param>
        /// <param name="data">IData objects</param>
        /// <returns>Return a value</returns>
        private int GetDragObject(object sender, IDataObject data)
        {
            // Reads the object[] payload built in _Grid_MouseMove, whose first element is the row
            // handle; -1 is returned when that element is not an int.
            object[] dragData = data.GetData(typeof(object[])) as object[];
            if (dragData[0] is int)
                return (int)dragData[0];
            return -1;
        }



        /// <summary>
        /// Acts on the view of whichever grid m_Grid holds at the time. The hit info stored in
        /// m_HitInfo is the point _Grid_MouseMove later measures drag distance from.
        /// </summary>
        private void _Grid_MouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                GridView gridView = (GridView)m_Grid.Views[0];
                m_HitInfo = gridView.CalcHitInfo(new Point(e.X, e.Y));

                if (e.Button.Equals(System.Windows.Forms.MouseButtons.Left))
                {
                    m_bIsLeftClick = true;
                    // A left press selects the focused row, placing it among the selected rows
                    // that a drop moves.
                    gridView.SelectRow(gridView.FocusedRowHandle);
                }
                else if (e.Button.Equals(System.Windows.Forms.MouseButtons.Right))
                {
                    m_bIsLeftClick = false;
                    Point pt = new Point(e.X, e.Y);

                    // A right-click on a row opens the delete menu. If nothing was selected, the
                    // clicked row is selected and focused first; an existing selection is kept as
                    // it is.
                    if (!m_HitInfo.RowHandle.Equals(DevExpress.XtraGrid.GridControl.InvalidRowHandle))
                    {
                        int[] iRowsToDrag = gridView.GetSelectedRows();
                        if (iRowsToDrag.Length == 0)
                        {
                            gridView.SelectRow(m_HitInfo.RowHandle);
                            gridView.FocusedRowHandle = m_HitInfo.RowHandle;
                        }
                        m_Grid.Focus();

                        _ContextMenu_Delete(pt);
                    }
                    else if (m_HitInfo.RowHandle.Equals(DevExpress.XtraGrid.GridControl.InvalidRowHandle) && !m_HitInfo.HitTest.Equals(DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitTest.EmptyRow) && !m_HitInfo.HitTest.Equals(DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitTest.None))
                    {
                        // A right-click off the rows that lands on something other than empty
                        // space or nothing, such as a column header, opens the field chooser;
                        // clicks on empty space show no menu.
                        _ContextMenu_FieldChooser(pt);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/_Grid_MouseDown");
            }
        }

        private void _Grid_MouseMove(DevExpress.XtraGrid.GridControl grdMouseMove, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                // Nothing can be dragged until a mouse-down has stored hit info.
                if (m_HitInfo == null)
                {
                    return;
                }

                if (e.Button.Equals(System.Windows.Forms.MouseButtons.Left))
                {
                    // The drag threshold is a DragSize rectangle centred on the press point. With
                    // a 4 by 4 size and a press at (100, 50) it covers x 98 to 101 and y 48 to 51,
                    // so moving to x 102 starts the drag.
                    Rectangle regionRect = new Rectangle(new Point(
                            m_HitInfo.HitPoint.X - SystemInformation.DragSize.Width / 2,
                            m_HitInfo.HitPoint.Y - SystemInformation.DragSize.Height / 2),
                        SystemInformation.DragSize);

                    if (!regionRect.Contains(new Point(e.X, e.Y)))
                    {
                        // Drags start only from a press that landed inside a row.
                        if (m_HitInfo.InRow)
                        {
                            // m_Grid is set to the source grid here, which tells the drop handler
                            // where the rows came from.
                            m_Grid = grdMouseMove;
                            // The payload carries the pressed row's handle and the source grid,
                            // but the drop moves every selected row of the source, not only this
                            // handle.
                            grdMouseMove.DoDragDrop(new object[] { m_HitInfo.RowHandle, grdMouseMove }, DragDropEffects.All);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/_Grid_MouseMove");
            }
        }

        /// <summary>
        /// Matches a row against the source selection by comparing DataRow objects, so it counts
        /// only if it is the same instance as one of the selected source rows.
        /// </summary>
        private bool RowIsContainedInDragList(DataRow row, int[] iRowsToDrag)
        {
            for (int iRows = 0; iRows < iRowsToDrag.Length; iRows++)
            {
                if (row.Equals((m_Grid.Views[0].GetRow(iRowsToDrag[iRows]) as DataRowView).Row))
                {
                    return true;
                }
            }
            return false;
        }
       
        private void _Grid_DragDrop(DevExpress.XtraGrid.GridControl grdDragDrop, System.Windows.Forms.DragEventArgs e)
        {
            // The form is marked changed before anything else, so even a drop that fails and is
            // reported leaves isChanged set.
            isChanged = true;
            try
            {
                Point p = grdDragDrop.PointToClient(new Point(e.X, e.Y));

                GridView gridView = (GridView)grdDragDrop.Views[0];

                // When both sides share one view the drop is a reorder inside one grid, and only
                // then are the dragged rows skipped while the target rows are copied.
                bool isSourceGridControl = (GridView)m_Grid.Views[0] == gridView;

                // sGridRank is the prefix every rank written below starts with, taken from the
                // target grid's name.
                string sGridRank = Common.GetGridRank(grdDragDrop.Name);

                GridHitInfo info = gridView.CalcHitInfo(p);


                // Every row selected in the source view is moved, in the order GetSelectedRows
                // returns them.
                int[] iRowsToDrag = ((GridView)m_Grid.Views[0]).GetSelectedRows();

                int iRowIndex;
                // Dropping off the rows: on a column header inserts at the top (0), anywhere else
                // appends at the end (RowCount).
                if (info.RowHandle.Equals(DevExpress.XtraGrid.GridControl.InvalidRowHandle))
                {
                    if (info.InColumn)
                    {
                        iRowIndex = 0;
                    }
                    else
                    {
                        iRowIndex = gridView.RowCount;
                    }
                }
                else
                {

                    iRowIndex = info.RowHandle;
                    // When reordering downward in one grid with auto-rank on, the insert point
                    // moves one past the target so the rows land after it; dragging handle 1 onto
                    // handle 3 of five rows gives iRowIndex 4.
                    if (isSourceGridControl && chkAutoRank.Checked == true && iRowsToDrag.Length > 0 && iRowIndex > iRowsToDrag[iRowsToDrag.Length - 1] && iRowIndex < gridView.RowCount)
                    {
                        iRowIndex++;
                    }
                }

                // The target's contents are rebuilt in a new table in three passes: rows before
                // the insert point, then the dragged rows, then the rest.
                DataTable dtNew = new DataTable();
                _CreateDataTableColumns(dtNew);

                // index counts dragged rows skipped in the target so far and carries over into the
                // third pass, which keeps auto-ranks free of gaps.
                int iRow, index = 0;

                for (iRow = 0; iRow < iRowIndex; iRow++)
                {
                    if (!isSourceGridControl || !RowIsContainedInDragList(gridView.GetDataRow(iRow), iRowsToDrag))
                    {
                        DataRow row = dtNew.NewRow();

                        foreach (DataColumn column in dtNew.Columns)
                        {
                            row[column.ColumnName] = gridView.GetDataRow(iRow)[column.ColumnName];
                        }

                        if (chkAutoRank.Checked == true)
                        {
                            // Auto-rank numbers a row by its position less the rows skipped so
                            // far; in the example with prefix "A", handles 0, 2 and 3 become A1,
                            // A2 and A3.
                            row[1] = sGridRank + (iRow + 1 - index);
                        }
                        else
                        {
                            // Manual ranking keeps the existing number and only swaps the prefix.
                            setRank(sGridRank, row);
                        }
                        // Every row written to the rebuilt table is flagged IsChanged, so the
                        // save writes its new rank and importance back.
                        row["IsChanged"] = true;
                        dtNew.Rows.Add(row);
                    }
                    else
                    {
                        index++;
                    }
                }

                // Dragged rows are copied from the source view by their selected handles.
                for (iRow = 0; iRow < iRowsToDrag.Length; iRow++)
                {
                    DataRow row = dtNew.NewRow();
                    DataRowView draggedRow = m_Grid.Views[0].GetRow(iRowsToDrag[iRow]) as DataRowView;

                    foreach (DataColumn column in dtNew.Columns)
                    {
                        row[column.ColumnName] = draggedRow[column.ColumnName];
                    }

                    if (chkAutoRank.Checked == true)
                    {
                        // Auto-rank continues the sequence: in the example the single dragged row
                        // gets 4 + 0 + 1 - 1, so A4.
                        row[1] = sGridRank + (iRowIndex + iRow + 1 - index);
                    }
                    else
                    {
                        // Manual ranking gives a dragged row the number of the row it was dropped
                        // on, so dropping on a row ranked A5 makes it A5; dropped at the end it
                        // takes RowCount + 1.
                        if (iRowIndex < gridView.RowCount)
                        {
                            row[1] = sGridRank + gridView.GetDataRow(iRowIndex)[1].ToString().Substring(1);
                        }
                        else
                        {
                            row[1] = sGridRank + (iRowIndex + 1);
                        }
                    }
                    row["IsChanged"] = true;
                    dtNew.Rows.Add(row);
                }

                // After the loop dtNew ends with the dragged rows, so focus later goes to the
                // last of them; with none dragged, the previous focus value stays.
                if (iRow > 0)
                {
                    m_iFocusedRow = dtNew.Rows.Count - 1;
                }

                // Remaining target rows from the insert point on; in the example handle 4 gets 1 +
                // 4 + 1 - 1, giving A5, so the grid reads A1 to A5 again.
                for (iRow = iRowIndex; iRow < gridView.RowCount; iRow++)
                {
                    if (!isSourceGridControl || !RowIsContainedInDragList(gridView.GetDataRow(iRow), iRowsToDrag))
                    {
                        DataRow row = dtNew.NewRow();

                        row[1] = sGridRank + (iRowsToDrag.Length + iRow + 1);
                        foreach (DataColumn column in dtNew.Columns)
                        {
                            row[column.ColumnName] = gridView.GetDataRow(iRow)[column.ColumnName];
                        }

                        if (chkAutoRank.Checked == true)
                        {
                            row[1] = sGridRank + (iRowsToDrag.Length + iRow + 1 - index);
                        }
                        else
                        {
                            // Manual ranking again only re-prefixes the copied rank; an empty rank
                            // makes Substring throw, which ends the drop in the catch.
                            row[1] = sGridRank + row[1].ToString().Substring(1);
                        }
                        row["IsChanged"] = true;
                        dtNew.Rows.Add(row);
                    }
                    else
                    {
                        index++;
                    }
                }

                // The target grid is unbound, then bound to the rebuilt table in place of its
                // previous one.
                grdDragDrop.DataSource = null;
                grdDragDrop.DataSource = dtNew;

                // For a drop between grids, moved rows are removed from the source view from the
                // last handle backwards, so earlier handles still point at the right rows; the
                // source's ranks are then rearranged.
                if (!isSourceGridControl)
                {
                    GridView gridSourceView = m_Grid.Views[0] as GridView;
                    for (iRow = iRowsToDrag.Length - 1; iRow > -1; iRow--)
                    {
                        if (!m_Grid.Equals(grdDragDrop))
                        {
                            gridSourceView.DeleteRow(iRowsToDrag[iRow]);
                        }
                    }
                    ArrangeRankInGrid(m_Grid.Views[0].GridControl);
                }

                gridView.ClearSelection();
                // Focus goes to m_iFocusedRow, the position where the last dragged row landed.
                gridView.FocusedRowHandle = m_iFocusedRow;
            }
            catch (Exception ex)
            {
                Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/_Grid_DragDrop");
            }
        }

        /// <summary>
        /// Replaces the first character of a rank with the grid prefix, so "B7" becomes "A7" for
        /// prefix "A". An empty or null rank makes Substring throw and falls back to the prefix
        /// plus "1".
        /// </summary>
        private static void setRank(string sGridRank, DataRow row)
        {
            try
            {
                row[1] = sGridRank + row[1].ToString().Substring(1);
            }
            catch
            {
                row[1] = sGridRank + "1";
            }
        }
    }
}
