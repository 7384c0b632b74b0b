/*
 * Shows search results as generated HTML in an embedded browser and serves as a navigation target
 * for the host. Navigate either takes back a searcher and scroll offset saved by GetState, or
 * starts a new Searcher from the URI's query and context parameters. In both cases it then writes
 * the whole page with RenderHits. Searcher events are moved to the UI thread, where hits found
 * since the last render replace the element with id Tail. Clicked links and form searches go back
 * through the host. Initialize must run before Navigate, which reports the title through the host.
 */
using System;
using System.Drawing.Design;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;
using System.ComponentModel;
using System.ComponentModel.Design;
using Garviria.Win32;
using System.Runtime.InteropServices;
using Garviria.OnCourse.Web;
using System.Collections.Specialized;
using System.Web;
using Garviria.OnCourse.Properties;

namespace Garviria.OnCourse
{
    /// <summary>
    /// ComVisible so the browser can expose this object to page script as window.external, which is
    /// how the page's Search function reaches PerformSearch.
    /// </summary>
    [ComVisible(true)]
    public class SearchPage : UserControl, INavTarget
    {
        #region HTML Definitions
        /// <summary>
        /// Inlined into the head of every page RenderHits builds.
        /// </summary>
        const string Style = @"<style><!--
body,td,div,.p,a{font-family:arial,sans-serif;font-size:10pt }
div,td{color:#000}
.f{color:#6f6f6f}
.flc,.fl:link{color:#77c}
a:link,.w,a.w:link,.w a:link{color:#00c}
a:visited,.fl:visited{color:#551a8b}
a:active,.fl:active{color:#f00}
.t a:link,.t a:active,.t a:visited,.t{color:#000}
.t{background-color:#e5ecf9}
.k{background-color:#36c}
.h{color:#36c}
.i,.i:link{color:#a90a08}
.a,.a:link{color:#008000}
.z{display:none}
div.n{margin-top:1ex}
.n a{font-size:10pt;color:#000}
.n .i{font-size:10pt;font-weight:bold}
.q:visited,.q:link,.q:active,.q{color:#00c;}
.b a{font-size:12pt;color:#00c;font-weight:bold}
.ch{cursor:pointer;cursor:hand}
.sem{display:inline;margin:0;font-size:100%;font-weight:inherit}
.e{margin-top:.75em;margin-bottom:.75em}
.g{margin-top:1em;margin-bottom:1em}
.sm{display:block;margin-top:0px;margin-bottom:0px;margin-left:40px}
-->
</style>";

        /// <summary>
        /// Markup for one hit as filled by RenderHit: {0} result URL, {1} title, {2} the result's
        /// Kwic text, {3} its context, {4} the concatenated links.
        /// </summary>
        const string Template = @"<p class=g><a class=l href=""{0}"">{1}</a><table cellpadding=0 cellspacing=0 border=0><tr><td class=j><font size=-1>{2}<br><font size-1 color=#008000>{3}</font>{4}</td></tr></table></p>";

        /// <summary>
        /// One extra link appended after a hit for each DocumentLink: {0} URL, {1} title, with a
        /// leading dash between consecutive links.
        /// </summary>
        const string LinkTemplate = " - <a href=\"{0}\" style='size:1;color:#77c'>{1}</a>";

        /// <summary>
        /// Placed after the hits while a search runs; its id Tail is what the progress handlers
        /// look up and replace. Resources.SearchingTail goes in verbatim, so any {0} it holds is
        /// filled later by AppendFormat with the rendered hit count.
        /// </summary>
        private string fSearchingTail = string.Format(CultureInfo.InvariantCulture, @"<p id=""Tail"" class=g>{0}</p>", Resources.SearchingTail);
        /// <summary>
        /// Ending text for a finished search; it carries no id, so once it replaces the tail no
        /// later incremental update finds an element to replace.
        /// </summary>
        private string fSearchedTail = string.Format(CultureInfo.InvariantCulture, @"<p class=g>{0}</p>", Resources.SearchedTail);
        #endregion

        private INavHost fNavHost;
        /// <summary>
        /// URI of the current navigation, returned as the location.
        /// </summary>
        private System.Uri fUri;
        private Searcher fSearcher;
        /// <summary>
        /// How many of the searcher's hits are already in the page; incremental updates render only
        /// indexes from this value up to the current count.
        /// </summary>
        private int fRenderedHits;
        /// <summary>
        /// When the current search began or resumed; progress is not drawn into the page until 500
        /// ms after this.
        /// </summary>
        private System.DateTime fStartTime;
        private Garviria.Win32.WebBrowser fWebBrowser;
        private SearchToolStrip fSearchStrip;
        /// <summary>
        /// Scroll offset to apply once the next navigation completes; Point.Empty means there is
        /// nothing to restore.
        /// </summary>
        private Point fScrollState = Point.Empty;
        /// <summary>
        /// Context parameter of the current URI, null when the URI has none; it is kept so searches
        /// started from this page stay in the same context.
        /// </summary>
        private string fContext = string.Empty;
        private IContainer components = null;

        #region State stuff
        /// <summary>
        /// Returned by GetState; when Navigate receives one in its args it takes back this searcher
        /// and scroll offset instead of starting a new search.
        /// </summary>
        private class SearchState
        {
            public Searcher Searcher;
            public Point Scroll;

            public SearchState(Searcher searcher, Point scroll)
            {
                Searcher = searcher;
                Scroll = scroll;
            }
        }
        #endregion

        #region Ctor & Dtor
        public SearchPage()
        {
            InitializeComponent();
            I18N.LocalizeControl(this);

            fWebBrowser.HostFlags |= HostFlags.NoCustomDialogs | HostFlags.Flat;
            fWebBrowser.NavigateComplete += new NavigateCompleteEventHandler(WebBrowser_NavigateComplete);
            // Exposes this control to page script as window.external; Navigate assigns it again
            // after every render.
            fWebBrowser.External = this;
        }

        /// <summary>
        /// Suspends the current search and detaches both handlers so a searcher that keeps running
        /// no longer calls into this page. Navigate repeats the same steps when it drops a
        /// searcher.
        /// </summary>
        protected void Disposer()
        {
            if (fSearcher != null)
            {
                fSearcher.SuspendSearch();
                fSearcher.SearchProgress -= new SearchProgressEventHandler(Searcher_SearchProgress);
                fSearcher.Searched -= new EventHandler(Searcher_Searched);
                fSearcher = null;
            }
        }
        #endregion

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // ShowSearchPageToolbar is a static setting, so it applies to every search page as it
            // loads.
            if (!Searcher.ShowSearchPageToolbar)
            {
                fSearchStrip.Visible = false;
            }
        }

        private void WebBrowser_NavigateComplete(object sender, NavigateCompleteEventArgs e)
        {
            // Runs after the page written by Navigate has loaded, so the body exists to take the
            // saved offset. Only this page's own browser counts, and only when an offset was
            // saved.
            if (object.ReferenceEquals(e.WebBrowser, fWebBrowser) && !fScrollState.IsEmpty)
            {
                mshtml.IHTMLDocument2 doc = (fWebBrowser.Document as mshtml.IHTMLDocument2);
                if (doc != null)
                {
                    mshtml.IHTMLElement2 body = doc.body as mshtml.IHTMLElement2;
                    if (body != null)
                    {
                        body.scrollLeft = fScrollState.X;
                        body.scrollTop = fScrollState.Y;
                    }
                }
            }
        }

        /// <summary>
        /// Example: a query of "tax context:abc" gives Resources.Search followed by " - tax"; with
        /// no searcher or an empty query the title is Resources.Search alone.
        /// </summary>
        public string Title
        {
            get
            {
                string title = Resources.Search;

                if (fSearcher != null && !string.IsNullOrEmpty(fSearcher.Query))
                {
                    title += " - " + GetDisplayQueryString();
                }

                return title;
            }
        }
        /// <summary>
        /// Removes every space-separated token that starts with context: from the searcher's query.
        /// Replace removes each such token wherever it appears, and Trim only clears the ends, so
        /// "a context:x b" becomes "a  b" with two inner spaces. With no searcher the result is
        /// empty.
        /// </summary>
        private string GetDisplayQueryString()
        {
            string query = fSearcher != null ? fSearcher.Query : string.Empty;
            const string contextPrefix = "context:";
            string[] tokens = query.Split(' ');
            foreach (string token in tokens)
            {
                if (token.StartsWith(contextPrefix))
                {
                    query = query.Replace(token, "");
                }
            }
            query = query.Trim();
            return query;
        }

        #region INavTarget Members
        Image INavTarget.Image
        {
            get
            {
                return Resources.view;
            }
        }

        System.Uri INavTarget.LocationUri
        {
            get
            {
                return fUri;
            }
        }

        void INavTarget.Initialize(INavHost navHost)
        {
            fNavHost = navHost;
            fSearchStrip.NavHost = navHost;
        }

        bool INavTarget.CanNavigateAway()
        {
            return true;
        }

        /// <summary>
        /// Either path ends by writing a complete page at once, so a new search shows its form and
        /// searching tail straight away and hits arrive later through the progress handlers.
        /// </summary>
        void INavTarget.Navigate(System.Uri uri, NavigationArgs args)
        {
            fUri = uri;
            // ParseQueryString decodes the values, so fContext holds the plain context text.
            NameValueCollection nvc = HttpUtility.ParseQueryString(uri.Query);
            fContext = nvc["context"];

            // The old searcher is suspended and unhooked before another takes over; any of its
            // events already queued fail the sender check in the handlers.
            if (fSearcher != null)
            {
                fSearcher.SuspendSearch();
                fSearcher.SearchProgress -= new SearchProgressEventHandler(Searcher_SearchProgress);
                fSearcher.Searched -= new EventHandler(Searcher_Searched);
                fSearcher = null;
            }

            if (args.State is SearchState)
            {
                SearchState state = (SearchState)args.State;
                fScrollState = state.Scroll;
                fSearcher = state.Searcher;
                if (fSearcher != null)
                {
                    // The combo box shows the query without its context: token.
                    fSearchStrip.ComboBox.Text = GetDisplayQueryString();
                    fSearcher.SearchProgress += new SearchProgressEventHandler(Searcher_SearchProgress);
                    fSearcher.Searched += new EventHandler(Searcher_Searched);
                    // Hits found so far are rendered before the search resumes, so fRenderedHits
                    // matches the page before new progress arrives.
                    fWebBrowser.Immediate(RenderHits());
                    fSearcher.ResumeSearch();
                    // Restarting the clock holds back page updates for 500 ms after resuming, just
                    // as for a new search.
                    fStartTime = DateTime.Now;
                }
                else
                {
                    // Saved state without a searcher renders only the search form.
                    fWebBrowser.Immediate(RenderHits());
                }
            }
            else
            {
                string query = nvc["query"];
                if (query != null && query.Length > 0)
                {
                    fSearchStrip.ComboBox.Text = query;

                    if (!string.IsNullOrEmpty(fContext))
                    {
                        // The context travels inside the query as a context: token. UrlEncode
                        // turns spaces into '+', so a context of "my docs" becomes the single
                        // token "context:my+docs" and is not split by GetDisplayQueryString.
                        query += string.Format(CultureInfo.InvariantCulture, " context:{0}", HttpUtility.UrlEncode(fContext));
                    }

                    // The searcher reports through BeginInvoke, which needs this page's handle: a
                    // short search can end before the tab shows the page.
                    CreateControl();
                    fSearcher = new Searcher();
                    fSearcher.SearchProgress += new SearchProgressEventHandler(Searcher_SearchProgress);
                    fSearcher.Searched += new EventHandler(Searcher_Searched);
                    // The search starts before the page is rendered, so RenderHits already
                    // includes any hits and completion state available at that moment.
                    fSearcher.BeginSearch(query);
                    fWebBrowser.Immediate(RenderHits());
                    fStartTime = DateTime.Now;
                }
                else
                {
                    // Without a query the page shows only the empty search form.
                    string html = RenderHits();
                    fWebBrowser.Immediate(html);
                }
            }

            // Assigned again after every render.
            fWebBrowser.External = this;
            // The title is sent only after fSearcher is set, so it includes the new query.
            fNavHost.TitleChange(Title);
        }

        /// <summary>
        /// Can be raised off the UI thread, so the work is queued with BeginInvoke. Without a
        /// window handle, or after disposal, the event is dropped, because BeginInvoke needs a
        /// handle.
        /// </summary>
        private void Searcher_SearchProgress(object sender, SearchProgressEventArgs e)
        {
            if (this.IsHandleCreated && !this.IsDisposed)
            {
                this.BeginInvoke(new SearchProgressEventHandler(This_SearchProgress), new object[] { sender, e });
            }
        }

        private void This_SearchProgress(object sender, SearchProgressEventArgs e)
        {
            // Events from a searcher that Navigate has since replaced are ignored by this identity
            // check.
            if (object.ReferenceEquals(sender, fSearcher))
            {
                fNavHost.StatusTextChange(Resources.Searching + " " + e.What);

                if (fSearcher != null)
                {
                    TimeSpan uptime = DateTime.Now - fStartTime;
                    // For the first 500 ms the page is left alone; if the search ends within that
                    // time, This_Searched redraws the whole page, so those hits are still shown.
                    if (uptime.TotalMilliseconds > 500)
                    {
                        int count = fSearcher.Count;
                        // Example: with 3 hits rendered and 7 found, hits 3 to 6 are rendered,
                        // fRenderedHits becomes 7, and the old tail is replaced by those hits plus
                        // a new tail with id Tail, ready for the next update.
                        if (fRenderedHits < count)
                        {
                            mshtml.IHTMLDocument3 doc = fWebBrowser.Document as mshtml.IHTMLDocument3;
                            if (doc != null)
                            {                                
                                // If the page has no Tail, this update is skipped and
                                // fRenderedHits stays unchanged, so those hits are picked up by a
                                // later update.
                                mshtml.IHTMLElement el = doc.getElementById("Tail");
                                if (el != null)
                                {
                                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                                    for (int i = fRenderedHits; i < count; i++)
                                    {
                                        sb.Append(RenderHit(fSearcher[i]));
                                    }
                                    
                                    fRenderedHits = count;
                                    sb.AppendFormat(fSearchingTail, fRenderedHits);
                                    el.outerHTML = sb.ToString();    
                                }
                                                            
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same marshalling rule as Searcher_SearchProgress: dropped without a handle or after
        /// disposal.
        /// </summary>
        private void Searcher_Searched(object sender, System.EventArgs e)
        {
            if (this.IsHandleCreated && !this.IsDisposed)
            {
                this.BeginInvoke(new EventHandler(This_Searched), new object[] { sender, e });
            }
        }

        /// <summary>
        /// After 500 ms the remaining hits are spliced in before the finished tail, which carries
        /// no id. Within 500 ms the whole page is rendered again instead; because the searcher has
        /// finished, RenderHits then writes the finished tail.
        /// </summary>
        private void This_Searched(object sender, System.EventArgs e)
        {
            if (object.ReferenceEquals(sender, fSearcher))
            {
                if (fSearcher != null)
                {
                    TimeSpan uptime = DateTime.Now - fStartTime;
                    if (uptime.TotalMilliseconds > 500)
                    {
                        int count = fSearcher.Count;
                        mshtml.IHTMLDocument3 doc = fWebBrowser.Document as mshtml.IHTMLDocument3;
                        if (doc != null)
                        {
                            mshtml.IHTMLElement el = doc.getElementById("Tail");
                            if (el != null)
                            {
                                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                                for (int i = fRenderedHits; i < count; i++)
                                {
                                    sb.Append(RenderHit(fSearcher[i]));
                                }
                                
                                fRenderedHits = count;
                                sb.AppendFormat(fSearchedTail, fRenderedHits);
                                el.outerHTML = sb.ToString();     
                            }
                        }
                    }
                    else
                    {
                        // RenderHits also sets fRenderedHits, so the status below reports the full
                        // count in this case too.
                        fWebBrowser.Immediate(RenderHits());
                    }
                    // Resources.SearchComplete is formatted with the number of hits now in the
                    // page.
                    fNavHost.StatusTextChange(string.Format(CultureInfo.CurrentCulture, Resources.SearchComplete, fRenderedHits));
                }
            }
        }

        void INavTarget.PerformRefresh()
        {
        }

        string INavTarget.Find(string targetName)
        {
            return null;
        }

        /// <summary>
        /// Captures the current searcher, which stays subscribed, and the body's scroll offset.
        /// Navigate later takes back that searcher, and NavigateComplete reapplies the offset.
        /// Without a loaded document the offset stays Point.Empty, so nothing is restored.
        /// </summary>
        object INavTarget.GetState()
        {
            Point scroll = Point.Empty;
            mshtml.IHTMLDocument2 doc = fWebBrowser.Document as mshtml.IHTMLDocument2;
            if (doc != null)
            {
                mshtml.IHTMLElement2 body = doc.body as mshtml.IHTMLElement2;
                if (body != null)
                {
                    scroll = new Point(body.scrollLeft, body.scrollTop);
                }
            }
            return new SearchState(fSearcher, scroll);
        }
        #endregion

        private delegate void NavigateDelegate(string url);

        /// <summary>
        /// Hands a URL from the page to the host, which decides what shows it.
        /// </summary>
        private void Navigate(string url)
        {
            fNavHost.Navigate(new Uri(url), NavigationArgs.Empty);
        }

        /// <summary>
        /// Every navigation the browser starts, except about:blank, is cancelled here and sent to
        /// the host after this handler returns. Clicked result links therefore become host
        /// navigations instead of loading inside this page.
        /// </summary>
        private void WebBrowser_BeforeNavigate(object sender, Garviria.Win32.BeforeNavigateEventArgs e)
        {
            if (e.Url != "about:blank")
            {
                this.BeginInvoke(new NavigateDelegate(Navigate), new object[] { e.Url });
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Builds the full page: style, form script, the form with the current query, then every
        /// hit found so far and a tail chosen by whether the search has finished. It sets
        /// fRenderedHits to the number of hits written, and the incremental handlers start from
        /// that index.
        /// </summary>
        private string RenderHits()
        {
            // Sets the thread culture before the localized resources below are read.
            I18N.SetThreadCulture();

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("<html>");
            sb.Append("<head>");
            sb.Append(Style);
            sb.Append(@"<script type=""text/javascript"">");
            sb.Append(@"function Search() {");
            // Empty queries are never sent; a non-empty one reaches PerformSearch through
            // window.external.
            sb.Append(@"if(searchform.Query.value.length > 0){");
            sb.Append(@"window.external.PerformSearch(searchform.Query.value); ");
            sb.Append(@"} }");
            sb.Append(@"function QueryKeyPress(event) {");
            // Key code 13 is Enter, so pressing Enter in the query box runs the search.
            sb.Append("if(event.keyCode == 13) {");
            sb.Append("Search();");            
            sb.Append("} }");
            sb.Append(@"</script>");
            sb.Append("</head>");
            sb.Append(@"<body bgcolor=#ffffff>");
            // onsubmit returns false, so Enter never submits the form as a browser navigation.
            sb.Append("<form id='searchform' name='searchform' onsubmit='return false;'>");
            sb.Append("<table><tr>");

            if (Searcher.SearchImage != null)
            {
                // The image is requested from the local web server's default endpoint under
                // /OnCourse/SearchImage.
                sb.Append(string.Format(CultureInfo.InvariantCulture, @"<td rowspan=2><img src=""http://{0}/OnCourse/SearchImage"" /></td>", WebServer.DefaultWebServer.LocalEndPoint));
            }

            sb.Append("<td><font color=#224499><b>");
            if (string.IsNullOrEmpty(fContext))
            {
                sb.Append(HttpUtility.HtmlEncode(Resources.SearchFor));
            }
            else
            {
                string context = fContext;
                // Only the part before the first '|' is shown: a context of "Docs|x" is displayed
                // as "Docs", while fContext keeps the whole value for new searches.
                if (context.IndexOf('|') >= 0)
                {
                    context = context.Substring(0, context.IndexOf('|'));
                }
                sb.Append(string.Format(CultureInfo.CurrentCulture, Resources.SearchingContext, HttpUtility.HtmlEncode(context)));
            }
            sb.Append("</b></font></td></tr>");
            sb.Append("<tr><td>");
            // The box shows the query without its context: token, attribute-encoded so quotes in
            // it cannot end the value.
            sb.Append(string.Format(CultureInfo.InvariantCulture, @"<input name='Query' id='Query' size='50' value='{0}' onKeyPress='QueryKeyPress(event)'/>", HttpUtility.HtmlAttributeEncode(GetDisplayQueryString())));
            sb.Append(string.Format(CultureInfo.InvariantCulture, @"&nbsp;<input name='PerformSearch' type='button' id='Submit1' onClick='Search()' value='{0}' />", Resources.Search));
            sb.Append("</td></tr></table>");

            sb.Append("</form>");
            // Focuses and selects the query so typing replaces it at once.
            sb.Append(@"<script language=""Javascript""> document.searchform.Query.focus(); document.searchform.Query.select(); </script>");
            sb.Append("<hr width=100%>");

            if (fSearcher != null)
            {
                bool complete = fSearcher.IsCompleted;

                int count = fSearcher.Count;
                for (int i = 0; i < count; i++)
                {
                    sb.Append(RenderHit(fSearcher[i]));
                }
                fRenderedHits = count;

                if (!complete)
                {
                    sb.AppendFormat(fSearchingTail, fRenderedHits);
                }
                else
                {
                    sb.AppendFormat(fSearchedTail, fRenderedHits);
                }
            }
            sb.Append("</body>");
            sb.Append("</html>");

            return sb.ToString();
        }

        /// <summary>
        /// Fills Template for one result. URL, title, context and link texts are encoded, while
        /// Kwic is inserted as given, so markup in it renders. Links are added only when the array
        /// exists and is non-empty.
        /// </summary>
        private string RenderHit(SearchResult result)
        {
            string links = string.Empty;

            if (result.Fields.Links != null && result.Fields.Links.Length > 0)
            {
                foreach (DocumentLink link in result.Fields.Links)
                {
                    links += string.Format(CultureInfo.InvariantCulture, LinkTemplate, HttpUtility.HtmlAttributeEncode(link.Url), HttpUtility.HtmlEncode(link.Title));
                }
            }

            return string.Format(CultureInfo.InvariantCulture, Template, HttpUtility.HtmlAttributeEncode(result.Fields.Url), HttpUtility.HtmlEncode(result.Fields.Title), result.Kwic, HttpUtility.HtmlEncode(result.Fields.Context), links);
        }

        /// <summary>
        /// Queues itself on the UI thread when raised elsewhere. Browser status text reaches the
        /// host only when no search is running, so it does not overwrite the searching progress
        /// text.
        /// </summary>
        private void WebBrowser_StatusTextChanged(object sender, Garviria.Win32.StatusTextChangedEventArgs e)
        {
            if (!this.IsDisposed)
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new Garviria.Win32.StatusTextChangedEventHandler(WebBrowser_StatusTextChanged), new object[] { sender, e });
                }
                else
                {
                    if (fSearcher == null || fSearcher.IsCompleted)
                    {
                        fNavHost.StatusTextChange(e.Text);
                    }
                }
            }
        }

        private delegate void SearchDelegate(string query);

        /// <summary>
        /// Called from page script through window.external. Queuing DoSearch with BeginInvoke lets
        /// the script call return before the host navigates away from this page.
        /// </summary>
        public void PerformSearch(string query)
        {
            this.BeginInvoke(new SearchDelegate(DoSearch), new object[] { query });
        }

        /// <summary>
        /// Empty queries, and calls before Initialize has set the host, are ignored. The new URI
        /// carries the current context, so the search stays within it.
        /// </summary>
        private void DoSearch(string query)
        {
            if (!string.IsNullOrEmpty(query) && fNavHost != null)
            {
                fNavHost.Navigate(Searcher.CreateSearchUri(query, fContext), NavigationArgs.Empty);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Suspends and unhooks the searcher only when disposing from code, before the child
            // components go.
            if (disposing) Disposer();

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SearchPage));
            this.fWebBrowser = new Garviria.Win32.WebBrowser();
            this.fSearchStrip = new Garviria.OnCourse.SearchToolStrip();
            this.SuspendLayout();
            // 
            // fWebBrowser
            // 
            resources.ApplyResources(this.fWebBrowser, "fWebBrowser");
            this.fWebBrowser.DownloadControl = Garviria.Win32.DownloadControl.ImageDownload | Garviria.Win32.DownloadControl.BackgroundSounds | Garviria.Win32.DownloadControl.VideoDownload;
            this.fWebBrowser.Name = "fWebBrowser";
            this.fWebBrowser.UserMode = true;
            this.fWebBrowser.StatusTextChanged += new Garviria.Win32.StatusTextChangedEventHandler(this.WebBrowser_StatusTextChanged);
            this.fWebBrowser.BeforeNavigate += new Garviria.Win32.BeforeNavigateEventHandler(this.WebBrowser_BeforeNavigate);
            // 
            // fSearchStrip
            // 
            this.fSearchStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            resources.ApplyResources(this.fSearchStrip, "fSearchStrip");
            this.fSearchStrip.Name = "fSearchStrip";
            this.fSearchStrip.Stretch = true;
            // 
            // SearchPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.fWebBrowser);
            this.Controls.Add(this.fSearchStrip);
            this.Name = "SearchPage";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
