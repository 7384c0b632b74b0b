/*
 * Hosts daily and master task lists and a projects view in tabs whose state persists.
 * SetHomePageId passes the home page id to both task lists. Choosing a project in the combo makes
 * the projects view reopen its last project.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NordeRixSuiteWPF.HomePageControls
{
    public partial class TaskListAndProjectsTabControl : UserControl
    {
        public TaskListAndProjectsTabControl()
        {
            HelperClasses.UIHelper.AddCurrentThemeToControl(this);
            this.InitializeComponent();
        }

        private Guid m_homePageId = Guid.Empty;
        public void SetHomePageId(Guid homePageId)
        {
            m_dailyTaskList.SetHomePageId(homePageId);
            m_masterTaskList.SetHomePageId(homePageId);
            m_homePageId = homePageId;
        }

        private void m_projectCombo_ProjectChanged(object sender, RoutedEventArgs e)
        {
            m_projects.OpenLastProject();
        }
    }
}
