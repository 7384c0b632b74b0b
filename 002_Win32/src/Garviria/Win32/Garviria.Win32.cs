#pragma warning disable CS0108
#pragma warning disable CS1591

using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using Microsoft.VisualC;

namespace Garviria.Win32 {
    
    /// <summary>
    /// Its native counterpart _BeforeNavigate2 returns a bool, which is where a decision to cancel
    /// the navigation travels back.
    /// </summary>
    public delegate void BeforeNavigateEventHandler(object sender, BeforeNavigateEventArgs e);
    
    /// <summary>
    /// Members are single bits and combine freely: OpenInNewWindow | NoHistory is 1 + 2 = 3.
    /// HasFlag(None) is true for every value, because None has no bits, so test None by equality.
    /// </summary>
    [Flags()]
    public enum BrowserNavigateConstants {
        
        Hyperlink = 64,
        
        BrowserBar = 32,
        
        AllowAutoSearch = 16,
        
        NoWriteToCache = 8,
        
        NoReadFromCache = 4,
        
        NoHistory = 2,
        
        OpenInNewWindow = 1,
        
        None = 0,
        
        Null = None,
    }
    
    public enum ChunkState {
        
        Value = 2,
        
        Text = 1,
        
        None = 0,
    }
    
    /// <summary>
    /// Values are fixed numeric command IDs, not a sequence: they are listed out of numeric order,
    /// with Stop 23 and Refresh 22 at the end, and some numbers are skipped. Never renumber members
    /// or derive one ID from another.
    /// </summary>
    public enum Command {
        
        Close = 45,
        
        Find = 32,
        
        Copy = 12,
        
        GetPrintTemplate = 52,
        
        SetPrintTemplate = 51,
        
        AllowUILessSaveAs = 46,
        
        ShowPrint = 44,
        
        ShowPageSetup = 43,
        
        ShowFind = 42,
        
        Delete = 33,
        
        HideToolbars = 24,
        
        UpdateCommands = 21,
        
        GetZoomRange = 20,
        
        Zoom = 19,
        
        ClearSelection = 18,
        
        SelectAll = 17,
        
        Redo = 16,
        
        Undo = 15,
        
        PasteSpecial = 14,
        
        Paste = 13,
        
        Cut = 11,
        
        Properties = 10,
        
        Spell = 9,
        
        PageSetup = 8,
        
        PrintPreview = 7,
        
        Print = 6,
        
        SaveCopyAs = 5,
        
        SaveAs = 4,
        
        Save = 3,
        
        New = 2,
        
        Open = 1,
        
        Stop = 23,
        
        Refresh = 22,
    }
    
    /// <summary>
    /// UpdateCommands is -1, which has every bit set, so (value &amp; NavigateBack) != 0 is also
    /// true for it; compare against UpdateCommands by equality before testing the other bits.
    /// </summary>
    [Flags()]
    public enum CommandStateChangedConstants {
        
        NavigateBack = 2,
        
        NavigateForward = 1,
        
        UpdateCommands = -1,
    }
    
    public delegate void CommandStateChangedEventHandler(object sender, CommandStateChangedEventArgs e);
    
    /// <summary>
    /// A status combines bits: a command that is supported and enabled but not latched reads 1 | 2
    /// = 3, so test each bit rather than comparing the whole value to one member.
    /// </summary>
    [Flags()]
    public enum CommandStatus {
        
        Latched = 4,
        
        Enabled = 2,
        
        Supported = 1,
    }
    
    public enum ConnectedState {
        
        Modem = 2,
        
        Lan = 1,
        
        None = 0,
    }
    
    public enum ContextMenuContext {
        
        Unknown = 6,
        
        Default = 0,
        
        Control = 2,
        
        Image = 1,
        
        Anchor = 5,
        
        TextSelection = 4,
        
        Table = 3,
    }
    
    public delegate void DocumentCompleteEventHandler(object sender, DocumentCompleteEventArgs e);
    
    /// <summary>
    /// Offline and OfflineIfNotConnected share the sign bit, -2147483648 or 0x80000000 read as
    /// unsigned, so no test can tell them apart and ToString may print either name.
    /// </summary>
    [Flags()]
    public enum DownloadControl {
        
