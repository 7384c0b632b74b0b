/*
 * Places a Windows Forms IxdedorTaskList on the WPF home page and drives it through Category and
 * Date dependency properties. The inner list exists only between CreateControl and the base
 * class's Unloaded teardown. These properties hold the values across that cycle, and a recreated
 * list starts from their current values. A date change loads the list again; a category change
 * only passes the new category to the list. The update methods do nothing while no inner list
 * exists.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Forms.Integration;

// Other
using Garviria.Data.DTOs;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteForms.Outliner;
using System.Drawing.Design;
using Microsoft.Office.Interop.Outlook;

namespace NordeRixSuiteWPF.HomePageControls
{
    class TaskList : HomePageRegisteredWindowsFormsHostWrapper
    {
        /// <summary>
        /// Defaults to null; a change passes the new category to the hosted list without reloading
        /// it.
        /// </summary>
        public static readonly DependencyProperty CategoryProperty = DependencyProperty.Register("Category", typeof(string), typeof(TaskList), new PropertyMetadata(null, new PropertyChangedCallback(OnCategoryChanged)));
        /// <summary>
        /// Defaults to OutlookHelper.NULL_DATE; a change sets the hosted list's date and then
        /// reloads it.
        /// </summary>
        public static readonly DependencyProperty DateProperty = DependencyProperty.Register("Date", typeof(System.DateTime), typeof(TaskList), new PropertyMetadata(NordeRixSuiteAddIn.HelperClasses.OutlookHelper.NULL_DATE, new PropertyChangedCallback(OnDateChanged)));

        protected override void CreateControl()
        {
            // Builds the list only when none exists, so the constructor and the Loaded event do
            // not make a second one; after Unloaded has disposed it, the next call makes a new
            // one.
            if (m_control == null)
            {
                m_control = new IxdedorTaskList();
                ((IxdedorTaskList)m_control).Category = Category;
                ((IxdedorTaskList)m_control).CurrentDate = Date;
                ((IxdedorTaskList)m_control).LoadTaskList();

                // Runs after the list exists, so the base classes can pass it the home page ID and
                // host it.
                base.CreateControl();
            }
        }

        public DateTime Date
        {
            get
            {
                return (DateTime)GetValue(DateProperty);
            }
            set
            {
                SetValue(DateProperty, value);
            }
        }

        public string Category
        {
            get
            {
                return (string)GetValue(CategoryProperty);
            }
            set
            {
                SetValue(CategoryProperty, value);
            }
        }

        /// <summary>
        /// Assigns only when the category differs, so an unchanged value is never written to the
        /// list again.
        /// </summary>
        public void UpdateCategoryIfNeeded(string newCategory)
        {
            if (m_control != null)
            {
                if (((IxdedorTaskList)m_control).Category != newCategory)
                {
                    ((IxdedorTaskList)m_control).Category = newCategory;
                }
            }
        }

        public void UpdateDate(DateTime newDate)
        {
            if (m_control != null)
            {
                ((IxdedorTaskList)m_control).CurrentDate = newDate;
            }
        }

        public void LoadTaskList()
        {
            if (m_control != null)
            {
                ((IxdedorTaskList)m_control).LoadTaskList();
            }
        }

        public void MoveOverdueTasksToToday()
        {
            if (m_control != null)
            {
                ((IxdedorTaskList)m_control).MoveOverdueTasksToToday();
            }
        }
        
        /// <summary>
        /// Subscribes to the base class's routed ControlCreated event on this element, so handlers
        /// can be attached to a TaskList directly.
        /// </summary>
        public event RoutedEventHandler ControlCreated
        {
            add
            {
                AddHandler(WindowsFormsHostWrapper.ControlCreatedEvent, value);
            }
            remove
            {
                RemoveHandler(WindowsFormsHostWrapper.ControlCreatedEvent, value);
            }
        }
        
        private static void OnCategoryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TaskList)d).UpdateCategoryIfNeeded((string)e.NewValue);
        }

        private static void OnDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TaskList)d).UpdateDate((DateTime)e.NewValue);
            ((TaskList)d).LoadTaskList();
        }
    }
}
