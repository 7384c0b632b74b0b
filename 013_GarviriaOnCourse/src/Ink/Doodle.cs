#define DEBUG

using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using Microsoft.Ink;
using Microsoft.StylusInput;
using Microsoft.StylusInput.PluginData;
using Garviria.OnCourse.Ink.EditOperations;
using Drawing2D = System.Drawing.Drawing2D;

namespace Garviria.OnCourse.Ink
{
    /// <summary>
    /// A writing surface that collects ink from the Tablet
    /// through an RtsOverlay.
    /// </summary>
    [ToolboxBitmap(typeof(Doodle))]
    public class Doodle : Control, ICommandTarget
    {
        #region Trace support
        /// <summary>
        /// Static, so one switch named "Infinotes" is shared by every Doodle; a TraceSwitch takes
        /// its level from the application configuration entry with that name.
        /// </summary>
        internal static TraceSwitch TraceSwitch
            = new TraceSwitch("Infinotes", "Garviria Infinotes");
        #endregion

        public Doodle()
        {
            // InitializeComponent must run first: it creates the components container and the
            // tracking-rectangle and lasso timers that later methods and Dispose rely on.
            InitializeComponent();
            I18N.LocalizeControl(this);

            // The empty selection must exist before the stylus mode is assigned below, because
            // that assignment runs OnStylusStateModeChanged, which reads fSelection.
            fSelection = Selection.CreateSelection();

            // The mouse timer turns pointer movement into at most one OnMouseTimer evaluation per
            // 50 ms tick; OnMouseMove starts it, and MouseTimer_Tick restarts it only while the
            // stylus is down.
            fMouseTimer = new Timer();
            fMouseTimer.Tick += new EventHandler(this.MouseTimer_Tick);
            fMouseTimer.Interval = 50;
            fMousePoint = Point.Empty;
            fLastMousePoint = Point.Empty;

            // The items are kept in fields so ContextMenu_Popup can enable each one from the
            // matching Can* query every time the menu opens.
            fContextMenu = new ContextMenu();
            fContextMenu.MenuItems.AddRange(new MenuItem[] {
                   fCutMenu = new MenuItem(Garviria.OnCourse.Properties.Resources.Cut1,
                         new EventHandler(CutMenu_Click)),
                   fCopyMenu = new MenuItem(Garviria.OnCourse.Properties.Resources.Copy1,
                         new EventHandler(CopyMenu_Click)),
                   fPasteMenu = new MenuItem(Garviria.OnCourse.Properties.Resources.Paste1,
                         new EventHandler(PasteMenu_Click)),
                   fDeleteMenu = new MenuItem(Garviria.OnCourse.Properties.Resources.Delete,
                         new EventHandler(DeleteMenu_Click)),
                   new MenuItem("-"),
                   fUndoMenu = new MenuItem(Garviria.OnCourse.Properties.Resources.Undo1,
                        new EventHandler(UndoMenu_Click)),
                   fRedoMenu = new MenuItem(Garviria.OnCourse.Properties.Resources.Redo1,
                         new EventHandler(RedoMenu_Click)),
                } );
            fContextMenu.Popup += new System.EventHandler(ContextMenu_Popup);
            this.ContextMenu = fContextMenu;


            fBorderStyle = BorderStyle.None;

            // The overlay is bound to this control and owns the Ink object; each of its events
            // goes to a private Overlay_* handler that forwards to a protected virtual On* method,
            // so subclasses can change the behavior.
            fOverlay = new RtsOverlay(this);
            fOverlay.StylusDown += new StylusDownEventHandler(Overlay_StylusDown);
            fOverlay.StylusUp += new StylusUpEventHandler(Overlay_StylusUp);
            fOverlay.StylusButtonDown += new StylusButtonDownEventHandler(Overlay_StylusButtonDown);
            fOverlay.StylusButtonUp += new StylusButtonUpEventHandler(Overlay_StylusButtonUp);
            fOverlay.InAirPackets += new InAirPacketsEventHandler(Overlay_InAirPackets);
            fOverlay.Packets += new PacketsEventHandler(Overlay_Packets);
            fOverlay.CustomStylusDataAdded += new CustomStylusDataAddedEventHandler(Overlay_CustomStylusDataAdded);
            fOverlay.SystemGesture += new SystemGestureEventHandler(Overlay_SystemGesture);
            fOverlay.ApplicationGesture += new ApplicationGestureEventHandler(Overlay_ApplicationGesture);
            fOverlay.Lassoing += new EventHandler(Overlay_Lassoing);
            fOverlay.LassoPoints += new LassoEventHandler(Overlay_LassoPoints);
            fOverlay.Lassoed += new LassoEventHandler(Overlay_Lassoed);
            fOverlay.StrokeAdding += new EventHandler(Overlay_StrokeAdding);
            fOverlay.StrokeAdded += new StrokeEventHandler(Overlay_StrokeAdded);
            fOverlay.StrokeDeleting += new StrokeEventHandler(Overlay_StrokeDeleting);
            fOverlay.StrokeDeleted += new EventHandler(Overlay_StrokeDeleted);
            fOverlay.StrokeSplitting += new StrokeEventHandler(Overlay_StrokeSplitting);
            fOverlay.StrokeSplit += new StrokesEventHandler(Overlay_StrokeSplit);
            fOverlay.Erasing += new EventHandler(Overlay_Erasing);
            fOverlay.EraserRectangles += new EraserEventHandler(Overlay_EraserRectangles);
            fOverlay.Erased += new EraserEventHandler(Overlay_Erased);
            fOverlay.ModeChanging += new EventHandler(Overlay_ModeChanging);
            fOverlay.ModeChanged += new EventHandler(Overlay_ModeChanged);

            // InkIds wraps the overlay's Ink, so it has to be created after the overlay; the Ink
            // property reads the Ink back through it.
            fInkIds = new InkIds(this.fOverlay.Ink);

            // The ModeChanged handler is attached before any mode is assigned, so the assignment
            // below already pushes the pen mode, drawing attributes and eraser settings into the
            // overlay.
            fStylusState = new StylusState();
            fStylusState.ModeChanged += new EventHandler(StylusState_StylusModeChanged);

            // The default stylus mode is a black pen of width 30 in ink units.
            PenMode mode = new PenMode();
            mode.Attributes.Color = Color.Black;
            mode.Attributes.Width = 30;
            fStylusState.StylusMode = mode;

            // Undo and redo are EditBatch instances used as double-ended lists: PushBack and
            // PopBack work at the newest end, and Dequeue drops the oldest undo entry when
            // trimming.
            fUndoBuffer = new EditBatch( this );
            fRedoBuffer = new EditBatch( this );

            fStrokeMap = new Hashtable();

            // Double-buffered user painting with ResizeRedraw; OnPaint fills and draws the whole
            // area itself, so the separate background erase is skipped.
            SetStyle( ControlStyles.AllPaintingInWmPaint, true);
            SetStyle( ControlStyles.DoubleBuffer, true);
            SetStyle( ControlStyles.UserPaint, true);
            SetStyle( ControlStyles.ResizeRedraw, true);
            UpdateStyles();

            // The overlay's pen cursor is shown at first; UpdateCursor replaces it as the pointer
            // moves over the selection and its handles.
            Cursor = fOverlay.Cursor;

            // Registers every gesture in ALL_GESTURES with the overlay; the Scratchout handling in
            // OnOverlayApplicationGesture depends on that gesture being enabled.
            EnableApplicationGesture(Microsoft.Ink.ApplicationGesture.AllGestures);
        }

        public override ISite Site
        {
            get { return base.Site; }
            set
            {
                // DesignMode is only known once a site has been assigned, which is why this check
                // sits in the Site setter rather than in the constructor.
                base.Site = value;
                // Disable the overlay if in design mode.
                if (DesignMode)
                {
                    fOverlay.Enabled = false;
                }
            }
        }

        /// <summary>
        /// The attribute keeps the designer from writing the cursor into form code; at run time it
        /// is set by UpdateCursor, the drag feedback and the context menu.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Cursor Cursor
        {
            get
            {
                return base.Cursor;
            }
            set
            {
                base.Cursor = value;
            }
        }

        protected override void Dispose( bool disposing )
        {
            // The mouse timer is stopped whether or not disposing is true, so no further tick
            // reaches OnMouseTimer; MouseTimer_Tick also checks IsDisposed.
            if (fMouseTimer != null)
            {
                fMouseTimer.Stop();
            }

            if( disposing )
            {
                // components holds the tracking-rectangle and lasso timers created in
                // InitializeComponent.
                if( components != null )
                {
                    components.Dispose();
                }
            }

            // Detaching from the stylus state stops its ModeChanged event from reaching this
            // control, whose handler would otherwise touch the disposed overlay.
            if (fStylusState != null)
            {
                fStylusState.ModeChanged -= new EventHandler(this.StylusState_StylusModeChanged);
                fStylusState = null;
            }
            
            // The overlay is set to null after disposal; RefreshOverlay checks for null because a
            // refresh queued by PaintStrokes through BeginInvoke can still run after this point.
            if( fOverlay != null )
            {
                fOverlay.Dispose();
                fOverlay = null;
            }

            base.Dispose( disposing );
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);

            // Focus changes alter how the selection is drawn: PaintStrokes highlights selected
            // strokes and PaintSelectionBoundingBox picks handle colors from HideSelection and
            // Focused, so the whole surface is repainted.
            Invalidate();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            // Same as OnLostFocus: gaining focus brings back the selection highlight when
            // HideSelection is true.
            Invalidate();
        }

        // Gets the scale factor of the view transform.

        private float Scale()
        {
            // Elements[0] is the M11 entry of the view matrix, its horizontal scale; with no
            // rotation or skew it is the zoom factor that OnMouseTimer hands to PixelMapX and
            // PixelMapY.
            return this.Overlay.ViewTransform.Elements[0];
        }

        // Paints the control.

        protected override void OnPaint(PaintEventArgs e)
        {
            // Painting runs in two transformed passes around base.OnPaint: background, then the
            // Paint event handlers in plain pixel coordinates, then ink and selection. Saving and
            // restoring the graphics state keeps the handlers' coordinate system untouched.
            Drawing2D.GraphicsState gs = e.Graphics.Save();

            Drawing2D.Matrix objectTransform = this.Overlay.ObjectTransform;
            Drawing2D.Matrix viewTransform = this.Overlay.ViewTransform;

            // Ink space is in HIMETRIC units, 2540 per inch, so DpiX / 2540 pixels per ink unit
            // maps ink to device pixels; at 96 dpi one ink unit is about 0.0378 pixel.
            e.Graphics.ScaleTransform(e.Graphics.DpiX/ 2540, e.Graphics.DpiY / 2540); //2540
            // With MatrixOrder.Prepend the last matrix added is applied first, so a point goes
            // through the view transform, then the object transform, then the DPI scale.
            e.Graphics.MultiplyTransform(objectTransform, Drawing2D.MatrixOrder.Prepend);
            e.Graphics.MultiplyTransform(viewTransform, Drawing2D.MatrixOrder.Prepend);
            // The pixel clip rectangle is converted to ink space and handed to both passes as the
            // clip rectangle of their new PaintEventArgs.
            Rectangle rect = this.Overlay.PixelToInkSpace(e.ClipRectangle);

            this.PaintBackground(new PaintEventArgs(e.Graphics, rect));

            e.Graphics.Restore(gs);

            // The Paint event handlers run with the original pixel-space Graphics state, because
            // the transform was restored just before.
            base.OnPaint (e);

            // The same transform is rebuilt for the foreground pass because Restore discarded it.
            gs = e.Graphics.Save();

            e.Graphics.ScaleTransform(e.Graphics.DpiX / 2540, e.Graphics.DpiY / 2540);
            e.Graphics.MultiplyTransform(objectTransform, Drawing2D.MatrixOrder.Prepend);
            e.Graphics.MultiplyTransform(viewTransform, Drawing2D.MatrixOrder.Prepend);

            this.PaintForeground(new PaintEventArgs(e.Graphics, rect));

            e.Graphics.Restore(gs);

            // Painting wiped any tracking outline on screen, so it is drawn again from
            // fLastTrackingRectangle. The next erase, which draws that same rectangle once more,
            // then removes it instead of leaving a stray outline.
            if( !fLastTrackingRectangle.IsEmpty )
            {
                DrawTrackingRectangle( e.Graphics, fLastTrackingRectangle );
            }
        }

        protected virtual void PaintBackground(PaintEventArgs e)
        {
            // Fills the whole clip with BackColor; the Graphics is already in ink space, so
            // ClipBounds is in ink units.
            using (SolidBrush backBrush = new SolidBrush(this.BackColor))
            {
                e.Graphics.FillRectangle(backBrush, e.Graphics.ClipBounds);
            }

            if (this.BackgroundImage != null)
            {
                // The image's bounds are measured in pixels and passed through RectangleMap.P2H,
                // and the image is drawn into the rectangle that returns, under the ink-space
                // transform.
                GraphicsUnit unit = GraphicsUnit.Pixel;
                RectangleF bounds = this.BackgroundImage.GetBounds(ref unit);
                using (Graphics mapGraphics = this.CreateGraphics())
                {
                    RectangleMap m = new RectangleMap(mapGraphics);
                    Rectangle rect = m.P2H(Rectangle.Round(bounds));
                    e.Graphics.DrawImage(this.BackgroundImage, rect);
                }
            }
        }

        /// <summary>
        /// Queued by PaintStrokes through BeginInvoke, so it runs after the current paint returns;
        /// Overlay can be null by then if the control was disposed.
        /// </summary>
        private void RefreshOverlay() { if (Overlay != null) Overlay.Refresh(); }

        /// <summary>
        /// Paints the control.
        /// 
        /// </summary>
        /// <param name="e">
        /// The arguments for the paint.
        /// </param>
        protected virtual void PaintForeground(PaintEventArgs e)
        {
            // Strokes are always painted. The frame and handles are never shown in RubberBandMode,
            // are shown in LassoMode and MouseMode only while the stylus is up, and are always
            // shown in other modes when the selection has a box.
            this.PaintStrokes(e);
            if ((!(this.Overlay.CurrentMode is LassoMode) &&
                  !(this.Overlay.CurrentMode is MouseMode) &&
                  !(this.Overlay.CurrentMode is RubberBandMode)) ||
                (!this.Overlay.IsStylusDown &&
                  !(this.Overlay.CurrentMode is RubberBandMode)))
            {
                // SelectionBoundingBox is the unbuffered box; it is empty when nothing is selected
                // or the selection is not a StrokeSelection.
                if (!this.SelectionBoundingBox.IsEmpty)
                {
                    this.PaintSelectionBoundingBox(e);
                }
            }
        }
        
        /// <summary>
        /// Paints the Canvas's ink collection.
        /// </summary>
        /// <param name="e">
        /// The arguments for the paint.  
        /// </param>
        protected virtual void PaintStrokes(PaintEventArgs e)
        {
            // The renderer gets the overlay's current transforms on every paint, so the strokes
            // follow zoom and scrolling.
            fRenderer.SetObjectTransform(Overlay.ObjectTransform);
            fRenderer.SetViewTransform(Overlay.ViewTransform);

            // Null for a selection that is not a StrokeSelection, in which case all strokes are
            // drawn plainly.
            Strokes strokes = GetSelectionStrokes(this.Selection);
            // Selected strokes are highlighted only when HideSelection is false or the control has
            // focus; otherwise the selection still exists but its strokes paint like all the
            // others.
            if ((!HideSelection || Focused) && 
                (strokes != null) &&
                (strokes.Count > 0))
            {
                // The unselected strokes are drawn first so the highlighted ones land on top of
                // them.
                Strokes all = Ink.Strokes;
                all.Remove(strokes);

                fRenderer.Draw(e.Graphics, all);

                foreach( Stroke stroke in strokes )
                {
                    // Deleted strokes can remain in the selection's collection and are skipped.
                    if( stroke.Deleted ) continue;
                    // Draw a wider copy of the stroke as an outline.
                    DrawingAttributes attrib = stroke.DrawingAttributes.Clone();
                    // Example: a 30-unit pen stroke gets a 130-unit outline in its own color, and
                    // the 30-unit light copy drawn next leaves a 50-unit rim on each side, so the
                    // stroke looks hollow.
                    attrib.Height += 100;
                    attrib.Width += 100;
                    fRenderer.Draw(e.Graphics, stroke, attrib);

                    // Draw the stroke at its own size in a light color over the outline.
                    attrib.Height = stroke.DrawingAttributes.Height;
                    attrib.Width = stroke.DrawingAttributes.Width;
                    // A MaskPen stroke combines its color with what lies below, so a white inner
                    // copy would leave the outline unchanged; light gray keeps the hollow look
                    // visible.
                    if (attrib.RasterOperation == RasterOperation.MaskPen)
                    {
                        attrib.Color = Color.LightGray;
                    }
                    else
                    {
                        attrib.Color = Color.White;
                    }
               
                    fRenderer.Draw(e.Graphics, stroke, attrib);
                }
            }
            else
            {
                fRenderer.Draw(e.Graphics, Ink.Strokes);
            }

            // HACK: Force the overlay off of the lasso.
            BeginInvoke(new VoidDelegate(RefreshOverlay));
        }

        /// <summary>The rectangle between the rectangle's two corners under the matrix: an ink-space box in pixels, say.</summary>
        protected static Rectangle TransformRectangle(Drawing2D.Matrix matrix, Rectangle rectangle)
        {
            Point[] corners = new Point[]{rectangle.Location, new Point(rectangle.Right, rectangle.Bottom)};
            matrix.TransformPoints(corners);
            return Rectangle.FromLTRB(corners[0].X, corners[0].Y, corners[1].X, corners[1].Y);
        }

