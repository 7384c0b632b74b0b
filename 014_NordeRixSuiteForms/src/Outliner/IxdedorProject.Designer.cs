namespace NordeRixSuiteForms.Outliner {
    public partial class IxdedorProject {
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IxdedorProject));
            this.treeList = new DevExpress.XtraTreeList.TreeList();
            this.Outline = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.textEditOutline = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.PriorityAndRank = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.comboBoxPriorityAndRank = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.Flag = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.imageComboFlag = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this.Owner = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.buttonEditOwner = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            this.Categories = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.comboBoxCategories = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.StartDate = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.dateEditStartDate = new DevExpress.XtraEditors.Repository.RepositoryItemDateEdit();
            this.DueDate = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.dateEditDueDate = new DevExpress.XtraEditors.Repository.RepositoryItemDateEdit();
            this.Duration = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.spinEditDuration = new DevExpress.XtraEditors.Repository.RepositoryItemSpinEdit();
            this.buttonEditAlreadyAssigned = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            this.textEditUnselectable = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.textEditReadOnly = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.dateEditReadOnly = new DevExpress.XtraEditors.Repository.RepositoryItemDateEdit();
            this.customdrawImageList = new System.Windows.Forms.ImageList(this.components);
            this.panelStart = new System.Windows.Forms.Panel();
            this.panelStartBody = new System.Windows.Forms.Panel();
            this.labelStartClickHere = new System.Windows.Forms.Label();
            this.panelStartHeader = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.treeList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEditOutline)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxPriorityAndRank)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageComboFlag)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonEditOwner)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxCategories)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateEditStartDate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateEditDueDate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinEditDuration)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonEditAlreadyAssigned)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEditUnselectable)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEditReadOnly)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateEditReadOnly)).BeginInit();
            this.panelStart.SuspendLayout();
            this.panelStartBody.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeList
            // 
            this.treeList.AccessibleDescription = "Project";
            this.treeList.AccessibleName = "Project";
            this.treeList.AllowDrop = true;
            this.treeList.Appearance.FocusedRow.BackColor = System.Drawing.Color.White;
            this.treeList.Appearance.FocusedRow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(218)))), ((int)(((byte)(151)))));
            this.treeList.Appearance.FocusedRow.ForeColor = System.Drawing.Color.Black;
            this.treeList.Appearance.FocusedRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.treeList.Appearance.FocusedRow.Options.UseBackColor = true;
            this.treeList.Appearance.FocusedRow.Options.UseForeColor = true;
            this.treeList.Appearance.HideSelectionRow.BackColor = System.Drawing.Color.White;
            this.treeList.Appearance.HideSelectionRow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(233)))), ((int)(((byte)(193)))));
            this.treeList.Appearance.HideSelectionRow.ForeColor = System.Drawing.Color.Black;
            this.treeList.Appearance.HideSelectionRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.treeList.Appearance.HideSelectionRow.Options.UseBackColor = true;
            this.treeList.Appearance.HideSelectionRow.Options.UseForeColor = true;
            this.treeList.Appearance.SelectedRow.BackColor = System.Drawing.Color.White;
            this.treeList.Appearance.SelectedRow.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(218)))), ((int)(((byte)(151)))));
            this.treeList.Appearance.SelectedRow.ForeColor = System.Drawing.Color.Black;
            this.treeList.Appearance.SelectedRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.treeList.Appearance.SelectedRow.Options.UseBackColor = true;
            this.treeList.Appearance.SelectedRow.Options.UseForeColor = true;
            this.treeList.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.treeList.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.Outline,
            this.PriorityAndRank,
            this.Flag,
            this.Owner,
            this.Categories,
            this.StartDate,
            this.DueDate,
            this.Duration});
            this.treeList.CustomizationRowCount = 5;
            this.treeList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeList.Location = new System.Drawing.Point(0, 0);
            this.treeList.Name = "treeList";
            this.treeList.OptionsBehavior.AutoSelectAllInEditor = false;
            this.treeList.OptionsBehavior.DragNodes = true;
            this.treeList.OptionsBehavior.ShowEditorOnMouseUp = true;
            this.treeList.OptionsMenu.EnableColumnMenu = false;
            this.treeList.OptionsSelection.MultiSelect = true;
            this.treeList.OptionsView.AutoWidth = false;
            this.treeList.OptionsView.ShowButtons = false;
            this.treeList.OptionsView.ShowIndicator = false;
            this.treeList.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.textEditOutline,
            this.dateEditDueDate,
            this.buttonEditAlreadyAssigned,
            this.buttonEditOwner,
            this.comboBoxPriorityAndRank,
            this.textEditUnselectable,
            this.spinEditDuration,
            this.dateEditStartDate,
            this.textEditReadOnly,
            this.dateEditReadOnly,
            this.imageComboFlag,
            this.comboBoxCategories});
            this.treeList.SelectImageList = this.customdrawImageList;
            this.treeList.Size = new System.Drawing.Size(312, 288);
            this.treeList.StateImageList = this.customdrawImageList;
            this.treeList.TabIndex = 0;
            this.treeList.TreeLineStyle = DevExpress.XtraTreeList.LineStyle.None;
            this.treeList.CalcNodeDragImageIndex += new DevExpress.XtraTreeList.CalcNodeDragImageIndexEventHandler(this.treeList_CalcNodeDragImageIndex);
            this.treeList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeList_MouseDown);
            this.treeList.MouseUp += new System.Windows.Forms.MouseEventHandler(this.treeList_MouseUp);
            this.treeList.CustomDrawNodeCell += new DevExpress.XtraTreeList.CustomDrawNodeCellEventHandler(this.treeList_CustomDrawNodeCell);
            this.treeList.SelectImageClick += new DevExpress.XtraTreeList.NodeClickEventHandler(this.treeList_SelectImageClick);
            this.treeList.SelectionChanged += new System.EventHandler(this.treeList_SelectionChanged);
            this.treeList.CustomNodeCellEdit += new DevExpress.XtraTreeList.GetCustomNodeCellEditEventHandler(this.treeList_CustomNodeCellEdit);
            this.treeList.StateImageClick += new DevExpress.XtraTreeList.NodeClickEventHandler(this.treeList_StateImageClick);
            this.treeList.DragOver += new System.Windows.Forms.DragEventHandler(this.treeList_DragOver);
            this.treeList.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.treeList_FocusedNodeChanged);
            this.treeList.BeforeDragNode += new DevExpress.XtraTreeList.BeforeDragNodeEventHandler(this.treeList_BeforeDragNode);
            this.treeList.CustomDrawNodeImages += new DevExpress.XtraTreeList.CustomDrawNodeImagesEventHandler(this.treeList_CustomDrawNodeImages);
            this.treeList.ColumnChanged += new DevExpress.XtraTreeList.ColumnChangedEventHandler(this.treeList_ColumnChanged);
            this.treeList.DragLeave += new System.EventHandler(this.treeList_DragLeave);
            this.treeList.LayoutUpdated += new System.EventHandler(this.treeList_LayoutUpdated);
            this.treeList.CellValueChanged += new DevExpress.XtraTreeList.CellValueChangedEventHandler(this.treeList_CellValueChanged);
            this.treeList.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeList_DragDrop);
            this.treeList.ShowCustomizationForm += new System.EventHandler(this.treeList_ShowCustomizationForm);
            this.treeList.DragEnter += new System.Windows.Forms.DragEventHandler(this.treeList_DragEnter);
            // 
            // Outline
            // 
            this.Outline.Caption = "Outline";
            this.Outline.ColumnEdit = this.textEditOutline;
            this.Outline.FieldName = "Outline";
            this.Outline.MinWidth = 59;
            this.Outline.Name = "Outline";
            this.Outline.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.Outline.OptionsColumn.AllowSort = false;
            this.Outline.Visible = true;
            this.Outline.VisibleIndex = 0;
            this.Outline.Width = 300;
            // 
            // textEditOutline
            // 
            this.textEditOutline.AutoHeight = false;
            this.textEditOutline.Name = "textEditOutline";
            this.textEditOutline.Enter += new System.EventHandler(this.textEditOutline_Enter);
            this.textEditOutline.EditValueChanged += new System.EventHandler(this.textEditOutline_EditValueChanged);
            this.textEditOutline.DoubleClick += new System.EventHandler(this.textEditOutline_DoubleClick);
            this.textEditOutline.Click += new System.EventHandler(this.textEditOutline_Click);
            // 
            // PriorityAndRank
            // 
            this.PriorityAndRank.Caption = "A1";
            this.PriorityAndRank.ColumnEdit = this.comboBoxPriorityAndRank;
            this.PriorityAndRank.FieldName = "PriorityAndRank";
            this.PriorityAndRank.Name = "PriorityAndRank";
            this.PriorityAndRank.OptionsColumn.AllowSort = false;
            this.PriorityAndRank.OptionsColumn.FixedWidth = true;
            this.PriorityAndRank.Visible = true;
            this.PriorityAndRank.VisibleIndex = 1;
            // 
            // comboBoxPriorityAndRank
            // 
            this.comboBoxPriorityAndRank.AutoHeight = false;
            this.comboBoxPriorityAndRank.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comboBoxPriorityAndRank.DropDownRows = 19;
            this.comboBoxPriorityAndRank.Items.AddRange(new object[] {
            "A",
            "A1",
            "A2",
            "A3",
            "A4",
            "A5",
            "B",
            "B1",
            "B2",
            "B3",
            "B4",
            "B5",
            "C",
            "C1",
            "C2",
            "C3",
            "C4",
            "C5",
            ""});
            this.comboBoxPriorityAndRank.Name = "comboBoxPriorityAndRank";
            // 
            // Flag
            // 
            this.Flag.Caption = "Flag";
            this.Flag.ColumnEdit = this.imageComboFlag;
            this.Flag.FieldName = "Flag";
            this.Flag.Name = "Flag";
            this.Flag.OptionsColumn.AllowSort = false;
            this.Flag.Visible = true;
            this.Flag.VisibleIndex = 2;
            // 
            // imageComboFlag
            // 
            this.imageComboFlag.AutoHeight = false;
            this.imageComboFlag.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.imageComboFlag.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageComboBoxItem[] {
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", 0, -1),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", 1, -1),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", 2, -1),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("", 3, -1)});
            this.imageComboFlag.Name = "imageComboFlag";
            // 
            // Owner
            // 
            this.Owner.Caption = "Owner";
            this.Owner.ColumnEdit = this.buttonEditOwner;
            this.Owner.FieldName = "Owner";
            this.Owner.Name = "Owner";
            this.Owner.OptionsColumn.AllowSort = false;
            this.Owner.OptionsColumn.ReadOnly = true;
            this.Owner.Visible = true;
            this.Owner.VisibleIndex = 3;
            // 
            // buttonEditOwner
            // 
            this.buttonEditOwner.Appearance.ForeColor = System.Drawing.SystemColors.GrayText;
            this.buttonEditOwner.Appearance.Options.UseForeColor = true;
            this.buttonEditOwner.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph, "", 25, true, true, false, DevExpress.Utils.HorzAlignment.Center, ((System.Drawing.Image)(resources.GetObject("buttonEditOwner.Buttons"))), new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), "Assign Task")});
            this.buttonEditOwner.Name = "buttonEditOwner";
            this.buttonEditOwner.ReadOnly = true;
            this.buttonEditOwner.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.buttonEditOwner_ButtonClick);
            // 
            // Categories
            // 
            this.Categories.Caption = "Categories";
            this.Categories.ColumnEdit = this.comboBoxCategories;
            this.Categories.FieldName = "Categories";
            this.Categories.Name = "Categories";
            this.Categories.OptionsColumn.AllowSort = false;
            this.Categories.Visible = true;
            this.Categories.VisibleIndex = 4;
            // 
            // comboBoxCategories
            // 
            this.comboBoxCategories.AutoHeight = false;
            this.comboBoxCategories.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comboBoxCategories.Name = "comboBoxCategories";
            // 
            // StartDate
            // 
            this.StartDate.Caption = "Start Date";
            this.StartDate.ColumnEdit = this.dateEditStartDate;
            this.StartDate.FieldName = "StartDate";
            this.StartDate.Name = "StartDate";
            this.StartDate.OptionsColumn.AllowSort = false;
            this.StartDate.OptionsColumn.FixedWidth = true;
            this.StartDate.Visible = true;
            this.StartDate.VisibleIndex = 5;
            // 
            // dateEditStartDate
            // 
            this.dateEditStartDate.AutoHeight = false;
            this.dateEditStartDate.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.dateEditStartDate.Name = "dateEditStartDate";
            this.dateEditStartDate.VistaDisplayMode = DevExpress.Utils.DefaultBoolean.False;
            // 
            // DueDate
            // 
            this.DueDate.Caption = "Due Date";
            this.DueDate.ColumnEdit = this.dateEditDueDate;
            this.DueDate.FieldName = "DueDate";
            this.DueDate.Name = "DueDate";
            this.DueDate.OptionsColumn.AllowSort = false;
            this.DueDate.OptionsColumn.FixedWidth = true;
            this.DueDate.Visible = true;
            this.DueDate.VisibleIndex = 6;
            // 
            // dateEditDueDate
            // 
            this.dateEditDueDate.AutoHeight = false;
            this.dateEditDueDate.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.dateEditDueDate.Name = "dateEditDueDate";
            this.dateEditDueDate.VistaDisplayMode = DevExpress.Utils.DefaultBoolean.False;
            this.dateEditDueDate.Validating += new System.ComponentModel.CancelEventHandler(this.dateEditDueDate_Validating);
            // 
            // Duration
            // 
            this.Duration.Caption = "Duration";
            this.Duration.ColumnEdit = this.spinEditDuration;
            this.Duration.FieldName = "Duration";
            this.Duration.Name = "Duration";
            this.Duration.OptionsColumn.AllowSort = false;
            this.Duration.Visible = true;
            this.Duration.VisibleIndex = 7;
            // 
            // spinEditDuration
            // 
            this.spinEditDuration.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.spinEditDuration.IsFloatValue = false;
            this.spinEditDuration.Mask.EditMask = "N00";
            this.spinEditDuration.MaxValue = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.spinEditDuration.MinValue = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.spinEditDuration.Name = "spinEditDuration";
            // 
            // buttonEditAlreadyAssigned
            // 
            this.buttonEditAlreadyAssigned.Appearance.ForeColor = System.Drawing.SystemColors.GrayText;
            this.buttonEditAlreadyAssigned.Appearance.Options.UseForeColor = true;
            this.buttonEditAlreadyAssigned.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph, "", 25, true, true, false, DevExpress.Utils.HorzAlignment.Center, ((System.Drawing.Image)(resources.GetObject("buttonEditAlreadyAssigned.Buttons"))), new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), "Create Unassigned Copy")});
            this.buttonEditAlreadyAssigned.Name = "buttonEditAlreadyAssigned";
            this.buttonEditAlreadyAssigned.ReadOnly = true;
            this.buttonEditAlreadyAssigned.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.buttonEditAlreadyAssigned_ButtonClick);
            // 
            // textEditUnselectable
            // 
            this.textEditUnselectable.AllowFocused = false;
            this.textEditUnselectable.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.textEditUnselectable.Appearance.Options.UseBackColor = true;
            this.textEditUnselectable.AutoHeight = false;
            this.textEditUnselectable.Name = "textEditUnselectable";
            this.textEditUnselectable.ReadOnly = true;
            // 
            // textEditReadOnly
            // 
            this.textEditReadOnly.Appearance.ForeColor = System.Drawing.SystemColors.GrayText;
            this.textEditReadOnly.Appearance.Options.UseForeColor = true;
            this.textEditReadOnly.AutoHeight = false;
            this.textEditReadOnly.Name = "textEditReadOnly";
            this.textEditReadOnly.ReadOnly = true;
            // 
            // dateEditReadOnly
            // 
            this.dateEditReadOnly.Appearance.ForeColor = System.Drawing.SystemColors.GrayText;
            this.dateEditReadOnly.Appearance.Options.UseForeColor = true;
            this.dateEditReadOnly.AutoHeight = false;
            this.dateEditReadOnly.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.dateEditReadOnly.Name = "dateEditReadOnly";
            this.dateEditReadOnly.ReadOnly = true;
            // 
            // customdrawImageList
            // 
            this.customdrawImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.customdrawImageList.ImageSize = new System.Drawing.Size(24, 16);
            this.customdrawImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // panelStart
            // 
            this.panelStart.Controls.Add(this.panelStartBody);
            this.panelStart.Controls.Add(this.panelStartHeader);
            this.panelStart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelStart.Location = new System.Drawing.Point(0, 0);
            this.panelStart.Name = "panelStart";
            this.panelStart.Size = new System.Drawing.Size(312, 288);
            this.panelStart.TabIndex = 1;
            // 
            // panelStartBody
            // 
            this.panelStartBody.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panelStartBody.Controls.Add(this.labelStartClickHere);
            this.panelStartBody.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelStartBody.Location = new System.Drawing.Point(0, 20);
            this.panelStartBody.Name = "panelStartBody";
            this.panelStartBody.Size = new System.Drawing.Size(312, 268);
            this.panelStartBody.TabIndex = 1;
            // 
            // labelStartClickHere
            // 
            this.labelStartClickHere.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelStartClickHere.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.labelStartClickHere.Location = new System.Drawing.Point(0, 0);
            this.labelStartClickHere.Name = "labelStartClickHere";
            this.labelStartClickHere.Size = new System.Drawing.Size(312, 268);
            this.labelStartClickHere.TabIndex = 0;
            this.labelStartClickHere.Text = "Click here to begin adding project items. You can press Enter to add subsequent i" +
                "tems, and you can press Tab and Shift-Tab to indent and outdent.";
            this.labelStartClickHere.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelStartClickHere.Click += new System.EventHandler(this.labelStartClickHere_Click);
            // 
            // panelStartHeader
            // 
            this.panelStartHeader.BackColor = System.Drawing.SystemColors.Control;
            this.panelStartHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelStartHeader.Location = new System.Drawing.Point(0, 0);
            this.panelStartHeader.Name = "panelStartHeader";
            this.panelStartHeader.Size = new System.Drawing.Size(312, 20);
            this.panelStartHeader.TabIndex = 0;
            // 
            // IxdedorProject
            // 
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Controls.Add(this.panelStart);
            this.Controls.Add(this.treeList);
            this.Name = "IxdedorProject";
            this.Size = new System.Drawing.Size(312, 288);
            ((System.ComponentModel.ISupportInitialize)(this.treeList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEditOutline)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxPriorityAndRank)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageComboFlag)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonEditOwner)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxCategories)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateEditStartDate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateEditDueDate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinEditDuration)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonEditAlreadyAssigned)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEditUnselectable)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEditReadOnly)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateEditReadOnly)).EndInit();
            this.panelStart.ResumeLayout(false);
            this.panelStartBody.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
