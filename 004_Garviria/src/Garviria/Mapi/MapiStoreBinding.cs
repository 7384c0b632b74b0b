/*
 * The native halves of the MAPI wrappers, over the stand-in message store: logon and stores,
 * folder lookup, hierarchy and contents tables, creating, deleting and copying messages, reading
 * and writing properties through Rows (named properties resolved through the store's name map),
 * attachments, profiles and table queries. A query's where clause is translated into a restriction
 * the store's table applies row by row. Values move between the store and Rows in the field's
 * type: binary values of Blob fields become TempBlobs, multi-valued ones object arrays; the RTF
 * body is kept in the compressed-RTF container's uncompressed form, and the plain-text body
 * follows it (RTFSync).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garviria.Data;
using MapiStore;
using StoreMessage = MapiStore.Message;
using StoreAttachment = MapiStore.Attachment;

namespace Garviria.Mapi
{
    #region MapiObject
    public partial class MapiObject
    {
        /// <summary>
        /// Flag bits carried in the flags arguments. MAPI_UNICODE is the unicode flag ProfAdmin is
        /// created with, and InternalCreateMessage tests MAPI_ASSOCIATED to choose an associated
        /// message over a normal one.
        /// </summary>
        internal const uint MAPI_UNICODE = 0x80000000;
        internal const uint MAPI_ASSOCIATED = 0x00000040;

        /// <summary>
        /// Takes a reference on the calling thread's MapiThread, which every public method below
        /// uses to marshal calls back onto it. The interface pointer and unicode flag are stored as
        /// given, with no AddRef here.
        /// </summary>
        internal unsafe MapiObject(IUnknown* pIUnknown, uint ulUnicodeFlag)
        {
            m_pThread = MapiThread.GetThreadAndAddRef();
            m_pIUnknown = pIUnknown;
            m_ulUnicodeFlag = ulUnicodeFlag;
        }

        /// <summary>
        /// The stand-in object behind the interface pointer.
        /// </summary>
        internal unsafe object StandIn
        {
            // Resolves the wrapped interface pointer back to the store-side object on each access.
            // Callers cast it to the type they expect (Folder, Table, Session and so on), so a
            // wrapper holding the wrong kind of object fails at that cast.
            get { return Interface.Target(m_pIUnknown); }
        }

        unsafe void InternalDispose()
        {
            // Disposal only releases interfaces. The virtual ReleaseInterfaces lets MapiTable
            // release its owner pointer as well.
            ReleaseInterfaces();
        }

        internal virtual unsafe void ReleaseInterfaces()
        {
            // Clearing the field after Release means a later StandIn access resolves a null
            // pointer rather than a released one.
            Interface.Release(m_pIUnknown);
            m_pIUnknown = null;
        }

        internal static unsafe Store StoreOf(void* pInterface)
        {
            // Returns null when the object behind the pointer is not a PropertyObject (for example
            // a bare Table or Session). FieldMap relies on this: with no store, named-property
            // fields get no tag.
            PropertyObject standIn = Interface.Target(pInterface) as PropertyObject;
            return standIn == null ? null : standIn.Store;
        }

        /// <summary>
        /// Opens a folder, message or the store itself by entry id in the store behind pSource.
        /// </summary>
        internal static unsafe MapiObject OpenEntry(void* pSource, byte[] entryId, AccessFlags accessFlags, uint ulUnicodeFlag, uint ulStoreSupportMask)
        {
            // The entry id is resolved through the store owning pSource, so an id from another
            // store is looked up in this one. accessFlags is not consulted here.
            PropertyObject entry = StoreOf(pSource).OpenEntry(entryId);
            if (entry == null)
            {
                throw new MapiException("OpenEntry failed", MapiException.MAPI_E_NOT_FOUND);
            }
            // The wrapper type follows the store object's runtime type. Folder and message are
            // checked first, and anything else found by id is wrapped as the message store itself.
            if (entry is Folder)
            {
                return new MapiFolder((IMAPIFolder*)Interface.Wrap(entry), ulUnicodeFlag, ulStoreSupportMask);
            }
            if (entry is StoreMessage)
            {
                return new Message((IMessage*)Interface.Wrap(entry), ulUnicodeFlag, ulStoreSupportMask, false);
            }
            return new MsgStore((IMsgStore*)Interface.Wrap(entry));
        }

        /// <summary>
        /// The store's entry ids are permanent already.
        /// </summary>
        internal static unsafe byte[] MakePermanentEntryId(void* pSource, byte[] entryId)
        {
            // Validates only that the id opens something in this store; an unknown id fails with
            // MAPI_E_INVALID_ENTRYID rather than being returned as is.
            if (StoreOf(pSource).OpenEntry(entryId) == null)
            {
                throw new MapiException("MakePermanentEntryId failed", MapiException.MAPI_E_INVALID_ENTRYID);
            }
            // A copy is returned, so changing the result never alters the caller's array.
            return (byte[])entryId.Clone();
        }

        public bool CompareEntryIDs(byte[] entryId1, byte[] entryId2)
        {
            // Same pattern as every public method here: a call from another thread re-enters the
            // same method on the owning MapiThread and returns its result, so the body below
            // always runs on that thread.
            if (m_pThread.InvokeRequired)
            {
                return (bool)m_pThread.Invoke(new CompareEntryIDsDelegate(CompareEntryIDs), new object[] { entryId1, entryId2 });
            }
            // The comparison goes through the static Store.CompareEntryIds, so it does not depend
            // on which store this object belongs to.
            return Store.CompareEntryIds(entryId1, entryId2);
        }

        internal static unsafe MapiTable WrapTable(Table table, object owner, uint ulUnicodeFlag)
        {
            // The owner is wrapped so the table's queries can build a FieldMap against the owner's
            // store and resolve named properties. Session and profile tables pass null, and then
            // only fields with static property tags map.
            IMAPIProp* pOwner = owner == null ? null : (IMAPIProp*)Interface.Wrap(owner);
            return new MapiTable((IMAPITable*)Interface.Wrap(table), pOwner, ulUnicodeFlag);
        }
    }
    #endregion

    #region FieldMap
    internal unsafe partial class FieldMap
    {
        /// <summary>
        /// Builds the field-to-tag map for the given columns. Static tags come straight from
        /// MapiPropertyAttribute. Named properties are resolved to ids through the store's name map
        /// with create set to true, so asking for an unknown name allocates an id for it. Fields
        /// with neither attribute, or named fields when no store is found, get no entry and later
        /// map to tag 0.
        /// </summary>
        private void Construct(ColumnMap pColumnMap, IMAPIProp* pIMAPIProp, uint ulUnicodeFlag)
        {
            m_ulUnicodeFlag = ulUnicodeFlag;
            m_pFieldIdToPropTagMap = new System.Collections.Specialized.HybridDictionary();
            m_pPropTagToFieldIdMap = new System.Collections.Specialized.HybridDictionary();
            Store store = MapiObject.StoreOf(pIMAPIProp);
            foreach (FieldId fieldId in pColumnMap)
            {
                MapiPropertyAttribute staticProp = fieldId.Attributes[typeof(MapiPropertyAttribute)] as MapiPropertyAttribute;
                if (staticProp != null)
                {
                    m_pFieldIdToPropTagMap[fieldId] = staticProp.PropTag;
                    continue;
                }
                MapiNamedPropertyAttribute namedProp = fieldId.Attributes[typeof(MapiNamedPropertyAttribute)] as MapiNamedPropertyAttribute;
                // A field carrying both attributes takes the static tag, because the static case
                // continues before this point.
                if (namedProp == null || store == null)
                {
                    continue;
                }
                // IsName selects a string-named property; otherwise the attribute's numeric Id is
                // used as the long id in the same namespace.
                NamedProperty name = namedProp.IsName
                    ? new NamedProperty(namedProp.Namespace, namedProp.Name)
                    : new NamedProperty(namedProp.Namespace, (int)namedProp.Id);
                uint propId = store.GetIdFromName(name, true);
                // The tag is the resolved id in the high word and the attribute's property type in
                // the low word. For example id 0x8001 with type 0x001F gives 0x8001001F.
                m_pFieldIdToPropTagMap[fieldId] = (propId << 16) | namedProp.PropType;
                // This reverse map is keyed by the property id alone, without the type bits.
                m_pPropTagToFieldIdMap[(object)propId] = fieldId;
            }
        }

        /// <summary>
        /// pSPropTagArray is a handle to the tags (a uint array); tags of properties no field
        /// stands for are left out.
        /// </summary>
        private void Construct(_SPropTagArray* pSPropTagArray, IMAPIProp* pIMAPIProp, uint ulUnicodeFlag)
        {
            List<FieldId> fields = new List<FieldId>();
            Store store = MapiObject.StoreOf(pIMAPIProp);
            // Interface.Target turns the handle back into the uint array that GetPropList pinned
            // with a GCHandle.
            foreach (uint propTag in (uint[])Interface.Target(pSPropTagArray))
            {
                FieldId fieldId = null;
                // Tags with the top bit clear are ordinary properties and map through the static
                // table. Tags with it set are named properties, whose id must be looked up in the
                // store's name map.
                if ((propTag & 0x80000000) == 0)
                {
                    fieldId = PropTagToFieldId(propTag);
                }
                else if (store != null)
                {
                    // The high word of the tag is the property id; an id the store has no name for
                    // yields no field, so that tag is dropped.
                    NamedProperty name = store.GetNameFromId((ushort)(propTag >> 16));
                    if (name != null)
                    {
                        // The attribute is rebuilt from the store's name, with the tag's low word
                        // as the property type, so MapiFields can find the field declared for that
                        // name and type.
                        MapiNamedPropertyAttribute namedProp = name.IsString
                            ? MapiNamedPropertyAttribute.Create(name.PropertySet, name.Name, (ushort)propTag)
                            : MapiNamedPropertyAttribute.Create(name.PropertySet, (uint)name.Lid, (ushort)propTag);
                        fieldId = MapiFields.FieldIdFromNamedProperty(namedProp);
                    }
                }
                // The same field can arise from more than one tag, so duplicates are removed
                // before building the column map.
                if (fieldId != null && !fields.Contains(fieldId))
                {
                    fields.Add(fieldId);
                }
            }
            // The fields are fed back through the column-based constructor, which looks their tags
            // up again. The result is therefore the same map GetProps or UpdateProps would build
            // for those columns.
            Construct(new ColumnMap(true, fields.ToArray()), pIMAPIProp, ulUnicodeFlag);
        }

        /// <summary>
        /// The property tag a field maps to here, or 0 when it maps to none.
        /// </summary>
        internal uint FieldIdToPropTag(FieldId fieldId)
        {
            object propTag = m_pFieldIdToPropTagMap[fieldId];
            // A field missing from the map (no attribute, or a named field without a store)
            // returns 0. Callers treat 0 as "not mapped": GetProps skips it, UpdateProps throws,
            // and OpenProperty fails.
            return propTag == null ? 0 : (uint)propTag;
        }

        internal ColumnMap Columns
        {
            get
            {
                // Only fields that received a tag are keys, so this column list can be shorter
                // than the one the map was built from.
                List<FieldId> fields = new List<FieldId>();
                foreach (FieldId fieldId in m_pFieldIdToPropTagMap.Keys)
                {
                    fields.Add(fieldId);
                }
                return new ColumnMap(true, fields.ToArray());
            }
        }

        #region Values
        /// <summary>
        /// Property tags for the RTF and plain-text bodies, which GetProps and UpdateProps keep in
        /// step.
        /// </summary>
        internal const uint PR_RTF_COMPRESSED = 0x10090102;
        internal const uint PR_BODY = 0x1000001F;
        /// <summary>
        /// RTF is 8-bit text; its bytes are read one character each.
        /// </summary>
        internal static readonly Encoding RtfEncoding = Encoding.GetEncoding(28591);
        /// <summary>
        /// 'MELA': a compressed-RTF container holding the RTF uncompressed.
        /// </summary>
        private const uint COMPTYPE_UNCOMPRESSED = 0x414C454D;

        /// <summary>
        /// A store value in the type of the field it is read into.
        /// </summary>
        internal static object ToFieldValue(FieldId fieldId, uint propTag, object value)
        {
            // An unset store value stays null, so the field is left out of the Row rather than
            // filled with a default.
            if (value == null)
            {
                return null;
            }
            if (fieldId.Type == typeof(Blob))
            {
                // Blob fields accept either bytes or any other value, which is stored as its
                // UTF-16 text bytes.
                byte[] bytes = value as byte[] ?? Encoding.Unicode.GetBytes(value.ToString());
                if (propTag == PR_RTF_COMPRESSED)
                {
                    // The RTF body is unwrapped from its container so the Blob holds the RTF text
                    // itself; RtfToContainer reverses this on write.
                    bytes = RtfFromContainer(bytes);
                }
                return new TempBlob(bytes);
            }
            // Any store array, such as a string[] or int[], is copied element by element into a
            // plain object[] for multi-valued fields.
            if (fieldId.Type == typeof(object[]) && value is Array)
            {
                Array values = (Array)value;
                object[] items = new object[values.Length];
                values.CopyTo(items, 0);
                return items;
            }
            // Values are converted only when the types differ and both sides are IConvertible,
            // using the invariant culture. An int read into a long field becomes a long. A failed
            // conversion returns the store value unchanged instead of throwing, so the Row may
            // hold a value of another type.
            if (value.GetType() != fieldId.Type && value is IConvertible && typeof(IConvertible).IsAssignableFrom(fieldId.Type))
            {
                try
                {
                    return Convert.ChangeType(value, fieldId.Type, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return value;
                }
            }
            return value;
        }

        /// <summary>
        /// A Row value in the form the store keeps.
        /// </summary>
        internal static object ToStoreValue(uint propTag, object value)
        {
            // Every Blob is written as its byte array. Only the RTF body is wrapped in a container
            // first; all other values pass through unchanged.
            Blob blob = value as Blob;
            if (blob != null)
            {
                byte[] bytes = blob.ToArray();
                return propTag == PR_RTF_COMPRESSED ? RtfToContainer(bytes) : bytes;
            }
            return value;
        }

        private static byte[] RtfToContainer(byte[] rtf)
        {
            // The 16-byte header precedes the RTF. Offset 0 holds the size counted after its own
            // four bytes (12 plus the data), offset 4 the RTF length, offset 8 the uncompressed
            // marker, and bytes 12 to 15 are left zero. A 100-byte RTF gives a 116-byte array with
            // 112 at offset 0 and 100 at offset 4.
            byte[] container = new byte[16 + rtf.Length];
            BitConverter.GetBytes((uint)(rtf.Length + 12)).CopyTo(container, 0);
            BitConverter.GetBytes((uint)rtf.Length).CopyTo(container, 4);
            BitConverter.GetBytes(COMPTYPE_UNCOMPRESSED).CopyTo(container, 8);
            Array.Copy(rtf, 0, container, 16, rtf.Length);
            return container;
        }

        private static byte[] RtfFromContainer(byte[] container)
        {
            // Containers shorter than a header, or holding any compression type other than the
            // uncompressed marker, are rejected with MAPI_E_NO_SUPPORT. Truly compressed RTF is
            // never expanded.
            if (container.Length < 16 || BitConverter.ToUInt32(container, 8) != COMPTYPE_UNCOMPRESSED)
            {
                throw new MapiException("The RTF body is in a compressed form the store does not read", MapiException.MAPI_E_NO_SUPPORT);
            }
            // The stated length is clamped to the bytes actually present. A 116-byte container
            // claiming 200 bytes yields the 100 available, so a wrong header cannot read past the
            // array.
            int length = (int)Math.Min(BitConverter.ToUInt32(container, 4), (uint)(container.Length - 16));
            byte[] rtf = new byte[length];
            Array.Copy(container, 16, rtf, 0, length);
            return rtf;
        }
        #endregion
    }
    #endregion

    #region MapiProp
    public partial class MapiProp
    {
        public ColumnMap GetPropList()
        {
            if (m_pThread.InvokeRequired)
            {
                return (ColumnMap)m_pThread.Invoke(new GetPropListDelegate(GetPropList), null);
            }
            // The store's tag list is pinned behind a GCHandle so it can travel as a
            // _SPropTagArray pointer into the FieldMap constructor. The finally block frees the
            // handle so the array does not stay rooted.
            uint[] propTags = ((PropertyObject)StandIn).GetPropTags();
            System.Runtime.InteropServices.GCHandle tags = System.Runtime.InteropServices.GCHandle.Alloc(propTags);
            try
            {
                unsafe
                {
                    FieldMap fieldMap = new FieldMap((_SPropTagArray*)System.Runtime.InteropServices.GCHandle.ToIntPtr(tags).ToPointer(), m_pIMAPIProp, m_ulUnicodeFlag);
                    // The list is made of fields, not raw tags. A tag with no declared field (or
                    // an unnamed named id) is missing, and a field reached through several tags
                    // appears once.
                    return fieldMap.Columns;
                }
            }
            finally
            {
                tags.Free();
            }
        }

        /// <summary>
        /// The fields' values as the Row's original values; a property that is not set stays out.
        /// </summary>
        public Row GetProps(ColumnMap fieldList)
        {
            if (m_pThread.InvokeRequired)
            {
                return (Row)m_pThread.Invoke(new GetPropsDelegate(GetProps), new object[] { fieldList });
            }
            PropertyObject standIn = (PropertyObject)StandIn;
            FieldMap fieldMap;
            unsafe
            {
                // The map is built per call, so named properties are resolved through the store's
                // name map on every GetProps.
                fieldMap = new FieldMap(fieldList, m_pIMAPIProp, m_ulUnicodeFlag);
            }
            Row row = new Row(fieldList);
            foreach (FieldId fieldId in fieldList)
            {
                uint propTag = fieldMap.FieldIdToPropTag(fieldId);
                if (propTag != 0)
                {
                    object value = standIn.GetProp(propTag);
                    if (value != null)
                    {
                        // Values land in the Original slot, so a Row fresh from GetProps has
                        // nothing marked changed and passing it straight to UpdateProps writes
                        // nothing.
                        row[fieldId, ValueInstance.Original] = FieldMap.ToFieldValue(fieldId, propTag, value);
                    }
                    else if (propTag == FieldMap.PR_RTF_COMPRESSED && standIn.GetProp(FieldMap.PR_BODY) is string)
                    {
                        // When the store has no RTF body but has a plain-text body, RTF is
                        // generated from that text via RtfSync. Reading the RTF field therefore
                        // still gives a value for plain-text-only messages.
                        string rtf = RtfSync.RtfFromText((string)standIn.GetProp(FieldMap.PR_BODY));
                        // The generated RTF string is turned into bytes with RtfEncoding, the same
                        // encoding UpdateProps uses to read RTF back into text.
                        row[fieldId, ValueInstance.Original] = new TempBlob(FieldMap.RtfEncoding.GetBytes(rtf));
                    }
                }
            }
            return row;
        }

        /// <summary>
        /// Writes the columns whose current value was set (null or DBNull deletes the property),
        /// then saves unless the flags defer it (no flags: a plain save).
        /// </summary>
        public void UpdateProps(Row row, SaveChangesFlags saveChangesFlags = SaveChangesFlags.Default)
        {
            if (m_pThread.InvokeRequired)
            {
                m_pThread.Invoke(new UpdatePropsDelegate(UpdateProps), new object[] { row, saveChangesFlags });
                return;
            }
            PropertyObject standIn = (PropertyObject)StandIn;
            FieldMap fieldMap;
            unsafe
            {
                // Unchanged columns are skipped below, but the map still covers every column, so
                // named properties of all of them are resolved (and created if new).
                fieldMap = new FieldMap(row.ColumnMap, m_pIMAPIProp, m_ulUnicodeFlag);
            }
            foreach (FieldId fieldId in row.ColumnMap)
            {
                if (!row.IsChanged(fieldId))
                {
                    continue;
                }
                uint propTag = fieldMap.FieldIdToPropTag(fieldId);
                if (propTag == 0)
                {
                    // An unmappable changed field aborts the loop. Properties already set earlier
                    // in the loop stay set on the object, but SaveChanges is not reached in this
                    // call.
                    throw new MapiException("UpdateProps: no property for " + fieldId, MapiException.MAPI_E_NOT_FOUND);
                }
                object value = row[fieldId, ValueInstance.Current];
                if (value == null || value is DBNull)
                {
                    // Null and DBNull both delete the property rather than store an empty value.
                    standIn.DeleteProp(propTag);
                }
                else
                {
                    object storeValue = FieldMap.ToStoreValue(propTag, value);
                    standIn.SetProp(propTag, storeValue);
                    // Writing the RTF body also rewrites the plain-text body from it, unless the
                    // same Row changed the body itself. In that case the body column's own value
                    // is written when the loop reaches it.
                    if (propTag == FieldMap.PR_RTF_COMPRESSED && !row.IsChanged(MapiFields.Field_PR_BODY))
                    {
                        // The Blob's bytes are decoded with RtfEncoding and converted to text, so
                        // the two bodies match after one update.
                        standIn.SetProp(FieldMap.PR_BODY, RtfSync.TextFromRtf(FieldMap.RtfEncoding.GetString(((Blob)value).ToArray())));
                    }
                }
            }
            // With DeferSaveChanges the properties are set but not saved; a later SaveChanges call
            // commits them.
            if ((saveChangesFlags & SaveChangesFlags.DeferSaveChanges) == 0)
            {
                standIn.SaveChanges();
            }
        }

        public void SaveChanges(SaveChangesFlags flags)
        {
            if (m_pThread.InvokeRequired)
            {
                m_pThread.Invoke(new SaveChangesDelegate(SaveChanges), new object[] { flags });
                return;
            }
            ((PropertyObject)StandIn).SaveChanges();
        }

        /// <summary>
        /// A stream over the field's property: for reading, or (with Modify or Create access) for
        /// writing it anew; the property is set when the stream is closed.
        /// </summary>
        public object OpenProperty(FieldId fieldId, Type type, uint ulInterfaceOptions, AccessFlags flags)
        {
            if (m_pThread.InvokeRequired)
            {
                return m_pThread.Invoke(new OpenPropertyDelegate(OpenProperty), new object[] { fieldId, type, ulInterfaceOptions, flags });
            }
            FieldMap fieldMap;
            unsafe
            {
                // A one-field map is enough to find the tag, including for named properties.
                fieldMap = new FieldMap(new ColumnMap(true, fieldId), m_pIMAPIProp, m_ulUnicodeFlag);
            }
            uint propTag = fieldMap.FieldIdToPropTag(fieldId);
            // Either Modify or Create opens the stream for writing; any other flags give a read
            // stream.
            bool write = (flags & (AccessFlags.Modify | AccessFlags.Create)) != 0;
            // Tag 0 (unmapped field) and a null stream from the store both end in
            // MAPI_E_NOT_FOUND.
            Stream stream = propTag == 0 ? null : ((PropertyObject)StandIn).OpenPropertyStream(propTag, write);
            if (stream == null)
            {
                throw new MapiException("OpenProperty failed for " + fieldId, MapiException.MAPI_E_NOT_FOUND);
            }
            return stream;
        }
    }
    #endregion

    #region MapiContainer
    public unsafe partial class MapiContainer
    {
        private MapiTable InternalGetContentsTable(bool associated)
        {
            if (m_pThread.InvokeRequired)
            {
                // The bool selects the folder's associated contents instead of its normal ones,
                // and is marshalled like the other arguments.
                return (MapiTable)m_pThread.Invoke(new GetTableDelegate(InternalGetContentsTable), new object[] { associated });
            }
            Folder folder = (Folder)StandIn;
            // The folder is passed as the table's owner so queries on the table can resolve named
            // properties in its store.
            return WrapTable(folder.GetContentsTable(associated), folder, m_ulUnicodeFlag);
        }

        /// <summary>
        /// The subfolders; deep lists every level below.
        /// </summary>
        public MapiTable GetHierarchyTable(bool deep)
        {
            if (m_pThread.InvokeRequired)
            {
                return (MapiTable)m_pThread.Invoke(new GetTableDelegate(GetHierarchyTable), new object[] { deep });
            }
            Folder folder = (Folder)StandIn;
            return WrapTable(folder.GetHierarchyTable(deep), folder, m_ulUnicodeFlag);
        }

        internal byte[] EntryIdFromRecordKey(byte[] recordKey)
        {
            // Resolved by the store this container belongs to. Unlike the public methods, this
            // call is not marshalled to the owning thread.
            return StoreOf(m_pIUnknown).EntryIdFromRecordKey(recordKey);
        }
    }
    #endregion

    #region MapiSession
    public sealed unsafe partial class MapiSession
    {
        private static MapiSession InternalMapiLogonEx(string profileName, string password, LogonFlags flags)
        {
            // Logon is by profile name alone; the session object returned by Session.Logon is
            // wrapped in a new MapiSession.
            return new MapiSession((IMAPISession*)Interface.Wrap(Session.Logon(profileName)));
        }

        /// <summary>
        /// The session's store; a name other than its display name finds none.
        /// </summary>
        public MsgStore OpenMsgStoreByName(string storeName, OpenMsgStoreFlags flags)
        {
            if (m_pThread.InvokeRequired)
            {
                return (MsgStore)m_pThread.Invoke(new OpenMsgStoreByNameDelegate(OpenMsgStoreByName), new object[] { storeName, flags });
            }
            // Only the session's default store is ever opened here. A null storeName accepts it,
            // and any other name must equal its display name apart from case.
            Store store = ((Session)StandIn).OpenDefaultStore();
            if (storeName != null && !string.Equals(storeName, store.DisplayName, StringComparison.OrdinalIgnoreCase))
            {
                throw new MapiException("OpenMsgStore failed for '" + storeName + "'", MapiException.MAPI_E_NOT_FOUND);
            }
            return new MsgStore((IMsgStore*)Interface.Wrap(store));
        }

        public MsgStore OpenMsgStore(byte[] storeEntryId, OpenMsgStoreFlags flags)
        {
            if (m_pThread.InvokeRequired)
            {
                return (MsgStore)m_pThread.Invoke(new OpenMsgStoreDelegate(OpenMsgStore), new object[] { storeEntryId, flags });
            }
            // The store is looked up by entry id through the session; a null result becomes
            // MAPI_E_NOT_FOUND.
            Store store = ((Session)StandIn).OpenStore(storeEntryId);
            if (store == null)
            {
                throw new MapiException("OpenMsgStore failed", MapiException.MAPI_E_NOT_FOUND);
            }
            return new MsgStore((IMsgStore*)Interface.Wrap(store));
        }

        public MapiTable GetMsgStoresTable()
        {
            if (m_pThread.InvokeRequired)
            {
                return (MapiTable)m_pThread.Invoke(new GetMsgStoresTableDelegate(GetMsgStoresTable), null);
            }
            // No owner is passed, so named properties are not resolved in this table's queries. It
            // uses its own unicode flag field rather than m_ulUnicodeFlag.
            return WrapTable(((Session)StandIn).GetMsgStoresTable(), null, m_ulUnicodeFlag_GetMsgStoresTable);
        }

        public MapiTable GetStatusTable()
        {
            if (m_pThread.InvokeRequired)
            {
                return (MapiTable)m_pThread.Invoke(new GetStatusTableDelegate(GetStatusTable), null);
            }
            // No owner is passed, so only fields with static property tags can be queried.
            return WrapTable(((Session)StandIn).GetStatusTable(), null, m_ulUnicodeFlag);
        }
    }
    #endregion

    #region MsgStore
    public sealed unsafe partial class MsgStore
    {
        private void GetStoreInfo()
        {
            // All the standard folder ids are read in one pass and cached in fields. The flag is
            // set last, so it is true only when every lookup returned without throwing.
            Store store = (Store)StandIn;
            m_idRoot = store.GetDefaultFolderId(DefaultFolder.Root);
            m_idIpmSubtree = store.GetDefaultFolderId(DefaultFolder.IpmSubtree);
            m_idInbox = store.GetDefaultFolderId(DefaultFolder.Inbox);
            m_idOutbox = store.GetDefaultFolderId(DefaultFolder.Outbox);
            m_idSent = store.GetDefaultFolderId(DefaultFolder.SentItems);
            m_idWastebasket = store.GetDefaultFolderId(DefaultFolder.DeletedItems);
            m_idCalendar = store.GetDefaultFolderId(DefaultFolder.Calendar);
            m_idContacts = store.GetDefaultFolderId(DefaultFolder.Contacts);
            m_idJournal = store.GetDefaultFolderId(DefaultFolder.Journal);
            m_idNotes = store.GetDefaultFolderId(DefaultFolder.Notes);
            m_idTasks = store.GetDefaultFolderId(DefaultFolder.Tasks);
            m_idDrafts = store.GetDefaultFolderId(DefaultFolder.Drafts);
            m_bStandardFoldersRetrieved = true;
        }

        /// <summary>
        /// Walks the path from the start folder (the root when null) by folder names, ignoring
        /// case; a leading '@' name starts at that special folder. Null when a step is missing.
        /// </summary>
        private byte[] InternalGetFolderId(byte[] currentItemId, string[] pathArray)
        {
            Store store = (Store)StandIn;
            // A start id that opens no folder makes folder null, so the loop does nothing and null
            // is returned.
            Folder folder = currentItemId == null ? store.RootFolder : store.OpenFolder(currentItemId);
            for (int i = 0; i < pathArray.Length && folder != null; i++)
            {
                string name = pathArray[i];
                // Empty segments are skipped, such as the one a leading separator produces when a
                // path string is split.
                if (name.Length == 0)
                {
                    continue;
                }
                // The '@' form is honoured only for the first array element. After a leading empty
                // segment, "@Inbox" at index 1 is searched for as an ordinary subfolder name. A
                // special name replaces the start folder: {"@Inbox", "Sub"} opens the inbox, then
                // its subfolder "Sub".
                if (i == 0 && name[0] == '@')
                {
                    folder = store.OpenFolder(SpecialFolderId(store, name));
                }
                else
                {
                    folder = folder.FindFolder(name);
                }
            }
            return folder == null ? null : folder.EntryId;
        }

        private static byte[] SpecialFolderId(Store store, string name)
        {
            // The two arrays are parallel, so entry i of names maps to entry i of folders, and
            // both must keep the same order and length.
            string[] names = { cFolderRoot, cFolderIpmSubtree, cFolderInbox, cFolderOutbox, cFolderSent, cFolderWastebasket,
                cFolderCalendar, cFolderContacts, cFolderJournal, cFolderNotes, cFolderTasks, cFolderDrafts };
            DefaultFolder[] folders = { DefaultFolder.Root, DefaultFolder.IpmSubtree, DefaultFolder.Inbox, DefaultFolder.Outbox,
                DefaultFolder.SentItems, DefaultFolder.DeletedItems, DefaultFolder.Calendar, DefaultFolder.Contacts,
                DefaultFolder.Journal, DefaultFolder.Notes, DefaultFolder.Tasks, DefaultFolder.Drafts };
            // Array.IndexOf matches exactly, so special names are case-sensitive, unlike ordinary
            // folder names. An unknown name gives a null id.
            int index = Array.IndexOf(names, name);
            return index < 0 ? null : store.GetDefaultFolderId(folders[index]);
        }
    }
    #endregion

    #region MapiFolder
    public sealed unsafe partial class MapiFolder
    {
        private Message InternalCreateMessage(uint flags)
        {
            if (m_pThread.InvokeRequired)
            {
                return (Message)m_pThread.Invoke(new CreateMessageDelegate(InternalCreateMessage), new object[] { flags });
            }
            // Only the MAPI_ASSOCIATED bit is read from flags. For example flags 0x40 create an
            // associated message, and 0 creates a normal one.
            StoreMessage message = ((Folder)StandIn).CreateMessage((flags & MAPI_ASSOCIATED) != 0);
            return new Message((IMessage*)Interface.Wrap(message), m_ulUnicodeFlag, m_ulStoreSupportMask, false);
        }

        public void DeleteMessage(byte[] entryId)
        {
            if (m_pThread.InvokeRequired)
            {
                m_pThread.Invoke(new DeleteMessageDelegate(DeleteMessage), new object[] { entryId });
                return;
            }
            try
            {
                ((Folder)StandIn).DeleteMessages(entryId);
            }
            catch (ArgumentException e)
            {
                throw new MapiException("DeleteMessage failed: " + e.Message, MapiException.MAPI_E_NOT_FOUND);
            }
        }

        public void CopyMessage(byte[] entryId, MapiFolder destination, bool move)
        {
            if (m_pThread.InvokeRequired)
            {
                m_pThread.Invoke(new CopyMessageDelegate(CopyMessage), new object[] { entryId, destination, move });
                return;
            }
            try
            {
                ((Folder)StandIn).CopyMessage(entryId, (Folder)destination.StandIn, move);
            }
            catch (ArgumentException e)
            {
                throw new MapiException("CopyMessage failed: " + e.Message, MapiException.MAPI_E_NOT_FOUND);
            }
        }
    }
    #endregion

    #region Message
    public sealed partial class Message
    {
        public MapiTable GetAttachmentTable()
        {
            if (m_pThread.InvokeRequired)
            {
                return (MapiTable)m_pThread.Invoke(new GetAttachmentTableDelegate(GetAttachmentTable), null);
            }
            StoreMessage message = (StoreMessage)StandIn;
            // The message is the table's owner, so named attachment properties can be resolved in
            // queries.
            return WrapTable(message.GetAttachmentTable(), message, m_ulUnicodeFlag);
        }

        public Attachment OpenAttachment(int attachNum, AccessFlags accessFlags)
        {
            if (m_pThread.InvokeRequired)
            {
                return (Attachment)m_pThread.Invoke(new OpenAttachmentDelegate(OpenAttachment), new object[] { attachNum, accessFlags });
            }
            // A missing attachment number is reported as MAPI_E_NOT_FOUND. accessFlags is not
            // consulted.
            StoreAttachment attachment = ((StoreMessage)StandIn).OpenAttachment(attachNum);
            if (attachment == null)
            {
                throw new MapiException("OpenAttach failed", MapiException.MAPI_E_NOT_FOUND);
            }
            return WrapAttachment(attachment);
        }

        public Attachment CreateAttachment()
        {
            if (m_pThread.InvokeRequired)
            {
                return (Attachment)m_pThread.Invoke(new CreateAttachmentDelegate(CreateAttachment), null);
            }
            return WrapAttachment(((StoreMessage)StandIn).CreateAttachment());
        }

        public void DeleteAttachment(int attachNum)
        {
            if (m_pThread.InvokeRequired)
            {
                m_pThread.Invoke(new DeleteAttachmentDelegate(DeleteAttachment), new object[] { attachNum });
                return;
            }
            try
            {
                ((StoreMessage)StandIn).DeleteAttachment(attachNum);
            }
            catch (ArgumentException e)
            {
                throw new MapiException("DeleteAttach failed: " + e.Message, MapiException.MAPI_E_NOT_FOUND);
            }
        }

        /// <summary>
        /// The number of the attachment with that record key, or -1.
        /// </summary>
        public int AttachmentNumberFromRecordKey(byte[] recordKey)
        {
            if (m_pThread.InvokeRequired)
            {
                return (int)m_pThread.Invoke(new AttachmentNumberFromRecordKeyDelegate(AttachmentNumberFromRecordKey), new object[] { recordKey });
            }
            // A linear scan over every attachment row. The first row whose record key has equal
            // bytes wins, compared with the same routine used for entry ids.
            Table table = ((StoreMessage)StandIn).GetAttachmentTable();
            foreach (IPropertySource row in table.QueryRowSources(int.MaxValue))
            {
                if (Store.CompareEntryIds((byte[])row.GetProp(PropTag.PR_RECORD_KEY), recordKey))
                {
                    return (int)row.GetProp(PropTag.PR_ATTACH_NUM);
                }
            }
            return -1;
        }

        public Attachment OpenAttachmentByRecordKey(byte[] recordKey, AccessFlags accessFlags)
        {
            if (m_pThread.InvokeRequired)
            {
                return (Attachment)m_pThread.Invoke(new OpenAttachmentByRecordKeyDelegate(OpenAttachmentByRecordKey), new object[] { recordKey, accessFlags });
            }
            int attachNum = AttachmentNumberFromRecordKey(recordKey);
            // Unlike OpenAttachment, a key that matches nothing returns null instead of throwing.
            return attachNum < 0 ? null : OpenAttachment(attachNum, accessFlags);
        }

        public void DeleteAttachmentByRecordKey(byte[] recordKey)
        {
            if (m_pThread.InvokeRequired)
            {
                m_pThread.Invoke(new DeleteAttachmentByRecordKeyDelegate(DeleteAttachmentByRecordKey), new object[] { recordKey });
                return;
            }
            int attachNum = AttachmentNumberFromRecordKey(recordKey);
            // A record key that matches nothing is ignored, so deleting twice does not throw.
            if (attachNum >= 0)
            {
                DeleteAttachment(attachNum);
            }
        }

        private unsafe Attachment WrapAttachment(StoreAttachment attachment)
        {
            // The attachment's own number is passed to the wrapper along with the message's
            // unicode flag and support mask.
            return new Attachment((IAttach*)Interface.Wrap(attachment), m_ulUnicodeFlag, m_ulStoreSupportMask, attachment.Number);
        }
    }

    public sealed partial class Attachment
    {
        /// <summary>
        /// The stand-in store keeps no embedded messages.
        /// </summary>
        public Message OpenAttachedMessage(AccessFlags accessFlags)
        {
            // Always fails with MAPI_E_NO_SUPPORT, whatever the flags.
            throw new MapiException("OpenProperty(PR_ATTACH_DATA_OBJ) failed", MapiException.MAPI_E_NO_SUPPORT);
        }
    }
    #endregion

    #region MapiTable
    public sealed partial class MapiTable
    {
        internal unsafe MapiTable(IMAPITable* pIMAPITable, IMAPIProp* pIMAPIPropOwner, uint ulUnicodeFlag)
            : base((IUnknown*)pIMAPITable, ulUnicodeFlag)
        {
            // The owner pointer was wrapped by WrapTable and is owned by this table from here on;
            // it is released together with the table.
            m_pIMAPIPropOwner = pIMAPIPropOwner;
        }

        internal override unsafe void ReleaseInterfaces()
        {
            // The owner is released before the base releases the table interface, and the field is
            // cleared like the base pointer.
            Interface.Release(m_pIMAPIPropOwner);
            m_pIMAPIPropOwner = null;
            base.ReleaseInterfaces();
        }

        /// <summary>
        /// The rows that meet the query's where clause with these values bound, in the query's
        /// order, each holding the selected fields that are set.
        /// </summary>
        public RowCollection Query(SqlQuery query, params object[] queryParams)
        {
            if (m_pThread.InvokeRequired)
            {
                return (RowCollection)m_pThread.Invoke(new QueryDelegate(Query), new object[] { query, queryParams });
            }
            Table table = (Table)StandIn;
            FieldId[] select = query.Select.Fields;
            FieldId[] orderBy = query.OrderBy;
            // The map covers select, order-by and where fields, so every field the query touches
            // has its named property resolved. Only the select fields become table columns.
            List<FieldId> fields = new List<FieldId>(select);
            fields.AddRange(orderBy);
            if (query.Where != null)
            {
                fields.AddRange(query.Where.GetFields());
            }
            FieldMap fieldMap;
            unsafe
            {
                fieldMap = new FieldMap(new ColumnMap(true, fields.ToArray()), m_pIMAPIPropOwner, m_ulUnicodeFlag);
            }
            // Column i is the tag of select[i], with 0 for a field that has no tag. This keeps the
            // row arrays from QueryRows index-aligned with select and with columns.
            uint[] columns = Array.ConvertAll(select, delegate(FieldId f) { return fieldMap.FieldIdToPropTag(f); });
            table.SetColumns(columns);
            using (MapiSqlTranslator translator = MapiSqlTranslator.Create(fieldMap))
            {
                // The translator is disposed once the predicate exists. The predicate still works
                // afterwards because Translate captures the field map in a local rather than
                // reading the translator's field. A null where clause gives a null restriction.
                table.Restrict(translator.Translate(query.Where, queryParams));
            }
            // Each order-by field becomes a sort key on its tag in order-by order, with the same
            // false flag for every key.
            table.SortTable(Array.ConvertAll(orderBy, delegate(FieldId f) { return new SortOrder(fieldMap.FieldIdToPropTag(f), false); }));
            // Rewinding to row 0 makes the query start from the first row even if this table was
            // read before.
            table.SeekRow(0);

            RowCollection rows = new RowCollection();
            ColumnMap columnMap = new ColumnMap(true, select);
            // int.MaxValue asks for every remaining row in one call.
            foreach (object[] values in table.QueryRows(int.MaxValue))
            {
                Row row = new Row(columnMap);
                for (int i = 0; i < select.Length; i++)
                {
                    // A null cell leaves that field unset in the Row. Each value is converted with
                    // the column's tag, so an RTF column is unwrapped from its container here too.
                    if (values[i] != null)
                    {
                        row[select[i], ValueInstance.Original] = FieldMap.ToFieldValue(select[i], columns[i], values[i]);
                    }
                }
                rows.Add(row);
            }
            return rows;
        }
    }
    #endregion

    #region ProfAdmin
    public sealed unsafe partial class ProfAdmin
    {
        private static ProfAdmin InternalCreate()
        {
            // The Profiles type itself is wrapped, not an instance, so the profile calls below go
            // through its static members. The admin object always uses MAPI_UNICODE.
            return new ProfAdmin((IProfAdmin*)Interface.Wrap(typeof(Profiles)), MAPI_UNICODE);
        }

        /// <summary>
        /// Rows: PR_DISPLAY_NAME and PR_DEFAULT_PROFILE of each profile.
        /// </summary>
        public MapiTable GetProfileTable()
        {
            if (m_pThread.InvokeRequired)
            {
                return (MapiTable)m_pThread.Invoke(new GetProfileTableDelegate(GetProfileTable), null);
            }
            // No owner is passed, so queries on this table map only fields with static tags.
            return WrapTable(Profiles.GetProfileTable(), null, m_ulUnicodeFlag);
        }
    }
    #endregion

    #region MapiSqlTranslator
    partial class MapiSqlTranslator
    {
        internal static unsafe MapiSqlTranslator Create(FieldMap fieldMap)
        {
            // The translator gets no buffer, only the field map it reads tags through.
            return new MapiSqlTranslator(null, fieldMap);
        }

        /// <summary>
        /// The where clause as a restriction over the store's rows, reading each field through its
        /// property tag; null (no clause) keeps every row.
        /// </summary>
        internal Predicate<IPropertySource> Translate(SqlWhere where, object[] queryParams)
        {
            if (where == null)
            {
                return null;
            }
            // Copying the field into a local keeps the closure working after ReleaseOnSTA clears
            // m_pFieldMap.
            FieldMap fieldMap = m_pFieldMap;
            // Nothing is evaluated now. The store calls this predicate for each row, and the
            // clause is evaluated against that row with queryParams bound at that time.
            return delegate(IPropertySource row)
            {
                return where.Evaluate(delegate(FieldId fieldId)
                {
                    uint propTag = fieldMap.FieldIdToPropTag(fieldId);
                    // An unmapped field reads as null, so the clause sees it as missing on every
                    // row rather than failing.
                    return propTag == 0 ? null : row.GetProp(propTag);
                }, queryParams);
            };
        }

        private unsafe void ReleaseOnSTA()
        {
            // Drops the references to the buffer and field map; predicates already returned by
            // Translate keep their own copy of the map.
            m_rBuffer = null;
            m_pFieldMap = null;
        }
    }
    #endregion
}
