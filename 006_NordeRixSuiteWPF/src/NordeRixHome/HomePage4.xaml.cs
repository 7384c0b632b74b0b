/*
 * Builds the schedule-and-task home page and, once it is loaded, passes the hosting loader's
 * instance id to the scheduler, month calendar and task list so each is tied to that home-page
 * instance.
 */
using System.Windows;
using System.Windows.Controls;
using NordeRixSuiteWPF.Appointments;

namespace NordeRixSuiteWPF.NordeRixHome
{
    /// <summary>
    /// Interaction logic for HomePage4.xaml
    /// </summary>
	[HomePageInformation("Schedule & Task View",
		"Schedule & Task View is for task planning and calendaring.  A Task view with mini calendars " +
			"allows you to manage your past, present, and future tasks while viewing your schedule " +
			"for appointments at all times.")]
	public partial class HomePage4 : UserControl
	{
		public HomePage4()
		{
            NordeRixSuiteWPF.HelperClasses.UIHelper.AddCurrentThemeToControl(this);
			InitializeComponent();
		}

		/// <summary>
		/// Runs on Loaded because Parent is not set yet in the constructor; the cast throws
		/// InvalidCastException if the page is hosted by anything other than a NordeRixHomeLoader.
		/// </summary>
		private void m_HomePage4_Loaded(object sender, RoutedEventArgs e)
		{
			m_monthCalendar.SetHomePageId(((NordeRixHomeLoader)this.Parent).InstanceId);
			m_taskListAndProjectsTabControl.SetHomePageId(((NordeRixHomeLoader)this.Parent).InstanceId);
			m_schedulerLoader.SetHomePageId(((NordeRixHomeLoader)this.Parent).InstanceId);
		}
	}
}
