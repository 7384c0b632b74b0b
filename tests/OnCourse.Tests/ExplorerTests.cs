using System;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Garviria.OnCourse;
using Garviria.OnCourse.Dialogs;
using Garviria.OnCourse.Ink;
using Garviria.OnCourse.Notes;
using Xunit;

namespace OnCourse.Tests
{
	/// <summary>
	/// O3: the note explorer over the notes root: folder tree and file list; new folder, rename,
	/// drag to move, delete to the recycle area.
	/// </summary>
	public class ExplorerTests
	{
		private static void Raise(Control control, string method, EventArgs e)
		{
			control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null,
				new Type[] { e.GetType() }, null).Invoke(control, new object[] { e });
		}

		private static ListViewItem Item(ListView list, string text)
		{
			foreach (ListViewItem item in list.Items)
			{
				if (item.Text == text)
				{
					return item;
				}
			}
			return null;
		}

		[Fact]
		public void ExplorerCreatesRenamesMovesAndRecyclesNotes()
		{
			string root = Ui.TempFolder("Notes");
			string trash = Path.Combine(Path.GetDirectoryName(root), "share");
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", trash);
			File.WriteAllText(Path.Combine(root, "plan.txt"), "week plan");
			NoteSettings.Initialize(root);

			using (MainFrame frame = new MainFrame())
			{
				NoteExplorer explorer = Ui.ShowExplorer(frame);
				FileList files = Ui.Find<FileList>(explorer);
				ListView list = Ui.Find<ListView>(files);
				Assert.True(Ui.PumpUntil(delegate { return Item(list, "plan.txt") != null; }, 10000));

				// New folder: the explorer asks for the name.
				ToolStripItem newFolder = Ui.Find<ToolStrip>(explorer).Items["fNewFolder"];
				Ui.Answering(delegate(Form dialog)
				{
					((RenameDialog)dialog).Value = "Maths";
					return DialogResult.OK;
				}, delegate { newFolder.PerformClick(); });
				Assert.True(Directory.Exists(Path.Combine(root, "Maths")));

				frame.Browser.Navigate(NoteSettings.CreateNoteExplorerUri(string.Empty));
				Assert.True(Ui.PumpUntil(delegate { return Item(list, "Maths") != null; }, 10000));

				// Rename in place: the label edit renames the file.
				ListViewItem plan = Item(list, "plan.txt");
				Raise(list, "OnBeforeLabelEdit", new LabelEditEventArgs(plan.Index, plan.Text));
				Raise(list, "OnAfterLabelEdit", new LabelEditEventArgs(plan.Index, "agenda.txt"));
				Assert.True(File.Exists(Path.Combine(root, "agenda.txt")));
				Assert.False(File.Exists(Path.Combine(root, "plan.txt")));
				Assert.True(Ui.PumpUntil(delegate { return Item(list, "agenda.txt") != null; }, 10000));

				// Drag the note onto the folder: it moves there.
				ListViewItem maths = Item(list, "Maths");
				Rectangle bounds = maths.GetBounds(ItemBoundsPortion.Label);
				Point drop = list.PointToScreen(new Point(bounds.X + 2, bounds.Y + bounds.Height / 2));
				DataObject data = new DataObject(DataFormats.FileDrop, new string[] { Path.Combine(root, "agenda.txt") });
				Raise(list, "OnDragDrop", new DragEventArgs(data, 1, drop.X, drop.Y, DragDropEffects.Move | DragDropEffects.Copy, DragDropEffects.Move));
				Assert.True(File.Exists(Path.Combine(root, "Maths", "agenda.txt")));
				Assert.False(File.Exists(Path.Combine(root, "agenda.txt")));

				// Delete, confirmed: the folder goes to the recycle area with what it holds.
				Assert.True(Ui.PumpUntil(delegate { return Item(list, "agenda.txt") == null; }, 10000));
				list.SelectedItems.Clear();
				Item(list, "Maths").Selected = true;
				Ui.Answering(delegate { return DialogResult.Yes; }, delegate { files.ExecuteCommand(new DeleteCommand()); });
				Assert.False(Directory.Exists(Path.Combine(root, "Maths")));
				Assert.True(File.Exists(Path.Combine(trash, "Trash", "files", "Maths", "agenda.txt")));

				// New note: a note page opens for the selected folder.
				Ui.Find<ToolStrip>(explorer).Items["fNewNote"].PerformClick();
				Assert.True(Ui.PumpUntil(delegate { return frame.Browser.NavTarget is NotePage; }, 10000));
				frame.Close();
			}
		}

