using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Garviria.OnCourse.Ink;
using Microsoft.Office.Interop.Outlook;
using Xunit;
using Xunit.Abstractions;
using Selection = Microsoft.Office.Interop.Outlook.Selection;

namespace NordeRixSuiteForms.Tests
{
	/// <summary>
	/// A6: the daily notes of the home page and the ink notes; A7: the home page's calendar and
	/// folder list with its preview, over the stand-in Outlook View Control.
	/// </summary>
	public class NotesAndCalendarTests
	{
		private readonly ITestOutputHelper m_output;

		public NotesAndCalendarTests(ITestOutputHelper output)
		{
			m_output = output;
		}

		/// <summary>The navigator's date chosen as a click on a day does it.</summary>
		private static void ChooseDate(object page, DateTime date)
		{
			MonthCalendar navigator = (MonthCalendar)Pages.Field(page, "NavCalendar");
			navigator.SetDate(date);
			Pages.Call(page, "NavCalendar_DateSelected", navigator, new DateRangeEventArgs(date, date));
		}

		private static void Click(object page, string toolbar, string button)
		{
			Pages.Call(page, toolbar + "_ButtonClick", Pages.Field(page, toolbar), new ToolBarButtonClickEventArgs((ToolBarButton)Pages.Field(page, button)));
		}

		/// <summary>Text typed into the shown note: each character as the window hands a typed one to the editor.</summary>
		private static void Type(Pages pages, RichTextBox box, string text)
		{
			MethodInfo wndProc = typeof(RichTextBox).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
			box.Focus();
			foreach (char c in text)
			{
				wndProc.Invoke(box, new object[] { Message.Create(box.Handle, 0x102, (IntPtr)c, IntPtr.Zero) });
			}
			pages.Pump(100);
		}

		private static JournalItem Note(Pages pages, DateTime day)
		{
			return pages.Folder(OlDefaultFolders.olFolderJournal).Items.Cast<JournalItem>().Single(j => j.Start == day);
		}

		[Fact]
		public void DailyNotesTypedForTwoDaysAreKeptAsTheirJournalItemsAndShownAgain()
		{
			using (Pages pages = new Pages())
			{
				NordeRixHome home = pages.Show<NordeRixHome>("Home");
				object page = Pages.Field(home, "control");
				DailyNotes notes = (DailyNotes)Pages.Field(page, "DailyNote");

				// What is typed into the shown note is saved as the day's journal item.
				Click(page, "BottomToolbar", "DailyNotesButton");
				Type(pages, (RichTextBox)Pages.Field(notes, "EditBox"), "Met the auditors at ten");
				JournalItem note = Note(pages, DateTime.Today);
				Assert.Equal("Daily Record", note.Type);
				Assert.Contains("Met the auditors at ten", note.Body);

				// Another day starts empty and keeps its own note.
				ChooseDate(page, DateTime.Today.AddDays(-1));
				Assert.Equal("", ((RichTextBox)Pages.Field(notes, "EditBox")).Text);
				Type(pages, (RichTextBox)Pages.Field(notes, "EditBox"), "Called the bank");
				Assert.Contains("Called the bank", Note(pages, DateTime.Today.AddDays(-1)).Body);

				// The page left and shown again (from its cache) shows the day's note in front, and typing adds to it.
				pages.Modal(() => home.Dispose());
				page = Pages.Field(pages.Show<NordeRixHome>("Home"), "control");
				RichTextBox box = (RichTextBox)Pages.Field(notes, "EditBox");
				Assert.Equal("Called the bank", box.Text.TrimEnd());
				Assert.True(notes.Controls.GetChildIndex(box) < notes.Controls.GetChildIndex((Control)Pages.Field(notes, "lblClickHere")));
				box.Select(box.Text.TrimEnd().Length, 0);
				Type(pages, box, " twice");
				Assert.Contains("Called the bank twice", Note(pages, DateTime.Today.AddDays(-1)).Body);

				// Back on the first day, its note is read from the store.
				ChooseDate(page, DateTime.Today);
				Assert.Equal("Met the auditors at ten", ((RichTextBox)Pages.Field(notes, "EditBox")).Text.TrimEnd());
				Assert.Equal(2, pages.Folder(OlDefaultFolders.olFolderJournal).Items.Count);
				Assert.Empty(pages.Dialogs);
			}
		}

