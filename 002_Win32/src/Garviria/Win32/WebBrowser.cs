/*
 * Hosts the system browser engine inside a Windows Forms control and turns the engine's callbacks
 * into .NET events. Each underscore-prefixed callback wraps its raw pointers and strings in an
 * event-argument object and passes it to a protected On... method. That method calls a raise_...
 * method, which invokes the subscribers. When the argument object carries a Cancel, Handled, Url
 * or IDispatch value, whatever a handler leaves there is returned or written back to the engine.
 * Public Navigate, Refresh and Execute overloads fill in default arguments and delegate to the
 * fullest overload. Fields such as the host flags, host CSS pointer, option key path, External
 * object and native control site hold the state the callbacks hand back to the engine.
 */
using System.Runtime.InteropServices;
using System;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using System.Security.Permissions;
using System.ComponentModel;
using System.IO;
using System.Text;

namespace Garviria.Win32
{
    public partial class WebBrowser : System.Windows.Forms.Control,
        IWebBrowser,
        _DWebBrowserEvents2,
        _IDocHostUIHandler
    {
        /// <summary>
        /// Window message ids compared in WndProc: a WM_PARENTNOTIFY whose wParam equals WM_DESTROY
        /// is turned into the Closed event.
        /// </summary>
        private const int WM_PARENTNOTIFY = 0x0210;
        private const int WM_DESTROY = 0x0002;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components;

        /// <summary>
        /// Native control-site record. WebBrowserHandle, DownloadControl and UserMode dereference
        /// it without a null check, so it must be set before any of them is read.
        /// </summary>
        unsafe private CControlSite* m_pControlSite;

        /// <summary>
        /// The managed scripting object given to External; m_pIDispatch below always holds the
        /// IDispatch pointer derived from it, or null when it is null.
        /// </summary>
        private Object m_pExternal;
        unsafe private IDispatch* m_pIDispatch;

        /// <summary>
        /// Host flags returned to the engine by _GetHostInfo, where THEME is always OR-ed in on top
        /// of this value.
        /// </summary>
        private HostFlags m_eHostFlags;

        /// <summary>
        /// Null-terminated wide-character string that _GetHostInfo hands to the engine as its host
        /// CSS pointer and that HostCss copies into a managed string; null means no host CSS.
        /// </summary>
        unsafe private char* m_bstrHostCss;
        
        /// <summary>
        /// Returned unchanged to the engine by _GetOptionKeyPath; null when never set.
        /// </summary>
        private String m_pOptionKeyPath;
        /// <summary>
        /// Holds the bytes most recently passed to Immediate; each call replaces the previous
        /// stream.
        /// </summary>
        private Stream m_pImmediate;
        
        private bool m_bActive;

        /// <summary>
        /// Child frames of this browser, exposed through Frames and walked recursively by
        /// FindWebBrowser.
        /// </summary>
        private WebBrowserCollection m_Frames;

        #region DWebBrowserEvents2 Events
        /// <summary>
        /// Fired before a new URL is opened.
        /// </summary>
        public event BeforeNavigateEventHandler BeforeNavigate;
        /// <summary>
        /// Fired when the toolbar (Web Browser) button or menu item is updated.
        /// </summary>
        public event CommandStateChangedEventHandler CommandStateChanged;
        /// <summary>
        /// Fired when the entire document has been loaded
        /// </summary>
        public event DocumentCompleteEventHandler DocumentComplete;
        /// <summary>
        /// Fired when a file is beginning to download
        /// </summary>
        public event System.EventHandler DownloadBegin;
        /// <summary>
        /// Fired when a file has completed downloading
        /// </summary>
        public event System.EventHandler DownloadComplete;
        /// <summary>
        /// Fired when file is about to be downloaded
        /// </summary>
        public event System.ComponentModel.CancelEventHandler FileDownload;
        /// <summary>
        /// Fired after a new URL is successfully opened
        /// </summary>
        public event NavigateCompleteEventHandler NavigateComplete;
        /// <summary>
        /// Fired if a navigation operation fails
        /// </summary>
        public event NavigateErrorEventHandler NavigateError;
        /// <summary>
        /// Fired when a new window is about to be created
        /// </summary>
        public event NewWindowEventHandler NewWindow;
        /// <summary>
        /// Fired when a document's privacy policy prevents cookies from being available to read or created for future access, and the browser does not have a specified privacy policy
        /// </summary>
        public event PrivacyImpactedStateChangedEventHandler PrivacyImpactedStateChanged;
        /// <summary>
        /// Fired to notify the client of download progress
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;
        /// <summary>
        /// Fired when the PutProperty method has changed a property.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Fired when the security level of the document has changed.
        /// </summary>
        public event SetSecureLockIconEventHandler SetSecureLockIcon;
        /// <summary>
        /// Fired to indicate the text to be displayed in a browser's status bar
        /// </summary>
        public event StatusTextChangedEventHandler StatusTextChanged;
        /// <summary>
        /// Fired when the document title changes
        /// </summary>
        public event TitleChangedEventHandler TitleChanged;
        /// <summary>
        /// Fired when the window is to be updated.
        /// </summary>
        public event PositionEventHandler HeightChanged;
        /// <summary>
        /// Fired when the window is to be updated.
        /// </summary>
        public event PositionEventHandler LeftChanged;
        /// <summary>
        /// Fired when the window is to be updated.
        /// </summary>
        public event PositionEventHandler TopChanged;
        /// <summary>
        /// Fired when the window is to be updated.
        /// </summary>
        public event PositionEventHandler WidthChanged;
        #endregion DWebBrowserEvents2 Events

        #region IDocHostUIHandler Events
        /// <summary>
        /// Fired to show context menu
        /// </summary>
        public event ShowContextMenuEventHandler ShowContextMenu;
        /// <summary>
        /// Fired when a window has changed command state
        /// </summary>
        public event System.EventHandler UpdateUI;
        /// <summary>
        /// Fired when a modal dialog is opened (TRUE) or closed (FALSE)
        /// </summary>
        public event EnableModelessEventHandler EnableModeless;
        /// <summary>
        /// Fired to allow your application to translate accelerators
        /// </summary>
        public event TranslateAcceleratorEventHandler TranslateAcceleratorW;
        /// <summary>
        /// Fired to allow your application to change a URL as it is being loaded.
        /// </summary>
        public event TranslateUrlEventHandler TranslateUrl;
        #endregion IDocHostUIHandler Events

        /// <summary>
        /// Closing is raised from the engine's window-closing callback and can be cancelled; Closed
        /// is raised from WndProc when the parent-notify destroy message arrives.
        /// </summary>
        public event CancelEventHandler Closing;
        public event EventHandler Closed;

        #region Event Raisers
        /// <summary>
        /// Every raiser follows the same pattern: the delegate is copied to a local before the null
        /// test, so a subscriber removed on another thread between the test and the call cannot
        /// cause a null reference; with no subscribers nothing happens.
        /// </summary>
        protected void raise_BeforeNavigate(object sender, BeforeNavigateEventArgs e)
        {
            BeforeNavigateEventHandler handler = BeforeNavigate;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_CommandStateChanged(object sender, CommandStateChangedEventArgs e)
        {
            CommandStateChangedEventHandler handler = CommandStateChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_DocumentComplete(object sender, DocumentCompleteEventArgs e)
        {
            DocumentCompleteEventHandler handler = DocumentComplete;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_DownloadBegin(object sender, System.EventArgs e)
        {
            System.EventHandler handler = DownloadBegin;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_DownloadComplete(object sender, System.EventArgs e)
        {
            System.EventHandler handler = DownloadComplete;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Handlers share one CancelEventArgs, so the last handler to set Cancel decides what
        /// _FileDownload reports back.
        /// </summary>
        protected void raise_FileDownload(object sender, System.ComponentModel.CancelEventArgs e)
        {
            System.ComponentModel.CancelEventHandler handler = FileDownload;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_NavigateComplete(object sender, NavigateCompleteEventArgs e)
        {
            NavigateCompleteEventHandler handler = NavigateComplete;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_NavigateError(object sender, NavigateErrorEventArgs e)
        {
            NavigateErrorEventHandler handler = NavigateError;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Handlers may replace e.IDispatch and set e.Cancel; _NewWindow3 reads both back after
        /// this returns.
        /// </summary>
        protected void raise_NewWindow(object sender, NewWindowEventArgs e)
        {
            NewWindowEventHandler handler = NewWindow;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_PrivacyImpactedStateChanged(object sender, PrivacyImpactedStateChangedEventArgs e)
        {
            PrivacyImpactedStateChangedEventHandler handler = PrivacyImpactedStateChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressChangedEventHandler handler = ProgressChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_SetSecureLockIcon(object sender, SetSecureLockIconEventArgs e)
        {
            SetSecureLockIconEventHandler handler = SetSecureLockIcon;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_StatusTextChanged(object sender, StatusTextChangedEventArgs e)
        {
            StatusTextChangedEventHandler handler = StatusTextChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_TitleChanged(object sender, TitleChangedEventArgs e)
        {
            TitleChangedEventHandler handler = TitleChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_HeightChanged(object sender, PositionEventArgs e)
        {
            PositionEventHandler handler = HeightChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_LeftChanged(object sender, PositionEventArgs e)
        {
            PositionEventHandler handler = LeftChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_TopChanged(object sender, PositionEventArgs e)
        {
            PositionEventHandler handler = TopChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_WidthChanged(object sender, PositionEventArgs e)
        {
            PositionEventHandler handler = WidthChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Handlers signal that they showed their own menu by setting Handled, which stops
        /// _ShowContextMenu from showing the control's ContextMenu.
        /// </summary>
        protected void raise_ShowContextMenu(object sender, ShowContextMenuEventArgs e)
        {
            ShowContextMenuEventHandler handler = ShowContextMenu;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_UpdateUI(object sender, System.EventArgs e)
        {
            System.EventHandler handler = UpdateUI;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_EnableModeless(object sender, EnableModelessEventArgs e)
        {
            EnableModelessEventHandler handler = EnableModeless;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_TranslateAcceleratorW(object sender, TranslateAcceleratorEventArgs e)
        {
            TranslateAcceleratorEventHandler handler = TranslateAcceleratorW;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Handlers may overwrite e.Url; _TranslateUrl returns whatever value is left there after
        /// all handlers have run.
        /// </summary>
        protected void raise_TranslateUrl(object sender, TranslateUrlEventArgs e)
        {
            TranslateUrlEventHandler handler = TranslateUrl;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            System.ComponentModel.CancelEventHandler handler = Closing;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_Closed(object sender, System.EventArgs e)
        {
            System.EventHandler handler = Closed;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
        #endregion Event Raisers

        /// <summary>
        /// Disposes the designer component container if one exists, runs OnDispose, then suppresses
        /// finalization because the cleanup has already been done.
        /// </summary>
        private void DisposeManagedResources()
        {
            System.ComponentModel.Container container = components;
            if (container != null)
            {
                container.Dispose();
            }
            OnDispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The Navigate overloads chain downward, each supplying one default: no flags, no target
        /// frame, no post data, and a trailing null argument for the fullest overload. For example,
        /// Navigate("about:blank") becomes Navigate("about:blank", None, null, null, null).
        /// </summary>
        virtual public void Navigate(String url, BrowserNavigateConstants flags, string targetFrameName, byte [] postData)
        {
            Navigate(url, flags, targetFrameName, postData, null);
        }

        virtual public void Navigate(string url, BrowserNavigateConstants flags, string targetFrameName)
        {
            Navigate(url, flags, targetFrameName, null);
        }

        virtual public void Navigate(string url, BrowserNavigateConstants flags)
        {
            Navigate(url, flags, null);
        }

        virtual public void Navigate(string url)
        {
            Navigate(url, BrowserNavigateConstants.None);
        }

        /// <summary>
        /// Overrides Control.Refresh so that a plain refresh becomes a browser reload with the
        /// Normal refresh level rather than only a repaint.
        /// </summary>
        override public void Refresh()
        {
            Refresh(RefreshConstants.Normal);
        }

        /// <summary>
        /// Always returns null. It is hidden from the designer and the property grid, and accessed
        /// through this type it hides Control.Parent.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        virtual public IWebBrowser Parent
        {
            get { return null; }
        }

        virtual public int Left
        {
            get { return base.Left; }
            set { base.Left = value; }
        }

		virtual public int Top
		{
			get { return base.Top; }
			set { base.Top = value; }
		}

        /// <summary>
        /// Read-only through this type; the value comes from the base Control.
        /// </summary>
        virtual public int Width
        {
            get { return base.Width; }
        }

        virtual public int Height
        {
            get { return base.Height; }
        }

		/// <summary>
		/// Two messages are special-cased. A parent-notify message whose wParam equals WM_DESTROY
		/// raises Closed and is still passed to the base. Message 522 is never passed to
		/// base.WndProc, so the base control's default mouse-wheel handling never runs for this
		/// control.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_PARENTNOTIFY)
			{
				IntPtr p = m.WParam;
				if (p.ToInt32() == WM_DESTROY)
				{
					OnClosed(new EventArgs());
				}
			}
			if (m.Msg != 522 /* WM_MOUSEWHEEL */)
			{
				base.WndProc(ref m);
			}
		}

        /// <summary>
        /// Convenience overloads: a missing option becomes DoDefault and the missing third argument
        /// becomes null before the three-argument Execute is called.
        /// </summary>
        virtual public object Execute(Command cmd, ExecuteOption option)
        {
            return Execute(cmd, option, null);
        }

        virtual public object Execute(Command cmd)
        {
            return Execute(cmd, ExecuteOption.DoDefault, null);
        }

        /// <summary>
        /// Reads the browser handle stored in the native control site; the site pointer must
        /// already be valid, because it is dereferenced directly.
        /// </summary>
        unsafe virtual public IntPtr WebBrowserHandle
        {
            get {
                return new IntPtr(m_pControlSite->hWebBrowser);
            }
        }

        virtual public WebBrowserCollection Frames { get { return m_Frames; } }

		/// <summary>
		/// The string is encoded with the 1252 code page, so characters that page cannot represent
		/// are replaced during encoding. The bytes are kept in m_pImmediate, and the control then
		/// navigates to about:blank.
		/// </summary>
		public void Immediate(String s)
		{
			m_pImmediate = new MemoryStream(Encoding.GetEncoding(1252).GetBytes(s));
			Navigate("about:blank");
		}

		/// <summary>
		/// Each clipboard or undo action runs the matching command through CommandExec with a zero
		/// argument; the Can... properties below ask CommandQueryStatus about the same commands.
		/// </summary>
		public void Cut()
		{
			CommandExec(CommandConstants.Cut, 0);
		}
		public void Copy()
		{
			CommandExec(CommandConstants.Copy, 0);
		}
		public void Paste()
		{
			CommandExec(CommandConstants.Paste, 0);
		}
		public void Undo()
		{
			CommandExec(CommandConstants.Undo, 0);
		}
		public void Redo()
		{
			CommandExec(CommandConstants.Redo, 0);
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool CanCut
		{
			get { return CommandQueryStatus(CommandConstants.Cut); }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public bool CanCopy
		{
			get { return CommandQueryStatus(CommandConstants.Copy); }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public bool CanPaste
		{
			get { return CommandQueryStatus(CommandConstants.Paste); }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public bool CanUndo
		{
			get { return CommandQueryStatus(CommandConstants.Undo); }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public bool CanRedo
		{
			get { return CommandQueryStatus(CommandConstants.Redo); }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		unsafe
		public object External
		{
			get
			{
				return m_pExternal;
			}
			// Keeps the managed object and its IDispatch pointer in step. A non-null value gets a
			// pointer from Marshal.GetIDispatchForObject, and null clears the pointer, so
			// m_pIDispatch is never left pointing at a previous object after the value is
			// replaced.
			set
			{
				m_pExternal = value;
				if (value != null)
				{
					IntPtr p = Marshal.GetIDispatchForObject(value);
					m_pIDispatch = (IDispatch *)p.ToPointer();
				}
				else
				{
					m_pIDispatch = null;
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public HostFlags HostFlags
		{
			get { return m_eHostFlags; }
			set { m_eHostFlags = value; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		unsafe
		public String HostCss
		{
			// Copies the native string up to its terminator into a new managed string on every
			// read, and returns null when no CSS pointer is set.
			get
			{
				char * p = m_bstrHostCss;
				if (p != null)
				{
					return new String(p);
				}
				return null;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public String OptionKeyPath
		{
			get { return m_pOptionKeyPath; }
			set { m_pOptionKeyPath = value; }
		}

		unsafe
		public DownloadControl DownloadControl
		{
			// Casts the raw download-control value from the native control site to the enum; the
			// value is not validated.
			get { return (DownloadControl)(m_pControlSite->sDownloadControl); }
			set { m_pControlSite->sDownloadControl = (int)value; }
		}

		unsafe
		public bool UserMode
		{
			// Any nonzero site value counts as user mode; for example, 1 and -1 both give true and
			// 0 gives false.
			get { return (m_pControlSite->sUserMode != 0); }
			set { m_pControlSite->sUserMode = (short)(value ? -1 : 0); }
		}

		/// <summary>
		/// Returning true for these keys tells Windows Forms to deliver them to the control instead
		/// of using them for focus movement or dialog default-button handling. That lets Tab,
		/// Enter, paging, arrow and Delete keys, and the Shift combinations listed, reach the page;
		/// any other key falls back to the base rule.
		/// </summary>
		[return: MarshalAs (UnmanagedType.U1)]
		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData)
			{
			case Keys.Tab:
			case Keys.Return:
			case Keys.PageUp:
			case Keys.PageDown:
			case Keys.Left:
			case Keys.Up:
			case Keys.Right:
			case Keys.Down:
			case Keys.Delete:
			case Keys.Shift | Keys.Tab:
			case Keys.Shift | Keys.Return:
			case Keys.Shift | Keys.Left:
			case Keys.Shift | Keys.Up:
			case Keys.Shift | Keys.Right:
			case Keys.Shift | Keys.Down:
				return true;
			default:
				return base.IsInputKey(keyData);
			}
		}

		/// <summary>
		/// Always true, so every character message is delivered to the control and none is consumed
		/// by dialog processing first.
		/// </summary>
		[return: MarshalAs (UnmanagedType.U1)]
		protected override bool IsInputChar([MarshalAs (UnmanagedType.U2)] char charCode)
		{
			return true;
		}

		protected void OnCommandStateChanged(CommandStateChangedEventArgs e)
		{
			raise_CommandStateChanged(this, e);
		}

		protected void OnDocumentComplete(DocumentCompleteEventArgs e)
		{
			raise_DocumentComplete(this, e);
		}

		protected void OnDownloadBegin(System.EventArgs e)
		{
			raise_DownloadBegin(this, e);
		}

		protected void OnDownloadComplete(System.EventArgs e)
		{
			raise_DownloadComplete(this, e);
		}

		protected void OnFileDownload(System.ComponentModel.CancelEventArgs e)
		{
			raise_FileDownload(this, e);
		}

		protected void OnNavigateComplete(NavigateCompleteEventArgs e)
		{
			raise_NavigateComplete(this, e);
		}

		protected void OnNavigateError(NavigateErrorEventArgs e)
		{
			raise_NavigateError(this, e);
		}

		protected void OnNewWindow(NewWindowEventArgs e)
		{
			raise_NewWindow(this, e);
		}

		protected void OnPrivacyImpactedStateChanged(PrivacyImpactedStateChangedEventArgs e)
		{
			raise_PrivacyImpactedStateChanged(this, e);
		}

		protected void OnProgressChanged(ProgressChangedEventArgs e)
		{
			raise_ProgressChanged(this, e);
		}

		protected void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			raise_PropertyChanged(this, e);
		}

		protected void OnSetSecureLockIcon(SetSecureLockIconEventArgs e)
		{
			raise_SetSecureLockIcon(this, e);
		}

		protected void OnStatusTextChanged(StatusTextChangedEventArgs e)
		{
			raise_StatusTextChanged(this, e);
		}

		protected void OnTitleChanged(TitleChangedEventArgs e)
		{
			raise_TitleChanged(this, e);
		}

		protected void OnHeightChanged(PositionEventArgs e)
		{
			raise_HeightChanged(this, e);
		}

		protected void OnLeftChanged(PositionEventArgs e)
		{
			raise_LeftChanged(this, e);
		}

		protected void OnTopChanged(PositionEventArgs e)
		{
			raise_TopChanged(this, e);
		}

		protected void OnWidthChanged(PositionEventArgs e)
		{
			raise_WidthChanged(this, e);
		}

		protected void OnShowContextMenu(ShowContextMenuEventArgs e)
		{
			raise_ShowContextMenu(this, e);
		}

		protected void OnUpdateUI(System.EventArgs e)
		{
			raise_UpdateUI(this, e);
		}

		protected void OnEnableModeless(EnableModelessEventArgs e)
		{
			raise_EnableModeless(this, e);
		}

		protected void OnTranslateAccelerator(TranslateAcceleratorEventArgs e)
		{
			raise_TranslateAcceleratorW(this, e);
		}

		protected void OnTranslateUrl(TranslateUrlEventArgs e)
		{
			raise_TranslateUrl(this, e);
		}

		protected void OnClosed(System.EventArgs e)
		{
			raise_Closed(this, e);
		}

		protected void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			raise_Closing(this, e);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
        /////////////////////////////////////////////////////////////////////////////
        // External Event Handlers
        /// <summary>
        /// Fired after a command's enabled state has changed.
        /// </summary>
        public virtual void _CommandStateChanged(
            int nCommand, [MarshalAs (UnmanagedType.U1)] bool bEnable)
        {
            // The native command id is cast to the enum without validation, so an id the enum does
            // not name still reaches handlers as a raw numeric value.
            OnCommandStateChanged(new CommandStateChangedEventArgs((CommandStateChangedConstants)nCommand,
                bEnable));
        }

        /// <summary>
        /// Fired when the download of a page begins.
        /// </summary>
        public virtual void _DownloadBegin()
        {
            OnDownloadBegin(new EventArgs());
        }

        /// <summary>
        /// Fired when the download of a page completes.
        /// </summary>
        public virtual void _DownloadComplete()
        {
            OnDownloadComplete(new EventArgs());
        }

        /// <summary>
        /// Fired when a file is about to be downloaded
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool _FileDownload([MarshalAs(UnmanagedType.U1)] bool cancel)
        {
            // The engine's incoming cancel value seeds the event arguments. For example, if it
            // arrives as false and a handler sets Cancel to true, true is returned and the engine
            // is told to cancel the download.
            CancelEventArgs e = new CancelEventArgs(cancel);
            OnFileDownload(e);
            return e.Cancel;
        }

        /// <summary>
        /// Fired when new window should be created
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe
        public virtual bool _NewWindow3(IDispatch** ppIDispatch,
            [MarshalAs(UnmanagedType.U1)] bool bCancel, uint dwFlags,
            char* pwzUrlContext, char* pwzUrl)
        {
            // The caller's current dispatch pointer is offered to handlers. Whatever e.IDispatch
            // holds afterwards is written back through ppIDispatch, so a handler can supply
            // another browser object for the new window. ppIDispatch is dereferenced twice and
            // must not be null.
            IntPtr p = new IntPtr(*ppIDispatch);
            NewWindowEventArgs e = new NewWindowEventArgs(
                p, bCancel, (NewWindowFlags) dwFlags,
                new String(pwzUrlContext), new String(pwzUrl));
            OnNewWindow(e);
            IntPtr pIDispatch = e.IDispatch;
            *ppIDispatch = (IDispatch *)pIDispatch.ToPointer();
            return e.Cancel;
        }

        /// <summary>
        /// Fired when a document's privacy policy prevents
        /// cookies from being available to read or created
        /// for future access, and the browser does not have
        /// a specified privacy policy.
        /// </summary>
        public virtual void _PrivacyImpactedStateChange(
            [MarshalAs (UnmanagedType.U1)] bool bPrivacyImpacted)
        {
            OnPrivacyImpactedStateChanged(
                new PrivacyImpactedStateChangedEventArgs(bPrivacyImpacted));
        }

        /// <summary>
        /// Fired when we know how far our download has progressed.
        /// </summary>
        public virtual void _ProgressChange(int nProgress, int nProgressMax)
        {
            OnProgressChanged(
                new ProgressChangedEventArgs(nProgress, nProgressMax));
        }

        /// <summary>
        /// Fired when the PutProperty method has changed a property.
        /// </summary>
        unsafe
        public virtual void _PropertyChange(char* property)
        {
            OnPropertyChanged(
                new PropertyChangedEventArgs(new String(property)));
        }

        /// <summary>
        /// The security level of the current web page contents has changed.
        /// </summary>
        public virtual void _SetSecureLockIcon(int nSecureLockIcon)
        {
            OnSetSecureLockIcon(new SetSecureLockIconEventArgs(
                (SecureLockIcon)nSecureLockIcon));
        }
        /// <summary>
        /// Fired when the status text changes.
        /// </summary>
        unsafe
        public virtual void _StatusTextChange(char* pwzText)
        {
            OnStatusTextChanged(
                new StatusTextChangedEventArgs(new String(pwzText)));
        }

        /// <summary>
        /// Fired when the title of a document changes.
        /// </summary>
        unsafe
        public virtual void _TitleChange(char* pwzText)
        {
            OnTitleChanged(
                new TitleChangedEventArgs(new String(pwzText)));
        }

        /// <summary>
        /// Allows the client to prevent the browser control from closing.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool _WindowClosing(
            [MarshalAs(UnmanagedType.U1)] bool bIsChildWindow,
            [MarshalAs(UnmanagedType.U1)] bool bCancel)
        {
            // bIsChildWindow is not used. The incoming cancel value seeds the arguments, and the
            // final Cancel after the Closing handlers run is returned.
            CancelEventArgs e = new CancelEventArgs(bCancel);
            OnClosing(e);
            return e.Cancel;
        }

        /// <summary>
        /// The four window-position callbacks forward the engine's requested value unchanged in a
        /// PositionEventArgs; none of them moves or resizes the control itself.
        /// </summary>
        public virtual void _WindowSetHeight(int nHeight)
        {
            OnHeightChanged(new PositionEventArgs(nHeight));
        }

        public virtual void _WindowSetLeft(int nLeft)
        {
            OnLeftChanged(new PositionEventArgs(nLeft));
        }

        public virtual void _WindowSetTop(int nTop)
        {
            OnTopChanged(new PositionEventArgs(nTop));
        }

        public virtual void _WindowSetWidth(int nWidth)
        {
            OnWidthChanged(new PositionEventArgs(nWidth));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe
        public virtual bool _ShowContextMenu(uint dwID, tagPOINT * ppt, IUnknown * pcmdtReserved, IDispatch * pdispReserved)
		{
			// The reserved dispatch pointer is wrapped as a managed object for handlers, and the
			// point is copied from the native structure.
			IntPtr pOleCmdTarget = new IntPtr((void *)pdispReserved);
			Point pt = new Point(ppt->x, ppt->y);
			ShowContextMenuEventArgs e = new ShowContextMenuEventArgs(
				(ContextMenuContext)dwID, pt,
				Marshal.GetObjectForIUnknown(pOleCmdTarget), false);
            OnShowContextMenu(e);
			// Fallback menu: the point the engine passes is converted by PointToClient, so it is
			// in screen coordinates. For example, a screen point of (500, 300) on a control whose
			// client origin is at screen (400, 200) shows the menu at (100, 100).
			if (!e.Handled && ContextMenu != null)
			{
                Point p = new Point(ppt->x, ppt->y);
				Point pt2 = base.PointToClient(p);
				ContextMenu.Show(this, pt2);
			}

			// True only when a handler set Handled; showing the fallback ContextMenu does not
			// change the value returned.
			return (e.Handled) ? true : false;
		}

        /// <summary>
		/// Retrieves information about the extended host UI of
		/// the client application.
		/// You call this method to retrieve the additional
		/// host elements for the current installation that are
		/// not defined as part of the HTML specification.
		/// </summary>
		unsafe
		public virtual void _GetHostInfo(_DOCHOSTUIINFO * pInfo)
		{
			// THEME is always OR-ed into the flags, so it is sent even when the HostFlags property
			// does not include it. The CSS pointer is handed over as the stored pointer itself,
			// not as a new string.
			pInfo->dwFlags = (int)m_eHostFlags
				| (int)HostFlags.THEME;
			pInfo->pchHostCss = m_bstrHostCss;
		}
        
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe
		public virtual bool _ShowUI(uint dwID,
            IOleInPlaceActiveObject* pActiveObject,
			IOleCommandTarget* pCommandTarget,
			IOleInPlaceFrame* pFrame,
			IOleInPlaceUIWindow *pDoc)
		{
			// Always returns false and shows no host UI of its own.
			return false;
		}

		public virtual void _HideUI()
		{
		}

		public virtual void _UpdateUI()
		{
			OnUpdateUI(new EventArgs());
		}

		/// <summary>
		/// Any nonzero value means enable; for example, 1 and -1 both give true and 0 gives false.
		/// </summary>
		public virtual void _EnableModeless(int fEnable)
		{
			bool enable = (fEnable == 0) ? false : true;
			OnEnableModeless(new EnableModelessEventArgs(enable));
		}

		public virtual void _OnDocWindowActivate(int fActivate)
		{
		}

		public virtual void _OnFrameWindowActivate(int fActivate)
		{
		}

		unsafe
		public virtual void _ResizeBorder(tagRECT * prcBorder,
            IOleInPlaceUIWindow* pUIWindow, int fRameWindow)
		{
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe
		public virtual bool _TranslateAccelerator(tagMSG* lpMsg,
            _GUID* pguidCmdGroup, uint nCmdID)
		{
			// Always returns false, so this host translates no accelerator keys itself.
			return false;
		}

		public virtual String _GetOptionKeyPath()
		{
			return m_pOptionKeyPath;
		}

		/// <summary>
		/// Always returns null, so no replacement drop target is supplied.
		/// </summary>
		unsafe
		public virtual IDropTarget* _GetDropTarget(IDropTarget * pDropTarget)
		{
			return null;
		}

		unsafe
		public virtual String _TranslateUrl(char * pchURLIn)
		{
			// Handlers receive the incoming URL and may replace it. If none changes e.Url, the
			// original string is returned unchanged.
			TranslateUrlEventArgs e = new TranslateUrlEventArgs(new String(pchURLIn));
			OnTranslateUrl(e);
			return e.Url;
		}

		unsafe
		public virtual IDataObject* _FilterDataObject(IDataObject * pDO)
		{
			// Always returns null, so no replacement data object is supplied.
			return null;
		}
	    
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose([MarshalAs (UnmanagedType.U1)] bool disposing)
        {
            // The disposing path releases managed resources before the base cleanup, and the
            // finally block makes base.Dispose run even if that throws. The finalizer path calls
            // only OnDispose, because other managed objects may already be finalized.
            if (disposing)
            {
                try
                {
                    DisposeManagedResources();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    OnDispose();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }

        //
        // Private Member Functions
        //
        unsafe
        private IWebBrowser FindWebBrowser(
            IWebBrowser webBrowser,
            global::IWebBrowser * pIWebBrowser)
        {
            // Depth-first search. It first compares this browser's native handle with the target
            // pointer, then recurses into each frame in order and returns the first match, or null
            // when nothing matches. For example, if the top level and frame 0 do not match but a
            // child of frame 1 does, that child is returned. The pointer parameter uses the
            // IWebBrowser type from the global namespace, not the managed interface of the first
            // parameter.
            if (webBrowser.WebBrowserHandle.ToPointer() == pIWebBrowser)
            {
                return webBrowser;
            }
            for (int i = 0; i < webBrowser.Frames.Count; i++)
            {
                IWebBrowser framedWebBrowser =
                    FindWebBrowser(webBrowser.Frames[i], pIWebBrowser);
                if (framedWebBrowser != null)
                {
                    return framedWebBrowser;
                }
            }
            return null;
        }

    }
}
