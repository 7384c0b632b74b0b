/*
 * Stand-in for the system HTML engine behind 002's WebBrowser control. It renders nothing: it
 * loads the document text (file, http(s), or the bytes handed to about:blank), shows its plain
 * text and its links, and reports a double-clicked link so the host raises the navigation events.
 * In edit mode (a host in design mode) the shown text can be typed over.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;

namespace BrowserSite
{
	public delegate void LinkEventHandler(object sender, string url);

	/// <summary>
	/// Shows a document as its text and the list of its links.
	/// </summary>
	public class Renderer : Control
	{
		private TextBox fText;
		private ListBox fLinks;
		private string fSource = string.Empty;
		private string fTitle = string.Empty;
		private Uri fBase;

		/// <summary>
		/// Raised when a link of the shown document is double-clicked.
		/// </summary>
		public event LinkEventHandler LinkClicked;

		public Renderer()
		{
			fText = new TextBox();
			fText.Multiline = true;
			fText.ReadOnly = true;
			fText.ScrollBars = ScrollBars.Vertical;
			fText.BackColor = SystemColors.Window;
			fText.Dock = DockStyle.Fill;

			fLinks = new ListBox();
			fLinks.Dock = DockStyle.Bottom;
			fLinks.Height = 80;
			fLinks.IntegralHeight = false;
			fLinks.DoubleClick += new EventHandler(Links_DoubleClick);

			Controls.Add(fText);
			Controls.Add(fLinks);
		}

		public string Source { get { return fSource; } }

		/// <summary>
		/// The shown document, as far as pages look into it: elements found by id, whose HTML
		/// can be replaced.
		/// </summary>
		public object Document { get { return fSource.Length > 0 ? new HtmlDocument(this) : null; } }

		/// <summary>
		/// Replaces part of the document source and shows the result.
		/// </summary>
		internal void Replace(int start, int length, string html)
		{
			Show(fSource.Substring(0, start) + html + fSource.Substring(start + length), true);
		}
		public string Title { get { return fTitle; } }
		public string PlainText { get { return fText.Text; } }

		/// <summary>
		/// Whether the shown text can be edited, as a host in design mode allows.
		/// </summary>
		public bool Editable
		{
			get { return !fText.ReadOnly; }
			set { fText.ReadOnly = !value; }
		}

		/// <summary>
		/// Whether the shown text was edited since the document was loaded.
		/// </summary>
		public bool Modified { get { return fText.Modified; } }

		/// <summary>
		/// Loads the document at url; about:blank shows the bytes of immediate (code page 1252)
		/// or nothing. Throws WebException or IOException when the document cannot be read.
		/// </summary>
		public void Load(string url, Stream immediate)
		{
			string source;
			Uri uri = new Uri(url);
			if (url == "about:blank") {
				source = string.Empty;
				if (immediate != null) {
					immediate.Position = 0;
					source = new StreamReader(immediate, Encoding.GetEncoding(1252)).ReadToEnd();
				}
			} else if (uri.IsFile) {
				source = File.ReadAllText(uri.LocalPath);
			} else if (uri.Scheme == "about") {
				source = string.Empty;
			} else {
				using (WebClient client = new WebClient()) {
					byte[] data = client.DownloadData(uri);
					source = Encoding.UTF8.GetString(data);
				}
			}
			fBase = uri;
			Show(source, IsHtml(url, source));
		}

		private static bool IsHtml(string url, string source)
		{
			string start = source.TrimStart().ToLowerInvariant();
			return start.StartsWith("<") || url.EndsWith(".htm", StringComparison.OrdinalIgnoreCase)
				|| url.EndsWith(".html", StringComparison.OrdinalIgnoreCase);
		}

		private void Show(string source, bool html)
		{
			fSource = source;
			fTitle = string.Empty;
			fLinks.Items.Clear();
			if (!html) {
				fText.Text = source.Replace("\r\n", "\n").Replace("\n", "\r\n");
				return;
			}
			Match title = Regex.Match(source, @"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (title.Success) {
				fTitle = HttpUtility.HtmlDecode(title.Groups[1].Value).Trim();
			}
			foreach (Match link in Regex.Matches(source, @"<a\s[^>]*href\s*=\s*[""']?([^""'\s>]+)", RegexOptions.IgnoreCase)) {
				string href = HttpUtility.HtmlDecode(link.Groups[1].Value);
				Uri target;
				if (Uri.TryCreate(fBase, href, out target) || Uri.TryCreate(href, UriKind.Absolute, out target)) {
					fLinks.Items.Add(target.AbsoluteUri);
				}
			}
			string text = Regex.Replace(source, @"<(script|style|title)[^>]*>.*?</\1>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
			text = Regex.Replace(text, @"<(br|p|div|tr|li|h\d)\b[^>]*>", "\r\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, @"<[^>]*>", string.Empty);
			text = Regex.Replace(HttpUtility.HtmlDecode(text), @"[ \t]+", " ");
			fText.Text = Regex.Replace(text, @"(\r?\n\s*){3,}", "\r\n\r\n").Trim();
		}

		/// <summary>
		/// The links of the shown document, resolved against its address.
		/// </summary>
		public string[] Links
		{
			get {
				List<string> links = new List<string>();
				foreach (object item in fLinks.Items) links.Add((string)item);
				return links.ToArray();
			}
		}

		private void Links_DoubleClick(object sender, EventArgs e)
		{
			if (fLinks.SelectedItem != null && LinkClicked != null) {
				LinkClicked(this, (string)fLinks.SelectedItem);
			}
		}
	}
}
