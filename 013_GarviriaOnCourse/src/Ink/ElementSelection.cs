/*
 * A selection of strokes and drawing elements, grouped per page, optionally with text ranges
 * inside elements. The public factories wrap each element with no ranges and turn the strokes into
 * StrokeIds on the cursor page. They then build a single ElementSelectionPage and hand it to an
 * overload that either takes the caret from the caller or derives it from the selected bounds. The
 * text-range factory builds one range in one text element instead. The query properties walk
 * pages, then elements, to classify the contents.
 */
using System;
using System.Collections;
using System.Drawing;
using Microsoft.Ink;

namespace Garviria.OnCourse.Ink {
    public sealed class ElementSelection : ScribbleSelection, ICollection {
        ElementSelectionPage[] fPages;

        ElementSelection(Page cursorPage, TextElement cursorElement,
            int cursor, Point caretLocation, ElementSelectionPage[] pages)
            : base(cursorPage, cursorElement, cursor, caretLocation) {

            this.fPages = pages;
        }

        public static ElementSelection CreateSelection(Page cursorPage,
            Strokes strokes) {

            // A null elements array is passed on and becomes an empty array in the next overload.
            return CreateSelection(cursorPage, strokes, null);
        }

        internal static ElementSelection CreateSelection(Page cursorPage,
            Point caretLocation, Strokes strokes) {

            return CreateSelection(cursorPage, caretLocation, strokes, null);
        }

        public static ElementSelection CreateSelection(Page cursorPage,
            Strokes strokes, DrawElement[] elements) {

            // Treating null as empty lets the wrapping loop run safely and leaves the page with a
            // Count of 0.
            if (elements == null) {
                elements = new DrawElement[0];
            }

            ElementSelectionElement[] selectionElements =
                new ElementSelectionElement[elements.Length];
            for (int i = 0; i < elements.Length; ++i) {
                selectionElements[i] = new ElementSelectionElement(elements[i]);
            }

            // Null or empty strokes are stored as null ids. IsEmpty treats that as having no ink,
            // and GetStrokes then returns an empty collection.
            StrokeIds strokeIds = (strokes != null && strokes.Count > 0) ?
                cursorPage.InkIds.CreateStrokeIds(strokes) : null;

            // No caret is given here, so the pages overload places it at the top-left of the
            // selected bounds.
            return CreateSelection(cursorPage, new ElementSelectionPage[] {
				new ElementSelectionPage(cursorPage, strokeIds, selectionElements)
			});
        }

        /// <summary>
        /// This mirrors the overload above, except that the caller supplies the caret instead of
        /// having it computed.
        /// </summary>
        internal static ElementSelection CreateSelection(Page cursorPage,
            Point caretLocation, Strokes strokes, DrawElement[] elements) {

            if (elements == null) {
                elements = new DrawElement[0];
            }

            ElementSelectionElement[] selectionElements =
                new ElementSelectionElement[elements.Length];
            for (int i = 0; i < elements.Length; ++i) {
                selectionElements[i] = new ElementSelectionElement(elements[i]);
            }

            StrokeIds strokeIds = (strokes != null && strokes.Count > 0) ?
                cursorPage.InkIds.CreateStrokeIds(strokes) : null;

            return CreateSelection(cursorPage, caretLocation,
                new ElementSelectionPage[] { new ElementSelectionPage(cursorPage,
                    strokeIds, selectionElements) });
        }

        public static ElementSelection CreateSelection(Page cursorPage,
            TextElement cursorElement, int anchor, int cursor) {

            // The caret goes to the element's centre. The single range keeps anchor and cursor
            // exactly as passed, and the base Cursor holds the same cursor value.
            Rectangle rect = cursorElement.BoundingBox;
            Point caretLocation = new Point(rect.X + rect.Width / 2,
                rect.Y + rect.Height / 2);

            ElementSelectionRange range = new ElementSelectionRange(anchor, cursor);
            ElementSelectionElement element = new ElementSelectionElement(
                cursorElement, new ElementSelectionRange[] { range });
            ElementSelectionPage page = new ElementSelectionPage(cursorPage, null,
                new ElementSelectionElement[] { element });

            return new ElementSelection(cursorPage, cursorElement,
                cursor, caretLocation, new ElementSelectionPage[] { page });
        }

        internal static ElementSelection CreateSelection(
            Page cursorPage, ElementSelectionPage[] pages) {

            // The page centre is used only when cursorPage is not among the pages; an 800 by 600
            // page gives (400,300).
            Point caretLocation = new Point(cursorPage.Width / 2,
                cursorPage.Height / 2);

            Rectangle pageRectangle;
            Strokes pageStrokes;
            // If the cursor page appears more than once, the last matching entry decides the
            // caret.
            foreach (ElementSelectionPage page in pages) {
                if (page.Page == cursorPage) {
                    pageRectangle = Rectangle.Empty;
                    pageStrokes = page.GetStrokes();
                    if (pageStrokes != null && pageStrokes.Count > 0) {
                        pageRectangle = pageStrokes.GetBoundingBox();
                    }
                    foreach (ElementSelectionElement element in page) {
                        // The first element replaces an Empty rectangle rather than joining it,
                        // since a union with Empty (0,0,0,0) would stretch the box to the origin.
                        // With no strokes and boxes (50,60,10,10) and (100,20,5,5), the union is
                        // (50,20,55,50), so the caret is (50,20).
                        pageRectangle = pageRectangle.IsEmpty ?
                            element.Element.BoundingBox :
                            Rectangle.Union(element.Element.BoundingBox, pageRectangle);
                    }
                    // A matching page with neither strokes nor elements leaves the rectangle
                    // Empty, which moves the caret to (0,0) rather than the page centre.
                    caretLocation = pageRectangle.Location;
                }
            }

            return new ElementSelection(cursorPage, null, 0, caretLocation,
                pages);
        }

