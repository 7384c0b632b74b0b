/*
 * Stand-in for the MAPI subsystem: a folder of the store (IMAPIFolder). A folder's properties are
 * kept as soon as they are set; its messages and subfolders are listed in creation order.
 */
using System;
using System.Collections.Generic;

namespace MapiStore
{
    public sealed class Folder : PropertyObject
    {
        readonly Record m_record;

        internal Folder(Store store, Record record)
            : base(store)
        {
            m_record = record;
        }

        public byte[] EntryId
        {
            get { return Store.MakeEntryId(m_record.Id); }
        }

        public byte[] RecordKey
        {
            get { return m_record.Id.ToByteArray(); }
        }

        /// <summary>The parent's entry id; null for the root folder.</summary>
        public byte[] ParentEntryId
        {
            get { return m_record.Parent == Guid.Empty ? null : Store.MakeEntryId(m_record.Parent); }
        }

        public Folder Parent
        {
            get { return m_record.Parent == Guid.Empty ? null : Store.OpenFolder(ParentEntryId); }
        }

        public string Name
        {
            get { return (string)GetProp(PropTag.PR_DISPLAY_NAME); }
            set { SetProp(PropTag.PR_DISPLAY_NAME, value); }
        }

        /// <summary>False once the folder was deleted.</summary>
        public bool Exists
        {
            get
            {
                lock (Store.m_sync)
                {
                    return Store.m_records.ContainsKey(m_record.Id);
                }
            }
        }

        internal override Dictionary<ushort, PropValue> Values
        {
            get { return m_record.Props; }
        }

        internal override object Computed(ushort id)
        {
            return Store.ComputedOf(m_record, id);
        }

        internal override void OnPropsChanged()
        {
            if (Store.m_records.ContainsKey(m_record.Id))
            {
                Store.SaveRecord(m_record);
            }
        }

        internal override void AfterPropsChanged()
        {
            if (Exists)
            {
                Store.Raise(new StoreChangedEventArgs[] { Store.ChangeOf(StoreChange.Modified, m_record) });
            }
        }

        /// <summary>Creates a subfolder; with openIfExists an existing one of that name is returned.</summary>
        public Folder CreateFolder(string name, string containerClass, bool openIfExists)
        {
            Record record;
            lock (Store.m_sync)
            {
                Folder existing = FindFolder(name);
                if (existing != null)
                {
                    if (openIfExists)
                    {
                        return existing;
                    }
                    throw new InvalidOperationException("A folder named '" + name + "' already exists.");
                }
                record = Store.NewRecord(m_record.Id, true, false);
                record.Props[PropTag.Id(PropTag.PR_DISPLAY_NAME)] = new PropValue(PropTag.PT_UNICODE, name);
                if (containerClass != null)
                {
                    record.Props[PropTag.Id(PropTag.PR_CONTAINER_CLASS)] = new PropValue(PropTag.PT_UNICODE, containerClass);
                }
                Store.AddRecord(record);
            }
            Store.Raise(new StoreChangedEventArgs[] { Store.ChangeOf(StoreChange.Created, record) });
            return new Folder(Store, record);
        }

        public Folder[] GetFolders()
        {
            lock (Store.m_sync)
            {
                List<Folder> folders = new List<Folder>();
                foreach (Record child in Children(true, false))
                {
                    folders.Add(new Folder(Store, child));
                }
                return folders.ToArray();
            }
        }

