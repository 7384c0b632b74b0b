/*
 * Built like the binder selection: the cursor point doubles as the base caret location, with no
 * cursor element and a cursor index of 0. Its IsEmpty and SelectionTypes are fixed at false and
 * Other, so callers that classify content never inspect the HtmlData.
 */
using System.Drawing;

namespace Garviria.OnCourse.Ink {
	// Preserves the anchor, cursor and data of an HTML selection.
	internal class HtmlSelection : ScribbleSelection {
		Point fAnchorPoint;
		Point fCursorPoint;
		HtmlData fDataObject;

		HtmlSelection(Page cursorPage, Point anchorPoint,
			Point cursorPoint, HtmlData dataObject)
			: base(cursorPage, null, 0, cursorPoint) {

			this.fAnchorPoint = anchorPoint;
			this.fCursorPoint = cursorPoint;
			this.fDataObject = dataObject;
		}

		public static HtmlSelection CreateSelection(Page cursorPage,
			Point anchorPoint, Point cursorPoint, HtmlData dataObject) {

			return new HtmlSelection(cursorPage, anchorPoint,
				cursorPoint, dataObject);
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

		public HtmlData DataObject {
			get {return fDataObject;}
		}
	}
}
