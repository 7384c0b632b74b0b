/*
 * Checks the OutLook and Common helpers against the Outlook store. It covers creating, reading,
 * updating, re-dating, moving to the master list and deleting a task; mapping status texts;
 * parsing dates; choosing rank letters and importance; and MoveTaskDate and auto-rank on a
 * frmQuickPrioritize form. Most tests run their work through the test's Planner and then call
 * AssertNoErrors. Load reads a day's or the master list's tasks into three NewTable tables, the A,
 * B and C lists, and Row picks one row by subject; the form tests reuse helpers of
 * QuickPrioritizeTests. Because the class is in the Registry collection, it is not run in parallel
 * with other classes of that collection.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Microsoft.Office.Interop.Outlook;
using OutlookClassLibraries;
using Xunit;

namespace QuickPrioritize.Tests
{
	/// <summary>
	/// Job A14: the helper library's task operations on the stand-in Outlook's store, and the rules
	/// of status, rank, importance, date moves and auto-rank that Quick Prioritize rests on.
	/// </summary>
	[Collection("Registry")]
	public class OutlookClassLibrariesTests : IDisposable
	{
		/// <summary>
		/// A new Planner is made for each test, since xUnit builds a fresh instance per test, and
		/// Dispose releases it.
		/// </summary>
		private readonly Planner m_planner = new Planner();

		public void Dispose()
		{
			m_planner.Dispose();
		}

		internal static DataTable NewTable()
		{
			DataTable table = new DataTable();
			foreach (string column in new[] { "Status", "PriorityRank", "Subject", "Rank", "IsChanged", "ItemRank", "DueDate", "IsCompleted", "Project", "ProjId", "Categories" })
			{
				// Status and IsChanged are boolean columns, and every other column holds text.
				table.Columns.Add(column, column == "Status" || column == "IsChanged" ? typeof(bool) : typeof(string));
			}
			return table;
		}

		/// <summary>The day's (or the master list's) tasks as A, B and C tables.</summary>
		private DataTable[] Load(bool master, DateTime date)
		{
			DataTable[] tables = { NewTable(), NewTable(), NewTable() };
			// The three tables are filled as the A, B and C lists, at indexes 0, 1 and 2.
			OutLook.GetOutlookTask(master, tables[0], tables[1], tables[2], date);
			m_planner.AssertNoErrors();
			return tables;
		}

		internal static DataRow Row(DataTable table, string subject)
		{
			return table.Rows.Cast<DataRow>().SingleOrDefault(row => (string)row["Subject"] == subject);
		}

		[Fact]
		public void CreatesReadsUpdatesMovesAndDeletesTasks()
		{
			m_planner.Run(() =>
			{
				DateTime today = DateTime.Today;
				DateTime later = today.AddDays(3);
				// High importance with rank A3 puts the task in the A table, and its not-started
				// status shows as Normal in the Rank column.
				TaskItem created = OutLook.AddNewTask(false, "Plan the week", "Normal", today.ToShortDateString(), today.ToShortDateString(), "HIGH", "", "A3", false, "");
				string id = created.EntryID;

				DataRow row = Row(Load(false, today)[0], "Plan the week");
				Assert.Equal("A3", row["PriorityRank"]);
				Assert.Equal("Normal", row["Rank"]);

				// Normal importance with rank B2 moves the task to the B table, and
				// olTaskInProgress shows as In Process.
				OutLook.UpdateTask(id, OlImportance.olImportanceNormal, "Plan the weekend", false, OlTaskStatus.olTaskInProgress, "B2", "", "", today);
				row = Row(Load(false, today)[1], "Plan the weekend");
				Assert.Equal("B2", row["PriorityRank"]);
				Assert.Equal("In Process", row["Rank"]);

				// Moved three days on, the task leaves today's lists entirely and shows in the C
				// table for the new day, with Waiting shown as Delegate.
				OutLook.ChangeTaskDate(id, false, later, OlImportance.olImportanceLow, "Plan the weekend", OlTaskStatus.olTaskWaiting, "C1", "", "", false);
				Assert.True(Load(false, today).All(table => table.Rows.Count == 0));
				row = Row(Load(false, later)[2], "Plan the weekend");
				Assert.Equal("Delegate", row["Rank"]);

				// On the master list the task leaves every dated list, and its due date becomes
				// the NULL_DATE marker.
				OutLook.MoveTaskToMasterTask(id, OlImportance.olImportanceLow, "Plan the weekend", false, OlTaskStatus.olTaskWaiting, "C1", "", "");
				Assert.True(Load(false, later).All(table => table.Rows.Count == 0));
				row = Row(Load(true, today)[2], "Plan the weekend");
				Assert.Equal("C1", row["PriorityRank"]);
				Assert.Equal(OutlookClassLibraries.Constants.NULL_DATE.Date, m_planner.Task("Plan the weekend").DueDate.Date);

				m_planner.AssertNoErrors();
			// The row's ItemRank value is what DeleteTaskItems is given to find the task.
			OutLook.DeleteTaskItems((string)row["ItemRank"]);
			m_planner.AssertNoErrors();
				Assert.Null(m_planner.Task("Plan the weekend"));
			});
			m_planner.AssertNoErrors();
		}

		[Fact]
		public void StatusTextsMapToOutlookStatusesAndBack()
		{
			m_planner.Run(() =>
			{
				var pairs = new[]
				{
					Tuple.Create("Normal", OlTaskStatus.olTaskNotStarted),
					Tuple.Create("Completed", OlTaskStatus.olTaskComplete),
					Tuple.Create("Delegate", OlTaskStatus.olTaskWaiting),
					Tuple.Create("In Process", OlTaskStatus.olTaskInProgress),
				};
				foreach (var pair in pairs)
				{
					// Each pair is checked both ways, and the status is turned back into text from
					// both its number and its enum name.
					Assert.Equal(pair.Item2, Common.TaskStatus(pair.Item1));
					Assert.Equal(pair.Item1, Common.GetQuadeLinStatus(((int)pair.Item2).ToString()));
					Assert.Equal(pair.Item1, Common.GetQuadeLinStatus(pair.Item2.ToString()));
				}
				// Deferred is outside the pairs: its number gives Forward, STATUS_DEFFERED maps to
				// Deferred, and unknown text falls back to not started.
				Assert.Equal("Forward", Common.GetQuadeLinStatus(((int)OlTaskStatus.olTaskDeferred).ToString()));
				Assert.Equal(OlTaskStatus.olTaskDeferred, Common.TaskStatus(OutlookClassLibraries.Constants.STATUS_DEFFERED));
				Assert.Equal(OlTaskStatus.olTaskNotStarted, Common.TaskStatus("anything else"));
			});
			m_planner.AssertNoErrors();
		}

		[Fact]
		public void TextThatIsNoDateGivesTheNoDateMarker()
		{
			// Text that cannot be parsed yields the NULL_DATE marker rather than an error.
			Assert.Equal(OutlookClassLibraries.Constants.NULL_DATE, Common.ManageDate("not a date"));
		}

		[Fact]
		public void RankLetterChoosesTheListAndImportanceStandsInForAMissingRank()
		{
			m_planner.Run(() =>
			{
				DateTime today = DateTime.Today;
				// Tasks without a rank go to the list of their importance (High to A, Normal to B,
				// Low to C), with the bare letter as their rank.
				m_planner.NewTask("High one", today, OlImportance.olImportanceHigh);
				m_planner.NewTask("Normal one", today, OlImportance.olImportanceNormal);
				m_planner.NewTask("Low one", today, OlImportance.olImportanceLow);
				// Rank A5 wins over Low importance and puts the task in the A table.
				OutLook.AddNewTask(false, "Ranked A", "Normal", today.ToShortDateString(), today.ToShortDateString(), "LOW", "", "A5", false, null);

				DataTable[] tables = Load(false, today);
				Assert.Equal("A", Row(tables[0], "High one")["PriorityRank"]);
				Assert.Equal("B", Row(tables[1], "Normal one")["PriorityRank"]);
				Assert.Equal("C", Row(tables[2], "Low one")["PriorityRank"]);
				Assert.Equal("A5", Row(tables[0], "Ranked A")["PriorityRank"]);

				GridControl grid = new GridControl();
				// The grid's name alone decides both the rank letter and the importance; the grid
				// is never shown.
				foreach (var pair in new[] { Tuple.Create("gridATask", "A", OlImportance.olImportanceHigh), Tuple.Create("gridBTask", "B", OlImportance.olImportanceNormal), Tuple.Create("gridCTask", "C", OlImportance.olImportanceLow) })
				{
					grid.Name = pair.Item1;
					Assert.Equal(pair.Item2, Common.GetGridRank(grid.Name));
					Assert.Equal(pair.Item3, Common.GetGridImportance(grid));
				}
			});
			m_planner.AssertNoErrors();
		}

		[Fact]
		public void MovingATaskQueuesItsNewDateAndKeepsOnlyOpenTasksMovedToTheDayShown()
		{
			m_planner.Run(() =>
			{
				DateTime today = DateTime.Today;
				frmQuickPrioritize form = new frmQuickPrioritize();
				form.Show();
				try
				{
					QuickPrioritizeTests.AddTask(form, "textBoxAddBTask", "Stay today");
					QuickPrioritizeTests.AddTask(form, "textBoxAddBTask", "Go tomorrow");
					GridControl grid = Planner.Field<GridControl>(form, "gridBTask");
					GridView view = (GridView)grid.Views[0];
					string stayId = (string)view.GetRowCellValue(0, "ItemRank");

					QuickPrioritizeTests.Select(form, "gridBTask", "Stay today");
					// Each call queues a ChangeTaskDate row in Constants.tempDataSet. The task
					// leaves the grid when the new date differs from the day shown or when the
					// master flag is set.
					Common.MoveTaskDate(today, grid, today, false, ref OutlookClassLibraries.Constants.tempDataSet);
					Assert.Equal(new[] { "Stay today", "Go tomorrow" }, QuickPrioritizeTests.Subjects(view));

					QuickPrioritizeTests.Select(form, "gridBTask", "Go tomorrow");
					Common.MoveTaskDate(today.AddDays(1), grid, today, false, ref OutlookClassLibraries.Constants.tempDataSet);
					Assert.Equal(new[] { "Stay today" }, QuickPrioritizeTests.Subjects(view));

					QuickPrioritizeTests.Select(form, "gridBTask", "Stay today");
					Common.MoveTaskDate(today, grid, today, true, ref OutlookClassLibraries.Constants.tempDataSet);
					Assert.Empty(QuickPrioritizeTests.Subjects(view));

					// The queue keeps call order. Its Importance column holds the grid's name, and
					// its Rank column holds the row's rank, B1 for the first task.
					DataRow[] queued = OutlookClassLibraries.Constants.tempDataSet.Select("Action='ChangeTaskDate'");
					Assert.Equal(3, queued.Length);
					Assert.Equal(stayId, queued[0]["Item"]);
					Assert.Equal(today, queued[0]["StartDate"]);
					Assert.Equal("gridBTask", queued[0]["Importance"]);
					Assert.Equal("Stay today", queued[0]["Subject"]);
					Assert.Equal("B1", queued[0]["Rank"]);
					Assert.Equal(today.AddDays(1), queued[1]["StartDate"]);
					Assert.Equal(true, queued[2]["IsMaster"]);
				}
				finally
				{
					// Close runs through Answer, which clicks Cancel on the message box that
					// closing raises.
					m_planner.Answer(() => form.Close(), box => Planner.Click(box, "Cancel"));
				}
			});
			m_planner.AssertNoErrors();
		}

		[Fact]
		public void AutoRankNumbersEachListInItsOrder()
		{
			m_planner.Run(() =>
			{
				frmQuickPrioritize form = new frmQuickPrioritize();
				form.Show();
				try
				{
					QuickPrioritizeTests.AddTask(form, "textBoxAddCTask", "First");
					QuickPrioritizeTests.AddTask(form, "textBoxAddCTask", "Second");
					QuickPrioritizeTests.AddTask(form, "textBoxAddCTask", "Third");
					GridView view = QuickPrioritizeTests.View(form, "gridCTask");
					Assert.Equal(new[] { "C1", "C2", "C3" }, QuickPrioritizeTests.Ranks(view));

					// A row dropped below the last one takes the last place; the others move up.
					QuickPrioritizeTests.Select(form, "gridCTask", "First");
					// Using int.MaxValue as the drop position places the drop below the last row.
					QuickPrioritizeTests.DropOnGrid(form, "gridCTask", int.MaxValue);
					Assert.Equal(new[] { "Second", "Third", "First" }, QuickPrioritizeTests.Subjects(view));
					Assert.Equal(new[] { "C1", "C2", "C3" }, QuickPrioritizeTests.Ranks(view));

					// Ranks typed by hand are numbered again when auto-rank is switched on.
					CheckBox autoRank = Planner.Field<CheckBox>(form, "chkAutoRank");
					// With auto-rank off, the typed ranks C7 to C9 are kept.
					autoRank.Checked = false;
					view.SetRowCellValue(0, "PriorityRank", "C7");
					view.SetRowCellValue(1, "PriorityRank", "C8");
					view.SetRowCellValue(2, "PriorityRank", "C9");
					autoRank.Checked = true;
					// Setting Checked in code does not raise Click, so the click handler is called
					// by hand to renumber the rows.
					Planner.Call(form, "chkAutoRank_Click", autoRank, EventArgs.Empty);
					Assert.Equal(new[] { "C1", "C2", "C3" }, QuickPrioritizeTests.Ranks(view));
					Assert.True(Enumerable.Range(0, 3).All(i => view.GetRowCellValue(i, "IsChanged").Equals(true)));
				}
				finally
				{
					m_planner.Answer(() => form.Close(), box => Planner.Click(box, "Cancel"));
				}
			});
			m_planner.AssertNoErrors();
		}
	}
}
