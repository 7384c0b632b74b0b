/*
 * Hosts the task grid. On a visible load it builds a TaskList from its dependency properties,
 * binds those properties two-way to it, shows its DefaultView in the grid and restores the saved
 * column layout. On unload it saves the layout and releases everything. Mouse, drag and clipboard
 * handlers classify incoming data as tasks, text or appointments from two calendar sources.
 * DragHelper turns the drop position into a priority-and-rank string, and the Pre- and PostDrop
 * methods use it to renumber the tasks around the inserted ones. Menu commands act on the selected
 * items through TaskItem, and home page notifications matched on m_homePageId change the date or
 * reload the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using Microsoft.Office.Interop.Outlook;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteWPF.HelperClasses;
using NordeRixSuiteWPF.Projects;
using C1.C1Schedule;
using System.Windows.Data;

namespace NordeRixSuiteWPF.Tasks
{
    /// <summary>
    /// Interaction logic for TaskListControl.xaml
    /// </summary>
    public partial class TaskListControl : UserControl
    {
        #region Private Variables

        /// <summary>
        /// Relative folder under the user's roaming application data folder. SaveColumnLayout
        /// creates it when missing, and both layout methods combine it with LayoutFilename. It ends
        /// in a backslash because RestoreColumnLayout joins it to the file name by plain string
        /// concatenation.
        /// </summary>
        private const string c_taskListLayoutDirectory = @"QuadeLin\NordeRix for Microsoft Outlook\TaskListLayout\";

        /// <summary>
        /// Screen point of the last left press that landed on a row. It is null when the press was
        /// elsewhere or the mouse left the grid. MouseMove needs it to start a drag, and
        /// MouseLeftButtonUp reads null as a click on blank space.
        /// </summary>
        private Point? m_leftMouseDownOnRowPoint;
        /// <summary>
        /// Row currently marked as the drop target through DataGridRowDragState. It is remembered
        /// so the mark can be cleared when the cursor moves to another row, leaves the grid or
        /// drops.
        /// </summary>
        private DataGridRow m_dragOverRow;
        /// <summary>
        /// Data source created in the Loaded handler and disposed on unload. It is null before a
        /// visible load, and the handlers that use it assume the control was loaded while visible.
        /// </summary>
        private TaskList m_taskList;
        /// <summary>
        /// Set only when Loaded ran while visible, so Unloaded saves the column layout only after
        /// RestoreColumnLayout has run.
        /// </summary>
        private bool m_startedVisible;
        private DataTemplate m_dragDropAdornerDataTemplate;
        /// <summary>
        /// Floating label showing the priority and rank a drop would get. DragHelper creates it
        /// lazily and DestroyDragAdorner removes it.
        /// </summary>
        private PriorityAndRankDragAdorner m_priorityAndRankDragAdorner;
        private ContextMenu m_statusContextMenu;

        /// <summary>
        /// Kind of dragged data. DragHelper tests for Task, then AxViewCtl, then
        /// ComponentOneAppointment, then Text, and the first match decides which insert method
        /// handles the drop.
        /// </summary>
        private enum DragDropType { Task, Text, AxViewCtl, ComponentOneAppointment };

        #endregion

        #region Commands

        /// <summary>
        /// Routed commands bound in the XAML command bindings and the grid's context menu; the
        /// first constructor argument is the menu text.
        /// </summary>
        public static readonly RoutedUICommand AssignTaskCommand =
            new RoutedUICommand("Assign Task", "AssignTask", typeof(TaskListControl));
        public static readonly RoutedUICommand ColumnChooserCommand =
            new RoutedUICommand("Column Chooser", "ColumnChooser", typeof(TaskListControl));
        public static readonly RoutedUICommand DeleteTaskCommand =
            new RoutedUICommand("Delete", "DeleteTask", typeof(TaskListControl));
        
        #endregion

        #region Dependency Properties

        /// <summary>
        /// IsDaily, SelectedDate, IncludeCompletedTasks and CategoryFilter are read once to
        /// construct the TaskList in Loaded. They are then bound two-way to the TaskList properties
        /// of the same names, so setting them afterwards changes the list and a change in the list
        /// flows back.
        /// </summary>
        public static readonly DependencyProperty IsDailyProperty =
            DependencyProperty.Register("IsDaily", typeof(bool), typeof(TaskListControl));

        public static readonly DependencyProperty SelectedDateProperty =
            DependencyProperty.Register("SelectedDate", typeof(DateTime), typeof(TaskListControl));
        
        public static readonly DependencyProperty IncludeCompletedTasksProperty =
            DependencyProperty.Register("IncludeCompletedTasks", typeof(bool), typeof(TaskListControl));
        
        public static readonly DependencyProperty CategoryFilterProperty =
            DependencyProperty.Register("CategoryFilter", typeof(string), typeof(TaskListControl));

        /// <summary>
        /// Name of the layout file inside the layout folder. When it is null or empty the column
        /// layout is neither restored nor saved, and the default ascending priority sort applies.
        /// </summary>
        public static readonly DependencyProperty LayoutFilenameProperty =
            DependencyProperty.Register("LayoutFilename", typeof(string), typeof(TaskListControl));

        public bool IsDaily
        {
            get { return (bool)GetValue(IsDailyProperty); }
            set { SetValue(IsDailyProperty, value); }
        }

        public DateTime SelectedDate
        {
            get { return (DateTime)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        public bool IncludeCompletedTasks
        {
            get { return (bool)GetValue(IncludeCompletedTasksProperty); }
            set { SetValue(IncludeCompletedTasksProperty, value); }
        }
        
        public string CategoryFilter
        {
            get { return (string)GetValue(CategoryFilterProperty); }
            set { SetValue(CategoryFilterProperty, value); }
        }

        public string LayoutFilename
        {
            get { return (string)GetValue(LayoutFilenameProperty); }
            set { SetValue(LayoutFilenameProperty, value); }
        }

        #endregion

        #region Constructors / Destructor

        public TaskListControl()
        {
            UIHelper.AddCurrentThemeToControl(this);
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(TaskListControl_Loaded);
            this.Unloaded += new RoutedEventHandler(TaskListControl_Unloaded);

            // The ObjectDataProviders create a ProjectList and an ArrayList as binding sources. A
            // blank first entry lets the Project and Categories combo boxes show and select an
            // empty value. Any failure here is swallowed, which leaves the adorner template or
            // status menu field null.
            try
            {
                // Get resources to bind to
                ObjectDataProvider projectListObj = FindResource("ProjectList") as ObjectDataProvider;
                ProjectList projectList = projectListObj.Data as ProjectList;
                projectList.Insert(0, new Project("", "", false, "", "")); // Insert a blank entry at the beginning

                ObjectDataProvider categoryListObj = FindResource("CategoryList") as ObjectDataProvider;
                ArrayList categoryList = categoryListObj.Data as ArrayList;
                categoryList.Insert(0, ""); // Insert a blank entry at the beginning

                // Get other resources
                m_dragDropAdornerDataTemplate = FindResource("DragDropAdornerDataTemplate") as DataTemplate;
                m_statusContextMenu = FindResource("StatusContextMenu") as ContextMenu;
            }
            catch
            {
            }

            // These bindings are added to this instance's grid, so Copy and Paste in the grid
            // route to this instance's handlers. Each handler acts only while this control is
            // visible.
            m_taskListDataGrid.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, OnExecutedPaste, OnCanExecutePaste));
            m_taskListDataGrid.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, OnExecutedCopy, OnCanExecuteCopy));
        }
        #endregion

        /// <summary>
        /// Paste is enabled when the clipboard holds task data for the list's store, which is
        /// checked first, or else any plain text. While the control is hidden CanExecute is left
        /// unset and so stays false.
        /// </summary>
        private void OnCanExecutePaste(object target, CanExecuteRoutedEventArgs args)
        {
            if(this.IsVisible)
            {
                bool isDataAvailable = false;

                System.Windows.IDataObject dataObject = Clipboard.GetDataObject();
                List<string> taskEntryIds = null;
                if (HomePageHelper.GetFCTaskDataFromDataObject(dataObject, ref taskEntryIds, m_taskList.StoreId))
                {
                    isDataAvailable = true;
                }
                else if (dataObject.GetDataPresent(DataFormats.Text))
                {
                    isDataAvailable = true;
                }

                args.CanExecute = isDataAvailable;
            }
        }

        /// <summary>
        /// Task data is inserted with an empty priority and rank 0, so pasted tasks keep their
        /// ranking and only have their dates aligned. isCopy is read from the data object and
        /// decides whether InsertTaskClipboardData duplicates the tasks or changes them in place.
        /// </summary>
        private void OnExecutedPaste(object target, ExecutedRoutedEventArgs args)
        {
            if (this.IsVisible)
            {
                List<string> taskEntryIds = null;
                bool isCopy = false;
                System.Windows.IDataObject dataObject = Clipboard.GetDataObject();
                if (HomePageHelper.GetFCTaskDataFromDataObject(dataObject, ref taskEntryIds, ref isCopy, m_taskList.StoreId))
                {
                    InsertTaskClipboardData(taskEntryIds, isCopy, "", 0);
                }
                else if (dataObject.GetDataPresent(DataFormats.Text))
                {
                    // Text is trimmed first, so leading blank lines do not become an empty
                    // subject.
                    InsertTextClipboardData(((string)dataObject.GetData(DataFormats.Text)).Trim(), "", 0);
                }
            }
        }

        /// <summary>
        /// Copy is enabled whenever the grid has at least one selected row.
        /// </summary>
        private void OnCanExecuteCopy(object target, CanExecuteRoutedEventArgs args)
        {
            if(this.IsVisible)
            {
            bool isSelection = false;
            if (m_taskListDataGrid != null && m_taskListDataGrid.SelectedItems != null && m_taskListDataGrid.SelectedItems.Count > 0)
            {
                isSelection = true;
            }

            args.CanExecute = isSelection;
        }
        }

        /// <summary>
        /// Puts the entry IDs of all selected tasks on the clipboard with the copy flag set to
        /// true. The drag in MouseMove passes false instead, and a later paste reads that flag
        /// back.
        /// </summary>
        private void OnExecutedCopy(object target, ExecutedRoutedEventArgs args)
        {
            if(this.IsVisible)
            {
            List<String> entryIds = new List<string>();
            foreach (TaskItem taskItem in m_taskListDataGrid.SelectedItems)
            {
                entryIds.Add(taskItem.EntryId);
            }

            DataObject dataObject = DragDropHelper.CreateFCTaskDataObject(entryIds.ToArray(), m_taskList.StoreId, true);

                Clipboard.SetDataObject(dataObject);
            }
        }

        #region Private Methods

        /// <summary>
        /// Setup runs only when the control is visible at load, so a hidden instance never creates
        /// a TaskList. The bindings are set up before SelectedDate is taken from the home page, so
        /// the two-way binding passes that date on to the TaskList. RestoreColumnLayout runs last
        /// because SetCustomSort needs m_taskList.
        /// </summary>
        private void TaskListControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.IsVisible)
            {
                // Initialize the task list control with the applicable properties and bindings
                m_taskList = new TaskList(IsDaily, SelectedDate, IncludeCompletedTasks, CategoryFilter);
                EstablishTaskListBindings();
                // Handled by m_taskList_TaskItemWithEmptySubjectAdded, which puts the new row's
                // subject cell into edit mode.
                m_taskList.TaskItemWithEmptySubjectAdded += new TaskList.TaskItemWithEmptySubjectAddedDelegate(m_taskList_TaskItemWithEmptySubjectAdded);

                if (m_homePageId != Guid.Empty)
                {
                    // We are displaying this on the home page.  Let's get the home page's date and use it so 
                    // we don't default to the current day.
                    SelectedDate = HomePageHelper.CurrentDateOnHomePage(m_homePageId);
                }

                // Display actual content by binding the TaskList to the DataGrid
                m_taskListDataGrid.ItemsSource = m_taskList.DefaultView;

                // Register for home page notifications
                HomePageHelper.HomePageDateChange += new HomePageHelper.HomePageDateChangeDelegate(HomePageHelper_HomePageDateChange);
                HomePageHelper.HomePageTaskListReload += new HomePageHelper.SimpleNotificationDelegate(HomePageHelper_HomePageTaskListReload);

                m_startedVisible = true;

                // Restoring the layout also applies the sort, which defaults to ascending priority
                // and rank.
                RestoreColumnLayout();
            }
        }

        /// <summary>
        /// Undoes Loaded: saves the layout if one was restored, unsubscribes the home page and
        /// empty-subject handlers, detaches the grid from the view and disposes the TaskList. Each
        /// release has its own try. One failure, such as m_taskList being null for a control that
        /// was never visible, therefore does not skip the rest.
        /// </summary>
        private void TaskListControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (m_startedVisible)
            {
                SaveColumnLayout();
            }

            // Unregister from home page notifications
            try
            {
                // A new delegate instance removes the earlier subscription because delegate
                // equality compares target and method.
                HomePageHelper.HomePageDateChange -= new HomePageHelper.HomePageDateChangeDelegate(HomePageHelper_HomePageDateChange);
            }
            catch { }
            try
            {
                HomePageHelper.HomePageTaskListReload -= new HomePageHelper.SimpleNotificationDelegate(HomePageHelper_HomePageTaskListReload);
            }
            catch { }

            // Show blank content by setting the ItemsSource to nothing (so the default view gets released)
            m_taskListDataGrid.ItemsSource = null;

            // Release the task list
            try { m_taskList.TaskItemWithEmptySubjectAdded -= new TaskList.TaskItemWithEmptySubjectAddedDelegate(m_taskList_TaskItemWithEmptySubjectAdded); }
            catch { }
            try { m_taskList.Dispose(); m_taskList = null; }
            catch { }
        }

        #endregion

        #region Home Page Support

        /// <summary>
        /// Empty when the control is not on a home page. Home page notifications are compared
        /// against this value, and Loaded only queries the home page date when it is set.
        /// </summary>
        private Guid m_homePageId = Guid.Empty;

        /// <summary>
        /// Set the home page identifier when this control is being embedded on a home page.
        /// </summary>
        public void SetHomePageId(Guid homePageId)
        {
            // Loaded takes the home page date only if this is called before the control loads.
            // Notifications compare against whatever value is current.
            m_homePageId = homePageId;
        }

        private void HomePageHelper_HomePageDateChange(Guid homePageId, DateTime date)
        {
            // Ignores date changes meant for other home pages. Through the two-way binding the new
            // date reaches the TaskList.
            if (homePageId == m_homePageId)
            {
                SelectedDate = date;
            }
        }

        private void HomePageHelper_HomePageTaskListReload(Guid homePageId)
        {
            if (homePageId == m_homePageId)
            {
                Reload();
            }
        }

        #endregion

        #region Public Methods

        public void Reload()
        {
            // Requires the control to have loaded while visible and not yet unloaded, because
            // m_taskList only exists in between.
            m_taskList.Reload();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Establishes the bindings for this content control that function for both visible and loaded states.
        /// </summary>
        private void EstablishTaskListBindings()
        {
            // Each binding uses the TaskList instance itself as source in TwoWay mode. A value set
            // on this control is pushed into the TaskList, and a change raised by the TaskList
            // flows back to the control.
            Binding binding;

            binding = new Binding();
            binding.Source = m_taskList;
            binding.Path = new PropertyPath("IsDaily");
            binding.Mode = BindingMode.TwoWay;
            this.SetBinding(IsDailyProperty, binding);

            binding = new Binding();
            binding.Source = m_taskList;
            binding.Path = new PropertyPath("SelectedDate");
            binding.Mode = BindingMode.TwoWay;
            this.SetBinding(SelectedDateProperty, binding);

            binding = new Binding();
            binding.Source = m_taskList;
            binding.Path = new PropertyPath("IncludeCompletedTasks");
            binding.Mode = BindingMode.TwoWay;
            this.SetBinding(IncludeCompletedTasksProperty, binding);

            binding = new Binding();
            binding.Source = m_taskList;
            binding.Path = new PropertyPath("CategoryFilter");
            binding.Mode = BindingMode.TwoWay;
            this.SetBinding(CategoryFilterProperty, binding);
        }

        /// <summary>
        /// Open the task if the user double-clicks on the row.
        /// </summary>
        private void m_dataGridRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataGridRow dataGridRow = sender as DataGridRow;
            // A row whose subject is being edited with empty text is skipped, so double-clicking a
            // new blank task does not open it in Outlook. Marking the event handled stops further
            // double-click processing.
            if (dataGridRow != null && dataGridRow.Item is TaskItem && !DataGridRowHasEmptySubject(dataGridRow))
            {
                try
                {
                    TaskItem taskItem = dataGridRow.Item as TaskItem;
                    taskItem.Display(false);
                    e.Handled = true;
                }
                catch (System.Exception ex)
                {
                    NordeRixSuiteAddIn.ErrorReporting.ReportErrorToGarviria(ex, "An error occured while trying to open the task after a double click.");
                }
            }
        }
        
        /// <summary>
        /// Save the position of a left mouse button click on a row so we can detect dragging.
        /// </summary>
        private void m_taskListDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject dependencyObject = e.OriginalSource as DependencyObject;
            // Walks up the visual tree from the clicked element until it reaches a row, the grid
            // itself or the root. Clicks on headers or empty space therefore end at the grid or
            // null.
            while (dependencyObject != null && !(dependencyObject is DataGridRow) && dependencyObject != m_taskListDataGrid)
            {
                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }

            // If the object that was clicked was a DataGridRow, save the screen position for drag-and-drop detection
            if (dependencyObject is DataGridRow)
            {
                // Stored in screen coordinates so MouseMove can compare against it no matter which
                // element reports the position.
                m_leftMouseDownOnRowPoint = PointToScreen(e.GetPosition(this));
            }
            else
            {
                m_leftMouseDownOnRowPoint = null;
            }
        }

        /// <summary>
        /// Create a new task in the foreground list if clicked below all the tasks.
        /// </summary>
        private void m_taskListDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Create a new blank task item if the list is clicked in any blank area
            if (m_leftMouseDownOnRowPoint == null)
            {
                // A release after a press outside any row creates a new blank task. The exception
                // is when the current cell is the subject of a row already being edited with empty
                // text, where a second blank task would be started.
                bool contextForNewTask = true;

                // But not in the subject cell when there are no rows: this will trigger
                // the edit box thinking we want to add a new item
                if (m_taskListDataGrid.CurrentColumn == m_subjectColumn)
                {
                    DataGridRow row = m_taskListDataGrid.ItemContainerGenerator.ContainerFromItem(m_taskListDataGrid.CurrentItem) as DataGridRow;
                    if (row != null && DataGridRowHasEmptySubject(row))
                    {
                        contextForNewTask = false;
                    }
                }

                if (contextForNewTask)
                {
                    // The new task has an empty subject and priority. CellEditEnding deletes it
                    // again if the subject is left empty.
                    CreateCurrentDefaultTask("", "");
                }
            }
        }
        
        /// <summary>
        /// Start a drag operation if the mouse is down and has moved from the saved left mouse down point.
        /// </summary>
        private void m_taskListDataGrid_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // If the mouse is down and we have a saved left mouse down point, this could be a drag-and-drop start
                if (e.LeftButton == MouseButtonState.Pressed && m_leftMouseDownOnRowPoint != null)
                {
                    Point currentMousePoint = PointToScreen(e.GetPosition(this));
                    // The drag starts once the pointer moves at least the system minimum drag
                    // distance on either axis. If the minimum were 4 pixels, a move from X 100 to
                    // 104 would start a drag and 103 would not.
                    if (Math.Abs(currentMousePoint.X - m_leftMouseDownOnRowPoint.Value.X) >= SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(currentMousePoint.Y - m_leftMouseDownOnRowPoint.Value.Y) >= SystemParameters.MinimumVerticalDragDistance)
                    {
                        // Put the selected tasks into a DataObject container
                        List<string> entryIds = new List<string>();
                        // Every selected task is dragged, not only the pressed row. The copy flag
                        // false marks the data as a drag rather than a clipboard copy.
                        foreach (TaskItem taskItem in m_taskListDataGrid.SelectedItems)
                        {
                            entryIds.Add(taskItem.EntryId);
                        }
                        DataObject dataObject = DragDropHelper.CreateFCTaskDataObject(entryIds.ToArray(), m_taskList.StoreId, false);

                        // Initiate the drag
                        HomePageHelper.ActivateDropPanels();
                        // DoDragDrop blocks until the drop ends, so the drop panels stay active
                        // for the length of the drag.
                        try
                        {
                            DragDrop.DoDragDrop(m_taskListDataGrid, dataObject, DragDropEffects.All);
                        }
                        finally
                        {
                            HomePageHelper.DeactivateDropPanels();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                NordeRixSuiteAddIn.ErrorReporting.ReportErrorToGarviria(ex, "An error occured while dragging tasks.");
            }
        }

        /// <summary>
        /// Clear the saved left mouse down position
        /// </summary>
        private void m_taskListDataGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            m_leftMouseDownOnRowPoint = null;
        }

        private bool DataGridRowHasEmptySubject(DataGridRow row)
        {
            // Returns true only when the row's subject cell is in edit mode and its editing
            // TextBox is empty. A cell that is not editing, has no generated container because it
            // is out of view, or holds no TextBox yields false. The cell is located by the subject
            // column's index in Columns.
            bool hasEmptySubjectInEditMode = false;

            DataGridCellsPresenter presenter = UIHelper.FindVisualChild<DataGridCellsPresenter>(row);
            if (presenter != null)
            {
                DataGridCell cell = presenter.ItemContainerGenerator.ContainerFromIndex(m_taskListDataGrid.Columns.IndexOf(m_subjectColumn)) as DataGridCell;
                if (cell != null)
                {
                    if (cell.IsEditing && cell.Content != null && cell.Content is DependencyObject) // Cell might not be visible
                    {
                        TextBox textBox;
                        if (cell.Content is TextBox)
                        {
                            textBox = (TextBox)cell.Content;
                        }
                        else
                        {
                            textBox = UIHelper.FindVisualChild<TextBox>((DependencyObject)cell.Content);
                        }

                        if (textBox != null && string.IsNullOrEmpty(textBox.Text))
                        {
                            hasEmptySubjectInEditMode = true;
                        }
                    }
                }
            }

            return hasEmptySubjectInEditMode;
        }

        /// <summary>
        /// Clear the adorner as we drag outside of the task panel
        /// </summary>
        private void m_taskListDataGrid_DragLeave(object sender, DragEventArgs e)
        {
            // Clearing both the row mark and the adorner here stops a stale highlight or label
            // from remaining when the drag ends outside the grid.
            if (m_dragOverRow != null)
            {
                DataGridRowDragState.SetIsUnderDragCursor(m_dragOverRow, false, false);
            }
            m_dragOverRow = null;
            DestroyDragAdorner();
        }

        /// <summary>
        /// Update the drag adorner and effect
        /// </summary>
        private void m_taskListDataGrid_DragEnter(object sender, DragEventArgs e)
        {
            // DragEnter and DragOver run the same classification and preview as a drop but pass
            // false, so nothing is inserted.
            e.Effects = DragHelper(sender, e, false);
        }

        /// <summary>
        /// Update the drag adorner and effect
        /// </summary>
        private void m_taskListDataGrid_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragHelper(sender, e, false);
        }

        /// <summary>
        /// Perform the drop operation
        /// </summary>
        private void m_taskListDataGrid_Drop(object sender, DragEventArgs e)
        {
            // The drop reuses DragHelper with drop set to true, so it inserts at exactly the index
            // and priority last previewed.
            e.Effects = DragHelper(sender, e, true);
        }

        private DragDropEffects DragHelper(object sender, DragEventArgs e, bool drop)
        {
            // Shared by enter, over and drop. It classifies the data, picks Copy or Move, finds
            // the target row and which half of it the cursor is in, and updates the row mark and
            // rank adorner. On a drop it also renumbers ranks, inserts the items and refreshes the
            // view. Unrecognised data returns None, which makes the drop unavailable.
            DragDropEffects retVal = DragDropEffects.Move;

            DragDropType dragDropType;
            List<string> entryIds = null;
            // Task data is recognised only for the list's own store. On a drop, the entry IDs it
            // yields also exclude the dragged tasks from renumbering.
            if (HomePageHelper.GetFCTaskDataFromDataObject(e.Data, ref entryIds, m_taskList.StoreId))
            {
                dragDropType = DragDropType.Task;
            }
            else if (HomePageHelper.IsAxViewControlDragDrop(e))
            {
                dragDropType = DragDropType.AxViewCtl;
            }
            else if (HomePageHelper.IsComponentOneAppointmentDragDrop(e))
            {
                dragDropType = DragDropType.ComponentOneAppointment;
            }
            else if (e.Data.GetDataPresent(DataFormats.Text))
            {
                dragDropType = DragDropType.Text;
            }
            else
            {
                return DragDropEffects.None;
            }

            // Text is always copied. Other data is copied only when Ctrl is held and the source
            // allows copying; otherwise it is moved.
            if (dragDropType == DragDropType.Text || ((e.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey && (e.AllowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy))
            {
                retVal = DragDropEffects.Copy;
            }
            else
            {
                retVal = DragDropEffects.Move;
            }

            // Finds the row under the cursor by walking up from the element that was hit. A change
            // of row clears the mark on the previous one.
            DataGridRow rowUnderDragCursor = e.OriginalSource is UIElement ? UIHelper.FindVisualParent<DataGridRow>(e.OriginalSource as UIElement) : null;
            if (rowUnderDragCursor != m_dragOverRow)
            {
                if (m_dragOverRow != null)
                {
                    DataGridRowDragState.SetIsUnderDragCursor(m_dragOverRow, false, false);
                }

                m_dragOverRow = rowUnderDragCursor;
            }

            int dragOverIndex;
            bool insertAbove = true;
            if (m_dragOverRow != null)
            {
                dragOverIndex = m_taskList.DefaultView.IndexOf(m_dragOverRow.Item);
                Rect rowInnerBounds = VisualTreeHelper.GetDescendantBounds(m_dragOverRow);
                Point relativePositionToDragOverRow = e.GetPosition(m_dragOverRow);
                // The lower half of a row means insert below. For a row 20 pixels high, a cursor
                // at Y 12 gives 24 > 20, so insertAbove becomes false; Y 8 gives 16, so it stays
                // true.
                if (relativePositionToDragOverRow.Y * 2 > rowInnerBounds.Height)
                {
                    insertAbove = false;
                }

                // Refresh the drag over adorner - Hide rows in drop position
                DataGridRowDragState.SetIsUnderDragCursor(m_dragOverRow, insertAbove, !insertAbove);
            }
            else
            {
                // Outside any row the drop goes below the last item, and that item's row becomes
                // the marked row. With an empty list the index is 0 and no row is marked.
                insertAbove = false;
                if (m_taskList.DefaultView.Count > 0)
                {
                    dragOverIndex = m_taskList.DefaultView.Count - 1;
                    m_dragOverRow = m_taskListDataGrid.ItemContainerGenerator.ContainerFromIndex(dragOverIndex) as DataGridRow;
                }
                else
                {
                    dragOverIndex = 0;
                }
            }

            if (m_dragOverRow != null)
            {
                // Refresh the drag over adorner - Show rows below drop position
                DataGridRowDragState.SetIsUnderDragCursor(m_dragOverRow, insertAbove, !insertAbove);
            }

            // Compute the insertionPriorityAndRank to display
            string insertionPriority = "";
            // Ranks and the adorner are computed only while the priority column has a sort
            // direction. Otherwise insertionPriority stays empty and a drop inserts without
            // ranking.
            if (m_priorityAndRankColumn.SortDirection != null)
            {
                insertionPriority = GetInsertionPriorityAndRank(dragOverIndex, insertAbove);
                if (!string.IsNullOrEmpty(insertionPriority))
                {
                    if (m_priorityAndRankDragAdorner == null)
                    {
                        m_priorityAndRankDragAdorner = new PriorityAndRankDragAdorner(insertionPriority, m_dragDropAdornerDataTemplate, m_taskListDataGrid, AdornerLayer.GetAdornerLayer(m_taskListDataGrid));
                    }
                    m_priorityAndRankDragAdorner.PriorityAndRank = insertionPriority;
                    m_priorityAndRankDragAdorner.UpdatePosition(e.GetPosition(m_taskListDataGrid));
                }
                else
                {
                    DestroyDragAdorner();
                }
            }

            // Drop it after we compute the destination index and insertion priority
            if (drop)
            {
                try
                {
                    // Have to remove the dragOverRow at this point to keep the order of operations straight if we are sorting
                    DestroyDragAdorner();
                    if (m_dragOverRow != null)
                    {
                        DataGridRowDragState.SetIsUnderDragCursor(m_dragOverRow, false, false);
                        m_dragOverRow = null;
                    }

                    int insertionRank = 0;
                    string priority;
                    // Splits the previewed string, so B4 gives priority B and rank 4. When the
                    // priority comes out empty, both rank adjustments are skipped.
                    TaskHelper.SeparatePriorityAndRank(insertionPriority, out priority, out insertionRank);
                    if (!string.IsNullOrEmpty(priority))
                    {
                        // The rank actually used comes from renumbering the tasks before the
                        // insertion point, so it replaces the previewed rank.
                        insertionRank = PreDropPriorityAndRankAdjustment(entryIds, dragOverIndex, insertAbove, priority);
                    }

                    // Each insert method gives the inserted items consecutive ranks and returns
                    // the next free rank. PostDrop continues from that rank for the tasks after
                    // the insertion point.
                    if (dragDropType == DragDropType.Task)
                    {
                        insertionRank = InsertTaskClipboardData(entryIds, retVal == DragDropEffects.Copy, priority, insertionRank);
                    }
                    else if (dragDropType == DragDropType.AxViewCtl)
                    {
                        // This source is always treated as a copy here, so dropped items from it
                        // are never deleted.
                        insertionRank = InsertAxViewControlClipboardData(true, priority, insertionRank);
                    }
                    else if (dragDropType == DragDropType.ComponentOneAppointment)
                    {
                        insertionRank = InsertComponentOneAppointmentClipboardData(HomePageHelper.GetComponentOneAppointmentFromDataObject(e.Data), retVal == DragDropEffects.Copy, priority, insertionRank);
                    }
                    else if (dragDropType == DragDropType.Text)
                    {
                        insertionRank = InsertTextClipboardData(((string)e.Data.GetData(DataFormats.Text)).Trim(), priority, insertionRank);
                    }

                    if (!string.IsNullOrEmpty(priority))
                    {
                        PostDropPriorityAndRankAdjustment(entryIds, dragOverIndex, insertAbove, priority, insertionRank);
                    }

                    // The refresh re-sorts the view after ranks, dates or new tasks changed. Any
                    // exception during the drop is swallowed, and whatever was already saved
                    // stays.
                    m_taskList.DefaultView.Refresh();
                }
                catch (System.Exception)
                {
                }
            }

            return retVal;
        }

        private int InsertTaskClipboardData(List<string> entryIds, bool copy, string insertionPriority, int insertionRank)
        {
            // For each entry ID, opens the task in the list's store. A copy duplicates it, with
            // the duplicate owned by the default user; a move edits it in place. Incomplete tasks
            // get the next rank, dates are aligned with the list mode and the task is saved.
            // Returns the rank after the last one given; a rank of 0 stays 0, so unranked inserts
            // never gain numbers.
            foreach (string entryId in entryIds)
            {
                Microsoft.Office.Interop.Outlook.TaskItem sourceTask = null;
                Microsoft.Office.Interop.Outlook.TaskItem outlookTask = null;
                    {
                    try
                    {
                        sourceTask = (Microsoft.Office.Interop.Outlook.TaskItem)Connect.OutlookNamespace.GetItemFromID(entryId, m_taskList.StoreId);

                        if (copy)
                        {
                            // We are copy
                            outlookTask = (Microsoft.Office.Interop.Outlook.TaskItem)sourceTask.Copy();
                            outlookTask.Owner = OutlookHelper.GetDefaultUser();
                        }
                        else
                        {
                            // We are moving
                            outlookTask = sourceTask;
                        }

                        if (!string.IsNullOrEmpty(insertionPriority))
                        {
                            if (!outlookTask.Complete)
                            {
                                OutlookHelper.SetTextUserProperty(outlookTask, Garviria.Mapi.MapiFields.Field_QuadeLin_A1, TaskHelper.CombinePriorityAndRank(insertionPriority, insertionRank));
                                // With priority B and rank 3, three incomplete tasks get B3, B4
                                // and B5, and the method returns 6. Completed tasks keep their
                                // stored priority and use up no rank.
                                insertionRank = insertionRank > 0 ? insertionRank + 1 : 0;
                                // The Outlook importance is derived from the priority letter
                                // through TaskHelper, so it follows the new priority.
                                outlookTask.Importance = TaskHelper.GetImportanceFromPriorityAndRank(insertionPriority);
                        }
                    }

                        // In the daily list the task moves onto SelectedDate, and its start shifts
                        // by the same amount to keep the duration. A task starting on the 8th and
                        // due on the 10th, dropped onto the 15th, starts on the 13th and is due on
                        // the 15th. A task without a start date only gets its due date changed.
                        if (IsDaily)
                        {
                            if (outlookTask.DueDate != SelectedDate)
                            {
                                if (outlookTask.StartDate != OutlookHelper.NULL_DATE)
                                {
                                    // Preserve task duration
                                    TimeSpan duration = outlookTask.DueDate.Subtract(outlookTask.StartDate);
                                    outlookTask.StartDate = SelectedDate.Subtract(duration);
                                }
                                outlookTask.DueDate = SelectedDate;
                            }
                        }
                        else
                        {
                            // In the master list a task with a due date has both its start and due
                            // dates set to the null date; undated tasks are left as they are.
                            if (outlookTask.DueDate != OutlookHelper.NULL_DATE)
                            {
                                outlookTask.StartDate = OutlookHelper.NULL_DATE;
                                outlookTask.DueDate = OutlookHelper.NULL_DATE;
                            }
                        }
                        
                        outlookTask.Save();
                    }
                    finally
                    {
                        // Both references are released whether or not the save succeeded, and an
                        // exception still propagates to the caller after the release.
                        Connect.CleanlyReleaseComObject(sourceTask);
                        Connect.CleanlyReleaseComObject(outlookTask);
                }
            }
            }

            return insertionRank;
        }

        public int InsertAxViewControlClipboardData(bool copy, string insertionPriority, int insertionRank)
        {
            // Creates one task per item selected in the view control and copies the rich text body
            // from the source item into it. The subject is read through reflection, so any Outlook
            // item type with a string Subject works. Ranks advance as in the other inserts, and a
            // failure on one item is ignored before the loop goes on to the next.
            object[] axViewCtlDragSelection = HomePageHelper.GetAxViewCtlDragSelection();

            foreach (object item in axViewCtlDragSelection)
            {
                try
                {
                    string sourceEntryId = OutlookHelper.GetOutlookObjectEntryID(item);
                    Type itemType = OutlookHelper.GetOutlookInvokeType(item);
                    PropertyInfo subjectProperty = itemType.GetProperty("Subject", typeof(string));
                    string subject = (string)subjectProperty.GetValue(item, null);
                    string destEntryId = CreateCurrentDefaultTask(subject, TaskHelper.CombinePriorityAndRank(insertionPriority, insertionRank));
                    insertionRank = insertionRank > 0 ? insertionRank + 1 : 0;

                    // Copy the RTF data over - we could merge if not copying but that would be a fairly low level
                    // RTF merger.
                    OutlookHelper.CopyRichTextBody(sourceEntryId, destEntryId);

                    // Only a move of an appointment deletes the source; other item types are never
                    // removed.
                    if (!copy && item is AppointmentItem)
                    {
                        AppointmentItem appointmentItem = item as AppointmentItem;
                        appointmentItem.Delete();
                    }
                }
                catch
                {
                    // If there was any exception, live with it
                }
            }

            return insertionRank;
        }

        public int InsertComponentOneAppointmentClipboardData(Appointment appointment, bool copy, string insertionPriority, int insertionRank)
        {
            // The appointment's Key is expected to be an object array whose first element is the
            // Guid. That Guid finds the Outlook entry ID and, on a move, deletes the appointment.
            // Any failure, including a key of another shape, is swallowed; if it happens before
            // the task is created, the rank comes back unchanged.
            try
            {
                Guid appointmentId = (Guid)((object[])appointment.Key)[0];
                string sourceEntryId = HomePageHelper.GetComponentOneAppointmentEntryId(appointmentId);
                string destEntryId = CreateCurrentDefaultTask(appointment.Subject, TaskHelper.CombinePriorityAndRank(insertionPriority, insertionRank));
                insertionRank = insertionRank > 0 ? insertionRank + 1 : 0;

                // Copy the RTF data over - we could merge if not copying but that would be a fairly low level
                // RTF merger.
                OutlookHelper.CopyRichTextBody(sourceEntryId, destEntryId);

                if (!copy)
                {
                    HomePageHelper.DeleteComponentOneAppointment(appointmentId);
                }
            }
            catch
            {
                // If there was any exception, live with it
            }

            return insertionRank;
        }

        private int InsertTextClipboardData(string text, string insertionPriority, int insertionRank)
        {
            // The first non-empty line becomes the subject and the whole text the body, so "Call
            // bank\r\n\r\nAsk about fees" gives subject "Call bank". Text without a line break is
            // both subject and body. Empty text creates nothing and returns the rank unchanged.
            string subject = text;
            if (text.Contains("\r\n"))
            {
                string[] subjectBody = text.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (subjectBody.Count() > 0)
                {
                    subject = subjectBody[0];
                }
                else
                {
                    subject = "";
                }
            }

            if (!string.IsNullOrEmpty(subject))
            {
                CreateCurrentDefaultTask(subject, TaskHelper.CombinePriorityAndRank(insertionPriority, insertionRank), text);
                insertionRank = insertionRank > 0 ? insertionRank + 1 : 0;
            }

            return insertionRank;
        }

        /// <summary>
        /// Returns the next available rank if dropping above 1, otherwise returns 1 (all following tasks will be adjusted in PostDropPriorityAndRankAdjustment)
        /// </summary>
        private int PreDropPriorityAndRankAdjustment(List<string> droppingTaskEntryIds, int insertionIndex, bool droppingAboveRow, string insertionPriority)
        {
            // Renumbers, in view order, every incomplete prioritised task before the insertion
            // point so each priority group counts 1, 2, 3 from the top. Dragged tasks are skipped,
            // and the return value is the rank the first inserted task should take. Example,
            // ascending A1, A2, A5, B1: a drop below A5 yields A1, A2, A3 and returns 4. A drop
            // above B1 returns 1 because the last group seen was A.
            int currentRank = 1;
            if (m_priorityAndRankColumn.SortDirection != null)
            {
                int index = insertionIndex;
                // Converts the row index into the first position after the insertion point in loop
                // order. Below a row when ascending moves one down, and above a row when
                // descending moves one up.
                if (!droppingAboveRow && m_priorityAndRankColumn.SortDirection == ListSortDirection.Ascending)
                {
                    index++;
                }
                else if (droppingAboveRow && m_priorityAndRankColumn.SortDirection == ListSortDirection.Descending)
                {
                    index--;
                }

                // Starts at the top of the priority order, index 0 when ascending or the last
                // index when descending, and stops at the position found above.
                int forLoopBeginningIndex = m_priorityAndRankColumn.SortDirection == ListSortDirection.Ascending ? 0 : m_taskList.DefaultView.Count - 1;
                string currentPriority = "";
                for (int thisIndex = forLoopBeginningIndex; thisIndex >= 0 && thisIndex < m_taskList.DefaultView.Count && thisIndex != index; thisIndex = m_priorityAndRankColumn.SortDirection == ListSortDirection.Ascending ? thisIndex + 1 : thisIndex - 1)
                {
                    TaskItem taskItem = (TaskItem)m_taskList.DefaultView.GetItemAt(thisIndex);
                    int existingRank;
                    string priority;
                    TaskHelper.SeparatePriorityAndRank(taskItem.PriorityAndRank, out priority, out existingRank);

                    // Group boundaries come from the tasks' own priorities, and each new letter
                    // restarts numbering at 1.
                    if (priority != currentPriority)
                    {
                        currentPriority = priority;
                        currentRank = 1;
                    }

                    // Don't adjust the rank of any task that is doing a drag and drop
                    if (droppingTaskEntryIds == null || !droppingTaskEntryIds.Contains(taskItem.EntryId))
                    {
                        // Only update tasks currently in the list that are not completed and have a priority
                        if (!taskItem.Complete && !string.IsNullOrEmpty(priority))
                        {
                            taskItem.PriorityAndRank = TaskHelper.CombinePriorityAndRank(priority, currentRank);
                            currentRank++;
                        }
                    }
                }

                // When the last group before the insertion point differs from the inserted
                // priority, the inserted tasks start a new group at rank 1. Without a sort
                // direction the method returns 1 unchanged.
                if (currentPriority != insertionPriority)
                {
                    currentRank = 1;
                }
            }

            // Return the rank number representing the group position to insert
            return currentRank;
        }

        private void PostDropPriorityAndRankAdjustment(List<string> droppingTaskEntryIds, int insertionIndex, bool droppingAboveRow, string currentPriority, int insertionRank)
        {
            // Continues the renumbering from the insertion point to the end of the priority order.
            // Tasks still in the inserted priority take insertionRank onwards, and at each
            // priority change numbering restarts at 1. Example, ascending, with A5 and B1 from the
            // insertion point on and insertionRank 4 after one task took A3: A5 becomes A4 and B1
            // stays B1. Dragged tasks, completed tasks and tasks without a priority keep their
            // values.
            int index = insertionIndex;
            if (m_priorityAndRankColumn.SortDirection != null)
            {
                if (!droppingAboveRow && m_priorityAndRankColumn.SortDirection == ListSortDirection.Ascending)
                {
                    index++;
                }
                else if (droppingAboveRow && m_priorityAndRankColumn.SortDirection == ListSortDirection.Descending)
                {
                    index--;
                }

                while (index >= 0 && index < m_taskList.DefaultView.Count)
                {
                    TaskItem taskItem = (TaskItem)m_taskList.DefaultView.GetItemAt(index);
                    int existingRank;
                    string priority;
                    TaskHelper.SeparatePriorityAndRank(taskItem.PriorityAndRank, out priority, out existingRank);

                    if (priority != currentPriority)
                    {
                        currentPriority = priority;
                        insertionRank = 1;
                    }

                    // Don't adjust the rank of any task that is doing a drag and drop
                    if (droppingTaskEntryIds == null || !droppingTaskEntryIds.Contains(taskItem.EntryId))
                    {
                        // Only set the priority and rank of tasks that are not completed and that have a priority
                        if (!taskItem.Complete && !string.IsNullOrEmpty(priority))
                        {
                            taskItem.PriorityAndRank = TaskHelper.CombinePriorityAndRank(priority, insertionRank);
                            insertionRank++;
                        }
                    }

                    index = m_priorityAndRankColumn.SortDirection == ListSortDirection.Ascending ? index + 1 : index - 1;
                }
            }
        }

        /// <summary>
        /// Returns the priority and rank of the task currently on the screen in the position we are going to insert over.
        /// </summary>
        private string GetInsertionPriorityAndRank(int index, bool droppingAboveRow)
        {
            // Uses the target row's own value when the new task takes its place, which is above it
            // when ascending or below it when descending. When the new task follows the row, its
            // rank plus one is used, so below B3 ascending previews B4 and a rank of 0 stays 0. A
            // completed target yields an empty string, which turns off ranking for the drop.
            string destinationPriorityAndRank = "";

            if (m_priorityAndRankColumn.SortDirection != null)
            {
                // Return A1 if dropping at the highest priority end of the list
                if (m_taskList.DefaultView.Count == 0 ||
                    (droppingAboveRow && index == 0 && m_priorityAndRankColumn.SortDirection == ListSortDirection.Ascending) ||
                    (!droppingAboveRow && index == m_taskList.DefaultView.Count - 1 && m_priorityAndRankColumn.SortDirection == ListSortDirection.Descending))
                {
                    destinationPriorityAndRank = "A1";
                }
                else
                {
                    TaskItem insertingOverTask = (TaskItem)m_taskList.DefaultView.GetItemAt(index);

                    if (!insertingOverTask.Complete)
                    {
                        // Return the exact value if dropping over and it's ascending or under and it's descending
                        if ((droppingAboveRow && m_priorityAndRankColumn.SortDirection == ListSortDirection.Ascending) || (!droppingAboveRow && m_priorityAndRankColumn.SortDirection == ListSortDirection.Descending))
                        {
                            destinationPriorityAndRank = insertingOverTask.PriorityAndRank;
                        }
                        else // droppingAboveRow && ListSortDirection.Descending || !droppingAboveRow && ListSortDirection.Ascending
                        {
                            string priority;
                            int rank;
                            TaskHelper.SeparatePriorityAndRank(insertingOverTask.PriorityAndRank, out priority, out rank);
                            destinationPriorityAndRank = TaskHelper.CombinePriorityAndRank(priority, rank > 0 ? rank + 1 : 0);
                        }
                    }
                }
            }

            return destinationPriorityAndRank;
        }

        private void DestroyDragAdorner()
        {
            if (m_priorityAndRankDragAdorner != null)
            {
                m_priorityAndRankDragAdorner.Destroy();
                m_priorityAndRankDragAdorner = null;
            }
        }

        private void RestoreColumnLayout()
        {
            // Reads the file written by SaveColumnLayout and applies each Column element to the
            // column at the same position in Columns, by position rather than header. Width is
            // stored as value and unit type separated by '|', so '120|Pixel' gives a 120-pixel
            // column; an unknown unit falls back to Auto. Errors are reported and the default sort
            // is still applied.
            bool hasCustomSorting = false;
            if (!string.IsNullOrEmpty(LayoutFilename))
            {
                try
                {
                    string fileToRead = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), c_taskListLayoutDirectory + LayoutFilename);
                    if (File.Exists(fileToRead))
                    {
                        List<int> displayIndices = new List<int>();

                        using (XmlTextReader xmlReader = new XmlTextReader(fileToRead))
                        {
                            // A null resolver stops the reader from fetching any external resource
                            // the file refers to.
                            xmlReader.XmlResolver = null;
                            int columnNumber = 0;
                            while (xmlReader.Read())
                            {
                                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Column")
                                {
                                    // More Column elements than the grid has columns make this
                                    // index throw. The catch then reports the error, and the
                                    // columns already applied stay as they are.
                                    DataGridColumn column = m_taskListDataGrid.Columns[columnNumber];

                                    while (xmlReader.MoveToNextAttribute())
                                    {
                                        switch (xmlReader.Name)
                                        {
                                            case "Width":
                                                string[] tokens = xmlReader.Value.Split('|');
                                                DataGridLengthUnitType unitType = DataGridLengthUnitType.Auto;
                                                switch (tokens[1])
                                                {
                                                    case "Auto": unitType = DataGridLengthUnitType.Auto; break;
                                                    case "Pixel": unitType = DataGridLengthUnitType.Pixel; break;
                                                    case "SizeToCells": unitType = DataGridLengthUnitType.SizeToCells; break;
                                                    case "SizeToHeader": unitType = DataGridLengthUnitType.SizeToHeader; break;
                                                    case "Star": unitType = DataGridLengthUnitType.Star; break;
                                                }
                                                column.Width = new DataGridLength(Double.Parse(tokens[0]), unitType);
                                                break;

                                            case "Visibility":
                                                // Only Collapsed is applied; any other saved value
                                                // leaves the visibility set in XAML.
                                                if (String.Compare(xmlReader.Value, "Collapsed", true) == 0)
                                                {
                                                    column.Visibility = Visibility.Collapsed;
                                                }
                                                break;

                                            case "SortDirection":
                            // A saved sort is applied through SetCustomSort so the TaskList sorts
                            // as well. The empty value written for an unsorted column clears the
                            // arrow.
                            string directionValue = xmlReader.Value;
                                                if (String.Compare(directionValue, "Ascending", true) == 0)
                                                {
                                                    SetCustomSort(column, ListSortDirection.Ascending);
                                                    hasCustomSorting = true;
                                                }
                                                else if (String.Compare(directionValue, "Descending", true) == 0)
                                {
                                                    SetCustomSort(column, ListSortDirection.Descending);
                                    hasCustomSorting = true;
                                }
                                else
                                {
                                                    column.SortDirection = null;
                                                }
                                    break;

                                            case "DisplayIndex":
                                                // Collected in column order, so each list index
                                                // matches the column's position in Columns.
                                                displayIndices.Add(Int32.Parse(xmlReader.Value));
                                                break;
                                        }
                                    }

                                    ++columnNumber;
                                }
                            }
                        }

                        // Saved DisplayIndex values are applied by display position. For saved
                        // values 2, 0, 1, the second column gets position 0, the third position 1
                        // and the first position 2.
                        for (int i = 0; i < m_taskListDataGrid.Columns.Count; ++i)
                        {
                            m_taskListDataGrid.Columns[displayIndices.IndexOf(i)].DisplayIndex = i;
                        }
                    }
                }
                catch (System.Exception e)
                {
                    NordeRixSuiteAddIn.ErrorReporting.ReportErrorToGarviria(e, "An error occured while saving the TaskList layout " + LayoutFilename);
                }
            }

            // Set the default sort if we didn't load a custom layout
            if (!hasCustomSorting)
            {
                // Without a saved sort the list is ordered by priority and rank ascending, which
                // lets drag-and-drop ranking work.
                SetCustomSort(m_priorityAndRankColumn, ListSortDirection.Ascending);
            }
        }

        private void SaveColumnLayout()
        {
            // Writes one Column element per column, in Columns order, with single-quoted
            // attributes that RestoreColumnLayout reads back by name; Header is written but not
            // read back. The file is overwritten whole each time, and failures are reported rather
            // than thrown so unloading goes on.
            if (!string.IsNullOrEmpty(LayoutFilename))
            {
                try
                {
                    string directoryToWriteTo = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), c_taskListLayoutDirectory);
                    if (!Directory.Exists(directoryToWriteTo))
                    {
                        Directory.CreateDirectory(directoryToWriteTo);
                    }

                    string fileToWrite = Path.Combine(directoryToWriteTo, LayoutFilename);

                    StringBuilder taskListLayout = new StringBuilder();
                    taskListLayout.AppendLine("<Columns>");
                    foreach (DataGridColumn column in m_taskListDataGrid.Columns)
                    {
                        // A 120-pixel column shown second and sorted ascending writes
                        // Width='120|Pixel' SortDirection='Ascending' DisplayIndex='1'. A null
                        // SortDirection formats as an empty string.
                        taskListLayout.AppendLine(string.Format("\t<Column Header='{0}' Width='{1}|{2}' Visibility='{3}' SortDirection='{4}' DisplayIndex='{5}' />",
                            column.Header, column.Width.Value, column.Width.UnitType, column.Visibility, column.SortDirection, column.DisplayIndex));
                    }
                    taskListLayout.AppendLine("</Columns>");

                    File.WriteAllText(fileToWrite, taskListLayout.ToString());
                }
                catch (System.Exception e)
                {
                    ErrorReporting.ReportErrorToGarviria(e, "An error occured while saving the TaskList layout " + LayoutFilename);
                }
            }
        }
        
        /// <summary>
        /// Position the display to start editing a new task.
        /// </summary>
        private void m_taskList_TaskItemWithEmptySubjectAdded(TaskItem taskItem)
        {
            // Commits any edit in progress before moving the current cell, then selects the new
            // row, scrolls it into view and starts editing its subject. Together with
            // CellEditEnding, this lets a blank task either be typed into or discarded.
            m_taskListDataGrid.CommitEdit();
            m_taskListDataGrid.SelectedItem = taskItem;
            m_taskListDataGrid.ScrollIntoView(taskItem, m_subjectColumn);
            m_taskListDataGrid.CurrentCell = new DataGridCellInfo(taskItem, m_subjectColumn);
            m_taskListDataGrid.BeginEdit();
        }

        /// <summary>
        /// If the user cancels the edit, just get rid of the task
        /// </summary>
        private void m_taskListDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Ending an edit with an empty subject deletes the task and cancels the edit, so no
            // task is saved without a subject. This applies to any row whose subject is cleared,
            // not only new ones.
            if (e.Column == m_subjectColumn && e.EditingElement is TextBox && string.IsNullOrEmpty(((TextBox)e.EditingElement).Text))
            {
                TaskItem taskItem = (TaskItem)e.Row.Item;
                taskItem.Delete();
                e.Cancel = true;
            }
        }
        
        private void AlwaysExecutable_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandNeedingSelectedItem_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Open, Print, Assign and Delete are disabled until at least one row is selected.
            if (m_taskListDataGrid.SelectedItems != null && m_taskListDataGrid.SelectedItems.Count > 0)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        public string CreateCurrentDefaultTask(string subject, string priorityAndRank)
        {
            // Both overloads pass straight through to the TaskList and return the new task's entry
            // ID. The appointment inserts use that ID as the target of the rich text copy.
            return CreateCurrentDefaultTask(subject, priorityAndRank, "");
        }

        public string CreateCurrentDefaultTask(string subject, string priorityAndRank, string body)
        {
        return m_taskList.CreateCurrentDefaultTask(subject, priorityAndRank, body);
        }

        private void NewCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CreateCurrentDefaultTask("", "");
        }

        private void OpenCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (TaskItem taskItem in m_taskListDataGrid.SelectedItems)
            {
                taskItem.Display(false);
            }
        }

        private void PrintCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (TaskItem taskItem in m_taskListDataGrid.SelectedItems)
            {
                taskItem.PrintOut();
            }
        }

        private void AssignTaskCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (TaskItem taskItem in m_taskListDataGrid.SelectedItems)
            {
                // Tasks already delegated are skipped with a separate notice for each; the rest go
                // to AssignTask one at a time.
                if (taskItem.Ownership == OlTaskOwnership.olDelegatedTask)
                {
                    System.Windows.MessageBox.Show(string.Format("Skipping '{0}' because it is already assigned", taskItem.Subject),
                        "Assign Task", MessageBoxButton.OK, MessageBoxImage.Information);
                    continue;
                }

                taskItem.AssignTask();
            }
        }

        private void DeleteTaskCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The first failure ends the loop and is reported rather than thrown.
                foreach (TaskItem taskItem in m_taskListDataGrid.SelectedItems)
                {
                    taskItem.Delete();
                }
            }
            catch (System.Exception ex)
            {
                ErrorReporting.ReportErrorToGarviria(ex, "An error occured while deleting the task from the context menu.");
            }
        }

        private void ColumnChooserCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Only the Owner, Due Date, Project and Categories columns are offered, so Priority,
            // Subject and Notes cannot be hidden from this window. The window opens modally at the
            // mouse position.
            ColumnChooserWindow ccw = new ColumnChooserWindow(m_ownerColumn, m_dueDateColumn, m_projectColumn, m_categoriesColumn);
            Point position = this.PointToScreen(Mouse.GetPosition(this));
            ccw.Left = position.X;
            ccw.Top = position.Y;
            ccw.ShowDialog();
        }

        private void m_taskListDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Handle the sorting here instead of the default DataGrid sorting
            e.Handled = true;

            // Each header click toggles the sort: an ascending column turns descending, and a
            // descending or unsorted one turns ascending. Handling the event stops the grid's
            // built-in sort, so only the TaskList's custom sort applies.
            ListSortDirection direction = e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            SetCustomSort(e.Column, direction);
        }

        /// <summary>
        /// Updates the custom sorting for the list, updating both the TaskList data source and the DataGridColumn so the sort arrow is updated, too.
        /// </summary>
        /// <param name="column">The DataGridColumn object to update.</param>
        /// <param name="direction">The ListSortDirection to apply</param>
        private void SetCustomSort(DataGridColumn column, ListSortDirection direction)
        {
            // The TaskList does the ordering by the column's SortMemberPath. The column's
            // SortDirection sets the arrow and, on the priority column, tells DragHelper whether
            // ranking applies.
            m_taskList.SetCustomSort(column.SortMemberPath, direction);
            foreach (DataGridColumn otherColumn in m_taskListDataGrid.Columns)
            {
                otherColumn.SortDirection = null;
            }
            column.SortDirection = direction;
        }

        private void m_statusButton_Click(object sender, RoutedEventArgs e)
        {
            // The menu is placed against the whole control, and its items act on the grid's
            // SelectedItem.
            m_statusContextMenu.PlacementTarget = this;
            m_statusContextMenu.IsOpen = true;
        }

        private void ChangeStatusOfSelectedItem(TaskItem.TaskDisplayStatus status)
        {
            TaskItem taskItem = m_taskListDataGrid.SelectedItem as TaskItem;
            if (taskItem != null)
            {
                // Completion is dated to the viewed day in the daily list and to today in the
                // master list; other statuses are assigned directly. The refresh lets sorting and
                // filtering see the change.
                if (status == TaskItem.TaskDisplayStatus.Complete)
                {
                    taskItem.MarkAsComplete(IsDaily ? SelectedDate : DateTime.Today);
                }
                else
                {
                taskItem.Status = status;
            }
                
                m_taskList.DefaultView.Refresh();
            }
        }
        
        private void menuItemNormal_Click(object sender, RoutedEventArgs e)
        {
            ChangeStatusOfSelectedItem(TaskItem.TaskDisplayStatus.NotStarted);
        }

        private void menuItemCompleted_Click(object sender, RoutedEventArgs e)
        {
            ChangeStatusOfSelectedItem(TaskItem.TaskDisplayStatus.Complete);
        }

        private void menuItemForward_Click(object sender, RoutedEventArgs e)
        {
            TaskItem taskItem = m_taskListDataGrid.SelectedItem as TaskItem;
            if (taskItem != null)
            {
                ForwardTaskWindow ftw = new ForwardTaskWindow();

                // Position the window where the mouse pointer is
                Point position = this.m_taskListDataGrid.PointToScreen(Mouse.GetPosition(this.m_taskListDataGrid));
                ftw.Left = position.X;
                ftw.Top = position.Y;

                bool? result = ftw.ShowDialog();
                // Only an OK result with a chosen date changes the task. The view is then
                // refreshed so sorting and filtering see the new due date.
                if (result == true && ftw.SelectedDateTime != null)
                {
                    taskItem.DueDate = ftw.SelectedDateTime.Value;
                        m_taskList.DefaultView.Refresh();
                }
            }
        }

        private void menuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            TaskItem taskItem = m_taskListDataGrid.SelectedItem as TaskItem;
            if (taskItem != null)
            {
                // The wrapper is disposed right after deleting, so it must not be used afterwards.
                taskItem.Delete();
                taskItem.Dispose();
            }
        }

        private void menuItemDelegate_Click(object sender, RoutedEventArgs e)
        {
            ChangeStatusOfSelectedItem(TaskItem.TaskDisplayStatus.Delegated);
        }

        private void menuItemInProcess_Click(object sender, RoutedEventArgs e)
        {
            ChangeStatusOfSelectedItem(TaskItem.TaskDisplayStatus.InProgress);
        }

        #endregion
    }
}
