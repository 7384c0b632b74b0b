/*
 * Stand-in for the Outlook object model, part of the Outlook host stand-in: folders, their
 * subfolder and item collections (Restrict, Find, Sort and the ItemAdd/ItemChange/ItemRemove
 * events, raised from the store's change notices, so that changes made through MAPI are seen too;
 * like Outlook, they reach the window thread that subscribed (from another thread, Outlook's main
 * thread) after the save, not the saving thread)
 * and the web view that a folder shows in place of its items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using MapiStore;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ItemsEvents_ItemAddEventHandler(object Item);
    public delegate void ItemsEvents_ItemChangeEventHandler(object Item);
    public delegate void ItemsEvents_ItemRemoveEventHandler();

    public class MAPIFolder
    {
        private readonly NameSpace m_session;
        private readonly Folder m_folder;

        internal MAPIFolder(NameSpace session, Folder folder)
        {
            m_session = session;
            m_folder = folder;
        }

        internal Folder StoreFolder
        {
            get { return m_folder; }
        }

        public NameSpace Session
        {
            get { return m_session; }
        }

        public Application Application
        {
            get { return m_session.Application; }
        }

        public string EntryID
        {
            get { return Props.ToHex(m_folder.EntryId); }
        }

        public string StoreID
        {
            get { return Props.ToHex(m_session.Store.EntryId); }
        }

        /// <summary>A folder's name; the top folder shows the store's name, as in Outlook.</summary>
        public string Name
        {
            get { return IsTop ? m_session.Store.DisplayName : m_folder.Name; }
            set { m_folder.SetProp(PropTag.PR_DISPLAY_NAME, value); }
        }

        private bool IsTop
        {
            get { return Store.CompareEntryIds(m_folder.EntryId, m_session.Store.GetDefaultFolderId(DefaultFolder.IpmSubtree)); }
        }

        public string Description
        {
            get { return Props.GetString(m_folder, Props.Comment); }
            set { Props.Set(m_folder, Props.Comment, value); }
        }

        /// <summary>The parent folder; the top folder's parent is the namespace.</summary>
        public object Parent
        {
            get
            {
                Folder parent = m_folder.Parent;
                if (parent == null || IsTop)
                {
                    return m_session;
                }
                return new MAPIFolder(m_session, parent);
            }
        }

        public string FolderPath
        {
            get
            {
                MAPIFolder parent = Parent as MAPIFolder;
                return (parent == null ? "\\" : parent.FolderPath) + "\\" + Name;
            }
        }

        public Folders Folders
        {
            get { return new Folders(m_session, this); }
        }

        public Items Items
        {
            get { return new Items(this, null); }
        }

        public OlItemType DefaultItemType
        {
            get
            {
                string containerClass = Props.GetString(m_folder, Props.ContainerClass);
                if (containerClass.StartsWith("IPF.Appointment")) return OlItemType.olAppointmentItem;
                if (containerClass.StartsWith("IPF.Contact")) return OlItemType.olContactItem;
                if (containerClass.StartsWith("IPF.Task")) return OlItemType.olTaskItem;
                if (containerClass.StartsWith("IPF.Journal")) return OlItemType.olJournalItem;
                if (containerClass.StartsWith("IPF.StickyNote")) return OlItemType.olNoteItem;
                return OlItemType.olMailItem;
            }
        }

        public string DefaultMessageClass
        {
            get { return OutlookItem.MessageClassOf(DefaultItemType); }
        }

        public int UnReadItemCount
        {
            // Always 0 in this stub, whereas Outlook counts the folder's unread items.
            get { return 0; }
        }

        /// <summary>
        /// The page shown in place of the items, kept in PR_FOLDER_WEBVIEWINFO: version 2, type 1
        /// (a URL), flags (1 = shown), seven unused words, the size of the URL and the URL itself
        /// in UTF-16 with a terminating zero.
        /// </summary>
        public string WebViewURL
        {
            get
            {
                byte[] info = Props.Get(m_folder, Props.WebViewInfo) as byte[];
                if (info == null || info.Length < 44)
                {
                    return "";
                }
                int size = BitConverter.ToInt32(info, 40);
                return Encoding.Unicode.GetString(info, 44, Math.Min(size, info.Length - 44)).TrimEnd('\0');
            }
            set { WriteWebViewInfo(value ?? "", WebViewOn); }
        }

        public bool WebViewOn
        {
            get
            {
                byte[] info = Props.Get(m_folder, Props.WebViewInfo) as byte[];
                return info != null && info.Length >= 12 && (BitConverter.ToInt32(info, 8) & 1) != 0;
            }
            set { WriteWebViewInfo(WebViewURL, value); }
        }

        private void WriteWebViewInfo(string url, bool on)
        {
            byte[] text = Encoding.Unicode.GetBytes(url + "\0");
            byte[] info = new byte[44 + text.Length];
            BitConverter.GetBytes(2).CopyTo(info, 0);
            BitConverter.GetBytes(1).CopyTo(info, 4);
            BitConverter.GetBytes(on ? 1 : 0).CopyTo(info, 8);
            BitConverter.GetBytes(text.Length).CopyTo(info, 40);
            text.CopyTo(info, 44);
            Props.Set(m_folder, Props.WebViewInfo, info);
        }

        public void Delete()
        {
            m_folder.Delete();
        }

        /// <summary>Shows the folder in the active explorer.</summary>
        public void Display()
        {
            // Outlook opens a new explorer for the folder. This stub only switches the active
            // explorer's folder, and does nothing when there is no active explorer.
            Explorer explorer = m_session.Application.ActiveExplorer();
            if (explorer != null)
            {
                explorer.CurrentFolder = this;
            }
        }

        public Explorer GetExplorer(object DisplayMode)
        {
            // DisplayMode is ignored and the explorer always opens in normal mode, whereas Outlook
            // uses the mode passed.
            return m_session.Application.Explorers.Add(this, OlFolderDisplayMode.olFolderDisplayNormal);
        }

        public override bool Equals(object obj)
        {
            MAPIFolder other = obj as MAPIFolder;
            return other != null && Store.CompareEntryIds(other.m_folder.EntryId, m_folder.EntryId);
        }

        public override int GetHashCode()
        {
            return EntryID.GetHashCode();
        }
    }

    /// <summary>
    /// The subfolders of a folder (or the top folders of a namespace), by name or 1-based position.
    /// </summary>
    public class Folders : IEnumerable
    {
        private readonly NameSpace m_session;
        private readonly MAPIFolder m_parent;
        private int m_cursor = -1;

        internal Folders(NameSpace session, MAPIFolder parent)
        {
            m_session = session;
            m_parent = parent;
        }

        public object Parent
        {
            get { return (object)m_parent ?? m_session; }
        }

        private MAPIFolder[] List()
        {
            if (m_parent == null)
            {
                // Only the session's single top folder is listed, whereas Outlook's namespace
                // lists the top folder of each open store.
                return new MAPIFolder[] { m_session.TopFolder };
            }
            Folder[] folders = m_parent.StoreFolder.GetFolders();
            MAPIFolder[] list = new MAPIFolder[folders.Length];
            for (int i = 0; i < folders.Length; i++)
            {
                list[i] = new MAPIFolder(m_session, folders[i]);
            }
            return list;
        }

        public int Count
        {
            get { return List().Length; }
        }

        /// <summary>A subfolder by name or 1-based position; throws when there is none.</summary>
        public MAPIFolder this[object Index]
        {
            get
            {
                MAPIFolder[] list = List();
                if (Index is int)
                {
                    // A position outside 1 to Count throws ArgumentOutOfRangeException here, where
                    // Outlook raises a COMException.
                    return list[(int)Index - 1];
                }
                foreach (MAPIFolder folder in list)
                {
                    if (string.Equals(folder.Name, Convert.ToString(Index), StringComparison.OrdinalIgnoreCase))
                    {
                        return folder;
                    }
                }
                throw new COMException("The folder " + Index + " does not exist.");
            }
        }

        public MAPIFolder GetFirst()
        {
            m_cursor = 0;
            return Current();
        }

        public MAPIFolder GetNext()
        {
            m_cursor++;
            return Current();
        }

        public MAPIFolder GetLast()
        {
            m_cursor = List().Length - 1;
            return Current();
        }

        private MAPIFolder Current()
        {
            MAPIFolder[] list = List();
            return m_cursor >= 0 && m_cursor < list.Length ? list[m_cursor] : null;
        }

        /// <summary>
        /// A new subfolder holding the items of the default folder type given (mail when missing).
        /// </summary>
        public MAPIFolder Add(string Name, object Type)
        {
            if (m_parent == null)
            {
                throw new COMException("A store cannot be added here.");
            }
            if (m_parent.StoreFolder.FindFolder(Name) != null)
            {
                throw new COMException("A folder named " + Name + " already exists.");
            }
            string containerClass = "IPF.Note";
            // Only a boxed OlDefaultFolders value chooses the folder kind. A plain number such as
            // 9, which Outlook takes as the calendar type, gives a mail folder in this stub.
            if (Type is OlDefaultFolders)
            {
                switch ((OlDefaultFolders)Type)
                {
                    case OlDefaultFolders.olFolderCalendar: containerClass = "IPF.Appointment"; break;
                    case OlDefaultFolders.olFolderContacts: containerClass = "IPF.Contact"; break;
                    case OlDefaultFolders.olFolderTasks: containerClass = "IPF.Task"; break;
                    case OlDefaultFolders.olFolderJournal: containerClass = "IPF.Journal"; break;
                    case OlDefaultFolders.olFolderNotes: containerClass = "IPF.StickyNote"; break;
                }
            }
            return new MAPIFolder(m_session, m_parent.StoreFolder.CreateFolder(Name, containerClass, false));
        }

        public void Remove(int Index)
        {
            this[Index].Delete();
        }

        public IEnumerator GetEnumerator()
        {
            return List().GetEnumerator();
        }
    }

    /// <summary>
    /// The items of a folder, optionally restricted by a filter and sorted; 1-based. The list is
    /// read from the store each time it is walked, so it always shows the folder as it is.
    /// </summary>
    public class Items : IEnumerable
    {
        private readonly MAPIFolder m_folder;
        private readonly Filter m_restriction;
        private string m_sortProperty;
        private bool m_sortDescending;
        private List<object> m_cursorList;
        private int m_cursor;
        private Filter m_findFilter;
        private int m_findCursor;
        private ItemsEvents_ItemAddEventHandler m_itemAdd;
        private ItemsEvents_ItemChangeEventHandler m_itemChange;
        private ItemsEvents_ItemRemoveEventHandler m_itemRemove;
        private bool m_listening;
        private System.Threading.SynchronizationContext m_windowThread;

        internal Items(MAPIFolder folder, Filter restriction)
        {
            m_folder = folder;
            m_restriction = restriction;
        }

        public object Parent
        {
            get { return m_folder; }
        }

        /// <summary>
        /// Stored but never read. List never expands recurring appointments into their occurrences,
        /// as Outlook does when this is true and the items are sorted by Start.
        /// </summary>
        public bool IncludeRecurrences { get; set; }

        public event ItemsEvents_ItemAddEventHandler ItemAdd
        {
            add { m_itemAdd += value; Listen(); }
            remove { m_itemAdd -= value; Listen(); }
        }

        public event ItemsEvents_ItemChangeEventHandler ItemChange
        {
            add { m_itemChange += value; Listen(); }
            remove { m_itemChange -= value; Listen(); }
        }

        public event ItemsEvents_ItemRemoveEventHandler ItemRemove
        {
            add { m_itemRemove += value; Listen(); }
            remove { m_itemRemove -= value; Listen(); }
        }

        private List<object> List()
        {
            List<object> list = new List<object>();
            foreach (Message message in m_folder.StoreFolder.GetMessages(false))
            {
                OutlookItem item = OutlookItem.Wrap(m_folder.Session, message, true);
                if (m_restriction == null || m_restriction.Matches(item))
                {
                    list.Add(item);
                }
            }
            if (m_sortProperty != null)
            {
                string property = m_sortProperty;
                bool descending = m_sortDescending;
                object[] keys = new object[list.Count];
                for (int i = 0; i < keys.Length; i++)
                {
                    keys[i] = Filter.ValueOf((OutlookItem)list[i], property);
                }
                object[] items = list.ToArray();
                Array.Sort(keys, items, new Filter.ValueComparer());
                list = new List<object>(items);
                if (descending)
                {
                    list.Reverse();
                }
            }
            return list;
        }

        public int Count
        {
            get { return List().Count; }
        }

        public object this[object Index]
        {
            get
            {
                List<object> list = List();
                if (Index is int)
                {
                    return list[(int)Index - 1];
                }
                foreach (OutlookItem item in list)
                {
                    if (item.Subject == Convert.ToString(Index))
                    {
                        return item;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// A new, unsaved item: an OlItemType, or a message class such as "IPM.Task.Goals".
        /// </summary>
        public object Add(object Type)
        {
            string messageClass;
            if (Type is OlItemType)
            {
                messageClass = OutlookItem.MessageClassOf((OlItemType)Type);
            }
            else if (Type is string && ((string)Type).Length > 0)
            {
                messageClass = (string)Type;
            }
            else
            {
                messageClass = m_folder.DefaultMessageClass;
            }
            Message message = m_folder.StoreFolder.CreateMessage(false);
            message.SetProp(PropTag.PR_MESSAGE_CLASS, messageClass);
            OutlookItem item = OutlookItem.Wrap(m_folder.Session, message, false);
            // The fields a new item of the kind starts with in Outlook, so that MAPI queries
            // comparing them (e.g. "not recurring", "not complete") see a value.
            item.Importance = OlImportance.olImportanceNormal;
            if (item is TaskItem)
            {
                item.Set(Props.TaskStatus, (int)OlTaskStatus.olTaskNotStarted);
                item.Set(Props.PercentComplete, 0.0);
                item.Set(Props.TaskComplete, false);
            }
            else if (item is AppointmentItem)
            {
                item.Set(Props.IsRecurring, false);
                item.Set(Props.AllDayEvent, false);
            }
            return item;
        }

        public object GetFirst()
        {
            m_cursorList = List();
            m_cursor = 0;
            return m_cursor < m_cursorList.Count ? m_cursorList[m_cursor] : null;
        }

        public object GetNext()
        {
            if (m_cursorList == null)
            {
                return GetFirst();
            }
            m_cursor++;
            return m_cursor < m_cursorList.Count ? m_cursorList[m_cursor] : null;
        }

        public object GetLast()
        {
            m_cursorList = List();
            m_cursor = m_cursorList.Count - 1;
            return m_cursor >= 0 ? m_cursorList[m_cursor] : null;
        }

        /// <summary>The items that match the filter (the Outlook filter syntax), as a new collection.</summary>
        public Items Restrict(string Filter)
        {
            Items restricted = new Items(m_folder, Outlook.Filter.And(m_restriction, Outlook.Filter.Parse(Filter)));
            restricted.m_sortProperty = m_sortProperty;
            restricted.m_sortDescending = m_sortDescending;
            return restricted;
        }

        /// <summary>The first item that matches the filter, or null; FindNext goes on from it.</summary>
        public object Find(string Filter)
        {
            m_findFilter = Outlook.Filter.Parse(Filter);
            m_findCursor = -1;
            return FindNext();
        }

        public object FindNext()
        {
            if (m_findFilter == null)
            {
                return null;
            }
            List<object> list = List();
            for (m_findCursor++; m_findCursor < list.Count; m_findCursor++)
            {
                if (m_findFilter.Matches((OutlookItem)list[m_findCursor]))
                {
                    return list[m_findCursor];
                }
            }
            return null;
        }

        /// <summary>Sorts by a property written "[Name]" (or Name).</summary>
        public void Sort(string Property, object Descending)
        {
            m_sortProperty = Property.Trim().TrimStart('[').TrimEnd(']');
            m_sortDescending = Descending is bool && (bool)Descending;
        }

        public void Remove(int Index)
        {
            ((OutlookItem)this[Index]).Delete();
        }

        public IEnumerator GetEnumerator()
        {
            return List().GetEnumerator();
        }

        private void Listen()
        {
            bool wanted = m_itemAdd != null || m_itemChange != null || m_itemRemove != null;
            if (wanted && !m_listening)
            {
                m_windowThread = System.Threading.SynchronizationContext.Current as System.Windows.Forms.WindowsFormsSynchronizationContext
                    ?? m_folder.Application.WindowThread;
                m_folder.Session.Store.Changed += Store_Changed;
            }
            else if (!wanted && m_listening)
            {
                m_folder.Session.Store.Changed -= Store_Changed;
            }
            m_listening = wanted;
        }

        private void Store_Changed(object sender, StoreChangedEventArgs e)
        {
            if (m_windowThread != null)
            {
                m_windowThread.Post(delegate { Deliver(e); }, null);
                return;
            }
            Deliver(e);
        }

        private void Deliver(StoreChangedEventArgs e)
        {
            if (e.IsFolder || e.IsAssociated || e.ParentEntryId == null
                || !Store.CompareEntryIds(e.ParentEntryId, m_folder.StoreFolder.EntryId))
            {
                return;
            }
            if (e.Change == StoreChange.Deleted)
            {
                EventSinks.Raise(m_itemRemove);
                return;
            }
            Message message = m_folder.Session.Store.OpenMessage(e.EntryId);
            if (message == null)
            {
                return;
            }
            OutlookItem item = OutlookItem.Wrap(m_folder.Session, message, true);
            if (m_restriction != null && !m_restriction.Matches(item))
            {
                return;
            }
            if (e.Change == StoreChange.Created)
            {
                EventSinks.Raise(m_itemAdd, item);
            }
            else if (e.Change == StoreChange.Modified)
            {
                EventSinks.Raise(m_itemChange, item);
            }
        }
    }
}
