/*
 * Shifts the indent column of a run of text paragraphs as an undoable edit. Do takes the text
 * element, start offset and length from the selection or the caret. It widens the length to cover
 * the more deeply indented paragraphs that follow, then applies the shift. Undo and Redo reapply
 * the stored span with the negated or original delta.
 */
using System;

using Microsoft.Ink;

namespace Garviria.OnCourse.Ink.EditOperations
{
	internal class EditColumn : EditOperation
	{
		private Scribble fScribble;

		private ScribbleSelection fSelection;
		private Page              fPage;
		private TextElement       fText;
		private int               fCursor;
		private int               fLength;
		private int               fDelta;

		public EditColumn(Scribble scribble)
			: base(scribble) 
		{ 
			fScribble = scribble;
		}

		public override Selection Undo(Selection selection)
		{
			// Undo reuses Apply with the negated delta; for example, 2 becomes -2.
			return Apply(fDelta * -1);
		}

		public override Selection Redo(Selection selection)
		{
			return Apply(fDelta);
		}

		public Selection Do(Selection selection, int delta)
		{
			fSelection = selection as ScribbleSelection;
			fDelta     = delta;

			if (fSelection is ElementSelection)
			{
				ElementSelection esel = fSelection as ElementSelection;

				if ((esel.Count > 0) && (esel[0].Count > 0) && (esel[0][0].Count > 0))
				{
					fPage   = esel[0].Page;
					fText   = esel[0][0].Element as TextElement;
					fCursor = Math.Min(esel.Cursor, esel[0][0][0].Anchor);
					fLength = Math.Abs(esel.Cursor - esel[0][0][0].Anchor);
				}
			}
			else if (fSelection.IsEmpty && (fSelection.CursorElement != null))
			{
				fPage   = fSelection.CursorPage;
				fText   = fSelection.CursorElement;
				fCursor = fSelection.Cursor;
				fLength = 0;
			}

			// The paragraph holding the range end, capped at the text length, sets the base
			// column, and the following paragraphs indented deeper join the span. With columns 0,
			// 1, 2, 1 and the end in paragraph 1, paragraph 2 joins and paragraph 3 stops the
			// loop.
			int cursor = fText.GetCursorParagraph(Math.Min(fCursor + fLength, fText.Length)).Index;
			int start  = fText.GetParagraphColumn(cursor);

			++cursor;

			while ((cursor < fText.Paragraphs) && (fText.GetParagraphColumn(cursor) > start))
			{
				++cursor;
			}

			fLength = fText.GetEndOfParagraphCursor(cursor - 1) - fCursor;

			return Apply(fDelta);
		}

		private Selection Apply(int delta)
		{
			fScribble.InternalInvalidate(fPage, fText.BoundingBoxWithAdornments);

			fText.ShiftColumn(fCursor, fLength, delta);

			fScribble.InternalInvalidate(fPage, fText.BoundingBoxWithAdornments);

			// Conservatively update. We may have pushed off the right edge of page.
			fPage.UpdateSize();

            fScribble.InternalChanged();
            return fSelection;
		}
	}
}
