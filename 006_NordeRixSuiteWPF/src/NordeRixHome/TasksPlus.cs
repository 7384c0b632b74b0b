/*
 * Home view that hosts a month calendar, tabbed daily and master task lists, and a schedule. Once
 * loaded, it passes its host's instance ID to each of those four controls.
 */
using System.Windows;
using System.Windows.Controls;
using NordeRixSuiteWPF.HelperClasses;

namespace NordeRixSuiteWPF.NordeRixHome
{
	/// <summary>
	/// Interaction logic for TasksPlus.xaml
	/// </summary>
	[HomePageInformation("TasksPlus View", "TasksPlus View is a simplified version of the Task & Schedule View.  It offers Daily and Master Tasks along with your schedule.")]
	public partial class TasksPlus : UserControl
	{
		
		public TasksPlus()
		{
			UIHelper.AddCurrentThemeToControl(this);
			this.InitializeComponent();
		}
		
		/// <summary>
		/// Assumes the parent is a NordeRixHomeLoader. Any other parent makes the cast throw.
		/// </summary>
		void m_TasksPlus_Loaded(object sender, RoutedEventArgs e)
		{
			m_monthCalendar.SetHomePageId(((NordeRixHomeLoader)this.Parent).InstanceId);
			m_dailyTaskList.SetHomePageId(((NordeRixHomeLoader)this.Parent).InstanceId);
			m_masterTaskList.SetHomePageId(((NordeRixHomeLoader)this.Parent).InstanceId);
			m_schedulerLoader.SetHomePageId(((NordeRixHomeLoader)this.Parent).InstanceId);
		}
	}
}
