/*
 * Handles the mouse, drag and calendar events of the quick prioritize window. It fills a shared
 * pending-change table, OutlookClassLibraries.Constants.tempDataSet, with one row for each task
 * that is deleted or moved, keyed by the task identifier read from grid column 7.
 * _gridCtrl_MouseUp records the grid hit in m_HitInfo, and the click handler and the tab drop
 * handler read it later, so a mouse-up on the grid must come before them. Grid edits are flagged
 * per row in the IsChanged column and on the form in isChanged, and _UpdateGrid writes the flagged
 * rows back to the task store. Every date change saves before it reloads, and columns are
 * addressed both by position and by field name, so the grid's column order is part of the contract
 * between these methods.
 */
using System;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Controls;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using System.Data;
using NordeRixSuiteForms;
using Garviria.Common.Controls.CommandBar;
using System.Drawing;
using NordeRixSuiteAddIn;
using Janus.Windows.Schedule;
using Garviria.Common;
using WeeklyPlanning;
using QuickPrioritize;
using DevExpress.Data;
using Outlook = Microsoft.Office.Interop.Outlook;
using OutlookClassLibraries;

namespace QuickPrioritize
{
    public partial class frmQuickPrioritize : Form
    {
        #region Drag N Drop Event in Form
        /// <summary>
        /// Moves the selected daily tasks to the master list when they are dropped on the tab
        /// control. Nothing happens unless the daily tab (index 0) is selected, and the drop is
        /// ignored until a grid mouse-up has set m_HitInfo.
        /// </summary>
        private void tabControlDailyToMaster_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                if (m_HitInfo == null)
                    return;

