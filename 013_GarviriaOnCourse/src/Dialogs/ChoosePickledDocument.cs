/*
 * Shows a dialog that lists saved documents by file name, creation time and last write time; after
 * OK the caller reads the chosen row as SelectedIndex. SetNotePaths fills the list. OK is enabled
 * only while a row is selected, and double-clicking a row acts as OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace Garviria.OnCourse.Dialogs
{
	public class ChoosePickledDocument : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button fCancel;
		private System.Windows.Forms.Button fOK;
		private System.Windows.Forms.ColumnHeader Document;
		private System.Windows.Forms.ColumnHeader DateCreated;
		private System.Windows.Forms.ColumnHeader DateModified;
		private System.Windows.Forms.ListView fList;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;

		private System.ComponentModel.Container components = null;

		public ChoosePickledDocument()
		{
			InitializeComponent();
			I18N.LocalizeControl(this);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			// The first row is preselected when the window is created, so pressing Enter picks it
			// at once.
			if(fList.Items.Count > 0)
			{
				fList.Items[0].Selected = true;
				fOK.Enabled = true;
			}
			else
			{
				fOK.Enabled = false;
			}
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChoosePickledDocument));
			this.fCancel = new System.Windows.Forms.Button();
			this.fOK = new System.Windows.Forms.Button();
			this.fList = new System.Windows.Forms.ListView();
			this.Document = new System.Windows.Forms.ColumnHeader();
			this.DateCreated = new System.Windows.Forms.ColumnHeader();
			this.DateModified = new System.Windows.Forms.ColumnHeader();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// fCancel
			// 
			resources.ApplyResources(this.fCancel, "fCancel");
			this.fCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.fCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.fCancel.MinimumSize = new System.Drawing.Size(75, 0);
			this.fCancel.Name = "fCancel";
			this.fCancel.Click += new System.EventHandler(this.fCancel_Click);
			// 
			// fOK
			// 
			resources.ApplyResources(this.fOK, "fOK");
			this.fOK.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.fOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.fOK.MinimumSize = new System.Drawing.Size(75, 0);
			this.fOK.Name = "fOK";
			this.fOK.Click += new System.EventHandler(this.fOK_Click);
			// 
			// fList
			// 
			resources.ApplyResources(this.fList, "fList");
			this.fList.AccessibleRole = System.Windows.Forms.AccessibleRole.List;
			this.fList.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.fList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Document,
            this.DateCreated,
            this.DateModified});
			this.tableLayoutPanel1.SetColumnSpan(this.fList, 3);
			this.fList.HideSelection = false;
			this.fList.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            ((System.Windows.Forms.ListViewItem)(resources.GetObject("fList.Items")))});
			this.fList.Name = "fList";
			this.fList.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.fList.UseCompatibleStateImageBehavior = false;
			this.fList.View = System.Windows.Forms.View.Details;
			this.fList.DoubleClick += new System.EventHandler(this.List_DoubleClick);
			this.fList.SelectedIndexChanged += new System.EventHandler(this.List_SelectedIndexChanged);
			// 
			// Document
			// 
			resources.ApplyResources(this.Document, "Document");
			// 
			// DateCreated
			// 
			resources.ApplyResources(this.DateCreated, "DateCreated");
			// 
			// DateModified
			// 
			resources.ApplyResources(this.DateModified, "DateModified");
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.fOK, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.fList, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.fCancel, 2, 1);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// ChoosePickledDocument
			// 
			this.AcceptButton = this.fOK;
			resources.ApplyResources(this, "$this");
			this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
			this.CancelButton = this.fCancel;
			this.Controls.Add(this.tableLayoutPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChoosePickledDocument";
			this.ShowInTaskbar = false;
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void fCancel_Click(object sender, System.EventArgs e)
		{
		}

		private void fOK_Click(object sender, System.EventArgs e)
		{
		}

		public int SelectedIndex
		{
			get
			{
				// Returns -1 when nothing is selected. The list sorts ascending by name, so this
				// index counts rows in sorted order, not positions in the array given to
				// SetNotePaths.
				if(fList.SelectedIndices.Count > 0)
				{
					return fList.SelectedIndices[0];
				}
				else return -1;
			}
		}

		public void SetNotePaths(string[] notePaths)
		{
			fList.Items.Clear();
			foreach(string notePath in notePaths)
			{
				FileInfo fileInfo = new FileInfo(notePath);
				// Paths whose files do not exist are left out, so the list can hold fewer rows
				// than the array has paths.
				if(fileInfo.Exists)
				{
					ListViewItem lvi = fList.Items.Add(fileInfo.Name);
					// Both times are formatted with the current culture's default date and time
					// format.
					lvi.SubItems.Add(fileInfo.CreationTime.ToString());
					lvi.SubItems.Add(fileInfo.LastWriteTime.ToString());
				}
			}
		}

		private void List_SelectedIndexChanged(object sender,
		EventArgs e)
		{
			fOK.Enabled = (fList.SelectedIndices.Count > 0);
		}
		private void List_DoubleClick(object sender,
		EventArgs e)
		{
			fOK.PerformClick();
		}

	}
}
