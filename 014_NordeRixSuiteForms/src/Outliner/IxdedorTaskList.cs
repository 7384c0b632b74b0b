/*
 * Shows the Outlook Tasks folder in a DevExpress TreeList, either for one day or as a master list,
 * and keeps the tree and the Outlook store in step in both directions. LoadTaskList rebuilds every
 * node from a store query, and each node's Tag holds a TaskListTaskData that caches the values
 * shown in its cells. User edits reach UpdateItem through treeList_CellValueChanged, menu commands
 * and gestures, and UpdateItem writes to the TaskItem while outlookHelper events are suspended.
 * Outlook's own add, change and remove events come back through ItemAdd, ItemChange and ItemRemove
 * and are marshalled onto the UI thread. Drag-drop and clipboard paste share
 * InsertTaskClipboardData and FixUpAfterDragDrop, which recreate nodes and renumber ranks.
 * SetHomePageId must be called after construction for the list to follow home page date changes
 * and reload requests.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Nodes.Operations;
using Garviria.Common.Controls.CommandBar;
using Garviria.Common.Command;
using NordeRixSuiteAddIn.Properties;
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteAddIn.Licensing;
using NordeRixSuiteAddIn.Images;
using Microsoft.Office.Interop.Outlook;
using Garviria.Data;
using Garviria.Common;
using Garviria.Mapi;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Exception = System.Exception;
using Row = Garviria.Data.Row;
using Color = System.Drawing.Color;
using DevExpress.XtraEditors;

namespace NordeRixSuiteForms.Outliner
{
	/// <summary>
	/// Summary description for IxdedorTaskList.
	/// </summary>
	public class IxdedorTaskList : System.Windows.Forms.UserControl, Garviria.Common.ICommandTarget, IRegisteredHomePageControl
	{

		// Tracing switch
		private static System.Diagnostics.TraceSwitch TraceSwitch = 
			new System.Diagnostics.TraceSwitch("IxdedorTaskList", "A trace switch for TaskList");

		/// <summary>
		/// Width values matching the literals 35, 40 and 85 that treeList_LayoutUpdated enforces on
		/// the Status, PriorityAndRank and DueDate columns.
		/// </summary>
		private const int GAUGE_HEIGHT_PIXELS = 5;
		private const int PRIORITY_AND_RANK_COLUMN_WIDTH = 40;
		private const int STATUS_COLUMN_WIDTH = 35;
		private const int DATE_COLUMN_WIDTH = 85;
		/// <summary>
		/// Sentinel for dragY meaning that no insertion line is drawn during a drag.
		/// </summary>
		private const int NoY = -9999;
		private const int ENTRYID_FETCH_BUCKET_SIZE = 5;

		/// <summary>
		/// Keeps layout changes out of the registry until 6000 ms after construction, so restoring
		/// a saved layout does not immediately write that layout back.
		/// </summary>
		private System.Windows.Forms.Timer saveTaskListLayoutTimer		= new System.Windows.Forms.Timer();
		private System.Windows.Forms.Label labelAllColumnsInUse;
		private bool saveTaskListLayoutEnabled							= false;

		// Type of action
		private enum Action 
		{
			/// <summary>
			/// Each value is the index of the matching button in fCommands, so this order must
			/// match the AddButton order in InitMenus; for example GestureDelete = 3 is the fourth
			/// button added.
			/// </summary>
			GestureNormal = 0,
			GestureComplete    = 1,
			GestureForward     = 2,
			GestureDelete      = 3,
			GestureDelegate    = 4,
			GestureInProcess   = 5,
			DeleteItem         = 6,
			Cut                = 7,
			Copy               = 8,
			Paste              = 9,
			Open               = 10,
			Undo               = 11,
			SelectAll          = 12,
			DeleteText         = 13,
			PrintItem          = 14,
			AssignTask         = 15,
			FieldChooser       = 16,
			NewTask            = 17,
		}

		// Commands for the command bar
		internal class AddTasksCommand : Garviria.Common.Command.Command{}
		/// <summary>
		/// Empty command classes that act only as type markers: Execute and Update dispatch on the
		/// runtime type held in a menu item's Tag.
		/// </summary>
		public class NewTaskCommand : Garviria.Common.Command.Command{}
		private class OpenTask : Garviria.Common.Command.Command{}
		private class DeleteText : Garviria.Common.Command.Command{}
		private class SelectAll : Garviria.Common.Command.Command{}
		private class PrintItem : Garviria.Common.Command.Command{}
		private class AssignTask : Garviria.Common.Command.Command{}
		private class FieldChooser : Garviria.Common.Command.Command{}

		/// <summary>
		/// Class to implement a focus gesture.
		/// </summary>
		private class Gesture : Command
		{
			/// <summary>
			/// Target status for the gesture; OnGesture treats olTaskDeferred as the Forward
			/// gesture and asks for a new due date instead of setting the status.
			/// </summary>
			private OlTaskStatus fStatus;
			public Gesture( OlTaskStatus status ) 
			{ 
				fStatus = status; 
			}
			public OlTaskStatus Status
			{
				get { return fStatus; }
				set { fStatus = value; }			
			}
		}

		/// <summary>
		/// Keys for TaskListTaskData values; treeList_CellValueChanged maps columns to these, and
		/// EntryID and PercentComplete have no column of their own.
		/// </summary>
		public enum TaskField
		{
			Subject					= 0,
			PriorityAndRank			= 1,
			DueDate					= 2,
			Status					= 3,
			PercentComplete			= 4,
			EntryID					= 5,
			Ownership				= 6,
			Owner					= 7,
			Categories				= 8,
			ProjectID				= 9,
		};

		/// <summary>
		/// Tag of every node: a cache of the task's last known values, plus the logic that pushes
		/// changed values into the node's cells.
		/// </summary>
		private class TaskListTaskData
		{
			private string					fSubject;
			private string					fPriorityAndRank;
			private string					fEntryID;
			private DateTime				fDueDate;
			private OlTaskStatus			fStatus;
			private OlTaskOwnership			fOwnership;
			private int						fPercentComplete;
			private string					fOwner;
			private string					fCategories;
			private string					fProjectID;

			public TaskListTaskData( string subject, string priorityAndRank, DateTime date, int percentComplete, string entryID, OlTaskStatus status, OlTaskOwnership ownership, string owner, string categories, string projectID) 
			{
				// With a null node SetRowData only fills the fields, so a detached instance can be
				// built before any node exists.
				SetRowData( null, subject, priorityAndRank, date, percentComplete, entryID, status, ownership, owner, categories, projectID);
			}
			public TaskListTaskData( TaskItem task ) 
			{
				// Built from a live TaskItem, with priority/rank and project left empty because
				// this constructor reads no user properties; _ItemAdd only uses the entry ID from
				// it.
				SetRowData( null, task.Subject, "", task.DueDate, task.PercentComplete, task.EntryID, task.Status, task.Ownership, OutlookHelper.GetOwner(task), task.Categories, "");
			}
			public void SetRowData( TreeListNode node, string subject, string priorityAndRank, DateTime date, int percentComplete, string entryID, OlTaskStatus status, OlTaskOwnership ownership, string owner, string categories, string projectID)
			{
				fEntryID = entryID;
				// With a node, each value goes through SetValue so that only changed cells are
				// rewritten; without one, the raw fields are set directly.
				if (node != null)
				{
					SetValue(node, TaskField.Subject, subject);
					SetValue(node, TaskField.PriorityAndRank, priorityAndRank);
					SetValue(node, TaskField.DueDate, date);
					SetValue(node, TaskField.Status, status);
					SetValue(node, TaskField.Ownership, ownership);
					SetValue(node, TaskField.PercentComplete, percentComplete);
					SetValue(node, TaskField.Owner, owner);
					SetValue(node, TaskField.Categories, categories);
					SetValue(node, TaskField.ProjectID, projectID);
				}
				else
				{
					fSubject = subject;
					fPriorityAndRank = priorityAndRank;
					fDueDate = date;
					fPercentComplete = percentComplete;
					fStatus = status;
					fOwnership = ownership;
					fOwner = owner;
					fCategories = categories;
					fProjectID = projectID;
				}
			}
			public void SetValue( TreeListNode node, TaskField field, object newValue )
			{
				// A node already removed from its tree is ignored, so late updates to deleted
				// nodes do nothing.
				if (node.TreeList == null)
					return;
				switch( field )
				{
					case TaskField.Subject:
						// string.Compare accepts nulls, so a null cached subject counts as
						// different from any non-null new value and the cell is written.
						if (string.Compare(fSubject, (string)newValue) != 0)
						{
							fSubject = (string)newValue;
							node.SetValue("Subject", fSubject);
						}
						break;
					case TaskField.PriorityAndRank:
						if (string.Compare(fPriorityAndRank, (string)newValue) != 0)
						{
							fPriorityAndRank = (string)newValue;
							node.SetValue("PriorityAndRank", fPriorityAndRank);
						}
						break;
					case TaskField.DueDate:
						// The cell gets null for OutlookHelper.NULL_DATE through MakeEditDate, so
						// the date editor shows blank while the cache keeps the DateTime.
						if (fDueDate != (DateTime)newValue)
						{
							fDueDate = (DateTime)newValue;
							node.SetValue("DueDate", MakeEditDate(fDueDate));
						}
						break;
					// The status image depends on both status and ownership, which is why the
					// Ownership case below also rewrites the Status cell.
					case TaskField.Status:
						fStatus = (OlTaskStatus)newValue;
						node.SetValue("Status", TaskHelper.StatusImage(fStatus, fOwnership));
						break;
					// PercentComplete lives only in the cache; UpdateItem and _ItemChange read it
					// to decide ranks of status and whether a task is complete.
					case TaskField.PercentComplete:
						if (fPercentComplete != (int)newValue)
						{
							fPercentComplete = (int)newValue;
						}
						break;
					case TaskField.EntryID:
						fEntryID = (string)newValue;
						break;
					case TaskField.Ownership:
						fOwnership = (OlTaskOwnership)newValue;
						node.SetValue("Status", TaskHelper.StatusImage(fStatus, fOwnership));
						break;
					case TaskField.Owner:
						if (string.Compare(fOwner, (string)newValue) != 0)
						{
							fOwner = (string)newValue;
							node.SetValue("Owner", fOwner);
						}
						break;
					case TaskField.Categories:
						if (string.Compare(fCategories, (string)newValue) != 0)
						{
							fCategories = (string)newValue;
							node.SetValue("Categories", fCategories);
						}
						break;
					case TaskField.ProjectID:
						// Accepts a Project from the project combo, storing its ProjectID but
						// showing its Name, or an empty string, which clears both; any other
						// string leaves the cached project unchanged.
						if (newValue is Project)
						{
							Project project = (Project)newValue;
							if (string.Compare(fProjectID, project.ProjectID) != 0)
							{
								fProjectID = project.ProjectID;
								node.SetValue("Project", project.Name);
							}
						}
						else if (fProjectID != "" && string.Empty == (string)newValue)
						{
							fProjectID = "";
							node.SetValue("Project", "");
						}
						break;
					default:
						throw new Exception("Invalid column type");
				}
			}
			/// <summary>
			/// Returns cached values in their stored types; DueDate is a DateTime that equals
			/// OutlookHelper.NULL_DATE when there is no due date, not the null shown in the cell.
			/// </summary>
			public object GetValue( TaskField field )
			{
				switch (field)
				{
					case TaskField.Subject:
						return fSubject;
					case TaskField.PriorityAndRank:
						return fPriorityAndRank;
					case TaskField.DueDate:
						return fDueDate;
					case TaskField.Status:
						return fStatus;
					case TaskField.PercentComplete:
						return fPercentComplete;
					case TaskField.EntryID:
						return fEntryID;
					case TaskField.Ownership:
						return fOwnership;
					case TaskField.Owner:
						return fOwner;
					case TaskField.Categories:
						return fCategories;
					case TaskField.ProjectID:
						return fProjectID;
					default:
						throw new Exception("Invalid column type");
				}
			}
			/// <summary>
			/// Turns the no-date sentinel into null so the date column's editor shows an empty
			/// cell.
			/// </summary>
			private object MakeEditDate(DateTime date)
			{
				object rvalue;
				if (date == OutlookHelper.NULL_DATE)
					rvalue = null;
				else
					rvalue = date;

				return rvalue;
			}
			/// <summary>
			/// Used in trace output from _ItemChange to compare old and new values.
			/// </summary>
			public override string ToString()
			{
				return string.Format("{0} {1} {2}", fSubject, fStatus.ToString(), fPercentComplete.ToString());
			}
		}

		// Builds the XML description of each task in the list
		internal class TreeListOperationItemsToXML : TreeListOperation
		{
			/// <summary>
			/// Appends one Item element per visited node to fItems; the caller reads fItems after
			/// the NodesIterator finishes.
			/// </summary>
			private IxdedorTaskList fIxdedorTaskList;
			public string fItems;

			public TreeListOperationItemsToXML(IxdedorTaskList IxdedorTaskList, string items)
			{
				fIxdedorTaskList = IxdedorTaskList;
				fItems = items;
			}

			/// <summary>
			/// Date is the cached DateTime, so a task without a due date is written with the text
			/// of OutlookHelper.NULL_DATE rather than an empty value.
			/// </summary>
			public override void Execute(TreeListNode node)
			{
				TaskListTaskData taskData = (TaskListTaskData) node.Tag;
				fItems += "\t<Item ";
				fItems += string.Format("Subject=\"{0}\" Date=\"{1}\" Status=\"{2}\" PercentComplete=\"{3}\" EntryID=\"{4}\" Ownership=\"{5}\" />\r\n",
					System.Security.SecurityElement.Escape((string) taskData.GetValue(TaskField.Subject)),
					taskData.GetValue(TaskField.DueDate),
					taskData.GetValue(TaskField.Status),
					taskData.GetValue(TaskField.PercentComplete),
					taskData.GetValue(TaskField.EntryID),
					taskData.GetValue(TaskField.Ownership));
			}
		}

		// Finds the node whose field matches the given text
		internal class TreeListOperationFindNodeByText : TreeListOperation
		{
			/// <summary>
			/// Visits nodes, remembering the node whose chosen field equals the match text with
			/// ordinal string equality.
			/// </summary>
			private TreeListNode foundNode;
			private TaskField fField;
			private string match;

			public TreeListOperationFindNodeByText(TaskField field, string match)
			{
				foundNode = null;
				fField = field;
				this.match = match;
			}

			public override void Execute(TreeListNode node)
			{
				// The cast requires a string-valued field (Subject, PriorityAndRank, EntryID,
				// Owner, Categories or ProjectID); DueDate or Status would throw
				// InvalidCastException.
				string value = (string) ((TaskListTaskData) node.Tag).GetValue(fField);
				if (value == match)
					foundNode = node;
			}

			/// <summary>
			/// Only stops descent into children once a node is found; siblings are still visited,
			/// and since a match only assigns, a later match would replace an earlier one.
			/// </summary>
			public override bool NeedsVisitChildren(TreeListNode node)
			{
				return foundNode == null;
			}

			public TreeListNode Node
			{
				get { return foundNode; }
			}
		}

		// Delegate for the ItemAdd handler
		private delegate void ItemAddDelegate(TaskListTaskData taskData, string projectID);			// Event handler

		// Delegate for the ItemChange handler
		private delegate void ItemChangeDelegate(TaskListTaskData taskData, DateTime startDate);	// Event handler

		// Delegate for the ItemRemove handler
		private delegate void ItemRemoveDelegate(object sender);		// Event handler

		/// <summary>
		/// How DragHelper classifies incoming data: task entry IDs from this store, a selection
		/// from an Outlook view control, or plain text.
		/// </summary>
		private enum DragDropType
		{
			Task				= 0,
			Text				= 1,
			AxViewCtl			= 2
		};

		private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit buttonEditAlreadyAssigned;
		private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit buttonEditOwner;


		/// <summary>
		/// WndProc answers a message with this id by writing the list's XML into the window whose
		/// handle arrives in WParam.
		/// </summary>
		private static uint s_msgNordeRixTesting = 0;

		private DevExpress.XtraEditors.Repository.RepositoryItemDateEdit dateEdit;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// The last insertion position DragHelper computed; it only invalidates the tree when the
		/// node, the below-last flag or the line's y changes.
		/// </summary>
		private TreeListNode dragNode;
		private int dragY = NoY;
		private bool dragTop;
		private System.Windows.Forms.ImageList customdrawImageList;
		private DevExpress.XtraEditors.Repository.RepositoryItemComboBox comboBoxPriorityAndRank;
		private CommandBarContextMenu fRightClickMenu;
		private CommandBarContextMenu fGestureMenu;
		/// <summary>
		/// False while LoadTaskList rebuilds the nodes, which stops treeList_LayoutUpdated from
		/// forcing column sizes or saving the layout mid-load.
		/// </summary>
		private bool fNotLoadingTaskList = true;
		/// <summary>
		/// Time the subject editor last received focus; textEditSubject_Click treats a click within
		/// the system double-click time after that as opening the task.
		/// </summary>
		private DateTime fFirstClick = DateTime.Now;
		/// <summary>
		/// Filters the load query and is also assigned to every task created from this list.
		/// </summary>
		private string fCategory;
		/// <summary>
		/// Tied to the view by the CurrentDate setter: true for a daily list, false for the master
		/// list.
		/// </summary>
		private bool fIncludeCompletedTasks;
		/// <summary>
		/// Reentrancy guard: setting a column width or position inside treeList_LayoutUpdated
		/// raises LayoutUpdated again.
		/// </summary>
		private bool fDoingAutoColumnLayoutUpdate;
		private DevExpress.XtraTreeList.Columns.TreeListColumn Status;
		private DevExpress.XtraTreeList.Columns.TreeListColumn PriorityAndRank;
		private DevExpress.XtraTreeList.Columns.TreeListColumn Owner;
		private DevExpress.XtraTreeList.Columns.TreeListColumn Categories;
		private DevExpress.XtraTreeList.Columns.TreeListColumn Project;
		private DevExpress.XtraTreeList.TreeList treeList;
		private DevExpress.XtraEditors.Repository.RepositoryItemPictureEdit pictureEditStatus;
		private CommandBarItemCollection fCommands;
		private DevExpress.XtraEditors.Repository.RepositoryItemComboBox comboBoxProject;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.TextBox textBox1;
		/// <summary>
		/// Defers OnNewTask to a later tick so a task is not created inside the mouse or menu
		/// handler that asked for it; the interval is left at the WinForms Timer default.
		/// </summary>
		private System.Windows.Forms.Timer creatingNewEntryTimer = new System.Windows.Forms.Timer();
		/// <summary>
		/// A 1 ms timer that shows the "not the owner" message after UpdateItem returns instead of
		/// inside its save.
		/// </summary>
		private System.Windows.Forms.Timer ownerAlertTimer = new System.Windows.Forms.Timer();
		private string fOwnerAlertSubject = "";
		/// <summary>
		/// OutlookHelper.NULL_DATE means the master list; any other value means the daily list for
		/// that date (see IsDaily).
		/// </summary>
		private DateTime fCurrentDate = OutlookHelper.NULL_DATE;
		private OutlookFolderHelper outlookHelper;
		private ProjectList fProjectList;
		private bool m_hideProjectColumn;
		private string m_layoutRegistryString;
		private UserActivityHook m_userActivityHook;
		/// <summary>
		/// Popup object from a separately loaded assembly; CloseNotesPopup closes it through
		/// reflection.
		/// </summary>
		private object m_notesPopup = null;
		/// <summary>
		/// Home page this list belongs to; broadcast notifications for other home pages are
		/// ignored.
		/// </summary>
		private Guid m_homePageId = Guid.Empty;
		private DevExpress.XtraEditors.Repository.RepositoryItemComboBox comboBoxCategories;
		private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit textEditSubject;
		private DevExpress.XtraTreeList.Columns.TreeListColumn Subject;
		private DevExpress.XtraTreeList.Columns.TreeListColumn DueDate;
		private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit textEditSubjectMaroon;
		private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit textEditSubjectBlue;
		private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit textEditSubjectGreen;
		private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit textEditSubjectRed;
		private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit textEditSubjectCompleted;
		private DevExpress.XtraTreeList.Columns.TreeListColumn NotesIcon;
		private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit notesIconEditor;
		/// <summary>
		/// Id of the node whose notes are shown in the popup, or -1 when no popup is open.
		/// </summary>
		private int m_notesPopupCurrentId = -1;

		/// <summary>
		/// The order matters: InitializeComponent creates the columns before the Project column is
		/// hidden, and outlookHelper must exist before Clear, which cancels its query.
		/// </summary>
		public IxdedorTaskList()
		{
			InitializeComponent();

			// A leading empty item lets the user clear a task's category from the combo.
			ArrayList masterCategoryList = OutlookHelper.GetSortedMasterCategoryList();
			if (masterCategoryList != null)
			{
				comboBoxCategories.Items.Add("");
				comboBoxCategories.Items.AddRange(masterCategoryList);
			}
			comboBoxCategories.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
			comboBoxCategories.ImmediatePopup = true;
			comboBoxCategories.AutoComplete = true;


			// Do not show Project column unless the user is using NordeRix
			m_hideProjectColumn = !NordeRixSuiteAddIn.Licensing.LicenseHelper.AllowProductToRun(ProductHelper.Product.NordeRixOutlook) &&	!NordeRixSuiteAddIn.Licensing.LicenseHelper.AllowProductToRun(ProductHelper.Product.ProjectsPlus);

			// Separate registry keys keep the layouts with and without the Project column apart.
			m_layoutRegistryString = m_hideProjectColumn ? "TasksPlusTaskList" : "NordeRixOutlookTaskList";

			if ( m_hideProjectColumn )
			{
				this.Project.OptionsColumn.ShowInCustomizationForm = false;
				this.Project.Visible = false;
			}

			// fProjectList exists only when the Project column is shown; every other use of it is
			// guarded by m_hideProjectColumn.
			if (!m_hideProjectColumn)
			{
				fProjectList = new ProjectList();
				fProjectList.ProjectAdded += new ProjectList.ProjectAddedDelegate(fProjectList_ListChanged);
				fProjectList.ProjectChanged += new ProjectList.ProjectChangedDelegate(fProjectList_ListChanged);
				fProjectList.ProjectDeleted += new ProjectList.ProjectDeletedDelegate(fProjectList_ListChanged);
			}

			outlookHelper = new OutlookFolderHelper(OlDefaultFolders.olFolderTasks);
			outlookHelper.ItemAdd += new ItemAddEventHandler(ItemAdd);
			outlookHelper.ItemChange += new ItemChangeEventHandler(ItemChange);
			outlookHelper.ItemRemove += new ItemRemoveEventHandler(ItemRemove);

			// Command bar and menu setup
			InitMenus();

			// On the still empty tree this mainly cancels any pending query on the new
			// outlookHelper.
			Clear();

			creatingNewEntryTimer.Tick += new EventHandler(creatingNewEntryTimer_Tick);
			saveTaskListLayoutTimer.Tick += new EventHandler(saveTaskListLayoutTimer_Tick);
			ownerAlertTimer.Tick += new EventHandler(ownerAlertTimer_Tick);
			ownerAlertTimer.Interval = 1;

			// Started before the restores below so that LayoutUpdated events raised while
			// restoring do not save the layout back.
			DelaySavingTaskListLayoutLong();
			// Stores the designer's layout as the default, restores the user's saved layout, and
			// falls back to the default if the saved one left no visible column.
			treeList.SaveLayoutToRegistry(RegistryHelper.GetDevExpressDefaultLayoutKey(m_layoutRegistryString));
			treeList.RestoreLayoutFromRegistry(RegistryHelper.GetDevExpressLayoutKey(m_layoutRegistryString));
			if ( treeList.VisibleColumnCount == 0 )
				treeList.RestoreLayoutFromRegistry(RegistryHelper.GetDevExpressDefaultLayoutKey(m_layoutRegistryString));

			m_userActivityHook = new UserActivityHook(true, false);
			m_userActivityHook.OnMouseActivity += new MouseEventHandler(m_userActivityHook_OnMouseActivity);
		}

		/// <summary>
		/// Runs on every mouse event seen by the hook and uses the current cursor position rather
		/// than the event's point. The popup closes when the pointer leaves the notes column or the
		/// foreground window is neither this control's chain nor the popup, and reopens when it
		/// moves to a different node whose body has text. Exceptions are swallowed so the hook
		/// callback never throws.
		/// </summary>
		private void m_userActivityHook_OnMouseActivity(object sender, MouseEventArgs e)
		{
			try 
			{
				Point cursorPoint = Control.MousePosition;
				TreeListHitInfo hitInfo = treeList.CalcHitInfo(treeList.PointToClient(cursorPoint));
				if (hitInfo.Node == null || hitInfo.Column != NotesIcon || ! ActiveWindowIsAncestorOrNotesPopup( this.Handle ) )
				CloseNotesPopup();
				else if (m_notesPopupCurrentId != hitInfo.Node.Id)
				{
					CloseNotesPopup();
					// Read on each move onto a new node, so the preview reflects the stored body
					// at hover time.
					string rtf = OutlookHelper.GetRTFBody( ((TaskListTaskData)hitInfo.Node.Tag).GetValue( TaskField.EntryID ) as string );
					if (! IsEmptyRTF( rtf ))
					{
						m_notesPopupCurrentId = hitInfo.Node.Id;
						string subject = hitInfo.Node.GetValue( Subject ) as string;
						m_notesPopup = HomePageHelper.OpenNotesPopup( cursorPoint.X, cursorPoint.Y, subject, rtf);
					}
				}
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Loads the RTF into a RichTextBox and checks its plain text; whitespace-only text, or any
		/// exception while loading (such as text that is not RTF), counts as empty.
		/// </summary>
		private bool IsEmptyRTF(string rtf)
		{
			try
			{
				using (RichTextBox rich = new RichTextBox())
				{
					rich.Rtf = rtf;
					if (! String.IsNullOrEmpty( rich.Text.Trim()))
						return false;
				}
			}
			catch
			{
			}
			return true;
		}

		/// <summary>
		/// True when the foreground window is the notes popup, this control, or any window reached
		/// by walking GetParent upward until it returns zero; false when there is no foreground
		/// window.
		/// </summary>
		private bool ActiveWindowIsAncestorOrNotesPopup( IntPtr handle )
		{
			IntPtr activeWindow = Win32.GetForegroundWindow();
			if (! (activeWindow.Equals( IntPtr.Zero )))
			{
				if (activeWindow.Equals( HomePageHelper.GetNotesPopupHandle(m_notesPopup) ))
					return true;
			
				while ((handle != IntPtr.Zero))
				{
					if (activeWindow.Equals( handle ))
						return true;
				
					handle = Win32.GetParent( handle );
				}
			}
			return false;
		}

		/// <summary>
		/// Finds the popup type by assembly-qualified name and calls its parameterless Close;
		/// failures are ignored, and the fields are reset regardless so the next hover can open a
		/// new popup.
		/// </summary>
		private void CloseNotesPopup()
		{
			if (m_notesPopup != null)
			{
				try
				{
					Type notesPopupType = Type.GetType( "NordeRixSuiteWPF.HomePageControls.NotesPopup, NordeRixSuiteWPF" , true, false);
					MethodInfo closeMethod = notesPopupType.GetMethod( "Close", new Type[] {} );
					closeMethod.Invoke( m_notesPopup, null );

				}
				catch
				{
				}
				m_notesPopup = null;
				m_notesPopupCurrentId = -1;
			}
		}

		/// <summary>
		/// The list is daily whenever a real date is set; NULL_DATE selects the master list.
		/// </summary>
		public bool IsDaily()
		{
			return !fCurrentDate.Equals( OutlookHelper.NULL_DATE );
		}

		/// <summary>
		/// Subscribes to the static home page notifications and, for a daily list with a known home
		/// page, loads the date the home page currently shows.
		/// </summary>
		public void SetHomePageId( Guid homePageId )
		{
			m_homePageId = homePageId;
			HomePageHelper.HomePageDateChange +=new HomePageHelper.HomePageDateChangeDelegate(HomePageHelper_HomePageDateChange);
			HomePageHelper.HomePageTaskListReload +=new HomePageHelper.SimpleNotificationDelegate(HomePageHelper_HomePageTaskListReload);
			if ((m_homePageId != Guid.Empty) && IsDaily())
			{
				CurrentDate = HomePageHelper.CurrentDateOnHomePage( m_homePageId );
				LoadTaskList();
			}
		}

		/// <summary>
		/// Reloads only for this list's own home page.
		/// </summary>
		private void HomePageHelper_HomePageTaskListReload(Guid homePageId)
		{
			if (homePageId.Equals( m_homePageId ))
			{
				LoadTaskList();
			}
		}

		/// <summary>
		/// Reloads only when a daily list's date actually changes, so repeated notifications for
		/// the same date do nothing.
		/// </summary>
		private void HomePageHelper_HomePageDateChange(Guid homePageId, DateTime date)
		{
			if (homePageId.Equals( m_homePageId ) && IsDaily() && (CurrentDate != date))
			{
				CurrentDate = date;
				LoadTaskList();
			}
		}

		// Load the tasks to match the queried time frame
		// Sets the fLoadingTaskList variable so that outlook events
		// that solicit a refresh can ignore them and avoid a re-entrancy situation
		public void LoadTaskList()
		{
			// The cursor is set back to Default at the end; an exception part-way would leave the
			// wait cursor.
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

			// Restores the grey prompt in the quick-add box unless the user is typing in it.
			if (!textBox1.Focused)
			{
				if (textBox1.ForeColor == SystemColors.GrayText || textBox1.Text.Length == 0)
				{
					PrepareTextBoxToPrompt();
				}
			}

			// The project combo is refilled on every load so projects added or renamed since
			// appear; the empty first item clears a task's project.
			comboBoxProject.Items.Clear();
			if (!m_hideProjectColumn)
			{
			ArrayList master = fProjectList.GetProjects(false);
			comboBoxProject.Items.Add(string.Empty);
			if (master.Count > 0)
				comboBoxProject.Items.AddRange(master.ToArray());
			}

			// Remembers the focused row's visible index so focus returns to the same position
			// after the rebuild, clamped to the new last row: index 7 with 5 nodes after the
			// reload becomes 4.
			int index = 0;
			if (treeList.FocusedNode != null)
				index = treeList.GetVisibleIndexByNode( treeList.FocusedNode );
			treeList.BeginUpdate();
			fNotLoadingTaskList = false;
			try
			{
			// Clear also deletes the focused task from Outlook when its subject is empty, before
			// the nodes are dropped.
			Clear();

			SqlQueryWithParameters sQWPQuery;
			string sortString;
			// The query differs for daily and master lists and includes completed tasks only when
			// fIncludeCompletedTasks is set.
			QueryHelper.GetTaskListQueries(IsDaily(), this.fCurrentDate, this.fIncludeCompletedTasks, fCategory, out sQWPQuery, out sortString);

			RowCollection rows = outlookHelper.GetItems(sQWPQuery, sortString);
			foreach( Row row in rows )
				NewNode( row );
			}
			finally
			{
			fNotLoadingTaskList = true;
			treeList.EndUpdate();
			}
			index = index < treeList.Nodes.Count ? index : treeList.Nodes.Count - 1;
			SetFocusAndSelection( treeList.GetNodeByVisibleIndex(index) );
			// Keyboard focus starts in the Status column, which has AllowFocus off in the
			// designer.
			treeList.FocusedColumn = Status;
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
		}
		
		// Clear the task list
	
		public void Clear()
		{
			// Runs RemoveEmptySubject first, then posts any open editor so its pending text is
			// saved before the nodes disappear, then cancels any running store query.
			RemoveEmptySubject(treeList.FocusedNode);
			treeList.PostEditor();
			treeList.ClearNodes();
			outlookHelper.CancelQuery();
		}
	
		public string Category
		{
			// Changing the category reloads the list; setting the same value does nothing.
			get
			{
				return fCategory;
			}
			set
			{
				if (fCategory != value)
				{
					fCategory = value;
					LoadTaskList();
				}
			}
		}
		
		// Set/Get the current date
	
		public DateTime CurrentDate
		{
			// Setting the date does not reload; callers such as SetHomePageId call LoadTaskList
			// afterwards.
			get
			{
				return fCurrentDate;
			}
	
			set
			{
				fCurrentDate = value;
				fIncludeCompletedTasks = IsDaily();
			}
		}

		// Move any overdue tasks to the current date

		public void MoveOverdueTasksToToday()
		{
			// Moves every overdue task to today while keeping the gap between start and due: a
			// task starting two days before its due date still starts two days before today. A
			// failure on one item is reported and the loop goes on; each COM item is released in
			// finally, and the list reloads once at the end. Events are not suspended here, so
			// ItemChange may run for each save.
			SqlQueryWithParameters sQWPQuery;
			QueryHelper.GetOverdueTasks(out sQWPQuery);

			RowCollection rows = outlookHelper.GetItems(sQWPQuery);
			TaskItem item;
			foreach (Row row in rows)
			{
				item = null;
				try
				{
					item = (TaskItem) outlookHelper.GetItemByID( OutlookHelper.GetGlobalStringEntryID(row) );

					if (item.StartDate != OutlookHelper.NULL_DATE)
					{
						TimeSpan delta = item.DueDate.Subtract(item.StartDate);
						item.StartDate = DateTime.Today.Subtract(delta);
					}
					item.DueDate = DateTime.Today;
					item.Save();
				}
				catch (Exception e)
				{
					ShowUnhandledException(e, "Error moving overdue task date to today");
				}
				finally 
				{
					if (item != null)
					{
						Connect.CleanlyReleaseComObject(item);
						item = null;
					}
				}
			}
			LoadTaskList();
		}

		/// <summary>
		/// Dispatches on the command's runtime type; NewTaskCommand is deferred through
		/// creatingNewEntryTimer, and Open, Print and Assign commit the open editor first without
		/// reopening it.
		/// </summary>
		public void Execute( Command command )
		{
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
			else if (command is NewTaskCommand)
			{
				creatingNewEntryTimer.Start();
			}
			else if (command is Gesture)
				OnGesture(command as Gesture);
			else if (command is OpenTask)
				OnAction(new PostEditorAction(OnOpenTask), false);
			else if (command is PrintItem)
				OnAction(new PostEditorAction(OnPrintItem), false);
			else if (command is AssignTask)
				OnAction(new PostEditorAction(OnAssignTask), false);
			else if (command is FieldChooser)
				OnFieldChooser();
		}

		/// <summary>
		/// Reports no selection to the command framework regardless of the tree's state.
		/// </summary>
		public bool HasSelection()
		{
			return false;
		}

		/// <summary>
		/// Decides whether each menu item is enabled; unknown types return false. The gesture menu
		/// never goes through UpdatePopupMenu, so the false returned for Gesture commands does not
		/// disable its items.
		/// </summary>
		public bool Update( Command command )
		{
			if (command is Cut) return CanCut();
			if (command is Copy ) return CanCopy();
			if (command is Paste) return CanPaste();
			if (command is Delete ) return CanDeleteItem();
			if (command is DeleteText ) return CanDeleteText();
			if (command is Undo) return CanUndo();
			if (command is SelectAll) return CanSelectAll();
			if (command is NewTaskCommand) return CanNewTask();
			if (command is OpenTask) return CanOpenTask();
			if (command is PrintItem) return CanPrintItem();
			if (command is AssignTask) return CanAssignTask();
			if (command is FieldChooser) return true;
			return false;
		}



		/// <summary>
		/// Can run twice, from WM_DESTROY and from Dispose; the second run finds outlookHelper and
		/// fProjectList null and skips them. Removing handlers with new delegate instances works
		/// because delegate equality compares target and method.
		/// </summary>
		private void Cleanup()
		{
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
				if (fProjectList != null)
				{
					try
					{
						fProjectList.Close();
					}
					catch
					{
					}
					fProjectList = null;
				}
			}
			catch
			{
			}
			
			try
			{
				treeList.CustomizationForm.Close();
			}
			catch {}
			try
			{
				HomePageHelper.HomePageDateChange -=new HomePageHelper.HomePageDateChangeDelegate(HomePageHelper_HomePageDateChange);
			}
			catch {}
			try
			{
				HomePageHelper.HomePageTaskListReload -=new HomePageHelper.SimpleNotificationDelegate(HomePageHelper_HomePageTaskListReload);
			}
			catch {}
			try
			{
				m_userActivityHook.OnMouseActivity -= new MouseEventHandler(m_userActivityHook_OnMouseActivity);
				m_userActivityHook.Stop();
				m_userActivityHook = null;
			}
			catch {}
		}


		// Clean up any resources being used.
		protected override void Dispose( bool disposing )
		{
			// Components are disposed before Cleanup; the base Dispose always runs last.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}

				Cleanup();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// The testing message is answered here without passing to the base procedure; WM_DESTROY
		/// still reaches it after Cleanup.
		/// </summary>
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			if (m.Msg == s_msgNordeRixTesting && m.WParam != IntPtr.Zero)
			{
				string XMLstring = GetXml();
				Win32.SetWindowText(m.WParam, XMLstring);
				m.Result = (System.IntPtr)1;
				return;
			}

			if (m.Msg == Win32.WM_DESTROY)
			{
				try
				{
					Cleanup();
				}
				catch{}
			}

			base.WndProc(ref m);
		}

		/// <summary>
		/// Wraps the per-node Item elements in Items and NordeRix elements and traces the result
		/// when verbose tracing is on.
		/// </summary>
		public string GetXml()
		{
			string xmlString = "<NordeRix WindowID=\"TaskList\" > \r\n";
			xmlString += "<Items>\r\n";
			xmlString = ItemsToXML(xmlString);
			xmlString += "</Items>\r\n";
			xmlString += "</NordeRix>";
			IxdedorTaskListTrace(xmlString);
			return xmlString;
		}

		/// <summary>
		/// The iterator visits every node and the operation keeps appending to the string it was
		/// given.
		/// </summary>
		private string ItemsToXML(string items)
		{
			TreeListOperationItemsToXML XMLOperation = new TreeListOperationItemsToXML(this, items);
			treeList.NodesIterator.DoOperation(XMLOperation);
			return XMLOperation.fItems;
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		/// 
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IxdedorTaskList));
			this.treeList = new DevExpress.XtraTreeList.TreeList();
			this.Status = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.pictureEditStatus = new DevExpress.XtraEditors.Repository.RepositoryItemPictureEdit();
			this.PriorityAndRank = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.comboBoxPriorityAndRank = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
			this.Subject = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.textEditSubject = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.NotesIcon = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.Categories = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.comboBoxCategories = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
			this.Project = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.comboBoxProject = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
			this.Owner = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.buttonEditOwner = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
			this.DueDate = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.dateEdit = new DevExpress.XtraEditors.Repository.RepositoryItemDateEdit();
			this.buttonEditAlreadyAssigned = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
			this.textEditSubjectMaroon = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.textEditSubjectBlue = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.textEditSubjectGreen = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.textEditSubjectRed = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.textEditSubjectCompleted = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.notesIconEditor = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.customdrawImageList = new System.Windows.Forms.ImageList(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.panel2 = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.treeList)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureEditStatus)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.comboBoxPriorityAndRank)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditSubject)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.comboBoxCategories)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.comboBoxProject)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.buttonEditOwner)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dateEdit)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.buttonEditAlreadyAssigned)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditSubjectMaroon)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditSubjectBlue)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditSubjectGreen)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditSubjectRed)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditSubjectCompleted)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.notesIconEditor)).BeginInit();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// treeList
			// 
			this.treeList.AccessibleDescription = "Project";
			this.treeList.AccessibleName = "Project";
			this.treeList.AllowDrop = true;
			// 
			// treeList.Appearance
			// 
			this.treeList.Appearance.FocusedRow.BackColor = System.Drawing.Color.White;
			this.treeList.Appearance.FocusedRow.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(218)), ((System.Byte)(151)));
			this.treeList.Appearance.FocusedRow.ForeColor = System.Drawing.Color.Black;
			this.treeList.Appearance.FocusedRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this.treeList.Appearance.FocusedRow.Options.UseBackColor = true;
			this.treeList.Appearance.FocusedRow.Options.UseForeColor = true;
			this.treeList.Appearance.HideSelectionRow.BackColor = System.Drawing.Color.White;
			this.treeList.Appearance.HideSelectionRow.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(233)), ((System.Byte)(193)));
			this.treeList.Appearance.HideSelectionRow.ForeColor = System.Drawing.Color.Black;
			this.treeList.Appearance.HideSelectionRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this.treeList.Appearance.HideSelectionRow.Options.UseBackColor = true;
			this.treeList.Appearance.HideSelectionRow.Options.UseForeColor = true;
			this.treeList.Appearance.SelectedRow.BackColor = System.Drawing.Color.White;
			this.treeList.Appearance.SelectedRow.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(218)), ((System.Byte)(151)));
			this.treeList.Appearance.SelectedRow.ForeColor = System.Drawing.Color.Black;
			this.treeList.Appearance.SelectedRow.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this.treeList.Appearance.SelectedRow.Options.UseBackColor = true;
			this.treeList.Appearance.SelectedRow.Options.UseForeColor = true;
			this.treeList.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.treeList.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
																									this.Status,
																									this.PriorityAndRank,
																									this.Subject,
																									this.NotesIcon,
																									this.Categories,
																									this.Project,
																									this.Owner,
																									this.DueDate});
			this.treeList.CustomizationRowCount = 5;
			this.treeList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeList.Location = new System.Drawing.Point(0, 0);
			this.treeList.Name = "treeList";
			this.treeList.OptionsBehavior.AutoSelectAllInEditor = false;
			this.treeList.OptionsBehavior.DragNodes = true;
			this.treeList.OptionsBehavior.PopulateServiceColumns = true;
			this.treeList.OptionsBehavior.ShowEditorOnMouseUp = true;
			this.treeList.OptionsMenu.EnableColumnMenu = false;
			this.treeList.OptionsSelection.MultiSelect = true;
			this.treeList.OptionsView.AutoWidth = false;
			this.treeList.OptionsView.ShowButtons = false;
			this.treeList.OptionsView.ShowIndicator = false;
			this.treeList.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
																											  this.textEditSubject,
																											  this.dateEdit,
																											  this.buttonEditAlreadyAssigned,
																											  this.buttonEditOwner,
																											  this.comboBoxPriorityAndRank,
																											  this.pictureEditStatus,
																											  this.comboBoxProject,
																											  this.textEditSubjectMaroon,
																											  this.textEditSubjectBlue,
																											  this.textEditSubjectGreen,
																											  this.textEditSubjectRed,
																											  this.textEditSubjectCompleted,
																											  this.notesIconEditor,
																											  this.comboBoxCategories});
			this.treeList.Size = new System.Drawing.Size(312, 268);
			this.treeList.TabIndex = 0;
			this.treeList.TreeLevelWidth = 12;
			this.treeList.TreeLineStyle = DevExpress.XtraTreeList.LineStyle.Percent50;
			this.treeList.CompareNodeValues += new DevExpress.XtraTreeList.CompareNodeValuesEventHandler(this.treeList_CompareNodeValues);
			this.treeList.CalcNodeDragImageIndex += new DevExpress.XtraTreeList.CalcNodeDragImageIndexEventHandler(this.treeList_CalcNodeDragImageIndex);
			this.treeList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeList_MouseDown);
			this.treeList.MouseUp += new System.Windows.Forms.MouseEventHandler(this.treeList_MouseUp);
			this.treeList.CustomDrawNodeCell += new DevExpress.XtraTreeList.CustomDrawNodeCellEventHandler(this.treeList_CustomDrawNodeCell);
			this.treeList.CustomNodeCellEdit += new DevExpress.XtraTreeList.GetCustomNodeCellEditEventHandler(this.treeList_CustomNodeCellEdit);
			this.treeList.DragOver += new System.Windows.Forms.DragEventHandler(this.treeList_DragOver);
			this.treeList.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.treeList_FocusedNodeChanged);
			this.treeList.BeforeDragNode += new DevExpress.XtraTreeList.BeforeDragNodeEventHandler(this.treeList_BeforeDragNode);
			this.treeList.ColumnChanged += new DevExpress.XtraTreeList.ColumnChangedEventHandler(this.treeList_ColumnChanged);
			this.treeList.DragLeave += new System.EventHandler(this.treeList_DragLeave);
			this.treeList.LayoutUpdated += new System.EventHandler(this.treeList_LayoutUpdated);
			this.treeList.CellValueChanged += new DevExpress.XtraTreeList.CellValueChangedEventHandler(this.treeList_CellValueChanged);
			this.treeList.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeList_DragDrop);
			this.treeList.ShowCustomizationForm += new System.EventHandler(this.treeList_ShowCustomizationForm);
			this.treeList.DragEnter += new System.Windows.Forms.DragEventHandler(this.treeList_DragEnter);
			// 
			// Status
			// 
			this.Status.ColumnEdit = this.pictureEditStatus;
			this.Status.FieldName = "Status";
			this.Status.Name = "Status";
			this.Status.OptionsColumn.AllowFocus = false;
			this.Status.OptionsColumn.AllowMove = false;
			this.Status.OptionsColumn.AllowMoveToCustomizationForm = false;
			this.Status.OptionsColumn.AllowSort = false;
			this.Status.OptionsColumn.FixedWidth = true;
			this.Status.Visible = true;
			this.Status.VisibleIndex = 0;
			this.Status.Width = 31;
			// 
			// pictureEditStatus
			// 
			this.pictureEditStatus.CustomHeight = 1;
			this.pictureEditStatus.Name = "pictureEditStatus";
			// 
			// PriorityAndRank
			// 
			this.PriorityAndRank.Caption = "A1";
			this.PriorityAndRank.ColumnEdit = this.comboBoxPriorityAndRank;
			this.PriorityAndRank.FieldName = "PriorityAndRank";
			this.PriorityAndRank.Name = "PriorityAndRank";
			this.PriorityAndRank.OptionsColumn.AllowMove = false;
			this.PriorityAndRank.OptionsColumn.AllowMoveToCustomizationForm = false;
			this.PriorityAndRank.OptionsColumn.FixedWidth = true;
			this.PriorityAndRank.SortOrder = System.Windows.Forms.SortOrder.Ascending;
			this.PriorityAndRank.Visible = true;
			this.PriorityAndRank.VisibleIndex = 1;
			this.PriorityAndRank.Width = 42;
			// 
			// comboBoxPriorityAndRank
			// 
			this.comboBoxPriorityAndRank.AutoHeight = false;
			this.comboBoxPriorityAndRank.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																												 new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.comboBoxPriorityAndRank.DropDownRows = 19;
			this.comboBoxPriorityAndRank.Items.AddRange(new object[] {
																		 "A1",
																		 "A2",
																		 "A3",
																		 "A4",
																		 "A5",
																		 "A",
																		 "B1",
																		 "B2",
																		 "B3",
																		 "B4",
																		 "B5",
																		 "B",
																		 "C1",
																		 "C2",
																		 "C3",
																		 "C4",
																		 "C5",
																		 "C",
																		 ""});
			this.comboBoxPriorityAndRank.Name = "comboBoxPriorityAndRank";
			// 
			// Subject
			// 
			this.Subject.Caption = "Subject";
			this.Subject.ColumnEdit = this.textEditSubject;
			this.Subject.FieldName = "Subject";
			this.Subject.MinWidth = 59;
			this.Subject.Name = "Subject";
			this.Subject.OptionsColumn.AllowMove = false;
			this.Subject.OptionsColumn.AllowMoveToCustomizationForm = false;
			this.Subject.Visible = true;
			this.Subject.VisibleIndex = 2;
			this.Subject.Width = 177;
			// 
			// textEditSubject
			// 
			this.textEditSubject.AutoHeight = false;
			this.textEditSubject.Name = "textEditSubject";
			this.textEditSubject.Enter += new System.EventHandler(this.textEditSubject_Enter);
			this.textEditSubject.EditValueChanged += new System.EventHandler(this.textEditSubject_EditValueChanged);
			this.textEditSubject.DoubleClick += new System.EventHandler(this.textEditSubject_DoubleClick);
			this.textEditSubject.Click += new System.EventHandler(this.textEditSubject_Click);
			// 
			// NotesIcon
			// 
			this.NotesIcon.MinWidth = 16;
			this.NotesIcon.Name = "NotesIcon";
			this.NotesIcon.OptionsColumn.AllowEdit = false;
			this.NotesIcon.OptionsColumn.AllowFocus = false;
			this.NotesIcon.OptionsColumn.AllowMove = false;
			this.NotesIcon.OptionsColumn.AllowMoveToCustomizationForm = false;
			this.NotesIcon.OptionsColumn.AllowSize = false;
			this.NotesIcon.OptionsColumn.AllowSort = false;
			this.NotesIcon.OptionsColumn.FixedWidth = true;
			this.NotesIcon.OptionsColumn.ReadOnly = true;
			this.NotesIcon.Visible = true;
			this.NotesIcon.VisibleIndex = 3;
			this.NotesIcon.Width = 16;
			// 
			// Categories
			// 
			this.Categories.Caption = "Categories";
			this.Categories.ColumnEdit = this.comboBoxCategories;
			this.Categories.FieldName = "Categories";
			this.Categories.Name = "Categories";
			this.Categories.Width = 20;
			// 
			// comboBoxCategories
			// 
			this.comboBoxCategories.AutoHeight = false;
			this.comboBoxCategories.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																											 new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.comboBoxCategories.Name = "comboBoxCategories";
			// 
			// Project
			// 
			this.Project.Caption = "Project";
			this.Project.ColumnEdit = this.comboBoxProject;
			this.Project.FieldName = "Project";
			this.Project.Name = "Project";
			this.Project.Visible = true;
			this.Project.VisibleIndex = 4;
			this.Project.Width = 90;
			// 
			// comboBoxProject
			// 
			this.comboBoxProject.AutoHeight = false;
			this.comboBoxProject.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																										 new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.comboBoxProject.Appearance.ForeColor = System.Drawing.SystemColors.GrayText;
			this.comboBoxProject.Appearance.Options.UseForeColor = true;
			this.comboBoxProject.DropDownRows = 10;
			this.comboBoxProject.Name = "comboBoxProject";
			// 
			// Owner
			// 
			this.Owner.Caption = "Owner";
			this.Owner.ColumnEdit = this.buttonEditOwner;
			this.Owner.FieldName = "Owner";
			this.Owner.Name = "Owner";
			this.Owner.OptionsColumn.ReadOnly = true;
			this.Owner.Width = 20;
			// 
			// buttonEditOwner
			// 
			this.buttonEditOwner.Appearance.ForeColor = System.Drawing.SystemColors.GrayText;
			this.buttonEditOwner.Appearance.Options.UseForeColor = true;
			this.buttonEditOwner.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																										 new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph, "", 25, true, true, false, DevExpress.Utils.HorzAlignment.Center, ((System.Drawing.Image)(resources.GetObject("buttonEditOwner.Buttons"))), new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), "Assign Task")});
			this.buttonEditOwner.Name = "buttonEditOwner";
			this.buttonEditOwner.ReadOnly = true;
			this.buttonEditOwner.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.buttonEditOwner_ButtonClick);
			// 
			// DueDate
			// 
			this.DueDate.Caption = "Due Date";
			this.DueDate.ColumnEdit = this.dateEdit;
			this.DueDate.FieldName = "DueDate";
			this.DueDate.Name = "DueDate";
			this.DueDate.OptionsColumn.FixedWidth = true;
			// 
			// dateEdit
			// 
			this.dateEdit.AutoHeight = false;
			this.dateEdit.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																								  new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.dateEdit.Name = "dateEdit";
			this.dateEdit.VistaDisplayMode = DevExpress.Utils.DefaultBoolean.False;
			// 
			// buttonEditAlreadyAssigned
			// 
			this.buttonEditAlreadyAssigned.Appearance.ForeColor = System.Drawing.SystemColors.GrayText;
			this.buttonEditAlreadyAssigned.Appearance.Options.UseForeColor = true;
			this.buttonEditAlreadyAssigned.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																												   new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph, "", 25, false, true, false, DevExpress.Utils.HorzAlignment.Center, ((System.Drawing.Image)(resources.GetObject("buttonEditAlreadyAssigned.Buttons"))), new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), "Assign Task")});
			this.buttonEditAlreadyAssigned.Name = "buttonEditAlreadyAssigned";
			this.buttonEditAlreadyAssigned.ReadOnly = true;
			// 
			// textEditSubjectMaroon
			// 
			this.textEditSubjectMaroon.Appearance.ForeColor = System.Drawing.Color.Maroon;
			this.textEditSubjectMaroon.Appearance.Options.UseForeColor = true;
			this.textEditSubjectMaroon.AutoHeight = false;
			this.textEditSubjectMaroon.Name = "textEditSubjectMaroon";
			this.textEditSubjectMaroon.Enter += new System.EventHandler(this.textEditSubject_Enter);
			this.textEditSubjectMaroon.EditValueChanged += new System.EventHandler(this.textEditSubject_EditValueChanged);
			this.textEditSubjectMaroon.DoubleClick += new System.EventHandler(this.textEditSubject_DoubleClick);
			this.textEditSubjectMaroon.Click += new System.EventHandler(this.textEditSubject_Click);
			// 
			// textEditSubjectBlue
			// 
			this.textEditSubjectBlue.Appearance.ForeColor = System.Drawing.Color.DarkBlue;
			this.textEditSubjectBlue.Appearance.Options.UseForeColor = true;
			this.textEditSubjectBlue.AutoHeight = false;
			this.textEditSubjectBlue.Name = "textEditSubjectBlue";
			this.textEditSubjectBlue.Enter += new System.EventHandler(this.textEditSubject_Enter);
			this.textEditSubjectBlue.EditValueChanged += new System.EventHandler(this.textEditSubject_EditValueChanged);
			this.textEditSubjectBlue.DoubleClick += new System.EventHandler(this.textEditSubject_DoubleClick);
			this.textEditSubjectBlue.Click += new System.EventHandler(this.textEditSubject_Click);
			// 
			// textEditSubjectGreen
			// 
			this.textEditSubjectGreen.Appearance.ForeColor = System.Drawing.Color.DarkGreen;
			this.textEditSubjectGreen.Appearance.Options.UseForeColor = true;
			this.textEditSubjectGreen.AutoHeight = false;
			this.textEditSubjectGreen.Name = "textEditSubjectGreen";
			this.textEditSubjectGreen.Enter += new System.EventHandler(this.textEditSubject_Enter);
			this.textEditSubjectGreen.EditValueChanged += new System.EventHandler(this.textEditSubject_EditValueChanged);
			this.textEditSubjectGreen.DoubleClick += new System.EventHandler(this.textEditSubject_DoubleClick);
			this.textEditSubjectGreen.Click += new System.EventHandler(this.textEditSubject_Click);
			// 
			// textEditSubjectRed
			// 
			this.textEditSubjectRed.Appearance.ForeColor = System.Drawing.Color.Red;
			this.textEditSubjectRed.Appearance.Options.UseForeColor = true;
			this.textEditSubjectRed.AutoHeight = false;
			this.textEditSubjectRed.Name = "textEditSubjectRed";
			this.textEditSubjectRed.Enter += new System.EventHandler(this.textEditSubject_Enter);
			this.textEditSubjectRed.EditValueChanged += new System.EventHandler(this.textEditSubject_EditValueChanged);
			this.textEditSubjectRed.DoubleClick += new System.EventHandler(this.textEditSubject_DoubleClick);
			this.textEditSubjectRed.Click += new System.EventHandler(this.textEditSubject_Click);
			// 
			// textEditSubjectCompleted
			// 
			this.textEditSubjectCompleted.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Strikeout);
			this.textEditSubjectCompleted.Appearance.ForeColor = System.Drawing.Color.Gray;
			this.textEditSubjectCompleted.Appearance.Options.UseFont = true;
			this.textEditSubjectCompleted.Appearance.Options.UseForeColor = true;
			this.textEditSubjectCompleted.AutoHeight = false;
			this.textEditSubjectCompleted.Name = "textEditSubjectCompleted";
			this.textEditSubjectCompleted.Enter += new System.EventHandler(this.textEditSubject_Enter);
			this.textEditSubjectCompleted.EditValueChanged += new System.EventHandler(this.textEditSubject_EditValueChanged);
			this.textEditSubjectCompleted.DoubleClick += new System.EventHandler(this.textEditSubject_DoubleClick);
			this.textEditSubjectCompleted.Click += new System.EventHandler(this.textEditSubject_Click);
			// 
			// notesIconEditor
			// 
			this.notesIconEditor.AllowFocused = false;
			this.notesIconEditor.AutoHeight = false;
			this.notesIconEditor.Name = "notesIconEditor";
			this.notesIconEditor.ReadOnly = true;
			// 
			// customdrawImageList
			// 
			this.customdrawImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.customdrawImageList.ImageSize = new System.Drawing.Size(24, 16);
			this.customdrawImageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.textBox1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(312, 20);
			this.panel1.TabIndex = 1;
			// 
			// textBox1
			// 
			this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.textBox1.ForeColor = System.Drawing.SystemColors.GrayText;
			this.textBox1.Location = new System.Drawing.Point(0, 0);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(312, 20);
			this.textBox1.TabIndex = 1;
			this.textBox1.Leave += new System.EventHandler(this.textBox1_Leave);
			this.textBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox1_KeyPress);
			this.textBox1.Enter += new System.EventHandler(this.textBox1_Enter);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.treeList);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(0, 20);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(312, 268);
			this.panel2.TabIndex = 2;
			// 
			// IxdedorTaskList
			// 
			this.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.Name = "IxdedorTaskList";
			this.Size = new System.Drawing.Size(312, 288);
			((System.ComponentModel.ISupportInitialize)(this.treeList)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureEditStatus)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.comboBoxPriorityAndRank)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditSubject)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.comboBoxCategories)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.comboBoxProject)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.buttonEditOwner)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dateEdit)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.buttonEditAlreadyAssigned)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditSubjectMaroon)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditSubjectBlue)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditSubjectGreen)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditSubjectRed)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditSubjectCompleted)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.notesIconEditor)).EndInit();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Normalises typed priority text: the first letter must be A, B or C (upper-cased), and a
		/// trailing rank is kept only in 1 to 99. Examples: "b12" gives "B12", "a0" gives "A",
		/// "C100" gives "C", "Ax" gives "A" because parsing fails, "D1" and null give "".
		/// </summary>
		private string ValidatePriorityAndRank(string priorityAndRank)
		{
			string retValue = "";
			if (priorityAndRank == null || priorityAndRank.Length == 0)
			{
				return "";
			}
			string firstChar = priorityAndRank.Substring(0, 1).ToUpper();
			if (firstChar.Equals("A") || firstChar.Equals("B") || firstChar.Equals("C"))
			{
				retValue = firstChar;
				int rank = 0;
				try
				{
					rank = int.Parse(priorityAndRank.Substring(1));
				}
				catch
				{
				}
				if (rank > 0 && rank < 100)
				{
					retValue += rank.ToString();
				}
			}
			else
			{
				retValue = "";
			}
			return retValue;
		}


		/// <summary>
		/// A task already in the tree is ignored; otherwise the whole list reloads, so the load
		/// query, not this handler, decides whether the new task belongs in the view.
		/// </summary>
		private void _ItemAdd(TaskListTaskData taskData, string projectID)
		{
			TreeListNode node = this.FindByEntryID( (string) taskData.GetValue(TaskField.EntryID));
			if ( node != null )
				return;

			LoadTaskList();
		}

		// Handle outlook ItemAdd event and update the task list
		private void ItemAdd(object sender, ItemChangeOrAddEventArgs e)
		{
			// The event may arrive off the UI thread; the task's values are read here first and
			// only the tree work is marshalled with Invoke, which waits until the UI thread has
			// run it.
			try
			{
				TaskItem task = e.ChangedOrAddedObject as TaskItem;

				if( task == null )
					// Not a task, so we don't care
					return;
		
				TaskListTaskData taskData = new TaskListTaskData(task);
				string strProjectID = OutlookHelper.GetTextUserProperty((TaskItem)e.ChangedOrAddedObject, MapiFields.Field_QuadeLin_PROJECTID, "" );
				if (this.InvokeRequired)
				{
					ItemAddDelegate d = new ItemAddDelegate(_ItemAdd);
					this.Invoke(d, new object[]{taskData, strProjectID} );
				}
				else
				{
					_ItemAdd(taskData, strProjectID);
				}
			}
			catch (Exception exception)
			{
				ShowUnhandledException(exception, "Item add listener failed.");
			}
		}
		// Handle outlook ItemChange event and update the task list
		private void ItemChange(object sender, ItemChangeOrAddEventArgs e)
		{
			// Re-reads the changed task through a store query rather than TaskItem properties, so
			// values come from the same MAPI fields LoadTaskList uses.
			try
			{
				TaskItem task = e.ChangedOrAddedObject as TaskItem;

				if( task == null )
					// Not a task, so we don't care
					return;

				TaskListTaskData taskData = null;
				SqlQueryWithParameters sQWPQuery;
				QueryHelper.GetTaskListWhereEntryID(task.EntryID, out sQWPQuery);
				RowCollection rows = outlookHelper.GetItems(sQWPQuery);
				foreach( Row row in rows )
				{
					string subject = row.GetField( MapiFields.Field_PR_SUBJECT, "" );
					string priorityAndRank = row.GetField( MapiFields.Field_QuadeLin_A1, "" );
					DateTime dueDate = row.GetField( MapiFields.Field_Task_DateDue, OutlookHelper.NULL_DATE );
					// The store keeps a fraction; 0.755 becomes 75 because the cast truncates.
					int percentComplete = (int)(100.0 * (double) row.GetField( MapiFields.Field_Task_FractionComplete, 0.0 ));
					string entryID = OutlookHelper.GetGlobalStringEntryID( row);
					OlTaskStatus outlookStatus = (OlTaskStatus) row.GetField( MapiFields.Field_Task_Status, 0 );
					string owner = row.GetField( MapiFields.Field_PR_DISPLAY_TO, "" ); 
					// A non-empty display-to field marks the task as delegated, while the Owner
					// column shows the sender name read on the next line.
					OlTaskOwnership ownership = owner == "" ? OlTaskOwnership.olNewTask : OlTaskOwnership.olDelegatedTask;
					string delegee = row.GetField( MapiFields.Field_PR_SENDER_NAME, "" );
					string categories = OutlookHelper.TurnObjectIntoCategoriesString(row.GetField(MapiFields.Field_Categories, null));
					string projectID = row.GetField( MapiFields.Field_QuadeLin_PROJECTID, "" );
					taskData = new TaskListTaskData( subject, priorityAndRank, dueDate, percentComplete, entryID, outlookStatus, ownership, delegee, categories, projectID );
				}

				// The start date comes from the task item, so pass it in.
				DateTime startDate = task.StartDate;
				// The start date is read from the TaskItem here because the row does not carry it,
				// and RemoveIsNecessary needs it.
				if (this.InvokeRequired)
				{
					ItemChangeDelegate d = new ItemChangeDelegate(_ItemChange);
					this.Invoke(d, new object[]{taskData, startDate});
				}
				else
				{
					_ItemChange(taskData, startDate);
				}
			}
			catch (Exception exception)
			{
				ShowUnhandledException(exception, "Error compensating for external task changes");
			}
		}

		/// <summary>
		/// Updates the existing node in place from the fresh values and then drops it if the task
		/// no longer fits the view; a task not in the tree is ignored here.
		/// </summary>
		private void _ItemChange(TaskListTaskData taskData, DateTime startDate)
		{
			TreeListNode node = this.FindByEntryID( (string) taskData.GetValue(TaskField.EntryID) );
			if ( node != null )
			{
				TaskListTaskData oldTaskData = (TaskListTaskData) node.Tag;
				IxdedorTaskListTrace("OldTaskData: " + oldTaskData.ToString());
				bool fWasEditingSubject = false;
				if (treeList.FocusedColumn == Subject && treeList.ActiveEditor != null)
					fWasEditingSubject = true;
				DateTime dueDate = (DateTime) taskData.GetValue(TaskField.DueDate);
				oldTaskData.SetRowData(node, (string) taskData.GetValue(TaskField.Subject), 
					(string) taskData.GetValue(TaskField.PriorityAndRank), dueDate,
					(int) taskData.GetValue(TaskField.PercentComplete),
					(string) taskData.GetValue(TaskField.EntryID),
					(OlTaskStatus) taskData.GetValue(TaskField.Status), 
					(OlTaskOwnership) taskData.GetValue(TaskField.Ownership),
					(string) taskData.GetValue(TaskField.Owner),
					(string) taskData.GetValue(TaskField.Categories),
					(string) taskData.GetValue(TaskField.ProjectID) );
				// A task counts as complete only when its percent is exactly 100.
				if (RemoveIsNecessary(startDate, dueDate, (int)taskData.GetValue(TaskField.PercentComplete) == 100))
				{
					TreeListDeleteNode(node);
				}
				// Reopens the subject editor if it was open when the outside change arrived, so
				// typing can continue.
				if (fWasEditingSubject)
					treeList.ShowEditor();
				IxdedorTaskListTrace("NewTaskData: " + taskData.ToString());
			}
		}

		// Handle outlook ItemRemove event and reload the task list
		private void ItemRemove(object sender)
		{
			// Re-enters itself through Invoke when called off the UI thread, so the body always
			// runs on the UI thread.
			if (! this.InvokeRequired)
			{
				IxdedorTaskListTrace("Item Removed");

				// An unsaved empty-subject node is removed from the tree only; LoadTaskList then
				// rebuilds from the store.
				if (this.IsEmptySubject( treeList.FocusedNode ))
				{
					TreeListDeleteNode( treeList.FocusedNode );
				}
				LoadTaskList();
			}
			else
			{
				ItemRemoveDelegate d = new ItemRemoveDelegate(ItemRemove);
				this.Invoke( d, new object[]{sender} );
			}
		}

		/// <summary>
		/// Sees key messages before the focused child editor does, which is how keys pressed inside
		/// a cell editor can move between rows or create tasks. Returning true stops the key from
		/// reaching the editor.
		/// </summary>
		protected override bool ProcessKeyPreview(ref System.Windows.Forms.Message m)
		{
			if (treeList == null)
				return base.ProcessKeyPreview (ref m);
			if (m.Msg == Win32.WM_KEYDOWN)
			{
				try 
				{ 
					IntPtr wParam = m.WParam;
					int key_code = wParam.ToInt32();

					switch( key_code )
					{
						case Win32.VK_INSERT:
						case Win32.VK_LEFT:
						case Win32.VK_UP:
						case Win32.VK_RIGHT:
						case Win32.VK_RETURN:
							// Insert and Up reach this block but no branch acts on them, so they
							// fall through to default processing.
							if( treeList.FocusedColumn == Subject && treeList.ActiveEditor != null )
							{
								// In edit mode and typing in the Subject column
								switch( key_code )
								{
									case Win32.VK_RETURN:
										// Enter in the subject editor starts a new task below
										// instead of only committing the edit.
										OnNewTask();
										return true;

									case Win32.VK_RIGHT:
									{
										TextEdit edit = (TextEdit) treeList.ActiveEditor;
										// Right arrow at the end of the text with nothing selected
										// jumps to the next row's subject with the caret at its
										// start.
										if( edit.SelectionLength == 0 &&
											edit.SelectionStart == edit.Text.Length )
										{
											treeList.PostEditor();
											treeList.MoveNextVisible();
											treeList.ShowEditor();
											edit = (TextEdit) treeList.ActiveEditor;
											edit.SelectionStart = 0;
											SetFocusAndSelection( treeList.FocusedNode );
											return true;
										}
										break;
									}

									case Win32.VK_LEFT:
									{
										TextEdit edit = (TextEdit) treeList.ActiveEditor;
										// Left arrow at the start of the text jumps to the
										// previous row's subject with the caret at its end.
										if( edit.SelectionLength == 0 &&
											edit.SelectionStart == 0 )
										{
											treeList.PostEditor();
											treeList.MovePrevVisible();
											treeList.ShowEditor();
											edit = (TextEdit) treeList.ActiveEditor;
											edit.SelectionStart = edit.Text.Length;
											SetFocusAndSelection( treeList.FocusedNode );
											return true;
										}
										break;
									}
								}
							}
							// Enter in the priority combo closes the editor, which commits the
							// value and raises CellValueChanged.
							if (treeList.FocusedColumn == PriorityAndRank && treeList.ActiveEditor != null)
							{
								if (key_code == Win32.VK_RETURN)
									treeList.CloseEditor();
							}
							break;

						// Ctrl+D deletes the selected tasks even while an editor is open.
						case Win32.VK_D:
							if ((Control.ModifierKeys & Keys.Control) != Keys.Control)
								break;
							OnDeleteItem();
							return true;

						// Delete removes whole tasks only when no editor is open, so inside a cell
						// it still deletes characters.
						case Win32.VK_DELETE:
							if (treeList.ActiveEditor != null)
								break;
							OnDeleteItem();
							return true;


					}
				}
				catch( Exception exception)
				{
					ShowUnhandledException(exception, "An unexpected error occurred while handling a keystroke.");
				}
			}
			if (m.Msg == Win32.WM_KEYUP)
			{
				try
				{
					// Escape is handled on key up and hides the editor without posting it,
					// discarding the edit.
					if (m.WParam.ToInt32() == Win32.VK_ESCAPE && (treeList.ActiveEditor != null))
					{
						treeList.HideEditor();
						return true;
					}
				}
				catch{}
			}
			return base.ProcessKeyPreview (ref m);
		}



		/// <summary>
		/// Item Tags hold the Command objects set in InitMenus, so Update decides each item's
		/// enabled state.
		/// </summary>
		private void UpdatePopupMenu( CommandBarContextMenu menu )
		{
			for( int i = 0; i < menu.Items.Count; ++i )
			{
				menu.Items[i].IsEnabled = Update( menu.Items[i].Tag as Command );
			}
		}

		// Initialize the popup gesture menu
	
		private void fGestureMenu_Popup(object sender, System.EventArgs e)
		{
			// Filled once on first popup; the order of adds is the order shown in the menu.
			if (fGestureMenu.Items.Count == 0)
			{
				fGestureMenu.Items.Add( fCommands[(int)Action.GestureNormal] );
				fGestureMenu.Items.Add( fCommands[(int)Action.GestureComplete] );
				fGestureMenu.Items.Add( fCommands[(int)Action.GestureForward] );
				fGestureMenu.Items.Add( fCommands[(int)Action.GestureDelete] );
				fGestureMenu.Items.Add( fCommands[(int)Action.GestureDelegate] );
				fGestureMenu.Items.Add( fCommands[(int)Action.GestureInProcess] );
			}
		}

		private void fRightClickMenu_Popup(object sender, System.EventArgs e)
		{
			// Filled once on first popup; enabled states are refreshed on every popup through
			// UpdatePopupMenu.
			if (fRightClickMenu.Items.Count == 0)
			{
				fRightClickMenu.Items.Add( fCommands[(int)Action.NewTask] );
				fRightClickMenu.Items.Add( new CommandBarSeparator() );
				fRightClickMenu.Items.Add( fCommands[(int)Action.Open] );
				fRightClickMenu.Items.Add( fCommands[(int)Action.PrintItem] );
				fRightClickMenu.Items.Add( new CommandBarSeparator() );
				fRightClickMenu.Items.Add( fCommands[(int)Action.AssignTask] );
				fRightClickMenu.Items.Add( new CommandBarSeparator() );
				fRightClickMenu.Items.Add( fCommands[(int)Action.Cut] );
				fRightClickMenu.Items.Add( fCommands[(int)Action.Copy] );
				fRightClickMenu.Items.Add( fCommands[(int)Action.Paste] );
				fRightClickMenu.Items.Add( fCommands[(int)Action.DeleteText] );
				fRightClickMenu.Items.Add( new CommandBarSeparator() );
				fRightClickMenu.Items.Add( fCommands[(int)Action.Undo] );
				fRightClickMenu.Items.Add( fCommands[(int)Action.SelectAll] );
				fRightClickMenu.Items.Add( new CommandBarSeparator() );
				fRightClickMenu.Items.Add( fCommands[(int)Action.DeleteItem] );
				fRightClickMenu.Items.Add( new CommandBarSeparator() );
				fRightClickMenu.Items.Add( fCommands[(int)Action.FieldChooser] );
			}
			UpdatePopupMenu(fRightClickMenu);
		}

		// Initialize the command bars and menus
		private void InitMenus()
		{
			// Create the command bars
			fCommands = new CommandBarItemCollection();
			// The order of these AddButton calls defines the indexes named by the Action enum;
			// inserting a button elsewhere than at the end shifts every later command.
			fCommands.AddButton( ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgGestureNotComplete), "&Normal", new System.EventHandler(PopupMenu_Click) );
			fCommands.AddButton( ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgGestureComplete), "&Completed", new System.EventHandler(PopupMenu_Click) );
			fCommands.AddButton( ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgGestureForward), "&Forward", new System.EventHandler(PopupMenu_Click) );
			fCommands.AddButton( ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgGestureDelete), "&Delete", new System.EventHandler(PopupMenu_Click) );
			fCommands.AddButton( ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgGestureDelegate), "Dele&gate", new System.EventHandler(PopupMenu_Click) );
			fCommands.AddButton( ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgGestureInProcess), "&In Process", new System.EventHandler(PopupMenu_Click) );

			fCommands.AddButton( ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgDeleteBlack), "&Delete", new System.EventHandler(PopupMenu_Click), Keys.Control|Keys.D );
			fCommands.AddButton( ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgCut), "Cu&t", new System.EventHandler(PopupMenu_Click) );
			fCommands.AddButton( ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgCopy), "&Copy", new System.EventHandler(PopupMenu_Click) );
			fCommands.AddButton( ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgPaste), "&Paste", new System.EventHandler(PopupMenu_Click) );
			fCommands.AddButton( "&Open", new EventHandler(PopupMenu_Click) );
			fCommands.AddButton( ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgUndo), "&Undo", new EventHandler(PopupMenu_Click) );
			fCommands.AddButton( "Select &All", new EventHandler(PopupMenu_Click) );
			fCommands.AddButton( "Delete &Text", new EventHandler(PopupMenu_Click) );
			fCommands.AddButton( ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgPrint), "&Print", new EventHandler(PopupMenu_Click) );
			fCommands.AddButton( ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgAssignTask), "&Assign Task...", new EventHandler(PopupMenu_Click) );
			fCommands.AddButton( "Field Chooser", new EventHandler(PopupMenu_Click) );
			fCommands.AddButton( ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgNewTask), "New Task", new EventHandler(PopupMenu_Click) );

			// Fill in the commands and set the tags so we will know what
			// command to process for a given menu item.
			fCommands[(int)Action.GestureNormal].Tag = new Gesture(OlTaskStatus.olTaskNotStarted);
			// The labels and statuses are paired as written: Forward maps to olTaskDeferred and
			// Delegate to olTaskWaiting.
			fCommands[(int)Action.GestureComplete].Tag = new Gesture(OlTaskStatus.olTaskComplete);
			fCommands[(int)Action.GestureForward].Tag = new Gesture(OlTaskStatus.olTaskDeferred);
			// The Delete gesture carries a Delete command, so choosing it deletes the selected
			// tasks through OnDeleteItem instead of setting a status.
			fCommands[(int)Action.GestureDelete].Tag = new Delete();
			fCommands[(int)Action.GestureDelegate].Tag = new Gesture(OlTaskStatus.olTaskWaiting);
			fCommands[(int)Action.GestureInProcess].Tag = new Gesture(OlTaskStatus.olTaskInProgress);
			fCommands[(int)Action.DeleteItem].Tag = new Delete();
			fCommands[(int)Action.Cut].Tag = new Cut();
			fCommands[(int)Action.Copy].Tag = new Copy();
			fCommands[(int)Action.Paste].Tag = new Paste();
			fCommands[(int)Action.Open].Tag = new OpenTask();
			fCommands[(int)Action.Undo].Tag = new Undo();
			fCommands[(int)Action.SelectAll].Tag = new SelectAll();
			fCommands[(int)Action.DeleteText].Tag = new DeleteText();
			fCommands[(int)Action.PrintItem].Tag = new PrintItem();
			fCommands[(int)Action.AssignTask].Tag = new AssignTask();
			fCommands[(int)Action.FieldChooser].Tag = new FieldChooser();
			fCommands[(int)Action.NewTask].Tag = new NewTaskCommand();

			// Create the menus and don't populate them until they pop up
			fGestureMenu = new CommandBarContextMenu();
			fGestureMenu.Popup += new EventHandler(fGestureMenu_Popup);
			fRightClickMenu = new CommandBarContextMenu();
			fRightClickMenu.Popup += new EventHandler(fRightClickMenu_Popup);

			// The same menu is attached to the tree and to each cell editor so that a right-click
			// inside an open editor shows it too.
			treeList.ContextMenu = fRightClickMenu;

			// attach right-click menu with copy/paste support  to each repository control that we use
			textEditSubject.ContextMenu = fRightClickMenu;
			textEditSubjectBlue.ContextMenu = fRightClickMenu;
			textEditSubjectCompleted.ContextMenu = fRightClickMenu;
			textEditSubjectGreen.ContextMenu = fRightClickMenu;
			textEditSubjectMaroon.ContextMenu = fRightClickMenu;
			textEditSubjectRed.ContextMenu = fRightClickMenu;
			buttonEditOwner.ContextMenu = fRightClickMenu;
			dateEdit.ContextMenu = fRightClickMenu;

		}

		// Handle any command bar selection (includes popup menus)
		private void PopupMenu_Click( object sender, EventArgs e )
		{
			// Menu buttons carry their Command in Tag; exceptions from the command are reported
			// instead of propagating to the menu.
			try
			{
				CommandBarButtonBase button = sender as CommandBarButtonBase;
				{
					if (button != null)
					{
						Execute( button.Tag as Command );
					}
				}
			}
			catch (Exception exception)
			{
				ShowUnhandledException(exception, "An unexpected error occurred while processing the popup menu.");
			}
		}
		
		// Handle the Normal, Complete, Forward, Delegate and In Process gestures.
	
		private void OnGesture( Gesture gesture )
		{
			// If gesture is to forward it, prompt for a target date.

			if (gesture.Status == OlTaskStatus.olTaskDeferred)
			{
				// Forward asks for a date and only moves the due date; in a daily list that move
				// can remove the node through RemoveIsNecessary.
				using (MonthPopup calendarPopup = new MonthPopup())
				{
					if (calendarPopup.ShowProperlyResizedDialog() == DialogResult.OK)
					{
						UpdateItem(TaskField.DueDate, treeList.FocusedNode, calendarPopup.SelectedDate);
					}
				}
			}
			// Otherwise, set the status.
			else
			{
				// Acts only on the focused node, and only when the chosen status differs from the
				// cached one.
				if (gesture.Status != (OlTaskStatus)(((TaskListTaskData)treeList.FocusedNode.Tag).GetValue(TaskField.Status)))
				{
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
					IxdedorTaskListTrace( "setting gesture to " + gesture.Status );
					UpdateItem(TaskField.Status, treeList.FocusedNode, gesture.Status);
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				}
			}
		}
		
		// Handle opening a task in its edit form
	
		private void OnOpenTask()
		{
			// Opens every selected task in its own Outlook window.
			foreach (TreeListNode treeNode in treeList.Selection)
			{
				TaskListTaskData task = (TaskListTaskData) treeNode.Tag;
				outlookHelper.DisplayItem((string) task.GetValue(TaskField.EntryID) );
			}
		}
		/// <summary>
		/// Shared by Open through Update; it only needs a non-empty selection.
		/// </summary>
		private bool CanOpenTask()
		{
			return ( treeList != null && treeList.Selection.Count > 0 );
		}

		/// <summary>
		/// Prints every selected task by entry ID.
		/// </summary>
		private void OnPrintItem()
		{
			
			foreach (TreeListNode treeNode in treeList.Selection)
			{
				TaskListTaskData task = (TaskListTaskData) treeNode.Tag;
				outlookHelper.PrintItem((string) task.GetValue(TaskField.EntryID) );
			}
		}
		private bool CanPrintItem()
		{
			return ( treeList != null && treeList.Selection.Count > 0 );
		}

		/// <summary>
		/// Assigns each selected task that is not already delegated and shows one message per
		/// skipped task.
		/// </summary>
		private void OnAssignTask()
		{
			for (int i = 0; i < treeList.Selection.Count; i++)
			{
				TreeListNode selectionAt = treeList.Selection[i];
				TaskListTaskData task = (TaskListTaskData) selectionAt.Tag;
				if ((OlTaskOwnership)task.GetValue(TaskField.Ownership) == OlTaskOwnership.olDelegatedTask)
					MessageBox.Show( string.Format("Skipping '{0}' because it is already assigned", (string) task.GetValue(TaskField.Subject)), "Assign Task", MessageBoxButtons.OK, MessageBoxIcon.Information);
				else
					outlookHelper.AssignTask((string) ((TaskListTaskData)selectionAt.Tag).GetValue(TaskField.EntryID));
			}
		}
		/// <summary>
		/// True as soon as one selected task is not delegated, so a mixed selection enables Assign.
		/// </summary>
		private bool CanAssignTask()
		{
			if (treeList == null || treeList.Selection.Count < 1 )
				return false;
			for (int i = 0; i < treeList.Selection.Count; i++)
			{
				TaskListTaskData task = (TaskListTaskData) treeList.Selection[i].Tag;
				if ((OlTaskOwnership)task.GetValue(TaskField.Ownership) != OlTaskOwnership.olDelegatedTask)
				{
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// Ticks are DateTime ticks, so the difference is a count of 100-nanosecond intervals.
		/// </summary>
		private void TraceElapsedTime(string step, long ticks1, long ticks2)
		{
			TimeSpan span = new TimeSpan(ticks2 - ticks1);
			IxdedorTaskListTrace(String.Format("Elapsed time for {0} is {1}ms" ,step, span.ToString()));
		}



		// Trace an IxdedorTaskList message
	
		private static void IxdedorTaskListTrace(string message)
		{
			// Writes only when the IxdedorTaskList switch is set to Verbose.
			if( TraceSwitch.TraceVerbose )
			{
				System.Diagnostics.Trace.WriteLine(message);
			}
		}

		// Trace an IxdedorTaskList message
		private static void IxdedorTaskListTrace(string message, string category)
		{
			if( TraceSwitch.TraceVerbose )
			{
				System.Diagnostics.Trace.WriteLine(message, category);
			}
		}


		// Display a dialog indicating an unhandled exception in the application

		private void ShowUnhandledException(Exception exception, string summary)
		{
			// Forwards the exception and summary to ErrorReporting; nothing is shown from this
			// method itself.
			ErrorReporting.ReportErrorToGarviria(exception, summary);
		}


		// Find the tree list node that matches a given Outlook entry ID

		private TreeListNode FindByEntryID( string strEntryID )
		{
			// Searches the whole tree and returns null when no node holds the entry ID.
			TreeListOperationFindNodeByText findOperation = new TreeListOperationFindNodeByText( TaskField.EntryID, strEntryID );
			treeList.NodesIterator.DoOperation(findOperation);
			return findOperation.Node;
		}
		
		// Delete a node from the tree

		private void TreeListDeleteNode( TreeListNode node )
		{
			// Removes only the tree node, leaving the Outlook task untouched; exceptions from
			// DevExpress are ignored.
			try
			{
				treeList.DeleteNode(node);
			}
			catch{}
		}

		// Convert a date to the value shown in the date column
		private object MakeEditDate(DateTime date)
		{
			// Unlike TaskListTaskData.MakeEditDate, which gives null, an empty date becomes an
			// empty string here; this form is used when nodes are first appended.
			object rvalue;
			if (date == OutlookHelper.NULL_DATE)
				rvalue = "";
			else
				rvalue = date;

			return rvalue;
		}

		/// <summary>
		/// Decides whether a task still belongs in the current view. In the master list any task
		/// with a due date is removed. In a daily list an incomplete task without a due date is
		/// removed. When viewing today, a task is removed if its start date, or, without one, its
		/// due date, lies after today. When viewing another day D, a task without a start is
		/// removed unless due on D, and one with a start is removed if it starts after D or was due
		/// before D: starting D-1 and due D+2 keeps it.
		/// </summary>
		private bool RemoveIsNecessary(DateTime startDate, DateTime dueDate, bool complete)
		{
			bool retValue = false;

			if (!complete && dueDate == OutlookHelper.NULL_DATE && IsDaily())
			{
				retValue = true;
			}

			if (dueDate != OutlookHelper.NULL_DATE)
			{
				if (!IsDaily() || (fCurrentDate == DateTime.Today && 
					((startDate == OutlookHelper.NULL_DATE && dueDate > DateTime.Today)||(startDate != OutlookHelper.NULL_DATE && startDate > DateTime.Today))) || 
					(fCurrentDate != DateTime.Today && ((startDate == OutlookHelper.NULL_DATE && dueDate != fCurrentDate)||(startDate != OutlookHelper.NULL_DATE && startDate > fCurrentDate || startDate != OutlookHelper.NULL_DATE && dueDate < fCurrentDate)))) 
				{
					retValue = true;
				}
			}
			return retValue;
		}

		/// <summary>
		/// Creates the Outlook task first with events suspended so the ItemAdd echo does not reload
		/// the list, then appends a blank node. If creation fails the node is still appended, with
		/// an empty entry ID.
		/// </summary>
		private TreeListNode NewNode()
		{
			DateTime defaultDate =  fCurrentDate;	// normally fCurrentDate will be set
			string defaultEntryID = "";

			outlookHelper.SuspendEvents();
			try
			{
				defaultEntryID = CreateCurrentDefaultTask();
			}
			catch (Exception e)
			{
				ShowUnhandledException(e, "Failed to create a new task step.");
			}
			finally
			{
				outlookHelper.ResumeEvents();
			}

			TreeListNode newNode = TreeListAppendNode("", "", defaultDate, 0, defaultEntryID, OlTaskStatus.olTaskNotStarted, OlTaskOwnership.olNewTask, OutlookHelper.GetDefaultUser(), fCategory, "", MakeEditDate(defaultDate));

			return newNode;
		}


		/// <summary>
		/// Maps one store row to a new node; the Owner column gets the sender name while ownership
		/// comes from the display-to field.
		/// </summary>
		private TreeListNode NewNode(Garviria.Data.Row row)
		{
			string subject = row.GetField( MapiFields.Field_PR_SUBJECT, "" );
			DateTime dueDate = row.GetField( MapiFields.Field_Task_DateDue, OutlookHelper.NULL_DATE );
			bool complete = row.GetField( MapiFields.Field_Task_Completed, false );
			string entryID = OutlookHelper.GetGlobalStringEntryID( row );
			OlTaskStatus status = (OlTaskStatus) row.GetField( MapiFields.Field_Task_Status, 0 );
			int percentComplete = (int)(100.0 * (double) row.GetField( MapiFields.Field_Task_FractionComplete, 0.0 ));
			string priorityAndRank = row.GetField( MapiFields.Field_QuadeLin_A1, "" );
			string delegee = row.GetField( MapiFields.Field_PR_SENDER_NAME, "" );
			string categories = OutlookHelper.TurnObjectIntoCategoriesString(row.GetField(MapiFields.Field_Categories, null));
			string projectID = row.GetField( MapiFields.Field_QuadeLin_PROJECTID, "" );
			string owner = row.GetField( MapiFields.Field_PR_DISPLAY_TO, "" ); 
			OlTaskOwnership ownership = owner == "" ? OlTaskOwnership.olNewTask : OlTaskOwnership.olDelegatedTask;
			TreeListNode newNode = InsertNodeInTree(subject, priorityAndRank, dueDate, percentComplete, entryID, status, ownership, delegee, categories, projectID);
			return newNode;
		}

		/// <summary>
		/// The value array must follow the designer's column order: Status, PriorityAndRank,
		/// Subject, NotesIcon, Categories, Project, Owner, DueDate. NotesIcon gets no value because
		/// its icon is drawn in treeList_CustomDrawNodeCell, and the project ID is turned into its
		/// name for display.
		/// </summary>
		public TreeListNode TreeListAppendNode(string subject, string priorityAndRank, DateTime due, int percentComplete, string entryID, OlTaskStatus outlookStatus, OlTaskOwnership ownership, string owner, string categories, string projectID, object dueEdit)
		{
			NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex status = TaskHelper.StatusImage( outlookStatus, ownership );
			TreeListNode newNode = treeList.AppendNode( new object[] { status, priorityAndRank, subject, null, categories, (m_hideProjectColumn ? "" : fProjectList.GetProjectName( projectID )), owner, dueEdit }, null );
			// The Tag keeps the project ID and the real DateTime while the cells show the project
			// name and dueEdit.
			newNode.Tag = new TaskListTaskData(subject, priorityAndRank, due, percentComplete, entryID, outlookStatus, ownership, owner, categories, projectID);

			return newNode;
		}

		/// <summary>
		/// Converts the date for the cell and delegates to TreeListAppendNode.
		/// </summary>
		public TreeListNode InsertNodeInTree(string subject, string priorityAndRank, DateTime due, int percentComplete, string entryID, OlTaskStatus outlookStatus, OlTaskOwnership ownership, string owner, string categories, string projectID)
		{
			object dueEdit = MakeEditDate(due);
			return TreeListAppendNode(subject,priorityAndRank, due, percentComplete, entryID, outlookStatus, ownership, owner, categories, projectID, dueEdit);
		}

		// Returns true if multiselect is active
	
		private bool IsMultiSelected()
		{
			// More than one node, not merely any, must be selected.
			return treeList != null && treeList.Selection != null && treeList.Selection.Count > 1; 
		}

		/// <summary>
		/// Opens the DevExpress customization form, which treeList_ShowCustomizationForm then
		/// adjusts.
		/// </summary>
		private void OnFieldChooser()
		{
			treeList.ColumnsCustomization();
		}

		/// <summary>
		/// Work run between posting the cell editor and optionally reopening it.
		/// </summary>
		private delegate void PostEditorAction();

		// Handle tasks that need to happen after the node editing is finished.
		// This will save the editor, perform the Action, and then restore the editor.
	
		private void OnAction( PostEditorAction action )
		{
			// The one-argument form always reopens the editor afterwards.
			OnAction(action, true);
		}

		/// <summary>
		/// Posting first saves the editor's pending value, so the action sees and writes current
		/// data; the editor reopens only if one was open and restoreEditor is true.
		/// </summary>
		private void OnAction( PostEditorAction action, bool restoreEditor )
		{
			bool fHaveEditor = false;

			if (treeList.ActiveEditor != null)
			{
				fHaveEditor = true;
				treeList.PostEditor();
			}

			action();

			if (fHaveEditor )
			{
				if (restoreEditor)
					treeList.ShowEditor();
			}
		}

	#region TreeList Commands
		/// <summary>
		/// Any selected node enables Delete, whether or not an editor is open.
		/// </summary>
		private bool CanDeleteItem()
		{
			return treeList.Selection.Count > 0;
		}

		// Delete a node from the tree list and from outlook if it is an outlook object
		private void DeleteNode( TreeListNode node )
		{
			// Deletes the Outlook item first with events suspended so ItemRemove does not reload
			// mid-delete, then removes the node only if it can still be found by its entry ID.
			this.outlookHelper.SuspendEvents();
			try
			{
				this.outlookHelper.DeleteItem( (string) ((TaskListTaskData) node.Tag).GetValue(TaskField.EntryID) );
				TreeListNode triple = FindByEntryID((string)((TaskListTaskData)node.Tag).GetValue(TaskField.EntryID));

				if (triple != null)
	 				TreeListDeleteNode( node );
			}
			finally
			{
				this.outlookHelper.ResumeEvents();
			}
		}

		/// <summary>
		/// Asks for confirmation only when more than one task is selected, defaulting to No. Focus
		/// then returns to the visible index of the first deleted node, clamped to the last
		/// remaining row, and its editor opens.
		/// </summary>
		private void OnDeleteItem()
		{
			if (CanDeleteItem())
			{
				ArrayList fillUpSelection = SelectionFillInGaps(true);
				if (fillUpSelection.Count > 1)
				{
					string message = "Are you sure you want to delete all " + fillUpSelection.Count.ToString() + " items?";
					DialogResult result = MessageBox.Show(message, "Confirm Delete", MessageBoxButtons.YesNo,
												MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
					if (result != DialogResult.Yes)
						return;
				}

				int index;
				try
				{
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
					index = treeList.GetVisibleIndexByNode( (TreeListNode) fillUpSelection[0] );
					foreach ( TreeListNode node in fillUpSelection )
					{
						DeleteNode( node );
					}
					index = index < treeList.Nodes.Count ? index : treeList.Nodes.Count - 1;
					if (treeList.Nodes.Count > 0)
					{
						treeList.ShowEditor();
						SetFocusAndSelection( treeList.GetNodeByVisibleIndex(index));
					}
				}
				finally
				{
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				}
			}
		}
		/// <summary>
		/// A null node is ignored; otherwise the node becomes focused and the only selected node.
		/// </summary>
		private void SetFocusAndSelection( TreeListNode node )
		{
			if (node == null)
				return;
			treeList.SetFocusedNode(node);
			treeList.Selection.Clear();
			treeList.Selection.Add( node );
		}

		/// <summary>
		/// An empty list gets its first task with the editor opened directly; otherwise NewEntry
		/// runs inside OnAction so the new row's editor opens afterwards.
		/// </summary>
		private void OnNewTask()
		{
			if (CanNewTask())
			{
				if (treeList.Nodes.Count == 0)
				{
					AddFirstTask();
				}
				else
				{
					OnAction(new PostEditorAction (NewEntry));
				}
			}
		}

		/// <summary>
		/// Refuses while the focused task still has an empty subject, so repeated Enter presses do
		/// not stack blank tasks.
		/// </summary>
		private bool CanNewTask()
		{
			if (IsEmptySubject( treeList.FocusedNode ))
				return false;
			return true;
		}

		/// <summary>
		/// The new node is appended at the end and becomes the focused, sole selection.
		/// </summary>
		private void NewEntry()
		{
			TreeListNode selectedNode = treeList.FocusedNode;
			
			TreeListNode newNode = NewNode();
			SetFocusAndSelection(newNode);
		}




		/// <summary>
		/// Draws baseImage into rect with one colour swapped for another through a colour remap;
		/// the source region starts at the image's top-left with rect's size.
		/// </summary>
		private void DrawBitmapWithColor(Graphics grfx,Color oldColor,Color newColor,Bitmap baseImage,Rectangle rect)
		{
			grfx.SmoothingMode = SmoothingMode.HighQuality;
			ImageAttributes ImageReplaceColors=new ImageAttributes();
			ColorMap[] colorMap=new ColorMap[1];
			colorMap[0]=new ColorMap();
			colorMap[0].OldColor=oldColor;
			colorMap[0].NewColor=newColor;
			ImageReplaceColors.SetRemapTable(colorMap);
			grfx.DrawImage(baseImage,rect,0,0,rect.Width,rect.Height,GraphicsUnit.Pixel,ImageReplaceColors);
		}

		/// <summary>
		/// UpdateItem updates the node and writes the new value back to the outlook task.
		/// </summary>
		private void UpdateItem( TaskField field, TreeListNode node, object newValue )
		{
			// Writes the new value to the cache and the cell first, then to the Outlook task, all
			// while outlookHelper events are suspended so the save does not echo back through
			// ItemChange. Editing a delegated task also queues the ownership warning. The task is
			// released and events resumed in finally, even when the save fails.
			TaskListTaskData taskData = (TaskListTaskData) node.Tag;
			string subject = (string) node.GetValue("Subject");

			TaskItem task = null;
			outlookHelper.SuspendEvents();
			try
			{			
				OlTaskOwnership ownership = (OlTaskOwnership) taskData.GetValue(TaskField.Ownership);
				if (ownership == OlTaskOwnership.olDelegatedTask)
				{
					fOwnerAlertSubject = subject;
					ownerAlertTimer.Start();
				}
				taskData.SetValue(node, field, newValue);
				string entryID = (string) taskData.GetValue( TaskField.EntryID );
				bool remove = false;


				switch( field )
				{
					case TaskField.DueDate:
						task = (TaskItem) outlookHelper.GetItemByID( entryID );
						// A null, non-date or NULL_DATE value clears both start and due dates,
						// making the task undated.
						if (newValue == null || !(newValue is DateTime) || ((newValue is DateTime) && (((DateTime) newValue) == OutlookHelper.NULL_DATE)))
						{
							task.StartDate = OutlookHelper.NULL_DATE;
							task.DueDate = OutlookHelper.NULL_DATE;
						}
						else
						{
							// Keeps the start-to-due span: a task that starts two days before its
							// due date still does after the move.
							if (task.StartDate != OutlookHelper.NULL_DATE)
							{
								TimeSpan span = task.DueDate.Subtract(task.StartDate);
								task.StartDate = ((DateTime) newValue).Subtract(span);
							}
							task.DueDate = (DateTime) newValue;
						}
						task.Save();
						// Reads the saved task back, so a move out of the viewed day drops the
						// node after the save.
						if ( this.RemoveIsNecessary(task.StartDate, task.DueDate, task.Complete))
						{
							remove = true;
						}
						break;

					case TaskField.Subject:
						task = (TaskItem) outlookHelper.GetItemByID( entryID );
						task.Subject = (string) newValue;
						task.Save();
						break;

					case TaskField.Categories:
						task = (TaskItem) outlookHelper.GetItemByID( entryID );
						task.Categories = (string) newValue;
						task.Save();
						break;

					// The raw typed text was cached above; if normalising changes it, the cell is
					// rewritten, so typing "a7" ends as "A7".
					case TaskField.PriorityAndRank:
						string oldPriority = (string) newValue;
						string newPriority = this.ValidatePriorityAndRank( oldPriority );
						if (! newPriority.Equals( oldPriority ) )
						{
							taskData.SetValue(node, field, newPriority );
						}
						task = (TaskItem) outlookHelper.GetItemByID( entryID );
						// Priority is stored in a custom user property, and the task's importance
						// is derived from it and written directly as a MAPI property.
						OutlookHelper.SetTextUserProperty( task, MapiFields.Field_QuadeLin_A1, newPriority );
						task.Save();
						OlImportance importance = TaskHelper.GetImportanceFromPriorityAndRank( newPriority );
						outlookHelper.UpdateMAPIProperty( entryID, MapiFields.Field_PR_IMPORTANCE, importance );
						break;


					// Completing a task in the master list, which leaves out completed tasks,
					// removes its node.
					case TaskField.Status:
						OlTaskStatus gestureForTask = (OlTaskStatus) newValue;				
						task = (TaskItem) outlookHelper.GetItemByID( entryID );
						task.Status = gestureForTask;
						if (task.Status == OlTaskStatus.olTaskComplete && !fIncludeCompletedTasks)
						{
							remove = true;
						}
						// Only the cached percent is adjusted: Complete sets 100, Not Started 0,
						// In Progress turns 100 into 75, and Waiting turns 100 into 0.
						switch ((OlTaskStatus)newValue)
						{
							case OlTaskStatus.olTaskComplete:
								taskData.SetValue(node, TaskField.PercentComplete, 100);
								// The completion date is the viewed day for a daily list and today
								// for the master list.
								if (this.fCurrentDate == OutlookHelper.NULL_DATE)
									task.DateCompleted = DateTime.Today;
								else
									task.DateCompleted = fCurrentDate;
								break;
							case OlTaskStatus.olTaskNotStarted:
								taskData.SetValue(node, TaskField.PercentComplete, 0);
								break;
							case OlTaskStatus.olTaskInProgress:
								if ((int)taskData.GetValue( TaskField.PercentComplete) == 100)
									taskData.SetValue(node, TaskField.PercentComplete, 75);
								break;
							case OlTaskStatus.olTaskWaiting:
								if ((int)taskData.GetValue( TaskField.PercentComplete) == 100)
									taskData.SetValue(node, TaskField.PercentComplete, 0);
								break;
						}
						task.Save();
						// The image uses the ownership as Outlook reports it after the save.
						node.SetValue("Status", TaskHelper.StatusImage(gestureForTask, task.Ownership));
						break;

					// A project is stored as three MAPI properties written one by one; choosing a
					// project sets a fresh GUID string in FULLPATH, and clearing it empties both.
					case TaskField.ProjectID:
						if (newValue is Project)
						{
							outlookHelper.UpdateMAPIProperty( entryID, MapiFields.Field_QuadeLin_PROJECTID, ((Project)newValue).ProjectID );
							outlookHelper.UpdateMAPIProperty( entryID, MapiFields.Field_QuadeLin_TYPE, (double) 0); 
							outlookHelper.UpdateMAPIProperty( entryID, MapiFields.Field_QuadeLin_FULLPATH, Guid.NewGuid().ToString() );
						}
						else if (string.Empty == (string)newValue)
						{
							outlookHelper.UpdateMAPIProperty( entryID, MapiFields.Field_QuadeLin_PROJECTID, "" );
							outlookHelper.UpdateMAPIProperty( entryID, MapiFields.Field_QuadeLin_TYPE, (double) 0); 
							outlookHelper.UpdateMAPIProperty( entryID, MapiFields.Field_QuadeLin_FULLPATH, "" );
						}
						break;

				}
				// Removal happens after the save so the node is never dropped for a value that
				// failed to save.
				if (remove)
				{
					TreeListDeleteNode(node);
				}
			}
			catch( Exception exception )
			{
				this.ShowUnhandledException( exception, String.Format("Failed to save task '{0}'", subject ) );
			}
			finally
			{
				if (task != null)
				{
					Connect.CleanlyReleaseComObject(task);
					task = null;
				}
				outlookHelper.ResumeEvents();
			}
		}

		private void treeList_CellValueChanged(object sender, CellValueChangedEventArgs e)
		{
			TaskField field;
			object value = e.Value;
			if ( e.Column == Subject )
				field = TaskField.Subject;
			else if (e.Column == Status)
				field = TaskField.Status;
			else if (e.Column == PriorityAndRank)
				field = TaskField.PriorityAndRank;
			else if (e.Column == Owner)
				field = TaskField.Owner;
			else if (e.Column == DueDate)
			{
				field = TaskField.DueDate;
				// A cleared date cell arrives as null and becomes the no-date sentinel before
				// UpdateItem.
				if (e.Value == null)
					value = OutlookHelper.NULL_DATE;
			}
			else if (e.Column == Categories)
				field = TaskField.Categories;
			else if (e.Column == Project)
				field = TaskField.ProjectID;
			else
				throw new Exception("Unknown column was edited");
			// Status and Owner edits are not saved here: status changes come through gestures, and
			// the Owner column is read-only.
			if (field != TaskField.Owner && field != TaskField.Status)
				UpdateItem( field, e.Node, value );
		}

#endregion // TreeList Commands



		/// <summary>
		/// Copies the tree's current selection into a list, in selection order.
		/// </summary>
		private ArrayList SelectionToArrayList(TreeListMultiSelection selection)
		{
			ArrayList list = new ArrayList();
			foreach (TreeListNode selectedNode in treeList.Selection)
			{
				list.Add( selectedNode );
			}
			return list;
		}
		/// <summary>
		/// Uses reference equality, so only the same node object counts.
		/// </summary>
		private bool IsNodeInList(ArrayList list, TreeListNode node)
		{
			bool found = false;
			foreach (TreeListNode listNode in list)
			{
				if (listNode == node)
				{
					found = true;
				}
			}
			return found;
		}
		/// <summary>
		/// Copies the current selection without duplicates, in selection order; with bHighlight
		/// each of those nodes is added to the selection again.
		/// </summary>
		private ArrayList SelectionFillInGaps(bool bHighlight)
		{
			ArrayList newSelection = new ArrayList();
			foreach (TreeListNode rootNode in treeList.Selection)
			{
				if (!IsNodeInList( newSelection, rootNode ))
				{
					newSelection.Add( rootNode );
				}
			}

			if (bHighlight)
			{
				foreach (TreeListNode fillNode in newSelection)
				{
					treeList.Selection.Add( fillNode );
				}
			}
			return newSelection;
		}



		/// <summary>
		/// Entry IDs of the selected tasks, in selection order, ready for the clipboard or drag
		/// data object.
		/// </summary>
		private string[] CollectEntryIDs(bool bHighlight)
		{
			ArrayList list = new ArrayList();
			ArrayList newSelection = SelectionFillInGaps(bHighlight);
			foreach ( TreeListNode node in newSelection )
			{
				list.Add( (string) ((TaskListTaskData) node.Tag).GetValue(TaskField.EntryID) );
			}
			return (string[]) list.ToArray(typeof(string));
		}

		/// <summary>
		/// Cancels the built-in node drag and starts an OLE drag with the task entry IDs, so other
		/// windows and panels can take the drop. DoDragDrop blocks until the drop ends, which keeps
		/// the drop panels active exactly for its duration.
		/// </summary>
		private void treeList_BeforeDragNode(object sender, BeforeDragNodeEventArgs e)
		{
			e.CanDrag = false;
			string[] entryIDs = CollectEntryIDs(true);
			DataObject obj = OutlookHelper.CreateFCTaskDataObject( entryIDs, this.outlookHelper.StoreID, false);
			HomePageHelper.ActivateDropPanels();
			DoDragDrop(obj, DragDropEffects.All);
			HomePageHelper.DeactivateDropPanels();
		}




		/// <summary>
		/// -1 suppresses the tree's own drag image, since DragHelper draws an insertion line
		/// instead.
		/// </summary>
		private void treeList_CalcNodeDragImageIndex(object sender, DevExpress.XtraTreeList.CalcNodeDragImageIndexEventArgs e)
		{
			e.ImageIndex = -1;
		}

		/// <summary>
		/// Reads the plain and RTF body fields from the source message; for each field the
		/// Instance0 value is copied into Instance1 before the row is written to the destination
		/// with UpdateForce. Both messages are opened for modification and disposed on exit.
		/// </summary>
		private void CopyRichTextBody(string sourceEntryID, string destinationEntryID)
		{
			using (Garviria.Mapi.Message sourceMessage = (Garviria.Mapi.Message) Connect.MessageStore.OpenEntry( OutlookHelper.GetByteEntryID(sourceEntryID), AccessFlags.Modify ))
			{
				using (Garviria.Mapi.Message destMessage = ( Garviria.Mapi.Message ) Connect.MessageStore.OpenEntry( OutlookHelper.GetByteEntryID(destinationEntryID), AccessFlags.Modify ))
				{
					Row messageRow = sourceMessage.GetProps( new ColumnMap( true, new FieldId[]{ Garviria.Mapi.MapiFields.Field_PR_BODY, Garviria.Mapi.MapiFields.FieldBody_Rtf} ) );
					messageRow[ Garviria.Mapi.MapiFields.FieldBody_Rtf, ValueInstance.Instance1 ] = messageRow[ Garviria.Mapi.MapiFields.FieldBody_Rtf, ValueInstance.Instance0 ];
					messageRow[ Garviria.Mapi.MapiFields.Field_PR_BODY, ValueInstance.Instance1 ] = messageRow[ Garviria.Mapi.MapiFields.Field_PR_BODY, ValueInstance.Instance0 ];

					destMessage.UpdateProps( messageRow, SaveChangesFlags.UpdateForce);
				}
			}
		}

		/// <summary>
		/// Copy mode duplicates each task, stamps the copy's sender with the default user and
		/// returns the copies' entry IDs. Move mode returns the same IDs and removes their existing
		/// nodes, so FixUpAfterDragDrop adds each task back exactly once. Events stay suspended
		/// throughout so the many saves do not trigger reloads.
		/// </summary>
		private string[] InsertTaskClipboardData(string [] entryIDs, bool bCopy)
		{
			this.outlookHelper.SuspendEvents();
			ArrayList newIDList = new ArrayList();
			try
			{
				if( bCopy )
				{
					// Loop to copy the tasks
					Hashtable trackOldEntryToNewEntryByID = new Hashtable();
					for( int i = 0; i < entryIDs.Length; ++i)
					{
						TaskItem task = null;
						TaskItem newTask = null;
						try
						{
							task = (TaskItem) outlookHelper.GetItemByID( entryIDs[i] );
							// Each original and copy is released in finally even if a later step
							// fails.
							newTask = (TaskItem) task.Copy();
							newTask.Save();
							outlookHelper.UpdateMAPIProperty(
								newTask.EntryID, MapiFields.Field_PR_SENDER_NAME, OutlookHelper.GetDefaultUser());

							newIDList.Add(newTask.EntryID);
						     
						}
					     finally
					     {
						     if (task != null )
						     {
							     Connect.CleanlyReleaseComObject(task);			// Release each "GetItem task"
							     task = null;
						     }
            				
						     if (newTask != null )
						     {
							     Connect.CleanlyReleaseComObject(newTask);			// Release each "GetItem task"
							     newTask = null;
						     }
            
					     }
					}

					entryIDs = (string[]) newIDList.ToArray(typeof(string));
				}

				// The Task Copy operation doesn't know where to put the item, so
				// reset the selection and focus so that it doesn't try and attack
				// old task list nodes.
				this.treeList.Selection.Clear();
				// Clearing focus and selection keeps later steps from acting on nodes that are
				// about to be removed or re-added.
				treeList.FocusedNode = null;

				if( ! bCopy )
				{
					treeList.BeginUpdate();
					foreach(string entryID in entryIDs )
					{
						TreeListNode triple = FindByEntryID( entryID );
						if (triple  != null)
							TreeListDeleteNode( triple  );
					}
					treeList.EndUpdate();
				}
			}
			catch( Exception exception )
			{
				ShowUnhandledException( exception, "Unable to Copy/Paste Tasks into Task List.");
				if( bCopy )
					entryIDs = (string[]) newIDList.ToArray(typeof(string));
			}
			finally
			{
				this.outlookHelper.ResumeEvents();
			}
			return entryIDs;
		}
		/// <summary>
		/// Creates one task whose subject is the text; on failure the returned array holds the
		/// empty string that CreateCurrentDefaultTask gave back.
		/// </summary>
		private string[] InsertTextClipboardData(string text)
		{
			this.outlookHelper.SuspendEvents();
			ArrayList newIDList = new ArrayList();
			try
			{
				string entryId = CreateCurrentDefaultTask(text);
				newIDList.Add(entryId);
			}
			catch ( Exception exception )
			{
				ShowUnhandledException( exception, "Unable to Copy/Paste Text into Task List." );
			}
			finally
			{
				this.outlookHelper.ResumeEvents();
			}
			return (string[]) newIDList.ToArray(typeof(string));
		}

		// Fix up the TaskList after a drag drop or paste event
		private void FixUpAfterDragDrop(string[] entryIDs, bool bShowMultiSelection, string priorityAndRank)
		{
			// Adds nodes for the given entry IDs and, when a drop position was ranked, rewrites
			// ranks around them. Focus and EndUpdate run in finally so the tree is never left
			// inside BeginUpdate.
			treeList.BeginUpdate();
			TreeListNode newFocus = null;

			// Renumbering happens only for a ranked drop while the tree is sorted first by
			// PriorityAndRank, since rank positions mean nothing under another sort.
			bool doFixUp = priorityAndRank != "" && treeList.GetSortColumn(0) != null && treeList.GetSortColumn(0).FieldName == "PriorityAndRank";
			string baseLetter;
			int baseNumber;
			GetPriorityLetterAndNumber(priorityAndRank, out baseLetter, out baseNumber);
			try
			{
				// New ranks are written to the store before the nodes are built, so the rows
				// fetched below already carry them.
				if (doFixUp)
				{
					AdjustPriorityAndRankForDragDropTasks(entryIDs, baseLetter, baseNumber);
				}
				const int MAX_ENTRYID_FETCH_BUCKET_SIZE = 5;
				ArrayList newNodeList = new ArrayList(entryIDs.Length);
				System.Collections.Stack reverseOrderStack = new System.Collections.Stack();
				// Fetches rows in batches of five IDs per query. With 12 IDs, batches = 11 / 5 + 1
				// = 3: positions 0, 5 and 10 with counts 5, 5 and 2.
				for (int fetchStart = 0, batches = (entryIDs.Length - 1) / MAX_ENTRYID_FETCH_BUCKET_SIZE + 1, batch = 0; batch < batches; batch++ )
				{
					int pos = batch * MAX_ENTRYID_FETCH_BUCKET_SIZE;
					int count = Math.Min( (batch + 1) * MAX_ENTRYID_FETCH_BUCKET_SIZE, entryIDs.Length ) - pos;
					string [] batchEntryIDs = new string[ count ];
					Array.Copy( entryIDs, pos, batchEntryIDs, 0, count );
					Garviria.Data.SqlQueryWithParameters sQWPQuery;
					QueryHelper.GetTaskListWhereEntryIDs(batchEntryIDs, out sQWPQuery);
					RowCollection rows = outlookHelper.GetItems( sQWPQuery );
					// Looping over IDs outside and rows inside adds nodes in the order of
					// entryIDs, not the order the query returns.
					foreach( string id in batchEntryIDs )
					{
						foreach( Garviria.Data.Row row in rows )
						{
							string entryId = OutlookHelper.GetGlobalStringEntryID( row );
							if (id == entryId ) 
							{
								string subject = row.GetField( MapiFields.Field_PR_SUBJECT, "" );
								IxdedorTaskListTrace("Pasting: " + subject, "Outliner");
								TreeListNode newNode = NewNode( row );
								newNodeList.Add( newNode );
								reverseOrderStack.Push(newNode);
							}
						}
					}
				}


				// After all nodes exist, the ranks are compacted to 1, 2, 3 per letter.
				if (doFixUp)
				{
					FixUpPriorityAndRank();
				}

				// The first new node gets focus and selection; with bShowMultiSelection every new
				// node is selected as well.
				if (newNodeList.Count > 0)
					newFocus = (TreeListNode) newNodeList[0];
				treeList.Selection.Clear();
				if (newFocus != null)
					treeList.Selection.Add( newFocus );

				treeList.Selection.Clear();

				if (newFocus != null)
					treeList.Selection.Add( newFocus );
				if( bShowMultiSelection )
				{
					// This inserts the nodes in reverse because the tree does append node.
					for( int i = newNodeList.Count-1; i >= 0; --i)
					{
						TreeListNode newNode = (TreeListNode) newNodeList[i];
						treeList.Selection.Add( newNode );
					}
				}
			}
			catch( Exception exception )
			{
				ShowUnhandledException( exception, "Unable to Copy/Paste Data." );
			}
			finally
			{
				// Runs even after an error; newFocus is null when no node was added.
				treeList.SetFocusedNode(newFocus);
				treeList.EndUpdate();
			}
		}

		// Helper function for Drag Drop operation. If bDrop is true, it will
		// attempt a drag-drop, else it will adjust the insertion line.
	
		DragDropEffects DragHelper(object sender, System.Windows.Forms.DragEventArgs e, bool bDrop)
		{
			// Called on enter, over and drop. It classifies the data, picks Copy or Move, snaps an
			// insertion line to the nearest row boundary, paints the rank the drop would get, and
			// on drop inserts the tasks.
			DragDropEffects rValue = DragDropEffects.Move;
			DragDropType type;

			string [] entryIDs = null;
			// Only task data from this store counts as a Task drag; anything else must be a
			// view-control selection or text, or the drop is refused.
			if (NordeRixSuiteAddIn.HelperClasses.HomePageHelper.GetFCTaskDataObject( e.Data, ref entryIDs, this.outlookHelper.StoreID))
			{
				type = DragDropType.Task;
			}
			else if (NordeRixSuiteAddIn.HelperClasses.HomePageHelper.IsAxViewCtlDragDrop(e))
			{
				type = DragDropType.AxViewCtl;
			}
			else if (e.Data.GetDataPresent( DataFormats.Text))
			{
				type = DragDropType.Text;
			}
			else
			{
				return DragDropEffects.None;
			}

			// Text always copies; otherwise KeyState bit 8, the Ctrl key, chooses Copy when the
			// source allows it, and Move is the default.
			if (type == DragDropType.Text || (((e.KeyState&8) == 8) && ((e.AllowedEffect&DragDropEffects.Copy) == DragDropEffects.Copy )))
			{
				rValue = DragDropEffects.Copy;
			}
			else
			{
				rValue = DragDropEffects.Move;
			}
			TreeList tree = sender as TreeList;

			// Hit-testing half a row above the pointer snaps the line to the nearest boundary.
			// With 16-pixel rows and row 1 spanning 16 to 31, a pointer at 20 tests 12 (row 0,
			// line at its bottom) while a pointer at 28 tests 20 (row 1, line below it).
			int snapVal = tree.ViewInfo.RowHeight / 2;
			Point pointOnTree = tree.PointToClient(new Point(e.X, e.Y));
			Point pointOnTopHalf = tree.PointToClient(new Point(e.X, e.Y - snapVal ));
			Point pointOnBottomHalf = new Point( pointOnTopHalf.X, pointOnTopHalf.Y + tree.ViewInfo.RowHeight);
			TreeListHitInfo hitInfoPointOnTree = tree.CalcHitInfo(pointOnTree);
			TreeListHitInfo hitInfoPointOnTopHalf = tree.CalcHitInfo(pointOnTopHalf);
			TreeListHitInfo hitInfoPointOnBottomHalf = tree.CalcHitInfo(pointOnBottomHalf);

			bool dragTopBelowLastNode = false;
			// The point above lands in empty space only when the pointer is below the last node.
			if (hitInfoPointOnTopHalf.HitInfoType == HitInfoType.LastEmptyRow ||
				hitInfoPointOnTopHalf.HitInfoType == HitInfoType.EmptyRow)
				dragTopBelowLastNode = true;

			Rectangle thickLine = new Rectangle(1, hitInfoPointOnTopHalf.Bounds.Bottom - 2, tree.Width-2, 2);

			int newDragY = thickLine.Bottom;

			bool hitSomething = false;
			// A line is shown only when the pointer itself is over a row or the area just below
			// the last one.
			if (dragTopBelowLastNode || hitInfoPointOnTopHalf.Node != null)
			{
				if (hitInfoPointOnTree.HitInfoType != HitInfoType.EmptyRow)
				{
					hitSomething = true;
				}
			}
			string pathBelow = hitInfoPointOnBottomHalf.Node == null ? "" : (string) ((TaskListTaskData) hitInfoPointOnBottomHalf.Node.Tag).GetValue(TaskField.EntryID);
			string pathOn = hitInfoPointOnTopHalf.Node == null ? "" : (string) ((TaskListTaskData) hitInfoPointOnTopHalf.Node.Tag).GetValue(TaskField.EntryID);
			// Dropping right next to one of the dragged tasks would leave it in place, so no line
			// is shown there.
			if (type == DragDropType.Task)
			{
				foreach (string entryID in entryIDs)
				{
					if (entryID == pathBelow || entryID == pathOn)
					{
						hitSomething = false;
					}
				}
			}
			if (! hitSomething)
			{
				newDragY = NoY;				
			}

            
			// Invalidating only on change erases the previously painted line without flicker while
			// the pointer stays put.
			if ( dragNode != hitInfoPointOnTopHalf.Node || dragTop != dragTopBelowLastNode || dragY != newDragY)
			{
				if (hitInfoPointOnBottomHalf.Node != null)
				{
					string subject = (string) ((TaskListTaskData) hitInfoPointOnBottomHalf.Node.Tag).GetValue(TaskField.Subject);
				}
				if (hitInfoPointOnTopHalf.Node != null)
				{
					string subject = (string) ((TaskListTaskData) hitInfoPointOnTopHalf.Node.Tag).GetValue(TaskField.Subject);
				}
				tree.Invalidate();
				dragNode = hitInfoPointOnTopHalf.Node;
				dragTop = dragTopBelowLastNode;
				dragY = newDragY;
			}

			// Draw the insertion line and the priority it will get
			string priorityAndRank = "";
			// The rank label is painted only when the tree is sorted by PriorityAndRank; it is
			// drawn straight onto the control and disappears at the next repaint.
			if (hitSomething && tree.GetSortColumn(0) != null && tree.GetSortColumn(0).FieldName == "PriorityAndRank")
			{
				bool sameNode = (hitInfoPointOnTree.Node == hitInfoPointOnTopHalf.Node);

				// sameNode means the pointer is in the lower half of its row: over B2's lower half
				// the drop gets B3, over its upper half B2; a drop below the last node shows A1.
				priorityAndRank = dragTopBelowLastNode ? "A1" : CalculateDragDropPriorityAndRank( sameNode, hitInfoPointOnTree.Node );
				using (Graphics grfx = tree.CreateGraphics())
				using (SolidBrush sBrush = new SolidBrush(Color.FromArgb(255,0,0)))
				using (SolidBrush labelBrush = new SolidBrush(Color.FromArgb(150,200,255)))
				using (SolidBrush textBrush = new SolidBrush(Color.FromArgb(0,0,0)))
				using (Font labelFont = new Font( "Microsoft Sans Serif", 8.5f,FontStyle.Regular, GraphicsUnit.Point, ((System.Byte)(0))))
				{
				grfx.FillRectangle( sBrush, thickLine );
				// 17 pixels make room for the vertical scrollbar when more nodes exist than fit.
				int adjust = tree.ViewInfo.VisibleRowCount < tree.VisibleNodesCount ? 17 : 0;	// vertical scrollbar
				grfx.FillRectangle( labelBrush, thickLine.X + thickLine.Width-48-adjust, thickLine.Y-9, 48+adjust, 20);
				grfx.DrawString( priorityAndRank, labelFont, textBrush, thickLine.X + thickLine.Width-48+16-adjust, thickLine.Y-5 );
				}
			}

			// Handle drop!
			if( bDrop )
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
				// On drop, e.Effect still holds what the last DragOver call returned.
				bool bCopy = e.Effect == System.Windows.Forms.DragDropEffects.Copy;
				string[] newEntryIDs = null;
				if( type == DragDropType.Task )
				{
					newEntryIDs = InsertTaskClipboardData( entryIDs, bCopy );
				}
				else if( type == DragDropType.AxViewCtl )
				{
					// Old style outlook interface uses normal clipboard data to do drag drop
					object[] ctlViewCtlSelections = HomePageHelper.GetAxViewCtlDragSelection();

					// Each item from the view control becomes a new task with its subject and
					// body; an item that fails is skipped, and on a move only appointment items
					// are deleted from their source.
					ArrayList idList = new ArrayList();

					foreach( object item in ctlViewCtlSelections )
					{
						try
						{
							string oldEntryID = OutlookHelper.GetOutlookObjectEntryID( item );
							Type publicInterfaceType = OutlookHelper.GetOutlookInvokeType( item );
							PropertyInfo subjectProperty = publicInterfaceType.GetProperty( "Subject" , typeof( String ) ); 
							string subject = (string) subjectProperty.GetValue( item, null );
							string newEntryID = CreateCurrentDefaultTask( subject );
							CopyRichTextBody( oldEntryID, newEntryID );

							idList.Add( newEntryID );
							// If user dropped the item into the outliner, delete it from its original position.
							if (! bCopy && (item is AppointmentItem))
								((AppointmentItem)item).Delete();

						}
						catch
						{
						}
					}
					newEntryIDs = (string[]) idList.ToArray( typeof(string) );
				}
				else if( type == DragDropType.Text )
				{
					// Dropped text becomes the subject of one new task.
					string text = e.Data.GetData( DataFormats.Text ).ToString();
					newEntryIDs = InsertTextClipboardData( text );
				}
				// Fixup the TaskList Control.
				this.FixUpAfterDragDrop( newEntryIDs, true, priorityAndRank );
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;


			}

			return rValue;
		}

		// Turn on drop highlight line and trap dragenter events

		private void treeList_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Resets the remembered line state so the first DragOver always computes and paints
			// it.
			dragY = NoY;
			dragTop = false;
			dragNode = null;
			e.Effect = DragHelper(sender, e, false);		
		}
		// Update drop highlight line
	
		private void treeList_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Recomputes the effect and the insertion line on every move.
			e.Effect = DragHelper(sender, e, false);
		}
		
		// Turn off the tree and perform the drop if need be
	
		private void treeList_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Runs the same calculation as DragOver, this time performing the insertion.
			e.Effect = DragHelper(sender, e, true );
		}
		// Turn off drop highlight line
	
		private void treeList_DragLeave(object sender, System.EventArgs e)
		{
			// Clears the remembered insertion state when the drag leaves the tree.
			dragY = NoY;
			dragTop = false;
			dragNode = null;
		}


		// Determine the allowable clipboard actions

		private bool CanCut()
		{
			// Cut and Copy only need a focused node; OnCut and OnCopy decide between text and task
			// actions.
			return treeList.FocusedNode != null;
		}
		
		private bool CanCopy()
		{
			return treeList.FocusedNode != null;
		}
		/// <summary>
		/// Paste is allowed for task data from this store, or for clipboard text while a cell
		/// editor is open.
		/// </summary>
		private bool CanPaste()
		{
			if (this.CanPasteBranch())
				return true;
			
			System.Windows.Forms.IDataObject dataObj = Clipboard.GetDataObject();
			if (treeList.FocusedNode != null && treeList.ActiveEditor != null  && dataObj != null && dataObj.GetDataPresent(DataFormats.Text))
				return true;
			 
			return false;
		}

		/// <summary>
		/// Needs a text editor with a non-empty selection.
		/// </summary>
		private bool CanDeleteText()
		{
			TextEdit textEdit = GetTextEditIfAny();
			return textEdit != null && textEdit.SelectionLength > 0;
		}
		/// <summary>
		/// True when a node is focused and the clipboard holds task data from this store.
		/// </summary>
		private bool CanPasteBranch()
		{
			string[] entryIDs = null;
			if (treeList.FocusedNode == null)
				return false;
			return NordeRixSuiteAddIn.HelperClasses.HomePageHelper.GetFCTaskDataObject( Clipboard.GetDataObject(), ref entryIDs, this.outlookHelper.StoreID);
		}
	
		/// <summary>
		/// Only a TextEdit editor with an undo step enables Undo.
		/// </summary>
		private bool CanUndo()
		{
			TextEdit textEdit = GetTextEditIfAny();
			return textEdit != null && textEdit.CanUndo;
		}
		/// <summary>
		/// Enabled while some editor text is not yet selected.
		/// </summary>
		private bool CanSelectAll()
		{
			TextEdit textEdit = GetTextEditIfAny();
			return textEdit != null && textEdit.SelectionLength < textEdit.Text.Length;
		}

		// Perform cut,copy,paste,undo when appropriate
	
		private void OnCut()
		{
			// Selected text in the editor is cut as text; otherwise the selected tasks go to the
			// clipboard.
			if (GetTextEditIfAny() is TextEdit && GetTextEditIfAny().SelectionLength > 0)
			{
				TextEdit textedit = GetTextEditIfAny() as TextEdit;
				textedit.Cut();
				return;
			}
			OnAction(new PostEditorAction(OnCutBranch));
		}
		
		/// <summary>
		/// Selected text in the editor is copied as text; otherwise the selected tasks are copied.
		/// </summary>
		private void OnCopy()
		{
			if (GetTextEditIfAny() is TextEdit && GetTextEditIfAny().SelectionLength > 0)
			{
				TextEdit textedit = GetTextEditIfAny() as TextEdit;
				textedit.Copy();
				return;
			}
			OnAction(new PostEditorAction(OnCopyBranch));
		}
		
		// Perform the paste operation
		private void OnPaste()
		{
			// Task data on the clipboard is inserted as tasks, moved or copied according to the
			// flag OnCutBranch or OnCopyBranch stored; otherwise any clipboard text goes into the
			// open editor.
			string [] entryIDs = null;
			bool bCopy = false;
			if (NordeRixSuiteAddIn.HelperClasses.HomePageHelper.GetFCTaskDataObject( Clipboard.GetDataObject(), ref entryIDs, ref bCopy, this.outlookHelper.StoreID))
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
				string[] newEntryIDs = InsertTaskClipboardData( entryIDs, bCopy );
				this.FixUpAfterDragDrop( newEntryIDs, true, "" );
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
			}
			// Otherwise paste the text into the active editor.
			else if (GetTextEditIfAny() is TextEdit)
			{
				TextEdit textedit = GetTextEditIfAny() as TextEdit;
				textedit.Paste();
			}
		}
		/// <summary>
		/// Sends a Delete keystroke to the focused editor, removing its selection.
		/// </summary>
		private void OnDeleteText()
		{
			System.Windows.Forms.SendKeys.SendWait("{DEL}");
		}
		/// <summary>
		/// The cast relies on the menu item being enabled only when CanUndo found a TextEdit.
		/// </summary>
		private void OnUndo()
		{
			TextEdit textedit = (TextEdit) treeList.ActiveEditor;
			textedit.Undo();
		}
		/// <summary>
		/// The cast relies on CanSelectAll having found a TextEdit.
		/// </summary>
		private void OnSelectAll()
		{
			TextEdit textedit = (TextEdit)treeList.ActiveEditor;
			textedit.SelectAll();
		}
		// Cut one item or several to the clipboard
		private void OnCutBranch()
		{
			// The data object is flagged as not a copy, so a later paste moves the tasks; the
			// nodes stay in place until then.
			string[] entryIDs = CollectEntryIDs(true);
			DataObject obj = OutlookHelper.CreateFCTaskDataObject( entryIDs, this.outlookHelper.StoreID, false);
			Clipboard.SetDataObject( obj );
		}
		
		// Copy one item or several
		private void OnCopyBranch()
		{
			// The data object is flagged as a copy, so pasting creates duplicates.
			string[] entryIDs = CollectEntryIDs(true);
			DataObject obj = OutlookHelper.CreateFCTaskDataObject( entryIDs, this.outlookHelper.StoreID, true);
			Clipboard.SetDataObject( obj );
		}


		// Handle right-click popups (on mouse up we know if the popup menu will be raised or not
		private void treeList_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// A right-click posts the editor, keeps an existing multi-selection when the clicked
			// node is already in it, then focuses that node and opens its editor for the context
			// menu.
			if (e.Button == MouseButtons.Right)
			{ 
				treeList.PostEditor();

				Point p = new Point(e.X, e.Y);
				TreeListHitInfo hitInfo = treeList.CalcHitInfo(p);
				if (hitInfo.Node != null)
				{
					bool nodeAlreadySelected = false;
					for (int i = 0; i < treeList.Selection.Count; i++)
					{
						TreeListNode selectionAt = treeList.Selection[i];
						if (selectionAt == hitInfo.Node)
							nodeAlreadySelected = true;
					}
					if (!nodeAlreadySelected)
						treeList.Selection.Clear();
					treeList.SetFocusedNode(hitInfo.Node);
					treeList.Selection.Add( hitInfo.Node );

					treeList.ShowEditor();
				}
			}
			else if (e.Button == MouseButtons.Left)
			{
				Point cursorPos = new Point(e.X, e.Y);
				TreeListHitInfo hitInfo = treeList.CalcHitInfo(cursorPos);
				IxdedorTaskListTrace(hitInfo.HitInfoType.ToString());
				// A left click in the empty area below the rows schedules a new task through the
				// timer.
				if ((hitInfo.Node == null) && (hitInfo.HitInfoType == HitInfoType.EmptyRow))
				{
					treeList.PostEditor();
					creatingNewEntryTimer.Start();
				}

			}
		}

		// Check to see if a subject is empty
		private bool IsEmptySubject( TreeListNode node )
		{
			// While the focused subject cell is being edited, the live editor text is checked,
			// since the cache only updates when the edit is posted; an empty tree always gives
			// false.
			if (node == null || treeList.Nodes == null || treeList.Nodes.Count == 0)
				return false;
			if( node == treeList.FocusedNode && treeList.FocusedColumn == Subject )
			{
				TextEdit textEdit = GetTextEditIfAny();
				if (textEdit != null)
				{
					if (textEdit.Text == null || textEdit.Text.Length == 0)
						return true;
					return false;
				}
			}

			string subject = (string) ((TaskListTaskData) node.Tag).GetValue( TaskField.Subject );
			if (subject == null || subject.Length == 0)
				return true;
			return false;
		}
		/// <summary>
		/// Deletes the task from Outlook as well as from the tree, except while
		/// Connect.QuickPrioritizeOpen is set.
		/// </summary>
		private void RemoveEmptySubject( TreeListNode node )
		{
			if (IsEmptySubject(node) && !NordeRixSuiteAddIn.Connect.QuickPrioritizeOpen)
			{
				DeleteNode(node);
			}

		}

		// Remove the task if it is empty.	
		private void treeList_FocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
		{
			// Leaving a blank new task by moving to another row deletes it.
			RemoveEmptySubject(e.OldNode);
		}

		/// <summary>
		/// Used when the list is empty, so no editor has to be posted first; the editor opens
		/// directly on the new row.
		/// </summary>
		private void AddFirstTask()
		{
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

			TreeListNode newNode = NewNode();
			SetFocusAndSelection(newNode);
			treeList.ShowEditor();

			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

		}
		// Pop up when appropriate; complete the gestures
		private void treeList_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// A plain left click selects only the clicked node; Ctrl or Shift clicks keep the
			// tree's multi-selection behaviour.
			if (e.Button == MouseButtons.Left)
			{
				Point p = new Point(e.X, e.Y);
				TreeListHitInfo hitInfo = treeList.CalcHitInfo(p);
				if (hitInfo.Node != null && Control.ModifierKeys != Keys.Control && Control.ModifierKeys != Keys.Shift)
				{
					SetFocusAndSelection(hitInfo.Node);
				}
				// Clicking the status icon opens the gesture menu at the click point.
				if (hitInfo.Node != null && hitInfo.Column != null && hitInfo.Column == this.Status )
				{
					fGestureMenu.Show(this,p);
				}
			}
		}

	
		// Split a priorityAndRank into its letter and number

		private void GetPriorityLetterAndNumber(string priorityAndRank, out string letter, out int number)
		{
			// Splits priority text into letter and rank: "B12" gives B and 12, "C" gives C and 0,
			// "Ax" gives A and 0 because parsing fails after the letter is set, and null gives ""
			// and 0.
			letter = "";
			number = 0;
			try
			{
				if( priorityAndRank.Length > 0)
				{
					letter = priorityAndRank.Substring(0, 1).ToUpper();
					if( priorityAndRank.Length > 1 )
					{
						number = int.Parse( priorityAndRank.Substring(1) ); 
					}
				}
			}
			catch{}
		}
		/// <summary>
		/// Inverse of GetPriorityLetterAndNumber with the same limits: ("b", 3) gives "B3", ("A",
		/// 0) and ("A", 100) give "A", ("D", 1) gives "".
		/// </summary>
		private string CreatePriorityAndRank(string letter, int number)
		{
			string retString = "";
			letter = letter.ToUpper();
			if (letter == "A" || letter == "B" || letter == "C")
			{
				retString = letter;
				if (number > 0 && number < 100)
				{
					retString += number.ToString();
				}
			}
			return retString;
		}



		// Fire up our own version of the customizeForm
		private void treeList_ShowCustomizationForm(object sender, System.EventArgs e)
		{
			// Retitles the DevExpress customization form and keeps it above other windows.
			treeList.CustomizationForm.Text = "Field Chooser";
			treeList.CustomizationForm.TopMost = true;
			CustomizeCustomizationForm();
		}

		/// <summary>
		/// Covers the form's empty list with a label when every column is visible, and removes the
		/// label once a column is hidden again.
		/// </summary>
		private void CustomizeCustomizationForm()
		{
			bool bAllColumnsInUse = true;
			foreach (TreeListColumn column in treeList.Columns)
			{
				if (column.VisibleIndex == -1)
					bAllColumnsInUse = false;
			}

			if (bAllColumnsInUse)
			{
				if (! treeList.CustomizationForm.Controls.Contains(labelAllColumnsInUse))
				{
					labelAllColumnsInUse = new Label();
					labelAllColumnsInUse.Text = "All columns in use";
					labelAllColumnsInUse.Font = new Font("Microsoft Sans Serif", 10F );
					labelAllColumnsInUse.BackColor = SystemColors.Window;
					labelAllColumnsInUse.Width = treeList.CustomizationForm.DisplayRectangle.Width;
					labelAllColumnsInUse.Height = treeList.CustomizationForm.DisplayRectangle.Height;
					treeList.CustomizationForm.Controls.Add(labelAllColumnsInUse);
				}
				labelAllColumnsInUse.BringToFront();
			}
			else
			{
				if (treeList.CustomizationForm.Controls.Contains(labelAllColumnsInUse))
					treeList.CustomizationForm.Controls.Remove(labelAllColumnsInUse);
			}
		}

		/// <summary>
		/// The owner cell's button assigns the task, posting the editor first and leaving it
		/// closed.
		/// </summary>
		private void buttonEditOwner_ButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
		{
			OnAction(new PostEditorAction(OnAssignTask), false);
		}

		/// <summary>
		/// Delegated or blank tasks get the alternate button editor, which has no ButtonClick
		/// handler, so the assign action cannot start from that cell. Subject cells get the editor
		/// whose text colour matches the painted colour, so opening the editor keeps the colour.
		/// </summary>
		private void treeList_CustomNodeCellEdit(object sender, DevExpress.XtraTreeList.GetCustomNodeCellEditEventArgs e)
		{
			if (e.Column == Owner)
			{
				TaskListTaskData taskData = null;
				if ((taskData = (TaskListTaskData)e.Node.Tag) != null)
				{
					if ((OlTaskOwnership)taskData.GetValue( TaskField.Ownership)  == OlTaskOwnership.olDelegatedTask || IsEmptySubject(e.Node))
					{
						e.RepositoryItem = this.buttonEditAlreadyAssigned;
					}
				}
			}
			if (e.Column == Subject)
			{
				Color fgColor = GetSubjectColor(e.Node);
				if (fgColor == Color.Maroon)
				{
					e.RepositoryItem = this.textEditSubjectMaroon;
				}
				else if (fgColor == Color.DarkBlue)
				{
					e.RepositoryItem = this.textEditSubjectBlue;
				}
				else if (fgColor == Color.DarkGreen)
				{
					e.RepositoryItem = this.textEditSubjectGreen;
				}
				else if (fgColor == Color.Red)
				{
					e.RepositoryItem = this.textEditSubjectRed;
				}
				else if (fgColor == Color.Gray)
				{
					e.RepositoryItem = this.textEditSubjectCompleted;
				}
			}

		}


		private void treeList_LayoutUpdated(object sender, EventArgs e)
		{
			// ensure columns don's widen up
			if (fNotLoadingTaskList &&! fDoingAutoColumnLayoutUpdate)
			{
				// Each forced change is wrapped in the reentrancy flag, since setting a width or
				// position raises LayoutUpdated again; afterwards the layout is saved once the
				// startup delay has passed.
				if (this.Status.Width != 35)
				{
					fDoingAutoColumnLayoutUpdate = true;
					this.Status.Width = 35;
					fDoingAutoColumnLayoutUpdate = false;
				}
				if (Status.VisibleIndex != 0)
				{
					fDoingAutoColumnLayoutUpdate = true;
					Status.VisibleIndex = 0;
					fDoingAutoColumnLayoutUpdate = false;
				}
				if (this.PriorityAndRank.Width != 40)
				{
					fDoingAutoColumnLayoutUpdate = true;
					this.PriorityAndRank.Width = 40;
					fDoingAutoColumnLayoutUpdate = false;
				}
				if (this.PriorityAndRank.VisibleIndex != 1)
				{
					fDoingAutoColumnLayoutUpdate = true;
					this.PriorityAndRank.VisibleIndex = 1;
					fDoingAutoColumnLayoutUpdate = false;
				}
				if (this.DueDate.Width != 85)
				{
					fDoingAutoColumnLayoutUpdate = true;
					this.DueDate.Width = 85;
					fDoingAutoColumnLayoutUpdate = false;
				}
				if (saveTaskListLayoutEnabled)
					treeList.SaveLayoutToRegistry(RegistryHelper.GetDevExpressLayoutKey(m_layoutRegistryString));
			}
		}

		/// <summary>
		/// One-shot: after the first tick, every later layout change is saved.
		/// </summary>
		private void saveTaskListLayoutTimer_Tick(object sender, EventArgs e)
		{
			saveTaskListLayoutTimer.Stop();
			saveTaskListLayoutEnabled = true;
		}

		/// <summary>
		/// 6000 ms must pass before any layout change is written to the registry.
		/// </summary>
		private void DelaySavingTaskListLayoutLong()
		{
			saveTaskListLayoutTimer.Interval = 6000;
			saveTaskListLayoutEnabled = false;
			saveTaskListLayoutTimer.Start();
		}

		/// <summary>
		/// One-shot: stops itself so each Start creates exactly one task.
		/// </summary>
		private void creatingNewEntryTimer_Tick(object sender, System.EventArgs e)
		{
			creatingNewEntryTimer.Stop();

			OnNewTask();
		}

		/// <summary>
		/// Non-text editors such as the picture, date or combo editors give null.
		/// </summary>
		DevExpress.XtraEditors.TextEdit GetTextEditIfAny()
		{
			if (treeList.ActiveEditor is DevExpress.XtraEditors.TextEdit)
				return treeList.ActiveEditor as DevExpress.XtraEditors.TextEdit;
			return null;
		}

		/// <summary>
		/// One-shot: the message box shows once after the save that queued it.
		/// </summary>
		private void ownerAlertTimer_Tick(object sender, System.EventArgs e)
		{
			ownerAlertTimer.Stop();
			MessageBox.Show(this, string.Format("You do not own the '{0}' task. Your changes may be overwritten by the task owner.", fOwnerAlertSubject), "", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		// Used to calculate an insert position for drag drop.

		private string CalculateDragDropPriorityAndRank(bool overBottomHalf, TreeListNode node)
		{
			// The rank the dragged tasks would take at this node: its own rank, or the next one
			// when over its lower half. Unranked rows keep only the letter, and 99 is not raised
			// past 99.
			TaskListTaskData taskData = (TaskListTaskData) node.Tag;
			string priorityAndRank = (string) taskData.GetValue( TaskField.PriorityAndRank );
			string letter;
			int number;
			GetPriorityLetterAndNumber( priorityAndRank, out letter, out number);
			if ( overBottomHalf && number != 0 && number < 99 )
			{
				number++;
			}
			return CreatePriorityAndRank(letter, number);
		}


		// Sort by priority and rank, completed tasks last, then by subject.
		private void treeList_CompareNodeValues(object sender, DevExpress.XtraTreeList.CompareNodeValuesEventArgs e)
		{
			// Ranked tasks sort before unranked ones, letters alphabetically, and equal letters by
			// rank, where rank 0 counts as 100 so "A" sorts after "A99": comparing "A" with "A3"
			// gives 100 - 3 = 97.
			if(e.Column == PriorityAndRank)
			{
				string letter1;
				int number1;
				string priorityAndRank = e.NodeValue1 is string ? (string) e.NodeValue1 : "";
				GetPriorityLetterAndNumber(priorityAndRank, out letter1, out number1);
				string letter2;
				int number2;
				priorityAndRank = e.NodeValue2 is string ? (string) e.NodeValue2 : "";

				GetPriorityLetterAndNumber(priorityAndRank, out letter2, out number2);
				// Use 100 as a bogus number for unranked yet prioritized elements
				// thereby putting the A at the end of the A-list.
				number1 = number1 == 0 ? 100 : number1;
				// This comparison only runs when the PriorityAndRank column is the one being
				// compared; other columns fall through to the completed and subject checks.
				number2 = number2 == 0 ? 100 : number2;
				if (letter1 == "" && letter2 != "")
				{
					e.Result = 1;
				}
				if (letter1 != "" && letter2 == "")
				{
					e.Result = -1;
				}
				if (letter1 != "" && letter2 != "")
				{
					// They're the same letter so rank based on number 
					if (letter1 == letter2)
					{
						e.Result = number1 - number2;						
					}
					else
					{
						e.Result = letter1.CompareTo(letter2);
					}
				}
			}
			// When completed tasks are listed, a completed task is placed against an open one
			// regardless of priority; the sign is chosen by e.SortOrder, with an ascending sort
			// putting a completed Node1 after an open Node2 (result 1).
			if (fIncludeCompletedTasks)
			{
				object value1 = e.Node1.GetValue( "Status" );
				object value2 = e.Node2.GetValue( "Status" );
				ToolbarImages.ImageIndex i1 = value1 is ToolbarImages.ImageIndex ? (ToolbarImages.ImageIndex) value1 : ToolbarImages.ImageIndex.ImgGestureNotComplete;
				ToolbarImages.ImageIndex i2 = value2 is ToolbarImages.ImageIndex ? (ToolbarImages.ImageIndex) value2 : ToolbarImages.ImageIndex.ImgGestureNotComplete;
				if (i1 == ToolbarImages.ImageIndex.ImgGestureComplete && i2 != ToolbarImages.ImageIndex.ImgGestureComplete)
				{
					e.Result = e.SortOrder == SortOrder.Ascending ? 1 : -1;
				}
				else if (i1 != ToolbarImages.ImageIndex.ImgGestureComplete && i2 == ToolbarImages.ImageIndex.ImgGestureComplete)
				{
					e.Result = e.SortOrder == SortOrder.Ascending ? -1 : 1;
				}
			}
			// Remaining ties are broken by subject with a culture-sensitive string compare.
			if (e.Result == 0)
			{
				object value1 = e.Node1.GetValue("Subject");
				object value2 = e.Node2.GetValue("Subject");
				string subject1 = value1 is string ? (string) value1 : "";
				string subject2 = value2 is string ? (string) value2 : "";
				e.Result= subject1.CompareTo(subject2);
			}
		}

		/// <summary>
		/// Status cells paint a centred 16x16 image from the cached image index and skip default
		/// painting. Subject and priority text take the colour from GetSubjectColor, with
		/// strike-through for completed tasks. Notes cells read the task's RTF body on each paint
		/// and draw a right-aligned notepad icon when it has text.
		/// </summary>
		private void treeList_CustomDrawNodeCell(object sender, DevExpress.XtraTreeList.CustomDrawNodeCellEventArgs e)
		{
			if (e.Column == Status)
			{
				ToolbarImages.ImageIndex index = (ToolbarImages.ImageIndex) e.CellValue;
				Bitmap bitmap = (Bitmap) ToolbarImages.SmallImages.Images[(int) index];
				int x = e.Bounds.X + (e.Bounds.Width - 16) / 2;
				int y = e.Bounds.Y + (e.Bounds.Height - 16) / 2;
				e.Graphics.DrawImage( bitmap, x, y, 16, 16 );
				e.Handled = true;
			}
			if (e.Column == Subject || e.Column == PriorityAndRank)
			{
				Color fgColor = GetSubjectColor(e.Node);
				e.Appearance.ForeColor = fgColor;
				e.Appearance.Options.UseForeColor = true;

				if (fgColor == Color.Gray)
				{
					e.Appearance.Font = new Font(e.Appearance.Font, FontStyle.Strikeout);
				}
			}
			if (e.Column == NotesIcon)
			{
				string rtf = OutlookHelper.GetRTFBody( ((TaskListTaskData) e.Node.Tag).GetValue( TaskField.EntryID ) as string );
				if (! IsEmptyRTF(rtf))
				{
					Bitmap bitmap = (Bitmap) ToolbarImages.GetSmallImage( ToolbarImages.ImageIndex.ImgNote );
					int x = e.Bounds.X + e.Bounds.Width - 16;
					int y = e.Bounds.Y + (e.Bounds.Height - 16) / 2;
					e.Graphics.DrawImage( bitmap, x, y, 16, 16 );
				}
			}
		}

		/// <summary>
		/// Completed tasks are grey; otherwise the priority letter picks maroon, dark blue or dark
		/// green, and a due date before today overrides that with red, so "B2" due yesterday is
		/// red. StartsWith is case-sensitive, matching the upper-case letters
		/// ValidatePriorityAndRank stores.
		/// </summary>
		private Color GetSubjectColor(TreeListNode node)
		{
			Color fgColor = SystemColors.WindowText;
			if (node != null && node.Tag != null)
			{
				TaskListTaskData taskData = (TaskListTaskData) node.Tag;
				OlTaskStatus status = (OlTaskStatus) taskData.GetValue( TaskField.Status );
				if (status == OlTaskStatus.olTaskComplete)
				{
					fgColor = Color.Gray;

				}
				else
				{
					string priorityAndRank = (string) taskData.GetValue( TaskField.PriorityAndRank );
					if (priorityAndRank != null)
					{
						if (priorityAndRank.StartsWith("A"))
							fgColor = Color.Maroon;
						else if (priorityAndRank.StartsWith("B"))
							fgColor = Color.DarkBlue;
						else if (priorityAndRank.StartsWith("C"))
							fgColor = Color.DarkGreen;
					}
					DateTime d = (DateTime) taskData.GetValue( TaskField.DueDate );
					if (d != OutlookHelper.NULL_DATE && d < DateTime.Today)
						fgColor = Color.Red;
				}
			}
			return fgColor;
		}

		/// <summary>
		/// Renumbers ranked tasks 1, 2, 3 in current node order, restarting at each letter change
		/// and skipping unranked ones: A3, A7, A, B5, B9 become A1, A2, A, B1, B2. Each new rank
		/// goes through UpdateItem, so every ranked task is saved to Outlook.
		/// </summary>
		private void FixUpPriorityAndRank()
		{
			string thisLetter = "";
			string letter;
			int number, i;
			int newNumber = 1;
			string priorityAndRank;
			TreeListNodes nodes = treeList.Nodes;
			for (i = 0; i < nodes.Count; i++)
			{
				priorityAndRank = (string) nodes[i].GetValue("PriorityAndRank");
				GetPriorityLetterAndNumber(priorityAndRank, out letter, out number);
				if (number != 0)
				{
					if (letter != thisLetter)
					{
						thisLetter = letter;
						newNumber = 1;
					}
					number = newNumber;
					UpdateItem(TaskField.PriorityAndRank, nodes[i], CreatePriorityAndRank(letter, number));
					newNumber++;
				}
			}
		}


		/// <summary>
		/// Writes the dropped tasks' ranks straight to the store and pushes existing tasks of the
		/// same letter at or after the drop rank out of the way. Dropping X and Y at B3 into B1,
		/// B2, B3, B4 gives X = B3 and Y = B4, newNumber = 5 + 2 = 7, so the old B3 and B4 become
		/// B7 and B8; FixUpPriorityAndRank later compacts them to B5 and B6. With no base rank the
		/// dropped tasks get only the letter and every ranked task of that letter is renumbered
		/// from 1.
		/// </summary>
		private void AdjustPriorityAndRankForDragDropTasks(string[] entryIDs, string baseLetter, int baseNumber)
		{
			int newNumber = baseNumber;
			if (baseNumber > 0)
			{
				// Adjust each dragged items to one past the end of the list.
				foreach ( string entryID in entryIDs )
				{
					outlookHelper.UpdateMAPIProperty( entryID, MapiFields.Field_QuadeLin_A1, baseLetter + newNumber.ToString() );
					newNumber++;
				}
				// Assume that the next item in the list will have the highest number
				// in the group.
				newNumber += entryIDs.Length;
			}
			else
			{
				foreach (string entryID in entryIDs)
				{
					outlookHelper.UpdateMAPIProperty( entryID, MapiFields.Field_QuadeLin_A1, baseLetter );
				}
				newNumber = 1;
			}


			// Adjust the nodes that follow the dragged items. These are the nodes that
			// need new numbers.
			TreeListNodes nodes = this.treeList.Nodes;
			string letter;
			int number, i;
			ArrayList draggedIDs = new ArrayList();
			for (i = 0; i < nodes.Count; i++)
			{
				string entryID = (string) ((TaskListTaskData) nodes[i].Tag).GetValue(TaskField.EntryID);
				if (draggedIDs.Contains(entryID) )
				{
					continue;
				}
				draggedIDs.Add(entryID);
				string priorityAndRank = (string) nodes[i].GetValue("PriorityAndRank");
				GetPriorityLetterAndNumber(priorityAndRank, out letter, out number);
				if (letter == baseLetter && number != 0 && number >= baseNumber)
				{
					UpdateItem(TaskField.PriorityAndRank, nodes[i], baseLetter + newNumber.ToString() );
					newNumber++;
				}
			}		
		}

		/// <summary>
		/// New tasks get an empty subject unless text is supplied.
		/// </summary>
		private string CreateCurrentDefaultTask()
		{
			return CreateCurrentDefaultTask("");
		}

		/// <summary>
		/// Start and due are both the viewed date, so master-list tasks are created without dates;
		/// the list's category is applied too. An empty string comes back when creation fails.
		/// </summary>
		private string CreateCurrentDefaultTask(string subject)
		{
			TaskItem task = null;
			string retValue = "";
			try
			{
				task = (TaskItem)outlookHelper.CreateItem("IPM.Task");
				task.Subject = subject;
				task.StartDate = fCurrentDate;
				task.DueDate = fCurrentDate;
				task.Categories = fCategory;
				task.Save();
				retValue = task.EntryID;
			}
			catch( Exception exception )
			{
				this.ShowUnhandledException( exception, "An unexpected error occurred while creating a default current task.");
			}
			finally
			{
				if (task != null)
				{
					Connect.CleanlyReleaseComObject(task);
					task = null;
				}
			}

			return retValue;
		}



		// Refresh the field chooser when a column changes
		private void treeList_ColumnChanged(object sender, DevExpress.XtraTreeList.ColumnChangedEventArgs e)
		{
			// Keeps the "All columns in use" overlay in step while the field chooser is open.
			if (treeList.CustomizationForm != null)
				CustomizeCustomizationForm();
		}

		/// <summary>
		/// Grey text marks the prompt state; entering the box clears the prompt so the user types
		/// into an empty box.
		/// </summary>
		private void textBox1_Enter(object sender, System.EventArgs e)
		{
			if (textBox1.ForeColor == SystemColors.GrayText)
			{
				textBox1.Text = "";
				textBox1.ForeColor = SystemColors.WindowText;

			}
		}

		/// <summary>
		/// Prompts shown in the quick-add box for daily and master lists.
		/// </summary>
		private const string NEW_DAILY_TASK_TEXT = "Click here to add a new Daily Task";
		private const string NEW_MASTER_TASK_TEXT = "Click here to add a new Master Task";
		/// <summary>
		/// Leaving the box empty restores the prompt.
		/// </summary>
		private void textBox1_Leave(object sender, System.EventArgs e)
		{
			if (textBox1.Text.Length == 0)
			{
				PrepareTextBoxToPrompt();
			}
		}

		/// <summary>
		/// The grey colour set here is what textBox1_Enter and LoadTaskList test to recognise the
		/// prompt.
		/// </summary>
		private void PrepareTextBoxToPrompt()
		{
			if (IsDaily())
				textBox1.Text = NEW_DAILY_TASK_TEXT;
			else
				textBox1.Text = NEW_MASTER_TASK_TEXT;
			textBox1.ForeColor = SystemColors.GrayText;
		}


		/// <summary>
		/// Any project add, change or delete reloads the list so project names and the combo stay
		/// current.
		/// </summary>
		private void fProjectList_ListChanged()
		{
			this.LoadTaskList();
		}



		/// <summary>
		/// Opens the selected tasks, reporting rather than throwing any failure.
		/// </summary>
		private void ShowInspector()
		{
			try
			{
				this.OnOpenTask();
			}
			catch( Exception exception )
			{
				this.ShowUnhandledException( exception, "An unexpected error occurred while displaying the project item.");
			}
		}

		/// <summary>
		/// A click shortly after the subject editor gained focus counts as a double click and opens
		/// the task.
		/// </summary>
		private void textEditSubject_Click(object sender, System.EventArgs e)
		{
			int doubleClickTime = System.Windows.Forms.SystemInformation.DoubleClickTime;
			if (fFirstClick + new TimeSpan(0, 0, 0, 0, doubleClickTime) > DateTime.Now)
			{
				ShowInspector();
			}
		}

		/// <summary>
		/// A real double click in the subject editor opens the task.
		/// </summary>
		private void textEditSubject_DoubleClick(object sender, System.EventArgs e)
		{
			ShowInspector();
		}

		/// <summary>
		/// Writes the subject straight to the store through UpdateMAPIProperty on every change of
		/// the editor text, so the stored subject follows typing before the edit is posted.
		/// </summary>
		private void textEditSubject_EditValueChanged(object sender, EventArgs e)
		{
			if (treeList != null)
			{
				TreeListNode node = treeList.FocusedNode;
				if (node != null && treeList.ActiveEditor != null && node.Tag != null && node.Tag is TaskListTaskData)
				{
					outlookHelper.UpdateMAPIProperty((string) ((TaskListTaskData) node.Tag).GetValue(TaskField.EntryID), MapiFields.Field_PR_SUBJECT, treeList.ActiveEditor.Text );
				}						
			}
		}

		/// <summary>
		/// Marks the time used by textEditSubject_Click to spot a quick second click.
		/// </summary>
		private void textEditSubject_Enter(object sender, EventArgs e)
		{
			fFirstClick = DateTime.Now;
		}

		/// <summary>
		/// Enter in the quick-add box creates a task with the typed subject, the viewed date and
		/// the list's category, appends its node without reloading, and clears the box. Enter is
		/// always marked handled, even with empty text, and errors are reported rather than thrown.
		/// </summary>
		private void textBox1_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				try
				{
					string subject = textBox1.Text;
					if (subject.Length > 0)
					{
						string strEntryID = CreateCurrentDefaultTask(subject);
						DateTime newDate = fCurrentDate;

						TreeListNode newNode = TreeListAppendNode(subject, "", newDate, 0, strEntryID, OlTaskStatus.olTaskNotStarted, OlTaskOwnership.olNewTask, OutlookHelper.GetDefaultUser(), fCategory, "", MakeEditDate(newDate));

						SetFocusAndSelection(newNode);
						textBox1.Text = "";
					}
					e.Handled = true;
				}
				catch( Exception exception)
				{
					ShowUnhandledException(exception, "An error occured while attempting to create the new task");
				}
			}

		}
	}
}