        /// <summary>
        /// Paints the sizing handles around the selection.
        /// </summary>
        /// <param name="e">
        /// The arguments for the paint.  
        /// </param>
        protected virtual void PaintSelectionBoundingBox(PaintEventArgs e)
        {
            // fSelectionBoundingBox is the display box, already inflated by SELECTION_BUFFER, so
            // the frame sits clear of the strokes.
            Rectangle rect = fSelectionBoundingBox;
            // The frame is drawn in pixel space: its two corners are transformed by the current
            // ink-to-pixel matrix and the Graphics is reset to identity, so ControlPaint draws a
            // one-pixel dotted line instead of a scaled one. The saved matrix is put back for the
            // handles.
            Drawing2D.Matrix save = e.Graphics.Transform;
            e.Graphics.ResetTransform();
            ControlPaint.DrawFocusRectangle(e.Graphics, TransformRectangle(save, rect));
            e.Graphics.Transform = save;
            save.Dispose();

            // Each handle is a rounded square in ink space, built from four straight edges joined
            // by four 90-degree arcs.
            foreach (HandleRectangle handle in fSizingRectangles)
            {
                Drawing2D.GraphicsPath path = new Drawing2D.GraphicsPath();
                Rectangle r = handle.fRectangle;
                // Math.Max(1, 40) is always 40, so the corners have radius 40 and each arc a
                // bounding square of 80 ink units; on a 200-unit corner handle the straight edges
                // run between those arcs.
                int w = Math.Max(1, 40);
                path.AddLine(r.X + w, r.Y, r.X + r.Width - w*2, r.Y);
                path.AddArc(r.X + r.Width - w*2, r.Y, w*2, w*2, 270, 90);
                path.AddLine(r.X + r.Width, r.Y + w, r.X + r.Width, r.Y + r.Height - w*2);
                path.AddArc(r.X + r.Width - w*2, r.Y + r.Height - w*2, w*2, w*2, 0, 90);
                path.AddLine(r.X + r.Width - w*2, r.Y + r.Height, r.X + w, r.Y + r.Height);
                path.AddArc(r.X, r.Y + r.Height - w*2, w*2, w*2, 90, 90);
                path.AddLine(r.X, r.Y + r.Height - w*2, r.X, r.Y + w);
                path.AddArc(r.X, r.Y, w*2, w*2, 180, 90);
                path.CloseFigure();

                Color colorLeft, colorRight;
                // When HideSelection is true and the control is unfocused, the handles use the
                // inactive border colors, otherwise the caption colors. The fill runs diagonally
                // from white to that color.
                if (HideSelection && !Focused)
                {
                    colorLeft = Color.FromKnownColor(KnownColor.InactiveBorder);
                    colorRight = Color.FromKnownColor(KnownColor.ActiveBorder);
                }
                else
                {
                    colorLeft = Color.FromKnownColor(KnownColor.InactiveCaption);
                    colorRight = Color.FromKnownColor(KnownColor.ActiveCaption);
                }
                Brush brush = new Drawing2D.LinearGradientBrush(r, Color.White, colorLeft, Drawing2D.LinearGradientMode.ForwardDiagonal);
                e.Graphics.FillPath(brush, path);
                using (Pen pen = new Pen(colorRight))
                {
                    e.Graphics.DrawPath(pen, path);
                }
                brush.Dispose();
                path.Dispose();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            // Stopping the timer ends hover polling once the pointer leaves; OnMouseMove starts it
            // again on the next movement.
            if (fMouseTimer.Enabled)
            {
                fMouseTimer.Stop();
            }

            base.OnMouseLeave(e);
        }
        
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Only the latest position is kept; OnMouseTimer reads it on the next tick, so a burst
            // of moves within 50 ms collapses into one evaluation.
            fMousePoint = new Point(e.X, e.Y);
            if (!fMouseTimer.Enabled)
            {
                fMouseTimer.Start();
            }

            base.OnMouseMove(e);
        }

