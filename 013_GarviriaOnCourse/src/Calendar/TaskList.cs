/*
 * Shows the task rows of Calendar.CalendarSet.Tasks in a grid, through a DataView sorted by
 * completion, priority and text and filtered by the current category and the show-completed
 * toggle. The constructor builds the view, loads the toggle for the current category and filters
 * once. Changing CategoryFilter or the toggle rebuilds the row filter in FilterTasks, and each
 * toggle change is saved under a key built from the category. Grid events draw priority icons,
 * open a priority menu, confirm deletions, keep edited rows in the filtered category and colour
 * overdue text red. Opening or creating a task is posted with BeginInvoke and offered first to
 * Calendar, then to the nav host passed to Initialize.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;

namespace Garviria.OnCourse.Calendar
{
    /// <summary>
    /// This control contains and UI for user-entered tasks.
    /// </summary>
    public class TaskList : UserControl, ICommandTarget
    {
        /// <summary>
        /// Represents the visual component on this user control.
        /// </summary>
        private DataGridView fTaskView;
        private BindingSource tasksBindingSource;
        private BindingSource calendarSetBindingSource;
        private CalendarSet calendarSet;
        private ContextMenuStrip fPriorityMenu;
        private ToolStripMenuItem fHigh;
        private ToolStripMenuItem fMedium;
        private ToolStripMenuItem fLow;
        private ToolStrip fTaskToolStrip;
        private ToolStripButton fNewTask;
        private ToolStripButton fDeleteTask;
        private ToolStripSeparator fSeparator3;
        private ToolStripButton fShowCompletedTasks;
        private DataGridViewCheckBoxColumn completedDataGridViewCheckBoxColumn;
        private DataGridViewTextBoxColumn priorityDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn textDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn startDateDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn dueDateDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn idDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn descriptionDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn tagDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn Category;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Garviria.OnCourse.Calendar.TaskList));
            this.fTaskView = new System.Windows.Forms.DataGridView();
            this.tasksBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.calendarSetBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.calendarSet = new Garviria.OnCourse.Calendar.CalendarSet();
            this.fPriorityMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.fHigh = new System.Windows.Forms.ToolStripMenuItem();
            this.fMedium = new System.Windows.Forms.ToolStripMenuItem();
            this.fLow = new System.Windows.Forms.ToolStripMenuItem();
            this.fTaskToolStrip = new System.Windows.Forms.ToolStrip();
            this.fNewTask = new System.Windows.Forms.ToolStripButton();
            this.fDeleteTask = new System.Windows.Forms.ToolStripButton();
            this.fSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.fShowCompletedTasks = new System.Windows.Forms.ToolStripButton();
            this.completedDataGridViewCheckBoxColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.priorityDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.textDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.startDateDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dueDateDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.idDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.descriptionDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tagDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Category = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.fTaskView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tasksBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.calendarSetBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.calendarSet)).BeginInit();
            this.fPriorityMenu.SuspendLayout();
            this.fTaskToolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // fTaskView
            // 
            this.fTaskView.AllowUserToResizeColumns = false;
            this.fTaskView.AllowUserToResizeRows = false;
            this.fTaskView.AutoGenerateColumns = false;
            this.fTaskView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.fTaskView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.fTaskView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.fTaskView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.completedDataGridViewCheckBoxColumn,
            this.priorityDataGridViewTextBoxColumn,
            this.textDataGridViewTextBoxColumn,
            this.startDateDataGridViewTextBoxColumn,
            this.dueDateDataGridViewTextBoxColumn,
            this.idDataGridViewTextBoxColumn,
            this.descriptionDataGridViewTextBoxColumn,
            this.tagDataGridViewTextBoxColumn,
            this.Category});
            this.fTaskView.DataSource = this.tasksBindingSource;
            resources.ApplyResources(this.fTaskView, "fTaskView");
            this.fTaskView.Name = "fTaskView";
            this.fTaskView.RowHeadersVisible = false;
            this.fTaskView.ShowCellToolTips = false;
            this.fTaskView.UserDeletingRow += new System.Windows.Forms.DataGridViewRowCancelEventHandler(this.TaskView_UserDeletingRow);
            this.fTaskView.Enter += new System.EventHandler(this.TaskView_Enter);
            this.fTaskView.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.TaskView_CellClick);
            this.fTaskView.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.TaskView_CellDoubleClick);
            this.fTaskView.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.TaskView_CellPainting);
            this.fTaskView.Leave += new System.EventHandler(this.TaskView_Leave);
            this.fTaskView.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.TaskView_CellFormatting);
            this.fTaskView.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.TaskView_CellEndEdit);
            this.fTaskView.CellValidated += new System.Windows.Forms.DataGridViewCellEventHandler(this.TaskView_CellValidated);
            this.fTaskView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.TaskView_CellValueChanged);
            this.fTaskView.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.TaskView_DataError);
            this.fTaskView.SelectionChanged += new System.EventHandler(this.TaskView_SelectionChanged);
            // 
            // tasksBindingSource
            // 
            this.tasksBindingSource.DataMember = "Tasks";
            this.tasksBindingSource.DataSource = this.calendarSetBindingSource;
            // 
            // calendarSetBindingSource
            // 
            this.calendarSetBindingSource.DataSource = this.calendarSet;
            this.calendarSetBindingSource.Position = 0;
            // 
            // calendarSet
            // 
            this.calendarSet.DataSetName = "CalendarSet";
            this.calendarSet.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // 
            // fPriorityMenu
            // 
            resources.ApplyResources(this.fPriorityMenu, "fPriorityMenu");
            this.fPriorityMenu.AccessibleRole = System.Windows.Forms.AccessibleRole.MenuPopup;
            this.fPriorityMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fHigh,
            this.fMedium,
            this.fLow});
            this.fPriorityMenu.Name = "fPriorityMenu";
            // 
            // fHigh
            // 
            this.fHigh.Image = global::Garviria.OnCourse.Properties.Resources.PriorityHigh;
            this.fHigh.Name = "fHigh";
            resources.ApplyResources(this.fHigh, "fHigh");
            this.fHigh.Click += new System.EventHandler(this.High_Click);
            // 
            // fMedium
            // 
            this.fMedium.Name = "fMedium";
            resources.ApplyResources(this.fMedium, "fMedium");
            this.fMedium.Click += new System.EventHandler(this.Medium_Click);
            // 
            // fLow
            // 
            this.fLow.Image = global::Garviria.OnCourse.Properties.Resources.PriorityLow;
            this.fLow.Name = "fLow";
            resources.ApplyResources(this.fLow, "fLow");
            this.fLow.Click += new System.EventHandler(this.Low_Click);
            // 
            // fTaskToolStrip
            // 
            resources.ApplyResources(this.fTaskToolStrip, "fTaskToolStrip");
            this.fTaskToolStrip.AccessibleRole = System.Windows.Forms.AccessibleRole.ToolBar;
            this.fTaskToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.fTaskToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fNewTask,
            this.fDeleteTask,
            this.fSeparator3,
            this.fShowCompletedTasks});
            this.fTaskToolStrip.Name = "fTaskToolStrip";
            // 
            // fNewTask
            // 
            resources.ApplyResources(this.fNewTask, "fNewTask");
            this.fNewTask.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.fNewTask.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.fNewTask.Image = global::Garviria.OnCourse.Properties.Resources.NewTask;
            this.fNewTask.Name = "fNewTask";
            this.fNewTask.Click += new System.EventHandler(this.NewTask_Click);
            // 
            // fDeleteTask
            // 
            resources.ApplyResources(this.fDeleteTask, "fDeleteTask");
            this.fDeleteTask.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.fDeleteTask.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.fDeleteTask.Image = global::Garviria.OnCourse.Properties.Resources.delete2;
            this.fDeleteTask.Name = "fDeleteTask";
            this.fDeleteTask.Click += new System.EventHandler(this.DeleteTask_Click);
            // 
            // fSeparator3
            // 
            this.fSeparator3.Name = "fSeparator3";
            resources.ApplyResources(this.fSeparator3, "fSeparator3");
            // 
            // fShowCompletedTasks
            // 
            resources.ApplyResources(this.fShowCompletedTasks, "fShowCompletedTasks");
            this.fShowCompletedTasks.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.fShowCompletedTasks.CheckOnClick = true;
            this.fShowCompletedTasks.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.fShowCompletedTasks.Name = "fShowCompletedTasks";
            this.fShowCompletedTasks.CheckedChanged += new System.EventHandler(this.ShowCompletedTasks_CheckedChanged);
            // 
            // completedDataGridViewCheckBoxColumn
            // 
            this.completedDataGridViewCheckBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.completedDataGridViewCheckBoxColumn.DataPropertyName = "Completed";
            this.completedDataGridViewCheckBoxColumn.FillWeight = 20F;
            resources.ApplyResources(this.completedDataGridViewCheckBoxColumn, "completedDataGridViewCheckBoxColumn");
            this.completedDataGridViewCheckBoxColumn.Name = "completedDataGridViewCheckBoxColumn";
            this.completedDataGridViewCheckBoxColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // priorityDataGridViewTextBoxColumn
            // 
            this.priorityDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.priorityDataGridViewTextBoxColumn.DataPropertyName = "Priority";
            this.priorityDataGridViewTextBoxColumn.FillWeight = 20F;
            resources.ApplyResources(this.priorityDataGridViewTextBoxColumn, "priorityDataGridViewTextBoxColumn");
            this.priorityDataGridViewTextBoxColumn.Name = "priorityDataGridViewTextBoxColumn";
            // 
            // textDataGridViewTextBoxColumn
            // 
            this.textDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.textDataGridViewTextBoxColumn.DataPropertyName = "Text";
            resources.ApplyResources(this.textDataGridViewTextBoxColumn, "textDataGridViewTextBoxColumn");
            this.textDataGridViewTextBoxColumn.Name = "textDataGridViewTextBoxColumn";
            // 
            // startDateDataGridViewTextBoxColumn
            // 
            this.startDateDataGridViewTextBoxColumn.DataPropertyName = "StartDate";
            resources.ApplyResources(this.startDateDataGridViewTextBoxColumn, "startDateDataGridViewTextBoxColumn");
            this.startDateDataGridViewTextBoxColumn.Name = "startDateDataGridViewTextBoxColumn";
            // 
            // dueDateDataGridViewTextBoxColumn
            // 
            this.dueDateDataGridViewTextBoxColumn.DataPropertyName = "DueDate";
            resources.ApplyResources(this.dueDateDataGridViewTextBoxColumn, "dueDateDataGridViewTextBoxColumn");
            this.dueDateDataGridViewTextBoxColumn.Name = "dueDateDataGridViewTextBoxColumn";
            // 
            // idDataGridViewTextBoxColumn
            // 
            this.idDataGridViewTextBoxColumn.DataPropertyName = "Id";
            resources.ApplyResources(this.idDataGridViewTextBoxColumn, "idDataGridViewTextBoxColumn");
            this.idDataGridViewTextBoxColumn.Name = "idDataGridViewTextBoxColumn";
            // 
            // descriptionDataGridViewTextBoxColumn
            // 
            this.descriptionDataGridViewTextBoxColumn.DataPropertyName = "Description";
            resources.ApplyResources(this.descriptionDataGridViewTextBoxColumn, "descriptionDataGridViewTextBoxColumn");
            this.descriptionDataGridViewTextBoxColumn.Name = "descriptionDataGridViewTextBoxColumn";
            // 
            // tagDataGridViewTextBoxColumn
            // 
            this.tagDataGridViewTextBoxColumn.DataPropertyName = "Tag";
            resources.ApplyResources(this.tagDataGridViewTextBoxColumn, "tagDataGridViewTextBoxColumn");
            this.tagDataGridViewTextBoxColumn.Name = "tagDataGridViewTextBoxColumn";
            // 
            // Category
            // 
            this.Category.DataPropertyName = "Category";
            resources.ApplyResources(this.Category, "Category");
            this.Category.Name = "Category";
            // 
            // TaskList
            // 
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.fTaskView);
            this.Controls.Add(this.fTaskToolStrip);
            this.Name = "TaskList";
            ((System.ComponentModel.ISupportInitialize)(this.fTaskView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tasksBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.calendarSetBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.calendarSet)).EndInit();
            this.fPriorityMenu.ResumeLayout(false);
            this.fTaskToolStrip.ResumeLayout(false);
            this.fTaskToolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Required designer variable.
        /// </summary>
		private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Allows navigation between tabs.
        /// </summary>
		private INavHost fHost = null;
        /// <summary>
        /// Allows us to filter the list of displayed tasks by category.
        /// </summary>
        private Guid fCategoryFilter = Guid.Empty;
        /// <summary>
        /// Used to filter tasks in the calendar.
        /// </summary>
        private DataView fDataView = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        public TaskList()
        {
            InitializeComponent();
            I18N.LocalizeControl(this);
            // The view wraps Calendar.CalendarSet.Tasks, not the calendarSet field built by the
            // designer.
            fDataView = new DataView(Calendar.CalendarSet.Tasks);
            // Completed sorts false before true, so unfinished tasks come first; Priority then
            // sorts ascending, so 0 (high) comes before 2 (low).
            fDataView.Sort = "Completed, Priority, Text";
            // Replacing the designer's tasksBindingSource makes the grid show this view's sorted
            // and filtered rows.
            fTaskView.DataSource = fDataView;
            // CheckedChanged fires only when the value actually changes, so FilterTasks is called
            // below to make sure the filter is applied either way.
            fShowCompletedTasks.Checked = UserSettings.ReadBool("Calendar", GetCompletedTaskSetting(), false);
            FilterTasks();
        }

        /// <summary>
        /// Called by the application to set the nav host.  Used to 
        /// navigation between tabs.
        /// </summary>
        public void Initialize(INavHost navHost)
        {
			// fHost must be set before a task is opened or created, because OpenTask and NewTask
			// call fHost.Navigate whenever Calendar does not handle the request.
			fHost = navHost;
        }

        #region Event handlers

        /// <summary>
        /// Guid.Empty means no category filter. Setting a new value loads that category's own
        /// show-completed toggle and refilters; setting the current value again does nothing.
        /// </summary>
        public Guid CategoryFilter
        {
            get
            {
                return fCategoryFilter;
            }
            set
            {
                if (value != fCategoryFilter)
                {
                    fCategoryFilter = value;
                    // The toggle is read after fCategoryFilter is assigned, so
                    // GetCompletedTaskSetting builds the key for the new category.
                    fShowCompletedTasks.Checked = UserSettings.ReadBool("Calendar", GetCompletedTaskSetting(), false);
                    FilterTasks();
                }
            }
        }

        /// <summary>
        /// Builds the settings key. With no filter it is "ShowCompletedTasks"; with a filter it is
        /// "ShowCompletedTasks-" followed by the Guid's default hyphenated form, so each category
        /// keeps its own toggle.
        /// </summary>
        private string GetCompletedTaskSetting()
        {
            string setting = "ShowCompletedTasks";
            if (fCategoryFilter != Guid.Empty)
            {
                setting+="-"+fCategoryFilter.ToString();
            }
            return setting;
        }

        /// <summary>
        /// Header clicks (row -1), out-of-range indexes and rows not bound to a DataRowView are
        /// ignored. ExecuteCommand also calls this handler with arguments it builds itself.
        /// </summary>
        private void TaskView_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if ((e.RowIndex >= 0) && (e.RowIndex < fTaskView.Rows.Count))
            {
                if (fTaskView.Rows[e.RowIndex].DataBoundItem is DataRowView)
                {
                    CalendarSet.TasksRow task = (fTaskView.Rows[e.RowIndex].DataBoundItem as DataRowView).Row as CalendarSet.TasksRow;
                    OnOpenTask(task.Id);
                }
            }
        }

        /// <summary>
        /// Paints only the priority column and only cells whose value is not null. Other cells keep
        /// the grid's default painting.
        /// </summary>
        private void TaskView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if ((e.ColumnIndex != priorityDataGridViewTextBoxColumn.Index) ||
                (e.Value == null))
            {
                return;
            }

            e.PaintBackground(e.ClipBounds, true);

            Image image = null;
            // RowIndex is tested first so the header, whose value is its caption, is never cast to
            // int. The header and priority 0 get the high icon, 2 gets the low icon, and 1 or any
            // other value gets background only.
            if ((e.RowIndex == -1) || ((int)e.Value == 0))
            {
                image = Garviria.OnCourse.Properties.Resources.PriorityHigh;
            }
            else if ((int)e.Value == 2)
            {
                image = Garviria.OnCourse.Properties.Resources.PriorityLow;
            }

            if (image != null)
            {
                // Example: a 40x20 cell gives a 36x16 rectangle offset by one pixel; for a 16x16
                // image, Inflate(-10, 0) moves the rectangle's left edge 10 pixels in, so the
                // image is centred. Integer division can leave it one pixel off centre when the
                // difference is odd.
                Rectangle rect = new Rectangle(e.CellBounds.X + 1, e.CellBounds.Y + 1, e.CellBounds.Width - 4, e.CellBounds.Height - 4);
                rect.Inflate((image.Width - rect.Width) / 2, (image.Height - rect.Height) / 2);
                e.Graphics.DrawImage(image, rect.X, rect.Y, image.Width, image.Height);
            }

            // Handled stops the grid from also drawing the numeric value over the icon.
            e.Handled = true;
        }

        /// <summary>
        /// A click on a data cell in the priority column stores its row in the menu's Tag and shows
        /// the menu at the cell's lower-left corner. SetPriority later reads that Tag.
        /// </summary>
        private void TaskView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if ((e.ColumnIndex == priorityDataGridViewTextBoxColumn.Index) && (e.RowIndex >= 0))
            {
                fPriorityMenu.Tag = fTaskView.Rows[e.RowIndex];
                Rectangle cellBounds = fTaskView.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
                fPriorityMenu.Show(fTaskView, cellBounds.Left, cellBounds.Bottom);
            }
        }
        private void High_Click(object sender, System.EventArgs e)
        {
            SetPriority(0);
        }

        private void Medium_Click(object sender, System.EventArgs e)
        {
            SetPriority(1);
        }

        private void Low_Click(object sender, System.EventArgs e)
        {
            SetPriority(2);
        }

        /// <summary>
        /// Writes 0 (high), 1 (medium) or 2 (low), the same values the painter checks, into the
        /// stored row's priority cell. Tag is then cleared, so a later menu click with no stored
        /// row changes nothing.
        /// </summary>
        private void SetPriority(int priority)
        {
            if (fPriorityMenu.Tag is DataGridViewRow)
            {
                (fPriorityMenu.Tag as DataGridViewRow).Cells[priorityDataGridViewTextBoxColumn.Index].Value = priority;
            }
            fPriorityMenu.Tag = null;
        }

        private void TaskView_SelectionChanged(object sender, System.EventArgs e)
        {
            // Uses the same selection test as GetCommandStatus, so the toolbar button and the
            // delete commands agree.
            fDeleteTask.Enabled = (fTaskView.SelectedRows.Count > 0) || (fTaskView.SelectedCells.Count > 0);
        }

        private void TaskView_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
        {
            // Runs when the user deletes rows with the keyboard. The row is kept unless the user
            // confirms the prompt, which shows the task's text.
            e.Cancel = !Dialogs.ConfirmDelete.Confirm(this, e.Row.Cells[this.textDataGridViewTextBoxColumn.Index].Value.ToString());
        }

        private void OnOpenTask(int id)
        {
            // BeginInvoke posts OpenTask to the message queue, so it runs after the current grid
            // event has finished.
            this.BeginInvoke(new OpenTaskDelegate(OpenTask), new object[] { id });
        }
        private delegate void OpenTaskDelegate(int id);

        private void OpenTask(int id)
        {
            // The invariant culture keeps the id as plain digits, for example 42 gives "42". That
            // string is used both to resolve the target against TaskDetail.Uri and in the target
            // name "Task_42".
            string query = id.ToString(System.Globalization.CultureInfo.InvariantCulture);
            Uri target = new Uri(TaskDetail.Uri, query);
            // Calendar.OnOpenTask gets the first chance; a true result means it handled the
            // request and navigation is skipped.
            if (Calendar.OnOpenTask(this, fHost, target, id))
            {
                return;
            }
            fHost.Navigate(target, new NavigationArgs("Task_" + query));
        }

        private void ShowCompletedTasks_CheckedChanged(object sender, EventArgs e)
        {
            FilterTasks();

            // Saved after refiltering, under the key for the category that is current now.
            UserSettings.Write("Calendar", GetCompletedTaskSetting(), fShowCompletedTasks.Checked);
        }

        private void NewTask_Click(object sender, System.EventArgs e)
        {
            OnNewTask();
        }
        private delegate void NewTaskDelegate();

        /// <summary>
        /// Full-row selections are used as they are. Otherwise selected cells are reduced to
        /// distinct row indexes through the dictionary keys; for example, cells in rows 2, 2 and 5
        /// give rows 2 and 5. Indexes outside the grid are dropped.
        /// </summary>
        private void DeleteTask_Click(object sender, System.EventArgs e)
        {
            ArrayList rowList=null;
            if (fTaskView.SelectedRows.Count>0)
            {
                rowList = new ArrayList(fTaskView.SelectedRows);
            }
            else if (fTaskView.SelectedCells.Count > 0)
            {
                Debug.Assert(fTaskView.SelectedCells.Count > 0);
                Dictionary<int, int> selRows=new Dictionary<int,int>();
                foreach (DataGridViewCell cell in fTaskView.SelectedCells)
                {
                    if (!selRows.ContainsKey(cell.RowIndex))
                    {
                        selRows.Add(cell.RowIndex, 0);
                    }
                }
                rowList = new ArrayList();
                foreach (int index in selRows.Keys)
                {
                    if ((index >= 0) && (index < fTaskView.Rows.Count))
                    {
                        rowList.Add(fTaskView.Rows[index]);
                    }
                }
            }
             

            if ((rowList == null) || (rowList.Count == 0))
            {
                return;
            }

            // A single row is confirmed by its text, several rows by their count. Declining
            // deletes nothing.
            if (rowList.Count == 1)
            {
                if (!Dialogs.ConfirmDelete.Confirm(this, (rowList[0] as DataGridViewRow).Cells[this.textDataGridViewTextBoxColumn.Index].Value.ToString()))
                {
                    return;
                }
            }
            else
            {
                if (!Dialogs.ConfirmDelete.Confirm(this, rowList.Count))
                {
                    return;
                }
            }

            // The rows were collected before any deletion. Only rows bound to a DataRowView are
            // deleted, which skips the grid's new-row placeholder.
            foreach (DataGridViewRow row in rowList)
            {
                if (row.DataBoundItem is DataRowView)
                {
                    (row.DataBoundItem as DataRowView).Delete();
                }
            }
        }

        #endregion

        #region Task Management

        /// <summary>
        /// Combines the category and completion conditions. For example, no category with completed
        /// tasks shown gives null (all rows); a category with completed tasks hidden gives
        /// "Completed=false AND Category='&lt;guid&gt;'".
        /// </summary>
        private void FilterTasks()
        {
            string cat=string.Empty;

            if (fCategoryFilter != Guid.Empty)
            {
                cat = string.Format(CultureInfo.InvariantCulture, "Category='{0}'", fCategoryFilter);
            }

            if (fShowCompletedTasks.Checked)
            {
                if (cat.Length == 0)
                {
                    fDataView.RowFilter = null;
                }
                else
                {
                    fDataView.RowFilter = cat;
                }
            }
            else
            {
                if (cat.Length == 0)
                {
                    fDataView.RowFilter = "Completed=false";
                }
                else
                {
                    fDataView.RowFilter = "Completed=false AND " + cat;
                }
            }

            // The Id column is hidden again each time the filter is rebuilt.
            idDataGridViewTextBoxColumn.Visible = false;
        }

        private void OnNewTask()
        {
            // Posted like OpenTask, so NewTask runs after the click handler returns.
            this.BeginInvoke(new NewTaskDelegate(NewTask));
        }

        private void NewTask()
        {
            UriBuilder uri = new UriBuilder(TaskDetail.Uri);

            if (fCategoryFilter != Guid.Empty)
            {
                // Under a category filter the new-task URI carries "category=<guid>" as its query.
                uri.Query = 
                    string.Format(System.Globalization.CultureInfo.InvariantCulture, "category={0}", fCategoryFilter);
            }

            // Calendar.OnNewTask gets the first chance; if it returns false, the host navigates
            // with the target name "_BLANK".
            if (Calendar.OnNewTask(this, fHost, uri.Uri))
            {
                return;
            }

            fHost.Navigate(uri.Uri, new NavigationArgs("_BLANK"));
        }

        #endregion

        #region ICommandTarget Members

        /// <summary>
        /// Delete and open commands are enabled only while a row or cell is selected.
        /// DeleteItemCommand and OpenItemCommand also get task-specific menu text, and any other
        /// command returns false.
        /// </summary>
        public bool GetCommandStatus(Command command)
        {
            if (command is DeleteItemCommand)
            {
                (command as DeleteItemCommand).DisplayText = Properties.Resources.DeleteTaskMenu;
                return ((fTaskView.SelectedRows.Count > 0) || (fTaskView.SelectedCells.Count > 0));
            }
            if (command is DeleteCommand)
            {
                return ((fTaskView.SelectedRows.Count > 0) || (fTaskView.SelectedCells.Count > 0));
            }
            else if (command is OpenItemCommand)
            {
                (command as OpenItemCommand).DisplayText = Properties.Resources.OpenTaskMenu;
                return ((fTaskView.SelectedRows.Count > 0) || (fTaskView.SelectedCells.Count > 0));
            }
            else
            {
                return false;
            }
        }

        public void ExecuteCommand(Command command)
        {
            if (command is DeleteItemCommand || command is DeleteCommand)
            {
                // Command deletions go through the same confirmation path as the toolbar button.
                DeleteTask_Click(this, EventArgs.Empty);
            }
            else if (command is OpenItemCommand)
            {
                if (fTaskView.SelectedRows.Count > 0)
                {
                    // The column index is not used by the double-click handler; only the row index
                    // matters.
                    TaskView_CellDoubleClick(this, new DataGridViewCellEventArgs(0, fTaskView.SelectedRows[0].Index));
                }
                else if (fTaskView.SelectedCells.Count > 0)
                {
                    TaskView_CellDoubleClick(this, new DataGridViewCellEventArgs(fTaskView.SelectedCells[0].ColumnIndex, fTaskView.SelectedCells[0].RowIndex));
                }
            }
        }

        #endregion

        private void TaskView_Enter(object sender, EventArgs e)
        {
            // Selected rows use the strong highlight colour while the grid has focus.
            fTaskView.DefaultCellStyle.SelectionBackColor = SystemColors.Highlight;
        }

        private void TaskView_Leave(object sender, EventArgs e)
        {
            // When focus leaves, selections change to the inactive caption colour.
            fTaskView.DefaultCellStyle.SelectionBackColor = SystemColors.InactiveCaption;
        }

        /// <summary>
        /// Mono's grid raises this just before it writes the edited value to the task, with the cell
        /// still in edit mode. The view is sorted on the edited columns, so the write moves the row;
        /// the grid then rebuilds its rows and ends the edit it still sees open once more, writing
        /// the same value into the task that has moved into that row. Leaving edit mode here (the
        /// value is already taken) leaves the write to the edited task alone.
        /// </summary>
        private void TaskView_CellValidated(object sender, DataGridViewCellEventArgs e)
        {
            fTaskView.CancelEdit();
        }

        /// <summary>
        /// Under a category filter, an edited row's Category is forced to the filter Guid, so the
        /// task stays in the filtered category and visible.
        /// </summary>
        private void TaskView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (fCategoryFilter != Guid.Empty)
            {
                if (!(fTaskView.Rows[e.RowIndex].Cells["Category"].Value is Guid) ||
                    ((Guid)fTaskView.Rows[e.RowIndex].Cells["Category"].Value != fCategoryFilter))
                {
                    // Writing Category raises CellValueChanged, but the value then equals the
                    // filter, so no further write happens and the events do not loop.
                    fTaskView.Rows[e.RowIndex].Cells["Category"].Value = fCategoryFilter;
                }
            }
        }

        /// <summary>
        /// Same rule as CellEndEdit, applied to value changes that are not keyboard edits, such as
        /// the checkbox or the priority menu.
        /// </summary>
        private void TaskView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            Debug.WriteLine("Cell Value Changed");
            if (fCategoryFilter != Guid.Empty)
            {
                if (!(fTaskView.Rows[e.RowIndex].Cells["Category"].Value is Guid) ||
                    ((Guid)fTaskView.Rows[e.RowIndex].Cells["Category"].Value != fCategoryFilter))
                {
                    fTaskView.Rows[e.RowIndex].Cells["Category"].Value = fCategoryFilter;
                }
            }
        }

        private void TaskView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Handling DataError keeps the grid from showing its default error dialog for bad cell
            // values.
            e.Cancel = true;
        }

        /// <summary>
        /// Only the Text column is formatted. Each row's cell style is reset to black before the
        /// due-date check, so text no longer stays red when a due date moves into the future.
        /// </summary>
        private void TaskView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.ColumnIndex == textDataGridViewTextBoxColumn.Index)
            {
                if ((e.RowIndex >= 0) && (e.RowIndex < fTaskView.RowCount))
                {
                    DataGridViewRow row = fTaskView.Rows[e.RowIndex];
                    row.Cells[e.ColumnIndex].Style.ForeColor=Color.Black;
                    if (row.DataBoundItem is DataRowView)
                    {
                        if (((DataRowView)row.DataBoundItem).Row is CalendarSet.TasksRow)
                        {
                            CalendarSet.TasksRow task = ((DataRowView)row.DataBoundItem).Row as CalendarSet.TasksRow;
                            // DueDate is compared with the current date and time. For example, a
                            // task due at midnight today turns red as soon as the clock passes
                            // midnight.
                            if (!task.IsDueDateNull() && (task.DueDate < DateTime.Now))
                            {
                                e.CellStyle.ForeColor = Color.Red;
                            }
                        }
                    }
                }
            }
        }
    }
}