		private static Point Label(ListView list, string text)
		{
			Rectangle bounds = Item(list, text).GetBounds(ItemBoundsPortion.Label);
			return list.PointToScreen(new Point(bounds.X + 5, bounds.Y + bounds.Height / 2));
		}

		[Fact]
		public void AClickInTheListAfterAnItemWasDraggedAwayShowsNoError()
		{
			string root = Ui.TempFolder("Notes");
			Directory.CreateDirectory(Path.Combine(root, "Archive"));
			File.WriteAllText(Path.Combine(root, "alpha.txt"), "a");
			File.WriteAllText(Path.Combine(root, "bravo.txt"), "b");
			NoteSettings.Initialize(root);
			using (LoopErrors errors = new LoopErrors())
			using (MainFrame frame = new MainFrame())
			{
				ListView list = Ui.Find<ListView>(Ui.Find<FileList>(Ui.ShowExplorer(frame)));
				Assert.True(Ui.PumpUntil(delegate { return Item(list, "bravo.txt") != null; }, 10000));

				// The last item dragged with the real pointer onto the folder moves there and leaves the list;
				// then a click on the list's empty part.
				string moved = Path.Combine(root, "Archive", "bravo.txt");
				RealPointer.Press(frame, Label(list, "bravo.txt"), Label(list, "Archive"), delegate { return File.Exists(moved); });
				Assert.True(File.Exists(moved));
				Assert.True(Ui.PumpUntil(delegate { return Item(list, "bravo.txt") == null; }, 10000));
				Point empty = list.PointToScreen(new Point(list.Width / 2, list.Height - 20));
				RealPointer.Press(frame, empty, empty, delegate { return true; });
				Assert.Null(errors.Thrown);
				frame.Close();
			}
		}

		[Fact]
		public void ChangingAnExtensionAsksInWordsAndYesRenames()
		{
			string root = Ui.TempFolder("Notes");
			File.WriteAllText(Path.Combine(root, "a.ant"), "");
			NoteSettings.Initialize(root);

			using (MainFrame frame = new MainFrame())
			{
				ListView list = Ui.Find<ListView>(Ui.Find<FileList>(Ui.ShowExplorer(frame)));
				Assert.True(Ui.PumpUntil(delegate { return Item(list, "a.ant") != null; }, 10000));

				// a.ant renamed to a.txt: the box asks, Yes renames.
				string asked = null;
				ListViewItem note = Item(list, "a.ant");
				Raise(list, "OnBeforeLabelEdit", new LabelEditEventArgs(note.Index, note.Text));
				Ui.Answering(delegate(Form box)
				{
					asked = box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
					return DialogResult.Yes;
				}, delegate { Raise(list, "OnAfterLabelEdit", new LabelEditEventArgs(note.Index, "a.txt")); });
				Assert.NotEqual("Change extension title: Change extension text", asked);
				Assert.True(File.Exists(Path.Combine(root, "a.txt")));
				frame.Close();
			}
		}

