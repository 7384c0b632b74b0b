/*
 * Keeps an observable collection of tasks from the default tasks folder in step with the mail
 * client. Construction opens the folder, hooks its add and remove notifications, installs
 * TaskListFilter on the default collection view and runs the first LoadList. After that, changing
 * IsDaily, SelectedDate, IncludeCompletedTasks or CategoryFilter clears the list and reloads it
 * through a folder query built from those same settings. The query picks the rows and the view
 * filter decides which loaded items are shown, so both depend on the same four settings.
 * CreateCurrentDefaultTask writes new tasks into the folder, and they come back into the list
 * through the add notification.
 */
using System;
using System.Windows.Data;
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteWPF.Projects;

namespace NordeRixSuiteWPF.Tasks
{
	/// <summary>
	/// Represents a collection of <see cref="TaskItem"/> instances.
	/// </summary>
	public class TaskList : GenericTaskList
	{
		/// <summary>
		/// Raised after a newly added folder task passes the filter, enters the list, and has a
		/// null or empty subject.
		/// </summary>
		public delegate void TaskItemWithEmptySubjectAddedDelegate(TaskItem taskItem);
		public event TaskItemWithEmptySubjectAddedDelegate TaskItemWithEmptySubjectAdded;

		private bool m_isDaily;
		/// <summary>
		/// OutlookHelper.NULL_DATE marks an unset date, both here and for the start, due and
		/// completion dates tested in the filter.
		/// </summary>
		private DateTime m_selectedDate = OutlookHelper.NULL_DATE;
		private bool m_includeCompletedTasks;
		private string m_categoryFilter = "";
		/// <summary>
		/// The first LoadList sets this. Until then the setters change settings without reloading.
		/// </summary>
		private bool m_alreadyLoaded;

		protected OutlookFolderHelper m_folderHelper;

		/// <summary>
		/// Hides the base property. WPF returns the same default view for this collection on every
		/// call, so the filter set in CommonInitialization and any custom sort stay in place.
		/// </summary>
		public new ListCollectionView DefaultView
		{
			get
			{
				return (ListCollectionView)CollectionViewSource.GetDefaultView(this);
			}
		}

		public string StoreId
		{
			get
			{
				return m_folderHelper.StoreID;
			}
		}
		
		public bool IsDaily
		{
			get
			{
				return m_isDaily;
			}
			
			set
			{
				if (m_isDaily != value)
				{
					m_isDaily = value;
					ReloadIfNeeded();
				}
			}
		}

		public DateTime SelectedDate
		{
			get
			{
				return m_selectedDate;
			}
			set
			{
				if (m_selectedDate != value)
				{
					m_selectedDate = value;
					ReloadIfNeeded();
				}
			}
		}

		public bool IncludeCompletedTasks
		{
			get
			{
				return m_includeCompletedTasks;
			}
			
			set
			{
				if (m_includeCompletedTasks != value)
				{
					m_includeCompletedTasks = value;
					ReloadIfNeeded();
				}
			}
		}
		
		public string CategoryFilter
		{
			get
			{
				return m_categoryFilter;
			}
			set
			{
				if (m_categoryFilter != value)
				{
					m_categoryFilter = value;
					ReloadIfNeeded();
					// The registry is written only when the value really changed, and only after
					// the reload has run.
					RegistryHelper.SetStringUserValue("TaskPadCategoryFilter", m_categoryFilter);
				}
			}
		}


		#region Constructors

		public TaskList()
		{
			CommonInitialization();
		}

		/// <summary>
		/// The fields are assigned before CommonInitialization so that the first query and filter
		/// already use them.
		/// </summary>
		public TaskList(bool isDaily, DateTime selectedDate, bool includeCompletedTasks, string categoryFilter)
		{
			m_isDaily = isDaily;
			m_selectedDate = selectedDate;
			m_includeCompletedTasks = includeCompletedTasks;
			m_categoryFilter = categoryFilter;
			CommonInitialization();
		}

		private void CommonInitialization()
		{
			// The folder helper holds the tasks folder connection, and the handlers below receive
			// its notifications.
			m_folderHelper = new OutlookFolderHelper(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderTasks);
			m_folderHelper.ItemAdd += new ItemAddEventHandler(m_folderHelper_ItemAdd);
			m_folderHelper.ItemChange += new ItemChangeEventHandler(m_folderHelper_ItemChange);
			m_folderHelper.ItemRemove += new ItemRemoveEventHandler(m_folderHelper_ItemRemove);
			
			// The filter is installed before the first load so that every item LoadList adds is
			// already checked by it.
			DefaultView.Filter = TaskListFilter;
			
			LoadList();
		}
		
