/*
 * Wraps Windows browser, document indexing and WinINet HTTP facilities in managed types. The event
 * argument classes carry a browser's navigation, frame, progress, menu and keyboard notifications
 * to handlers, and a few of them have setters or a Cancel flag that a handler can change.
 * InternetSession owns a WinINet session handle and passes it to each HttpRequest it creates. The
 * request collects the method, flags, headers, credentials and a buffered body, and GetResponse
 * packs these into an HttpResponse that reads headers and cookies through its request handle.
 * Handles are released through Close or the Dispose(bool) pattern, and each path sets its pointer
 * to null so that a second call does nothing; IndexChunk and InternetException turn native chunk
 * flags and error numbers into enum values.
 */
using System;
using System.Drawing;
using System.Net;

namespace Garviria.Win32 {

    /// <summary>
    /// Read-only public view over a list of browsers. Only code in this assembly can call Add,
    /// Remove or Clear, so outside callers can enumerate and index the collection but never change
    /// its membership.
    /// </summary>
    public class WebBrowserCollection : System.Collections.ICollection {
        /// <summary>
        /// Backing list in insertion order. Duplicates are kept, because Add does not check for
        /// them.
        /// </summary>
        private System.Collections.Generic.List<IWebBrowser> m_List;
        internal WebBrowserCollection() {
            m_List = new System.Collections.Generic.List<IWebBrowser>();
        }
        /// <summary>
        /// Enumerates the backing list directly. If Add, Remove or Clear changes the list during
        /// enumeration, the List enumerator throws InvalidOperationException on its next step.
        /// </summary>
        public virtual System.Collections.IEnumerator GetEnumerator() {
            return m_List.GetEnumerator();
        }
        public virtual int Count {
            get { return m_List.Count; }
        }

        /// <summary>
        /// true if access to the collection is synchronized (thread-safe); otherwise false.
        /// </summary>