		private static TreeNode Node(TreeNodeCollection nodes, string fullPath)
		{
			foreach (TreeNode node in nodes)
			{
				if (node.FullPath == fullPath)
				{
					return node;
				}
				TreeNode found = Node(node.Nodes, fullPath);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		[Fact]
		public void TheTreeFollowsAFolderRenamedAndAFolderMovedInTheList()
		{
			string root = Ui.TempFolder("Notes");
			Directory.CreateDirectory(Path.Combine(root, "Work", "Archive"));
			Directory.CreateDirectory(Path.Combine(root, "Dest"));
			NoteSettings.Initialize(root);

			using (MainFrame frame = new MainFrame())
			{
				NoteExplorer explorer = Ui.ShowExplorer(frame);
				TreeView tree = Ui.Find<TreeView>(Ui.Find<FileTree>(explorer));
				ListView list = Ui.Find<ListView>(Ui.Find<FileList>(explorer));
				Assert.True(Ui.PumpUntil(delegate { return Item(list, "Work") != null; }, 10000));
				string top = tree.Nodes[0].FullPath;

				// Work chosen in the tree, its Archive renamed in the list: the tree shows the new name.
				tree.SelectedNode = Node(tree.Nodes, top + @"\Work");
				Assert.True(Ui.PumpUntil(delegate { return Item(list, "Archive") != null; }, 10000));
				ListViewItem archive = Item(list, "Archive");
				Raise(list, "OnBeforeLabelEdit", new LabelEditEventArgs(archive.Index, archive.Text));
				Raise(list, "OnAfterLabelEdit", new LabelEditEventArgs(archive.Index, "Old"));
				Assert.True(Directory.Exists(Path.Combine(root, "Work", "Old")));
				Assert.True(Ui.PumpUntil(delegate { return Node(tree.Nodes, top + @"\Work\Old") != null; }, 10000));

				// Work dragged onto Dest in the list: the tree shows it under Dest.
				tree.SelectedNode = tree.Nodes[0];
				Assert.True(Ui.PumpUntil(delegate { return Item(list, "Dest") != null; }, 10000));
				Rectangle bounds = Item(list, "Dest").GetBounds(ItemBoundsPortion.Label);
				Point drop = list.PointToScreen(new Point(bounds.X + 2, bounds.Y + bounds.Height / 2));
				DataObject data = new DataObject(DataFormats.FileDrop, new string[] { Path.Combine(root, "Work") });
				Raise(list, "OnDragDrop", new DragEventArgs(data, 1, drop.X, drop.Y, DragDropEffects.Move | DragDropEffects.Copy, DragDropEffects.Move));
				Assert.True(Directory.Exists(Path.Combine(root, "Dest", "Work", "Old")));
				Assert.True(Ui.PumpUntil(delegate { return Node(tree.Nodes, top + @"\Dest\Work\Old") != null && Node(tree.Nodes, top + @"\Work") == null; }, 10000));
				frame.Close();
			}
		}

		private static Point Row(TreeView tree, TreeNode node)
		{
			return tree.PointToScreen(new Point(node.Bounds.X + 5, node.Bounds.Y + node.Bounds.Height / 2));
		}

		[Fact]
		public void FoldersMovedAndRenamedInTheTreeLeaveNoErrorAndTheRowsInPlace()
		{
			string root = Ui.TempFolder("Notes");
			Directory.CreateDirectory(Path.Combine(root, "Books"));
			Directory.CreateDirectory(Path.Combine(root, "Projects", "Budget"));
			Directory.CreateDirectory(Path.Combine(root, "Projects", "Ideas"));
			NoteSettings.Initialize(root);
			using (LoopErrors errors = new LoopErrors())
			using (MainFrame frame = new MainFrame())
			{
				NoteExplorer explorer = Ui.ShowExplorer(frame);
				TreeView tree = Ui.Find<TreeView>(Ui.Find<FileTree>(explorer));
				ListView list = Ui.Find<ListView>(Ui.Find<FileList>(explorer));
				string top = tree.Nodes[0].FullPath;
				Assert.True(Ui.PumpUntil(delegate { return Item(list, "Books") != null; }, 10000));

				// Books chosen in the tree, then dragged onto Projects with the real pointer: the press on
				// the chosen row opens its label edit, and the move rebuilds the tree. A click in the list,
				// then one on a row of the tree.
				TreeNode books = Node(tree.Nodes, top + @"\Books");
				tree.SelectedNode = books;
				RealPointer.Press(frame, Row(tree, books), Row(tree, Node(tree.Nodes, top + @"\Projects")), delegate { return Directory.Exists(Path.Combine(root, "Projects", "Books")); });
				Assert.True(Directory.Exists(Path.Combine(root, "Projects", "Books")));
				Assert.True(Ui.PumpUntil(delegate { return Node(tree.Nodes, top + @"\Projects\Books") != null; }, 10000));
				Point empty = list.PointToScreen(new Point(list.Width / 2, list.Height - 20));
				RealPointer.Press(frame, empty, empty, delegate { return true; });
				Point projects = Row(tree, Node(tree.Nodes, top + @"\Projects"));
				RealPointer.Press(frame, projects, projects, delegate { return true; });
				Assert.Null(errors.Thrown);

				// Ideas, below Projects, renamed Agenda in the tree: it is renamed on disk, and its row is
				// drawn where a click finds it, first among Projects' folders.
				TreeNode ideas = Node(tree.Nodes, top + @"\Projects\Ideas");
				tree.SelectedNode = ideas;
				Raise(tree, "OnAfterLabelEdit", new NodeLabelEditEventArgs(ideas, "Agenda"));
				Assert.True(Directory.Exists(Path.Combine(root, "Projects", "Agenda")));
				Assert.True(Ui.PumpUntil(delegate { return ideas.Text == "Agenda"; }, 10000));
				Rectangle row = ideas.Bounds;
				Assert.Same(ideas, tree.GetNodeAt(row.X + 5, row.Y + row.Height / 2));
				Assert.Null(errors.Thrown);
				frame.Close();
			}
		}

		[Fact]
		public void AFolderWithAPlusInItsNameOpensInTheListAndTheTreeAndSoDoesItsNote()
		{
			string root = Ui.TempFolder("Notes");
			string folder = Path.Combine(root, "C++");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "loops.txt"), "for");
			Document document = new Document();
			document.Pages.Add(new Page(document, Stationery.CreateStockStationery(StationeryStockType.College)));
			document.Save(Path.Combine(folder, "pointers.ant"), true);
			NoteSettings.Initialize(root);

			using (MainFrame frame = new MainFrame())
			{
				NoteExplorer explorer = Ui.ShowExplorer(frame);
				TreeView tree = Ui.Find<TreeView>(Ui.Find<FileTree>(explorer));
				FileList files = Ui.Find<FileList>(explorer);
				ListView list = Ui.Find<ListView>(files);
				Assert.True(Ui.PumpUntil(delegate { return Item(list, "C++") != null; }, 10000));

				// Opened from the list: the list shows what the folder holds, and the tree selects it.
				Item(list, "C++").Selected = true;
				files.ExecuteCommand(new OpenItemCommand());
				Assert.True(Ui.PumpUntil(delegate { return Item(list, "loops.txt") != null; }, 10000));
				Assert.True(Ui.PumpUntil(delegate { return tree.SelectedNode != null && tree.SelectedNode.Text == "C++"; }, 10000));

				// The note in it opens from its file.
				Item(list, "pointers.ant").Selected = true;
				files.ExecuteCommand(new OpenItemCommand());
				Assert.True(Ui.PumpUntil(delegate { return frame.Browser.NavTarget is NotePage; }, 10000));
				Assert.True(File.Exists(((NotePage)frame.Browser.NavTarget).FileFullPath));
				frame.Close();
			}
		}

