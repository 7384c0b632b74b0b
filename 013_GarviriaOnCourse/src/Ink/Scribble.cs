/*
 * Displays and edits one page at a time of a multi-page ink Document, adding selection, caret,
 * scrolling, zoom, highlighting and an embedded web browser on top of the Doodle base control. The
 * constructor builds a one-page document, wires the document, find dialog, timer and context menu
 * handlers, and registers a per-instance HTTP handler on the default local web server; Dispose
 * undoes these registrations and frees cached GDI bitmaps. Switching pages through PageIndex
 * refreshes ink ids, web parts, selection box, scroll range, bubbles, highlighting and font
 * swapping in a fixed order. Zoom lives in the overlay view transform, scrolling in the
 * fHScrollPos and fVScrollPos pair, and highlighting merges ink rectangles with rectangles
 * measured from marked HTML elements. Document contents round-trip as UTF-8 text through
 * DocumentData, which caches the last string saved or loaded. The DEBUG define keeps the
 * Debug.WriteLine calls in this file compiled even in release builds.
 */
#define DEBUG

namespace Garviria.OnCourse.Ink
{
    #region Using Directives

    using System;
    using System.IO;
    using System.ComponentModel;
    using System.Collections;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using System.Diagnostics;
    using System.Globalization;

    using mshtml;

    using Microsoft.Ink;

    using Garviria.OnCourse;
    using Garviria.OnCourse.Web;
    using Garviria.OnCourse.Dialogs;
    using Garviria.OnCourse.Ink.EditOperations;

    using Cursor = System.Windows.Forms.Cursor;

    #endregion

    /// <summary> The Scribble Control ... the ink control. </summary>
    [ToolboxBitmap(typeof(Scribble))]
    public partial class Scribble : Doodle
    {
        #region Fields

        private const int EXTEND_AMOUNT = 4680;
        private const int DEFAULT_SNAP = 952;
        private const int MAX_SNAP_DISTANCE = 635;
        private const int BUBBLE_SIZE = 317;
        private const int GRIPPER_BUBBLE_SIZE = 79;
        private const int ARROW_WIDTH = 95;
        /// <summary>
        /// Small scroll step, in the same ink space units as fLargeChange, which the constructor
        /// derives with PixelToInkSpace.
        /// </summary>
        private const int SCROLL_SMALL_CHANGE = 635;
        private const int SCROLL_MARGIN = 317;
        private const int SHAPE_DEFAULT_SIZE = 2000;
        private const int SHAPE_MIN_SIZE = 300;
        /// <summary>
        /// Class name that FindHtmlRects looks for on HTML elements; each element whose class name
        /// equals this string becomes one highlight rectangle, and its children are not searched
        /// further.
        /// </summary>
        private const string HtmlKeywordMarker = "garviria-scribble-keyword-marker";

