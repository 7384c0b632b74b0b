/*
 * Collects a new project's name and, optionally, a template file plus the task fields to take from
 * it, and exposes these choices through read-only properties that the caller reads after the
 * dialog closes. The "Fields to Import" group is built in the designer, but the constructor
 * removes it, and it is attached only once a template file is chosen. Attaching or detaching the
 * group resizes the form and moves OK and Cancel by the same fixed amount. OK stays disabled while
 * the name is empty, and checking Start Date locks Due Date on.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace NordeRixSuiteForms.Outliner
{
	#region CreateProject class
	/// <summary>
	/// Summary description for CreateProject.
	/// </summary>
	public class CreateProject : System.Windows.Forms.Form
	{
        /// <summary>
        /// Vertical distance that the form and the OK/Cancel buttons move when the group is shown
        /// or hidden.
        /// </summary>
        const int GROUPBOX_HEIGHT = 185;

        private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox fName;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button buttonBrowse;
		private System.Windows.Forms.TextBox fTemplate;
		private System.Windows.Forms.GroupBox groupBoxTemplateFields;
		private System.Windows.Forms.CheckBox cbSubject;
		private System.Windows.Forms.CheckBox cbPriorityAndRank;
		private System.Windows.Forms.CheckBox cbCategories;
		private System.Windows.Forms.CheckBox cbStartDate;
		private System.Windows.Forms.CheckBox cbDueDate;
		private System.Windows.Forms.CheckBox cbPercentComplete;
		private System.Windows.Forms.CheckBox cbExpanded;
		private System.Windows.Forms.CheckBox cbStatus;
		private System.Windows.Forms.CheckBox cbWorkToDate;
		private System.Windows.Forms.CheckBox cbTotalWork;
		private System.Windows.Forms.CheckBox cbNotes;
        private System.Windows.Forms.CheckBox cbFlag;
        /// <summary>
        /// Due Date's checked state from just before Start Date forced it on, put back when Start
        /// Date is unchecked.
        /// </summary>
        private bool cbDueDatePreviousState = false;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CreateProject()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            // The name box starts empty, so this call disables OK before the dialog appears;
            // TextChanged keeps it in step afterward.
            Name_TextChanged(null, null);

            // InitializeComponent attached the group, so this detaches it and pulls the form and
            // buttons up by 185, e.g. the buttons move from Y=288 to Y=103.
            HideFieldsToImport();
		}

		public string ProjectName
		{
			get
			{
				return fName.Text;
			}
		}

		public string TemplateFileName
		{
			get
			{
				return fTemplate.Text;
			}
		}

		/// <summary>
		/// Hiding the group leaves its checkboxes unchanged, so these properties keep reporting
		/// their last state even when TemplateFileName is empty. Subject is always checked, is
		/// disabled, and has no property.
		/// </summary>
		public bool ImportPriorityAndRank
		{
			get
			{
				return cbPriorityAndRank.Checked;
			}
		}

		public bool ImportCategories
		{
			get
			{
				return cbCategories.Checked;
			}
		}

		public bool ImportStartDate
		{
			get
			{
				return cbStartDate.Checked;
			}
		}

		public bool ImportDueDate
		{
			get
			{
				return cbDueDate.Checked;
			}
		}

		public bool ImportPercentComplete
		{
			get
			{
				return cbPercentComplete.Checked;
			}
		}

		public bool ImportExpanded
		{
			get
			{
				return cbExpanded.Checked;
			}
		}

		public bool ImportStatus
		{
			get
			{
				return cbStatus.Checked;
			}
		}

		public bool ImportWorkToDate
		{
			get
			{
				return cbWorkToDate.Checked;
			}
		}

		public bool ImportTotalWork
		{
			get
			{
				return cbTotalWork.Checked;
			}
		}

		public bool ImportNotes
		{
			get
			{
				return cbNotes.Checked;
			}
		}

		public bool ImportFlag
		{
			get
			{
				return cbFlag.Checked;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.label1 = new System.Windows.Forms.Label();
            this.fName = new System.Windows.Forms.TextBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.fTemplate = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.groupBoxTemplateFields = new System.Windows.Forms.GroupBox();
            this.cbFlag = new System.Windows.Forms.CheckBox();
            this.cbNotes = new System.Windows.Forms.CheckBox();
            this.cbTotalWork = new System.Windows.Forms.CheckBox();
            this.cbWorkToDate = new System.Windows.Forms.CheckBox();
            this.cbStatus = new System.Windows.Forms.CheckBox();
            this.cbExpanded = new System.Windows.Forms.CheckBox();
            this.cbPercentComplete = new System.Windows.Forms.CheckBox();
            this.cbDueDate = new System.Windows.Forms.CheckBox();
            this.cbStartDate = new System.Windows.Forms.CheckBox();
            this.cbCategories = new System.Windows.Forms.CheckBox();
            this.cbPriorityAndRank = new System.Windows.Forms.CheckBox();
            this.cbSubject = new System.Windows.Forms.CheckBox();
            this.groupBoxTemplateFields.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 24);
            this.label1.TabIndex = 0;
            this.label1.Tag = "";
            this.label1.Text = "Project name:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // fName
            // 
            this.fName.Location = new System.Drawing.Point(96, 24);
            this.fName.Name = "fName";
            this.fName.Size = new System.Drawing.Size(184, 20);
            this.fName.TabIndex = 1;
            this.fName.TextChanged += new System.EventHandler(this.Name_TextChanged);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(272, 288);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 24);
            this.btnCancel.TabIndex = 14;
            this.btnCancel.Text = "Cancel";
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(184, 288);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(80, 24);
            this.btnOK.TabIndex = 13;
            this.btnOK.Text = "OK";
            // 
            // fTemplate
            // 
            this.fTemplate.Location = new System.Drawing.Point(96, 56);
            this.fTemplate.Name = "fTemplate";
            this.fTemplate.ReadOnly = true;
            this.fTemplate.Size = new System.Drawing.Size(184, 20);
            this.fTemplate.TabIndex = 16;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(32, 56);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(60, 24);
            this.label2.TabIndex = 15;
            this.label2.Tag = "";
            this.label2.Text = "Template:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Location = new System.Drawing.Point(288, 54);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(64, 24);
            this.buttonBrowse.TabIndex = 17;
            this.buttonBrowse.Text = "Browse...";
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // groupBoxTemplateFields
            // 
            this.groupBoxTemplateFields.Controls.Add(this.cbFlag);
            this.groupBoxTemplateFields.Controls.Add(this.cbNotes);
            this.groupBoxTemplateFields.Controls.Add(this.cbTotalWork);
            this.groupBoxTemplateFields.Controls.Add(this.cbWorkToDate);
            this.groupBoxTemplateFields.Controls.Add(this.cbStatus);
            this.groupBoxTemplateFields.Controls.Add(this.cbExpanded);
            this.groupBoxTemplateFields.Controls.Add(this.cbPercentComplete);
            this.groupBoxTemplateFields.Controls.Add(this.cbDueDate);
            this.groupBoxTemplateFields.Controls.Add(this.cbStartDate);
            this.groupBoxTemplateFields.Controls.Add(this.cbCategories);
            this.groupBoxTemplateFields.Controls.Add(this.cbPriorityAndRank);
            this.groupBoxTemplateFields.Controls.Add(this.cbSubject);
            this.groupBoxTemplateFields.Location = new System.Drawing.Point(13, 96);
            this.groupBoxTemplateFields.Name = "groupBoxTemplateFields";
            this.groupBoxTemplateFields.Size = new System.Drawing.Size(336, 184);
            this.groupBoxTemplateFields.TabIndex = 18;
            this.groupBoxTemplateFields.TabStop = false;
            this.groupBoxTemplateFields.Text = "Fields to Import";
            // 
            // cbFlag
            // 
            this.cbFlag.Location = new System.Drawing.Point(168, 144);
            this.cbFlag.Name = "cbFlag";
            this.cbFlag.Size = new System.Drawing.Size(104, 24);
            this.cbFlag.TabIndex = 11;
            this.cbFlag.Text = "Flag";
            // 
            // cbNotes
            // 
            this.cbNotes.Location = new System.Drawing.Point(16, 144);
            this.cbNotes.Name = "cbNotes";
            this.cbNotes.Size = new System.Drawing.Size(128, 24);
            this.cbNotes.TabIndex = 5;
            this.cbNotes.Text = "Notes";
            // 
            // cbTotalWork
            // 
            this.cbTotalWork.Location = new System.Drawing.Point(168, 120);
            this.cbTotalWork.Name = "cbTotalWork";
            this.cbTotalWork.Size = new System.Drawing.Size(104, 24);
            this.cbTotalWork.TabIndex = 10;
            this.cbTotalWork.Text = "Total Work";
            // 
            // cbWorkToDate
            // 
            this.cbWorkToDate.Location = new System.Drawing.Point(168, 96);
            this.cbWorkToDate.Name = "cbWorkToDate";
            this.cbWorkToDate.Size = new System.Drawing.Size(104, 24);
            this.cbWorkToDate.TabIndex = 9;
            this.cbWorkToDate.Text = "Work to date";
            // 
            // cbStatus
            // 
            this.cbStatus.Location = new System.Drawing.Point(16, 72);
            this.cbStatus.Name = "cbStatus";
            this.cbStatus.Size = new System.Drawing.Size(120, 24);
            this.cbStatus.TabIndex = 2;
            this.cbStatus.Text = "Status";
            // 
            // cbExpanded
            // 
            this.cbExpanded.Location = new System.Drawing.Point(16, 120);
            this.cbExpanded.Name = "cbExpanded";
            this.cbExpanded.Size = new System.Drawing.Size(128, 24);
            this.cbExpanded.TabIndex = 4;
            this.cbExpanded.Text = "Expanded/Collapsed";
            // 
            // cbPercentComplete
            // 
            this.cbPercentComplete.Location = new System.Drawing.Point(16, 96);
            this.cbPercentComplete.Name = "cbPercentComplete";
            this.cbPercentComplete.Size = new System.Drawing.Size(120, 24);
            this.cbPercentComplete.TabIndex = 3;
            this.cbPercentComplete.Text = "Percent Complete";
            // 
            // cbDueDate
            // 
            this.cbDueDate.Location = new System.Drawing.Point(168, 48);
            this.cbDueDate.Name = "cbDueDate";
            this.cbDueDate.Size = new System.Drawing.Size(104, 24);
            this.cbDueDate.TabIndex = 7;
            this.cbDueDate.Text = "Due Date";
            // 
            // cbStartDate
            // 
            this.cbStartDate.Location = new System.Drawing.Point(168, 24);
            this.cbStartDate.Name = "cbStartDate";
            this.cbStartDate.Size = new System.Drawing.Size(104, 24);
            this.cbStartDate.TabIndex = 6;
            this.cbStartDate.Text = "Start Date";
            this.cbStartDate.CheckedChanged += new System.EventHandler(this.cbStartDate_CheckedChanged);
            // 
            // cbCategories
            // 
            this.cbCategories.Location = new System.Drawing.Point(168, 72);
            this.cbCategories.Name = "cbCategories";
            this.cbCategories.Size = new System.Drawing.Size(104, 24);
            this.cbCategories.TabIndex = 8;
            this.cbCategories.Text = "Categories";
            // 
            // cbPriorityAndRank
            // 
            this.cbPriorityAndRank.Location = new System.Drawing.Point(16, 48);
            this.cbPriorityAndRank.Name = "cbPriorityAndRank";
            this.cbPriorityAndRank.Size = new System.Drawing.Size(112, 24);
            this.cbPriorityAndRank.TabIndex = 1;
            this.cbPriorityAndRank.Text = "Priority and Rank";
            // 
            // cbSubject
            // 
            this.cbSubject.Checked = true;
            this.cbSubject.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbSubject.Enabled = false;
            this.cbSubject.Location = new System.Drawing.Point(16, 24);
            this.cbSubject.Name = "cbSubject";
            this.cbSubject.Size = new System.Drawing.Size(104, 24);
            this.cbSubject.TabIndex = 0;
            this.cbSubject.Text = "Subject";
            // 
            // CreateProject
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(362, 320);
            this.Controls.Add(this.groupBoxTemplateFields);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.fTemplate);
            this.Controls.Add(this.fName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreateProject";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Create New Project";
            this.groupBoxTemplateFields.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

        private void Name_TextChanged(object sender, System.EventArgs e)
        {
            // Any non-empty text enables OK, including text that is only spaces.
            this.btnOK.Enabled = this.fName.Text.Length > 0;
        }

        /// <summary>
        /// The template box is read-only, so this handler is the only way to set TemplateFileName.
        /// </summary>
        private void buttonBrowse_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog dialogBrowse = new OpenFileDialog();
            dialogBrowse.InitialDirectory = @"\My Documents\My Project Templates\";
            dialogBrowse.AddExtension = true;
            dialogBrowse.CheckFileExists = true;
            dialogBrowse.CheckPathExists = true;
            dialogBrowse.Multiselect = false;
            dialogBrowse.Title = "Select Project Template";
            dialogBrowse.Filter = "Project Template Files (*.xml)|*.xml";

            // Choosing a file reveals the field choices; cancelling clears any earlier template
            // and hides them, so a non-empty template and a visible group always go together.
            if (dialogBrowse.ShowDialog() == DialogResult.OK)
            {
                fTemplate.Text = dialogBrowse.FileName;
                ShowFieldsToImport();
            }
            else
            {
                fTemplate.Text = "";
                HideFieldsToImport();
            }
            dialogBrowse.Dispose();
        }

        /// <summary>
        /// shows the groupbox "fields to import" and adapts the height of the form
        /// </summary>
        private void ShowFieldsToImport()
        {
            // Controls.Contains acts as the shown/hidden flag, so a second call while the group is
            // shown does nothing instead of growing the form twice.
            if (!(this.Controls.Contains(groupBoxTemplateFields)))
            {
                this.Height += GROUPBOX_HEIGHT;

                // we have to move the buttons as well
                this.btnOK.Location = new Point(this.btnOK.Location.X, this.btnOK.Location.Y + GROUPBOX_HEIGHT);
                this.btnCancel.Location = new Point(this.btnCancel.Location.X, this.btnCancel.Location.Y + GROUPBOX_HEIGHT);

                this.Controls.Add(groupBoxTemplateFields);
            }
        }

        /// <summary>
        /// hides the groupbox "fields to import" and adapts the height of the form
        /// </summary>
        private void HideFieldsToImport()
        {
            // The same guard makes repeated hides harmless, so form height and button positions
            // stay paired with the group's presence.
            if (this.Controls.Contains(groupBoxTemplateFields))
            {
                this.Controls.Remove(groupBoxTemplateFields);

                // we have to move the buttons as well
                this.btnOK.Location = new Point(this.btnOK.Location.X, this.btnOK.Location.Y - GROUPBOX_HEIGHT);
                this.btnCancel.Location = new Point(this.btnCancel.Location.X, this.btnCancel.Location.Y - GROUPBOX_HEIGHT);

                this.Height -= GROUPBOX_HEIGHT;
            }
        }

        /// <summary>
        /// Start Date implies Due Date: while Start Date is checked, Due Date is forced on and
        /// cannot be changed.
        /// </summary>
        private void cbStartDate_CheckedChanged(object sender, System.EventArgs e)
        {
            if (cbStartDate.Checked)
            {
                // Saved before forcing so that unchecking Start Date returns the user's own
                // choice, e.g. Due Date off, Start Date on then off, Due Date off again.
                cbDueDatePreviousState = cbDueDate.Checked;
                cbDueDate.Checked = true;
                cbDueDate.Enabled = false;
            }
            else
            {
                cbDueDate.Checked = cbDueDatePreviousState;
                cbDueDate.Enabled = true;
            }
        }
    }
	#endregion

}
