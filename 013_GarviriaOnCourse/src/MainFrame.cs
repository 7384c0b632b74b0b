/*
 * The main window: a tabbed browser with its menus, tool bar, address box, search bar and status
 * bar. Menu items and tool buttons carry the command objects of Commands.cs, which the active
 * page runs through the browser's ExecuteCommand; on idle each item is enabled as the page's
 * GetCommandStatus says (Paste as the Edit menu opens). ProcessCommandLine opens what a launch (or
 * a second launch) names: note files as notes, other files as media, URLs as pages, and the note
 * explorer when nothing is named.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Garviria.OnCourse.Notes;
using Garviria.OnCourse.Properties;

namespace Garviria.OnCourse
{
	/// <summary>
	/// Menu items made by AddCommand carry a Command in Tag and are re-enabled on every idle pass,
	/// while items made by AddItem run their delegate directly and stay enabled whatever the page
	/// says.
	/// </summary>
	public class MainFrame : Form
	{
		private TabbedBrowser fBrowser;
		private MenuStrip fMenu;
		private ToolStrip fToolBar;
		private ToolStripSplitButton fBack;
		private ToolStripSplitButton fForward;
		private ToolStripComboBox fAddress;
		private SearchToolStripComboBox fSearchBox;
		private SearchToolStripSplitButton fSearchButton;
		private SearchHighlightToolStripButton fHighlight;
		private StatusStrip fStatus;
		private ToolStripStatusLabel fStatusText;
		/// <summary>
		/// Holds only the items AddCommand creates; Paste is kept out so the idle loop never
		/// queries it, and its state is set only when the Edit menu opens.
		/// </summary>
		private List<ToolStripItem> fCommandItems = new List<ToolStripItem>();

		public MainFrame()
		{
			Text = Program.ProductName;
			Size = new Size(1000, 720);
			// The icon is taken from the most recently active form, so a second window matches the
			// first; with no such form, or one without an icon, the default form icon stays.
			Form owner = MultiFormApplicationContext.LastActiveForm;
			if (owner != null && owner.Icon != null)
			{
				Icon = owner.Icon;
			}

			fBrowser = new TabbedBrowser();
			fBrowser.Dock = DockStyle.Fill;
			fBrowser.TitleChanged += new EventHandler(Browser_TitleChanged);
			fBrowser.StatusTextChanged += new EventHandler(Browser_StatusTextChanged);
			fBrowser.LocationUriChanged += new EventHandler(Browser_LocationUriChanged);
			fBrowser.BackForwardChanged += new EventHandler(Browser_BackForwardChanged);

			fMenu = new MenuStrip();
			ToolStripMenuItem file = AddMenu(fMenu, "&File");
			// A new window is created through the application context, which owns every open
			// frame, rather than here.
			AddItem(file, "New &Window", Keys.Control | Keys.N, delegate { MultiFormApplicationContext.Instance.AddFrame(); });
			// An empty path asks for the explorer at the notes root; the new tab comes to the
			// front because Open clears the Ctrl flag while it navigates.
			AddItem(file, "New &Tab", Keys.Control | Keys.T, delegate { Open(NoteSettings.CreateNoteExplorerUri(string.Empty), NavigationFlags.OpenInNewTab); });
			file.DropDownItems.Add(new ToolStripSeparator());
			AddItem(file, "&Import Note...", Keys.None, delegate { ImportNote(); });
			AddItem(file, "Screen &Capture", Keys.None, delegate { CaptureScreen(); });
			AddCommand(file, Resources.Save, Keys.Control | Keys.S, new SaveCommand());
			AddCommand(file, "Save &As...", Keys.None, new SaveAsCommand());
			AddCommand(file, "&Rename...", Keys.F2, new RenameCommand());
			AddCommand(file, Resources.NewFolder, Keys.None, new NewFolderCommand());
			AddCommand(file, "&Print...", Keys.Control | Keys.P, new PrintCommand());
			file.DropDownItems.Add(new ToolStripSeparator());
			AddItem(file, "&Close Tab", Keys.Control | Keys.W, delegate { CloseTab(); });
			AddItem(file, "E&xit", Keys.None, delegate { Close(); });

			ToolStripMenuItem edit = AddMenu(fMenu, "&Edit");
			AddCommand(edit, "&Undo", Keys.Control | Keys.Z, new UndoCommand());
			AddCommand(edit, "&Redo", Keys.Control | Keys.Y, new RedoCommand());
			edit.DropDownItems.Add(new ToolStripSeparator());
			AddCommand(edit, "Cu&t", Keys.Control | Keys.X, new CutCommand());
			AddCommand(edit, "&Copy", Keys.Control | Keys.C, new CopyCommand());
			// Paste is asked as the menu opens, not on idle: Mono reads the clipboard through an X
			// event loop of its own, which took the keys of a Ctrl chord ahead, so that the letter
			// came without Ctrl.
			ToolStripMenuItem paste = AddItem(edit, "&Paste", Keys.Control | Keys.V, new EventHandler(Command_Click));
			// Tag is set after AddItem because Command_Click casts Tag to Command; a Paste click
			// with no Tag would throw there.
			paste.Tag = new PasteCommand();
			// Command_Click asks the status again before running, so a value left over from the
			// last opening cannot paste when the page now refuses.
			edit.DropDownOpening += delegate { paste.Enabled = fBrowser.GetCommandStatus((Command)paste.Tag); };
			AddCommand(edit, Resources.Delete, Keys.None, new DeleteCommand());
			AddCommand(edit, Resources.SelectAll, Keys.Control | Keys.A, new SelectAllCommand());
			edit.DropDownItems.Add(new ToolStripSeparator());
			AddCommand(edit, "&Find...", Keys.Control | Keys.F, new FindCommand());
			AddCommand(edit, "Find &Next", Keys.F3, new FindNextCommand());
			AddCommand(edit, "&Go To...", Keys.Control | Keys.G, new ShowGoToCommand());
			edit.DropDownItems.Add(new ToolStripSeparator());
			AddCommand(edit, "&Open Item", Keys.Control | Keys.O, new OpenItemCommand());
			AddCommand(edit, "De&lete Item", Keys.Control | Keys.D, new DeleteItemCommand());

			ToolStripMenuItem view = AddMenu(fMenu, "&View");
			AddItem(view, Resources.ExplorerTitle, Keys.None, delegate { Open(NoteSettings.CreateNoteExplorerUri(string.Empty), NavigationFlags.None); });
			AddItem(view, Resources.Search, Keys.None, delegate { fSearchBox.Focus(); });
			AddItem(view, Resources.CalendarTitle, Keys.None, delegate { Open(TabbedBrowser.CreateUriFromType(typeof(Calendar.CalendarPage)), NavigationFlags.None); });
			AddItem(view, "&Split View", Keys.None, delegate { SplitView(); });
			view.DropDownItems.Add(new ToolStripSeparator());
			// The same command type is configured by ZoomIn or ZoomOut, so each item needs its own
			// instance for its Tag to keep its direction.
			ZoomCommand zoomIn = new ZoomCommand();
			zoomIn.ZoomIn();
			AddCommand(view, "Zoom &In", Keys.None, zoomIn);
			ZoomCommand zoomOut = new ZoomCommand();
			zoomOut.ZoomOut();
			AddCommand(view, "Zoom &Out", Keys.None, zoomOut);
			AddCommand(view, Resources.FitToWidth, Keys.None, new FitToWidthCommand());
			AddItem(view, "&Refresh", Keys.F5, delegate { fBrowser.PerformRefresh(TabOperationOption.Current); });

			ToolStripMenuItem help = AddMenu(fMenu, "&Help");
			AddItem(help, "Check for &Updates", Keys.None, delegate { Updates.CheckForUpdates(Program.ProductName, false); });

			fToolBar = new ToolStrip();
			fToolBar.GripStyle = ToolStripGripStyle.Hidden;
			fBack = new ToolStripSplitButton("Back", Resources.arrow_left_blue);
			fBack.ButtonClick += delegate { fBrowser.Back(); };
			// The history list is rebuilt each time the drop-down opens, so it always shows the
			// titles at that moment.
			fBack.DropDownOpening += delegate { FillHistory(fBack, fBrowser.GetBackTitles(), true); };
			fForward = new ToolStripSplitButton("Forward", Resources.arrow_right_blue);
			fForward.ButtonClick += delegate { fBrowser.Forward(); };
			fForward.DropDownOpening += delegate { FillHistory(fForward, fBrowser.GetForwardTitles(), false); };
			fAddress = new ToolStripComboBox("fAddress");
			// With AutoSize off the combo box keeps the fixed width set next instead of sizing to
			// its text.
			fAddress.AutoSize = false;
			fAddress.Width = 380;
			fAddress.KeyDown += new KeyEventHandler(Address_KeyDown);
			fSearchBox = new SearchToolStripComboBox();
			fSearchBox.AutoSize = false;
			fSearchBox.Width = 200;
			// The search box, its split button and the highlight button all share this one combo
			// box, and the box and highlight button share the browser, so a search typed here runs
			// against the current tab.
			fSearchBox.TabbedBrowser = fBrowser;
			fSearchButton = new SearchToolStripSplitButton();
			fSearchButton.ComboBox = fSearchBox;
			fHighlight = new SearchHighlightToolStripButton();
			fHighlight.TabbedBrowser = fBrowser;
			fHighlight.ComboBox = fSearchBox;
			fToolBar.Items.AddRange(new ToolStripItem[] { fBack, fForward, fAddress, new ToolStripSeparator(), fSearchBox, fSearchButton, fHighlight });

			fStatus = new StatusStrip();
			fStatusText = new ToolStripStatusLabel();
			fStatusText.Spring = true;
			fStatusText.TextAlign = ContentAlignment.MiddleLeft;
			fStatus.Items.Add(fStatusText);

			// Docked controls are laid out from the last added back to the first, so the status
			// strip takes the bottom, the menu takes the top above the tool bar, and the browser,
			// added first, fills what is left.
			Controls.Add(fBrowser);
			Controls.Add(fToolBar);
			Controls.Add(fMenu);
			Controls.Add(fStatus);
			MainMenuStrip = fMenu;

			I18N.LocalizeControl(this);
			// No back/forward event has fired yet, so the handler is called once here to disable
			// both buttons for the empty history.
			Browser_BackForwardChanged(this, EventArgs.Empty);
			// Application.Idle is static and outlives this form; OnFormClosed removes the handler,
			// and the IsDisposed check covers an idle pass that comes after disposal.
			Application.Idle += new EventHandler(Application_Idle);
		}

		public TabbedBrowser Browser
		{
			get { return fBrowser; }
		}

		/// <summary>
		/// Opens each argument in a tab: .ant files as notes, other files as media, URIs as pages;
		/// with none, the note explorer.
		/// </summary>
		public void ProcessCommandLine(string[] args)
		{
			// The first usable argument replaces the current tab and each later one opens a new
			// tab: for args {"a.ant", "b.png"}, a.ant opens with None and b.png with OpenInNewTab.
			bool opened = false;
			foreach (string arg in args)
			{
				Uri uri = null;
				// The File.Exists test keeps a .ant name that is not an existing file out of this
				// branch, so it is treated like any other argument and kept only if it parses as
				// an absolute URI.
				if (arg.EndsWith(".ant", StringComparison.OrdinalIgnoreCase) && File.Exists(arg))
				{
					uri = NoteSettings.CreateNoteUri(Path.GetFullPath(arg));
				}
				else if (File.Exists(arg))
				{
					// GetFullPath resolves a relative argument against the launching process's
					// current folder before it becomes a media URL.
					uri = new Uri(MediaHandler.GetMediaFileUrl(Path.GetFullPath(arg)));
				}
				else if (!Uri.TryCreate(arg, UriKind.Absolute, out uri))
				{
					// An argument that is neither an existing file nor an absolute URI is dropped;
					// if every argument is dropped, the explorer opens below.
					uri = null;
				}
				if (uri != null)
				{
					Open(uri, opened ? NavigationFlags.OpenInNewTab : NavigationFlags.None);
					opened = true;
				}
			}
			if (!opened)
			{
				Open(NoteSettings.CreateNoteExplorerUri(string.Empty), NavigationFlags.None);
			}
			// Activate brings the frame forward, which matters when a later launch hands its
			// arguments to this window.
			Activate();
		}

		/// <summary>
		/// What the frame opens comes to the front. The browser takes a held Ctrl key for a
		/// Ctrl-click on a link (a tab behind the others), and Ctrl is still down when the command
		/// came from its key (Ctrl+T, Ctrl+N).
		/// </summary>
		private void Open(Uri uri, NavigationFlags flags)
		{
			// The flag is static and shared by all frames, so it is restored in finally; a
			// Navigate that throws still leaves it as it was.
			bool newTabOnControlKey = TabbedBrowser.NewTabOnControlKey;
			TabbedBrowser.NewTabOnControlKey = false;
			try
			{
				fBrowser.Navigate(uri, string.Empty, flags);
			}
			finally
			{
				TabbedBrowser.NewTabOnControlKey = newTabOnControlKey;
			}
		}

		private void CloseTab()
		{
			// The tab is closed only when CanClose agrees; otherwise the command does nothing.
			if (fBrowser.CanClose(TabOperationOption.Current))
			{
				fBrowser.Close(TabOperationOption.Current);
			}
		}

		private void SplitView()
		{
			// Without a current location there is nothing to pair with the explorer, so Split View
			// does nothing.
			if (fBrowser.LocationUri != null)
			{
				Open(SplitNavTarget.CreateUriFromTwo(fBrowser.LocationUri, NoteSettings.CreateNoteExplorerUri(string.Empty)), NavigationFlags.None);
			}
		}

		private void ImportNote()
		{
			string note = NoteSettings.ImportNote(this, NoteSettings.RootFilePath);
			// A null result means no note was imported, and no tab is opened.
			if (note != null)
			{
				Open(NoteSettings.CreateNoteUri(note), NavigationFlags.OpenInNewTab);
			}
		}

		/// <summary>
		/// Captures a part of the screen the user selects and pastes it as a picture at the top
		/// left of the open note's page.
		/// </summary>
		private void CaptureScreen()
		{
			ScreenCapture.CaptureConfiguration config = new ScreenCapture.CaptureConfiguration();
			config.Source = CaptureSource.Rectangle;
			// The note page is looked up before capturing, so no capture is taken when the current
			// tab holds no note; a null bitmap from Capture pastes nothing.
			NotePage note = FindNotePage(fBrowser.NavTarget as Control);
			Bitmap image = note != null ? new ScreenCapture().Capture(config) : null;
			if (image != null)
			{
				note.Scribble.Scribble.Paste(new DataObject(DataFormats.Bitmap, image), 0, 0);
			}
		}

		/// <summary>
		/// The note page of a tab: the page itself, or the one its host with the tool strips holds.
		/// </summary>
		private static NotePage FindNotePage(Control control)
		{
			if (control == null || control is NotePage)
			{
				return control as NotePage;
			}
			// Depth-first over Controls in their order; the first NotePage found wins.
			foreach (Control child in control.Controls)
			{
				NotePage note = FindNotePage(child);
				if (note != null)
				{
					return note;
				}
			}
			return null;
		}

		private static ToolStripMenuItem AddMenu(MenuStrip menu, string text)
		{
			ToolStripMenuItem item = new ToolStripMenuItem(text);
			menu.Items.Add(item);
			return item;
		}

		private static ToolStripMenuItem AddItem(ToolStripMenuItem menu, string text, Keys keys, EventHandler click)
		{
			ToolStripMenuItem item = new ToolStripMenuItem(text, null, click);
			item.ShortcutKeys = keys;
			menu.DropDownItems.Add(item);
			return item;
		}

		private void AddCommand(ToolStripMenuItem menu, string text, Keys keys, Command command)
		{
			ToolStripMenuItem item = AddItem(menu, text, keys, new EventHandler(Command_Click));
			item.Tag = command;
			fCommandItems.Add(item);
		}

		private void Command_Click(object sender, EventArgs e)
		{
			// Shortcut keys can fire between idle passes, so the status is checked at click time
			// rather than trusting Enabled.
			Command command = (Command)((ToolStripItem)sender).Tag;
			if (fBrowser.GetCommandStatus(command))
			{
				fBrowser.ExecuteCommand(command);
			}
		}

		private void Application_Idle(object sender, EventArgs e)
		{
			if (IsDisposed)
			{
				return;
			}
			// Every command item is queried on each idle pass, so the cost grows with the number
			// of menu commands.
			foreach (ToolStripItem item in fCommandItems)
			{
				item.Enabled = fBrowser.GetCommandStatus((Command)item.Tag);
			}
			// A page that is a command source also updates its own items against the browser on
			// each idle pass.
			if (fBrowser.NavTarget is ICommandSource)
			{
				(fBrowser.NavTarget as ICommandSource).Update(fBrowser);
			}
		}

		private void FillHistory(ToolStripSplitButton button, string[] titles, bool back)
		{
			button.DropDownItems.Clear();
			for (int i = 0; i < titles.Length; i++)
			{
				// The loop variable is copied so that each delegate keeps its own position;
				// capturing i directly would give every item the value i has after the loop.
				int index = i;
				button.DropDownItems.Add(titles[i], null, delegate
				{
					if (back) fBrowser.Back(index); else fBrowser.Forward(index);
				});
			}
		}

		private void Address_KeyDown(object sender, KeyEventArgs e)
		{
			Uri uri;
			// Only text that parses as an absolute URI is navigated to; anything else leaves the
			// key unhandled, so the combo box processes it as usual.
			if (e.KeyCode == Keys.Return && Uri.TryCreate(fAddress.Text, UriKind.Absolute, out uri))
			{
				Open(uri, NavigationFlags.None);
				e.Handled = true;
			}
		}

		private void Browser_TitleChanged(object sender, EventArgs e)
		{
			string title = fBrowser.Title;
			// A page titled "Notes" gives "Notes - OnCourse"; a null or empty title gives just
			// "OnCourse".
			Text = string.IsNullOrEmpty(title) ? Program.ProductName : title + " - " + Program.ProductName;
		}

		private void Browser_StatusTextChanged(object sender, EventArgs e)
		{
			fStatusText.Text = fBrowser.StatusText;
		}

		private void Browser_LocationUriChanged(object sender, EventArgs e)
		{
			// OriginalString shows the address as it was given, not the canonical form Uri would
			// print.
			fAddress.Text = fBrowser.LocationUri != null ? fBrowser.LocationUri.OriginalString : string.Empty;
		}

		private void Browser_BackForwardChanged(object sender, EventArgs e)
		{
			fBack.Enabled = fBrowser.GetBackTitles().Length > 0;
			fForward.Enabled = fBrowser.GetForwardTitles().Length > 0;
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Closing is vetoed when any tab refuses; base is still called with Cancel set, so
			// FormClosing subscribers see the veto.
			if (!fBrowser.CanClose(TabOperationOption.All))
			{
				e.Cancel = true;
			}
			base.OnFormClosing(e);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// A new delegate with the same target and method is equal to the one added in the
			// constructor, so this removes that subscription.
			Application.Idle -= new EventHandler(Application_Idle);
			base.OnFormClosed(e);
		}
	}
}
