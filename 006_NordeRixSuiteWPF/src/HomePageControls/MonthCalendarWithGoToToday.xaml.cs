/*
 * Stacks a Go to Today button above a month calendar and gives both the same home page id. The
 * button sets that home page's date to today. It does nothing until SetHomePageId has supplied a
 * non-empty id.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NordeRixSuiteAddIn.HelperClasses;

namespace NordeRixSuiteWPF.HomePageControls
{
    public partial class MonthCalendarWithGoToToday : UserControl
    {
        public MonthCalendarWithGoToToday()
        {
            this.InitializeComponent();
        }

        private Guid m_homePageId = Guid.Empty;
        public void SetHomePageId(Guid homePageId)
        {
            m_homePageId = homePageId;
            m_monthCalendar.SetHomePageId(homePageId);
        }

        private void m_goToToday_Click(object sender, RoutedEventArgs e)
        {
            if (!m_homePageId.Equals(Guid.Empty))
            {
                HomePageHelper.SetHomePageDate(m_homePageId, DateTime.Today);
            }
        }
    }
}