        /// <summary>
        /// The document being shown; the constructor subscribes to its RecognitionChanged,
        /// SizeChanged and StationeryChanged events, and Dispose detaches them before disposing it.
        /// </summary>
        private Document fDocument;
        /// <summary>
        /// Page on display, normally the same object as fDocument.Pages[fPageIndex]; PageIndex
        /// treats a mismatch as a reason to reload even when the index itself is unchanged.
        /// </summary>
        private Page fPage;
        private ElementData.MetaData fDragMetaData;
        private int fShowCaret;
        private bool fHideCaret;
        private CaretPlacement fCaretPlacement;
        private Point fCaretGuide;
        private TextAttributes fCurrentAttributes;
        private TextAttributes fNowhereAttributes;
        private Find fFindDialog;
        private MenuItem fCopyAsTextMenuItem;
        private MenuItem fInsertPictureMenuItem;
        private MenuItem fGroupMenuItem;
        private MenuItem fUngroupMenuItem;
        private MenuItem fConvertMenuItem;
        private MenuItem fHyperlinkMenuItem;
        private MenuItem fFormatMenuItem;
        private PageEventHandler SizeUpdated;
        private ShapeRecognizer fShapeRecognizer;
        /// <summary>
        /// Visible client extent in ink space; it is also subtracted from fScrollMax to get the
        /// largest allowed scroll offset.
        /// </summary>
        private Size fLargeChange;
        /// <summary>
        /// Total scrollable extent; ScrollPosition clamps offsets to the range 0 through fScrollMax
        /// minus fLargeChange.
        /// </summary>
        private Size fScrollMax;
        /// <summary>
        /// Scroll offsets stored as non-negative values; the ScrollPosition getter reports them
        /// negated.
        /// </summary>
        private int fHScrollPos;
        private int fVScrollPos;
        private ToolTip fFlagToolTip;
        /// <summary>
        /// Last UTF-8 text produced or accepted by DocumentData, returned again as long as Modified
        /// stays false.
        /// </summary>
        private string fCachedData;
        private Garviria.Win32.WebBrowser fWebBrowser;
        private System.Windows.Forms.Timer fWebTimer;
        private int fPendingRequests;
        private long fTicks;
        private Garviria.Win32.NavigateCompleteEventHandler fNavigateComplete;
        private Garviria.Win32.DocumentCompleteEventHandler fDocumentComplete;
        private System.Windows.Forms.Timer fDragTimer;
        private Point fDragPoint;
        private WebPartsSwizzler fSwizzler;
        private WebServer fWebServer;
        /// <summary>
        /// Per-instance path under which HttpHandler is registered; it and fBaseUrl stay null when
        /// there is no default web server.
        /// </summary>
        private string fVirtualPath;
        private string fBaseUrl;
        private ArrayList fBubbles = new ArrayList();
        private bool fInitialized = false;
        /// <summary>
        /// Stays -1 only until the constructor adds the first page and sets it to 0.
        /// </summary>
        private int fPageIndex = -1;
        private bool fBackgroundAnalyze = true;
        private bool fSnapToLine = true;
        private bool fSnapToElement = true;
        private bool fRenderTitle = true;
        private FontSwapLevel fFontSwapLevel = FontSwapLevel.None;
        private Font fForceSwapFont = new Font(FontFamily.GenericSerif, 10f);
        private Point fTrackingPoint = new Point(-1, -1);
        private Point fSnapOffset = new Point(-1, -1);
        private Point fStylusDownPoint = new Point(-1, -1);
        private ScrollingDirections fScrollingDirections = ScrollingDirections.Both;
        private Selection fPreOperationSelection = null;
        private bool fHotSpot = false;
        private bool fHyperlinkHotSpot = false;
        private string fWebLink = null;
        private LastClickInfo fLastClickInfo = new LastClickInfo();
        private bool fDragging = false;
        private bool fMoving = false;
        private Rectangle fClickFlag = Rectangle.Empty;
        private bool fIgnoreLassoed = false;
        private bool fIgnoreClickSelect = false;
        private bool fKeepPageSelectionAfterClick = false;
        private bool fRightButtonOnStylusDown = false;
        /// <summary>
        /// Sorted rectangles currently painted as highlights, rebuilt by UpdateHighlighting; null
        /// when nothing is highlighted.
        /// </summary>
        private HighlightRectangle[] fHighlightRectangles = null;
        /// <summary>
        /// Objects passed to Highlight, with Stroke and Strokes entries already replaced by
        /// StrokeIds; null means highlighting is off.
        /// </summary>
        private object[] fHighlightObjects = null;
        private Color fHighlightColor = Color.Gold;
        private Color fHighlightElementColor = Color.LightSteelBlue;
        private Color fGrabHandleColor = Color.FromKnownColor(KnownColor.Highlight);
        private Rectangle fSelectionBox = Rectangle.Empty;
        private DeleteGroupStrokes fDeleteGroupStrokesEdit = null;
        private bool fWaitCursor = false;
        private FindCursor fFindCursor = new FindCursor();
        /// <summary>
        /// Position in fHighlightRectangles when stepping between hits; UpdateHighlighting resets
        /// it to -1 and clears both waiting flags below because the array is rebuilt.
        /// </summary>
        private int fLastHighlightIndex = -1;
        private bool fWaitingForHtmlNextHighlight = false;
        private bool fWaitingForHtmlPreviousHighlight = false;
        private ColorCollection fColorCollection = new ColorCollection();
        private WritingInstruments fWritingInstruments = new WritingInstruments();
        private Size fSmallChange = new Size(SCROLL_SMALL_CHANGE, SCROLL_SMALL_CHANGE);
        private bool fHScrollVisible = false;
        private bool fVScrollVisible = false;
        private IContainer components = null;
        private Point fLastMousePoint = Point.Empty;
        private WebParts fWebParts = null;
        private string fWebUrl = null;
        private IHTMLDocument2 fDocument2 = null;
        private IHTMLTxtRange fTxtRange = null;
        /// <summary>
        /// When true the web browser covers the ink view; Zoom then reads 1.0 and its setter does
        /// nothing.
        /// </summary>
        private bool fWebBrowserOnTop = false;
        private IBinder fCachedBinder = null;
        private float fCachedBinderScaleX = 1f;
        private float fCachedBinderScaleY = 1f;
        /// <summary>
        /// Raw GDI bitmap handles; Dispose frees them with DeleteObject and resets them to
        /// IntPtr.Zero so each is freed only once.
        /// </summary>
        private IntPtr fCachedBinderBitmap = IntPtr.Zero;
        private IntPtr fCachedCompatBitmap = IntPtr.Zero;
        private Size fLastPageSize = Size.Empty;
        private bool fInModalDialog = false;

