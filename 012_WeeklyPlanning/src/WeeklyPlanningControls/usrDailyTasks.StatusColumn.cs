/*
 * Handles mouse releases and focus changes for a week of task grids, one GridView per weekday. A
 * release in the narrow strip from X 8 to 16 does one of two things. On the new-item row it flips
 * that day's bCheck flag. On a task row it switches Status between Completed and Normal, derives
 * an Outlook importance from the first letter of the priority text, passes the row's values to
 * UpdateTask and rebinds all seven grids from m_dtStartDate. The FocusedRowChanged handlers only
 * ever set a day's bCheck flag to true, so each flag is state written both by focus changes and by
 * later clicks. Every MouseUp reads its cell values before the rebind, while the row handles still
 * refer to the rows bound at the time of the click.
 */
using System;
using System.Drawing;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using System.Drawing.Drawing2D;

namespace WeeklyPlanning.WeeklyPlanningControls
{
    public partial class usrDailyTasks : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Monday's release handler; nothing happens unless X, measured from the grid's left edge,
        /// lies in the closed range 8 to 16, so a release at X 7 or 17 is ignored whatever row it
        /// hits.
        /// </summary>
        private void gridViewMon_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {

            // Any exception anywhere below, such as ToString on a null cell value or an
            // out-of-range column index, ends the handler with a message, and Monday's grid is
            // rebound from the stored tasks.
            try
            {
                if (e.X >= 8 && e.X <= 16)
                {
                    // Stays false unless the old Status is one that gets switched to Completed;
                    // UpdateTask receives it as the new completed state.
                    bool status = false;
                    // Captured once so the priority read next and the values sent to UpdateTask
                    // all come from the same row handle.
                    int nOriginalHandle = gridViewMon.FocusedRowHandle;
                    // Column 3 is taken by its index in the Columns collection, unlike Status,
                    // which is looked up by name.
                    string taskPriority = gridViewMon.GetRowCellDisplayText(gridViewMon.FocusedRowHandle, gridViewMon.Columns[3]).ToString();
                    OlImportance nImportance = OlImportance.olImportanceNormal;
                    // Blank or whitespace-only priority keeps Normal importance. The letter test
                    // uses the untrimmed text and case-sensitive Equals, so "A1" gives High and
                    // "C" gives Low, while "B2", "a1" or " A" stay Normal.
                    if (!taskPriority.Trim().Equals(""))
                    {
                        if (taskPriority.Substring(0, 1).Equals("A"))
                        {
                            nImportance = OlImportance.olImportanceHigh;
                        }
                        else if (taskPriority.Substring(0, 1).Equals("C"))
                        {
                            nImportance = OlImportance.olImportanceLow;
                        }

                    }
                    // The release position is turned into a point so CalcHitInfo can find the row
                    // under the pointer.
                    Point point = new Point(e.X, e.Y);
                    // A release on the blank entry row only changes the flag and never saves
                    // anything.
                    if (gridViewMon.CalcHitInfo(point).RowHandle == GridControl.NewItemRowHandle)
                    {
                        // The flag flips only while the first visible column is focused. For
                        // example, if bCheckMon is true, one such click makes it false and a
                        // second click makes it true again.
                        if (gridViewMon.FocusedColumn.VisibleIndex.Equals(0))
                        {
                            if (bCheckMon)
                            {
                                bCheckMon = false;
                            }
                            else
                            {
                                bCheckMon = true;
                            }
                        }
                    }
                    else if (gridViewMon.CalcHitInfo(point).RowHandle >= 0)
                    {
                        // Status is read once into status1 before any write, so the four tests
                        // below all compare against the old value; after Normal becomes Completed,
                        // the later Completed test still sees Normal and does not flip it back.
                        string status1 = gridViewMon.GetRowCellValue(gridViewMon.CalcHitInfo(point).RowHandle, gridViewMon.Columns["Status"]).ToString();
                        if (status1.Equals("Normal"))
                        {
                            gridViewMon.SetRowCellValue(gridViewMon.CalcHitInfo(point).RowHandle, gridViewMon.Columns["Status"], "Completed");
                            status = true;
                        }
                        // In Process and Delegate are also turned into Completed, and unchecking
                        // later returns them to Normal, not to their former text.
                        if (status1.Equals("In Process"))
                        {
                            gridViewMon.SetRowCellValue(gridViewMon.CalcHitInfo(point).RowHandle, gridViewMon.Columns["Status"], "Completed");
                            status = true;
                        }

                        if (status1.Equals("Delegate"))
                        {
                            gridViewMon.SetRowCellValue(gridViewMon.CalcHitInfo(point).RowHandle, gridViewMon.Columns["Status"], "Completed");
                            status = true;
                        }

                        // Only a Completed task is switched back, and status stays false for
                        // UpdateTask. Any Status text not tested here leaves the cell unchanged
                        // but still sends false.
                        if (status1.Equals("Completed"))
                        {
                            gridViewMon.SetRowCellValue(gridViewMon.CalcHitInfo(point).RowHandle, gridViewMon.Columns["Status"], "Normal");
                            status = false;
                        }

                       
                        // Columns 6, 4 and 5 are read as display text from the handle captured at
                        // entry. Column 5's text is also converted by
                        // OutlookClassLibraries.Common.TaskStatus, and the raw priority text goes
                        // along with the computed importance and the date from _Grid_Default_Date.
                        UpdateTask(gridViewMon.GetRowCellDisplayText(nOriginalHandle, gridViewMon.Columns[6]).ToString(), nImportance, gridViewMon.GetRowCellDisplayText(nOriginalHandle, gridViewMon.Columns[4]).ToString(), status, OutlookClassLibraries.Common.TaskStatus(gridViewMon.GetRowCellDisplayText(nOriginalHandle, gridViewMon.Columns[5]).ToString()), taskPriority, _Grid_Default_Date(gridViewMon));
                        // Makes the view redraw with the edited Status cell before the grids are
                        // rebound.
                        gridViewMon.LayoutChanged();
                        // All seven days are rebound, not only Monday. Sunday is at offset 0 and
                        // Saturday at offset 6 from m_dtStartDate, so Monday's gridControMON gets
                        // AddDays(1). The rebinding follows UpdateTask, so the reload happens
                        // after the save.
                        _BindDataGrid(m_dtStartDate, gridControlSun);
                        _BindDataGrid(m_dtStartDate.AddDays(1), gridControMON);
                        _BindDataGrid(m_dtStartDate.AddDays(2), gridControlTue);
                        _BindDataGrid(m_dtStartDate.AddDays(3), gridControlWed);
                        _BindDataGrid(m_dtStartDate.AddDays(4), gridControlThu);
                        _BindDataGrid(m_dtStartDate.AddDays(5), gridControlFri);
                        _BindDataGrid(m_dtStartDate.AddDays(6), gridControlSat);
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("The task could not be updated. " + ex.Message);
                _BindDataGrid(m_dtStartDate.AddDays(1), gridControMON);
            }

        }

        /// <summary>
        /// Tuesday's release handler; it follows the same steps as Monday's, with its task branch
        /// guarded on the handle of the row under the pointer rather than on the focused row.
        /// </summary>
        private void gridViewTue_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
             try
            {
                // Only X is tested against the strip; Y serves only to pick the row through
                // CalcHitInfo.
                if (e.X >= 8 && e.X <= 16)
                {
                    bool status = false;
                    int nOriginalHandle = gridViewTue.FocusedRowHandle;
                    // Priority comes from the focused row's display text in column 3, so
                    // formatting applied by the view is part of what the letter test sees.
                    string taskPriority = gridViewTue.GetRowCellDisplayText(gridViewTue.FocusedRowHandle, gridViewTue.Columns[3]).ToString();
                    OlImportance nImportance = OlImportance.olImportanceNormal;
                    // Trim guards Substring, since text that is non-empty after trimming has at
                    // least one character and Substring(0, 1) cannot throw.
                    if (!taskPriority.Trim().Equals(""))
                    {
                        if (taskPriority.Substring(0, 1).Equals("A"))
                        {
                            nImportance = OlImportance.olImportanceHigh;
                        }
                        else if (taskPriority.Substring(0, 1).Equals("C"))
                        {
                            nImportance = OlImportance.olImportanceLow;
                        }

                    }
                    Point point = new Point(e.X, e.Y);
                    // NewItemRowHandle marks the blank entry row of the view, which holds no task
                    // to save.
                    if (gridViewTue.CalcHitInfo(point).RowHandle == GridControl.NewItemRowHandle)
                    {
                        if (gridViewTue.FocusedColumn.VisibleIndex.Equals(0))
                        {
                            // bCheckTue flips on each qualifying click, from true to false and
                            // from false to true.
                            if (bCheckTue)
                            {
                                bCheckTue = false;
                            }
                            else
                            {
                                bCheckTue = true;
                            }
                        }
                    }
                    else if (gridViewTue.CalcHitInfo(point).RowHandle >= 0)
                    {
                        // GetRowCellValue returns the stored value rather than display text, so
                        // the comparisons below are exact, case-sensitive matches against the
                        // stored Status strings.
                        string status1 = gridViewTue.GetRowCellValue(gridViewTue.CalcHitInfo(point).RowHandle, gridViewTue.Columns["Status"]).ToString();
                        if (status1.Equals("Normal"))
                        {
                            gridViewTue.SetRowCellValue(gridViewTue.CalcHitInfo(point).RowHandle, gridViewTue.Columns["Status"], "Completed");
                            status = true;
                        }
                        if (status1.Equals("In Process"))
                        {
                            gridViewTue.SetRowCellValue(gridViewTue.CalcHitInfo(point).RowHandle, gridViewTue.Columns["Status"], "Completed");
                            status = true;
                        }

                        if (status1.Equals("Delegate"))
                        {
                            gridViewTue.SetRowCellValue(gridViewTue.CalcHitInfo(point).RowHandle, gridViewTue.Columns["Status"], "Completed");
                            status = true;
                        }

                        if (status1.Equals("Completed"))
                        {
                            gridViewTue.SetRowCellValue(gridViewTue.CalcHitInfo(point).RowHandle, gridViewTue.Columns["Status"], "Normal");
                            status = false;
                        }

                        // The new state reaches UpdateTask twice in different forms: as the status
                        // flag, true for Completed, and as the TaskStatus conversion of column 5's
                        // text from the captured row.
                        UpdateTask(gridViewTue.GetRowCellDisplayText(nOriginalHandle, gridViewTue.Columns[6]).ToString(), nImportance, gridViewTue.GetRowCellDisplayText(nOriginalHandle, gridViewTue.Columns[4]).ToString(), status, OutlookClassLibraries.Common.TaskStatus(gridViewTue.GetRowCellDisplayText(nOriginalHandle, gridViewTue.Columns[5]).ToString()), taskPriority, _Grid_Default_Date(gridViewTue));
                        gridViewTue.LayoutChanged();
                        // Rebinding Tuesday's own grid here replaces the rows that were just
                        // edited with the reloaded ones.
                        _BindDataGrid(m_dtStartDate, gridControlSun);
                        _BindDataGrid(m_dtStartDate.AddDays(1), gridControMON);
                        _BindDataGrid(m_dtStartDate.AddDays(2), gridControlTue);
                        _BindDataGrid(m_dtStartDate.AddDays(3), gridControlWed);
                        _BindDataGrid(m_dtStartDate.AddDays(4), gridControlThu);
                        _BindDataGrid(m_dtStartDate.AddDays(5), gridControlFri);
                        _BindDataGrid(m_dtStartDate.AddDays(6), gridControlSat);
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("The task could not be updated. " + ex.Message);
                _BindDataGrid(m_dtStartDate.AddDays(2), gridControlTue);
            }
        }

        /// <summary>
        /// Wednesday's release handler; it switches Status and saves as Tuesday's does, guarding
        /// the task branch on the hit row's handle.
        /// </summary>
        private void gridViewWed_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                // For example, a release at X 12 on a task row passes this test, and at X 20 the
                // handler returns without touching anything.
                if (e.X >= 8 && e.X <= 16)
                {
                    bool status = false;
                    int nOriginalHandle = gridViewWed.FocusedRowHandle;
                    // Priority text is read even for a release on the entry row, where it usually
                    // stays blank and importance stays Normal.
                    string taskPriority = gridViewWed.GetRowCellDisplayText(gridViewWed.FocusedRowHandle, gridViewWed.Columns[3]).ToString();
                    OlImportance nImportance = OlImportance.olImportanceNormal;
                    if (!taskPriority.Trim().Equals(""))
                    {
                        if (taskPriority.Substring(0, 1).Equals("A"))
                        {
                            nImportance = OlImportance.olImportanceHigh;
                        }
                        else if (taskPriority.Substring(0, 1).Equals("C"))
                        {
                            nImportance = OlImportance.olImportanceLow;
                        }

                    }
                    Point point = new Point(e.X, e.Y);
                    // A release on the entry row with any column other than the first focused
                    // leaves bCheckWed as it was.
                    if (gridViewWed.CalcHitInfo(point).RowHandle == GridControl.NewItemRowHandle)
                    {
                        if (gridViewWed.FocusedColumn.VisibleIndex.Equals(0))
                        {
                            if (bCheckWed)
                            {
                                bCheckWed = false;
                            }
                            else
                            {
                                bCheckWed = true;
                            }
                        }
                    }
                    else if (gridViewWed.CalcHitInfo(point).RowHandle >= 0)
                    {
                        // A negative hit handle other than the entry row fails the guard above, so
                        // group or empty-area releases never reach this read.
                        string status1 = gridViewWed.GetRowCellValue(gridViewWed.CalcHitInfo(point).RowHandle, gridViewWed.Columns["Status"]).ToString();
                        if (status1.Equals("Normal"))
                        {
                            gridViewWed.SetRowCellValue(gridViewWed.CalcHitInfo(point).RowHandle, gridViewWed.Columns["Status"], "Completed");
                            status = true;
                        }
                        if (status1.Equals("In Process"))
                        {
                            gridViewWed.SetRowCellValue(gridViewWed.CalcHitInfo(point).RowHandle, gridViewWed.Columns["Status"], "Completed");
                            status = true;
                        }

                        if (status1.Equals("Delegate"))
                        {
                            gridViewWed.SetRowCellValue(gridViewWed.CalcHitInfo(point).RowHandle, gridViewWed.Columns["Status"], "Completed");
                            status = true;
                        }

                        if (status1.Equals("Completed"))
                        {
                            gridViewWed.SetRowCellValue(gridViewWed.CalcHitInfo(point).RowHandle, gridViewWed.Columns["Status"], "Normal");
                            status = false;
                        }
                        // Values are read from the captured row before any grid is rebound.
                        UpdateTask(gridViewWed.GetRowCellDisplayText(nOriginalHandle, gridViewWed.Columns[6]).ToString(), nImportance, gridViewWed.GetRowCellDisplayText(nOriginalHandle, gridViewWed.Columns[4]).ToString(), status, OutlookClassLibraries.Common.TaskStatus(gridViewWed.GetRowCellDisplayText(nOriginalHandle, gridViewWed.Columns[5]).ToString()), taskPriority, _Grid_Default_Date(gridViewWed));
                        gridViewWed.LayoutChanged();
                        // The seven offsets run from 0 for Sunday to 6 for Saturday, so
                        // Wednesday's grid is bound to m_dtStartDate.AddDays(3).
                        _BindDataGrid(m_dtStartDate, gridControlSun);
                        _BindDataGrid(m_dtStartDate.AddDays(1), gridControMON);
                        _BindDataGrid(m_dtStartDate.AddDays(2), gridControlTue);
                        _BindDataGrid(m_dtStartDate.AddDays(3), gridControlWed);
                        _BindDataGrid(m_dtStartDate.AddDays(4), gridControlThu);
                        _BindDataGrid(m_dtStartDate.AddDays(5), gridControlFri);
                        _BindDataGrid(m_dtStartDate.AddDays(6), gridControlSat);
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("The task could not be updated. " + ex.Message);
                _BindDataGrid(m_dtStartDate.AddDays(3), gridControlWed);
            }
        }

        /// <summary>
        /// Thursday's release handler, with the same steps as Tuesday's and the task branch guarded
        /// on the hit row's handle.
        /// </summary>
        private void gridViewThu_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                if (e.X >= 8 && e.X <= 16)
                {
                    bool status = false;
                    // Kept before any edit so the later reads for UpdateTask use this handle even
                    // after SetRowCellValue.
                    int nOriginalHandle = gridViewThu.FocusedRowHandle;
                    string taskPriority = gridViewThu.GetRowCellDisplayText(gridViewThu.FocusedRowHandle, gridViewThu.Columns[3]).ToString();
                    // Default importance when the priority is blank or starts with anything other
                    // than A or C.
                    OlImportance nImportance = OlImportance.olImportanceNormal;
                    if (!taskPriority.Trim().Equals(""))
                    {
                        if (taskPriority.Substring(0, 1).Equals("A"))
                        {
                            nImportance = OlImportance.olImportanceHigh;
                        }
                        else if (taskPriority.Substring(0, 1).Equals("C"))
                        {
                            nImportance = OlImportance.olImportanceLow;
                        }

                    }
                    Point point = new Point(e.X, e.Y);
                    if (gridViewThu.CalcHitInfo(point).RowHandle == GridControl.NewItemRowHandle)
                    {
                        if (gridViewThu.FocusedColumn.VisibleIndex.Equals(0))
                        {
                            // Only the click itself changes the flag here; the focus handler can
                            // set it to true but never back to false.
                            if (bCheckThu)
                            {
                                bCheckThu = false;
                            }
                            else
                            {
                                bCheckThu = true;
                            }
                        }
                    }
                    else if (gridViewThu.CalcHitInfo(point).RowHandle >= 0)
                    {
                        // The hit row is recomputed with CalcHitInfo on every call rather than
                        // stored, and each call uses the same point.
                        string status1 = gridViewThu.GetRowCellValue(gridViewThu.CalcHitInfo(point).RowHandle, gridViewThu.Columns["Status"]).ToString();
                        if (status1.Equals("Normal"))
                        {
                            gridViewThu.SetRowCellValue(gridViewThu.CalcHitInfo(point).RowHandle, gridViewThu.Columns["Status"], "Completed");
                            status = true;
                        }
                        if (status1.Equals("In Process"))
                        {
                            gridViewThu.SetRowCellValue(gridViewThu.CalcHitInfo(point).RowHandle, gridViewThu.Columns["Status"], "Completed");
                            status = true;
                        }

                        if (status1.Equals("Delegate"))
                        {
                            gridViewThu.SetRowCellValue(gridViewThu.CalcHitInfo(point).RowHandle, gridViewThu.Columns["Status"], "Completed");
                            status = true;
                        }

                        if (status1.Equals("Completed"))
                        {
                            gridViewThu.SetRowCellValue(gridViewThu.CalcHitInfo(point).RowHandle, gridViewThu.Columns["Status"], "Normal");
                            status = false;
                        }

                        // The date argument comes from _Grid_Default_Date for this view, while the
                        // task fields come from columns 6, 4 and 5 of the captured row.
                        UpdateTask(gridViewThu.GetRowCellDisplayText(nOriginalHandle, gridViewThu.Columns[6]).ToString(), nImportance, gridViewThu.GetRowCellDisplayText(nOriginalHandle, gridViewThu.Columns[4]).ToString(), status, OutlookClassLibraries.Common.TaskStatus(gridViewThu.GetRowCellDisplayText(nOriginalHandle, gridViewThu.Columns[5]).ToString()), taskPriority, _Grid_Default_Date(gridViewThu));
                        // Refreshes Thursday's view layout so the changed Status is drawn before
                        // the rebinding starts.
                        gridViewThu.LayoutChanged();
                        _BindDataGrid(m_dtStartDate, gridControlSun);
                        _BindDataGrid(m_dtStartDate.AddDays(1), gridControMON);
                        _BindDataGrid(m_dtStartDate.AddDays(2), gridControlTue);
                        _BindDataGrid(m_dtStartDate.AddDays(3), gridControlWed);
                        _BindDataGrid(m_dtStartDate.AddDays(4), gridControlThu);
                        _BindDataGrid(m_dtStartDate.AddDays(5), gridControlFri);
                        _BindDataGrid(m_dtStartDate.AddDays(6), gridControlSat);
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("The task could not be updated. " + ex.Message);
                _BindDataGrid(m_dtStartDate.AddDays(4), gridControlThu);
            }
        }

        /// <summary>
        /// Friday's release handler; like Monday's, its task branch is guarded on the hit row's
        /// handle, and Status is read and written at that row under the pointer.
        /// </summary>
        private void gridViewFri_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                if (e.X >= 8 && e.X <= 16)
                {
                    bool status = false;
                    int nOriginalHandle = gridViewFri.FocusedRowHandle;
                    // The display text of column 3 is read as it appears in the grid, so "A" must
                    // be its literal first character.
                    string taskPriority = gridViewFri.GetRowCellDisplayText(gridViewFri.FocusedRowHandle, gridViewFri.Columns[3]).ToString();
                    OlImportance nImportance = OlImportance.olImportanceNormal;
                    if (!taskPriority.Trim().Equals(""))
                    {
                        if (taskPriority.Substring(0, 1).Equals("A"))
                        {
                            nImportance = OlImportance.olImportanceHigh;
                        }
                        else if (taskPriority.Substring(0, 1).Equals("C"))
                        {
                            nImportance = OlImportance.olImportanceLow;
                        }

                    }
                    Point point = new Point(e.X, e.Y);
                    // The entry-row branch and the task branch exclude each other, so a single
                    // release either toggles bCheckFri or saves a task, never both.
                    if (gridViewFri.CalcHitInfo(point).RowHandle == GridControl.NewItemRowHandle)
                    {
                        if (gridViewFri.FocusedColumn.VisibleIndex.Equals(0))
                        {
                            if (bCheckFri)
                            {
                                bCheckFri = false;
                            }
                            else
                            {
                                bCheckFri = true;
                            }
                        }
                    }
                    else if (gridViewFri.CalcHitInfo(point).RowHandle >= 0)
                    {
                        // Status is looked up by column name, so this read keeps working if the
                        // Status column moves, unlike the index-based reads of columns 3 to 6.
                        string status1 = gridViewFri.GetRowCellValue(gridViewFri.CalcHitInfo(point).RowHandle, gridViewFri.Columns["Status"]).ToString();
                        if (status1.Equals("Normal"))
                        {
                            gridViewFri.SetRowCellValue(gridViewFri.CalcHitInfo(point).RowHandle, gridViewFri.Columns["Status"], "Completed");
                            status = true;
                        }
                        // Sequential ifs, not else-ifs, are used; they stay exclusive because
                        // status1 holds one fixed value.
                        if (status1.Equals("In Process"))
                        {
                            gridViewFri.SetRowCellValue(gridViewFri.CalcHitInfo(point).RowHandle, gridViewFri.Columns["Status"], "Completed");
                            status = true;
                        }

                        if (status1.Equals("Delegate"))
                        {
                            gridViewFri.SetRowCellValue(gridViewFri.CalcHitInfo(point).RowHandle, gridViewFri.Columns["Status"], "Completed");
                            status = true;
                        }

                        if (status1.Equals("Completed"))
                        {
                            gridViewFri.SetRowCellValue(gridViewFri.CalcHitInfo(point).RowHandle, gridViewFri.Columns["Status"], "Normal");
                            status = false;
                        }
                        // The save happens before the layout refresh and the reload, so the
                        // rebinding below follows the new state.
                        UpdateTask(gridViewFri.GetRowCellDisplayText(nOriginalHandle, gridViewFri.Columns[6]).ToString(), nImportance, gridViewFri.GetRowCellDisplayText(nOriginalHandle, gridViewFri.Columns[4]).ToString(), status, OutlookClassLibraries.Common.TaskStatus(gridViewFri.GetRowCellDisplayText(nOriginalHandle, gridViewFri.Columns[5]).ToString()), taskPriority, _Grid_Default_Date(gridViewFri));
                        gridViewFri.LayoutChanged();

                        // Every grid is rebound in order from Sunday to Saturday, each to its own
                        // offset from m_dtStartDate.
                        _BindDataGrid(m_dtStartDate, gridControlSun);
                        _BindDataGrid(m_dtStartDate.AddDays(1), gridControMON);
                        _BindDataGrid(m_dtStartDate.AddDays(2), gridControlTue);
                        _BindDataGrid(m_dtStartDate.AddDays(3), gridControlWed);
                        _BindDataGrid(m_dtStartDate.AddDays(4), gridControlThu);
                        _BindDataGrid(m_dtStartDate.AddDays(5), gridControlFri);
                        _BindDataGrid(m_dtStartDate.AddDays(6), gridControlSat);
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("The task could not be updated. " + ex.Message);
                _BindDataGrid(m_dtStartDate.AddDays(5), gridControlFri);
            }
        }

        /// <summary>
        /// Saturday's release handler, with the same steps as Tuesday's and the task branch guarded
        /// on the hit row's handle.
        /// </summary>
        private void gridViewSat_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                if (e.X >= 8 && e.X <= 16)
                {
                    bool status = false;
                    int nOriginalHandle = gridViewSat.FocusedRowHandle;
                    string taskPriority = gridViewSat.GetRowCellDisplayText(gridViewSat.FocusedRowHandle, gridViewSat.Columns[3]).ToString();
                    OlImportance nImportance = OlImportance.olImportanceNormal;
                    // For example, priority "C3" gives Low importance here, and the string "C3"
                    // itself is still passed on to UpdateTask.
                    if (!taskPriority.Trim().Equals(""))
                    {
                        if (taskPriority.Substring(0, 1).Equals("A"))
                        {
                            nImportance = OlImportance.olImportanceHigh;
                        }
                        else if (taskPriority.Substring(0, 1).Equals("C"))
                        {
                            nImportance = OlImportance.olImportanceLow;
                        }

                    }
                    Point point = new Point(e.X, e.Y);
                    if (gridViewSat.CalcHitInfo(point).RowHandle == GridControl.NewItemRowHandle)
                    {
                        // VisibleIndex 0 is the leftmost shown column; a column that is hidden or
                        // moved changes which column this test accepts.
                        if (gridViewSat.FocusedColumn.VisibleIndex.Equals(0))
                        {
                            if (bCheckSat)
                            {
                                bCheckSat = false;
                            }
                            else
                            {
                                bCheckSat = true;
                            }
                        }
                    }
                    else if (gridViewSat.CalcHitInfo(point).RowHandle >= 0)
                    {
                        // Status is read at the hit row, so a release on a task row switches that
                        // row's Status cell.
                        string status1 = gridViewSat.GetRowCellValue(gridViewSat.CalcHitInfo(point).RowHandle, gridViewSat.Columns["Status"]).ToString();
                        if (status1.Equals("Normal"))
                        {
                            gridViewSat.SetRowCellValue(gridViewSat.CalcHitInfo(point).RowHandle, gridViewSat.Columns["Status"], "Completed");
                            status = true;
                        }
                        if (status1.Equals("In Process"))
                        {
                            gridViewSat.SetRowCellValue(gridViewSat.CalcHitInfo(point).RowHandle, gridViewSat.Columns["Status"], "Completed");
                            status = true;
                        }

                        if (status1.Equals("Delegate"))
                        {
                            gridViewSat.SetRowCellValue(gridViewSat.CalcHitInfo(point).RowHandle, gridViewSat.Columns["Status"], "Completed");
                            status = true;
                        }

                        // This test runs last and uses the original text, so a task that was just
                        // completed above is not reverted.
                        if (status1.Equals("Completed"))
                        {
                            gridViewSat.SetRowCellValue(gridViewSat.CalcHitInfo(point).RowHandle, gridViewSat.Columns["Status"], "Normal");
                            status = false;
                        }

                        // status holds true only when the old Status was Normal, In Process or
                        // Delegate.
                        UpdateTask(gridViewSat.GetRowCellDisplayText(nOriginalHandle, gridViewSat.Columns[6]).ToString(), nImportance, gridViewSat.GetRowCellDisplayText(nOriginalHandle, gridViewSat.Columns[4]).ToString(), status, OutlookClassLibraries.Common.TaskStatus(gridViewSat.GetRowCellDisplayText(nOriginalHandle, gridViewSat.Columns[5]).ToString()), taskPriority, _Grid_Default_Date(gridViewSat));
                        gridViewSat.LayoutChanged();
                        // Saturday's own grid is rebound last, at AddDays(6), after the other six
                        // days.
                        _BindDataGrid(m_dtStartDate, gridControlSun);
                        _BindDataGrid(m_dtStartDate.AddDays(1), gridControMON);
                        _BindDataGrid(m_dtStartDate.AddDays(2), gridControlTue);
                        _BindDataGrid(m_dtStartDate.AddDays(3), gridControlWed);
                        _BindDataGrid(m_dtStartDate.AddDays(4), gridControlThu);
                        _BindDataGrid(m_dtStartDate.AddDays(5), gridControlFri);
                        _BindDataGrid(m_dtStartDate.AddDays(6), gridControlSat);
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("The task could not be updated. " + ex.Message);
                _BindDataGrid(m_dtStartDate.AddDays(6), gridControlSat);
            }
        }

        /// <summary>
        /// Marks Sunday for entry when focus moves onto the new-item row; moving focus away does
        /// not clear bCheckSun.
        /// </summary>
        private void gridViewSun_FocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e)
        {
            if (gridViewSun.FocusedRowHandle.Equals(GridControl.NewItemRowHandle))
            {
                bCheckSun = true;
            }
        }

        /// <summary>
        /// Sets bCheckMon to true whenever the new-item row gains focus, and a later check-strip
        /// click on that row with the first column focused can flip it back to false.
        /// </summary>
        private void gridViewMon_FocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e)
        {
            if (gridViewMon.FocusedRowHandle.Equals(GridControl.NewItemRowHandle))
            {
                bCheckMon = true;
            }
        }

        /// <summary>
        /// Tuesday's focus handler; it only ever writes true, so bCheckTue is cleared only by a
        /// click in Tuesday's MouseUp handler.
        /// </summary>
        private void gridViewTue_FocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e)
        {
            if (gridViewTue.FocusedRowHandle.Equals(GridControl.NewItemRowHandle))
            {
                bCheckTue = true;
            }
        }

