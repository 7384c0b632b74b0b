/*
 * Wraps one MAPI COM pointer together with a counted reference to the shared MAPI worker thread.
 * The property, attachment, table and message wrappers all keep the same pointer and cast it to
 * their own interface in a property getter. Calls into MAPI can be sent to the worker through
 * Invoke. Disposal releases the COM object on the worker and then returns the thread reference,
 * which stops the worker when it is the last one.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Garviria.Data;

namespace Garviria.Mapi
{
    #region MapiException class
    #endregion
    #region MapiObject class
    /// <summary>
    /// abstract base class to provide ownership and communication structure for MAPI
    /// </summary>
    public partial class MapiObject : IDisposable
    {
        /// <summary>
        /// Each object holds one thread reference. DisposeCore releases it once and then nulls it,
        /// so a second dispose does not release it again.
        /// </summary>
        internal MapiThread m_pThread;
        /// <summary>
        /// The one interface pointer for every derived wrapper, reinterpreted by the m_pIMAPIProp,
        /// m_pIMAPITable and m_pIMessage getters.
        /// </summary>
        internal unsafe IUnknown* m_pIUnknown;
        internal uint m_ulUnicodeFlag;

        #region Delegates
        /// <summary>
        /// Marshals the bool return as a single byte.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal delegate bool CompareEntryIDsDelegate(byte[] entryId1, byte[] entryId2);

        internal delegate byte[] MakePermanentEntryIdDelegate(byte[] entryId);

        internal delegate MapiObject OpenEntryDelegate(byte[] entryId, AccessFlags accessFlags);

        /// <summary>
        /// Signature that lets InternalDispose be passed to the worker through Invoke.
        /// </summary>
        internal delegate void VoidDelegate();
        #endregion
        #region Properties
        /// <summary>
        /// return true if the call to the underlying COM/MAPI object must be performed by another thread
        /// </summary>
        public bool InvokeRequired
        {
            get
            {
                // Forwards to the worker, so it is true on any thread other than the worker.
                return m_pThread.InvokeRequired;
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// call specified delegate to the supporting thread
        /// </summary>
        /// <param name="delegate">Delegate to invoke on the supporting thread</param>
        /// <param name="arguments">delegate arguments</param>
        /// <returns>Return value from delegate</returns>
        public Object Invoke(Delegate @delegate, params object[] arguments)
        {
            // Because of params, a call with no extra arguments passes an empty array. A call made
            // on the worker runs directly, and an exception from the delegate is rethrown here.
            return m_pThread.Invoke(@delegate, arguments);
        }

        void InternalFinalize()
        {
            DisposeCore();
        }

        /// <summary>
        /// Releases the COM object on the worker thread and then returns this object's thread
        /// reference. The thread must still be held when InternalDispose runs, which is why Release
        /// comes last.
        /// </summary>
        unsafe void DisposeCore()
        {
            if (null != m_pIUnknown)
            {
                // A pointer still held without a thread cannot be released through the worker, so
                // it is only reported in debug builds.
                if (m_pThread == null)
                {
                    Debug.Fail("MAPI item not released but MapiThread is gone!");
                }
                else
                {
                    if (m_pThread.InvokeRequired)
                    {
                        m_pThread.Invoke(new VoidDelegate(InternalDispose), null);
                    }
                    else
                    {
                        InternalDispose();
                    }
                }
            }

            //and relase underlying object - will be implied below
            if (null != m_pThread)
            {
                // If this was the last reference, the worker thread is stopped here.
                m_pThread.Release();
                m_pThread = null;
            }
        }

        /// <summary>
        /// the IDispose interface pattern recommended by MS
        /// </summary>
        /// <param name="bDisposing">did the user close us explicitly (<see langword="true"/>) or did we get finalized by the garbage collector (<see langword="false"/>)</param>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
        {
            // Both branches end in DisposeCore, so explicit disposal and finalization release the
            // same way.
            if (bDisposing)
            {
                //the user explicitly closed this object, so the underlying COM object may be shared
                InternalFinalize();
            }
            else
            {
                //we are being finalized, always dispose underlying COM object
                DisposeCore();
            }
        }

        /// <summary>
        /// IDisposable implementation to free underlying COM/MAPI objects
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The object is already released, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
    #endregion
    #region MapiProp class
    /// <summary>
    /// Generic MAPI property enabled API
    /// </summary>
    public partial class MapiProp : MapiObject
    {
        /// <summary>
        /// The store support mask is kept per object and passed on to attachments and messages made
        /// from the same store.
        /// </summary>
        internal uint m_ulStoreSupportMask;

        #region Delegates

        /// <summary>
        /// Each delegate type fixes a signature that can be passed to Invoke, where DynamicInvoke
        /// checks the arguments against it.
        /// </summary>
        private delegate ColumnMap GetPropListDelegate();

        private delegate Row GetPropsDelegate(ColumnMap fieldList);

        private delegate object OpenPropertyDelegate(FieldId fieldId, Type type, uint ulInterfaceOptions, AccessFlags flags);

        private delegate void SaveChangesDelegate(SaveChangesFlags flags);

        private delegate void UpdatePropsDelegate(Row row, SaveChangesFlags saveChangesFlags);
        #endregion
        #region Properties
        /// <summary>
        /// The cast is valid because the constructor stored the IMAPIProp pointer as m_pIUnknown.
        /// </summary>
        internal unsafe IMAPIProp* m_pIMAPIProp
        {
            get
            {
                return (IMAPIProp*)m_pIUnknown;
            }
        }
        #endregion
        #region Constructor/Destructor
        internal unsafe MapiProp(IMAPIProp* pIMAPIProp, uint ulUnicodeFlag, uint ulStoreSupportMask)
            : base((IUnknown*)pIMAPIProp, ulUnicodeFlag)
        {
            // If the body throws before bStarted is set, the finally block disposes the base. That
            // returns the thread reference and the COM pointer the base already took.
            bool bStarted = false;
            try
            {
                m_ulStoreSupportMask = ulStoreSupportMask;

                bStarted = true;
            }
            finally
            {
                if (!bStarted)
                {
                    base.Dispose(true);
                }
            }
        }
        #endregion
        #region Methods

        #endregion
    }
    #endregion
    #region Attachment class
    /// <summary>
    /// enables access to a MAPI attachment of a message
    /// </summary>
    public sealed partial class Attachment : MapiProp
    {
        /// <summary>
        /// Kept from construction so callers can read the attachment number without a MAPI call.
        /// </summary>
        private int m_nAttachNum;

        #region Delegates

        private delegate Message OpenAttachedMessageDelegate(AccessFlags accessFlags);
        #endregion
        #region Properties
        /// <summary>
        /// the number of this attachment
        /// </summary>
        public int AttachNum
        {
            get
            {
                return m_nAttachNum;
            }
        }
        #endregion
        #region Constructor/Destructor
        internal unsafe Attachment(IAttach* pIAttach, uint ulUnicodeFlag, uint ulStoreSupportMask, int attachNum)
            : base((IMAPIProp*)pIAttach, ulUnicodeFlag, ulStoreSupportMask)
        {
            // Same guard as in MapiProp: a failure before bStarted is set disposes the base
            // instead of leaking its references.
            bool bStarted = false;
            try
            {
                m_nAttachNum = attachNum;

                bStarted = true;
            }
            finally
            {
                if (!bStarted)
                {
                    base.Dispose(true);
                }
            }
        }
        #endregion
    }
    #endregion
    #region MapiTable class
    /// <summary>
    /// enables access to MAPI IMAPITable API
    /// </summary>
    public sealed partial class MapiTable : MapiObject
    {
        private unsafe IMAPIProp* m_pIMAPIPropOwner;

        #region Delegates

        private delegate RowCollection QueryDelegate(SqlQuery query, object[] queryParams);
        #endregion
        #region Properties
        internal unsafe IMAPITable* m_pIMAPITable
        {
            get
            {
                // The stored pointer is read back as an IMAPITable pointer.
                return (IMAPITable*)m_pIUnknown;
            }
        }
        #endregion
    }
    #endregion
    #region Message class
    /// <summary>
    /// enables explicity access to MAPI APIs of IMessage, open a message from a folder to use this
    /// </summary>
    public sealed partial class Message : MapiProp
    {
        private bool m_bAttachedMessage;

        #region Delegates

        private delegate int AttachmentNumberFromRecordKeyDelegate(byte[] recordKey);

        private delegate Attachment CreateAttachmentDelegate();

        private delegate void DeleteAttachmentByRecordKeyDelegate(byte[] recordKey);

        private delegate void DeleteAttachmentDelegate(int attachNum);

        private delegate MapiTable GetAttachmentTableDelegate();

        private delegate Attachment OpenAttachmentByRecordKeyDelegate(byte[] recordKey, AccessFlags accessFlags);

        private delegate Attachment OpenAttachmentDelegate(int attachNum, AccessFlags accessFlags);
        #endregion
        #region Properties
        internal unsafe IMessage* m_pIMessage
        {
            get
            {
                // The constructor passes the IMessage pointer through IMAPIProp to the base, so
                // reading it back as IMessage gives the original pointer.
                return (IMessage*)m_pIUnknown;
            }
        }
        #endregion
        #region Constructor/Destructor
        internal unsafe Message(IMessage* pIMessage, uint ulUnicodeFlag, uint ulStoreSupportMask, [MarshalAs(UnmanagedType.U1)] bool bAttachedMessage)
            : base((IMAPIProp*)pIMessage, ulUnicodeFlag, ulStoreSupportMask)
        {
            m_bAttachedMessage = bAttachedMessage;
        }
        #endregion
    }
    #endregion
}
