/*
 * Shows one project's tasks from the Outlook task folder as a DevExpress tree list and switches
 * between a hidden view, an empty-project prompt and the populated tree. Initialize must run once
 * after construction. It fills the category and flag editors, subscribes to task-folder events,
 * builds the menus, clears the tree and restores the saved column layout, falling back to the
 * default layout. OpenProject then clears the tree, loads it inside an unbound-load batch, rolls
 * percent complete and expansion up from the leaves, and picks the view. Command-bar commands
 * reach Execute and Update, which dispatch on the command's type. CreateTemplate, ExportToExcel
 * and GetXml read the loaded project back out as a file, a spreadsheet or text.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Nodes.Operations;
using Garviria.Common;
using Garviria.Common.Command;
using Garviria.Common.Controls;
using Garviria.Common.Controls.CommandBar;
using Garviria.Common.Deal;
using Garviria.Data;
using Garviria.Mapi;
using Microsoft.Office.Interop.Outlook;
using Fields = Microsoft.Office.Interop.Outlook.Fields;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteAddIn.Images;
using Color = System.Drawing.Color;

namespace NordeRixSuiteForms.Outliner
{
	/// <summary>
	/// The Projects view.
	/// </summary>
	public partial class IxdedorProject : UserControl, ICommandTarget
	{
		private const int GAUGE_HEIGHT_PIXELS = 5;
		private const int PRIORITY_AND_RANK_COLUMN_WIDTH = 40;
		private const int FLAG_COLUMN_WIDTH = 35;
		private const int DATE_COLUMN_WIDTH = 85;
		/// <summary>
		/// Registry name for the column layout. Initialize always saves the default layout under
		/// this name, even on the home page, and falls back to that default when a restore leaves
		/// no visible column.
		/// </summary>
		private const string cLayoutRegistryString = "Projects";
		/// <summary>
		/// Registry name used instead of the one above when Initialize is told it is on the home
		/// page, so the two places keep separate layouts.
		/// </summary>
		private const string cHomePageLayoutRegistryString = "ProjectsHomePage";
		/// <summary>
		/// Message number that WndProc answers by writing the GetXml text; every other message goes
		/// to the base class.
		/// </summary>
		private const uint s_msgNordeRixTesting = 0;
		/// <summary>
		/// Sentinel for dragY meaning that no drag position is recorded.
		/// </summary>
		private const int NoY = -9999;
		private const int ENTRYID_FETCH_BUCKET_SIZE = 5;

		/// <summary>
		/// The different windows views for the projects window.
		/// </summary>
		public enum WindowState
		{
			NoProjectsLoaded,
			EmptyProject,
			Project
		};

		private IContainer components;
		private TreeList treeList;
		/// <summary>
		/// Initialize gives this timer a 150 ms interval and wires its Tick handler.
		/// </summary>
		private Timer openingTaskTimer = new Timer();
		private System.Collections.Generic.Queue<string> openingTaskEntryIDs = new System.Collections.Generic.Queue<string>();
		private DevExpress.XtraTreeList.Columns.TreeListColumn Outline;
		private DevExpress.XtraTreeList.Columns.TreeListColumn PriorityAndRank;
		private DevExpress.XtraTreeList.Columns.TreeListColumn Owner;
		private DevExpress.XtraTreeList.Columns.TreeListColumn Categories;
		private RepositoryItemTextEdit textEditOutline;
		private RepositoryItemButtonEdit buttonEditAlreadyAssigned;
		private RepositoryItemButtonEdit buttonEditOwner;
		private ArrayList appointmentsEntryIDsToDisplay = new ArrayList();
		private DevExpress.XtraTreeList.Columns.TreeListColumn StartDate;
		private DevExpress.XtraTreeList.Columns.TreeListColumn DueDate;
		private ImageList customdrawImageList;
		/// <summary>
		/// These two timers are wired in Initialize; the delay timer runs at 500 ms and the allow
		/// timer's interval is not set in this class.
		/// </summary>
		private Timer allowProjectLayoutSaveTimer = new Timer();
		private Timer delayProjectLayoutSaveTimer = new Timer();
		/// <summary>
		/// Also runs at 500 ms once Initialize wires it.
		/// </summary>
		private Timer ownerAlertTimer = new Timer();
		private Panel panelStart;
		private Panel panelStartHeader;
		private Label labelStartClickHere;
		private string fOwnerAlertSubject = "";
		private RepositoryItemComboBox comboBoxPriorityAndRank;
		private TreeListColumn Duration;
		private RepositoryItemSpinEdit spinEditDuration;
		private bool currentlyWarningAboutDate = false;
		private RepositoryItemDateEdit dateEditDueDate;
		private RepositoryItemDateEdit dateEditStartDate;
		private RepositoryItemTextEdit textEditReadOnly;
		private RepositoryItemTextEdit textEditUnselectable;
		private RepositoryItemDateEdit dateEditReadOnly;
		private Label labelAllColumnsInUse;
		private TreeListColumn Flag;
		private RepositoryItemImageComboBox imageComboFlag;
		private RepositoryItemComboBox comboBoxCategories;
		private Panel panelStartBody;
		/// <summary>
		/// Starts false, so no layout save can happen before the timers enable it.
		/// </summary>
		private bool saveProjectLayoutEnabled = false;
		/// <summary>
		/// Drag state; dragY holds NoY whenever no position is recorded.
		/// </summary>
		private bool dragTop = false;
		private int dragY = NoY;
		private TreeListNode dragNode = null;
		private CommandBarContextMenu fRightClickMenu = null;
		/// <summary>
		/// Clear replaces this with a placeholder project that has an empty ID, so after Initialize
		/// it is never null; ProjectName and ProjectID still guard against null for calls made
		/// before that.
		/// </summary>
		private Project fProject = null;
		private OutlookFolderHelper outlookHelper = null;
		private CommandBarContextMenu fGestureMenu = null;
		private DateTime fFirstClick = DateTime.Now;
		private CommandBarContextMenu fShowAsMenu = null;
		private CommandBarItemCollection fCommands = null;
		/// <summary>
		/// Changed only through SetWindowState.
		/// </summary>
		private WindowState fWindowState = WindowState.NoProjectsLoaded;
		private bool fIsNordeRixHome = false;

		/// <summary>
		/// Static, so every instance shares one tracker, and each OpenProject replaces it.
		/// CreateTemplate indexes this control's own tracker, so a project must have been opened
		/// before a template is written.
		/// </summary>
		public static ExpandedStateTracker s_expandedStateTracker;
		private ExpandedStateTracker fExpandedStateTracker;

		/// <summary>
		/// Returns true only for the four fields that carry outline structure and state (expansion,
		/// full path, sort key and type), and false for every content field.
		/// </summary>
		private bool IsTreeRelatedField(TaskField field)
		{
			if (field == TaskField.Expanded ||
				field == TaskField.FullPath ||
				field == TaskField.SortKey ||
				field == TaskField.Type)
				return true;

			return false;
		}


		// ===============================
		// The following events are all forwarded on to the parent, which is the sole listener.
		// We use a delegate here because we may need to return a bool from this event in the future.
		//

		/// <summary>
		/// Fired when a task is selected.  This happens when the user selects a
		/// task using the mouse or keyboard.
		/// </summary>
		public event TaskSelectionChangedDelegate TaskSelectionChanged;

		/// <summary>
		/// Fired when the user chooses to display detailed data about a specified task.  Only
		/// the "Project Item" option currently does this (Activity/Project Tasks view).
		/// </summary>
		public event OpeningTaskDelegate OpeningTask;

		/// <summary>
		/// Fired when a task that is loaded in the project outliner is modified elsewhere.
		/// The definition of "field" is in the code that fires the event.
		/// </summary>
		public event TaskChangedOutsideOfProjectsDelegate TaskChangedOutsideOfProjects;

		
		
		/// <summary>
		/// Constructor.
		/// </summary>
		public IxdedorProject()
		{
			// Builds the designer controls only; Initialize must still be called before the
			// control is used.
			InitializeComponent();
		}

		/// <summary>
		/// Call this to initialize the control after construction.
		/// </summary>
		public void Initialize(bool isNordeRixHome)
		{
			fIsNordeRixHome = isNordeRixHome;

			// Category searching
			ArrayList categoryList = OutlookHelper.GetSortedMasterCategoryList();
			// The master list may be null, and then the combo gets no items at all, not even the
			// blank one.
			if (categoryList != null)
			{
				// The blank first item gives the list an empty choice ahead of the sorted category
				// names.
				comboBoxCategories.Items.Add("");
				comboBoxCategories.Items.AddRange(categoryList);
			}
			comboBoxCategories.TextEditStyle = TextEditStyles.HideTextEditor;
			comboBoxCategories.ImmediatePopup = true;
			comboBoxCategories.AutoComplete = true;

			imageComboFlag.SmallImages = ToolbarImages.SmallImages;
			// Item 0 keeps no image, so flag value 0 shows blank, and items 1 to 3 get red, yellow
			// and green, the same values ExportToExcel colours.
			imageComboFlag.Items[1].ImageIndex = (int)ToolbarImages.ImageIndex.ImgRedFlag;
			imageComboFlag.Items[2].ImageIndex = (int)ToolbarImages.ImageIndex.ImgYellowFlag;
			imageComboFlag.Items[3].ImageIndex = (int)ToolbarImages.ImageIndex.ImgGreenFlag;

			// Register for events
			outlookHelper = new OutlookFolderHelper(OlDefaultFolders.olFolderTasks);
			// The helper must exist before Clear runs below, because Clear cancels the helper's
			// query; the three handlers keep the tree in step with tasks added, changed or removed
			// in the folder.
			outlookHelper.ItemAdd += new ItemAddEventHandler(ItemAdd);
			outlookHelper.ItemChange += new ItemChangeEventHandler(ItemChange);
			outlookHelper.ItemRemove += new ItemRemoveEventHandler(ItemRemove);

			// Create the menus
			InitMenus();

			// Initialize the control
			Clear();

			// The handlers are attached after Clear, so that Clear runs before any layout-save
			// timer is wired.
			allowProjectLayoutSaveTimer.Tick += new EventHandler(allowProjectLayoutSaveTimer_Tick);
			delayProjectLayoutSaveTimer.Tick += new EventHandler(delayProjectLayoutSaveTimer_Tick);
			delayProjectLayoutSaveTimer.Interval = 500;
			ownerAlertTimer.Tick +=new EventHandler(ownerAlertTimer_Tick);
			ownerAlertTimer.Interval = 500;

			// Delay the layout saves during loading of the column layout. Without this delay,
			// we get 2 saves when the layout is loaded and we don't want that.

			DelaySavingProjectLayoutLong();

			// Preserve the default column layout so the user can always revert to this.
			treeList.SaveLayoutToRegistry(RegistryHelper.GetDevExpressDefaultLayoutKey(cLayoutRegistryString));			
			// The default layout was saved just above, before either saved layout is restored, so
			// it always reflects the designer's columns.
			if (fIsNordeRixHome)
			{
				// Home can have a different column layout
				treeList.RestoreLayoutFromRegistry(RegistryHelper.GetDevExpressLayoutKey(cHomePageLayoutRegistryString));
			}
			else
				treeList.RestoreLayoutFromRegistry(RegistryHelper.GetDevExpressLayoutKey(cLayoutRegistryString));

			// If the restore process removed all the columns, restore the default layout
			if (treeList.VisibleColumnCount == 0)
				treeList.RestoreLayoutFromRegistry(RegistryHelper.GetDevExpressDefaultLayoutKey(cLayoutRegistryString));
			
			// The opening-task timer is set up last; nothing earlier in Initialize depends on it.
			openingTaskTimer.Interval = 150;
			openingTaskTimer.Tick += new EventHandler(openingTaskTimer_Tick);

		}//end:public Initialize() 

		/// <summary>
		/// Traverse the nodes setting the percent complete when recalculation is needed
		/// and setting the expanded/unexpanded state 
		/// </summary>
		private int PercentAndExpansionTraverse(TreeListNodes nodes)
		{
			// An empty level returns 0 and also keeps the division at the end from dividing by
			// zero.
			if(nodes.Count == 0)
				return 0;

			int totalPercentComplete = 0;

			for(int i=0; i<nodes.Count; ++i)
			{
				// Each node's Tag must hold its ProjectTaskData; the casts that follow assume it.
				TreeListNode tlNode = nodes[i];
				ProjectTaskData nodeData = (ProjectTaskData)tlNode.Tag;

				// Set expansion state
				tlNode.Expanded = (bool)nodeData.GetValue(TaskField.Expanded);

				// Calculate percentage
				if(tlNode.Nodes.Count == 0) {
					// A leaf, just take its value
					int range = (int)nodeData.GetValue(TaskField.PercentComplete);
					// A leaf adds its own stored percent to the running total.
					totalPercentComplete += range;
				} else {
					// A branch, calculate the percentage from its children
					int pc = this.PercentAndExpansionTraverse(tlNode.Nodes);
					// The branch's rolled-up value is written back into its data, so later reads,
					// such as the export, see the computed figure and not the stored one.
					nodeData.SetValue(tlNode, TaskField.PercentComplete, pc);
					totalPercentComplete += pc;
				}	
			}		
			// Integer average of the siblings, truncated: children at 100, 50 and 0 give 150/3 =
			// 50, and 100 and 33 give 133/2 = 66. Each branch counts once however many leaves it
			// holds.
			int avgRange = totalPercentComplete/nodes.Count;
	
			return avgRange;

		} // PercentAndExpansionTraverse ()


		private void SetWindowState(WindowState state)
		{
			switch (state)
			{
                // The tree and the start panel are both hidden and disabled in this state, so
                // nothing can be edited.
                case WindowState.NoProjectsLoaded:
                    this.panelStart.Visible = false;
                    this.panelStart.Enabled = false;
					treeList.Visible = false;
					treeList.Enabled = false;
                    panelStart.BringToFront();
                    break;
				case WindowState.EmptyProject:
					panelStart.Visible = true;
					panelStart.Enabled = true;
					treeList.Visible = false;
					treeList.Enabled = false;
					panelStart.BringToFront();
					break;
				case WindowState.Project:
					panelStart.Visible = false;
					panelStart.Enabled = false;
					treeList.Visible = true;
					treeList.Enabled = true;
					treeList.BringToFront();
					break;
			}//end:switch()

			// The state is recorded after the panels change, for every value including ones the
			// switch does not handle.
			fWindowState = state;

		}//end:private SetWindowState()

		/// <summary>
		/// Opens a new project and displays its tasks
		/// </summary>
		/// <param name="projectID">entryID of the project to open.</param>
		/// <param name="nameHint"></param>
		public void OpenProject(string projectID, string nameHint)
		{
			// Clear asks for the same short delay; both calls run before the tree is emptied.
			DelaySavingProjectLayoutShort();

			Clear();

			// An empty ID leaves the control cleared and in the hidden state.
			if (projectID.Length == 0)
				return;

			// The name is only a hint used for display; the ID identifies the project everywhere
			// else.
			fProject = new Project(nameHint, "", true, projectID, "");
	
			// Load the expanded state from an xml file, if it exists.
			// You can only have a Project selected in Home/Projects/Task Views so the
			// projectID is sufficient to identify their xml files.
			fExpandedStateTracker = new ExpandedStateTracker(projectID);
			IxdedorProject.s_expandedStateTracker  = fExpandedStateTracker;

			// Everything LoadTree adds is batched until EndUnboundLoad below.
			treeList.BeginUnboundLoad();
			LoadTree();

			long start, finish;
			// Ticks are 100-nanosecond units, and only EndUnboundLoad, the percent traversal and
			// TreeFixUp fall between the two readings.
			start = DateTime.Now.Ticks;

			// The percent traversal and TreeFixUp that follow need the finished node hierarchy, so
			// they must come after this call.
			treeList.EndUnboundLoad(); // this call is very slow

			// Now that the tasks are loaded we can calculate the percentage from the children and
			// set the expanded state
			PercentAndExpansionTraverse(treeList.Nodes);

			// Display the rollup of tasks in closed branches
			TreeFixUp(true);

			finish = DateTime.Now.Ticks;
			this.TraceElapsedTime("Draw", start, finish);			
			
			// Choose which "panel" to show.
			if(treeList.Nodes.Count == 0)
			{
				// With no tasks the prompt panel shows, and the parent is told directly because no
				// node selection will raise the event.
				SetWindowState(WindowState.EmptyProject);
				// Give the parent a chance to refresh the fields in the status bar and update the other
				// various components of the window.
				if (TaskSelectionChanged != null)
					TaskSelectionChanged();
			}
			else
			{
				// A non-empty tree starts with its first root node focused and selected.
				SetWindowState(WindowState.Project);
				SetFocusAndSelection(treeList.Nodes[0]);
			}

		}//end:public OpenProject()


		/// <summary>
		/// Clear the Outline editor.
		/// </summary>
		public void Clear()
		{
			// If we're clearing the control because the app is shutting down or the
			// user is switching projects/task views, save project layout.
			DelaySavingProjectLayoutShort();

			// Remove the empty subject that is not called
			// in a leave edit event
			RemoveEmptySubject(treeList.FocusedNode);

			// Commits any open cell edit while its node still exists, before the nodes are
			// removed.
			treeList.PostEditor();
			treeList.ClearNodes();
			SetWindowState(WindowState.NoProjectsLoaded);
					
			// Stops any query the helper has running for the project being left.
			outlookHelper.CancelQuery();
			// The placeholder has an empty ID, so a Reload after Clear reaches OpenProject's
			// empty-ID check and opens nothing.
			fProject = new Project("<No Project>", "", true, "", "");

		}//end:public Clear()


		/// <summary>
		/// Reload the current project
		/// </summary>
		public void Reload()
		{
			// Reopens by ID with the current name as the hint, which rebuilds the tree and resets
			// the expansion tracker.
			OpenProject(fProject.ProjectID, fProject.Name);
		}


		/// <summary>
		/// Get the name of the project you created.
		/// </summary>
		public string ProjectName
		{
			get 
			{
				// Covers calls made before Initialize has created the placeholder project.
				if (fProject == null)
					return "";
				return fProject.Name;
			}

		}//end:public ProjectName


		/// <summary>
		/// Get the entry id of the project you created
		/// </summary>
		public string ProjectID
		{
			get
			{
				if (fProject == null)
					return "";
				return fProject.ProjectID;
			}
		}


		/// <summary>
		/// Traverse the tree nodes and delete them from  outlook
		/// </summary>
		public void DeleteAll()
		{
			// Prevent the outlookHelper from activating an ItemRemoved event
			// for each item. It will get updated when we clear the nodes
			outlookHelper.SuspendEvents();

			// The finally block resumes folder events even if deleting a node throws, so later
			// edits elsewhere are still tracked.
			try
			{
				DeleteAllNodes();
				treeList.ClearNodes();
			}
			finally
			{
				// Now resume the events
				outlookHelper.ResumeEvents();
			}
		}

		/// <summary>
		/// Create an xml file that represents a project template containing
		/// the tasks of the current project.
		/// </summary>
		/// <param name="xmlFileName">The path to the file that is to be created.  If a file exists
		/// at the path, it will be overwritten.</param>
		public void CreateTemplate(String xmlFileName)
		{
			// Filled in by the query helper through its ref parameter below.
			SqlQueryWithParameters orderedTasks = default(SqlQueryWithParameters);

			try
			{
				// Create a dataTable in which store the task
				DataTable tasksTable = new DataTable();
				// The column names become the element names in the written file, so readers of
				// templates depend on them.
				tasksTable.Columns.Add("subject", System.Type.GetType("System.String"));
				tasksTable.Columns.Add("sortKey", System.Type.GetType("System.String"));
				tasksTable.Columns.Add("fullpath", System.Type.GetType("System.String"));
				tasksTable.Columns.Add("type", System.Type.GetType("System.Double"));
				tasksTable.Columns.Add("startDate", System.Type.GetType("System.String"));
				tasksTable.Columns.Add("dueDate", System.Type.GetType("System.String"));
				tasksTable.Columns.Add("priorityAndRank", System.Type.GetType("System.String"));
				tasksTable.Columns.Add("categories", System.Type.GetType("System.String"));
				// Status keeps the Outlook enum type, and the dates are stored as text in
				// yyyy-MM-dd form.
				tasksTable.Columns.Add("status", typeof(OlTaskStatus));
				tasksTable.Columns.Add("complete", System.Type.GetType("System.Boolean"));
				tasksTable.Columns.Add("percentComplete", System.Type.GetType("System.Double"));
				tasksTable.Columns.Add("expanded", System.Type.GetType("System.Boolean"));
				tasksTable.Columns.Add("workToDate", System.Type.GetType("System.Int32"));
				tasksTable.Columns.Add("totalWork", System.Type.GetType("System.Int32"));
				tasksTable.Columns.Add("notesRichText", System.Type.GetType("System.String"));			// the Body text in rtf format
				tasksTable.Columns.Add("notesPlainText", System.Type.GetType("System.String"));		// the Body text in plain text format
				tasksTable.Columns.Add("flag", System.Type.GetType("System.Int32"));

				// Create the dataSet
				DataSet dataSet = new DataSet();
				dataSet.Tables.Add(tasksTable);

				// Create the query
				QueryHelper.GetProjectTasksQuery(ProjectID, out orderedTasks);

				// Add the tasks to the path
				RowCollection collection = outlookHelper.GetItems(orderedTasks);
				// Rows are written in the order the project-tasks query returns them.
				foreach (Garviria.Data.Row row in collection)
				{
					DataRow newRow;
					newRow = dataSet.Tables[0].NewRow();

					newRow["subject"] = row.GetField(MapiFields.Field_PR_SUBJECT, "");
					newRow["sortKey"] = row.GetField(MapiFields.Field_QuadeLin_SEQUENCE, "");
					string fullpath = row.GetField(MapiFields.Field_QuadeLin_FULLPATH, "");
					newRow["fullpath"] = fullpath;
					// Type is stored as a double, and the cast through int drops any fraction
					// before the value goes back into the double column.
					newRow["type"] = (int)(double)row.GetField(MapiFields.Field_QuadeLin_TYPE, OutlookHelper.OutlinerType.FCTask);
					// A task without a start or due date falls back to NULL_DATE, which is written
					// in the same yyyy-MM-dd form as a real date.
					newRow["startDate"] = row.GetField(MapiFields.Field_Task_DateStart, OutlookHelper.NULL_DATE).ToString("yyyy-MM-dd");
					newRow["dueDate"] = row.GetField(MapiFields.Field_Task_DateDue, OutlookHelper.NULL_DATE).ToString("yyyy-MM-dd");
					newRow["priorityAndRank"] = row.GetField(MapiFields.Field_QuadeLin_A1, "");
					newRow["categories"] = OutlookHelper.TurnObjectIntoCategoriesString(row.GetField(MapiFields.Field_Categories, null));
					newRow["status"] = row.GetField(MapiFields.Field_Task_Status, OlTaskStatus.olTaskNotStarted);
					newRow["complete"] = row.GetField(MapiFields.Field_Task_Completed, false);
					newRow["percentComplete"] = row.GetField(MapiFields.Field_Task_FractionComplete, 0.0);
					// Expansion is taken from this control's tracker, keyed by the ID extracted from
					// the task's full path, and not from the task store.
					newRow["expanded"] = fExpandedStateTracker[TaskHelper.GetMyIDFromFullpath(fullpath)];
					newRow["workToDate"] = row.GetField(MapiFields.Field_Task_ActualWork, 0);
					newRow["totalWork"] = row.GetField(MapiFields.Field_Task_TotalWork, 0);
					newRow["flag"] = (int)(double)row.GetField(MapiFields.Field_QuadeLin_FLAG, 0.0);

					// Read notes
					string itemEntryID = OutlookHelper.GetGlobalStringEntryID(row);
					string rtfBody = OutlookHelper.GetRTFBody(itemEntryID);
					string plainTextBody = OutlookHelper.GetPlainTextBody(itemEntryID);
					// A missing body is written as an empty string, so both notes columns always
					// hold text.
					newRow["notesRichText"] = rtfBody == null ? "" : rtfBody;
					newRow["notesPlainText"] = plainTextBody == null ? "" : plainTextBody;

					dataSet.Tables[0].Rows.Add(newRow);
				}

				// Finally write the file
				dataSet.WriteXml(xmlFileName);
			}
			catch (System.Exception ex)
			{
				// Any failure is rethrown with a readable message, and the original exception is
				// kept as the inner exception.
				throw new System.Exception(string.Format("Failed to create the project template file.\r\n\r\nDetails: {0}", ex.Message), ex);
			}
		}

		public void ExportToExcel(String filename)
		{
			// Custom style
			ExcelExporter exporter = new ExcelExporter(filename);
			// Sanity check open worked
			if (exporter.Initialized == false)
				return;

			// Each AddStyle call returns an index that the SetCell calls below pass back.
			int int_headerStyle = exporter.AddStyle((int)ExcelExporter.eAlignmentType.HCenter);
			int date_headerStyle = exporter.AddStyle((int)ExcelExporter.eAlignmentType.HFill);
			int int_rightStyle = exporter.AddStyle((int)ExcelExporter.eAlignmentType.HRight);

			int redStyle = exporter.AddStyle(0, -1, Color.Red);
			int yellowStyle = exporter.AddStyle(0, -1, Color.Yellow);
			int greenStyle = exporter.AddStyle(0, -1, Color.Green);

			System.Collections.Hashtable indexToNameHash = new System.Collections.Hashtable();
			System.Collections.Hashtable indexToWidth = new System.Collections.Hashtable();
			// Maps visible position to caption and width. Hidden columns carry a VisibleIndex of
			// -1, and the loops below start at 0, so those entries are never read.
			foreach (TreeListColumn column in treeList.Columns)
			{
				indexToNameHash[column.VisibleIndex] = column.Caption;
				indexToWidth[column.VisibleIndex] = column.VisibleWidth;
			}

			//
			// Write out the Header row
			//
			exporter.AddColumn(70.0);		// Status
			exporter.AddColumn(30.0);		// %
			// Walks indexes 0, 1, 2 and so on until the first missing one, so the columns come out
			// in on-screen order and stop at the first gap.
			for (int index = 0; indexToWidth[index] != null; index++)
				exporter.AddColumn((int)indexToWidth[index]);
			ArrayList treeListNodes = EntireProjectToArrayList();
			// One row per collected node plus the header row.
			exporter.Open(treeListNodes.Count + 1, fProject.Name);
			exporter.NewRow(int_headerStyle);
			exporter.SetCell("Status");
			exporter.SetCell("%");
			for (int index = 0; indexToNameHash[index] != null; index++)
				exporter.SetCell((string)indexToNameHash[index]);
			exporter.EndRow();

			foreach (TreeListNode node in treeListNodes)
			{
				// Nodes without task data are skipped.
				if (node.Tag != null)
				{
					exporter.NewRow();
					ProjectTaskData data = (ProjectTaskData)node.Tag;

					// Status column
					OlTaskStatus status = (OlTaskStatus)data.GetValue(TaskField.Status);
					string statusText;
					// Any status value outside the five listed gives an empty cell.
					switch (status)
					{
						case OlTaskStatus.olTaskComplete:
							statusText = "Complete";
							break;
						case OlTaskStatus.olTaskDeferred:
							statusText = "Deferred";
							break;
						case OlTaskStatus.olTaskInProgress:
							statusText = "In Process";
							break;
						case OlTaskStatus.olTaskNotStarted:
							statusText = "Not Started";
							break;
						case OlTaskStatus.olTaskWaiting:
							statusText = "Waiting";
							break;
						default:
							statusText = "";
							break;
					}
					exporter.SetCell(statusText);

					// Percent Complete column
					exporter.SetCell(((int)data.GetValue(TaskField.PercentComplete)) / 100.0f, int_rightStyle);

					// All the dynamic columns
					for (int index = 0; indexToNameHash[index] != null; index++)
					{
						string header = (string)indexToNameHash[index];
						// Columns are matched by caption text, so a caption that matches none of
						// these names yields an empty cell. A start or due date equal to NULL_DATE
						// also falls through to the final else and is left blank.
						if (header.Equals("Outline"))
							exporter.SetCell((string)data.GetValue(TaskField.Subject));
						else if (header.Equals("A1"))
							exporter.SetCell((string)data.GetValue(TaskField.PriorityAndRank));
						else if (header.Equals("Flag"))
						{
							int flag = (int)data.GetValue(TaskField.Flag);
							// Flag values 1 to 3 become an empty cell coloured red, yellow or
							// green; any other value gives a plain empty cell.
							switch (flag)
							{
								case 1:
									exporter.SetCell("", redStyle);
									break;
								case 2:
									exporter.SetCell("", yellowStyle);
									break;
								case 3:
									exporter.SetCell("", greenStyle);
									break;
								default:
									exporter.SetCell("");
									break;
							}
						}
						else if (header.Equals("Owner"))
							exporter.SetCell((string)data.GetValue(TaskField.Owner));
						else if (header.Equals("Categories"))
							exporter.SetCell((string)data.GetValue(TaskField.Categories));
						else if (header.Equals("Start Date")
							&& ((DateTime)data.GetValue(TaskField.StartDate)) != OutlookHelper.NULL_DATE)
							exporter.SetCell((DateTime)data.GetValue(TaskField.StartDate), date_headerStyle);
						else if (header.Equals("Due Date")
							&& ((DateTime)data.GetValue(TaskField.DueDate)) != OutlookHelper.NULL_DATE)
							exporter.SetCell((DateTime)data.GetValue(TaskField.DueDate), date_headerStyle);
						else if (header.Equals("Duration"))
							exporter.SetCell((float)((float)TaskHelper.CalculateDuration((DateTime)data.GetValue(TaskField.StartDate),
								(DateTime)data.GetValue(TaskField.DueDate))));
						else
							exporter.SetCell("");
					}
					exporter.EndRow();
				}
			}
			exporter.Close();

			// Called only after Close, once the file has been finished.
			exporter.Run();

		}//end:public ExportToExcel()


		/// <summary>
		/// The main Execute method receives events from the command bar.
		/// </summary>
		/// <param name="command">The command that should be performed</param>
		public void Execute(Command command)
		{
			// Standard events
			if (command is Delete)
				OnDeleteItem();
			else if (command is Cut)
				OnCut();
			else if (command is Copy)
				OnCopy();
			else if (command is Paste)
				OnPaste();
			else if (command is DeleteText)
				OnDeleteText();
			else if (command is SelectAll)
				OnSelectAll();
			else if (command is Undo)
				OnUndo();
			else if (command is AddTasksCommand)
				OnAction(new PostEditorAction(OnAddTasks));
			else if (command is NewTaskCommand)
				OnNewTask();
			else if (command is MoveBranchUp)
				OnAction(new PostEditorAction(OnMoveUp));
			else if (command is MoveBranchDown)
				OnAction(new PostEditorAction(OnMoveDown));
			else if (command is MoveBranchLeft)
				OnAction(new PostEditorAction(DemoteBranch));
			else if (command is MoveBranchRight)
				OnAction(new PostEditorAction(PromoteBranch));
			else if (command is ShowAs)
				OnShowAs(command as ShowAs);
			else if (command is Gesture)
				OnGesture(command as Gesture);

			else if (command is OpenTask)
				OnAction(new PostEditorAction(OnOpenTask), false);
			else if (command is PrintItem)
				OnAction(new PostEditorAction(OnPrintItem), false);
			else if (command is ScheduleTime)
				OnAction(new PostEditorAction(OnScheduleTime), false);
			else if (command is InsertTask)
				OnAction(new PostEditorAction(OnInsertTask), false);
			else if (command is AssignTask)
				OnAction(new PostEditorAction(OnAssignTask), false);
			else if (command is RemoveFromProject)
				OnAction(new PostEditorAction(OnRemoveFromProject), false);
			else if (command is FieldChooser)
				OnFieldChooser();

		}
		/// <summary>
		/// Always returns false, whatever is selected in the tree.
		/// </summary>
		public bool HasSelection() 
		{ 
			return false; 
		}
		/// <summary>
		/// Follows the same type checks as Execute, taking each command's enabled state from its
		/// matching Can method. ShowAs, Gesture and FieldChooser are always enabled, and an
		/// unrecognised command is disabled.
		/// </summary>
		public bool Update(Command command)
		{
			// Standard events
			if (command is Cut) { return CanCut(); }
			else if (command is Copy) { return CanCopy(); }
			else if (command is Paste) { return CanPaste(); }
			else if (command is Delete) { return CanDeleteItem(); }
			else if (command is DeleteText) { return CanDeleteText(); }
			else if (command is Undo) { return CanUndo(); }
			else if (command is SelectAll) { return CanSelectAll(); }
			else if (command is AddTasksCommand) { return CanAddTasks(); }
			else if (command is NewTaskCommand) { return CanNewTask(); }
			else if (command is MoveBranchUp) { return CanMoveBranchUp(); }
			else if (command is MoveBranchDown) { return CanMoveBranchDown(); }
			else if (command is MoveBranchLeft) { return CanDemote(); }
			else if (command is MoveBranchRight) { return CanPromote(); }
			else if (command is ShowAs) { return true; }
			else if (command is Gesture) { return true; }
			else if (command is OpenTask) { return CanOpenTask(); }
			else if (command is PrintItem) { return CanPrintItem(); }
			else if (command is ScheduleTime) { return CanScheduleTime(); }
			else if (command is InsertTask) { return CanInsertTask(); }
			else if (command is AssignTask) { return CanAssignTask(); }
			else if (command is RemoveFromProject) { return CanRemoveFromProject(); }
			else if (command is FieldChooser) { return true; }
			else return false;
		}

		/// <summary>
		/// Call before destroying the control.  
		/// </summary>
		private void Cleanup()
		{
			// Cleanup can run twice, once from WM_DESTROY in WndProc and again from Dispose.
			// Nulling the helper turns the second run into a no-op for it, and close errors are
			// ignored so teardown continues.
			if (outlookHelper != null)
			{
				try
				{
					outlookHelper.Close();
				}
				catch
				{
				}

				outlookHelper = null;
			}

			try
			{
				// Errors from closing the customization form are swallowed so that disposal is
				// never interrupted.
				treeList.CustomizationForm.Close();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Disposes the control.  Should only be called by the parent.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Managed parts are released only on an explicit Dispose, and base.Dispose always
			// runs.
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}

				Cleanup();
			}
			base.Dispose(disposing);
		}


		/// <summary>
		/// Respond to WM_GETXML WM_USER messages.  The INordeRix::GetXML method sends
		/// this message to all open HWNDs in the main thread.
		/// </summary>
		/// <remarks>
		/// The caller must use SendMessage and pointers to guarantee the
		/// outstanding XML string isn't re-entered in a multi-threaded sense.
		/// </remarks>
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			// Note: Message is really a structure, not a class, so you can't compare with null
			if (m.Msg == s_msgNordeRixTesting && m.WParam != IntPtr.Zero)
			{
				// Overwrite the section of memory pointed to by m.WParam
				string xml = GetXml();
				// TestActive.cs sets its macro variable to an empty string, otherwise it is
				// set to nothingness.
				Win32.SetWindowText(m.WParam, xml);
				// A result of 1 tells the sender that the text was written to the window whose
				// handle arrived in WParam.
				m.Result = new IntPtr(1); // 1 = SUCCESS
			}
			else 
			{
				// Cleanup runs before the base class processes the destroy message, and its
				// exceptions are swallowed so base.WndProc is still reached.
				if (m.Msg == Win32.WM_DESTROY)
				{
					try
					{
						Cleanup();
					}
					catch
					{
					}
				}
				// Every message other than the testing message, including WM_DESTROY, still goes
				// to the base handler.
				base.WndProc (ref m);
			}
		}

		
		/// <summary>
		/// Return a textual description of the project displayed in this window.
		/// Used for test automation.
		/// </summary>
		public string GetXml()
		{
			// Start off the xml data for this window
			string itemsData = "<NordeRix WindowID=\"ProjectPage\" > \r\n";
			// The items section is opened here and closed after ItemsToXML has appended one entry
			// per node.
			itemsData += "<Items>\r\n";

			// The partial string goes in as a seed and comes back with every node's text appended.
			itemsData = this.ItemsToXML(itemsData);

			// End off the xml data for this window
			itemsData += "</Items>\r\n";
			itemsData += "</NordeRix>";

			// The finished text is traced before it is returned.
			IxdedorProjectTrace(itemsData);

			return itemsData;
		}//end:GetXML

		// Traverses all the items in the projects page treeList
		private string ItemsToXML(String items)
		{
			// Create a TreeListOperation that can convert each node to XML
			TreeListOperationItemsToXML getXmlOp = new TreeListOperationItemsToXML(this, items);
			// DoOperation visits every node in the tree and hands each one to the operation, which
			// builds up its fItems string starting from the seed passed to its constructor.
			treeList.NodesIterator.DoOperation(getXmlOp);
			return getXmlOp.fItems;
		}

	}//end:public class IxdedorProject
}
