/*
 * The document of a WebBrowser in design mode, over the renderer stand-in: only its body, whose
 * innerHTML is the loaded HTML while the shown text is unedited, and the edited text as HTML
 * (encoded, line breaks as <br>) once it is. Setting innerHTML loads the new HTML. Nothing else
 * of the document object model is there.
 */
using System;
using System.Net;
using mshtml;

namespace Garviria.Win32
{
	public partial class WebBrowser
	{
		private class EditDocument : IHTMLDocument2, IHTMLElement
		{
			private BrowserSite.Renderer fRenderer;

			public EditDocument(BrowserSite.Renderer renderer)
			{
				fRenderer = renderer;
			}

			public IHTMLElement body { get { return this; } }

			public string innerHTML
			{
				get
				{
					if (!fRenderer.Modified) {
						return fRenderer.Source;
					}
					return WebUtility.HtmlEncode(fRenderer.PlainText).Replace("\r\n", "<br>");
				}
				set
				{
					((WebBrowser)fRenderer.Parent).Immediate(value ?? string.Empty);
				}
			}

			public string innerText
			{
				get { return fRenderer.PlainText; }
				set { innerHTML = WebUtility.HtmlEncode(value ?? string.Empty); }
			}

			public string tagName { get { return "BODY"; } }
			public IHTMLElementCollection all { get { return null; } }
			public IHTMLFramesCollection2 frames { get { return null; } }
			public IHTMLLocation location { get { return null; } }
			public IHTMLSelectionObject selection { get { return null; } }
			public string title { get { return fRenderer.Title; } set { } }
			public string url { get { return "about:blank"; } set { } }
			public IHTMLElement createElement(string eTag) { return null; }
			public IHTMLElement elementFromPoint(int x, int y) { return null; }
			public IHTMLElementCollection children { get { return null; } }
			public string className { get { return null; } set { } }
			public string id { get { return null; } set { } }
			public string outerHTML { get { return innerHTML; } set { innerHTML = value; } }
			public int offsetHeight { get { return fRenderer.Height; } }
			public int offsetLeft { get { return 0; } }
			public int offsetTop { get { return 0; } }
			public int offsetWidth { get { return fRenderer.Width; } }
			public IHTMLElement offsetParent { get { return null; } }
			public IHTMLElement parentElement { get { return null; } }
			public IHTMLStyle style { get { return null; } }
		}
	}
}
