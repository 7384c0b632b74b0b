/*
 * Puts day, work week, week and month radio buttons above the wrapped calendar. On load it reads
 * the last mode from a user registry value and checks the matching button. Each button's Checked
 * handler sets the calendar mode and writes it back, so the choice carries over to later sessions.
 */
using System;
using NordeRixSuiteAddIn.HelperClasses;
using System.Windows;
using System.Windows.Controls;

namespace NordeRixSuiteWPF.HomePageControls
{
    public partial class CalendarWithToolbar : UserControl
    {
        public CalendarWithToolbar()
        {
            HelperClasses.UIHelper.AddCurrentThemeToControl(this);
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(CalendarWithToolbar_Loaded);
        }

        void CalendarWithToolbar_Loaded(object sender, RoutedEventArgs e)
        {
            // Mode codes are 0 day, 1 week, 2 month and 4 work week. The value falls back to 4
            // when nothing is stored.
            int mode = RegistryHelper.GetIntUserValue("HomePageCalendarMode", 4);
            switch (mode)
            {
                case 0:
                    // Checking a button raises its Checked handler, which sets the calendar mode
                    // and rewrites the stored value.
                    ViewDay.IsChecked = true;
                    break;
                case 4:
                    ViewWorkWeek.IsChecked = true;
                    break;
                case 1:
                    ViewWeek.IsChecked = true;
                    break;
                case 2:
                    ViewMonth.IsChecked = true;
                    break;
                // Any other stored number, such as 3, shows the day view. The day handler then
                // stores 0, replacing the unknown value.
                default:
                    ViewDay.IsChecked = true;
                    break;
            }
        }

        public void SetHomePageId(Guid homePageId)
        {
            m_calendar.SetHomePageId(homePageId);
        }

        private void ViewDay_Checked(object sender, RoutedEventArgs e)
        {
            m_calendar.Mode = 0;
            RegistryHelper.SetIntUserValue("HomePageCalendarMode", 0);
        }

        private void ViewWorkWeek_Checked(object sender, RoutedEventArgs e)
        {
            m_calendar.Mode = 4;
            RegistryHelper.SetIntUserValue("HomePageCalendarMode", 4);
        }

        private void ViewWeek_Checked(object sender, RoutedEventArgs e)
        {
            m_calendar.Mode = 1;
            RegistryHelper.SetIntUserValue("HomePageCalendarMode", 1);
        }

        private void ViewMonth_Checked(object sender, RoutedEventArgs e)
        {
            m_calendar.Mode = 2;
            RegistryHelper.SetIntUserValue("HomePageCalendarMode", 2);
        }
    }
}
