/*
 * Hosts a RealTimeStylus as its asynchronous plugin and turns pen packets into ink strokes, lasso
 * point streams and eraser actions on a shared Ink object, raising an event for nearly every
 * stylus notification. Synchronous plugins draw on the pen thread: a renderer preventer, a dynamic
 * ink renderer, a lasso renderer and, when recognizers exist, a gesture recognizer. This class
 * then gets the same packets, converts them through the inverse view and object matrices, and
 * buffers them between StylusDown and StylusUp. The active mode decides what StylusUp does with
 * that buffer, while the barrel button or inverted tip temporarily swaps in lasso or eraser.
 */
namespace Garviria.OnCourse.Ink
{
  using System;
  using System.Collections;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.Reflection;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;
  using Microsoft.Ink;
  using Microsoft.StylusInput;
  using Microsoft.StylusInput.PluginData;
  using Garviria.Win32;

  /// <summary>
  /// RealTimeStylus based implementation of the InkOverlay control. Provides easy input and editing for Tablet PCs.
  /// </summary>
  public sealed class RtsOverlay : IStylusAsyncPlugin, IDisposable
  {
    // Minimum distance in ink space between two reported lasso points
    private const int LASSO_MIN_DELTA = 200;

    // Ink rendering thread for RealTimeStylus
    private RealTimeStylus fRealTimeStylus;

    // Interface used to delegate rendering to another plugin
    private IStylusSyncPlugin fInkRenderer;

    // Does all the rendering and manages the user interface when in lasso mode
    private IStylusSyncPlugin fLassoRenderer;

    // Manages the gestures for InkAnnotator
    private GestureRecognizer fGestureRecognizer;

    // The default DrawingAttributes
    private DrawingAttributes fDefaultDrawingAttributes = new DrawingAttributes(System.Drawing.Color.Black);

    // The Ink object that represents all the strokes collected by InkAnnotator
    private Ink fInk = new Ink();

    // Prevents the automatic rendering of the new stroke until we are ready
    private RendererPreventer fRendererPreventer;

    // How to collect the ink
    private CollectionMode fCollectionMode = CollectionMode.InkAndGesture;

    // The editing mode that this control is currently in
    private StylusMode fEditingMode = new PenMode();

    // The current mode being used to collect strokes or gestures
    private StylusMode fCurrentMode = new PenMode();

    // The mode to enter after the current stroke is done
    private StylusMode fAfterStrokeMode;

    // The control that input is collected from
    private Control fAttachedControl;

    // The window handle that input is collected from
    private IntPtr fHandle;

    // Whether we are in the middle of a stroke
    private bool fActiveStroke = false;

    // Whether to allow the collection of the ink
    private bool fActivated = true;

    // Where in ink space the last packet was received
    private System.Drawing.Point fLastPoint = new System.Drawing.Point(0, 0);

    // The mode of the eraser
    private InkOverlayEraserMode fEraserMode = InkOverlayEraserMode.StrokeErase;

    // The width of the eraser when in point erase mode (in Ink coordinates)
    private int fEraserWidth=212;		// HIMETRIC, ~ 2xGUI ticks, or 0.083"

    // Keeps track of the number of times the Enabled property has been set to provide stack functionality
    private int fEnableStylus = 0;

    // Whether we are in eraser mode
    private bool fInvertedMode = false;

    // Whether we are in right button mode
    private bool fRightMode = false;

    // Whether the stylus is down or not
    private bool fStylusDown = false;

    // Matrix used to get the position in ink space before transformation
    private Matrix fObjectTransform = new Matrix();

    // Matrix used to get position on the screen after transformation
    private Matrix fViewTransform = new Matrix();

    // Whether or not gestures can be recognized
    private bool fCanRecognize = true;

    // Available recognizable gestures
    private ApplicationGesture[] fApplicationGestures = new ApplicationGesture[] {Microsoft.Ink.ApplicationGesture.AllGestures};

    // Ink packets for the current stroke in ink space
    private ArrayList fCurrentPackets = new ArrayList();

    // Ink packets for the current stroke in pixel
    private ArrayList fRawPackets = new ArrayList();

    // The current cursor in this overlay
    private Cursor fCursor = Cursor.Current;

    // Needed to keep track of the last cursor
    private LastCursor fLastCursor = null;

    // Icon for the stroke eraser
    private Icon fStrokeEraseIcon = null;

    /// <summary>
    /// Last ink-space position that the eraser walk in ProcessEraserRectangles has reached. (0,0)
    /// means no position yet, and StylusDown and StylusUp reset it to that value so each stroke's
    /// walk restarts from its first square.
    /// </summary>
    private Point fTrackingPoint = Point.Empty;

    /// <summary>
    /// Ink-space position of the previous packet seen by Packets in eraser mode. It is used to skip
    /// packets that moved 30 units or less on both axes.
    /// </summary>
    private Point fEraserPoint = Point.Empty;

    /// <summary>
    /// The two most recently collected strokes: index 1 is the newest and index 0 the one before
    /// it. StylusUp shifts them, and gesture handling reads them to find the strokes a gesture was
    /// drawn with.
    /// </summary>
    private Stroke[] fGestureStrokes = new Stroke[2];

    /// <summary>
    /// Last lasso point reported, in ink space. A packet is reported only when it differs from this
    /// point by more than LASSO_MIN_DELTA on X or on Y.
    /// </summary>
    private Point fLassoPoint = Point.Empty;

    /// <summary>
    /// Initializes a new instance of the RtsOverlay forms control.
    /// </summary>
    public RtsOverlay() {}

    /// <summary>
    /// Initializes a new instance of the RtsOverlay using a provided window handle for input.
    /// </summary>
    /// <param name="handle">The window handle that input will originate from.</param>
    /// <remarks>This constructor is useful when using this class on non-.Net Windows Forms.</remarks>
    public RtsOverlay(IntPtr handle)
    {
      fAttachedControl = null;
      // Each constructor builds the same pipeline on a different input source: a RealTimeStylus
      // for the window, a dynamic renderer that draws ink as it arrives and starts enabled, and a
      // lasso renderer that stays disabled until a lasso mode turns it on. Initialize registers
      // all of them as plugins, so it must run after all three exist.
      fRealTimeStylus = new RealTimeStylus(handle);
      DynamicRenderer renderer = new DynamicRenderer(handle);
      renderer.Enabled = true;
      fInkRenderer = renderer;
      LassoRenderer lasso = new LassoRenderer(handle);
      lasso.Enabled = false;
      fLassoRenderer = lasso;
      fHandle = handle;
      Initialize();
    }

    /// <summary>
    /// Initializes a new instance of the RtsOverlay using a provided window handle for input.
    /// </summary>
    /// <param name="handle">The window handle that input will originate from.</param>
    /// <remarks>This constructor is useful when using this class on non-.Net Windows Forms.</remarks>
    public RtsOverlay(IntPtr handle, bool useMouseForInput)
    {
      fAttachedControl = null;
      // Same pipeline as the handle constructor, except that the RealTimeStylus is told whether
      // mouse input is collected as well.
      fRealTimeStylus = new RealTimeStylus(handle, useMouseForInput);
      DynamicRenderer renderer = new DynamicRenderer(handle);
      renderer.Enabled = true;
      fInkRenderer = renderer;
      LassoRenderer lasso = new LassoRenderer(handle);
      lasso.Enabled = false;
      fLassoRenderer = lasso;
      fHandle = handle;
      Initialize();
    }

    /// <summary>
    /// Initializes a new instance of the RtsOverlay using a provided Tablet object for input.
    /// </summary>
    /// <param name="tablet">The Tablet that input will originate from.</param>
    public RtsOverlay(IntPtr handle, Tablet tablet)
    {
      fAttachedControl = null;
      // Same pipeline, but the RealTimeStylus takes input only from the given tablet.
      fRealTimeStylus = new RealTimeStylus(handle, tablet);
      DynamicRenderer renderer = new DynamicRenderer(handle);
      renderer.Enabled = true;
      fInkRenderer = renderer;
      LassoRenderer lasso = new LassoRenderer(handle);
      lasso.Enabled = false;
      fLassoRenderer = lasso;
      fHandle = handle;
      Initialize();
    }

    /// <summary>
    /// Initializes a new instance of the RtsOverlay forms control using a specified .Net Windows Forms control.
    /// </summary>
    /// <param name="attachedControl">The .Net Windows Forms control to bind to.</param>
    public RtsOverlay(Control attachedControl)
    {
      fAttachedControl = attachedControl;
      fRealTimeStylus = new RealTimeStylus(attachedControl);
      DynamicRenderer renderer = new DynamicRenderer(attachedControl);
      renderer.Enabled = true;
      fInkRenderer = renderer;
      LassoRenderer lasso = new LassoRenderer(attachedControl);
      lasso.Enabled = false;
      fLassoRenderer = lasso;
      // The handle is read from the control because the pixel conversions, UpdateCursor and
      // Invalidate all work from fHandle.
      fHandle = attachedControl.Handle;
      Initialize();
    }

    /// <summary>
    /// Initializes a new instance of the RtsOverlay forms control using a specified .Net Windows Forms control.
    /// </summary>
    /// <param name="attachedControl">The .Net Windows Forms control to bind to.</param>
    public RtsOverlay(Control attachedControl, bool useMouseForInput)
    {
      fAttachedControl = attachedControl;
      // Control-bound variant that also passes the mouse-input choice to the RealTimeStylus.
      fRealTimeStylus = new RealTimeStylus(attachedControl, useMouseForInput);
      DynamicRenderer renderer = new DynamicRenderer(attachedControl);
      renderer.Enabled = true;
      fInkRenderer = renderer;
      LassoRenderer lasso = new LassoRenderer(attachedControl);
      lasso.Enabled = false;
      fLassoRenderer = lasso;
      fHandle = attachedControl.Handle;
      Initialize();
    }

    /// <summary>
    /// Initializes a new instance of the RtsOverlay forms control using a specified .Net Windows Forms control.
    /// </summary>
    /// <param name="attachedControl">The .Net Windows Forms control to bind to.</param>
    public RtsOverlay(Control attachedControl, Tablet tablet)
    {
      fAttachedControl = attachedControl;
      // Control-bound variant limited to input from one tablet.
      fRealTimeStylus = new RealTimeStylus(attachedControl, tablet);
      DynamicRenderer renderer = new DynamicRenderer(attachedControl);
      renderer.Enabled = true;
      fInkRenderer = renderer;
      LassoRenderer lasso = new LassoRenderer(attachedControl);
      lasso.Enabled = false;
      fLassoRenderer = lasso;
      fHandle = attachedControl.Handle;
      Initialize();
    }

    /// <summary>
    /// Gets whether handwriting recognition is available.
    /// </summary>
    /// <value>true if the processor has recognizers installed, false otherwise.</value>
    public bool RecognizersAvailable
    {
      get
      {
        // Set by each Initialize from the count of installed recognizers. When false, the
        // collection mode is forced to InkOnly and SetApplicationGestures does nothing.
        return fCanRecognize;
      }
    }

