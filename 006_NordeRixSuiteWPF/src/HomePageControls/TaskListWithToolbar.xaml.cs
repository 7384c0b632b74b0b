/*
 * Task list with a toolbar that moves overdue tasks to today and launches quick prioritizing. Its
 * Date, SetHomePageId and LoadTaskList members pass straight through to the inner m_taskList. The
 * toolbar button images are loaded from the toolbar image table when the control loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Office.Interop.Outlook;
using Garviria.Data;
using NordeRixSuiteWPF.HelperClasses;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.Images;

namespace NordeRixSuiteWPF.HomePageControls
{
    /// <summary>
    /// Interaction logic for TaskListWithToolbar.xaml
    /// </summary>
    public partial class TaskListWithToolbar : UserControl
    {
        public TaskListWithToolbar()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The images are set in code because they come from the add-in's image table through
            // ImageHelper rather than from XAML resources.
            MoveOverdueTasksToTodayImage.Source = ImageHelper.GetImage(ToolbarImages.ImageIndex.ImgMoveOverdueTasksToToday);
            QuickPrioritizeImage.Source = ImageHelper.GetImage(ToolbarImages.ImageIndex.ImgQuickPrioritize);
        }

        public void SetHomePageId(System.Guid homePageId)
        {
            m_taskList.SetHomePageId(homePageId);
        }

        public System.DateTime Date
        {
            get
            {
                return m_taskList.Date;
            }
            set
            {
                m_taskList.Date = value;
            }
        }

        public void LoadTaskList()
        {
            m_taskList.LoadTaskList();
        }

        private void MoveOverdueTasksToTodayButton_Click(object sender, RoutedEventArgs e)
        {
            m_taskList.MoveOverdueTasksToToday();
        }

        private void QuickPrioritizeButton_Click(object sender, RoutedEventArgs e)
        {
            Connect.LaunchQuickPrioritize();
        }
    }
}
