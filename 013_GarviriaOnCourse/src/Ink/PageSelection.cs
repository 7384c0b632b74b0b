/*
 * A selection of whole pages, stored as its own array with the caret fixed at the origin. It also
 * acts as a read-only collection of those pages. SelectionTypes combines a flag for each kind of
 * content found anywhere on the selected pages. Because the selection always holds pages, it never
 * reports empty.
 */
using System;
using System.Collections;
using System.Drawing;

namespace Garviria.OnCourse.Ink {
	public sealed class PageSelection : ScribbleSelection, ICollection {
		Page[] fPages;

		PageSelection(Page cursorPage, Point caretLocation, Page[] pages)
			: base(cursorPage, null, 0, caretLocation) {

			this.fPages = pages;
		}

		public override bool IsEmpty {
			get { return false; }
		}

		public override SelectionTypes SelectionTypes {
			get {
				SelectionTypes types = SelectionTypes.None;
				foreach (Page page in fPages) {
					// Any stroke on the page counts as ink, since the whole page is selected.
					if (page.Ink.Strokes.Count > 0) {
						types |= SelectionTypes.Ink;
					}
					foreach (Element element in page.DrawElements) {
						// Each element adds just the first flag whose type test it passes, in the
						// order Shape, Picture, Text, then Other.
						if (element is ShapeElement) {
							types |= SelectionTypes.Shape;
						}
						else if (element is PictureElement) {
							types |= SelectionTypes.Picture;
						}
						else if (element is TextElement) {
							types |= SelectionTypes.Text;
						}
						else {
							types |= SelectionTypes.Other;
						}
					}
				}
				return types;
			}
		}

		public static PageSelection CreateSelection(Page cursorPage) {
			Point caretLocation = new Point(0, 0);
			return new PageSelection(cursorPage, caretLocation,
				new Page[] {cursorPage});
		}

		public static PageSelection CreateSelection(Page cursorPage, Pages pages) {
			Point caretLocation = new Point(0, 0);
			return new PageSelection(cursorPage, caretLocation, pages.ToArray());
		}

		/// <summary>
		/// The array is cloned, so later changes the caller makes to its array do not reach this
		/// selection.
		/// </summary>
		public static PageSelection CreateSelection(Page cursorPage, Page[] pages) {
			Point caretLocation = new Point(0, 0);
			return new PageSelection(cursorPage, caretLocation,
				pages.Clone() as Page[]);
		}

		public int Count {
			get {return fPages.Length;}
		}

		bool ICollection.IsSynchronized {
			get {return false;}
		}

		Object ICollection.SyncRoot {
			get {return this;}
		}

		public Page this[int index] {
			get {return fPages[index];}
		}

		/// <summary>
		/// Page order is ignored. Equal lengths are required, and each of this selection's pages
		/// must appear somewhere in the other array. The caret is not compared.
		/// </summary>
		public override bool Equals(System.Object obj) {
			if (obj is PageSelection) {
				PageSelection selection = obj as PageSelection;
				if (this.CursorPage != selection.CursorPage) {
					return false;
				}
				if (fPages.Length != selection.fPages.Length) {
					return false;
				}
				foreach (Page page in fPages) {
					if (Array.IndexOf(selection.fPages, page) < 0) {
						return false;
					}
				}
				return true;
			}
			return false;
		}

		public override int GetHashCode() {
			// Using the base hash, which comes from the cursor page, stays consistent with Equals
			// because equal selections must share a cursor page.
			return base.GetHashCode();
		}

		public IEnumerator GetEnumerator() {
			return fPages.GetEnumerator();
		}

		void ICollection.CopyTo(Array array, int index) {
			fPages.CopyTo(array, index);
		}

		public void CopyTo(Page[] array, int index) {
			((ICollection)this).CopyTo(array, index);
		}

		/// <summary>
		/// Returns a shallow copy, so callers cannot reorder or replace the stored pages.
		/// </summary>
		public Page[] ToArray() {
			return fPages.Clone() as Page[];
		}
	}
}
