/*
 * Hosts a Scribble writing canvas with a strip of page tabs and a row of action buttons under it,
 * and passes almost every public property and command straight through to the canvas. The tabs are
 * kept in step with the document's pages. Page add and remove events grow or shrink the tab list,
 * and a document swap moves those handlers to the new document. Selection changes flow both ways
 * between tabs and canvas, with fIgnorePageChange stopping the canvas from re-selecting tabs while
 * the tabs are driving it. Buttons call canvas operations and then hand focus back to the canvas,
 * and hovering over a button during a drag repeats its action each time a timer ticks. Dragging
 * tabs copies the selected pages into a data object, which the tab strip either moves within this
 * document or pastes as a copy.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Security.Permissions;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Garviria.OnCourse.Ink
{
  /// <summary>
  /// Implements ICommandTarget only by forwarding status queries and commands to the inner canvas,
  /// so command routing through this control and through the canvas gives the same results.
  /// </summary>
  [ ToolboxBitmap( typeof(ScribbleContainer) ) ]
  public class ScribbleContainer : Control, ICommandTarget
  {
    /// <summary>
    /// Read by CreateParams when the window handle is created or styles are refreshed, so a change
    /// only takes effect once UpdateStyles runs, as the BorderStyle setter does.
    /// </summary>
    private BorderStyle     fBorderStyle     = BorderStyle.None;
    /// <summary>
    /// The canvas that owns the document, page index, selection and stylus state; the container
    /// keeps none of these itself and reads them back from here.
    /// </summary>
    private Scribble         fScribble;
    private Panel          fTabPanel;
    /// <summary>
    /// One tab per document page; a tab's position is the page index, and its label is that
    /// position plus one.
    /// </summary>
    private Tabs           fTabs;
    private Button         fExtendRight;
    private ToolTip        fToolTip;
    private Button         fNewPage;
    private Button         fNextPage;
    private Button         fPrevPage;
    private Button         fInsertSpace;
    private Button         fExtendDown;
    private CheckBox       fActiveContentMode;
    /// <summary>
    /// Starts true to match the designer layout, where the tab panel is visible; the ShowTabs
    /// setter compares against this before changing any layout.
    /// </summary>
    private bool           fShowTabs          = true;
    /// <summary>
    /// Starts true to match the visible buttons; the ShowActionButtons setter relies on this to
    /// know whether the canvas height already leaves room for the button row.
    /// </summary>
    private bool           fShowActionButtons = true;
    /// <summary>
    /// Kept here rather than read from fTabs, because every tab added later by the page events is
    /// created with this color.
    /// </summary>
    private Color          fTabColor          = Color.FromKnownColor( KnownColor.ControlDark );
    /// <summary>
    /// Fill color of the painted backdrop behind the buttons and of the buttons themselves; OnPaint
    /// reads it on every paint.
    /// </summary>
    private Color          fActionButtonColor = Color.FromKnownColor( KnownColor.Control );
    private ContextMenu    fTabContextMenu;
    private MenuItem       fDeletePageMenuItem;
    private MenuItem       fInsertPageMenuItem;
    /// <summary>
    /// Fires while a drag hovers over an action button; each tick runs that button's action once,
    /// so a long hover repeats it.
    /// </summary>
    private Timer          fDragHoverTimer;
    /// <summary>
    /// The action button the current drag is over, or null when no drag is hovering a button;
    /// DragHoverTimer_Tick dispatches on it.
    /// </summary>
    private Control        fLastHotButton;
    /// <summary>
    /// Set only at the end of the constructor; Toolbar_SizeChanged checks it so layout is never
    /// recomputed while child controls are still half set up.
    /// </summary>
    private bool           fInitialized       = false;
    /// <summary>
    /// Index of the tab that started a drag from this control, or -1 when no such drag is running;
    /// the drag handlers use it to tell an internal move from a copy arriving from elsewhere.
    /// </summary>
    private int            fDraggingTab       = -1;
    /// <summary>
    /// True only while Tabs_SelectionChanged pushes a tab selection into the canvas, so the
    /// canvas's page and selection events do not overwrite a multi-tab selection with a single tab.
    /// </summary>
    private bool           fIgnorePageChange  = false;
    /// <summary>
    /// Re-entrancy guard for TabPanel_SizeChanged, which resizes the same panel whose size change
    /// invoked it.
    /// </summary>
    private bool           fInTabPanelSizeChanged = false;
    /// <summary>
    /// Combined with the canvas's own flag in InModalDialog; either being true makes that property
    /// report a modal dialog.
    /// </summary>
    private bool           fInModalDialog     = false;
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Default constructor
    /// </summary>
    public ScribbleContainer() 
      : base()
    {
      // Must run first: it creates every child control that the rest of the constructor
      // dereferences.
      InitializeComponent();

      // Localizes after creation so the resource text applied by InitializeComponent can be
      // replaced for the current culture.
      I18N.LocalizeControl( this );

      fBorderStyle = BorderStyle.None;

      // These canvas events keep the tab selection, the tab count and the active-content button in
      // step with whatever the canvas is showing.
      fScribble.SelectionChanged     += new SelectionEventHandler( Scribble_SelectionChanged );
      fScribble.DocumentChanging     += new EventHandler( Scribble_DocumentChanging );
      fScribble.DocumentChanged      += new EventHandler( Scribble_DocumentChanged );
      fScribble.PageChanged          += new EventHandler( Scribble_PageChanged );
      fScribble.ActiveContentModeChanged += new EventHandler( Scribble_ActiveContentModeChanged );

      // Images are assigned in code, after InitializeComponent, so they replace anything the
      // resources set on these buttons.
      fInsertSpace.Image = Images.InsertSpace;
      fExtendDown.Image  = Images.ExtendDown;
      fExtendRight.Image = Images.ExtendRight;
      fNewPage.Image     = Images.New;
      fPrevPage.Image    = Images.PreviousPage;
      fNextPage.Image    = Images.NextPage;
      fActiveContentMode.Image = Images.Gear;

      // Runs the page-change logic once by hand so the active-content button's visibility and the
      // shifted button positions match the first page before any real page event arrives.
      Scribble_PageChanged( fScribble, new EventArgs() );

      // The first tab is added by hand because the PageAdded handler is only attached further
      // down, so the document's starting page would otherwise have no tab.
      fTabs.AddTab( "1", fTabColor );
      // Tabs are two pixels taller than the buttons so the tab strip and the button row line up
      // along the same baseline.
      fTabs.TabHeight   = fPrevPage.Height + 2;
      fTabs.Height      = fTabs.TabHeight;
      // The panel stops one and a half button widths left of the previous-page button, the space
      // OnPaint fills with the curved wedge. With fPrevPage.Left 400, width 24 and tabs at X 0,
      // the panel is 400 - 36 - 0 = 364 wide.
      fTabPanel.Width   = fPrevPage.Left - fPrevPage.Width*3/2 - fTabs.Location.X;
      fTabPanel.Height  = fTabs.TabHeight;
      // Both the panel and the tab strip pass focus straight on to the canvas when entered.
      fTabPanel.Enter  += new EventHandler( Tabs_Enter );
      fTabPanel.SizeChanged += new EventHandler( TabPanel_SizeChanged );
      fTabs.Enter      += new EventHandler( Tabs_Enter );

      fToolTip.SetToolTip( fInsertSpace, OnCourse.Properties.Resources.InsertSpace1 );
      fToolTip.SetToolTip( fExtendDown,  OnCourse.Properties.Resources.ExtendDown );
      fToolTip.SetToolTip( fExtendRight, OnCourse.Properties.Resources.ExtendRight );
      fToolTip.SetToolTip( fNewPage,     OnCourse.Properties.Resources.NewPage1 );
      fToolTip.SetToolTip( fNextPage,    OnCourse.Properties.Resources.NextPage1 );
      fToolTip.SetToolTip( fPrevPage,    OnCourse.Properties.Resources.PrevPage1 );
      fToolTip.SetToolTip( fActiveContentMode, OnCourse.Properties.Resources.ActiveContentMode );

      // Double-buffered user painting with ResizeRedraw keeps the wedge behind the buttons from
      // flickering and makes it redraw on every resize; UpdateStyles applies the flags at once.
      SetStyle( ControlStyles.AllPaintingInWmPaint, true );
      SetStyle( ControlStyles.DoubleBuffer, true );
      SetStyle( ControlStyles.UserPaint, true );
      SetStyle( ControlStyles.ResizeRedraw, true );
      UpdateStyles();

      // Attached to the document the canvas starts with; Scribble_DocumentChanging and
      // Scribble_DocumentChanged move these handlers whenever the canvas gets a new document.
      fScribble.Document.Pages.PageAdded   += new PageEventHandler( Pages_PageAdded );
      fScribble.Document.Pages.PageRemoved += new PageEventHandler( Pages_PageRemoved );

      // Created with the components container so Dispose releases it along with the tooltip;
      // Interval is in milliseconds, so a drag must rest on a button for one second before its
      // action runs.
      fDragHoverTimer = new Timer( components );
      fDragHoverTimer.Interval = 1000;
      fDragHoverTimer.Tick    += new EventHandler( DragHoverTimer_Tick );

      // Every action button accepts drops only so its drag events fire; the data is never used,
      // and the events just drive the hover timer. Enter sends focus back to the canvas.
      fNextPage.AllowDrop = true;
      fNextPage.Enter    += new EventHandler( Button_Enter );
      fNextPage.DragEnter += new DragEventHandler( Button_DragEnter );
      fNextPage.DragOver  += new DragEventHandler( Button_DragOver );
      fNextPage.DragLeave += new EventHandler( Button_DragLeave );
      fNextPage.DragDrop  += new DragEventHandler( Button_DragDrop );

      fPrevPage.AllowDrop = true;
      fPrevPage.Enter    += new EventHandler( Button_Enter );
      fPrevPage.DragEnter += new DragEventHandler( Button_DragEnter );
      fPrevPage.DragOver  += new DragEventHandler( Button_DragOver );
      fPrevPage.DragLeave += new EventHandler( Button_DragLeave );
      fPrevPage.DragDrop  += new DragEventHandler( Button_DragDrop );

      fNewPage.AllowDrop = true;
      fNewPage.Enter    += new EventHandler( Button_Enter );
      fNewPage.DragEnter += new DragEventHandler( Button_DragEnter );
      fNewPage.DragOver  += new DragEventHandler( Button_DragOver );
      fNewPage.DragLeave += new EventHandler( Button_DragLeave );
      fNewPage.DragDrop  += new DragEventHandler( Button_DragDrop );

      fInsertSpace.AllowDrop = true;
      fInsertSpace.Enter    += new EventHandler( Button_Enter );
      fInsertSpace.DragEnter += new DragEventHandler( Button_DragEnter );
      fInsertSpace.DragOver  += new DragEventHandler( Button_DragOver );
      fInsertSpace.DragLeave += new EventHandler( Button_DragLeave );
      fInsertSpace.DragDrop  += new DragEventHandler( Button_DragDrop );

      fExtendDown.AllowDrop = true;
      fExtendDown.Enter    += new EventHandler( Button_Enter );
      fExtendDown.DragEnter += new DragEventHandler( Button_DragEnter );
      fExtendDown.DragOver  += new DragEventHandler( Button_DragOver );
      fExtendDown.DragLeave += new EventHandler( Button_DragLeave );
      fExtendDown.DragDrop  += new DragEventHandler( Button_DragDrop );

      fExtendRight.AllowDrop = true;
      fExtendRight.Enter    += new EventHandler( Button_Enter );
      fExtendRight.DragEnter += new DragEventHandler( Button_DragEnter );
      fExtendRight.DragOver  += new DragEventHandler( Button_DragOver );
      fExtendRight.DragLeave += new EventHandler( Button_DragLeave );
      fExtendRight.DragDrop  += new DragEventHandler( Button_DragDrop );

      fActiveContentMode.AllowDrop = true;
      fActiveContentMode.Enter    += new EventHandler( Button_Enter );
      fActiveContentMode.DragEnter += new DragEventHandler( Button_DragEnter );
      fActiveContentMode.DragOver  += new DragEventHandler( Button_DragOver );
      fActiveContentMode.DragLeave += new EventHandler( Button_DragLeave );
      fActiveContentMode.DragDrop  += new DragEventHandler( Button_DragDrop );

      // From here on, Toolbar_SizeChanged may relay out the control.
      fInitialized = true;
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing ) 
    {
      // Only managed cleanup happens here: components holds the tooltip and the hover timer, and
      // child controls are disposed by the base Control.
      if ( disposing ) 
      {
        if ( components != null ) 
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    /// <summary>
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScribbleContainer));
      this.fTabPanel = new System.Windows.Forms.Panel();
      this.fTabs = new Garviria.OnCourse.Tabs();
      this.fTabContextMenu = new System.Windows.Forms.ContextMenu();
      this.fInsertPageMenuItem = new System.Windows.Forms.MenuItem();
      this.fDeletePageMenuItem = new System.Windows.Forms.MenuItem();
      this.fExtendRight = new System.Windows.Forms.Button();
      this.fToolTip = new System.Windows.Forms.ToolTip(this.components);
      this.fNewPage = new System.Windows.Forms.Button();
      this.fNextPage = new System.Windows.Forms.Button();
      this.fPrevPage = new System.Windows.Forms.Button();
      this.fInsertSpace = new System.Windows.Forms.Button();
      this.fExtendDown = new System.Windows.Forms.Button();
      this.fActiveContentMode = new System.Windows.Forms.CheckBox();
      this.fScribble = new Garviria.OnCourse.Ink.Scribble();
      this.fTabPanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // fTabPanel
      // 
      resources.ApplyResources(this.fTabPanel, "fTabPanel");
      this.fTabPanel.Controls.Add(this.fTabs);
      this.fTabPanel.Name = "fTabPanel";
      // 
      // fTabs
      // 
      this.fTabs.AllowDrop = true;
      this.fTabs.ArrowColor = System.Drawing.SystemColors.ControlDark;
      this.fTabs.BlendColor = System.Drawing.Color.White;
      this.fTabs.ContextMenu = this.fTabContextMenu;
      resources.ApplyResources(this.fTabs, "fTabs");
      this.fTabs.HighlightColor = System.Drawing.Color.White;
      this.fTabs.HighlightForeColor = System.Drawing.Color.Empty;
      this.fTabs.HotColor = System.Drawing.Color.LightYellow;
      this.fTabs.HotForeColor = System.Drawing.Color.Empty;
      this.fTabs.InsertionIndicator = -1;
      this.fTabs.MultiSelect = true;
      this.fTabs.Name = "fTabs";
      this.fTabs.OutlineColor = System.Drawing.Color.Black;
      this.fTabs.ScrollWait = 500;
      this.fTabs.TabHeight = 25;
      this.fTabs.TabStop = false;
      this.fTabs.TextDirection = Garviria.OnCourse.TextDirection.LeftToRight;
      this.fTabs.DragStartDetected += new Garviria.OnCourse.TabEventHandler(this.Tabs_DragStartDetected);
      this.fTabs.DragOver += new System.Windows.Forms.DragEventHandler(this.Tabs_DragOver);
      this.fTabs.SelectionChanged += new System.EventHandler(this.Tabs_SelectionChanged);
      this.fTabs.DragDrop += new System.Windows.Forms.DragEventHandler(this.Tabs_DragDrop);
      this.fTabs.DragEnter += new System.Windows.Forms.DragEventHandler(this.Tabs_DragEnter);
      this.fTabs.DragLeave += new System.EventHandler(this.Tabs_DragLeave);
      // 
      // fTabContextMenu
      // 
      this.fTabContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.fInsertPageMenuItem,
            this.fDeletePageMenuItem});
      // 
      // fInsertPageMenuItem
      // 
      this.fInsertPageMenuItem.Index = 0;
      resources.ApplyResources(this.fInsertPageMenuItem, "fInsertPageMenuItem");
      this.fInsertPageMenuItem.Click += new System.EventHandler(this.InsertPageMenuItem_Click);
      // 
      // fDeletePageMenuItem
      // 
      this.fDeletePageMenuItem.Index = 1;
      resources.ApplyResources(this.fDeletePageMenuItem, "fDeletePageMenuItem");
      this.fDeletePageMenuItem.Click += new System.EventHandler(this.DeletePageMenuItem_Click);
      // 
      // fExtendRight
      // 
      resources.ApplyResources(this.fExtendRight, "fExtendRight");
      this.fExtendRight.BackColor = System.Drawing.SystemColors.Control;
      this.fExtendRight.ForeColor = System.Drawing.SystemColors.Control;
      this.fExtendRight.Name = "fExtendRight";
      this.fExtendRight.TabStop = false;
      this.fExtendRight.UseVisualStyleBackColor = false;
      this.fExtendRight.Click += new System.EventHandler(this.ExtendRight_Click);
      // 
      // fNewPage
      // 
      resources.ApplyResources(this.fNewPage, "fNewPage");
      this.fNewPage.BackColor = System.Drawing.SystemColors.Control;
      this.fNewPage.ForeColor = System.Drawing.SystemColors.Control;
      this.fNewPage.Name = "fNewPage";
      this.fNewPage.TabStop = false;
      this.fNewPage.UseVisualStyleBackColor = false;
      this.fNewPage.Click += new System.EventHandler(this.NewPage_Click);
      // 
      // fNextPage
      // 
      resources.ApplyResources(this.fNextPage, "fNextPage");
      this.fNextPage.BackColor = System.Drawing.SystemColors.Control;
      this.fNextPage.ForeColor = System.Drawing.SystemColors.Control;
      this.fNextPage.Name = "fNextPage";
      this.fNextPage.TabStop = false;
      this.fNextPage.UseVisualStyleBackColor = false;
      this.fNextPage.Click += new System.EventHandler(this.NextPage_Click);
      // 
      // fPrevPage
      // 
      resources.ApplyResources(this.fPrevPage, "fPrevPage");
      this.fPrevPage.BackColor = System.Drawing.SystemColors.Control;
      this.fPrevPage.ForeColor = System.Drawing.SystemColors.Control;
      this.fPrevPage.Name = "fPrevPage";
      this.fPrevPage.TabStop = false;
      this.fPrevPage.UseVisualStyleBackColor = false;
      this.fPrevPage.Click += new System.EventHandler(this.PrevPage_Click);
      // 
      // fInsertSpace
      // 
      resources.ApplyResources(this.fInsertSpace, "fInsertSpace");
      this.fInsertSpace.BackColor = System.Drawing.SystemColors.Control;
      this.fInsertSpace.ForeColor = System.Drawing.SystemColors.Control;
      this.fInsertSpace.Name = "fInsertSpace";
      this.fInsertSpace.TabStop = false;
      this.fInsertSpace.UseVisualStyleBackColor = false;
      this.fInsertSpace.Click += new System.EventHandler(this.InsertSpace_Click);
      // 
      // fExtendDown
      // 
      resources.ApplyResources(this.fExtendDown, "fExtendDown");
      this.fExtendDown.BackColor = System.Drawing.SystemColors.Control;
      this.fExtendDown.ForeColor = System.Drawing.SystemColors.Control;
      this.fExtendDown.Name = "fExtendDown";
      this.fExtendDown.TabStop = false;
      this.fExtendDown.UseVisualStyleBackColor = false;
      this.fExtendDown.Click += new System.EventHandler(this.ExtendDown_Click);
      // 
      // fActiveContentMode
      // 
      resources.ApplyResources(this.fActiveContentMode, "fActiveContentMode");
      this.fActiveContentMode.BackColor = System.Drawing.SystemColors.Control;
      this.fActiveContentMode.ForeColor = System.Drawing.SystemColors.Control;
      this.fActiveContentMode.Name = "fActiveContentMode";
      this.fActiveContentMode.TabStop = false;
      this.fActiveContentMode.UseVisualStyleBackColor = false;
      this.fActiveContentMode.Click += new System.EventHandler(this.ActiveContentMode_Click);
      // 
      // fScribble
      // 
      this.fScribble.AllowDrop = true;
      resources.ApplyResources(this.fScribble, "fScribble");
      this.fScribble.BackColor = System.Drawing.Color.White;
      this.fScribble.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.fScribble.ForceSwapFont = new System.Drawing.Font("Times New Roman", 10F);
      this.fScribble.ForeColor = System.Drawing.SystemColors.ControlText;
      this.fScribble.HighlightElementColor = System.Drawing.Color.FromArgb(((int)(((byte)(189)))), ((int)(((byte)(208)))), ((int)(((byte)(220)))));
      this.fScribble.Name = "fScribble";
      // 
      // ScribbleContainer
      // 
      this.BackColor = System.Drawing.SystemColors.AppWorkspace;
      this.Controls.Add(this.fActiveContentMode);
      this.Controls.Add(this.fInsertSpace);
      this.Controls.Add(this.fExtendDown);
      this.Controls.Add(this.fPrevPage);
      this.Controls.Add(this.fNextPage);
      this.Controls.Add(this.fNewPage);
      this.Controls.Add(this.fExtendRight);
      this.Controls.Add(this.fTabPanel);
      this.Controls.Add(this.fScribble);
      resources.ApplyResources(this, "$this");
      this.fTabPanel.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #region Control properties/methods

    /// <summary>
    /// Disable the writing canvas when the designer attaches to us
    /// </summary>
    public override ISite Site 
    {
      get { return base.Site; }
      set
      {
        // The base assignment comes first because DesignMode is worked out from the site, so
        // checking it earlier would read the old site.
        base.Site = value;
        if ( DesignMode )
        {
          // In the designer the canvas takes no input and stops its background analysis, so a
          // placed control only shows its layout.
          fScribble.Enabled = false;
          fScribble.Document.StopBackgroundAnalysis();
        }
      }
    }

    /// <summary>
    /// Render a border if required
    /// </summary>
    protected override CreateParams CreateParams 
    {
      [SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.UnmanagedCode)]
      get 
      {
        // Read when the handle is created and again after UpdateStyles. FixedSingle adds a bit to
        // the window style, Fixed3D adds a bit to the extended style, and None adds nothing.
        CreateParams cp = base.CreateParams;

        switch ( fBorderStyle )
        {
          case BorderStyle.FixedSingle:
            cp.Style |= 0x00800000;
            break;
          case BorderStyle.Fixed3D:
            cp.ExStyle |= 0x00000200;
            break;
        }
        return cp;
      }
    }

    /// <summary>
    /// Set focus to main scribble
    /// </summary>
    /// <param name="e"></param>
    protected override void OnGotFocus( EventArgs e )
    {
      base.OnGotFocus (e);
      // The container never keeps focus itself; it forwards focus to the canvas at once so keys
      // and pen commands reach the writing surface.
      fScribble.Focus();
    }

    /// <summary>
    /// Change tab color on back color change
    /// </summary>
    /// <param name="e"></param>
    protected override void OnBackColorChanged( EventArgs e )
    {
      base.OnBackColorChanged (e);
      // The tabs take on the container's back color so the strip blends into the area around it.
      fTabs.BackColor = BackColor;
    }

    /// <summary>
    /// Sets tab background image
    /// </summary>
    /// <param name="e"></param>
    protected override void OnBackgroundImageChanged( EventArgs e )
    {
      base.OnBackgroundImageChanged (e);
      // Works out the tab strip's rectangle in this control's coordinates by adding the Location
      // of fTabs and of each parent up to this control. For tabs at (2,0) in a panel at (4,300), r
      // is offset to (6,300).
      Control c   = fTabs;
      
      Rectangle r = c.ClientRectangle;
      r.Offset( c.Location );

      c = c.Parent;
      while ( c != this && c != null )
      {
        r.Offset( c.Location );
        c = c.Parent;
      }

      // Leaves the tabs' image unchanged when the walk up the parents ran out before reaching this
      // control, when no image is set, or when the tabs have no area.
      if ( c == null || BackgroundImage == null || r.Width <= 0 || r.Height <= 0 )
      {
        return;
      }
      // The bitmap is first a scaled copy of the whole image at tab size, then overdrawn with the
      // part of the image that lies under the tabs, taken in the image's own pixels, so the strip
      // shows the slice of background behind it.
      Image backgroundImage = new Bitmap( BackgroundImage, r.Width, r.Height );
      using ( Graphics g = Graphics.FromImage( backgroundImage ) )
      {
        Rectangle c2 = new Rectangle( 0, 0, r.Width, r.Height );
        g.DrawImage( BackgroundImage, c2, r, GraphicsUnit.Pixel );
      }
      Image oldImage = fTabs.BackgroundImage;
      fTabs.BackgroundImage = backgroundImage;
      if ( oldImage != null )
      {
        oldImage.Dispose();
      }
    }

    /// <summary>
    /// Draw special tabbed background
    /// </summary>
    /// <param name="e"></param>
    protected override void OnPaint( PaintEventArgs e )
    {
      // The backdrop is painted only while the action buttons are visible; with them hidden, the
      // control shows just its back color around the canvas and tabs.
      base.OnPaint(e);

      if ( ShowActionButtons )
      {
        GraphicsPath gp = new GraphicsPath();
        // The same one-and-a-half-button slant that the tab panel's width leaves free, so the
        // wedge fills exactly the gap between the tabs and the buttons; a 24-pixel button gives
        // 36.
        int slant       = fPrevPage.Width*3/2;

        // Traces a flat top edge one pixel above the buttons, from the previous-page button's left
        // edge back by the slant, then a Bezier curve down to that button's bottom-left corner.
        // CloseFigure turns this into a tab-shaped wedge.
        gp.AddLine( fPrevPage.Left+1, fPrevPage.Top-1, fPrevPage.Left-slant, fPrevPage.Top-1 );
        gp.AddBezier( fPrevPage.Left-slant, fPrevPage.Top-1, fPrevPage.Left-slant+23, fPrevPage.Top-1, 
                      fPrevPage.Left+1-23, fPrevPage.Bottom, fPrevPage.Left+1, fPrevPage.Bottom );
        gp.CloseFigure();

        SolidBrush sb    = new SolidBrush( fActionButtonColor );
        Pen        pen   = new Pen( Color.Black );

        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        e.Graphics.FillPath( sb, gp );
        // The rectangle runs from the previous-page button to the right edge of fExtendDown and is
        // one pixel taller than the buttons, so it joins the wedge's top line into one filled
        // band.
        e.Graphics.FillRectangle( sb, new Rectangle( fPrevPage.Left, fPrevPage.Top-1, fExtendDown.Right-fPrevPage.Left, fPrevPage.Height+1 ) );
        
        // Outlines are drawn after both fills so the fill of one shape never covers the border of
        // the other.
        e.Graphics.DrawPath( pen, gp );
        e.Graphics.DrawRectangle( pen, fPrevPage.Left+1, fPrevPage.Top - 1, fExtendDown.Right - (fPrevPage.Left+1), fPrevPage.Height + 1);
        pen.Dispose();
        sb.Dispose();
        gp.Dispose();
      }
    }

    /// <summary>
    /// Update scribble size
    /// </summary>
    /// <param name="e"></param>
    protected override void OnSizeChanged( EventArgs e )
    {
      base.OnSizeChanged( e );

      // Keeps a right margin equal to the canvas's left offset, minus one pixel for the border. A
      // canvas at Left 4 in a 600-wide client area becomes 600 - 8 - 1 = 591 wide.
      fScribble.Width = ClientRectangle.Width - 2*fScribble.Left - 1;

      // The canvas bottom follows whatever sits below it: the button row's top, one pixel into the
      // tab panel so the borders overlap, or, with both hidden, the client bottom less a margin
      // equal to the left offset.
      if ( ShowActionButtons )
      {
        fScribble.Height = fPrevPage.Top - fScribble.Top;
      }
      else if ( ShowTabs )
      {
        fScribble.Height = fTabPanel.Top - fScribble.Top + 1;
      }
      else
      {
        fScribble.Height = ClientRectangle.Bottom - fScribble.Top - fScribble.Left;
      }

      if ( ShowTabs )
      {
        // The tab panel sits level with the button row. It spans the canvas width when no buttons
        // are shown, or stops at the slant gap before the previous-page button.
        fTabPanel.Top   = fPrevPage.Top;
        if ( !ShowActionButtons )
        {
          fTabPanel.Width = fScribble.Width;
        }
        else
        {
          fTabPanel.Width = fPrevPage.Left - fPrevPage.Width*3/2 - fTabPanel.Location.X;
        }
      }
      // Update repaints at once rather than waiting for the next message, so the wedge is redrawn
      // at the new button positions in the same pass.
      Invalidate();
      Update();
    }
    #endregion

    /// <summary>
    /// Like most properties below, this reads and writes the canvas directly, so a value set on
    /// either control is the value read back from both.
    /// </summary>
    [ Browsable( false ) ]
    [ DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ) ]
    public virtual StylusState StylusState 
    {
      get { return fScribble.StylusState; }
      set { fScribble.StylusState = value; }
    }

    /// <summary>
    /// Border style of the control
    /// </summary>
    [Category( "Appearance" )]
    [Description( "The border style for the control" )]
    [ DefaultValue( BorderStyle.None ) ]
    public BorderStyle BorderStyle 
    {
      get { return fBorderStyle; }
      set 
      {
        // UpdateStyles makes Windows read CreateParams again, which applies or removes the border
        // bits; equal values skip this work.
        if ( value != fBorderStyle )
        {
          fBorderStyle = value;
          UpdateStyles();
          Invalidate();
        }
      }
    }

    /// <summary>
    /// Retrieves the scribble object
    /// </summary>
    [ Browsable( false ) ]
    [ DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ) ]
    public Scribble Scribble
    {
      get { return fScribble; }
    }

    /// <summary>
    /// Hidden from the designer and from code completion but open to data binding, so a bound
    /// source can load and save the whole document as a string through the canvas.
    /// </summary>
    [ Browsable( false ) ]
    [ DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ) ]
    [ EditorBrowsable( EditorBrowsableState.Never ) ]
    [ Bindable(true) ]
    public string DocumentData
    {
      get { return Scribble.DocumentData; }
      set { Scribble.DocumentData = value; }
    }


    /// <summary>
    /// Retrieves or sets the background analysis/recognition state for the 
    /// writing canvas.
    /// </summary>
    [ Description( "Turn on background ink analysis and recognition" ) ]
    [ Category( "Behavior" ) ]
    [ DefaultValue( true ) ]
    public bool BackgroundAnalyze
    {
      get { return fScribble.BackgroundAnalyze; }
      set { fScribble.BackgroundAnalyze = value; }
    }

    /// <summary>
    /// Retrieve the color collection, which controls the colors available
    /// for writing and rendering.
    /// </summary>
    [ Browsable( false ) ]
    [ DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ) ]
    public ColorCollection ColorCollection
    {
      get { return fScribble.ColorCollection; }
      set { fScribble.ColorCollection = value; }
    }

    /// <summary>
    /// The getter saves the canvas's current color collection to a string and the setter loads into
    /// that same collection instead of replacing the object, so references to the collection stay
    /// valid.
    /// </summary>
    [ Browsable( false ) ]
    [ DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ) ]
    [ Bindable(true) ]
    public string ColorCollectionData
    {
      get { return fScribble.ColorCollection.Save(); }
      set { fScribble.ColorCollection.Load( value ); }
    }


    /// <summary>
    /// Retrieve or sets the document driving the control
    /// </summary>
    [ Browsable( false ) ]
    [ DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ) ]
    public virtual Document Document 
    {
      // The handlers for the canvas's DocumentChanging and DocumentChanged events move the page
      // handlers and rebuild the tabs when the document is swapped; this setter does none of that
      // itself.
      get { return fScribble.Document; }
      set { fScribble.Document = value; }
    }

    [ Browsable( false ) ]
    [ DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ) ]
    public virtual bool HasSelection 
    {
      get { return fScribble.HasSelection; }
    }

    /// <summary>
    /// Color of highlight grab handles
    /// </summary>
    [ Description( "Set the grab handle color." ) ]
    [ Category( "Appearance" ) ]
    [ DefaultValue( typeof(Color), "Highlight" ) ]
    public Color GrabHandleColor
    {
      get { return fScribble.GrabHandleColor; }
      set { fScribble.GrabHandleColor = value; }
    }


    /// <summary>
    /// Default highlighter color
    /// </summary>
    [ Description( "Set the highlight color." ) ]
    [ Category( "Appearance" ) ]
    [ DefaultValue( typeof(Color), "Gold" ) ]
    public Color HighlightColor
    {
      get { return fScribble.HighlightColor; }
      set { fScribble.HighlightColor = value; }
    }


    /// <summary>
    /// Color of highlight
    /// </summary>
    [ Description( "Set the highlight element color." ) ]
    [ Category( "Appearance" ) ]
    [ DefaultValue( typeof(Color), "LightSteelBlue" ) ]
    public Color HighlightElementColor
    {
      get { return fScribble.HighlightElementColor; }
      set { fScribble.HighlightElementColor = value; }
    }


    /// <summary>
    /// Sets whether the current selection remains highlighted when the control loses focus.
    /// </summary>
    [ Category( "Focus" ) ]
    [ Description( "Sets whether the current selection remains highlighted when the control loses focus." ) ]
    [ DefaultValue( true ) ]
    public bool HideSelection
    {
      get { return fScribble.HideSelection; }
      set { fScribble.HideSelection = value; }
    }

    [ Browsable( false ) ]
    [ DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ) ]
    public virtual bool Modified
    {
      get { return fScribble.Modified; }
      set { fScribble.Modified = value; }
    }

    /// <summary>
    /// Retrieves the selected page.
    /// </summary>
    [ Browsable( false ) ]
    [ DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ) ]
    public Page Page 
    {
      get { return fScribble.Page; }
    }

    [ Browsable( false ) ]
    [ DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ) ]
    public virtual int PageIndex 
    {
      // Only the canvas index is set here; the tab selection follows through Scribble_PageChanged,
      // which skips the update while fIgnorePageChange is true.
      get { return fScribble.PageIndex; }
      set 
      {
        fScribble.PageIndex = value;
      }
    }

    /// <summary>
    /// Control's current selection
    /// </summary>
    [ Browsable( false ) ]
    [ DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ) ]
    public Selection Selection
    {
      get { return fScribble.Selection; }
      set { fScribble.Selection = value; }
    }

    /// <summary>
    /// Retrieves the bounding rectangle of the current selection
    /// </summary>
    [ Browsable( false ) ]
    [ DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ) ]
    public Rectangle SelectionBoundingBox
    {
      get { return fScribble.SelectionBoundingBox; }
    }

    /// <summary>
    /// Sets whether the control snaps the current selection to lines when moving
    /// or inserting ink.
    /// </summary>
    [ Category( "Behavior" ) ]
    [ Description( "Turns on snapping to lines on the page for move and insert operations." ) ]
    [ DefaultValue( true ) ]
    public bool SnapToLine
    {
      get { return fScribble.SnapToLine; }
      set { fScribble.SnapToLine = value; }
    }

    /// <summary>
    /// Sets whether the control snaps the current selection to elements when moving
    /// or inserting ink.
    /// </summary>
    [ Category( "Behavior" ) ]
    [ Description( "Turns on snapping to elements on the page for move and insert operations." ) ]
    [ DefaultValue( true ) ]
    public bool SnapToElement
    {
      get { return fScribble.SnapToElement; }
      set { fScribble.SnapToElement = value; }
    }

    /// <summary>
    /// Sets the document's stationary. Set to null for no stationary indication on page.
    /// Set to Stationery.DefaultRuledStationery for ruled notebook stationery.
    /// </summary>
    [ Browsable( false ) ]
    [ DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ) ]
    public Stationery Stationery
    {
      get { return fScribble.Stationery; }
      set { fScribble.Stationery = value; }
    }


    /// <summary>
    /// Determines whether or not to render stationery title boxes on the first page
    /// </summary>
    [ Description( "Turns on drawing stationery title boxes on the first page." ) ]
    [ Category( "Appearance" ) ]
    [ DefaultValue( true ) ]
    public bool RenderStationeryTitle
    {
      get { return fScribble.RenderStationeryTitle; }
      set { fScribble.RenderStationeryTitle = value; }
    }

    /// <summary>
    /// Font texture support level
    /// </summary>
    [ Category( "Behavior" ) ]
    [ Description( "Sets the level of support for swapping glyph based fonts with true-type fonts." ) ]
    [ DefaultValue( FontSwapLevel.ForceReplace ) ]
    public FontSwapLevel FontSwapLevel
    {
      get { return fScribble.FontSwapLevel; }
      set { fScribble.FontSwapLevel = value; }
    }


    /// <summary>
    /// The font instance to use with FontSwapLevel ForceReplace
    /// </summary>
    [ Description( "Sets the the font to use when FontSwapLevel ForceReplace." ) ]
    [ Category( "Behavior" ) ]
    public System.Drawing.Font ForceSwapFont
    {
      get { return fScribble.ForceSwapFont; }
      set { fScribble.ForceSwapFont = value; }
    }


    /// <summary>
    /// Gets the current stylus mode
    /// </summary>
    [ Browsable( false ) ]
    [ DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ) ]
    public virtual StylusMode StylusMode 
    {
      get { return fScribble.StylusMode; }
      set { fScribble.StylusMode = value; }
    }

    /// <summary>
    /// Retrieves/sets the writing instruments in the document
    /// </summary>
    [ Browsable( false ) ]
    [ DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ) ]
    public WritingInstruments WritingInstruments 
    {
      get { return fScribble.WritingInstruments; }
      set { fScribble.WritingInstruments = value; }
    }

    [ Browsable( false ) ]
    [ DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ) ]
    [ Bindable(true) ]
    public string WritingInstrumentsData 
    {
      get { return fScribble.WritingInstrumentsData; }
      set { fScribble.WritingInstrumentsData = value; }
    }

    /// <summary>
    /// Control's zoom level
    /// </summary>
    [ Category( "Appearance" ) ]
    [ Description( "Zoom level" ) ]
    [ DefaultValue( 1f ) ]
    public float Zoom
    {
      get { return fScribble.Zoom; }
      set { fScribble.Zoom = value; }
    }

    /// <summary>
    /// Scrolling and extend directions
    /// </summary>
    [ Category( "Layout" ) ]
    [ Description( "Controls automatic scrolling and extend functionality." ) ]
    [ DefaultValue( ScrollingDirections.Both ) ]
    public ScrollingDirections ScrollingDirections
    {
      get { return fScribble.ScrollingDirections; }
      set { fScribble.ScrollingDirections = value; }
    }

    /// <summary>
    /// Show or hide the tab panel 
    /// </summary>
    [ Description( "Shows the page tabs at the bottom of the control." ) ]
    [ Category( "Appearance" ) ]
    [ DefaultValue( true ) ]
    public bool ShowTabs
    {
      get { return fShowTabs; }
      set 
      { 
        // With buttons shown, the canvas already ends above the button row, which shares its line
        // with the tabs, so only the panel width changes. Without buttons, the panel's height is
        // taken from or given back to the canvas; a 26-pixel panel shrinks the canvas by 26.
        if ( value != fShowTabs )
        {
          fShowTabs = value;
          if ( value )
          {
            fTabPanel.Visible = true;
            if ( ShowActionButtons )
            {
              fTabPanel.Width = fPrevPage.Left - fPrevPage.Width*3/2 - fTabPanel.Location.X;
            }
            else
            {
              fScribble.Height -= fTabPanel.Height;
              fTabPanel.Width = fScribble.Width;
            }
          }
          else
          {
            fTabPanel.Visible = false;
            if ( !ShowActionButtons )
            {  
              fScribble.Height += fTabPanel.Height;
            }
          }
          Invalidate();
        }
      }
    }

    /// <summary>
    /// Show or hide the new page button and drawing effect on bottom
    /// of control.
    /// </summary>
    [ Description( "Shows the action buttons, such as new page, at the bottom of the control." ) ]
    [ Category( "Appearance" ) ]
    [ DefaultValue( true ) ]
    public bool ShowActionButtons
    {
      get { return fShowActionButtons; }
      set 
      { 
        // Mirrors ShowTabs: the button row and the tab panel share one line, so the canvas height
        // changes by the panel's height only when tabs are hidden, and otherwise only the tab
        // panel's width changes.
        if ( value != fShowActionButtons )
        {
          fShowActionButtons = value;
          if ( value )
          {
            fPrevPage.Visible        = true;
            fNextPage.Visible        = true;
            fNewPage.Visible         = true;
            fInsertSpace.Visible     = true;
            fExtendRight.Visible     = true;
            fExtendDown.Visible      = true;
            if ( !fActiveContentMode.Visible && fScribble.Page.WebParts != null && fScribble.Page.WebParts.Count > 0 )
            {
              fPrevPage.Left -= fActiveContentMode.Width;
              fNextPage.Left -= fActiveContentMode.Width;
              fNewPage.Left  -= fActiveContentMode.Width;
              fActiveContentMode.Visible = true;
            }
            if ( ShowTabs )
            {
              fTabPanel.Width = fPrevPage.Left - fPrevPage.Width*3/2 - fTabPanel.Location.X;
            }
            else
            {
              // The tab panel's height stands for the height of the shared bottom row, so the
              // canvas gives up exactly that much to make room for the buttons.
              fScribble.Height -= fTabPanel.Height;
            }

          }
          else
          {
            fPrevPage.Visible        = false;
            fNextPage.Visible        = false;
            fNewPage.Visible         = false;
            fInsertSpace.Visible     = false;
            fExtendRight.Visible     = false;
            fExtendDown.Visible      = false;
            if ( fActiveContentMode.Visible )
            {
              fPrevPage.Left += fActiveContentMode.Width;
              fNextPage.Left += fActiveContentMode.Width;
              fNewPage.Left  += fActiveContentMode.Width;
              fActiveContentMode.Visible = false;
            }
            if ( ShowTabs )
            {
              // Without buttons the tabs may take the full canvas width, since no wedge or buttons
              // sit to their right.
              fTabPanel.Width = fScribble.Width;
            }
            else
            {
              fScribble.Height += fTabPanel.Height;
            }
          }
          Invalidate();
        }
      }
    }

    /// <summary>
    /// Color of the tabs
    /// </summary>
    [ Description( "Sets the color of the page tabs." ) ]
    [ Category( "Appearance" ) ]
    [ DefaultValue( "Control" ) ]
    public Color TabColor
    {
      get { return fTabColor; }
      set 
      { 
        // Stored so tabs added later by page events take the new color as well, then applied to
        // every existing tab.
        fTabColor = value;
        for ( int i = 0; i < fTabs.Count; i++ )
        {
          fTabs.SetTabColor( i, value );
        }
        fTabs.Invalidate();
      }
    }

    /// <summary>
    /// Color of the tab arrows
    /// </summary>
    [ Description( "Sets the color of the page tab arrows." ) ]
    [ Category( "Appearance" ) ]
    [ DefaultValue( "ControlDark" ) ]
    public Color TabArrowColor
    {
      get { return fTabs.ArrowColor; }
      set 
      { 
        // This and the other tab color setters invalidate the strip so the new color shows on the
        // next paint instead of waiting for an unrelated redraw.
        fTabs.ArrowColor = value;
        fTabs.Invalidate();
      }
    }

    /// <summary>
    /// Selected tab color
    /// </summary>
    [ Description( "Sets the highlight color of the page tabs." ) ]
    [ Category( "Appearance" ) ]
    [ DefaultValue( "LightYellow" ) ]
    public Color TabHighlightColor
    {
      get { return fTabs.HighlightColor; }
      set 
      { 
        fTabs.HighlightColor = value;
        fTabs.Invalidate();
      }
    }

    [ Description( "Sets the hot color of the page tabs." ) ]
    [ Category( "Appearance" ) ]
    [ DefaultValue( "LightYellow" ) ]
    public Color TabHotColor
    {
      get { return fTabs.HotColor; }
      set 
      { 
        fTabs.HotColor = value;
        fTabs.Invalidate();
      }
    }

    /// <summary>
    /// Selected tab foreground color
    /// </summary>
    [ Description( "Sets the highlight foreground color of the page tabs." ) ]
    [ Category( "Appearance" ) ]
    [ DefaultValue( "Black" ) ]
    public Color TabHighlightForeColor
    {
      get { return fTabs.HighlightForeColor; }
      set 
      { 
        fTabs.HighlightForeColor = value;
        fTabs.Invalidate();
      }
    }

    /// <summary>
    /// Hot tab foreground color
    /// </summary>
    [ Description( "Sets the hot foreground color of the page tabs." ) ]
    [ Category( "Appearance" ) ]
    [ DefaultValue( "Black" ) ]
    public Color TabHotForeColor
    {
      get { return fTabs.HotForeColor; }
      set 
      { 
        fTabs.HotForeColor = value;
        fTabs.Invalidate();
      }
    }

    /// <summary>
    /// Determine whether color blends occur in the tabs
    /// </summary>
    [ Description( "Sets whether the page tabs use gradient blending." ) ]
    [ Category( "Appearance" ) ]
    [ DefaultValue( true ) ]
    public bool TabsUseGradients
    {
      get { return fTabs.UseGradients; }
      set 
      { 
        fTabs.UseGradients = value;
        fTabs.Invalidate();
      }
    }

    /// <summary>
    /// Color of the page action buttons
    /// </summary>
    [ Description( "Sets the color of the page action buttons." ) ]
    [ Category( "Appearance" ) ]
    [ DefaultValue( "Control" ) ]
    public Color ActionButtonColor
    {
      get { return fActionButtonColor; }
      set 
      { 
        // Back and fore colors are set alike on every button, as the designer values do, and each
        // button is invalidated so it repaints at once.
        fActionButtonColor = value;
        fPrevPage.BackColor  = value;  fPrevPage.ForeColor  = value;  fPrevPage.Invalidate();
        fNextPage.BackColor  = value;  fNextPage.ForeColor  = value;  fNextPage.Invalidate();
        fNewPage.BackColor   = value;  fNewPage.ForeColor   = value;  fNewPage.Invalidate();
        fInsertSpace.BackColor = value; fInsertSpace.ForeColor = value; fInsertSpace.Invalidate();
        fExtendDown.BackColor = value; fExtendDown.ForeColor = value; fExtendDown.Invalidate();
        fExtendRight.BackColor = value; fExtendRight.ForeColor = value; fExtendRight.Invalidate();
        // While checked, the active-content box keeps its dark checked color;
        // Scribble_ActiveContentModeChanged restores fActionButtonColor when the mode is turned
        // off.
        if ( !fActiveContentMode.Checked )
        {
          fActiveContentMode.BackColor = value;
        }
        fActiveContentMode.ForeColor = value; 
        fActiveContentMode.Invalidate();
        // Repaints this control so the wedge and band drawn in OnPaint take the new color too.
        Invalidate();
      }
    }

    /// <summary>
    /// Returns true if the writing canvas will be displaying a modal dialog,
    /// or is displaying one already.
    /// </summary>
    [ Browsable( false ) ]
    [ DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ) ]
    public virtual bool InModalDialog 
    {
      // True if either the canvas or this container reports a modal dialog.
      get { return fScribble.InModalDialog || fInModalDialog;  }
    }
    #region Event handlers, delegates - etc

    /// <summary>
    /// Configure editor to look for insert space stroke
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void InsertSpace_Click(object sender, EventArgs e)
    {
      // Puts the stylus into insert-space mode so the next stroke on the canvas is handled as an
      // insert-space gesture. Focus goes back to the canvas because the buttons take no tab stop
      // and should not keep input.
      fScribble.StylusState.StylusMode = new InsertSpaceMode();
      fScribble.Focus();
    }


    /// <summary>
    /// Increase page height down
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ExtendDown_Click(object sender, EventArgs e)
    {
      // Grows the current page downward; the same call with Right in ExtendRight_Click widens it
      // instead.
      fScribble.Extend( ExtendPageDirection.Down );
      fScribble.Focus();
    }

    /// <summary>
    /// Increase page width
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ExtendRight_Click(object sender, EventArgs e)
    {
      fScribble.Extend( ExtendPageDirection.Right );
      fScribble.Focus();
    }


    /// <summary>
    /// Inserts a new blank page after the current page.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void NewPage_Click(object sender, EventArgs e)
    {
      // Inserts after the current page: on the second page (index 1) the new page goes in at index
      // 2. The PageAdded handler adds the matching tab.
      fScribble.InsertPage( fScribble.PageIndex + 1 );
      fScribble.Focus();
    }

    /// <summary>
    /// Toggle the active content mode
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ActiveContentMode_Click(object sender, EventArgs e)
    {
      // Only flips the canvas mode; the checkbox's checked state and color are updated by
      // Scribble_ActiveContentModeChanged when the canvas reports the change.
      fScribble.ActiveContentMode = !fScribble.ActiveContentMode;
      fScribble.Focus();
    }

    /// <summary>
    /// Updates UI for current page.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Scribble_PageChanged(object sender, EventArgs e)
    {
      // While the tabs are driving the canvas, the tab selection is left alone, otherwise setting
      // PageIndex would collapse a multi-tab selection to a single tab.
      if ( !fIgnorePageChange )
      {
        fTabs.SetSelection( fScribble.PageIndex );
      }
      // The gear box is shown only for pages that have web parts. Showing it moves the previous,
      // next and new buttons left by its width, and hiding it moves them back. Checking Visible
      // first keeps the shift from being applied twice; a 24-wide box moves fPrevPage from 400 to
      // 376.
      if ( fScribble.Page.WebParts != null && fScribble.Page.WebParts.Count > 0 )
      {
        if ( !fActiveContentMode.Visible )
        {
          fPrevPage.Left -= fActiveContentMode.Width;
          fNextPage.Left -= fActiveContentMode.Width;
          fNewPage.Left  -= fActiveContentMode.Width;
          fActiveContentMode.Visible = true;
          // The wedge is drawn from fPrevPage.Left, so the control must repaint after the buttons
          // move.
          Invalidate();
        }
      }
      else
      {
        if ( fActiveContentMode.Visible )
        {
          fPrevPage.Left += fActiveContentMode.Width;
          fNextPage.Left += fActiveContentMode.Width;
          fNewPage.Left  += fActiveContentMode.Width;
          fActiveContentMode.Visible = false;
          Invalidate();
        }
      }
    }
    

    /// <summary>
    /// Inserts a new page if on last page.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void NextPage_Click(object sender, EventArgs e)
    {
      // On the last page, Next appends a page, but only if the current page is not empty, so an
      // empty last page makes it do nothing. With three pages and index 2, a page is inserted at
      // index 3.
      if ( fScribble.PageIndex == fScribble.Document.Pages.Count-1 )
      {
        if ( !Page.IsEmpty )
        {
          fScribble.InsertPage( fScribble.Document.Pages.Count );
        }
      }
      else
      {
        // On any page but the last, Next only moves forward.
        fScribble.PageIndex++;
      }
      fScribble.Focus();
    }

    /// <summary>
    /// Goes to the previous page.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void PrevPage_Click(object sender, EventArgs e)
    {
      // Clamped at zero, so Previous on the first page leaves the index at 0.
      fScribble.PageIndex = Math.Max( 0, fScribble.PageIndex - 1 );
      fScribble.Focus();
    }

    /// <summary>
    /// Update page tabs
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Pages_PageAdded( object sender, PageEventArgs e )
    {
      // Tabs are position labels, not bound to page objects, so the handler adds tabs until the
      // counts match, which also covers several pages arriving at once. With three tabs and four
      // pages, one tab labelled 4 is added.
      while ( fTabs.Count < fScribble.Document.Pages.Count )
      {
        fTabs.AddTab( (fTabs.Count+1).ToString( CultureInfo.CurrentCulture ), fTabColor );
      }
    }
    

    /// <summary>
    /// Update page tabs
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Pages_PageRemoved( object sender, PageEventArgs e )
    {
      // Always removes from the end; since labels only count positions, tabs 1 to n still match
      // the remaining pages after a removal anywhere in the document.
      while ( fTabs.Count > fScribble.Document.Pages.Count )
      {
        fTabs.RemoveTab( fTabs.Count-1 );
      }
    }

    /// <summary>
    /// Detach page events from the old document
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Scribble_DocumentChanging( object sender, EventArgs e )
    {
      // Runs before the canvas drops the old document, so its page events stop reaching this
      // control. Removing a fresh delegate works because C# delegates compare equal by target and
      // method.
      fScribble.Document.Pages.PageAdded   -= new PageEventHandler( Pages_PageAdded );
      fScribble.Document.Pages.PageRemoved -= new PageEventHandler( Pages_PageRemoved );
    }
    

    /// <summary>
    /// Attach page events and synchronize tabs
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Scribble_DocumentChanged( object sender, EventArgs e )
    {
      // Attaches to the new document, then trims and grows the tab list to its page count and
      // selects the tab of the current page, so the strip is rebuilt no matter how many pages the
      // two documents had.
      fScribble.Document.Pages.PageAdded   += new PageEventHandler( Pages_PageAdded );
      fScribble.Document.Pages.PageRemoved += new PageEventHandler( Pages_PageRemoved );
      while ( fTabs.Count > fScribble.Document.Pages.Count )
      {
        fTabs.RemoveTab( fTabs.Count-1 );
      }
      while ( fTabs.Count < fScribble.Document.Pages.Count )
      {
        fTabs.AddTab( (fTabs.Count+1).ToString( CultureInfo.CurrentCulture ), fTabColor );
      }
      fTabs.SetSelection( fScribble.PageIndex );
    }

    /// <summary>
    /// Synchronize tab selection
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Scribble_SelectionChanged( object sender, SelectionEventArgs e )
    {
      // A page selection is copied to the tabs only when the cursor page, the count or any page
      // index differs, so the two selections do not keep pushing the same state to each other.
      if ( fScribble.Selection is PageSelection ) 
      {
        PageSelection selection = fScribble.Selection as PageSelection;

        bool changedSelection     = false;
        int  cursorPageIndex      = fScribble.Document.Pages.IndexOf( selection.CursorPage );

        if ( cursorPageIndex != fTabs.Selection.LastSelection )
          changedSelection        = true;
        if ( selection.Count != fTabs.Selection.Count )
          changedSelection        = true;

        int[] selectedTabs        = new int[selection.Count];
        for ( int i = 0; i < selection.Count; i++ )
        {
          selectedTabs[i]         = fScribble.Document.Pages.IndexOf( selection[i] );
          
          // Once the counts differ, changedSelection is already true and && skips
          // fTabs.Selection[i], so an index past the end of the tab selection is never read.
          if ( !changedSelection && selectedTabs[i] != fTabs.Selection[i] )
            changedSelection      = true;
        }
        if ( changedSelection )
        {
          fTabs.SetSelection( cursorPageIndex, selectedTabs );
        }
      }
      else if ( fScribble.Selection is ScribbleSelection ) 
      {
        ScribbleSelection selection = fScribble.Selection as ScribbleSelection;

        // For ink selections the tabs show just the cursor page, changed only when they show a
        // different page or more than one tab, and never while the tabs are driving the canvas.
        int cursorPageIndex = fScribble.Document.Pages.IndexOf( selection.CursorPage );
        if ( !fIgnorePageChange && (fTabs.Selection.LastSelection != cursorPageIndex || fTabs.Selection.Count != 1) )
        {
          fTabs.SetSelection( cursorPageIndex );
        }
      }
    }

    /// <summary>
    /// Synchronize selection 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Tabs_SelectionChanged(object sender, EventArgs e)
    {
      // LastSelection is -1 when no tab is selected; that case falls to the else branch, which
      // reselects the tab of the canvas's cursor page so the strip never stays empty.
      if ( fTabs.Selection.LastSelection != -1 )
      {
        // Raised around the canvas updates so Scribble_PageChanged and Scribble_SelectionChanged
        // do not reselect tabs while this handler is still copying the tab selection.
        fIgnorePageChange      = true;
        fScribble.PageIndex    = fTabs.Selection.LastSelection;
        if ( fTabs.Selection.Count > 1 )
        {
          // The cursor page is the last tab clicked: with tabs 1 and 3 selected and 3 clicked
          // last, PageIndex becomes 3 and the selection holds pages 1 and 3 with page 3 as cursor.
          Page cursorPage      = fScribble.Document.Pages[fScribble.PageIndex];
          Page[] pages         = new Page[fTabs.Selection.Count];
          for ( int i = 0; i < fTabs.Selection.Count; i++ )
          {
            pages[i]           = fScribble.Document.Pages[fTabs.Selection[i]];
          }
          fScribble.Selection  = PageSelection.CreateSelection( cursorPage, pages );
        }
        else if ( fScribble.Selection is PageSelection && (fScribble.Selection as PageSelection).Count > 1 ) 
        {
          // Going back to a single tab while the canvas still holds a multi-page selection
          // replaces it with a selection of just the current page.
          fScribble.Selection = PageSelection.CreateSelection( fScribble.Page );
        }
        fIgnorePageChange      = false;
      }
      else
      {
        ScribbleSelection selection = fScribble.Selection as ScribbleSelection;
        if ( selection != null )
        {
          int cursorPageIndex = fScribble.Document.Pages.IndexOf( selection.CursorPage );
          fTabs.SetSelection( cursorPageIndex );
        }
      }
    }


    /// <summary>
    /// Start dragging the selected pages.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Tabs_DragStartDetected(object sender, Garviria.Common.Controls.TabEventArgs e)
    {
      // Copies the selected pages into a data object and records the tab under the mouse.
      // DoDragDrop blocks until the drop ends, so fDraggingTab is only set while this drag runs
      // and the drop handlers can spot a move within this control.
      fScribble.Focus();

      IDataObject data   = fScribble.CopyPages( fTabs.Selection.ToArray() );
      fDraggingTab       = e.Tab;

      DragDropEffects effect = DoDragDrop( data, DragDropEffects.Copy | DragDropEffects.Move );

      fScribble.Focus();
      fDraggingTab       = -1;
    }

    /// <summary>
    /// Accept only page data or http links
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Tabs_DragOver(object sender, DragEventArgs e)
    {
      // Starts at None so anything not matched below is refused. Text is accepted only when its
      // first five characters match http: ignoring case.
      e.Effect = DragDropEffects.None;
      if ( e.Data.GetDataPresent( DataFormats.UnicodeText ) )
      {
        string text = e.Data.GetData( DataFormats.UnicodeText ) as string;
        if ( text != null )
        {
          if ( String.Compare( text, 0, "http:", 0, 5, true, CultureInfo.InvariantCulture ) == 0 )
          {
            e.Effect = DragDropEffects.Copy;
          }
        }
      }
      else if ( fScribble.CanPastePages( e.Data ) )
      {
        // Tests the drop point twice: HitTestInsert with a 3-pixel tolerance finds a gap between
        // tabs, and HitTest finds a tab.
        Point p = fTabs.PointToClient( new Point( e.X, e.Y ) );
        int insertTab = fTabs.HitTestInsert( p.X, p.Y, 3  );
        int tab = fTabs.HitTest( p.X, p.Y );

        // Cleared on each pass and set again only for an accepted gap, so the indicator never lags
        // behind the mouse.
        fTabs.InsertionIndicator = -1;
        // For an internal drag, the gap before or after the dragged tab would leave the pages
        // where they are, so it is refused. Dragging tab 2, gaps 2 and 3 are refused and gap 4 is
        // accepted as a move.
        if ( insertTab != -1 && ( fDraggingTab == -1 || (insertTab != fDraggingTab && insertTab != fDraggingTab+1 ) ) ) 
        {
          fTabs.InsertionIndicator = insertTab;
          if ( fDraggingTab != -1 )
          {
            e.Effect = DragDropEffects.Move;
          }
          else
          {
            e.Effect = DragDropEffects.Copy;
          }
        }
        else if ( tab != -1 )
        {
          // Over a tab itself, an internal drag is a move unless it targets the dragged tab or the
          // one after it; page data from elsewhere is always a copy.
          if ( fDraggingTab != -1 )
          {
            if ( tab != fDraggingTab && tab != fDraggingTab + 1 )
            {
              e.Effect = DragDropEffects.Move;
            }
          }
          else
          {
            e.Effect = DragDropEffects.Copy;
          }
        }
      }
    }

    /// <summary>
    /// Remove drag cursor on leave
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Tabs_DragLeave(object sender, System.EventArgs e)
    {
      // Leaving the strip clears the insertion marker that DragOver may have set.
      fTabs.InsertionIndicator = -1;
    }


    /// <summary>
    /// Handles a dropped uri
    /// </summary>
    /// <param name="uri"></param>
    private void ImportUri( Uri uri )
    {
    }


    /// <summary>
    /// Insert or move ink based on sender
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Tabs_DragDrop(object sender, DragEventArgs e)
    {
      // A string that does not parse as a Uri throws and is caught, so the effect stays None. A
      // valid one is posted through BeginInvoke, so ImportUri runs after the drop handler has
      // returned.
      e.Effect = DragDropEffects.None;
      if ( e.Data.GetDataPresent( DataFormats.UnicodeText ) ) 
      {
        string urlBase   = e.Data.GetData( DataFormats.UnicodeText ) as string;
        if ( urlBase != null ) 
        {
          try
          {
            Uri uri = new Uri( urlBase );
            BeginInvoke( new UriDelegate( ImportUri ), new object[] {uri} );
            e.Effect  = DragDropEffects.Copy;
          }
          catch ( Exception )
          {
          }
        }
      }
      // Uses the same hit tests and rules as Tabs_DragOver, so a drop does exactly what the cursor
      // showed: internal drags move the selected pages, and outside data is pasted as new pages at
      // the index.
      if ( fScribble.CanPastePages( e.Data ) )
      {
        Point p = fTabs.PointToClient( new Point( e.X, e.Y ) );
        int insertTab = fTabs.HitTestInsert( p.X, p.Y, 3  );
        int tab = fTabs.HitTest( p.X, p.Y );

        fTabs.InsertionIndicator = -1;
        if ( insertTab != -1 && ( fDraggingTab == -1 || (insertTab != fDraggingTab && insertTab != fDraggingTab+1 ) ) ) 
        {
          if ( fDraggingTab != -1 )
          {
            fScribble.MovePages( fTabs.Selection.ToArray(), insertTab );
            e.Effect = DragDropEffects.Move;
          }
          else
          {
            fScribble.PastePages( e.Data, insertTab );
            e.Effect = DragDropEffects.Copy;
          }
        }
        else if ( tab != -1 )
        {
          if ( fDraggingTab != -1 )
          {
            if ( tab != fDraggingTab && tab != fDraggingTab + 1 )
            {
              fScribble.MovePages( fTabs.Selection.ToArray(), tab );
              e.Effect = DragDropEffects.Move;
            }
          }
          else
          {
            fScribble.PastePages( e.Data, tab );
            e.Effect = DragDropEffects.Copy;
          }
        }
      }
      // Cleared again after every drop, including refused ones.
      fTabs.InsertionIndicator = -1;
    }

    /// <summary>
    /// Delete pages
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void DeletePageMenuItem_Click(object sender, System.EventArgs e)
    {
      // Tab positions equal page indexes, so the selected tab indexes are passed unchanged as the
      // pages to delete; the PageRemoved handler then trims the tab list.
      int[] pageIndexes = new int[fTabs.Selection.Count];
      fTabs.Selection.CopyTo( pageIndexes, 0 );
      fScribble.DeletePages( pageIndexes ); 
    }

    /// <summary>
    /// Insert page at selection
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void InsertPageMenuItem_Click(object sender, System.EventArgs e)
    {
      // Inserts at the last selected tab's index, so the new page goes before that page. With tab
      // index 2 last selected, the old page at index 2 moves to index 3.
      fScribble.InsertPage( fTabs.Selection.LastSelection );
    }

    #region Toolbar support
    /// <summary>
    /// Resize control
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Toolbar_SizeChanged(object sender, EventArgs e)
    {
      // Relays out the control through OnSizeChanged, but only once construction is done, so a
      // resize during InitializeComponent cannot reach buttons that are not set up yet.
      if ( fInitialized )
      {
        OnSizeChanged( e );
      }
    }

    #endregion

    /// <summary>
    /// Put focus back in scribble when the tabs are entered
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Tabs_Enter(object sender, System.EventArgs e)
    {
      // The tab panel and strip never keep focus; keyboard input stays with the canvas.
      fScribble.Focus();
    }
    
    /// <summary>
    /// Store last hot button
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Button_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
    {
      // Records the button under the drag and starts the one-second hover countdown.
      fLastHotButton = sender as Control;
      fDragHoverTimer.Start();
    }

    /// <summary>
    /// Store hot button and restart timer on change
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Button_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
    {
      // DragOver fires over and over while the mouse rests, so the countdown restarts only when
      // the button changes; resting on one button lets the timer reach its tick.
      if ( sender != fLastHotButton ) 
      {
        fLastHotButton = sender as Control;
        fDragHoverTimer.Stop();
        fDragHoverTimer.Start();
      }
    }

    /// <summary>
    /// Stop timer on leave
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Button_DragLeave(object sender, System.EventArgs e)
    {
      // Leaving a button cancels any pending hover action.
      fDragHoverTimer.Stop();
      fLastHotButton = null;
    }

    /// <summary>
    /// Stop the timer on drop
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Button_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
    {
      // A drop on a button only ends the hover; the dropped data is not used.
      fDragHoverTimer.Stop();
      fLastHotButton = null;
    }

    /// <summary>
    /// Drags continue over toolbar buttons
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void DragHoverTimer_Tick(object sender, System.EventArgs e)
    {
      // Stops first so the action runs once per tick, then restarts while a button is still hot.
      // Resting on the next-page button for about three seconds therefore moves forward about
      // three pages.
      fDragHoverTimer.Stop();
      if ( fLastHotButton != null )
      {
        if ( fLastHotButton == fNextPage )
        {
          NextPage_Click( fLastHotButton, new EventArgs() );
        }
        else if ( fLastHotButton == fPrevPage )
        {
          PrevPage_Click( fLastHotButton, new EventArgs() );
        }
        else if ( fLastHotButton == fNewPage )
        {
          NewPage_Click( fLastHotButton, new EventArgs() );
        }
        else if ( fLastHotButton == fExtendDown )
        {
          ExtendDown_Click( fLastHotButton, new EventArgs() );
        }
        else if ( fLastHotButton == fExtendRight )
        {
          ExtendRight_Click( fLastHotButton, new EventArgs() );
        }
        else if ( fLastHotButton == fActiveContentMode )
        {
          ActiveContentMode_Click( fLastHotButton, new EventArgs() );
        }
        fDragHoverTimer.Start();
      }
    }
    #endregion

    /// <summary>
    /// Ask scribble if the specified command is active
    /// </summary>
    /// <param name="command"></param>
    public bool GetCommandStatus( Command command ) 
    {
      // Status and execution both go to the canvas, which owns the selection and document these
      // commands act on.
      return fScribble.GetCommandStatus( command );
    }
    
    /// <summary>
    /// Send commands to scribble
    /// </summary>
    /// <param name="command"></param>
    public void ExecuteCommand( Command command ) 
    {
      fScribble.ExecuteCommand( command );
    }

    private void Tabs_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
    {
    }

    /// <summary>
    /// Update checkbox on mode change
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Scribble_ActiveContentModeChanged(object sender, System.EventArgs e)
    {
      // Runs whichever side changed the mode: the box mirrors the canvas and turns dark while on,
      // otherwise it takes the action button color.
      fActiveContentMode.Checked = fScribble.ActiveContentMode;
      if ( fActiveContentMode.Checked ) 
      {
        fActiveContentMode.BackColor = SystemColors.ControlDark;
      }
      else
      {
        fActiveContentMode.BackColor = fActionButtonColor;
      }
    }

    private void Button_Enter(object sender, System.EventArgs e)
    {
      // The buttons take no tab stop and never keep focus; any Enter sends it straight back to the
      // canvas.
      fScribble.Focus();
    }

    private void TabPanel_SizeChanged(object sender, System.EventArgs e)
    {
      // Setting fTabPanel.Width below raises SizeChanged again, so the flag makes that nested call
      // return at once instead of recursing.
      if ( fInTabPanelSizeChanged )
        return;

      fInTabPanelSizeChanged = true;
      // With the action buttons shown, sizes the panel to end the slant gap before the previous-page
      // button (without them it keeps the width it was given), then matches the tab strip to it.
      if ( ShowActionButtons )
      {
        fTabPanel.Width  = fPrevPage.Left - fPrevPage.Width*3/2 - fTabs.Location.X;
      }
      fTabs.Width      = fTabPanel.Width;
      fInTabPanelSizeChanged = false;
    }

    /// <summary>
    /// Matches ImportUri so it can be posted through BeginInvoke from Tabs_DragDrop.
    /// </summary>
    private delegate void UriDelegate( Uri uri );

  }
}
