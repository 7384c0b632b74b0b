using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Microsoft.Office.Interop.Outlook;
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;
using WeeklyPlanning.WeeklyPlanningControls;
using WeeklyPlanning.WeeklyPlanningPages;
using Xunit;

namespace WeeklyPlanning.Tests
{
	/// <summary>
	/// The compass folder's page: roles and big rocks of the week, scheduled by dragging them onto
	/// a day of the daily tasks and onto the week calendar.
	/// </summary>
	[Collection("Registry")]
	public class CompassTests
	{
		/// <summary>Types a value into a grid cell the way the in-place editor does.</summary>
		internal static void Type(GridView view, int rowHandle, string column, string text)
		{
			view.FocusedRowHandle = rowHandle;
			view.FocusedColumn = view.Columns[column];
			view.ShowEditor();
			view.ActiveEditor.Text = text;
			view.CloseEditor();
			Planner.Pump(100);
		}

		internal static ToolStripButton Button(Control page, string text)
		{
			return Planner.Find<ToolStrip>(page).Items.OfType<ToolStripButton>().First(b => b.Text == text);
		}

		internal static int Row(GridView view, string column, string value)
		{
			for (int i = 0; i < view.RowCount; i++)
			{
				if (value.Equals(view.GetRowCellValue(i, view.Columns[column]))) return i;
			}
			return -1;
		}

		/// <summary>Adds the role "Parent" with one big rock on the compass grid.</summary>
		internal static void AddRoleAndRock(Control page, GridView view, string rock)
		{
			Button(page, "Add Role").PerformClick();
			Planner.Pump(200);
			Type(view, view.FocusedRowHandle, "Subject", "Parent");
			view.FocusedRowHandle = Row(view, "Subject", "Parent");
			Button(page, "Add Big Rock").PerformClick();
			Planner.Pump(200);
			Type(view, view.FocusedRowHandle, "Subject", rock);
		}

		/// <summary>Clicks a command of a big rock's gesture menu.</summary>
		internal static void RockCommand(usrCompass compass, GridView view, string rock, string command)
		{
			Planner.Call(compass, "gridControl1_MouseDown", Planner.Field<GridControl>(compass, "gridControlCompass"), Press(view, Row(view, "Subject", rock)));
			Planner.Call(compass, "InitMenus");
			Planner.Call(Planner.Field<System.Collections.IEnumerable>(compass, "fCommands").Cast<object>()
				.First(b => (string)b.GetType().GetProperty("Text").GetValue(b) == command), "PerformClick");
		}

		/// <summary>Drops what the page's controls were told is being dragged at a client point of the target.</summary>
		internal static void Drop(object control, string handler, Control target, Point point)
		{
			Point screen = target.PointToScreen(point);
			Planner.Call(control, handler, target, new DragEventArgs(new DataObject(), 0, screen.X, screen.Y, DragDropEffects.All, DragDropEffects.Move));
			Planner.Pump(300);
		}

