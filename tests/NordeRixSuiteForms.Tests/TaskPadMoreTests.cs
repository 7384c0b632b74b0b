/*
 * Drives the home page's task pad against the Outlook object model, along with the TasksPlus page
 * that can replace the home page. The pad is tested on its category filter, delete, date edit,
 * drop on the month navigator, clipboard, rank parsing, ordering and drag ranking. Each test first
 * writes known user settings through DailyTasksOfAllCategories, then creates tasks with NewTask
 * before a page is shown, so that the page loads them. It then reaches private controls through
 * Pages.Field and runs handlers through Pages.Call, mostly inside pages.Modal. Each test ends by
 * requiring pages.Dialogs to be empty.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteForms.Outliner;
using Xunit;
using Xunit.Abstractions;

namespace NordeRixSuiteForms.Tests
{
	/// <summary>
	/// A4: the task pad's category filter, delete, date edit, drop on the month navigator and
	/// clipboard, and the TasksPlus page; A3: the home page's settings kept over a restart of the
	/// stand-in Outlook.
	/// </summary>
	public class TaskPadMoreTests
	{
		/// <summary>
		/// Receives the text of any dialogs and the clipboard formats, so a failing
		/// Assert.Empty(pages.Dialogs) or paste can be traced.
		/// </summary>
		private readonly ITestOutputHelper m_output;

		public TaskPadMoreTests(ITestOutputHelper output)
		{
			m_output = output;
		}

		/// <summary>
		/// The home page opens on today's tasks of every category, with the first folder below (the
		/// settings a new user has; they are kept in the user's registry between tests).
		/// </summary>
		private static void DailyTasksOfAllCategories()
		{
			// These settings are written before a Pages is created so that the page reads them
			// when shown. The restart test changes them, so its finally block calls this method
			// again.
			RegistryHelper.SetIntUserValue("HomePageActiveFolderButton", 1);
			RegistryHelper.SetIntUserValue("CurrentTasksAndProjectsAreaViewMode", 0);
			RegistryHelper.SetStringUserValue("TaskPadCategoryFilter", "");
			RegistryHelper.SetIntUserValue("HomePageSplitterTop", 65);
		}

		/// <summary>
		/// Start and due are set to the same day so the task falls in that day's list. Save stores
		/// it, so a page shown afterwards loads it.
		/// </summary>
		private static TaskItem NewTask(Pages pages, string subject, DateTime due, string categories)
		{
			TaskItem task = (TaskItem)pages.Folder(OlDefaultFolders.olFolderTasks).Items.Add(OlItemType.olTaskItem);
			task.Subject = subject;
			task.StartDate = due;
			task.DueDate = due;
			task.Categories = categories;
			task.Save();
			return task;
		}

		/// <summary>
		/// Returns an array rather than a single item, so callers can assert that a task is absent
		/// (empty) or duplicated (Length 2).
		/// </summary>
		private static TaskItem[] Tasks(Pages pages, string subject)
		{
			return pages.Folder(OlDefaultFolders.olFolderTasks).Items.Cast<TaskItem>().Where(t => t.Subject == subject).ToArray();
		}

		/// <summary>
		/// Reads only top-level nodes and sorts the subjects, so assertions using this do not
		/// depend on the pad's display order.
		/// </summary>
		private static string[] Subjects(TreeList tree)
		{
			return tree.Nodes.Cast<TreeListNode>().Select(n => (string)n.GetValue("Subject")).OrderBy(s => s).ToArray();
		}

		/// <summary>
		/// Single throws when the subject is missing or repeated, which makes the calling test fail
		/// at that step.
		/// </summary>
		private static TreeListNode Node(TreeList tree, string subject)
		{
			return tree.Nodes.Cast<TreeListNode>().Single(n => (string)n.GetValue("Subject") == subject);
		}

		/// <summary>
		/// Null selects index 0, which the filter test uses to return to all four tasks. Setting
		/// SelectedIndex in code does not raise SelectionChangeCommitted, so the handler is called
		/// directly.
		/// </summary>
		private static void ChooseCategory(object page, string category)
		{
			ComboBox combo = (ComboBox)Pages.Field(page, "TaskCategory");
			combo.SelectedIndex = category == null ? 0 : combo.Items.IndexOf(category);
			Pages.Call(page, "TaskCategory_SelectionChangeCommitted", combo, EventArgs.Empty);
		}

		/// <summary>
		/// Selection goes through the pad's own method, so its later commands (delete, copy,
		/// CollectEntryIDs) act on this node.
		/// </summary>
		private static void Select(object pad, TreeListNode node)
		{
			Pages.Call(pad, "SetFocusAndSelection", node);
		}

		[Fact]
		public void TaskPadFiltersByCategoryDeletesRedatesAndTakesDropsOnTheNavigator()
		{
			DailyTasksOfAllCategories();
			using (Pages pages = new Pages())
			{
				// The first sorted category is the only one given to a task here, so filtering on
				// it keeps just "Write the report".
				string category = (string)OutlookHelper.GetSortedMasterCategoryList()[0];
				NewTask(pages, "Write the report", DateTime.Today, category);
				NewTask(pages, "Water the plants", DateTime.Today, "");
				NewTask(pages, "Book the flights", DateTime.Today, "");

				object page = Pages.Field(pages.Show<NordeRixHome>("Home"), "control");
				IxdedorTaskList pad = (IxdedorTaskList)Pages.Field(page, "TaskPad");
				TreeList tree = (TreeList)Pages.Field(pad, "treeList");
				Assert.Equal(new[] { "Book the flights", "Water the plants", "Write the report" }, Subjects(tree));

				// Choosing a category shows its tasks only; a task typed in gets the category.
				ChooseCategory(page, category);
				Assert.Equal(new[] { "Write the report" }, Subjects(tree));
				TextBox box = (TextBox)Pages.Field(pad, "textBox1");
				box.Text = "Send the invoice";
				// '\r' is Enter; because the filter is on, the typed task takes the chosen
				// category.
				pages.Modal(() => Pages.Call(pad, "textBox1_KeyPress", box, new KeyPressEventArgs('\r')));
				Assert.Equal(category, Tasks(pages, "Send the invoice").Single().Categories);
				ChooseCategory(page, null);
				// Four tasks: the three created above plus "Send the invoice".
				Assert.Equal(4, tree.Nodes.Count);

				// Delete removes the chosen task from the store.
				Select(pad, Node(tree, "Water the plants"));
				pages.Modal(() => Pages.Call(pad, "OnDeleteItem"));
				Assert.Empty(Tasks(pages, "Water the plants"));
				Assert.Equal(3, tree.Nodes.Count);

				// A due date posted in the date cell moves the task; it leaves today's list.
				DateTime tomorrow = DateTime.Today.AddDays(1);
				// Tomorrow's due date takes the task out of today's list, which is why only two
				// subjects remain below.
				pages.Modal(() => Node(tree, "Write the report").SetValue("DueDate", tomorrow));
				Assert.Equal(tomorrow, Tasks(pages, "Write the report").Single().DueDate.Date);
				Assert.Equal(new[] { "Book the flights", "Send the invoice" }, Subjects(tree));

				// A task dragged from the pad (the data its drag starts with) onto a day of the
				// month navigator gets that day.
				DateTime day = DateTime.Today.AddDays(3);
				MonthCalendar navigator = (MonthCalendar)Pages.Field(page, "NavCalendar");
				Point at = Point.Empty;
				// Scans the navigator in 2-pixel steps until a hit test lands on the date three
				// days ahead; both loops stop once a point is found.
				for (int y = 0; y < navigator.Height && at.IsEmpty; y += 2)
				{
					for (int x = 0; x < navigator.Width && at.IsEmpty; x += 2)
					{
						MonthCalendar.HitTestInfo hit = navigator.HitTest(x, y);
						if (hit.HitArea == MonthCalendar.HitArea.Date && hit.Time.Date == day) at = new Point(x, y);
					}
				}
				// Fails with the wanted day in the message if no scanned pixel hits that date.
				Assert.False(at.IsEmpty, "the navigator shows " + day.ToShortDateString());
				Select(pad, Node(tree, "Book the flights"));
				// CollectEntryIDs(true) gives the entry IDs of the selected task; wrapped with the
				// Tasks store ID, they form the same data a drag from the pad carries.
				string[] dragged = (string[])Pages.Call(pad, "CollectEntryIDs", true);
				DataObject data = OutlookHelper.CreateFCTaskDataObject(dragged, pages.Folder(OlDefaultFolders.olFolderTasks).StoreID, false);
				Point screen = navigator.PointToScreen(at);
				// The cursor and the event's X and Y are both put on the date's screen point
				// before the drop handler runs.
				Cursor.Position = screen;
				pages.Pump(100);
				pages.Modal(() => Pages.Call(page, "NavCalendar_DragDrop", navigator, new DragEventArgs(data, 0, screen.X, screen.Y, DragDropEffects.All, DragDropEffects.Move)));
				Assert.Equal(day, Tasks(pages, "Book the flights").Single().DueDate.Date);
				Assert.Equal(new[] { "Send the invoice" }, Subjects(tree));

				// Copy and paste of the chosen task makes a second task of it.
				Select(pad, Node(tree, "Send the invoice"));
				pages.Modal(() => Pages.Call(pad, "OnCopyBranch"));
				// Lists the formats the copy put on the clipboard, for diagnosing a failed paste.
				m_output.WriteLine("clipboard: " + string.Join(", ", Clipboard.GetDataObject().GetFormats()));
				pages.Modal(() => Pages.Call(pad, "OnPaste"));
				// Two tasks: the original and the pasted copy.
				Assert.Equal(2, Tasks(pages, "Send the invoice").Length);

				foreach (string d in pages.Dialogs) m_output.WriteLine(d);
				Assert.Empty(pages.Dialogs);
			}
		}
			/// <summary>
			/// Settings are left by one Pages and read by a second, as across an Outlook restart.
			/// </summary>
			[Fact]
		public void HomePageKeepsItsTaskViewCategoryAndLayoutAfterARestart()
		{
			DailyTasksOfAllCategories();
			try
			{
				string category;
				int percentTop;
				using (Pages pages = new Pages())
				{
					// Uses the second sorted category, so the master category list needs at least
					// two entries.
					category = (string)OutlookHelper.GetSortedMasterCategoryList()[1];
					object page = Pages.Field(pages.Show<NordeRixHome>("Home"), "control");
					// The master list, one category and a larger top part.
					Pages.Call(page, "TaskToolbar_ButtonClick", Pages.Field(page, "TaskToolbar"), new ToolBarButtonClickEventArgs((ToolBarButton)Pages.Field(page, "MasterButton")));
					ChooseCategory(page, category);
					Control bottom = (Control)Pages.Field(page, "BottomPanel");
					// The bottom panel is set to 20% of panelMain, so the splitter handler should
					// compute about 80% for the top, e.g. 500 px gives 100 px bottom and 80%. The
					// range 78 to 82 allows for integer rounding and borders.
					bottom.Height = ((Control)Pages.Field(page, "panelMain")).Height * 20 / 100;
					Pages.Call(page, "TopBottomSplitter_SplitterMoved", null, null);
					percentTop = (int)Pages.Field(page, "m_nPercentTop");
					Assert.InRange(percentTop, 78, 82);
				}

				// Outlook closed and started again: the page comes back as it was left.
				using (Pages pages = new Pages())
				{
					// A new page reads the settings saved above; the percent must come back
					// exactly.
					object page = Pages.Field(pages.Show<NordeRixHome>("Home"), "control");
					IxdedorTaskList pad = (IxdedorTaskList)Pages.Field(page, "TaskPad");
					Assert.False(pad.IsDaily());
					Assert.True(((ToolBarButton)Pages.Field(page, "MasterButton")).Pushed);
					Assert.Equal(category, pad.Category);
					Assert.Equal(category, ((ComboBox)Pages.Field(page, "TaskCategory")).Text);
					Assert.Equal(percentTop, (int)Pages.Field(page, "m_nPercentTop"));
					Assert.Empty(pages.Dialogs);
				}
			}
			finally
			{
				// Restores the defaults so later tests do not start in the master view with a
				// category chosen.
				DailyTasksOfAllCategories();
			}
		}

		[Fact]
		public void TasksPlusPageShowsOnTheHomeFolderWhenOnlyTasksPlusMayRun()
		{
			DailyTasksOfAllCategories();
			// The main product's trial began 40 days ago and has ended; the TasksPlus trial runs.
			const string trial = @"Software\QuadeLin\Licensing\NordeRix for Microsoft Outlook 7.0";
			object trialStart;
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(trial))
			{
				trialStart = key.GetValue("TrialStart");
				key.SetValue("TrialStart", DateTime.Today.AddDays(-40).ToString("yyyy-MM-dd"));
			}
			try
			{
				using (Pages pages = new Pages())
				{
					// The Home folder's web view points at the TasksPlus page, not the normal home
					// page.
					Assert.EndsWith("TasksPlus.htm", pages.ProductFolder("Home").WebViewURL);
					NewTask(pages, "Plan the week", DateTime.Today, "");
					TasksPlusPage page = pages.Show<TasksPlusPage>("Home");
					foreach (string d in pages.Dialogs) m_output.WriteLine(d);

					IxdedorTaskList pad = (IxdedorTaskList)Pages.Field(page, "TaskPad");
					Assert.Equal(new[] { "Plan the week" }, Subjects((TreeList)Pages.Field(pad, "treeList")));
					Assert.Equal("Calendar", ((Calendar)Pages.Field(page, "Calendar")).List.Folder);
					Assert.NotEqual("", ((Label)Pages.Field(page, "labelQuote")).Text);
					Assert.Empty(pages.Dialogs);
				}
			}
			finally
			{
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(trial))
				{
					// DeleteValue with false does not throw when the value is already absent.
					if (trialStart != null) key.SetValue("TrialStart", trialStart); else key.DeleteValue("TrialStart", false);
				}
			}
		}
			[Fact]
		public void TaskPadOrdersByPriorityThenRankWithUnrankedAndCompletedTasksLast()
		{
			DailyTasksOfAllCategories();
			using (Pages pages = new Pages())
			{
				string[] subjects = { "Pay rent", "Call mum", "Fix the roof", "Buy milk", "Read mail", "Cook dinner" };
				foreach (string subject in subjects) NewTask(pages, subject, DateTime.Today, "");
				object page = Pages.Field(pages.Show<NordeRixHome>("Home"), "control");
				IxdedorTaskList pad = (IxdedorTaskList)Pages.Field(page, "TaskPad");
				TreeList tree = (TreeList)Pages.Field(pad, "treeList");

				// Typed priorities are kept as A to C with a rank of 1 to 99; anything else is dropped.
				string[] typed = { "A100", "a2", "A10", "b1", "d5", "A1" };
				for (int i = 0; i < subjects.Length; i++)
				{
					pages.Modal(() => Pages.Call(pad, "UpdateItem", IxdedorTaskList.TaskField.PriorityAndRank, Node(tree, subjects[i]), typed[i]));
				}
				Assert.Equal(new[] { "A", "A2", "A10", "B1", "", "A1" }, subjects.Select(s => (string)Tasks(pages, s).Single().UserProperties["A1"].Value).ToArray());
				pages.Modal(() => Pages.Call(pad, "UpdateItem", IxdedorTaskList.TaskField.Status, Node(tree, "Cook dinner"), OlTaskStatus.olTaskComplete));

				// Reloading rebuilds the list from the store, so the order below comes from the
				// pad's sort, not from the order of the edits.
				pages.Modal(() => pad.LoadTaskList());
				// Reads nodes by visible index, that is, in display order, unlike Subjects, which
				// sorts.
				string[] order = Enumerable.Range(0, tree.Nodes.Count).Select(i => (string)tree.GetNodeByVisibleIndex(i).GetValue("Subject")).ToArray();
				// Ranked A tasks come first in numeric order (A2 before A10), then the unranked A,
				// then B1, then no priority. Completed Cook dinner is last despite A1.
				Assert.Equal(new[] { "Call mum", "Fix the roof", "Pay rent", "Buy milk", "Read mail", "Cook dinner" }, order);
				Assert.Empty(pages.Dialogs);
			}
		}

		[Fact]
		public void TaskDraggedInThePadTakesTheRankShownWhereItIsDropped()
		{
			DailyTasksOfAllCategories();
			using (Pages pages = new Pages())
			{
				string[] subjects = { "Pay rent", "Call mum", "Wash the car", "Fix the roof", "Buy milk" };
				foreach (string subject in subjects) NewTask(pages, subject, DateTime.Today, "");
				object page = Pages.Field(pages.Show<NordeRixHome>("Home"), "control");
				IxdedorTaskList pad = (IxdedorTaskList)Pages.Field(page, "TaskPad");
				TreeList tree = (TreeList)Pages.Field(pad, "treeList");
				string[] ranks = { "A1", "A2", "A3", "B1", "B2" };
				for (int i = 0; i < subjects.Length; i++)
				{
					pages.Modal(() => Pages.Call(pad, "UpdateItem", IxdedorTaskList.TaskField.PriorityAndRank, Node(tree, subjects[i]), ranks[i]));
				}

				// B2 dragged onto the lower half of the A1 row (the pad shows A2 there) becomes A2, and the A2 and A3 below it A3 and A4.
				TreeListNode target = Node(tree, "Pay rent");
				int y = 0;
				while (tree.CalcHitInfo(new Point(40, y)).Node != target) y++;
				Point screen = tree.PointToScreen(new Point(40, y + tree.ViewInfo.RowHeight * 3 / 4));
				Select(pad, Node(tree, "Buy milk"));
				DataObject data = OutlookHelper.CreateFCTaskDataObject((string[])Pages.Call(pad, "CollectEntryIDs", true), pages.Folder(OlDefaultFolders.olFolderTasks).StoreID, false);
				DragEventArgs drag = new DragEventArgs(data, 0, screen.X, screen.Y, DragDropEffects.All, DragDropEffects.None);
				// DragOver runs first with the same event args, so the pad has worked out the drop
				// position before DragDrop.
				pages.Modal(() => Pages.Call(pad, "treeList_DragOver", tree, drag));
				pages.Modal(() => Pages.Call(pad, "treeList_DragDrop", tree, drag));
				// Buy milk goes from B2 to A2; Call mum and Wash the car shift from A2 and A3 to
				// A3 and A4. Pay rent (A1) and Fix the roof (B1) keep their ranks.
				Assert.Equal(new[] { "A1", "A3", "A4", "B1", "A2" }, subjects.Select(s => (string)Tasks(pages, s).Single().UserProperties["A1"].Value).ToArray());
				// The tree order is read unsorted: the dropped task now sits right after Pay rent.
				Assert.Equal(new[] { "Pay rent", "Buy milk", "Call mum", "Wash the car", "Fix the roof" }, tree.Nodes.Cast<TreeListNode>().Select(n => (string)n.GetValue("Subject")).ToArray());
				Assert.Empty(pages.Dialogs);
			}
		}
	}
}