        /// <summary>
        /// Marks Wednesday for entry when the new-item row of its view becomes focused; focus on a
        /// task row leaves bCheckWed unchanged.
        /// </summary>
        private void gridViewWed_FocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e)
        {
            if (gridViewWed.FocusedRowHandle.Equals(GridControl.NewItemRowHandle))
            {
                bCheckWed = true;
            }
        }

        /// <summary>
        /// Sets bCheckThu to true on focus of Thursday's entry row; it reads the view's own
        /// FocusedRowHandle rather than the event arguments.
        /// </summary>
        private void gridViewThu_FocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e)
        {
            if (gridViewThu.FocusedRowHandle.Equals(GridControl.NewItemRowHandle))
            {
                bCheckThu = true;
            }
        }

        /// <summary>
        /// Marks Friday for entry when its new-item row gains focus; nothing here sets bCheckFri to
        /// false.
        /// </summary>
        private void gridViewFri_FocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e)
        {
            if (gridViewFri.FocusedRowHandle.Equals(GridControl.NewItemRowHandle))
            {
                bCheckFri = true;
            }
        }

        /// <summary>
        /// Sunday's release handler; it follows the same steps as Tuesday's.
        /// </summary>
        private void gridViewSun_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                if (e.X >= 8 && e.X <= 16)
                {
                    bool status = false;
                    int nOriginalHandle = gridViewSun.FocusedRowHandle;
                    string taskPriority = gridViewSun.GetRowCellDisplayText(gridViewSun.FocusedRowHandle, gridViewSun.Columns[3]).ToString();
                    OlImportance nImportance = OlImportance.olImportanceNormal;
                    if (!taskPriority.Trim().Equals(""))
                    {
                        if (taskPriority.Substring(0, 1).Equals("A"))
                        {
                            nImportance = OlImportance.olImportanceHigh;
                        }
                        else if (taskPriority.Substring(0, 1).Equals("C"))
                        {
                            nImportance = OlImportance.olImportanceLow;
                        }
                    }
                    Point point = new Point(e.X, e.Y);
                    if (gridViewSun.CalcHitInfo(point).RowHandle == GridControl.NewItemRowHandle)
                    {
                        if (gridViewSun.FocusedColumn.VisibleIndex.Equals(0))
                        {
                            bCheckSun = !bCheckSun;
                        }
                    }
                    else if (gridViewSun.CalcHitInfo(point).RowHandle >= 0)
                    {
                        string status1 = gridViewSun.GetRowCellValue(gridViewSun.CalcHitInfo(point).RowHandle, gridViewSun.Columns["Status"]).ToString();
                        if (status1.Equals("Normal") || status1.Equals("In Process") || status1.Equals("Delegate"))
                        {
                            gridViewSun.SetRowCellValue(gridViewSun.CalcHitInfo(point).RowHandle, gridViewSun.Columns["Status"], "Completed");
                            status = true;
                        }
                        if (status1.Equals("Completed"))
                        {
                            gridViewSun.SetRowCellValue(gridViewSun.CalcHitInfo(point).RowHandle, gridViewSun.Columns["Status"], "Normal");
                            status = false;
                        }

                        UpdateTask(gridViewSun.GetRowCellDisplayText(nOriginalHandle, gridViewSun.Columns[6]).ToString(), nImportance, gridViewSun.GetRowCellDisplayText(nOriginalHandle, gridViewSun.Columns[4]).ToString(), status, OutlookClassLibraries.Common.TaskStatus(gridViewSun.GetRowCellDisplayText(nOriginalHandle, gridViewSun.Columns[5]).ToString()), taskPriority, _Grid_Default_Date(gridViewSun));
                        gridViewSun.LayoutChanged();
                        _BindDataGrid(m_dtStartDate, gridControlSun);
                        _BindDataGrid(m_dtStartDate.AddDays(1), gridControMON);
                        _BindDataGrid(m_dtStartDate.AddDays(2), gridControlTue);
                        _BindDataGrid(m_dtStartDate.AddDays(3), gridControlWed);
                        _BindDataGrid(m_dtStartDate.AddDays(4), gridControlThu);
                        _BindDataGrid(m_dtStartDate.AddDays(5), gridControlFri);
                        _BindDataGrid(m_dtStartDate.AddDays(6), gridControlSat);
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("The task could not be updated. " + ex.Message);
                _BindDataGrid(m_dtStartDate, gridControlSun);
            }
        }

        private void gridViewSun_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e) { _DrawStatusCell(gridViewSun, bCheckSun, e); }
        private void gridViewMon_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e) { _DrawStatusCell(gridViewMon, bCheckMon, e); }
        private void gridViewTue_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e) { _DrawStatusCell(gridViewTue, bCheckTue, e); }
        private void gridViewWed_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e) { _DrawStatusCell(gridViewWed, bCheckWed, e); }
        private void gridViewThu_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e) { _DrawStatusCell(gridViewThu, bCheckThu, e); }
        private void gridViewFri_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e) { _DrawStatusCell(gridViewFri, bCheckFri, e); }
        private void gridViewSat_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e) { _DrawStatusCell(gridViewSat, bCheckSat, e); }

        /// <summary>
        /// Draws the status image in a day's check column: image 1 for Completed, 2 for In Process,
        /// 3 for Delegate and 0 otherwise. On the new-item row the image follows the day's bCheck
        /// flag (true: open, image 0; false: completed, image 1), and the row's Completed cell is
        /// set to match, so a task typed there is created in the state shown.
        /// </summary>
        private void _DrawStatusCell(GridView view, bool bCheck, RowCellCustomDrawEventArgs e)
        {
            try
            {
                if (e.Column.Name != "colCheckBox" && e.Column.AbsoluteIndex != 7)
                    return;
                int iImage = -1;
                if (e.RowHandle >= 0)
                {
                    string sStatus = view.GetRowCellValue(e.RowHandle, view.Columns["Status"]).ToString();
                    iImage = sStatus.Equals("Completed") ? 1 : sStatus.Equals("In Process") ? 2 : sStatus.Equals("Delegate") ? 3 : 0;
                }
                else if (e.RowHandle.Equals(GridControl.NewItemRowHandle))
                {
                    iImage = bCheck ? 0 : 1;
                    CheckState state = bCheck ? CheckState.Unchecked : CheckState.Checked;
                    if (!state.Equals(view.GetRowCellValue(e.RowHandle, view.Columns[2])))
                        view.SetRowCellValue(e.RowHandle, view.Columns[2], state);
                }
                if (iImage >= 0 && iImage < imageList1.Images.Count)
                {
                    e.Graphics.DrawImage(imageList1.Images[iImage], new Point(e.Bounds.X + 2, e.Bounds.Y + (e.Bounds.Height - imageList1.ImageSize.Height) / 2));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The status check boxes take no input of their own: the status strip's MouseUp handlers
        /// change the status.
        /// </summary>
        private void repositoryItemCheckEdit1_Enter(object sender, EventArgs e)
        {
        }

        private void repositoryItemCheckEdit7_KeyDown(object sender, KeyEventArgs e)
        {
        }
    }
}
