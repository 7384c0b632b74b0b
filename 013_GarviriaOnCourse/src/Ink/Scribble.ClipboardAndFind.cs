/*
 * Adds search-hit highlighting, clipboard, editing, find and page commands to the ink canvas
 * control. Nearly every public member first checks fWebBrowserOnTop and does nothing, or reports
 * false, while the embedded browser covers the canvas. Each change is made by an EditOperations
 * object whose result becomes the new Selection, and PushEdit records it for undo; BeginEditBatch
 * and EndEditBatch group several steps into one undoable unit. Most commands finish with
 * EnsureSelectionVisible, which scrolls so the caret and selection are on screen. Highlighting
 * turns the entries of fHighlightObjects into rectangles for one page, and Find walks the
 * document's pages in a circle, keeping its position in fFindCursor.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using System.Xml.Serialization;
using Garviria.OnCourse;
using Garviria.OnCourse.Dialogs;
using Garviria.OnCourse.Ink;
using Garviria.OnCourse.Properties;
using Garviria.Win32;
using Microsoft.Ink;
using Microsoft.Win32;
using mshtml;

namespace Garviria.OnCourse.Ink
{
    public partial class Scribble : Doodle
    {
        #region Control

        /// <summary>
        /// Walks an element list, and recursively each element's children, adding a
        /// HighlightRectangle for each place where term s occurs. A text element gets one rectangle
        /// per matching term, while an ink word or drawing gets at most one rectangle. The match is
        /// exact string equality with the parser's terms, so s must already be in the form the
        /// parser produces.
        /// </summary>
        private void FindHighlightRects
            (ArrayList rectList, Elements elements, 
             string s, Color color)
        {
            foreach (Element element in elements)
            {
                if (element is TextElement)
                {
                    TextElement te = (TextElement)element;
                    // The scale is read for each text element because caret positions come back in
                    // scaled coordinates.
                    Scale2d scale = GetScale();
                    TermParser parser = new TextTermParser(te.GetRawText());
                    while (parser.MoveNext())
                    {
                        if (parser.Term == s)
                        {
                            // The rectangle runs from the caret before the term to the caret after
                            // it, vertically from caret1's baseline minus its ascent to caret2's
                            // baseline plus its descent; for example, carets at (100, 500) with
                            // ascent 40 and (180, 500) with descent 10 give left 100, top 460,
                            // right 180, bottom 510.
                            CaretPlacement caret1
                                = te.GetCursorCaret
                                    (parser.TermIndex, scale.X, scale.Y);
                            CaretPlacement caret2
                                = te.GetCursorCaret
                                      (parser.TermIndex + parser.TermLength,
                                       scale.X, scale.Y);

                            rectList.Add
                                (new HighlightRectangle
                                     (Rectangle.FromLTRB
                                          (caret1.X, caret1.Y - caret1.Ascent,
                                           caret2.X, caret2.Y + caret2.Descent),
                                          color));
                        }
                    }
                }
                else if (element is InkWordElement)
                {
                    InkWordElement iwe = (InkWordElement)element;
                    // An ink word with no recognition alternates is never highlighted.
                    if (iwe.Alternates.Count > 0)
                    {
                        // The top alternate is first compared as a whole after normalizing; only
                        // if that fails is every alternate split into terms.
                        if (TermParser.Normalize(iwe.Alternates[0].Text) == s)
                        {
                            rectList.Add
                                (new HighlightRectangle(element.BoundingBox, color));
                        }
                        else
                        {
                            // The found flag lets the break in the inner term loop also leave the
                            // alternate loop, so one word adds its bounding box only once even
                            // when several alternates match.
                            bool found = false;
                            foreach (Alternate alt in iwe.Alternates)
                            {
                                TextTermParser ttp = new TextTermParser(alt.Text);
                                while (ttp.MoveNext())
                                {
                                    if (ttp.Term == s)
                                    {
                                        rectList.Add
                                            (new HighlightRectangle
                                                 (element.BoundingBox, color));
                                        found = true;
                                        break;
                                    }
                                }
                                if (found)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (element is InkDrawingElement) 
                {
                    InkDrawingElement ide = (InkDrawingElement)element;
                    // Drawing elements may have a null alternates list, which is checked before
                    // counting.
                    if (ide.Alternates != null && ide.Alternates.Count > 0)
                    {
                        bool found = false;
                        foreach (Alternate alt in ide.Alternates)
                        {
                            TextTermParser ttp = new TextTermParser(alt.Text);
                            while (ttp.MoveNext())
                            {
                                if (ttp.Term == s)
                                {
                                    // Only an AlternateBox carries bounds of its own; a matching
                                    // alternate of another kind still ends the search for this
                                    // element but adds no rectangle.
                                    if (alt is AlternateBox)
                                    {
                                        rectList.Add
                                            (new HighlightRectangle
                                                 (((AlternateBox)alt).BoundingBox, 
                                                  color));
                                    }
                                    found = true;
                                    break;
                                }
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                    }
                }

                // Children are searched for every element, including ones that matched, so nested
                // elements can add their own rectangles.
                FindHighlightRects(rectList, element.Elements, s, color);
            }
        }

        public bool ShowNextHighlight()
        {
            return false;
        }

        public bool ShowPreviousHighlight()
        {
            return false;
        }

        /// <summary>
        /// Converts every entry in fHighlightObjects into highlight rectangles for the given page.
        /// Rectangles are used as they are, stroke ids and elements only when they belong to this
        /// page, and search terms are looked up in the page's elements and binder tokens.
        /// </summary>
        private ArrayList GetHighlightRectangles(Page page)
        {
            ArrayList rectList = new ArrayList();
            foreach (object o in fHighlightObjects)
            {
                // A plain rectangle carries no page, so it is added for whichever page is asked
                // for.
                if (o is Rectangle)
                {
                    rectList.Add
                        (new HighlightRectangle(((Rectangle)o), fHighlightColor));
                }
                else if (o is StrokeIds)
                {
                    StrokeIds si = o as StrokeIds;
                    // Stroke ids taken from another page's ink, or holding no strokes, add
                    // nothing.
                    if (si != null && si.InkIds == page.InkIds && si.Count > 0)
                    {
                        rectList.Add(new HighlightRectangle(si.GetStrokes().GetBoundingBox(), fHighlightColor));
                    }
                }
                else if (o is Element)
                {
                    Element e = o as Element;
                    if (page.DrawElements.Contains(e) || page.InkElements.Contains(e))
                    {
                        rectList.Add(new HighlightRectangle(e.BoundingBox, fHighlightColor));
                    }
                }
                else if (o is string || o is HighlightHit)
                {
                    // A bare string uses the control's highlight color; a HighlightHit supplies
                    // both its term and its own color.
                    string s = string.Empty;
                    Color color = fHighlightColor;
                    if (o is HighlightHit)
                    {
                        s = ((HighlightHit)o).Term;
                        color = ((HighlightHit)o).Color;
                    }
                    else
                    {
                        s = (string)o;
                    }
                    // The normalized form is only used for binder tokens; the element search below
                    // receives s unchanged.
                    string normalized = TermParser.Normalize(s);

                    FindHighlightRects(rectList, page.InkElements, s, color);
                    FindHighlightRects(rectList, page.DrawElements, s, color);

                    if (page.IBinder != null)
                    {
                        // Each binder token that normalizes to the same text adds its own bounding
                        // box in the term's color.
                        IBinderTokenizer tokenizer = page.IBinder.GetTokenizer();
                        while (tokenizer.MoveNext())
                        {
                            if (TermParser.Normalize(tokenizer.Token) == normalized)
                            {
                                rectList.Add(new HighlightRectangle(tokenizer.BoundingBox, color));
                            }
                        }
                    }
                }
            }

            return rectList;
        }

        /// <summary>
        /// Reports whether any HTML part of the page contains a token equal, after normalizing, to
        /// one of the highlighted terms, returning on the first hit. Rectangles, stroke ids and
        /// elements in the highlight list are ignored here.
        /// </summary>
        private bool HasHtmlHighlightRectangles(Page page)
        {
            WebParts parts = page.WebParts;
            if (parts.Count > 0)
            {
                if (fHighlightObjects != null && fHighlightObjects.Length > 0)
                {
                    foreach (WebPart part in parts)
                    {
                        // Comparing only the first nine characters lets a content type with
                        // parameters such as a charset still match; utf-8 is compared ignoring
                        // case, Windows-1252 with exact case.
                        if ((string.Compare
                                 (part.ContentType, 0, "text/html", 0, 9, true,
                                  CultureInfo.InvariantCulture) == 0)
                            && ((string.Compare
                                     (part.ContentTransferEncoding, "utf-8", true,
                                      CultureInfo.InvariantCulture) == 0) ||
                                (string.Compare
                                     (part.ContentTransferEncoding, "Windows-1252") == 0)))
                        {
                            HtmlTokenizer tokenizer = new HtmlTokenizer(part.Data);
                            while (tokenizer.MoveNext())
                            {
                                // Tokens are the outer loop and terms the inner one, so each HTML
                                // part is tokenized only once.
                                foreach (object o in fHighlightObjects)
                                {
                                    if (o is string || o is HighlightHit)
                                    {
                                        // A HighlightHit contributes its Term; a string
                                        // contributes itself.
                                        string s = o.ToString();
                                        if (o is HighlightHit)
                                        {
                                            s = ((HighlightHit)o).Term;
                                        }
                                        s = TermParser.Normalize(s);
                                        if (TermParser.Normalize(tokenizer.Token) == s)
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Scrolls so that the highlight, padded by 200 ink units on each side, is centered in the
        /// view, then selects at its top-left corner and repaints the padded area. For example, a
        /// 200-wide highlight at x 1200 pads to left 1000 and width 600; with a 2000-wide view the
        /// horizontal position is 1000 + 300 - 1000 = 300, clamped between 0 and fScrollMax.Width -
        /// fLargeChange.Width.
        /// </summary>
        private void ShowHighlightRectangle(Rectangle highlight)
        {
            Rectangle largeHighlight = highlight;
            largeHighlight.Inflate(200, 200);
            // The client area is converted to ink space so its size is in the same units as the
            // highlight.
            Rectangle vis = Overlay.PixelToInkSpace(this.ClientRectangle);
            int hpos =
                Math.Max
                    (0, Math.Min
                            (largeHighlight.Left + 
                             largeHighlight.Width / 2 - vis.Width / 2,
                             fScrollMax.Width - fLargeChange.Width));
            int vpos =
                Math.Max
                    (0, Math.Min
                            (largeHighlight.Top +
                             largeHighlight.Height / 2 - vis.Height / 2,
                             fScrollMax.Height - fLargeChange.Height));
            // Scrolling comes before ClickSelect and the repaint, so both act on the view as it
            // now stands.
            SetScrollPosition(hpos, vpos);
            ClickSelect(highlight.Location);
            InternalInvalidate(largeHighlight);
        }

        #endregion

        #region Clipboard support

        /// <summary>
        /// Reading the clipboard can throw ExternalException when it cannot be opened and
        /// SerializationException when stored data fails to deserialize; both are treated as
        /// nothing to paste.
        /// </summary>
        public override bool CanPaste()
        {
            try
            {
                if (fWebBrowserOnTop)
                {
                    return false;
                }

                IDataObject data = Clipboard.GetDataObject();
                if (data == null)
                {
                    return false;
                }

                return CanPaste(data);
            }
            catch (ExternalException)
            {
                return false;
            }
            catch (SerializationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Formats are tried in the same order Paste uses: whole pages, then elements, then
        /// whatever the base control accepts.
        /// </summary>
        public override bool CanPaste(IDataObject dataObject)
        {
            if (fWebBrowserOnTop)
            {
                return false;
            }

            if (EditOperations.EditPages.CanPaste(dataObject))
            {
                return true;
            }

            if (EditOperations.EditElements.CanPaste(dataObject))
            {
                return true;
            }

            return base.CanPaste(dataObject);
        }

        /// <summary>
        /// The caret's ink location is converted to client pixels because the overload below takes
        /// pixel coordinates and converts them back to ink space.
        /// </summary>
        public override void Paste()
        {
            if (this.CanPaste())
            {
                Point p = InkSpaceToPixel(fCaretPlacement.Location);
                this.Paste(Clipboard.GetDataObject(), p.X, p.Y);
            }
        }

        public override void Paste(IDataObject data, int x, int y)
        {
            if (fWebBrowserOnTop)
            {
                return;
            }

            // The wait cursor is shown at the current mouse position and taken away the same way
            // once pasting ends.
            fWaitCursor = true;
            Point location = this.PointToClient(System.Windows.Forms.Cursor.Position);
            this.UpdateCursor(location.X, location.Y);

            // Pasting needs a cursor on the displayed page, so page, binder and HTML selections,
            // or a selection whose cursor lies on another page, are replaced by a fresh selection
            // on the current page.
            if (this.Selection is PageSelection 
                || this.Selection is BinderSelection
                || this.Selection is HtmlSelection
                || this.Page != ((ScribbleSelection)this.Selection).CursorPage)
            {
                this.Selection = CreateSelection(this.Page);
            }

            // Page data wins over element data; collapsing the selection and pasting happen in one
            // batch so a single undo reverses both.
            if (EditOperations.EditPages.CanPaste(data))
            {
                this.BeginEditBatch();
                if (!this.Selection.IsEmpty)
                {
                    this.Selection = Selection.CreateSelection();
                }

                EditOperations.EditPages op = new EditOperations.EditPages(this);
                this.Selection = op.Paste(this.Selection, data);
                this.PushEdit(op);
                this.EndEditBatch();
            }
            else if (EditOperations.EditElements.CanPaste(data))
            {
                this.BeginEditBatch();
                // Text pasted over selected text replaces it by deleting the selection first; any
                // other non-empty selection is only collapsed, so pasting elements never removes
                // what was selected.
                if (this.PastingTextOnTextSelection(this.Selection, data))
                {
                    this.Selection = this.Delete(this.Selection, 1);
                }
                else if (!this.Selection.IsEmpty)
                {
                    this.Selection = Selection.CreateSelection();
                }
                EditOperations.EditElements op = new EditOperations.EditElements(this);
                Rectangle visible = Overlay.PixelToInkSpace(this.ClientRectangle);
                
                Point p;
                // While the stylus is down and a tracking point is set, that ink point is used
                // directly; (-1, -1) marks that no tracking point is set.
                if (Overlay.IsStylusDown && fTrackingPoint != new Point(-1, -1))
                {
                    p = fTrackingPoint;
                }
                else
                {
                    p = PixelToInkSpace(new Point(x, y));
                }
                this.Selection = op.Paste(this.Selection, p.X, p.Y, visible, data);
                this.PushEdit(op);
                this.EndEditBatch();
            }
            else
            {
                base.Paste(data, x, y);
            }

            // The view is scrolled to the pasted result before the normal cursor is restored.
            this.EnsureSelectionVisible();
            fWaitCursor = false;
            location = this.PointToClient(System.Windows.Forms.Cursor.Position);
            this.UpdateCursor(location.X, location.Y);
        }

        /// <summary>
        /// Decides whether a paste should replace the selection: it must be a non-empty element
        /// selection and the clipboard data must paste as text. A selection made only of text
        /// ranges qualifies directly.
        /// </summary>
        private bool PastingTextOnTextSelection
            (Selection selection, IDataObject data)
        {
            if (selection.IsEmpty)
                return false;
            if (!EditOperations.EditElements.DoesPasteAsText(data))
                return false;
            if (!(selection is ElementSelection))
                return false;

            ElementSelection es = selection as ElementSelection;
            if (es.IsAllTextRanges)
                return true;

            // One text element selected whole on a single page also qualifies, but first becomes a
            // range from 0 to the element's length, so the Delete that follows works on a text
            // range.
            if (es.IsAllText && es.Count == 1 && es[0].Count == 1 && es[0][0].Element is TextElement)
            {
                TextElement element = es[0][0].Element as TextElement;
                this.Selection = ElementSelection.CreateSelection(es.CursorPage, element, 0, element.Length);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Moves the selected elements from the old box to the new one as an undoable MoveElements
        /// step. When the selection's cursor page is not the displayed page, the moved content is
        /// then copied, deleted and pasted onto the displayed page at the new location, all inside
        /// an edit batch.
        /// </summary>
        public override void MoveSelection(Rectangle oldBoundingBox, Rectangle newBoundingBox)
        {
            if (fWebBrowserOnTop)
            {
                return;
            }

            if (this.Selection is PageSelection)
            {
                return;
            }

            if (this.Selection is ElementSelection)
            {
                Page currentPage = this.Page;
                if (currentPage != ((ScribbleSelection)this.Selection).CursorPage)
                {
                    this.BeginEditBatch();
                    // On a cross-page move the old box is recomputed from the selection instead of
                    // using the caller's rectangle.
                    oldBoundingBox = this.GetSelectionBoundingBox(this.Selection, false);
                }

                EditOperations.MoveElements moveOp = new EditOperations.MoveElements(this);
                this.Selection = moveOp.Do(this.Selection, new Rectangle[] { oldBoundingBox }, new Rectangle[] { newBoundingBox });
                this.PushEdit(moveOp);

                // A selection saved before the operation is restored as its own undoable step,
                // after which it is cleared and the edit batch is ended.
                if (fPreOperationSelection != null)
                {
                    EditOperations.ChangeSelection op = new EditOperations.ChangeSelection(this);
                    this.Selection = op.Do(this.Selection, fPreOperationSelection);
                    this.PushEdit(op);

                    fPreOperationSelection = null;
                    this.EndEditBatch();
                }

                // The page check uses the selection as it stands after the move and any restore.
                if (currentPage != ((ScribbleSelection)this.Selection).CursorPage)
                {
                    // The data object is captured before Delete, because deleting removes the
                    // content it is built from.
                    IDataObject data = GetDataObject(newBoundingBox.Location);
                    Delete();

                    EditOperations.ChangeSelection changeOp = new EditOperations.ChangeSelection(this);
                    this.Selection = changeOp.Do(this.Selection, ScribbleSelection.CreateSelection(currentPage, newBoundingBox.Location));
                    this.PushEdit(changeOp);

                    Point p = InkSpaceToPixel(newBoundingBox.Location);
                    // Setting fTrackingPoint lets Paste, while the stylus is down, use this exact
                    // ink location instead of converting the pixel point back.
                    fTrackingPoint = newBoundingBox.Location;
                    this.Paste(data, p.X, p.Y);

                    this.EndEditBatch();
                }
                if (Overlay.IsStylusDown)
                {
                    fIgnoreClickSelect = true;
                }
            }
        }
        #endregion

        #region EditCommands

        /// <summary>
        /// Deletes repeat units from the selection, with negative counts coming from Backspace. The
        /// text attributes at the cursor are captured before deleting and stored in
        /// fCurrentAttributes afterwards, so the current attributes follow the deleted text.
        /// </summary>
        public override void Delete(int repeat)
        {
            if (fWebBrowserOnTop)
            {
                return;
            }

            TextAttributes attr = new TextAttributes();
            ScribbleSelection ss = this.Selection as ScribbleSelection;
            if (ss.CursorElement != null)
            {
                attr = ss.CursorElement.GetCursorAttributes(ss.Cursor);
            }

            this.Selection = Delete(this.Selection, repeat);

            // ss still holds the selection from before the delete, so this tests the old cursor
            // element.
            if (ss.CursorElement != null)
            {
                fCurrentAttributes = attr;
            }

            EnsureSelectionVisible();
        }

        /// <summary>
        /// Backspace is Delete with the count negated; Backspace(3) calls Delete(-3).
        /// </summary>
        public void Backspace(int repeat)
        {
            Delete(-repeat);
        }

        public override void Undo()
        {
            if (fWebBrowserOnTop)
            {
                return;
            }

            // After undoing, the restored selection is scrolled into view.
            base.Undo();
            this.EnsureSelectionVisible();
        }

        public override void Redo()
        {
            if (fWebBrowserOnTop)
            {
                return;
            }

            // After redoing, the restored selection is scrolled into view.
            base.Redo();
            this.EnsureSelectionVisible();
        }

        public override bool CanCut()
        {
            if (fWebBrowserOnTop)
            {
                return false;
            }

            // Binder and HTML selections can be copied but not cut or deleted.
            if (this.Selection is BinderSelection || this.Selection is HtmlSelection)
            {
                return false;
            }

            return base.CanCut();
        }

        public override void Copy()
        {
            // With the browser on top, copying goes to the browser instead of the canvas.
            if (fWebBrowserOnTop)
            {
                fWebBrowser.Copy();
            }
            else
            {
                base.Copy();
            }
        }

        public override bool CanCopy()
        {
            if (fWebBrowserOnTop)
            {
                return fWebBrowser.CanCopy;
            }

            return base.CanCopy();
        }

        /// <summary>
        /// Virtual, and by default allowed whenever a normal copy is.
        /// </summary>
        public virtual bool CanCopyAsText()
        {
            return this.CanCopy();
        }

        public void CopyAsText()
        {
            this.CopyAsText(true);
        }

        /// <summary>
        /// Puts the selection on the clipboard as text along one of three routes. Binder, HTML and
        /// pure text-range selections use the normal data object. An element selection with no
        /// strokes anywhere is copied straight from its text elements, and anything else goes
        /// through the ink-to-text conversion dialog, shown modally or used silently depending on
        /// showDialog.
        /// </summary>
        public void CopyAsText(bool showDialog)
        {
            if (fWebBrowserOnTop)
            {
                return;
            }

            if (this.CanCopyAsText() && !this.Selection.IsEmpty)
            {
                // Background analysis is awaited first so the data read from the document is
                // complete.
                this.Document.WaitForBackgroundAnalysis();
                if (this.Selection is BinderSelection || this.Selection is HtmlSelection ||
                    (this.Selection is ElementSelection && ((ElementSelection)this.Selection).IsAllTextRanges))
                {
                    Clipboard.SetDataObject(this.GetDataObject());
                }
                else
                {
                    bool allTextSelected = false;
                    // Only an element selection can take the direct text route; any other kind
                    // keeps the flag false and goes to the conversion dialog.
                    if (this.Selection is ElementSelection)
                    {
                        allTextSelected = true;
                        ElementSelection es = this.Selection as ElementSelection;
                        foreach (ElementSelectionPage esPage in es)
                        {
                            if (esPage.GetStrokes().Count > 0)
                            {
                                allTextSelected = false;
                                break;
                            }

                            foreach (ElementSelectionElement esElement in esPage)
                            {
                                // Group elements are searched for strokes including nested ones;
                                // the break leaves only the element loop, but the flag already
                                // stays false.
                                if (esElement.Element is GroupElement)
                                {
                                    if (((GroupElement)esElement.Element).GetStrokes(true).Count > 0)
                                    {
                                        allTextSelected = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (allTextSelected)
                    {
                        ArrayList ranges = new ArrayList();
                        ElementSelection es = this.Selection as ElementSelection;
                        foreach (ElementSelectionPage esPage in es)
                        {
                            // Each page's items are sorted so text comes out in element order
                            // rather than the order it was selected in.
                            ArrayList sortedItems = new ArrayList();
                            sortedItems.AddRange(esPage.ToArray());
                            sortedItems.Sort();
                            foreach (ElementSelectionElement esElement in sortedItems)
                            {
                                TextElement textElement = esElement.Element as TextElement;
                                if (textElement != null)
                                {
                                    if (esElement.Count > 0)
                                    {
                                        foreach (ElementSelectionRange range in esElement)
                                        {
                                            // A range starts at the smaller of anchor and cursor
                                            // and spans their distance, so anchor 12 and cursor 5
                                            // give GetTextRange(5, 7), the same text as a forward
                                            // selection.
                                            ranges.Add(textElement.GetTextRange(System.Math.Min(range.Anchor, range.Cursor), System.Math.Abs(range.Anchor - range.Cursor)));
                                        }
                                    }
                                    else
                                    {
                                        // An element with no ranges was selected as a whole, so
                                        // its full text is taken.
                                        ranges.Add(textElement.GetTextRange(0, textElement.Length));
                                    }
                                }
                            }
                        }

                        TextData d = new TextData((TextRange[])ranges.ToArray(typeof(TextRange)));
                        Clipboard.SetDataObject(d);
                    }
                    else
                    {
                        // The dialog is built even when it is not shown; without showDialog its
                        // converted RTF and text are read directly.
                        ConvertInkToText dialog =
                            new ConvertInkToText
                                ((ScribbleSelection)this.Selection, this, true);
                        dialog.Text = Resources.CopyAsText;
                        if (showDialog)
                        {
                            // The selection stays visible while the modal dialog is open and is
                            // hidden again afterwards; only OK puts the converted text on the
                            // clipboard.
                            this.HideSelection = false;
                            fInModalDialog = true;
                            DialogResult result = dialog.ShowDialog(this.Parent);
                            fInModalDialog = false;
                            if (result == DialogResult.OK)
                            {
                                Clipboard.SetDataObject
                                    (new TextData(dialog.ConvertedRtf, dialog.ConvertedText));
                            }
                            this.HideSelection = true;
                        }
                        else
                        {
                            Clipboard.SetDataObject
                                (new TextData(dialog.ConvertedRtf, dialog.ConvertedText));
                        }
                        dialog.Dispose();
                    }
                }
            }
        }

        public override bool CanDelete()
        {
            if (fWebBrowserOnTop)
            {
                return false;
            }

            if (this.Selection is BinderSelection || this.Selection is HtmlSelection)
            {
                return false;
            }

            return base.CanDelete();
        }

        public override bool CanRedo()
        {
            if (fWebBrowserOnTop)
            {
                // With the browser on top there is nothing to redo on the canvas.
                return false;
            }

            return base.CanRedo();
        }

        public override bool CanUndo()
        {
            if (fWebBrowserOnTop)
            {
                // With the browser on top there is nothing to undo on the canvas.
                return false;
            }

            return base.CanUndo();
        }

        /// <summary>
        /// Inserts at the caret; the coordinates are ink-space offsets for the picture.
        /// </summary>
        public void InsertPicture()
        {
            this.InsertPicture(fCaretPlacement.X, fCaretPlacement.Y);
        }

        /// <summary>
        /// Asks for a picture file, sizes it from its pixel bounds converted to ink units, places
        /// it at (x, y) and narrows it to fit the right edge of the view. It is inserted as the
        /// last drawing element of the cursor page and then selected, both steps in one edit batch
        /// so one undo removes the picture and its selection.
        /// </summary>
        public void InsertPicture(int x, int y)
        {
            if (fWebBrowserOnTop)
            {
                return;
            }

            OpenFileDialog dialog = new OpenFileDialog();
            dialog.InitialDirectory =
                Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            // The extension list fills the placeholders of the localized filter string.
            dialog.Filter = string.Format(CultureInfo.CurrentCulture,
                Resources.InsertPictureFilter,
                new object[]
                    { "*.bmp", "*.dib", "*.gif", "*.jpg", "*.jpeg", 
                        "*.jfif", "*.emf", "*.wmf", "*.png", "*.ico",
                        "*.tif", "*.tiff" });
            dialog.FilterIndex = 0;
            fInModalDialog = true;
            DialogResult result = dialog.ShowDialog(this);
            fInModalDialog = false;
            if (result == DialogResult.OK)
            {
                Image image = Image.FromFile(dialog.FileName);
                if (image != null)
                {
                    Rectangle bounds = Rectangle.Empty;
                    Graphics graphics = this.CreateGraphics();
                    RectangleMap map =
                        new RectangleMap(graphics);
                    GraphicsUnit unit = GraphicsUnit.Pixel;
                    // Asking for bounds in pixel units gives the image's pixel size, which P2H
                    // then converts to ink space.
                    bounds = Rectangle.Round(image.GetBounds(ref unit));
                    image.Dispose();
                    bounds = map.P2H(bounds);
                    bounds.Offset(x, y);

                    Rectangle visible = PixelToInkSpace(this.ClientRectangle);
                    // Only the right edge is fitted: the width shrinks to reach the view's right
                    // edge, but not below 10 pixels in ink units, and the height shrinks by the
                    // aspect ratio. For example, 4000 by 3000 at left 1000 with the view ending at
                    // 3000 gives width 2000 and height 3000 + (2000 - 4000) * 0.75 = 1500.
                    if (bounds.Right > visible.Right)
                    {
                        int newWidth =
                            Math.Max
                                (new PixelMapX(graphics).P2H(10),
                                 visible.Right - bounds.Left);

                        double aspect = ((double)bounds.Height / (double)bounds.Width);
                        bounds =
                            new Rectangle
                                (bounds.Left, bounds.Top,
                                 newWidth, (int)(bounds.Height + (newWidth - bounds.Width) * aspect));
                    }

                    graphics.Dispose();
                    PictureElement e =
                        new PictureElement
                            (((ScribbleSelection)this.Selection).CursorPage,
                             bounds, dialog.FileName);
                    this.BeginEditBatch();
                    if (this.Selection is PageSelection || this.Page != ((ScribbleSelection)this.Selection).CursorPage)
                    {
                        this.Selection = CreateSelection(this.Page);
                    }

                    EditOperations.EditElements insertOp = new EditOperations.EditElements(this);
                    // Inserting at the current count places the picture after all existing drawing
                    // elements.
                    this.Selection =
                        insertOp.Insert
                            (this.Selection,
                             ((ScribbleSelection)this.Selection).CursorPage.DrawElements.Count,
                             new DrawElement[] { e });
                    this.PushEdit(insertOp);

                    // Selecting the new picture is a separate recorded step, so undo also puts the
                    // earlier selection back.
                    EditOperations.ChangeSelection op = new EditOperations.ChangeSelection(this);
                    this.Selection =
                        op.Do(this.Selection, CreateSelection(this.Selection, (Microsoft.Ink.Strokes)null, new DrawElement[] { e }));
                    this.PushEdit(op);

                    this.EndEditBatch();
                }
            }

            // The view is scrolled even when the dialog was cancelled.
            this.EnsureSelectionVisible();
        }
        #endregion

        #region Find & Replace
        public void Find()
        {
            if (fWebBrowserOnTop)
            {
                return;
            }

            // The find dialog is shown modeless, so the user can keep working in the canvas.
            fFindDialog.Show();
        }

        public bool CanFindNext()
        {
            if (fWebBrowserOnTop)
            {
                return false;
            }

            // Find next and previous are available whenever the dialog holds a non-empty search
            // text.
            return fFindDialog.FindWhat.Length > 0;
        }

        public bool CanFindPrevious()
        {
            if (fWebBrowserOnTop)
            {
                return false;
            }

            return fFindDialog.FindWhat.Length > 0;
        }

        public void FindNext()
        {
            if (fWebBrowserOnTop)
            {
                return;
            }

            FindNext(false);
        }

        public void FindPrevious()
        {
            if (fWebBrowserOnTop)
            {
                return;
            }

            FindNext(true);
        }

        /// <summary>
        /// Searches again from fFindCursor. The Reverse flag is set when the dialog's direction and
        /// the requested direction disagree: FindNext with the dialog set to up searches backward,
        /// and FindPrevious with it set to down searches forward.
        /// </summary>
        private void FindNext(bool reverse)
        {
            if (fWebBrowserOnTop)
            {
                return;
            }

            if (fFindDialog != null)
            {
                FindFlags options = FindFlags.None;
                if (fFindDialog.MatchCase)
                {
                    options |= FindFlags.MatchCase;
                }
                if ((!reverse && !fFindDialog.Down) || (reverse && fFindDialog.Down))
                {
                    options |= FindFlags.Reverse;
                }

                fFindCursor = this.Find(fFindDialog.FindWhat, fFindCursor, options);
            }
        }

        public FindCursor Find(string searchText)
        {
            return this.Find(searchText, null, FindFlags.None);
        }

        public FindCursor Find(string searchText, FindFlags options)
        {
            return this.Find(searchText, null, options);
        }

        public FindCursor Find(string searchText, FindCursor start)
        {
            return this.Find(searchText, start, FindFlags.None);
        }

        /// <summary>
        /// Copies the search into the find dialog, searches the starting page from start (or the
        /// current page from its beginning), then the other pages in wrap-around order. A hit is
        /// selected and scrolled into view unless NoHighlight is set, and a miss is reported unless
        /// NoPrompt is set; the result, even null, is kept in fFindCursor.
        /// </summary>
        public FindCursor Find
            (string searchText, FindCursor start, FindFlags options)
        {
            if (fWebBrowserOnTop)
            {
                return null;
            }

            // Empty text clears the dialog field and returns null without a prompt, which leaves
            // find next and previous unavailable.
            if (searchText == null || searchText.Length == 0)
            {
                fFindDialog.FindWhat = string.Empty;
                return null;
            }

            fFindDialog.FindWhat = searchText;
            fFindDialog.MatchCase = (options & FindFlags.MatchCase) != 0;
            fFindDialog.Down = ((options & FindFlags.Reverse) == 0);

            Page page = this.Page;
            if (start != null && start.Page != null)
            {
                page = start.Page;
            }

            // Drawing and ink elements are merged and sorted into one list so the page is searched
            // in one combined order.
            ArrayList elements = new ArrayList();
            elements.AddRange(page.DrawElements.ToArray());
            elements.AddRange(page.InkElements.ToArray());
            elements.Sort();
            FindCursor result = 
                this.FindNext(page, elements, searchText, start, options);

            int pageIndex = this.Document.Pages.IndexOf(page);
            if (result == null)
            {
                int i = pageIndex;
                // Pages are visited with wrap-around until a hit or a return to the start page,
                // which is then searched from its beginning; with 5 pages starting at 3, forward
                // order is 4, 0, 1, 2, 3 and reverse order is 2, 1, 0, 4, 3.
                do
                {
                    if ((options & FindFlags.Reverse) != 0)
                    {
                        if (i == 0)
                        {
                            i = this.Document.Pages.Count - 1;
                        }
                        else
                        {
                            i--;
                        }
                    }
                    else
                    {
                        // The index is advanced and then wrapped, so index 4 of 5 pages becomes 0.
                        i = ++i % this.Document.Pages.Count;
                    }

                    page = this.Document.Pages[i];
                    elements.Clear();
                    elements.AddRange(page.DrawElements.ToArray());
                    elements.AddRange(page.InkElements.ToArray());
                    elements.Sort();
                    result = this.FindNext(page, elements, searchText, null, options);
                } while (result == null && i != pageIndex);
            }

            // As a last step the starting page is searched once more with no start cursor.
            if (result == null)
            {
                page = this.Document.Pages[pageIndex];
                elements.Clear();
                elements.AddRange(page.DrawElements.ToArray());
                elements.AddRange(page.InkElements.ToArray());
                elements.Sort();
                result = this.FindNext(page, elements, searchText, null, options);
            }

            if (result == null)
            {
                if ((options & FindFlags.NoPrompt) == 0)
                {
                    // The message box is owned by the find dialog when it is visible so it appears
                    // over it.
                    IWin32Window owner = this;
                    if (fFindDialog != null && fFindDialog.Visible)
                    {
                        owner = fFindDialog;
                    }
                    MessageBox.Show(owner,
                        string.Format(CultureInfo.CurrentCulture,
                            Resources.FindNoHits, new object[] { searchText }),
                        Resources.Find, MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);
                }
            }
            else
            {
                if ((options & FindFlags.NoHighlight) == 0)
                {
                    // The result's page is shown first, then selected by its kind: ink by its
                    // stroke ids, text as a range from Cursor to Cursor + Length, and anything
                    // else as a whole drawing element.
                    this.PageIndex = this.Document.Pages.IndexOf(result.Page);
                    if (result.Element is InkElement)
                    {
                        this.Selection =
                            ElementSelection.CreateSelection
                                (result.Page, result.StrokeIds.GetStrokes());
                    }
                    else if (result.Element is TextElement)
                    {
                        this.Selection =
                            ElementSelection.CreateSelection
                                (result.Page, result.Element as TextElement,
                                 result.Range.Cursor,
                                 result.Range.Cursor + result.Range.Length);
                    }
                    else
                    {
                        this.Selection =
                            ElementSelection.CreateSelection
                                (result.Page, (Microsoft.Ink.Strokes)null, 
                                 new DrawElement[] 
                                    { result.Element as DrawElement });
                    }

                    this.EnsureSelectionVisible();
                    ClearBubbles();
                }
            }

            fFindCursor = result;
            return result;
        }
        #endregion

        /// <summary>
        /// Scrolls just enough that the caret, a 1-unit-wide box from ascent to descent, joined
        /// with the selection's bounding box and padded by 200 ink units, lies within the view. On
        /// an axis where that target is larger than the view, only the padded caret is used.
        /// Listeners are told the padded target before and after scrolling.
        /// </summary>
        public override void EnsureSelectionVisible()
        {
            if (fWebBrowserOnTop)
            {
                return;
            }

            Rectangle caret =
                new Rectangle
                    (fCaretPlacement.X,
                     fCaretPlacement.Y - fCaretPlacement.Ascent,
                     1, fCaretPlacement.Ascent + fCaretPlacement.Descent);
            Rectangle target = caret;
            if (!this.Selection.IsEmpty)
            {
                target = Rectangle.Union(this.GetSelectionBoundingBox(this.Selection, false), target);
            }
            // The caret is padded too, so the fallback keeps the same 200-unit margin.
            caret.Inflate(200, 200);
            target.Inflate(200, 200);
            this.OnVisibilityEnsuring(new RectangleEventArgs(target));
            Rectangle visible = Overlay.PixelToInkSpace(this.ClientRectangle);
            // The intersection equals the target only when the target is entirely inside the view.
            if (!Rectangle.Intersect(visible, target).Equals(target))
            {
                if (target.Width > visible.Width)
                {
                    target.X = caret.X;
                    target.Width = caret.Width;
                }
                if (target.Height > visible.Height)
                {
                    target.Y = caret.Y;
                    target.Height = caret.Height;
                }

                int newHScrollPos = fHScrollPos;
                // Overflow on the right aligns the target's right edge with the view's right edge,
                // clamped to 0 through fScrollMax.Width - fLargeChange.Width; with a view 2000
                // wide and the target's right at 2600, the position becomes 600.
                if (target.Right > visible.Right)
                {
                    newHScrollPos =
                        Math.Max
                            (Math.Min
                                (target.Right - visible.Width, 
                                 fScrollMax.Width - fLargeChange.Width), 0);
                }
                // The left edge is checked after the right, so when both apply the left edge
                // decides.
                if (target.Left < visible.Left)
                {
                    newHScrollPos = Math.Max(target.X, 0);
                }

                int newVScrollPos = fVScrollPos;
                // Vertical scrolling follows the same rules, with the top edge deciding when both
                // edges overflow.
                if (target.Bottom > visible.Bottom)
                {
                    newVScrollPos =
                        Math.Max
                            (Math.Min
                                (target.Bottom - visible.Height, 
                                 fScrollMax.Height - fLargeChange.Height), 0);
                }
                if (target.Top < visible.Top)
                {
                    newVScrollPos = Math.Max(target.Y, 0);
                }

                SetScrollPosition(newHScrollPos, newVScrollPos);
            }

            this.OnVisibilityEnsured
                (new RectangleEventArgs(target));
        }

        /// <summary>
        /// Grows the scroll range by EXTEND_AMOUNT in the requested direction and scrolls to the
        /// new far end; a direction not enabled in fScrollingDirections is ignored. A page
        /// selection has its bounding box refreshed because the page extent changed.
        /// </summary>
        public void Extend(ExtendPageDirection direction)
        {
            if (fWebBrowserOnTop)
            {
                return;
            }

            switch (direction)
            {
                case ExtendPageDirection.Right:
                {
                    if ((fScrollingDirections & ScrollingDirections.Horizontal) != 0)
                    {
                        fScrollMax.Width += EXTEND_AMOUNT;
                        this.SetScrollPosition
                            (fScrollMax.Width - fLargeChange.Width, fVScrollPos);
                        if (this.Selection is PageSelection)
                        {
                            UpdateSelectionBoundingBox();
                        }
                    }
                    break;
                }
                case ExtendPageDirection.Down:
                {
                    if ((fScrollingDirections & ScrollingDirections.Vertical) != 0)
                    {
                        fScrollMax.Height += EXTEND_AMOUNT;
                        this.SetScrollPosition
                            (fHScrollPos, fScrollMax.Height - fLargeChange.Height);
                        if (this.Selection is PageSelection)
                        {
                            UpdateSelectionBoundingBox();
                        }
                    }
                    break;
                }
            }
        }

        public void InsertPage(int index)
        {
            this.InsertPages(index, 1);
        }

        public void InsertPage(int index, Page page)
        {
            this.InsertPages(index, new Page[] { page });
        }

        /// <summary>
        /// Creates count blank pages that share the current page's stationery and inserts them as
        /// one undoable step; a count of 0 inserts an empty array.
        /// </summary>
        public void InsertPages(int index, int count)
        {
            ArrayList pages = new ArrayList();
            for (int i = 0; i < count; i++)
            {
                Page p = new Page(this.Document, fPage.Stationery);
                pages.Add(p);
            }

            this.InsertPages(index, (Page[])pages.ToArray(typeof(Page)));
        }

        /// <summary>
        /// Inserts the pages through an undoable EditPages step whose result becomes the selection,
        /// then scrolls it into view.
        /// </summary>
        public void InsertPages(int index, Page[] pages)
        {
            Selection oldSelection = this.Selection;
            EditOperations.EditPages op = new EditOperations.EditPages(this);
            this.Selection = op.Insert(this.Selection, index, pages);
            this.PushEdit(op);
            this.EnsureSelectionVisible();
            int pageIndex = PageIndex;
            // While dragging, the previous selection is put back and the page index read after the
            // insert is set again, so a drag in progress keeps its selection.
            if (fDragging)
            {
                this.Selection = oldSelection;
                this.PageIndex = pageIndex;
            }
        }

        public void DeletePage(int index)
        {
            this.DeletePages(new int[] { index });
        }

        /// <summary>
        /// Deletes the pages at the given indexes as one undoable step whose result becomes the
        /// selection. The caller's array is sorted in place so pages are collected in ascending
        /// order, and an empty array does nothing.
        /// </summary>
        public void DeletePages(int[] indexes)
        {
            Array.Sort(indexes);
            ArrayList pages = new ArrayList();
            foreach (int i in indexes)
            {
                pages.Add(this.Document.Pages[i]);
            }

            if (pages.Count > 0)
            {
                EditOperations.EditPages op = new EditOperations.EditPages(this);
                this.Selection = op.Delete
                    (this.CreateSelection
                    ((Page[])pages.ToArray(typeof(Page))));
                this.PushEdit(op);
                this.EnsureSelectionVisible();
            }
        }

        public void MovePage(int sourceIndex, int destinationIndex)
        {
            // A single page is moved by handing MovePages an array holding its one index.
            this.MovePages(new int[] { sourceIndex }, destinationIndex);
        }
    }
}
