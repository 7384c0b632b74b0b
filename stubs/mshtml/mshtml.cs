/*
 * Stand-in for the HTML engine's document object model (mshtml). The renderer stand-in has no
 * DOM, so no object implements these interfaces here: they let the callers compile, and their
 * casts of a browser's Document give null. The one exception is HTMLDocument, which the
 * AxSHDocVw stand-in's document implements for 014's preview.
 */
using System;

namespace mshtml
{
	public interface IHTMLDocument
	{
	}

	public interface IHTMLDocument2
	{
	}

	public interface IHTMLDocument3
	{
	}

	public interface IHTMLDocument5
	{
	}

	public interface IHTMLElement
	{
		string innerHTML { get; set; }
	}

	public interface IHTMLElement2
	{
	}

	public interface IHTMLTxtRange
	{
	}

	public interface IHTMLDOMNode
	{
	}

	public interface IHTMLDOMNode2
	{
	}

	public interface IHTMLAreaElement
	{
	}

	public interface IHTMLAnchorElement
	{
	}

	public interface IHTMLDOMTextNode
	{
	}

	public interface IHTMLDOMChildrenCollection
	{
	}

	public interface IHTMLElementCollection : System.Collections.IEnumerable
	{
	}

	public interface IHTMLBodyElement
	{
	}

	public interface IHTMLWindow2
	{
		void scrollTo(int x, int y);
	}

	/// <summary>
	/// The document that 014's preview writes into (AxSHDocVw's stand-in implements it).
	/// </summary>
	public interface HTMLDocument
	{
		IHTMLElement body { get; }
		IHTMLWindow2 parentWindow { get; }
		IHTMLElementCollection images { get; }
	}

	public interface IHTMLImgElement
	{
		string src { get; set; }
	}

	public interface IHTMLTextRangeMetrics2
	{
	}

	public interface IHTMLRectCollection
	{
	}

	public interface IHTMLRect
	{
	}

	public interface IHTMLLinkElement
	{
	}

	public interface IHTMLLocation
	{
	}

	public interface IHTMLFramesCollection2
	{
	}

}
