/*
 * Handles keyboard, focus, mouse and sort events for the day grids of the task list. ProcessCmdKey
 * works on the first view of the grid that ReturnGrid gives: it deletes the focused task, copies
 * selected editor text, moves across the two editable columns on Return, and collapses a full
 * selection on Left or Right. The editor leave handlers save the subject and rank text into static
 * fields and set m_IsClick, which arrow and Return keys clear. GetWeekDays turns the calendar's
 * WorkDay registry bitmask into Janus day flags, and CustomColumnSort orders rows by a sort string
 * built by TaskHelper.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Globalization;
using Microsoft.Win32;
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;

using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid;
using DevExpress.XtraEditors;
using Outlook = Microsoft.Office.Interop.Outlook;
using JanusSchedule = Janus.Windows.Schedule;

namespace WeeklyPlanning.WeeklyPlanningControls
{
	public partial class usrDailyTasks : System.Windows.Forms.UserControl
	{
		public delegate void DataDroped ();
		public delegate void DragItem(string eDragItem, DateTime dtDeadline);
		public delegate void DailyTaskDropFired();
		public delegate void MasterEnableToolbar(bool eDragItem);
		public delegate void DataDropedDate (DateTime dtDeadLine);

		/// <summary>
		/// Backing delegates of the events declared in usrDailyTasks.WeekBinding.cs, one for each
		/// event and named after it. The control raises them unchecked and
		/// each page subscribes to some only, so each starts with a handler that does nothing.
		/// </summary>
		private MasterEnableToolbar masterEnableToolbarHandlers = delegate { }, masterEnableToolbarPasteHandlers = delegate { };
		private DataDroped dataDropedHandlers = delegate { }, compassDropedHandlers = delegate { };
		private DataDropedDate goalsDropedHandlers = delegate { };
		private DailyTaskDropFired dailyTaskDropFiredHandlers = delegate { };
		private DragItem dragItemHandlers = delegate { };

		/// <summary>
		/// The folder of the tasks, the grid, view and hit info of the last click or drag,
		/// the grid a drag starts from, the subject before an edit, the week mode and the
		/// number of work days.
		/// </summary>
		private NordeRixSuiteAddIn.HelperClasses.OutlookFolderHelper folderHelper;
		private GridControl m_Grid;
		private GridView m_GridView;
		private DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo m_HitInfo;
		private GridControl grdMouseMove;
		private string m_sSubject = "";
		private bool bln12FullWeek = false;
		private int m_ArrLength;

		/// <summary>
		/// These fields are static, so every instance of the control shares them; the leave
		/// handlers write the text fields and key handling clears m_IsClick.
		/// </summary>
		private static DateTime m_dtStartDate = DateTime.Now;
		private static bool m_bIsNewRow = false;
		private static string m_sSubjectText = "";
		private static string m_sRankText = "";
		private static bool m_IsClick = true;
        /// <summary>
        /// All day flags start true; here only bCheckSat is set again, when Saturday's grid focuses
        /// its new item row.
        /// </summary>
        private static bool bCheckSun = true, bCheckMon = true, bCheckTue = true, bCheckWed = true, bCheckThu = true, bCheckFri = true, bCheckSat = true;


        private void gridViewSat_FocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e)
        {
            if (gridViewSat.FocusedRowHandle.Equals(DevExpress.XtraGrid.GridControl.NewItemRowHandle))
                bCheckSat = true;
        }

		/// <summary>
		/// Expects sender to be a GridView. The data is refreshed unless column 3 holds focus, and
		/// an empty grid gets a fresh table from _CreateDataTableColumns as its data source.
		/// </summary>
		private void gridView_LostFocus(object sender, EventArgs e)
		{
			GridView gridView = sender as GridView;
			if(gridView.FocusedColumn.AbsoluteIndex != 3)
			{
				gridView.RefreshData();
			}
			gridView.Invalidate();
			if(gridView.RowCount == 0 && gridView.FocusedColumn.AbsoluteIndex != 3)
			{
				DataTable dtNew = new DataTable();
				_CreateDataTableColumns(dtNew);
				gridView.GridControl.DataSource = dtNew;
			}			
		}

		/// <summary>
		/// Returning true consumes the key; every other path falls through to the base handling, so
		/// normal grid navigation still runs.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Only key-down messages are handled here; any other message goes straight to the
			// base.
			const int WM_KEYDOWN = 0x0100;

			GridControl gridControl = ReturnGrid();
			// The keys below act on the grid being edited; with no editor open they go on as usual.
			if (gridControl == null)
			{
				return base.ProcessCmdKey(ref msg, keyData);
			}
			GridView gridView = (GridView)gridControl.Views[0];

			if (msg.Msg == WM_KEYDOWN)
			{
				// Masking with KeyCode strips Shift, Ctrl and Alt, so modifiers are tested apart
				// from the key.
				switch (keyData & Keys.KeyCode)
				{
					case Keys.Delete:
						// Delete is consumed only while the grid control itself holds focus.
						if(gridControl.Focused)
						{
							_DeleteTask();
							return true; 
						}
						break;

					case Keys.C:
						// Needs exactly Ctrl, not Ctrl+Shift, on a data row (handle 0 or more);
						// with no selected editor text the key goes on to the base.
						if ((keyData & Keys.Modifiers) == Keys.Control && gridView.FocusedRowHandle >= 0)
						{
							TextEdit txtText = gridView.ActiveEditor as TextEdit;
							if(txtText != null && txtText.SelectionLength > 0)
							{
								txtText.Copy();
								return true;
							}
						}
						break;
					case  Keys.Return:
						// While editing, Return in column 3 sends Right and in column 4 sends
						// Down, moving to the next cell; the key is consumed in every column.
						if(gridView.ActiveEditor != null)
						{
							if(gridView.FocusedColumn.AbsoluteIndex.Equals(4))
							{
								System.Windows.Forms.SendKeys.Send("{DOWN}");		
							}
							if(gridView.FocusedColumn.AbsoluteIndex.Equals(3))
							{
								System.Windows.Forms.SendKeys.Send("{RIGHT}");		
							}
							return true;
						}
						else
						{
							if(gridView.FocusedRowHandle >=0 && gridView.ActiveEditor != null && gridView.ActiveEditor.Text != null)
							{
								if(gridView.FocusedColumn.AbsoluteIndex.Equals(3) || gridView.FocusedColumn.AbsoluteIndex.Equals(4))
								{
									m_IsClick = false;
								}
							}
						}
						break; 
					case Keys.Right:
						// Without Shift, when the whole editor text is selected, Right drops the
						// selection and puts the caret at the end: for "Call" fully selected the
						// caret goes to 4.
						if((keyData & Keys.Modifiers) != Keys.Shift && gridView.ActiveEditor != null)
						{
							TextEdit txtText = gridView.ActiveEditor as TextEdit;
							if(txtText != null && txtText.SelectionLength > 0 && txtText.SelectionLength == txtText.Text.Length)
							{
								txtText.SelectionLength = 0;
								txtText.SelectionStart = txtText.Text.Length;
								return true;
							}
						}
						break;
					case Keys.Left:

						// Mirrors the Right case and puts the caret at 0 instead.
						if((keyData & Keys.Modifiers) != Keys.Shift && gridView.ActiveEditor != null)
						{
							TextEdit txtText = gridView.ActiveEditor as TextEdit;
							if(txtText != null && txtText.SelectionLength > 0 && txtText.SelectionLength == txtText.Text.Length)
							{
								txtText.SelectionLength = 0;
								txtText.SelectionStart = 0;
								return true;
							}
						}
						break;

					case Keys.Up:
					case Keys.Down:
					{
						// Editing column 3 or 4 of a data row while pressing Up or Down clears
						// m_IsClick; the key still reaches the base, so the row moves.
						if(gridView.FocusedRowHandle >=0 && gridView.ActiveEditor != null && gridView.ActiveEditor.Text != null)
						{
							if(gridView.FocusedColumn.AbsoluteIndex.Equals(3) || gridView.FocusedColumn.AbsoluteIndex.Equals(4))
							{
								m_IsClick = false;
							}
						}
						break;
					}
				}
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		private void gridControl_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			GridControl gridControl = sender as GridControl;
			GridView gridView = (GridView)gridControl.Views[0];

			// Key value 46 is the Delete key; deletion runs only when the view has rows.
			if (e.KeyValue.Equals(46) && gridView.RowCount > 0)
			{
				_DeleteTask();
			}
		}

		private void gridControl_Leave(object sender, System.EventArgs e)
		{
			ClearSelection();
		}

		private void gridControl_Click(object sender, System.EventArgs e)
		{
			GridControl gridControl = sender as GridControl;
			GridView gridView = gridControl.Views[0] as GridView;

			// Selection is cleared first, then the focused row appearance is turned back on, so
			// only the focused row is highlighted.
			ClearSelection();
			gridView.OptionsSelection.EnableAppearanceFocusedRow = true;
		}

		/// <summary>
		/// Reads WorkDay from the current user's calendar options key, which is built from the
		/// first four characters of the client's version string.
		/// </summary>
		private JanusSchedule.ScheduleDayOfWeek GetWeekDays()
		{
			int iWorkDayResultCheck = 0;
			JanusSchedule.ScheduleDayOfWeek returnvalue = 0;

			RegistryKey rkey;
			RegistryKey baseKey = Registry.CurrentUser;
			rkey = baseKey.OpenSubKey("Software\\Microsoft\\Office\\" + Connect.ApplicationObject.Version.Substring(0, 4) + "\\Outlook\\Options\\Calendar");
			// A missing key or value counts as 0, which later yields all seven days.
			if(rkey == null || rkey.GetValue("WorkDay") == null)
			{
				iWorkDayResultCheck = 0;
			}
			else
			{
				// A value that is not numeric makes int.Parse throw.
				iWorkDayResultCheck = int.Parse(rkey.GetValue("WorkDay").ToString());
			}

			if(iWorkDayResultCheck.Equals(0))
			{
				returnvalue |= JanusSchedule.ScheduleDayOfWeek.Sunday;
				returnvalue |= JanusSchedule.ScheduleDayOfWeek.Monday;
				returnvalue |= JanusSchedule.ScheduleDayOfWeek.Tuesday;
				returnvalue |= JanusSchedule.ScheduleDayOfWeek.Wednesday;
				returnvalue |= JanusSchedule.ScheduleDayOfWeek.Thursday;
				returnvalue |= JanusSchedule.ScheduleDayOfWeek.Friday;
				returnvalue |= JanusSchedule.ScheduleDayOfWeek.Saturday;
			}
			else
			{
				// Bits are tested from 128 (Sunday) down to 2 (Saturday), subtracting each one
				// found. Example: 124 is 64+32+16+8+4, giving Monday through Friday.
				if(iWorkDayResultCheck >= 128)
				{
					returnvalue |= JanusSchedule.ScheduleDayOfWeek.Sunday;
					iWorkDayResultCheck -= 128;
				}
				if(iWorkDayResultCheck >= 64)
				{
					returnvalue |= JanusSchedule.ScheduleDayOfWeek.Monday;
					iWorkDayResultCheck -= 64;
				}
				if(iWorkDayResultCheck >= 32)
				{
					returnvalue |= JanusSchedule.ScheduleDayOfWeek.Tuesday;
					iWorkDayResultCheck -= 32;
				}
				if(iWorkDayResultCheck >= 16)
				{
					returnvalue |= JanusSchedule.ScheduleDayOfWeek.Wednesday;
					iWorkDayResultCheck -= 16;
				}
				if(iWorkDayResultCheck >= 8)
				{
					returnvalue |= JanusSchedule.ScheduleDayOfWeek.Thursday;
					iWorkDayResultCheck -= 8;
				}
				if(iWorkDayResultCheck >= 4)
				{
					returnvalue |= JanusSchedule.ScheduleDayOfWeek.Friday;
					iWorkDayResultCheck -= 4;
				}
				if(iWorkDayResultCheck >= 2)
				{
					returnvalue |= JanusSchedule.ScheduleDayOfWeek.Saturday;
					iWorkDayResultCheck -= 2;
				}
			}

			return returnvalue;
		}

		/// <summary>
		/// Stores the active editor's text as the subject and sets m_IsClick; any failure, such as
		/// no active TextEdit, is swallowed and leaves the stored text as it was.
		/// </summary>
		private void TextSubject_MouseLeave(object sender, EventArgs e)
		{
			try
			{
				m_sSubjectText = ((TextEdit)m_GridView.ActiveEditor).Text;
				m_IsClick = true;
			}
			catch{};
		}

		/// <summary>
		/// Same as the subject handler, but the text goes into m_sRankText.
		/// </summary>
		private void TextRank_MouseLeave(object sender, EventArgs e)
		{
			try
			{
				m_sRankText = ((TextEdit)m_GridView.ActiveEditor).Text;
				m_IsClick = true;
			}
			catch{};
		}

		private void TextSubject_Leave(object sender, EventArgs e)
		{
			try
			{
				m_sSubjectText = ((TextEdit)m_GridView.ActiveEditor).Text;
				m_IsClick = true;
			}
			catch{};
		}

		
		private void TextRank_Leave(object sender, EventArgs e)
		{
			try
			{
				m_sRankText = ((TextEdit)m_GridView.ActiveEditor).Text;
				m_IsClick = true;
			}
			catch{};
		}

        private void _Grid_DragEnter(object sender, DragEventArgs e)
        {            
        }

        /// <summary>
        /// Each row's key comes from its sort value and its Subject cell passed to
        /// TaskHelper.GetSortString with a not-started status; if reading Subject fails, an empty
        /// subject is used.
        /// </summary>
        private void CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {            
            string valuea = e.Value1 as string;
            string valuea1 = "";
            try
            {
                GridView grdv = (GridView)sender;
                valuea1 = (string)grdv.GetRowCellValue(e.RowHandle1, "Subject");
            }
            catch { }

            string valueb = e.Value2 as string;
            string valueb1 = "";
            try
            {
                GridView grdv = (GridView)sender;
                valueb1 = (string)grdv.GetRowCellValue(e.RowHandle2, "Subject");
            }
            catch { }
            
            valuea = TaskHelper.GetSortString(valuea, Outlook.OlTaskStatus.olTaskNotStarted, valuea1);
            valueb = TaskHelper.GetSortString(valueb, Outlook.OlTaskStatus.olTaskNotStarted, valueb1);

            // Handled replaces the grid's own ordering; CompareTo compares the two strings by the
            // current culture.
            e.Handled = true;
            e.Result = valuea.CompareTo(valueb);
        }
	}
}
