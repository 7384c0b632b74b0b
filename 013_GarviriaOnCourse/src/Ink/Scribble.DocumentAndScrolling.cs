/*
 * Wires a note page editor to its document and pages, and handles native scrolling, the context
 * menu, find, and snapping of moved items. Document events may arrive off the UI thread, so they
 * are marshalled back before they touch the control. SetDocument swaps the whole document: it
 * rewires those events and resets page, selection, caret and scroll. Scroll-bar messages are
 * posted to OnHScroll and OnVScroll, which clamp a new position and hand it to SetScrollPosition
 * to shift the overlay's view transform. Find gathers every phrase match on a page in order and
 * steps from the current match, and Snap merges line, element and grid snapping into one SnapInfo.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using Microsoft.Win32;
using System.Drawing.Drawing2D;
using System.Globalization;

using Garviria.OnCourse.Dialogs;
using Microsoft.Ink;
using Garviria.OnCourse.Properties;

namespace Garviria.OnCourse.Ink
{
	public partial class Scribble : Doodle
	{
		/// <summary>
		/// Reacts only when the stationery of the shown page changes while nothing is selected and
		/// no element holds the cursor. It re-snaps the caret at its current location so the typing
		/// attributes pick up the new ruled-line ascent and descent before the caret is placed
		/// again.
		/// </summary>
		private void Document_StationeryChanged( object sender, PageEventArgs e ){
			ScribbleSelection scribbleSelection = this.Selection as ScribbleSelection;
			if( e.Page == this.Page && scribbleSelection.IsEmpty && scribbleSelection.CursorElement == null ){
				CaretPlacement newCaretPlacement = SnapCaret( this.Page, scribbleSelection.CaretLocation.X, scribbleSelection.CaretLocation.Y );
				fNowhereAttributes.LineSpacingAscent = newCaretPlacement.Ascent;
				fNowhereAttributes.LineSpacingDescent = newCaretPlacement.Descent;
				fCurrentAttributes = fNowhereAttributes;
				SetCaretPlacement( scribbleSelection.CaretLocation );
			}
		}

		private void Document_RecognitionChanged( object sender, PageEventArgs e ){
			this.Modified = true;
		}

		/// <summary>
		/// Document events can be raised on another thread. Without a window handle the event is
		/// dropped; otherwise the update is posted to the UI thread with BeginInvoke, which does
		/// not block the sender.
		/// </summary>
		private void Document_SizeChanged( object sender, PageEventArgs e ){
			if( IsDisposed ){
			} else if( IsHandleCreated ){
				if( InvokeRequired ){
					BeginInvoke( SizeUpdated, new object[]{ sender, e } );
				} else {
					This_SizeUpdated( sender, e );
				}
			}
		}

		/// <summary>
		/// Checks disposal and the handle again because a posted call can run after the control has
		/// gone. Only a change to the shown page matters. A repaint is forced only when the page
		/// size really changed and the background image is not drawn Normal and not aligned with
		/// the minimum size. The scroll range is refreshed either way.
		/// </summary>
		private void This_SizeUpdated( object sender, PageEventArgs e ){
			if( IsDisposed || !IsHandleCreated ){
			} else if( fPage == e.Page ){
				if( fPage.Size != fLastPageSize ){
					fLastPageSize = fPage.Size;
					if( fPage.Stationery.BackgroundImageStyle != StationeryImageStyle.None && !fPage.Stationery.AlignImageWithMinSize ){
						Invalidate();
					}
				}
				UpdateScrollSize();
			}
		}

		private void CopyAsText_Clicked( object sender, EventArgs e ){
			CopyAsText();
		}

		private void InsertPicture_Clicked( object sender, EventArgs e ){
			InsertPicture( fCaretPlacement.X, fCaretPlacement.Y );
		}

		private void Group_Clicked( object sender, EventArgs e ){
			Group();
		}

		private void Ungroup_Clicked( object sender, EventArgs e ){
			Ungroup();
		}

		private void Convert_Clicked( object sender, EventArgs e ){
			ConvertToText();
		}

		private void Hyperlink_Clicked( object sender, EventArgs e ){
			EditHyperlink();
		}

		private void Format_Clicked( object sender, EventArgs e ){
			this.Format();
		}

		/// <summary>
		/// Enables each menu command from its Can... check each time the menu opens. The hyperlink
		/// item reads as an edit command only when it is enabled and something is selected;
		/// otherwise it reads as an insert command.
		/// </summary>
		private void ContextMenu_Popup( object sender, EventArgs e ){
			Point location = PointToClient( new Point( Cursor.Position.X, Cursor.Position.Y ) );
			location = Overlay.PixelToInkSpace( location );
			fCopyAsTextMenuItem.Enabled = CanCopyAsText();
			fGroupMenuItem.Enabled = CanGroup();
			fUngroupMenuItem.Enabled = CanUngroup();
			fConvertMenuItem.Enabled = CanConvertToText();
			fHyperlinkMenuItem.Enabled = CanEditHyperlink();
			if( fHyperlinkMenuItem.Enabled && !this.Selection.IsEmpty ){
				fHyperlinkMenuItem.Text = Properties.Resources.EditHyperlinkMenu;
			} else {
				fHyperlinkMenuItem.Text = Properties.Resources.InsertHyperlinkMenu;
			}
			fFormatMenuItem.Enabled = true;
		}

		/// <summary>
		/// Searches forward from the current match, then gives focus back to the dialog so the user
		/// can keep pressing Find Next.
		/// </summary>
		private void FindDialog_FindNext( object sender, EventArgs e ){
			FindNext( false );
			fFindDialog.Focus();
		}

		/// <summary>
		/// The selection is shown while the find dialog is active so the match it selects stays
		/// visible, and hidden again when the dialog loses activation.
		/// </summary>
		private void FindDialog_Activated( object sender, EventArgs e ){
			HideSelection = false;
			Invalidate();
		}

		private void FindDialog_Deactivate( object sender, EventArgs e ){
			HideSelection = true;
			Invalidate();
		}

		/// <summary>
		/// The closing dialog is not reused. A fresh dialog takes over its direction, search text
		/// and case setting and gets the same four handlers, so the next open starts where the user
		/// left off.
		/// </summary>
		private void FindDialog_Closing( object sender, CancelEventArgs e ){
			bool down = fFindDialog.Down;
			string findWhat = fFindDialog.FindWhat;
			bool matchCase = fFindDialog.MatchCase;
			fFindDialog = new Find();
			fFindDialog.Down = down;
			fFindDialog.FindWhat = findWhat;
			fFindDialog.MatchCase = matchCase;
			fFindDialog.Activated += new EventHandler( FindDialog_Activated );
			fFindDialog.Deactivate += new EventHandler( FindDialog_Deactivate );
			fFindDialog.FindNext += new EventHandler( FindDialog_FindNext );
			fFindDialog.Closing += new CancelEventHandler( FindDialog_Closing );
		}

		/// <summary>
		/// Rebuilds the view transform from the new scroll offsets. The first Translate removes the
		/// old offset, and the second prepends the negative scroll so it is applied to points
		/// before any scaling in the transform. This means scroll positions are measured in the
		/// same unscaled space that UpdateScrollSize uses. Nothing happens if both positions are
		/// unchanged.
		/// </summary>
		private void SetScrollPosition( int horzPos, int vertPos ){
			if( horzPos != fHScrollPos || vertPos != fVScrollPos ){
				fHScrollPos = horzPos;
				fVScrollPos = vertPos;
				Matrix m = Overlay.ViewTransform;
				m.Translate( -m.OffsetX, -m.OffsetY, MatrixOrder.Append );
				m.Translate( -fHScrollPos, -fVScrollPos, MatrixOrder.Prepend );
				Overlay.ViewTransform = m;
				UpdateScrollSize();
				Invalidate();
			}
		}

		/// <summary>
		/// Adds the native horizontal and vertical scroll-bar styles to the window. The bars are
		/// then shown, sized and read through the Win32 calls in this class.
		/// </summary>
		protected override CreateParams CreateParams {
			[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode=true)]
			[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.InheritanceDemand, UnmanagedCode=true)]
			get {
				CreateParams cp = base.CreateParams;
				cp.Style |= Win32.WS_HSCROLL;
				cp.Style |= Win32.WS_VSCROLL;
				return cp;
			}
		}

		/// <summary>
		/// The low word of WParam carries the scroll-bar request code. Handling is posted with
		/// BeginInvoke, so the scroll runs after this message returns instead of inside it. These
		/// messages are not passed to the base procedure.
		/// </summary>
		protected override void WndProc( ref Message m ){
			switch( m.Msg ){
				case Win32.WM_HSCROLL:
					ScrollHandler hScrollHandler = new ScrollHandler( OnHScroll );
					BeginInvoke( hScrollHandler, new object[]{ ((int)m.WParam) & 0xFFFF } );
					break;
				case Win32.WM_VSCROLL:
					ScrollHandler vScrollHandler = new ScrollHandler( OnVScroll );
					BeginInvoke( vScrollHandler, new object[]{ ((int)m.WParam) & 0xFFFF } );
					break;
				default:
					base.WndProc( ref m );
					break;
			}
		}

		/// <summary>
		/// Line and page requests move by the small or large change and are clamped to the range 0
		/// through max minus one page. For example, with a max of 5000, a page of 1000 and a
		/// position of 3900, a line step of 200 gives min(4100, 4000) = 4000. Thumb tracking takes
		/// the live track position read by GetScrollInfo. Other codes leave the position unchanged,
		/// and nothing is applied unless it moved.
		/// </summary>
		private void OnHScroll( int code ){
			Win32.SCROLLINFO si;
			si = new Win32.SCROLLINFO();
			si.cbSize = (uint)Marshal.SizeOf( si );
			si.fMask = Win32.SIF_ALL;
			Win32.GetScrollInfo( this.Handle, Win32.SB_HORZ, ref si );
			int scrollPos = fHScrollPos;
			switch( code ){
				case Win32.SB_ENDSCROLL:
					break;
				case Win32.SB_LEFT:
					break;
				case Win32.SB_LINEDOWN:
					scrollPos = Math.Min( fHScrollPos + fSmallChange.Width, fScrollMax.Width - fLargeChange.Width );
					break;
				case Win32.SB_LINEUP:
					scrollPos = Math.Max( fHScrollPos - fSmallChange.Width, 0 );
					break;
				case Win32.SB_PAGEDOWN:
					scrollPos = Math.Min( fHScrollPos + fLargeChange.Width, fScrollMax.Width - fLargeChange.Width );
					break;
				case Win32.SB_PAGEUP:
					scrollPos = Math.Max( fHScrollPos - fLargeChange.Width, 0 );
					break;
				case Win32.SB_RIGHT:
					break;
				case Win32.SB_THUMBPOSITION:
					break;
				case Win32.SB_THUMBTRACK:
					scrollPos = si.nTrackPos;
					break;
			}
			if( scrollPos != fHScrollPos ){
				SetScrollPosition( scrollPos, fVScrollPos );
			}
		}

		/// <summary>
		/// Mirrors OnHScroll for the vertical bar, using the height components of the small change,
		/// large change and scroll maximum.
		/// </summary>
		private void OnVScroll( int code ){
			Win32.SCROLLINFO si;
			si = new Win32.SCROLLINFO();
			si.cbSize = (uint)Marshal.SizeOf( si );
			si.fMask = Win32.SIF_ALL;
			Win32.GetScrollInfo( this.Handle, Win32.SB_VERT, ref si );
			int scrollPos = fVScrollPos;
			switch( code ){
				case Win32.SB_ENDSCROLL:
					break;
				case Win32.SB_TOP:
					break;
				case Win32.SB_LINEDOWN:
					scrollPos = Math.Min( fVScrollPos + fSmallChange.Height, fScrollMax.Height - fLargeChange.Height );
					break;
				case Win32.SB_LINEUP:
					scrollPos = Math.Max( fVScrollPos - fSmallChange.Height, 0 );
					break;
				case Win32.SB_PAGEDOWN:
					scrollPos = Math.Min( fVScrollPos + fLargeChange.Height, fScrollMax.Height - fLargeChange.Height );
					break;
				case Win32.SB_PAGEUP:
					scrollPos = Math.Max( fVScrollPos - fLargeChange.Height, 0 );
					break;
				case Win32.SB_BOTTOM:
					break;
				case Win32.SB_THUMBPOSITION:
					break;
				case Win32.SB_THUMBTRACK:
					scrollPos = si.nTrackPos;
					break;
			}
			if( scrollPos != fVScrollPos ){
				SetScrollPosition( fHScrollPos, scrollPos );
			}
		}

		/// <summary>
		/// Each public event stores its handlers in a private delegate field through custom add and
		/// remove accessors. The matching On... method raises it only when at least one handler is
		/// attached.
		/// </summary>
		public event EventHandler DocumentChanging {
			add { fDocumentChanging += value; }
			remove { fDocumentChanging -= value; }
		}
		protected virtual void OnDocumentChanging( EventArgs e ){
			if( fDocumentChanging != null ) fDocumentChanging( this, e );
		}

		public event EventHandler DocumentChanged {
			add { fDocumentChanged += value; }
			remove { fDocumentChanged -= value; }
		}
		protected virtual void OnDocumentChanged( EventArgs e ){
			if( fDocumentChanged != null ) fDocumentChanged( this, e );
		}

		public event EventHandler PageChanging {
			add { fPageChanging += value; }
			remove { fPageChanging -= value; }
		}
		protected virtual void OnPageChanging( EventArgs e ){
			if( fPageChanging != null ) fPageChanging( this, e );
		}

		public event EventHandler PageChanged {
			add { fPageChanged += value; }
			remove { fPageChanged -= value; }
		}
		protected virtual void OnPageChanged( EventArgs e ){
			if( fPageChanged != null ) fPageChanged( this, e );
		}

		public event HyperlinkCancelEventHandler LaunchingHyperlink {
			add { fLaunchingHyperlink += value; }
			remove { fLaunchingHyperlink -= value; }
		}
		protected virtual void OnLaunchingHyperlink( HyperlinkCancelEventArgs e ){
			if( fLaunchingHyperlink != null ) fLaunchingHyperlink( this, e );
		}

		public event EventHandler ActiveContentModeChanged {
			add { fActiveContentModeChanged += value; }
			remove { fActiveContentModeChanged -= value; }
		}
		protected virtual void OnActiveContentModeChanged( EventArgs e ){
			if( fActiveContentModeChanged != null ) fActiveContentModeChanged( this, e );
		}

		/// <summary>
		/// Always runs on the UI thread: a call from another thread blocks in Invoke until it is
		/// done. Null is rejected only after that marshalling. The changing events fire before the
		/// old document is touched. Its handlers are detached before it is disposed so it cannot
		/// call back into this control.
		/// </summary>
		private void SetDocument( Document document ){
			if( IsDisposed ){
			} else if( InvokeRequired ){
				Invoke( new SetDocumentDelegate( SetDocument ), new object[]{ document } );
			} else {
				if( document == null ) throw new ArgumentNullException();
				OnPageChanging( new EventArgs() );
				OnDocumentChanging( new EventArgs() );
				if( fBackgroundAnalyze && fDocument.AnalysisRunning ){
					fDocument.StopBackgroundAnalysis();
				}
				fDocument.RecognitionChanged -= new PageEventHandler( Document_RecognitionChanged );
				fDocument.SizeChanged -= new PageEventHandler( Document_SizeChanged );
				fDocument.StationeryChanged -= new PageEventHandler( Document_StationeryChanged );
				fDocument.Dispose();
				fDocument = document;
				// An empty document gets one page that copies the stationery of the page being
				// replaced, so there is always a page 0 to show.
				if( fDocument.Pages.Count == 0 ){
					fDocument.Pages.Add( new Page( fDocument, fPage.Stationery ) );
				}
				fPageIndex = 0;
				fPage = fDocument.Pages[fPageIndex];
				this.InkIds = fPage.InkIds;
				fLastPageSize = fPage.Size;
				LoadWebParts();
				ClearUndoRedoBuffer();
				fDocument.SizeChanged += new PageEventHandler( Document_SizeChanged );
				fDocument.RecognitionChanged += new PageEventHandler( Document_RecognitionChanged );
				fDocument.StationeryChanged += new PageEventHandler( Document_StationeryChanged );
				base.Selection = CreateSelection( fPage );
				ScribbleSelection scribbleSelection = base.Selection as ScribbleSelection;
				// The line spacing is taken from the caret snapped at the new selection's
				// location. The caret itself is then placed at the page's default position.
				CaretPlacement newCaretPlacement = SnapCaret( this.Page, scribbleSelection.CaretLocation.X, scribbleSelection.CaretLocation.Y );
				fNowhereAttributes.LineSpacingAscent = newCaretPlacement.Ascent;
				fNowhereAttributes.LineSpacingDescent = newCaretPlacement.Descent;
				fCurrentAttributes = fNowhereAttributes;
				SetCaretPlacement( DefaultCaretPosition( fPage ) );
				fCaretGuide = fCaretPlacement.Location;
				UpdateFontSwap();
				UpdateScrollSize();
				// The scroll range is refreshed before the view returns to the origin. The changed
				// events fire last, in the order document, page, content mode, then general
				// change.
				ScrollPosition = Point.Empty;
				Invalidate();
				OnDocumentChanged( new EventArgs() );
				OnPageChanged( new EventArgs() );
				OnActiveContentModeChanged( new EventArgs() );
				OnChanged( new EventArgs() );
			}
		}

		/// <summary>
		/// The scrollable extent is the larger of the document's minimum scroll size and the client
		/// anchor size, on each axis. A bar is shown only when that extent exceeds the client area
		/// and its direction is enabled, and never while the web browser is on top.
		/// </summary>
		private void UpdateScrollSize(){
			Size docSize = GetMinDocScrollSize();
			// Make sure nothing is cut off at lower EW corner
			Size doodleSize = GetInkSpaceClientAnchor();
			Size position = new Size( Math.Max( docSize.Width, doodleSize.Width ), Math.Max( docSize.Height, doodleSize.Height ) );
			Size clientSize = PixelToInkSpace( this.ClientSize );
			bool showScrollBar = position.Width > clientSize.Width;
			if( ( fScrollingDirections & ScrollingDirections.Horizontal ) == 0 || fWebBrowserOnTop ) showScrollBar = false;
			bool vShowScrollBar = position.Height > clientSize.Height;
			if( ( fScrollingDirections & ScrollingDirections.Vertical ) == 0 || fWebBrowserOnTop ) vShowScrollBar = false;
			// When a bar is hidden, its maximum equals one page, so the range holds exactly one
			// page and nothing can scroll. SIF_DISABLENOSCROLL disables a shown bar instead of
			// hiding it when its range fits.
			fScrollMax.Width = showScrollBar ? position.Width : fLargeChange.Width;
			fScrollMax.Height = vShowScrollBar ? position.Height : fLargeChange.Height;
			fHScrollVisible = showScrollBar;
			fVScrollVisible = vShowScrollBar;
			Win32.ShowScrollBar( this.Handle, Win32.SB_HORZ, showScrollBar ? 1 : 0 );
			Win32.ShowScrollBar( this.Handle, Win32.SB_VERT, vShowScrollBar ? 1 : 0 );
			Win32.SCROLLINFO si;
			si = new Win32.SCROLLINFO();
			si.cbSize = (uint)Marshal.SizeOf( si );
			si.fMask = Win32.SIF_ALL | Win32.SIF_DISABLENOSCROLL;
			si.nMin = 0;
			si.nMax = fScrollMax.Width - 1;
			si.nPage = (uint)fLargeChange.Width;
			si.nPos = fHScrollPos;
			Win32.SetScrollInfo( this.Handle, Win32.SB_HORZ, ref si, 1 );
			si.nMin = 0;
			si.nMax = fScrollMax.Height - 1;
			si.nPage = (uint)fLargeChange.Height;
			si.nPos = fVScrollPos;
			Win32.SetScrollInfo( this.Handle, Win32.SB_VERT, ref si, 1 );
			// The page wraps content to the same extent the bars cover. The caret is hidden and
			// shown again so it is redrawn for the new layout.
			fPage.WrapSize = position;
			HideCaret();
			ShowCaret();
		}

		/// <summary>
		/// Searches depth-first through paragraphs and lines and returns the first ink word whose
		/// bounding box contains the point. Elements that are not ink are skipped. It returns null
		/// for a null list or when no word is hit.
		/// </summary>
		private InkElement HitTestWord( Point point, Elements units ){
			if( units == null ){
				return null;
			} else {
				foreach( Element element in units ){
					if( element is InkElement ){
						InkElement unit = element as InkElement;
						if( unit is InkParagraphElement ){
							InkElement result = HitTestWord( point, ( unit as InkParagraphElement ).Elements );
							if( result != null ) return result;
						} else if( unit is InkLineElement ){
							InkElement result = HitTestWord( point, ( unit as InkLineElement ).Elements );
							if( result != null ) return result;
						} else if( unit is InkWordElement ){
							if( unit.BoundingBox.Contains( point ) ){
								return unit;
							}
						}
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Like HitTestWord, but it stops at the line level and descends only into paragraphs. The
		/// first line whose box contains the point wins.
		/// </summary>
		private InkElement HitTestLine( Point point, Elements units ){
			if( units == null ){
				return null;
			} else {
				foreach( Element element in units ) {
					if( element is InkParagraphElement ){
						InkElement result = HitTestLine( point, ( element as InkParagraphElement ).Elements );
						if( result != null ) return result;
					} else if( element is InkLineElement ){
						if( element.BoundingBox.Contains( point ) ){
							return element as InkLineElement;
						}
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Gathers every match on the page in document order, then walks it forwards, or backwards
		/// for Reverse. With no current match, it returns the first match in walk order. Otherwise
		/// it skips until it reaches the entry equal to the current match (same element and same
		/// box, text range or stroke ids) and returns the entry after it. For example, with matches
		/// A, B and C and the cursor on B, forward gives C and reverse gives A. A cursor on the
		/// last match in walk order, or on no match, gives null, so the search does not wrap.
		/// </summary>
		private FindCursor FindNext( Page page, ArrayList elements, string words, FindCursor cursor, FindFlags options ){
			bool matchCase = ( options & FindFlags.MatchCase ) != FindFlags.None;
			if( ( options & FindFlags.Reverse ) != FindFlags.None ){
				bool found = false;
				ArrayList cursorList = new ArrayList();
				FindCursorsMatchingWords( cursorList, words, page, elements, matchCase );
				if( cursorList.Count > 0 ){
					for( int foundIndex = cursorList.Count-1; foundIndex >= 0; foundIndex-- ){
						FindCursor foundCursor = (FindCursor)cursorList[foundIndex];
						if( !found && cursor != null && cursor.Element == foundCursor.Element
						&& ( foundCursor.Box == cursor.Box
							|| cursor.Element is TextElement && cursor.Range == foundCursor.Range
							|| cursor.Element is InkElement && cursor.StrokeIds == foundCursor.StrokeIds ) ){
							found = true;
						} else if( !found && ( cursor == null || cursor.Element == null ) ){
							return foundCursor;
						} else if( found ){
							return foundCursor;
						}
					}
				}
			} else {
				bool found = false;
				ArrayList cursorList = new ArrayList();
				FindCursorsMatchingWords( cursorList, words, page, elements, matchCase );
				if( cursorList.Count > 0 ){
					for( int foundIndex = 0; foundIndex < cursorList.Count; foundIndex++ ){
						FindCursor foundCursor = (FindCursor)cursorList[foundIndex];
						if( !found && cursor != null && cursor.Element == foundCursor.Element
						&& ( foundCursor.Box == cursor.Box
							|| cursor.Element is TextElement && cursor.Range == foundCursor.Range
							|| cursor.Element is InkElement && cursor.StrokeIds == foundCursor.StrokeIds ) ){
							found = true;
						} else if( !found && ( cursor == null || cursor.Element == null ) ){
							return foundCursor;
						} else if( found ){
							return foundCursor;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Appends one FindCursor per occurrence of the space-separated phrase, recursing through
		/// containers. A null list, or a null or empty phrase, adds nothing.
		/// </summary>
		private void FindCursorsMatchingWords( ArrayList cursorList, string words, Page page, ArrayList units, bool matchCase ){
			if( units == null || words == null || words.Length == 0 ){
				return;
			} else {
				foreach( object unit in units ){
					// Children are sorted so matches come out in order. Each nested match is then
					// re-pointed at this paragraph or group with an empty range, so the result
					// names the top-level element while keeping the nested box and strokes.
					if( unit is InkParagraphElement || unit is GroupElement ){
						ArrayList nestedList = new ArrayList();
						ArrayList nestedUnits = new ArrayList();
						nestedUnits.AddRange( ( (Element)unit ).Elements.ToArray() );
						nestedUnits.Sort();
						FindCursorsMatchingWords( nestedList, words, page, nestedUnits, matchCase );
						foreach( object nestedFindCursor in nestedList ){
							FindCursor findCursor = (FindCursor)nestedFindCursor;
							findCursor.Element = (Element)unit;
							findCursor.Range = new CursorRange( 0, 0 );
							cursorList.Add( findCursor );
						}
					} else if( unit is InkLineElement ){
						// Tries the first word against each ink word of the line. On a hit, it
						// checks the following words one by one, merging their stroke ids and
						// boxes. For example, the phrase "due friday" on a line holding "homework
						// due friday" matches at the second word and ends with a box spanning the
						// last two words. A match is kept only if every word of the phrase matched
						// before the line ran out.
						ArrayList findUnits = new ArrayList();
						ArrayList nestedUnits = new ArrayList();
						string[] wordList = words.Split( ' ' );
						string firstWord = wordList[0];
						for( int wordIndex = 0; wordIndex < ( (Element)unit ).Elements.Count; wordIndex++ ){
							findUnits.Clear();
							nestedUnits.Clear();
							nestedUnits.Add( ( (Element)unit ).Elements[wordIndex] );
							FindCursorsMatchingWords( findUnits, firstWord, page, nestedUnits, matchCase );
							if( findUnits.Count > 0 ){
								Debug.Assert( findUnits.Count == 1 );
								ArrayList foundList = new ArrayList();
								FindCursor foundCursor = (FindCursor)findUnits[0];
								int nextWord = 1;
								for( nextWord = 1; nextWord < wordList.Length; nextWord++ ){
									if( wordIndex + nextWord >= ( (Element)unit ).Elements.Count ) break;
									string nextWordString = wordList[nextWord];
									// The line's children are cast to ink words here, so a line is
									// expected to hold only word elements.
									InkWordElement nextElement = (InkWordElement)( (Element)unit ).Elements[wordIndex+nextWord];
									nestedUnits.Clear();
									nestedUnits.Add( nextElement );
									foundList.Clear();
									FindCursorsMatchingWords( foundList, nextWordString, page, nestedUnits, matchCase );
									if( foundList.Count == 0 ){
										break;
									} else {
										Debug.Assert( findUnits.Count == 1 );
										FindCursor foundNext = (FindCursor)foundList[0];
										foundCursor.StrokeIds.Add( foundNext.StrokeIds );
										foundCursor.Box = Rectangle.Union( foundCursor.Box, foundNext.Box );
									}
								}
								if( nextWord == wordList.Length ){
									foundCursor.Element = (Element)unit;
									foundCursor.Range = new CursorRange( 0, 0 );
									cursorList.Add( foundCursor );
								}
							}
						}
					} else if( unit is InkWordElement ){
						InkWordElement element = unit as InkWordElement;
						// Compares the phrase with each recognition alternate, not just the top
						// result. Case-insensitive matching lowercases both sides with the current
						// culture. The break stops after the first matching alternate so a word is
						// reported only once.
						foreach( Alternate alternate in element.Alternates ){
							if( ( !matchCase && alternate.Text.ToLower( CultureInfo.CurrentCulture ) == words.ToLower( CultureInfo.CurrentCulture ) )
							|| ( matchCase && alternate.Text == words ) ){
								cursorList.Add( new FindCursor( page, element, element.BoundingBox, element.GetStrokeIds() ) );
								break;
							}
						}
					} else if( unit is TextElement ){
						TextElement element = unit as TextElement;
						Scale2d scale = GetScale();
						string findTextContents = element.GetRawText();
						int characterCursor = 0;
						string[] wordList = words.Split( ' ' );
						string firstWord = wordList[0];
						// Walks the text word by word and compares each trimmed word to the first
						// word of the phrase. The loop advances by each word's length, so it
						// relies on GetCursorWord returning a non-empty range.
						while( characterCursor < element.Length ){
							CursorRange range = element.GetCursorWord( characterCursor );
							string candidateCharacters = findTextContents.Substring( range.Cursor, range.Length ).Trim();
							if( ( matchCase && candidateCharacters == firstWord )
							|| ( !matchCase && candidateCharacters.ToLower( CultureInfo.CurrentCulture ) == firstWord.ToLower( CultureInfo.CurrentCulture ) ) ){
								int nextWord = 1;
								int characterCursor2 = characterCursor + range.Length;
								CursorRange range3 = new CursorRange( range.Cursor, range.Length );
								int line = element.GetCursorLine( characterCursor ).Index;
								Rectangle foundBox = Rectangle.Empty;
								// The highlight box runs from the caret at the word start to the
								// caret at its end, with the end clamped to the end of the word's
								// line. Its height is the ascent plus the descent above and below
								// the baseline.
								CaretPlacement cp1 = element.GetCursorCaret( range3.Cursor, scale.X, scale.Y );
								foundBox.X = cp1.X;
								foundBox.Width = element.GetCursorCaret( Math.Min( range3.Cursor + range3.Length, element.GetEndOfLineCursor( line ) ), scale.X, scale.Y ).X - cp1.X;
								foundBox.Y = cp1.Y - cp1.Ascent;
								foundBox.Height = cp1.Ascent + cp1.Descent;
								for( nextWord = 1; nextWord < wordList.Length; nextWord++ ){
									if( characterCursor2 >= element.Length ) break;
									CursorRange range2 = element.GetCursorWord( characterCursor2 );
									string nextCharacters = findTextContents.Substring( range2.Cursor, range2.Length ).Trim();
									string nextWordString = wordList[nextWord];
									if( ( matchCase && nextCharacters != nextWordString )
									|| ( !matchCase && nextCharacters.ToLower( CultureInfo.CurrentCulture ) != nextWordString.ToLower( CultureInfo.CurrentCulture ) ) ){
										break;
									} else {
										// Each further matching word extends the character range
										// and unions its box into the match, so a phrase is
										// reported as one range and one rectangle.
										range3.Length += range2.Length;
										characterCursor2 += range2.Length;
										int nextLine = element.GetCursorLine( range2.Cursor ).Index;
										Rectangle nextFoundBox = Rectangle.Empty;
										CaretPlacement cp2 = element.GetCursorCaret( range2.Cursor, scale.X, scale.Y );
										nextFoundBox.X = cp2.X;
										nextFoundBox.Width = element.GetCursorCaret( Math.Min( range2.Cursor + range2.Length, element.GetEndOfLineCursor( nextLine ) ), scale.X, scale.Y ).X - cp2.X;
										nextFoundBox.Y = cp2.Y - cp2.Ascent;
										nextFoundBox.Height = cp2.Ascent + cp2.Descent;
										foundBox = Rectangle.Union( foundBox, nextFoundBox );
									}
								}
								if( nextWord == wordList.Length ){
									cursorList.Add( new FindCursor( page, element, foundBox, range3 ) );
								}
							}
							characterCursor += range.Length;
						}
					}
				}
			}
		}

		/// <summary>
		/// Starts from the line snap and lets element snapping fill in any axis the lines left
		/// free, with left preferred over right and top over bottom. An axis that is still free and
		/// allowed then falls back to the grid. If both snapping modes are off, the source
		/// rectangle is returned unmoved.
		/// </summary>
		internal SnapInfo Snap( Selection selection, Rectangle sourceRectangle, SnapLocations allowedSourceLocationsWithElements, SnapLocations allowedSourceLocationsWithLines ){
			SnapInfo result = new SnapInfo();
			result.SourceRectangle = sourceRectangle;
			if( !SnapToLine && !SnapToElement ) return result;
			SnapInfo snapElement = new SnapInfo();
			snapElement.SourceRectangle = sourceRectangle;
			if( allowedSourceLocationsWithElements != SnapLocations.None ){
				snapElement = SnapToElements( selection, sourceRectangle, allowedSourceLocationsWithElements );
			}
			SnapInfo snapLine = new SnapInfo();
			snapLine.SourceRectangle = sourceRectangle;
			if( allowedSourceLocationsWithLines != SnapLocations.None ){
				snapLine = SnapToLines( selection, sourceRectangle, allowedSourceLocationsWithLines );
			}
			result = snapLine;
			// The horizontal axis is allowed to move
			if( ( snapLine.SourceLocations & SnapLocations.Horizontal ) == SnapLocations.None ){
				// Favor left alignment
				if( ( snapElement.SourceLocations & SnapLocations.Left ) != SnapLocations.None
				&& ( allowedSourceLocationsWithElements & SnapLocations.Left ) != SnapLocations.None ){
					result.TargetHorizontalElement = snapElement.TargetHorizontalElement;
					result.TargetHorizontalRectangle = snapElement.TargetHorizontalRectangle;
					result.HorizontalType = SnapType.Element;
					result.TargetLocations |= snapElement.TargetLocations & SnapLocations.Horizontal;
					result.SourceLocations |= SnapLocations.Left;
					// Moves the result by the horizontal distance the element snap found. Only the
					// horizontal target, type and location bits are copied.
					result.SourceRectangle.Offset( snapElement.SourceRectangle.X - sourceRectangle.Left, 0 );
				// Try right alignment if left isn't found
				} else if( ( snapElement.SourceLocations & SnapLocations.Right ) != SnapLocations.None
				&& ( allowedSourceLocationsWithElements & SnapLocations.Right ) != SnapLocations.None ){
					result.TargetHorizontalElement = snapElement.TargetHorizontalElement;
					result.TargetHorizontalRectangle = snapElement.TargetHorizontalRectangle;
					result.HorizontalType = SnapType.Element;
					result.TargetLocations |= snapElement.TargetLocations & SnapLocations.Horizontal;
					result.SourceLocations |= SnapLocations.Right;
					result.SourceRectangle.Offset( snapElement.SourceRectangle.Right - sourceRectangle.Right, 0 );
				}
			}
			// The vertical axis is allowed to move
			if( ( snapLine.SourceLocations & SnapLocations.Vertical ) == SnapLocations.None ){
				// Favor top alignment
				if( ( snapElement.SourceLocations & SnapLocations.Top ) != SnapLocations.None
				&& ( allowedSourceLocationsWithElements & SnapLocations.Top ) != SnapLocations.None ){
					result.TargetVerticalElement = snapElement.TargetVerticalElement;
					result.TargetVerticalRectangle = snapElement.TargetVerticalRectangle;
					result.VerticalType = SnapType.Element;
					result.TargetLocations |= snapElement.TargetLocations & SnapLocations.Vertical;
					result.SourceLocations |= SnapLocations.Top;
					result.SourceRectangle.Offset( 0, snapElement.SourceRectangle.Y - sourceRectangle.Y );
				// Try bottom alignment if top alignment not found
				} else if( ( snapElement.SourceLocations & SnapLocations.Bottom ) != SnapLocations.None
				&& ( allowedSourceLocationsWithElements & SnapLocations.Bottom ) != SnapLocations.None ){
					result.TargetVerticalElement = snapElement.TargetVerticalElement;
					result.TargetVerticalRectangle = snapElement.TargetVerticalRectangle;
					result.VerticalType = SnapType.Element;
					result.TargetLocations |= snapElement.TargetLocations & SnapLocations.Vertical;
					result.SourceLocations |= SnapLocations.Bottom;
					result.SourceRectangle.Offset( 0, snapElement.SourceRectangle.Bottom - sourceRectangle.Bottom );
				}
			}
			// The horizontal axis is allowed to move and has not snapped
			if( ( result.SourceLocations & SnapLocations.Horizontal ) == SnapLocations.None
			&& ( allowedSourceLocationsWithElements & SnapLocations.Left ) != SnapLocations.None ){
				// Rounds the left edge to the nearest multiple of DEFAULT_SNAP. For a step S, an X
				// of 1.4S rounds down to S and an X of 1.5S rounds up to 2S. The target is a
				// zero-width line at that X spanning the source's height.
				int channelLeft = ( sourceRectangle.X + DEFAULT_SNAP / 2 ) / DEFAULT_SNAP * DEFAULT_SNAP;
				int delta = channelLeft - sourceRectangle.X;
				result.HorizontalType = SnapType.Default;
				result.TargetLocations |= SnapLocations.Right;
				result.SourceLocations |= SnapLocations.Left;
				result.TargetHorizontalRectangle = Rectangle.FromLTRB( channelLeft, sourceRectangle.Top, channelLeft, sourceRectangle.Bottom );
				result.SourceRectangle.Offset( delta, 0 );
			}
			// The vertical axis is allowed to move and has not snapped
			if( ( result.SourceLocations & SnapLocations.Vertical ) == SnapLocations.None
			&& ( allowedSourceLocationsWithElements & SnapLocations.Bottom ) != SnapLocations.None ){
				// Rounds the top Y to the nearest multiple in the same way but never below 1. The
				// target is a zero-height line at that Y spanning the source's width.
				int channelBaseline = Math.Max( 1, ( sourceRectangle.Y + DEFAULT_SNAP / 2 ) / DEFAULT_SNAP * DEFAULT_SNAP );
				int delta = channelBaseline - sourceRectangle.Y;
				result.VerticalType = SnapType.Default;
				result.TargetLocations |= SnapLocations.Top;
				result.SourceLocations |= SnapLocations.Bottom;
				result.TargetVerticalRectangle = Rectangle.FromLTRB( sourceRectangle.Left, channelBaseline, sourceRectangle.Right, channelBaseline );
				result.SourceRectangle.Offset( 0, delta );
			}
			return result;
		}
	}
}