        public virtual bool IsSynchronized { get {return false;} }
        /// <summary>
        /// The collection itself serves as the lock object. Because IsSynchronized is false,
        /// callers must lock around enumeration themselves.
        /// </summary>
        public virtual object SyncRoot { get {return this;} }
        /// <summary>
        /// The cast requires the runtime array to be an IWebBrowser[] or a type that converts to
        /// it; an object[] throws InvalidCastException before anything is copied. Example: with
        /// Count 3 and index 2, the target array needs a length of at least 5.
        /// </summary>
        public virtual void CopyTo(Array a, int index) {
            m_List.CopyTo((IWebBrowser[])a, index);
        }
        /// <summary>
        /// Indexes the list directly, so an i outside 0..Count-1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public IWebBrowser this[int i] {
            get {
                return m_List[i];
            }
        }
        internal void Add(IWebBrowser webBrowser) {
            m_List.Add(webBrowser);
        }
        /// <summary>
        /// Removes only the first matching entry. A browser that is not in the list leaves the list
        /// unchanged.
        /// </summary>
        internal void Remove(IWebBrowser webBrowser) {
            m_List.Remove(webBrowser);
        }
        internal void Clear() {
            m_List.Clear();
        }
    }

    /// <summary>
    /// Carries the details of a navigation before it happens. The Cancel flag inherited from
    /// CancelEventArgs starts at the cancel argument and is the only value a handler can change.
    /// </summary>
    public class BeforeNavigateEventArgs : System.ComponentModel.CancelEventArgs {
        private IWebBrowser m_pWebBrowser;
        private string m_pUrl;
        private BrowserNavigateConstants m_Flags;
        private string m_pTargetFrameName;
        /// <summary>
        /// The array is held by reference, not copied, so any change made to it through PostData is
        /// visible to every other holder of the same array.
        /// </summary>
        private byte[] m_aPostData;
        private string m_pHeaders;
        public BeforeNavigateEventArgs(IWebBrowser webBrowser, string url, BrowserNavigateConstants flags, string targetFrameName, byte[] postData, string headers, bool cancel) : base(cancel) {
            m_pWebBrowser = webBrowser;
            m_pUrl = url;
            m_Flags = flags;
            m_pTargetFrameName = targetFrameName;
            m_aPostData = postData;
            m_pHeaders = headers;
        }
        public IWebBrowser WebBrowser { get {return m_pWebBrowser;} }
        public string Url { get {return m_pUrl;} }
        public BrowserNavigateConstants Flags { get {return m_Flags;} }
        public string TargetFrameName { get {return m_pTargetFrameName;} }
        public byte[] PostData { get {return m_aPostData;} }
        public string Headers { get {return m_pHeaders;} }
    }

    /// <summary>
    /// Pairs a command with whether it is now enabled; both values are fixed at construction.
    /// </summary>
    public class CommandStateChangedEventArgs : System.EventArgs {
        private CommandStateChangedConstants m_eCommand;
        private bool m_bEnable;
        public CommandStateChangedEventArgs(CommandStateChangedConstants command, bool enable) {
            m_eCommand = command;
            m_bEnable = enable;
        }
        public CommandStateChangedConstants Command { get {return m_eCommand;} }
        public bool Enable { get {return m_bEnable;} }
    }

    public class DocumentCompleteEventArgs : System.EventArgs {
        private IWebBrowser m_pWebBrowser;
        private string m_pUrl;
        public DocumentCompleteEventArgs(IWebBrowser webBrowser, string url) {
            m_pWebBrowser = webBrowser;
            m_pUrl = url;
        }
        public IWebBrowser WebBrowser { get {return m_pWebBrowser;} }
        public string Url { get {return m_pUrl;} }
    }

    public class NavigateCompleteEventArgs : System.EventArgs {
        private IWebBrowser m_pWebBrowser;
        private string m_pUrl;
        public NavigateCompleteEventArgs(IWebBrowser webBrowser, string url) {
            m_pWebBrowser = webBrowser;
            m_pUrl = url;
        }
        public IWebBrowser WebBrowser { get {return m_pWebBrowser;} }
        public string Url { get {return m_pUrl;} }
    }

    /// <summary>
    /// Reports a failed navigation with its status code. Like BeforeNavigateEventArgs, it inherits
    /// a Cancel flag seeded from the cancel argument.
    /// </summary>
    public class NavigateErrorEventArgs : System.ComponentModel.CancelEventArgs {
        private IWebBrowser m_pWebBrowser;
        private string m_pUrl;
        private string m_pTargetFrameName;
        private int m_nStatusCode;
        public NavigateErrorEventArgs(IWebBrowser webBrowser, string url, string targetFrameName, int statusCode, bool cancel) : base(cancel) {
            m_pWebBrowser = webBrowser;
            m_pUrl = url;
            m_pTargetFrameName = targetFrameName;
            m_nStatusCode = statusCode;
        }
        public IWebBrowser WebBrowser { get {return m_pWebBrowser;} }
        public string Url { get {return m_pUrl;} }
        public string TargetFrameName { get {return m_pTargetFrameName;} }
        public int StatusCode { get {return m_nStatusCode;} }
    }

    public class PrivacyImpactedStateChangedEventArgs : System.EventArgs {
        private bool m_bPrivacyImpacted;
        public PrivacyImpactedStateChangedEventArgs(bool privacyImpacted) {
            m_bPrivacyImpacted = privacyImpacted;
        }
        public bool PrivacyImpacted { get {return m_bPrivacyImpacted;} }
    }

    /// <summary>
    /// Holds raw progress and its maximum with no range checks. A percentage is Progress * 100 /
    /// ProgressMax, so 25 of 200 gives 12 in integer arithmetic; a ProgressMax of zero must be
    /// tested before dividing.
    /// </summary>
    public class ProgressChangedEventArgs : System.EventArgs {
        private int m_nProgress;
        private int m_nProgressMax;
        public ProgressChangedEventArgs(int progress, int progressMax) {
            m_nProgress = progress;
            m_nProgressMax = progressMax;
        }
        public int Progress { get {return m_nProgress;} }
        public int ProgressMax { get {return m_nProgressMax;} }
    }

    /// <summary>
    /// Provides data for the IWebBrowser.PropertyChanged event.
    /// </summary>
    public class PropertyChangedEventArgs : System.EventArgs {

        private string m_pProperty;

        /// <summary>
        /// Constructs a new instance of the PropertyChangedEventArgs class.
        /// </summary>
        /// <param name="property">The name of the property that is changing.</param>

        public PropertyChangedEventArgs(string property) {
            m_pProperty = property;
        }

        /// <summary>
        /// The name of the property that is changing.
        /// </summary>

        public string Property { get {return m_pProperty;} }
    }

    /// <summary>
    /// Carries the lock icon state as a single value fixed at construction.
    /// </summary>
    public class SetSecureLockIconEventArgs : System.EventArgs {
        private SecureLockIcon m_eSecureLockIcon;
        public SetSecureLockIconEventArgs(SecureLockIcon secureLockIcon) {
            m_eSecureLockIcon = secureLockIcon;
        }
        public SecureLockIcon SecureLockIcon { get {return m_eSecureLockIcon;} }
    }

    /// <summary>
    /// Status text, like the title text in TitleChangedEventArgs below, is stored exactly as given,
    /// including null.
    /// </summary>
    public class StatusTextChangedEventArgs : System.EventArgs {
        private string m_pText;
        public StatusTextChangedEventArgs(string text) {
            m_pText = text;
        }
        public string Text { get {return m_pText;} }
    }

    public class TitleChangedEventArgs : System.EventArgs {
        private string m_pText;
        public TitleChangedEventArgs(string text) {
            m_pText = text;
        }
        public string Text { get {return m_pText;} }
    }

    /// <summary>
    /// Provides data for the IWebBrowser.ShowContextMenu event.
    /// </summary>

    public class ShowContextMenuEventArgs : System.EventArgs {
        private ContextMenuContext m_eContext;
        /// <summary>
        /// Stored by value, because Point is a struct, so later changes to the caller's variable do
        /// not reach this field.
        /// </summary>
        private System.Drawing.Point m_tPoint;
        private object m_pOver;
        /// <summary>
        /// The only mutable state of this class, changed through the Handled setter; it starts at
        /// the constructor's handled argument.
        /// </summary>
        private bool m_bHandled;

        /// <summary>
        /// Constructs a new instance of the ShowContextMenuEventArgs class.
        /// </summary>
        /// <param name="context"> Specifies a target of the mouse click of the context menu request.</param>
        /// <param name="point">Coordinates of the mouse click (in pixels, relative to the browser's window)</param>
        /// <param name="over">Object at the coordinates of the mouse cursor.</param>
        /// <param name="handled">Indicates whether or not the event was handle and should be cancelled.</param>

        public ShowContextMenuEventArgs(ContextMenuContext context, System.Drawing.Point point, object over, bool handled) {
            m_eContext = context;
            m_tPoint = point;
            m_pOver = over;
            m_bHandled = handled;
        }

        /// <summary>
        /// Specifies a target of the mouse click of the context menu request.
        /// </summary>

        public ContextMenuContext Context { get {return m_eContext;} }

        /// <summary>
        /// Coordinates of the mouse click (in pixels, relative to the browser's window)
        /// </summary>

        public System.Drawing.Point Point { get {return m_tPoint;} }

        /// <summary>
        /// Object at the coordinates of the mouse cursor.
        /// </summary>

        public object Over { get {return m_pOver;} }

        /// <summary>
        ///  Indicates whether or not the event was handle and should be cancelled.
        /// </summary>

        public bool Handled { get {return m_bHandled;} set {m_bHandled = value;} }
    }

    /// <summary>
    /// Provides data for the IWebBrowser.EnableModeless event.
    /// </summary>

    public class EnableModelessEventArgs : System.EventArgs {
        private bool m_bEnable;

        /// <summary>
        /// Constructs a new instance of the EnableModelessEventArgs class.
        /// </summary>
        /// <param name="enable">
        /// true to enable the browser object (modeless mode); false to disable it (modal mode).
        /// </param>
        public EnableModelessEventArgs(bool enable) {
            m_bEnable = enable;
        }

        /// <summary>
        /// true to enable the browser object (modeless mode); false to disable it (modal mode).
        /// </summary>
        public bool Enable { get {return m_bEnable;} }
    }

    /// <summary>
    /// Exposes one window message to handlers. Message, WParam and LParam have setters, so a
    /// handler can rewrite the message, while HWnd stays fixed.
    /// </summary>
    public class TranslateAcceleratorEventArgs : System.EventArgs {
        private IntPtr m_hwnd;
        private int m_nMessage;
        private IntPtr m_wParam;
        private IntPtr m_lParam;

        /// <summary>
        /// Constructs a new instance of the TranslateAcceleratorEventArgs class.
        /// </summary>
        /// <param name="hwnd">The native window handle of the browser object.</param>
        /// <param name="message">The message as specified in the MSG structure.</param>
        /// <param name="wParam">First message parameter.</param>
        /// <param name="lParam">Second message parameter</param>

        public TranslateAcceleratorEventArgs(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam) {
            m_hwnd = hwnd;
            m_nMessage = message;
            m_wParam = wParam;
            m_lParam = lParam;
        }

        /// <summary>
        /// The native window handle of the browser object. 
        /// </summary>
        public IntPtr HWnd { get {return m_hwnd;} }

        /// <summary>
        /// The message as specified in the MSG structure.
        /// </summary>
        public int Message { get {return m_nMessage;} set {m_nMessage = value;} }

        /// <summary>
        /// First message parameter.
        /// </summary>
        public IntPtr WParam { get {return m_wParam;} set {m_wParam = value;} }

        /// <summary>
        /// Second message parameter.
        /// </summary>
        public IntPtr LParam { get {return m_lParam;} set {m_lParam = value;} }

    }

    /// <summary>
    /// Url is read and written through the same field, so the value left after the handlers run
    /// replaces the original. A null assignment is stored as is.
    /// </summary>
    public class TranslateUrlEventArgs : System.EventArgs {
        private string m_pUrl;
        public TranslateUrlEventArgs(string url) {
            m_pUrl = url;
        }
        public string Url {
            get {
                return m_pUrl;
            }
            set {
                m_pUrl = value;
            }
        }
    }

    /// <summary>
    /// IDispatch can be set as a raw IntPtr, while Flags and both URLs are fixed. No reference
    /// counting is done here; the pointer is only stored.
    /// </summary>
    public class NewWindowEventArgs : System.ComponentModel.CancelEventArgs {
        private IntPtr m_pIDispatch;
        private NewWindowFlags m_Flags;
        private string m_UrlContext;
        private string m_Url;
        public NewWindowEventArgs(IntPtr pIDispatch, bool cancel, NewWindowFlags flags, string urlContext, string url) : base(cancel) {
            m_pIDispatch = pIDispatch;
            m_Flags = flags;
            m_UrlContext = urlContext;
            m_Url = url;
        }
        public IntPtr IDispatch { get {return m_pIDispatch;} set {m_pIDispatch = value;} }
        public NewWindowFlags Flags { get {return m_Flags;} }
        public string UrlContext { get {return m_UrlContext;} }
        public string Url { get {return m_Url;} }
    }

    /// <summary>
    /// Holds a settable position with no range check.
    /// </summary>
    public class PositionEventArgs : System.EventArgs {
        private int m_nPosition;
        public PositionEventArgs(int position) {
            m_nPosition = position;
        }
        public int Position { get {return m_nPosition;} set {m_nPosition = value;} }
    }
}

