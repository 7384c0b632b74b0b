/*
 * Stand-in for the Outlook object model, part of the Outlook host stand-in: the application, its
 * MAPI namespace over one MapiStore store folder, the explorer and inspector windows (as objects;
 * the stand-in Outlook program draws them) with their events, the Outlook Bar, the options
 * property pages and the Select Folder dialog of PickFolder. Plain managed objects, not COM objects;
 * their events reach each handler as Outlook's COM events do (what a handler throws is written to
 * the console and Outlook goes on).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

[assembly: InternalsVisibleTo("OutlookHost")]
[assembly: InternalsVisibleTo("OLXLib")]

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Models Outlook's application objects over one MapiStore store. Application builds one
    /// NameSpace, one Explorers and one Inspectors. The first Application opened is kept in
    /// s_running, and its folder becomes the default profile's store, which later ApplicationClass
    /// instances join. Explorers and inspectors are kept in lists with 1-based indexers. Close
    /// marks a window closed, raises Close through EventSinks and removes the window from its
    /// collection, and a second Close does nothing. Outlook Bar groups and shortcuts report each
    /// Add and Remove through OutlookBarGroups.Changed.
    /// </summary>
    public delegate void ApplicationEvents_11_OptionsPagesAddEventHandler(PropertyPages Pages);
    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);
    public delegate void ExplorerEvents_CloseEventHandler();
    public delegate void ExplorerEvents_FolderSwitchEventHandler();
    public delegate void ExplorerEvents_BeforeFolderSwitchEventHandler(object NewFolder, ref bool Cancel);
    public delegate void ExplorerEvents_SelectionChangeEventHandler();
    public delegate void InspectorEvents_CloseEventHandler();

    public class Application
    {
        /// <summary>The application the running stand-in host opened; ApplicationClass joins it.</summary>
        internal static Application s_running;

        private readonly NameSpace m_session;
        private readonly Explorers m_explorers;
        private readonly Inspectors m_inspectors;

        /// <summary>Outlook's main thread: the window thread that opened the application, or null.</summary>
        internal readonly System.Threading.SynchronizationContext WindowThread;

        /// <summary>
        /// Opens the store kept in storeDirectory (the stand-in host's start; Outlook itself is
        /// started by the system).
        /// </summary>
        public Application(string storeDirectory)
        {
            m_session = new NameSpace(this, MapiStore.Store.Open(storeDirectory));
            m_explorers = new Explorers(this);
            m_inspectors = new Inspectors(this);
            WindowThread = System.Threading.SynchronizationContext.Current as System.Windows.Forms.WindowsFormsSynchronizationContext;
            if (s_running == null)
            {
                s_running = this;
                MapiStore.Profiles.SetStorePath(MapiStore.Profiles.DefaultProfile, storeDirectory);
            }
        }

        /// <summary>
        /// Joins the running application, as a COM client does; without one it opens the store
        /// named by MAPISTORE_PATH (or the default one).
        /// </summary>
        protected Application()
            : this(s_running != null ? s_running.Session.Store.DirectoryPath : DefaultStoreDirectory())
        {
        }

        /// <summary>The store of the default MAPI profile.</summary>
        internal static string DefaultStoreDirectory()
        {
            return MapiStore.Profiles.GetStorePath(MapiStore.Profiles.DefaultProfile);
        }

        public event ApplicationEvents_11_OptionsPagesAddEventHandler OptionsPagesAdd;

        public string Name
        {
            get { return "Outlook"; }
        }

        public string Version
        {
            // A fixed string here; Outlook returns the version of the installed program.
            get { return "12.0.0.6680"; }
        }

        public NameSpace Session
        {
            get { return m_session; }
        }

        public Explorers Explorers
        {
            get { return m_explorers; }
        }

        public Inspectors Inspectors
        {
            get { return m_inspectors; }
        }

        public NameSpace GetNamespace(string Type)
        {
            // Type is ignored here and the one session is returned; in Outlook, "MAPI" is the only
            // supported type.
            return m_session;
        }

        public Explorer ActiveExplorer()
        {
            // Returns the last explorer in the collection, not the one with the focus as in
            // Outlook; gives null when none is open.
            return m_explorers.Count > 0 ? m_explorers[m_explorers.Count] : null;
        }

        public Inspector ActiveInspector()
        {
            // Returns the last inspector in the collection, not the one with the focus as in
            // Outlook; gives null when none is open.
            return m_inspectors.Count > 0 ? m_inspectors[m_inspectors.Count] : null;
        }

        /// <summary>
        /// A new, unsaved item of the type in the default folder for it.
        /// </summary>
        public object CreateItem(OlItemType ItemType)
        {
            OlDefaultFolders folder;
            switch (ItemType)
            {
                case OlItemType.olAppointmentItem: folder = OlDefaultFolders.olFolderCalendar; break;
                case OlItemType.olContactItem: folder = OlDefaultFolders.olFolderContacts; break;
                case OlItemType.olTaskItem: folder = OlDefaultFolders.olFolderTasks; break;
                case OlItemType.olJournalItem: folder = OlDefaultFolders.olFolderJournal; break;
                case OlItemType.olNoteItem: folder = OlDefaultFolders.olFolderNotes; break;
                default: folder = OlDefaultFolders.olFolderDrafts; break;
            }
            return m_session.GetDefaultFolder(folder).Items.Add(ItemType);
        }

        public void Quit()
        {
            // Only explorers are closed here, and inspectors stay in Inspectors, whereas Outlook's
            // Quit closes all its windows.
            foreach (Explorer explorer in m_explorers.ToArray())
            {
                explorer.Close();
            }
        }

        /// <summary>The pages of Tools, Options: raises OptionsPagesAdd to collect them (for the host).</summary>
        internal PropertyPages CreatePropertyPages()
        {
            PropertyPages pages = new PropertyPages();
            EventSinks.Raise(OptionsPagesAdd, pages);
            return pages;
        }
    }

    /// <summary>The creatable form of Application: it joins the running application.</summary>
    public class ApplicationClass : Application
    {
        public ApplicationClass()
        {
        }
    }

    public class NameSpace
    {
        private readonly Application m_application;
        private readonly MapiStore.Store m_store;

        internal NameSpace(Application application, MapiStore.Store store)
        {
            m_application = application;
            m_store = store;
        }

        internal MapiStore.Store Store
        {
            get { return m_store; }
        }

        public Application Application
        {
            get { return m_application; }
        }

        public NameSpace Session
        {
            get { return this; }
        }

        public string Type
        {
            get { return "MAPI"; }
        }

        public string CurrentProfileName
        {
            // A fixed name here; Outlook gives the name of the profile in use.
            get { return "Outlook"; }
        }

        /// <summary>The top folders: one, the top of the store's folder tree.</summary>
        public Folders Folders
        {
            get { return new Folders(this, null); }
        }

        internal MAPIFolder TopFolder
        {
            get { return new MAPIFolder(this, m_store.GetDefaultFolder(MapiStore.DefaultFolder.IpmSubtree)); }
        }

        /// <summary>
        /// Does nothing here, since the constructor already opened the store; the profile, password
        /// and dialog arguments are ignored, while Outlook logs on to the given profile.
        /// </summary>
        public void Logon(object Profile, object Password, object ShowDialog, object NewSession)
        {
        }

        /// <summary>
        /// Does nothing here; Outlook ends the MAPI session.
        /// </summary>
        public void Logoff()
        {
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            MapiStore.DefaultFolder which;
            switch (FolderType)
            {
                case OlDefaultFolders.olFolderDeletedItems: which = MapiStore.DefaultFolder.DeletedItems; break;
                case OlDefaultFolders.olFolderOutbox: which = MapiStore.DefaultFolder.Outbox; break;
                case OlDefaultFolders.olFolderSentMail: which = MapiStore.DefaultFolder.SentItems; break;
                case OlDefaultFolders.olFolderInbox: which = MapiStore.DefaultFolder.Inbox; break;
                case OlDefaultFolders.olFolderCalendar: which = MapiStore.DefaultFolder.Calendar; break;
                case OlDefaultFolders.olFolderContacts: which = MapiStore.DefaultFolder.Contacts; break;
                case OlDefaultFolders.olFolderJournal: which = MapiStore.DefaultFolder.Journal; break;
                case OlDefaultFolders.olFolderNotes: which = MapiStore.DefaultFolder.Notes; break;
                case OlDefaultFolders.olFolderTasks: which = MapiStore.DefaultFolder.Tasks; break;
                case OlDefaultFolders.olFolderDrafts: which = MapiStore.DefaultFolder.Drafts; break;
                // Any other kind throws here, though Outlook has further default folders that it
                // returns.
                default: throw new ArgumentException("No default folder " + FolderType + ".");
            }
            return new MAPIFolder(this, m_store.GetDefaultFolder(which));
        }

        /// <summary>
        /// Outlook's Select Folder dialog: the store's folder tree in a small window; the folder
        /// chosen with OK (or a double-click), null on Cancel.
        /// </summary>
        public MAPIFolder PickFolder()
        {
            using (System.Windows.Forms.Form dialog = new System.Windows.Forms.Form())
            {
                dialog.Text = "Select Folder";
                dialog.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                dialog.MinimizeBox = false;
                dialog.MaximizeBox = false;
                dialog.ShowInTaskbar = false;
                dialog.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                dialog.ClientSize = new System.Drawing.Size(300, 340);
                System.Windows.Forms.TreeView tree = new System.Windows.Forms.TreeView();
                tree.SetBounds(8, 8, 284, 286);
                tree.HideSelection = false;
                tree.Nodes.Add(FolderNode(TopFolder));
                tree.ExpandAll();
                // The choice is kept as it is made: Mono's tree forgets its selected node when the dialog closes.
                MAPIFolder chosen = (MAPIFolder)tree.Nodes[0].Tag;
                tree.AfterSelect += delegate(object sender, System.Windows.Forms.TreeViewEventArgs e) { chosen = (MAPIFolder)e.Node.Tag; };
                tree.SelectedNode = tree.Nodes[0];
                tree.NodeMouseDoubleClick += delegate { dialog.DialogResult = System.Windows.Forms.DialogResult.OK; };
                System.Windows.Forms.Button ok = new System.Windows.Forms.Button();
                ok.Text = "OK";
                ok.DialogResult = System.Windows.Forms.DialogResult.OK;
                ok.SetBounds(136, 304, 75, 25);
                System.Windows.Forms.Button cancel = new System.Windows.Forms.Button();
                cancel.Text = "Cancel";
                cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                cancel.SetBounds(217, 304, 75, 25);
                dialog.Controls.AddRange(new System.Windows.Forms.Control[] { tree, ok, cancel });
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? chosen : null;
            }
        }

        private static System.Windows.Forms.TreeNode FolderNode(MAPIFolder folder)
        {
            System.Windows.Forms.TreeNode node = new System.Windows.Forms.TreeNode(folder.Name);
            node.Tag = folder;
            foreach (MAPIFolder child in folder.Folders)
            {
                node.Nodes.Add(FolderNode(child));
            }
            return node;
        }

        public MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore)
        {
            // EntryIDStore is ignored here: the ID is looked up in the one open store, while
            // Outlook uses the store ID when one is given.
            MapiStore.Folder folder = m_store.OpenFolder(Props.FromHex(EntryIDFolder));
            if (folder == null)
            {
                throw new COMException("The folder " + EntryIDFolder + " does not exist.");
            }
            return new MAPIFolder(this, folder);
        }

        public object GetItemFromID(string EntryIDItem, object EntryIDStore)
        {
            // EntryIDStore is ignored here as well; only the one open store is searched.
            MapiStore.Message message = m_store.OpenMessage(Props.FromHex(EntryIDItem));
            if (message == null)
            {
                throw new COMException("The item " + EntryIDItem + " does not exist.");
            }
            return OutlookItem.Wrap(this, message, true);
        }

        /// <summary>
        /// A folder by path: a default folder's English name ("Calendar"), or a path from the top
        /// ("\\Personal Folders\\Tasks\\Sub"); null when there is none.
        /// </summary>
        internal MAPIFolder FindFolder(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            string[] parts = path.Trim('\\').Split('\\');
            MapiStore.Folder current = m_store.GetDefaultFolder(MapiStore.DefaultFolder.IpmSubtree);
            int start = parts.Length > 0 && (parts[0] == m_store.DisplayName || parts[0] == current.Name) ? 1 : 0;
            for (int i = start; i < parts.Length && current != null; i++)
            {
                current = current.FindFolder(parts[i]);
            }
            return current == null ? null : new MAPIFolder(this, current);
        }
    }

    public class Explorers : IEnumerable
    {
        private readonly Application m_application;
        private readonly List<Explorer> m_explorers = new List<Explorer>();

        internal Explorers(Application application)
        {
            m_application = application;
        }

        public event ExplorersEvents_NewExplorerEventHandler NewExplorer;

        public int Count
        {
            get { return m_explorers.Count; }
        }

        public Explorer this[object Index]
        {
            get { return m_explorers[Convert.ToInt32(Index) - 1]; }
        }

        /// <summary>A new explorer on the folder; raises NewExplorer.</summary>
        public Explorer Add(object Folder, OlFolderDisplayMode DisplayMode)
        {
            // DisplayMode is ignored here; Outlook uses it to choose which panes the new window
            // shows.
            Explorer explorer = new Explorer(m_application, Folder as MAPIFolder);
            m_explorers.Add(explorer);
            EventSinks.Raise(NewExplorer, explorer);
            return explorer;
        }

        public IEnumerator GetEnumerator()
        {
            return m_explorers.ToArray().GetEnumerator();
        }

        internal Explorer[] ToArray()
        {
            return m_explorers.ToArray();
        }

        internal void Remove(Explorer explorer)
        {
            m_explorers.Remove(explorer);
        }
    }

    public interface ExplorerEvents_Event
    {
        event ExplorerEvents_CloseEventHandler Close;
        event ExplorerEvents_FolderSwitchEventHandler FolderSwitch;
        event ExplorerEvents_BeforeFolderSwitchEventHandler BeforeFolderSwitch;
        event ExplorerEvents_SelectionChangeEventHandler SelectionChange;
    }

    public class Explorer : ExplorerEvents_Event
    {
        private readonly Application m_application;
        private readonly CommandBars m_commandBars;
        private readonly Panes m_panes;
        private MAPIFolder m_currentFolder;
        private Selection m_selection = new Selection(new object[0]);
        private ExplorerEvents_CloseEventHandler m_close;
        private bool m_closed;

        internal Explorer(Application application, MAPIFolder folder)
        {
            m_application = application;
            m_currentFolder = folder ?? application.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            m_commandBars = new CommandBars();
            CommandBar menuBar = m_commandBars.Add("Menu Bar", MsoBarPosition.msoBarTop, true, false);
            foreach (string caption in new string[] { "&File", "&Edit", "&View", "&Go", "&Tools", "&Actions", "&Help" })
            {
                menuBar.Controls.Add(MsoControlType.msoControlPopup, Type.Missing, Type.Missing, Type.Missing, false).Caption = caption;
            }
            m_commandBars.Add("Standard", MsoBarPosition.msoBarTop, false, false);
            m_commandBars.Add("Advanced", MsoBarPosition.msoBarTop, false, false).Visible = false;
            m_panes = new Panes();
        }

        public event ExplorerEvents_FolderSwitchEventHandler FolderSwitch;
        public event ExplorerEvents_BeforeFolderSwitchEventHandler BeforeFolderSwitch;
        public event ExplorerEvents_SelectionChangeEventHandler SelectionChange;

        event ExplorerEvents_CloseEventHandler ExplorerEvents_Event.Close
        {
            add { m_close += value; }
            remove { m_close -= value; }
        }

        public Application Application
        {
            get { return m_application; }
        }

        public NameSpace Session
        {
            get { return m_application.Session; }
        }

        public string Caption
        {
            get { return (m_currentFolder == null ? "" : m_currentFolder.Name + " - ") + "Microsoft Outlook"; }
        }

        public CommandBars CommandBars
        {
            get { return m_commandBars; }
        }

        public Panes Panes
        {
            get { return m_panes; }
        }

        public Selection Selection
        {
            get { return m_selection; }
        }

        /// <summary>
        /// The folder shown; setting it raises BeforeFolderSwitch (which may cancel) and then
        /// FolderSwitch.
        /// </summary>
        public MAPIFolder CurrentFolder
        {
            get { return m_currentFolder; }
            set
            {
                object[] args = new object[] { value, false };
                EventSinks.Raise(BeforeFolderSwitch, args);
                if ((bool)args[1])
                {
                    return;
                }
                m_currentFolder = value;
                SetSelection(new object[0]);
                EventSinks.Raise(FolderSwitch);
            }
        }

        /// <summary>
        /// Does nothing here, because the host program draws the window; Outlook shows it.
        /// </summary>
        public void Display()
        {
        }

        /// <summary>
        /// Does nothing here; Outlook brings the window to the front.
        /// </summary>
        public void Activate()
        {
        }

        /// <summary>Closes the window: raises Close and leaves the Explorers collection.</summary>
        public void Close()
        {
            if (m_closed)
            {
                return;
            }
            m_closed = true;
            EventSinks.Raise(m_close);
            m_application.Explorers.Remove(this);
        }

        internal void SetSelection(object[] items)
        {
            m_selection = new Selection(items);
            EventSinks.Raise(SelectionChange);
        }
    }

    public class Inspectors : IEnumerable
    {
        private readonly Application m_application;
        private readonly List<Inspector> m_inspectors = new List<Inspector>();

        internal Inspectors(Application application)
        {
            m_application = application;
        }

        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        public int Count
        {
            get { return m_inspectors.Count; }
        }

        public Inspector this[object Index]
        {
            get { return m_inspectors[Convert.ToInt32(Index) - 1]; }
        }

        /// <summary>A new inspector on the item; raises NewInspector.</summary>
        public Inspector Add(object Item)
        {
            return Add(Item, false);
        }

        internal Inspector Add(object Item, bool modal)
        {
            Inspector inspector = new InspectorClass(m_application, Item);
            inspector.Modal = modal;
            m_inspectors.Add(inspector);
            EventSinks.Raise(NewInspector, inspector);
            return inspector;
        }

        public IEnumerator GetEnumerator()
        {
            return m_inspectors.ToArray().GetEnumerator();
        }

        internal void Remove(Inspector inspector)
        {
            m_inspectors.Remove(inspector);
        }
    }

    public interface InspectorEvents_Event
    {
        event InspectorEvents_CloseEventHandler Close;
    }

    public class Inspector : InspectorEvents_Event
    {
        private readonly Application m_application;
        private readonly object m_item;
        private readonly CommandBars m_commandBars = new CommandBars();
        private InspectorEvents_CloseEventHandler m_close;
        private bool m_closed;

        internal Inspector(Application application, object item)
        {
            m_application = application;
            m_item = item;
            CommandBar standard = m_commandBars.Add("Standard", MsoBarPosition.msoBarTop, false, false);
            standard.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, false).Caption = "&Save and Close";
            standard.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, false).Caption = "Rec&urrence...";
        }

        event InspectorEvents_CloseEventHandler InspectorEvents_Event.Close
        {
            add { m_close += value; }
            remove { m_close -= value; }
        }

        /// <summary>Raised for the host when the inspector closes (stand-in only).</summary>
        internal event EventHandler Closed;

        /// <summary>The host shows the window modally, as Display(true) does (stand-in only).</summary>
        internal bool Modal;

        public Application Application
        {
            get { return m_application; }
        }

        public object CurrentItem
        {
            get { return m_item; }
        }

        public string Caption
        {
            get
            {
                OutlookItem item = m_item as OutlookItem;
                return (item == null ? "" : item.Subject) + " - Microsoft Outlook";
            }
        }

        public CommandBars CommandBars
        {
            get { return m_commandBars; }
        }

        /// <summary>
        /// Does nothing here, and the host reads the internal Modal field instead; Outlook shows
        /// the window, modally when Modal is true.
        /// </summary>
        public void Display(object Modal)
        {
        }

        public void Activate()
        {
        }

        /// <summary>Closes the window, saving the item first for olSave; raises Close.</summary>
        public void Close(OlInspectorClose SaveMode)
        {
            if (m_closed)
            {
                return;
            }
            m_closed = true;
            OutlookItem item = m_item as OutlookItem;
            if (SaveMode == OlInspectorClose.olSave && item != null)
            {
                item.Save();
            }
            EventSinks.Raise(m_close);
            m_application.Inspectors.Remove(this);
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>The class form of Inspector; every inspector is one.</summary>
    public class InspectorClass : Inspector
    {
        internal InspectorClass(Application application, object item)
            : base(application, item)
        {
        }
    }

    /// <summary>The items selected in an explorer (1-based).</summary>
    public class Selection : IEnumerable
    {
        private readonly object[] m_items;

        internal Selection(object[] items)
        {
            m_items = items;
        }

        public int Count
        {
            get { return m_items.Length; }
        }

        public object this[object Index]
        {
            get { return m_items[Convert.ToInt32(Index) - 1]; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_items.GetEnumerator();
        }
    }

    /// <summary>The panes of an explorer; only the Outlook Bar is kept.</summary>
    public class Panes
    {
        private readonly OutlookBarPane m_outlookBar = new OutlookBarPane();

        public int Count
        {
            // Fixed at one here, the Outlook Bar; Outlook's Panes can also hold others, such as
            // the navigation pane and folder list.
            get { return 1; }
        }

        public object this[object Index]
        {
            get
            {
                if ("OutlookBar".Equals(Index) || (Index is int && (int)Index == 1))
                {
                    return m_outlookBar;
                }
                throw new ArgumentException("No pane " + Index + ".");
            }
        }
    }

    public class OutlookBarPane
    {
        private readonly OutlookBarStorage m_contents = new OutlookBarStorage();

        public string Name
        {
            get { return "OutlookBar"; }
        }

        public bool Visible { get; set; } = true;

        public OutlookBarStorage Contents
        {
            get { return m_contents; }
        }
    }

    public class OutlookBarStorage
    {
        private readonly OutlookBarGroups m_groups = new OutlookBarGroups();

        internal OutlookBarStorage()
        {
            m_groups.Add("Outlook Shortcuts", 1);
        }

        public OutlookBarGroups Groups
        {
            get { return m_groups; }
        }
    }

    /// <summary>Groups by name or 1-based position; a missing name gives null.</summary>
    public class OutlookBarGroups : IEnumerable
    {
        private readonly List<OutlookBarGroup> m_groups = new List<OutlookBarGroup>();

        /// <summary>Raised for the host when a group or shortcut changes (stand-in only).</summary>
        internal event EventHandler Changed;

        public int Count
        {
            get { return m_groups.Count; }
        }

        public OutlookBarGroup this[object Index]
        {
            get
            {
                if (Index is int)
                {
                    return m_groups[(int)Index - 1];
                }
                return m_groups.Find(delegate(OutlookBarGroup group) { return group.Name == Convert.ToString(Index); });
            }
        }

        public OutlookBarGroup Add(string Name, object Index)
        {
            OutlookBarGroup group = new OutlookBarGroup(this, Name);
            int index = Index is int ? (int)Index - 1 : m_groups.Count;
            m_groups.Insert(Math.Max(0, Math.Min(index, m_groups.Count)), group);
            OnChanged();
            return group;
        }

        public void Remove(object Index)
        {
            m_groups.Remove(this[Index]);
            OnChanged();
        }

        public IEnumerator GetEnumerator()
        {
            return m_groups.ToArray().GetEnumerator();
        }

        internal void OnChanged()
        {
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }
    }

    public class OutlookBarGroup
    {
        private readonly OutlookBarShortcuts m_shortcuts;

        internal OutlookBarGroup(OutlookBarGroups groups, string name)
        {
            Name = name;
            m_shortcuts = new OutlookBarShortcuts(groups);
        }

        public string Name { get; set; }

        public OutlookBarShortcuts Shortcuts
        {
            get { return m_shortcuts; }
        }
    }

    /// <summary>Shortcuts by name or 1-based position; a missing name gives null.</summary>
    public class OutlookBarShortcuts : IEnumerable
    {
        private readonly OutlookBarGroups m_groups;
        private readonly List<OutlookBarShortcut> m_shortcuts = new List<OutlookBarShortcut>();

        internal OutlookBarShortcuts(OutlookBarGroups groups)
        {
            m_groups = groups;
        }

        public int Count
        {
            get { return m_shortcuts.Count; }
        }

        public OutlookBarShortcut this[object Index]
        {
            get
            {
                if (Index is int)
                {
                    return m_shortcuts[(int)Index - 1];
                }
                return m_shortcuts.Find(delegate(OutlookBarShortcut shortcut) { return shortcut.Name == Convert.ToString(Index); });
            }
        }

        public OutlookBarShortcut Add(object Target, string Name, object Index)
        {
            OutlookBarShortcut shortcut = new OutlookBarShortcut(Target, Name);
            int index = Index is int ? (int)Index - 1 : m_shortcuts.Count;
            m_shortcuts.Insert(Math.Max(0, Math.Min(index, m_shortcuts.Count)), shortcut);
            m_groups.OnChanged();
            return shortcut;
        }

        public void Remove(object Index)
        {
            m_shortcuts.Remove(this[Index]);
            m_groups.OnChanged();
        }

        public IEnumerator GetEnumerator()
        {
            return m_shortcuts.ToArray().GetEnumerator();
        }
    }

    public class OutlookBarShortcut
    {
        internal OutlookBarShortcut(object target, string name)
        {
            Target = target;
            Name = name;
        }

        public string Name { get; set; }

        public object Target { get; private set; }
    }

    /// <summary>The pages of Tools, Options that add-ins add in OptionsPagesAdd.</summary>
    public class PropertyPages : IEnumerable
    {
        private readonly List<object> m_pages = new List<object>();
        private readonly List<string> m_titles = new List<string>();

        internal PropertyPages()
        {
        }

        public int Count
        {
            get { return m_pages.Count; }
        }

        public object this[object Index]
        {
            get { return m_pages[Convert.ToInt32(Index) - 1]; }
        }

        public void Add(object Page, string Title)
        {
            m_pages.Add(Page);
            m_titles.Add(Title);
        }

        public void Remove(object Index)
        {
            int i = Convert.ToInt32(Index) - 1;
            m_pages.RemoveAt(i);
            m_titles.RemoveAt(i);
        }

        internal string TitleAt(int index)
        {
            return m_titles[index];
        }

        public IEnumerator GetEnumerator()
        {
            return m_pages.ToArray().GetEnumerator();
        }
    }

    public interface PropertyPage
    {
        bool Dirty { get; }

        void GetPageInfo(ref string HelpFile, ref int HelpContext);

        void Apply();
    }

    public interface PropertyPageSite
    {
        void OnStatusChange();
    }
}
