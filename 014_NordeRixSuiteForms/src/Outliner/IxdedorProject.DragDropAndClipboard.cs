/*
 * Handles drag-and-drop, clipboard and add-task commands for the project outline tree, and builds
 * an HTML status summary. All drag events go through DragHelper, which reads task entry IDs from
 * the drag data, works out and paints the drop line, and on drop passes the IDs with a computed
 * parent and next node to InsertClipboardData. The fields dragNode, dragTop and dragY are shared
 * between drag calls and reset on enter and leave, so each drag starts with no remembered
 * position. The Can... methods enable commands and return false whenever IsClear() holds. The
 * On... methods act on the open text editor when it has a selection and on whole branches
 * otherwise.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

using System.Runtime;
using System.Runtime.InteropServices;


using System.Text;									// StringBuilder
using System.Text.RegularExpressions;				// Regular expressions

using Garviria.Common;

using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Handler;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.ViewInfo;

using OLXLib;

using NordeRixSuiteForms;
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;

using Microsoft.Office.Interop.Outlook;

namespace NordeRixSuiteForms.Outliner
{
	public partial class IxdedorProject : System.Windows.Forms.UserControl, ICommandTarget
	{
		/// <summary>
		/// Shared by DragEnter, DragOver and DragDrop, with bDrop true only from DragDrop, where a
		/// valid position also inserts the dragged tasks. Returns None when the data holds no task
		/// entry IDs for this store, and Move in every other case, including Ctrl copies and
		/// invalid positions.
		/// </summary>
		private System.Windows.Forms.DragDropEffects DragHelper( object sender, System.Windows.Forms.DragEventArgs e, bool bDrop )
		{
			string[] entryIDs = null;
			// Data that GetFCTaskDataObject cannot read as task entry IDs for the current store is
			// rejected here, before anything is drawn or inserted.
			if ( !HomePageHelper.GetFCTaskDataObject( e.Data, ref entryIDs, outlookHelper.StoreID ) ) { return System.Windows.Forms.DragDropEffects.None; }

			TreeList list = sender as TreeList;

			// The test point is moved up half a row so the drop goes at the row boundary nearest
			// the pointer: with a row height of 20 and the pointer at client y 105, the test runs
			// at 95, and the drop goes after the row that contains 95.
			int rowMid = list.ViewInfo.RowHeight / 2;
			Point mousePointHit = list.PointToClient( new Point( e.X, e.Y - rowMid ) );
			// A second point one row lower finds the row just below the drop line, so both
			// neighbours of the line can be checked against the dragged items.
			Point mousePointMid = new Point( mousePointHit.X, mousePointHit.Y + list.ViewInfo.RowHeight );
			TreeListHitInfo hitHit = list.CalcHitInfo( mousePointHit );
			TreeListHitInfo hitMid = list.CalcHitInfo( mousePointMid );

			// A point on empty or last-empty area is not on a row, and is treated as a drop before
			// the first visible node.
			bool hitTop = false;
			if ( (hitHit.HitInfoType == HitInfoType.LastEmpty)
				||(hitHit.HitInfoType == HitInfoType.Empty) ) { hitTop = true; }

			// The line is a 2-pixel band ending at the bottom edge of the hit row, spanning the
			// list width minus one pixel on each side.
			Rectangle lineBounds = new Rectangle( 1, hitHit.Bounds.Bottom - 2, list.Width - 2, 2 );
			int yLine = lineBounds.Bottom;

			// A drop is rejected when any dragged entry ID matches the task just above or just
			// below the line, because that would drop a task next to itself.
			bool bValid = false;
			if ( hitTop || (hitHit.Node != null) ) { bValid = true; }
			string nodeMid = hitMid.Node == null ? "" : (((ProjectTaskData)hitMid.Node.Tag).GetValue( TaskField.EntryID ) as string);
			string nodeHit = hitHit.Node == null ? "" : (((ProjectTaskData)hitHit.Node.Tag).GetValue( TaskField.EntryID ) as string);
			foreach ( string entryID in entryIDs )
			{
				if ( (entryID == nodeMid) || (entryID == nodeHit) ) { bValid = false; }
			}
			// NoY records that no line is shown, so the redraw test notices a change from a valid
			// position to an invalid one.
			if ( !bValid ) { yLine = NoY; }


			// Check to determine whether or not to redraw
			if ( (dragNode != hitHit.Node) || (dragTop != hitTop) || (dragY != yLine) )
			{
				// erase previous drag-line
				list.Invalidate();

				// Because the last node, top flag and line position are remembered, the list is
				// invalidated only when the drop position changes, not on every DragOver.
				dragNode = hitHit.Node;
				dragTop = hitTop;
				dragY = yLine;
			}

			// Draw line in current location
			if ( bValid )
			{
				// The line is painted straight onto the control's surface on each call, and the
				// Invalidate above erases it on the next repaint.
				Graphics graphics = list.CreateGraphics();
				Pen myPen = new Pen( Color.FromArgb( 255, 0, 0 ), 4 );
				System.Drawing.Brush myBrush = new SolidBrush( Color.FromArgb( 255, 0, 0 ) );
				graphics.FillRectangle( myBrush, lineBounds );
				myBrush.Dispose();
				myPen.Dispose();
				graphics.Dispose();
			}

			if ( bDrop && bValid )
			{
				// With the CTRL key, create a copy
				bool copyNodes = false;
				// Copying also needs the drag source to allow Copy. Bit value 8 in KeyState is the
				// Ctrl key.
				if ( ((e.KeyState & 8) == 8) && ((e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy) )
				{
					copyNodes = true;
				}

				TreeListNode oldNode = null;
				TreeListNode newNextNode = null;
				TreeListNode newParentNode = null;

				if ( hitTop )
				{
					oldNode = null;
					newParentNode = null;
					// A drop at the top goes to root level, before the first visible node.
					newNextNode = list.GetNodeByVisibleIndex( 0 );
				}
				else
				{
					// Example: if the hit row is at level 1 and the next visible row is at level
					// 2, the hit row shows its children, so the tasks become its first children.
					// In any other case they become siblings placed right after it.
					oldNode = hitHit.Node;
					// The node shown right after the hit row is the insertion point, and it is
					// null when the hit row is the last visible one.
					newNextNode = list.GetNodeByVisibleIndex( list.GetVisibleIndexByNode( hitHit.Node ) + 1 );

					// Determine whether nodes will be children or siblings
					if ( (newNextNode != null) && (newNextNode.Level == hitHit.Node.Level + 1) )
					{
						// child, so parent node is selected node
						newParentNode = hitHit.Node;
					}
					else
					{
						// sibling, so parent node is selected node's parent
						newParentNode = GetParentNode( hitHit.Node );
					}
				}



				// copyNodes carries the Ctrl choice into InsertClipboardData, and allowLinked is
				// always true for drops.
				InsertClipboardData( entryIDs, copyNodes, newParentNode, newNextNode, true /* allowLinked */ );
			}

			return DragDropEffects.Move;
		}

		private void treeList_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Clearing the remembered position makes the first DragHelper call invalidate the list
			// and store a fresh position.
			dragY = NoY;
			dragTop = false;
			dragNode = null;

			e.Effect = DragHelper( sender, e, false );
		}

		private void treeList_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			e.Effect = DragHelper( sender, e, false );
		}

		private void treeList_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// The selection is narrowed to the focused node before the insert runs.
			treeList.Selection.Clear();
			treeList.Selection.Add( treeList.FocusedNode );
			e.Effect = DragHelper( sender, e, true );
		}

		private void treeList_DragLeave(object sender, System.EventArgs e)
		{
			// Resetting the drag state means a later DragEnter starts without a stale line
			// position. The selection is narrowed to the focused node, as on drop.
			dragY = NoY;
			dragTop = false;
			dragNode = null;

			treeList.Selection.Clear();
			treeList.Selection.Add( treeList.FocusedNode );
		}


		#region Add Tasks...

		/// <summary>
		/// Enabled whenever IsClear() is false, with no further condition.
		/// </summary>
		private bool CanAddTasks()
		{
			if ( IsClear() ) {return false;}

			return ( true );
		}

		/// <summary>
		/// Adds each task selected in the AddTasksToProject dialog to the end of the project, one
		/// at a time. A failure shows a message and the loop moves on to the next task. Afterwards
		/// the tree is reloaded, a totals message is shown and TreeFixUp runs.
		/// </summary>
		private void OnAddTasks()
		{
			AddTasksToProject dlg = new AddTasksToProject();
			if ( dlg.ShowDialog( this ) == DialogResult.OK )
			{
				Cursor.Current = Cursors.WaitCursor;
				// Get first sort key
				string nextSortKey = "";
				// GetLastDescendent(null) gives the last node of the whole tree, and its sort key
				// is the starting point, so new tasks go after everything already in the project.
				// With an empty tree the first key is derived from an empty key.
				TreeListNode node = GetLastDescendent( null );
				if ( node != null )
				{
					nextSortKey = ((ProjectTaskData)node.Tag).GetValue( TaskField.SortKey ) as string;
				}
				// Go through selected tasks and add them
				long tasksAdded = 0;
				// Counters drive the final message, which changes form when at least one task
				// failed.
				long failures = 0;
				foreach ( System.Windows.Forms.ListViewItem item in dlg.TaskList.SelectedItems )
				{
					AddTasksToProject.TaskTag tag = item.Tag as AddTasksToProject.TaskTag;
					if ( tag != null )
					{
						if ( tag.EntryID.Length > 0 )
						{
							string subject = "Unknown";
							TaskItem task = null;
							try
							{
								task = (TaskItem)outlookHelper.GetItemByID( tag.EntryID );
								subject = task.Subject;
								// Each key comes from TumblerSplit of the previous key, so keys
								// are chained in selection order. The key is computed before
								// PutItemInProject, so a task that fails still uses one up.
								nextSortKey = Tumbler.TumblerSplit( nextSortKey, "" );
								// Delegated tasks raise the owner alert
								if ( task.Ownership == OlTaskOwnership.olDelegatedTask )
								{
									// The timer is started here instead of the alert being shown
									// inside the loop. Because the field is overwritten, several
									// delegated tasks leave only the last subject in it.
									fOwnerAlertSubject = subject;
									ownerAlertTimer.Start();
								}
								fProject.PutItemInProject( task, nextSortKey, OutlookHelper.OutlinerType.FCProject );
								task.Save();
								tasksAdded++;
							}
							catch ( System.Exception ex )
							{
								// subject stays "Unknown" when the item could not be fetched or
								// cast to TaskItem.
								MessageBox.Show( string.Format( "Failed to add task '{0}' to '{1}'.\r\n\r\nDetails: {2}", subject, fProject.Name, ex.Message ), "Failed To Add Task", MessageBoxButtons.OK, MessageBoxIcon.Hand );
								failures++;
							}
							finally
							{
								if ( task != null )
								{
									// The COM reference is released in finally, so each Outlook
									// item is freed whether or not adding it succeeded.
									Connect.CleanlyReleaseComObject( task );
									task = null;
								}
							}
						}
					}
				}
				// Reload rebuilds the tree so the added tasks appear. The project window state is
				// set only when the tree has at least one node.
				Reload();
				if ( treeList.Nodes.Count > 0 ) { SetWindowState( WindowState.Project ); }
				Cursor.Current = Cursors.Default;
				if ( failures > 0 )
				{
					// Example: with 3 tasks selected and 1 failing, this reports 2 added and 1
					// failure, and that failure has already shown its own message.
					MessageBox.Show( this, string.Format( "Tasks successfully added: {0}\r\nTask add failures: {1}", tasksAdded.ToString(), failures.ToString() ), "Task Add Status", MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
				}
				else
				{
					MessageBox.Show( this, string.Format( "Successfully added {0} task(s) to project '{1}'", tasksAdded.ToString(), fProject.Name ), "Task Add Status", MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
				}
				TreeFixUp( false );
			}
		}

		#endregion

		#region Cut...

		private bool CanCut()
		{
			if ( IsClear() ) {return false;}

			// Cut and Copy need a focused node, but OnCut and OnCopy may still act on the editor's
			// selected text instead of the branch.
			return ( treeList.FocusedNode != null );
		}

		#endregion

		#region Copy...

		private bool CanCopy()
		{
			if ( IsClear() ) {return false;}

			return ( treeList.FocusedNode != null );
		}

		#endregion

		#region Paste...

		private bool CanPaste()
		{
			if ( IsClear() ) {return false;}

			// A branch on the clipboard takes priority. Otherwise plain text can be pasted only
			// into an open editor on the focused node.
			if ( CanPasteBranch() ) { return true; }

			System.Windows.Forms.IDataObject dataObject = Clipboard.GetDataObject();

			if ( (treeList.FocusedNode != null) && (treeList.ActiveEditor != null)
				&& ( dataObject != null ) && dataObject.GetDataPresent( DataFormats.Text ) ) { return true; }

			return ( false );
		}

		#endregion

		#region Delete Text...

		private bool CanDeleteText()
		{
			if ( IsClear() ) {return false;}

			// A null ActiveEditor means no cell is being edited, and then the command is disabled.
			TextEdit edit = (TextEdit)treeList.ActiveEditor;
			return ((edit != null) && (edit.SelectionLength > 0));
		}

		#endregion

		#region Paste Branch...

		private bool CanPasteBranch()
		{
			if ( IsClear() ) {return false;}

			if ( treeList.FocusedNode == null ) { return false; }
			string[] entryIDs = null;
			// The clipboard must hold task entry IDs for the current store.
			return ( HomePageHelper.GetFCTaskDataObject( Clipboard.GetDataObject(), ref entryIDs, outlookHelper.StoreID ) );
		}

		#endregion

		#region Undo...

		private bool CanUndo()
		{
			if ( IsClear() ) {return false;}

			TextEdit edit = (TextEdit)treeList.ActiveEditor;
			return ((edit != null) && (edit.CanUndo));
		}

		#endregion

		#region Select All...

		private bool CanSelectAll()
		{
			if ( IsClear() ) {return false;}

			TextEdit edit = (TextEdit)treeList.ActiveEditor;
			// Enabled only while some text is still unselected. An empty editor gives 0 < 0, so
			// the command is disabled.
			return ((edit != null) && (edit.SelectionLength < edit.Text.Length));
		}

		#endregion

		#region OnAction...

		/// <summary>
		/// Text selected in an open editor takes priority. Otherwise OnAction runs OnCutBranch as a
		/// PostEditorAction to cut the focused branch.
		/// </summary>
		private void OnCut()
		{
			TextEdit edit = (TextEdit)treeList.ActiveEditor;
			if ( (edit != null) && (edit.SelectionLength > 0) )
			{
				edit.Cut();
			}
			else
			{
				OnAction( new PostEditorAction( OnCutBranch ) );
			}
		}

		private void OnCopy()
		{
			// Works the same way as OnCut, copying the editor's selection or, through OnAction,
			// the focused branch.
			TextEdit edit = (TextEdit)treeList.ActiveEditor;
			if ( (edit != null) && (edit.SelectionLength > 0) )
			{
				edit.Copy();
			}
			else
			{
				OnAction( new PostEditorAction( OnCopyBranch ) );
			}
		}
		private void OnPaste()
		{
			string[] entryIDs = null;
			bool linked = false;
			// The pasted tasks go right after the focused node, by the same child-or-sibling rule
			// as a drop. The call always passes copyNodes false and allowLinked true.
			if ( HomePageHelper.GetFCTaskDataObject( Clipboard.GetDataObject(), ref entryIDs, ref linked, outlookHelper.StoreID ) )
			{
				TreeListNode newNextNode = treeList.GetNodeByVisibleIndex( treeList.GetVisibleIndexByNode( treeList.FocusedNode ) + 1 );
				TreeListNode newParentNode = null;

				if ( (newNextNode != null) && (newNextNode.Level == treeList.FocusedNode.Level + 1) )
				{
					// child, so parent node is selected node
					newParentNode = treeList.FocusedNode;
				}
				else
				{
					// sibling, so parent node is selected node's parent
					newParentNode = GetParentNode( treeList.FocusedNode );
				}

				InsertClipboardData( entryIDs, false, newParentNode, newNextNode, true );
			}
			else
			{
				// When the clipboard holds no task IDs, plain text goes into the open editor, if
				// there is one.
				TextEdit edit = treeList.ActiveEditor as TextEdit;
				if ( edit != null ) { edit.Paste(); }
			}
		}
		private void OnDeleteText()
		{
			// Sends a Delete keystroke to the focused control, which removes the editor's selected
			// text that CanDeleteText requires.
			SendKeys.SendWait("{DEL}");
		}

		private void OnUndo()
		{
			TextEdit edit = (TextEdit)treeList.ActiveEditor;
			edit.Undo();
		}

		private void OnSelectAll()
		{
			TextEdit edit = (TextEdit)treeList.ActiveEditor;
			edit.SelectAll();
		}

		private void OnCutBranch()
		{
			// CollectEntryIDs with mustFree true gathers the IDs. The data object built from them
			// is put on the clipboard, where CanPasteBranch and OnPaste read it back.
			string[] entryIDs = CollectEntryIDs( true /* mustFree */ );
			DataObject data = OutlookHelper.CreateFCTaskDataObject( entryIDs, outlookHelper.StoreID, false );
			Clipboard.SetDataObject( data );
		}
		#endregion

		/// <summary>
		/// Builds two HTML tables. The first is a grey header with the project, an optional item,
		/// the report date and percent complete. The second holds the Dates, Duration, Work and two
		/// Task Status sections. Each percentage is an integer share of the sum of the three status
		/// counts.
		/// </summary>
		public string GenerateSummaryHtml(
			bool entireProject,
			int percentComplete,
			DateTime startDate,
			DateTime dueDate,
			decimal scheduledDuration,
			decimal remainingDuration,
			int scheduledWork,
			int remainingWork,
			int workComplete,
			int notStartedCount,
			int inProcessCount,
			int completedCount,
			int redCount,
			int yellowCount,
			int greenCount
			)
		{
			string summary =
				string.Format(
				@"<table width='520' border='0' cellpadding='2' cellspacing='0' bgcolor='#CCCCCC'>
				<tr><td nowrap width='60'><strong><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>Project:</font></strong></td>
					<td nowrap width='25'>&nbsp;</td>
					<td nowrap><div align='left'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>{0}</font></div></td>
				</tr>", HtmlText( ProjectName ) );

			string taskSubject;

			if ( !entireProject )
			{
				// When a single item is summarised, its subject is read from the focused node.
				taskSubject = ((ProjectTaskData)treeList.FocusedNode.Tag).GetValue( TaskField.Subject ) as string;
				summary += string.Format(
					@"
					<tr>
						<td nowrap><strong><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>Item:</font></strong></td>
						<td nowrap width='15'>&nbsp;</td>
						<td nowrap> <div align='left'><font face='Verdana, Arial, Helvetica, sans-serif'><font size='2'>{0}</font></font></div></td>
					</tr>", HtmlText( taskSubject ) );
			}

			summary +=
				string.Format(
				@"
				<tr> 
					<td nowrap><strong><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>Report Date:</font></strong></td>
					<td nowrap width='15'>&nbsp;</td>
					<td nowrap> <div align='left'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>{0}</font></div></td>
				</tr>",
				TaskHelper.GetDateDisplayString( DateTime.Today )
				);

			// end the row
			summary += @"
				<tr> 
					<td nowrap colspan='3'>&nbsp;</td>
				</tr>";

			// This fragment ends the first table.
			summary += string.Format(
				@"
				<tr> 
					<td nowrap><font size='2' face='Verdana, Arial, Helvetica, sans-serif'><strong>% Complete:</strong></font></td>
					<td nowrap width='15'>&nbsp;</td>
					<td nowrap> <div align='left'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'><strong>{0}%</strong></font></div></td>
				</tr>
			</table>", percentComplete );

			// Starts the second, five-column table. Each section has a bold heading row, a rule
			// row and label/value rows.
			summary += string.Format(
				@"<table width='520' border='0' cellpadding='0' cellspacing='0'>
				<tr valign='top'> </tr>
				<tr valign='bottom'> 
					<td nowrap colspan='5'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'><strong>Dates</strong></font></td>
				</tr>
				<tr valign='top'> 
					<td nowrap height='0' colspan='5'> <hr size='1' noshade> </td>
				</tr>
				<tr valign='top'> 
					<td nowrap width='20%'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>Start:</font></td>
					<td nowrap width='20%'> <div align='right'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>{0}</font></div></td>
					<td nowrap width='20%'>&nbsp;</td>
					<td nowrap width='20%'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>Finish:</font></td>
					<td nowrap width='20%'> <div align='right'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>{1}</font></div></td>
				</tr>", TaskHelper.GetDateDisplayString( startDate ), TaskHelper.GetDateDisplayString( dueDate ) );

			summary += string.Format(
				@"
				<tr valign='top'> </tr>
				<tr valign='bottom'> 
					<td nowrap colspan='5'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'><strong>Duration</strong></font></td>
				</tr>
				<tr valign='top'> 
					<td nowrap height='0' colspan='5'> <hr size='1' noshade> </td>
				</tr>
				<tr valign='top'> 
					<td nowrap width='20%'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>Scheduled:</font></td>
					<td nowrap width='20%'> <div align='right'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>{0}</font></div></td>
					<td nowrap width='20%'>&nbsp;</td>
					<td nowrap width='20%'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>Remaining:</font></td>
					<td nowrap width='20%'> <div align='right'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>{1}</font></div></td>
				</tr>",
				TaskHelper.GetDurationText( scheduledDuration ),
				TaskHelper.GetDurationText( remainingDuration ) );


			// For each work value, GetWorkUnit picks a unit. GetDisplayWork and GetWorkUnitText
			// then render the number and the unit, joined by a space.
			summary += string.Format(
				@"
				<tr valign='top'> </tr>
				<tr valign='bottom'> 
					<td nowrap colspan='5'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'><strong>Work</strong></font></td>
				</tr>
				<tr valign='top'> 
					<td nowrap height='0' colspan='5'> <hr size='1' noshade> </td>
				</tr>
				<tr valign='top'> 
					<td nowrap width='20%'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>Scheduled:</font></td>
					<td nowrap width='20%'> <div align='right'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>{0}</font></div></td>
					<td nowrap width='20%'>&nbsp;</td>
					<td nowrap width='20%'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>Remaining:</font></td>
					<td nowrap width='20%'> <div align='right'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>{1}</font></div></td>
				</tr>
				<tr valign='top'> 
					<td nowrap width='20%'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>Work to date:</font></td>
					<td nowrap width='20%'> <div align='right'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>{2}</font></div></td>
					<td nowrap colspan='3'>&nbsp;</td>
				</tr>",
				TaskHelper.GetDisplayWork(
					scheduledWork, TaskHelper.GetWorkUnit( scheduledWork ) ) + " " + 
					TaskHelper.GetWorkUnitText( scheduledWork, TaskHelper.GetWorkUnit( scheduledWork ) ),
				TaskHelper.GetDisplayWork(
					remainingWork, TaskHelper.GetWorkUnit( remainingWork ) ) + " " + 
					TaskHelper.GetWorkUnitText( remainingWork, TaskHelper.GetWorkUnit( remainingWork ) ),
				TaskHelper.GetDisplayWork(
					workComplete, TaskHelper.GetWorkUnit( workComplete ) ) + " " + 
					TaskHelper.GetWorkUnitText( workComplete, TaskHelper.GetWorkUnit( workComplete ) ) );

			// Example: 2 not started, 5 in process and 3 completed give 10 tasks and shares of
			// 20%, 50% and 30%. Integer division truncates, so 1 task of 3 shows 33%.
			int totalTasks = notStartedCount + inProcessCount + completedCount;
			int percentBase = Math.Max( totalTasks, 1 );

			summary += string.Format(
				@"
				<tr valign='top'> </tr>
				<tr valign='bottom'> 
					<td nowrap colspan='5'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'><strong>Task Status</strong></font></td>
				</tr>
				<tr valign='top'> 
					<td nowrap height='0' colspan='5'> <hr size='1' noshade> </td>
				</tr>
				<tr valign='top'> 
					<td nowrap width='20%'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>Not Started:</font></td>
					<td nowrap width='20%'> <div align='right'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>{0}</font></div></td>
					<td nowrap width='20%'><div align='right'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>{1}%</font></div></td>
					<td nowrap colspan='2'>&nbsp;</td>
				</tr>
				<tr valign='top'> 
					<td nowrap width='20%'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>In Process:</font></td>
					<td nowrap width='20%'> <div align='right'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>{2}</font></div></td>
					<td nowrap width='20%'><div align='right'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>{3}%</font></div></td>
					<td nowrap colspan='2'>&nbsp;</td>
				</tr>
				<tr valign='top'> 
					<td nowrap width='20%'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>Completed:</font></td>
					<td nowrap width='20%'> <div align='right'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>{4}</font></div></td>
					<td nowrap width='20%'><div align='right'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>{5}%</font></div></td>
					<td nowrap colspan='2'>&nbsp;</td>
				</tr>
				<tr valign='top'> 
					<td nowrap width='20%'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>Total Tasks:</font></td>
					<td nowrap width='20%'><div align='right'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>{6}</font></div></td>
					<td nowrap colspan='3'>&nbsp;</td>
				</tr>",
				notStartedCount, (notStartedCount * 100) / percentBase,
				inProcessCount, ( inProcessCount * 100) / percentBase,
				completedCount, ( completedCount * 100) / percentBase,
				totalTasks );

			// The red, yellow and green counts are divided by the same status total, so their
			// shares are measured against it and not against their own sum.
			summary += string.Format(
				@"
				<tr valign='top'> </tr>
				<tr valign='bottom'> 
					<td nowrap colspan='5'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'><strong>Task Status</strong></font></td>
				</tr>
				<tr valign='top'> 
					<td nowrap height='0' colspan='5'> <hr size='1' noshade> </td>
				</tr>
				<tr valign='top'> 
					<td nowrap width='20%' bgcolor='#FF0000'>&nbsp;</td>
					<td nowrap width='20%'> <div align='right'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>{0}</font></div></td>
					<td nowrap width='20%'><div align='right'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>{1}%</font></div></td>
					<td nowrap colspan='2'>&nbsp;</td>
				</tr>
				<tr valign='top'> 
					<td nowrap width='20%' bgcolor='#FFFF00'>&nbsp;</td>
					<td nowrap width='20%'> <div align='right'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>{2}</font></div></td>
					<td nowrap width='20%'><div align='right'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>{3}%</font></div></td>
					<td nowrap colspan='2'>&nbsp;</td>
				</tr>
				<tr valign='top'> 
					<td nowrap width='20%' bgcolor='#00FF00'>&nbsp;</td>
					<td nowrap width='20%'> <div align='right'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>{4}</font></div></td>
					<td nowrap width='20%'><div align='right'><font size='2' face='Verdana, Arial, Helvetica, sans-serif'>{5}%</font></div></td>
					<td nowrap colspan='2'>&nbsp;</td>
				</tr>",
				redCount, ( redCount * 100) / percentBase,
				yellowCount, ( yellowCount * 100) / percentBase,
				greenCount, ( greenCount * 100) / percentBase );

			// Closes the second table, which the Dates fragment opened.
			summary += @"</table>";

			return summary;
		}
	}
}
