/*
 * Finishes a pen or mouse stroke on the note page by dispatching on the overlay's current mode.
 * Depending on the mode it toggles a checkable flag, pushes content down to open vertical space,
 * commits a dragged table column width, commits a drawn shape, or completes a selection over text,
 * ink, an HTML document or a binder. Edits go onto the undo stack, and related ones are grouped
 * between BeginEditBatch and EndEditBatch so they undo as one step. Plain clicks reach
 * ClickSelect, which uses the previous click's time and target in fLastClickInfo to turn quick
 * repeats into word, paragraph, line or element selections, or else places the caret. The lasso
 * handler and the pen-up handler share fIgnoreLassoed and fIgnoreClickSelect so that one stroke
 * does not select twice, and the mode-change handlers hide or show the caret and erase leftover
 * previews.
 */
using System;
using System.Collections;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections.Generic;

using Microsoft.Ink;
using Microsoft.StylusInput;
using Microsoft.StylusInput.PluginData;

namespace Garviria.OnCourse.Ink {
	public partial class Scribble : Doodle {
		/// <summary>
		/// Reads the pen-up point and runs one mode branch, then a shared tail clears the
		/// stylus-down, tracking and snap points and repaints 128 ink units around the selection.
		/// The page-selection and flag branches return early and skip that tail.
		/// </summary>
		protected override void OnOverlayStylusUp(StylusUpData e) {
			base.OnOverlayStylusUp(e);
			// The packet data holds each packet's properties back to back, PacketPropertyCount
			// values per packet, so the last packet starts that many values from the end and its
			// first two values are X and Y. For example, 3 packets of 4 properties give 12 values,
			// so start is 8.
			int start = (e.GetData().Length - e.PacketPropertyCount);
			Point pt = new Point(e.GetData()[start], e.GetData()[start+1]);

			// When fKeepPageSelectionAfterClick is set, a page selection survives one click. The
			// flag is cleared either way, so only that one click is spared.
			if (Selection is PageSelection) {
				if (!fKeepPageSelectionAfterClick) {
					Selection = CreateSelection(Page);
				}
				fKeepPageSelectionAfterClick = false;
				return;
			} else if ((Overlay.CurrentMode is MouseMode || Overlay.CurrentMode is LassoMode) && !fClickFlag.IsEmpty) {
				Rectangle flagRect = GetFlagRectangle(pt.X, pt.Y);
				Flag flag = null;
				if (flagRect == fClickFlag) {
					// Scans from the last element to the first, so the last element in
					// DrawElements that carries a hit flag is the one toggled.
					for (int n = Page.DrawElements.Count - 1; n >= 0; n--) {
						DrawElement element = Page.DrawElements[n] as DrawElement;
						flag = null;
						Selection flagSelection = null;
						if (element is TextElement) {
							TextElement text = element as TextElement;
							// Text elements have one flag per paragraph, so the flag selection
							// spans that paragraph from its start cursor to its end cursor.
							for (int m = 0; m < text.Paragraphs; m++) {
								flag = text.HitTestParagraphFlag(m, pt);
								if (flag != null) {
									int start1 = text.GetStartOfParagraphCursor(m);
									int end1 = text.GetEndOfParagraphCursor(m);
									flagSelection = ElementSelection.CreateSelection(Page, text, start1, end1);
									break;
								}
							}
						} else {
							flag = element.HitTestFlag(pt);
							// The selection is built even when no flag is hit, but it is used only
							// when flag is not null.
							flagSelection = CreateSelection(Selection, null, new DrawElement[] {element});
						}
						if (flag != null) {
							// A flag that is not checkable still ends the search but changes
							// nothing. The selection change is pushed before the flag edit in one
							// batch, so a single undo reverts both.
							if (flag.IsCheckable) {
								Selection old = Selection;
								BeginEditBatch();
								EditOperations.ChangeSelection change = new EditOperations.ChangeSelection(this);
								change.Do(old, flagSelection);
								PushEdit(change);
								EditOperations.EditFlags edit = new EditOperations.EditFlags(this);
								edit.Check(flagSelection, flag, (!flag.Checked));
								PushEdit(edit);
								EndEditBatch();
							}
							// Makes the next OnOverlayLassoed call return without selecting, so
							// the flag click does not also act as a lasso.
							if (Overlay.CurrentMode is LassoMode) {
								fIgnoreLassoed = true;
							}
							break;
						}
					}
				}
				// These resets repeat part of the shared tail, because the return skips it.
				fTrackingPoint = new Point(-1, -1);
				fSnapOffset = new Point(-1, -1);
				fClickFlag = Rectangle.Empty;
				return;
			} else if (Overlay.CurrentMode is InsertSpaceMode) {
				InsertSpaceMode mode = (InsertSpaceMode) Overlay.CurrentMode;
				Debug.Assert(this.Selection.IsEmpty);
				BeginEditBatch();
				// A drag shorter than 100 ink units counts as a click and opens a gap of 2540
				// units, one inch in the HIMETRIC ink space. For example, StartY 5000 and EndY
				// 5040 give an EndY of 7540 before snapping.
				if (Math.Abs(mode.StartY - mode.EndY) < 100) {
					int y = mode.StartY + 2540;
					if (SnapToLine) {
						Rectangle rc = Rectangle.FromLTRB(0, y, Overlay.PixelToInkSpaceX(ClientRectangle.Right), y);
						SnapInfo snap = Snap(Selection, rc, SnapLocations.Vertical, SnapLocations.Vertical);
						// With snapping on, the gap ends at the bottom of the snapped line
						// rectangle plus the mode's OffsetY.
						y = snap.SourceRectangle.Bottom + mode.OffsetY;
					}
					mode.EndY = y;
				}
				Rectangle clip = Rectangle.Empty;
				// The clip runs from StartY down to whichever is lower, the page bottom or the
				// visible bottom, across the page width. It stays empty when the page has no
				// strokes and no elements, so nothing is moved.
				if ((Ink.Strokes != null && Ink.Strokes.Count > 0) || Page.DrawElements.Count > 0) {
					int hc = Math.Max(Page.Height, Overlay.PixelToInkSpaceY(ClientRectangle.Bottom));
					clip = new Rectangle(0, mode.StartY, Page.Width, hc - mode.StartY);
					if (clip.Width == 0) {	// extended past page
						clip.Width = PixelToInkSpace(ClientSize).Width;
					}
				}
				if (clip.Width > 0 && clip.Height > 0 && mode.StartY != mode.EndY) {
					// A percent intersect of 100 picks only strokes that lie wholly inside the
					// clip.
					Microsoft.Ink.Strokes strokes = Ink.HitTest(clip, 100);
					ArrayList elements = new ArrayList();
					foreach( object o in Page.DrawElements ) {
						DrawElement element = (DrawElement) o;
						// Only elements whose top lies strictly below StartY move, so an element
						// straddling the line stays where it is.
						if (element.BoundingBox.Top > mode.StartY) {
							elements.Add(element);
						}
						if (element is GroupElement) {
							// Strokes owned by any GroupElement are dropped from the hit strokes,
							// whether or not that group moves, so only loose strokes are moved
							// directly.
							strokes.Remove(((GroupElement)element).GetStrokes(true));
						}
					}
					if ((strokes != null && strokes.Count > 0) || elements.Count > 0) {
						// Strokes and elements are moved as one rectangle, their union, shifted by
						// EndY minus StartY. A positive delta pushes content down and a negative
						// one pulls it up; StartY 5000 and EndY 7540 shift everything 2540 units
						// down.
						Rectangle oldBounding = strokes.GetBoundingBox();
						foreach (Element elem in elements) {
							oldBounding = Rectangle.Union(oldBounding, elem.BoundingBox);
						}
						Rectangle newBounding = oldBounding;
						newBounding.Y += (mode.EndY - mode.StartY);
						// Three edits share one batch: clear the selection, move the content, then
						// put the caret at the default X and the new EndY, so one undo reverts the
						// whole insert.
						EditOperations.ChangeSelection insert = new EditOperations.ChangeSelection(this);
						Selection = insert.Do(Selection, CreateSelection(Selection));
						PushEdit(insert);
						EditOperations.MoveElements move = new EditOperations.MoveElements(this);
						Selection = move.Do(CreateSelection(Selection, strokes, (DrawElement[]) elements.ToArray(typeof(DrawElement))), new Rectangle[] {oldBounding}, new Rectangle[] {newBounding});
						PushEdit(move);
						EditOperations.ChangeSelection change = new EditOperations.ChangeSelection(this);
						Point cc = DefaultCaretPosition(Page);
						cc.Y = mode.EndY;
						Selection = change.Do(Selection, ScribbleSelection.CreateSelection(Page, cc));
						PushEdit(change);
					}
				}
				EndEditBatch();
				// The repaint band spans the client width between the two Y positions with one
				// unit of padding on each side. It is computed before they are reset to -1, the
				// value OnOverlayModeChanging treats as no pending preview.
				Rectangle bounds = new Rectangle(Overlay.PixelToInkSpaceX(0), Math.Min(mode.EndY, mode.StartY)-1, Overlay.PixelToInkSpaceX(ClientRectangle.Width), Math.Abs(mode.EndY - mode.StartY)+2);
				mode.StartY = -1;
				mode.EndY = -1;
				mode.OffsetY = 0;
				Invalidate(Page, bounds);
				// Insert space lasts for one stroke; the handler returns to the last permanent
				// mode and refreshes the cursor at the current mouse position.
				StylusState.RestoreLastPermanentMode();
				Point ipt = PointToClient( System.Windows.Forms.Cursor.Position );
				UpdateCursor( ipt.X, ipt.Y );
			} else if (Overlay.CurrentMode is ColumnSizeMode) {
				ColumnSizeMode mode = (ColumnSizeMode) Overlay.CurrentMode;
				// Draws the column focus rectangle once more; DrawFocusRect draws by XOR, so this
				// erases a focus rectangle already drawn with the same rectangle.
				using (Graphics g = CreateGraphics()) {
					IntPtr hdc = g.GetHdc();
					try {
						Rectangle tmpRect = InkSpaceToPixel(mode.ColumnRectangle);
						Win32.RECT r = new Win32.RECT();
						r.left = tmpRect.Left; r.top = tmpRect.Top;
						r.right = tmpRect.Right; r.bottom = tmpRect.Bottom;
						Win32.DrawFocusRect(hdc, ref r);
					} finally {
						g.ReleaseHdc(hdc);
					}
				}
				// The new width is the old width plus the horizontal drag. For example, width
				// 3000, initial X 10000 and tracking X 10500 give 3500. No clamping is done here.
				int xDelta = mode.TrackingXPosition - mode.InitialXPosition;
				int width = mode.Element.GetColumnWidth(mode.Column);
				int newWidth = width + xDelta;
				ScribbleSelection selection = Selection as ScribbleSelection;
				// SizeColumn works on the selection, so if the caret is not in the table being
				// sized, it is first moved to cursor 0 of that table.
				if (selection.CursorElement == null || selection.CursorElement != mode.Element) {
					Selection = ScribbleSelection.CreateSelection(Page, mode.Element, 0);
				}
				EditOperations.SizeColumn size = new EditOperations.SizeColumn(this);
				Selection = size.Do(Selection, mode.Column, newWidth);
				PushEdit(size);
				Overlay.CurrentMode = Overlay.StylusMode;
			} else if (Overlay.CurrentMode is InsertShapeMode) {
				InsertShapeMode mode = (InsertShapeMode)Overlay.CurrentMode;
				Rectangle oldRectangle = mode.ShapeElement.BoundingBox;
				double deltaX = mode.Start.X - pt.X;
				double deltaY = mode.Start.Y - pt.Y;
				// A drag shorter than SHAPE_MIN_SIZE, measured as a straight-line distance, gives
				// a default shape whose end is SHAPE_DEFAULT_SIZE past the start on both axes.
				int distance = (int)Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
				if (distance < SHAPE_MIN_SIZE) {
					pt = mode.Start;
					pt.Offset(SHAPE_DEFAULT_SIZE, SHAPE_DEFAULT_SIZE);
				}
				mode.End = pt;
				
				mode.ShapeElement.SetPage(Page);
				mode.ShapeElement.AlignWithPage();
				mode.ShapeElement.LineColor = Color.FromArgb(255, mode.ShapeElement.LineColor);	// remove opacity

				// The repaint covers both the preview bounds and the final bounds with adornments,
				// so no trace of the preview remains.
				oldRectangle = Rectangle.Union(oldRectangle, mode.ShapeElement.BoundingBoxWithAdornments);
				Invalidate(Page, oldRectangle);
				InsertElement( mode.ShapeElement );
				
				StylusState.RestoreLastPermanentMode();	// exit out of insert shape mode into previous stylus mode
				Point ipt = PointToClient( System.Windows.Forms.Cursor.Position );
				UpdateCursor( ipt.X, ipt.Y );
			} else if (Overlay.CurrentMode is SelectionMode) {
				SelectionMode mode = (SelectionMode) Overlay.CurrentMode;
				// The overlay goes back to stylus mode at once; the local mode is kept to read the
				// selection state.
				Overlay.CurrentMode = Overlay.StylusMode;
				if (mode.CursorElement != null) {
					DrawElement newCursorElement = Page.DrawElementHitTest(pt);
					// If the pen lifts in the same text element where the selection began, the
					// result is a text range from mode.Cursor to the cursor under the pen. An
					// unchanged cursor counts as a click, which follows a hyperlink unless the
					// right button was down, and otherwise click-selects.
					if (newCursorElement is TextElement && newCursorElement == mode.CursorElement) {
						if (mode.State == SelectionModeState.Element) {
							StopDrawingTrackingRectangle();
							mode.State = SelectionModeState.Text;
						}
						Scale2d scale = GetScale();
						int cursor = mode.CursorElement.GetPointCursor(pt, scale.X, scale.Y);
						if (cursor != mode.Cursor) {
							SetSelection(ElementSelection.CreateSelection(Page, mode.CursorElement, mode.Cursor, cursor), true, true);
						} else if (OverHyperlink() && !fRightButtonOnStylusDown) {
							LaunchHyperlink(pt.X, pt.Y);
						} else {
							ClickSelect(pt);
						}
					} else if (mode.State == SelectionModeState.Text) {
						mode.State = SelectionModeState.Element;
						if (pt.X < mode.CursorElement.BoundingBox.X || pt.Y < mode.CursorElement.BoundingBox.Y) {
							mode.Anchor = new Point(mode.CursorElement.BoundingBox.Right, mode.CursorElement.BoundingBox.Bottom);
						} else {
							mode.Anchor = new Point(mode.CursorElement.BoundingBox.X, mode.CursorElement.BoundingBox.Y);
						}	
					}
				}
				
				if (mode.State == SelectionModeState.Element) {
					// Ink points become document pixels by scaling by DPI over 2540 and adding the
					// body offset. For example, X 2540 at 96 DPI with offsetLeft 10 gives 106.
					if (mode.CursorElement == null && fDocument2 != null && fDocument2.body != null) {
						mshtml.IHTMLBodyElement body = (mshtml.IHTMLBodyElement) fDocument2.body;
						mshtml.IHTMLTxtRange range = body.createTextRange();
						mshtml.IHTMLElement element = fDocument2.body;
						Point anchor;
						Point selectionPoint;
						using (Graphics g = CreateGraphics()) {
							anchor = new Point((int)(mode.Anchor.X * g.DpiX / 2540.0f) + element.offsetLeft,
								(int)(mode.Anchor.Y * g.DpiY / 2540.0f) + element.offsetTop);
							selectionPoint = new Point((int)(pt.X * g.DpiX / 2540.0f) + element.offsetLeft,
								(int)(pt.Y * g.DpiY / 2540.0f) + element.offsetTop);
						}
						range.moveToPoint(anchor.X, anchor.Y);
						mshtml.IHTMLTxtRange anotherRange = fDocument2.selection.createRange() as mshtml.IHTMLTxtRange;
						anotherRange.moveToPoint(selectionPoint.X, selectionPoint.Y);
						// The range runs from the anchor to the pen-up point. Comparing its own
						// start with its end gives a nonzero result only when the range is not
						// empty.
						range.setEndPoint("EndToEnd", anotherRange);
						if (range.compareEndPoints("StartToEnd", range) != 0) {
							SetSelection( HtmlSelection.CreateSelection(Page, mode.Anchor, pt, new HtmlData(range)), true, true );
						} else {
							this.SetSelection( ScribbleSelection.CreateSelection(Page, pt), true, true );
						}
						// With nothing selected, the walk climbs from the element under the pen to
						// the first anchor or area element and opens its href. Otherwise it falls
						// back to ClickSelectWithAppend.
						if (Selection.IsEmpty) {
							string hyperlink = null;
							for(element = fDocument2.elementFromPoint(selectionPoint.X, selectionPoint.Y); element != null; element = element.parentElement) {
								if (element is mshtml.IHTMLAnchorElement) {
									mshtml.IHTMLAnchorElement anchor2 = element as mshtml.IHTMLAnchorElement;
									hyperlink = anchor2.href;
									break;
								} else if (element is mshtml.IHTMLAreaElement) {
									mshtml.IHTMLAreaElement area = element as mshtml.IHTMLAreaElement;
									hyperlink = area.href;
									break;
								}
							}
							
							if (hyperlink != null) {
								LaunchHyperlink(hyperlink);
							} else {
								ClickSelectWithAppend(pt);
							}
						}
					} else if (mode.CursorElement == null && Page.IBinder != null) {
						StopDrawingTrackingRectangle();
						// The binder supplies the rectangles covered between the anchor and the
						// pen. None means a click, which places a caret at the point.
						BinderSelectionInfo selectionInfo = Page.IBinder.GetSelectionInfo(mode.Anchor, pt);
						if (selectionInfo.Rectangles.Length > 0) {
							SetSelection(BinderSelection.CreateSelection(Page, mode.Anchor, pt, selectionInfo), true, true);
						} else {
							this.SetSelection( ScribbleSelection.CreateSelection(Page, pt), true, true );
						}
						if (Selection.IsEmpty) {
							if (OverHyperlink() && !fRightButtonOnStylusDown) {
								LaunchHyperlink(pt.X, pt.Y);
							} else if(fDocument2 != null && fDocument2.body != null) {
								mshtml.IHTMLElement element = fDocument2.body;
								Point selectionPoint;
								using (Graphics g = CreateGraphics()) {
									selectionPoint = new Point((int)(pt.X * g.DpiX / 2540.0f) + element.offsetLeft,
										(int)(pt.Y * g.DpiY / 2540.0f) + element.offsetTop);
								}
								string hyperlink = null;
								for(element = fDocument2.elementFromPoint(selectionPoint.X, selectionPoint.Y); element != null; element = element.parentElement) {
									if (element is mshtml.IHTMLAnchorElement) {
										mshtml.IHTMLAnchorElement anchor2 = element as mshtml.IHTMLAnchorElement;
										hyperlink = anchor2.href;
										break;
									} else if (element is mshtml.IHTMLAreaElement) {
										mshtml.IHTMLAreaElement area = element as mshtml.IHTMLAreaElement;
										hyperlink = area.href;
										break;
									}
								}
								
								if (hyperlink != null) {
									LaunchHyperlink(hyperlink);
								} else {
									ClickSelectWithAppend(pt);
								}
							} else {
								ClickSelectWithAppend(pt);
							}
						}
					} else {
						// The rectangle is normalised from the anchor and the pen-up point. Zero
						// width or height counts as a click, which opens fWebLink when it is set.
						TrackingRectangle = new Rectangle(Math.Min(mode.Anchor.X, pt.X), Math.Min(mode.Anchor.Y, pt.Y), Math.Abs(mode.Anchor.X - pt.X), Math.Abs(mode.Anchor.Y - pt.Y));
						if (TrackingRectangle.IsEmpty || TrackingRectangle.Width <= 0 || TrackingRectangle.Height <= 0) {
							if (fWebLink != null) {
								LaunchHyperlink(fWebLink);
							} else {
								ClickSelectWithAppend(pt);
							}
						} else {
							// Strokes and elements qualify at 80 percent inside the rectangle.
							// Group strokes are then removed, so grouped ink is selected only
							// through its group element.
							Microsoft.Ink.Strokes strokes = Ink.HitTest(TrackingRectangle, 80);
							DrawElement[] elements = Page.DrawElementsInRectangle(TrackingRectangle, 80);
							Microsoft.Ink.Strokes groupStrokes = Ink.CreateStrokes();
							foreach( object o in Page.DrawElements ) {
								DrawElement element = (DrawElement) o;
								if (element is GroupElement) {
									groupStrokes.Add(((GroupElement) element).GetStrokes(true));
								}
							}
							strokes.Remove(groupStrokes);
							if ((strokes != null && strokes.Count > 0) || elements.Length > 0) {
								Selection = ElementSelection.CreateSelection(Page, strokes, elements);
							} else if (OverHyperlink() && !fRightButtonOnStylusDown) {
								LaunchHyperlink(pt.X, pt.Y);
							} else if(fDocument2 != null && fDocument2.body != null) {
								mshtml.IHTMLElement element = fDocument2.body;
								Point selectionPoint;
								using (Graphics g = CreateGraphics()) {
									selectionPoint = new Point((int)(pt.X * g.DpiX / 2540.0f) + element.offsetLeft,
										(int)(pt.Y * g.DpiY / 2540.0f) + element.offsetTop);
								}
								string hyperlink = null;
								for(element = fDocument2.elementFromPoint(selectionPoint.X, selectionPoint.Y); element != null; element = element.parentElement) {
									if (element is mshtml.IHTMLAnchorElement) {
										mshtml.IHTMLAnchorElement anchor2 = element as mshtml.IHTMLAnchorElement;
										hyperlink = anchor2.href;
										break;
									} else if (element is mshtml.IHTMLAreaElement) {
										mshtml.IHTMLAreaElement area = element as mshtml.IHTMLAreaElement;
										hyperlink = area.href;
										break;
									}
								}
								
								if (hyperlink != null) {
									LaunchHyperlink(hyperlink);
								} else {
									ClickSelectWithAppend(pt);
								}
							} else {
								ClickSelectWithAppend(pt);
							}
						}
						// Erases the tracking rectangle only if it is still being drawn.
						if (IsDrawingTrackingRectangle) {
							StopDrawingTrackingRectangle();
						}
					}
				} else if (this.Selection.IsEmpty && mode.CursorElement == null) {
					ClickSelect(pt);
				}
			} else if (Overlay.CurrentMode is LassoMode || Overlay.CurrentMode is MouseMode) {
				Point cursor = InkSpaceToPixel(pt);
				SelectionHitResult hit = HitTestSelection(cursor.X, cursor.Y);
				// Click-selects unless the right button is down, a lasso has just been handled
				// (fIgnoreClickSelect), or a drag is in progress.
				if (!Overlay.RightButton && !fIgnoreClickSelect && !fDragging) {
					ClickSelect(pt);
				}
			}
			fIgnoreClickSelect = false;
			fMoving = false;
			fStylusDownPoint = new Point(-1, -1);
			fTrackingPoint = new Point(-1, -1);
			fSnapOffset = new Point(-1, -1);
			Rectangle refresh = SelectionBoundingBox;
			refresh.Inflate(128, 128);
			Overlay.Invalidate(refresh);
		}

