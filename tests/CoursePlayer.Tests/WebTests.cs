/*
 * The local web server: /ping and a folder handler serving a page (404 for a missing one); and
 * the HTML tag parser the ink paste uses. (.aspx pages compile against the entry program's
 * folder, which a test host lacks: they are tried from the program.)
 */
using System;
using System.IO;
using System.Net;
using Garviria.OnCourse.Web;
using Xunit;

namespace CoursePlayer.Tests
{
    /// <summary>
    /// Starts a WebServer with one folder handler under /scorm over a fresh root folder, fetches
    /// paths over HTTP through the Get helper, and checks bodies and status codes. It then drives
    /// HtmlParser one character at a time. Each Parse call returns either a decoded text character
    /// or '\0' when it has read a tag, and GetTag then returns that tag. Each server test stops the
    /// server and deletes the root in finally, so a failed assertion leaves no listener or folder
    /// behind.
    /// </summary>
    public class WebTests
    {
        /// <summary>
        /// Returns the body and sets the status. For a non-success status GetResponse throws
        /// WebException, so the code is taken from the exception's Response and the body is null.
        /// </summary>
        private static string Get(WebServer server, string path, out HttpStatusCode status)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}{1}", server.LocalEndPoint, path));
            // With no proxy the request goes straight to the local endpoint rather than through
            // any system proxy settings.
            request.Proxy = null;
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    status = response.StatusCode;
                    return reader.ReadToEnd();
                }
            }
            catch (WebException e)
            {
                status = ((HttpWebResponse)e.Response).StatusCode;
                return null;
            }
        }

        [Fact]
        public void WebServer_AnswersPingAndServesFolderPages()
        {
            string root = Packages.NewRoot();
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            File.WriteAllText(Path.Combine(root, "sub", "page.html"), "<p>hello</p>");
            WebServer server = new WebServer();
            // The handler maps the /scorm prefix onto root, so /scorm/sub/page.html reads
            // root/sub/page.html.
            server.RegisterHttpHandler("/scorm", root);
            server.Start();
            try
            {
                HttpStatusCode status;
                Assert.Equal("pong", Get(server, "/ping", out status));
                Assert.Equal("<p>hello</p>", Get(server, "/scorm/sub/page.html", out status));
                Assert.Equal(HttpStatusCode.OK, status);
                // The body is ignored here, since a 404 comes back through the WebException path
                // and Get returns null.
                Get(server, "/scorm/sub/missing.html", out status);
                Assert.Equal(HttpStatusCode.NotFound, status);
            }
            finally
            {
                server.Stop();
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void WebServer_ServesANameWithAPlusAndAnswers404WhereNoHandlerIs()
        {
            string root = Packages.NewRoot();
            // The name holds '+', so the request for /scorm/c++.html succeeds only if the server
            // keeps '+' in the path rather than reading it as a space.
            File.WriteAllText(Path.Combine(root, "c++.html"), "<p>plus</p>");
            WebServer server = new WebServer();
            server.RegisterHttpHandler("/scorm", root);
            server.Start();
            try
            {
                HttpStatusCode status;
                Assert.Equal("<p>plus</p>", Get(server, "/scorm/c++.html", out status));
                // "/" lies outside the /scorm prefix and is not /ping, so no handler answers it
                // and the server returns 404.
                Get(server, "/", out status);
                Assert.Equal(HttpStatusCode.NotFound, status);
            }
            finally
            {
                server.Stop();
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void HtmlParser_ReadsTagsAttributesAndEntities()
        {
            HtmlParser parser = new HtmlParser();
            // &amp; decodes to '&' and &#65; to 'A', giving the text "a & b" plus "A". The img tag
            // and the comment each yield one '\0', so tags[0] is img and tags[1] is the comment.
            parser.Source = "a &amp; b<img src=\"x.png\" alt='A B' checked width=10><!--c-->&#65;";
            string text = "";
            var tags = new System.Collections.Generic.List<AttributeList>();
            while (!parser.Eof())
            {
                char c = parser.Parse();
                if (c == '\0')
                    tags.Add(parser.GetTag());
                else
                    text += c;
            }
            Assert.Equal("a & bA", text);
            Assert.Equal("img", tags[0].Name);
            // Attribute lookup ignores case: "SRC" finds src.
            Assert.Equal("x.png", tags[0]["SRC"].Value);
            Assert.Equal("A B", tags[0]["alt"].Value);
            // Delim records the quote that wrapped the value. Unquoted width=10 still reads "10".
            Assert.Equal('\'', tags[0]["alt"].Delim);
            Assert.Equal("10", tags[0]["width"].Value);
            // An attribute with no '=' is present but has a null Value.
            Assert.Null(tags[0]["checked"].Value);
            // A comment comes back as a tag whose Name is all of its text between '<' and '>'.
            Assert.Equal("!--c--", tags[1].Name);

            parser.Source = "<a href=\"u\" x=y>";
            parser.Parse();
            // BuildTag prints the last tag read back as text, keeping each attribute's quoting as
            // read: href quoted and x bare.
            Assert.Equal("<a href=\"u\" x=y>", parser.BuildTag());
        }

        [Fact]
        public void HtmlParser_DecodesANumericEntityAboveFFFFAsASurrogatePairAndPast10FFFFAsFFFD()
        {
            HtmlParser parser = new HtmlParser();
            // 128512 is 0x1F600, above 0xFFFF, so it comes out as two UTF-16 chars over two Parse
            // calls. 0x110000 lies past the last code point and becomes U+FFFD.
            parser.Source = "&#128512;x&#x110000;&#x1F600;";
            string text = "";
            while (!parser.Eof())
                text += parser.Parse();
            Assert.Equal("\U0001F600x\uFFFD\U0001F600", text);
        }
    }
}