        /// <summary>The subfolder of that name (case-insensitive), or null.</summary>
        public Folder FindFolder(string name)
        {
            foreach (Folder folder in GetFolders())
            {
                if (string.Equals(folder.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return folder;
                }
            }
            return null;
        }

        /// <summary>Deletes the folder with all its messages and subfolders.</summary>
        public void Delete()
        {
            List<StoreChangedEventArgs> changes = new List<StoreChangedEventArgs>();
            lock (Store.m_sync)
            {
                if (m_record.Parent == Guid.Empty)
                {
                    throw new InvalidOperationException("The root folder cannot be deleted.");
                }
                Store.RemoveRecord(m_record, changes);
            }
            Store.Raise(changes);
        }

        /// <summary>A new message of this folder; it is kept from its first SaveChanges on.</summary>
        public Message CreateMessage(bool associated)
        {
            lock (Store.m_sync)
            {
                return new Message(Store, Store.NewRecord(m_record.Id, false, associated), true);
            }
        }

        /// <summary>The folder's (normal or associated) messages, each opened.</summary>
        public Message[] GetMessages(bool associated)
        {
            lock (Store.m_sync)
            {
                List<Message> messages = new List<Message>();
                foreach (Record child in Children(false, associated))
                {
                    messages.Add(new Message(Store, child));
                }
                return messages.ToArray();
            }
        }

        /// <summary>
        /// An entry id that names no message of this folder throws here, at the point it is
        /// reached, whereas MAPI's IMAPIFolder::DeleteMessages deletes the messages it can and
        /// reports MAPI_W_PARTIAL_COMPLETION.
        /// </summary>
        public void DeleteMessages(params byte[][] entryIds)
        {
            List<StoreChangedEventArgs> changes = new List<StoreChangedEventArgs>();
            lock (Store.m_sync)
            {
                foreach (byte[] entryId in entryIds)
                {
                    Record record = Store.Find(entryId);
                    if (record == null || record.IsFolder || record.Parent != m_record.Id)
                    {
                        throw new ArgumentException("The folder holds no such message.", "entryIds");
                    }
                    Store.RemoveRecord(record, changes);
                }
            }
            Store.Raise(changes);
        }

        /// <summary>Copies (or moves) a message of this folder into another; returns the new entry id.</summary>
        public byte[] CopyMessage(byte[] entryId, Folder destination, bool move)
        {
            List<StoreChangedEventArgs> changes = new List<StoreChangedEventArgs>();
            Record copy;
            lock (Store.m_sync)
            {
                Record record = Store.Find(entryId);
                if (record == null || record.IsFolder || record.Parent != m_record.Id)
                {
                    throw new ArgumentException("The folder holds no such message.", "entryId");
                }
                copy = Store.NewRecord(destination.m_record.Id, false, record.Associated);
                copy.Props = new Dictionary<ushort, PropValue>(record.Props);
                foreach (AttachRecord attach in record.Attachments)
                {
                    copy.Attachments.Add(attach.Clone());
                }
                copy.NextAttachNum = record.NextAttachNum;
                Store.AddRecord(copy);
                changes.Add(Store.ChangeOf(StoreChange.Created, copy));
                if (move)
                {
                    Store.RemoveRecord(record, changes);
                }
            }
            Store.Raise(changes);
            return Store.MakeEntryId(copy.Id);
        }

        /// <summary>A table of the folder's normal or associated messages.</summary>
        public Table GetContentsTable(bool associated)
        {
            return new Table(Store, delegate
            {
                List<IPropertySource> rows = new List<IPropertySource>();
                foreach (Record child in Children(false, associated))
                {
                    rows.Add(new RecordRow(Store, child, 0));
                }
                return rows;
            });
        }

        /// <summary>A table of the subfolders; deep lists every level below (PR_DEPTH from 1).</summary>
        public Table GetHierarchyTable(bool deep)
        {
            return new Table(Store, delegate
            {
                List<IPropertySource> rows = new List<IPropertySource>();
                AddFolderRows(m_record, deep, 1, rows);
                return rows;
            });
        }

        void AddFolderRows(Record record, bool deep, int depth, List<IPropertySource> rows)
        {
            foreach (Guid child in record.Children)
            {
                Record childRecord;
                if (Store.m_records.TryGetValue(child, out childRecord) && childRecord.IsFolder)
                {
                    rows.Add(new RecordRow(Store, childRecord, depth));
                    if (deep)
                    {
                        AddFolderRows(childRecord, true, depth + 1, rows);
                    }
                }
            }
        }

        List<Record> Children(bool folders, bool associated)
        {
            List<Record> children = new List<Record>();
            foreach (Guid child in m_record.Children)
            {
                Record childRecord;
                if (Store.m_records.TryGetValue(child, out childRecord) && childRecord.IsFolder == folders
                    && (folders || childRecord.Associated == associated))
                {
                    children.Add(childRecord);
                }
            }
            return children;
        }
    }

    /// <summary>A table row over the kept state of a folder or message.</summary>
    internal sealed class RecordRow : IPropertySource
    {
        readonly Store m_store;
        readonly Record m_record;
        readonly int m_depth;

        public RecordRow(Store store, Record record, int depth)
        {
            m_store = store;
            m_record = record;
            m_depth = depth;
        }

        public object GetProp(uint propTag)
        {
            ushort id = PropTag.Id(propTag);
            if (id == PropTag.Id(PropTag.PR_DEPTH) && m_record.IsFolder)
            {
                return m_depth;
            }
            object value = m_store.ComputedOf(m_record, id);
            if (value == null)
            {
                PropValue stored;
                if (!m_record.Props.TryGetValue(id, out stored))
                {
                    return null;
                }
                value = stored.Value;
            }
            try
            {
                return PropTag.Coerce(value, PropTag.Type(propTag));
            }
            catch (Exception)
            {
                return value;
            }
        }
    }
}