		private static void Mouse(Control control, string name, int x, int y)
		{
			MethodInfo method = typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic);
			method.Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
		}

		[Fact]
		public void InkNoteIsWrittenSavedIntoItsMessageAndReopened()
		{
			using (Pages pages = new Pages())
			{
				object page = Pages.Field(pages.Show<NordeRixHome>("Home"), "control");
				ListAndPreview list = (ListAndPreview)Pages.Field(page, "ListAndPreview");
				MAPIFolder inbox = pages.Folder(OlDefaultFolders.olFolderInbox);

				// A new note of a notes folder: an empty message, opened in the ink note window.
				pages.Modal(() => Pages.Call(list, "NewItem", inbox, "THIS_IS_AN_INFINOTE"));
				NordeRixNoteForm form = System.Windows.Forms.Application.OpenForms.OfType<NordeRixNoteForm>().Single();
				NordeRixNoteControl note = (NordeRixNoteControl)Pages.Field(form, "fNordeRixNoteControl");
				Scribble scribble = note.ScribbleContainer.Scribble;

				// The pen from the toolbar, a stroke with the mouse, and Save.
				((ToolStripItem)Pages.Field(note, "stylusStateButton1")).PerformClick();
				Mouse(scribble, "OnMouseDown", 100, 200);
				for (int x = 105; x < 300; x += 5) Mouse(scribble, "OnMouseMove", x, 200 + x % 20);
				Mouse(scribble, "OnMouseUp", 300, 210);
				Point[] written = note.ScribbleContainer.Document.Pages[0].Ink.Strokes[0].GetPoints();
				((ToolStripItem)Pages.Field(note, "commandButton1")).PerformClick();
				Assert.False(scribble.Modified);
				string entryID = (string)form.Tag;
				pages.Modal(() => form.Close());

				MailItem message = inbox.Items.Cast<MailItem>().Single();
				Assert.Equal(entryID, message.EntryID);
				Assert.NotNull(message.UserProperties["Infinote"]);

				// Reopened, the note shows the stroke as it was written.
				NordeRixNoteForm again = new NordeRixNoteForm(entryID);
				pages.Modal(() => again.Show());
				note = (NordeRixNoteControl)Pages.Field(again, "fNordeRixNoteControl");
				Assert.Single(note.ScribbleContainer.Document.Pages[0].Ink.Strokes);
				Assert.Equal(written, note.ScribbleContainer.Document.Pages[0].Ink.Strokes[0].GetPoints());
				pages.Modal(() => again.Close());
				Assert.Empty(pages.Dialogs);
			}
		}

