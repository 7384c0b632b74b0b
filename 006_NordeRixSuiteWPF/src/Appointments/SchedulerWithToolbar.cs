/*
 * Day, work week, week and month buttons over the Scheduler, as CalendarWithToolbar does over the
 * older calendar: the mode is read from and written to the same registry value
 * HomePageCalendarMode (0 day, 4 work week, 1 week, 2 month).
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NordeRixSuiteAddIn.HelperClasses;

namespace NordeRixSuiteWPF.Appointments
{
    public partial class SchedulerWithToolbar : UserControl
    {
        /// <summary>
        /// The theme is added before InitializeComponent, so its resources are present when the
        /// XAML content is created.
        /// </summary>
        public SchedulerWithToolbar()
        {
            HelperClasses.UIHelper.AddCurrentThemeToControl(this);
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(SchedulerWithToolbar_Loaded);
        }

        void SchedulerWithToolbar_Loaded(object sender, RoutedEventArgs e)
        {
            // A missing registry value defaults to 4 (work week); 0 and any unrecognised number
            // fall through to day view.
            switch (RegistryHelper.GetIntUserValue("HomePageCalendarMode", 4))
            {
                case 4:
                    // Setting IsChecked raises the button's Checked event, so any handler wired to
                    // it runs here as well.
                    ViewWorkWeek.IsChecked = true;
                    break;
                case 1:
                    ViewWeek.IsChecked = true;
                    break;
                case 2:
                    ViewMonth.IsChecked = true;
                    break;
                default:
                    ViewDay.IsChecked = true;
                    break;
            }
        }

        public void SetHomePageId(Guid homePageId)
        {
            m_scheduler.SetHomePageId(homePageId);
        }

        private void ViewDay_Checked(object sender, RoutedEventArgs e)
        {
            // Each handler sets the scheduler mode and stores the matching number, which does not
            // follow enum order: day 0, work week 4, week 1, month 2.
            m_scheduler.Mode = Scheduler.ScheduleMode.Day;
            RegistryHelper.SetIntUserValue("HomePageCalendarMode", 0);
        }

        private void ViewWorkWeek_Checked(object sender, RoutedEventArgs e)
        {
            m_scheduler.Mode = Scheduler.ScheduleMode.WorkWeek;
            RegistryHelper.SetIntUserValue("HomePageCalendarMode", 4);
        }

        private void ViewWeek_Checked(object sender, RoutedEventArgs e)
        {
            m_scheduler.Mode = Scheduler.ScheduleMode.Week;
            RegistryHelper.SetIntUserValue("HomePageCalendarMode", 1);
        }

        private void ViewMonth_Checked(object sender, RoutedEventArgs e)
        {
            m_scheduler.Mode = Scheduler.ScheduleMode.Month;
            RegistryHelper.SetIntUserValue("HomePageCalendarMode", 2);
        }
    }
}