namespace Garviria.Win32 {

    unsafe internal partial class WebBrowserFrame : IWebBrowser, System.IDisposable {
        /// <summary>
        /// Raw COM interface pointer exposed through WebBrowserHandle. The garbage collector does
        /// not track a raw pointer, so the object it points to is released only through the Dispose
        /// paths below.
        /// </summary>
        private IWebBrowser2* m_pIWebBrowser;
        /// <summary>
        /// Parent browser, returned unchanged by the Parent property.
        /// </summary>
        private IWebBrowser m_Parent;
        private WebBrowserCollection m_Frames;

        /// <summary>
        /// Runs ReleaseNative and then removes the object from the finalization queue, because once
        /// the native side is released a finalizer has nothing left to do.
        /// </summary>
        private void ReleaseAll() {
            ReleaseNative();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// True to release both managed and unmanaged resources; false to release only unmanaged
        /// resources.
        /// </summary>

        protected virtual void Dispose(bool disposing) {
            // disposing is true when called from Dispose() and false by the finalizer convention,
            // where other managed objects may already have been collected. Both branches call
            // ReleaseNative, so the native release happens either way.
            if(disposing) {
                // Release managed resources.
                ReleaseNative();

                // No need to keep on calling the finaliser (because we've clened-up stuff above).
                GC.SuppressFinalize(this);
            } else {
                // We've set disposing to false and therefore are running in the garbage collection
                // thread.
                ReleaseNative();
            }
        }

        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>

        public void Dispose() {
            // Nothing here records that disposal has already happened, so each call to Dispose
            // runs ReleaseNative again.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Navigates to a resource identified by a URL.  If the current URL contains fragment
        /// identifiers, and the new URL specifies only a fragment identifier, this method locates
        /// the target within the current document.
        /// </summary>
        /// <param name="url">The URL to navigate to.</param>
        /// <param name="flags">
        /// One or more flags (specified as BrowserNavConstants) that determine whether the History
        /// list and Search list are updated, and whether certain URLs are stored to the cache or
        /// Search list.
        /// </param>
        /// <param name="targetFrameName">
        /// The name of the frame in which to display the resource, or an empty string to use the
        /// main window.  If there is no frame of the specified name, a new window is opened and
        /// named.  This is an ANSI string.
        /// </param>
        /// <param name="postData">Data to send to the server if the HTTP POST transaction is used.
        /// If postData is NULL, the HTTP GET transaction is used. (See the topic "Creating the
        ///Optional Pointer to POST Data" for more information.)</param>
        /// <param name="headers">
        /// Additional HTTP headers to send to the server (for HTTP URLs only); for other URL types,
        /// this parameter is ignored.  The headers must be terminated by a carriage return/line
        /// feed (CRLF).  This string value is a read-only ANSI string.
        ///</param>

        public virtual void Navigate(string url, BrowserNavigateConstants flags, string targetFrameName, byte[] postData, string headers) {
        }
        public virtual void Navigate(string url, BrowserNavigateConstants flags, string targetFrameName, byte[] postData) {
        }
        public virtual void Navigate(string url, BrowserNavigateConstants flags, string targetFrameName) {
        }

        /// <summary>
        /// Navigates to a resource identified by a URL.  If the current URL contains fragment
        /// identifiers, and the new URL specifies only a fragment identifier, this method locates the
        /// target within the current document.
        /// </summary>
        /// <param name="url">The URL to navigate to. This string value is a read-only ANSI string.</param>

        public virtual void Navigate(string url) {
            // Forwards with no navigation flags, passing BrowserNavigateConstants.None.
            Navigate(url, BrowserNavigateConstants.None);
        }

        /// <summary>
        /// Refreshes the page that is currently shown in the IWebBrowser instance.
        /// </summary>

        public virtual void Refresh() {
            // Forwards with RefreshConstants.Normal as the refresh level.
            Refresh(RefreshConstants.Normal);
        }

        /// <summary>
        /// Gets the parent IWebBrowser of this frame.
        /// </summary>
        public virtual IWebBrowser Parent { get {return m_Parent;} }

        /// <summary>
        /// Executes an action on the IWebBrowser instance.
        /// </summary>
        /// <param name="cmd">The command to execute.</param>
        /// <param name="option">Specifies value of the command.</param>
        /// <returns>Object or null</returns>

        public virtual object Execute(Command cmd, ExecuteOption option) {
            // Forwards with a null third argument as the command value.
            return Execute(cmd, option, null);
        }
        /// <summary>
        /// Executes an action on the IWebBrowser instance.
        /// </summary>
        /// <param name="cmd">The command to execute.</param>
        /// <returns>Object or null</returns>

        public virtual object Execute(Command cmd) {
            // Uses ExecuteOption.DoDefault and a null value, which makes it the same call as
            // Execute(cmd, ExecuteOption.DoDefault).
            return Execute(cmd, ExecuteOption.DoDefault, null);
        }

        /// <summary>
        /// Always returns null in this class; because the method is virtual, a subclass can
        /// override it.
        /// </summary>
        public virtual string GetSource() {
            return null;
        }

        /// <summary>
        /// A native IWebBrowser handle.
        /// </summary>

        public virtual IntPtr WebBrowserHandle { get {return (IntPtr)(void*)m_pIWebBrowser;} }

        /// <summary>
        /// Returns the same collection instance every time. Its contents change only through the
        /// internal Add, Remove and Clear.
        /// </summary>
        public virtual WebBrowserCollection Frames { get {return m_Frames;} }
    }
}

namespace Garviria.Win32 {