		/// <summary>
		/// Non-task items are ignored. A new task is wrapped by entry ID and store and added only
		/// if TaskListFilter accepts it, so tasks outside the current day, category or completion
		/// setting never enter the list.
		/// </summary>
		void m_folderHelper_ItemAdd(object sender, ItemChangeOrAddEventArgs e)
		{
			Microsoft.Office.Interop.Outlook.TaskItem item = e.ChangedOrAddedObject as Microsoft.Office.Interop.Outlook.TaskItem;
			if (item != null)
			{
				TaskItem taskItem = new TaskItem(item.EntryID, m_folderHelper.StoreID);
				if (TaskListFilter(taskItem))
				{
					this.Add(taskItem);
					if (String.IsNullOrEmpty(taskItem.Subject))
					{
						if (TaskItemWithEmptySubjectAdded != null)
						{
							TaskItemWithEmptySubjectAdded(taskItem);
						}
					}
				}
			}
		}
		
		void m_folderHelper_ItemChange(object sender, ItemChangeOrAddEventArgs e)
		{
		}
		
		/// <summary>
		/// The notification carries no item, so every listed task is checked against the entry IDs
		/// still in the folder.
		/// </summary>
		void m_folderHelper_ItemRemove(object sender)
		{
			var tasks = m_folderHelper.GetAllItemEntryIds();
			
			//Remove objects that don't have a corresponding task that exists
			//Can't delete them in the foreach statement....
			var objectsToDelete = new System.Collections.Generic.List<TaskItem>();
			foreach (TaskItem taskItem in this.Items)
			{
				string id = "";
				// A task whose EntryId can no longer be read is queued for removal. Its id then
				// stays empty, so the check below does not queue it a second time.
				try
				{
					id = taskItem.EntryId;
				}
				catch
				{
					objectsToDelete.Add(taskItem);
				}
				
				if ((!String.IsNullOrEmpty(id)) && (!tasks.Contains(id)))
				{
					objectsToDelete.Add(taskItem);
				}
			}
			
			foreach (TaskItem taskItem in objectsToDelete)
			{
				this.Remove(taskItem);
			}

			
		}
		#endregion Constructors

		/// <summary>
		/// Does nothing until the first load has finished.
		/// </summary>
		public void Reload()
		{
			ReloadIfNeeded();
		}
		
		private void ReloadIfNeeded()
		{
			if (m_alreadyLoaded)
			{
				LoadList();
			}
		}

		/// <summary>
		/// Clears the list, asks QueryHelper for a query and sort order built from the four
		/// settings, and adds one TaskItem for each returned row.
		/// </summary>
		protected void LoadList()
		{
			ClearItems();
			Garviria.Data.SqlQueryWithParameters sql;
			string orderBy;
			QueryHelper.GetTaskListQueries(m_isDaily, m_selectedDate, m_includeCompletedTasks, m_categoryFilter, out sql, out orderBy);
			
			Garviria.Data.RowCollection items = m_folderHelper.GetItems(sql, orderBy);
			
			foreach (Garviria.Data.Row i in items)
			{
				this.Add(new TaskItem(i));
			}

			m_alreadyLoaded = true;
		}

		/// <summary>
		/// Replaces any sort on the default view. CustomTaskListSort orders by the named property
		/// and always puts completed tasks last.
		/// </summary>
		public void SetCustomSort(string property, System.ComponentModel.ListSortDirection direction)
		{
			DefaultView.CustomSort = new CustomTaskListSort(property, direction);
		}

