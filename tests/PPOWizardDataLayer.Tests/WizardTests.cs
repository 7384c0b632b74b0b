/*
 * Checks that the wizard's data layer writes mission, compass and goal tasks, plus plain and
 * recurring appointments, into the Outlook store with the expected message classes, user
 * properties, dates and recurrence patterns. A single WizardStore fixture is shared by the whole
 * class: it points the default profile at a temporary folder, opens a session, and builds the
 * product folder with Goals, Compass and Mission task subfolders. Each test creates its own
 * Wizard, calls its Add methods and closes it, and only then reads the items back through the
 * fixture's session, finding each one by subject. The fixture closes the store and deletes its
 * folder once the class is done.
 */
using System;
using System.IO;
using System.Linq;
using MapiStore;
using Microsoft.Office.Interop.Outlook;
using Xunit;
using Wizard = PPOWizardDataLayer.PPOWizardDataLayer;

namespace PPOWizardDataLayer.Tests
{
	/// <summary>
	/// One store for the class: the Outlook object model joins the first application it opened, so
	/// every test writes into it and tells its items apart by their subjects.
	/// </summary>
	public class WizardStore : IDisposable
	{
		public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "wizard-" + Guid.NewGuid().ToString("N"));
		public readonly NameSpace Session;
		public readonly MAPIFolder Product;

