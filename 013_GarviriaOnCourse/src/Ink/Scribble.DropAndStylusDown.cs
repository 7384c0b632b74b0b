/*
 * Handles drops, wheel scrolling, mouse leave and pen or mouse presses for a notebook page that
 * extends Doodle. OnDragDrop picks one of several paths from whether a drag started inside the
 * control (fDragging) and which data formats arrive. Each path wraps its edits in
 * BeginEditBatch/EndEditBatch and records each step with PushEdit. HitTestAppend lets drops land
 * just below the last line of text. HitTestSelection and ShouldDeactivateOverlay use the same
 * bubble, flag and selection probes. OnOverlayStylusDown stores press state in fields and either
 * selects directly or installs a mode object (ColumnSizeMode, SelectionMode) for the rest of the
 * gesture.
 */
namespace Garviria.OnCourse.Ink
{
#region Namespace Imports

using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Drawing.Printing;
using System.Windows.Forms;

using Microsoft.Ink;
using Microsoft.StylusInput;
using Microsoft.StylusInput.PluginData;
using mshtml;

#endregion

public partial class Scribble : Doodle
{	
	#region Methods

	#region Drag

	protected override void OnDragDrop(DragEventArgs drgevent)
	{
		// A drop ends the drag, so the drag timer is stopped before any drop handling runs.
		if (fDragTimer.Enabled)
		{
			fDragTimer.Stop();
		}

		// The event gives screen coordinates. They are converted to client pixels, which are
		// passed to Paste, and then to ink space for every hit test.
		Point		mouse			= new Point(drgevent.X, drgevent.Y);
		Point		client			= PointToClient(mouse);
		bool		appendToElement	= false;
		Point		scribble		= Overlay.PixelToInkSpace(client);

		// The control's own text format always takes this path. Plain, Unicode, HTML and RTF text
		// take it only when the drag came from outside; a drag started here with other data goes
		// to the later branches.
		appendToElement =
			drgevent.Data.GetDataPresent(TextData.ClipboardFormat.Name) ||
			(!fDragging &&  (
				drgevent.Data.GetDataPresent(DataFormats.UnicodeText) ||
				drgevent.Data.GetDataPresent(DataFormats.StringFormat) ||
				drgevent.Data.GetDataPresent(DataFormats.Html) ||
				drgevent.Data.GetDataPresent(DataFormats.Rtf)));

		if (appendToElement)
		{
			drgevent.Effect = fDragging ? DragDropEffects.Move : DragDropEffects.Copy;

			// Moving a selection onto itself only sets the effect to None; nothing is deleted or
			// pasted.
			if (OverTextSelection(scribble.X, scribble.Y) && fDragging)
			{
				// If we are over a selected text element and we are doing a move operation 
				// then stop.
				drgevent.Effect = DragDropEffects.None;
			}
			else
			{
				// The batch groups the delete, caret change, newline insert and paste into one
				// unit. It is closed at the end of this branch.
				this.BeginEditBatch();

				// Captured before the delete so the deleted ranges can still be read when the drop
				// index is adjusted below.
				ElementSelection		sourceSelection		= this.Selection as ElementSelection;

				if (fDragging)
				{
					EditOperations.EditElements		edit		= new EditOperations.EditElements(this);

					// For a move, the source is deleted before the destination is hit-tested, so
					// the hit test and cursor see the page after the deletion.
					edit.Delete(this.Selection);
					PushEdit(edit);
				}
			
				TextElement				dest			= this.Page.DrawElementHitTest(scribble) as TextElement;
				Scale2d					scale			= GetScale();
				int						index			= 0;
			
				if (dest != null)
				{
					// Dropping into an element
					index = dest.GetPointCursor(scribble, scale.X, scale.Y);
				}
				else
				{
					//Check if they are dropping below the last text element and create a new text element so 
					//the user can scroll down and drop at the bottom easily.
					dest = HitTestAppend(scribble);

					// The point is below a text element but inside its box extended by one line.
					// The caret goes to the end, a carriage return is inserted, and index becomes
					// the new end, so the paste starts on a fresh line.
					if (dest != null)
					{
						// Dropping into an element
						EditOperations.ChangeSelection	selChange = new EditOperations.ChangeSelection(this);

						this.Selection = selChange.Do(this.Selection, ElementSelection.CreateSelection(this.Page, dest, dest.Length, dest.Length));
						PushEdit(selChange);

						// The attributes are saved and written back after the insert, so
						// fCurrentAttributes ends up as it was before the newline.
						TextAttributes				currentAttrs		= this.fCurrentAttributes;
						EditOperations.EditElements	editElementsReturn	= new EditOperations.EditElements(this);

						SetSelection(editElementsReturn.Insert(
							ScribbleSelection.CreateSelection(this.Page, dest, dest.Length), 
							TextElement.CreateTextRangeFromRawText(
								new string('\r', 1),
								currentAttrs, 
								0,
								0)), 
							true,
							true);

						PushEdit(editElementsReturn);
						fCurrentAttributes = currentAttrs;
						index = dest.Length;
					}
				}
				
				// When moving, the destination can change after deleting the selection so we 
				// need to adjust here.
				if (fDragging)
				{
					if (dest != null)
					{
						// For each selected range in the destination element that ends at or
						// before index, its length is subtracted. Example: a range with Anchor 5,
						// Cursor 2 and index 10 gives index 7; a range ending at 12 leaves index
						// alone.
						foreach (ElementSelectionPage selectionPage in sourceSelection)
						{
							foreach(ElementSelectionElement selectionElement in selectionPage)
							{
								if (!(selectionElement.Element is TextElement))
								{
									continue;
								}

								TextElement			de			= selectionElement.Element as TextElement;

								if (de == dest)
								{
									foreach (ElementSelectionRange range in selectionElement)
									{
										if (Math.Max(range.Anchor, range.Cursor) <= index)
										{
											index -= Math.Abs(range.Anchor - range.Cursor);
										}
									}
								}
							}
						}
					}
				}
				
				if (dest != null)
				{
					// The caret is placed at the adjusted index and Paste inserts the dragged data
					// there.
					this.Selection = ScribbleSelection.CreateSelection(this.Page, dest, index);
					Paste(drgevent.Data, client.X, client.Y);
				}
				else
				{
					// With no text element under the drop, the caret snaps to a position a quarter
					// of the cursor height (in ink units) below the drop point.
					Size		size				= PixelToInkSpace(Cursor.Current.Size);
					CaretPlacement		caretPlacement		= SnapCaret(this.Page, scribble.X, scribble.Y + (int)(size.Height * 0.25));

					this.Selection = ScribbleSelection.CreateSelection(this.Page, new Point(caretPlacement.X, caretPlacement.Y));

					Paste(drgevent.Data, client.X, client.Y);
				}
				EndEditBatch();
			}
			
			StopDrawingTrackingRectangle();
			// Base gets a copy of the arguments with both effect values set to None, not the
			// original arguments.
			base.OnDragDrop(new DragEventArgs(drgevent.Data, drgevent.KeyState, drgevent.X, drgevent.Y, DragDropEffects.None, DragDropEffects.None));
			return;
		}
		else if (!fDragging && drgevent.Data.GetDataPresent(ElementData.ClipboardFormat.Name))
		{
			// An element drag from outside only places the caret at the tracking rectangle's
			// top-left. The original arguments then go to base at the end of the method.
			this.Selection = ScribbleSelection.CreateSelection(this.Page, new Point(TrackingRectangle.X, TrackingRectangle.Y));
			StopDrawingTrackingRectangle();
		}
		else if (!fDragging)
		{
			// We are not dragging so must be an external drop into the scribble.
			TextElement			h			= this.Page.DrawElementHitTest(scribble) as TextElement;

			// For an external drop of any other data, only the caret is placed: inside the text
			// element under the point, or snapped below it. Base receives the original arguments.
			if (h != null)
			{
				Scale2d			scale2d			= GetScale();
				int				cursor			= h.GetPointCursor(scribble, scale2d.X, scale2d.Y);

				this.Selection = ScribbleSelection.CreateSelection(
					this.Page, h, cursor);
			}
			else
			{
				Size			size			= PixelToInkSpace(Cursor.Current.Size);
				CaretPlacement			cp			= SnapCaret(this.Page, scribble.X, scribble.Y + (int)(size.Height * 0.25));

				this.Selection = ScribbleSelection.CreateSelection(this.Page, new Point(cp.X, cp.Y));
			}
		}
		else if (fDragging && this.Selection is ElementSelection && (this.Selection as ElementSelection).IsAllText)
		{
			// We now know that we are dragging text within a scribble, it
			// is within element and is all text so we can try to move like the cool kids do.

			// 1. Move the source text(s) from the selection to the drop point and in.
			// 2. Make sure the source text still shows as being selected.
			TextElement			h			= HitTestAppend(scribble);
			
			// If no text element is at or just below the point, nothing is moved here and the drop
			// falls through to base.
			if (h != null)
			{
				ElementSelection		sourceSelection		= this.Selection as ElementSelection;
				ArrayList				elements			= new ArrayList();
				
				// Collects each text element touched by the selection. Whole elements are kept,
				// not their selected ranges, and the insert loop copies each element's full text.
				foreach (ElementSelectionPage page in sourceSelection)
				{
					foreach(ElementSelectionElement element in page)
					{
						TextElement			te			= element.Element as TextElement;

						if (te != null)
						{
							elements.Add(te);
						}
					}
				}
				
				// ArrayList.Sort uses the elements' own comparison, which fixes the order they are
				// inserted in.
				elements.Sort();
				
				// Dropping onto one of the source elements skips this path entirely and leaves the
				// drop to base.
				if (!elements.Contains(h))
				{
					BeginEditBatch();
					EditOperations.EditElements		deleteEdit		= new EditOperations.EditElements(this);

					deleteEdit.Delete(this.Selection);
					PushEdit(deleteEdit);

					Scale2d		scale		= GetScale();
					// The index is taken after the delete, so it reflects the shortened text.
					int			index		= h.GetPointCursor(scribble, scale.X, scale.Y);
					
					// Select the end of the text element.
					EditOperations.ChangeSelection		selChange	= new EditOperations.ChangeSelection(this);

					// The point lies below the element's box, in the extra line HitTestAppend
					// allows. The text goes after a new carriage return at the end of the element.
					if (!h.BoundingBox.Contains(scribble))
					{
						this.Selection = selChange.Do(sourceSelection, ElementSelection.CreateSelection(this.Page, h, h.Length, h.Length));
						PushEdit(selChange);

						TextAttributes				currentAttrs			= this.fCurrentAttributes;
						EditOperations.EditElements	editElementsReturn	= new EditOperations.EditElements(this);

						SetSelection(editElementsReturn.Insert(
							this.Selection,
							TextElement.CreateTextRangeFromRawText(
								new string('\r', 1),
								currentAttrs,
								0,
								0)), 
							true,
							true);

						PushEdit(editElementsReturn);
						this.fCurrentAttributes = currentAttrs;
						index = h.Length;
					}
					else
					{
						this.Selection = selChange.Do(sourceSelection, ElementSelection.CreateSelection(this.Page, h, index, index));
						PushEdit(selChange);
					}

					// Move each of the elements found in the selection that did not
					// overlay with dest to dest.
					this.Selection = ScribbleSelection.CreateSelection(this.Page, h, index);

					foreach(TextElement r in elements)
					{
						EditOperations.EditElements		insertEditRange		= new EditOperations.EditElements(this);

						SetSelection(insertEditRange.Insert(
							this.Selection,
							r.GetTextRange(0, r.Length)), 
							true,
							true);

						PushEdit(insertEditRange);

						TextAttributes					currentAttrs		= this.fCurrentAttributes;
						EditOperations.EditElements		editReturn			= new EditOperations.EditElements(this);

						SetSelection(editReturn.Insert(
							this.Selection,
							TextElement.CreateTextRangeFromRawText(
								new string('\r', 1),
								currentAttrs,
								0,
								0)), 
							true,
							true);

						PushEdit(editReturn);
						this.fCurrentAttributes = currentAttrs;
					}
					EndEditBatch();

					StopDrawingTrackingRectangle();
					base.OnDragDrop(new DragEventArgs(drgevent.Data, drgevent.KeyState, drgevent.X, drgevent.Y, DragDropEffects.None, DragDropEffects.None));
					return;
				}
			}
		}
		else if (fDragging && (this.Selection is BinderSelection || this.Selection is HtmlSelection))
		{
			// We are dragging text from a binder or html selection,
			// so clear the selection and paste the text wherever the user dropped it.	
			if (!this.Selection.IsEmpty)
			{
				// A binder or HTML selection cannot be moved, so it is cleared and the data is
				// copied to a snapped caret instead.
				SelectNone();
			}
			
			drgevent.Effect = DragDropEffects.Copy;
			Size			size			= PixelToInkSpace(Cursor.Current.Size);
			CaretPlacement			cp			= SnapCaret(this.Page, scribble.X, scribble.Y + (int)(size.Height * 0.25));

			this.Selection = ScribbleSelection.CreateSelection(this.Page, new Point(cp.X, cp.Y));
			Paste(drgevent.Data, scribble.X, scribble.Y);
			
			base.OnDragDrop(new DragEventArgs(drgevent.Data, drgevent.KeyState, drgevent.X, drgevent.Y, DragDropEffects.None, DragDropEffects.None));
			return;
		}

		// All other cases, including a move onto the source element, get the original arguments.
		base.OnDragDrop(drgevent);
	}