        protected virtual void UpdateCursor( int x, int y )
        {
            // The cursor follows the tracking state: an active move or resize keeps its cursor
            // wherever the pointer is, and only when idle is the pointer hit-tested against the
            // selection.
            switch (fTrackingState)
            {
                case TrackingState.Moving:
                    this.Cursor = Cursors.SizeAll;
                    break;
                case TrackingState.Sizing:
                    switch (fTrackingHit)
                    {
                        case SelectionHitResult.North:
                        case SelectionHitResult.South:
                            this.Cursor = Cursors.SizeNS;
                            break;
                        case SelectionHitResult.East:
                        case SelectionHitResult.West:
                            this.Cursor = Cursors.SizeWE;
                            break;
                        case SelectionHitResult.NorthEast:
                        case SelectionHitResult.SouthWest:
                            this.Cursor = Cursors.SizeNESW;
                            break;
                        case SelectionHitResult.NorthWest:
                        case SelectionHitResult.SouthEast:
                            this.Cursor = Cursors.SizeNWSE;
                            break;
                        default:
                            if (this.Overlay.Activated)
                            {
                                this.Cursor = this.Overlay.Cursor;
                            }
                            else
                            {
                                this.Cursor = Cursors.Arrow;
                            }
                            break;
                    }
                    break;
                case TrackingState.Dragging:
                    // During a drag, OnGiveFeedback or the default drag cursors set
                    // Cursor.Current, and it is copied so this control shows the same cursor.
                    this.Cursor = Cursor.Current;
                    break;
                case TrackingState.None:
                    // HitTestSelection takes client pixel coordinates and tests the handles before
                    // the selection body.
                    switch (this.HitTestSelection(x, y))
                    {
                        case SelectionHitResult.Selection:
                            this.Cursor = Cursors.SizeAll;
                            break;
                        case SelectionHitResult.North:
                        case SelectionHitResult.South:
                            this.Cursor = Cursors.SizeNS;
                            break;
                        case SelectionHitResult.East:
                        case SelectionHitResult.West:
                            this.Cursor = Cursors.SizeWE;
                            break;
                        case SelectionHitResult.NorthEast:
                        case SelectionHitResult.SouthWest:
                            this.Cursor = Cursors.SizeNESW;
                            break;
                        case SelectionHitResult.NorthWest:
                        case SelectionHitResult.SouthEast:
                            this.Cursor = Cursors.SizeNWSE;
                            break;
                        // Off the selection the pen cursor is shown if the overlay is collecting
                        // ink, otherwise an arrow.
                        default:
                            if (this.Overlay.Activated)
                            {
                                this.Cursor = this.Overlay.Cursor;
                            }
                            else
                            {
                                this.Cursor = Cursors.Arrow;
                            }
                            break;
                    }
                    break;
                default:
                    if (this.Overlay.Activated)
                    {
                        this.Cursor = this.Overlay.Cursor;
                    }
                    else
                    {
                        this.Cursor = Cursors.Arrow;
                    }
                    break;
            }
        }

        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            base.OnDragEnter (drgevent);
            // The effect starts as None, so data that the Ink cannot paste is refused.
            drgevent.Effect = DragDropEffects.None;
            if (CanPaste(drgevent.Data))
            {
                // In keyboard move mode there is no pen-down point, so the tracking origin is the
                // mode's MovePoint.
                if (this.Overlay.CurrentMode is KeyboardMoveMode)
                {
                    fTrackingPoint = (this.Overlay.CurrentMode as KeyboardMoveMode).MovePoint;
                }
                // A drag started by this control (fDragging) that allows Move becomes a move: the
                // tracking rectangle is the selection box shifted by the pointer's offset from
                // fTrackingPoint, the ink point where the stylus went down. Any other pastable
                // data is offered as a copy.
                if (fDragging && 
                    (drgevent.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
                {
                    // Drag coordinates arrive in screen pixels and go through client pixels to ink
                    // space, so they compare with fTrackingPoint.
                    Point pa = new Point( drgevent.X, drgevent.Y );
                    pa = this.PointToClient(pa);
                    pa = Overlay.PixelToInkSpace(pa);
                    fTrackingRectangle = fSelectionBoundingBoxNoBuffer;
                    // Example: a box at (1000, 1000), pen down at (1200, 1100) and the pointer now
                    // at (1700, 1400) give an offset of (500, 300) and a rectangle at (1500,
                    // 1300).
                    fTrackingRectangle.Offset(pa.X - fTrackingPoint.X, pa.Y - fTrackingPoint.Y);
                    // Draws the first outline now and starts the 25 ms timer that redraws it
                    // whenever fTrackingRectangle changes.
                    StartDrawingTrackingRectangle();
                    drgevent.Effect = DragDropEffects.Move;
                }
                else if ((drgevent.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
                {
                    drgevent.Effect = DragDropEffects.Copy;
                }
            }
        }

        protected override void OnDragOver(DragEventArgs drgevent)
        {
            base.OnDragOver (drgevent);
            // Same rules as OnDragEnter; here only fTrackingRectangle is updated, and the running
            // tracking timer draws it.
            drgevent.Effect = DragDropEffects.None;
            if (CanPaste(drgevent.Data))
            {
                if (fDragging && 
                    (drgevent.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
                {
                    Point pa = new Point( drgevent.X, drgevent.Y );
                    pa = this.PointToClient(pa);
                    pa = Overlay.PixelToInkSpace(pa);
                    fTrackingRectangle = fSelectionBoundingBoxNoBuffer;
                    fTrackingRectangle.Offset(pa.X - fTrackingPoint.X, pa.Y - fTrackingPoint.Y);
                    drgevent.Effect = DragDropEffects.Move;
                }
                else if ((drgevent.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
                {
                    drgevent.Effect = DragDropEffects.Copy;
                }
            }
        }

        protected override void OnDragLeave(EventArgs e)
        {
            // Erases the outline when the pointer leaves the control during a drag.
            StopDrawingTrackingRectangle();
            base.OnDragLeave (e);
        }

        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            base.OnDragDrop (drgevent);
            if (CanPaste(drgevent.Data))
            {
                // A move commits by mapping the unbuffered selection box onto the tracking
                // rectangle, which has the same size, so MoveStrokes only translates the strokes.
                if (fDragging && 
                    (drgevent.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
                {
                    StopDrawingTrackingRectangle();
                    drgevent.Effect = DragDropEffects.Move;
                    Rectangle oldRectangle = fSelectionBoundingBoxNoBuffer;
                    Rectangle newRectangle = fTrackingRectangle;
                    MoveSelection(oldRectangle, newRectangle);
                }
                else if ((drgevent.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
                {
                    // A copy drop clears the current selection first, then pastes at the drop
                    // point in client pixels; Paste converts that point to ink space.
                    if (!this.Selection.IsEmpty)
                    {
                        SelectNone();
                    }
                    drgevent.Effect = DragDropEffects.Copy;
                    Point pc = PointToClient(new Point( drgevent.X, drgevent.Y ));
                    Paste(drgevent.Data, pc.X, pc.Y);
                }
            }
            else 
            {  
                drgevent.Effect = DragDropEffects.None;
            }
        }

        protected override void OnGiveFeedback(GiveFeedbackEventArgs gfbevent)
        {
            base.OnGiveFeedback (gfbevent);
            // While the selection is being moved, the SizeAll cursor replaces the default drag
            // cursors.
            if (gfbevent.Effect == DragDropEffects.Move)
            {
                gfbevent.UseDefaultCursors = false;
                this.Cursor = Cursors.SizeAll; // always show SizeAll when moving selection.
            }
            else
            {
                gfbevent.UseDefaultCursors = true;
            }
        }

        protected override void OnQueryContinueDrag(QueryContinueDragEventArgs qcdevent)
        {
            base.OnQueryContinueDrag(qcdevent);
            // The drag ends by stylus state, not mouse buttons: Escape cancels, a stylus still in
            // contact continues, anything else drops. fStylusDown is cleared in Overlay_StylusUp.
            qcdevent.Action = qcdevent.EscapePressed  ? DragAction.Cancel : 
                               this.fStylusDown ? DragAction.Continue :
                               DragAction.Drop;
        }

        /// <summary>
        /// Overrides <see cref="Control.CreateParams"/>.
        /// </summary>
        protected override CreateParams CreateParams
        {
            [System.Security.Permissions.SecurityPermission(
                 System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode=true),
            System.Security.Permissions.SecurityPermission(
                 System.Security.Permissions.SecurityAction.InheritanceDemand, UnmanagedCode=true)]
            get
            {
                // Border bits are added to the window style; the BorderStyle setter calls
                // UpdateStyles, which reads this property again so the change applies to the
                // existing window.
                CreateParams cp = base.CreateParams;

                switch( fBorderStyle )
                {
                    case BorderStyle.FixedSingle:
                        // WS_BORDER gives a thin line border and WS_EX_CLIENTEDGE the sunken 3D
                        // edge; BorderStyle.None adds neither.
                        cp.Style |= WS_BORDER;
                        break;
                    case BorderStyle.Fixed3D:
                        cp.ExStyle |= WS_EX_CLIENTEDGE;
                        break;
                }

                return cp;
            }
        }

        /// <summary>
        /// Overloads <see cref="Control.IsInputKey"/>.
        /// </summary>
        /// <param name="keyData"></param>
        /// <returns></returns>
        protected override bool IsInputKey(Keys keyData)
        {
            // Arrow keys are claimed as input keys only while something is selected, so they reach
            // OnKeyDown to move the selection; with no selection they keep their default meaning,
            // such as focus navigation.
            if (!this.Selection.IsEmpty)
            {
                switch( keyData )
                {
                    case Keys.Left:
                    case Keys.Up:
                    case Keys.Right:
                    case Keys.Down:
                        return true;
                }
            }

            return base.IsInputKey (keyData);
        }

        /// <summary>
        /// Overload.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown (e);

            // base.OnKeyDown has already run the KeyDown subscribers, and a Handled flag set by
            // any of them suppresses all built-in key handling.
            if( e.Handled )
            {
                // do not do anything
            }
            else
            {
                // Ctrl plus an arrow with a selection starts a keyboard move. If SelectionDragging
                // allows it, a KeyboardMoveMode holding the selection's data replaces the overlay
                // mode and a synthetic DragEnter draws the first outline; the same key then falls
                // into the move branch below and shifts it once.
                if (e.Control && 
                    (e.KeyCode == Keys.Left ||
                     e.KeyCode == Keys.Right ||
                     e.KeyCode == Keys.Down ||
                     e.KeyCode == Keys.Up) &&
                    !(this.Overlay.CurrentMode is KeyboardMoveMode) &&
                    !this.Selection.IsEmpty)
                {
                    // OnSelectionDragging sets fDragging unless a subscriber cancels, and that
                    // flag is what makes OnDragEnter treat this as a move.
                    CancelEventArgs args = new CancelEventArgs();
                    OnSelectionDragging(args);
                    if (!args.Cancel)
                    {
                        IDataObject data = GetDataObject();
                        // SelectionBoundingBox is the unbuffered box, so MovePoint starts at its
                        // top-left corner in ink units.
                        Point point = this.SelectionBoundingBox.Location;
                        KeyboardMoveMode mode = new KeyboardMoveMode(point, data);

                        Overlay.CurrentMode = mode;

                        /* This makes sure that the first press
                         * will move the selection to the current point, then
                         * move it from there.
                         */
                        fTrackingPoint = mode.MovePoint;

                        // The synthetic drag events expect screen pixels like real ones, so the
                        // ink point is converted to client pixels and then to screen.
                        Point screenPoint =
                            PointToScreen(InkSpaceToPixel(mode.MovePoint));

                        // Key state 8 is the Ctrl bit of DragEventArgs.KeyState, matching the held
                        // Ctrl key; both the allowed and the current effect are Move.
                        DragEventArgs temp
                            = new DragEventArgs(
                                mode.Data,   // data
                                8, // key state
                                screenPoint.X, // x
                                screenPoint.Y, // y
                                DragDropEffects.Move, // allowed
                                DragDropEffects.Move);// current);

                        this.OnDragEnter(temp);
                    }
                }

                // While keyboard move mode is active, each arrow moves MovePoint by MOVE_DISTANCE
                // ink units and a synthetic DragOver recomputes the tracking rectangle; nothing is
                // committed until Ctrl is released in OnKeyUp. Any other key leaves the point as
                // it is but is still marked handled.
                if (this.Overlay.CurrentMode is KeyboardMoveMode)
                {
                    KeyboardMoveMode mode = this.Overlay.CurrentMode as KeyboardMoveMode;
                    int distance = MOVE_DISTANCE;
                    switch( e.KeyCode )
                    {
                        case Keys.Left:
                            mode.X -= distance;
                            break;
                        case Keys.Right:
                            mode.X += distance;
                            break;
                        case Keys.Up:
                            mode.Y -= distance;
                            break;
                        case Keys.Down:
                            mode.Y += distance;
                            break;
                    }

                    Point screenPoint =
                        this.PointToScreen(InkSpaceToPixel(mode.MovePoint));

                    DragEventArgs temp
                        = new DragEventArgs(
                              mode.Data,   // data
                              8, // key state
                              screenPoint.X, // x
                              screenPoint.Y, // y
                              DragDropEffects.Move, // allowed
                              DragDropEffects.Move); // current
                    this.OnDragOver(temp);
                    e.Handled = true;
                }
                else
                {
                    // Outside keyboard move mode, keys are matched on the full KeyData, so
                    // modifier combinations select different commands.
                    switch(e.KeyData)
                    {
                        // Backspace and Delete remove the selection as one undo step.
                        case Keys.Back:
                        case Keys.Delete:
                            if (CanDelete()) Delete();
                            break;
                        case Keys.Control|Keys.A:
                            SelectAll();
                            break;
                        // Escape first leaves a temporary stylus mode, restoring the last
                        // permanent one and refreshing the cursor at the pointer, then clears any
                        // selection.
                        case Keys.Escape:
                            if (fStylusState.StylusMode.Temporary)
                            {
                                fStylusState.RestoreLastPermanentMode();
                                Point p = this.PointToClient(Cursor.Position);
                                this.UpdateCursor( p.X, p.Y );
                            }
                            if (!this.Selection.IsEmpty)
                            {
                                SelectNone();
                            }
                            break;
                        // Plain arrows and Tab nudge the selection by MOVE_DISTANCE ink units,
                        // each press a separate MoveStrokes undo step. Example: Right on a box at
                        // X 2000 moves it to X 2952.
                        case Keys.Tab:
                        case Keys.Right:
                            if (!this.Selection.IsEmpty)
                            {
                                Rectangle oldRectangle = fSelectionBoundingBoxNoBuffer;
                                Rectangle newRectangle = oldRectangle;
                                newRectangle.Offset(MOVE_DISTANCE, 0);
                                MoveSelection(oldRectangle, newRectangle);
                            }
                            break;
                        // Left and Shift+Tab nudge left; the Up and Down cases below nudge
                        // vertically, with negative Y going up.
                        case Keys.Left:
                        case Keys.Shift | Keys.Tab:
                            if (!this.Selection.IsEmpty)
                            {
                                Rectangle oldRectangle = fSelectionBoundingBoxNoBuffer;
                                Rectangle newRectangle = oldRectangle;
                                newRectangle.Offset(-MOVE_DISTANCE, 0);
                                MoveSelection(oldRectangle, newRectangle);
                            }
                            break;
                        case Keys.Up:
                            if (!this.Selection.IsEmpty)
                            {
                                Rectangle oldRectangle = fSelectionBoundingBoxNoBuffer;
                                Rectangle newRectangle = oldRectangle;
                                newRectangle.Offset(0, -MOVE_DISTANCE);
                                MoveSelection(oldRectangle, newRectangle);
                            }
                            break;
                        case Keys.Down:
                            if (!this.Selection.IsEmpty)
                            {
                                Rectangle oldRectangle = fSelectionBoundingBoxNoBuffer;
                                Rectangle newRectangle = oldRectangle;
                                newRectangle.Offset(0, MOVE_DISTANCE);
                                MoveSelection(oldRectangle, newRectangle);
                            }
                            break;
                        // Besides the Ctrl letter shortcuts, Shift+Delete, Ctrl+Insert and
                        // Shift+Insert cut, copy and paste, Alt+Backspace undoes and
                        // Alt+Shift+Backspace redoes.
                        case Keys.Control|Keys.X:
                        case Keys.Delete | Keys.Shift:
                            if (CanCut()) Cut();
                            break;
                        case Keys.Control|Keys.C:
                        case Keys.Insert | Keys.Control:
                            if (CanCopy()) Copy();
                            break;
                        case Keys.Control|Keys.V:
                        case Keys.Insert | Keys.Shift:
                            if (CanPaste()) Paste();
                            break;
                        case Keys.Control|Keys.Z:
                        case Keys.Back | Keys.Alt:
                            if (CanUndo()) Undo();
                            break;
                        case Keys.Control|Keys.Y:
                        case Keys.Back | Keys.Alt | Keys.Shift:
                            if (CanRedo()) Redo();
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Releasing Ctrl ends a keyboard move. A synthetic DragDrop at the final MovePoint
            // commits it as one MoveStrokes edit, the overlay returns to its stylus mode, the
            // tracking point is reset and SelectionDragged clears fDragging.
            if (e.KeyData == Keys.ControlKey)
            {
                if (this.Overlay.CurrentMode is KeyboardMoveMode)
                {
                    KeyboardMoveMode mode = this.Overlay.CurrentMode as KeyboardMoveMode;

                    Point screenPoint =
                        this.PointToScreen(InkSpaceToPixel(mode.MovePoint));

                    DragEventArgs temp
                        = new DragEventArgs(
                              mode.Data,   // data
                              8, // key state
                              screenPoint.X, // x
                              screenPoint.Y, // y
                              DragDropEffects.Move, // allowed
                              DragDropEffects.Move); // current
                    // OnDragDrop needs fDragging still true to take the move branch, so
                    // OnSelectionDragged is raised only after it.
                    this.OnDragDrop(temp);

                    this.Overlay.CurrentMode = this.Overlay.StylusMode;
                    fTrackingPoint = new Point(0, 0);
                    OnSelectionDragged(EventArgs.Empty);
                }
            }
            base.OnKeyUp (e);
        }

        #region Component Designer generated code

        /// <summary>
        /// Both timers tick every 25 ms; AllowDrop lets the control receive its own drags and ink
        /// dragged from elsewhere.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.fTrackingRectangleTimer = new System.Windows.Forms.Timer(this.components);
            this.fLassoSelectionTimer = new System.Windows.Forms.Timer(this.components);
            // 
            // fTrackingRectangleTimer
            // 
            this.fTrackingRectangleTimer.Interval = 25;
            this.fTrackingRectangleTimer.Tick += new System.EventHandler(this.TrackingRectangleTimer_Tick);
            // 
            // fLassoSelectionTimer
            // 
            this.fLassoSelectionTimer.Interval = 25;
            this.fLassoSelectionTimer.Tick += new System.EventHandler(this.LassoSelectionTimer_Tick);
            // 
            // Doodle
            // 
            this.AllowDrop = true;
            this.BackColor = System.Drawing.Color.White;
            this.Size = new System.Drawing.Size(368, 344);

        }
        #endregion

        /// <summary>
        /// Gets or sets the current <see cref="InkIds"/>
        /// object.
        /// </summary>
        /// <remarks>
        /// An InkIds object creates and tracks
        /// application-defined properties that
        /// are associated with ink <see cref="Stroke"/>
        /// objects in a <see cref="Microsoft.Ink.Ink"/>
        /// object.
        /// </remarks>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        protected internal virtual InkIds InkIds
        {
            get { return fInkIds; }
            set
            {
                // Swaps the overlay's Ink for the one this InkIds wraps; unlike the Ink setter, it
                // keeps the undo history and the current selection.
                this.fOverlay.Ink = value.Ink;
                this.fInkIds = value;
            }
        }
        /// <summary>
        /// Gets or sets the current <see cref="Ink"/> object.
        /// </summary>
        /// <remarks>
        /// Use the current ink object to access
        /// strokes and the ink data.
        /// </remarks>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public virtual Microsoft.Ink.Ink Ink
        {
            // Reads through fInkIds, which always wraps the overlay's current Ink after either
            // setter runs.
            get { return fInkIds.Ink; }
            set
            {
                // Replacing the ink starts over: the InkIds is rebuilt for the new Ink, and the
                // undo/redo history and dirty count are cleared, since their edits refer to
                // strokes of the previous Ink.
                this.fOverlay.Ink = value;
                fInkIds = new InkIds(this.fOverlay.Ink);

                // Clear the undo/redo buffer.
                ClearUndoRedoBuffer();

                // Create a new selection of no strokes.
                fSelection = Selection.CreateSelection();

                // The selection was assigned to the field directly, so no SelectionChanging or
                // SelectionChanged event is raised for this reset.
                Invalidate();
            }
        }
        
        /// <summary>
        /// Gets or sets the <see cref="Renderer"/> that is
        /// used to paint the ink.
        /// </summary>
        /// <remarks>
        /// The initial value is a default renderer.
        /// </remarks>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public virtual Microsoft.Ink.Renderer Renderer
        {
            get { return fRenderer; }
            // PaintStrokes sets the renderer's transforms on every paint, so a replacement
            // renderer needs no setup.
            set { fRenderer = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="StylusState"/>
        /// object, which defines the default stylus mode.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public virtual StylusState StylusState
        {
            get { return fStylusState; }
            set
            {
                // The old state's ModeChanged handler is detached before switching, and
                // OnStylusStateModeChanged applies the new state's mode, attributes and eraser
                // settings at once.
                if (fStylusState != null)
                {
                    fStylusState.ModeChanged -= new EventHandler(this.StylusState_StylusModeChanged);
                }
                fStylusState = value;
                fStylusState.ModeChanged += new EventHandler(this.StylusState_StylusModeChanged);
                this.OnStylusStateModeChanged();
            }
        }

        /// <summary>
        /// String form of the ink for data binding, hidden from the designer and from editor
        /// browsing.
        /// </summary>
        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string InkData
        {
            get
            {
                // Get the ink data as a UTF8 encoded string.
                byte[] data = this.Ink.Save(PersistenceFormat.Base64InkSerializedFormat);

                // Every byte of the saved Base64 buffer except the last is decoded as UTF-8 into
                // the string.
                return Encoding.UTF8.GetString(data, 0, data.Length-1);
            }
            set
            {
                // A string that fails to load gives a fresh empty Ink instead of an exception;
                // either way the assignment goes through the Ink setter, clearing undo history and
                // the selection.
                Microsoft.Ink.Ink ink = new Microsoft.Ink.Ink();
                try
                {
                    ink.Load(Encoding.UTF8.GetBytes(value));
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                    ink = new Microsoft.Ink.Ink();
                }
                Ink = ink;
            }
        }

        /// <summary>
        /// Gets and sets the current installed stylus mode.
        /// </summary>
        /// <remarks>
        /// A stylus mode defines how stylus data is interpreted.
        /// Common modes include writing and erasing.
        /// </remarks>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public virtual StylusMode StylusMode
        {
            get { return this.Overlay.StylusMode; }
            set
            {
               // The mode is set on the overlay and then copied into the stylus state, whose
               // ModeChanged event runs OnStylusStateModeChanged and applies the mode, drawing
               // attributes and eraser settings to the overlay again.
               this.Overlay.StylusMode = value;
               fStylusState.StylusMode = this.Overlay.StylusMode;
            }
        }

        /// <summary>
        /// Gets and sets the ink strokes that are currently
        /// selected.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public virtual Selection Selection
        {
            get { return fSelection; }
            set
            {
                // Fire a SelectionChanging event.
                SelectionEventArgs eventArgs = new SelectionEventArgs(value);
                // SelectionChanging subscribers may swap the proposed selection by replacing
                // eventArgs.Selection; the value actually stored is whatever they leave there.
                this.OnSelectionChanging(eventArgs);
                Selection selection = eventArgs.Selection;

                // Update the selection.
                eventArgs = new SelectionEventArgs(fSelection);
                // eventArgs was rebuilt from the previous selection, so SelectionChanged
                // subscribers receive the old value, not the new one.
                Rectangle oldRectangle = fSelectionBoundingBox;
                if (!oldRectangle.IsEmpty)
                {
                    // The display box is already buffered; inflating it by another 128 covers the
                    // corner handles, which reach HANDLE_SIZE / 2 = 100 units past it, so the old
                    // frame and handles are fully repainted away.
                    oldRectangle.Inflate(SELECTION_BUFFER, SELECTION_BUFFER);
                    this.Overlay.Invalidate(oldRectangle);
                }
                fSelection = selection;

                // Recomputes both boxes and the handle rectangles that painting and hit testing
                // use.
                UpdateSelectionBoundingBox();

                // A non-empty selection in a writing mode turns the overlay off while the stylus
                // is up, so pen contact over the selection moves or resizes it instead of inking;
                // fDeactivatedBySelection records that the selection caused it. Clearing the
                // selection turns the overlay back on only when that flag is set, leaving a
                // hover-caused deactivation alone.
                if (!fSelection.IsEmpty && 
                     (this.Overlay.StylusMode is WritingInstrumentMode) && 
                    !this.Overlay.IsStylusDown)
                {
                    if (this.Overlay.Activated)
                    {
                        fDeactivatedBySelection = true;
                        this.Overlay.Activated = false;
                    }
                }
                else if (fSelection.IsEmpty)
                {
                    if (!this.Overlay.Activated &&
                        fDeactivatedBySelection &&
                        !this.Overlay.IsStylusDown )
                    {
                        this.Overlay.Activated = true;
                    }
                }

                // Fire a SelectionChanged event.
                OnSelectionChanged(eventArgs);

                // Repaint the selection.
                oldRectangle = fSelectionBoundingBox;
                // The new selection's frame and handles are invalidated with the same extra
                // margin.
                if (!oldRectangle.IsEmpty)
                {
                    oldRectangle.Inflate(SELECTION_BUFFER, SELECTION_BUFFER);
                    this.Overlay.Invalidate(oldRectangle);
                }
            }
        }

        /// <summary>
        /// Gets whether or not any ink strokes are selected.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public virtual bool HasSelection { get { return !this.Selection.IsEmpty; } }

        /// <summary>
        /// Gets or sets whether or not the current selection should
        /// appear selected when the component does not have
        /// focus.
        /// </summary>
        /// <remarks>
        /// Sets whether the current selection remains highlighted
        /// when the control is loses focus. The default is 
        /// <b>true</b>.
        /// </remarks>
        [Category("Focus")]
        [Description("Sets whether the current selection remains highlighted when the control loses focus.")]
        [DefaultValue(true)]
        public bool HideSelection
        {
            get { return fHideSelection; }
            set
            {
                fHideSelection = value;
                // The flag only changes how an unfocused control looks, so a repaint is needed
                // only then.
                if( !this.Focused ) this.Invalidate();
            }
        }

        /// <summary>
        /// Gets a bounding box around the currently selected ink.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Rectangle SelectionBoundingBox
        {
            get { return fSelectionBoundingBoxNoBuffer; }
        }

        /// <summary>
        /// Gets a bounding box around the currently selected ink plus
        /// a buffer for display purposes.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        protected Rectangle SelectionDisplayBoundingBox
        {
            get { return fSelectionBoundingBox; }
        }
        
        /// <summary>
        /// Gets and sets whether or not the Doodle has been modified.
        /// </summary>
        /// <remarks>
        /// The  <see cref="Modified"/> property returns <c>false</c> if
        /// the change count is 0, and <c>true</c> otherwise.  If you set
        /// this property's value to <c>false</c>, the change count 
        /// is set to zero.  If you set it to <c>true</c>, the change 
        /// count is set to one more than the undo buffer size.
        /// </remarks>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public virtual bool Modified
        {
            // fDirty counts edits since the last save point: PushEdit, EndEditBatch and Redo add
            // one, Undo and PopEdit subtract one.
            get { return fDirty != 0; }
            set 
            { 
                if( value == true )
                {
                    // Setting true puts the count one above the number of undo steps, so undoing
                    // everything still leaves it non-zero. Example: 3 undo entries give fDirty 4,
                    // and three Undo calls leave 1.
                    fDirty = fUndoBuffer.Count + 1;
                }
                else
                {
                    fDirty = 0;
                }
            }
        }

        /// <summary>
        /// Gets/sets the border style for the control.
        /// </summary>
        [Category("Appearance")]
        [Description("The border style for the control")]
        [DefaultValue(BorderStyle.None)]
        public BorderStyle BorderStyle
        {
            get
            {
                return fBorderStyle;
            }
            set
            {
                // Changing the style runs CreateParams again through UpdateStyles, so the window
                // border changes in place.
                if (value != fBorderStyle)
                {
                    fBorderStyle = value;
                    UpdateStyles();
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets the reference to the RTS overlay.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public RtsOverlay Overlay
        {
            get { return fOverlay; }
        }

        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        [Browsable( false )]
        protected Rectangle TrackingRectangle
        {
            get { return fTrackingRectangle; }
            set { fTrackingRectangle = value; }
        }

        public virtual void EnsureSelectionVisible()
        {
        }

        /// <summary>
        /// Removes all selected strokes from the selection.
        /// </summary>
        public virtual void SelectNone()
        {
            this.Selection = Selection.CreateSelection();
        }
        
        /// <summary>
        /// Selects all ink strokes on the Doodle, clearing any existing
        /// selection.
        /// </summary>
        public virtual void SelectAll()
        {
            // An empty ink gives a plain empty Selection instead of a StrokeSelection with no
            // strokes.
            if (this.Ink.Strokes.Count>0)
            {
                this.Selection = StrokeSelection.CreateSelection(this.InkIds, this.Ink.Strokes);
            }
            else
            {
                this.Selection = Selection.CreateSelection();
            }
        }
        
        /// <summary>
        /// Selects the given ink strokes.
        /// </summary>
        public virtual void SelectStrokes(Strokes strokes)
        {
            // Goes through the Selection setter, so events fire and the handles and overlay
            // activation are updated.
            this.Selection = StrokeSelection.CreateSelection(this.InkIds, strokes);
        }
        
        /// <summary>
        /// Clears the undo/redo buffer.
        /// </summary>
        protected void ClearUndoRedoBuffer()
        {
            // Clears both histories, forgets any open batch together with its nesting depth, and
            // marks the control unmodified.
            fUndoBuffer.Clear();
            fRedoBuffer.Clear();
            fBatchCmd = null;
            fBatch = 0;
            fDirty = 0;
            fUndoSize = 0;
        }

        /// <summary>
        /// Strongly typed synonym for <see cref="StrokeSelection.GetStrokes"/>.
        /// </summary>
        /// <remarks>
        /// This method is virtual and is deferred to in edit operations. It 
        /// should (or can) be overridden in case the stroke selection is not
        /// an instance of StrokeSelection.
        /// </remarks>
        /// <param name="selection"></param>
        /// <returns></returns>
        protected virtual Strokes GetSelectionStrokes( Selection selection )
        {
            // Only a StrokeSelection carries strokes; other selection types give null, which
            // PaintStrokes, Format and GetCommandStatus treat as nothing selected.
            if( selection is StrokeSelection )
            {
                return (selection as StrokeSelection).GetStrokes();
            }

            return null;
        }

        internal Strokes InternalGetSelectionStrokes( Selection selection )
        {
            // The Internal* wrappers let the edit operation classes in this assembly reach the
            // protected virtual members, so subclass overrides still apply to them.
            return this.GetSelectionStrokes( selection );
        }

        /// <summary>
        /// Gets the bounding box of the selection.
        /// </summary>
        /// <param name="selection"></param>
        /// <returns></returns>
        protected virtual Rectangle GetSelectionBoundingBox( Selection selection )
        {
            // A non-stroke selection has an empty box, which means no frame, no handles and no hit
            // area.
            if( selection is StrokeSelection )
            {
                return (selection as StrokeSelection).GetBoundingBox();
            }

            return Rectangle.Empty;
        }

        internal Rectangle InternalGetSelectionBoundingBox( Selection selection )
        {
            return this.GetSelectionBoundingBox( selection );
        }

        /// <summary>
        /// Refreshes the overlay regardless of focus.
        /// </summary>
        /// <param name="rectangle"></param>
        internal void InternalInvalidate( Rectangle rectangle )
        {
            this.Overlay.Invalidate( rectangle );
        }

        #region Application Gestures

        /// <summary>
        /// Enables a given application gesture.
        /// </summary>
        /// <param name="gesture">The gesture to enable, or 
        /// ApplicationGesture.AllGestures to enable all gestures.</param>
        public void EnableApplicationGesture( ApplicationGesture gesture )
        {
            // The handled list is the source of truth and is sent to the overlay as an array after
            // every change. AllGestures resets it to ALL_GESTURES, NoGesture empties it, and a
            // single gesture is added only if it is not already present.
            if( gesture == Microsoft.Ink.ApplicationGesture.AllGestures )
            {
                fHandledApplicationGestures.Clear();
                fHandledApplicationGestures.AddRange( ALL_GESTURES );
            }
            else if( gesture == Microsoft.Ink.ApplicationGesture.NoGesture )
            {
                fHandledApplicationGestures.Clear();
            }
            else if( !fHandledApplicationGestures.Contains( gesture ) )
            {
                fHandledApplicationGestures.Add( gesture );
            }

            this.Overlay.SetApplicationGestures(
                     (ApplicationGesture[]) fHandledApplicationGestures.ToArray( typeof( ApplicationGesture ) )
                     );
        }

        /// <summary>
        /// Disables a given application gesture.
        /// </summary>
        /// <param name="gesture">The gesture to disable,
        /// ApplicationGesture.AllGestures to disable all gestures, or
        /// ApplicationGesture.NoGesture to enable all gestures.</param>
        public void DisableApplicationGesture( ApplicationGesture gesture )
        {
            // Mirror of EnableApplicationGesture: NoGesture means enable all, AllGestures means
            // disable all, and a single gesture is removed if present.
            if( gesture == Microsoft.Ink.ApplicationGesture.NoGesture )
            {
                fHandledApplicationGestures.Clear();
                fHandledApplicationGestures.AddRange( ALL_GESTURES );
            }
            else if( gesture == Microsoft.Ink.ApplicationGesture.AllGestures )
            {
                fHandledApplicationGestures.Clear();
            }
            else if( fHandledApplicationGestures.Contains( gesture ) )
            {
                fHandledApplicationGestures.Remove( gesture );
            }

            this.Overlay.SetApplicationGestures(
                     (ApplicationGesture[]) fHandledApplicationGestures.ToArray( typeof( ApplicationGesture ) )
                     );
        }
        /// <summary>
        /// Determines whether a given gesture is enabled.
        /// </summary>
        /// <param name="gesture">The gesture to check,
        /// ApplicationGesture.AllGestures to check all gestures, or
        /// ApplicationGesture.NoGesture to check that none is enabled.</param>
        /// <returns><b>true</b> if the given gesture is enabled;
        /// <b>false</b> otherwise.</returns>
        public bool IsApplicationGestureEnabled( ApplicationGesture gesture )
        {
            // NoGesture asks whether none is enabled, AllGestures is true only if every entry of
            // ALL_GESTURES is in the list, and any other value is a plain membership test.
            if( gesture == Microsoft.Ink.ApplicationGesture.NoGesture )
            {
                return fHandledApplicationGestures.Count == 0;
            }
            else if( gesture == Microsoft.Ink.ApplicationGesture.AllGestures )
            {
                foreach( ApplicationGesture g in ALL_GESTURES )
                {
                    if( !fHandledApplicationGestures.Contains( g ) )
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                return fHandledApplicationGestures.Contains( gesture );
            }
        }

        #endregion
        #region Coordinate translation

        /// <summary>Translates an x-coordinate from pixel units to ink units.</summary>
        /// <param name="x">X-coordinate of the point, in pixel units, 
        /// relative to the Canvas control's window.</param>
        public int PixelToInkSpaceX( int x ) 
        { 
            // All translations below delegate to the overlay; methods here that take client
            // pixels, such as HitTestSelection and Paste, convert through them.
            return this.Overlay.PixelToInkSpaceX( x ); 
        }
        /// <summary>Translates a y-coordinate from pixel units to ink units.</summary>
        /// <param name="y">Y-coordinate of the point, in pixel units, 
        /// relative to the Canvas control's window.</param>
        public int PixelToInkSpaceY( int y ) 
        { 
            return this.Overlay.PixelToInkSpaceY( y ); 
        }
        /// <summary>Translates an x-coordinate from ink units to pixel units.</summary>
        /// <param name="x">X-coordinate of the point, in ink units, 
        /// relative to the Canvas control's window.</param>
        public int InkSpaceToPixelX( int x ) 
        { 
            return this.Overlay.InkSpaceToPixelX( x ); 
        }
        /// <summary>Translates a y-coordinate from ink units to pixel units.</summary>
        /// <param name="y">Y-coordinate of the point, in ink units, 
        /// relative to the Canvas control's window.</param>
        public int InkSpaceToPixelY( int y ) 
        { 
            return this.Overlay.InkSpaceToPixelY( y ); 
        }
        /// <summary>Translates a <see cref="Point"/> from pixel units to ink units.</summary>
        /// <param name="point">The point to be translated.</param>
        public Point PixelToInkSpace( Point point ) 
        { 
            return this.Overlay.PixelToInkSpace( point ); 
        }
        /// <summary>Translates a <see cref="Point"/> from ink units to pixel units.</summary>
        /// <param name="point">The point to be translated.</param>
        public Point InkSpaceToPixel( Point point ) 
        { 
            return this.Overlay.InkSpaceToPixel( point ); 
        }
        /// <summary>Translates a Size structure from pixel units to ink units.</summary>
        /// <param name="size">The Size to be translated.</param>
        public Size PixelToInkSpace( Size size ) 
        { 
            return this.Overlay.PixelToInkSpace( size ); 
        }
        /// <summary>Translates a Size structure from ink units to pixel units.</summary>
        /// <param name="size">The Size to be translated.</param>
        public Size InkSpaceToPixel( Size size ) 
        { 
            return this.Overlay.InkSpaceToPixel( size ); 
        }
        /// <summary>Translates a Rectangle structure from pixel units to ink units.</summary>
        /// <param name="rectangle">The Rectangle to be translated.</param>
        public Rectangle PixelToInkSpace( Rectangle rectangle ) 
        { 
            return this.Overlay.PixelToInkSpace( rectangle ); 
        }
        /// <summary>Translates a Rectangle structure from ink units to pixel units.</summary>
        /// <param name="rectangle">The Rectangle to be translated.</param>
        public Rectangle InkSpaceToPixel( Rectangle rectangle ) 
        { 
            return this.Overlay.InkSpaceToPixel( rectangle ); 
        }
        #endregion
        #region Copy, cut & paste

        /// <summary>Determines whether the clipboard will accept the current
        /// 
        /// selection.</summary>
        /// <returns><c>True</c> if the selection can be copied.</returns>
        public virtual bool CanCopy()
        {
            // Copy, cut and delete need only a non-empty selection.
            return !fSelection.IsEmpty;
        }
        
        /// <summary>Determines whether the clipboard will accept the current
        /// selection and whether the edit operation will accept the current
        /// selection.</summary>
        /// <returns><c>True</c> if the selection can be cut.</returns>
        public virtual bool CanCut()
        {
            return !fSelection.IsEmpty;
        }
        
        /// <summary>Determines whether the selection can be deleted.</summary>
        /// <returns><c>True</c> if the selection can be deleted.</returns>
        public virtual bool CanDelete()
        {
            return !fSelection.IsEmpty;
        }
        
        /// <summary>Indicates whether the clipboard contains data in a
        /// format that this control supports.</summary>
        /// <returns><c>True</c> if the clipboard contains supported ink
        /// data.</returns>
        public virtual bool CanPaste()
        {
            // Asks the Ink whether the clipboard holds a format it can paste.
            return this.Ink.CanPaste();
        }

        /// <summary>Indicates whether the clipboard contains data in a
        /// format that this control supports.</summary>
        /// <returns><c>True</c> if the clipboard contains supported ink
        /// data.</returns>
        public virtual bool CanPaste(IDataObject data)
        {
            return this.Ink.CanPaste(data);
        }

        /// <summary>
        /// Indicates whether the redo command can currently be
        /// executed.
        /// </summary>
        /// <returns><c>True</c> if the edit batch has redoable commands; 
        /// <c>false</c> otherwise.</returns>
        public virtual bool CanRedo()
        {
            return fRedoBuffer.Count > 0;
        }

        /// <summary>
        /// Indicates whether the undo command can currently be
        /// executed.
        /// </summary>
        /// <returns><c>True</c> if the edit batch has undoable commands;
        /// <c>false</c> otherwise.</returns>
        public virtual bool CanUndo()
        {
            return fUndoBuffer.Count > 0;
        }

        /// <summary>Copies the current selection to the clipboard.</summary>
        public virtual void Copy()
        {
            if ( this.CanCopy() )
            {
                // Passing false leaves the data on the clipboard only while this application is
                // running.
                Clipboard.SetDataObject( this.GetDataObject(), false/*must be false on Win2K*/ );
            }
        }
        
        /// <summary>Copies the current selection to the clipboard and then 
        /// deletes it.</summary>
        public virtual void Cut()
        {
            if ( this.CanCut() )
            {
                // The batch makes copy and delete one undo step; Copy itself pushes no edit.
                this.BeginEditBatch();
                this.Copy();
                this.Delete();
                this.EndEditBatch();
            }
        }
        
        /// <summary>
        /// Deletes the current selection.
        /// </summary>
        public virtual void Delete()
        {
            Delete( 1 );
        }

        public virtual void Delete( int repeat )
        {
            if (CanDelete())
            {
                // CanDelete is checked once. Each pass creates an EditStrokes command, deletes
                // whatever the selection is at that moment, stores the selection it returns and
                // pushes the command as its own edit, or into an open batch.
                for( int i=0; i<repeat; i++ )
                {
                    EditStrokes cmd = new EditStrokes( this );
                    this.Selection = cmd.Delete( this.Selection );
                    this.PushEdit( cmd );
                }
            }
        }
        
        /// <summary>Pastes data from the clipboard to replace the current selection.</summary>
        public virtual void Paste()
        {
            if ( this.CanPaste() )
            {
                // A clipboard paste uses client pixel (0, 0), which Paste converts to the ink
                // point at the control's top-left corner.
                this.Paste(Clipboard.GetDataObject(), 0, 0);
            }
        }
        
        public virtual void Paste(IDataObject data, int x, int y)
        {
            if( this.CanPaste( data ) )
            {
                // Because the paste runs in a batch, it joins a caller's open batch or otherwise
                // becomes one undo step.
                this.BeginEditBatch();
                Point pa = Overlay.PixelToInkSpace(new Point(x, y));
                // The selection is cleared before pasting; this is a plain selection change, not
                // an undoable edit.
                if( !this.Selection.IsEmpty )
                {
                    this.Selection = Selection.CreateSelection();
                }

                EditStrokes cmd = new EditStrokes( this );
                // The paste bounds are the client rectangle converted to ink units.
                Rectangle maximumPasteBoundsPixels = this.Overlay.PixelToInkSpace( this.ClientRectangle );
                // EditStrokes.Paste returns the selection of the pasted strokes, which becomes
                // current.
                this.Selection = cmd.Paste( this.Selection, pa.X, pa.Y, maximumPasteBoundsPixels, data );
                this.PushEdit( cmd );

                this.EndEditBatch();
            }
        }
        
        /// <summary>
        /// Moves the current selection.
        /// </summary>
        /// <param name="oldBoundingBox">Old selection rectangle.</param>
        /// <param name="newBoundingBox">New selection rectangle.</param>
        public virtual void MoveSelection( Rectangle oldBoundingBox, Rectangle newBoundingBox )
        {
            // MoveStrokes maps the strokes from the old box onto the new one, so the same call
            // serves moves (equal sizes) and resizes (different sizes); it returns the resulting
            // selection and is pushed for undo.
            MoveStrokes cmd = new MoveStrokes( this );
            this.Selection = cmd.Do( this.Selection, oldBoundingBox, newBoundingBox );
            this.PushEdit( cmd );
        }

        #endregion

        /// <summary>
        /// Undoes the last edit operation.
        /// </summary>
        public virtual void Undo()
        {
            if( CanUndo() )
            {
                // Undo takes the newest entry, moves it to the redo stack, lowers the tracked undo
                // size, lets the operation restore the strokes and return the selection to show,
                // and decrements the dirty count.
                EditOperation op = fUndoBuffer.PopBack();
                fUndoSize -= op.Size;
                fRedoBuffer.PushBack( op );
                this.Selection = op.Undo( this.Selection );
                fDirty--;
            }
        }
        
        /// <summary>
        /// Redoes the last edit operation.
        /// </summary>
        public virtual void Redo()
        {
            if( CanRedo() )
            {
                // Redo is the reverse of Undo; it leaves the rest of the redo stack in place, so
                // several undone steps can be redone one after another.
                EditOperation op = fRedoBuffer.PopBack();
                fUndoBuffer.PushBack( op );
                fUndoSize += op.Size;
                this.Selection = op.Redo( this.Selection );
                fDirty++;
            }
        }

        /// <summary>
        /// Sets the format of the currently selected strokes.
        /// </summary>
        /// <param name="newFormat">The new format to use for selected strokes.</param>
        public virtual void Format( Format newFormat )
        {
            Strokes ss = GetSelectionStrokes( this.Selection );
            if( ss != null && ss.Count > 0 )
            {
                // Only properties whose Valid flag is set go into mask, and style holds the bold
                // and italic on/off bits; both are stored on the attributes with Format.SetStyle
                // and Format.SetMask and applied as one FormatStrokes edit. Example: Color valid
                // and Bold valid but false give mask Bold|Color and style None.
                DrawingAttributes attrib = new DrawingAttributes();
                FormatFlags style = FormatFlags.None;
                FormatFlags mask = FormatFlags.None;

                // Compute style.
                if( newFormat.BoldValid )
                {
                    mask |= FormatFlags.Bold;
                    if( newFormat.Bold )
                    {
                        style |= FormatFlags.Bold;
                    }
                }
                if( newFormat.ItalicValid )
                {
                    mask |= FormatFlags.Italic;
                    if( newFormat.Italic )
                    {
                        style |= FormatFlags.Italic;
                    }
                }
                if( newFormat.ColorValid )
                {
                    mask |= FormatFlags.Color;
                    attrib.Color = newFormat.Color;
                }
                if( newFormat.SizeValid )
                {
                    mask |= FormatFlags.Size;
                    attrib.Width = newFormat.Size.Width;
                    attrib.Height = newFormat.Size.Height;
                }
                if( newFormat.PenTipValid )
                {
                    mask |= FormatFlags.PenTip;
                    attrib.PenTip = newFormat.PenTip;
                }

                Garviria.OnCourse.Ink.Format.SetStyle( attrib, style );
                Garviria.OnCourse.Ink.Format.SetMask( attrib, mask );

                FormatStrokes op = new FormatStrokes( this );
                this.Selection = op.Do( this.Selection, attrib );
                this.PushEdit( op );
            }
            else
            {
                // With nothing selected, the format changes the overlay's defaults for new ink;
                // bold and italic have no default to set there and are ignored.
                if( newFormat.ColorValid )
                {
                    this.Overlay.DefaultDrawingAttributes.Color = newFormat.Color;
                }
                if( newFormat.SizeValid )
                {
                    this.Overlay.DefaultDrawingAttributes.Width = newFormat.Size.Width;
                    this.Overlay.DefaultDrawingAttributes.Height = newFormat.Size.Height;
                }
                if( newFormat.PenTipValid )
                {
                    this.Overlay.DefaultDrawingAttributes.PenTip = newFormat.PenTip;
                }
            }
        }

        /// <summary>
        /// Gets the handle at which the given point hits the currently
        /// selected ink strokes.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public virtual SelectionHitResult HitTestSelection( int x, int y )
        {
            // The pixel point is converted to ink space, where the handles and boxes are kept.
            Point point = Overlay.PixelToInkSpace(new Point(x, y));
            Rectangle rect = Rectangle.Empty;

            // Handles are tested before the box because corner and edge handles reach past it;
            // where a handle overlaps the box, the hit counts as a resize, not a move.
            foreach( HandleRectangle sizeRect in fSizingRectangles )
            {
                rect = sizeRect.fRectangle;
                if( rect.Contains( point ) )
                {
                    return sizeRect.fType;
                }
            }

            // The above does not include the
            // rectangle itself, so do that now.
            rect = fSelectionBoundingBox;
            if (rect.Contains(point))
            {
                return SelectionHitResult.Selection;
            }
            return SelectionHitResult.None;
        }

        #region Events raised by Doodle.

        /// <summary>
        /// Raised before the <see cref="Selection"/> is changed.
        /// </summary>
        public event SelectionEventHandler SelectionChanging;
        /// <summary>
        /// Raises the <see cref="SelectionChanging"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnSelectionChanging( SelectionEventArgs e )
        {
            if( SelectionChanging != null )
            {
                SelectionChanging( this, e );
            }
        }

        /// <summary>
        /// Raised after the <see cref="Selection"/> has changed.
        /// </summary>
        public event SelectionEventHandler SelectionChanged;
        /// <summary>
        /// Raises the <see cref="SelectionChanged"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnSelectionChanged( SelectionEventArgs e )
        {
            if( SelectionChanged != null )
            {
                SelectionChanged( this, e );
            }
        }

        /// <summary>
        /// Raised before the <see cref="Selection"/> is dragged
        /// by the stylus.
        /// </summary>
        public event CancelEventHandler SelectionDragging;
        /// <summary>
        /// Raises the <see cref="SelectionDragging"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnSelectionDragging( CancelEventArgs e )
        {
            if( SelectionDragging != null )
            {
                SelectionDragging( this, e );
            }

            // fDragging makes drag enter, over and drop treat the drag as a move of the selection;
            // it stays set until OnSelectionDragged.
            if( !e.Cancel )
            {
                fDragging = true;
            }
        }

        /// <summary>
        /// Raised after the <see cref="Selection"/> has finished being
        /// dragged by the stylus.
        /// </summary>
        public event EventHandler SelectionDragged;
        /// <summary>
        /// Raises the <see cref="SelectionDragged"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnSelectionDragged( EventArgs e )
        {
            // Cleared before subscribers run, so they already see the drag as finished.
            fDragging = false;

            if( SelectionDragged != null )
            {
                SelectionDragged( this, e );
            }
        }

        /// <summary>
        /// Raised before the <see cref="Selection"/> is sized
        /// by the stylus.
        /// </summary>
        public event SelectionEventHandler SelectionSizing;
        /// <summary>
        /// Raises the <see cref="SelectionSizing"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnSelectionSizing( SelectionEventArgs e )
        {
            if( SelectionSizing != null )
            {
                SelectionSizing( this, e );
            }
        }

        /// <summary>
        /// Raised after the <see cref="Selection"/> has finished being
        /// sized by the stylus.
        /// </summary>
        public event SelectionEventHandler SelectionSized;
        /// <summary>
        /// Raises the <see cref="SelectionSized"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnSelectionSized( SelectionEventArgs e )
        {
            if( SelectionSized != null )
            {
                SelectionSized( this, e );
            }
        }

        /// <summary>
        /// Raised before new ink is added to the 
        /// <see cref="Microsoft.Ink.Ink"/> object used by Doodle.
        /// </summary>
        public event EventHandler StrokesAdding;
        /// <summary>
        /// Raised after new ink is added to the 
        /// <see cref="Microsoft.Ink.Ink"/> object used by Doodle.
        /// </summary>
        public event StrokeSelectionEventHandler StrokesAdded;
        /// <summary>
        /// Raised before ink is deleted from the 
        /// <see cref="Microsoft.Ink.Ink"/> object used by Doodle.
        /// </summary>
        public event StrokeSelectionEventHandler StrokesDeleting;
        /// <summary>
        /// Raised after ink is deleted from the 
        /// <see cref="Microsoft.Ink.Ink"/> object used by Doodle.
        /// </summary>
        public event EventHandler StrokesDeleted;
        /// <summary>
        /// Raised before ink is moved within the 
        /// <see cref="Microsoft.Ink.Ink"/> object used by Doodle.
        /// </summary>
        public event StrokeSelectionEventHandler StrokesMoving;
        /// <summary>
        /// Raised after ink is moved within the 
        /// <see cref="Microsoft.Ink.Ink"/> object used by Doodle.
        /// </summary>
        public event StrokeSelectionEventHandler StrokesMoved;

        /// <summary>
        /// Raised each time the <see cref="Microsoft.Ink.Ink"/>
        /// object used by Doodle is changed.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Raised when the current overlay receives 
        /// a system gesture.
        /// </summary>
        public event SystemGestureEventHandler SystemGesture;
        /// <summary>
        /// Raised when the  current overlay receives an
        /// application gesture.
        /// </summary>
        public event ApplicationGestureEventHandler ApplicationGesture;
        /// <summary>
        /// Raised before ensuring that the <see cref="SelectionBoundingBox"/>
        /// is visible.
        /// </summary>
        public event RectangleEventHandler VisibilityEnsuring;

        /// <summary>
        /// Raises the <see cref="VisibilityEnsuring"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnVisibilityEnsuring( RectangleEventArgs e )
        {
            if( VisibilityEnsuring != null )
            {
                VisibilityEnsuring( this, e );
            }
        }

        /// <summary>
        /// Raised after ensuring that the <see cref="SelectionBoundingBox"/>
        /// is visible.
        /// </summary>
        public event RectangleEventHandler VisibilityEnsured;

        /// <summary>
        /// Raises the <see cref="VisibilityEnsured"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnVisibilityEnsured( RectangleEventArgs e )
        {
            if( VisibilityEnsured != null )
            {
                VisibilityEnsured( this, e );
            }
        }
        
        /// <summary>
        /// Raises the <see cref="StrokesAdding"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnStrokesAdding( EventArgs e )
        {
            if( StrokesAdding != null )
            {
                StrokesAdding( this, e );
            }
        }
        /// <summary>
        /// Raises the <see cref="StrokesAdded"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnStrokesAdded( StrokeSelectionEventArgs e )
        {
            if( StrokesAdded != null )
            {
                StrokesAdded( this, e );
            }
        }
        /// <summary>
        /// Raises the <see cref="StrokesDeleting"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnStrokesDeleting( StrokeSelectionEventArgs e )
        {
            if( StrokesDeleting != null )
            {
                StrokesDeleting( this, e );
            }
        }
        /// <summary>
        /// Raises the <see cref="StrokesDeleted"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnStrokesDeleted( EventArgs e )
        {
            if( StrokesDeleted != null )
            {
                StrokesDeleted( this, e );
            }
        }
        /// <summary>
        /// Raises the <see cref="StrokesMoving"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnStrokesMoving( StrokeSelectionEventArgs e )
        {
            if( StrokesMoving != null )
            {
                StrokesMoving( this, e );
            }
        }
        /// <summary>
        /// Raises the <see cref="StrokesMoved"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnStrokesMoved( StrokeSelectionEventArgs e )
        {
            if( StrokesMoved != null )
            {
                StrokesMoved( this, e );
            }
        }

        /// <summary>
        /// Raises the <see cref="Changed"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnChanged( EventArgs e )
        {
            if( Changed != null )
            {
                Changed( this, e );
            }
        }
        internal void InternalChanged()
        {
            this.OnChanged( EventArgs.Empty );
        }
        #endregion

        #region Undo/redo

        /// <summary>
        /// Updates the undo/redo buffer with an executed edit operation.
        /// </summary>
        internal void PushEdit( EditOperation cmd )
        {
            // Outside a batch the command is its own undo step: it is appended, its Size is added,
            // the oldest entries are dropped while the total exceeds fMaxUndoSize and more than
            // fMinUndoCount remain, redo is cleared and fDirty goes up. Inside a batch it is only
            // appended to the batch.
            if( fBatchCmd == null )
            {
                fUndoBuffer.PushBack( cmd );
                fUndoSize += cmd.Size;

                // Example: 7 entries totaling 1,200,000 with the oldest of size 300,000 lose that
                // one entry and stop at 900,000; an oversized history is never trimmed below 5
                // entries.
                while( fUndoSize > fMaxUndoSize && fUndoBuffer.Count > fMinUndoCount )
                {
                    EditOperation op = fUndoBuffer.Dequeue();
                    fUndoSize -= op.Size;
                }

                fRedoBuffer.Clear();
                fDirty++;
            }
            else
            {
                fBatchCmd.PushBack( cmd );
            }
        }

        /// <summary>
        /// Removes the most recent edit without making it redoable, also clearing redo and lowering
        /// the dirty count; inside a batch it drops the batch's last command.
        /// </summary>
        protected virtual void PopEdit()
        {
            if( fBatchCmd == null )
            {
                EditOperation op = fUndoBuffer.PopBack();
                fUndoSize -= op.Size;
                fRedoBuffer.Clear();
                fDirty--;
            }
            else
            {
                fBatchCmd.PopBack();
            }
        }

        protected virtual void BeginEditBatch()
        {
            // fBatch counts nesting depth, and only the outermost BeginEditBatch creates the
            // EditBatch, so nested batches, such as a stroke split inside an eraser pass or a cut
            // inside a caller's batch, merge into one undo step.
            if( fBatch++ == 0 )
            {
                fBatchCmd = new EditBatch( this );
            }
        }

        protected virtual void EndEditBatch()
        {
            // Only the outermost EndEditBatch commits: a non-empty batch is pushed as one entry
            // with the same trimming, redo clearing and dirty count as PushEdit, and an empty
            // batch is dropped. Begin and End calls must pair up.
            if( --fBatch == 0 )
            {
                if( fBatchCmd.Count > 0 )
                {
                    fUndoBuffer.PushBack( fBatchCmd );
                    fUndoSize += fBatchCmd.Size;

                    while( fUndoSize > fMaxUndoSize && fUndoBuffer.Count > fMinUndoCount )
                    {
                        EditOperation op = fUndoBuffer.Dequeue();
                        fUndoSize -= op.Size;
                    }

                    fRedoBuffer.Clear();
                    fDirty++;
                }
                fBatchCmd = null;
            }
        }

        #endregion

        #region Copy, cut and paste

        /// <summary>
        /// Returns a data object representing the contents of the
        /// current selection.
        /// </summary>
        /// <returns>
        /// A data object representing the contents of the selection.
        /// </returns>
        protected virtual IDataObject GetDataObject()
        {
            // The data object from EditStrokes.Copy feeds the clipboard, drag-and-drop and
            // keyboard moves; OnMouseTimer skips the drag when it is null.
            return EditStrokes.Copy( this.Selection );
        }

        #endregion

        protected void UpdateSelectionBoundingBox()
        {
            // The raw box is kept unbuffered for moving and resizing, while fSelectionBoundingBox
            // is inflated below for display, hit testing and handle placement.
            fSelectionBoundingBox = GetSelectionBoundingBox( this.Selection );
            fSelectionBoundingBoxNoBuffer = fSelectionBoundingBox;

            // Compute handle rectangles.
            ArrayList hitTestValues = new ArrayList( );
            // The list starts with every SelectionHitResult value; OnUpdateSizeHandles may remove
            // entries, and only the handles still listed are built.
            foreach (SelectionHitResult hittest in Enum.GetValues(typeof(SelectionHitResult)))
            {
                hitTestValues.Add(hittest);
            }

            this.OnUpdateSizeHandles( hitTestValues );

            fSizingRectangles.Clear();
            if (!fSelectionBoundingBox.IsEmpty)
            {

                // Corner handles are HANDLE_SIZE squares centered on the corners of the buffered
                // box. Example: Right 5000 and Top 1000 become 5128 and 872, so the NorthEast
                // handle spans X 5028 to 5228 and Y 772 to 972.
                int handleSize = HANDLE_SIZE;
                fSelectionBoundingBox.Inflate(SELECTION_BUFFER, SELECTION_BUFFER);

                // Corners.
                if (hitTestValues.IndexOf(SelectionHitResult.NorthEast) != -1)
                {
                    HandleRectangle topRight = new HandleRectangle();
                    topRight.fType = SelectionHitResult.NorthEast;
                    topRight.fRectangle
                       = new Rectangle(
                            fSelectionBoundingBox.Right - (handleSize / 2),
                            fSelectionBoundingBox.Top - (handleSize / 2),
                            handleSize,
                            handleSize);

                    fSizingRectangles.Add(topRight);
                }
                if (hitTestValues.IndexOf(SelectionHitResult.SouthEast) != -1)
                {
                    HandleRectangle bottomRight = new HandleRectangle();
                    bottomRight.fType = SelectionHitResult.SouthEast;
                    bottomRight.fRectangle
                       = new Rectangle(
                            fSelectionBoundingBox.Right - (handleSize / 2),
                            fSelectionBoundingBox.Bottom - (handleSize / 2),
                            handleSize,
                            handleSize);

                    fSizingRectangles.Add(bottomRight);
                }
                if (hitTestValues.IndexOf(SelectionHitResult.SouthWest) != -1)
                {
                    HandleRectangle bottomLeft = new HandleRectangle();
                    bottomLeft.fType = SelectionHitResult.SouthWest;
                    bottomLeft.fRectangle
                       = new Rectangle(
                            fSelectionBoundingBox.Left - (handleSize / 2),
                            fSelectionBoundingBox.Bottom - (handleSize / 2),
                            handleSize,
                            handleSize);

                    fSizingRectangles.Add(bottomLeft);
                }
                if (hitTestValues.IndexOf(SelectionHitResult.NorthWest) != -1)
                {
                    HandleRectangle topLeft = new HandleRectangle();
                    topLeft.fType = SelectionHitResult.NorthWest;
                    topLeft.fRectangle
                       = new Rectangle(
                            fSelectionBoundingBox.Left - (handleSize / 2),
                            fSelectionBoundingBox.Top - (handleSize / 2),
                            handleSize,
                            handleSize);

                    fSizingRectangles.Add(topLeft);
                }

                // Edge handles are 6/7 of the corner size: (200 * 6.0) / 7.0 = 171.4, truncated to
                // 171, with the half size 85 used to center each one on the midpoint of its edge.
                int skewingHandleSize = (int) ((handleSize * 6.0) / 7.0);
                int hskewingHandleSize = skewingHandleSize / 2;

                // Middles.
                if (hitTestValues.IndexOf(SelectionHitResult.North) != -1)
                {
                    HandleRectangle top = new HandleRectangle();
                    top.fType = SelectionHitResult.North;
                    top.fRectangle
                       = new Rectangle(
                            fSelectionBoundingBox.Left + (fSelectionBoundingBox.Width / 2) - hskewingHandleSize,
                            fSelectionBoundingBox.Top - hskewingHandleSize,
                            skewingHandleSize,
                            skewingHandleSize);

                    fSizingRectangles.Add(top);
                }
                if (hitTestValues.IndexOf(SelectionHitResult.South) != -1)
                {
                    HandleRectangle bottom = new HandleRectangle();
                    bottom.fType = SelectionHitResult.South;
                    bottom.fRectangle
                       = new Rectangle(
                            fSelectionBoundingBox.Left + (fSelectionBoundingBox.Width / 2) - hskewingHandleSize,
                            fSelectionBoundingBox.Bottom - hskewingHandleSize,
                            skewingHandleSize,
                            skewingHandleSize);

                    fSizingRectangles.Add(bottom);
                }
                if (hitTestValues.IndexOf(SelectionHitResult.West) != -1)
                {
                    HandleRectangle left = new HandleRectangle();
                    left.fType = SelectionHitResult.West;
                    left.fRectangle
                       = new Rectangle(
                            fSelectionBoundingBox.Left - hskewingHandleSize,
                            fSelectionBoundingBox.Top + (fSelectionBoundingBox.Height / 2) - hskewingHandleSize,
                            skewingHandleSize,
                            skewingHandleSize);

                    fSizingRectangles.Add(left);
                }
                if (hitTestValues.IndexOf(SelectionHitResult.East) != -1)
                {
                    HandleRectangle right = new HandleRectangle();
                    right.fType = SelectionHitResult.East;
                    right.fRectangle
                       = new Rectangle(
                            fSelectionBoundingBox.Right - hskewingHandleSize,
                            fSelectionBoundingBox.Top + (fSelectionBoundingBox.Height / 2) - hskewingHandleSize,
                            skewingHandleSize,
                            skewingHandleSize);

                    fSizingRectangles.Add(right);
                }
            }
        }

        /// <summary>
        /// Hook for subclasses: removing SelectionHitResult values from the list suppresses those
        /// handles, both drawn and hit-tested.
        /// </summary>
        protected virtual void OnUpdateSizeHandles( ArrayList sizeHandles ) { }

        #region Editing state

        /// <summary>
        /// Called when the stylus mode in the
        /// stylus state object changes.
        /// </summary>
        /// <param name="sender">The stylus state object.</param>
        /// <param name="e"></param>
        private void StylusState_StylusModeChanged( object sender, EventArgs e )
        {
            this.OnStylusStateModeChanged();
        }
        
        /// <summary>
        /// Called when the stylus mode in the stylus state
        /// object changes.
        /// </summary>
        protected virtual void OnStylusStateModeChanged()
        {
            // Applies the same overlay rule as the Selection setter: with a selection and a
            // writing mode the overlay is switched off and marked as turned off by the selection;
            // otherwise a selection-caused deactivation is undone.
            if (!fSelection.IsEmpty &&
                 (fStylusState.StylusMode is WritingInstrumentMode))
            {
                if (this.Overlay.Activated)
                {
                    fDeactivatedBySelection = true;
                    this.Overlay.Activated = false;
                }
            }
            else if (!this.Overlay.Activated && fDeactivatedBySelection)
            {
                this.Overlay.Activated = true;
            }

            // The mode itself, the pen's drawing attributes when the mode is a writing instrument,
            // and the eraser mode and width are then copied into the overlay.
            this.Overlay.StylusMode = fStylusState.StylusMode;

            WritingInstrumentMode writingMode = fStylusState.StylusMode as WritingInstrumentMode;
            if (writingMode != null)
            {
                this.Overlay.DefaultDrawingAttributes = writingMode.Attributes;
            }

            this.Overlay.EraserMode = fStylusState.EraserMode.Mode;
            this.Overlay.EraserWidth = fStylusState.EraserMode.Size;
        }

        #endregion

        /// <summary>
        /// This event handler is called when
        /// a lasso starts.
        /// </summary>
        /// <param name="sender">The overlay.</param>
        /// <param name="e">Event parameters.</param>
        private void Overlay_Lassoing( object sender, EventArgs e )
        {
            this.OnOverlayLassoing();
        }

        /// <summary>
        /// This method is called when a lasso starts.
        /// </summary>
        protected virtual void OnOverlayLassoing()
        {
            // Each lasso starts with an empty point list, and the 25 ms timer begins previewing
            // the selection while the lasso is drawn.
            fLassoPoints.Clear();
            fLassoSelectionTimer.Start();
        }

        /// <summary>
        /// This event handler is called when
        /// lasso points are added.
        /// </summary>
        /// <param name="sender">The overlay.</param>
        /// <param name="e">Event parameters.</param>
        private void Overlay_LassoPoints( object sender, LassoEventArgs e )
        {
            this.OnOverlayLassoPoints( e.Points );
        }

        /// <summary>
        /// This method is called when lasso points are added.
        /// </summary>
        protected virtual void OnOverlayLassoPoints( Point[] points )
        {
            // Points arrive in batches as the lasso grows; LassoSelectionTimer_Tick reads the
            // whole list.
            fLassoPoints.AddRange( points );
        }
        
        /// <summary>
        /// This event handler is called after
        /// we are done with a lasso.
        /// </summary>
        /// <param name="sender">The overlay.</param>
        /// <param name="e">Event parameters.</param>
        private void Overlay_Lassoed( object sender, LassoEventArgs e )
        {
            // The preview is stopped before the final selection is made, so a later tick cannot
            // replace it with a partial lasso.
            fLassoPoints.Clear();
            fLassoSelectionTimer.Stop();
            this.OnOverlayLassoed( e.Points );
        }
        
        /// <summary>
        /// This method is called after we are done 
        /// with a lasso.
        /// </summary>
        protected virtual void OnOverlayLassoed( Point[] points )
        {
            // The final selection comes from the event's complete point set, not from the preview
            // list.
            this.Selection
                = CreateSelectionFromLasso( points, true );

            // The dirty area is the union of 1x1 rectangles at the points, i.e. the lasso's
            // bounding box, invalidated to erase the lasso line.
            Rectangle overlayRect = Rectangle.Empty;
            foreach( Point p in points )
            {
                Rectangle rect = Rectangle.FromLTRB(p.X, p.Y, p.X + 1, p.Y + 1);
                if( overlayRect.IsEmpty )
                {
                    overlayRect = rect;
                }
                else
                {
                    overlayRect = Rectangle.Union( overlayRect, rect );
                }
            }
            this.Overlay.Invalidate( overlayRect );
        }
        /// <summary>
        /// Creates a selection from the given lasso.
        /// </summary>
        /// <param name="points"></param>
        /// <param name="lassoComplete"></param>
        /// <returns></returns>
        protected virtual Selection CreateSelectionFromLasso( Point[] points, bool lassoComplete  )
        {
            #region Select strokes.
            // A lasso needs at least three points to enclose anything; Ink.HitTest with 80 picks
            // strokes with at least 80 percent inside the lasso, and no hits gives an empty
            // selection.
            if( points.Length > 2 )
            {
                Strokes hits = this.Ink.HitTest( points, 80 );
                if( hits != null && hits.Count > 0 )
                {
                    return StrokeSelection.CreateSelection( this.InkIds, hits );
                }
            }
            #endregion

            return Selection.CreateSelection();
        }

        /// <summary>
        /// Called when stylus has touched digitizer.
        /// </summary>
        /// <param name="sender">The overlay.</param>
        /// <param name="e">Event parameters.</param>
        private void Overlay_StylusDown( object sender, Microsoft.StylusInput.PluginData.StylusDownData e )
        {
            // fStylusDown feeds drag continuation and mouse-timer polling; fContextMenuPopped is
            // reset so the cursor update at stylus up runs unless a context menu opens during this
            // contact.
            fStylusDown = true;
            fContextMenuPopped = false;
            this.OnOverlayStylusDown( e );
        }

        protected virtual void OnOverlayStylusDown( Microsoft.StylusInput.PluginData.StylusDownData e )
        {
            // The first two packet values are the X and Y of the down point in ink space;
            // HitTestSelection expects client pixels, so the point is converted first.
            Point pa = new Point( e.GetData()[0], e.GetData()[1] );
            Point pp = this.Overlay.InkSpaceToPixel(pa);
            Microsoft.Ink.SelectionHitResult hit = this.HitTestSelection(pp.X, pp.Y);
            // On the selection body the pen starts a move; on a handle it starts a resize with the
            // tracking rectangle at the unbuffered box; elsewhere any selection is cleared and
            // repainted at once with Update, before new ink appears.
            switch (hit)
            {
                case SelectionHitResult.Selection:
                    fTrackingState = TrackingState.Moving;
                    fTrackingPoint = pa;
                    break;
                case SelectionHitResult.NorthWest:
                case SelectionHitResult.SouthEast:
                case SelectionHitResult.NorthEast:
                case SelectionHitResult.SouthWest:
                case SelectionHitResult.North:
                case SelectionHitResult.West:
                case SelectionHitResult.East:
                case SelectionHitResult.South:
                    fTrackingRectangle = fSelectionBoundingBoxNoBuffer;
                    fTrackingState = TrackingState.Sizing;
                    fTrackingPoint = pa;
                    fTrackingHit = hit;
                    this.StartDrawingTrackingRectangle();
                    break;
                default:
                    if (!this.Selection.IsEmpty)
                    {
                        this.Selection = Selection.CreateSelection();
                        this.Update();
                    }
                    else
                    {
                        // With no selection to clear, the contact does nothing to the selection.
                        fTrackingState = TrackingState.None;
                    }
                    break;
            }
        }

        private void Overlay_StylusUp( object sender, Microsoft.StylusInput.PluginData.StylusUpData data )
        {
            // A drag keeps its outline, which the drag code erases when it ends. fStylusDown is
            // cleared only after OnOverlayStylusUp, so that method still sees the contact as down.
            if( !fDragging ) StopDrawingTrackingRectangle();
            this.OnOverlayStylusUp(data);
            fStylusDown = false;
        }

        protected virtual void OnOverlayStylusUp( Microsoft.StylusInput.PluginData.StylusUpData e )
        {
            switch (fTrackingState)
            {
                case TrackingState.Moving:
                    // A press on the selection that never passed the drag threshold just clears
                    // the tracking rectangle.
                    fTrackingRectangle = new Rectangle(0, 0, 0, 0);
                    break;
                case TrackingState.Sizing:
                    // A resize commits at pen-up: the unbuffered box is mapped onto the final
                    // tracking rectangle between the SelectionSizing and SelectionSized events.
                    Rectangle oldRectangle = fSelectionBoundingBoxNoBuffer;
                    Rectangle newRectangle = fTrackingRectangle;
                    this.OnSelectionSizing(new SelectionEventArgs(this.Selection));
                    this.MoveSelection(oldRectangle, newRectangle);
                    this.OnSelectionSized(new SelectionEventArgs(this.Selection));
                    fTrackingRectangle = new Rectangle(0, 0, 0, 0);
                    break;
            }

            // During a drag the tracking state belongs to the DoDragDrop call in OnMouseTimer,
            // which resets it when the drag returns.
            if( !fDragging )
            {
                fTrackingState = TrackingState.None;
                fTrackingHit = SelectionHitResult.None;
                fTrackingPoint = new Point(0, 0);
            }

            // Packet data is flat, PacketPropertyCount values per packet with X and Y first, so
            // Length minus that count is the start of the last packet. Example: 3 packets of 4
            // properties give 12 values, with X and Y at 8 and 9.
            int packetCount = e.GetData().Length - e.PacketPropertyCount;

            Point pa = new Point( e.GetData()[packetCount], e.GetData()[packetCount+1] );

            // The first time we lift the pen after selecting a stroke,
            // disable the overlay so that the stroke can be edited directly.
            if(this.ShouldDeactivateOverlay(pa)) 
            {
                // Lifting the pen over the selection or a handle turns the overlay off with
                // fDeactivatedBySelection false, so the next contact edits the selection; lifting
                // elsewhere turns it back on unless the selection turned it off.
                if (this.Overlay.Activated)
                {
                    fDeactivatedBySelection = false;
                    this.Overlay.Activated = false;
                }
            }
            else if (!this.Overlay.Activated && !fDeactivatedBySelection)
            {
                this.Overlay.Activated = true;
            }

            // The selection rule is then applied again, so a selection made or cleared during this
            // contact settles the overlay state.
            if (fSelection.IsEmpty)
            {
                if (!this.Overlay.Activated && fDeactivatedBySelection)
                {
                    this.Overlay.Activated = true;
                }
            }
            else if (this.Overlay.StylusMode is WritingInstrumentMode)
            {
                if (this.Overlay.Activated)
                {
                    fDeactivatedBySelection = true;
                    this.Overlay.Activated = false;
                }
            }

            // A context menu that opened during the contact has set the arrow cursor, which is
            // left alone here.
            if( !fContextMenuPopped )
            {
                Point p = this.PointToClient(Cursor.Position);
                this.UpdateCursor( p.X, p.Y );
            }
        }

        protected virtual bool ShouldDeactivateOverlay( Point point )
        {
            // True over the display box or any handle, in ink coordinates; handles are checked too
            // because they reach past the box.
            if (fSelectionBoundingBox.Contains(point))
            {
                return true;
            }

            foreach (HandleRectangle handleRect in fSizingRectangles)
            {
                if (handleRect.fRectangle.Contains(point))
                {
                    return true;
                }
            }

            return false;
        }

        private void Overlay_StylusButtonDown( object sender, Microsoft.StylusInput.PluginData.StylusButtonDownData e )
        {
            this.OnOverlayStylusButtonDown(e);
        }

        protected virtual void OnOverlayStylusButtonDown( Microsoft.StylusInput.PluginData.StylusButtonDownData e )
        {
            // Only the button whose reported name is "Barrel Switch" is handled.
            if (e.Stylus.Buttons.GetName(e.ButtonIndex) == "Barrel Switch")
            {
                Point point = this.PointToClient(Cursor.Position);

                // Pressing the barrel switch lifts a selection-caused deactivation, but over the
                // selection the overlay goes straight back off with the flag cleared, marking an
                // edit of the selection; away from it a hover-caused deactivation is undone too.
                bool deactivate
                    = ShouldDeactivateOverlay(this.Overlay.PixelToInkSpace(point));

                if (!Overlay.Activated && fDeactivatedBySelection)
                {
                    Overlay.Activated = true;
                    if (deactivate)
                    {
                        // User intends to edit selection strokes.
                        fDeactivatedBySelection = false;
                        Overlay.Activated = false;
                    }
                }

                if (!deactivate)
                {
                    // Not doing anything with selection strokes.
                    if (!Overlay.Activated && !fDeactivatedBySelection)
                    {
                        fDeactivatedBySelection = false;
                        Overlay.Activated = true;
                    }
                }
            }
        }

        private void Overlay_StylusButtonUp( object sender, Microsoft.StylusInput.PluginData.StylusButtonUpData e )
        {
            this.OnOverlayStylusButtonUp(e);
        }

        protected virtual void OnOverlayStylusButtonUp( Microsoft.StylusInput.PluginData.StylusButtonUpData e )
        {
            if (e.Stylus.Buttons.GetName(e.ButtonIndex) == "Barrel Switch")
            {
                // Releasing the barrel switch restores the selection rule and, with the pointer
                // over the selection and the stylus up, the hover deactivation.
                if (!fSelection.IsEmpty &&
                    (this.Overlay.StylusMode is WritingInstrumentMode) &&
                    !this.Overlay.IsStylusDown)
                {
                    if (this.Overlay.Activated)
                    {
                        fDeactivatedBySelection = true;
                        this.Overlay.Activated = false;
                    }
                }

                if (this.ShouldDeactivateOverlay(this.Overlay.PixelToInkSpace(PointToClient(Cursor.Position))) &&
                    !this.Overlay.IsStylusDown)
                {
                    if (this.Overlay.Activated)
                    {
                        fDeactivatedBySelection = false;
                        this.Overlay.Activated = false;
                    }
                }
            }
        }

        private void Overlay_InAirPackets( object sender, InAirPacketsData e )
        {
            this.OnOverlayInAirPackets(e);
        }

        /// <summary>
        /// Extension point for in-air packets; the packet, custom-data, erasing and mode hooks
        /// below are empty in the same way.
        /// </summary>
        protected virtual void OnOverlayInAirPackets( InAirPacketsData e )
        {
        }

        private void Overlay_Packets( object sender, PacketsData e )
        {
            this.OnOverlayPackets(e);
        }

        protected virtual void OnOverlayPackets(PacketsData e )
        {
        }

        private void Overlay_SystemGesture( object sender, SystemGestureData e )
        {
            this.OnOverlaySystemGesture(e);
        }

        protected virtual void OnOverlaySystemGesture( SystemGestureData e )
        {
            // System gestures are only forwarded to SystemGesture subscribers.
            if( SystemGesture != null )
            {
                SystemGesture( this, e );
            }
        }

        private void Overlay_ApplicationGesture( object sender, ApplicationGestureEventArgs e )
        {
            this.OnOverlayApplicationGesture(e);
        }

        protected virtual void OnOverlayApplicationGesture( ApplicationGestureEventArgs e )
        {
            // Subscribers run first and can set Handled to stop the built-in handling below.
            if( ApplicationGesture != null )
            {
                ApplicationGesture( this, e );
            }

            // The built-in action needs a strong recognition, a single gesture stroke that still
            // exists, a Scratchout gesture and the pen mode.
            if (!e.Handled &&
                 e.Confidence == RecognitionConfidence.Strong &&
                 e.Strokes.Count == 1 &&
                 !e.Strokes[0].Deleted)
            {

                switch (e.Gesture)
                {
                    case Microsoft.Ink.ApplicationGesture.Scratchout:
                        if (this.StylusMode is PenMode)
                        {
                            // Scratch-out erase as one undo step: strokes meeting the gesture's
                            // bounding box by at least 30 percent are selected, the selection
                            // change is recorded with ChangeSelection, and Delete removes them, so
                            // one undo restores both the strokes and the previous selection.
                            this.BeginEditBatch();
                            Rectangle rect = e.Strokes.GetBoundingBox();
                            Strokes s = this.Ink.HitTest(rect, 30.0f);
                            ChangeSelection c = new ChangeSelection(this);
                            Selection oldSelection = this.Selection;
                            this.SelectStrokes(s);
                            c.Do(oldSelection, this.Selection);
                            PushEdit(c);
                            Delete();
                            this.EndEditBatch();
                            this.Invalidate();
                            e.Handled = true;
                        }
                        break;
                }
            }
        }
        private void Overlay_CustomStylusDataAdded( object sender, CustomStylusData e )
        {
            this.OnOverlayCustomStylusDataAdded(e);
        }

        protected virtual void OnOverlayCustomStylusDataAdded( CustomStylusData e )
        {
        }

        private void Overlay_StrokeAdding( object sender, EventArgs e )
        {
            this.OnOverlayStrokeAdding();
        }

        protected virtual void OnOverlayStrokeAdding()
        {
            this.OnStrokesAdding( EventArgs.Empty );
        }

        private void Overlay_StrokeAdded( object sender, StrokeEventArgs e )
        {
            this.OnOverlayStrokeAdded( e.Stroke );
        }

        protected virtual void OnOverlayStrokeAdded( Stroke stroke )
        {
            // Every stroke collected by the overlay is recorded as an insertion, undoable on its
            // own or as part of an open batch, then StrokesAdded is raised with it as a selection.
            EditStrokes cmd = new EditStrokes( this );
            StrokeSelection selection = cmd.Inserted(stroke) as StrokeSelection;
            this.PushEdit( cmd );
            this.OnStrokesAdded( new StrokeSelectionEventArgs( selection ) );
        }

        private void Overlay_StrokeDeleting( object sender, StrokeEventArgs e )
        {
            // The first deletion during an eraser pass opens a batch that OnOverlayErased closes,
            // so everything one eraser contact removes or splits undoes in one step; fErased keeps
            // the batch from being opened twice.
            if( fErasing && !fErased )
            {
                this.BeginEditBatch();
                fErased = true;
            }

            this.OnOverlayStrokeDeleting( e.Stroke );
            // The stroke's area is repainted so it vanishes from the custom painting.
            this.Overlay.Invalidate( e.Stroke.GetBoundingBox() );
        }

        protected virtual void OnOverlayStrokeDeleting( Stroke stroke )
        {
            EditStrokes cmd = new EditStrokes( this );
            // Recorded as an EditStrokes deletion and reported through StrokesDeleting.
            StrokeSelection selection = cmd.Deleting(stroke) as StrokeSelection;
            this.PushEdit( cmd );
            this.OnStrokesDeleting( new StrokeSelectionEventArgs( selection ) );
        }

        private void Overlay_StrokeDeleted( object sender, EventArgs e )
        {
            this.OnOverlayStrokeDeleted();
        }

        protected virtual void OnOverlayStrokeDeleted()
        {
            this.OnStrokesDeleted( EventArgs.Empty );
        }

        private void Overlay_StrokeSplitting( object sender, StrokeEventArgs e )
        {
            // Splitting during an erase opens the erase batch the same way as deleting.
            if( fErasing && !fErased )
            {
                this.BeginEditBatch();
                fErased = true;
            }

            this.OnOverlayStrokeSplitting( e.Stroke );
            this.Overlay.Invalidate( e.Stroke.GetBoundingBox() );
        }

        protected virtual void OnOverlayStrokeSplitting( Stroke stroke )
        {
            EditStrokes cmd = new EditStrokes( this );
            // A split is recorded as deleting the original stroke; StrokesAdding is raised too
            // because the pieces are inserted in OnOverlayStrokeSplit.
            StrokeSelection selection = cmd.Deleting(stroke) as StrokeSelection;
            this.PushEdit( cmd );

            StrokeSelectionEventArgs e = new StrokeSelectionEventArgs( selection );
            this.OnStrokesDeleting( e );
            this.OnStrokesAdding( EventArgs.Empty );
        }

        private void Overlay_StrokeSplit( object sender, StrokesEventArgs e )
        {
            this.OnOverlayStrokeSplit( e.Strokes );
            this.Overlay.Invalidate( e.Strokes.GetBoundingBox() );
        }

        protected virtual void OnOverlayStrokeSplit( Strokes strokes )
        {
            // Completes the StrokesDeleting raised at splitting time, then records each piece as
            // an insertion inside a nested batch, so the pieces undo together and, during an
            // erase, join the erase batch. A split into no pieces records nothing more.
            this.OnStrokesDeleted( EventArgs.Empty );

            if( strokes.Count > 0 )
            {
                this.BeginEditBatch();
                foreach( Stroke stroke in strokes )
                {
                    EditStrokes cmd = new EditStrokes(this);
                    StrokeSelection selection = cmd.Inserted(stroke) as StrokeSelection;
                    this.PushEdit( cmd );
                    this.OnStrokesAdded( new StrokeSelectionEventArgs( selection ) );
                }
                this.EndEditBatch();
            }
        }

        private void Overlay_Erasing( object sender, EventArgs e )
        {
            // Starts an eraser pass; no batch is opened until something is actually deleted or
            // split.
            fErasing = true;
            fErased = false;
            this.OnOverlayErasing();
        }

        protected virtual void OnOverlayErasing()
        {
        }

        private void Overlay_EraserRectangles( object sender, EraserEventArgs e )
        {
            this.OnOverlayEraserRectangles( e.Rectangles );
        }

        protected virtual void OnOverlayEraserRectangles( Rectangle[] rectangles )
        {
        }

        private void Overlay_Erased( object sender, EraserEventArgs e )
        {
            this.OnOverlayErased( e.Rectangles );
        }

        protected virtual void OnOverlayErased( Rectangle[] rectangles )
        {
            // Closes the batch only if one was opened, keeping BeginEditBatch and EndEditBatch
            // paired, then repaints.
            if( fErased )
            {
                this.EndEditBatch();
                this.Invalidate();
            }
            fErasing = false;
            fErased = false;
        }

        private void Overlay_ModeChanging( object sender, EventArgs e )
        {
            this.OnOverlayModeChanging();
        }

        protected virtual void OnOverlayModeChanging()
        {
        }

        private void Overlay_ModeChanged( object sender, EventArgs e )
        {
            this.OnOverlayModeChanged();
        }

        protected virtual void OnOverlayModeChanged()
        {
        }
        #region Menu handling

        /// <summary>
        /// Handle the notification that the user
        /// wants to cut the current selection.
        /// </summary>
        /// <param name="sender">The "Cut" menu item</param>
        /// <param name="e">Event parameters</param>
        private void CutMenu_Click(object sender, System.EventArgs e)
        {
            // The menu handlers call the public methods, which check their own Can* conditions.
            this.Cut();
        }

        private void CopyMenu_Click(object sender, System.EventArgs e)
        {
            this.Copy();
        }

        private void PasteMenu_Click(object sender, System.EventArgs e)
        {
            this.Paste();
        }

        private void DeleteMenu_Click(object sender, System.EventArgs e)
        {
            this.Delete();
        }

        private void UndoMenu_Click(object sender, System.EventArgs e)
        {
            this.Undo();
        }

        private void RedoMenu_Click(object sender, System.EventArgs e)
        {
            this.Redo();
        }
        #endregion

        /// <summary>
        /// Starts drawing the tracking rectangle.
        /// </summary>
        protected void StartDrawingTrackingRectangle()
        {
            // Calling the tick handler directly draws the first outline now and starts the timer.
            this.TrackingRectangleTimer_Tick(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stops drawing the tracking rectangle.
        /// </summary>
        protected void StopDrawingTrackingRectangle()
        {
            // Drawing the last rectangle a second time erases it, since the focus rectangle
            // inverts pixels; clearing fLastTrackingRectangle then tells OnPaint there is nothing
            // to restore.
            fTrackingRectangleTimer.Stop();
            if (!fLastTrackingRectangle.IsEmpty)
            {
                using (Graphics g = this.CreateGraphics())
                {
                    DrawTrackingRectangle( g, fLastTrackingRectangle );
                }
            }

            fLastTrackingRectangle = Rectangle.Empty;
        }

        protected bool IsDrawingTrackingRectangle
        {
            get { return !fLastTrackingRectangle.IsEmpty; }
        }

        private void DrawTrackingRectangle( Graphics graphics, Rectangle rectangle )
        {
            // The rectangle is converted to pixels and drawn through the device-context handle,
            // which is released before the Graphics is used again; fLastTrackingRectangle records
            // what is now on screen.
            IntPtr hdc = graphics.GetHdc();
            Rectangle rect = this.Overlay.InkSpaceToPixel(rectangle);
            Win32.RECT RECT = new Win32.RECT();
            RECT.left = rect.Left;
            RECT.top = rect.Top;
            RECT.right = rect.Right;
            RECT.bottom = rect.Bottom;
            Win32.DrawFocusRect(hdc, ref RECT);
            graphics.ReleaseHdc(hdc);

            fLastTrackingRectangle = rectangle;
        }

        private void TrackingRectangleTimer_Tick(object sender, System.EventArgs e)
        {
            // The timer is stopped during the redraw and restarted afterwards, so ticks never
            // overlap. Only a changed rectangle is redrawn: the old outline is drawn again to
            // erase it, then the new one.
            fTrackingRectangleTimer.Stop();
            if (!object.Equals(fLastTrackingRectangle, fTrackingRectangle))
            {
                using (Graphics g = this.CreateGraphics())
                {
                    if (!fLastTrackingRectangle.IsEmpty)
                    {
                        this.DrawTrackingRectangle( g, fLastTrackingRectangle );
                    }
                    this.DrawTrackingRectangle( g, fTrackingRectangle );
                }
            }
            fTrackingRectangleTimer.Start();
        }
        
        private void LassoSelectionTimer_Tick(object sender, System.EventArgs e)
        {
            // The preview needs at least three points and replaces the selection only when it
            // differs. The lasso line is hidden while Update repaints the area at once, then shown
            // again and the overlay refreshed so the lasso stays over the new highlight.
            fLassoSelectionTimer.Stop();
            if (fLassoPoints.Count > 2)
            {
                Selection temp
                    = CreateSelectionFromLasso((Point[]) fLassoPoints.ToArray(typeof(Point)), false);
                if (!object.Equals(this.Selection, temp))
                {
                    this.Selection = temp;
                    fOverlay.LassoRenderer.DrawLine = false;
                    Rectangle overlayRect = Rectangle.Empty;
                    foreach (Point p in this.fLassoPoints)
                    {
                        Rectangle rect
                             = Rectangle.FromLTRB(p.X, p.Y, p.X + 1, p.Y + 1);
                        if (overlayRect.IsEmpty)
                        {
                            overlayRect = rect;
                        }
                        else
                        {
                            overlayRect
                                 = Rectangle.Union(overlayRect, rect);
                        }
                    }
                    this.Overlay.Invalidate(overlayRect);
                    this.Update();
                    fOverlay.LassoRenderer.DrawLine = true;
                    this.Overlay.Refresh();
                }
            }
            fLassoSelectionTimer.Start();
        }

        private void ContextMenu_Popup(object sender, System.EventArgs e)
        {
            // Arrow cursor while the menu is open; fContextMenuPopped stops the next stylus-up
            // from resetting it.
            this.Cursor = Cursors.Arrow;

            this.fCutMenu.Enabled = this.CanCut();
            this.fCopyMenu.Enabled = this.CanCopy();
            this.fPasteMenu.Enabled = this.CanPaste();
            this.fDeleteMenu.Enabled = this.CanDelete();
            this.fUndoMenu.Enabled = this.CanUndo();
            this.fRedoMenu.Enabled = this.CanRedo();
            fContextMenuPopped = true;
        }

        protected override void WndProc (ref Message m)
        {
            // WM_MOUSEACTIVATE gets default processing first and is then adjusted: an unfocused
            // control takes focus when the click activates the window, and a focused one always
            // answers MA_ACTIVATE so the click is kept, which MA_ACTIVATEANDEAT would discard.
            base.WndProc (ref m);
            if (m.Msg == WM_MOUSEACTIVATE)
            {
                if (!this.Focused)
                {
                    if (m.Result == (IntPtr)MA_ACTIVATE ||
                         m.Result == (IntPtr)MA_ACTIVATEANDEAT)
                    {
                        this.Focus();
                    }
                }
                else
                {
                    m.Result = (IntPtr)MA_ACTIVATE;
                }
            }
        }

        /// <summary>
        /// Gets a hashtable that maps ink strokes to
        /// properties that are used to track application
        /// data that is associated with individual ink
        /// strokes.
        /// </summary>
        internal Hashtable StrokeMap
        {
            get { return fStrokeMap; }
        }

        internal void InternalStrokesAdding()
        {
            this.OnStrokesAdding( EventArgs.Empty );
        }

        internal void InternalStrokesAdded( Strokes strokes )
        {
            // These helpers let edit operations raise the stroke events, with the strokes wrapped
            // as a StrokeSelection over fInkIds.
            StrokeSelection selection = StrokeSelection.CreateSelection( fInkIds, strokes );
            this.OnStrokesAdded( new StrokeSelectionEventArgs( selection ) );
        }

        internal void InternalStrokesDeleting( Strokes strokes )
        {
            StrokeSelection selection = StrokeSelection.CreateSelection( fInkIds, strokes );
            this.OnStrokesDeleting( new StrokeSelectionEventArgs( selection ) );
        }

        internal void InternalStrokesDeleted()
        {
            this.OnStrokesDeleted( EventArgs.Empty );
        }

        internal void InternalStrokesMoving( Strokes strokes )
        {
            StrokeSelection selection = StrokeSelection.CreateSelection( fInkIds, strokes );
            this.OnStrokesMoving( new StrokeSelectionEventArgs( selection ) );
        }

        internal void InternalStrokesMoved( Strokes strokes )
        {
            StrokeSelection selection = StrokeSelection.CreateSelection( fInkIds, strokes );
            this.OnStrokesMoved( new StrokeSelectionEventArgs( selection ) );
        }

        public virtual bool GetCommandStatus( Command command )
        {
            // Cut, copy, paste, delete, undo and redo report their Can* state; selection commands
            // are always available, and unknown commands return false.
            if( command is CutCommand )
            {
                return CanCut();
            }
            else if( command is CopyCommand )
            {
                return CanCopy();
            }
            else if( command is PasteCommand )
            {
                return CanPaste();
            }
            else if( command is DeleteCommand )
            {
                return CanDelete();
            }
            else if( command is UndoCommand )
            {
                return CanUndo();
            }
            else if( command is RedoCommand )
            {
                return CanRedo();
            }
            else if( command is SelectNoneCommand ||
                     command is SelectPageCommand ||
                     command is SelectAllCommand )
            {
                return true;
            }
            else if( command is FormatCommand )
            {
                // For a FormatCommand the State is filled from the first selected stroke, then
                // each property that differs on any other stroke has its Valid flag cleared,
                // marking it as mixed.
                Strokes ss = GetSelectionStrokes( this.Selection );
                Format f = ( command as FormatCommand ).State;

                if( ss != null && ss.Count > 0 )
                {
                    FormatFlags firstStyle = Garviria.OnCourse.Ink.Format.GetStyle( ss[0].DrawingAttributes );

                    f.Bold = ( firstStyle & FormatFlags.Bold ) != 0;
                    f.Italic = ( firstStyle & FormatFlags.Italic ) != 0;
                    f.Color = ss[0].DrawingAttributes.Color;
                    f.Size = new Size((int) ss[0].DrawingAttributes.Width,
                                  (int) ss[0].DrawingAttributes.Height);
                    f.PenTip = ss[0].DrawingAttributes.PenTip;

                    // Reverse engineer the actual size (otherwise it takes the bold modifier
                    // into account).
                    if( ( firstStyle & FormatFlags.Bold ) != 0 )
                    {
                        // Widths of bold strokes are divided by 1.5 before reporting or comparing:
                        // a bold stroke of width 60 reports 40. Height is used as stored.
                        f.Size = new Size( (int) ( f.Size.Width / 1.5f ), f.Size.Height );
                    }

                    foreach( Stroke s in ss )
                    {
                        FormatFlags style = Garviria.OnCourse.Ink.Format.GetStyle( s.DrawingAttributes );

                        if( ( style & FormatFlags.Bold ) != ( firstStyle & FormatFlags.Bold ) )
                        {
                            f.Bold = false;
                            f.BoldValid = false;
                        }
                        if( ( style & FormatFlags.Italic ) != ( firstStyle & FormatFlags.Italic ) )
                        {
                            f.Italic = false;
                            f.ItalicValid = false;
                        }
                        if( s.DrawingAttributes.Color != f.Color )
                        {
                            // Once colors differ, f.Color becomes Empty, so every later stroke
                            // also compares unequal and ColorValid stays false.
                            f.Color = Color.Empty;
                            f.ColorValid = false;
                        }
                        Size size = new Size((int) s.DrawingAttributes.Width,
                                         (int) s.DrawingAttributes.Height);
                        if( ( style & FormatFlags.Bold ) != 0 )
                        {
                            size.Width = (int) ( size.Width / 1.5f );
                        }
                        if( size != f.Size )
                        {
                            f.SizeValid = false;
                        }
                        if( s.DrawingAttributes.PenTip != f.PenTip )
                        {
                            f.PenTipValid = false;
                        }
                    }
                }
                else
                {
                    // With nothing selected the state shows the overlay's default pen, and the
                    // bold and italic fields keep what the command held.
                    f.Color = this.Overlay.DefaultDrawingAttributes.Color;
                    f.Size = new Size((int) this.Overlay.DefaultDrawingAttributes.Width,
                                  (int) this.Overlay.DefaultDrawingAttributes.Height);
                    f.PenTip = this.Overlay.DefaultDrawingAttributes.PenTip;
                }

                (command as FormatCommand).EnabledProperties
                    = FormatFlags.Bold | FormatFlags.Italic
                        | FormatFlags.Size | FormatFlags.Color
                        | FormatFlags.PenTip;
                // All five properties are reported as editable whether or not anything is
                // selected.
                return true;
            }

            return false;
        }

        public virtual void ExecuteCommand( Command command )
        {
            // Dispatches by command type; select-page is handled the same as select-all, and
            // unknown commands are ignored.
            if( command is CutCommand )
            {
                this.Cut();
            }
            else if( command is CopyCommand )
            {
                this.Copy();
            }
            else if( command is PasteCommand )
            {
                this.Paste();
            }
            else if( command is DeleteCommand )
            {
                this.Delete();
            }
            else if( command is UndoCommand )
            {
                this.Undo();
            }
            else if( command is RedoCommand )
            {
                this.Redo();
            }
            else if( command is FormatCommand )
            {
                this.Format( (command as FormatCommand).State );
            }
            else if( command is SelectNoneCommand )
            {
                this.SelectNone();
            }
            else if( command is SelectPageCommand ||
                     command is SelectAllCommand  )
            {
                this.SelectAll();
            }
        }

        protected virtual void OnMouseTimer( int x, int y )
        {
            // Runs only when the pointer has moved since the last evaluation.
            if (fLastMousePoint.X != x || fLastMousePoint.Y != y)
            {
                fLastMousePoint = new Point(x, y);

                Point point = this.Overlay.PixelToInkSpace(new Point(x, y));
                // Hovering with the stylus up only toggles the overlay: over the selection or a
                // handle it is switched off with fDeactivatedBySelection false, elsewhere a
                // hover-caused deactivation is undone, and a selection-caused one is left in
                // place.
                if (!this.Overlay.IsStylusDown)
                {
                    if (ShouldDeactivateOverlay(point))
                    {
                        if (this.Overlay.Activated)
                        {
                            fDeactivatedBySelection = false;
                            this.Overlay.Activated = false;
                        }
                    }
                    else
                    {
                        if ( !this.Overlay.Activated && !fDeactivatedBySelection)
                        {
                           this.Overlay.Activated = true;
                        }
                    }
                }
                else
                {
                    // PixelMapX and PixelMapY, built with the current zoom from Scale, turn system
                    // pixel sizes into ink units for the thresholds below.
                    Graphics g = this.CreateGraphics();
                    PixelMapX mapX = new PixelMapX(g, Scale() );
                    PixelMapY mapY = new PixelMapY(g, Scale() );
                    switch (fTrackingState)
                    {
                        case TrackingState.Moving:
                            // A move turns into a drag only once the pen has travelled further
                            // than the system drag size from the down point on either axis.
                            if (Math.Abs(point.X - fTrackingPoint.X) > mapX.P2H(SystemInformation.DragSize.Width) ||
                                Math.Abs(point.Y - fTrackingPoint.Y) > mapY.P2H(SystemInformation.DragSize.Height))
                            {
                                CancelEventArgs args = new CancelEventArgs();
                                OnSelectionDragging(args);
                                if (!args.Cancel)
                                {
                                    IDataObject data = this.GetDataObject();
                                    if (data == null) { OnSelectionDragged(EventArgs.Empty); break; }// don't drag whitespace selection.
                                    fTrackingRectangle = fSelectionBoundingBoxNoBuffer;
                                    fTrackingRectangle.Offset(point.X - fTrackingPoint.X,
                                                              point.Y - fTrackingPoint.Y);
                                    fTrackingState = TrackingState.Dragging;

                                    // DoDragDrop blocks until the drop or cancel; OnDragEnter,
                                    // OnDragOver and OnDragDrop run meanwhile, and the move is
                                    // committed in OnDragDrop. Afterwards all tracking state is
                                    // reset and SelectionDragged clears fDragging.
                                    DragDropEffects result = DoDragDrop(data, DragDropEffects.Copy | DragDropEffects.Move);

                                    fTrackingState = TrackingState.None;
                                    OnSelectionDragged(EventArgs.Empty);
                                    this.StopDrawingTrackingRectangle();
                                    fTrackingHit = SelectionHitResult.None;

                                    fTrackingRectangle = new Rectangle(0, 0, 0, 0);
                                    fTrackingPoint = new Point(0, 0);
                                }
                            }
                            break;

                        case TrackingState.Sizing:

                            // Handles sit on the buffered box but the tracking rectangle is the
                            // unbuffered one, so the pointer is pulled in by SELECTION_BUFFER.
                            // Example: grabbing the East handle at Right + 128 gives a point
                            // exactly on Right, so putting the pen down alone changes nothing.
                            switch (fTrackingHit)
                            {
                                case SelectionHitResult.West:
                                case SelectionHitResult.NorthWest:
                                case SelectionHitResult.SouthWest:
                                    point.X += SELECTION_BUFFER;
                                    break;
                                case SelectionHitResult.East:
                                case SelectionHitResult.SouthEast:
                                case SelectionHitResult.NorthEast:
                                    point.X -= SELECTION_BUFFER;
                                    break;
                            }
                            switch (fTrackingHit)
                            {
                                case SelectionHitResult.North:
                                case SelectionHitResult.NorthEast:
                                case SelectionHitResult.NorthWest:
                                    point.Y += SELECTION_BUFFER;
                                    break;
                                case SelectionHitResult.South:
                                case SelectionHitResult.SouthWest:
                                case SelectionHitResult.SouthEast:
                                    point.Y -= SELECTION_BUFFER;
                                    break;
                            }

                            // The rectangle is recomputed only when the change moves at least one
                            // pixel on screen.
                            if( Overlay.InkSpaceToPixel( fTrackingPoint ) != Overlay.InkSpaceToPixel( point ) )
                            {
                                fTrackingPoint = point;
                                  
                                Rectangle newRect = new Rectangle(0, 0, 0, 0);
                                // Corner resizes keep the aspect ratio: tanangle is width over
                                // height, tanangle2 height over width. Each intercept is where a
                                // line of slope plus or minus height/width crosses the Y axis, one
                                // through the box corner and one through the pointer; comparing
                                // them tells which side of the diagonal the pointer is on, and so
                                // whether X or Y drives the size.
                                double tanangle = (double)fTrackingRectangle.Width / (double)fTrackingRectangle.Height;
                                double tanangle2 = (double)fTrackingRectangle.Height / (double)fTrackingRectangle.Width;
                                int interceptright = fTrackingRectangle.Bottom - (int)((double)fTrackingRectangle.Right * tanangle2);
                                int interceptPointright = point.Y - (int)((double)point.X * tanangle2);
                                int interceptleft = fTrackingRectangle.Top - (int)((double)fTrackingRectangle.Right * -tanangle2);
                                int interceptPointleft = point.Y - (int)((double)point.X * -tanangle2);

                                switch (fTrackingHit)
                                {
                                    // SouthEast keeps left and top fixed. Example: box at (0, 0)
                                    // size 1000 x 500 gives interceptright 0; pointer (1200, 550)
                                    // has intercept -50, so width 1200 and height 500 + 200 * 0.5
                                    // = 600; pointer (1100, 700) has intercept 150, so height 700
                                    // and width 1000 + 200 * 2 = 1400.
                                    case SelectionHitResult.SouthEast: //2
                                        if (interceptPointright < interceptright)
                                        {
                                            newRect = new Rectangle(
                                                           fTrackingRectangle.Left, 
                                                           fTrackingRectangle.Top,
                                                           point.X - fTrackingRectangle.Left, 
                                                           (int)((double)fTrackingRectangle.Height + 
                                                           ((double)point.X - (double)fTrackingRectangle.Right) * tanangle2));
                                        }
                                        else
                                        {
                                            newRect = new Rectangle(
                                                           fTrackingRectangle.Left, 
                                                           fTrackingRectangle.Top,
                                                           (int)((double)fTrackingRectangle.Width +
                                                           ((double)point.Y - (double)fTrackingRectangle.Bottom) * tanangle),
                                                           point.Y - fTrackingRectangle.Top);
                                        }
                                        break;
                                    // NorthEast uses the other diagonal, slope minus height/width
                                    // through the top-right corner, and moves the top edge while
                                    // the left and bottom edges stay fixed.
                                    case SelectionHitResult.NorthEast: //3
                                        if (interceptPointleft > interceptleft)
                                        {
                                            int deltatop = (int)(((double)point.X - (double)fTrackingRectangle.Right) * tanangle2);
                                            newRect = new Rectangle(
                                                           fTrackingRectangle.Left,
                                                           (int)((double)fTrackingRectangle.Top - (double)deltatop),
                                                           point.X - fTrackingRectangle.Left, 
                                                           (int)((double)fTrackingRectangle.Height + (double)deltatop));
                                        }
                                        else
                                        {
                                            newRect = new Rectangle(
                                                           fTrackingRectangle.Left, 
                                                           point.Y,
                                                           (int)((double)fTrackingRectangle.Width - 
                                                           ((double)point.Y - (double)fTrackingRectangle.Top) * tanangle),
                                                           (int)((double)fTrackingRectangle.Height + 
                                                           ((double)fTrackingRectangle.Top - (double)point.Y)));
                                        }
                                        break;
                                    // NorthWest keeps the right and bottom edges fixed and moves
                                    // the left and top edges together along the box's diagonal.
                                    case SelectionHitResult.NorthWest: //1
                                        if (interceptPointright > interceptright)
                                        {
                                            int deltata = (int)(((double)point.X - (double)fTrackingRectangle.Left) * tanangle2);
                                            newRect = new Rectangle(
                                                           point.X,
                                                           (int)((double)fTrackingRectangle.Top + (double)deltata),
                                                           (int)((double)fTrackingRectangle.Width + ((double)fTrackingRectangle.Left - (double)point.X)), 
                                                           (int)((double)fTrackingRectangle.Height - (double)deltata));
                                        }
                                        else
                                        {
                                            int deltata = (int)(((double)point.Y - (double)fTrackingRectangle.Top) * tanangle);
                                            newRect = new Rectangle(
                                                           fTrackingRectangle.Left + deltata,
                                                           point.Y,
                                                           fTrackingRectangle.Right - (fTrackingRectangle.Left + deltata),
                                                           (int)(fTrackingRectangle.Height + (fTrackingRectangle.Top - point.Y)));
                                        }
                                        break;
                                    // SouthWest keeps the right and top edges fixed, comparing
                                    // against the same diagonal as NorthEast.
                                    case SelectionHitResult.SouthWest: //4
                                        if (interceptPointleft < interceptleft)
                                        {
                                            newRect = new Rectangle(
                                                           point.X, 
                                                           fTrackingRectangle.Top,
                                                           fTrackingRectangle.Right - point.X,
                                                           (int)((double)fTrackingRectangle.Height - 
                                                           ((double)point.X - (double)fTrackingRectangle.Left) * tanangle2));
                                        }
                                        else
                                        {
                                            int deltabl = (int)(((double)point.Y - (double)fTrackingRectangle.Bottom) * tanangle);
                                            newRect = new Rectangle(
                                                           fTrackingRectangle.Left - deltabl,
                                                           fTrackingRectangle.Top,
                                                           (int)(fTrackingRectangle.Width + deltabl),
                                                           (int)(fTrackingRectangle.Height + ((double)point.Y - (double)fTrackingRectangle.Bottom)));
                                        }
                                        break;

                                    // Edge handles change one dimension only, so they stretch the
                                    // selection without keeping its aspect ratio; the opposite
                                    // edge stays put.
                                    case SelectionHitResult.East:
                                        newRect = new Rectangle(
                                                       fTrackingRectangle.X, 
                                                       fTrackingRectangle.Y,
                                                       fTrackingRectangle.Width + (point.X - fTrackingRectangle.Right),
                                                       fTrackingRectangle.Height);
                                        break;
                                    case SelectionHitResult.West:
                                        newRect = new Rectangle(
                                                       point.X, 
                                                       fTrackingRectangle.Y,
                                                       fTrackingRectangle.Width + (fTrackingRectangle.Left - point.X),
                                                       fTrackingRectangle.Height);
                                        break;
                                    case SelectionHitResult.North:
                                        newRect = new Rectangle(
                                                       fTrackingRectangle.X, 
                                                       point.Y,
                                                       fTrackingRectangle.Width,
                                                       fTrackingRectangle.Height + (fTrackingRectangle.Y - point.Y));
                                        break;
                                    case SelectionHitResult.South:
                                        newRect = new Rectangle(
                                                       fTrackingRectangle.X,
                                                       fTrackingRectangle.Y,
                                                       fTrackingRectangle.Width,
                                                       fTrackingRectangle.Height + (point.Y - fTrackingRectangle.Bottom));
                                        break;
                                }


                                // A size is accepted only if both sides exceed twice the system
                                // border size in ink units; otherwise the previous rectangle
                                // stays, so it cannot collapse or turn inside out.
                                if (newRect.Width > mapX.P2H(SystemInformation.BorderSize.Width * 2) &&
                                    newRect.Height > mapY.P2H(SystemInformation.BorderSize.Height * 2))
                                {
                                    fTrackingRectangle = newRect;
                                }
                            }
                            break;
                    }
                    g.Dispose();
                }

                // The cursor is refreshed after every evaluated move, whether hovering or
                // tracking.
                UpdateCursor( x, y );
            }
        }

        private void MouseTimer_Tick(object sender, System.EventArgs e)
        {
            // The tick stops the timer and returns at once if it was already stopped, for example
            // by OnMouseLeave.
            if (fMouseTimer.Enabled)
            {
                fMouseTimer.Stop();
            }
            else
            {
                return;
            }

            if (!this.IsDisposed)
            {
                this.OnMouseTimer( fMousePoint.X, fMousePoint.Y );
                
                // While the stylus is down the timer keeps restarting itself, so tracking
                // continues even without new mouse moves; when hovering only OnMouseMove restarts
                // it.
                if (fStylusDown)
                {
                    fMouseTimer.Start();
                }
            }
        }

        #region Fields
        /// <summary>
        /// Padding in ink units around the selection box, which is also the offset between a
        /// handle's center and the edge it resizes.
        /// </summary>
        private const int SELECTION_BUFFER = 128;
        /// <summary>
        /// Side of a corner handle in ink units; edge handles are 6/7 of this.
        /// </summary>
        private const int HANDLE_SIZE = 200;
        /// <summary>
        /// Distance in ink units that one arrow or Tab press moves the selection.
        /// </summary>
        private const int MOVE_DISTANCE = 952;

        /// <summary>
        /// Win32 window style bits that CreateParams adds for the two border styles.
        /// </summary>
        private const int WS_BORDER = 0x00800000;
        private const int WS_EX_CLIENTEDGE = 0x00000200;
        /// <summary>
        /// Win32 mouse-activation message and the activation results WndProc tests for and returns.
        /// </summary>
        private const int WM_MOUSEACTIVATE = 0x0021;
        private const int MA_ACTIVATE = 1;
        private const int MA_ACTIVATEANDEAT = 2;

        private RtsOverlay fOverlay;
        private InkIds fInkIds;
        private BorderStyle fBorderStyle;
        /// <summary>
        /// Current selection; replaced only through the Selection setter, except for the reset in
        /// the Ink setter.
        /// </summary>
        private Selection fSelection;
        private StylusState fStylusState;
        /// <summary>
        /// Undo history with the newest entry at the back; each entry's Size counts toward
        /// fUndoSize.
        /// </summary>
        private EditBatch fUndoBuffer;
        private EditBatch fRedoBuffer;
        /// <summary>
        /// Batch collecting edits between BeginEditBatch and the matching EndEditBatch; null when
        /// none is open.
        /// </summary>
        private EditBatch fBatchCmd;
        private Hashtable fStrokeMap;

        private bool fHideSelection = true; // whether to hide grab handles & highlights

        private System.ComponentModel.IContainer components = null;
        
        /// <summary>
        /// Holds the enabled application gestures.
        /// </summary>
        private ArrayList fHandledApplicationGestures = new ArrayList();

        /// <summary>
        /// Used to render ink stokes.
        /// </summary>
        private Microsoft.Ink.Renderer fRenderer = new Microsoft.Ink.Renderer();

        /// <summary>
        /// Context menu and its items; Popup enables each item from the matching Can* method.
        /// </summary>
        private ContextMenu fContextMenu;
        private MenuItem fCutMenu;
        private MenuItem fCopyMenu;
        private MenuItem fPasteMenu;
        private MenuItem fDeleteMenu;
        private MenuItem fUndoMenu;
        private MenuItem fRedoMenu;

        /// <summary>
        /// Sum of the Size of every undo entry, kept in step by PushEdit, EndEditBatch, Undo, Redo
        /// and PopEdit.
        /// </summary>
        private int fUndoSize = 0;
        /// <summary>
        /// Trimming limit for fUndoSize, applied only while more than fMinUndoCount entries remain.
        /// </summary>
        private int fMaxUndoSize = 1000000;
        private int fMinUndoCount = 5;
        /// <summary>
        /// Nesting depth of BeginEditBatch calls.
        /// </summary>
        private int fBatch = 0;
        /// <summary>
        /// Dirty count read by Modified; zero means unmodified.
        /// </summary>
        private int fDirty = 0;

        private Point fLastAutoScrollPos = new Point(-1, -1);

        /// <summary>
        /// Whether an eraser is currently erasing.
        /// </summary>
        private bool fErasing = false;

        /// <summary>
        /// Whether an eraser has currently erased.
        /// </summary>
        private bool fErased = false;

        /// <summary>
        /// Set when the context menu opens during a stylus contact, so stylus-up leaves the arrow
        /// cursor.
        /// </summary>
        private bool fContextMenuPopped = false;

        /// <summary>
        /// Unbuffered box used for moving, resizing and drag offsets; the next field is the same
        /// box inflated by SELECTION_BUFFER for display and hit testing.
        /// </summary>
        private Rectangle fSelectionBoundingBoxNoBuffer = Rectangle.Empty;
        private Rectangle fSelectionBoundingBox = Rectangle.Empty;

        /// <summary>
        /// HandleRectangle entries built by UpdateSelectionBoundingBox, in ink units.
        /// </summary>
        private ArrayList fSizingRectangles = new ArrayList();
        /// <summary>
        /// What the current stylus contact is doing to the selection, and which handle it grabbed
        /// when sizing.
        /// </summary>
        private TrackingState fTrackingState = TrackingState.None;
        private SelectionHitResult fTrackingHit = SelectionHitResult.None;

        /// <summary>
        /// Latest pointer position in client pixels and the last one OnMouseTimer evaluated.
        /// </summary>
        private Timer fMouseTimer;
        private Point fMousePoint;
        private Point fLastMousePoint;

        /// <summary>
        /// fLastTrackingRectangle is the outline now on screen, empty when none; fTrackingRectangle
        /// is the one the timer draws next; both are in ink units.
        /// </summary>
        private Rectangle fLastTrackingRectangle = Rectangle.Empty;
        private Rectangle fTrackingRectangle = Rectangle.Empty;
        /// <summary>
        /// Ink point where the move or resize began, advanced as sizing proceeds.
        /// </summary>
        private Point fTrackingPoint = Point.Empty;
        /// <summary>
        /// True when the overlay was switched off because a selection exists in a writing mode,
        /// false when hovering over the selection switched it off; different events undo the two
        /// causes.
        /// </summary>
        private bool fDeactivatedBySelection = true;
        /// <summary>
        /// True from an accepted SelectionDragging until SelectionDragged; makes the drag events
        /// move instead of copy.
        /// </summary>
        private bool fDragging = false;

        /// <summary>
        /// Points of the lasso in progress, read by the preview timer.
        /// </summary>
        private ArrayList fLassoPoints = new ArrayList();
        private Timer fTrackingRectangleTimer;
        private Timer fLassoSelectionTimer;

        /// <summary>
        /// Whether a stylus contact is in progress; drives drag continuation and mouse-timer
        /// polling.
        /// </summary>
        private bool fStylusDown = false;

        /// <summary>
        /// Every gesture that AllGestures enables and that IsApplicationGestureEnabled checks.
        /// </summary>
        private static ApplicationGesture[] ALL_GESTURES = new ApplicationGesture[] {
            Microsoft.Ink.ApplicationGesture.Scratchout,
            Microsoft.Ink.ApplicationGesture.Triangle,
            Microsoft.Ink.ApplicationGesture.Square,
            Microsoft.Ink.ApplicationGesture.Star,
            Microsoft.Ink.ApplicationGesture.Check,
            Microsoft.Ink.ApplicationGesture.Curlicue,
            Microsoft.Ink.ApplicationGesture.DoubleCurlicue,
            Microsoft.Ink.ApplicationGesture.Circle,
            Microsoft.Ink.ApplicationGesture.DoubleCircle,
            Microsoft.Ink.ApplicationGesture.SemiCircleLeft,
            Microsoft.Ink.ApplicationGesture.SemiCircleRight,
            Microsoft.Ink.ApplicationGesture.ChevronUp,
            Microsoft.Ink.ApplicationGesture.ChevronDown,
            Microsoft.Ink.ApplicationGesture.ChevronLeft,
            Microsoft.Ink.ApplicationGesture.ChevronRight,
            Microsoft.Ink.ApplicationGesture.ArrowUp,
            Microsoft.Ink.ApplicationGesture.ArrowDown,
            Microsoft.Ink.ApplicationGesture.ArrowLeft,
            Microsoft.Ink.ApplicationGesture.ArrowRight,
            Microsoft.Ink.ApplicationGesture.Up,
            Microsoft.Ink.ApplicationGesture.Down,
            Microsoft.Ink.ApplicationGesture.Left,
            Microsoft.Ink.ApplicationGesture.Right,
            Microsoft.Ink.ApplicationGesture.UpDown,
            Microsoft.Ink.ApplicationGesture.DownUp,
            Microsoft.Ink.ApplicationGesture.LeftRight,
            Microsoft.Ink.ApplicationGesture.RightLeft,
            Microsoft.Ink.ApplicationGesture.UpLeftLong,
            Microsoft.Ink.ApplicationGesture.UpRightLong,
            Microsoft.Ink.ApplicationGesture.DownLeftLong,
            Microsoft.Ink.ApplicationGesture.DownRightLong,
            Microsoft.Ink.ApplicationGesture.UpLeft,
            Microsoft.Ink.ApplicationGesture.UpRight,
            Microsoft.Ink.ApplicationGesture.DownLeft,
            Microsoft.Ink.ApplicationGesture.DownRight,
            Microsoft.Ink.ApplicationGesture.LeftUp,
            Microsoft.Ink.ApplicationGesture.LeftDown,
            Microsoft.Ink.ApplicationGesture.RightUp,
            Microsoft.Ink.ApplicationGesture.RightDown,
            Microsoft.Ink.ApplicationGesture.Exclamation,
            Microsoft.Ink.ApplicationGesture.Tap,
            Microsoft.Ink.ApplicationGesture.DoubleTap
        };

        #endregion

        /// <summary>
        /// A sizing handle: which edge or corner it resizes and its rectangle in ink units.
        /// </summary>
        private class HandleRectangle
        {
            public SelectionHitResult fType;
            public Rectangle fRectangle;
        }

        /// <summary>
        /// A stylus contact's relation to the selection: none, resizing through a handle, pressed
        /// on the body before the drag threshold, or in a drag-and-drop.
        /// </summary>
        private enum TrackingState
        {
            None = 0,
            Sizing = 1,
            Moving = 2,
            Dragging = 3,
        }

        /// <summary>
        /// Signature used to queue RefreshOverlay through BeginInvoke.
        /// </summary>
        private delegate void VoidDelegate();
    }
}
