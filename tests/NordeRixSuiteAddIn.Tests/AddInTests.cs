/*
 * Integration tests that load the add-in's Connect class into a Host with a temp store for each
 * test, then drive it through toolbar buttons, menu items, modal dialogs and task items. The
 * constructor points the profile store, the Spitfile root and the print directory at that store,
 * and marks each product's licence check as done today, so Start is not held up by licence
 * dialogs; Dispose shuts the host down and deletes the store. Each test that uses m_host calls
 * Start first. Lookup helpers find folders and commands by caption, and WaitFor pumps window
 * messages while the background sync catches up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Garviria.Spitfile;
using MapiStore;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteAddIn.Licensing;
using OutlookHost;
using Xunit;

namespace NordeRixSuiteAddIn.Tests
{
	/// <summary>
	/// The add-in as the stand-in Outlook runs it: start (A1), folder switches (A2), options (A10),
	/// licensing (A11), print (A12) and the gadget sync (A13).
	/// </summary>
	[Collection("Registry")]
	public class AddInTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own store, with the
		/// Spitfile root and the print folder beneath it.
		/// </summary>
		private readonly string m_store = Path.Combine(Path.GetTempPath(), "addin-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Null until Start runs; some tests never call Start, which is why Dispose checks it.
		/// </summary>
		private Host m_host;
		/// <summary>
		/// One entry per dialog that Start answered, in the form "type name: texts of its
		/// controls".
		/// </summary>
		private readonly List<string> m_dialogs = new List<string>();

		public AddInTests()
		{
			// These settings come before any Host or Database is created, because they decide
			// where the store, the sync records and the print jobs go.
			Profiles.SetStorePath(Profiles.DefaultProfile, m_store);
			Environment.SetEnvironmentVariable("SPITFILE_ROOT", Path.Combine(m_store, "spitfile"));
			Environment.SetEnvironmentVariable("PRINT_SYSTEM_DIR", Path.Combine(m_store, "print"));
			// The licence dialogs of the start were shown today already: the start is not stopped by them.
			foreach (ProductHelper.Product product in ProductHelper.ProductList)
			{
				// Today's date is stored in yyyy-MM-dd form under each product's last-checked
				// name; ForgetLicenseFormShownToday blanks it again for the test that wants the
				// dialogs.
				RegistryHelper.SetStringNordeRixSuiteValue(RegistryHelper.GetLastCheckedRegistryName(product), DateTime.Today.ToString("yyyy-MM-dd"));
			}
		}

		public void Dispose()
		{
			// Only a host whose add-in is loaded is shut down; the store is closed before its
			// directory is deleted.
			if (m_host != null && m_host.AddIn != null)
			{
				m_host.Shutdown();
			}
			Store.Close(m_store);
			Directory.Delete(m_store, true);
		}

		/// <summary>
		/// Starts the stand-in Outlook with the add-in; the trial dialogs it shows are answered with
		/// Continue Trial and their texts kept.
		/// </summary>
		private void Start()
		{
			// As in the stand-in Outlook program, the add-in runs on a window thread, where item events reach it.
			System.Threading.SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			m_host = new Host(m_store);
			// The callback records the form's type and the texts of its top-level controls joined
			// with " | ", then closes the form through its CancelButton so Start can go on.
			Modal.Answer(() => m_host.Start("NordeRixSuiteAddIn.Connect, NordeRixSuiteAddIn", typeof(Connect).Assembly.Location), form =>
			{
				m_dialogs.Add(form.GetType().Name + ": " + string.Join(" | ", form.Controls.Cast<Control>().Select(c => c.Text)));
				form.CancelButton.PerformClick();
				return true;
			});
		}

		/// <summary>
		/// Blanking each product's last-checked value makes the next Start show the licence dialogs
		/// again.
		/// </summary>
		private static void ForgetLicenseFormShownToday()
		{
			foreach (ProductHelper.Product product in ProductHelper.ProductList)
			{
				RegistryHelper.SetStringNordeRixSuiteValue(RegistryHelper.GetLastCheckedRegistryName(product), "");
			}
		}

		private MAPIFolder ProductFolder(string name)
		{
			// The Inbox's parent is the store root, and the product folder is found under it; a
			// null name returns the product folder itself.
			MAPIFolder root = (MAPIFolder)m_host.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox).Parent;
			MAPIFolder product = root.Folders["QuadeLin"];
			return name == null ? product : product.Folders[name];
		}

		private CommandBarButton Button(string caption)
		{
			return (CommandBarButton)m_host.Explorer.CommandBars["Standard"].Controls[caption];
		}

		private CommandBarButton MenuItem(string caption)
		{
			CommandBarPopup tools = (CommandBarPopup)m_host.Explorer.CommandBars["Menu Bar"].Controls["&Tools"];
			// Menu items sit in a popup under the Tools popup of the Menu Bar.
			return (CommandBarButton)((CommandBarPopup)tools.Controls["&QuadeLin"]).Controls[caption];
		}

		/// <summary>
		/// Polls for up to 15 seconds, pumping window messages with DoEvents so that events posted
		/// to this thread are handled; on timeout it returns without failing, so each caller
		/// asserts the condition again afterwards.
		/// </summary>
		private static void WaitFor(Func<bool> condition)
		{
			DateTime end = DateTime.Now.AddSeconds(15);
			while (!condition() && DateTime.Now < end)
			{
				System.Windows.Forms.Application.DoEvents();
				System.Threading.Thread.Sleep(50);
			}
		}

		[Fact]
		public void ToolbarMenuAndShortcutsSwitchToTheFoldersThatShowTheirPages()
		{
			Start();
			// Each command is judged by the folder the Explorer shows afterwards, compared by
			// EntryID.
			Button("Weekly Planning").Execute();
			Assert.Equal(ProductFolder("Weekly Planning").EntryID, m_host.Explorer.CurrentFolder.EntryID);
			MenuItem("Compass").Execute();
			Assert.Equal(ProductFolder("Compass").EntryID, m_host.Explorer.CurrentFolder.EntryID);
			// The WPF windows cannot load here; Outlook goes on after their handlers fail.
			MenuItem("Daily Notes").Execute();
			MenuItem("Productivity Report").Execute();
			MenuItem("Today").Execute();
			Assert.Equal(ProductFolder("Today").EntryID, m_host.Explorer.CurrentFolder.EntryID);
			// The shortcut captioned Mission and Values targets the folder named Mission.
			OutlookBarShortcut shortcut = ((OutlookBarPane)m_host.Explorer.Panes["OutlookBar"]).Contents.Groups["QuadeLin"].Shortcuts["Mission and Values"];
			Assert.Equal(ProductFolder("Mission").EntryID, ((MAPIFolder)shortcut.Target).EntryID);

			// Each folder's web view shows the page controls its page names.
			using (Control today = WebView.CreateControl(m_host.Explorer.CurrentFolder.WebViewURL))
			{
				Assert.Equal(new string[] { "NordeRixSuiteForms.TodayPageHacks.TodayPageHackDailyQuote", "NordeRixSuiteForms.TodayPageHacks.TodayPageHackLaunchCoachMe" },
					today.Controls.Cast<Control>().Select(c => c.GetType().FullName).ToArray());
			}
			using (Control projects = WebView.CreateControl(ProductFolder("Projects").WebViewURL))
			{
				Assert.Equal("NordeRixSuiteForms.Outliner.IxdedorProjectBox", projects.GetType().FullName);
			}
			// The Compass page is checked as text: its object tag names the page class in the
			// WeeklyPlanning assembly.
			string page = File.ReadAllText(WebView.PagePath(ProductFolder("Compass").WebViewURL));
			Assert.Contains("classid=\"WeeklyPlanning.dll#WeeklyPlanning.WeeklyPlanningPages.CompassPage\"", page);
		}

		[Fact]
		public void AFolderDeletedWhileRunningIsMadeAgainWhenItIsOpened()
		{
			Start();
			// The old EntryID is kept to show that the folder found later is a new one.
			string deleted = ProductFolder("Goals").EntryID;
			ProductFolder("Goals").Delete();
			// Opening the folder from the menu makes it again with its page set and switches the
			// Explorer to it.
			MenuItem("Goals").Execute();
			MAPIFolder goals = ProductFolder("Goals");
			Assert.NotEqual(deleted, goals.EntryID);
			Assert.Equal(goals.EntryID, m_host.Explorer.CurrentFolder.EntryID);
			Assert.EndsWith("Goals.htm", goals.WebViewURL);
		}

		[Fact]
		public void TaskListQueriesPickTheSameTasksThroughMapiAndThroughOutlook()
		{
			Start();
			Items items = m_host.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderTasks).Items;
			// Adds and saves a task; a null start, due date or category and a false complete leave
			// those fields unset.
			Action<string, DateTime?, DateTime?, bool, string> add = (subject, start, due, complete, category) =>
			{
				TaskItem task = (TaskItem)items.Add(OlItemType.olTaskItem);
				task.Subject = subject;
				if (start.HasValue) task.StartDate = start.Value;
				if (due.HasValue) task.DueDate = due.Value;
				if (category != null) task.Categories = category;
				if (complete) task.Complete = true;
				task.Save();
			};
			DateTime today = DateTime.Today;
			// Five tasks cover due today, overdue, starting in a week, undated and completed
			// today.
			add("Due today", today, today, false, "Work");
			add("Overdue", today.AddDays(-2), today.AddDays(-1), false, null);
			add("Next week", today.AddDays(7), today.AddDays(8), false, "Work");
			add("Master", null, null, false, "Work");
			add("Done today", today, today, true, null);

			// Each query pair is run two ways: the SQL form as MAPI rows through
			// OutlookFolderHelper, and the Outlook filter through Items.Restrict. Both return
			// sorted subjects, so the results can be compared directly.
			OutlookFolderHelper folder = new OutlookFolderHelper(OlDefaultFolders.olFolderTasks);
			Func<bool, DateTime, bool, string, string[]> viaMapi = (daily, date, completed, category) =>
			{
				SqlQueryWithParametersHolder holder = new SqlQueryWithParametersHolder(daily, date, completed, category);
				return folder.GetItems(holder.Sql, holder.Outlook).Cast<Garviria.Data.Row>()
					.Select(r => (string)r.GetField(Garviria.Mapi.MapiFields.Field_PR_SUBJECT, "")).OrderBy(x => x).ToArray();
			};
			Func<bool, DateTime, bool, string, string[]> viaOutlook = (daily, date, completed, category) =>
			{
				SqlQueryWithParametersHolder holder = new SqlQueryWithParametersHolder(daily, date, completed, category);
				return items.Restrict(holder.Outlook).Cast<TaskItem>().Select(t => t.Subject).OrderBy(x => x).ToArray();
			};

			// The daily list for today with completed tasks takes the overdue and the completed
			// task but not the future or the undated one.
			Assert.Equal(new string[] { "Done today", "Due today", "Overdue" }, viaMapi(true, today, true, null));
			Assert.Equal(viaMapi(true, today, true, null), viaOutlook(true, today, true, null));
			// With completed off and the Work category, only the Work task due today is left.
			Assert.Equal(new string[] { "Due today" }, viaMapi(true, today, false, "Work"));
			Assert.Equal(viaMapi(true, today, false, "Work"), viaOutlook(true, today, false, "Work"));
			// The daily list for the day seven days on picks up the task that starts then.
			Assert.Equal(new string[] { "Next week" }, viaMapi(true, today.AddDays(7), false, null));
			Assert.Equal(viaMapi(true, today.AddDays(7), false, null), viaOutlook(true, today.AddDays(7), false, null));
			// The non-daily query returns only the task without dates.
			Assert.Equal(new string[] { "Master" }, viaMapi(false, today, false, null));
			Assert.Equal(viaMapi(false, today, false, null), viaOutlook(false, today, false, null));
			folder.Close();
		}

		/// <summary>
		/// Holds both outputs of QueryHelper.GetTaskListQueries, which returns them as out
		/// parameters; readonly fields can only be passed as out arguments from inside the
		/// constructor.
		/// </summary>
		private sealed class SqlQueryWithParametersHolder
		{
			public readonly Garviria.Data.SqlQueryWithParameters Sql;
			public readonly string Outlook;

			public SqlQueryWithParametersHolder(bool daily, DateTime date, bool completed, string category)
			{
				QueryHelper.GetTaskListQueries(daily, date, completed, category, out Sql, out Outlook);
			}
		}

		[Fact]
		public void TheOutlookTaskFilterOfAnotherDayKeepsItsCategory()
		{
			Start();
			Items items = m_host.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderTasks).Items;
			TaskItem task = (TaskItem)items.Add(OlItemType.olTaskItem);
			task.Subject = "Next week";
			task.StartDate = DateTime.Today.AddDays(7);
			task.DueDate = DateTime.Today.AddDays(8);
			task.Categories = "Work";
			task.Save();
			// Neither another category nor one with an apostrophe in its name matches the Work
			// task on its own day, so the filter keeps its category condition.
			foreach (string category in new string[] { "Home", "Mom's" })
			{
				Assert.Empty(items.Restrict(new SqlQueryWithParametersHolder(true, DateTime.Today.AddDays(7), false, category).Outlook).Cast<TaskItem>());
			}
		}

		[Fact]
		public void AnExportedWorkbookReadsAsXmlInAnyCulture()
		{
			Directory.CreateDirectory(m_store);
			string file = Path.Combine(m_store, "export.xml");
			System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			// German culture writes decimals with a comma; the file must still hold 12.5 and 15.5
			// with a point and load as XML.
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				ExcelExporter exporter = new ExcelExporter(file);
				// Calls go in this order: column widths, then Open, then cells between NewRow and
				// EndRow, then Close.
				exporter.AddColumn(12.5);
				exporter.Open(1, "Büro");
				exporter.NewRow(-1, 15.5f);
				exporter.SetCell("Grüße");
				exporter.SetCell(0.5f);
				exporter.EndRow();
				exporter.Close();
			}
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			}
			System.Xml.XmlDocument workbook = new System.Xml.XmlDocument();
			workbook.Load(file);
			// The text of the workbook's last element joins the row's cells as Grüße0.5, with a
			// point, not a comma.
			Assert.Equal("Grüße0.5", workbook.DocumentElement.LastChild.InnerText);
			Assert.Contains("ss:Width=\"12.5\"", File.ReadAllText(file));
			Assert.Contains("ss:Height=\"15.5\"", File.ReadAllText(file));
		}

		[Fact]
		public void OptionsAreAppliedAndKept()
		{
			Start();
			// The Options button opens a modal form; the callback sets three controls by name and
			// presses OK.
			Modal.Answer(() => Button("Options").Execute(), form =>
			{
				Modal.Find<ComboBox>(form, "comboBoxStartupFolder").Text = "Compass";
				Modal.Find<RadioButton>(form, "radioButtonStartWithBlankCompass").Checked = true;
				Modal.Find<CheckBox>(form, "checkBoxPromptSaveInQuickPrioritize").Checked = false;
				Modal.Find<Button>(form, "buttonOK").PerformClick();
				return true;
			});
			// Choosing the blank-compass option turns off both Keep values in the registry.
			Assert.Equal("Compass", RegistryHelper.GetStringUserValue("StartupFolder", ""));
			Assert.False(RegistryHelper.GetBooleanUserValue("KeepCompassRoles", true));
			Assert.False(RegistryHelper.GetBooleanUserValue("KeepCompassBigRocks", true));
			Assert.False(RegistryHelper.GetBooleanUserValue("PromptSaveInQuickPrioritize", true));

			// Outlook's Tools, Options shows the same page with the kept values.
			PropertyPages pages = (PropertyPages)typeof(Microsoft.Office.Interop.Outlook.Application).GetMethod("CreatePropertyPages", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_host.Application, null);
			OptionsPage optionsPage = (OptionsPage)pages[1];
			using (Form form = new Form())
			{
				form.Controls.Add(optionsPage);
				// The page is put on a form and shown, so its controls exist before they are read.
				form.Show();
				Assert.Equal("Compass", Modal.Find<ComboBox>(optionsPage, "comboBoxStartupFolder").Text);
				Assert.True(Modal.Find<RadioButton>(optionsPage, "radioButtonStartWithBlankCompass").Checked);
				// Dirty is false on a freshly shown page and turns true after a user change; Apply
				// then writes the change.
				Assert.False(optionsPage.Dirty);
				Modal.Find<CheckBox>(optionsPage, "checkBoxPromptSaveInQuickPrioritize").Checked = true;
				Assert.True(optionsPage.Dirty);
				optionsPage.Apply();
			}
			Assert.True(RegistryHelper.GetBooleanUserValue("PromptSaveInQuickPrioritize", false));
			// Registry values do not live under the temp store, so the startup folder and the Keep
			// value are set back for the other tests.
			RegistryHelper.SetStringUserValue("StartupFolder", "Outlook Default");
			RegistryHelper.SetBooleanUserValue("KeepCompassRoles", true);
		}

		[Fact]
		public void EnteredKeysAreRefusedAndTheTrialGoesOn()
		{
			Start();
			List<string> seen = new List<string>();
			// The callback sees each modal form in turn: the first licence form gets a key and is
			// accepted, the message box after it is recorded with its title and closed, and each
			// later licence form is cancelled.
			Modal.Answer(() => MenuItem("Enter Product Key...").Execute(), form =>
			{
				LicenseForm licenseForm = form as LicenseForm;
				seen.Add(form.GetType().Name);
				if (licenseForm != null && seen.Count == 1)
				{
					Modal.Find<TextBox>(form, "textBoxKey").Text = "ABCDEF-123456-GHJKLM-789012";
					form.AcceptButton.PerformClick();
				}
				else if (licenseForm != null)
				{
					form.CancelButton.PerformClick();
				}
				else
				{
					seen[seen.Count - 1] += ": " + form.Text;
					form.Close();
				}
				return true;
			});
			Assert.Equal("LicenseForm", seen[0]);
			Assert.Equal("MessageBoxForm: Invalid NordeRix Outlook Product Key", seen[1]);
			// After the message box, three more licence forms are shown, and each one is
			// cancelled.
			Assert.Equal(new string[] { "LicenseForm", "LicenseForm", "LicenseForm" }, seen.Skip(2).ToArray());
			// After the refused key no key is stored, and the status stays at ShowDialog.
			Assert.Equal(LicenseStatus.ShowDialog, LicenseHelper.GetLicenseStatus());
			Assert.Equal("", LicenseHelper.GetLicenseKey(ProductHelper.Product.NordeRixOutlook));

			string about = null;
			Modal.Answer(() => MenuItem("About").Execute(), form =>
			{
				about = Modal.Find<Label>(form, "labelLicenses").Text;
				form.Close();
				return true;
			});
			Assert.Contains("NordeRix Outlook: Trial, 30 days left", about);
		}

		[Fact]
		public void PrintHandsTheFormToThePrintPress()
		{
			Start();
			// The print job is written as a file under the printpress folder of the print
			// directory; a text file for the form is also placed under the user's application
			// data.
			Button("Print").Execute();
			string[] jobs = Directory.GetFiles(Path.Combine(Path.Combine(m_store, "print"), "printpress"));
			Assert.Single(jobs);
			string job = File.ReadAllText(jobs[0]);
			Assert.Contains("form=Weekly Compass", job);
			Assert.Contains("nordeRixOutlook=1", job);
			Assert.True(File.Exists(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"QuadeLin\PPOPrintForms"), "Weekly Compass.txt")));
		}

		[Fact]
		public void GadgetTasksAndOutlookTasksFollowEachOther()
		{
			Start();
			// The gadget database is the single one whose name is neither of the two product
			// databases.
			string gadget = Database.GetAllDatabases().Single(d => d != "NordeRixOutlook" && d != "NordeRixWindows");

			// Outlook to the gadget: a task saved in the Tasks folder becomes a record.
			TaskItem task = (TaskItem)m_host.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderTasks).Items.Add(OlItemType.olTaskItem);
			task.Subject = "Call the printer";
			// The user property A1 with value A2 comes out in the record as PriorityLevel High and
			// PriorityRank 2, as checked below.
			task.UserProperties.Add("A1", OlUserPropertyType.olText, true, 1).Value = "A2";
			task.Save();
			string fromGadgetFile = Guid.NewGuid() + ".xml";
			using (Database database = new Database(gadget))
			{
				IDictionary record = null;
				// WaitFor ends once a record with this name appears; the assignment inside the
				// condition keeps that record for the checks.
				WaitFor(() => (record = database.Files.Select(f => database[f]).FirstOrDefault(r => (string)((IDictionary)r["Task"])["Name"] == "Call the printer")) != null);
				Assert.NotNull(record);
				IDictionary fields = (IDictionary)record["Task"];
				// The record links back to its task by OutlookEntryID.
				Assert.Equal(task.EntryID, fields["OutlookEntryID"]);
				Assert.Equal("High", fields["PriorityLevel"]);
				Assert.Equal("2", fields["PriorityRank"]);

				// The gadget to Outlook: a record another program writes becomes a task.
				Hashtable fromGadget = new Hashtable();
				fromGadget["Name"] = "Water the plants";
				fromGadget["PriorityLevel"] = "Low";
				fromGadget["PriorityRank"] = "4";
				fromGadget["PriorityAndRankSet"] = "True";
				fromGadget["CompletionStatus"] = "InProgress";
				Hashtable data = new Hashtable();
				data["Task"] = fromGadget;
				// Writing through this separate Database instance makes the add-in see the record
				// as an outside change.
				database[fromGadgetFile] = data;
			}
			Items tasks = m_host.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderTasks).Items;
			TaskItem created = null;
			WaitFor(() => (created = (TaskItem)tasks.Find("[Subject] = \"Water the plants\"")) != null);
			Assert.NotNull(created);
			// The record's Low level and rank 4 come back as user property A1 with value C4 and as
			// Low importance.
			Assert.Equal("C4", created.UserProperties["A1"].Value);
			Assert.Equal(OlImportance.olImportanceLow, created.Importance);
			Assert.Equal(OlTaskStatus.olTaskInProgress, created.Status);

			// Each task stays one record and each record one task, also after two restarts.
			Func<Database, string[]> names = database => database.Files.Select(f => (string)((IDictionary)database[f]["Task"])["Name"]).OrderBy(n => n).ToArray();
			using (Database database = new Database(gadget))
			{
				// The wait ends when the add-in has written the new task's EntryID back into the
				// gadget's record.
				WaitFor(() => (string)((IDictionary)database[fromGadgetFile]["Task"])["OutlookEntryID"] == created.EntryID);
				Assert.Equal(new[] { "Call the printer", "Water the plants" }, names(database));
			}
			// Two restarts check that the sync run at start adds no duplicates on either side;
			// each restart waits for the initial sync thread, reached by reflection, to finish.
			for (int restart = 0; restart < 2; restart++)
			{
				m_host.Shutdown();
				Start();
				object gadgetSync = typeof(Connect).GetField("s_VistaGadget", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
				((System.Threading.Thread)gadgetSync.GetType().GetField("m_initialSyncThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gadgetSync)).Join();
			}
			using (Database database = new Database(gadget))
			{
				Assert.Equal(new[] { "Call the printer", "Water the plants" }, names(database));
			}
			Assert.Equal(new[] { "Call the printer", "Water the plants" },
				m_host.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderTasks).Items.Cast<TaskItem>().Select(t => t.Subject).OrderBy(n => n).ToArray());
		}

		[Fact]
		public void AGadgetRecordOfATaskDeletedWhileTheAddInWasNotRunningIsRemovedAtStart()
		{
			Start();
			string gadget = Database.GetAllDatabases().Single(d => d != "NordeRixOutlook" && d != "NordeRixWindows");
			TaskItem task = (TaskItem)m_host.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderTasks).Items.Add(OlItemType.olTaskItem);
			task.Subject = "Call the printer";
			task.Save();
			using (Database database = new Database(gadget))
			{
				WaitFor(() => database.Files.Length == 1);
				Assert.Single(database.Files);
			}
			// The task is deleted while the add-in is shut down, so only the sync run at the next
			// start can remove its record.
			m_host.Shutdown();
			task.Delete();
			Start();
			// Joining the initial sync thread makes the check below wait until that run is done.
			object gadgetSync = typeof(Connect).GetField("s_VistaGadget", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			((System.Threading.Thread)gadgetSync.GetType().GetField("m_initialSyncThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gadgetSync)).Join();
			using (Database database = new Database(gadget))
			{
				Assert.Empty(database.Files);
			}
		}

		[Fact]
		public void StartSetsUpTheProductsAndCloseTearsThemDown()
		{
			// The licence dialogs are brought back and Goals is set as the startup folder before
			// Start, so both can be checked.
			ForgetLicenseFormShownToday();
			RegistryHelper.SetStringUserValue("StartupFolder", "Goals");
			Start();

			// The trial is in force: each product's licence dialog showed the days left.
			Assert.Equal(3, m_dialogs.Count);
			Assert.All(m_dialogs, d => Assert.StartsWith("LicenseForm: You are using a trial version", d));

			Assert.Equal(Profiles.DefaultProfile, Connect.CurrentProfileName);
			string installation = Path.GetDirectoryName(typeof(Connect).Assembly.Location);
			// Each product folder must point at its page in the installation directory with its
			// web view on; the product folder itself shows Today.htm.
			foreach (string[] folder in new string[][]
			{
				new string[] { "Home", "NordeRixHome.htm" }, new string[] { "Weekly Planning", "WeeklyPlanning.htm" },
				new string[] { "Goals", "Goals.htm" }, new string[] { "Compass", "Compass.htm" },
				new string[] { "Mission", "MissionValues.htm" }, new string[] { "Today", "Today.htm" },
				new string[] { "Projects", "Projects.htm" },
			})
			{
				MAPIFolder created = ProductFolder(folder[0]);
				Assert.Equal(Path.Combine(installation, folder[1]), created.WebViewURL);
				Assert.True(created.WebViewOn);
			}
			Assert.Equal(Path.Combine(installation, "Today.htm"), ProductFolder(null).WebViewURL);
			// The dummy items that registered the user properties are gone again.
			Assert.Equal(0, m_host.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderTasks).Items.Count);
			Assert.Equal(0, ProductFolder("Projects").Items.Count);

			Explorer explorer = m_host.Explorer;
			CommandBarControls standard = explorer.CommandBars["Standard"].Controls;
			foreach (string caption in new string[] { "NordeRix Home", "Weekly Planning", "Projects", "Quick Prioritize", "Print", "Coach Me", "Options" })
			{
				Assert.NotNull(standard[caption]);
			}
			CommandBarPopup menu = (CommandBarPopup)((CommandBarPopup)explorer.CommandBars["Menu Bar"].Controls["&Tools"]).Controls["&QuadeLin"];
			Assert.NotNull(menu.Controls["Goals"]);
			Assert.NotNull(menu.Controls["Enter Product Key..."]);
			OutlookBarShortcuts shortcuts = ((OutlookBarPane)explorer.Panes["OutlookBar"]).Contents.Groups["QuadeLin"].Shortcuts;
			Assert.Equal(new string[] { "Today", "NordeRix Home", "Weekly Planning", "Goals", "Compass", "Mission and Values", "Projects" },
				shortcuts.Cast<OutlookBarShortcut>().Select(s => s.Name).ToArray());

			// The startup folder chosen in the options is the one shown.
			Assert.Equal(ProductFolder("Goals").EntryID, explorer.CurrentFolder.EntryID);

			// An inspector is tracked until it closes; a task's close is told to the task lists.
			TaskItem task = (TaskItem)m_host.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderTasks).Items.Add(OlItemType.olTaskItem);
			task.Subject = "Plan the week";
			task.Save();
			string closedTask = null;
			// The handler keeps the EntryID it is given, and it is removed again right after the
			// close, because the event is static.
			Connect.TaskInspectorClosedDelegate closed = entryId => closedTask = entryId;
			Connect.TaskInspectorClosed += closed;
			Inspector inspector = m_host.Application.Inspectors.Add(task);
			// s_openInspectors is a static field of Connect read by reflection; it holds one entry
			// while the inspector is open and none after the close.
			Hashtable openInspectors = (Hashtable)typeof(Connect).GetField("s_openInspectors", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			Assert.Equal(1, openInspectors.Count);
			// Closing without saving still raises TaskInspectorClosed with the task's EntryID.
			inspector.Close(OlInspectorClose.olDiscard);
			Connect.TaskInspectorClosed -= closed;
			Assert.Equal(0, openInspectors.Count);
			Assert.Equal(task.EntryID, closedTask);

			m_host.Shutdown();
			// Shutdown resets the static s_initialized flag, so a later Start in the same process
			// sets the add-in up again.
			Assert.False((bool)typeof(Connect).GetField("s_initialized", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
			// The startup folder goes back to the registry value the other tests expect.
			RegistryHelper.SetStringUserValue("StartupFolder", "Outlook Default");
		}
	}
}
