/*
 * Drives the calendar page of the main frame through its toolbars, detail pages, dialogs and task
 * grid, then checks the live CalendarSet rows and what reloading the calendar file gives back. The
 * helpers reach private controls by reflection (Field, Click) and imitate user input
 * (TypeDescription, ClickTask). CalendarFilePath loads the shared CalendarData.CalendarSet from a
 * file in a temporary folder, and Reload reads that file into a separate set, so a test sees what
 * was written rather than the rows in memory. The tests share the static CalendarSet and the
 * static Study category.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Garviria.OnCourse;
using Garviria.OnCourse.Calendar;
using Garviria.OnCourse.Web;
using Janus.Windows.Schedule;
using Xunit;
using CalendarData = Garviria.OnCourse.Calendar.Calendar;

namespace OnCourse.Tests
{
	/// <summary>
	/// O7: the calendar page in the main frame: schedule views, appointments and tasks created,
	/// edited (in a tab and in a window), filed under a category and deleted, go to date, and the
	/// data kept in its file.
	/// </summary>
	public class CalendarTests
	{
		/// <summary>
		/// Built once per test run from a fixed id, so every test and every loaded file refer to
		/// the same category; its Khaki colour is what the appointment test expects on the
		/// schedule.
		/// </summary>
		private static readonly Category Study = AddCategory(new Guid("0c3a3d55-54a3-4a8e-8c9e-2f0d4b7a1e01"), "Study", Color.Khaki);

		/// <summary>
		/// Adds the category only when its id is not yet listed, so a second call with the same id
		/// adds nothing; the entry returned is the one in the list, so on a repeated id it keeps
		/// the name and colour already stored.
		/// </summary>
		private static Category AddCategory(Guid id, string name, Color color)
		{
			if (!Categories.List.Contains(id))
			{
				Categories.List.Add(new Category(id, name, color));
			}
			return Categories.List[id];
		}

		/// <summary>
		/// GetField with NonPublic finds private fields declared on the runtime type, not private
		/// fields of its base classes; a wrong name yields null, and the GetValue call then throws.
		/// </summary>
		private static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
		}

		/// <summary>
		/// Items is indexed by the item's Name, and PerformClick runs the item's Click handlers as
		/// a user click would.
		/// </summary>
		private static void Click(Control owner, string toolStrip, string item)
		{
			Field<ToolStrip>(owner, toolStrip).Items[item].PerformClick();
		}

		/// <summary>
		/// Types text into the design-mode description browser, as a user does.
		/// </summary>
		private static void TypeDescription(Control detail, string text)
		{
			// Takes the first TextBox inside the description control, which is where the typed
			// text goes.
			TextBox box = Ui.Find<TextBox>(Field<Control>(detail, "fDescription"));
			box.Text = text;
			// Setting Text from code leaves Modified false, so it is raised by hand as typing
			// would raise it.
			box.Modified = true;
		}

		/// <summary>
		/// Clicks the cell of the given column in the row that shows the task, as the mouse does.
		/// </summary>
		private static void ClickTask(DataGridView grid, int column, string text)
		{
			// Rows are matched on the value in the text column; only the first row with that text
			// is clicked.
			foreach (DataGridViewRow row in grid.Rows)
			{
				if (object.Equals(row.Cells["textDataGridViewTextBoxColumn"].Value, text))
				{
					// The click lands in the middle of the visible cell: a cell at X 100 and 60
					// wide is clicked at X 130.
					Rectangle cell = grid.GetCellDisplayRectangle(column, row.Index, false);
					MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, cell.X + cell.Width / 2, cell.Y + cell.Height / 2, 0);
					// The protected handlers are called in the order a real click raises them, so
					// the grid's selection and edit logic run as they would for the mouse.
					foreach (string method in new string[] { "OnMouseDown", "OnMouseUp", "OnMouseClick" })
					{
						typeof(DataGridView).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { e });
					}
					// Gives the messages the click posted time to run before the caller looks at
					// the result.
					Ui.Pump(50);
					return;
				}
			}
			Assert.Fail(text + " is not listed");
		}

		private static string CalendarFilePath()
		{
			// The file is loaded into the shared set, so the tests that use this helper start from
			// this file's rows.
			string path = Path.Combine(Ui.TempFolder("calendar"), "Calendar.xml");
			new CalendarFile(path).Load(CalendarData.CalendarSet);
			return path;
		}

		private static CalendarSet Reload(string path)
		{
			// A fresh set for each call, so its rows come only from the file and not from the live
			// set.
			CalendarSet set = new CalendarSet();
			new CalendarFile(path).Load(set);
			return set;
		}

		[Fact]
		public void AppointmentsAreCreatedEditedFiledAndDeletedFromTheCalendarPage()
		{
			string path = CalendarFilePath();
			// With inspectors not popped up, detail pages open in the current tab, which is why
			// the test waits for the tab's target to become AppointmentDetail.
			CalendarData.PopupInspectors = false;

			using (MainFrame frame = new MainFrame())
			{
				frame.Show();
				TabbedBrowser browser = frame.Browser;
				browser.Navigate(TabbedBrowser.CreateUriFromType(typeof(CalendarPage)), string.Empty, NavigationFlags.None);
				Assert.True(Ui.PumpUntil(delegate { return browser.NavTarget is CalendarPage; }, 10000));
				AppointmentSchedule appointments = Ui.Find<AppointmentSchedule>((Control)browser.NavTarget);
				Schedule schedule = appointments.Schedule;

				Click(appointments, "fToolStrip", "fMonth");
				Assert.Equal(ScheduleView.Month, schedule.View);
				Click(appointments, "fToolStrip", "fWorkWeek");
				Assert.Equal(ScheduleView.WorkWeek, schedule.View);
				Click(appointments, "fToolStrip", "fDay");
				Assert.Equal(ScheduleView.Day, schedule.View);
				// The chosen view is kept in the user settings under Calendar/View.
				Assert.Equal("Day", UserSettings.ReadString("Calendar", "View", null));

				// Go to date: the dialog's date becomes the schedule's.
				Ui.Answering(delegate(Form dialog)
				{
					// The dialog's type is reached only through its Date property, set by
					// reflection before the dialog is answered with OK.
					dialog.GetType().GetProperty("Date").SetValue(dialog, new DateTime(2027, 3, 5), null);
					return DialogResult.OK;
				}, delegate { browser.ExecuteCommand(new ShowGoToCommand()); });
				Assert.Equal(new DateTime(2027, 3, 5), schedule.Date.Date);

				// A new appointment starts at noon of the selected day, half an hour long.
				Click(appointments, "fToolStrip", "fNewAppointment");
				Assert.True(Ui.PumpUntil(delegate { return browser.NavTarget is AppointmentDetail; }, 10000));
				AppointmentDetail detail = (AppointmentDetail)browser.NavTarget;
				Field<TextBox>(detail, "fSubject").Text = "Dentist";
				Field<TextBox>(detail, "fLocation").Text = "Main Street";
				TypeDescription(detail, "Bring the card\r\nand the letter");
				Field<ComboBox>(detail, "fCategory").SelectedItem = Study;
				// The tab title is the subject followed by " - Appointment".
				Assert.Equal("Dentist - Appointment", browser.Title);
				// Save is enabled while there are unsaved edits and disabled once they are saved.
				Assert.True(browser.GetCommandStatus(new SaveCommand()));
				browser.ExecuteCommand(new SaveCommand());
				Assert.False(browser.GetCommandStatus(new SaveCommand()));

				CalendarSet.AppointmentsRow row = null;
				// Deleted rows are skipped because reading the fields of a deleted DataRow throws;
				// if several rows match, the last one wins.
				foreach (CalendarSet.AppointmentsRow each in CalendarData.CalendarSet.Appointments)
				{
					if (each.RowState != System.Data.DataRowState.Deleted && each.Text == "Dentist") row = each;
				}
				Assert.NotNull(row);
				Assert.Equal(new DateTime(2027, 3, 5, 12, 0, 0), row.StartTime);
				Assert.Equal(new DateTime(2027, 3, 5, 12, 30, 0), row.EndTime);
				Assert.Equal(Study.Id, row.Category);
				// The line break typed into the description is stored as a br tag.
				Assert.Equal("Bring the card<br>and the letter", row.Description);

				// Kept in the file, and back on the calendar page in the category's colour.
				CalendarSet.AppointmentsRow saved = Reload(path).Appointments.FindById(row.Id);
				Assert.Equal("Main Street", saved.Location);
				Assert.Equal(row.StartTime, saved.StartTime);
				browser.Back();
				Assert.True(Ui.PumpUntil(delegate { return browser.NavTarget is CalendarPage; }, 10000));
				// Back makes a new calendar page, so the schedule has to be found again.
				appointments = Ui.Find<AppointmentSchedule>((Control)browser.NavTarget);
				schedule = appointments.Schedule;
				// Moves the schedule to the appointment's day so that it is among the shown
				// appointments.
				schedule.Date = new DateTime(2027, 3, 5);
				ScheduleAppointment shown = null;
				foreach (ScheduleAppointment each in schedule.Appointments)
				{
					if (each.Text == "Dentist") shown = each;
				}
				Assert.NotNull(shown);
				// Compared as ARGB values, since Color equality also compares whether a colour was
				// made from a known name.
				Assert.Equal(Color.Khaki.ToArgb(), shown.FormatStyle.BackColor.ToArgb());

				// Reopened by its address: the page shows the row unchanged; an all-day edit keeps
				// the end exclusive.
				browser.Navigate(new Uri(AppointmentDetail.Uri, row.Id.ToString()));
				Assert.True(Ui.PumpUntil(delegate { return browser.NavTarget is AppointmentDetail; }, 10000));
				detail = (AppointmentDetail)browser.NavTarget;
				Assert.Equal("Dentist", Field<TextBox>(detail, "fSubject").Text);
				Assert.False(browser.GetCommandStatus(new SaveCommand()));
				Field<CheckBox>(detail, "fAllDay").Checked = true;
				Field<TextBox>(detail, "fSubject").Text = "Dentist visit";
				Field<TextBox>(detail, "fSubject").Modified = true;
				browser.ExecuteCommand(new SaveCommand());
				Assert.Equal("Dentist visit", row.Text);
				// An all-day edit moves the start to midnight of its day and the end to midnight
				// of the next day, so the noon to 12:30 appointment spans exactly one whole day.
				Assert.Equal(new DateTime(2027, 3, 5), row.StartTime);
				Assert.Equal(new DateTime(2027, 3, 6), row.EndTime);
				Assert.Equal("Bring the card<br>and the letter", row.Description);
				// Reopened, the all-day row shows unchanged.
				browser.Navigate(new Uri(AppointmentDetail.Uri, row.Id.ToString()));
				Assert.True(Ui.PumpUntil(delegate { return browser.NavTarget is AppointmentDetail; }, 10000));
				Assert.False(browser.GetCommandStatus(new SaveCommand()));

				// Deleted after confirming: gone from the set and from the file.
				int id = row.Id;
				// The confirmation dialog is answered Yes, so the delete goes ahead.
				Ui.Answering(delegate { return DialogResult.Yes; }, delegate { browser.ExecuteCommand(new DeleteItemCommand()); });
				Assert.Equal(System.Data.DataRowState.Deleted, row.RowState);
				Assert.Null(Reload(path).Appointments.FindById(id));
				frame.Close();
			}
		}

		[Fact]
		public void TasksAreCreatedInAWindowCompletedAndListed()
		{
			string path = CalendarFilePath();
			// With inspectors popped up, a task opens in its own TaskForm window instead of in the
			// tab.
			CalendarData.PopupInspectors = true;

			using (MainFrame frame = new MainFrame())
			try
			{
				frame.Show();
				TabbedBrowser browser = frame.Browser;
				browser.Navigate(TabbedBrowser.CreateUriFromType(typeof(CalendarPage)), string.Empty, NavigationFlags.None);
				Assert.True(Ui.PumpUntil(delegate { return browser.NavTarget is CalendarPage; }, 10000));
				TaskList tasks = Ui.Find<TaskList>((Control)browser.NavTarget);
				// Completed tasks are hidden first, so the list can show the task leaving and
				// coming back.
				Field<ToolStripButton>(tasks, "fShowCompletedTasks").Checked = false;

				Click(tasks, "fTaskToolStrip", "fNewTask");
				TaskForm window = null;
				Assert.True(Ui.PumpUntil(delegate
				{
					// The new window is found by scanning the open forms, since the toolbar click
					// does not return it.
					foreach (Form form in Application.OpenForms) if (form is TaskForm) window = (TaskForm)form;
					return window != null;
				}, 10000));
				TaskDetail detail = Ui.Find<TaskDetail>(window);
				Field<TextBox>(detail, "fSubject").Text = "Read chapter 4";
				// The first entry of the priority list is stored as priority 0.
				Field<ComboBox>(detail, "fPriority").SelectedIndex = 0;
				Janus.Windows.CalendarCombo.CalendarCombo start = Field<Janus.Windows.CalendarCombo.CalendarCombo>(detail, "fStartDate");
				Janus.Windows.CalendarCombo.CalendarCombo due = Field<Janus.Windows.CalendarCombo.CalendarCombo>(detail, "fDueDate");
				start.Value = new DateTime(2027, 4, 10);
				// A due date before the start pulls the start back to it.
				due.Value = new DateTime(2027, 4, 8);
				Assert.Equal(new DateTime(2027, 4, 8), start.Value.Date);
				Assert.Equal("Read chapter 4 - Task", window.Text);
				Click(detail, "fToolStrip", "fSaveAndClose");

				CalendarSet.TasksRow row = null;
				foreach (CalendarSet.TasksRow each in CalendarData.CalendarSet.Tasks)
				{
					if (each.RowState != System.Data.DataRowState.Deleted && each.Text == "Read chapter 4") row = each;
				}
				Assert.NotNull(row);
				// The due date set earlier is kept as given, the start having been pulled back to
				// it.
				Assert.Equal(0, row.Priority);
				Assert.Equal(new DateTime(2027, 4, 8), row.DueDate);
				Assert.False(row.Completed);
				Click(detail, "fToolStrip", "fClose");
				Ui.Pump(200);

				// The list shows open tasks; a completed one only with "show completed".
				DataGridView grid = Field<DataGridView>(tasks, "fTaskView");
				// Scans the grid anew on each call, so it reflects the list's current filter.
				Func<bool> listed = delegate
				{
					foreach (DataGridViewRow each in grid.Rows)
					{
						if (object.Equals(each.Cells["textDataGridViewTextBoxColumn"].Value, "Read chapter 4")) return true;
					}
					return false;
				};
				Assert.True(listed());
				browser.Navigate(new Uri(TaskDetail.Uri, row.Id.ToString()));
				window = null;
				Assert.True(Ui.PumpUntil(delegate
				{
					// Only a visible TaskForm is taken, so a window kept from the first edit but
					// hidden is not picked up.
					foreach (Form form in Application.OpenForms) if (form is TaskForm && form.Visible) window = (TaskForm)form;
					return window != null;
				}, 10000));
				detail = Ui.Find<TaskDetail>(window);
				Assert.Equal("Read chapter 4", Field<TextBox>(detail, "fSubject").Text);
				Field<CheckBox>(detail, "fCompleted").Checked = true;
				Click(detail, "fToolStrip", "fSaveAndClose");
				Assert.True(row.Completed);
				Assert.True(Reload(path).Tasks.FindById(row.Id).Completed);
				Assert.False(listed());
				Field<ToolStripButton>(tasks, "fShowCompletedTasks").Checked = true;
				Assert.True(listed());
			}
			finally
			{
				// Copied first, because disposing a form removes it from OpenForms while it would
				// still be enumerated.
				foreach (Form form in new System.Collections.ArrayList(Application.OpenForms))
				{
					if (form is TaskForm) form.Dispose();
				}
				frame.Close();
			}
		}

		[Fact]
		public void TickingATasksBoxChangesThatTaskAlone()
		{
			string path = CalendarFilePath();
			string[] texts = new string[] { "Sketch the poster", "Print the poster", "Hang the poster" };
			int[] ids = new int[texts.Length];
			// The rows are added to the shared set before the frame opens, so the task list shows
			// all three.
			for (int i = 0; i < texts.Length; i++)
			{
				CalendarSet.TasksRow task = CalendarData.CalendarSet.Tasks.NewTasksRow();
				task.Text = texts[i];
				CalendarData.CalendarSet.Tasks.AddTasksRow(task);
				ids[i] = task.Id;
			}

			using (MainFrame frame = new MainFrame())
			{
				frame.Show();
				TabbedBrowser browser = frame.Browser;
				browser.Navigate(TabbedBrowser.CreateUriFromType(typeof(CalendarPage)), string.Empty, NavigationFlags.None);
				Assert.True(Ui.PumpUntil(delegate { return browser.NavTarget is CalendarPage; }, 10000));
				TaskList tasks = Ui.Find<TaskList>((Control)browser.NavTarget);
				Field<ToolStripButton>(tasks, "fShowCompletedTasks").Checked = true;
				DataGridView grid = Field<DataGridView>(tasks, "fTaskView");
				// Column indexes are read from the grid's own column fields, so the clicks hit the
				// right cells whatever their order.
				int completed = Field<DataGridViewColumn>(tasks, "completedDataGridViewCheckBoxColumn").Index;
				int text = Field<DataGridViewColumn>(tasks, "textDataGridViewTextBoxColumn").Index;

				// Ticked, then another task clicked: the list is sorted on the box, so the ticked task
				// moves down as its value is written; the task that takes its row stays open.
				ClickTask(grid, completed, "Print the poster");
				ClickTask(grid, text, "Hang the poster");
				// Read back from the file: only the middle task is completed, so the tick reached
				// its own row and the row that moved into its place was left as it was.
				CalendarSet saved = Reload(path);
				Assert.False(saved.Tasks.FindById(ids[0]).Completed);
				Assert.True(saved.Tasks.FindById(ids[1]).Completed);
				Assert.False(saved.Tasks.FindById(ids[2]).Completed);
				frame.Close();
			}
		}

		[Fact]
		public void CalendarItemsShowInSearchResults()
		{
			// The search registers its result image with the local web server.
			WebServer.StartDefaultWebServer();
			// The search reads the shared set, so the rows are added to it directly rather than
			// through the page.
			CalendarData.Initialize(null);
			CalendarSet.AppointmentsRow row = CalendarData.CalendarSet.Appointments.NewAppointmentsRow();
			row.Text = "Quarterly zebrafish review";
			row.StartTime = new DateTime(2027, 6, 1, 9, 0, 0);
			row.EndTime = new DateTime(2027, 6, 1, 10, 0, 0);
			CalendarData.CalendarSet.Appointments.AddAppointmentsRow(row);
			CalendarSet.TasksRow task = CalendarData.CalendarSet.Tasks.NewTasksRow();
			task.Text = "Feed the zebrafish";
			CalendarData.CalendarSet.Tasks.AddTasksRow(task);

			Searcher searcher = new Searcher();
			searcher.BeginSearch("zebrafish");
			Assert.True(Ui.PumpUntil(delegate { return searcher.IsCompleted; }, 20000));
			// The flags are OR-ed over every result, so the match may come at any position in the
			// results.
			bool appointment = false, taskFound = false;
			for (int i = 0; i < searcher.Count; i++)
			{
				DocumentFields fields = searcher[i].Fields;
				// An appointment result links to its detail page, its address being the detail
				// base address followed by the row id.
				appointment |= fields.Context == "Appointment" && fields.Url == new Uri(AppointmentDetail.Uri, row.Id.ToString()).AbsoluteUri;
				taskFound |= fields.Context == "Task" && fields.Title == "Feed the zebrafish";
			}
			Assert.True(appointment);
			Assert.True(taskFound);

			// Stopped once it has answered, so that its listener has reached Accept.
			using (System.Net.WebResponse response = System.Net.WebRequest.Create("http://" + WebServer.DefaultWebServer.LocalEndPoint + "/ping").GetResponse())
			{
			}
			WebServer.StopDefaultWebServer();
		}

		[Fact]
		public void CalendarFileKeepsRowsAndTheirEmptyValuesAcrossLoads()
		{
			// This path is never loaded into the shared set; reloading it first gives an empty
			// set, as the next assert shows.
			string path = Path.Combine(Ui.TempFolder("calendar"), "Calendar.xml");
			// Rows added to this set later are found by the second Reload, so loading it also
			// keeps the file up to date.
			CalendarSet set = Reload(path);
			Assert.Equal(0, set.Appointments.Rows.Count);

			CalendarSet.AppointmentsRow kept = set.Appointments.NewAppointmentsRow();
			kept.Text = "Lecture";
			kept.StartTime = new DateTime(2027, 1, 11, 8, 15, 0);
			kept.EndTime = new DateTime(2027, 1, 11, 9, 45, 0);
			set.Appointments.AddAppointmentsRow(kept);
			CalendarSet.AppointmentsRow dropped = set.Appointments.NewAppointmentsRow();
			dropped.StartTime = dropped.EndTime = new DateTime(2027, 1, 12);
			set.Appointments.AddAppointmentsRow(dropped);
			int droppedId = dropped.Id;
			// A row added and then deleted is not found after reloading.
			dropped.Delete();
			CalendarSet.TasksRow task = set.Tasks.NewTasksRow();
			task.Text = "Hand in essay";
			task.DueDate = new DateTime(2027, 1, 20);
			task.Category = Study.Id;
			set.Tasks.AddTasksRow(task);

			CalendarSet again = Reload(path);
			Assert.Equal(1, again.Appointments.Rows.Count);
			CalendarSet.AppointmentsRow lecture = again.Appointments.FindById(kept.Id);
			Assert.Equal(kept.StartTime, lecture.StartTime);
			Assert.Equal(kept.EndTime, lecture.EndTime);
			// After a reload an unset location comes back as an empty string, while an unset
			// category stays null.
			Assert.Equal(string.Empty, lecture.Location);
			Assert.True(lecture.IsCategoryNull());
			Assert.Null(again.Appointments.FindById(droppedId));
			CalendarSet.TasksRow essay = again.Tasks.FindById(task.Id);
			Assert.True(essay.IsStartDateNull());
			Assert.Equal(new DateTime(2027, 1, 20), essay.DueDate);
			Assert.Equal(Study.Id, essay.Category);
			// A task whose priority was never set comes back with priority 1 and not completed.
			Assert.Equal(1, essay.Priority);
			Assert.False(essay.Completed);

			// Ids go on after those loaded, so a new row never takes a kept row's id.
			CalendarSet.AppointmentsRow added = again.Appointments.NewAppointmentsRow();
			added.StartTime = added.EndTime = new DateTime(2027, 2, 1);
			again.Appointments.AddAppointmentsRow(added);
			Assert.True(added.Id > kept.Id);
		}
	}
}