    /// <summary>
    /// Holds no state: PlayRecord plays one enumerated metafile record.
    /// </summary>
    public class Emf {
        public Emf() {}

        public static void PlayRecord(System.Drawing.Imaging.Metafile metafile, System.Drawing.Imaging.EmfPlusRecordType recordType, int flags, int dataSize, System.IntPtr data) {
            byte[] buffer = null;
            if (data != System.IntPtr.Zero && dataSize > 0) {
                buffer = new byte[dataSize];
                System.Runtime.InteropServices.Marshal.Copy(data, buffer, 0, dataSize);
            }
            metafile.PlayRecord(recordType, flags, dataSize, buffer);
        }
    }

    /// <summary>
    /// Represents a chunk read from an index filter.
    /// </summary>

    public class IndexChunk {
        /// <summary>
        /// Flag values matched in the constructor. Each is compared as a whole value, not tested as
        /// a bit.
        /// </summary>
        private const int ChunkText = 1;
        private const int ChunkValue = 2;
        private ChunkState fState;

        /// <summary>
        /// Reads the flags word at byte offset 8 without checking the pointer, so rChunk must point
        /// to a valid tagSTAT_CHUNK during the call. Example: flags 1 gives Text and 2 gives Value,
        /// but 3, with both bits set, falls to None because the switch matches whole values.
        /// </summary>
        internal unsafe IndexChunk(tagSTAT_CHUNK* rChunk) {
            // The chunk state flags follow the chunk id and break type.
            int flags = *(int*)((byte*)rChunk + 8);
            switch(flags) {
                case ChunkText:
                    fState = ChunkState.Text;
                    break;
                case ChunkValue:
                    fState = ChunkState.Value;
                    break;
                default:
                    fState = ChunkState.None;
                    break;
            }
        }

        /// <summary>
        /// Fixed at construction; the native chunk is never read again.
        /// </summary>
        public ChunkState State { get {return fState;} }
    }

    unsafe public partial class IndexFilter : System.IDisposable {
        /// <summary>
        /// Native filter interface pointer, released through the Dispose pattern.
        /// </summary>
        private IFilter* m_pIFilter;

        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>

        public void Dispose() {
            // Runs the disposing path, then keeps the finalizer from running a second release.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Represents an error reported by the Internet functions.
    /// </summary>

    public class InternetException : System.Exception {
        /// <summary>
        /// The raw number as reported, kept even when it has no enum member.
        /// </summary>
        private int m_NativeErrorCode;
        private InternetErrorCode m_ErrorCode;

        public InternetException(string message, int nativeErrorCode) : base(message) {
            m_NativeErrorCode = nativeErrorCode;
            // Enum.IsDefined matches exact member values only. A number equal to a member's value
            // becomes that member, while a number with no member, such as 99999, gives Unknown;
            // NativeErrorCode still returns the raw number in both cases.
            if(Enum.IsDefined(typeof(InternetErrorCode), nativeErrorCode)) {
                m_ErrorCode = (InternetErrorCode)nativeErrorCode;
            } else {
                m_ErrorCode = InternetErrorCode.Unknown;
            }
        }

        public int NativeErrorCode { get {return m_NativeErrorCode;} }

        public InternetErrorCode ErrorCode { get {return m_ErrorCode;} }
    }
}

namespace Garviria.Win32 {

    /// <summary>
    /// Represents an HTTP response.
    /// </summary>

    unsafe public partial class HttpResponse : System.IO.Stream {
        /// <summary>
        /// Query selectors passed to QueryInfoString, QueryInfoDateTime and QueryInfoInt.
        /// HttpQueryCustom is the only one used together with a non-null header name, in GetHeader.
        /// </summary>
        private const uint HttpQueryContentType = 1;
        private const uint HttpQueryContentLength = 5;
        private const uint HttpQueryDate = 9;
        private const uint HttpQueryExpires = 10;
        private const uint HttpQueryLastModified = 11;
        private const uint HttpQueryRawHeadersCrlf = 22;
        private const uint HttpQueryLocation = 33;
        private const uint HttpQueryServer = 37;
        private const uint HttpQuerySetCookie = 43;
        private const uint HttpQueryCustom = 65535;

        /// <summary>
        /// Connection handle, closed after the request handle in Close.
        /// </summary>
        private void* m_hConnect;
        /// <summary>
        /// Request handle. Every header getter checks it for null and throws
        /// ObjectDisposedException once Close has run.
        /// </summary>
        private void* m_hRequest;
        /// <summary>
        /// Read through StatusCode and StatusDescription, which do not check the handles, so both
        /// stay readable after Close.
        /// </summary>
        private HttpStatusCode m_StatusCode;
        private string m_StatusDescription;

