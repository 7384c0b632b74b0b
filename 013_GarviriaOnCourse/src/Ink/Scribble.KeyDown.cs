/*
 * Turns key presses on the note surface into caret movement, selection, paging, search, link
 * editing, formatting and zoom, and lets Ctrl plus an arrow push selected elements around by
 * replaying drag-and-drop events. OnKeyDown first checks whether the press should start a keyboard
 * move. Once the overlay is in KeyboardMoveMode, each arrow shifts the move point by a grid step
 * and re-sends drag-over, while every other press goes through one switch on the exact key
 * combination. Formatting shortcuts read the current state with GetCommandStatus, set or flip one
 * attribute, mask the command to it and run it. ControlDelete and ControlBackspace build a
 * word-sized selection, record it as a ChangeSelection edit and then delete it, all inside one
 * edit batch.
 */
using System;
using System.Data;
using System.Web;
using System.Xml.Xsl;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using Microsoft.Ink;
using Microsoft.Win32;
using Garviria.OnCourse.Ink.EditOperations;

namespace Garviria.OnCourse.Ink {
    public partial class Scribble : Doodle {
        #region Methods
        /// <summary>
        /// Runs in two stages on every key press, and base.OnKeyDown is always called at the end
        /// with e.Handled as left by whichever branch ran. The first stage may switch the overlay
        /// into KeyboardMoveMode. Because the second stage tests the mode again, the arrow press
        /// that starts a move also takes the first step.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e) {
            // A null result here is not guarded, and several later branches dereference it
            // directly.
            ScribbleSelection selected = Selection as ScribbleSelection;

            // Handling keyboard-based element dragging.
            if (e.Control && !(Overlay.CurrentMode is SelectionMode) &&
                (selected.CursorElement == null) && (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right ||
                e.KeyCode == Keys.Down || e.KeyCode == Keys.Up) && !(Overlay.CurrentMode is KeyboardMoveMode) &&
                (Selection is ElementSelection)) {
                // When the selection belongs to a page other than the one shown, the selection is
                // reapplied, scrolled into view and its box refreshed. This must happen before the
                // bounding box is read a few lines down.
                if (Page != (Selection as ScribbleSelection).CursorPage) {
                    SetSelection(Selection, true, true);
                    EnsureSelectionVisible();
                    UpdateSelectionBoundingBox();
                }

                // Handlers of the dragging event can cancel the move by setting Cancel, and then
                // no mode change or drag event happens.
                CancelEventArgs args = new CancelEventArgs();
                OnSelectionDragging(args);

                if (!args.Cancel) {

                    // The drag payload is built from the top-left corner of the selection's
                    // current bounding box.
                    IDataObject data = GetDataObject(GetSelectionBoundingBox(Selection, false).Location);
                    Point p = Point.Empty;
                    // Element payloads carry their own start point in the metadata string, and any
                    // other payload starts from the caret placement instead.
                    if (data is ElementData) {
                        ElementData elementData = data as ElementData;
                        ElementData.MetaData meta = ElementData.MetaData.FromString((String)elementData.GetData(ElementData.MetaDataFormat.Name));
                        p = meta.OriginalPoint;
                    } else {
                        p = fCaretPlacement.Location;
                    }

                    // Moves are routed through the normal drag-and-drop handlers. Setting the mode
                    // first and then raising OnDragEnter at the screen position of the move point
                    // makes the keyboard move look like the start of a mouse drag.
                    KeyboardMoveMode kmode = new KeyboardMoveMode(p, data);
                    Overlay.CurrentMode = kmode;

                    Point screen = PointToScreen(InkSpaceToPixel(kmode.MovePoint));
                    DragEventArgs eargs = new DragEventArgs(kmode.Data, 8, screen.X, screen.Y,
                        DragDropEffects.Move, DragDropEffects.Move);
                    OnDragEnter(eargs);
                }
            }

