/*
 * Reports which editing commands are available and carries them out on the current ink page. It
 * also fits the page to the window and picks the mouse cursor and tooltip for what lies under the
 * pointer. Most commands are refused while fWebBrowserOnTop is set. GetCommandStatus fills status
 * fields on the command object, such as zoom limits, format state and snap state, for the caller
 * to read, and ExecuteCommand then acts on those same objects. The three fit commands share one
 * routine that measures the page and client area and converts pixels with PixelMapX/PixelMapY
 * before setting the zoom.
 */
namespace Garviria.OnCourse.Ink {
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	using Microsoft.Ink;

	public partial class Scribble : Doodle {
		#region public bool GetCommandStatus(Command command)
		/// <summary>
		/// Returns whether a command is enabled; for some commands it also writes state onto the
		/// command object. Any command type not handled here falls through to the base class.
		/// </summary>
		public override bool GetCommandStatus(Command command) {
			if (command is SelectNoneCommand || command is SelectPageCommand || command is SelectAllCommand) {
				if (fWebBrowserOnTop) {
					return false;
				} else {
					return base.GetCommandStatus(command);
				}
			} else if (command is ExtendPageCommand) {
				if (fWebBrowserOnTop) {
					return false;
				} else {
					ExtendPageDirection direction = (command as ExtendPageCommand).Direction;
					if (direction == ExtendPageDirection.Right) {
						// Extending right needs horizontal scrolling; every other direction is
						// tested against vertical scrolling.
						return ((fScrollingDirections & ScrollingDirections.Horizontal) != 0);
					} else {
						return ((fScrollingDirections & ScrollingDirections.Vertical) != 0);
					}
				}
			} else if (command is FindCommand) {
				if (fWebBrowserOnTop) {
					return false;
				} else {
					return true;
				}
			} else if (command is FindNextCommand) {
				return CanFindNext();
			} else if (command is FindPreviousCommand) {
				return CanFindPrevious();
			} else if (command is HighlightCommand) {
				return true;
			} else if (command is GroupCommand) {
				return CanGroup();
			} else if (command is UngroupCommand) {
				return CanUngroup();
			} else if (command is CopyAsTextCommand) {
				return CanCopyAsText();
			} else if (command is ConvertToTextCommand) {
				return CanConvertToText();
			} else if (command is ZoomCommand) {
				if (fWebBrowserOnTop) {
					return false;
				} else {
					ZoomCommand zoom = command as ZoomCommand;
					zoom.CanZoom    = true;
					// Zoom-in stays enabled below 8.0 and zoom-out above 0.33, so a zoom of
					// exactly 8.0 can't grow further. The current Zoom is copied into Scale so the
					// caller sees the live value.
					zoom.CanZoomIn  = Zoom < 8.0f;
					zoom.CanZoomOut = Zoom > 0.33;
					zoom.Scale      = Zoom;
					return zoom.CanZoom;
				}
			} else if (command is ShowFormatCommand) {
				if (fWebBrowserOnTop) {
					return false;
				} else {
					return true;
				}
			} else if (command is FormatCommand) {
				if (fWebBrowserOnTop) {
					return false;
				} else {
					ScribbleSelection selection = Selection as ScribbleSelection;
					// A page selection, or an empty selection whose cursor page is not the shown
					// page, is replaced by a fresh selection on the current page. This makes the
					// reported format come from the page being viewed.
					if ((selection is PageSelection || selection.IsEmpty) && Page != selection.CursorPage) {
						selection = CreateSelection(Page) as ScribbleSelection;
					}
					(command as FormatCommand).State = GetFormatFromSelection(selection);

					SelectionTypes types = selection.SelectionTypes;
					FormatFlags flags = FormatFlags.None;
					if (selection is PageSelection) {
						flags = FormatFlags.None;
					} else if (selection.IsEmpty) {
						// With nothing selected, the properties that can be edited depend on the
						// active tool. Mouse allows all, shapes allow colors, and pens allow size,
						// color and tip.
						if (Overlay.CurrentMode is MouseMode) {
							flags = FormatFlags.All;
						} else if (Overlay.CurrentMode is ShapeMode) {
							flags = FormatFlags.Color | FormatFlags.FillColor;
						} else if (Overlay.CurrentMode is WritingInstrumentMode) {
							flags = FormatFlags.Size | FormatFlags.Color | FormatFlags.PenTip;
						}
					} else {
						// Ink and shape bits add together. Text or Other overrides them with All,
						// so a mixed ink and text selection enables every property.
						if ((types & SelectionTypes.Ink) != 0) {
							flags |= FormatFlags.Bold | FormatFlags.Italic | FormatFlags.Size | FormatFlags.Color | FormatFlags.PenTip;
						}
						if ((types & SelectionTypes.Shape) != 0) {
							flags |= FormatFlags.Color | FormatFlags.FillColor;
						}
						if ((types & SelectionTypes.Text) != 0) {
							flags = FormatFlags.All;
						}
						if ((types & SelectionTypes.Other) != 0) {
							flags = FormatFlags.All;
						}
					}
					(command as FormatCommand).EnabledProperties = flags;

					// Formatting is enabled only for an empty selection or an element selection; a
					// page selection reports state but stays disabled.
					return selection.IsEmpty || selection is ElementSelection;
				}
			} else if (command is EditHyperlinkCommand) {
				return CanEditHyperlink();
			} else if (command is ApplyFlagCommand) {
				return CanApplyFlag();
			} else if (command is BringToFrontCommand) {
				return CanBringElementsToFront();
			} else if (command is SendToBackCommand) {
				return CanSendElementsToBack();
			} else if (command is InsertPageCommand) {
				return true;
			} else if (command is InsertPictureCommand || command is InsertTextCommand || command is InsertElementCommand || command is FitToPageCommand || command is FitToWidthCommand || command is FitToHeightCommand) {
				if (fWebBrowserOnTop) {
					return false;
				} else {
					return true;
				}
			} else if (command is SnapToGridCommand) {
				if (fWebBrowserOnTop) {
					return false;
				} else {
					(command as SnapToGridCommand).State = SnapToLine;
					return true;
				}
			} else if (command is ChangeStationeryCommand) {
				if (fWebBrowserOnTop) {
					return false;
				} else {
					(command as ChangeStationeryCommand).Stationery = Stationery;
					return true;
				}
			} else if (command is HighlightHitsCommand) {
				return true;
			} else {
				return base.GetCommandStatus(command);
			}
		}
		#endregion
		#region public void ExecuteCommand(Command command)
		/// <summary>
		/// Dispatches a command to the matching action; any command type not handled here goes to
		/// the base class.
		/// </summary>
		public override void ExecuteCommand(Command command) {
			// SelectPageCommand is not checked here. It is handled further down through
			// SelectPage(Page).
			if (command is SelectNoneCommand || command is SelectAllCommand) {
				if (fWebBrowserOnTop) {
					return;
				} else {
					base.ExecuteCommand(command);
				}
			} else if (command is ExtendPageCommand) {
				ExtendPageCommand extend = command as ExtendPageCommand;
				Extend(extend.Direction);
			} else if (command is ConvertToTextCommand) {
				ConvertToText();
			} else if (command is CopyAsTextCommand) {
				CopyAsText();
			} else if (command is ZoomCommand) {
				ZoomCommand zoom = command as ZoomCommand;
				if (zoom.Operation == ZoomCommand.Operations.In) {
					ZoomIn();
				} else if (zoom.Operation == ZoomCommand.Operations.Out) {
					ZoomOut();
				} else if (zoom.Operation == ZoomCommand.Operations.Scale) {
					Zoom = zoom.Scale;
				}
				// The resulting Zoom is written back into the command, so the caller sees the
				// scale actually applied after In, Out or Scale.
				zoom.Scale = Zoom;
			} else if (command is ShowFormatCommand) {
				if ((command as ShowFormatCommand).FontOnly) {
					// FormatFont returns a command, not a result. That command is run through this
					// same dispatcher, and a null return is skipped.
					Command font = FormatFont();
					if (font != null) {
						ExecuteCommand(font);
					}
				} else {
					Format();
				}
			} else if (command is FormatCommand) {
				Format((command as FormatCommand).State);
			} else if (command is FindCommand) {
				Find();
			} else if (command is FindNextCommand) {
				FindNext();
			} else if (command is FindPreviousCommand) {
				FindPrevious();
			} else if (command is HighlightCommand) {
				// Objects is turned into an array before it is passed to Highlight.
				Highlight((command as HighlightCommand).Objects.ToArray());
			} else if (command is SelectPageCommand) {
				SelectPage(Page);
			} else if (command is GroupCommand) {
				Group();
			} else if (command is UngroupCommand) {
				Ungroup();
			} else if (command is EditHyperlinkCommand) {
				EditHyperlink();
			} else if (command is ApplyFlagCommand) {
				ApplyFlag((command as ApplyFlagCommand).Flag);
			} else if (command is BringToFrontCommand) {
				BringElementsToFront();
			} else if (command is SendToBackCommand) {
				SendElementsToBack();
			} else if (command is InsertPictureCommand) {
				InsertPicture();
			} else if (command is InsertElementCommand) {
				InsertElement((command as InsertElementCommand).Element);
			} else if (command is InsertTextCommand) {
				InsertText((command as InsertTextCommand).Text);
			} else if (command is SnapToGridCommand) {
				if (fWebBrowserOnTop) {
					return;
				}

				bool state = (command as SnapToGridCommand).State;
				// One switch drives both snapping modes.
				SnapToLine = state;
				SnapToElement = state;
			} else if (command is InsertPageCommand) {
				// The new page is inserted at the current page index.
				InsertPage(PageIndex);
			} else if (command is ChangeStationeryCommand) {
				if (fWebBrowserOnTop) {
					return;
				}

				Stationery stationery = (command as ChangeStationeryCommand).Stationery;
				// A null stationery leaves the current paper unchanged.
				if (stationery != null) {
					Stationery = stationery;
				}
			} else if (command is FitToPageCommand) {
				FitToPage();
			} else if (command is FitToWidthCommand) {
				FitToWidth();
			} else if (command is FitToHeightCommand) {
				FitToHeight();
			} else if (command is HighlightHitsCommand) {
				Highlight((command as HighlightHitsCommand).Hits);
			} else {
				base.ExecuteCommand(command);
			}
		}
		#endregion

