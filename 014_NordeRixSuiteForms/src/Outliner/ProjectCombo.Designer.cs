using System;
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;

namespace NordeRixSuiteForms.Outliner
{
	/// <summary>
	/// Summary description for ProjectCombo.
	/// </summary>
	public class ProjectCombo : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ComboBox comboProjects;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private ProjectList fProjectList;
		private string fCurrentID;
		private string fCurrentName;
		private bool fEntered;
		private bool fInitialized;
		private bool fShowHidden;

		public event ProjectChangedEventHandler ProjectChanged;

		public ProjectCombo()
		{
			fEntered = false;
			InitializeComponent();
		}

		public void Initialize()
		{
			try
			{
				fProjectList = new ProjectList();
				fProjectList.ProjectAdded += new ProjectList.ProjectAddedDelegate(fProjectList_ListChanged);
				fProjectList.ProjectChanged += new ProjectList.ProjectChangedDelegate(fProjectList_ListChanged);
				fProjectList.ProjectDeleted += new ProjectList.ProjectDeletedDelegate(fProjectList_ListChanged);

				string lastProjectID = RegistryHelper.GetStringUserValue("LastProjectGuid", "");
				string projectName = null;
				if (lastProjectID != null && lastProjectID.Length > 0)
				{
					projectName = fProjectList.GetProjectName(lastProjectID);
				}

				if (projectName == null)
				{
					projectName = "<Create Project...>";
					fCurrentID = "";
				}
				else
				{
					fCurrentID = lastProjectID;
				}

				fCurrentName = projectName;
				comboProjects.Items.Clear();
				comboProjects.Items.Add(projectName);
				comboProjects.SelectedIndex = 0;
				fInitialized = true;
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(string.Format("Project chooser failed to initialize.\r\n\r\nDetails:{0}", ex.Message), "NordeRix Projects", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			}
		}

		public void UpdatePage()
		{
			if (!fInitialized)
				return;

			UpdateProjectDropdown();
		}

		public void RefreshCombo()
		{
			if (!fInitialized)
				return;

			string currentName = "";
			string currentID = RegistryHelper.GetStringUserValue("LastProjectGuid", "");

			comboProjects.Items.Clear();
			comboProjects.Items.Add(new Project("<Create Project...>", "", false, Guid.NewGuid().ToString(), ""));

			System.Collections.ArrayList projects = fProjectList.GetProjects(fShowHidden);
			bool found = false;
			if (projects.Count > 0)
			{
				foreach (Project project in projects)
				{
					if (project.ProjectID == currentID)
					{
						currentName = project.Name;
						found = true;
					}
				}
				comboProjects.Items.AddRange(projects.ToArray());
			}

			if (!found)
			{
				if (projects.Count > 0)
				{
					Project first = (Project)projects[0];
					currentName = first.Name;
					currentID = first.ProjectID;
				}
				else
				{
					currentName = "";
					currentID = "";
				}
			}

			fCurrentName = currentName;
			fCurrentID = currentID;
			comboProjects.Text = currentName == "" ? "<Create Project...>" : currentName;
		}

		public string CurrentName
		{
			get { return fCurrentName; }
		}

		public bool ShowHidden
		{
			get { return fShowHidden; }
			set { fShowHidden = value; }
		}

		public string CurrentProjectID
		{
			get { return fCurrentID; }
		}

		private void UpdateProjectDropdown()
		{
			comboProjects.Items.Clear();
			comboProjects.Items.Add(new Project("<Create Project...>", "", false, Guid.NewGuid().ToString(), ""));

			System.Collections.ArrayList projects = fProjectList.GetProjects(fShowHidden);
			bool found = false;
			if (projects.Count > 0)
			{
				foreach (Project project in projects)
				{
					if (project.ProjectID == fCurrentID)
					{
						fCurrentName = project.Name;
						found = true;
					}
				}
				comboProjects.Items.AddRange(projects.ToArray());
			}

			if (!found)
			{
				fCurrentName = "";
				fCurrentID = "";
			}

			comboProjects.Text = fCurrentName == "" ? "<Create Project...>" : fCurrentName;
		}

		private void Cleanup()
		{
			if (fProjectList != null)
			{
				try
				{
					fProjectList.Close();
				}
				catch
				{
				}
				fProjectList = null;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					Cleanup();
				}
				catch
				{
				}
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void comboProjects_DropDown(object sender, EventArgs e)
		{
			if (!fInitialized)
				return;

			if (comboProjects.Items.Count == 1 && comboProjects.Items[0] is string)
			{
				UpdateProjectDropdown();
			}
		}

		private void comboProjects_SelectionChangeCommitted(object sender, EventArgs e)
		{
			Project selected = (Project)comboProjects.SelectedItem;
			string name = selected.Name;
			string projectID = selected.ProjectID;

			if (comboProjects.SelectedIndex == 0)
			{
				Microsoft.Office.Interop.Outlook.TaskItem task = null;
				try
				{
					try
					{
						if (fEntered)
							return;

						fEntered = true;
						System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
						task = fProjectList.CreateProject(out projectID);
						fEntered = false;

						if (task == null)
						{
							comboProjects.Text = fCurrentName;
							return;
						}

						name = task.Subject;
						int index = 1;
						while (index < comboProjects.Items.Count && string.Compare(comboProjects.Items[index].ToString(), name) <= 0)
						{
							index++;
						}
						comboProjects.Items.Insert(index, new Project(name, task.EntryID, false, projectID, ""));
						comboProjects.Text = name;
					}
					catch (Exception ex)
					{
						fEntered = false;
						projectID = fCurrentID;
						comboProjects.Text = fCurrentName;
						System.Windows.Forms.MessageBox.Show(string.Format("Failed to create new project.\r\n\r\nDetails: {0}", ex.Message), "Create Project Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
					}
				}
				finally
				{
					Connect.CleanlyReleaseComObject(task);
				}
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
			}

			if (projectID != fCurrentID)
			{
				fCurrentID = projectID;
				fCurrentName = name;
				RegistryHelper.SetStringUserValue("LastProjectGuid", projectID);
				OnProjectChanged(new ProjectChangedEventArgs(name, projectID));
			}
		}

		public virtual void OnProjectChanged(ProjectChangedEventArgs e)
		{
			ProjectChangedEventHandler handler = ProjectChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.comboProjects = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// comboProjects
			// 
			this.comboProjects.Dock = System.Windows.Forms.DockStyle.Fill;
			this.comboProjects.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboProjects.DropDownWidth = 200;
			this.comboProjects.Location = new System.Drawing.Point(0, 0);
			this.comboProjects.MaxDropDownItems = 16;
			this.comboProjects.Name = "comboProjects";
			this.comboProjects.Size = new System.Drawing.Size(176, 21);
			this.comboProjects.TabIndex = 0;
			this.comboProjects.DropDown += new System.EventHandler(this.comboProjects_DropDown);
			this.comboProjects.SelectionChangeCommitted += new System.EventHandler(this.comboProjects_SelectionChangeCommitted);
			// 
			// ProjectCombo
			// 
            this.Controls.Add(this.comboProjects);
			this.Name = "ProjectCombo";
			this.Size = new System.Drawing.Size(176, 21);
			this.ResumeLayout(false);

		}
		#endregion

		private void fProjectList_ListChanged()
		{
			UpdateProjectDropdown();
		}

		public class ProjectChangedEventArgs : EventArgs
		{
			private string fName;
			private string fProjectID;

			public ProjectChangedEventArgs(string newName, string newProjectID)
			{
				fName = newName;
				fProjectID = newProjectID;
			}

			public string Name
			{
				get { return fName; }
			}

			public string ProjectID
			{
				get { return fProjectID; }
			}
		}

		public delegate void ProjectChangedEventHandler(object sender, ProjectChangedEventArgs e);
	}
}