		[Fact]
		public void RoleAndBigRockAreKeptAndScheduledAsTaskAndAppointment()
		{
			using (Planner planner = new Planner())
			{
				CompassPage page = planner.Open<CompassPage>(Connect.Folder.Compass);
				usrCompass compass = Planner.Field<usrCompass>(page, "usrCompass1");
				GridView view = Planner.Field<GridView>(compass, "grdViewCompass");

				AddRoleAndRock(page, view, "Read to the kids");
				int rock = Row(view, "Subject", "Read to the kids");
				Assert.True(rock > 0, Dump(view) + string.Join(";", planner.Errors));

				// Drag the rock onto Monday of the daily tasks: a task on that day, the rock linked to it.
				GridControl grid = Planner.Field<GridControl>(compass, "gridControlCompass");
				Planner.Call(compass, "gridControl1_MouseDown", grid, Press(view, rock));
				Planner.Call(compass, "gridControlCompass_DragEnter", grid, null);
				usrDailyTasks daily = Planner.Field<usrDailyTasks>(page, "usrDailyTasks1");
				GridControl monday = Planner.Field<GridControl>(daily, "gridControMON");
				Drop(daily, "grid_DragDrop", monday, new Point(20, 30));

				TaskItem task = planner.Items(planner.DefaultFolder(OlDefaultFolders.olFolderTasks)).Cast<TaskItem>().Single(t => t.Subject == "Read to the kids");
				Assert.Equal(DayOfWeek.Monday, task.DueDate.DayOfWeek);

				// Drag it onto the week calendar's Saturday: an appointment in the calendar folder, shown with its text.
				Planner.Call(compass, "gridControl1_MouseDown", grid, Press(view, rock));
				Planner.Call(compass, "gridControlCompass_DragEnter", grid, null);
				usrCalendar calendar = Planner.Field<usrCalendar>(page, "usrCalendar1");
				Janus.Windows.Schedule.Schedule schedule = Planner.Field<Janus.Windows.Schedule.Schedule>(calendar, "myscheduler");
				DateTime saturday = DateTime.Today.AddDays(DayOfWeek.Saturday - DateTime.Today.DayOfWeek);
				Drop(calendar, "myscheduler_DragDrop", calendar, At(schedule, calendar, saturday));
				Planner.Pump(500);
				AppointmentItem appointment = planner.Items(planner.DefaultFolder(OlDefaultFolders.olFolderCalendar)).Cast<AppointmentItem>().Single(a => a.Subject == "Read to the kids");
				Assert.Equal(saturday, appointment.Start.Date);
				Assert.Contains("Read to the kids", schedule.GetAppointments(saturday).Select(a => a.Text));
				Assert.Empty(planner.Errors);

				// After a restart the role and the rock are on the compass again, and the rock on Saturday.
				planner.Restart();
				page = planner.Open<CompassPage>(Connect.Folder.Compass);
				view = Planner.Field<GridView>(Planner.Field<usrCompass>(page, "usrCompass1"), "grdViewCompass");
				Assert.True(Row(view, "Subject", "Parent") >= 0);
				Assert.True(Row(view, "Subject", "Read to the kids") > Row(view, "Subject", "Parent"));
				schedule = Planner.Field<Janus.Windows.Schedule.Schedule>(Planner.Field<usrCalendar>(page, "usrCalendar1"), "myscheduler");
				Assert.Contains("Read to the kids", schedule.GetAppointments(saturday).Select(a => a.Text));
			}
		}

		[Fact]
		public void BigRockScheduledFromItsMenuGoesToTheCalendarAndADropBelowTheRowsAddsNothing()
		{
			using (Planner planner = new Planner())
			{
				CompassPage page = planner.Open<CompassPage>(Connect.Folder.Compass);
				usrCompass compass = Planner.Field<usrCompass>(page, "usrCompass1");
				GridView view = Planner.Field<GridView>(compass, "grdViewCompass");
				GridControl grid = Planner.Field<GridControl>(compass, "gridControlCompass");
				AddRoleAndRock(page, view, "Read to the kids");

				// Schedule Appointment on the rock's gesture menu, saved in the inspector: an appointment of the calendar.
				planner.Answer = form =>
				{
					if (form.GetType().Name != "InspectorForm") return false;
					form.Controls.OfType<ToolStrip>().SelectMany(s => s.Items.OfType<ToolStripItem>()).First(i => i.Text == "&Save and Close").PerformClick();
					return true;
				};
				RockCommand(compass, view, "Read to the kids", "Schedule Appointment");
				Planner.Pump(300);
				Assert.Contains(planner.Items(planner.DefaultFolder(OlDefaultFolders.olFolderCalendar)).OfType<AppointmentItem>(), a => a.Subject == "Read to the kids");
				Assert.DoesNotContain(planner.Items(planner.ProductFolder("Compass")), i => i is AppointmentItem);

				// A task of the daily tasks dragged onto the compass's empty space below its rows is not added.
				int rows = view.RowCount;
				compass.CompDragItem = "Call the plumber";
				compass.CompDragItemType = "Task";
				Point below = new Point(30, grid.Height - 4);
				Assert.Equal(GridControl.InvalidRowHandle, view.CalcHitInfo(below).RowHandle);
				Drop(compass, "gridControl1_DragOver", grid, below);
				Drop(compass, "gridControl1_DragDrop", grid, below);
				Assert.Equal(rows, view.RowCount);
				Assert.Empty(planner.Errors);
			}
		}

