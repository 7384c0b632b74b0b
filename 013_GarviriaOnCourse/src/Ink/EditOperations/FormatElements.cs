/*
 * Applies one Format to a selection as an undoable edit: text gets character and paragraph
 * formats, shapes get line and fill colors, and ink strokes get drawing attributes. Do picks a
 * loader by selection kind. The loader builds one PageInfo per page, records old and new values
 * for each element, and hands stroke changes to nested FormatStrokes operations, which apply at
 * once. Do then applies the element formats, recomputes container bounds and resizes pages. Undo
 * restores in reverse, and Redo replays forwards.
 */
using System;
using System.Drawing;
using Microsoft.Ink;
using System.Collections;

using Garviria.OnCourse.Ink;

namespace Garviria.OnCourse.Ink.EditOperations
{
	internal class FormatElements : EditOperation
	{
		/// <summary>
		/// Base record for one element whose formatting changes; the subclasses hold the before and
		/// after values used by Do, Undo and Redo.
		/// </summary>
		class ElementInfo
		{
			public DrawElement Element = null;
		}

		/// <summary>
		/// Character and paragraph ranges captured before the change and computed for it, so undo
		/// and redo only reapply a stored range.
		/// </summary>
		class TextInfo: ElementInfo
		{
			public CharacterRange OldFormat = null;
			public CharacterRange NewFormat = null;
			public ParagraphRange OldParaFormat = null;
			public ParagraphRange NewParaFormat = null;
		}
		
		/// <summary>
		/// A new color equals the old one when the Format leaves that color unset, so applying it
		/// leaves that color unchanged.
		/// </summary>
		class ShapeInfo: ElementInfo
		{
			public Color OldColor = Color.Empty;
			public Color OldFillColor = Color.Empty;
			public Color NewColor = Color.Empty;
			public Color NewFillColor = Color.Empty;
		}

		/// <summary>
		/// Everything recorded for one page: stroke operations, per-element formats, and containers
		/// whose bounds must be recomputed after their children change.
		/// </summary>
		class PageInfo
		{
			public Page Page = null;
			public ArrayList FormatStrokes = new ArrayList();
			public ArrayList Elements = new ArrayList();
			public ArrayList UpdateBoundingBoxElements = new ArrayList();
		}

		private Scribble fScribble;
		/// <summary>
		/// Captured by Do and returned by Do, Undo and Redo, whatever selection is passed to them.
		/// </summary>
		private ScribbleSelection fSelection;

		private ArrayList fPageInfos = new ArrayList();
		private Format fFormat;

		public FormatElements(Scribble scribble): base(scribble)
		{
			fScribble = scribble;
		}
		
		public override Selection Undo(Selection selection)
		{
			// Pages are processed last to first, the reverse of Do.
			for (int index = fPageInfos.Count - 1; index >= 0; index--)
			{
				PageInfo pageInfo = (PageInfo)fPageInfos[index];

				foreach (ElementInfo info in pageInfo.Elements)
				{
					// Invalidating both before and after the change repaints the old and the new
					// appearance, whose adorned bounds can differ.
					fScribble.InternalInvalidate(pageInfo.Page, info.Element.BoundingBoxWithAdornments);
					if (info is FormatElements.TextInfo)
					{
						((info.Element as TextElement)).ApplyCharacterRange(((info as FormatElements.TextInfo)).OldFormat);				
						((info.Element as TextElement)).ApplyParagraphRange(((info as FormatElements.TextInfo)).OldParaFormat);
					}
					else if (info is FormatElements.ShapeInfo)
					{
						((info.Element as ShapeElement)).LineColor = ((info as FormatElements.ShapeInfo)).OldColor;
						((info.Element as ShapeElement)).FillColor = ((info as FormatElements.ShapeInfo)).OldFillColor;
					}
					fScribble.InternalInvalidate(pageInfo.Page, info.Element.BoundingBoxWithAdornments);
				}
				
				// Stroke operations are undone newest first, because a later one may have
				// re-formatted strokes that an earlier one had already changed.
				for (int undoIndex = pageInfo.FormatStrokes.Count - 1; undoIndex >= 0; undoIndex--)
				{	
					FormatStrokes undo = (FormatStrokes)pageInfo.FormatStrokes[undoIndex];
					undo.Undo(fSelection);
				}

				// Children are listed before the containers that hold them, so inner bounds are
				// current when an outer one is recomputed.
				foreach (Element element in pageInfo.UpdateBoundingBoxElements)
				{
					if (element is GroupElement)
					{
						(element as GroupElement).UpdateBoundingBox();
					}
					else if (element is InkElement)
					{
						(element as InkElement).UpdateBoundingBox();
					}
					fScribble.InternalInvalidate(pageInfo.Page, element.BoundingBox);
				}

				pageInfo.Page.UpdateSize();
			}
			
			// Raised once after all pages are done, not once per page.
			fScribble.InternalChanged();
			return fSelection;
		}

