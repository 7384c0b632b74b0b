/*
 * Shows the user's mission and value entries as a grid, with a detail pane below that edits the
 * focused entry's text; each entry is a task item in one store folder. On load the items are read
 * into a DataTable with Subject, EntryID, Body and Order columns and sorted by Order; FixOrder
 * then renumbers them 1 to n and writes any changed number back to its item. Edits in grid cells
 * and in the body box go straight to the item through SaveMission. Adding creates the item first,
 * so the new row already carries its entry ID, and deleting removes the item before the row. A
 * drag gives the moved row a fractional Order, which FixOrder then closes up; an idle handler
 * keeps the toolbar buttons in step with focus and selection, and the splitter position is stored
 * through RegistryHelper.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using OutlookIP = Microsoft.Office.Interop.Outlook;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraEditors;
using System.Reflection;
using NordeRixSuiteAddIn;
using Garviria.Mapi;
using Garviria.Data;
using NordeRixSuiteAddIn.HelperClasses;
using OutlookClassLibraries;
using WeeklyPlanning.Properties;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.Controls;

namespace WeeklyPlanning.WeeklyPlanningControls
{
    /// <summary>
    /// Summary description for usrMission.
    /// </summary>
    public class usrMissionValues : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Message class given to CreateItem, set on each new item before its first save, and
        /// written again on every SaveMission, so edited items keep this class.
        /// </summary>
        private const string MISSIONVALUES_CLASS = "IPM.Task.Mission";
        /// <summary>
        /// Only key-down messages get the custom handling in ProcessCmdKey; all other messages go
        /// straight to the base class.
        /// </summary>
        public const uint WM_KEYDOWN = 0x100;
        public const uint WM_KEYUP = 0x101;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private DevExpress.XtraGrid.GridControl gridMission;
        private System.Windows.Forms.TextBox txtBody;
        private System.Windows.Forms.Label lblMissionSubject;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolStripButton tsbNewMission;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton tsbDelete;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton tsbCut;
        private System.Windows.Forms.ToolStripButton tsbCopy;
        private System.Windows.Forms.ToolStripButton tsbPaste;
        private System.Windows.Forms.ImageList imageList1;
        private DevExpress.XtraGrid.Views.Grid.GridView grdViewMission;
        private Splitter splitter1;
        private DevExpress.XtraGrid.Columns.GridColumn grdImg;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageEdit repositoryItemImageEdit1;
        private DevExpress.XtraGrid.Columns.GridColumn Subject;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit TextEditSubject;
        private DevExpress.XtraGrid.Columns.GridColumn EntryID;
        private DevExpress.XtraGrid.Columns.GridColumn Body;
        private SplitContainer splitContainer1;
        private DevExpress.XtraGrid.Columns.GridColumn Order;

        /// <summary>
        /// Hit info from the last mouse press in the view. MouseMove uses it as the drag source and
        /// to measure the drag threshold, and DragDrop ignores drops on its row.
        /// </summary>
        private DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo m_HitInfo;
        /// <summary>
        /// True until the first SplitterMoved event after load. That first event re-applies the
        /// stored distance instead of saving the current one.
        /// </summary>
        private bool start = true;

        /// <summary>
        /// Built once in the constructor from the folder's entry ID and name. It stays null if
        /// getting the folder failed, because the error is only reported.
        /// </summary>
        private OutlookFolderHelper m_folderHelper;


        public usrMissionValues()
        {
            // The COM folder is released in finally whether or not the helper was built; only its
            // entry ID and name are kept.
            OutlookIP.MAPIFolder folder = null;
            try
            {
                folder = Connect.GetFolderThatMustBeReleased(Connect.Folder.MissionValues);
                m_folderHelper = new OutlookFolderHelper(folder.EntryID, folder.Name);
            }
            catch (Exception ex)
            {
                Common.ReportErrorToGarviria(ex, "An error occured while initializing the Mission/Values folder helper.");
            }
            finally
            {
                Connect.CleanlyReleaseComObject(folder);
            }

            InitializeComponent();

            // Button states are not set by each event that could change them; they are recomputed
            // on every idle pass.
            Application.Idle += new EventHandler(Application_Idle);
        }



        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Application.Idle -= new EventHandler(Application_Idle);
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }



        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(usrMissionValues));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbNewMission = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbCut = new System.Windows.Forms.ToolStripButton();
            this.tsbCopy = new System.Windows.Forms.ToolStripButton();
            this.tsbPaste = new System.Windows.Forms.ToolStripButton();
            this.gridMission = new DevExpress.XtraGrid.GridControl();
            this.grdViewMission = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.grdImg = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemImageEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemImageEdit();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.Subject = new DevExpress.XtraGrid.Columns.GridColumn();
            this.TextEditSubject = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.EntryID = new DevExpress.XtraGrid.Columns.GridColumn();
            this.Body = new DevExpress.XtraGrid.Columns.GridColumn();
            this.Order = new DevExpress.XtraGrid.Columns.GridColumn();
            this.txtBody = new System.Windows.Forms.TextBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblMissionSubject = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridMission)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grdViewMission)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.TextEditSubject)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbNewMission,
            this.toolStripSeparator1,
            this.tsbDelete,
            this.toolStripSeparator2,
            this.tsbCut,
            this.tsbCopy,
            this.tsbPaste});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(900, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tsbNewMission
            // 
            this.tsbNewMission.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbNewMission.Name = "tsbNewMission";
            this.tsbNewMission.Size = new System.Drawing.Size(104, 22);
            this.tsbNewMission.Text = "New Mission/Values";
            this.tsbNewMission.Click += new System.EventHandler(this.tsbNewMission_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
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
            // gridMission
            // 
            this.gridMission.AllowDrop = true;
            this.gridMission.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.gridMission.EmbeddedNavigator.Name = "";
            this.gridMission.Location = new System.Drawing.Point(-1, 24);
            this.gridMission.MainView = this.grdViewMission;
            this.gridMission.Name = "gridMission";
            this.gridMission.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemImageEdit1,
            this.TextEditSubject});
            this.gridMission.Size = new System.Drawing.Size(900, 237);
            this.gridMission.TabIndex = 1;
            this.gridMission.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.grdViewMission});
            this.gridMission.DragOver += new System.Windows.Forms.DragEventHandler(this.gridGoal_DragOver);
            this.gridMission.DragDrop += new System.Windows.Forms.DragEventHandler(this.gridGoal_DragDrop);
            this.gridMission.MouseMove += new System.Windows.Forms.MouseEventHandler(this.gridMission_MouseMove);
            // 
            // grdViewMission
            // 
            this.grdViewMission.Appearance.FocusedRow.BackColor = System.Drawing.Color.White;
            this.grdViewMission.Appearance.FocusedRow.BackColor2 = System.Drawing.Color.FromArgb(255, 218, 151);
            this.grdViewMission.Appearance.FocusedRow.ForeColor = System.Drawing.Color.Black;
            this.grdViewMission.Appearance.FocusedRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.grdViewMission.Appearance.FocusedRow.Options.UseBackColor = true;
            this.grdViewMission.Appearance.FocusedRow.Options.UseForeColor = true;
            this.grdViewMission.Appearance.HideSelectionRow.BackColor = System.Drawing.Color.White;
            this.grdViewMission.Appearance.HideSelectionRow.BackColor2 = System.Drawing.Color.FromArgb(255, 233, 193);
            this.grdViewMission.Appearance.HideSelectionRow.ForeColor = System.Drawing.Color.Black;
            this.grdViewMission.Appearance.HideSelectionRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.grdViewMission.Appearance.HideSelectionRow.Options.UseBackColor = true;
            this.grdViewMission.Appearance.HideSelectionRow.Options.UseForeColor = true;
            this.grdViewMission.Appearance.SelectedRow.BackColor = System.Drawing.Color.White;
            this.grdViewMission.Appearance.SelectedRow.BackColor2 = System.Drawing.Color.FromArgb(255, 218, 151);
            this.grdViewMission.Appearance.SelectedRow.ForeColor = System.Drawing.Color.Black;
            this.grdViewMission.Appearance.SelectedRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.grdViewMission.Appearance.SelectedRow.Options.UseBackColor = true;
            this.grdViewMission.Appearance.SelectedRow.Options.UseForeColor = true;
            this.grdViewMission.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.grdImg,
            this.Subject,
            this.EntryID,
            this.Body,
            this.Order});
            this.grdViewMission.GridControl = this.gridMission;
            this.grdViewMission.Name = "grdViewMission";
            this.grdViewMission.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseUp;
            this.grdViewMission.OptionsBehavior.FocusLeaveOnTab = true;
            this.grdViewMission.OptionsBehavior.KeepFocusedRowOnUpdate = false;
            this.grdViewMission.OptionsFilter.AllowColumnMRUFilterList = false;
            this.grdViewMission.OptionsFilter.AllowFilterEditor = false;
            this.grdViewMission.OptionsFilter.AllowMRUFilterList = false;
            this.grdViewMission.OptionsMenu.EnableColumnMenu = false;
            this.grdViewMission.OptionsMenu.EnableFooterMenu = false;
            this.grdViewMission.OptionsMenu.EnableGroupPanelMenu = false;
            this.grdViewMission.OptionsNavigation.EnterMoveNextColumn = true;
            this.grdViewMission.OptionsSelection.InvertSelection = true;
            this.grdViewMission.OptionsView.ShowGroupPanel = false;
            this.grdViewMission.OptionsView.ShowIndicator = false;
            this.grdViewMission.OptionsView.ShowVertLines = false;
            this.grdViewMission.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.grdViewMission_FocusedRowChanged);
            this.grdViewMission.InitNewRow += new DevExpress.XtraGrid.Views.Grid.InitNewRowEventHandler(this.grdViewMission_InitNewRow);
            this.grdViewMission.CellValueChanging += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.grdViewMission_CellValueChanging);
            this.grdViewMission.MouseDown += new System.Windows.Forms.MouseEventHandler(this.grdViewMission_MouseDown);
            // 
            // grdImg
            // 
            this.grdImg.ColumnEdit = this.repositoryItemImageEdit1;
            this.grdImg.Name = "grdImg";
            this.grdImg.OptionsColumn.AllowEdit = false;
            this.grdImg.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.grdImg.OptionsColumn.AllowIncrementalSearch = false;
            this.grdImg.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
            this.grdImg.OptionsColumn.AllowMove = false;
            this.grdImg.OptionsColumn.AllowSize = false;
            this.grdImg.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.grdImg.OptionsColumn.FixedWidth = true;
            this.grdImg.OptionsColumn.ShowInCustomizationForm = false;
            this.grdImg.OptionsFilter.AllowAutoFilter = false;
            this.grdImg.OptionsFilter.AllowFilter = false;
            this.grdImg.OptionsFilter.ImmediateUpdateAutoFilter = false;
            this.grdImg.Visible = true;
            this.grdImg.VisibleIndex = 0;
            this.grdImg.Width = 24;
            // 
            // repositoryItemImageEdit1
            // 
            this.repositoryItemImageEdit1.AllowNullInput = DevExpress.Utils.DefaultBoolean.False;
            this.repositoryItemImageEdit1.AutoHeight = false;
            this.repositoryItemImageEdit1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryItemImageEdit1.Images = this.imageList1;
            this.repositoryItemImageEdit1.Name = "repositoryItemImageEdit1";
            this.repositoryItemImageEdit1.NullText = " ";
            this.repositoryItemImageEdit1.ReadOnly = true;
            this.repositoryItemImageEdit1.ShowDropDown = DevExpress.XtraEditors.Controls.ShowDropDown.Never;
            this.repositoryItemImageEdit1.ShowPopupShadow = false;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "");
            // 
            // Subject
            // 
            this.Subject.Caption = "Mission/Values";
            this.Subject.ColumnEdit = this.TextEditSubject;
            this.Subject.FieldName = "Subject";
            this.Subject.Name = "Subject";
            this.Subject.OptionsColumn.AllowMove = false;
            this.Subject.OptionsColumn.AllowSize = false;
            this.Subject.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.Subject.OptionsColumn.FixedWidth = true;
            this.Subject.OptionsColumn.ShowInCustomizationForm = false;
            this.Subject.OptionsFilter.AllowAutoFilter = false;
            this.Subject.OptionsFilter.AllowFilter = false;
            this.Subject.Visible = true;
            this.Subject.VisibleIndex = 1;
            this.Subject.Width = 719;
            // 
            // TextEditSubject
            // 
            this.TextEditSubject.AutoHeight = false;
            this.TextEditSubject.Name = "TextEditSubject";
            // 
            // EntryID
            // 
            this.EntryID.Caption = "EntryID";
            this.EntryID.FieldName = "EntryID";
            this.EntryID.Name = "EntryID";
            this.EntryID.Width = 20;
            // 
            // Body
            // 
            this.Body.Caption = "Body";
            this.Body.FieldName = "Body";
            this.Body.Name = "Body";
            this.Body.Width = 20;
            // 
            // Order
            // 
            this.Order.Caption = "Order";
            this.Order.FieldName = "Order";
            this.Order.Name = "Order";
            // 
            // txtBody
            // 
            this.txtBody.AcceptsReturn = true;
            this.txtBody.AcceptsTab = true;
            this.txtBody.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtBody.Location = new System.Drawing.Point(3, 34);
            this.txtBody.Multiline = true;
            this.txtBody.MaxLength = 4000;
            this.txtBody.Name = "txtBody";
            this.txtBody.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtBody.Size = new System.Drawing.Size(895, 239);
            this.txtBody.TabIndex = 2;
            this.txtBody.ModifiedChanged += new System.EventHandler(this.txtBody_ModifiedChanged);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(3, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(22, 25);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // lblMissionSubject
            // 
            this.lblMissionSubject.AutoSize = true;
            this.lblMissionSubject.Font = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMissionSubject.Location = new System.Drawing.Point(29, 10);
            this.lblMissionSubject.Name = "lblMissionSubject";
            this.lblMissionSubject.Size = new System.Drawing.Size(0, 13);
            this.lblMissionSubject.TabIndex = 1;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.splitter1);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.lblMissionSubject);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(900, 34);
            this.panel1.TabIndex = 3;
            // 
            // splitter1
            // 
            this.splitter1.Enabled = false;
            this.splitter1.Location = new System.Drawing.Point(0, 0);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 34);
            this.splitter1.TabIndex = 0;
            this.splitter1.TabStop = false;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.toolStrip1);
            this.splitContainer1.Panel1.Controls.Add(this.gridMission);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.panel1);
            this.splitContainer1.Panel2.Controls.Add(this.txtBody);
            this.splitContainer1.Size = new System.Drawing.Size(900, 540);
            this.splitContainer1.SplitterDistance = 261;
            this.splitContainer1.TabIndex = 4;
            // 
            // usrMissionValues
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "usrMissionValues";
            this.Size = new System.Drawing.Size(900, 540);
            this.Load += new System.EventHandler(this.usrMission_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridMission)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grdViewMission)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemImageEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.TextEditSubject)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion



        private void Application_Idle(object sender, EventArgs e)
        {
            // Stops handling idle events once disposal has begun, so no controls are touched while
            // they are being torn down.
            if (this.Disposing)
            {
                Application.Idle -= new EventHandler(Application_Idle);
                return;
            }

            // Compares each button's current state with its Can* result and changes at most one
            // button per idle pass. The early return below leaves the other buttons and the body
            // box to later passes.
            for (int index = 0; index < toolStrip1.Items.Count; index++)
            {
                ToolStripButton button = toolStrip1.Items[index] as ToolStripButton;

                if (button != null)
                {
                    bool oldStatus = button.Enabled;
                    bool newStatus = oldStatus;
                    if (button == tsbCopy)
                    {
                        newStatus = CanCopy();
                    }
                    else if (button == tsbCut)
                    {
                        newStatus = CanCut();
                    }
                    else if (button == tsbDelete)
                    {
                        newStatus = CanDelete();
                    }
                    else if (button == tsbPaste)
                    {
                        newStatus = CanPaste();
                    }

                    if (oldStatus != newStatus)
                    {
                        button.Enabled = newStatus;
                        return;
                    }
                }
            }
            // The body box is editable only while a row has focus, since its text is saved into
            // the focused row.
            if (grdViewMission.FocusedRowHandle >= 0)
            {
                txtBody.Enabled = true;
            }
            else
            {
                txtBody.Enabled = false;
            }

        }


        /// <summary>
        /// Copy is possible when the body box has focus with selected text, or when a grid row is
        /// focused and its open in-place text editor has a selection. This mirrors the test in
        /// tsbCopy_Click and the Ctrl+C branch of ProcessCmdKey.
        /// </summary>
        private bool CanCopy()
        {
            bool returnValue = false;
            if (txtBody.Focused && txtBody.SelectionLength > 0)
            {
                returnValue = true;
            }
            else if (grdViewMission.FocusedRowHandle >= 0)
            {
                TextEdit textEdit = grdViewMission.ActiveEditor as TextEdit;
                if (textEdit != null && textEdit.SelectionLength > 0)
                {
                    returnValue = true;
                }
            }

            return returnValue;
        }



        /// <summary>
        /// Cut has the same preconditions as copy, because both act on the same selection.
        /// </summary>
        private bool CanCut()
        {
            return CanCopy();
        }



        /// <summary>
        /// Any focused data row can be deleted; a negative handle means no row is focused.
        /// </summary>
        private bool CanDelete()
        {
            if (grdViewMission.FocusedRowHandle >= 0)
            {
                return true;
            }

            return false;
        }



        /// <summary>
        /// Paste needs text on the clipboard and a target: either the enabled, focused body box or
        /// an open in-place text editor on a focused row. No selection is needed.
        /// </summary>
        private bool CanPaste()
        {
            bool returnValue = false;
            if (Clipboard.ContainsText())
            {
                if (txtBody.Focused && txtBody.Enabled)
                {
                    returnValue = true;
                }
                else if (grdViewMission.FocusedRowHandle >= 0)
                {
                    TextEdit textEdit = grdViewMission.ActiveEditor as TextEdit;
                    if (textEdit != null)
                    {
                        returnValue = true;
                    }
                }
            }

            return returnValue;
        }



        private void usrMission_Load(object sender, EventArgs e)
        {
            // The shared flag is consumed here: after one load shows the toolbar it is cleared, so
            // later loads leave the toolbar's visibility as set in the designer.
            if (Constants.bShowWeeklyPlanner == true)
            {
                // Turn off the flag.
                Constants.bShowWeeklyPlanner = false;

                // Show All Buttons on the toolbar
                toolStrip1.Visible = true;
            }

            LoadMissionData();
            // Seeds the hit info with a row hit on row 0, so MouseMove and DragDrop have a value
            // before the first mouse press.
            m_HitInfo = new GridHitInfo();
            m_HitInfo.HitTest = GridHitTest.Row;
            m_HitInfo.RowHandle = 0;
            //
            // Disable these until we get a row with focus
            //
            txtBody.Enabled = false;
            // All four buttons start disabled; Application_Idle enables them once focus and
            // selection allow.
            tsbPaste.Enabled = false;
            tsbCut.Enabled = false;
            tsbCopy.Enabled = false;
            tsbDelete.Enabled = false;

            // If we have a row with focus, initialize the note window
            if (grdViewMission.RowCount > 0)
            {
                // Fills the detail pane from row 0 before focusing it, then opens the Subject
                // editor so the user can type straight away.
                _SetSubject(0);
                grdViewMission.Focus();
                grdViewMission.FocusedRowHandle = 0;
                grdViewMission.FocusedColumn = Subject;

                grdViewMission.ShowEditor();
            }

            // The default is 100 when nothing is stored. The handler is attached only after this
            // assignment, so setting the stored value does not save it again.
            int splitterDistance = RegistryHelper.GetIntUserValue("WeeklyPlanningMissionSplit", 100);
            splitContainer1.SplitterDistance = splitterDistance;
            splitContainer1.SplitterMoved += new SplitterEventHandler(splitContainer1_SplitterMoved);
        }



        /// <summary>
        /// Copies the given row's display text for Subject and Body into the header label and the
        /// body box. The Body column is not shown in the grid; the body box is where it is seen and
        /// edited.
        /// </summary>
        private void _SetSubject(int iRow)
        {
            lblMissionSubject.Text = grdViewMission.GetRowCellDisplayText(iRow, Subject);
            txtBody.Text = grdViewMission.GetRowCellDisplayText(iRow, Body);
        }



        /// <summary>
        /// Update the header with information from the editing pane.
        /// </summary>
        /// <param name="subject">Latest subject</param>
        /// <param name="body">Latest body</param>
        private void _SetSubject(string subject, string body)
        {
            // Used while a cell is being edited, when the row does not yet hold the new value, so
            // the values are passed in rather than read from the grid.
            lblMissionSubject.Text = subject;
            txtBody.Text = body;
        }



        /// <summary>
        /// Builds a new menu on each right-click. The item indexes, 0 for New and 1 for Delete, are
        /// what menuItem_Click dispatches on, so they must stay in step with it.
        /// </summary>
        private void _ContextMenu_Missions(Point p)
        {
            ContextMenu r = new ContextMenu();
            MenuItem item = new MenuItem();

            r.MenuItems.Add(item);
            item.Index = 0;
            item.Text = "New Mission";
            item.Click += new EventHandler(menuItem_Click);

            // Delete is offered only when a row has focus. MouseDown has just focused the clicked
            // row, or the last row if the click missed every row.
            if (grdViewMission.FocusedRowHandle >= 0)
            {
                item = new MenuItem();
                r.MenuItems.Add(item);
                item.Index = 1;
                item.Text = "Delete Mission";
                item.Click += new EventHandler(menuItem_Click);
            }


            // Show context Menu
            r.Show(gridMission, p);
        }



        /// <summary>
        /// Dispatches on the clicked item's position in the menu, not on its text.
        /// </summary>
        private void menuItem_Click(object sender, EventArgs e)
        {
            MenuItem i = (MenuItem)sender;
            if (i.Index.Equals(1))
                _DeleteTask();
            else if (i.Index.Equals(0))
                _AddNewMision();
        }



        #region Grid Event Handlers
        // ************************************************************
        private void grdViewMission_MouseDown(object sender, MouseEventArgs e)
        {
            // Every press is recorded, not just right-clicks, because a left press here becomes
            // the drag source checked in gridMission_MouseMove.
            m_HitInfo = grdViewMission.CalcHitInfo(new Point(e.X, e.Y));
            if (e.Button.Equals(System.Windows.Forms.MouseButtons.Right))
            {
                if (m_HitInfo.InRow)
                {
                    grdViewMission.FocusedRowHandle = m_HitInfo.RowHandle;
                }
                else
                {
                    // A right-click outside any row focuses the last row, so that Delete, if
                    // offered, targets it.
                    grdViewMission.MoveLast();
                }
                _ContextMenu_Missions(new Point(e.X, e.Y));
            }
        }



        /// <summary>
        /// Adds a new task to the grid
        /// </summary>
        private void _AddNewMision()
        {
            // Commits any open cell edit first, so the value being typed goes through the normal
            // save path before focus moves to the new row.
            grdViewMission.PostEditor();

            // AddNewRow raises InitNewRow, which creates the stored item. UpdateCurrentRow then
            // commits the row into the DataTable before the Subject editor opens on it.
            grdViewMission.AddNewRow();
            grdViewMission.UpdateCurrentRow();
            grdViewMission.FocusedColumn = Subject;

            grdViewMission.ShowEditor();
        }



        /// <summary>
        /// Event raised when a new row is initializing
        /// </summary>
        private void grdViewMission_InitNewRow(object sender, DevExpress.XtraGrid.Views.Grid.InitNewRowEventArgs e)
        {
            // The store item is created before the row exists in the table, so every later cell
            // edit can save by entry ID. If creating it fails, the row is still added with
            // whatever AddNewMission returned.
            string entryID = AddNewMission();

            grdViewMission.SetRowCellValue(e.RowHandle, EntryID, entryID);
            // The largest int as Order places the new row after all others; FixOrder later turns
            // it into the next whole position.
            grdViewMission.SetRowCellValue(e.RowHandle, Order, int.MaxValue);
        }



        private void _DeleteTask()
        {
            try
            {
                if (grdViewMission.FocusedRowHandle >= 0)
                {
                    // The entry ID is read from the row's display text; it identifies the stored
                    // item to delete.
                    string entryID = grdViewMission.GetRowCellDisplayText(
                                        grdViewMission.FocusedRowHandle,
                                        grdViewMission.Columns["EntryID"]);


                    // The stored item is deleted before the grid row. If this throws, the catch
                    // below reports the error and the row stays in the grid.
                    m_folderHelper.DeleteItem(entryID);

                    int deletedRowHandle = grdViewMission.FocusedRowHandle;

                    grdViewMission.DeleteRow(deletedRowHandle);

                    // Closes the gap in the numbering; for example, deleting position 2 of 4
                    // renumbers the old 3 and 4 to 2 and 3 and writes both to their items.
                    FixOrder();

                    // Refreshes the detail pane from the row that has focus after the deletion.
                    if (grdViewMission.FocusedRowHandle == grdViewMission.RowCount - 1)
                    {
                        _SetSubject(grdViewMission.RowCount - 1);
                    }
                    else
                    {
                        _SetSubject(grdViewMission.FocusedRowHandle);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.ReportErrorToGarviria(ex, "Exception in usrMission/_DeleteTask");
            }

        }

        #endregion

        #region ToolStrip Event Handlers

        private void tsbNewMission_Click(object sender, System.EventArgs e)
        {
            _AddNewMision();
        }



        private void tsbDelete_Click(object sender, System.EventArgs e)
        {
            _DeleteTask();
        }




        private void tsbCut_Click(object sender, System.EventArgs e)
        {
            // Cut acts on the body box's selection if it has focus, otherwise on the open grid
            // text editor's selection, in the same order as CanCut.
            if (txtBody.Focused && txtBody.SelectionLength > 0)
            {
                txtBody.Cut();
            }
            else if (grdViewMission.FocusedRowHandle >= 0)
            {
                TextEdit textEdit = grdViewMission.ActiveEditor as TextEdit;
                if (textEdit != null && textEdit.SelectionLength > 0)
                {
                    textEdit.Cut();
                }
            }
        }



        private void tsbPaste_Click(object sender, System.EventArgs e)
        {
            // Pastes into the focused body box, or else into the open grid text editor. Without
            // either, the click does nothing.
            if (txtBody.Focused)
            {
                txtBody.Paste();
            }
            else if (grdViewMission.FocusedRowHandle >= 0)
            {
                TextEdit textEdit = grdViewMission.ActiveEditor as TextEdit;
                if (textEdit != null)
                {
                    textEdit.Paste();
                }
            }
        }



        private void tsbCopy_Click(object sender, System.EventArgs e)
        {
            // Same targets and order as the cut handler, but the text stays in place.
            if (txtBody.Focused && txtBody.SelectionLength > 0)
            {
                txtBody.Copy();
            }
            else if (grdViewMission.FocusedRowHandle >= 0)
            {
                TextEdit textEdit = grdViewMission.ActiveEditor as TextEdit;
                if (textEdit != null && textEdit.SelectionLength > 0)
                {
                    textEdit.Copy();
                }
            }
        }

        #endregion

        #region Grid View Events
        private void grdViewMission_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            // The edited column's new value is in e.Value, because the row does not hold it yet;
            // the other two values are read from the row. For example, typing in Subject takes the
            // subject from e.Value and the body and entry ID from the row.
            string subject = e.Column == Subject ? (string)e.Value : grdViewMission.GetRowCellDisplayText(e.RowHandle, Subject);
            string body = e.Column == Body ? (string)e.Value : grdViewMission.GetRowCellDisplayText(e.RowHandle, Body);
            string entryID = e.Column == EntryID ? (string)e.Value : grdViewMission.GetRowCellDisplayText(e.RowHandle, EntryID);

            // This handler runs as the editor's value changes, so the item is saved during the
            // edit, not only when the edit ends.
            SaveMission(subject, body, entryID);

            _SetSubject(subject, body);
        }

        #endregion

        #region Edit Window Events

        private void txtBody_ModifiedChanged(object sender, EventArgs e)
        {
            // Modified becoming true marks a user edit. The body is copied into the row and saved,
            // and Modified is reset so the next edit raises this event again. The guard stops the
            // reset itself from saving again.
            if (txtBody.Modified && grdViewMission.FocusedRowHandle >= 0)
            {
                grdViewMission.SetRowCellValue(grdViewMission.FocusedRowHandle, Body, txtBody.Text);

                string subject = grdViewMission.GetRowCellDisplayText(grdViewMission.FocusedRowHandle, Subject);
                string entryID = grdViewMission.GetRowCellDisplayText(grdViewMission.FocusedRowHandle, EntryID);

                SaveMission(subject, txtBody.Text, entryID);

                txtBody.Modified = false;
            }
        }

        #endregion

        #region Drag Drop Events
        /// <summary>
        /// Reads the drag payload built in gridMission_MouseMove. Returns -2 if there is no object
        /// array or the sender is not this grid, -1 if the first element is not an int, and
        /// otherwise the dragged row handle. Callers treat any negative result as "not ours".
        /// </summary>
        private int GetDragObject(object sender, IDataObject data)
        {
            object[] dragObject = data.GetData(typeof(System.Object[])) as object[];
            if (dragObject == null || !sender.Equals(gridMission)) return -2;
            if (dragObject[0] is int)
                return (int)dragObject[0];
            return -1;
        }



        private void gridGoal_DragDrop(object sender, DragEventArgs e)
        {

            // Drop coordinates arrive in screen space and are converted to the grid's client space
            // before hit testing.
            GridHitInfo srcHitInfo = grdViewMission.CalcHitInfo(gridMission.PointToClient(new Point(e.X, e.Y)));
            // Drops on the footer, or on the row the drag started from, change nothing.
            if (srcHitInfo.HitTest == DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitTest.Footer || srcHitInfo.RowHandle == m_HitInfo.RowHandle)
                return;
            int index = GetDragObject(sender, e.Data);
            if (index < 0) return;
            DataRow row = grdViewMission.GetDataRow(index);

            // Перемещение
            if (srcHitInfo.InRow)
            {
                double srcOrder = (double)row["Order"];
                DataRowView destRow = grdViewMission.GetRow(srcHitInfo.RowHandle) as DataRowView;
                double destOrder = (double)destRow["Order"];

                // Half a step puts the moved row just past the target in the direction of travel.
                // For example, dragging Order 5 onto Order 2 gives 1.5, between 1 and 2, and
                // dragging Order 2 onto Order 5 gives 5.5. FixOrder then renumbers to whole
                // positions.
                if (destOrder < srcOrder)
                    row["Order"] = destOrder - .5;
                else
                    row["Order"] = destOrder + .5;

                FixOrder();
            }
            else if (srcHitInfo.HitTest == GridHitTest.EmptyRow)
            {
                // Dropping below the last row sends the row to the end; after FixOrder it becomes
                // position n.
                row["Order"] = (double)int.MaxValue;

                FixOrder();
            }


            // Focus is set from the row's renumbered Order value, read after FixOrder has run.
            grdViewMission.FocusedRowHandle = (int)(double)row["Order"] - 1;

        }



        private void gridGoal_DragOver(object sender, DragEventArgs e)
        {
            // Refuses the drop over the footer or over the dragged row itself. A payload from
            // elsewhere still shows Move here, and DragDrop discards it because GetDragObject
            // returns a negative index.
            GridHitInfo srcHitInfo = grdViewMission.CalcHitInfo(gridMission.PointToClient(new Point(e.X, e.Y)));

            int index = GetDragObject(sender, e.Data);
            if (srcHitInfo.HitTest == DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitTest.Footer || srcHitInfo.RowHandle == index)
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            e.Effect = DragDropEffects.Move;
        }

        private void gridMission_MouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only with the left button held after a press that landed on a data
            // row.
            if (e.Button != MouseButtons.Left) return;
            if (m_HitInfo == null) return;
            if (!m_HitInfo.InRow) return;
            if (m_HitInfo.HitTest == DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitTest.Footer) return;
            // The rectangle is DragSize centred on the press point. For example, a 4 by 4 size
            // allows 2 pixels either way, so a plain click or a small jitter does not start a
            // drag.
            Rectangle dragRect = new Rectangle(new Point(m_HitInfo.HitPoint.X - SystemInformation.DragSize.Width / 2,
            m_HitInfo.HitPoint.Y - SystemInformation.DragSize.Height / 2), SystemInformation.DragSize);

            if (!dragRect.Contains(new Point(e.X, e.Y)))
            {
                // The payload is a one-element object array holding the row handle, which is the
                // shape GetDragObject expects.
                gridMission.DoDragDrop(new object[1] { m_HitInfo.RowHandle }, DragDropEffects.All);
            }
        }

        #endregion

        private void grdViewMission_FocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e)
        {
            // Any handle but this one refreshes the detail pane from the newly focused row.
            if (e.FocusedRowHandle != DevExpress.XtraGrid.GridControl.InvalidRowHandle)
            {
                _SetSubject(e.FocusedRowHandle);
            }
        }

        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData)
        {
            if (msg.Msg == WM_KEYDOWN)
            {
                // Returning true marks the key as handled here. Breaking out of the switch passes
                // the key on to the base class.
                switch (keyData & Keys.KeyCode)
                {
                    case Keys.Return:
                        // Let the TEXTBOX handle the enter key if it has focus
                        if (txtBody.Focused)
                        {
                            // The multiline body box accepts Return, so Enter must reach it as a
                            // new line.
                            return false;
                        }

                        // If the grid has focus, open the editor
                        // otherwise, we where editing in the grid and the Enter should go to a new row
                        if (gridMission.Focused)
                        {
                            // With the grid control itself focused, rather than an open cell
                            // editor, Enter opens the editor on the focused row.
                            if (grdViewMission.FocusedRowHandle >= 0)
                            {
                                grdViewMission.ShowEditor();
                                return true;
                            }
                        }
                        else if (grdViewMission.ActiveEditor != null)
                        {
                            // We are in the middle of a grid edit.  For some reason, Enter
                            // alone doesn't do the trick anymore so we link to the TAB
                            // key to complete the edit.
                            SendKeys.Send("{TAB}");
                            return true;
                        }
                        break;
                    case Keys.Right:
                        // The test passes for any modifier other than Shift alone, so Shift+arrow
                        // can still change the selection.
                        if ((keyData & Keys.Modifiers) != Keys.Shift && grdViewMission.ActiveEditor != null)
                        {
                            TextEdit activeEditor = grdViewMission.ActiveEditor as TextEdit;
                            if (activeEditor != null && activeEditor.SelectionLength > 0 && activeEditor.SelectionLength == activeEditor.Text.Length)
                            {
                                // All text is selected.  Right should remove selection and put us to the end of the text.
                                activeEditor.SelectionLength = 0;
                                activeEditor.SelectionStart = activeEditor.Text.Length;
                                return true;
                            }
                        }

                        break;
                    case Keys.Left:
                        if ((keyData & Keys.Modifiers) != Keys.Shift && grdViewMission.ActiveEditor != null)
                        {
                            TextEdit activeEditor = grdViewMission.ActiveEditor as TextEdit;
                            if (activeEditor != null && activeEditor.SelectionLength > 0 && activeEditor.SelectionLength == activeEditor.Text.Length)
                            {
                                // All text is selected.  Left should remove selection and put us to the beginning of the text.
                                activeEditor.SelectionLength = 0;
                                activeEditor.SelectionStart = 0;
                                return true;
                            }
                        }

                        break;
                    case Keys.Delete:
                        // Delete removes the whole entry only when the grid control itself has
                        // focus. When a cell editor or the body box has focus, the key edits text
                        // instead.
                        if (gridMission.Focused)
                        {
                            _DeleteTask();
                            return true;
                        }
                        break;
                    case Keys.C:
                        // Ctrl+C copies from the same targets, in the same order, as the Copy
                        // button. If nothing is selected, the key goes to the base class.
                        if ((keyData & Keys.Modifiers) == Keys.Control)
                        {
                            if (txtBody.Focused && txtBody.SelectionLength > 0)
                            {
                                txtBody.Copy();
                                return true;
                            }
                            else if (grdViewMission.FocusedRowHandle >= 0)
                            {
                                TextEdit textEdit = grdViewMission.ActiveEditor as TextEdit;
                                if (textEdit != null && textEdit.SelectionLength > 0)
                                {
                                    textEdit.Copy();
                                    return true;
                                }

                            }
                        }
                        break;
                }
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        void SaveMission(string sSubject, string sBody, string sEntryID)
        {

            try
            {
                // With no entry ID there is no item to open, so nothing is written.
                if (sEntryID == null) return;

                // Opens the stored item by its binary entry ID. The using block disposes the
                // message even when UpdateProps throws.
                using (Garviria.Mapi.Message message = (Garviria.Mapi.Message)Connect.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(sEntryID), AccessFlags.BestAccess))
                {
                    Row row = new Row(new ColumnMap(
                        true,
                        MapiFields.Field_PR_SUBJECT,
                        MapiFields.Field_PR_BODY,
                        MapiFields.Field_QuadeLin_Order,
                        MapiFields.Field_PR_MESSAGE_CLASS));

                    row[MapiFields.Field_PR_SUBJECT] = sSubject;
                    row[MapiFields.Field_PR_BODY] = sBody;
                    // Sets the message class on every save, so the item keeps the class this panel
                    // loads.
                    row[MapiFields.Field_PR_MESSAGE_CLASS] = MISSIONVALUES_CLASS;

                    message.UpdateProps(row, SaveChangesFlags.ForceSave);
                }
            }
            catch (Exception ex)
            {
                Common.ReportErrorToGarviria(ex, "Exception in usrMission/SaveMission");
            }
        }

        private void LoadMissionData()
        {
            // BeginUpdate is matched by the EndUpdate after the try block, which runs even when
            // loading fails and the error is only reported.
            gridMission.BeginUpdate();
            try
            {
                DataTable dt = new DataTable();
                CreateMissionTable(dt);

                Garviria.Data.SqlQueryWithParameters query = default(Garviria.Data.SqlQueryWithParameters);
                string folderName = null;

                // The query and folder name both come from QueryHelper through the ref arguments;
                // this method does not build them.
                QueryHelper.GetMissionValuesQueries(out query, out folderName);

                Garviria.Data.RowCollection rows = m_folderHelper.GetItems(query, folderName);

                // Load the Table
                dt.BeginLoadData();
                foreach (Garviria.Data.Row r in rows)
                {
                    DataRow newRow = dt.NewRow();
                    // The indexes 0 to 3 follow the column order in CreateMissionTable: Subject,
                    // EntryID, Body, Order. The two must change together.
                    newRow[0] = r.GetField(MapiFields.Field_PR_SUBJECT, string.Empty);
                    string entryID = OutlookHelper.GetGlobalStringEntryID(r);
                    newRow[1] = entryID;
                    // The body is fetched separately for each item, as plain text, by its entry
                    // ID.
                    newRow[2] = OutlookHelper.GetPlainTextBody(entryID);
                    // An item without a stored order defaults to the largest int, so it sorts
                    // after every ordered item until FixOrder gives it a position.
                    newRow[3] = r.GetField(MapiFields.Field_QuadeLin_Order, (double)int.MaxValue);
                    dt.Rows.Add(newRow);
                }
                dt.EndLoadData();

                // Use a view to sort in a static way
                dt.DefaultView.Sort = "Order";


                gridMission.DataSource = dt;
                // Renumbers the freshly loaded rows to 1 to n and writes any number that differs
                // back to its item, so gaps and defaults do not persist.
                FixOrder();
            }
            catch (Exception ex)
            {
                Common.ReportErrorToGarviria(ex, "Exception in usrMission/GetMissionData");
            }
            gridMission.EndUpdate();
        }



        private void FixOrder()
        {
            grdViewMission.BeginDataUpdate();
            DataTable dt = (DataTable)gridMission.DataSource;
            // A second view keyed on EntryID lets each row be found by ID while its Order changes.
            // Changing Order does not move rows in a view sorted only by EntryID.
            DataView view = new DataView(dt, null, "EntryID", DataViewRowState.CurrentRows);

            // A snapshot sorted by Order: each row's position in it, counted from 1, becomes its
            // new Order.
            DataRow[] rows = dt.Select(null, "Order");
            int i = 1;

            foreach (DataRow row1 in rows)
            {
                double order = (double)row1["Order"];
                // Only rows whose number changes are updated and written, so an already consistent
                // list makes no store writes. For example, orders 1, 1.5, 2, 3 become 1, 2, 3, 4,
                // with writes for the last three.
                if (!order.Equals(i))
                {
                    string entryID = (string)row1["EntryID"];
                    int rowIndex = view.Find(entryID);
                    view[rowIndex]["Order"] = (double)i;

                    // Exceptions from opening or updating the item are not caught here; they reach
                    // the caller.
                    using (Garviria.Mapi.Message message = (Garviria.Mapi.Message)Connect.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(entryID), AccessFlags.BestAccess))
                    {
                        Row row = new Row(new ColumnMap(
                                true,
                                MapiFields.Field_QuadeLin_Order));

                        row[MapiFields.Field_QuadeLin_Order] = (double)i;

                        message.UpdateProps(row, SaveChangesFlags.ForceSave);
                    }
                }
                i++;
            }

            dt.DefaultView.Sort = "Order";

            // Ends the batch begun above, so the grid redraws once after all rows are renumbered.
            grdViewMission.EndDataUpdate();
        }



        private void CreateMissionTable(DataTable dt)
        {
            dt.Columns.Add("Subject", typeof(string));
            dt.Columns.Add("EntryID", typeof(string));
            dt.Columns.Add("Body", typeof(string));
            // Order is a double so drag and drop can place a row between two positions, such as
            // 1.5, before FixOrder renumbers.
            dt.Columns.Add("Order", typeof(double));
        }



        private string AddNewMission()
        {
            string entryID = "";

            OutlookIP.TaskItem taskItem = null;
            try
            {
                // The folder helper creates the item with this class. The class is then set on the
                // item again before it is saved.
                taskItem = (OutlookIP.TaskItem)m_folderHelper.CreateItem(MISSIONVALUES_CLASS);

                taskItem.MessageClass = MISSIONVALUES_CLASS;
                // The item is saved before its entry ID is read, because an item gets its entry ID
                // only once it is saved.
                taskItem.Save();
                entryID = taskItem.EntryID;
            }
            catch (Exception ex)
            {
                Common.ReportErrorToGarviria(ex, "Exception in usrMission/AddNewMission");
            }
            finally
            {
                // The COM task item is released whether creation succeeded or failed; only its
                // entry ID string is returned.
                Connect.CleanlyReleaseComObject(taskItem);
            }
            return entryID;
        }



        private void splitContainer1_SplitterMoved(object sender, SplitterEventArgs e)
        {
            // The first move after load re-applies the stored distance, so a move that happens
            // while the control is first laid out does not overwrite the saved value.
            if (start)
            {
                start = false;
                int splitterDistance = RegistryHelper.GetIntUserValue("WeeklyPlanningMissionSplit", 100);
                splitContainer1.SplitterDistance = splitterDistance;
            }
            else
            {
                // While the shared flag is set, moves are not saved, so resizes made elsewhere do
                // not replace the user's stored divider position.
                if (Constants.stopResizingMission != true)
                {
                    RegistryHelper.SetIntUserValue("WeeklyPlanningMissionSplit", splitContainer1.SplitterDistance);
                }
            }
        }
    }
}
