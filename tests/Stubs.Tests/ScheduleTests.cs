/*
 * The schedule's logic that the calendars of 012 and 013 rest on: appointments read from a bound
 * table, one added as the user adds it (AddingAppointment sees its new row), a move written back,
 * the removal of one occurrence of a series, and the day-of-week flags that the code splits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Janus.Windows.Schedule;
using Xunit;

namespace Stubs.Tests
{
	/// <summary>
	/// Drives the stub schedule through a bound table and through a recurring series, checking
	/// which events fire and in what order.
	/// </summary>
	public class ScheduleTests
	{
		[Fact]
		public void BoundAppointmentsAreReadAddedMovedAndRemoved()
		{
			DataTable table = new DataTable();
			table.Columns.Add("StartTime", typeof(DateTime));
			table.Columns.Add("EndTime", typeof(DateTime));
			table.Columns.Add("Text", typeof(string));
			table.Rows.Add(new DateTime(2026, 12, 16, 9, 0, 0), new DateTime(2026, 12, 16, 10, 0, 0), "Meeting");
			Schedule schedule = new Schedule();
			// The member names map the schedule onto the table's columns. The events list records
			// the order in which the handlers fire.
			schedule.StartTimeMember = "StartTime";
			schedule.EndTimeMember = "EndTime";
			schedule.TextMember = "Text";
			List<string> events = new List<string>();
			schedule.AppointmentRead += delegate(object sender, AppointmentEventArgs e) { events.Add("read " + e.Appointment.Text); };
			schedule.AddingAppointment += delegate(object sender, AddAppointmentEventArgs e) { events.Add("adding " + (e.Appointment.DataRow is DataRowView)); };
			schedule.AppointmentAdded += delegate(object sender, AppointmentEventArgs e) { events.Add("added"); };
			schedule.RemovingAppointment += delegate(object sender, AppointmentCancelEventArgs e) { events.Add("removing " + e.Appointment.Text); };
			// Binding the view reads its one row and fires AppointmentRead for it.
			schedule.DataSource = table.DefaultView;
			Assert.Equal(1, schedule.Appointments.Count);

			// Adding an appointment writes a new row to the bound table, and AddingAppointment
			// sees that row as a DataRowView.
			schedule.AddNewAppointment(new DateTime(2026, 12, 17, 8, 0, 0), new DateTime(2026, 12, 17, 9, 0, 0), "Call", false);
			Assert.Equal(2, table.Rows.Count);
			ScheduleAppointment meeting = schedule.Appointments[0];
			// Moving keeps the one-hour length: a start of 14:00 gives an end of 15:00 in the
			// table.
			schedule.MoveAppointment(meeting, new DateTime(2026, 12, 18, 14, 0, 0), false);
			Assert.Equal(new DateTime(2026, 12, 18, 15, 0, 0), table.Rows[0]["EndTime"]);
			// Deleting removes the bound row and fires RemovingAppointment.
			meeting.Delete();
			Assert.Equal(1, table.Rows.Count);
			Assert.Equal(new[] { "read Meeting", "adding True", "added", "removing Meeting" }, events.ToArray());
		}

		[Fact]
		public void RemovingOneOccurrenceKeepsTheSeries()
		{
			Schedule schedule = new Schedule();
			ScheduleAppointment standup = new ScheduleAppointment(new DateTime(2026, 12, 14, 8, 0, 0), new DateTime(2026, 12, 14, 8, 30, 0), "Standup");
			RecurrencePattern pattern = new RecurrencePattern();
			pattern.RecurrenceType = RecurrenceType.Weekly;
			// The pattern starts on a Monday. So the next day, a Tuesday, has no occurrence, the
			// Wednesday after has one, and the following Monday has one.
			pattern.DayOfWeek = ScheduleDayOfWeek.Monday | ScheduleDayOfWeek.Wednesday;
			pattern.PatternStartDate = new DateTime(2026, 12, 14);
			standup.RecurrencePattern = pattern;
			schedule.Appointments.Add(standup);
			Assert.Empty(schedule.GetAppointments(new DateTime(2026, 12, 15)));
			// GetAppointments returns the occurrence rather than the series, and the occurrence
			// points back to the series as its master.
			ScheduleAppointment wednesday = schedule.GetAppointments(new DateTime(2026, 12, 16))[0];
			Assert.Same(standup, wednesday.MasterAppointment);
			Assert.True(wednesday.IsRecurring);
			Assert.Equal(new DateTime(2026, 12, 16, 8, 0, 0), wednesday.RecurrencePattern.GetOccurrence(wednesday.StartTime)[0].StartTime);

			schedule.RemovingRecurrentAppointment += delegate(object sender, RemovingRecurrentAppointmentEventArgs e) { Assert.Same(standup, e.RecurrentAppointment); };
			// Deleting one occurrence raises RemovingRecurrentAppointment with the series and
			// leaves the series itself in place.
			wednesday.Delete();
			Assert.Empty(schedule.GetAppointments(new DateTime(2026, 12, 16)));
			Assert.Single(schedule.GetAppointments(new DateTime(2026, 12, 21)));
			// Flag names come back joined by ", ", so a split on the comma leaves a leading space
			// on every name after the first.
			Assert.Equal(new[] { "Monday", " Wednesday" }, pattern.DayOfWeek.ToString().Split(','));
		}
	}
}
