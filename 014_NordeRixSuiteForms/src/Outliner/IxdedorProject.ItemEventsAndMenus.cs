/*
 * Shows a project's tasks as an outline tree and keeps that tree in step with task add, change and
 * remove events from the mail client. Those events can arrive off the UI thread, so each handler
 * reads the data it needs first and then hands it to the control's thread through Invoke.
 * Keystrokes in the tree map to outline actions such as new task, demote, promote and moving
 * branches. Menu items carry command objects in their Tag, which are routed through Execute and
 * Update. Open, print and schedule-time actions apply to every selected node.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Security.Cryptography;
using Garviria.Data;
using Garviria.Mapi;
using Garviria.OnCourse;
using Garviria.Common.Controls.CommandBar;
using Microsoft.Office.Interop.Outlook;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteAddIn.Images;
using NordeRixSuiteForms;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList.Nodes;

using OutlookIcon = Microsoft.Office.Interop.Outlook.Icon;
using Exception = System.Exception;
using DevExpress.XtraTreeList;
using System.Globalization;
using System.Reflection.Emit;
using Garviria.Common;

using ToolbarImages = NordeRixSuiteAddIn.Images.ToolbarImages;

namespace NordeRixSuiteForms.Outliner
{
	public partial class IxdedorProject : UserControl, Garviria.Common.ICommandTarget
	{
		/// <summary>
		/// Handles a task added elsewhere. It builds the ProjectTaskData and reads the project ID
		/// from the COM item on the calling thread, so only plain values cross to the UI thread.
		/// Items that are not tasks, such as mail or appointments, are ignored.
		/// </summary>
		private void ItemAdd(object sender, NordeRixSuiteAddIn.HelperClasses.ItemChangeOrAddEventArgs e)
		{
			try
			{
				TaskItem taskItem = e.ChangedOrAddedObject as TaskItem;
				if (taskItem == null)
				{
					return;
				}

				ProjectTaskData taskData = new ProjectTaskData(taskItem);
				string projectIDOfItem = OutlookHelper.GetTextUserProperty((TaskItem)e.ChangedOrAddedObject, MapiFields.Field_QuadeLin_PROJECTID, "");

				// Invoke is synchronous, so the event thread waits until _ItemAdd has finished on
				// the control's thread.
				if (InvokeRequired)
				{
					ItemAddDelegate d = new ItemAddDelegate(_ItemAdd);
					this.Invoke(d, new object[] { taskData, projectIDOfItem });
				}
				else
				{
					_ItemAdd(taskData, projectIDOfItem);
				}
			}
			catch (Exception ex)
			{
				ShowUnhandledException(ex, "Item Add listener failed.");
			}
		}

		/// <summary>
		/// Handles a task changed elsewhere. It rebuilds the task's values from a MAPI row query on
		/// its entry ID, then applies them to the matching node on the UI thread.
		/// </summary>
		private void ItemChange(object sender, NordeRixSuiteAddIn.HelperClasses.ItemChangeOrAddEventArgs e)
		{
			try
			{
				TaskItem taskItem = e.ChangedOrAddedObject as TaskItem;
				if (taskItem == null)
				{
					return;
				}

				ProjectTaskData taskData = null;

				
				// The task could have been updated in a filter view so we don't want to just need to retrieve the item from
				// the one in the idle state and then call SetRowData.  So to ensure we have a filter agnostic, let's look up
				// the project task state via the entry ID
				SqlQueryWithParameters sql;
				QueryHelper.GetProjectTaskWhereEntryID(taskItem.EntryID, out sql);

				RowCollection projects = outlookHelper.GetItems(sql);

				// Each row overwrites taskData, so if the query returns several rows the last one
				// wins.
				foreach (Row row in projects)
				{
					string subj = row.GetField(MapiFields.Field_PR_SUBJECT, "");
					string category = row.GetField(MapiFields.Field_QuadeLin_A1, "");
					// The flag is stored as a double, so it is unboxed as double before the enum
					// cast. A stored 2.0 becomes the FlagType member with value 2.
					TaskHelper.FlagType flag = (TaskHelper.FlagType)(double)row.GetField(MapiFields.Field_QuadeLin_FLAG, 0.0);
					DateTime start = row.GetField(MapiFields.Field_Task_DateStart, OutlookHelper.NULL_DATE);
					DateTime due = row.GetField(MapiFields.Field_Task_DateDue, OutlookHelper.NULL_DATE);
					// Completion is stored as a fraction and converted to a truncated percentage.
					// For example, 0.456 gives 45.6, which becomes 45.
					int prog = (int)(100.0 * (double)row.GetField(MapiFields.Field_Task_FractionComplete, 0.0));
					string id = OutlookHelper.GetGlobalStringEntryID(row);
					OlTaskStatus status = (OlTaskStatus)row.GetField(MapiFields.Field_Task_Status, 0);
					OutlookHelper.OutlinerType oType = OutlookHelper.OutlinerType.FCTask;
					try
					{
						// The default passed to GetField is an enum, not a double. When the field
						// is absent, unboxing it as double throws, and the empty catch leaves the
						// type as Bullets.
						oType = (OutlookHelper.OutlinerType)(int)(double)row.GetField(MapiFields.Field_QuadeLin_TYPE, OutlookHelper.OutlinerType.FCTask);
					}
					catch
					{

					}
					string fullpath = row.GetField(MapiFields.Field_QuadeLin_FULLPATH, "");

					string myid = TaskHelper.GetMyIDFromFullpath(fullpath);

					string sortKey = row.GetField(MapiFields.Field_QuadeLin_SEQUENCE, "");
					
					string assignedTo = row.GetField(MapiFields.Field_PR_DISPLAY_TO, "");

					// Any recipient display text marks the task as delegated; an empty string
					// means the task is the user's own.
					OlTaskOwnership ownership = assignedTo != "" ? OlTaskOwnership.olDelegatedTask : OlTaskOwnership.olOwnTask;

					// The expanded state is not stored on the item. It comes from the tracker,
					// keyed by the ID taken from the full path, so a refreshed node keeps the
					// user's expand and collapse state. A control with no project open has no tracker.
					bool expanded = fExpandedStateTracker != null && fExpandedStateTracker[TaskHelper.GetMyIDFromFullpath(fullpath)];

					string owner = row.GetField(MapiFields.Field_PR_SENDER_NAME, "");

					string categories = OutlookHelper.TurnObjectIntoCategoriesString(row.GetField(MapiFields.Field_Categories, null));

					string projectID = row.GetField(MapiFields.Field_QuadeLin_PROJECTID, "");

					taskData = new ProjectTaskData(subj, category, flag, start, due, prog, id, myid, fullpath, oType, status, sortKey, ownership, expanded, owner, categories);
				}

				if (taskData == null)
				{
					return;
				}

				if (this.InvokeRequired)
				{
					ItemChangeDelegate d = new ItemChangeDelegate(_ItemChange);
					this.Invoke(d, new object[] { taskData });
				}
				else
				{
					_ItemChange(taskData);
				}
			}
			catch (Exception ex)
			{
				ShowUnhandledException(ex, "Error compensating for external task changes");
			}
		}

		/// <summary>
		/// Runs on the UI thread. It finds the node whose entry ID matches and overwrites its
		/// existing data object in place, so the node keeps its position and identity. Changes to
		/// tasks that are not in this tree are ignored.
		/// </summary>
		private void _ItemChange(ProjectTaskData taskData)
		{
			string entryID = (string)taskData.GetValue(TaskField.EntryID);
			TreeListNode node = this.FindByEntryID(entryID);
			if (node != null)
			{
				ProjectTaskData oldTaskData = (ProjectTaskData)node.Tag;

				IxdedorProjectTrace("OldTaskData: " + oldTaskData.ToString());

				oldTaskData.SetRowData(node, (string)taskData.GetValue(TaskField.Subject), (string)taskData.GetValue(TaskField.PriorityAndRank),
					(TaskHelper.FlagType)taskData.GetValue(TaskField.Flag), (DateTime)taskData.GetValue(TaskField.StartDate),
					(DateTime)taskData.GetValue(TaskField.DueDate), (int)taskData.GetValue(TaskField.PercentComplete), (string)taskData.GetValue(TaskField.EntryID),
					(string)taskData.GetValue(TaskField.MyID), (string)taskData.GetValue(TaskField.FullPath), (OutlookHelper.OutlinerType)taskData.GetValue(TaskField.Type),
					(OlTaskStatus)taskData.GetValue(TaskField.Status), (string)taskData.GetValue(TaskField.SortKey), (OlTaskOwnership)taskData.GetValue(TaskField.Ownership),
					(bool)taskData.GetValue(TaskField.Expanded), (string)taskData.GetValue(TaskField.Owner), (string)taskData.GetValue(TaskField.Categories));

				// The parent is recalculated after the child's values change, so that fields
				// derived from the children reflect the new data.
				UpdateCascadingFields(node.ParentNode);

				IxdedorProjectTrace("NewTaskData: " + taskData.ToString());

				if (this.TaskChangedOutsideOfProjects != null)
				{
					this.TaskChangedOutsideOfProjects(entryID);
				}
			}
		}

		/// <summary>
		/// The removal event does not say which item went away, so the whole tree is reloaded. If
		/// called off the UI thread, the method re-invokes itself on the control's thread.
		/// </summary>
		private void ItemRemove(object sender)
		{
			if (this.InvokeRequired)
			{
				ItemRemoveDelegate d = new ItemRemoveDelegate(ItemRemove);
				this.Invoke(d, new object[] { sender });
			}
			else
			{
				// The cursor key is captured before Reload, because the reload replaces the nodes.
				// Afterward the key is used to put the focus back on the same task.
				string savedCursorKey = this.CursorKey();
				IxdedorProjectTrace("Item Removed");

				this.Reload();
				TreeFixUp(true);
				SetCursorFromKey(savedCursorKey);
			}
		}

		/// <summary>
		/// Turns outline keystrokes into tree actions before the focused control sees them.
		/// Returning true consumes the key. Keys with no match here, and keys pressed while the
		/// tree is empty or absent, go to the base handling.
		/// </summary>
		protected override bool ProcessCmdKey(ref System.Windows.Forms.Message m, Keys keyData)
		{
			try
			{
				if (treeList == null)
				{
					return base.ProcessCmdKey(ref m, keyData);
				}

				if (this.IsClear())
				{
					return base.ProcessCmdKey(ref m, keyData);
				}

				switch (m.Msg)
				{
					case Win32.WM_KEYDOWN:
						{

							// Masking with KeyCode strips Shift, Ctrl and Alt, so Shift+Tab
							// matches the Tab case. The modifiers are tested separately afterward.
							switch (keyData & Keys.KeyCode)
							{
								case Keys.Tab:
								case Keys.Return:
								case Keys.Left:
								case Keys.Right:
									// These keys have special meaning only while the outline text
									// is being edited. In other columns, or when no editor is
									// open, they fall through to normal handling.
									if (treeList.FocusedColumn == Outline && treeList.ActiveEditor != null)
									{
										switch (keyData & Keys.KeyCode)
										{
											case Keys.Return:
												this.OnNewTask();
												return (true);


											case Keys.Tab:
												if ((keyData & Keys.Shift) == Keys.Shift)
												{
													// Both branch moves run as post-editor actions, so
													// the pending text edit is saved before the tree
													// structure changes.
													this.OnAction(new PostEditorAction(this.DemoteBranch));
												}
												else
												{
													this.OnAction(new PostEditorAction(this.PromoteBranch));
												}

												return (true);

											case Keys.Right:
												TextEdit eRight = (TextEdit)this.treeList.ActiveEditor;
												// The caret must be at the end of the text with
												// nothing selected. Right then posts the edit, moves
												// to the next visible node, reopens the editor there
												// and puts the caret at position 0, so arrowing
												// feels like moving through continuous text.
												if (eRight.SelectionLength == 0 && eRight.SelectionStart == eRight.Text.Length)
												{
													this.treeList.PostEditor();
													this.treeList.MoveNextVisible();
													this.treeList.ShowEditor();
													eRight = (TextEdit)this.treeList.ActiveEditor;
													eRight.SelectionStart = 0;
													this.SetFocusAndSelection(this.treeList.FocusedNode);

													return (true);
												}
												break;

											case Keys.Left:
												TextEdit eLeft = (TextEdit)this.treeList.ActiveEditor;
												// This mirrors the Right case: with the caret at
												// position 0, Left moves to the previous visible
												// node and puts the caret after its last character.
												if (eLeft.SelectionLength == 0 && eLeft.SelectionStart == 0)
												{
													this.treeList.PostEditor();
													this.treeList.MovePrevVisible();
													this.treeList.ShowEditor();
													eLeft = (TextEdit)this.treeList.ActiveEditor;
													eLeft.SelectionStart = eLeft.Text.Length;
													this.SetFocusAndSelection(this.treeList.FocusedNode);

													return (true);
												}
												break;
										}
									}

									// In the priority column, Return commits the edit and closes
									// the editor. The key is not consumed, so it still reaches the
									// base handling.
									if (treeList.FocusedColumn == this.PriorityAndRank && treeList.ActiveEditor != null)
									{
										switch (keyData & Keys.KeyCode)
										{
											case Keys.Return:
												treeList.CloseEditor();
												break;
										}
									}

									break;

								case Keys.Up:
									// Ctrl+Up moves the branch if it can and beeps otherwise. The
									// key is consumed either way, so the focus does not also move
									// up a row.
									if ((keyData & Keys.Control) == Keys.Control)
									{
										if (this.CanMoveBranchUp())
										{
											OnAction(new PostEditorAction(this.OnMoveUp));
										}
										else
										{
											Win32.MessageBeep(Win32.MB_DEFAULT);
										}
										return (true);
									}
									break;

								case Keys.Down:
									if ((keyData & Keys.Control) == Keys.Control)
									{
										if (this.CanMoveBranchDown())
										{
											OnAction(new PostEditorAction(this.OnMoveDown));
										}
										else
										{
											Win32.MessageBeep(Win32.MB_DEFAULT);
										}
										return (true);
									}
									break;

								case Keys.D:
									if ((keyData & Keys.Control) == Keys.Control)
									{
										OnDeleteItem();
										return (true);
									}
									break;

								case Keys.Delete:
									// Plain Delete removes the task only when no cell is being
									// edited; inside an editor it stays a text-deletion key.
									// Ctrl+D deletes in both cases.
									if (treeList.ActiveEditor == null)
									{
										OnDeleteItem();
										return (true);
									}
									break;

								case (Keys.Escape):
									if (treeList.ActiveEditor != null)
									{
										treeList.HideEditor();

										return (true);
									}
									break;
							}
							break;
						}
				}

				return base.ProcessCmdKey(ref m, keyData);
			}
			catch (Exception ex)
			{
				ShowUnhandledException(ex, "An unexpected error occurred handling a keystroke.");
			}
			// Reached only after an exception has been reported, so the key is swallowed rather
			// than passed on to a half-updated tree.
			return true; //If it gets this far, don't want the default behaviour to continue.
		}

		/// <summary>
		/// Enables or disables each item by asking Update about the command stored in the item's
		/// Tag. This is the same command object that PopupMenu_Click later passes to Execute.
		/// </summary>
		private void UpdatePopupMenu(CommandBarContextMenu menu)
		{
			for (int i = 0; i < menu.Items.Count; i++)
			{
				menu.Items[i].IsEnabled = this.Update((menu.Items[i].Tag as Garviria.Common.Command.Command));
			}
		}

		private void fShowAsMenu_Popup(object sender, System.EventArgs e)
		{
			// Menu items are created on the first popup only; later popups reuse them. The indices
			// refer to the fixed order in which InitMenus adds the buttons.
			if (fShowAsMenu.Items.Count == 0)
			{
				fShowAsMenu.Items.Add(fCommands[0]);
				fShowAsMenu.Items.Add(fCommands[1]);
			}
			this.UpdatePopupMenu(fShowAsMenu);
		}

		/// <summary>
		/// Unlike the other two menus, this one does not call UpdatePopupMenu, so its items keep
		/// whatever enabled state they already have.
		/// </summary>
		private void fGestureMenu_Popup(object sender, System.EventArgs e)
		{
			if (fGestureMenu.Items.Count == 0)
			{
				fGestureMenu.Items.Add(fCommands[2]);
				fGestureMenu.Items.Add(fCommands[3]);
				fGestureMenu.Items.Add(fCommands[4]);
				fGestureMenu.Items.Add(fCommands[5]);
				fGestureMenu.Items.Add(fCommands[6]);
				fGestureMenu.Items.Add(fCommands[7]);
			}
		}

		private void fRightClickMenu_Popup(object sender, System.EventArgs e)
		{
			if (fRightClickMenu.Items.Count == 0)
			{
				fRightClickMenu.Items.Add(fCommands[12]);
				fRightClickMenu.Items.Add(fCommands[16]);
				fRightClickMenu.Items.Add(fCommands[17]);
				fRightClickMenu.Items.Add(new CommandBarSeparator());
				fRightClickMenu.Items.Add(fCommands[18]);
				fRightClickMenu.Items.Add(new CommandBarSeparator());
				fRightClickMenu.Items.Add(fCommands[19]);
				fRightClickMenu.Items.Add(new CommandBarSeparator());
				fRightClickMenu.Items.Add(fCommands[20]);
				fRightClickMenu.Items.Add(new CommandBarSeparator());
				fRightClickMenu.Items.Add(fCommands[9]);
				fRightClickMenu.Items.Add(fCommands[10]);
				fRightClickMenu.Items.Add(fCommands[11]);
				fRightClickMenu.Items.Add(fCommands[15]);
				fRightClickMenu.Items.Add(new CommandBarSeparator());
				fRightClickMenu.Items.Add(fCommands[13]);
				fRightClickMenu.Items.Add(fCommands[14]);
				fRightClickMenu.Items.Add(new CommandBarSeparator());
				fRightClickMenu.Items.Add(fCommands[8]);
				fRightClickMenu.Items.Add(new CommandBarSeparator());
				fRightClickMenu.Items.Add(fCommands[21]);
			}

			this.UpdatePopupMenu(fRightClickMenu);
		}

		/// <summary>
		/// Creates the shared command buttons and attaches a command object to each one. The popup
		/// handlers pick buttons by index, so the order of the AddButton calls and the Tag
		/// assignments must stay aligned. Inserting a button shifts every later index.
		/// </summary>
		private void InitMenus()
		{
			this.fCommands = new CommandBarItemCollection();

			this.fCommands.AddButton(ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgShowAsGauge), "Show as &Gauge", new System.EventHandler(this.PopupMenu_Click));
			this.fCommands.AddButton(ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgShowAsHeading), "Show as &Heading", new System.EventHandler(this.PopupMenu_Click));
			this.fCommands.AddButton(ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgGestureNotComplete), "&Normal", new System.EventHandler(this.PopupMenu_Click));
			this.fCommands.AddButton(ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgGestureComplete), "&Completed", new System.EventHandler(this.PopupMenu_Click));
			this.fCommands.AddButton(ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgGestureForward), "&Forward", new System.EventHandler(this.PopupMenu_Click));
			this.fCommands.AddButton(ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgGestureDelete), "&Delete", new System.EventHandler(this.PopupMenu_Click));
			this.fCommands.AddButton(ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgGestureDelegate), "Dele&gate", new System.EventHandler(this.PopupMenu_Click));
			this.fCommands.AddButton(ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgGestureInProcess), "&In Process", new System.EventHandler(this.PopupMenu_Click));
			this.fCommands.AddButton(ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgPrint), "&Delete", new System.EventHandler(this.PopupMenu_Click),(Keys.Control|Keys.D));
			this.fCommands.AddButton(ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgCut), "Cu&t", new System.EventHandler(this.PopupMenu_Click));
			this.fCommands.AddButton(ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgCopy), "&Copy", new System.EventHandler(this.PopupMenu_Click));
			this.fCommands.AddButton(ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgPaste), "&Paste", new System.EventHandler(this.PopupMenu_Click));
			this.fCommands.AddButton("&Open", new System.EventHandler(this.PopupMenu_Click));
			this.fCommands.AddButton(ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgUndo), "&Undo", new System.EventHandler(this.PopupMenu_Click));
			this.fCommands.AddButton("Select &All", new System.EventHandler(this.PopupMenu_Click));
			this.fCommands.AddButton("Delete &Text", new System.EventHandler(this.PopupMenu_Click));
			this.fCommands.AddButton(ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgFind), "&Print", new System.EventHandler(this.PopupMenu_Click));
			this.fCommands.AddButton(ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgAppointment), "&Schedule Time", new System.EventHandler(this.PopupMenu_Click));
			this.fCommands.AddButton(ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgAddTasksToProject), "&Insert Task...", new System.EventHandler(this.PopupMenu_Click));
			this.fCommands.AddButton(ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgAssignTask), "&Assign Task...", new System.EventHandler(this.PopupMenu_Click));
			this.fCommands.AddButton("&Remove From Project", new System.EventHandler(this.PopupMenu_Click));
			this.fCommands.AddButton("Field Chooser", new System.EventHandler(this.PopupMenu_Click));

			this.fCommands[0].Tag = new ShowAs(OutlookHelper.OutlinerType.FCGauge);
			this.fCommands[1].Tag = new ShowAs(OutlookHelper.OutlinerType.FCHeading);
			this.fCommands[2].Tag = new Gesture(OlTaskStatus.olTaskNotStarted);
			this.fCommands[3].Tag = new Gesture(OlTaskStatus.olTaskComplete);
			this.fCommands[4].Tag = new Gesture(OlTaskStatus.olTaskDeferred);
			this.fCommands[5].Tag = new Garviria.Common.Command.Delete();
			this.fCommands[6].Tag = new Gesture(OlTaskStatus.olTaskWaiting);
			this.fCommands[7].Tag = new Gesture(OlTaskStatus.olTaskInProgress);

			this.fCommands[8].Tag = new Garviria.Common.Command.Delete();

			this.fCommands[9].Tag = new Garviria.Common.Command.Cut();
			this.fCommands[10].Tag = new Garviria.Common.Command.Copy();
			this.fCommands[11].Tag = new Garviria.Common.Command.Paste();

			this.fCommands[12].Tag = new OpenTask();
			this.fCommands[13].Tag = new Garviria.Common.Command.Undo();
			this.fCommands[14].Tag = new SelectAll();
			this.fCommands[15].Tag = new DeleteText();

			this.fCommands[16].Tag = new PrintItem();
			this.fCommands[17].Tag = new ScheduleTime();
			this.fCommands[18].Tag = new InsertTask();
			this.fCommands[19].Tag = new AssignTask();
			this.fCommands[20].Tag = new RemoveFromProject();

			this.fCommands[21].Tag = new FieldChooser();

			this.fShowAsMenu = new CommandBarContextMenu();
			this.fShowAsMenu.Popup += new EventHandler(fShowAsMenu_Popup);

			this.fGestureMenu = new CommandBarContextMenu();
			this.fGestureMenu.Popup += new EventHandler(fGestureMenu_Popup);

			this.fRightClickMenu = new CommandBarContextMenu();
			this.fRightClickMenu.Popup += new EventHandler(fRightClickMenu_Popup);


			// The tree and its in-place editors all share one right-click menu, so the same
			// commands are offered while a cell is being edited.
			this.treeList.ContextMenu = this.fRightClickMenu;
			this.textEditOutline.ContextMenu = this.fRightClickMenu;
			this.buttonEditOwner.ContextMenu = this.fRightClickMenu;
			this.dateEditDueDate.ContextMenu = this.fRightClickMenu;
			this.dateEditStartDate.ContextMenu = this.fRightClickMenu;

			this.buttonEditAlreadyAssigned.Buttons[0].Image = ToolbarImages.GetSmallImage(ToolbarImages.ImageIndex.ImgCopy);


		}

		/// <summary>
		/// Runs the command stored in the Tag of the clicked button. Senders that are not command
		/// bar buttons are ignored.
		/// </summary>
		private void PopupMenu_Click(object sender, EventArgs e)
		{
			try
			{
				CommandBarButtonBase button = sender as CommandBarButtonBase;
				if (button != null)
				{
					this.Execute(button.Tag as Garviria.Common.Command.Command);
				}
			}
			catch (Exception ex)
			{
				ShowUnhandledException(ex, "An unexpected error occurred while processing the popup menu.");
			}
		}


		#region Event Listeners

		/// <summary>
		/// Clicking the state image on a node with children offers the Gauge or Heading display
		/// choices. On a leaf node it offers the status gestures.
		/// </summary>
		private void treeList_StateImageClick(object sender, NodeClickEventArgs e)
		{
			if (e.Node.HasChildren)
			{
				this.fShowAsMenu.Show(this, e.Point);
			}
			else
			{
				this.fGestureMenu.Show(this, e.Point);
			}
		}

		#endregion

		/// <summary>
		/// The Deferred gesture does not set a status. It asks for a date and writes that date into
		/// the due date. Any other gesture writes the status, but only when it differs from the
		/// focused node's current status, which avoids a needless item update.
		/// </summary>
		private void OnGesture(Gesture gesture)
		{
			if (gesture.Status == OlTaskStatus.olTaskDeferred)
			{
				using (MonthPopup f = new MonthPopup())
				{
					if (f.ShowProperlyResizedDialog() == DialogResult.OK)
					{
						this.UpdateItem(TaskField.DueDate, this.treeList.FocusedNode, f.SelectedDate);
					}
				}
			}
			else if (gesture.Status != (OlTaskStatus)((ProjectTaskData)this.treeList.FocusedNode.Tag).GetValue(TaskField.Status))
			{
				Cursor.Current = Cursors.WaitCursor;

				IxdedorProjectTrace("setting gesture to " + gesture.Status.ToString());

				this.UpdateItem(TaskField.Status, this.treeList.FocusedNode, gesture.Status);

				Cursor.Current = Cursors.Default;

			}
		}

		/// <summary>
		/// The display type is written back only when the chosen type differs from the node's
		/// current type.
		/// </summary>
		private void OnShowAs(ShowAs showAs)
		{
			TreeListNode node = this.treeList.FocusedNode;
			if (showAs.OutlinerType != ((OutlookHelper.OutlinerType)((ProjectTaskData)node.Tag).GetValue(TaskField.Type)))
			{
				this.UpdateItem(TaskField.Type, node, showAs.OutlinerType);
			}
		}

		/// <summary>
		/// Raises TaskOpening for each selected task, then defers the actual display to a timer
		/// tick, so the item opens after the current event has finished. Each entry ID is
		/// queued, so the tick shows every selected task.
		/// </summary>
		private void OnOpenTask()
		{
			for (int i = 0; i < this.treeList.Selection.Count; i++)
			{
				ProjectTaskData taskData = (ProjectTaskData)this.treeList.Selection[i].Tag;

				string entryID = (string)taskData.GetValue(TaskField.EntryID);
				if (this.OpeningTask != null)
				{
					this.OpeningTask(entryID);
				}
				openingTaskEntryIDs.Enqueue(entryID);
				openingTaskTimer.Start();
			}
		}

		void openingTaskTimer_Tick(object sender, EventArgs e)
		{
			openingTaskTimer.Stop();
			while (openingTaskEntryIDs.Count > 0)
			{
				outlookHelper.DisplayItem(openingTaskEntryIDs.Dequeue());
			}

		}

		/// <summary>
		/// Open requires a loaded tree with at least one selected node. The menu uses this to
		/// enable or disable the Open item.
		/// </summary>
		private bool CanOpenTask()
		{
			if (this.IsClear())
			{
				return false;
			}

			if ((this.treeList != null) && (this.treeList.Selection.Count > 0))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Prints each selected task by its entry ID, one call per node, in selection order.
		/// </summary>
		private void OnPrintItem()
		{
			for (int i = 0; i < this.treeList.Selection.Count; i++)
			{
				ProjectTaskData taskData = (ProjectTaskData)this.treeList.Selection[i].Tag;

				outlookHelper.PrintItem((string)taskData.GetValue(TaskField.EntryID));
			}
		}

		private bool CanPrintItem()
		{
			if (this.IsClear())
			{
				return false;
			}

			if ((this.treeList != null) && (this.treeList.Selection.Count > 0))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// For each selected task, opens a new appointment prefilled with the task's subject,
		/// categories and body. The appointment is shown without blocking, so the user chooses the
		/// time.
		/// </summary>
		public void OnScheduleTime()
		{
			ProjectTaskData taskData = null;
			TaskItem taskItem = null;
			AppointmentItem appointmentItem = null;

			for (int i = 0; i < this.treeList.Selection.Count; i++)
			{
				// Errors are caught for each task, so one failing item is reported and the
				// remaining selected tasks are still processed.
				try
				{
					taskData = (ProjectTaskData)this.treeList.Selection[i].Tag;
					taskItem = (TaskItem)this.outlookHelper.GetItemByID((string)taskData.GetValue(TaskField.EntryID));

					appointmentItem = (AppointmentItem)NordeRixSuiteAddIn.Connect.ApplicationObject.CreateItem(OlItemType.olAppointmentItem);
					appointmentItem.Subject = taskItem.Subject;
					appointmentItem.Categories = taskItem.Categories;
					appointmentItem.Body = taskItem.Body;

					appointmentItem.Display(false);
				}
				catch (Exception ex)
				{
					ShowUnhandledException(ex, "An unexpected error occurred while scheduling a time for a task.");
				}
				finally
				{
					// Both COM references are released and set back to null on every pass,
					// including failed ones. This keeps a failed pass from leaving an earlier
					// item's reference in place for the next pass.
					if (taskItem != null)
					{
						NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(taskItem);
						taskItem = null;
					}

					if (appointmentItem != null)
					{
						NordeRixSuiteAddIn.Connect.CleanlyReleaseComObject(appointmentItem);
						appointmentItem = null;
					}
				}
			}
		}

	}
}