		private static List<FileList> FileLists(Control root)
		{
			List<FileList> found = new List<FileList>();
			foreach (Control child in root.Controls)
			{
				if (child is FileList) found.Add((FileList)child);
				found.AddRange(FileLists(child));
			}
			return found;
		}

		[Fact]
		public void RenameCutShortByARefreshAndClosedPagesLeaveNoFileListBehind()
		{
			string root = Ui.TempFolder("Notes");
			File.WriteAllText(Path.Combine(root, "plan.txt"), "week plan");
			NoteSettings.Initialize(root);
			using (LoopErrors errors = new LoopErrors())
			using (MainFrame frame = new MainFrame())
			{
				FileList files = Ui.Find<FileList>(Ui.ShowExplorer(frame));
				ListView list = Ui.Find<ListView>(files);
				Assert.True(Ui.PumpUntil(delegate { return Item(list, "plan.txt") != null; }, 10000));

				// A rename is open when a change in the folder brings the list's refresh due
				// (the watcher restarts its timer); the edit ends as the focus leaves it, and
				// the refresh cancels it.
				Item(list, "plan.txt").Selected = true;
				files.ExecuteCommand(new RenameCommand());
				Ui.Pump(100);
				System.Windows.Forms.Timer refresh = (System.Windows.Forms.Timer)typeof(FileList).GetField("fRefreshTimer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(files);
				refresh.Start();
				Thread.Sleep(700);
				Ui.Answering(delegate { return DialogResult.OK; }, delegate
				{
					list.Focus();
					Ui.Pump(300);
				});
				Assert.Null(errors.Thrown);
				Assert.True(File.Exists(Path.Combine(root, "plan.txt")));
				Assert.NotNull(Item(list, "plan.txt"));

				// Split view replaces the page, closing the window closes the split: each
				// file list goes with its page.
				List<FileList> lists = FileLists(frame);
				frame.Browser.Navigate(SplitNavTarget.CreateUriFromTwo(NoteSettings.CreateNoteExplorerUri(string.Empty), NoteSettings.CreateNoteExplorerUri(string.Empty)));
				Assert.True(Ui.PumpUntil(delegate { return frame.Browser.NavTarget is SplitNavTarget; }, 10000));
				Assert.True(files.IsDisposed);
				lists.AddRange(FileLists(frame));
				Assert.Equal(3, lists.Count);
				frame.Close();
				Assert.True(lists.TrueForAll(delegate(FileList each) { return each.IsDisposed; }));
			}
		}
	}
}
