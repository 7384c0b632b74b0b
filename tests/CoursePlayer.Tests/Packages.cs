/*
 * Writes the two-item course packages the tests open: a folder holding imsmanifest.xml and two
 * pages, or the same files in a .zip.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace CoursePlayer.Tests
{
    internal static class Packages
    {
        /// <summary>
        /// Other tests patch this text with string.Replace, so they rely on its exact substrings:
        /// the one-line I2 item, "&lt;title&gt;One&lt;/title&gt;&lt;/item&gt;",
        /// "&lt;resources&gt;", "&lt;/organizations&gt;", the manifest's opening tag and the single
        /// flow="true" in the organization's control mode. Items I1 and I2 point at resources R1
        /// and R2, which are one.html and two.html, and ORG is both the only organization and the
        /// default one.
        /// </summary>
        public const string Manifest =
@"<?xml version=""1.0"" encoding=""utf-8""?>
<manifest identifier=""M1"" version=""1.0"" xmlns=""http://www.imsglobal.org/xsd/imscp_v1p1"" xmlns:adlcp=""http://www.adlnet.org/xsd/adlcp_v1p3"" xmlns:imsss=""http://www.imsglobal.org/xsd/imsss"" xmlns:adlseq=""http://www.adlnet.org/xsd/adlseq_v1p3"">
  <metadata><schema>ADL SCORM</schema><schemaversion>2004 3rd Edition</schemaversion></metadata>
  <organizations default=""ORG"">
    <organization identifier=""ORG"">
      <title>Two Items</title>
      <item identifier=""I1"" identifierref=""R1""><title>One</title></item>
      <item identifier=""I2"" identifierref=""R2""><title>Two</title></item>
      <imsss:sequencing><imsss:controlMode choice=""true"" flow=""true""/></imsss:sequencing>
    </organization>
  </organizations>
  <resources>
    <resource identifier=""R1"" type=""webcontent"" adlcp:scormType=""sco"" href=""one.html""><file href=""one.html""/></resource>
    <resource identifier=""R2"" type=""webcontent"" adlcp:scormType=""sco"" href=""two.html""><file href=""two.html""/></resource>
  </resources>
</manifest>";

        public static string NewRoot()
        {
            // A GUID in "N" format is 32 hex digits with no hyphens, so each call gets its own
            // folder and tests never see each other's packages; nothing in this class deletes it.
            string root = Path.Combine(Path.GetTempPath(), "courses-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            return root;
        }

        /// <summary>Writes the package as folder name under root and returns its path.</summary>
        public static string Folder(string root, string name, string manifest = Manifest)
        {
            // Existing files are overwritten, so writing "pkg" again with another manifest
            // replaces the earlier package in place.
            string dir = Path.Combine(root, name);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "imsmanifest.xml"), manifest);
            File.WriteAllText(Path.Combine(dir, "one.html"), "<html><body>Page one</body></html>");
            File.WriteAllText(Path.Combine(dir, "two.html"), "<html><body>Page two</body></html>");
            return dir;
        }

        /// <summary>Writes the package as name.zip under root and returns its path.</summary>
        public static string Zip(string root, string name, string manifest = Manifest)
        {
            string path = Path.Combine(root, name + ".zip");
            // The pages hold the same text as in Folder, so a test can look for "Page one"
            // whichever form it opened. Entries added after BeginUpdate reach the file only at
            // CommitUpdate.
            using (ZipFile zip = ZipFile.Create(path))
            {
                zip.BeginUpdate();
                zip.Add(new StringSource(manifest), "imsmanifest.xml");
                zip.Add(new StringSource("<html><body>Page one</body></html>"), "one.html");
                zip.Add(new StringSource("<html><body>Page two</body></html>"), "two.html");
                zip.CommitUpdate();
            }
            return path;
        }

        /// <summary>
        /// Hands a string to SharpZipLib as UTF-8 bytes; GetSource builds a new stream on each
        /// call, so every read starts at the beginning of the text.
        /// </summary>
        private class StringSource : IStaticDataSource
        {
            private readonly string fText;
            public StringSource(string text) { fText = text; }
            public Stream GetSource() { return new MemoryStream(System.Text.Encoding.UTF8.GetBytes(fText)); }
        }
    }
}
