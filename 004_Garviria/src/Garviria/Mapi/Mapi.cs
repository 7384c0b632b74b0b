/*
 * Wraps the native mail interface pointers in managed objects for sessions, message stores,
 * containers, folders and profile administration, and maps mail property tags to the data layer's
 * field identifiers. Every public call that touches a native interface first checks whether it is
 * running on the shared MapiThread; if not, it re-invokes itself on that thread through a matching
 * private delegate and returns the result. Static logon and profile entry points hold a reference
 * on that thread only for the call. Folder lookup resolves '@'-prefixed special names from cached
 * entry IDs and otherwise walks a '/'-separated path. Named-property attributes round-trip through
 * a fixed text format that their constructor parses and ToString produces.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using Garviria.Data;

namespace Garviria.Mapi
{
    //
    // class MapiPropertyAttribute
    //
    // Attribute to add to a class property to specify the MAPI PropTag
    // associated with that property
    //
    [AttributeUsage(AttributeTargets.Property)]
    internal class MapiPropertyAttribute : Attribute
    {
        /// <summary>
        /// Full 32-bit static property tag: property id in the high 16 bits, property type in the
        /// low 16.
        /// </summary>
        private uint fPropTag;
        public MapiPropertyAttribute(uint propTag)
        {
            // The high bit marks named-property ids, and FieldMap.PropTagToFieldId uses the same
            // bit to choose between static and named lookup, so a static tag must never carry it.
            if ((propTag & 0x80000000) != 0)
            {
                throw new ArgumentException("Static PropTag must have high bit clear.");
            }
            fPropTag = propTag;
        }

        public uint PropTag
        {
            get { return fPropTag; }
        }

        public override string ToString()
        {
            return string.Format("proptag:{0:X8}", fPropTag);
        }

        /// <summary>
        /// The hash is the tag itself, so it stays consistent with Equals, which also compares only
        /// the tag.
        /// </summary>
        public override int GetHashCode()
        {
            return ((int)fPropTag);
        }

        public override bool Equals(object obj)
        {
            MapiPropertyAttribute otherProp = null;
            otherProp = obj as MapiPropertyAttribute;
            if (otherProp == null)
            {
                return false;
            }
            else
            {
                return fPropTag == otherProp.fPropTag;
            }
        }
    }
    //end class MapiPropertyAttribute

    //
    // class MapiNamedProperty
    //
    // Attribute to add to a class property to specify the MAPI Named Property
    // information for that property
    //
    [AttributeUsage(AttributeTargets.Property)]
    public class MapiNamedPropertyAttribute : Attribute
    {
        private Guid fNamespace;
        private string fName;
        private uint fId;
        private ushort fPropType;

        /// <summary>
        /// Keeps runs of letters and digits as they are and writes every other character as its hex
        /// code between underscores: two digits below 0x100, four otherwise. For example, "a b"
        /// becomes "a_20_b". Because '_' and '.' are themselves encoded, the result never contains
        /// a raw dot, which lets the constructor split the type off at the last dot.
        /// </summary>
        private static string EncodeName(string name)
        {
            StringBuilder sb = null;
            sb = new StringBuilder();

            int i = 0;
            int len = name.Length;
            int j;
            uint c;

            while (i < len)
            {
                j = i;
                // Copies the longest run of letters and digits in one Append.
                while (i<len && char.IsLetterOrDigit(name, i))
                {
                    i++;
                }
                if (j < i)
                {
                    sb.Append(name, j, i-j);
                }
                // Each non-alphanumeric character gets its own _hex_ group, so "a  b" gives
                // "a_20__20_b".
                while (i<len && !char.IsLetterOrDigit(name, i))
                {
                    c = name[i++];
                    if (c < 0x100)
                    {
                        sb.AppendFormat("_{0:X2}_", c);
                    }
                    else
                    {
                        sb.AppendFormat("_{0:X4}_", c);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reverses EncodeName by copying plain text up to each '_' and turning each _hex_ group
        /// back into one character. For example, "a_20__20_b" gives "a  b". An empty input gives an
        /// empty string.
        /// </summary>
        private static string DecodeName(string name)
        {
            StringBuilder sb = null;
            sb = new StringBuilder();

            int i;
            int len = name.Length;
            int j;

            i = 0;
            while (i < len)
            {
                j = i;
                while (i < len && name[i] != '_')
                {
                    i++;
                }
                if (j < i)
                {
                    sb.Append(name, j, i-j);
                }
                // Consecutive groups such as "_20__20_" are handled in this inner loop, because
                // each pass consumes a group's closing underscore.
                while (i<len && name[i]=='_')
                {
                    uint c;
                    i++;
                    j = i;
                    while (i<len && name[i]!='_')
                    {
                        i++;
                    }
                    // A group with no digits or with a non-hex character makes uint.Parse throw,
                    // so malformed names fail construction rather than decoding partly.
                    c = uint.Parse(name.Substring(j, i-j), NumberStyles.HexNumber);
                    sb.Append((char)c);
                    // Skips the closing underscore; at the end of the string this moves i past
                    // len, which still ends both loops.
                    i++;
                }
            }
            return sb.ToString();
        }

        public MapiNamedPropertyAttribute(string mapiPropIdString)
        {
            // Id form: "id." then a 36-character hyphenated GUID at offsets 3–38, a '.' at 39,
            // eight hex digits at 40–47, a '.' at 48, then the type name from offset 49.
            if (mapiPropIdString.StartsWith("id."))
            {
                // A length above 49 guarantees at least one character of type name after the
                // second dot.
                if (mapiPropIdString.Length <= 49 || mapiPropIdString[39] != '.' || mapiPropIdString[48] != '.')
                {
                    throw new ArgumentException("Invalid MapiNamedProperty format.", "mapiPropIdString");
                }
                Guid nameSpace = new Guid(mapiPropIdString.Substring(3, 36));
                fNamespace = nameSpace;
                fName = null;
                // Parsing as int and casting lets all eight hex digits cover the full uint range:
                // "FFFFFFFF" parses as -1 and casts back to 0xFFFFFFFF.
                fId = (uint)int.Parse(mapiPropIdString.Substring(40, 8), NumberStyles.AllowHexSpecifier);
                // The text after the last fixed dot is the same type name that StringFromPropType
                // writes in ToString.
                fPropType = MapiFields.PropTypeFromString(mapiPropIdString.Substring(49));
            }
            else if (mapiPropIdString.StartsWith("string."))
            {
                // String form: "string." then the GUID at offsets 7–42, a '.' at 43, the encoded
                // name, a '.', then the type name. The last dot separates name from type because
                // encoded names contain no dots.
                int lastDot = mapiPropIdString.LastIndexOf('.');
                // lastDot of at least 45 makes the encoded name at least one character long. A
                // length above 46 leaves room for a type name.
                if (mapiPropIdString.Length <= 46 || mapiPropIdString[43] != '.' || lastDot < 45)
                {
                    throw new ArgumentException("Invalid MapiNamedProperty format.", "mapiPropIdString");
                }
                Guid nameSpace = new Guid(mapiPropIdString.Substring(7, 36));
                fNamespace = nameSpace;
                // The name is stored decoded, and ToString encodes it again, so parse and format
                // round-trip.
                fName = DecodeName(mapiPropIdString.Substring(44, lastDot-44));
                fId = 0;
                fPropType = MapiFields.PropTypeFromString(mapiPropIdString.Substring(lastDot+1));
            }
            else
            {
                throw new ArgumentException("Invalid MapiNamedProperty format.", "mapiPropIdString");
            }
        }

        /// <summary>
        /// Used only by the Create factories, which set every field directly and skip string
        /// parsing.
        /// </summary>
        private MapiNamedPropertyAttribute()
        {
        }

        /// <summary>
        /// Builds a name-based attribute. The id is forced to 0 and IsName becomes true as long as
        /// name is non-null.
        /// </summary>
        public static MapiNamedPropertyAttribute Create(Guid nameSpace, string name, ushort propType)
        {
            MapiNamedPropertyAttribute namedProp = null;
            namedProp = new MapiNamedPropertyAttribute();
            namedProp.fNamespace = nameSpace;
            namedProp.fName = name;
            namedProp.fId = 0;
            namedProp.fPropType = propType;
            return namedProp;
        }

        /// <summary>
        /// Builds an id-based attribute. The name stays null, which is what IsId tests.
        /// </summary>
        public static MapiNamedPropertyAttribute Create(Guid nameSpace, uint id, ushort propType)
        {
            MapiNamedPropertyAttribute namedProp = null;
            namedProp = new MapiNamedPropertyAttribute();
            namedProp.fNamespace = nameSpace;
            namedProp.fName = null;
            namedProp.fId = id;
            namedProp.fPropType = propType;
            return namedProp;
        }

        /// <summary>
        /// Id versus name form is decided only by whether a name is stored, not by the id value, so
        /// an id of 0 is still a valid id form.
        /// </summary>
        public bool IsId
        {
            get { return (fName == null); }
        }

        public bool IsName
        {
            get { return (fName != null); }
        }
        
        public Guid Namespace
        {
            get { return fNamespace; }
        }
        
        public uint Id
        {
            get { return fId; }
        }

        public string Name
        {
            get { return fName; }
        }

        public ushort PropType
        {
            get { return fPropType; }
        }

        public override string ToString()
        {
            string result;
            if (fName == null)
            { 
                // {0:D} writes the GUID as 36 hyphenated characters, which matches the fixed
                // offsets the constructor expects.
                result = string.Format("id.{0:D}.{1:X8}.{2}",
                    fNamespace, fId,
                    MapiFields.StringFromPropType(fPropType));
            }
            else
            {
                // The name must be encoded here, or a '.' or '_' inside it would break parsing.
                result = string.Format("string.{0:D}.{1}.{2}", fNamespace, EncodeName(fName), MapiFields.StringFromPropType(fPropType));
            }
            return result;
        }

        /// <summary>
        /// Combines the namespace hash with either the id or the name hash. Equal attributes always
        /// produce equal hashes, since Equals uses the same fields.
        /// </summary>
        public override int GetHashCode()
        {
            int nameSpaceHashCode = fNamespace.GetHashCode();
            int result;
            if (fName == null)
            {
                result = nameSpaceHashCode * (int)fId;
            }
            else
            {
                result = nameSpaceHashCode * fName.GetHashCode();
            }
            return result;
        }

        /// <summary>
        /// Identity is namespace plus either id or name. PropType is not compared, so two
        /// attributes that differ only in type are equal and hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            MapiNamedPropertyAttribute otherProp = null;
            otherProp = obj as MapiNamedPropertyAttribute;
            if (otherProp == null)
            {
                return false;
            }
            else if (fNamespace != otherProp.fNamespace)
            {
                return false;
            }
            else if (fName == null)
            {
                // An id form never equals a name form, even when the name form's id is also 0.
                return (otherProp.fName == null && fId == otherProp.fId);
            }
            else
            {
                // Names are compared ordinally and case-sensitively through string.Equals.
                return otherProp.fName != null && fName.Equals(otherProp.fName);
            }
        }
    }
    //end class MapiNamedProperty

    //
    // class FieldMap
    //
    // Contains hashtables cross-referencing MAPI PropTag values to/from
    // Garviria FieldIds
    internal unsafe partial class FieldMap
    {
        /// <summary>
        /// Lookups box the key as a uint prop id, so entries must also be keyed by boxed uint
        /// values; a boxed int with the same number is a different key.
        /// </summary>
        HybridDictionary m_pFieldIdToPropTagMap; // FieldId => PropTag (or Propid in the case of named props)
        HybridDictionary m_pPropTagToFieldIdMap; // PropTag => FieldId (or PropId in the case of named props)
        /// <summary>
        /// Unicode flag captured when the map was built and exposed through UnicodeFlag.
        /// </summary>
        uint m_ulUnicodeFlag;

        // Construct a new FieldMap given a MAPI proptag array and an existing
        // IMAPIProp interface
        public FieldMap(_SPropTagArray* pSPropTagArray, IMAPIProp* pIMAPIProp, uint ulUnicodeFlag)
        {
            // All setup happens in Construct with the same three arguments; the two constructors
            // differ only in the source of the property list.
            Construct(pSPropTagArray, pIMAPIProp, ulUnicodeFlag);
        }

        // Construct a new FieldMap given an Garviria ColumnMap and an existing
        // IMAPIProp interface
        public FieldMap(ColumnMap pColumnMap, IMAPIProp* pIMAPIProp, uint ulUnicodeFlag)
        {
            Construct(pColumnMap, pIMAPIProp, ulUnicodeFlag);
        }

        public uint UnicodeFlag
        {
            get { return m_ulUnicodeFlag; }
        }

        /// <summary>
        /// Normalizes the property type, then takes the static or named path based on the high bit.
        /// The result is null when there is no mapping.
        /// </summary>
        public FieldId PropTagToFieldId(uint propTag)
        {
            FieldId fieldId = null;
            // The low 16 bits are the MAPI property type. The single-byte string type 0x1E and its
            // multivalue form 0x101E are rewritten to the Unicode types 0x1F and 0x101F, so either
            // string form of one property finds the same field.
            if ((propTag & 0xFFFFu) == 0x1E) // alternate mapping for Unicode props
            {
                // Clearing the low 16 bits and OR-ing in 0x1F keeps the property id. For example,
                // 0x0037001E becomes 0x0037001F.
                propTag = ((propTag >> 16) << 16) | 0x1F;
            }
            else if ((propTag & 0xFFFFu) == 0x101E) // alternate mapping for multivalue Unicode props
            {
                propTag = ((propTag>>16)<<16) | 0x101F;
            }
            // High bit clear means a static tag, which is resolved without using this map's
            // tables.
            if (0 == (propTag & 0x80000000)) // static propid id backdoor
            {
                fieldId = MapiFields.FieldIdFromStaticPropTag(propTag);
            }
            else if (m_pPropTagToFieldIdMap == null)
            {
                fieldId = null;
            }
            else
            {
                // Named properties are stored by id only, so the type bits are dropped. For
                // example, 0x8005001F looks up key 0x8005.
                uint propId = propTag>>16;
                // HybridDictionary returns null for a missing key, so an unmapped named id yields
                // a null FieldId rather than throwing.
                object pvObject = m_pPropTagToFieldIdMap[propId];
                fieldId = (FieldId)pvObject;
            }
            return fieldId;
        }
    }
    //end class FieldMap

    //
    // class MapiContainer
    //
    // Base class to handle common functionality of the MAPI containers (.e.g IMsgStore, IMAPIFolder)
    //
    public unsafe partial class MapiContainer : MapiProp
    {
        /// <summary>
        /// Reinterprets the interface pointer held by the base class. This is valid only because
        /// the constructor receives an IMAPIContainer pointer.
        /// </summary>
        internal IMAPIContainer* m_pIMAPIContainer
        {
            get
            {
                return ((IMAPIContainer*)m_pIUnknown);
            }
        }

        /// <summary>
        /// Passes the container pointer, Unicode flag and store support mask to MapiProp unchanged.
        /// </summary>
        internal MapiContainer(IMAPIContainer* pIMAPIContainer, uint ulUnicodeFlag, uint ulStoreSupportMask)
            : base((IMAPIProp*)pIMAPIContainer, ulUnicodeFlag, ulStoreSupportMask)
        {
        }

        /// <summary>
        /// Both table getters share one implementation; the flag selects the folder's associated
        /// contents instead of its normal contents.
        /// </summary>
        public MapiTable GetContentsTable()
        {
            return InternalGetContentsTable(false);
        }

        public MapiTable GetAssociatedContentsTable()
        {
            return InternalGetContentsTable(true);
        }

        /// <summary>
        /// An entry ID whose first byte is 0 is returned unchanged without any native call. entryId
        /// must therefore be non-empty, or the first-byte check throws.
        /// </summary>
        public byte[] MakePermanentEntryId(byte[] entryId)
        {
            byte[] ret;
            if (entryId[0] == 0)
            {
                ret = entryId;
            }
            else if (m_pThread.InvokeRequired)
            {
                // The arguments are boxed in delegate-parameter order. Invoke runs this same
                // public method on the MAPI thread, where it then takes the native branch.
                object[] pvParams = new object[1];
                pvParams[0] = entryId;
                ret = (byte[])m_pThread.Invoke(new MapiObject.MakePermanentEntryIdDelegate(MakePermanentEntryId), pvParams);
            }
            else
            {
                // The static MapiObject helper does the native conversion through this container's
                // interface.
                ret = MakePermanentEntryId(m_pIMAPIContainer, entryId);
            }
            return ret;
        }

        public MapiObject OpenEntry(byte[] entryId, AccessFlags accessFlags)
        {
            object[] pvParams = null;
            MapiObject ret;
            if (m_pThread.InvokeRequired)
            {
                pvParams = new object[2];
                pvParams[0] = entryId;
                pvParams[1] = accessFlags;
                ret = (MapiObject)m_pThread.Invoke(new MapiObject.OpenEntryDelegate(OpenEntry), pvParams);
            }
            else
            {
                // The opened object receives this container's Unicode flag and support mask.
                ret = OpenEntry(m_pIMAPIContainer, entryId, accessFlags, m_ulUnicodeFlag, m_ulStoreSupportMask);
            }
            return ret;
        }

        /// <summary>
        /// Translates a record key to an entry ID on the MAPI thread, then opens it. The result is
        /// null when no entry ID is found for the key.
        /// </summary>
        public MapiObject OpenEntryByRecordKey(byte[] recordKey, AccessFlags accessFlags)
        {
            object[] pvParams = null;
            MapiObject ret;
            byte[] entryId = null;
            if (m_pThread.InvokeRequired)
            {
                pvParams = new object[2];
                pvParams[0] = recordKey;
                pvParams[1] = accessFlags;
                // OpenEntryDelegate fits here because this method has the same (byte[],
                // AccessFlags) signature as OpenEntry.
                ret = (MapiObject)m_pThread.Invoke(new MapiObject.OpenEntryDelegate(OpenEntryByRecordKey), pvParams);
            }
            else
            {
                entryId = EntryIdFromRecordKey(recordKey);
                if (entryId == null)
                {
                    ret = null;
                }
                else
                {
                    ret = OpenEntry(m_pIMAPIContainer, entryId, accessFlags, m_ulUnicodeFlag, m_ulStoreSupportMask);
                }
            }
            return ret;
	    }
	    /// <summary>
	    /// The bool is marshaled as a single byte so the delegate's signature stays fixed across
	    /// the native boundary.
	    /// </summary>
	    delegate MapiTable GetTableDelegate([MarshalAs(UnmanagedType.U1)] bool option);
    }
    //end class MapiContainer

    //
    // class MapiSession
    //
    // Wrapper for the MAPI IMAPISession interface
    //
    public sealed unsafe partial class MapiSession : MapiObject
    {
        /// <summary>
        /// Unicode flag kept separately for the message-stores table, since the base session is
        /// built with a flag of 0.
        /// </summary>
        uint m_ulUnicodeFlag_GetMsgStoresTable;

        internal IMAPISession* m_pIMAPISession
        {
            get
            {
                return ((IMAPISession*)m_pIUnknown);
            }
        }

        /// <summary>
        /// On any exception during setup, the partly built session is disposed before the exception
        /// propagates.
        /// </summary>
        internal MapiSession(IMAPISession* pIMAPISession)
            : base((IUnknown*)pIMAPISession, 0)
        {
            bool fSuccess = false;
            try
            {
                m_ulUnicodeFlag_GetMsgStoresTable = MAPI_UNICODE;
                fSuccess = true;
            }
            finally
            {
                if (!fSuccess)
                {
                    Dispose(true);
                }
            }
        }

        /// <summary>
        /// Takes a counted reference on the shared MapiThread, logs on either directly or through
        /// Invoke on that thread, and releases the reference in finally. The count stays balanced
        /// even when logon throws.
        /// </summary>
        public static MapiSession MapiLogonEx(string profileName, string password, LogonFlags flags)
        {
            MapiThread pThread = null;
            object[] pvParams = null;
            MapiSession mapiSession;

            pThread = null;
            try
            {
                pThread = MapiThread.GetThreadAndAddRef();
                if (pThread.InvokeRequired)
                {
                    pvParams = new object[3];
                    pvParams[0] = profileName;
                    pvParams[1] = password;
                    pvParams[2] = flags;
                    // The parameter array order must match MapiLogonExDelegate: profile name,
                    // password, flags.
                    mapiSession = (MapiSession)pThread.Invoke(new MapiLogonExDelegate(InternalMapiLogonEx), pvParams);
                }
                else
                {
                    mapiSession = InternalMapiLogonEx(profileName, password, flags);
                }
            }
            finally
            {
                if (pThread != null)
                {
                    pThread.Release();
                    pThread = null;
                }
            }

            return mapiSession;
        }

        //
        // OpenDefaultMsgStore
        //
        // Opens the default message store
        //
        // Flags:
        //    MDB_NO_DIALOG : Credentials will not be prompted
        //    MAPI_DEFERRED_ERRORS : Deferred errors will not be returned
        //
        public MsgStore OpenDefaultMsgStore(OpenMsgStoreFlags flags)
        {
            return OpenMsgStoreByName(null, flags);
        }

        /// <summary>
        /// Each private delegate's signature must exactly match the method passed to Invoke, or the
        /// delegate cannot be created.
        /// </summary>
        private delegate MapiTable GetMsgStoresTableDelegate();
        private delegate MapiTable GetStatusTableDelegate();
        private delegate MapiSession MapiLogonExDelegate(string profileName, string password, LogonFlags flags);
        private delegate MsgStore OpenMsgStoreByNameDelegate(string storeName, OpenMsgStoreFlags flags);
        private delegate MsgStore OpenMsgStoreDelegate(byte[] storeEntryId, OpenMsgStoreFlags flags);
    }
    // end class MapiSession

    //
    // class MsgStore
    //
    // Wrapper for the MAPI IMsgStore interface
    //
    public sealed unsafe partial class MsgStore : MapiProp
    {
        // current store id
        byte[] m_idRoot;
        /// <summary>
        /// Entry IDs of the core folders, served by GetFolderId for special '@' names. Each one is
        /// swapped for its permanent form on first use.
        /// </summary>
        byte[] m_idIpmSubtree;
        byte[] m_idInbox;
        byte[] m_idOutbox;
        byte[] m_idSent;
        byte[] m_idWastebasket;

        /// <summary>
        /// The calendar through drafts IDs below are consulted only while this flag is true.
        /// </summary>
        bool m_bStandardFoldersRetrieved;
        byte[] m_idCalendar;
        byte[] m_idContacts;
        byte[] m_idJournal;
        byte[] m_idNotes;
        byte[] m_idTasks;
        byte[] m_idDrafts;
        
        // Special Folder Name constants.  Valid special folder names
        // are prefixed by a leading '@'
        [ReadOnly(true)]
        public static string cFolderRoot = "@ROOT";
        [ReadOnly(true)]
        public static string cFolderIpmSubtree = "@IPM_SUBTREE";
        [ReadOnly(true)]
        public static string cFolderInbox = "@INBOX";
        [ReadOnly(true)]
        public static string cFolderOutbox = "@OUTBOX";
        [ReadOnly(true)]
        public static string cFolderSent = "@SENT";
        [ReadOnly(true)]
        public static string cFolderWastebasket = "@WASTEBASKET";
        [ReadOnly(true)]
        public static string cFolderCalendar = "@CALENDAR";
        [ReadOnly(true)]
        public static string cFolderContacts = "@CONTACTS";
        [ReadOnly(true)]
        public static string cFolderJournal = "@JOURNAL";
        [ReadOnly(true)]
        public static string cFolderNotes = "@NOTES";
        [ReadOnly(true)]
        public static string cFolderTasks = "@TASKS";
        [ReadOnly(true)]
        public static string cFolderDrafts = "@DRAFTS";

        internal IMsgStore* m_pIMsgStore
        {
            get
            {
                return ((IMsgStore*)m_pIUnknown);
            }
        }

        /// <summary>
        /// The store is always wrapped with MAPI_UNICODE and a support mask of 0. GetStoreInfo runs
        /// before the object is usable, and a failure there disposes the object.
        /// </summary>
        internal MsgStore(IMsgStore* pIMsgStore)
            : base((IMAPIProp*)pIMsgStore, MAPI_UNICODE, 0)
        {
            bool fSuccess = false;
            try
            {
                GetStoreInfo();
                fSuccess = true;
            }
            finally
            {
                if (!fSuccess)
                {
                    Dispose(true);
                }
            }
        }

        //
        // GetFolderId
        //
        // Return the entryId that corresponds to the full or relative
        // path specified
        public byte[] GetFolderId(byte[] startFolderId, string path)
        {
            // A single '@' token is answered from the cached IDs on the calling thread. Any other
            // path, or an unmatched or unavailable special name, is resolved by
            // InternalGetFolderId on the MAPI thread.
            string[] pathArray = null;
            byte[] entryId = null;
            object[] pvParams = null;
            bool fFound = false;

            // split at MDB provider interface delimiter (/)
            pathArray = null;
            pvParams = null;
            // Splitting "A/B" yields ["A","B"]. A leading slash gives an empty first token and a
            // count above 1, so it never takes the special-name branch.
            pathArray = path.Split('/');

            int nCountPathTokens = pathArray.Length;
            // An empty path splits to one empty token, and indexing its first character throws.
            // path must be non-empty.
            if (nCountPathTokens==1 && pathArray[0][0]=='@')
            {
                // Special Folder Names

                // if the path corresponds to a special folder, return the cached value
                fFound = true;
                // Matching uses string.Equals, so special names are case-sensitive: "@inbox" is
                // not recognised and goes to the path walk.
                if (pathArray[0].Equals(cFolderRoot))
                {
                    // The root ID is returned as cached, with no permanent-ID conversion.
                    entryId = m_idRoot;
                }
                else if (pathArray[0].Equals(cFolderIpmSubtree))
                {
                    // The converted ID is written back to the cache. Later calls then see a
                    // leading 0 byte and skip the conversion.
                    if (m_idIpmSubtree != null && m_idIpmSubtree[0] != 0)
                    {
                        m_idIpmSubtree = MakePermanentEntryId(m_idIpmSubtree);
                    }
                    entryId = m_idIpmSubtree;
                }
                else if (pathArray[0].Equals(cFolderInbox))
                {
                    if (m_idInbox != null && m_idInbox[0] != 0)
                    {
                        m_idInbox = MakePermanentEntryId(m_idInbox);
                    }
                    entryId = m_idInbox;
                }
                else if (pathArray[0].Equals(cFolderOutbox))
                {
                    if (m_idOutbox != null && m_idOutbox[0] != 0)
                    {
                        m_idOutbox = MakePermanentEntryId(m_idOutbox);
                    }
                    entryId = m_idOutbox;
                }
                else if (pathArray[0].Equals(cFolderSent))
                {
                    if (m_idSent != null && m_idSent[0] != 0)
                    {
                        m_idSent = MakePermanentEntryId(m_idSent);
                    }
                    entryId = m_idSent;
                }
                else if (pathArray[0].Equals(cFolderWastebasket))
                {
                    if (m_idWastebasket != null && m_idWastebasket[0] != 0)
                    {
                        m_idWastebasket= MakePermanentEntryId(m_idWastebasket);
                    }
                    entryId = m_idWastebasket;
                }
                else if (m_bStandardFoldersRetrieved)
                {
                    // The same convert-and-cache pattern applies to each standard folder. A cached
                    // null is returned as null and does not fall through to the path walk.
                    if (pathArray[0].Equals(cFolderCalendar))
                    {
                        if (m_idCalendar!=null && m_idCalendar[0] != 0)
                        {
                            m_idCalendar = MakePermanentEntryId(m_idCalendar);
                        }
                        entryId = m_idCalendar;
                    }
                    else if (pathArray[0].Equals(cFolderContacts))
                    {
                        if (m_idContacts!=null && m_idContacts[0] != 0)
                        {
                            m_idContacts = MakePermanentEntryId(m_idContacts);
                        }
                        entryId = m_idContacts;
                    }
                    else if (pathArray[0].Equals(cFolderJournal))
                    {
                        if (m_idJournal!=null && m_idJournal[0] != 0)
                        {
                            m_idJournal = MakePermanentEntryId(m_idJournal);
                        }
                        entryId = m_idJournal;
                    }
                    else if (pathArray[0].Equals(cFolderNotes))
                    {
                        if (m_idNotes!=null && m_idNotes[0] != 0)
                        {
                            m_idNotes = MakePermanentEntryId(m_idNotes);
                        }
                        entryId = m_idNotes;
                    }
                    else if (pathArray[0].Equals(cFolderTasks))
                    {
                        if (m_idTasks!=null && m_idTasks[0] != 0)
                        {
                            m_idTasks = MakePermanentEntryId(m_idTasks);
                        }
                        entryId = m_idTasks;
                    }
                    else if (pathArray[0].Equals(cFolderDrafts))
                    {
                        if (m_idDrafts!=null && m_idDrafts[0] != 0)
                        {
                            m_idDrafts = MakePermanentEntryId(m_idDrafts);
                        }
                        entryId = m_idDrafts;
                    }
                    else
                    {
                        // An unknown '@' name falls through to the path walk with the '@' token
                        // still in place.
                        fFound = false;
                    }
                }
                else
                {
                    fFound = false;
                }
            }
            // This block also runs for every ordinary path, and it receives the already-split
            // array.
            if (!fFound)
            {
                if (m_pThread.InvokeRequired)
                {
                    pvParams = new object[2];
                    pvParams[0] = startFolderId;
                    pvParams[1] = pathArray;
                    // InternalGetFolderIdDelegate fits because its parameters are the start folder
                    // ID and the token array.
                    entryId = (byte[])m_pThread.Invoke(new InternalGetFolderIdDelegate(InternalGetFolderId), pvParams);
                }
                else
                {
                    entryId = InternalGetFolderId(startFolderId, pathArray);
                }
            }

            return entryId;
        }

        //
        // GetFolderId
        //
        // Given a "/"-delimited path, return the corresponding entryId
        //
        public byte[] GetFolderId(string path)
        {
            // Uses a null start folder; special '@' names are handled exactly as in the
            // two-argument overload.
            return GetFolderId(null, path);
        }

        //
        // OpenEntry
        //
        // Calls IMsgStore->OpenEntry
        //
        public MapiObject OpenEntry(byte[] entryId, AccessFlags accessFlags)
        {
            object[] pvParams = null;
            MapiObject ret;
            if (m_pThread.InvokeRequired)
            {
                pvParams = new object[2];
                pvParams[0] = entryId;
                pvParams[1] = accessFlags;
                ret = (MapiObject)m_pThread.Invoke(new MapiObject.OpenEntryDelegate(OpenEntry), pvParams);
            }
            else
            {
                // Opens through the IMsgStore interface and hands the store's Unicode flag and
                // support mask to the opened object.
                ret = OpenEntry(m_pIMsgStore, entryId, accessFlags, m_ulUnicodeFlag, m_ulStoreSupportMask);
            }

            return ret;
        }

        public byte[] MakePermanentEntryId(byte[] entryId)
        {
            byte[] ret;
            // Behaves the same as the container version, but converts through the store's own
            // interface. An empty array throws on the first-byte check.
            if (entryId[0] == 0)
            {
                ret = entryId;
            }
            else if (m_pThread.InvokeRequired)
            {
                object[] pvParams = null;
                pvParams = new object[1];
                pvParams[0] = entryId;
                ret = (byte[])m_pThread.Invoke(new MapiObject.MakePermanentEntryIdDelegate(MakePermanentEntryId), pvParams);
            }
            else
            {
                ret = MakePermanentEntryId(m_pIMsgStore, entryId);
            }

            return ret;
        }
        
        // Internal Functions for invoke-safe Get???Id functions
        private delegate byte[] InternalGetFolderIdDelegate(byte[] currentItemId, string[] pathArray);
    }
    //end class MsgStore

    //
    // class MapiFolder
    //
    // Wrapper interface to IMAPIFolder
    //
    public sealed unsafe partial class MapiFolder : MapiContainer
    {
        /// <summary>
        /// Valid only because the constructor receives an IMAPIFolder pointer, which is passed up
        /// as an IMAPIContainer.
        /// </summary>
        internal IMAPIFolder* m_pIMAPIFolder
        {
            get
            {
                return ((IMAPIFolder*)m_pIUnknown);
            }
        }

        internal MapiFolder(IMAPIFolder* pIMAPIFolder, uint ulUnicodeFlag, uint ulStoreSupportMask)
            : base((IMAPIContainer*)pIMAPIFolder, ulUnicodeFlag, ulStoreSupportMask)
        {
        }

        //
        // CreateMessage
        //
        // Create a new MAPI message within the specified folder
        //
        public Message CreateMessage()
        {
            // A flag of 0 creates a normal message; CreateAssociatedMessage passes MAPI_ASSOCIATED
            // instead.
            return InternalCreateMessage(0);
        }

        public Message CreateAssociatedMessage()
        {
            return InternalCreateMessage(MAPI_ASSOCIATED);
        }

        /// <summary>
        /// Resolves the record key to an entry ID on the MAPI thread, then deletes that entry. When
        /// no entry ID is found, the call does nothing and does not throw.
        /// </summary>
        public void DeleteMessageByRecordKey(byte[] recordKey)
        {
            byte[] entryId = null;
            object[] pvParams = null;
            entryId = null;
            if (m_pThread.InvokeRequired)
            {
                pvParams = new object[1];
                pvParams[0] = recordKey;
                // DeleteMessageDelegate takes a single byte[], so it fits both this method and
                // DeleteMessage.
                m_pThread.Invoke(new DeleteMessageDelegate(DeleteMessageByRecordKey), pvParams);
            }
            else
            {
                entryId = EntryIdFromRecordKey(recordKey);
                if (entryId != null)
                {
                    DeleteMessage(entryId);
                }
            }
        }

        /// <summary>
        /// move is marshaled as a single byte to keep the delegate signature fixed.
        /// </summary>
        private delegate void CopyMessageDelegate(byte[] entryId, MapiFolder destination, [MarshalAs(UnmanagedType.U1)] bool move);
        private delegate Message CreateMessageDelegate(uint flags);
        private delegate void DeleteMessageDelegate(byte[] entryId);
    }
    //end class MapiFolder

    //
    // class ProfAdmin
    //
    // Wrapper interface for IProfAdmin
    //
    public sealed unsafe partial class ProfAdmin : MapiObject
    {
        internal IProfAdmin* m_pIProfAdmin
        {
            get
            {
                return ((IProfAdmin*)m_pIUnknown);
            }
        }

        /// <summary>
        /// The ulUnicodeFlag is passed through to MapiObject unchanged.
        /// </summary>
        internal ProfAdmin(IProfAdmin* pIProfAdmin, uint ulUnicodeFlag)
            : base((IUnknown*)pIProfAdmin, ulUnicodeFlag)
        {
        }

        /// <summary>
        /// Counts a reference on the shared MapiThread for the duration of creation only. The
        /// return inside try still runs finally, so the reference is always released.
        /// </summary>
        public static ProfAdmin Create()
        {
            MapiThread pThread = null;
            pThread = null;
            try
            {
                pThread = MapiThread.GetThreadAndAddRef();
                if (pThread.InvokeRequired)
                {
                    // Invoke gets a null argument array because CreateDelegate takes no
                    // parameters.
                    return (ProfAdmin)pThread.Invoke(new CreateDelegate(InternalCreate), null);
                }
                return InternalCreate();
            }
            finally
            {
                if(pThread!=null)
                {
                    pThread.Release();
                }
            }
        }

        /// <summary>
        /// These signatures must match InternalCreate and the profile-table getter used with
        /// Invoke.
        /// </summary>
        private delegate ProfAdmin CreateDelegate();
        private delegate MapiTable GetProfileTableDelegate();
    }
    //end class ProfAdmin
}