    /// <summary>
    /// Initializes member variables and allocates resources.
    /// </summary>
    private void Initialize()
    {
      // Adopts the renderer's own attributes as the defaults, replacing the black
      // DrawingAttributes from the field initializer. Live ink, the pen cursor and new strokes
      // therefore all start from the same instance.
      fDefaultDrawingAttributes = ((DynamicRenderer)fInkRenderer).DrawingAttributes;
      // With no recognizers, the overlay is forced to InkOnly and no GestureRecognizer is created.
      // For that reason, every later use of fGestureRecognizer is guarded by fCanRecognize.
      fCanRecognize = (new Recognizers()).Count > 0;
      if (!fCanRecognize)
      {
        fCollectionMode = CollectionMode.InkOnly;
      }
      else
      {
        fGestureRecognizer = new GestureRecognizer();
        fGestureRecognizer.EnableGestures(fApplicationGestures);
        fGestureRecognizer.Enabled = true;
      }

      // The RendererPreventer is given this overlay and the dynamic renderer it works with, and it
      // must exist before it is added to the plugin list below.
      fRendererPreventer = new RendererPreventer(this, fInkRenderer as DynamicRenderer);

      // Synchronous plugins run in insertion order on the stylus thread: preventer, ink renderer,
      // lasso renderer, then the gesture recognizer. The recognizer's results come back later as
      // GestureRecognitionData in CustomStylusDataAdded.
      fRealTimeStylus.SyncPluginCollection.Add(fRendererPreventer);
      fRealTimeStylus.SyncPluginCollection.Add(fInkRenderer);
      fRealTimeStylus.SyncPluginCollection.Add(fLassoRenderer);
      if (fCanRecognize)
      {
        fRealTimeStylus.SyncPluginCollection.Add(fGestureRecognizer);
      }

      // This overlay is the only asynchronous plugin, so every IStylusAsyncPlugin method below
      // runs after the synchronous plugins have seen the same data.
      fRealTimeStylus.AsyncPluginCollection.Add(this);
      // Requesting X and Y first puts them at offsets 0 and 1 of every packet, which every packet
      // loop in this class relies on. Each packet spans PacketPropertyCount ints; with 4
      // properties, three packets arrive as 12 ints that are read at offsets 0, 4 and 8.
      fRealTimeStylus.SetDesiredPacketDescription(new Guid[]{PacketProperty.X, PacketProperty.Y, PacketProperty.NormalPressure, PacketProperty.PacketStatus});

      // Goes through the counting Enabled setter. After the first Initialize the counter is 1 and
      // the RealTimeStylus is switched on.
      Enabled = true;

      // Builds the first cursor for the initial PenMode.
      UpdateCursor();
    }

    /// <summary>
    /// Disposes the stylus being replaced and takes back the count that Initialize adds again.
    /// </summary>
    private void ReleaseStylus()
    {
      if (fRealTimeStylus != null)
      {
        fRealTimeStylus.Dispose();
        fEnableStylus--;
      }
    }

    /// <summary>
    /// The window handle to receive input from.
    /// </summary>
    /// <value>A window handle.</value>
    public IntPtr Handle
    {
      set
      {
        // Builds a fresh pipeline for the new window, as the handle constructor does, and re-runs
        // Initialize to register the plugins on it. fAttachedControl is cleared because input now
        // comes from a raw handle.
        fAttachedControl = null;
        ReleaseStylus();
        fRealTimeStylus = new RealTimeStylus(value);
        DynamicRenderer renderer = new DynamicRenderer(value);
        renderer.Enabled = true;
        fInkRenderer = renderer;
        LassoRenderer lasso = new LassoRenderer(value);
        lasso.Enabled = false;
        fLassoRenderer = lasso;
        fHandle = value;
        Initialize();
        fRealTimeStylus.Enabled = Enabled;
      }
      get
      {
        return fHandle;
      }
    }

    /// <summary>
    /// The .Net Windows Forms control to bind to.
    /// </summary>
    /// <value>A control.</value>
    public Control AttachedControl
    {
      set
      {
        // Same rebuild as the Handle setter, but bound to the control, with fHandle taken from it.
        fAttachedControl = value;
        ReleaseStylus();
        fRealTimeStylus = new RealTimeStylus(value);
        DynamicRenderer renderer = new DynamicRenderer(value);
        renderer.Enabled = true;
        fInkRenderer = renderer;
        LassoRenderer lasso = new LassoRenderer(value);
        lasso.Enabled = false;
        fLassoRenderer = lasso;
        fHandle = value.Handle;
        Initialize();
        fRealTimeStylus.Enabled = Enabled;
      }
      get
      {
        return fAttachedControl;
      }
    }

    /// <summary>
    /// Gets and sets the invalidatation area to encompass only the active area in the control, not the entire window.
    /// </summary>
    /// <value>The new Rectangle to represent the active area of the attached window in pixels.</value>
    public Rectangle WindowInputRectangle
    {
      get
      {
        return fRealTimeStylus.WindowInputRectangle;
      }
      set
      {
        // The dynamic renderer is clipped to the same rectangle, so live ink is drawn only inside
        // the area where input is accepted.
        fRealTimeStylus.WindowInputRectangle = value;
        if (fInkRenderer is DynamicRenderer)
        {
          ((DynamicRenderer)fInkRenderer).ClipRectangle = value;
        }
      }
    }

    #region Public Properties
    /// <summary>
    /// The ink renderer.
    /// </summary>
    /// <value>A ink renderer.</value>
    public DynamicRenderer InkRenderer
    {
      get
      {
        return fInkRenderer as DynamicRenderer;
      }
    }

    /// <summary>
    /// Lasso renderer.
    /// </summary>
    /// <value>A lasso renderer.</value>
    public LassoRenderer LassoRenderer
    {
      get
      {
        return fLassoRenderer as LassoRenderer;
      }
    }

    /// <summary>
    /// The RealTimeStylus being hosted.
    /// </summary>
    /// <value>A RealTimeStylus.</value>
    public RealTimeStylus RealTimeStylus
    {
      get
      {
        return fRealTimeStylus;
      }
    }

    /// <summary>
    /// Gets or sets the Ink object, which represents the ink and the glyphs created by the user.
    /// </summary>
    /// <value>The new Ink object.</value>
    /// <remarks>Set the Ink property to an existing ink object to edit the ink independent of the control.</remarks>
    public Ink Ink
    {
      get
      {
        return fInk;
      }
      set
      {
        // The gesture history refers to strokes of the previous Ink. Clearing it keeps a later
        // gesture from offering those strokes to handlers or deleting them through the new Ink.
        fGestureStrokes = new Stroke[2];		// Reset the gesture strokes
        fInk = value;
      }
    }

    /// <summary>
    /// The object transform matrix being used by the overlay.
    /// </summary>
    /// <value>A System.Drawing.Drawing2D.Martix object.</value>
    public Matrix ObjectTransform
    {
      get
      {
        // The getter returns a clone, so callers cannot change the live matrix without going
        // through the setter and its change event.
        lock (fObjectTransform)
        {
          return fObjectTransform.Clone();
        }
      }
      set
      {
        bool isModified = false;
        // The lock is held on the matrix being replaced. The new matrix is stored as given, and
        // ObjectTransformChanged is raised only after the lock is released and only if at least
        // one of the six elements differs.
        lock (fObjectTransform)
        {
          if (!this.MatrixEqual(value, fObjectTransform))
          {
            fObjectTransform = value;
            isModified = true;
          }
        }
        if (isModified)
        {
          this.OnObjectTransformChanged(new EventArgs());
        }
      }
    }

    /// <summary>
    /// The view transform matrix being used by the overlay.
    /// </summary>
    /// <value>A System.Drawing.Drawing2D.Martix object.</value>
    public Matrix ViewTransform
    {
      get
      {
        lock (fViewTransform)
        {
          // Same clone-on-read and compare-then-replace scheme as ObjectTransform, raising
          // ViewTransformChanged instead.
          return fViewTransform.Clone();
        }
      }
      set
      {
        bool isModified = false;
        lock (fViewTransform)
        {
          if (!this.MatrixEqual(value, fViewTransform))
          {
            fViewTransform = value;
            isModified = true;
          }
        }
        if (isModified)
        {
          this.OnViewTransformChanged(new EventArgs());
        }
      }
    }

    /// <summary>
    /// The mode of collecting ink.
    /// </summary>
    /// <value>The new CollectionMode.</value>
    public Microsoft.Ink.CollectionMode CollectionMode
    {
      set
      {
        // Without recognizers the requested value is ignored and InkOnly is kept. Otherwise the
        // StylusMode setter is re-run with the current mode.
        if (!fCanRecognize)
        {
          fCollectionMode = CollectionMode.InkOnly;
        }
        else
        {
          fCollectionMode = value;
          StylusMode = this.StylusMode;		// In case they set this before adding a plugin
        }
      }
      get
      {
        return fCollectionMode;
      }
    }

    /// <summary>
    /// The drawing attributes to use when rendering new strokes.
    /// </summary>
    /// <value>DrawingAttributes to use on all new strokes collected by the InkOverlay control when in InkMode,
    /// InkAndGestureMode, or gesture/ink switching mode.</value>
    public DrawingAttributes DefaultDrawingAttributes
    {
      set
      {
        // The same instance is handed to the dynamic renderer, so live ink uses it. StylusUp
        // clones it for each new stroke, and UpdateCursor compares its width, height and color
        // against the cached cursor.
        fDefaultDrawingAttributes = value;
        if (fInkRenderer is DynamicRenderer)
        {
          ((DynamicRenderer)fInkRenderer).DrawingAttributes = fDefaultDrawingAttributes;
        }
      }
      get
      {
        return fDefaultDrawingAttributes;
      }
    }

    /// <summary>
    /// Gets and sets whether ink collection is enabled or disabled on this overlay.
    /// </summary>
    /// <value>A boolean representing whether the RealTimeStylus is enabled.</value>
    public bool Activated
    {
      set
      {
        // Only the processing in this class and the lasso renderer depend on this flag; the
        // RealTimeStylus and the ink renderer are controlled by Enabled instead. While it is
        // false, the inverted tip and barrel button do not switch modes, and StylusUp creates no
        // stroke.
        fActivated = value;
        if (fActivated)
        {
          this.LassoRenderer.Enabled = fCurrentMode is LassoMode;
        }
        else
        {
          this.LassoRenderer.Enabled = false;
        }
      }
      get
      {
        return fActivated;
      }
    }

    /// <summary>
    /// Whether the stylus barrel button is pressed.
    /// </summary>
    /// <value>Whether the stylus barrel button is pressed.</value>
    public bool RightButton
    {
      get
      {
        // True from a barrel button press that arrives with no stroke in progress until the button
        // is released. It drives the switch into and out of lasso mode in StylusInRange,
        // InAirPackets and StylusUp.
        return fRightMode;
      }

    }

    /// <summary>
    /// Gets the current mode the stylus is in.
    /// </summary>
    /// <value>Whether the stylus is inverted.</value>
    public bool Inverted
    {
      get
      {
        // True while an inverted tip is in range and the overlay is activated. It is updated in
        // StylusInRange and InAirPackets.
        return fInvertedMode;
      }

    }

    /// <summary>
    /// Gets the status of the stylus tip.
    /// </summary>
    /// <value>Whether the stylus is touching.</value>
    public bool IsStylusDown
    {
      get
      {
        // Set at the start of StylusDown and cleared only after the StylusUp event, so StylusUp
        // handlers still see true.
        return fStylusDown;
      }
    }

    /// <summary>
    /// The default mode the pen is in when there is a stroke or after ending a current stroke.
    /// </summary>
    /// <value>A StylusMode.</value>
    public StylusMode StylusMode
    {
      set
      {
        // A change made during a stroke is held in fAfterStrokeMode and applied by StylusUp, so
        // the mode never changes under a stroke that is being collected.
        if (fActiveStroke)
        {
          fAfterStrokeMode = value;
        }
        else
        {
          // Compares types, not instances. When the current mode has the same type as the editing
          // mode, no temporary eraser or lasso override is active and the new mode takes effect
          // now. Otherwise only the remembered editing mode changes, and the override stays until
          // the pen code restores StylusMode. For example, with a PenMode editing mode and the
          // eraser tip in range, setting another pen mode leaves EraserMode current.
          if (fEditingMode.GetType().Equals(fCurrentMode.GetType()))
          {
            this.OnModeChanging(new EventArgs());
            this.fCurrentMode = value;
            if (fCurrentMode is WritingInstrumentMode)
            {
              // A writing mode turns the lasso renderer off and pushes its attributes through
              // DefaultDrawingAttributes. That updates the live renderer and, through UpdateCursor
              // below, the cursor.
              WritingInstrumentMode wim = fCurrentMode as WritingInstrumentMode;
              if (fLassoRenderer is LassoRenderer)
              {
                (fLassoRenderer as LassoRenderer).Enabled = false;
              }
              this.DefaultDrawingAttributes = wim.Attributes;
            }
            else
            {
              // Any other mode enables the lasso renderer only when it is a LassoMode.
              if (fLassoRenderer is LassoRenderer)
              {
                (fLassoRenderer as LassoRenderer).Enabled = fCurrentMode is LassoMode;
              }
            }
            fEditingMode = value;
            this.OnModeChanged(new EventArgs());
          }
          else
          {
            fEditingMode = value;
          }
        }
        // Runs after every branch. It is cheap when the cached cursor still matches the mode and
        // pen settings.
        UpdateCursor();
      }
      get
      {
        return fEditingMode;
      }
    }

