/*
 * Dialog that picks the date a task is moved to. SelectedDateTime stays null unless the user
 * presses Tomorrow or clicks a day in the calendar. Setting DialogResult closes the dialog, and
 * its true or false value tells the caller whether a date was chosen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using C1.WPF.Schedule;
using NordeRixSuiteWPF.HelperClasses;
using System.Windows.Interop;
using System.Windows.Threading;

namespace NordeRixSuiteWPF.Tasks
{
    /// <summary>
    /// Interaction logic for ForwardTaskWindow.xaml
    /// </summary>
    public partial class ForwardTaskWindow : Window
    {
        /// <summary>
        /// Read by the caller after the dialog closes. It is null on cancel.
        /// </summary>
        public DateTime? SelectedDateTime { get; set; }
        private DateTime? m_dateFromMonthCalendar = null;

        public ForwardTaskWindow()
        {
            InitializeComponent();
            m_monthCalendar.Theme = NordeRixSuiteWPF.HelperClasses.UIHelper.GetCurrentTheme();
            SelectedDateTime = null;
        }

        private void m_tomorrowButton_Click(object sender, RoutedEventArgs e)
        {
            // DateTime.Today has a midnight time, so this is the start of the next day with no
            // time part.
            SelectedDateTime = DateTime.Today.AddDays(1);
            DialogResult = true;
        }

        private void m_cancelButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedDateTime = null;
            DialogResult = false;
        }

        private void m_monthCalendar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DependencyObject dependencyObject = e.OriginalSource as DependencyObject;
            if (dependencyObject != null)
            {
                // The click's original source is usually an inner element of a day cell, so the
                // code walks up the visual tree to the DaySlotPresenter. Clicks on headers or
                // other non-day areas find none and do nothing.
                DaySlotPresenter timeSlotPresenter = UIHelper.FindVisualParent<DaySlotPresenter>(dependencyObject);
                if (timeSlotPresenter != null)
                {
                    if (timeSlotPresenter.Date != null)
                    {
                        SelectedDateTime = timeSlotPresenter.Date;
                        DialogResult = true;
                    }
                }
            }
        }

    }
}
