/*
 * Toggles one flag type across a selection as an undoable edit. Do first settles on a target: the
 * given element selection, or one built around the caret. It scans that target to choose between
 * flagging and unflagging. Flag or Unflag then record each element's old and new flags or
 * paragraph ranges in ElementInfo objects, plus any EditGroups sub-edits that group or ungroup
 * strokes, and Do calls Redo to apply them. Undo and Redo replay those same records, so Do or
 * Check must run before either; Check records a single element's checked-state change and applies
 * it at once.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;

using Microsoft.Ink;

namespace Garviria.OnCourse.Ink.EditOperations
{
	internal class EditFlags : EditOperation
	{
		/// <summary>
		/// Before-and-after state of one element. For text elements both paragraph ranges are
		/// filled and take precedence in Undo and Redo. For every other element the ranges stay
		/// null and the flag lists are used instead. Both flag lists start empty rather than null.
		/// </summary>
		private class ElementInfo
		{
			public Page Page = null;
			public DrawElement Element = null;
			public ParagraphRange OldParaRange = null;
			public ParagraphRange NewParaRange = null;
			public Flags OldFlags = new Flags();
			public Flags NewFlags = new Flags();
		}

		private Scribble fScribble;

		private ScribbleSelection fOldSelection;
		private ElementSelection fNewSelection;

		/// <summary>
		/// ElementInfo records in the order they were built; Undo and Redo walk them in that same
		/// order.
		/// </summary>
		private ArrayList fElementInfos = new ArrayList();
		/// <summary>
		/// EditGroups sub-edits made while grouping loose strokes or ungrouping automatic groups.
		/// </summary>
		private ArrayList fEditGroups = new ArrayList();

		/// <summary>
		/// Set when Do finds nothing to act on; Undo and Redo then change nothing and return the
		/// starting selection.
		/// </summary>
		private bool fNoOp = false;

		public EditFlags(Scribble scribble)
			: base(scribble) 
		{ 
			fScribble = scribble;
		}

		public override Selection Undo(Selection selection)
		{
			if (fNoOp) { return fOldSelection; }

			foreach (ElementInfo info in fElementInfos)
			{
				// Invalidated both before and after the change because flag adornments can change
				// the bounding box: the first call repaints the old area, the second the new one.
				fScribble.InternalInvalidate(info.Page, info.Element.BoundingBoxWithAdornments);

				// A text element's paragraph range carries its paragraph flags as well as its text
				// layout, so it is restored as a whole; other elements get their full flag list
				// back.
				if (info.OldParaRange != null)
				{
					TextElement element = info.Element as TextElement;
					element.ApplyParagraphRange(info.OldParaRange);
				}
				else
				{
					info.Element.SetFlags(info.OldFlags);
				}

				fScribble.InternalInvalidate(info.Page, info.Element.BoundingBoxWithAdornments);
			}

			// Grouping sub-edits are undone only after the element records, the reverse of Redo,
			// so flags come off while the groups they sit on still exist.
			for(int i = 0; i < fEditGroups.Count; i++)
			{
				((EditGroups)fEditGroups[i]).Undo(selection);
			}

            // The change is signalled once after the whole batch, not per element.
            fScribble.InternalChanged();
			return fOldSelection;
		}

		public override Selection Redo(Selection selection)
		{
			if (fNoOp) { return fOldSelection; }

			// Groups are recreated before the element records are applied, so any group a record
			// refers to exists again.
			foreach (EditGroups editGroups in fEditGroups)
			{
				editGroups.Redo(selection);
			}

			foreach (ElementInfo info in fElementInfos)
			{
				fScribble.InternalInvalidate(info.Page, info.Element.BoundingBoxWithAdornments);

				if (info.NewParaRange != null)
				{
					TextElement element = info.Element as TextElement;
					element.ApplyParagraphRange(info.NewParaRange);
				}
				else
				{
					info.Element.SetFlags(info.NewFlags);
				}

				fScribble.InternalInvalidate(info.Page, info.Element.BoundingBoxWithAdornments);
			}

            fScribble.InternalChanged();
			return fNewSelection;
		}

        public Selection Do(
            Selection        selection,
            Flag             flag)
        {
            // Waits for background analysis before any elements or paragraphs are read.
            fScribble.Document.WaitForBackgroundAnalysis();

            fOldSelection = selection as ScribbleSelection;

            // Generate a fNewSelection iff not already an element selection.
            if (fOldSelection is ElementSelection)
            {
                fNewSelection = fOldSelection as ElementSelection;
            }
            else
            {
                // Any other selection, such as a bare caret, becomes a selection of the paragraph
                // or element at or nearest the caret; this can leave fNewSelection null.
                GenerateSelectionFromCursor();
            }

            // No target was found: the operation is marked as a no-op and nothing is recorded.
            if (fNewSelection == null)
            {
                fNoOp = true;

                return fOldSelection;
            }

            // Toggle rule: flag if any selected part lacks the flag; unflag only if every part
            // already has it. The scan stops at the first part that lacks it.
            bool shouldFlag = false;

            foreach (ElementSelectionPage eserPage in fNewSelection)
            {
                Strokes strokes = eserPage.GetStrokes();

                if ((strokes != null) && (strokes.Count > 0))
                {
                    foreach (Stroke stroke in strokes)
                    {
                        // Selected strokes drawn with CopyPen count as unflagged loose ink, so one
                        // such stroke forces flagging. Strokes with any other raster operation do
                        // not affect the decision.
                        if (stroke.DrawingAttributes.RasterOperation == RasterOperation.CopyPen)
                        {
                            shouldFlag = true;

                            break;
                        }
                    }

                    // Try to optimize a bit so that we don't have to test the other elements.
                    if (shouldFlag) { break; }
                }

                foreach (ElementSelectionElement eserElement in eserPage)
                {
                    DrawElement element = eserElement.Element;
                    bool hasFlag        = false;

                    // Element with explicit text ranges: each paragraph the ranges touch is
                    // tested, including ones the range only partly overlaps.
                    if ((eserElement.Count > 0) && (eserElement.Element is TextElement))
                    {
                        TextElement textElement = element as TextElement;

                        foreach (ElementSelectionRange eserRange in eserElement)
                        {
                            // Ranges can run backwards, so anchor and cursor are ordered; anchor
                            // 12 with cursor 4 gives start 4 and end 12.
                            int start = Math.Min(eserRange.Anchor, eserRange.Cursor);
                            int end   = Math.Max(eserRange.Cursor, eserRange.Anchor);

                            // Note that we check all paragraphs to the end of the range.
                            // If a paragraph only overlaps we need to test it anyway.
                            do
                            {
                                // GetCursorParagraph gives the paragraph holding start and the
                                // offset of start inside it. Because this is a do-while, an empty
                                // range (start equal to end) still tests the one paragraph at that
                                // position.
                                TextIndex index            = textElement.GetCursorParagraph(start);
                                bool      paragraphHasFlag = false;

                                foreach (Flag test in textElement.GetParagraphFlags(index.Index))
                                {
                                    if (test.TypeName == flag.TypeName)
                                    {
                                        paragraphHasFlag = true;

                                        break;
                                    }
                                }

                                if (!paragraphHasFlag)
                                {
                                    shouldFlag = true;

                                    // One paragraph without the flag settles the decision, so
                                    // control jumps past every loop.
                                    goto Done;
                                }
                                else
                                {
                                    // If any paragraph has the flags then note it for unflagging.
                                    hasFlag = true;

                                    // Go to the end of the paragraph, and continue to the next
                                    // one if the range overlaps multiple paragraphs.
                                    int length     = textElement.GetParagraphLength(index.Index) - index.Offset;
                                    // Moves start to the beginning of the next paragraph. For
                                    // example, offset 2 in a paragraph of length 10 adds 8.
                                    start         += length;
                                }
                            }
                            while (start < end);
                        }
                    }
                    else if (eserElement.Element is TextElement)
                    {
                        // A text element selected without ranges counts as the whole element, so
                        // every paragraph is tested.
                        TextElement textElement = element as TextElement;

                        for (int paragraph = 0; paragraph < textElement.Paragraphs; paragraph++)
                        {
                            bool paragraphHasFlag = false;

                            foreach (Flag check in textElement.GetParagraphFlags(paragraph))
                            {
                                if (check.TypeName == flag.TypeName)
                                {
                                    paragraphHasFlag = true;

                                    break;
                                }
                            }

                            if (!paragraphHasFlag)
                            {
                                shouldFlag = true;

                                goto Done;
                            }
                            else
                            {
                                hasFlag = true;
                            }
                        }
                    }
                    else
                    {
                        // Other elements carry one flag list. A match is by TypeName only; the
                        // checked state is not compared.
                        foreach (Flag test in element.GetFlags())
                        {
                            if (test.TypeName == flag.TypeName)
                            {
                                hasFlag = true;

                                break;
                            }
                        }
                    }

                    // Reached for every element kind. An element whose tests never found the flag
                    // forces flagging; this includes a text element with no paragraphs.
                    if (!hasFlag)
                    {
                        shouldFlag = true;

                        goto Done;
                    }
                }
            }
            Done:

            if (shouldFlag)
            {
                Flag(flag);
            }
            else 
            {
                Unflag(flag);
            }

            // The recorded changes are applied through Redo, so the first application and every
            // later redo take the same path.
            Redo(selection);
            return fNewSelection;
        }

        public Selection Check(
            Selection        selection,
            Flag             flag,
            bool             checkedState)
        {
            fOldSelection = selection as ScribbleSelection;

            //
            //  For check, the Selection *must* be an ElementSelection.
            //
            fNewSelection = fOldSelection as ElementSelection;

            // These asserts, checked only in debug builds, expect exactly one page holding exactly
            // one element.
            Debug.Assert(fNewSelection.Count == 1);
            Debug.Assert(fNewSelection[0].Count == 1);

            DrawElement element = fNewSelection[0][0].Element;
            ElementInfo info = new ElementInfo();

            info.Page    = fNewSelection[0].Page;
            info.Element = element;

            //
            //  If the cursor element is non-null, then we are checking a
            //  paragraph flag.  Otherwise we are checking a regular flag.
            //
            if (fNewSelection.CursorElement != null)
            {
                // Paragraph flag: both ranges span the whole paragraph holding the cursor, from
                // its start cursor with length end minus start. The new range carries the flag
                // with the requested checked state.
                TextElement textElement = fNewSelection.CursorElement;
                int paragraph = textElement.GetCursorParagraph(fNewSelection.Cursor).Index;

                info.OldParaRange = textElement.GetParagraphRange(
                    textElement.GetStartOfParagraphCursor(paragraph),
                    textElement.GetEndOfParagraphCursor(paragraph) - 
                    textElement.GetStartOfParagraphCursor(paragraph));
                info.NewParaRange = textElement.GetParagraphRange(
                    textElement.GetStartOfParagraphCursor(paragraph),
                    textElement.GetEndOfParagraphCursor(paragraph) - 
                    textElement.GetStartOfParagraphCursor(paragraph),
                    flag, checkedState);
                // Unlike Do, Check applies its change right here instead of through Redo.
                textElement.ApplyParagraphRange(info.NewParaRange);
            }
            else
            {
                info.OldFlags = element.GetFlags();

                Flags newFlags = new Flags();

                // Flags of the same type take the new checked state. Every flag, matching or not,
                // is copied across in its original order.
                foreach (Flag check in element.GetFlags())
                {
                    if (flag.TypeName == check.TypeName)
                    {
                        check.Checked = checkedState;
                    }

                    newFlags.Add(check);
                }

                element.SetFlags(newFlags);

                info.NewFlags = newFlags;
            }

            // A single record, so Undo restores this one element's earlier paragraph range or
            // flags.
            fElementInfos.Add(info);

            fScribble.InternalInvalidate(fNewSelection.CursorPage, element.BoundingBoxWithAdornments);
            return fNewSelection;
        }

        /// <summary>
        /// Builds the flagging records for each selected part. Text and other elements only get
        /// records here; loose strokes are grouped at once through EditGroups, and the new groups
        /// get the flag directly. When any grouping happens, the selection is rebuilt so it names
        /// the new groups in place of their strokes.
        /// </summary>
        private void Flag(
            Flag           flag)
        {
            // Set when any page had strokes grouped; only then is fNewSelection replaced.
            bool updatedSelection = false;
            ArrayList newESPage = new ArrayList();

            foreach (ElementSelectionPage eserPage in fNewSelection)
            {
                ArrayList newESElements = new ArrayList();
                foreach (ElementSelectionElement eserElement in eserPage)
                {
                    DrawElement element = eserElement.Element;
                    fScribble.InternalInvalidate(eserPage.Page, element.BoundingBoxWithAdornments);

                    if ((eserElement.Count > 0) && (eserElement.Element is TextElement))
                    {
                        TextElement textElement     = element as TextElement;

                        foreach (ElementSelectionRange eserRange in eserElement)
                        {
                            ElementInfo info = new ElementInfo();

                            info.Page    = eserPage.Page;
                            info.Element = element;

                            // The old and new ranges cover the same span: start at the lower of
                            // anchor and cursor, length the absolute distance between them.
                            info.OldParaRange = textElement.GetParagraphRange(
                                Math.Min(eserRange.Anchor, eserRange.Cursor),
                                Math.Abs(eserRange.Cursor - eserRange.Anchor));

                            info.NewParaRange = textElement.GetParagraphRangeWithFlag(
                                Math.Min(eserRange.Anchor, eserRange.Cursor),
                                Math.Abs(eserRange.Cursor - eserRange.Anchor),
                                flag);

                            fElementInfos.Add(info);
                            // An element with several ranges is added once per range, and each
                            // copy carries all of its ranges.
                            newESElements.Add(new ElementSelectionElement(eserElement.Element, eserElement.ToArray()));
                        }
                    }
                    else if (eserElement.Element is TextElement)
                    {
                        TextElement textElement = element as TextElement;
                        ElementInfo info        = new ElementInfo();

                        info.Page    = eserPage.Page;
                        info.Element = element;
                        // Whole element: the ranges run from 0 over the full text length.
                        info.OldParaRange = textElement.GetParagraphRange(0, textElement.Length);
                        info.NewParaRange = textElement.GetParagraphRangeWithFlag(0, textElement.Length, flag);

                        fElementInfos.Add(info);
                        newESElements.Add(new ElementSelectionElement(eserElement.Element, eserElement.ToArray()));
                    }
                    else
                    {
                        ElementInfo info = new ElementInfo();
                        info.Page    = eserPage.Page;
                        info.Element = element;
                        info.OldFlags = element.GetFlags();

                        // Flags are copied until one of the same type turns up. If one does,
                        // NewFlags is the unchanged current list, so an element that is already
                        // flagged keeps its flags. Otherwise the copy holds every existing flag
                        // and the new one is appended last.
                        bool bFlagFound = false;
                        Flags tmpFlags = new Flags();

                        foreach (Flag check in element.GetFlags())
                        {
                            if (check.TypeName == flag.TypeName)
                            {
                                bFlagFound = true;
                                info.NewFlags = element.GetFlags();
                                break;
                            }

                            tmpFlags.Add(check);
                        }

                        if (!bFlagFound)
                        {
                            tmpFlags.Add(flag);
                            info.NewFlags = tmpFlags;
                        }

                        newESElements.Add(new ElementSelectionElement(eserElement.Element));
                        fElementInfos.Add(info);
                    }

                    fScribble.InternalInvalidate(eserPage.Page, element.BoundingBoxWithAdornments);
                }

                // Loose strokes on this page are turned into groups below, and each new group
                // joins the rebuilt page's element list.
                Strokes strokes          = eserPage.GetStrokes();
                Strokes groupedStrokes   = eserPage.Page.Ink.CreateStrokes();

                if ((strokes != null) && (strokes.Count > 0))
                {
                    fScribble.InternalInvalidate(eserPage.Page, strokes.GetBoundingBox());

                    // We create strokes as children so they automatically become part of 
                    // the edit history.
                    EditGroups editGroups = new EditGroups(fScribble);
                    // GroupStrokes does the grouping and returns a selection of the result. The
                    // EditGroups object is kept so Undo and Redo can reverse and repeat it.
                    ElementSelection selection = (ElementSelection)editGroups.GroupStrokes(fScribble.CreateSelection(eserPage.Page), eserPage.Page, strokes);
                    fEditGroups.Add(editGroups);

                    foreach (ElementSelectionElement group in selection[0])
                    {
                        // Only group elements receive the flag; any other entries in the result
                        // are reselected unchanged.
                        if (group.Element is GroupElement)
                        {
                            ElementInfo info = new ElementInfo();

                            info.Page = eserPage.Page;
                            info.Element  = group.Element;

                            // NewFlags starts empty, so the new group's flag list holds just this
                            // flag.
                            info.NewFlags.Add(flag);
                            group.Element.SetFlags(info.NewFlags);
                        }

                        newESElements.Add(new ElementSelectionElement(group.Element));
                        fScribble.InternalInvalidate(eserPage.Page, group.Element.BoundingBoxWithAdornments);
                    }

                    // Strokes still left in the grouping result stay selected as strokes on the
                    // rebuilt page.
                    groupedStrokes.Add(selection[0].GetStrokes());
                    updatedSelection = true;
                }

                // Every page is rebuilt, but the rebuilt pages are used only when updatedSelection
                // is set.
                newESPage.Add(new ElementSelectionPage(eserPage.Page, new StrokeIds(eserPage.Page.InkIds, groupedStrokes), (ElementSelectionElement[])newESElements.ToArray(typeof(ElementSelectionElement))));
            }

            if (updatedSelection)
            {
                fNewSelection = (ElementSelection)fScribble.CreateSelection(fNewSelection, (ElementSelectionPage[])newESPage.ToArray(typeof(ElementSelectionPage)));
            }
        }

        /// <summary>
        /// Counterpart of Flag: records removal of the flag type. It also ungroups automatic groups
        /// that can go, and moves their freed strokes into the rebuilt selection.
        /// </summary>
        private void Unflag(
            Flag           flag)
        {
            bool updatedSelection = false;
            ArrayList newESPage = new ArrayList();

            foreach (ElementSelectionPage eserPage in fNewSelection)
            {
                // Collects the strokes freed by ungrouping on this page.
                Strokes newStrokes = eserPage.Page.Ink.CreateStrokes();
                ArrayList newESElements = new ArrayList();

                foreach (ElementSelectionElement eserElement in eserPage)
                {
                    DrawElement element = eserElement.Element;
                    fScribble.InternalInvalidate(eserPage.Page, element.BoundingBoxWithAdornments);

                    if ((eserElement.Count > 0) && (eserElement.Element is TextElement))
                    {
                        TextElement textElement = element as TextElement;

                        foreach (ElementSelectionRange eserRange in eserElement)
                        {
                            ElementInfo info = new ElementInfo();

                            info.Page = eserPage.Page;
                            info.Element = element;

                            info.OldParaRange = textElement.GetParagraphRange(
                                Math.Min(eserRange.Anchor, eserRange.Cursor),
                                Math.Abs(eserRange.Cursor - eserRange.Anchor));

                            info.NewParaRange = textElement.GetParagraphRangeWithoutFlag(
                                Math.Min(eserRange.Anchor, eserRange.Cursor),
                                Math.Abs(eserRange.Cursor - eserRange.Anchor),
                                flag);

                            fElementInfos.Add(info);
                            newESElements.Add(new ElementSelectionElement(eserElement.Element, eserElement.ToArray()));
                        }
                    }
                    else if (eserElement.Element is TextElement)
                    {
                        TextElement textElement = element as TextElement;
                        ElementInfo info = new ElementInfo();

                        info.Page = eserPage.Page;
                        info.Element = element;
                        info.OldParaRange = textElement.GetParagraphRange(0, textElement.Length);
                        info.NewParaRange = textElement.GetParagraphRangeWithoutFlag(0, textElement.Length, flag);

                        fElementInfos.Add(info);
                        newESElements.Add(new ElementSelectionElement(eserElement.Element, eserElement.ToArray()));
                    }
                    else
                    {
                        // Only the first flag of the type is removed, because the loop breaks
                        // after it. An element without the flag gets no record and is not added to
                        // the rebuilt page's element list.
                        Flags origFlags = element.GetFlags();

                        for (int i = 0; i < origFlags.Count; i++)
                        {
                            Flag check = origFlags[i];

                            if (flag.TypeName == check.TypeName)
                            {
                                ElementInfo info = new ElementInfo();

                                info.Page    = eserPage.Page;
                                info.Element = element;
                                info.OldFlags = element.GetFlags();

                                // Index i comes from origFlags but is removed from a fresh
                                // GetFlags list, so both calls must list the flags in the same
                                // order.
                                Flags tmpFlags = element.GetFlags();
                                tmpFlags.RemoveAt(i);
                                info.NewFlags = tmpFlags;

                                // For an automatic group, the flag is removed first so that
                                // CanAutomaticallyUngroup judges the group as it would be without
                                // it. The old flags are put back before ungrouping, so the
                                // ungrouping sub-edit sees the group with its original flags.
                                if (element is GroupElement && (element as GroupElement).Automatic)
                                {
                                    GroupElement group = element as GroupElement;
                                    group.SetFlags(info.NewFlags);

                                    if (group.CanAutomaticallyUngroup)
                                    {
                                        group.SetFlags(info.OldFlags);

                                        // We create strokes as children so they automatically become part of 
                                        // the edit history.
                                        EditGroups editGroups = new EditGroups(fScribble);
                                        // The first page of the ungroup result supplies the freed
                                        // strokes, which take the group's place in the new
                                        // selection.
                                        ElementSelection selection = (ElementSelection)editGroups.UngroupAutomaticGroup(fScribble.CreateSelection(fScribble.CreateSelection(eserPage.Page), null, group));
                                        fEditGroups.Add(editGroups);
                                        Strokes strokes = selection[0].GetStrokes();

                                        if ((strokes != null) && (strokes.Count > 0))
                                        {
                                            newStrokes.Add(strokes);
                                        }

                                        updatedSelection = true;
                                    }
                                    else
                                    {
                                        // A group that cannot be ungrouped stays selected as an
                                        // element.
                                        newESElements.Add(new ElementSelectionElement(group));
                                    }
                                }
                                else
                                {
                                    newESElements.Add(new ElementSelectionElement(eserElement.Element));
                                }

                                fElementInfos.Add(info);
                                break;
                            }
                        }
                    }

                    fScribble.InternalInvalidate(eserPage.Page, element.BoundingBoxWithAdornments);
                }

                // The rebuilt page selects the freed strokes plus the elements that were kept.
                newESPage.Add(new ElementSelectionPage(eserPage.Page, eserPage.Page.InkIds.CreateStrokeIds(newStrokes), (ElementSelectionElement[])newESElements.ToArray(typeof(ElementSelectionElement))));
            }

            if (updatedSelection)
            {
                fNewSelection = (ElementSelection)fScribble.CreateSelection(fNewSelection, (ElementSelectionPage[])newESPage.ToArray(typeof(ElementSelectionPage)));
            }
        }

        /// <summary>
        /// Builds fNewSelection from a caret alone. If the caret sits in text, its paragraph is
        /// used. Otherwise the text paragraph, draw element, ink drawing or ink line whose box
        /// holds the caret, or lies nearest to it, is used. fNewSelection stays null when the page
        /// offers no candidate.
        /// </summary>
        private void GenerateSelectionFromCursor()
        {
            if (fOldSelection.CursorElement != null)
            {
                // Cursor within text type.
                int paragraph = fOldSelection.CursorElement.GetCursorParagraph(fOldSelection.Cursor).Index;
                int start     = fOldSelection.CursorElement.GetStartOfParagraphCursor(paragraph);
                int end       = fOldSelection.CursorElement.GetEndOfParagraphCursor(paragraph);

                // Selects the whole paragraph, from its start cursor to its end cursor.
                fNewSelection = (ElementSelection)ElementSelection.CreateSelection(fOldSelection.CursorPage, fOldSelection.CursorElement, start, end);
            }
            else
            {
                // Attempt to find the element nearest the caret location.
                Element element    = null;
                int paragraph      = -1;
                // Distances run from each candidate's top-left corner to the caret.
                double minDistance = System.Double.MaxValue;
                // Selection rule: the first candidate whose box contains the caret beats every
                // non-containing one. After that, only containing candidates with a smaller corner
                // distance replace it. Until then, the candidate with the smallest distance is
                // kept.
                bool containedCaretLocation = false;

                Point caretLocation = new Point(fOldSelection.CaretLocation.X, fOldSelection.CaretLocation.Y);

                // Check draw elements.
                foreach (DrawElement current in fOldSelection.CursorPage.DrawElements)
                {
                    if (current is TextElement)
                    {
                        TextElement textElement = current as TextElement;

                        for (int i = 0; i < textElement.Paragraphs; i++)
                        {
                            // Text is tested paragraph by paragraph, using each paragraph's own
                            // box.
                            Rectangle paragraphRect = textElement.GetParagraphBoundingBox(i);
                            Point location = paragraphRect.Location;
                            // Example: corner (90, 95) and caret (100, 100) give sqrt(100 + 25),
                            // about 11.18.
                            double distance = Math.Sqrt(Math.Abs(Math.Pow(location.X - caretLocation.X, 2) + Math.Pow(location.Y - caretLocation.Y, 2)));

                            if (containedCaretLocation)
                            {
                                if (paragraphRect.Contains(caretLocation) && distance < minDistance)
                                {
                                    element     = current;
                                    paragraph   = i;
                                    minDistance = distance;
                                }
                            }
                            else
                            {
                                if (paragraphRect.Contains(caretLocation))
                                {
                                    element     = current;
                                    paragraph   = i;
                                    minDistance = distance;

                                    containedCaretLocation = true;
                                }
                                else if (distance < minDistance)
                                {
                                    element     = current;
                                    paragraph   = i;
                                    minDistance = distance;
                                }
                            }
                        }
                    }
                    else
                    {
                        Point location = current.BoundingBox.Location;
                        double distance = Math.Sqrt(Math.Abs(Math.Pow(location.X - caretLocation.X, 2) + Math.Pow(location.Y - caretLocation.Y, 2)));

                        if (containedCaretLocation)
                        {
                            if (current.BoundingBox.Contains(caretLocation) && distance < minDistance)
                            {
                                element = current;
                                paragraph = -1;
                                minDistance = distance;
                            }
                        }
                        else
                        {
                            if (current.BoundingBox.Contains(caretLocation))
                            {
                                element = current;
                                paragraph = -1;
                                minDistance = distance;

                                containedCaretLocation = true;
                            }
                            else if (distance < minDistance)
                            {
                                element = current;
                                paragraph = -1;
                                minDistance = distance;
                            }
                        }
                    }
                }

                // Check ink elements.
                foreach (InkElement current in fOldSelection.CursorPage.InkElements)
                {
                    // Ink drawings are compared as whole elements; ink elements that are neither
                    // drawings nor paragraphs are never candidates.
                    if (current is InkDrawingElement)
                    {
                        Point location  = current.BoundingBox.Location;
                        double distance = Math.Sqrt(Math.Abs(Math.Pow(location.X - caretLocation.X, 2) + Math.Pow(location.Y - caretLocation.Y, 2)));

                        if (containedCaretLocation)
                        {
                            if (current.BoundingBox.Contains(caretLocation) && distance < minDistance)
                            {
                                element     = current;
                                paragraph   = -1;
                                minDistance = distance;
                            }
                        }
                        else
                        {
                            if (current.BoundingBox.Contains(caretLocation))
                            {
                                element = current;
                                paragraph = -1;
                                minDistance = distance;

                                containedCaretLocation = true;
                            }
                            else if (distance < minDistance)
                            {
                                element     = current;
                                paragraph   = -1;
                                minDistance = distance;
                            }
                        }
                    }

                    // Ink paragraphs are compared line by line, so a single line can be chosen.
                    if (current is InkParagraphElement)
                    {
                        foreach (InkLineElement line in current.Elements)
                        {
                            Point location = line.BoundingBox.Location;
                            double distance = Math.Sqrt(Math.Abs(Math.Pow(location.X - caretLocation.X, 2) + Math.Pow(location.Y - caretLocation.Y, 2)));

                            if (containedCaretLocation)
                            {
                                if (line.BoundingBox.Contains(caretLocation) && distance < minDistance)
                                {
                                    element = line;
                                    paragraph = -1;
                                    minDistance = distance;
                                }
                            }
                            else
                            {
                                if (line.BoundingBox.Contains(caretLocation))
                                {
                                    element = line;
                                    paragraph = -1;
                                    minDistance = distance;

                                    containedCaretLocation = true;
                                }
                                else if (distance < minDistance)
                                {
                                    element = line;
                                    paragraph = -1;
                                    minDistance = distance;
                                }
                            }
                        }
                    }
                }

                if (element != null)
                {
                    // paragraph stays -1 for every non-text choice, so only a text winner gets a
                    // paragraph selection.
                    if (element is TextElement && paragraph != -1)
                    {
                        TextElement textElement = element as TextElement;

                        int start = textElement.GetStartOfParagraphCursor(paragraph);
                        int end   = textElement.GetEndOfParagraphCursor(paragraph);

                        ElementSelection selection = ElementSelection.CreateSelection(fOldSelection.CursorPage, textElement, start, end);
                        fNewSelection = selection;
                    }
                    else if (element is DrawElement)
                    {
                        fNewSelection = (ElementSelection)fScribble.CreateSelection(fOldSelection, null, (element as DrawElement));
                    }
                    else if (element is InkElement)
                    {
                        // An ink winner is selected through its strokes rather than as an element.
                        fNewSelection = (ElementSelection)fScribble.CreateSelection(fOldSelection, (element as InkElement).GetStrokes());
                    }
                }
            }
        }
    }
}
