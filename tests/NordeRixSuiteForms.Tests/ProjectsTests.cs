using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using Microsoft.Office.Interop.Outlook;
using NordeRixSuiteForms.Outliner;
using Xunit;
using Xunit.Abstractions;

namespace NordeRixSuiteForms.Tests
{
	/// <summary>
	/// A5: the Projects page in the stand-in Outlook: projects are created (also from a template),
	/// outlined by keyboard and in-place edits, shown in the progress preview, exported, reported,
	/// renamed, hidden and deleted; every step is checked in the store.
	/// </summary>
	public class ProjectsTests
	{
		private readonly ITestOutputHelper m_output;

		public ProjectsTests(ITestOutputHelper output)
		{
			m_output = output;
		}

		private static Control Find(Control parent, string name)
		{
			foreach (Control child in parent.Controls)
			{
				if (child.Name == name) return child;
				Control found = Find(child, name);
				if (found != null) return found;
			}
			return null;
		}

		/// <summary>
		/// Answers the next dialog: sets the named text boxes and radio buttons, then presses OK.
		/// </summary>
		private static Func<Form, bool> Fill(params string[] nameAndText)
		{
			return form =>
			{
				for (int i = 0; i < nameAndText.Length; i += 2)
				{
					Control control = Find(form, nameAndText[i]);
					if (control is RadioButton) ((RadioButton)control).Checked = true; else control.Text = nameAndText[i + 1];
				}
				form.Controls.OfType<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>())).OfType<Button>()
					.First(b => b.DialogResult == DialogResult.OK || b.Text.Replace("&", "") == "Yes" || b.Text == "OK").PerformClick();
				return true;
			};
		}

		/// <summary>
		/// A key pressed in the outline, as the window hands it to the control.
		/// </summary>
		private static void Key(Pages pages, IxdedorProject pad, Keys key)
		{
			pages.Modal(() =>
			{
				object[] args = { Message.Create(pad.Handle, 0x100, (IntPtr)(int)(key & Keys.KeyCode), IntPtr.Zero), key };
				Assert.True((bool)Pages.Call(pad, "ProcessCmdKey", args));
			});
		}

		/// <summary>
		/// Edits a cell in place: focus, open the editor, type, leave.
		/// </summary>
		private static void Edit(Pages pages, TreeList tree, TreeListNode node, TreeListColumn column, string text)
		{
			pages.Modal(() =>
			{
				tree.FocusedNode = node;
				tree.FocusedColumn = column;
				tree.ShowEditor();
				tree.ActiveEditor.Text = text;
				tree.CloseEditor();
			});
		}

		/// <summary>
		/// A click on a row: it is focused and alone selected.
		/// </summary>
		private static void Select(Pages pages, TreeList tree, TreeListNode node)
		{
			pages.Modal(() => { tree.FocusedNode = node; tree.Selection.Clear(); tree.Selection.Add(node); });
		}

		private static TaskItem Task(MAPIFolder folder, string subject)
		{
			return folder.Items.Cast<TaskItem>().Single(t => t.Subject == subject);
		}

		[Fact]
		public void ProjectsAreCreatedOutlinedReportedRenamedHiddenAndDeleted()
		{
			using (Pages pages = new Pages())
			{
				IxdedorProjectBox box = pages.Show<IxdedorProjectBox>("Projects");
				MAPIFolder projects = pages.ProductFolder("Projects");
				MAPIFolder tasks = pages.Folder(OlDefaultFolders.olFolderTasks);
				IxdedorProject pad = (IxdedorProject)Pages.Field(box, "fProjectPad");
				TreeList tree = (TreeList)Pages.Field(pad, "treeList");
				TabControl tabs = (TabControl)Pages.Field(box, "fTabs");

				pages.Answer = Fill("fName", "Launch");
				pages.Modal(() => Pages.Call(box, "OnCreateProject"));
				Assert.Equal("Launch", projects.Items.Cast<TaskItem>().Single().Subject);
				Assert.Equal("Launch", tabs.SelectedTab.Text);

				// "Click here to start", type, Enter for the next row, Tab to indent it, Enter again.
				pages.Modal(() => Pages.Call(pad, "labelStartClickHere_Click", null, EventArgs.Empty));
				tree.ActiveEditor.Text = "Plan";
				Key(pages, pad, Keys.Return);
				tree.ActiveEditor.Text = "Book the hall";
				Key(pages, pad, Keys.Tab);
				Key(pages, pad, Keys.Return);
				tree.ActiveEditor.Text = "Send invitations";
				pages.Modal(() => tree.CloseEditor());
				TreeListNode plan = tree.Nodes.Cast<TreeListNode>().Single();
				Assert.Equal(new[] { "Book the hall", "Send invitations" }, plan.Nodes.Cast<TreeListNode>().Select(n => (string)n.GetValue("Outline")));

				// Ctrl+Up moves the focused row above its sibling.
				Key(pages, pad, Keys.Control | Keys.Up);
				Assert.Equal("Send invitations", plan.Nodes[0].GetValue("Outline"));

				// A child's dates reach its parent, in the tree and in the store.
				TreeListNode book = plan.Nodes[1];
				TreeListColumn startColumn = (TreeListColumn)Pages.Field(pad, "StartDate");
				TreeListColumn dueColumn = (TreeListColumn)Pages.Field(pad, "DueDate");
				Edit(pages, tree, book, startColumn, DateTime.Today.AddDays(1).ToShortDateString());
				Edit(pages, tree, book, dueColumn, DateTime.Today.AddDays(5).ToShortDateString());
				Assert.Equal(DateTime.Today.AddDays(5), Task(tasks, "Book the hall").DueDate.Date);
				Assert.Equal(DateTime.Today.AddDays(1), Task(tasks, "Plan").StartDate.Date);
				Assert.Equal(DateTime.Today.AddDays(5), Task(tasks, "Plan").DueDate.Date);

				// The progress preview of a step sets its percent; the parent shows the average.
				pages.Modal(() => Pages.Call(box, "btnProgress_Click", null, EventArgs.Empty));
				Select(pages, tree, book);
				ProjectPreviewProgressLeaf leaf = (ProjectPreviewProgressLeaf)Pages.Field(box, "fPreviewProgressLeaf");
				Assert.NotNull(leaf.Parent);
				((TrackBar)Pages.Field(leaf, "percentCompleteBar")).Value = 50;
				pages.Pump(300);
				Assert.Equal(50, Task(tasks, "Book the hall").PercentComplete);
				Assert.Equal(OlTaskStatus.olTaskInProgress, Task(tasks, "Book the hall").Status);
				Assert.Equal(25, Task(tasks, "Plan").PercentComplete);
				Select(pages, tree, plan);
				ProjectPreviewProgressInternalNode summary = (ProjectPreviewProgressInternalNode)Pages.Field(box, "fPreviewProgressInternal");
				Assert.NotNull(summary.Parent);
				Assert.Equal(25, summary.PercentComplete);
				Assert.Contains("Not started: 1   In progress: 1   Complete: 0", Pages.Texts(summary));

				// Notes typed in the preview are kept with the task when another row is chosen.
				pages.Modal(() => Pages.Call(box, "btnNotes_Click", null, EventArgs.Empty));
				Select(pages, tree, book);
				RichTextBox notes = (RichTextBox)Pages.Field(Pages.Field(box, "fPreviewNotes"), "rtbNotes");
				notes.SelectedText = "Deposit paid";
				Select(pages, tree, plan);
				Assert.Contains("Deposit paid", Task(tasks, "Book the hall").Body);
				Select(pages, tree, book);
				Assert.Contains("Deposit paid", notes.Text);

				// The export is a spreadsheet (SpreadsheetML) with a row for each task.
				string file = Path.Combine(Path.GetTempPath(), "forms-export-" + Guid.NewGuid().ToString("N") + ".xls");
				string template = Path.ChangeExtension(file, ".xml");
				try
				{
					// The export then opens the file through the Windows shell, which this machine lacks.
					try { pad.ExportToExcel(file); } catch (System.ComponentModel.Win32Exception) { }
					XmlDocument sheet = new XmlDocument();
					sheet.Load(file);
					XmlNamespaceManager ns = new XmlNamespaceManager(sheet.NameTable);
					ns.AddNamespace("ss", "urn:schemas-microsoft-com:office:spreadsheet");
					Assert.Equal("Launch", sheet.SelectSingleNode("/ss:Workbook/ss:Worksheet/@ss:Name", ns).Value);
					XmlNodeList rows = sheet.SelectNodes("/ss:Workbook/ss:Worksheet/ss:Table/ss:Row", ns);
					Assert.Equal(4, rows.Count);
					Assert.Equal(new[] { "In Process", "0.25", "Plan" }, rows[1].SelectNodes("ss:Cell/ss:Data", ns).Cast<XmlNode>().Take(3).Select(n => n.InnerText));

					// A template of the project makes a new project with the same outline.
					pad.CreateTemplate(template);
					pages.Answer = Fill("fName", "Launch 2", "fTemplate", template);
					pages.Modal(() => Pages.Call(box, "OnCreateProject"));
					Assert.Equal("Launch 2", tabs.SelectedTab.Text);
					Assert.Equal(2, projects.Items.Count);
					Assert.Equal(2, tasks.Items.Cast<TaskItem>().Count(t => t.Subject == "Book the hall"));
					Assert.Equal(new[] { "Send invitations", "Book the hall" }, tree.Nodes[0].Nodes.Cast<TreeListNode>().Select(n => (string)n.GetValue("Outline")));
				}
				finally
				{
					File.Delete(file);
					File.Delete(template);
				}

				// The e-mail report of the whole project opens as a new message.
				pages.Answer = Fill("rbEntireProject", null, "rbDetailReport", null);
				pages.Modal(() => Pages.Call(box, "EmailReport"));
				MailItem report = pages.Application.Inspectors.Cast<Inspector>().Select(i => i.CurrentItem).OfType<MailItem>().Single();
				Assert.Contains("Book the hall", report.HTMLBody);

				// A summary report of the project leaves the progress preview listing each step once.
				pages.Modal(() => Pages.Call(box, "btnProgress_Click", null, EventArgs.Empty));
				Select(pages, tree, tree.Nodes[0]);
				pages.Answer = Fill("rbEntireProject", null, "rbSummaryReport", null);
				pages.Modal(() => Pages.Call(box, "EmailReport"));
				Assert.Equal(2, ((TreeView)Pages.Field(summary, "treeTasks")).Nodes.Cast<TreeNode>().Sum(n => n.Nodes.Count));

				pages.Answer = Fill("fName", "Launch 2027");
				pages.Modal(() => Pages.Call(box, "OnRenameProject"));
				Assert.Equal("Launch 2027", tabs.SelectedTab.Text);
				Assert.Single(projects.Items.Cast<TaskItem>().Where(t => t.Subject == "Launch 2027"));

				// A hidden project leaves the tabs and is marked in the store; shown hidden, it is back.
				pages.Modal(() => Pages.Call(box, "OnShowHidden", false));
				pages.Modal(() => Pages.Call(box, "OnHideProject", true));
				Assert.True(projects.Items.Cast<TaskItem>().Single(t => t.Subject == "Launch 2027").Complete);
				Assert.DoesNotContain("Launch 2027", tabs.TabPages.Cast<TabPage>().Select(t => t.Text));
				pages.Modal(() => Pages.Call(box, "OnShowHidden", true));
				Assert.Contains("Launch 2027", tabs.TabPages.Cast<TabPage>().Select(t => t.Text));

				// Deleting the project deletes its tasks.
				tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(t => t.Text == "Launch");
				pages.Pump(200);
				pages.Answer = Fill();
				pages.Modal(() => Pages.Call(box, "OnDeleteProject"));
				Assert.Equal(new[] { "Launch 2027" }, projects.Items.Cast<TaskItem>().Select(t => t.Subject));
				Assert.Single(tasks.Items.Cast<TaskItem>().Where(t => t.Subject == "Book the hall"));
				foreach (string d in pages.Dialogs) m_output.WriteLine(d);
				Assert.Empty(pages.Dialogs);
			}
		}

		[Fact]
		public void AStepAddedUnderAnOpenRowCountsInThatRowsPercent()
		{
			using (Pages pages = new Pages())
			{
				IxdedorProjectBox box = pages.Show<IxdedorProjectBox>("Projects");
				MAPIFolder tasks = pages.Folder(OlDefaultFolders.olFolderTasks);
				IxdedorProject pad = (IxdedorProject)Pages.Field(box, "fProjectPad");
				TreeList tree = (TreeList)Pages.Field(pad, "treeList");
				pages.Answer = Fill("fName", "Move House");
				pages.Modal(() => Pages.Call(box, "OnCreateProject"));
				pages.Modal(() => Pages.Call(pad, "labelStartClickHere_Click", null, EventArgs.Empty));
				tree.ActiveEditor.Text = "Pack";
				Key(pages, pad, Keys.Return);
				tree.ActiveEditor.Text = "Books";
				Key(pages, pad, Keys.Tab);
				pages.Modal(() => tree.CloseEditor());
				TreeListNode pack = tree.Nodes.Cast<TreeListNode>().Single();
				pages.Modal(() => Pages.Call(box, "btnProgress_Click", null, EventArgs.Empty));
				Select(pages, tree, pack.Nodes[0]);
				((TrackBar)Pages.Field(Pages.Field(box, "fPreviewProgressLeaf"), "percentCompleteBar")).Value = 100;
				pages.Pump(300);
				Assert.Equal(100, Task(tasks, "Pack").PercentComplete);

				// Enter on the open row "Pack" puts the new step above "Books", under "Pack".
				pages.Modal(() => { tree.FocusedNode = pack; tree.FocusedColumn = (TreeListColumn)Pages.Field(pad, "Outline"); tree.ShowEditor(); });
				Key(pages, pad, Keys.Return);
				tree.ActiveEditor.Text = "Kitchen";
				pages.Modal(() => tree.CloseEditor());
				Assert.Equal(new[] { "Kitchen", "Books" }, pack.Nodes.Cast<TreeListNode>().Select(n => (string)n.GetValue("Outline")));
				Assert.Equal(50, Task(tasks, "Pack").PercentComplete);
				Assert.Empty(pages.Dialogs);
			}
		}

		[Fact]
		public void TheProjectChosenLastIsOpenWhenProjectsIsShownAgain()
		{
			using (Pages pages = new Pages())
			{
				IxdedorProjectBox box = pages.Show<IxdedorProjectBox>("Projects");
				IxdedorProject pad = (IxdedorProject)Pages.Field(box, "fProjectPad");
				TreeList tree = (TreeList)Pages.Field(pad, "treeList");
				TabControl tabs = (TabControl)Pages.Field(box, "fTabs");
				pages.Answer = Fill("fName", "Garden Shed");
				pages.Modal(() => Pages.Call(box, "OnCreateProject"));
				pages.Modal(() => Pages.Call(pad, "labelStartClickHere_Click", null, EventArgs.Empty));
				tree.ActiveEditor.Text = "Pour the foundation";
				Key(pages, pad, Keys.Return);
				tree.ActiveEditor.Text = "Build the walls";
				pages.Modal(() => tree.CloseEditor());
				pages.Answer = Fill("fName", "Tree House");
				pages.Modal(() => Pages.Call(box, "OnCreateProject"));
				tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(t => t.Text == "Garden Shed");
				pages.Pump(200);

				// Projects opened again (after another folder, or a restart) makes a new page: it opens the project chosen last.
				box = pages.Show<IxdedorProjectBox>("Projects");
				tree = (TreeList)Pages.Field(Pages.Field(box, "fProjectPad"), "treeList");
				Assert.Equal("Garden Shed", ((TabControl)Pages.Field(box, "fTabs")).SelectedTab.Text);
				Assert.Equal(new[] { "Pour the foundation", "Build the walls" }, tree.Nodes.Cast<TreeListNode>().Select(n => (string)n.GetValue("Outline")));
				Assert.Empty(pages.Dialogs);
			}
		}
	}
}
