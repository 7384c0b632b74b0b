/*
 * Runs a keyword search over pluggable document providers on a thread-pool worker. BeginSearch
 * turns the query into lowercase terms and context prefixes, fills a priority queue from the
 * statically registered providers and starts WorkCallback. WorkCallback takes providers lowest
 * priority first; each one feeds tokenizers to SearchTokenizer and may queue more providers.
 * SearchTokenizer counts term hits per document, builds an HTML snippet and adds a SearchResult
 * when every term was hit. A state machine guarded by lock(this) lets callers suspend, resume or
 * end a run between providers, and static members keep the query history and serve the search page
 * image.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web;
using System.Drawing;
using System.Text;
using System.Globalization;
using System.IO;
using System.Drawing.Imaging;
using System.Net;
using System.Diagnostics;
using Garviria.Win32;
using Garviria.OnCourse.Ink;
using Garviria.OnCourse.Notes;
using Garviria.OnCourse.Web;
using Garviria.OnCourse.Properties;

namespace Garviria.OnCourse
{
    #region class Searcher
    public class Searcher
    {
        #region Static

        /// <summary>
        /// Routes x-page URIs with host "search", the kind CreateSearchUri builds, to SearchPage.
        /// It runs once, before the first use of Searcher.
        /// </summary>
        static Searcher()
        {
            TabbedBrowser.MapHost("search", typeof(SearchPage));
        }

        /// <summary>
        /// A tokenizer yields this token at a chunk boundary. SearchTokenizer never matches or
        /// shows it and restarts the snippet prefix there. IndexFilterTokenizer returns the same
        /// literal.
        /// </summary>
        public const string Chunk = "{<#@_CHUNK_@#>}";
        /// <summary>
        /// Separates several context prefixes inside one context: qualifier, e.g. notes/math|web
        /// gives two prefixes.
        /// </summary>
        public const char ContextSeparator = '|';

        private static bool sShowSearchPageToolbar = true;

        #endregion

        #region Instance

        /// <summary>
        /// Read and changed under lock(this), both by callers and by the worker in WorkCallback.
        /// </summary>
        private State fState = State.Idle;

        public Searcher()
        {
            fQueue = new PriorityQueue();
            fResults = new List<SearchResult>();
        }

        /// <summary>
        /// The wrapped delegate is queued with priority 0, ahead of any provider with a positive
        /// priority.
        /// </summary>
        public static void RegisterDocumentProvider(DocumentProvider provider)
        {
            RegisterDocumentProvider(new SimpleProvider(provider));
        }

        /// <summary>
        /// BeginSearch copies every registered provider into each new search's queue. Registering
        /// also makes sure the search image handler exists on the local web server. The list is
        /// static and shared by every Searcher, hence the lock.
        /// </summary>
        public static void RegisterDocumentProvider(IDocumentProvider provider)
        {
            RegisterSearchImage();

            lock (fProviders)
            {
                fProviders.Add(provider);
            }
        }

        /// <summary>
        /// Takes effect from the next BeginSearch, because a running search works from its own
        /// copied queue.
        /// </summary>
        public static void UnregisterDocumentProvider(IDocumentProvider provider)
        {
            lock (fProviders)
            {
                fProviders.Remove(provider);
            }
        }

        #endregion

        #region Constructors

        public static Uri CreateSearchUri(string queryString)
        {
            return CreateSearchUri(queryString, string.Empty);
        }

        /// <summary>
        /// Builds a search URI whose query part holds the escaped query, e.g.
        /// query=linear%20algebra, then the context run through HttpUtility.UrlEncode, which also
        /// encodes the '|' between contexts. With neither part the URI has no query string.
        /// </summary>
        public static Uri CreateSearchUri(string queryString, string context)
        {
            UriBuilder builder = new UriBuilder("x-page://search");

            string query = string.Empty;

            if (queryString != null && queryString.Length > 0)
            {
                query = string.Format(CultureInfo.InvariantCulture, "query={0}", Uri.EscapeDataString(queryString));

                if (!string.IsNullOrEmpty(context))
                {
                    query += string.Format(CultureInfo.InvariantCulture, "&context={0}", HttpUtility.UrlEncode(context));
                }
            }
            else if (!string.IsNullOrEmpty(context))
            {
                query = string.Format(CultureInfo.InvariantCulture, "context={0}", HttpUtility.UrlEncode(context));
            }

            builder.Query = query;

            return builder.Uri;
        }

        public static event EventHandler QueryHistoryChanged;

        /// <summary>
        /// Entries are stored as numbered values "0", "1", ... in the Search History section,
        /// newest at "0". Reading stops at the first missing slot or after 25 entries, so entries
        /// after a gap are not returned.
        /// </summary>
        public static string[] GetQueryHistory()
        {
            List<string> history = new List<string>();

            for (int i = 0; i < 25; i++)
            {
                string query = UserSettings.ReadString("Search History", i.ToString(CultureInfo.InvariantCulture), null);

                if (query == null)
                    break;

                history.Add(query);
            }

            return history.ToArray();
        }

        internal static void ClearQueryHistory()
        {
            UserSettings.Remove("Search History", string.Empty);
            OnQueryHistoryChanged();
        }

        /// <summary>
        /// Raised with a null sender because the history is static. Handlers run on whichever
        /// thread changed the history; for BeginSearch that is the caller's thread.
        /// </summary>
        private static void OnQueryHistoryChanged()
        {
            if (QueryHistoryChanged != null)
                QueryHistoryChanged(null, EventArgs.Empty);
        }

        public static bool ShowSearchPageToolbar
        {
            get { return sShowSearchPageToolbar; }
            set { sShowSearchPageToolbar = value; }
        }

        #endregion

        #region Search Image

        private static bool sRegisteredSearchImage = false;
        private static Image sSearchImage = null;

        /// <summary>
        /// Reading the image also registers the /OnCourse/SearchImage handler, so code that only
        /// reads this property can still have the picture fetched from the local server.
        /// </summary>
        public static Image SearchImage
        {
            get 
            {
                RegisterSearchImage();
                return sSearchImage; 
            }
            set { sSearchImage = value; }
        }

        /// <summary>
        /// One-time registration marked by a flag. Both the image getter and provider registration
        /// call it, so the handler exists before the search page can ask for the picture.
        /// </summary>
        private static void RegisterSearchImage()
        {
            if (!sRegisteredSearchImage)
            {
                Web.WebServer.DefaultWebServer.RegisterHttpHandler
                ("/OnCourse/SearchImage", new LocalHttpHandler(SearchImageHandler));

                sRegisteredSearchImage = true;
            }
        }

        /// <summary>
        /// Serves the current image as PNG and encodes it again on every GET, so a newly set
        /// SearchImage is served at once. A GET with no image set gets status 404, and any other
        /// method gets 501.
        /// </summary>
        private static void SearchImageHandler(LocalHttpRequest request, LocalHttpResponse response)
        {
            if (request.HttpMethod == "GET")
            {
                if (sSearchImage == null)
                {
                    response.StatusCode = HttpStatusCode.NotFound;
                    response.StatusDescription = "No search image set for this program";
                    response.Write("501 No search image set for this program.");
                    return;
                }

                response.ContentType = "image/png";

                using (MemoryStream stream = new MemoryStream())
                {
                    sSearchImage.Save(stream, ImageFormat.Png);
                    // Rewinds after Save; otherwise the copy loop would read nothing.
                    stream.Position = 0;

                    response.AddHeader("Content-Length", stream.Length.ToString(CultureInfo.InvariantCulture));

                    byte[] buffer = new byte[4096];
                    int count;

                    // Copies in 4096-byte blocks and stops early once the client has gone.
                    while (response.IsClientConnected && (count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        response.BinaryWrite(buffer, 0, count);
                    }
                }
            }
            else
            {
                response.StatusCode = HttpStatusCode.NotImplemented;
                response.StatusDescription = "Not Implemented";
                response.Write("501 Not Implemented");
            }
        }

        #endregion

        #region Query Processing

        /// <summary>
        /// Static and shared by every Searcher; code locks the list itself when using it.
        /// </summary>
        private static List<IDocumentProvider> fProviders = new List<IDocumentProvider>();

        private string fQuery;
        /// <summary>
        /// Lowercased letter-and-digit terms from the query; a document must contain each of them
        /// at least once.
        /// </summary>
        private List<string> fTerms;
        /// <summary>
        /// Prefixes a document's Context must start with. When the query names none this holds one
        /// empty string, which every context starts with.
        /// </summary>
        private List<string> fContexts;
        /// <summary>
        /// Work list for the current search, guarded by lock(this). Providers may add to it while
        /// the worker runs.
        /// </summary>
        private PriorityQueue fQueue;
        /// <summary>
        /// Filled on the worker thread and read by callers, so every access locks the list.
        /// </summary>
        private List<SearchResult> fResults;

        /// <summary>
        /// Only an Idle searcher may start. The query is recorded in the history without its
        /// context: words, then parsed into terms and contexts. The queue is filled from the
        /// registered providers and a pool thread runs WorkCallback. Searching is raised on the
        /// calling thread before the worker starts.
        /// </summary>
        public void BeginSearch(string query)
        {
            lock (this)
            {
                if (fState != State.Idle)
                    throw new InvalidOperationException("A search is already in progress.");
            }

            string historyQuery = query;

            // Removes every context: word from the history copy, e.g. "rivers context:notes/geo"
            // is stored as "rivers". Replace removes every occurrence of that word, and fQuery
            // keeps the full text for parsing.
            foreach (string context in historyQuery.Split(' '))
            {
                if (context.StartsWith("context:"))
                    historyQuery = historyQuery.Replace(context, "");
            }

            historyQuery = historyQuery.Trim();

            // Add to UserSettings history list.

            string[] history = GetQueryHistory();

            // The new query goes into slot 0, then up to nine older entries follow, skipping any
            // equal to it when case is ignored. So at most ten are kept and a repeated query moves
            // to the top. E.g. history [b, a] with new query A becomes [A, b].
            int j = 0;
            UserSettings.Write("Search History", (j++).ToString(CultureInfo.InvariantCulture), historyQuery);

            for (int i = 0; j < 10 && i < history.Length; i++)
            {
                if (string.Compare(history[i], historyQuery, true, CultureInfo.CurrentCulture) != 0)
                    UserSettings.Write("Search History", (j++).ToString(CultureInfo.InvariantCulture), history[i]);
            }

            OnQueryHistoryChanged();


            // Start the search.

            fQuery = query;
            fTerms = new List<string>();
            fContexts = new List<string>();

            // Splits the query at white space. Inside each word only letters and digits are kept,
            // lowercased invariantly, so "Don't" becomes the term "dont" and a word of only
            // punctuation adds no term.
            for (int i = 0; i < fQuery.Length; )
            {
                StringBuilder term = new StringBuilder();

                while (i < fQuery.Length && Char.IsWhiteSpace(fQuery, i)) i++;

                while (i < fQuery.Length && !Char.IsWhiteSpace(fQuery, i))
                {
                    // Because term holds only lowercased letters and digits, this also catches
                    // "Context:". The rest of the word up to white space is URL-decoded and split
                    // on '|', so context:notes%2fmath|web adds the prefixes notes/math and web.
                    // The word itself adds no term.
                    if (fQuery[i] == ':' && term.ToString() == "context")
                    {
                        // Hardcoded: the context: qualifier accepts a URL not a term.
                        i++;
                        term.Remove(0, term.Length);

                        for (; i < fQuery.Length && !Char.IsWhiteSpace(fQuery, i); )
                            term.Append(fQuery[i++]);

                        foreach (string context in HttpUtility.UrlDecode(term.ToString()).Split(ContextSeparator))
                        {
                            if (!string.IsNullOrEmpty(context))
                                fContexts.Add(context);
                        }

                        term.Remove(0, term.Length);
                        break;
                    }

                    if (Char.IsLetterOrDigit(fQuery, i))
                        term.Append(Char.ToLowerInvariant(fQuery[i]));

                    i++;
                }

                if (term.Length > 0)
                    fTerms.Add(term.ToString());
            }

            // An empty prefix means no restriction, since every Context starts with it.
            if (fContexts.Count == 0)
                fContexts.Add(string.Empty);

            // Both lists are reused between searches, so the previous search's results are dropped
            // here.
            fQueue.Clear();
            fResults.Clear();

            fState = State.Searching;

            // Providers are inserted by priority, so the lowest Priority runs first; equal
            // priorities keep registration order.
            lock (fProviders)
            {
                foreach (IDocumentProvider provider in fProviders)
                    fQueue.Enqueue(provider);
            }

            OnSearching(EventArgs.Empty);
            // Only the worker takes providers from the queue. UnsafeQueueUserWorkItem does not
            // pass the caller's security context to the pool thread.
            ThreadPool.UnsafeQueueUserWorkItem(new WaitCallback(WorkCallback), null);
        }

        /// <summary>
        /// Only asks for a pause. The worker sees the request before taking its next provider, so
        /// the provider in progress finishes and may still add results.
        /// </summary>
        public void SuspendSearch()
        {
            lock (this)
            {
                if (fState == State.Searching)
                    fState = State.Suspending;
            }
        }

        /// <summary>
        /// From Suspending the worker has not stopped yet, so switching back to Searching lets it
        /// go on. From Suspended the worker has returned, so a new work item is queued to take the
        /// rest of the queue.
        /// </summary>
        public void ResumeSearch()
        {
            lock (this)
            {
                if (fState == State.Suspending)
                {
                    fState = State.Searching;
                }
                else if (fState == State.Suspended)
                {
                    fState = State.Searching;
                    ThreadPool.UnsafeQueueUserWorkItem(new WaitCallback(WorkCallback), null);
                }
            }
        }

        /// <summary>
        /// A running or pausing worker is asked to abort; after its current provider it goes Idle
        /// and raises Searched. A suspended search has no worker, so it becomes Idle at once and
        /// Searched is not raised. The queue stays as it is until the next BeginSearch clears it.
        /// </summary>
        public void EndSearch()
        {
            lock (this)
            {
                if (fState == State.Searching || fState == State.Suspending)
                    fState = State.Aborting;
                else if (fState == State.Suspended)
                    fState = State.Idle;
            }
        }

        public string Query
        {
            get { return fQuery; }
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the terms a running search matches against.
        /// </summary>
        public string[] Terms
        {
            get
            {
                string[] terms = new string[fTerms.Count];
                fTerms.CopyTo(terms);
                return terms;
            }
        }

        /// <summary>
        /// True only once a search with at least one term is back to Idle. It is false before any
        /// search and for a query with no terms.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                return fTerms != null && fTerms.Count > 0 && fState == State.Idle;
            }
        }

        public int Count
        {
            get
            {
                // Locks because the worker may be adding results at the same moment; the count can
                // grow between calls.
                lock (fResults)
                    return fResults.Count;
            }
        }

        public SearchResult this[int index]
        {
            get
            {
                lock (fResults)
                    return fResults[index];
            }
        }

        /// <summary>
        /// Idle until BeginSearch, then Searching. SuspendSearch moves Searching to Suspending, and
        /// the worker turns that into Suspended when it returns. EndSearch moves a running search
        /// to Aborting, which the worker turns into Idle. ResumeSearch moves Suspending or
        /// Suspended back to Searching.
        /// </summary>
        private enum State
        {
            Idle,
            Searching,
            Aborting,
            Suspending,
            Suspended
        }

        #endregion

        #region Document Providers

        /// <summary>
        /// Adapts a DocumentProvider delegate to the interface. Its Equals compares the wrapped
        /// delegates.
        /// </summary>
        private class SimpleProvider : IDocumentProvider, IEquatable<IDocumentProvider>
        {
            private DocumentProvider fProvider;

            public SimpleProvider(DocumentProvider provider)
            {
                fProvider = provider;
            }

            public void ProvideDocuments(Searcher searcher)
            {
                fProvider(searcher);
            }

            public int Priority
            {
                get { return 0; }
            }

            public bool Equals(IDocumentProvider other)
            {
                return other is SimpleProvider && fProvider.Equals(((SimpleProvider)other).fProvider);
            }
        }

        #region class PriorityQueue

        /// <summary>
        /// Kept sorted ascending by Priority. Callers hold lock(this) while using it.
        /// </summary>
        private class PriorityQueue : List<IDocumentProvider>
        {
            /// <summary>
            /// Inserts before the first entry with a strictly higher priority, so equal priorities
            /// stay first in, first out. E.g. with priorities [0, 0, 5], adding 3 goes to index 2,
            /// and adding 0 also goes to index 2, behind the existing zeros.
            /// </summary>
            public void Enqueue(IDocumentProvider provider)
            {
                int i = 0;

                for (; i < Count; i++)
                {
                    if (provider.Priority < this[i].Priority)
                        break;
                }

                Insert(i, provider);
            }

            /// <summary>
            /// Takes the entry with the lowest priority. WorkCallback checks Count before calling,
            /// because an empty list would throw here.
            /// </summary>
            public IDocumentProvider Dequeue()
            {
                IDocumentProvider provider = this[0];
                RemoveAt(0);

                return provider;
            }
        }
        #endregion

        #endregion

        #region Search Valuation

        /// <summary>
        /// Providers call this from the worker thread to add work to the running search. It takes
        /// the same lock WorkCallback holds while dequeuing.
        /// </summary>
        public void SearchProvider(IDocumentProvider provider)
        {
            lock (this)
            {
                fQueue.Enqueue(provider);
            }
        }

        /// <summary>
        /// Text providers pass no metadata tokenizer, so only the text itself is matched.
        /// </summary>
        public void SearchText(DocumentFields fields, string text)
        {
            SearchProvider(new TextProvider(fields, text));
        }

        public void SearchHtml(DocumentFields fields, string html)
        {
            SearchHtml(fields, html, null);
        }

        public void SearchHtml(DocumentFields fields, string html, string metadata)
        {
            SearchProvider(new HtmlProvider(fields, html, metadata));
        }

        public void SearchFile(DocumentFields fields, string path)
        {
            SearchFile(fields, path, null);
        }

        public void SearchFile(DocumentFields fields, string path, string metadata)
        {
            SearchProvider(new FileProvider(fields, path, metadata));
        }

        /// <summary>
        /// Compares the token with each term in turn. Characters in the token that are not letters
        /// or digits are skipped, and the rest are lowercased invariantly, like the terms. The whole
        /// token must be used up, so "Don't," matches "dont" but "dontcare" does not. Only the
        /// first matching term's count is raised, so one token counts toward at most one term.
        /// </summary>
        private bool Match(string token, int[] matches)
        {
            for (int i = 0; i < fTerms.Count; i++)
            {
                string term = fTerms[i];
                int j = 0;
                int k = 0;

                while (j < term.Length)
                {
                    while (k < token.Length && !Char.IsLetterOrDigit(token, k)) k++;

                    if (k == token.Length || Char.ToLowerInvariant(token[k]) != term[j])
                        break;

                    k++;
                    j++;
                }

                while (k < token.Length && !Char.IsLetterOrDigit(token, k)) k++;

                if (j == term.Length && k == token.Length)
                {
                    matches[i]++;
                    return true;                    
                }
            }

            return false;
        }

        /// <summary>
        /// Runs all tokenizers of one document as one stream, and skips the document when its
        /// Context starts with none of the search prefixes. Hits are counted per term across every
        /// tokenizer, and a snippet of up to 20 tokens is built around hits. The document becomes a
        /// result only if every term was hit at least once. Runs on the worker thread.
        /// </summary>
        internal void SearchTokenizer(DocumentFields fields, params ITokenizer[] tokenizers)
        {
            bool inContext = false;

            foreach (string context in fContexts)
            {
                if (fields.Context.StartsWith(context))
                {
                    inContext = true;
                    break;
                }
            }

            if (!inContext)
                return;

            // Raised on the worker thread for each document in context, before it is scanned.
            OnSearchProgress(new SearchProgressEventArgs(fields.Context + '/' + fields.Title));

            int[] matches = new int[fTerms.Count];
            // Ring buffer of the last eight tokens seen while no snippet is open. prefixIndex
            // counts the tokens written, so prefixIndex % 8 is the next slot.
            string[] prefix = new string[8];
            int prefixIndex = 0;
            // chunk is the snippet being built, chunkCount its hits and chunkMax the tokens it
            // still has room for. chunkText and chunkIndex hold the best finished snippet and its
            // hit count; a later snippet replaces it only if it has more hits.
            StringBuilder chunk = null;
            int chunkCount = 0;
            string chunkText = null;
            int chunkIndex = 0;
            int chunkMax = 0;
            int tokenizerIndex = 0;

            while (tokenizerIndex < tokenizers.Length)
            {
                ITokenizer tokenizer = tokenizers[tokenizerIndex];

                // When one tokenizer runs out the next begins, e.g. metadata before body.
                // prefixIndex is reset so a snippet never takes words from the previous tokenizer.
                if (!tokenizer.MoveNext())
                {
                    tokenizerIndex++;
                    prefixIndex = 0;
                    continue;
                }

                // Chunk markers also reset the prefix and are never matched or shown.
                if (tokenizer.Token == Chunk) 
                {
                    prefixIndex = 0;
                    continue;
                }

                string found = null;

                if (Match(tokenizer.Token, matches))
                    found = tokenizer.Token;

                // Alternates are tried only when the token itself missed. The first alternate that
                // matches is shown in the snippet in place of the token.
                string[] alternates = tokenizer.Alternates();
                
                if (alternates != null)
                {
                    foreach (string alt in alternates)
                    {
                        if (found != null)
                            break;

                        if (Match(alt, matches))
                            found = alt;
                    }
                }

                if (found != null)
                {
                    // A new snippet starts with up to eight earlier tokens, oldest first, and
                    // holds at most 20 tokens in all. E.g. with prefixIndex 11 the loop copies
                    // tokens 3 to 10 from slots i % 8, and chunkMax becomes 12.
                    if (chunk == null)
                    {
                        chunk = new StringBuilder();
                        int prefixCount = Math.Min(prefixIndex, prefix.Length);

                        for (int i = prefixIndex - prefixCount; i < prefixIndex; i++)
                        {
                            chunk.Append(HttpUtility.HtmlEncode(prefix[i % prefix.Length]));
                            chunk.Append(' ');
                        }

                        chunkMax = 20 - prefixCount;
                    }

                    // chunkMax is 0 when a snippet filled up without beating the stored one. That
                    // snippet stays open and full, so later hits are still counted but add no
                    // snippet text for this document.
                    if (chunkMax > 0)
                    {
                        chunk.Append(' ');
                        chunk.Append("<b>");
                        chunk.Append(HttpUtility.HtmlEncode(found));
                        chunk.Append("</b>");
                        chunkCount++;

                        // On its last slot the snippet gets a trailing ellipsis and is stored if
                        // it has more hits than the stored one. chunk is then cleared so the next
                        // hit can start a new snippet.
                        if (--chunkMax == 0)
                        {
                            if (chunkCount > chunkIndex)
                            {
                                chunk.Append("...");
                                chunkText = chunk.ToString();
                                chunkIndex = chunkCount;
                                chunk = null;
                                chunkCount = 0;
                            }
                        }
                    }
                }
                else
                {
                    // Tokens that miss feed the prefix only while no snippet is open.
                    if (chunk == null)
                        prefix[prefixIndex++ % prefix.Length] = tokenizer.Token;

                    if (chunkMax > 0)
                    {
                        chunk.Append(' ');
                        chunk.Append(HttpUtility.HtmlEncode(tokenizer.Token));

                        if (--chunkMax == 0)
                        {
                            if (chunkCount > chunkIndex)
                            {
                                chunk.Append("...");
                                chunkText = chunk.ToString();
                                chunkIndex = chunkCount;
                                chunk = null;
                                chunkCount = 0;
                            }
                        }
                    }
                }
            }

            // A snippet cut short by the end of the document is stored under the same more-hits
            // rule.
            if (chunk != null)
            {
                if (chunkCount > chunkIndex)
                {
                    chunk.Append("...");
                    chunkText = chunk.ToString();
                    chunkIndex = chunkCount;
                }
            }

            // Check if all the terms matched, and if so, add the search result.

            int wins = 0;

            // Every term needs at least one hit across all tokenizers. With no terms, matches is
            // empty, so every in-context document is added with a null snippet.
            foreach (int matched in matches) {
                if (matched > 0) {
                    wins++;
                }
            }
            if (wins == matches.Length) {
                lock (fResults) {
                    fResults.Add(new SearchResult(fields, chunkText));
                }
            }
        }

        #endregion

        #region Events

        public event EventHandler Searching;
        public event SearchProgressEventHandler SearchProgress;
        public event EventHandler Searched;

        protected void OnSearching(EventArgs e)
        {
            if (Searching != null)
                Searching(this, e);
        }

        protected void OnSearchProgress(SearchProgressEventArgs e)
        {
            if (SearchProgress != null)
                SearchProgress(this, e);
        }

        protected void OnSearched(EventArgs e)
        {
            if (Searched != null)
                Searched(this, e);
        }

        #endregion

        #region Background Thread

        /// <summary>
        /// Loop on a pool thread. State checks and dequeuing happen under lock(this), but
        /// ProvideDocuments runs outside the lock, so SuspendSearch, EndSearch and SearchProvider
        /// are not blocked while a file is read. Suspending returns without raising Searched. An
        /// abort or an empty queue sets Idle and raises Searched on this thread. Providers added
        /// during ProvideDocuments are taken by the same loop.
        /// </summary>
        private void WorkCallback(object state)
        {
            for (; ; )
            {
                IDocumentProvider provider;

                lock (this)
                {
                    if (fState == State.Suspending)
                    {
                        fState = State.Suspended;
                        return;
                    }
                    else if (fState == State.Aborting || fQueue.Count == 0)
                    {
                        fState = State.Idle;
                        break;
                    }

                    provider = fQueue.Dequeue();
                }

                try
                {
                    provider.ProvideDocuments(this);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(string.Format(CultureInfo.InvariantCulture,
                        "Error in ProvideDocuments: {0}", ex.Message));
                }
            }

            OnSearched(EventArgs.Empty);
        }

        #endregion
    }
    #endregion

    #region class SearchProgressEventArgs
    /// <summary>
    /// Carries the Context/Title text of the document about to be scanned.
    /// </summary>
    public class SearchProgressEventArgs : EventArgs
    {
        private string fWhat;
        public SearchProgressEventArgs(string what)
        {
            fWhat = what;
        }

        public string What
        {
            get { return fWhat; }
        }
    }
    #endregion

    #region class SearchResult
    /// <summary>
    /// One matching document. Kwic is an HTML snippet with hits in &lt;b&gt; tags, other tokens
    /// HTML-encoded and a trailing "...". It is null only when no token hit, which happens only for
    /// a query with no terms.
    /// </summary>
    public class SearchResult
    {
        private DocumentFields fFields;
        private string fKwic;

        internal SearchResult(DocumentFields fields, string kwic)
        {
            fFields = fields;
            fKwic = kwic;
        }

        public DocumentFields Fields
        {
            get { return fFields; }
        }
        
        public string Kwic
        {
            get { return fKwic; }
        }
    }
    #endregion

    #region class DocumentLink
    public class DocumentLink
    {
        private string fUrl;
        private string fTitle;

        public DocumentLink()
        {
        }

        public DocumentLink(string url, string title)
        {
            fUrl = url;
            fTitle = title;
        }

        public string Url
        {
            get { return fUrl; }
            set { fUrl = value; }
        }
        
        public string Title
        {
            get { return fTitle; }
            set { fTitle = value; }
        }
    }
    #endregion

    #region class DocumentFields
    /// <summary>
    /// Describes one searchable document. Context is the slash-separated path tested against the
    /// query's prefixes, and Context with Title makes the progress text.
    /// </summary>
    public class DocumentFields
    {
        private string fUrl;
        private string fTitle;
        private string fContext;
        /// <summary>
        /// Starts as an empty array rather than null.
        /// </summary>
        private DocumentLink[] fLinks = new DocumentLink[0];

        public DocumentFields()
        {

        }

        public DocumentFields(string url, string title, string context)
        {
            fUrl = url;
            fTitle = title;
            fContext = context;
        }

        public string Url
        {
            get { return fUrl; }
            set { fUrl = value; }
        }

        public string Title
        {
            get { return fTitle; }
            set { fTitle = value; }
        }

        public string Context
        {
            get { return fContext; }
            set { fContext = value; }
        }

        public DocumentLink[] Links
        {
            get { return fLinks; }
            set { fLinks = value; }
        }
    }
    #endregion

    #region class NotesProvider
    /// <summary>
    /// Walks a notes folder through the search queue. A directory instance queues one instance per
    /// file and subfolder, and a file instance hands its file to SearchFile with fields built from
    /// its path. Paths are kept relative to fBasePath.
    /// </summary>
    public class NotesProvider : IDocumentProvider
    {
        string fBasePath;
        string fBaseContext;
        private string fPath;

        public NotesProvider(string basePath, string baseContext)
            : this(basePath, baseContext, string.Empty)
        { }

        /// <summary>
        /// A trailing separator is added so Substring(fBasePath.Length) on a full child path leaves
        /// the relative part; e.g. base C:\Notes and file C:\Notes\Math\a.ant give Math\a.ant.
        /// fPath loses its outer separators, because a leading one would make Path.Combine return
        /// fPath alone.
        /// </summary>
        public NotesProvider(string basePath, string baseContext, string path)
        {
            fBasePath = basePath;

            if (fBasePath[fBasePath.Length - 1] != Path.DirectorySeparatorChar)
                fBasePath += Path.DirectorySeparatorChar;

            fBaseContext = baseContext;

            this.fPath = path.Trim(Path.DirectorySeparatorChar);
        }


        public void ProvideDocuments(Searcher searcher)
        {
            string path = Path.Combine(fBasePath, fPath);

            if (Directory.Exists(path))
            {
                // Children are queued rather than searched here. The worker loop walks the tree,
                // and each child is ordered by priority among the other work.
                foreach (string file in Directory.GetFiles(path))
                {
                    searcher.SearchProvider(new NotesProvider(fBasePath, fBaseContext, file.Substring(fBasePath.Length)));
                }

                foreach (string dir in Directory.GetDirectories(path))
                {
                    searcher.SearchProvider(new NotesProvider(fBasePath, fBaseContext, dir.Substring(fBasePath.Length)));
                }
            }
            else
            {
                DocumentFields fields = new DocumentFields();

                // .ant notes get a note URI with forward slashes; any other file gets a media URL
                // for its full path.
                if (Path.GetExtension(fPath).ToLowerInvariant() == ".ant")
                {
                    UriBuilder builder = new UriBuilder(NoteSettings.CreateNoteUri(fPath.Replace('\\', '/')));
                    fields.Url = builder.Uri.AbsoluteUri;
                }
                else
                {
                    fields.Url = MediaHandler.GetMediaFileUrl(path);
                }

                fields.Title = Path.GetFileName(fPath);

                // The folder becomes part of the context. E.g. Math\Week1\a.ant under base context
                // B gets Context B/Math/Week1, and a file at the root gets B itself.
                string folder = Path.GetDirectoryName(fPath).Replace('\\', '/');

                if (folder.Length > 0)
                    fields.Context = fBaseContext + '/' + folder;
                else
                    fields.Context = fBaseContext;

                fields.Links = new DocumentLink[] { 
                    new DocumentLink(
                        NoteSettings.CreateNoteExplorerUri(folder).AbsoluteUri,
                        Resources.OpenFolder) };

                // File name and extension are passed as metadata, e.g. "a .ant", so a term can
                // match the name even when the contents don't contain it.
                searcher.SearchFile(fields, path, 
                    Path.GetFileNameWithoutExtension(fPath) + ' ' + Path.GetExtension(fPath));
            }
        }

        public int Priority
        {
            get { return 0; }
        }
    }
    #endregion

    #region class FileProvider
    public class FileProvider : IDocumentProvider
    {
        private DocumentFields fFields;
        private string fPath;
        private string fMetadata;
        private long fSize;

        /// <summary>
        /// The size is read once here and sets the priority, so smaller files are searched first. A
        /// file missing at this point keeps size 0.
        /// </summary>
        public FileProvider(DocumentFields fields, string path, string metadata)
        {
            fFields = fields;
            fPath = path;
            fMetadata = metadata;

            if (File.Exists(fPath))
            {
                FileInfo info = new FileInfo(fPath);
                fSize = info.Length;
            }
        }

        /// <summary>
        /// The file is read as an ink note, HTML, plain text or through an IndexFilter. The choice
        /// is made by extension first, then by the MIME type sniffed from the first 4096 bytes. The
        /// metadata tokenizer always comes first. Any exception is written to debug output and the
        /// file yields no result, and the search goes on with the next provider.
        /// </summary>
        public void ProvideDocuments(Searcher searcher)
        {
            if (File.Exists(fPath))
            {
                try
                {
                    ITokenizer metadata = new TextTokenizer((fMetadata != null) ? fMetadata : string.Empty);

                    string ext = Path.GetExtension(fPath).ToLowerInvariant();

                    if (ext == ".ant")
                    {
                        using (Ink.Document doc = new Garviria.OnCourse.Ink.Document())
                        {
                            doc.Load(fPath);

                            searcher.SearchTokenizer(fFields,
                                metadata, doc.GetTokenizer());
                        }
                    }
                    else
                    {
                        string type = string.Empty;

                        if (ext == ".htm" || ext == ".html")
                            type = "text/html";
                        else
                        {
                            using (Stream stream = File.Open(fPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                byte[] buffer = new byte[4096];

                                int count = stream.Read(buffer, 0, buffer.Length);
                                type = InternetSession.FindMimeFromData(fPath, buffer, 0, count, string.Empty);
                            }
                        }

                        // Compares only the first 9 characters and ignores case, so a type with
                        // parameters after it still counts as HTML.
                        if (string.Compare(type, 0, "text/html", 0, 9, true, CultureInfo.InvariantCulture) == 0)
                        {
                            using (Stream stream = File.Open(fPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                byte[] buffer = new byte[4096];
                                int count = stream.Read(buffer, 0, buffer.Length);

                                // The encoding is guessed from the first block, then the stream is
                                // rewound so the reader starts at byte 0.
                                Encoding encoding = HtmlReader.DetectEncoding(buffer, 0, count, "text/html");

                                stream.Position = 0;
                                System.IO.StreamReader reader = new System.IO.StreamReader(stream, encoding);
                                string html = reader.ReadToEnd();

                                searcher.SearchTokenizer(fFields,
                                    metadata,
                                    new HtmlTokenizer(html));
                            }
                        }
                        else if (string.Compare(type, 0, "text/plain", 0, 10, true, CultureInfo.InvariantCulture) == 0)
                        {
                            using (Stream stream = File.Open(fPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                byte[] buffer = new byte[4096];
                                int count = stream.Read(buffer, 0, buffer.Length);

                                Encoding encoding = HtmlReader.DetectEncoding(buffer, 0, count, "text/html");

                                stream.Position = 0;
                                System.IO.StreamReader reader = new System.IO.StreamReader(stream, encoding);
                                string text = reader.ReadToEnd();

                                searcher.SearchTokenizer(fFields,
                                    metadata,
                                    new TextTokenizer(text));
                            }
                        }
                        else
                        {
                            // All other types go through IndexFilter.LoadFile; when it returns
                            // null the file is skipped.
                            using (IndexFilter filter = IndexFilter.LoadFile(fPath))
                            {
                                if (filter != null)
                                {
                                    searcher.SearchTokenizer(fFields,
                                        metadata,
                                        new IndexFilterTokenizer(filter));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(string.Format(CultureInfo.InvariantCulture,
                        "Error in SearchFile: {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Smaller files sort first in the queue.
        /// </summary>
        public int Priority
        {
            get
            {
                return (int)fSize;
            }
        }
    }
    #endregion

    #region class TextProvider
    public class TextProvider : IDocumentProvider
    {
        private DocumentFields fFields;
        private string fText;

        public TextProvider(DocumentFields fields, string text)
        {
            fFields = fields;
            fText = text;
        }

        public void ProvideDocuments(Searcher searcher)
        {
            searcher.SearchTokenizer(fFields,
                new TextTokenizer(fText));
        }

        /// <summary>
        /// Shorter texts are searched first.
        /// </summary>
        public int Priority
        {
            get { return fText.Length; }
        }
    }
    #endregion

    #region class HtmlProvider
    public class HtmlProvider : IDocumentProvider
    {
        private DocumentFields fFields;
        private string fHtml;
        private string fMetadata;

        public HtmlProvider(DocumentFields fields, string html, string metadata)
        {
            fFields = fields;
            fHtml = html;
            fMetadata = metadata;
        }

        public void ProvideDocuments(Searcher searcher)
        {
            ITokenizer metadata = new TextTokenizer((fMetadata != null) ? fMetadata : string.Empty);

            searcher.SearchTokenizer(fFields, 
                metadata, 
                new HtmlTokenizer(fHtml));
        }

        public int Priority
        {
            // Shorter HTML is searched first. The metadata tokenizer is empty when no metadata was
            // given.
            get { return fHtml.Length; }
        }
    }
    #endregion

    #region class IndexFilterTokenizer

    /// <summary>
    /// Turns the text chunks of an IndexFilter into one token stream. Each text chunk's lines are
    /// joined and fed to a TextTokenizer. After that chunk's last token the chunk marker is
    /// returned once, so the snippet prefix restarts at the boundary. Chunks that are not text are
    /// skipped.
    /// </summary>
    internal class IndexFilterTokenizer : ITokenizer, System.Collections.IEnumerator
    {
        private IndexFilter fFilter;
        private TextTokenizer fTokenizer;
        private string fToken;

        public IndexFilterTokenizer(IndexFilter filter)
        {
            fFilter = filter;
            fToken = string.Empty;
        }

        #region ITokenizer Members

        public string Token
        {
            get { return fToken; }
        }

        /// <summary>
        /// No alternates, so only the token itself is matched.
        /// </summary>
        public string[] Alternates()
        {
            return null;
        }

        #endregion

        #region IEnumerator Members

        object System.Collections.IEnumerator.Current
        {
            get { return fToken; }
        }

        /// <summary>
        /// After a chunk ends, the outer loop makes at most two passes per call: one to find the
        /// next text chunk and one to read its first token. An empty text chunk yields only the
        /// marker. Returns false once the filter has no more chunks.
        /// </summary>
        public bool MoveNext()
        {
            while (true)
            {
                if (fTokenizer != null)
                {
                    if (fTokenizer.MoveNext())
                    {
                        fToken = fTokenizer.Token;
                        return true;
                    }

                    fTokenizer = null;
                    // Same text as Searcher.Chunk.
                    fToken = "{<#@_CHUNK_@#>}";
                    return true;
                }

                IndexChunk chunk;

                while ((chunk = fFilter.GetChunk()) != null)
                {
                    if (chunk.State == ChunkState.Text)
                    {
                        StringBuilder text = new StringBuilder();
                        string line;

                        while ((line = fFilter.GetText()) != null)
                            text.Append(line);

                        fTokenizer = new TextTokenizer(text.ToString());
                        break;
                    }
                }

                if (chunk == null)
                    return false;
            }
        }

        /// <summary>
        /// Single pass only, because the filter cannot be rewound.
        /// </summary>
        void System.Collections.IEnumerator.Reset()
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    #endregion
}
