/*
 * Turns outline edits on a tree of Outlook tasks into matching changes to the tree and to the
 * stored task items. Promote, demote, move, new and delete each first check a matching Can…
 * predicate against the focused node and the selection. They then move or create nodes, write
 * field changes through UpdateItem, and finish with TreeFixUp. After each structural change,
 * UpdateCascadingFields recomputes a parent's percent complete, start date and due date, each of
 * which recurses up through the ancestors. Custom drawing then paints every row's expand glyph and
 * a status icon, progress bar or group icon chosen by the node's Type field.
 */
#region IxdedorProject

#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Nodes.Operations;
using Garviria;
using Garviria.Common;
using Garviria.Data;
using Outlook = Microsoft.Office.Interop.Outlook;
using NordeRixSuiteAddIn.HelperClasses;

#endregion

// Disable missing XML comment warnings.
#pragma warning disable 1591

namespace NordeRixSuiteForms.Outliner
{
	/// <summary>
	/// IxdedorProject
	/// </summary>
	public partial class IxdedorProject : UserControl, ICommandTarget
	{
		#region Code Region: CanPromote

		/// <summary>
		/// Reparents srcNode under trgParent (null for top level) and returns true only when the
		/// parent actually changes. The new FullPath is the target's FullPath, a dot and the
		/// source's MyID, so parent path "3.7" and MyID "12" give "3.7.12". The path is written
		/// first and pushed down to descendants by AdjustPath. Only then is the node moved and
		/// placed among its new siblings by its SortKey.
		/// </summary>
		private bool MoveNode(TreeListNode srcNode, TreeListNode trgParent)
		{
			TreeListNode oldParentNode = srcNode.ParentNode;

			// Moving under the same parent is a no-op that returns false; PromoteBranch relies on
			// this to leave the parent's type alone.
			if (oldParentNode != trgParent)
			{
				string newPath = "";

				if (trgParent != null)
				{
					newPath += (string)((ProjectTaskData)trgParent.Tag).GetValue(TaskField.FullPath);
					newPath += ".";
				}

				newPath += (string)((ProjectTaskData)srcNode.Tag).GetValue(TaskField.MyID);

				// The length check comes before any write, so a rejected move leaves both the item
				// and the tree untouched.
				if (newPath.Length > 2048)
				{
					return false;
				}

				UpdateItem(TaskField.FullPath, srcNode, newPath);

				AdjustPath(srcNode.Nodes, newPath);

				string newSortKey = (string)((ProjectTaskData)srcNode.Tag).GetValue(TaskField.SortKey);

				// The target index is computed from the sort key before the move and applied right
				// after it, so the node lands in sort order among its new siblings rather than at
				// the end.
				int location = GetAnticipatedSiblingOrder(trgParent, newSortKey);

				treeList.MoveNode(srcNode, trgParent);

				treeList.SetNodeIndex(srcNode, location);

				// Both parents are recalculated, because one lost a child and the other gained
				// one; a null parent at top level is ignored by the rollup methods.
				UpdateCascadingFields(oldParentNode);

				UpdateCascadingFields(trgParent);

				return true;
			}
			return false;
		}
		#endregion

		#region Protected Methods