	/// <summary>
	/// Returns the first text element, in DrawElements order, whose box extended downward by the
	/// height of its last line contains the point; returns null otherwise. Example: Y 1000 and
	/// Height 500 with last-line ascent 300 and descent 100 covers Y 1000 to 1900, so a point at
	/// 1700 matches.
	/// </summary>
	private TextElement HitTestAppend(Point point)
	{
		TextElement				found			= null;
		
		foreach (DrawElement element in this.Page.DrawElements)
		{
			if (element is TextElement)
			{
				TextElement	te			= element as TextElement;
				Rectangle	r			= te.BoundingBox;

				r.Height += te.GetLineAscent(te.Lines-1) + te.GetLineDescent(te.Lines-1);
				
				if (r.Contains(point))
				{
					found = te;
					break;
				}
			}
		}
		return found;
	}

	#endregion

	#region Input
		
	/// <summary>
	/// Returns true when this control handles the press itself. That means a page selection that
	/// includes this page, or, in mouse or lasso mode, a bubble, flag, text, binder or HTML
	/// selection, or a hyperlink. Otherwise base decides.
	/// </summary>
	protected override bool ShouldDeactivateOverlay(Point point)
	{
		if (this.Selection is PageSelection)
		{
			foreach (Page page in this.Selection as PageSelection)
			{
				if (page == this.Page)
				{
					return true;
				}
			}
		}

		if (Overlay.CurrentMode is MouseMode || Overlay.CurrentMode is LassoMode)
		{
			BubbleInfo	bubble		= BubbleHitTest(point.X, point.Y);

			if (bubble != null)
			{
				return true;
			}

			if (OverFlag())
			{
				return true;
			}

			if (OverTextSelection(point.X, point.Y))
			{
				return true;
			}

			if (OverBinderSelection(point.X, point.Y))
			{
				return true;
			}

			if (OverHtmlSelection(point.X, point.Y))
			{
				return true;
			}

			if (OverHyperlink())
			{
				return true;
			}
		}
		return base.ShouldDeactivateOverlay(point);
	}

