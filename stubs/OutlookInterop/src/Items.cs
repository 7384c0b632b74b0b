/*
 * Stand-in for the Outlook object model, part of the Outlook host stand-in: the items (task,
 * appointment, mail, note, journal, contact and the rarer kinds), each over one message of the
 * MapiStore stand-in. Changes are kept by Save(); user properties are named properties in
 * PS_PUBLIC_STRINGS under their name, so MAPI readers see them. PrintOut() queues a job file in the
 * print system stand-in's folder, as PrintPress (stubs/win32) does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using MapiStore;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>The members the add-in calls through the appointment's interface by reflection.</summary>
    public interface _AppointmentItem
    {
        object Parent { get; }
        string EntryID { get; }
        void Delete();
    }
    public interface _ContactItem { }
    public interface _DistListItem { }
    public interface _DocumentItem { }
    public interface _JournalItem { }
    /// <summary>The members the add-in calls through the mail's interface by reflection.</summary>
    public interface _MailItem
    {
        object Parent { get; }
        string EntryID { get; }
        void Delete();
    }
    public interface _MeetingItem { }
    /// <summary>The members the add-in calls through the note's interface by reflection.</summary>
    public interface _NoteItem
    {
        object Parent { get; }
        string EntryID { get; }
        void Delete();
    }
    public interface _PostItem { }
    public interface _RemoteItem { }
    public interface _ReportItem { }
    /// <summary>The members the add-in calls through the task's interface by reflection.</summary>
    public interface _TaskItem
    {
        object Parent { get; }
        string EntryID { get; }
        void Delete();
    }
    public interface _TaskRequestAcceptItem { }
    public interface _TaskRequestDeclineItem { }
    public interface _TaskRequestItem { }
    public interface _TaskRequestUpdateItem { }

    /// <summary>What every item has; the item kinds below add their own fields.</summary>
    public abstract class OutlookItem
    {
        internal readonly NameSpace m_session;
        internal readonly Message m_message;
        private bool m_saved;

        internal OutlookItem(NameSpace session, Message message, bool saved)
        {
            m_session = session;
            m_message = message;
            m_saved = saved;
        }

        internal static string MessageClassOf(OlItemType type)
        {
            switch (type)
            {
                case OlItemType.olAppointmentItem: return "IPM.Appointment";
                case OlItemType.olContactItem: return "IPM.Contact";
                case OlItemType.olTaskItem: return "IPM.Task";
                case OlItemType.olJournalItem: return "IPM.Activity";
                case OlItemType.olNoteItem: return "IPM.StickyNote";
                case OlItemType.olPostItem: return "IPM.Post";
                default: return "IPM.Note";
            }
        }

        /// <summary>The object-model item for a stored message, chosen by its message class.</summary>
        internal static OutlookItem Wrap(NameSpace session, Message message, bool saved)
        {
            string messageClass = Convert.ToString(message.GetProp(PropTag.PR_MESSAGE_CLASS)) ?? "";
            if (Starts(messageClass, "IPM.TaskRequest")) return new TaskRequestItem(session, message, saved);
            if (Starts(messageClass, "IPM.Task")) return new TaskItem(session, message, saved);
            if (Starts(messageClass, "IPM.Appointment")) return new AppointmentItem(session, message, saved);
            if (Starts(messageClass, "IPM.Schedule.Meeting")) return new MeetingItem(session, message, saved);
            if (Starts(messageClass, "IPM.StickyNote")) return new NoteItem(session, message, saved);
            if (Starts(messageClass, "IPM.Activity")) return new JournalItem(session, message, saved);
            if (Starts(messageClass, "IPM.Contact")) return new ContactItem(session, message, saved);
            if (Starts(messageClass, "IPM.Post")) return new PostItem(session, message, saved);
            if (Starts(messageClass, "IPM.Document")) return new DocumentItem(session, message, saved);
            if (Starts(messageClass, "REPORT.")) return new ReportItem(session, message, saved);
            return new MailItem(session, message, saved);
        }

        private static bool Starts(string messageClass, string prefix)
        {
            return messageClass.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }

        public Application Application
        {
            get { return m_session.Application; }
        }

        public NameSpace Session
        {
            get { return m_session; }
        }

        /// <summary>The folder that holds the item.</summary>
        public object Parent
        {
            get { return new MAPIFolder(m_session, m_session.Store.OpenFolder(m_message.ParentEntryId)); }
        }

        /// <summary>The entry id in hex; empty until the item is first saved.</summary>
        public string EntryID
        {
            get { return m_saved ? Props.ToHex(m_message.EntryId) : ""; }
        }

        public bool Saved
        {
            get { return m_saved && !m_dirty; }
        }

        private bool m_dirty;

        internal object Get(PropDef def)
        {
            return Props.Get(m_message, def);
        }

        internal void Set(PropDef def, object value)
        {
            Props.Set(m_message, def, value);
            m_dirty = true;
        }

        internal DateTime GetDate(PropDef def)
        {
            return Props.GetDate(m_message, def);
        }

        internal void SetDate(PropDef def, DateTime value)
        {
            Props.SetDate(m_message, def, value);
            m_dirty = true;
        }

        public virtual string Subject
        {
            get { return Props.GetString(m_message, Props.Subject); }
            set { Set(Props.Subject, value); }
        }

        public string Body
        {
            get { return Props.GetString(m_message, Props.Body); }
            // A new plain-text body replaces the RTF one, as Outlook's does; MAPI readers then
            // build the RTF from the text.
            set { Set(Props.Body, value); Set(Props.RtfCompressed, null); }
        }

        public string MessageClass
        {
            get { return Props.GetString(m_message, Props.MessageClass); }
            set { Set(Props.MessageClass, value); }
        }

        /// <summary>The categories, joined with ", ".</summary>
        public string Categories
        {
            get { return string.Join(", ", CategoryList()); }
            set
            {
                List<string> list = new List<string>();
                foreach (string entry in (value ?? "").Split(','))
                {
                    if (entry.Trim().Length > 0)
                    {
                        list.Add(entry.Trim());
                    }
                }
                Set(Props.Categories, list.Count == 0 ? null : list.ToArray());
            }
        }

        internal string[] CategoryList()
        {
            return Get(Props.Categories) as string[] ?? new string[0];
        }

        public OlImportance Importance
        {
            get { return (OlImportance)Props.GetInt(m_message, Props.Importance, (int)OlImportance.olImportanceNormal); }
            set { Set(Props.Importance, (int)value); }
        }

        public DateTime CreationTime
        {
            get { return GetDate(Props.CreationTime); }
        }

        public DateTime LastModificationTime
        {
            get { return GetDate(Props.LastModificationTime); }
        }

        public UserProperties UserProperties
        {
            get { return new UserProperties(this); }
        }

        public Attachments Attachments
        {
            get { return new Attachments(this); }
        }

        /// <summary>Kept in PR_MESSAGE_FLAGS (MSGFLAG_READ = 1).</summary>
        public bool UnRead
        {
            get { return (Props.GetInt(m_message, Props.MessageFlags, 1) & 1) == 0; }
            set
            {
                int flags = Props.GetInt(m_message, Props.MessageFlags, 1);
                Set(Props.MessageFlags, value ? flags & ~1 : flags | 1);
            }
        }

        /// <summary>Keeps the item's changes in the store.</summary>
        public void Save()
        {
            DateTime now = DateTime.UtcNow;
            if (!m_saved)
            {
                m_message.SetProp(PropTag.PR_CREATION_TIME, now);
            }
            m_message.SetProp(PropTag.PR_LAST_MODIFICATION_TIME, now);
            m_message.SaveChanges();
            m_saved = true;
            m_dirty = false;
        }

        public virtual void Delete()
        {
            if (m_saved)
            {
                m_session.Store.OpenFolder(m_message.ParentEntryId).DeleteMessages(m_message.EntryId);
            }
        }

        /// <summary>Opens an inspector window on the item; modal (true or 1), it returns when the window closes.</summary>
        public void Display(object Modal)
        {
            m_session.Application.Inspectors.Add(this, true.Equals(Modal) || 1.Equals(Modal));
        }

        public Inspector GetInspector
        {
            get
            {
                foreach (Inspector inspector in m_session.Application.Inspectors)
                {
                    if (inspector.CurrentItem == this)
                    {
                        return inspector;
                    }
                }
                return m_session.Application.Inspectors.Add(this);
            }
        }

        public void Close(OlInspectorClose SaveMode)
        {
            if (SaveMode == OlInspectorClose.olSave)
            {
                Save();
            }
            foreach (Inspector inspector in m_session.Application.Inspectors)
            {
                if (inspector.CurrentItem == this)
                {
                    inspector.Close(OlInspectorClose.olDiscard);
                }
            }
        }

        /// <summary>A saved copy of the item in the same folder.</summary>
        public object Copy()
        {
            if (!m_saved || m_dirty)
            {
                Save();
            }
            Folder folder = m_session.Store.OpenFolder(m_message.ParentEntryId);
            return Wrap(m_session, m_session.Store.OpenMessage(folder.CopyMessage(m_message.EntryId, folder, false)), true);
        }

        public object Move(MAPIFolder DestFldr)
        {
            if (!m_saved || m_dirty)
            {
                Save();
            }
            Folder folder = m_session.Store.OpenFolder(m_message.ParentEntryId);
            return Wrap(m_session, m_session.Store.OpenMessage(folder.CopyMessage(m_message.EntryId, DestFldr.StoreFolder, true)), true);
        }

        /// <summary>Outlook prints the item on the default printer; the stand-in queues it as the print system
        /// stand-in queues PrintPress's jobs (stubs/win32): a numbered job file under &lt;print system&gt;/printout/
        /// ($PRINT_SYSTEM_DIR, else ~/.printsystem) holding the item's message class and subject.</summary>
        public void PrintOut()
        {
            string dir = Environment.GetEnvironmentVariable("PRINT_SYSTEM_DIR");
            if (string.IsNullOrEmpty(dir))
            {
                dir = System.IO.Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "/tmp", ".printsystem");
            }
            dir = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(dir, "printout")).FullName;
            string path = null;
            for (int n = 1; n < 100000; n++)
            {
                path = System.IO.Path.Combine(dir, string.Format("job{0:D5}.txt", n));
                if (!System.IO.File.Exists(path))
                {
                    break;
                }
            }
            System.IO.File.WriteAllText(path, "messageClass=" + MessageClass + "\nsubject=" + Subject + "\n");
        }

        public override bool Equals(object obj)
        {
            OutlookItem other = obj as OutlookItem;
            return other != null && (ReferenceEquals(other, this) || (m_saved && other.m_saved && Store.CompareEntryIds(other.m_message.EntryId, m_message.EntryId)));
        }

        public override int GetHashCode()
        {
            return Props.ToHex(m_message.EntryId).GetHashCode();
        }
    }

    public class TaskItem : OutlookItem, _TaskItem
    {
        internal TaskItem(NameSpace session, Message message, bool saved) : base(session, message, saved) { }

        public DateTime StartDate
        {
            get { return GetDate(Props.TaskStartDate); }
            set { SetDate(Props.TaskStartDate, value); }
        }

        public DateTime DueDate
        {
            get { return GetDate(Props.TaskDueDate); }
            set { SetDate(Props.TaskDueDate, value); }
        }

        public DateTime DateCompleted
        {
            get { return GetDate(Props.DateCompleted); }
            set { SetDate(Props.DateCompleted, value); }
        }

        /// <summary>Setting it also sets Status, PercentComplete and DateCompleted, as Outlook does.</summary>
        public bool Complete
        {
            get { return Props.GetBool(m_message, Props.TaskComplete); }
            set
            {
                Set(Props.TaskComplete, value);
                if (value)
                {
                    Set(Props.TaskStatus, (int)OlTaskStatus.olTaskComplete);
                    Set(Props.PercentComplete, 1.0);
                    if (DateCompleted.Year >= 4501)
                    {
                        DateCompleted = DateTime.Today;
                    }
                }
                else if (Status == OlTaskStatus.olTaskComplete)
                {
                    Set(Props.TaskStatus, (int)OlTaskStatus.olTaskNotStarted);
                    Set(Props.PercentComplete, 0.0);
                    DateCompleted = Props.NoDate;
                }
            }
        }

        public OlTaskStatus Status
        {
            get { return (OlTaskStatus)Props.GetInt(m_message, Props.TaskStatus, 0); }
            set
            {
                if ((value == OlTaskStatus.olTaskComplete) != Complete)
                {
                    Complete = value == OlTaskStatus.olTaskComplete;
                }
                Set(Props.TaskStatus, (int)value);
            }
        }

        /// <summary>0 to 100 (kept as a fraction, as Outlook keeps it).</summary>
        /// <summary>
        /// Setting it also moves Status as Outlook does: 100 completes the task, less reopens a
        /// complete one, and a task not started or in progress is in progress above 0.
        /// </summary>
        public int PercentComplete
        {
            get
            {
                object value = Get(Props.PercentComplete);
                return value == null ? 0 : (int)Math.Round(Convert.ToDouble(value, CultureInfo.InvariantCulture) * 100);
            }
            set
            {
                if ((value >= 100) != Complete)
                {
                    Complete = value >= 100;
                }
                Set(Props.PercentComplete, value / 100.0);
                if (value < 100 && (Status == OlTaskStatus.olTaskNotStarted || Status == OlTaskStatus.olTaskInProgress))
                {
                    Set(Props.TaskStatus, (int)(value > 0 ? OlTaskStatus.olTaskInProgress : OlTaskStatus.olTaskNotStarted));
                }
            }
        }

        public int TotalWork
        {
            get { return Props.GetInt(m_message, Props.TotalWork, 0); }
            set { Set(Props.TotalWork, value); }
        }

        public int ActualWork
        {
            get { return Props.GetInt(m_message, Props.ActualWork, 0); }
            set { Set(Props.ActualWork, value); }
        }

        public string Owner
        {
            get { return Props.GetString(m_message, Props.Owner); }
            set { Set(Props.Owner, value); }
        }

        public OlTaskOwnership Ownership
        {
            get { return (OlTaskOwnership)Props.GetInt(m_message, Props.Ownership, 0); }
        }

        public bool ReminderSet
        {
            get { return Props.GetBool(m_message, Props.ReminderSet); }
            set { Set(Props.ReminderSet, value); }
        }

        public DateTime ReminderTime
        {
            get { return GetDate(Props.ReminderTime); }
            set { SetDate(Props.ReminderTime, value); }
        }

        public void MarkComplete()
        {
            Complete = true;
        }

        /// <summary>
        /// Makes the task an assigned one and returns it (there is no mail transport to send it).
        /// </summary>
        public TaskItem Assign()
        {
            Set(Props.Ownership, (int)OlTaskOwnership.olDelegatedTask);
            return this;
        }
    }

    public class AppointmentItem : OutlookItem, _AppointmentItem
    {
        internal AppointmentItem(NameSpace session, Message message, bool saved) : base(session, message, saved) { }

        /// <summary>For an occurrence got from its series' pattern: the original start it is known by.</summary>
        private readonly DateTime? m_occurrenceStart;

        internal AppointmentItem(AppointmentItem series, DateTime occurrenceStart)
            : base(series.m_session, series.m_message, true)
        {
            m_occurrenceStart = occurrenceStart;
        }

        /// <summary>Deletes the item; an occurrence becomes a deleted exception of its series, whose other occurrences stay.</summary>
        public override void Delete()
        {
            if (m_occurrenceStart == null)
            {
                base.Delete();
                return;
            }
            new RecurrencePattern(this).AddDeleted(m_occurrenceStart.Value);
            Save();
        }

        /// <summary>A new mail in the drafts folder with this appointment's subject (the vCalendar file is not attached here).</summary>
        public MailItem ForwardAsVcal()
        {
            MailItem mail = (MailItem)Session.GetDefaultFolder(OlDefaultFolders.olFolderDrafts).Items.Add(OlItemType.olMailItem);
            mail.Subject = Subject;
            return mail;
        }

        public DateTime Start
        {
            get { return GetDate(Props.Start); }
            set
            {
                TimeSpan length = End.Year >= 4501 || Start.Year >= 4501 ? TimeSpan.FromMinutes(30) : End - Start;
                SetDate(Props.Start, value);
                End = value + length;
            }
        }

        public DateTime End
        {
            get { return GetDate(Props.End); }
            set
            {
                SetDate(Props.End, value);
                if (Start.Year < 4501)
                {
                    Set(Props.Duration, (int)(value - Start).TotalMinutes);
                }
            }
        }

        /// <summary>In minutes; setting it moves End.</summary>
        public int Duration
        {
            get { return Props.GetInt(m_message, Props.Duration, 0); }
            set { End = Start.AddMinutes(value); }
        }

        public string Location
        {
            get { return Props.GetString(m_message, Props.Location); }
            set { Set(Props.Location, value); }
        }

        public bool AllDayEvent
        {
            get { return Props.GetBool(m_message, Props.AllDayEvent); }
            set { Set(Props.AllDayEvent, value); }
        }

        public bool ReminderSet
        {
            get { return Props.GetBool(m_message, Props.ReminderSet); }
            set { Set(Props.ReminderSet, value); }
        }

        public int ReminderMinutesBeforeStart
        {
            get { return Props.GetInt(m_message, Props.ReminderMinutes, 15); }
            set { Set(Props.ReminderMinutes, value); }
        }

        public OlBusyStatus BusyStatus
        {
            get { return (OlBusyStatus)Props.GetInt(m_message, Props.BusyStatus, (int)OlBusyStatus.olBusy); }
            set { Set(Props.BusyStatus, (int)value); }
        }

        public OlMeetingStatus MeetingStatus
        {
            get { return (OlMeetingStatus)Props.GetInt(m_message, Props.MeetingStatus, 0); }
            set { Set(Props.MeetingStatus, (int)value); }
        }

        public string RequiredAttendees
        {
            get { return Props.GetString(m_message, Props.RequiredAttendees); }
            set { Set(Props.RequiredAttendees, value); }
        }

        public bool IsRecurring
        {
            get { return Props.GetBool(m_message, Props.IsRecurring); }
        }

        /// <summary>The item's pattern; asking for it makes the item recurring, as in Outlook.</summary>
        public RecurrencePattern GetRecurrencePattern()
        {
            RecurrencePattern pattern = new RecurrencePattern(this);
            if (!IsRecurring)
            {
                Set(Props.IsRecurring, true);
                pattern.UpdateRange();
            }
            return pattern;
        }

        public void ClearRecurrencePattern()
        {
            Set(Props.IsRecurring, false);
            Set(Props.Recurrence, null);
            Set(Props.ClipStart, null);
            Set(Props.ClipEnd, null);
        }

        public bool IsOnlineMeeting
        {
            get { return false; }
            // IsOnlineMeeting always reads false here, and the setter ignores its value, so
            // nothing is stored; in Outlook this is a read/write property whose value is kept with
            // the appointment.
            set { }
        }

        /// <summary>
        /// In this stub, Send only saves the appointment, and no meeting request goes to the
        /// attendees. Outlook sends the request to the recipients of a meeting.
        /// </summary>
        public void Send()
        {
            Save();
        }
    }

    public class MailItem : OutlookItem, _MailItem
    {
        internal MailItem(NameSpace session, Message message, bool saved) : base(session, message, saved) { }

        public string SenderName
        {
            get { return Props.GetString(m_message, Props.SenderName); }
        }

        public string To
        {
            get { return Props.GetString(m_message, Props.To); }
            set { Set(Props.To, value); }
        }

        public string CC
        {
            get { return Props.GetString(m_message, Props.CC); }
            set { Set(Props.CC, value); }
        }

        public DateTime SentOn
        {
            get { return GetDate(Props.SentOn); }
        }

        public DateTime ReceivedTime
        {
            get { return GetDate(Props.ReceivedTime); }
        }

        /// <summary>Kept as UTF-8 bytes in PR_HTML, as MAPI readers take it.</summary>
        public string HTMLBody
        {
            get
            {
                byte[] html = Get(Props.HTMLBody) as byte[];
                return html == null ? "" : System.Text.Encoding.UTF8.GetString(html);
            }
            set { Set(Props.HTMLBody, value == null ? null : System.Text.Encoding.UTF8.GetBytes(value)); }
        }

        /// <summary>No transport: sending keeps the mail in Sent Items.</summary>
        public void Send()
        {
            Set(Props.SentOn, DateTime.Now);
            Save();
            Move(m_session.GetDefaultFolder(OlDefaultFolders.olFolderSentMail));
        }
    }

    public class NoteItem : OutlookItem, _NoteItem
    {
        internal NoteItem(NameSpace session, Message message, bool saved) : base(session, message, saved) { }

        /// <summary>A note's subject is the first line of its body.</summary>
        public override string Subject
        {
            get
            {
                string body = Body;
                int end = body.IndexOfAny(new char[] { '\r', '\n' });
                return end < 0 ? body : body.Substring(0, end);
            }
            // Setting writes the subject property, but the getter above never reads it back. In
            // Outlook, a note's Subject is read-only and always follows the body.
            set { base.Subject = value; }
        }
    }

    public class JournalItem : OutlookItem, _JournalItem
    {
        internal JournalItem(NameSpace session, Message message, bool saved) : base(session, message, saved) { }

        public string Type
        {
            get { return Props.GetString(m_message, Props.JournalType); }
            set { Set(Props.JournalType, value); }
        }

        public DateTime Start
        {
            get { return GetDate(Props.JournalStart); }
            set { SetDate(Props.JournalStart, value); }
        }

        public DateTime End
        {
            get { return GetDate(Props.JournalEnd); }
            set { SetDate(Props.JournalEnd, value); }
        }

        /// <summary>In minutes.</summary>
        public int Duration
        {
            get { return Props.GetInt(m_message, Props.JournalDuration, 0); }
            set { Set(Props.JournalDuration, value); }
        }
    }

    public class ContactItem : OutlookItem, _ContactItem
    {
        internal ContactItem(NameSpace session, Message message, bool saved) : base(session, message, saved) { }

        /// <summary>
        /// Here FullName is just the display-name property: setting it leaves FirstName and
        /// LastName unchanged. Outlook instead parses a new full name into those name parts.
        /// </summary>
        public string FullName
        {
            get { return Props.GetString(m_message, Props.DisplayName); }
            set { Set(Props.DisplayName, value); }
        }

        public string FirstName
        {
            get { return Props.GetString(m_message, Props.GivenName); }
            set { Set(Props.GivenName, value); }
        }

        public string LastName
        {
            get { return Props.GetString(m_message, Props.Surname); }
            set { Set(Props.Surname, value); }
        }

        public string CompanyName
        {
            get { return Props.GetString(m_message, Props.CompanyName); }
            set { Set(Props.CompanyName, value); }
        }

        public string BusinessTelephoneNumber
        {
            get { return Props.GetString(m_message, Props.BusinessPhone); }
            set { Set(Props.BusinessPhone, value); }
        }

        public string HomeTelephoneNumber
        {
            get { return Props.GetString(m_message, Props.HomePhone); }
            set { Set(Props.HomePhone, value); }
        }

        public string MobileTelephoneNumber
        {
            get { return Props.GetString(m_message, Props.MobilePhone); }
            set { Set(Props.MobilePhone, value); }
        }

        public string Email1Address
        {
            get { return Props.GetString(m_message, Props.Email1Address); }
            set { Set(Props.Email1Address, value); }
        }
    }

    public class PostItem : OutlookItem, _PostItem
    {
        internal PostItem(NameSpace session, Message message, bool saved) : base(session, message, saved) { }
    }

    public class DocumentItem : OutlookItem, _DocumentItem
    {
        internal DocumentItem(NameSpace session, Message message, bool saved) : base(session, message, saved) { }
    }

    public class MeetingItem : OutlookItem, _MeetingItem
    {
        internal MeetingItem(NameSpace session, Message message, bool saved) : base(session, message, saved) { }
    }

    public class ReportItem : OutlookItem, _ReportItem
    {
        internal ReportItem(NameSpace session, Message message, bool saved) : base(session, message, saved) { }
    }

    public class TaskRequestItem : OutlookItem, _TaskRequestItem
    {
        internal TaskRequestItem(NameSpace session, Message message, bool saved) : base(session, message, saved) { }
    }

    /// <summary>The user properties of an item, by name (null when missing) or 1-based position.</summary>
    public class UserProperties : IEnumerable
    {
        private readonly OutlookItem m_item;

        internal UserProperties(OutlookItem item)
        {
            m_item = item;
        }

        private List<UserProperty> List()
        {
            List<UserProperty> list = new List<UserProperty>();
            Store store = m_item.m_session.Store;
            foreach (uint tag in m_item.m_message.GetPropTags())
            {
                if (PropTag.Id(tag) < 0x8000)
                {
                    continue;
                }
                NamedProperty name = store.GetNameFromId(PropTag.Id(tag));
                if (name != null && name.IsString && name.PropertySet == PropTag.PS_PUBLIC_STRINGS && name.Name != "Keywords")
                {
                    list.Add(new UserProperty(m_item, name.Name, UserProperty.TypeOf(PropTag.Type(tag))));
                }
            }
            return list;
        }

        public int Count
        {
            get { return List().Count; }
        }

        public UserProperty this[object Index]
        {
            get
            {
                if (Index is int)
                {
                    return List()[(int)Index - 1];
                }
                return Find(Convert.ToString(Index), true);
            }
        }

        /// <summary>
        /// The Custom argument is ignored, and only user properties are searched. In Outlook,
        /// Custom set to false also searches the item's built-in properties.
        /// </summary>
        public UserProperty Find(string Name, object Custom)
        {
            foreach (UserProperty property in List())
            {
                if (string.Equals(property.Name, Name, StringComparison.OrdinalIgnoreCase))
                {
                    return property;
                }
            }
            return null;
        }

        /// <summary>A new (empty) property of the type; it is kept when the item is saved.</summary>
        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields, object DisplayFormat)
        {
            UserProperty property = new UserProperty(m_item, Name, Type);
            object initial;
            switch (Type)
            {
                case OlUserPropertyType.olYesNo: initial = false; break;
                case OlUserPropertyType.olNumber:
                case OlUserPropertyType.olCurrency: initial = 0.0; break;
                case OlUserPropertyType.olDateTime: initial = Props.NoDate; break;
                case OlUserPropertyType.olInteger:
                case OlUserPropertyType.olDuration:
                case OlUserPropertyType.olPercent: initial = 0; break;
                case OlUserPropertyType.olKeywords: initial = new string[0]; break;
                default: initial = ""; break;
            }
            property.Value = initial;
            return property;
        }

        public void Remove(int Index)
        {
            List()[Index - 1].Delete();
        }

        public IEnumerator GetEnumerator()
        {
            return List().GetEnumerator();
        }
    }

    public class UserProperty
    {
        private readonly OutlookItem m_item;
        private readonly string m_name;
        private readonly OlUserPropertyType m_type;

        internal UserProperty(OutlookItem item, string name, OlUserPropertyType type)
        {
            m_item = item;
            m_name = name;
            m_type = type;
        }

        internal static OlUserPropertyType TypeOf(ushort propType)
        {
            switch (propType)
            {
                case PropTag.PT_DOUBLE: return OlUserPropertyType.olNumber;
                case PropTag.PT_BOOLEAN: return OlUserPropertyType.olYesNo;
                case PropTag.PT_SYSTIME: return OlUserPropertyType.olDateTime;
                case PropTag.PT_LONG: return OlUserPropertyType.olInteger;
                case PropTag.PT_CURRENCY: return OlUserPropertyType.olCurrency;
                case PropTag.PT_MV_UNICODE:
                case PropTag.PT_MV_STRING8: return OlUserPropertyType.olKeywords;
                default: return OlUserPropertyType.olText;
            }
        }

        private static ushort PropTypeOf(OlUserPropertyType type)
        {
            switch (type)
            {
                case OlUserPropertyType.olNumber: return PropTag.PT_DOUBLE;
                case OlUserPropertyType.olYesNo: return PropTag.PT_BOOLEAN;
                case OlUserPropertyType.olDateTime: return PropTag.PT_SYSTIME;
                case OlUserPropertyType.olInteger:
                case OlUserPropertyType.olDuration:
                case OlUserPropertyType.olPercent: return PropTag.PT_LONG;
                case OlUserPropertyType.olCurrency: return PropTag.PT_CURRENCY;
                case OlUserPropertyType.olKeywords: return PropTag.PT_MV_UNICODE;
                default: return PropTag.PT_UNICODE;
            }
        }

        private PropDef Def
        {
            get { return new PropDef(PropTag.PS_PUBLIC_STRINGS, m_name, PropTypeOf(m_type)); }
        }

        public string Name
        {
            get { return m_name; }
        }

        public OlUserPropertyType Type
        {
            get { return m_type; }
        }

        /// <summary>The value in the property's type (an olNumber reads as a double); dates in local time.</summary>
        public object Value
        {
            get
            {
                object value = m_item.Get(Def);
                if (value is DateTime)
                {
                    return Props.FromStore((DateTime)value);
                }
                return value;
            }
            set
            {
                m_item.Set(Def, value is DateTime ? (object)Props.ToStore((DateTime)value) : value);
            }
        }

        public void Delete()
        {
            m_item.Set(Def, null);
        }
    }

    /// <summary>
    /// How an appointment repeats. Kept as "name=value;" text in a named property of the item,
    /// and written back on every change (the item itself still needs Save).
    /// </summary>
    public class RecurrencePattern
    {
        private readonly AppointmentItem m_item;
        private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();

        internal RecurrencePattern(AppointmentItem item)
        {
            m_item = item;
            foreach (string pair in Props.GetString(item.m_message, Props.Recurrence).Split(';'))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0)
                {
                    m_values[pair.Substring(0, equals)] = pair.Substring(equals + 1);
                }
            }
        }

        private string Read(string name, string defaultValue)
        {
            string value;
            return m_values.TryGetValue(name, out value) ? value : defaultValue;
        }

        private void Write(string name, object value)
        {
            m_values[name] = value is DateTime ? ((DateTime)value).Ticks.ToString(CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
            List<string> pairs = new List<string>();
            foreach (KeyValuePair<string, string> pair in m_values)
            {
                pairs.Add(pair.Key + "=" + pair.Value);
            }
            m_item.Set(Props.Recurrence, string.Join(";", pairs.ToArray()));
            UpdateRange();
        }

        /// <summary>
        /// Writes the series' first and last day where MAPI readers look for them (no end: the
        /// last day MAPI knows, 31 August 4500).
        /// </summary>
        internal void UpdateRange()
        {
            m_item.SetDate(Props.ClipStart, PatternStartDate);
            m_item.SetDate(Props.ClipEnd, NoEndDate ? new DateTime(4500, 8, 31, 23, 59, 0) : PatternEndDate);
        }

        private int ReadInt(string name, int defaultValue)
        {
            return int.Parse(Read(name, defaultValue.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
        }

        private DateTime ReadDate(string name, DateTime defaultValue)
        {
            string value = Read(name, null);
            return value == null ? defaultValue : new DateTime(long.Parse(value, CultureInfo.InvariantCulture));
        }

        public OlRecurrenceType RecurrenceType
        {
            get { return (OlRecurrenceType)ReadInt("Type", (int)OlRecurrenceType.olRecursWeekly); }
            set { Write("Type", (int)value); }
        }

        public DateTime PatternStartDate
        {
            get { return ReadDate("Start", m_item.Start.Date); }
            set { Write("Start", value.Date); }
        }

        public DateTime PatternEndDate
        {
            get { return ReadDate("End", Props.NoDate); }
            set { Write("End", value.Date); Write("NoEnd", false); }
        }

        public bool NoEndDate
        {
            get { return bool.Parse(Read("NoEnd", "True")); }
            set { Write("NoEnd", value); }
        }

        public int Occurrences
        {
            get { return ReadInt("Occurrences", 0); }
            set { Write("Occurrences", value); Write("NoEnd", false); }
        }

        public int Interval
        {
            get { return ReadInt("Interval", 1); }
            set { Write("Interval", value); }
        }

        public OlDaysOfWeek DayOfWeekMask
        {
            get { return (OlDaysOfWeek)ReadInt("Days", 1 << (int)m_item.Start.DayOfWeek); }
            set { Write("Days", (int)value); }
        }

        public int DayOfMonth
        {
            get { return ReadInt("DayOfMonth", m_item.Start.Day); }
            set { Write("DayOfMonth", value); }
        }

        public int Instance
        {
            get { return ReadInt("Instance", 1); }
            set { Write("Instance", value); }
        }

        public int MonthOfYear
        {
            get { return ReadInt("Month", m_item.Start.Month); }
            set { Write("Month", value); }
        }

        public DateTime StartTime
        {
            get { return m_item.Start; }
        }

        public DateTime EndTime
        {
            get { return m_item.End; }
        }

        public int Duration
        {
            get { return m_item.Duration; }
            set { m_item.Duration = value; }
        }

        /// <summary>The original starts of the deleted occurrences (no occurrence is changed here).</summary>
        private List<DateTime> Deleted()
        {
            List<DateTime> dates = new List<DateTime>();
            foreach (string ticks in Read("Deleted", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                dates.Add(new DateTime(long.Parse(ticks, CultureInfo.InvariantCulture)));
            }
            return dates;
        }

        internal void AddDeleted(DateTime originalStart)
        {
            string deleted = Read("Deleted", "");
            Write("Deleted", (deleted.Length > 0 ? deleted + "," : "") + originalStart.Ticks.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>The deleted occurrences, by their original start.</summary>
        public Exceptions Exceptions
        {
            get
            {
                Exceptions exceptions = new Exceptions();
                foreach (DateTime date in Deleted())
                {
                    OccurrenceException exception = new OccurrenceException();
                    exception.OriginalDate = date;
                    exception.Deleted = true;
                    exceptions.m_list.Add(exception);
                }
                return exceptions;
            }
        }

        /// <summary>
        /// The occurrence that starts at that time, as its own item (deleting it deletes that
        /// occurrence only). As in Outlook, a time at which the series has no occurrence throws.
        /// </summary>
        public AppointmentItem GetOccurrence(DateTime StartDate)
        {
            // Only deleted occurrences are checked here, since this stub has no changed
            // occurrences. In Outlook, an occurrence that was moved is found by its original
            // start, not by this time-of-day test.
            if (StartDate.TimeOfDay != m_item.Start.TimeOfDay || !OccursOn(StartDate.Date) || Deleted().Contains(StartDate))
            {
                throw new COMException("You changed one of the recurrences of this item, and this instance no longer exists.");
            }
            return new AppointmentItem(m_item, StartDate);
        }

        /// <summary>Whether the pattern puts an occurrence on the day.</summary>
        private bool OccursOn(DateTime day)
        {
            DateTime first = PatternStartDate.Date;
            if (day < first || (!NoEndDate && Occurrences == 0 && day > PatternEndDate.Date))
            {
                return false;
            }
            int count = 0;
            int interval = Math.Max(Interval, 1);
            for (DateTime date = first; date <= day; date = date.AddDays(1))
            {
                int months = (date.Year - first.Year) * 12 + date.Month - first.Month;
                bool onDay = ((int)DayOfWeekMask & (1 << (int)date.DayOfWeek)) != 0;
                bool nth = onDay && (Instance == 5 ? date.AddDays(7).Month != date.Month : (date.Day - 1) / 7 + 1 == Instance);
                bool matches;
                switch (RecurrenceType)
                {
                    case OlRecurrenceType.olRecursDaily:
                        matches = (date - first).Days % interval == 0;
                        break;
                    case OlRecurrenceType.olRecursWeekly:
                        matches = onDay && ((date - first.AddDays(-(int)first.DayOfWeek)).Days / 7) % interval == 0;
                        break;
                    case OlRecurrenceType.olRecursMonthly:
                        matches = date.Day == DayOfMonth && months % interval == 0;
                        break;
                    case OlRecurrenceType.olRecursMonthNth:
                        matches = nth && months % interval == 0;
                        break;
                    case OlRecurrenceType.olRecursYearly:
                        matches = date.Month == MonthOfYear && date.Day == DayOfMonth && (date.Year - first.Year) % interval == 0;
                        break;
                    default:
                        matches = nth && date.Month == MonthOfYear && (date.Year - first.Year) % interval == 0;
                        break;
                }
                if (matches && ++count > Occurrences && Occurrences > 0 && !NoEndDate)
                {
                    return false;
                }
                if (date == day)
                {
                    return matches;
                }
            }
            return false;
        }
    }

    /// <summary>The exceptions of a recurrence pattern (1-based).</summary>
    public class Exceptions : IEnumerable
    {
        internal readonly List<OccurrenceException> m_list = new List<OccurrenceException>();

        internal Exceptions()
        {
        }

        public int Count
        {
            get { return m_list.Count; }
        }

        public OccurrenceException this[object Index]
        {
            get { return m_list[Convert.ToInt32(Index) - 1]; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_list.GetEnumerator();
        }
    }

    /// <summary>
    /// One changed or deleted occurrence. Named apart from Outlook's own name for it, so that a
    /// bare Exception stays System.Exception in files that import this namespace.
    /// </summary>
    public class OccurrenceException
    {
        public DateTime OriginalDate { get; internal set; }

        public bool Deleted { get; internal set; }

        public AppointmentItem AppointmentItem { get; internal set; }
    }

    /// <summary>The attachments of an item (1-based), over the message's attachments.</summary>
    public class Attachments : IEnumerable
    {
        private readonly OutlookItem m_item;

        internal Attachments(OutlookItem item)
        {
            m_item = item;
        }

        private List<Attachment> List()
        {
            List<Attachment> list = new List<Attachment>();
            using (Table table = m_item.m_message.GetAttachmentTable())
            {
                foreach (IPropertySource row in table.QueryRowSources(int.MaxValue))
                {
                    list.Add(new Attachment(m_item, (MapiStore.Attachment)row, list.Count + 1));
                }
            }
            return list;
        }

        public int Count
        {
            get { return List().Count; }
        }

        public Attachment this[object Index]
        {
            get { return List()[Convert.ToInt32(Index) - 1]; }
        }

        /// <summary>Attaches a file by its path (kept with the item's next Save).</summary>
        public Attachment Add(object Source, object Type, object Position, object DisplayName)
        {
            string path = Convert.ToString(Source);
            MapiStore.Attachment attachment = m_item.m_message.CreateAttachment();
            attachment.SetProp(PropTag.PR_ATTACH_METHOD, 1);
            attachment.SetProp(PropTag.PR_ATTACH_LONG_FILENAME, System.IO.Path.GetFileName(path));
            attachment.SetProp(PropTag.PR_DISPLAY_NAME, DisplayName is string ? (string)DisplayName : System.IO.Path.GetFileName(path));
            attachment.SetProp(PropTag.PR_ATTACH_DATA_BIN, System.IO.File.ReadAllBytes(path));
            return new Attachment(m_item, attachment, Count);
        }

        public IEnumerator GetEnumerator()
        {
            return List().GetEnumerator();
        }
    }

    public class Attachment
    {
        private readonly OutlookItem m_item;
        private readonly MapiStore.Attachment m_attachment;

        internal Attachment(OutlookItem item, MapiStore.Attachment attachment, int index)
        {
            m_item = item;
            m_attachment = attachment;
            Index = index;
        }

        public int Index { get; private set; }

        public object Parent
        {
            get { return m_item; }
        }

        public string FileName
        {
            get { return Convert.ToString(m_attachment.GetProp(PropTag.PR_ATTACH_LONG_FILENAME) ?? m_attachment.GetProp(PropTag.PR_ATTACH_FILENAME)) ?? ""; }
        }

        public string DisplayName
        {
            get { return Convert.ToString(m_attachment.GetProp(PropTag.PR_DISPLAY_NAME)) ?? FileName; }
            set { m_attachment.SetProp(PropTag.PR_DISPLAY_NAME, value); }
        }

        public void SaveAsFile(string Path)
        {
            System.IO.File.WriteAllBytes(Path, m_attachment.GetProp(PropTag.PR_ATTACH_DATA_BIN) as byte[] ?? new byte[0]);
        }

        public void Delete()
        {
            m_item.m_message.DeleteAttachment(m_attachment.Number);
        }
    }

    /// <summary>Named by a caller's using alias only; no member is used.</summary>
    public class Icon
    {
        private Icon()
        {
        }
    }

    /// <summary>Named by a caller's using alias only; no member is used.</summary>
    public class Fields
    {
        private Fields()
        {
        }
    }
}
