/*
 * Builds grouping and ungrouping edits on a handwriting page and replays them for undo and redo.
 * One of GroupStrokes, UngroupAutomaticGroup, Group or Ungroup is called first: it sets fGroup,
 * the page, the group elements and the selections before and after the edit. Undo and Redo then
 * call GroupSelection or UngroupSelection, depending on fGroup. fGroupedElementIndexes gives the
 * draw-element position of each group element, and fUngroupedElementIndexes gives the positions
 * where non-ink children are reinserted, read in order across all groups. FindInkElements and
 * RemoveInkElements walk the nested ink-element tree to match strokes to elements.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Xml.Serialization;

using Microsoft.Ink;

namespace Garviria.OnCourse.Ink.EditOperations
{
	/// <summary>Implementation of grouping and ungrouping edit operations for Scribble.</summary>
	internal class EditGroups : EditOperation
	{
		private Scribble fScribble;
		private ElementSelection fGroupedSelection;
		private ElementSelection fUngroupedSelection;
		/// <summary>
		/// Parallel to fGroupedElementIndexes: entry i of that list is the DrawElements position of
		/// fGroupElements[i].
		/// </summary>
		private GroupElement[] fGroupElements;
		private ArrayList fGroupedElementIndexes = new ArrayList();
		/// <summary>
		/// Holds one entry per DrawElement child across all groups, in the order UngroupSelection
		/// meets them.
		/// </summary>
		private ArrayList fUngroupedElementIndexes = new ArrayList();
		/// <summary>
		/// True when the recorded edit is a grouping, so Redo regroups and Undo ungroups. False
		/// reverses both.
		/// </summary>
		private bool fGroup;
		private Page fPage = null;

		public EditGroups(Scribble scribble) : base(scribble) 
		{
			fScribble = scribble;
		}

		/// <summary>Undoes the edit operation.</summary>
		/// <param name="selection">Current scribble selection.</param>
		/// <returns>The selection to be made when the operation is undone.</returns>
		public override Selection Undo(Selection selection)
		{
			if (fGroup) {
				return UngroupSelection();
			} else {
				return GroupSelection();
			}
		}

		/// <summary>Redoes the edit operation.</summary>
		/// <param name="selection">Current scribble selection.</param>
		/// <returns>The selection to be made when the operation is redone.</returns>
		public override Selection Redo(Selection selection)
		{
			if (fGroup) {
				return GroupSelection();
			} else {
				return UngroupSelection();
			}
		}
	
		/// <summary>Group strokes into automatic groups.</summary>
		/// <param name="selection">Current scribble selection.</param>
		/// <param name="page">Page on the top of which the strokes are grouped.</param>
		/// <param name="strokes">Strokes to be grouped.</param>
		/// <returns>The selection to be made when grouped strokes are selected.</returns>
		/// <remarks>Highlighter strokes which belong to no ink element stay ungrouped.</remarks>
		public Selection GroupStrokes(Selection selection, Page page, Strokes strokes)
		{
			fGroup = true;
			fPage = page;
			// Waits for background analysis to finish before the page's ink elements are read
			// below.
			fPage.Document.WaitForBackgroundAnalysis();
			fUngroupedSelection = ElementSelection.CreateSelection(page, strokes);
			Element[] inkElements = FindInkElements(page.InkElements, strokes);
			ArrayList elements = new ArrayList();
			// A separate Strokes collection filled with the same strokes, so removing covered
			// strokes from it leaves the caller's collection unchanged.
			Strokes ungroupedStrokes = strokes.Ink.CreateStrokes();
			Strokes ungroupedHighlighter = strokes.Ink.CreateStrokes();
			foreach (Stroke stroke in strokes) {
				ungroupedStrokes.Add(stroke);
			}
			foreach (Element element in inkElements) {
				InkElement inkElement = (InkElement) element;
				// Ink drawing elements are skipped. Their strokes stay in ungroupedStrokes and are
				// collected below into the single leftover group.
				if (inkElement is InkDrawingElement) {
					continue;
				}
				Strokes elementStrokes = inkElement.GetStrokes();
				Elements groupElements = new Elements(fScribble.Document, typeof(Element));
				// The group holds a clone of the ink element. Its bounds come from the element's
				// strokes, not from the element's own box.
				groupElements.Add((Element) inkElement.Clone());
				GroupElement groupElement = new GroupElement(page, elementStrokes.GetBoundingBox(), groupElements);
				groupElement.Automatic = true;
				elements.Add(groupElement);
				ungroupedStrokes.Remove(elementStrokes);
			}
			if (ungroupedStrokes.Count > 0) {
				Strokes newUngroupedStrokes = ungroupedStrokes.Ink.CreateStrokes();
				foreach (Stroke ungroupedStroke in ungroupedStrokes) {
					// MaskPen strokes (highlighter ink) stay out of every group and are only added
					// to the resulting selection.
					if (ungroupedStroke.DrawingAttributes.RasterOperation == RasterOperation.MaskPen) {
						ungroupedHighlighter.Add(ungroupedStroke);
					} else {
						newUngroupedStrokes.Add(ungroupedStroke);
					}
				}
				if (newUngroupedStrokes.Count > 0)
				{
					Elements inkGroupElements = new Elements(fScribble.Document, typeof(Element));
					inkGroupElements.Add(new InkDrawingElement(fPage.Document, newUngroupedStrokes.GetBoundingBox(), fPage.InkIds.CreateStrokeIds(newUngroupedStrokes)));
					GroupElement inkGroup = new GroupElement(page, newUngroupedStrokes.GetBoundingBox(), inkGroupElements);
					inkGroup.Automatic = true;
					elements.Add(inkGroup);
				}
			}
			fGroupElements = (GroupElement[]) elements.ToArray(typeof(GroupElement));
			for (int i = 0; i < fGroupElements.Length; i++) {
				// Groups are appended after the existing draw elements: with 5 draw elements and 2
				// new groups, the indexes are 5 and 6. Nothing is inserted here, because
				// GroupSelection places the groups only when Redo runs.
				fGroupedElementIndexes.Add(page.DrawElements.Count + i);
			}
			fGroupedSelection = ElementSelection.CreateSelection(fPage, ungroupedHighlighter, fGroupElements);
			fScribble.InternalChanged();
			return fGroupedSelection;
		}

		/// <summary>Ungroup automatic group based on the strokes for the given selection.</summary>
		/// <param name="selection">Current scribble selection.</param>
		/// <returns>The selection to be made when ungrouped strokes are selected.</returns>
		public Selection UngroupAutomaticGroup(Selection selection)
		{
			fGroup = false;
			fGroupedSelection = (ElementSelection) selection;
			Debug.Assert(fGroupedSelection.Count == 1);
			fPage = fGroupedSelection[0].Page;
			fPage.Document.WaitForBackgroundAnalysis();
			Debug.Assert(fGroupedSelection[0].Count == 1);
			GroupElement ge = (GroupElement) fGroupedSelection[0][0].Element;
			fGroupElements = new GroupElement[] { ge };
			// Records the group's current position so that a later regroup puts it back in the
			// same slot.
			fGroupedElementIndexes.Add(fPage.DrawElements.IndexOf(ge));
			fUngroupedSelection = ElementSelection.CreateSelection(fPage, ge.GetStrokes(true));
			fScribble.InternalChanged();
			return fUngroupedSelection;
		}

		/// <summary>Create a new group based on the strokes and draw elements for the given selection.</summary>
		/// <param name="selection">Current scribble selection.</param>
		/// <returns>The selection to be made when grouped element is selected.</returns>
		/// <remarks>When grouping strokes and inline objects, you can use:
		/// selection = operation.Group(selection);</remarks>
		public Selection Group(Selection selection) 
		{
			fGroup = true;
			Debug.Assert(selection is ElementSelection);
			fUngroupedSelection = selection as ElementSelection;
			Debug.Assert(fUngroupedSelection.Count == 1);
			ElementSelectionPage eselPage = fUngroupedSelection[0];
			fPage = eselPage.Page;
			fPage.Document.WaitForBackgroundAnalysis();
			Elements elements = new Elements(eselPage.Page.Document, typeof(Element));
			Strokes ungroupedStrokes = eselPage.GetStrokes();
			// Starts empty so that the first element's box seeds the union. Rectangle.Union with
			// an empty rectangle at the origin would stretch the bounds to include (0,0).
			Rectangle groupBounds = Rectangle.Empty;;
			foreach (ElementSelectionElement esel in eselPage) {
				elements.Add(esel.Element);
				// Each selected draw element's current index is kept so that UngroupSelection can
				// restore it to the same slot on undo.
				fUngroupedElementIndexes.Add(fPage.DrawElements.IndexOf(esel.Element));
				if (groupBounds.IsEmpty) {
					groupBounds = esel.Element.BoundingBox;
				} else {
					groupBounds = Rectangle.Union(groupBounds, esel.Element.BoundingBox);
				}
			}
			if (ungroupedStrokes.Count > 0) {
				// Ink elements whose strokes are all selected join the group whole. Selected
				// strokes not covered by such an element are wrapped into one new
				// InkDrawingElement.
				Element[] inkElements = FindInkElements(eselPage.Page.InkElements, ungroupedStrokes);
				Strokes remainingStrokes = ungroupedStrokes.Ink.CreateStrokes();
				foreach (Stroke stroke in ungroupedStrokes) {
					remainingStrokes.Add(stroke);
				}
				foreach (Element element in inkElements) {
					InkElement inkElement = (InkElement) element;
					elements.Add(inkElement);
					remainingStrokes.Remove(inkElement.GetStrokes());
				}
				if (remainingStrokes.Count > 0) {
					elements.Add(new InkDrawingElement(fPage.Document, remainingStrokes.GetBoundingBox(), fPage.InkIds.CreateStrokeIds(remainingStrokes)));
				}
				if (groupBounds.IsEmpty) {
					groupBounds = ungroupedStrokes.GetBoundingBox();
				} else {
					groupBounds = Rectangle.Union(groupBounds, ungroupedStrokes.GetBoundingBox());
				}
			}
			GroupElement groupElement = new GroupElement(eselPage.Page, groupBounds, elements);
			fGroupElements = new GroupElement[] { groupElement };
			// The group goes at the end of the list as it will be once its members are removed:
			// with 10 draw elements of which 3 are grouped, the index is 7.
			fGroupedElementIndexes.Add(eselPage.Page.DrawElements.Count - fUngroupedElementIndexes.Count);
			fGroupedSelection = ElementSelection.CreateSelection(fPage, null, fGroupElements);
			// Unlike GroupStrokes, this applies the change to the page at once.
			return GroupSelection();
		}	

		/// <summary>Ungroup the given selection.</summary>
		/// <param name="selection">Current scribble selection.</param>
		/// <returns>The selection to be made when ungrouped element is selected.</returns>
		/// <remarks>When ungrouping strokes and inline objects, you can use:
		/// selection = operation.Ungroup(selection);</remarks>
		public Selection Ungroup(Selection selection) 
		{
			fGroup = false;
			Debug.Assert(selection is ElementSelection);
			fGroupedSelection = selection as ElementSelection;
			Debug.Assert(fGroupedSelection.Count == 1);
			ElementSelectionPage eselPage = fGroupedSelection[0];
			fPage = eselPage.Page;
			fPage.Document.WaitForBackgroundAnalysis();
			ArrayList groupElements = new ArrayList();
			ArrayList otherElements = new ArrayList();
			Strokes newStrokes = eselPage.GetStrokes();
			foreach (ElementSelectionElement esel in eselPage) {
				if (esel.Element is GroupElement) {
					// The group's own strokes and, in the loop below, those of its ink children
					// all end up loose in the ungrouped selection.
					Strokes cs = (esel.Element as GroupElement).GetStrokes(false);
					if (cs != null && cs.Count > 0) {
						newStrokes.Add(cs);
					}
					groupElements.Add(esel.Element);
					fGroupedElementIndexes.Add(fPage.DrawElements.IndexOf(esel.Element));
					foreach (Element child in esel.Element.Elements) {
						if (child is InkElement) {
							Strokes childStrokes = (child as InkElement).GetStrokes();
							newStrokes.Add(childStrokes);
						} else {
							otherElements.Add(child);
							// Children go at the end of the list as it will be after the groups
							// are removed. With 5 draw elements and one group, the first two
							// non-ink children get 5-1+0=4 and 5-1+1=5.
							fUngroupedElementIndexes.Add(fPage.DrawElements.Count - fGroupedElementIndexes.Count + fUngroupedElementIndexes.Count);
						}
					}
				} else {
					// Selected non-group elements stay where they are and only join the new
					// selection, so no index is recorded for them.
					otherElements.Add(esel.Element);
				}
			}
			fGroupElements = (GroupElement[]) groupElements.ToArray(typeof(GroupElement));
			fUngroupedSelection = ElementSelection.CreateSelection(fPage, newStrokes, (DrawElement[]) otherElements.ToArray(typeof(DrawElement)));
			return UngroupSelection();
		}

		/// <summary>Adds the group to the page of this selection.</summary>
		private Selection GroupSelection()
		{
			// Children are removed before the group is inserted, so the recorded index refers to
			// the list without them, which is how Group computed it.
			for (int i = 0; i < fGroupElements.Length; i++) {
				GroupElement ge = fGroupElements[i];
				foreach (Element element in ge.Elements) {
					if (element is DrawElement) {
						fPage.DrawElements.Remove(element);
						fScribble.InternalInvalidate(fPage, ((DrawElement) element).BoundingBoxWithAdornments);
					}
				}
				Strokes strokes = ge.GetStrokes(false);
				if (strokes != null && strokes.Count > 0) {
					// The page is told the strokes are being deleted, and then RemoveInkElements
					// splits any ink elements holding them, so the strokes live only in the group.
					fPage.StrokesDeleting(strokes);
					RemoveInkElements(fPage, fGroupedSelection.CursorPage.InkElements, strokes);
				}
				fPage.DrawElements.Insert((int) fGroupedElementIndexes[i], ge);
				fScribble.InternalInvalidate(fPage, ge.BoundingBoxWithAdornments);
			}

			fScribble.InternalChanged();

			return fGroupedSelection;
		}

		/// <summary>Adds the ungrouped elements to the page of this selection.</summary>
		private Selection UngroupSelection()
		{
			// index runs across all groups, so fUngroupedElementIndexes must list the children in
			// the same group-then-child order in which it was filled.
			int index = 0;
			foreach (GroupElement ge in fGroupElements) {
				// The group is removed first so that the recorded indexes, computed for the list
				// without it, line up.
				fPage.DrawElements.Remove(ge);
				foreach (Element element in ge.Elements) {
					if (element is DrawElement) {
						fPage.DrawElements.Insert((int) fUngroupedElementIndexes[index++], element);
						fScribble.InternalInvalidate(fPage, ((DrawElement) element).BoundingBoxWithAdornments);
					}
				}
				Strokes strokes = ge.GetStrokes(false);
				if (strokes != null && strokes.Count > 0) {
					// The group's own strokes return to the page as one new InkDrawingElement.
					fPage.InkElements.Add(new InkDrawingElement(fScribble.Document, strokes.GetBoundingBox(), fPage.InkIds.CreateStrokeIds(strokes)));
					fPage.StrokesAdded(strokes);
				}
				fScribble.InternalInvalidate(fPage, ge.BoundingBoxWithAdornments);
			}

			fScribble.InternalChanged();

			return fUngroupedSelection;
		}

		/// <summary>Remove the given strokes from all the elements which contain them, i.e. separate elements into groups of elements and strokes.</summary>
		private void RemoveInkElements(Page page, Elements elements, Strokes strokes) 
		{
			Rectangle sbounds = strokes.GetBoundingBox();
			foreach (Element element in elements) {
				if (element is InkElement) {
					InkElement inkElement = element as InkElement;
					// Example: an element with strokes a, b and c, where b is among the given
					// strokes, loses b. The element is removed, and a new InkDrawingElement
					// holding a and c is added to the page's top-level ink elements, however
					// deeply the original was nested.
					if (inkElement.BoundingBox.IntersectsWith(sbounds)) {
						Strokes elementStrokes = inkElement.GetStrokes();
						Strokes newStrokes = elementStrokes.Ink.CreateStrokes();
						foreach (Stroke stroke in strokes) {
							if (elementStrokes.Contains(stroke)) {
								newStrokes.Add(stroke);
								elementStrokes.Remove(stroke);
							}
						}
						if (newStrokes.Count > 0) {
							elements.Remove(element);
							if (elementStrokes.Count > 0) {
								page.InkElements.Add(new InkDrawingElement(elements.SyncRoot, elementStrokes.GetBoundingBox(), page.InkIds.CreateStrokeIds(elementStrokes)));
							}
						} else if (element.Elements.Count > 0 && !(element is GroupElement)) {
							RemoveInkElements(page, element.Elements, strokes);
						}
					}
				}
			}
		}

		/// <summary>Find all the elements which contain the given strokes.</summary>
		private Element[] FindInkElements(Elements elements, Strokes strokes) 
		{
			// The bounding-box test skips elements that cannot share a stroke before any
			// stroke-by-stroke comparison.
			Rectangle sbounds = strokes.GetBoundingBox();
			ArrayList inkElements = new ArrayList();
			foreach (Element element in elements) {
				bool found = false;
				// Paragraph elements are never returned themselves, but their children are still
				// searched.
				if (element is InkElement && !(element is InkParagraphElement)) {
					InkElement inkElement = element as InkElement;
					if (inkElement.BoundingBox.IntersectsWith(sbounds)) {
						Strokes elementStrokes = inkElement.GetStrokes();
						if (elementStrokes != null && elementStrokes.Count > 0) {
							Strokes remainingStrokes = strokes.Ink.CreateStrokes();
							foreach (Stroke stroke in strokes) {
								if (elementStrokes.Contains(stroke)) {
									elementStrokes.Remove(stroke);
									remainingStrokes.Add(stroke);
								}
							}
							// An element counts only if all of its strokes are among the given
							// strokes. With element strokes a and b and given strokes a, b and c,
							// it is returned. With given stroke a alone, its children are searched
							// instead.
							if (elementStrokes.Count == 0) {
								inkElements.Add(inkElement);
								found = true;
							}
						}
					}
				}
				if (!found) {
					inkElements.AddRange(FindInkElements(element.Elements, strokes));
				}
			}
			return (Element[]) inkElements.ToArray(typeof(Element));
		}
	}
}
