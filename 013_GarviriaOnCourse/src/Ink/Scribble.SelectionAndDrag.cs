/*
 * Handles the Scribble canvas's keyboard, focus, selection, text insertion, stroke notifications
 * and drag-and-drop on top of Doodle. Typed characters and breaks all go through one path: it
 * moves the selection to the displayed page, deletes any selected content, and records the insert
 * as an undoable edit inside an edit batch. Stroke changes reported by the overlay become
 * EditOperations edits pushed with PushEdit, are forwarded to the owning Page, and raise events
 * only when that page is the displayed one. A drag shares fDragging, fTrackingPoint and
 * fSnapOffset: OnSelectionDragging sets them, OnDragOver reads them to place a caret bar or
 * snapped rectangle, and OnSelectionDragged resets them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.Data;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.Remoting;
using System.Xml.Serialization;
using Microsoft.Ink;
using Microsoft.Win32;
using System.Resources;
namespace Garviria.OnCourse.Ink {
    public partial class Scribble : Doodle {
        /// <summary>
        /// Releasing Ctrl ends a keyboard move and releasing Shift ends keyboard selection; either
        /// way the overlay goes back to the stylus mode and the key is marked handled.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e) {
            switch (e.KeyCode) {
                case Keys.ControlKey:{
                    if (Overlay.CurrentMode is KeyboardMoveMode) {
                        KeyboardMoveMode mode = Overlay.CurrentMode as KeyboardMoveMode;
                        // The drop is built in screen coordinates because the drag handlers
                        // convert drag event points with PointToClient; the move point is in ink
                        // space, so it goes to pixels first and then to the screen.
                        Point point = PointToScreen(InkSpaceToPixel(mode.MovePoint));
                        DragEventArgs args = new DragEventArgs(mode.Data, 8, point.X, point.Y, DragDropEffects.Move, DragDropEffects.Move);
                        // The drop is synthesized through OnDragDrop so a keyboard move takes the
                        // same path as a mouse drop. OnSelectionDragged then clears the drag state
                        // exactly as a finished mouse drag would.
                        OnDragDrop(args);
                        Overlay.CurrentMode = Overlay.StylusMode;
                        OnSelectionDragged(new EventArgs());
                        e.Handled = true;
                    }
                    break;
                }
                case Keys.ShiftKey:{
                    if ((Overlay.CurrentMode is SelectionMode) && (Overlay.CurrentMode as SelectionMode).KeyboardMode) {
                        SelectionMode mode2 = Overlay.CurrentMode as SelectionMode;
                        if (mode2.State == SelectionModeState.Element) {
                            // An element selection with no cursor element is rebuilt from its own
                            // contents on its cursor page, so the selection that outlives the
                            // keyboard mode is a freshly created one.
                            if ((Selection is ElementSelection) && ((Selection as ElementSelection).CursorElement == null)) {
                                ElementSelection selection = Selection as ElementSelection;
                                Selection = ElementSelection.CreateSelection(selection.CursorPage, selection.ToArray());
                            }
                            // The tracking rectangle drawn during keyboard selection is taken down
                            // before the mode is dropped.
                            StopDrawingTrackingRectangle();
                        }
                        Overlay.CurrentMode = Overlay.StylusMode;
                        e.Handled = true;
                    }
                    break;
                }
            }
            base.OnKeyUp(e);
        }
        protected override void OnKeyPress(KeyPressEventArgs e) {
            // Only printable characters are inserted: control characters below the space and DEL
            // are left for other handlers. Each one is inserted as a one-character string, so
            // every keystroke is its own edit.
            if ((e.KeyChar >= ' ') && (e.KeyChar != '\x007f')) {
                InsertText(new string(e.KeyChar, 1));
                e.Handled = true;
            }
            base.OnKeyPress(e);
        }
        protected override void OnSizeChanged(EventArgs e) {
            base.OnSizeChanged(e);
            if (fInitialized) {
                // fLargeChange keeps the client area's size in ink space, so it always matches the
                // current window size when the scroll size is recalculated.
                fLargeChange = PixelToInkSpace(ClientSize);
                UpdateScrollSize();
                if (fWebBrowser != null) {
                    if (fWebBrowserOnTop) {
                        // When the browser is on top it fills the client area; otherwise its
                        // top-left corner is put at the client's bottom-right corner, which keeps
                        // all of it outside the visible area while it stays a child.
                        fWebBrowser.Size = ClientSize;
                    } else {
                        fWebBrowser.Location = new Point(ClientSize.Width, ClientSize.Height);
                    }
                }
            }
        }

        protected override void OnGotFocus(EventArgs e) {
            // With the browser on top it takes the focus itself, but the caret is still shown
            // here. Losing focus always hides the caret.
            if (fWebBrowserOnTop) {
                fWebBrowser.Focus();
            }
            ShowCaret();
            base.OnGotFocus(e);
        }
        protected override void OnLostFocus(EventArgs e) {
            HideCaret();
            base.OnLostFocus(e);
        }
        public override void SelectNone() {
            // Selecting nothing means a fresh caret selection on the displayed page, placed by
            // CreateSelection(Page).
            Selection = CreateSelection(Page);
        }
        public void SelectNone(Page page) {
            Selection = CreateSelection(page);
        }
        public void SelectPage(Page page) {
            SelectPages(new Page[] { page });
        }
        public void SelectPages(Page[] pages) {
            Selection = CreateSelection(pages);
        }
        /// <summary>
        /// Each call widens the selection by one step. A page selection becomes every page of the
        /// document. A caret inside text becomes its paragraph, then the whole text, then the text
        /// element. With no caret element, it goes to all strokes and elements of the page, and
        /// after that to the page itself.
        /// </summary>
        public override void SelectAll() {
            ScribbleSelection scribbleSelection = Selection as ScribbleSelection;
            if (scribbleSelection is PageSelection) {
                Selection = CreateSelection(Document.Pages.ToArray());
            } else if (scribbleSelection.CursorElement != null) {
                // An empty selection with a caret in text selects the caret's paragraph, from its
                // start cursor to its end cursor.
                if (scribbleSelection.IsEmpty) {
                    int cursorParagraph = scribbleSelection.CursorElement.GetCursorParagraph(scribbleSelection.Cursor).Index;
                    int paragraphCursor = scribbleSelection.CursorElement.GetStartOfParagraphCursor(cursorParagraph);
                    int paragraphEndCursor = scribbleSelection.CursorElement.GetEndOfParagraphCursor(cursorParagraph);
                    Selection = ElementSelection.CreateSelection(scribbleSelection.CursorPage, scribbleSelection.CursorElement, paragraphCursor, paragraphEndCursor);
                } else {
                    if (scribbleSelection is ElementSelection) {
                        ElementSelection eSel = scribbleSelection as ElementSelection;
                        // A single range in a single element on a single page can be widened by
                        // text; any other element selection jumps to selecting the cursor element
                        // as a whole.
                        if (((eSel.Count == 1) && (eSel[0].Count == 1)) && (eSel[0][0].Count == 1)) {
                            ElementSelectionRange range = eSel[0][0][0];
                            // Anchor and Cursor can come in either order, so Min and Max give the
                            // low and high ends of the range before the paragraphs are looked up.
                            int startParagraph = scribbleSelection.CursorElement.GetCursorParagraph(Math.Min(range.Anchor, range.Cursor)).Index;
                            int endParagraph = scribbleSelection.CursorElement.GetCursorParagraph(Math.Max(range.Anchor, range.Cursor)).Index;
                            int startCursor = scribbleSelection.CursorElement.GetStartOfParagraphCursor(startParagraph);
                            int endCursor = scribbleSelection.CursorElement.GetEndOfParagraphCursor(endParagraph);
                            // A range that already covers whole paragraphs exactly moves up a
                            // level. For example, with the paragraph at 0..20 in an element of
                            // length 50, 0..20 becomes 0..50, and 0..50 selects the element
                            // itself. A partial range such as 5..12 widens to its paragraph
                            // bounds, 0..20.
                            if ((startCursor == Math.Min(range.Anchor, range.Cursor)) && (endCursor == Math.Max(range.Anchor, range.Cursor))) {
                                if (Math.Min(range.Anchor, range.Cursor) == 0 && scribbleSelection.CursorElement.Length == Math.Max(range.Anchor, range.Cursor)) {
                                    Selection = ElementSelection.CreateSelection(scribbleSelection.CursorPage, (Strokes)null, new DrawElement[] { scribbleSelection.CursorElement });
                                } else {
                                    Selection = ElementSelection.CreateSelection(scribbleSelection.CursorPage, scribbleSelection.CursorElement, 0, scribbleSelection.CursorElement.Length);
                                }
                            } else {
                                Selection = ElementSelection.CreateSelection(scribbleSelection.CursorPage, scribbleSelection.CursorElement, startCursor, endCursor);
                            }
                        } else {
                            Selection = ElementSelection.CreateSelection(scribbleSelection.CursorPage, (Strokes)null, new DrawElement[] { scribbleSelection.CursorElement });
                        }
                    } else {
                        // Any ScribbleSelection with a cursor element and a non-empty selection is
                        // expected to be an ElementSelection; in release builds the fallback
                        // selects the cursor element.
                        System.Diagnostics.Debug.Assert(false);
                        Selection = ElementSelection.CreateSelection(scribbleSelection.CursorPage, (Strokes)null, new DrawElement[] { scribbleSelection.CursorElement });
                    }
                }
            } else if (((scribbleSelection.CursorPage.Ink.Strokes.Count > 0) || (scribbleSelection.CursorPage.DrawElements.Count > 0)) && (!(Selection is ElementSelection) || ((Selection as ElementSelection)[0].GetStrokes().Count != scribbleSelection.CursorPage.Ink.Strokes.Count) || ((Selection as ElementSelection)[0].Count != scribbleSelection.CursorPage.DrawElements.Count))) {
                ArrayList list = new ArrayList();
                // DrawElements is copied through an ArrayList so it can be handed over as a typed
                // DrawElement array.
                list.AddRange(scribbleSelection.CursorPage.DrawElements.ToArray());
                Selection = ElementSelection.CreateSelection(scribbleSelection.CursorPage, scribbleSelection.CursorPage.Ink.Strokes, (DrawElement[])list.ToArray(typeof(DrawElement)));
            } else {
                Selection = CreateSelection(new Page[] { scribbleSelection.CursorPage });
            }
            // The mouse cursor shape is refreshed at the pointer's current client position, since
            // the new selection may change what lies under it.
            Point position = PointToClient(Cursor.Position);
            UpdateCursor(position.X, position.Y);
        }
        public override void SelectStrokes(Strokes strokes) {
            // While the browser is on top, the selection is left as it is.
            if (fWebBrowserOnTop) {
            } else Selection = CreateSelection(Selection, strokes);
        }
        public virtual void SelectElements(Strokes strokes, DrawElement[] elements) {
            if (fWebBrowserOnTop) {
            } else Selection = CreateSelection(Selection, null, elements);
        }
        /// <summary>
        /// Shared insertion path for typed text and breaks, wrapped in one edit batch. It moves to
        /// a caret on the displayed page if the selection is a page selection or lies on another
        /// page, deletes any selected content first so typing replaces it, and switches the stylus
        /// to MouseMode.
        /// </summary>
        void InsertText(TextRange range) {
            if (fWebBrowserOnTop) return;
            BeginEditBatch();
            if ((Selection is PageSelection) || (Page != (Selection as ScribbleSelection).CursorPage)) {
                Selection = CreateSelection(Page);
            }
            if (Selection.IsEmpty == false) {
                Selection = Delete(Selection, 1);
            }
            if (StylusMode is MouseMode == false) StylusMode = new MouseMode();
            int column = 0;
            int level = 0;
            ScribbleSelection scribbleSelection = Selection as ScribbleSelection;
            // Column and level come from the paragraph holding the caret, so the inserted range is
            // made relative to that paragraph's layout. With no text element at the caret both
            // stay 0.
            if (scribbleSelection.CursorElement != null) {
                int paragraph = scribbleSelection.CursorElement.GetCursorParagraph(scribbleSelection.Cursor).Index;
                column = scribbleSelection.CursorElement.GetParagraphColumn(paragraph);
                level = scribbleSelection.CursorElement.GetParagraphLevel(paragraph);
            }
            range = TextElement.CreateRelativeRange(range, column, level);
            // The current typing attributes are saved before the insert and written back after it,
            // so the attributes in effect after the edit are the ones in effect before it.
            TextAttributes attributes = fCurrentAttributes;
            EditOperations.EditElements edit = new EditOperations.EditElements(this);
            // The edit sets the new selection, normally a caret after the inserted text, and is
            // pushed so the insert can be undone; EnsureSelectionVisible then scrolls to it after
            // the batch closes.
            Selection = edit.Insert(Selection, range);
            PushEdit(edit);
            fCurrentAttributes = attributes;
            EndEditBatch();
            EnsureSelectionVisible();
        }
        public void InsertText(string newText) {
            // Plain text is built with the current attributes at column 0 and level 0; the shared
            // path then shifts it to the caret paragraph's column and level.
            InsertText(TextElement.CreateTextRangeFromPlainText(newText, fCurrentAttributes, 0, 0));
        }
        public void InsertParagraphBreak() {
            // A paragraph break is a raw '\r' and a line break a raw '\f', both inserted through
            // the same path as typed text.
            InsertText(TextElement.CreateTextRangeFromRawText(new string('\r', 1), fCurrentAttributes, 0, 0));
        }
        public void InsertLineBreak() {
            InsertText(TextElement.CreateTextRangeFromRawText(new string('\f', 1), fCurrentAttributes, 0, 0));
        }
        /// <summary>
        /// Follows the same steps as InsertText, but inserts a raw '\r' whose column is one past
        /// the caret paragraph's column at the same level. For example, a caret in a paragraph at
        /// column 0 and level 2 starts a paragraph at column 1 and level 2. The range is used as
        /// built and not made relative.
        /// </summary>
        public void InsertColumnBreak() {
            if (fWebBrowserOnTop) return;
            BeginEditBatch();
            if ((Selection is PageSelection) || (Page != (Selection as ScribbleSelection).CursorPage)) {
                Selection = CreateSelection(Page);
            }
            if (Selection.IsEmpty == false) {
                Selection = Delete(Selection, 1);
            }
            if (StylusMode is MouseMode == false) StylusMode = new MouseMode();
            int column = 0;
            int level = 0;
            ScribbleSelection scribbleSelection = Selection as ScribbleSelection;
            if (scribbleSelection.CursorElement != null) {
                int paragraph = scribbleSelection.CursorElement.GetCursorParagraph(scribbleSelection.Cursor).Index;
                column = scribbleSelection.CursorElement.GetParagraphColumn(paragraph);
                level = scribbleSelection.CursorElement.GetParagraphLevel(paragraph);
            }
            TextAttributes attributes = fCurrentAttributes;
            EditOperations.EditElements edit = new EditOperations.EditElements(this);
            Selection = edit.Insert(Selection, TextElement.CreateTextRangeFromRawText(new string('\r', 1), fCurrentAttributes, column + 1, level));
            PushEdit(edit);
            fCurrentAttributes = attributes;
            EndEditBatch();
            EnsureSelectionVisible();
        }
        internal CaretPlacement CaretPlacement {
            get {
                return fCaretPlacement;
            }
        }
        internal TextAttributes CurrentAttributes {
            get {
                return fCurrentAttributes;
            }
        }
        /// <summary>
        /// Notifications from the ink layer for any page. The page itself is always told about
        /// added, deleting and moved strokes, but the Scribble events fire only when the page is
        /// the displayed one.
        /// </summary>
        internal void InternalStrokesAdding(Page page) {
            if (page == Page) {
                OnStrokesAdding(new EventArgs());
            }
        }
        internal void InternalStrokesAdded(Page page, Strokes strokes) {
            // Adding or deleting strokes restarts background analysis when it is enabled and not
            // running. Moves don't restart it.
            if (fBackgroundAnalyze && !fDocument.AnalysisRunning) {
                fDocument.StartBackgroundAnalysis();
            }
            page.StrokesAdded(strokes);
            if (page == Page) {
                // The event carries a StrokeSelection built from InkIds and the affected strokes,
                // so listeners get the strokes as a selection and not as the raw collection.
                StrokeSelection selection = StrokeSelection.CreateSelection(InkIds, strokes);
                OnStrokesAdded(new StrokeSelectionEventArgs(selection));
            }
        }
        internal void InternalStrokesDeleting(Page page, Strokes strokes) {
            if (fBackgroundAnalyze && !fDocument.AnalysisRunning) {
                fDocument.StartBackgroundAnalysis();
            }
            page.StrokesDeleting(strokes);
            if (page == Page) {
                StrokeSelection selection = StrokeSelection.CreateSelection(InkIds, strokes);
                OnStrokesDeleting(new StrokeSelectionEventArgs(selection));
            }
        }
        internal void InternalStrokesDeleted(Page page) {
            if (fBackgroundAnalyze && !fDocument.AnalysisRunning) {
                fDocument.StartBackgroundAnalysis();
            }
            if (page == Page) {
                OnStrokesDeleted(new EventArgs());
            }
        }
        internal void InternalStrokesMoving(Page page, Strokes strokes) {
            if (page == Page) {
                StrokeSelection selection = StrokeSelection.CreateSelection(InkIds, strokes);
                OnStrokesMoving(new StrokeSelectionEventArgs(selection));
            }
        }
        internal void InternalStrokesMoved(Page page, Strokes strokes) {
            page.StrokesMoved(strokes);
            if (page == Page) {
                StrokeSelection selection = StrokeSelection.CreateSelection(InkIds, strokes);
                OnStrokesMoved(new StrokeSelectionEventArgs(selection));
            }
        }
        /// <summary>
        /// The caret goes at the page's default caret position. If that point falls inside a text
        /// element, the selection is a cursor within that text at the current scale; otherwise it
        /// is a bare point on the page.
        /// </summary>
        internal Selection CreateSelection(Page page) {
            Point point = DefaultCaretPosition(page);
            DrawElement element = page.DrawElementHitTest(point);
            if (element is TextElement) {
                Scale2d scale = GetScale();
                TextElement textElement = element as TextElement;
                int pointCursor = textElement.GetPointCursor(point, scale.X, scale.Y);
                return ScribbleSelection.CreateSelection(page, textElement, pointCursor);
            } else {
                return ScribbleSelection.CreateSelection(page, point);
            }
        }
        internal Selection CreateSelection(Selection selection) {
            return CreateSelection((selection as ScribbleSelection).CursorPage);
        }
        internal Selection CreateSelection(Page page, int x, int y) {
            return ScribbleSelection.CreateSelection(page, new Point(x, y));
        }
        /// <summary>
        /// pages must hold at least one page, since pages[0] is read first. The cursor page is the
        /// displayed page if it is among them, else the first one.
        /// </summary>
        internal Selection CreateSelection(Page[] pages) {
            Page cursorPage = pages[0];
            foreach (Page page in pages) {
                if (Page == page) {
                    cursorPage = Page;
                    break;
                }
            }
            return PageSelection.CreateSelection(cursorPage, pages);
        }
        /// <summary>
        /// Falls back to a caret selection on the same cursor page when strokes is null or empty.
        /// </summary>
        internal Selection CreateSelection(Selection selection, Strokes strokes){
            if (strokes != null && strokes.Count > 0) {
                return ElementSelection.CreateSelection((selection as ScribbleSelection).CursorPage, strokes);
            } else {
                return CreateSelection(selection);
            }
        }
        internal Selection CreateSelection(Selection selection, Strokes strokes, DrawElement[] elements){
            // strokes may be null, but elements must not be, since its Length is read. If both are
            // empty the result is a caret selection on the cursor page.
            if ((strokes!=null && strokes.Count > 0) || elements.Length > 0) {
                return ElementSelection.CreateSelection((selection as ScribbleSelection).CursorPage, strokes, elements);
            } else {
                return CreateSelection(selection);
            }
        }
        internal Selection CreateSelection(Selection selection, Strokes strokes, DrawElement element){
            return CreateSelection(selection, strokes, new DrawElement[] { element });
        }
        internal Selection CreateSelection(Selection selection, ElementSelectionPage[] pages) {
            return ElementSelection.CreateSelection((selection as ScribbleSelection).CursorPage, pages);
        }
        /// <summary>
        /// Repaints are dropped for pages other than the displayed one, since only that page is
        /// drawn on the overlay.
        /// </summary>
        protected void Invalidate(Page page, Rectangle rectangle) {
            if (page == Page) {
                Overlay.Invalidate(rectangle);
            }
        }
        internal void InternalInvalidate(Page page, Rectangle rectangle) {
            Invalidate(page, rectangle);
        }
        /// <summary>
        /// Any document change clears bubbles, reloads the web parts if highlight objects were
        /// present, and recomputes highlighting. It also erases the box around the last find result
        /// and clears it, so a stale highlight isn't left on screen.
        /// </summary>
        protected override void OnChanged(EventArgs e) {
            ClearBubbles();
            if (fHighlightObjects != null) {
                fHighlightObjects = null;
                LoadWebParts();
            }
            UpdateHighlighting();
            if (fFindCursor != null && !fFindCursor.Box.IsEmpty) {
                Invalidate(Page, fFindCursor.Box);
                fFindCursor.Box = Rectangle.Empty;
            }
            base.OnChanged(e);
        }
        protected override void OnOverlayStrokeAdded(Stroke stroke) {
            // A newly drawn stroke is recorded as an undoable insert before observers are told, so
            // the selection after the stroke comes from the edit.
            EditOperations.EditElements edit = new EditOperations.EditElements(this);
            Selection = edit.StrokeInserted(Selection, stroke);
            PushEdit(edit);
            Strokes strokes = Page.Ink.CreateStrokes();
            strokes.Add(stroke);
            InternalStrokesAdded(Page, strokes);
        }
        protected override void OnOverlayStrokeDeleting(Stroke stroke) {
            // A stroke inside a group is recorded with a DeleteGroupStrokes edit, which doesn't
            // send the deleting notification or change the selection here. A loose stroke gets an
            // EditElements edit and the usual notification.
            GroupElement containingGroup = GetContainingGroup(Page.DrawElements, stroke);
            if (containingGroup != null) {
                EditOperations.DeleteGroupStrokes edit = new EditOperations.DeleteGroupStrokes(this);
                edit.StrokeDeleting(Selection, containingGroup, stroke);
                PushEdit(edit);
            } else {
                EditOperations.EditElements editElements = new EditOperations.EditElements(this);
                Selection = editElements.StrokeDeleting(Selection, stroke);
                PushEdit(editElements);
                Strokes strokes = Page.Ink.CreateStrokes();
                strokes.Add(stroke);
                InternalStrokesDeleting(Page, strokes);
            }
        }
        /// <summary>
        /// Splitting comes before OnOverlayStrokeSplit. For a grouped stroke the edit is kept in
        /// fDeleteGroupStrokesEdit and only pushed once the split pieces are known. For a loose
        /// stroke the original is recorded and reported as deleted now, and the pieces are
        /// announced as coming.
        /// </summary>
        protected override void OnOverlayStrokeSplitting(Stroke stroke) {
            GroupElement containingGroup = GetContainingGroup(Page.DrawElements, stroke);
            if (containingGroup != null) {
                fDeleteGroupStrokesEdit = new EditOperations.DeleteGroupStrokes(this);
                fDeleteGroupStrokesEdit.StrokeSplitting(Selection, containingGroup, stroke);
            } else {
                EditOperations.EditElements edit = new EditOperations.EditElements(this);
                Selection selection = edit.StrokeDeleting(Selection, stroke);
                PushEdit(edit);
                Strokes strokes = Page.Ink.CreateStrokes();
                strokes.Add(stroke);
                InternalStrokesDeleting(Page, strokes);
                InternalStrokesAdding(Page);
            }
        }
        protected override void OnOverlayStrokeSplit(Strokes strokes) {
            // A pending group edit from OnOverlayStrokeSplitting receives the new pieces and is
            // pushed. Otherwise the deletion is completed and each piece is pushed as its own
            // insert inside one batch.
            if (fDeleteGroupStrokesEdit != null) {
                fDeleteGroupStrokesEdit.StrokeSplit(strokes);
                PushEdit(fDeleteGroupStrokesEdit);
            } else {
                InternalStrokesDeleted(Page);
                // An empty piece list, as when the whole stroke is cut away, records no inserts
                // and sends no added notification.
                if (strokes.Count > 0) {
                    BeginEditBatch();
                    foreach (Stroke stroke in strokes) {
                        EditOperations.EditElements elements = new EditOperations.EditElements(this);
                        Selection selection = elements.StrokeInserted(Selection, stroke);
                        PushEdit(elements);
                    }
                    InternalStrokesAdded(Page, strokes);
                    EndEditBatch();
                }
            }
            // Cleared every time so the next split starts without a pending group edit.
            fDeleteGroupStrokesEdit = null;
        }
        protected override void OnOverlayErasing() {
            // Background analysis stays suspended for the whole erase and is resumed only after
            // the erased rectangles have been handled.
            fDocument.SuspendBackgroundAnalysis();
            base.OnOverlayErasing();
        }
        protected override void OnOverlayErased(Rectangle[] rectangles) {
            base.OnOverlayErased(rectangles);
            fDocument.ResumeBackgroundAnalysis();
        }
        /// <summary>
        /// Page selections can't be dragged. Any other drag sets fDragging and fMoving and records
        /// the start point in ink space in fTrackingPoint. For element selections that aren't all
        /// text ranges, snapping to lines without Shift, or during a keyboard move, stores in
        /// fSnapOffset how far the selection's box lies from its snapped source rectangle.
        /// </summary>
        protected override void OnSelectionDragging(System.ComponentModel.CancelEventArgs e) {
            base.OnSelectionDragging(e);
            if (Selection is PageSelection) {
                e.Cancel = true;
            } else {
                fDragging = true;
                fMoving = true;
                fTrackingPoint = PixelToInkSpace(PointToClient(Cursor.Position));
                ElementSelection sel = Selection as ElementSelection;
                if (sel != null) {
                    // Text-range drags are placed by caret in OnDragOver, so no snap offset is
                    // computed for them.
                    if (sel.IsAllTextRanges) { return; }
                    if (SnapToLine && ((ModifierKeys&Keys.Shift)==0 || Overlay.CurrentMode is KeyboardMoveMode)) {
                        Rectangle source = GetSnapRectangle(sel);
                        SnapInfo info = Snap(Selection, source, SnapLocations.None, (SnapLocations.Left|SnapLocations.Bottom));
                        if (info.HorizontalType != SnapType.Default &&
                            info.HorizontalType != SnapType.None) {
                            // The horizontal offset is the gap between the selection's left edge
                            // and the snapped left edge. If it reaches half the snap target's
                            // width it is moved by whole widths: with width 500, a gap of 300
                            // becomes 300 + (0 + 1) * 500 = 800, and a gap of -300 becomes 200,
                            // since -300 / 500 truncates to 0.
                            int diff = SelectionBoundingBox.Left - info.SourceRectangle.Left;
                            int width = info.TargetHorizontalRectangle.Width;
                            if (width > 0 && Math.Abs(diff) >= (width / 2)) {
                                diff += (diff / width + 1) * width;
                            }
                            fSnapOffset.X = diff;
                        } else {
                            // Without a horizontal snap, the offset is measured from the snap
                            // rectangle that was used as the source.
                            fSnapOffset.X = SelectionBoundingBox.Left - source.Left;
                        }
                        if (info.VerticalType != SnapType.Default &&
                            info.VerticalType != SnapType.None) {
                            // The vertical offset works the same way on the bottom edges, with the
                            // height of the target rectangle as the step.
                            int diff = SelectionBoundingBox.Bottom - info.SourceRectangle.Bottom;
                            int height = info.TargetVerticalRectangle.Height;
                            if (height > 0 && Math.Abs(diff) >= (height / 2)) {
                                diff += (diff / height + 1) * height;
                            }
                            fSnapOffset.Y = diff;
                        } else {
                            fSnapOffset.Y = SelectionBoundingBox.Bottom - source.Bottom;
                        }
                    }
                }
            }
        }
        protected override void OnSelectionDragged(EventArgs e) {
            base.OnSelectionDragged(e);
            fDragging = false;
            // (-1, -1) marks fSnapOffset and fTrackingPoint as unset; OnDragOver tests for this
            // value before taking the first pointer position as the tracking point.
            fSnapOffset = new Point(-1, -1);
            fTrackingPoint = new Point(-1, -1);
        }
        protected override void OnGiveFeedback(GiveFeedbackEventArgs gfbevent) {
            // A move that didn't start here, such as one from another window, shows a plain arrow.
            // Moving text ranges from here keeps the system drag cursors, and every other case
            // falls back to the base behaviour.
            if (gfbevent.Effect == DragDropEffects.Move && !fDragging) {
                gfbevent.UseDefaultCursors = false;
                Cursor = Cursors.Arrow;
            } else if (gfbevent.Effect == DragDropEffects.Move && fDragging && Selection is ElementSelection && (Selection as ElementSelection).IsAllTextRanges) {
                gfbevent.UseDefaultCursors = true;
            } else {
                base.OnGiveFeedback(gfbevent);
            }
        }
        protected override void OnDragEnter(DragEventArgs drgevent) {
            // fDragPoint keeps the last drag position in screen coordinates. fDragTimer is started
            // if it isn't already running, and OnDragLeave stops it.
            fDragPoint = new Point(drgevent.X, drgevent.Y);
            if (!fDragTimer.Enabled) {
                fDragTimer.Start();
            }
            base.OnDragEnter(drgevent);
        }
        /// <summary>
        /// Shows where a drop would land. Text formats show a caret bar, a text-only internal drag
        /// over appendable text shows a caret in that text, element metadata shows a snapped
        /// outline of the dragged content, and binder or HTML selections only set the Copy effect.
        /// </summary>
        protected override void OnDragOver(DragEventArgs drgevent) {
            fDragPoint = new Point(drgevent.X, drgevent.Y);
            base.OnDragOver(drgevent);
            bool appendCaretShown = false;
            Point point = new Point(drgevent.X, drgevent.Y);
            point = PointToClient(point);
            point = Overlay.PixelToInkSpace(point);
            // The first drag-over after a reset takes the pointer position as the tracking point.
            if (fTrackingPoint == new Point(-1, -1)) {
                fTrackingPoint = point;
            }
            // Our own text format always gets caret placement. Unicode, string, HTML or RTF text
            // gets it only when the drag didn't start here.
            if (drgevent.Data.GetDataPresent(TextData.ClipboardFormat.Name) || !fDragging && (drgevent.Data.GetDataPresent(DataFormats.UnicodeText) || (drgevent.Data.GetDataPresent(DataFormats.StringFormat) || (drgevent.Data.GetDataPresent(DataFormats.Html) || drgevent.Data.GetDataPresent(DataFormats.Rtf))))) {
                // Dropping text back onto the selected text being dragged is refused: the tracking
                // rectangle is removed and the effect set to None.
                if (OverTextSelection(point.X, point.Y) && fDragging) {
                    if (!TrackingRectangle.IsEmpty) {
                        StopDrawingTrackingRectangle();
                        TrackingRectangle = Rectangle.Empty;
                    }
                    drgevent.Effect = DragDropEffects.None;
                } else {
                    CaretPlacement caret;
                    // Over a text element the caret is the one at the cursor under the pointer, at
                    // the current scale.
                    DrawElement element = Page.DrawElementHitTest(point);
                    if (element is TextElement) {
                        TextElement textElement = element as TextElement;
                        Scale2d scale = GetScale();
                        int pointCursor = textElement.GetPointCursor(point, scale.X, scale.Y);
                        caret = textElement.GetCursorCaret(pointCursor, scale.X, scale.Y);
                    } else {
                        Scale2d scale = GetScale();
                        // Away from text, the caret height comes from the metrics of
                        // fNowhereAttributes.Font on a screen device context. The scaled font is
                        // selected in, and reselecting the old font returns it so it can be
                        // deleted before the context is released.
                        using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero)) {
                            IntPtr hdc = graphics.GetHdc();
                            IntPtr hObject = Win32.SelectObject(hdc, TextElement.CreateFont(hdc, fNowhereAttributes.Font, scale.X, scale.Y));
                            Win32.TEXTMETRIC lptm = new Win32.TEXTMETRIC();
                            Win32.GetTextMetrics(hdc, ref lptm);
                            Win32.DeleteObject(Win32.SelectObject(hdc, hObject));
                            graphics.ReleaseHdc(hdc);
                            Size size = PixelToInkSpace(Cursor.Current.Size);
                            // The snap point is moved down by a quarter of the cursor's height in
                            // ink space before SnapCaret places the caret on the page.
                            caret = SnapCaret(Page, point.X, point.Y + (int)(size.Height * 0.25));
                            // Ascent and descent are in pixels and become hundredths of a
                            // millimetre, 2540 per inch: an ascent of 16 pixels at 96 dpi gives 16
                            // * 2540 / 96 = 423.
                            caret.Ascent = (int)((lptm.tmAscent * HIMETRIC_PER_INCH) / graphics.DpiY);
                            caret.Descent = (int)((lptm.tmDescent * HIMETRIC_PER_INCH) / graphics.DpiY);
                        }
                    }
                    // The caret becomes a thin bar that rises by Ascent above the baseline Y and
                    // falls by Descent below it. With Y at 1000, ascent 423 and descent 106, the
                    // bar runs from 577 with height 529.
                    Rectangle caretRectangle = new Rectangle();
                    caretRectangle.X = caret.X;
                    caretRectangle.Y = caret.Y - caret.Ascent;
                    using (Graphics caretGraphics = CreateGraphics()) {
                        caretRectangle.Width = new PixelMapX(caretGraphics).P2H(3);
                    }
                    caretRectangle.Height = caret.Ascent + caret.Descent;
                    TrackingRectangle = caretRectangle;
                    StartDrawingTrackingRectangle();
                }
            } else if (fDragging && ((Selection is ElementSelection) && ((Selection as ElementSelection).IsAllText && (HitTestAppend(point) != null)))) {
                TextElement appendElement = HitTestAppend(point);
                ElementSelection selection = Selection as ElementSelection;
                // The selected text elements are gathered so nothing is shown when the target is
                // one of the elements being dragged.
                ArrayList list = new ArrayList();
                foreach (ElementSelectionPage page in selection) {
                    foreach (ElementSelectionElement selectionElement in page) {
                        TextElement selectedText = selectionElement.Element as TextElement;
                        if (selectedText != null) {
                            list.Add(selectedText);
                        }
                    }
                }
                list.Sort();
                if (!list.Contains(appendElement)) {
                    CaretPlacement appendCaret;
                    // A pointer inside the target's box gets the caret at the cursor under it.
                    // Outside the box, the caret is snapped at the target's left edge on the
                    // pointer's line, using the same metrics as above.
                    if ((appendElement != null) && appendElement.BoundingBox.Contains(point)) {
                        Scale2d scale = GetScale();
                        int cursor = appendElement.GetPointCursor(point, scale.X, scale.Y);
                        appendCaret = appendElement.GetCursorCaret(cursor, scale.X, scale.Y);
                    } else {
                        Scale2d scale = GetScale();
                        using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero)) {
                            IntPtr handle = graphics.GetHdc();
                            IntPtr oldFont = Win32.SelectObject(handle, TextElement.CreateFont(handle, fNowhereAttributes.Font, scale.X, scale.Y));
                            Win32.TEXTMETRIC metrics = new Win32.TEXTMETRIC();
                            Win32.GetTextMetrics(handle, ref metrics);
                            Win32.DeleteObject(Win32.SelectObject(handle, oldFont));
                            graphics.ReleaseHdc(handle);
                            Size cursorSize = PixelToInkSpace(Cursor.Current.Size);
                            appendCaret = SnapCaret(Page, appendElement.BoundingBox.X, point.Y);
                            appendCaret.Ascent = (int)((metrics.tmAscent * HIMETRIC_PER_INCH) / graphics.DpiY);
                            appendCaret.Descent = (int)((metrics.tmDescent * HIMETRIC_PER_INCH) / graphics.DpiY);
                        }
                    }
                    Rectangle caretRectangle = new Rectangle();
                    caretRectangle.X = appendCaret.X;
                    caretRectangle.Y = appendCaret.Y - appendCaret.Ascent;
                    caretRectangle.Width = new PixelMapX(CreateGraphics()).P2H(3);
                    caretRectangle.Height = appendCaret.Ascent + appendCaret.Descent;
                    TrackingRectangle = caretRectangle;
                    StartDrawingTrackingRectangle();
                    appendCaretShown = true;
                }
            } else if (!appendCaretShown && drgevent.Data.GetDataPresent(ElementData.MetaDataFormat.Name)) {
                // Dragged elements carry metadata with their original bounding box and the point
                // the drag started from, and that start point becomes the tracking point.
                fDragMetaData = ElementData.MetaData.FromString((string) drgevent.Data.GetData(ElementData.MetaDataFormat.Name));
                fTrackingPoint = fDragMetaData.OriginalPoint;
                Rectangle bound = fDragMetaData.BoundingBox;
                // The outline follows the pointer by its distance from the start point: with a
                // start at (1000, 2000), the pointer at (1500, 2600) and a box at (800, 1800), the
                // box moves to (1300, 2400).
                bound.Offset(point.X - fDragMetaData.OriginalPoint.X, point.Y - fDragMetaData.OriginalPoint.Y);

                // Snapping to lines applies only to a non-empty box without Shift held. Spacings
                // from the stationery that are zero or negative are replaced by DEFAULT_SNAP.
                if (SnapToLine&&!fDragMetaData.BoundingBox.IsEmpty&&(ModifierKeys&Keys.Shift)==0) {
                    int horizontalLineSpaceBetween = fPage.Stationery.HorizontalLineSpaceBetween;
                    if (!(horizontalLineSpaceBetween > 0)) {
                        horizontalLineSpaceBetween = DEFAULT_SNAP;
                    }
                    int verticalLineSpaceBetween = fPage.Stationery.VerticalLineSpaceBetween;
                    if (!(verticalLineSpaceBetween > 0)) {
                        verticalLineSpaceBetween = DEFAULT_SNAP;
                    }
                    // The outline snaps on any side, then is shifted by the offset recorded when
                    // the drag began.
                    SnapInfo info = Snap(Selection, bound, SnapLocations.All, (SnapLocations.Left|SnapLocations.Bottom));
                    bound = info.SourceRectangle;
                    bound.Offset(fSnapOffset.X, fSnapOffset.Y);
                    // The outline changes only after the pointer has moved more than half a line
                    // spacing from the start point. With a spacing of 600 that is more than 300
                    // units; smaller moves keep the previous rectangle.
                    if (Math.Abs(point.X - fTrackingPoint.X) > (verticalLineSpaceBetween / 2) || Math.Abs(point.Y - fTrackingPoint.Y) > (horizontalLineSpaceBetween / 2)) {
                        TrackingRectangle = bound;
                    }
                } else {
                    TrackingRectangle = bound;
                }
                // A drag from outside starts drawing the outline here; during an internal drag it
                // is only updated.
                if (!fDragging) {
                    StartDrawingTrackingRectangle();
                }
            } else if ( fDragging &&(Selection is BinderSelection||Selection is HtmlSelection)) {
                // Binder and HTML selections dragged from here are offered as a copy and get no
                // drop outline.
                drgevent.Effect = DragDropEffects.Copy;
            }
        }
        protected override void OnDragLeave(EventArgs e) {
            // Leaving the control stops the drag timer; entering again restarts it.
            if (fDragTimer.Enabled) {
                fDragTimer.Stop();
            }
            base.OnDragLeave(e);
        }
    }
}
