/*
 * The stand-in Outlook program's folder web view: it reads the page at a folder's WebViewURL and
 * creates the control that each of the page's <object classid="Assembly.dll#Namespace.Class"> names,
 * from the page's own folder; several are stacked top to bottom, each as high as its height
 * attribute says (percent or pixels). It renders nothing else of the page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace OutlookHost
{
    public static class WebView
    {
        private static readonly Regex s_classId = new Regex("<object[^>]*classid\\s*=\\s*[\"']([^\"'#]+)#([^\"']+)[\"'][^>]*>", RegexOptions.IgnoreCase);
        private static readonly Regex s_height = new Regex("height\\s*=\\s*[\"']?(\\d+)(%?)", RegexOptions.IgnoreCase);

        /// <summary>The page's file path for a URL (a path, or a file: URL).</summary>
        public static string PagePath(string url)
        {
            if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                return new Uri(url).LocalPath;
            }
            return url.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// The control the page names, or a panel of the controls when it names several; throws when
        /// the page or a class cannot be had.
        /// </summary>
        public static Control CreateControl(string url)
        {
            string path = PagePath(url);
            MatchCollection objects = s_classId.Matches(File.ReadAllText(path));
            if (objects.Count == 0)
            {
                throw new InvalidOperationException("The page " + path + " names no control.");
            }
            List<Control> controls = new List<Control>();
            foreach (Match match in objects)
            {
                string assemblyFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), match.Groups[1].Value.Trim());
                Assembly assembly = File.Exists(assemblyFile) ? Assembly.LoadFrom(assemblyFile) : Assembly.Load(Path.GetFileNameWithoutExtension(assemblyFile));
                controls.Add((Control)Activator.CreateInstance(assembly.GetType(match.Groups[2].Value.Trim(), true)));
            }
            if (controls.Count == 1)
            {
                return controls[0];
            }
            TableLayoutPanel page = new TableLayoutPanel();
            page.ColumnCount = 1;
            page.RowCount = controls.Count;
            for (int i = 0; i < controls.Count; i++)
            {
                Match height = s_height.Match(objects[i].Value);
                page.RowStyles.Add(!height.Success ? new RowStyle(SizeType.Percent, 100)
                    : new RowStyle(height.Groups[2].Value == "%" ? SizeType.Percent : SizeType.Absolute, float.Parse(height.Groups[1].Value)));
                controls[i].Dock = DockStyle.Fill;
                page.Controls.Add(controls[i], 0, i);
            }
            return page;
        }
    }
}
