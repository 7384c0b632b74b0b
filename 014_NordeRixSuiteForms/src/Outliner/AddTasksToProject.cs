/*
 * Lists the open tasks of the default Tasks folder that belong to no project, so that the user can
 * pick some to add to the current project. Each list item's Tag holds a TaskTag with the task's
 * entry ID; the caller reads TaskList.SelectedItems after OK.
 */
using System;
using System.Windows.Forms;
using Garviria.Data;
using Garviria.Mapi;
using Microsoft.Office.Interop.Outlook;
using NordeRixSuiteAddIn.HelperClasses;

namespace NordeRixSuiteForms.Outliner
{
	/// <summary>
	/// A dialog whose OK button is enabled only while at least one task is selected.
	/// </summary>
	public class AddTasksToProject : System.Windows.Forms.Form
	{
		/// <summary>
		/// What a list item carries: the entry ID that the caller opens the task with.
		/// </summary>
		public class TaskTag
		{
			public readonly string EntryID;

			public TaskTag(string entryID)
			{
				EntryID = entryID;
			}
		}

		private System.Windows.Forms.ListView fTaskList;
		private System.Windows.Forms.ColumnHeader columnSubject;
		private System.Windows.Forms.ColumnHeader columnDueDate;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;

		public AddTasksToProject()
		{
			InitializeComponent();
			LoadTasks();
			// Called with nulls to set OK's enabled state for the freshly filled list, since
			// SelectedIndexChanged fires only when the selection later changes.
			TaskList_SelectedIndexChanged(null, null);
		}

		public ListView TaskList
		{
			get { return fTaskList; }
		}

		/// <summary>
		/// Fills the list from the query of tasks not assigned to a project, in subject order.
		/// </summary>
		private void LoadTasks()
		{
			SqlQueryWithParameters query;
			// The query is built by the helper and returned through the out parameter, and
			// GetItems runs it against the default Tasks folder.
			QueryHelper.GetTasksNotAssignedToAProject(out query);
			OutlookFolderHelper helper = new OutlookFolderHelper(OlDefaultFolders.olFolderTasks);
			try
			{
				// BeginUpdate holds off repainting while items are added. The finally block pairs
				// it with EndUpdate and closes the folder helper even if reading a row throws.
				fTaskList.BeginUpdate();
				foreach (Row row in helper.GetItems(query))
				{
					string subject = row.GetField(MapiFields.Field_PR_SUBJECT, "");
					DateTime due = row.GetField(MapiFields.Field_Task_DateDue, OutlookHelper.NULL_DATE);
					ListViewItem item = new ListViewItem(subject);
					// A task with no due date reads back as NULL_DATE and is shown as None.
					item.SubItems.Add(due == OutlookHelper.NULL_DATE ? "None" : due.ToShortDateString());
					item.Tag = new TaskTag(OutlookHelper.GetGlobalStringEntryID(row));
					fTaskList.Items.Add(item);
				}
			}
			finally
			{
				fTaskList.EndUpdate();
				helper.Close();
			}
		}

		private void TaskList_SelectedIndexChanged(object sender, EventArgs e)
		{
			btnOK.Enabled = fTaskList.SelectedItems.Count > 0;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Sorting is Ascending, so the list orders rows by subject text whatever order the query
		/// returns them in.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.fTaskList = new System.Windows.Forms.ListView();
			this.columnSubject = new System.Windows.Forms.ColumnHeader();
			this.columnDueDate = new System.Windows.Forms.ColumnHeader();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(400, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Select the tasks to add to the project:";
			// 
			// fTaskList
			// 
			this.fTaskList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.columnSubject, this.columnDueDate });
			this.fTaskList.FullRowSelect = true;
			this.fTaskList.HideSelection = false;
			this.fTaskList.Location = new System.Drawing.Point(8, 28);
			this.fTaskList.Name = "fTaskList";
			this.fTaskList.Size = new System.Drawing.Size(400, 260);
			this.fTaskList.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.fTaskList.TabIndex = 1;
			this.fTaskList.View = System.Windows.Forms.View.Details;
			this.fTaskList.SelectedIndexChanged += new System.EventHandler(this.TaskList_SelectedIndexChanged);
			// 
			// columnSubject
			// 
			this.columnSubject.Text = "Subject";
			this.columnSubject.Width = 300;
			// 
			// columnDueDate
			// 
			this.columnDueDate.Text = "Due Date";
			this.columnDueDate.Width = 80;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(252, 296);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(333, 296);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			// 
			// AddTasksToProject
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(416, 328);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.fTaskList);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddTasksToProject";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add Tasks to Project";
			this.ResumeLayout(false);
		}
	}
}
