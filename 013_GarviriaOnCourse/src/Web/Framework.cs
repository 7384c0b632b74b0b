/*
 * Runs a small HTTP/1.1 server on the loopback address. A background thread accepts connections
 * and queues each socket to the thread pool. There, WorkCallback parses the request line, the
 * headers and any url-encoded POST body into a LocalHttpContext, and CreateRequest picks the
 * handler whose registered path is the longest case-insensitive prefix of the request path. The
 * handler writes through a LocalHttpResponse, which sends the status line and headers once, just
 * before the first body byte, then buffers the body in 4096-byte blocks. BeginRequest and
 * EndRequest subscribers run around each handler under a shared reader-writer lock. Folder and
 * resource handlers capture the ASP cache that only Start creates, so they need to be registered
 * after Start.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.CodeDom.Compiler;
using System.Text;
using System.Diagnostics;
using Microsoft.Win32;

namespace Garviria.OnCourse.Web
{
    /// <summary>
    /// Owns one listening socket, the handler table keyed by virtual path and the two request
    /// events; each Start creates fresh per-run state that Stop discards again.
    /// </summary>
    public class WebServer
    {
        /// <summary>
        /// The socket is not created until Start, so handlers can be registered before listening;
        /// every instance answers /ping.
        /// </summary>
        public WebServer()
        {
            fSocket = null;
            // SortedList keeps keys ordered so CreateRequest can scan from the end and meet a
            // longer prefix before any shorter one it extends.
            fHandlers = new SortedList();
            RegisterHttpHandler("/ping", PingHandler);

            // Guards the two event delegates: add and remove take the writer lock, while raising
            // takes the reader lock, so requests on many pool threads can raise events at the same
            // time.
            fEventLock = new ReaderWriterLock();
        }

        /// <summary>
        /// Null until StartDefaultWebServer runs and again after StopDefaultWebServer; it is read
        /// under the same type lock, so a caller never sees an instance that is only half started.
        /// </summary>
        public static WebServer DefaultWebServer
        {
            get
            {
                lock (typeof(WebServer))
                {
                    return fWebServer;
                }
            }
        }

        /// <summary>
        /// Creates and starts the shared server on the first call only; later calls while it runs
        /// do nothing, so all callers share one port.
        /// </summary>
        public static void StartDefaultWebServer()
        {
            lock (typeof(WebServer))
            {
                if (fWebServer == null)
                {
                    fWebServer = new WebServer();
                    fWebServer.Start();
                }
            }
        }

        /// <summary>
        /// Does nothing when no shared server is running; after it runs, the next
        /// StartDefaultWebServer builds a new instance, which normally gets a different port.
        /// </summary>
        public static void StopDefaultWebServer()
        {
            lock (typeof(WebServer))
            {
                if (fWebServer != null)
                {
                    fWebServer.Stop();
                    fWebServer = null;
                }
            }
        }

        /// <summary>
        /// Port 0 lets the operating system choose a free port; read Port afterwards to learn which
        /// one it chose.
        /// </summary>
        public void Start()
        {
            Start(0);
        }

        /// <summary>
        /// Binds only to the loopback address, so only local processes can connect. The callback,
        /// cache and socket are created before the listener thread starts, because that thread uses
        /// fSocket and fWorkCallback at once. It is a background thread, so it does not keep the
        /// process alive.
        /// </summary>
        public void Start(int port)
        {
            IPAddress ip = IPAddress.Loopback;

            IPEndPoint ep = new IPEndPoint(ip, port);

            fWorkCallback = new WaitCallback(WorkCallback);
            fAspCache = new AspCache();
            fSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            fSocket.Bind(ep);
            // Up to 25 connections may wait for Accept before new ones are refused.
            fSocket.Listen(25);

            fListener = new Thread(new ThreadStart(AcceptThread));
            fListener.Name = "Web Server Listener Thread.";
            fListener.IsBackground = true;
            fListener.Start();
        }

        /// <summary>
        /// Closing the socket makes the blocked Accept fail with Interrupted, which AcceptThread
        /// takes as its signal to return. Requests already on pool threads own their sockets and
        /// are not waited for.
        /// </summary>
        public void Stop()
        {
            fSocket.Close();

            // Waits at most 30 seconds for the listener thread to exit.
            fListener.Join(30000);
            fListener = null;

            // After this, LocalEndPoint, Address and Port cannot be read, since they all go
            // through fSocket.
            fSocket = null;
            fAspCache = null;
            fWorkCallback = null;
        }

        /// <summary>
        /// Valid only between Start and Stop; after Start(0) it shows the port the system picked.
        /// </summary>
        public IPEndPoint LocalEndPoint
        {
            get { return (IPEndPoint)(fSocket.LocalEndPoint); }
        }

        public IPAddress Address
        {
            get { return ((IPEndPoint)(fSocket.LocalEndPoint)).Address; }
        }

        public int Port
        {
            get { return ((IPEndPoint)(fSocket.LocalEndPoint)).Port; }
        }


        /// <summary>
        /// The first registration of a path wins, and a later one with the same key is silently
        /// ignored, so call UnregisterHttpHandler first to replace a handler.
        /// </summary>
        public void RegisterHttpHandler(string virtualPath, ILocalHttpHandler handler)
        {
            lock (fHandlers)
            {
                if (fHandlers.ContainsKey(virtualPath))
                    return;

                fHandlers.Add(virtualPath, handler);
            }
        }

        /// <summary>
        /// Wraps a plain callback so it fits the handler table.
        /// </summary>
        public void RegisterHttpHandler(string virtualPath, LocalHttpHandler handler)
        {
            RegisterHttpHandler(virtualPath, new SimpleHttpHandler(handler));
        }

        /// <summary>
        /// The handler keeps the current fAspCache, which is null if Start has not run yet.
        /// </summary>
        public void RegisterHttpHandler(string virtualPath, string systemPath)
        {
            RegisterHttpHandler(virtualPath, new FileSystemHandler(systemPath, fAspCache));
        }

        /// <summary>
        /// Serves resources from the given assembly and namespace; like folder handlers, it keeps
        /// the cache current at registration.
        /// </summary>
        public void RegisterHttpHandler(string virtualPath, System.Reflection.Assembly assembly, string nameSpace)
        {
            RegisterHttpHandler(virtualPath, new ResourceHandler(assembly, nameSpace, fAspCache));
        }

        /// <summary>
        /// Removing a path that is not registered does nothing; requests that already resolved
        /// their handler keep it.
        /// </summary>
        public void UnregisterHttpHandler(string virtualPath)
        {
            lock (fHandlers)
            {
                fHandlers.Remove(virtualPath);
            }
        }

        /// <summary>
        /// Raised after the handler is chosen but before it runs, so a subscriber can call
        /// Context.RewritePath.
        /// </summary>
        public event LocalHttpContextEventHandler BeginRequest
        {
            add
            {
                fEventLock.AcquireWriterLock(int.MaxValue);
                fBeginRequest += value;
                fEventLock.ReleaseWriterLock();
            }

            remove
            {
                fEventLock.AcquireWriterLock(int.MaxValue);
                fBeginRequest -= value;
                fEventLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Raised after the handler has run and the response has been flushed.
        /// </summary>
        public event LocalHttpContextEventHandler EndRequest
        {
            add
            {
                fEventLock.AcquireWriterLock(int.MaxValue);
                fEndRequest += value;
                fEventLock.ReleaseWriterLock();
            }

            remove
            {
                fEventLock.AcquireWriterLock(int.MaxValue);
                fEndRequest -= value;
                fEventLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Hands every accepted socket to the thread pool, so a slow request never holds up the
        /// next Accept. Only the Interrupted error or a closed or cleared socket ends the loop;
        /// other failures are traced and accepting goes on.
        /// </summary>
        private void AcceptThread()
        {
            while (true)
            {
                try
                {
                    Socket socket = fSocket.Accept();
                    // From here WorkCallback owns the socket and closes it on every path.
                    ThreadPool.UnsafeQueueUserWorkItem(fWorkCallback, socket);
                }
                catch (SocketException ex)
                {
                    if (ex.SocketErrorCode == SocketError.Interrupted)
                        return;

                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Exception in AcceptThread: {0}", ex.ToString()));

                }
                catch (Exception ex)
                {
                    if (ex is ObjectDisposedException || fSocket == null)
                        return;

                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Exception in AcceptThread: {0}", ex.ToString()));
                }
            }
        }

        /// <summary>
        /// Prefix compared case-insensitively, so a trailing charset parameter still matches.
        /// </summary>
        private const string FormUrlEncodedContentType = "application/x-www-form-urlencoded";

        /// <summary>
        /// Parses one request per connection with a state machine that walks the received bytes one
        /// at a time. For "GET /a?b=1 HTTP/1.1\r\nHost: x\r\n\r\n" the states run Method,
        /// RequestUri, HttpVersion, LineFeed, HeaderName, HeaderValue, LineFeed, HeaderName,
        /// LineFeed, End. A control character out of place sends 400 and jumps to Cleanup, skipping
        /// the handler. The connection is always closed afterwards.
        /// </summary>
        private void WorkCallback(object param)
        {
            Socket socket = (Socket)param;

            try
            {
                if (socket.Connected)
                {
                    LocalHttpResponse response = new LocalHttpResponse(socket);

                    // Bytes are cast to char one at a time, so header text is read as single-byte
                    // characters; bytes left after the blank line are the start of the body, which
                    // the POST code uses.
                    byte[] data = new byte[4096];
                    int count = socket.Receive(data);
                    int position = 0;

                    // LineFeed is shared: after each CR it demands an LF and then moves to
                    // nextState, which stays HeaderName until an empty line sets it to End.
                    State state = State.Method;
                    StringBuilder sbMethod = new StringBuilder();
                    StringBuilder sbRequestUri = null;
                    StringBuilder sbHttpVersion = null;
                    StringBuilder sbName = null;
                    StringBuilder sbValue = null;
                    NameValueCollection headers = new NameValueCollection();
                    State nextState = State.HeaderName;

                    while (state != State.End)
                    {
                        // Once the buffer is used up, the next block is received into the same
                        // array.
                        if (position == count)
                        {
                            count = socket.Receive(data);
                            position = 0;
                            if (count <= 0)
                                goto Cleanup;
                        }

                        char ch = (char)data[position++];

                        switch (state)
                        {
                            case State.Method:
                                // The method ends at the first space and is upper-cased, so "post"
                                // and "POST" both become "POST".
                                if (ch == ' ')
                                {
                                    state = State.RequestUri;
                                    sbRequestUri = new StringBuilder();
                                }
                                else if (ch < ' ')
                                {
                                    response.SendError(HttpStatusCode.BadRequest, "Bad Request");
                                    goto Cleanup;
                                }
                                else
                                {
                                    sbMethod.Append(Char.ToUpper(ch, CultureInfo.InvariantCulture));
                                }
                                break;

                            // The target is kept verbatim up to the next space; percent-decoding
                            // happens later in CreateRequest.
                            case State.RequestUri:
                                if (ch == ' ')
                                {
                                    state = State.HttpVersion;
                                    sbHttpVersion = new StringBuilder();
                                }
                                else if (ch < ' ')
                                {
                                    response.SendError(HttpStatusCode.BadRequest, "Bad Request");
                                    goto Cleanup;
                                }
                                else
                                {
                                    sbRequestUri.Append(ch);
                                }
                                break;

                            case State.HttpVersion:
                                // The version ends at CR and is not checked; responses always
                                // claim HTTP/1.1.
                                if (ch == '\r')
                                {
                                    state = State.LineFeed;
                                    sbName = new StringBuilder();
                                }
                                else if (ch < ' ')
                                {
                                    response.SendError(HttpStatusCode.BadRequest, "Bad Request");
                                    goto Cleanup;
                                }
                                else
                                {
                                    sbHttpVersion.Append(ch);
                                }
                                break;

                            case State.LineFeed:
                                if (ch == '\n')
                                {
                                    state = nextState;
                                }
                                else
                                {
                                    response.SendError(HttpStatusCode.BadRequest, "Bad Request");
                                    goto Cleanup;
                                }
                                break;

                            case State.HeaderName:
                                // A CR while the name is still empty is the blank line that ends
                                // the headers; spaces anywhere in a name are dropped.
                                if (ch == '\r' && sbName.Length == 0)
                                {
                                    state = State.LineFeed;
                                    nextState = State.End;
                                }
                                else if (ch == ':')
                                {
                                    state = State.HeaderValue;
                                    sbValue = new StringBuilder();
                                }
                                else if (ch < ' ')
                                {
                                    response.SendError(HttpStatusCode.BadRequest, "Bad Request");
                                    goto Cleanup;
                                }
                                else if (ch != ' ')
                                {
                                    sbName.Append(ch);
                                }
                                break;

                            case State.HeaderValue:
                                if (ch == '\r')
                                {
                                    headers.Add(sbName.ToString(), sbValue.ToString());
                                    state = State.LineFeed;
                                    sbName = new StringBuilder();
                                }
                                else if (ch < ' ')
                                {
                                    response.SendError(HttpStatusCode.BadRequest, "Bad Request");
                                    goto Cleanup;
                                }
                                else if (ch != ' ' || sbValue.Length > 0)
                                {
                                    sbValue.Append(ch);
                                }
                                break;
                        }
                    }

                    string url = String.Format(CultureInfo.InvariantCulture, "http://{0}{1}", socket.LocalEndPoint, sbRequestUri.ToString());

                    NameValueCollection form = new NameValueCollection();
                    // Only url-encoded POST bodies are read; other bodies stay unread and the form
                    // stays empty.
                    if (sbMethod.ToString() == "POST")
                    {
                        string contentType = headers["Content-Type"];
                        if (!String.IsNullOrEmpty(contentType) &&
                            contentType.StartsWith(FormUrlEncodedContentType, true, CultureInfo.InvariantCulture))
                        {
                            // Code page 1252 is the default; only a charset of utf-8, in any case,
                            // switches to UTF-8, and any other charset keeps the default.
                            Encoding encoding = Encoding.GetEncoding(1252);
                            System.Text.RegularExpressions.Match match =
                                System.Text.RegularExpressions.Regex.Match(
                                    contentType, ";\\s*charset=(?<charset>.*)",
                                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            if (match.Success)
                            {
                                string charset = match.Groups["charset"].Value;

                                if (String.Compare(charset, "utf-8", true, CultureInfo.InvariantCulture) == 0)
                                {
                                    encoding = Encoding.UTF8;
                                }
                            }

                            string content_length = headers["Content-Length"];
                            int content = 0;
                            // A missing, non-numeric or zero length reads no body. With a length
                            // of 100 and 30 body bytes already in the buffer, those 30 are written
                            // first and 70 remain to receive; the loop also stops if the peer
                            // closes and Receive returns 0.
                            if (int.TryParse(content_length, out content) && content > 0)
                            {
                                MemoryStream ms = new MemoryStream();

                                ms.Write(data, position, count - position);
                                content -= (count - position);

                                while (content > 0)
                                {
                                    count = socket.Receive(data);
                                    if (count <= 0)
                                        break;
                                    ms.Write(data, 0, count);
                                    content -= count;
                                }

                                ms.Position = 0;
                                // The whole body is decoded to text and then parsed, so
                                // "a=1&b=x%20y" gives a="1" and b="x y".
                                form = HttpUtility.ParseQueryString(encoding.GetString(ms.ToArray()), encoding);
                            }
                        }
                    }

                    // Building the context already resolves the handler through CreateRequest.
                    LocalHttpContext context = new LocalHttpContext(
                        this, sbMethod.ToString(), url, headers, form, response);

                    // The reader lock makes event add and remove wait until all subscribers have
                    // returned.
                    fEventLock.AcquireReaderLock(int.MaxValue);
                    try
                    {
                        if (fBeginRequest != null)
                        {
                            fBeginRequest(
                                this, new LocalHttpContextEventArgs(context));
                        }
                    }
                    finally
                    {
                        fEventLock.ReleaseReaderLock();
                    }

                    // Runs the chosen handler, or answers 404 when none matched.
                    context.ProcessRequest();

                    // Sends the headers even when the handler wrote nothing, and pushes any bytes
                    // still buffered, before EndRequest subscribers see the context.
                    response.Flush();

                    fEventLock.AcquireReaderLock(int.MaxValue);
                    try
                    {
                        if (fEndRequest != null)
                        {
                            fEndRequest(
                                this, new LocalHttpContextEventArgs(context));
                        }
                    }
                    finally
                    {
                        fEventLock.ReleaseReaderLock();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures in parsing, handlers or events are traced; the client keeps whatever
                // was already sent and the socket is still closed below.
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "WorkCallback Exception {0}", ex.ToString()), "WebServer");
            }

        // Reached after a normal request, after an exception, or by goto after a 400; a failing
        // Shutdown, for example on a connection the peer reset, is traced and Close still runs.
        Cleanup:
            try
            {
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Exception shutting down socket {0}", ex.ToString()), "WebServer");
            }

            socket.Close();
        }

        /// <summary>
        /// Scans from the highest sorted key down and takes the first registered path that is a
        /// case-insensitive prefix of the decoded path. With "/" and "/ping" registered, "/ping/x"
        /// matches "/ping" and "/pong" falls to "/". No separator is required, so "/pingx" matches
        /// "/ping" too. Used for new requests and for RewritePath.
        /// </summary>
        internal void CreateRequest(string method, string url, NameValueCollection headers, NameValueCollection form, out ILocalHttpHandler handler, out LocalHttpRequest request)
        {
            Uri uri = new Uri(url);
            // Decoding comes before matching, so "/docs%20a/x" is matched as "/docs a/x".
            string path = Uri.UnescapeDataString(uri.AbsolutePath);

            string virtualPath = null;

            // Stays null when nothing matches, and LocalHttpContext.ProcessRequest then answers
            // 404.
            handler = null;

            lock (fHandlers)
            {
                for (int i = fHandlers.Count - 1; i >= 0; i--)
                {
                    virtualPath = (string)fHandlers.GetKey(i);
                    if (String.Compare(virtualPath, 0, path, 0, virtualPath.Length, true, CultureInfo.InvariantCulture) == 0)
                    {
                        handler = (ILocalHttpHandler)fHandlers.GetByIndex(i);
                        break;
                    }
                }
            }

            if (handler == null)
                virtualPath = String.Empty;

            // When a handler matched, virtualPath is its registered key and the request's
            // LocalPath is the rest of the path.
            request = new LocalHttpRequest(method.ToString(), url, uri, path, virtualPath, headers, form);
        }

        /// <summary>
        /// Answers any method with "pong" as text/plain and writes the request line and headers to
        /// debug output. Charset stays empty, so GetEncoding picks code page 1252, which encodes
        /// "pong" as four bytes.
        /// </summary>
        private void PingHandler(LocalHttpRequest request, LocalHttpResponse response)
        {
            Debug.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0} {1}",
                request.HttpMethod, request.RawUrl));
            for (int i = 0; i < request.Headers.Count; i++)
            {
                string key = request.Headers.GetKey(i);
                string[] values = request.Headers.GetValues(i);
                for (int j = 0; j < values.Length; j++)
                {
                    Debug.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0}: {1}",
                        key, values[j]));
                }
            }

            response.ContentType = "text/plain";
            response.Write("pong");
        }

        private Socket fSocket;
        /// <summary>
        /// Shared by every folder and resource handler registered during one run; rebuilt by each
        /// Start.
        /// </summary>
        private AspCache fAspCache;
        private Thread fListener;
        /// <summary>
        /// Created once per Start, so each accepted socket is queued without a new delegate.
        /// </summary>
        private WaitCallback fWorkCallback;
        private SortedList fHandlers;
        private LocalHttpContextEventHandler fBeginRequest;
        private LocalHttpContextEventHandler fEndRequest;
        private ReaderWriterLock fEventLock;

        /// <summary>
        /// Read and written only under lock on typeof(WebServer).
        /// </summary>
        private static WebServer fWebServer = null;

        /// <summary>
        /// End is reached only through LineFeed after the blank line that closes the headers.
        /// </summary>
        private enum State
        { Method, RequestUri, HttpVersion, LineFeed, HeaderName, HeaderValue, End }
    }

    /// <summary>
    /// Gives subscribers the live context, so they can read the request, write to the response or
    /// rewrite the path.
    /// </summary>
    public class LocalHttpContextEventArgs : EventArgs
    {
        public LocalHttpContextEventArgs(LocalHttpContext context)
        {
            fContext = context;
        }

        public LocalHttpContext Context
        {
            get { return fContext; }
        }

        private LocalHttpContext fContext;
    }

    // Handles requests through a delegate
    internal class SimpleHttpHandler : ILocalHttpHandler
    {
        public SimpleHttpHandler(LocalHttpHandler handler)
        {
            fHandler = handler;
        }

        /// <summary>
        /// The callback gets only the request and response, not the context, so it cannot call
        /// RewritePath.
        /// </summary>
        public void ProcessRequest(LocalHttpContext context)
        {
            fHandler(context.Request, context.Response);
        }

        private LocalHttpHandler fHandler;
    }

    /// <summary>
    /// Pairs one response with a request and handler that RewritePath can replace; the same
    /// response object is kept, so bytes already written stay.
    /// </summary>
    public class LocalHttpContext
    {
        public LocalHttpContext(WebServer webServer, string method, string url, NameValueCollection headers, NameValueCollection form, LocalHttpResponse response)
        {
            fWebServer = webServer;
            fWebServer.CreateRequest(method, url, headers, form, out fHandler, out fRequest);
            fResponse = response;
        }

        public LocalHttpRequest Request
        {
            get { return fRequest; }
        }

        public LocalHttpResponse Response
        {
            get { return fResponse; }
        }

        public void RewritePath(string path)
        {
            Uri uri = new Uri(fRequest.Uri, path);
            fWebServer.CreateRequest(fRequest.HttpMethod, uri.AbsoluteUri, fRequest.Headers,
                fRequest.Form, out fHandler, out fRequest);
        }

        /// <summary>
        /// Uses whichever handler the last CreateRequest or RewritePath chose.
        /// </summary>
        internal void ProcessRequest()
        {
            if (fHandler != null)
            {
                fHandler.ProcessRequest(this);
            }
            else
            {
                fResponse.SendError(
                    HttpStatusCode.NotFound, "Not Found");
            }
        }

        private WebServer fWebServer;
        private ILocalHttpHandler fHandler;
        private LocalHttpRequest fRequest;
        private LocalHttpResponse fResponse;
    }

    /// <summary>
    /// Read-only view of one request; the query string and merged parameters are built on first use
    /// and then cached.
    /// </summary>
    public class LocalHttpRequest
    {
        internal LocalHttpRequest(string httpMethod, string rawUrl, Uri uri, string path, string virtualPath, NameValueCollection headers, NameValueCollection form)
        {
            fHttpMethod = httpMethod;
            fRawUrl = rawUrl;
            fUri = uri;
            fPath = path;
            fVirtualPath = virtualPath;
            // Path "/docs/a/b.htm" under virtual path "/docs" gives LocalPath "/a/b.htm".
            fLocalPath = fPath.Substring(fVirtualPath.Length);
            fHeaders = headers;
            fForm = form;

            fQueryString = null;
            fParams = null;
        }

        public string HttpMethod
        {
            get { return fHttpMethod; }
        }

        public string RawUrl
        {
            get { return fRawUrl; }
        }

        public Uri Uri
        {
            get { return fUri; }
        }

        public string Path
        {
            get { return fPath; }
        }

        public string VirtualPath
        {
            get { return fVirtualPath; }
        }

        public string LocalPath
        {
            get { return fLocalPath; }
        }

        public NameValueCollection Headers
        {
            get { return fHeaders; }
        }

        public string ContentType
        {
            get { return Headers["Content-Type"]; }
        }

        /// <summary>
        /// Returns 0 when the header is absent or not a number.
        /// </summary>
        public int ContentLength
        {
            get
            {
                int length;

                if (Int32.TryParse(Headers["Content-Length"], out length))
                {
                    return length;
                }

                return 0;
            }
        }

        /// <summary>
        /// Uri.Query includes the leading "?", so a bare "?" counts as empty; "?a=1&amp;b=2" parses
        /// to a="1", b="2".
        /// </summary>
        public NameValueCollection QueryString
        {
            get
            {
                if (fQueryString == null)
                {
                    if (fUri.Query != null && fUri.Query.Length > 1)
                    {
                        fQueryString = HttpUtility.ParseQueryString(fUri.Query.Substring(1));
                    }
                    else
                    {
                        fQueryString = new NameValueCollection();
                    }
                }
                return fQueryString;
            }
        }

        public NameValueCollection Form
        {
            get { return fForm; }
        }

        /// <summary>
        /// Query values are added first, then form values; when a key appears in both, the indexer
        /// joins them, so "?x=1" plus form x=2 gives "1,2".
        /// </summary>
        public NameValueCollection Params
        {
            get
            {
                if (fParams == null)
                {
                    fParams = new NameValueCollection();

                    fParams.Add(QueryString);
                    fParams.Add(Form);
                }

                return fParams;
            }
        }

        public string this[string key]
        {
            get { return Params[key]; }
        }

        private string fHttpMethod;
        private string fRawUrl;
        private Uri fUri;
        private string fPath;
        private string fVirtualPath;
        private string fLocalPath;
        private NameValueCollection fHeaders;
        private NameValueCollection fForm;
        private NameValueCollection fQueryString;
        private NameValueCollection fParams;
    }

    /// <summary>
    /// Collects status, headers and content type until the first body write or Flush, then sends
    /// them once and buffers the body. fSendHeaders is true while headers are still pending; after
    /// that, every setter that would change them throws ApplicationException.
    /// </summary>
    public class LocalHttpResponse
    {
        internal LocalHttpResponse(Socket socket)
        {
            fSocket = socket;
            fStatusCode = HttpStatusCode.OK;
            fStatusDescription = "OK";
            fHeaders = new NameValueCollection();
            // Every response asks the client to close, which matches WorkCallback serving one
            // request per connection.
            fHeaders.Add("Server", "LocalWebServer/1.0");
            fHeaders.Add("Connection", "close");
            fHeaders.Add("Cache-Control", "max-age=0");
            fContentType = String.Empty;
            fCharset = String.Empty;
        }

        public HttpStatusCode StatusCode
        {
            get { return fStatusCode; }

            set
            {
                if (fSendHeaders == false) throw new ApplicationException("StatusCode set after HTTP headers have been sent.");
                fStatusCode = value;
            }
        }

        public string StatusDescription
        {
            get { return fStatusDescription; }

            set
            {
                if (fSendHeaders == false) throw new ApplicationException("StatusDescription set after HTTP headers have been sent.");
                fStatusDescription = value;
            }
        }

        /// <summary>
        /// Replaces any existing values for the name; the overload with replace set to false adds
        /// another value instead, sent as a separate header line.
        /// </summary>
        public void AddHeader(string name, string value)
        {
            if (fSendHeaders == false) throw new ApplicationException("AddHeader called after HTTP headers have been sent.");
            fHeaders.Remove(name);
            fHeaders.Add(name, value);
        }

        public void AddHeader(string name, string value, bool replace)
        {
            if (fSendHeaders == false) throw new ApplicationException("AddHeader called after HTTP headers have been sent.");
            if (replace)
            {
                fHeaders.Remove(name);
            }
            fHeaders.Add(name, value);
        }

        /// <summary>
        /// Also removes the default Server, Connection and Cache-Control headers.
        /// </summary>
        public void ClearHeaders()
        {
            if (fSendHeaders == false) throw new ApplicationException("ClearHeaders called after HTTP headers have been sent.");
            fHeaders.Clear();
        }

        public string ContentType
        {
            get { return fContentType; }

            // Also pulls the charset out of the new value: "text/html; charset=utf-8" sets Charset
            // to "utf-8". The search is for lowercase "charset=", and without it the previous
            // Charset is kept.
            set
            {
                if (fSendHeaders == false) throw new ApplicationException("ContentType set after HTTP headers have been sent.");
                fContentType = value;

                string find = "charset=";
                int position = fContentType.IndexOf(find);
                if (position >= 0)
                {
                    position += find.Length;
                    int end = fContentType.IndexOf(";", position);
                    if (end < 0)
                    {
                        end = fContentType.Length;
                    }
                    fCharset = fContentType.Substring(position, end - position).TrimEnd();
                }
            }
        }

        public string Charset
        {
            get { return fCharset; }

            // If ContentType already holds "charset=", its value there is replaced, so "text/html;
            // charset=utf-8" set to "us-ascii" becomes "text/html; charset=us-ascii". Otherwise
            // only the stored charset changes, and SendHeaders appends it for text types.
            set
            {
                if (fSendHeaders == false) throw new ApplicationException("Charset set after HTTP headers have been sent.");
                fCharset = value;

                string find = "charset=";
                int position = fContentType.IndexOf(find);
                if (position >= 0)
                {
                    position += find.Length;
                    int end = fContentType.IndexOf(";", position);
                    if (end < 0)
                    {
                        end = fContentType.Length;
                    }
                    fContentType = fContentType.Remove(position, end - position);
                    fContentType = fContentType.Insert(position, fCharset);
                }
            }
        }

        public string CacheControl
        {
            get { return fHeaders["Cache-Control"]; }

            // Replaces the default "max-age=0".
            set { AddHeader("Cache-Control", value); }
        }

        public string RedirectLocation
        {
            get { return fHeaders["Location"]; }

            set { AddHeader("Location", value); }
        }

        /// <summary>
        /// The first body write sends the headers, so they always come before the body on the wire.
        /// </summary>
        public void BinaryWrite(byte[] buffer, int offset, int count)
        {
            SendHeaders();
            BufferedWrite(buffer, offset, count);
        }

        public void Write(char ch)
        {
            Write(new Char[] { ch }, 0, 1);
        }

        /// <summary>
        /// The encoding comes from the current Charset on each call, so set Charset or ContentType
        /// before writing text.
        /// </summary>
        public void Write(char[] buffer, int index, int count)
        {
            Encoding encoding = GetEncoding();

            Byte[] data = encoding.GetBytes(buffer, index, count);

            this.BinaryWrite(data, 0, data.Length);
        }

        public void Write(string s)
        {
            Encoding encoding = GetEncoding();

            Byte[] data = encoding.GetBytes(s);

            this.BinaryWrite(data, 0, data.Length);
        }

        public void Write(object o)
        {
            this.Write(o.ToString());
        }

        /// <summary>
        /// Sends the headers if they are still pending, even when no body was written, then any
        /// buffered bytes.
        /// </summary>
        public void Flush()
        {
            SendHeaders();
            if (fCount > 0)
            {
                fSocket.Send(fBuffer, 0, fCount, SocketFlags.None);
                fCount = 0;
            }
        }

        public bool IsClientConnected
        {
            get { return fSocket.Connected; }
        }

        /// <summary>
        /// Only sets a 302 status and Location header; nothing is sent and the handler keeps
        /// running. Once headers are out, the setters throw.
        /// </summary>
        public void Redirect(string url)
        {
            RedirectLocation = url;
            StatusCode = HttpStatusCode.Found;
            StatusDescription = "Redirect";
        }

        /// <summary>
        /// Writes nothing once the socket is not connected. A block of 4096 bytes or more sends the
        /// buffer and then itself directly. A smaller block that does not fit fills the buffer,
        /// sends it and keeps the rest: with 4000 bytes held and 200 written, 96 fill the buffer,
        /// 4096 are sent and 104 remain.
        /// </summary>
        private void BufferedWrite(byte[] buffer, int offset, int count)
        {
            if (fSocket.Connected)
            {
                if (count >= fBuffer.Length)
                {
                    if (fCount > 0)
                    {
                        fSocket.Send(fBuffer, 0, fCount, SocketFlags.None);
                        fCount = 0;
                    }

                    fSocket.Send(buffer, offset, count, SocketFlags.None);
                }
                else
                {
                    if (count > (fBuffer.Length - fCount))
                    {
                        int n = Math.Min(count, fBuffer.Length - fCount);

                        Buffer.BlockCopy(buffer, offset, fBuffer, fCount, n);
                        fCount += n;
                        offset += n;
                        count -= n;

                        fSocket.Send(fBuffer, 0, fCount, SocketFlags.None);
                        fCount = 0;
                    }

                    Buffer.BlockCopy(buffer, offset, fBuffer, fCount, count);
                    fCount += count;
                }
            }
        }

        /// <summary>
        /// Runs only once, on the first body write or Flush.
        /// </summary>
        private void SendHeaders()
        {
            if (fSendHeaders)
            {
                string contentType = fContentType;

                // A text type with no charset gets the stored one appended, so "text/html" with
                // Charset "utf-8" is sent as "text/html; charset=utf-8".
                if (String.Compare(contentType, 0, "text/", 0, 5, true, CultureInfo.InvariantCulture) == 0 &&
                    fContentType.IndexOf("charset=") < 0 &&
                    fCharset.Length > 0)
                {
                    contentType += "; charset=" + fCharset;
                }

                if (contentType.Length > 0)
                {
                    // This has to happen before fSendHeaders is cleared, because AddHeader throws
                    // after that.
                    AddHeader("Content-Type", contentType, true);
                }

                StringBuilder sb = new StringBuilder();

                sb.AppendFormat(CultureInfo.InvariantCulture, "HTTP/1.1 {0} {1}\r\n",
                    ((int)fStatusCode).ToString(CultureInfo.InvariantCulture), fStatusDescription);

                for (int i = 0; i < fHeaders.Count; i++)
                {
                    string key = fHeaders.GetKey(i);
                    string[] values = fHeaders.GetValues(i);
                    for (int j = 0; j < values.Length; j++)
                    {
                        sb.AppendFormat("{0}: {1}\r\n", key, values[j]);
                    }
                }

                sb.Append("\r\n");

                // The status line and headers are encoded as ASCII, whatever the body charset.
                byte[] data = Encoding.ASCII.GetBytes(sb.ToString());
                BufferedWrite(data, 0, data.Length);

                fSendHeaders = false;
            }
        }

        /// <summary>
        /// Compares exactly with "utf-8" and "us-ascii", case included; every other charset, and an
        /// empty one, gives code page 1252.
        /// </summary>
        Encoding GetEncoding()
        {
            if (fCharset == Encoding.UTF8.WebName)
            {
                return Encoding.UTF8;
            }
            else if (fCharset == Encoding.ASCII.WebName)
            {
                return Encoding.ASCII;
            }

            return Encoding.GetEncoding(1252);
        }

        /// <summary>
        /// Does nothing once headers are sent, because the status can no longer change. Since every
        /// body write sends headers first, pending headers mean no body bytes exist yet, and the
        /// reason becomes the whole UTF-8 text body.
        /// </summary>
        internal void SendError(HttpStatusCode statusCode, string reason)
        {
            if (fSendHeaders)
            {
                StatusCode = statusCode;
                StatusDescription = reason;

                ContentType = "text/plain; charset=utf-8";
                byte[] data = Encoding.UTF8.GetBytes(reason);
                BinaryWrite(data, 0, data.Length);
            }
        }

        private Socket fSocket;
        private HttpStatusCode fStatusCode;
        private string fStatusDescription;
        private NameValueCollection fHeaders;
        private string fContentType;
        private string fCharset;
        /// <summary>
        /// True until SendHeaders has written the header block.
        /// </summary>
        private bool fSendHeaders = true;
        private byte[] fBuffer = new byte[4096];
        /// <summary>
        /// Number of bytes in fBuffer not yet sent.
        /// </summary>
        private int fCount = 0;
    }

    // Serves files from a folder on disk
    internal class FileSystemHandler : ILocalHttpHandler, IAspStreamer
    {
        /// <summary>
        /// aspCache is null if this handler was registered before Start.
        /// </summary>
        public FileSystemHandler(string systemPath, AspCache aspCache)
        {
            fSystemPath = systemPath;
            fAspCache = aspCache;
        }

        /// <summary>
        /// Accepts only GET and POST, and answers 501 otherwise. An existing .aspx file is compiled
        /// once per modification time and run from the cache; any other file is streamed with a
        /// content type taken from the registry. Failures give 500 only if headers are still
        /// pending.
        /// </summary>
        public void ProcessRequest(LocalHttpContext context)
        {
            LocalHttpRequest request = context.Request;
            LocalHttpResponse response = context.Response;

            try
            {
                if (request.HttpMethod == "GET" || request.HttpMethod == "POST")
                {
                    string path = request.LocalPath;
                    // Turns URL separators into the system's before the extension and file name
                    // are worked out.
                    path = path.Replace('/', Path.DirectorySeparatorChar);
                    string extension = System.IO.Path.GetExtension(path);
                    // The result is null when the path leaves the folder, and File.Exists(null)
                    // returns false, so such requests get 404.
                    string fileName = GetFileName(path);
                    if (File.Exists(fileName))
                    {
                        if (String.Compare(extension, ".aspx", true, CultureInfo.InvariantCulture) == 0)
                        {
                            DateTime lastWriteTime = File.GetLastWriteTime(fileName);
                            // The key holds the last write time, so an edited file gets a new key
                            // and is compiled again.
                            string key = String.Format(CultureInfo.InvariantCulture, "{0}:{1}", fileName, lastWriteTime.ToString());
                            AspScript script = fAspCache[key];
                            if (script == null)
                            {
                                // generate the script and add it to the cache
                                string resourceClassName = "Tx.AspFileScripts.AspPageClass";
                                AspCompiler compiler = new AspCompiler();
                                // The preprocessor receives this handler as its IAspStreamer,
                                // whose Exists and Open resolve paths within the same folder.
                                AspPreprocessorResults results = compiler.Preprocess(this, path, resourceClassName);
                                CompilerResults codeResults;
                                codeResults = compiler.Compile(results, null);

                                script = new AspScript(results, codeResults);
                                fAspCache.Add(key, script);
                            }

                            script.ProcessRequest(context);
                        }
                        else
                        {
                            if (File.Exists(fileName))
                            {
                                // Guess the content type from the registry
                                RegistryKey key = Registry.ClassesRoot.OpenSubKey(extension);
                                if (key != null)
                                {
                                    response.ContentType = key.GetValue("Content Type", String.Empty) as string;
                                    key.Close();
                                }

                                // stream the file back to the client
                                Stream stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                                try
                                {
                                    // Set before the first BinaryWrite, because that call sends
                                    // the headers.
                                    response.AddHeader("Content-Length", stream.Length.ToString(CultureInfo.InvariantCulture));

                                    byte[] data = new byte[4096];
                                    int n;
                                    // Stops reading once the client has disconnected.
                                    while (response.IsClientConnected && (n = stream.Read(data, 0, data.Length)) > 0)
                                    {
                                        response.BinaryWrite(data, 0, n);
                                    }
                                }
                                finally
                                {
                                    if (stream != null) stream.Dispose();
                                }
                            }
                        }
                    }
                    else
                    {
                        response.SendError(HttpStatusCode.NotFound, "Not Found");
                    }
                }
                else
                {
                    response.SendError(HttpStatusCode.NotImplemented, "Not Implemented");
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(String.Format(CultureInfo.InvariantCulture, "Error processing FileSystemHandler request: {0}", ex.Message));
                response.SendError(HttpStatusCode.InternalServerError, "Internal Server Error");
            }
        }

        /// <summary>
        /// Uses the same mapping as requests, so a path outside the folder reports false.
        /// </summary>
        public bool Exists(string path)
        {
            return File.Exists(GetFileName(path));
        }

        /// <summary>
        /// A path outside the folder gives a null file name, which File.Open rejects with an
        /// exception.
        /// </summary>
        public Stream Open(string path)
        {
            return File.Open(GetFileName(path), FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>
        /// Maps a request path into the folder, or returns null when the result lies outside it.
        /// With folder "C:\site", "/a/b.htm" gives "C:\site\a\b.htm", while "..\x" resolves to
        /// "C:\x" and gives null. Comparing against the base plus a backslash keeps "C:\site2" from
        /// matching "C:\site". The system's separator is used, so it works the same with '/'.
        /// </summary>
        private string GetFileName(string path)
        {
            path = path.Replace('/', Path.DirectorySeparatorChar);
            // Leading separators are trimmed, because Path.Combine would otherwise treat the path
            // as rooted and drop the folder.
            path = path.Trim(new char[] { Path.DirectorySeparatorChar });
            string basePath = Path.GetFullPath(String.IsNullOrEmpty(fSystemPath) ? "." : fSystemPath).TrimEnd(Path.DirectorySeparatorChar);
            path = Path.GetFullPath(Path.Combine(fSystemPath, path));
            if (String.Compare(path, basePath, StringComparison.OrdinalIgnoreCase) != 0 &&
                !path.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return path;
        }

        private string fSystemPath;
        private AspCache fAspCache;
    }
}