    /// <summary>
    /// The current mode the rendering is in.
    /// </summary>
    /// <value>A StylusMode.</value>
    public StylusMode CurrentMode
    {
      set
      {
        // Unlike StylusMode, this sets the active mode at once, with no stroke check, and leaves
        // DefaultDrawingAttributes and the remembered editing mode as they were. Temporary eraser
        // and lasso modes are applied through it.
        this.OnModeChanging(new EventArgs());
        this.fCurrentMode = value;
        if (fCurrentMode is WritingInstrumentMode)
        {
          if (fLassoRenderer is LassoRenderer)
          {
            (fLassoRenderer as LassoRenderer).Enabled = false;
          }
        }
        else
        {
          if (fLassoRenderer is LassoRenderer)
          {
            (fLassoRenderer as LassoRenderer).Enabled = fCurrentMode is LassoMode;
          }
        }
        // The cursor is rebuilt before ModeChanged, so handlers that read Cursor get the one for
        // the new mode.
        UpdateCursor();
        this.OnModeChanged(new EventArgs());
      }
      get
      {
        return fCurrentMode;
      }
    }

    /// <summary>
    /// Stack based Enabled method to allow modules to disable the overlay and still allow the current state to reset.
    /// </summary>
    /// <value>Whether the overlay is enabled.</value>
    public bool Enabled
    {
      set
      {
        // Works as a counter: each true increments it, each false decrements it, and the
        // RealTimeStylus is switched only when the count moves between 0 and 1. For example, after
        // Initialize (count 1) one module sets false (0, stylus off), another sets false (-1) and
        // then true (0), and the stylus stays off until one more true brings the count back to 1.
        if (value)
        {
          if (fEnableStylus++ == 0)
          {
            fRealTimeStylus.Enabled = true;
          }
        }
        else
        {
          if (--fEnableStylus == 0)
          {
            fRealTimeStylus.Enabled = false;
          }
        }
      }
      get
      {
        // Reports true only while the count is positive.
        return fEnableStylus > 0;
      }
    }

    /// <summary>
    /// Gets the current cursor for the overlay and allow changes to be made to it.
    /// </summary>
    /// <value>The current cursor.</value>
    public Cursor Cursor
    {
      get
      {
        // This class never assigns the cursor to a window. It only builds it in UpdateCursor.
        return fCursor;
      }
    }

    /// <summary>
    /// Gets and sets the current mode to be used when in the EraserMode mode.
    /// </summary>
    /// <value>The current InkOverlayEraserMode.</value>
    public InkOverlayEraserMode EraserMode
    {
      set
      {
        // Read on each eraser packet batch and by UpdateCursor. The next UpdateCursor rebuilds the
        // eraser cursor because the cached EraserMode then differs.
        fEraserMode = value;
      }
      get
      {
        return fEraserMode;
      }
    }

