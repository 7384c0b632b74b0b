/*
 * The data layer's fields of the mail store, each tied to the MAPI property tag or named property it
 * stands for, with the type its values have in a Row. Named properties use the public property sets
 * of Outlook items (task, appointment, common, journal, contact); the product's own user properties
 * are string-named properties in PS_PUBLIC_STRINGS, where Outlook keeps an item's user properties,
 * under the name Outlook shows them by. A second set of names for the product's user properties
 * stands for the same fields (the same instances). Also holds the names of the MAPI property types
 * used in the text form of named properties.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Garviria.Data;

namespace Garviria.Mapi
{
    /// <summary>
    /// Static registry of fields. Static, Named and UserProperty build each public field and record
    /// it in one of two lookup tables, so the lookups below can map a tag or a named property back
    /// to the same FieldId instance the code uses by name.
    /// </summary>
    public static class MapiFields
    {
        /// <summary>
        /// Property set GUIDs passed to Named below; PS_PUBLIC_STRINGS is also the namespace of
        /// every UserProperty field. They must stay above the public fields: static readonly fields
        /// initialize in text order, so a GUID declared later would not yet hold its value when
        /// Named reads it.
        /// </summary>
        private static readonly Guid PSETID_Appointment = new Guid("00062002-0000-0000-C000-000000000046");
        private static readonly Guid PSETID_Task = new Guid("00062003-0000-0000-C000-000000000046");
        private static readonly Guid PSETID_Address = new Guid("00062004-0000-0000-C000-000000000046");
        private static readonly Guid PSETID_Common = new Guid("00062008-0000-0000-C000-000000000046");
        private static readonly Guid PSETID_Log = new Guid("0006200A-0000-0000-C000-000000000046");
        private static readonly Guid PS_PUBLIC_STRINGS = new Guid("00020329-0000-0000-C000-000000000046");
        /// <summary>
        /// Namespace in which Outlook keeps the user properties of items.
        /// </summary>
        private static readonly Guid UserPropertyNamespace = PS_PUBLIC_STRINGS;

        /// <summary>
        /// Property type codes, the low 16 bits of a property tag. MV_FLAG is a bit OR-ed onto a
        /// single type to mark a multi-valued property, e.g. MV_FLAG | PT_UNICODE is 0x101F. Being
        /// const, they can be used in any static initializer, wherever it stands.
        /// </summary>
        private const ushort PT_SHORT = 0x0002;
        private const ushort PT_LONG = 0x0003;
        private const ushort PT_FLOAT = 0x0004;
        private const ushort PT_DOUBLE = 0x0005;
        private const ushort PT_CURRENCY = 0x0006;
        private const ushort PT_APPTIME = 0x0007;
        private const ushort PT_ERROR = 0x000A;
        private const ushort PT_BOOLEAN = 0x000B;
        private const ushort PT_OBJECT = 0x000D;
        private const ushort PT_I8 = 0x0014;
        private const ushort PT_STRING8 = 0x001E;
        private const ushort PT_UNICODE = 0x001F;
        private const ushort PT_SYSTIME = 0x0040;
        private const ushort PT_CLSID = 0x0048;
        private const ushort PT_BINARY = 0x0102;
        private const ushort MV_FLAG = 0x1000;

        /// <summary>
        /// Filled as a side effect of the field initializers below. Both tables must stay above
        /// those initializers, or Static and Named would write to a null dictionary during type
        /// initialization and the type would fail to load.
        /// </summary>
        private static readonly Dictionary<uint, FieldId> s_staticFields = new Dictionary<uint, FieldId>();
        private static readonly Dictionary<MapiNamedPropertyAttribute, FieldId> s_namedFields = new Dictionary<MapiNamedPropertyAttribute, FieldId>();

        /// <summary>
        /// Creates a field for a fixed property tag and registers it under the full 32-bit tag,
        /// which holds the id in its high 16 bits and the type in its low 16 bits; 0x0037001F is id
        /// 0x0037 with type PT_UNICODE.
        /// </summary>
        private static FieldId Static(string name, Type type, uint propTag)
        {
            FieldId fieldId = new FieldId(name, type, new MapiPropertyAttribute(propTag));
            // Indexer, not Add: a second field with the same tag replaces the first in the table
            // without an error, so lookups return the later one.
            s_staticFields[propTag] = fieldId;
            return fieldId;
        }

        /// <summary>
        /// Named property identified by a numeric id within a property set. The attribute built
        /// here is both the field's binding and the key that FieldIdFromNamedProperty searches by.
        /// </summary>
        private static FieldId Named(string name, Type type, Guid nameSpace, uint id, ushort propType)
        {
            MapiNamedPropertyAttribute attribute = MapiNamedPropertyAttribute.Create(nameSpace, id, propType);
            FieldId fieldId = new FieldId(name, type, attribute);
            // Same rule as in Static: a repeated attribute silently replaces the earlier entry.
            s_namedFields[attribute] = fieldId;
            return fieldId;
        }

        /// <summary>
        /// Overload for a property identified by a string name instead of a numeric id, as used for
        /// Categories and for every user property.
        /// </summary>
        private static FieldId Named(string name, Type type, Guid nameSpace, string propName, ushort propType)
        {
            MapiNamedPropertyAttribute attribute = MapiNamedPropertyAttribute.Create(nameSpace, propName, propType);
            FieldId fieldId = new FieldId(name, type, attribute);
            s_namedFields[attribute] = fieldId;
            return fieldId;
        }

        /// <summary>
        /// The field name gets the QuadeLin_ prefix while the stored property name stays bare.
        /// UserProperty("Order", typeof(double), PT_DOUBLE) gives the field name "QuadeLin_Order",
        /// bound to the string-named property "Order" of type PT_DOUBLE in PS_PUBLIC_STRINGS.
        /// </summary>
        private static FieldId UserProperty(string propName, Type type, ushort propType)
        {
            return Named("QuadeLin_" + propName, type, UserPropertyNamespace, propName, propType);
        }

        #region Standard properties
        /// <summary>
        /// Each tag here carries its type in the low word (001F, 0003, 0040, 0102), and lookups
        /// match the whole tag. Asking for the same property with another type, such as 0x0037001E
        /// for the subject, finds nothing.
        /// </summary>
        public static readonly FieldId Field_PR_MESSAGE_CLASS = Static("PR_MESSAGE_CLASS", typeof(string), 0x001A001F);
        public static readonly FieldId Field_PR_IMPORTANCE = Static("PR_IMPORTANCE", typeof(int), 0x00170003);
        public static readonly FieldId Field_PR_SUBJECT = Static("PR_SUBJECT", typeof(string), 0x0037001F);
        public static readonly FieldId Field_PR_CLIENT_SUBMIT_TIME = Static("PR_CLIENT_SUBMIT_TIME", typeof(DateTime), 0x00390040);
        public static readonly FieldId Field_PR_ORIGINAL_SUBJECT = Static("PR_ORIGINAL_SUBJECT", typeof(string), 0x0049001F);
        public static readonly FieldId Field_PR_ORIGINAL_SUBMIT_TIME = Static("PR_ORIGINAL_SUBMIT_TIME", typeof(DateTime), 0x004E0040);
        public static readonly FieldId Field_PR_REPORT_TIME = Static("PR_REPORT_TIME", typeof(DateTime), 0x00320040);
        public static readonly FieldId Field_PR_SENDER_NAME = Static("PR_SENDER_NAME", typeof(string), 0x0C1A001F);
        public static readonly FieldId Field_PR_DELIVER_TIME = Static("PR_DELIVER_TIME", typeof(DateTime), 0x00100040);
        public static readonly FieldId Field_PR_ORIGINAL_DELIVERY_TIME = Static("PR_ORIGINAL_DELIVERY_TIME", typeof(DateTime), 0x00550040);
        public static readonly FieldId Field_PR_ORIGINAL_DISPLAY_TO = Static("PR_ORIGINAL_DISPLAY_TO", typeof(string), 0x0074001F);
        public static readonly FieldId Field_PR_DELIVERYREPORT_DISPLAY_TO = Static("PR_DELIVERYREPORT_DISPLAY_TO", typeof(string), 0x0040001F);
        public static readonly FieldId Field_PR_DISPLAY_CC = Static("PR_DISPLAY_CC", typeof(string), 0x0E03001F);
        public static readonly FieldId Field_PR_DISPLAY_TO = Static("PR_DISPLAY_TO", typeof(string), 0x0E04001F);
        public static readonly FieldId Field_PR_PARENT_ENTRYID = Static("PR_PARENT_ENTRYID", typeof(byte[]), 0x0E090102);
        public static readonly FieldId Field_PR_ATTACH_NUM = Static("PR_ATTACH_NUM", typeof(int), 0x0E210003);
        public static readonly FieldId Field_PR_ENTRYID = Static("PR_ENTRYID", typeof(byte[]), 0x0FFF0102);
        public static readonly FieldId Field_PR_STORE_ENTRYID = Static("PR_STORE_ENTRYID", typeof(byte[]), 0x0FFB0102);
        public static readonly FieldId Field_PR_BODY = Static("PR_BODY", typeof(string), 0x1000001F);
        /// <summary>
        /// Binary tag (type 0102) read as a Blob. Unlike its neighbours, the field name is not the
        /// tag's PR_ name.
        /// </summary>
        public static readonly FieldId FieldBody_Rtf = Static("Body_Rtf", typeof(Blob), 0x10090102);
        public static readonly FieldId Field_PR_BODY_HTML = Static("PR_BODY_HTML", typeof(Blob), 0x10130102);
        public static readonly FieldId Field_PR_DISPLAY_NAME = Static("PR_DISPLAY_NAME", typeof(string), 0x3001001F);
        public static readonly FieldId Field_PR_LAST_MODIFICATION_TIME = Static("PR_LAST_MODIFICATION_TIME", typeof(DateTime), 0x30080040);
        public static readonly FieldId Field_PR_ATTACH_DATA_BIN = Static("PR_ATTACH_DATA_BIN", typeof(Blob), 0x37010102);
        public static readonly FieldId Field_PR_RESOURCE_TYPE = Static("PR_RESOURCE_TYPE", typeof(int), 0x3E030003);
        public static readonly FieldId Field_PR_OUTLOOK_2007_MASTER_CATEGORY_LIST = Static("PR_OUTLOOK_2007_MASTER_CATEGORY_LIST", typeof(Blob), 0x7C080102);
        #endregion

        #region Named properties of Outlook items
        /// <summary>
        /// Task fields by numeric id in PSETID_Task. Each field's .NET type pairs with its property
        /// type: PT_LONG as int, PT_DOUBLE as double, PT_SYSTIME as DateTime, PT_BOOLEAN as bool.
        /// </summary>
        public static readonly FieldId Field_Task_Status = Named("Task_Status", typeof(int), PSETID_Task, 0x8101, PT_LONG);
        public static readonly FieldId Field_Task_FractionComplete = Named("Task_FractionComplete", typeof(double), PSETID_Task, 0x8102, PT_DOUBLE);
        public static readonly FieldId Field_Task_DateStart = Named("Task_DateStart", typeof(DateTime), PSETID_Task, 0x8104, PT_SYSTIME);
        public static readonly FieldId Field_Task_DateDue = Named("Task_DateDue", typeof(DateTime), PSETID_Task, 0x8105, PT_SYSTIME);
        public static readonly FieldId Field_Task_DateTimeCompleted = Named("Task_DateTimeCompleted", typeof(DateTime), PSETID_Task, 0x810F, PT_SYSTIME);
        public static readonly FieldId Field_Task_ActualWork = Named("Task_ActualWork", typeof(int), PSETID_Task, 0x8110, PT_LONG);
        public static readonly FieldId Field_Task_TotalWork = Named("Task_TotalWork", typeof(int), PSETID_Task, 0x8111, PT_LONG);
        public static readonly FieldId Field_Task_Completed = Named("Task_Completed", typeof(bool), PSETID_Task, 0x811C, PT_BOOLEAN);

        public static readonly FieldId Field_Appointment_Location = Named("Appointment_Location", typeof(string), PSETID_Appointment, 0x8208, PT_UNICODE);
        public static readonly FieldId Field_Appointment_StartTime = Named("Appointment_StartTime", typeof(DateTime), PSETID_Appointment, 0x820D, PT_SYSTIME);
        public static readonly FieldId Field_Appointment_EndTime = Named("Appointment_EndTime", typeof(DateTime), PSETID_Appointment, 0x820E, PT_SYSTIME);
        public static readonly FieldId Field_Appointment_AllDay = Named("Appointment_AllDay", typeof(bool), PSETID_Appointment, 0x8215, PT_BOOLEAN);
        public static readonly FieldId Field_Appointment_IsRecurring = Named("Appointment_IsRecurring", typeof(bool), PSETID_Appointment, 0x8223, PT_BOOLEAN);
        public static readonly FieldId Field_Appointment_RecurStartTime = Named("Appointment_RecurStartTime", typeof(DateTime), PSETID_Appointment, 0x8235, PT_SYSTIME);
        public static readonly FieldId Field_Appointment_RecurEndTime = Named("Appointment_RecurEndTime", typeof(DateTime), PSETID_Appointment, 0x8236, PT_SYSTIME);
        /// <summary>
        /// These two are registered in PSETID_Common, not in the appointment set.
        /// </summary>
        public static readonly FieldId Field_Appointment_ReminderOn = Named("Appointment_ReminderOn", typeof(bool), PSETID_Common, 0x8503, PT_BOOLEAN);
        public static readonly FieldId Field_Suppress_Attachment_Paperclip = Named("Suppress_Attachment_Paperclip", typeof(bool), PSETID_Common, 0x8514, PT_BOOLEAN);
        public static readonly FieldId Field_Journal_StartTime = Named("Journal_StartTime", typeof(DateTime), PSETID_Log, 0x8706, PT_SYSTIME);
        public static readonly FieldId Field_Contact_EMail1_Display = Named("Contact_EMail1_Display", typeof(string), PSETID_Address, 0x8080, PT_UNICODE);
        /// <summary>
        /// Multi-valued string property registered under the name "Keywords" with type 0x101F. Its
        /// values are held as object[] rather than a typed array.
        /// </summary>
        public static readonly FieldId Field_Categories = Named("Categories", typeof(object[]), PS_PUBLIC_STRINGS, "Keywords", MV_FLAG | PT_UNICODE);
        #endregion

        #region User properties
        /// <summary>
        /// Each call registers one more string-named property in s_namedFields during type
        /// initialization, keyed by its bare name.
        /// </summary>
        public static readonly FieldId Field_QuadeLin_A1 = UserProperty("A1", typeof(string), PT_UNICODE);
        public static readonly FieldId Field_QuadeLin_ActualWorkStartTime = UserProperty("ActualWorkStartTime", typeof(DateTime), PT_SYSTIME);
        public static readonly FieldId Field_QuadeLin_FLAG = UserProperty("FLAG", typeof(double), PT_DOUBLE);
        public static readonly FieldId Field_QuadeLin_FULLPATH = UserProperty("FULLPATH", typeof(string), PT_UNICODE);
        public static readonly FieldId Field_QuadeLin_Infinote = UserProperty("Infinote", typeof(Blob), PT_BINARY);
        public static readonly FieldId Field_QuadeLin_IsExpanded = UserProperty("IsExpanded", typeof(bool), PT_BOOLEAN);
        public static readonly FieldId Field_QuadeLin_IsRole = UserProperty("IsRole", typeof(bool), PT_BOOLEAN);
        public static readonly FieldId Field_QuadeLin_IsSaw = UserProperty("IsSaw", typeof(bool), PT_BOOLEAN);
        public static readonly FieldId Field_QuadeLin_LinkID = UserProperty("LinkID", typeof(string), PT_UNICODE);
        public static readonly FieldId Field_QuadeLin_LinkType = UserProperty("LinkType", typeof(string), PT_UNICODE);
        public static readonly FieldId Field_QuadeLin_Order = UserProperty("Order", typeof(double), PT_DOUBLE);
        public static readonly FieldId Field_QuadeLin_PROJECTID = UserProperty("PROJECTID", typeof(string), PT_UNICODE);
        public static readonly FieldId Field_QuadeLin_ParentID = UserProperty("ParentID", typeof(string), PT_UNICODE);
        public static readonly FieldId Field_QuadeLin_SEQUENCE = UserProperty("SEQUENCE", typeof(string), PT_UNICODE);
        public static readonly FieldId Field_QuadeLin_SawItem = UserProperty("SawItem", typeof(string), PT_UNICODE);
        public static readonly FieldId Field_QuadeLin_SortOrder = UserProperty("SortOrder", typeof(double), PT_DOUBLE);
        public static readonly FieldId Field_QuadeLin_TYPE = UserProperty("TYPE", typeof(double), PT_DOUBLE);
        public static readonly FieldId Field_QuadeLin_WeekOf = UserProperty("WeekOf", typeof(DateTime), PT_SYSTIME);
        public static readonly FieldId Field_QuadeLin_WeekOfRestriction = UserProperty("WeekOfRestriction", typeof(string), PT_UNICODE);

        // The same user properties under their second set of names.
        public static readonly FieldId Field_FranklinCovey_A1 = Field_QuadeLin_A1;
        /// <summary>
        /// Each assignment copies a reference to the instance above, so both names refer to the
        /// same object and nothing is registered twice. These initializers must follow the ones
        /// they copy, or they would read null.
        /// </summary>
        public static readonly FieldId Field_FranklinCovey_ActualWorkStartTime = Field_QuadeLin_ActualWorkStartTime;
        public static readonly FieldId Field_FranklinCovey_FLAG = Field_QuadeLin_FLAG;
        public static readonly FieldId Field_FranklinCovey_FULLPATH = Field_QuadeLin_FULLPATH;
        public static readonly FieldId Field_FranklinCovey_IsExpanded = Field_QuadeLin_IsExpanded;
        public static readonly FieldId Field_FranklinCovey_IsRole = Field_QuadeLin_IsRole;
        public static readonly FieldId Field_FranklinCovey_IsSaw = Field_QuadeLin_IsSaw;
        public static readonly FieldId Field_FranklinCovey_LinkID = Field_QuadeLin_LinkID;
        public static readonly FieldId Field_FranklinCovey_LinkType = Field_QuadeLin_LinkType;
        public static readonly FieldId Field_FranklinCovey_Order = Field_QuadeLin_Order;
        public static readonly FieldId Field_FranklinCovey_PROJECTID = Field_QuadeLin_PROJECTID;
        public static readonly FieldId Field_FranklinCovey_ParentID = Field_QuadeLin_ParentID;
        public static readonly FieldId Field_FranklinCovey_SEQUENCE = Field_QuadeLin_SEQUENCE;
        public static readonly FieldId Field_FranklinCovey_SawItem = Field_QuadeLin_SawItem;
        public static readonly FieldId Field_FranklinCovey_SortOrder = Field_QuadeLin_SortOrder;
        public static readonly FieldId Field_FranklinCovey_TYPE = Field_QuadeLin_TYPE;
        public static readonly FieldId Field_FranklinCovey_WeekOf = Field_QuadeLin_WeekOf;
        public static readonly FieldId Field_FranklinCovey_WeekOfRestriction = Field_QuadeLin_WeekOfRestriction;
        #endregion

        /// <summary>
        /// The flags a plain save of changed properties uses.
        /// </summary>
        public const SaveChangesFlags Flags_Save = SaveChangesFlags.ForceSave;

        /// <summary>
        /// The field of a static property tag (in its Unicode form), or null.
        /// </summary>
        public static FieldId FieldIdFromStaticPropTag(uint propTag)
        {
            FieldId fieldId;
            // Exact match on the full tag. Returns null for any tag not registered by Static,
            // including the same id with a PT_STRING8 type.
            return s_staticFields.TryGetValue(propTag, out fieldId) ? fieldId : null;
        }

        /// <summary>
        /// The field of a named property (namespace and id or name), or null.
        /// </summary>
        internal static FieldId FieldIdFromNamedProperty(MapiNamedPropertyAttribute namedProperty)
        {
            FieldId fieldId;
            // Uses the dictionary's key comparison on MapiNamedPropertyAttribute, so a lookup hits
            // only when the caller's attribute equals one created in Named; otherwise null.
            return s_namedFields.TryGetValue(namedProperty, out fieldId) ? fieldId : null;
        }

        /// <summary>
        /// Parallel to s_types: entry i names the code at s_types[i]. Both arrays must keep the
        /// same order and length (15 each), because each conversion below indexes one array with a
        /// position found in the other.
        /// </summary>
        private static readonly string[] s_typeNames =
        {
            "PT_SHORT", "PT_LONG", "PT_FLOAT", "PT_DOUBLE", "PT_CURRENCY", "PT_APPTIME", "PT_ERROR", "PT_BOOLEAN",
            "PT_OBJECT", "PT_I8", "PT_STRING8", "PT_UNICODE", "PT_SYSTIME", "PT_CLSID", "PT_BINARY",
        };

        /// <summary>
        /// MV_FLAG is not in this list. Multi-valued types are handled by stripping or adding the
        /// flag around the lookup.
        /// </summary>
        private static readonly ushort[] s_types =
        {
            PT_SHORT, PT_LONG, PT_FLOAT, PT_DOUBLE, PT_CURRENCY, PT_APPTIME, PT_ERROR, PT_BOOLEAN,
            PT_OBJECT, PT_I8, PT_STRING8, PT_UNICODE, PT_SYSTIME, PT_CLSID, PT_BINARY,
        };

        /// <summary>
        /// The name of a property type, e.g. PT_UNICODE or PT_MV_UNICODE; a type without a name is
        /// written as four hex digits.
        /// </summary>
        public static string StringFromPropType(ushort propType)
        {
            // Example 0x101F: the flag is set, so the prefix becomes PT_MV_ and single becomes
            // 0x001F. That code is at index 11, and its name "PT_UNICODE" minus its first three
            // characters gives "PT_MV_UNICODE".
            string prefix = "PT_";
            ushort single = propType;
            if ((propType & MV_FLAG) != 0)
            {
                prefix = "PT_MV_";
                // ~MV_FLAG is computed as an int, so the result is cast back to ushort.
                single = (ushort)(propType & ~MV_FLAG);
            }
            int index = Array.IndexOf(s_types, single);
            if (index < 0)
            {
                // An unknown type is written whole, flag included: 0x1099 gives "1099", which
                // PropTypeFromString parses back to the same value.
                return propType.ToString("X4", CultureInfo.InvariantCulture);
            }
            // Substring(3) drops the stored "PT_" so the chosen prefix takes its place. For a
            // single-valued type the prefix is "PT_" again, and the name comes back unchanged.
            return prefix + s_typeNames[index].Substring(3);
        }

        public static ushort PropTypeFromString(string propType)
        {
            ushort flag = 0;
            string name = propType;
            // Ordinal and case-sensitive: "pt_mv_unicode" matches neither here nor in the name
            // table below, and then fails as hex too.
            if (name.StartsWith("PT_MV_", StringComparison.Ordinal))
            {
                flag = MV_FLAG;
                // Rewrites "PT_MV_X" to "PT_X" so the single-valued name table can be searched.
                // "PT_MV_UNICODE" becomes "PT_UNICODE", found at index 11, which returns 0x001F |
                // 0x1000 = 0x101F.
                name = "PT_" + name.Substring(6);
            }
            int index = Array.IndexOf(s_typeNames, name);
            if (index >= 0)
            {
                return (ushort)(s_types[index] | flag);
            }
            ushort value;
            // Fallback parses the original string as bare hex, the form StringFromPropType writes
            // for unnamed types. A "0x" prefix or a value above 0xFFFF fails here.
            if (ushort.TryParse(propType, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            // Reached by anything that is neither a known type name nor hex that fits in a ushort.
            throw new ArgumentException("Unknown property type '" + propType + "'.", "propType");
        }
    }
}