		public override Selection Redo(Selection selection)
		{
			// Same order as Do: stroke operations first in their original order, then element
			// formats, then container bounds and page size.
			foreach (PageInfo pageInfo in fPageInfos)
			{
				foreach (FormatStrokes formatStrokes in pageInfo.FormatStrokes)
				{
					formatStrokes.Redo(fSelection);
				}

				foreach (ElementInfo info in pageInfo.Elements)
				{
					fScribble.InternalInvalidate(pageInfo.Page, info.Element.BoundingBoxWithAdornments);
					if (info is FormatElements.TextInfo)
					{
						((info.Element as TextElement)).ApplyCharacterRange(((info as FormatElements.TextInfo)).NewFormat);				
						((info.Element as TextElement)).ApplyParagraphRange(((info as FormatElements.TextInfo)).NewParaFormat);
					}
					else if (info is FormatElements.ShapeInfo)
					{
						((info.Element as ShapeElement)).LineColor = ((info as FormatElements.ShapeInfo)).NewColor;
						((info.Element as ShapeElement)).FillColor = ((info as FormatElements.ShapeInfo)).NewFillColor;
					}
					fScribble.InternalInvalidate(pageInfo.Page, info.Element.BoundingBoxWithAdornments);
				}

				foreach (Element element in pageInfo.UpdateBoundingBoxElements)
				{
					if (element is GroupElement)					
					{
						(element as GroupElement).UpdateBoundingBox();
					}
					else if (element is InkElement)
					{
						(element as InkElement).UpdateBoundingBox();
					}
					
					fScribble.InternalInvalidate(pageInfo.Page, element.BoundingBox);
				}

				pageInfo.Page.UpdateSize();
			}
			
			fScribble.InternalChanged();
			return fSelection;
		}

		public Selection Do(Selection selection, Format format)
		{
			// A selection that is not a ScribbleSelection throws InvalidCastException at this
			// cast.
			fSelection = (ScribbleSelection)selection;

			fFormat = format;
			
			// A selection that is neither a page nor an element selection is still accepted if it
			// has a text cursor element.
			if (fSelection is PageSelection)
			{
				LoadFromPageSelection();
			}
			else if (fSelection is ElementSelection)
			{
				LoadFromElementSelection();
			}
			else if (fSelection.CursorElement != null)
			{
				LoadFromCursorElement();
			}
			else
			{
				throw new InvalidOperationException("You can only apply formatting to a PageSelection or an ElementSelection");
			}
		
			// The loaders have already applied the stroke changes by now; this loop applies the
			// text and shape formats.
			foreach (PageInfo pageInfo in fPageInfos)
			{
				foreach (ElementInfo info in pageInfo.Elements)
				{
					fScribble.InternalInvalidate(pageInfo.Page, info.Element.BoundingBoxWithAdornments);
					if (info is FormatElements.TextInfo)
					{
						((info.Element as TextElement)).ApplyCharacterRange(((info as FormatElements.TextInfo)).NewFormat);				
						((info.Element as TextElement)).ApplyParagraphRange(((info as FormatElements.TextInfo)).NewParaFormat);
					}
					else if (info is FormatElements.ShapeInfo)
					{
						((info.Element as ShapeElement)).LineColor = ((info as FormatElements.ShapeInfo)).NewColor;
						((info.Element as ShapeElement)).FillColor = ((info as FormatElements.ShapeInfo)).NewFillColor;
					}
					fScribble.InternalInvalidate(pageInfo.Page, info.Element.BoundingBoxWithAdornments);
				}

				foreach (Element element in pageInfo.UpdateBoundingBoxElements)
				{
					if (element is GroupElement)
					{
						(element as GroupElement).UpdateBoundingBox();
					}
					else if (element is InkElement)
					{
						(element as InkElement).UpdateBoundingBox();
					}
					
					fScribble.InternalInvalidate(pageInfo.Page, element.BoundingBox);
				}

				pageInfo.Page.UpdateSize();
			}
			
			fScribble.InternalChanged();

			return fSelection;
		}