    /// <summary>
    /// Gets and sets the eraser width to be used when in the EraserMode mode.
    /// </summary>
    /// <value>The current eraser width.</value>
    public int EraserWidth
    {
      set
      {
        // Ink-space side length of each eraser square in point erase mode; stroke erase always
        // uses 100. The next UpdateCursor in eraser mode rebuilds the cursor because the cached
        // width then differs.
        fEraserWidth = value;
      }
      get
      {
        return fEraserWidth;
      }
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Gets the gestures to use to cause application gestures events to be fired in ink and gesture recognition mode.
    /// </summary>
    /// <returns>The gestures that are turned on.</returns>
    public ApplicationGesture[] GetApplicationGestures()
    {
      return fApplicationGestures;
    }

    /// <summary>
    /// Sets the gestures to use to cause application gestures events to be fired in ink and gesture recognition mode.
    /// </summary>
    /// <param name="gestures">The new gestures to recognize.</param>
    public void SetApplicationGestures(ApplicationGesture[] gestures)
    {
      // Ignored when no recognizers exist, since no GestureRecognizer was created.
      // GetApplicationGestures then keeps returning the previous array.
      if (fCanRecognize)
      {
        fApplicationGestures = gestures;
        fGestureRecognizer.EnableGestures(gestures);
      }
    }

    /// <summary>
    /// Gets the currently used packet description list.
    /// </summary>
    /// <value>The packet description set by the plugin.</value>
    public Guid[] GetDesiredPacketDescription()
    {
      return fRealTimeStylus.GetDesiredPacketDescription();
    }

    /// <summary>
    /// Sets the desired packet description for the RealTimeStylus.
    /// </summary>
    /// <param name="packetDescription">The packet proeprties to be requested.</param>
    public void SetDesiredPacketDescription(Guid[] packetDescription)
    {
      // The packet loops read X and Y at offsets 0 and 1, so a new description must keep those two
      // properties first.
      fRealTimeStylus.SetDesiredPacketDescription(packetDescription);
    }

    /// <summary>
    /// Tranforms a horizontal pixel location to ink space.
    /// </summary>
    /// <param name="x">The horizontal pixel location to convert.</param>
    public int PixelToInkSpaceX(int x)
    {
      // A Graphics for the window supplies the resolution that PixelMapX works from. The pixel
      // value goes through P2H and then through the inverse view and object matrices, with Y held
      // at 0 and then discarded.
      using (Graphics g = Graphics.FromHwnd(fHandle))
      {
        Point[] points = new Point[] { new Point(new PixelMapX(g).P2H(x), 0) };
        this.TransformPoints(points, true);
        return points[0].X;
      }
    }

    /// <summary>
    /// Converts a vertical pixel location to ink space.
    /// </summary>
    /// <param name="y">The vertical pixel location to convert.</param>
    public int PixelToInkSpaceY(int y)
    {
      using (Graphics g = Graphics.FromHwnd(fHandle))
      {
        // Mirror of PixelToInkSpaceX for the vertical axis, with X held at 0.
        Point[] points = new Point[] { new Point(0, new PixelMapY(g).P2H(y)) };
        this.TransformPoints(points, true);
        return points[0].Y;
      }
    }

    /// <summary>
    /// Converts a horizontal ink location to pixels.
    /// </summary>
    /// <param name="x">The horizontal ink location to convert.</param>
    public int InkSpaceToPixelX(int x)
    {
      // Reverse order: the forward object and view matrices are applied first, then H2P turns the
      // result into pixels.
      using (Graphics g = Graphics.FromHwnd(fHandle))
      {
        Point[] points = new Point[] { new Point(x, 0) };
        this.TransformPoints(points, false);
        return new PixelMapX(g).H2P(points[0].X);
      }
    }

    /// <summary>
    /// Converts a vertical ink location to pixels.
    /// </summary>
    /// <param name="y">The vertical ink location to convert.</param>
    public int InkSpaceToPixelY(int y)
    {
      // Vertical counterpart of InkSpaceToPixelX.
      using (Graphics g = Graphics.FromHwnd(fHandle))
      {
        Point[] points = new Point[] { new Point(0, y) };
        this.TransformPoints(points, false);
        return new PixelMapY(g).H2P(points[0].Y);
      }
    }

    /// <summary>
    /// Converts a pixel coordinate to its corresponding position in the Ink space.
    /// </summary>
    /// <param name="point">The value to convert.</param>
    /// <returns>The coordinate converted to the Ink coordinate space.</returns>
    public Point PixelToInkSpace(Point point)
    {
      // Both axes are mapped to ink units with the window's maps before the inverse matrices run,
      // so any translation in the matrices is applied to the point.
      using (Graphics g = Graphics.FromHwnd(fHandle))
      {
        PixelMapX mapX = new PixelMapX(g);
        PixelMapY mapY = new PixelMapY(g);
        Point[] points = new Point[] { new Point(mapX.P2H(point.X), mapY.P2H(point.Y)) };
        this.TransformPoints(points, true);
        return points[0];
      }
    }

    /// <summary>
    /// Converts an Ink coordinate to its corresponding position in pixels.
    /// </summary>
    /// <param name="point">The value to convert.</param>
    /// <returns>The screen coordinate converted from the Ink space.</returns>
    public Point InkSpaceToPixel(Point point)
    {
      // Forward matrices first, then each axis is mapped to pixels separately.
      using (Graphics g = Graphics.FromHwnd(fHandle))
      {
        PixelMapX mapX = new PixelMapX(g);
        PixelMapY mapY = new PixelMapY(g);
        Point[] points = new  Point[] { new Point(point.X, point.Y) };
        this.TransformPoints(points, false);
        return new Point(mapX.H2P(points[0].X), mapY.H2P(points[0].Y));
      }
    }

    /// <summary>
    /// Converts a pixel size to its corresponding size in the overlay coordinate space.
    /// </summary>
    /// <param name="size">The value to convert.</param>
    /// <returns>The pixel converted to the size coordinate space.</returns>
    public Size PixelToInkSpace(Size size)
    {
      // Sizes go through TransformVectors, which ignores the translation part of the matrices. A
      // width and height therefore keep their extent whatever the view offset is.
      using (Graphics g = Graphics.FromHwnd(fHandle))
      {
        PixelMapX mapX = new PixelMapX(g);
        PixelMapY mapY = new PixelMapY(g);
        Point[] points = new Point[] { new Point(mapX.P2H(size.Width), mapY.P2H(size.Height)) };
        this.TransformVectors(points, true);
        return new Size(points[0].X, points[0].Y);
      }
    }

    /// <summary>
    /// Converts a overlay size to its corresponding size in pixels.
    /// </summary>
    /// <param name="size">The value to convert.</param>
    /// <returns>The ink space size converted to the pixel size space.</returns>
    public Size InkSpaceToPixel(Size size)
    {
      // Vector form of InkSpaceToPixel, so offsets in the matrices do not change the size.
      using (Graphics g = Graphics.FromHwnd(fHandle))
      {
        PixelMapX mapX = new PixelMapX(g);
        PixelMapY mapY = new PixelMapY(g);
        Point[] points = new Point[] { new Point(size.Width, size.Height) };
        this.TransformVectors(points, false);
        return new Size(mapX.H2P(points[0].X), mapY.H2P(points[0].Y));
      }
    }

    /// <summary>
    /// Converts a Rectangle from pixel to ink space.
    /// </summary>
    /// <param name="rectangle">The Rectangle to be converted to ink space.</param>
    /// <returns>The converted rectangle in ink space.</returns>
    public Rectangle PixelToInkSpace(Rectangle rectangle)
    {
      // Location and size are converted separately, as a point and as a vector. The result is the
      // mapped corner plus the mapped extent.
      Point location = this.PixelToInkSpace(rectangle.Location);
      Size size = this.PixelToInkSpace(rectangle.Size);
      return new Rectangle(location, size);
    }

    /// <summary>
    /// Converts a Rectangle in ink space to pixel space.
    /// </summary>
    /// <param name="rectangle">The Rectangle to be converted to pixel space.</param>
    /// <returns>The converted pixel space rectangle.</returns>
    public Rectangle InkSpaceToPixel(Rectangle rectangle)
    {
      Point location = this.InkSpaceToPixel(rectangle.Location);
      Size size = this.InkSpaceToPixel(rectangle.Size);
      return new Rectangle(location, size);
    }

    /// <summary>
    /// Converts an array of Points from pixel to ink space.
    /// </summary>
    /// <param name="points">A set of pixel locations to convert to ink space. The array is modified to include the converted points.</param>
    public void TransformPoints(Point[] points)
    {
      // The one-argument form applies the forward direction: the object matrix, then the view
      // matrix.
      this.TransformPoints(points, false);
    }

    /// <summary>
    /// Converts an array of Points from pixel to ink space.
    /// </summary>
    /// <param name="points">A set of pixel locations to convert to ink space. The array is modified to include the converted points.</param>
    /// <param name="inverse">True to convert from ink to pixel, false to convert from pixel to ink.</param>
    public void TransformPoints(Point[] points, bool inverse)
    {
      // With inverse set, the view matrix is undone first and then the object matrix, reversing
      // the forward order. A matrix that cannot be inverted is skipped, and the points keep the
      // values from the step before. Each matrix is cloned before Invert so the shared field is
      // not changed. For example, with a view matrix that scales by 2 and an identity object
      // matrix, (400, 200) becomes (200, 100).
      if (inverse)
      {
        Matrix m, fm;
        lock (fViewTransform)
        {
          if (fViewTransform.IsInvertible)
          {
            m = fViewTransform.Clone();
            m.Invert();
            m.TransformPoints(points);
          }
        }
        lock (fObjectTransform)
        {
          if (fObjectTransform.IsInvertible)
          {
            fm = fObjectTransform.Clone();
            fm.Invert();
            fm.TransformPoints(points);
          }
        }
      }
      else
      {
        // Forward direction: the object matrix, then the view matrix, each under its own lock.
        lock (fObjectTransform)
        {
          fObjectTransform.TransformPoints(points);
        }
        lock (fViewTransform)
        {
          fViewTransform.TransformPoints(points);
        }
      }
    }

    /// <summary>
    /// Converts an array of Points from pixel to ink space.
    /// </summary>
    /// <param name="points">A set of pixel locations to convert to ink space. The array is modified to include the converted points.</param>
    private void TransformVectors(Point[] points)
    {
      this.TransformVectors(points, false);
    }

    /// <summary>
    /// Converts an array of Points from pixel to ink space.
    /// </summary>
    /// <param name="points">A set of pixel locations to convert to ink space. The array is modified to include the converted points.</param>
    /// <param name="inverse">True to convert from ink to pixel, false to convert from pixel to ink.</param>
    private void TransformVectors(Point[] points, bool inverse)
    {
      // Same order and skipping rules as TransformPoints, but through Matrix.TransformVectors, so
      // only scale, rotation and shear apply and offsets are ignored.
      if (inverse)
      {
        Matrix m, fm;
        lock (fViewTransform)
        {
          if (fViewTransform.IsInvertible)
          {
            m = fViewTransform.Clone();
            m.Invert();
            m.TransformVectors(points);
          }
        }
        lock (fObjectTransform)
        {
          if (fObjectTransform.IsInvertible)
          {
            fm = fObjectTransform.Clone();
            fm.Invert();
            fm.TransformVectors(points);
          }
        }
      }
      else
      {
        lock (fObjectTransform)
        {
          fObjectTransform.TransformVectors(points);
        }
        lock (fViewTransform)
        {
          ViewTransform.TransformVectors(points);
        }
      }
    }

    /// <summary>
    /// Invalidates (redraws) the specified region.
    /// </summary>
    /// <param name="rectangle">The coordinates of the area to refresh.</param>
    public void Invalidate(Rectangle rectangle)
    {
      // Takes an ink-space rectangle, converts it to pixels and grows it by 7 pixels on each side
      // before invalidating the attached control, or else the window fHandle.
      Rectangle r = this.InkSpaceToPixel(rectangle);
      r.Inflate(7, 7);
      Control control = fAttachedControl ?? Control.FromHandle(fHandle);
      if (control != null)
      {
        control.Invalidate(r);
      }
      else
      {
        InvalidateRect(fHandle, new int[] { r.Left, r.Top, r.Right, r.Bottom }, true);
      }
    }

    [DllImport("user32.dll")]
    private static extern bool InvalidateRect(IntPtr hWnd, int[] lpRect, bool bErase);

    /// <summary>
    /// Refreshes the pen trails that are still being rendered on the screen.
    /// </summary>
    public void Refresh()
    {
      // Asks each renderer to redraw the ink or lasso trail it is still showing.
      if (fInkRenderer is DynamicRenderer)
      {
        ((DynamicRenderer)fInkRenderer).Refresh();
      }
      if (fLassoRenderer is LassoRenderer)
      {
        ((LassoRenderer)fLassoRenderer).Refresh();
      }
    }

    #endregion

    #region Events

    /// <summary>
    /// Occurs when the editing mode will be changing.
    /// </summary>
    public event System.EventHandler ModeChanging;
    /// <summary>
    /// Each On method raises its event only when there are subscribers. Handlers run synchronously,
    /// so for stylus notifications they run inside the plugin callback that called them.
    /// </summary>
    private void OnModeChanging(System.EventArgs e)
    {
      if (ModeChanging != null)
      {
        ModeChanging(this, e);
      }
    }

    /// <summary>
    /// Occurs when the editing mode has changed.
    /// </summary>
    public event System.EventHandler ModeChanged;

    private void OnModeChanged(System.EventArgs e)
    {
      if (ModeChanged != null)
      {
        ModeChanged(this, e);
      }
    }

    /// <summary>
    /// Occurs when an Stroke will be deleted.
    /// </summary>
    public event StrokeEventHandler StrokeDeleting;
    private void OnStrokeDeleting(StrokeEventArgs e)
    {
      if (StrokeDeleting != null)
      {
        StrokeDeleting(this, e);
      }
    }

    /// <summary>
    /// Occurs when an Stroke has been deleted.
    /// </summary>
    public event System.EventHandler StrokeDeleted;

    /// <summary>
    /// Carries no stroke. It is raised once for each removed stroke, after StrokeDeleting has named
    /// that stroke.
    /// </summary>
    private void OnStrokeDeleted(System.EventArgs e)
    {
      if (StrokeDeleted != null)
      {
        StrokeDeleted(this, e);
      }
    }

    /// <summary>
    /// Occurs when an Stroke will be added.
    /// </summary>
    public event System.EventHandler StrokeAdding;
    /// <summary>
    /// Raised in StylusUp just before the new stroke is created, which is why no stroke is passed.
    /// </summary>
    private void OnStrokeAdding(System.EventArgs e)
    {
      if (StrokeAdding != null)
      {
        StrokeAdding(this, e);
      }
    }

    /// <summary>
    /// Occurs when an Stroke has been added.
    /// </summary>
    public event StrokeEventHandler StrokeAdded;
    private void OnStrokeAdded(StrokeEventArgs e)
    {
      if (StrokeAdded != null)
      {
        StrokeAdded(this, e);
      }
    }

    /// <summary>
    /// Occurs when an Stroke will be split.
    /// </summary>
    public event StrokeEventHandler StrokeSplitting;
    private void OnStrokeSplitting(StrokeEventArgs e)
    {
      if (StrokeSplitting != null)
      {
        StrokeSplitting(this, e);
      }
    }

    /// <summary>
    /// Occurs when an Stroke has been split.
    /// </summary>
    public event StrokesEventHandler StrokeSplit;

    /// <summary>
    /// Receives the pieces of a stroke that remain after point erasing cut part of it out.
    /// </summary>
    private void OnStrokeSplit(StrokesEventArgs e)
    {
      if (StrokeSplit != null)
      {
        StrokeSplit(this, e);
      }
    }

    /// <summary>
    /// Occurs when activity in lasso selection mode has been recieved.
    /// </summary>
    public event LassoEventHandler LassoPoints;
    /// <summary>
    /// Receives thinned ink-space points while a lasso stroke is in progress; Lassoed later
    /// receives the whole path.
    /// </summary>
    private void OnLassoPoints(LassoEventArgs e)
    {
      if (LassoPoints != null)
      {
        LassoPoints(this, e);
      }
    }

    /// <summary>
    /// Occurs when selection mode is looking for points.
    /// </summary>
    public event System.EventHandler Lassoing;
    private void OnLassoing(System.EventArgs e)
    {
      if (Lassoing != null)
      {
        Lassoing(this, e);
      }
    }

    /// <summary>
    /// Occurs when selection mode finishes a selection, and if LassoSelectMode is turned on, a selection occurs.
    /// </summary>
    public event LassoEventHandler Lassoed;
    private void OnLassoed(LassoEventArgs e)
    {
      if (Lassoed != null)
      {
        Lassoed(this, e);
      }
    }

    /// <summary>
    /// Occurs when erasing mode is recieving sets of rectangles to erase.
    /// </summary>
    public event EraserEventHandler EraserRectangles;
    /// <summary>
    /// Raised for every packet batch in eraser mode with ink-space squares, before those squares
    /// are applied to the ink.
    /// </summary>
    private void OnEraserRectangles(EraserEventArgs e)
    {
      if (EraserRectangles != null)
      {
        EraserRectangles(this, e);
      }
    }

    /// <summary>
    /// Occurs when erasing mode is looking for points.
    /// </summary>
    public event System.EventHandler Erasing;
    private void OnErasing(System.EventArgs e)
    {
      if (Erasing != null)
      {
        Erasing(this, e);
      }
    }

    /// <summary>
    /// Occurs when the eraser is done erasing.
    /// </summary>
    public event EraserEventHandler Erased;
    /// <summary>
    /// Raised at StylusUp with one square for every packet of the whole eraser stroke.
    /// </summary>
    private void OnErased(EraserEventArgs e)
    {
      if (Erased != null)
      {
        Erased(this, e);
      }
    }

    /// <summary>
    /// Occurs when the overlay's view transform has changed.
    /// </summary>
    public event System.EventHandler ViewTransformChanged;
    private void OnViewTransformChanged(System.EventArgs e)
    {
      if (ViewTransformChanged != null)
      {
        ViewTransformChanged(this, e);
      }
    }

    /// <summary>
    /// Occurs when the overlay's object transform has changed.
    /// </summary>
    public event System.EventHandler ObjectTransformChanged;
    private void OnObjectTransformChanged(System.EventArgs e)
    {
      if (ObjectTransformChanged != null)
      {
        ObjectTransformChanged(this, e);
      }
    }

    /// <summary>
    /// Plugin callbacks like this one only forward the notification as an event, with this overlay
    /// as sender.
    /// </summary>
    void IStylusAsyncPlugin.TabletRemoved(RealTimeStylus sender, TabletRemovedData data)
    {
      this.OnTabletRemoved(data);
    }

    /// <summary>
    /// Occurs when a tablet is removed.
    /// </summary>
    public event TabletRemovedEventHandler TabletRemoved;

    private void OnTabletRemoved(TabletRemovedData data)
    {
      if (TabletRemoved != null)
      {
        TabletRemoved(this, data);
      }
    }

    void IStylusAsyncPlugin.CustomStylusDataAdded(RealTimeStylus sender, CustomStylusData data)
    {
      // Custom data is recognized by its runtime type name. Barrel button presses can arrive here
      // as well as through StylusButtonDown, and GestureRecognitionData carries the
      // GestureRecognizer plugin's results.
      Type t = data.Data.GetType();
      if (t.Name == "StylusButtonDownData")
      {
        // The press is ignored while right mode is already set or a stroke is in progress, so a
        // stroke never changes mode partway. When the overlay is activated, a new LassoMode
        // becomes current at once.
        if (!fRightMode && !fActiveStroke)
        {
          this.OnStylusButtonDown((StylusButtonDownData)data.Data);
          fRightMode = true;
          if (this.Activated)
          {
            this.CurrentMode = new LassoMode();
            this.UpdateCursor();
          }
        }
      }
      else if (t.Name == "StylusButtonUpData")
      {
        // Only the release of a press that set right mode is forwarded. The current LassoMode
        // stays until StylusInRange, InAirPackets or StylusUp puts StylusMode back.
        if (fRightMode)
        {
          this.OnStylusButtonUp((StylusButtonUpData)data.Data);
          fRightMode = false;
        }
      }
      else if (t.Name == "GestureRecognitionData")
      {
        GestureRecognitionData gestureData = data.Data as GestureRecognitionData;
        // Each recognition alternate is reported separately, and the strokes are gathered again
        // for each one. Strokes deleted by an earlier alternate's handler are therefore skipped
        // later.
        IEnumerator i = gestureData.GetEnumerator();
        while (i.MoveNext())
        {
          GestureAlternate gesture = (GestureAlternate) i.Current;
          Strokes strokesToAnalyze = this.Ink.CreateStrokes();
          // The newest stroke is offered when it still exists. The stroke before it is added only
          // when the alternate was drawn with more than one stroke; for example, a two-stroke
          // gesture drawn as A then B offers B and then A.
          if ((fGestureStrokes[1] != null) && !(fGestureStrokes[1].Deleted))
          {
            strokesToAnalyze.Add(fGestureStrokes[1]);
          }
          if ((gesture.StrokeCount > 1) && (fGestureStrokes[0] != null) && !(fGestureStrokes[0].Deleted))
          {
            strokesToAnalyze.Add(fGestureStrokes[0]);
          }
          ApplicationGestureEventArgs aga = new ApplicationGestureEventArgs(gesture.Id, gesture.Confidence, strokesToAnalyze);
          OnApplicationGesture(aga);
          // A handler sets DeleteStrokes to remove the gesture ink. StrokeDeleting is raised for
          // each stroke, all strokes are deleted together, and then StrokeDeleted is raised once
          // per stroke in the collection.
          if (aga.DeleteStrokes)
          {
            foreach(Stroke stroke in strokesToAnalyze)
            {
              OnStrokeDeleting(new StrokeEventArgs(stroke));
            }
            this.Ink.DeleteStrokes(strokesToAnalyze);
            for(int c=0; c < strokesToAnalyze.Count; c++)
            {
              OnStrokeDeleted(new System.EventArgs());
            }
          }
        }
      }
      // Every kind of custom data, handled above or not, is passed on to subscribers afterwards.
      this.OnCustomStylusDataAdded(data);
    }

    /// <summary>
    /// Occurs when an application specific gesture has been recieved.
    /// </summary>
    public event CustomStylusDataAddedEventHandler CustomStylusDataAdded;

    private void OnCustomStylusDataAdded(CustomStylusData data)
    {
      if (CustomStylusDataAdded != null)
      {
        CustomStylusDataAdded(this, data);
      }
    }

    /// <summary>
    /// Occurs when an application specific gesture has been recieved.
    /// </summary>
    public event ApplicationGestureEventHandler ApplicationGesture;

    private void OnApplicationGesture(ApplicationGestureEventArgs data)
    {
      if (ApplicationGesture != null)
      {
        ApplicationGesture(this, data);
      }
    }

    void IStylusAsyncPlugin.RealTimeStylusDisabled(RealTimeStylus sender, RealTimeStylusDisabledData data)
    {
      this.OnRealTimeStylusDisabled(data);
    }

    /// <summary>
    /// Occurs when the RealTimeStylus has been disabled by a thrown exception.
    /// </summary>
    public event RealTimeStylusDisabledEventHandler RealTimeStylusDisabled;

    private void OnRealTimeStylusDisabled(RealTimeStylusDisabledData data)
    {
      if (RealTimeStylusDisabled != null)
      {
        RealTimeStylusDisabled(this, data);
      }
    }

    void IStylusAsyncPlugin.StylusOutOfRange(RealTimeStylus sender, StylusOutOfRangeData data)
    {
      // Refreshes the cursor from its cache when the pen leaves range, then forwards the
      // notification.
      UpdateCursor();
      this.OnStylusOutOfRange(data);
    }

    /// <summary>
    /// Occurs when the stylus moves over a different tablet.
    /// </summary>
    public event StylusOutOfRangeEventHandler StylusOutOfRange;

    private void OnStylusOutOfRange(StylusOutOfRangeData data)
    {
      if (StylusOutOfRange != null)
      {
        StylusOutOfRange(this, data);
      }
    }

    void IStylusAsyncPlugin.StylusButtonUp(RealTimeStylus sender, StylusButtonUpData data)
    {
      this.OnStylusButtonUp(data);
      // The event is raised for every button. Right mode ends only for the button named "Barrel
      // Switch"; other buttons leave it untouched.
      string button = data.Stylus.Buttons.GetName(data.ButtonIndex);
      if (button == "Barrel Switch")
      {
        if (fRightMode)
        {
          fRightMode = false;
        }
      }
    }

    /// <summary>
    /// Occurs when a stylus button has been raised.
    /// </summary>
    public event StylusButtonUpEventHandler StylusButtonUp;

    private void OnStylusButtonUp(StylusButtonUpData data)
    {
      if (StylusButtonUp != null)
      {
        StylusButtonUp(this, data);
      }
    }

    void IStylusAsyncPlugin.StylusButtonDown(RealTimeStylus sender, StylusButtonDownData data)
    {
      this.OnStylusButtonDown(data);
      // Only the button named "Barrel Switch" starts right mode, and only with no stroke in
      // progress. When the overlay is activated, the active mode becomes a new LassoMode at once.
      string button = data.Stylus.Buttons.GetName(data.ButtonIndex);
      if (button == "Barrel Switch")
      {
        if (!fRightMode && !fActiveStroke)
        {
          fRightMode = true;
          if (this.Activated)
          {
            this.CurrentMode = new LassoMode();
            this.UpdateCursor();
          }
        }

      }
    }

    /// <summary>
    /// Occurs when a stylus button has been pressed down.
    /// </summary>
    public event StylusButtonDownEventHandler StylusButtonDown;

    private void OnStylusButtonDown(StylusButtonDownData data)
    {
      if (StylusButtonDown != null)
      {
        StylusButtonDown(this, data);
      }
    }

    void IStylusAsyncPlugin.StylusInRange(RealTimeStylus sender, StylusInRangeData data)
    {
      // An inverted tip means eraser only while the overlay is activated. The mode is switched
      // only when this state changes, so StylusMode is not reapplied on every in-range report.
      bool isEraser = data.Stylus.Inverted && Activated;
      if (fInvertedMode != isEraser)
      {
        fInvertedMode = isEraser;
        if (isEraser)
        {
          this.CurrentMode = new EraserMode();
        }
        else
        {
          this.CurrentMode = this.StylusMode;
        }
      }
      // With the barrel held, lasso is entered if it is not already active. With the barrel
      // released, a temporary LassoMode gives way to StylusMode, unless StylusMode is that same
      // instance. Otherwise the cache is cleared, so the cursor is regenerated each time the pen
      // comes into range.
      if (fRightMode && this.Activated && !(this.CurrentMode is LassoMode))
      {
        this.CurrentMode = new LassoMode();
        this.UpdateCursor();
      }
      else if (!fRightMode && (this.CurrentMode is LassoMode) && (this.CurrentMode != this.StylusMode))
      {
        this.CurrentMode = this.StylusMode;
        this.UpdateCursor();
      }
      else
      {
        UpdateCursor(true);
      }
      this.OnStylusInRange(data);
    }

    /// <summary>
    /// Updates the cursor.
    /// </summary>
    private void UpdateCursor()
    {
      this.UpdateCursor(false);
    }

    /// <summary>
    /// Updates the cursor.
    /// </summary>
    private void UpdateCursor(bool clearCache)
    {
      // Passing true discards the cached cursor, so the branch below always builds a fresh one.
      if (clearCache)
      {
        if (fLastCursor != null)
        {
          fLastCursor.Dispose();
          fLastCursor = null;
        }
      }
      PixelMapX mapX;
      PixelMapY mapY;
      // A Graphics for the screen, not the window, supplies the resolution for the pixel maps.
      using (Graphics g = Graphics.FromHwnd(System.IntPtr.Zero))
      {
        mapX = new PixelMapX(g);
        mapY = new PixelMapY(g);
      }
      if (fCurrentMode is WritingInstrumentMode)
      {
        // The cached cursor is reused unless it was built for another kind of mode or the default
        // pen width, height or color has changed since.
        if ((fLastCursor == null) || !(fLastCursor.Mode is WritingInstrumentMode) || (fLastCursor.Width != fDefaultDrawingAttributes.Width) || (fLastCursor.Height != fDefaultDrawingAttributes.Height) || (fLastCursor.Color.ToArgb() != fDefaultDrawingAttributes.Color.ToArgb()))
        {
          if (fLastCursor != null)
          {
            fLastCursor.Dispose();
            fLastCursor = null;
          }
          {
            // The pen size is in ink units. The forward matrices scale it, H2P turns it into
            // pixels, and each side is kept at 2 pixels or more so a fine pen still gets a visible
            // cursor.
            Point size = new Point((int)fDefaultDrawingAttributes.Width, (int)fDefaultDrawingAttributes.Height);
            Point[] points = new Point[]{size};
            this.TransformVectors(points); // Modifies Points in Place so it is not required to assign the value
            size.X = Math.Max(2, mapX.H2P(points[0].X));
            size.Y = Math.Max(2, mapY.H2P(points[0].Y));

            Rectangle rect = new Rectangle(0, 0, size.X, size.Y);
            // The pen shape is drawn at (1,1) in the pen color over a white shape one pixel larger
            // on every side, and the bitmap is one pixel wider and taller than that outline. For
            // example, a 4 by 4 pixel pen gives a 6 by 6 outline at (0,0) and a 7 by 7 bitmap.
            rect.Offset(1, 1);
            Rectangle hotspotRect = rect;
            hotspotRect.Inflate(1, 1);

            using (Bitmap bitmap = new Bitmap(hotspotRect.Width + 1, hotspotRect.Height + 1))
            {
              using (Graphics g = Graphics.FromImage(bitmap))
              {
                // A ball tip gives round shapes; any other tip gives square ones.
                if (fDefaultDrawingAttributes.PenTip == PenTip.Ball)
                {
                  g.FillEllipse(System.Drawing.Brushes.White, hotspotRect);
                  using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(fDefaultDrawingAttributes.Color))
                  {
                    g.FillEllipse(brush, rect);
                  }
                }
                else
                {
                  g.FillRectangle(System.Drawing.Brushes.White, hotspotRect);
                  using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(fDefaultDrawingAttributes.Color))
                  {
                    g.FillRectangle(brush, rect);
                  }
                }
              }
              // The icon handle from GetHicon is stored in LastCursor, so it is destroyed when
              // that record is next disposed by UpdateCursor or by Dispose.
              IntPtr hicon = bitmap.GetHicon();
              fCursor = new Cursor(hicon);
              fLastCursor = new LastCursor();
              fLastCursor.Mode  = fCurrentMode;
              fLastCursor.Width = (int)fDefaultDrawingAttributes.Width;
              fLastCursor.Height = (int)fDefaultDrawingAttributes.Height;
              fLastCursor.Color = fDefaultDrawingAttributes.Color;
              fLastCursor.Icon = hicon;
            }
          }
        }
      }
      else if (fCurrentMode is EraserMode)
      {
        // Rebuilt when the previous cursor was not an eraser cursor or when the eraser mode or
        // width has changed.
        if ((fLastCursor == null) || !(fLastCursor.Mode is EraserMode) || (fLastCursor.EraserMode != this.EraserMode) || (fLastCursor.Width != this.EraserWidth))
        {
          if (fLastCursor != null)
          {
            fLastCursor.Dispose();
            fLastCursor = null;
          }
          IntPtr hicon = System.IntPtr.Zero;
          // Stroke erase uses an icon loaded from an embedded resource of this assembly; point
          // erase draws a square the size of the eraser.
          if (this.EraserMode == InkOverlayEraserMode.StrokeErase)
          {
            if (fStrokeEraseIcon == null)
            {
              using (System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Garviria.OnCourse.Ink.strokeerase.ico"))
              {
                fStrokeEraseIcon = new Icon(stream);
              }
            }
            hicon = fStrokeEraseIcon.Handle;
          }
          else
          {
            // The eraser width is transformed, scaled by Dpi over the 2540 HIMETRIC units in an
            // inch, and kept at 2 pixels or more. For example, the default 212 with identity
            // matrices and a Dpi of 96 gives 212 times 96 over 2540, or 8.01, so an 8 by 8 square
            // is drawn in a 9 by 9 bitmap whose extra pixel holds the right and bottom border
            // line.
            Point size = new Point(this.EraserWidth, this.EraserWidth);
            Point[] points = new Point[]{size};
            this.TransformVectors(points); // Modifies Points in Place so it is not required to assign the value
            // Adjust to ink space
            size.X = Math.Max(2, (int) Math.Round((float)(points[0].X * mapX.Dpi)/2540));
            size.Y = Math.Max(2, (int) Math.Round((float)(points[0].Y * mapY.Dpi)/2540));

            Rectangle rect = new Rectangle(0, 0, size.X, size.Y);

            using (Bitmap bitmap = new Bitmap(rect.Width + 1, rect.Height + 1))
            {
              using (Graphics g = Graphics.FromImage(bitmap))
              {
                using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.White))
                using (System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Black))
                {
                  g.FillRectangle(brush, rect);
                  g.DrawRectangle(pen, rect);
                }
              }
              hicon = bitmap.GetHicon();
            }
          }
          // Both eraser variants fill the same caching record, including the eraser mode and width
          // that the check above compares.
          fCursor = new Cursor(hicon);
          fLastCursor = new LastCursor();
          fLastCursor.Mode  = fCurrentMode;
          fLastCursor.EraserMode = this.EraserMode;
          fLastCursor.Width = this.EraserWidth;
          fLastCursor.Icon = (fStrokeEraseIcon != null && hicon == fStrokeEraseIcon.Handle) ? IntPtr.Zero : hicon;
        }
      }
      else if (fCurrentMode is LassoMode)
      {
        if ((fLastCursor == null) || !(fLastCursor.Mode is LassoMode))
        {
          if (fLastCursor != null)
          {
            fLastCursor.Dispose();
            fLastCursor = null;
          }
          // Lasso and all other modes use stock cursors, so their record holds only the mode and
          // no icon handle.
          fCursor = Cursors.Cross;
          fLastCursor =	 new LastCursor();
          fLastCursor.Mode  = fCurrentMode;
        }
      }
      else
      {
        if (fLastCursor != null)
        {
          fLastCursor.Dispose();
          fLastCursor = null;
        }
        fCursor = Cursors.Arrow;
        fLastCursor = new LastCursor();
        fLastCursor.Mode  = fCurrentMode;
      }
    }

    /// <summary>
    /// Occurs when the stylus is in range of a tablet that is supported by the RealTimeStylus.
    /// </summary>
    public event StylusInRangeEventHandler StylusInRange;

    private void OnStylusInRange(StylusInRangeData data)
    {
      if (StylusInRange != null)
      {
        StylusInRange(this, data);
      }
    }

    void IStylusAsyncPlugin.RealTimeStylusEnabled(RealTimeStylus sender, RealTimeStylusEnabledData data)
    {
      this.OnRealTimeStylusEnabled(data);
    }

    /// <summary>
    /// Occurs when the RealTimeStylus has been (re)enabled.
    /// </summary>
    public event RealTimeStylusEnabledEventHandler RealTimeStylusEnabled;

    private void OnRealTimeStylusEnabled(RealTimeStylusEnabledData data)
    {
      if (RealTimeStylusEnabled != null)
      {
        RealTimeStylusEnabled(this, data);
      }
    }

    void IStylusAsyncPlugin.SystemGesture(RealTimeStylus sender, SystemGestureData data)
    {
      this.OnSystemGesture(data);
    }

    /// <summary>
    /// Occurs when the RealTimeStylus has detected an interaction with a system touch gesture.
    /// </summary>
    public event SystemGestureEventHandler SystemGesture;

    private void OnSystemGesture(SystemGestureData data)
    {
      if (SystemGesture != null)
      {
        SystemGesture(this, data);
      }
    }

    void IStylusAsyncPlugin.TabletAdded(RealTimeStylus sender, TabletAddedData data)
    {
      this.OnTabletAdded(data);
    }

    /// <summary>
    /// Occurs when a tablet is added.
    /// </summary>
    public event TabletAddedEventHandler TabletAdded;

    private void OnTabletAdded(TabletAddedData data)
    {
      if (TabletAdded != null)
      {
        TabletAdded(this, data);
      }
    }

    void IStylusAsyncPlugin.Error(RealTimeStylus sender, ErrorData data)
    {
      this.OnError(data);
    }

    /// <summary>
    /// Occurs when an error has occured in the RealTimeStylus.
    /// </summary>
    public event ErrorEventHandler Error;

    private void OnError(ErrorData data)
    {
      if (Error != null)
      {
        Error(this, data);
      }
    }

    void IStylusAsyncPlugin.InAirPackets(RealTimeStylus sender, InAirPacketsData data)
    {
      // Hover packets are converted to ink space in place, with the same loop used for contact
      // packets.
      for (int i = 0; i < data.GetData().Length; i += data.PacketPropertyCount)
      {
        Point[] points = new Point[] { new Point(data.GetData()[i], data.GetData()[i+1]) };
        TransformPoints(points, true);
        data.GetData()[i] = points[0].X;
        data.GetData()[i+1] = points[0].Y;
      }

      // The last packet starts one packet length before the end of the array; with 12 ints and 4
      // properties, that is offset 8.
      int packetpos = data.GetData().Length - data.PacketPropertyCount;
      fLastPoint = new Point(data.GetData()[packetpos], data.GetData()[packetpos + 1]);

      // Repeats the mode checks of StylusInRange for every hover batch, so tip or barrel changes
      // made while the pen stays in range are picked up. UpdateCursor keeps its cache here, so it
      // rebuilds only when something changed.
      bool isEraser = data.Stylus.Inverted && Activated;
      if (fInvertedMode != isEraser)
      {
        fInvertedMode = isEraser;
        if (isEraser)
        {
          this.CurrentMode = new EraserMode();
        }
        else
        {
          this.CurrentMode = this.StylusMode;
        }
      }
      if (fRightMode && this.Activated && !(this.CurrentMode is LassoMode))
      {
        this.CurrentMode = new LassoMode();
      }
      else if (!fRightMode && (this.CurrentMode is LassoMode) && (this.CurrentMode != this.StylusMode))
      {
        this.CurrentMode = this.StylusMode;
      }

      this.UpdateCursor();
      this.OnInAirPackets(data);
    }

    /// <summary>
    /// Occurs when new cursor location data has arrived while in eraser or stroke select modes.
    /// </summary>
    public event InAirPacketsEventHandler InAirPackets;

    private void OnInAirPackets(InAirPacketsData data)
    {
      if (InAirPackets != null)
      {
        InAirPackets(this, data);
      }
    }

    void IStylusAsyncPlugin.Packets(RealTimeStylus sender, PacketsData data)
    {
      // A batch without data is skipped entirely, and no events are raised for it.
      if (data.GetData() == null)
        return;
      // The untransformed values are stored first for stroke creation. The array is then converted
      // to ink space, and the converted values go to fCurrentPackets and the Packets event.
      fRawPackets.AddRange(data.GetData());
      for (int i = 0; i < data.GetData().Length; i += data.PacketPropertyCount)
      {
        Point[] points = new Point[] { new Point(data.GetData()[i], data.GetData()[i+1]) };
        TransformPoints(points, true);
        data.GetData()[i] = points[0].X;
        data.GetData()[i+1] = points[0].Y;
      }
      int packetpos = data.GetData().Length - data.PacketPropertyCount;
      fLastPoint = new Point(data.GetData()[packetpos], data.GetData()[packetpos + 1]);
      fCurrentPackets.AddRange(data.GetData());
      OnPackets(data);
      // In lasso mode, a point is reported only if it moved more than LASSO_MIN_DELTA on either
      // axis from the last reported point. For example, from (1000, 1000) the point (1150, 1100)
      // is dropped, while (1250, 1050) is reported and becomes the new reference.
      if (this.CurrentMode is LassoMode && this.Activated)
      {
        ArrayList points = new ArrayList();
        for (int i=0; i<data.GetData().Length; i+=data.PacketPropertyCount)
        {
          Point point = new Point(data.GetData()[i], data.GetData()[i+1]);
          if ((Math.Abs(point.X - fLassoPoint.X) > LASSO_MIN_DELTA) || (Math.Abs(point.Y - fLassoPoint.Y) > LASSO_MIN_DELTA))
          {
            points.Add(point);
            fLassoPoint = point;
          }
        }
        if (points.Count > 0)
        {
          Point[] pointsToSend = (Point[])points.ToArray(typeof(Point));
          OnLassoPoints(new LassoEventArgs(pointsToSend));
        }
      }
      else if (this.CurrentMode is EraserMode && this.Activated)
      {
        ArrayList rectangles = new ArrayList();
        // Stroke erase uses fixed 100-unit squares and point erase uses EraserWidth. Each square
        // is centred on its packet.
        int width = (this.EraserMode == InkOverlayEraserMode.StrokeErase)?100:this.EraserWidth;
        int[] data2 = data.GetData();
        int packetproperties = data.PacketPropertyCount;
        for (int i=0; i<data2.Length; i+=packetproperties)
        {
          // A packet produces a square only when it moved more than 30 units on an axis since the
          // previous packet, but fEraserPoint follows every packet. For example, (500, 500)
          // followed by (520, 510) produces nothing for the second packet. The event and erasing
          // still run when the list is empty.
          if ((Math.Abs(data2[i] - fEraserPoint.X) > 30) ||
            (Math.Abs(data2[i + 1] - fEraserPoint.Y) > 30))
          {
            rectangles.Add(new Rectangle(data2[i] - (width/2), data2[i+1] - (width/2), width, width));
          }
          fEraserPoint.X = data2[i];
          fEraserPoint.Y = data2[i + 1];
        }
        Rectangle[] rectanglesToSend = (Rectangle[])rectangles.ToArray(typeof(Rectangle));
        OnEraserRectangles(new EraserEventArgs(rectanglesToSend));
        this.ProcessEraserRectangles(rectanglesToSend);
      }
    }

    /// <summary>
    /// Occurs when new packets have arrived from the RealTimeStylus.
    /// </summary>
    public event PacketsEventHandler Packets;

    private void OnPackets(PacketsData data)
    {
      if (Packets != null)
      {
        Packets(this, data);
      }
    }

    /// <summary>
    /// Converts the incoming RealTimeStylus packets into a Real Ink.
    /// </summary>
    /// <param name="sender">The RealTimeStylus that has fired this event.</param>
    /// <param name="data">The packet information.</param>
    void IStylusAsyncPlugin.StylusDown(RealTimeStylus sender, StylusDownData data)
    {
      // Starts a stroke: the flags make StylusMode changes wait for StylusUp, fTrackingPoint
      // returns to its (0,0) not-started value, and both packet buffers start empty.
      fStylusDown = true;
      fActiveStroke = true;
      fTrackingPoint = new Point(0, 0);
      fCurrentPackets.Clear();
      fRawPackets.Clear();
      // The raw buffer gets the untransformed packets before the in-place conversion below.
      fRawPackets.AddRange(data.GetData());
      for (int i = 0; i < data.GetData().Length; i += data.PacketPropertyCount)
      {
        Point[] points = new Point[] { new Point(data.GetData()[i], data.GetData()[i+1]) };
        TransformPoints(points, true);
        data.GetData()[i] = points[0].X;
        data.GetData()[i+1] = points[0].Y;
      }
      int packetpos = data.GetData().Length - data.PacketPropertyCount;
      fLastPoint = new Point(data.GetData()[packetpos], data.GetData()[packetpos + 1]);

      // Lassoing or Erasing is raised before StylusDown, so those handlers run before any
      // stylus-down handler.
      if (this.CurrentMode is LassoMode && this.Activated)
      {
        this.OnLassoing(new EventArgs());
      }
      else if (this.CurrentMode is EraserMode && this.Activated)
      {
        this.OnErasing(new EventArgs());
      }
      fCurrentPackets.AddRange(data.GetData());
      OnStylusDown(data);
      if (this.CurrentMode is LassoMode && this.Activated)
      {
        // Starting the reference at (-LASSO_MIN_DELTA, -LASSO_MIN_DELTA) lets the first point be
        // reported unless both of its coordinates lie between -400 and 0. For example, (500, 300)
        // differs by 700 in X and is sent.
        fLassoPoint = new Point(-LASSO_MIN_DELTA, -LASSO_MIN_DELTA);
        ArrayList points = new ArrayList();
        for (int i=0; i<data.GetData().Length; i+=data.PacketPropertyCount)
        {
          Point point = new Point(data.GetData()[i], data.GetData()[i+1]);
          if ((Math.Abs(point.X - fLassoPoint.X) > LASSO_MIN_DELTA) || (Math.Abs(point.Y - fLassoPoint.Y) > LASSO_MIN_DELTA))
          {
            points.Add(point);
            fLassoPoint = point;
          }
        }
        if (points.Count > 0)
        {
          Point[] pointsToSend = (Point[])points.ToArray(typeof(Point));
          OnLassoPoints(new LassoEventArgs(pointsToSend));
        }
      }
      else if (this.CurrentMode is EraserMode && this.Activated)
      {
        ArrayList rectangles = new ArrayList();
        // Unlike Packets, every packet of the first batch becomes a square, with no 30-unit
        // filter.
        int width = (this.EraserMode == InkOverlayEraserMode.StrokeErase)?100:this.EraserWidth;
        for (int i=0; i<data.GetData().Length; i+=data.PacketPropertyCount)
          rectangles.Add(new Rectangle(data.GetData()[i] - (width/2), data.GetData()[i+1] - (width/2), width, width));

        Rectangle[] rectanglesToSend = (Rectangle[])rectangles.ToArray(typeof(Rectangle));
        OnEraserRectangles(new EraserEventArgs(rectanglesToSend));
        this.ProcessEraserRectangles(rectanglesToSend);
      }
    }

    /// <summary>
    /// Occurs when the stylus has touched the tablet surface or accepted by RealTimeStylus.
    /// </summary>
    public event StylusDownEventHandler StylusDown;

    private void OnStylusDown(StylusDownData data)
    {
      if (StylusDown != null)
      {
        StylusDown(this, data);
      }
    }

    /// <summary>
    /// Occurs when the button dispays it is in the last position.
    /// </summary>
    /// <param name="sender">The RealTimeStylus that has fired this event.</param>
    /// <param name="data">The packet information.</param>
    void IStylusAsyncPlugin.StylusUp(RealTimeStylus sender, StylusUpData data)
    {
      // When the first value of the data is Int32.MinValue, isNewStroke is false and no ink stroke
      // is created; lasso and eraser handling still run.
      bool isNewStroke  = data[0] != Int32.MinValue;
      // The final packets are added to both buffers as in Packets. fRawPackets then holds the
      // whole stroke untransformed, and fCurrentPackets holds it in ink space.
      fRawPackets.AddRange(data.GetData());
      for (int i = 0; i < data.GetData().Length; i += data.PacketPropertyCount)
      {
        Point[] points = new Point[] { new Point(data.GetData()[i], data.GetData()[i+1]) };
        TransformPoints(points, true);
        data.GetData()[i] = points[0].X;
        data.GetData()[i+1] = points[0].Y;
      }
      int packetpos = data.GetData().Length - data.PacketPropertyCount;
      fLastPoint = new Point(data.GetData()[packetpos], data.GetData()[packetpos + 1]);
      fCurrentPackets.AddRange(data.GetData());
      // A stroke is kept only in a writing mode and only while the overlay is activated; lasso and
      // eraser strokes never become ink.
      if (this.CurrentMode is WritingInstrumentMode && isNewStroke && this.Activated)
      {
        OnStrokeAdding(new EventArgs());
        // The stroke is built from the untransformed packets, using the property description of
        // the tablet that produced them. It is then moved into ink space by the inverse view
        // matrix, which also scales pen width, and by the inverse object matrix, the same order
        // TransformPoints uses.
        Stroke stroke = fInk.CreateStroke(
          (int[])fRawPackets.ToArray(typeof(int)),
          fRealTimeStylus.GetTabletPropertyDescriptionCollection(data.Stylus.TabletContextId));
        /* Set its transforms as the entire ink but reverse */
        lock (fViewTransform)
        {
          if (fViewTransform.IsInvertible)
          {
            Matrix viewMatrix = fViewTransform.Clone();
            viewMatrix.Invert();
            stroke.Transform(viewMatrix, true);
          }
        }
        lock (fObjectTransform)
        {
          if (fObjectTransform.IsInvertible)
          {
            Matrix objMatrix = fObjectTransform.Clone();
            objMatrix.Invert();
            stroke.Transform(objMatrix);
          }
        }

        // Each stroke gets its own copy of the defaults, so later attribute changes do not restyle
        // it.
        stroke.DrawingAttributes = (DrawingAttributes)fDefaultDrawingAttributes.Clone();

        // Shifts the two-stroke gesture history: the stroke that was newest moves to index 0.
        fGestureStrokes[0] = fGestureStrokes[1];
        fGestureStrokes[1] = stroke;

        StrokeEventArgs sea = new StrokeEventArgs(stroke);
        this.OnStrokeAdded(sea);
      }
      // At the end of a lasso stroke, the remaining points are sent with the usual thinning. The
      // whole path in fCurrentPackets is then thinned again starting from (0,0) and sent through
      // Lassoed. The current batch's stride is used for the whole buffer, so every batch of the
      // stroke must have the same packet size.
      if (this.CurrentMode is LassoMode && this.Activated)
      {
        ArrayList points = new ArrayList();
        for (int i = 0; i < data.GetData().Length; i+=data.PacketPropertyCount )
        {
          Point point = new Point(data.GetData()[i], data.GetData()[i+1]);
          if ((Math.Abs(point.X - fLassoPoint.X) > LASSO_MIN_DELTA) || (Math.Abs(point.Y - fLassoPoint.Y) > LASSO_MIN_DELTA))
          {
            points.Add(point);
            fLassoPoint = point;
          }
        }
        if (points.Count > 0)
        {
          Point[] pointsToSend = (Point[])points.ToArray(typeof(Point));
          OnLassoPoints(new LassoEventArgs(pointsToSend));
        }

        fLassoPoint = Point.Empty;
        points.Clear();
        for(int i=0; i<fCurrentPackets.Count; i+=data.PacketPropertyCount)
        {
          Point point = new Point((int)fCurrentPackets[i], (int)fCurrentPackets[i+1]);
          if ((Math.Abs(point.X - fLassoPoint.X) > LASSO_MIN_DELTA) || (Math.Abs(point.Y - fLassoPoint.Y) > LASSO_MIN_DELTA))
          {
            points.Add(new Point((int)fCurrentPackets[i], (int)fCurrentPackets[i+1]));
            fLassoPoint = point;
          }
        }

        if (points.Count > 0)
        {
          Point[] pointsToSend = (Point[])points.ToArray(typeof(Point));
          OnLassoed(new LassoEventArgs(pointsToSend));
        }
      }
      else if (this.CurrentMode is EraserMode && this.Activated)
      {
        // At the end of an eraser stroke, the last batch's squares are applied as in StylusDown,
        // with no movement filter. Erased then reports one square for every packet of the stroke.
        ArrayList rectangles = new ArrayList();
        int width = (this.EraserMode == InkOverlayEraserMode.StrokeErase)?100:this.EraserWidth;
        for (int i = 0; i < data.GetData().Length; i += data.PacketPropertyCount)
          rectangles.Add(new Rectangle(data.GetData()[i] - (width/2), data.GetData()[i+1] - (width/2), width, width));

        Rectangle[] rectanglesToSend = (Rectangle[])rectangles.ToArray(typeof(Rectangle));
        OnEraserRectangles(new EraserEventArgs(rectanglesToSend));
        ProcessEraserRectangles(rectanglesToSend);
        rectangles.Clear();
        for(int i=0; i<fCurrentPackets.Count; i+=data.PacketPropertyCount)
        {
          rectangles.Add(new Rectangle((int)fCurrentPackets[i] - (width/2), (int)fCurrentPackets[i+1] - (width/2), width, width));
        }
        rectanglesToSend = (Rectangle[])rectangles.ToArray(typeof(Rectangle));
        OnErased(new EraserEventArgs(rectanglesToSend));
      }
      // A lasso entered through the barrel button ends here once the button is up, unless
      // StylusMode is the same LassoMode instance.
      if (!fRightMode && (this.CurrentMode is LassoMode) && (this.CurrentMode != this.StylusMode))
      {
        this.CurrentMode = this.StylusMode;
        this.UpdateCursor();
      }
      // fActiveStroke is cleared before the deferred mode is applied; otherwise the StylusMode
      // setter would defer that mode again.
      fActiveStroke = false;
      fTrackingPoint = new Point(0, 0);
      fCurrentPackets.Clear();
      fRawPackets.Clear();
      if (fAfterStrokeMode != null)
      {
        this.StylusMode = fAfterStrokeMode;
        fAfterStrokeMode = null;
      }
      // StylusUp subscribers still see IsStylusDown as true; it is cleared only after they return.
      OnStylusUp(data);
      fStylusDown = false;
    }

    /// <summary>
    /// Occurs when the stylus has left the tablet surface or no more packets are arriving from tablet.
    /// </summary>
    public event StylusUpEventHandler StylusUp;

    private void OnStylusUp(StylusUpData data)
    {
      if (StylusUp != null)
      {
        StylusUp(this, data);
      }
    }
    #endregion

    /// <summary>
    /// The notifications this plugin is interested in.
    /// </summary>
    /// <value>All stylus data.</value>
    public DataInterestMask DataInterest
    {
      get
      {
        // Asks RealTimeStylus for every kind of stylus notification, so all the IStylusAsyncPlugin
        // methods above are called.
        return DataInterestMask.AllStylusData;
      }
    }

    /// <summary>
    /// Cleans up resources.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Cleans up resources.
    /// </summary>
    private void Dispose(bool disposing)
    {
      // Destroys the cached cursor's icon handle, then disposes the dynamic renderer, the gesture
      // recognizer and the RealTimeStylus, clearing each field in turn.
      if (fLastCursor != null && fLastCursor.Icon != IntPtr.Zero)
      {
        fLastCursor.Dispose();
        fLastCursor = null;
      }
      if (fStrokeEraseIcon != null)
      {
        fStrokeEraseIcon.Dispose();
        fStrokeEraseIcon = null;
      }
      if (fInkRenderer != null)
      {
        if (fInkRenderer is DynamicRenderer)
        {
          ((DynamicRenderer)fInkRenderer).Dispose();
        }
        fInkRenderer = null;
      }
      if (fGestureRecognizer != null)
      {
        fGestureRecognizer.Dispose();
        fGestureRecognizer = null;
      }
      fLassoRenderer = null;
      if (fRealTimeStylus != null)
      {
        try
        {
          fRealTimeStylus.Dispose();
        }
        catch (ArgumentException)
        {
          // RealTimeStylus partially constructed and cannot dispose correctly
        }
        // The field is cleared whether or not Dispose completed.
        fRealTimeStylus = null;
      }
    }
    ~RtsOverlay()
    {
      // Runs the same release path when Dispose was not called.
      Dispose(false);
    }

    /// <summary>
    /// Records what the current cursor was built from (mode, eraser mode, pen size and color) and
    /// the icon handle it owns, so UpdateCursor can tell whether a rebuild is needed. Dispose
    /// destroys the handle through Win32.DestroyIcon and zeroes it, so a second call does nothing.
    /// </summary>
    private class LastCursor : IDisposable
    {
      public StylusMode Mode = null;
      public InkOverlayEraserMode EraserMode = InkOverlayEraserMode.StrokeErase;
      public Size Size = Size.Empty;
      public int Width
      {
        get { return this.Size.Width; }
        set { this.Size = new Size(value, this.Size.Height); }
      }
      public int Height
      {
        get { return this.Size.Height; }
        set { this.Size = new Size(this.Size.Width, value); }
      }
      public Color Color = System.Drawing.Color.Empty;
      public IntPtr Icon = System.IntPtr.Zero;

      public void Dispose()
      {
        if (this.Icon != System.IntPtr.Zero)
        {
          Win32.DestroyIcon(this.Icon);
          this.Icon = System.IntPtr.Zero;
        }
      }
    }

    /// <summary>
    /// Erases the ink under the given eraser rectangles, either whole strokes or the touched parts of strokes.
    /// </summary>
    /// <param name="rectangles">The eraser rectangles in ink space.</param>
    private void ProcessEraserRectangles(Rectangle[] rectangles)
    {
      // Stroke erase walks from fTrackingPoint toward each square in steps of one square width and
      // deletes every stroke a stepped square touches. Strokes crossed between two far-apart
      // packets are therefore still erased.
      if (this.EraserMode == InkOverlayEraserMode.StrokeErase)
      {
        Rectangle invalidRect = new Rectangle(0, 0, 0, 0);
        foreach (Rectangle rect in rectangles)
        {
          // On the first square of a stroke, the walk starts one square up and to the left. With
          // width 100 and a square at (1000, 1000), the start is (900, 900), the distance is 141,
          // each step moves 70 on each axis, one hit test runs at (970, 970), and the remaining 41
          // is left for the next square.
          if (fTrackingPoint.X == 0 && fTrackingPoint.Y == 0)
          {
            fTrackingPoint = new Point(rect.X - rect.Width, rect.Y - rect.Height);
          }
          int dx = rect.X - fTrackingPoint.X;
          int dy = rect.Y - fTrackingPoint.Y;
          int step = rect.Width;
          // The integer distance is consumed one step at a time. Any remainder shorter than a step
          // is not walked, and the next square continues from the updated fTrackingPoint.
          int distance = (int)Math.Sqrt((double)(dx * dx) + (double)(dy * dy));
          if (distance >= step)
          {
            int stepX = (int)((float)step * dx / distance);
            int stepY = (int)((float)step * dy / distance);
            for (; distance >= step; distance -= step)
            {
              Rectangle hitRect = new Rectangle(fTrackingPoint + new Size(stepX, stepY), rect.Size);
              // A near-zero intersect percentage means a stroke counts as hit if any part of it
              // lies inside the square.
              Strokes hits = fInk.HitTest(hitRect, 1e-26f);
              foreach (Stroke stroke in hits)
              {
                // The union of the deleted strokes' bounding boxes is collected, so one Invalidate
                // repaints them all.
                if (invalidRect.IsEmpty)
                {
                  invalidRect = stroke.GetBoundingBox();
                }
                else
                {
                  invalidRect = Rectangle.Union(invalidRect, stroke.GetBoundingBox());
                }
                OnStrokeDeleting(new StrokeEventArgs(stroke));
                this.Ink.DeleteStroke(stroke);
                OnStrokeDeleted(new System.EventArgs());
              }
              fTrackingPoint.X += stepX;
              fTrackingPoint.Y += stepY;
            }
          }
        }
        if (!invalidRect.IsEmpty)
        {
          Invalidate(invalidRect);
        }
      }
      else
      {
        // Point erase first turns the path into overlapping squares spaced half a width apart. It
        // then cuts out of each hit stroke only the parts inside those squares.
        ArrayList eraseRectangles = new ArrayList();
        foreach (Rectangle rect in rectangles)
        {
          // The first walk starts half a width left of the first square's corner. That yields
          // exactly one square at the first position; with width 212, the start is 106 units left
          // of it.
          if (fTrackingPoint.X == 0 && fTrackingPoint.Y == 0)
          {
            fTrackingPoint.X = rect.X - rect.Width / 2;
            fTrackingPoint.Y = rect.Y;
          }
          int dx = rect.X - fTrackingPoint.X;
          int dy = rect.Y - fTrackingPoint.Y;
          int step = rect.Width / 2;
          int distance = (int)Math.Sqrt((double)dx * dx + (double)dy * dy);
          if (distance >= step)
          {
            int stepX = (int)((float)step * dx / distance);
            int stepY = (int)((float)step * dy / distance);
            for (; distance >= step; distance -= step)
            {
              eraseRectangles.Add(new Rectangle(fTrackingPoint + new Size(stepX, stepY), rect.Size));
              fTrackingPoint.X += stepX;
              fTrackingPoint.Y += stepY;
            }
          }
        }

        // The union of the squares narrows the hit test to strokes near the path. Once hits are
        // found, the repaint area becomes the bounding box of those strokes.
        Rectangle invalidRect = new Rectangle(0, 0, 0, 0);
        foreach (Rectangle rect in eraseRectangles)
        {
          if (invalidRect.IsEmpty)
          {
            invalidRect = rect;
          }
          else
          {
            invalidRect = Rectangle.Union(rect, invalidRect);
          }
        }

        Strokes hits = null;
        if (!invalidRect.IsEmpty)
        {
          hits = this.Ink.HitTest(invalidRect, 1e-24f);
        }
        if (hits != null && hits.Count > 0)
        {
          invalidRect = hits.GetBoundingBox();
          foreach (Stroke stroke in hits)
          {
            // Ranges of the stroke to erase, as (begin, end) float indices
            ArrayList ranges = new ArrayList();
            foreach (Rectangle rect in eraseRectangles)
            {
              StrokeIntersection[] intersections = stroke.GetRectangleIntersections(rect);
              foreach (StrokeIntersection intersection in intersections)
              {
                // Each intersection gives float indices along the stroke. A negative EndIndex
                // means the piece runs to the stroke's end and is stored as float.MaxValue; a
                // negative BeginIndex is kept and means the piece starts at the beginning.
                float begin = intersection.BeginIndex;
                float end = intersection.EndIndex;
                if (end < 0f)
                {
                  end = float.MaxValue;
                }
                // Ranges are kept sorted by start. A new range goes before the first range it ends
                // ahead of, merges into the first range it overlaps, or is appended. For example,
                // with [(2.5, 6.0)], adding (3.5, 7.0) gives [(2.5, 7.0)], and adding (0.5, 1.0)
                // then gives [(0.5, 1.0), (2.5, 7.0)].
                int index = 0;
                for (; index < ranges.Count; index++)
                {
                  float rangeBegin = ((PointF)ranges[index]).X;
                  float rangeEnd = ((PointF)ranges[index]).Y;
                  if (end < rangeBegin)
                  {
                    ranges.Insert(index, new PointF(begin, end));
                    break;
                  }
                  if ((begin >= rangeBegin && begin <= rangeEnd) || (end <= rangeEnd && end >= rangeBegin) || (begin <= rangeBegin && end >= rangeEnd))
                  {
                    ranges[index] = new PointF(Math.Min(begin, rangeBegin), Math.Max(end, rangeEnd));
                    break;
                  }
                }
                if (index == ranges.Count)
                {
                  ranges.Add(new PointF(begin, end));
                }
              }
            }

            // A merge can make a range reach its next neighbour, so adjacent pairs are merged
            // repeatedly until a full pass changes nothing. For example, [(1, 3), (2, 5), (4, 7)]
            // becomes [(1, 5), (4, 7)] and then [(1, 7)].
            bool merged;
            do
            {
              merged = true;
              int count = ranges.Count;
              for (int index = 0; index < count - 1; index++)
              {
                float begin = ((PointF)ranges[index]).X;
                float end = ((PointF)ranges[index]).Y;
                float nextBegin = ((PointF)ranges[index + 1]).X;
                float nextEnd = ((PointF)ranges[index + 1]).Y;
                if (end >= nextBegin)
                {
                  if ((begin >= nextBegin && begin <= nextEnd) || (end <= nextEnd && end >= nextBegin) || (begin <= nextBegin && end >= nextEnd))
                  {
                    ranges[index] = new PointF(Math.Min(begin, nextBegin), Math.Max(end, nextEnd));
                    ranges.RemoveAt(index + 1);
                    index--;
                    count--;
                    merged = false;
                  }
                }
              }
            } while (!merged);

            // Ranges are cut from last to first. Split leaves the earlier part in stroke, so the
            // indices of the ranges still to be handled stay valid.
            for (int index = ranges.Count - 1; index >= 0; index--)
            {
              float begin = ((PointF)ranges[index]).X;
              float end = ((PointF)ranges[index]).Y;
              // A range inside the stroke keeps the head and the tail. Splitting at end separates
              // the tail, and splitting at begin separates the erased middle, which is deleted.
              // For example, range (2.5, 6.0) on a stroke indexed 0 to 9 keeps 0 to 2.5 and 6.0 to
              // 9.
              if (begin >= 0f && end < float.MaxValue)
              {
                OnStrokeSplitting(new StrokeEventArgs(stroke));
                Stroke tail = stroke.Split(end);
                Stroke erased = stroke.Split(begin);
                this.Ink.DeleteStroke(erased);
                Strokes remaining = this.Ink.CreateStrokes(new int[] { stroke.Id, tail.Id });
                OnStrokeSplit(new StrokesEventArgs(remaining));
              }
              else if (end < float.MaxValue)
              {
                OnStrokeSplitting(new StrokeEventArgs(stroke));
                Stroke tail = stroke.Split(end);
                this.Ink.DeleteStroke(stroke);
                Strokes remaining = this.Ink.CreateStrokes(new int[] { tail.Id });
                OnStrokeSplit(new StrokesEventArgs(remaining));
              }
              else if (begin >= 0f)
              {
                OnStrokeSplitting(new StrokeEventArgs(stroke));
                Stroke erased = stroke.Split(begin);
                this.Ink.DeleteStroke(erased);
                Strokes remaining = this.Ink.CreateStrokes(new int[] { stroke.Id });
                OnStrokeSplit(new StrokesEventArgs(remaining));
              }
              else
              {
                OnStrokeDeleting(new StrokeEventArgs(stroke));
                this.Ink.DeleteStroke(stroke);
                OnStrokeDeleted(new System.EventArgs());
              }
            }
          }
          // Repaints the area the hit strokes covered before any cutting.
          Invalidate(invalidRect);
        }
      }
    }

    private bool MatrixEqual(Matrix a, Matrix b)
    {
      // Compares the six elements of the two matrices exactly, with no tolerance.
      for(int c = 0; c < a.Elements.Length; c++)
      {
        if (a.Elements[c] != b.Elements[c])
          return false;
      }
      return true;
    }
  }
}
