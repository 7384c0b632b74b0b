/*
 * Writes outline edits back to the stored tasks and rebuilds task branches when they are dragged,
 * copied or moved. A cell edit is mapped to a task field and passed to UpdateItem. UpdateItem
 * updates the node's cached data first, then the stored item or its MAPI properties, and carries
 * date, duration and progress changes up to parent nodes, sometimes by calling itself for a
 * dependent field. Dragging widens the selection to whole branches, sorts it, and puts the entry
 * IDs in a drag data object. InsertClipboardData takes such IDs, may duplicate the items with
 * fresh path identifiers, and re-creates the nodes under a parent stack so the branch shape
 * survives. Store events are suspended around each write and resumed in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

using DevExpress.XtraTreeList;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Nodes.Operations;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraEditors.Controls;
using DevExpress.Data;
using DevExpress.XtraTreeList.Localization;
using DevExpress.Utils;
using Outlook = Microsoft.Office.Interop.Outlook;

using Garviria.OnCourse;
using Garviria.Data;
using Garviria.Common;
using Garviria.Mapi;

using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;


using OLXLib;
using NordeRixSuiteForms.Outliner;

namespace NordeRixSuiteForms.Outliner
{
	public partial class IxdedorProject : System.Windows.Forms.UserControl, Garviria.Common.ICommandTarget
	{
		/// <summary>
		/// Saves one edited field of a node: the node's ProjectTaskData is set through SetValue,
		/// then the matching stored task or MAPI property is written. Each case that opens the task
		/// stores it in outlookItem so the finally block releases it; recursive calls for dependent
		/// fields open and release their own copy. Exceptions go to ShowUnhandledException with the
		/// task subject and are not rethrown here.
		/// </summary>
		private void UpdateItem(TaskField field, TreeListNode node, object newValue)
		{
			ProjectTaskData data = (ProjectTaskData)node.Tag;
			string subject = (string)node.GetValue("Outline");
			Outlook.TaskItem outlookItem = null;
			TaskChangedOutsideOfProjectsDelegate r = TaskChangedOutsideOfProjects;
			// Paired with ResumeEvents in the finally block, and this also happens inside each
			// recursive call made below.
			outlookHelper.SuspendEvents();
			try
			{
				string entryId = (string)data.GetValue(TaskField.EntryID);
				Outlook.OlTaskOwnership ownership = (Outlook.OlTaskOwnership)data.GetValue(TaskField.Ownership);
				// The ownership cached on the node is only a first filter for fields where
				// IsTreeRelatedField is false; the live item's ownership decides whether to alert.
				if (ownership == Outlook.OlTaskOwnership.olDelegatedTask && !IsTreeRelatedField(field))
				{
					bool alert = false;
					outlookItem = (Outlook.TaskItem)outlookHelper.GetItemByID(entryId);
					if (outlookItem.Ownership == Outlook.OlTaskOwnership.olDelegatedTask)
					{
						alert = true;
					}
					if (outlookItem != null)
					{
						Connect.CleanlyReleaseComObject(outlookItem);
						outlookItem = null;
					}
					// Stopping and restarting the timer means a burst of edits to delegated tasks
					// raises one alert, carrying the subject of the latest edit.
					if (alert)
					{
						fOwnerAlertSubject = subject;
						ownerAlertTimer.Stop();
						ownerAlertTimer.Start();
					}
				}
				OutlookHelper.OutlinerType type = (OutlookHelper.OutlinerType)data.GetValue(TaskField.Type);
				// The cached value is written before the store, so the node shows the edit even
				// when the save below throws.
				data.SetValue(node, field, newValue);
				switch (field)
				{
					case TaskField.StartDate:
					{
						outlookItem = (Outlook.TaskItem)outlookHelper.GetItemByID(entryId);
						DateTime oldDueDate = outlookItem.DueDate;
						// A null or text value means the date cell was cleared and becomes
						// NULL_DATE; any other value is cast to DateTime.
						DateTime newStartDate = newValue == null || newValue is string ? OutlookHelper.NULL_DATE : newValue != null ? (DateTime)newValue : OutlookHelper.NULL_DATE;
						// Nothing is saved or cascaded when the date is unchanged, and this is
						// what ends the mutual recursion between the StartDate and DueDate cases.
						if (outlookItem.StartDate != newStartDate)
						{
							outlookItem.StartDate = newStartDate;
							outlookItem.Save();
							UpdateStartDate(node.ParentNode);
							// If the save moved the stored due date, the DueDate case runs for the
							// new value so the node and its parents follow it.
							if (oldDueDate != outlookItem.DueDate)
							{
								UpdateItem(TaskField.DueDate, node, outlookItem.DueDate);
							}
							UpdateDueDate(node.ParentNode);
							// Duration is recomputed from the dates the store kept, not from the
							// edited value.
							decimal oldDuration = (decimal)node["Duration"];
							decimal newDuration = TaskHelper.CalculateDuration(outlookItem.StartDate, outlookItem.DueDate);
							if (newDuration != oldDuration)
							{
								node.SetValue("Duration", TaskHelper.CalculateDuration(outlookItem.StartDate, outlookItem.DueDate));
							}
						}
					}
						break;
					case TaskField.DueDate:
					{
						outlookItem = (Outlook.TaskItem)outlookHelper.GetItemByID(entryId);
						DateTime newDueDate = newValue == null || newValue is string ? OutlookHelper.NULL_DATE : newValue != null ? (DateTime)newValue : OutlookHelper.NULL_DATE;
						// Same pattern as StartDate with the roles swapped: a start date shifted
						// by the save is pushed back through the StartDate case.
						if (outlookItem.DueDate != newDueDate)
						{
							DateTime oldStartDate = outlookItem.StartDate;
							outlookItem.DueDate = newDueDate;
							outlookItem.Save();
							UpdateDueDate(node.ParentNode);
							if (oldStartDate != outlookItem.StartDate)
							{
								UpdateItem(TaskField.StartDate, node, outlookItem.StartDate);
							}
							UpdateStartDate(node.ParentNode);
							decimal oldDuration = (decimal)node["Duration"];
							decimal newDuration = TaskHelper.CalculateDuration(outlookItem.StartDate, outlookItem.DueDate);
							if (newDuration != oldDuration)
							{
								node.SetValue("Duration", TaskHelper.CalculateDuration(outlookItem.StartDate, outlookItem.DueDate));
							}
						}
					}
						break;
					case TaskField.Duration:
					{
						outlookItem = (Outlook.TaskItem)outlookHelper.GetItemByID(entryId);
						decimal oldDuration = TaskHelper.CalculateDuration(outlookItem.StartDate, outlookItem.DueDate);
						decimal newDuration = (decimal)newValue;
						// Only a changed, positive duration is applied; zero or negative values
						// are ignored.
						if (newDuration != oldDuration && newDuration > 0)
						{
							// Duration is applied by moving the due date, and the DueDate case
							// then updates the column: a duration of N days ends N-1 days after
							// the start, so 3 from a start on the 10th gives a due date of the
							// 12th.
							UpdateItem(TaskField.DueDate, node, outlookItem.StartDate.AddDays((double)newDuration-1));
						}
					}						
						break;
					case TaskField.Subject:
						outlookItem = (Outlook.TaskItem)outlookHelper.GetItemByID(entryId);
						outlookItem.Subject = (string)newValue;
						outlookItem.Save();
						break;
					case TaskField.Categories:
						outlookItem = (Outlook.TaskItem)outlookHelper.GetItemByID(entryId);
						outlookItem.Categories = (string)newValue;
						outlookItem.Save();
						break;
					case TaskField.PriorityAndRank:
					{
						// The text is normalised by ValidatePriorityAndRank; if that changed it,
						// the node is rewritten so the cell shows what will be stored.
						string fixedValue = ValidatePriorityAndRank((string)newValue);
						if (fixedValue.Equals((string)newValue) == false)
						{
							data.SetValue(node, field, fixedValue);
						}
						outlookItem = (Outlook.TaskItem)outlookHelper.GetItemByID(entryId);
						OutlookHelper.SetTextUserProperty(outlookItem, MapiFields.Field_QuadeLin_A1, fixedValue);
						outlookItem.Save();
						// Importance is derived from the saved priority-and-rank text and written
						// directly as a MAPI property after the item save.
						Outlook.OlImportance oli = TaskHelper.GetImportanceFromPriorityAndRank(fixedValue);
						outlookHelper.UpdateMAPIProperty(entryId, MapiFields.Field_PR_IMPORTANCE, oli);
					}
						break;
					case TaskField.Flag:
					{
						outlookItem = (Outlook.TaskItem)outlookHelper.GetItemByID(entryId);
						// A missing flag property reads as 0. The item is opened only to read the
						// current flag; a changed flag is written as a double through MAPI, with
						// no item save.
						TaskHelper.FlagType currentFlag = (TaskHelper.FlagType)OutlookHelper.GetIntUserProperty(outlookItem, MapiFields.Field_QuadeLin_FLAG, 0);
						TaskHelper.FlagType newFlag = (TaskHelper.FlagType)newValue;
						if (newFlag != currentFlag)
						{
							data.SetValue(node, TaskField.Flag, newFlag);
							outlookHelper.UpdateMAPIProperty(entryId, MapiFields.Field_QuadeLin_FLAG, (double)(int)newFlag);
						}
					}
						break;
					case TaskField.PercentComplete:
					{
						int newPercentComplete = (int)newValue;
						outlookItem = (Outlook.TaskItem)outlookHelper.GetItemByID(entryId);
						int oldPercentComplete = outlookItem.PercentComplete;
						if (oldPercentComplete != newPercentComplete)
						{
							outlookItem.PercentComplete = newPercentComplete;
							outlookItem.Save();
							// Status follows progress on the node data only, because the Status
							// case is not run: 100 means complete; otherwise Waiting and Deferred
							// are kept, 0 means not started, and anything else means in progress.
							if (newPercentComplete == 100)
							{
								data.SetValue(node, TaskField.Status, Outlook.OlTaskStatus.olTaskComplete);
							}
							else
							{
								// This reads the stored item's status after the progress save.
								if (outlookItem.Status != Outlook.OlTaskStatus.olTaskWaiting && outlookItem.Status != Outlook.OlTaskStatus.olTaskDeferred)
								{
									if (newPercentComplete == 0)
									{
										data.SetValue(node, TaskField.Status, Outlook.OlTaskStatus.olTaskNotStarted);
									}
									else
									{
										data.SetValue(node, TaskField.Status, Outlook.OlTaskStatus.olTaskInProgress);
									}
								}
							}
							// Parent progress is recomputed so the roll-up includes this change.
							UpdatePercentComplete(node.ParentNode);
						}
					}
						break;
					case TaskField.Status:
					{
						outlookItem = (Outlook.TaskItem)outlookHelper.GetItemByID(entryId);
						outlookItem.Status = (Outlook.OlTaskStatus)newValue;
						// The current percentage comes from the node data, not from the stored
						// item.
						int curPercent = (int)data.GetValue(TaskField.PercentComplete);
						int newPercent = curPercent;
						// Maps the status back onto progress: Complete forces 100 and Not Started
						// forces 0; In Progress from 100 drops to 75 and Waiting from 100 drops to
						// 0; other statuses keep the percentage. Example: setting a finished task
						// to In Progress gives 75.
						switch ((Outlook.OlTaskStatus)newValue)
						{
							case Outlook.OlTaskStatus.olTaskComplete:
								newPercent = 100;
								break;
							case Outlook.OlTaskStatus.olTaskNotStarted:
								newPercent = 0;
								break;
							case Outlook.OlTaskStatus.olTaskInProgress:
								if (curPercent == 100)
									newPercent = 75;
								break;
							case Outlook.OlTaskStatus.olTaskWaiting:
								if (curPercent == 100)
									newPercent = 0;
								break;
						}
						if (newPercent != curPercent)
						{
							outlookItem.PercentComplete = newPercent;
							data.SetValue(node, TaskField.PercentComplete, newPercent);
							if (r != null)
								r(entryId);
						}
						// Saved once, after the status and any progress change are both set on the
						// item.
						outlookItem.Save();
						if (node.ParentNode != null)
						{
							UpdatePercentComplete(node.ParentNode);
						}
					}
						break;
					case TaskField.Type:
						OutlookHelper.OutlinerType oType = (OutlookHelper.OutlinerType)newValue;
						// Stake and Outline types get the summary message class and all other
						// types get the plain task class; the type number and the class go out in
						// one MAPI update.
						if (oType == OutlookHelper.OutlinerType.FCHeading || oType == OutlookHelper.OutlinerType.FCGauge)
						{
							outlookHelper.UpdateMAPIProperties(entryId, MapiFields.Field_QuadeLin_TYPE, (double)(int)oType, MapiFields.Field_PR_MESSAGE_CLASS, "IPM.Task.FCSummary");
						}
						else
						{
							outlookHelper.UpdateMAPIProperties(entryId, MapiFields.Field_QuadeLin_TYPE, (double)(int)oType, MapiFields.Field_PR_MESSAGE_CLASS, "IPM.Task");
						}
						// A node that becomes an Outline has its own progress recomputed, not its
						// parent's.
						if (oType == OutlookHelper.OutlinerType.FCGauge)
						{
							UpdatePercentComplete(node);						
						}
						break;
					// Path and sort key are written only as MAPI properties; the node data was
					// already set before the switch.
					case TaskField.FullPath:
						outlookHelper.UpdateMAPIProperty(entryId, MapiFields.Field_QuadeLin_FULLPATH, (string)newValue);
						break;
					case TaskField.SortKey:
						outlookHelper.UpdateMAPIProperty(entryId, MapiFields.Field_QuadeLin_SEQUENCE, (string)newValue);
						break;
					// Expanded state is kept in this control's tracker, keyed by MyID
					// and saved at once, instead of on the task.
					case TaskField.Expanded:
					{
						string myId = (string)data.GetValue(TaskField.MyID);
						fExpandedStateTracker[myId] = (bool)newValue;
						fExpandedStateTracker.Save();
					}
						break;
				}
			}
			catch (Exception exc)
			{
				ShowUnhandledException(exc, string.Format("Failed to save task '{0}'", subject));
			}
			finally
			{
				if (outlookItem != null)
				{
					Connect.CleanlyReleaseComObject(outlookItem);
					outlookItem = null;
				}
				outlookHelper.ResumeEvents();
			}
		}

		private void treeList_CellValueChanged(object sender, CellValueChangedEventArgs e)
		{

			// Maps the edited column to a task field; any column not listed throws.
			TaskField field = TaskField.Nothing;
			object value = e.Value;
			if (e.Column == Outline)
			{
				field = TaskField.Subject;
			}
			else if (e.Column == PriorityAndRank)
			{
				field = TaskField.PriorityAndRank;
			}
			else if (e.Column == Flag)
			{
				field = TaskField.Flag;
			}
			else if (e.Column == Owner)
			{
				field = TaskField.Owner;
			}
			else if (e.Column == StartDate)
			{
				field = TaskField.StartDate;
				// Cleared date cells become NULL_DATE before UpdateItem sees them.
				if (e.Value == null || e.Value is string)
					value = OutlookHelper.NULL_DATE;
			}
			else if (e.Column == DueDate)
			{
				field = TaskField.DueDate;
				if (e.Value == null || e.Value is string)
					value = OutlookHelper.NULL_DATE;
			}
			else if (e.Column == Duration)
			{
				field = TaskField.Duration;
			}
			else if (e.Column == Categories)
			{
				field = TaskField.Categories;
			}
			else
			{
				throw new Exception("Unknown column was edited");
			}
			// Owner is recognised as a column but never saved from a cell edit.
			if (field != TaskField.Owner)
			{
				UpdateItem(field, e.Node, value);
			}
		}

		private ArrayList SelectionToArrayList(TreeListMultiSelection selection)
		{
			ArrayList selectionList = new ArrayList();
			foreach (TreeListNode node in treeList.Selection)
			{
				selectionList.Add(node);
			}
			return selectionList;
		}

		/// <summary>
		/// Flattens the whole outline depth-first, top nodes in order, each node followed by its
		/// descendants.
		/// </summary>
		private ArrayList EntireProjectToArrayList()
		{
			ArrayList projectList = new ArrayList();
			foreach (TreeListNode topNode in treeList.Nodes)
			{
				ArrayList list = NodeToArrayList(topNode);
				foreach (object o in list)
				{
					projectList.Add(o);
				}
			}
			return projectList;
		}

		/// <summary>
		/// Returns the node followed by all its descendants in pre-order, recursing once per child.
		/// </summary>
		private ArrayList NodeToArrayList(TreeListNode node)
		{
			ArrayList nodeList = new ArrayList();
			nodeList.Add(node);
			foreach (TreeListNode n in node.Nodes)
			{
				ArrayList list = NodeToArrayList(n);
				foreach (object o in list)
				{
					nodeList.Add(o);
				}
			}
			return nodeList;
		}

		/// <summary>
		/// Compares references and scans the whole list even after a match.
		/// </summary>
		private bool IsNodeInList(ArrayList list, TreeListNode node)
		{
			bool found = false;
			foreach (TreeListNode n in list)
			{
				if (n == node)
				{
					found = true;
				}
			}
			return found;
		}

		/// <summary>
		/// Builds the drag set from the selection plus every descendant of each selected node, so
		/// whole branches move. TreeListOpSelectionFillInGaps is given selectedItems and is run
		/// over each node's children. Selected nodes already in the list are not added twice.
		/// </summary>
		private ArrayList SelectionFillInGaps(bool bHighlight)
		{
			ArrayList selectedItems = new ArrayList();
			TreeListOpSelectionFillInGaps findLocation = new TreeListOpSelectionFillInGaps(this, selectedItems);
			foreach (TreeListNode node in treeList.Selection)
			{
				if (IsNodeInList(selectedItems, node) == false)
					selectedItems.Add(node);
				treeList.NodesIterator.DoLocalOperation(findLocation, node.Nodes);
			}
			// With bHighlight set, the added descendants are also selected in the grid, so the
			// user sees the full branch being dragged.
			if (bHighlight)
			{
				foreach (TreeListNode node in selectedItems)
				{
					treeList.Selection.Add(node);
				}
			}
			// InsertClipboardData's parent stack needs each parent to come before its children,
			// and this sort is what supplies that order.
			IComparer comparer = new CompareNodesInSortOrder();
			selectedItems.Sort(comparer);
			return selectedItems;
		}

		/// <summary>
		/// Entry IDs come in the same order as the filled-in, sorted selection.
		/// </summary>
		private string[] CollectEntryIDs(bool bHighlight)
		{
			ArrayList entryIDs = new ArrayList();
            ArrayList selectedItems = SelectionFillInGaps(bHighlight);
			foreach (TreeListNode node in selectedItems)
			{
				ProjectTaskData data = (ProjectTaskData)node.Tag;
				entryIDs.Add((string)data.GetValue(TaskField.EntryID));
			}
			return (string[])entryIDs.ToArray(typeof(string));
		}

		private void treeList_BeforeDragNode(object sender, BeforeDragNodeEventArgs e)
		{
			// The tree's built-in node drag is cancelled. The whole branches are dragged instead,
			// as a data object holding their entry IDs and the store ID. DoDragDrop does not
			// return until the drop ends.
			e.CanDrag = false;
			string[] entryIDs = CollectEntryIDs(true);
			DataObject dataObject = OutlookHelper.CreateFCTaskDataObject(entryIDs, outlookHelper.StoreID, false);
			DoDragDrop(dataObject, DragDropEffects.All);
		}

		private void treeList_CalcNodeDragImageIndex(object sender, CalcNodeDragImageIndexEventArgs e)
		{
			e.ImageIndex = -1;
		}

		/// <summary>
		/// Follows the last child down each level to find the node shown last under ancestor, or in
		/// the whole tree when ancestor is null. Returns ancestor itself, or null for an empty
		/// tree, when there are no children.
		/// </summary>
		private TreeListNode GetLastDescendent(TreeListNode ancestor)
		{
			TreeListNodes nodes = null;
			if (ancestor == null)
			{
				nodes = treeList.Nodes;
			}
			else
			{
				nodes = ancestor.Nodes;
			}
			TreeListNode lastDescendent = ancestor;
			while (nodes.Count > 0)
			{
				lastDescendent = nodes[nodes.Count-1];
				nodes = nodes[nodes.Count-1].Nodes;
			}
			return lastDescendent;
		}

		/// <summary>
		/// Places tasks given by entry ID under baseNode, before nextNode or at the end when
		/// nextNode is null. With bCopy the stored items are duplicated first; otherwise their
		/// existing nodes are removed and re-created at the new place. Each item gets a sort key
		/// between its neighbours and a FullPath built from its new parent.
		/// </summary>
		private void InsertClipboardData(string[] entryIDs, bool bCopy, TreeListNode baseNode, TreeListNode nextNode, bool bShowMultiSelection)
		{
			outlookHelper.SuspendEvents();
			treeList.BeginUpdate();
			bool bUpdating = true;
			TreeListNode topNode = null;

			try
			{
				Cursor.Current = Cursors.WaitCursor;
				ArrayList nodes = new ArrayList(entryIDs.Length);

				if (bCopy)
				{
					// guidMapper maps each original path segment to a new GUID. A copied child
					// whose path holds a copied parent's ID then points at the parent's copy:
					// copying A and A.B gives X for A, then A.B becomes X.Y.
					Hashtable guidMapper = new Hashtable();
					ArrayList newEntryIDs = new ArrayList();
					foreach (string entryID in entryIDs)
					{
						Outlook.TaskItem originalTask = null;
						Outlook.TaskItem outlookItem = null;
						try
						{
							originalTask = (Outlook.TaskItem)outlookHelper.GetItemByID(entryID);
							outlookItem = (Outlook.TaskItem)originalTask.Copy();
							string oldFullPath = OutlookHelper.GetTextUserProperty(outlookItem, MapiFields.Field_QuadeLin_FULLPATH,"");
							// The last path segment is the item's own ID.
							string[] oldSubpaths = oldFullPath.Split(new char[] { '.' });
							guidMapper.Add(oldSubpaths[oldSubpaths.Length-1], Guid.NewGuid().ToString());
							string endNodeNewGuid = (string)guidMapper[oldSubpaths[oldSubpaths.Length-1]];
							oldSubpaths[oldSubpaths.Length-1] = endNodeNewGuid;
							string newFullPath = "";
							for (int i = 0; i < oldSubpaths.Length; i++)
							{
								if (i != 0)
									newFullPath += ".";
								if (guidMapper.ContainsKey(oldSubpaths[i]))
								{
									newFullPath += (string)guidMapper[oldSubpaths[i]];
								}
								else
								{
									newFullPath += oldSubpaths[i];
								}
							}
							// A new path longer than 2048 characters returns from the method and
							// skips the remaining items.
							if (newFullPath.Length > 2048)
							{
								return;
							}
							OutlookHelper.SetTextUserProperty(outlookItem, MapiFields.Field_QuadeLin_FULLPATH, newFullPath);
							outlookItem.Save();
							newEntryIDs.Add(outlookItem.EntryID);
						}
						finally
						{
							if (originalTask != null)
							{
								Connect.CleanlyReleaseComObject(originalTask);
								originalTask = null;
							}
							if (outlookItem != null)
							{
								Connect.CleanlyReleaseComObject(outlookItem);
								outlookItem = null;
							}
						}
					}
					// From here on, the copies are placed instead of the originals.
					entryIDs = (string[])newEntryIDs.ToArray(typeof(string));
				}
				string sortKey = "";
				string nextSortKey = "";
				// sortKey starts as the key of the node the find operation reports before
				// nextNode, and nextSortKey as nextNode's key. Without nextNode the items go after
				// the last displayed node and nextSortKey stays empty.
				if (nextNode != null)
				{
					ProjectTaskData nextItem = (ProjectTaskData)nextNode.Tag;
					TreeListOperationFindLocation findLocation = new TreeListOperationFindLocation(TaskField.MyID, (string)nextItem.GetValue(TaskField.MyID));
					treeList.NodesIterator.DoOperation(findLocation);
					if (findLocation.PrevNode != null)
					{
						sortKey = (string)((ProjectTaskData)findLocation.PrevNode.Tag).GetValue(TaskField.SortKey);
					}
					nextSortKey = (string)nextItem.GetValue(TaskField.SortKey);
				}
				else
				{
					TreeListNode lastNode = GetLastDescendent(null);
					if (lastNode != null)
					{
						sortKey = (string)((ProjectTaskData)lastNode.Tag).GetValue(TaskField.SortKey);
					}
				}

				// For a move, the old nodes are deleted before new ones are built; otherwise
				// FindEntryID could return a new node with the same entry ID.
				if (!bCopy)
				{
					foreach (string entryID in entryIDs)
					{
						TreeListNode removeThis = FindEntryID(entryID);
						if (removeThis != null)
						{
							TreeListDeleteNode(removeThis);
						}
					}
				}

				Stack stack = new Stack();
				// Entry IDs are queried five at a time in (n-1)/5+1 batches, so 12 IDs give
				// queries of 5, 5 and 2.
				int maxQueriesNum = (entryIDs.Length-1)/5 + 1;
				SqlQueryWithParameters sqlQuery = new SqlQueryWithParameters();
				for (int i = 0; i < maxQueriesNum; i++)
				{
					int lowOffset = i*5;
					int length = Math.Min((i+1)*5, entryIDs.Length)-(lowOffset);
					string[] currEntryIDs = new string[length];
					Array.Copy(entryIDs, lowOffset, currEntryIDs, 0, length);
					QueryHelper.GetProjectTasksWhereEntryIDs(currEntryIDs, out sqlQuery);
					RowCollection rc = outlookHelper.GetItems(sqlQuery);
					// Rows are matched back by entry ID, so items keep the order of entryIDs and
					// not the query's order; IDs with no row are skipped.
					foreach (string currEntryID in currEntryIDs)
					{
						Row foundRow = null;
						foreach (Row r in rc)
						{
							string globalstr = OutlookHelper.GetGlobalStringEntryID(r);
							if (currEntryID == globalstr)
							{
								foundRow = r;
								break;
							}
						}
						if (foundRow == null)
						{
							continue;
						}
						string subject = foundRow.GetField(MapiFields.Field_PR_SUBJECT, "");
						IxdedorProjectTrace("Pasting: " + subject, "Outliner");
 
						string fullPath = foundRow.GetField(MapiFields.Field_QuadeLin_FULLPATH, "");
						string[] fullPathArr = fullPath.Split(new char[] { '.' });
						string myID = fullPathArr[fullPathArr.Length-1];
						string itemProjectID = foundRow.GetField(MapiFields.Field_QuadeLin_PROJECTID, "");
						string entryID = OutlookHelper.GetGlobalStringEntryID(foundRow);
						string name = foundRow.GetField(MapiFields.Field_PR_SENDER_NAME, "");
						string categories = OutlookHelper.TurnObjectIntoCategoriesString(foundRow.GetField(MapiFields.Field_Categories, null));
						// Items from another project are moved into this one.
						if (itemProjectID != ProjectID)
						{
							outlookHelper.UpdateMAPIProperty(entryID, MapiFields.Field_QuadeLin_PROJECTID, ProjectID);
						}
						string myParentID = "";
						if (fullPathArr.Length > 1)
						{
							myParentID = fullPathArr[fullPathArr.Length-2];
						}
						// The stack holds the chain of recently placed nodes. Entries are popped
						// until one's MyID equals this item's parent segment, and that node
						// becomes the parent; if none matches, the item goes under baseNode. So A,
						// A.B, A.B.C, A.D keep their nesting: for A.D, C and B are popped and A is
						// found.
						TreeListNode parent = baseNode;
						while (stack.Count > 0)
						{
							TreeListNode peek = (TreeListNode)stack.Peek();
							if (myParentID == (string)((ProjectTaskData)peek.Tag).GetValue(TaskField.MyID))
							{
								parent = (TreeListNode)stack.Peek();
								break;
							}
							else
							{
								stack.Pop();
							}
						}
						// Each key is split between the previous item's key and nextSortKey, so
						// the keys rise item by item and all stay before nextNode.
						sortKey = Tumbler.TumblerSplit(sortKey, nextSortKey);
						string newFullPath = "";
						if (parent != null)
						{
							newFullPath = (string)((ProjectTaskData)parent.Tag).GetValue(TaskField.FullPath);
							newFullPath += ".";
						}

						newFullPath += myID;
						if (newFullPath.Length > 2048)
						{
							return;
						}

						// The UpdateItem calls write the sort key and path to the store. Owner has
						// no case there, so only the node data changes. UpdateCascadingFields then
						// refreshes the parent's rolled-up values.
						TreeListNode newNode = NewNode(foundRow, sortKey, parent);
						nodes.Add(newNode);
						UpdateItem(TaskField.SortKey, newNode, sortKey);
						UpdateItem(TaskField.FullPath, newNode, newFullPath);
						UpdateItem(TaskField.Owner, newNode, OutlookHelper.GetDefaultUser());
						UpdateCascadingFields(newNode.ParentNode);
						// Pushed so that later items can find it as their parent.
						stack.Push(newNode);
					}
				}

				Cursor.Current = Cursors.Default;
				if (nodes.Count > 0)
					topNode = (TreeListNode)nodes[0];
				// Expansion is restored after EndUpdate from each task's saved Expanded value. The
				// first node is always selected, and the rest only when bShowMultiSelection is
				// set.
				treeList.EndUpdate();
				bUpdating = false;
				treeList.Selection.Clear();
				if (topNode != null)
				{
					treeList.Selection.Add(topNode);
					topNode.Expanded = (bool)((ProjectTaskData)topNode.Tag).GetValue(TaskField.Expanded);
				}
				for (int i = 1; i < nodes.Count; i++)
				{
					TreeListNode node = (TreeListNode)nodes[i];
					node.Expanded = (bool)((ProjectTaskData)node.Tag).GetValue(TaskField.Expanded);
				}
				if (bShowMultiSelection)
				{
					for (int i = 1; i < nodes.Count; i++)
					{
						TreeListNode node = (TreeListNode)nodes[i];
						treeList.Selection.Add(node);
					}
				}
			}
			catch (Exception ex)
			{
				ShowUnhandledException(ex, "Unable to Copy/Paste Data.");
			}
			finally
			{
				// Focus and refresh run even when the paste failed; topNode is null if nothing was
				// placed.
				if (bUpdating)
				{
					Cursor.Current = Cursors.Default;
					treeList.EndUpdate();
				}
				treeList.SetFocusedNode(topNode);
				treeList.Refresh();
				outlookHelper.ResumeEvents();
			}
		}
	}
}
