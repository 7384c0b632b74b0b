/*
 * A single browser tab that acts as the INavHost for one INavTarget at a time and keeps back and
 * forward stacks of HistoryInfo entries. For each request, Navigate decides whether to load the
 * uri into the current target, replace the target with one created from the uri, pass the request
 * to the owning TabbedBrowser, or open it as a separate window through NavigateGlobal. Before
 * leaving a page it asks the target CanNavigateAway and pushes the page onto back history. Back
 * and Forward reuse that same Navigate path with fInBackForward set, so the push is only recorded
 * in fTempHistory and they reshuffle the stacks themselves. Every change is reported to the owning
 * TabbedBrowser, and a target is attached only by a later Navigate, never by the constructor.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;
using Garviria.OnCourse.Web;

namespace Garviria.OnCourse
{
    /// <summary>
    /// Represents a single tab of the tabbed browser and its navigation history.
    /// </summary>
    internal class TabbedBrowserTab : INavHost
    {
        #region HistoryInfo class
        /// <summary>
        /// One history entry: the uri, its title and the State the target returned from GetState,
        /// which is passed back in NavigationArgs when the entry is revisited.
        /// </summary>
        internal class HistoryInfo
        {
            public Uri Uri;
            public string Title;
            public object State;

            public HistoryInfo(Uri uri, string title, object state)
            {
                this.Uri = uri;
                this.Title = title;
                this.State = state;
            }
        }
        #endregion

        #region Internal fields
        /// <summary>
        /// Contains a reference to the tabbed browser that holds the tab.
        /// </summary>
        private TabbedBrowser fTabbedBrowser = null;

        /// <summary>
        /// Hold the back history for this request.
        /// </summary>
        private Stack<HistoryInfo> fBackHistory = new Stack<HistoryInfo>();

        /// <summary>
        /// Holds the forward history for this request.
        /// </summary>
        private Stack<HistoryInfo> fForwardHistory = new Stack<HistoryInfo>();

        /// <summary>
        /// Holds state info for back/forward. During back and forward the current
        /// uri is set.
        /// </summary>
        private HistoryInfo fTempHistory = null;

        /// <summary>
        /// Used to tell back/forward to ignore adding back/forward history.
        /// </summary>
        private bool fInBackForward = false;

        /// <summary>
        /// Contains the browser status text.
        /// </summary>
        private string fStatusText = string.Empty;

        /// <summary>
        /// Contains the current target name.
        /// </summary>
        private string fTargetName = string.Empty;

        /// <summary>
        /// We setup target name only on first navigation to stop hijacking.
        /// </summary>
        private bool fSetTargetName = false;

        /// <summary>
        /// Contains the reference to the <see cref="INavTarget"/> handles loading and executing
        /// the browser content.
        /// </summary>
        private INavTarget fTarget = null;
        #endregion

        /// <summary>
        /// Constructs a new TabbedBrowserTab.
        /// </summary>
        /// <param name="tabbedBrowser">The tabbedbrowser instance.</param>
        /// <exception cref="ArgumentNullException">Thrown when tabbedBrowser is null.</exception>
        public TabbedBrowserTab(TabbedBrowser tabbedBrowser)
        {
            // No param besides TabbedBrowser. INavTarget must be set up afterwards.
            // Ok since it knows its an INavHost

            // Check for null parameters
            if (tabbedBrowser == null) {
                throw new ArgumentNullException(
                    "tabbedBrowser");
            }

            // No target exists yet, so Title is empty and LocationUri and GetState are null until
            // the first Navigate installs one.
            fTabbedBrowser = tabbedBrowser;
        }

        #region Public properties
        /// <summary>
        /// Gets the title of the tab.
        /// </summary>

        public string Title
        {
            get
            {
                if(fTarget != null)
                    return fTarget.Title;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets/sets the status text of the tab.
        /// </summary>
        public string StatusText
        {
            get { return fStatusText; }
            set { fStatusText = value; }
        }

        /// <summary>
        /// Gets the location Uri of the tab.
        /// </summary>
        public Uri LocationUri
        {
            get
            {
                if(fTarget != null)
                    return fTarget.LocationUri;
                else
                    return null;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// The target's state is saved with each history entry so a revisited page can be restored;
        /// null while the tab has no target.
        /// </summary>
        public object GetState()
        {
            if(fTarget != null)
                return fTarget.GetState();
            else
                return null;
        }

        /// <summary>
        /// Gets a reference to the nav target.
        /// </summary>
        public INavTarget NavTarget
        {
            get { return fTarget; }
        }

        /// <summary>
        /// Contains the <see cref="TargetType.Custom"/> target name (like "Content") used to load the NavTarget.
        /// </summary>
        public string TargetName
        {
            get { return fTargetName; }
        }

        /// <summary>
        /// Moves browser back <paramref name="index"/> number of navigations.
        /// </summary>
        public void Back(int index)
        {
            // index counts back from the most recent entry, so 0 moves one step and the value must
            // be less than fBackHistory.Count. With back stack B (top), A and C current, Back(1)
            // navigates to A; the loop then pushes C and B onto forward history (B on top) and
            // pops B and A, leaving the back stack empty and A current.
            if(fBackHistory.Count > 0)
            {
                // While set, PushBackHistory only records the page being left in fTempHistory
                // instead of editing the stacks, which this method reshuffles itself.
                fInBackForward = true;

                HistoryInfo info = new HistoryInfo(LocationUri, Title, GetState());
                // ToArray lists a stack from top to bottom, so infoArray[0] is the most recent
                // entry.
                HistoryInfo[] infoArray = fBackHistory.ToArray();
                HistoryInfo backInfo = infoArray[index];
                if (backInfo != null)
                {
                    this.fTempHistory = null; // Clear the temp history info because we
                    // only want to get back on successful navigation.
                    NavGlobalSource source;

                    if (this.Navigate(backInfo.Uri, new NavigationArgs("", NavigationFlags.None, backInfo.State), out source))
                    {
                        // fTempHistory, when Navigate recorded one, describes the page as it was
                        // at the moment it was actually left, so it replaces the snapshot taken
                        // above.
                        if (fTempHistory != null)
                        {
                            // Set the new forward uri :)
                            info = fTempHistory;
                        }

                        // Each pass moves one entry toward the forward stack; the last entry
                        // popped is the destination itself and is dropped because it is now
                        // current.
                        for (int i = 0; i <= index; i++)
                        {
                            // An entry with no uri, as when the tab had no target, is not added to
                            // forward history.
                            if (info.Uri != null)
                            {
                                fForwardHistory.Push(info);
                            }

                            if (this.fBackHistory.Count > 0)
                            {
                                info = fBackHistory.Pop();
                            }
                            else
                            {
                                info = null;
                                break;
                            }
                        }
                    }
                }
                // These notifications go out even when the navigation was refused, so listeners
                // refresh either way, and the flag is then cleared for ordinary navigation.
                fTabbedBrowser.LocationUriChange(this);
                fTabbedBrowser.BackForwardChange(this);
                fInBackForward = false;
            }
        }

        /// <summary>
        /// Moves forward in history <paramref name="index"/> number of navigations.
        /// </summary>
        public void Forward(int index)
        {
            // Mirror of Back, with index 0 moving one step forward. With forward stack D (top) and
            // C current, Forward(0) navigates to D, pushes C onto back history and pops D, leaving
            // forward history empty. Here the snapshot taken before navigating is what goes onto
            // back history.
            if (fForwardHistory.Count > 0)
            {
                fInBackForward = true;

                HistoryInfo info = new HistoryInfo(LocationUri, Title, GetState());
                HistoryInfo[] infoArray = fForwardHistory.ToArray();
                HistoryInfo forwardInfo = infoArray[index];

                if (forwardInfo != null)
                {
                    NavGlobalSource source;
                    if (this.Navigate(forwardInfo.Uri, new NavigationArgs("", NavigationFlags.None, forwardInfo.State), out source))
                    {
                        for (int i = 0; i <= index; i++)
                        {
                            if (info.Uri != null)
                            {
                                fBackHistory.Push(info);
                            }

                            if (fForwardHistory.Count > 0)
                            {
                                info = fForwardHistory.Pop();
                            }
                            else
                            {
                                info = null;
                                break;
                            }
                        }
                    }
                }
                fTabbedBrowser.LocationUriChange(this);
                fTabbedBrowser.BackForwardChange(this);
                fInBackForward = false;
            }
        }
        #endregion

        #region Back/Forward History Support
        /// <summary>
        /// Gets the titles in the back history for the specified tab.
        /// </summary>
        /// <returns>The list of back titles.</returns>
        public string[] GetBackTitles()
        {
            // Enumerating a stack yields the top first, so titles run from the most recent back
            // entry and position i matches the index passed to Back.
            List<string> backTitles = new List<string>();

            foreach (HistoryInfo info in fBackHistory)
            {
                backTitles.Add(info.Title);
            }

            return backTitles.ToArray();
        }

        /// <summary>
        /// Gets the titles from the forward history.
        /// </summary>
        /// <returns>The list of forward titles.</returns>
        public string[] GetForwardTitles()
        {
            // Ordered nearest first, so position i matches the index passed to Forward.
            List<string> forwardTitles = new List<string>();

            foreach (HistoryInfo info in fForwardHistory)
            {
                forwardTitles.Add(info.Title);
            }

            return forwardTitles.ToArray();
        }

        /// <summary>
        /// Pushes the back history.
        /// </summary>
        /// <param name="locationUri">Uri to push.</param>
        /// <param name="title">Title of the Uri to push.</param>
        /// <param name="state">State of the Uri to push.</param>
        private void PushBackHistory(Uri locationUri, string title, object state)
        {
            // Outside back/forward, a departing page that TabbedBrowser.AreUrisEqual matches with
            // the top back entry replaces that entry with a fresh title and state and keeps
            // forward history, so repeatedly leaving the same uri doesn't stack duplicates; any
            // other departure starts a new branch and clears forward history.
            if (!fInBackForward)
            {
                if (fBackHistory.Count > 0 && TabbedBrowser.AreUrisEqual(
                    fBackHistory.Peek().Uri, locationUri))
                {
                    fBackHistory.Pop(); // Sweep it out
                }
                else
                {
                    fForwardHistory.Clear(); // Otherwise, clear everything.
                }

                // A null location, as on a tab without a target, is not recorded, though forward
                // history may already have been cleared above.
                if (locationUri != null)
                {
                    fBackHistory.Push(new HistoryInfo(locationUri, title, state));
                }

                fTabbedBrowser.LocationUriChange(this);
                fTabbedBrowser.BackForwardChange(this);
            }
            else
            {
                // During Back or Forward only the departing page is remembered, for Back to move
                // onto forward history.
                this.fTempHistory = new HistoryInfo(locationUri, title, state);
            }
        }
        #endregion

        /// <summary>
        /// Sets the target name.
        /// </summary>
        /// <param name="target"></param>
        private void UpdateTargetName(string target)
        {
            // Only the first call takes effect, so later navigations with other target names don't
            // rename the tab; TargetChange sets fTargetName directly, but as it leaves
            // fSetTargetName false, the first call here still overwrites it.
            if (!fSetTargetName)
            {
                fTargetName = target;
                fSetTargetName = true;
            }
        }

        /// <summary>
        /// Bring the tab to the front.
        /// </summary>
        internal void BringToFront()
        {
            fTabbedBrowser.SelectTab(this);
        }

        /// <summary>
        /// Called when a user action triggers a navigate.
        /// </summary>
        /// <param name="uri">Uri of destination.</param>
        /// <param name="args">Information about the navigation request.</param>
        public void Navigate(Uri uri, NavigationArgs args)
        {
            if (uri == null) return;

            string target = args.Target;
            NavigationFlags flags = args.Flags;

            // Check to see if this blocks
            BeforeNavigateEventArgs e = new BeforeNavigateEventArgs(uri, args);
            // Handlers of BeforeNavigate can cancel the navigation by setting Handled.
            TabbedBrowser.OnBeforeNavigate(e);
            if (e.Handled) // If it was handled we do nothint
            {
                return;
            }

            // Allow control key shortcut to open new tab.
            if (TabbedBrowser.NewTabOnControlKey &&
                ((Control.ModifierKeys & Keys.Control) != 0))
            {
                // Force into a new tab
                flags |= NavigationFlags.OpenInNewTab | NavigationFlags.NoActivate;
            }

            // Forcing a new window will force an action of blank
            if ((flags & (NavigationFlags.OpenInNewWindow | NavigationFlags.OpenInNewTab)) != 0)
            {
                // New tabs and windows always get the target name "_BLANK", whatever target was
                // passed.
                target = "_BLANK";
            }

            // Render location
            NavGlobalSource usedSource;
            // The args are rebuilt with the adjusted target and flags while keeping state, post
            // data and headers; the result and source are not used.
            Navigate(uri, new NavigationArgs(target, flags, args.State, args.PostData, args.Headers), out usedSource);
        }

        /// <summary>
        /// Navigates to the uri using the arguments provided.
        /// </summary>
        /// <param name="uri">The uri to navigate to.</param>
        /// <param name="args">The navigatoin arguments.</param>
        /// <returns></returns>
        internal bool Navigate(Uri uri, NavigationArgs args, out NavGlobalSource source)
        {
            // source reports which component took the navigation and is overwritten on each route
            // below; the return value tells whether the navigation was taken, which Back and
            // Forward rely on before touching history.
            source = NavGlobalSource.TabbedBrowserTab;
            if (uri == null) return false;

            if (uri.OriginalString.StartsWith("/"))
                uri = new Uri(string.Format(CultureInfo.InvariantCulture,
                    "http://{0}{1}", WebServer.DefaultWebServer.LocalEndPoint,
                        uri.OriginalString));

            // If the navigation is being sent to the tabbed, then redirect
            // it to the <see cref="TabbedBrowser"/> object
            if (uri.Scheme == TabbedBrowser.TargetScheme)
            {
                source = NavGlobalSource.TabbedBrowser;
                // Uris in the browser's own target scheme are handled by the owning TabbedBrowser,
                // not by this tab.
                return fTabbedBrowser.Navigate(uri, args);
            }

            // Does this uri imply any type of special handling
            // on our part?
            Type uriType = TabbedBrowser.GetTypeFromUri(uri);
            // Uris whose type is a Form, and requests flagged OpenInWindow, open through
            // NavigateGlobal without touching this tab or its history.
            if (uriType.IsSubclassOf(typeof(Form))
                || (args.Flags & NavigationFlags.OpenInWindow) ==
                        NavigationFlags.OpenInWindow)
            {
                // Forms go to inspector basically, unless of course
                // we have passed in a special flag that specifies something else.
                // A new window
                return TabbedBrowser.NavigateGlobal(NavGlobalSource.TabbedBrowserTab, uri, args);
            }

            // So we need to determine what -type- a navigation is going to be
            // and what target its going to.
            TargetType targetType = TabbedBrowser.GetTargetType(args.Target);

            // Check to see if custom target name is equal to current target
            if (targetType == TargetType.Custom &&
                (args.Target.ToLowerInvariant() == this.fTargetName.ToLowerInvariant() ||
                (!fSetTargetName && (fTargetName == null || fTargetName.Length == 0))))
            {
                // Its actually self morph it to self then!
                targetType = TargetType.Self;
            }

            INavTarget target;
            // By here a Custom target has already become Self when it names this tab, compared
            // case-insensitively (a tab named "Content" receiving "content"), or when the tab has
            // never taken a name. Self and Top load into this tab, Blank fills an empty tab,
            // AbsolutePath looks the target up inside the current page and Custom goes to the
            // owning browser.
            switch (targetType)
            {
                case TargetType.Self:
                case TargetType.Top:
                    // if we ahev the target already we check for matching type, otherwise we
                    // just load the NavTarget anyways
                    if (fTarget != null)
                    {
                        // When the current target handles the same kind of uri it is reused;
                        // otherwise a new target is created below.
                        if (TabbedBrowser.AreUrisSameType(uri, fTarget.LocationUri))
                        {
                            // type is ok, so we can just navigate now
                            if (fTarget.CanNavigateAway())
                            {
                                // History is pushed before the target navigates so LocationUri,
                                // Title and GetState still describe the page being left.
                                this.PushBackHistory(LocationUri, Title, GetState());
                                this.StatusTextChange(string.Empty);
                                fTarget.Navigate(uri, args);
                                this.UpdateTargetName(args.Target);
                                fTabbedBrowser.LocationUriChange(this);
                                return true;
                            }

                            // The current target refused to be left, so nothing changes.
                            return false;
                        }
                    }

                    // Otherwise we do not have the same type, then we
                    // need to crete the target.
                    // Create a nav target for it.
                    target = TabbedBrowser.CreateNavTargetFromUri(uri);
                    // CreateNavTargetFromUri returned nothing for this uri, so the tab stays as it
                    // is.
                    if (target == null)
                    {
                        // None found, do not navigate.
                        return false;
                    }

                    // A created target that is a Form, or an OpenInWindow request, is shown as a
                    // separate window instead of in this tab.
                    if (target is Form || (args.Flags & NavigationFlags.OpenInWindow) == NavigationFlags.OpenInWindow)
                    {
                        source = NavGlobalSource.Inspector;
                        return TabbedBrowser.NavigateGlobal(NavGlobalSource.TabbedBrowserTab, uri, args);
                    }
                    else
                    {
                        // Navigate
                        if (fTarget != null)
                        {
                            // If the current page refuses to be left, the new target is disposed
                            // when it is a Control and the current page stays.
                            if (!fTarget.CanNavigateAway())
                            {
                                if (target is Control)
                                {
                                    (target as Control).Dispose();
                                }

                                return false; // Newly created target was just disposed.
                            }

                            // Ok it is now safe to push back history
                            this.PushBackHistory(LocationUri, Title, GetState());
                            // Remove the current target
                            fTabbedBrowser.TargetRemoving(this);

                            // Order matters here: history is read from the old target first, then
                            // the browser is told it is being removed, and only then is it
                            // disposed.
                            if (fTarget is Control)
                            {
                                (fTarget as Control).Dispose();
                            }
                        }

                        this.StatusTextChange(string.Empty);
                        fTarget = target;
                        // The target receives this tab as its host before its first Navigate, so
                        // it can report title, status and location changes during that navigation.
                        fTarget.Initialize(this);
                        fTarget.Navigate(uri, args);
                        this.UpdateTargetName(args.Target);

                        // Add our target. We could do this earlier, but unfortunetly
                        // 7.5.2005 - IE triggers navigation sometimes? This is evil code at
                        // best!
                        fTabbedBrowser.TargetAdded(this);

                        // Signal event
                        fTabbedBrowser.LocationUriChange(this);
                        return true;
                    }
                // An empty tab loads a blank-target uri itself without pushing history, since
                // there is no page to leave; a tab that already shows a page passes the request to
                // the owning TabbedBrowser.
                case TargetType.Blank:
                    // Do we have a target, if not we setup a new one.
                    if (fTarget == null)
                    {
                        // Check to see if we need to render the window.
                        target = TabbedBrowser.CreateNavTargetFromUri(uri);
                        if (target == null)
                        {
                            // None found, do not navigate.
                            return false;
                        }

                        if (target is Form ||
                            (args.Flags & NavigationFlags.OpenInWindow) == NavigationFlags.OpenInWindow)
                        {
                            source = NavGlobalSource.Inspector;
                            return TabbedBrowser.NavigateGlobal(NavGlobalSource.TabbedBrowserTab, uri, args);
                        }
                        else
                        {
                            // Setup target
                            this.StatusTextChange(string.Empty);
                            fTarget = target;
                            fTarget.Initialize(this);
                            fTarget.Navigate(uri, args);
                            this.UpdateTargetName(args.Target);

                            // Add our target. We could do this earlier, but unfortunetly
                            // 7.5.2005 - IE triggers navigation sometimes? This is evil code at
                            // best!
                            fTabbedBrowser.TargetAdded(this);

                            // Signal event
                            fTabbedBrowser.LocationUriChange(this);
                            return true;
                        }
                    }
                    else
                    {
                        // Render into the tabbed browser.
                        source = NavGlobalSource.TabbedBrowser;
                        return fTabbedBrowser.Navigate(uri, args);
                    }
                // The named target is looked up in the current page with Find; when it is found
                // and the page may be left, the uri loads into the same target without changing
                // the tab's target name.
                case TargetType.AbsolutePath:
                    // We need to search target for id and navigate to that.
                    if (fTarget != null)
                    {
                        string realTarget = fTarget.Find(args.Target);
                        if (realTarget != null && realTarget.Length > 0)
                        {
                            if (fTarget.CanNavigateAway())
                            {
                                this.PushBackHistory(LocationUri, Title, GetState());
                                this.StatusTextChange(string.Empty);
                                fTarget.Navigate(uri, args);
                                fTabbedBrowser.LocationUriChange(this);
                                return true;
                            }
                            return false;
                        }
                    }
                    else
                    {
                        // Render into the tabbed browser.
                        source = NavGlobalSource.TabbedBrowser;
                        return fTabbedBrowser.Navigate(uri, args);
                    }
                    // An AbsolutePath target not found in the page falls through to the
                    // separate-window navigation below.
                    break;
                case TargetType.Custom:
                    // Render into the tabbed browser. Its a custom target
                    // so it goes to the tabbed browser.
                    source = NavGlobalSource.TabbedBrowser;
                    return fTabbedBrowser.Navigate(uri, args);
            }

            // We aren't going to do anything with it, this should never happen really...
            // But if it does just blow it out to a new window.
            source = NavGlobalSource.Inspector;
            // Reached only by that fall-through or by a target type the switch doesn't list.
            return TabbedBrowser.NavigateGlobal(NavGlobalSource.TabbedBrowserTab, uri, args);
        }

        /// <summary>
        /// Must be called when the title changes.
        /// </summary>
        /// <param name="title">New title of the tab.</param>
        public void TitleChange(string title)
        {
            fTabbedBrowser.TitleChange(this);
        }

        /// <summary>
        /// Must be called when the image changes.
        /// </summary>
        /// <param name="image">New image of the tab.</param>
        public void ImageChange(Image image)
        {
            fTabbedBrowser.ImageChange(this);
        }

        /// <summary>
        /// Must be called when the target name changes.
        /// </summary>
        /// <param name="targetName">New target name of the tab.</param>
        public void TargetChange(string targetName)
        {
            // Unlike UpdateTargetName, this always overwrites the name.
            fTargetName = targetName;
        }

        /// <summary>
        /// Must be called when the status text changes.
        /// </summary>
        /// <param name="statusText">New status text for the tab.</param>
        public void StatusTextChange(string statusText)
        {
            // Stored before notifying so the browser reads the new value from StatusText.
            fStatusText = statusText;

            fTabbedBrowser.StatusTextChange(this);
        }

        /// <summary>
        /// Must be called when someone navigates away.
        /// </summary>
        /// <param name="locationUri">New locationUri of the target.</param>
        public void LocationUriChange(Uri locationUri)
        {
            // The owning browser is updated before this tab's own LocationUriChanged subscribers.
            fTabbedBrowser.LocationUriChange(this);

            // Fire the tabbedbrowser event
            OnLocationUriChanged(locationUri);
        }

        /// <summary>
        /// Requests that the user close the target. This only closes the target and keeps
        /// the tab open.
        /// </summary>
        public void CloseTarget()
        {
            // Asks the browser to close this whole tab through CloseTab, only when there is no
            // target or the target agrees to be left; otherwise nothing happens.
            if (this.fTarget == null || fTarget.CanNavigateAway())
            {
                fTabbedBrowser.CloseTab(this);
            }
        }

        /// <summary>
        /// Requests that the user refresh their page.
        /// </summary>
        public void RefreshTarget()
        {
            if (this.fTarget != null)
            {
                this.fTarget.PerformRefresh();
            }
        }

        #region LocationUriChanged event
        /// <summary>
        /// Event is triggered when the associated object make location
        /// uri to change.
        /// </summary>
        public event UriEventHandler LocationUriChanged;

        /// <summary>
        /// Raise LocationUriChanged event with given <see cref="Uri"/>.
        /// </summary>
        /// <param name="uri"><see cref="Uri"/> to pass in with event args.</param>
        protected void OnLocationUriChanged(Uri uri)
        {
            if (LocationUriChanged != null)
            {
                LocationUriChanged(this, new UriEventArgs(uri));
            }
        }
        #endregion
    }
}
