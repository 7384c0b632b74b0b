namespace WeeklyPlanning.WeeklyPlanningControls
{
    partial class usrDailyTasks
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(usrDailyTasks));
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.gridControlSun = new DevExpress.XtraGrid.GridControl();
            this.gridViewSun = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.IsCompleted = new DevExpress.XtraGrid.Columns.GridColumn();
            this.DueDate = new DevExpress.XtraGrid.Columns.GridColumn();
            this.StatusA = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemCheckEdit7 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.Rank = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemTextEdit38 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.Subject = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemTextEdit39 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.Status = new DevExpress.XtraGrid.Columns.GridColumn();
            this.EntryID = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colCheckBox = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridControlWed = new DevExpress.XtraGrid.GridControl();
            this.gridViewWed = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridColumn8 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn9 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn10 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemCheckEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.gridColumn11 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemTextEdit3 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.gridColumn12 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemTextEdit4 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.gridColumn13 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn14 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn39 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridControlTue = new DevExpress.XtraGrid.GridControl();
            this.gridViewTue = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridColumn15 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn16 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn17 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemCheckEdit3 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.gridColumn18 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemTextEdit5 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.gridColumn19 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemTextEdit6 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.gridColumn20 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn21 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn38 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridControlFri = new DevExpress.XtraGrid.GridControl();
            this.gridViewFri = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridColumn22 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn23 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn24 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemCheckEdit4 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.gridColumn25 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemTextEdit7 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.gridColumn26 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemTextEdit8 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.gridColumn27 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn28 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn41 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridControlThu = new DevExpress.XtraGrid.GridControl();
            this.gridViewThu = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridColumn29 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn30 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn31 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemCheckEdit5 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.gridColumn32 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemTextEdit9 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.gridColumn33 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemTextEdit10 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.gridColumn34 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn35 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn40 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridControlSat = new DevExpress.XtraGrid.GridControl();
            this.gridViewSat = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridColumn43 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn44 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn45 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemCheckEdit8 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.gridColumn46 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemTextEdit13 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.gridColumn47 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemTextEdit14 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.gridColumn48 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn49 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn42 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridControMON = new DevExpress.XtraGrid.GridControl();
            this.gridViewMon = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridColumn1 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn2 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn3 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemCheckEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.gridColumn4 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemTextEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.gridColumn5 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemTextEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.gridColumn6 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn7 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn37 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.gridControlSun)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewSun)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit38)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit39)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlWed)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewWed)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlTue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewTue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlFri)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewFri)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit8)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlThu)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewThu)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit9)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit10)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlSat)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewSat)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit8)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit13)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit14)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControMON)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewMon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(3, 434);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(51, 18);
            this.checkBox1.TabIndex = 0;
            this.checkBox1.Text = "7Day";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.Visible = false;
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // gridControlSun
            // 
            this.gridControlSun.AllowDrop = true;
            this.gridControlSun.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.gridControlSun.EmbeddedNavigator.Name = "";
            this.gridControlSun.Location = new System.Drawing.Point(60, 1);
            this.gridControlSun.MainView = this.gridViewSun;
            this.gridControlSun.Name = "gridControlSun";
            this.gridControlSun.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemTextEdit38,
            this.repositoryItemTextEdit39,
            this.repositoryItemCheckEdit7});
            this.gridControlSun.Size = new System.Drawing.Size(111, 502);
            this.gridControlSun.TabIndex = 24;
            this.gridControlSun.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewSun});
            this.gridControlSun.Leave += new System.EventHandler(this.gridControl_Leave);
            this.gridControlSun.DragEnter += new System.Windows.Forms.DragEventHandler(this._Grid_DragEnter);
            this.gridControlSun.DragDrop += new System.Windows.Forms.DragEventHandler(this.grid_DragDrop);
            this.gridControlSun.MouseMove += new System.Windows.Forms.MouseEventHandler(this.grid_MouseMove);
            this.gridControlSun.KeyUp += new System.Windows.Forms.KeyEventHandler(this.gridControl_KeyUp);
            this.gridControlSun.MouseDown += new System.Windows.Forms.MouseEventHandler(this._Grid_MouseDown);
            this.gridControlSun.DragOver += new System.Windows.Forms.DragEventHandler(this.grid_DragOver);
            this.gridControlSun.Click += new System.EventHandler(this.gridControl_Click);
            this.gridControlSun.EditorKeyUp += new System.Windows.Forms.KeyEventHandler(this.grid_EditorKeyUp);
            // 
            // gridViewSun
            // 
            this.gridViewSun.Appearance.FocusedRow.BackColor = System.Drawing.Color.White;
            this.gridViewSun.Appearance.FocusedRow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(218)))), ((int)(((byte)(151)))));
            this.gridViewSun.Appearance.FocusedRow.ForeColor = System.Drawing.Color.Black;
            this.gridViewSun.Appearance.FocusedRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.gridViewSun.Appearance.FocusedRow.Options.UseBackColor = true;
            this.gridViewSun.Appearance.FocusedRow.Options.UseForeColor = true;
            this.gridViewSun.Appearance.HideSelectionRow.BackColor = System.Drawing.Color.White;
            this.gridViewSun.Appearance.HideSelectionRow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(233)))), ((int)(((byte)(193)))));
            this.gridViewSun.Appearance.HideSelectionRow.ForeColor = System.Drawing.Color.Black;
            this.gridViewSun.Appearance.HideSelectionRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.gridViewSun.Appearance.HideSelectionRow.Options.UseBackColor = true;
            this.gridViewSun.Appearance.HideSelectionRow.Options.UseForeColor = true;
            this.gridViewSun.Appearance.SelectedRow.BackColor = System.Drawing.Color.White;
            this.gridViewSun.Appearance.SelectedRow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(218)))), ((int)(((byte)(151)))));
            this.gridViewSun.Appearance.SelectedRow.ForeColor = System.Drawing.Color.Black;
            this.gridViewSun.Appearance.SelectedRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.gridViewSun.Appearance.SelectedRow.Options.UseBackColor = true;
            this.gridViewSun.Appearance.SelectedRow.Options.UseForeColor = true;
            this.gridViewSun.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.HotFlat;
            this.gridViewSun.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.IsCompleted,
            this.DueDate,
            this.StatusA,
            this.Rank,
            this.Subject,
            this.Status,
            this.EntryID,
            this.colCheckBox});
            this.gridViewSun.DetailTabHeaderLocation = DevExpress.XtraTab.TabHeaderLocation.Right;
            this.gridViewSun.GridControl = this.gridControlSun;
            this.gridViewSun.HorzScrollVisibility = DevExpress.XtraGrid.Views.Base.ScrollVisibility.Always;
            this.gridViewSun.Name = "gridViewSun";
            this.gridViewSun.NewItemRowText = "Click here to add new Daily Task";
            this.gridViewSun.OptionsBehavior.AutoUpdateTotalSummary = false;
            this.gridViewSun.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseDown;
            this.gridViewSun.OptionsBehavior.KeepFocusedRowOnUpdate = false;
            this.gridViewSun.OptionsBehavior.KeepGroupExpandedOnSorting = false;
            this.gridViewSun.OptionsCustomization.AllowFilter = false;
            this.gridViewSun.OptionsCustomization.AllowGroup = false;
            this.gridViewSun.OptionsHint.ShowCellHints = false;
            this.gridViewSun.OptionsHint.ShowColumnHeaderHints = false;
            this.gridViewSun.OptionsLayout.Columns.RemoveOldColumns = false;
            this.gridViewSun.OptionsLayout.Columns.StoreAppearance = true;
            this.gridViewSun.OptionsLayout.StoreAllOptions = true;
            this.gridViewSun.OptionsLayout.StoreAppearance = true;
            this.gridViewSun.OptionsMenu.EnableColumnMenu = false;
            this.gridViewSun.OptionsMenu.EnableFooterMenu = false;
            this.gridViewSun.OptionsMenu.EnableGroupPanelMenu = false;
            this.gridViewSun.OptionsNavigation.AutoFocusNewRow = true;
            this.gridViewSun.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridViewSun.OptionsSelection.EnableAppearanceFocusedRow = false;
            this.gridViewSun.OptionsSelection.EnableAppearanceHideSelection = false;
            this.gridViewSun.OptionsSelection.UseIndicatorForSelection = false;
            this.gridViewSun.OptionsView.ColumnAutoWidth = false;
            this.gridViewSun.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Top;
            this.gridViewSun.OptionsView.ShowDetailButtons = false;
            this.gridViewSun.OptionsView.ShowGroupPanel = false;
            this.gridViewSun.OptionsView.ShowIndicator = false;
            this.gridViewSun.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
            new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.Rank, DevExpress.Data.ColumnSortOrder.Ascending)});
            this.gridViewSun.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.gridViewSun_FocusedRowChanged);
            this.gridViewSun.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.gridView_ShowingEditor);
            this.gridViewSun.InitNewRow += new DevExpress.XtraGrid.Views.Grid.InitNewRowEventHandler(this.gridView_InitNewRow);
            this.gridViewSun.LostFocus += new System.EventHandler(this.gridView_LostFocus);
            this.gridViewSun.CustomColumnSort += new DevExpress.XtraGrid.Views.Base.CustomColumnSortEventHandler(this.CustomColumnSort);
            this.gridViewSun.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gridViewSun_MouseUp);
            this.gridViewSun.RowStyle += new DevExpress.XtraGrid.Views.Grid.RowStyleEventHandler(this._GridView_rowStyle);
            this.gridViewSun.RowUpdated += new DevExpress.XtraGrid.Views.Base.RowObjectEventHandler(this._GridView_RowUpdated);
            this.gridViewSun.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.gridViewSun_CustomDrawCell);
            this.gridViewSun.HiddenEditor += new System.EventHandler(this.gridView_HiddenEditor);
            this.gridViewSun.CustomRowCellEditForEditing += new DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventHandler(this.grid_CustomRowCellEditForEditing);
            // 
            // IsCompleted
            // 
            this.IsCompleted.FieldName = "IsCompleted";
            this.IsCompleted.MinWidth = 10;
            this.IsCompleted.Name = "IsCompleted";
            this.IsCompleted.OptionsColumn.AllowEdit = false;
            this.IsCompleted.OptionsColumn.AllowFocus = false;
            this.IsCompleted.OptionsColumn.AllowMove = false;
            this.IsCompleted.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.IsCompleted.OptionsColumn.FixedWidth = true;
            this.IsCompleted.OptionsColumn.ShowInCustomizationForm = false;
            this.IsCompleted.Width = 42;
            // 
            // DueDate
            // 
            this.DueDate.Caption = "DueDate";
            this.DueDate.FieldName = "DueDate";
            this.DueDate.MinWidth = 10;
            this.DueDate.Name = "DueDate";
            this.DueDate.OptionsColumn.AllowEdit = false;
            this.DueDate.OptionsColumn.AllowFocus = false;
            this.DueDate.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.True;
            this.DueDate.OptionsColumn.AllowMove = false;
            this.DueDate.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.DueDate.OptionsColumn.FixedWidth = true;
            this.DueDate.OptionsColumn.ShowCaption = false;
            this.DueDate.OptionsColumn.ShowInCustomizationForm = false;
            this.DueDate.Width = 10;
            // 
            // StatusA
            // 
            this.StatusA.ColumnEdit = this.repositoryItemCheckEdit7;
            this.StatusA.FieldName = "Completed";
            this.StatusA.Name = "StatusA";
            this.StatusA.OptionsColumn.AllowEdit = false;
            this.StatusA.OptionsColumn.AllowMove = false;
            this.StatusA.OptionsColumn.FixedWidth = true;
            this.StatusA.OptionsColumn.ReadOnly = true;
            this.StatusA.OptionsColumn.ShowCaption = false;
            this.StatusA.Width = 20;
            // 
            // repositoryItemCheckEdit7
            // 
            this.repositoryItemCheckEdit7.AutoHeight = false;
            this.repositoryItemCheckEdit7.Name = "repositoryItemCheckEdit7";
            this.repositoryItemCheckEdit7.NullStyle = DevExpress.XtraEditors.Controls.StyleIndeterminate.Unchecked;
            this.repositoryItemCheckEdit7.CheckedChanged += new System.EventHandler(this.CheckEdit_CheckedChanged);
            this.repositoryItemCheckEdit7.KeyDown += new System.Windows.Forms.KeyEventHandler(this.repositoryItemCheckEdit7_KeyDown);
            this.repositoryItemCheckEdit7.Enter += new System.EventHandler(this.repositoryItemCheckEdit1_Enter);
            // 
            // Rank
            // 
            this.Rank.Caption = "A1";
            this.Rank.ColumnEdit = this.repositoryItemTextEdit38;
            this.Rank.FieldName = "Rank";
            this.Rank.Name = "Rank";
            this.Rank.OptionsColumn.AllowMove = false;
            this.Rank.OptionsColumn.AllowSize = false;
            this.Rank.OptionsColumn.FixedWidth = true;
            this.Rank.OptionsColumn.ShowInCustomizationForm = false;
            this.Rank.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.Rank.Visible = true;
            this.Rank.VisibleIndex = 1;
            this.Rank.Width = 37;
            // 
            // repositoryItemTextEdit38
            // 
            this.repositoryItemTextEdit38.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.repositoryItemTextEdit38.MaxLength = 3;
            this.repositoryItemTextEdit38.Name = "repositoryItemTextEdit38";
            this.repositoryItemTextEdit38.MouseUp += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseUp);
            this.repositoryItemTextEdit38.MouseEnter += new System.EventHandler(this.grid_repositoryItemTextEdit_MouseEnter);
            this.repositoryItemTextEdit38.MouseMove += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseMove);
            this.repositoryItemTextEdit38.MouseLeave += new System.EventHandler(this.TextRank_MouseLeave);
            this.repositoryItemTextEdit38.Leave += new System.EventHandler(this.TextRank_Leave);
            // 
            // Subject
            // 
            this.Subject.AppearanceHeader.Options.UseTextOptions = true;
            this.Subject.Caption = "Subject";
            this.Subject.ColumnEdit = this.repositoryItemTextEdit39;
            this.Subject.FieldName = "Subject";
            this.Subject.Name = "Subject";
            this.Subject.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.Subject.OptionsColumn.AllowIncrementalSearch = false;
            this.Subject.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
            this.Subject.OptionsColumn.AllowMove = false;
            this.Subject.OptionsFilter.AllowAutoFilter = false;
            this.Subject.OptionsFilter.AllowFilter = false;
            this.Subject.Visible = true;
            this.Subject.VisibleIndex = 2;
            this.Subject.Width = 275;
            // 
            // repositoryItemTextEdit39
            // 
            this.repositoryItemTextEdit39.AutoHeight = false;
            this.repositoryItemTextEdit39.Name = "repositoryItemTextEdit39";
            this.repositoryItemTextEdit39.MouseUp += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseUp);
            this.repositoryItemTextEdit39.MouseEnter += new System.EventHandler(this.grid_repositoryItemTextEdit_MouseEnter);
            this.repositoryItemTextEdit39.MouseMove += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseMove);
            this.repositoryItemTextEdit39.MouseLeave += new System.EventHandler(this.TextSubject_MouseLeave);
            this.repositoryItemTextEdit39.Leave += new System.EventHandler(this.TextSubject_Leave);
            // 
            // Status
            // 
            this.Status.Caption = "Status";
            this.Status.FieldName = "Status";
            this.Status.Name = "Status";
            this.Status.OptionsColumn.AllowEdit = false;
            this.Status.OptionsColumn.AllowFocus = false;
            this.Status.OptionsColumn.AllowSize = false;
            this.Status.OptionsColumn.FixedWidth = true;
            this.Status.OptionsColumn.ReadOnly = true;
            this.Status.Width = 41;
            // 
            // EntryID
            // 
            this.EntryID.Caption = "EntryID";
            this.EntryID.FieldName = "EntryID";
            this.EntryID.Name = "EntryID";
            this.EntryID.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.EntryID.OptionsColumn.AllowIncrementalSearch = false;
            this.EntryID.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
            this.EntryID.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.EntryID.OptionsFilter.AllowAutoFilter = false;
            this.EntryID.OptionsFilter.AllowFilter = false;
            this.EntryID.OptionsFilter.ImmediateUpdateAutoFilter = false;
            this.EntryID.Width = 55;
            // 
            // colCheckBox
            // 
            this.colCheckBox.Caption = "check";
            this.colCheckBox.Name = "colCheckBox";
            this.colCheckBox.OptionsColumn.AllowEdit = false;
            this.colCheckBox.OptionsColumn.AllowMove = false;
            this.colCheckBox.OptionsColumn.AllowSize = false;
            this.colCheckBox.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.colCheckBox.OptionsColumn.FixedWidth = true;
            this.colCheckBox.OptionsColumn.ReadOnly = true;
            this.colCheckBox.OptionsColumn.ShowCaption = false;
            this.colCheckBox.Visible = true;
            this.colCheckBox.VisibleIndex = 0;
            this.colCheckBox.Width = 20;
            // 
            // gridControlWed
            // 
            this.gridControlWed.AllowDrop = true;
            this.gridControlWed.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.gridControlWed.EmbeddedNavigator.Name = "";
            this.gridControlWed.Location = new System.Drawing.Point(419, 1);
            this.gridControlWed.MainView = this.gridViewWed;
            this.gridControlWed.Name = "gridControlWed";
            this.gridControlWed.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemTextEdit3,
            this.repositoryItemTextEdit4,
            this.repositoryItemCheckEdit2});
            this.gridControlWed.Size = new System.Drawing.Size(85, 502);
            this.gridControlWed.TabIndex = 40;
            this.gridControlWed.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewWed});
            this.gridControlWed.Leave += new System.EventHandler(this.gridControl_Leave);
            this.gridControlWed.DragEnter += new System.Windows.Forms.DragEventHandler(this._Grid_DragEnter);
            this.gridControlWed.DragDrop += new System.Windows.Forms.DragEventHandler(this.grid_DragDrop);
            this.gridControlWed.MouseMove += new System.Windows.Forms.MouseEventHandler(this.grid_MouseMove);
            this.gridControlWed.KeyUp += new System.Windows.Forms.KeyEventHandler(this.gridControl_KeyUp);
            this.gridControlWed.MouseDown += new System.Windows.Forms.MouseEventHandler(this._Grid_MouseDown);
            this.gridControlWed.DragOver += new System.Windows.Forms.DragEventHandler(this.grid_DragOver);
            this.gridControlWed.Click += new System.EventHandler(this.gridControl_Click);
            this.gridControlWed.EditorKeyUp += new System.Windows.Forms.KeyEventHandler(this.grid_EditorKeyUp);
            // 
            // gridViewWed
            // 
            this.gridViewWed.Appearance.FocusedRow.BackColor = System.Drawing.Color.White;
            this.gridViewWed.Appearance.FocusedRow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(218)))), ((int)(((byte)(151)))));
            this.gridViewWed.Appearance.FocusedRow.ForeColor = System.Drawing.Color.Black;
            this.gridViewWed.Appearance.FocusedRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.gridViewWed.Appearance.FocusedRow.Options.UseBackColor = true;
            this.gridViewWed.Appearance.FocusedRow.Options.UseForeColor = true;
            this.gridViewWed.Appearance.HideSelectionRow.BackColor = System.Drawing.Color.White;
            this.gridViewWed.Appearance.HideSelectionRow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(233)))), ((int)(((byte)(193)))));
            this.gridViewWed.Appearance.HideSelectionRow.ForeColor = System.Drawing.Color.Black;
            this.gridViewWed.Appearance.HideSelectionRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.gridViewWed.Appearance.HideSelectionRow.Options.UseBackColor = true;
            this.gridViewWed.Appearance.HideSelectionRow.Options.UseForeColor = true;
            this.gridViewWed.Appearance.SelectedRow.BackColor = System.Drawing.Color.White;
            this.gridViewWed.Appearance.SelectedRow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(218)))), ((int)(((byte)(151)))));
            this.gridViewWed.Appearance.SelectedRow.ForeColor = System.Drawing.Color.Black;
            this.gridViewWed.Appearance.SelectedRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.gridViewWed.Appearance.SelectedRow.Options.UseBackColor = true;
            this.gridViewWed.Appearance.SelectedRow.Options.UseForeColor = true;
            this.gridViewWed.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.HotFlat;
            this.gridViewWed.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumn8,
            this.gridColumn9,
            this.gridColumn10,
            this.gridColumn11,
            this.gridColumn12,
            this.gridColumn13,
            this.gridColumn14,
            this.gridColumn39});
            this.gridViewWed.DetailTabHeaderLocation = DevExpress.XtraTab.TabHeaderLocation.Right;
            this.gridViewWed.GridControl = this.gridControlWed;
            this.gridViewWed.HorzScrollVisibility = DevExpress.XtraGrid.Views.Base.ScrollVisibility.Always;
            this.gridViewWed.Name = "gridViewWed";
            this.gridViewWed.NewItemRowText = "Click here to add new Daily Task";
            this.gridViewWed.OptionsBehavior.AutoUpdateTotalSummary = false;
            this.gridViewWed.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseDown;
            this.gridViewWed.OptionsBehavior.KeepGroupExpandedOnSorting = false;
            this.gridViewWed.OptionsCustomization.AllowFilter = false;
            this.gridViewWed.OptionsCustomization.AllowGroup = false;
            this.gridViewWed.OptionsHint.ShowCellHints = false;
            this.gridViewWed.OptionsHint.ShowColumnHeaderHints = false;
            this.gridViewWed.OptionsLayout.Columns.RemoveOldColumns = false;
            this.gridViewWed.OptionsLayout.Columns.StoreAppearance = true;
            this.gridViewWed.OptionsLayout.StoreAllOptions = true;
            this.gridViewWed.OptionsLayout.StoreAppearance = true;
            this.gridViewWed.OptionsMenu.EnableColumnMenu = false;
            this.gridViewWed.OptionsMenu.EnableFooterMenu = false;
            this.gridViewWed.OptionsMenu.EnableGroupPanelMenu = false;
            this.gridViewWed.OptionsNavigation.AutoFocusNewRow = true;
            this.gridViewWed.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridViewWed.OptionsSelection.EnableAppearanceHideSelection = false;
            this.gridViewWed.OptionsSelection.MultiSelect = true;
            this.gridViewWed.OptionsSelection.UseIndicatorForSelection = false;
            this.gridViewWed.OptionsView.ColumnAutoWidth = false;
            this.gridViewWed.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Top;
            this.gridViewWed.OptionsView.ShowDetailButtons = false;
            this.gridViewWed.OptionsView.ShowGroupPanel = false;
            this.gridViewWed.OptionsView.ShowIndicator = false;
            this.gridViewWed.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
            new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.gridColumn11, DevExpress.Data.ColumnSortOrder.Ascending)});
            this.gridViewWed.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.gridViewWed_FocusedRowChanged);
            this.gridViewWed.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.gridView_ShowingEditor);
            this.gridViewWed.InitNewRow += new DevExpress.XtraGrid.Views.Grid.InitNewRowEventHandler(this.gridView_InitNewRow);
            this.gridViewWed.LostFocus += new System.EventHandler(this.gridView_LostFocus);
            this.gridViewWed.CustomColumnSort += new DevExpress.XtraGrid.Views.Base.CustomColumnSortEventHandler(this.CustomColumnSort);
            this.gridViewWed.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gridViewWed_MouseUp);
            this.gridViewWed.RowStyle += new DevExpress.XtraGrid.Views.Grid.RowStyleEventHandler(this._GridView_rowStyle);
            this.gridViewWed.RowUpdated += new DevExpress.XtraGrid.Views.Base.RowObjectEventHandler(this._GridView_RowUpdated);
            this.gridViewWed.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.gridViewWed_CustomDrawCell);
            this.gridViewWed.HiddenEditor += new System.EventHandler(this.gridView_HiddenEditor);
            this.gridViewWed.CustomRowCellEditForEditing += new DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventHandler(this.grid_CustomRowCellEditForEditing);
            // 
            // gridColumn8
            // 
            this.gridColumn8.FieldName = "IsCompleted";
            this.gridColumn8.MinWidth = 10;
            this.gridColumn8.Name = "gridColumn8";
            this.gridColumn8.OptionsColumn.AllowEdit = false;
            this.gridColumn8.OptionsColumn.AllowFocus = false;
            this.gridColumn8.OptionsColumn.AllowMove = false;
            this.gridColumn8.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn8.OptionsColumn.FixedWidth = true;
            this.gridColumn8.OptionsColumn.ShowInCustomizationForm = false;
            this.gridColumn8.Width = 42;
            // 
            // gridColumn9
            // 
            this.gridColumn9.Caption = "DueDate";
            this.gridColumn9.FieldName = "DueDate";
            this.gridColumn9.MinWidth = 10;
            this.gridColumn9.Name = "gridColumn9";
            this.gridColumn9.OptionsColumn.AllowEdit = false;
            this.gridColumn9.OptionsColumn.AllowFocus = false;
            this.gridColumn9.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.True;
            this.gridColumn9.OptionsColumn.AllowMove = false;
            this.gridColumn9.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn9.OptionsColumn.FixedWidth = true;
            this.gridColumn9.OptionsColumn.ShowCaption = false;
            this.gridColumn9.OptionsColumn.ShowInCustomizationForm = false;
            this.gridColumn9.Width = 10;
            // 
            // gridColumn10
            // 
            this.gridColumn10.ColumnEdit = this.repositoryItemCheckEdit2;
            this.gridColumn10.FieldName = "Completed";
            this.gridColumn10.Name = "gridColumn10";
            this.gridColumn10.OptionsColumn.AllowMove = false;
            this.gridColumn10.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn10.OptionsColumn.FixedWidth = true;
            this.gridColumn10.Width = 25;
            // 
            // repositoryItemCheckEdit2
            // 
            this.repositoryItemCheckEdit2.AutoHeight = false;
            this.repositoryItemCheckEdit2.Name = "repositoryItemCheckEdit2";
            this.repositoryItemCheckEdit2.NullStyle = DevExpress.XtraEditors.Controls.StyleIndeterminate.Unchecked;
            this.repositoryItemCheckEdit2.CheckedChanged += new System.EventHandler(this.CheckEdit_CheckedChanged);
            this.repositoryItemCheckEdit2.Enter += new System.EventHandler(this.repositoryItemCheckEdit1_Enter);
            // 
            // gridColumn11
            // 
            this.gridColumn11.Caption = "A1";
            this.gridColumn11.ColumnEdit = this.repositoryItemTextEdit3;
            this.gridColumn11.FieldName = "Rank";
            this.gridColumn11.Name = "gridColumn11";
            this.gridColumn11.OptionsColumn.AllowMove = false;
            this.gridColumn11.OptionsColumn.AllowSize = false;
            this.gridColumn11.OptionsColumn.FixedWidth = true;
            this.gridColumn11.OptionsColumn.ShowInCustomizationForm = false;
            this.gridColumn11.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gridColumn11.Visible = true;
            this.gridColumn11.VisibleIndex = 1;
            this.gridColumn11.Width = 37;
            // 
            // repositoryItemTextEdit3
            // 
            this.repositoryItemTextEdit3.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.repositoryItemTextEdit3.MaxLength = 3;
            this.repositoryItemTextEdit3.Name = "repositoryItemTextEdit3";
            this.repositoryItemTextEdit3.MouseUp += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseUp);
            this.repositoryItemTextEdit3.MouseEnter += new System.EventHandler(this.grid_repositoryItemTextEdit_MouseEnter);
            this.repositoryItemTextEdit3.MouseMove += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseMove);
            this.repositoryItemTextEdit3.MouseLeave += new System.EventHandler(this.TextRank_MouseLeave);
            this.repositoryItemTextEdit3.Leave += new System.EventHandler(this.TextRank_Leave);
            // 
            // gridColumn12
            // 
            this.gridColumn12.AppearanceHeader.Options.UseTextOptions = true;
            this.gridColumn12.Caption = "Subject";
            this.gridColumn12.ColumnEdit = this.repositoryItemTextEdit4;
            this.gridColumn12.FieldName = "Subject";
            this.gridColumn12.Name = "gridColumn12";
            this.gridColumn12.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn12.OptionsColumn.AllowIncrementalSearch = false;
            this.gridColumn12.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn12.OptionsColumn.AllowMove = false;
            this.gridColumn12.OptionsFilter.AllowAutoFilter = false;
            this.gridColumn12.OptionsFilter.AllowFilter = false;
            this.gridColumn12.Visible = true;
            this.gridColumn12.VisibleIndex = 2;
            this.gridColumn12.Width = 275;
            // 
            // repositoryItemTextEdit4
            // 
            this.repositoryItemTextEdit4.AutoHeight = false;
            this.repositoryItemTextEdit4.Name = "repositoryItemTextEdit4";
            this.repositoryItemTextEdit4.MouseUp += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseUp);
            this.repositoryItemTextEdit4.MouseEnter += new System.EventHandler(this.grid_repositoryItemTextEdit_MouseEnter);
            this.repositoryItemTextEdit4.MouseMove += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseMove);
            this.repositoryItemTextEdit4.MouseLeave += new System.EventHandler(this.TextSubject_MouseLeave);
            this.repositoryItemTextEdit4.Leave += new System.EventHandler(this.TextSubject_Leave);
            // 
            // gridColumn13
            // 
            this.gridColumn13.Caption = "Status";
            this.gridColumn13.FieldName = "Status";
            this.gridColumn13.Name = "gridColumn13";
            this.gridColumn13.OptionsColumn.AllowEdit = false;
            this.gridColumn13.OptionsColumn.AllowFocus = false;
            this.gridColumn13.OptionsColumn.AllowSize = false;
            this.gridColumn13.OptionsColumn.FixedWidth = true;
            this.gridColumn13.OptionsColumn.ReadOnly = true;
            this.gridColumn13.Width = 41;
            // 
            // gridColumn14
            // 
            this.gridColumn14.Caption = "EntryID";
            this.gridColumn14.FieldName = "EntryID";
            this.gridColumn14.Name = "gridColumn14";
            this.gridColumn14.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn14.OptionsColumn.AllowIncrementalSearch = false;
            this.gridColumn14.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn14.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn14.OptionsFilter.AllowAutoFilter = false;
            this.gridColumn14.OptionsFilter.AllowFilter = false;
            this.gridColumn14.OptionsFilter.ImmediateUpdateAutoFilter = false;
            this.gridColumn14.Width = 55;
            // 
            // gridColumn39
            // 
            this.gridColumn39.Caption = "check";
            this.gridColumn39.Name = "gridColumn39";
            this.gridColumn39.OptionsColumn.AllowEdit = false;
            this.gridColumn39.OptionsColumn.AllowMove = false;
            this.gridColumn39.OptionsColumn.AllowSize = false;
            this.gridColumn39.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn39.OptionsColumn.FixedWidth = true;
            this.gridColumn39.OptionsColumn.ReadOnly = true;
            this.gridColumn39.OptionsColumn.ShowCaption = false;
            this.gridColumn39.Visible = true;
            this.gridColumn39.VisibleIndex = 0;
            this.gridColumn39.Width = 20;
            // 
            // gridControlTue
            // 
            this.gridControlTue.AllowDrop = true;
            this.gridControlTue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.gridControlTue.EmbeddedNavigator.Name = "";
            this.gridControlTue.Location = new System.Drawing.Point(299, 1);
            this.gridControlTue.MainView = this.gridViewTue;
            this.gridControlTue.Name = "gridControlTue";
            this.gridControlTue.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemTextEdit5,
            this.repositoryItemTextEdit6,
            this.repositoryItemCheckEdit3});
            this.gridControlTue.Size = new System.Drawing.Size(104, 502);
            this.gridControlTue.TabIndex = 39;
            this.gridControlTue.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewTue});
            this.gridControlTue.Leave += new System.EventHandler(this.gridControl_Leave);
            this.gridControlTue.DragEnter += new System.Windows.Forms.DragEventHandler(this._Grid_DragEnter);
            this.gridControlTue.DragDrop += new System.Windows.Forms.DragEventHandler(this.grid_DragDrop);
            this.gridControlTue.MouseMove += new System.Windows.Forms.MouseEventHandler(this.grid_MouseMove);
            this.gridControlTue.KeyUp += new System.Windows.Forms.KeyEventHandler(this.gridControl_KeyUp);
            this.gridControlTue.MouseDown += new System.Windows.Forms.MouseEventHandler(this._Grid_MouseDown);
            this.gridControlTue.DragOver += new System.Windows.Forms.DragEventHandler(this.grid_DragOver);
            this.gridControlTue.Click += new System.EventHandler(this.gridControl_Click);
            this.gridControlTue.EditorKeyUp += new System.Windows.Forms.KeyEventHandler(this.grid_EditorKeyUp);
            // 
            // gridViewTue
            // 
            this.gridViewTue.Appearance.FocusedRow.BackColor = System.Drawing.Color.White;
            this.gridViewTue.Appearance.FocusedRow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(218)))), ((int)(((byte)(151)))));
            this.gridViewTue.Appearance.FocusedRow.ForeColor = System.Drawing.Color.Black;
            this.gridViewTue.Appearance.FocusedRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.gridViewTue.Appearance.FocusedRow.Options.UseBackColor = true;
            this.gridViewTue.Appearance.FocusedRow.Options.UseForeColor = true;
            this.gridViewTue.Appearance.HideSelectionRow.BackColor = System.Drawing.Color.White;
            this.gridViewTue.Appearance.HideSelectionRow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(233)))), ((int)(((byte)(193)))));
            this.gridViewTue.Appearance.HideSelectionRow.ForeColor = System.Drawing.Color.Black;
            this.gridViewTue.Appearance.HideSelectionRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.gridViewTue.Appearance.HideSelectionRow.Options.UseBackColor = true;
            this.gridViewTue.Appearance.HideSelectionRow.Options.UseForeColor = true;
            this.gridViewTue.Appearance.SelectedRow.BackColor = System.Drawing.Color.White;
            this.gridViewTue.Appearance.SelectedRow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(218)))), ((int)(((byte)(151)))));
            this.gridViewTue.Appearance.SelectedRow.ForeColor = System.Drawing.Color.Black;
            this.gridViewTue.Appearance.SelectedRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.gridViewTue.Appearance.SelectedRow.Options.UseBackColor = true;
            this.gridViewTue.Appearance.SelectedRow.Options.UseForeColor = true;
            this.gridViewTue.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.HotFlat;
            this.gridViewTue.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumn15,
            this.gridColumn16,
            this.gridColumn17,
            this.gridColumn18,
            this.gridColumn19,
            this.gridColumn20,
            this.gridColumn21,
            this.gridColumn38});
            this.gridViewTue.DetailTabHeaderLocation = DevExpress.XtraTab.TabHeaderLocation.Right;
            this.gridViewTue.GridControl = this.gridControlTue;
            this.gridViewTue.HorzScrollVisibility = DevExpress.XtraGrid.Views.Base.ScrollVisibility.Always;
            this.gridViewTue.Name = "gridViewTue";
            this.gridViewTue.NewItemRowText = "Click here to add new Daily Task";
            this.gridViewTue.OptionsBehavior.AutoUpdateTotalSummary = false;
            this.gridViewTue.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseUp;
            this.gridViewTue.OptionsBehavior.KeepGroupExpandedOnSorting = false;
            this.gridViewTue.OptionsCustomization.AllowFilter = false;
            this.gridViewTue.OptionsCustomization.AllowGroup = false;
            this.gridViewTue.OptionsHint.ShowCellHints = false;
            this.gridViewTue.OptionsHint.ShowColumnHeaderHints = false;
            this.gridViewTue.OptionsLayout.Columns.RemoveOldColumns = false;
            this.gridViewTue.OptionsLayout.Columns.StoreAppearance = true;
            this.gridViewTue.OptionsLayout.StoreAllOptions = true;
            this.gridViewTue.OptionsLayout.StoreAppearance = true;
            this.gridViewTue.OptionsMenu.EnableColumnMenu = false;
            this.gridViewTue.OptionsMenu.EnableFooterMenu = false;
            this.gridViewTue.OptionsMenu.EnableGroupPanelMenu = false;
            this.gridViewTue.OptionsNavigation.AutoFocusNewRow = true;
            this.gridViewTue.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridViewTue.OptionsSelection.EnableAppearanceHideSelection = false;
            this.gridViewTue.OptionsSelection.MultiSelect = true;
            this.gridViewTue.OptionsSelection.UseIndicatorForSelection = false;
            this.gridViewTue.OptionsView.ColumnAutoWidth = false;
            this.gridViewTue.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Top;
            this.gridViewTue.OptionsView.ShowDetailButtons = false;
            this.gridViewTue.OptionsView.ShowGroupPanel = false;
            this.gridViewTue.OptionsView.ShowIndicator = false;
            this.gridViewTue.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
            new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.gridColumn18, DevExpress.Data.ColumnSortOrder.Ascending)});
            this.gridViewTue.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.gridViewTue_FocusedRowChanged);
            this.gridViewTue.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.gridView_ShowingEditor);
            this.gridViewTue.InitNewRow += new DevExpress.XtraGrid.Views.Grid.InitNewRowEventHandler(this.gridView_InitNewRow);
            this.gridViewTue.LostFocus += new System.EventHandler(this.gridView_LostFocus);
            this.gridViewTue.CustomColumnSort += new DevExpress.XtraGrid.Views.Base.CustomColumnSortEventHandler(this.CustomColumnSort);
            this.gridViewTue.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gridViewTue_MouseUp);
            this.gridViewTue.RowStyle += new DevExpress.XtraGrid.Views.Grid.RowStyleEventHandler(this._GridView_rowStyle);
            this.gridViewTue.RowUpdated += new DevExpress.XtraGrid.Views.Base.RowObjectEventHandler(this._GridView_RowUpdated);
            this.gridViewTue.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.gridViewTue_CustomDrawCell);
            this.gridViewTue.HiddenEditor += new System.EventHandler(this.gridView_HiddenEditor);
            this.gridViewTue.CustomRowCellEditForEditing += new DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventHandler(this.grid_CustomRowCellEditForEditing);
            // 
            // gridColumn15
            // 
            this.gridColumn15.FieldName = "IsCompleted";
            this.gridColumn15.MinWidth = 10;
            this.gridColumn15.Name = "gridColumn15";
            this.gridColumn15.OptionsColumn.AllowEdit = false;
            this.gridColumn15.OptionsColumn.AllowFocus = false;
            this.gridColumn15.OptionsColumn.AllowMove = false;
            this.gridColumn15.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn15.OptionsColumn.FixedWidth = true;
            this.gridColumn15.OptionsColumn.ShowInCustomizationForm = false;
            this.gridColumn15.Width = 42;
            // 
            // gridColumn16
            // 
            this.gridColumn16.Caption = "DueDate";
            this.gridColumn16.FieldName = "DueDate";
            this.gridColumn16.MinWidth = 10;
            this.gridColumn16.Name = "gridColumn16";
            this.gridColumn16.OptionsColumn.AllowEdit = false;
            this.gridColumn16.OptionsColumn.AllowFocus = false;
            this.gridColumn16.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.True;
            this.gridColumn16.OptionsColumn.AllowMove = false;
            this.gridColumn16.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn16.OptionsColumn.FixedWidth = true;
            this.gridColumn16.OptionsColumn.ShowCaption = false;
            this.gridColumn16.OptionsColumn.ShowInCustomizationForm = false;
            this.gridColumn16.Width = 10;
            // 
            // gridColumn17
            // 
            this.gridColumn17.ColumnEdit = this.repositoryItemCheckEdit3;
            this.gridColumn17.FieldName = "Completed";
            this.gridColumn17.Name = "gridColumn17";
            this.gridColumn17.OptionsColumn.AllowMove = false;
            this.gridColumn17.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn17.OptionsColumn.FixedWidth = true;
            this.gridColumn17.Width = 20;
            // 
            // repositoryItemCheckEdit3
            // 
            this.repositoryItemCheckEdit3.AutoHeight = false;
            this.repositoryItemCheckEdit3.Name = "repositoryItemCheckEdit3";
            this.repositoryItemCheckEdit3.NullStyle = DevExpress.XtraEditors.Controls.StyleIndeterminate.Unchecked;
            this.repositoryItemCheckEdit3.ValueGrayed = false;
            this.repositoryItemCheckEdit3.CheckedChanged += new System.EventHandler(this.CheckEdit_CheckedChanged);
            this.repositoryItemCheckEdit3.Enter += new System.EventHandler(this.repositoryItemCheckEdit1_Enter);
            // 
            // gridColumn18
            // 
            this.gridColumn18.Caption = "A1";
            this.gridColumn18.ColumnEdit = this.repositoryItemTextEdit5;
            this.gridColumn18.FieldName = "Rank";
            this.gridColumn18.Name = "gridColumn18";
            this.gridColumn18.OptionsColumn.AllowMove = false;
            this.gridColumn18.OptionsColumn.AllowSize = false;
            this.gridColumn18.OptionsColumn.FixedWidth = true;
            this.gridColumn18.OptionsColumn.ShowInCustomizationForm = false;
            this.gridColumn18.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gridColumn18.Visible = true;
            this.gridColumn18.VisibleIndex = 1;
            this.gridColumn18.Width = 37;
            // 
            // repositoryItemTextEdit5
            // 
            this.repositoryItemTextEdit5.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.repositoryItemTextEdit5.MaxLength = 3;
            this.repositoryItemTextEdit5.Name = "repositoryItemTextEdit5";
            this.repositoryItemTextEdit5.MouseUp += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseUp);
            this.repositoryItemTextEdit5.MouseEnter += new System.EventHandler(this.grid_repositoryItemTextEdit_MouseEnter);
            this.repositoryItemTextEdit5.MouseMove += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseMove);
            this.repositoryItemTextEdit5.MouseLeave += new System.EventHandler(this.TextRank_MouseLeave);
            this.repositoryItemTextEdit5.Leave += new System.EventHandler(this.TextRank_Leave);
            // 
            // gridColumn19
            // 
            this.gridColumn19.AppearanceHeader.Options.UseTextOptions = true;
            this.gridColumn19.Caption = "Subject";
            this.gridColumn19.ColumnEdit = this.repositoryItemTextEdit6;
            this.gridColumn19.FieldName = "Subject";
            this.gridColumn19.Name = "gridColumn19";
            this.gridColumn19.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn19.OptionsColumn.AllowIncrementalSearch = false;
            this.gridColumn19.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn19.OptionsColumn.AllowMove = false;
            this.gridColumn19.OptionsFilter.AllowAutoFilter = false;
            this.gridColumn19.OptionsFilter.AllowFilter = false;
            this.gridColumn19.Visible = true;
            this.gridColumn19.VisibleIndex = 2;
            this.gridColumn19.Width = 275;
            // 
            // repositoryItemTextEdit6
            // 
            this.repositoryItemTextEdit6.AutoHeight = false;
            this.repositoryItemTextEdit6.Name = "repositoryItemTextEdit6";
            this.repositoryItemTextEdit6.MouseUp += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseUp);
            this.repositoryItemTextEdit6.MouseEnter += new System.EventHandler(this.grid_repositoryItemTextEdit_MouseEnter);
            this.repositoryItemTextEdit6.MouseMove += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseMove);
            this.repositoryItemTextEdit6.MouseLeave += new System.EventHandler(this.TextSubject_MouseLeave);
            this.repositoryItemTextEdit6.Leave += new System.EventHandler(this.TextSubject_Leave);
            // 
            // gridColumn20
            // 
            this.gridColumn20.Caption = "Status";
            this.gridColumn20.FieldName = "Status";
            this.gridColumn20.Name = "gridColumn20";
            this.gridColumn20.OptionsColumn.AllowEdit = false;
            this.gridColumn20.OptionsColumn.AllowFocus = false;
            this.gridColumn20.OptionsColumn.AllowSize = false;
            this.gridColumn20.OptionsColumn.FixedWidth = true;
            this.gridColumn20.OptionsColumn.ReadOnly = true;
            this.gridColumn20.Width = 41;
            // 
            // gridColumn21
            // 
            this.gridColumn21.Caption = "EntryID";
            this.gridColumn21.FieldName = "EntryID";
            this.gridColumn21.Name = "gridColumn21";
            this.gridColumn21.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn21.OptionsColumn.AllowIncrementalSearch = false;
            this.gridColumn21.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn21.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn21.OptionsFilter.AllowAutoFilter = false;
            this.gridColumn21.OptionsFilter.AllowFilter = false;
            this.gridColumn21.OptionsFilter.ImmediateUpdateAutoFilter = false;
            this.gridColumn21.Width = 55;
            // 
            // gridColumn38
            // 
            this.gridColumn38.Caption = "check";
            this.gridColumn38.Name = "gridColumn38";
            this.gridColumn38.OptionsColumn.AllowEdit = false;
            this.gridColumn38.OptionsColumn.AllowMove = false;
            this.gridColumn38.OptionsColumn.AllowSize = false;
            this.gridColumn38.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn38.OptionsColumn.FixedWidth = true;
            this.gridColumn38.OptionsColumn.ReadOnly = true;
            this.gridColumn38.OptionsColumn.ShowCaption = false;
            this.gridColumn38.Visible = true;
            this.gridColumn38.VisibleIndex = 0;
            this.gridColumn38.Width = 20;
            // 
            // gridControlFri
            // 
            this.gridControlFri.AllowDrop = true;
            this.gridControlFri.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.gridControlFri.EmbeddedNavigator.Name = "";
            this.gridControlFri.Location = new System.Drawing.Point(614, 1);
            this.gridControlFri.MainView = this.gridViewFri;
            this.gridControlFri.Name = "gridControlFri";
            this.gridControlFri.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemTextEdit7,
            this.repositoryItemTextEdit8,
            this.repositoryItemCheckEdit4});
            this.gridControlFri.Size = new System.Drawing.Size(75, 502);
            this.gridControlFri.TabIndex = 42;
            this.gridControlFri.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewFri});
            this.gridControlFri.Leave += new System.EventHandler(this.gridControl_Leave);
            this.gridControlFri.DragEnter += new System.Windows.Forms.DragEventHandler(this._Grid_DragEnter);
            this.gridControlFri.DragDrop += new System.Windows.Forms.DragEventHandler(this.grid_DragDrop);
            this.gridControlFri.MouseMove += new System.Windows.Forms.MouseEventHandler(this.grid_MouseMove);
            this.gridControlFri.KeyUp += new System.Windows.Forms.KeyEventHandler(this.gridControl_KeyUp);
            this.gridControlFri.MouseDown += new System.Windows.Forms.MouseEventHandler(this._Grid_MouseDown);
            this.gridControlFri.DragOver += new System.Windows.Forms.DragEventHandler(this.grid_DragOver);
            this.gridControlFri.Click += new System.EventHandler(this.gridControl_Click);
            this.gridControlFri.EditorKeyUp += new System.Windows.Forms.KeyEventHandler(this.grid_EditorKeyUp);
            // 
            // gridViewFri
            // 
            this.gridViewFri.Appearance.ColumnFilterButton.BackColor = System.Drawing.Color.White;
            this.gridViewFri.Appearance.ColumnFilterButton.ForeColor = System.Drawing.Color.Black;
            this.gridViewFri.Appearance.ColumnFilterButton.Options.UseBackColor = true;
            this.gridViewFri.Appearance.ColumnFilterButton.Options.UseForeColor = true;
            this.gridViewFri.Appearance.FocusedRow.BackColor = System.Drawing.Color.White;
            this.gridViewFri.Appearance.FocusedRow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(218)))), ((int)(((byte)(151)))));
            this.gridViewFri.Appearance.FocusedRow.ForeColor = System.Drawing.Color.Black;
            this.gridViewFri.Appearance.FocusedRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.gridViewFri.Appearance.FocusedRow.Options.UseBackColor = true;
            this.gridViewFri.Appearance.FocusedRow.Options.UseForeColor = true;
            this.gridViewFri.Appearance.HideSelectionRow.BackColor = System.Drawing.Color.White;
            this.gridViewFri.Appearance.HideSelectionRow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(233)))), ((int)(((byte)(193)))));
            this.gridViewFri.Appearance.HideSelectionRow.ForeColor = System.Drawing.Color.Black;
            this.gridViewFri.Appearance.HideSelectionRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.gridViewFri.Appearance.HideSelectionRow.Options.UseBackColor = true;
            this.gridViewFri.Appearance.HideSelectionRow.Options.UseForeColor = true;
            this.gridViewFri.Appearance.SelectedRow.BackColor = System.Drawing.Color.White;
            this.gridViewFri.Appearance.SelectedRow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(218)))), ((int)(((byte)(151)))));
            this.gridViewFri.Appearance.SelectedRow.ForeColor = System.Drawing.Color.Black;
            this.gridViewFri.Appearance.SelectedRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.gridViewFri.Appearance.SelectedRow.Options.UseBackColor = true;
            this.gridViewFri.Appearance.SelectedRow.Options.UseForeColor = true;
            this.gridViewFri.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.HotFlat;
            this.gridViewFri.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumn22,
            this.gridColumn23,
            this.gridColumn24,
            this.gridColumn25,
            this.gridColumn26,
            this.gridColumn27,
            this.gridColumn28,
            this.gridColumn41});
            this.gridViewFri.DetailTabHeaderLocation = DevExpress.XtraTab.TabHeaderLocation.Right;
            this.gridViewFri.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.gridViewFri.GridControl = this.gridControlFri;
            this.gridViewFri.HorzScrollVisibility = DevExpress.XtraGrid.Views.Base.ScrollVisibility.Always;
            this.gridViewFri.Name = "gridViewFri";
            this.gridViewFri.NewItemRowText = "Click here to add a new Daily Task";
            this.gridViewFri.OptionsBehavior.AutoUpdateTotalSummary = false;
            this.gridViewFri.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseDown;
            this.gridViewFri.OptionsBehavior.KeepGroupExpandedOnSorting = false;
            this.gridViewFri.OptionsCustomization.AllowFilter = false;
            this.gridViewFri.OptionsCustomization.AllowGroup = false;
            this.gridViewFri.OptionsHint.ShowCellHints = false;
            this.gridViewFri.OptionsHint.ShowColumnHeaderHints = false;
            this.gridViewFri.OptionsLayout.Columns.RemoveOldColumns = false;
            this.gridViewFri.OptionsLayout.Columns.StoreAppearance = true;
            this.gridViewFri.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridViewFri.OptionsSelection.EnableAppearanceHideSelection = false;
            this.gridViewFri.OptionsSelection.MultiSelect = true;
            this.gridViewFri.OptionsSelection.UseIndicatorForSelection = false;
            this.gridViewFri.OptionsView.ColumnAutoWidth = false;
            this.gridViewFri.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Top;
            this.gridViewFri.OptionsView.ShowGroupPanel = false;
            this.gridViewFri.OptionsView.ShowIndicator = false;
            this.gridViewFri.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
            new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.gridColumn25, DevExpress.Data.ColumnSortOrder.Ascending)});
            this.gridViewFri.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.gridViewFri_FocusedRowChanged);
            this.gridViewFri.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.gridView_ShowingEditor);
            this.gridViewFri.InitNewRow += new DevExpress.XtraGrid.Views.Grid.InitNewRowEventHandler(this.gridView_InitNewRow);
            this.gridViewFri.LostFocus += new System.EventHandler(this.gridView_LostFocus);
            this.gridViewFri.CustomColumnSort += new DevExpress.XtraGrid.Views.Base.CustomColumnSortEventHandler(this.CustomColumnSort);
            this.gridViewFri.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gridViewFri_MouseUp);
            this.gridViewFri.RowStyle += new DevExpress.XtraGrid.Views.Grid.RowStyleEventHandler(this._GridView_rowStyle);
            this.gridViewFri.RowUpdated += new DevExpress.XtraGrid.Views.Base.RowObjectEventHandler(this._GridView_RowUpdated);
            this.gridViewFri.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.gridViewFri_CustomDrawCell);
            this.gridViewFri.HiddenEditor += new System.EventHandler(this.gridView_HiddenEditor);
            this.gridViewFri.CustomRowCellEditForEditing += new DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventHandler(this.grid_CustomRowCellEditForEditing);
            // 
            // gridColumn22
            // 
            this.gridColumn22.FieldName = "IsCompleted";
            this.gridColumn22.MinWidth = 10;
            this.gridColumn22.Name = "gridColumn22";
            this.gridColumn22.OptionsColumn.AllowEdit = false;
            this.gridColumn22.OptionsColumn.AllowMove = false;
            this.gridColumn22.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn22.OptionsColumn.FixedWidth = true;
            this.gridColumn22.OptionsColumn.ReadOnly = true;
            this.gridColumn22.OptionsColumn.ShowCaption = false;
            this.gridColumn22.OptionsColumn.ShowInCustomizationForm = false;
            this.gridColumn22.Width = 42;
            // 
            // gridColumn23
            // 
            this.gridColumn23.Caption = "DueDate";
            this.gridColumn23.FieldName = "DueDate";
            this.gridColumn23.MinWidth = 10;
            this.gridColumn23.Name = "gridColumn23";
            this.gridColumn23.OptionsColumn.AllowEdit = false;
            this.gridColumn23.OptionsColumn.AllowFocus = false;
            this.gridColumn23.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.True;
            this.gridColumn23.OptionsColumn.AllowMove = false;
            this.gridColumn23.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn23.OptionsColumn.FixedWidth = true;
            this.gridColumn23.OptionsColumn.ShowCaption = false;
            this.gridColumn23.OptionsColumn.ShowInCustomizationForm = false;
            this.gridColumn23.Width = 10;
            // 
            // gridColumn24
            // 
            this.gridColumn24.ColumnEdit = this.repositoryItemCheckEdit4;
            this.gridColumn24.FieldName = "Completed";
            this.gridColumn24.Name = "gridColumn24";
            this.gridColumn24.OptionsColumn.AllowMove = false;
            this.gridColumn24.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn24.OptionsColumn.FixedWidth = true;
            this.gridColumn24.Width = 20;
            // 
            // repositoryItemCheckEdit4
            // 
            this.repositoryItemCheckEdit4.AutoHeight = false;
            this.repositoryItemCheckEdit4.Name = "repositoryItemCheckEdit4";
            this.repositoryItemCheckEdit4.NullStyle = DevExpress.XtraEditors.Controls.StyleIndeterminate.Unchecked;
            this.repositoryItemCheckEdit4.CheckedChanged += new System.EventHandler(this.CheckEdit_CheckedChanged);
            this.repositoryItemCheckEdit4.Enter += new System.EventHandler(this.repositoryItemCheckEdit1_Enter);
            // 
            // gridColumn25
            // 
            this.gridColumn25.Caption = "A1";
            this.gridColumn25.ColumnEdit = this.repositoryItemTextEdit7;
            this.gridColumn25.FieldName = "Rank";
            this.gridColumn25.Name = "gridColumn25";
            this.gridColumn25.OptionsColumn.AllowMove = false;
            this.gridColumn25.OptionsColumn.AllowSize = false;
            this.gridColumn25.OptionsColumn.FixedWidth = true;
            this.gridColumn25.OptionsColumn.ShowInCustomizationForm = false;
            this.gridColumn25.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gridColumn25.Visible = true;
            this.gridColumn25.VisibleIndex = 1;
            this.gridColumn25.Width = 37;
            // 
            // repositoryItemTextEdit7
            // 
            this.repositoryItemTextEdit7.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.repositoryItemTextEdit7.MaxLength = 3;
            this.repositoryItemTextEdit7.Name = "repositoryItemTextEdit7";
            this.repositoryItemTextEdit7.MouseUp += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseUp);
            this.repositoryItemTextEdit7.MouseEnter += new System.EventHandler(this.grid_repositoryItemTextEdit_MouseEnter);
            this.repositoryItemTextEdit7.MouseMove += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseMove);
            this.repositoryItemTextEdit7.MouseLeave += new System.EventHandler(this.TextRank_MouseLeave);
            this.repositoryItemTextEdit7.Leave += new System.EventHandler(this.TextRank_Leave);
            // 
            // gridColumn26
            // 
            this.gridColumn26.AppearanceHeader.Options.UseTextOptions = true;
            this.gridColumn26.Caption = "Subject";
            this.gridColumn26.ColumnEdit = this.repositoryItemTextEdit8;
            this.gridColumn26.FieldName = "Subject";
            this.gridColumn26.Name = "gridColumn26";
            this.gridColumn26.OptionsColumn.AllowMove = false;
            this.gridColumn26.Visible = true;
            this.gridColumn26.VisibleIndex = 2;
            this.gridColumn26.Width = 275;
            // 
            // repositoryItemTextEdit8
            // 
            this.repositoryItemTextEdit8.AutoHeight = false;
            this.repositoryItemTextEdit8.Name = "repositoryItemTextEdit8";
            this.repositoryItemTextEdit8.MouseUp += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseUp);
            this.repositoryItemTextEdit8.MouseEnter += new System.EventHandler(this.grid_repositoryItemTextEdit_MouseEnter);
            this.repositoryItemTextEdit8.MouseMove += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseMove);
            this.repositoryItemTextEdit8.MouseLeave += new System.EventHandler(this.TextSubject_MouseLeave);
            this.repositoryItemTextEdit8.Leave += new System.EventHandler(this.TextSubject_Leave);
            // 
            // gridColumn27
            // 
            this.gridColumn27.Caption = "Status";
            this.gridColumn27.FieldName = "Status";
            this.gridColumn27.Name = "gridColumn27";
            this.gridColumn27.OptionsColumn.AllowEdit = false;
            this.gridColumn27.OptionsColumn.AllowFocus = false;
            this.gridColumn27.OptionsColumn.AllowSize = false;
            this.gridColumn27.OptionsColumn.FixedWidth = true;
            this.gridColumn27.OptionsColumn.ReadOnly = true;
            this.gridColumn27.Width = 41;
            // 
            // gridColumn28
            // 
            this.gridColumn28.Caption = "EntryID";
            this.gridColumn28.FieldName = "EntryID";
            this.gridColumn28.Name = "gridColumn28";
            this.gridColumn28.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn28.OptionsColumn.AllowIncrementalSearch = false;
            this.gridColumn28.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn28.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn28.OptionsFilter.AllowAutoFilter = false;
            this.gridColumn28.OptionsFilter.AllowFilter = false;
            this.gridColumn28.OptionsFilter.ImmediateUpdateAutoFilter = false;
            this.gridColumn28.Width = 55;
            // 
            // gridColumn41
            // 
            this.gridColumn41.Caption = "check";
            this.gridColumn41.Name = "gridColumn41";
            this.gridColumn41.OptionsColumn.AllowEdit = false;
            this.gridColumn41.OptionsColumn.AllowMove = false;
            this.gridColumn41.OptionsColumn.AllowSize = false;
            this.gridColumn41.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn41.OptionsColumn.FixedWidth = true;
            this.gridColumn41.OptionsColumn.ReadOnly = true;
            this.gridColumn41.OptionsColumn.ShowCaption = false;
            this.gridColumn41.Visible = true;
            this.gridColumn41.VisibleIndex = 0;
            this.gridColumn41.Width = 20;
            // 
            // gridControlThu
            // 
            this.gridControlThu.AllowDrop = true;
            this.gridControlThu.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.gridControlThu.EmbeddedNavigator.Name = "";
            this.gridControlThu.Location = new System.Drawing.Point(521, 1);
            this.gridControlThu.MainView = this.gridViewThu;
            this.gridControlThu.Name = "gridControlThu";
            this.gridControlThu.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemTextEdit9,
            this.repositoryItemTextEdit10,
            this.repositoryItemCheckEdit5});
            this.gridControlThu.Size = new System.Drawing.Size(87, 502);
            this.gridControlThu.TabIndex = 41;
            this.gridControlThu.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewThu});
            this.gridControlThu.Leave += new System.EventHandler(this.gridControl_Leave);
            this.gridControlThu.DragEnter += new System.Windows.Forms.DragEventHandler(this._Grid_DragEnter);
            this.gridControlThu.DragDrop += new System.Windows.Forms.DragEventHandler(this.grid_DragDrop);
            this.gridControlThu.MouseMove += new System.Windows.Forms.MouseEventHandler(this.grid_MouseMove);
            this.gridControlThu.KeyUp += new System.Windows.Forms.KeyEventHandler(this.gridControl_KeyUp);
            this.gridControlThu.MouseDown += new System.Windows.Forms.MouseEventHandler(this._Grid_MouseDown);
            this.gridControlThu.DragOver += new System.Windows.Forms.DragEventHandler(this.grid_DragOver);
            this.gridControlThu.Click += new System.EventHandler(this.gridControl_Click);
            this.gridControlThu.EditorKeyUp += new System.Windows.Forms.KeyEventHandler(this.grid_EditorKeyUp);
            // 
            // gridViewThu
            // 
            this.gridViewThu.Appearance.ColumnFilterButton.BackColor = System.Drawing.Color.White;
            this.gridViewThu.Appearance.ColumnFilterButton.ForeColor = System.Drawing.Color.Black;
            this.gridViewThu.Appearance.ColumnFilterButton.Options.UseBackColor = true;
            this.gridViewThu.Appearance.ColumnFilterButton.Options.UseForeColor = true;
            this.gridViewThu.Appearance.FocusedRow.BackColor = System.Drawing.Color.White;
            this.gridViewThu.Appearance.FocusedRow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(218)))), ((int)(((byte)(151)))));
            this.gridViewThu.Appearance.FocusedRow.ForeColor = System.Drawing.Color.Black;
            this.gridViewThu.Appearance.FocusedRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.gridViewThu.Appearance.FocusedRow.Options.UseBackColor = true;
            this.gridViewThu.Appearance.FocusedRow.Options.UseForeColor = true;
            this.gridViewThu.Appearance.HideSelectionRow.BackColor = System.Drawing.Color.White;
            this.gridViewThu.Appearance.HideSelectionRow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(233)))), ((int)(((byte)(193)))));
            this.gridViewThu.Appearance.HideSelectionRow.ForeColor = System.Drawing.Color.Black;
            this.gridViewThu.Appearance.HideSelectionRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.gridViewThu.Appearance.HideSelectionRow.Options.UseBackColor = true;
            this.gridViewThu.Appearance.HideSelectionRow.Options.UseForeColor = true;
            this.gridViewThu.Appearance.SelectedRow.BackColor = System.Drawing.Color.White;
            this.gridViewThu.Appearance.SelectedRow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(218)))), ((int)(((byte)(151)))));
            this.gridViewThu.Appearance.SelectedRow.ForeColor = System.Drawing.Color.Black;
            this.gridViewThu.Appearance.SelectedRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.gridViewThu.Appearance.SelectedRow.Options.UseBackColor = true;
            this.gridViewThu.Appearance.SelectedRow.Options.UseForeColor = true;
            this.gridViewThu.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.HotFlat;
            this.gridViewThu.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumn29,
            this.gridColumn30,
            this.gridColumn31,
            this.gridColumn32,
            this.gridColumn33,
            this.gridColumn34,
            this.gridColumn35,
            this.gridColumn40});
            this.gridViewThu.DetailTabHeaderLocation = DevExpress.XtraTab.TabHeaderLocation.Right;
            this.gridViewThu.GridControl = this.gridControlThu;
            this.gridViewThu.HorzScrollVisibility = DevExpress.XtraGrid.Views.Base.ScrollVisibility.Always;
            this.gridViewThu.Name = "gridViewThu";
            this.gridViewThu.NewItemRowText = "Click here to add new Daily Task";
            this.gridViewThu.OptionsBehavior.AutoUpdateTotalSummary = false;
            this.gridViewThu.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseDown;
            this.gridViewThu.OptionsBehavior.KeepGroupExpandedOnSorting = false;
            this.gridViewThu.OptionsCustomization.AllowFilter = false;
            this.gridViewThu.OptionsCustomization.AllowGroup = false;
            this.gridViewThu.OptionsHint.ShowCellHints = false;
            this.gridViewThu.OptionsHint.ShowColumnHeaderHints = false;
            this.gridViewThu.OptionsLayout.Columns.RemoveOldColumns = false;
            this.gridViewThu.OptionsLayout.Columns.StoreAppearance = true;
            this.gridViewThu.OptionsLayout.StoreAllOptions = true;
            this.gridViewThu.OptionsLayout.StoreAppearance = true;
            this.gridViewThu.OptionsMenu.EnableColumnMenu = false;
            this.gridViewThu.OptionsMenu.EnableFooterMenu = false;
            this.gridViewThu.OptionsMenu.EnableGroupPanelMenu = false;
            this.gridViewThu.OptionsNavigation.AutoFocusNewRow = true;
            this.gridViewThu.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridViewThu.OptionsSelection.EnableAppearanceHideSelection = false;
            this.gridViewThu.OptionsSelection.MultiSelect = true;
            this.gridViewThu.OptionsSelection.UseIndicatorForSelection = false;
            this.gridViewThu.OptionsView.ColumnAutoWidth = false;
            this.gridViewThu.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Top;
            this.gridViewThu.OptionsView.ShowDetailButtons = false;
            this.gridViewThu.OptionsView.ShowGroupPanel = false;
            this.gridViewThu.OptionsView.ShowIndicator = false;
            this.gridViewThu.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
            new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.gridColumn32, DevExpress.Data.ColumnSortOrder.Ascending)});
            this.gridViewThu.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.gridViewThu_FocusedRowChanged);
            this.gridViewThu.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.gridView_ShowingEditor);
            this.gridViewThu.InitNewRow += new DevExpress.XtraGrid.Views.Grid.InitNewRowEventHandler(this.gridView_InitNewRow);
            this.gridViewThu.LostFocus += new System.EventHandler(this.gridView_LostFocus);
            this.gridViewThu.CustomColumnSort += new DevExpress.XtraGrid.Views.Base.CustomColumnSortEventHandler(this.CustomColumnSort);
            this.gridViewThu.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gridViewThu_MouseUp);
            this.gridViewThu.RowStyle += new DevExpress.XtraGrid.Views.Grid.RowStyleEventHandler(this._GridView_rowStyle);
            this.gridViewThu.RowUpdated += new DevExpress.XtraGrid.Views.Base.RowObjectEventHandler(this._GridView_RowUpdated);
            this.gridViewThu.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.gridViewThu_CustomDrawCell);
            this.gridViewThu.HiddenEditor += new System.EventHandler(this.gridView_HiddenEditor);
            this.gridViewThu.CustomRowCellEditForEditing += new DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventHandler(this.grid_CustomRowCellEditForEditing);
            // 
            // gridColumn29
            // 
            this.gridColumn29.FieldName = "IsCompleted";
            this.gridColumn29.MinWidth = 10;
            this.gridColumn29.Name = "gridColumn29";
            this.gridColumn29.OptionsColumn.AllowEdit = false;
            this.gridColumn29.OptionsColumn.AllowFocus = false;
            this.gridColumn29.OptionsColumn.AllowMove = false;
            this.gridColumn29.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn29.OptionsColumn.FixedWidth = true;
            this.gridColumn29.OptionsColumn.ShowInCustomizationForm = false;
            this.gridColumn29.Width = 42;
            // 
            // gridColumn30
            // 
            this.gridColumn30.Caption = "DueDate";
            this.gridColumn30.FieldName = "DueDate";
            this.gridColumn30.MinWidth = 10;
            this.gridColumn30.Name = "gridColumn30";
            this.gridColumn30.OptionsColumn.AllowEdit = false;
            this.gridColumn30.OptionsColumn.AllowFocus = false;
            this.gridColumn30.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.True;
            this.gridColumn30.OptionsColumn.AllowMove = false;
            this.gridColumn30.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn30.OptionsColumn.FixedWidth = true;
            this.gridColumn30.OptionsColumn.ShowCaption = false;
            this.gridColumn30.OptionsColumn.ShowInCustomizationForm = false;
            this.gridColumn30.Width = 10;
            // 
            // gridColumn31
            // 
            this.gridColumn31.ColumnEdit = this.repositoryItemCheckEdit5;
            this.gridColumn31.FieldName = "Completed";
            this.gridColumn31.Name = "gridColumn31";
            this.gridColumn31.OptionsColumn.AllowMove = false;
            this.gridColumn31.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn31.OptionsColumn.FixedWidth = true;
            this.gridColumn31.Width = 20;
            // 
            // repositoryItemCheckEdit5
            // 
            this.repositoryItemCheckEdit5.AutoHeight = false;
            this.repositoryItemCheckEdit5.Name = "repositoryItemCheckEdit5";
            this.repositoryItemCheckEdit5.NullStyle = DevExpress.XtraEditors.Controls.StyleIndeterminate.Unchecked;
            this.repositoryItemCheckEdit5.CheckedChanged += new System.EventHandler(this.CheckEdit_CheckedChanged);
            this.repositoryItemCheckEdit5.Enter += new System.EventHandler(this.repositoryItemCheckEdit1_Enter);
            // 
            // gridColumn32
            // 
            this.gridColumn32.Caption = "A1";
            this.gridColumn32.ColumnEdit = this.repositoryItemTextEdit9;
            this.gridColumn32.FieldName = "Rank";
            this.gridColumn32.Name = "gridColumn32";
            this.gridColumn32.OptionsColumn.AllowMove = false;
            this.gridColumn32.OptionsColumn.AllowSize = false;
            this.gridColumn32.OptionsColumn.FixedWidth = true;
            this.gridColumn32.OptionsColumn.ShowInCustomizationForm = false;
            this.gridColumn32.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gridColumn32.Visible = true;
            this.gridColumn32.VisibleIndex = 1;
            this.gridColumn32.Width = 37;
            // 
            // repositoryItemTextEdit9
            // 
            this.repositoryItemTextEdit9.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.repositoryItemTextEdit9.MaxLength = 3;
            this.repositoryItemTextEdit9.Name = "repositoryItemTextEdit9";
            this.repositoryItemTextEdit9.MouseUp += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseUp);
            this.repositoryItemTextEdit9.MouseEnter += new System.EventHandler(this.grid_repositoryItemTextEdit_MouseEnter);
            this.repositoryItemTextEdit9.MouseMove += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseMove);
            this.repositoryItemTextEdit9.MouseLeave += new System.EventHandler(this.TextRank_MouseLeave);
            this.repositoryItemTextEdit9.Leave += new System.EventHandler(this.TextRank_Leave);
            // 
            // gridColumn33
            // 
            this.gridColumn33.AppearanceHeader.Options.UseTextOptions = true;
            this.gridColumn33.Caption = "Subject";
            this.gridColumn33.ColumnEdit = this.repositoryItemTextEdit10;
            this.gridColumn33.FieldName = "Subject";
            this.gridColumn33.Name = "gridColumn33";
            this.gridColumn33.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn33.OptionsColumn.AllowIncrementalSearch = false;
            this.gridColumn33.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn33.OptionsColumn.AllowMove = false;
            this.gridColumn33.OptionsFilter.AllowAutoFilter = false;
            this.gridColumn33.OptionsFilter.AllowFilter = false;
            this.gridColumn33.Visible = true;
            this.gridColumn33.VisibleIndex = 2;
            this.gridColumn33.Width = 275;
            // 
            // repositoryItemTextEdit10
            // 
            this.repositoryItemTextEdit10.AutoHeight = false;
            this.repositoryItemTextEdit10.Name = "repositoryItemTextEdit10";
            this.repositoryItemTextEdit10.MouseUp += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseUp);
            this.repositoryItemTextEdit10.MouseEnter += new System.EventHandler(this.grid_repositoryItemTextEdit_MouseEnter);
            this.repositoryItemTextEdit10.MouseMove += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseMove);
            this.repositoryItemTextEdit10.MouseLeave += new System.EventHandler(this.TextSubject_MouseLeave);
            this.repositoryItemTextEdit10.Leave += new System.EventHandler(this.TextSubject_Leave);
            // 
            // gridColumn34
            // 
            this.gridColumn34.Caption = "Status";
            this.gridColumn34.FieldName = "Status";
            this.gridColumn34.Name = "gridColumn34";
            this.gridColumn34.OptionsColumn.AllowEdit = false;
            this.gridColumn34.OptionsColumn.AllowFocus = false;
            this.gridColumn34.OptionsColumn.AllowSize = false;
            this.gridColumn34.OptionsColumn.FixedWidth = true;
            this.gridColumn34.OptionsColumn.ReadOnly = true;
            this.gridColumn34.Width = 41;
            // 
            // gridColumn35
            // 
            this.gridColumn35.Caption = "EntryID";
            this.gridColumn35.FieldName = "EntryID";
            this.gridColumn35.Name = "gridColumn35";
            this.gridColumn35.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn35.OptionsColumn.AllowIncrementalSearch = false;
            this.gridColumn35.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn35.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn35.OptionsFilter.AllowAutoFilter = false;
            this.gridColumn35.OptionsFilter.AllowFilter = false;
            this.gridColumn35.OptionsFilter.ImmediateUpdateAutoFilter = false;
            this.gridColumn35.Width = 55;
            // 
            // gridColumn40
            // 
            this.gridColumn40.Caption = "check";
            this.gridColumn40.Name = "gridColumn40";
            this.gridColumn40.OptionsColumn.AllowEdit = false;
            this.gridColumn40.OptionsColumn.AllowMove = false;
            this.gridColumn40.OptionsColumn.AllowSize = false;
            this.gridColumn40.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn40.OptionsColumn.FixedWidth = true;
            this.gridColumn40.OptionsColumn.ReadOnly = true;
            this.gridColumn40.OptionsColumn.ShowCaption = false;
            this.gridColumn40.Visible = true;
            this.gridColumn40.VisibleIndex = 0;
            this.gridColumn40.Width = 20;
            // 
            // gridControlSat
            // 
            this.gridControlSat.AllowDrop = true;
            this.gridControlSat.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.gridControlSat.EmbeddedNavigator.Name = "";
            this.gridControlSat.Location = new System.Drawing.Point(706, 1);
            this.gridControlSat.MainView = this.gridViewSat;
            this.gridControlSat.Name = "gridControlSat";
            this.gridControlSat.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemTextEdit13,
            this.repositoryItemTextEdit14,
            this.repositoryItemCheckEdit8});
            this.gridControlSat.Size = new System.Drawing.Size(37, 502);
            this.gridControlSat.TabIndex = 43;
            this.gridControlSat.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewSat});
            this.gridControlSat.Leave += new System.EventHandler(this.gridControl_Leave);
            this.gridControlSat.DragEnter += new System.Windows.Forms.DragEventHandler(this._Grid_DragEnter);
            this.gridControlSat.DragDrop += new System.Windows.Forms.DragEventHandler(this.grid_DragDrop);
            this.gridControlSat.MouseMove += new System.Windows.Forms.MouseEventHandler(this.grid_MouseMove);
            this.gridControlSat.KeyUp += new System.Windows.Forms.KeyEventHandler(this.gridControl_KeyUp);
            this.gridControlSat.MouseDown += new System.Windows.Forms.MouseEventHandler(this._Grid_MouseDown);
            this.gridControlSat.DragOver += new System.Windows.Forms.DragEventHandler(this.grid_DragOver);
            this.gridControlSat.Click += new System.EventHandler(this.gridControl_Click);
            this.gridControlSat.EditorKeyUp += new System.Windows.Forms.KeyEventHandler(this.grid_EditorKeyUp);
            // 
            // gridViewSat
            // 
            this.gridViewSat.Appearance.ColumnFilterButton.BackColor = System.Drawing.Color.White;
            this.gridViewSat.Appearance.ColumnFilterButton.ForeColor = System.Drawing.Color.Black;
            this.gridViewSat.Appearance.ColumnFilterButton.Options.UseBackColor = true;
            this.gridViewSat.Appearance.ColumnFilterButton.Options.UseForeColor = true;
            this.gridViewSat.Appearance.FocusedRow.BackColor = System.Drawing.Color.White;
            this.gridViewSat.Appearance.FocusedRow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(218)))), ((int)(((byte)(151)))));
            this.gridViewSat.Appearance.FocusedRow.ForeColor = System.Drawing.Color.Black;
            this.gridViewSat.Appearance.FocusedRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.gridViewSat.Appearance.FocusedRow.Options.UseBackColor = true;
            this.gridViewSat.Appearance.FocusedRow.Options.UseForeColor = true;
            this.gridViewSat.Appearance.HideSelectionRow.BackColor = System.Drawing.Color.White;
            this.gridViewSat.Appearance.HideSelectionRow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(233)))), ((int)(((byte)(193)))));
            this.gridViewSat.Appearance.HideSelectionRow.ForeColor = System.Drawing.Color.Black;
            this.gridViewSat.Appearance.HideSelectionRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.gridViewSat.Appearance.HideSelectionRow.Options.UseBackColor = true;
            this.gridViewSat.Appearance.HideSelectionRow.Options.UseForeColor = true;
            this.gridViewSat.Appearance.SelectedRow.BackColor = System.Drawing.Color.White;
            this.gridViewSat.Appearance.SelectedRow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(218)))), ((int)(((byte)(151)))));
            this.gridViewSat.Appearance.SelectedRow.ForeColor = System.Drawing.Color.Black;
            this.gridViewSat.Appearance.SelectedRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.gridViewSat.Appearance.SelectedRow.Options.UseBackColor = true;
            this.gridViewSat.Appearance.SelectedRow.Options.UseForeColor = true;
            this.gridViewSat.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.HotFlat;
            this.gridViewSat.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumn43,
            this.gridColumn44,
            this.gridColumn45,
            this.gridColumn46,
            this.gridColumn47,
            this.gridColumn48,
            this.gridColumn49,
            this.gridColumn42});
            this.gridViewSat.DetailTabHeaderLocation = DevExpress.XtraTab.TabHeaderLocation.Right;
            this.gridViewSat.GridControl = this.gridControlSat;
            this.gridViewSat.HorzScrollVisibility = DevExpress.XtraGrid.Views.Base.ScrollVisibility.Always;
            this.gridViewSat.Name = "gridViewSat";
            this.gridViewSat.NewItemRowText = "Click here to add new Daily Task";
            this.gridViewSat.OptionsBehavior.AutoUpdateTotalSummary = false;
            this.gridViewSat.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseDown;
            this.gridViewSat.OptionsBehavior.KeepGroupExpandedOnSorting = false;
            this.gridViewSat.OptionsCustomization.AllowFilter = false;
            this.gridViewSat.OptionsCustomization.AllowGroup = false;
            this.gridViewSat.OptionsHint.ShowCellHints = false;
            this.gridViewSat.OptionsHint.ShowColumnHeaderHints = false;
            this.gridViewSat.OptionsLayout.Columns.RemoveOldColumns = false;
            this.gridViewSat.OptionsLayout.Columns.StoreAppearance = true;
            this.gridViewSat.OptionsLayout.StoreAllOptions = true;
            this.gridViewSat.OptionsLayout.StoreAppearance = true;
            this.gridViewSat.OptionsMenu.EnableColumnMenu = false;
            this.gridViewSat.OptionsMenu.EnableFooterMenu = false;
            this.gridViewSat.OptionsMenu.EnableGroupPanelMenu = false;
            this.gridViewSat.OptionsNavigation.AutoFocusNewRow = true;
            this.gridViewSat.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridViewSat.OptionsSelection.EnableAppearanceHideSelection = false;
            this.gridViewSat.OptionsSelection.MultiSelect = true;
            this.gridViewSat.OptionsSelection.UseIndicatorForSelection = false;
            this.gridViewSat.OptionsView.ColumnAutoWidth = false;
            this.gridViewSat.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Top;
            this.gridViewSat.OptionsView.ShowDetailButtons = false;
            this.gridViewSat.OptionsView.ShowGroupPanel = false;
            this.gridViewSat.OptionsView.ShowIndicator = false;
            this.gridViewSat.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
            new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.gridColumn46, DevExpress.Data.ColumnSortOrder.Ascending)});
            this.gridViewSat.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.gridViewSat_FocusedRowChanged);
            this.gridViewSat.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.gridView_ShowingEditor);
            this.gridViewSat.InitNewRow += new DevExpress.XtraGrid.Views.Grid.InitNewRowEventHandler(this.gridView_InitNewRow);
            this.gridViewSat.LostFocus += new System.EventHandler(this.gridView_LostFocus);
            this.gridViewSat.CustomColumnSort += new DevExpress.XtraGrid.Views.Base.CustomColumnSortEventHandler(this.CustomColumnSort);
            this.gridViewSat.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gridViewSat_MouseUp);
            this.gridViewSat.RowStyle += new DevExpress.XtraGrid.Views.Grid.RowStyleEventHandler(this._GridView_rowStyle);
            this.gridViewSat.RowUpdated += new DevExpress.XtraGrid.Views.Base.RowObjectEventHandler(this._GridView_RowUpdated);
            this.gridViewSat.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.gridViewSat_CustomDrawCell);
            this.gridViewSat.HiddenEditor += new System.EventHandler(this.gridView_HiddenEditor);
            this.gridViewSat.CustomRowCellEditForEditing += new DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventHandler(this.grid_CustomRowCellEditForEditing);
            // 
            // gridColumn43
            // 
            this.gridColumn43.FieldName = "IsCompleted";
            this.gridColumn43.MinWidth = 10;
            this.gridColumn43.Name = "gridColumn43";
            this.gridColumn43.OptionsColumn.AllowEdit = false;
            this.gridColumn43.OptionsColumn.AllowFocus = false;
            this.gridColumn43.OptionsColumn.AllowMove = false;
            this.gridColumn43.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn43.OptionsColumn.FixedWidth = true;
            this.gridColumn43.OptionsColumn.ShowInCustomizationForm = false;
            this.gridColumn43.Width = 42;
            // 
            // gridColumn44
            // 
            this.gridColumn44.Caption = "DueDate";
            this.gridColumn44.FieldName = "DueDate";
            this.gridColumn44.MinWidth = 10;
            this.gridColumn44.Name = "gridColumn44";
            this.gridColumn44.OptionsColumn.AllowEdit = false;
            this.gridColumn44.OptionsColumn.AllowFocus = false;
            this.gridColumn44.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.True;
            this.gridColumn44.OptionsColumn.AllowMove = false;
            this.gridColumn44.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn44.OptionsColumn.FixedWidth = true;
            this.gridColumn44.OptionsColumn.ShowCaption = false;
            this.gridColumn44.OptionsColumn.ShowInCustomizationForm = false;
            this.gridColumn44.Width = 10;
            // 
            // gridColumn45
            // 
            this.gridColumn45.ColumnEdit = this.repositoryItemCheckEdit8;
            this.gridColumn45.FieldName = "Completed";
            this.gridColumn45.Name = "gridColumn45";
            this.gridColumn45.OptionsColumn.AllowMove = false;
            this.gridColumn45.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn45.OptionsColumn.FixedWidth = true;
            this.gridColumn45.Width = 20;
            // 
            // repositoryItemCheckEdit8
            // 
            this.repositoryItemCheckEdit8.AutoHeight = false;
            this.repositoryItemCheckEdit8.Name = "repositoryItemCheckEdit8";
            this.repositoryItemCheckEdit8.NullStyle = DevExpress.XtraEditors.Controls.StyleIndeterminate.Unchecked;
            this.repositoryItemCheckEdit8.CheckedChanged += new System.EventHandler(this.CheckEdit_CheckedChanged);
            this.repositoryItemCheckEdit8.Enter += new System.EventHandler(this.repositoryItemCheckEdit1_Enter);
            // 
            // gridColumn46
            // 
            this.gridColumn46.Caption = "A1";
            this.gridColumn46.ColumnEdit = this.repositoryItemTextEdit13;
            this.gridColumn46.FieldName = "Rank";
            this.gridColumn46.Name = "gridColumn46";
            this.gridColumn46.OptionsColumn.AllowMove = false;
            this.gridColumn46.OptionsColumn.AllowSize = false;
            this.gridColumn46.OptionsColumn.FixedWidth = true;
            this.gridColumn46.OptionsColumn.ShowInCustomizationForm = false;
            this.gridColumn46.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gridColumn46.Visible = true;
            this.gridColumn46.VisibleIndex = 1;
            this.gridColumn46.Width = 37;
            // 
            // repositoryItemTextEdit13
            // 
            this.repositoryItemTextEdit13.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.repositoryItemTextEdit13.MaxLength = 3;
            this.repositoryItemTextEdit13.Name = "repositoryItemTextEdit13";
            this.repositoryItemTextEdit13.MouseUp += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseUp);
            this.repositoryItemTextEdit13.MouseEnter += new System.EventHandler(this.grid_repositoryItemTextEdit_MouseEnter);
            this.repositoryItemTextEdit13.MouseMove += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseMove);
            this.repositoryItemTextEdit13.MouseLeave += new System.EventHandler(this.TextRank_MouseLeave);
            this.repositoryItemTextEdit13.Leave += new System.EventHandler(this.TextRank_Leave);
            // 
            // gridColumn47
            // 
            this.gridColumn47.AppearanceHeader.Options.UseTextOptions = true;
            this.gridColumn47.Caption = "Subject";
            this.gridColumn47.ColumnEdit = this.repositoryItemTextEdit14;
            this.gridColumn47.FieldName = "Subject";
            this.gridColumn47.Name = "gridColumn47";
            this.gridColumn47.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn47.OptionsColumn.AllowIncrementalSearch = false;
            this.gridColumn47.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn47.OptionsColumn.AllowMove = false;
            this.gridColumn47.OptionsFilter.AllowAutoFilter = false;
            this.gridColumn47.OptionsFilter.AllowFilter = false;
            this.gridColumn47.Visible = true;
            this.gridColumn47.VisibleIndex = 2;
            this.gridColumn47.Width = 275;
            // 
            // repositoryItemTextEdit14
            // 
            this.repositoryItemTextEdit14.AutoHeight = false;
            this.repositoryItemTextEdit14.Name = "repositoryItemTextEdit14";
            this.repositoryItemTextEdit14.MouseUp += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseUp);
            this.repositoryItemTextEdit14.MouseEnter += new System.EventHandler(this.grid_repositoryItemTextEdit_MouseEnter);
            this.repositoryItemTextEdit14.MouseMove += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseMove);
            this.repositoryItemTextEdit14.MouseLeave += new System.EventHandler(this.TextSubject_MouseLeave);
            this.repositoryItemTextEdit14.Leave += new System.EventHandler(this.TextSubject_Leave);
            // 
            // gridColumn48
            // 
            this.gridColumn48.Caption = "Status";
            this.gridColumn48.FieldName = "Status";
            this.gridColumn48.Name = "gridColumn48";
            this.gridColumn48.OptionsColumn.AllowEdit = false;
            this.gridColumn48.OptionsColumn.AllowFocus = false;
            this.gridColumn48.OptionsColumn.AllowSize = false;
            this.gridColumn48.OptionsColumn.FixedWidth = true;
            this.gridColumn48.OptionsColumn.ReadOnly = true;
            this.gridColumn48.Width = 41;
            // 
            // gridColumn49
            // 
            this.gridColumn49.Caption = "EntryID";
            this.gridColumn49.FieldName = "EntryID";
            this.gridColumn49.Name = "gridColumn49";
            this.gridColumn49.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn49.OptionsColumn.AllowIncrementalSearch = false;
            this.gridColumn49.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn49.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn49.OptionsFilter.AllowAutoFilter = false;
            this.gridColumn49.OptionsFilter.AllowFilter = false;
            this.gridColumn49.OptionsFilter.ImmediateUpdateAutoFilter = false;
            this.gridColumn49.Width = 55;
            // 
            // gridColumn42
            // 
            this.gridColumn42.Caption = "check";
            this.gridColumn42.Name = "gridColumn42";
            this.gridColumn42.OptionsColumn.AllowEdit = false;
            this.gridColumn42.OptionsColumn.AllowMove = false;
            this.gridColumn42.OptionsColumn.AllowSize = false;
            this.gridColumn42.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn42.OptionsColumn.FixedWidth = true;
            this.gridColumn42.OptionsColumn.ReadOnly = true;
            this.gridColumn42.OptionsColumn.ShowCaption = false;
            this.gridColumn42.Visible = true;
            this.gridColumn42.VisibleIndex = 0;
            this.gridColumn42.Width = 20;
            // 
            // gridControMON
            // 
            this.gridControMON.AllowDrop = true;
            this.gridControMON.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.gridControMON.EmbeddedNavigator.Name = "";
            this.gridControMON.Location = new System.Drawing.Point(177, 1);
            this.gridControMON.MainView = this.gridViewMon;
            this.gridControMON.Name = "gridControMON";
            this.gridControMON.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemTextEdit1,
            this.repositoryItemTextEdit2,
            this.repositoryItemCheckEdit1});
            this.gridControMON.Size = new System.Drawing.Size(107, 502);
            this.gridControMON.TabIndex = 44;
            this.gridControMON.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewMon});
            this.gridControMON.Leave += new System.EventHandler(this.gridControl_Leave);
            this.gridControMON.DragEnter += new System.Windows.Forms.DragEventHandler(this._Grid_DragEnter);
            this.gridControMON.DragDrop += new System.Windows.Forms.DragEventHandler(this.grid_DragDrop);
            this.gridControMON.MouseMove += new System.Windows.Forms.MouseEventHandler(this.grid_MouseMove);
            this.gridControMON.KeyUp += new System.Windows.Forms.KeyEventHandler(this.gridControl_KeyUp);
            this.gridControMON.MouseDown += new System.Windows.Forms.MouseEventHandler(this._Grid_MouseDown);
            this.gridControMON.DragOver += new System.Windows.Forms.DragEventHandler(this.grid_DragOver);
            this.gridControMON.Click += new System.EventHandler(this.gridControl_Click);
            this.gridControMON.EditorKeyUp += new System.Windows.Forms.KeyEventHandler(this.grid_EditorKeyUp);
            // 
            // gridViewMon
            // 
            this.gridViewMon.Appearance.FocusedRow.BackColor = System.Drawing.Color.White;
            this.gridViewMon.Appearance.FocusedRow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(218)))), ((int)(((byte)(151)))));
            this.gridViewMon.Appearance.FocusedRow.ForeColor = System.Drawing.Color.Black;
            this.gridViewMon.Appearance.FocusedRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.gridViewMon.Appearance.FocusedRow.Options.UseBackColor = true;
            this.gridViewMon.Appearance.FocusedRow.Options.UseForeColor = true;
            this.gridViewMon.Appearance.HideSelectionRow.BackColor = System.Drawing.Color.White;
            this.gridViewMon.Appearance.HideSelectionRow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(233)))), ((int)(((byte)(193)))));
            this.gridViewMon.Appearance.HideSelectionRow.ForeColor = System.Drawing.Color.Black;
            this.gridViewMon.Appearance.HideSelectionRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.gridViewMon.Appearance.HideSelectionRow.Options.UseBackColor = true;
            this.gridViewMon.Appearance.HideSelectionRow.Options.UseForeColor = true;
            this.gridViewMon.Appearance.SelectedRow.BackColor = System.Drawing.Color.White;
            this.gridViewMon.Appearance.SelectedRow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(218)))), ((int)(((byte)(151)))));
            this.gridViewMon.Appearance.SelectedRow.ForeColor = System.Drawing.Color.Black;
            this.gridViewMon.Appearance.SelectedRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.gridViewMon.Appearance.SelectedRow.Options.UseBackColor = true;
            this.gridViewMon.Appearance.SelectedRow.Options.UseForeColor = true;
            this.gridViewMon.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.HotFlat;
            this.gridViewMon.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumn1,
            this.gridColumn2,
            this.gridColumn3,
            this.gridColumn4,
            this.gridColumn5,
            this.gridColumn6,
            this.gridColumn7,
            this.gridColumn37});
            this.gridViewMon.DetailTabHeaderLocation = DevExpress.XtraTab.TabHeaderLocation.Right;
            this.gridViewMon.GridControl = this.gridControMON;
            this.gridViewMon.HorzScrollVisibility = DevExpress.XtraGrid.Views.Base.ScrollVisibility.Always;
            this.gridViewMon.Name = "gridViewMon";
            this.gridViewMon.NewItemRowText = "Click here to add new Daily Task";
            this.gridViewMon.OptionsBehavior.AutoUpdateTotalSummary = false;
            this.gridViewMon.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseDown;
            this.gridViewMon.OptionsBehavior.KeepGroupExpandedOnSorting = false;
            this.gridViewMon.OptionsCustomization.AllowFilter = false;
            this.gridViewMon.OptionsCustomization.AllowGroup = false;
            this.gridViewMon.OptionsHint.ShowCellHints = false;
            this.gridViewMon.OptionsHint.ShowColumnHeaderHints = false;
            this.gridViewMon.OptionsLayout.Columns.RemoveOldColumns = false;
            this.gridViewMon.OptionsLayout.Columns.StoreAppearance = true;
            this.gridViewMon.OptionsLayout.StoreAllOptions = true;
            this.gridViewMon.OptionsLayout.StoreAppearance = true;
            this.gridViewMon.OptionsMenu.EnableColumnMenu = false;
            this.gridViewMon.OptionsMenu.EnableFooterMenu = false;
            this.gridViewMon.OptionsMenu.EnableGroupPanelMenu = false;
            this.gridViewMon.OptionsNavigation.AutoFocusNewRow = true;
            this.gridViewMon.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridViewMon.OptionsSelection.EnableAppearanceFocusedRow = false;
            this.gridViewMon.OptionsSelection.EnableAppearanceHideSelection = false;
            this.gridViewMon.OptionsSelection.MultiSelect = true;
            this.gridViewMon.OptionsSelection.UseIndicatorForSelection = false;
            this.gridViewMon.OptionsView.ColumnAutoWidth = false;
            this.gridViewMon.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Top;
            this.gridViewMon.OptionsView.ShowDetailButtons = false;
            this.gridViewMon.OptionsView.ShowGroupPanel = false;
            this.gridViewMon.OptionsView.ShowIndicator = false;
            this.gridViewMon.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
            new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.gridColumn4, DevExpress.Data.ColumnSortOrder.Ascending)});
            this.gridViewMon.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.gridViewMon_FocusedRowChanged);
            this.gridViewMon.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.gridView_ShowingEditor);
            this.gridViewMon.InitNewRow += new DevExpress.XtraGrid.Views.Grid.InitNewRowEventHandler(this.gridView_InitNewRow);
            this.gridViewMon.LostFocus += new System.EventHandler(this.gridView_LostFocus);
            this.gridViewMon.CustomColumnSort += new DevExpress.XtraGrid.Views.Base.CustomColumnSortEventHandler(this.CustomColumnSort);
            this.gridViewMon.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gridViewMon_MouseUp);
            this.gridViewMon.RowStyle += new DevExpress.XtraGrid.Views.Grid.RowStyleEventHandler(this._GridView_rowStyle);
            this.gridViewMon.RowUpdated += new DevExpress.XtraGrid.Views.Base.RowObjectEventHandler(this._GridView_RowUpdated);
            this.gridViewMon.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.gridViewMon_CustomDrawCell);
            this.gridViewMon.HiddenEditor += new System.EventHandler(this.gridView_HiddenEditor);
            this.gridViewMon.CustomRowCellEditForEditing += new DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventHandler(this.grid_CustomRowCellEditForEditing);
            // 
            // gridColumn1
            // 
            this.gridColumn1.FieldName = "IsCompleted";
            this.gridColumn1.MinWidth = 10;
            this.gridColumn1.Name = "gridColumn1";
            this.gridColumn1.OptionsColumn.AllowEdit = false;
            this.gridColumn1.OptionsColumn.AllowFocus = false;
            this.gridColumn1.OptionsColumn.AllowMove = false;
            this.gridColumn1.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn1.OptionsColumn.FixedWidth = true;
            this.gridColumn1.OptionsColumn.ShowInCustomizationForm = false;
            this.gridColumn1.Width = 42;
            // 
            // gridColumn2
            // 
            this.gridColumn2.Caption = "DueDate";
            this.gridColumn2.FieldName = "DueDate";
            this.gridColumn2.MinWidth = 10;
            this.gridColumn2.Name = "gridColumn2";
            this.gridColumn2.OptionsColumn.AllowEdit = false;
            this.gridColumn2.OptionsColumn.AllowFocus = false;
            this.gridColumn2.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.True;
            this.gridColumn2.OptionsColumn.AllowMove = false;
            this.gridColumn2.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn2.OptionsColumn.FixedWidth = true;
            this.gridColumn2.OptionsColumn.ShowCaption = false;
            this.gridColumn2.OptionsColumn.ShowInCustomizationForm = false;
            this.gridColumn2.Width = 10;
            // 
            // gridColumn3
            // 
            this.gridColumn3.ColumnEdit = this.repositoryItemCheckEdit1;
            this.gridColumn3.FieldName = "Completed";
            this.gridColumn3.Name = "gridColumn3";
            this.gridColumn3.OptionsColumn.AllowMove = false;
            this.gridColumn3.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn3.OptionsColumn.FixedWidth = true;
            this.gridColumn3.Width = 20;
            // 
            // repositoryItemCheckEdit1
            // 
            this.repositoryItemCheckEdit1.AutoHeight = false;
            this.repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
            this.repositoryItemCheckEdit1.NullStyle = DevExpress.XtraEditors.Controls.StyleIndeterminate.Unchecked;
            this.repositoryItemCheckEdit1.CheckedChanged += new System.EventHandler(this.CheckEdit_CheckedChanged);
            this.repositoryItemCheckEdit1.Enter += new System.EventHandler(this.repositoryItemCheckEdit1_Enter);
            // 
            // gridColumn4
            // 
            this.gridColumn4.Caption = "A1";
            this.gridColumn4.ColumnEdit = this.repositoryItemTextEdit1;
            this.gridColumn4.FieldName = "Rank";
            this.gridColumn4.Name = "gridColumn4";
            this.gridColumn4.OptionsColumn.AllowMove = false;
            this.gridColumn4.OptionsColumn.AllowSize = false;
            this.gridColumn4.OptionsColumn.FixedWidth = true;
            this.gridColumn4.OptionsColumn.ShowInCustomizationForm = false;
            this.gridColumn4.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gridColumn4.Visible = true;
            this.gridColumn4.VisibleIndex = 1;
            this.gridColumn4.Width = 37;
            // 
            // repositoryItemTextEdit1
            // 
            this.repositoryItemTextEdit1.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.repositoryItemTextEdit1.MaxLength = 3;
            this.repositoryItemTextEdit1.Name = "repositoryItemTextEdit1";
            this.repositoryItemTextEdit1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseUp);
            this.repositoryItemTextEdit1.MouseEnter += new System.EventHandler(this.grid_repositoryItemTextEdit_MouseEnter);
            this.repositoryItemTextEdit1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseMove);
            this.repositoryItemTextEdit1.MouseLeave += new System.EventHandler(this.TextRank_MouseLeave);
            this.repositoryItemTextEdit1.Leave += new System.EventHandler(this.TextRank_Leave);
            // 
            // gridColumn5
            // 
            this.gridColumn5.AppearanceHeader.Options.UseTextOptions = true;
            this.gridColumn5.Caption = "Subject";
            this.gridColumn5.ColumnEdit = this.repositoryItemTextEdit2;
            this.gridColumn5.FieldName = "Subject";
            this.gridColumn5.Name = "gridColumn5";
            this.gridColumn5.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn5.OptionsColumn.AllowIncrementalSearch = false;
            this.gridColumn5.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn5.OptionsColumn.AllowMove = false;
            this.gridColumn5.OptionsFilter.AllowAutoFilter = false;
            this.gridColumn5.OptionsFilter.AllowFilter = false;
            this.gridColumn5.Visible = true;
            this.gridColumn5.VisibleIndex = 2;
            this.gridColumn5.Width = 275;
            // 
            // repositoryItemTextEdit2
            // 
            this.repositoryItemTextEdit2.AutoHeight = false;
            this.repositoryItemTextEdit2.Name = "repositoryItemTextEdit2";
            this.repositoryItemTextEdit2.MouseUp += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseUp);
            this.repositoryItemTextEdit2.MouseEnter += new System.EventHandler(this.grid_repositoryItemTextEdit_MouseEnter);
            this.repositoryItemTextEdit2.MouseMove += new System.Windows.Forms.MouseEventHandler(this.grid_repositoryItemTextEdit_MouseMove);
            this.repositoryItemTextEdit2.MouseLeave += new System.EventHandler(this.TextSubject_MouseLeave);
            this.repositoryItemTextEdit2.Leave += new System.EventHandler(this.TextSubject_Leave);
            // 
            // gridColumn6
            // 
            this.gridColumn6.Caption = "Status";
            this.gridColumn6.FieldName = "Status";
            this.gridColumn6.Name = "gridColumn6";
            this.gridColumn6.OptionsColumn.AllowEdit = false;
            this.gridColumn6.OptionsColumn.AllowFocus = false;
            this.gridColumn6.OptionsColumn.AllowSize = false;
            this.gridColumn6.OptionsColumn.FixedWidth = true;
            this.gridColumn6.OptionsColumn.ReadOnly = true;
            this.gridColumn6.Width = 41;
            // 
            // gridColumn7
            // 
            this.gridColumn7.Caption = "EntryID";
            this.gridColumn7.FieldName = "EntryID";
            this.gridColumn7.Name = "gridColumn7";
            this.gridColumn7.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn7.OptionsColumn.AllowIncrementalSearch = false;
            this.gridColumn7.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn7.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn7.OptionsFilter.AllowAutoFilter = false;
            this.gridColumn7.OptionsFilter.AllowFilter = false;
            this.gridColumn7.OptionsFilter.ImmediateUpdateAutoFilter = false;
            this.gridColumn7.Width = 55;
            // 
            // gridColumn37
            // 
            this.gridColumn37.Caption = "check";
            this.gridColumn37.Name = "gridColumn37";
            this.gridColumn37.OptionsColumn.AllowEdit = false;
            this.gridColumn37.OptionsColumn.AllowMove = false;
            this.gridColumn37.OptionsColumn.AllowSize = false;
            this.gridColumn37.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn37.OptionsColumn.FixedWidth = true;
            this.gridColumn37.OptionsColumn.ReadOnly = true;
            this.gridColumn37.OptionsColumn.ShowCaption = false;
            this.gridColumn37.Visible = true;
            this.gridColumn37.VisibleIndex = 0;
            this.gridColumn37.Width = 20;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Left;
            this.pictureBox1.Image = global::WeeklyPlanning.Properties.Resources.daily_tasks1;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(54, 506);
            this.pictureBox1.TabIndex = 45;
            this.pictureBox1.TabStop = false;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "");
            this.imageList1.Images.SetKeyName(1, "");
            this.imageList1.Images.SetKeyName(2, "In Process.gif");
            this.imageList1.Images.SetKeyName(3, "Delegate.gif");
            // 
            // usrDailyTasks
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gridControMON);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.gridControlSat);
            this.Controls.Add(this.gridControlThu);
            this.Controls.Add(this.gridControlWed);
            this.Controls.Add(this.gridControlTue);
            this.Controls.Add(this.gridControlSun);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.gridControlFri);
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "usrDailyTasks";
            this.Size = new System.Drawing.Size(747, 506);
            this.Load += new System.EventHandler(this.usrDailyTask_Load);
            this.Click += new System.EventHandler(this.usrDailyTasks_Click);
            this.Resize += new System.EventHandler(this.usrDailyTask_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.gridControlSun)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewSun)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit38)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit39)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlWed)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewWed)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlTue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewTue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlFri)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewFri)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit8)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlThu)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewThu)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit9)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit10)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlSat)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewSat)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit8)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit13)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit14)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControMON)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewMon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
