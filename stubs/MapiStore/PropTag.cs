/*
 * Stand-in for the MAPI subsystem (mapi32 and its message-store interfaces), which is part of the
 * Outlook host and does not exist on Linux. Property tags, property types and the well-known
 * property-set GUIDs, with the value conversions that the store applies: every value is kept in
 * the CLR type of its property type (PT_LONG int, PT_DOUBLE double, PT_BOOLEAN bool, PT_SYSTIME
 * DateTime in UTC, PT_UNICODE/PT_STRING8 string, PT_BINARY byte[], PT_CLSID Guid, PT_I8 long,
 * PT_MV_x an array of the element type).
 */
using System;
using System.Collections;
using System.Globalization;

namespace MapiStore
{
    /// <summary>
    /// Packs a property tag with the id in the high 16 bits and the type in the low 16, so
    /// Make(0x0037, PT_UNICODE) gives 0x0037001F, which Id and Type split back. It also converts
    /// values between a caller's type, the kept CLR type and the text of the store files. Coerce
    /// coerces each element of a multi-valued type with MV_FLAG cleared and collects the results
    /// into an array of ElementType, so a lone value, a string or a byte array under a non-binary
    /// type becomes a one-element array. Parse reads the text that Format writes: it handles
    /// binary, time, boolean and GUID itself and sends every other type through Coerce.
    /// </summary>
    public static class PropTag
    {
        public const ushort PT_UNSPECIFIED = 0x0000;
        public const ushort PT_NULL = 0x0001;
        public const ushort PT_SHORT = 0x0002;
        public const ushort PT_LONG = 0x0003;
        public const ushort PT_FLOAT = 0x0004;
        public const ushort PT_DOUBLE = 0x0005;
        public const ushort PT_CURRENCY = 0x0006;
        public const ushort PT_APPTIME = 0x0007;
        public const ushort PT_ERROR = 0x000A;
        public const ushort PT_BOOLEAN = 0x000B;
        public const ushort PT_OBJECT = 0x000D;
        public const ushort PT_I8 = 0x0014;
        public const ushort PT_STRING8 = 0x001E;
        public const ushort PT_UNICODE = 0x001F;
        public const ushort PT_SYSTIME = 0x0040;
        public const ushort PT_CLSID = 0x0048;
        public const ushort PT_BINARY = 0x0102;
        public const ushort MV_FLAG = 0x1000;
        public const ushort PT_MV_LONG = 0x1003;
        public const ushort PT_MV_STRING8 = 0x101E;
        public const ushort PT_MV_UNICODE = 0x101F;
        public const ushort PT_MV_BINARY = 0x1102;

        // Tags the store itself computes or keeps.
        public const uint PR_ENTRYID = 0x0FFF0102;
        public const uint PR_OBJECT_TYPE = 0x0FFE0003;
        public const uint PR_STORE_ENTRYID = 0x0FFB0102;
        public const uint PR_STORE_RECORD_KEY = 0x0FFA0102;
        public const uint PR_RECORD_KEY = 0x0FF90102;
        public const uint PR_INSTANCE_KEY = 0x0FF60102;
        public const uint PR_PARENT_ENTRYID = 0x0E090102;
        public const uint PR_HASATTACH = 0x0E1B000B;
        public const uint PR_MESSAGE_CLASS = 0x001A001F;
        public const uint PR_SUBJECT = 0x0037001F;
        public const uint PR_BODY = 0x1000001F;
        public const uint PR_DISPLAY_NAME = 0x3001001F;
        public const uint PR_CREATION_TIME = 0x30070040;
        public const uint PR_LAST_MODIFICATION_TIME = 0x30080040;
        public const uint PR_CONTAINER_CLASS = 0x3613001F;
        public const uint PR_CONTENT_COUNT = 0x36020003;
        public const uint PR_ASSOC_CONTENT_COUNT = 0x36170003;
        public const uint PR_SUBFOLDERS = 0x360A000B;
        public const uint PR_DEPTH = 0x30050003;
        public const uint PR_ATTACH_NUM = 0x0E210003;
        public const uint PR_ATTACH_METHOD = 0x37050003;
        public const uint PR_ATTACH_DATA_BIN = 0x37010102;
        public const uint PR_ATTACH_FILENAME = 0x3704001F;
        public const uint PR_ATTACH_LONG_FILENAME = 0x3707001F;
        public const uint PR_IPM_SUBTREE_ENTRYID = 0x35E00102;
        public const uint PR_IPM_OUTBOX_ENTRYID = 0x35E20102;
        public const uint PR_IPM_WASTEBASKET_ENTRYID = 0x35E30102;
        public const uint PR_IPM_SENTMAIL_ENTRYID = 0x35E40102;
        public const uint PR_DEFAULT_STORE = 0x3400000B;
        public const uint PR_RESOURCE_TYPE = 0x3E030003;
        public const uint PR_DEFAULT_PROFILE = 0x3D04000B;
        public const uint PR_PROVIDER_DISPLAY = 0x3006001F;

        /// <summary>MAPI_SUBSYSTEM, the status-table row that names the profile.</summary>
        public const int MAPI_SUBSYSTEM = 39;
        public const int MAPI_STORE_PROVIDER = 33;

