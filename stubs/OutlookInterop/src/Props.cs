/*
 * Stand-in for the Outlook object model, part of the Outlook host stand-in: where each object-model
 * property is kept in the MapiStore stand-in (the same MAPI property tags and named properties
 * that MAPI readers use), and the conversions between the two sides (the object model speaks
 * local time, the store keeps UTC; an unset date reads as 1 January 4501).
 */
using System;
using System.Globalization;
using System.Text;
using MapiStore;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>One stored property: a fixed tag, or a named property with its type.</summary>
    internal sealed class PropDef
    {
        public readonly uint Tag;
        public readonly NamedProperty Name;
        public readonly ushort Type;

        public PropDef(uint tag)
        {
            Tag = tag;
            Type = PropTag.Type(tag);
        }

        public PropDef(Guid set, int lid, ushort type)
        {
            Name = new NamedProperty(set, lid);
            Type = type;
        }

        public PropDef(Guid set, string name, ushort type)
        {
            Name = new NamedProperty(set, name);
            Type = type;
        }

        public uint TagIn(Store store, bool create)
        {
            if (Name == null)
            {
                return Tag;
            }
            ushort id = store.GetIdFromName(Name, create);
            return id == 0 ? 0 : PropTag.Make(id, Type);
        }
    }

    internal static class Props
    {
        public static readonly DateTime NoDate = new DateTime(4501, 1, 1);

        public static readonly PropDef Subject = new PropDef(PropTag.PR_SUBJECT);
        public static readonly PropDef Body = new PropDef(PropTag.PR_BODY);
        public static readonly PropDef MessageClass = new PropDef(PropTag.PR_MESSAGE_CLASS);
        public static readonly PropDef CreationTime = new PropDef(PropTag.PR_CREATION_TIME);
        public static readonly PropDef LastModificationTime = new PropDef(PropTag.PR_LAST_MODIFICATION_TIME);
        public static readonly PropDef Importance = new PropDef(0x00170003);
        public static readonly PropDef Sensitivity = new PropDef(0x00360003);
        public static readonly PropDef SenderName = new PropDef(0x0C1A001F);
        public static readonly PropDef To = new PropDef(0x0E04001F);
        public static readonly PropDef CC = new PropDef(0x0E03001F);
        public static readonly PropDef SentOn = new PropDef(0x00390040);
        public static readonly PropDef ReceivedTime = new PropDef(0x0E060040);
        public static readonly PropDef HTMLBody = new PropDef(0x10130102);
        public static readonly PropDef RtfCompressed = new PropDef(0x10090102);
        public static readonly PropDef MessageFlags = new PropDef(0x0E070003);
        public static readonly PropDef BusinessPhone = new PropDef(0x3A08001F);
        public static readonly PropDef HomePhone = new PropDef(0x3A09001F);
        public static readonly PropDef MobilePhone = new PropDef(0x3A1C001F);
        public static readonly PropDef DisplayName = new PropDef(PropTag.PR_DISPLAY_NAME);
        public static readonly PropDef Comment = new PropDef(0x3004001F);
        public static readonly PropDef ContainerClass = new PropDef(PropTag.PR_CONTAINER_CLASS);
        public static readonly PropDef WebViewInfo = new PropDef(0x36DF0102);
        public static readonly PropDef GivenName = new PropDef(0x3A06001F);
        public static readonly PropDef Surname = new PropDef(0x3A11001F);
        public static readonly PropDef CompanyName = new PropDef(0x3A16001F);

        public static readonly PropDef Categories = new PropDef(PropTag.PS_PUBLIC_STRINGS, "Keywords", PropTag.PT_MV_UNICODE);
        public static readonly PropDef ReminderMinutes = new PropDef(PropTag.PSETID_Common, 0x8501, PropTag.PT_LONG);
        public static readonly PropDef ReminderTime = new PropDef(PropTag.PSETID_Common, 0x8502, PropTag.PT_SYSTIME);
        public static readonly PropDef ReminderSet = new PropDef(PropTag.PSETID_Common, 0x8503, PropTag.PT_BOOLEAN);

        public static readonly PropDef TaskStatus = new PropDef(PropTag.PSETID_Task, 0x8101, PropTag.PT_LONG);
        public static readonly PropDef PercentComplete = new PropDef(PropTag.PSETID_Task, 0x8102, PropTag.PT_DOUBLE);
        public static readonly PropDef TaskStartDate = new PropDef(PropTag.PSETID_Task, 0x8104, PropTag.PT_SYSTIME);
        public static readonly PropDef TaskDueDate = new PropDef(PropTag.PSETID_Task, 0x8105, PropTag.PT_SYSTIME);
        public static readonly PropDef DateCompleted = new PropDef(PropTag.PSETID_Task, 0x810F, PropTag.PT_SYSTIME);
        public static readonly PropDef ActualWork = new PropDef(PropTag.PSETID_Task, 0x8110, PropTag.PT_LONG);
        public static readonly PropDef TotalWork = new PropDef(PropTag.PSETID_Task, 0x8111, PropTag.PT_LONG);
        public static readonly PropDef TaskComplete = new PropDef(PropTag.PSETID_Task, 0x811C, PropTag.PT_BOOLEAN);
        public static readonly PropDef Owner = new PropDef(PropTag.PSETID_Task, 0x811F, PropTag.PT_UNICODE);
        public static readonly PropDef Ownership = new PropDef(PropTag.PSETID_Task, 0x8129, PropTag.PT_LONG);

        public static readonly PropDef BusyStatus = new PropDef(PropTag.PSETID_Appointment, 0x8205, PropTag.PT_LONG);
        public static readonly PropDef Location = new PropDef(PropTag.PSETID_Appointment, 0x8208, PropTag.PT_UNICODE);
        public static readonly PropDef Start = new PropDef(PropTag.PSETID_Appointment, 0x820D, PropTag.PT_SYSTIME);
        public static readonly PropDef End = new PropDef(PropTag.PSETID_Appointment, 0x820E, PropTag.PT_SYSTIME);
        public static readonly PropDef Duration = new PropDef(PropTag.PSETID_Appointment, 0x8213, PropTag.PT_LONG);
        public static readonly PropDef AllDayEvent = new PropDef(PropTag.PSETID_Appointment, 0x8215, PropTag.PT_BOOLEAN);
        public static readonly PropDef MeetingStatus = new PropDef(PropTag.PSETID_Appointment, 0x8217, PropTag.PT_LONG);
        public static readonly PropDef IsRecurring = new PropDef(PropTag.PSETID_Appointment, 0x8223, PropTag.PT_BOOLEAN);
        public static readonly PropDef RequiredAttendees = new PropDef(PropTag.PSETID_Appointment, 0x823B, PropTag.PT_UNICODE);
        public static readonly PropDef ClipStart = new PropDef(PropTag.PSETID_Appointment, 0x8235, PropTag.PT_SYSTIME);
        public static readonly PropDef ClipEnd = new PropDef(PropTag.PSETID_Appointment, 0x8236, PropTag.PT_SYSTIME);
        /// <summary>The recurrence pattern, kept in this stand-in's own text form.</summary>
        public static readonly PropDef Recurrence = new PropDef(PropTag.PSETID_Appointment, "RecurrencePattern", PropTag.PT_UNICODE);

        public static readonly PropDef JournalType = new PropDef(PropTag.PSETID_Log, 0x8700, PropTag.PT_UNICODE);
        public static readonly PropDef JournalStart = new PropDef(PropTag.PSETID_Log, 0x8706, PropTag.PT_SYSTIME);
        public static readonly PropDef JournalDuration = new PropDef(PropTag.PSETID_Log, 0x8707, PropTag.PT_LONG);
        public static readonly PropDef JournalEnd = new PropDef(PropTag.PSETID_Log, 0x8708, PropTag.PT_SYSTIME);
        public static readonly PropDef NoteColor = new PropDef(PropTag.PSETID_Note, 0x8B00, PropTag.PT_LONG);
        public static readonly PropDef Email1Address = new PropDef(PropTag.PSETID_Address, 0x8083, PropTag.PT_UNICODE);

        public static object Get(PropertyObject obj, PropDef def)
        {
            uint tag = def.TagIn(obj.Store, false);
            return tag == 0 ? null : obj.GetProp(tag);
        }

        public static void Set(PropertyObject obj, PropDef def, object value)
        {
            if (value is DateTime)
            {
                value = ToStore((DateTime)value);
            }
            obj.SetProp(def.TagIn(obj.Store, true), value);
        }

        public static string GetString(PropertyObject obj, PropDef def)
        {
            return Convert.ToString(Get(obj, def), CultureInfo.InvariantCulture) ?? "";
        }

        public static int GetInt(PropertyObject obj, PropDef def, int defaultValue)
        {
            object value = Get(obj, def);
            return value == null ? defaultValue : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public static bool GetBool(PropertyObject obj, PropDef def)
        {
            object value = Get(obj, def);
            return value != null && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        /// <summary>A stored date in local time; 4501-01-01 (Outlook's "None") when unset.</summary>
        public static DateTime GetDate(PropertyObject obj, PropDef def)
        {
            object value = Get(obj, def);
            return value is DateTime ? FromStore((DateTime)value) : NoDate;
        }

        /// <summary>Stores a date; 4501-01-01 (Outlook's "None") removes it.</summary>
        public static void SetDate(PropertyObject obj, PropDef def, DateTime value)
        {
            if (value.Year >= 4501)
            {
                obj.DeleteProp(def.TagIn(obj.Store, true));
            }
            else
            {
                Set(obj, def, value);
            }
        }

        public static DateTime ToStore(DateTime value)
        {
            if (value.Year >= 4501)
            {
                return value;
            }
            return value.Kind == DateTimeKind.Utc ? value : DateTime.SpecifyKind(value, DateTimeKind.Local).ToUniversalTime();
        }

        public static DateTime FromStore(DateTime value)
        {
            return value.Year >= 4501 ? NoDate : DateTime.SpecifyKind(value, DateTimeKind.Utc).ToLocalTime();
        }

        public static string ToHex(byte[] bytes)
        {
            if (bytes == null)
            {
                return "";
            }
            StringBuilder text = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                text.Append(b.ToString("X2"));
            }
            return text.ToString();
        }

        public static byte[] FromHex(string hex)
        {
            if (hex == null || hex.Length % 2 != 0)
            {
                return null;
            }
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i]))
                {
                    return null;
                }
            }
            return bytes;
        }
    }
}