        internal static ElementSelection CreateSelection(Page cursorPage,
            Point caretLocation, ElementSelectionPage[] pages) {

            return new ElementSelection(cursorPage, null, 0, caretLocation,
                pages);
        }

        public override bool IsEmpty {
            get {
                // The selection is empty when it has no pages, or exactly one page with no
                // elements and no stroke ids (null or zero count). Two such empty pages do not
                // count as empty.
                if (fPages.Length == 1 && fPages[0].Count == 0 &&
                    (fPages[0].StrokeIds == null || fPages[0].StrokeIds.Count == 0)) {
                    return true;
                }
                return fPages.Length == 0;
            }
        }

        /// <summary>
        /// Only the selected strokes and elements are classified, not the whole page. Each element
        /// adds just its first matching flag, in the order Shape, Picture, Text, then Other.
        /// </summary>
        public override SelectionTypes SelectionTypes {
            get {
                SelectionTypes types = SelectionTypes.None;
                Strokes pageStrokes;
                foreach (ElementSelectionPage page in fPages) {
                    pageStrokes = page.GetStrokes();
                    if (pageStrokes != null && pageStrokes.Count > 0) {
                        types |= SelectionTypes.Ink;
                    }
                    foreach (ElementSelectionElement selectionElement in page) {
                        if (selectionElement.Element is ShapeElement) {
                            types |= SelectionTypes.Shape;
                        }
                        else if (selectionElement.Element is PictureElement) {
                            types |= SelectionTypes.Picture;
                        }
                        else if (selectionElement.Element is TextElement) {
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

        public int Count {
            get {return fPages.Length;}
        }

        bool ICollection.IsSynchronized {
            get {return false;}
        }

        Object ICollection.SyncRoot {
            get {return null;}
        }

        /// <summary>
        /// Returns true as soon as any element carries at least one text range.
        /// </summary>
        internal bool HasTextRanges {
            get {
                foreach (ElementSelectionPage page in fPages) {
                    foreach (ElementSelectionElement element in page) {
                        if (element.Count > 0) {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns false if any page has selected strokes or any element has no range. A selection
        /// with no pages, or with pages holding nothing, returns true.
        /// </summary>
        internal bool IsAllTextRanges {
            get {
                Strokes pageStrokes;
                foreach (ElementSelectionPage page in fPages) {
                    pageStrokes = page.GetStrokes();
                    if (pageStrokes != null && pageStrokes.Count > 0) {
                        return false;
                    }
                    foreach (ElementSelectionElement element in page) {
                        if (element.Count == 0) {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Like IsAllTextRanges, but it checks the element type instead of ranges. A text element
        /// selected whole, with no ranges, still counts as text.
        /// </summary>
        internal bool IsAllText {
            get {
                Strokes pageStrokes;
                foreach (ElementSelectionPage page in fPages) {
                    pageStrokes = page.GetStrokes();
                    if (pageStrokes != null && pageStrokes.Count > 0) {
                        return false;
                    }
                    foreach (ElementSelectionElement element in page) {
                        if (!(element.Element is TextElement)) {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        public ElementSelectionPage this[int index] {
            get {return fPages[index];}
        }

        /// <summary>
        /// Requires the same cursor page, element and cursor index, plus page arrays of equal
        /// length where each page equals some page in the other, in any order. The caret location
        /// is not compared.
        /// </summary>
        public override bool Equals(System.Object obj) {
            if (obj is ElementSelection) {
                ElementSelection selection = obj as ElementSelection;
                if (this.CursorPage != selection.CursorPage) {
                    return false;
                }
                if (this.CursorElement != selection.CursorElement) {
                    return false;
                }
                if (this.Cursor != selection.Cursor) {
                    return false;
                }
                if (fPages.Length != selection.fPages.Length) {
                    return false;
                }
                bool foundPage;
                foreach (ElementSelectionPage page in fPages) {
                    foundPage = false;
                    foreach (ElementSelectionPage selectionPage in selection.fPages) {
                        if (Object.Equals(page, selectionPage)) {
                            foundPage = true;
                            break;
                        }
                    }
                    if (!foundPage) {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public override int GetHashCode() {
            // Consistent with Equals, because equal selections must share a cursor page and the
            // base hashes only that page.
            return base.GetHashCode();
        }

        public IEnumerator GetEnumerator() {
            return fPages.GetEnumerator();
        }

        void ICollection.CopyTo(Array array, int index) {
            fPages.CopyTo(array, index);
        }

        public void CopyTo(ElementSelectionPage[] array, int index) {
            ((ICollection)this).CopyTo(array, index);
        }

        public ElementSelectionPage[] ToArray() {
            return fPages.Clone() as ElementSelectionPage[];
        }
    }
}
