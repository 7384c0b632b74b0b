/*
 * Handles events for three task lists: grid A with view A for High, grid B with view B for Normal,
 * and grid C with view C for Low. Each small per-list handler passes its own grid, view, colour or
 * priority string to one shared helper, so all three lists behave the same way. The helpers share
 * form state. m_Grid is set on mouse down, mouse up and Delete before the shared mouse and delete
 * helpers run. m_HitInfo is captured on each view's MouseUp and read later when an editor opens.
 * m_dtProjects maps project IDs to names for editing and drawing. Pressing Enter in a list's text
 * box creates an Outlook task and rebuilds that grid's data table. Dragging over a grid paints a
 * red insertion line and a rank label straight onto the control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid;
using DevExpress.XtraEditors.Controls;
using System.Data;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using OutlookClassLibraries;

namespace QuickPrioritize
{
    public partial class frmQuickPrioritize : Form
    {
        #region Events

        /// <summary>
        /// Runs before a cell editor opens. It also keeps the Project and ProjId cells of the last
        /// clicked row in step with the project table.
        /// </summary>
        private void _GridView_ShowingEditor(System.ComponentModel.CancelEventArgs e, GridView grdView)
        {
            // Cancels the editor while any mouse button is held, so pressing to start a drag does
            // not open an editor. Execution still continues into the project sync below.
            if (!Control.MouseButtons.Equals(MouseButtons.None)) { e.Cancel = true; }
            try
            {
                bool isBlank = false;

                // Scans every row for a blank display text in column 4. Only when no row is blank
                // is the focused cell's text stored in m_strSubjectValue.
                for (int i = 0; i < grdView.RowCount; i++)
                {
                    if (grdView.GetRowCellDisplayText(i, grdView.Columns[4]).ToString().Equals(""))
                    {
                        isBlank = true;
                        break;
                    }
                }

                if (!isBlank)
                {
                    m_strSubjectValue = grdView.GetFocusedDisplayText();
                }

                // m_HitInfo comes from the view's last MouseUp, so this row is the one last
                // clicked, not always the focused row. It is skipped when the project column is
                // hidden.
                if (m_HitInfo != null && !m_hideProjectColumn)
                {
                    string pid = grdView.GetRowCellDisplayText(m_HitInfo.RowHandle, grdView.Columns[6]).ToString();
                    DataRow[] drs = null;

                    // If the cell read from column 6 is blank or differs from ProjId, its text is
                    // looked up as a project name. Otherwise it is looked up as a project ID.
                    // Either match writes field 1 into Project and field 0 into ProjId.
                    if (pid.Trim().Equals("") || !pid.Equals(grdView.GetRowCellDisplayText(m_HitInfo.RowHandle, grdView.Columns["ProjId"]).ToString()))
                    {
                        // Single quotes are doubled so a name such as O'Neil stays a valid
                        // DataTable.Select string literal.
                        drs = m_dtProjects.Select("ProjectName='" + pid.Replace("'", "''") + "'");

                        if (drs.Length > 0)
                        {
                            grdView.SetRowCellValue(m_HitInfo.RowHandle, grdView.Columns["Project"], drs[0][1].ToString());
                            grdView.SetRowCellValue(m_HitInfo.RowHandle, grdView.Columns["ProjId"], drs[0][0].ToString());
                        }
                    }
                    else
                    {
                        drs = m_dtProjects.Select("ProjectID='" + pid.Replace("'", "''") + "'");

                        if (drs.Length > 0)
                        {
                            grdView.SetRowCellValue(m_HitInfo.RowHandle, grdView.Columns["Project"], drs[0][1].ToString());
                            grdView.SetRowCellValue(m_HitInfo.RowHandle, grdView.Columns["ProjId"], drs[0][0].ToString());
                        }
                    }
                }

                // Forces the view to re-layout so the written project values repaint at once.
                grdView.LayoutChanged();
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/_GridView_ShowingEditor");
            }
        }

        /// <summary>
        /// When the list loses focus, any pending editor value is pushed into the focused cell
        /// before the selection is cleared and the shared lost-focus handling runs. Without this, a
        /// half-typed edit could be dropped.
        /// </summary>
        private void gridATask_Leave(object sender, EventArgs e)
        {
             if (gridViewA.EditingValue != null)
             {
                gridViewA.SetFocusedValue(gridViewA.EditingValue);
             }
             gridViewA.ClearSelection();
             _GridView_lostFocus(gridViewA);
        }

        private void gridViewA_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            _GridViewCellValueChanging(gridViewA, e);
        }

        private void gridViewA_RowStyle(object sender, RowStyleEventArgs e)
        {            
            _GridView_RowStyle(gridViewA, e, Constants.HIGH_PRIORITY_COLOR);
        }

        /// <summary>
        /// m_Grid must be set before the shared mouse-down helper runs, because that helper works
        /// on whichever grid m_Grid names.
        /// </summary>
        private void gridATask_MouseDown(object sender, MouseEventArgs e)
        {
            m_Grid = gridATask;
            _Grid_MouseDown(e);
        }

        private void gridATask_MouseMove(object sender, MouseEventArgs e)
        {
            _Grid_MouseMove(gridATask, e);
        }

        private void gridATask_DragDrop(object sender, DragEventArgs e)
        {
            _Grid_DragDrop(gridATask, e);
        }

        private void gridViewA_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _GridView_ShowingEditor(e, gridViewA);
        }

        private void gridATask_MouseUp(object sender, MouseEventArgs e)
        {
            m_Grid = gridATask;
            _gridCtrl_MouseUp(e);
        }
        
        private void gridATask_DragOver(object sender, DragEventArgs e)
        {
            _Grid_DragOver(gridATask, gridViewA, e);
        }

        /// <summary>
        /// Records where the mouse was released. _GridView_ShowingEditor uses this to pick the row
        /// whose project cells it syncs.
        /// </summary>
        private void gridViewA_MouseUp(object sender, MouseEventArgs e)
        {
            m_HitInfo = gridViewA.CalcHitInfo(new Point(e.X, e.Y));            
        }

        private void gridViewA_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
        {
            _gridViewCustomDrawCell(e);
        }

        /// <summary>
        /// Only the Delete key acts. m_Grid is pointed at this list first so the shared delete
        /// removes from the right grid.
        /// </summary>
        private void gridATask_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyValue.Equals((int)Keys.Delete))
            {
                m_Grid = gridATask;
                _DeleteTask();
            }
        }

        /// <summary>
        /// Passes the list's priority name to the shared click handling, then gives keyboard focus
        /// back to the grid control.
        /// </summary>
        private void gridViewA_Click(object sender, EventArgs e)
        {
            _gridView_Click(sender, "High");            
            gridATask.Focus();
        }

        /// <summary>
        /// Repaints the rows when a drag leaves. The red line drawn during drag-over is not part of
        /// the grid's normal painting, so this clears it.
        /// </summary>
        private void gridATask_DragLeave(object sender, EventArgs e)
        {
            gridViewA.RefreshData(); 
        }

        private void gridBTask_Leave(object sender, EventArgs e)
        {
            if (gridViewB.EditingValue != null)
            {
                gridViewB.SetFocusedValue(gridViewB.EditingValue);
            }

            gridViewB.ClearSelection();
            _GridView_lostFocus(gridViewB);
        }

        private void gridViewB_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            _GridViewCellValueChanging(gridViewB, e);
        }

        private void gridViewB_RowStyle(object sender, RowStyleEventArgs e)
        {
            _GridView_RowStyle(gridViewB, e, Constants.NORMAL_PRIORITY_COLOR);
        }

        private void gridBTask_MouseDown(object sender, MouseEventArgs e)
        {
            m_Grid = gridBTask;
            _Grid_MouseDown(e);
        }

        private void gridBTask_DragOver(object sender, DragEventArgs e)
        {
            _Grid_DragOver(gridBTask, gridViewB, e);
        }

        private void gridBTask_MouseUp(object sender, MouseEventArgs e)
        {
            m_Grid = gridBTask;
            _gridCtrl_MouseUp(e);
        }

        private void gridBTask_MouseMove(object sender, MouseEventArgs e)
        {
            _Grid_MouseMove(gridBTask, e);
        }

        private void gridBTask_DragDrop(object sender, DragEventArgs e)
        {
            _Grid_DragDrop(gridBTask, e);
        }

        private void gridViewB_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _GridView_ShowingEditor(e, gridViewB);
        }

        private void gridViewB_MouseUp(object sender, MouseEventArgs e)
        {
            m_HitInfo = gridViewB.CalcHitInfo(new Point(e.X, e.Y)); 
        }

        private void gridViewB_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
        {
            _gridViewCustomDrawCell(e);
        }

        private void gridBTask_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyValue.Equals((int)Keys.Delete))
            {
                m_Grid = gridBTask;
                _DeleteTask();
            }
        }

        private void gridViewB_Click(object sender, EventArgs e)
        {
            _gridView_Click(sender, "Normal");
            gridBTask.Focus();
        }

        private void gridBTask_DragLeave(object sender, EventArgs e)
        {
            gridViewB.RefreshData();
        }

        private void gridCTask_Leave(object sender, EventArgs e)
        {
            if (gridViewC.EditingValue != null)
            {
            gridViewC.SetFocusedValue(gridViewC.EditingValue);
            }

            gridViewC.ClearSelection();
            _GridView_lostFocus(gridViewC);
        }

        private void gridViewC_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            _GridViewCellValueChanging(gridViewC, e);
        }

        private void gridViewC_RowStyle(object sender, RowStyleEventArgs e)
        {
            _GridView_RowStyle(gridViewC, e, Constants.LOW_PRIORITY_COLOR);
        }

        private void gridCTask_MouseDown(object sender, MouseEventArgs e)
        {
            m_Grid = gridCTask;
            _Grid_MouseDown(e);
        }

        private void gridCTask_MouseMove(object sender, MouseEventArgs e)
        {
            _Grid_MouseMove(gridCTask, e);
        }

        private void gridCTask_DragDrop(object sender, DragEventArgs e)
        {
            _Grid_DragDrop(gridCTask, e);
        }

        private void gridCTask_DragOver(object sender, DragEventArgs e)
        {
            _Grid_DragOver(gridCTask, gridViewC, e);
        }

        private void gridViewC_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _GridView_ShowingEditor(e, gridViewC);
        }

        private void gridCTask_MouseUp(object sender, MouseEventArgs e)
        {
            m_Grid = gridCTask;
            _gridCtrl_MouseUp(e);
        }

        private void gridViewC_MouseUp(object sender, MouseEventArgs e)
        {
            m_HitInfo = gridViewC.CalcHitInfo(new Point(e.X, e.Y)); 
        }

        /// <summary>
        /// Same shared drawing as lists A and B, with an extra local catch so a drawing error in
        /// the low list is reported here.
        /// </summary>
        private void gridViewC_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
        {
            try
            {
                _gridViewCustomDrawCell(e);
            }
            catch (Exception ex)
            {
                Common.ReportErrorToGarviria(ex, "gridViewC_CustomDrawCell");
            }
        }

        private void gridCTask_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyValue.Equals((int)Keys.Delete))
            {
                m_Grid = gridCTask;
                _DeleteTask();
            }
        }

        private void gridViewC_Click(object sender, EventArgs e)
        {
            _gridView_Click(sender, "Low");
            gridCTask.Focus();
        }

        private void gridCTask_DragLeave(object sender, EventArgs e)
        {
            gridViewC.RefreshData();
        }

        private void textBoxAddATask_Click(object sender, EventArgs e)
        {
            _TextBox_Click(textBoxAddATask);
        }

        private void textBoxAddBTask_Click(object sender, EventArgs e)
        {
            _TextBox_Click(textBoxAddBTask);
        }

        private void textBoxAddCTask_Click(object sender, EventArgs e)
        {
            _TextBox_Click(textBoxAddCTask);
        }

        private void textBoxAddATask_Leave(object sender, EventArgs e)
        {
            _TextBox_Leave(textBoxAddATask);
        }

        private void textBoxAddBTask_Leave(object sender, EventArgs e)
        {
            _TextBox_Leave(textBoxAddBTask);
        }

        private void textBoxAddCTask_Leave(object sender, EventArgs e)
        {
            _TextBox_Leave(textBoxAddCTask);
        }

        /// <summary>
        /// Adds a task only on Enter ("\r"), and only when the trimmed text is neither empty nor
        /// either placeholder prompt. So pressing Enter on the grey prompt adds nothing.
        /// </summary>
        private void textBoxAddATask_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.ToString().Equals("\r") && !textBoxAddATask.Text.Trim().Equals("") &&
                !textBoxAddATask.Text.Trim().Equals("Click here to add a new Master Task") &&
                    !textBoxAddATask.Text.Trim().Equals("Click here to add a new Daily Task"))
            {
                _TextBox_KeyPress(textBoxAddATask, "High", true);
            }
        }

        private void textBoxAddBTask_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.ToString().Equals("\r") && !textBoxAddBTask.Text.Trim().Equals("") &&
                !textBoxAddBTask.Text.Trim().Equals("Click here to add a new Daily Task") &&
                    !textBoxAddBTask.Text.Trim().Equals("Click here to add a new Master Task"))
            {
                _TextBox_KeyPress(textBoxAddBTask, "Normal", true);
            }
        }

        private void textBoxAddCTask_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.ToString().Equals("\r") && !textBoxAddCTask.Text.Trim().Equals("") &&
                !textBoxAddCTask.Text.Trim().Equals("Click here to add a new Master Task") &&
                !textBoxAddCTask.Text.Trim().Equals("Click here to add a new Daily Task"))
            {
                _TextBox_KeyPress(textBoxAddCTask, "Low", true);
            }
        }

        /// <summary>
        /// On click, clears the grey placeholder prompt and switches to normal text colour. Real
        /// typed text is left alone.
        /// </summary>
        private void _TextBox_Click(TextBox txtBox)
        {
            if (txtBox.Text.Equals("Click here to add a new Master Task") || txtBox.Text.Equals("Click here to add a new Daily Task"))
            {
                txtBox.Text = "";
                txtBox.ForeColor = Color.FromName("ControlText");
            }
        }

        /// <summary>
        /// When the box is left empty, restores a placeholder. Tab index 1 gets the Master prompt
        /// and any other tab gets the Daily prompt, greyed out.
        /// </summary>
        private void _TextBox_Leave(TextBox txtBox)
        {
            if (txtBox.Text.Trim().Equals(""))
            {
                if (tabControlDailyToMaster.SelectedIndex.Equals(1))
                {
                    txtBox.Text = "Click here to add a new Master Task";
                }
                else
                {
                    txtBox.Text = "Click here to add a new Daily Task";
                }
                txtBox.ForeColor = Color.FromName("ControlDarkDark");
            }
        }
        
        /// <summary>
        /// Creates the Outlook task first, then appends a matching row to the list. The grid is
        /// rebuilt from a fresh DataTable that copies every existing row plus the new one. The
        /// editor then opens on the new last row and the text box is reset to its prompt.
        /// </summary>
        private void _TextBox_KeyPress(TextBox txtBox, string sPriority, bool blankSubject)
        {
            Microsoft.Office.Interop.Outlook.TaskItem olkTaskItem = null;

            try
            {
                // Picks the view from the priority string. "High" maps to A, "Normal" to B, and
                // anything else falls to C.
                GridView gridView = gridViewC;
                if (sPriority.Equals("High"))
                {
                    gridView = gridViewA;                   
                }
                else if (sPriority.Equals("Normal"))
                {
                    gridView = gridViewB;
                }

                _GridView_lostFocus(gridView);

                // On the daily tab (index 0) the task gets the calendar's current date as both
                // dates. On the master tab it gets NULL_DATE and the true flag instead.
                if (tabControlDailyToMaster.SelectedIndex.Equals(0))
                {
                    olkTaskItem = OutLook.AddNewTask(false, txtBox.Text, "Normal", planCalendar.CurrentDate.ToShortDateString(), planCalendar.CurrentDate.ToShortDateString(), sPriority, "", null, false, null);
                }
                else
                {
                    olkTaskItem = OutLook.AddNewTask(false, txtBox.Text, "Normal", OutlookClassLibraries.Constants.NULL_DATE.ToShortDateString(), OutlookClassLibraries.Constants.NULL_DATE.ToShortDateString(), sPriority, "", null, true, null);
                }
              
                DataTable dt = new DataTable();                
                _CreateDataTableColumns(dt);
                
                GridControl grdCtrl = gridCTask;
                if (sPriority.Equals("High"))
                {
                    grdCtrl = gridATask;
                }
                else if (sPriority.Equals("Normal"))
                {
                    grdCtrl = gridBTask;
                }
                // With auto-rank on, the rank is the grid's prefix plus the next position. For
                // example, 3 existing rows give the prefix plus "4". With auto-rank off, only the
                // prefix is used.
                string strRank = Common.GetGridRank(grdCtrl.Name);
                GridView grdView = (GridView)grdCtrl.Views[0];

                if (chkAutoRank.Checked)
                {
                    strRank += (grdView.RowCount + 1);
                }

                grdCtrl.Focus();

                // Status and Project are made unfocusable while the grid is rebuilt and focused,
                // so focus cannot settle on them. They are made focusable again after the editor
                // opens.
                grdView.Columns["Status"].OptionsColumn.AllowFocus = false;
                grdView.Columns["Project"].OptionsColumn.AllowFocus = false;

                for (int i = 0; i < grdView.RowCount; i++)
                {
                    DataRow row = dt.NewRow();

                    // Copies by column name, so every column created by _CreateDataTableColumns
                    // must exist in the grid's current data rows, or this throws.
                    foreach (DataColumn dc in dt.Columns)
                    {
                        row[dc.ColumnName] = grdView.GetDataRow(i)[dc.ColumnName];
                    }

                    dt.Rows.Add(row);
                }

                // Fills fields 0 to 10 by position. The rank goes to 1, the typed text to 2, the
                // Outlook EntryID to 5 (the row's link back to the task) and today's date to 6.
                // The positions must match the column order built above.
                DataRow newrow = dt.NewRow();
                newrow[0] = false;
                newrow[1] = strRank;
                newrow[2] = txtBox.Text;

                newrow[3] = "Normal";

                newrow[4] = false;
                newrow[5] = olkTaskItem.EntryID.ToString();
                newrow[6] = DateTime.Now.ToShortDateString();
                newrow[7] = "False";
                newrow[8] = "";
                newrow[9] = "";

                
                if (olkTaskItem.Subject == null && !blankSubject)
                {
                    newrow[9] = "N";
                }                

                newrow[10] = "";
                
                dt.Rows.Add(newrow);

                // Clearing DataSource before assigning the new table makes the grid rebind to the
                // rebuilt table.
                grdCtrl.DataSource = null;
                grdCtrl.DataSource = dt;

                grdView.Focus();
                grdView.ClearSelection();
                
                // The new task is the last row (RowCount - 1). It is selected and focused so
                // ShowEditor opens on it for immediate editing.
                grdView.SelectRange(grdView.RowCount - 1, grdView.RowCount - 1);
                grdView.FocusedRowHandle = grdView.RowCount - 1;

                grdView.ShowEditor();

                grdView.Columns["Subject"].OptionsColumn.AllowFocus = true;
                grdView.Columns["Project"].OptionsColumn.AllowFocus = true;
                grdView.Columns["Status"].OptionsColumn.AllowFocus = true;
                
                if (tabControlDailyToMaster.SelectedIndex.Equals(1))
                {
                    txtBox.Text = "Click here to add a new Master Task";
                }
                else
                {
                    txtBox.Text = "Click here to add a new Daily Task";
                }
                txtBox.ForeColor = Color.FromName("ControlDarkDark");
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/_TextBox_KeyPress");
            }
            finally
            {
                // Releases the Outlook COM object in every case. If task creation failed, the item
                // is null, the release throws, and the empty catch absorbs it.
                try
                {
                    Marshal.ReleaseComObject(olkTaskItem);
                }
                catch { }
            }
        }

        /// <summary>
        /// Reacts only when a non-empty project is chosen. After the shared combo handling, the
        /// view re-layouts so the new project shows.
        /// </summary>
        private void ProjectComboBoxA_CloseUp(object sender, CloseUpEventArgs e)
        {
            if (!e.Value.ToString().Trim().Equals(""))
            {
                try
                {
                    _ProjectComboActions(e, gridViewA, ProjectComboBoxA);

                    gridViewA.LayoutChanged();  
                }
                catch (Exception ex)
                {
                    OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/ProjectComboBoxA_CloseUp");
                }
            }
        }

        private void ProjectComboBoxB_CloseUp(object sender, CloseUpEventArgs e)
        {
            if (!e.Value.ToString().Trim().Equals(""))
            {
                try
                {
                    _ProjectComboActions(e, gridViewB, ProjectComboBoxB);

                    gridViewB.LayoutChanged();  
                }
                catch (Exception ex)
                {
                    OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/ProjectComboBoxB_CloseUp");
                }
            }
        }

        private void ProjectComboBoxC_CloseUp(object sender, CloseUpEventArgs e)
        {
            if (!e.Value.ToString().Trim().Equals(""))
            {
                try
                {
                    _ProjectComboActions(e, gridViewC, ProjectComboBoxC);
                    gridViewC.LayoutChanged();
                }
                catch (Exception ex)
                {
                    OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/ProjectComboBoxC_CloseUp");
                }
            }
        }

        /// <summary>
        /// Writes the project chosen in a list's project combo into the focused row: its name into
        /// Project and its ID, looked up by name in m_dtProjects, into ProjId. The blank entry
        /// clears both. The row is flagged IsChanged so the next save writes the project back.
        /// </summary>
        private void _ProjectComboActions(CloseUpEventArgs e, GridView gridView, DevExpress.XtraEditors.Repository.RepositoryItemComboBox comboBox)
        {
            string sProjectName = e.Value.ToString().Trim();
            string sProjectID = "";
            DataRow[] drs = m_dtProjects.Select("ProjectName='" + sProjectName.Replace("'", "''") + "'");

            if (drs.Length > 0)
            {
                sProjectID = drs[0][0].ToString();
            }
            gridView.SetRowCellValue(gridView.FocusedRowHandle, gridView.Columns["Project"], sProjectName);
            gridView.SetRowCellValue(gridView.FocusedRowHandle, gridView.Columns["ProjId"], sProjectID);
            gridView.SetRowCellValue(gridView.FocusedRowHandle, gridView.Columns["IsChanged"], true);
            isChanged = true;
        }

        /// <summary>
        /// Runs repeatedly while a drag moves over a list. It repaints this grid, invalidates the
        /// other two so stale lines vanish, sets the drop effect, and paints a red line with a rank
        /// label at the pointer.
        /// </summary>
        private void _Grid_DragOver(GridControl grdDragOver, GridView grdView, DragEventArgs e)
        {
            try
            {
                // DragEventArgs gives screen coordinates, so they are converted to this grid's
                // client space before hit-testing.
                Point pt = grdDragOver.PointToClient(new Point(e.X, e.Y));
                int HitLoc = 0, prevHitLoc = 0;

                GridHitInfo hi = grdView.CalcHitInfo(pt);
                #region Remove Row from List

                // When the list has rows and the focused row's subject is blank (a task being
                // added), that row is deleted and the drop is refused for this move.
                if ((grdView.RowCount != 0) && grdView.GetRowCellDisplayText(grdView.FocusedRowHandle, grdView.Columns["Subject"]).Trim() == "")
                {
                    grdView.DeleteRow(grdView.FocusedRowHandle);
                    e.Effect = System.Windows.Forms.DragDropEffects.None;
                    return;
                }

                #endregion

                // GetDragObject's result is compared with the hovered row handle below. A value of
                // 0 or more that differs from that handle marks a real move to another position.
                int index = GetDragObject(grdDragOver, e.Data);

                // Refresh repaints this grid at once, erasing the previously drawn line before a
                // new one is painted. The Invalidate calls below let the other two grids repaint
                // later.
                grdDragOver.Refresh();

                if (grdDragOver.Equals(gridATask))
                {
                    gridBTask.Invalidate();
                    gridCTask.Invalidate();
                }
                else if (grdDragOver.Equals(gridBTask))
                {
                    gridATask.Invalidate();
                    gridCTask.Invalidate();
                }
                else
                {
                    gridATask.Invalidate();
                    gridBTask.Invalidate();
                }

                #region Setting the Effect

                //if drop is after a row, and rank changes to the new listview.
                if (hi.InRow && index >= 0 && index != hi.RowHandle && chkAutoRank.Checked)
                {
                    // Bit 8 of KeyState is the Ctrl key. Holding Ctrl copies and otherwise the
                    // item moves.
                    if ((e.KeyState & 8) != 0)
                    {
                        e.Effect = DragDropEffects.Copy;
                    }
                    else
                    {
                        e.Effect = DragDropEffects.Move;
                    }
                }
                //If no rows in the view, then drop after a row, and rank changes to the new listview
                else if (hi.RowHandle.Equals(GridControl.InvalidRowHandle))
                {
                    if ((e.KeyState & 8) != 0)
                    {
                        e.Effect = DragDropEffects.Copy;
                    }
                    else
                    {
                        e.Effect = DragDropEffects.Move;
                    }
                }
                //if the drop is done on the same listview.
                else
                {
                    e.Effect = DragDropEffects.Move;
                }

                #endregion

                #region DrawLine Strings

                // HitLoc and prevHitLoc start at 0 on every call, so the values computed here do
                // not carry over to the next drag-over event.
                if (hi.HitTest.Equals(GridHitTest.RowCell) || ((hi.RowHandle.Equals(GridControl.InvalidRowHandle)) && (hi.HitTest.Equals(GridHitTest.EmptyRow))))
                {
                    if ((prevHitLoc - hi.HitPoint.Y) < 10 || HitLoc < hi.HitPoint.Y)
                    {
                        prevHitLoc = hi.HitPoint.Y + 10;
                    }
                    else if ((prevHitLoc - hi.HitPoint.Y) > 10 || HitLoc > hi.HitPoint.Y)
                    {
                        prevHitLoc = hi.HitPoint.Y - 10;
                    }
                    HitLoc = hi.HitPoint.Y;
                }


                Rectangle rt;
                Graphics g = grdDragOver.CreateGraphics();

                Brush fillbrush = new SolidBrush(Color.FromArgb(255, 0, 0));

                int Num = 0;
                string Msg = "";

                // Num is the 1-based position shown in the label. It is 1 over the column header
                // and RowCount + 1 over the empty area below the rows, for example 5 with 4 rows.
                // Over a row it is that row handle + 1.
                if ((hi.RowHandle.Equals(GridControl.InvalidRowHandle)) && (hi.HitTest.Equals(GridHitTest.Column)))
                {
                    Num = 1;
                }
                else if ((hi.RowHandle.Equals(GridControl.InvalidRowHandle)) && (hi.HitTest.Equals(GridHitTest.EmptyRow)))
                {
                    Num = grdView.RowCount + 1;
                }
                else
                {
                    Num = hi.RowHandle + 1;
                }

                if (chkAutoRank.Checked)
                {
                    Msg = Common.GetGridRank(grdDragOver.Name) + Num.ToString();
                }
                else
                {
                    // With auto-rank off, the label reuses the rank text of the row above the
                    // insertion point, minus its first character. If that cell reads "B7", the
                    // label is the grid prefix plus "7". At the top, " 1" gives "1".
                    int lastHandle = 0;
                    if (hi.RowHandle.Equals(GridControl.InvalidRowHandle))
                    {
                       lastHandle = grdView.RowCount;
                    }
                    else
                    {
                        lastHandle = hi.RowHandle;
                    }

                    string PrevRank = "";
                    if (lastHandle.Equals(0))
                    {
                        PrevRank = " 1";
                    }
                    else
                    {
                        PrevRank = grdView.GetRowCellValue(lastHandle - 1, grdView.Columns[3]).ToString();
                    }

                    Msg = Common.GetGridRank(grdDragOver.Name) + PrevRank.Substring(1);

                }


                // The line and label are drawn only where the hit test is something other than
                // empty area, a row cell or nothing, such as row edges or the empty row space.
                if (!hi.HitTest.Equals(GridHitTest.EmptyArea) &&
                    !hi.HitTest.Equals(GridHitTest.RowCell) &&
                    !hi.HitTest.Equals(GridHitTest.None))
                {
                    rt = new Rectangle(1, hi.HitPoint.Y, grdDragOver.Width - 20, 1);
                    g.FillRectangle(fillbrush, rt);

                    #region RankChange Box

                    // The 58-pixel-wide blue box is placed so its right edge meets the red line's
                    // right end, 15 pixels above the line. The text is offset 6 pixels inside the
                    // box.
                    using (Brush boxBrush = new SolidBrush(Color.FromArgb(150, 200, 255)))
                    using (Font msgFont = new Font("Arial", 8.5f, FontStyle.Regular, GraphicsUnit.Point, 0))
                    using (Brush textBrush = new SolidBrush(Color.FromName("Black")))
                    {
                        g.FillRectangle(boxBrush, rt.X + rt.Width - 48 - 10, rt.Y - 15, 58, 20);
                        g.DrawString(Msg, msgFont, textBrush, rt.X + rt.Width - 42 - 10, rt.Y - 10);
                    }

                    #endregion
                }

                fillbrush.Dispose();
                g.Dispose();

                #endregion
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/_Grid_DragOver");
            }
        }

        /// <summary>
        /// Shared custom drawing for all three lists. The Project column shows a project name
        /// instead of the stored ID, and the Status column draws an icon chosen by the row's Rank
        /// text.
        /// </summary>
        private void _gridViewCustomDrawCell(RowCellCustomDrawEventArgs e)
        {
            try
            {
                if (e.Column.FieldName.Equals("Project"))
                {

                    if (!e.CellValue.ToString().Trim().Equals(""))
                    {
                        try
                        {
                            string pid = e.CellValue.ToString();
                            // Looks up the stored ID in m_dtProjects and shows field 1 as the
                            // text. An ID with no match keeps its default display text.
                            DataRow[] drs = m_dtProjects.Select("ProjectID='" + pid.Replace("'", "''") + "'");

                            if (drs.Length > 0)
                            {
                                e.DisplayText = drs[0][1].ToString();
                            }

                        }
                        catch (Exception ex)
                        {
                            Common.ReportErrorToGarviria(ex, "_gridViewCustomDrawCell");
                        }
                    }
                }
                else if (e.Column.Caption == "Status")
                {
                    GridView grdView = e.Column.View as GridView;
                    string rank = grdView.GetRowCellValue(e.RowHandle, grdView.Columns["Rank"]).ToString();
                    // Maps the Rank text to an image slot: Normal 0, Completed 1, Delegate 2, In
                    // Process 3, Forward 4. Any other text falls back to slot 1.
                    int imgIndex = 1;

                    if (rank.Equals("Normal"))
                    {
                        imgIndex = 0;
                    }
                    else if (rank.Equals("Completed"))
                    {
                        imgIndex = 1;
                    }
                    else if (rank.Equals("Delegate"))
                    {
                        imgIndex = 2;
                    }
                    else if (rank.Equals("In Process"))
                    {
                        imgIndex = 3;
                    }
                    else if (rank.Equals("Forward"))
                    {
                        imgIndex = 4;
                    }

                    // The bounds check needs the image list to hold more slots than the chosen
                    // index. Slot 4 then draws a separate toolbar image instead of one from
                    // imageList1.
                    if (imgIndex >= 0 && imgIndex < imageList1.Images.Count)
                    {
                        Image img = imageList1.Images[0];
                        
                        if (imgIndex.Equals(4))
                        {
                            img = NordeRixSuiteAddIn.Images.ToolbarImages.GetSmallImage(NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex.ImgGestureForward);
                        }
                        else
                        {
                            img = imageList1.Images[imgIndex];
                        }

                        // Centres the icon vertically in the cell. For example, a 20-pixel-high
                        // cell with 16-pixel images draws at Y + 2, two pixels in from the left
                        // edge.
                        e.Graphics.DrawImage(img, new Point(e.Bounds.X + 2, e.Bounds.Y + (e.Bounds.Height - imageList1.ImageSize.Height) / 2));
                    }

                }
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/_gridView_CustomDrawCell");
            }
        }

        #endregion
    }
}
