using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Garviria.Common.Controls.CommandBar;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Core;
using Xunit;

namespace QuickPrioritize.Tests
{
	/// <summary>
	/// Job A8: the Quick Prioritize window in the stand-in Outlook with the add-in started, worked
	/// the way a user works it, and the store read back.
	/// </summary>
	[Collection("Registry")]
	public class QuickPrioritizeTests : IDisposable
	{
		private readonly Planner m_planner = new Planner();

		public void Dispose()
		{
			m_planner.Dispose();
		}

		/// <summary>
		/// Opens the window as the add-in's launch does (its own constructor, over the add-in's
		/// store) and does the work in it.
		/// </summary>
		private void OpenQuickPrioritize(Action<frmQuickPrioritize> work)
		{
			frmQuickPrioritize form = new frmQuickPrioritize();
			form.Show();
			try
			{
				m_planner.Run(() => work(form));
			}
			finally
			{
				if (!form.IsDisposed)
				{
					NordeRixSuiteAddIn.HelperClasses.RegistryHelper.SetBooleanUserValue("PromptSaveInQuickPrioritize", false);
					form.Close();
				}
			}
		}

		/// <summary>The rank under which the helper library lists the day's task of that subject.</summary>
		private static string ListedRank(DateTime date, string subject)
		{
			DataTable[] tables = { OutlookClassLibrariesTests.NewTable(), OutlookClassLibrariesTests.NewTable(), OutlookClassLibrariesTests.NewTable() };
			OutlookClassLibraries.OutLook.GetOutlookTask(false, tables[0], tables[1], tables[2], date);
			DataRow row = tables.Select(table => OutlookClassLibrariesTests.Row(table, subject)).Single(found => found != null);
			return (string)row["PriorityRank"];
		}

		internal static GridView View(frmQuickPrioritize form, string grid)
		{
			return (GridView)Planner.Field<GridControl>(form, grid).Views[0];
		}

		internal static string[] Subjects(GridView view)
		{
			return Enumerable.Range(0, view.RowCount).Select(i => (string)view.GetRowCellValue(i, "Subject")).ToArray();
		}

		internal static string[] Ranks(GridView view)
		{
			return Enumerable.Range(0, view.RowCount).Select(i => (string)view.GetRowCellValue(i, "PriorityRank")).ToArray();
		}

		internal static void AddTask(frmQuickPrioritize form, string box, string subject)
		{
			TextBox textBox = Planner.Field<TextBox>(form, box);
			Planner.Call(form, box + "_Click", textBox, EventArgs.Empty);
			textBox.Text = subject;
			Planner.Call(form, box + "_KeyPress", textBox, new KeyPressEventArgs('\r'));
		}

		/// <summary>Selects the row of that subject in a grid, as a press on it does.</summary>
		internal static void Select(frmQuickPrioritize form, string grid, string subject)
		{
			GridView view = View(form, grid);
			int row = Array.IndexOf(Subjects(view), subject);
			Assert.True(row >= 0, subject + " in " + grid);
			Planner.SetField(form, "m_Grid", Planner.Field<GridControl>(form, grid));
			view.ClearSelection();
			view.FocusedRowHandle = row;
			view.SelectRow(row);
		}

		/// <summary>Drops the selected rows of the grid pressed last onto a row of a grid (or below its rows).</summary>
		internal static void DropOnGrid(frmQuickPrioritize form, string grid, int row)
		{
			GridControl target = Planner.Field<GridControl>(form, grid);
			GridView view = (GridView)target.Views[0];
			Point point = row < view.RowCount ? Center(view.GetCellBounds(row, view.Columns["Subject"])) : new Point(20, target.Height - 5);
			Point screen = target.PointToScreen(point);
			Planner.Call(form, grid + "_DragDrop", target, new DragEventArgs(new DataObject(), 0, screen.X, screen.Y, DragDropEffects.All, DragDropEffects.Move));
		}

