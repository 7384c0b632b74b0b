/*
 * Starts a loopback HTTP server on a free port and drives the InternetSession client against it,
 * checking status, content type, a header echoing the sent user agent, the body, that a closed
 * response throws, and that a 404 arrives as a response.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Garviria.Win32;
using Xunit;

namespace OnCourse.Tests
{
	/// <summary>
	/// The HTTP client of 002 that the start's /ping check runs on.
	/// </summary>
	public class HttpTests
	{
		private static HttpListener Serve(out string prefix)
		{
			// Port 0 makes the system pick a free port; the probe is stopped so the HttpListener
			// can bind it.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			prefix = "http://127.0.0.1:" + port + "/";
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();
			ThreadPool.QueueUserWorkItem(delegate
			{
				while (listener.IsListening)
				{
					HttpListenerContext context;
					// GetContext throws once the listener stops, which ends this worker loop.
					try { context = listener.GetContext(); } catch { return; }
					bool ping = context.Request.Url.AbsolutePath == "/ping";
					byte[] body = Encoding.ASCII.GetBytes(ping ? "pong" : "missing");
					context.Response.StatusCode = ping ? 200 : 404;
					context.Response.ContentType = "text/plain; charset=utf-8";
					// Echoing the User-Agent lets the test see the session's agent string.
					context.Response.AddHeader("X-Agent", context.Request.UserAgent ?? string.Empty);
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
			});
			return listener;
		}

		[Fact]
		public void ResponseGivesStatusTypeHeadersAndBodyAndRefusesUseAfterClose()
		{
			string prefix;
			HttpListener listener = Serve(out prefix);
			try
			{
				using (InternetSession session = new InternetSession("OnCourseTest/1.0"))
				{
					HttpResponse pong = session.CreateRequest(prefix + "ping").GetResponse();
					Assert.Equal(HttpStatusCode.OK, pong.StatusCode);
					// Only the first ten characters are compared, so the charset suffix is
					// ignored.
					Assert.Equal("text/plain", pong.GetContentType(string.Empty).Substring(0, 10));
					Assert.Equal("OnCourseTest/1.0", pong.GetHeader("X-Agent", null));
					Assert.Null(pong.GetHeader("X-None", null));
					byte[] buffer = new byte[100];
					Assert.Equal("pong", Encoding.ASCII.GetString(buffer, 0, pong.Read(buffer, 0, buffer.Length)));
					pong.Close();
					Assert.Throws<ObjectDisposedException>(delegate { pong.GetContentType(string.Empty); });

					// An error status is a response to read, not an exception.
					using (HttpResponse missing = session.CreateRequest(prefix + "other").GetResponse())
					{
						Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
					}
				}
			}
			finally
			{
				// Stopping here also ends the background loop.
				listener.Stop();
			}
		}
	}
}
