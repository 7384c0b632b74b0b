/*
 * The managed halves of InternetSession, HttpResponse, WebBrowserFrame and IndexFilter. The
 * original ran over WinINet, urlmon and the system's document filters; here HTTP goes through
 * the framework's own HttpWebRequest (a session or response "handle" is a GCHandle to the managed
 * object), MIME types are sniffed from the data, and text files are read by a plain text filter.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace Garviria.Win32
{
	public partial class InternetSession
	{
		unsafe public InternetSession(string userAgent)
		{
			m_UserAgent = userAgent;
			// The session handle is a GCHandle to the user-agent string. HttpResponse reads the
			// agent back through it, and InternetCloseHandle frees it; a string is not
			// IDisposable, so freeing the handle is all that happens.
			m_hSession = (void*)GCHandle.ToIntPtr(GCHandle.Alloc(userAgent));
		}

		~InternetSession()
		{
			Dispose(false);
		}

		public string UserAgent { get { return m_UserAgent; } }

		public static string GetUserAgent()
		{
			return "Mozilla/4.0 (compatible; MSIE 7.0; Garviria.Win32)";
		}

		unsafe internal static void InternetCloseHandle(void* h)
		{
			// The target is read before Free because a freed handle no longer gives its target. A
			// disposable target, such as the response or its stream, is disposed after the handle
			// is released.
			GCHandle handle = GCHandle.FromIntPtr(new IntPtr(h));
			IDisposable target = handle.Target as IDisposable;
			handle.Free();
			if (target != null) {
				target.Dispose();
			}
		}

		/// <summary>
		/// Names the MIME type of a file from its first bytes, else from its extension, else the
		/// proposed type.
		/// </summary>
		public static string FindMimeFromData(string url, byte[] buffer, int index, int count, string proposedMime)
		{
			// Only the first 256 bytes are decoded, with leading whitespace trimmed and the text
			// lower-cased, so "<HTML" after a blank line still matches. ASCII decoding turns bytes
			// above 0x7F into '?', so signatures with high bytes are compared on the raw bytes
			// through StartsWith instead.
			string head = Encoding.ASCII.GetString(buffer, index, Math.Min(count, 256)).TrimStart().ToLowerInvariant();
			if (StartsWith(buffer, index, count, 0x89, 0x50, 0x4E, 0x47)) return "image/png";
			if (StartsWith(buffer, index, count, 0xFF, 0xD8)) return "image/jpeg";
			if (head.StartsWith("gif8")) return "image/gif";
			if (head.StartsWith("bm")) return "image/bmp";
			if (head.StartsWith("%pdf")) return "application/pdf";
			if (StartsWith(buffer, index, count, 0x50, 0x4B, 0x03, 0x04)) return "application/x-zip-compressed";
			if (head.StartsWith("{\\rtf")) return "text/richtext";
			if (head.StartsWith("<!doctype html") || head.StartsWith("<html") || head.StartsWith("<head") || head.StartsWith("<body")) return "text/html";

			// The extension is consulted only when no signature matched. A null url gives an empty
			// extension, which matches nothing.
			string ext = url == null ? string.Empty : Path.GetExtension(url).ToLowerInvariant();
			if (ext == ".htm" || ext == ".html") return "text/html";
			if (ext == ".xml") return "text/xml";

			// A control byte outside 0x09–0x0D marks the data as binary, while bytes from 0x20 up,
			// high bytes included, count as text. For example, "a\tb" gives text/plain, and one
			// 0x00 byte gives the proposed type or application/octet-stream. With count 0 the loop
			// never runs, so empty data is text/plain.
			bool text = true;
			for (int i = index; i < index + count; i++) {
				if (buffer[i] < 0x09 || (buffer[i] > 0x0D && buffer[i] < 0x20)) {
					text = false;
					break;
				}
			}
			if (text) return "text/plain";
			return (proposedMime != null && proposedMime.Length > 0) ? proposedMime : "application/octet-stream";
		}

		private static bool StartsWith(byte[] buffer, int index, int count, params int[] magic)
		{
			// With fewer bytes than the signature, StartsWith returns false rather than reading
			// past count. For example, a single 0xFF byte is not JPEG.
			if (count < magic.Length) return false;
			for (int i = 0; i < magic.Length; i++) {
				if (buffer[index + i] != magic[i]) return false;
			}
			return true;
		}
	}

	public partial class HttpResponse
	{
		private HttpWebResponse m_Response;
		private Stream m_Stream;

		unsafe internal HttpResponse(void* hSession, Uri uri, string method, uint flags, bool allowInvalidCerts,
			int sendTimeout, int receiveTimeout, ArrayList headers, string user, string password, byte[] body)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
			request.Method = method;
			request.Timeout = sendTimeout;
			request.ReadWriteTimeout = receiveTimeout;
			// Each bit is tested on its own. A clear 0x00200000 leaves redirects on, a set
			// 0x00400000 keeps the connection alive, and a clear 0x00080000 gives the request its
			// own cookie container.
			request.AllowAutoRedirect = (flags & 0x00200000) == 0;
			request.KeepAlive = (flags & 0x00400000) != 0;
			// hSession must be a handle made by the InternetSession constructor, whose target is
			// the user-agent string.
			GCHandle session = GCHandle.FromIntPtr(new IntPtr(hSession));
			request.UserAgent = session.Target as string;
			if ((flags & 0x00080000) == 0) {
				request.CookieContainer = new CookieContainer();
			}
			// Each header is split at its first colon and both halves are trimmed. Because the
			// indexer assigns, a later header of the same name replaces an earlier one.
			foreach (string header in headers) {
				int colon = header.IndexOf(':');
				request.Headers[header.Substring(0, colon).Trim()] = header.Substring(colon + 1).Trim();
			}
			if (user != null) {
				request.Credentials = new NetworkCredential(user, password);
			}
			if (allowInvalidCerts) {
				request.ServerCertificateValidationCallback = delegate { return true; };
			}
			// ContentLength has to be set before GetRequestStream, and the body is sent in full
			// before GetResponse is called.
			if (body != null) {
				request.ContentLength = body.Length;
				using (Stream s = request.GetRequestStream()) {
					s.Write(body, 0, body.Length);
				}
			}
			// An HTTP error such as a 404 still carries a response, which is kept so callers can
			// read its status and body. Only a failure with no response throws InternetException:
			// name-resolution failure maps to NameNotResolved, and every other status maps to
			// InvalidServerResponse.
			try {
				m_Response = (HttpWebResponse)request.GetResponse();
			} catch (WebException x) {
				m_Response = x.Response as HttpWebResponse;
				if (m_Response == null) {
					throw new InternetException(x.Message, x.Status == WebExceptionStatus.NameResolutionFailure
						? (int)InternetErrorCode.NameNotResolved : (int)InternetErrorCode.InvalidServerResponse);
				}
			}
			m_StatusCode = m_Response.StatusCode;
			m_StatusDescription = m_Response.StatusDescription;
			m_Stream = m_Response.GetResponseStream();
			// m_hConnect wraps the stream and m_hRequest wraps the response, so closing either
			// through InternetCloseHandle disposes its target. Read treats a null m_hRequest as
			// closed.
			m_hConnect = (void*)GCHandle.ToIntPtr(GCHandle.Alloc(m_Stream));
			m_hRequest = (void*)GCHandle.ToIntPtr(GCHandle.Alloc(m_Response));
		}

		unsafe private static void InternetCloseHandle(void* h)
		{
			InternetSession.InternetCloseHandle(h);
		}

		unsafe public override int Read(byte[] buffer, int offset, int count)
		{
			if (m_hRequest == null)
				throw new ObjectDisposedException("HttpResponse object is closed.");
			return m_Stream.Read(buffer, offset, count);
		}

		/// <summary>
		/// The known info codes map to fixed header names, and any other code looks up name. index
		/// picks among repeated values: with two Set-Cookie headers, index 1 gives the second and
		/// index 2 gives defaultValue. The raw-headers code rebuilds the status line ahead of the
		/// header block.
		/// </summary>
		private string QueryInfoString(uint info, string name, uint index, string defaultValue)
		{
			string header;
			switch (info) {
				case HttpQueryContentType: header = "Content-Type"; break;
				case HttpQueryContentLength: header = "Content-Length"; break;
				case HttpQueryDate: header = "Date"; break;
				case HttpQueryExpires: header = "Expires"; break;
				case HttpQueryLastModified: header = "Last-Modified"; break;
				case HttpQueryLocation: header = "Location"; break;
				case HttpQueryServer: header = "Server"; break;
				case HttpQuerySetCookie: header = "Set-Cookie"; break;
				case HttpQueryRawHeadersCrlf:
					return string.Format("HTTP/{0} {1} {2}\r\n{3}", m_Response.ProtocolVersion,
						(int)m_StatusCode, m_StatusDescription, m_Response.Headers.ToString());
				default: header = name; break;
			}
			string[] values = m_Response.Headers.GetValues(header);
			if (values == null || index >= values.Length) {
				return defaultValue;
			}
			return values[index];
		}

		private DateTime QueryInfoDateTime(uint info, string name, DateTime defaultValue)
		{
			// Dates are parsed with the invariant culture and adjusted to UTC. A missing or
			// unparsable header gives defaultValue.
			string value = QueryInfoString(info, name, 0, null);
			DateTime date;
			if (value != null && DateTime.TryParse(value, System.Globalization.CultureInfo.InvariantCulture,
				System.Globalization.DateTimeStyles.AdjustToUniversal, out date)) {
				return date;
			}
			return defaultValue;
		}

		private int QueryInfoInt(uint info, string name, int defaultValue)
		{
			// A value outside the int range fails TryParse and gives defaultValue. For example, a
			// Content-Length of "5000000000" comes back as defaultValue.
			string value = QueryInfoString(info, name, 0, null);
			int number;
			if (value != null && int.TryParse(value, out number)) {
				return number;
			}
			return defaultValue;
		}
	}

	internal partial class WebBrowserFrame
	{
		/// <summary>
		/// Navigate only records the url, and both LocationName and LocationUrl return it.
		/// </summary>
		private string m_LocationUrl = string.Empty;

		internal WebBrowserFrame(IWebBrowser parent)
		{
			m_Parent = parent;
			m_Frames = new WebBrowserCollection();
		}

		~WebBrowserFrame()
		{
			Dispose(false);
		}

		unsafe private void ReleaseNative()
		{
			m_pIWebBrowser = null;
		}

		public virtual void GoBack() { }
		public virtual void GoForward() { }
		public virtual void GoHome() { }
		public virtual void GoSearch() { }
		public virtual void Navigate(string url, BrowserNavigateConstants flags) { m_LocationUrl = url; }
		public virtual void Refresh(RefreshConstants level) { }
		public virtual void Stop() { }
		public virtual object Document { get { return null; } }
		public virtual bool TopLevelContainer { get { return false; } }
		public virtual int Left { get { return 0; } set { } }
		public virtual int Top { get { return 0; } set { } }
		public virtual int Width { get { return 0; } set { } }
		public virtual int Height { get { return 0; } set { } }
		public virtual string LocationName { get { return m_LocationUrl; } }
		public virtual string LocationUrl { get { return m_LocationUrl; } }
		public virtual bool Busy { get { return false; } }
		public virtual object GetProperty(string property) { return null; }
		public virtual void SetProperty(string property, object value) { }
		public virtual object Execute(Command cmd, ExecuteOption option, object arg) { return null; }
		/// <summary>
		/// Every command reports Supported, but none reports Enabled.
		/// </summary>
		public virtual CommandStatus QueryCommandStatus(Command cmd) { return CommandStatus.Supported; }
		public virtual ReadyState ReadyState { get { return ReadyState.Complete; } }
		public virtual bool Offline { get { return false; } set { } }
		public virtual bool Silent { get { return false; } set { } }
		public virtual bool RegisterAsBrowser { get { return false; } set { } }
		public virtual bool RegisterAsDropTarget { get { return false; } set { } }
		public virtual IntPtr DocumentHandle { get { return IntPtr.Zero; } }
	}

	public partial class IndexFilter
	{
		private StringReader m_Reader;
		/// <summary>
		/// The first GetChunk sets m_Chunked, so the single chunk is handed out once and later
		/// calls return null.
		/// </summary>
		private bool m_Chunked;

		private IndexFilter(string text)
		{
			m_Reader = new StringReader(text);
		}

		~IndexFilter()
		{
			Dispose(false);
		}

		/// <summary>
		/// Returns a filter over the file's text when the file holds text, else null (no filter).
		/// </summary>
		public static IndexFilter LoadFile(string path)
		{
			// Only the first 4096 bytes are sniffed. The path's extension also counts, so a .htm
			// file yields text/html and passes the check. An empty file reads 0 bytes, sniffs as
			// text/plain and gets a filter over empty text.
			byte[] buffer = new byte[4096];
			int count;
			using (FileStream stream = File.OpenRead(path)) {
				count = stream.Read(buffer, 0, buffer.Length);
			}
			string type = InternetSession.FindMimeFromData(path, buffer, 0, count, null);
			// Rich text is a text/ type but is refused, so RTF files get no filter.
			if (!type.StartsWith("text/") || type == "text/richtext") {
				return null;
			}
			// The file is read a second time, this time whole, as text.
			return new IndexFilter(File.ReadAllText(path));
		}

		/// <summary>
		/// The whole text is one text chunk; null after it.
		/// </summary>
		unsafe public IndexChunk GetChunk()
		{
			if (m_Chunked) {
				return null;
			}
			m_Chunked = true;
			tagSTAT_CHUNK chunk = new tagSTAT_CHUNK();
			// Only flags is set; every other field of the chunk stays zero.
			chunk.flags = 1;
			return new IndexChunk(&chunk);
		}

		/// <summary>
		/// The chunk's text a line at a time; null at the end of the chunk.
		/// </summary>
		public string GetText()
		{
			// Each line comes back with "\n" whatever its ending in the file, a last line without
			// one included. For example, "a\r\nb" gives "a\n", then "b\n", then null.
			string line = m_Reader.ReadLine();
			return line == null ? null : line + "\n";
		}

		protected virtual void Dispose(bool disposing)
		{
			// Dispose only drops the reader.
			m_Reader = null;
		}
	}
}
