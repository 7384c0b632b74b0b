/*
 * An immutable anchor and cursor pair inside a text element, compared by value.
 */
using System;

namespace Garviria.OnCourse.Ink {
	public sealed class ElementSelectionRange {
		int fAnchor;
		int fCursor;

		internal ElementSelectionRange(int anchor, int cursor) {
			this.fAnchor = anchor;
			this.fCursor = cursor;
		}

		public int Anchor {
			get {return fAnchor;}
		}

		public int Cursor {
			get {return fCursor;}
		}

		public override bool Equals(System.Object obj) {
			if (obj is ElementSelectionRange) {
				ElementSelectionRange range = obj as ElementSelectionRange;
				return this.fAnchor == range.fAnchor &&
					this.fCursor == range.fCursor;
			}
			return false;
		}

		public override int GetHashCode() {
			// The XOR hash is symmetric. The ranges (3,5) and (5,3) both hash to 6, while Equals
			// still tells them apart.
			return fAnchor.GetHashCode() ^ fCursor.GetHashCode();
		}
	}
}
