/*
 * Drives the weekly planning page's master task grid and day grids with mouse, keyboard and menu
 * events raised through reflection. It checks the grids and the tasks stored in the default Tasks
 * folder. TypeNewRow types into a grid's add row and commits it, Subjects reads the Subject column
 * in display order, and Day builds the control names of a weekday's grid and view. Several tests
 * restart Outlook on the same store and reopen the page, so their last assertions read what was
 * saved. Inspector answers and drag presses come from CalendarTests and CompassTests.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Microsoft.Office.Interop.Outlook;
using NordeRixSuiteAddIn;
using WeeklyPlanning.WeeklyPlanningControls;
using WeeklyPlanning.WeeklyPlanningPages;
using Xunit;

namespace WeeklyPlanning.Tests
{
	/// <summary>The weekly planning folder's page: a master task added and moved to a day of the week.</summary>
	[Collection("Registry")]
	public class MasterTasksTests
	{
		/// <summary>
		/// Focusing NewItemRowHandle targets the add row. CloseEditor puts the text into the row,
		/// and UpdateCurrentRow ends the row, which is when the grid adds it. The pump then lets
		/// the page save the task.
		/// </summary>
		internal static void TypeNewRow(GridView view, string column, string text)
		{
			view.FocusedRowHandle = GridControl.NewItemRowHandle;
			view.FocusedColumn = view.Columns[column];
			view.ShowEditor();
			view.ActiveEditor.Text = text;
			view.CloseEditor();
			view.UpdateCurrentRow();
			Planner.Pump(300);
		}

		internal static string[] Subjects(GridView view)
		{
			// Reads row handles 0 to RowCount-1, so the array follows the grid's current display
			// order.
			return Enumerable.Range(0, view.RowCount).Select(i => (string)view.GetRowCellValue(i, "Subject")).ToArray();
		}

		/// <summary>The name of the day's grid and view in the daily tasks (Monday's grid is gridControMON).</summary>
		internal static string[] Day(DayOfWeek day)
		{
			// Takes the first three letters of the day's enum name; Tuesday gives gridControlTue
			// and gridViewTue. Only Monday's grid name is spelled differently, gridControMON,
			// while its view is gridViewMon.
			string name = day.ToString().Substring(0, 3);
			return new[] { day == DayOfWeek.Monday ? "gridControMON" : "gridControl" + name, "gridView" + name };
		}

		[Fact]
		public void DoubleClickOnASubjectOpensTheTask()
		{
			using (Planner planner = new Planner())
			{
				WeeklyPlanningMasterTasksPage page = planner.Open<WeeklyPlanningMasterTasksPage>(Connect.Folder.WeeklyPlanning);
				usrMasterTasks master = Planner.Field<usrMasterTasks>(page, "usrMasterTasks1");
				GridControl grid = Planner.Field<GridControl>(master, "gridMasterTasks");
				GridView view = Planner.Field<GridView>(master, "gridViewMasterTask");
				TypeNewRow(view, "Subject", "Renew the passport");
				TypeNewRow(view, "Subject", "Sort the photos");

				// The first click on a Subject cell that is not focused only focuses it; the second makes the double-click.
				int row = Enumerable.Range(0, view.RowCount).First(i => i != view.FocusedRowHandle);
				// The old subject is kept so the test can show later that the row's subject was
				// replaced.
				string subject = Subjects(view)[row];
				// A point 5 pixels inside the Subject cell, in grid coordinates. The real cursor
				// is moved to the same point on screen as well as passed in the event args.
				Point at = view.GetCellBounds(row, view.Columns["Subject"]).Location + new Size(5, 5);
				MouseEventArgs press = new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0);
				Cursor.Position = grid.PointToScreen(at);
				Planner.Call(grid, "OnMouseDown", press);
				Planner.Call(grid, "OnMouseUp", press);
				Planner.Call(grid, "OnClick", press);
				// No editor is open after the first click, so that click only focused the row.
				Assert.Null(view.ActiveEditor);
				// Answer handles the inspector that the double-click opens, using
				// CalendarTests.Inspector with a new subject.
				planner.Answer = CalendarTests.Inspector("Tidy the shed", OlRecurrenceType.olRecursWeekly);
				// A click count of 2 marks this press as the second press of the double-click.
				press = new MouseEventArgs(MouseButtons.Left, 2, at.X, at.Y, 0);
				Planner.Call(grid, "OnMouseDown", press);
				Planner.Call(grid, "OnMouseUp", press);
				Planner.Call(grid, "OnDoubleClick", press);
				Planner.Pump(500);
				Assert.Empty(planner.Errors);
				// The opened task was edited: its row now shows the new subject, and the old
				// subject is gone.
				Assert.Contains("Tidy the shed", Subjects(view));
				Assert.DoesNotContain(subject, Subjects(view));
			}
		}

		[Fact]
		public void RightClickOnATaskShowsTheTaskMenu()
		{
			using (Planner planner = new Planner())
			{
				WeeklyPlanningMasterTasksPage page = planner.Open<WeeklyPlanningMasterTasksPage>(Connect.Folder.WeeklyPlanning);
				usrMasterTasks master = Planner.Field<usrMasterTasks>(page, "usrMasterTasks1");
				GridControl grid = Planner.Field<GridControl>(master, "gridMasterTasks");
				GridView view = Planner.Field<GridView>(master, "gridViewMasterTask");
				TypeNewRow(view, "Subject", "Renew the passport");

				// The menu runs its own loop while it is shown, which runs posted calls: this one reads the menu from Mono's popup window and closes it.
				string[] shown = null;
				// Hwnd is an internal type of the platform's Windows Forms; its static windows
				// table holds the native windows it made, which is how the shown popup menu is
				// found.
				Type hwnd = typeof(Form).Assembly.GetType("System.Windows.Forms.Hwnd");
				// Posted before the right-click, so it runs inside the menu's own loop once the
				// menu is up.
				grid.BeginInvoke(new MethodInvoker(delegate
				{
					// A snapshot of the table's values, so closing the menu inside the loop
					// doesn't change the collection being walked.
					foreach (object window in ((System.Collections.Hashtable)hwnd.GetField("windows", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Values.Cast<object>().ToArray())
					{
						Control popup = Control.FromHandle((IntPtr)hwnd.GetField("handle", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window));
						// Skips handles without a control and anything that isn't a visible popup
						// window.
						if (popup == null || popup.GetType().Name != "PopUpWindow" || !popup.Visible) continue;
						Menu menu = Planner.Field<Menu>(popup, "menu");
						shown = menu.MenuItems.Cast<MenuItem>().Select(i => i.Text).ToArray();
						// Deactivating the menu's tracker closes the menu and ends its loop, which
						// lets the right-click call return.
						Planner.Call(Planner.Field<object>(menu, "tracker"), "Deactivate");
					}
				}));
				Point at = view.GetCellBounds(Array.IndexOf(Subjects(view), "Renew the passport"), view.Columns["Subject"]).Location + new Size(5, 5);
				Planner.Call(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, at.X, at.Y, 0));
				Planner.Pump(300);
				// If no popup was found, shown stays null and this assertion fails.
				Assert.Equal(new[] { "Open...", "Print", "Forward...", "Mark Complete", "Assign Task...", "Delete" }, shown);
			}
		}

		[Fact]
		public void PrintOnATaskQueuesAJobNamingIt()
		{
			// A fresh directory for each run, so the single file found under printout afterwards
			// belongs to this test.
			string printSystem = Path.Combine(Path.GetTempPath(), "print-" + Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("PRINT_SYSTEM_DIR", printSystem);
			using (Planner planner = new Planner())
			{
				usrMasterTasks master = Planner.Field<usrMasterTasks>(planner.Open<WeeklyPlanningMasterTasksPage>(Connect.Folder.WeeklyPlanning), "usrMasterTasks1");
				GridView view = Planner.Field<GridView>(master, "gridViewMasterTask");
				TypeNewRow(view, "Subject", "Bravo call the bank");

				// The menu acts on the row under the last mouse-down.
				Planner.Call(master, "gridMasterTasks_MouseDown", Planner.Field<GridControl>(master, "gridMasterTasks"), CompassTests.Press(view, Array.IndexOf(Subjects(view), "Bravo call the bank")));
				// menuItem_Click gets a new item carrying only the caption Print, so the handler
				// picks the action by the item's text.
				Planner.Call(master, "menuItem_Click", new MenuItem("Print"), EventArgs.Empty);
				Assert.Empty(planner.Errors);
				// Exactly one printout file must exist, holding the message class and subject as
				// lines that each end in a newline.
				Assert.Equal("messageClass=IPM.Task\nsubject=Bravo call the bank\n", File.ReadAllText(Directory.GetFiles(Path.Combine(printSystem, "printout")).Single()));
			}
		}

		[Fact]
		public void MasterTaskIsAddedAndMovedToADay()
		{
			using (Planner planner = new Planner())
			{
				WeeklyPlanningMasterTasksPage page = planner.Open<WeeklyPlanningMasterTasksPage>(Connect.Folder.WeeklyPlanning);
				usrMasterTasks master = Planner.Field<usrMasterTasks>(page, "usrMasterTasks1");
				GridView view = Planner.Field<GridView>(master, "gridViewMasterTask");

				TypeNewRow(view, "Subject", "Call the plumber");
				Assert.Contains("Call the plumber", Subjects(view));
				// A task typed into the master list is created in the default Tasks folder.
				TaskItem task = planner.Items(planner.DefaultFolder(OlDefaultFolders.olFolderTasks)).Cast<TaskItem>().Single(t => t.Subject == "Call the plumber");
				Assert.Equal(4501, task.DueDate.Year);

				// Drag it from the master list onto today (days before today show only completed tasks).
				int row = Array.IndexOf(Subjects(view), "Call the plumber");
				// The mouse-down on the task's row picks the task that the drop will move.
				Planner.Call(master, "gridMasterTasks_MouseDown", Planner.Field<GridControl>(master, "gridMasterTasks"), CompassTests.Press(view, row));
				usrDailyTasks daily = Planner.Field<usrDailyTasks>(page, "usrDailyTasks1");
				// The drop target is today's grid, found by name through Day; index 0 is the grid,
				// index 1 the view.
				CompassTests.Drop(daily, "grid_DragDrop", Planner.Field<GridControl>(daily, Day(DateTime.Today.DayOfWeek)[0]), new Point(20, 30));
				Assert.Empty(planner.Errors);

				task = planner.Items(planner.DefaultFolder(OlDefaultFolders.olFolderTasks)).Cast<TaskItem>().Single(t => t.Subject == "Call the plumber");
				// Only the date part is compared, so any time of day on today passes.
				Assert.Equal(DateTime.Today, task.DueDate.Date);

				planner.Restart();
				page = planner.Open<WeeklyPlanningMasterTasksPage>(Connect.Folder.WeeklyPlanning);
				daily = Planner.Field<usrDailyTasks>(page, "usrDailyTasks1");
				// After the restart the task is listed in today's view and no longer in the master
				// list, so the move was saved.
				Assert.Contains("Call the plumber", Subjects(Planner.Field<GridView>(daily, Day(DateTime.Today.DayOfWeek)[1])));
				Assert.DoesNotContain("Call the plumber", Subjects(Planner.Field<GridView>(Planner.Field<usrMasterTasks>(page, "usrMasterTasks1"), "gridViewMasterTask")));
			}
		}

		[Fact]
		public void SubjectTypedAfterOneClickOnTheAddRowIsStored()
		{
			using (Planner planner = new Planner())
			{
				usrMasterTasks master = Planner.Field<usrMasterTasks>(planner.Open<WeeklyPlanningMasterTasksPage>(Connect.Folder.WeeklyPlanning), "usrMasterTasks1");
				GridControl grid = Planner.Field<GridControl>(master, "gridMasterTasks");
				GridView view = Planner.Field<GridView>(master, "gridViewMasterTask");

				// One click on the add row only focuses its Subject cell; the first character typed goes to the grid (not to a mnemonic) and opens the editor with it.
				Point at = view.GetCellBounds(GridControl.NewItemRowHandle, view.Columns["Subject"]).Location + new Size(5, 5);
				MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0);
				Planner.Call(grid, "OnMouseDown", click);
				Planner.Call(grid, "OnMouseUp", click);
				Planner.Call(grid, "OnClick", click);
				Message key = Message.Create(grid.Handle, 0x102 /* WM_CHAR */, (IntPtr)'A', IntPtr.Zero);
				// False means no mnemonic or shortcut took the character, so it still reaches the
				// grid's WndProc.
				Assert.False(grid.PreProcessMessage(ref key));
				Planner.Call(grid, "WndProc", key);
				// The editor already holds the A that opened it, so the rest of the subject is
				// appended.
				view.ActiveEditor.Text += "lpha plan the trip";
				// Enter: the page swallows it and sends Down on (SendKeys) to the editor, which ends the row.
				Assert.True((bool)Planner.Call(master, "ProcessCmdKey", Message.Create(grid.Handle, 0x100, (IntPtr)Keys.Return, IntPtr.Zero), Keys.Return));
				// The Down that the page sends is raised on the editor directly here; it ends the
				// row and stores the task.
				Planner.Call(view.ActiveEditor, "OnKeyDown", new KeyEventArgs(Keys.Down));
				Planner.Pump(300);
				Assert.Empty(planner.Errors);
				Assert.Equal("B", view.GetRowCellValue(Array.IndexOf(Subjects(view), "Alpha plan the trip"), "Rank"));
				// Exactly one task with this subject exists, so ending the row stored it once.
				Assert.Single(planner.Items(planner.DefaultFolder(OlDefaultFolders.olFolderTasks)).Cast<TaskItem>(), t => t.Subject == "Alpha plan the trip");
			}
		}

		[Fact]
		public void EnterOnASubjectMovesTheHighlightToTheNextTask()
		{
			using (Planner planner = new Planner())
			{
				usrMasterTasks master = Planner.Field<usrMasterTasks>(planner.Open<WeeklyPlanningMasterTasksPage>(Connect.Folder.WeeklyPlanning), "usrMasterTasks1");
				GridView view = Planner.Field<GridView>(master, "gridViewMasterTask");
				TypeNewRow(view, "Subject", "Alpha plan the trip");
				TypeNewRow(view, "Subject", "Bravo call the bank");
				// Row 0 is focused with its Subject editor open, the state after clicking into the
				// first subject.
				view.FocusedRowHandle = 0;
				view.FocusedColumn = view.Columns["Subject"];
				view.ShowEditor();
				// Enter: the page sends Down on (SendKeys) to the editor; the task that the keys now reach is the highlighted one.
				Planner.Call(view.ActiveEditor, "OnKeyDown", new KeyEventArgs(Keys.Down));
				// Down moves focus to row 1 and leaves it as the only selected row.
				Assert.Equal(1, view.FocusedRowHandle);
				Assert.Equal(new[] { 1 }, view.GetSelectedRows());
			}
		}

		[Fact]
		public void MasterTaskMadeWithNewTaskIsListedWithItsCategory()
		{
			using (Planner planner = new Planner())
			{
				usrMasterTasks master = Planner.Field<usrMasterTasks>(planner.Open<WeeklyPlanningMasterTasksPage>(Connect.Folder.WeeklyPlanning), "usrMasterTasks1");
				// The category picked in the combo box is the one the new task is expected to
				// carry.
				Planner.Field<ComboBox>(master, "cmbMasterTasks").SelectedItem = "Blue Category";
				planner.Answer = CalendarTests.Inspector("Plan the garden", OlRecurrenceType.olRecursWeekly);
				// New Task... opens an inspector, which Answer fills in with the subject and a
				// weekly recurrence.
				Planner.Call(master, "menuItem_Click", new MenuItem("New Task..."), EventArgs.Empty);
				Planner.Pump(800);

				// A later load reads the task's categories, a list of strings, for the hidden Categories column.
				planner.Restart();
				master = Planner.Field<usrMasterTasks>(planner.Open<WeeklyPlanningMasterTasksPage>(Connect.Folder.WeeklyPlanning), "usrMasterTasks1");
				GridView view = Planner.Field<GridView>(master, "gridViewMasterTask");
				// Exactly one row is listed, so no other task was created along the way.
				Assert.Equal(new[] { "Plan the garden" }, Subjects(view));
				Assert.Equal("Blue Category", view.GetRowCellValue(0, "Categories"));
				Assert.Empty(planner.Errors);
			}
		}
	}
}