		private static Point Center(Rectangle rectangle)
		{
			return new Point(rectangle.X + rectangle.Width / 2, rectangle.Y + rectangle.Height / 2);
		}

		/// <summary>Drops the selected rows of the grid pressed last onto a day of the window's calendar.</summary>
		private static void DropOnDate(frmQuickPrioritize form, DateTime date)
		{
			Janus.Windows.Schedule.Calendar calendar = Planner.Field<Janus.Windows.Schedule.Calendar>(form, "planCalendar");
			Point day = Point.Empty;
			for (int y = 0; y < calendar.Height && day.IsEmpty; y += 4)
			{
				for (int x = 0; x < calendar.Width && day.IsEmpty; x += 4)
				{
					if (calendar.GetDateAt(x, y) == date) day = new Point(x + 2, y + 2);
				}
			}
			Point screen = calendar.PointToScreen(day);
			Planner.Call(form, "calQP_DragDrop", calendar, new DragEventArgs(new DataObject(), 0, screen.X, screen.Y, DragDropEffects.All, DragDropEffects.Move));
		}

		private static void Command(frmQuickPrioritize form, int index)
		{
			CommandBarItemCollection commands = Planner.Field<CommandBarItemCollection>(form, "fCommands");
			Planner.Call(form, "PopupMenu_Click", commands[index], EventArgs.Empty);
		}

		[Fact]
		public void DraggingATaskPressedOnAnEmptyCellLosesNoTask()
		{
			OpenQuickPrioritize(form =>
			{
				AddTask(form, "textBoxAddATask", "Call the bank");
				AddTask(form, "textBoxAddATask", "Pay the rent");
				// "Call the bank" pressed on its empty Project cell and dragged over "Pay the rent".
				Select(form, "gridATask", "Call the bank");
				GridView view = View(form, "gridATask");
				view.FocusedColumn = view.Columns["Project"];
				GridControl grid = Planner.Field<GridControl>(form, "gridATask");
				Point screen = grid.PointToScreen(Center(view.GetCellBounds(1, view.Columns["Subject"])));
				DataObject data = new DataObject(new object[] { 0, grid });
				Planner.Call(form, "gridATask_DragOver", grid, new DragEventArgs(data, 0, screen.X, screen.Y, DragDropEffects.All, DragDropEffects.Move));
				Assert.Equal(new[] { "Call the bank", "Pay the rent" }, Subjects(view));
			});
			m_planner.AssertNoErrors();
		}