	#endregion

	#region Input

	/// <summary>
	/// Converts pixels to ink space and checks the bubble first. A bubble's size handle gives East,
	/// its body gives Selection, then the text, binder and HTML selections are tried before base.
	/// </summary>
	public override SelectionHitResult HitTestSelection(int x, int y)
	{
		Point		pt		= new Point(PixelToInkSpaceX(x), PixelToInkSpaceY(y));

		BubbleInfo		bubble		= BubbleHitTest(pt.X, pt.Y);

		if (bubble != null)
		{
			if (bubble.SizeHit)
			{
				return SelectionHitResult.East;
			}
			else
			{
				return SelectionHitResult.Selection;
			}
		}
		else
		{
			if (OverTextSelection(pt.X, pt.Y))
			{
				return SelectionHitResult.Selection;
			}

			if (OverBinderSelection(pt.X, pt.Y))
			{
				return SelectionHitResult.Selection;
			}

			if (OverHtmlSelection(pt.X, pt.Y))
			{
				return SelectionHitResult.Selection;
			}
		}
		return base.HitTestSelection(x, y);
	}

	#endregion

	#region Flags

	protected override void OnMouseLeave(EventArgs e)
	{
		base.OnMouseLeave(e);

		// Base runs first, so the disposed check guards only the work below.
		if (IsDisposed)
		{
			// Do nothing.
		}
		else
		{
			if (!fDragging)
			{
				// Bubbles stay visible during a drag and are cleared only when none is in
				// progress.
				ClearBubbles();
			}

			if (Overlay.CurrentMode is InsertSpaceMode)
			{
				InsertSpaceMode				mode		= Overlay.CurrentMode as InsertSpaceMode;

				// -1 marks an unset insert-space line. Both ends are reset and the control is
				// repainted at once, so the guide line disappears when the pointer leaves.
				if (mode.StartY != -1)
				{
					mode.StartY = -1;
					mode.EndY = -1;
					Invalidate();
					Update();
				}
			}
			else if (Overlay.CurrentMode is InsertShapeMode)
			{
				Invalidate();
				Update();
			}
		}
	}
	