		/// <summary>
		/// For a tap, the top-left of the tap stroke's bounds is the hit point, and any non-empty
		/// flag rectangle qualifies. The batch selects the flag target, deletes the tap stroke so
		/// it is not left as ink, toggles the flag and restores the old selection, and one undo
		/// reverts all four.
		/// </summary>
		protected override void OnOverlayApplicationGesture(ApplicationGestureEventArgs e) {
			base.OnOverlayApplicationGesture (e);
			if (e.Gesture == Microsoft.Ink.ApplicationGesture.Tap) {
				Point cursor = e.Strokes.GetBoundingBox().Location;
				Rectangle flagRect = GetFlagRectangle(cursor.X, cursor.Y);
				Flag flag = null;
				if (!flagRect.IsEmpty) {
					for (int n = Page.DrawElements.Count - 1; n >= 0; n--) {
						DrawElement element = Page.DrawElements[n] as DrawElement;
						flag = null;
						Selection flagSelection = null;
						if (element is TextElement) {
							TextElement text = element as TextElement;
							for (int m = 0; m < text.Paragraphs; m++) {
								flag = text.HitTestParagraphFlag(m, cursor);
								if (flag != null) {
									int start1 = text.GetStartOfParagraphCursor(m);
									int end1 = text.GetEndOfParagraphCursor(m);
									flagSelection = ElementSelection.CreateSelection(Page, text, start1, end1);
									break;
								}
							}
						} else {
							flag = element.HitTestFlag(cursor);
							flagSelection = CreateSelection(Selection, null, new DrawElement[] {element});
						}
						if (flag != null) {
							if (flag.IsCheckable) {
								Selection old = Selection;
								BeginEditBatch();
								EditOperations.ChangeSelection change = new EditOperations.ChangeSelection(this);
								change.Do(old, flagSelection);
								PushEdit(change);
								EditOperations.EditElements edit1 = new EditOperations.EditElements(this);
								edit1.Delete(ElementSelection.CreateSelection(Page, e.Strokes));
								PushEdit(edit1);
								EditOperations.EditFlags edit2 = new EditOperations.EditFlags(this);
								edit2.Check(flagSelection, flag, (!flag.Checked));
								PushEdit(edit2);
								change = new EditOperations.ChangeSelection(this);
								change.Do(flagSelection, old);
								PushEdit(change);
								EndEditBatch();
							}
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// When HitTestAppend finds a text element for the point, a carriage return is inserted at
		/// its end and the caret lands after it. fCurrentAttributes is put back afterwards, so the
		/// insert leaves the typing attributes unchanged. With no such element, this is a plain
		/// click.
		/// </summary>
		private void ClickSelectWithAppend(Point point) {
			TextElement text = HitTestAppend(point);
			if (text != null) {
				TextAttributes attributes = fCurrentAttributes;
				EditOperations.EditElements insert = new EditOperations.EditElements(this);
				SetSelection(insert.Insert(ScribbleSelection.CreateSelection(Page, text, text.Length), TextElement.CreateTextRangeFromRawText(new string('\r', 1), attributes, 0, 0)), true, true);
				PushEdit(insert);
				fCurrentAttributes = attributes;
			} else {
				ClickSelect(point);
			}
		}

		/// <summary>
		/// Skips exactly one lasso after a flag toggle. Otherwise an empty lasso result
		/// click-selects at the lasso's last point, and fIgnoreClickSelect stops the pen-up handler
		/// from click-selecting again; that handler then clears the flag.
		/// </summary>
		protected override void OnOverlayLassoed(Point[] points) {
			if (fIgnoreLassoed) {
				fIgnoreLassoed = false;
				return;
			}
			base.OnOverlayLassoed (points);
			if (Selection.IsEmpty && points.Length > 0) {
				ClickSelect(points[points.Length-1]);
			}
			fIgnoreClickSelect = true;
		}

		/// <summary>
		/// Two clicks count as a repeat when they come within the system double-click time.
		/// Elements are scanned from the last to the first, and the first element hit decides the
		/// result.
		/// </summary>
		private void ClickSelect(Point point) {
			DateTime currentTime = DateTime.Now;
			Point cacName = (Overlay.InkSpaceToPixel(point));
			SelectionHitResult hitTest = HitTestSelection(cacName.X, cacName.Y);
			bool sameTime = false;
			bool showCaret = true;
			if (currentTime.Subtract(fLastClickInfo.Time).TotalMilliseconds < SystemInformation.DoubleClickTime) {
				sameTime = true;
			}
			LastClickInfo newClickInfo = new LastClickInfo();
			newClickInfo.Time = currentTime;
			Scale2d scale = GetScale();
			for (int n = Page.DrawElements.Count - 1; n >= 0; n--) {
				DrawElement element = Page.DrawElements[n] as DrawElement;
				Flag flag = element.HitTestFlag(point);
				if (flag != null || element.HitTest(point)) {
					if (flag == null && element is TextElement) {
						TextElement text = (TextElement) element;
						int cursor = text.GetPointCursor(point, scale.X, scale.Y);
						int paragraph = text.GetCursorParagraph(cursor).Index;
						CursorRange word = text.GetCursorWord(cursor);
						// In lasso mode the first click selects the word, and a quick second click
						// in the same paragraph selects the paragraph. This applies only when the
						// click misses the current selection or lands on selected text.
						if (Overlay.StylusMode is LassoMode) {
							if (hitTest == SelectionHitResult.None || OverTextSelection(point.X, point.Y)) {
								if (fLastClickInfo.Element == text && sameTime && fLastClickInfo.Paragraph != -1 && fLastClickInfo.Paragraph == paragraph) {
									int start1 = text.GetStartOfParagraphCursor(paragraph);
									int end1 = text.GetEndOfParagraphCursor(paragraph);
									SetSelection(ElementSelection.CreateSelection(fPage, text, start1, end1), true, true);
									showCaret = false;
								} else {
									int start1 = word.Cursor;
									int end1 = word.Cursor + word.Length;
									SetSelection(ElementSelection.CreateSelection(fPage, text, start1, end1), true, true);
									newClickInfo.Paragraph = paragraph;
									showCaret = false;
								}
								newClickInfo.Word = word;
								if (showCaret && BubbleHitTest(point.X, point.Y) == null) {
									SetSelection(ScribbleSelection.CreateSelection(Page, text, cursor), true, true);
								}
							}
						} else {
							// In other modes the first click places the caret. A quick second
							// click on the same word selects the word and records its paragraph,
							// and a quick third click in that paragraph selects the paragraph.
							if (fLastClickInfo.Element == text && sameTime) {
								if (fLastClickInfo.Paragraph != -1 && fLastClickInfo.Paragraph == paragraph) {
									int start1 = text.GetStartOfParagraphCursor(paragraph);
									int end1 = text.GetEndOfParagraphCursor(paragraph);
									SetSelection(ElementSelection.CreateSelection(fPage, text, start1, end1), true, true);
									showCaret = false;
								} else if (fLastClickInfo.Word.Cursor != -1 && fLastClickInfo.Word.Cursor == word.Cursor && fLastClickInfo.Word.Length == word.Length) {
									int start1 = word.Cursor;
									int end1 = word.Cursor + word.Length;
									SetSelection(ElementSelection.CreateSelection(fPage, text, start1, end1), true, true);
									newClickInfo.Paragraph = paragraph;
									showCaret = false;
								}
							}
							newClickInfo.Word = word;
							if (showCaret && BubbleHitTest(point.X, point.Y) == null) {
								SetSelection(ScribbleSelection.CreateSelection(Page, text, cursor), true, true);
							}
						}
						// A text hit always suppresses the trailing caret snap below.
						showCaret = false;
					} else {
						// A flag or non-text hit selects the element at once in lasso mode. Mouse
						// mode selects it only on a quick second click on the same element;
						// otherwise showCaret stays true and the caret snaps.
						if (Overlay.StylusMode is LassoMode) {
							SetSelection(ElementSelection.CreateSelection(fPage, point, null, new DrawElement[] {element}), true, true);
							showCaret = false;
						} else if (Overlay.StylusMode is MouseMode && sameTime && fLastClickInfo.Element == element) {
							SetSelection(ElementSelection.CreateSelection(fPage, point, null, new DrawElement[] {element}), true, true);
							showCaret = false;
						}
					}
					newClickInfo.Element = element;
					break;
				}
			}
			// When no element was hit, ink is matched instead. In lasso mode the first click
			// selects a word and a quick second click on the same word selects its line.
			if (newClickInfo.Element == null && !fDragging) {
				if (Overlay.StylusMode is LassoMode) {
					InkElement element = (InkElement)HitTestWord(point, fPage.InkElements);
					if (sameTime && element == fLastClickInfo.Element) {
						InkElement line = (InkElement)HitTestLine(point, fPage.InkElements);
						if (line != null) {
							SetSelection(ElementSelection.CreateSelection(fPage, point, line.GetStrokes(), null), true, true);
							showCaret = false;
						}
					} else {
						if (element != null && !(Overlay.StylusMode is MouseMode)) {
							SetSelection(ElementSelection.CreateSelection(fPage, point, element.GetStrokes(), null), true, true);
							showCaret = false;
						}
					}
					newClickInfo.Element = element;
				} else {
					InkElement element = (InkElement)HitTestWord(point, fPage.InkElements);
					newClickInfo.Element = element;
					// In other modes the first click only records the word. A quick second click
					// on it selects the word and records its line, and a quick third click on that
					// line selects the line.
					if (sameTime) {
						InkElement line = (InkElement)HitTestLine(point, fPage.InkElements);
						if (element == fLastClickInfo.Element) {
							if (element != null) {
								SetSelection(ElementSelection.CreateSelection(fPage, point, element.GetStrokes(), null), true, true);
								showCaret = false;
								newClickInfo.Element = line;
							}
						} else if (line == fLastClickInfo.Element) {
							if (line != null) {
								SetSelection(ElementSelection.CreateSelection(fPage, point, line.GetStrokes(), null), true, true);
								showCaret = false;
								newClickInfo.Element = line;
							}
						}
					}
				}
			}
			// The caret is snapped a quarter of the cursor height below the point, and its ascent
			// and descent are saved for typing in empty space. A click on the current selection
			// leaves that selection in place.
			if (showCaret && hitTest == SelectionHitResult.None) {
				Size size = PixelToInkSpace(Cursor.Current.Size);
				CaretPlacement plc = this.SnapCaret(Page, point.X, point.Y + (int) (size.Height * 0.25));
				fNowhereAttributes.LineSpacingAscent = plc.Ascent;
				fNowhereAttributes.LineSpacingDescent = plc.Descent;
				SetSelection(ScribbleSelection.CreateSelection(Page, plc.Location), true, true);
			}
			// Stored for the next click's repeat test.
			fLastClickInfo = newClickInfo;
		}
		
		protected override void OnOverlayModeChanging() {
			base.OnOverlayModeChanging ();
			// Hides the caret when CurrentMode is MouseMode here; OnOverlayModeChanged shows it
			// again when the resulting mode is MouseMode.
			if (Overlay.CurrentMode is MouseMode) {
				HideCaret();
			}
			if (Overlay.CurrentMode is InsertSpaceMode) {
				InsertSpaceMode mode = (InsertSpaceMode) Overlay.CurrentMode;
				// A pending insert-space preview is erased in pixel units through PixelMapY, and
				// its Y values are reset to -1 so it is not drawn again.
				if (mode.StartY != -1) {
					PixelMapY pm = new PixelMapY(CreateGraphics());
					Rectangle bounds = new Rectangle(0, Overlay.InkSpaceToPixelY(Math.Min(mode.EndY, mode.StartY))-1, ClientRectangle.Width, pm.H2P(Math.Abs(mode.EndY - mode.StartY))+2);
					mode.StartY = -1;
					mode.EndY = -1;
					base.Invalidate(bounds);
				}
			} else if (Overlay.CurrentMode is InsertShapeMode) {
				InsertShapeMode mode = (InsertShapeMode)Overlay.CurrentMode;
				// Repaints the area of an unfinished shape preview so it disappears.
				Rectangle oldRectangle = mode.ShapeElement.BoundingBox;
				Invalidate(Page, oldRectangle);
			}
		}

		protected override void OnOverlayModeChanged() {
			base.OnOverlayModeChanged ();
			if (Overlay.CurrentMode is MouseMode) {
				ShowCaret();
			}
		}
	}
}
