/*
 * Builds the planner home page, a three-pane row of calendar with task list, schedule and daily
 * notes above a tabbed list area, and on load hands the hosting loader's instance id to each pane.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using NordeRixSuiteWPF.HelperClasses;
using NordeRixSuiteWPF.HomePageControls;
using NordeRixSuiteAddIn;

namespace NordeRixSuiteWPF.NordeRixHome
{
    [HomePageInformation("Planner View", "Planner View is for those who want to focus on QuadeLin's ABC-123 planning methodology.  This view includes a three-pane window for Tasks, Schedule, and Daily Notes to make tracking your tasks, appointments, and priorities easy to manage.")]
    public partial class HomePage2 : UserControl
    {
        // Constructor
        public HomePage2()
        {
            // Runs before InitializeComponent, so the theme is already on the control when the
            // markup is built.
            UIHelper.AddCurrentThemeToControl(this);

            InitializeComponent();
        }

        /// <summary>
        /// Parent must be a NordeRixHomeLoader; any other host makes the cast throw
        /// InvalidCastException, and a null Parent makes the InstanceId read throw
        /// NullReferenceException.
        /// </summary>
        private void m_HomePage2_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Pass HomePageId onto child controls.
            m_monthCalendar.SetHomePageId(((NordeRixHomeLoader)Parent).InstanceId);
            m_taskListAndProjectsTabControl.SetHomePageId(((NordeRixHomeLoader)Parent).InstanceId);
            m_schedulerLoader.SetHomePageId(((NordeRixHomeLoader)Parent).InstanceId);
            m_dailyNotes.SetHomePageId(((NordeRixHomeLoader)Parent).InstanceId);
        }
    }
}
