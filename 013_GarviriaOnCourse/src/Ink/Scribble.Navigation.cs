/*
 * Turns keyboard navigation into caret, selection or scroll changes on a notebook page, and
 * prepares a page's web content for the embedded browser. In drawing, lasso and eraser stylus
 * modes the arrow keys only scroll the view. Otherwise each method computes a target, either as a
 * character cursor in the current text element (passed to MoveToCursor) or as a page point (passed
 * to MoveToPoint). These targets read the shared caret state in fCaretPlacement and fCaretGuide
 * and the scroll state in fHScrollPos, fVScrollPos, fSmallChange, fLargeChange and fScrollMax.
 * When the word and line methods are called with move set, they shift a non-empty selection by one
 * ruled-line spacing and snap it. LoadWebParts wraps matching search terms in marker spans before
 * ShowWebParts loads them; the browser's document-complete event, queued back onto the control,
 * then restores the HTML selection and reruns highlighting.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Text;
using Garviria.OnCourse.Web;

namespace Garviria.OnCourse.Ink
{
	public partial class Scribble : Doodle
	{
		/// <summary>
		/// Left-arrow step. The result comes from whichever move call is chosen; the scroll-only
		/// branch always returns true.
		/// </summary>
		private bool PreviousCharacter(bool select, int repeat)
		{
			// In these stylus modes there is no caret to move, so the key scrolls left by one
			// small step, clamped at zero. For example, position 300 with a small change of 500
			// goes to 0.
			if (StylusMode is WritingInstrumentMode || StylusMode is LassoMode || StylusMode is EraserMode) {
				if (fHScrollPos > 0) {
					int scrollPosition = Math.Max(fHScrollPos - fSmallChange.Width, 0);
					SetScrollPosition(scrollPosition, fVScrollPos);
				}
				return true;
			}

			// The as-cast result is dereferenced directly, so Selection is expected to be a
			// ScribbleSelection here.
			Page page = (Selection as ScribbleSelection).CursorPage;
			// With a whole page selected, shift extends by a page upward, while a plain press
			// collapses to the page's default caret position.
			if (Selection is PageSelection) {
				if (select)
					return PageUp(select);

				return MoveToPoint(page, DefaultCaretPosition(page), false, true, true, true);
			}

			// The horizontal step is one column of the stationery's vertical rules, or
			// DEFAULT_SNAP when the page has none. The y stays on fCaretGuide so repeated moves
			// keep the same line.
			int lineSpacing = page.Stationery.VerticalLineStyle != StationeryLineStyle.None
				? page.Stationery.VerticalLineSpaceBetween : Scribble.DEFAULT_SNAP;
			int x = fCaretPlacement.X - lineSpacing;
			int y = fCaretGuide.Y;
			ScribbleSelection selection = Selection as ScribbleSelection;
			if (selection.CursorElement != null) {
				// A plain press on a text range collapses it to its start, the smaller of anchor
				// and cursor, instead of moving one character.
				if (selection is ElementSelection && !select) {
					ElementSelectionPage selectionPage = ((ElementSelection)selection)[0];
					ElementSelectionElement selectionElement = selectionPage[0];
					ElementSelectionRange selectionRange = selectionElement[0];
					return MoveToCursor(selectionPage.Page, selectionElement.Element as TextElement,
						Math.Min(selectionRange.Anchor, selectionRange.Cursor), select, true, true);
				}

				// Inside text, the cursor steps back repeat characters, clamped so it stops at 0.
				// For example, cursor 2 with repeat 5 moves to 0.
				if (selection.Cursor > 0) {
					repeat = Math.Min(selection.Cursor, repeat);
					return MoveToCursor(selection.CursorPage, selection.CursorElement,
						selection.Cursor - repeat, select, true, true);
				}

				// At the start of the element the caret leaves it, aiming one column left of the
				// element's bounding box.
				x = selection.CursorElement.BoundingBox.Left - lineSpacing;
			}
			return MoveToPoint(selection.CursorPage, new Point(x, y), select, true, true, true);
		}

		/// <summary>
		/// Mirror of PreviousCharacter, moving right.
		/// </summary>
		private bool NextCharacter(bool select, int repeat)
		{
			if (StylusMode is WritingInstrumentMode || StylusMode is LassoMode || StylusMode is EraserMode) {
				// Scrolls only while the visible area falls short of the right edge. For example,
				// with max 20000, visible 8000 and position 11000, adding a small change of 2000
				// clamps to 12000.
				if (fHScrollPos + fLargeChange.Width < fScrollMax.Width) {
					int scrollPosition = Math.Min(fHScrollPos + fSmallChange.Width,
						fScrollMax.Width - fLargeChange.Width);
					SetScrollPosition(scrollPosition, fVScrollPos);
				}
				return true;
			}

			Page page = (Selection as ScribbleSelection).CursorPage;
			if (Selection is PageSelection) {
				if (select)
					return PageDown(select);

				return MoveToPoint(page, DefaultCaretPosition(page), false, true, true, true);
			}

			int lineSpacing = page.Stationery.VerticalLineStyle != StationeryLineStyle.None
				? page.Stationery.VerticalLineSpaceBetween : Scribble.DEFAULT_SNAP;
			int x = fCaretPlacement.X + lineSpacing;
			int y = fCaretGuide.Y;
			ScribbleSelection selection = Selection as ScribbleSelection;
			if (selection.CursorElement != null) {
				if (selection is ElementSelection && !select) {
					ElementSelectionPage selectionPage = ((ElementSelection)selection)[0];
					ElementSelectionElement selectionElement = selectionPage[0];
					ElementSelectionRange selectionRange = selectionElement[0];
					return MoveToCursor(selectionPage.Page, selectionElement.Element as TextElement,
						Math.Max(selectionRange.Anchor, selectionRange.Cursor), select, true, true);
				}

				// Length is the cursor position after the last character. For example, Length 10,
				// cursor 8 and repeat 5 move the cursor to 10.
				if (selection.Cursor < selection.CursorElement.Length) {
					repeat = Math.Min(selection.CursorElement.Length - selection.Cursor, repeat);
					return MoveToCursor(selection.CursorPage, selection.CursorElement,
						selection.Cursor + repeat, select, true, true);
				}

				// At the end of the text the caret exits one column to the right of the element.
				x = selection.CursorElement.BoundingBox.Right + lineSpacing;
			} else if (selection is ElementSelection && select && fCaretPlacement.X == SelectionBoundingBox.X) {
				x = SelectionBoundingBox.Right + lineSpacing;
				y = SelectionBoundingBox.Bottom;
			}
			return MoveToPoint(selection.CursorPage, new Point(x, y), select, true, true, true);
		}

		/// <summary>
		/// With move set, a non-empty selection outside text is shifted one column left instead of
		/// moving the caret; select extends the selection.
		/// </summary>
		private bool PreviousWord(bool move, bool select)
		{
			ScribbleSelection selection = Selection as ScribbleSelection;
			if (Selection is PageSelection) {
				if (select)
					return PageUp(select);

				return MoveToPoint(selection.CursorPage, DefaultCaretPosition(selection.CursorPage),
					false, true, true, true);
			} else if (selection.CursorElement != null) {
				int cursor = selection.Cursor;
				// At the start of an element there is no previous word, so a single character step
				// carries the caret out of it.
				if (cursor == 0)
					return PreviousCharacter(select, 1);

				// Without shift, the search starts from the earlier end of the range, so an
				// existing selection collapses toward its start.
				if (!select && selection is ElementSelection)
					cursor = Math.Min(((ElementSelection)selection)[0][0][0].Anchor, cursor);

				// Looking up the word at cursor minus one lands on the start of the word before
				// the caret, even when the caret sits just after that word.
				cursor = selection.CursorElement.GetCursorWord(Math.Max(0, cursor - 1)).Cursor;
				return MoveToCursor(selection.CursorPage, selection.CursorElement, cursor, select, true, true);
			} else if (!selection.IsEmpty && move) {
				int lineSpacing = selection.CursorPage.Stationery.VerticalLineSpaceBetween;
				if (lineSpacing == 0)
					lineSpacing = Scribble.DEFAULT_SNAP;

				Rectangle oldBB = SelectionBoundingBox;
				Rectangle newBB = oldBB;
				newBB.Offset(-lineSpacing, 0);

				// snapDX keeps the offset between the visible box and the elements' snap
				// rectangle, so the snap rectangle aligns rather than the box edge. For example,
				// box left 1000 and snap left 1100 give -100.
				int snapDX = 0;
				if (selection is ElementSelection) {
					Rectangle snapRec = GetSnapRectangle((ElementSelection)selection);
					snapDX = oldBB.Left - snapRec.Left;
				}

				// Snap aligns on left and bottom, but only the snapped X is applied, so the move
				// stays horizontal.
				SnapInfo si = Snap(Selection, newBB, SnapLocations.All, SnapLocations.Left | SnapLocations.Bottom);
				newBB.X = si.SourceRectangle.X + snapDX;

				MoveSelection(oldBB, newBB);
				return true;
			} else
				return PreviousCharacter(select, 1);
		}

		/// <summary>
		/// Mirror of PreviousWord, moving right.
		/// </summary>
		private bool NextWord(bool move, bool select)
		{
			ScribbleSelection selection = Selection as ScribbleSelection;
			if (Selection is PageSelection) {
				if (select)
					return PageDown(select);

				return MoveToPoint(selection.CursorPage, DefaultCaretPosition(selection.CursorPage),
					false, true, true, true);
			} else if (selection.CursorElement != null) {
				int cursor = selection.Cursor;
				if (cursor == selection.CursorElement.Length) // cursor is beyond last character
					return NextCharacter(select, 1);

				// Without shift, the search starts from the later end, so the selection collapses
				// toward its end.
				if (!select && selection is ElementSelection)
					cursor = Math.Max(((ElementSelection)selection)[0][0][0].Anchor, cursor);

				CursorRange range = selection.CursorElement.GetCursorWord(Math.Min(selection.CursorElement.Length, cursor));
				// The caret goes to the end of the word holding the cursor. For example, a word
				// starting at 4 with length 5 puts the caret at 9.
				cursor = range.Cursor + range.Length;
				return MoveToCursor(selection.CursorPage, selection.CursorElement, cursor, select, true, true);
			} else if (!selection.IsEmpty && move) {
				int lineSpacing = selection.CursorPage.Stationery.VerticalLineSpaceBetween;
				if (lineSpacing == 0)
					lineSpacing = Scribble.DEFAULT_SNAP;

				Rectangle oldBB = SelectionBoundingBox;
				Rectangle newBB = oldBB;
				newBB.Offset(lineSpacing, 0);

				int snapDX = 0;
				if (selection is ElementSelection) {
					Rectangle snapRec = GetSnapRectangle((ElementSelection)selection);
					snapDX = oldBB.Left - snapRec.Left;
				}

				// Only X takes the snapped value, corrected by snapDX as in PreviousWord.
				SnapInfo si = Snap(Selection, newBB, SnapLocations.All, SnapLocations.Left | SnapLocations.Bottom);
				newBB.X = si.SourceRectangle.X + snapDX;

				MoveSelection(oldBB, newBB);
				return true;
			} else
				return NextCharacter(select, 1);
		}

		/// <summary>
		/// Without move, drawing modes scroll up a small step; at the top of the scroll range they
		/// turn to the previous page, shown at its bottom. On the first page nothing happens.
		/// </summary>
		private bool LineUp(bool move, bool select)
		{
			if (!move && (StylusMode is WritingInstrumentMode || StylusMode is LassoMode || StylusMode is EraserMode)) {
				if (fVScrollPos > 0) {
					int scrollPosition = Math.Max(fVScrollPos - fSmallChange.Height, 0);
					SetScrollPosition(fHScrollPos, scrollPosition);
				} else if (PageIndex > 0) {
					PageIndex--;
					// fScrollMax.Height less fLargeChange.Height is the largest scroll position,
					// which shows the page bottom.
					SetScrollPosition(0, fScrollMax.Height - fLargeChange.Height);
				}
				return true;
			}

			ScribbleSelection selection = Selection as ScribbleSelection;
			if (Selection is PageSelection) {
				if (select)
					return PageUp(select);

				return MoveToPoint(selection.CursorPage, DefaultCaretPosition(selection.CursorPage), false, true, true, true);
			}

			// The vertical step uses the horizontal rule spacing, or DEFAULT_SNAP without rules.
			// The x stays on fCaretGuide so the column holds across several line moves.
			int lineSpacing = selection.CursorPage.Stationery.HorizontalLineStyle != StationeryLineStyle.None
				? selection.CursorPage.Stationery.HorizontalLineSpaceBetween : Scribble.DEFAULT_SNAP;
			int x = fCaretGuide.X;
			int y = fCaretPlacement.Y - lineSpacing;
			if (selection.CursorElement != null) {
				if (selection is ElementSelection && !select) {
					ElementSelectionPage selectionPage = ((ElementSelection)selection)[0];
					ElementSelectionElement selectionElement = selectionPage[0];
					ElementSelectionRange selectionRange = selectionElement[0];
					return MoveToCursor(selectionPage.Page, selectionElement.Element as TextElement,
						Math.Min(selectionRange.Anchor, selectionRange.Cursor), select, true, true);
				}

				// The target comes from the text layout. If the caret's line lies more than 317
				// units below the element's top, the target is just above that line; otherwise it
				// is the snap rectangle's top.
				int lineIndex = selection.CursorElement.GetCursorLine(selection.Cursor).Index;
				Rectangle lineBB = selection.CursorElement.GetLineBoundingBox(lineIndex);
				if (lineBB.Top > selection.CursorElement.BoundingBox.Top + 317)
					y = lineBB.Top - 1;				// top of current line
				else
					y = selection.CursorElement.GetSnapRectangle().Top;	// top of line above, if any
			} else if (!selection.IsEmpty && move) {
				int lineSpacing2 = selection.CursorPage.Stationery.HorizontalLineSpaceBetween;
				if (lineSpacing2 == 0)
					lineSpacing2 = Scribble.DEFAULT_SNAP;

				Rectangle oldBB = SelectionBoundingBox;
				Rectangle newBB = oldBB;
				newBB.Offset(0, -lineSpacing2);

				int snapDY = 0;
				if (selection is ElementSelection) {
					Rectangle snapRec = GetSnapRectangle((ElementSelection)selection);
					snapDY = oldBB.Bottom - snapRec.Bottom;
				}

				SnapInfo si = Snap(Selection, newBB, SnapLocations.All, SnapLocations.Left | SnapLocations.Bottom);
				newBB.Y = si.SourceRectangle.Y + snapDY;

				MoveSelection(oldBB, newBB);
				return true;
			}
			return MoveToPoint(selection.CursorPage, new Point(x, y), select, false, true, true);
		}

		/// <summary>
		/// Mirror of LineUp. At the bottom of the scroll range, drawing modes move to the next page
		/// scrolled to its top; on the last page nothing happens.
		/// </summary>
		private bool LineDown(bool move, bool select)
		{
			if (!move && (StylusMode is WritingInstrumentMode || StylusMode is LassoMode || StylusMode is EraserMode)) {
				// For example, with max 30000, visible 10000 and position 19000, adding 2000
				// clamps to 20000.
				if (fVScrollPos + fLargeChange.Height < fScrollMax.Height) {
					int scrollPosition = Math.Min(fVScrollPos + fSmallChange.Height,
						fScrollMax.Height - fLargeChange.Height);
					SetScrollPosition(fHScrollPos, scrollPosition);
				} else if (PageIndex < Document.Pages.Count - 1) {
					PageIndex++;
					SetScrollPosition(0, 0);
				}
				return true;
			}

			ScribbleSelection selection = Selection as ScribbleSelection;
			if (Selection is PageSelection) {
				if (select)
					return PageDown(select);

				return MoveToPoint(selection.CursorPage, DefaultCaretPosition(selection.CursorPage), false, true, true, true);
			}

			int lineSpacing = selection.CursorPage.Stationery.HorizontalLineStyle != StationeryLineStyle.None
				? selection.CursorPage.Stationery.HorizontalLineSpaceBetween : Scribble.DEFAULT_SNAP;
			int x = fCaretGuide.X;
			int y = fCaretPlacement.Y + lineSpacing;
			// force is passed to MoveToPoint and is set only when an element selection is extended
			// from its top edge.
			bool force = false;
			if (selection.CursorElement != null) {
				if (selection is ElementSelection && !select) {
					ElementSelectionPage selectionPage = ((ElementSelection)selection)[0];
					ElementSelectionElement selectionElement = selectionPage[0];
					ElementSelectionRange selectionRange = selectionElement[0];
					return MoveToCursor(selectionPage.Page, selectionElement.Element as TextElement,
						Math.Max(selectionRange.Anchor, selectionRange.Cursor), select, true, true);
				}

				// If the caret's line ends above the element's bottom, the target is one unit
				// below that line, reaching the next line; on the last line it is the snap
				// rectangle's bottom.
				int lineIndex = selection.CursorElement.GetCursorLine(selection.Cursor).Index;
				Rectangle lineBB = selection.CursorElement.GetLineBoundingBox(lineIndex);
				if (lineBB.Bottom < selection.CursorElement.BoundingBox.Bottom)
					y = lineBB.Bottom + 1;				// bottom of current line
				else
					y = selection.CursorElement.GetSnapRectangle().Bottom;	// bottom of line below, if any
			} else {
				if (!selection.IsEmpty && move) {
					int lineSpacing2 = selection.CursorPage.Stationery.HorizontalLineSpaceBetween;
					if (lineSpacing2 == 0)
						lineSpacing2 = Scribble.DEFAULT_SNAP;

					Rectangle oldBB = SelectionBoundingBox;
					Rectangle newBB = oldBB;
					newBB.Offset(0, lineSpacing2);

					int snapDY = 0;
					if (selection is ElementSelection) {
						Rectangle snapRec = GetSnapRectangle((ElementSelection)selection);
						snapDY = oldBB.Bottom - snapRec.Bottom;
					}

					SnapInfo si = Snap(Selection, newBB, SnapLocations.All, SnapLocations.Left | SnapLocations.Bottom);
					newBB.Y = si.SourceRectangle.Y + snapDY;

					MoveSelection(oldBB, newBB);
					return true;
				}
				else if (selection is ElementSelection && select && fCaretPlacement.Y == SelectionBoundingBox.Y) {
					x = SelectionBoundingBox.Right;
					y = SelectionBoundingBox.Bottom + lineSpacing;
					force = true;
				}
			}
			return MoveToPoint(selection.CursorPage, new Point(x, y), select, force, true, true);
		}

		/// <summary>
		/// Home key. With a whole page selected, shift does nothing and returns false.
		/// </summary>
		private bool StartOfLine(bool select)
		{
			ScribbleSelection selection = Selection as ScribbleSelection;
			if (Selection is PageSelection) {
				if (select)
					return false;

				return MoveToPoint(selection.CursorPage, DefaultCaretPosition(selection.CursorPage), false, true, true, true);
			}

			if (selection.CursorElement != null) {
				int cursor = selection.Cursor;
				// Without shift, the earlier end picks the line, so the caret lands on the line
				// where the selection starts.
				if (!select && selection is ElementSelection)
					cursor = Math.Min(((ElementSelection)selection)[0][0][0].Anchor, cursor);

				int lineIndex = selection.CursorElement.GetCursorLine(cursor).Index;
				cursor = selection.CursorElement.GetStartOfLineCursor(lineIndex);
				return MoveToCursor(selection.CursorPage, selection.CursorElement, cursor, select, true, true);
			}

			// Outside text, the caret goes to the page's left default x on the current guide line.
			int x = DefaultCaretPosition(selection.CursorPage, false, false).X;
			int y = fCaretGuide.Y;
			return MoveToPoint(selection.CursorPage, new Point(x, y), select, true, true, true);
		}

		/// <summary>
		/// End key, mirroring StartOfLine: the later end picks the line, and outside text the x is
		/// the right-hand default position.
		/// </summary>
		private bool EndOfLine(bool select)
		{
			ScribbleSelection selection = Selection as ScribbleSelection;
			if (Selection is PageSelection) {
				if (select)
					return false;

				return MoveToPoint(selection.CursorPage, DefaultCaretPosition(selection.CursorPage), false, true, true, true);
			}

			if (selection.CursorElement != null) {
				int cursor = selection.Cursor;
				if (!select && selection is ElementSelection)
					cursor = Math.Max(((ElementSelection)selection)[0][0][0].Anchor, cursor);

				int lineIndex = selection.CursorElement.GetCursorLine(cursor).Index;
				cursor = selection.CursorElement.GetEndOfLineCursor(lineIndex);
				return MoveToCursor(selection.CursorPage, selection.CursorElement, cursor, select, true, true);
			}

			int x = DefaultCaretPosition(selection.CursorPage, true, true).X;
			int y = fCaretGuide.Y;
			return MoveToPoint(selection.CursorPage, new Point(x, y), select, true, true, true);
		}

		/// <summary>
		/// Scrolls to the origin and moves to the top-left default position. The ascent is
		/// subtracted when selecting or when y is at least twice the ascent. For example, with
		/// ascent 400, y 1000 becomes 600, while y 600 stays unless selecting.
		/// </summary>
		private bool StartOfPage(bool select)
		{
			ScribbleSelection selection = Selection as ScribbleSelection;
			if (Selection is PageSelection && select)
				return false;

			Point point = DefaultCaretPosition(selection.CursorPage, false, false);
			if (select || point.Y - fNowhereAttributes.LineSpacingAscent >= fNowhereAttributes.LineSpacingAscent)
				point.Y -= fNowhereAttributes.LineSpacingAscent;

			SetScrollPosition(0, 0);
			return MoveToPoint(selection.CursorPage, point, select, true, true, false);
		}

		/// <summary>
		/// Scrolls to the far right and bottom, then moves to the bottom-right default position one
		/// descent lower.
		/// </summary>
		private bool EndOfPage(bool select)
		{
			ScribbleSelection selection = Selection as ScribbleSelection;
			if (Selection is PageSelection && select)
				return false;

			Point point = DefaultCaretPosition(selection.CursorPage, true, true);
			point.Y += fNowhereAttributes.LineSpacingDescent;

			SetScrollPosition(fScrollMax.Width - fLargeChange.Width, fScrollMax.Height - fLargeChange.Height);
			return MoveToPoint(selection.CursorPage, point, select, true, true, false);
		}

		/// <summary>
		/// First makes the cursor's page the visible page. If a previous page exists and the view
		/// is at the top or a whole page is selected, it turns back to the bottom-left position.
		/// Otherwise it scrolls up by 85% of the visible height.
		/// </summary>
		private bool PageUp(bool select)
		{
			ScribbleSelection selection = Selection as ScribbleSelection;
			if (Page != selection.CursorPage) {
				PageIndex = Document.Pages.IndexOf(selection.CursorPage);
			}

			if (PageIndex > 0 && (fVScrollPos <= 0 || Selection is PageSelection)) {
				--PageIndex;
				SetScrollPosition(0, fScrollMax.Height - fLargeChange.Height);
				return MoveToPoint(Page, DefaultCaretPosition(Page, false, true), select, true, true, false);
			} else {
				// For example, visible height 10000 gives a change of 8500; from position 6000 the
				// new position is 0. The caret guide rises by the 6000 actually scrolled, keeping
				// its screen spot.
				int change = (int)(fLargeChange.Height * 0.85);
				int position = Math.Max(fVScrollPos - change, 0);		// Move up
				fCaretGuide.Y -= fVScrollPos - position;
				SetScrollPosition(fHScrollPos, position);
				return MoveToPoint(Page, new Point(fCaretGuide.X, fCaretGuide.Y), select, false, false, false);
			}
		}

		/// <summary>
		/// Mirror of PageUp. It turns to the next page at its top-left when the view bottom is
		/// reached or a page is selected; otherwise it scrolls down 85% of the visible height.
		/// </summary>
		private bool PageDown(bool select)
		{
			ScribbleSelection selection = Selection as ScribbleSelection;
			if (Page != selection.CursorPage) {
				PageIndex = Document.Pages.IndexOf(selection.CursorPage);
			}

			if (PageIndex < Document.Pages.Count - 1 && (fVScrollPos + fLargeChange.Height >= fScrollMax.Height || Selection is PageSelection)) {
				PageIndex++;
				SetScrollPosition(0, 0);
				return MoveToPoint(Page, DefaultCaretPosition(Page, false, false), select, true, true, false);
			} else {
				int change = (int)(fLargeChange.Height * 0.85);
				// For example, with max 30000, visible 10000 and position 15000, 23500 clamps to
				// 20000 and the guide moves down 5000. The outer Max keeps the position at 0 when
				// the page is shorter than the view.
				int position = Math.Max(Math.Min(fVScrollPos + change, fScrollMax.Height - fLargeChange.Height), 0);
				fCaretGuide.Y += position - fVScrollPos;
				SetScrollPosition(fHScrollPos, position);
				return MoveToPoint(Page, new Point(fCaretGuide.X, fCaretGuide.Y), select, false, false, false);
			}
		}

		/// <summary>
		/// Always returns true; on the first page nothing changes. The new selection is created
		/// after PageIndex changes, so it belongs to the new page.
		/// </summary>
		private bool PreviousPage(bool select)
		{
			if (PageIndex > 0) {
				PageIndex--;
				Selection = CreateSelection(Page);
			}
			return true;
		}

		/// <summary>
		/// On the last page, a page is appended only when the current one is not empty, so a blank
		/// last page is not followed by another here.
		/// </summary>
		private bool NextPage(bool select)
		{
			if (PageIndex == Document.Pages.Count - 1) {
				if (!Page.IsEmpty)
					InsertPage(Document.Pages.Count);
			} else if (PageIndex < Document.Pages.Count - 1) {
				PageIndex++;
				Selection = CreateSelection(Page);
			}
			return true;
		}

		/// <summary>
		/// Top-left default caret position.
		/// </summary>
		internal Point DefaultCaretPosition(Page page)
		{
			return DefaultCaretPosition(page, false, false);
		}

		/// <summary>
		/// Computes where the caret starts on a page; right and bottom pick the far edges instead,
		/// aligned to the rules.
		/// </summary>
		internal Point DefaultCaretPosition(Page page, bool right, bool bottom)
		{
			Stationery stationeryDoc = page.Stationery;

			int x = DEFAULT_SNAP;
			if (right) {
				// On the right, x is the scroll width less 1270, rounded down to a multiple of
				// DEFAULT_SNAP or to the last vertical rule. For example, rules before 500 and
				// between 1000 turn 19730 into 19230/1000*1000+500 = 19500.
				int tmpX = fScrollMax.Width - 1270;
				x = tmpX / DEFAULT_SNAP * DEFAULT_SNAP;
				if (stationeryDoc.VerticalLineStyle != StationeryLineStyle.None)
					x = (tmpX - stationeryDoc.VerticalLineSpaceBefore) /
						stationeryDoc.VerticalLineSpaceBetween * stationeryDoc.VerticalLineSpaceBetween +
						stationeryDoc.VerticalLineSpaceBefore;
			} else {
				// On the left, the margin line takes priority, then the first vertical rule,
				// falling back to one rule spacing when the rules start at zero.
				if (stationeryDoc.LeftMarginLineStyle != StationeryLineStyle.None)
					x = stationeryDoc.LeftMarginLineSpacing;
				else if (stationeryDoc.VerticalLineStyle != StationeryLineStyle.None) {
					x = stationeryDoc.VerticalLineSpaceBefore;
					if (x == 0)
						x = stationeryDoc.VerticalLineSpaceBetween;
				}
			}

			int y = DEFAULT_SNAP;
			if (bottom) {
				// Bottom mirrors right, taking 317 off the scroll height and rounding down to the
				// last horizontal rule.
				int tmpY = fScrollMax.Height - 317;
				y = tmpY / DEFAULT_SNAP * DEFAULT_SNAP;
				if (stationeryDoc.HorizontalLineStyle != StationeryLineStyle.None)
					y = (tmpY - stationeryDoc.HorizontalLineSpaceBefore) /
						stationeryDoc.HorizontalLineSpaceBetween * stationeryDoc.HorizontalLineSpaceBetween +
						stationeryDoc.HorizontalLineSpaceBefore;
			} else {
				// On the first page, when a title is drawn, the caret starts at the title
				// rectangle's bottom less its baseline space.
				if (fRenderTitle && stationeryDoc.TitleRectangleStyle != StationeryRectangleStyle.None && page == fDocument.Pages[0])
					y = stationeryDoc.TitleRectangle.Bottom - stationeryDoc.TitleBaselineSpaceAfter;
				else if (stationeryDoc.HorizontalLineStyle != StationeryLineStyle.None) {
					y = stationeryDoc.HorizontalLineSpaceBefore;
					if (y == 0)
						y = stationeryDoc.HorizontalLineSpaceBetween;
				}
			}

			return new Point(x, y);
		}

		/// <summary>
		/// Forwards the event through BeginInvoke so the handling runs later on the control's
		/// thread. BeginInvoke requires a window handle, hence the check.
		/// </summary>
		private void WebBrowser_DocumentComplete(object sender, Garviria.Win32.DocumentCompleteEventArgs e)
		{
			if (IsHandleCreated)
				BeginInvoke(fDocumentComplete, new object[] { sender, e });
		}

		private void This_DocumentComplete(object sender, Garviria.Win32.DocumentCompleteEventArgs e)
		{
			// A queued call may run after the control is disposed, so it returns early.
			if (IsDisposed)
				return;

			// Acts only for this control's browser, when a URL is loaded and the browser is not on
			// top.
			if (!fWebBrowserOnTop) {
				if (fWebUrl != null && e.WebBrowser == fWebBrowser) {
					fDocument2 = fWebBrowser.Document as mshtml.IHTMLDocument2;
					if (fDocument2 != null) {
						mshtml.IHTMLElement2 body = fDocument2.body as mshtml.IHTMLElement2;
						if (body != null) {
							HtmlSelection selection = Selection as HtmlSelection;
							// Restores the stored HTML selection. The anchor and cursor points are
							// scaled by screen dpi over 2540 and offset by the body position, then
							// the text range spanning them is selected and kept in fTxtRange.
							if (selection != null && selection.CursorPage == Page) {
								Graphics g = CreateGraphics();

								mshtml.IHTMLTxtRange range = (fDocument2.selection.createRange() as mshtml.IHTMLTxtRange);

								mshtml.IHTMLElement fakeElement = body as mshtml.IHTMLElement;
								Point startPoint = new Point((int)(selection.AnchorPoint.X * g.DpiX / 2540f) + fakeElement.offsetLeft, (int)(selection.AnchorPoint.Y * g.DpiY / 2540f) + fakeElement.offsetTop);
								Point endPoint = new Point((int)(selection.CursorPoint.X * g.DpiX / 2540f) + fakeElement.offsetLeft, (int)(selection.CursorPoint.Y * g.DpiY / 2540f) + fakeElement.offsetTop);
								g.Dispose();

								// The range starts at the anchor; a second range placed at the
								// cursor point supplies the end through EndToEnd.
								range.moveToPoint(startPoint.X, startPoint.Y);
								mshtml.IHTMLTxtRange textRange2 = (fDocument2.selection.createRange() as mshtml.IHTMLTxtRange);
								textRange2.moveToPoint(endPoint.X, endPoint.Y);
								range.setEndPoint("EndToEnd", textRange2);

								range.select();

								fTxtRange = range;
							}
						}
					}

					// The waiting flags are read before UpdateHighlighting runs, and the saved
					// copies decide whether a pending jump to the next or previous highlight is
					// carried out.
					bool waitingForHtmlNextHighlight = fWaitingForHtmlNextHighlight;
					bool waitingForHtmlPreviousHighlight = fWaitingForHtmlPreviousHighlight;

					UpdateHighlighting();
					base.Invalidate();

					if (waitingForHtmlNextHighlight)
						ShowNextHighlight();

					if (waitingForHtmlPreviousHighlight)
						ShowPreviousHighlight();
				}
			}
		}

		/// <summary>
		/// Every request to open a new browser window is refused.
		/// </summary>
		private void WebBrowser_NewWindow(object sender, Garviria.Win32.NewWindowEventArgs e)
		{
			e.Cancel = true;
		}

		/// <summary>
		/// Resets the web state, optionally wraps search hits in marker spans, sets fWebUrl from
		/// the first part, then calls ShowWebParts. With no default web server nothing is reset or
		/// shown.
		/// </summary>
		private void LoadWebParts()
		{
			if (WebServer.DefaultWebServer == null)
				return;

			fDocument2 = null;
			// The cached bitmap handle is released with DeleteObject and zeroed, so it is not
			// freed twice.
			if (fCachedCompatBitmap != System.IntPtr.Zero) {
				Win32.DeleteObject(fCachedCompatBitmap);
				fCachedCompatBitmap = System.IntPtr.Zero;
			}

			fTxtRange = null;
			fWebUrl = null;
			fWebParts = fPage.WebParts;
			// Parts not yet swizzled go through fSwizzler first.
			if (!fWebParts.Swizzled)
				fWebParts = fSwizzler.Swizzle(fWebParts);

			if (fWebParts.Count > 0) {
				// Inject search span tags - only if we have any highlight objects
				if (fHighlightObjects != null && fHighlightObjects.Length > 0) {
					WebPartsBuilder builder = new WebPartsBuilder();
					builder.Size = fWebParts.Size;
					foreach (WebPart webPart in fWebParts) {
						// Only HTML parts in utf-8 (any case) or Windows-1252 are rewritten. The
						// content-type test compares just the first nine characters, so text/html
						// followed by parameters still matches.
						if (string.Compare(webPart.ContentType, 0, "text/html", 0, 9, true,
							System.Globalization.CultureInfo.InvariantCulture) == 0 &&
							(string.Compare(webPart.ContentTransferEncoding, "utf-8", true,
							System.Globalization.CultureInfo.InvariantCulture) == 0 ||
							string.Compare(webPart.ContentTransferEncoding, "Windows-1252") == 0))
						{
							StringBuilder data = new StringBuilder(webPart.Data);
							// Token positions come from the unmodified Data, so deltaIndex adds
							// the growth from earlier insertions. For example, after a span adds
							// 30 characters, later tokens sit 30 further on.
							int deltaIndex = 0;

							HtmlTokenizer tokenizer = new HtmlTokenizer(webPart.Data);

							while (tokenizer.MoveNext()) {
								// Each normalized token is compared with every normalized
								// highlight term. Entries may be strings or HighlightHit objects;
								// any other entry stays empty and is skipped.
								foreach (object htmlTerm in fHighlightObjects) {
									string term = string.Empty;
									if (htmlTerm is string)
										term = (string)htmlTerm;
									else if (htmlTerm is HighlightHit)
										term = ((HighlightHit)htmlTerm).Term;

									if (term.Length > 0) {
										term = TermParser.Normalize(term);

										if (TermParser.Normalize(tokenizer.Token) == term) {
											// Insert marker
											string oldKeyWord = data.ToString(tokenizer.TokenIndex + deltaIndex, tokenizer.TokenLength);
											string newKeyWord = string.Format(
												System.Globalization.CultureInfo.InvariantCulture,
												"<span class=\"{1}\">{0}</span>", oldKeyWord, HtmlKeywordMarker);

											data.Remove(tokenizer.TokenIndex + deltaIndex, tokenizer.TokenLength);
											data.Insert(tokenizer.TokenIndex + deltaIndex, newKeyWord);

											deltaIndex += newKeyWord.Length - oldKeyWord.Length;
											break;
										}
									}
								}
							}

							// The rewritten part keeps its content type, encoding and location.
							builder.Add(new WebPart(data.ToString(), webPart.ContentType, webPart.ContentTransferEncoding, webPart.Location));
						}
						else {
							builder.Add(webPart);
						}
					}
					// The builder's output replaces the parts only when there were terms to
					// inject.
					fWebParts = builder.ToWebParts();
				}

				// The base URL is joined with the first part's location.
				fWebUrl = fBaseUrl + fWebParts[0].Location;
			}
			else {
				// A page with no web parts blanks the browser.
				if (fWebBrowser != null)
					fWebBrowser.Navigate("about:blank");
			}
			// Runs whether fWebUrl was set or left null.
			ShowWebParts();
		}
	}
}