        /// <summary>
        /// Indicates whether reading is allowed.
        /// </summary>
        public override bool CanRead {
            // Only reading is reported as supported; seeking, writing, Length and Position all
            // throw NotSupportedException below.
            get {return true;}
        }

        /// <summary>
        /// Indicates whether seeking is allowed.
        /// </summary>
        public override bool CanSeek {
            get {return false;}
        }

        /// <summary>
        /// Indicates whether writing is allowed.
        /// </summary>
        public override bool CanWrite {
            get {return false;}
        }

        /// <summary>
        /// Represents the length of the data available from the stream.
        /// </summary>
        public override long Length {
            // The stream does not know the body length. GetContentLength returns the header value
            // when the server sent one.
            get {throw new System.NotSupportedException();}
        }

        /// <summary>
        /// Represents the current position within the stream.
        /// </summary>
        public override long Position {
            // No position is tracked, so both accessors throw.
            get {throw new System.NotSupportedException();}
            set {throw new System.NotSupportedException();}
        }

        /// <summary>
        /// Closes the stream.
        /// </summary>
        unsafe public override void Close() {
			// Closes the request handle before the connection handle, child before parent in the
			// WinINet handle tree. Each pointer is set to null, so a second Close, or Dispose
			// after Close, does nothing and the getters then report the response as closed.
			if(m_hRequest != null) {
				InternetCloseHandle((void*)m_hRequest);
				m_hRequest = null;
			}

			if(m_hConnect != null) {
				InternetCloseHandle((void*)m_hConnect);
				m_hConnect = null;
			}
        }

        /// <summary>
        /// Writes any buffered data to the underlying device.
        /// </summary>

        public override void Flush() {
        }	

        /// <summary>
        /// Sets the current position of the stream to the given value.
        /// </summary>
        /// <param name="offset">A byte offset relative to the origin parameter.</param>
        /// <param name="origin">A value of type SeekOrigin indicating the reference point used to
        /// obtain the new position.
        /// </param>
        /// <returns>The new position within the current stream.</returns>