        // Handler lists of the public events declared in Scribble.DocumentAndScrolling.cs.
        private EventHandler fDocumentChanging;
        private EventHandler fDocumentChanged;
        private EventHandler fPageChanging;
        private EventHandler fPageChanged;
        private HyperlinkCancelEventHandler fLaunchingHyperlink;
        private EventHandler fActiveContentModeChanged;

        // Ink space units (HIMETRIC) in one inch.
        internal const int HIMETRIC_PER_INCH = 2540;

        // Calls posted to the control's thread.
        private delegate void ScrollHandler(int code);
        private delegate void SetDocumentDelegate(Document document);
        private delegate void HyperlinkDelegate(string url);

        #endregion

        #region Constructor ... Destructors

        /// <summary> Creates a new Scribble Control </summary>
        public Scribble()
        {
            ScrollingDirections = ScrollingDirections.Both;

            InitializeComponent();
            I18N.LocalizeControl(this);

            // The drag timer ticks every 50 ms into DragTimer_Tick and is not started here;
            // fDragPoint starts out empty.
            fDragTimer = new System.Windows.Forms.Timer();
            fDragTimer.Tick += new EventHandler(DragTimer_Tick);
            fDragTimer.Interval = 50;
            fDragPoint = Point.Empty;

            // The web timer ticks every 250 ms into WebTimer_Tick, is not started here, and
            // fPendingRequests starts at zero.
            fWebTimer = new System.Windows.Forms.Timer();
            fWebTimer.Tick += new EventHandler(WebTimer_Tick);
            fWebTimer.Interval = 250;
            fPendingRequests = 0;

            SizeUpdated = new PageEventHandler(This_SizeUpdated);
            fNavigateComplete = new Garviria.Win32.NavigateCompleteEventHandler(This_NavigateComplete);
            fDocumentComplete = new Garviria.Win32.DocumentCompleteEventHandler(This_DocumentComplete);

            fWebBrowser = null;

            // A fresh document always gets one page, so fPageIndex 0 and fPage are valid before
            // any other member reads them.
            fDocument = new Document();
            fDocument.RecognitionChanged += new PageEventHandler(Document_RecognitionChanged);
            fDocument.SizeChanged += new PageEventHandler(Document_SizeChanged);
            fDocument.StationeryChanged += new PageEventHandler(Document_StationeryChanged);
            fDocument.Pages.Add(new Page(fDocument));

            fPageIndex = 0;
            fPage = fDocument.Pages[fPageIndex];
            // InkIds, fLastPageSize and the selection are all taken from that first page so the
            // control is consistent before Document or DocumentData replaces it.
            this.InkIds = fPage.InkIds;
            fLastPageSize = fPage.Size;
            // Assigning base.Selection runs Doodle's setter and skips this class's override, so
            // SetSelection is not called during construction.
            base.Selection = CreateSelection(fPage);

            // fNowhereAttributes holds the control's own Font and ForeColor and serves as the
            // starting text attributes.
            fNowhereAttributes = new TextAttributes(Font, ForeColor);
            fCurrentAttributes = fNowhereAttributes;
            fShowCaret = (this.Overlay.CurrentMode is MouseMode) ? 0 : -1; // allow directly previewing this while in MouseMode
            fHideCaret = false;

            // The caret is placed at the page's default position, and fCaretGuide remembers that
            // same location.
            SetCaretPlacement(DefaultCaretPosition(fPage));
            fCaretGuide = fCaretPlacement.Location;

            fFindDialog = new Find();
            fFindDialog.Activated += new EventHandler(FindDialog_Activated);
            fFindDialog.Deactivate += new EventHandler(FindDialog_Deactivate);
            fFindDialog.FindNext += new EventHandler(FindDialog_FindNext);
            fFindDialog.Closing += new CancelEventHandler(FindDialog_Closing);

            fCopyAsTextMenuItem = new MenuItem(Garviria.OnCourse.Properties.Resources.CopyAsTextMenu, new EventHandler(CopyAsText_Clicked));
            fInsertPictureMenuItem = new MenuItem(Garviria.OnCourse.Properties.Resources.InsertPictureMenu1, new EventHandler(InsertPicture_Clicked));

            fGroupMenuItem = new MenuItem(Garviria.OnCourse.Properties.Resources.Group1, new EventHandler(Group_Clicked));
            fUngroupMenuItem = new MenuItem(Garviria.OnCourse.Properties.Resources.Ungroup1, new EventHandler(Ungroup_Clicked));
            fConvertMenuItem = new MenuItem(Garviria.OnCourse.Properties.Resources.ConvertToText2, new EventHandler(Convert_Clicked));
            fHyperlinkMenuItem = new MenuItem(Garviria.OnCourse.Properties.Resources.EditHyperlinkMenu, new EventHandler(Hyperlink_Clicked));
            fFormatMenuItem = new MenuItem(Garviria.OnCourse.Properties.Resources.FormatMenu, new EventHandler(Format_Clicked));

            // Copy As Text goes directly after the item whose text equals the localized Copy
            // label; if no such item exists it is never added to the menu.
            for (int i = 0; i < ContextMenu.MenuItems.Count; i++)
            {
                MenuItem m = ContextMenu.MenuItems[i];
                if (m.Text == Garviria.OnCourse.Properties.Resources.Copy1)
                {
                    ContextMenu.MenuItems.Add(i + 1, fCopyAsTextMenuItem);
                    break;
                }
            }

            // The remaining items are appended at the end of the menu, split into two groups by
            // separators.
            ContextMenu.MenuItems.Add("-");
            ContextMenu.MenuItems.Add(fInsertPictureMenuItem);
            ContextMenu.MenuItems.Add(fGroupMenuItem);
            ContextMenu.MenuItems.Add(fUngroupMenuItem);
            ContextMenu.MenuItems.Add("-");
            ContextMenu.MenuItems.Add(fConvertMenuItem);
            ContextMenu.MenuItems.Add(fHyperlinkMenuItem);
            ContextMenu.MenuItems.Add(fFormatMenuItem);

            ContextMenu.Popup += new EventHandler(ContextMenu_Popup);

            // The client size in pixels, converted to ink space, becomes both the page-sized step
            // and the scroll extent, so fScrollMax minus fLargeChange is 0 on both axes and
            // ScrollPosition clamps every offset to 0 until the scroll size is updated.
            Size page = PixelToInkSpace(this.ClientSize);
            fLargeChange = new Size(page.Width, page.Height);
            fScrollMax = fLargeChange; //	as we don't scroll by default

            fShapeRecognizer = new ShapeRecognizer(this);

            // The flag is raised only after the document, page, selection, caret, menus and scroll
            // sizes are set up.
            fInitialized = true;
            fSwizzler = new WebPartsSwizzler();

            // With a default server, each control registers under /Scribble/ followed by a new
            // GUID, so instances never share a path, and fBaseUrl is the server endpoint plus that
            // path with a trailing slash.
            fWebServer = WebServer.DefaultWebServer;
            if (fWebServer != null)
            {
                fVirtualPath = "/Scribble/" + Guid.NewGuid().ToString();
                fWebServer.RegisterHttpHandler(fVirtualPath, new LocalHttpHandler(this.HttpHandler));
                fBaseUrl = String.Format(CultureInfo.InvariantCulture, "http://{0}{1}/", fWebServer.LocalEndPoint, fVirtualPath);
            }
        }

