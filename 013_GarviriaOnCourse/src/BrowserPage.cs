/*
 * Hosts an embedded MSHTML browser as one tab. The host drives navigation through Navigate, and
 * navigations the page starts itself are cancelled in the BeforeNavigate handler and sent back
 * through the host, so history sees every step. A live NavData tree mirrors the main browser and
 * its frames, and its Navigating flag tells our own navigations from the page's. GetState copies
 * that tree into a NavState tree of URLs and scroll positions, and NavigateToState together with
 * the DocumentComplete handler replay such a copy frame by frame. A navigation requested before
 * the window handle exists is kept in fUri and fArgs and replayed in OnHandleCreated, while
 * commands print the page, archive it through the print spooler, or wrap search terms in highlight
 * spans.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Windows.Forms;

using Garviria.Win32;

using Garviria.OnCourse.Ink;
using Garviria.OnCourse.Notes;
using Garviria.OnCourse.Web;
using Microsoft.Win32;
using mshtml;

namespace Garviria.OnCourse {
    using Properties;


    public class BrowserPage : UserControl, INavTarget, ICommandTarget {
        #region Types

        /// <summary>
        /// Live node for one browser in the page: the main browser at the root and one child per
        /// frame. Frames are added as they first navigate and cleared when their parent loads a new
        /// document. Navigating is true while a navigation we started is under way, and NavState
        /// holds a saved state still to be applied when this browser's document completes.
        /// </summary>
        private class NavData {
            public readonly IWebBrowser Browser;
            public readonly NavData Parent;
            public readonly List<NavData> Frames;
            public Uri LocationUri;
            public bool Navigating;
            public NavState NavState;

            public NavData(IWebBrowser browser, NavData parent) {
                Browser = browser;
                Parent = parent;
                Frames = new List<NavData>();
                LocationUri = null;
                Navigating = false;
                NavState = null;
            }
        }

        /// <summary>
        /// State of one NavData returned by GetState and handed back later through
        /// NavigationArgs.State. Frames lines up by index with NavData.Frames, and a replay only
        /// descends into the frames when both lists have the same count.
        /// </summary>
        private class NavState {
            public readonly Uri LocationUri;
            public readonly List<NavState> Frames;
            public Point ScrollPos;

            public NavState(Uri uri) {
                LocationUri = uri;
                Frames = new List<NavState>();
            }
        }

        #endregion

        // Constants

        private const int MAX_HIGHLIGHT_NODES = 1000;

        // Persisted Fields

        private Garviria.Win32.WebBrowser fBrowser;

        // State Fields

        private string fTitle = string.Empty;
        /// <summary>
        /// Set by Initialize; the handlers that report to the host check it for null first.
        /// </summary>
        private INavHost fHost = null;
        private NavData fNavData = null;
        /// <summary>
        /// True while the main browser is heading to about:blank at our request. It is set in the
        /// BeforeNavigate handler so the DocumentComplete handler can tell a requested blank page
        /// from one that should go back or close the tab.
        /// </summary>
        private bool fNavigatingBlank = false;
        /// <summary>
        /// fUri and fArgs hold the last requested target and arguments, so OnHandleCreated can
        /// replay a navigation that was asked for before the control had a window; fArgs is cleared
        /// after that replay.
        /// </summary>
        private Uri fUri = null;
        private NavigationArgs fArgs = null;
        /// <summary>
        /// Set by BackgroundPickle on failure and checked afterwards by Pickle to show the error
        /// message.
        /// </summary>
        private bool fPickleError = false;
        /// <summary>
        /// Favicon of the current page, reset on every completed document and set only if
        /// downloading the shortcut icon succeeds.
        /// </summary>
        private Image fImage = null;
        /// <summary>
        /// Search terms and colours from the last HighlightHitsCommand, reapplied to each completed
        /// document; an empty array means highlights are only removed.
        /// </summary>
        private HighlightHit[] fHits = new HighlightHit[0];
        /// <summary>
        /// Built in Initialize from the host and attached to each loaded document under the name
        /// navhost.
        /// </summary>
        private DomHost fDomHost = null;
        private IContainer components = null;
        
        #region Construction

        /// <summary>
        /// Wires all browser events before any navigation can start and creates the root NavData
        /// for the main browser, so FindNavData always has a root to search from.
        /// </summary>
        public BrowserPage() {
            InitializeComponent();
            I18N.LocalizeControl(this);

			fBrowser.HostFlags |= HostFlags.No3DBorder
				| HostFlags.No3DOuterBorder;
                
            fBrowser.TitleChanged += new TitleChangedEventHandler(Browser_TitleChanged);
            fBrowser.BeforeNavigate += new Garviria.Win32.BeforeNavigateEventHandler(Browser_BeforeNavigate);
            fBrowser.NavigateComplete += new NavigateCompleteEventHandler(Browser_NavigateComplete);
            fBrowser.StatusTextChanged += new StatusTextChangedEventHandler(Browser_StatusTextChanged);
            fBrowser.NavigateError += new NavigateErrorEventHandler(Browser_NavigateError);
            fBrowser.NewWindow += new NewWindowEventHandler(Browser_NewWindow);
            fBrowser.DocumentComplete += new DocumentCompleteEventHandler(Browser_DocumentComplete);

            fNavData = new NavData(fBrowser, null);
        }

        #endregion

        #region Properties

        public Garviria.Win32.WebBrowser Browser {
            get { return fBrowser; }
        }

        /// <summary>
        /// Falls back to a name taken from the location when the browser reports about:blank as the
        /// title. For example, a path of /docs/My%20Notes.doc is URL-decoded, any invalid path
        /// characters become underscores, and the result is My Notes.doc.
        /// </summary>
        public virtual string Title {
            get {
                if (fTitle == "about:blank") {
                    string file = HttpUtility.UrlDecode(LocationUri.AbsolutePath);
                    foreach (char invalid in Path.GetInvalidPathChars())
                        file = file.Replace(invalid, '_');
                    return Path.GetFileName(file);
                } else
                    return fTitle;
            }
        }

        public virtual Image Image {
            get { return fImage; }
        }

        public virtual Uri LocationUri {
            get {
                if (fNavData != null && fNavData.Browser != null
                    && fNavData.Browser.Frames != null && fNavData.Browser.Frames.Count > 0) {
                    StringBuilder f = new StringBuilder();
                    ComposeFrameFragment(fNavData.Browser, f);
                    string mainUri = fNavData.LocationUri.AbsoluteUri;
                    // Cuts off the existing fragment so the frame list replaces it rather than
                    // being appended to it.
                    mainUri = mainUri.Substring(0, mainUri.Length - fNavData.LocationUri.Fragment.Length);
                    mainUri = mainUri + "#" + f.ToString();
                    return new Uri(mainUri);

                } else if (fNavData != null 
                    && fNavData.LocationUri != null) {
                    return fNavData.LocationUri;

                } else {
                    return fUri;
                }
            }
        }

        /// <summary>
        /// Walks the frame tree depth first and appends each frame's URL-encoded location before
        /// the locations of its own child frames. A frame whose location cannot be read is only
        /// traced, and its children are still visited.
        /// </summary>
        private void ComposeFrameFragment(IWebBrowser browser, StringBuilder s) {
            foreach (IWebBrowser frameBrowser in browser.Frames) {
                if (s.Length > 0) {
                    s.Append('&');
                }
                try {
                    s.Append(HttpUtility.UrlEncode(frameBrowser.LocationUrl));
                } catch (Exception x) {
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                        "Exception in ComposeFrameFragment: {0}", x.ToString()));
                }
                ComposeFrameFragment(frameBrowser, s);
            }
        }


        #endregion

        #region INavTarget

        /// <summary>
        /// DomHost is built from the same host, so both must be in place before the page reports
        /// anything.
        /// </summary>
        public virtual void Initialize(INavHost navHost) {
            fHost = navHost;
            fDomHost = new DomHost(fHost);
        }

        public virtual bool CanNavigateAway() {
            return true;
        }

        // Called by onCourse to start navigation
        public virtual void Navigate(Uri uri, NavigationArgs args) {
            // Branches on args.State. A NavData comes from the BeforeNavigate handler re-routing a
            // frame link through the host and navigates only that frame. A NavState restores a
            // history entry, and anything else is a plain main-browser navigation with post data
            // and headers. Navigating is set first so the BeforeNavigate handler lets our own
            // navigation through instead of re-routing it again.
            try {
                // Recorded even when no handle exists yet, so OnHandleCreated can replay the
                // request.
                fUri = uri;
                fArgs = args;

                if (args.State is NavData) {
                    NavData navData = args.State as NavData;
                    navData.LocationUri = uri;
                    navData.Navigating = true;
                    NavigateTheHardWay(navData.Browser, uri.AbsoluteUri);

                } else {
                    // Without a window handle the browser cannot navigate, so OnHandleCreated
                    // performs this navigation later from fUri and fArgs.
                    if (IsHandleCreated) {
                        if (args.State is NavState) {
                            NavigateToState(fNavData, (NavState)args.State);
                        } else {
                            fNavData.LocationUri = uri;
                            fNavData.Navigating = true;

                            fBrowser.Navigate(uri.AbsoluteUri, BrowserNavigateConstants.Null,
                                string.Empty, args.PostData, args.Headers);
                        }
                    } else {
                        // This method is called from the TabbedBrowser.  Going to that particular tab, when it is
                        // lazily created, will start navigation.
                    }
                }
            } catch(Exception x) { 
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                    "Error in Navigate: {0}", x.ToString()));
            }
        }

        // Internet Explorer has a threading bug wherein it will NullReferenceException in some circumstances
        // when children frames are navigating.  To avoid triggering the bug, navigate children frames
        // through their window location.
        private void NavigateTheHardWay(IWebBrowser browser, string url) {
            // Is it one of our children frames?
            if (browser != fBrowser) {
                // A frame is reached through its parent's document. Each frame window of the
                // parent is matched against the target browser, and only the matching window has
                // its location replaced; if no window matches, nothing navigates.
                IWebBrowser parent = browser.Parent;
                IHTMLDocument2 doc = parent.Document as IHTMLDocument2;
                if (doc != null) {
                    IHTMLFramesCollection2 frames = doc.frames;
                    for (int i = 0, c = frames.length; i < c; i++) {
                        object index = i;
                        IHTMLWindow2 window = frames.item(ref index) as IHTMLWindow2;
                        if (window != null) {
                            if (fBrowser.GetWebBrowser(window) == browser) {
                                // location.replace loads the URL in that frame without adding an
                                // entry to the frame's own session history.
                                window.location.replace(url);
                                break;
                            }
                        }
                    }
                }
            } else {
                // The main browser is navigated directly.
                fBrowser.Navigate(url);
            }
        }

        /// <summary>
        /// Compares by AbsoluteUri. If the browser already shows the saved URL, nothing reloads and
        /// the saved frames are applied to the current frames, but only when the counts agree,
        /// because frames are matched by index. Otherwise the browser navigates and the saved state
        /// is parked in NavState, so the DocumentComplete handler restores the scroll and then
        /// recurses into the new frames.
        /// </summary>
        private void NavigateToState(NavData navData, NavState navState) {
            if (navData.LocationUri != null 
                && string.Compare(navData.LocationUri.AbsoluteUri, navState.LocationUri.AbsoluteUri) == 0) {

                if (navData.Frames.Count == navState.Frames.Count) {
                    for (int i = 0; i < navData.Frames.Count; i++) {
                        NavigateToState(navData.Frames[i], navState.Frames[i]);
                    }
                }
            } else {
                navData.LocationUri = navState.LocationUri;
                navData.Navigating = true;
                navData.NavState = navState;
                NavigateTheHardWay(navData.Browser, navState.LocationUri.AbsoluteUri);
            }
        }

        public virtual void PerformRefresh() {
            fBrowser.Refresh();
        }

        public virtual string Find(string targetName) {
            return null;
        }

        /// <summary>
        /// Returns a NavState tree that the host stores with the history entry and later passes
        /// back as NavigationArgs.State.
        /// </summary>
        public virtual object GetState() {
            return GetState(fNavData);
        }

        /// <summary>
        /// Reads the scroll offsets from the document body. A failed read is retried once, and if
        /// both attempts fail the scroll stays at 0,0. Children are captured recursively in
        /// NavData.Frames order, which NavigateToState relies on when it matches them by index.
        /// </summary>
        private NavState GetState(NavData navData) {
            NavState navState = new NavState(navData.LocationUri);
            for (int tries = 0; tries < 2; tries++) {
                try {
                    IHTMLDocument2 doc = navData.Browser.Document as IHTMLDocument2;
                    if (doc != null) {
                        IHTMLElement2 body = doc.body as IHTMLElement2;
                        if (body != null) {
                            navState.ScrollPos = new Point(body.scrollLeft, body.scrollTop);
                        }
                    }
                } catch (Exception x) {
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                        "BrowserPage.GetState exception: {0}", x.ToString()));

                    // The DOM may be being modified, try again, it'll be done in a bit.
                    continue;
                }
                break;
            }
            foreach (NavData child in navData.Frames) {
                navState.Frames.Add(GetState(child));
            }
            return navState;
        }

        #endregion

        #region INPUT EVENTS

        /// <summary>
        /// Runs when the main browser lands on an about:blank it was not sent to. It steps back in
        /// the host's history if there is any, and otherwise closes the tab.
        /// </summary>
        private void GoBack() {
            if (fHost != null) {
                if (fHost.GetBackTitles().Length > 0) {
                    fHost.Back(0);
                } else {
                    fHost.CloseTarget();
                }
            }
        }

        /// <summary>
        /// Overridable filter; returning false skips all of this page's document-complete handling.
        /// </summary>
        protected virtual bool PreviewDocumentComplete(object sender, DocumentCompleteEventArgs e) {
            return true;
        }

        private void Browser_DocumentComplete(object sender, DocumentCompleteEventArgs e) {
            if (!PreviewDocumentComplete(sender, e)) {
                return;
            }
            // An about:blank in the main browser that was not requested through fNavigatingBlank
            // is treated as an empty page. GoBack is posted with BeginInvoke so it runs after this
            // event returns.
            if (e.WebBrowser == fBrowser && !fNavigatingBlank && e.Url.Equals("about:blank")) {
                BeginInvoke(new VoidDelegate(GoBack));
                return;
            }

            fImage = null;

            // get shortcut icon
            IHTMLDocument2 doc;
            // Finds the first link element whose rel is shortcut icon, compared in lower case, and
            // resolves its href against the document's location.
            if (fBrowser.Document is IHTMLDocument2) {
                doc = fBrowser.Document as IHTMLDocument2;
                if (doc != null) {
                    string icon = null;
                    foreach (IHTMLElement ele in doc.all) {
                        IHTMLLinkElement link = ele as IHTMLLinkElement;
                        if (link != null && link.rel != null) {
                            if (link.rel.ToLower(CultureInfo.InvariantCulture) == "shortcut icon") {
                                icon = link.href;
                                break;
                            }
                        }
                    }
                    if (icon != null) {
                        try {
                            Uri imgUri = new Uri(new Uri(doc.location.href), icon);
                            // Downloaded synchronously on the UI thread. Any failure in building
                            // the URI, downloading or decoding is swallowed, which leaves fImage
                            // null and the host unnotified.
                            byte[] data = new WebClient().DownloadData(imgUri);
                            // The stream stays open for the lifetime of the image, which reads from it.
                            MemoryStream ms = new MemoryStream(data);
                            fImage = Image.FromStream(ms);
                            fHost.ImageChange(fImage);
                        } catch {
                        }
                    }
                }
            }

            // Highlights are reapplied whenever a document completes, including frame documents,
            // although only the main document is searched.
            HighlightHits();

            // Restores a saved state by setting the scroll first and then navigating the child
            // frames to their saved states.
            NavData navData = FindNavData(fNavData, e.WebBrowser);
            if (navData != null && navData.NavState != null) {
                NavState navState = navData.NavState;

                Point sp = navState.ScrollPos;
                doc = navData.Browser.Document as IHTMLDocument2;
                if (doc != null) {
                    IHTMLElement2 body = doc.body as IHTMLElement2;
                    if (body != null) {
                        body.scrollLeft = sp.X;
                        body.scrollTop = sp.Y;
                    }
                }

                // Frames are matched by index, so restoration stops here if the page now has a
                // different number of frames than were saved.
                if (navData.Frames.Count == navState.Frames.Count) {
                    for (int i = 0; i < navData.Frames.Count; i++) {
                        NavigateToState(navData.Frames[i], navState.Frames[i]);
                    }
                }
            } 
        }

        private void Browser_NavigateError(object sender, NavigateErrorEventArgs e) {
            OnNavigateError(this, e);
        }

        // Fired when an html page cannot be loaded.
        public static event NavigateErrorEventHandler NavigateError;
        /// <summary>
        /// One static event serves every page, with the page as sender, so subscribers see load
        /// errors from all tabs.
        /// </summary>
        protected static void OnNavigateError(BrowserPage page, NavigateErrorEventArgs e) {
            if (NavigateError != null) {
                NavigateError(page, e);
            }
        }

        /// <summary>
        /// Static subscribers run first. A window that is not cancelled and that the user asked
        /// for, or any link using the tabbed browser's own schemes, becomes a new host tab through
        /// a posted NavigateHost call, and the browser's own window is cancelled. In every other
        /// case a BrowserPopup owned by this form is shown, and its dispatch object receives the
        /// new window.
        /// </summary>
        private void Browser_NewWindow(object sender, NewWindowEventArgs e) {
            OnNewWindow(this, e);
            Uri uri = new Uri(e.Url);
            if (!e.Cancel && ((e.Flags & NewWindowFlags.UserRequested) == NewWindowFlags.UserRequested
                || uri.Scheme == TabbedBrowser.Scheme || uri.Scheme == TabbedBrowser.TargetScheme)) {
                BeginInvoke(new UriDelegate(NavigateHost), uri, new NavigationArgs("_BLANK"));
                e.Cancel = true;
            } else {
                BrowserPopup popup = new BrowserPopup();
                popup.Owner = this.ParentForm;
                e.IDispatch = popup.GetIDispatch();
                popup.Show();
            }
        }

        // Fired when a new window is opened.
        // Needed so that hosting applications can play with the DispatchObject.
        public static event NewWindowEventHandler NewWindow;
        protected static void OnNewWindow(BrowserPage page, NewWindowEventArgs e) {
            if (NewWindow != null) {
                NewWindow(page, e);
            }
        }

        /// <summary>
        /// Status text is forwarded only once a host is attached.
        /// </summary>
        private void Browser_StatusTextChanged(object sender, StatusTextChangedEventArgs e) {
            if (fHost != null) {
                fHost.StatusTextChange(e.Text);
            }
        }
                
        /// <summary>
        /// Raised after the host has been told the main browser's new location.
        /// </summary>
        public event EventHandler NavigateComplete;
        protected virtual void OnNavigateComplete() {
            if (NavigateComplete != null) {
                NavigateComplete(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Posted from the NavigateComplete handler, so LocationUri, which reads the frame
        /// locations, is computed after the event returns. The host hears the new location before
        /// NavigateComplete subscribers run.
        /// </summary>
        private void HandleNavigateComplete() {
            fHost.LocationUriChange(LocationUri);
            OnNavigateComplete();
        }

        /// <summary>
        /// Overridable filter; returning false skips all of this page's navigate-complete handling.
        /// </summary>
        protected virtual bool PreviewNavigateComplete(object sender, NavigateCompleteEventArgs e) {
            return true;
        }

        /// <summary>
        /// Records the browser's URL in its NavData and clears Navigating, so later navigations
        /// that browser starts itself are routed through the host. Only the main browser reports a
        /// location change. Every new document, frames included, gets fDomHost under the name
        /// navhost, and failures there are only traced. Completions for about:blank and those
        /// arriving before a host is attached are ignored.
        /// </summary>
        private void Browser_NavigateComplete(object sender, NavigateCompleteEventArgs e) {
            if (!PreviewNavigateComplete(sender, e)) {
                return;
            }
            if (e.Url != "about:blank" && fHost != null) {
                NavData navData = FindNavData(fNavData, e.WebBrowser);
                if (navData != null) {
                    navData.LocationUri = new Uri(e.Url);
                    navData.Navigating = false;

                    if (e.WebBrowser == fBrowser) {
                        BeginInvoke(new VoidDelegate(HandleNavigateComplete));
                    }
                }

                try {
                    IHTMLDocument2 doc = e.WebBrowser.Document as IHTMLDocument2;
                    if (doc != null) {
                        Garviria.Win32.WebBrowser.SetNamedObject(doc, "navhost", fDomHost);
                    }
                } catch (Exception x) {
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                            "Exception in Browser_NavigateComplete: {0}", x.ToString()));                    
                }
            }
        }

        /// <summary>
        /// Depth-first search of the NavData tree by browser identity. It returns null for a
        /// browser not yet recorded, such as a frame before its first BeforeNavigate.
        /// </summary>
        private NavData FindNavData(NavData navData, IWebBrowser browser) {
            if (navData.Browser == browser) {
                return navData;
            } else {
                foreach (NavData child in navData.Frames) {
                    NavData found = FindNavData(child, browser);
                    if (found != null) {
                        return found;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Target of BeginInvoke calls, so host navigation happens outside the browser event that
        /// asked for it.
        /// </summary>
        private void NavigateHost(Uri uri, NavigationArgs args) {
            if (fHost != null) {
                fHost.Navigate(uri, args);
            }
        }

        private string StripFragment(string url) {
            Uri uri = new Uri(url);
            if (uri.Fragment.Length > 0) {
                return uri.AbsoluteUri.Substring(0, uri.AbsoluteUri.Length - uri.Fragment.Length);
            } else
                return uri.AbsoluteUri;
        }

        /// <summary>
        /// Overridable filter; returning false lets the navigation through with none of this page's
        /// routing.
        /// </summary>
        protected virtual bool PreviewBeforeNavigate(object sender, Garviria.Win32.BeforeNavigateEventArgs e) {
            return true;
        }

        /// <summary>
        /// This is the central routing step. about:blank and javascript: URLs, and navigations that
        /// change only the fragment, pass straight through. A frame browser not yet known gets a
        /// NavData under its parent's node and is marked navigating, so its first load passes. A
        /// browser that is not navigating at our request has its navigation cancelled and replayed
        /// through the host: the main browser by URL, post data and headers, and a frame with its
        /// NavData as state, so Navigate sends it back to that frame only.
        /// </summary>
        private void Browser_BeforeNavigate(object sender, Garviria.Win32.BeforeNavigateEventArgs e) {
            if (!PreviewBeforeNavigate(sender, e)) {
                return;
            }
            NavData navData = FindNavData(fNavData, e.WebBrowser);

            if (fHost != null && !e.Url.Equals("about:blank") && !e.Url.StartsWith("javascript:")) {
                string url = StripFragment(e.Url);
                string location = StripFragment(e.WebBrowser.LocationUrl);
                // Comparing without fragments means a jump to an anchor on the same page is never
                // intercepted.
                if (url != location) {
                    if (navData == null) {
                        NavData parent = FindNavData(fNavData, e.WebBrowser.Parent);

                        navData = new NavData(e.WebBrowser, parent);
                        navData.LocationUri = new Uri(e.Url);
                        navData.Navigating = true;

                        parent.Frames.Add(navData);
                    }

                    if (!navData.Navigating) {
                        if (navData.Browser == fBrowser) {
                            e.Cancel = true;
                            BeginInvoke(new UriDelegate(NavigateHost), new Uri(e.Url),
                                new NavigationArgs(string.Empty, NavigationFlags.None, null, e.PostData,e.Headers));
                        } else {
                            e.Cancel = true;
                            // There seems to be a bug in IE that causes it to get stuck navigating a frame
                            // if it it navigated internally without going through Navigate.  So, navigate
                            // externally and jump to a specified frame.
                            BeginInvoke(new UriDelegate(NavigateHost), new Uri(e.Url),
                                new NavigationArgs(string.Empty, NavigationFlags.None, navData, e.PostData, e.Headers));
                        }
                    }
                }
            }

            // A navigation that goes ahead replaces the document, so the node's old frame children
            // are dropped; the new document's frames register themselves as they navigate.
            if (navData != null && !e.Cancel) {
                navData.Frames.Clear();
            }

            // Only the main browser's target sets fNavigatingBlank, which the DocumentComplete
            // handler reads.
            if (e.WebBrowser == fBrowser) {
                fNavigatingBlank = e.Url.Equals("about:blank");
            }
        }

        /// <summary>
        /// Kept for Title, which substitutes a name from the location when the text is about:blank.
        /// </summary>
        private void Browser_TitleChanged(object sender, TitleChangedEventArgs e) {
            fTitle = e.Text;
            if (fHost != null) {
                fHost.TitleChange(e.Text);
            }
        }

        /// <summary>
        /// The first navigation goes to about:blank with Navigating set, and BeforeNavigate records
        /// it in fNavigatingBlank so the blank page is not mistaken for one to go back from. After
        /// the base call, a navigation requested before the handle existed is replayed from fUri
        /// and fArgs in the same way Navigate would have done it, and then fArgs is released.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e) {
            fNavData.Navigating = true;
            fBrowser.Navigate("about:blank");

            base.OnHandleCreated(e);

            // If the navigation happened before this control's handles were created
            // the actual navigation will have been deferred to now.
            if (fUri != null && fUri.AbsoluteUri.Length > 0 && fArgs != null) {

                if (fArgs.State is NavState) {
                    NavigateToState(fNavData, (NavState)fArgs.State);

                } else {
                    fNavData.LocationUri = fUri;
                    fNavData.Navigating = true;

                    fBrowser.Navigate(fUri.AbsoluteUri, BrowserNavigateConstants.Null, 
                        string.Empty, fArgs.PostData, fArgs.Headers);
                }
            }
            fArgs = null;
        }

        #endregion

        #region CommandSource Members

        /// <summary>
        /// Archives the page by printing it to the spool monitor's printer. The monitor is first
        /// given the job name, which is the page URI, and the source. The page is then printed, and
        /// WaitForPickle blocks with this form as owner until the monitor finishes.
        /// </summary>
        public void Pickle(bool usePrint, string source) {
            usePrint = true;
            if (usePrint) {
                PrintSpoolMonitor.Pickling = true;
                PrintSpoolMonitor.PickleJobName = LocationUri.AbsoluteUri;
                PrintSpoolMonitor.PickleSource = source;

                try {
                    // For a location ending in .doc, the hosted document's automation object is
                    // reached through late binding, and its application's active printer is set to
                    // the monitor's printer. Any failure is ignored and printing continues.
                    string file = HttpUtility.UrlDecode(LocationUri.AbsolutePath);
                    foreach (char invalid in Path.GetInvalidPathChars())
                        file = file.Replace(invalid, '_');
                    string extension = Path.GetExtension(file);

                    object doc = fBrowser.Document;
                    if (doc != null && extension != null && extension.Length > 0
                        && extension.ToLowerInvariant() == ".doc") {
                        object window = GetProperty(doc, "ActiveWindow");
                        if (window != null) {
                            object app = GetProperty(window, "Application");
                            if (app != null) {
                                SetProperty(app, "ActivePrinter", PrintSpoolMonitor.PrinterName);
                            }
                        }
                    }
                } catch {
                }

                // Strip header and footer from printed page.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\PageSetup", true)) {
                    // The user's Internet Explorer header and footer settings are saved, blanked
                    // for the print, and written back after WaitForPickle returns. If the key
                    // cannot be opened, printing goes ahead with those settings unchanged.
                    string header = string.Empty, footer = string.Empty;
                    if (key != null) {
                        header = key.GetValue("header", string.Empty).ToString();
                        footer = key.GetValue("footer", string.Empty).ToString();
                        key.SetValue("header", "");
                        key.SetValue("footer", "");
                    }

                    // HTML documents print without a dialog, while other hosted documents use
                    // their default print behaviour.
                    if (fBrowser.Document is IHTMLDocument2) {
                        fBrowser.Execute(Garviria.Win32.Command.Print, ExecuteOption.DontPromptUser);
                    } else {
                        fBrowser.Execute(Garviria.Win32.Command.Print, ExecuteOption.DoDefault);
                    }
                    PrintSpoolMonitor.WaitForPickle(this.ParentForm);

                    if (key != null) {
                        key.SetValue("header", header);
                        key.SetValue("footer", footer);
                    }
                }
            } else {
                fPickleError = false;
                PrintSpoolMonitor.WaitForPickle(this.ParentForm, 
                    new DoWorkEventHandler(BackgroundPickle), source);
                if (fPickleError) { 
                    MessageBox.Show(this, string.Format(CultureInfo.CurrentCulture, 
                        Properties.Resources.PickleErrorText, Title), Resources.PickleErrorCaption,
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

        /// <summary>
        /// Runs as the DoWork handler passed to WaitForPickle; its argument is the wait window,
        /// whose Tag carries the source. The document is saved to a new temporary file, and that
        /// file's path goes to OnPickleCompleted. On any failure fPickleError is set and the window
        /// is marked closed, and in both cases the finished text is shown and the window is
        /// released.
        /// </summary>
        private void BackgroundPickle(object sender, DoWorkEventArgs e) {
            PickleWaitWindow window = e.Argument as PickleWaitWindow;
            window.StatusText = PrintSpoolMonitor.sPickleWaitingText;
            string source = window.Tag == null ? string.Empty : window.Tag.ToString();
            try {
                Garviria.OnCourse.Ink.Document document = GetDocument();
                document.Source = source;

                string file = Path.GetTempFileName();
                using (Stream stream = File.OpenWrite(file)) {
                    document.Save(stream);
                }

                PrintSpoolMonitor.OnPickleCompleted(Title, file, source);
            } catch (Exception) {
                fPickleError = true;
                window.Closed = true;
            }
            window.StatusText = PrintSpoolMonitor.sPickleFinishedText;
            window.SetDone();
        }

        /// <summary>
        /// Builds a single blank-stationery page sized to the whole scrollable body, not just the
        /// visible part. It returns null when there is no HTML document or no body.
        /// </summary>
        private Garviria.OnCourse.Ink.Document GetDocument() {
            WebPartsBuilder builder = new WebPartsBuilder();
 
            string source = fBrowser.LocationUrl;

            IHTMLDocument2 idoc = fBrowser.Document as IHTMLDocument2;
            if (idoc == null) {
                return null;
            }
            IHTMLElement2 body = idoc.body as IHTMLElement2;
            if (body == null) {
                return null;
            }
            Size size = new Size(body.scrollWidth, body.scrollHeight);
            using (Graphics g = fBrowser.CreateGraphics()) {
                // Converts pixels to hundredths of a millimetre, at 2540 per inch divided by the
                // screen DPI. A body 960 pixels wide at 96 DPI gives 960 * 2540 / 96 = 25400,
                // which is 254 mm. Multiplying before dividing keeps integer precision.
                size.Width  = size.Width  * 2540 / (int)g.DpiX;
                size.Height = size.Height * 2540 / (int)g.DpiY;
            }
            builder.Size = size;

            Garviria.OnCourse.Ink.Document document = new Garviria.OnCourse.Ink.Document();

            Page page = new Page(document, Stationery.CreateStockStationery(
                StationeryStockType.Blank));
            page.WebParts = builder.ToWebParts();
            page.UpdateSize();

            document.Pages.Add(page);

            return document;
        }


        /// <summary>
        /// GetProperty and SetProperty give late-bound property access to automation objects whose
        /// types are only known at run time, converting arguments with the invariant culture.
        /// </summary>
        private static object GetProperty(object item, string name) {
            return item.GetType().InvokeMember(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty,
                null, item, null, CultureInfo.InvariantCulture);
        }

        private static object SetProperty(object item, string name, object value) {
            return item.GetType().InvokeMember(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty,
                null, item, new object[] { value }, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// PrintCommand always shows the print dialog, unlike pickling. A pickle without a source
        /// defaults to the page's path when the page comes from the application's default web
        /// server on the same host and port, and to the full URI otherwise; for example, a page at
        /// /notes/a.htm on that server gets /notes/a.htm.
        /// </summary>
        public void ExecuteCommand(Command command) {
            if (command is PrintCommand) {
                fBrowser.Execute(Garviria.Win32.Command.Print, ExecuteOption.PromptUser);

            } else if (command is PickleCommand) {
                PickleCommand pickle = command as PickleCommand;
                string source = pickle.Source;
                if (source == null || source.Length == 0) {
                    if (LocationUri.Host == WebServer.DefaultWebServer.Address.ToString()
                        && LocationUri.Port == WebServer.DefaultWebServer.Port) {
                        source = LocationUri.AbsolutePath;
                    } else {
                        source = LocationUri.AbsoluteUri;
                    }
                }
                Pickle(pickle.UsePrinter, source);

            } else if (command is HighlightHitsCommand) {
                HighlightHitsCommand hcmd = command as HighlightHitsCommand;
                // Stores the hits so that later documents are highlighted too, then applies them
                // right away.
                fHits = hcmd.Hits;
                HighlightHits();
            }
        }

        /// <summary>
        /// Printing and printer pickles are enabled only when the browser reports the print command
        /// as enabled, and highlighting needs an HTML document with a body. For a non-printer
        /// pickle, the status query also fills in a missing Source by the same rule as
        /// ExecuteCommand, so the command carries it afterwards.
        /// </summary>
        public bool GetCommandStatus(Command command) {
            if (command is PrintCommand) {
                CommandStatus status = fBrowser.QueryCommandStatus(Garviria.Win32.Command.Print);
                return (status & CommandStatus.Enabled) == CommandStatus.Enabled;

            } else if (command is HighlightHitsCommand) {
                IHTMLDocument2 idoc = fBrowser.Document as IHTMLDocument2;
                if (idoc != null) {
                    IHTMLElement2 body = idoc.body as IHTMLElement2;
                    if (body != null) {
                        return true;
                    }
                }
                return false;

            } else if (command is PickleCommand) {
                PickleCommand pickle = command as PickleCommand;
                if (pickle.UsePrinter) {
                    CommandStatus status = fBrowser.QueryCommandStatus(Garviria.Win32.Command.Print);
                    return (status & CommandStatus.Enabled) == CommandStatus.Enabled;
                } else {
                    if (pickle.Source == null || pickle.Source.Length == 0) {
                        if (LocationUri.Host == WebServer.DefaultWebServer.Address.ToString()
                            && LocationUri.Port == WebServer.DefaultWebServer.Port) {
                            pickle.Source = LocationUri.AbsolutePath;
                        } else {
                            pickle.Source = LocationUri.AbsoluteUri;
                        }
                    }
                    return true;
                }
                
            } else {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Only the main document is searched. Existing highlight spans are always removed first,
        /// so repeated runs never nest them, and the node budget starts over for the highlight
        /// pass.
        /// </summary>
        private void HighlightHits() {
            IHTMLDocument2 idoc = fBrowser.Document as IHTMLDocument2;
            if (idoc != null) {
                IHTMLDOMNode body = idoc.body as IHTMLDOMNode;
                if (body != null) {
                    IHTMLDOMChildrenCollection children = body.childNodes as IHTMLDOMChildrenCollection;
                    if (children != null && children.length > 0) {
                        int count = 0;
                        UnhighlightNodes(children, ref count);
                        if (fHits.Length > 0) {
                            count = 0;
                            HighlightNodes(children, ref count);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A depth-first walk that shares one counter with its recursion; once more than
        /// MAX_HIGHLIGHT_NODES nodes have been visited, it stops. Each onc-hilite span is replaced
        /// by its first text child, which receives the joined text of all the span's text children.
        /// A span with no text children is simply removed.
        /// </summary>
        private void UnhighlightNodes(IHTMLDOMChildrenCollection elements, ref int count) {
            for (int i = 0; i < elements.length; i++) {
                if (count > MAX_HIGHLIGHT_NODES) {
                    return;
                }
                count++;
                IHTMLDOMNode node = elements.item(i) as IHTMLDOMNode;
                IHTMLDocument2 document = (node as IHTMLDOMNode2).ownerDocument as IHTMLDocument2;
                IHTMLDOMChildrenCollection children = node.childNodes as IHTMLDOMChildrenCollection;
                if (node != null && node.nodeType == NodeTypeConstant.ELEMENT_NODE
                    && node.nodeName == "SPAN" 
                    && (node as IHTMLElement).className == "onc-hilite") {
                    IHTMLDOMTextNode first = null;
                    string data = string.Empty;
                    for (int j = 0; j < children.length; j++) {
                        IHTMLDOMTextNode text = children.item(j) as IHTMLDOMTextNode;
                        if (text != null) {
                            if (first == null) {
                                first = text;
                            }
                            data += text.data;
                        }
                    }
                    if (first != null) {
                        first.data = data;
                        // Replacing the span with its own child moves that child up a level, so
                        // the text remains split into the neighbouring text nodes created when it
                        // was highlighted.
                        node.parentNode.replaceChild(first as IHTMLDOMNode, node);
                    } else {
                        node.parentNode.removeChild(node);
                    }
                } else if (node.nodeType == NodeTypeConstant.ELEMENT_NODE) {
                    if (children != null && children.length > 0) {
                        UnhighlightNodes(children, ref count);
                    }
                }
            }
        }

        /// <summary>
        /// The same counted depth-first walk. In each non-empty text node, the parser's terms are
        /// compared with the normalized hit terms, and only the first match is wrapped. The node is
        /// split at the term's start and end, and the middle piece is moved into a span with the
        /// hit's colour and the onc-hilite class that UnhighlightNodes looks for.
        /// </summary>
        private void HighlightNodes(IHTMLDOMChildrenCollection elements, ref int count) {
            for (int i = 0; i < elements.length; i++) {
                if (count > MAX_HIGHLIGHT_NODES) {
                    return;
                }
                count++;
                IHTMLDOMNode node = elements.item(i) as IHTMLDOMNode;
                IHTMLDocument2 document = (node as IHTMLDOMNode2).ownerDocument as IHTMLDocument2;
                if (node != null) {
                    IHTMLDOMChildrenCollection children = node.childNodes as IHTMLDOMChildrenCollection;
                    if (node.nodeType == NodeTypeConstant.TEXT_NODE
                        && node.nodeValue != null && node.nodeValue.ToString().Length > 0) {
                        IHTMLDOMTextNode text = node as IHTMLDOMTextNode;
                        string data = node.nodeValue.ToString();
                        TextTermParser parser = new TextTermParser(data);
                        parser.Reset();
                        bool done = false;
                        while (!done && parser.MoveNext()) {
                            foreach (HighlightHit hit in fHits) {
                                if (TermParser.Normalize(hit.Term) == parser.Term) {
                                    done = true;
                                    // If the parser reports index 2 and length 2 in abcdef, text
                                    // keeps ab, node2 holds cd and node3 holds ef.
                                    IHTMLDOMTextNode node2 = text.splitText(parser.TermIndex) as IHTMLDOMTextNode;
                                    IHTMLDOMNode node3 = node2.splitText(parser.TermLength);

                                    IHTMLDOMNode span = document.createElement("SPAN") as IHTMLDOMNode;
                                    node.parentNode.replaceChild(span, node2 as IHTMLDOMNode);
                                    (span as IHTMLElement).style.backgroundColor =
                                        ColorTranslator.ToHtml(hit.Color);
                                    (span as IHTMLElement).className = "onc-hilite";
                                    span.appendChild(node2 as IHTMLDOMNode);
                                    // The collection now holds the text, the span and the
                                    // remainder. Skipping the span means the loop's next step
                                    // examines the remainder, so further terms in the same
                                    // original text are found there.
                                    i++;
                                    break;
                                }
                            }
                        }
                    } else if (node.nodeType == NodeTypeConstant.ELEMENT_NODE) {
                        if (children != null && children.length > 0) {
                            HighlightNodes(children, ref count);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the designer components are disposed here; the browser is a child control and is
        /// disposed by the base class along with the rest of the control collection.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: creates the browser with image, video and background sound downloads
        /// enabled and UserMode on, and applies its layout from resources.
        /// </summary>
        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(BrowserPage));
            fBrowser = new Garviria.Win32.WebBrowser();
            SuspendLayout();
            // 
            // fBrowser
            // 
            resources.ApplyResources(fBrowser, "fBrowser");
            fBrowser.DownloadControl = DownloadControl.Images
|DownloadControl.Videos
|DownloadControl.BackgroundSounds;
            fBrowser.Name = "fBrowser";
            fBrowser.UserMode = true;
            // 
            // BrowserPage
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(fBrowser);
            Name = "BrowserPage";
            ResumeLayout(false);
        }

        #region Helper Types

        /// <summary>
        /// UriDelegate and VoidDelegate are used with BeginInvoke to put off host calls until the
        /// current browser event has returned.
        /// </summary>
        delegate void UriDelegate(Uri uri, NavigationArgs args);
        delegate void VoidDelegate();

        #endregion
    }
}
