/*
 * The stand-in Outlook program's folder web view: it reads the page at a folder's WebViewURL and
 * creates the control that the page's <object classid="Assembly.dll#Namespace.Class"> names, from
 * the page's own folder. It renders nothing else of the page.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace OutlookHost
{
    public static class WebView
    {
        private static readonly Regex s_classId = new Regex("<object[^>]*classid\\s*=\\s*[\"']([^\"'#]+)#([^\"']+)[\"']", RegexOptions.IgnoreCase);

        /// <summary>The page's file path for a URL (a path, or a file: URL).</summary>
        public static string PagePath(string url)
        {
            if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                return new Uri(url).LocalPath;
            }
            return url.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>The control the page names; throws when the page or the class cannot be had.</summary>
        public static Control CreateControl(string url)
        {
            string path = PagePath(url);
            Match match = s_classId.Match(File.ReadAllText(path));
            if (!match.Success)
            {
                throw new InvalidOperationException("The page " + path + " names no control.");
            }
            string assemblyFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), match.Groups[1].Value.Trim());
            Assembly assembly = File.Exists(assemblyFile) ? Assembly.LoadFrom(assemblyFile) : Assembly.Load(Path.GetFileNameWithoutExtension(assemblyFile));
            return (Control)Activator.CreateInstance(assembly.GetType(match.Groups[2].Value.Trim(), true));
        }
    }
}