        // Property sets of named properties.
        public static readonly Guid PS_MAPI = new Guid("00020328-0000-0000-C000-000000000046");
        public static readonly Guid PS_PUBLIC_STRINGS = new Guid("00020329-0000-0000-C000-000000000046");
        public static readonly Guid PSETID_Appointment = new Guid("00062002-0000-0000-C000-000000000046");
        public static readonly Guid PSETID_Task = new Guid("00062003-0000-0000-C000-000000000046");
        public static readonly Guid PSETID_Address = new Guid("00062004-0000-0000-C000-000000000046");
        public static readonly Guid PSETID_Common = new Guid("00062008-0000-0000-C000-000000000046");
        public static readonly Guid PSETID_Log = new Guid("0006200A-0000-0000-C000-000000000046");
        public static readonly Guid PSETID_Note = new Guid("0006200E-0000-0000-C000-000000000046");

        public static uint Make(ushort id, ushort type)
        {
            return ((uint)id << 16) | type;
        }

        public static ushort Id(uint propTag)
        {
            return (ushort)(propTag >> 16);
        }

        public static ushort Type(uint propTag)
        {
            return (ushort)(propTag & 0xFFFF);
        }

        /// <summary>
        /// Brings a value into the CLR type that the property type keeps. Throws
        /// InvalidCastException or FormatException when the value does not fit.
        /// </summary>
        public static object Coerce(object value, ushort type)
        {
            if (value == null || type == PT_UNSPECIFIED || type == PT_NULL || type == PT_ERROR || type == PT_OBJECT)
            {
                return value;
            }
            if ((type & MV_FLAG) != 0)
            {
                ushort single = (ushort)(type & ~MV_FLAG);
                IEnumerable items = (value is IEnumerable && !(value is string) && !(value is byte[] && single != PT_BINARY))
                    ? (IEnumerable)value : new object[] { value };
                ArrayList list = new ArrayList();
                foreach (object item in items)
                {
                    list.Add(Coerce(item, single));
                }
                return list.ToArray(ElementType(single));
            }
            if (value is Enum)
            {
                value = Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            switch (type)
            {
                case PT_SHORT: return Convert.ToInt16(value, CultureInfo.InvariantCulture);
                case PT_LONG: return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case PT_FLOAT: return Convert.ToSingle(value, CultureInfo.InvariantCulture);
                case PT_DOUBLE:
                case PT_APPTIME: return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                // Currency is kept as a plain long, so Coerce(1.5m, PT_CURRENCY) gives 2 with no
                // scaling, unlike MAPI, whose CURRENCY holds the amount times 10,000 (15000 for
                // 1.5).
                case PT_CURRENCY:
                case PT_I8: return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case PT_BOOLEAN:
                    if (value is string)
                    {
                        return bool.Parse((string)value);
                    }
                    return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                case PT_STRING8:
                case PT_UNICODE: return Convert.ToString(value, CultureInfo.InvariantCulture);
                case PT_SYSTIME:
                    {
                        DateTime time = (value is DateTime) ? (DateTime)value : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                        if (time.Kind == DateTimeKind.Local)
                        {
                            time = time.ToUniversalTime();
                        }
                        return DateTime.SpecifyKind(time, DateTimeKind.Utc);
                    }
                case PT_CLSID: return (value is Guid) ? value : new Guid(value.ToString());
                case PT_BINARY:
                    if (value is byte[])
                    {
                        return value;
                    }
                    if (value is Guid)
                    {
                        return ((Guid)value).ToByteArray();
                    }
                    throw new InvalidCastException("A binary property takes a byte array.");
                default: return value;
            }
        }

        public static Type ElementType(ushort type)
        {
            switch (type)
            {
                case PT_SHORT: return typeof(short);
                case PT_LONG: return typeof(int);
                case PT_FLOAT: return typeof(float);
                case PT_DOUBLE:
                case PT_APPTIME: return typeof(double);
                case PT_CURRENCY:
                case PT_I8: return typeof(long);
                case PT_BOOLEAN: return typeof(bool);
                case PT_STRING8:
                case PT_UNICODE: return typeof(string);
                case PT_SYSTIME: return typeof(DateTime);
                case PT_CLSID: return typeof(Guid);
                case PT_BINARY: return typeof(byte[]);
                default: return typeof(object);
            }
        }

        /// <summary>Text form of one value for the store files.</summary>
        internal static string Format(object value)
        {
            if (value is byte[])
            {
                return Convert.ToBase64String((byte[])value);
            }
            if (value is DateTime)
            {
                return ((DateTime)value).Ticks.ToString(CultureInfo.InvariantCulture);
            }
            if (value is bool)
            {
                return ((bool)value) ? "1" : "0";
            }
            if (value is double)
            {
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            }
            if (value is float)
            {
                return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static object Parse(string text, ushort type)
        {
            switch (type)
            {
                case PT_BINARY: return Convert.FromBase64String(text);
                case PT_SYSTIME: return new DateTime(long.Parse(text, CultureInfo.InvariantCulture), DateTimeKind.Utc);
                case PT_BOOLEAN: return text == "1";
                case PT_CLSID: return new Guid(text);
                default: return Coerce(text, type);
            }
        }
    }
}
