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
		/// The document: its body holds the HTML written to it, and its images are the img tags
		/// of that HTML.
		/// </summary>
		private class HtmlDocument : HTMLDocument, IHTMLWindow2
		{
			private Element fBody;
			private ElementCollection fImages = new ElementCollection();

			public HtmlDocument(AxWebBrowser owner)
			{
				fBody = new Element(this, owner);
			}

			public IHTMLElement body { get { return fBody; } }
			public IHTMLWindow2 parentWindow { get { return this; } }
			public IHTMLElementCollection images { get { return fImages; } }
			public IHTMLLocation location { get { return null; } }
			public IHTMLDocument2 document { get { return null; } }

			public void SetHtml(string html)
			{
				fBody.SetHtml(html);
				fImages.Clear();
				foreach (Match m in Regex.Matches(fBody.innerHTML, "<img\\b[^>]*?\\bsrc\\s*=\\s*[\"']?([^\"' >]*)", RegexOptions.IgnoreCase))
				{
					Element image = new Element(this, null);
					image.src = m.Groups[1].Value;
					fImages.Add(image);
				}
			}

			public void scrollTo(int x, int y)
			{
			}
		}

		/// <summary>
		/// An element: the body (with an owner, whose renderer shows what is written to it) or an
		/// image. Only the text, the source and the tag name are kept.
		/// </summary>
		private class Element : IHTMLElement, IHTMLImgElement
		{
			private HtmlDocument fDocument;
			private AxWebBrowser fOwner;
			private string fHtml = "";

			public Element(HtmlDocument document, AxWebBrowser owner)
			{
				fDocument = document;
				fOwner = owner;
			}

			public void SetHtml(string html)
			{
				fHtml = html == null ? "" : html;
			}

			public string innerHTML
			{
				get { return fHtml; }
				set
				{
					fDocument.SetHtml(value);
					fOwner.ShowHtml(fHtml);
				}
			}

			public string src { get; set; }
			public string tagName { get { return fOwner != null ? "BODY" : "IMG"; } }
			public string innerText { get { return Regex.Replace(fHtml, "<[^>]*>", ""); } set { innerHTML = value; } }
			public string outerHTML { get { return fHtml; } set { innerHTML = value; } }
			public IHTMLElementCollection children { get { return new ElementCollection(); } }
			public string className { get; set; }
			public string id { get; set; }
			public int offsetHeight { get { return 0; } }
			public int offsetLeft { get { return 0; } }
			public int offsetTop { get { return 0; } }
			public int offsetWidth { get { return 0; } }
			public IHTMLElement offsetParent { get { return null; } }
			public IHTMLElement parentElement { get { return null; } }
			public IHTMLStyle style { get { return null; } }
		}

		private class ElementCollection : ArrayList, IHTMLElementCollection
		{
			public int length { get { return Count; } }

			public object item(object name, object index)
			{
				return this[Convert.ToInt32(index == null ? name : index)];
			}
		}
	}
}
