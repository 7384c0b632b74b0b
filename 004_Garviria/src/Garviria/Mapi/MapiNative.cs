/*
 * The native side of the MAPI wrappers. On this platform the MAPI subsystem is the stand-in message
 * store (the MapiStore library): each interface pointer a wrapper holds (IMAPISession*, IMsgStore*,
 * IMAPIFolder*, IMessage*, IAttach*, IMAPITable*, IProfAdmin*) is a GC handle to the stand-in object
 * that plays that interface, and releasing the interface frees the handle. This file holds the
 * opaque interface types, the worker thread's loop and start-up, and the error text of a MAPI
 * failure.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using MapiStore;

namespace Garviria.Mapi
{
    #region Interface types
    internal struct IUnknown { }
    internal struct IMAPIProp { }
    internal struct IMAPIContainer { }
    internal struct IMAPIFolder { }
    internal struct IMAPISession { }
    internal struct IMsgStore { }
    internal struct IMessage { }
    internal struct IAttach { }
    internal struct IMAPITable { }
    internal struct IProfAdmin { }
    internal struct _SPropTagArray { }
    internal struct _SRestriction { }
    internal struct HINSTANCE__ { }

    /// <summary>
    /// Turns stand-in objects into interface pointers and back.
    /// </summary>
    internal static unsafe class Interface
    {
        public static IUnknown* Wrap(object standIn)
        {
            return (IUnknown*)GCHandle.ToIntPtr(GCHandle.Alloc(standIn)).ToPointer();
        }

        public static object Target(void* pInterface)
        {
            return pInterface == null ? null : GCHandle.FromIntPtr(new IntPtr(pInterface)).Target;
        }

        public static void Release(void* pInterface)
        {
            if (pInterface != null)
            {
                GCHandle.FromIntPtr(new IntPtr(pInterface)).Free();
            }
        }
    }
    #endregion

    #region MapiThread
    internal partial class MapiThread
    {
        /// <summary>
        /// Entry points of mapi32. The stand-in store is a managed library, so none is resolved.
        /// </summary>
        private static nint ms_pMAPIInitialize;
        private static nint ms_pMAPIUninitialize;
        private static nint ms_pMAPILogonEx;
        private static nint ms_pMAPIAdminProfiles;
        private static nint ms_pMAPIAllocateBuffer;
        private static nint ms_pMAPIAllocateMore;
        private static nint ms_pMAPIFreeBuffer;
        private static nint ms_pWrapCompressedRTFStream;
        private static nint ms_pRTFSync;

        /// <summary>
        /// Runs the calls handed over by Invoke until Shutdown marks the end.
        /// </summary>
        private void ThreadMain()
        {
            while (!fExitThread)
            {
                fInvokeBegin.WaitOne();
                try
                {
                    fInvokeResult = fInvokeDelegate.DynamicInvoke(fInvokeArguments);
                    fInvokeException = null;
                }
                catch (TargetInvocationException e)
                {
                    fInvokeResult = null;
                    fInvokeException = e.InnerException ?? e;
                }
                catch (System.Exception e)
                {
                    fInvokeResult = null;
                    fInvokeException = e;
                }
                fInvokeEnd.Set();
            }
            fMapiInitialized = false;
        }

        /// <summary>
        /// Makes sure the MAPI subsystem is there; runs on the worker.
        /// </summary>
        private void Initialize()
        {
            try
            {
                // Loading the store library is what loading mapi32 is elsewhere.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Profiles).TypeHandle);
            }
            catch (System.Exception e)
            {
                throw new MapiException(FormatMapiInitializationError("MAPIInitialize failed: " + e.Message), 0x80004005);
            }
            fMapiInitialized = true;
        }
    }
    #endregion

    #region MapiException
    public partial class MapiException
    {
        internal const uint MAPI_E_CALL_FAILED = 0x80004005;
        internal const uint MAPI_E_NO_SUPPORT = 0x80040102;
        internal const uint MAPI_E_INVALID_ENTRYID = 0x80040107;
        internal const uint MAPI_E_NOT_FOUND = 0x8004010F;

        /// <summary>
        /// The message followed by the result code and, where known, its MAPI name.
        /// </summary>
        private static string FormatErrorMessage(string message, uint hResult)
        {
            string name;
            switch (hResult)
            {
                case MAPI_E_CALL_FAILED: name = "MAPI_E_CALL_FAILED"; break;
                case MAPI_E_NO_SUPPORT: name = "MAPI_E_NO_SUPPORT"; break;
                case MAPI_E_INVALID_ENTRYID: name = "MAPI_E_INVALID_ENTRYID"; break;
                case MAPI_E_NOT_FOUND: name = "MAPI_E_NOT_FOUND"; break;
                default: name = null; break;
            }
            return name == null
                ? string.Format("{0} (0x{1:X8})", message, hResult)
                : string.Format("{0} ({1}, 0x{2:X8})", message, name, hResult);
        }
    }
    #endregion
}
