/*
 * Stand-in for the MAPI subsystem: a message (IMessage) and its attachments (IAttach). A message is
 * transacted: an opened message works on its own copy, and SaveChanges writes the properties that
 * changed (and the attachments) into the store, stamps PR_LAST_MODIFICATION_TIME (and
 * PR_CREATION_TIME for a new message) and raises Store.Changed.
 */
using System;
using System.Collections.Generic;

namespace MapiStore
{
    public sealed class Message : PropertyObject
    {
        readonly Record m_record;
        bool m_new;
        Dictionary<ushort, PropValue> m_original;
        Dictionary<ushort, PropValue> m_working;
        internal List<AttachRecord> m_attachments;
        internal bool m_attachmentsChanged;
        int m_nextAttachNum;

        internal Message(Store store, Record record)
            : this(store, record, false)
        {
        }

        internal Message(Store store, Record record, bool isNew)
            : base(store)
        {
            m_record = record;
            m_new = isNew;
            Reload();
        }

        void Reload()
        {
            m_original = new Dictionary<ushort, PropValue>(m_record.Props);
            m_working = new Dictionary<ushort, PropValue>(m_record.Props);
            m_attachments = new List<AttachRecord>();
            foreach (AttachRecord attach in m_record.Attachments)
            {
                m_attachments.Add(attach.Clone());
            }
            m_nextAttachNum = m_record.NextAttachNum;
            m_attachmentsChanged = false;
        }

        public byte[] EntryId
        {
            get { return Store.MakeEntryId(m_record.Id); }
        }

        public byte[] RecordKey
        {
            get { return m_record.Id.ToByteArray(); }
        }

        public byte[] ParentEntryId
        {
            get { return Store.MakeEntryId(m_record.Parent); }
        }

        public bool IsAssociated
        {
            get { return m_record.Associated; }
        }

        /// <summary>True until the first SaveChanges of a created message.</summary>
        public bool IsNew
        {
            get { return m_new; }
        }

        internal override Dictionary<ushort, PropValue> Values
        {
            get { return m_working; }
        }

        internal override object Computed(ushort id)
        {
            if (id == PropTag.Id(PropTag.PR_HASATTACH))
            {
                return m_attachments.Count > 0;
            }
            return Store.ComputedOf(m_record, id);
        }

        /// <summary>Keeps the message: its changed properties and its attachments.</summary>
        public override void SaveChanges()
        {
            StoreChangedEventArgs change;
            lock (Store.m_sync)
            {
                if (!m_new && !Store.m_records.ContainsKey(m_record.Id))
                {
                    throw new InvalidOperationException("The message was deleted.");
                }
                foreach (KeyValuePair<ushort, PropValue> pair in m_working)
                {
                    PropValue original;
                    if (!m_original.TryGetValue(pair.Key, out original) || !ReferenceEquals(original.Value, pair.Value.Value))
                    {
                        m_record.Props[pair.Key] = pair.Value;
                    }
                }
                foreach (ushort id in m_original.Keys)
                {
                    if (!m_working.ContainsKey(id))
                    {
                        m_record.Props.Remove(id);
                    }
                }
                DateTime now = DateTime.UtcNow;
                if (m_new && !m_record.Props.ContainsKey(PropTag.Id(PropTag.PR_CREATION_TIME)))
                {
                    m_record.Props[PropTag.Id(PropTag.PR_CREATION_TIME)] = new PropValue(PropTag.PT_SYSTIME, now);
                }
                m_record.Props[PropTag.Id(PropTag.PR_LAST_MODIFICATION_TIME)] = new PropValue(PropTag.PT_SYSTIME, now);
                if (m_attachmentsChanged || m_new)
                {
                    m_record.Attachments = new List<AttachRecord>();
                    foreach (AttachRecord attach in m_attachments)
                    {
                        m_record.Attachments.Add(attach.Clone());
                    }
                    m_record.NextAttachNum = Math.Max(m_record.NextAttachNum, m_nextAttachNum);
                }
                if (m_new)
                {
                    Store.AddRecord(m_record);
                    change = Store.ChangeOf(StoreChange.Created, m_record);
                }
                else
                {
                    Store.SaveRecord(m_record);
                    change = Store.ChangeOf(StoreChange.Modified, m_record);
                }
                m_new = false;
                // Unlike MAPI, whose SaveChanges takes flags and, when neither KEEP_OPEN_READONLY
                // nor KEEP_OPEN_READWRITE is passed, leaves the object unfit for further use, this
                // stub takes no flags. Reloading from the saved record here leaves the message
                // open read-write, as KEEP_OPEN_READWRITE would. Its working copy becomes the new
                // baseline for the next SaveChanges.
                Reload();
            }
            Store.Raise(new StoreChangedEventArgs[] { change });
        }

        public Attachment CreateAttachment()
        {
            lock (Store.m_sync)
            {
                AttachRecord attach = new AttachRecord();
                attach.Num = m_nextAttachNum++;
                m_attachments.Add(attach);
                m_attachmentsChanged = true;
                return new Attachment(this, attach);
            }
        }

        /// <summary>The attachment of that number, or null.</summary>
        public Attachment OpenAttachment(int attachNum)
        {
            // A missing attachment number gives null in this stub, unlike MAPI, whose OpenAttach
            // fails with MAPI_E_NOT_FOUND.
            lock (Store.m_sync)
            {
                AttachRecord attach = FindAttachment(attachNum);
                return attach == null ? null : new Attachment(this, attach);
            }
        }

        public void DeleteAttachment(int attachNum)
        {
            lock (Store.m_sync)
            {
                AttachRecord attach = FindAttachment(attachNum);
                if (attach == null)
                {
                    throw new ArgumentException("The message has no such attachment.", "attachNum");
                }
                m_attachments.Remove(attach);
                m_attachmentsChanged = true;
            }
        }

        /// <summary>A table of the attachments as this message holds them now.</summary>
        public Table GetAttachmentTable()
        {
            return new Table(Store, delegate
            {
                List<IPropertySource> rows = new List<IPropertySource>();
                foreach (AttachRecord attach in m_attachments)
                {
                    rows.Add(new Attachment(this, attach));
                }
                return rows;
            });
        }

        AttachRecord FindAttachment(int attachNum)
        {
            foreach (AttachRecord attach in m_attachments)
            {
                if (attach.Num == attachNum)
                {
                    return attach;
                }
            }
            return null;
        }
    }

    /// <summary>An attachment; it is kept with its message's SaveChanges.</summary>
    public sealed class Attachment : PropertyObject
    {
        readonly Message m_message;
        readonly AttachRecord m_record;

        internal Attachment(Message message, AttachRecord record)
            : base(message.Store)
        {
            m_message = message;
            m_record = record;
        }

        public int Number
        {
            get { return m_record.Num; }
        }

        public Message Message
        {
            get { return m_message; }
        }

        internal override Dictionary<ushort, PropValue> Values
        {
            get { return m_record.Props; }
        }

        internal override object Computed(ushort id)
        {
            if (id == PropTag.Id(PropTag.PR_ATTACH_NUM))
            {
                return m_record.Num;
            }
            if (id == PropTag.Id(PropTag.PR_OBJECT_TYPE))
            {
                return 7;
            }
            if (id == PropTag.Id(PropTag.PR_RECORD_KEY))
            {
                return BitConverter.GetBytes(m_record.Num);
            }
            return null;
        }

        internal override void OnPropsChanged()
        {
            m_message.m_attachmentsChanged = true;
        }
    }
}