		#region public void FitToWidth()
		///<summary>Resize page to fit control width.</summary>
		public void FitToWidth() {
			PerformFitOperation(FitOperation.Width);
		}
		#endregion
		#region public void FitToHeight()
		///<summary>Resize page to fit control heigth.</summary>
		public void FitToHeight() {
			PerformFitOperation(FitOperation.Height);
		}
		#endregion
		#region public void FitToPage()
		///<summary>Resize control to fit page.</summary>
		public void FitToPage() {
			PerformFitOperation(FitOperation.Page);
		}
		#endregion

		#region private void PerformFitOperation(FitOperation operation)
		/// <summary>
		/// Computes one zoom factor that fits the page into the client area by width, by height or
		/// whole, then scrolls to the origin and applies it. It does nothing while the web browser
		/// is on top.
		/// </summary>
		private void PerformFitOperation(FitOperation operation) {
			if (fWebBrowserOnTop) {
				return;
			}
			
			Graphics   graphics   = CreateGraphics();
			PixelMapX  pixelMapX  = new PixelMapX(graphics);
			PixelMapY  pixelMapY  = new PixelMapY(graphics);

			// The margin is added only along a dimension where the page is larger than its content
			// extent, so a page that is just stationery fits without extra space.
			int margin = 317;
			int originalWidth    = Page.Width;
			int originalHeight   = Page.Height;
			int contentWidth     = Stationery.MinWidth;
			int contentHeight    = Stationery.MinHeight;

			// The content extent is the largest of the stationery minimum, the web parts and the
			// binder, if there is one.
			contentWidth   = Math.Max(contentWidth,    Page.WebParts.Width);
			contentHeight  = Math.Max(contentHeight,   Page.WebParts.Height);

			if (Page.IBinder != null) {
				contentWidth   = Math.Max(contentWidth,   Page.IBinder.Width);
				contentHeight  = Math.Max(contentHeight,  Page.IBinder.Height);
			}
			bool widthStationeryOnly = originalWidth == contentWidth;
			bool heightStationeryOnly = originalHeight == contentHeight;

			if (!widthStationeryOnly) {
				originalWidth  += margin;
			}
			if (!heightStationeryOnly) {
				originalHeight += margin;
			}

			Size scrollSize = new Size(
				pixelMapX.P2H(SystemInformation.VerticalScrollBarWidth),
				pixelMapY.P2H(SystemInformation.HorizontalScrollBarHeight)
			);

			int clientWidth  = ClientSize.Width;
			// When a scrollbar is already showing, its width is added back so the client area is
			// measured as if no scrollbar were present. Two pixels are then removed and the result
			// is converted from pixels with P2H.
			if (fVScrollVisible) {
				clientWidth += SystemInformation.VerticalScrollBarWidth-2;
			}
			clientWidth  = pixelMapX.P2H(clientWidth-2);

			int clientHeight = ClientSize.Height;
			if (fHScrollVisible) {
				clientHeight += SystemInformation.HorizontalScrollBarHeight-2;
			}
			clientHeight = pixelMapY.P2H(clientHeight-2);

			float scaleX = 1f*clientWidth/originalWidth;
			float scaleY = 1f*clientHeight/originalHeight;
	
			// Room for a scrollbar is reserved when the page has extra width, or when scaling to
			// fit the width would make the page taller than the client. For example, with
			// clientWidth 20000 and originalWidth 21590, scaleX is about 0.926. If 0.926 times
			// originalHeight exceeds clientHeight, the scrollbar width is subtracted and scaleX is
			// recomputed.
			if (!widthStationeryOnly || clientHeight < scaleX*originalHeight) {	// This is hackery to avoid calculating too precisely
				clientWidth -= scrollSize.Width;				// Adjust available scale aspaces to accommodate a (possilbe) vertical scrollbar
				scaleX = 1f*clientWidth/originalWidth;
			}
			if (!heightStationeryOnly || clientWidth < scaleY*originalWidth) {	// This is hackery to avoid calculating too precisely
				clientHeight -= scrollSize.Height;				// Adjust available scale aspaces to accommodate a (possilbe) horizontal scrollbar
				scaleY = 1f*clientHeight/originalHeight;
			}

			// The scales come from float division, so a zero-sized page gives Infinity or NaN
			// instead of an exception. This guard falls back to a scale of 1 when the result is
			// not positive or the page has no width and no content.
			if ((scaleX <= 0 || (originalWidth == 0 && contentWidth == 0))) {
				// error checking for no size page
				scaleX = 1;
			}
			if ((scaleY <= 0 || (originalHeight == 0 && contentHeight == 0))) {
				// error checking for no size page
				scaleY = 1;
			}
			float zoom;
			switch (operation) {
			case FitOperation.Width:
				// Without a binder, fitting by width never enlarges past 100%. For example, a
				// width fit of 1.39 becomes 1. With a binder, the page may be enlarged.
				if (Page.IBinder == null) {
					scaleX = Math.Min(scaleX, 1);
				}
				zoom = scaleX;
				break;
			case FitOperation.Height:
				if (Page.IBinder == null) {
					scaleY = Math.Min(scaleY, 1);
				}
				zoom = scaleY;
				break;
			default:
				// Fitting the whole page uses the smaller scale, so both dimensions fit.
				zoom = Math.Min(scaleX, scaleY);
				break;
			}

			// The scroll position is reset before the zoom is applied.
			ScrollPosition = new Point(0, 0);
			SetZoom(zoom);
			graphics.Dispose();
		}
		#endregion

