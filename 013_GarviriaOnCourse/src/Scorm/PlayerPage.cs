/*
 * Plays a course package inside the host's navigation. Navigate turns the location URI into a
 * package folder or zip under Settings.ScormRootPath, reuses a stored sequencer or builds one from
 * the manifest, and starts sequencing. The sequencer holds this page as its Player, and
 * StartActivity and UpdateUI point the browser at each activity's resource and set the toolbar.
 * The table of contents is filled once by LoadTree, then recoloured by a background worker that
 * works out which activities may be chosen; almost every path that touches the sequencer first
 * stops that worker with CancelUpdateTree. Packages matched by Is12 skip the sequencing rules and
 * are walked in tree order by the *12 methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Garviria.Win32;
using Garviria.OnCourse.Web;

namespace Garviria.OnCourse.Scorm
{
    /// <summary>
    /// Serves the host as a navigation target, routes its commands to the browser page, and gives
    /// the sequencer and data models their player.
    /// </summary>
    public  class PlayerPage : UserControl, INavTarget, ICommandTarget, IScormPlayer
    {
        #region Form Designer Generated Code
        private System.ComponentModel.IContainer components = null;
        private SplitContainer fSplitContainer;
        private TreeView fTree;
        private BrowserPage fBrowser;
        /// <summary>
        /// Disposer runs before the child controls are disposed, so the tree worker is stopped and
        /// the session is saved or removed while the browser still exists.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Disposer(disposing);
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// The table of contents sits in the split container's fixed first panel and the browser in
        /// the second. Previous, next and exit are right-aligned on the tool strip.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlayerPage));
            this.fSplitContainer = new System.Windows.Forms.SplitContainer();
            this.fTree = new System.Windows.Forms.TreeView();
            this.fBrowser = new Garviria.OnCourse.Scorm.BrowserPage();
            this.fToolStrip = new System.Windows.Forms.ToolStrip();
            this.fToggleTocItem = new System.Windows.Forms.ToolStripButton();
            this.fTitleItem = new System.Windows.Forms.ToolStripLabel();
            this.fExitItem = new System.Windows.Forms.ToolStripButton();
            this.fSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.fNextItem = new System.Windows.Forms.ToolStripButton();
            this.fPreviousItem = new System.Windows.Forms.ToolStripButton();
            this.fSplitContainer.Panel1.SuspendLayout();
            this.fSplitContainer.Panel2.SuspendLayout();
            this.fSplitContainer.SuspendLayout();
            this.fToolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // fSplitContainer
            // 
            resources.ApplyResources(this.fSplitContainer, "fSplitContainer");
            this.fSplitContainer.BackColor = System.Drawing.Color.Transparent;
            this.fSplitContainer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.fSplitContainer.FixedPanel = ((System.Windows.Forms.FixedPanel)((System.Windows.Forms.FixedPanel.Panel1)));
            this.fSplitContainer.Name = "fSplitContainer";
            // 
            // fSplitContainer.Panel1
            // 
            this.fSplitContainer.Panel1.Controls.Add(this.fTree);
            // 
            // fSplitContainer.Panel2
            // 
            this.fSplitContainer.Panel2.Controls.Add(this.fBrowser);
            this.fSplitContainer.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.SplitContainer_SplitterMoved);
            // 
            // fTree
            // 
            resources.ApplyResources(this.fTree, "fTree");
            this.fTree.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.fTree.HideSelection = false;
            this.fTree.Name = "fTree";
            this.fTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.Tree_AfterSelect);
            this.fTree.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.Tree_BeforeSelect);
            this.fTree.Click += new System.EventHandler(this.Tree_Click);
            // 
            // fBrowser
            // 
            resources.ApplyResources(this.fBrowser, "fBrowser");
            this.fBrowser.Name = "fBrowser";
            // 
            // fToolStrip
            // 
            resources.ApplyResources(this.fToolStrip, "fToolStrip");
            this.fToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.fToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fToggleTocItem,
            this.fTitleItem,
            this.fExitItem,
            this.fSeparator,
            this.fNextItem,
            this.fPreviousItem});
            this.fToolStrip.Name = "fToolStrip";
            this.fToolStrip.Stretch = true;
            // 
            // fToggleTocItem
            // 
            resources.ApplyResources(this.fToggleTocItem, "fToggleTocItem");
            this.fToggleTocItem.Checked = true;
            this.fToggleTocItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.fToggleTocItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.fToggleTocItem.Image = global::Garviria.OnCourse.Properties.Resources.window_sidebar;
            this.fToggleTocItem.Name = "fToggleTocItem";
            this.fToggleTocItem.Click += new System.EventHandler(this.ToggleToc_Click);
            // 
            // fTitleItem
            // 
            resources.ApplyResources(this.fTitleItem, "fTitleItem");
            this.fTitleItem.Name = "fTitleItem";
            this.fTitleItem.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            // 
            // fExitItem
            // 
            resources.ApplyResources(this.fExitItem, "fExitItem");
            this.fExitItem.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.fExitItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.fExitItem.Image = global::Garviria.OnCourse.Properties.Resources.exit;
            this.fExitItem.Name = "fExitItem";
            this.fExitItem.Click += new System.EventHandler(this.Exit_Click);
            // 
            // fSeparator
            // 
            resources.ApplyResources(this.fSeparator, "fSeparator");
            this.fSeparator.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.fSeparator.Name = "fSeparator";
            // 
            // fNextItem
            // 
            resources.ApplyResources(this.fNextItem, "fNextItem");
            this.fNextItem.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.fNextItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.fNextItem.Image = global::Garviria.OnCourse.Properties.Resources.arrow_right_blue;
            this.fNextItem.Name = "fNextItem";
            this.fNextItem.Click += new System.EventHandler(this.Next_Click);
            // 
            // fPreviousItem
            // 
            resources.ApplyResources(this.fPreviousItem, "fPreviousItem");
            this.fPreviousItem.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.fPreviousItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.fPreviousItem.Image = global::Garviria.OnCourse.Properties.Resources.arrow_left_blue;
            this.fPreviousItem.Name = "fPreviousItem";
            this.fPreviousItem.Click += new System.EventHandler(this.Previous_Click);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.fSplitContainer);
            this.Controls.Add(this.fToolStrip);
            this.Name = "PlayerPage";
            this.fSplitContainer.Panel1.ResumeLayout(false);
            this.fSplitContainer.Panel2.ResumeLayout(false);
            this.fSplitContainer.ResumeLayout(false);
            this.fToolStrip.ResumeLayout(false);
            this.fToolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        private ToolStrip fToolStrip;
        private ToolStripLabel fTitleItem;
        private ToolStripButton fNextItem;
        private ToolStripButton fPreviousItem;
        private ToolStripButton fToggleTocItem;
        private ToolStripButton fExitItem;
        private ToolStripSeparator fSeparator;
        #endregion

        /// <summary>
        /// Package path relative to Settings.ScormRootPath, URL-decoded from the location. Combined
        /// with the root, it is the key under which SequenceStore keeps the session.
        /// </summary>
        private string fRelativePath = string.Empty;
        /// <summary>
        /// Title reported to the host until a loaded organization or its metadata supplies one.
        /// </summary>
        private string fPackageTitle = "SCORM";
        /// <summary>
        /// Full path of the archive when the package is a zip, otherwise empty. StartActivity uses
        /// it to choose between media file URLs and the local web server.
        /// </summary>
        private string fZipFilePath = "";
        private Sequence fSequencer = null;
        /// <summary>
        /// Activity whose content is loaded now. Its data model is injected into each loaded
        /// document, and the Is12 previous/next steps start from it.
        /// </summary>
        private Activity fLastActivity = null;
        /// <summary>
        /// True when the learner has collapsed the table of contents. It is kept in user settings
        /// and is honoured even when sequencing would show the panel.
        /// </summary>
        private bool fCollapseTOC = false;
        /// <summary>
        /// Set by DocumentComplete; ClearContent clears it and waits for it to be set again.
        /// </summary>
        private bool fDocumentComplete = false;
        /// <summary>
        /// True for the whole of Navigate, so a PostClose raised while a package is starting does
        /// not close the page.
        /// </summary>
        private bool fInNavigate = false;
        /// <summary>
        /// True while UpdateUI runs, so the tree selection it makes is not taken as a learner
        /// choice and does not start a new activity.
        /// </summary>
        private bool fInUpdateUI = false;
        private INavHost fHost;
        private Uri fLocationUri;
        /// <summary>
        /// Worker that builds fTreeState off the UI thread. A new one is made on each UpdateTree,
        /// and the field is null when none is active.
        /// </summary>
        private BackgroundWorker fUpdateWorker = null;

        /// <summary>
        /// Previous and next stay disabled until UpdateUI evaluates them for the first activity.
        /// </summary>
        public PlayerPage()
        {
            InitializeComponent();
            I18N.LocalizeControl(this);
            this.BackColor = Settings.BackgroundColor;
            fPreviousItem.Enabled = false;
            fNextItem.Enabled = false;
        }

        private void Disposer(bool disposing)
        {
            CancelUpdateTree();
            DisposeSequencer();
        }

        /// <summary>
        /// The data model's player link is cut before any request. Unless the session was
        /// suspended, an AbandonAll request ends the attempt before the session is saved or
        /// removed, so the stored state records that end. Clearing the sequencer's Player stops the
        /// sequencer from calling back into this page.
        /// </summary>
        private void DisposeSequencer()
        {
            if (fSequencer != null) {
                Settings.OnPackageClosing(this);
                if (fSequencer.CurrentActivity != null) {
                    if (fSequencer.CurrentActivity.Data != null) {
                        fSequencer.CurrentActivity.Data.Player = null;
                    }
                    if (!fSequencer.Suspended) {
                        SequenceRequest(NavigationRequest.AbandonAll, null);
                    }
                }
                ClearSequenceSession();
                fSequencer.Player = null;
                fSequencer = null;
            }
        }

        /// <summary>
        /// A finished session is removed so the next open starts fresh; any other session is saved
        /// under the full package path with an empty second key. Nothing happens when there is no
        /// root path or no package path.
        /// </summary>
        private void ClearSequenceSession()
        {
            if (fSequencer != null && !string.IsNullOrEmpty(Settings.ScormRootPath) && !string.IsNullOrEmpty(fRelativePath)) {
                if (fSequencer.Done) {
                    SequenceStore.Remove(Path.Combine(Settings.ScormRootPath, fRelativePath), string.Empty);
                }
                else {
                    SequenceStore.Save(Path.Combine(Settings.ScormRootPath, fRelativePath), string.Empty, fSequencer);
                }
            }
        }

        /// <summary>
        /// True only when the manifest metadata has no schema version and the manifest version is
        /// exactly "1.1", and false when no sequencer is loaded. In this mode the page ignores
        /// sequencing rules, navigates in tree order, and wraps content in the LMSFrame page.
        /// </summary>
        private bool Is12()
        {
            return (fSequencer != null && fSequencer.Organization != null && fSequencer.Organization.Manifest != null && fSequencer.Organization.Manifest.Metadata != null)
                && (string.IsNullOrEmpty(fSequencer.Organization.Manifest.Metadata.SchemaVersion) && fSequencer.Organization.Manifest.Version == "1.1");
        }

        #region IScormPlayer Interface

        public Activity RootActivity
        {
            get { return fSequencer != null ? fSequencer.RootActivity : null; }
        }

        public Sequence Sequencer
        {
            get { return fSequencer; }
        }

        #endregion

        #region ICommandTarget Interface

        /// <summary>
        /// Command status and execution pass straight through to the browser page.
        /// </summary>
        public bool GetCommandStatus(Command command)
        {
            return fBrowser.GetCommandStatus(command);
        }

        public void ExecuteCommand(Command command)
        {
            fBrowser.ExecuteCommand(command);
        }

        #endregion

        #region INavTarget Members

        public string Title
        {
            get { return fPackageTitle; }
        }

        public Image Image
        {
            get { return Properties.Resources.cubes; }
        }

        public Uri LocationUri
        {
            get { return fLocationUri; }
        }

        /// <summary>
        /// Subscribes to the browser events once, when the host first attaches. It then restores
        /// the splitter width and the collapsed flag from the "SCORM" user settings, with the
        /// current values as defaults.
        /// </summary>
        void INavTarget.Initialize(INavHost navHost)
        {
            fHost = navHost;
            fBrowser.Browser.NavigateComplete += Browser_NavigateComplete;
            fBrowser.Browser.DocumentComplete += Browser_DocumentComplete;
            fSplitContainer.SplitterDistance = UserSettings.ReadInt32("SCORM", "UncollapsedDistance", fSplitContainer.SplitterDistance);
            fCollapseTOC = UserSettings.ReadBool("SCORM", "CollapseTOC", fCollapseTOC);
            if (fCollapseTOC) {
                fToggleTocItem.Checked = false;
                fSplitContainer.Panel1Collapsed = true;
            }
        }

        /// <summary>
        /// Marks the load as finished for ClearContent, then registers the current activity's data
        /// model in the document under both runtime interface names. The same injection runs at
        /// navigation completion, so the objects are set at both points of a load.
        /// </summary>
        private void Browser_DocumentComplete(object sender, DocumentCompleteEventArgs e)
        {
            fDocumentComplete = true;
            if (fLastActivity != null && fLastActivity.Data != null) {
                mshtml.IHTMLDocument doc = (fBrowser.Browser.Document as mshtml.IHTMLDocument);
                if (doc != null) {
                    Garviria.Win32.WebBrowser.SetNamedObject(doc, "API_1484_11", fLastActivity.Data);
                    Garviria.Win32.WebBrowser.SetNamedObject(doc, "API", fLastActivity.Data);
                }
            }
        }

        /// <summary>
        /// Same injection as at document completion. It is skipped when no content activity is
        /// loaded, for example while about:blank is shown.
        /// </summary>
        private void Browser_NavigateComplete(object sender, NavigateCompleteEventArgs e)
        {
            if (fLastActivity != null && fLastActivity.Data != null) {
                mshtml.IHTMLDocument doc = (fBrowser.Browser.Document as mshtml.IHTMLDocument);
                if (doc != null) {
                    Garviria.Win32.WebBrowser.SetNamedObject(doc, "API_1484_11", fLastActivity.Data);
                    Garviria.Win32.WebBrowser.SetNamedObject(doc, "API", fLastActivity.Data);
                }
            }
        }

        public bool CanNavigateAway()
        {
            return fBrowser.CanNavigateAway();
        }

        /// <summary>
        /// Tears down the current package first: the worker is stopped, the browser is blanked and
        /// waited for, the tree is cleared, and the sequencer is disposed, which abandons or saves
        /// the old session.
        /// </summary>
        public void Navigate(Uri uri, NavigationArgs args)
        {
            fInNavigate = true;
            fLocationUri = uri;
            CancelUpdateTree();
            ClearContent(true);
            fTree.Nodes.Clear();
            fTree.SelectedNode = null;
            DisposeSequencer();
            if (string.IsNullOrEmpty(uri.AbsolutePath)) {
                fInNavigate = false;
                return;
            }
            // The leading slash is dropped and the rest is decoded. For example,
            // "/My%20Course.zip" gives "My Course.zip", which is then combined with the root path.
            fRelativePath = Uri.UnescapeDataString(uri.AbsolutePath.Substring(1));
            string path = Path.Combine(Settings.ScormRootPath, fRelativePath);
            // Accepted packages are a folder containing the manifest file or an existing .zip
            // file; && binds tighter than ||, so these are the two alternatives. Any other path
            // leaves the page empty and the host title unchanged.
            if (Directory.Exists(path) && File.Exists(Path.Combine(path, Manifest.sManifest)) || File.Exists(path) && Path.GetExtension(path).ToLowerInvariant() == ".zip") {

                if (Path.GetExtension(path).ToLowerInvariant() == ".zip") {
                    fZipFilePath = path;
                }
                else {
                    fZipFilePath = string.Empty;
                }
                // A stored sequencer for this path is reused. Is12 packages restart at their first
                // resource, suspended sessions resume with ResumeAll, and unfinished ones get
                // Start. A finished one is discarded, and the manifest is loaded as for a new
                // session.
                bool load = true;
                if (SequenceStore.Contains(path, string.Empty)) {
                    load = false;
                    fSequencer = SequenceStore.Get(path, string.Empty);
                    fSequencer.Player = this;
                    fPackageTitle = fSequencer.Organization.Title;
                    LoadTree(null);
                    if (Is12()) {
                        Start12();
                    }
                    else if (fSequencer.Suspended) {
                        fSequencer.OverallSequencing(NavigationRequest.ResumeAll);
                    }
                    else {
                        if (fSequencer.Done) {
                            SequenceStore.Remove(path, string.Empty);
                            load = true;
                        }
                        else {
                            fSequencer.OverallSequencing(NavigationRequest.Start);
                        }
                    }
                }
                if (load) {
                    Manifest manifest = Manifest.Load(path, string.Empty);
                    if (manifest != null && manifest.Organizations.List.Count > 0) {
                        Organization org = manifest.Organizations.GetDefault();
                        // An "org" query parameter picks an organization by case-insensitive id;
                        // for example, "?org=ORG-2" matches the id "org-2". An unmatched id keeps
                        // the manifest's default.
                        NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
                        if (query["org"] != null) {
                            string n = query["org"].ToLowerInvariant();
                            foreach (Organization x in manifest.Organizations.List) {
                                if (x.Id.ToLowerInvariant() == n) {
                                    org = x;
                                    break;
                                }
                            }
                        }
                        // The new sequencer is put in the store before sequencing starts, so later
                        // closes save it.
                        fSequencer = new Sequence(org, this);
                        SequenceStore.Add(path, string.Empty, fSequencer);
                        LoadTree(null);
                        if (Is12()) {
                            Start12();
                        }
                        else {
                            fSequencer.OverallSequencing(NavigationRequest.Start);
                        }
                    }
                }
                // The toolbar title prefers the metadata title over the organization title, and
                // the result is also the page title sent to the host.
                if (fSequencer != null) {
                    Organization org = fSequencer.Organization;
                    fTitleItem.Text = org.Title;
                    if (!string.IsNullOrEmpty(org.Manifest.Metadata.Title)) {
                        fTitleItem.Text = org.Manifest.Metadata.Title;
                    }
                    fPackageTitle = fTitleItem.Text;
                }
                fSplitContainer.Panel2.Focus();
                fHost.TitleChange(fPackageTitle);
            }
            fInNavigate = false;
            return;
        }

        public void PerformRefresh()
        {
            fBrowser.Refresh();
        }

        /// <summary>
        /// The host gets null for both search and saved state.
        /// </summary>
        public string Find(string targetName)
        {
            return null;
        }

        public object GetState()
        {
            return null;
        }
        #endregion

        /// <summary>
        /// Blanks the browser to unload the current content; Is12 packages use the raw browser
        /// control instead of the page's Navigate. When wait is set, the flag is cleared first and
        /// messages are pumped in 10 ms steps until DocumentComplete sets it again. fLastActivity
        /// is cleared even when the browser has no handle, so no stale data model is injected.
        /// </summary>
        private void ClearContent(bool wait)
        {
            if (fBrowser.IsHandleCreated && !fBrowser.IsDisposed) {
                if (wait) {
                    fDocumentComplete = false;
                }
                if (Is12()) {
                    fBrowser.Browser.Navigate("about:blank");
                }
                else {
                    fBrowser.Navigate(new Uri("about:blank"), NavigationArgs.Empty);
                }
                if (wait) {
                    while (!fDocumentComplete) {
                        System.Threading.Thread.Sleep(10);
                        Application.DoEvents();
                    }
                }
            }
            fLastActivity = null;
        }

        /// <summary>
        /// Every request first stops the tree worker, so the worker's CanChoose calls on another
        /// thread do not run while the request changes the sequencer. Requests are ignored when no
        /// package is loaded.
        /// </summary>
        public void SequenceRequest(NavigationRequest request, object argument)
        {
            if (fSequencer != null) {
                CancelUpdateTree();
                fSequencer.OverallSequencing(request, argument);
            }
        }

        /// <summary>
        /// Handles three cases. An activity without a resource clears the selection and only
        /// schedules UpdateUI; outside Is12, a cluster with children also only schedules UpdateUI.
        /// A leaf loads its content, and the call returns before the posted UpdateUI runs.
        /// </summary>
        public void StartActivity(Activity activity)
        {
            if (fInUpdateUI) return;
            ClearContent(false);
            if (activity == null || activity.Item == null || activity.Item.Resource == null) {
                fTree.SelectedNode = null;
                if (this.IsHandleCreated && !this.IsDisposed) {
                    BeginInvoke(new ActivityDelegate(UpdateUI), activity);
                }
            }
            else if (!Is12() && activity.Children.Count > 0) {
                if (this.IsHandleCreated && !this.IsDisposed) {
                    BeginInvoke(new ActivityDelegate(UpdateUI), activity);
                }
            }
            else {
                fLastActivity = activity;
                // Each activity's data model is created on first start and reused afterwards. Its
                // player and state are reset on every start.
                if (activity.Data == null) {
                    activity.Data = new DataModel(activity, fSequencer, this);
                }
                activity.Data.Player = this;
                activity.Data.ResetState();
                Manifest manifest = null;
                if (fSequencer != null) {
                    manifest = fSequencer.Organization.Manifest;
                }
                Uri uri = new Uri(activity.Item.Resource.ResolveHref(fSequencer.Organization.Manifest), UriKind.RelativeOrAbsolute);
                if (!uri.IsAbsoluteUri) {
                    string path = string.Empty;
                    if (!string.IsNullOrEmpty(fZipFilePath)) {
                        path = MediaHandler.GetMediaFileUrl(Path.GetFullPath(Path.Combine(fZipFilePath, uri.OriginalString)));
                    }
                    else {
                        path = string.Format(CultureInfo.InvariantCulture, "http://{0}/scorm/{1}", WebServer.DefaultWebServer.LocalEndPoint, Path.Combine(fRelativePath, uri.OriginalString).Replace('\\', '/').Trim('/'));
                    }
                    uri = new Uri(path);
                }
                // The item's parameters are added to the final URL. Is12 content is then wrapped,
                // URL-encoded, as the url query parameter of the LMSFrame page on the same server.
                uri = activity.Item.AddParameters(uri);
                if (Is12()) {
                    string path = string.Format(CultureInfo.InvariantCulture, "http://{0}/OnCourse/Assembly/LMSFrame.aspx?url={1}", WebServer.DefaultWebServer.LocalEndPoint, HttpUtility.UrlEncode(uri.AbsoluteUri));
                    uri = new Uri(path);
                }
                fBrowser.Navigate(uri, NavigationArgs.Empty);
                // Repaints now, before the posted UpdateUI runs.
                this.Invalidate(true);
                this.Update();
                // With a handle, UpdateUI is posted. Without one, only the table-of-contents
                // visibility is set, from the parent's choice control mode, and OnHandleCreated
                // later posts UpdateUI for fLastActivity.
                if (this.IsHandleCreated && !this.IsDisposed) {
                    BeginInvoke(new ActivityDelegate(UpdateUI), activity);
                }
                else {
                    bool toggleToc = true;
                    if (activity.Parent != null) {
                        if (!activity.Parent.Item.Sequencing.ControlMode.Choice) {
                            toggleToc = false;
                        }
                    }
                    fToggleTocItem.Visible = toggleToc;
                    fSplitContainer.Panel1Collapsed = !toggleToc || fCollapseTOC;
                }
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (fLastActivity != null) {
                this.BeginInvoke(new ActivityDelegate(UpdateUI), new object[] { fLastActivity });
            }
        }

        /// <summary>
        /// The close is posted, so it runs after the current call returns. It is dropped while
        /// Navigate is running, and when the handle is gone (Mono destroys it before disposing the
        /// page, whose session end asks for a close).
        /// </summary>
        public void PostClose()
        {
            if (!fInNavigate && this.IsHandleCreated) {
                BeginInvoke(new VoidDelegate(Close));
            }
        }

        /// <summary>
        /// Goes back to the previous entry in the host's history when there is one; otherwise it
        /// closes the target.
        /// </summary>
        private void Close()
        {
            if (fHost != null) {
                if (fHost.GetBackTitles().Length > 0) {
                    fHost.Back(0);
                }
                else {
                    fHost.CloseTarget();
                }
            }
        }

        /// <summary>
        /// The selection clear is posted; it is dropped when the handle does not exist yet.
        /// </summary>
        public void PostClearActivity()
        {
            if (this.IsHandleCreated) {
                BeginInvoke(new VoidDelegate(ClearActivity));
            }
        }

        private void ClearActivity()
        {
            fTree.SelectedNode = null;
        }

        /// <summary>
        /// In Is12 mode all buttons are shown, and previous and next are enabled by tree-order
        /// neighbours. Otherwise visibility comes from the item's presentation flags and enablement
        /// from the sequencer; previous is also disabled when the parent is forward-only. The
        /// separator shows only with exit and at least one arrow, and a new tree worker is started.
        /// </summary>
        internal void UpdateUI(Activity activity)
        {
            fInUpdateUI = true;
            SelectNode(activity);
            if (Is12()) {
                fPreviousItem.Visible = true;
                fPreviousItem.Enabled = GetPrevious12Activity() != null;
                fNextItem.Visible = true;
                fNextItem.Enabled = GetNext12Activity() != null;
                fExitItem.Visible = true;
                fSeparator.Visible = true;
                fToggleTocItem.Visible = true;
            }
            else {
                CancelUpdateTree();
                bool forwardOnly = false;
                if (activity != null && activity.Parent != null) {
                    if (activity.Parent.Item.Sequencing.ControlMode.ForwardOnly) {
                        forwardOnly = true;
                    }
                }
                fPreviousItem.Visible = activity == null || !activity.Item.Presentation.HidePrevious;
                fPreviousItem.Enabled = !forwardOnly && fSequencer.CanNavigatePrevious();
                fNextItem.Visible = activity == null || !activity.Item.Presentation.HideContinue;
                fNextItem.Enabled = fSequencer.CanNavigateContinue();
                fExitItem.Visible = activity == null || !activity.Item.Presentation.HideExit;
                fSeparator.Visible = fExitItem.Visible && (fPreviousItem.Visible || fNextItem.Visible);
                UpdateTree();
            }
            fInUpdateUI = false;
        }

        #region Table of Contents

        /// <summary>
        /// Rebuilds the whole tree from the root activity and expands it. It selects the node for
        /// selected; if none is found, it clears the selection and scrolls to the top.
        /// </summary>
        private void LoadTree(Activity selected)
        {
            CancelUpdateTree();
            fTree.BeginUpdate();
            fTree.Nodes.Clear();
            TreeNode selectNode = null;
            if (fSequencer.RootActivity != null) {
                TreeNode node = fTree.Nodes.Add(fSequencer.RootActivity.Item.Title);
                node.Tag = fSequencer.RootActivity;
                selectNode = LoadTree(node, fSequencer.RootActivity, selected);
            }
            fTree.EndUpdate();
            foreach (TreeNode treeNode in fTree.Nodes) {
                treeNode.ExpandAll();
            }
            if (selectNode != null) {
                fTree.SelectedNode = selectNode;
            }
            else  {
                fTree.SelectedNode = null;
                if (fTree.Nodes.Count > 0) {
                    fTree.TopNode = fTree.Nodes[0];
                }
            }
        }

        /// <summary>
        /// An invisible item adds no node; its children attach to the nearest visible ancestor's
        /// node, and if it is the selected one, that ancestor's node is returned. A later match
        /// overrides an earlier one.
        /// </summary>
        private TreeNode LoadTree(TreeNode parentNode, Activity parentActivity, Activity selected)
        {
            TreeNode selectNode = null;
            foreach (Activity activity in parentActivity.Children) {
                TreeNode node = parentNode;
                if (activity.Item.IsVisible) {
                    node = parentNode.Nodes.Add(activity.Item.Title);
                    node.Tag = activity;
                }
                if (activity == selected) {
                    selectNode = node;
                }
                if (activity.Children.Count > 0) {
                    TreeNode childNode = LoadTree(node, activity, selected);
                    if (childNode != null) {
                        selectNode = childNode;
                    }
                }
            }
            return selectNode;
        }

        /// <summary>
        /// Replaces an invisible activity with its previous sibling, or with its parent when it is
        /// the first child, repeating until a visible one is found. For example, an invisible third
        /// child maps to a visible second child; the sibling's own children are not searched.
        /// </summary>
        private void SelectNode(Activity selected)
        {
            while (selected != null && !selected.Item.IsVisible) {
                int index = selected.Parent.Children.IndexOf(selected);
                if (index > 0) {
                    selected = selected.Parent.Children[index - 1];
                }
                else {
                    selected = selected.Parent;
                }
            }
            if (selected != null) {
                foreach (TreeNode parentNode in fTree.Nodes) {
                    if (SelectNode(parentNode, selected)) {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search that matches nodes by the activity reference in Tag and selects the
        /// first match.
        /// </summary>
        private bool SelectNode(TreeNode parentNode, Activity selected)
        {
            if ((parentNode.Tag is Activity) && (parentNode.Tag as Activity) == selected) {
                fTree.SelectedNode = parentNode;
                return true;
            }
            foreach (TreeNode childNode in parentNode.Nodes) {
                if (SelectNode(childNode, selected)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces any running worker with a new one. When the tree is empty, the table of
        /// contents is hidden until the worker's result arrives.
        /// </summary>
        private void UpdateTree()
        {
            CancelUpdateTree();
            if (fTree.Nodes.Count == 0) {
                UpdateToc(false, null);
            }
            fUpdateWorker = new BackgroundWorker();
            fUpdateWorker.RunWorkerCompleted += UpdateWorker_RunWorkerCompleted;
            fUpdateWorker.DoWork += UpdateWorker_DoWork;
            fUpdateWorker.WorkerSupportsCancellation = true;
            fUpdateWorker.RunWorkerAsync();
        }

        /// <summary>
        /// CancelAsync only asks the worker to stop. Pumping messages in 10 ms steps until it is no
        /// longer busy lets its posted completion run and see the cancellation before the worker is
        /// disposed.
        /// </summary>
        private void CancelUpdateTree()
        {
            if (fUpdateWorker != null) {
                fUpdateWorker.CancelAsync();
                while (fUpdateWorker.IsBusy) {
                    System.Threading.Thread.Sleep(10);
                    Application.DoEvents();
                }
                fUpdateWorker.Dispose();
                fUpdateWorker = null;
            }
        }

        /// <summary>
        /// Snapshot of one activity's choosability, built off the UI thread. Children hold only the
        /// entries that get their own node.
        /// </summary>
        private class ActivityState
        {
            public Activity Activity;
            public bool Enabled;
            public List<ActivityState> Children;

            public ActivityState(Activity activity, bool enabled)
            {
                this.Activity = activity;
                this.Enabled = enabled;
                this.Children = new List<ActivityState>();
            }
        }

        /// <summary>
        /// Applies the snapshot unless the run was cancelled or failed. The root node is greyed
        /// when it cannot be chosen, and its children are reconciled. With no snapshot there is no
        /// choice, and the panel is hidden. If nothing ended up selected, the last loaded activity
        /// is selected again.
        /// </summary>
        private void UpdateWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!e.Cancelled && e.Error == null) {
                fTree.BeginUpdate();
                bool anyChoice = true;
                Activity selectedItem = null;
                if (fTreeState == null) {
                    anyChoice = false;
                }
                else {
                    TreeNode parentNode = fTree.Nodes[0];
                    parentNode.ForeColor = fTreeState.Enabled ? this.ForeColor : Color.Gray;
                    if (fTree.SelectedNode != null) {
                        selectedItem = fTree.SelectedNode.Tag as Activity;
                    }
                    anyChoice = UpdateTree(parentNode, fTreeState, selectedItem) || fTreeState.Enabled;
                    parentNode.ExpandAll();
                }
                fTree.EndUpdate();
                UpdateToc(anyChoice, selectedItem);
                if (fLastActivity != null && fTree.SelectedNode == null) {
                    SelectNode(fLastActivity);
                }
            }
        }

        /// <summary>
        /// The toggle and the panel are shown only when some choice exists and the selected
        /// activity's parent allows choice. For example, anyChoice true with a parent whose Choice
        /// is false hides both. A learner collapse keeps the panel hidden.
        /// </summary>
        private void UpdateToc(bool anyChoice, Activity selected)
        {
            bool toggleToc = anyChoice;
            if (anyChoice && selected != null && selected.Parent != null) {
                if (!selected.Parent.Item.Sequencing.ControlMode.Choice) {
                    toggleToc = false;
                }
            }
            fToggleTocItem.Visible = toggleToc;
            fSplitContainer.Panel1Collapsed = !toggleToc || fCollapseTOC;
        }

        private ActivityState fTreeState;

        /// <summary>
        /// Runs on a pool thread. The result is left in fTreeState for RunWorkerCompleted, and
        /// cancellation is checked after the root's CanChoose.
        /// </summary>
        private void UpdateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            bool nochoice, stopforward;
            bool anyChoice = fSequencer.CanChoose(fSequencer.RootActivity, out nochoice, out stopforward);
            if (worker.CancellationPending) {
                e.Cancel = true;
                return;
            }
            fTreeState = new ActivityState(fSequencer.RootActivity, anyChoice);
            BuildTreeState(fSequencer.RootActivity, fTreeState, worker, e);
        }

        /// <summary>
        /// For each child, nochoice drops the child with its subtree. When stopforward is false,
        /// the child gets no entry of its own and its children are folded into the current list;
        /// otherwise it gets its own entry. Cancellation is checked before each child.
        /// </summary>
        private void BuildTreeState(Activity activity, ActivityState state, BackgroundWorker worker, DoWorkEventArgs e)
        {
            bool nochoice, stopforward;
            foreach (Activity item in activity.Children) {
                if (worker.CancellationPending) {
                    e.Cancel = true;
                    return;
                }
                bool childAnyChoice = fSequencer.CanChoose(item, out nochoice, out stopforward);
                if (!nochoice) {
                    ActivityState childState = new ActivityState(item, childAnyChoice);
                    if (!stopforward) {
                        childState = state;
                    }
                    else {
                        state.Children.Add(childState);
                    }
                    BuildTreeState(item, childState, worker, e);
                }
            }
        }

        /// <summary>
        /// Child nodes are rebuilt when their count or activity order differs from the snapshot;
        /// otherwise they are kept and recoloured. Returns true when some enabled descendant is not
        /// the selected activity, or is selected with ChoiceExit. Recursion also runs where only
        /// the node has children, so stale nodes are cleared.
        /// </summary>
        private bool UpdateTree(TreeNode parentNode, ActivityState activity, Activity selected)
        {
            bool anyChoice = false;
            bool rebuildTree = parentNode.Nodes.Count != activity.Children.Count;
            if (!rebuildTree) {
                for (int i = 0; i < activity.Children.Count; i++) {
                    if (parentNode.Nodes[i].Tag as Activity != activity.Children[i].Activity) {
                        rebuildTree = true;
                        break;
                    }
                }
            }
            if (rebuildTree) {
                parentNode.Nodes.Clear();
                foreach (ActivityState child in activity.Children) {
                    TreeNode note = parentNode.Nodes.Add(child.Activity.Item.Title);
                    note.ForeColor = child.Enabled ? this.ForeColor : Color.Gray;
                    note.Tag = child.Activity;
                }
            }
            for (int i = 0; i < activity.Children.Count; i++) {
                TreeNode note = parentNode.Nodes[i];
                var act = activity.Children[i];
                note.ForeColor = act.Enabled ? this.ForeColor : Color.Gray;
                if (activity.Children[i].Enabled) {
                    if (act.Activity != selected || act.Activity.Item.Sequencing.ControlMode.ChoiceExit) {
                        anyChoice = true;
                    }
                }
                if (act.Children.Count > 0 || note.Nodes.Count > 0) {
                    bool childAnyChoice = UpdateTree(note, act, selected);
                    if (childAnyChoice) {
                        anyChoice = true;
                    }
                }
            }
            return anyChoice;
        }

        /// <summary>
        /// Outside Is12, a learner selection is vetoed unless CanChoose allows it with nochoice
        /// false and stopforward true, the same test used by AfterSelect and BuildTreeState. The
        /// worker is stopped around the check and restarted if it was running. Programmatic
        /// selections, such as those made by LoadTree or after the worker completes, are allowed
        /// only for the current activity.
        /// </summary>
        private void Tree_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            if (fInUpdateUI) return;
            bool nochoice, stopforward;
            if (e.Action == TreeViewAction.ByKeyboard || e.Action == TreeViewAction.ByMouse) {
                if (fSequencer != null && e.Node.Tag is Activity && !Is12()) {
                    bool choosing = fUpdateWorker != null && fUpdateWorker.IsBusy;
                    if (choosing) {
                        CancelUpdateTree();
                    }
                    if (!fSequencer.CanChoose(e.Node.Tag as Activity, out nochoice, out stopforward) || nochoice || !stopforward) {
                        e.Cancel = true;
                    }
                    if (choosing) {
                        UpdateTree();
                    }
                }
            }
            else if (fSequencer != null && !Is12()) {
                bool choosing = fUpdateWorker != null && fUpdateWorker.IsBusy;
                if (choosing) {
                    CancelUpdateTree();
                }
                if (fSequencer.CurrentActivity == null || e.Node.Tag as Activity != fSequencer.CurrentActivity) {
                    e.Cancel = true;
                }
                if (choosing) {
                    UpdateTree();
                }
            }
        }

        /// <summary>
        /// Is12 starts the activity directly; otherwise a Choose request goes to the sequencer. If
        /// the choice is refused and the worker had been running, it is restarted, because it was
        /// cancelled above. Focus returns to the content.
        /// </summary>
        private void Tree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Action == TreeViewAction.ByKeyboard || e.Action == TreeViewAction.ByMouse) {
                if (fSequencer != null && e.Node.Tag is Activity) {
                    bool choosing = fUpdateWorker != null && fUpdateWorker.IsBusy;
                    CancelUpdateTree();
                    if (Is12()) {
                        StartActivity(e.Node.Tag as Activity);
                    }
                    else {
                        bool nochoice, stopforward;
                        if (fSequencer.CanChoose(e.Node.Tag as Activity, out nochoice, out stopforward) && !nochoice && stopforward) {
                            SequenceRequest(NavigationRequest.Choose, e.Node.Tag);
                        }
                        else if (choosing) {
                            UpdateTree();
                        }
                    }
                }
                fBrowser.Focus();
            }
        }

        /// <summary>
        /// Clicking the node that is already selected raises no AfterSelect, so the click is
        /// replayed as a mouse selection, letting the learner choose the current activity again.
        /// </summary>
        private void Tree_Click(object sender, EventArgs e)
        {
            Point p = fTree.PointToClient(Cursor.Position);
            TreeViewHitTestInfo info = fTree.HitTest(p);
            if (info.Node != null && info.Node == fTree.SelectedNode) {
                Tree_AfterSelect(this, new TreeViewEventArgs(info.Node, TreeViewAction.ByMouse));
            }
        }

        /// <summary>
        /// Is12 steps back in tree order; otherwise a Previous request goes to the sequencer.
        /// </summary>
        private void Previous_Click(object sender, EventArgs e)
        {
            if (fSequencer != null) {
                if (Is12()) {
                    Previous12();
                }
                else {
                    SequenceRequest(NavigationRequest.Previous, null);
                }
            }
            fBrowser.Focus();
        }

        /// <summary>
        /// Is12 steps forward in tree order; otherwise a Continue request goes to the sequencer.
        /// </summary>
        private void Next_Click(object sender, EventArgs e)
        {
            if (fSequencer != null) {
                if (Is12()) {
                    Next12();
                }
                else {
                    SequenceRequest(NavigationRequest.Continue, null);
                }
            }
            fBrowser.Focus();
        }

        /// <summary>
        /// Clears the selection and sets the buttons, then loads the first resource. fLastActivity
        /// was cleared by Navigate, so Next12 walks from the root.
        /// </summary>
        private void Start12()
        {
            UpdateUI(null);
            Next12();
        }

        private void Previous12()
        {
            Activity prev = GetPrevious12Activity();
            if (prev != null) {
                StartActivity(prev);
            }
        }

        /// <summary>
        /// Steps backwards in tree order, skipping activities without a resource. Returns null when
        /// nothing is loaded or nothing lies before the current activity.
        /// </summary>
        private Activity GetPrevious12Activity()
        {
            if (fLastActivity != null) {
                Activity prev = FlowTreeTraversal(fLastActivity, false);
                while (prev != null && prev.Item.Resource == null) {
                    prev = FlowTreeTraversal(prev, false);
                }
                return prev;
            }
            return null;
        }

        private void Next12()
        {
            Activity next = GetNext12Activity();
            if (next != null) {
                StartActivity(next);
            }
        }

        /// <summary>
        /// Starts from the loaded activity, or from the root when none is loaded, and skips
        /// activities without a resource. For example, at start it returns the first leaf in
        /// document order that has one.
        /// </summary>
        private Activity GetNext12Activity()
        {
            Activity curr = fLastActivity;
            if (curr == null) {
                curr = fSequencer.RootActivity;
            }
            Activity next = FlowTreeTraversal(curr, true);
            while (next != null && next.Item.Resource == null) {
                next = FlowTreeTraversal(next, true);
            }
            return next;
        }

        /// <summary>
        /// Each step walks the whole tree again from the root.
        /// </summary>
        private Activity FlowTreeTraversal(Activity activity, bool forward)
        {
            bool found = false;
            return FlowTreeTraversal(fSequencer.RootActivity, activity, forward, ref found);
        }

        /// <summary>
        /// Forward is a pre-order walk: found is set when current is visited, and the next node
        /// visited is returned. With root R, children A (A1, A2) and B: A1 gives A2, A2 gives B,
        /// and B gives null. Backward visits children last to first and then the node itself: B
        /// gives A2, A2 gives A1, and A1 gives A.
        /// </summary>
        private Activity FlowTreeTraversal(Activity activity, Activity current, bool forward, ref bool found)
        {
            if (forward) {
                if (found) {
                    return activity;
                }
                found = activity == current;
                if (activity.Children.Count == 0) {
                    return null;
                }
                foreach (Activity child in activity.Children) {
                    var item = child;
                    var next = FlowTreeTraversal(item, current, forward, ref found);
                    if (next != null) {
                        return next;
                    }
                }
            }
            else {
                for (int i = activity.Children.Count - 1; i >= 0; i--) {
                    var item = activity.Children[i];
                    var prev = FlowTreeTraversal(item, current, forward, ref found);
                    if (prev != null) {
                        return prev;
                    }
                }
                if (found) {
                    return activity;
                }
                found = activity == current;
            }
            return null;
        }

        /// <summary>
        /// Is12 closes the page directly. Otherwise SuspendAll leaves the session suspended, so the
        /// next Navigate resumes it with ResumeAll.
        /// </summary>
        private void Exit_Click(object sender, EventArgs e)
        {
            if (fSequencer != null) {
                if (Is12()) {
                    PostClose();
                }
                else {
                    SequenceRequest(NavigationRequest.SuspendAll, null);
                }
            }
            fBrowser.Focus();
        }

        /// <summary>
        /// Reports the button states last set by UpdateUI.
        /// </summary>
        public bool NextValid
        {
            get { return fNextItem.Enabled; }
        }

        public bool PreviousValid
        {
            get { return fPreviousItem.Enabled; }
        }
        /// <summary>
        /// Saves the splitter distance for the next Initialize. If focus was inside the container,
        /// it moves to the table-of-contents panel.
        /// </summary>
        private void SplitContainer_SplitterMoved(object sender, SplitterEventArgs e)
        {
            UserSettings.Write("SCORM", "UncollapsedDistance", fSplitContainer.SplitterDistance);
            if (fSplitContainer.ContainsFocus) {
                fSplitContainer.Panel1.Focus();
            }
        }

        /// <summary>
        /// Flips the panel and stores the result in fCollapseTOC and in user settings, so UpdateToc
        /// and later sessions keep it. The button is checked while the panel is visible.
        /// </summary>
        private void ToggleToc_Click(object sender, EventArgs e)
        {
            if (fSplitContainer.Panel1Collapsed) {
                fSplitContainer.Panel1Collapsed = false;
            }
            else {
                fSplitContainer.Panel1Collapsed = true;
            }
            fCollapseTOC = fSplitContainer.Panel1Collapsed;
            fToggleTocItem.Checked = !fCollapseTOC;
            UserSettings.Write("SCORM", "CollapseTOC", fCollapseTOC);
            fBrowser.Focus();
        }
        #endregion

        #region Delegates
        /// <summary>
        /// Signatures used to post work to the UI thread with BeginInvoke.
        /// </summary>
        private delegate void VoidDelegate();
        private delegate void ActivityDelegate(Activity activity);
        #endregion
    }
}
