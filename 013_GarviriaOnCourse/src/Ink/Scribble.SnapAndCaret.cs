/*
 * Snaps a caret point or a selection rectangle to nearby items, ruled lines, margin lines and the
 * first-page title baseline, then uses the result to place and size the system caret.
 * SnapToElements and SnapToLines each fill a SnapInfo whose SourceRectangle is the input moved by
 * any snap, and SnapCaret turns the combined result into a caret position with ascent and descent.
 * SetSelection is the hub: it swaps the selection, invalidates what changed, updates the caret,
 * binder highlights, MSHTML text range and scroll size. The caret depends on the shared fShowCaret
 * counter, so every HideCaret must be matched by a ShowCaret. The rest deletes pages or items and
 * works out minimum scroll sizes and the group that holds a stroke.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Garviria.OnCourse.Ink.EditOperations;
using Microsoft.Ink;
using mshtml;

namespace Garviria.OnCourse.Ink
{
	public partial class Scribble : Doodle
	{
		#region Private Methods
		/// <summary>
		/// Builds a SnapInfo whose SourceRectangle starts as the input and is moved by at most one
		/// horizontal and one vertical item snap. Both passes test against the original
		/// sourceRectangle, so the vertical snap ignores any horizontal shift already applied.
		/// Tolerances are 635 ink-space units, a quarter of the 2540 units per inch used when
		/// measuring the caret font.
		/// </summary>
		private SnapInfo SnapToElements( Selection selection, Rectangle sourceRectangle, SnapLocations allowedSourceLocations )
		{
			SnapInfo snapInfo = new SnapInfo();
			snapInfo.SourceRectangle = sourceRectangle;

			// With item snapping off, or a selection that has no cursor page, the result is the
			// unmoved rectangle with no snap types set.
			if ( !SnapToElement || !(selection is ScribbleSelection) )
			{
				return snapInfo;
			}
			else
			{
				ScribbleSelection scribbleSelection = selection as ScribbleSelection;

				// Start with a list of all elements.
				ArrayList elements = new ArrayList();

				// Collect the elements on the cursor page.
                foreach(DrawElement drawElement in scribbleSelection.CursorPage.DrawElements)
				{
					elements.Add( drawElement );
				}

				// Remove any selected elements from the list.
				if ( selection is ElementSelection )
				{
					ElementSelection elementSelection = selection as ElementSelection;
				// Selected items are dropped so that a moving selection never snaps to itself.
				foreach( ElementSelectionPage elementSelectionPage in elementSelection )
				{
					if ( elementSelectionPage.Page == scribbleSelection.CursorPage )
					{
						foreach( ElementSelectionElement elementSelectionElement in elementSelectionPage )
						{
							if ( elements.Contains( elementSelectionElement.Element ) )
							{
								elements.Remove( elementSelectionElement.Element );
							}
						}
					}
					}
				}

				// Loop through each element, checking if we should snap.
				for ( int i = elements.Count - 1; i >= 0; i-- )
				{
					DrawElement drawElement = elements[i] as DrawElement;
					if ( drawElement == null )
					{
						continue;
					}

					Rectangle elementRectangle = drawElement.BoundingBox;
					Rectangle snapRectangle = drawElement.GetSnapRectangle();

					// Only items whose vertical extent overlaps the source, or sits within 635 of
					// it, can give a horizontal snap. For example, an item spanning Y 0 to 1000
					// and a source at Y 1500 qualifies, because 1500 < 1000 + 635.
					if ( elementRectangle.Y < sourceRectangle.Y ? sourceRectangle.Y < elementRectangle.Bottom + 635 : elementRectangle.Y - 635 < sourceRectangle.Bottom )
					{
						// Checks run in a fixed order: left edges aligned, right edges aligned,
						// source left against the item's right, then source right against the
						// item's left. Clamping to -int.MaxValue stops Math.Abs from throwing on
						// int.MinValue. The test uses BoundingBox, but the offset uses
						// GetSnapRectangle. For example, with a source X of 1000 and a snap X of
						// 1400, the source moves by +400.
						if ( ( allowedSourceLocations & SnapLocations.Left ) == SnapLocations.Left && Math.Abs( Math.Max( -int.MaxValue, elementRectangle.X - sourceRectangle.X ) ) < 635)
						{
							snapInfo.TargetHorizontalElement = drawElement;
							snapInfo.HorizontalType = SnapType.Element;
							snapInfo.SourceLocations |= SnapLocations.Left;
							snapInfo.TargetLocations |= SnapLocations.Left;
							snapInfo.TargetHorizontalRectangle = snapRectangle;

							snapInfo.SourceRectangle.Offset( snapRectangle.X - sourceRectangle.X, 0 );
							break;
						}
						else if ( ( allowedSourceLocations & SnapLocations.Right ) == SnapLocations.Right && Math.Abs( Math.Max( -int.MaxValue, elementRectangle.Right - sourceRectangle.Right ) ) < 635)
						{
							snapInfo.TargetHorizontalElement = drawElement;
							snapInfo.HorizontalType = SnapType.Element;
							snapInfo.SourceLocations |= SnapLocations.Right;
							snapInfo.TargetLocations |= SnapLocations.Right;
							snapInfo.TargetHorizontalRectangle = snapRectangle;

							snapInfo.SourceRectangle.Offset( snapRectangle.Right - sourceRectangle.Right, 0 );
							break;
						}
						else if ( ( allowedSourceLocations & SnapLocations.Left ) == SnapLocations.Left && Math.Abs( Math.Max( -int.MaxValue, sourceRectangle.X - elementRectangle.Right ) ) < 635)
						{
							snapInfo.TargetHorizontalElement = drawElement;
							snapInfo.HorizontalType = SnapType.Element;
							snapInfo.SourceLocations |= SnapLocations.Left;
							snapInfo.TargetLocations |= SnapLocations.Right;
							snapInfo.TargetHorizontalRectangle = snapRectangle;

							// Abutting snap: the source's left edge moves onto the item's right
							// edge, so the two sit side by side.
							snapInfo.SourceRectangle.Offset( snapRectangle.Right - sourceRectangle.X, 0 );
							break;
						}
						else if ( ( allowedSourceLocations & SnapLocations.Right ) == SnapLocations.Right && Math.Abs( Math.Max( -int.MaxValue, elementRectangle.X - sourceRectangle.Right ) ) < 635)
						{
							snapInfo.TargetHorizontalElement = drawElement;
							snapInfo.HorizontalType = SnapType.Element;
							snapInfo.SourceLocations |= SnapLocations.Right;
							snapInfo.TargetLocations |= SnapLocations.Left;
							snapInfo.TargetHorizontalRectangle = snapRectangle;

							snapInfo.SourceRectangle.Offset( snapRectangle.X - sourceRectangle.Right, 0 );
							break;
						}
					}
				}

				// Mirror of the horizontal pass. Items must overlap the source horizontally, or
				// lie within 635 of it, and top or bottom edges are aligned or abutted.
				for ( int i = elements.Count - 1; i >= 0; i-- )
				{
					DrawElement drawElement = elements[i] as DrawElement;
					if ( drawElement == null )
					{
						continue;
					}

					Rectangle elementRectangle = drawElement.BoundingBox;
					Rectangle snapRectangle = drawElement.GetSnapRectangle();

					if ( elementRectangle.X < sourceRectangle.X ? sourceRectangle.X < elementRectangle.Right + 635 : elementRectangle.X - 635 < sourceRectangle.Right )
					{
						if ( ( allowedSourceLocations & SnapLocations.Top ) == SnapLocations.Top && Math.Abs( Math.Max( -int.MaxValue, elementRectangle.Y - sourceRectangle.Y ) ) < 635)
						{
							snapInfo.TargetVerticalElement = drawElement;
							snapInfo.VerticalType = SnapType.Element;
							snapInfo.SourceLocations |= SnapLocations.Top;
							snapInfo.TargetLocations |= SnapLocations.Top;
							snapInfo.TargetVerticalRectangle = snapRectangle;

							snapInfo.SourceRectangle.Offset( 0, snapRectangle.Y - sourceRectangle.Y );
							break;
						}
						else if ( ( allowedSourceLocations & SnapLocations.Bottom ) == SnapLocations.Bottom && Math.Abs( Math.Max( -int.MaxValue, elementRectangle.Bottom - sourceRectangle.Bottom ) ) < 635)
						{
							snapInfo.TargetVerticalElement = drawElement;
							snapInfo.VerticalType = SnapType.Element;
							snapInfo.SourceLocations |= SnapLocations.Bottom;
							snapInfo.TargetLocations |= SnapLocations.Bottom;
							snapInfo.TargetVerticalRectangle = snapRectangle;

							snapInfo.SourceRectangle.Offset( 0, snapRectangle.Bottom - sourceRectangle.Bottom );
							break;
						}
						else if ( ( allowedSourceLocations & SnapLocations.Top ) == SnapLocations.Top && Math.Abs( Math.Max( -int.MaxValue, sourceRectangle.Y - elementRectangle.Bottom ) ) < 635)
						{
							snapInfo.TargetVerticalElement = drawElement;
							snapInfo.VerticalType = SnapType.Element;
							snapInfo.SourceLocations |= SnapLocations.Top;
							snapInfo.TargetLocations |= SnapLocations.Bottom;
							snapInfo.TargetVerticalRectangle = snapRectangle;

							snapInfo.SourceRectangle.Offset( 0, snapRectangle.Bottom - sourceRectangle.Y );
							break;
						}
						else if ( ( allowedSourceLocations & SnapLocations.Bottom ) == SnapLocations.Bottom && Math.Abs( Math.Max( -int.MaxValue, elementRectangle.Y - sourceRectangle.Bottom ) ) < 635)
						{
							snapInfo.TargetVerticalElement = drawElement;
							snapInfo.VerticalType = SnapType.Element;
							snapInfo.SourceLocations |= SnapLocations.Bottom;
							snapInfo.TargetLocations |= SnapLocations.Top;
							snapInfo.TargetVerticalRectangle = snapRectangle;

							snapInfo.SourceRectangle.Offset( 0, snapRectangle.Y - sourceRectangle.Bottom );
							break;
						}
					}
				}

				return snapInfo;
			}
		}

		/// <summary>
		/// Snaps the source rectangle to the page's ruled grid. The "vertical" spacing gives X
		/// positions for the left and right edges, and the "horizontal" spacing gives Y positions
		/// for the top and bottom edges. Margin lines and the title baseline compete with grid
		/// lines, and whichever is closest is used. Each axis moves the rectangle only when the
		/// chosen line is within LINE_TOLERANCE of the edge.
		/// </summary>
		private SnapInfo SnapToLines( Selection selection, Rectangle sourceRectangle, SnapLocations allowedSourceLocations )
		{
			SnapInfo snapInfo = new SnapInfo();
			snapInfo.SourceRectangle = sourceRectangle;

			if ( !SnapToLine || !(selection is ScribbleSelection) )
			{
				return snapInfo;
			}
			else
			{
				ScribbleSelection scribbleSelection = selection as ScribbleSelection;
                Page page = scribbleSelection.CursorPage;

				int vertical = page.Stationery.VerticalLineSpaceBetween;
				int horizontal = page.Stationery.HorizontalLineSpaceBetween;
				int verticalOffset = page.Stationery.VerticalLineSpaceBefore;
				int horizontalOffset = page.Stationery.HorizontalLineSpaceBefore;

				// The title baseline counts as an extra horizontal line only on the first page,
				// when the title is rendered and not hidden. Otherwise it is zeroed, and the
				// vertical block relies on that zero to skip it.
				int titleVerticalOffset = page.Stationery.TitleRectangle.Bottom - page.Stationery.TitleBaselineSpaceAfter;
                if ( page.Stationery.TitleRectangleStyle == StationeryRectangleStyle.Hidden || page != fDocument.Pages[0] || !RenderStationeryTitle)
                {
					titleVerticalOffset = 0;
				}

				if ( ( vertical > 0 || page.Stationery.LeftMarginLineSpacing > 0 || page.Stationery.RightMarginLineSpacing > 0 ) && ( allowedSourceLocations & SnapLocations.Horizontal ) != 0 )
				{
					int lineTop = 0;
					int lineBottom = 0;

					const int LINE_TOLERANCE = 635;

					int rightMarginLineSpacing = page.Stationery.RightMarginLineSpacing;
					int leftMarginLineSpacing = page.Stationery.LeftMarginLineSpacing;

					if ( vertical > 0 )
					{
						int firstLineIndex = ( sourceRectangle.Left + vertical / 2 - verticalOffset ) / vertical;
						int lastLineIndex = ( sourceRectangle.Right + vertical / 2 - verticalOffset ) / vertical;

						lineTop = verticalOffset + Math.Max( 0, firstLineIndex ) * vertical;
						lineBottom = verticalOffset + Math.Max( 0, lastLineIndex ) * vertical;
					}

					int lineMarginLeft = 0;
					int lineMarginRight = 0;

					// Picks whichever margin line is closer to the left edge, and a tie goes to
					// the left margin. For the right edge below, a tie goes to the right margin.
					if ( Math.Abs( leftMarginLineSpacing - sourceRectangle.Left ) <= Math.Abs( rightMarginLineSpacing - sourceRectangle.Left ) )
					{
						lineMarginLeft = leftMarginLineSpacing;
					}
					else
					{
						lineMarginLeft = rightMarginLineSpacing;
					}

					if ( Math.Abs( leftMarginLineSpacing - sourceRectangle.Right) < Math.Abs( rightMarginLineSpacing - sourceRectangle.Right) )
					{
						lineMarginRight = leftMarginLineSpacing;
					}
					else
					{
						lineMarginRight = rightMarginLineSpacing;
					}

					// A margin line replaces the grid line only when it is strictly closer. With
					// no vertical grid, lineTop stays at 0, so the margin is compared against X 0.
					if ( Math.Abs( lineMarginLeft - sourceRectangle.Left ) < Math.Abs( lineTop - sourceRectangle.Left ) )
					{
						lineTop = lineMarginLeft;
					}

					if ( Math.Abs( lineMarginRight - sourceRectangle.Right ) < Math.Abs( lineBottom - sourceRectangle.Right ) )
					{
						lineBottom = lineMarginRight;
					}

					int topDistance = lineTop - sourceRectangle.Left;
					int bottomDistance = lineBottom - sourceRectangle.Right;

					if ( ( allowedSourceLocations & SnapLocations.Left ) == SnapLocations.Left )
					{
						if ( Math.Abs( topDistance ) <= LINE_TOLERANCE )
						{
							snapInfo.HorizontalType = SnapType.Line;
							snapInfo.SourceLocations |= SnapLocations.Left;
							// The target rectangle is one grid column starting at the snapped line
							// and keeps the source's vertical extent.
							snapInfo.TargetHorizontalRectangle = Rectangle.FromLTRB( lineTop, sourceRectangle.Top, lineTop + vertical, sourceRectangle.Bottom );
							snapInfo.TargetLocations |= SnapLocations.Right;
							snapInfo.SourceRectangle.Offset( topDistance, 0 );
						}
					}

					if ( ( snapInfo.SourceLocations & SnapLocations.Horizontal ) == 0 && ( allowedSourceLocations & SnapLocations.Right ) == SnapLocations.Right )
					{
						if ( Math.Abs( bottomDistance ) <= LINE_TOLERANCE )
						{
							snapInfo.HorizontalType = SnapType.Line;
							snapInfo.SourceLocations |= SnapLocations.Right;
							snapInfo.TargetHorizontalRectangle = Rectangle.FromLTRB( lineBottom - vertical, sourceRectangle.Top, lineBottom, sourceRectangle.Bottom );
							snapInfo.TargetLocations |= SnapLocations.Left;
							snapInfo.SourceRectangle.Offset( bottomDistance, 0 );
						}
					}
				}

				if ( ( horizontal > 0 || titleVerticalOffset > 0 ) && ( allowedSourceLocations & SnapLocations.Vertical ) != 0 )
				{
					int lineTop = 0;
					int lineBottom = 0;

					const int LINE_TOLERANCE = 635;

					if ( horizontal > 0 )
					{
						// Same nearest-line rounding as above, applied to the top and bottom edges
						// with the horizontal spacing and offset.
						int firstLineIndex = ( sourceRectangle.Top + horizontal / 2 - horizontalOffset ) / horizontal;
						int lastLineIndex = ( sourceRectangle.Bottom + horizontal / 2 - horizontalOffset ) / horizontal;

						lineTop = horizontalOffset + Math.Max( 0, firstLineIndex ) * horizontal;
						lineBottom = horizontalOffset + Math.Max( 0, lastLineIndex ) * horizontal;
					}

					if ( titleVerticalOffset > 0 )
					{
						// The title baseline replaces the nearest grid line for an edge when it is
						// strictly closer to that edge.
						if ( Math.Abs( sourceRectangle.Top - titleVerticalOffset ) < Math.Abs( sourceRectangle.Top - lineTop ) )
						{
							lineTop = titleVerticalOffset;
						}

						if ( Math.Abs( sourceRectangle.Bottom - titleVerticalOffset ) < Math.Abs( sourceRectangle.Bottom - lineBottom ) )
						{
							lineBottom = titleVerticalOffset;
						}
					}
					
					int topDistance = lineTop - sourceRectangle.Top;
					int bottomDistance = lineBottom - sourceRectangle.Bottom;

					if ( ( allowedSourceLocations & SnapLocations.Bottom ) == SnapLocations.Bottom )
					{
						// Snaps only when the bottom edge is within tolerance, so text baselines
						// land on ruled lines. The target rectangle is one line-spacing band
						// ending at lineTop.
						if ( Math.Abs( bottomDistance ) <= LINE_TOLERANCE )
						{
							snapInfo.VerticalType = SnapType.Line;
							snapInfo.SourceLocations |= SnapLocations.Bottom;
							snapInfo.TargetVerticalRectangle = Rectangle.FromLTRB( sourceRectangle.Left, lineTop - horizontal, sourceRectangle.Right, lineTop );
							snapInfo.TargetLocations |= SnapLocations.Bottom;
							snapInfo.SourceRectangle.Offset( 0, bottomDistance );
						}
					}

					if ( ( snapInfo.SourceLocations & SnapLocations.Vertical ) == 0 && ( allowedSourceLocations & SnapLocations.Top ) == SnapLocations.Top )
					{
						if ( Math.Abs( topDistance ) <= LINE_TOLERANCE )
						{
							snapInfo.VerticalType = SnapType.Line;
							snapInfo.SourceLocations |= SnapLocations.Top;
							snapInfo.TargetVerticalRectangle = Rectangle.FromLTRB( sourceRectangle.Left, lineTop, sourceRectangle.Right, lineTop + horizontal );
							snapInfo.TargetLocations |= SnapLocations.Top;
							snapInfo.SourceRectangle.Offset( 0, topDistance );
						}
					}
				}

				return snapInfo;
			}
		}

		internal CaretPlacement SnapCaret( Page page, int x, int y )
		{
			// Default caret snapping: items may align the caret's left, top or bottom, and lines
			// may align its left, right or bottom.
			return SnapCaret( page, x, y, SnapLocations.Left | SnapLocations.Top | SnapLocations.Bottom, SnapLocations.Left | SnapLocations.Right | SnapLocations.Bottom );
		}

		/// <summary>
		/// Snaps the zero-size rectangle at (x, y) and converts the SnapInfo into a caret. The
		/// horizontal target gives x and the vertical target gives y, with ascent and descent taken
		/// from a snapped text item or from the target line band. When neither snap option is on,
		/// the point is returned unchanged with zero ascent and descent.
		/// </summary>
		internal CaretPlacement SnapCaret( Page page, int x, int y, SnapLocations allowedElementLocations, SnapLocations allowedLineLocations )
		{
			int ascent = 0;
			int descent = 0;

			if ( !SnapToLine && !SnapToElement )
			{
				return new CaretPlacement( x, y, 0, 0 );
			}
			else
			{
				SnapInfo snapInfo = new SnapInfo();
				Rectangle sourceRectangle = Rectangle.FromLTRB( x, y, x, y );

				// A new selection on the page supplies the cursor page that both snap passes need.
				Selection selection = CreateSelection( page );

				snapInfo = Snap( selection, sourceRectangle, allowedElementLocations, allowedLineLocations );

				// Snapping to a text item borrows its line spacing, so the caret matches that
				// item's line height.
				if ( snapInfo.VerticalType == SnapType.Element && snapInfo.TargetVerticalElement != null && snapInfo.TargetVerticalElement is TextElement)
				{
					TextElement textElement = snapInfo.TargetVerticalElement as TextElement;
					ascent = textElement.LineSpacingAscent;
					descent = textElement.LineSpacingDescent;
				}

				if ( snapInfo.HorizontalType == SnapType.Line || snapInfo.HorizontalType == SnapType.Default )
				{
					x = snapInfo.TargetHorizontalRectangle.X;
				}
				else if ( snapInfo.HorizontalType == SnapType.Element )
				{
					// If both Left and Right target flags are set, the Right check runs last and
					// wins.
					if ( ( snapInfo.TargetLocations & SnapLocations.Left ) != 0 )
					{
						x = snapInfo.TargetHorizontalRectangle.X;
					}

					if ( ( snapInfo.TargetLocations & SnapLocations.Right ) != 0 )
					{
						x = snapInfo.TargetHorizontalRectangle.Right;
					}
				}

				// A Bottom target takes precedence over a Top target. For a line band 800 high,
				// ascent is (int)(800 × 0.75) = 600 and descent is 200.
				if ( ( snapInfo.TargetLocations & SnapLocations.Bottom ) != 0 )
				{
					if ( snapInfo.VerticalType == SnapType.Line || snapInfo.VerticalType == SnapType.Default )
					{
						ascent = (int) ( snapInfo.TargetVerticalRectangle.Height * 0.75f );
						descent = snapInfo.TargetVerticalRectangle.Height - ascent;
						y = snapInfo.TargetVerticalRectangle.Bottom;
					}
					else if ( snapInfo.VerticalType == SnapType.Element )
					{
						y = snapInfo.TargetVerticalRectangle.Bottom;
					}
				}
				else if ( ( snapInfo.TargetLocations & SnapLocations.Top ) != 0 )
				{
					if ( snapInfo.VerticalType == SnapType.Line || snapInfo.VerticalType == SnapType.Default )
					{
						ascent = (int) ( snapInfo.TargetVerticalRectangle.Height * 0.75f );
						descent = snapInfo.TargetVerticalRectangle.Height - ascent;
						y = snapInfo.TargetVerticalRectangle.Y;
					}
					else if ( snapInfo.VerticalType == SnapType.Element )
					{
						y = snapInfo.TargetVerticalRectangle.Y;
					}
				}

				// ShowCaret draws the caret from y - Ascent, so a caret at the top edge is pushed
				// down by one line spacing, or by DEFAULT_SNAP when the spacing is zero.
				if ( y <= 1 )
				{
					int lineSpacing = ascent + descent;
					if ( lineSpacing == 0 )
					{
						y += DEFAULT_SNAP;
					}
					else
					{
						y += lineSpacing;
					}
				}

				return new CaretPlacement( x, y, ascent, descent );
			}
		}

		/// <summary>
		/// Returns the union of the snap rectangles of all selected items and the bounding boxes of
		/// their strokes across every page. When that union is empty, it falls back to the
		/// selection bounding box, snapped only to lines on its left and bottom.
		/// </summary>
		internal Rectangle GetSnapRectangle( ElementSelection selection )
		{
			Rectangle snapRectangle = Rectangle.Empty;

			foreach( ElementSelectionPage elementSelectionPage in selection )
			{
				foreach( ElementSelectionElement elementSelectionElement in elementSelectionPage )
				{
					Rectangle elementSnapRectangle = elementSelectionElement.Element.GetSnapRectangle();
					// When a rectangle equals the running union, the union is skipped because it
					// could not change the result.
					if ( elementSnapRectangle != snapRectangle )
					{
						snapRectangle = ( snapRectangle.IsEmpty ) ? elementSnapRectangle : Rectangle.Union( snapRectangle, elementSnapRectangle );
					}
				}

				Strokes strokes = elementSelectionPage.GetStrokes();
				if ( strokes != null && strokes.Count > 0 )
				{
					snapRectangle = ( !snapRectangle.IsEmpty) ? Rectangle.Union( strokes.GetBoundingBox(), snapRectangle ) : strokes.GetBoundingBox();
				}
			}

			if ( snapRectangle.IsEmpty )
			{
				snapRectangle = SelectionBoundingBox;
				// SnapLocations.None for items turns item snapping off here, so only line snapping
				// can move the fallback rectangle.
				SnapInfo snapInfo = Snap( selection, snapRectangle, SnapLocations.None, SnapLocations.Left | SnapLocations.Bottom);
				snapRectangle = snapInfo.SourceRectangle;
			}

			return snapRectangle;
		}

		/// <summary>
		/// Deletes pages for a PageSelection, and otherwise deletes items or text through an
		/// undoable EditElements operation. It returns the selection to use afterwards. The repeat
		/// count is passed to EditElements unchanged.
		/// </summary>
		private Selection Delete( Selection selection, int repeat )
		{
			if ( selection is PageSelection )
			{
				ArrayList list = new ArrayList();
				foreach( Page page in selection as PageSelection )
				{
					// Pages are turned into their document indices, because DeletePages takes an
					// index array.
					list.Add( this.Document.Pages.IndexOf( page ) );
				}

				DeletePages( (int[]) list.ToArray( typeof( int ) ) );
				// After the pages are removed, the control's current Selection is returned rather
				// than the page selection passed in.
				return Selection;
			}
			else
			{
				ScribbleSelection scribbleSelection = selection as ScribbleSelection;
				// With text, Math.Min(repeat, 0) makes a forward delete require a character after
				// the cursor. For example, a cursor of 5 in a 5-character item does nothing. A
				// negative repeat tests cursor + repeat instead. When neither case applies, the
				// selection comes back unchanged and no edit is pushed.
				if ( scribbleSelection is ElementSelection || ( scribbleSelection.CursorElement != null && scribbleSelection.Cursor + Math.Min( repeat, 0 ) < scribbleSelection.CursorElement.Length ) )
				{
					EditElements operation = new EditElements( this );
					selection = operation.Delete( selection, repeat );
					// PushEdit records the operation after it has run, so it can be undone.
					PushEdit( operation );

					return selection;
				}
			}

			return selection;
		}
		#endregion

		#region Caret and Selection
		/// <summary>
		/// fShowCaret is a nesting counter: 1 means the caret exists, and 0 or less means it is
		/// hidden. Only the 0 → 1 step creates the Win32 caret, at the top of the caret (Y -
		/// Ascent) converted to pixels. Calls must balance HideCaret.
		/// </summary>
		private void ShowCaret()
		{
			Debug.Assert( fShowCaret <= 0 );
			if ( fShowCaret++ == 0 )
			{
				Point location = Point.Empty;
				Size size = Size.Empty;

				location = Overlay.InkSpaceToPixel( new Point( fCaretPlacement.X, fCaretPlacement.Y - fCaretPlacement.Ascent ) );

				// When the cursor is on another page, the caret is parked at the client area's
				// bottom-right corner.
				if ( this.Page != (this.Selection as ScribbleSelection).CursorPage )
				{
					location = new Point ( this.ClientRectangle.Right, this.ClientRectangle.Bottom );
				}

				size = Overlay.InkSpaceToPixel( new Size( 0, fCaretPlacement.Ascent + fCaretPlacement.Descent ) );
				// The caret is as tall as ascent plus descent in pixels and twice the system
				// border width wide. The null bitmap handle asks CreateCaret for a solid caret.
				size.Width = Win32.GetSystemMetrics( Win32.SM_CXBORDER ) * 2;
				
				Win32.CreateCaret( this.Handle, IntPtr.Zero, size.Width, size.Height );
				Win32.SetCaretPos( location.X, location.Y );
				Win32.ShowCaret( this.Handle );
			}
		}
		/// <summary>
		/// Only the 1 → 0 step destroys the caret. Extra calls drive the counter negative, and the
		/// same number of ShowCaret calls is then needed before the caret shows again.
		/// </summary>
		private void HideCaret()
		{
			if ( --fShowCaret == 0 )
			{
				Win32.HideCaret( this.Handle );
				Win32.DestroyCaret();
			}
		}
		/// <summary>
		/// Combines the object and view transforms and returns their X and Y scale factors (M11 and
		/// M22). Rotation and shear terms are ignored.
		/// </summary>
		private Scale2d GetScale() 
		{
			using ( Matrix matrix = new Matrix() )
			{
				matrix.Multiply( this.Overlay.ObjectTransform, MatrixOrder.Prepend );
				matrix.Multiply( this.Overlay.ViewTransform, MatrixOrder.Prepend );
				return new Scale2d( matrix.Elements[0], matrix.Elements[3] );
			}
		}
		/// <summary>
		/// Moves the caret to an ink-space point and sizes it from fNowhereAttributes.Font measured
		/// on the screen DC. Ascent and descent are converted from pixels to ink space as pixels ×
		/// 2540 / DpiY. For example, 13 px at 96 dpi gives 343. The caret is hidden and reshown
		/// around the change so that ShowCaret recreates it at the new size.
		/// </summary>
		private void SetCaretPlacement( Point location )
		{
			HideCaret();
			using ( Graphics graphics = Graphics.FromHwnd( IntPtr.Zero ) )
			{
				IntPtr hdc = graphics.GetHdc();
				IntPtr hfontOriginal = Win32.SelectObject( hdc, TextElement.CreateFont( hdc, fNowhereAttributes.Font, 1f, 1f ) );
				Win32.TEXTMETRIC textmetric = new Win32.TEXTMETRIC();
				Win32.GetTextMetrics( hdc, ref textmetric );

				// Selecting the original font back returns the created font, which is then
				// deleted, so no GDI font is left behind.
				IntPtr hfontDelete = Win32.SelectObject( hdc, hfontOriginal );
				Win32.DeleteObject( hfontDelete );

				graphics.ReleaseHdc( hdc );

				fCaretPlacement.Location = location;
				fCaretPlacement.Ascent = (int)( textmetric.tmAscent * 2540 / graphics.DpiY );
				fCaretPlacement.Descent = (int)( textmetric.tmDescent * 2540 / graphics.DpiY );
			}
			ShowCaret();

			// In mouse mode, a 508-unit strip to the left of the caret is redrawn.
			if ( this.Page == (this.Selection as ScribbleSelection).CursorPage && this.Overlay.CurrentMode is MouseMode )
			{
				Rectangle rect = Rectangle.FromLTRB( location.X - 508, location.Y - fCaretPlacement.Ascent, location.X, location.Y + fCaretPlacement.Descent );
				Invalidate( this.Page, rect );
			}
		}
		/// <summary>
		/// Replaces the selection and keeps everything tied to it in step: background analysis, the
		/// invalidated areas, fSelectionBox, PageIndex, the caret and its attributes, scroll size,
		/// binder highlights and the MSHTML text range. guideX and guideY choose whether the
		/// caret's new X or Y is copied into fCaretGuide.
		/// </summary>
		private void SetSelection( Selection selection, bool guideX, bool guideY )
		{
			// Selections that are not ScribbleSelection are normalised. A stroke selection becomes
			// an ElementSelection of the same strokes on the current page, and anything else
			// becomes a fresh selection there.
			if ( !(selection is ScribbleSelection) )
			{
				if ( selection is StrokeSelection )
				{
					selection = ElementSelection.CreateSelection( this.Page, ((StrokeSelection) selection).GetStrokes() );
				}
				else
				{
					selection = CreateSelection( this.Page );
				}
			}

			ScribbleSelection old = base.Selection as ScribbleSelection;
			ScribbleSelection neww = selection as ScribbleSelection;

			// Background analysis is suspended while something is selected and resumed when the
			// selection becomes empty again. Only the transitions trigger this, so the suspend and
			// resume calls stay paired.
			if ( old.IsEmpty && !neww.IsEmpty )
			{
				fDocument.SuspendBackgroundAnalysis();
			}
			if ( !old.IsEmpty && neww.IsEmpty )
			{
				fDocument.ResumeBackgroundAnalysis();
			}

			if ( old.CursorElement != null )
			{
				if ( old.CursorElement != neww.CursorElement || !old.IsEmpty || !neww.IsEmpty )
				{
					// Span from old.CursorLine to neww.CursorLine
					if ( old is ElementSelection && neww is ElementSelection && neww.CursorElement == old.CursorElement && (old as ElementSelection)[0][0][0].Anchor == (neww as ElementSelection)[0][0][0].Anchor )
					{
						if ( old.Cursor != neww.Cursor )
						{
							Rectangle boundingBox;
							int paragraph1 = old.CursorElement.GetCursorParagraph( old.Cursor ).Index;
							int paragraph2 = neww.CursorElement.GetCursorParagraph( neww.Cursor ).Index;
							if ( paragraph1 != paragraph2 )
							{
								int first = Math.Min( paragraph1, paragraph2 );
								int last = Math.Max( paragraph1, paragraph2 );

								boundingBox = old.CursorElement.GetParagraphBoundingBox( first );
								for ( ++first; first <= last; first++ )
								{
									boundingBox = Rectangle.Union( old.CursorElement.GetParagraphBoundingBox( first ), boundingBox );
								}
							}
							else
							{
								boundingBox = Rectangle.Union( old.CursorElement.GetLineBoundingBox( old.CursorElement.GetCursorLine( old.Cursor ).Index ), neww.CursorElement.GetLineBoundingBox( neww.CursorElement.GetCursorLine( neww.Cursor ).Index ) );
							}
							InternalInvalidate( old.CursorPage, boundingBox );
						}
					}
					else
					{
						InternalInvalidate( old.CursorPage, fSelectionBox );
					}
				}
			}
			else if ( old.IsEmpty && (this.Overlay.CurrentMode is MouseMode || this.Overlay.CurrentMode is SelectionMode ))
			{
				// With no previous text item, the old caret strip is erased in mouse and selection
				// modes.
				Rectangle rect = Rectangle.FromLTRB( fCaretPlacement.X - 508, fCaretPlacement.Y - fCaretPlacement.Ascent, fCaretPlacement.X, fCaretPlacement.Y + fCaretPlacement.Descent );
				Invalidate( this.Page, rect );
			}

			base.Selection = selection;

			// fSelectionBox holds the whole selection bounds for page selections and for item
			// selections with no text item, the text item's box when there is a cursor item, and
			// empty otherwise.
			if ( neww is PageSelection || ( neww is ElementSelection && neww.CursorElement == null ) )
			{
				fSelectionBox = SelectionBoundingBox;
			}
			else if ( neww.CursorElement != null )
			{
				fSelectionBox = neww.CursorElement.BoundingBox;
			}
			else
			{
				fSelectionBox = Rectangle.Empty;
			}

			if ( neww.CursorElement != null && old.CursorElement != neww.CursorElement )
			{
				InternalInvalidate( neww.CursorPage, fSelectionBox );
			}

			PageIndex = this.Document.Pages.IndexOf( neww.CursorPage );

			// Always hides once, to balance the ShowCaret at the end. The extra HideCaret guarded
			// by fHideCaret leaves the counter one lower. For example, 1 → 0 → -1, and the final
			// ShowCaret only returns it to 0, so the caret stays hidden until a later call clears
			// fHideCaret.
			HideCaret();
			// The && binds first: the caret hides for a non-empty selection with no text cursor,
			// or whenever the cursor is on another page.
			if ( !this.Selection.IsEmpty && neww.CursorElement == null || neww.CursorPage != this.Page )
			{
				if ( !fHideCaret )
				{
					HideCaret();
					fHideCaret = true;
				}
			}
			else
			{
				if ( fHideCaret )
				{
					ShowCaret();
					fHideCaret = false;
				}
			}

			// An emptied selection also clears the find highlight, after redrawing its box.
			if ( this.Selection.IsEmpty && fFindCursor != null && !fFindCursor.Box.IsEmpty )
			{
				Invalidate( this.Page, fFindCursor.Box );
				fFindCursor = new FindCursor();
			}

			ScribbleSelection scribbleSelection = neww;

			if ( scribbleSelection.CursorElement != null )
			{
				Scale2d scale = GetScale();
				TextElement element = scribbleSelection.CursorElement;
				// In text, the caret comes from the text item at the current view scale, and
				// typing attributes come from the cursor position.
				fCaretPlacement = element.GetCursorCaret( scribbleSelection.Cursor, scale.X, scale.Y );
				fCurrentAttributes = element.GetCursorAttributes( scribbleSelection.Cursor );
			}
			else
			{
				// Outside text, the snapped line spacing is stored in fNowhereAttributes for new
				// text. SetCaretPlacement still positions the caret at the unsnapped CaretLocation
				// and sizes it from the font.
				CaretPlacement placement = SnapCaret( fPage, scribbleSelection.CaretLocation.X, scribbleSelection.CaretLocation.Y );

				fNowhereAttributes.LineSpacingAscent = placement.Ascent;
				fNowhereAttributes.LineSpacingDescent = placement.Descent;

				fCurrentAttributes = fNowhereAttributes;
				SetCaretPlacement( scribbleSelection.CaretLocation );
			}

			if ( old == null || neww.CursorPage != old.CursorPage )
			{
				UpdateScrollSize();
			}

			// Binder selection rectangles are redrawn both for the old selection, to erase them,
			// and for the new one, to draw them, but only on the displayed page.
			if ( old.CursorPage == this.Page && old is BinderSelection && this.Page.IBinder != null )
			{
				Rectangle[] rectangles = (old as BinderSelection).Info.Rectangles;
				for ( int i = 0; i < rectangles.Length; i++ )
				{
					Rectangle rect = rectangles[i];
					Invalidate( this.Page, rect );
				}
			}
			if ( neww.CursorPage == this.Page && neww is BinderSelection && this.Page.IBinder != null )
			{
				Rectangle[] rectangles = (neww as BinderSelection).Info.Rectangles;
				for ( int i = 0; i < rectangles.Length; i++ )
				{
					Rectangle rect = rectangles[i];
					Invalidate( this.Page, rect );
				}
			}

			// Leaving an HTML selection empties MSHTML's own selection. The cached compatible
			// bitmap is then released, because it no longer matches what is drawn.
			if ( fDocument2 != null && old is HtmlSelection && old.CursorPage == this.Page )
			{
				fDocument2.selection.empty();
				base.Invalidate();
			}
			if ( fCachedCompatBitmap != IntPtr.Zero )
			{
				Win32.DeleteObject( fCachedCompatBitmap );
				fCachedCompatBitmap = IntPtr.Zero;
			}

			fTxtRange = null;

			if ( fDocument2 != null && neww is HtmlSelection && neww.CursorPage == this.Page  )
			{
				IHTMLElement2 body = fDocument2.body as IHTMLElement2;
				if ( body != null )
				{
					HtmlSelection htmlSelection = this.Selection as HtmlSelection;
					Graphics graphics = this.CreateGraphics();
					IHTMLTxtRange editRange = fDocument2.selection.createRange() as IHTMLTxtRange;
					IHTMLElement doc = body as IHTMLElement;
					// Anchor and cursor are converted from ink space (2540 per inch) to pixels and
					// shifted by the body's offset. For example, X 2540 at 96 dpi becomes 96 +
					// offsetLeft. The first range is extended to the second range's end and
					// selected, and is then kept in fTxtRange.
					Point anchor = new Point( (int)(htmlSelection.AnchorPoint.X * graphics.DpiX / 2540f ) + doc.offsetLeft, (int)(htmlSelection.AnchorPoint.Y * graphics.DpiY / 2540f ) + doc.offsetTop );
					Point cursor = new Point( (int)(htmlSelection.CursorPoint.X * graphics.DpiX / 2540f ) + doc.offsetLeft, (int)(htmlSelection.CursorPoint.Y * graphics.DpiY / 2540f ) + doc.offsetTop );
					graphics.Dispose();
					editRange.moveToPoint( anchor.X, anchor.Y );
					IHTMLTxtRange editRange2 = fDocument2.selection.createRange() as IHTMLTxtRange;
					editRange2.moveToPoint( cursor.X, cursor.Y );
					editRange.setEndPoint( "EndToEnd", editRange2 );
					editRange.select();
					fTxtRange = editRange;
				}
				base.Invalidate();
			}

			if ( guideX )
			{
				fCaretGuide.X = fCaretPlacement.X;
			}
			if ( guideY )
			{
				fCaretGuide.Y = fCaretPlacement.Y;
			}

			ShowCaret();
		}
		#endregion

		#region Scroll Size
		/// <summary>
		/// The smallest page size that fits the stationery minimum, the web parts and any binder,
		/// taken per axis.
		/// </summary>
		private Size PageMinSize
		{
			get
			{
				Size pageMinSize = new Size(Math.Max(this.Page.Stationery.MinWidth, this.Page.WebParts.Width), Math.Max(this.Page.Stationery.MinHeight, this.Page.WebParts.Height));

				if (this.Page.IBinder != null)
				{
					pageMinSize.Width = Math.Max(pageMinSize.Width, this.Page.IBinder.Width);
					pageMinSize.Height = Math.Max(pageMinSize.Height, this.Page.IBinder.Height);
				}
				
				return pageMinSize;
			}
		}
		
        private Size GetMinDocScrollSize()
		{
			// Compensate for the long scroll bar.
			Size pageSize = this.Page.Size;
			Size pageMinSize = PageMinSize;

			// Any axis where the page size differs from the minimum gets 317 more units. For
			// example, a page of 20000 × 30000 with a minimum of 21590 × 27940 becomes 20317 ×
			// 30317, and the result is 21590 × 30317.
			if ( pageSize.Width != pageMinSize.Width )
			{
				pageSize.Width += 317;
			}
			if ( pageSize.Height != pageMinSize.Height )
			{
				pageSize.Height += 317;
			}

			return new Size( Math.Max( pageSize.Width, pageMinSize.Width ), Math.Max( pageSize.Height, pageMinSize.Height ) );
		}
        /// <summary>
        /// Returns the client area's bottom-right corner in ink space. When the caret is on the
        /// displayed page, this is grown so that the caret's bottom plus 317 units always fits.
        /// </summary>
        private Size GetInkSpaceClientAnchor()
        {
            Point clientAnchor = new Point( this.ClientSize.Width, this.ClientSize.Height );
            clientAnchor = Overlay.PixelToInkSpace( clientAnchor );

            if ( this.Page == (this.Selection as ScribbleSelection).CursorPage )
            {
                Point anchor = new Point( fCaretPlacement.X + 317,
                    fCaretPlacement.Y + fCaretPlacement.Descent + 317);

                clientAnchor.X = Math.Max( anchor.X, clientAnchor.X );
                clientAnchor.Y = Math.Max( anchor.Y, clientAnchor.Y );
            }

            return new Size( clientAnchor.X, clientAnchor.Y );
        }
		#endregion

        /// <summary>
        /// Checks only the direct members of elements. The first GroupElement whose
        /// GetStrokes(true) contains the stroke is returned, and null is returned if none does.
        /// </summary>
        private GroupElement GetContainingGroup( Elements elements, Stroke stroke )
        {
            foreach ( Element element in elements )
            {
                if ( element is GroupElement )
                {
                    GroupElement group = element as GroupElement;
                    Strokes strokes = group.GetStrokes( true );
                    if ( strokes.Contains( stroke ) )
                    {
                        return group;
                    }
                }
            }

            return null;
        }
	}
}
