/*
 * The document object of the renderer stand-in: no layout and no script, only what a page's host
 * does to a shown document here, finding an element by its id and replacing its HTML. Every other
 * member of the document object model throws NotSupportedException.
 */
using System;
using System.Text.RegularExpressions;
using mshtml;

namespace BrowserSite
{
	public class HtmlDocument : IHTMLDocument3
	{
		private Renderer fRenderer;

		internal HtmlDocument(Renderer renderer)
		{
			fRenderer = renderer;
		}

		/// <summary>
		/// The element with the id, up to its matching end tag (or the start tag alone when it
		/// has none); null when there is none.
		/// </summary>
		public IHTMLElement getElementById(string v)
		{
			string source = fRenderer.Source;
			Match start = Regex.Match(source, @"<(\w+)[^>]*\sid\s*=\s*[""']?" + Regex.Escape(v) + @"[""'\s>][^>]*>", RegexOptions.IgnoreCase);
			if (!start.Success)
			{
				return null;
			}
			string tag = start.Groups[1].Value;
			Regex tags = new Regex(@"<(/?)" + tag + @"\b[^>]*>", RegexOptions.IgnoreCase);
			int depth = 0;
			for (Match m = tags.Match(source, start.Index); m.Success; m = m.NextMatch())
			{
				depth += m.Groups[1].Value.Length == 0 ? 1 : -1;
				if (depth == 0)
				{
					return new HtmlElement(fRenderer, start.Index, m.Index + m.Length - start.Index, tag);
				}
			}
			return new HtmlElement(fRenderer, start.Index, start.Length, tag);
		}
	}

	public class HtmlElement : IHTMLElement
	{
		private Renderer fRenderer;
		private int fStart;
		private int fLength;
		private string fTag;

		internal HtmlElement(Renderer renderer, int start, int length, string tag)
		{
			fRenderer = renderer;
			fStart = start;
			fLength = length;
			fTag = tag;
		}

		public string outerHTML
		{
			get { return fRenderer.Source.Substring(fStart, fLength); }
			set
			{
				fRenderer.Replace(fStart, fLength, value);
				fLength = value.Length;
			}
		}

		public string tagName { get { return fTag.ToUpperInvariant(); } }

		public IHTMLElementCollection children { get { throw new NotSupportedException(); } }
		public string className { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public string id { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public string innerText { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public string innerHTML { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public int offsetHeight { get { throw new NotSupportedException(); } }
		public int offsetLeft { get { throw new NotSupportedException(); } }
		public int offsetTop { get { throw new NotSupportedException(); } }
		public int offsetWidth { get { throw new NotSupportedException(); } }
		public IHTMLElement offsetParent { get { throw new NotSupportedException(); } }
		public IHTMLElement parentElement { get { throw new NotSupportedException(); } }
		public IHTMLStyle style { get { throw new NotSupportedException(); } }
	}
}
