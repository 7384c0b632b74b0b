/*
 * A toolbar combo box whose drop-down list mirrors the Searcher query history. It turns typed or
 * picked text into a search Uri with Searcher.CreateSearchUri and sends that Uri to the attached
 * TabbedBrowser or, when none is set, to the NavHost. The constructor loads the history and
 * subscribes to QueryHistoryChanged so the list reloads on every change. Dispose removes that
 * subscription and the browser's LocationUriChanged subscription. While a browser is attached,
 * each location change that lands on a search page copies that page's "query" parameter back into
 * the box, and Enter starts a search only when text has been typed.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;


namespace Garviria.OnCourse
{
    /// <summary>
    /// A search box, designed to be placed on a toolbar, comobox.
    /// </summary>
    public class SearchToolStripComboBox : ToolStripComboBox
    {
        /// <summary>
        /// Used for required designer support.
        /// </summary>
        private IContainer components = null; 

        /// <summary>
        /// Contains the reference to the browser that handles the search.
        /// </summary>
        private TabbedBrowser fTabbedBrowser = null;

        /// <summary>
        /// Contains the reference to the <see cref="INavHost"/> object that handles the search.
        /// </summary>
        private INavHost fHost = null;
        
        /// <summary>
        /// Creates a <see cref="SearchToolStripComboBox"/> component.
        /// </summary>
        public SearchToolStripComboBox()
        {
            InitializeComponent();

            // Setup autocomplete
            AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            // With ListItems as the source, suggestions come from Items, so autocomplete offers
            // exactly the query history that LoadItems puts there.
            AutoCompleteSource = AutoCompleteSource.ListItems;

            // Items are filled once here; every later change in query history reloads them through
            // Searcher_QueryHistoryChanged.
            LoadItems();
            Searcher.QueryHistoryChanged += new EventHandler(Searcher_QueryHistoryChanged);
        }

        #region IDisposable
        /// <summary>
        /// Release any resources used by the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }

            // Disposer runs whether or not disposing is true, so both event subscriptions are
            // removed on either path.
            Disposer();

            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = 
                new System.ComponentModel.ComponentResourceManager(typeof(SearchToolStripComboBox));
            resources.ApplyResources(this, "$this");
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Disposer - Called when we want to dispose our data.
        /// </summary>
        private void Disposer()
        {
            // Unhook the browser
            UnhookBrowser();

            // Disconnect from our stack event
            Searcher.QueryHistoryChanged -= new EventHandler(Searcher_QueryHistoryChanged);
        }

        /// <summary>
        /// Unhooks any reference to any event or objects.
        /// </summary>
        private void UnhookBrowser()
        {
            // With no browser attached there is nothing to unhook; clearing the field after
            // unsubscribing lets PerformSearch fall back to the NavHost.
            if(fTabbedBrowser != null)
            {
                // Disconnect from the events
                fTabbedBrowser.LocationUriChanged -= new EventHandler(TabbedBrowser_LocationUriChanged);
                fTabbedBrowser = null;
            }
        }

        /// <summary>
        /// Handles event when query history has changed.
        /// </summary>
        private void Searcher_QueryHistoryChanged(object sender, EventArgs e)
        {
            // A full reload: Items are cleared and refilled, so the list always has the order
            // GetQueryHistory returns.
            LoadItems();
        }
        #endregion

        #region Protected event overrides
        /// <summary>
        /// Handles event when user selected an item in the combobox.
        /// </summary>
        protected override void OnSelectionChangeCommitted(EventArgs e)
        {
            base.OnSelectionChangeCommitted(e);

            // A picked history entry is searched at once, with an empty context.
            PerformSearch(SelectedItem.ToString(), string.Empty);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Loads combox with items.
        /// </summary>
        private void LoadItems()
        {
            // clear the current items
            Items.Clear();

            // load items from search query history
            string[] queries = Searcher.GetQueryHistory();

            foreach(string query in queries)
            {
                Items.Add(query);
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Performs search with query in search text box property value.
        /// </summary>
        public void PerformSearch()
        {
            PerformSearch(this.Text, string.Empty);
        }

        /// <summary>
        /// Performs search with query in search text box property value and given context.
        /// </summary>
        public void PerformSearch(string context)
        {
            PerformSearch(this.Text, context);
        }

        /// <summary>
        /// Performs search with given query and context.
        /// </summary>
        /// <param name="query">The search query.</param>
        /// <param name="context">The search context.</param>
        private void PerformSearch(string query, string context)
        {
            // The attached TabbedBrowser takes precedence over the NavHost; with neither set the
            // Uri is built but nothing navigates.
            Uri uri = Searcher.CreateSearchUri(query, context);

            if(fTabbedBrowser != null)
            {
                fTabbedBrowser.Navigate(uri);
            }
            else if(fHost != null)
            {
                fHost.Navigate(uri, NavigationArgs.Empty);
            }
        }
        #endregion
        
        #region Public properties
        /// <summary>
        /// Gets/sets TabbedBrowser.
        /// </summary>        
        [DefaultValue(null)]
        public TabbedBrowser TabbedBrowser
        {
            get { return fTabbedBrowser; }
            set
            {
                // Unhooking first means assigning null simply detaches, and reassigning the same
                // browser doesn't subscribe its handler twice.
                UnhookBrowser();

                if(value != null)
                {
                    fTabbedBrowser = value;

                    // Connect to the events
                    fTabbedBrowser.LocationUriChanged += new EventHandler(TabbedBrowser_LocationUriChanged);
                }
            }
        }

        void TabbedBrowser_LocationUriChanged(object sender, EventArgs e)
        {
            if(fTabbedBrowser != null && fTabbedBrowser.LocationUri != null)
            {
                // A search page is recognised by its host, either "search" or the full type name
                // of SearchPage. For a location whose query is "?query=algebra", Text becomes
                // "algebra"; without a query parameter Text is cleared.
                if(fTabbedBrowser.LocationUri.Host == "search" ||
                    fTabbedBrowser.LocationUri.Host == typeof(SearchPage).FullName)
                {
                    // We fetch the "query" parameter and store it here.
                    string query = System.Web.HttpUtility.ParseQueryString(fTabbedBrowser.LocationUri.Query)["query"];

                    // Render search text box by setting query
                    Text = (query != null) ? query : string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets/sets INavHost object.
        /// </summary>        
        [DefaultValue(null)]
        public INavHost NavHost
        {
            get { return fHost; }
            // The host is only used when no TabbedBrowser is attached, and no events are hooked on
            // it.
            set { fHost = value; }
        }
        #endregion

        #region Overriden events
        /// <summary>
        /// Handles any key event.
        /// </summary>
        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            // Perform the base keyboard event
            base.OnKeyDown(e);

            // If the event has been handled at the control level we don't propegate upwards
            if ((!e.Handled) && (e.KeyData == Keys.Return)) {
                // Enter on an empty box starts no search but is still marked handled.
                if(Text != null && Text.Length > 0)
                {
                    PerformSearch();
                }

                e.Handled = true;
            }
        }                
        #endregion
    }
}