	#endregion

	#region Paint
	
	protected override void OnMouseWheel(MouseEventArgs e) 
	{
		// One notch is 120 delta, so integer division ignores partial notches. Wheel-down delta is
		// negative and scrolls down. Example: delta -120, 3 lines and a small change of 50 add
		// 150. The result is clamped to the maximum minus one page, with 0 applied last.
		fVScrollPos = Math.Max(
			Math.Min(
			fVScrollPos + (((-e.Delta / 120) * SystemInformation.MouseWheelScrollLines) * fSmallChange.Height),  
			fScrollMax.Height - fLargeChange.Height), 
			0);
			
		Matrix			view		= Overlay.ViewTransform;

		// The appended translation removes the current vertical offset. The prepended one applies
		// the new scroll before the existing transform, so fVScrollPos is scaled by the view.
		view.Translate(0.0f, -view.OffsetY, MatrixOrder.Append);
		view.Translate(0.0f, -fVScrollPos, MatrixOrder.Prepend);
		Overlay.ViewTransform = view;

		UpdateScrollSize();

		Invalidate();
	}

	#endregion

	#region Stylus

	// Handle overlay stylus down to pass all events the overlay mode does not
	// care about to the scribble mode.
	protected override void OnOverlayStylusDown(StylusDownData e)
	{
		// The first two packet values are the press point in ink space. The client-pixel copy is
		// for HitTestSelection.
		Point			point		= new Point(e.GetData()[0], e.GetData()[1]);
		Point			client		= Overlay.InkSpaceToPixel(point);

		fStylusDownPoint = point;
		fRightButtonOnStylusDown = Overlay.RightButton;

		// A right-click on a page selection sets a flag to keep that selection.
		if (Overlay.RightButton && this.Selection is PageSelection)
		{
			fKeepPageSelectionAfterClick = true;
		}

		if ((Overlay.CurrentMode is MouseMode) || (Overlay.CurrentMode is LassoMode))
		{
			BubbleInfo		bubble		= BubbleHitTest(point.X, point.Y);

			if (bubble != null)
			{
				if (bubble.TextParagraph != -1 && bubble.Element is TextElement)
				{
					// Select the bulleted list.
					TextElement			te			= bubble.Element as TextElement;
					// Selects a bulleted item with its children. The loop stops at the first later
					// paragraph in an earlier column, or in the same column at the same or lower
					// level, and ends at the paragraph before it. Example: levels 0,1,2,0 from
					// paragraph 0 end at paragraph 2. If none follows, lines equals te.Paragraphs.
					int					start		= te.GetStartOfParagraphCursor(bubble.TextParagraph);
					int					lines		= bubble.TextParagraph;
					int					paraLevel		= te.GetParagraphLevel(bubble.TextParagraph);
					int					paraColumn		= te.GetParagraphColumn(bubble.TextParagraph);

					while(lines < te.Paragraphs)
					{
						lines += 1;
					
						if (lines < te.Paragraphs)
						{
							int		childParaLevel	= te.GetParagraphLevel(lines);
							int		childParaColumn	= te.GetParagraphColumn(lines);
							
							if (childParaColumn < paraColumn || 
								(childParaColumn == paraColumn && childParaLevel <= paraLevel))
							{
								lines -= 1;
								break;
							}
						}
					}

					int		end			= te.GetEndOfParagraphCursor(lines);
					
					this.Selection = ElementSelection.CreateSelection(this.Page, te, start, end);
				}
				else
				{
					// Hit the bubble for an element.
					// Toggle state if the user hit the same element and also
					// is using the ctrl key.
					ElementSelection		selection		= this.Selection as ElementSelection;
					
					// With Ctrl held and a one-page selection on this page, the clicked element is
					// toggled. The element list is rebuilt without it, or with it added if it was
					// absent; the selected strokes are kept.
					if ((ModifierKeys & Keys.Control) == Keys.Control && 
							selection != null && 
							selection.Count == 1 && 
							selection[0].Page == this.Page)
					{
						// Subtract
						ElementSelectionPage		currentPage		= selection[0];
						ArrayList					selectedItems	= new ArrayList();
						bool						same			= false;

						foreach (ElementSelectionElement selectedElement in currentPage)
						{
							if (selectedElement.Element != bubble.Element)
							{
								selectedItems.Add(new ElementSelectionElement(selectedElement.Element));
							}
							else
							{
								same = true;
							}
						}
						
						if (!same)
						{
							selectedItems.Add(new ElementSelectionElement(bubble.Element));
						}

						ElementSelectionPage		[]copyPages		= { new ElementSelectionPage(
							currentPage.Page,
							new StrokeIds(currentPage.Page.InkIds, currentPage.GetStrokes()),
							(ElementSelectionElement[])selectedItems.ToArray(typeof(ElementSelectionElement)))};
						
						this.Selection = ElementSelection.CreateSelection(this.Page, copyPages);
					}
					else if (bubble.ColumnHit != -1)
					{
						// Get into the column size mode.
						Graphics			graphics		= CreateGraphics();
						PixelMapX			pixelMap		= new PixelMapX(graphics);
						IntPtr				hdc				= graphics.GetHdc();

						// Pass the tracking rectangle of the column to the mode object.
						System.Drawing.Rectangle trackingRectangle = PixelToInkSpace(this.ClientRectangle);

						// The tracking strip is 2 device pixels wide, converted to ink units, and
						// centred on the column break: the element's left edge plus the break
						// offset, minus one pixel.
						trackingRectangle.X					= bubble.Element.BoundingBox.X + (int)bubble.ColumnBreaks[bubble.ColumnHit] - pixelMap.P2H(1);
						trackingRectangle.Width				= pixelMap.P2H(2);

						ColumnSizeMode				mode			= new ColumnSizeMode((bubble.Element as TextElement), bubble.ColumnHit, point.X, trackingRectangle);
						
						Overlay.CurrentMode = mode;
						System.Drawing.Rectangle	track			= InkSpaceToPixel(mode.ColumnRectangle);
						
						Win32.RECT 					rect			= new Win32.RECT();

						rect.left = track.Left;
						rect.top = track.Top;
						rect.right = track.Right;
						rect.bottom = track.Bottom;
						// DrawFocusRect draws the column feedback in XOR mode on the control's
						// device context, which is released right after.
						Win32.DrawFocusRect(hdc, ref rect);	
						
						graphics.ReleaseHdc(hdc);					
						graphics.Dispose();
					}
					else if (bubble.SizeHit)
					{
						// The edit batch and fPreOperationSelection are set up here, and the batch
						// is not closed within this method.
						BeginEditBatch();

						fPreOperationSelection = this.Selection;
						EditOperations.ChangeSelection	selChange	= new EditOperations.ChangeSelection(this);

						this.Selection = selChange.Do(this.Selection, ElementSelection.CreateSelection(this.Page, (Strokes)null, new DrawElement[] { bubble.Element }));
						PushEdit(selChange);
					}
					else
					{
						this.Selection = ElementSelection.CreateSelection(this.Page, (Strokes)null, new DrawElement[] { bubble.Element });
					}
				}
				
				Update();
				// Marks this press as consumed by the bubble so a later click does not select
				// again.
				fIgnoreClickSelect = true;
			}
			else
			{
				// Test for a flag click.
				Rectangle		flag		= GetFlagRectangle(point.X, point.Y);

				if (!flag.IsEmpty)
				{
					fClickFlag = flag;
					// A flag press is stored and the method returns, skipping all later selection
					// and mode handling.
					return;
				}
			}
		}

		SelectionHitResult		hitResult		= HitTestSelection(client.X, client.Y);
		// Extending means Shift is held and the current selection's cursor is on this page.
		bool					extendingSelection = (ModifierKeys & Keys.Shift) == Keys.Shift && this.Page == (this.Selection as ScribbleSelection).CursorPage;

		if (hitResult == SelectionHitResult.None)
		{
			// Pressing outside any selection replaces it with a fresh one at the point. This is
			// skipped when Shift is extending in mouse mode, or when an empty selection is already
			// on this page.
			if ((!this.Selection.IsEmpty || (this.Selection as ScribbleSelection).CursorPage != this.Page) &&
				!(Overlay.CurrentMode is MouseMode && extendingSelection))
			{
				this.Selection = CreateSelection(this.Page, point.X, point.Y);
				Update();
			}
		}
		else if (!(Overlay.CurrentMode is ColumnSizeMode))
		{
			base.OnOverlayStylusDown(e);
		}

		// After a right-button or inverted-pen press, the last permanent mode is restored.
		if (Overlay.RightButton || Overlay.Inverted)
		{
			if (Overlay.RightButton && hitResult != SelectionHitResult.None)
			{
				// When a mouse context menu is closed, MouseLeave is trigger but not MouseUp, so do not allow
				// the mouse to retain the focus on the next mouse move.
				fIgnoreClickSelect = true;
			}

			this.StylusState.RestoreLastPermanentMode();
		}

		if (Overlay.CurrentMode is InsertSpaceMode)
		{
			InsertSpaceMode		ism			= Overlay.CurrentMode as InsertSpaceMode;		
					
			// The insert-space gap starts at zero height. OffsetY is the distance from the press
			// line to the bottom of the snapped source rectangle.
			ism.EndY = ism.StartY;
					
			Rectangle		selection		= Rectangle.FromLTRB(0, ism.StartY, Overlay.PixelToInkSpaceX(ClientRectangle.Right), ism.StartY);
			SnapInfo		result			= Snap(this.Selection, selection, SnapLocations.Vertical, SnapLocations.Vertical);

			ism.OffsetY = ism.StartY - result.SourceRectangle.Bottom;
		}
		else if (Overlay.CurrentMode is InsertShapeMode)
		{
			InsertShapeMode		ism			= Overlay.CurrentMode as InsertShapeMode;		
					
			ism.Start = point;
			// The end is set SHAPE_DEFAULT_SIZE right and down from the start, so a click without
			// dragging still gives a default-size shape.
			point.Offset(SHAPE_DEFAULT_SIZE, SHAPE_DEFAULT_SIZE);
			ism.End = point;
		}
		else if (Overlay.CurrentMode is MouseMode)
		{
			if (this.Selection is PageSelection)
			{
				if ( !Overlay.RightButton ) 
				{
					// A left press turns the page selection into a selection derived from it, and
					// the cursor shape is refreshed at the current mouse position.
					this.Selection = CreateSelection(this.Selection);
					Point	mouse	= PointToClient(Cursor.Position);
					
					UpdateCursor(mouse.X, mouse.Y);
				}
			}
			else 
			{
				if (hitResult == SelectionHitResult.None)
				{
					ScribbleSelection	scribbleSelection	= this.Selection as ScribbleSelection;
					// SelectionMode takes over the rest of the gesture, starting from the press
					// point.
					SelectionMode		mode				= new SelectionMode();

					Overlay.CurrentMode = mode;
					mode.Anchor = point;

					DrawElement			drawElement		= this.Page.DrawElementHitTest(point);

					// Text selection starts when a text element is hit. When extending, the hit
					// must be the element that already holds the cursor.
					if (drawElement is TextElement && (!extendingSelection || drawElement == scribbleSelection.CursorElement))
					{
						TextElement		text			= drawElement as TextElement;
						Scale2d			scale			= GetScale();
						int				cursor			= text.GetPointCursor(point, scale.X, scale.Y);

						mode.CursorElement = text;
						
						if (extendingSelection)
						{
							if (scribbleSelection is ElementSelection)
							{
								// When extending an element selection, the first range's anchor on
								// the first element of the first page stays the fixed end.
								mode.Cursor = (scribbleSelection as ElementSelection)[0][0][0].Anchor;
							}
							else
							{
								mode.Cursor = scribbleSelection.Cursor;
							}
						}
						else
						{
							mode.Cursor = cursor;
						}

						mode.State = SelectionModeState.Text;

						DateTime	now			= DateTime.Now;

						// A press within the double-click time of the previous click leaves the
						// selection unchanged here.
						if (now.Subtract(fLastClickInfo.Time).TotalMilliseconds >= SystemInformation.DoubleClickTime)
						{
							if (extendingSelection)
							{
								MoveToCursor(Page, text, cursor, true, true, true);
							}
							else
							{
								SetSelection(ScribbleSelection.CreateSelection(this.Page, text, cursor), true, true);
							}
						}
					}
					else if (fDocument2 != null && fDocument2.body != null)
					{
						if (extendingSelection && scribbleSelection is HtmlSelection)
						{
							mode.Anchor = ((HtmlSelection)scribbleSelection).AnchorPoint;
						}

						try
						{
							Graphics		graphics		= CreateGraphics();

							IHTMLTxtRange				range1		= fDocument2.selection.createRange() as IHTMLTxtRange;
							IHTMLElement				body		= fDocument2.body;

							// Ink units are HIMETRIC, 2540 per inch, so they are scaled by DPI and
							// offset by the body position. Example: X 2540 at 96 DPI gives 96 plus
							// offsetLeft.
							Point	a			= new Point(((int)((mode.Anchor.X * graphics.DpiX)/2540f)) + body.offsetLeft,((int)((mode.Anchor.Y * graphics.DpiY)/2540f)) + body.offsetTop);
							Point	b			= new Point(((int)((point.X * graphics.DpiX)/2540f)) + body.offsetLeft, ((int)((point.Y * graphics.DpiY)/2540f)) + body.offsetTop);
							graphics.Dispose();
							range1.moveToPoint(a.X, a.Y);

							IHTMLTxtRange		range2		= fDocument2.selection.createRange() as IHTMLTxtRange;
								
							range2.moveToPoint(b.X, b.Y);

							range1.setEndPoint("EndToEnd", range2);

							// If the range's start differs from its end, text lies between anchor
							// and point and an HTML selection is made; otherwise only a caret is
							// placed.
							if (range1.compareEndPoints("StartToEnd", range1) != 0)
							{
								SetSelection(HtmlSelection.CreateSelection(this.Page, mode.Anchor, point, null), true, true);
							}
							else
							{
								SetSelection(ScribbleSelection.CreateSelection(this.Page, point), true, true);
							}
						}
						catch (Exception exception)
						{
							System.Diagnostics.Debug.WriteLine(exception.Message);
							SetSelection(ScribbleSelection.CreateSelection(this.Page, point), true, true);
						}
					}
					else if (this.Page.IBinder != null)
					{
						if (extendingSelection && scribbleSelection is BinderSelection)
						{
							mode.Anchor = ((BinderSelection)scribbleSelection).AnchorPoint;
						}

						// The rectangle is normalised from anchor and point. Example: anchor
						// (500,800) and point (200,900) give X 200, Y 800, width 300, height 100.
						TrackingRectangle = new Rectangle(
							Math.Min(mode.Anchor.X, point.X), Math.Min(mode.Anchor.Y, point.Y), 
							Math.Abs(mode.Anchor.X - point.X), Math.Abs(mode.Anchor.Y - point.Y));

						BinderSelectionInfo	info		= this.Page.IBinder.GetSelectionInfo(mode.Anchor, point);
						
						// A binder selection is made only when the binder reports at least one
						// rectangle; otherwise a caret is placed.
						if (info.Rectangles.Length > 0)
						{
							SetSelection(BinderSelection.CreateSelection(this.Page, mode.Anchor, point, info), true, true);
						}
						else
						{
							SetSelection(ScribbleSelection.CreateSelection(this.Page, point), true, true);
						}

						StartDrawingTrackingRectangle();
					}
					else
					{
						if (extendingSelection && scribbleSelection is ElementSelection)
						{
							Rectangle			bb				= this.SelectionBoundingBox;
							Point				corner			= Point.Empty;

							// When extending, the anchor moves to the selection box corner
							// opposite the press. Example: box (100,100,200,200) and point
							// (50,400) give corner (300,100).
							if (point.X < bb.X)
							{
								corner.X = bb.Right;
							}
							else
							{
								corner.X = bb.X;
							}

							if (point.Y > bb.Y)
							{
								corner.Y = bb.Top;
							}
							else
							{
								corner.Y = bb.Bottom;
							}

							mode.Anchor = corner;
							TrackingRectangle = new Rectangle(
								Math.Min(mode.Anchor.X, point.X), Math.Min(mode.Anchor.Y, point.Y), 
								Math.Abs(mode.Anchor.X - point.X), Math.Abs(mode.Anchor.Y - point.Y));
						}
						else
						{
							TrackingRectangle = new Rectangle(point, new Size(1, 1));
						}

						if (!TrackingRectangle.IsEmpty && TrackingRectangle.Width > 0 && TrackingRectangle.Height > 0)
						{
							// Strokes and elements are hit-tested at 80 percent inside the
							// rectangle.
							Strokes				strokesOver		= this.Ink.HitTest(TrackingRectangle, 80.0f);
							DrawElement[]		elementsOver	= this.Page.DrawElementsInRectangle(TrackingRectangle, 80.0f);

							// Subtract the strokes used by all group elements
							Strokes				groupElementStrokes	= this.Ink.CreateStrokes();

							foreach (DrawElement element in Page.DrawElements)
							{
								if (element is GroupElement)
								{
									groupElementStrokes.Add((element as GroupElement).GetStrokes(true));
								}
							}

							// Strokes owned by group elements are removed, so grouped ink is
							// selected only through its group element.
							strokesOver.Remove(groupElementStrokes);

							SetSelection(ElementSelection.CreateSelection(this.Page, point, strokesOver, elementsOver), true, true);
						}
						
						// Starts drawing the tracking rectangle, whose bounds were set above for
						// the binder or element path.
						StartDrawingTrackingRectangle();
					}
				}
			}
		}
	}

	#endregion

	#endregion
}

} // namespace Garviria.OnCourse.Ink
