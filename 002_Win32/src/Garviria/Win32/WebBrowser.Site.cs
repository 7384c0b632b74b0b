/*
 * The managed half of WebBrowser that the original kept in its native control site. The engine
 * itself is not rebuilt: a plain renderer stand-in (stubs/BrowserSite) loads the document text,
 * and this half raises the navigation events around each load, keeps the travel log for
 * GoBack/GoForward, and answers the command queries. Document is the stand-in's document, which
 * finds elements by id and replaces their HTML, no more; in design mode it is the edited text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Garviria.Win32
{
	/// <summary>
	/// Edit commands run by Cut, Copy, Paste, Undo and Redo.
	/// </summary>
	internal enum CommandConstants
	{
		Cut,
		Copy,
		Paste,
		Undo,
		Redo,
	}

	public partial class WebBrowser
	{
		private BrowserSite.Renderer m_Renderer;
		private string m_LocationUrl = string.Empty;
		private string m_LocationName = string.Empty;
		private List<string> m_TravelLog = new List<string>();
		private int m_TravelIndex = -1;
		private ReadyState m_ReadyState = ReadyState.Uninitialized;
		private bool m_bOffline, m_bSilent, m_bRegisterAsBrowser, m_bRegisterAsDropTarget;

		unsafe public WebBrowser()
		{
			m_Frames = new WebBrowserCollection();
			m_pControlSite = (CControlSite*)Marshal.AllocHGlobal(sizeof(CControlSite)).ToPointer();
			*m_pControlSite = new CControlSite();
			// A browser starts in user mode; an HTML editor turns it off (design mode).
			m_pControlSite->sUserMode = -1;
			m_Renderer = new BrowserSite.Renderer();
			m_Renderer.Dock = DockStyle.Fill;
			m_Renderer.LinkClicked += new BrowserSite.LinkEventHandler(Renderer_LinkClicked);
			Controls.Add(m_Renderer);
			m_pControlSite->hWebBrowser = (void*)GCHandle.ToIntPtr(GCHandle.Alloc(this, GCHandleType.Weak));
		}

		unsafe private void OnDispose()
		{
			if (m_pControlSite != null) {
				GCHandle.FromIntPtr(new IntPtr(m_pControlSite->hWebBrowser)).Free();
				Marshal.FreeHGlobal(new IntPtr(m_pControlSite));
				m_pControlSite = null;
			}
		}

		private void Renderer_LinkClicked(object sender, string url)
		{
			Navigate(url);
		}

		protected void OnBeforeNavigate(BeforeNavigateEventArgs e)
		{
			raise_BeforeNavigate(this, e);
		}

		/// <summary>
		/// Raises BeforeNavigate; unless cancelled, the renderer loads the document, then
		/// NavigateComplete, TitleChanged and DocumentComplete follow (NavigateError on failure).
		/// </summary>
		virtual public void Navigate(string url, BrowserNavigateConstants flags, string targetFrameName, byte[] postData, string headers)
		{
			BeforeNavigateEventArgs e = new BeforeNavigateEventArgs(this, url, flags, targetFrameName, postData, headers, false);
			OnBeforeNavigate(e);
			if (e.Cancel) {
				return;
			}
			if (Load(url)) {
				if (url != "about:blank" && (flags & BrowserNavigateConstants.NoHistory) == 0) {
					m_TravelLog.RemoveRange(m_TravelIndex + 1, m_TravelLog.Count - m_TravelIndex - 1);
					m_TravelLog.Add(url);
					m_TravelIndex = m_TravelLog.Count - 1;
				}
				Complete(url);
			}
		}

		private bool Load(string url)
		{
			m_ReadyState = ReadyState.Loading;
			OnDownloadBegin(EventArgs.Empty);
			try {
				m_Renderer.Load(url, url == "about:blank" ? m_pImmediate : null);
				m_Renderer.Editable = !UserMode;
				if (url == "about:blank") {
					m_pImmediate = null;
				}
			} catch (Exception x) {
				int status = (x is System.Net.WebException && ((System.Net.WebException)x).Response is System.Net.HttpWebResponse)
					? (int)((System.Net.HttpWebResponse)((System.Net.WebException)x).Response).StatusCode : 404;
				NavigateErrorEventArgs error = new NavigateErrorEventArgs(this, url, null, status, false);
				OnNavigateError(error);
				m_ReadyState = ReadyState.Complete;
				OnDownloadComplete(EventArgs.Empty);
				return false;
			}
			OnDownloadComplete(EventArgs.Empty);
			return true;
		}

		private void Complete(string url)
		{
			m_LocationUrl = url;
			m_LocationName = m_Renderer.Title.Length > 0 ? m_Renderer.Title : url;
			m_ReadyState = ReadyState.Complete;
			OnNavigateComplete(new NavigateCompleteEventArgs(this, url));
			OnTitleChanged(new TitleChangedEventArgs(m_LocationName));
			OnCommandStateChanged(new CommandStateChangedEventArgs(CommandStateChangedConstants.NavigateBack, m_TravelIndex > 0));
			OnCommandStateChanged(new CommandStateChangedEventArgs(CommandStateChangedConstants.NavigateForward, m_TravelIndex < m_TravelLog.Count - 1));
			OnDocumentComplete(new DocumentCompleteEventArgs(this, url));
		}

		private void Travel(int step)
		{
			int index = m_TravelIndex + step;
			if (index < 0 || index >= m_TravelLog.Count) {
				return;
			}
			string url = m_TravelLog[index];
			BeforeNavigateEventArgs e = new BeforeNavigateEventArgs(this, url, BrowserNavigateConstants.None, null, null, null, false);
			OnBeforeNavigate(e);
			if (!e.Cancel && Load(url)) {
				m_TravelIndex = index;
				Complete(url);
			}
		}

		virtual public void GoBack() { Travel(-1); }
		virtual public void GoForward() { Travel(1); }
		virtual public void GoHome() { Navigate("about:blank"); }
		virtual public void GoSearch() { Navigate("about:blank"); }

		virtual public void Refresh(RefreshConstants level)
		{
			if (m_LocationUrl.Length > 0 && m_LocationUrl != "about:blank" && Load(m_LocationUrl)) {
				Complete(m_LocationUrl);
			}
		}

		virtual public void Stop()
		{
			m_ReadyState = ReadyState.Complete;
		}

		/// <summary>
		/// The document the renderer stand-in shows (see stubs/BrowserSite/HtmlDocument.cs). In design
		/// mode (UserMode false, an HTML editor) the document is the edited text: its body's innerHTML
		/// is the loaded HTML until the text is edited, then the text itself as HTML.
		/// </summary>
		virtual public object Document { get { return UserMode ? m_Renderer.Document : new EditDocument(m_Renderer); } }

		/// <summary>
		/// Paints the page into a device context. The renderer stand-in keeps no drawn page, so
		/// the rectangle is filled white.
		/// </summary>
		virtual public void DrawDocument(IntPtr hdc, System.Drawing.Rectangle rectangle)
		{
			using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHdc(hdc))
			{
				graphics.FillRectangle(System.Drawing.Brushes.White, rectangle);
			}
		}

		virtual public bool TopLevelContainer { get { return true; } }

		int IWebBrowser.Width { get { return base.Width; } set { base.Width = value; } }
		int IWebBrowser.Height { get { return base.Height; } set { base.Height = value; } }

		virtual public string LocationName { get { return m_LocationName; } }
		virtual public string LocationUrl { get { return m_LocationUrl; } }
		virtual public bool Busy { get { return m_ReadyState != ReadyState.Complete && m_ReadyState != ReadyState.Uninitialized; } }
		virtual public ReadyState ReadyState { get { return m_ReadyState; } }

		virtual public object GetProperty(string property) { return null; }
		virtual public void SetProperty(string property, object value) { }

		/// <summary>
		/// Runs the engine commands the stand-in has: refresh, stop, select all and copy.
		/// </summary>
		virtual public object Execute(Command cmd, ExecuteOption option, object arg)
		{
			switch (cmd) {
				case Command.Refresh: Refresh(); break;
				case Command.Stop: Stop(); break;
				case Command.Copy: CommandExec(CommandConstants.Copy, 0); break;
			}
			return null;
		}

		virtual public CommandStatus QueryCommandStatus(Command cmd)
		{
			switch (cmd) {
				case Command.Refresh:
				case Command.Stop:
				case Command.Copy:
					return CommandStatus.Supported | CommandStatus.Enabled;
			}
			return CommandStatus.Supported;
		}

		virtual public bool Offline { get { return m_bOffline; } set { m_bOffline = value; } }
		virtual public bool Silent { get { return m_bSilent; } set { m_bSilent = value; } }
		virtual public bool RegisterAsBrowser { get { return m_bRegisterAsBrowser; } set { m_bRegisterAsBrowser = value; } }
		virtual public bool RegisterAsDropTarget { get { return m_bRegisterAsDropTarget; } set { m_bRegisterAsDropTarget = value; } }

		virtual public string GetSource() { return m_Renderer.Source; }

		virtual public IntPtr DocumentHandle { get { return IntPtr.Zero; } }

		/// <summary>
		/// Copy takes the shown text to the clipboard; the document is read-only.
		/// </summary>
		private void CommandExec(CommandConstants command, int arg)
		{
			if (command == CommandConstants.Copy && m_Renderer.PlainText.Length > 0) {
				Clipboard.SetText(m_Renderer.PlainText);
			}
		}

		private bool CommandQueryStatus(CommandConstants command)
		{
			return command == CommandConstants.Copy && m_Renderer.PlainText.Length > 0;
		}

		/// <summary>
		/// Gives a document's script a named object; the stand-in has no script engine.
		/// </summary>
		public static void SetNamedObject(object doc, string name, object value)
		{
		}

		/// <summary>
		/// Finds the browser (this one or a frame) showing the given window.
		/// </summary>
		public IWebBrowser GetWebBrowser(object window)
		{
			return null;
		}

		// The native event sink's entry points: the stand-in calls the managed path directly.
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public virtual bool _BeforeNavigate2(IDispatch* pIDispatch, char* pwzUrl, BrowserNavigateConstants flags, char* pwzTargetFrameName, tagSAFEARRAY* pPostData, char* pwzHeaders, [MarshalAs(UnmanagedType.U1)] bool bCancel)
		{
			BeforeNavigateEventArgs e = new BeforeNavigateEventArgs(this, new String(pwzUrl), flags,
				pwzTargetFrameName == null ? null : new String(pwzTargetFrameName), null,
				pwzHeaders == null ? null : new String(pwzHeaders), bCancel);
			OnBeforeNavigate(e);
			return e.Cancel;
		}

		unsafe public virtual void _DocumentComplete(IDispatch* pIDispatch, char* pwzUrl)
		{
			OnDocumentComplete(new DocumentCompleteEventArgs(this, new String(pwzUrl)));
		}

		unsafe public virtual void _NavigateComplete2(IDispatch* pIDispatch, char* pwzUrl)
		{
			OnNavigateComplete(new NavigateCompleteEventArgs(this, new String(pwzUrl)));
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public virtual bool _NavigateError(IDispatch* pIDispatch, char* pwzUrl, char* pwzTargetFrameName, int nStatusCode, [MarshalAs(UnmanagedType.U1)] bool bCancel)
		{
			NavigateErrorEventArgs e = new NavigateErrorEventArgs(this, new String(pwzUrl),
				pwzTargetFrameName == null ? null : new String(pwzTargetFrameName), nStatusCode, bCancel);
			OnNavigateError(e);
			return e.Cancel;
		}

		unsafe public virtual IDispatch* _GetExternal()
		{
			return m_pIDispatch;
		}
	}
}
