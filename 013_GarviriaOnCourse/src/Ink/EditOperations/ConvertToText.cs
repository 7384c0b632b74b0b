/*
 * ConvertToText turns recognised handwriting in a selection, or on the cursor page when the
 * selection is empty, into TextElements, while drawings, blank words and partly selected ink stay
 * as ink. For each page, Do gathers the strokes, the selected elements and the automatic groups.
 * It sorts those groups into ones with usable recognition data and "scans" without it. Loose ink
 * is then converted through the page's ink element tree, and each recognised group is replaced by
 * text plus a new automatic group holding its leftover non-text elements. Every document change is
 * an EditElements pushed onto fBatch, so Undo and Redo replay the whole batch and return
 * selections saved by Do. AddInkParagraph, AddInkLine and AddInkWord pass text, firstLine and
 * firstWord by ref so that words build up in one shared TextElement.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.Ink;

namespace Garviria.OnCourse.Ink.EditOperations
{
	// An EditOperation that converts automatic ink groups to text
	internal class ConvertToText : EditOperation
	{
		private Scribble fScribble;
		/// <summary>
		/// fBatch holds every sub-edit in push order. Undo and Redo act on that whole batch, so the
		/// conversion is undone as one step.
		/// </summary>
		private EditBatch fBatch;
		private ScribbleSelection fOldSelection;
		private ScribbleSelection fNewSelection;

		public ConvertToText(Scribble scribble) : base(scribble)
		{
			fScribble = scribble;
			fBatch = new EditBatch(scribble);
		}

		//
		// Handlers for undoing or redoing atomic operations
		//
		public override Selection Undo(Selection selection)
		{
			// The batch's own result is ignored, and Undo always returns the selection that was
			// current before Do ran.
			fBatch.Undo(selection);
			fScribble.InternalChanged();
			return fOldSelection;
		}

		public override Selection Redo(Selection selection)
		{
			fBatch.Redo(selection);
			fScribble.InternalChanged();
			return fNewSelection;
		}

		//
		// Convert ink into text or distinct text and ink based on supplied settings
		//
		public Selection Do(Selection selection)
		{
			// Do waits for background ink analysis so that the element tree read below includes
			// every stroke.
			fScribble.Document.WaitForBackgroundAnalysis();
			// The selection must be a ScribbleSelection; any other type throws
			// InvalidCastException.
			fOldSelection = (ScribbleSelection)selection;
			fNewSelection = fOldSelection;
			ScribbleSelection areaSelection = fOldSelection;
			// An empty selection falls back to the whole page under the cursor.
			if(areaSelection.IsEmpty)
				areaSelection = (ScribbleSelection)fScribble.CreateSelection(new Page[] { areaSelection.CursorPage });

			// gather up all the pages/selections we are dealing with
			ArrayList pages = new ArrayList();
			ArrayList contents = new ArrayList();
			ArrayList allCurrentElements = new ArrayList();
			ArrayList allCurrentElementGroups = new ArrayList();
			ArrayList allCurrentElementScans = new ArrayList();
			// These five lists run in parallel, one entry per page, and entry i of each list
			// belongs to pages[i].
			if(areaSelection is ElementSelection)
			{
				ElementSelection selections = areaSelection as ElementSelection;
				foreach(ElementSelectionPage elementPage in selections)
				{
					pages.Add(elementPage.Page);
					contents.Add(elementPage.GetStrokes());
					allCurrentElements.Add(elementPage.ToArray());
					ArrayList currentGroups = new ArrayList();
					ArrayList currentScans = new ArrayList();
					// In an element selection, only automatic groups are sorted: those with
					// recognition data are regrouped, and the rest become scans. Other selected
					// elements go into neither list.
					foreach(ElementSelectionElement element in elementPage)
						if((element.Element is GroupElement) && (element.Element as GroupElement).Automatic)
							if(HasRecognitionData(element.Element as GroupElement))
								currentGroups.Add(element.Element);
							else
								currentScans.Add(element.Element);
					allCurrentElementGroups.Add(currentGroups.ToArray(typeof(GroupElement)));
					allCurrentElementScans.Add(currentScans.ToArray(typeof(GroupElement)));
				}
			}
			else if(areaSelection is PageSelection)
			{
				PageSelection pageAreaSelection = areaSelection as PageSelection;
				foreach(Page page in pageAreaSelection)
				{
					pages.Add(page);
					contents.Add(page.Ink.Strokes);
					ArrayList currentElements = new ArrayList();
					ArrayList currentGroups = new ArrayList();
					ArrayList currentScans = new ArrayList();
					foreach(DrawElement element in page.DrawElements)
					{
						currentElements.Add(new ElementSelectionElement(element));
						// In a page selection, every GroupElement that is not both automatic and
						// recognised counts as a scan, including groups that are not automatic.
						if(element is GroupElement)
							if((element as GroupElement).Automatic && HasRecognitionData(element as GroupElement))
								currentGroups.Add(element);
							else
								currentScans.Add(element);
					}
					allCurrentElements.Add(currentElements.ToArray(typeof(ElementSelectionElement)));
					allCurrentElementGroups.Add(currentGroups.ToArray(typeof(GroupElement)));
					allCurrentElementScans.Add(currentScans.ToArray(typeof(GroupElement)));
				}
			}
			else
				throw new InvalidOperationException("Invalid type of selection in ConvertToText operation.");

			// because we may be creating groups, need to set the default text settings to the current settings
			TextAttributes attributes = fScribble.CurrentAttributes;
			Font font = attributes.Font;
			Color color = attributes.Color;

			ArrayList pageSelections = new ArrayList();
			for(int i = 0; i < pages.Count; i++)
			{
				// get the page and strokes for this iteration
				Page page = pages[i] as Page;
				Strokes currentStrokes = contents[i] as Strokes;
				// convertStrokes collects the ink that stays ink: orphans, drawings and blank
				// words. Its ids become the stroke part of the page's new selection.
				Strokes convertStrokes = page.Ink.CreateStrokes();
				GroupElement[] allCurrentGroups = allCurrentElementGroups[i] as GroupElement[];
				GroupElement[] allCurrentScans = allCurrentElementScans[i] as GroupElement[];

				// remove strokes in these elements before we traverse down page element hierarch (minor optimization)
				foreach(GroupElement currentGroup in allCurrentGroups)
					currentStrokes.Remove(currentGroup.GetStrokes(true));
				foreach(GroupElement currentScan in allCurrentScans)
					currentStrokes.Remove(currentScan.GetStrokes(true));

				// remember what we did and clear the page of anything currently selected
				ArrayList pageSelection = new ArrayList();
				// pageSelection starts with the elements that were selected before. It gains
				// inserted text and regrouped elements, and each consumed group is removed from it
				// further down.
				pageSelection.AddRange((ElementSelectionElement[])allCurrentElements[i]);

				// for each ink object on the page that are also in the ink, convert then to text
				if(currentStrokes != null && currentStrokes.Count > 0)
				{
					ArrayList inkElements = new ArrayList();
					Strokes orphans = page.Ink.CreateStrokes();
					// Strokes of words or drawings that are only partly selected land in orphans
					// and are kept as ink.
					inkElements.AddRange(FindInkElements(page.InkElements, currentStrokes, orphans));
					convertStrokes.Add(orphans);
					foreach(InkElement element in inkElements)
						CheckNotConvert(element, ref convertStrokes);
					// determine if the ink found applies, if not remove from the ink we're going to delete
					currentStrokes.Remove(convertStrokes);

					// convert each element
					bool firstLine = true;
					bool firstWord = true;
					TextElement text = null;
					foreach(object item in inkElements)
					{
						InkElement inkElement = (InkElement)item;
						// FindInkElements returns elements in reading order, so words are appended
						// in order. Drawing elements match no branch and produce no text.
						if(inkElement is InkParagraphElement)
							AddInkParagraph(pageSelection, page, inkElement as InkParagraphElement,
											ref text, ref firstLine, ref firstWord);
						else if(inkElement is InkLineElement)
							AddInkLine(pageSelection, page, inkElement as InkLineElement,
											ref text, ref firstLine, ref firstWord);
						else if(inkElement is InkWordElement)
						{
							InkWordElement wordElement = inkElement as InkWordElement;
							AddInkWord(pageSelection, page, wordElement.BoundingBox, wordElement,
									ref text, ref firstLine, ref firstWord);
						}
					}
					// Only the text still being built is inserted here, at the end of the page's
					// elements. Finished paragraphs were inserted earlier by AddInkParagraph.
					if(text != null)
					{
						EditElements editElements;
						editElements = new EditElements(fScribble);
						editElements.Insert(fScribble.CreateSelection(page), page.DrawElements.Count, new DrawElement[] { text });
						fBatch.PushBack(editElements);
						pageSelection.Add(new ElementSelectionElement(text));
					}

					// delete the working ink strokes
					if(currentStrokes != null && currentStrokes.Count > 0)
					{
						EditElements editElements;
						editElements = new EditElements(fScribble);
						fBatch.PushBack(editElements);
						editElements.Delete(fScribble.CreateSelection(fScribble.CreateSelection(page), currentStrokes));
					}
				}

				// take the automatic elements and ungroup/regroup into a different element hierarchy
				foreach(GroupElement currentGroup in allCurrentGroups)
				{
					Rectangle seedRectangle = currentGroup.BoundingBox;
					CaretPlacement cursor = fScribble.SnapCaret(page,
						seedRectangle.X, seedRectangle.Y + seedRectangle.Height / 2);

					// convert all the ink to text
					Elements elements = new Elements(currentGroup.SyncRoot, typeof(InkElement));
					Rectangle boundingBox = Rectangle.Empty;
					bool firstLine = true;
					bool firstWord = true;
					TextElement text = null;
					Strokes convertedStrokes = page.Ink.CreateStrokes();
					foreach(object item in currentGroup.Elements)
					{
						InkElement inkElement = (InkElement)item;
						if(inkElement is InkParagraphElement)
							AddInkParagraph(pageSelection, page, inkElement as InkParagraphElement,
											ref text, ref firstLine, ref firstWord);
						else if(inkElement is InkLineElement)
							AddInkLine(pageSelection, page, inkElement as InkLineElement,
											ref text, ref firstLine, ref firstWord);
						else if(inkElement is InkWordElement)
						{
							InkWordElement wordElement = inkElement as InkWordElement;
							AddInkWord(pageSelection, page, wordElement.BoundingBox, wordElement,
									ref text, ref firstLine, ref firstWord);
						}
						else
						{
							elements.Add(inkElement);
							// The first box is taken as it is, because a union with
							// Rectangle.Empty at (0,0) would stretch the box to include the
							// origin.
							boundingBox = boundingBox.IsEmpty ? inkElement.BoundingBox : Rectangle.Union(
								boundingBox, inkElement.BoundingBox);
							convertedStrokes.Add(inkElement.GetStrokes());
						}
					}
					if(text != null)
					{
						// The group's flags are copied onto the text, so tags on the
						// handwriting carry over to the typed result.
						text.SetFlags(currentGroup.GetFlags());
						EditElements editElements;
						editElements = new EditElements(fScribble);
						editElements.Insert(fScribble.CreateSelection(page), page.DrawElements.Count, new DrawElement[] { text });
						fBatch.PushBack(editElements);
						pageSelection.Add(new ElementSelectionElement(text));
					}

					// remove ourselves from the new selection, we no longer exist
					foreach(ElementSelectionElement element in pageSelection)
						if(element.Element == currentGroup)
						{
							pageSelection.Remove(element);
							break;
						}

					// automatic group still left? if so, regroup
					ScribbleSelection groupSelection = (ScribbleSelection)fScribble.CreateSelection(page);
					// The index is read before the delete, so a regroup goes back at the group's
					// old place in the drawing order.
					int index = page.DrawElements.IndexOf(currentGroup);
					Rectangle boundingRectangle = convertedStrokes.GetBoundingBox();
					Point offset = boundingRectangle.Location;
					// The kept strokes are serialised before the group is deleted, because the
					// delete removes them. They are pasted back at the top-left of their bounding
					// box, which puts them back where they were.
					IDataObject data = page.Ink.ClipboardCopy(convertedStrokes,
						InkClipboardFormats.InkSerializedFormat, InkClipboardModes.ExtractOnly);
					EditElements editElementsDelete;
					editElementsDelete = new EditElements(fScribble);
					editElementsDelete.Delete(fScribble.CreateSelection(groupSelection, (Strokes)null, new DrawElement[] { currentGroup }));
					fBatch.PushBack(editElementsDelete);
					// A new group is built only when non-text elements remain; otherwise the text
					// fully replaces the group. Automatic is set and the flags are copied so a
					// later conversion treats the new group like the old one.
					if(elements.Count > 0)
					{
						Strokes pastedStrokes = page.Ink.ClipboardPaste(offset, data);
						GroupElement groupElement = new GroupElement(page, boundingBox, elements);
						groupElement.Automatic = true;
						groupElement.SetFlags(currentGroup.GetFlags());
						EditElements editElementsInsert;
						editElementsInsert = new EditElements(fScribble);
						editElementsInsert.Insert(groupSelection, index, new DrawElement[] { groupElement });
						fBatch.PushBack(editElementsInsert);
						pageSelection.Add(new ElementSelectionElement(groupElement));
					}
				}

				pageSelections.Add(new ElementSelectionPage(page, page.InkIds.CreateStrokeIds(convertStrokes),
					(ElementSelectionElement[])pageSelection.ToArray(typeof(ElementSelectionElement))));
			}

			// set the last selection to whatever we are left with
			if(fOldSelection is ElementSelection)
				fNewSelection = ElementSelection.CreateSelection(fOldSelection.CursorPage,
						(ElementSelectionPage[])pageSelections.ToArray(typeof(ElementSelectionPage)));

			// update changed
			fScribble.InternalChanged();
			return fNewSelection;
		}

		//
		// Inserts the specified paragraph into the document
		//
		private void AddInkParagraph(ArrayList elementSelections, Page page, InkParagraphElement paragraph,
									ref TextElement text, ref bool firstLine, ref bool firstWord)
		{
			// start a new paragraph if there is text going into the document
			if(text != null)
			{
				// The pending text is flushed before and after the lines, so each paragraph
				// becomes its own TextElement.
				EditElements editElements;
				editElements = new EditElements(fScribble);
				editElements.Insert(fScribble.CreateSelection(page), page.DrawElements.Count, new DrawElement[] { text });
				fBatch.PushBack(editElements);
				elementSelections.Add(new ElementSelectionElement(text));
			}
			text = null;

			// reset first variables to start a new block of text
			firstLine = true;
			// Resetting both flags makes the paragraph's first word start a new TextElement at its
			// own line.
			firstWord = true;
			foreach(InkLineElement line in paragraph.Elements)
				AddInkLine(elementSelections, page, line, ref text, ref firstLine, ref firstWord);

			// start a new paragraph if there is text going into the document
			if(text != null)
			{
				EditElements editElements;
				editElements = new EditElements(fScribble);
				editElements.Insert(fScribble.CreateSelection(page), page.DrawElements.Count, new DrawElement[] { text });
				fBatch.PushBack(editElements);
				elementSelections.Add(new ElementSelectionElement(text));
			}
			text = null;
		}

		//
		// Inserts the specified line into the document
		//
		private void AddInkLine(ArrayList elementSelections, Page page, InkLineElement line,
				ref TextElement text, ref bool firstLine, ref bool firstWord)
		{
			// start a new line if there is existing text
			if(!firstLine)
			{
				// Each new line adds '\r' inside the same TextElement, and firstWord is reset so
				// that the line's first word has no leading space. This relies on text being set
				// whenever firstLine is false, which AddInkWord ensures.
				text.Insert(text.Length, '\r'.ToString(), fScribble.CurrentAttributes);
				firstWord = true;
			}

			// convert the words in the line into text
			foreach(InkWordElement word in line.Elements)
				AddInkWord(elementSelections, page, line.BoundingBox, word, ref text, ref firstLine, ref firstWord);
		}

		//
		// Inserts the specified word into the document
		//
		private void AddInkWord(ArrayList elementSelections, Page page, Rectangle firstLineBoundingBox,
			InkWordElement word, ref TextElement text, ref bool firstLine, ref bool firstWord)
		{
			// filter blank words
			if(word.Text.Length == 0)
				return;

			// get the formatting that makes sense and add some text
			Format format = fScribble.GetFormatFromStrokes(word.GetStrokes());
			TextRange textRange = null;
			if(firstLine)
			{
				// The caret snaps from the box's left edge at half its height. A box of (100, 200,
				// 300, 40), for example, gives the point (100, 220).
				CaretPlacement cursor = fScribble.SnapCaret(page,
					firstLineBoundingBox.X, firstLineBoundingBox.Y + firstLineBoundingBox.Height / 2);
				text = new TextElement(page, cursor.X, cursor.Y, 0,
					new TextAttributes(fScribble.CurrentAttributes, format.Font, format.Color));
				textRange = TextElement.CreateTextRangeFromPlainText(word.Text,
					new TextAttributes(fScribble.CurrentAttributes, format.Font, format.Color), 0, 0);
				firstLine = false;
				firstWord = false;
			}
			else if(firstWord)
			{
				textRange = TextElement.CreateTextRangeFromPlainText(word.Text,
					new TextAttributes(fScribble.CurrentAttributes, format.Font, format.Color), 0, 0);
				firstWord = false;
			}
			else
			{
				// Later words on the same line are joined with one space.
				textRange = TextElement.CreateTextRangeFromPlainText(" " + word.Text,
					new TextAttributes(fScribble.CurrentAttributes, format.Font, format.Color), 0, 0);
			}
			// Words are always appended at the end of the last paragraph.
			text.Insert(text.GetEndOfParagraphCursor(text.Paragraphs - 1), textRange);
		}

		//
		// Return an array of elements such that all the selected strokes are included.  If all of an element's strokes
		// are included then its elements go into the result array.  The items in the result array are sorted by position
		//
		private Element[] FindInkElements(Elements elements, Strokes strokes, Strokes orphans)
		{
			// An element whose strokes are all in the given set is returned whole. For a word or
			// drawing only partly covered, the covered strokes go to orphans. Everything else,
			// including every paragraph, is searched recursively through its children.
			ArrayList results = new ArrayList();
			foreach(Element element in elements)
			{
				bool inkSuccess = false;
				if(element is InkElement && !(element is InkParagraphElement))
				{
					InkElement current = element as InkElement;
					Strokes currentStrokes = current.GetStrokes();
					if(currentStrokes != null && currentStrokes.Count > 0)
					{
						Strokes currentSelection = strokes.Ink.CreateStrokes();
						foreach(Stroke stroke in strokes)
							if(currentStrokes.Contains(stroke))
							{
								currentStrokes.Remove(stroke);
								currentSelection.Add(stroke);
							}
						if(currentStrokes.Count == 0)
						{
							results.Add(current);
							inkSuccess = true;
						}
						else if((element is InkWordElement || element is InkDrawingElement) && currentSelection.Count > 0)
							orphans.Add(currentSelection);
					}
				}
				if(!inkSuccess)
					results.AddRange(FindInkElements(element.Elements, strokes, orphans));
			}

			// sort elements according to location on the page
			ArrayList sorted = new ArrayList();
			// This is an insertion sort. An element goes before the first sorted item that it lies
			// wholly above, or that it overlaps vertically and lies wholly left of. A box with
			// bottom 20 placed before one with top 30 is one example. Ties keep their earlier
			// order.
			foreach(Element element in results)
			{
				int i = 0;
				for(; i < sorted.Count; i++)
				{
					Element currentElement = sorted[i] as Element;
					if(element.BoundingBox.Bottom <= currentElement.BoundingBox.Top ||
						(element.BoundingBox.Top < currentElement.BoundingBox.Bottom &&
						element.BoundingBox.Right <= currentElement.BoundingBox.Left))
						break;
				}
				sorted.Insert(i, element);
			}
			return (Element[])sorted.ToArray(typeof(Element));
		}

		//
		// Check if the specified element shouldn't be converted from ink to text because of language restrictions
		//
		private void CheckNotConvert(InkElement element, ref Strokes strokes)
		{
			// Drawings and blank words add their strokes to the set; any other element is searched
			// recursively through its children.
			if(element is InkDrawingElement)
				strokes.Add(element.GetStrokes());
			else if(element is InkWordElement)
			{
				if((element as InkWordElement).Text.Length == 0)
					strokes.Add(element.GetStrokes());
			}
			else
				foreach(InkElement child in element.Elements)
					CheckNotConvert(child, ref strokes);
		}

		//
		// Check if the specified element hierarchy has any recognition data not affected by the language code.  This
		// happens when we switch languages right after its recognized, recognition data is gone if any strokes are
		// altered
		//
		private bool HasRecognitionData(GroupElement group)
		{
			// just walk all the ink children of this group and see if we have the strokes that should be
			// convertable by the current recognizer
			foreach(Element element in group.Elements)
				if(element is InkElement)
				{
					InkElement inkElement = element as InkElement;
					Strokes strokes = inkElement.GetStrokeIds().Ink.CreateStrokes();
					CheckNotConvert(inkElement, ref strokes);
					if(strokes.Count == inkElement.GetStrokes().Count)
						return false;
				}
			return true;
		}
	}
}