		public WizardStore()
		{
			// The profile must point at the temporary folder before the first ApplicationClass
			// opens, because the object model keeps joining that first application.
			Profiles.SetStorePath(Profiles.DefaultProfile, Path);
			Session = new ApplicationClass().Session;
			// The product folders as the add-in's InitializeFolders makes them.
			MAPIFolder root = (MAPIFolder)Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox).Parent;
			Product = root.Folders.Add("QuadeLin", OlDefaultFolders.olFolderInbox);
			foreach (string name in new string[] { "Goals", "Compass", "Mission" })
			{
				Product.Folders.Add(name, OlDefaultFolders.olFolderTasks);
			}
		}

		public T Find<T>(MAPIFolder folder, string subject)
		{
			// Reflection lets one method read Subject from any item type T. Single throws when no
			// item or more than one item matches, so subjects must be unique across every test
			// sharing this store.
			return folder.Items.Cast<object>().OfType<T>().Single(item => (string)item.GetType().GetProperty("Subject").GetValue(item, null) == subject);
		}

		public void Dispose()
		{
			Store.Close(Path);
			Directory.Delete(Path, true);
		}
	}

	public class WizardTests : IClassFixture<WizardStore>
	{
		private readonly WizardStore m_store;
		/// <summary>
		/// Every date below is built from Monday. The weekly pattern of the appointment test
		/// expects its start's weekday, olMonday, so this value must stay a Monday.
		/// </summary>
		private static readonly DateTime Monday = new DateTime(2026, 3, 2);

		public WizardTests(WizardStore store)
		{
			m_store = store;
		}

		[Fact]
		public void PagesWriteMissionCompassGoalAndAppointmentsIntoTheStore()
		{
			Wizard wizard = new Wizard();
			wizard.AddMission("Mission statement", "Serve others", 3);
			// The compass item's returned EntryID is passed as the goal's parent, and the goal's
			// ParentID user property must equal it.
			string roleID = wizard.AddCompass("Role", false, true, false, Monday.AddHours(15), 2, "role notes", "", "", "");
			string goalID = wizard.AddGoal("Goal", "goal notes", Monday.AddMonths(1).AddHours(10), true, roleID);
			// Times go in as UTC and are expected back as local Start and End values.
			wizard.AddAppointment("Meeting", "agenda", Monday.AddHours(9).ToUniversalTime(), Monday.AddHours(10).ToUniversalTime(),
				60, true, 10, "", "a@b.c");
			// By the theory's parameter names, the trailing numbers are rate 2, rate code 2 and
			// then four zeros. This pair gives a weekly pattern with interval 2.
			wizard.AddRecurringAppointment("Run", "", Monday.AddHours(7).ToUniversalTime(), Monday.AddDays(28).ToUniversalTime(),
				30, false, 0, "", "", 2, 2, 0, 0, 0, 0);
			wizard.Close();

			TaskItem mission = m_store.Find<TaskItem>(m_store.Product.Folders["Mission"], "Mission statement");
			Assert.Equal("IPM.Task.Mission", mission.MessageClass);
			Assert.Equal("Serve others", mission.Body);
			Assert.Equal(3d, mission.UserProperties["Order"].Value);

			TaskItem role = m_store.Find<TaskItem>(m_store.Product.Folders["Compass"], "Role");
			Assert.Equal(role.EntryID, roleID);
			Assert.Equal("IPM.Task.Compass", role.MessageClass);
			Assert.Equal(true, role.UserProperties["IsRole"].Value);
			Assert.Equal(Monday, role.UserProperties["WeekOf"].Value);
			// The restriction text is WeekOf written as eight digits: two for the month, two for
			// the day and four for the year.
			Assert.Equal("03022026", role.UserProperties["WeekOfRestriction"].Value);
			Assert.False(role.Complete);
			Assert.Equal(OlTaskStatus.olTaskNotStarted, role.Status);

			TaskItem goal = m_store.Find<TaskItem>(m_store.Product.Folders["Goals"], "Goal");
			Assert.Equal(goal.EntryID, goalID);
			Assert.Equal("IPM.Task.Goals", goal.MessageClass);
			Assert.Equal(roleID, goal.UserProperties["ParentID"].Value);
			// The goal's 10:00 due time is dropped, and DueDate holds the day alone.
			Assert.Equal(Monday.AddMonths(1), goal.DueDate);
			Assert.True(goal.Complete);
			Assert.Equal(OlTaskStatus.olTaskComplete, goal.Status);
			Assert.Equal(100, goal.PercentComplete);
			// DateCompleted is the day the test runs, so only its Date part is compared.
			Assert.Equal(DateTime.Today, goal.DateCompleted.Date);

			MAPIFolder calendar = m_store.Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar);
			AppointmentItem meeting = m_store.Find<AppointmentItem>(calendar, "Meeting");
			Assert.Equal(Monday.AddHours(9), meeting.Start);
			Assert.Equal(Monday.AddHours(10), meeting.End);
			Assert.True(meeting.ReminderSet);
			Assert.Equal(10, meeting.ReminderMinutesBeforeStart);
			Assert.Equal("a@b.c", meeting.RequiredAttendees);
			Assert.False(meeting.IsRecurring);

			// Every second week on the start's weekday until the end date.
			AppointmentItem run = m_store.Find<AppointmentItem>(calendar, "Run");
			Assert.Equal(Monday.AddHours(7), run.Start);
			Assert.Equal(30, run.Duration);
			Assert.True(run.IsRecurring);
			RecurrencePattern pattern = run.GetRecurrencePattern();
			Assert.Equal(OlRecurrenceType.olRecursWeekly, pattern.RecurrenceType);
			Assert.Equal(2, pattern.Interval);
			Assert.Equal(OlDaysOfWeek.olMonday, pattern.DayOfWeekMask);
			Assert.Equal(Monday.AddDays(28), pattern.PatternEndDate.Date);
		}

		/// <summary>
		/// Each row holds the title, which is also the subject looked up, then six inputs. After
		/// those come the expected type, interval, DayOfMonth, MonthOfYear, Instance and
		/// DayOfWeekMask; a zero in any of them skips that check.
		/// </summary>
		[Theory]
		// rate and rate code: every 3 days; every month on the start's day
		[InlineData("days", 3, 1, 0, 0, 0, 0, OlRecurrenceType.olRecursDaily, 3, 0, 0, 0, 0)]
		[InlineData("months", 1, 3, 0, 0, 0, 0, OlRecurrenceType.olRecursMonthly, 1, 2, 0, 0, 0)]
		// a month of the year: on its day, or on the nth weekday (2nd Tuesday of March)
		[InlineData("yearly", 0, 0, 0, 0, 15, 3, OlRecurrenceType.olRecursYearly, 1, 15, 3, 0, 0)]
		[InlineData("yearNth", 0, 0, 0x2, 0x4, 0, 3, OlRecurrenceType.olRecursYearNth, 1, 0, 3, 2, (int)OlDaysOfWeek.olTuesday)]
		// a day of the month; every week of the month on its weekdays; the last Friday of the month
		[InlineData("monthly", 2, 0, 0, 0, 20, 0, OlRecurrenceType.olRecursMonthly, 2, 20, 0, 0, 0)]
		[InlineData("weekly", 0, 0, 0x1F, 0xA, 0, 0, OlRecurrenceType.olRecursWeekly, 1, 0, 0, 0, (int)(OlDaysOfWeek.olMonday | OlDaysOfWeek.olWednesday))]
		[InlineData("monthNth", 0, 0, 0x20, 0x20, 0, 0, OlRecurrenceType.olRecursMonthNth, 1, 0, 0, 5, (int)OlDaysOfWeek.olFriday)]
		public void RecurrenceDefinitionsBecomeOutlookPatterns(string title, int rate, int rateCode, int weekMask, int weekdayMask,
			int dayOfMonth, int monthOfYear, OlRecurrenceType type, int interval, int patternDay, int patternMonth, int instance,
			int days)
		{
			Wizard wizard = new Wizard();
			wizard.AddRecurringAppointment(title, "", Monday.AddHours(8).ToUniversalTime(), Monday.AddYears(1).ToUniversalTime(),
				60, false, 0, "", "", rate, rateCode, weekMask, weekdayMask, dayOfMonth, monthOfYear);
			wizard.Close();

			RecurrencePattern pattern = m_store.Find<AppointmentItem>(m_store.Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar), title)
				.GetRecurrencePattern();
			Assert.Equal(type, pattern.RecurrenceType);
			Assert.Equal(Monday, pattern.PatternStartDate.Date);
			// Interval is not checked for the two yearly types, so their 1 in the data is unused.
			if (type != OlRecurrenceType.olRecursYearly && type != OlRecurrenceType.olRecursYearNth)
			{
				Assert.Equal(interval, pattern.Interval);
			}
			if (patternDay != 0)
			{
				Assert.Equal(patternDay, pattern.DayOfMonth);
			}
			if (patternMonth != 0)
			{
				Assert.Equal(patternMonth, pattern.MonthOfYear);
			}
			if (instance != 0)
			{
				Assert.Equal(instance, pattern.Instance);
			}
			if (days != 0)
			{
				Assert.Equal((OlDaysOfWeek)days, pattern.DayOfWeekMask);
			}
		}
	}
}
