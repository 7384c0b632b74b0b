namespace WeeklyPlanning.WeeklyPlanningControls
{
    partial class usrGoals
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(usrGoals));
            this.reptxtBody = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.treeListGoals = new DevExpress.XtraTreeList.TreeList();
            this.Subject = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.reptxtSubject = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.EntryID = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.Body = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.Deadline = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.repDateDeadline = new DevExpress.XtraEditors.Repository.RepositoryItemDateEdit();
            this.IsCompleted = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.LinkType = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.Order = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.repositoryItemDateEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemDateEdit();
            this.repositoryItemDateEdit3 = new DevExpress.XtraEditors.Repository.RepositoryItemDateEdit();
            this.imageCollection1 = new DevExpress.Utils.ImageCollection(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblNotes = new System.Windows.Forms.Label();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.txtBody = new System.Windows.Forms.TextBox();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbAddGoal = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbAddStep = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbLeft = new System.Windows.Forms.ToolStripButton();
            this.tsbRight = new System.Windows.Forms.ToolStripButton();
            this.tsbUp = new System.Windows.Forms.ToolStripButton();
            this.tsbDown = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbCut = new System.Windows.Forms.ToolStripButton();
            this.tsbCopy = new System.Windows.Forms.ToolStripButton();
            this.tsbPaste = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.reptxtBody)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treeListGoals)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.reptxtSubject)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repDateDeadline)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemDateEdit2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemDateEdit3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).BeginInit();
            this.panel1.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // reptxtBody
            // 
            this.reptxtBody.AutoHeight = false;
            this.reptxtBody.Name = "reptxtBody";
            // 
            // splitContainer1
            // 
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.treeListGoals);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.panel1);
            this.splitContainer1.Panel2.Controls.Add(this.txtBody);
            this.splitContainer1.Size = new System.Drawing.Size(884, 658);
            this.splitContainer1.SplitterDistance = 504;
            this.splitContainer1.TabIndex = 5;
            // 
            // treeListGoals
            // 
            this.treeListGoals.AllowDrop = true;
            this.treeListGoals.Appearance.FocusedRow.BackColor = System.Drawing.Color.White;
            this.treeListGoals.Appearance.FocusedRow.BackColor2 = System.Drawing.Color.FromArgb(255, 218, 151);
            this.treeListGoals.Appearance.FocusedRow.ForeColor = System.Drawing.Color.Black;
            this.treeListGoals.Appearance.FocusedRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.treeListGoals.Appearance.FocusedRow.Options.UseBackColor = true;
            this.treeListGoals.Appearance.FocusedRow.Options.UseForeColor = true;
            this.treeListGoals.Appearance.HideSelectionRow.BackColor = System.Drawing.Color.White;
            this.treeListGoals.Appearance.HideSelectionRow.BackColor2 = System.Drawing.Color.FromArgb(255, 233, 193);
            this.treeListGoals.Appearance.HideSelectionRow.ForeColor = System.Drawing.Color.Black;
            this.treeListGoals.Appearance.HideSelectionRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.treeListGoals.Appearance.HideSelectionRow.Options.UseBackColor = true;
            this.treeListGoals.Appearance.HideSelectionRow.Options.UseForeColor = true;
            this.treeListGoals.Appearance.SelectedRow.BackColor = System.Drawing.Color.White;
            this.treeListGoals.Appearance.SelectedRow.BackColor2 = System.Drawing.Color.FromArgb(255, 218, 151);
            this.treeListGoals.Appearance.SelectedRow.ForeColor = System.Drawing.Color.Black;
            this.treeListGoals.Appearance.SelectedRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            this.treeListGoals.Appearance.SelectedRow.Options.UseBackColor = true;
            this.treeListGoals.Appearance.SelectedRow.Options.UseForeColor = true;
            this.treeListGoals.Appearance.VertLine.BorderColor = System.Drawing.Color.Black;
            this.treeListGoals.Appearance.VertLine.Options.UseBorderColor = true;
            this.treeListGoals.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.Subject,
            this.EntryID,
            this.Body,
            this.Deadline,
            this.IsCompleted,
            this.LinkType,
            this.Order});
            this.treeListGoals.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeListGoals.FixedLineWidth = 1;
            this.treeListGoals.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.treeListGoals.Location = new System.Drawing.Point(0, 0);
            this.treeListGoals.Name = "treeListGoals";
            this.treeListGoals.OptionsBehavior.AllowExpandOnDblClick = false;
            this.treeListGoals.OptionsBehavior.AutoChangeParent = false;
            this.treeListGoals.OptionsBehavior.AutoFocusNewNode = true;
            this.treeListGoals.OptionsBehavior.AutoNodeHeight = false;
            this.treeListGoals.OptionsBehavior.ShowEditorOnMouseUp = true;
            this.treeListGoals.OptionsBehavior.SmartMouseHover = false;
            this.treeListGoals.OptionsView.ShowButtons = false;
            this.treeListGoals.OptionsView.ShowFocusedFrame = false;
            this.treeListGoals.OptionsView.ShowIndentAsRowStyle = true;
            this.treeListGoals.OptionsView.ShowIndicator = false;
            this.treeListGoals.OptionsView.ShowRoot = false;
            this.treeListGoals.OptionsView.ShowVertLines = false;
            this.treeListGoals.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repDateDeadline,
            this.reptxtSubject,
            this.repositoryItemDateEdit2,
            this.repositoryItemDateEdit3});
            this.treeListGoals.SelectImageList = this.imageCollection1;
            this.treeListGoals.Size = new System.Drawing.Size(502, 656);
            this.treeListGoals.TabIndex = 1;
            this.treeListGoals.TreeLevelWidth = 40;
            this.treeListGoals.TreeLineStyle = DevExpress.XtraTreeList.LineStyle.None;
            this.treeListGoals.MouseEnter += new System.EventHandler(this.treeListGoals_MouseEnter);
            this.treeListGoals.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeListGoals_MouseDown);
            this.treeListGoals.DragOver += new System.Windows.Forms.DragEventHandler(this.treeListGoals_DragOver);
            this.treeListGoals.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.treeListGoals_FocusedNodeChanged);
            this.treeListGoals.CustomDrawNodeImages += new DevExpress.XtraTreeList.CustomDrawNodeImagesEventHandler(this.treeListGoals_CustomDrawNodeImages);
            this.treeListGoals.CellValueChanging += new DevExpress.XtraTreeList.CellValueChangedEventHandler(this.treeListGoals_CellValueChanging);
            this.treeListGoals.MouseMove += new System.Windows.Forms.MouseEventHandler(this.treeListGoals_MouseMove);
            this.treeListGoals.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeListGoals_DragDrop);
            // 
            // Subject
            // 
            this.Subject.Caption = "Subject";
            this.Subject.ColumnEdit = this.reptxtSubject;
            this.Subject.FieldName = "Subject";
            this.Subject.MinWidth = 200;
            this.Subject.Name = "Subject";
            this.Subject.OptionsColumn.AllowMove = false;
            this.Subject.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.Subject.OptionsColumn.AllowSize = false;
            this.Subject.OptionsColumn.AllowSort = false;
            this.Subject.OptionsColumn.ShowInCustomizationForm = false;
            this.Subject.Visible = true;
            this.Subject.VisibleIndex = 0;
            this.Subject.Width = 500;
            // 
            // reptxtSubject
            // 
            this.reptxtSubject.AutoHeight = false;
            this.reptxtSubject.Name = "reptxtSubject";
            // 
            // EntryID
            // 
            this.EntryID.Caption = "EntryID";
            this.EntryID.FieldName = "EntryID";
            this.EntryID.Name = "EntryID";
            // 
            // Body
            // 
            this.Body.Caption = "Body";
            this.Body.ColumnEdit = this.reptxtBody;
            this.Body.FieldName = "Body";
            this.Body.Name = "Body";
            // 
            // Deadline
            // 
            this.Deadline.Caption = "Deadline";
            this.Deadline.ColumnEdit = this.repDateDeadline;
            this.Deadline.FieldName = "Deadline";
            this.Deadline.Name = "Deadline";
            this.Deadline.OptionsColumn.AllowMove = false;
            this.Deadline.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.Deadline.OptionsColumn.AllowSize = false;
            this.Deadline.OptionsColumn.AllowSort = false;
            this.Deadline.OptionsColumn.FixedWidth = true;
            this.Deadline.OptionsColumn.ShowInCustomizationForm = false;
            this.Deadline.Visible = true;
            this.Deadline.VisibleIndex = 1;
            this.Deadline.Width = 80;
            // 
            // repDateDeadline
            // 
            this.repDateDeadline.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.repDateDeadline.AutoHeight = false;
            this.repDateDeadline.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repDateDeadline.Name = "repDateDeadline";
            this.repDateDeadline.NullDate = new System.DateTime(4501, 1, 1, 0, 0, 0, 0);
            this.repDateDeadline.NullText = "None";
            this.repDateDeadline.VistaDisplayMode = DevExpress.Utils.DefaultBoolean.False;
            this.repDateDeadline.DateTimeChanged += new System.EventHandler(this.repositoryItemDateEdit1_DateTimeChanged);
            // 
            // IsCompleted
            // 
            this.IsCompleted.Caption = "IsCompleted";
            this.IsCompleted.FieldName = "IsCompleted";
            this.IsCompleted.Name = "IsCompleted";
            // 
            // LinkType
            // 
            this.LinkType.Caption = "LinkType";
            this.LinkType.FieldName = "LinkType";
            this.LinkType.Name = "LinkType";
            // 
            // Order
            // 
            this.Order.FieldName = "Order";
            this.Order.Name = "Order";
            // 
            // repositoryItemDateEdit2
            // 
            this.repositoryItemDateEdit2.AutoHeight = false;
            this.repositoryItemDateEdit2.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryItemDateEdit2.Name = "repositoryItemDateEdit2";
            // 
            // repositoryItemDateEdit3
            // 
            this.repositoryItemDateEdit3.AutoHeight = false;
            this.repositoryItemDateEdit3.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryItemDateEdit3.Name = "repositoryItemDateEdit3";
            // 
            // imageCollection1
            // 
            this.imageCollection1.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("imageCollection1.ImageStream")));
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lblNotes);
            this.panel1.Controls.Add(this.splitter1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(374, 21);
            this.panel1.TabIndex = 3;
            // 
            // lblNotes
            // 
            this.lblNotes.AutoSize = true;
            this.lblNotes.Location = new System.Drawing.Point(5, 3);
            this.lblNotes.Name = "lblNotes";
            this.lblNotes.Size = new System.Drawing.Size(52, 13);
            this.lblNotes.TabIndex = 2;
            this.lblNotes.Text = "Notes : ";
            // 
            // splitter1
            // 
            this.splitter1.Enabled = false;
            this.splitter1.Location = new System.Drawing.Point(0, 0);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 21);
            this.splitter1.TabIndex = 0;
            this.splitter1.TabStop = false;
            // 
            // txtBody
            // 
            this.txtBody.AcceptsReturn = true;
            this.txtBody.AcceptsTab = true;
            this.txtBody.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtBody.Location = new System.Drawing.Point(3, 19);
            this.txtBody.Multiline = true;
            this.txtBody.Name = "txtBody";
            this.txtBody.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtBody.Size = new System.Drawing.Size(368, 635);
            this.txtBody.TabIndex = 2;
            this.txtBody.Enter += new System.EventHandler(this.txtBody_Enter);
            this.txtBody.ModifiedChanged += new System.EventHandler(this.txtBody_ModifiedChanged);
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.toolStrip1);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.splitContainer1);
            this.splitContainer2.Size = new System.Drawing.Size(884, 687);
            this.splitContainer2.SplitterDistance = 25;
            this.splitContainer2.TabIndex = 6;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbAddGoal,
            this.toolStripSeparator1,
            this.tsbAddStep,
            this.toolStripSeparator3,
            this.tsbLeft,
            this.tsbRight,
            this.tsbUp,
            this.tsbDown,
            this.toolStripSeparator4,
            this.tsbDelete,
            this.toolStripSeparator2,
            this.tsbCut,
            this.tsbCopy,
            this.tsbPaste});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(884, 25);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tsbAddGoal
            // 
            this.tsbAddGoal.Font = new System.Drawing.Font("Arial", 8.25F);
            this.tsbAddGoal.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAddGoal.Name = "tsbAddGoal";
            this.tsbAddGoal.Size = new System.Drawing.Size(59, 22);
            this.tsbAddGoal.Text = "New Goal";
            this.tsbAddGoal.Click += new System.EventHandler(this.tsbAddGoal_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbAddStep
            // 
            this.tsbAddStep.Font = new System.Drawing.Font("Arial", 8.25F);
            this.tsbAddStep.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAddStep.Name = "tsbAddStep";
            this.tsbAddStep.Size = new System.Drawing.Size(117, 22);
            this.tsbAddStep.Text = "Add Intermediate Step";
            this.tsbAddStep.Click += new System.EventHandler(this.tsbAddStep_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbLeft
            // 
            this.tsbLeft.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbLeft.Enabled = false;
            this.tsbLeft.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbLeft.Name = "tsbLeft";
            this.tsbLeft.Size = new System.Drawing.Size(23, 22);
            this.tsbLeft.ToolTipText = "Outdent Branch";
            this.tsbLeft.Click += new System.EventHandler(this.tsbLeft_Click);
            // 
            // tsbRight
            // 
            this.tsbRight.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbRight.Enabled = false;
            this.tsbRight.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRight.Name = "tsbRight";
            this.tsbRight.Size = new System.Drawing.Size(23, 22);
            this.tsbRight.ToolTipText = "Indent Branch";
            this.tsbRight.Click += new System.EventHandler(this.tsbRight_Click);
            // 
            // tsbUp
            // 
            this.tsbUp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbUp.Enabled = false;
            this.tsbUp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbUp.Name = "tsbUp";
            this.tsbUp.Size = new System.Drawing.Size(23, 22);
            this.tsbUp.ToolTipText = "Move Branch Up";
            this.tsbUp.Click += new System.EventHandler(this.tsbUp_Click);
            // 
            // tsbDown
            // 
            this.tsbDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbDown.Enabled = false;
            this.tsbDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbDown.Name = "tsbDown";
            this.tsbDown.Size = new System.Drawing.Size(23, 22);
            this.tsbDown.ToolTipText = "Move Branch Down";
            this.tsbDown.Click += new System.EventHandler(this.tsbDown_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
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
            // usrGoals
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer2);
            this.Name = "usrGoals";
            this.Size = new System.Drawing.Size(884, 687);
            this.Load += new System.EventHandler(this.usrGoals_Load);
            ((System.ComponentModel.ISupportInitialize)(this.reptxtBody)).EndInit();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.treeListGoals)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.reptxtSubject)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repDateDeadline)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemDateEdit2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemDateEdit3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel1.PerformLayout();
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.TextBox txtBody;
        private System.Windows.Forms.Label lblNotes;
        private DevExpress.Utils.ImageCollection imageCollection1;
        private DevExpress.XtraTreeList.TreeList treeListGoals;
        private DevExpress.XtraTreeList.Columns.TreeListColumn Subject;
        private DevExpress.XtraTreeList.Columns.TreeListColumn EntryID;
        private DevExpress.XtraTreeList.Columns.TreeListColumn Body;
        private DevExpress.XtraTreeList.Columns.TreeListColumn Deadline;
        private DevExpress.XtraEditors.Repository.RepositoryItemDateEdit repDateDeadline;
        private DevExpress.XtraTreeList.Columns.TreeListColumn IsCompleted;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit reptxtSubject;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit reptxtBody;
        private DevExpress.XtraTreeList.Columns.TreeListColumn LinkType;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton tsbAddGoal;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton tsbAddStep;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton tsbDelete;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton tsbCut;
        private System.Windows.Forms.ToolStripButton tsbCopy;
        private System.Windows.Forms.ToolStripButton tsbPaste;
        private DevExpress.XtraEditors.Repository.RepositoryItemDateEdit repositoryItemDateEdit2;
        private DevExpress.XtraEditors.Repository.RepositoryItemDateEdit repositoryItemDateEdit3;
        private System.Windows.Forms.ToolStripButton tsbLeft;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton tsbRight;
        private System.Windows.Forms.ToolStripButton tsbUp;
        private System.Windows.Forms.ToolStripButton tsbDown;
        private DevExpress.XtraTreeList.Columns.TreeListColumn Order;
    }
}