        /// <summary> Releases the managed and unmanaged resources </summary>
        protected override void Dispose(bool disposing)
        {
            // The web server registration, the web timer and designer components are released only
            // when disposing is true.
            if (disposing)
            {
                if (fWebServer != null)
                {
                    fWebServer.UnregisterHttpHandler(fVirtualPath);
                }

                if (fWebTimer != null)
                {
                    fWebTimer.Dispose();
                    fWebTimer = null;
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }

            // The browser is removed from Controls before it is disposed so the control collection
            // no longer holds it.
            if (fWebBrowser != null)
            {
                Controls.Remove(fWebBrowser);
                fWebBrowser.Dispose();
                fWebBrowser = null;
            }

            if (fDocument != null)
            {
                // Background analysis is stopped only if this control has it enabled and it is
                // still running.
                if (fBackgroundAnalyze && fDocument.AnalysisRunning)
                {
                    fDocument.StopBackgroundAnalysis();
                }

                // Handlers are detached before disposal so the document keeps no delegates
                // pointing back at this control.
                fDocument.RecognitionChanged -= new PageEventHandler(Document_RecognitionChanged);
                fDocument.SizeChanged -= new PageEventHandler(Document_SizeChanged);
                fDocument.StationeryChanged -= new PageEventHandler(Document_StationeryChanged);

                fDocument.Dispose();
                fDocument = null;
            }

            if (fCachedBinderBitmap != IntPtr.Zero)
            {
                Win32.DeleteObject(fCachedBinderBitmap);
                fCachedBinderBitmap = IntPtr.Zero;
            }
            if (fCachedCompatBitmap != IntPtr.Zero)
            {
                Win32.DeleteObject(fCachedCompatBitmap);
                fCachedCompatBitmap = IntPtr.Zero;
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Properties

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Ink Ink
        {
            get
            {
                return base.Ink;
            }
            set
            {
                // New ink is stored on the page, then InkIds and the selection are rebuilt from
                // it, since the old ids and selection belong to the previous ink.
                fPage.Ink = value;

                this.InkIds = fPage.InkIds;
                base.Selection = CreateSelection(fPage);
                // Assigning Selection to itself sends the new base selection through the
                // overriding setter and so through SetSelection.
                this.Selection = this.Selection;

                // The scroll range is recomputed first so that resetting the position to the
                // origin is clamped against the new range.
                UpdateScrollSize();
                OnChanged(EventArgs.Empty);
                ScrollPosition = Point.Empty;
                Invalidate();
            }
        }

        [Bindable(true), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Never)]
        public string DocumentData
        {
            get
            {
                // The cache is used only while unmodified; otherwise the document is saved to
                // memory, decoded as UTF-8 and cached, and Modified is cleared, so reading this
                // property also marks the control unmodified.
                if (!Modified && fCachedData != null)
                {
                    return fCachedData;
                }
                else
                {
                    MemoryStream stream = new MemoryStream();
                    Document.Save(stream);
                    fCachedData = System.Text.Encoding.UTF8.GetString(stream.ToArray());
                    Modified = false;
                    return fCachedData;
                }
            }
            set
            {
                // Identical text is skipped only while unmodified; after any local change even the
                // same string is loaded again.
                if (!Modified && fCachedData == value)
                {
                    // don't load the same shit again      
                }
                else
                {
                    // The text is cached before parsing; if Load throws, a new empty Document is
                    // installed and the message only goes to debug output.
                    fCachedData = value;

                    try
                    {
                        MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(value));
                        Document doc = new Document();
                        doc.Load(stream);
                        this.Document = doc;
                    }
                    catch (Exception e)
                    {
                        Debug.WriteLine(e.Message);
                        this.Document = new Document();
                    }
                }
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Selection Selection
        {
            set
            {
                // Every assignment, including the self-assignment in the Ink setter, is routed
                // through SetSelection with both flags true.
                SetSelection(value, true, true);
            }
        }

        /// <summary> The current document being scribbled </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual Document Document
        {
            get
            {
                return fDocument;
            }
            set
            {
                SetDocument(value);
            }
        }

        /// <summary> The index of the current document page being displayed </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int PageIndex
        {
            get
            {
                return fPageIndex;
            }
            set
            {
                // Valid indexes run from 0 to Pages.Count - 1; for a document of 3 pages, 3 or -1
                // throws IndexOutOfRangeException.
                if (value < 0 || value >= fDocument.Pages.Count)
                    throw new IndexOutOfRangeException();

                // Reloads when the index changes or when a different page object now sits at the
                // current index; otherwise setting the same index does nothing.
                if (value != fPageIndex || fDocument.Pages[fPageIndex] != fPage)
                {
                    OnPageChanging(EventArgs.Empty);

                    // Clear out the existing stuff on display.
                    fPageIndex = value;
                    // fPage, InkIds and fLastPageSize are switched first because the refresh calls
                    // that follow, such as UpdateHighlighting and UpdateFontSwap, read this.Page.
                    fPage = fDocument.Pages[fPageIndex];
                    this.InkIds = fPage.InkIds;
                    fLastPageSize = fPage.Size;

                    LoadWebParts();
                    UpdateSelectionBoundingBox();
                    UpdateScrollSize();
                    ScrollPosition = Point.Empty;
                    ClearBubbles();
                    UpdateHighlighting();
                    UpdateFontSwap();

                    // A find cursor box left over from the previous page is cleared.
                    if (fFindCursor != null)
                    {
                        if (!fFindCursor.Box.IsEmpty)
                        {
                            fFindCursor.Box = Rectangle.Empty;
                        }
                    }

                    Invalidate();

                    //	have to have a selection after a page flip ... remain in insert mode
                    if (this.Selection.IsEmpty)
                        SetSelection(ScribbleSelection.CreateSelection(fPage, DefaultCaretPosition(fPage)), true, true);

                    // The view scrolls to the selection only when the selection's cursor is on the
                    // page now shown.
                    if (fPage == (this.Selection as ScribbleSelection).CursorPage)
                        EnsureSelectionVisible();

                    // PageChanging was raised before any field changed, and PageChanged is raised
                    // after all refreshing is done, followed by ActiveContentModeChanged since
                    // that mode is stored per page.
                    OnPageChanged(EventArgs.Empty);
                    OnActiveContentModeChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary> The current document page being displayed </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Page Page
        {
            get { return fPage; }
        }

        /// <summary> The current document's page stationary </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Stationery Stationery
        {
            get
            {
                return fPage.Stationery;
            }
            set
            {
                // If the selection's cursor is on another page, a caret selection at the current
                // page's default position is used instead, so the change always applies to the
                // displayed page.
                ScribbleSelection ss = this.Selection as ScribbleSelection;
                if (ss.CursorPage != fPage)
                {
                    ss = ScribbleSelection.CreateSelection(fPage, DefaultCaretPosition(fPage));
                }

                ChangeStationery edit = new ChangeStationery(this);
                this.Selection = edit.Do(ss, fPage, value);
                // The ChangeStationery edit returns the new selection and is then recorded with
                // PushEdit.
                PushEdit(edit);
            }
        }

        private void UpdateFontSwap()
        {
            // Only an EmfImage binder receives the level and forced font name; other binders are
            // left untouched. PageIndex calls this after a flip so the new page uses the control's
            // settings.
            if (this.Page.IBinder is EmfImage)
            {
                (this.Page.IBinder as EmfImage).FontSwapLevel = fFontSwapLevel;
                (this.Page.IBinder as EmfImage).ForceFontName = fForceSwapFont.Name;
            }
        }

        /// <summary> True to draw the stationery title box or false to hide </summary>
        [DefaultValue(true), Category("Appearance"), Description("Turns on drawing stationery title boxes on the first page.")]
        public bool RenderStationeryTitle
        {
            get
            {
                return fRenderTitle;
            }
            set
            {
                fRenderTitle = value;
                Invalidate();
            }
        }

        /// <summary> The font swap level </summary>
        [Category("Behavior"), DefaultValue(FontSwapLevel.None), Description("Sets the level of support for swapping glyph based fonts with true-type fonts.")]
        public FontSwapLevel FontSwapLevel
        {
            get { return fFontSwapLevel; }
            set
            {
                fFontSwapLevel = value;

                if (this.Page.IBinder is EmfImage)
                {
                    (this.Page.IBinder as EmfImage).FontSwapLevel = fFontSwapLevel;
                    // Clearing fCachedBinder forces the cached binder to be rebuilt with the new
                    // swap level on a later paint.
                    fCachedBinder = null;
                }

                Invalidate();
            }
        }

        /// <summary> The font swap replacement font </summary>
        [Category("Behavior"), Description("Sets the the font to use when FontSwapLevel ForceReplace.")]
        public Font ForceSwapFont
        {
            get { return fForceSwapFont; }
            set
            {
                fForceSwapFont = value;

                if (this.Page.IBinder is EmfImage)
                {
                    (this.Page.IBinder as EmfImage).ForceFontName = fForceSwapFont.Name;
                }

                Invalidate();
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Size ScrollSize
        {
            get
            {
                return fScrollMax;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Point ScrollPosition
        {
            get
            {
                // Offsets are stored positive and returned negated, so a view scrolled 1000 units
                // right reports X = -1000.
                return new Point(-fHScrollPos, -fVScrollPos);
            }
            set
            {
                // The setter takes positive offsets and clamps each into 0 through fScrollMax
                // minus fLargeChange: with a width extent of 20000 and a view of 8000, X = 15000
                // becomes 12000 and -50 becomes 0; if the view is larger than the extent the upper
                // bound is negative and the result is always 0.
                int hs = Math.Max(0, Math.Min(value.X, fScrollMax.Width - fLargeChange.Width));
                int vs = Math.Max(0, Math.Min(value.Y, fScrollMax.Height - fLargeChange.Height));

                SetScrollPosition(hs, vs);
            }
        }

        [DefaultValue(typeof(System.Drawing.Color), "Gold"), Category("Appearance"), Description("Set the highlight color.")]
        public Color HighlightColor
        {
            get { return fHighlightColor; }
            set { fHighlightColor = value; }
        }

        [DefaultValue(typeof(System.Drawing.Color), "LightSteelBlue"), Category("Appearance"), Description("Set the highlight element color.")]
        public Color HighlightElementColor
        {
            get { return fHighlightElementColor; }
            set { fHighlightElementColor = value; }
        }

        [DefaultValue(typeof(System.Drawing.Color), "Highlight"), Category("Appearance"), Description("Set the grab handle color.")]
        public Color GrabHandleColor
        {
            get { return fGrabHandleColor; }
            set { fGrabHandleColor = value; }
        }

        [DefaultValue(true), Category("Behavior"), Description("Turn on background ink analysis and recognition")]
        public virtual bool BackgroundAnalyze
        {
            get { return fBackgroundAnalyze; }
            set
            {
                if (value != fBackgroundAnalyze)
                {
                    // Turning analysis off stops a running analysis at once; turning it on only
                    // sets the flag and starts nothing here.
                    if (!value && fDocument.AnalysisRunning)
                        fDocument.StopBackgroundAnalysis();

                    fBackgroundAnalyze = value;
                }
            }
        }

        [DefaultValue(ScrollingDirections.Both), Category("Layout"), Description("Controls automatic scrolling and extend functionality.")]
        public ScrollingDirections ScrollingDirections
        {
            get { return fScrollingDirections; }
            set
            {
                fScrollingDirections = value;
            }
        }

        /// <summary> True to snap to lines during insert and selection move operations or false otherwise </summary>
        [DefaultValue(true), Category("Behavior"), Description("Turns on snapping to lines on the page for move and insert operations.")]
        public bool SnapToLine
        {
            get { return fSnapToLine; }
            set { fSnapToLine = value; }
        }

        /// <summary> True to snap to elements during insert and selection move operations or false otherwise </summary>
        [Category("Behavior"), DefaultValue(true), Description("Turns on snapping to elements on the page for move and insert operations.")]
        public bool SnapToElement
        {
            get { return fSnapToElement; }
            set { fSnapToElement = value; }
        }

        /// <summary> Current zoom level </summary>
        [DefaultValue(1.0f), Category("Appearance"), Description("Zoom level")]
        public float Zoom
        {
            get
            {
                // Otherwise the zoom is the view transform's first element, its horizontal scale,
                // rounded to two decimals, so 1.256 reads as 1.26.
                if (fWebBrowserOnTop)
                {
                    return 1.0f;
                }
                else
                    return (float)Math.Round(Overlay.ViewTransform.Elements[0], 2);
            }
            set
            {
                // Values outside 0.1 to 10, and any value while the browser is on top, are ignored
                // without error; accepted values are rounded to two decimals before SetZoom.
                if (fWebBrowserOnTop)
                {
                    return;
                }
                else if (value >= 0.1f && value <= 10f)
                {
                    float newZoom = (float)Math.Round(value, 2);
                    SetZoom(newZoom);
                }
            }
        }

        // the method for actually setting the zoom
        private void SetZoom(float newZoom)
        {
            //	bracket these changes with Show/Hide calls so caret does not waste time repeatedly showing and hiding
            HideCaret();

            // Clamped again so direct calls also stay within 0.1 to 10.
            newZoom = Math.Max(0.1f, Math.Min(10f, newZoom));

            float oldZoom = this.Zoom;
            // The old scale is divided out and the new one applied, both prepended, keeping the
            // transform's other parts; going from 2 to 1.5 applies 0.5 then 1.5, a net 0.75, so
            // the scale of 2 becomes 1.5.
            Matrix m = this.Overlay.ViewTransform;
            // The scroll position is captured before the transform changes so it can be restored
            // afterwards.
            Point scrollPos = ScrollPosition;

            // Zoom by some amount.
            m.Scale(1.0f / oldZoom, 1.0f / oldZoom, MatrixOrder.Prepend);
            m.Scale(newZoom, newZoom, MatrixOrder.Prepend);

            Overlay.ViewTransform = m;

            // clear the ink cache.
            OnSizeChanged(EventArgs.Empty);

            // Bubbles and the find cursor box are dropped and the highlights rebuilt after the
            // zoom change.
            ClearBubbles();
            if (fFindCursor != null)
            {
                if (!fFindCursor.Box.IsEmpty)
                {
                    fFindCursor.Box = Rectangle.Empty;
                }
            }

            UpdateHighlighting();

            // The getter returned negated offsets, so negating them again gives back the original
            // positive offsets, which the setter clamps to the range that applies after the zoom.
            ScrollPosition = new Point(-scrollPos.X, -scrollPos.Y);
            ShowCaret();
        }

        /// <summary> Defines the collection of colors to be used in the alternate color pen UI </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ColorCollection ColorCollection
        {
            get { return fColorCollection; }
            set { fColorCollection = value; }
        }

        /// <summary> The ColorCollectionData assigned to the ColorCollection property </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Bindable(true)]
        public string ColorCollectionData
        {
            // Text form of fColorCollection; setting it loads into the existing collection instead
            // of replacing the object.
            get { return fColorCollection.Save(); }
            set { fColorCollection.Load(value); }
        }

        /// <summary> The different multi-color pen properties. </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public WritingInstruments WritingInstruments
        {
            get { return fWritingInstruments; }
            set { fWritingInstruments = value; }
        }

        /// <summary> The WritingInstrumentsData assigned to the WritingInstruments property </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Bindable(true)]
        public string WritingInstrumentsData
        {
            // Text form of fWritingInstruments; setting it loads into the existing object instead
            // of replacing it.
            get { return fWritingInstruments.Save(); }
            set { fWritingInstruments.Load(value); }
        }

        /// <summary> True to show and use the scribble pane or false to view the web window. </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ActiveContentMode
        {
            get { return fPage.ActiveContentMode; }
            set
            {
                // Acts only on a real change: the page flag is stored, Modified is set so
                // DocumentData saves afresh, web parts are shown, and ActiveContentModeChanged is
                // raised.
                if (fPage.ActiveContentMode != value)
                {
                    fPage.ActiveContentMode = value;
                    Modified = true;
                    ShowWebParts();
                    OnActiveContentModeChanged(EventArgs.Empty);
                }
            }
        }

        #endregion Properties

        #region Methods - Public

        public virtual void Highlight(object[] objects)
        {
            // Stroke and Strokes entries are replaced within the caller's own array by StrokeIds
            // built against the page's InkIds, and that same array is kept by reference, so the
            // caller sees it changed; other entries stay as they are and a null array turns
            // highlighting off.
            if (objects != null)
            {
                for (int i = 0; i < objects.Length; i++)
                {
                    object o = objects[i];
                    if (o is Strokes)
                    {
                        StrokeIds strokeIds = new StrokeIds(this.Page.InkIds, (o as Strokes));
                        objects[i] = strokeIds;
                    }
                    else if (o is Stroke)
                    {
                        StrokeIds strokeIds = new StrokeIds(this.Page.InkIds, (o as Stroke));
                        objects[i] = strokeIds;
                    }
                }
            }

            fHighlightObjects = objects;

            // Web parts are loaded before the highlights are rebuilt, because UpdateHighlighting
            // also measures marker elements in fDocument2 when one is present.
            LoadWebParts();
            UpdateHighlighting();
        }

        #endregion Methods - Public

        #region Methods - Drawing

        // determine the area of intersection for each hilight bounding box
        private void UpdateHighlighting()
        {
            // Navigation state is reset because the rectangle array it indexes is about to be
            // rebuilt.
            fLastHighlightIndex = -1;
            fWaitingForHtmlNextHighlight = fWaitingForHtmlPreviousHighlight = false;

            // Invalidating before clearing makes the old highlight areas repaint without
            // highlights, even when no new objects follow.
            if (fHighlightRectangles != null)
            {
                Invalidate();
                fHighlightRectangles = null;
            }

            if (fHighlightObjects != null)
            {
                // Ink rectangles for the page come first, then rectangles of marked HTML elements
                // are appended, measured with this control's DPI.
                ArrayList rectList = GetHighlightRectangles(this.Page);

                if (fDocument2 != null)
                {
                    using (Graphics g = CreateGraphics())
                    {
                        FindHtmlRects(rectList, fDocument2.body, g);
                    }
                }

                // The combined list is sorted with Rectangle2DComparer and turned into a typed
                // array, which later highlight stepping indexes into.
                rectList.Sort(new Rectangle2DComparer());
                fHighlightRectangles = (HighlightRectangle[])rectList.ToArray(typeof(HighlightRectangle));

                Invalidate();
            }
        }

        /// <summary>
        /// Walks the HTML element tree depth-first, adding one highlight rectangle per element
        /// whose class name equals HtmlKeywordMarker and not descending into such elements.
        /// </summary>
        private void FindHtmlRects(ArrayList rectList, IHTMLElement element, Graphics grfx)
        {
            string className = element.className;
            if (className != null && className == HtmlKeywordMarker)
            {
                IHTMLElement2 element2 = element as IHTMLElement2;
                // The rectangle starts at the element's offset plus its client border, relative to
                // its offset parent.
                Rectangle rect = new Rectangle(
                    element.offsetLeft + element2.clientLeft,
                    element.offsetTop + element2.clientTop,
                    element.offsetWidth,
                    element.offsetHeight);

                // Each offset parent up the chain adds its own offset and border, turning the
                // position into document coordinates in pixels.
                for (IHTMLElement parentElement = element.offsetParent; parentElement != null; parentElement = parentElement.offsetParent)
                {
                    element2 = parentElement as IHTMLElement2;
                    rect.X += parentElement.offsetLeft + element2.clientLeft;
                    rect.Y += parentElement.offsetTop + element2.clientTop;
                }

                // Pixels become ink space units at 2540 per inch using the control's DPI; at 96
                // DPI, X = 48 becomes 48 * 2540 / 96 = 1270.
                rect.X = rect.X * HIMETRIC_PER_INCH / (int)grfx.DpiX;
                rect.Y = rect.Y * HIMETRIC_PER_INCH / (int)grfx.DpiY;
                rect.Width = rect.Width * HIMETRIC_PER_INCH / (int)grfx.DpiX;
                rect.Height = rect.Height * HIMETRIC_PER_INCH / (int)grfx.DpiY;

                // The color defaults to fHighlightColor; when a text node is obtained, its
                // normalized data is compared with each HighlightHit term and the first match's
                // color is used.
                Color color = fHighlightColor;
                IHTMLDOMTextNode textNode = (element as IHTMLDOMNode).firstChild as IHTMLDOMTextNode;
                if (textNode != null)
                {
                    string s = TermParser.Normalize(textNode.data);
                    foreach (object obj in fHighlightObjects)
                    {
                        if (obj is HighlightHit && TermParser.Normalize((obj as HighlightHit).Term) == s)
                        {
                            color = (obj as HighlightHit).Color;
                            break;
                        }
                    }
                }

                rectList.Add(new HighlightRectangle(rect, color));
            }
            else
            {
                // Non-marker elements are searched through their children; an element with no
                // children collection ends the branch.
                IHTMLElementCollection elements = element.children as IHTMLElementCollection;
                if (elements != null)
                {
                    foreach (IHTMLElement child in elements)
                        FindHtmlRects(rectList, child, grfx);
                }
            }
        }

        #endregion
    }
}