		[Fact]
		public void CompletedBigRockStaysCompletedWhenItsSubjectIsEdited()
		{
			using (Planner planner = new Planner())
			{
				CompassPage page = planner.Open<CompassPage>(Connect.Folder.Compass);
				usrCompass compass = Planner.Field<usrCompass>(page, "usrCompass1");
				GridView view = Planner.Field<GridView>(compass, "grdViewCompass");
				AddRoleAndRock(page, view, "Read");

				// Mark Completed on the rock's gesture menu, then edit its subject.
				RockCommand(compass, view, "Read", "Mark Completed");
				Type(view, Row(view, "Subject", "Read"), "Subject", "Read to the kids");
				Assert.True((bool)view.GetRowCellValue(Row(view, "Subject", "Read to the kids"), "IsCompleted"));

				planner.Restart();
				view = Planner.Field<GridView>(Planner.Field<usrCompass>(planner.Open<CompassPage>(Connect.Folder.Compass), "usrCompass1"), "grdViewCompass");
				Assert.True((bool)view.GetRowCellValue(Row(view, "Subject", "Read to the kids"), "IsCompleted"), Dump(view));
				Assert.Empty(planner.Errors);
			}
		}

		[Fact]
		public void CompletedTaskOfTheWeekIsStruckThrough()
		{
			using (Planner planner = new Planner())
			{
				TaskItem task = (TaskItem)planner.DefaultFolder(OlDefaultFolders.olFolderTasks).Items.Add(OlItemType.olTaskItem);
				task.Subject = "Pay the bills";
				task.StartDate = DateTime.Today;
				task.DueDate = DateTime.Today;
				task.MarkComplete();
				task.Save();

				CompassPage page = planner.Open<CompassPage>(Connect.Folder.Compass);
				usrDailyTasks daily = Planner.Field<usrDailyTasks>(page, "usrDailyTasks1");
				string[] day = MasterTasksTests.Day(DateTime.Today.DayOfWeek);
				GridControl grid = Planner.Field<GridControl>(daily, day[0]);
				GridView view = Planner.Field<GridView>(daily, day[1]);
				Font drawn = null;
				view.RowStyle += (sender, e) => { if ("Pay the bills".Equals(view.GetRowCellValue(e.RowHandle, "Subject"))) drawn = e.Appearance.Font; };
				using (Bitmap bitmap = new Bitmap(grid.Width, grid.Height)) grid.DrawToBitmap(bitmap, grid.ClientRectangle);
				Assert.True(drawn.Strikeout, Dump(view));
			}
		}

		[Fact]
		public void CompassIsTheStartupFolderAndItsToolbarFollowsTheDailyTasks()
		{
			using (Planner planner = new Planner())
			{
				RegistryHelper.SetStringUserValue("StartupFolder", "Compass");
				try
				{
					planner.Restart();
					CompassPage page = planner.Open<CompassPage>(Connect.Folder.Compass);
					// Tab into the daily tasks; the page's toolbar follows them on each idle pass of Outlook's message loop.
					Planner.Field<usrDailyTasks>(page, "usrDailyTasks1").Select();
					System.Windows.Forms.Application.RaiseIdle(EventArgs.Empty);
					Assert.True(Planner.Field<bool>(page, "m_IsDaily"));
					Assert.Empty(planner.Errors);
				}
				finally
				{
					RegistryHelper.SetStringUserValue("StartupFolder", "Outlook Default");
				}
			}
		}

		internal static string Dump(GridView view)
		{
			string r = "focused " + view.FocusedRowHandle + "\n";
			for (int i = 0; i < view.RowCount; i++)
			{
				r += i + ": " + string.Join(" / ", view.Columns.Cast<DevExpress.XtraGrid.Columns.GridColumn>().Select(c => c.FieldName + "=" + view.GetRowCellValue(i, c))) + "\n";
			}
			return r;
		}

		/// <summary>A left press on the row.</summary>
		internal static MouseEventArgs Press(GridView view, int rowHandle)
		{
			for (int y = 0; y < view.GridControl.Height; y += 2)
			{
				if (view.CalcHitInfo(new Point(30, y)).RowHandle == rowHandle) return new MouseEventArgs(MouseButtons.Left, 1, 30, y, 0);
			}
			throw new InvalidOperationException("row not shown");
		}

		/// <summary>A point of the calendar control on the day's column, from 8:00 on.</summary>
		internal static Point At(Janus.Windows.Schedule.Schedule schedule, Control calendar, DateTime day)
		{
			for (int x = 0; x < schedule.Width; x += 4)
			{
				for (int y = 0; y < schedule.Height; y += 4)
				{
					DateTime at = schedule.GetDateTimeAt(new Point(x, y));
					if (at.Date == day && at.Hour >= 8)
					{
						return calendar.PointToClient(schedule.PointToScreen(new Point(x, y)));
					}
				}
			}
			throw new InvalidOperationException(day + " is not shown");
		}
	}
}