		[Fact]
		public void PrioritizesTheDaysTasksAndSavesThemBackToOutlook()
		{
			DateTime today = DateTime.Today;
			DateTime later = today.AddDays(2);
			m_planner.NewTask("Read mail", today, OlImportance.olImportanceNormal);
			m_planner.NewTask("Someday", OutlookClassLibraries.Constants.NULL_DATE, OlImportance.olImportanceLow);

			OpenQuickPrioritize(form =>
			{
				// Today's task from the store is in B, ranked by the auto-rank.
				Assert.Equal(new[] { "Read mail" }, Subjects(View(form, "gridBTask")));
				AddTask(form, "textBoxAddATask", "Call the bank");
				AddTask(form, "textBoxAddATask", "Pay the rent");
				AddTask(form, "textBoxAddBTask", "Write report");
				AddTask(form, "textBoxAddCTask", "Water plants");
				AddTask(form, "textBoxAddCTask", "Book flights");
				AddTask(form, "textBoxAddCTask", "Old idea");
				Assert.Equal(new[] { "A1", "A2" }, Ranks(View(form, "gridATask")));
				Assert.Equal(new[] { "C1", "C2", "C3" }, Ranks(View(form, "gridCTask")));

				// Rank: "Pay the rent" dragged above "Call the bank".
				Select(form, "gridATask", "Pay the rent");
				DropOnGrid(form, "gridATask", 0);
				Assert.Equal(new[] { "Pay the rent", "Call the bank" }, Subjects(View(form, "gridATask")));
				Assert.Equal(new[] { "A1", "A2" }, Ranks(View(form, "gridATask")));

				// Between grids: "Water plants" from C to the end of B.
				Select(form, "gridCTask", "Water plants");
				DropOnGrid(form, "gridBTask", int.MaxValue);
				Assert.Equal(new[] { "B1", "B2", "B3" }, Ranks(View(form, "gridBTask")));
				Assert.Equal("Water plants", Subjects(View(form, "gridBTask"))[2]);
				Assert.Equal(new[] { "Book flights", "Old idea" }, Subjects(View(form, "gridCTask")));
				Assert.Equal(new[] { "C1", "C2" }, Ranks(View(form, "gridCTask")));

				// To another date: "Book flights" onto the calendar.
				Select(form, "gridCTask", "Book flights");
				DropOnDate(form, later);
				Assert.Equal(new[] { "Old idea" }, Subjects(View(form, "gridCTask")));

				// Complete, forward (to tomorrow), delete.
				Select(form, "gridATask", "Call the bank");
				Command(form, 1);
				Select(form, "gridBTask", "Write report");
				m_planner.Answer(() => Command(form, 2), popup => popup is NordeRixSuiteAddIn.HelperClasses.MonthPopup && Planner.Click(popup, "Tomorrow"));
				Select(form, "gridCTask", "Old idea");
				m_planner.Answer(() => Planner.Call(form, "_DeleteTask"), box => Planner.Click(box, "OK"));
				Assert.Equal(new[] { "Pay the rent" }, Subjects(View(form, "gridATask")));
				Assert.Equal(new[] { "Read mail", "Water plants" }, Subjects(View(form, "gridBTask")));
				Assert.Empty(Subjects(View(form, "gridCTask")));

				Planner.Field<Button>(form, "btnSave").PerformClick();
			});
			m_planner.AssertNoErrors();

			TaskItem rent = m_planner.Task("Pay the rent");
			Assert.Equal("A1", ListedRank(today, "Pay the rent"));
			Assert.Equal(OlImportance.olImportanceHigh, rent.Importance);
			Assert.Equal(today, rent.DueDate.Date);
			TaskItem bank = m_planner.Task("Call the bank");
			Assert.Equal(OlTaskStatus.olTaskComplete, bank.Status);
			TaskItem plants = m_planner.Task("Water plants");
			Assert.Equal(OlImportance.olImportanceNormal, plants.Importance);
			Assert.Equal("B3", ListedRank(today, "Water plants"));
			Assert.Equal("B1", ListedRank(today, "Read mail"));
			TaskItem flights = m_planner.Task("Book flights");
			Assert.Equal(later, flights.StartDate.Date);
			Assert.Equal(later, flights.DueDate.Date);
			Assert.Equal(OlImportance.olImportanceLow, flights.Importance);
			Assert.Equal(today.AddDays(1), m_planner.Task("Write report").DueDate.Date);
			Assert.Null(m_planner.Task("Old idea"));

			// Opened again and moved to the later date: the task moved there is listed; closing without Save asks first.
			bool asked = false;
			OpenQuickPrioritize(form =>
			{
				// Changing the date saves the day left (the auto-rank flagged its rows): the save question is answered OK.
				m_planner.Answer(() => Planner.Field<Janus.Windows.Schedule.Calendar>(form, "planCalendar").CurrentDate = later, box => box is frmMsgBox && Planner.Click(box, "OK"));
				Assert.Equal(new[] { "Book flights" }, Subjects(View(form, "gridCTask")));
				Assert.Empty(Subjects(View(form, "gridATask")));
				m_planner.Answer(() => form.Close(), box =>
				{
					asked = box is frmMsgBox;
					return Planner.Click(box, "Cancel");
				});
			});
			Assert.True(asked);
			m_planner.AssertNoErrors();
		}
	}
}