        Offline = -2147483648,
        
        OfflineIfNotConnected = -2147483648,
        
        Silent = 1073741824,
        
        NoClientPull = 536870912,
        
        ForceOffline = 268435456,
        
        NoFrames = 524288,
        
        /// <summary>
        /// These UTF-8 bits (262144, 131072) differ from the HostFlags members of the same names
        /// (8192, 4096), so never cast one enum to the other.
        /// </summary>
        UrlEncodingEnableUtf8 = 262144,
        
        UrlEncodingDisableUtf8 = 131072,
        
        NoMetaCharset = 65536,
        
        NoBehaviors = 32768,
        
        PragmaNoCache = 16384,
        
        Resynchronize = 8192,
        
        NoFrameDownload = 4096,
        
        DownloadOnly = 2048,
        
        NoDownloadActiveXControls = 1024,
        
        NoRunActiveXControls = 512,
        
        NoJava = 256,
        
        NoScripts = 128,
        
        BackgroundSounds = 64,
        
        Videos = 32,
        
        Images = 16,
        
        // The names the callers use for these flags; the ALLOW_ ones have no engine flag of their own.
        ImageDownload = Images,
        DownloadImages = Images,
        DOWNLOAD_IMAGES = Images,
        DLCTL_DLIMAGES = Images,
        VideoDownload = Videos,
        DOWNLOAD_VIDEOS = Videos,
        DLCTL_VIDEOS = Videos,
        DLCTL_BGSOUNDS = BackgroundSounds,
        SILENT = Silent,
        ALLOW_ACTIVEX = 1048576,
        ALLOW_RESIZE = 2097152,
    }
    
    public delegate void EnableModelessEventHandler(object sender, EnableModelessEventArgs e);
    
    /// <summary>
    /// Not a flags type: ShowHelp is 3, which equals PromptUser | DontPromptUser, so ORing two
    /// options silently yields ShowHelp.
    /// </summary>
    public enum ExecuteOption {
        
        DontPromptUser = 2,
        
        PromptUser = 1,
        
        DoDefault = 0,
        
        ShowHelp = 3,
    }
    
    /// <summary>
    /// Each member is its own bit, from 1 up to 2097152, so any set can be ORed.
    /// UrlEncodingEnableUtf8 and UrlEncodingDisableUtf8 are separate bits, so setting one never
    /// clears the other.
    /// </summary>
    [Flags()]
    public enum HostFlags {
        
        Dialog = 1,
        
        No3dOuterBorder = 2097152,
        
        NoPictures = 1048576,
        
        NoTheme = 524288,
        
        Theme = 262144,
        
        THEME = Theme,
        
        ImeEnableReconversion = 131072,
        
        EnableInplaceNavigation = 65536,
        
        EnableFormsAutoComplete = 16384,
        
        UrlEncodingEnableUtf8 = 8192,
        
        UrlEncodingDisableUtf8 = 4096,
        
        CodePageLinkedFonts = 2048,
        
        OverrideBehaviorFactory = 1024,
        
        ActivateClientHitOnly = 512,
        
        DivBlockDefault = 256,
        
        FlatScrollBar = 128,
        
        DisableOffScreen = 64,
        
        OpenNewWindow = 32,
        
        DisableScript = 16,
        
        NoScroll = 8,
        
        No3dBorder = 4,
        
        DisableHelpMenu = 2,
        
        None = 0,
        
        // The names the callers use for these flags; the last three have no engine flag of their own.
        No3DBorder = No3dBorder,
        No3DOuterBorder = No3dOuterBorder,
        NO3DBORDER = No3dBorder,
        NO3DOUTERBORDER = No3dOuterBorder,
        DOCHOSTUIFLAG_NO3DBORDER = No3dBorder,
        DOCHOSTUIFLAG_NO3DOUTERBORDER = No3dOuterBorder,
        ScrollNo = NoScroll,
        UseThemes = Theme,
        Flat = FlatScrollBar,
        NoCustomDialogs = 4194304,
        DLG_MODELESS = 8388608,
        BORDER = 16777216,
    }
    