		/// <summary>
		/// Filter a <see cref="TaskItem"/> in our <see cref="System.Collections.ObjectModel.ObservableCollection<T>"/> to see if it should be displayed in our grid.
		/// </summary>
		public bool TaskListFilter(object value)
		{
			bool isVisible = false;

            TaskItem taskItem = (value as TaskItem);
			if (taskItem != null)
			{
				DateTime sd = taskItem.StartDate;

				DateTime dd = taskItem.DueDate;

				bool isCompleted = taskItem.Complete;
				DateTime dc = taskItem.DateCompleted;

				DateTime today = DateTime.Today;
				DateTime tomorrow = DateTime.Today.AddDays(1);

				string itemCategory;

				// For today, an open task shows if it has a due date and starts before tomorrow,
				// or has no start and is due before tomorrow. Because && binds tighter than ||, a
				// task completed today shows whatever its start date.
				if (IsDaily == true)
				{
					//we need to "round" our dates to a day point in order to see if the due date is actually
					//in the preceding day or not.

					if (SelectedDate == DateTime.Today)
					{
						//order here intentional -- want to filter by due or start of today first, to make sure we show everything
						isVisible = (
	                            (sd < tomorrow) ||
	                            ((sd == OutlookHelper.NULL_DATE) && (dd < tomorrow))
	                           )
	                        &&
	                        (
	                        	!isCompleted && (dd != OutlookHelper.NULL_DATE)
	                        ) ||
	                        (
	                        	isCompleted && dc >= today && dc < tomorrow
	                        );
						
					}
					else
					{
						// For another day, an open task needs a start on or before the selected
						// date (or no start and a due date before the next day) and a due date on
						// or after that date. A completed task needs the same start rule and a
						// completion on that day. Example: with the 3rd selected, an open task
						// starting the 1st and due the 5th shows, but one due the 2nd does not.
						isVisible = ((sd <= SelectedDate) ||
						(sd == OutlookHelper.NULL_DATE  && dd < SelectedDate.AddDays(1))) &&
						((dd >= SelectedDate &&
						! isCompleted && dd != OutlookHelper.NULL_DATE)
						||

						(isCompleted && dc >= SelectedDate && dc < SelectedDate.AddDays(1)));
					}
				}
				else
				{
					// The master list shows only tasks with neither a start nor a due date.
					isVisible = (taskItem.StartDate == OutlookHelper.NULL_DATE &&
						taskItem.DueDate == OutlookHelper.NULL_DATE);
				}

					// This runs after either branch, so switching completed tasks off hides them
					// even when they were completed on the selected day.
					if (! IncludeCompletedTasks)
					{
						isVisible &= ! isCompleted;
					}

					if (! String.IsNullOrEmpty(CategoryFilter))
					{
                        // Example with the filter Work: "Work, Home" passes the prefix test and
                        // "Home, Work" the suffix test, while "Workshop" fails all four tests.
                        itemCategory = taskItem.Categories;

                        //sometimes a "contains" also captures "category with additional name", where category = "Master Tasks" but filter = "Master", so instead we need to get more "explicit" about the full category name
                        //the actual category in question may be the first, the last, or in the middle of the list of other categories, so we need to consider these cases
 						isVisible &= (itemCategory == CategoryFilter || itemCategory.StartsWith(CategoryFilter + ",") ||
						      itemCategory.EndsWith(", " + CategoryFilter) || itemCategory.Contains(", " + CategoryFilter + ","));
					}


				// Some summary messages had their message class changed,
				// so they are excluded from the task list.
				isVisible &= (taskItem.MessageClass != "IPM.Task.FCSummary");
			}

			return isVisible;
		}

        /// <summary>
        /// Creates the task with an empty body.
        /// </summary>
        public string CreateCurrentDefaultTask(string subject, string priorityAndRank)
        {
            return CreateCurrentDefaultTask(subject, priorityAndRank, "");
        }

        /// <summary>
        /// Returns the new task's entry ID, which is read after Save. In a daily list the task is
        /// dated on the selected day, and its category is the current filter, so it normally passes
        /// TaskListFilter when the folder reports it as added. Priority and rank go into a user
        /// property and are also mapped to Importance.
        /// </summary>
        public string CreateCurrentDefaultTask(string subject, string priorityAndRank, string body)
        {
            string entryId = "";
            Microsoft.Office.Interop.Outlook.TaskItem taskItem = null;
            try
            {
                taskItem = (Microsoft.Office.Interop.Outlook.TaskItem)m_folderHelper.CreateItem("IPM.Task");

                taskItem.Subject = subject;
                if (IsDaily)
                {
                    taskItem.StartDate = SelectedDate;
                    taskItem.DueDate = SelectedDate;
                }

                taskItem.Categories = CategoryFilter;
                if (!String.IsNullOrEmpty(priorityAndRank))
                {
                    OutlookHelper.SetTextUserProperty(taskItem, Garviria.Mapi.MapiFields.Field_QuadeLin_A1, priorityAndRank);
                    taskItem.Importance = TaskHelper.GetImportanceFromPriorityAndRank(priorityAndRank);
                }
                taskItem.Body = body;

                taskItem.Save();
                entryId = taskItem.EntryID;
            }
            finally
            {
                // This runs even when creation or saving throws, and the exception still
                // propagates.
                Connect.CleanlyReleaseComObject(taskItem);
            }

            return entryId;
        }

		/// <summary>
		/// Each step is wrapped separately so that a failure in one still lets base.Dispose run.
		/// </summary>
		public override void Dispose()
		{
			try
			{
				m_folderHelper.ItemAdd -= new ItemAddEventHandler(m_folderHelper_ItemAdd);
			}
			catch {}

			try
			{
				m_folderHelper.Close();
				m_folderHelper = null;
			}
			catch{}
			
			base.Dispose();
		}
		
	}
}
