/*
 * Shifts the outline level of a run of paragraphs by a signed delta as an undoable edit. Do
 * captures the text element, start cursor and length once. Redo then reapplies the same delta and
 * Undo applies its negation over that same range.
 */
using System;

namespace Garviria.OnCourse.Ink.EditOperations
{
	internal class EditLevel : EditOperation
	{
		private Scribble fScribble;
		private ScribbleSelection fSelection;
		private Page fPage;
		private TextElement fText;
		private int fCursor;
		private int fLength;
		private int fDelta;

		public EditLevel(Scribble scribble) : base(scribble)
		{
			fScribble = scribble;
		}

		public override Selection Undo(Selection selection) 
		{
			return Apply(fDelta * -1);
		}

		public override Selection Redo(Selection selection) 
		{
			return Apply(fDelta);
		}

		public Selection Do(Selection selection, int delta) 
		{
			fSelection = selection as ScribbleSelection;
			fDelta = delta;
			if (fSelection is ElementSelection)
			{
				ElementSelection es = fSelection as ElementSelection;
				if (es.Count > 0 && es[0].Count > 0 && es[0][0].Count > 0)
				{		
					fPage = es[0].Page;
					fText = es[0][0].Element as TextElement;
					// The range starts at the smaller of cursor and anchor, whichever way the
					// selection was made.
					fCursor = Math.Min(es.Cursor, es[0][0][0].Anchor);
					fLength = Math.Abs(es.Cursor - es[0][0][0].Anchor);
				}
			}
			else if (fSelection.IsEmpty && fSelection.CursorElement != null)
			{
				fPage = fSelection.CursorPage;
				fText = fSelection.CursorElement;
				fCursor = fSelection.Cursor;
				fLength = 0;
			}
			if (fText == null)
				return fSelection;
			// Extends the range over sub-paragraphs by taking following paragraphs while their
			// level is deeper than the one holding the range end. For example, levels 1,2,2,1
			// starting from the first paragraph stop before the last one.
			int pindex = fText.GetCursorParagraph(Math.Min(fCursor+fLength, fText.Length)).Index;
			int level = fText.GetParagraphLevel(pindex);
			pindex++;
			while (pindex < fText.Paragraphs && fText.GetParagraphLevel(pindex) > level) 
			{
				pindex++;
			}
			fLength = fText.GetEndOfParagraphCursor(pindex-1) - fCursor;
			return Apply(fDelta);
		}

		private Selection Apply(int delta) 
		{
			if (fText == null)
				return fSelection;
			// Invalidates both the old and the new bounds, since the shift can move or resize the
			// element.
			fScribble.InternalInvalidate(fPage, fText.BoundingBoxWithAdornments);
			fText.ShiftLevel(fCursor, fLength, delta);
			fScribble.InternalInvalidate(fPage, fText.BoundingBoxWithAdornments);
			fPage.UpdateSize();
			fScribble.InternalChanged();
			return fSelection;
		}
	}
}
