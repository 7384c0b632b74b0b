/*
 * Implements the editing commands of the note canvas: moving, copying and pasting pages,
 * inserting, grouping, flagging and reordering elements, converting ink to text, zooming,
 * formatting and hyperlinks. Each public action first checks a guard, usually a matching Can
 * method plus fWebBrowserOnTop, which turns most actions into no-ops. It then moves Selection onto
 * the current Page where needed and builds an edit object such as EditPages, EditElements,
 * FormatElements, EditGroups, EditFlags, OrderElements, ConvertToText or ChangeSelection. It
 * assigns the selection that edit returns and records it with PushEdit. Multi-step actions are
 * bracketed by BeginEditBatch and EndEditBatch, and dialogs set fInModalDialog for the whole time
 * they are shown.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections;
using System.Drawing.Design;
using System.ComponentModel.Design;
using Microsoft.Ink;
using Microsoft.Win32;
using Garviria.Win32;
using Garviria.OnCourse.Ink.EditOperations;
using Garviria.OnCourse.Dialogs;
using Garviria.OnCourse.Properties;

namespace Garviria.OnCourse.Ink
{
public partial class Scribble : Garviria.OnCourse.Ink.Doodle
{
    /// <summary>
    /// Moves the pages at sourceIndexes so they land before the page that was at destinationIndex.
    /// It requires at least one index, because sourceIndexes[0] is read before the Length check
    /// further down.
    /// </summary>
    public void MovePages(int[] sourceIndexes, int destinationIndex)
    {
        // Sorts the caller's array in place, so the caller sees its indexes reordered ascending.
        Array.Sort(sourceIndexes);

        // save the documents pages so they can be restored when moving them in the list
        ArrayList pages = new ArrayList();
        foreach (int i in sourceIndexes)
        {
            Page page = Document.Pages[i];
            pages.Add(page);
            // Each source page in front of the destination shifts the destination down by one, so
            // destinationIndex ends up as a position in the list after the sources are removed.
            // Example: with sources {1,2} and destination 5 it becomes 3, and after pages 1 and 2
            // are deleted, index 3 holds the page that was at 5.
            if (i < destinationIndex)
            {
                destinationIndex = Math.Max(0, destinationIndex - 1);
            }
        }

        BeginEditBatch();
        // The selection is moved to the first source page as its own recorded edit, before the
        // pages are deleted, so the selection never refers to a page that is removed later in the
        // batch.
        Page selectedPage = Document.Pages[sourceIndexes[0]];
        ChangeSelection changeSelect = new ChangeSelection(this);
        changeSelect.Do(this.Selection, CreateSelection(selectedPage));

        PushEdit(changeSelect);

        Array.Sort(sourceIndexes);
        // save the documents pages so they can be restored when moving them in the list
        pages.Clear();
        // The pages are collected again in ascending index order, so the insert keeps their
        // relative order.
        foreach (int i in sourceIndexes)
        {
            pages.Add(Document.Pages[i]);
        }

        if (sourceIndexes.Length > 0)
        {
            // The pages are deleted first and then reinserted as one block at the adjusted
            // destination. The inserted pages become the new Selection.
            DeletePages(sourceIndexes);
            EditPages edit = new EditPages(this);
            Selection = edit.Insert(this.Selection, destinationIndex, pages.ToArray(typeof(Page)) as Page[]);
            PushEdit(edit);
        }
        EndEditBatch();
        // Ensure the selection doesn't get lost
        EnsureSelectionVisible();
    }

    /// <summary>
    /// Builds a clipboard data object for the given pages in the order the indexes are passed.
    /// Indexes outside 0..Count-1 are skipped silently, and null is returned when none are valid.
    /// </summary>
    public IDataObject CopyPages(int[] indexes)
    {
        ArrayList pages = new ArrayList();
        // save the documents pages so they can be restored when moving them in the list
        foreach (int i in indexes)
        {
            if ((i >= 0) && (i < Document.Pages.Count))
            {
                pages.Add(Document.Pages[i]);
            }
        }
        if (pages.Count == 0)
        {
            return null;
        }
        return EditPages.Copy(CreateSelection(pages.ToArray(typeof(Page)) as Page[]));
    }

    public bool CanPastePages(IDataObject data)
    {
        return EditPages.CanPaste(data);
    }

    public void PastePages(IDataObject data, int index)
    {
        if (EditPages.CanPaste(data))
        {
            // An index at or past the page count means the pasted pages should be appended. The
            // paste is made relative to the last page (the index is clamped to at least 0), and
            // then MovePage sends the page at that index to the end, all inside one batch.
            bool addPage = (index >= Document.Pages.Count);
            if (addPage)
            {
                BeginEditBatch();
                index = Math.Max(0, index - 1);
            }
            EditPages edit = new EditPages(this);
            this.Selection = edit.Paste(CreateSelection(this.Document.Pages[index]), data);
            PushEdit(edit);
            if (addPage)
            {
                MovePage(index, Document.Pages.Count);
                EndEditBatch();
            }
            EnsureSelectionVisible();
        }
    }

    /// <summary>
    /// Appends element after the existing draw elements of the cursor page. This does nothing while
    /// fWebBrowserOnTop is set or element is null.
    /// </summary>
    public void InsertElement(DrawElement element)
    {
        if (fWebBrowserOnTop)
        {
        }

        else if (element != null)
        {
            // A page selection, or a caret on a page other than the displayed Page, is replaced by
            // a caret on Page, so the element always goes onto the page being viewed.
            if ((this.Selection is PageSelection) ||
                (this.Page != (this.Selection as ScribbleSelection).CursorPage))
            {
                this.Selection = CreateSelection(this.Page);
            }

            EditElements edit = new EditElements(this);
            this.Selection = edit.Insert(this.Selection, (this.Selection as ScribbleSelection).CursorPage.DrawElements.Count, new DrawElement[] { element });
            PushEdit(edit);
            EnsureSelectionVisible();
        }
    }

    /// <summary>
    /// Formats the current selection.
    /// </summary>
    public override void Format(Format format)
    {
        if (fWebBrowserOnTop)
        {
        }

        else
        {
            // Stays fNowhereAttributes unless the empty-selection branch below builds new
            // attributes.
            TextAttributes attributes = fNowhereAttributes;
            bool noSelection = false;
            if (this.Selection is PageSelection)
            {
                this.Selection = CreateSelection(this.Page);
            }

            // With nothing selected there is nothing to reformat. The format instead changes the
            // defaults for the next ink stroke or the next typed text.
            if (this.Selection.IsEmpty)
            {
                if (this.Page != ((ScribbleSelection)this.Selection).CursorPage)
                {
                    this.Selection = CreateSelection(this.Page);
                }

                // update the default ink attributes
                if (Overlay.CurrentMode is WritingInstrumentMode)
                {
                    // In a writing-instrument mode only the colour part of the format matters. It
                    // becomes the default ink colour, and OnChanged notifies listeners.
                    if (format.ColorValid)
                    {
                        Overlay.DefaultDrawingAttributes.Color = format.Color;
                        OnChanged(EventArgs.Empty);
                    }
                }
                else
                {
                    // don't use GetFormat because it may have been altered
                    Font newFont = fCurrentAttributes.Font;
                    Color newColor = fCurrentAttributes.Color;

                    // build the current attributes
                    if (format.ColorValid)
                    {
                        newColor = format.Color;
                    }
                    if (format.FontNameValid)
                    {
                        FontFamily family;
                        // A font name that cannot be built into a FontFamily throws
                        // ArgumentException, and the generic sans-serif family is used instead.
                        // GetSafeFontStyle adjusts the kept style to the chosen family.
                        try
                        {
                            family = new FontFamily(format.FontName);
                        }
                        catch (ArgumentException)
                        {
                            family = new FontFamily(GenericFontFamilies.SansSerif);
                        }
                        newFont = new Font(family, newFont.SizeInPoints,
                                Garviria.OnCourse.Ink.Format.GetSafeFontStyle(family, newFont.Style));
                    }
                    if (format.FontSizeValid)
                    {
                        newFont = new Font(newFont.FontFamily, format.FontSize,
                                Garviria.OnCourse.Ink.Format.GetSafeFontStyle(newFont.FontFamily, newFont.Style));
                    }
                    // The low bits of Mask are treated as FontStyle bits. Masked bits take their
                    // value from format.Style and unmasked bits keep the current font's value.
                    // Example: current Bold|Underline, Mask Bold|Italic, Style Italic gives
                    // Italic|Underline.
                    if ((format.Mask & FormatFlags.AllStyles) != 0)
                    {
                        FontStyle style = (FontStyle)((int)format.Style & (int)format.Mask |
                                (int)newFont.Style & ~(int)format.Mask);
                        newFont = new Font(newFont.FontFamily, newFont.SizeInPoints,
                                Garviria.OnCourse.Ink.Format.GetSafeFontStyle(newFont.FontFamily, style));
                    }
                    // the format.Mask does not contain any valid mask flags but will process the link, 
                    // baseline, or alignment.

                    noSelection = true;
                    // The pending attributes start from fNowhereAttributes, take the new font and
                    // colour, and copy list, link, baseline and alignment only when each is marked
                    // valid.
                    attributes = new TextAttributes(fNowhereAttributes, newFont, newColor);
                    if (format.ListFormatValid)
                    {
                        attributes.ListFormat = format.ListFormat;
                    }

                    if (format.LinkValid)
                    {
                        attributes.Link = format.Link;
                    }

                    if (format.BaselineValid)
                    {
                        attributes.Baseline = format.Baseline;
                    }

                    if (format.AlignmentValid)
                    {
                        attributes.Alignment = format.Alignment;
                    }
                }
            }

            // Selected elements, or a caret inside a text element, are formatted through a
            // recorded FormatElements edit. With an empty selection in a text element, this runs
            // in addition to updating the pending attributes above.
            if ((this.Selection is ElementSelection) || (this.Selection as ScribbleSelection).CursorElement != null)
            {
                FormatElements edit = new FormatElements(this);
                this.Selection = edit.Do(this.Selection, format);
                PushEdit(edit);
                EnsureSelectionVisible();
            }

            // The new pending attributes become both the nowhere and current attributes. The caret
            // is then placed again at its old location, so it reflects the new font.
            if (noSelection)
            {
                fNowhereAttributes = attributes;
                fCurrentAttributes = fNowhereAttributes;
                SetCaretPlacement(fCaretPlacement.Location);
            }
        }
    }

    /// <summary>
    /// True only for an element selection on exactly one page, unless that selection is a single
    /// GroupElement with no strokes. A lone non-group element can still be grouped.
    /// </summary>
    public bool CanGroup()
    {
        if (fWebBrowserOnTop)
        {
            return false;
        }

        else
        {
            ElementSelection selection = this.Selection as ElementSelection;
            if ((selection == null) ||
                (selection.Count != 1) ||
                ((selection[0].Count == 1) &&
                (selection[0].GetStrokes().Count == 0) &&
                (selection[0][0].Element is GroupElement)))
            {
                return false;
            }

            return true;
        }
    }

    public void Group()
    {
        if (CanGroup())
        {
            EditGroups edit = new EditGroups(this);
            this.Selection = edit.Group(this.Selection);
            PushEdit(edit);
            EnsureSelectionVisible();
        }
    }

    /// <summary>
    /// True when an element selection covering one page contains at least one GroupElement anywhere
    /// in it.
    /// </summary>
    public bool CanUngroup()
    {
        if (fWebBrowserOnTop)
        {
            return false;
        }

        else
        {
            ElementSelection selection = this.Selection as ElementSelection;
            if (selection == null || selection.Count != 1)
            {
                return false;
            }
            else
            {
                foreach (ElementSelectionPage page in selection)
                {
                    foreach (ElementSelectionElement element in page)
                    {
                        if (element.Element is GroupElement)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
    }

    public void Ungroup()
    {
        if (CanUngroup())
        {
            EditGroups edit = new EditGroups(this);
            // reset the selection if needed to keep it consistant
            this.Selection = edit.Ungroup(this.Selection);
            PushEdit(edit);
            // Ensure the selection doesn't get lost
            EnsureSelectionVisible();
        }
    }

    /// <summary>
    /// Flags apply only to ink and element selections. An empty selection qualifies only if the
    /// page has draw elements, ink elements or pending analysis.
    /// </summary>
    public bool CanApplyFlag()
    {
        if (fWebBrowserOnTop)
        {
            return false;
        }

        // the flag cannot be applied to pages
        else if ((this.Selection is PageSelection) ||
            (this.Selection is BinderSelection) ||
            (this.Selection is HtmlSelection))
        {
            return false;
        }

        // cannot set flags on null ink
        else if (this.Selection.IsEmpty && this.Page.DrawElements.Count == 0 && this.Page.InkElements.Count == 0 && !this.Page.AnalysisNeeded)
        {
            return false;
        }
        return true;
    }

    public void ApplyFlag(Flag flag)
    {
        if (CanApplyFlag())
        {
            // if there's no ink then there's no op.
            if (this.Selection.IsEmpty && this.Page.DrawElements.Count == 0 && this.Page.Ink.Strokes.Count == 0)
            {
                return;
            }
            // The selection from before the flag edit is kept, because an empty caret selection
            // must be restored after EditFlags replaces it.
            ScribbleSelection currentSelection = this.Selection as ScribbleSelection; // the previous selection is needed if empty;
            if ((this.Selection is PageSelection || currentSelection.IsEmpty) && this.Page != (this.Selection as ScribbleSelection).CursorPage)
            {
                currentSelection = CreateSelection(this.Page) as ScribbleSelection;
                this.Selection = currentSelection;
            }

            BeginEditBatch();

            EditFlags edit = new EditFlags(this);
            this.Selection = edit.Do(this.Selection, flag);
            PushEdit(edit);
            // maintain a valid selection for undo
            if (currentSelection.IsEmpty)
            {
                ChangeSelection edit2 = new ChangeSelection(this);
                this.Selection = edit2.Do(this.Selection, currentSelection);
                PushEdit(edit2);
            }
            EndEditBatch();
            EnsureSelectionVisible();
        }
    }

    public bool CanBringElementsToFront()
    {
        if (fWebBrowserOnTop)
        {
            return false;
        }

        else
        {
            // Reordering needs a non-empty element selection confined to one page. Unlike the
            // other edits, the selection is not reassigned afterwards.
            return (!this.Selection.IsEmpty && this.Selection is ElementSelection && ((ElementSelection)this.Selection).Count == 1);
        }
    }

    public bool CanSendElementsToBack()
    {
        if (fWebBrowserOnTop)
        {
            return false;
        }

        else
        {
            return (!this.Selection.IsEmpty && this.Selection is ElementSelection && ((ElementSelection)this.Selection).Count == 1);
        }
    }

    public void BringElementsToFront()
    {
        if (CanBringElementsToFront())
        {
            OrderElements edit = new OrderElements(this);
            edit.BringToFront(this.Selection as ElementSelection);
            PushEdit(edit);
        }
    }

    public void SendElementsToBack()
    {
        if (CanSendElementsToBack())
        {
            OrderElements edit = new OrderElements(this);
            edit.SendToBack(this.Selection as ElementSelection);
            PushEdit(edit);
        }
    }

    public bool CanConvertToText()
    {
        if (fWebBrowserOnTop)
        {
            return false;
        }

        else if (((this.Selection is PageSelection) || this.Selection.IsEmpty))
        {
            return true;
        }
        else
        {
            if (this.Selection is ElementSelection)
            {
                // see if there's at least one pair of decoy and strokes
                foreach (ElementSelectionPage page in this.Selection as ElementSelection)
                {
                    if (page.GetStrokes().Count > 0)
                    {
                        return true;
                    }

                    foreach (ElementSelectionElement element in page)
                    {
                        if ((element.Element is GroupElement) && ((element.Element as GroupElement).Automatic))
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    public void ConvertToText()
    {
        if (fWebBrowserOnTop)
        {
        }

        else if (CanConvertToText())
        {
            // if there's no ink then there's no op.
            if (this.Selection.IsEmpty && (this.Selection as ScribbleSelection).CursorPage.Ink.Strokes.Count == 0)
            {
                return;
            }
            // fWaitCursor is set and the cursor is refreshed at the mouse position, so the wait
            // cursor shows during the blocking analysis wait and conversion. The same steps at the
            // end restore the normal cursor.
            fWaitCursor = true;
            Point current = PointToClient(Cursor.Position);
            UpdateCursor(current.X, current.Y);

            // make sure the underlying ink has been analysed before proceeding!!
            Document.WaitForBackgroundAnalysis();

            // A caret left on a page other than the displayed Page is moved to Page, so the
            // conversion acts on the page in view.
            if (this.Selection.IsEmpty && (this.Page != (this.Selection as ScribbleSelection).CursorPage))
            {
                this.Selection = CreateSelection(this.Page);
            }
            ConvertToText edit = new ConvertToText(this);
            this.Selection = edit.Do(this.Selection);
            PushEdit(edit);
            // Ensure the selection doesn't get lost
            EnsureSelectionVisible();
            fWaitCursor = false;
            current = PointToClient(Cursor.Position);
            UpdateCursor(current.X, current.Y);
        }
    }

    /// <summary>
    /// Zooms in one level.
    /// </summary>
    public void ZoomIn()
    {
        if (fWebBrowserOnTop)
        {
        }

        else if (Zoom < fZoomLevels[fZoomLevels.Length - 1])
        {
            for (int i = 0; i < fZoomLevels.Length; i++)
            {
                if (fZoomLevels[i] > Zoom)
                {
                    Zoom = fZoomLevels[i];
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Zooms out one level.
    /// </summary>
    public void ZoomOut()
    {
        if (fWebBrowserOnTop)
        {
        }

        else if (Zoom > fZoomLevels[0])
        {
            for (int i = fZoomLevels.Length - 1; i >= 0; i--)
            {
                if (fZoomLevels[i] < Zoom)
                {
                    Zoom = fZoomLevels[i];
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Displays the format dialog and formats the selection.
    /// </summary>
    public void Format()
    {
        if (fWebBrowserOnTop)
        {
        }
        else
        {
            // A selection that is purely ink or purely shapes gets its own dialog. Every other
            // combination, including no selection and page selections, goes through the font
            // dialog.
            SelectionTypes types = (Selection as ScribbleSelection).SelectionTypes;
            // The selection is kept visible while the dialog is open, and the previous
            // HideSelection value is restored at the end.
            bool hidden = HideSelection;

            HideSelection = false;

            Command command = null;
            DialogResult result;

            switch (types)
            {
            case SelectionTypes.Ink:
                FormatInk dialogInk = new FormatInk();
                dialogInk.WritingInstruments = this.fWritingInstruments;
                dialogInk.Colors = fColorCollection;
                FormatCommand commandInk = new FormatCommand();

                // GetCommandStatus fills the command's State with the current format, and the
                // dialog edits that same state. The state is copied back even on cancel, but only
                // an OK result executes it.
                GetCommandStatus(commandInk);
                dialogInk.Format = commandInk.State;
                fInModalDialog = true;
                result = dialogInk.ShowDialog(this);
                fInModalDialog = false;
                commandInk.State = dialogInk.Format;
                dialogInk.Dispose();
                command = commandInk;
                break;
            case SelectionTypes.Shape:
                FormatShape dialogShape = new FormatShape();
                dialogShape.Colors = fColorCollection;
                FormatCommand commandShape = new FormatCommand();

                GetCommandStatus(commandShape);
                dialogShape.Format = commandShape.State;
                fInModalDialog = true;
                result = dialogShape.ShowDialog(this);
                fInModalDialog = false;
                commandShape.State = dialogShape.Format;
                dialogShape.Dispose();
                command = commandShape;
                break;
            case SelectionTypes.None:
            case SelectionTypes.Text:
            case SelectionTypes.Ink | SelectionTypes.Text:
            case SelectionTypes.Ink | SelectionTypes.Shape:
            case SelectionTypes.Ink | SelectionTypes.Text | SelectionTypes.Shape:
            case SelectionTypes.Page:
            default:
                // FormatFont returns null when its dialog is cancelled. So an OK result paired
                // with a null command executes nothing.
                command = FormatFont();
                result = DialogResult.OK;
                break;
            }
            if (result == DialogResult.OK && command != null)
            {
                ExecuteCommand(command);
            }

            HideSelection = hidden;
        }
    }

    private Command FormatFont()
    {
        FormatCommand command = new FormatCommand();
        FormatFont dialog = new FormatFont();

        GetCommandStatus(command);
        Format format = command.State;
        dialog.Style = format.Style;
        dialog.Baseline = format.Baseline;
        dialog.Color = format.Color;
        dialog.Colors = fColorCollection;
        dialog.FontName = format.FontName;
        dialog.FontSize = format.FontSize;
        // The hyperlink flag is removed from the mask handed to the font dialog. The mask the
        // dialog returns then replaces the format's mask, so only the flags the dialog reports are
        // applied.
        dialog.Mask = format.Mask & ~FormatFlags.Hyperlink;
        fInModalDialog = true;
        DialogResult result = dialog.ShowDialog(this);
        fInModalDialog = false;

        if (result == DialogResult.OK)
        {
            format.Style = dialog.Style;
            format.Baseline = dialog.Baseline;
            format.Color = dialog.Color;
            format.FontName = dialog.FontName;
            format.FontSize = dialog.FontSize;
            format.Mask = dialog.Mask;
            command.State = format;
            dialog.Dispose();
            return command;
        }
        dialog.Dispose();
        return null;
    }

    public bool CanEditHyperlink()
    {
        if (fWebBrowserOnTop)
        {
            return false;
        }

        else
        {
            // A caret inside a text element allows editing an existing link. A page or empty
            // selection allows inserting a new one.
            ScribbleSelection selection = (ScribbleSelection)Selection;
            if (selection.CursorElement != null)
            {
                return true;
            }
            else if ((selection is PageSelection) || selection.IsEmpty)
            {
                return true;
            }
        }
        return false;
    }

    public void EditHyperlink()
    {
        if (!CanEditHyperlink())
        {
            return;
        }

        string displayText = "";
        string url = "";
        ScribbleSelection selection = (ScribbleSelection)Selection;
        // A page selection or a caret on another page is reset to a caret on the displayed Page.
        // The link is then inserted there instead of replacing whole pages.
        if ((this.Selection is PageSelection) ||
            (this.Page != selection.CursorPage))
        {
            selection = CreateSelection(this.Page) as ScribbleSelection;
            this.Selection = selection;
        }

        if (selection.CursorElement != null)
        {
            TextElement textElement = selection.CursorElement;
            if (selection is ElementSelection)
            {
                // Uses the first selected element of the first selected page. A single range
                // supplies its plain text as the display text, while several ranges get the
                // Resources.SelectedText placeholder, which later keeps the text from being
                // replaced.
                ElementSelectionElement element = ((ElementSelection)selection)[0][0];
                Debug.Assert(element.Count > 0);
                int start = Math.Min(element[0].Anchor, element[0].Cursor);
                int count = Math.Abs(element[0].Anchor - element[0].Cursor);
                if (element.Count == 1)
                {
                    displayText = textElement.GetTextRange(start, count).PlainText;
                }
                else
                {
                    displayText = Resources.SelectedText;
                }
                // The link format is read over the whole range and is used only when it is marked
                // valid, meaning the range shares one link.
                Format elementFormat = textElement.GetCursorFormat(start, count);
                if (elementFormat.LinkValid)
                {
                    url = elementFormat.Link;
                }
            }
            else
            {
                int currentIndex = textElement.GetCursorCharacter(selection.Cursor).Index;
                Format currentFormat = textElement.GetCharacterFormat(currentIndex);
                // With only a caret on linked text, the link is widened to the full run of
                // adjacent characters that carry the same link string. That run becomes the
                // selection, so the dialog edits the whole link.
                if ((currentFormat.Link != null) && (currentFormat.Link.Length > 0))
                {
                    // find the start and end of the hyperlink, then set the selection
                    int min = currentIndex;
                    int max = currentIndex;
                    // Walks backward until a character with a different link is found, then steps
                    // forward one. Example: characters 2..4 are linked and the caret is on 3, so
                    // the walk checks 3, 2 and 1, and min ends at 2.
                    while (true)
                    {
                        if (textElement.GetCharacterFormat(min).Link != currentFormat.Link)
                        {
                            min++;
                            break;
                        }
                        else if (min == 0)
                        {
                            break;
                        }
                        min--;
                    }

                    // Walks forward the same way and stops at the last character. In the example,
                    // characters 4 and 5 are checked and max ends at 4.
                    while (true)
                    {
                        if (textElement.GetCharacterFormat(max).Link != currentFormat.Link)
                        {
                            max--;
                            break;
                        }
                        else if (max == (textElement.Characters - 1))
                        {
                            break;
                        }
                        max++;
                    }
                    // turn the character indexes into cursors
                    int fromStart = textElement.GetStartOfCharacterCursor(min);
                    // GetEndOfCharacterCursor plus one turns the last linked character into an
                    // exclusive end cursor for the range.
                    int fromEnd = textElement.GetEndOfCharacterCursor(max) + 1;
                    // do not select any trailing EOPs
                    while ((fromEnd > 0) &&
                        ((textElement[fromEnd - 1] == '\r') || (textElement[fromEnd - 1] == '\n')))
                    {
                        fromEnd--;
                    }
                    displayText = textElement.GetTextRange(fromStart, fromEnd - fromStart).PlainText;
                    url = currentFormat.Link;
                    this.Selection = ElementSelection.CreateSelection(selection.CursorPage, textElement, fromStart, fromEnd);
                }
            }
        }

        EditHyperlink dialog = new EditHyperlink();
        // An empty selection means a new link is being inserted, so the dialog title says Insert
        // rather than Edit.
        if (this.Selection.IsEmpty)
        {
            dialog.Text = Resources.InsertHyperlink;
        }
        else
        {
            dialog.Text = Resources.EditHyperlink;
        }
        dialog.DisplayText = displayText;
        dialog.Url = url;
        fInModalDialog = true;
        DialogResult result = dialog.ShowDialog(this);
        fInModalDialog = false;
        switch (result)
        {
        case DialogResult.OK:
            // OK with empty display text does nothing. Otherwise, all text and link changes go
            // into one batch.
            if (dialog.DisplayText.Length > 0)
            {
                BeginEditBatch();

                // Unless the display text is still the multi-range placeholder, the selected text
                // is replaced by the typed text. If it is the placeholder, only the link is
                // applied to the existing ranges.
                if (dialog.DisplayText != Resources.SelectedText)
                {
                    if (!(StylusMode is MouseMode))
                    {
                        StylusMode = new MouseMode();
                    }

                    // need to delete the selection and insert the new text
                    if (!this.Selection.IsEmpty)
                    {

                        EditElements edit1 = new EditElements(this);

                        this.Selection = edit1.Delete(this.Selection);
                        PushEdit(edit1);
                    }

                    EditElements edit2 = new EditElements(this);

                    // The typed text is inserted as plain text with the current attributes, and
                    // the cursor ends just after it.
                    this.Selection = edit2.Insert(this.Selection,
                                    TextElement.CreateTextRangeFromPlainText(dialog.DisplayText, fCurrentAttributes, 0, 0));
                    PushEdit(edit2);
                    TextElement textElement = ((ScribbleSelection)this.Selection).CursorElement;
                    int currentIndex = ((ScribbleSelection)this.Selection).Cursor;
                    ChangeSelection editSelection = new ChangeSelection(this);
                    // The inserted text is selected by counting back its length from the cursor.
                    // Example: inserting "docs" with the cursor ending at 14 selects 10..14, so
                    // the following link format covers exactly that text.
                    this.Selection = editSelection.Do(this.Selection,
                            ElementSelection.CreateSelection(((ScribbleSelection)this.Selection).CursorPage, textElement, currentIndex -
                            dialog.DisplayText.Length, currentIndex));
                    PushEdit(editSelection);
                }
                // The link is applied to whatever is now selected, through the same ExecuteCommand
                // path as other formatting.
                FormatCommand formatCommand = new FormatCommand();
                formatCommand.State.Link = dialog.Url;
                ExecuteCommand(formatCommand);
                EndEditBatch();
            }
            break;
        // The dialog's Abort result clears the link by applying an empty Link to the current
        // selection. Any other result, such as Cancel, changes nothing.
        case DialogResult.Abort:
            FormatCommand deleteCommand = new FormatCommand();
            deleteCommand.State.Link = "";
            ExecuteCommand(deleteCommand);
            break;
        }
        dialog.Dispose();
    }

    /// <summary>
    /// Returns true if a form is being shown modally on behalf of this control.
    /// </summary>
    /// <remarks>
    /// This value is set to true before calling <see cref="Form.ShowDialog()"/> and false when it returns.
    /// </remarks>
    [Browsable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public virtual bool InModalDialog
    {
        get
        {
            return fInModalDialog;
        }
    }

    /// <summary>
    /// Creates the flag tooltip in an inactive state and anchors the control to the bottom-right of
    /// its parent.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.fFlagToolTip = new System.Windows.Forms.ToolTip(this.components);
        this.SuspendLayout();
        //
        // fFlagToolTip
        //
        this.fFlagToolTip.Active = false;
        this.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.ResumeLayout(false);
    }
    public override System.ComponentModel.ISite Site
    {
        get
        {
            return base.Site;
        }
        // DesignMode depends on the new site, so it is checked after base.Site is set. When sited
        // in a designer, the document's background ink analysis is stopped.
        set
        {
            base.Site = value;
            if (DesignMode)
            {
                Document.StopBackgroundAnalysis();
            }
        }
    }

    /// <summary>
    /// While a column is being resized, a focus rectangle is drawn over the column outline after
    /// the normal painting, so it appears on top.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        if (Overlay.CurrentMode is ColumnSizeMode)
        {
            ColumnSizeMode mode = Overlay.CurrentMode as ColumnSizeMode;

            IntPtr hdc = e.Graphics.GetHdc();
            // The column rectangle is in ink space and is converted to pixels before being copied
            // into a Win32 RECT for DrawFocusRect.
            System.Drawing.Rectangle rect = mode.ColumnRectangle, pixelRect = InkSpaceToPixel(rect);
            Win32.RECT winRect = new Win32.RECT();
            winRect.left = pixelRect.Left;
            winRect.top = pixelRect.Top;
            winRect.right = pixelRect.Right;
            winRect.bottom = pixelRect.Bottom;
            Win32.DrawFocusRect(hdc, ref winRect);
            // The device context taken from the Graphics must be released before that Graphics
            // object is used again by later painting code.
            e.Graphics.ReleaseHdc(hdc);
        }
    }
}
}
