/*
 * One page's part of an element selection: the page, optional StrokeIds naming the selected
 * strokes, and wrappers for the selected elements. GetStrokes resolves the ids to live strokes, or
 * gives an empty collection when there are none. Equals compares the page, the element wrappers in
 * any order, and the stroke id sets. A private helper maps strokes onto the page's ink word and
 * drawing elements, adding a drawing element for each stroke that none of them covers.
 */
using System;
using System.Collections;
using Microsoft.Ink;

namespace Garviria.OnCourse.Ink {
    public sealed class ElementSelectionPage : IEnumerable {
        Page fPage;
        StrokeIds fStrokeIds;
        ElementSelectionElement[] fElements;

        internal ElementSelectionPage(Page page, StrokeIds strokeIds,
            ElementSelectionElement[] elements) {
            this.fPage = page;
            this.fStrokeIds = strokeIds;
            this.fElements = elements;
        }

        public Page Page {
            get {return fPage;}
        }

        public Strokes GetStrokes() {
            // With null ids this returns an empty Strokes collection from the page's ink, so Count
            // can be read directly.
            if (fStrokeIds != null) {
                return fStrokeIds.GetStrokes();
            }
            return fPage.Ink.CreateStrokes();
        }

        public StrokeIds StrokeIds {
            get {return fStrokeIds;}
        }

        public ElementSelectionElement this[int index] {
            get {return fElements[index];}
        }

        public int Count {
            get {return fElements.Length;}
        }

        public override bool Equals(System.Object obj) {
            if (obj is ElementSelectionPage) {
                ElementSelectionPage elements = obj as ElementSelectionPage;
                if (this.fPage != elements.fPage) {
                    return false;
                }
                if (fElements.Length != elements.fElements.Length) {
                    return false;
                }
                bool foundElement;
                // Element order is ignored. Each wrapper must equal some wrapper in the other
                // page, after the lengths have already been compared.
                foreach (ElementSelectionElement element in fElements) {
                    foundElement = false;
                    foreach (ElementSelectionElement selectionElement in elements.fElements) {
                        if (Object.Equals(element, selectionElement)) {
                            foundElement = true;
                            break;
                        }
                    }
                    if (!foundElement) {
                        return false;
                    }
                }
                // Make sure that both ids are either null or not.
                if ((fStrokeIds == null && elements.fStrokeIds != null) ||
                    (fStrokeIds != null && elements.fStrokeIds == null)) {
                    return false;
                }
                // Equal counts followed by a containment check for every id means the two id sets
                // match regardless of order.
                if (fStrokeIds != null) {
                    if (fStrokeIds.Count != elements.fStrokeIds.Count) {
                        return false;
                    }
                    foreach (StrokeId id in fStrokeIds) {
                        if (!elements.fStrokeIds.Contains(id)) {
                            return false;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        public override int GetHashCode() {
            // Hashing only the page stays consistent with Equals, which requires the same page.
            return fPage.GetHashCode();
        }

        public IEnumerator GetEnumerator() {
            return fElements.GetEnumerator();
        }

        public ElementSelectionElement[] ToArray() {
            return fElements.Clone() as ElementSelectionElement[];
        }

        static Element[] ElementsFromStrokes(Page page, Strokes strokes) {
            // Null or empty strokes give an empty array without touching the page.
            if (strokes == null || strokes.Count <= 0) {
                return new Element[0];
            }

            // usedStrokes collects every stroke that belongs to a matched element. It is created
            // from the same Ink as the input strokes so that Contains can test them.
            Strokes usedStrokes = strokes.Ink.CreateStrokes();
            ArrayList list = ElementsFromStrokes(page.InkElements, strokes,
                usedStrokes);

            // Add a drawing per missing stroke.
            Strokes drawingStrokes;
            System.Drawing.Rectangle rect;
            // Any stroke not covered by a matched element becomes a one-stroke InkDrawingElement
            // sized to its own bounds. For strokes 1, 2 and 3 where one word holds 1 and 2, the
            // result is that word plus a new drawing for stroke 3.
            foreach (Stroke stroke in strokes) {
                if (!usedStrokes.Contains(stroke)) {
                    drawingStrokes = stroke.Ink.CreateStrokes(
                        new int[1] { stroke.Id });
                    rect = drawingStrokes.GetBoundingBox();
                    list.Add(new InkDrawingElement(page.Document, rect,
                        page.InkIds.CreateStrokeIds(drawingStrokes)));
                }
            }

            return list.ToArray(typeof(Element)) as Element[];
        }

        /// <summary>
        /// This walks the element tree depth-first. An ink word or ink drawing is included whole if
        /// any one of its strokes is in the set, and its children are not visited. Any other
        /// element that has children is searched recursively.
        /// </summary>
        static ArrayList ElementsFromStrokes(Elements elements, Strokes strokes,
            Strokes usedStrokes) {

            ArrayList newElements = new ArrayList();
            Element element;
            InkElement inkElement;
            Strokes elementStrokes;
            foreach (Element curElement in elements) {
                element = curElement;
                if (element is InkWordElement || element is InkDrawingElement) {
                    inkElement = element as InkElement;
                    elementStrokes = inkElement.GetStrokes();
                    foreach (Stroke stroke in elementStrokes) {
                        if (strokes.Contains(stroke)) {
                            newElements.Add(inkElement);
                            // All of the element's strokes are marked used, not only the selected
                            // ones. The break then stops the element from being added twice.
                            usedStrokes.Add(elementStrokes);
                            break;
                        }
                    }
                }
                else if (element.Elements.Count > 0) {
                    newElements.AddRange(
                        ElementsFromStrokes(element.Elements, strokes,
                        usedStrokes));
                }
            }
            return newElements;
        }

    }
}
