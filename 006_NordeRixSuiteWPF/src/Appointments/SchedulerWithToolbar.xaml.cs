/*
 * Picks the calendar control by Outlook version: 14 and later get SchedulerWithToolbar, and older
 * versions get CalendarWithToolbar. SetHomePageId passes the id to whichever one was built.
 */
namespace NordeRixSuiteWPF.Appointments
{
    using System;
    using System.Windows.Controls;

    public class SchedulerLoader : UserControl
    {
        public SchedulerLoader()
        {
            if (NordeRixSuiteAddIn.Connect.OutlookVersion >= 14)
            {
                this.Content = new SchedulerWithToolbar();
            }
            else
            {
                this.Content = new NordeRixSuiteWPF.HomePageControls.CalendarWithToolbar();
            }
        }

        public void SetHomePageId(Guid homePageId)
        {
            // Content is set only in the constructor, so exactly one of these checks matches.
            if (this.Content is SchedulerWithToolbar)
            {
                ((SchedulerWithToolbar)this.Content).SetHomePageId(homePageId);
            }
            if (this.Content is NordeRixSuiteWPF.HomePageControls.CalendarWithToolbar)
            {
                ((NordeRixSuiteWPF.HomePageControls.CalendarWithToolbar)this.Content).SetHomePageId(homePageId);
            }
        }
    }
}
