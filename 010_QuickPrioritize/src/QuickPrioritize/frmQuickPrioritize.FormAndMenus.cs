/*
 * Shows tasks in three grids, A, B and C, for either one daily date or the master list, with a tab
 * choosing between the two. Edits are not written out at once: marking complete, moving to a date
 * and deleting are queued as rows in the shared table OutlookClassLibraries.Constants.tempDataSet,
 * while rank changes are made on the grid rows and flagged with IsChanged. The queued and flagged
 * work is handed to _SaveUpdateInfoBackToOutLook when the tab switches or the window closes, and
 * Cancel drops the queued actions and reloads. Grid column layouts live in the registry, and a
 * one-shot timer keeps a layout from being saved in the first seconds after opening.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

using DevExpress.XtraLayout;

using Outlook = Microsoft.Office.Interop.Outlook;

using NordeRixSuiteAddIn.HelperClasses;

using Janus.Windows.Schedule;

using Garviria.Common;
using Garviria.Common.Controls.CommandBar;

using System.Net.Mail;
using DevExpress.XtraEditors;
using System.Threading;

using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Layout;
using DevExpress.XtraGrid.Views.Layout.Customization;
using DevExpress.XtraGrid.Views.Printing;
using DevExpress.XtraGrid.Views.Layout.ViewInfo;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Localization;

using DevExpress.XtraEditors.Repository;
using DevExpress.Utils;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraEditors.ViewInfo;

using DevExpress.Utils.About;
using DevExpress.Utils.HelpItems;
using DevExpress.XtraEditors.Mask;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Data;

using DevExpress.XtraPrinting.Drawing;
using DevExpress.XtraPrinting.Preview;
using DevExpress.XtraPrinting.Localization;
using DevExpress.XtraPrinting.Native;

using OutlookClassLibraries;

using Microsoft.Win32;

namespace QuickPrioritize
{
	public partial class frmQuickPrioritize : System.Windows.Forms.Form
	{
		private bool    m_bIsLeftClick = true;
		private System.Data.DataTable m_dtProjects = new System.Data.DataTable();

		private string m_strSubjectValue = "";

		/// <summary>
		/// One-shot timer that gates saving of the grid layouts: DelaySavingTaskListLayoutLong
		/// starts it with saving switched off, and its first tick stops it and switches saving back
		/// on.
		/// </summary>
		private System.Windows.Forms.Timer m_saveTaskListLayoutTimer = new System.Windows.Forms.Timer();

		/// <summary>
		/// Initializes a new instance of the <see cref="frmQuickPrioritize"/> class.
		/// </summary>
		public frmQuickPrioritize()
		{

			// The rights check runs before InitializeComponent, so when it fails no controls or
			// menus are built and the constructor returns early.
			if (!ProductHelper.CheckAccessRights(ProductHelper.Product.ProjectsPlus, ProductHelper.Product.NordeRixOutlook))
			{
				this.Close();
				return;
			}
			// The project columns are hidden only when neither the Project nor the Suite product
			// may run; either one being allowed keeps them visible.
			m_hideProjectColumn = !NordeRixSuiteAddIn.Licensing.LicenseHelper.AllowProductToRun(ProductHelper.Product.ProjectsPlus) &&
				!NordeRixSuiteAddIn.Licensing.LicenseHelper.AllowProductToRun(ProductHelper.Product.NordeRixOutlook);

			InitializeComponent();
			
            InitMenus();

			// Saving is held off for six seconds from construction, so a window closed straight
			// after opening leaves the stored layouts as they were.
			m_saveTaskListLayoutTimer.Tick += new System.EventHandler(m_saveTaskListLayoutTimer_Tick);
			DelaySavingTaskListLayoutLong();
			// The designer layout of each grid is first written under the default key, which gives
			// a fallback before any user layout is applied.
			gridViewA.SaveLayoutToRegistry(RegistryHelper.GetDevExpressDefaultLayoutKey(cGridALayoutRegistryString));
			gridViewB.SaveLayoutToRegistry(RegistryHelper.GetDevExpressDefaultLayoutKey(cGridBLayoutRegistryString));
			gridViewC.SaveLayoutToRegistry(RegistryHelper.GetDevExpressDefaultLayoutKey(cGridCLayoutRegistryString));
			// The user's own layout from an earlier session is then applied over the designer
			// layout.
			gridViewA.RestoreLayoutFromRegistry(RegistryHelper.GetDevExpressLayoutKey(cGridALayoutRegistryString));
			gridViewB.RestoreLayoutFromRegistry(RegistryHelper.GetDevExpressLayoutKey(cGridBLayoutRegistryString));
			gridViewC.RestoreLayoutFromRegistry(RegistryHelper.GetDevExpressLayoutKey(cGridCLayoutRegistryString));
			// A restored layout that leaves no visible column, for example one with every column
			// hidden, is replaced by the default layout saved just above; each grid is checked
			// separately.
			if( gridViewA.VisibleColumns.Count == 0)
			{
				gridViewA.RestoreLayoutFromRegistry(RegistryHelper.GetDevExpressDefaultLayoutKey(cGridALayoutRegistryString));
			}
			if( gridViewB.VisibleColumns.Count == 0)
			{
				gridViewB.RestoreLayoutFromRegistry(RegistryHelper.GetDevExpressDefaultLayoutKey(cGridBLayoutRegistryString));
			}
			if( gridViewC.VisibleColumns.Count == 0)
			{
				gridViewC.RestoreLayoutFromRegistry(RegistryHelper.GetDevExpressDefaultLayoutKey(cGridCLayoutRegistryString));
			}
		}

		/// <summary>
		/// m_saveTaskListLayouts the timer_ tick.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void m_saveTaskListLayoutTimer_Tick(System.Object sender, System.EventArgs e)
		{
			// Stopping on the first tick makes the timer fire once per start, so saving stays
			// enabled until the next delay is requested.
			m_saveTaskListLayoutTimer.Stop();
			m_saveTaskListLayoutEnabled = true;
		}

		/// <summary>
		/// Delays the saving task list layout.
		/// </summary>
		private void DelaySavingTaskListLayoutLong()
		{
			// Each call restarts the full six second wait and switches saving off until the tick
			// handler runs.
			m_saveTaskListLayoutTimer.Interval = 6000;
			m_saveTaskListLayoutEnabled = false;
			m_saveTaskListLayoutTimer.Start();
		}

		/// <summary>
		/// Defines the schema of the pending-action table. PopupMenu_Click fills new rows by
		/// position, so index 0 is Item, 1 is val, 3 is Action, 4 is StartDate, 6 is Subject, 8 is
		/// Rank, 9 is sIxdedorPid and 10 is Category; adding or reordering columns here changes where
		/// those writes land.
		/// </summary>
		private void CreateTempColumns( System.Data.DataTable dataSet)
		{
			dataSet.Columns.Add("Item",typeof(System.String));
			dataSet.Columns.Add("val",typeof(System.Boolean));
			dataSet.Columns.Add("IsTemp",typeof(System.Boolean));
			dataSet.Columns.Add("Action",typeof(System.String));
			dataSet.Columns.Add("StartDate",typeof(System.DateTime));
			dataSet.Columns.Add("Importance",typeof(System.String));
			dataSet.Columns.Add("Subject",typeof(System.String));
			dataSet.Columns.Add("Status",typeof(System.String));
			dataSet.Columns.Add("Rank",typeof(System.String));
			dataSet.Columns.Add("sIxdedorPid",typeof(System.String));
			dataSet.Columns.Add("Category",typeof(System.String));
			dataSet.Columns.Add("IsMaster",typeof(System.Boolean));
        }

		private void frmQuickPrioritize_Load(object sender, System.EventArgs e)
		{
			try
			{
				// When the project product is unavailable, the project columns are hidden and also
				// removed from the column chooser, so the user cannot bring them back.
				if (m_hideProjectColumn)
				{
					Project.OptionsColumn.ShowInCustomizationForm = false;
					Project.Visible = false;
					gridColumn7.OptionsColumn.ShowInCustomizationForm = false;
					gridColumn7.Visible = false;

					gridColumn16.OptionsColumn.ShowInCustomizationForm = false;
					gridColumn16.Visible = false;

				}

				// bStart is true only while the first task lists are loaded by _GetTasks below and
				// is cleared straight after.
				bStart = true;
				this.tabControlDailyToMaster.DrawMode = System.Windows.Forms.TabDrawMode.Normal;
				this.tabControlDailyToMaster.Appearance = System.Windows.Forms.TabAppearance.Normal;

				textBoxAddATask.Text="Click here to add a new Daily Task";
				textBoxAddBTask.Text="Click here to add a new Daily Task";
				textBoxAddCTask.Text="Click here to add a new Daily Task";

				// A fresh table is placed in the shared static on every load, so the
				// pending-action queue always starts empty for this window and Cancel and close
				// only see actions queued here.
				OutlookClassLibraries.Constants.tempDataSet=new System.Data.DataTable();
				CreateTempColumns(OutlookClassLibraries.Constants.tempDataSet);

                // The auto-rank choice is read back from the registry with true as the fallback,
                // matching what chkAutoRank_Click stores.
                chkAutoRank.Checked = RegistryHelper.GetBooleanUserValue("QuickPrioritizeAutoRank", true);

				// The same sorted category list fills all three category combos; a null list
				// leaves them empty without failing the load.
				ArrayList arrCategory = OutlookClassLibraries.Common.GetSortedCategories();
				if (arrCategory != null)
				{
					ComboCategoriesA.Items.AddRange(arrCategory);
					ComboCategoriesB.Items.AddRange(arrCategory);
					ComboCategoriesC.Items.AddRange(arrCategory);
				}


				ComboCategoriesA.TextEditStyle=DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
				ComboCategoriesB.TextEditStyle=DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
				ComboCategoriesC.TextEditStyle=DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;


				ComboCategoriesA.ImmediatePopup=true;
				ComboCategoriesB.ImmediatePopup=true;
				ComboCategoriesC.ImmediatePopup=true;
				ComboCategoriesC.AutoComplete=true;
				ComboCategoriesB.AutoComplete=true;
				ComboCategoriesA.AutoComplete=true;
				
				OutlookClassLibraries.Common.Set_Calendar_Properties(planCalendar);
				_GetTasks();

				bStart=false;

				//Setting the Option of MultiSelect in GridView's

				
				gridViewA.OptionsSelection.MultiSelect =true;
				gridViewB.OptionsSelection.MultiSelect =true;
				gridViewC.OptionsSelection.MultiSelect =true;

				// Column index 2 is hidden by position in each view, so this depends on the column
				// order in the designer and in any layout restored in the constructor.
				gridViewA.Columns[2].Visible=false;
				gridViewB.Columns[2].Visible=false;
				gridViewC.Columns[2].Visible=false;

                // The resize handler is run once by hand so the three panels are split before the
                // first real resize event.
                frmQuickPrioritize_Resize(sender, e);

                Screen oscreen = Screen.PrimaryScreen;
                // On screens narrower than 1200 pixels the window is sized to the screen divided
                // by 1.2, keeping only the whole part. For example, 1024 / 1.2 gives 853.33, the
                // text before the dot is 853, and the width becomes 853; 960 / 1.2 gives exactly
                // 800, which has no dot and is parsed directly.
                if (oscreen.Bounds.Width < 1200)
                {
                    if ((oscreen.Bounds.Width/1.2).ToString(System.Globalization.CultureInfo.InvariantCulture).IndexOf(".") >= 0)
                    {
                        this.Width = int.Parse((oscreen.Bounds.Width/1.2).ToString(System.Globalization.CultureInfo.InvariantCulture).Substring(0,(oscreen.Bounds.Width/1.2).ToString(System.Globalization.CultureInfo.InvariantCulture).IndexOf(".")));
                    }
                    else
                    {
                        this.Width = int.Parse((oscreen.Bounds.Width / 1.2).ToString());
                    }
                    if ((oscreen.Bounds.Height/1.2).ToString(System.Globalization.CultureInfo.InvariantCulture).IndexOf(".") >= 0)
                    {
                        this.Height = int.Parse((oscreen.Bounds.Height/1.2).ToString(System.Globalization.CultureInfo.InvariantCulture).Substring(0,(oscreen.Bounds.Height/1.2).ToString(System.Globalization.CultureInfo.InvariantCulture).IndexOf(".")));
                    }
                    else
                    {
                        this.Height = int.Parse((oscreen.Bounds.Height / 1.2).ToString());
                    }
                }
                this.StartPosition = FormStartPosition.Manual;
            }
			catch (Exception Ex)
			{
				Common.ReportErrorToGarviria(Ex,"Exception in QuickPrioritize/frmQuickPrioritize/frmQuickPrioritize_Load");
			}
		}

		private void chkAutoRank_Click(object sender, System.EventArgs e)
		{
			try
			{
				RegistryHelper.SetBooleanUserValue("QuickPrioritizeAutoRank",chkAutoRank.Checked);
				// When auto-rank is switched on, each grid is re-ranked in place; when it is
				// switched off, the lists are reloaded through _GetTasks rather than un-ranked
				// locally.
				if(chkAutoRank.Checked==true)
				{
					ArrangeRankInGrid(this.gridATask);
					ArrangeRankInGrid(this.gridBTask);

					ArrangeRankInGrid(this.gridCTask);
				}
				else
				{
					_GetTasks();
				}
			}
			catch (Exception Ex)
			{
				Common.ReportErrorToGarviria(Ex,"Exception in QuickPrioritize/frmQuickPrioritize/chkAutoRank_Click");
			}
		}


		private void btnSave_Click(object sender, System.EventArgs e)
		{
			try
			{
				// bSavedClick is set before Close, so FormClosing runs with it set and then hands
				// the changes to _SaveUpdateInfoBackToOutLook.
				bSavedClick=true;
				this.Close();
			}
			catch (Exception Ex)
			{
				Common.ReportErrorToGarviria(Ex,"Exception in QuickPrioritize/frmQuickPrioritize/btnSave_Click");
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			
			try
			{
				
				// Cancel removes the four queued kinds of action (move to master, date change,
				// delete and mark complete) and then reloads, so the grids show the tasks as they
				// were before those actions; rows with any other Action value stay in the queue.
				for(int i=0;i<OutlookClassLibraries.Constants.tempDataSet.Rows.Count;i++)
				{
					if(OutlookClassLibraries.Constants.tempDataSet.Rows[i]["Action"].ToString().Equals("MoveTaskToMasterTask"))
					{
						OutlookClassLibraries.Constants.tempDataSet.Rows[i].Delete();
						// Stepping i back re-checks the same index, because the loop treats the
						// deleted row as leaving Rows and the next row as shifting into slot i.
						i--;
						continue;
					}

					if(OutlookClassLibraries.Constants.tempDataSet.Rows[i]["Action"].ToString().Equals("ChangeTaskDate"))
					{
						OutlookClassLibraries.Constants.tempDataSet.Rows[i].Delete();
						i--;
						continue;
					}
					if(OutlookClassLibraries.Constants.tempDataSet.Rows[i]["Action"].ToString().Equals("Delete"))
					{
						OutlookClassLibraries.Constants.tempDataSet.Rows[i].Delete();
						i--;
						continue;
					}
					if(OutlookClassLibraries.Constants.tempDataSet.Rows[i]["Action"].ToString().Equals("MarkComplete"))
					{
						OutlookClassLibraries.Constants.tempDataSet.Rows[i].Delete();
						i--;
						continue;
					}	
				}

				// Reloading rebuilds the grids, which brings back rows that "Completed" or
				// "Delete" had already taken out of the grid.
				_GetTasks();
			}
			catch (Exception Ex)
			{
				Common.ReportErrorToGarviria(Ex,"Exception in QuickPrioritize/frmQuickPrioritize/btnCancel_Click");
			}
		}


		private void frmQuickPrioritize_Resize(object sender, System.EventArgs e)
		{
			try
			{
					// The calendar keeps a fixed size; only the three task panels follow the
					// window.
					planCalendar.Width=500;
					planCalendar.Height=144;

				
					if (this.WindowState.Equals(FormWindowState.Maximized))
					{
						this.gpBoxSpread.Width=Width;
					}
					
					// The width is split in integer arithmetic before the result becomes a double.
					// For example, a box 910 wide gives (910 - 10) / 3 = 300, so the panels start
					// at 0, 300 and 600; a box 911 wide still gives 300.
					double panel_width=(this.gpBoxSpread.Width-10)/3;
					panelA.Height=this.gpBoxSpread.Height-10;
					panelB.Height=this.gpBoxSpread.Height-10;
					panelC.Height=this.gpBoxSpread.Height-10;

				
					panelA.Width=Convert.ToInt32(panel_width);
					gridATask.Width=panelA.Width;
					gridATask.Height=panelA.Height;


					// Panels B and C are placed from panel A's width, which assumes panel A starts
					// at the left edge; panel A's own Left is not set here.
					panelB.Left=panelA.Width;
					panelB.Width=panelA.Width;
					gridBTask.Width=panelB.Width;
					gridBTask.Height=panelB.Height;

					panelC.Left=panelA.Width+panelB.Width;
					panelC.Width=panelA.Width;
					gridCTask.Width=panelC.Width;
					gridCTask.Height=panelC.Height;

			}
			catch (Exception Ex)
			{
				Common.ReportErrorToGarviria(Ex,"Exception in QuickPrioritize/frmQuickPrioritize/frmQuickPrioritize_Resize");
			}
		}

		


		/// <summary>
		/// Handles the FormClosing event of the frmQuickPrioritize control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Forms.FormClosingEventArgs"/> instance containing the event data.</param>
		private void frmQuickPrioritize_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
            // Layouts are written only after the startup delay has passed; a failed registry write
            // is ignored, so it never stops the window from closing or the changes below from
            // being saved.
            if (m_saveTaskListLayoutEnabled)
            {
                try
                {
                    gridViewA.SaveLayoutToRegistry(RegistryHelper.GetDevExpressLayoutKey(cGridALayoutRegistryString));
                    gridViewB.SaveLayoutToRegistry(RegistryHelper.GetDevExpressLayoutKey(cGridBLayoutRegistryString));
                    gridViewC.SaveLayoutToRegistry(RegistryHelper.GetDevExpressLayoutKey(cGridCLayoutRegistryString));
                }
                catch { }
            }

			try
			{	

				// An edit still open in a cell is copied into the focused row first, so text typed
				// but not yet committed is part of what gets saved back.
				if (gridViewA.ActiveEditor!=null)
				{
					gridViewA.SetFocusedValue(gridViewA.ActiveEditor.Text);
				}

				if (gridViewB.ActiveEditor!=null)
				{
					gridViewB.SetFocusedValue(gridViewB.ActiveEditor.Text);
				}

				if (gridViewC.ActiveEditor!=null)
				{
					gridViewC.SetFocusedValue(gridViewC.ActiveEditor.Text);
				}

				// This runs on every close, whether the window closes through Save or some other
				// way. The caller that showed the window disposes it once it has closed (disposing
				// it here, inside its own closing, leaves Mono's modal loop without its window).
				_SaveUpdateInfoBackToOutLook();
			}
			catch(Exception ex)
			{
				OutlookClassLibraries.Common.ReportErrorToGarviria(ex,"Exception in QuickPrioritize/frmQuickPrioritize/Form Closing");
			}
		}

		
		
		#region Commandbar
		
		private void InitMenus()
		{
			try
			{

                // All six buttons share PopupMenu_Click, which dispatches on the button's Text, so
                // these captions double as the command keys; a caption that matches no case falls
                // to the default branch and resets the rank to Normal.
                fCommands = new CommandBarItemCollection();

                fCommands.AddButton(NordeRixSuiteAddIn.Images.ToolbarImages.GetSmallImage(NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex.ImgGestureNotComplete), "Normal", this.PopupMenu_Click);
                fCommands.AddButton(NordeRixSuiteAddIn.Images.ToolbarImages.GetSmallImage(NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex.ImgGestureComplete), "Completed", this.PopupMenu_Click);
                fCommands.AddButton(NordeRixSuiteAddIn.Images.ToolbarImages.GetSmallImage(NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex.ImgGestureForward), "Forward", this.PopupMenu_Click);
                fCommands.AddButton(NordeRixSuiteAddIn.Images.ToolbarImages.GetSmallImage(NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex.ImgGestureDelete), "Delete", this.PopupMenu_Click);
                fCommands.AddButton(NordeRixSuiteAddIn.Images.ToolbarImages.GetSmallImage(NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex.ImgGestureDelegate), "Delegate", this.PopupMenu_Click);
                fCommands.AddButton(NordeRixSuiteAddIn.Images.ToolbarImages.GetSmallImage(NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex.ImgGestureInProcess), "In Process", this.PopupMenu_Click);
				
				// The context menu starts empty and is filled on its first popup.
				fGestureMenu=new CommandBarContextMenu();
				fGestureMenu.Popup +=new EventHandler(fGestureMenu_Popup);
			}
			catch(Exception ex)
			{
				OutlookClassLibraries.Common.ReportErrorToGarviria(ex,"Exception in QuickPrioritize/frmQuickPrioritize/InitMenus");
			}
		}

		private void fGestureMenu_Popup(object sender, EventArgs e)
		{
            try
            {
                // Items are added only while the menu is empty, so opening it again does not add
                // the six commands twice.
                if (this.fGestureMenu.Items.Count == 0)
                {
                    this.fGestureMenu.Items.Add(this.fCommands[0]);
                    this.fGestureMenu.Items.Add(this.fCommands[1]);
                    this.fGestureMenu.Items.Add(this.fCommands[2]);
                    this.fGestureMenu.Items.Add(this.fCommands[3]);
                    this.fGestureMenu.Items.Add(this.fCommands[4]);
                    this.fGestureMenu.Items.Add(this.fCommands[5]);
                }
            }
            catch(Exception ex)
            {
                Common.ReportErrorToGarviria(ex,"Exception in QuickPrioritize/frmQuickPrioritize/fGestureMenu_Popup");
            }
		}
		private void PopupMenu_Click(object sender, EventArgs e)
		{
			
            try
            {
                // Every command acts on the first view of whichever grid m_Grid holds at that
                // moment, and the selected row handles are captured once, before any command
                // changes the rows.
                DevExpress.XtraGrid.Views.Grid.GridView gridViewNavigationTasks = (DevExpress.XtraGrid.Views.Grid.GridView)m_Grid.Views[0];
                int[] rowsSelected = gridViewNavigationTasks.GetSelectedRows();
                int rowCount = gridViewNavigationTasks.RowCount;
                CommandBarButtonBase button;
                button = sender as CommandBarButtonBase;
                if (button != null)
                {
                    switch (button.Text)
                    {
                        case "Normal":
                            for (int i = 0; i < rowsSelected.Length; i++)
                            {
                                gridViewNavigationTasks.SetRowCellValue(rowsSelected[i], gridViewNavigationTasks.Columns["IsCompleted"], false);
                                gridViewNavigationTasks.SetRowCellValue(rowsSelected[i], gridViewNavigationTasks.Columns["Rank"], "Normal");
                            }
                            break;
                        case "Completed":
                            for (int i = 0; i < rowsSelected.Length; i++)
                            {
                                // Each selected row becomes one queued MarkComplete action, with
                                // its values read from the grid's display text by column position
                                // and name.
                                System.Data.DataRow dr = OutlookClassLibraries.Constants.tempDataSet.NewRow();
                                dr[0] = gridViewNavigationTasks.GetRowCellDisplayText(rowsSelected[i], gridViewNavigationTasks.Columns[7]).ToString();	//sIxdedorPid
                                dr[1] = true;	//val - used for db
                                dr[3] = "MarkComplete";//action - used for db
                                dr[4] = OutlookClassLibraries.Common.ManageDate(gridViewNavigationTasks.GetRowCellDisplayText(rowsSelected[i], gridViewNavigationTasks.Columns["DueDate"]).ToString());
                                dr[6] = gridViewNavigationTasks.GetRowCellDisplayText(rowsSelected[i], gridViewNavigationTasks.Columns[4]).ToString();
                                dr[8] = gridViewNavigationTasks.GetRowCellDisplayText(rowsSelected[i], gridViewNavigationTasks.Columns[3]).ToString();
                                dr[9] = gridViewNavigationTasks.GetRowCellDisplayText(rowsSelected[i], gridViewNavigationTasks.Columns[9]).ToString();
                                dr[10] = gridViewNavigationTasks.GetRowCellValue(rowsSelected[i], gridViewNavigationTasks.Columns["Categories"]).ToString();
                                OutlookClassLibraries.Constants.tempDataSet.Rows.Add(dr);
                            }
                            // The completed rows leave the grid at once, while the queued actions
                            // stay in tempDataSet until they are saved or Cancel drops them.
                            gridViewNavigationTasks.DeleteSelectedRows();
                            break;
                        case "Forward":
                            using (MonthPopup monthPopup = new MonthPopup())
                            {
                                monthPopup.StartPosition = FormStartPosition.CenterParent;
                                if (monthPopup.ShowProperlyResizedDialog() == DialogResult.OK)
                                {
                                    // The move is applied from the chosen date and the calendar's
                                    // current date, and the last flag is true only when the second
                                    // tab, the master list, is selected.
                                    OutlookClassLibraries.Common.MoveTaskDate(monthPopup.SelectedDate, m_Grid, planCalendar.CurrentDate, tabControlDailyToMaster.SelectedIndex.Equals(1), ref OutlookClassLibraries.Constants.tempDataSet);
                                }
                            }
                            break;
                        case "Delete":
                            _DeleteTask();
                            break;
                        case "Delegate":
                            for (int i = 0; i < rowsSelected.Length; i++)
                            {
                                gridViewNavigationTasks.SetRowCellValue(rowsSelected[i], gridViewNavigationTasks.Columns["IsCompleted"], false);
                                gridViewNavigationTasks.SetRowCellValue(rowsSelected[i], gridViewNavigationTasks.Columns["Rank"], "Delegate");
                            }
                            break;
                        case "In Process":
                            for (int i = 0; i < rowsSelected.Length; i++)
                            {
                                gridViewNavigationTasks.SetRowCellValue(rowsSelected[i], gridViewNavigationTasks.Columns["IsCompleted"], false);
                                gridViewNavigationTasks.SetRowCellValue(rowsSelected[i], gridViewNavigationTasks.Columns["Rank"], "In Process");
                            }
                            break;
                        default:
                            for (int i = 0; i < rowsSelected.Length; i++)
                            {
                                gridViewNavigationTasks.SetRowCellValue(rowsSelected[i], gridViewNavigationTasks.Columns["IsCompleted"], false);
                                gridViewNavigationTasks.SetRowCellValue(rowsSelected[i], gridViewNavigationTasks.Columns["Rank"], "Normal");
                            }
                            break;
                    }
                }
                // A command that removed rows (Completed, Delete, Forward) leaves the captured
                // handles pointing at other rows, so none is flagged then.
                if (gridViewNavigationTasks.RowCount < rowCount)
                {
                    rowsSelected = new int[0];
                }
                // After any other command, each selected row is flagged as changed and its
                // completion columns are brought in line with its rank.
                for (int i = 0; i < rowsSelected.Length; i++)
                {
                    if (gridViewNavigationTasks.RowCount > rowsSelected[i])
                    {
                        gridViewNavigationTasks.SetRowCellValue(rowsSelected[i], gridViewNavigationTasks.Columns["IsChanged"], true);
                        // Only a row whose rank reads "Completed" gets IsChanged plus columns 0
                        // and 2 set true; every other rank, including one just chosen from the
                        // menu, clears all three.
                        if (gridViewNavigationTasks.GetRowCellDisplayText(rowsSelected[i], gridViewNavigationTasks.Columns["Rank"]).ToString().Equals("Completed"))
                        {
                            gridViewNavigationTasks.SetRowCellValue(rowsSelected[i], gridViewNavigationTasks.Columns["IsCompleted"], true);
                            gridViewNavigationTasks.SetRowCellValue(rowsSelected[i], gridViewNavigationTasks.Columns[0], true);
                            gridViewNavigationTasks.SetRowCellValue(rowsSelected[i], gridViewNavigationTasks.Columns[2], true);
                            gridViewNavigationTasks.SetRowCellValue(rowsSelected[i], gridViewNavigationTasks.Columns["Rank"], "Completed");
                        }
                        else
                        {
                            gridViewNavigationTasks.SetRowCellValue(rowsSelected[i], gridViewNavigationTasks.Columns[2], false);
                            gridViewNavigationTasks.SetRowCellValue(rowsSelected[i], gridViewNavigationTasks.Columns["IsCompleted"], false);
                            gridViewNavigationTasks.SetRowCellValue(rowsSelected[i], gridViewNavigationTasks.Columns[0], false);
                        }
                    }
                }

                gridViewNavigationTasks.LayoutChanged();
                // isChanged is set even when no row was selected and nothing was edited.
                isChanged = true;
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/PopupMenu_Click");
            }
		}

        private void _ContextMenu_Delete(System.Drawing.Point p)
        {
            try
            {
                // Each call builds a new one-item menu and shows it at p in m_Grid's coordinates;
                // the Delete item leads to menuItem_Click.
                ContextMenu ContextMenuDelete = new ContextMenu();
                MenuItem mnuItemDelete = new MenuItem();
                ContextMenuDelete.MenuItems.Add(mnuItemDelete);
                mnuItemDelete.Index = 0;
                mnuItemDelete.Text = "Delete";
                mnuItemDelete.Click += new System.EventHandler(menuItem_Click);
                ContextMenuDelete.Show(m_Grid, p);
                this.BeginInvoke(new MethodInvoker(ContextMenuDelete.Dispose));
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/_ContextMenu_Delete");
            }
        }
        private void _ContextMenu_FieldChooser(System.Drawing.Point p)
        {
            try
            {
                // Built the same way as the Delete menu, with a single Field Chooser item that
                // leads to menuItemFieldChooser_Click.
                ContextMenu ContextMenuFieldChooser = new ContextMenu();
                MenuItem mnuItemFieldChooser = new MenuItem();
                ContextMenuFieldChooser.MenuItems.Add(mnuItemFieldChooser);
                mnuItemFieldChooser.Index = 0;
                mnuItemFieldChooser.Text = "Field Chooser";
                mnuItemFieldChooser.Click += new System.EventHandler(menuItemFieldChooser_Click);
                ContextMenuFieldChooser.Show(m_Grid, p);
                this.BeginInvoke(new MethodInvoker(ContextMenuFieldChooser.Dispose));
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in QuickPrioritize/frmQuickPrioritize/_ContextMenu_FieldChooser");
            }
        }
        private void menuItemFieldChooser_Click(object sender, System.EventArgs e)
        {
            this.m_bShow = true;
            ShowColumnSelector();
        }

        /// <summary>
        /// Deleting from this menu also sets isChanged, the same as the Delete command in
        /// PopupMenu_Click.
        /// </summary>
        private void menuItem_Click(object sender, System.EventArgs e)
        {
            _DeleteTask();
            isChanged = true;
        }


		#endregion

		
		private void tabControlDailyToMaster_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
                
				DevExpress.XtraGrid.Views.Grid.GridView GridView;
				// The normal path runs when no revert is pending and the change did not come from
				// this handler itself: changes are written back for the list being left, the
				// add-task prompts are set for the new tab, and the new list is loaded.
				if (!this.bRevert && !this.bInternal) 
				{
					_SaveUpdateInfoBackToOutLook();
					if (this.tabControlDailyToMaster.SelectedIndex.Equals(0))
					{
						textBoxAddATask.Text="Click here to add a new Daily Task";
						textBoxAddBTask.Text="Click here to add a new Daily Task";
						textBoxAddCTask.Text="Click here to add a new Daily Task";
					}
					else
					{
						textBoxAddATask.Text="Click here to add a new Master Task";	
						textBoxAddBTask.Text="Click here to add a new Master Task";
						textBoxAddCTask.Text="Click here to add a new Master Task";
					}
				
					_GetTasks();
				}
				else if (!this.bInternal)
				{
					// On the revert path the tab is put back to the other index. Setting
					// SelectedIndex runs this handler again, but with bInternal set that nested
					// call skips both branches and clears bInternal on its way out.
					this.bInternal= true;
					this.bRevert=false;
					if (this.tabControlDailyToMaster.SelectedIndex.Equals(0))
					{
						this.tabControlDailyToMaster.SelectedIndex = 1;
					}
					else
					{
						this.tabControlDailyToMaster.SelectedIndex = 0;
					}
					// The user is returned to row m_iFocusedRow of the current grid, with column 4
					// focused and its editor open.
					GridView = this.m_Grid.Views[0] as DevExpress.XtraGrid.Views.Grid.GridView;
					GridView.Focus();
					GridView.FocusedRowHandle = m_iFocusedRow;
					GridView.FocusedColumn = GridView.Columns[4];
					GridView.SelectRow(m_iFocusedRow);
					GridView.ShowEditor();
				}
				
				// Cleared on every path, so the next tab change is handled as a user change unless
				// bRevert was set again.
				this.bInternal = false;
			}
			catch(Exception ex)
			{
				OutlookClassLibraries.Common.ReportErrorToGarviria(ex,"Exception in QuickPrioritize/frmQuickPrioritize/tabControlDailyToMaster_SelectedIndexChanged");
			}
		}

		

	}
}
