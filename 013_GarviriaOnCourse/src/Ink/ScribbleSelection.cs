/*
 * The common base for the editor's selections: the page holding the cursor, an optional text
 * element with a cursor index inside it, and a caret point. Subclasses add the selected content
 * and override IsEmpty, SelectionTypes and Equals. The factories here build caret-only selections.
 */
using System;
using System.Drawing;

namespace Garviria.OnCourse.Ink {
	public class ScribbleSelection : Selection {
		Page fCursorPage;
		TextElement fCursorElement;
		int fCursor;
		Point fCaretLocation;

		protected ScribbleSelection(Page cursorPage, TextElement cursorElement,
			int cursor, Point caretLocation) {

			this.fCursorPage = cursorPage;
			this.fCursorElement = cursorElement;
			this.fCursor = cursor;
			this.fCaretLocation = caretLocation;
		}

		/// <summary>
		/// Caret-only selection: no cursor element, and the cursor index is 0.
		/// </summary>
		public static ScribbleSelection CreateSelection(Page cursorPage,
			Point caretLocation) {

			return new ScribbleSelection(cursorPage, null, 0,
				caretLocation);
		}

		public static ScribbleSelection CreateSelection(Page cursorPage,
			TextElement cursorElement, int cursor) {

			// The caret goes to the centre of the element's box using integer division; a box at
			// (10,20) sized 31 by 9 gives (25,24).
			Rectangle rect = cursorElement.BoundingBox;
			Point caretLocation = new Point(rect.X + rect.Width / 2,
				rect.Y + rect.Height / 2);

			return new ScribbleSelection(cursorPage, cursorElement,
				cursor, caretLocation);
		}

		public Page CursorPage {
			get { return fCursorPage; }
		}

		public TextElement CursorElement {
			get { return fCursorElement; }
		}

		public int Cursor {
			get { return fCursor; }
		}

		public Point CaretLocation {
			get { return fCaretLocation; }
		}

		public virtual SelectionTypes SelectionTypes {
			get { return SelectionTypes.None; }
		}

		public override bool Equals(System.Object obj) {
			if (obj is ScribbleSelection) {
				ScribbleSelection selection = obj as ScribbleSelection;
				// This is true only when every field matches and the other selection also reports
				// IsEmpty.
				return fCursorPage == selection.fCursorPage &&
					fCursorElement == selection.fCursorElement &&
					fCursor == selection.fCursor &&
					Object.Equals(fCaretLocation, selection.fCaretLocation) &&
					selection.IsEmpty;
			}
			return false;
		}

		public override int GetHashCode() {
			// This hashes only the cursor page, so it throws if that page is null.
			return fCursorPage.GetHashCode();
		}
	}
}
