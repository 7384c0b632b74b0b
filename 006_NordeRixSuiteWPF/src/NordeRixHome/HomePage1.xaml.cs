/*
 * Builds the default home page from a month picker, task list and project tabs, a scheduler, five
 * list-and-preview tabs and daily notes. When the page loads it hands its host loader's instance
 * id to the controls that take one, so they all address the same home page instance.
 */
using System.Windows;
using System.Windows.Controls;
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteWPF.HelperClasses;

namespace NordeRixSuiteWPF.NordeRixHome
{
    [HomePageInformationAttribute("Home View",
            "Home View gives you all the tools you need to make your planning easier with Inboxes, Daily Notes, Calendar, and Tasks.")]
    public partial class HomePage1 : UserControl
    {
        public HomePage1()
        {
            HelperClasses.UIHelper.AddCurrentThemeToControl(this);
            this.InitializeComponent();
        }

        private void m_HomePage1_Loaded(object sender, RoutedEventArgs e)
        {
            // Parent must be the NordeRixHomeLoader that set this page as its Content, or the cast
            // throws. The five list-and-preview tabs get no id here.
            m_taskListAndProjectsTabControl.SetHomePageId(((NordeRixHomeLoader)Parent).InstanceId);
            m_schedulerLoader.SetHomePageId(((NordeRixHomeLoader)Parent).InstanceId);
            m_dailyNotes.SetHomePageId(((NordeRixHomeLoader)Parent).InstanceId);
            m_monthCalendar.SetHomePageId(((NordeRixHomeLoader)Parent).InstanceId);
        }
    }
}
