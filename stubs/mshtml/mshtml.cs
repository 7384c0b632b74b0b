/*
 * Stand-in for the HTML engine's document object model (mshtml). The renderer stand-in has no
 * DOM, so no object implements these interfaces here: they let the callers compile, and their
 * casts of a browser's Document give null. Only the members the callers use are declared. The one
 * exception is HTMLDocument, which the AxSHDocVw stand-in's document implements for 014's preview.
 */
using System;
using System.Collections;

namespace mshtml
{
	/// <summary>
	/// This stub's IHTMLDocument is empty, while the library's IHTMLDocument declares the Script
	/// property.
	/// </summary>
	public interface IHTMLDocument
	{
	}

	public interface IHTMLDocument2 : IHTMLDocument
	{
		IHTMLElementCollection all { get; }
		IHTMLElement body { get; }
		IHTMLFramesCollection2 frames { get; }
		IHTMLLocation location { get; }
		IHTMLSelectionObject selection { get; }
		string title { get; set; }
		string url { get; set; }
		IHTMLElement createElement(string eTag);
		IHTMLElement elementFromPoint(int x, int y);
	}

	public interface IHTMLDocument3
	{
		IHTMLElement getElementById(string v);
	}

	public interface IHTMLDocument5
	{
		string compatMode { get; }
	}

	public interface IHTMLElement
	{
		IHTMLElementCollection children { get; }
		string className { get; set; }
		string id { get; set; }
		string innerText { get; set; }
		string innerHTML { get; set; }
		string outerHTML { get; set; }
		int offsetHeight { get; }
		int offsetLeft { get; }
		int offsetTop { get; }
		int offsetWidth { get; }
		IHTMLElement offsetParent { get; }
		IHTMLElement parentElement { get; }
		IHTMLStyle style { get; }
		string tagName { get; }
	}

	public interface IHTMLElement2
	{
		int clientLeft { get; }
		int clientTop { get; }
		int scrollHeight { get; }
		int scrollWidth { get; }
		int scrollLeft { get; set; }
		int scrollTop { get; set; }
		IHTMLRectCollection getClientRects();
	}

	public interface IHTMLStyle
	{
		object backgroundColor { get; set; }
		object color { get; set; }
	}

	public interface IHTMLElementCollection : IEnumerable
	{
		int length { get; }
		object item(object name, object index);
	}

	public interface IHTMLBodyElement
	{
		IHTMLTxtRange createTextRange();
	}

	public interface IHTMLAnchorElement
	{
		string href { get; set; }
	}

	public interface IHTMLAreaElement
	{
		string href { get; set; }
	}

	public interface IHTMLLinkElement
	{
		string href { get; set; }
		string rel { get; set; }
	}

	public interface IHTMLDOMNode
	{
		IHTMLDOMNode appendChild(IHTMLDOMNode newChild);
		object childNodes { get; }
		IHTMLDOMNode firstChild { get; }
		string nodeName { get; }
		int nodeType { get; }
		object nodeValue { get; set; }
		IHTMLDOMNode parentNode { get; }
		IHTMLDOMNode removeChild(IHTMLDOMNode oldChild);
		IHTMLDOMNode replaceChild(IHTMLDOMNode newChild, IHTMLDOMNode oldChild);
	}

	public interface IHTMLDOMNode2
	{
		object ownerDocument { get; }
	}

	public interface IHTMLDOMTextNode
	{
		string data { get; set; }
		IHTMLDOMNode splitText(int offset);
	}

	public interface IHTMLDOMChildrenCollection : IEnumerable
	{
		int length { get; }
		object item(int index);
	}

	public interface IHTMLFramesCollection2
	{
		int length { get; }
		object item(ref object pvarIndex);
	}

	public interface IHTMLWindow2
	{
		IHTMLLocation location { get; }
		IHTMLDocument2 document { get; }
		void scrollTo(int x, int y);
	}

	/// <summary>
	/// The document that 014's preview writes into; the AxSHDocVw stand-in's document implements it.
	/// </summary>
	public interface HTMLDocument
	{
		/// <summary>
		/// The library's HTMLDocument extends DispHTMLDocument and the document's event interface,
		/// so it carries every member of a document; this one extends nothing and holds only these
		/// three.
		/// </summary>
		IHTMLElement body { get; }
		IHTMLWindow2 parentWindow { get; }
		IHTMLElementCollection images { get; }
	}

	public interface IHTMLImgElement
	{
		string src { get; set; }
	}

	public interface IHTMLLocation
	{
		string href { get; set; }
		void replace(string bstr);
	}

	public interface IHTMLSelectionObject
	{
		object createRange();
		string type { get; }
		void empty();
	}

	public interface IHTMLTxtRange
	{
		string htmlText { get; }
		string text { get; set; }
		int compareEndPoints(string how, IHTMLTxtRange sourceRange);
		void moveToPoint(int x, int y);
		void select();
		void setEndPoint(string how, IHTMLTxtRange sourceRange);
	}

	public interface IHTMLTextRangeMetrics2
	{
		IHTMLRectCollection getClientRects();
	}

	public interface IHTMLRectCollection : IEnumerable
	{
		int length { get; }
		object item(ref object pvarIndex);
	}

	public interface IHTMLRect
	{
		int bottom { get; set; }
		int left { get; set; }
		int right { get; set; }
		int top { get; set; }
	}
}
