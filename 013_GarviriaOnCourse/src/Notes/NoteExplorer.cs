/*
 * Hosts a note explorer made of a folder tree and a file list inside a split navigation target,
 * with a toolbar for new folder, new note, delete and rename. Navigation, state, find, refresh and
 * command calls are all forwarded to the split target. After each Navigate the control re-reads
 * which tree and list the split holds and rewires their selection, double-click and delete events.
 * Selecting a tree node or double-clicking a list item goes through one handler that opens a
 * folder in the list, a .ant file as a note, or any other file as media through the host. The idle
 * handler that enables rename and delete is attached in Initialize and removed on dispose.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Garviria.OnCourse.Dialogs;
using Garviria.OnCourse.Properties;

namespace Garviria.OnCourse.Notes
{
	/// <summary>
	/// Summary description for NoteExplorer.
	/// </summary>
	public class NoteExplorer : System.Windows.Forms.UserControl, INavTarget, ICommandTarget
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Tree currently held in the split's first panel, or null; reassigned on every Navigate.
		/// </summary>
		private FileTree fTree = null;
		/// <summary>
		/// List currently held in the split's second panel, or null; reassigned on every Navigate.
		/// </summary>
		private FileList fList = null;
		/// <summary>
		/// Set by Initialize; folder, note and media opening all go through it, so those handlers
		/// need Initialize to have run first.
		/// </summary>
		private INavHost fHost = null;

		private SplitNavTarget fSplitNavTarget;
		private System.Windows.Forms.ToolStripContainer fToolContainer;
		private System.Windows.Forms.ToolStrip fTools;
		private System.Windows.Forms.ToolStripButton fNewFolder;
		private System.Windows.Forms.ToolStripButton fNewNote;
		private ToolStripButton fDelete;
		private ToolStripButton fRename;
		#region Construction

		public NoteExplorer ()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Runs after InitializeComponent so the controls it localizes already exist.
			I18N.LocalizeControl(this);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (disposing && components != null) 
				components.Dispose();
			
			// Detaches the idle handler; otherwise the static Application.Idle event would keep
			// this control referenced and keep setting its buttons after disposal.
			PerformDispose(disposing);
			base.Dispose(disposing);
		}

		#endregion

		#region Main Implementation

		private void PerformDispose (bool disposing)
		{
			Application.Idle -= new EventHandler(Application_Idle);
		}

		protected SplitNavTarget SplitNavTarget
		{
			get { return fSplitNavTarget; }
		}

		/// <summary>
		/// Empty until a Navigate has placed a FileTree in the split's first panel.
		/// </summary>
		public string CurrentSubFolder
		{
			get
			{
				if (fTree != null)
				{
					return fTree.SelectedRelativePath;
				}

				return string.Empty;
			}
		}

		#endregion

		#region INavTarget Members
		public virtual Image Image
		{
			get 
			{
				return Resources.folder_document;
			}
		}

		public virtual string Title
		{
			get
			{
				// Prefers the second panel's title when it is non-empty, so the tab follows the
				// folder or file being shown.
				if (fSplitNavTarget.Target2 != null && fSplitNavTarget.Target2.Title != null && fSplitNavTarget.Target2.Title.Length > 0)
					return fSplitNavTarget.Target2.Title;

				return NoteSettings.ExplorerTitle;
			}
		}

		public virtual void Initialize (INavHost navHost)
		{
			fHost = navHost;
			fSplitNavTarget.Initialize(navHost);
			// Restores the saved tree visibility and splitter position, keeping the designer
			// values when nothing is stored; CanNavigateAway writes the same keys back.
			fSplitNavTarget.Panel1Hidden = UserSettings.ReadBool("NoteExplorer", "TreeHidden", fSplitNavTarget.Panel1Hidden);
			fSplitNavTarget.SplitterVisibleDistance = UserSettings.ReadInt32("NoteExplorer", "SplitterLocation", fSplitNavTarget.SplitterVisibleDistance);
			Application.Idle += new EventHandler(Application_Idle);
		}

		public virtual bool CanNavigateAway ()
		{
			// Saved before the split target is asked, so the layout is stored even if it refuses
			// to navigate away.
			UserSettings.Write("NoteExplorer", "SplitterLocation", fSplitNavTarget.SplitterVisibleDistance);
			UserSettings.Write("NoteExplorer", "TreeHidden", fSplitNavTarget.Panel1Hidden);
			return fSplitNavTarget.CanNavigateAway();
		}

		public virtual void Navigate (Uri uri, NavigationArgs args)
		{
			// Only URIs whose user-info names this type are decoded here; all others go straight
			// to the split target.
			if (uri.UserInfo == GetType().FullName)
			{
				if (uri.PathAndQuery != null)
				{
					string relativePath = uri.PathAndQuery;
					string notePath, filePath, rootPath;
					// For example, a path of "/Biology/Cells/" becomes "Biology/Cells" after
					// trimming and unescaping.
					notePath = Uri.UnescapeDataString(relativePath.Trim('/', '\\'));


					// look for special 'both/' indicator used to setup 
					// viability for embedded scripts.
					if (notePath.StartsWith("both/"))
					{	
						// The both/ form is what LocationUri produces when tree and list are not
						// both present; the unescaped remainder is passed on as a URI.
						fSplitNavTarget.Navigate(new Uri(Uri.UnescapeDataString(uri.PathAndQuery.Substring(1)).Substring("both/".Length)), args);
					}
					else
					{
						// legacy path where Navigate is used with either a folder or
						// note path that specifies where to start up the NoteExplorer.
						filePath = notePath.Replace('/', '\\').Trim('\\');
						// A path that is not an existing folder under the notes root, such as a
						// note file, falls back to the root so the list opens at the top.
						rootPath = Path.Combine(NoteSettings.RootFilePath, filePath);
						if (!Directory.Exists(rootPath))
							filePath = string.Empty;

						// The tree always loads at the root into the first panel (_xa) and the
						// list loads the chosen folder into the second (_xb), each carrying the
						// caller's flags, state, post data and headers.
						fSplitNavTarget.Navigate(FileTree.CreateTreeUri(""), new NavigationArgs("_xa", args.Flags, args.State, args.PostData, args.Headers));
						fSplitNavTarget.Navigate(FileList.CreateListUri(filePath), new NavigationArgs("_xb", args.Flags, args.State, args.PostData, args.Headers));
					}
				}
				else
				{
					// if PathAndQuery was empty, then assume we're being initialized
					// from restore-state and just push this thru to the split-target
					// without making any notes/assumptions about it.
					fSplitNavTarget.Navigate(uri, args);
				}
			}
			else
				fSplitNavTarget.Navigate(uri, args);

			// Unhook the previous tree before re-reading the split's targets, so a tree that stays
			// in place is not subscribed twice and a replaced one stops calling back.
			if (fTree != null)
			{
				fTree.NodeSelected -= new PathEventHandler(Tree_NodeSelected);
				fTree = null;
			}

			if (fSplitNavTarget.Target1 is FileTree)
			{
				fTree = fSplitNavTarget.Target1 as FileTree;
				fTree.NodeSelected+= new PathEventHandler(Tree_NodeSelected);
			}

			if (fList != null)
			{
				fList.ItemDoubleClicked -= new PathHandledEventHandler(List_ItemDoubleClicked);
				fList.ItemsDeleted -= new EventHandler(List_ItemsDeleted);
				fList = null;
			}

			if (fSplitNavTarget.Target2 is FileList)
			{
				fList = fSplitNavTarget.Target2 as FileList;
				fList.ItemDoubleClicked += new PathHandledEventHandler(List_ItemDoubleClicked);
				fList.ItemsDeleted += new EventHandler(List_ItemsDeleted);
			}

			// Keeps the tree selection on the folder the list shows.
			if (fTree != null && fList != null)
				fTree.SelectRelativePath(fList.LocationUri.AbsolutePath);
		}

		/// <summary>
		/// After the list deletes items both views reload, then the tree reselects the list's
		/// folder because the reload can change the tree's nodes.
		/// </summary>
		private void List_ItemsDeleted(object sender, EventArgs e)
		{
			fList.PerformRefresh();
			fTree.PerformRefresh();
			fTree.SelectRelativePath(fList.LocationUri.AbsolutePath);
		}

		public virtual string Find(string targetName)
		{
			return fSplitNavTarget.Find(targetName);
		}

		public virtual object GetState ()
		{
			return fSplitNavTarget.GetState();
		}

		public virtual Uri LocationUri
		{
			get
			{
				// With both views present the URI records only the list's folder, which Navigate's
				// legacy branch rebuilds; otherwise the split's own location is wrapped in a both/
				// path for Navigate to unwrap.
				if (fList != null && fTree != null)
					return NoteSettings.CreateNoteExplorerUri(fList.LocationUri.AbsolutePath);

				return new UriBuilder(
					TabbedBrowser.CreateUriFromType(GetType())) {
						Path = Uri.EscapeDataString("both/" + fSplitNavTarget.LocationUri.ToString()) 
					}.Uri;
			}
		}

		public virtual void PerformRefresh ()
		{
			fSplitNavTarget.PerformRefresh();
		}
		
		#endregion

		#region ICommandTarget Members

		public virtual void ExecuteCommand (Command command)
		{
			fSplitNavTarget.ExecuteCommand(command);
		}

		public virtual bool GetCommandStatus (Command command)
		{
			return fSplitNavTarget.GetCommandStatus(command);
		}

		#endregion
	
		#region Event Handlers

		private void Tree_NodeSelected(object sender, PathEventArgs e)
		{
			// Tree selection reuses the double-click handling, so choosing a folder node opens it
			// in the list.
			List_ItemDoubleClicked(sender, new PathHandledEventArgs(fHost, e.FullPath, e.RelativePath));
		}

		private void List_ItemDoubleClicked(object sender, PathHandledEventArgs e)
		{
			// A folder opens in the list, a .ant file opens as a note, and any other existing file
			// opens through its media URL; a path that no longer exists opens nothing.
			if (Directory.Exists(e.FullPath))
			{
				UriBuilder builder = new UriBuilder(FileList.CreateListUri(""));
				builder.Path = e.RelativePath;
				// The _xb target name loads the folder into the split's second panel.
				fHost.Navigate(builder.Uri, new NavigationArgs("_xb"));
			}
			else if (File.Exists(e.FullPath))
			{
				// The extension is lower-cased first, so "Lecture.ANT" gives ".ant" and opens as a
				// note.
				if (Path.GetExtension(e.FullPath).ToLowerInvariant() == ".ant")
				{
					UriBuilder builder = new UriBuilder(NoteSettings.CreateNoteUri(e.RelativePath));
					builder.Path = e.RelativePath;
					fHost.Navigate(builder.Uri, NavigationArgs.Empty);
				}
				else
				{
					string url = MediaHandler.GetMediaFileUrl(e.FullPath);
					fHost.Navigate(new Uri(url),NavigationArgs.Empty);
				}
			}

			// Marked handled in every case, including when the path no longer exists.
			e.Handled = true;
		}

		#endregion

		/// <summary>
		/// Replaces invalid file-name characters with '_', then appends " 2", " 3" and so on until
		/// no folder or file has the name; with "Notes" taken the result ends in "Notes 2". Returns
		/// a full path that is not created here.
		/// </summary>
		internal static string GetUniqueName(string directory, string desired, string extension)
		{
			foreach (char c in Path.GetInvalidFileNameChars())
				desired = desired.Replace(c, '_');

			string path = Path.Combine(directory, desired + extension);

			int i = 1;
			while (Directory.Exists(path) || File.Exists(path))
				path = Path.Combine(directory, 
					string.Format(CultureInfo.InvariantCulture, 
					"{0} {1}{2}", desired, ++i, extension));

			return path;
		}

		private void NewFolder_Click(object sender, EventArgs e)
		{
			// Does nothing unless the tree's selected node is an existing folder.
			if (Directory.Exists(fTree.SelectedFullPath))
			{
				string name = Resources.NewFolder;
				using (RenameDialog dlg = new RenameDialog())
				{
					dlg.Text = Resources.NewFolder;
					dlg.Value = name;

					if (DialogResult.OK == dlg.ShowDialog(this))
					{
						name = dlg.Value;

						string uniquePath = GetUniqueName(fTree.SelectedFullPath, name, "");
						try
						{
							Directory.CreateDirectory(uniquePath);
						}
						catch (PathTooLongException)
						{
							MessageBox.Show(this, Resources.PathTooLongErrorText,
								Resources.PathTooLongErrorCaption,
								MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							return;
						}
						// The tree reloads first so the new folder has a node before the list is
						// sent to it.
						fTree.PerformRefresh();

						// Removes the notes root prefix to get the relative path used in list
						// URIs; this relies on the selected folder lying under the root.
						string relativePath = uniquePath.Substring(NoteSettings.RootFilePath.Length);
						List_ItemDoubleClicked(this,
							new PathHandledEventArgs(fHost, uniquePath, relativePath));
					}
				}
			}
		}

		private void NewNote_Click(object sender, EventArgs e)
		{
			if (Directory.Exists(fTree.SelectedFullPath))
			{
				// Opens a new note addressed by the selected folder's path relative to the notes
				// root.
				string path = fTree.SelectedFullPath.Substring(NoteSettings.RootFilePath.Length);
				fHost.Navigate(NoteSettings.CreateNoteUri(path), NavigationArgs.Empty);
			}
		}

		private void Delete_Click(object sender, EventArgs e)
		{
			// Delete and rename go through ExecuteCommand to the split target, which decides what
			// they act on.
			ExecuteCommand(new DeleteCommand());
		}

		private void Rename_Click(object sender, EventArgs e)
		{
			ExecuteCommand(new RenameCommand());
		}

		private void Application_Idle(object sender, EventArgs e)
		{
			// Polled on every idle pass so the buttons follow the split target's current command
			// status.
			fRename.Enabled = GetCommandStatus(new RenameCommand());
			fDelete.Enabled = GetCommandStatus(new DeleteCommand());
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Garviria.OnCourse.Notes.NoteExplorer));
			this.fSplitNavTarget = new Garviria.OnCourse.SplitNavTarget();
			this.fToolContainer = new System.Windows.Forms.ToolStripContainer();
			this.fTools = new System.Windows.Forms.ToolStrip();
			this.fNewFolder = new System.Windows.Forms.ToolStripButton();
			this.fNewNote = new System.Windows.Forms.ToolStripButton();
			this.fDelete = new System.Windows.Forms.ToolStripButton();
			this.fRename = new System.Windows.Forms.ToolStripButton();
			this.fSplitNavTarget.SuspendLayout();
			this.fToolContainer.ContentPanel.SuspendLayout();
			this.fToolContainer.TopToolStripPanel.SuspendLayout();
			this.fToolContainer.SuspendLayout();
			this.fTools.SuspendLayout();
			this.SuspendLayout();
			// 
			// fSplitNavTarget
			// 
			this.fSplitNavTarget.ClickHideButtonColor = System.Drawing.SystemColors.ControlDark;
			resources.ApplyResources(this.fSplitNavTarget, "fSplitNavTarget");
			this.fSplitNavTarget.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.fSplitNavTarget.Name = "fSplitNavTarget";
			// 
			// fSplitNavTarget.Panel1
			// 
			resources.ApplyResources(this.fSplitNavTarget.Panel1, "fSplitNavTarget.Panel1");
			this.fSplitNavTarget.Panel1.AccessibleRole = System.Windows.Forms.AccessibleRole.Pane;
			// 
			// fSplitNavTarget.Panel2
			// 
			resources.ApplyResources(this.fSplitNavTarget.Panel2, "fSplitNavTarget.Panel2");
			this.fSplitNavTarget.Panel2.AccessibleRole = System.Windows.Forms.AccessibleRole.Pane;
			this.fSplitNavTarget.SplitterVisibleDistance = 242;
			this.fSplitNavTarget.TabStop = false;
			// 
			// fToolContainer
			// 
			this.fToolContainer.BottomToolStripPanelVisible = false;
			// 
			// fToolContainer.ContentPanel
			// 
			resources.ApplyResources(this.fToolContainer.ContentPanel, "fToolContainer.ContentPanel");
			this.fToolContainer.ContentPanel.Controls.Add(this.fSplitNavTarget);
			resources.ApplyResources(this.fToolContainer, "fToolContainer");
			this.fToolContainer.LeftToolStripPanelVisible = false;
			this.fToolContainer.Name = "fToolContainer";
			this.fToolContainer.RightToolStripPanelVisible = false;
			// 
			// fToolContainer.TopToolStripPanel
			// 
			this.fToolContainer.TopToolStripPanel.Controls.Add(this.fTools);
			// 
			// fTools
			// 
			resources.ApplyResources(this.fTools, "fTools");
			this.fTools.AccessibleRole = System.Windows.Forms.AccessibleRole.ToolBar;
			this.fTools.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.fTools.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fNewFolder,
            this.fNewNote,
            this.fDelete,
            this.fRename});
			this.fTools.Name = "fTools";
			this.fTools.Stretch = true;
			// 
			// fNewFolder
			// 
			resources.ApplyResources(this.fNewFolder, "fNewFolder");
			this.fNewFolder.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.fNewFolder.Image = global::Garviria.OnCourse.Properties.Resources.folder_add;
			this.fNewFolder.Name = "fNewFolder";
			this.fNewFolder.Click += new System.EventHandler(this.NewFolder_Click);
			// 
			// fNewNote
			// 
			resources.ApplyResources(this.fNewNote, "fNewNote");
			this.fNewNote.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.fNewNote.Image = global::Garviria.OnCourse.Properties.Resources.document_add;
			this.fNewNote.Name = "fNewNote";
			this.fNewNote.Click += new System.EventHandler(this.NewNote_Click);
			// 
			// fDelete
			// 
			resources.ApplyResources(this.fDelete, "fDelete");
			this.fDelete.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.fDelete.Image = global::Garviria.OnCourse.Properties.Resources.delete2;
			this.fDelete.Name = "fDelete";
			this.fDelete.Click += new System.EventHandler(this.Delete_Click);
			// 
			// fRename
			// 
			resources.ApplyResources(this.fRename, "fRename");
			this.fRename.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.fRename.Image = global::Garviria.OnCourse.Properties.Resources.document_refresh;
			this.fRename.Name = "fRename";
			this.fRename.Click += new System.EventHandler(this.Rename_Click);
			// 
			// NoteExplorer
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.fToolContainer);
			this.Name = "NoteExplorer";
			this.fSplitNavTarget.ResumeLayout(false);
			this.fToolContainer.ContentPanel.ResumeLayout(false);
			this.fToolContainer.TopToolStripPanel.ResumeLayout(false);
			this.fToolContainer.TopToolStripPanel.PerformLayout();
			this.fToolContainer.ResumeLayout(false);
			this.fToolContainer.PerformLayout();
			this.fTools.ResumeLayout(false);
			this.fTools.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
