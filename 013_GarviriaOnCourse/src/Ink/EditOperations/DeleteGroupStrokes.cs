/*
 * An undoable edit that removes or splits one stroke belonging to a group element on a page.
 * StrokeSplitting must run first: it records the page, a selection at the caret, the group and a
 * serialized copy of the stroke. StrokeSplit then records the replacement strokes, rebuilds the
 * group around them and puts the new group at the old group's index. StrokeDeleting does both
 * steps with an empty replacement set. Undo and Redo swap the two groups and re-create the strokes
 * of the target state by pasting saved ink data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Ink;

namespace Garviria.OnCourse.Ink.EditOperations {
	class DeleteGroupStrokes : EditOperation {
		private Scribble fScribble;
		private ScribbleSelection fSelection;
		private Page fPage;
		private StrokeIds fOldIds;
		private StrokeIds fNewIds;
		private Point fOldDataPoint;
		private Point fNewDataPoint;
		private GroupElement fOldGroup = null;
		private int fGroupIndex = -1;
		private GroupElement fNewGroup = null;
		private IDataObject fOldStrokeData = null;
		private IDataObject fNewStrokeData = null;

		public DeleteGroupStrokes(Scribble scribble)
		: base(scribble) {
			fScribble = scribble;
		}

		/// <summary>
		/// Returns to the state before StrokeSplit. It deletes the replacement strokes, puts the
		/// old group back at its recorded index, and pastes the saved stroke at its old location,
		/// remapped to the ids captured in StrokeSplitting.
		/// </summary>
		public override Selection Undo(Selection selection) {
			// remove splits.
			Strokes tmp = fNewIds.GetStrokes();
			if ((tmp != null) && (tmp.Count > 0)) {
				fPage.Ink.DeleteStrokes(tmp);
			}

			if (fNewGroup != null) {
				fPage.DrawElements.Remove(fNewGroup);
				fScribble.InternalInvalidate(fPage, fNewGroup.BoundingBoxWithAdornments);
			}

			// replace deleted group
			fPage.DrawElements.Insert(fGroupIndex, fOldGroup);
			fScribble.InternalInvalidate(fPage, fOldGroup.BoundingBoxWithAdornments);

			// replace strokes
			if (fOldStrokeData != null) {
				Strokes strokes = fPage.Ink.ClipboardPaste(fOldDataPoint, fOldStrokeData);
				fPage.InkIds.Remap(strokes, fOldIds);
			}

			fPage.UpdateSize();
			fScribble.InternalChanged();
			return fSelection;
		}

		/// <summary>
		/// Reapplies StrokeSplit's result. It deletes the original stroke, puts the new group in
		/// place if there is one, and pastes the saved replacement strokes.
		/// </summary>
		public override Selection Redo(Selection selection) {
			// remove glue.
			Strokes tmp = fOldIds.GetStrokes();
			if ((tmp != null) && (tmp.Count > 0)) {
				fPage.Ink.DeleteStrokes(tmp);
			}

			fPage.DrawElements.Remove(fOldGroup);
			fScribble.InternalInvalidate(fPage, fOldGroup.BoundingBoxWithAdornments);

			if (fNewGroup != null) {
				fPage.DrawElements.Insert(fGroupIndex, fNewGroup);
				fScribble.InternalInvalidate(fPage, fNewGroup.BoundingBoxWithAdornments);
			}

			// restore splits.
			if (fNewStrokeData != null) {
				Strokes strokes = fPage.Ink.ClipboardPaste(fNewDataPoint, fNewStrokeData);
				fPage.InkIds.Remap(strokes, fNewIds);
			}

			fPage.UpdateSize();
			fScribble.InternalChanged();
			return fSelection;
		}

		/// <summary>
		/// Deleting is a split into nothing: the empty collection yields no new ids, so the stroke
		/// simply disappears from its element.
		/// </summary>
		public Selection StrokeDeleting(Selection selection, GroupElement group, Stroke stroke) {
			StrokeSplitting(selection, group, stroke);
			return StrokeSplit(stroke.Ink.CreateStrokes());
		}

		public void StrokeSplitting(Selection selection, GroupElement group, Stroke stroke) {
			fPage = (selection as ScribbleSelection).CursorPage;
			fSelection = ScribbleSelection.CreateSelection(fPage, (selection as ScribbleSelection).CaretLocation);
			fOldGroup = group;
			// Only this one stroke's id is captured, and StrokeSplit looks it up as fOldIds[0].
			fOldIds = fPage.InkIds.CreateStrokeIds(stroke);
			Strokes strokes = stroke.Ink.CreateStrokes(new int[] { stroke.Id });
			this.fOldDataPoint = strokes.GetBoundingBox().Location;
			// ExtractOnly returns the ink serialized data as a data object without placing it on
			// the system clipboard, so Undo can paste the stroke back later.
			fOldStrokeData = strokes.Ink.ClipboardCopy(strokes, 
				InkClipboardFormats.InkSerializedFormat, 
				InkClipboardModes.ExtractOnly);
		}

		public Selection StrokeSplit(Strokes strokes) {
			// Calculate remapping information.
			fNewIds = fPage.InkIds.CreateStrokeIds(strokes);
			if ((strokes != null) && (strokes.Count > 0)) {
				this.fNewDataPoint = strokes.GetBoundingBox().Location;
				fNewStrokeData = strokes.Ink.ClipboardCopy(strokes, 
					InkClipboardFormats.InkSerializedFormat, 
					InkClipboardModes.ExtractOnly);
			}

			// Every child is carried over unchanged except an ink element that holds the old
			// stroke id, whose id list gets the new ids spliced in at that position. For example,
			// ids [4, 7, 9] with stroke 7 split into 12 and 13 become [4, 12, 13, 9]. If 7 was the
			// element's only stroke and nothing replaces it, the element is dropped.
			Elements elements = new Elements(fOldGroup.Elements.SyncRoot, typeof(Element));
			Rectangle boundingBox = Rectangle.Empty;
			foreach (Element element in fOldGroup.Elements) {
				Element item = element;
				if (element is InkElement) {
					InkElement ink = element as InkElement;
					StrokeIds strokeIds = ink.GetStrokeIds();
					if (strokeIds.Contains(fOldIds[0])) {
						StrokeIds newStrokeIds = fPage.InkIds.CreateStrokeIds();
						foreach (StrokeId id in strokeIds) {
							int j = id.Id;
							if (j == fOldIds[0].Id) {
								foreach (StrokeId newStrokeId in fNewIds) {
									newStrokeIds.Add(newStrokeId.Id);
								}
							} else {
								newStrokeIds.Add(j);
							}
						}

						if (newStrokeIds.Count > 0) {
							item = new InkDrawingElement(element.SyncRoot, newStrokeIds.GetStrokes().GetBoundingBox(), newStrokeIds);
						} else {
							item = null;
						}
					}
				}
				if (item != null) {
					elements.Add(item);
					// An empty rectangle means no child has been added yet, so the first child's
					// box seeds the union.
					if (boundingBox.IsEmpty) {
						boundingBox = item.BoundingBox;
					} else {
						boundingBox = Rectangle.Union(boundingBox, item.BoundingBox);
					}
				}
			}

			// If every child was dropped, no new group exists, and Undo and Redo skip the
			// new-group steps.
			if (elements.Count > 0) {
				this.fNewGroup = new GroupElement(fPage, boundingBox, elements);
			}

			// replace existing group, reveal ungrouped.
			this.fGroupIndex = fPage.DrawElements.IndexOf(fOldGroup);
			fPage.DrawElements.Remove(fOldGroup);
			fScribble.InternalInvalidate(fPage, fOldGroup.BoundingBoxWithAdornments);

			if (fNewGroup != null) {
				fPage.DrawElements.Insert(fGroupIndex, fNewGroup);
				fScribble.InternalInvalidate(fPage, fNewGroup.BoundingBoxWithAdornments);
			}

			fPage.UpdateSize();
			fScribble.InternalChanged();
			return fSelection;
		}
	}
}
