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
using System.Threading;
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
            // A native host ends its process whatever threads remain; a managed host must not
            // wait on this one either.
            Thread.CurrentThread.IsBackground = true;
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

    #region RTFSync
    /// <summary>
    /// What mapi32's RTFSync does for a message: the plain-text body follows the RTF body. A
    /// message with a plain-text body only reads an RTF body made from that text.
    /// </summary>
    internal static class RtfSync
    {
        private static readonly string[] s_skippedDestinations =
        {
            "fonttbl", "colortbl", "stylesheet", "info", "pict", "object", "header", "footer", "listtable", "listoverridetable", "themedata", "datastore",
        };

        /// <summary>
        /// The text of an RTF document: groups marked \* and the document's tables left out,
        /// paragraphs as line breaks.
        /// </summary>
        public static string TextFromRtf(string rtf)
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            System.Collections.Generic.Stack<bool> groups = new System.Collections.Generic.Stack<bool>();
            bool skipping = false;
            int unicodeSkip = 1;
            int i = 0;
            while (i < rtf.Length)
            {
                char c = rtf[i++];
                if (c == '{')
                {
                    groups.Push(skipping);
                }
                else if (c == '}')
                {
                    skipping = groups.Count > 0 && groups.Pop();
                }
                else if (c == '\\' && i < rtf.Length)
                {
                    c = rtf[i];
                    if (c == '\\' || c == '{' || c == '}')
                    {
                        i++;
                        Append(text, skipping, c.ToString());
                    }
                    else if (c == '\'')
                    {
                        int code;
                        if (i + 2 < rtf.Length && int.TryParse(rtf.Substring(i + 1, 2), System.Globalization.NumberStyles.HexNumber, null, out code))
                        {
                            Append(text, skipping, ((char)code).ToString());
                        }
                        i += 3;
                    }
                    else if (c == '*')
                    {
                        i++;
                        skipping = true;
                    }
                    else if (c == '\r' || c == '\n')
                    {
                        i++;
                        Append(text, skipping, "\r\n");
                    }
                    else if (char.IsLetter(c))
                    {
                        int start = i;
                        while (i < rtf.Length && char.IsLetter(rtf[i]))
                        {
                            i++;
                        }
                        string word = rtf.Substring(start, i - start);
                        int paramStart = i;
                        if (i < rtf.Length && rtf[i] == '-')
                        {
                            i++;
                        }
                        while (i < rtf.Length && char.IsDigit(rtf[i]))
                        {
                            i++;
                        }
                        int parameter;
                        bool hasParameter = int.TryParse(rtf.Substring(paramStart, i - paramStart), out parameter);
                        if (i < rtf.Length && rtf[i] == ' ')
                        {
                            i++;
                        }
                        if (word == "par" || word == "line")
                        {
                            Append(text, skipping, "\r\n");
                        }
                        else if (word == "tab")
                        {
                            Append(text, skipping, "\t");
                        }
                        else if (word == "uc" && hasParameter)
                        {
                            unicodeSkip = parameter;
                        }
                        else if (word == "u" && hasParameter)
                        {
                            Append(text, skipping, ((char)(parameter < 0 ? parameter + 65536 : parameter)).ToString());
                            i = Math.Min(rtf.Length, i + unicodeSkip);
                        }
                        else if (Array.IndexOf(s_skippedDestinations, word) >= 0)
                        {
                            skipping = true;
                        }
                    }
                    else
                    {
                        i++;
                    }
                }
                else if (c != '\r' && c != '\n')
                {
                    Append(text, skipping, c.ToString());
                }
            }
            return text.ToString().TrimEnd('\r', '\n');
        }

        private static void Append(System.Text.StringBuilder text, bool skipping, string value)
        {
            if (!skipping)
            {
                text.Append(value);
            }
        }

        /// <summary>
        /// A plain RTF document holding the text.
        /// </summary>
        public static string RtfFromText(string text)
        {
            System.Text.StringBuilder rtf = new System.Text.StringBuilder("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Arial;}}\\f0\\fs20 ");
            foreach (char c in text.Replace("\r\n", "\n"))
            {
                if (c == '\\' || c == '{' || c == '}')
                {
                    rtf.Append('\\').Append(c);
                }
                else if (c == '\n')
                {
                    rtf.Append("\\par ");
                }
                else if (c == '\t')
                {
                    rtf.Append("\\tab ");
                }
                else if (c > 0x7F)
                {
                    rtf.Append("\\u").Append(((int)(short)c).ToString(System.Globalization.CultureInfo.InvariantCulture)).Append('?');
                }
                else
                {
                    rtf.Append(c);
                }
            }
            return rtf.Append('}').ToString();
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
