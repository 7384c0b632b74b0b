/*
 * Stand-in for the MAPI subsystem of the Outlook host: ONE message store kept in a folder on disk.
 * Both host stand-ins sit on it (the Outlook object model and Garviria.Mapi), so what one writes
 * the other reads back.
 *
 * API in short:
 *   Session.Logon(profile)            a session; Profiles.SetStorePath(profile, dir) points a
 *     .OpenDefaultStore()             profile at a store folder (default: $MAPISTORE_PATH, else
 *     .GetMsgStoresTable/StatusTable  ~/.local/share/MapiStore/<profile>)
 *   Store.Open(dir)                   the store kept in dir (one instance per folder and process)
 *     .GetDefaultFolder(DefaultFolder), .RootFolder, .OpenEntry/OpenFolder/OpenMessage(entryId)
 *     .GetIdFromName(NamedProperty, create) / .GetNameFromId(id)   named properties (ids 0x8000+)
 *     .Changed                        raised after a folder or message is created, changed or deleted,
 *                                     on the thread that made the change (MAPI writes: the MAPI
 *                                     worker thread), outside the store's lock
 *   PropertyObject                    (Store, Folder, Message, Attachment) a property bag keyed by
 *     .GetProp(tag) / .SetProp(tag, value) / .DeleteProp(tag) / .GetPropTags() / .OpenPropertyStream
 *     tags are MAPI property tags (id << 16 | type), see PropTag; a named tag uses the id from
 *     GetIdFromName. Folders and the store write through at once; a message (with its attachments)
 *     is transacted: nothing is kept until Message.SaveChanges().
 *   Folder  .CreateFolder/GetFolders/FindFolder/Delete, .CreateMessage(associated),
 *           .GetMessages(associated), .DeleteMessages, .CopyMessage(id, dest, move),
 *           .GetContentsTable(associated), .GetHierarchyTable(deep)
 *   Message .SaveChanges, .CreateAttachment/OpenAttachment/DeleteAttachment/GetAttachmentTable
 *   Table   .SetColumns(tags), .Restrict(predicate over IPropertySource), .SortTable(SortOrder...),
 *           .GetRowCount, .SeekRow, .QueryRows(n) -> object[][] (one value per column, null if absent),
 *           .QueryRowSources(n) -> the rows as IPropertySource
 * Entry ids are 36 bytes: 4 zero flag bytes, the store's GUID, the object's GUID; record keys are
 * the object's GUID (16 bytes).
 * Properties as Garviria.Mapi.MapiFields reads them (both host stand-ins keep to this):
 *   user properties (Outlook UserProperties): string-named in PS_PUBLIC_STRINGS under their name,
 *   text PT_UNICODE, number PT_DOUBLE, yes/no PT_BOOLEAN, date PT_SYSTIME; categories:
 *   PS_PUBLIC_STRINGS "Keywords" PT_MV_UNICODE; task (PSETID_Task LIDs): status 0x8101 PT_LONG, percent complete 0x8102
 *   PT_DOUBLE (0..1), start 0x8104 and due 0x8105 PT_SYSTIME (the local date at midnight, kept as
 *   if UTC), date completed 0x810F PT_SYSTIME (UTC), actual work 0x8110 and total work 0x8111
 *   PT_LONG, complete 0x811C PT_BOOLEAN; appointment (PSETID_Appointment): location 0x8208, start
 *   0x820D, end 0x820E, all day 0x8215, recurring 0x8223, recurrence start 0x8235 and end 0x8236;
 *   reminder set PSETID_Common 0x8503; journal start PSETID_Log 0x8706; e-mail 1 display name
 *   PSETID_Address 0x8080; RTF body PR_RTF_COMPRESSED 0x10090102 in the compressed-RTF container's
 *   uncompressed ('MELA') form; importance PR_IMPORTANCE 0x00170003 (0 low, 1 normal, 2 high).
 *
 * On disk: <dir>/store.xml (store properties, named-property map, default folders) and one file
 * <dir>/objects/<guid>.xml per folder and message (attachments inside their message's file).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace MapiStore
{
    /// <summary>The standard folders every store has.</summary>
    public enum DefaultFolder
    {
        Root,
        IpmSubtree,
        Inbox,
        Outbox,
        SentItems,
        DeletedItems,
        Calendar,
        Contacts,
        Journal,
        Notes,
        Tasks,
        Drafts,
    }

    public enum StoreChange
    {
        Created,
        Modified,
        Deleted,
    }

    public sealed class StoreChangedEventArgs : EventArgs
    {
        public StoreChangedEventArgs(StoreChange change, byte[] entryId, byte[] parentEntryId, bool isFolder, bool isAssociated)
        {
            Change = change;
            EntryId = entryId;
            ParentEntryId = parentEntryId;
            IsFolder = isFolder;
            IsAssociated = isAssociated;
        }

        public StoreChange Change { get; private set; }
        public byte[] EntryId { get; private set; }
        public byte[] ParentEntryId { get; private set; }
        public bool IsFolder { get; private set; }
        public bool IsAssociated { get; private set; }
    }

    /// <summary>A named property: a property set and either a string name or a numeric id (LID).</summary>
    public sealed class NamedProperty
    {
        public NamedProperty(Guid propertySet, string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            PropertySet = propertySet;
            Name = name;
        }

        public NamedProperty(Guid propertySet, int lid)
        {
            PropertySet = propertySet;
            Lid = lid;
        }

        public Guid PropertySet { get; private set; }
        /// <summary>The string name, or null for an id-named property.</summary>
        public string Name { get; private set; }
        public int Lid { get; private set; }
        public bool IsString
        {
            get { return Name != null; }
        }

        public override bool Equals(object obj)
        {
            NamedProperty other = obj as NamedProperty;
            return other != null && other.PropertySet == PropertySet && other.Name == Name && (Name != null || other.Lid == Lid);
        }

        public override int GetHashCode()
        {
            return PropertySet.GetHashCode() ^ (Name != null ? Name.GetHashCode() : Lid);
        }

        public override string ToString()
        {
            return PropertySet.ToString("B") + (Name != null ? ":" + Name : ":0x" + Lid.ToString("X4"));
        }
    }

    internal struct PropValue
    {
        public ushort Type;
        public object Value;

        public PropValue(ushort type, object value)
        {
            Type = type;
            Value = value;
        }
    }

    /// <summary>The kept state of one folder or message.</summary>
    internal sealed class Record
    {
        public Guid Id;
        public Guid Parent;
        public bool IsFolder;
        public bool Associated;
        public long Sequence;
        public Dictionary<ushort, PropValue> Props = new Dictionary<ushort, PropValue>();
        public List<AttachRecord> Attachments = new List<AttachRecord>();
        public int NextAttachNum;
        public List<Guid> Children = new List<Guid>();
    }

    internal sealed class AttachRecord
    {
        public int Num;
        public Dictionary<ushort, PropValue> Props = new Dictionary<ushort, PropValue>();

        public AttachRecord Clone()
        {
            AttachRecord copy = new AttachRecord();
            copy.Num = Num;
            copy.Props = new Dictionary<ushort, PropValue>(Props);
            return copy;
        }
    }

    public sealed class Store : PropertyObject
    {
        static readonly Dictionary<string, Store> s_stores = new Dictionary<string, Store>();

        internal readonly object m_sync = new object();
        readonly string m_directory;
        Guid m_guid;
        readonly Dictionary<ushort, PropValue> m_props = new Dictionary<ushort, PropValue>();
        internal readonly Dictionary<Guid, Record> m_records = new Dictionary<Guid, Record>();
        readonly List<NamedProperty> m_named = new List<NamedProperty>();
        readonly Dictionary<NamedProperty, ushort> m_namedIds = new Dictionary<NamedProperty, ushort>();
        readonly Dictionary<DefaultFolder, Guid> m_defaultFolders = new Dictionary<DefaultFolder, Guid>();
        long m_sequence;

        /// <summary>Raised after a folder or message was created, changed or deleted.</summary>
        public event EventHandler<StoreChangedEventArgs> Changed;

        /// <summary>
        /// Opens the store kept in the folder, creating it with its standard folders when the folder
        /// holds none. Within one process a folder always gives the same instance.
        /// </summary>
        public static Store Open(string directory)
        {
            string fullPath = Path.GetFullPath(directory);
            lock (s_stores)
            {
                Store store;
                if (!s_stores.TryGetValue(fullPath, out store))
                {
                    store = new Store(fullPath);
                    s_stores[fullPath] = store;
                }
                return store;
            }
        }

        /// <summary>Forgets the instance of a folder, so that the next Open reads it from disk again.</summary>
        public static void Close(string directory)
        {
            lock (s_stores)
            {
                s_stores.Remove(Path.GetFullPath(directory));
            }
        }

        Store(string directory)
            : base(null)
        {
            m_directory = directory;
            Directory.CreateDirectory(ObjectsDirectory);
            if (File.Exists(StoreFile))
            {
                Load();
            }
            else
            {
                Create();
            }
        }

        public string DirectoryPath
        {
            get { return m_directory; }
        }

        public Guid StoreGuid
        {
            get { return m_guid; }
        }

        public byte[] EntryId
        {
            get { return MakeEntryId(m_guid); }
        }

        public string DisplayName
        {
            get { return (string)GetProp(PropTag.PR_DISPLAY_NAME); }
        }

        public object SyncRoot
        {
            get { return m_sync; }
        }

        public Folder RootFolder
        {
            get { return GetDefaultFolder(DefaultFolder.Root); }
        }

        public Folder GetDefaultFolder(DefaultFolder which)
        {
            return OpenFolder(GetDefaultFolderId(which));
        }

        public byte[] GetDefaultFolderId(DefaultFolder which)
        {
            lock (m_sync)
            {
                Guid id;
                return m_defaultFolders.TryGetValue(which, out id) && m_records.ContainsKey(id) ? MakeEntryId(id) : null;
            }
        }

        /// <summary>Opens a folder or message by entry id; null when the store holds no such object.</summary>
        public PropertyObject OpenEntry(byte[] entryId)
        {
            if (entryId != null && CompareEntryIds(entryId, EntryId))
            {
                return this;
            }
            lock (m_sync)
            {
                Record record = Find(entryId);
                if (record == null)
                {
                    return null;
                }
                if (record.IsFolder)
                {
                    return new Folder(this, record);
                }
                return new Message(this, record);
            }
        }

        public Folder OpenFolder(byte[] entryId)
        {
            return OpenEntry(entryId) as Folder;
        }

        public Message OpenMessage(byte[] entryId)
        {
            return OpenEntry(entryId) as Message;
        }

        /// <summary>The entry id of the object whose record key is given, or null.</summary>
        public byte[] EntryIdFromRecordKey(byte[] recordKey)
        {
            if (recordKey == null || recordKey.Length != 16)
            {
                return null;
            }
            Guid id = new Guid(recordKey);
            lock (m_sync)
            {
                return m_records.ContainsKey(id) ? MakeEntryId(id) : null;
            }
        }

        public bool IsEntryIdOfThisStore(byte[] entryId)
        {
            return entryId != null && entryId.Length == 36 && new Guid(Slice(entryId, 4)) == m_guid;
        }

        public static bool CompareEntryIds(byte[] entryId1, byte[] entryId2)
        {
            if (entryId1 == null || entryId2 == null || entryId1.Length != entryId2.Length)
            {
                return false;
            }
            for (int i = 0; i < entryId1.Length; i++)
            {
                if (entryId1[i] != entryId2[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The property id (0x8000 and up) of a named property; 0 when it has none and create is
        /// false.
        /// </summary>
        public ushort GetIdFromName(NamedProperty name, bool create)
        {
            lock (m_sync)
            {
                ushort id;
                if (m_namedIds.TryGetValue(name, out id))
                {
                    return id;
                }
                if (!create)
                {
                    return 0;
                }
                id = (ushort)(0x8000 + m_named.Count);
                m_named.Add(name);
                m_namedIds[name] = id;
                SaveStoreFile();
                return id;
            }
        }

        /// <summary>The named property behind a property id, or null.</summary>
        public NamedProperty GetNameFromId(ushort id)
        {
            lock (m_sync)
            {
                int index = id - 0x8000;
                return (index >= 0 && index < m_named.Count) ? m_named[index] : null;
            }
        }

        #region PropertyObject
        internal override Dictionary<ushort, PropValue> Values
        {
            get { return m_props; }
        }

        internal override object Computed(ushort id)
        {
            switch (id)
            {
                case 0x0FFF: // PR_ENTRYID
                case 0x0FFB: // PR_STORE_ENTRYID
                    return EntryId;
                case 0x0FF9: // PR_RECORD_KEY
                case 0x0FFA: // PR_STORE_RECORD_KEY
                    return m_guid.ToByteArray();
                case 0x0FFE: // PR_OBJECT_TYPE
                    return 1;
                case 0x35E0: return GetDefaultFolderId(DefaultFolder.IpmSubtree);
                case 0x35E2: return GetDefaultFolderId(DefaultFolder.Outbox);
                case 0x35E3: return GetDefaultFolderId(DefaultFolder.DeletedItems);
                case 0x35E4: return GetDefaultFolderId(DefaultFolder.SentItems);
            }
            return null;
        }

        internal override void OnPropsChanged()
        {
            SaveStoreFile();
        }
        #endregion

        #region Records
        internal static byte[] MakeEntryId(Guid storeGuid, Guid id)
        {
            byte[] entryId = new byte[36];
            Array.Copy(storeGuid.ToByteArray(), 0, entryId, 4, 16);
            Array.Copy(id.ToByteArray(), 0, entryId, 20, 16);
            return entryId;
        }

        internal byte[] MakeEntryId(Guid id)
        {
            return MakeEntryId(m_guid, id);
        }

        static byte[] Slice(byte[] bytes, int offset)
        {
            byte[] part = new byte[16];
            Array.Copy(bytes, offset, part, 0, 16);
            return part;
        }

        internal Record Find(byte[] entryId)
        {
            if (!IsEntryIdOfThisStore(entryId))
            {
                return null;
            }
            Record record;
            return m_records.TryGetValue(new Guid(Slice(entryId, 20)), out record) ? record : null;
        }

        internal Record NewRecord(Guid parent, bool isFolder, bool associated)
        {
            Record record = new Record();
            record.Id = Guid.NewGuid();
            record.Parent = parent;
            record.IsFolder = isFolder;
            record.Associated = associated;
            record.Sequence = ++m_sequence;
            return record;
        }

        /// <summary>Adds a record to the store and its parent and writes it.</summary>
        internal void AddRecord(Record record)
        {
            m_records[record.Id] = record;
            Record parent;
            if (m_records.TryGetValue(record.Parent, out parent) && !parent.Children.Contains(record.Id))
            {
                parent.Children.Add(record.Id);
            }
            SaveRecord(record);
        }

        /// <summary>Removes a record and everything below it.</summary>
        internal void RemoveRecord(Record record, List<StoreChangedEventArgs> changes)
        {
            foreach (Guid child in record.Children.ToArray())
            {
                Record childRecord;
                if (m_records.TryGetValue(child, out childRecord))
                {
                    RemoveRecord(childRecord, changes);
                }
            }
            m_records.Remove(record.Id);
            Record parent;
            if (m_records.TryGetValue(record.Parent, out parent))
            {
                parent.Children.Remove(record.Id);
            }
            File.Delete(RecordFile(record.Id));
            changes.Add(ChangeOf(StoreChange.Deleted, record));
        }

        internal StoreChangedEventArgs ChangeOf(StoreChange change, Record record)
        {
            return new StoreChangedEventArgs(change, MakeEntryId(record.Id),
                record.Parent == Guid.Empty ? null : MakeEntryId(record.Parent), record.IsFolder, record.Associated);
        }

        /// <summary>Raises Changed outside the store's lock.</summary>
        internal void Raise(IEnumerable<StoreChangedEventArgs> changes)
        {
            EventHandler<StoreChangedEventArgs> handler = Changed;
            if (handler == null)
            {
                return;
            }
            foreach (StoreChangedEventArgs change in changes)
            {
                handler(this, change);
            }
        }

        /// <summary>Values that the store keeps for a folder or message without their being set.</summary>
        internal object ComputedOf(Record record, ushort id)
        {
            switch (id)
            {
                case 0x0FFF: return MakeEntryId(record.Id); // PR_ENTRYID
                case 0x0FF9: // PR_RECORD_KEY
                case 0x0FF6: // PR_INSTANCE_KEY
                    return record.Id.ToByteArray();
                case 0x0E09: return record.Parent == Guid.Empty ? null : MakeEntryId(record.Parent); // PR_PARENT_ENTRYID
                case 0x0FFB: return EntryId; // PR_STORE_ENTRYID
                case 0x0FFA: return m_guid.ToByteArray(); // PR_STORE_RECORD_KEY
                case 0x0FFE: return record.IsFolder ? 3 : 5; // PR_OBJECT_TYPE
            }
            if (record.IsFolder)
            {
                switch (id)
                {
                    case 0x3602: return CountChildren(record, false, false); // PR_CONTENT_COUNT
                    case 0x3617: return CountChildren(record, false, true); // PR_ASSOC_CONTENT_COUNT
                    case 0x360A: return CountChildren(record, true, false) > 0; // PR_SUBFOLDERS
                    case 0x3601: return 1; // PR_FOLDER_TYPE: generic
                }
            }
            else if (id == 0x0E1B) // PR_HASATTACH
            {
                return record.Attachments.Count > 0;
            }
            return null;
        }

        int CountChildren(Record record, bool folders, bool associated)
        {
            int count = 0;
            foreach (Guid child in record.Children)
            {
                Record childRecord;
                if (m_records.TryGetValue(child, out childRecord) && childRecord.IsFolder == folders
                    && (folders || childRecord.Associated == associated))
                {
                    count++;
                }
            }
            return count;
        }
        #endregion

        #region Files
        string StoreFile
        {
            get { return Path.Combine(m_directory, "store.xml"); }
        }

        string ObjectsDirectory
        {
            get { return Path.Combine(m_directory, "objects"); }
        }

        string RecordFile(Guid id)
        {
            return Path.Combine(ObjectsDirectory, id.ToString("N") + ".xml");
        }

        void Create()
        {
            m_guid = Guid.NewGuid();
            m_props[PropTag.Id(PropTag.PR_DISPLAY_NAME)] = new PropValue(PropTag.PT_UNICODE, "Personal Folders");
            Record root = NewRecord(Guid.Empty, true, false);
            m_records[root.Id] = root;
            m_defaultFolders[DefaultFolder.Root] = root.Id;
            Record subtree = CreateStandardFolder(root, DefaultFolder.IpmSubtree, "Top of Personal Folders", null);
            CreateStandardFolder(subtree, DefaultFolder.Inbox, "Inbox", "IPF.Note");
            CreateStandardFolder(subtree, DefaultFolder.Outbox, "Outbox", "IPF.Note");
            CreateStandardFolder(subtree, DefaultFolder.SentItems, "Sent Items", "IPF.Note");
            CreateStandardFolder(subtree, DefaultFolder.DeletedItems, "Deleted Items", "IPF.Note");
            CreateStandardFolder(subtree, DefaultFolder.Calendar, "Calendar", "IPF.Appointment");
            CreateStandardFolder(subtree, DefaultFolder.Contacts, "Contacts", "IPF.Contact");
            CreateStandardFolder(subtree, DefaultFolder.Journal, "Journal", "IPF.Journal");
            CreateStandardFolder(subtree, DefaultFolder.Notes, "Notes", "IPF.StickyNote");
            CreateStandardFolder(subtree, DefaultFolder.Tasks, "Tasks", "IPF.Task");
            CreateStandardFolder(subtree, DefaultFolder.Drafts, "Drafts", "IPF.Note");
            SaveRecord(root);
            SaveStoreFile();
        }

        Record CreateStandardFolder(Record parent, DefaultFolder which, string name, string containerClass)
        {
            Record record = NewRecord(parent.Id, true, false);
            record.Props[PropTag.Id(PropTag.PR_DISPLAY_NAME)] = new PropValue(PropTag.PT_UNICODE, name);
            if (containerClass != null)
            {
                record.Props[PropTag.Id(PropTag.PR_CONTAINER_CLASS)] = new PropValue(PropTag.PT_UNICODE, containerClass);
            }
            AddRecord(record);
            m_defaultFolders[which] = record.Id;
            return record;
        }

        void Load()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(StoreFile);
            XmlElement top = doc.DocumentElement;
            m_guid = new Guid(top.GetAttribute("guid"));
            ReadProps(top, m_props);
            foreach (XmlElement named in top.SelectNodes("named/n"))
            {
                Guid set = new Guid(named.GetAttribute("set"));
                NamedProperty name = named.HasAttribute("name")
                    ? new NamedProperty(set, named.GetAttribute("name"))
                    : new NamedProperty(set, int.Parse(named.GetAttribute("lid")));
                m_namedIds[name] = (ushort)(0x8000 + m_named.Count);
                m_named.Add(name);
            }
            foreach (XmlElement folder in top.SelectNodes("default/f"))
            {
                m_defaultFolders[(DefaultFolder)Enum.Parse(typeof(DefaultFolder), folder.GetAttribute("which"))] = new Guid(folder.GetAttribute("id"));
            }
            List<Record> records = new List<Record>();
            foreach (string file in Directory.GetFiles(ObjectsDirectory, "*.xml"))
            {
                XmlDocument recordDoc = new XmlDocument();
                recordDoc.Load(file);
                XmlElement element = recordDoc.DocumentElement;
                Record record = new Record();
                record.Id = new Guid(element.GetAttribute("id"));
                record.Parent = element.HasAttribute("parent") ? new Guid(element.GetAttribute("parent")) : Guid.Empty;
                record.IsFolder = element.Name == "folder";
                record.Associated = element.GetAttribute("associated") == "1";
                record.Sequence = long.Parse(element.GetAttribute("seq"));
                record.NextAttachNum = element.HasAttribute("nextattach") ? int.Parse(element.GetAttribute("nextattach")) : 0;
                ReadProps(element, record.Props);
                foreach (XmlElement attach in element.SelectNodes("attach"))
                {
                    AttachRecord attachRecord = new AttachRecord();
                    attachRecord.Num = int.Parse(attach.GetAttribute("num"));
                    ReadProps(attach, attachRecord.Props);
                    record.Attachments.Add(attachRecord);
                }
                m_sequence = Math.Max(m_sequence, record.Sequence);
                records.Add(record);
                m_records[record.Id] = record;
            }
            records.Sort(delegate(Record a, Record b) { return a.Sequence.CompareTo(b.Sequence); });
            foreach (Record record in records)
            {
                Record parent;
                if (m_records.TryGetValue(record.Parent, out parent))
                {
                    parent.Children.Add(record.Id);
                }
            }
        }

        static void ReadProps(XmlElement element, Dictionary<ushort, PropValue> props)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement prop = node as XmlElement;
                if (prop == null || prop.Name != "p")
                {
                    continue;
                }
                uint tag = uint.Parse(prop.GetAttribute("t"), System.Globalization.NumberStyles.HexNumber);
                ushort type = PropTag.Type(tag);
                object value;
                if ((type & PropTag.MV_FLAG) != 0)
                {
                    List<object> items = new List<object>();
                    foreach (XmlElement item in prop.SelectNodes("v"))
                    {
                        items.Add(PropTag.Parse(ReadText(item), (ushort)(type & ~PropTag.MV_FLAG)));
                    }
                    value = PropTag.Coerce(items, type);
                }
                else
                {
                    value = PropTag.Parse(ReadText(prop), type);
                }
                props[PropTag.Id(tag)] = new PropValue(type, value);
            }
        }

        static string ReadText(XmlElement element)
        {
            return element.GetAttribute("enc") == "b64"
                ? Encoding.UTF8.GetString(Convert.FromBase64String(element.InnerText)) : element.InnerText;
        }

        static void WriteText(XmlWriter writer, string text)
        {
            bool plain = true;
            try
            {
                XmlConvert.VerifyXmlChars(text);
            }
            catch (XmlException)
            {
                plain = false;
            }
            if (plain && text.IndexOf('\r') < 0)
            {
                writer.WriteString(text);
            }
            else
            {
                writer.WriteAttributeString("enc", "b64");
                writer.WriteString(Convert.ToBase64String(Encoding.UTF8.GetBytes(text)));
            }
        }

        static void WriteProps(XmlWriter writer, Dictionary<ushort, PropValue> props)
        {
            foreach (KeyValuePair<ushort, PropValue> pair in props)
            {
                writer.WriteStartElement("p");
                writer.WriteAttributeString("t", PropTag.Make(pair.Key, pair.Value.Type).ToString("X8"));
                if ((pair.Value.Type & PropTag.MV_FLAG) != 0)
                {
                    foreach (object item in (Array)pair.Value.Value)
                    {
                        writer.WriteStartElement("v");
                        WriteText(writer, PropTag.Format(item));
                        writer.WriteEndElement();
                    }
                }
                else
                {
                    WriteText(writer, PropTag.Format(pair.Value.Value));
                }
                writer.WriteEndElement();
            }
        }

        static void WriteFile(string path, Action<XmlWriter> write)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            string temp = path + ".tmp";
            using (XmlWriter writer = XmlWriter.Create(temp, settings))
            {
                write(writer);
            }
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            File.Move(temp, path);
        }

        internal void SaveStoreFile()
        {
            WriteFile(StoreFile, delegate(XmlWriter writer)
            {
                writer.WriteStartElement("store");
                writer.WriteAttributeString("guid", m_guid.ToString("D"));
                WriteProps(writer, m_props);
                writer.WriteStartElement("named");
                foreach (NamedProperty name in m_named)
                {
                    writer.WriteStartElement("n");
                    writer.WriteAttributeString("set", name.PropertySet.ToString("D"));
                    if (name.IsString)
                    {
                        writer.WriteAttributeString("name", name.Name);
                    }
                    else
                    {
                        writer.WriteAttributeString("lid", name.Lid.ToString());
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteStartElement("default");
                foreach (KeyValuePair<DefaultFolder, Guid> pair in m_defaultFolders)
                {
                    writer.WriteStartElement("f");
                    writer.WriteAttributeString("which", pair.Key.ToString());
                    writer.WriteAttributeString("id", pair.Value.ToString("D"));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
        }

        internal void SaveRecord(Record record)
        {
            WriteFile(RecordFile(record.Id), delegate(XmlWriter writer)
            {
                writer.WriteStartElement(record.IsFolder ? "folder" : "message");
                writer.WriteAttributeString("id", record.Id.ToString("D"));
                if (record.Parent != Guid.Empty)
                {
                    writer.WriteAttributeString("parent", record.Parent.ToString("D"));
                }
                writer.WriteAttributeString("seq", record.Sequence.ToString());
                if (record.Associated)
                {
                    writer.WriteAttributeString("associated", "1");
                }
                if (!record.IsFolder)
                {
                    writer.WriteAttributeString("nextattach", record.NextAttachNum.ToString());
                }
                WriteProps(writer, record.Props);
                foreach (AttachRecord attach in record.Attachments)
                {
                    writer.WriteStartElement("attach");
                    writer.WriteAttributeString("num", attach.Num.ToString());
                    WriteProps(writer, attach.Props);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            });
        }
        #endregion
    }
}
