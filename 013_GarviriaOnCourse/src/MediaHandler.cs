/*
 * Serves local media files and zip contents to embedded browsers through the built-in local web
 * server. GetMediaFileUrl turns a disk path into either a file URL or an HTTP URL under
 * MEDIA_PATH, writing colons and a leading double slash as '|' so the path survives in a URL, and
 * HandleMediaHttpRequest turns that back into a path. For a GET it wraps media files in a player
 * page, redirects a zip file to its index page, streams other files with a registry-derived
 * content type, or, when the path runs into a zip archive, streams the matching entry; anything
 * else gets 404, and other methods get 501. The HTTP URLs only resolve after Initialize has
 * registered the handler.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.Windows.Forms;

using Garviria.OnCourse.Web;

using ICSharpCode.SharpZipLib.Zip;

namespace Garviria.OnCourse
{
    /// <summary>
    /// Handles media streaming and playback.
    /// </summary>
    public static class MediaHandler
    {
        /// <summary>
        /// Format string where {0} is the media path and {1} is the page background color.
        /// </summary>
        private const string MEDIA_WRAPPER_HTML = 
            "<html><body bgcolor=\"{1}\">"
            + "<object id=\"MediaPlayer\"classid=\"clsid:6bf52a52-394a-11d3-b153-00c04f79faa6\"type=\"video/x-ms-wma\" width=\"100%\" height=\"100%\">"
            + "<param name=\"enableContextMenu\" value=\"true\" />"
            + "<param name=\"windowlessvideo\" value=\"false\" />"
            + "<param name=\"autostart\" value=\"true\" />"
            + "<param name=\"showFrame\" value=\"true\" />"
            + "<param name=\"stretchtofit\" value=\"true\" />"
            + "<param name=\"url\" value=\"{0}\" />"
            + "<param name=\"uimode\" value=\"full\" />"
            + "<embed id=\"embeddedVisualMedia\"src=\"{0}\" scale=\"ASPECT\" autoplay=\"true\"controller=\"true\" loop=\"false\"pluginspage=\"http://www.microsoft.com/windows/windowsmedia/\"></embed>"
            + "</object><body></html>";

        public const string MEDIA_PATH = "/embedded-media";

        public static void Initialize()
        {
            WebServer.DefaultWebServer.RegisterHttpHandler(MEDIA_PATH, HandleMediaHttpRequest);
            // A second route that hands the web server the executing assembly and a resource name
            // prefix.
            WebServer.DefaultWebServer.RegisterHttpHandler("/OnCourse/Assembly", Assembly.GetExecutingAssembly(), "Garviria.OnCourse.Resources");
        }

        public static string GetMediaFileUrl(string fullPath)
        {
            // Every colon becomes '|', so "C:\Music\a.mp3" becomes "C|\Music\a.mp3" before either
            // branch runs.
            string path = fullPath.Replace(':', '|');
            // Any path containing ".zip" goes through the web server, including paths inside an
            // archive such as "C:\pack.zip\docs\index.htm".
            if (IsEmbeddedMediaExtension(Path.GetExtension(fullPath)) || fullPath.ToLowerInvariant().Contains(".zip"))
            {
                // Encode a leading double slash as "||"
                if (path.StartsWith(@"\\") || path.StartsWith("//"))
                {
                    // A UNC path "\\server\share\a.mp3" becomes "||server\share\a.mp3"; the
                    // request handler turns "||" back into a double backslash.
                    path = "||" + path.Substring(2);
                }

                WebServer ws = WebServer.DefaultWebServer;
                path = String.Format(CultureInfo.InvariantCulture,
                    "http://{0}:{1}{2}/{3}",
                        ws.Address, ws.Port, MEDIA_PATH, path.Replace('\\', '/'));
            }
            else
            {
                // Eliminate leading double-backslash
                if (path.StartsWith(@"\\") || path.StartsWith(@"//"))
                {
                    path = path.Substring(1);
                }
                else if (path.StartsWith("/"))
                {
                    // A rooted path of this system: /home/a.txt becomes file:///home/a.txt.
                    path = path.Substring(1);
                }

                path = String.Format(CultureInfo.InvariantCulture, "file:///{0}", path.Replace('\\', '/'));
            }
            return path;
        }

        private static bool IsEmbeddedMediaExtension(string extension)
        {
            // Expects the dot-prefixed extension that Path.GetExtension returns; the match ignores
            // case, and an empty extension is never media.
            if (extension.Length > 0)
            {
                switch (extension.ToLowerInvariant())
                {
                    case ".mp3":
                    case ".wma":
                    case ".wmv":
                    case ".wav":
                    case ".mpeg":
                    case ".mpg":
                    case ".midi":
                    case ".mid":
                    case ".avi":
                        return true;
                }
            }
            return false;
        }

        public static void HandleMediaHttpRequest(LocalHttpRequest request, LocalHttpResponse response)
        {
            // Unescaping comes first because the browser may percent-encode '|'; forward slashes
            // then become the local separator.
            string path = Uri.UnescapeDataString(request.LocalPath).Replace('/', Path.DirectorySeparatorChar);
            while (path.StartsWith(@"\"))
            {
                path = path.Substring(1);
            }
            // Reverses the URL encoding: "||server\share" becomes "\\server\share" and "C|\Music"
            // becomes "C:\Music".
            path = path.Replace(@"||", @"\\").Replace('|', ':');

            HandleMediaHttpRequest(request, response, path);
        }

        public static void HandleMediaHttpRequest(LocalHttpRequest request, LocalHttpResponse response, string path)
        {
            HandleMediaHttpRequest(request, response, path, true);
        }

        public static void HandleMediaHttpRequest(LocalHttpRequest request, LocalHttpResponse response, string path, bool mediaExpansion)
        {
            int bytesRead;

            // Only GET is served; any other method gets a 501 response.
            if (request.HttpMethod == "GET")
            {
                if (File.Exists(path))
                {
                    string extension = Path.GetExtension(path).ToLowerInvariant();

                    // With mediaExpansion on, media files are not streamed but wrapped in the
                    // player page, with the window background color in HTML form.
                    if (mediaExpansion && IsEmbeddedMediaExtension(extension))
                    {
                        response.ContentType = "text/html";
                        string mediaWrapperHtml = String.Format(CultureInfo.InvariantCulture, MEDIA_WRAPPER_HTML, path, ColorTranslator.ToHtml(SystemColors.Window));
                        response.Write(mediaWrapperHtml);
                    }
                    else
                    {
                        if (extension == ".zip")
                        {
                            string zipFilePath = path.Replace('/', Path.DirectorySeparatorChar);
                            ZipFile zf = new ZipFile(zipFilePath);
                            try
                            {
                                bool foundDefaultEntry = false;
                                string defaultEntryName = String.Empty;
                                // The first name found, tried in this order and ignoring case,
                                // wins.
                                foreach (string entryName in new string[] { "index.htm", "index.html", "default.htm", "default.html" })
                                {
                                    if (zf.FindEntry(entryName, true) >= 0)
                                    {
                                        defaultEntryName = entryName;
                                        foundDefaultEntry = true;
                                        break;
                                    }
                                }
                                if (foundDefaultEntry)
                                {
                                    // Redirects to the archive URL plus the entry name, so the
                                    // next request resolves through the zip-entry path below; the
                                    // finally block still closes the archive.
                                    response.Redirect(request.RawUrl + "/" + defaultEntryName);
                                    return;
                                }
                            }
                            finally
                            {
                                zf.Close();
                                zf = null;
                            }
                        }

                        // The content type comes from the extension's "Content Type" value under
                        // HKEY_CLASSES_ROOT; if the key or value is missing, ContentType keeps
                        // whatever it already had.
                        RegistryKey keyForType = Registry.ClassesRoot.OpenSubKey(extension);
                        if (keyForType != null)
                        {
                            response.ContentType = keyForType.GetValue("Content Type", "") as string;
                            keyForType.Close();
                        }

                        using (Stream outputStream = DataFile.OpenForRead(path))
                        {

                            // Dump out bytes with buffer
                            response.AddHeader("Content-Length", outputStream.Length.ToString(CultureInfo.InvariantCulture));

                            byte[] buffer = new byte[4 * 1024];
                            // Streams in 4 KB chunks and stops early if the client disconnects.
                            while (response.IsClientConnected && (bytesRead = outputStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                response.BinaryWrite(buffer, 0, bytesRead);
                            }
                        }
                    }
                }
                else
                {
                    // A relative path is taken as relative to the folder of the executing
                    // assembly.
                    if (!Path.IsPathRooted(path))
                    {
                        string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                        codeBase = new Uri(codeBase).LocalPath;
                        path = Path.Combine(Path.GetDirectoryName(codeBase), path);
                    }

                    string pathName = path;
                    string pathExtra = String.Empty;

                    // Walks up the path, moving each trailing segment into pathExtra until it
                    // reaches an existing file or a segment ending in .zip. Example:
                    // "C:\pack.zip\docs\index.htm" stops at "C:\pack.zip" with pathExtra
                    // "docs\index.htm". GetDirectoryName returns null at a root, which ends the
                    // loop.
                    while (pathName != null && pathName.Trim('/', '\\').Length > 0
                        && !File.Exists(pathName) && Path.GetExtension(pathName).ToLowerInvariant() != ".zip")
                    {
                        pathExtra = Path.Combine(Path.GetFileName(pathName), pathExtra);
                        pathName = Path.GetDirectoryName(pathName);
                    }

                    if (pathName != null && pathName.Length > 0 && File.Exists(pathName))
                    {
                        pathName = pathName.Replace('/', Path.DirectorySeparatorChar);
                        // Zip entry names use forward slashes with no leading slash, so pathExtra
                        // becomes "docs/index.htm".
                        pathExtra = pathExtra.Replace('\\', '/').Trim('/');

                        ZipFile zf = new ZipFile(pathName);
                        try
                        {
                            string entryName = pathExtra;
                            // Looks up the entry ignoring case; if it is not found, the archive is
                            // closed and the request falls through to 404.
                            if (zf.FindEntry(entryName, true) >= 0)
                            {
                                ZipEntry ze = zf.GetEntry(entryName);

                                string extension = Path.GetExtension(entryName);

                                RegistryKey keyForType = Registry.ClassesRoot.OpenSubKey(extension);
                                if (keyForType != null)
                                {
                                    response.ContentType = keyForType.GetValue("Content Type", "") as string;
                                    keyForType.Close();
                                }

                                using (Stream sr = zf.GetInputStream(ze))
                                {
                                    long uncompressedSize = ze.Size;
                                    long totalBytesRead = 0;
                                    response.AddHeader("Content-Length", uncompressedSize.ToString(CultureInfo.InvariantCulture));

                                    byte[] buffer = new byte[4 * 1024];
                                    // Reads are capped at the entry's uncompressed size, so at
                                    // most ze.Size bytes are written, matching Content-Length; the
                                    // loop also stops if the client disconnects.
                                    while (response.IsClientConnected && (bytesRead = sr.Read(buffer, 0,
                                        (int) Math.Min(buffer.Length, uncompressedSize - totalBytesRead))) > 0 && totalBytesRead < uncompressedSize)
                                    {
                                        response.BinaryWrite(buffer, 0, bytesRead);
                                        totalBytesRead += bytesRead;
                                    }
                                }
                                return;
                            }
                        }
                        finally
                        {
                            zf.Close();
                            zf = null;
                        }
                    }

                    // Reached when no existing file or archive entry matches the path.
                    response.StatusCode = System.Net.HttpStatusCode.NotFound;
                    response.StatusDescription = "Not Found";
                    response.Write("404 Not Found");
                }
            }
            else
            {
                response.StatusCode = System.Net.HttpStatusCode.NotImplemented;
                response.StatusDescription = "Not Implemented";
                response.Write("501 Not Implemented");
            }
        }

        public static bool IsImageExtension(string extension)
        {
            // Decoder extensions come as lists such as "*.BMP;*.DIB", which become ".bmp" and
            // ".dib"; the list is rebuilt on every call.
            ImageCodecInfo[] imageCoders = ImageCodecInfo.GetImageDecoders();
            ArrayList list = new ArrayList();
            foreach (ImageCodecInfo coder in imageCoders)
            {
                string coderExtension = coder.FilenameExtension.Replace("*", "").ToLower(CultureInfo.CurrentCulture);
                list.AddRange(coderExtension.Split(';'));
            }
            // The argument must include its leading dot; the match ignores case, so ".JPG" matches
            // when a decoder lists "*.JPG".
            return list.Contains(extension.ToLower(CultureInfo.CurrentCulture));
        }
    }
}