		/// <summary>
		/// Chooses the cursor for pixel (x, y) and turns the flag or link tooltip on or off.
		/// While the wait cursor shows, nothing else is changed. Otherwise tooltips stay active only on
		/// the paths that return early over a flag or link; every other path ends by deactivating them.
		/// </summary>
		protected override void UpdateCursor(int x, int y) {
			if (fWaitCursor) {
				Cursor = Cursors.WaitCursor;
				return;
			}

			if (Selection is PageSelection) {
				Cursor = Cursors.Arrow;
				if (fFlagToolTip.Active) {
					fFlagToolTip.Active = false;
				}
			} else {
				// All hit tests below work in ink space, not pixels.
				Point mouse = Overlay.PixelToInkSpace(new Point(x, y));

				if (Overlay.CurrentMode is MouseMode || Overlay.CurrentMode is LassoMode) {
					// Bubble handles take priority in mouse and lasso modes. A size or column hit
					// gets a horizontal resize cursor, and any other bubble hit gets a move
					// cursor.
					BubbleInfo info = BubbleHitTest(mouse.X, mouse.Y);
					if (info != null) {
						if (info.SizeHit || info.ColumnHit != -1) {
							Cursor = Cursors.SizeWE;
						} else {
							Cursor = Cursors.SizeAll;
						}
						if (fFlagToolTip.Active) {
							fFlagToolTip.Active = false;
						}
						return;
					}

					if (OverFlag()) {
						Flag flag           = null;
						Rectangle rectangle = GetFlagRectangle(mouse.X, mouse.Y);
						// Elements are scanned from the end of the list to the start, and the
						// first flag found wins.
						for (int index = Page.DrawElements.Count-1; index >= 0; index--) {
							DrawElement element = Page.DrawElements[index] as DrawElement;
							Selection selection = null;
							if (element is TextElement) {
								TextElement text = element as TextElement;
								for (int i = 0; i < text.Paragraphs; i++) {
									// For text, each paragraph box is tested with its adornments
									// included. Only the first paragraph under the mouse that has
									// a flag is used.
									if (text.GetParagraphBoundingBoxWithAdornments(i).Contains(mouse)) {
										flag = text.HitTestParagraphFlag(i, mouse);
										if (flag != null) {
											int start = text.GetStartOfParagraphCursor(i);
											int end   = text.GetEndOfParagraphCursor(i);

											selection = ElementSelection.CreateSelection(Page, text, start, end);
											break;
										}
									}
								}
							} else {
								flag      = element.HitTestFlag(mouse);
								selection = CreateSelection(Selection, null, new DrawElement[]{element});
							}

							if (flag != null) {
								break;
							}
						}
						if (flag != null) {
							// The tooltip text is set only when it changes, so an unchanged
							// tooltip is not reassigned on every mouse move.
							if (fFlagToolTip.GetToolTip(this) != flag.TypeName) {
								fFlagToolTip.SetToolTip(this, flag.TypeName);
							}
							if (!fFlagToolTip.Active) {
								fFlagToolTip.Active = true;
							}
						}
						Cursor = Cursors.Arrow;
						return;
					}
				}
			
				if (Overlay.CurrentMode is InsertSpaceMode) {
					Cursor = Cursors.HSplit;
				} else if (Overlay.CurrentMode is ColumnSizeMode) {
					Cursor = Cursors.SizeWE;
				} else if (Overlay.CurrentMode is InsertShapeMode) {
					Cursor = Cursors.Cross;
				} else if (Overlay.CurrentMode is SelectionMode) {
					SelectionMode mode = Overlay.CurrentMode as SelectionMode;
					// In selection mode, the hand cursor appears only over a hyperlink when the
					// element's cursor position at the mouse equals the mode's current cursor.
					// Otherwise the cursor is an I-beam.
					if (mode.CursorElement != null && OverHyperlink()) {
						Scale2d scale = GetScale();
						int direction = mode.CursorElement.GetPointCursor(mouse, scale.X, scale.Y);
						if (mode.Cursor == direction) {
							Cursor = Cursors.Hand;
						} else {
							Cursor = Cursors.IBeam;
						}
					} else {
						Cursor = Cursors.IBeam;
					}
				} else if (Overlay.CurrentMode is MouseMode || Overlay.CurrentMode is LassoMode) {
					SelectionHitResult hit = HitTestSelection(x, y);
					// Over an existing text, binder or HTML selection, the arrow wins over any
					// link handling.
					if (OverTextSelection(mouse.X, mouse.Y) || OverBinderSelection(mouse.X, mouse.Y) || OverHtmlSelection(mouse.X, mouse.Y)) {
						Cursor = Cursors.Arrow;
					} else {
						// A link is only followed when the pointer is not on a selection handle.
						// An empty link string shows the hand cursor without changing the tooltip.
						if (OverHyperlink() && hit == SelectionHitResult.None) {
							DrawElement element = Page.DrawElementHitTest(mouse);
							if (element != null) {
								string link = GetHyperlink(element, mouse);
								if (link.Length > 0) {
									if (fFlagToolTip.GetToolTip(this) != link) {
										fFlagToolTip.SetToolTip(this, link);
									}
									if (!fFlagToolTip.Active) {
										fFlagToolTip.Active = true;
									}
								}
							}

							Cursor = Cursors.Hand;
							return;
						} else if (Overlay.CurrentMode is MouseMode && !Overlay.IsStylusDown) {
							// In mouse mode with the stylus up and no selection hit, the hand
							// shows while fWebLink is set and the I-beam otherwise.
							if (hit == SelectionHitResult.None) {
								if (fWebLink != null) {
									Cursor = Cursors.Hand;
								} else {
									Cursor = Cursors.IBeam;
								}
							} else {
								base.UpdateCursor(x, y);
							}
						} else if (fMoving && !fDragging) {
							// While moving but not dragging, the cursor already on screen is kept.
							Cursor = Cursor.Current;
						} else {
							base.UpdateCursor(x, y);
						}
					}
				} else {
					base.UpdateCursor(x, y);
				}

				if (fFlagToolTip.Active) {
					fFlagToolTip.Active = false;
				}
			}
		}