            // While a keyboard move is active, every key is handled here and none of the shortcut
            // switch below runs.
            if (Overlay.CurrentMode is KeyboardMoveMode) {
                KeyboardMoveMode kmode = Overlay.CurrentMode as KeyboardMoveMode;
                // The horizontal step is the vertical line spacing and the vertical step is the
                // horizontal line spacing. A zero spacing means the stationery has no such lines
                // and falls back to DEFAULT_SNAP. For example, a horizontal spacing of 500 with a
                // vertical spacing of 0 makes Up move 500 ink units and Left move DEFAULT_SNAP.
                int w = Page.Stationery.VerticalLineSpaceBetween;
                int h = Page.Stationery.HorizontalLineSpaceBetween;
                if (w == 0) {
                    w = DEFAULT_SNAP;
                }
                if (h == 0) {
                    h = DEFAULT_SNAP;
                }
                // Shift replaces both steps with one screen pixel converted to ink space, so the
                // fine step grows in ink units as the zoom goes down.
                if (e.Shift) {
                    w = PixelToInkSpaceX(1);
                    h = PixelToInkSpaceY(1);
                }
                // Non-arrow keys leave the point unchanged, but they still re-send drag-over below
                // and are marked handled.
                switch (e.KeyCode) {
                    case Keys.Left:
                        kmode.X = kmode.X - w;
                        break;
                    case Keys.Right:
                        kmode.X = kmode.X + w;
                        break;
                    case Keys.Up:
                        kmode.Y = kmode.Y - h;
                        break;
                    case Keys.Down:
                        kmode.Y = kmode.Y + h;
                        break;
                }

                // The new ink-space point is converted to pixels and then to screen coordinates,
                // since DragEventArgs positions are in screen coordinates.
                Point screen = PointToScreen(InkSpaceToPixel(kmode.MovePoint));
                DragEventArgs eargs = new DragEventArgs(kmode.Data, 8, screen.X, screen.Y,
                    DragDropEffects.Move, DragDropEffects.Move);
                OnDragOver(eargs);
                e.Handled = true;
            } else {

                // Handled is preset to true, and only the default case and the Shift+Enter
                // fallback reset it. The switch is on KeyData, so modifiers must match exactly:
                // Ctrl+Alt+Left, for example, matches no case and stays unhandled.
                FormatCommand c = new FormatCommand();
                e.Handled = true;
                switch (e.KeyData) {
                    case Keys.Control | Keys.Shift | Keys.A:
                        SelectPage(Page);
                        break;
                    case Keys.Control | Keys.Shift | Keys.C:
                    case Keys.Control | Keys.Shift | Keys.Insert:
                        CopyAsText();
                        break;
                    case Keys.Control | Keys.F:
                    case Keys.BrowserSearch:
                        Find();
                        break;
                    case Keys.F3:
                        FindNext(false);
                        break;
                    case Keys.Shift | Keys.F3:
                        FindNext(true);
                        break;

                    case Keys.Control | Keys.K:
                        EditHyperlink();
                        break;

                    // Page navigation.
                    case Keys.Next:
                        PageDown(false);
                        break;
                    case Keys.Shift | Keys.Next:
                        PageDown(true);
                        break;
                    case Keys.Control | Keys.Tab:
                    // Keys.F6 | Keys.Control is the same value as Control+F6, so Ctrl+Tab, Ctrl+F6
                    // and Ctrl+PageDown all go to the next page.
                    case Keys.F6 | Keys.Control:
                    case Keys.Control | Keys.Next:
                        NextPage(false);
                        break;
                    case Keys.Control | Keys.Shift | Keys.Next:
                        NextPage(true);
                        break;
                    case Keys.Prior:
                        PageUp(false);
                        break;
                    case Keys.Shift | Keys.Prior:
                        PageUp(true);
                        break;
                    case Keys.Control | Keys.Prior:
                    case Keys.Control | Keys.Shift | Keys.Tab:
                    case Keys.Control | Keys.F6 | Keys.Shift:
                        PreviousPage(false);
                        break;
                    case Keys.Control | Keys.Shift | Keys.Prior:
                        PreviousPage(true);
                        break;

                    // Navigation using the arrows.
                    case Keys.Left:
                        PreviousCharacter(false, 1);
                        break;
                    case Keys.Shift | Keys.Left:
                        PreviousCharacter(true, 1);
                        break;
                    // Ctrl+Left and Ctrl+Shift+Left pass opposite flag pairs to PreviousWord, and
                    // the Right cases mirror this with NextWord.
                    case Keys.Control | Keys.Left:
                        PreviousWord(true, false);
                        break;
                    case Keys.Control | Keys.Shift | Keys.Left:
                        PreviousWord(false, true);
                        break;
                    case Keys.Right:
                        NextCharacter(false, 1);
                        break;
                    case Keys.Shift | Keys.Right:
                        NextCharacter(true, 1);
                        break;
                    case Keys.Control | Keys.Right:
                        NextWord(true, false);
                        break;
                    case Keys.Control | Keys.Shift | Keys.Right:
                        NextWord(false, true);
                        break;
                    case Keys.Up:
                        LineUp(false, false);
                        break;
                    case Keys.Control | Keys.Up:
                        LineUp(true, false);
                        break;
                    // Shift+Up and Ctrl+Shift+Up both reach the same call, so Ctrl adds nothing
                    // when extending the selection by line. The Down cases behave the same way.
                    case Keys.Shift | Keys.Up:
                    case Keys.Control | Keys.Shift | Keys.Up:
                        LineUp(false, true);
                        break;
                    case Keys.Down:
                        LineDown(false, false);
                        break;
                    case Keys.Control | Keys.Down:
                        LineDown(true, false);
                        break;
                    case Keys.Shift | Keys.Down:
                    case Keys.Control | Keys.Shift | Keys.Down:
                        LineDown(false, true);
                        break;
                    case Keys.Home:
                        StartOfLine(false);
                        break;
                    case Keys.Shift | Keys.Home:
                        StartOfLine(true);
                        break;
                    case Keys.Control | Keys.Home:
                        StartOfPage(false);
                        break;
                    case Keys.Control | Keys.Shift | Keys.Home:
                        StartOfPage(true);
                        break;
                    case Keys.End:
                        EndOfLine(false);
                        break;
                    case Keys.Shift | Keys.End:
                        EndOfLine(true);
                        break;
                    case Keys.Control | Keys.End:
                        EndOfPage(false);
                        break;
                    case Keys.Control | Keys.Shift | Keys.End:
                        EndOfPage(true);
                        break;
                    case Keys.Delete:
                        Delete(1);
                        break;
                    case Keys.Control | Keys.Delete:
                        ControlDelete(selected);
                        break;
                    case Keys.Back:
                    case Keys.Shift | Keys.Back:
                        Backspace(1);
                        break;
                    case Keys.Control | Keys.Back:
                        ControlBackspace(selected);
                        break;
                    case Keys.Enter:
                        InsertParagraphBreak();
                        break;
                    case Keys.Shift | Keys.Enter:
                        // In selection mode Shift+Enter is left unhandled, so base.OnKeyDown and
                        // other listeners still see it.
                        if (!(Overlay.CurrentMode is SelectionMode)) {
                            InsertLineBreak();
                        } else {
                            e.Handled = false;
                        }
                        break;
                    case Keys.Tab:
                        // With a text caret, Tab inserts a column break only when nothing is
                        // selected and the caret is past the start of its paragraph. Otherwise it
                        // raises the paragraph level by one.
                        if ((Selection as ScribbleSelection).CursorElement != null) {
                            if (selected.IsEmpty && (selected.CursorElement.GetCursorParagraph(selected.Cursor).Offset > 0)) {
                                InsertColumnBreak();
                            } else {
                                // The current text attributes are saved and restored around the
                                // level edit, so typing afterward uses the attributes that were in
                                // effect before Tab.
                                TextAttributes old = fCurrentAttributes;
                                EditLevel aedit = new EditLevel(this);
                                Selection = aedit.Do(Selection, 1);
                                PushEdit(aedit);
                                fCurrentAttributes = old;
                                EnsureSelectionVisible();
                            }
                        } else if (Selection is ElementSelection) {
                            NextWord(true, false);
                        } else {
                            NextCharacter(false, 1);
                        }
                        break;
                    case Keys.Shift | Keys.Tab:
                        // Shift+Tab on an empty selection in a level-0 paragraph undoes a column
                        // with EditColumn(-1), because there is no level left to lower. Any other
                        // caret position lowers the level by one.
                        if (selected.IsEmpty &&
                           selected.CursorElement != null &&
                           selected.CursorElement.GetParagraphLevel(selected.CursorElement.GetCursorParagraph(selected.Cursor).Index) == 0) {
                            EditColumn col = new EditColumn(this);
                            Selection = col.Do(selected, -1);
                            PushEdit(col);
                            EnsureSelectionVisible();
                        } else if (selected.CursorElement != null) {
                            TextAttributes old = fCurrentAttributes;
                            EditLevel aedit = new EditLevel(this);
                            Selection = aedit.Do(Selection, -1);
                            PushEdit(aedit);
                            fCurrentAttributes = old;
                            EnsureSelectionVisible();
                        } else if (Selection is ElementSelection) {
                            PreviousWord(true, false);
                        } else if (!(Overlay.CurrentMode is SelectionMode)) {
                            PreviousCharacter(false, 1);
                        }
                        break;
                    case Keys.Control | Keys.B:
                        GetCommandStatus(c);
                        // The toggle turns bold on when the selection is mixed (BoldValid false)
                        // or not bold, and off only when all of it is bold. The mask limits the
                        // command to this one attribute, so the other fields GetCommandStatus
                        // filled in are not applied. Italic and underline follow the same pattern.
                        c.State.Bold = !c.State.BoldValid || !c.State.Bold;
                        c.State.Mask = FormatFlags.Bold;
                        ExecuteCommand(c);
                        break;
                    case Keys.Control | Keys.I:
                        GetCommandStatus(c);
                        c.State.Italic = !c.State.ItalicValid || !c.State.Italic;
                        c.State.Mask = FormatFlags.Italic;
                        ExecuteCommand(c);
                        break;
                    case Keys.Control | Keys.U:
                        GetCommandStatus(c);
                        c.State.Underline = !c.State.UnderlineValid || !c.State.Underline;
                        c.State.Mask = FormatFlags.Underline;
                        ExecuteCommand(c);
                        break;
                    case Keys.Control | Keys.Shift | Keys.Oemplus:
                        GetCommandStatus(c);
                        // Ctrl+Shift+Plus toggles subscript and Ctrl+Plus toggles superscript. If
                        // the text is mixed or in the other baseline, it is set to the requested
                        // one rather than to Normal.
                        if (!c.State.BaselineValid || c.State.Baseline != Baseline.Subscript) {
                            c.State.Baseline = Baseline.Subscript;
                        } else {
                            c.State.Baseline = Baseline.Normal;
                        }
                        c.State.Mask = FormatFlags.Baseline;
                        ExecuteCommand(c);
                        break;
                    case Keys.Control | Keys.Oemplus:
                        GetCommandStatus(c);
                        if (!c.State.BaselineValid || c.State.Baseline != Baseline.Superscript) {
                            c.State.Baseline = Baseline.Superscript;
                        } else {
                            c.State.Baseline = Baseline.Normal;
                        }
                        c.State.Mask = FormatFlags.Baseline;
                        ExecuteCommand(c);
                        break;
                    case Keys.Control | Keys.Shift | Keys.B:
                    case Keys.Control | Keys.Decimal:
                    case Keys.Control | Keys.Shift | Keys.L:
                        GetCommandStatus(c);
                        // Bullets are switched off only when the whole selection already uses
                        // bullets, and any other state, mixed included, turns them on. The
                        // numbered list case below works the same way.
                        if (c.State.ListFormat != ListFormat.Bullet || !c.State.ListFormatValid) {
                            c.State.ListFormat = ListFormat.Bullet;
                        } else {
                            c.State.ListFormat = ListFormat.None;
                        }
                        c.State.Mask = FormatFlags.ListFormat;
                        ExecuteCommand(c);
                        break;
                    case Keys.Control | Keys.Shift | Keys.N:
                    case Keys.Control | Keys.Shift | Keys.O:
                        GetCommandStatus(c);
                        if (c.State.ListFormat != ListFormat.Numbered || !c.State.ListFormatValid) {
                            c.State.ListFormat = ListFormat.Numbered;
                        } else {
                            c.State.ListFormat = ListFormat.None;
                        }
                        c.State.Mask = FormatFlags.ListFormat;
                        ExecuteCommand(c);
                        break;
                    case Keys.Control | Keys.L:
                        GetCommandStatus(c);
                        // Alignment keys do not toggle. When the paragraphs are already uniformly
                        // left-aligned, no command is executed at all. Right and center alignment
                        // follow the same rule.
                        if (c.State.Alignment != Alignment.Left || !c.State.AlignmentValid) {
                            c.State.Alignment = Alignment.Left;
                            c.State.Mask = FormatFlags.Alignment;
                            ExecuteCommand(c);
                        }
                        break;
                    case Keys.Control | Keys.R:
                        GetCommandStatus(c);
                        if (c.State.Alignment != Alignment.Right || !c.State.AlignmentValid) {
                            c.State.Alignment = Alignment.Right;
                            c.State.Mask = FormatFlags.Alignment;
                            ExecuteCommand(c);
                        }
                        break;
                    case Keys.Control | Keys.E:
                        GetCommandStatus(c);
                        if (c.State.Alignment != Alignment.Center || !c.State.AlignmentValid) {
                            c.State.Alignment = Alignment.Center;
                            c.State.Mask = FormatFlags.Alignment;
                            ExecuteCommand(c);
                        }
                        break;
                    case Keys.Control | Keys.OemCloseBrackets:
                    case Keys.Control | Keys.Shift | Keys.OemPeriod:
                        GetCommandStatus(c);
                        // The size grows by one point and is capped at 72, so 71.5 becomes 72 and
                        // 72 stays 72.
                        c.State.FontSize = System.Math.Min(72.0f, c.State.FontSize + 1.0f);
                        c.State.Mask = FormatFlags.FontSize;
                        ExecuteCommand(c);
                        break;
                    case Keys.Control | Keys.OemOpenBrackets:
                    case Keys.Control | Keys.Shift | Keys.Oemcomma:
                        GetCommandStatus(c);
                        // The size shrinks by one point with a floor of 8. A size already below
                        // that is raised, since 6 gives Max(8, 5) = 8.
                        c.State.FontSize = System.Math.Max(8.0f, c.State.FontSize - 1.0f);
                        c.State.Mask = FormatFlags.FontSize;
                        ExecuteCommand(c);
                        break;
                    // Zoom uses the numeric keypad plus, minus and multiply keys, and multiply
                    // resets the zoom factor to 1.0.
                    case Keys.Control | Keys.Alt | Keys.Add:
                        ZoomIn();
                        break;
                    case Keys.Control | Keys.Alt | Keys.Subtract:
                        ZoomOut();
                        break;
                    case Keys.Control | Keys.Alt | Keys.Multiply:
                        Zoom = 1.0f;
                        break;
                    default:
                        e.Handled = false;
                        break;
                }
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Deletes from the caret forward to a word boundary. A selection covering that span is
        /// computed first and pushed as a ChangeSelection edit, and then Delete(1) removes it. When
        /// the caret is absent or at the last position, no range is built and Delete(1) acts on the
        /// selection as it stands. Both steps run between BeginEditBatch and EndEditBatch.
        /// </summary>
        private void ControlDelete(ScribbleSelection selected) {
            BeginEditBatch();
            if (selected.CursorElement != null && selected.Cursor < selected.CursorElement.Length - 1) {
                // Select up to the beginning of the next word
                CursorRange cursorWord = selected.CursorElement.GetCursorWord(selected.Cursor);
                // The anchor is the caret itself when it lies inside the word, and the end is the
                // end of that word range.
                int anchor = Math.Max(cursorWord.Cursor, selected.Cursor);
                int cursor = cursorWord.Cursor + cursorWord.Length;
                // For a selection made up only of text ranges, deletion starts at the start of the
                // first range rather than at the caret.
                if (selected is ElementSelection &&
                    (selected as ElementSelection).IsAllTextRanges) {
                    ElementSelectionRange range = (selected as ElementSelection)[0][0][0];
                    anchor = Math.Min(range.Anchor, range.Cursor);
                }

                bool trailingWhitespace = true;
                // The whitespace after the word is kept, and then trimmed below, unless the anchor
                // is at position 0 or at the first character of a word.
                if (anchor == 0 || ((!char.IsWhiteSpace(selected.CursorElement[anchor]) && char.IsWhiteSpace(selected.CursorElement[anchor - 1])))) {
                    trailingWhitespace = false;
                }

                // Starting on whitespace skips the whole whitespace run and extends the end to the
                // end of the word that follows it.
                if (char.IsWhiteSpace(selected.CursorElement[anchor])) {
                    if (anchor < selected.CursorElement.Length) {
                        cursor = anchor;
                        while (cursor < selected.CursorElement.Length && char.IsWhiteSpace(selected.CursorElement[cursor])) {
                            cursor++;
                        }
                        cursorWord = selected.CursorElement.GetCursorWord(cursor);
                        cursor = cursorWord.Cursor + cursorWord.Length;
                    }
                }

                // An end that lands on the start of a line also gets trimmed, so the deletion does
                // not reach back into the end of the previous line.
                if (!trailingWhitespace && selected.CursorElement.GetStartOfLineCursor(selected.CursorElement.GetCursorLine(cursor).Index) == cursor) {
                    trailingWhitespace = true;
                }

                // Trimming steps back over trailing whitespace and stops just after the last
                // non-whitespace character. With "foo bar", the caret at 1 and a word range of 0
                // to 3, the anchor is 1 and the end is 3; the end steps to 2, which holds 'o',
                // then returns to 3, so "oo" is deleted.
                if (trailingWhitespace && cursor > 0) {
                    // Strip the ending whitespace
                    cursor--;
                    while (cursor > 0 && char.IsWhiteSpace(selected.CursorElement[cursor])) {
                        cursor--;
                    }
                    cursor++;
                }

                // The selection change is recorded as its own edit before the delete, so the
                // deletion applies to exactly this range.
                Selection newSel = ElementSelection.CreateSelection(selected.CursorPage, selected.CursorElement, anchor, cursor);
                ChangeSelection change = new ChangeSelection(this);
                Selection = change.Do(Selection, newSel);
                PushEdit(change);
            }
            Delete(1);
            EndEditBatch();
        }

        /// <summary>
        /// Deletes backward from the caret to a word start, mirroring ControlDelete. It looks up
        /// the word holding the character before the caret, selects back to that word's start
        /// through a ChangeSelection edit and calls Backspace(1), all inside one edit batch. When
        /// the caret is at 0 or absent, only Backspace(1) runs.
        /// </summary>
        private void ControlBackspace(ScribbleSelection selected) {
            BeginEditBatch();
            if (selected.CursorElement != null && selected.Cursor > 0) {
                // Select up to the beginning of the current word
                CursorRange cursorWord = selected.CursorElement.GetCursorWord(selected.Cursor - 1);
                int anchor = cursorWord.Cursor;
                // The end is capped at the caret, so text after the caret in the same word is not
                // removed.
                int cursor = Math.Min(cursorWord.Cursor + cursorWord.Length, selected.Cursor);
                if (selected is ElementSelection &&
                    (selected as ElementSelection).IsAllTextRanges) {
                    ElementSelectionRange range = (selected as ElementSelection)[0][0][0];
                    cursor = Math.Max(range.Anchor, range.Cursor);
                }

                bool trailingWhitespace = false;
                // A caret sitting right after a word and before whitespace marks the whitespace in
                // front of the word for removal as well.
                if (!char.IsWhiteSpace(selected.CursorElement[cursor - 1]) && char.IsWhiteSpace(selected.CursorElement[cursor])) {
                    trailingWhitespace = true;
                } else if (char.IsWhiteSpace(selected.CursorElement[cursor - 1])) {
                    if (anchor > 0) {
                        while (anchor > 0 && char.IsWhiteSpace(selected.CursorElement[anchor])) {
                            anchor--;
                        }
                        cursorWord = selected.CursorElement.GetCursorWord(anchor);
                        anchor = cursorWord.Cursor;
                    }
                }

                // A word that starts a line keeps the anchor there, so the deletion never joins
                // the line to the one before it.
                if (trailingWhitespace && selected.CursorElement.GetStartOfLineCursor(selected.CursorElement.GetCursorLine(anchor).Index) == anchor) {
                    trailingWhitespace = false;
                }

                // This walks the anchor back to just after the previous non-whitespace character.
                // In "foo bar baz" with the caret at 7 and a word range starting at 4, the anchor
                // moves to 3, then to 2 ('o'), then back to 3, so " bar" is deleted and "foo baz"
                // remains.
                if (trailingWhitespace && anchor > 0) {
                    // Strip the ending whitespace
                    anchor--;
                    while (anchor > 0 && char.IsWhiteSpace(selected.CursorElement[anchor])) {
                        anchor--;
                    }
                    anchor++;
                }

                Selection newSel = ElementSelection.CreateSelection(selected.CursorPage, selected.CursorElement, anchor, cursor);
                ChangeSelection change = new ChangeSelection(this);
                Selection = change.Do(Selection, newSel);
                PushEdit(change);
            }
            Backspace(1);
            EndEditBatch();
        }
        #endregion
    }
}