                int iFocusedRow;
                GridView gridView;
                if (tabControlDailyToMaster.SelectedIndex.Equals(0))
                {
                    iFocusedRow = 0;

                    gridView = m_Grid.Views[0] as GridView;

                    // Each selected row becomes one pending row with action "MoveTaskToMasterTask"
                    // and NULL_DATE as its date, carrying the task's cells alongside its
                    // identifier.
                    foreach (int i in gridView.GetSelectedRows())
                    {
                        iFocusedRow = i;

                        bool bValue = false;

                        // The notes cell may display either "Checked" or "True" for a ticked box;
                        // any other text, including empty, counts as false.
                        if (gridView.GetRowCellDisplayText(iFocusedRow, gridView.Columns[2]).ToString().Equals("Checked") || gridView.GetRowCellDisplayText(iFocusedRow, gridView.Columns[2]).ToString().Equals("True"))
                        {
                            bValue = true;
                        }

                        DataRow tempRow = OutlookClassLibraries.Constants.tempDataSet.NewRow();
                        // Pending-row columns filled here: 0 identifier (grid column 7), 1 notes
                        // flag, 5 grid name, 6 subject (column 4), 7 column 10, 8 column 3, 9
                        // column 9, 10 categories; column 2 is left unset.
                        tempRow[0] = gridView.GetRowCellDisplayText(iFocusedRow, gridView.Columns[7]).ToString();
                        tempRow[1] = bValue;
                        tempRow[3] = "MoveTaskToMasterTask";
                        tempRow[4] = OutlookClassLibraries.Constants.NULL_DATE;
                        tempRow[5] = m_Grid.Name.ToString();
                        tempRow[6] = gridView.GetRowCellDisplayText(iFocusedRow, gridView.Columns[4]).ToString();
                        tempRow[7] = gridView.GetRowCellDisplayText(iFocusedRow, gridView.Columns[10]).ToString();
                        tempRow[8] = gridView.GetRowCellDisplayText(iFocusedRow, gridView.Columns[3]).ToString();
                        tempRow[9] = gridView.GetRowCellDisplayText(iFocusedRow, gridView.Columns[9]).ToString();
                        // Categories is read as the raw cell value, while every other cell is
                        // taken as display text.
                        tempRow[10] = gridView.GetRowCellValue(iFocusedRow, gridView.Columns["Categories"]).ToString();
                        OutlookClassLibraries.Constants.tempDataSet.Rows.Add(tempRow);
                    }

                    // Rows are removed only after every selected row has been queued, because
                    // deleting would shift the handles GetSelectedRows returned.
                    gridView.DeleteSelectedRows();
                    gridView.ClearSelection();
                    // Selection and focus move to the new last row so the grid keeps a current row
                    // after the removal.
                    gridView.SelectRange(gridView.RowCount - 1, gridView.RowCount - 1);
                    gridView.FocusedRowHandle = gridView.RowCount - 1;
                    isChanged = true;
                }
            }
            catch (Exception ex)
            {
                // Failures are reported and swallowed; rows queued before the failure stay in the
                // pending table.
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/tabControlDailyToMaster_DragDrop");
            }
        }
        #endregion
        #region Drag N Drop Event in Form

        /// <summary>
        /// Shows a move cursor only while the daily tab is selected and the pointer is over a tab
        /// header whose TabIndex property is 1. Over any other spot the effect stays None, and
        /// Windows refuses the drop.
        /// </summary>
        private void tabControlDailyToMaster_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                TabPage theTab;
                // _HoverTab returns null when the pointer is over no tab header.
                theTab = _HoverTab();

                e.Effect = DragDropEffects.None;

                if (tabControlDailyToMaster.SelectedIndex.Equals(0) && theTab != null && theTab.TabIndex == 1)
                {
                    e.Effect = DragDropEffects.Move;
                }
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/tabControlDailyToMaster_DragOver");
            }
        }
        #endregion

        #region Event to Handle the Calendar Click Event
        /// <summary>
        /// Saving comes first so the edits still in the grid are written for the date being left,
        /// before the tasks of the new date are loaded.
        /// </summary>
        private void calQP_CurrentDateChanged(object sender, EventArgs e)
        {
            try
            {
                _SaveUpdateInfoBackToOutLook();
                _GetTasks();
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/calQP_CurrentDateChanged");
            }
        }
        #endregion

        #region Drop The Task
        private void calQP_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                // Convert the mouse coordinates into client coordinates.
                Point pos = this.PointToClient(new Point(e.X, e.Y));

                // Find out which date the mouse points at
                DateTime dt = planCalendar.GetDateAt(pos.X - planCalendar.Location.X, pos.Y - planCalendar.Location.Y).Date;

                // Both bounds are exclusive: a drop on MinDate or MaxDate itself is ignored, as is
                // any date outside that range.
                if (dt > planCalendar.MinDate.Date)
                {
                    if (dt < planCalendar.MaxDate.Date)
                    {
                        // Example: with today on the 10th, a drop on the 8th asks for confirmation
                        // while a drop on the 10th or later moves at once; Cancel leaves the tasks
                        // and isChanged untouched.
                        if (dt < DateTime.Now.Date)
                        {

                            if (MessageBox.Show("Do you want save to earlier date?", "Save Alert !", MessageBoxButtons.OKCancel, MessageBoxIcon.Question).Equals(DialogResult.OK))
                            {
                                // The boolean tells MoveTaskDate whether the master tab is the
                                // source; the shared pending table is passed by reference.
                                OutlookClassLibraries.Common.MoveTaskDate(dt, m_Grid, planCalendar.CurrentDate, tabControlDailyToMaster.SelectedIndex.Equals(1), ref OutlookClassLibraries.Constants.tempDataSet);
                                isChanged = true;
                            }
                        }
                        else
                        {
                            OutlookClassLibraries.Common.MoveTaskDate(dt, m_Grid, planCalendar.CurrentDate, tabControlDailyToMaster.SelectedIndex.Equals(1), ref OutlookClassLibraries.Constants.tempDataSet);
                            isChanged = true;
                        }
                    }
                }

                // Runs whether or not a move happened and resets the selection to the last row;
                // setting Effect to None makes DoDragDrop report no effect to the source.
                GridView gridView = m_Grid.Views[0] as GridView;
                gridView.ClearSelection();
                gridView.SelectRange(gridView.RowCount - 1, gridView.RowCount - 1);
                gridView.FocusedRowHandle = gridView.RowCount - 1;
                e.Effect = DragDropEffects.None;
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/calQP_DragDrop");
            }
        }
        #endregion

        #region Calendar Event
        /**
          * It will handle user action to change the currently selected date.
          * When the date is changed it will load the tasks into this date.
          **/
        private void calQP_DatesChanged(object sender, EventArgs e)
        {
            try
            {
                // The companion calendar moves to the new date before the save and reload, as in
                // the Click and KeyUp handlers.
                usrCalendar1.ChangeDateAndColor = planCalendar.CurrentDate;
                // Same save-then-load order as calQP_CurrentDateChanged.
                _SaveUpdateInfoBackToOutLook();
                _GetTasks();
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/calQP_DatesChanged");
            }
        }
        #endregion

        #region Calendar Drag Over
        /**
         * This event will handle the drag over event of the calendar control 
         */
        private void calQP_DragOver(object sender, DragEventArgs e)
        {
            // Accepts a move anywhere over the calendar; whether the date is usable is decided
            // only on drop.
            e.Effect = DragDropEffects.Move;
        }
        #endregion

        #region Calendar Click Event
        /**
       * It will handle user action to change the currently selected date.
       * When the date is changed it will load the tasks into this date.
       **/
        private void calQP_Click(object sender, EventArgs e)
        {
            // Only usrCalendar1 is synchronised here; saving and reloading happen in the
            // date-change handlers.
            usrCalendar1.ChangeDateAndColor = planCalendar.CurrentDate;
        }
        #endregion

        #region Calender Key Up
        private void calQP_KeyUp(object sender, KeyEventArgs e)
        {
            // Keeps usrCalendar1 in step when the date is changed from the keyboard.
            usrCalendar1.ChangeDateAndColor = planCalendar.CurrentDate;
        }
        #endregion

        #region DragDrop Other Function
        /// <summary>
        /// Converts the cursor's screen position to tab-control coordinates and tests it against
        /// each tab header rectangle. Returns null when the pointer is over a page body or outside
        /// the control.
        /// </summary>
        private TabPage _HoverTab()
        {
            for (int i = 0; i <= tabControlDailyToMaster.TabCount - 1; i++)
            {
                if (tabControlDailyToMaster.GetTabRect(i).Contains(tabControlDailyToMaster.PointToClient(Cursor.Position)))
                {
                    return tabControlDailyToMaster.TabPages[i];
                }
            }

            return null;
        }

        private void ShowColumnSelector()
        {
            // Passes true, so the customization form is destroyed whenever m_bShow is false.
            ShowColumnSelector(true);
        }

        /**
       * It will open the field chooser form, instead of the bottom area.
       **/
        private void ShowColumnSelector(bool showForm)
        {
            GridView detailView = m_Grid.Views[0] as GridView;
            // m_bShow decides the direction: true opens the grid's column customization window and
            // retitles it, false destroys it, but only when showForm is true.
            if (m_bShow)
            {
                detailView.ColumnsCustomization();
                detailView.CustomizationForm.Text = "Field Chooser";
            }
            else
            {
                if (showForm)
                {
                    (m_Grid.Views[0] as GridView).DestroyCustomization();
                }
            }
        }

        /**
       * This event will focus back to the Customize Grid for the normal actions to work.
       * It will move back to the method when we press the tab on the task subject column.
       **/
        private void _GridView_lostFocus(GridView grdView)
        {
            // Cleans up rows whose subject (column 4) is blank. Rows whose column 9 reads "N" are
            // queued for deletion and removed without asking. Other rows prompt first: Cancel
            // deletes the row, and OK puts m_strSubjectValue back as the subject and refocuses
            // that row.
            bool bIsMessageShown = true;

            try
            {
                grdView.RefreshData();
                bIsMessageShown = true;
                // m_Grid is repointed to this view's grid control, so later m_Grid calls act on
                // the grid that lost focus.
                m_Grid = grdView.GridControl;
                for (int i = 0; i < grdView.RowCount; i++)
                {
                    // Blank means empty after trimming, so a subject of spaces alone also counts.
                    if (grdView.GetRowCellDisplayText(i, grdView.Columns[4]).ToString().Trim().Equals(""))
                    {
                        if (grdView.GetRowCellDisplayText(i, grdView.Columns[9]).ToString().Equals("N"))
                        {
                            DataRow tempRow = OutlookClassLibraries.Constants.tempDataSet.NewRow();
                            tempRow[0] = grdView.GetRowCellDisplayText(i, grdView.Columns[7]).ToString().Trim();
                            tempRow[3] = "Delete";
                            OutlookClassLibraries.Constants.tempDataSet.Rows.Add(tempRow);

                            // The identifier was queued with action Delete above, because the cell
                            // can no longer be read once the row is removed.
                            grdView.DeleteRow(i);
                            i--;
                            grdView.SelectRow(grdView.RowCount - 1);
                            grdView.Focus();
                        }
                        else
                        {
                            if (MessageBox.Show("There are details associated with this task. Press OK to enter the subject", "Delete Confirmation", MessageBoxButtons.OKCancel).Equals(DialogResult.Cancel))
                            {
                                DataRow tempRow = OutlookClassLibraries.Constants.tempDataSet.NewRow();
                                tempRow[0] = grdView.GetRowCellDisplayText(i, grdView.Columns[7]).ToString().Trim();
                                tempRow[3] = "Delete";
                                OutlookClassLibraries.Constants.tempDataSet.Rows.Add(tempRow);

                                grdView.DeleteRow(i);
                                i--;
                            }
                            else
                            {
                                // bRevert and m_iFocusedRow record the restored row. Project and
                                // Status are made unfocusable while the row is reselected and
                                // focused, then made focusable again.
                                bRevert = true;
                                grdView.Columns["Project"].OptionsColumn.AllowFocus = false;
                                grdView.Columns["Status"].OptionsColumn.AllowFocus = false;
                                m_iFocusedRow = i;
                                grdView.SetRowCellValue(i, grdView.Columns[4], m_strSubjectValue);
                                grdView.SelectRow(i);
                                grdView.Focus();
                                grdView.Columns["Project"].OptionsColumn.AllowFocus = true;
                                grdView.Columns["Status"].OptionsColumn.AllowFocus = true;
                                // Clearing the flag skips the block below, which would otherwise
                                // select the focused row instead of the restored one.
                                bIsMessageShown = false;
                            }
                            if (bIsMessageShown)
                            {
                                grdView.Focus();
                                // SelectRow runs only when rows remain, since every row may have
                                // been deleted.
                                if (grdView.RowCount > 0)
                                {
                                    grdView.SelectRow(grdView.FocusedRowHandle);
                                }
                                grdView.Columns["Project"].OptionsColumn.AllowFocus = true;
                                grdView.Columns["Status"].OptionsColumn.AllowFocus = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/_GridView_lostFocus");
            }
        }

        /**
     * Help to handle the user action on gridview Click event.
     * 
     * Detect the mouse position if it is on the Task Subject column it will allow to type the message. 
     * If the mouse is on the empty area below the rows an empty row will be added.
     * The user have to click on the desired column to update. If he clicks this will be triggered.
     **/
        private void _gridView_Click(object sender, string sRank)
        {
            try
            {
                GridView gridView = sender as GridView;
                // The selection is read from m_Grid's first view, while focus is changed on the
                // sender.
                int[] iSelectedRowsIndex = (m_Grid.Views[0] as GridView).GetSelectedRows();
                bool bIsExists = false;

                for (int i = 0; i < iSelectedRowsIndex.Length; i++)
                {
                    if (gridView.FocusedRowHandle == iSelectedRowsIndex[i])
                    {
                        bIsExists = true;
                        break;
                    }
                }

                // If the focused row is not in the selection, focus jumps to the first selected
                // row, or to row 0 when nothing is selected.
                if (!bIsExists)
                {
                    if (iSelectedRowsIndex.Length != 0)
                    {
                        gridView.FocusedRowHandle = iSelectedRowsIndex[0];
                    }
                    else
                    {
                        gridView.FocusedRowHandle = 0;
                    }
                }

                // A left click on the empty area below the rows, as recorded in m_HitInfo, adds a
                // new task through _TextBox_KeyPress with an empty text box and the given rank.
                if (!m_HitInfo.InColumn && m_HitInfo.RowHandle == DevExpress.XtraGrid.GridControl.InvalidRowHandle && m_bIsLeftClick && m_HitInfo.HitTest.Equals(GridHitTest.EmptyRow))
                {
                    bool bValue = true;
                    // No row is added while the last row's subject is still blank, so repeated
                    // clicks never stack several empty tasks; with no rows at all, bValue stays
                    // true.
                    if (gridView.RowCount != 0 && gridView.GetRowCellDisplayText(gridView.RowCount - 1, gridView.Columns["Subject"]).ToString().Trim().Equals(""))
                    {
                        bValue = false;
                    }
                    if (bValue.Equals(true))
                    {
                        TextBox txtbox = new TextBox();
                        txtbox.Text = "";
                        _TextBox_KeyPress(txtbox, sRank, false);
                    }
                }
                try
                {
                    // Getting the mouse left button type and display value which is at the cursor position
                    if (m_HitInfo.InRow)
                    {
                        // With no focused column, column 4 is taken, so a click on a row defaults
                        // to the subject.
                        if (gridView.FocusedColumn == null)
                        {
                            gridView.FocusedColumn = gridView.Columns[4];
                        }
                        // Columns are compared by caption. A blank subject opens the editor; any
                        // other click runs the blank-subject cleanup in _GridView_lostFocus.
                        if (gridView.FocusedColumn.Caption == gridView.Columns[4].Caption)
                        {
                            if (gridView.GetRowCellDisplayText(m_HitInfo.RowHandle, gridView.Columns[4]).ToString().Equals(""))
                            {
                                if (gridView.GetRowCellDisplayText(m_HitInfo.RowHandle, gridView.Columns[9]).ToString().Equals(""))
                                {
                                    gridView.SetFocusedRowCellValue(gridView.Columns[9], "");
                                }
                                gridView.ShowEditor();
                            }
                            else
                            {
                                _GridView_lostFocus(gridView);
                            }
                        }
                        else
                        {
                            _GridView_lostFocus(gridView);
                        }
                    }
                }
                catch (Exception ex)
                {
                    OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/_gridView_Click____1");
                }
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/_gridView_Click");
            }
        }

        /**
     * Helps you to select a cell and show the edit control. First of all it will identify the column.
     * If the selected column is status it will provide a drop down list.
     **/
        private void _gridCtrl_MouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            // The m_HitInfo stored here is also read later by tabControlDailyToMaster_DragDrop and
            // _gridView_Click.
            try
            {
                //identifying at with cell the mouse points
                m_HitInfo = (m_Grid.Views[0] as GridView).CalcHitInfo(new Point(e.X, e.Y));
                // check if the given point is a valid Grid Column 
                if (m_HitInfo.Column != null)
                {
                    // if the column is a specific cell, like Status, it should show the drop down list.
                    if (m_HitInfo.Column.Caption.Equals("Status") && !m_HitInfo.RowHandle.Equals(DevExpress.XtraGrid.GridControl.AutoFilterRowHandle))
                    {
                        // It will show the drop down list for the status
                        fGestureMenu.Show(m_Grid, new Point(e.X, e.Y));
                    }
                    else
                    {
                        (m_Grid.Views[0] as GridView).Columns["Subject"].OptionsColumn.AllowFocus = true;
                        (m_Grid.Views[0] as GridView).Columns["Categories"].OptionsColumn.AllowFocus = true;
                        (m_Grid.Views[0] as GridView).Columns["Project"].OptionsColumn.AllowFocus = true;
                        // It will activate the edit control for selected row and cell
                        (m_Grid.Views[0] as GridView).ShowEditor();
                    }
                }
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/_gridCtrl_MouseUp");
            }
        }

        /**
         * It will mark every row as changed.
         * When auto rank is checked the Rank of each row is renumbered in the order of the grid.
         **/
        private void ArrangeRankInGrid(GridControl grd)
        {
            try
            {
                GridView gridView = grd.Views[0] as GridView;
                gridView.ClearSelection();
                gridView.RefreshData();
                // GetGridRank supplies this grid's rank prefix by its name. Each rank is that
                // prefix plus the one-based row position: with prefix P and three rows the ranks
                // become P1, P2 and P3, and a tenth row gets P10.
                string sRank = OutlookClassLibraries.Common.GetGridRank(grd.Name);
                // set IsChanged to true and update the Rank
                for (int index = 0; index < grd.Views[0].RowCount; index++)
                {
                    // Every row is flagged IsChanged even without auto rank, so the next
                    // _UpdateGrid writes all rows back.
                    gridView.SetRowCellValue(index, gridView.Columns["IsChanged"], true);
                    if (this.chkAutoRank.Checked)
                    {
                        // The rank goes straight into data-row column 1; isChanged is set only
                        // when ranks are rewritten.
                        gridView.GetDataRow(index)[1] = sRank + (index + 1).ToString();
                        isChanged = true;
                    }
                }
            }
            catch
            {
            }
        }

        /**
         * This method will help you to delete the selected tasks in the currently selected date
         **/
        private void _DeleteTask() 
        {
            try
            {
                GridView gridView = m_Grid.Views[0] as GridView;
                int[] iSelectedRowsIndex = gridView.GetSelectedRows();

                // The dialog result is compared by its name. Anything other than OK leaves both
                // the grid and the pending table unchanged.
                if (MessageBox.Show("Do you want delete this task(s)?", "Quick Prioritize", MessageBoxButtons.OKCancel, MessageBoxIcon.Question).ToString().Equals("OK"))
                {
                    // Every selected row is queued with action Delete and its column 7 identifier
                    // before any row is removed, since removal shifts the selected handles.
                    for (int i = 0; i < iSelectedRowsIndex.Length; i++)
                    {
                        DataRow tempRow = OutlookClassLibraries.Constants.tempDataSet.NewRow();
                        tempRow[0] = gridView.GetRowCellDisplayText(iSelectedRowsIndex[i], gridView.Columns[7]).ToString().Trim();
                        tempRow[3] = "Delete";
                        OutlookClassLibraries.Constants.tempDataSet.Rows.Add(tempRow);
                    }

                    gridView.DeleteSelectedRows();
                    // Selection and focus then move to the last remaining row.
                    gridView.SelectRange(gridView.RowCount - 1, gridView.RowCount - 1);
                    gridView.FocusedRowHandle = gridView.RowCount - 1;
                }
            }
            catch (Exception ex)
            {
                ex.Message.ToString();
            }
        }

        /**
         * It will help you to update all the changes made by the user
         * Which includes rank, due date, subject, category, project and status
         **/
        private void _UpdateGrid(GridView grdView, Outlook.OlImportance olImportances)
        {
            try
            {
                // Writes every row flagged IsChanged back through OutLook.UpdateTask, with the
                // same importance for all rows of this grid.
                string strReminder = null;

                for (int i = 0; i < grdView.RowCount; i++)
                {
                    // Rows whose IsChanged value is not the boolean true are skipped.
                    if (grdView.GetRowCellValue(i, grdView.Columns["IsChanged"]).Equals(true))
                    {
                        // Column 9 holding "N" is sent as an empty reminder; any other text is
                        // passed on unchanged.
                        if (grdView.GetRowCellDisplayText(i, grdView.Columns[9]).ToString().Trim().Equals("N"))
                        {
                            strReminder = "";
                        }
                        else
                        {
                            strReminder = grdView.GetRowCellDisplayText(i, grdView.Columns[9]).ToString();
                        }
                        bool bYouHaveNotes = false;

                        if (grdView.GetRowCellDisplayText(i, grdView.Columns[2]).ToString().Equals("Checked") || grdView.GetRowCellDisplayText(i, grdView.Columns[2]).ToString().Equals("True"))
                        {
                            bYouHaveNotes = true;
                        }
                        // The DueDate cell is used only while the add-task box shows its prompt
                        // text. Once other text is there, ManageDate("") is sent instead of the
                        // row's due date.
                        if (textBoxAddATask.Text == "Click here to add a new Daily Task")
                        {
                            OutLook.UpdateTask(grdView.GetRowCellDisplayText(i, grdView.Columns[7]).ToString(), olImportances, grdView.GetRowCellDisplayText(i, grdView.Columns[4]).ToString(), bYouHaveNotes, OutlookClassLibraries.Common.TaskStatus(grdView.GetRowCellDisplayText(i, grdView.Columns[10]).ToString()), grdView.GetRowCellDisplayText(i, grdView.Columns[3]).ToString(), strReminder, grdView.GetRowCellValue(i, grdView.Columns["Categories"]).ToString(), OutlookClassLibraries.Common.ManageDate(grdView.GetRowCellValue(i, grdView.Columns["DueDate"]).ToString()));
                        }
                        else //Will handle the new task updation
                        {
                            OutLook.UpdateTask(grdView.GetRowCellDisplayText(i, grdView.Columns[7]).ToString(), olImportances, grdView.GetRowCellDisplayText(i, grdView.Columns[4]).ToString(), bYouHaveNotes, OutlookClassLibraries.Common.TaskStatus(grdView.GetRowCellDisplayText(i, grdView.Columns[10]).ToString()), grdView.GetRowCellDisplayText(i, grdView.Columns[3]).ToString(), strReminder, grdView.GetRowCellValue(i, grdView.Columns["Categories"]).ToString(), OutlookClassLibraries.Common.ManageDate(""));
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // An exception on one row ends the loop, so flagged rows after it are not written
                // in this pass.
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/_UpdateGrid");
            }
        }
        #endregion
    }
}