		/// <summary>
		/// Demotes a branch to be at its grandparent location.  E.g. from 1.1. to 2.
		/// </summary>
		private void DemoteBranch()
		{
			// Very wasteful way of doing it, entire thing has to be resorted.
			treeList.BeginUpdate();
			// EndUpdate sits in finally, so tree redraws resume even if a move throws.
			try
			{
				TreeListNode current = treeList.FocusedNode;
				if (CanDemote())
				{
					Cursor = Cursors.WaitCursor;

					int index = treeList.GetNodeIndex(current);

					TreeListNodes siblings = GetParentNodes(current);

					bool ok = false;

					// Each later sibling in turn becomes a child of the current node. Every
					// successful move removes siblings[index + 1] from the list, so the loop ends
					// once the current node is last. With siblings A, B, C, D and B focused, C and
					// then D move under B.
					while (index + 1 < siblings.Count)
					{
						ok = MoveNode(siblings[index + 1], current);
						if (!ok) break;
					}

					// ok is true only when at least one sibling moved and the last move succeeded;
					// with no later siblings the node keeps its type.
					if (ok)
					{
						UpdateItem(TaskField.Type, current, OutlookHelper.OutlinerType.FCGauge);
					}

					// When the node was its parent's first child, every sibling is now under it,
					// so once it leaves the parent has no children and is retyped Task.
					if (index == 0)
					{
						UpdateItem(TaskField.Type, current.ParentNode, OutlookHelper.OutlinerType.FCTask);
					}

					// Moves the node out to sit beside its old parent, under the node
					// GetParentNode returns for that parent.
					MoveNode(current, GetParentNode(current.ParentNode));
					if (current != null)
					{
						// Reapplies the Expanded value stored in the task data to the moved node.
						current.Expanded = (bool)((ProjectTaskData)current.Tag).GetValue(TaskField.Expanded);
					}

					Cursor = Cursors.Default;
				}
				// TreeFixUp runs even when CanDemote refuses the command.
				TreeFixUp(false);
			}
			finally
			{
				treeList.EndUpdate();
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// More than one selected row; demote, promote and both moves refuse such a selection.
		/// </summary>
		private bool IsMultiSelected()
		{
			return treeList != null && treeList.Selection != null && treeList.Selection.Count > 1;
		}

		private bool ExactlyOneNodeSelected()
		{
			return treeList != null && treeList.Selection != null && treeList.Selection.Count == 1;
		}

		#region Code Region: External Interface

		public void SetPercentCompleteForFocusedNode(int percentComplete)
		{
			// Does nothing when there is no tree or no focused node.
			if (treeList != null && treeList.FocusedNode != null)
			{
				UpdateItem(TaskField.PercentComplete, treeList.FocusedNode, percentComplete);
			}
		}

		public IxdedorProjectBox.NodeType GetFocusedNodeType()
		{
			if (treeList != null && treeList.FocusedNode != null)
			{
				// A node with no children counts as a leaf even if its Type says otherwise; None
				// is returned only when nothing is focused.
				if (treeList.FocusedNode.Nodes == null || treeList.FocusedNode.Nodes.Count == 0) // Is a leaf
				{
					return IxdedorProjectBox.NodeType.Leaf;
				}
				return IxdedorProjectBox.NodeType.Internal;
			}
			return IxdedorProjectBox.NodeType.None;
		}

		public string GetFocusedNodeEntryID()
		{
			// Returns an empty string, never null, when nothing is focused or the node carries no
			// task data, so callers test for "".
			if (treeList != null && treeList.FocusedNode != null)
			{
				ProjectTaskData ptdFocus = (ProjectTaskData) treeList.FocusedNode.Tag;
				if (ptdFocus != null)
					return ((string) ptdFocus.GetValue(TaskField.EntryID));
			}
			return "";
		}

		// GetTaskFromEntryID is a thin wrapper to GetItemById.
		public Outlook.TaskItem GetTaskFromEntryID(string entryID)
		{
			return (Outlook.TaskItem) outlookHelper.GetItemByID(entryID);
		}

		// GetResultsetFromQuery is a thin wrapper to GetItems.
		public RowCollection GetResultsetFromQuery(SqlQueryWithParameters sqlQueryWithParameters)
		{
			return outlookHelper.GetItems(sqlQueryWithParameters);
		}

		/// <summary>
		/// Copies only the top-level nodes; deeper nodes are reached through each node's Nodes.
		/// </summary>
		public ArrayList GetTopLevelNodes()
		{
			ArrayList list = new ArrayList();
			foreach (TreeListNode node in treeList.Nodes)
			{
				list.Add(node);
			}
			return list;
		}

		public ArrayList GetLeafEntryIDsFromFocusedNodeTraverse(NodeCompletionStatus completionStatus)
		{
			ArrayList list = new ArrayList();
			// With no focused node the traversal receives null and returns an empty list.
			if (treeList != null)
			{
				list = GetLeafEntryIDsFromNodeTraverse(treeList.FocusedNode, completionStatus);
			}
			return list;
		}

		/// <summary>
		/// Collects EntryIDs depth-first and only from leaves; an internal node adds none of its
		/// own, only its leaves in tree order. All takes every leaf, while the other values
		/// filter on Status and PercentComplete.
		/// </summary>
		public ArrayList GetLeafEntryIDsFromNodeTraverse(TreeListNode node, NodeCompletionStatus completionStatus)
		{
			ArrayList list = new ArrayList();
			if (node != null)
			{
				if (node.Nodes == null || node.Nodes.Count == 0) // Node is a leaf
				{
					if (completionStatus == NodeCompletionStatus.All)
					{
						list.Add((string)((ProjectTaskData)node.Tag).GetValue(TaskField.EntryID));
					}
					else
					{
						Outlook.OlTaskStatus currentTaskStatus = (Outlook.OlTaskStatus)((ProjectTaskData)node.Tag).GetValue(TaskField.Status);
						int currentPercentComplete = (int)((ProjectTaskData)node.Tag).GetValue(TaskField.PercentComplete);
						bool addNode = false;
						switch (completionStatus)
						{
							case NodeCompletionStatus.NotStarted:
								if (currentTaskStatus == Outlook.OlTaskStatus.olTaskNotStarted)
								{
									addNode = true;
								}
								break;
							// A leaf whose status is neither complete nor not started still counts
							// only below 100 percent; an in-progress leaf at 100 percent is listed
							// under Completed instead.
							case NodeCompletionStatus.InProgress:
								if (currentTaskStatus != Outlook.OlTaskStatus.olTaskComplete
									&& currentTaskStatus != Outlook.OlTaskStatus.olTaskNotStarted
									&& currentPercentComplete < 100)
								{
									addNode = true;
								}
								break;
							// Either signal is enough here: complete status or exactly 100
							// percent.
							case NodeCompletionStatus.Completed:
								if (currentTaskStatus == Outlook.OlTaskStatus.olTaskComplete || currentPercentComplete == 100)
								{
									addNode = true;
								}
								break;
						}

						if (addNode)
						{
							list.Add((string)((ProjectTaskData)node.Tag).GetValue(TaskField.EntryID));
						}
					}
				}
				else
				{
					foreach (TreeListNode currNode in node.Nodes)
					{
						list.AddRange(GetLeafEntryIDsFromNodeTraverse(currNode, completionStatus));
					}
				}
			}
			return list;
		}
		#endregion
		#endregion

		#region Private Methods

		/// <summary>
		/// Demote needs a single focused node below the top level, since a top-level node has no
		/// parent to move beside.
		/// </summary>
		private bool CanDemote()
		{
			if (IsClear() || IsMultiSelected())
			{
				return false;
			}

			TreeListNode current = treeList.FocusedNode;
			if (current == null)
			{
				return false;
			}

			return current.Level != 0;
		}

		/// <summary>
		/// Up needs an index above 0 and down needs a node that is not last; among three siblings,
		/// index 2 can move up but not down. A node with an empty subject cannot move.
		/// </summary>
		private bool CanMoveNodeUpDown(bool up, TreeListNode node)
		{
			if (node == null || IsEmptySubject(node)) return false;

			TreeListNodes parentNodes = GetParentNodes(node); // Sibling nodes.
			int location = treeList.GetNodeIndex(node); // Location of node among siblings
			if (up)
			{
				if (location > 0)
				{
					return true;
				}
			}
			else if (location < parentNodes.Count - 1)	// Moving Down
			{
				return true;
			}

			return false;
		}

		private bool CanMoveBranchUp()
		{
			if (IsClear() || IsMultiSelected()
				|| treeList.FocusedNode == null
				|| !CanMoveNodeUpDown(true, treeList.FocusedNode)
			)
			{
				return false;
			}
			return true;
		}

		private bool CanMoveBranchDown()
		{
			if (IsClear() || IsMultiSelected()
				|| treeList.FocusedNode == null
				|| !CanMoveNodeUpDown(false, treeList.FocusedNode)
			)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// A first child has no previous sibling to become its new parent, so index 0 is rejected.
		/// </summary>
		private bool CanPromote()
		{
			if (IsClear() || IsMultiSelected())
			{
				return false;
			}

			TreeListNode current = treeList.FocusedNode;
			if (current == null)
			{
				return false;
			}

			if (treeList.GetNodeIndex(current) == 0)
			{
				return false;
			}
			return true;
		}

		public void OnFieldChooser()
		{
			treeList.ColumnsCustomization();
		}

		/// <summary>
		/// Performs the move as a copy and reinsert. The selection's entry IDs go into a clipboard
		/// data object, then InsertClipboardData reinserts them under the same parent relative to
		/// the anchor node who.
		/// </summary>
		private void OnMoveNode(bool up)
		{
			Cursor.Current = Cursors.WaitCursor;

			TreeListNode current = this.treeList.FocusedNode;
			if (!CanMoveNodeUpDown(up, current))
			{
				return;
			}

			if (current != null)
			{
				string[] entryIDs = CollectEntryIDs(false);

				// Save to clipboard.
				OutlookHelper.CreateFCTaskDataObject(entryIDs, outlookHelper.StoreID, false);

				TreeListNode who = null;

				TreeListNodes parentNodes = GetParentNodes(current); // Sibling nodes.
				int location = treeList.GetNodeIndex(current); // Location of node among siblings
				if (up)
				{
					if (location > 0)
					{ // Not first location in list.
						who = parentNodes[location - 1];
					}
				}
				else
				{
					// Down with siblings A, B, C, D: B at index 1 (1 < 2) anchors on D, two places
					// below.
					if (location < parentNodes.Count - 2) // Location of "node above" (node above who we want) location we want is > 1 from end.
					{
						who = parentNodes[location + 2];
					}
					else if (location < parentNodes.Count - 1) // Moving Down, and have not yet reached end of list.
					{
						// C at index 2 is past that test but not last, so the anchor is taken from
						// D's last descendant instead.
						who = GetLastDescendent(parentNodes[location + 1]);

						// The find operation searches every node for that descendant's MyID, and
						// its PostNode becomes the anchor.
						TreeListOperationFindLocation op = new TreeListOperationFindLocation(TaskField.MyID, (string)((ProjectTaskData)who.Tag).GetValue(TaskField.MyID));
						treeList.NodesIterator.DoOperation(op);
						who = op.PostNode;
					}
				}

				InsertClipboardData(entryIDs, false, GetParentNode(current), who, false);
			}

			Cursor.Current = Cursors.Default;
		}

		private void OnMoveUp()
		{
			OnMoveNode(true);
		}

		private void OnMoveDown()
		{
			OnMoveNode(false);
		}

		/// <summary>
		/// Sub classes define a method that operations directly on the tree.
		/// </summary>
		/// <param name="action"></param>
		private void OnAction(PostEditorAction action)
		{
			OnAction(action, true);
		}

		/// <summary>
		/// An open cell editor is posted first, so its pending value is committed before the action
		/// changes the tree. It is reopened afterwards only when restoreEditor is true.
		/// </summary>
		private void OnAction(PostEditorAction action, bool restoreEditor)
		{
			bool resetEditor = false;
			if (treeList.ActiveEditor != null)
			{
				resetEditor = true;
				treeList.PostEditor();
			}

			action();

			if (resetEditor)
			{
				if (restoreEditor)
				{
					treeList.ShowEditor();
				}
			}
		}

		/// <summary>
		/// Promotes a branch to be made a child of its previous sibling.  That is from 2 to 1.1
		/// </summary>
		private void PromoteBranch()
		{
			// The early return below sits inside try, so EndUpdate still runs.
			treeList.BeginUpdate();
			try
			{
				if (!CanPromote()) return;

				Cursor.Current = Cursors.WaitCursor;

				TreeListNode current = treeList.FocusedNode;

				int index = treeList.GetNodeIndex(current);

				// The previous sibling becomes the parent, so among siblings 1 and 2, promoting 2
				// makes it 1.1.
				TreeListNode newParentNode = GetParentNodes(current)[index - 1];

				if (MoveNode(current, newParentNode))
				{
					// Only after a real move is the new parent retyped Parent and expanded, which
					// keeps the moved node visible.
					UpdateItem(TaskField.Type, newParentNode, OutlookHelper.OutlinerType.FCGauge);

					if (newParentNode != null)
					{
						newParentNode.Expanded = true;
					}
				}
				TreeFixUp(false);
				Cursor.Current = Cursors.Default;
			}
			finally
			{
				treeList.EndUpdate();
			}
		}

		private bool CanDeleteItem()
		{
			if (IsClear())
			{
				return false;
			}

			return treeList.Selection.Count > 0;
		}

		private void DeleteNode(TreeListNode node)
		{
			// Outlook item events are suspended around the delete and resumed in finally, even if
			// a step throws.
			outlookHelper.SuspendEvents();
			try
			{
				outlookHelper.DeleteItem((string)((ProjectTaskData)node.Tag).GetValue(TaskField.EntryID));

				string myID = (string)((ProjectTaskData)node.Tag).GetValue(TaskField.MyID);
				// The expanded-state entry kept under this MyID is dropped along with the item.
				fExpandedStateTracker.Remove(myID);

				// Tree removal is skipped when FindMyID finds no node with this MyID; the Outlook
				// item is deleted either way.
				TreeListNode currentNode = FindMyID(myID); // Find the node to delete by ID.

				if (currentNode != null)
				{
					TreeListNodes parentNodes = GetParentNodes(node); // Sibling nodes.
					// The parent is captured before TreeListDeleteNode so its rollups can be
					// recomputed afterwards.
					TreeListNode parentsNode = GetParentNode(node);

					// A non-top-level node that is its parent's only child would leave that parent
					// childless.
					if (node.Level > 0 && parentNodes.Count <= 1)
					{
						UpdateItem(TaskField.Type, node.ParentNode, OutlookHelper.OutlinerType.FCTask); // kills two birds with one stone ...
					}

					TreeListDeleteNode(node); // ... by making this work.

					if (parentsNode != null)
					{
						UpdateCascadingFields(parentsNode);
					}
				}

				// Removing the last node switches the window to the empty-project state.
				if (treeList.Nodes.Count == 0)
				{
					SetWindowState(WindowState.EmptyProject);
				}
			}
			finally
			{
				outlookHelper.ResumeEvents();
			}
		}

		private void OnDeleteItem()
		{
			if (CanDeleteItem())
			{
				ArrayList nodesToDelete = SelectionFillInGaps(true);

				DialogResult dr;
				// Only multi-node deletes ask first, for example "Are you sure you want to delete
				// all 3 items?", with No as the default button; a single delete proceeds at once.
				if (nodesToDelete.Count > 1)
				{
					string msg = "Are you sure you want to delete all " + nodesToDelete.Count + " items?";
					dr = MessageBox.Show(msg, "Confirm Delete",
										MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation,
										MessageBoxDefaultButton.Button2);
					if (dr != DialogResult.Yes)
						return;
				}

				string key;

				try
				{
					Cursor.Current = Cursors.WaitCursor;
					// The key is taken before any delete and used afterwards to place the cursor
					// on a surviving row.
					key = CursorKey();

					foreach (TreeListNode cNode in nodesToDelete)
					{
						DeleteNode(cNode);
					}

					SetCursorFromKey(key);
					TreeFixUp(false);

					if (treeList.Nodes.Count > 0)
					{
						treeList.ShowEditor();
					}
				}
				finally
				{
					Cursor.Current = Cursors.Default;
				}
			}
		}

		private void SetFocusAndSelection(TreeListNode node)
		{
			if (node == null) return;
			treeList.SetFocusedNode(node);
			treeList.Selection.Clear();
			treeList.Selection.Add(node);
		}

		private void OnNewTask()
		{
			if (CanNewTask())
			{
				// An empty tree goes through AddFirstTask, because NewEntry needs a focused node.
				if (treeList.Nodes.Count == 0)
				{
					AddFirstTask();
				}
				else
				{
					OnAction(new PostEditorAction(NewEntry));
				}
			}
		}

		private bool CanNewTask()
		{
			// New tasks are blocked while the focused row's subject is empty.
			return !(IsClear() || IsEmptySubject(treeList.FocusedNode));
		}

		/// <summary>
		/// Inserts a new node after the focused row in visible order. If the next visible row is
		/// missing or shallower, current ends its branch, so the new node follows it as a sibling.
		/// Otherwise the new node goes just before the next visible row, at that row's level. With
		/// row 2 expanded and 2.1 showing below it, the new node becomes 2.1's sibling at index 0.
		/// </summary>
		private void NewEntry()
		{
			TreeListNode current = treeList.FocusedNode;

			string newSortKey = "";
			int visibleIndex = treeList.GetVisibleIndexByNode(current);
			TreeListNode nextNode = treeList.GetNodeByVisibleIndex(visibleIndex + 1);

			TreeListNode siblingToBe;
			int newIndex = 0;
			if (nextNode == null || nextNode.Level < current.Level)
			{
				newSortKey = GetSortKey(current, true);
				siblingToBe = current;
				newIndex = treeList.GetNodeIndex(current) + 1;
			}
			else
			{
				newSortKey = GetSortKey(nextNode, false);
				siblingToBe = nextNode;
				newIndex = treeList.GetNodeIndex(nextNode);
			}

			// A top-level sibling gets a null parent.
			TreeListNode newNode = NewNode(siblingToBe.Level == 0 ? null : siblingToBe.ParentNode, newSortKey); // Make new sibling.

			treeList.SetNodeIndex(newNode, newIndex);
			TreeFixUp(false);

			SetFocusAndSelection(newNode);

			UpdateCascadingFields(newNode.ParentNode);

			// If focus did not land on the new node, focus is cleared and set again to force the
			// change.
			if (newNode != treeList.FocusedNode)
			{
				treeList.SetFocusedNode(null);
				treeList.SetFocusedNode(newNode);
			}
		}

		/// <summary>
		/// Draws baseImage into rect with one color remapped from oldColor to newColor. The source
		/// is read from its origin at rect's size, so the image is not scaled. The caller passes
		/// black for both colors, so icons draw unchanged.
		/// </summary>
		private void DrawBitmapWithColor(Graphics grfx, Color oldColor, Color newColor, Bitmap baseImage, Rectangle rect)
		{
			grfx.SmoothingMode = SmoothingMode.HighQuality;
			ImageAttributes attributes = new ImageAttributes();
			ColorMap[] CM;
			ColorMap cm = new ColorMap();
			CM = new ColorMap[1];
			CM[0] = cm;
			CM[0].OldColor = oldColor;
			CM[0].NewColor = newColor;

			attributes.SetRemapTable(CM);
			grfx.DrawImage(baseImage, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, attributes);
			attributes.Dispose();
		}
		#endregion

		#region Event Handlers

		private void treeList_CustomDrawNodeImages(object sender, CustomDrawNodeImagesEventArgs e)
		{
			// Get appropriate background for this node.
			Brush current;
			// Selected rows get a vertical white-to-orange gradient, paler when the tree lacks
			// focus; other rows get the window color.
			if (treeList.Selection.Contains(e.Node))
			{
				if (treeList.HasFocus)
				{
					current = e.Cache.GetGradientBrush(e.Bounds, Color.White, Color.FromArgb(255, 218, 151), LinearGradientMode.Vertical);
				}
				else
				{
					current = e.Cache.GetGradientBrush(e.Bounds, Color.White, Color.FromArgb(255, 233, 193), LinearGradientMode.Vertical);
				}
			}
			else
			{
				current = e.Cache.GetSolidBrush(SystemColors.Window);
			}

			// Draw Background
			e.Graphics.FillRectangle(current, e.Bounds);

			// Grab underlying task item.
			ProjectTaskData ptd = (ProjectTaskData)e.Node.Tag;

			// Handle Expand/Collapse image
			if (!e.Node.HasChildren)
			{
				e.Graphics.DrawImageUnscaled(NordeRixSuiteAddIn.Images.ToolbarImages.GetSmallImage(NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex.ImgBullet), e.SelectRect);
			}
			else
			{
				Rectangle r = e.SelectRect;
				// The expand glyph is drawn 2 pixels right of and below the select area.
				r.Offset(2, 2);
				e.Graphics.DrawImageUnscaled(NordeRixSuiteAddIn.Images.ToolbarImages.GetSmallImage(e.Node.Expanded ? NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex.ImgExpanded : NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex.ImgCollapsed), r);
			}

			// Handle State Image.
			OutlookHelper.OutlinerType nodeType = (OutlookHelper.OutlinerType)(int)ptd.GetValue(TaskField.Type);
			// Task rows show an icon chosen from Status and Ownership, Parent rows a progress bar,
			// and Group rows a fixed icon.
			if (nodeType == OutlookHelper.OutlinerType.FCTask)
			{
				// make status image for cloned Owned tasks
				Outlook.OlTaskStatus status = (Outlook.OlTaskStatus)ptd.GetValue(TaskField.Status);
				Outlook.OlTaskOwnership ownership = (Outlook.OlTaskOwnership)ptd.GetValue(TaskField.Ownership);

				NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex curImage = TaskHelper.StatusImage(status, ownership);

				DrawBitmapWithColor(e.Graphics, Color.Black, Color.Black, (Bitmap)NordeRixSuiteAddIn.Images.ToolbarImages.SmallImages.Images[(int)curImage], e.StateRect);
			}
			else if (nodeType == OutlookHelper.OutlinerType.FCGauge)
			{
				// The bar is 5 pixels tall, centred vertically, and one pixel narrower than the
				// state area so its outline fits.
				Rectangle r = e.StateRect;
				r.Height = 5;
				r.Y = e.StateRect.Y + (e.StateRect.Height - 5) / 2;
				r.Width = e.StateRect.Width - 1;

				int percentage = (int)ptd.GetValue(TaskField.PercentComplete);

				// Integer arithmetic on the full state width: a width of 16 at 40 percent fills 16
				// * 40 / 100 = 6 pixels.
				int ourWidth = e.StateRect.Width * percentage / 100;

				if (percentage > 0)
				{
					Rectangle whiteRect = r;
					whiteRect.X += ourWidth;
					whiteRect.Width -= ourWidth;
					e.Graphics.FillRectangle(SystemBrushes.Window, whiteRect);

					Brush fillColor;

					// At 100 percent or more the fill is bright green; below that it is dark
					// green.
					if (percentage >= 100)
					{
						fillColor = new SolidBrush(Color.FromArgb(0, 255, 0));
					}
					else
					{
						fillColor = new SolidBrush(Color.FromArgb(0, 128, 64));
					}

					Rectangle resultRect = r;
					resultRect.Width = ourWidth;
					e.Graphics.FillRectangle(fillColor, resultRect);
					fillColor.Dispose();
				}
				else
				{
					e.Graphics.FillRectangle(SystemBrushes.Window, r);
				}
				Pen linePen = new Pen(Color.FromArgb(0, 0, 0), 1);
				e.Graphics.DrawRectangle(linePen, r);
				linePen.Dispose();
			}
			else if (nodeType == OutlookHelper.OutlinerType.FCHeading)
			{
				e.Graphics.DrawImageUnscaled(NordeRixSuiteAddIn.Images.ToolbarImages.GetSmallImage(NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex.ImgShowAsHeading), e.StateRect);
			}

			// Marking the event handled replaces the control's default image drawing.
			e.Handled = true;
		}

		private void treeList_SelectImageClick(object sender, NodeClickEventArgs e)
		{
			// Clicking the glyph toggles the stored Expanded field; a childless node ignores the
			// click.
			if (e.Node.HasChildren)
			{
				UpdateItem(TaskField.Expanded, e.Node, !e.Node.Expanded);
			}
		}

		/// <summary>
		/// As child percentcomplete changes, the parent's percentcomplete may also change and vice-versa.
		/// </summary>
		/// <param name="node"></param>
		private void UpdateCascadingFields(TreeListNode node)
		{
			// Each of the three rollups recurses up the ancestors on its own, independently of the
			// others.
			UpdatePercentComplete(node);
			UpdateStartDate(node);
			UpdateDueDate(node);
		}

		/// <summary>
		/// When the start date has been changed, the parent's start date needs to be updated.
		/// </summary>
		/// <param name="node"></param>
		private void UpdateStartDate(TreeListNode node)
		{
			if (node != null && node.Tag != null)
			{
				ProjectTaskData taskData = (ProjectTaskData)node.Tag;

				// Only nodes with children and a nonempty EntryID roll up; a leaf or an entry
				// without an ID ends the upward chain.
				if (node.Nodes.Count > 0 && (string)taskData.GetValue(TaskField.EntryID) != "")
				{
					// Start the Loop with the latest possible start date and work backwards toward NULL_DATE.
					// This will find all the start dates that are not set to NULL_DATE and store the earliest one
					// In the case where the search finds no values that are not the NULL_DATE, the parent start date
					// is also set to the NULL_DATE
					DateTime min = DateTime.MaxValue;

					for (int i = 0; i < node.Nodes.Count; i++)
					{
						// Cells that do not hold a DateTime are skipped, just like NULL_DATE.
						if (node.Nodes[i]["StartDate"] != null
							&& node.Nodes[i]["StartDate"] is DateTime)
						{
							DateTime test = (DateTime)node.Nodes[i]["StartDate"];
							if (test != OutlookHelper.NULL_DATE
								&& test < min)
							{
								min = test;
							}
						}
					}

					DateTime newMinDate = min == DateTime.MaxValue ? OutlookHelper.NULL_DATE : min;

					// Update Outlook MAPI
					outlookHelper.UpdateMAPIProperty(
						(string)taskData.GetValue(TaskField.EntryID),
						Garviria.Mapi.MapiFields.Field_Task_DateStart,
						newMinDate);

					// Update IxdedorProject display
					node.SetValue("StartDate", MakeEditDate(newMinDate));
					// Duration is recomputed from the new start and whatever the DueDate cell
					// currently holds.
					node.SetValue("Duration", TaskHelper.CalculateDuration(
						newMinDate,
						(node["DueDate"] is DateTime) ? (DateTime)node["DueDate"] : OutlookHelper.NULL_DATE));

					// Check the next Parent node
					UpdateStartDate(node.ParentNode);
				}
			}
		}
		/// <summary>
		/// When the due date has been changed, the parent's due date needs to be updated.
		/// </summary>
		/// <param name="node"></param>
		private void UpdateDueDate(TreeListNode node)
		{
			if (node != null && node.Tag != null)
			{
				ProjectTaskData taskData = (ProjectTaskData)node.Tag;

				// Mirrors UpdateStartDate, taking the latest child due date instead of the
				// earliest; if every child has NULL_DATE or no date, the parent gets NULL_DATE.
				if (node.Nodes.Count > 0 && (string)taskData.GetValue(TaskField.EntryID) != "")
				{
					// Start the Loop with the earliest possible due date and work forwards.
					// This will find all the due dates that are not set to NULL_DATE and store the latest one
					// In the case where the search finds no values that are not the NULL_DATE, the parent due date
					// is also set to the NULL_DATE
					DateTime max = DateTime.MinValue;

					for (int i = 0; i < node.Nodes.Count; i++)
					{
						if (node.Nodes[i]["DueDate"] != null
							&& node.Nodes[i]["DueDate"] is DateTime)
						{
							DateTime test = (DateTime)node.Nodes[i]["DueDate"];
							if (test != OutlookHelper.NULL_DATE
								&& test > max)
							{
								max = test;
							}
						}
					}

					DateTime newMaxDate = max == DateTime.MinValue ? OutlookHelper.NULL_DATE : max;

					// Update Outlook MAPI
					outlookHelper.UpdateMAPIProperty(
						(string)taskData.GetValue(TaskField.EntryID),
						Garviria.Mapi.MapiFields.Field_Task_DateDue,
						newMaxDate);

					// Update IxdedorProject display
					node.SetValue("DueDate", MakeEditDate(newMaxDate));

					// Duration uses the StartDate cell as it stands, so the start rollup is
					// expected to have run first.
					node.SetValue("Duration", TaskHelper.CalculateDuration(
						(node["StartDate"] is DateTime) ? (DateTime)node["StartDate"] : OutlookHelper.NULL_DATE,
						newMaxDate));

					// Check the next Parent node
					UpdateDueDate(node.ParentNode);
				}
			}
		}

		/// <summary>
		/// A parent's percent is the integer average of its direct children, so 100, 50 and 0 give
		/// 50, while 100, 0 and 0 give 33. Averaging only direct children weights each child
		/// equally, whatever the size of its subtree.
		/// </summary>
		private void UpdatePercentComplete(TreeListNode node)
		{
			int newPercentage = 0;
			if (node != null)
			{
				ProjectTaskData taskData = (ProjectTaskData)node.Tag;

				if (node.Nodes.Count > 0)
				{
					int total = 0;

					for (int i = 0; i < node.Nodes.Count; i++)
					{
						total += (int)((ProjectTaskData)node.Nodes[i].Tag).GetValue(TaskField.PercentComplete);
					}

					newPercentage = total / node.Nodes.Count;

					int oldPercentage = (int)((ProjectTaskData)node.Tag).GetValue(TaskField.PercentComplete);

					// Recursion goes upward only when the value changed, so propagation stops at
					// the first unchanged ancestor.
					if (oldPercentage != newPercentage)
					{
						// Notify Database IF the underlying node is not the DEFAULT root.
						if ((string)taskData.GetValue(TaskField.EntryID) != "")
						{
							UpdateItem(TaskField.PercentComplete, node, newPercentage);
						}
						else
						{
							// Without an EntryID the value is set on the node's task data through
							// SetValue rather than written through UpdateItem.
							taskData.SetValue(node, TaskField.PercentComplete, newPercentage);
						}

						UpdatePercentComplete(node.ParentNode);
					}
				}
			}
		}
		#endregion
	}
}

#endregion