		[Fact]
		public void CalendarFollowsTheDateAndDeletesAndTheFolderListPreviewsAndDeletes()
		{
			using (Pages pages = new Pages())
			{
				Items calendar = pages.Folder(OlDefaultFolders.olFolderCalendar).Items;
				foreach (string subject in new string[] { "Board meeting", "Dentist" })
				{
					AppointmentItem appointment = (AppointmentItem)calendar.Add(OlItemType.olAppointmentItem);
					appointment.Subject = subject;
					appointment.Start = DateTime.Today.AddDays(calendar.Count).AddHours(10);
					appointment.End = appointment.Start.AddHours(1);
					appointment.Save();
				}
				MailItem mail = (MailItem)pages.Folder(OlDefaultFolders.olFolderInbox).Items.Add(OlItemType.olMailItem);
				mail.Subject = "Quarterly figures";
				mail.Body = "The figures are attached below.";
				mail.Save();

				object page = Pages.Field(pages.Show<NordeRixHome>("Home"), "control");
				Calendar view = (Calendar)Pages.Field(page, "Calendar");

				// The calendar shows the Calendar folder on the day of the navigator.
				Assert.Equal("Calendar", view.List.Folder);
				Assert.Equal("Board meeting", ((Selection)view.List.Selection).Cast<AppointmentItem>().Single().Subject);
				ChooseDate(page, DateTime.Today.AddDays(1));
				Assert.Equal("Dentist", ((Selection)view.List.Selection).Cast<AppointmentItem>().Single().Subject);
				// The Delete key in the calendar deletes the chosen appointment.
				ListView appointments = (ListView)Pages.Field(Pages.Field(view.List, "ocx"), "m_list");
				typeof(Control).GetMethod("OnPreviewKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(appointments, new object[] { new PreviewKeyDownEventArgs(Keys.Delete) });
				Assert.Equal("Board meeting", pages.Folder(OlDefaultFolders.olFolderCalendar).Items.Cast<AppointmentItem>().Single().Subject);

				// The first folder button shows the Inbox; the chosen item is previewed, and deleted from the toolbar.
				Click(page, "BottomToolbar", "FolderButton1");
				ListAndPreview list = (ListAndPreview)Pages.Field(page, "ListAndPreview");
				ListView rows = (ListView)Pages.Field(Pages.Field(Pages.Field(list, "FolderItemList"), "ocx"), "m_list");
				rows.Items.Cast<ListViewItem>().Single(row => row.Text == "Quarterly figures").Selected = true;
				list.RefreshSelection();
				pages.Pump(800);
				Assert.Contains("The figures are attached below.", Pages.Texts((Control)Pages.Field(list, "ItemPreview")));
				Click(page, "BottomToolbar", "DeleteItemButton");
				Assert.Empty(pages.Folder(OlDefaultFolders.olFolderInbox).Items.Cast<MailItem>());
				Assert.Empty(pages.Dialogs);
			}
		}

		[Fact]
		public void FolderListPreviewShowsAnHtmlMailWithItsAccentedLetters()
		{
			using (Pages pages = new Pages())
			{
				MailItem mail = (MailItem)pages.Folder(OlDefaultFolders.olFolderInbox).Items.Add(OlItemType.olMailItem);
				mail.Subject = "Greetings";
				mail.HTMLBody = "<html><body><p>Gr\u00fc\u00dfe aus K\u00f6ln, Jos\u00e9</p></body></html>";
				mail.Save();

				object page = Pages.Field(pages.Show<NordeRixHome>("Home"), "control");
				Click(page, "BottomToolbar", "FolderButton1");
				ListAndPreview list = (ListAndPreview)Pages.Field(page, "ListAndPreview");
				ListView rows = (ListView)Pages.Field(Pages.Field(Pages.Field(list, "FolderItemList"), "ocx"), "m_list");
				rows.Items.Cast<ListViewItem>().Single(row => row.Text == "Greetings").Selected = true;
				list.RefreshSelection();
				pages.Pump(800);
				Assert.Contains("Gr\u00fc\u00dfe aus K\u00f6ln, Jos\u00e9", Pages.Texts((Control)Pages.Field(list, "ItemPreview")));
				Assert.Empty(pages.Dialogs);
			}
		}

		[Fact]
		public void CalendarPressedTakesTheFocusEachTimeItsPageComesBack()
		{
			using (Pages pages = new Pages())
			{
				NordeRixHome home = pages.Show<NordeRixHome>("Home");
				Calendar view = (Calendar)Pages.Field(Pages.Field(home, "control"), "Calendar");
				ListView appointments = (ListView)Pages.Field(Pages.Field(view.List, "ocx"), "m_list");
				IMessageFilter clickFocus = (IMessageFilter)Activator.CreateInstance(typeof(OutlookHost.Program).GetNestedType("ClickFocus", BindingFlags.NonPublic), true);
				Form window = home.FindForm();
				TextBox week = new TextBox();
				for (int visit = 0; visit < 2; visit++)
				{
					// Another page holds the window and the focus and goes, as the explorer shows Weekly Planning and Home
					// again; a press on the list's items, through the stand-in Outlook's filter, gives the list the focus.
					window.Controls.Remove(home);
					window.Controls.Add(week);
					week.Focus();
					window.Controls.Remove(week);
					window.Controls.Add(home);
					Message press = Message.Create(((Control)Pages.Field(appointments, "item_control")).Handle, 0x201, IntPtr.Zero, IntPtr.Zero);
					clickFocus.PreFilterMessage(ref press);
					Assert.True(appointments.ContainsFocus, "visit " + visit);
				}
			}
		}
	}
}
