/*
 * Shows the current week's compass items from the Tasks folder in a two-column grid and keeps the
 * grid and the store in step. LoadCompassItems queries this week's items and sorts them into the
 * four category blocks, followed by each role and its big rocks. It then rebinds the grid; most
 * edits write straight to the MAPI message and then reload. New items are made as Outlook task
 * items, saved to get an EntryID, then reopened through MAPI to set the custom fields. The shared
 * m_HitInfo, iDragRowHandle, iSortOrder and drag strings tie the mouse, drag, menu and host calls
 * together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace WeeklyPlanning.WeeklyPlanningControls
{
    /// <summary>
    /// Each method that reads or creates items works out the week's Sunday from DateTime.Now on its
    /// own, so loads, creates and deletes all target the same week as long as they run on the same
    /// day.
    /// </summary>
    public class usrCompass : UserControl
    {
        #region Class Specific Variables

        /// <summary>
        /// Helper for the default Tasks folder, built in the constructor; it stays null if that
        /// lookup fails, and every load, create and delete goes through it.
        /// </summary>
        private NordeRixSuiteAddIn.HelperClasses.OutlookFolderHelper m_folderHelper;
        /// <summary>
        /// Message class given to every role and big rock this control creates; ScheduleCompassTask
        /// makes plain IPM.Task items instead.
        /// </summary>
        private const string COMPASS_CLASS = "IPM.Task.Compass";
        /// <summary>
        /// Rebuilt by InitMenus on each gesture-menu click; fGestureMenu_Popup takes its first five
        /// buttons in order.
        /// </summary>
        private Garviria.Common.Controls.CommandBar.CommandBarItemCollection fCommands;
        /// <summary>
        /// Replaced by InitMenus on each click, so its item list starts empty and is filled on
        /// first popup.
        /// </summary>
        private Garviria.Common.Controls.CommandBar.CommandBarContextMenu fGestureMenu;
        /// <summary>
        /// Row under the pointer from the latest mouse-down or drag-over; the menu, drop and
        /// scheduling handlers act on its RowHandle.
        /// </summary>
        private DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo m_HitInfo;

        #endregion

        #region Designer Variables

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton tsbAddRole;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton tsbAddStep;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton tsbDelete;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton tsbCut;
        private System.Windows.Forms.ToolStripButton tsbCopy;
        private System.Windows.Forms.ToolStripButton tsbPaste;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton tsbClearBigRock;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripButton tsbClearAll;
        private System.Windows.Forms.Label lblFirstRole;
        private DevExpress.Utils.ImageCollection imageCollection1;
        private DevExpress.XtraGrid.GridControl gridControlCompass;
        private DevExpress.XtraGrid.Views.Grid.GridView grdViewCompass;
        private DevExpress.XtraGrid.Columns.GridColumn Static;
        private DevExpress.XtraGrid.Columns.GridColumn Subject;
        private DevExpress.XtraGrid.Columns.GridColumn FixedFooterRow;
        private DevExpress.XtraGrid.Columns.GridColumn EntryID;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageEdit repositoryItemImageEdit1;
        private DevExpress.XtraGrid.Columns.GridColumn ParentID;
        private DevExpress.XtraGrid.Columns.GridColumn Saw;
        private DevExpress.XtraGrid.Columns.GridColumn Image;
        private DevExpress.XtraGrid.Columns.GridColumn IsCompleted;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem mnuAddRole;
        private System.Windows.Forms.ToolStripMenuItem mnuAddBigRock;
        private System.Windows.Forms.ToolStripMenuItem mnuClearRole;
        private System.Windows.Forms.ToolStripMenuItem mnuClearBigRock;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit1;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit2;

        #endregion

        #region Public Delegates
        /// <summary>
        /// Carries the Subject text of the pressed or dragged row to the host.
        /// </summary>
        public delegate void CompassDragItem(string eDragItem);
        public delegate void CompasEnableToolbar(bool eDragItem);
        /// <summary>
        /// The argument is true after a task is scheduled and false after an appointment.
        /// </summary>
        public delegate void RefreshDailyTask(bool eCompassItem);
        #endregion

        #region Additional Event handlers
        /// <summary>
        /// Raised with no null check from gridView1_MouseDown and gridControlCompass_DragEnter, so
        /// the host must subscribe before the user clicks a row.
        /// </summary>
        public event CompassDragItem CompassDragItemEvent;
        public event CompasEnableToolbar CompasEnableToolbarEvent;
        public event CompasEnableToolbar CompasEnableToolbarEventPaste;
        /// <summary>
        /// Raised with false from usrCompass_Load before the first load; it needs a subscriber,
        /// since the raise is not guarded and Load has no catch.
        /// </summary>
        public event CompasEnableToolbar CompasEnableToolbarEvent_FormInit;
        /// <summary>
        /// Raised with true whenever a mouse-down lands on a row; gridView1_MouseDown swallows the
        /// exception if nothing is attached.
        /// </summary>
        public event CompasEnableToolbar CompasEnableToolbarEventDelete;
        /// <summary>
        /// Raised by the scheduling methods before the link type is written; their catch turns a
        /// missing subscriber into isChange false.
        /// </summary>
        public event RefreshDailyTask RefreshDailyTaskEventCompass;
        #endregion

        #region Class Methods

        /// <summary>
        /// Lets the host enable Copy: true only with a focused row, an open text editor and a
        /// non-empty selection, so a closed editor or an empty selection both give false.
        /// </summary>
        public bool CanCopy()
        {
            bool blnReturn = false;
            if (grdViewCompass.FocusedRowHandle >= 0)
            {
                DevExpress.XtraEditors.TextEdit item =
                    grdViewCompass.ActiveEditor as DevExpress.XtraEditors.TextEdit;
                if (item != null)
                {
                    if (item.SelectionLength > 0)
                    {
                        blnReturn = true;
                    }
                }
            }
            return blnReturn;
        }
        /// <summary>
        /// Cut has the same precondition as copy, since tsbCut_Click needs a selection to remove.
        /// </summary>
        public bool CanCut()
        {
            return CanCopy();
        }
        /// <summary>
        /// Any real row may be deleted; a negative handle gives false.
        /// </summary>
        public bool CanDelete()
        {
            if (grdViewCompass.FocusedRowHandle >= 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Needs text on the clipboard and an open text editor, because tsbPaste_Click pastes into
        /// the active editor only.
        /// </summary>
        public bool CanPaste()
        {
            bool blnReturn = false;
            if (System.Windows.Forms.Clipboard.ContainsText() && grdViewCompass.FocusedRowHandle >= 0)
            {
                DevExpress.XtraEditors.TextEdit item =
                    grdViewCompass.ActiveEditor as DevExpress.XtraEditors.TextEdit;
                if (item != null)
                {
                    blnReturn = true;
                }
            }
            return blnReturn;
        }
        /// <summary>
        /// Column order is a contract: LoadCompassItems writes cells by index 0 to 7 and copies
        /// rows column by column between tables, and the grid columns bind to these names. Index 1
        /// "Image" holds the link type and index 4 "FixedFooterRow" holds the IsSaw flag.
        /// </summary>
        private void CreateTableForCompass(DataTable dt)
        {
            dt.Columns.Add("ParentID", typeof (string));
            dt.Columns.Add("Image", typeof(string));
            dt.Columns.Add("Subject", typeof(string));
            dt.Columns.Add("Static", typeof(string));
            dt.Columns.Add("FixedFooterRow", typeof(bool));
            dt.Columns.Add("EntryID", typeof(string));
            dt.Columns.Add("Saw", typeof (string));
            dt.Columns.Add("IsCompleted", typeof(bool));
        }
        /// <summary>
        /// Rebuilds the grid from the store. It finds this week's Sunday and may carry last week's
        /// items forward by restamping them. It reads this week's items into per-category tables,
        /// then joins them as Physical, Social, Mental, Spiritual, then each role followed by its
        /// big rocks. A category with no items gets a new empty store item so its header row always
        /// shows, which is why the grid never has fewer than four rows.
        /// </summary>
        private void LoadCompassItems()
        {
            DataTable dtCompass = null;
            Garviria.Data.SqlQueryWithParameters queryCompass;
            string sortColumn;
            try
            {
                // Uses the current time; the Sunday step below keeps the time of day, and only the
                // MMddyyyy restriction string drops it.
                DateTime lastSunDay = DateTime.Now;
                DataTable PhysicalTable = new DataTable();
                DataTable SocialTable = new DataTable();
                DataTable MentalTable = new DataTable();
                DataTable SpiritualTable = new DataTable();
                DataTable tableRole = new DataTable();
                DataTable tableBigRock = new DataTable();

                dtCompass = new DataTable();
                Garviria.Data.RowCollection Rows = null;

                CreateTableForCompass(MentalTable);
                CreateTableForCompass(SpiritualTable);
                CreateTableForCompass(PhysicalTable);
                CreateTableForCompass(SocialTable);
                CreateTableForCompass(dtCompass);
                CreateTableForCompass(tableRole);
                CreateTableForCompass(tableBigRock);

                // Steps back to the week's Sunday: on a Wednesday DayOfWeek is 3, so AddDays(-3);
                // on a Sunday nothing changes.
                if (!(lastSunDay.DayOfWeek.Equals(DayOfWeek.Sunday)))
                    lastSunDay = lastSunDay.AddDays(-(int)lastSunDay.DayOfWeek);

                // load big rock from past week
                if (NordeRixSuiteAddIn.HelperClasses.RegistryHelper.GetBooleanUserValue("KeepCompassRoles", true))
                {
                    // Queries the previous week (Sunday minus 7 days) so its items can be moved
                    // into this one.
                    NordeRixSuiteAddIn.HelperClasses.QueryHelper.GetCompassQueries(
                        lastSunDay.AddDays(-7), out queryCompass, out sortColumn);

                    Rows = m_folderHelper.GetItems(queryCompass, sortColumn);

                    // With KeepCompassBigRocks on, every last-week item is restamped. With it off,
                    // the else-if branch keeps only items outside the four categories whose IsRole
                    // is true, so only roles carry over.
                    bool blnKeepBigRocks = NordeRixSuiteAddIn.HelperClasses.RegistryHelper.GetBooleanUserValue("KeepCompassBigRocks", true);
                    foreach (Garviria.Data.Row myRow in Rows)
                    {
                        // Decide whether to copy big rocks
                        if (blnKeepBigRocks)
                        {
                            // Rewrites only WeekOfRestriction to this Sunday's MMddyyyy string;
                            // WeekOf and all other fields stay as they were.
                            using (Garviria.Mapi.Message message =
                                (Garviria.Mapi.Message)NordeRixSuiteAddIn.Connect.MessageStore.OpenEntry(
                                    NordeRixSuiteAddIn.HelperClasses.OutlookHelper.GetGlobalByteEntryID(myRow),
                                    Garviria.Mapi.AccessFlags.BestAccess))
                            {
                                Garviria.Data.Row row = new Garviria.Data.Row(new Garviria.Data.ColumnMap(true,
                                    new Garviria.Data.FieldId[] { Garviria.Mapi.MapiFields.Field_QuadeLin_WeekOfRestriction }));
                                row[Garviria.Mapi.MapiFields.Field_QuadeLin_WeekOfRestriction] = lastSunDay.ToString("MMddyyyy");
                                message.UpdateProps(row, Garviria.Mapi.SaveChangesFlags.ForceSave);
                            }
                        }
                        else if (!(myRow.GetField(Garviria.Mapi.MapiFields.Field_QuadeLin_SawItem, "").Equals("Spiritual") ||
                            myRow.GetField(Garviria.Mapi.MapiFields.Field_QuadeLin_SawItem, "").Equals("Physical") ||
                            myRow.GetField(Garviria.Mapi.MapiFields.Field_QuadeLin_SawItem, "").Equals("Social") ||
                            myRow.GetField(Garviria.Mapi.MapiFields.Field_QuadeLin_SawItem, "").Equals("Mental") ||
                            myRow.GetField(Garviria.Mapi.MapiFields.Field_QuadeLin_IsRole, false).Equals(false)))
                        using (Garviria.Mapi.Message message =
                            (Garviria.Mapi.Message)NordeRixSuiteAddIn.Connect.MessageStore.OpenEntry(
                                NordeRixSuiteAddIn.HelperClasses.OutlookHelper.GetGlobalByteEntryID(myRow),
                                Garviria.Mapi.AccessFlags.BestAccess))
                        {
                            // Same restamp, reached only for roles when big rocks are not kept.
                            Garviria.Data.Row row = new Garviria.Data.Row(new Garviria.Data.ColumnMap(true,
                                new Garviria.Data.FieldId[] { Garviria.Mapi.MapiFields.Field_QuadeLin_WeekOfRestriction }));
                            row[Garviria.Mapi.MapiFields.Field_QuadeLin_WeekOfRestriction] = lastSunDay.ToString("MMddyyyy");
                            message.UpdateProps(row, Garviria.Mapi.SaveChangesFlags.ForceSave);
                        }
                    }
                }

                // load this week items
                NordeRixSuiteAddIn.HelperClasses.QueryHelper.GetCompassQueries(
                    lastSunDay, out queryCompass, out sortColumn);

                // Rows are added to the category tables in query order, so this query's sort
                // column sets the order inside each block.
                Rows = m_folderHelper.GetItems(queryCompass, sortColumn);
                
                foreach (Garviria.Data.Row myRow in Rows)
                {
                    DataRow dr = null;
                    // The SawItem text picks the table: the four category names go to their own
                    // table, any other value with IsRole false is a big rock, and the rest are
                    // roles. The same test is repeated below to add the row to the same table.
                    if (myRow.GetField(Garviria.Mapi.MapiFields.Field_QuadeLin_SawItem, "").Equals("Spiritual"))
                        dr = SpiritualTable.NewRow();
                    else if (myRow.GetField(Garviria.Mapi.MapiFields.Field_QuadeLin_SawItem, "").Equals("Physical"))
                        dr = PhysicalTable.NewRow();
                    else if (myRow.GetField(Garviria.Mapi.MapiFields.Field_QuadeLin_SawItem, "").Equals("Social"))
                        dr = SocialTable.NewRow();
                    else if (myRow.GetField(Garviria.Mapi.MapiFields.Field_QuadeLin_SawItem, "").Equals("Mental"))
                        dr = MentalTable.NewRow();
                    else if (myRow.GetField(Garviria.Mapi.MapiFields.Field_QuadeLin_IsRole, false).Equals(false))
                        dr = tableBigRock.NewRow();
                    else
                        dr = tableRole.NewRow();

                    // Raises iSortOrder past the largest sort order seen, so items created later
                    // sort after everything loaded: with orders 3 and 7, iSortOrder ends at 8. It
                    // is never lowered between loads.
                    if (int.Parse(myRow.GetField(Garviria.Mapi.MapiFields.Field_QuadeLin_SortOrder, "").ToString()) >= iSortOrder)
                    {
                        iSortOrder = int.Parse(myRow.GetField(Garviria.Mapi.MapiFields.Field_QuadeLin_SortOrder, "").ToString()) + 1;
                    }
                    dr[0] = myRow.GetField(
                        Garviria.Mapi.MapiFields.Field_QuadeLin_ParentID, "");
                    dr[1] = myRow.GetField(
                        Garviria.Mapi.MapiFields.Field_QuadeLin_LinkType, "");
                    dr[2] = myRow.GetField(
                        Garviria.Mapi.MapiFields.Field_PR_SUBJECT, "");
                    // Static is blank by default; only category headers and roles get a label, and
                    // a blank Static is how AddRock and mnuClearBigRock recognise rows that belong
                    // to the block above.
                    dr[3] = "";
                    // IsSaw lands in the FixedFooterRow column, so a true value there marks a
                    // category item throughout the control.
                    dr[4] = myRow.GetField(
                        Garviria.Mapi.MapiFields.Field_QuadeLin_IsSaw, false);
                    // This EntryID string is used to reopen the item through MAPI and, for roles,
                    // to match rocks by ParentID.
                    dr[5] = NordeRixSuiteAddIn.HelperClasses.OutlookHelper.GetGlobalStringEntryID(myRow);
                    dr[6] = myRow.GetField(
                        Garviria.Mapi.MapiFields.Field_QuadeLin_SawItem, "");
                    dr[7] = myRow.GetField(
                        Garviria.Mapi.MapiFields.Field_Task_Completed, false);

                    if (myRow.GetField(Garviria.Mapi.MapiFields.Field_QuadeLin_SawItem, "").Equals("Spiritual"))
                        SpiritualTable.Rows.Add(dr);
                    else if (myRow.GetField(Garviria.Mapi.MapiFields.Field_QuadeLin_SawItem, "").Equals("Physical"))
                        PhysicalTable.Rows.Add(dr);
                    else if (myRow.GetField(Garviria.Mapi.MapiFields.Field_QuadeLin_SawItem, "").Equals("Social"))
                        SocialTable.Rows.Add(dr);
                    else if (myRow.GetField(Garviria.Mapi.MapiFields.Field_QuadeLin_SawItem, "").Equals("Mental"))
                        MentalTable.Rows.Add(dr);
                    else if (myRow.GetField(Garviria.Mapi.MapiFields.Field_QuadeLin_IsRole, false).Equals(false))
                        tableBigRock.Rows.Add(dr);
                    else
                    {
                        // The exact label text, padding included, is compared in several handlers
                        // to recognise role rows, so it must match the string used there and in
                        // grdViewCompass_InitNewRow.
                        dr[3] = "            Role:";
                        tableRole.Rows.Add(dr);
                    }
                }

                DataRow toInsertRow = null;

                // Add Physical
                if (PhysicalTable.Rows.Count > 0)
                {
                    // Only the first row of the block gets the category label; Saw is forced to
                    // the category name so AddBigRock() can pass it on for new items in this
                    // block.
                    for (int iRowIndex = 0; iRowIndex < PhysicalTable.Rows.Count; iRowIndex++)
                    {
                        toInsertRow = dtCompass.NewRow();
                        for (int i = 0; i < PhysicalTable.Columns.Count; i++)
                        {
                            // copy columns
                            toInsertRow[i] = PhysicalTable.Rows[iRowIndex][i];
                        }
                        toInsertRow[6] = "Physical";
                        if (iRowIndex == 0)
                            toInsertRow[3] = "  Physical :";
                        dtCompass.Rows.Add(toInsertRow);
                    }
                }
                else  // if there are no rows for this category, create Big Rock for it.
                {
                    // AddBigRock() works on the row in focus, so create the big rock and return the entry ID
                        string entryID=AddBigRock("Physical", true,"", "", "Rock");

                        // The placeholder row matches the stored item: link type Rock, empty
                        // subject, IsSaw true, not completed, with the new EntryID.
                        toInsertRow = dtCompass.NewRow();
                        toInsertRow[0] = "";
                        toInsertRow[1] = "Rock";
                        toInsertRow[2] = "";
                        toInsertRow[3] = "  Physical :";
                        toInsertRow[4] = true;  
                        toInsertRow[5] = entryID;
                        toInsertRow[6] = "Physical";
                        toInsertRow[7] = false;
                        
                        dtCompass.Rows.Add(toInsertRow);
                }


                // Add Social
                if (SocialTable.Rows.Count > 0)
                {
                    // Same block layout as Physical; only the label padding differs per category.
                    for (int iRowIndex = 0; iRowIndex < SocialTable.Rows.Count; iRowIndex++)
                    {
                        toInsertRow = dtCompass.NewRow();
                        for (int i = 0; i < SocialTable.Columns.Count; i++)
                        {
                            // copy columns
                            toInsertRow[i] = SocialTable.Rows[iRowIndex][i];
                        }
                        toInsertRow[6] = "Social";
                        if (iRowIndex == 0)
                            toInsertRow[3] = "      Social :";
                        dtCompass.Rows.Add(toInsertRow);
                    }
                }
                else  // if there are no rows for this category, create Big Rock for it.
                {
                    // AddBigRock() works on the row in focus, so create the big rock and return the entry ID
                    string entryID = AddBigRock("Social", true,"", "", "Rock");

                    toInsertRow = dtCompass.NewRow();
                    toInsertRow[0] = "";
                    toInsertRow[1] = "Rock";
                    toInsertRow[2] = "";
                    toInsertRow[3] = "      Social :";
                    toInsertRow[4] = true;
                    toInsertRow[5] = entryID;
                    toInsertRow[6] = "Social";
                    toInsertRow[7] = false;

                    dtCompass.Rows.Add(toInsertRow);
                }

                // Add Mental
                if (MentalTable.Rows.Count > 0)
                {
                    for (int iRowIndex = 0; iRowIndex < MentalTable.Rows.Count; iRowIndex++)
                    {
                        toInsertRow = dtCompass.NewRow();
                        for (int i = 0; i < MentalTable.Columns.Count; i++)
                        {
                            // copy columns
                            toInsertRow[i] = MentalTable.Rows[iRowIndex][i];
                        }
                        toInsertRow[6] = "Mental";
                        if (iRowIndex == 0)
                            toInsertRow[3] = "    Mental :";
                        dtCompass.Rows.Add(toInsertRow);
                    }
                }
                else  // if there are no rows for this category, create Big Rock for it.
                {
                    // AddBigRock() works on the row in focus, so create the big rock and return the entry ID
                    string entryID = AddBigRock("Mental",true, "", "", "Rock");

                    toInsertRow = dtCompass.NewRow();
                    toInsertRow[0] = "";
                    toInsertRow[1] = "Rock";
                    toInsertRow[2] = "";
                    toInsertRow[3] = "    Mental :";
                    toInsertRow[4] = true;
                    toInsertRow[5] = entryID;
                    toInsertRow[6] = "Mental";
                    toInsertRow[7] = false;

                    dtCompass.Rows.Add(toInsertRow);
                }

                // Add Spiritual
                if (SpiritualTable.Rows.Count > 0)
                {
                    for (int iRowIndex = 0; iRowIndex < SpiritualTable.Rows.Count; iRowIndex++)
                    {
                        toInsertRow = dtCompass.NewRow();
                        for (int i = 0; i < SpiritualTable.Columns.Count; i++)
                        {
                            // copy columns
                            toInsertRow[i] = SpiritualTable.Rows[iRowIndex][i];
                        }
                        toInsertRow[6] = "Spiritual";
                        if (iRowIndex == 0)
                            toInsertRow[3] = "  Spiritual :";
                        dtCompass.Rows.Add(toInsertRow);
                    }
                }
                else // if there are no rows for this category, create Big Rock for it.
                {
                    // AddBigRock() works on the row in focus, so create the big rock and return the entry ID
                        string entryID=AddBigRock("Spiritual",true, "", "", "Rock");

                        toInsertRow = dtCompass.NewRow();
                        toInsertRow[0] = "";
                        toInsertRow[1] = "Rock";
                        toInsertRow[2] = "";
                        toInsertRow[3] = "  Spiritual :";
                        toInsertRow[4] = true;
                        toInsertRow[5] = entryID;
                        toInsertRow[6] = "Spiritual";
                        toInsertRow[7] = false;

                        dtCompass.Rows.Add(toInsertRow);
                }

                // Add Roles
                if (tableRole.Rows.Count > 0)
                {
                    // Each role row is followed by the big rocks whose ParentID equals its
                    // EntryID; big rocks whose ParentID matches no loaded role never reach the
                    // grid.
                    for (int iRows = 0; iRows < tableRole.Rows.Count; iRows++)
                    {
                        toInsertRow = dtCompass.NewRow();
                        for (int i = 0; i < tableRole.Columns.Count; i++)
                        {
                            // copy columns
                            toInsertRow[i] = tableRole.Rows[iRows][i];
                        }
                        dtCompass.Rows.Add(toInsertRow);

                        // add big rock after this role as second row
                        DataRow[] selectedRows = tableBigRock.Select("ParentID='" + tableRole.Rows[iRows]["EntryID"] + "'");
                        // Rocks are appended in tableBigRock's order, which is query order, and
                        // keep their blank Static so they read as part of the role block.
                        for (int iBigRowIndex = 0; iBigRowIndex < selectedRows.Length; iBigRowIndex++)
                        {
                            toInsertRow = dtCompass.NewRow();
                            for (int i = 0; i < tableRole.Columns.Count; i++)
                            {
                                // copy columns
                                toInsertRow[i] = selectedRows[iBigRowIndex][i];
                            }
                            dtCompass.Rows.Add(toInsertRow);
                        }
                    }
                }

            }
            catch (Exception objException)
            {
                // Errors are reported and the load stops, but the grid is still bound below to
                // whatever rows were built so far.
                OutlookClassLibraries.Common.ReportErrorToGarviria(objException, "Exception in LoadCompassItems");
            }
            gridControlCompass.DataSource = dtCompass;



            // If last item is a finishedrowheader then add a new row of Tasks for a new role;
            if (grdViewCompass.RowCount > 0 && grdViewCompass.GetRowCellValue(grdViewCompass.RowCount - 1, this.FixedFooterRow).Equals(true))
            {
                AddRole();
            }


        }
        /// <summary>
        /// Creates a role in the store and returns its EntryID, or null if any step fails. The item
        /// is saved first because only a saved Outlook item has an EntryID. It is then reopened
        /// through MAPI to write IsRole true, IsSaw false, the next sort order and this week's
        /// WeekOf and restriction.
        /// </summary>
        private string AddNewRole()
        {
            string sEntryID = null;
            Microsoft.Office.Interop.Outlook.TaskItem myNewTask;
            Garviria.Data.SqlQueryWithParameters queryCompass;
            string sortColumn;
            try
            {
                myNewTask = null;
                DateTime lastSunDay = DateTime.Now;
                if (!(lastSunDay.DayOfWeek.Equals(DayOfWeek.Sunday)))
                    lastSunDay = lastSunDay.AddDays(-(int)lastSunDay.DayOfWeek);
                NordeRixSuiteAddIn.HelperClasses.QueryHelper.GetCompassQueries(
                    lastSunDay, out queryCompass, out sortColumn);
                m_folderHelper.GetItems(queryCompass, sortColumn);

                myNewTask = (Microsoft.Office.Interop.Outlook.TaskItem)m_folderHelper.CreateItem(COMPASS_CLASS);
                myNewTask.MessageClass = COMPASS_CLASS;
                myNewTask.Save();
                sEntryID = myNewTask.EntryID;
                // The COM object is released as soon as its EntryID is read; the remaining fields
                // are written through MAPI.
                NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(myNewTask);

                using (Garviria.Mapi.Message message =
                  (Garviria.Mapi.Message)NordeRixSuiteAddIn.Connect.MessageStore.OpenEntry(NordeRixSuiteAddIn.HelperClasses.OutlookHelper.GetByteEntryID(sEntryID), Garviria.Mapi.AccessFlags.BestAccess))
                {
                    Garviria.Data.Row row = new Garviria.Data.Row(new Garviria.Data.ColumnMap(true, new Garviria.Data.FieldId[] {
                        Garviria.Mapi.MapiFields.Field_QuadeLin_IsRole, 
                        Garviria.Mapi.MapiFields.Field_QuadeLin_IsSaw, 
                        Garviria.Mapi.MapiFields.Field_QuadeLin_SortOrder, 
                        Garviria.Mapi.MapiFields.Field_QuadeLin_WeekOf, 
                        Garviria.Mapi.MapiFields.Field_QuadeLin_WeekOfRestriction }));
                    row[Garviria.Mapi.MapiFields.Field_QuadeLin_IsRole] = true;
                    row[Garviria.Mapi.MapiFields.Field_QuadeLin_IsSaw] = false;
                    // Takes the shared counter and then advances it, so AddBigRock and this method
                    // never hand out the same order twice.
                    row[Garviria.Mapi.MapiFields.Field_QuadeLin_SortOrder] = double.Parse(iSortOrder.ToString());
                    iSortOrder++;
                    row[Garviria.Mapi.MapiFields.Field_QuadeLin_WeekOf] = lastSunDay;
                    row[Garviria.Mapi.MapiFields.Field_QuadeLin_WeekOfRestriction] = lastSunDay.ToString("MMddyyyy");
                    message.UpdateProps(row, Garviria.Mapi.SaveChangesFlags.ForceSave);
                }
            }
            catch (Exception objException)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(objException, "Exception in AddRole");
            }
            return sEntryID;
        }
        /// <summary>
        /// Fills the menu on its first popup only; InitMenus makes a fresh menu for each click, so
        /// this always picks up the current fCommands.
        /// </summary>
        private void fGestureMenu_Popup(object sender, EventArgs e)
        {
            if (fGestureMenu.Items.Count == 0)
            {
                fGestureMenu.Items.Add(fCommands[0]);
                fGestureMenu.Items.Add(fCommands[1]);
                fGestureMenu.Items.Add(fCommands[2]);
                fGestureMenu.Items.Add(fCommands[3]);
                fGestureMenu.Items.Add(fCommands[4]);
            }
        }
        /// <summary>
        /// Builds the five gesture buttons for the row in m_HitInfo, which must be a real row. The
        /// first button toggles: a completed row offers Mark Incomplete, otherwise Mark Completed.
        /// All buttons share PopupMenu_Click, which tells them apart by their text, so the labels
        /// here must match its cases.
        /// </summary>
        private void InitMenus()
        {
            fCommands = new Garviria.Common.Controls.CommandBar.CommandBarItemCollection();

            // set check/unckeck menu
            if (grdViewCompass.GetRowCellValue(m_HitInfo.RowHandle, IsCompleted).ToString().Trim().Equals(""))
            {
                grdViewCompass.SetRowCellValue(m_HitInfo.RowHandle, IsCompleted, false);
            }
            if (bool.Parse(grdViewCompass.GetRowCellValue(m_HitInfo.RowHandle, IsCompleted).ToString()))
            {
                fCommands.AddButton(imageCollection1.Images[2], "Mark Incomplete", new EventHandler(PopupMenu_Click));
            }
            else
            {
                fCommands.AddButton(imageCollection1.Images[1], "Mark Completed", new EventHandler(PopupMenu_Click));
            }

            fCommands.AddButton(imageCollection1.Images[0], "Add Big Rock", new EventHandler(PopupMenu_Click));
            fCommands.AddButton(imageCollection1.Images[3], "Schedule Appointment", new EventHandler(PopupMenu_Click));
            fCommands.AddButton(imageCollection1.Images[4], "Schedule Task", new EventHandler(PopupMenu_Click));
            fCommands.AddButton(imageCollection1.Images[6], "Delete Big Rock", new EventHandler(PopupMenu_Click));

            this.fGestureMenu = new Garviria.Common.Controls.CommandBar.CommandBarContextMenu();
            this.fGestureMenu.Popup += new EventHandler(this.fGestureMenu_Popup);
        }
        /// <summary>
        /// Writes the completion flag, and the subject when one is given, to the stored item. A
        /// null EntryID does nothing; MAPI errors are reported and not thrown.
        /// </summary>
        private void UpdateCompassStatus(string sEntryID, bool bIsCompleted, string subject)
        {
            try
            {
                if (sEntryID == null)
                    return;

                using (Garviria.Mapi.Message message = (Garviria.Mapi.Message)NordeRixSuiteAddIn.Connect.MessageStore.OpenEntry(
                  NordeRixSuiteAddIn.HelperClasses.OutlookHelper.GetByteEntryID(sEntryID), Garviria.Mapi.AccessFlags.BestAccess))
                {
                    Garviria.Data.Row row = new Garviria.Data.Row(new Garviria.Data.ColumnMap(true, new Garviria.Data.FieldId[] {
                      Garviria.Mapi.MapiFields.Field_Task_Completed,
                      Garviria.Mapi.MapiFields.Field_PR_SUBJECT }));
                    row[Garviria.Mapi.MapiFields.Field_Task_Completed] = bIsCompleted;
                    if(subject != null)
                        row[Garviria.Mapi.MapiFields.Field_PR_SUBJECT] = subject;

                    message.UpdateProps(row, Garviria.Mapi.SaveChangesFlags.ForceSave);
                }
            }
            catch (Exception objException)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(objException, "Exception in OutlookClassLibraries/OutLook/UpdateStatus");
            }
        }
        /// <summary>
        /// Creates a big rock or category item for this week and returns its EntryID, or null on
        /// failure. sSawType "1" to "4" maps to Physical, Social, Mental and Spiritual; any other
        /// text is stored unchanged as SawItem. Passing a category name therefore files the item
        /// under that category on the next load. IsSaw true makes it a category item, sParentID
        /// ties it to a role, and LinkType becomes the Image column.
        /// </summary>
        private string AddBigRock(string sSawType, bool IsSaw, string sParentID, string subject, string LinkType)
        {
            string sEntryID = null;
            try
            {
                Microsoft.Office.Interop.Outlook.TaskItem myNewTask = null;
                DateTime lastSunDay = DateTime.Now;
                if (!(lastSunDay.DayOfWeek.Equals(DayOfWeek.Sunday)))
                    lastSunDay = lastSunDay.AddDays(-(int)lastSunDay.DayOfWeek);

                myNewTask = (Microsoft.Office.Interop.Outlook.TaskItem)m_folderHelper.CreateItem(COMPASS_CLASS);
                myNewTask.MessageClass = COMPASS_CLASS;
                myNewTask.Save();
                sEntryID = myNewTask.EntryID;
                NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(myNewTask);

                using (Garviria.Mapi.Message message =
                  (Garviria.Mapi.Message)NordeRixSuiteAddIn.Connect.MessageStore.OpenEntry(
                    NordeRixSuiteAddIn.HelperClasses.OutlookHelper.GetByteEntryID(sEntryID), Garviria.Mapi.AccessFlags.BestAccess))
                {
                    Garviria.Data.Row row = new Garviria.Data.Row(new Garviria.Data.ColumnMap(true, new Garviria.Data.FieldId[] {
                        Garviria.Mapi.MapiFields.Field_QuadeLin_IsRole, 
                        Garviria.Mapi.MapiFields.Field_QuadeLin_IsSaw, 
                        Garviria.Mapi.MapiFields.Field_QuadeLin_SortOrder, 
                        Garviria.Mapi.MapiFields.Field_QuadeLin_WeekOf, 
                        Garviria.Mapi.MapiFields.Field_QuadeLin_WeekOfRestriction, 
                        Garviria.Mapi.MapiFields.Field_QuadeLin_SawItem, 
                        Garviria.Mapi.MapiFields.Field_QuadeLin_LinkType, 
                        Garviria.Mapi.MapiFields.Field_QuadeLin_ParentID, 
                        Garviria.Mapi.MapiFields.Field_PR_SUBJECT }));
                    row[Garviria.Mapi.MapiFields.Field_QuadeLin_IsRole] = false;
                    row[Garviria.Mapi.MapiFields.Field_PR_SUBJECT] = subject;
                    if (sSawType.Equals("1"))
                        row[Garviria.Mapi.MapiFields.Field_QuadeLin_SawItem] = "Physical";
                    else if (sSawType.Equals("2"))
                        row[Garviria.Mapi.MapiFields.Field_QuadeLin_SawItem] = "Social";
                    else if (sSawType.Equals("3"))
                        row[Garviria.Mapi.MapiFields.Field_QuadeLin_SawItem] = "Mental";
                    else if (sSawType.Equals("4"))
                        row[Garviria.Mapi.MapiFields.Field_QuadeLin_SawItem] = "Spiritual";
                    else
                        row[Garviria.Mapi.MapiFields.Field_QuadeLin_SawItem] = sSawType;

                    row[Garviria.Mapi.MapiFields.Field_QuadeLin_LinkType] = LinkType;
                    row[Garviria.Mapi.MapiFields.Field_QuadeLin_IsSaw] = IsSaw;
                    row[Garviria.Mapi.MapiFields.Field_QuadeLin_SortOrder] = double.Parse(iSortOrder.ToString());
                    iSortOrder++;
                    row[Garviria.Mapi.MapiFields.Field_QuadeLin_WeekOf] = lastSunDay;
                    row[Garviria.Mapi.MapiFields.Field_QuadeLin_WeekOfRestriction] = lastSunDay.ToString("MMddyyyy");
                    row[Garviria.Mapi.MapiFields.Field_QuadeLin_ParentID] = sParentID;
                    message.UpdateProps(row, Garviria.Mapi.SaveChangesFlags.ForceSave);
                }
            }
            catch (Exception objException)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(objException, "Exception in AddBigRock");
            }
            return sEntryID;
        }
        /// <summary>
        /// Runs the gesture-menu command named by the clicked button's text against the row in
        /// m_HitInfo. Add and delete reuse the toolbar handlers, which act on the focused row
        /// rather than m_HitInfo. Any exception ends the handler with nothing reported.
        /// </summary>
        private void PopupMenu_Click(object sender, EventArgs e)
        {
            try
            {
                Microsoft.Office.Interop.Outlook.TaskItem appointmentHelper;
                Garviria.Common.Controls.CommandBar.CommandBarButtonBase mItem = sender as Garviria.Common.Controls.CommandBar.CommandBarButtonBase;
                if (mItem != null)
                {
                    switch (mItem.Text)
                    {
                        case "Mark Incomplete":
                            // The store is updated first, then the grid cell, so the icon drawn by
                            // gridView1_CustomDrawCell follows the stored state.
                            UpdateCompassStatus(grdViewCompass.GetRowCellValue(m_HitInfo.RowHandle, this.EntryID).ToString(), false, null);
                            grdViewCompass.SetRowCellValue(m_HitInfo.RowHandle, this.IsCompleted, false);
                            break;
                        case "Mark Completed":
                            UpdateCompassStatus(grdViewCompass.GetRowCellValue(m_HitInfo.RowHandle, this.EntryID).ToString(), true, null);
                            grdViewCompass.SetRowCellValue(m_HitInfo.RowHandle, this.IsCompleted, true);                            
                            break;
                        case "Add Big Rock":
                            this.tsbAddStep_Click(sender, e);
                            break;
                        case "Schedule Appointment":
                            bool isChanged = true;
                            // m_HitInfo is reassigned by the mouse and drag handlers, so the
                            // handle is saved before the item window opens and put back
                            // afterwards.
                            int iRowHandle = m_HitInfo.RowHandle;
                            appointmentHelper = ScheduleAppointment(grdViewCompass.GetRowCellValue(iRowHandle, grdViewCompass.Columns["EntryID"]).ToString(), true, ref isChanged, false);
                            m_HitInfo.RowHandle = iRowHandle;
                            // isChanged is cleared when the new appointment was never saved or the
                            // call failed, and in that case the row is left as it was.
                            if (isChanged)
                            {
                                grdViewCompass.SetRowCellValue(m_HitInfo.RowHandle, this.Subject, appointmentHelper.Subject);
                                grdViewCompass.SetRowCellValue(m_HitInfo.RowHandle, this.Image, "Appointment");
                            }
                            NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(appointmentHelper);
                            break;
                        case "Schedule Task":
                            isChanged = true;
                            iRowHandle = m_HitInfo.RowHandle;
                            Microsoft.Office.Interop.Outlook.TaskItem taskHelper = ScheduleCompassTask(grdViewCompass.GetRowCellValue(m_HitInfo.RowHandle, this.EntryID).ToString(), true, ref isChanged, false);
                            m_HitInfo.RowHandle = iRowHandle;
                            if (isChanged)
                            {
                                grdViewCompass.SetRowCellValue(m_HitInfo.RowHandle, this.Subject, taskHelper.Subject);
                                grdViewCompass.SetRowCellValue(m_HitInfo.RowHandle, this.Image, "Task");
                            }
                            break;
                        case "Delete Big Rock":
                            this.tsbDelete_Click(sender, e);
                            break;
                    }
                }
                grdViewCompass.LayoutChanged();
            }
            catch (Exception exception)
            {
                exception.Message.ToString();
            }
        }
        /// <summary>
        /// Copies the compass item's due date and subject into a new IPM.Task in the Tasks folder,
        /// optionally opening it. If the task has no EntryID and the call did not come from the
        /// compass, isChange becomes false and nothing is stored. Otherwise the host is told to
        /// refresh with true and the compass item gets LinkType Task. Returns the compass item, not
        /// the new task; the caller reads its Subject and releases it.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.TaskItem ScheduleCompassTask(string sEntryID, bool blnDisplay, ref bool isChange, bool blnCallFromCompass)
        {
            Microsoft.Office.Interop.Outlook.TaskItem newTaskItem = null;
            Garviria.Data.SqlQueryWithParameters query;
            string sortColumn;
            
            try
            {
                newTaskItem = (Microsoft.Office.Interop.Outlook.TaskItem)m_folderHelper.GetItemByID(sEntryID);
                NordeRixSuiteAddIn.HelperClasses.OutlookFolderHelper helper =
                    new NordeRixSuiteAddIn.HelperClasses.OutlookFolderHelper(
                    Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderTasks);
                NordeRixSuiteAddIn.HelperClasses.QueryHelper.GetTaskListQueries(
                    false, DateTime.Now.Date, true, "", out query, out sortColumn);
                helper.GetItems(query,sortColumn);

                Microsoft.Office.Interop.Outlook.TaskItem newTask = (Microsoft.Office.Interop.Outlook.TaskItem)helper.CreateItem("IPM.Task");

                newTask.DueDate = newTaskItem.DueDate;
                newTask.Subject = newTaskItem.Subject;
                if (blnDisplay)
                    newTask.Display(1);

                // A task that was never saved has a null EntryID; with blnDisplay false the window
                // never opens, so only a compass call records the link.
                if (newTask.EntryID == null && !blnCallFromCompass)
                {
                    isChange = false;
                }
                else
                {
                    // Raised unguarded; without a subscriber the throw lands in the catch and
                    // isChange becomes false.
                    this.RefreshDailyTaskEventCompass(true);
                    using (Garviria.Mapi.Message message =
                      (Garviria.Mapi.Message)NordeRixSuiteAddIn.Connect.MessageStore.OpenEntry(NordeRixSuiteAddIn.HelperClasses.OutlookHelper.GetByteEntryID(sEntryID), Garviria.Mapi.AccessFlags.BestAccess))
                    {
                        Garviria.Data.Row row = new Garviria.Data.Row(new Garviria.Data.ColumnMap(true, new Garviria.Data.FieldId[] {
                            Garviria.Mapi.MapiFields.Field_QuadeLin_LinkType,
                            Garviria.Mapi.MapiFields.Field_QuadeLin_LinkID }));
                        row[Garviria.Mapi.MapiFields.Field_QuadeLin_LinkType] = "Task";
                        row[Garviria.Mapi.MapiFields.Field_QuadeLin_LinkID] = sEntryID;
                        message.UpdateProps(row, Garviria.Mapi.SaveChangesFlags.ForceSave);
                    }
                }
                NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(newTask);
            }
            catch (Exception ex)
            {
                isChange = false;

                ex.Message.ToString();
            }
            return newTaskItem;
        }
        /// <summary>
        /// Same flow as ScheduleCompassTask for an appointment: the new appointment takes the
        /// compass item's subject. When the call counts, the host refresh gets false and the
        /// compass item gets LinkType Appointment. Returns the compass item for the caller to read
        /// and release.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.TaskItem ScheduleAppointment(string sEntryID, bool blnDisplay, ref bool isChanged, bool blnCallFromCompass)
        {
            Microsoft.Office.Interop.Outlook.TaskItem oTaskItem = null;
            try
            {
                Microsoft.Office.Interop.Outlook.MAPIFolder Apptsfolder = NordeRixSuiteAddIn.Connect.GetFolderThatMustBeReleased(NordeRixSuiteAddIn.Connect.Folder.Calendar);
                oTaskItem = m_folderHelper.GetItemByID(sEntryID) as Microsoft.Office.Interop.Outlook.TaskItem;

                Microsoft.Office.Interop.Outlook.AppointmentItem apptItem = Apptsfolder.Items.Add(Microsoft.Office.Interop.Outlook.OlItemType.olAppointmentItem) as Microsoft.Office.Interop.Outlook.AppointmentItem;
                apptItem.Subject = oTaskItem.Subject;
                if (blnDisplay)
                    apptItem.Display(1);

                if (apptItem.EntryID == null && !blnCallFromCompass)
                {
                    isChanged = false;
                }
                else
                {                   
                    this.RefreshDailyTaskEventCompass(false); 

                    using (Garviria.Mapi.Message message =
                      (Garviria.Mapi.Message)NordeRixSuiteAddIn.Connect.MessageStore.OpenEntry(NordeRixSuiteAddIn.HelperClasses.OutlookHelper.GetByteEntryID(sEntryID), Garviria.Mapi.AccessFlags.BestAccess))
                    {
                        Garviria.Data.Row row = new Garviria.Data.Row(new Garviria.Data.ColumnMap(true, new Garviria.Data.FieldId[] {
                            Garviria.Mapi.MapiFields.Field_QuadeLin_LinkType,
                            Garviria.Mapi.MapiFields.Field_PR_SUBJECT,
                            Garviria.Mapi.MapiFields.Field_PR_BODY,
                            Garviria.Mapi.MapiFields.Field_Task_DateDue,
                            Garviria.Mapi.MapiFields.Field_Task_DateStart }));

                        // Only a saved appointment is copied back: its subject, body, start and
                        // end overwrite the compass item's subject, body, start and due date. An
                        // unsaved one from a compass call only sets the link type.
                        if (apptItem.EntryID != null)
                        {
                            row[Garviria.Mapi.MapiFields.Field_PR_SUBJECT] = apptItem.Subject;
                            row[Garviria.Mapi.MapiFields.Field_PR_BODY] = apptItem.Body;
                            row[Garviria.Mapi.MapiFields.Field_Task_DateStart] = apptItem.Start;
                            row[Garviria.Mapi.MapiFields.Field_Task_DateDue] = apptItem.End;
                        }

                        row[Garviria.Mapi.MapiFields.Field_QuadeLin_LinkType] = "Appointment";
                        
                        message.UpdateProps(row, Garviria.Mapi.SaveChangesFlags.ForceSave);
                    }
                }
                NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(apptItem);
                NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(Apptsfolder);
            }
            catch (Exception ex)
            {
                isChanged = false;
                ex.Message.ToString();
            }
            return oTaskItem;
        }
        /// <summary>
        /// Turns the row recorded by the last left mouse-down into an appointment without opening a
        /// window. It does nothing when iDragRowHandle is -1 and resets it to -1 afterwards, so
        /// each press is used once.
        /// </summary>
        public void ChangeAppointmentIcon(bool blnCallFromCompass)
        {
            if (iDragRowHandle >= 0)
            {
                // A row without an EntryID has no store item yet, so one is created first through
                // the focused-row AddBigRock(), which also reloads the grid.
                if (grdViewCompass.GetRowCellValue(iDragRowHandle, grdViewCompass.Columns["EntryID"]).ToString().Equals(""))
                {
                    AddBigRock();
                }
                bool IsChanged = true;
                Microsoft.Office.Interop.Outlook.TaskItem appointmentHelper = ScheduleAppointment(grdViewCompass.GetRowCellValue(iDragRowHandle, grdViewCompass.Columns["EntryID"]).ToString(), false, ref IsChanged, blnCallFromCompass);
                // The row's Subject and icon are set whatever IsChanged returned.
                grdViewCompass.SetRowCellValue(iDragRowHandle, grdViewCompass.Columns["Subject"], appointmentHelper.Subject);
                grdViewCompass.SetRowCellValue(iDragRowHandle, grdViewCompass.Columns["Image"], "Appointment");
                grdViewCompass.LayoutChanged();

                iDragRowHandle = -1;
                NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(appointmentHelper);
            }
        }
        /// <summary>
        /// Same as ChangeAppointmentIcon, but it creates a task from the compass item and switches
        /// the row icon to Task.
        /// </summary>
        public void ChangeTaskIcon(bool blnCallFromCompass)
        {
            if (iDragRowHandle >= 0)
            {
                if (grdViewCompass.GetRowCellValue(iDragRowHandle, grdViewCompass.Columns["EntryID"]).ToString().Equals(""))
                {
                    AddBigRock();
                }

                String sEntryID;
                sEntryID = grdViewCompass.GetRowCellValue(iDragRowHandle, grdViewCompass.Columns["EntryID"]).ToString();
                bool IsChanged = true;
                Microsoft.Office.Interop.Outlook.TaskItem task = ScheduleCompassTask(sEntryID, false, ref IsChanged, blnCallFromCompass);
                grdViewCompass.SetRowCellValue(iDragRowHandle, grdViewCompass.Columns["Subject"], task.Subject);
                grdViewCompass.SetRowCellValue(iDragRowHandle, grdViewCompass.Columns["Image"], "Task");
                grdViewCompass.LayoutChanged();
                
                iDragRowHandle = -1;
                NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(task);
            }
        }
        /// <summary>
        /// Adds an item next to the focused row and reloads. On a category row the new item joins
        /// that category with IsSaw true. On a role row it becomes a rock with the role as parent,
        /// and the role's subject is stored as SawItem. On a rock row it becomes a sibling with the
        /// same ParentID, using the rock's Image value as SawItem. Focus returns to the same row
        /// index after the reload.
        /// </summary>
        private void AddBigRock()
        {
            int i = grdViewCompass.FocusedRowHandle;
            if (i >= 0)
            {
                if (bool.Parse(grdViewCompass.GetRowCellValue(i, FixedFooterRow).ToString()))
                {
                    // add big rock underneath new role
                    AddBigRock(grdViewCompass.GetRowCellValue(i, Saw).ToString(), true, "", "", "Rock");
                }
                else if (grdViewCompass.GetRowCellValue(i, this.Static).Equals("            Role:"))
                {
                    // add physical under role
                    AddBigRock(grdViewCompass.GetRowCellValue(i, this.Subject).ToString(), false, grdViewCompass.GetRowCellValue(i, this.EntryID).ToString(), "", "Rock");
                }
                else
                {
                    // add physical underneath physical
                    AddBigRock(grdViewCompass.GetRowCellValue(i, this.Image).ToString(), false,grdViewCompass.GetRowCellValue(i, this.ParentID).ToString(), "","Rock");
                }

                LoadCompassItems();
                grdViewCompass.FocusedRowHandle = i;
                grdViewCompass.FocusedColumn = this.Subject;
            }
        }
        /// <summary>
        /// Paints role rows grey and others white, and draws one icon in the Static column. The
        /// icon is chosen in priority order: completed, then Task, then Appointment, otherwise the
        /// default rock image.
        /// </summary>
        private void gridView1_CustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
        {
            // self drawing in big rock icons and row color
            if (e.RowHandle >= 0)
            {
                // Role rows are those with Static set to the role label and FixedFooterRow false;
                // category rows are never grey.
                if (grdViewCompass.GetRowCellValue(e.RowHandle, FixedFooterRow).Equals(false) && grdViewCompass.GetRowCellValue(e.RowHandle, this.Static).Equals("            Role:"))
                {
                    e.Appearance.BackColor = Color.FromName("Control");
                }
                else
                    e.Appearance.BackColor = Color.White;
            }

            DevExpress.XtraGrid.Views.Grid.GridView _view = sender as DevExpress.XtraGrid.Views.Grid.GridView;

            if (e.Column.Equals(Static))
            {
                System.Drawing.Image _dayNote = null;

                // draw image column
                if (_view.GetRowCellValue(e.RowHandle, "IsCompleted").ToString().Equals("True"))
                {
                    _dayNote = imageCollection1.Images[1];
                }
                else if (_view.GetRowCellValue(e.RowHandle, "Image").ToString().Equals("Task"))
                {
                    _dayNote = imageCollection1.Images[4];
                }
                else if (_view.GetRowCellValue(e.RowHandle, "Image").ToString().Equals("Appointment"))
                {
                    _dayNote = imageCollection1.Images[3];
                }                
                else
                {
                    _dayNote = imageCollection1.Images[0];
                }

                // The icon sits 52 pixels into the cell and is centred vertically: a 20-pixel row
                // and a 16-pixel image give 2 pixels from the top. gridView1_MouseDown opens the
                // gesture menu for X from 60 to 72, so moving the icon may need that range moved
                // too.
                e.Graphics.DrawImage(_dayNote, new Point(e.Bounds.X + 52, e.Bounds.Y +
                    (e.Bounds.Height - imageCollection1.ImageSize.Height) / 2));
            }
        }
        /// <summary>
        /// Matches the focused cell's colour to the row shading from gridView1_CustomDrawCell, so a
        /// focused role row stays grey.
        /// </summary>
        private void gridView_FocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e)
        {
            if (e.FocusedRowHandle >= 0)
            {
                if (grdViewCompass.GetRowCellValue(e.FocusedRowHandle, FixedFooterRow).Equals(false) && grdViewCompass.GetRowCellValue(e.FocusedRowHandle, this.Static).Equals("            Role:"))
                {
                    this.grdViewCompass.Appearance.FocusedCell.BackColor = Color.FromName("Control");
                }
                else
                    this.grdViewCompass.Appearance.FocusedCell.BackColor = Color.White;
            }
        }
        /// <summary>
        /// Records the hit row and routes the click. A right-click on a role row at X 60 or more
        /// opens the role menu; otherwise a left or right click with X from 60 to 72 opens the
        /// gesture menu. A left click also reports the row's Subject to the host and remembers the
        /// row for ChangeAppointmentIcon and ChangeTaskIcon. A click outside the rows focuses the
        /// last row, and exceptions are swallowed.
        /// </summary>
        private void gridView1_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                m_HitInfo = grdViewCompass.CalcHitInfo(new Point(e.X, e.Y));
                if (m_HitInfo.RowHandle >= 0)
                {
                    tsbDelete.Enabled = true;
                    this.CompasEnableToolbarEventDelete(true);
                    // Show menu on click
                    if (e.Button.Equals(System.Windows.Forms.MouseButtons.Right) || e.Button.Equals(System.Windows.Forms.MouseButtons.Left))
                    {
                        // The role test comes first, so a right-click on a role in the 60-to-72
                        // range shows the role menu, not the gesture menu.
                        if ((e.X >= 60) && grdViewCompass.GetRowCellValue(m_HitInfo.RowHandle, Static).ToString().Equals("            Role:") && e.Button.Equals(System.Windows.Forms.MouseButtons.Right))
                        {
                            contextMenuStrip1.Show(gridControlCompass, new Point(e.X, e.Y));
                        }
                        // when user click on finish badge, show gesture menu
                        else if ((e.X >= 60) && e.X <= 72)
                        {
                            this.InitMenus();
                            fGestureMenu.Show(gridControlCompass, new Point(e.X, e.Y));
                        }
                    }
                    if (e.Button.Equals(System.Windows.Forms.MouseButtons.Left))
                    {
                        // Columns[1] is Subject, by the order in which columns are added in
                        // InitializeComponent.
                        this.CompassDragItemEvent(grdViewCompass.GetRowCellValue(m_HitInfo.RowHandle, grdViewCompass.Columns[1]).ToString());
                        iDragRowHandle = m_HitInfo.RowHandle;
                    }

                }
                else
                {
                    // m_HitInfo is pointed at the last row so the menu and drop handlers still
                    // have a row to act on.
                    grdViewCompass.FocusedRowHandle = grdViewCompass.RowCount - 1;
                    m_HitInfo.RowHandle = grdViewCompass.FocusedRowHandle;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Public so the host's toolbar can reuse it; the gesture menu and the role menu call it
        /// too.
        /// </summary>
        public void tsbAddStep_Click(object sender, EventArgs e)
        {
            AddRock();
        }
        public void tsbAddRole_Click(object sender, EventArgs e)
        {
            AddRole();
        }
        /// <summary>
        /// PostEditor commits any open edit before AddNewRow, whose InitNewRow handler creates the
        /// role in the store; UpdateCurrentRow then commits the new grid row.
        /// </summary>
        private void AddRole()
        {
            grdViewCompass.PostEditor();
            grdViewCompass.AddNewRow();
            grdViewCompass.UpdateCurrentRow();
            grdViewCompass.FocusedColumn = this.Subject;
        }
        /// <summary>
        /// After AddBigRock() reloads, walks down from the original row over rows with a blank
        /// Static to the last row of that block, and focuses its Subject for typing. Example: a
        /// role at row 5 with rocks at 6 and 7 and the new rock at 8 ends on row 8. The null check
        /// stops the walk after the last grid row.
        /// </summary>
        private void AddRock()
        {
            int CurFocusRow = grdViewCompass.FocusedRowHandle;
            AddBigRock();

            while (grdViewCompass.GetRowCellValue(CurFocusRow + 1, Static) != null && grdViewCompass.GetRowCellValue(CurFocusRow + 1, Static).ToString().Trim().Equals(""))
            {
                CurFocusRow++;
            }
            // Change focus to Subject so user can edit
            grdViewCompass.FocusedColumn = this.Subject;
            grdViewCompass.FocusedRowHandle = CurFocusRow;
        }
        /// <summary>
        /// Deletes every item of this week, roles included, then reloads; the reload recreates the
        /// four empty category items and a blank role.
        /// </summary>
        public void tsbClearAll_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Clear all compass information", "Clear All", MessageBoxButtons.YesNo, MessageBoxIcon.Question).Equals(DialogResult.Yes))
            {
                DeleteAllCompassItems();
                LoadCompassItems();
            }
        }
        /// <summary>
        /// Deletes every non-role item of this week, which includes category items, so the reload
        /// recreates one empty item per category while roles stay.
        /// </summary>
        public void tsbClearBigRock_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Clear all Big Rocks from your compass","Clear Big Rocks", MessageBoxButtons.YesNo, MessageBoxIcon.Question).Equals(DialogResult.Yes))
            {
                DeleteAllCompassRocks();
                LoadCompassItems();
            }
        }
        /// <summary>
        /// The cast takes the active editor to be a TextEdit, as the Subject column's editor is;
        /// Static cannot be edited.
        /// </summary>
        public void tsbPaste_Click(object sender, EventArgs e)
        {
            if (grdViewCompass.ActiveEditor != null)
                ((DevExpress.XtraEditors.TextEdit)grdViewCompass.ActiveEditor).Paste();
        }
        public void tsbCopy_Click(object sender, EventArgs e)
        {
            if (grdViewCompass.ActiveEditor != null)
                if (((DevExpress.XtraEditors.TextEdit)grdViewCompass.ActiveEditor).SelectedText != "")
                {
                    System.Windows.Forms.Clipboard.SetText(((DevExpress.XtraEditors.TextEdit)grdViewCompass.ActiveEditor).SelectedText);
                }
        }
        /// <summary>
        /// Clears the clipboard first, then copies the selection and splices it out of the editor
        /// text. With text "abcdef", SelectionStart 2 and SelectionLength 3, the clipboard gets
        /// "cde" and the text becomes "abf". With no selection the Cut button is disabled.
        /// </summary>
        public void tsbCut_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.Clipboard.Clear();
            if (grdViewCompass.FocusedRowHandle >= 0)
            {
                tsbCut.Enabled = true;
                if (grdViewCompass.ActiveEditor != null &&
                    !((DevExpress.XtraEditors.TextEdit)grdViewCompass.ActiveEditor).SelectedText.Equals(""))
                {
                    System.Windows.Forms.Clipboard.SetText(((DevExpress.XtraEditors.TextEdit)grdViewCompass.ActiveEditor).SelectedText);

                    ((DevExpress.XtraEditors.TextEdit)grdViewCompass.ActiveEditor).Text = ((DevExpress.XtraEditors.TextEdit)grdViewCompass.ActiveEditor).Text.Substring(0, ((DevExpress.XtraEditors.TextEdit)grdViewCompass.ActiveEditor).SelectionStart) + ((DevExpress.XtraEditors.TextEdit)grdViewCompass.ActiveEditor).Text.Substring(((DevExpress.XtraEditors.TextEdit)grdViewCompass.ActiveEditor).SelectionStart + ((DevExpress.XtraEditors.TextEdit)grdViewCompass.ActiveEditor).SelectionLength);
                }
                else
                    tsbCut.Enabled = false;

            }
        }
        /// <summary>
        /// Needs a focused row with a stored EntryID. A category or role row is deleted and the
        /// grid reloaded, which restores an empty category item or a blank role as needed. A rock
        /// under a role is removed from store and grid without a reload. Only the row's own item is
        /// deleted, so a role's rocks stay in the store but are not shown, having no matching
        /// parent.
        /// </summary>
        public void tsbDelete_Click(object sender, EventArgs e)
        {
            if (grdViewCompass.FocusedRowHandle >= 0 &&
                !grdViewCompass.GetRowCellDisplayText(grdViewCompass.FocusedRowHandle, this.EntryID).ToString().Equals(""))
            {
                if (grdViewCompass.GetRowCellValue(grdViewCompass.FocusedRowHandle, FixedFooterRow).ToString().Equals("True") ||
                    grdViewCompass.GetRowCellValue(grdViewCompass.FocusedRowHandle, Static).ToString().Equals("            Role:"))
                {
                    DeleteCompass(grdViewCompass.GetRowCellDisplayText(grdViewCompass.FocusedRowHandle, this.EntryID).ToString(), -1);
                    LoadCompassItems();
                }
                else
                {
                    DeleteCompass(grdViewCompass.GetRowCellDisplayText(grdViewCompass.FocusedRowHandle, this.EntryID).ToString(), -1);
                }
            }
            // Disabled after every attempt; gridView1_MouseDown enables it again when a row is
            // clicked.
            tsbDelete.Enabled = false;
        }
        /// <summary>
        /// Role rows get a bold font; the Static test matches the label set in LoadCompassItems and
        /// grdViewCompass_InitNewRow.
        /// </summary>
        private void gridView1_RowStyle(object sender, DevExpress.XtraGrid.Views.Grid.RowStyleEventArgs e)
        {
            // draw row to look like role
            if (e.RowHandle >= 0)
            {
                if (grdViewCompass.GetRowCellValue(e.RowHandle, this.Static).ToString().Equals("            Role:"))
                    e.Appearance.Font = new Font("Arial", 8, FontStyle.Bold);
            }
        }
        private void gridView1_MouseMove(object sender, MouseEventArgs e)
        {
        }
        private void gridView1_MouseUp(object sender, MouseEventArgs e)
        {
        }
        /// <summary>
        /// Reads the drag payload built in gridControl1_MouseMove, an object array whose first
        /// element is the source row handle. Data without such an array returns 0; an array not
        /// starting with an int returns -1.
        /// </summary>
        private int GetDragObject(object sender, IDataObject data)
        {
            object[] allValues = data.GetData(typeof(object[])) as object[];
            if (allValues == null)
                return 0;
            else
            {
                if (allValues[0] is int)
                    return (int)allValues[0];
                else
                    return -1;
            }
        }
        /// <summary>
        /// Picks the drop effect from the pointer's row and the Ctrl key, whose bit is 8 in
        /// KeyState: Copy when held, otherwise Move. Every branch sets Copy or Move, so drops
        /// anywhere on the grid are accepted. The hit info is stored in m_HitInfo, which
        /// gridControl1_DragDrop then uses as the target row.
        /// </summary>
        private void gridControl1_DragOver(object sender, DragEventArgs e)
        {
            DevExpress.XtraGrid.GridControl grid = sender as DevExpress.XtraGrid.GridControl;
            DevExpress.XtraGrid.Views.Grid.GridView view = (DevExpress.XtraGrid.Views.Grid.GridView)grid.Views[0];
            // e.X and e.Y are screen coordinates, so they are converted to grid coordinates before
            // the hit test.
            Point eventPoint = grid.PointToClient(new Point(e.X, e.Y));
            DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo hitInfo = view.CalcHitInfo(eventPoint);
            m_HitInfo = hitInfo;
            int nDragObject = GetDragObject(grid, e.Data);

            if (hitInfo.InRow && nDragObject >= 0 && (nDragObject != hitInfo.RowHandle))
            {
                if ((e.KeyState & 8) != 0)
                    e.Effect = DragDropEffects.Copy;
                else
                    e.Effect = DragDropEffects.Move;
            }
            else if (hitInfo.RowHandle.Equals(DevExpress.XtraGrid.GridControl.InvalidRowHandle))
            {
                if ((e.KeyState & 8) != 0)
                    e.Effect = DragDropEffects.Copy;
                else
                    e.Effect = DragDropEffects.Move;
            }
            else
                e.Effect = DragDropEffects.Move;
        }
        /// <summary>
        /// Saves the Subject to the store as it changes in the editor, without waiting for the row
        /// to be posted. The row's IsCompleted is passed along, so the item keeps its completion.
        /// </summary>
        private void gridView1_CellValueChanging(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            if (grdViewCompass.FocusedRowHandle >= 0)
            {
                String sEntryID = "";
                string subject="";
                if (e.Column.Equals(this.Subject))
                {
                    subject = e.Value.ToString();
                    sEntryID = grdViewCompass.GetRowCellValue(grdViewCompass.FocusedRowHandle, this.EntryID).ToString();
                    UpdateCompassStatus(sEntryID, grdViewCompass.GetRowCellValue(grdViewCompass.FocusedRowHandle, this.IsCompleted).Equals(true), subject);
                }
            }
        }
        private void mnuAddRole_Click(object sender, EventArgs e)
        {
            tsbAddRole_Click(sender, e);
        }
        private void mnuAddBigRock_Click(object sender, EventArgs e)
        {
            tsbAddStep_Click(sender, e);
        }
        private void mnuClearRole_Click(object sender, EventArgs e)
        {
            tsbDelete_Click(sender, e);
        }
        /// <summary>
        /// Deletes the stored item, then its grid row: the focused row when iRow is -1, otherwise
        /// iRow. An empty EntryID does nothing. If the last remaining row is then a category item,
        /// a blank role is appended as in LoadCompassItems.
        /// </summary>
        private void DeleteCompass(string sEntryID, int iRow)
        {

            try
            {
                if (sEntryID == "")
                {
                    return;
                }
                m_folderHelper.DeleteItem(sEntryID);
                if (iRow == -1)
                {
                    grdViewCompass.DeleteRow(grdViewCompass.FocusedRowHandle);
                }
                else
                    grdViewCompass.DeleteRow(iRow);

                if (grdViewCompass.GetRowCellValue(grdViewCompass.RowCount - 1, FixedFooterRow).Equals(true))
                {
                    AddRole();
                }
            }
            catch (Exception objException)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(objException, "Exception in OutlookClassLibraries/OutLook/DeleteTask");
            }
        }
        /// <summary>
        /// Expects the focused row to be a role. If the next row has a blank Static, asks once and
        /// then deletes rows downward until a row with a label appears.
        /// </summary>
        private void mnuClearBigRock_Click(object sender, EventArgs e)
        {
            int iRowHandle = grdViewCompass.FocusedRowHandle;
            
            if (grdViewCompass.GetRow(iRowHandle+1)!=null && grdViewCompass.GetRowCellValue(iRowHandle + 1, this.Static).ToString().Trim().Equals(""))  // there is an item below the role
            {
                if (MessageBox.Show("Clear all Big Rocks from this Role", "Clear Big Rocks", MessageBoxButtons.YesNo, MessageBoxIcon.Question).Equals(DialogResult.Yes))
                {
                    // Each deletion shifts the next row up into the same handle; only a row whose
                    // deletion failed stays, and the handle then moves past it. The loop stops at
                    // a labelled row or when the handle reaches RowCount.
                    iRowHandle++;

                    while (grdViewCompass.GetRowCellValue(iRowHandle, Static) == null || grdViewCompass.GetRowCellValue(iRowHandle, Static).ToString().Trim().Equals(""))
                    {
                        int iRowCount = grdViewCompass.RowCount;
                        // delete badge
                        DeleteCompass(grdViewCompass.GetRowCellValue(iRowHandle, EntryID).ToString(), iRowHandle);
                        if (grdViewCompass.RowCount == iRowCount)
                            iRowHandle++;
                        if (iRowHandle >= grdViewCompass.RowCount)
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Stores the hit point that gridControl1_MouseMove measures drag distance from, and clears
        /// the shared bClipBoard flag.
        /// </summary>
        private void gridControl1_MouseDown(object sender, MouseEventArgs e)
        {
            //the row handle data column
            OutlookClassLibraries.Constants.bClipBoard = false;
            m_HitInfo = grdViewCompass.CalcHitInfo(new Point(e.X, e.Y));
        }
        /// <summary>
        /// Starts a drag once the left button moves outside the system drag rectangle centred on
        /// the press point. With a 4 by 4 DragSize and a press at (100, 50), the rectangle starts
        /// at (98, 48), so a move to (103, 50) starts the drag. The payload carries the row handle
        /// and the grid.
        /// </summary>
        private void gridControl1_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                DevExpress.XtraGrid.GridControl grid = (DevExpress.XtraGrid.GridControl)(sender);
                if (m_HitInfo == null)
                    return;

                if (e.Button.Equals(System.Windows.Forms.MouseButtons.Left))
                {
                    Rectangle dragRect = new Rectangle(new Point(m_HitInfo.HitPoint.X - SystemInformation.DragSize.Width / 2, m_HitInfo.HitPoint.Y -
                        SystemInformation.DragSize.Height / 2), SystemInformation.DragSize);
                    if (!dragRect.Contains(new Point(e.X, e.Y)) && m_HitInfo.InRow)
                    {
                        grid.DoDragDrop(new object[] { m_HitInfo.RowHandle, grid }, DragDropEffects.All);
                    }
                }
            }
            catch (Exception objException)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(objException, "Exception in QuickPrioritize/frmQuickPrioritize/gridControl1_MouseMove");
            }
        }
        /// <summary>
        /// Adds a dropped item only when the host has set CompDragItem first. The target row comes
        /// from the last DragOver, and placement follows AddBigRock(): under a category, under a
        /// role, or beside a rock. CompDragItem becomes the subject and CompDragItemType the link
        /// type. After the reload the target row is refocused, and CompDragItem is cleared so each
        /// drop needs a new value. A drop off the rows adds nothing.
        /// </summary>
        private void gridControl1_DragDrop(object sender, DragEventArgs e)
        {
            if (strDragItem.Trim() != "")
            {
                if (m_HitInfo == null || !grdViewCompass.IsValidRowHandle(m_HitInfo.RowHandle))
                    return;

                // if under finished badge, always add new role
                if (bool.Parse(grdViewCompass.GetRowCellValue(m_HitInfo.RowHandle, FixedFooterRow).ToString()))
                {
                    // add big rock underneath new role
                    AddBigRock(grdViewCompass.GetRowCellValue(m_HitInfo.RowHandle, Saw).ToString(), true, "", strDragItem, strDragType);
                }
                else if (grdViewCompass.GetRowCellValue(m_HitInfo.RowHandle, this.Static).Equals("            Role:"))
                {
                    // add physical under role
                    AddBigRock(grdViewCompass.GetRowCellValue(m_HitInfo.RowHandle, this.Subject).ToString(), false, grdViewCompass.GetRowCellValue(m_HitInfo.RowHandle, this.EntryID).ToString(), strDragItem, strDragType);
                }
                else
                {
                    // add physical underneath physical
                    AddBigRock(strDragType, false, grdViewCompass.GetRowCellValue(m_HitInfo.RowHandle, this.ParentID).ToString(), strDragItem, strDragType);
                }

                LoadCompassItems();
                grdViewCompass.FocusedRowHandle = m_HitInfo.RowHandle;
                grdViewCompass.FocusedColumn = this.Subject;
                strDragItem = "";
            }
        }
        /// <summary>
        /// Deletes this week's items whose IsRole is false, which includes category items as well
        /// as rocks. The first failure is reported and ends the loop; items already deleted stay
        /// deleted.
        /// </summary>
        private void DeleteAllCompassRocks()
        {
            Garviria.Data.SqlQueryWithParameters query;
            string sortColumn;

            try
            {
                DateTime lastSunDay = DateTime.Now;
                if (!(lastSunDay.DayOfWeek.Equals(DayOfWeek.Sunday)))
                    lastSunDay = lastSunDay.AddDays(-(int)lastSunDay.DayOfWeek);
                NordeRixSuiteAddIn.HelperClasses.QueryHelper.GetCompassQueries(
                    lastSunDay, out query, out sortColumn);

                Garviria.Data.RowCollection rows = m_folderHelper.GetItems(query, sortColumn);

                foreach (Garviria.Data.Row row in rows)
                {
                    string sID = NordeRixSuiteAddIn.HelperClasses.OutlookHelper.GetGlobalStringEntryID(row);
                    if (row.GetField(Garviria.Mapi.MapiFields.Field_QuadeLin_IsRole, false).Equals(false))
                    {
                        // only delete Rocks
                        m_folderHelper.DeleteItem(sID);
                    }

                }
            }
            catch (Exception objException)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(objException, "Exception in OutlookClassLibraries/OutLook/DeleteAllCompassRocks");
                return;
            }
        }
        /// <summary>
        /// Deletes every item this week's query returns, roles included; a failure is reported and
        /// stops the loop partway.
        /// </summary>
        private void DeleteAllCompassItems()
        {
            Garviria.Data.SqlQueryWithParameters query;
            string sortColumn;

            try
            {
                DateTime lastSunDay = DateTime.Now;
                if (!(lastSunDay.DayOfWeek.Equals(DayOfWeek.Sunday)))
                    lastSunDay = lastSunDay.AddDays(-(int)lastSunDay.DayOfWeek);
                NordeRixSuiteAddIn.HelperClasses.QueryHelper.GetCompassQueries(
                    lastSunDay, out query, out sortColumn);

                Garviria.Data.RowCollection rows =m_folderHelper.GetItems(query, sortColumn);

                foreach (Garviria.Data.Row row in rows)
                {
                    string sID = NordeRixSuiteAddIn.HelperClasses.OutlookHelper.GetGlobalStringEntryID(row);
                    m_folderHelper.DeleteItem(sID);
                }
            }
            catch (Exception objException)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(objException, "Exception in OutlookClassLibraries/OutLook/DeleteAllCompassItems");
                return;
            }
        }
        /// <summary>
        /// Enter in the Subject column (absolute index 1) sends a Down arrow, moving the user to
        /// the next row's Subject.
        /// </summary>
        private void gridControl1_EditorKeyUp(object sender, KeyEventArgs e)
        {
            int iKey = e.KeyValue;
            if (iKey.ToString().Equals("13"))   // Enter
            {
                if (grdViewCompass.FocusedColumn.AbsoluteIndex.Equals(1))
                {
                    System.Windows.Forms.SendKeys.Send("{DOWN}");
                }
            }
        }
        private void repositoryItemTextEdit1_MouseUp(object sender, MouseEventArgs e)
        {

        }
        private void repositoryItemTextEdit1_MouseMove(object sender, MouseEventArgs e)
        {

        }
        private void repositoryItemTextEdit1_MouseEnter(object sender, EventArgs e)
        {

        }
        private void usrCompass_Resize(object sender, EventArgs e)
        {
            // Sizes Subject by hand because ColumnAutoWidth is off: a 298-pixel grid with a
            // 75-pixel Static column gives 203.
            Subject.Width = gridControlCompass.Width - Static.Width - 20;
        }
        #endregion

        // ===========================================================
        private void usrCompass_Load(object sender, EventArgs e)
        {
            // Tells the host its toolbar starts disabled, loads the week, then replaces m_HitInfo
            // with a new hit info so later handlers never see null.
            this.CompasEnableToolbarEvent_FormInit(false);
            LoadCompassItems();
            m_HitInfo = new DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo();
        }

        // ===========================================================
        private void grdViewCompass_InitNewRow(object sender, DevExpress.XtraGrid.Views.Grid.InitNewRowEventArgs e)
        {
            // Runs when AddNewRow makes a grid row. The role is created in the store first so the
            // row carries its EntryID. Every cell is filled so later bool.Parse and ToString calls
            // never see an empty value; FixedFooterRow false and the role label make it a role
            // row.
            string strEntryID = AddNewRole();
            this.grdViewCompass.SetRowCellValue(e.RowHandle, this.ParentID, "");
            this.grdViewCompass.SetRowCellValue(e.RowHandle, this.Image, "");
            this.grdViewCompass.SetRowCellValue(e.RowHandle, this.Subject, "");
            this.grdViewCompass.SetRowCellValue(e.RowHandle, this.Static, "            Role:");
            this.grdViewCompass.SetRowCellValue(e.RowHandle, this.FixedFooterRow, false);
            this.grdViewCompass.SetRowCellValue(e.RowHandle, this.EntryID, strEntryID);
            this.grdViewCompass.SetRowCellValue(e.RowHandle, this.Saw, "");
            this.grdViewCompass.SetRowCellValue(e.RowHandle, this.IsCompleted, false);
            this.grdViewCompass.FocusedColumn = this.Subject;
            this.grdViewCompass.ShowEditor();
            this.grdViewCompass.FocusedRowHandle = this.grdViewCompass.RowCount - 1;
        }

        // ===========================================================
        private void gridControlCompass_DragEnter(object sender, DragEventArgs e)
        {
            // Reports the Subject of the row in m_HitInfo to the host when a drag enters the grid.
            if (m_HitInfo != null)
            {
                CompassDragItemEvent( grdViewCompass.GetRowCellValue(m_HitInfo.RowHandle, grdViewCompass.Columns[1]).ToString());
            }
        }

        // ===========================================================
        public string CompDragItem
        {
            // Set by the host before a drop; gridControl1_DragDrop uses it as the new item's
            // subject and then clears it.
            get { return strDragItem; }
            set { strDragItem = value; }
        }

        // ===========================================================
        public string CompDragItemType
        {
            // Link type for the dropped item; in the sibling case it is also passed as the SawItem
            // value.
            get { return strDragType; }
            set { strDragType = value; }
        }

        // ===========================================================
                int iSortOrder = 1;
                /// <summary>
                /// -1 means no row is waiting for ChangeAppointmentIcon or ChangeTaskIcon.
                /// </summary>
                int iDragRowHandle = -1;

                /// <summary>
                /// Empty means no drop is pending; the host fills it through CompDragItem.
                /// </summary>
                string strDragItem = "";
                string strDragType = "";
        // ===========================================================
        public usrCompass()
        {
            // Finds the Tasks folder and builds m_folderHelper from its EntryID and name. A
            // failure is reported and leaves m_folderHelper null. The folder COM object is
            // released in either case, and the designer controls are created afterwards.
            Microsoft.Office.Interop.Outlook.MAPIFolder tasksfolder = null;
            try
            {
                tasksfolder = NordeRixSuiteAddIn.Connect.GetFolderThatMustBeReleased(
                    NordeRixSuiteAddIn.Connect.Folder.Compass);
                m_folderHelper = new NordeRixSuiteAddIn.HelperClasses.OutlookFolderHelper(
                    tasksfolder.EntryID, tasksfolder.Name);
            }

            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "An error occured while initializing the Goals folder helper."); ;
            }
            finally
            {
                NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(tasksfolder);
            }
            InitializeComponent();
        }

        // ===========================================================
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Only Static and Subject are shown; the other six columns hold hidden data. Their order
        /// in Columns.AddRange makes Subject index 1, which gridView1_MouseDown and
        /// gridControl1_EditorKeyUp rely on. The toolbar is hidden, so its actions reach the user
        /// through the host calling the public tsb handlers and through the two menus.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(usrCompass));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbAddRole = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbAddStep = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbCut = new System.Windows.Forms.ToolStripButton();
            this.tsbCopy = new System.Windows.Forms.ToolStripButton();
            this.tsbPaste = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbClearBigRock = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbClearAll = new System.Windows.Forms.ToolStripButton();
            this.imageCollection1 = new DevExpress.Utils.ImageCollection(this.components);
            this.lblFirstRole = new System.Windows.Forms.Label();
            this.gridControlCompass = new DevExpress.XtraGrid.GridControl();
            this.grdViewCompass = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.Static = new DevExpress.XtraGrid.Columns.GridColumn();
            this.Subject = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemTextEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.FixedFooterRow = new DevExpress.XtraGrid.Columns.GridColumn();
            this.EntryID = new DevExpress.XtraGrid.Columns.GridColumn();
            this.ParentID = new DevExpress.XtraGrid.Columns.GridColumn();
            this.Saw = new DevExpress.XtraGrid.Columns.GridColumn();
            this.Image = new DevExpress.XtraGrid.Columns.GridColumn();
            this.IsCompleted = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemImageEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemImageEdit();
            this.repositoryItemTextEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuAddRole = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuAddBigRock = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuClearRole = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuClearBigRock = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlCompass)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grdViewCompass)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit2)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbAddRole,
            this.toolStripSeparator1,
            this.tsbAddStep,
            this.toolStripSeparator3,
            this.tsbDelete,
            this.toolStripSeparator2,
            this.tsbCut,
            this.tsbCopy,
            this.tsbPaste,
            this.toolStripSeparator4,
            this.tsbClearBigRock,
            this.toolStripSeparator5,
            this.tsbClearAll});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(300, 25);
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";
            this.toolStrip1.Visible = false;
            // 
            // tsbAddRole
            // 
            this.tsbAddRole.Font = new System.Drawing.Font("Arial", 8.25F);
            this.tsbAddRole.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAddRole.Name = "tsbAddRole";
            this.tsbAddRole.Size = new System.Drawing.Size(55, 22);
            this.tsbAddRole.Text = "Add Role";
            this.tsbAddRole.Click += new System.EventHandler(this.tsbAddRole_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbAddStep
            // 
            this.tsbAddStep.Font = new System.Drawing.Font("Arial", 8.25F);
            this.tsbAddStep.Image = ((System.Drawing.Image)(resources.GetObject("tsbAddStep.Image")));
            this.tsbAddStep.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAddStep.Name = "tsbAddStep";
            this.tsbAddStep.Size = new System.Drawing.Size(92, 22);
            this.tsbAddStep.Text = "Add Big Rock";
            this.tsbAddStep.Click += new System.EventHandler(this.tsbAddStep_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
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
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbClearBigRock
            // 
            this.tsbClearBigRock.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbClearBigRock.Image = ((System.Drawing.Image)(resources.GetObject("tsbClearBigRock.Image")));
            this.tsbClearBigRock.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbClearBigRock.Name = "tsbClearBigRock";
            this.tsbClearBigRock.Size = new System.Drawing.Size(87, 18);
            this.tsbClearBigRock.Text = "Clear Big Rocks";
            this.tsbClearBigRock.Click += new System.EventHandler(this.tsbClearBigRock_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbClearAll
            // 
            this.tsbClearAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbClearAll.Image = ((System.Drawing.Image)(resources.GetObject("tsbClearAll.Image")));
            this.tsbClearAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbClearAll.Name = "tsbClearAll";
            this.tsbClearAll.Size = new System.Drawing.Size(51, 18);
            this.tsbClearAll.Text = "Clear All";
            this.tsbClearAll.Click += new System.EventHandler(this.tsbClearAll_Click);
            // 
            // imageCollection1
            // 
            this.imageCollection1.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("imageCollection1.ImageStream")));
            // 
            // lblFirstRole
            // 
            this.lblFirstRole.BackColor = System.Drawing.SystemColors.Control;
            this.lblFirstRole.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblFirstRole.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblFirstRole.Font = new System.Drawing.Font("Arial", 8F, System.Drawing.FontStyle.Bold);
            this.lblFirstRole.Location = new System.Drawing.Point(0, 0);
            this.lblFirstRole.Name = "lblFirstRole";
            this.lblFirstRole.Size = new System.Drawing.Size(300, 24);
            this.lblFirstRole.TabIndex = 17;
            this.lblFirstRole.Text = "             Role:    Sharpen the Saw";
            this.lblFirstRole.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // gridControlCompass
            // 
            this.gridControlCompass.AllowDrop = true;
            this.gridControlCompass.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.gridControlCompass.EmbeddedNavigator.Name = "";
            this.gridControlCompass.Location = new System.Drawing.Point(0, 25);
            this.gridControlCompass.MainView = this.grdViewCompass;
            this.gridControlCompass.Name = "gridControlCompass";
            this.gridControlCompass.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemImageEdit1,
            this.repositoryItemTextEdit1,
            this.repositoryItemTextEdit2});
            this.gridControlCompass.Size = new System.Drawing.Size(298, 547);
            this.gridControlCompass.TabIndex = 21;
            this.gridControlCompass.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.grdViewCompass});
            this.gridControlCompass.DragDrop += new System.Windows.Forms.DragEventHandler(this.gridControl1_DragDrop);
            this.gridControlCompass.MouseMove += new System.Windows.Forms.MouseEventHandler(this.gridControl1_MouseMove);
            this.gridControlCompass.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gridControl1_MouseDown);
            this.gridControlCompass.DragOver += new System.Windows.Forms.DragEventHandler(this.gridControl1_DragOver);
            this.gridControlCompass.EditorKeyUp += new System.Windows.Forms.KeyEventHandler(this.gridControl1_EditorKeyUp);
            // 
            // grdViewCompass
            // 
            this.grdViewCompass.Appearance.FocusedCell.BackColor = System.Drawing.SystemColors.Control;
            this.grdViewCompass.Appearance.FocusedCell.Options.UseBackColor = true;
            this.grdViewCompass.Appearance.FocusedRow.BackColor = System.Drawing.Color.White;
            this.grdViewCompass.Appearance.FocusedRow.ForeColor = System.Drawing.Color.Black;
            this.grdViewCompass.Appearance.FocusedRow.Options.UseBackColor = true;
            this.grdViewCompass.Appearance.FocusedRow.Options.UseForeColor = true;
            this.grdViewCompass.Appearance.HideSelectionRow.BackColor = System.Drawing.Color.White;
            this.grdViewCompass.Appearance.HideSelectionRow.ForeColor = System.Drawing.Color.Black;
            this.grdViewCompass.Appearance.HideSelectionRow.Options.UseBackColor = true;
            this.grdViewCompass.Appearance.HideSelectionRow.Options.UseForeColor = true;
            this.grdViewCompass.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.Static,
            this.Subject,
            this.FixedFooterRow,
            this.EntryID,
            this.ParentID,
            this.Saw,
            this.Image,
            this.IsCompleted});
            this.grdViewCompass.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.None;
            this.grdViewCompass.GridControl = this.gridControlCompass;
            this.grdViewCompass.HorzScrollStep = 10;
            this.grdViewCompass.Name = "grdViewCompass";
            this.grdViewCompass.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseUp;
            this.grdViewCompass.OptionsView.ColumnAutoWidth = false;
            this.grdViewCompass.OptionsView.ShowColumnHeaders = false;
            this.grdViewCompass.OptionsView.ShowGroupPanel = false;
            this.grdViewCompass.OptionsView.ShowIndicator = false;
            this.grdViewCompass.OptionsView.ShowVertLines = false;
            this.grdViewCompass.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.gridView_FocusedRowChanged);
            this.grdViewCompass.InitNewRow += new DevExpress.XtraGrid.Views.Grid.InitNewRowEventHandler(this.grdViewCompass_InitNewRow);
            this.grdViewCompass.CellValueChanging += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridView1_CellValueChanging);
            this.grdViewCompass.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gridView1_MouseUp);
            this.grdViewCompass.RowStyle += new DevExpress.XtraGrid.Views.Grid.RowStyleEventHandler(this.gridView1_RowStyle);
            this.grdViewCompass.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gridView1_MouseDown);
            this.grdViewCompass.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.gridView1_CustomDrawCell);
            this.grdViewCompass.MouseMove += new System.Windows.Forms.MouseEventHandler(this.gridView1_MouseMove);
            // 
            // Static
            // 
            this.Static.Caption = "Static";
            this.Static.FieldName = "Static";
            this.Static.Name = "Static";
            this.Static.OptionsColumn.AllowEdit = false;
            this.Static.OptionsColumn.AllowFocus = false;
            this.Static.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.Static.OptionsColumn.AllowIncrementalSearch = false;
            this.Static.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.True;
            this.Static.OptionsColumn.AllowMove = false;
            this.Static.OptionsColumn.AllowSize = false;
            this.Static.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.Static.OptionsColumn.FixedWidth = true;
            this.Static.OptionsColumn.ReadOnly = true;
            this.Static.OptionsColumn.ShowCaption = false;
            this.Static.OptionsColumn.ShowInCustomizationForm = false;
            this.Static.Visible = true;
            this.Static.VisibleIndex = 0;
            // 
            // Subject
            // 
            this.Subject.Caption = "Subject";
            this.Subject.ColumnEdit = this.repositoryItemTextEdit1;
            this.Subject.FieldName = "Subject";
            this.Subject.MinWidth = 50;
            this.Subject.Name = "Subject";
            this.Subject.Visible = true;
            this.Subject.VisibleIndex = 1;
            this.Subject.Width = 1000;
            // 
            // repositoryItemTextEdit1
            // 
            this.repositoryItemTextEdit1.Name = "repositoryItemTextEdit1";
            this.repositoryItemTextEdit1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.repositoryItemTextEdit1_MouseUp);
            this.repositoryItemTextEdit1.MouseEnter += new System.EventHandler(this.repositoryItemTextEdit1_MouseEnter);
            this.repositoryItemTextEdit1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.repositoryItemTextEdit1_MouseMove);
            // 
            // FixedFooterRow
            // 
            this.FixedFooterRow.Caption = "FixedFooterRow";
            this.FixedFooterRow.FieldName = "FixedFooterRow";
            this.FixedFooterRow.Name = "FixedFooterRow";
            // 
            // EntryID
            // 
            this.EntryID.Caption = "EntryID";
            this.EntryID.FieldName = "EntryID";
            this.EntryID.Name = "EntryID";
            // 
            // ParentID
            // 
            this.ParentID.Caption = "ParentID";
            this.ParentID.FieldName = "ParentID";
            this.ParentID.Name = "ParentID";
            // 
            // Saw
            // 
            this.Saw.Caption = "Saw";
            this.Saw.FieldName = "Saw";
            this.Saw.Name = "Saw";
            // 
            // Image
            // 
            this.Image.Caption = "Image";
            this.Image.FieldName = "Image";
            this.Image.Name = "Image";
            // 
            // IsCompleted
            // 
            this.IsCompleted.Caption = "IsCompleted";
            this.IsCompleted.FieldName = "IsCompleted";
            this.IsCompleted.Name = "IsCompleted";
            // 
            // repositoryItemImageEdit1
            // 
            this.repositoryItemImageEdit1.AutoHeight = false;
            this.repositoryItemImageEdit1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryItemImageEdit1.Images = this.imageCollection1;
            this.repositoryItemImageEdit1.Name = "repositoryItemImageEdit1";
            // 
            // repositoryItemTextEdit2
            // 
            this.repositoryItemTextEdit2.AutoHeight = false;
            this.repositoryItemTextEdit2.Name = "repositoryItemTextEdit2";
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuAddRole,
            this.mnuAddBigRock,
            this.mnuClearRole,
            this.mnuClearBigRock});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(167, 92);
            // 
            // mnuAddRole
            // 
            this.mnuAddRole.Name = "mnuAddRole";
            this.mnuAddRole.Size = new System.Drawing.Size(166, 22);
            this.mnuAddRole.Text = "Add Role";
            this.mnuAddRole.Click += new System.EventHandler(this.mnuAddRole_Click);
            // 
            // mnuAddBigRock
            // 
            this.mnuAddBigRock.Name = "mnuAddBigRock";
            this.mnuAddBigRock.Size = new System.Drawing.Size(166, 22);
            this.mnuAddBigRock.Text = "Add Big Rock";
            this.mnuAddBigRock.Click += new System.EventHandler(this.mnuAddBigRock_Click);
            // 
            // mnuClearRole
            // 
            this.mnuClearRole.Name = "mnuClearRole";
            this.mnuClearRole.Size = new System.Drawing.Size(166, 22);
            this.mnuClearRole.Text = "Clear Role";
            this.mnuClearRole.Click += new System.EventHandler(this.mnuClearRole_Click);
            // 
            // mnuClearBigRock
            // 
            this.mnuClearBigRock.Name = "mnuClearBigRock";
            this.mnuClearBigRock.Size = new System.Drawing.Size(166, 22);
            this.mnuClearBigRock.Text = "Clear Big Rock(s)";
            this.mnuClearBigRock.Click += new System.EventHandler(this.mnuClearBigRock_Click);
            // 
            // usrCompass
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.lblFirstRole);
            this.Controls.Add(this.gridControlCompass);
            this.Controls.Add(this.toolStrip1);
            this.Name = "usrCompass";
            this.Size = new System.Drawing.Size(300, 574);
            this.Load += new System.EventHandler(this.usrCompass_Load);
            this.Resize += new System.EventHandler(this.usrCompass_Resize);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlCompass)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grdViewCompass)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit2)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
