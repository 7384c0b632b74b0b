/*
 * A combo box for choosing the current project, with a fixed "<Create Project...>" entry at the
 * top. On load it shows only the remembered project's name, read from the registry, as a single
 * string item. The full list of Project objects is built the first time the drop-down opens, and
 * rebuilt whenever the ProjectList raises add, change or delete events. Selecting a different
 * project stores its ID in the registry and raises the bubbling ProjectChanged routed event.
 * Choosing the create entry opens the dialog through ProjectList.CreateProject. m_updating
 * suppresses selection handling while the code itself rewrites Items.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Outlook = Microsoft.Office.Interop.Outlook;

using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteWPF.Projects;


namespace NordeRixSuiteWPF.HomePageControls
{
    /// <summary>
    /// Interaction logic for ProjectCombo.xaml
    /// </summary>
    public partial class ProjectCombo : ComboBox
    {
        private const string c_createProjectText = "<Create Project...>";

        /// <summary>
        /// A bubbling routed event, so parent elements can react to a project switch without a
        /// direct reference to this control.
        /// </summary>
        public static readonly RoutedEvent ProjectChangedEvent = EventManager.RegisterRoutedEvent("ProjectChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ComboBox));

        public event RoutedEventHandler ProjectChanged
        {
            add { AddHandler(ProjectChangedEvent, value); }
            remove { RemoveHandler(ProjectChangedEvent, value); }
        }

        public string CurrentName
        {
            get
            {
                return m_currentName;
            }
        }

        public string CurrentProjectId
        {
            get
            {
                return m_currentId;
            }
        }

        /// <summary>
        /// Set this before the control loads; it is copied into the ProjectList only in the Loaded
        /// handler.
        /// </summary>
        public bool ShowHidden
        {
            get
            {
                return m_showHidden;
            }

            set
            {
                m_showHidden = value;
            }
        }

        private Projects.ProjectList m_projectList;
        private bool m_showHidden;
        private string m_currentId;
        private string m_currentName;

        /// <summary>
        /// True while code repopulates Items, so SelectionChanged ignores the selections those
        /// rebuilds cause.
        /// </summary>
        private bool m_updating;
        /// <summary>
        /// Created once with its handlers attached, then re-added at index 0 on every rebuild.
        /// </summary>
        private ComboBoxItem m_createProjectComboBoxItem;

        public ProjectCombo()
        {
            InitializeComponent();

            m_createProjectComboBoxItem = new ComboBoxItem();
            m_createProjectComboBoxItem.Content = c_createProjectText;
            m_createProjectComboBoxItem.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(m_createProjectComboBoxItem_PreviewMouseLeftButtonUp);
            m_createProjectComboBoxItem.PreviewKeyDown += new KeyEventHandler(m_createProjectComboBoxItem_PreviewKeyDown);
        }

        /// <summary>
        /// If the current ID is no longer among the projects, the current name and ID are cleared
        /// and the text falls back to the create entry.
        /// </summary>
        private void UpdateProjectDropdown()
        {
            m_updating = true;

            Items.Clear();
            Items.Add(m_createProjectComboBoxItem);

            bool projectIdFound = false;
            foreach (Projects.Project project in m_projectList)
            {
                if (project.ProjectID == m_currentId)
                {
                    m_currentName = project.Name;
                    projectIdFound = true;
                }

                Items.Add(project);
            }

            if (!projectIdFound)
            {
                m_currentName = "";
                m_currentId = "";
            }

            Text = m_currentName == "" ? c_createProjectText : m_currentName;

            m_updating = false;
        }

        private void m_projectList_Changed()
        {
            UpdateProjectDropdown();
        }

        private void m_comboBox_Loaded(object sender, RoutedEventArgs e)
        {
            m_updating = true;

            try
            {
                m_projectList = new Projects.ProjectList();
                // The ProjectList constructor already loaded with ShowHidden false, so a true
                // value here triggers a second, full reload.
                m_projectList.ShowHidden = m_showHidden;
                m_projectList.ProjectAdded += new ProjectList.EmptyDelegate(m_projectList_Changed);
                m_projectList.ProjectChanged += new ProjectList.EmptyDelegate(m_projectList_Changed);
                m_projectList.ProjectDeleted += new ProjectList.EmptyDelegate(m_projectList_Changed);

                string name;
                string guid = RegistryHelper.GetStringUserValue("LastProjectGuid", "");

                //	What to do if the guid stored off no longer exists
                if (guid == "" || string.IsNullOrEmpty(name = m_projectList.GetProjectName(guid)))
                {
                    name = c_createProjectText;
                    m_currentId = "";
                }
                else
                {
                    m_currentId = guid;
                }

                m_currentName = name;

                Items.Clear();
                // Only the name string goes in, not a Project. DropDownOpened recognizes this
                // single string as the cue to build the real list.
                Items.Add(name);

                SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                // Failures are shown to the user, and m_updating is still reset after the catch.
                MessageBox.Show(string.Format("Project chooser failed to initialize.\r\n\r\nDetails:{0}", ex.Message), "NordeRix Projects", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            m_updating = false;
        }

        private void m_comboBox_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Removing a freshly built delegate works because delegates compare equal by
                // target and method. Errors are swallowed, for example when loading failed and
                // m_projectList is null.
                m_projectList.ProjectAdded -= new ProjectList.EmptyDelegate(m_projectList_Changed);
                m_projectList.ProjectChanged -= new ProjectList.EmptyDelegate(m_projectList_Changed);
                m_projectList.ProjectDeleted -= new ProjectList.EmptyDelegate(m_projectList_Changed);
                m_projectList.Close();
            }
            catch
            {
            }
            m_projectList = null;
        }

        private void m_comboBox_DropDownOpened(object sender, EventArgs e)
        {
            // Only the placeholder state triggers a rebuild. Later openings reuse Items, which the
            // ProjectList events keep current.
            if (Items.Count == 1 && Items[0] is string)
                UpdateProjectDropdown();
        }

        private void m_comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!m_updating)
            {
                Projects.Project project = SelectedItem as Projects.Project;
                if (project != null)
                {
                    string name = project.Name;
                    string guid = project.ProjectID;

                    // Re-selecting the current project does nothing: no registry write and no
                    // event.
                    if (guid != m_currentId)
                    {
                        m_currentId = guid;
                        m_currentName = name;

                        // Store the project in use off in the registry.
                        RegistryHelper.SetStringUserValue("LastProjectGuid", guid);

                        RoutedEventArgs newEargs = new RoutedEventArgs(ProjectChangedEvent, this);
                        RaiseEvent(newEargs);
                    }
                }
            }
        }

        private void m_createProjectComboBoxItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Lets keyboard users open the create dialog with Return, and marks the key handled so
            // it goes no further.
            if (e.Key == Key.Return)
            {
                OpenCreateProjectDialog();
                e.Handled = true;
            }
        }

        private void m_createProjectComboBoxItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OpenCreateProjectDialog();
            // Marking the event handled stops the item's later mouse-up handling from running
            // after the dialog.
            e.Handled = true;
        }

        private void OpenCreateProjectDialog()
        {
            Outlook.TaskItem project = null;
            try
            {
                Cursor = System.Windows.Input.Cursors.Wait;

                string guid;
                project = m_projectList.CreateProject(out guid);
                if (project != null)
                {
                    string name = project.Subject;

                    // Finds a sorted insertion point after the create entry by comparing item
                    // text. For example, with [create, "Alpha", "Delta"] and the name "Beta", the
                    // loop moves past "Alpha" and stops at index 2 because "Delta" sorts after
                    // "Beta". So "Beta" goes before "Delta".
                    int insertAt = 1;
                    for (; insertAt < Items.Count && string.Compare(Items[insertAt].ToString(), name) <= 0; ++insertAt) { }
                    Items.Insert(insertAt, new Projects.Project(name, project.EntryID, false, guid, ""));
                    // m_updating is false here, so this selection runs SelectionChanged with the
                    // new Project. Since its ID differs from m_currentId, that handler stores it
                    // in the registry and raises ProjectChanged.
                    SelectedIndex = insertAt;
                    m_currentName = name;
                    m_currentId = guid;
                }
            }
            catch (Exception e)
            {
                NordeRixSuiteAddIn.ErrorReporting.ReportErrorToGarviria(e, "An error occured while creating a new project");
            }
            finally
            {
                // The COM item from CreateProject is released in finally on every path, including
                // when creation failed or was cancelled.
                NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(project);

                // Setting the cursor to null restores the inherited cursor after the wait.
                Cursor = null;
            }
        }
    }
}