        public override long Seek(long offset, System.IO.SeekOrigin origin) {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Sets the length of the current stream.
        /// </summary>
        /// <param name="value">The desired length of the current stream in bytes.</param>
        public override void SetLength(long value) { 
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Writes a sequence of bytes to the current stream.
        /// </summary>
        /// <param name="buffer">An array of bytes. This method copies count bytes from buffer to
        /// the current stream.
        /// </param>
        /// <param name="offset">The zero-based byte offset in buffer at which to begin copying
        /// bytes to the current stream.</param>
        /// <param name="count">The number of bytes to be written to the current stream.</param>
        public override void Write(byte[] buffer, int offset, int count) {
            // Writes always throw, because the request body was already passed in by
            // HttpRequest.GetResponse before this response existed.
            throw new System.NotSupportedException();
        }
        /// <summary>
        /// Gets the status code returned from the server along with this response.
        /// </summary>

        public HttpStatusCode StatusCode { get {return m_StatusCode;} }

        /// <summary>
        /// Gets the status line returned from the server along with this response.
        /// </summary>

        public string StatusDescription { get {return m_StatusDescription;} }

        /// <summary>
        /// Gets the value of the Server header contained in this response.
        /// </summary>
        /// <param name="defaultValue">The default server value (if the header is not specified or
        /// could not be retrieved from the header).</param>
        /// <returns>
        ///  The value of the Server header contained in the response, or 
		///	 the specified default value if the header was not found.
        /// </returns>

        public string GetServer(string defaultValue) {
			// Every header getter starts with this null check, so a closed response fails with
			// ObjectDisposedException instead of passing a null handle to WinINet.
			if(m_hRequest == null)
				throw new System.ObjectDisposedException("HttpResponse object is closed.");
            // Index 0 asks for the first Server header, and defaultValue is passed through as the
            // fallback.
            return QueryInfoString(HttpQueryServer, null, 0, defaultValue);
        }
        /// <summary>
        /// Gets the value of the Date header contained in this response.
        /// </summary>
        /// <param name="defaultValue">The default server date (if the header is not specified or
        /// could not be retrieved from the header).</param>
        /// <returns>
		///  The value of the Date header contained in the response, or 
		///	 the specified default value if the header was not found.
        /// </returns>

        public DateTime GetDate(DateTime defaultValue) {
			if(m_hRequest == null)
				throw new System.ObjectDisposedException("HttpResponse object is closed.");
            // QueryInfoDateTime turns the Date header into a DateTime, with defaultValue as the
            // fallback.
            return QueryInfoDateTime(HttpQueryDate, null, defaultValue);
        }
        /// <summary>
        /// Gets the value of the Content-Type header contained in this response.
        /// </summary>
        /// <param name="defaultValue">The default Content-Type (if the header is not specified or
        /// could not be retrieved from the header).</param>
        /// <returns>
		///  The value of the Content-Type header contained in the response, or 
		///	 the specified default value if the header was not found.
        /// </returns>

        public string GetContentType(string defaultValue) {
			if(m_hRequest == null)
				throw new System.ObjectDisposedException("HttpResponse object is closed.");
            return QueryInfoString(HttpQueryContentType, null, 0, defaultValue);
        }
        /// <summary>
        /// Gets the value of the Content-Length header contained in this response.
        /// </summary>
        /// <param name="defaultValue">The default Content-Length (if the header is not specified or
        /// could not be retrieved from the header).</param>
        /// <returns>
		///  The value of the Content-Length header contained in the response, or 
		///	 the specified default value if the header was not found.
        /// </returns>

        public int GetContentLength(int defaultValue) {
			if(m_hRequest == null)
				throw new System.ObjectDisposedException("HttpResponse object is closed.");
            // Read through QueryInfoInt with defaultValue as the fallback. A default of -1 lets a
            // caller tell an absent header from a zero-length body, because a Content-Length is
            // never negative.
            return QueryInfoInt(HttpQueryContentLength, null, defaultValue);
        }
        /// <summary>
        /// Gets the value of the Location header contained in this response.
        /// </summary>
        /// <param name="defaultValue">The default Location (if the header is not specified or could
        /// not be retrieved from the header).</param>
        /// <returns>
		///  The value of the Location header contained in the response, or 
		///	 the specified default value if the header was not found.
        /// </returns>

        public string GetLocation(string defaultValue) {
			if(m_hRequest == null)
				throw new System.ObjectDisposedException("HttpResponse object is closed.");
            // Location matters mostly when AllowAutoRedirect was false, because the request then
            // carries InternetFlagNoAutoRedirect and redirects come back to the caller instead of
            // being followed.
            return QueryInfoString(HttpQueryLocation, null, 0, defaultValue);
        }
        /// <summary>
        /// Gets the value of the Expires header contained in this response.
        /// </summary>
        /// <param name="defaultValue">The default expiration date (if the header is not specified
        /// or could not be retrieved from the header).</param>
        /// <returns>
		///  The value of the Expires header contained in the response, or 
		///	 the specified default value if the header was not found.
        /// </returns>

        public DateTime GetExpires(DateTime defaultValue) {
			if(m_hRequest == null)
				throw new System.ObjectDisposedException("HttpResponse object is closed.");
            return QueryInfoDateTime(HttpQueryExpires, null, defaultValue);
        }
        /// <summary>
        /// Gets the value of the Last-Modified header contained in this response.
        /// </summary>
        /// <param name="defaultValue">The default modification date (if the header is not specified
        /// or could not be retrieved from the header).</param>
        /// <returns>
		///  The value of the Last-Modified header contained in the response, or 
		///	 the specified default value if the header was not found.
        /// </returns>

        public DateTime GetLastModified(DateTime defaultValue) {
			if(m_hRequest == null)
				throw new System.ObjectDisposedException("HttpResponse object is closed.");
            return QueryInfoDateTime(HttpQueryLastModified, null, defaultValue);
        }

        /// <summary>
        /// Gets a header with the specified name from this response.
        /// </summary>
        /// <param name="name">The name of the header to retrieve.</param>
        /// <param name="defaultValue">The default value to use if the header could not be
        /// retrieved.</param>
        /// <returns>
		///  The value of the header contained in the response, or 
		///	 the specified default value if the header was not found.
        /// </returns>

        public string GetHeader(string name, string defaultValue) {
			if(m_hRequest == null)
				throw new System.ObjectDisposedException("HttpResponse object is closed.");
            // The only getter that supplies a header name, which it pairs with HttpQueryCustom.
            return QueryInfoString(HttpQueryCustom, name, 0, defaultValue);
        }

        /// <summary>
        /// Gets all headers returned from the server along with this response.  This string is
        /// read-only and it is a Unicode (UTF-16) null-terminated string.
        /// </summary>
        /// <returns>
		///  The value of the raw headers contained in the response.
        /// </returns>

        public string GetRawHeaders() {
			if(m_hRequest == null)
				throw new System.ObjectDisposedException("HttpResponse object is closed.");
            // Falls back to an empty string instead of null, unlike GetCookies.
            return QueryInfoString(HttpQueryRawHeadersCrlf, null, 0, "");
        }

        /// <summary>
        /// Walks the Set-Cookie headers by index until a lookup returns null, which is why null is
        /// the fallback here. Example: with three Set-Cookie headers, indexes 0, 1 and 2 return
        /// strings, index 3 returns null, and the result has three elements. With none, the first
        /// call returns null and the result is an empty array, never null.
        /// </summary>
        public string[] GetCookies() {
			if(m_hRequest == null)
				throw new System.ObjectDisposedException("HttpResponse object is closed.");
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            uint index = 0;
            string str = QueryInfoString(HttpQuerySetCookie, null, index, null);
            if(str != null) {
                do {
                    list.Add(str);
                    ++index;
                    str = QueryInfoString(HttpQuerySetCookie, null, index, null);
                } while(str != null);
            }
            // ToArray with typeof(string) builds a real string[], so the as-cast below returns the
            // array and not null.
            object strings = list.ToArray(typeof(string));
            return strings as string[];
        }

        /// <summary>
        /// Releases all resources and suppresses finalization.
        /// </summary>

        private void ReleaseAll() {
            // Close releases the handles; suppressing finalization afterwards stops a finalizer
            // from repeating the work.
            ReleaseNative();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the native handles.
        /// </summary>

        private void ReleaseNative() {
			// Close is the single release path, shared by both Dispose branches and by explicit
			// closing.
			Close();  
        }

        /// <summary>
        /// true to release both managed and unmanaged resources; false to release only unmanaged 
        /// resouces.
        /// </summary>

        protected override void Dispose(bool disposing) {
            // On the disposing path, ReleaseAll also suppresses finalization. The finally makes
            // sure the base Stream's Dispose runs even if closing a handle throws.
            if(disposing) {
				// Release resources
				try {
					ReleaseAll();
				} finally {
		            base.Dispose(true);
				}

            } else {
                // We've set disposing to false and therefore are running in the garbage
				// collection
                // thread.
				try {
					// Finalizer path: only the native handles are released, and
					// base.Dispose(false) still runs through the finally.
					ReleaseNative();  

				} finally {
					base.Dispose(false);
				}

            }
		} 
    }
}

namespace Garviria.Win32 {

    /// <summary>
    /// Provides a simple interface to HTTP.
    /// </summary>

    unsafe public class HttpRequest : System.IO.Stream {
        /// <summary>
        /// Request flags combined in GetResponse; each one corresponds to exactly one property
        /// below.
        /// </summary>
        private const uint InternetFlagNeedFile = 0x00000010;
        private const uint InternetFlagPragmaNoCache = 0x00000100;
        private const uint InternetFlagNoUI = 0x00000200;
        private const uint InternetFlagNoCookies = 0x00080000;
        private const uint InternetFlagNoAutoRedirect = 0x00200000;
        private const uint InternetFlagKeepConnection = 0x00400000;
        private const uint InternetFlagSecure = 0x00800000;
        private const uint InternetFlagNoCacheWrite = 0x04000000;
        private const uint InternetFlagReload = 0x80000000;

        /// <summary>
        /// Session handle taken from InternetSession. This class never closes it, so the session
        /// must stay open at least until GetResponse has run.
        /// </summary>
        private void* m_hSession;
        private System.Uri m_Uri;
        private string m_Method;
        private bool m_AllowAutoRedirect;
        private bool m_AllowUI;
        private bool m_AllowInvalidCertificates;
        private bool m_Reload;
        private bool m_DontCache;
        private bool m_PragmaNoCache;
        private bool m_NoCookies;
        private bool m_NeedFile;
        private bool m_KeepConnection;
        private int m_SendTimeout;
        private int m_ReceiveTimeout;
        /// <summary>
        /// Preformatted "Name: value" lines, kept in the order SetHeader added them.
        /// </summary>
        private System.Collections.ArrayList m_Headers;
        private string m_Username;
        private string m_Password;
        /// <summary>
        /// Request body buffer, created on the first Write; null means nothing was written.
        /// </summary>
        private System.IO.MemoryStream m_Body;
		
        /// <summary>
        /// Indicates whether reading is allowed.
        /// </summary>
        public override bool CanRead {
            // Write-only: this stream accepts the request body, and the reply is read from the
            // HttpResponse instead.
            get {return false;}
        }

        /// <summary>
        /// Indicates whether seeking is allowed.
        /// </summary>
        public override bool CanSeek {
            get {return false;}
        }

        /// <summary>
        /// Indicates whether writing is allowed.
        /// </summary>
        public override bool CanWrite {
            get {return true;}
        }

        /// <summary>
        /// Represents the length of the data available from the stream.
        /// </summary>
        public override long Length {
            get {throw new System.NotSupportedException();}
        }

        /// <summary>
        /// Represents the current position within the stream.
        /// </summary>
        public override long Position {
            get {throw new System.NotSupportedException();}
            set {throw new System.NotSupportedException();}
        }

        /// <summary>
        /// Closes the stream.
        /// </summary>
        public override void Close() {
        }

        /// <summary>
        /// Writes any buffered data to the underlying device.
        /// </summary>
        public override void Flush() {
        }	

        /// <summary>
        /// Reads a sequence of bytes from the current stream.
        /// </summary>
        /// <param name="buffer">An array of bytes. When this method returns, the buffer contains
        /// the specified byte array with the values between offset and (offset + count - 1)
        /// replaced by the bytes read from the current source.</param>
        /// <param name="offset">The zero-based byte offset in buffer at which to begin storing the
        /// data read from the current source.</param>
        /// <param name="count">The maximum number of bytes to be read from the current source.</param>
        /// <returns>The total number of bytes read into the buffer. This is guaranteed to be less
        /// than or equal to count.</returns>

        public override int Read(byte[] buffer, int offset, int count) {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Sets the current position of the stream to the given value.
        /// </summary>
        /// <param name="offset">A byte offset relative to the origin parameter.</param>
        /// <param name="origin">A value of type SeekOrigin indicating the reference point used to
        /// obtain the new position.
        /// </param>
        /// <returns>The new position within the current stream.</returns>

        public override long Seek(long offset, System.IO.SeekOrigin origin) {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Sets the length of the current stream.
        /// </summary>
        /// <param name="value">The desired length of the current stream in bytes.</param>
        public override void SetLength(long value) { 
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Writes a sequence of bytes to the current stream.
        /// </summary>
        /// <param name="buffer">An array of bytes. This method copies count bytes from buffer to
        /// the current stream.
        /// </param>
        /// <param name="offset">The zero-based byte offset in buffer at which to begin copying
        /// bytes to the current stream.</param>
        /// <param name="count">The number of bytes to be written to the current stream.</param>

        public override void Write(byte[] buffer, int offset, int count) {
            // Created lazily, so a request without a body allocates nothing. A Write with a count
            // of 0 still creates the buffer, but GetResponse sends no body while the buffer's
            // length is zero.
            if(m_Body == null) {
                m_Body = new System.IO.MemoryStream();
            }
            // Appends at the buffer's position. After GetResponse has read the buffer, the
            // position is at the end, so later writes append to the same body.
            m_Body.Write(buffer, offset, count);
        }

        /// <summary>
        /// Gets the URI of the Internet resource that this request is associated with.
        /// </summary>

        public System.Uri Uri { get { return m_Uri; } }

        /// <summary>
        /// Gets or sets the HTTP method to be used.
        /// </summary>

        public string Method { get { return m_Method; } set { m_Method = value; } }

        /// <summary>
        /// Gets or sets whether to automatically handle redirects.
        /// </summary>

        public bool AllowAutoRedirect { get { return m_AllowAutoRedirect; } set { m_AllowAutoRedirect = value; } }

        /// <summary>
        /// Gets or sets whether to automatically prompt for credentials.
        /// </summary>

        public bool AllowUI { get { return m_AllowUI; } set { m_AllowUI = value; } }

        /// <summary>
        /// Gets or sets whether to disable HTTPS certificate validation.
        /// </summary>

        public bool AllowInvalidCertificates { get { return m_AllowInvalidCertificates; } set { m_AllowInvalidCertificates = value; } }

        /// <summary>
        /// Gets to sets whether to reload from the originating server, rather than from a cache.
        /// </summary>

        public bool Reload { get { return m_Reload; } set { m_Reload = value; } }

        /// <summary>
        /// Gets or sets whether to avoid caching.
        /// </summary>

        public bool DontCache { get { return m_DontCache; } set { m_DontCache = value; } }

        /// <summary>
        /// Gets or sets whether to include the pragma: no-cache header.
        /// </summary>

        public bool PragmaNoCache { get { return m_PragmaNoCache; } set { m_PragmaNoCache = value; } }

        /// <summary>
        /// Gets or sets whether to disable automatic cookie handling.
        /// </summary>

        public bool NoCookies { get { return m_NoCookies; } set { m_NoCookies = value; } }
        /// <summary>
        /// Gets or sets whether to create a temporary file if the resource cannot be cached.
        /// </summary>

        public bool NeedFile { get { return m_NeedFile; } set { m_NeedFile = value; } }

        /// <summary>
        /// Gets or sets whether to keep the connection alive.
        /// </summary>

        public bool KeepConnection { get { return m_KeepConnection; } set { m_KeepConnection = value; } }

        /// <summary>
        /// Gets or sets the timeout period to send a request (in milliseconds).
        /// </summary>
        public int SendTimeout { get { return m_SendTimeout; } set { m_SendTimeout = value; } }
        /// <summary>
        /// Gets or sets the timeout period to await a response (in milliseconds).
        /// </summary>
        public int ReceiveTimeout { get { return m_ReceiveTimeout; } set { m_ReceiveTimeout = value; } }

        /// <summary>
        /// Adds the specified HTTP request header.
        /// </summary>
        /// <param name="name">The name of the header to set.</param>
        /// <param name="value">The content of the header.</param>
        public void SetHeader(string name, string value) {
            // There is no check for repeated names: calling twice with the same name adds two
            // lines, and both are passed on. Example: SetHeader("Accept", "text/html") stores
            // "Accept: text/html".
            string nameValue = string.Format("{0}: {1}", name, value);
            m_Headers.Add(nameValue);
        }

        /// <summary>
        /// Supplies credential information.
        /// </summary>
        /// <param name="username">The user name.</param>
        /// <param name="password">The password associated with the user name.</param>
        public void SetCredentials(string username, string password) {
            // Authentication requires a persistent HTTP connection.
            m_KeepConnection = true;
            // Stored as plain strings and passed to HttpResponse in GetResponse.
            m_Username = username;
            m_Password = password;
        }

        /// <summary>
        /// Creates an http response from an HTTP request.
        /// </summary>
        /// <returns>An HTTP response object.</returns>
        public HttpResponse GetResponse() {
            // Set the internet open request flags.
            uint flags = 0;

            // Case-insensitive compare, so the secure flag follows the URI scheme and not any
            // property.
            if(string.Compare(m_Uri.Scheme, System.Uri.UriSchemeHttps, true) == 0) {
                flags |= InternetFlagSecure;
            }

            // These flags are inverted: the properties say what to allow, while the native flags
            // say what to forbid, so the default false values add NoAutoRedirect and NoUI.
            // Example: a default GET to an https URI yields 0x00800000 | 0x00200000 | 0x00000200 =
            // 0x00A00200.
            if(!m_AllowAutoRedirect) {
                flags |= InternetFlagNoAutoRedirect;
            }

            if(!m_AllowUI) {
                flags |= InternetFlagNoUI;
            }

            if(m_NeedFile) {
                flags |= InternetFlagNeedFile;
            }

            if(m_Reload) {
                flags |= InternetFlagReload;
            }

            if(m_DontCache) {
                flags |= InternetFlagNoCacheWrite;
            }

            if(m_PragmaNoCache) {
                flags |= InternetFlagPragmaNoCache;
            }

            if(m_NoCookies) {
                flags |= InternetFlagNoCookies;
            }

            if(m_KeepConnection) {
                flags |= InternetFlagKeepConnection;
            }

            // The body is copied out of the MemoryStream into an array of exactly its length; the
            // int cast limits it to bodies under 2 GB.
            byte[] body = null;
            if(m_Body != null && m_Body.Length > 0) {
                body = new byte[(int)m_Body.Length];
                // Rewinding is required because Write left the position at the end, and a Read
                // from there would return nothing.
                m_Body.Position = 0;
                m_Body.Read(body, 0, body.Length);
            }

            // Each call builds a new response from the current settings, so a property changed
            // between calls affects only later responses.
            return new HttpResponse(m_hSession, m_Uri, m_Method, flags, 
                m_AllowInvalidCertificates, m_SendTimeout, m_ReceiveTimeout, 
                m_Headers, m_Username, m_Password, body);
        }

        /// <summary>
        /// Only code in this assembly, such as InternetSession, creates requests. All settings
        /// start at their defaults: GET, every flag off, 60-second send and receive timeouts, and
        /// no headers, credentials or body.
        /// </summary>
        internal HttpRequest(void* hSession, System.Uri uri) {
            bool fRelease = false;
            try {
                m_hSession = hSession;
                m_Uri = uri;
                m_Method = "GET";
                m_AllowAutoRedirect = false;
                m_AllowUI = false;
                m_AllowInvalidCertificates = false;
                m_Reload = false;
                m_DontCache = false;
                m_PragmaNoCache = false;
                m_NoCookies = false;
                m_NeedFile = false;
                m_KeepConnection = false;
                m_SendTimeout = 60000;
                m_ReceiveTimeout = 60000;  
                m_Headers = new System.Collections.ArrayList();   
                m_Username = null;
                m_Password = null;  
                m_Body = null;

                // Marks the constructor as finished. If an assignment above throws, fRelease stays
                // false and the finally disposes the base stream before the exception propagates.
                fRelease = true;
            } finally {
                if(!fRelease) {
                    base.Dispose(true);
                }
            }
        }
    }
}

namespace Garviria.Win32 {

    /// <summary>
    /// An object that manages Internet access.
    /// </summary>

    unsafe public partial class InternetSession : System.IDisposable {
        private string m_UserAgent;
        /// <summary>
        /// WinINet session handle shared with every HttpRequest made from this session; null once
        /// closed.
        /// </summary>
        private void* m_hSession;

        private void ReleaseAll() {
			// Uses the same null check as Close and Dispose, so the handle is closed at most once,
			// whichever path runs first.
			if(m_hSession != null) {
				InternetCloseHandle((void*)m_hSession);
				m_hSession = null;
			}
            GC.SuppressFinalize(this);
        }

        private void ReleaseNative() {
			if(m_hSession != null) {
				InternetCloseHandle((void*)m_hSession);
				m_hSession = null;
			}
        }

        /// <summary>
        /// Closes the Internet session.
        /// </summary>

        public void Close() {
			// Performs the same release as Dispose(true), except that Close leaves finalization
			// enabled.
			if(m_hSession != null) {
				InternetCloseHandle((void*)m_hSession);
				m_hSession = null;
			}
        }
        /// <summary>
        /// Creates a new HTTP request.
        /// </summary>
        /// <param name="uri">The URI of the HTTP server associated with the request.</param>
        /// <returns>An HTTP request associated with the URI.</returns>
        public HttpRequest CreateRequest(System.Uri uri) {
            // Passes the handle as it currently is; after Close that is null, and the request
            // stores it without checking.
            return new HttpRequest(m_hSession, uri);
        }
        /// <summary>
        /// Creates a new HTTP request.
        /// </summary>
        /// <param name="url">The URL of the HTTP server associated with the request.</param>
        /// <returns>An HTTP request associated with the URL.</returns>
        public HttpRequest CreateRequest(string url) {
            // new Uri throws UriFormatException for a string that is not an absolute URI and
            // ArgumentNullException for null, before any request is created.
            return new HttpRequest(m_hSession, new Uri(url));
        }
        /// <summary>
        /// true to release both managed and unmanaged resources; false to release only unmanaged 
        /// resources.
        /// </summary>

        protected virtual void Dispose(bool disposing) {
            // Both branches close the handle; the finalizer branch goes through ReleaseNative,
            // which performs the same check and close.
            if(disposing) {
                // Release managed resources.
				if(m_hSession != null) {
					InternetCloseHandle((void*)m_hSession);
					m_hSession = null;
				}

                // No need to keep on calling the finaliser (because we've clened-up stuff above).
                GC.SuppressFinalize(this);
            } else {
                // We've set disposing to false and therefore are running in the garbage collection
                // thread.
                ReleaseNative();
            }
        }
        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>

        public void Dispose() {
            // Dispose(true) closes the handle, so a later Close or Dispose finds it null and does
            // nothing.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
