/*
 * Stand-in for the HTML engine's document object model (mshtml). The renderer stand-in has no
 * DOM, so no object implements these interfaces here: they let the callers compile, and their
 * casts of a browser's Document give null.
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

	public interface IHTMLElementCollection
	{
	}

	public interface IHTMLBodyElement
	{
	}

	public interface IHTMLWindow2
	{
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