		///<summary>Contributes to the <see cref="Scale"/> property.  Scales current zoom level.</summary>
		///<param name="dx">Horizontal scale.</param>
		///<param name="dy">Vertical scale.</param>
		protected override void ScaleCore(float dx, float dy) {
			// Only the horizontal factor is applied. dy is ignored, so zoom stays uniform in both
			// directions.
			Zoom *= dx;
		}

		#region protected bool IsInputKey(Keys keyData)
		///<summary>Built-in handling of certain keyboard keys.</summary>
		///<param name="keyData"><see cref="Keys"/> to process.</param>
		///<returns>True or false.</returns>
		protected override bool IsInputKey(Keys keyData) {
			// keyData is compared with its modifier bits included, so each case matches only that
			// exact key combination. Any other combination goes to the base class.
			switch ((int)keyData) {
			case (int)Keys.Tab:
			case (int)Keys.Return:
			case (int)Keys.Prior:
			case (int)Keys.Next:
			case (int)Keys.Left:
			case (int)Keys.Up:
			case (int)Keys.Right:
			case (int)Keys.Down:
			case (int)Keys.LButton | (int)Keys.Back | (int)Keys.Shift:
			case (int)Keys.LButton | (int)Keys.MButton | (int)Keys.Back | (int)Keys.Shift:
			case (int)Keys.LButton | (int)Keys.MButton | (int)Keys.Space | (int)Keys.Shift:
			case (int)Keys.RButton | (int)Keys.MButton | (int)Keys.Space | (int)Keys.Shift:
			case (int)Keys.LButton | (int)Keys.RButton | (int)Keys.MButton | (int)Keys.Space | (int)Keys.Shift:
			case (int)Keys.Back | (int)Keys.Space | (int)Keys.Shift:
				return true;
			default:
				return base.IsInputKey(keyData);
			}
		}
		#endregion
		#region protected bool IsInputChar(char charCode)
		///<summary>Built-in handling of certain character presses.</summary>
		///<param name="charCode">The <see cref="Char"/> to process.</param>
		///<returns>True or false.</returns>
		protected override bool IsInputChar(char charCode) {
			// Anything can be typed to the Scribble control
			return true;
		}
		#endregion
	}
}