		private void LoadFromPageSelection()
		{
			PageSelection pageSelection = fSelection as PageSelection;
			foreach (Page page in pageSelection)
			{
				PageInfo info = new PageInfo();
				info.Page = page;
				Selection sel = fScribble.CreateSelection(page);

				// Only attributes the Format marks valid are set, and the rest keep the defaults
				// of a new DrawingAttributes; style and mask are always passed on.
				DrawingAttributes drawingAttributes = new DrawingAttributes();
				if (fFormat.ColorValid)
				{
					drawingAttributes.Color = fFormat.Color;
				}
				
				if (fFormat.SizeValid)
				{
					drawingAttributes.Width = fFormat.Size.Width;
					drawingAttributes.Height = fFormat.Size.Height;
				}

				if (fFormat.PenTipValid)
				{
					drawingAttributes.PenTip = fFormat.PenTip;
				}

				Format.SetStyle(drawingAttributes, fFormat.Style);
				Format.SetMask(drawingAttributes, fFormat.Mask);

				FormatStrokes formatStrokes = new FormatStrokes(fScribble);
				// Formats every stroke in the page's ink right away and keeps the operation for
				// undo.
				formatStrokes.Do(fScribble.CreateSelection(sel, page.Ink.Strokes), drawingAttributes);
				info.FormatStrokes.Add(formatStrokes);
			
				// Then each top-level element is loaded, and containers recurse into their
				// children.
				foreach (DrawElement element in page.DrawElements)
				{
					LoadElement(info, element);
				}
				fPageInfos.Add(info);
			}
		}

		private void LoadFromElementSelection()
		{
			ElementSelection elementSelection = fSelection as ElementSelection;
			foreach (ElementSelectionPage elementSelectionPage in elementSelection)
			{
				PageInfo info = new PageInfo();
				info.Page = elementSelectionPage.Page;
				Selection sel = fScribble.CreateSelection(elementSelectionPage.Page);

				DrawingAttributes drawingAttributes = new DrawingAttributes();
				if (fFormat.ColorValid)
				{
					drawingAttributes.Color = fFormat.Color;
				}
				
				if (fFormat.SizeValid)
				{
					drawingAttributes.Width = fFormat.Size.Width;
					drawingAttributes.Height = fFormat.Size.Height;
				}

				if (fFormat.PenTipValid)
				{
					drawingAttributes.PenTip = fFormat.PenTip;
				}

				Format.SetStyle(drawingAttributes, fFormat.Style);
				Format.SetMask(drawingAttributes, fFormat.Mask);

				FormatStrokes formatStrokes = new FormatStrokes(fScribble);
				// Only the strokes this element-selection page picks out are formatted.
				formatStrokes.Do(fScribble.CreateSelection(sel, elementSelectionPage.GetStrokes()), drawingAttributes);

				info.FormatStrokes.Add(formatStrokes);

				foreach (ElementSelectionElement elementSelectionElement in elementSelectionPage)
				{
					// A text element with selected ranges gets one TextInfo per range, while one
					// with no ranges is formatted as a whole through LoadElement.
					if ((elementSelectionElement.Element is TextElement) && (elementSelectionElement.Count > 0))
					{
						foreach (ElementSelectionRange range in elementSelectionElement)
						{
							LoadTextRange(info, elementSelectionElement.Element as TextElement, range.Anchor, range.Cursor);
						}
					}
					else
					{					
						LoadElement(info, elementSelectionElement.Element);
					}
				}

				fPageInfos.Add(info);
			}
		}

		private void LoadFromCursorElement()
		{
			PageInfo info = new PageInfo();
			info.Page = fSelection.CursorPage;

			// Anchor and cursor are equal, so the character range is empty and the paragraph
			// holding the cursor is what changes; in an empty paragraph the length becomes 1 in
			// LoadTextRange.
			LoadTextRange(info, fSelection.CursorElement, fSelection.Cursor, fSelection.Cursor);			

			fPageInfos.Add(info);
		}
		
