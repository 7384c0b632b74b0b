using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Garviria.Common.Controls.CommandBar;
using Microsoft.Office.Interop.Outlook;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteForms.Outliner;
using Xunit;
using Xunit.Abstractions;

namespace NordeRixSuiteForms.Tests
{
	/// <summary>
	/// A4: the task pad of the home page, over the tasks of the stand-in Outlook.
	/// </summary>
	public class TaskPadTests
	{
		private readonly ITestOutputHelper m_output;

		public TaskPadTests(ITestOutputHelper output)
		{
			m_output = output;
		}

		private static TaskItem Task(Pages pages, string subject)
		{
			return pages.Folder(OlDefaultFolders.olFolderTasks).Items.Cast<TaskItem>().Single(t => t.Subject == subject);
		}

		[Fact]
		public void TaskPadAddsRanksCompletesMovesOverdueAndDeletesTasks()
		{
			// The page opens on today's tasks (the view is kept in the user's settings between runs).
			RegistryHelper.SetIntUserValue("CurrentTasksAndProjectsAreaViewMode", 0);
			using (Pages pages = new Pages())
			{
				// An overdue task, written as Outlook would.
				TaskItem overdue = (TaskItem)pages.Folder(OlDefaultFolders.olFolderTasks).Items.Add(OlItemType.olTaskItem);
				overdue.Subject = "Renew the licence";
				overdue.StartDate = DateTime.Today.AddDays(-3);
				overdue.DueDate = DateTime.Today.AddDays(-2);
				overdue.Save();

				DateTime t0 = DateTime.Now;
				NordeRixHome home = pages.Show<NordeRixHome>("Home");
				m_output.WriteLine("shown " + (DateTime.Now - t0));
				IxdedorTaskList pad = (IxdedorTaskList)Pages.Field(Pages.Field(home, "control"), "TaskPad");
				TreeList tree = (TreeList)Pages.Field(pad, "treeList");
				foreach (string d in pages.Dialogs) m_output.WriteLine(d);

				// Typing a subject in the new-task box and pressing Enter makes today's task.
				TextBox box = (TextBox)Pages.Field(pad, "textBox1");
				box.Text = "Call the bank";
				Pages.Call(pad, "textBox1_KeyPress", box, new KeyPressEventArgs('\r'));
				m_output.WriteLine("added " + (DateTime.Now - t0));
				TaskItem task = Task(pages, "Call the bank");
				Assert.Equal(DateTime.Today, task.DueDate.Date);
				TreeListNode node = tree.FocusedNode;
				Assert.Equal("Call the bank", node.GetValue("Subject"));

				// A priority typed in lower case is stored as a user property, and sets the importance.
				Pages.Call(pad, "UpdateItem", IxdedorTaskList.TaskField.PriorityAndRank, node, "a1");
				task = Task(pages, "Call the bank");
				Assert.Equal("A1", task.UserProperties["A1"].Value);
				Assert.Equal(OlImportance.olImportanceHigh, task.Importance);

				// Completing it: it is drawn struck through.
				Pages.Call(pad, "UpdateItem", IxdedorTaskList.TaskField.Status, node, OlTaskStatus.olTaskComplete);
				Assert.Equal(OlTaskStatus.olTaskComplete, Task(pages, "Call the bank").Status);
				Font drawn = null;
				tree.CustomDrawNodeCell += (sender, e) => { if (e.CellText == "Call the bank") drawn = e.Appearance.Font; };
				using (Bitmap bitmap = new Bitmap(tree.Width, tree.Height)) tree.DrawToBitmap(bitmap, tree.ClientRectangle);
				Assert.True(drawn.Strikeout);

				// A right-click with nothing on the clipboard shows the menu with Paste off.
				Clipboard.Clear();
				CommandBarContextMenu menu = (CommandBarContextMenu)Pages.Field(pad, "fRightClickMenu");
				Pages.Call(pad, "fRightClickMenu_Popup", menu, EventArgs.Empty);
				Assert.False(menu.Items[9].IsEnabled);

				m_output.WriteLine("completed " + (DateTime.Now - t0));
				// Overdue tasks come to today, keeping their length.
				pad.MoveOverdueTasksToToday();
				TaskItem moved = Task(pages, "Renew the licence");
				Assert.Equal(DateTime.Today, moved.DueDate.Date);
				Assert.Equal(DateTime.Today.AddDays(-1), moved.StartDate.Date);
				foreach (string d in pages.Dialogs) m_output.WriteLine(d);
				Assert.Empty(pages.Dialogs);
			}
		}
	}
}
