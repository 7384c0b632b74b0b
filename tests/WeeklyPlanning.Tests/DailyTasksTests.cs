/*
 * Works the week's daily task grids the way a user does, then checks the task items saved in
 * Outlook's tasks folder. MasterTasksTests.Day gives the grid and view field names for a weekday,
 * which index 0 and 1 of each pair. Clicks and keys are sent by calling the controls' own
 * handlers, then messages are pumped. The tests restart the planner and read the grid again, so
 * rank, status and subject are shown to come back from the saved item.
 */
using System;
using System.Drawing;
using System.Linq;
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
	/// <summary>The week's daily tasks on the weekly planning page: add a task to today, rank it, complete it.</summary>
	[Collection("Registry")]
	public class DailyTasksTests
	{
		/// <summary>
		/// Rank A1 must be saved as high importance, and completion as the Completed status.
		/// </summary>
		[Fact]
		public void TaskIsAddedRankedAndCompleted()
		{
			using (Planner planner = new Planner())
			{
				WeeklyPlanningMasterTasksPage page = planner.Open<WeeklyPlanningMasterTasksPage>(Connect.Folder.WeeklyPlanning);
				usrDailyTasks daily = Planner.Field<usrDailyTasks>(page, "usrDailyTasks1");
				string[] day = MasterTasksTests.Day(DateTime.Today.DayOfWeek);
				GridControl grid = Planner.Field<GridControl>(daily, day[0]);
				GridView view = Planner.Field<GridView>(daily, day[1]);

				// Typing into today's grid must create a task due today.
				MasterTasksTests.TypeNewRow(view, "Subject", "Pay the bills");
				TaskItem task = planner.Items(planner.DefaultFolder(OlDefaultFolders.olFolderTasks)).Cast<TaskItem>().Single(t => t.Subject == "Pay the bills");
				Assert.Equal(DateTime.Today, task.DueDate.Date);

				// Rank it A1: click the rank cell, type, leave it.
				int row = Array.IndexOf(MasterTasksTests.Subjects(view), "Pay the bills");
				// The page's own mouse-down handler runs before the editor opens, as it would in a
				// real click.
				Planner.Call(daily, "_Grid_MouseDown", grid, CompassTests.Press(view, row));
				view.FocusedRowHandle = row;
				view.FocusedColumn = view.Columns["Rank"];
				view.ShowEditor();
				Control editor = view.ActiveEditor;
				editor.Text = "A1";
				// Leaving the editor is what commits the rank.
				Planner.Call(editor, "OnLeave", EventArgs.Empty);
				Planner.Pump(300);
				// The task is read again because the item read earlier was fetched before the
				// change.
				task = planner.Items(planner.DefaultFolder(OlDefaultFolders.olFolderTasks)).Cast<TaskItem>().Single(t => t.Subject == "Pay the bills");
				Assert.Equal(OlImportance.olImportanceHigh, task.Importance);

				// Complete it: a click on its status box.
				row = Array.IndexOf(MasterTasksTests.Subjects(view), "Pay the bills");
				MouseEventArgs press = CompassTests.Press(view, row);
				Planner.Call(daily, "_Grid_MouseDown", grid, press);
				// The mouse-up goes to the view's handler at x = 12 on the pressed row's y, which
				// is the status box in the first column. The handler's name is built from the view
				// field name.
				Planner.Call(daily, day[1] + "_MouseUp", view, new MouseEventArgs(MouseButtons.Left, 1, 12, press.Y, 0));
				Planner.Pump(300);
				Assert.Empty(planner.Errors);
				task = planner.Items(planner.DefaultFolder(OlDefaultFolders.olFolderTasks)).Cast<TaskItem>().Single(t => t.Subject == "Pay the bills");
				Assert.True(task.Complete, CompassTests.Dump(view) + " status " + task.Status + " y " + press.Y);

				// These values are captured before the restart, so a failure after it can report
				// the task as it was saved.
				string info = task.Complete + " " + task.DateCompleted.ToString("o") + " " + task.Status + " " + task.DueDate.ToString("o") + " " + task.StartDate.ToString("o") + CompassTests.Dump(view);
				planner.Restart();
				page = planner.Open<WeeklyPlanningMasterTasksPage>(Connect.Folder.WeeklyPlanning);
				Assert.True(page != null, string.Join(";", planner.Errors));
				view = Planner.Field<GridView>(Planner.Field<usrDailyTasks>(page, "usrDailyTasks1"), day[1]);
				row = Array.IndexOf(MasterTasksTests.Subjects(view), "Pay the bills");
				Assert.True(row >= 0, info + CompassTests.Dump(view));
				// Both values must survive a restart.
				Assert.Equal("A1", view.GetRowCellValue(row, "Rank"));
				Assert.Equal("Completed", view.GetRowCellValue(row, "Status"));
			}
		}

		[Fact]
		public void TaskTypedIntoTheTopRowIsAdded()
		{
			using (Planner planner = new Planner())
			{
				WeeklyPlanningGoalsPage page = planner.Open<WeeklyPlanningGoalsPage>(Connect.Folder.Goals);
				usrDailyTasks daily = Planner.Field<usrDailyTasks>(page, "usrDailyTasks1");
				string[] day = MasterTasksTests.Day(DateTime.Today.DayOfWeek);
				GridControl grid = Planner.Field<GridControl>(daily, day[0]);
				GridView view = Planner.Field<GridView>(daily, day[1]);

				// A click on the top row's rank cell opens its editor: "A1", Tab, "Pay bills".
				Rectangle rank = view.GetCellBounds(GridControl.NewItemRowHandle, view.Columns["Rank"]);
				// The press is 5 pixels inside the rank cell, so the hit test falls clearly within
				// that cell.
				MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, rank.X + 5, rank.Y + 5, 0);
				Planner.Call(grid, "OnMouseDown", click);
				Planner.Call(grid, "OnMouseUp", click);
				view.ActiveEditor.Text = "A1";
				// Tab moves the editor on to the next cell, which here takes the subject.
				Planner.Call(grid, "ProcessDialogKey", Keys.Tab);
				view.ActiveEditor.Text = "Pay bills";
				// Enter: the page swallows it and sends Down on (SendKeys) to the editor, which leaves the row.
				Assert.True((bool)Planner.Call(daily, "ProcessCmdKey", Message.Create(grid.Handle, 0x100, (IntPtr)Keys.Return, IntPtr.Zero), Keys.Return));
				// The Down key is given straight to the editor, in place of the keystroke sent
				// with SendKeys.
				Planner.Call(view.ActiveEditor, "OnKeyDown", new KeyEventArgs(Keys.Down));
				// The next key reaches the grid, whose editor is closed now.
				Planner.Call(daily, "ProcessCmdKey", Message.Create(grid.Handle, 0x100, (IntPtr)Keys.Down, IntPtr.Zero), Keys.Down);
				// A click away: this day's grid and the next day's lose the focus.
				Planner.Call(grid, "OnLostFocus", EventArgs.Empty);
				// The next weekday wraps around the week: Saturday (6) + 1 = 7, and 7 % 7 = 0 is
				// Sunday.
				Planner.Call(Planner.Field<GridControl>(daily, MasterTasksTests.Day((DayOfWeek)(((int)DateTime.Today.DayOfWeek + 1) % 7))[0]), "OnLostFocus", EventArgs.Empty);
				Planner.Pump(300);
				Assert.Empty(planner.Errors);
				TaskItem task = planner.Items(planner.DefaultFolder(OlDefaultFolders.olFolderTasks)).Cast<TaskItem>().Single(t => t.Subject == "Pay bills");
				// The A1 rank typed in the top row must give high importance.
				Assert.Equal(DateTime.Today, task.DueDate.Date);
				Assert.Equal(OlImportance.olImportanceHigh, task.Importance);

				planner.Restart();
				view = Planner.Field<GridView>(Planner.Field<usrDailyTasks>(planner.Open<WeeklyPlanningGoalsPage>(Connect.Folder.Goals), "usrDailyTasks1"), day[1]);
				Assert.Equal("A1", view.GetRowCellValue(Array.IndexOf(MasterTasksTests.Subjects(view), "Pay bills"), "Rank"));
			}
		}

		[Fact]
		public void CompletedMasterTaskLeavesTodaysListLoading()
		{
			using (Planner planner = new Planner())
			{
				WeeklyPlanningMasterTasksPage page = planner.Open<WeeklyPlanningMasterTasksPage>(Connect.Folder.WeeklyPlanning);
				string[] day = MasterTasksTests.Day(DateTime.Today.DayOfWeek);
				// A task is typed into today's grid first, so the list holds more than the
				// completed master task.
				MasterTasksTests.TypeNewRow(Planner.Field<GridView>(Planner.Field<usrDailyTasks>(page, "usrDailyTasks1"), day[1]), "Subject", "Water the plants");
				usrMasterTasks master = Planner.Field<usrMasterTasks>(page, "usrMasterTasks1");
				GridView view = Planner.Field<GridView>(master, "gridViewMasterTask");
				MasterTasksTests.TypeNewRow(view, "Subject", "Renew the passport");

				// Complete the master task (it has no due date): a click on its check in the first column.
				MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, 12, CompassTests.Press(view, Array.IndexOf(MasterTasksTests.Subjects(view), "Renew the passport")).Y, 0);
				// The down and up both go to the master grid at x = 12, in the first column, on
				// the row of Renew the passport.
				GridControl grid = Planner.Field<GridControl>(master, "gridMasterTasks");
				Planner.Call(grid, "OnMouseDown", click);
				Planner.Call(grid, "OnMouseUp", click);
				Planner.Pump(300);
				Assert.True(planner.Items(planner.DefaultFolder(OlDefaultFolders.olFolderTasks)).Cast<TaskItem>().Single(t => t.Subject == "Renew the passport").Complete);

				// Goals loads today's list, which takes the tasks completed today: no error report, both tasks kept.
				view = Planner.Field<GridView>(Planner.Field<usrDailyTasks>(planner.Open<WeeklyPlanningGoalsPage>(Connect.Folder.Goals), "usrDailyTasks1"), day[1]);
				// Opening Goals loads today's list, and that load must report no errors.
				Assert.Empty(planner.Errors);
				// The subjects are sorted because the grid's own order is not what is being
				// checked.
				Assert.Equal(new[] { "Renew the passport", "Water the plants" }, MasterTasksTests.Subjects(view).OrderBy(s => s).ToArray());
			}
		}

		[Fact]
		public void EscapeInASubjectKeepsIt()
		{
			using (Planner planner = new Planner())
			{
				usrDailyTasks daily = Planner.Field<usrDailyTasks>(planner.Open<WeeklyPlanningGoalsPage>(Connect.Folder.Goals), "usrDailyTasks1");
				string[] day = MasterTasksTests.Day(DateTime.Today.DayOfWeek);
				GridControl grid = Planner.Field<GridControl>(daily, day[0]);
				GridView view = Planner.Field<GridView>(daily, day[1]);
				MasterTasksTests.TypeNewRow(view, "Subject", "Alpha water the plants");
				MasterTasksTests.TypeNewRow(view, "Subject", "Bravo call the plumber");

				// A click on Alpha's subject opens its editor, a click on Bravo's opens Bravo's, then Escape.
				// A press focuses the grid first, as Mono's Control does.
				foreach (string subject in new[] { "Alpha water the plants", "Bravo call the plumber" })
				{
					// The row index is looked up again on each pass, so it still holds if typing
					// or a click reordered the rows.
					Rectangle cell = view.GetCellBounds(Array.IndexOf(MasterTasksTests.Subjects(view), subject), view.Columns["Subject"]);
					MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, cell.X + 5, cell.Y + 5, 0);
					grid.Focus();
					Planner.Call(grid, "OnMouseDown", click);
					Planner.Call(grid, "OnMouseUp", click);
					Planner.Pump(100);
				}
				// Escape goes to Bravo's editor, which the second click left active.
				Planner.Call(view.ActiveEditor, "OnKeyDown", new KeyEventArgs(Keys.Escape));
				Planner.Pump(300);
				// Both tasks in the folder must keep their subjects after the Escape.
				Assert.Equal(new[] { "Alpha water the plants", "Bravo call the plumber" },
					planner.Items(planner.DefaultFolder(OlDefaultFolders.olFolderTasks)).Cast<TaskItem>().Select(t => t.Subject).OrderBy(t => t).ToArray());
			}
		}
	}
}
