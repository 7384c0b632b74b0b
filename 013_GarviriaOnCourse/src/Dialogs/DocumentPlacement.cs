/*
 * Lists the printed note files from a PrintedDocumentList and lets the user move, rename, recycle,
 * open, locate and preview them, refreshing rows whenever the list raises Changed. Each row holds
 * three texts: the name without extension, a display folder where the root path is replaced by
 * NoteSettings.sRootFileLabel, and the full path. Actions read and update the full path. Files
 * outside NoteSettings.RootFilePath are never listed. Items opened in the browser are tracked in
 * fOpened, and CheckOpened must allow them before they are moved, renamed or recycled. OK clears
 * the document list; Cancel leaves it as it was.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Garviria.OnCourse.Notes;
using Garviria.OnCourse.Ink;
using System.Collections.Generic;
using Garviria.OnCourse.Properties;

namespace Garviria.OnCourse.Dialogs
{
	public class DocumentPlacement : Form
	{
		/// <summary>
		/// Shared by every Preview click and reused while it stays open; Preview_Closed sets it
		/// back to null, so the next preview creates a new window.
		/// </summary>
		private DocumentPreview fPreviewDlg = null;
		private TabbedBrowser fBrowser = null;
		private PrintedDocumentList fDocumentList = null;
		private ListView fList;
		private Button fCancel;
		private Button fOK;
		private ColumnHeader fDocument;
		private ColumnHeader fFolder;
		private ToolStrip toolStrip1;
		private ToolStripButton fMove;
		private ToolStripButton fRename;
		private ToolStripButton fDelete;
		private ToolStripButton fOpen;
		private ToolStripButton fPreview;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripButton fOpenFolder;
		private ToolStripSeparator toolStripSeparator2;
		/// <summary>
		/// Rows opened in the browser during this dialog; every path that removes a row from fList
		/// also removes it here.
		/// </summary>
		private List<ListViewItem> fOpened = new List<ListViewItem>();
		private TableLayoutPanel tableLayoutPanel1;
		private IContainer components = null;
	
		public DocumentPlacement()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			I18N.LocalizeControl(this);
			UpdateButtons();
		}

		/// <summary>
		/// Safe to call repeatedly or with no list, because removing a handler that was never added
		/// has no effect.
		/// </summary>
		private void UnhookDocumentList()
		{
			if (fDocumentList != null)
			{
				fDocumentList.Changed -= new EventHandler(DocumentList_Changed);
			}
		}

		public TabbedBrowser TabbedBrowser
		{
			get
			{
				return fBrowser;
			}
			set
			{
				fBrowser = value;
			}
		}

		public PrintedDocumentList DocumentList
		{
			get
			{
				return fDocumentList;
			}
			set
			{
				// Detaches from the old list first, so replacing the list never leaves this form
				// subscribed twice; assigning null only detaches.
				UnhookDocumentList();

				fDocumentList = value;

				if (fDocumentList != null)
				{
					fDocumentList.Changed += new EventHandler(DocumentList_Changed);
				}
			}
		}

		/// <summary>
		/// Merges rather than rebuilds: paths not yet shown are appended, then rows whose file is
		/// gone are dropped, so selection and fOpened survive for unchanged rows.
		/// </summary>
		private void DocumentList_Changed(object sender, EventArgs e)
		{
			string[] documentPaths = fDocumentList.GetDocuments();

			foreach (string documentPath in documentPaths)
			{
				string fileName = documentPath;
				bool find = false;

				foreach (ListViewItem item in fList.Items)
				{
					// Matching uses the exact, case-sensitive full path held in the third
					// sub-item.
					if (item.SubItems[2].Text == fileName)
					{
						find = true;
						break;
					}
				}

				if (!find)
				{
					string fileFolder = System.IO.Path.GetDirectoryName(fileName);
					string fileText = Path.GetFileNameWithoutExtension(fileName);

					if (!fileFolder.ToLowerInvariant().StartsWith(NoteSettings.RootFilePath.ToLowerInvariant()))
					{
						continue;	// skip
					}

					// For example, root C:\Notes and folder C:\Notes\Math\Week1 give Math\Week1,
					// which is then joined under the root label; a file directly in the root
					// leaves an empty string, so the label alone is shown.
					fileFolder = fileFolder.Substring(NoteSettings.RootFilePath.Length).Trim('/', '\\');
					fileFolder = Path.Combine(NoteSettings.sRootFileLabel, fileFolder);

					fList.Items.Add(new ListViewItem(new string[] { fileText, fileFolder, fileName }));
				}
			}

			// This second pass also covers files moved or deleted outside this dialog; removal is
			// deferred to a separate list because fList.Items cannot change while it is being
			// enumerated.
			List<ListViewItem> removes = new List<ListViewItem>();

			foreach (ListViewItem item in fList.Items)
			{
				string fileName = item.SubItems[2].Text;

				if (!File.Exists(fileName))
				{
					removes.Add(item);
				}
			}

			foreach (ListViewItem item in removes)
			{
				fOpened.Remove(item);
				fList.Items.Remove(item);
			}
		}

		/// <summary>
		/// Clearing first also discards the item that InitializeComponent loads from resources, so
		/// only real documents remain.
		/// </summary>
		private void LoadDocuments()
		{
			fList.Items.Clear();

			if (fDocumentList != null)
			{
				string[] documentPaths = fDocumentList.GetDocuments();

				for (int i = 0; i < documentPaths.Length; i++)
				{
					string fileName = documentPaths[i];
					string fileFolder = System.IO.Path.GetDirectoryName(fileName);

					if (!fileFolder.ToLowerInvariant().StartsWith(NoteSettings.RootFilePath.ToLowerInvariant()))
					{
						continue;	// skip
					}
					else
					{
						fileFolder = fileFolder.Substring(NoteSettings.RootFilePath.Length).Trim('/', '\\');
						fileFolder = Path.Combine(NoteSettings.sRootFileLabel, fileFolder);

						fList.Items.Add(new ListViewItem(new string[] { Path.GetFileNameWithoutExtension(fileName), fileFolder, fileName }));
					}
				}
			}
		}

		/// <summary>
		/// Every action works on the selection, so with nothing selected all toolbar buttons are
		/// disabled; selection changes call this again.
		/// </summary>
		private void UpdateButtons()
		{
			bool hasDoc = (fList.SelectedItems.Count > 0);

			fMove.Enabled = hasDoc;
			fRename.Enabled = hasDoc;
			fDelete.Enabled = hasDoc;
			fOpen.Enabled = hasDoc;
			fOpenFolder.Enabled = hasDoc;
			fPreview.Enabled = hasDoc;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			LoadDocuments();

			if (fList.Items.Count > 0)
			{
				// Selecting a row raises SelectedIndexChanged, which enables the toolbar.
				fList.Items[0].Selected = true;
			}
		}

		private void ClosePreview()
		{
			if (fPreviewDlg != null)
			{
				fPreviewDlg.Close();
			}
		}

		private void Move_Click(object sender, EventArgs e)
		{
			if (fList.SelectedItems.Count > 0)
			{
				List<ListViewItem> items = new List<ListViewItem>();

				foreach (ListViewItem item in fList.SelectedItems)
				{
					items.Add(item);
				}

				// Stops the whole move if any selected item is opened in the browser and its file
				// cannot be written.
				if (!CheckOpened(items))
				{
					return;
				}

				ChooseFolder folder = new ChooseFolder();

				try
				{
					folder.RootFolder = NoteSettings.RootFilePath;
					folder.SelectedPath = Path.GetDirectoryName(fList.SelectedItems[0].SubItems[2].Text);

					if (fList.SelectedItems.Count > 1)
					{
						folder.Instructions = String.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.MovePrintDescriptionMultiple, fList.SelectedItems.Count);
					}
					else
					{
						folder.Instructions = String.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.MovePrintDescriptionSingle, Path.GetFileName(fList.SelectedItems[0].SubItems[2].Text));
					}

					if (DialogResult.OK == folder.ShowDialog(this))
					{
						string fileFolder = folder.SelectedPath;

						// A folder outside the root is ignored without any message, and no file is
						// moved.
						if (fileFolder.ToLowerInvariant().StartsWith(NoteSettings.RootFilePath.ToLowerInvariant()))
						{
							fileFolder = fileFolder.Substring(NoteSettings.RootFilePath.Length).Trim('/', '\\');
							fileFolder = Path.Combine(NoteSettings.sRootFileLabel, fileFolder);

							// Closes the preview so it does not keep showing a document whose file
							// is about to move.
							ClosePreview();

							List<ListViewItem> moves = new List<ListViewItem>();

							foreach (ListViewItem item in fList.SelectedItems)
							{
								moves.Add(item);
							}

							foreach (ListViewItem item in moves)
							{
								string oldPath = item.SubItems[2].Text;
								string newPath = Path.Combine(folder.SelectedPath, Path.GetFileName(oldPath));

								// A failed move leaves that row unchanged; the remaining items are
								// still attempted.
								if (DataFile.MoveFileOrFolder(oldPath, newPath))
								{
									item.SubItems[1].Text = fileFolder;
									item.SubItems[2].Text = newPath;
								}
							}
						}
					}
				}
				finally
				{
					if (folder != null)
						((IDisposable)folder).Dispose();
				}
			}
		}

		private void Rename_Click(object sender, EventArgs e)
		{
			fList.Focus();

			if (fList.SelectedItems.Count > 0)
			{
				List<ListViewItem> items = new List<ListViewItem>();
				items.Add(fList.SelectedItems[0]);

				if (!CheckOpened(items))
				{
					return;
				}

				// Only the first selected row is edited; the rename itself happens in
				// List_AfterLabelEdit.
				fList.SelectedItems[0].BeginEdit();
			}
		}

		private void Delete_Click(object sender, EventArgs e)
		{
			ClosePreview();

			bool bOK = false;

			List<ListViewItem> items = new List<ListViewItem>();

			foreach (ListViewItem item in fList.SelectedItems)
			{
				items.Add(item);
			}

			if (!CheckOpened(items))
			{
				return;
			}

			// Several items are confirmed by count, and a single item by its displayed name; with
			// no selection bOK stays false and nothing is recycled.
			if (fList.SelectedItems.Count > 1)
			{
				bOK = ConfirmDelete.Confirm(this, fList.SelectedItems.Count);
			}
			else if (fList.SelectedItems.Count == 1)
			{
				bOK = ConfirmDelete.Confirm(this, fList.SelectedItems[0].Text);
			}

			if (bOK)
			{
				// A snapshot is needed because removing rows from fList changes SelectedItems
				// while it would be enumerated.
				List<ListViewItem> selectedItems = new List<ListViewItem>();

				foreach (ListViewItem item in fList.SelectedItems)
				{
					selectedItems.Add(item);
				}

				foreach (ListViewItem item in selectedItems)
				{
					string fileName = item.SubItems[2].Text;

					if (DataFile.RecycleFileOrFolder(fileName))
					{
						fOpened.Remove(item);
						fList.Items.Remove(item);
					}
				}

				// Reselects the first row, so the toolbar stays enabled while rows remain.
				if (fList.Items.Count > 0)
				{
					fList.Items[0].Selected = true;
				}
			}
		}

		/// <summary>
		/// Returns false and shows a message for the first opened item whose file cannot be opened
		/// for writing; items that were never opened always pass.
		/// </summary>
		private bool CheckOpened(List<ListViewItem> items)
		{
			foreach (ListViewItem item in items)
			{
				if (fOpened.Contains(item))
				{
					bool canWrite = false;

					try
					{
						// A missing file, or any exception while opening it, leaves canWrite
						// false, so the action is blocked.
						if (File.Exists(item.SubItems[2].Text))
						{
							using (FileStream fs = File.OpenWrite(item.SubItems[2].Text))
							{
								canWrite = fs.CanWrite;
							}
						}
					}
					catch
					{
					}

					if (!canWrite)
					{
						MessageBox.Show(this, Resources.NoteOpenedText, Resources.NoteOpenedCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, 0);
						return false;
					}
				}
			}

			return true;
		}

		private void Open_Click(object sender, EventArgs e)
		{
			if (fBrowser != null && fList.SelectedItems.Count > 0)
			{
				ListViewItem item = fList.SelectedItems[0];
				// Strips the root prefix by length and trims separators, giving a path relative to
				// the root for the note URI.
				string filePath = item.SubItems[2].Text.Substring(NoteSettings.RootFilePath.Length).Trim('/', '\\');

				filePath = System.IO.Path.GetDirectoryName(filePath);
				// The file name is rebuilt from the displayed name plus .ant, not taken from the
				// stored path.
				filePath = System.IO.Path.Combine(filePath, item.Text + ".ant");

				fBrowser.Navigate(NoteSettings.CreateNoteUri(filePath));

				// Recording the row makes later move, rename and delete actions check write access
				// through CheckOpened.
				if (!fOpened.Contains(item))
				{
					fOpened.Add(item);
				}
			}
		}

		private void OpenFolder_Click(object sender, EventArgs e)
		{
			if (fBrowser != null && fList.SelectedItems.Count > 0)
			{
				ListViewItem item = fList.SelectedItems[0];
				string filePath = item.SubItems[2].Text.Substring(NoteSettings.RootFilePath.Length).Trim('/', '\\');

				filePath = System.IO.Path.GetDirectoryName(filePath);

				// Navigates to the containing folder only; the row is not added to fOpened.
				fBrowser.Navigate(NoteSettings.CreateNoteExplorerUri(filePath));
			}
		}

		private void Preview_Click(object sender, EventArgs e)
		{
			if (fList.SelectedItems.Count > 0)
			{
				string fileName = fList.SelectedItems[0].SubItems[2].Text;

				if (!File.Exists(fileName))
				{
					return;
				}

				Document doc = new Document();

				doc.Load(fileName);

				if (fPreviewDlg != null)
				{
					fPreviewDlg.Document = doc;
					fPreviewDlg.Text = Path.GetFileNameWithoutExtension(fileName);
					fPreviewDlg.BringToFront();
				}
				else
				{
					fPreviewDlg = new DocumentPreview();

					fPreviewDlg.Document = doc;
					fPreviewDlg.Text = Path.GetFileNameWithoutExtension(fileName);

					// On first use the preview is placed at this dialog's right edge and top, with
					// the preview's own size, unless saved values exist.
					Point pt = new Point(UserSettings.ReadInt32("Notes", "PlacementPreviewX", this.Right),
										 UserSettings.ReadInt32("Notes", "PlacementPreviewY", this.Top));

					fPreviewDlg.Location = pt;

					Size sz = new Size(UserSettings.ReadInt32("Notes", "PlacementPreviewWidth", fPreviewDlg.Width),
									   UserSettings.ReadInt32("Notes", "PlacementPreviewHeight", fPreviewDlg.Height));

					fPreviewDlg.Size = sz;
					fPreviewDlg.Show(this);
					// The handler saves the geometry on close, so the next preview opens where
					// this one was left.
					fPreviewDlg.Closed += new EventHandler(Preview_Closed);
				}
			}
		}

		private void Preview_Closed(object sender, EventArgs e)
		{
			// Ignores Closed events from any window other than the current preview.
			if (sender != null && sender == fPreviewDlg)
			{
				DocumentPreview dlg = sender as DocumentPreview;

				UserSettings.Write("Notes", "PlacementPreviewX", dlg.Left);
				UserSettings.Write("Notes", "PlacementPreviewY", dlg.Top);
				UserSettings.Write("Notes", "PlacementPreviewWidth", dlg.Width);
				UserSettings.Write("Notes", "PlacementPreviewHeight", dlg.Height);

				dlg.Dispose();
				fPreviewDlg = null;
			}
		}

		private void List_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateButtons();
		}

		private void OK_Click(object sender, EventArgs e)
		{
			if (fDocumentList != null)
			{
				// Unhooks first, so a Changed event raised by ClearDocuments no longer reaches
				// DocumentList_Changed on this form.
				UnhookDocumentList();

				fDocumentList.ClearDocuments();
			}

			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void Cancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		private void List_AfterLabelEdit(object sender, LabelEditEventArgs e)
		{
			// A null label means the edit was abandoned or left unchanged; an empty label is
			// rejected too.
			if (e.Label == null || e.Label.Length == 0)
			{
				e.CancelEdit = true;
			}

			if (!e.CancelEdit)	// check file name
			{
				if (-1 != e.Label.IndexOfAny(Path.GetInvalidFileNameChars()))
				{
					e.CancelEdit = true;
        
					MessageBox.Show(Resources.IllegalFileCharactersText, Resources.IllegalFileCharactersCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1, 0);
				}
			}

			if (!e.CancelEdit)
			{
				ClosePreview();

				// e.Item is the row index, and the new file keeps the original folder with the
				// .ant extension added.
				ListViewItem item = fList.Items[e.Item];
				string oldPath = item.SubItems[2].Text;
				string newPath = Path.Combine(Path.GetDirectoryName(oldPath), e.Label + ".ant");

				if (DataFile.MoveFileOrFolder(oldPath, newPath))
				{
					item.Text = e.Label;
					item.SubItems[2].Text = newPath;
				}

				// Always cancels the ListView's own label update, so the row text changes only
				// when the file was actually renamed above.
				e.CancelEdit = true;
			}
		}

		private void List_KeyDown(object sender, KeyEventArgs e)
		{
			if (!e.Handled)
			{
				switch (e.KeyData)
				{
					case Keys.F2:
						Rename_Click(this, EventArgs.Empty);
						e.Handled = true;
						break;
					case Keys.Delete:
					// Delete and Shift+Delete behave the same and both go through the confirmation
					// in Delete_Click.
					case Keys.Shift | Keys.Delete:
						Delete_Click(this, EventArgs.Empty);
						e.Handled = true;
						break;
					// Selects every row but leaves e.Handled false.
					case Keys.Control | Keys.A:
						foreach (ListViewItem item in fList.Items)
						{
							item.Selected = true;
						}
						break;
				}
			}
		}

		private void List_DoubleClick(object sender, EventArgs e)
		{
			Preview_Click(sender, e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && null != components)
			{
				components.Dispose();
			}

			// Detaches even when disposing is false, so the document list holds no handler
			// pointing into a disposed form.
			UnhookDocumentList();
			base.Dispose(disposing);
		}

		/// <summary>
		/// fList raises the events that drive this dialog: selection changes update the buttons,
		/// double-click previews, keys map to actions, and a finished label edit renames the file.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocumentPlacement));
			this.fList = new System.Windows.Forms.ListView();
			this.fDocument = new System.Windows.Forms.ColumnHeader();
			this.fFolder = new System.Windows.Forms.ColumnHeader();
			this.fCancel = new System.Windows.Forms.Button();
			this.fOK = new System.Windows.Forms.Button();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.fMove = new System.Windows.Forms.ToolStripButton();
			this.fRename = new System.Windows.Forms.ToolStripButton();
			this.fDelete = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.fOpen = new System.Windows.Forms.ToolStripButton();
			this.fOpenFolder = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.fPreview = new System.Windows.Forms.ToolStripButton();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.toolStrip1.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// fList
			// 
			resources.ApplyResources(this.fList, "fList");
			this.fList.AccessibleRole = System.Windows.Forms.AccessibleRole.List;
			this.fList.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.fList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.fDocument,
            this.fFolder});
			this.fList.FullRowSelect = true;
			this.fList.HideSelection = false;
			this.fList.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            ((System.Windows.Forms.ListViewItem)(resources.GetObject("fList.Items")))});
			this.fList.LabelEdit = true;
			this.fList.Name = "fList";
			this.fList.UseCompatibleStateImageBehavior = false;
			this.fList.View = System.Windows.Forms.View.Details;
			this.fList.DoubleClick += new System.EventHandler(this.List_DoubleClick);
			this.fList.SelectedIndexChanged += new System.EventHandler(this.List_SelectedIndexChanged);
			this.fList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.List_KeyDown);
			this.fList.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.List_AfterLabelEdit);
			// 
			// fDocument
			// 
			resources.ApplyResources(this.fDocument, "fDocument");
			// 
			// fFolder
			// 
			resources.ApplyResources(this.fFolder, "fFolder");
			// 
			// fCancel
			// 
			this.fCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			resources.ApplyResources(this.fCancel, "fCancel");
			this.fCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.fCancel.Name = "fCancel";
			this.fCancel.UseVisualStyleBackColor = true;
			this.fCancel.Click += new System.EventHandler(this.Cancel_Click);
			// 
			// fOK
			// 
			resources.ApplyResources(this.fOK, "fOK");
			this.fOK.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.fOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.fOK.Name = "fOK";
			this.fOK.UseVisualStyleBackColor = true;
			this.fOK.Click += new System.EventHandler(this.OK_Click);
			// 
			// toolStrip1
			// 
			this.toolStrip1.AccessibleRole = System.Windows.Forms.AccessibleRole.StatusBar;
			this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fMove,
            this.fRename,
            this.fDelete,
            this.toolStripSeparator1,
            this.fOpen,
            this.fOpenFolder,
            this.toolStripSeparator2,
            this.fPreview});
			this.toolStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
			resources.ApplyResources(this.toolStrip1, "toolStrip1");
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.toolStrip1.Stretch = true;
			// 
			// fMove
			// 
			this.fMove.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.fMove.Image = global::Garviria.OnCourse.Properties.Resources.document_into;
			resources.ApplyResources(this.fMove, "fMove");
			this.fMove.Name = "fMove";
			this.fMove.Click += new System.EventHandler(this.Move_Click);
			// 
			// fRename
			// 
			this.fRename.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.fRename.Image = global::Garviria.OnCourse.Properties.Resources.document_refresh;
			resources.ApplyResources(this.fRename, "fRename");
			this.fRename.Name = "fRename";
			this.fRename.Click += new System.EventHandler(this.Rename_Click);
			// 
			// fDelete
			// 
			this.fDelete.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.fDelete.Image = global::Garviria.OnCourse.Properties.Resources.delete2;
			resources.ApplyResources(this.fDelete, "fDelete");
			this.fDelete.Name = "fDelete";
			this.fDelete.Click += new System.EventHandler(this.Delete_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// 
			// fOpen
			// 
			this.fOpen.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.fOpen.Image = global::Garviria.OnCourse.Properties.Resources.document_edit;
			resources.ApplyResources(this.fOpen, "fOpen");
			this.fOpen.Name = "fOpen";
			this.fOpen.Click += new System.EventHandler(this.Open_Click);
			// 
			// fOpenFolder
			// 
			this.fOpenFolder.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.fOpenFolder.Image = global::Garviria.OnCourse.Properties.Resources.folder_document;
			resources.ApplyResources(this.fOpenFolder, "fOpenFolder");
			this.fOpenFolder.Name = "fOpenFolder";
			this.fOpenFolder.Click += new System.EventHandler(this.OpenFolder_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
			// 
			// fPreview
			// 
			this.fPreview.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.fPreview.Image = global::Garviria.OnCourse.Properties.Resources.document_view;
			resources.ApplyResources(this.fPreview, "fPreview");
			this.fPreview.Name = "fPreview";
			this.fPreview.Click += new System.EventHandler(this.Preview_Click);
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.fOK, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.fCancel, 0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// DocumentPlacement
			// 
			this.AcceptButton = this.fOK;
			resources.ApplyResources(this, "$this");
			this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.fCancel;
			this.Controls.Add(this.fList);
			this.Controls.Add(this.toolStrip1);
			this.Controls.Add(this.tableLayoutPanel1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DocumentPlacement";
			this.ShowInTaskbar = false;
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}	
	}
}