		private void LoadTextRange(PageInfo pageInfo, TextElement text, int anchor, int cursor)
		{
			TextInfo editOperationTextElement = new TextInfo();
			editOperationTextElement.Element = text;

			// The anchor may come after the cursor; e.g. anchor 12 and cursor 5 give start 5 and
			// length 7.
			int start = Math.Min(anchor, cursor);
			int length = Math.Abs(anchor - cursor);
				
			// The paragraph range runs from the start of the paragraph holding the first selected
			// position to the end of the one holding the last, so partly selected paragraphs are
			// included whole.
			int paraStart = text.GetStartOfParagraphCursor(text.GetCursorParagraph(start).Index);
			int paraEnd = text.GetEndOfParagraphCursor(text.GetCursorParagraph(start + length).Index);
			int paraLength = paraEnd - paraStart;

			// if we are starting at the start and they are selecting the entire single paragraph
			if ((start == paraStart) && (length == paraLength))
			{
				// One more position is included so the format reaches just past paraEnd; e.g.
				// start 5 and length 7 over a paragraph from 5 to 12 become length 8.
				length += 1;
			}

			// Old ranges are read before anything changes and new ones are computed with fFormat;
			// none is applied until Do's loop.
			editOperationTextElement.OldFormat = text.GetCharacterRange(start, length);
			editOperationTextElement.NewFormat = text.GetCharacterRange(start, length, fFormat);

			editOperationTextElement.OldParaFormat = text.GetParagraphRange(paraStart, paraLength);
			editOperationTextElement.NewParaFormat = text.GetParagraphRange(paraStart, paraLength, fFormat);

			pageInfo.Elements.Add(editOperationTextElement);
		}
		
		private void LoadElement(PageInfo pageInfo, Element element)
		{				
			ElementInfo info = null;
			
			if (element is TextElement)
			{
				TextInfo editOperationTextElement = new TextInfo();				
				TextElement text = element as TextElement;
				editOperationTextElement.Element = text;
				// The whole element: characters and paragraphs from 0 to Length.
				editOperationTextElement.OldFormat = text.GetCharacterRange(0, text.Length);
				editOperationTextElement.NewFormat = text.GetCharacterRange(0, text.Length, fFormat);

				editOperationTextElement.OldParaFormat = text.GetParagraphRange(0, text.Length);
				editOperationTextElement.NewParaFormat = text.GetParagraphRange(0, text.Length, fFormat);
				
				info = editOperationTextElement;
			}
			else if (element is ShapeElement)
			{
				ShapeInfo shapeInfo = new ShapeInfo();
				ShapeElement shapeElement = element as ShapeElement;

				shapeInfo.Element = shapeElement;
				shapeInfo.OldColor = shapeElement.LineColor;
				shapeInfo.OldFillColor = shapeElement.FillColor;
				
				// Unset colors keep the shape's current value, so Do and Redo leave them as they
				// are.
				if (fFormat.ColorValid)
				{
					shapeInfo.NewColor = fFormat.Color;
				}
				else
				{
					shapeInfo.NewColor = shapeElement.LineColor;
				}

				if (fFormat.FillColorValid)
				{
					shapeInfo.NewFillColor = fFormat.FillColor;
				}
				else
				{
					shapeInfo.NewFillColor = shapeElement.FillColor;
				}

				info  = shapeInfo;
			}
			else if ((element is InkDrawingElement) || (element is InkWordElement))
			{
				// Ink drawings and words are formatted through their strokes right away, as page
				// strokes are, and get no ElementInfo.
				Selection sel = fScribble.CreateSelection(pageInfo.Page);

				DrawingAttributes drawingAttributes = new DrawingAttributes();
				if (fFormat.ColorValid)
				{
					drawingAttributes.Color = fFormat.Color;
				}
				
				if (fFormat.SizeValid)
				{
					drawingAttributes.Width = fFormat.Size.Width;
					drawingAttributes.Height = fFormat.Size.Height;
				}

				if (fFormat.PenTipValid)
				{
					drawingAttributes.PenTip = fFormat.PenTip;
				}

				Format.SetStyle(drawingAttributes, fFormat.Style);
				Format.SetMask(drawingAttributes, fFormat.Mask);

				FormatStrokes formatStrokes = new FormatStrokes(fScribble);
				formatStrokes.Do(fScribble.CreateSelection(sel, (element as InkElement).GetStrokes()), drawingAttributes);
				pageInfo.FormatStrokes.Add(formatStrokes);
			}
			else if ((element is GroupElement) || (element is InkParagraphElement) || (element is InkLineElement))
			{
				// must do groups after load child elements because 
				// invalidating ink clears bitmap
				foreach (Element subElement in element.Elements)
				{
					LoadElement(pageInfo, subElement);
				}

				// This runs after the recursive calls, so nested containers come before the
				// containers that hold them in UpdateBoundingBoxElements.
				pageInfo.UpdateBoundingBoxElements.Add(element);
			}

			// Element types not matched above are skipped.
			if (info != null)
			{
				pageInfo.Elements.Add(info);
			}
		}
	}
}
