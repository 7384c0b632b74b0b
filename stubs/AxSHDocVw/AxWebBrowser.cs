/*
 * Stand-in for the ActiveX wrapper of the web browser control (AxSHDocVw.AxWebBrowser). There is no
 * HTML engine: the page is shown by the BrowserSite renderer stand-in as its text and links.
 * Document is an HTMLDocument whose body text, when written, is what the renderer shows; its
 * images are the <img> tags of that text. Navigate and a double-clicked link raise BeforeNavigate2
 * first, and a cancelled navigation loads nothing.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using mshtml;

namespace AxSHDocVw
{
	public delegate void DWebBrowserEvents2_BeforeNavigate2EventHandler(object sender, DWebBrowserEvents2_BeforeNavigate2Event e);

	public class DWebBrowserEvents2_BeforeNavigate2Event
	{
		public object pDisp;
		public object uRL;
		public object flags;
		public object targetFrameName;
		public object postData;
		public object headers;
		public bool cancel;

		public DWebBrowserEvents2_BeforeNavigate2Event(object pDisp, object uRL, object flags, object targetFrameName, object postData, object headers, bool cancel)
		{
			this.pDisp = pDisp;
			this.uRL = uRL;
			this.flags = flags;
			this.targetFrameName = targetFrameName;
			this.postData = postData;
			this.headers = headers;
			this.cancel = cancel;
		}
	}

	public class AxWebBrowser : Control, ISupportInitialize
	{
		private BrowserSite.Renderer fRenderer;
		private HtmlDocument fDocument;
		private AxHost.State fOcxState;

		public event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;

		public AxWebBrowser()
		{
			fRenderer = new BrowserSite.Renderer();
			fRenderer.Dock = DockStyle.Fill;
			fRenderer.LinkClicked += new BrowserSite.LinkEventHandler(Renderer_LinkClicked);
			Controls.Add(fRenderer);
			fDocument = new HtmlDocument(this);
		}

		public AxHost.State OcxState
		{
			get { return fOcxState; }
			set { fOcxState = value; }
		}

		public object Document
		{
			get { return fDocument; }
		}

		public string LocationURL
		{
			get { return fRenderer.Source; }
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		public void Navigate(string URL, ref object flags, ref object targetFrameName, ref object postData, ref object headers)
		{
			if (RaiseBeforeNavigate2(URL, flags, targetFrameName, postData, headers))
				return;
			fDocument.SetHtml("");
			if (URL != "about:blank")
				fRenderer.Load(URL, null);
		}

		private void Renderer_LinkClicked(object sender, string url)
		{
			object none = null;
			Navigate(url, ref none, ref none, ref none, ref none);
		}

		/// <summary>
		/// True when a handler cancelled the navigation.
		/// </summary>
		private bool RaiseBeforeNavigate2(string url, object flags, object targetFrameName, object postData, object headers)
		{
			if (BeforeNavigate2 == null)
				return false;
			DWebBrowserEvents2_BeforeNavigate2Event e = new DWebBrowserEvents2_BeforeNavigate2Event(this, url, flags, targetFrameName, postData, headers, false);
			BeforeNavigate2(this, e);
			return e.cancel;
		}

		private void ShowHtml(string html)
		{
			fRenderer.Load("about:blank", new MemoryStream(Encoding.GetEncoding(1252).GetBytes(html)));
		}

		/// <summary>
		/// The document: its body holds the HTML written to it.
		/// </summary>
		private class HtmlDocument : HTMLDocument, IHTMLElement, IHTMLWindow2, IHTMLElementCollection
		{
			private AxWebBrowser fOwner;
			private string fHtml = "";
			private ArrayList fImages = new ArrayList();

			public HtmlDocument(AxWebBrowser owner)
			{
				fOwner = owner;
			}

			public IHTMLElement body { get { return this; } }
			public IHTMLWindow2 parentWindow { get { return this; } }
			public IHTMLElementCollection images { get { return this; } }

			public string innerHTML
			{
				get { return fHtml; }
				set { SetHtml(value); fOwner.ShowHtml(fHtml); }
			}

			public void SetHtml(string html)
			{
				fHtml = html == null ? "" : html;
				fImages.Clear();
				foreach (Match m in Regex.Matches(fHtml, "<img\\b[^>]*?\\bsrc\\s*=\\s*[\"']?([^\"' >]*)", RegexOptions.IgnoreCase))
				{
					fImages.Add(new Image(m.Groups[1].Value));
				}
			}

			public void scrollTo(int x, int y)
			{
			}

			public IEnumerator GetEnumerator()
			{
				return fImages.GetEnumerator();
			}
		}

		private class Image : IHTMLElement, IHTMLImgElement
		{
			private string fSrc;

			public Image(string src)
			{
				fSrc = src;
			}

			public string src
			{
				get { return fSrc; }
				set { fSrc = value; }
			}

			public string innerHTML
			{
				get { return ""; }
				set { }
			}
		}
	}
}
