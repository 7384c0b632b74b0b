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
	/// <summary>The weekly planning folder's page: a master task added and moved to a day of the week.</summary>
	[Collection("Registry")]
	public class MasterTasksTests
	{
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
			return Enumerable.Range(0, view.RowCount).Select(i => (string)view.GetRowCellValue(i, "Subject")).ToArray();
		}

		/// <summary>The name of the day's grid and view in the daily tasks (Monday's grid is gridControMON).</summary>
		internal static string[] Day(DayOfWeek day)
		{
			string name = day.ToString().Substring(0, 3);
			return new[] { day == DayOfWeek.Monday ? "gridControMON" : "gridControl" + name, "gridView" + name };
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
				TaskItem task = planner.Items(planner.DefaultFolder(OlDefaultFolders.olFolderTasks)).Cast<TaskItem>().Single(t => t.Subject == "Call the plumber");
				Assert.Equal(4501, task.DueDate.Year);

				// Drag it from the master list onto today (days before today show only completed tasks).
				int row = Array.IndexOf(Subjects(view), "Call the plumber");
				Planner.Call(master, "gridMasterTasks_MouseDown", Planner.Field<GridControl>(master, "gridMasterTasks"), CompassTests.Press(view, row));
				usrDailyTasks daily = Planner.Field<usrDailyTasks>(page, "usrDailyTasks1");
				CompassTests.Drop(daily, "grid_DragDrop", Planner.Field<GridControl>(daily, Day(DateTime.Today.DayOfWeek)[0]), new Point(20, 30));
				Assert.Empty(planner.Errors);

				task = planner.Items(planner.DefaultFolder(OlDefaultFolders.olFolderTasks)).Cast<TaskItem>().Single(t => t.Subject == "Call the plumber");
				Assert.Equal(DateTime.Today, task.DueDate.Date);

				planner.Restart();
				page = planner.Open<WeeklyPlanningMasterTasksPage>(Connect.Folder.WeeklyPlanning);
				daily = Planner.Field<usrDailyTasks>(page, "usrDailyTasks1");
				Assert.Contains("Call the plumber", Subjects(Planner.Field<GridView>(daily, Day(DateTime.Today.DayOfWeek)[1])));
				Assert.DoesNotContain("Call the plumber", Subjects(Planner.Field<GridView>(Planner.Field<usrMasterTasks>(page, "usrMasterTasks1"), "gridViewMasterTask")));
			}
		}

		[Fact]
		public void MasterTaskMadeWithNewTaskIsListedWithItsCategory()
		{
			using (Planner planner = new Planner())
			{
				usrMasterTasks master = Planner.Field<usrMasterTasks>(planner.Open<WeeklyPlanningMasterTasksPage>(Connect.Folder.WeeklyPlanning), "usrMasterTasks1");
				Planner.Field<ComboBox>(master, "cmbMasterTasks").SelectedItem = "Blue Category";
				planner.Answer = CalendarTests.Inspector("Plan the garden", OlRecurrenceType.olRecursWeekly);
				Planner.Call(master, "menuItem_Click", new MenuItem("New Task..."), EventArgs.Empty);
				Planner.Pump(800);

				// A later load reads the task's categories, a list of strings, for the hidden Categories column.
				planner.Restart();
				master = Planner.Field<usrMasterTasks>(planner.Open<WeeklyPlanningMasterTasksPage>(Connect.Folder.WeeklyPlanning), "usrMasterTasks1");
				GridView view = Planner.Field<GridView>(master, "gridViewMasterTask");
				Assert.Equal(new[] { "Plan the garden" }, Subjects(view));
				Assert.Equal("Blue Category", view.GetRowCellValue(0, "Categories"));
				Assert.Empty(planner.Errors);
			}
		}
	}
}
