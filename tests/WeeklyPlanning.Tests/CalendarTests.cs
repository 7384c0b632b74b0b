/*
 * Drives the add-in's week calendar the way a user would and checks the result both on screen and
 * in Outlook's calendar folder. Each test opens a page through a Planner and reaches its private
 * controls by field name. It sets planner.Answer before any action that opens a dialog, so the
 * dialog is filled in or closed when it appears, and then pumps messages so the action can finish.
 * Several tests restart the planner and fetch the page and schedule again. That proves the change
 * was saved to the folder rather than only drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Janus.Windows.Schedule;
using Microsoft.Office.Interop.Outlook;
using NordeRixSuiteAddIn;
using WeeklyPlanning.WeeklyPlanningControls;
using WeeklyPlanning.WeeklyPlanningPages;
using Xunit;

namespace WeeklyPlanning.Tests
{
	/// <summary>
	/// The week calendar on the compass page: a new appointment and a recurring one, written in
	/// Outlook's inspector; the week changed with the page's arrows; on the weekly planning page a
	/// double-click on a free slot makes an item and one on an item opens that item alone, and the
	/// calendar shows what was changed in it once its inspector closes.
	/// </summary>
	[Collection("Registry")]
	public class CalendarTests
	{
		/// <summary>Types the subject into the inspector that opens, picks the recurrence if shown, saves and closes.</summary>
		internal static Func<Form, bool> Inspector(string subject, OlRecurrenceType recurrence)
		{
			return form =>
			{
				// Returns false for any other form, so this answer leaves that form alone.
				if (form.GetType().Name != "InspectorForm") return false;
				Planner.Field<TextBox>(form, "m_subject").Text = subject;
				ComboBox pattern = Planner.Field<ComboBox>(form, "m_recurrence");
				if (pattern.Visible) pattern.SelectedItem = recurrence;
				// First throws if no item has this text; the ampersand is part of the text because
				// it marks the menu mnemonic.
				form.Controls.OfType<ToolStrip>().SelectMany(s => s.Items.OfType<ToolStripItem>()).First(i => i.Text == "&Save and Close").PerformClick();
				return true;
			};
		}

		private static string[] Shown(Schedule schedule)
		{
			// Distinct makes a repeated text appear once, for example a daily series shown on
			// several days.
			return schedule.Appointments.Cast<ScheduleAppointment>().Select(a => a.Text).Distinct().ToArray();
		}

		private static string[] Shown(Schedule schedule, DateTime day)
		{
			// Unlike the overload above, this keeps duplicates and covers only the given day, so a
			// test can tell one date's occurrence from the rest of its series.
			return schedule.GetAppointments(day).Select(a => a.Text).ToArray();
		}

		/// <summary>The first point of the calendar that matches.</summary>
		private static Point Find(Schedule schedule, Func<Point, bool> where)
		{
			// Scans a 3-pixel grid, column by column, left to right and top to bottom within each
			// column. For a 300-pixel width, x runs 0, 3, … 297. First throws when no point
			// matches.
			return (from x in Enumerable.Range(0, schedule.Width / 3) from y in Enumerable.Range(0, schedule.Height / 3) select new Point(x * 3, y * 3)).First(where);
		}

		/// <summary>The press selects; the double-click is where the pointer is.</summary>
		private static void DoubleClick(Schedule schedule, Point at)
		{
			// OnDoubleClick gets EventArgs.Empty, which carries no position, so the pointer is
			// moved onto the point before the call.
			Planner.Call(schedule, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0));
			Cursor.Position = schedule.PointToScreen(at);
			Planner.Call(schedule, "OnDoubleClick", EventArgs.Empty);
			Planner.Pump(800);
		}

		[Fact]
		public void AppointmentAndRecurringAppointmentAreAddedAndTheWeekChanges()
		{
			using (Planner planner = new Planner())
			{
				CompassPage page = planner.Open<CompassPage>(Connect.Folder.Compass);
				usrCalendar calendar = Planner.Field<usrCalendar>(page, "usrCalendar1");
				Schedule schedule = Planner.Field<Schedule>(calendar, "myscheduler");

				// The answer is set before the click because the inspector opens during it.
				planner.Answer = Inspector("Dentist", OlRecurrenceType.olRecursWeekly);
				Planner.Field<ToolStripMenuItem>(calendar, "mnuNewAppointment").PerformClick();
				Planner.Pump(800);
				// Saved in the inspector, it shows at once (unless, after 23:30 on Saturday, it falls in next week).
				if (DateTime.Now.AddMinutes(30).Date <= DateTime.Today.AddDays(DayOfWeek.Saturday - DateTime.Today.DayOfWeek))
					Assert.Contains("Dentist", Shown(schedule));
				planner.Answer = Inspector("Team meeting", OlRecurrenceType.olRecursDaily);
				Planner.Field<ToolStripMenuItem>(calendar, "mnuNewRecurringAppoinment").PerformClick();
				Planner.Pump(800);
				Assert.Empty(planner.Errors);

				// The items are read back from the folder, so the asserts check what was saved and
				// not only what the calendar draws.
				AppointmentItem[] items = planner.Items(planner.DefaultFolder(OlDefaultFolders.olFolderCalendar)).Cast<AppointmentItem>().ToArray();
				AppointmentItem dentist = items.Single(a => a.Subject == "Dentist");
				// Although the answer carries olRecursWeekly, the plain appointment must stay
				// single, because the pattern is only set when its combo is visible.
				Assert.False(dentist.IsRecurring);
				// A new item made from the menu starts at the next half hour: after 23:30, tomorrow.
				Assert.Equal(DateTime.Now.AddMinutes(30).Date, dentist.Start.Date);
				AppointmentItem meeting = items.Single(a => a.Subject == "Team meeting");
				Assert.True(meeting.IsRecurring);
				Assert.Equal(OlRecurrenceType.olRecursDaily, meeting.GetRecurrencePattern().RecurrenceType);
				Assert.Contains("Team meeting", Shown(schedule));

				// Next week: the calendar and the daily tasks move on seven days; the daily meeting is there too.
				DateTime first = schedule.Date;
				Planner.Field<ToolStripButton>(page, "tsbpicRight").PerformClick();
				Planner.Pump(500);
				// The right arrow must move the shown date by exactly seven days.
				Assert.Equal(first.AddDays(7), schedule.Date);
				Assert.Contains("Team meeting", Shown(schedule));
				// Dentist is single and falls in this week, so it must be gone from the next week.
				Assert.DoesNotContain("Dentist", Shown(schedule));

				// After a restart, page and schedule are fetched again because the old references
				// belong to the previous instance.
				planner.Restart();
				page = planner.Open<CompassPage>(Connect.Folder.Compass);
				schedule = Planner.Field<Schedule>(Planner.Field<usrCalendar>(page, "usrCalendar1"), "myscheduler");
				Assert.Contains("Dentist", Shown(schedule));
				Assert.Contains("Team meeting", Shown(schedule));
			}
		}

		[Fact]
		public void BigRockDroppedWhileAnAppointmentIsSelectedIsScheduled()
		{
			using (Planner planner = new Planner())
			{
				// The appointment is saved before the page opens, so the calendar loads it from
				// the folder.
				AppointmentItem dentist = (AppointmentItem)planner.DefaultFolder(OlDefaultFolders.olFolderCalendar).Items.Add(OlItemType.olAppointmentItem);
				dentist.Subject = "Dentist";
				dentist.Start = DateTime.Today.AddHours(9);
				dentist.End = DateTime.Today.AddHours(10);
				dentist.Save();
				CompassPage page = planner.Open<CompassPage>(Connect.Folder.Compass);
				usrCompass compass = Planner.Field<usrCompass>(page, "usrCompass1");
				GridView view = Planner.Field<GridView>(compass, "grdViewCompass");
				CompassTests.AddRoleAndRock(page, view, "Call mom");

				// The appointment is selected in the calendar; the rock dragged over it is still a new item.
				usrCalendar calendar = Planner.Field<usrCalendar>(page, "usrCalendar1");
				Schedule schedule = Planner.Field<Schedule>(calendar, "myscheduler");
				Planner.Call(schedule, "SelectAppointment", schedule.GetAppointments(DateTime.Today).Single(a => a.Text == "Dentist"));
				GridControl grid = Planner.Field<GridControl>(compass, "gridControlCompass");
				int rock = CompassTests.Row(view, "Subject", "Call mom");
				// This is the drag sequence: a press on the rock's row, the compass's drag-enter,
				// then the calendar's drag-enter with a data object holding the row handle and the
				// grid.
				Planner.Call(compass, "gridControl1_MouseDown", grid, CompassTests.Press(view, rock));
				Planner.Call(compass, "gridControlCompass_DragEnter", grid, null);
				Planner.Call(calendar, "myscheduler_DragEnter", schedule, new DragEventArgs(new DataObject(new object[] { rock, grid }), 0, 0, 0, DragDropEffects.All, DragDropEffects.Move));
				// Saturday minus today's weekday gives the days to add: on a Wednesday, 6 − 3 = 3.
				DateTime saturday = DateTime.Today.AddDays(DayOfWeek.Saturday - DateTime.Today.DayOfWeek);
				CompassTests.Drop(calendar, "myscheduler_DragDrop", calendar, CompassTests.At(schedule, calendar, saturday));
				Planner.Pump(500);
				// Exactly these two subjects must remain, so the drop made a new item and did not
				// change Dentist.
				Assert.Equal(new[] { "Call mom", "Dentist" }, planner.Items(planner.DefaultFolder(OlDefaultFolders.olFolderCalendar)).Cast<AppointmentItem>().Select(a => a.Subject).OrderBy(a => a).ToArray());
				Assert.Empty(planner.Errors);
			}
		}

		[Fact]
		public void DoubleClickOnEmptySpaceAddsAnItemAndOnAnItemOpensItAlone()
		{
			using (Planner planner = new Planner())
			{
				WeeklyPlanningMasterTasksPage page = planner.Open<WeeklyPlanningMasterTasksPage>(Connect.Folder.WeeklyPlanning);
				Schedule schedule = Planner.Field<Schedule>(Planner.Field<usrCalendar>(page, "usrCalendar1"), "myscheduler");
				// Starting the view at 9:00 puts the 9:00 slot on screen for Find.
				schedule.FirstVisibleTime = TimeSpan.FromHours(9);

				planner.Answer = Inspector("Team standup", OlRecurrenceType.olRecursWeekly);
				// Find looks for a point whose time is exactly today at 9:00 with no appointment
				// on it.
				DoubleClick(schedule, Find(schedule, p => schedule.GetDateTimeAt(p) == DateTime.Today.AddHours(9) && schedule.GetAppointmentAt(p) == null));
				ScheduleAppointment standup = schedule.GetAppointments(DateTime.Today).Single(a => a.Text == "Team standup");

				List<string> opened = new List<string>();
				// This answer records each inspector's title and closes it without saving.
				planner.Answer = form =>
				{
					if (form.GetType().Name != "InspectorForm") return false;
					opened.Add(form.Text);
					form.Close();
					return true;
				};
				DoubleClick(schedule, Find(schedule, p => schedule.GetAppointmentAt(p) == standup));
				Assert.Empty(planner.Errors);
				// Only one inspector may open, and it must be for the clicked item.
				Assert.Equal(new[] { "Team standup - Microsoft Outlook" }, opened.ToArray());
				// The folder must still hold the single item, so a double-click on an item adds
				// nothing.
				Assert.Equal(new[] { "Team standup" }, planner.Items(planner.DefaultFolder(OlDefaultFolders.olFolderCalendar)).Cast<AppointmentItem>().Select(a => a.Subject).ToArray());
			}
		}

		[Fact]
		public void AnItemEditedFromADoubleClickShowsItsNewSubjectWhenTheInspectorCloses()
		{
			using (Planner planner = new Planner())
			{
				WeeklyPlanningMasterTasksPage page = planner.Open<WeeklyPlanningMasterTasksPage>(Connect.Folder.WeeklyPlanning);
				Schedule schedule = Planner.Field<Schedule>(Planner.Field<usrCalendar>(page, "usrCalendar1"), "myscheduler");
				schedule.FirstVisibleTime = TimeSpan.FromHours(9);
				planner.Answer = Inspector("A", OlRecurrenceType.olRecursWeekly);
				DoubleClick(schedule, Find(schedule, p => schedule.GetDateTimeAt(p) == DateTime.Today.AddHours(9) && schedule.GetAppointmentAt(p) == null));
				ScheduleAppointment a = schedule.GetAppointments(DateTime.Today).Single(x => x.Text == "A");

				// Display(1) returns when the inspector closes, so the calendar rebuilds its entry from the saved item.
				planner.Answer = Inspector("B", OlRecurrenceType.olRecursWeekly);
				// This double-click lands on A's entry and saves it as B.
				DoubleClick(schedule, Find(schedule, p => schedule.GetAppointmentAt(p) == a));
				Assert.Empty(planner.Errors);
				// Only B must remain, so A's old entry has been replaced and not left beside the
				// new one.
				Assert.Equal(new[] { "B" }, Shown(schedule));
			}
		}

		[Fact]
		public void OneOccurrenceOfAWeeklyAppointmentIsDeleted()
		{
			using (Planner planner = new Planner())
			{
				CompassPage page = planner.Open<CompassPage>(Connect.Folder.Compass);
				usrCalendar calendar = Planner.Field<usrCalendar>(page, "usrCalendar1");
				Schedule schedule = Planner.Field<Schedule>(calendar, "myscheduler");
				planner.Answer = Inspector("Review", OlRecurrenceType.olRecursWeekly);
				Planner.Field<ToolStripMenuItem>(calendar, "mnuNewRecurringAppoinment").PerformClick();
				Planner.Pump(800);
				// The series starts at the next half hour: after 23:30, tomorrow.
				DateTime day = DateTime.Now.AddMinutes(30).Date;

				// Right-click that day's occurrence, Delete, "Delete this occurrence".
				ScheduleAppointment occurrence = schedule.GetAppointments(day).Single(a => a.Text == "Review");
				// Starting the view at the occurrence's time puts it on screen for Find.
				schedule.FirstVisibleTime = occurrence.StartTime.TimeOfDay;
				Point at = Find(schedule, p => schedule.GetAppointmentAt(p) == occurrence);
				// A right press on the occurrence selects it before the menu's Delete is used.
				Planner.Call(schedule, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, at.X, at.Y, 0));
				planner.Answer = form =>
				{
					// The occurrence option must already be checked when the dialog opens; OK then
					// takes it.
					if (form.GetType().Name != "RecurranceOption") return false;
					Assert.True(Planner.Field<RadioButton>(form, "rdoOccurrence").Checked);
					Planner.Field<Button>(form, "btnOK").PerformClick();
					return true;
				};
				Planner.Field<ToolStripMenuItem>(calendar, "deleteToolStripMenuItem").PerformClick();
				Planner.Pump(800);
				Assert.Empty(planner.Errors);

				AppointmentItem series = planner.Items(planner.DefaultFolder(OlDefaultFolders.olFolderCalendar)).Cast<AppointmentItem>().Single(a => a.Subject == "Review");
				// Outlook collections start at 1, so Exceptions[1] is the first exception, and it
				// must be the deleted day.
				Assert.Equal(day, series.GetRecurrencePattern().Exceptions[1].OriginalDate.Date);
				Assert.DoesNotContain("Review", Shown(schedule, day));
				// The series continues, so the same weekday a week later still shows it.
				Assert.Contains("Review", Shown(schedule, day.AddDays(7)));

				planner.Restart();
				schedule = Planner.Field<Schedule>(Planner.Field<usrCalendar>(planner.Open<CompassPage>(Connect.Folder.Compass), "usrCalendar1"), "myscheduler");
				Assert.DoesNotContain("Review", Shown(schedule, day));
			}
		}
	}
}