    /// <summary>
    /// Imported COM interface: its methods occupy vtable slots in declaration order right after
    /// IUnknown, so reordering or inserting members would call the wrong native function. Without
    /// PreserveSig, a failing HRESULT surfaces as a COMException.
    /// </summary>
    [ComImport()]
    [Guid("3050f669-98b5-11cf-bb82-00aa00bdce0b")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IHTMLElementRender {
        
        /// <summary>
        /// hDC crosses as an untyped IntPtr, so the runtime does no checking of the handle.
        /// </summary>
        void DrawToDC([In()] IntPtr hDC);
        
        /// <summary>
        /// The printer name is marshalled as a BSTR, while the device context again passes as a
        /// bare handle.
        /// </summary>
        void SetDocumentPrinter([In()] [MarshalAs(UnmanagedType.BStr)] string bstrPrinterName, [In()] IntPtr hDC);
    }
    
    /// <summary>
    /// Managed browser contract: each shorter Navigate, Refresh and Execute overload drops trailing
    /// arguments of its full form, and window geometry and mode switches are plain properties.
    /// </summary>
    public interface IWebBrowser {
        
        void GoBack();
        
        void GoForward();
        
        void GoHome();
        
        void GoSearch();
        
        void Navigate(string url, BrowserNavigateConstants flags, string targetFrameName, byte[] postData, string headers);
        
        void Navigate(string url, BrowserNavigateConstants flags, string targetFrameName, byte[] postData);
        
        void Navigate(string url, BrowserNavigateConstants flags, string targetFrameName);
        
        void Navigate(string url, BrowserNavigateConstants flags);
        
        void Navigate(string url);
        
        void Refresh(RefreshConstants level);
        
        void Refresh();
        
        void Stop();
        
        /// <summary>
        /// Returns the same interface type, so a frame's chain of containers can be walked upward
        /// through it.
        /// </summary>
        IWebBrowser Parent {
            get;
        }
        
        object Document {
            get;
        }
        
        /// <summary>
        /// The U1 attributes fix each bool at one byte across the boundary instead of the four-byte
        /// default used for bool.
        /// </summary>
        bool TopLevelContainer {
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }
        
        int Left {
            get;
            set;
        }
        
        int Top {
            get;
            set;
        }
        
        int Width {
            get;
            set;
        }
        
        int Height {
            get;
            set;
        }
        
        string LocationName {
            get;
        }
        
        string LocationUrl {
            get;
        }
        
        bool Busy {
            [return: MarshalAs(UnmanagedType.U1)]
            get;
        }
        
        object GetProperty(string property);
        
        void SetProperty(string property, object value);
        
        /// <summary>
        /// Takes a numeric Command ID; QueryCommandStatus reports on the same IDs as CommandStatus
        /// bits.
        /// </summary>
        object Execute(Command cmd, ExecuteOption option, object arg);
        
        object Execute(Command cmd, ExecuteOption option);
        
        object Execute(Command cmd);
        
        CommandStatus QueryCommandStatus(Command cmd);
        
        ReadyState ReadyState {
            get;
        }
        
        bool Offline {
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }
        
        bool Silent {
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }
        
        bool RegisterAsBrowser {
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }
        
        bool RegisterAsDropTarget {
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }
        
        string GetSource();
        
        IntPtr WebBrowserHandle {
            get;
        }
        
        IntPtr DocumentHandle {
            get;
        }
        
        WebBrowserCollection Frames {
            get;
        }
    }
    
    /// <summary>
    /// C# enums accept any int, so a cast can produce a value with no name here; compare against
    /// named members rather than assuming one matches.
    /// </summary>
    public enum InternetErrorCode {
        
        Unknown = 0,
        
        InvalidServerResponse = 12152,
        
        InvalidCertificateAuthority = 12045,
        
        SecurityCertificateNameInvalid = 12038,
        
        SecurityCertificateDateInvalid = 12037,
        
        NameNotResolved = 12007,
    }
    
    public delegate void NavigateCompleteEventHandler(object sender, NavigateCompleteEventArgs e);
    
    public delegate void NavigateErrorEventHandler(object sender, NavigateErrorEventArgs e);
    
    public delegate void NewWindowEventHandler(object sender, NewWindowEventArgs e);
    
    /// <summary>
    /// Bits combine: 2 | 128 = 130 sets UserInited and UserRequested. The native _NewWindow3
    /// carries them as a uint dwFlags, so a cast is needed.
    /// </summary>
    [Flags()]
    public enum NewWindowFlags {
        
        UserAllowed = 256,
        
        UserRequested = 128,
        
        FromDialogChild = 64,
        
        HtmlDialog = 32,
        
        OverrideKey = 8,
        
        UserInited = 2,
        
        Unloading = 1,
        
        ShowHelp = 16,
        
        First = 4,
    }
    
    public delegate void PositionEventHandler(object sender, PositionEventArgs e);
    
    public delegate void PrivacyImpactedStateChangedEventHandler(object sender, PrivacyImpactedStateChangedEventArgs e);
    
    public delegate void ProgressChangedEventHandler(object sender, ProgressChangedEventArgs e);
    
    public delegate void PropertyChangedEventHandler(object sender, PropertyChangedEventArgs e);
    
    /// <summary>
    /// Values rise as loading advances, so state &gt;= Interactive is true for both Interactive and
    /// Complete.
    /// </summary>
    public enum ReadyState {
        
        Complete = 4,
        
        Interactive = 3,
        
        Loaded = 2,
        
        Loading = 1,
        
        Uninitialized = 0,
    }
    
    /// <summary>
    /// Value 2 has no name; casting 2 still yields a legal RefreshConstants value whose ToString
    /// prints the number.
    /// </summary>
    public enum RefreshConstants {
        
        Completely = 3,
        
        IfExpired = 1,
        
        Normal = 0,
    }
    
    public enum SecureLockIcon {
        
        Secure128Bit = 6,
        
        SecureFortezza = 5,
        
        Secure56Bit = 4,
        
        Secure40Bit = 3,
        
        SecureUnknownBits = 2,
        
        Mixed = 1,
        
        Unsecure = 0,
    }
    
    public delegate void SetSecureLockIconEventHandler(object sender, SetSecureLockIconEventArgs e);
    
    public delegate void ShowContextMenuEventHandler(object sender, ShowContextMenuEventArgs e);
    
    public delegate void StatusTextChangedEventHandler(object sender, StatusTextChangedEventArgs e);
    
    public delegate void TitleChangedEventHandler(object sender, TitleChangedEventArgs e);
    
    public delegate void TranslateAcceleratorEventHandler(object sender, TranslateAcceleratorEventArgs e);
    
    public delegate void TranslateUrlEventHandler(object sender, TranslateUrlEventArgs e);

    /// <summary>
    /// Native callbacks with raw pointers, so any implementation must be compiled unsafe. In C#,
    /// char* points at 16-bit chars, so new string(char*) or Marshal.PtrToStringUni turns these
    /// arguments into strings.
    /// </summary>
    internal interface _DWebBrowserEvents2 {
        
        /// <summary>
        /// bCancel arrives by value, so writing to it changes nothing for the caller; the bool
        /// return is the only channel back.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe bool _BeforeNavigate2(IDispatch* pIDispatch, char* pwzUrl, BrowserNavigateConstants flags, char* pwzTargetFrameName, tagSAFEARRAY* pPostData, char* pwzHeaders, [MarshalAs(UnmanagedType.U1)] bool bCancel);
        
        void _CommandStateChanged(int nCommand, [MarshalAs(UnmanagedType.U1)] bool bEnable);
        
        unsafe void _DocumentComplete(IDispatch* pIDispatch, char* pwzUrl);
        
        void _DownloadBegin();
        
        void _DownloadComplete();
        
        [return: MarshalAs(UnmanagedType.U1)]
        bool _FileDownload([MarshalAs(UnmanagedType.U1)] bool bCancel);
        
        unsafe void _NavigateComplete2(IDispatch* pIDispatch, char* pwzUrl);
        
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe bool _NavigateError(IDispatch* pIDispatch, char* pwzUrl, char* pwzTargetFrameName, int nStatusCode, [MarshalAs(UnmanagedType.U1)] bool bCancel);
        
        /// <summary>
        /// ppIDispatch is a pointer to a pointer, so an implementation can store a different
        /// dispatch object through it for the caller to read.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe bool _NewWindow3(IDispatch** ppIDispatch, [MarshalAs(UnmanagedType.U1)] bool bCancel, uint dwFlags, char* bstrUrlContext, char* bstrUrl);
        
        void _PrivacyImpactedStateChange([MarshalAs(UnmanagedType.U1)] bool bPrivacyImpacted);
        
        /// <summary>
        /// Both counts are plain ints; check nProgressMax for zero or less before dividing to get a
        /// ratio.
        /// </summary>
        void _ProgressChange(int nProgress, int nProgressMax);
        
        unsafe void _PropertyChange(char* pwzProperty);
        
        void _SetSecureLockIcon(int nSecureLockIcon);
        
        unsafe void _StatusTextChange(char* pwzText);
        
        unsafe void _TitleChange(char* pwzText);
        
        void _WindowSetHeight(int nHeight);
        
        void _WindowSetLeft(int nLeft);
        
        void _WindowSetTop(int nTop);
        
        void _WindowSetWidth(int nWidth);
        
        /// <summary>
        /// Same pattern as _BeforeNavigate2: the incoming bCancel is a copy, and only the returned
        /// bool travels back.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool _WindowClosing([MarshalAs(UnmanagedType.U1)] bool bIsChildWindow, [MarshalAs(UnmanagedType.U1)] bool bCancel);
    }
    
    /// <summary>
    /// UI-hosting callbacks in raw OLE pointer types; int flags such as fEnable should be tested as
    /// != 0 rather than == 1 when turned into a bool.
    /// </summary>
    internal interface _IDocHostUIHandler {
        
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe bool _ShowContextMenu(uint dwID, tagPOINT* ppt, IUnknown* pcmdtReserved, IDispatch* pdispReserved);
        
        /// <summary>
        /// Nothing is returned, so all output must be written into the structure that pInfo points
        /// to.
        /// </summary>
        unsafe void _GetHostInfo(_DOCHOSTUIINFO* pInfo);
        
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe bool _ShowUI(uint dwID, IOleInPlaceActiveObject* pActiveObject, IOleCommandTarget* pCommandTarget, IOleInPlaceFrame* pFrame, IOleInPlaceUIWindow* pDoc);
        
        void _HideUI();
        
        void _UpdateUI();
        
        /// <summary>
        /// The int fEnable here becomes the payload an EnableModelessEventHandler would carry, so
        /// convert it by a non-zero test.
        /// </summary>
        void _EnableModeless(int fEnable);
        
        void _OnDocWindowActivate(int fActivate);
        
        void _OnFrameWindowActivate(int fActivate);
        
        unsafe void _ResizeBorder(tagRECT* prcBorder, IOleInPlaceUIWindow* pUIWindow, int fRameWindow);
        
        /// <summary>
        /// The result is a one-byte bool; lpMsg and pguidCmdGroup are raw pointers that must be
        /// read before the call returns.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe bool _TranslateAccelerator(tagMSG* lpMsg, _GUID* pguidCmdGroup, uint nCmdID);
        
        string _GetOptionKeyPath();
        
        /// <summary>
        /// Receives a pointer and returns one of the same type, so an implementation can hand back
        /// the input unchanged or a replacement.
        /// </summary>
        unsafe IDropTarget* _GetDropTarget(IDropTarget* pDropTarget);
        
        unsafe IDispatch* _GetExternal();
        
        /// <summary>
        /// Input arrives as a char* pointer, but the result is a managed string.
        /// </summary>
        unsafe string _TranslateUrl(char* pchURLIn);
        
        /// <summary>
        /// Like _GetDropTarget, returns either the given data object or a substitute of the same
        /// pointer type.
        /// </summary>
        unsafe IDataObject* _FilterDataObject(IDataObject* pDO);
    }
}
