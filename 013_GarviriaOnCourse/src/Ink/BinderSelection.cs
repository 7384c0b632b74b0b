/*
 * A selection spanning two points on a page, carrying a BinderSelectionInfo. The cursor point also
 * becomes the base caret location, with no cursor element and a cursor index of 0. The selection
 * always reports itself as non-empty with type Other, so content checks never look inside it.
 */
using System.Drawing;

namespace Garviria.OnCourse.Ink {
	internal class BinderSelection : ScribbleSelection {
		Point fAnchorPoint;
		Point fCursorPoint;
		BinderSelectionInfo fInfo;

		BinderSelection(Page cursorPage, Point anchorPoint,
			Point cursorPoint, BinderSelectionInfo info)
			: base(cursorPage, null, 0, cursorPoint) {

			this.fAnchorPoint = anchorPoint;
			this.fCursorPoint = cursorPoint;
			this.fInfo = info;
		}

		public static BinderSelection CreateSelection(Page cursorPage,
			Point anchorPoint, Point cursorPoint, BinderSelectionInfo info) {

			return new BinderSelection(cursorPage, anchorPoint,
				cursorPoint, info);
		}

		public override bool IsEmpty {
			get { return false; }
		}

		public override SelectionTypes SelectionTypes {
			get {
				return SelectionTypes.Other;
			}
		}

		public Point AnchorPoint {
			get {return fAnchorPoint;}
		}

		public Point CursorPoint {
			get {return fCursorPoint;}
		}

		public BinderSelectionInfo Info {
			get {return fInfo;}
		}
	}
}
