/*
 * The designer part of the quick prioritize window: creates the month calendar and date banner at the
 * top, the Daily/Master tab strip, and one panel per rank letter (A, B, C) holding its caption, its
 * add-a-task text box and its grid. Each grid's columns stand in the order the other parts read them
 * by position: 0 IsCompleted, 1 DueDate, 2 Status (completed check), 3 PriorityRank, 4 Subject,
 * 5 the "Status" image column, 6 Project, 7 ItemRank (the entry id), 8 IsChanged, 9 ProjId,
 * 10 Rank (the status text) and 11 Categories. The grids and views are wired to the handlers of
 * the other parts.
 */
using System.Windows.Forms;

namespace QuickPrioritize
{
	public partial class frmQuickPrioritize
	{
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.planCalendar = new Janus.Windows.Schedule.Calendar();
			this.usrCalendar1 = new WeeklyPlanning.usrCalendar();
			this.label4 = new System.Windows.Forms.Label();
			this.tabControlDailyToMaster = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.gpBoxSpread = new System.Windows.Forms.GroupBox();
			this.panelA = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxAddATask = new System.Windows.Forms.TextBox();
			this.gridATask = new DevExpress.XtraGrid.GridControl();
			this.gridViewA = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.IsCompletedA = new DevExpress.XtraGrid.Columns.GridColumn();
			this.DueDate = new DevExpress.XtraGrid.Columns.GridColumn();
			this.StatusA = new DevExpress.XtraGrid.Columns.GridColumn();
			this.PriorityRankA = new DevExpress.XtraGrid.Columns.GridColumn();
			this.Subject = new DevExpress.XtraGrid.Columns.GridColumn();
			this.Status = new DevExpress.XtraGrid.Columns.GridColumn();
			this.Project = new DevExpress.XtraGrid.Columns.GridColumn();
			this.ItemRankA = new DevExpress.XtraGrid.Columns.GridColumn();
			this.IsChanged = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn19 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn22 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.Categories = new DevExpress.XtraGrid.Columns.GridColumn();
			this.repositoryItemTextEdit37 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemTextEdit38 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemTextEdit39 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemTextEdit40 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemTextEdit41 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemCheckEdit7 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
			this.ProjectComboBoxA = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
			this.repositoryItemComboBox12 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
			this.ComboCategoriesA = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
			this.panelB = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.textBoxAddBTask = new System.Windows.Forms.TextBox();
			this.gridBTask = new DevExpress.XtraGrid.GridControl();
			this.gridViewB = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.gridColumn1 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn2 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn3 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn4 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn5 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn6 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn7 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn8 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn9 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn20 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn24 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.CategoriesB = new DevExpress.XtraGrid.Columns.GridColumn();
			this.repositoryItemTextEdit43 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemTextEdit44 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemTextEdit45 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemTextEdit46 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemTextEdit47 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemTextEdit48 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemCheckEdit8 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
			this.ProjectComboBoxB = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
			this.repositoryItemComboBox14 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
			this.ComboCategoriesB = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
			this.panelC = new System.Windows.Forms.Panel();
			this.label3 = new System.Windows.Forms.Label();
			this.textBoxAddCTask = new System.Windows.Forms.TextBox();
			this.gridCTask = new DevExpress.XtraGrid.GridControl();
			this.gridViewC = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.gridColumn10 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn11 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn12 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn13 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn14 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn15 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn16 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn17 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn18 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn21 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridColumn23 = new DevExpress.XtraGrid.Columns.GridColumn();
			this.CategoriesC = new DevExpress.XtraGrid.Columns.GridColumn();
			this.repositoryItemTextEdit49 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemTextEdit50 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemTextEdit51 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemTextEdit52 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemTextEdit53 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemTextEdit54 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.repositoryItemCheckEdit9 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
			this.ProjectComboBoxC = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
			this.repositoryItemComboBox16 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
			this.ComboCategoriesC = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
			this.chkAutoRank = new System.Windows.Forms.CheckBox();
			this.btnSave = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.label5 = new System.Windows.Forms.Label();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			((System.ComponentModel.ISupportInitialize)(this.planCalendar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridATask)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridViewA)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridBTask)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridViewB)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridCTask)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridViewC)).BeginInit();
			this.tabControlDailyToMaster.SuspendLayout();
			this.gpBoxSpread.SuspendLayout();
			this.panelA.SuspendLayout();
			this.panelB.SuspendLayout();
			this.panelC.SuspendLayout();
			this.SuspendLayout();
			// 
			// planCalendar
			// 
			this.planCalendar.AllowDrop = true;
			this.planCalendar.Location = new System.Drawing.Point(8, 8);
			this.planCalendar.Name = "planCalendar";
			this.planCalendar.Size = new System.Drawing.Size(500, 144);
			this.planCalendar.TabIndex = 0;
			this.planCalendar.CurrentDateChanged += new System.EventHandler(this.calQP_CurrentDateChanged);
			this.planCalendar.DatesChanged += new System.EventHandler(this.calQP_DatesChanged);
			this.planCalendar.Click += new System.EventHandler(this.calQP_Click);
			this.planCalendar.KeyUp += new System.Windows.Forms.KeyEventHandler(this.calQP_KeyUp);
			this.planCalendar.DragDrop += new System.Windows.Forms.DragEventHandler(this.calQP_DragDrop);
			this.planCalendar.DragOver += new System.Windows.Forms.DragEventHandler(this.calQP_DragOver);
			// 
			// usrCalendar1
			// 
			this.usrCalendar1.Location = new System.Drawing.Point(520, 8);
			this.usrCalendar1.Name = "usrCalendar1";
			this.usrCalendar1.Size = new System.Drawing.Size(400, 41);
			this.usrCalendar1.TabIndex = 1;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(520, 60);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(380, 13);
			this.label4.TabIndex = 2;
			this.label4.Text = "Drag tasks between lists to rank them, or onto a date to move them.";
			// 
			// chkAutoRank
			// 
			this.chkAutoRank.AutoSize = true;
			this.chkAutoRank.Location = new System.Drawing.Point(520, 84);
			this.chkAutoRank.Name = "chkAutoRank";
			this.chkAutoRank.Size = new System.Drawing.Size(80, 17);
			this.chkAutoRank.TabIndex = 3;
			this.chkAutoRank.Text = "Auto Rank";
			this.chkAutoRank.Click += new System.EventHandler(this.chkAutoRank_Click);
			// 
			// tabControlDailyToMaster
			// 
			this.tabControlDailyToMaster.AllowDrop = true;
			this.tabControlDailyToMaster.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.tabControlDailyToMaster.Controls.Add(this.tabPage1);
			this.tabControlDailyToMaster.Controls.Add(this.tabPage2);
			this.tabControlDailyToMaster.Location = new System.Drawing.Point(0, 160);
			this.tabControlDailyToMaster.Name = "tabControlDailyToMaster";
			this.tabControlDailyToMaster.SelectedIndex = 0;
			this.tabControlDailyToMaster.Size = new System.Drawing.Size(920, 24);
			this.tabControlDailyToMaster.TabIndex = 4;
			this.tabControlDailyToMaster.SelectedIndexChanged += new System.EventHandler(this.tabControlDailyToMaster_SelectedIndexChanged);
			this.tabControlDailyToMaster.DragDrop += new System.Windows.Forms.DragEventHandler(this.tabControlDailyToMaster_DragDrop);
			this.tabControlDailyToMaster.DragOver += new System.Windows.Forms.DragEventHandler(this.tabControlDailyToMaster_DragOver);
			// 
			// tabPage1
			// 
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Size = new System.Drawing.Size(912, 0);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "Daily Tasks";
			// 
			// tabPage2
			// 
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Size = new System.Drawing.Size(912, 0);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "Master Tasks";
			// 
			// gpBoxSpread
			// 
			this.gpBoxSpread.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.gpBoxSpread.Controls.Add(this.panelA);
			this.gpBoxSpread.Controls.Add(this.panelB);
			this.gpBoxSpread.Controls.Add(this.panelC);
			this.gpBoxSpread.Location = new System.Drawing.Point(0, 184);
			this.gpBoxSpread.Name = "gpBoxSpread";
			this.gpBoxSpread.Size = new System.Drawing.Size(920, 400);
			this.gpBoxSpread.TabIndex = 5;
			this.gpBoxSpread.TabStop = false;
			// 
			// panelA
			// 
			this.panelA.Controls.Add(this.gridATask);
			this.panelA.Controls.Add(this.textBoxAddATask);
			this.panelA.Controls.Add(this.label1);
			this.panelA.Location = new System.Drawing.Point(0, 8);
			this.panelA.Name = "panelA";
			this.panelA.Size = new System.Drawing.Size(300, 390);
			this.panelA.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(300, 20);
			this.label1.TabIndex = 0;
			this.label1.Text = "A - High";
			// 
			// textBoxAddATask
			// 
			this.textBoxAddATask.Dock = System.Windows.Forms.DockStyle.Top;
			this.textBoxAddATask.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.textBoxAddATask.Name = "textBoxAddATask";
			this.textBoxAddATask.Size = new System.Drawing.Size(300, 20);
			this.textBoxAddATask.TabIndex = 1;
			this.textBoxAddATask.Click += new System.EventHandler(this.textBoxAddATask_Click);
			this.textBoxAddATask.Leave += new System.EventHandler(this.textBoxAddATask_Leave);
			this.textBoxAddATask.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxAddATask_KeyPress);
			// 
			// gridATask
			// 
			this.gridATask.AllowDrop = true;
			this.gridATask.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridATask.MainView = this.gridViewA;
			this.gridATask.Name = "gridATask";
			this.gridATask.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {this.repositoryItemTextEdit37, this.repositoryItemTextEdit38, this.repositoryItemTextEdit39, this.repositoryItemTextEdit40, this.repositoryItemTextEdit41, this.repositoryItemCheckEdit7, this.ProjectComboBoxA, this.repositoryItemComboBox12, this.ComboCategoriesA});
			this.gridATask.Size = new System.Drawing.Size(300, 350);
			this.gridATask.TabIndex = 2;
			this.gridATask.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {this.gridViewA});
			this.gridATask.DragDrop += new System.Windows.Forms.DragEventHandler(this.gridATask_DragDrop);
			this.gridATask.DragLeave += new System.EventHandler(this.gridATask_DragLeave);
			this.gridATask.DragOver += new System.Windows.Forms.DragEventHandler(this.gridATask_DragOver);
			this.gridATask.KeyDown += new System.Windows.Forms.KeyEventHandler(this.gridATask_KeyDown);
			this.gridATask.Leave += new System.EventHandler(this.gridATask_Leave);
			this.gridATask.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gridATask_MouseDown);
			this.gridATask.MouseMove += new System.Windows.Forms.MouseEventHandler(this.gridATask_MouseMove);
			this.gridATask.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gridATask_MouseUp);
			// 
			// gridViewA
			// 
			this.gridViewA.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {this.IsCompletedA, this.DueDate, this.StatusA, this.PriorityRankA, this.Subject, this.Status, this.Project, this.ItemRankA, this.IsChanged, this.gridColumn19, this.gridColumn22, this.Categories});
			this.gridViewA.GridControl = this.gridATask;
			this.gridViewA.Name = "gridViewA";
			this.gridViewA.OptionsCustomization.AllowGroup = false;
			this.gridViewA.OptionsView.ShowGroupPanel = false;
			this.gridViewA.OptionsView.ShowIndicator = false;
			this.gridViewA.CellValueChanging += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridViewA_CellValueChanging);
			this.gridViewA.Click += new System.EventHandler(this.gridViewA_Click);
			this.gridViewA.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.gridViewA_CustomDrawCell);
			this.gridViewA.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gridViewA_MouseUp);
			this.gridViewA.RowStyle += new DevExpress.XtraGrid.Views.Grid.RowStyleEventHandler(this.gridViewA_RowStyle);
			this.gridViewA.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.gridViewA_ShowingEditor);
			// 
			// IsCompletedA
			// 
			this.IsCompletedA.Caption = "Completed";
			this.IsCompletedA.FieldName = "IsCompleted";
			this.IsCompletedA.Name = "IsCompletedA";
			// 
			// DueDate
			// 
			this.DueDate.Caption = "Due Date";
			this.DueDate.ColumnEdit = this.repositoryItemTextEdit37;
			this.DueDate.FieldName = "DueDate";
			this.DueDate.Name = "DueDate";
			// 
			// StatusA
			// 
			this.StatusA.Caption = "Done";
			this.StatusA.ColumnEdit = this.repositoryItemCheckEdit7;
			this.StatusA.FieldName = "Status";
			this.StatusA.Name = "StatusA";
			this.StatusA.Visible = true;
			this.StatusA.VisibleIndex = 0;
			this.StatusA.Width = 40;
			// 
			// PriorityRankA
			// 
			this.PriorityRankA.Caption = "Rank";
			this.PriorityRankA.ColumnEdit = this.repositoryItemTextEdit38;
			this.PriorityRankA.FieldName = "PriorityRank";
			this.PriorityRankA.Name = "PriorityRankA";
			this.PriorityRankA.Visible = true;
			this.PriorityRankA.VisibleIndex = 2;
			this.PriorityRankA.Width = 40;
			// 
			// Subject
			// 
			this.Subject.Caption = "Subject";
			this.Subject.ColumnEdit = this.repositoryItemTextEdit39;
			this.Subject.FieldName = "Subject";
			this.Subject.Name = "Subject";
			this.Subject.Visible = true;
			this.Subject.VisibleIndex = 3;
			this.Subject.Width = 150;
			// 
			// Status
			// 
			this.Status.Caption = "Status";
			this.Status.Name = "Status";
			this.Status.OptionsColumn.AllowEdit = false;
			this.Status.Visible = true;
			this.Status.VisibleIndex = 1;
			this.Status.Width = 40;
			// 
			// Project
			// 
			this.Project.Caption = "Project";
			this.Project.ColumnEdit = this.ProjectComboBoxA;
			this.Project.FieldName = "Project";
			this.Project.Name = "Project";
			this.Project.Visible = true;
			this.Project.VisibleIndex = 4;
			this.Project.Width = 70;
			// 
			// ItemRankA
			// 
			this.ItemRankA.Caption = "ItemRank";
			this.ItemRankA.ColumnEdit = this.repositoryItemTextEdit40;
			this.ItemRankA.FieldName = "ItemRank";
			this.ItemRankA.Name = "ItemRankA";
			// 
			// IsChanged
			// 
			this.IsChanged.Caption = "IsChanged";
			this.IsChanged.ColumnEdit = this.repositoryItemTextEdit41;
			this.IsChanged.FieldName = "IsChanged";
			this.IsChanged.Name = "IsChanged";
			// 
			// gridColumn19
			// 
			this.gridColumn19.Caption = "ProjId";
			this.gridColumn19.FieldName = "ProjId";
			this.gridColumn19.Name = "gridColumn19";
			// 
			// gridColumn22
			// 
			this.gridColumn22.Caption = "State";
			this.gridColumn22.ColumnEdit = this.repositoryItemComboBox12;
			this.gridColumn22.FieldName = "Rank";
			this.gridColumn22.Name = "gridColumn22";
			// 
			// Categories
			// 
			this.Categories.Caption = "Categories";
			this.Categories.ColumnEdit = this.ComboCategoriesA;
			this.Categories.FieldName = "Categories";
			this.Categories.Name = "Categories";
			this.Categories.Visible = true;
			this.Categories.VisibleIndex = 5;
			this.Categories.Width = 70;
			// 
			// repositoryItemTextEdit37
			// 
			this.repositoryItemTextEdit37.AutoHeight = false;
			this.repositoryItemTextEdit37.Name = "repositoryItemTextEdit37";
			// 
			// repositoryItemTextEdit38
			// 
			this.repositoryItemTextEdit38.AutoHeight = false;
			this.repositoryItemTextEdit38.Name = "repositoryItemTextEdit38";
			// 
			// repositoryItemTextEdit39
			// 
			this.repositoryItemTextEdit39.AutoHeight = false;
			this.repositoryItemTextEdit39.Name = "repositoryItemTextEdit39";
			// 
			// repositoryItemTextEdit40
			// 
			this.repositoryItemTextEdit40.AutoHeight = false;
			this.repositoryItemTextEdit40.Name = "repositoryItemTextEdit40";
			// 
			// repositoryItemTextEdit41
			// 
			this.repositoryItemTextEdit41.AutoHeight = false;
			this.repositoryItemTextEdit41.Name = "repositoryItemTextEdit41";
			// 
			// repositoryItemCheckEdit7
			// 
			this.repositoryItemCheckEdit7.AutoHeight = false;
			this.repositoryItemCheckEdit7.Name = "repositoryItemCheckEdit7";
			// 
			// ProjectComboBoxA
			// 
			this.ProjectComboBoxA.AutoHeight = false;
			this.ProjectComboBoxA.Name = "ProjectComboBoxA";
			this.ProjectComboBoxA.CloseUp += new DevExpress.XtraEditors.Controls.CloseUpEventHandler(this.ProjectComboBoxA_CloseUp);
			// 
			// repositoryItemComboBox12
			// 
			this.repositoryItemComboBox12.AutoHeight = false;
			this.repositoryItemComboBox12.Name = "repositoryItemComboBox12";
			this.repositoryItemComboBox12.Items.AddRange(new object[] {"Normal", "Completed", "Delegate", "In Process"});
			// 
			// ComboCategoriesA
			// 
			this.ComboCategoriesA.AutoHeight = false;
			this.ComboCategoriesA.Name = "ComboCategoriesA";
			// 
			// panelB
			// 
			this.panelB.Controls.Add(this.gridBTask);
			this.panelB.Controls.Add(this.textBoxAddBTask);
			this.panelB.Controls.Add(this.label2);
			this.panelB.Location = new System.Drawing.Point(300, 8);
			this.panelB.Name = "panelB";
			this.panelB.Size = new System.Drawing.Size(300, 390);
			this.panelB.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.Dock = System.Windows.Forms.DockStyle.Top;
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(300, 20);
			this.label2.TabIndex = 0;
			this.label2.Text = "B - Normal";
			// 
			// textBoxAddBTask
			// 
			this.textBoxAddBTask.Dock = System.Windows.Forms.DockStyle.Top;
			this.textBoxAddBTask.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.textBoxAddBTask.Name = "textBoxAddBTask";
			this.textBoxAddBTask.Size = new System.Drawing.Size(300, 20);
			this.textBoxAddBTask.TabIndex = 1;
			this.textBoxAddBTask.Click += new System.EventHandler(this.textBoxAddBTask_Click);
			this.textBoxAddBTask.Leave += new System.EventHandler(this.textBoxAddBTask_Leave);
			this.textBoxAddBTask.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxAddBTask_KeyPress);
			// 
			// gridBTask
			// 
			this.gridBTask.AllowDrop = true;
			this.gridBTask.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridBTask.MainView = this.gridViewB;
			this.gridBTask.Name = "gridBTask";
			this.gridBTask.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {this.repositoryItemTextEdit43, this.repositoryItemTextEdit44, this.repositoryItemTextEdit45, this.repositoryItemTextEdit46, this.repositoryItemTextEdit47, this.repositoryItemTextEdit48, this.repositoryItemCheckEdit8, this.ProjectComboBoxB, this.repositoryItemComboBox14, this.ComboCategoriesB});
			this.gridBTask.Size = new System.Drawing.Size(300, 350);
			this.gridBTask.TabIndex = 2;
			this.gridBTask.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {this.gridViewB});
			this.gridBTask.DragDrop += new System.Windows.Forms.DragEventHandler(this.gridBTask_DragDrop);
			this.gridBTask.DragLeave += new System.EventHandler(this.gridBTask_DragLeave);
			this.gridBTask.DragOver += new System.Windows.Forms.DragEventHandler(this.gridBTask_DragOver);
			this.gridBTask.KeyDown += new System.Windows.Forms.KeyEventHandler(this.gridBTask_KeyDown);
			this.gridBTask.Leave += new System.EventHandler(this.gridBTask_Leave);
			this.gridBTask.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gridBTask_MouseDown);
			this.gridBTask.MouseMove += new System.Windows.Forms.MouseEventHandler(this.gridBTask_MouseMove);
			this.gridBTask.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gridBTask_MouseUp);
			// 
			// gridViewB
			// 
			this.gridViewB.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {this.gridColumn1, this.gridColumn2, this.gridColumn3, this.gridColumn4, this.gridColumn5, this.gridColumn6, this.gridColumn7, this.gridColumn8, this.gridColumn9, this.gridColumn20, this.gridColumn24, this.CategoriesB});
			this.gridViewB.GridControl = this.gridBTask;
			this.gridViewB.Name = "gridViewB";
			this.gridViewB.OptionsCustomization.AllowGroup = false;
			this.gridViewB.OptionsView.ShowGroupPanel = false;
			this.gridViewB.OptionsView.ShowIndicator = false;
			this.gridViewB.CellValueChanging += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridViewB_CellValueChanging);
			this.gridViewB.Click += new System.EventHandler(this.gridViewB_Click);
			this.gridViewB.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.gridViewB_CustomDrawCell);
			this.gridViewB.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gridViewB_MouseUp);
			this.gridViewB.RowStyle += new DevExpress.XtraGrid.Views.Grid.RowStyleEventHandler(this.gridViewB_RowStyle);
			this.gridViewB.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.gridViewB_ShowingEditor);
			// 
			// gridColumn1
			// 
			this.gridColumn1.Caption = "Completed";
			this.gridColumn1.ColumnEdit = this.repositoryItemTextEdit43;
			this.gridColumn1.FieldName = "IsCompleted";
			this.gridColumn1.Name = "gridColumn1";
			// 
			// gridColumn2
			// 
			this.gridColumn2.Caption = "Due Date";
			this.gridColumn2.ColumnEdit = this.repositoryItemTextEdit44;
			this.gridColumn2.FieldName = "DueDate";
			this.gridColumn2.Name = "gridColumn2";
			// 
			// gridColumn3
			// 
			this.gridColumn3.Caption = "Done";
			this.gridColumn3.ColumnEdit = this.repositoryItemCheckEdit8;
			this.gridColumn3.FieldName = "Status";
			this.gridColumn3.Name = "gridColumn3";
			this.gridColumn3.Visible = true;
			this.gridColumn3.VisibleIndex = 0;
			this.gridColumn3.Width = 40;
			// 
			// gridColumn4
			// 
			this.gridColumn4.Caption = "Rank";
			this.gridColumn4.ColumnEdit = this.repositoryItemTextEdit45;
			this.gridColumn4.FieldName = "PriorityRank";
			this.gridColumn4.Name = "gridColumn4";
			this.gridColumn4.Visible = true;
			this.gridColumn4.VisibleIndex = 2;
			this.gridColumn4.Width = 40;
			// 
			// gridColumn5
			// 
			this.gridColumn5.Caption = "Subject";
			this.gridColumn5.ColumnEdit = this.repositoryItemTextEdit46;
			this.gridColumn5.FieldName = "Subject";
			this.gridColumn5.Name = "gridColumn5";
			this.gridColumn5.Visible = true;
			this.gridColumn5.VisibleIndex = 3;
			this.gridColumn5.Width = 150;
			// 
			// gridColumn6
			// 
			this.gridColumn6.Caption = "Status";
			this.gridColumn6.Name = "gridColumn6";
			this.gridColumn6.OptionsColumn.AllowEdit = false;
			this.gridColumn6.Visible = true;
			this.gridColumn6.VisibleIndex = 1;
			this.gridColumn6.Width = 40;
			// 
			// gridColumn7
			// 
			this.gridColumn7.Caption = "Project";
			this.gridColumn7.ColumnEdit = this.ProjectComboBoxB;
			this.gridColumn7.FieldName = "Project";
			this.gridColumn7.Name = "gridColumn7";
			this.gridColumn7.Visible = true;
			this.gridColumn7.VisibleIndex = 4;
			this.gridColumn7.Width = 70;
			// 
			// gridColumn8
			// 
			this.gridColumn8.Caption = "ItemRank";
			this.gridColumn8.ColumnEdit = this.repositoryItemTextEdit47;
			this.gridColumn8.FieldName = "ItemRank";
			this.gridColumn8.Name = "gridColumn8";
			// 
			// gridColumn9
			// 
			this.gridColumn9.Caption = "IsChanged";
			this.gridColumn9.ColumnEdit = this.repositoryItemTextEdit48;
			this.gridColumn9.FieldName = "IsChanged";
			this.gridColumn9.Name = "gridColumn9";
			// 
			// gridColumn20
			// 
			this.gridColumn20.Caption = "ProjId";
			this.gridColumn20.FieldName = "ProjId";
			this.gridColumn20.Name = "gridColumn20";
			// 
			// gridColumn24
			// 
			this.gridColumn24.Caption = "State";
			this.gridColumn24.ColumnEdit = this.repositoryItemComboBox14;
			this.gridColumn24.FieldName = "Rank";
			this.gridColumn24.Name = "gridColumn24";
			// 
			// CategoriesB
			// 
			this.CategoriesB.Caption = "Categories";
			this.CategoriesB.ColumnEdit = this.ComboCategoriesB;
			this.CategoriesB.FieldName = "Categories";
			this.CategoriesB.Name = "CategoriesB";
			this.CategoriesB.Visible = true;
			this.CategoriesB.VisibleIndex = 5;
			this.CategoriesB.Width = 70;
			// 
			// repositoryItemTextEdit43
			// 
			this.repositoryItemTextEdit43.AutoHeight = false;
			this.repositoryItemTextEdit43.Name = "repositoryItemTextEdit43";
			// 
			// repositoryItemTextEdit44
			// 
			this.repositoryItemTextEdit44.AutoHeight = false;
			this.repositoryItemTextEdit44.Name = "repositoryItemTextEdit44";
			// 
			// repositoryItemTextEdit45
			// 
			this.repositoryItemTextEdit45.AutoHeight = false;
			this.repositoryItemTextEdit45.Name = "repositoryItemTextEdit45";
			// 
			// repositoryItemTextEdit46
			// 
			this.repositoryItemTextEdit46.AutoHeight = false;
			this.repositoryItemTextEdit46.Name = "repositoryItemTextEdit46";
			// 
			// repositoryItemTextEdit47
			// 
			this.repositoryItemTextEdit47.AutoHeight = false;
			this.repositoryItemTextEdit47.Name = "repositoryItemTextEdit47";
			// 
			// repositoryItemTextEdit48
			// 
			this.repositoryItemTextEdit48.AutoHeight = false;
			this.repositoryItemTextEdit48.Name = "repositoryItemTextEdit48";
			// 
			// repositoryItemCheckEdit8
			// 
			this.repositoryItemCheckEdit8.AutoHeight = false;
			this.repositoryItemCheckEdit8.Name = "repositoryItemCheckEdit8";
			// 
			// ProjectComboBoxB
			// 
			this.ProjectComboBoxB.AutoHeight = false;
			this.ProjectComboBoxB.Name = "ProjectComboBoxB";
			this.ProjectComboBoxB.CloseUp += new DevExpress.XtraEditors.Controls.CloseUpEventHandler(this.ProjectComboBoxB_CloseUp);
			// 
			// repositoryItemComboBox14
			// 
			this.repositoryItemComboBox14.AutoHeight = false;
			this.repositoryItemComboBox14.Name = "repositoryItemComboBox14";
			this.repositoryItemComboBox14.Items.AddRange(new object[] {"Normal", "Completed", "Delegate", "In Process"});
			// 
			// ComboCategoriesB
			// 
			this.ComboCategoriesB.AutoHeight = false;
			this.ComboCategoriesB.Name = "ComboCategoriesB";
			// 
			// panelC
			// 
			this.panelC.Controls.Add(this.gridCTask);
			this.panelC.Controls.Add(this.textBoxAddCTask);
			this.panelC.Controls.Add(this.label3);
			this.panelC.Location = new System.Drawing.Point(600, 8);
			this.panelC.Name = "panelC";
			this.panelC.Size = new System.Drawing.Size(300, 390);
			this.panelC.TabIndex = 2;
			// 
			// label3
			// 
			this.label3.Dock = System.Windows.Forms.DockStyle.Top;
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(300, 20);
			this.label3.TabIndex = 0;
			this.label3.Text = "C - Low";
			// 
			// textBoxAddCTask
			// 
			this.textBoxAddCTask.Dock = System.Windows.Forms.DockStyle.Top;
			this.textBoxAddCTask.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.textBoxAddCTask.Name = "textBoxAddCTask";
			this.textBoxAddCTask.Size = new System.Drawing.Size(300, 20);
			this.textBoxAddCTask.TabIndex = 1;
			this.textBoxAddCTask.Click += new System.EventHandler(this.textBoxAddCTask_Click);
			this.textBoxAddCTask.Leave += new System.EventHandler(this.textBoxAddCTask_Leave);
			this.textBoxAddCTask.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxAddCTask_KeyPress);
			// 
			// gridCTask
			// 
			this.gridCTask.AllowDrop = true;
			this.gridCTask.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridCTask.MainView = this.gridViewC;
			this.gridCTask.Name = "gridCTask";
			this.gridCTask.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {this.repositoryItemTextEdit49, this.repositoryItemTextEdit50, this.repositoryItemTextEdit51, this.repositoryItemTextEdit52, this.repositoryItemTextEdit53, this.repositoryItemTextEdit54, this.repositoryItemCheckEdit9, this.ProjectComboBoxC, this.repositoryItemComboBox16, this.ComboCategoriesC});
			this.gridCTask.Size = new System.Drawing.Size(300, 350);
			this.gridCTask.TabIndex = 2;
			this.gridCTask.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {this.gridViewC});
			this.gridCTask.DragDrop += new System.Windows.Forms.DragEventHandler(this.gridCTask_DragDrop);
			this.gridCTask.DragLeave += new System.EventHandler(this.gridCTask_DragLeave);
			this.gridCTask.DragOver += new System.Windows.Forms.DragEventHandler(this.gridCTask_DragOver);
			this.gridCTask.KeyDown += new System.Windows.Forms.KeyEventHandler(this.gridCTask_KeyDown);
			this.gridCTask.Leave += new System.EventHandler(this.gridCTask_Leave);
			this.gridCTask.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gridCTask_MouseDown);
			this.gridCTask.MouseMove += new System.Windows.Forms.MouseEventHandler(this.gridCTask_MouseMove);
			this.gridCTask.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gridCTask_MouseUp);
			// 
			// gridViewC
			// 
			this.gridViewC.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {this.gridColumn10, this.gridColumn11, this.gridColumn12, this.gridColumn13, this.gridColumn14, this.gridColumn15, this.gridColumn16, this.gridColumn17, this.gridColumn18, this.gridColumn21, this.gridColumn23, this.CategoriesC});
			this.gridViewC.GridControl = this.gridCTask;
			this.gridViewC.Name = "gridViewC";
			this.gridViewC.OptionsCustomization.AllowGroup = false;
			this.gridViewC.OptionsView.ShowGroupPanel = false;
			this.gridViewC.OptionsView.ShowIndicator = false;
			this.gridViewC.CellValueChanging += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridViewC_CellValueChanging);
			this.gridViewC.Click += new System.EventHandler(this.gridViewC_Click);
			this.gridViewC.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.gridViewC_CustomDrawCell);
			this.gridViewC.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gridViewC_MouseUp);
			this.gridViewC.RowStyle += new DevExpress.XtraGrid.Views.Grid.RowStyleEventHandler(this.gridViewC_RowStyle);
			this.gridViewC.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.gridViewC_ShowingEditor);
			// 
			// gridColumn10
			// 
			this.gridColumn10.Caption = "Completed";
			this.gridColumn10.ColumnEdit = this.repositoryItemTextEdit49;
			this.gridColumn10.FieldName = "IsCompleted";
			this.gridColumn10.Name = "gridColumn10";
			// 
			// gridColumn11
			// 
			this.gridColumn11.Caption = "Due Date";
			this.gridColumn11.ColumnEdit = this.repositoryItemTextEdit50;
			this.gridColumn11.FieldName = "DueDate";
			this.gridColumn11.Name = "gridColumn11";
			// 
			// gridColumn12
			// 
			this.gridColumn12.Caption = "Done";
			this.gridColumn12.ColumnEdit = this.repositoryItemCheckEdit9;
			this.gridColumn12.FieldName = "Status";
			this.gridColumn12.Name = "gridColumn12";
			this.gridColumn12.Visible = true;
			this.gridColumn12.VisibleIndex = 0;
			this.gridColumn12.Width = 40;
			// 
			// gridColumn13
			// 
			this.gridColumn13.Caption = "Rank";
			this.gridColumn13.ColumnEdit = this.repositoryItemTextEdit51;
			this.gridColumn13.FieldName = "PriorityRank";
			this.gridColumn13.Name = "gridColumn13";
			this.gridColumn13.Visible = true;
			this.gridColumn13.VisibleIndex = 2;
			this.gridColumn13.Width = 40;
			// 
			// gridColumn14
			// 
			this.gridColumn14.Caption = "Subject";
			this.gridColumn14.ColumnEdit = this.repositoryItemTextEdit52;
			this.gridColumn14.FieldName = "Subject";
			this.gridColumn14.Name = "gridColumn14";
			this.gridColumn14.Visible = true;
			this.gridColumn14.VisibleIndex = 3;
			this.gridColumn14.Width = 150;
			// 
			// gridColumn15
			// 
			this.gridColumn15.Caption = "Status";
			this.gridColumn15.Name = "gridColumn15";
			this.gridColumn15.OptionsColumn.AllowEdit = false;
			this.gridColumn15.Visible = true;
			this.gridColumn15.VisibleIndex = 1;
			this.gridColumn15.Width = 40;
			// 
			// gridColumn16
			// 
			this.gridColumn16.Caption = "Project";
			this.gridColumn16.ColumnEdit = this.ProjectComboBoxC;
			this.gridColumn16.FieldName = "Project";
			this.gridColumn16.Name = "gridColumn16";
			this.gridColumn16.Visible = true;
			this.gridColumn16.VisibleIndex = 4;
			this.gridColumn16.Width = 70;
			// 
			// gridColumn17
			// 
			this.gridColumn17.Caption = "ItemRank";
			this.gridColumn17.ColumnEdit = this.repositoryItemTextEdit53;
			this.gridColumn17.FieldName = "ItemRank";
			this.gridColumn17.Name = "gridColumn17";
			// 
			// gridColumn18
			// 
			this.gridColumn18.Caption = "IsChanged";
			this.gridColumn18.ColumnEdit = this.repositoryItemTextEdit54;
			this.gridColumn18.FieldName = "IsChanged";
			this.gridColumn18.Name = "gridColumn18";
			// 
			// gridColumn21
			// 
			this.gridColumn21.Caption = "ProjId";
			this.gridColumn21.FieldName = "ProjId";
			this.gridColumn21.Name = "gridColumn21";
			// 
			// gridColumn23
			// 
			this.gridColumn23.Caption = "State";
			this.gridColumn23.ColumnEdit = this.repositoryItemComboBox16;
			this.gridColumn23.FieldName = "Rank";
			this.gridColumn23.Name = "gridColumn23";
			// 
			// CategoriesC
			// 
			this.CategoriesC.Caption = "Categories";
			this.CategoriesC.ColumnEdit = this.ComboCategoriesC;
			this.CategoriesC.FieldName = "Categories";
			this.CategoriesC.Name = "CategoriesC";
			this.CategoriesC.Visible = true;
			this.CategoriesC.VisibleIndex = 5;
			this.CategoriesC.Width = 70;
			// 
			// repositoryItemTextEdit49
			// 
			this.repositoryItemTextEdit49.AutoHeight = false;
			this.repositoryItemTextEdit49.Name = "repositoryItemTextEdit49";
			// 
			// repositoryItemTextEdit50
			// 
			this.repositoryItemTextEdit50.AutoHeight = false;
			this.repositoryItemTextEdit50.Name = "repositoryItemTextEdit50";
			// 
			// repositoryItemTextEdit51
			// 
			this.repositoryItemTextEdit51.AutoHeight = false;
			this.repositoryItemTextEdit51.Name = "repositoryItemTextEdit51";
			// 
			// repositoryItemTextEdit52
			// 
			this.repositoryItemTextEdit52.AutoHeight = false;
			this.repositoryItemTextEdit52.Name = "repositoryItemTextEdit52";
			// 
			// repositoryItemTextEdit53
			// 
			this.repositoryItemTextEdit53.AutoHeight = false;
			this.repositoryItemTextEdit53.Name = "repositoryItemTextEdit53";
			// 
			// repositoryItemTextEdit54
			// 
			this.repositoryItemTextEdit54.AutoHeight = false;
			this.repositoryItemTextEdit54.Name = "repositoryItemTextEdit54";
			// 
			// repositoryItemCheckEdit9
			// 
			this.repositoryItemCheckEdit9.AutoHeight = false;
			this.repositoryItemCheckEdit9.Name = "repositoryItemCheckEdit9";
			// 
			// ProjectComboBoxC
			// 
			this.ProjectComboBoxC.AutoHeight = false;
			this.ProjectComboBoxC.Name = "ProjectComboBoxC";
			this.ProjectComboBoxC.CloseUp += new DevExpress.XtraEditors.Controls.CloseUpEventHandler(this.ProjectComboBoxC_CloseUp);
			// 
			// repositoryItemComboBox16
			// 
			this.repositoryItemComboBox16.AutoHeight = false;
			this.repositoryItemComboBox16.Name = "repositoryItemComboBox16";
			this.repositoryItemComboBox16.Items.AddRange(new object[] {"Normal", "Completed", "Delegate", "In Process"});
			// 
			// ComboCategoriesC
			// 
			this.ComboCategoriesC.AutoHeight = false;
			this.ComboCategoriesC.Name = "ComboCategoriesC";
			// 
			// btnSave
			// 
			this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSave.Location = new System.Drawing.Point(752, 592);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(75, 23);
			this.btnSave.TabIndex = 6;
			this.btnSave.Text = "Save";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.Location = new System.Drawing.Point(836, 592);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// label5
			// 
			this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(8, 596);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(400, 13);
			this.label5.TabIndex = 8;
			this.label5.Text = "Click a task's status to complete, forward, delegate or delete it.";
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.Add(NordeRixSuiteAddIn.Images.ToolbarImages.GetSmallImage(NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex.ImgGestureNotComplete));
			this.imageList1.Images.Add(NordeRixSuiteAddIn.Images.ToolbarImages.GetSmallImage(NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex.ImgGestureComplete));
			this.imageList1.Images.Add(NordeRixSuiteAddIn.Images.ToolbarImages.GetSmallImage(NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex.ImgGestureDelegate));
			this.imageList1.Images.Add(NordeRixSuiteAddIn.Images.ToolbarImages.GetSmallImage(NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex.ImgGestureInProcess));
			// 
			// frmQuickPrioritize
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(920, 624);
			this.Controls.Add(this.planCalendar);
			this.Controls.Add(this.usrCalendar1);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.chkAutoRank);
			this.Controls.Add(this.tabControlDailyToMaster);
			this.Controls.Add(this.gpBoxSpread);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.label5);
			this.MinimizeBox = false;
			this.Name = "frmQuickPrioritize";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Quick Prioritize";
			this.Load += new System.EventHandler(this.frmQuickPrioritize_Load);
			this.Resize += new System.EventHandler(this.frmQuickPrioritize_Resize);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmQuickPrioritize_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.planCalendar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridATask)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridViewA)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridBTask)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridViewB)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridCTask)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridViewC)).EndInit();
			this.tabControlDailyToMaster.ResumeLayout(false);
			this.panelA.ResumeLayout(false);
			this.panelA.PerformLayout();
			this.panelB.ResumeLayout(false);
			this.panelB.PerformLayout();
			this.panelC.ResumeLayout(false);
			this.panelC.PerformLayout();
			this.gpBoxSpread.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
