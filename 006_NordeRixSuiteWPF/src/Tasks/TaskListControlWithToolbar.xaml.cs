/*
 * Wraps the task list with a toolbar for moving overdue tasks to today, launching quick
 * prioritizing and filtering by category, plus an entry box that creates a task on Enter. Its four
 * dependency properties are bound two-way to the inner m_taskListControl, so values set here reach
 * the list and the list's changes show back here. The category combo starts with only the filter
 * remembered in the user's registry value and loads the full category list when its drop-down
 * opens. Italic grey text in the entry box acts as a placeholder that focus clears and losing
 * focus restores.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteAddIn;
using Microsoft.Office.Interop.Outlook;
using Garviria.Data;

namespace NordeRixSuiteWPF.Tasks
{
  /// <summary>
  /// Interaction logic for TaskListControlWithToolbar.xaml
  /// </summary>
    public partial class TaskListControlWithToolbar : UserControl
    {
        public static readonly DependencyProperty IsDailyProperty = DependencyProperty.Register("IsDaily", typeof(bool), typeof(TaskListControlWithToolbar));
        public bool IsDaily
        {
            get { return (bool)GetValue(IsDailyProperty); }
            set { SetValue(IsDailyProperty, value); }
        }

        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register("SelectedDate", typeof(DateTime), typeof(TaskListControlWithToolbar));
        public DateTime SelectedDate
        {
            get { return (DateTime)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        public static readonly DependencyProperty IncludeCompletedTasksProperty = DependencyProperty.Register("IncludeCompletedTasks", typeof(bool), typeof(TaskListControlWithToolbar));
        public bool IncludeCompletedTasks
        {
            get { return (bool)GetValue(IncludeCompletedTasksProperty); }
            set { SetValue(IncludeCompletedTasksProperty, value); }
        }

        public static readonly DependencyProperty LayoutFilenameProperty = DependencyProperty.Register("LayoutFilename", typeof(string), typeof(TaskListControlWithToolbar));
        public string LayoutFilename
        {
            get { return (string)GetValue(LayoutFilenameProperty); }
            set { SetValue(LayoutFilenameProperty, value); }
        }

        /// <summary>
        /// Pseudo-category shown first in the filter list; it is also used when no filter has been
        /// stored.
        /// </summary>
        private const string c_allCategoriesText = "<All Categories>";
        public TaskListControlWithToolbar()
        {
            InitializeComponent();

            ObjectDataProvider odp;
            // Prepends the all-categories entry to the CategoryList resource's data. Any failure,
            // such as a missing resource or data that is not an ArrayList, is ignored and the
            // resource is left as it was.
            try { odp = FindResource("CategoryList") as ObjectDataProvider; ((ArrayList)odp.Data).Insert(0, c_allCategoriesText); } catch { }

            // Each binding has this control as target and the inner list as source, mirroring
            // IsDaily, SelectedDate, IncludeCompletedTasks and LayoutFilename in both directions.
            Binding isDailyBinding = new Binding();
            isDailyBinding.Source = m_taskListControl;
            isDailyBinding.Path = new PropertyPath("IsDaily");
            isDailyBinding.Mode = BindingMode.TwoWay;
            this.SetBinding(IsDailyProperty, isDailyBinding);
            Binding selectedDateBinding = new Binding();
            selectedDateBinding.Source = m_taskListControl;
            selectedDateBinding.Path = new PropertyPath("SelectedDate");
            selectedDateBinding.Mode = BindingMode.TwoWay;
            this.SetBinding(SelectedDateProperty, selectedDateBinding);
            Binding includeCompletedTasksBinding = new Binding();
            includeCompletedTasksBinding.Source = m_taskListControl;
            includeCompletedTasksBinding.Path = new PropertyPath("IncludeCompletedTasks");
            includeCompletedTasksBinding.Mode = BindingMode.TwoWay;
            this.SetBinding(IncludeCompletedTasksProperty, includeCompletedTasksBinding);
            Binding layoutFilenameBinding = new Binding();
            layoutFilenameBinding.Source = m_taskListControl;
            layoutFilenameBinding.Path = new PropertyPath("LayoutFilename");
            layoutFilenameBinding.Mode = BindingMode.TwoWay;
            this.SetBinding(LayoutFilenameProperty, layoutFilenameBinding);

            this.Loaded += new RoutedEventHandler(TaskListControlWithToolbar_Loaded);
        }

        void TaskListControlWithToolbar_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty or missing stored filter falls back to the all-categories entry.
            string lastCategoryFilter = RegistryHelper.GetStringUserValue("TaskPadCategoryFilter", "");
            if(string.IsNullOrEmpty(lastCategoryFilter))
                lastCategoryFilter = c_allCategoriesText;

            // Only the remembered value goes in the list, so the combo can show it as selected
            // without reading the categories from Outlook; the full list arrives when the
            // drop-down opens.
            ArrayList categoryFilterList = new ArrayList();
            categoryFilterList.Add(lastCategoryFilter);
            m_categoryFilterComboBox.ItemsSource = categoryFilterList;
            m_categoryFilterComboBox.SelectedValue = lastCategoryFilter;
        }

        public void SetHomePageId(Guid homePageId)
        {
            m_taskListControl.SetHomePageId(homePageId);
        }

        private void m_newTaskSubjectTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter with non-empty text creates a task; other keys fall through to normal
            // typing.
            if (e.Key == Key.Return && !string.IsNullOrEmpty(m_newTaskSubjectTextBox.Text))
            {
                string priorityAndRank = "";

                // When nothing is selected, or the selected item's content is not a string, an
                // empty priority and rank is sent.
                ComboBoxItem selectedPriorityAndRank = m_newTaskPriorityAndRankComboBox.SelectedItem as ComboBoxItem;
                if (selectedPriorityAndRank != null && selectedPriorityAndRank.Content is string)
                {
                    priorityAndRank = (string)selectedPriorityAndRank.Content;
                }

                m_taskListControl.CreateCurrentDefaultTask(m_newTaskSubjectTextBox.Text, priorityAndRank);
                m_newTaskSubjectTextBox.Text = "";
            }
        }

        private void m_newTaskSubjectTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Italic style marks the placeholder text, so only the placeholder is cleared and text
            // the user typed survives refocusing.
            if (m_newTaskSubjectTextBox.FontStyle == FontStyles.Italic)
            {
                m_newTaskSubjectTextBox.Text = "";
                m_newTaskSubjectTextBox.FontStyle = FontStyles.Normal;
                m_newTaskSubjectTextBox.Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        private void m_newTaskSubjectTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Restores the placeholder only when the box was left empty.
            if (string.IsNullOrEmpty(m_newTaskSubjectTextBox.Text))
            {
                m_newTaskSubjectTextBox.Text = "Click here to enter a new task";
                m_newTaskSubjectTextBox.FontStyle = FontStyles.Italic;
                m_newTaskSubjectTextBox.Foreground = new SolidColorBrush(Colors.Gray);
            }
        }

        private void m_moveOverdueTasksToTodayButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the default Outlook tasks folder and runs the overdue-tasks query against it,
            // then updates each matching task one at a time.
            OutlookFolderHelper tasks = new OutlookFolderHelper(OlDefaultFolders.olFolderTasks);

            SqlQueryWithParameters query;
            QueryHelper.GetOverdueTasks(out query);
            RowCollection rowCollection = tasks.GetItems(query);

            foreach (Garviria.Data.Row i in rowCollection)
            {
                //  Do this in the row loop.  We create and destroy to only hold memory while actively changing an item
                //  and so we might be more compatible with other existing addins.  
                Microsoft.Office.Interop.Outlook.TaskItem taskItem = null;
                try
                {
                    // The row's entry ID looks up the actual item. A failure here or while saving
                    // is reported, and the loop goes on with the next row.
                    taskItem = (Microsoft.Office.Interop.Outlook.TaskItem)tasks.GetItemByID(OutlookHelper.GetGlobalStringEntryID(i));

                    //  Change the start date first because its sort order at the outlook level is
                    //  defective and will conflict if the due date is being set first.
                    if (taskItem.StartDate != OutlookHelper.NULL_DATE)
                    {
                        //  Get the human perspective (vs the algebraic (system?)) perspective.
                        DateTime currStartDt = taskItem.StartDate;
                        // For example, a task that starts three days before its due date keeps
                        // that three-day span: the due date becomes today and the start becomes
                        // three days before today. Tasks with no start date only get the new due
                        // date.
                        DateTime currDueDt = taskItem.DueDate;
                        TimeSpan currDuration = currDueDt.Subtract(currStartDt);

                        //  And now set the new dates.
                        taskItem.StartDate = DateTime.Today.Subtract(currDuration);
                    }

                    //  Change due date.
                    taskItem.DueDate = DateTime.Today;

                    //  Save it.
                    taskItem.Save();
                }
                catch (System.Exception ex)
                {
                    ErrorReporting.ReportErrorToGarviria(ex, "Error moving overdue task date to today");
                }
                finally
                {
                    // Released in finally so each COM item is freed whether or not its update
                    // succeeded.
                    if (taskItem != null)
                    {
                        NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(taskItem);
                        taskItem = null;
                    }
                }
            }
            // Closes the folder once every row has been handled.
            tasks.Close();
        }

        private void m_launchQuickPrioritizeButton_Click(object sender, RoutedEventArgs e)
        {
            // The list is reloaded after the launch call returns.
            Connect.LaunchQuickPrioritize();
            m_taskListControl.Reload();
        }

        private void m_categoryFilterComboBox_DropDownOpened(object sender, EventArgs e)
        {
            //refresh categories
            ArrayList tempColl = OutlookHelper.GetSortedMasterCategoryList();
            // The all-categories entry is put first in a freshly sorted master category list each
            // time the drop-down opens.
            tempColl.Insert(0, c_allCategoriesText);
            // If the current filter is no longer among the categories, the selection falls back to
            // all categories before the new list is assigned.
            if (!tempColl.Contains(m_categoryFilterComboBox.SelectedValue))
                m_categoryFilterComboBox.SelectedValue = c_allCategoriesText;
            m_categoryFilterComboBox.ItemsSource = tempColl;

            //  No saving here because saving only occurs when one of the items changes.  The drop down is not an item
            //  and opening without changing is not something to save.
        }

        private void m_categoryFilterComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The chosen category filters the list (which stores it); the all-categories entry is
            // no filter.
            string category = m_categoryFilterComboBox.SelectedValue as string;
            if (category != null)
                m_taskListControl.CategoryFilter = (category == c_allCategoriesText) ? "" : category;
        }
    }
};
