/*
 * Draws a strip of tabs along one edge of its container and keeps, for each tab in fTabs, its
 * position along the strip, outline path, colour, label, tag and active flag. Public members
 * address tabs by visible index, which counts only the tabs currently shown. Label changes measure
 * a tab's length, then RefreshTabPositions and the resize handler restart short timers so that a
 * burst of changes collapses into one relayout. That relayout packs shown tabs end to end, fits a
 * scrolled window fFirstVisible..fLastVisible into the available length, shows or hides the arrow
 * buttons and rebuilds every outline path. OnPaint stacks the window's tabs around the selected
 * one, and HitTest walks the same paths in the matching order to turn mouse points back into tabs.
 * Clicks update the shared TabSelection, mouse movement tracks the hot tab and reports drags, and
 * hovering during a drag selects a tab or scrolls through a one-shot timer followed by a repeating
 * one.
 */
namespace Garviria.OnCourse {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using Garviria.OnCourse.Ink;
    using Garviria.Common.Controls;
    using System.Runtime.CompilerServices;

    [ToolboxItem(false)]
    public class Tabs : UserControl {
        #region Members
        // Constants
        private const int TAB_CORNER = 6;
        private const int TAB_ARC = TAB_CORNER + TAB_CORNER;
        /// <summary>
        /// TAB_OVERLAP minus TAB_SMALLPAD (15 px) is how far each overlapping tab's sloped Bezier
        /// flank reaches past its own box into its neighbour, and the same amount widens the first
        /// visible tab's text box.
        /// </summary>
        private const int TAB_OVERLAP = 20;
        /// <summary>
        /// Added to every tab's length when tabs overlap, and always counted in the slack
        /// GetVisibleLength reserves when fitting tabs into the strip.
        /// </summary>
        private const int TAB_PAD = 10;
        /// <summary>
        /// Added after the measured label width, and insets the straight middle part of each
        /// overlapping outline from its ends.
        /// </summary>
        private const int TAB_SMALLPAD = 5;
        /// <summary>
        /// Lower bound on a tab's length, whatever its label measures.
        /// </summary>
        private const int TAB_MINSIZE = 10;
        /// <summary>
        /// Distance of each Bezier control point from its end point, which sets how steep the
        /// sloped flanks of overlapping tabs look.
        /// </summary>
        private const int BEZIER_OFFSET = 20;
        /// <summary>
        /// Sentinels stored in fLastHotTab while a drag hovers over the previous or next arrow
        /// button; both differ from -1 (nothing hot) and from any visible index, so PaintTab never
        /// highlights a tab for them.
        /// </summary>
        private const int PREV_LAST_HOT = -2;
        private const int NEXT_LAST_HOT = -3;
        /// <summary>
        /// Repeat scrolling waits INITIAL_SCROLL_INTERVAL ms before the first repeat, then moves
        /// every SCROLL_INTERVAL ms while an arrow is held or hovered during a drag.
        /// </summary>
        private const int INITIAL_SCROLL_INTERVAL = 500;
        private const int SCROLL_INTERVAL = 50;

        // Properties
        private int fBorderThickness = 1;
        private TextDirection fTextDirection = TextDirection.LeftToRight;
        private bool fBoldText = true;
        private bool fHighlight = true;
        private bool fOverlap = true;
        private bool fHot = true;
        private bool fUseGradients = true;
        private bool fSelectOnDragHover = true;
        private bool fSelectOnContextMenu = true;
        private bool fShowInactiveTabs = false;
        /// <summary>
        /// Values of zero or below disable truncation, because ChopLabel only shortens labels when
        /// the limit is positive.
        /// </summary>
        private int fMaxLabelLength = -1;
        /// <summary>
        /// Both default to 20 px; TabHeight is a tab's depth across the strip, TabWidth its length,
        /// used only for side-docked tabs with left-to-right text.
        /// </summary>
        private int fTabHeight = TAB_PAD + TAB_PAD;
        private int fTabWidth = TAB_PAD + TAB_PAD;
        /// <summary>
        /// Shared selection object; the indices it holds are visible indices, not positions in
        /// fTabs.
        /// </summary>
        private TabSelection fSelection;

        // Colors
        private Color fHighlightColor = Color.Orange;
        private Color fHighlightForeColor = Color.Empty;
        private Color fBlendColor = Color.White;
        private Color fOutlineColor = Color.DarkSlateGray;
        private Color fHotColor = System.Drawing.Color.LightYellow;
        private Color fHotForeColor = Color.Empty;
        private Color fArrowColor = SystemColors.ControlDark;

        // Tab arrays
        private System.Collections.ArrayList fTabs = new System.Collections.ArrayList();
        /// <summary>
        /// Positions in fTabs of the first and last tab of the scrolled window, or -1 with no tabs;
        /// UpdateTabPath, OnPaint and HitTest all read them, so they must be set before paths are
        /// rebuilt.
        /// </summary>
        private int fFirstVisible = -1;
        private int fLastVisible = -1;
        private bool fMultiSelect = false;

        // Misc
        private int fLastHotTab = -1;
        /// <summary>
        /// Visible index of the tab pressed in OnMouseDown, kept so that OnMouseUp only selects
        /// when the release lands on the same tab.
        /// </summary>
        private int fMouseDownTab = -1;
        /// <summary>
        /// Position in fTabs before which the insertion marker is drawn; one past the last shown
        /// tab means after the end, and -1 hides the marker.
        /// </summary>
        private int fInsertionIndicator = -1;
        /// <summary>
        /// Drag threshold box centred on the press point; it is empty when no tab was pressed or
        /// once a drag has been reported.
        /// </summary>
        private Rectangle fDragRectangle = Rectangle.Empty;
        /// <summary>
        /// Direction of the repeat-scroll timer: true moves toward later tabs, false toward earlier
        /// ones.
        /// </summary>
        private bool fScrollNext = true;
        #endregion
        #region Constructors
        /// <summary>
        /// The selection is created after InitializeComponent with a back reference to this
        /// control. AllPaintingInWmPaint, DoubleBuffer and UserPaint make OnPaint draw everything
        /// off screen, so overlapping fills do not flicker, and ResizeRedraw repaints the whole
        /// strip on every resize.
        /// </summary>
        public Tabs() {
            InitializeComponent();
            fSelection = new TabSelection(this);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            UpdateStyles();
            // A second Enter handler on each arrow button calls Focus on this control, whose
            // OnGotFocus then passes focus on to the parent.
            fPrevTabs.Enter += new EventHandler(PrevTabs_Enter);
            fNextTabs.Enter += new EventHandler(NextTabs_Enter);
        }
        /// <summary>
        /// Disposing components also disposes the four timers created on it; the arrow buttons are
        /// child controls and go with the control itself.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(disposing) {
                if(components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion
        #region Component Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Button fPrevTabs;
        private System.Windows.Forms.Button fNextTabs;
        private System.Windows.Forms.Timer fScrollTimer;
        private System.Windows.Forms.Timer fDragHover;
        private System.Windows.Forms.Timer fRefreshTimer;
        private System.Windows.Forms.Timer fSizeTimer;

        /// <summary>
        /// Builds the two arrow buttons as child controls with TabStop off, wires their press,
        /// release and paint handlers, and creates the four timers on components. fScrollTimer
        /// starts at 500 ms, fRefreshTimer and fSizeTimer wait 250 ms so that bursts of changes
        /// coalesce, and fDragHover keeps the Timer default until OnDragEnter sets it to one
        /// second. Button sizes and layout come from the resource file.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Tabs));
            this.fPrevTabs = new System.Windows.Forms.Button();
            this.fNextTabs = new System.Windows.Forms.Button();
            this.fScrollTimer = new System.Windows.Forms.Timer(this.components);
            this.fDragHover = new System.Windows.Forms.Timer(this.components);
            this.fRefreshTimer = new System.Windows.Forms.Timer(this.components);
            this.fSizeTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // fPrevTabs
            // 
            resources.ApplyResources(this.fPrevTabs, "fPrevTabs");
            this.fPrevTabs.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.fPrevTabs.ForeColor = System.Drawing.SystemColors.Control;
            this.fPrevTabs.Name = "fPrevTabs";
            this.fPrevTabs.TabStop = false;
            this.fPrevTabs.Enter += new System.EventHandler(this.ScrollButton_EnterFocus);
            this.fPrevTabs.MouseDown += new System.Windows.Forms.MouseEventHandler(this.PrevTabs_MouseDown);
            this.fPrevTabs.Paint += new System.Windows.Forms.PaintEventHandler(this.PrevTabs_Paint);
            this.fPrevTabs.MouseUp += new System.Windows.Forms.MouseEventHandler(this.PrevTabs_MouseUp);
            // 
            // fNextTabs
            // 
            resources.ApplyResources(this.fNextTabs, "fNextTabs");
            this.fNextTabs.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.fNextTabs.ForeColor = System.Drawing.SystemColors.Control;
            this.fNextTabs.Name = "fNextTabs";
            this.fNextTabs.TabStop = false;
            this.fNextTabs.Enter += new System.EventHandler(this.ScrollButton_EnterFocus);
            this.fNextTabs.MouseDown += new System.Windows.Forms.MouseEventHandler(this.NextTabs_MouseDown);
            this.fNextTabs.Paint += new System.Windows.Forms.PaintEventHandler(this.NextTabs_Paint);
            this.fNextTabs.MouseUp += new System.Windows.Forms.MouseEventHandler(this.NextTabs_MouseUp);
            // 
            // fScrollTimer
            // 
            this.fScrollTimer.Interval = INITIAL_SCROLL_INTERVAL;
            this.fScrollTimer.Tick += new System.EventHandler(this.ScrollTimer_Tick);
            // 
            // fDragHover
            // 
            this.fDragHover.Tick += new System.EventHandler(this.DragHover_Tick);
            // 
            // fRefreshTimer
            // 
            this.fRefreshTimer.Interval = 250;
            this.fRefreshTimer.Tick += new System.EventHandler(this.RefreshTimer_Tick);
            // 
            // fSizeTimer
            // 
            this.fSizeTimer.Interval = 250;
            this.fSizeTimer.Tick += new System.EventHandler(this.SizeTimer_Tick);
            // 
            // Tabs
            // 
            this.Controls.Add(this.fNextTabs);
            this.Controls.Add(this.fPrevTabs);
            this.Name = "Tabs";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);

        }
        #endregion
        #region Properties
        /// <summary>
        /// Subscribes to the new menu's Popup so that a right click on an unselected tab can select
        /// it before the menu opens; see ContextMenu_Popup.
        /// </summary>
        public override ContextMenu ContextMenu {
            get { return base.ContextMenu; }
            set {
                base.ContextMenu = value;
                if(ContextMenu != null) {
                    ContextMenu.Popup += new EventHandler(ContextMenu_Popup);
                }
            }
        }
        /// <summary>
        /// Only OnMouseUp consults this: with it off, Ctrl and Shift clicks act as plain clicks.
        /// The SetSelection overload taking an array does not check it.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(false)]
        [Description("Whether or not multiple items can be selected.")]
        public bool MultiSelect {
            get { return fMultiSelect; }
            set { fMultiSelect = value; }
        }
        [Browsable(false)]
        public TabSelection Selection {
            get { return fSelection; }
        }
        /// <summary>
        /// Reads and writes a visible index while storing a position in fInsertionIndicator. Count
        /// means after the last shown tab and is stored as one past that tab's position; -1 hides
        /// the marker, because GetIndexFromVisible never matches -1. The setter repaints only when
        /// the position changes.
        /// </summary>
        [Browsable(false)]
        public int InsertionIndicator {
            get {
                return GetVisibleIndex(fInsertionIndicator);
            }
            set {
                int vi = GetVisibleIndex(fInsertionIndicator);
                // The translation above gives -1 for the after-the-end position, so that case is
                // recognised here and compared as Count.
                if(fInsertionIndicator == GetIndexFromVisible(Count - 1) + 1) {
                    vi = Count;
                }
                if(value != vi) {
                    if(value == Count) {
                        fInsertionIndicator = GetIndexFromVisible(Count - 1) + 1;
                    } else {
                        fInsertionIndicator = GetIndexFromVisible(value);
                    }
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Counts shown tabs: all of them with ShowInactiveTabs on, otherwise only active ones. It
        /// rescans fTabs on every call, and many loops below call it on each pass.
        /// </summary>
        [Browsable(false)]
        public int Count {
            get {
                int count = 0;
                foreach(TabInformation ti in fTabs) {
                    if(fShowInactiveTabs || ti.Active) {
                        count++;
                    }
                }
                return count;
            }
        }

        // Appearance Properties
        [Category("Appearance")]
        [DefaultValue(1)]
        [Description("Thickness of the tab outline.")]
        public int BorderThickness {
            get { return fBorderThickness; }
            set {
                fBorderThickness = value;
                Invalidate();
            }
        }
        [Category("Appearance")]
        [Description("Direction to draw the text.")]
        public TextDirection TextDirection {
            get { return fTextDirection; }
            // Changing direction rebuilds all outline paths from the current Start and End values;
            // tab lengths are not measured again here.
            set {
                fTextDirection = value;
                UpdateTabPaths();
            }
        }
        [Category("Behavior")]
        [DefaultValue(true)]
        [Description("Whether or not to draw the tab label bold when it is the active tab.")]
        public bool BoldTextOnSelection {
            get { return fBoldText; }
            set {
                fBoldText = value;
                Invalidate();
            }
        }
        [Category("Behavior")]
        [DefaultValue(true)]
        [Description("Whether or not to draw the tab with the highlight color when it is the active tab.")]
        public bool HighlightOnSelection {
            get { return fHighlight; }
            set {
                fHighlight = value;
                Invalidate();
            }
        }
        [Category("Behavior")]
        [DefaultValue(true)]
        [Description("Whether or not to highlight the tab on a mouse over.")]
        public bool HighlightHotTab {
            get { return fHot; }
            set {
                fHot = value;
                Invalidate();
            }
        }
        [Category("Behavior")]
        [DefaultValue(true)]
        [Description("Whether or not to draw the tabs overlapped.")]
        public bool OverlapTabs {
            get { return fOverlap; }
            // Rebuilds outlines only; the extra TAB_PAD that SetTabLabel adds for overlapping tabs
            // depends on this value at the time each label is measured.
            set {
                fOverlap = value;
                UpdateTabPaths();
            }
        }
        [Category("Behavior")]
        [DefaultValue(-1)]
        [Description("Maximum number of characters to display on a tab.")]
        public int MaxLabelLength {
            get { return fMaxLabelLength; }
            // Each stored label is set again so that ChopLabel cuts it under the new limit and the
            // tab is re-measured; this restarts the relayout timer once per tab.
            set {
                fMaxLabelLength = value;
                for(int i = 0; i < fTabs.Count; i++) {
                    SetTabLabel(i, ((TabInformation) fTabs[i]).Label, false);
                }
                UpdateTabPaths();
            }
        }
        [Category("Behavior")]
        [DefaultValue(50)]
        [Description("Time in milliseconds to wait before scrolling another tab into view.")]
        public int ScrollWait {
            // Exposes the repeat timer's interval directly; starting or repeating a scroll from
            // the arrows or a drag overwrites it with INITIAL_SCROLL_INTERVAL or SCROLL_INTERVAL.
            get { return fScrollTimer.Interval; }
            set { fScrollTimer.Interval = value; }
        }
        [Category("Behavior")]
        [DefaultValue(true)]
        [Description("Whether to activate a tab when you hover over it during a drag operation.")]
        public bool SelectOnDragHover {
            // Read only in OnDragEnter and OnDragOver; with it off no hover timer starts, so
            // dragging neither selects tabs nor scrolls.
            get { return fSelectOnDragHover; }
            set { fSelectOnDragHover = value; }
        }
        [Category("Behavior")]
        [DefaultValue(true)]
        [Description("Whether to activate a tab when you right click on it.")]
        public bool SelectOnContextMenu {
            // Read in ContextMenu_Popup before a right-clicked tab is selected.
            get { return fSelectOnContextMenu; }
            set { fSelectOnContextMenu = value; }
        }

        // Appearance Properties
        [Category("Appearance")]
        [DefaultValue("Orange")]
        [Description("Color to paint the tab when it is the active tab and HighlightOnSelection is set to true")]
        public Color HighlightColor {
            get { return fHighlightColor; }
            set {
                fHighlightColor = value;
                Invalidate();
            }
        }
        [Category("Appearance")]
        [DefaultValue("Empty")]
        [Description("Color to paint the text on the tab when it is the active tab and HighlightOnSelection is set to true")]
        public Color HighlightForeColor {
            // Color.Empty leaves the selected tab's text in ForeColor; PaintTab checks IsEmpty
            // before using this colour.
            get { return fHighlightForeColor; }
            set {
                fHighlightForeColor = value;
                Invalidate();
            }
        }
        [Category("Appearance")]
        [DefaultValue("White")]
        [Description("Color to use for gradient blending.")]
        public Color BlendColor {
            get { return fBlendColor; }
            set {
                fBlendColor = value;
                Invalidate();
            }
        }
        [Category("Appearance")]
        [DefaultValue("DarkSlateGray")]
        [Description("Color to draw the tab outlines.")]
        public Color OutlineColor {
            get { return fOutlineColor; }
            set {
                fOutlineColor = value;
                Invalidate();
            }
        }
        [Category("Appearance")]
        [DefaultValue("LightYellow")]
        [Description("Color to paint the tab on mouse over when HighlightHotTab is set to true.")]
        public Color HotColor {
            get { return fHotColor; }
            set {
                fHotColor = value;
                Invalidate();
            }
        }
        [Category("Appearance")]
        [DefaultValue("Empty")]
        [Description("Color to paint the text of the tab on mouse over when HighlightHotTab is set to true.")]
        public Color HotForeColor {
            // Color.Empty leaves hot text in ForeColor; a hot tab's colours win over the selected
            // ones.
            get { return fHotForeColor; }
            set {
                fHotForeColor = value;
                Invalidate();
            }
        }
        [Category("Appearance")]
        [DefaultValue("ControlDark")]
        [Description("Color to paint the arrow buttons on mouse over.")]
        public Color ArrowColor {
            get { return fArrowColor; }
            set {
                fArrowColor = value;
                Invalidate();
            }
        }
        [Category("Appearance")]
        [DefaultValue(TAB_PAD + TAB_PAD)]
        [Description("Height of the tabs.")]
        public int TabHeight {
            // Depth of every tab across the strip; it also places side-docked tabs and centres the
            // arrow buttons.
            get { return fTabHeight; }
            set {
                fTabHeight = value;
                UpdateTabPaths();
            }
        }
        [Category("Appearance")]
        [DefaultValue(TAB_PAD + TAB_PAD)]
        [Description("Width of the tabs.")]
        public int TabWidth {
            // Used as the tab length for left or right docking with left-to-right text, both when
            // measuring in SetTabLabel and when building outlines.
            get { return fTabWidth; }
            set {
                fTabWidth = value;
                UpdateTabPaths();
            }
        }
        [Category("Appearance")]
        [DefaultValue(true)]
        [Description("Whether to use gradients.")]
        public bool UseGradients {
            // When off, tabs are filled flat with their own colour and arrows with ArrowColor; hot
            // and selected highlights still apply.
            get { return fUseGradients; }
            set {
                fUseGradients = value;
                Invalidate();
            }
        }
        [Category("Behavior")]
        [DefaultValue(false)]
        [Description("Whether to display inactive tabs.")]
        public bool ShowInactiveTabs {
            get { return fShowInactiveTabs; }
            // Changes which tabs count as shown, so visible indices can shift; positions are
            // repacked on the next refresh tick.
            set {
                fShowInactiveTabs = value;
                RefreshTabPositions();
            }
        }
        /// <summary>
        /// Start of the first tab in the scrolled window; drawing and hit testing subtract it so
        /// that tab begins at the strip's origin. Example: if the window starts at a tab whose
        /// Start is 180, a tab spanning 240..300 is drawn at 60..120.
        /// </summary>
        private int Offset {
            get {
                if(fTabs.Count > 0) {
                    return ((TabInformation) fTabs[fFirstVisible]).Start;
                } else return 0;
            }
        }
        #endregion
        #region Events
        // SelectionChanged
        public event EventHandler SelectionChanged;
        protected internal void OnSelectionChanged(Tabs tabControl, EventArgs e) {
            if(SelectionChanged != null) {
                SelectionChanged(tabControl, e);
            }
        }

        // DragStartDetected
        public event TabEventHandler DragStartDetected;
        /// <summary>
        /// Raised from OnMouseMove once the pointer leaves the drag threshold box, carrying the
        /// pressed tab's visible index.
        /// </summary>
        protected void OnDragStartDetected(Tabs tabControl, TabEventArgs e) {
            if(DragStartDetected != null) {
                DragStartDetected(tabControl, e);
            }
        }

        // MeasureString
        public event MeasureStringEventHandler MeasureString;
        /// <summary>
        /// A handler can supply the label size and set Handled; otherwise SetTabLabel measures with
        /// the Graphics carried in the arguments.
        /// </summary>
        protected void OnMeasureString(MeasureStringEventArgs e) {
            if(MeasureString != null) {
                MeasureString(this, e);
            }
        }

        // DrawString
        public event DrawStringEventHandler DrawString;
        /// <summary>
        /// A handler can draw the label itself with the prepared graphics, font, brush, rotated
        /// bounds and format, and set Handled to skip the default DrawString.
        /// </summary>
        protected void OnDrawString(DrawStringEventArgs e) {
            if(DrawString != null) {
                DrawString(this, e);
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Selects exactly one tab, given by visible index.
        /// </summary>
        public void SetSelection(int tab) {
            SetSelection(tab, true);
        }
        /// <summary>
        /// A position in fTabs is converted to a visible index first when visibleIndex is false. An
        /// index outside 0..Count-1 leaves the selection empty.
        /// </summary>
        private void SetSelection(int tab, bool visibleIndex) {
            if(!visibleIndex) {
                tab = GetVisibleIndex(tab);
            }
            fSelection.ClearInternal();
            if(tab >= 0 && tab < Count) {
                fSelection.Add(tab);
            }
        }
        /// <summary>
        /// Replaces the selection with the given visible indices through AddInternal, then adds
        /// lastTab through Add as the final step.
        /// </summary>
        public void SetSelection(int lastTab, int[] tabs) {
            fSelection.ClearInternal();
            foreach(int i in tabs) {
                fSelection.AddInternal(i);
            }
            fSelection.Add(lastTab);
        }
        /// <summary>
        /// Appends at the end of fTabs, after any hidden tabs, and returns the new tab's visible
        /// index, which is -1 if the new tab is not shown.
        /// </summary>
        public int AddTab(string label, Color color) {
            InsertTab(fTabs.Count, label, color, false);
            return GetVisibleIndex(fTabs.Count - 1);
        }
        public void InsertTab(int index, string label, Color color) {
            InsertTab(index, label, color, true);
        }
        /// <summary>
        /// Creates the tab record, measures its label and schedules a relayout. A visible index is
        /// turned into a position in fTabs; for Count the tab goes right after the last shown tab.
        /// Example: with A shown and B hidden, inserting at visible 1 finds no such tab, so it goes
        /// at position 1, before B.
        /// </summary>
        private void InsertTab(int index, string label, Color color, bool visibleIndex) {
            TabInformation ti = new TabInformation();
            ti.Color = color;

            if(visibleIndex) {
                int i = GetIndexFromVisible(index);
                if(i != -1) {
                    index = i;
                } else if(index == Count) {
                    index = GetIndexFromVisible(Count - 1) + 1;
                }
            }

            fTabs.Insert(index, ti);
            SetTabLabel(index, label, false);
            // The new tab becomes the window's end; the next size tick recomputes the window from
            // fFirstVisible.
            fLastVisible = index;

            // When this is the only shown tab it becomes the start of the window and is selected,
            // so the first tab added starts selected.
            if(Count == 1) {
                fFirstVisible = 0;
                Selection.Add(0);
            }
            RefreshTabPositions();
        }
        /// <summary>
        /// Removes the tab at a visible index, then pulls either window end back to the last shown
        /// tab if it now points at or past one beyond that tab.
        /// </summary>
        public void RemoveTab(int index) {
            int visibleIndex = index;
            index = GetIndexFromVisible(index);
            if(index >= 0 && index < fTabs.Count) {
                TabInformation ti = (TabInformation) fTabs[index];
                fTabs.RemoveAt(index);
                int lastIndex = GetIndexFromVisible(Count - 1) + 1;
                if(fFirstVisible >= lastIndex) {
                    fFirstVisible = GetIndexFromVisible(Count - 1);
                }
                if(fLastVisible >= lastIndex) {
                    fLastVisible = GetIndexFromVisible(Count - 1);
                }
                // Selected tabs after the removed one move down one visible index, so the selection
                // keeps naming the same tabs. The removed tab is dropped from it as Remove would:
                // the lowest remaining tab becomes the last selected and SelectionChanged is raised.
                int last = fSelection.LastSelection;
                int[] selected = fSelection.ToArray();
                fSelection.ClearInternal();
                foreach(int i in selected) {
                    if(i != visibleIndex) {
                        fSelection.AddInternal(i > visibleIndex ? i - 1 : i);
                    }
                }
                if(fSelection.Count > 0) {
                    fSelection.AddInternal(last == visibleIndex ? fSelection[0] : (last > visibleIndex ? last - 1 : last));
                }
                if(fSelection.Count < selected.Length) {
                    Invalidate();
                    OnSelectionChanged(this, new EventArgs());
                }
                RefreshTabPositions();
            }
        }
        public Color GetTabColor(int index) {
            index = GetIndexFromVisible(index);
            if(index >= 0 && index < fTabs.Count) {
                return ((TabInformation) fTabs[index]).Color;
            } else return Color.Empty;
        }
        public void SetTabColor(int index, Color color) {
            index = GetIndexFromVisible(index);
            if(index >= 0 && index < fTabs.Count) {
                ((TabInformation) fTabs[index]).Color = color;
                Invalidate();
            }
        }
        public string GetTabLabel(int index) {
            index = GetIndexFromVisible(index);
            if(index >= 0 && index < fTabs.Count) {
                return ((TabInformation) fTabs[index]).Label;
            } else return "";
        }
        public void SetTabLabel(int index, string label) {
            SetTabLabel(index, label, true);
        }
        /// <summary>
        /// Stores the full label, measures the cut label in bold, and starts this tab at the
        /// previous tab's End. Example: a label measuring 43.7 px gives 43 + 5 = 48, and
        /// overlapping tabs add 10 for 58; after a tab ending at 120 it spans 120..178. Measuring
        /// bold keeps the length enough when the tab is later drawn bold as the selection.
        /// </summary>
        private void SetTabLabel(int index, string label, bool visibleIndex) {
            if(visibleIndex) {
                index = GetIndexFromVisible(index);
            }
            if(index >= 0 && index < fTabs.Count) {
                TabInformation ti = fTabs[index] as TabInformation;
                ti.Label = label;

                string newLabel = ChopLabel(label);
                Font f = new Font(Font.FontFamily, Font.Size, Font.Style | FontStyle.Bold);
                StringFormat format = new StringFormat(StringFormatFlags.NoWrap);
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                SizeF strSize;
                // Graphics.FromHwnd(IntPtr.Zero) measures against the screen, so measuring works
                // before this control has a handle.
                MeasureStringEventArgs measureStringEventArgs = new MeasureStringEventArgs(Graphics.FromHwnd(IntPtr.Zero), f, format, newLabel);
                OnMeasureString(measureStringEventArgs);
                if(measureStringEventArgs.Handled) {
                    strSize = (SizeF) measureStringEventArgs.Size;
                } else {
                    strSize = measureStringEventArgs.Graphics.MeasureString(newLabel, f);
                }
                measureStringEventArgs.Graphics.Dispose();
                f.Dispose();
                format.Dispose();
                int length = Math.Max(TAB_MINSIZE, (int) strSize.Width + TAB_SMALLPAD);
                // Side-docked tabs with horizontal text all take TabWidth as their length instead
                // of their label's width.
                if((Dock == DockStyle.Right || Dock == DockStyle.Left) && TextDirection == TextDirection.LeftToRight) {
                    length = Math.Max(TAB_MINSIZE, TabWidth);
                }
                if(OverlapTabs) {
                    length += TAB_PAD;
                }
                if(index == 0) {
                    ti.Start = 0;
                    ti.End = length;
                } else {
                    ti.Start = ((TabInformation) fTabs[index - 1]).End;
                    ti.End = ti.Start + length;
                }
                // The Start and End set here are provisional; RefreshTimer_Tick repacks all shown
                // tabs.
                RefreshTabPositions();
            }
        }
        public Rectangle GetTabRectangle(int index) {
            return GetTabRectangle(index, true);
        }
        /// <summary>
        /// Returns the tab's box in client coordinates after scrolling, or Rectangle.Empty for an
        /// index out of range. Boxes sit against the edge facing the docked content: x 0 for right
        /// docking, the right side for left, y 0 for bottom and the bottom side otherwise. The box
        /// is the plain Start..End span, without the sloped flanks of the outline.
        /// </summary>
        private Rectangle GetTabRectangle(int index, bool visibleIndex) {
            if(visibleIndex) {
                index = GetIndexFromVisible(index);
            }
            Rectangle rect = Rectangle.Empty;
            if(index >= 0 && index < fTabs.Count) {
                TabInformation ti = fTabs[index] as TabInformation;
                if(Dock == DockStyle.Right || Dock == DockStyle.Left) {
                    rect.Y = ti.Start;
                    rect.Height = ti.End - ti.Start;
                    rect.Width = TabHeight;
                    if(Dock == DockStyle.Right) {
                        rect.X = 0;
                    } else {
                        rect.X = ClientRectangle.Right - TabHeight;
                    }
                    rect.Offset(0, -Offset);
                } else {
                    rect.X = ti.Start;
                    rect.Width = ti.End - ti.Start;
                    rect.Height = TabHeight;
                    if(Dock == DockStyle.Bottom) {
                        rect.Y = 0;
                    } else {
                        rect.Y = ClientRectangle.Bottom - TabHeight;
                    }
                    rect.Offset(-Offset, 0);
                }
            }
            return rect;
        }
        public void SetTabTag(int index, object tag) {
            index = GetIndexFromVisible(index);
            if(index >= 0 && index < fTabs.Count) {
                ((TabInformation) fTabs[index]).Tag = tag;
            }
        }
        public object GetTabTag(int index) {
            index = GetIndexFromVisible(index);
            if(index >= 0 && index < fTabs.Count) {
                return ((TabInformation) fTabs[index]).Tag;
            } else return null;
        }
        /// <summary>
        /// Compares tags with == on object, which is reference identity. Returns the visible index
        /// of the first match, or -1 when nothing matches or the match is hidden.
        /// </summary>
        public int GetIndexFromTag(object tag) {
            for(int i = 0; i < fTabs.Count; i++) {
                if(((TabInformation) fTabs[i]).Tag == tag) {
                    return GetVisibleIndex(i);
                }
            }
            return -1;
        }
        /// <summary>
        /// The visible index is kept before translation because the selection stores visible
        /// indices; deactivating a selected tab removes it from the selection.
        /// </summary>
        public void SetTabActive(int index, bool active) {
            int visibleIndex = index;
            index = GetIndexFromVisible(index);
            if(index >= 0 && index < fTabs.Count) {
                TabInformation ti = (TabInformation) fTabs[index];
                if(ti.Active != active) {
                    ti.Active = active;
                    if(Selection.Contains(visibleIndex) && !active) {
                        Selection.Remove(visibleIndex);
                    }
                    RefreshTabPositions();
                }
            }
        }
        public bool GetTabActive(int index) {
            index = GetIndexFromVisible(index);
            if(index >= 0 && index < fTabs.Count) {
                return ((TabInformation) fTabs[index]).Active;
            } else return false;
        }
        /// <summary>
        /// Empties the list, resets the window ends to -1 and clears the selection, then repaints
        /// at once rather than scheduling a relayout.
        /// </summary>
        public void Clear() {
            fTabs.Clear();
            fFirstVisible = -1;
            fLastVisible = -1;
            fSelection.Clear();
            Invalidate();
        }
        /// <summary>
        /// Finds a drop position near a tab boundary. Each shown tab in the window gets a band
        /// insertOverlap wide at its leading edge, returning its visible index, and one at its
        /// trailing edge, returning that index plus one. Example: for a tab spanning x 100..160
        /// with insertOverlap 8, x 100..107 gives i, x 152..159 gives i + 1, and the middle matches
        /// nothing.
        /// </summary>
        public int HitTestInsert(int x, int y, int insertOverlap) {
            Point pt = new Point(x, y);
            for(int i = 0; i < fTabs.Count; i++) {
                TabInformation theTab = (TabInformation) fTabs[i];
                if(fFirstVisible > i || fLastVisible < i || (!fShowInactiveTabs && !theTab.Active)) {
                    continue;
                }
                Rectangle tabRect = GetTabRectangle(i, false);
                Rectangle hitLeft = tabRect;
                Rectangle hitRight = tabRect;
                if(Dock == DockStyle.Left || Dock == DockStyle.Right) {
                    hitLeft.Height = insertOverlap;
                    hitRight.Height = insertOverlap;
                    hitRight.Y = tabRect.Bottom - insertOverlap;
                } else {
                    hitLeft.Width = insertOverlap;
                    hitRight.Width = insertOverlap;
                    hitRight.X = tabRect.Right - insertOverlap;
                }
                if(hitLeft.Contains(pt)) return GetVisibleIndex(i);
                if(hitRight.Contains(pt)) return GetVisibleIndex(i) + 1;

            }
            return -1;
        }
        /// <summary>
        /// Maps a client point to a visible tab index, or -1. It tests the real outline paths
        /// shifted by Offset, so sloped overlapping flanks count, in stacking order: the selected
        /// tab first because it is painted on top, then tabs after it moving outward, then tabs
        /// before it moving outward, matching OnPaint where tabs nearer the selection are drawn
        /// later.
        /// </summary>
        public int HitTest(int x, int y) {
            Point pt = new Point(x, y);
            Graphics g = Graphics.FromHwnd(IntPtr.Zero);
            int i;

            // Last Selected
            if(Selection.LastSelection != -1) {
                i = GetIndexFromVisible(Selection.LastSelection);
                if(i >= fFirstVisible && i <= fLastVisible && i != -1) {
                    if(HitsTab(i, pt, g)) {
                        g.Dispose();
                        return Selection.LastSelection;
                    }
                }
            }

            // Forward from Selection
            for(i = Selection.LastSelection + 1; i < Count; i++) {
                int actIndex = GetIndexFromVisible(i);
                if(fFirstVisible > actIndex || fLastVisible < actIndex || actIndex == -1) {
                    continue;
                }
                if(HitsTab(actIndex, pt, g)) {
                    g.Dispose();
                    return i;
                }
            }
            // Backward from Selection
            for(i = Selection.LastSelection - 1; i >= 0; i--) {
                int actIndex = GetIndexFromVisible(i);
                if(fFirstVisible > actIndex || fLastVisible < actIndex || actIndex == -1) {
                    continue;
                }
                if(HitsTab(actIndex, pt, g)) {
                    g.Dispose();
                    return i;
                }
            }
            g.Dispose();
            return -1;
        }
        /// <summary>
        /// Tests the point against the tab's outline shifted by Offset, disposing the shifted copy.
        /// </summary>
        private bool HitsTab(int index, Point pt, Graphics g) {
            using(GraphicsPath gp = OffsetPath(((TabInformation) fTabs[index]).Path)) {
                return gp.IsVisible(pt, g);
            }
        }
        #endregion
        #region Overrides

        /// <summary>
        /// With a background image each arrow button receives the slice of it lying behind the
        /// button and transparent colours, so the image appears to run under them; without one they
        /// take the control's BackColor.
        /// </summary>
        protected override void OnBackgroundImageChanged(EventArgs e) {
            base.OnBackgroundImageChanged(e);
            this.fNextTabs.BackgroundImage = GetChildBackgroundImage(this.fNextTabs);
            this.fPrevTabs.BackgroundImage = GetChildBackgroundImage(this.fPrevTabs);

            if(BackgroundImage != null) {
                this.fNextTabs.ForeColor = Color.Transparent;
                this.fNextTabs.BackColor = Color.Transparent;
                this.fPrevTabs.ForeColor = Color.Transparent;
                this.fPrevTabs.BackColor = Color.Transparent;
            } else {
                this.fNextTabs.BackColor = this.BackColor;
                this.fPrevTabs.BackColor = this.BackColor;
                this.fNextTabs.ForeColor = this.BackColor;
                this.fPrevTabs.ForeColor = this.BackColor;
            }
        }
        /// <summary>
        /// Keyboard focus is passed to the parent at once, so the strip does not keep it.
        /// </summary>
        protected override void OnGotFocus(EventArgs e) {
            base.OnGotFocus(e);
            Parent.Focus();
        }
        /// <summary>
        /// Records the pressed tab for OnMouseUp, OnMouseMove and ContextMenu_Popup, whatever the
        /// button. When a tab was hit, a drag threshold box of SystemInformation.DragSize is
        /// centred on the point: a 4 by 4 size at (50, 10) gives (48, 8, 4, 4).
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            Size dragSize = SystemInformation.DragSize;
            fMouseDownTab = HitTest(e.X, e.Y);
            if(fMouseDownTab != -1) {
                fDragRectangle = new Rectangle(e.X - dragSize.Width / 2, e.Y - dragSize.Height / 2, dragSize.Width, dragSize.Height);
            }
        }
        /// <summary>
        /// Selection changes only for a left-button release over the tab that was pressed. Ctrl
        /// toggles that tab; Shift selects the visible range between the last selection and the
        /// tab, skipping inactive ones, then adds the tab itself; a plain click adds an already
        /// selected tab again and otherwise replaces the selection with it. Ctrl and Shift need
        /// MultiSelect.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);
            int hittest = HitTest(e.X, e.Y);
            if(e.Button == MouseButtons.Left && hittest != -1 && hittest == fMouseDownTab) {
                if(fMultiSelect && (ModifierKeys & Keys.Control) != 0) {
                    if(Selection.Contains(hittest)) {
                        Selection.Remove(hittest);
                    } else {
                        Selection.Add(hittest);
                    }
                } else if(fMultiSelect && Selection.LastSelection != -1 && (ModifierKeys & Keys.Shift) != 0) {
                    int low = Math.Min(Selection.LastSelection, hittest);
                    int high = Math.Max(Selection.LastSelection, hittest);
                    for(int i = low; i <= high; i++) {
                        if(((TabInformation) fTabs[GetIndexFromVisible(i)]).Active) {
                            Selection.AddInternal(i);
                        }
                    }
                    Selection.Add(hittest);
                } else {
                    if(fSelection.Contains(hittest)) {
                        Selection.Add(hittest);
                    } else {
                        SetSelection(hittest);
                    }
                }
            }

            // Every release ends any held-arrow repeat and clears drag tracking.
            fScrollTimer.Stop();
            fDragRectangle = Rectangle.Empty;
            fMouseDownTab = -1;
        }
        /// <summary>
        /// Leaving the control cancels drag detection and clears the hot tab, repainting only if
        /// one was hot.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e) {
            base.OnMouseLeave(e);
            fDragRectangle = Rectangle.Empty;
            fMouseDownTab = -1;
            if(fLastHotTab != -1) {
                fLastHotTab = -1;
                Invalidate();
            }
        }
        /// <summary>
        /// Reports a drag once the pointer leaves the threshold box, clearing the box so it fires
        /// only once per press, then tracks the tab under the pointer and repaints when it changes
        /// and hot highlighting is on.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            int hitTest = HitTest(e.X, e.Y);
            Point pt = new Point(e.X, e.Y);
            if(!fDragRectangle.IsEmpty && !fDragRectangle.Contains(pt)) {
                OnDragStartDetected(this, new TabEventArgs(fMouseDownTab));
                fDragRectangle = Rectangle.Empty;
            }
            if(hitTest != -1) {
                if(hitTest != fLastHotTab) {
                    fLastHotTab = hitTest;
                    if(HighlightHotTab) {
                        Invalidate();
                    }
                }
            } else if(fLastHotTab != -1) {
                fLastHotTab = -1;
                if(HighlightHotTab) {
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// DragEventArgs carries screen coordinates, hence PointToClient for the tab hit test and
        /// each button's own PointToClient for the arrow checks. Pointing at a visible arrow
        /// replaces the tab hit with its sentinel and sets the scroll direction. The hover timer
        /// gets one second before DragHover_Tick acts.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs drgevent) {
            base.OnDragEnter(drgevent);
            if(SelectOnDragHover) {
                Point pt = new Point(drgevent.X, drgevent.Y);
                Point ptClient = PointToClient(pt);
                fLastHotTab = HitTest(ptClient.X, ptClient.Y);
                if(fNextTabs.Visible && fNextTabs.ClientRectangle.Contains(fNextTabs.PointToClient(pt))) {
                    fLastHotTab = NEXT_LAST_HOT;
                    fScrollNext = true;
                } else if(fPrevTabs.Visible && fPrevTabs.ClientRectangle.Contains(fPrevTabs.PointToClient(pt))) {
                    fLastHotTab = PREV_LAST_HOT;
                    fScrollNext = false;
                }
                fDragHover.Interval = 1000;
                fDragHover.Start();
            }
        }
        /// <summary>
        /// The hover timer restarts whenever the target under the pointer changes, so a tab is
        /// selected or a scroll starts only after the pointer rests on one target for the full
        /// interval; any repeat scroll in progress stops at the same moment.
        /// </summary>
        protected override void OnDragOver(DragEventArgs drgevent) {
            base.OnDragOver(drgevent);
            if(SelectOnDragHover) {
                Point pt = new Point(drgevent.X, drgevent.Y);
                Point ptClient = PointToClient(pt);
                int hit;
                hit = HitTest(ptClient.X, ptClient.Y);
                if(fNextTabs.Visible && fNextTabs.ClientRectangle.Contains(fNextTabs.PointToClient(pt))) {
                    hit = NEXT_LAST_HOT;
                    fScrollNext = true;
                } else if(fPrevTabs.Visible && fPrevTabs.ClientRectangle.Contains(fPrevTabs.PointToClient(pt))) {
                    hit = PREV_LAST_HOT;
                    fScrollNext = false;
                }
                if(hit != fLastHotTab) {
                    fScrollTimer.Stop();
                    fLastHotTab = hit;
                    fDragHover.Stop();
                    fDragHover.Start();
                }
            }
        }
        /// <summary>
        /// Leaving or dropping cancels pending hover actions and repeat scrolling and clears the
        /// hot target.
        /// </summary>
        protected override void OnDragLeave(EventArgs e) {
            fDragHover.Stop();
            fScrollTimer.Stop();
            fLastHotTab = -1;
            base.OnDragLeave(e);
        }
        protected override void OnDragDrop(DragEventArgs drgevent) {
            fDragHover.Stop();
            fScrollTimer.Stop();
            fLastHotTab = -1;
            base.OnDragDrop(drgevent);
        }
        /// <summary>
        /// Paints so that overlapping tabs stack outward from the selected tab. The first loop
        /// draws from the window's last tab down to the selected one, the second from the window's
        /// first tab up to it, so tabs nearer the selection land on top; the selected tab is drawn
        /// again after the border line so it covers that line and both neighbours. The insertion
        /// marker goes on last.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            // The lower bound is the largest of the window start, the selected tab's position and
            // the first shown tab; with no selection GetIndexFromVisible returns -1 and the other
            // two decide.
            for(int i = fLastVisible; i >= Math.Max(0, Math.Max(fFirstVisible, Math.Max(GetIndexFromVisible(Selection.LastSelection), GetIndexFromVisible(0)))); i--) {
                if(fShowInactiveTabs || ((TabInformation) fTabs[i]).Active) {
                    PaintTab(i, e.Graphics);
                }
            }
            // The upper bound is the smallest of the window end, the selected tab and the last
            // shown tab, floored at 0; with no selection it becomes 0. The break stops the loop
            // when the window start is -1.
            for(int i = fFirstVisible; i <= Math.Max(0, Math.Min(fLastVisible, Math.Min(GetIndexFromVisible(Selection.LastSelection), GetIndexFromVisible(Count - 1)))); i++) {
                if(i < 0) {
                    break;
                }
                if(fShowInactiveTabs || ((TabInformation) fTabs[i]).Active) {
                    PaintTab(i, e.Graphics);
                }
            }
            SolidBrush brush = new SolidBrush(OutlineColor);
            // The border runs along the edge facing the docked content, the same edge the tabs
            // open onto, and is BorderThickness deep.
            switch(Dock) {
                case DockStyle.Bottom:
                    e.Graphics.FillRectangle(brush, 0, 0, ClientRectangle.Right, BorderThickness); // Top
                    break;
                case DockStyle.Left:
                    e.Graphics.FillRectangle(brush, ClientRectangle.Right - 1, 0, BorderThickness, ClientRectangle.Bottom); // Right
                    break;
                case DockStyle.Right:
                    e.Graphics.FillRectangle(brush, 0, 0, BorderThickness, ClientRectangle.Bottom); // Left
                    break;
                default:
                    e.Graphics.FillRectangle(brush, 0, ClientRectangle.Bottom - 1, ClientRectangle.Right, BorderThickness); // Bottom
                    break;
            }
            brush.Dispose();
            // The selected tab is drawn last among the tabs so it covers the border line and its
            // overlapping neighbours.
            int vi = GetIndexFromVisible(Selection.LastSelection);
            if(vi != -1 && vi >= fFirstVisible && vi <= fLastVisible) {
                if(fShowInactiveTabs || ((TabInformation) fTabs[vi]).Active) {
                    PaintTab(vi, e.Graphics);
                }
            }

            // The marker is two 2-px orange bars around a tab boundary: for a boundary at x they
            // cover x+1..x+2 and x-4..x-3. For the after-the-end position the last tab's box is
            // shifted by its own length to reach its far edge.
            if(fInsertionIndicator != -1) {
                int width = 3;
                Rectangle ra;
                if(fInsertionIndicator < fTabs.Count) {
                    ra = GetTabRectangle(fInsertionIndicator, false);
                } else {
                    ra = GetTabRectangle(fInsertionIndicator - 1, false);
                    if(Dock == DockStyle.Left || Dock == DockStyle.Right) {
                        ra.Offset(0, ra.Height);
                    } else {
                        ra.Offset(ra.Width, 0);
                    }
                }
                Rectangle rb;
                if(Dock == DockStyle.Left || Dock == DockStyle.Right) {
                    ra.Height = width - 1;
                    ra.Y += 1;
                    rb = ra;
                    rb.Y -= width + 2;
                } else {
                    ra.Width = width - 1;
                    ra.X += 1;
                    rb = ra;
                    rb.X -= width + 2;
                }
                e.Graphics.FillRectangle(Brushes.Orange, rb);
                e.Graphics.FillRectangle(Brushes.Orange, ra);
            }
        }
        /// <summary>
        /// Keeps both arrow buttons' background and text colour equal to the control's background.
        /// </summary>
        protected override void OnBackColorChanged(EventArgs e) {
            base.OnBackColorChanged(e);
            this.fNextTabs.BackColor = this.BackColor;
            this.fPrevTabs.BackColor = this.BackColor;
            this.fNextTabs.ForeColor = this.BackColor;
            this.fPrevTabs.ForeColor = this.BackColor;
        }
        /// <summary>
        /// Restarting the timer on every change means the layout in SizeTimer_Tick runs once, 250
        /// ms after resizing settles.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e) {
            base.OnSizeChanged(e);
            // We do this to handle scrollbars diasappearing etc
            fSizeTimer.Stop();
            fSizeTimer.Start();
        }
        /// <summary>
        /// Each edge gets its own text direction: reading downward on the right, upward on the
        /// left, horizontal otherwise. Setting TextDirection already rebuilds paths, and they are
        /// rebuilt once more here.
        /// </summary>
        protected override void OnDockChanged(EventArgs e) {
            switch(Dock) {
                case DockStyle.Right:
                    TextDirection = TextDirection.TopToBottom;
                    break;
                case DockStyle.Left:
                    TextDirection = TextDirection.BottomToTop;
                    break;
                default:
                    TextDirection = TextDirection.LeftToRight;
                    break;
            }
            UpdateTabPaths();
            base.OnDockChanged(e);
        }
        #endregion
        #region Private Helper Methods
        /// <summary>
        /// Returns a bitmap of the part of the background image lying behind child, or null when
        /// there is no image, the child is not inside this control, or it has no area. The child's
        /// client rectangle is moved into this control's coordinates by adding its own location and
        /// that of every ancestor in between, then that region is drawn 1:1 in pixels into a bitmap
        /// of the child's size.
        /// </summary>
        private Image GetChildBackgroundImage(Control child) {
            if(BackgroundImage == null || this == null || child == null) {
                return null;
            }

            System.Drawing.Rectangle rectChild = child.ClientRectangle;
            rectChild.Offset(child.Location);
            Control ancestor;

            for(ancestor = child.Parent; (ancestor != this) && ancestor != null; ancestor = ancestor.Parent) {
                rectChild.Offset(ancestor.Location);
            }
            if(ancestor == null || rectChild.Width <= 0 || rectChild.Height <= 0) {
                return null;
            }

            Image img = new Bitmap(BackgroundImage, rectChild.Width, rectChild.Height);
            using(Graphics g = Graphics.FromImage(img)) {
                Rectangle destRect = new Rectangle(0, 0, rectChild.Width, rectChild.Height);
                g.DrawImage(BackgroundImage,
                    destRect,
                    rectChild,
                    GraphicsUnit.Pixel);
            }
            return img;
        }
        /// <summary>
        /// Returns a copy of a tab outline shifted back by Offset along the strip, leaving the
        /// stored path unchanged.
        /// </summary>
        private GraphicsPath OffsetPath(GraphicsPath oldPath) {
            GraphicsPath newPath = (GraphicsPath) oldPath.Clone();
            Matrix move = new Matrix();
            if(Dock == DockStyle.Right || Dock == DockStyle.Left) {
                move.Translate(0, -Offset);
            } else {
                move.Translate(-Offset, 0);
            }
            newPath.Transform(move);
            move.Dispose();
            return newPath;
        }
        /// <summary>
        /// Cuts labels longer than a positive MaxLabelLength to that many characters plus an
        /// ellipsis; labels for which InkString reports ContainsInk are left whole. Example: with a
        /// limit of 5, "Chapter" becomes "Chapt...".
        /// </summary>
        private string ChopLabel(string label) {
            string newLabel = label;
            if(MaxLabelLength > 0 && MaxLabelLength < label.Length) {
                InkString ns = new InkString(label);
                if(ns.ContainsInk) {
                    // do nothing
                } else {
                    newLabel = label.Substring(0, MaxLabelLength) + "...";
                }
            }
            return newLabel;
        }
        /// <summary>
        /// Draws one tab given by its position in fTabs: a gradient fill across the tab's depth, a
        /// BlendColor line clipped inside the outline, the outline in OutlineColor, then the label.
        /// Graphics state is saved and restored around both the shape and the text, so smoothing
        /// and the text rotation do not carry over to the next tab.
        /// </summary>
        private void PaintTab(int index, Graphics graphics) {
            int vi = GetVisibleIndex(index);
            TabInformation ti = (TabInformation) fTabs[index];
            if(ti.Path != null) {
                // First the path
                GraphicsPath tabPath = OffsetPath(ti.Path);
                RectangleF bounds = tabPath.GetBounds();
                if(bounds.IsEmpty) { tabPath.Dispose(); return; }
                Point start, end;
                PointF shadowOffset = new PointF(1, 1);
                // The gradient runs across the tab's depth, with startColor at the side facing the
                // content and endColor at the tip.
                switch(Dock) {
                    case DockStyle.Bottom:
                        start = new Point(ti.Start, (int) bounds.Top);
                        end = new Point(ti.Start, (int) bounds.Bottom);
                        break;
                    case DockStyle.Left:
                        start = new Point((int) bounds.Right, ti.End);
                        end = new Point((int) bounds.Left, ti.End);
                        break;
                    case DockStyle.Right:
                        start = new Point((int) bounds.Left, ti.End);
                        end = new Point((int) bounds.Right, ti.End);
                        shadowOffset.X = -1;
                        break;
                    default:
                        start = new Point(ti.Start, (int) bounds.Bottom);
                        end = new Point(ti.Start, (int) bounds.Top);
                        break;
                }
                Pen outline = new Pen(OutlineColor);
                Pen shadow = new Pen(BlendColor);
                // Without highlighting the fill runs from a darker to a lighter shade of the tab
                // colour, or is flat with gradients off. A hot tab is filled flat with HotColor
                // and wins over selection; a selected tab blends from HighlightColor to
                // BlendColor.
                Color startColor = GetBloomColor(ti.Color, true);
                Color endColor = GetBloomColor(ti.Color, false);

                if(!fUseGradients) {
                    startColor = ti.Color;
                    endColor = ti.Color;
                }
                if(HighlightHotTab && fLastHotTab != -1 && vi == fLastHotTab) {
                    startColor = HotColor;
                    endColor = HotColor;
                } else if(Selection.Contains(vi) && HighlightOnSelection) {
                    startColor = HighlightColor;
                    endColor = BlendColor;
                }

                LinearGradientBrush brush = new LinearGradientBrush(start, end, startColor, endColor);

                // Now the actual background
                GraphicsState state = graphics.Save();
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.FillPath(brush, tabPath);

                // Now the shadow
                graphics.SetClip(tabPath);
                graphics.TranslateTransform(shadowOffset.X, shadowOffset.Y);
                graphics.DrawPath(shadow, tabPath);
                graphics.TranslateTransform(-2 * shadowOffset.X, 0);
                graphics.DrawPath(shadow, tabPath);
                graphics.ResetClip();
                graphics.TranslateTransform(shadowOffset.X, -shadowOffset.Y);
                graphics.DrawPath(outline, tabPath);
                graphics.Restore(state);
                tabPath.Dispose();
                outline.Dispose();
                shadow.Dispose();
                brush.Dispose();

                // Now the text
                if(OverlapTabs && index == fFirstVisible) {
                    if(Dock == DockStyle.Right || Dock == DockStyle.Left) {
                        bounds.Y -= TAB_OVERLAP - TAB_SMALLPAD;
                        bounds.Height += TAB_OVERLAP - TAB_SMALLPAD;
                    } else {
                        bounds.X -= TAB_OVERLAP - TAB_SMALLPAD;
                        bounds.Width += TAB_OVERLAP - TAB_SMALLPAD;
                    }
                }
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                state = graphics.Save();
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                Matrix transfrom = new Matrix();
                // For vertical text the graphics are rotated about a corner of the tab and the
                // bounds rewritten in rotated coordinates with width and height swapped: 90
                // degrees from the top-left corner for top-to-bottom, minus 90 degrees from the
                // bottom-left corner for bottom-to-top.
                if(TextDirection == TextDirection.TopToBottom) {
                    transfrom.Translate(bounds.X, bounds.Y);
                    transfrom.Rotate(90);
                    bounds = new RectangleF(0, -bounds.Width, bounds.Height, bounds.Width);
                } else if(TextDirection == TextDirection.BottomToTop) {
                    transfrom.Translate(bounds.X, bounds.Y + bounds.Height);
                    transfrom.Rotate(-90);
                    bounds = new RectangleF(0, 0, bounds.Height, bounds.Width);
                }
                graphics.MultiplyTransform(transfrom);
                Font f = Font;
                // Selected tabs get a bold font when BoldTextOnSelection is set, with the style
                // passed through Format.GetSafeFontStyle.
                if(BoldTextOnSelection && Selection.Contains(vi)) {
                    f = new Font(f.Name, f.Size, Format.GetSafeFontStyle(f.FontFamily, f.Style | FontStyle.Bold));
                }
                string newLabel = ChopLabel(ti.Label);
                Brush textBrush = new SolidBrush(ForeColor);
                // Text colour follows the same precedence as the fill: hot, then selected, then
                // ForeColor, each override used only when its colour is not Empty.
                if(HighlightHotTab && fLastHotTab != -1 && vi == fLastHotTab && !HotForeColor.IsEmpty) {
                    textBrush.Dispose();
                    textBrush = new SolidBrush(HotForeColor);
                } else if(Selection.Contains(vi) && HighlightOnSelection && !HighlightForeColor.IsEmpty) {
                    textBrush.Dispose();
                    textBrush = new SolidBrush(HighlightForeColor);
                }
                DrawStringEventArgs drawStringEventArgs = new DrawStringEventArgs(graphics, f, textBrush, bounds, format, newLabel);
                OnDrawString(drawStringEventArgs);
                if(!drawStringEventArgs.Handled) {
                    graphics.DrawString(newLabel, f, textBrush, bounds, format);
                }
                graphics.Restore(state);
                format.Dispose();
                transfrom.Dispose();
                textBrush.Dispose();
                if(f != Font) f.Dispose();
            }
        }
        /// <summary>
        /// Converts a visible index to its position in fTabs by counting shown tabs, returning -1
        /// when out of range. Example: with A active, B inactive and C active and inactive tabs
        /// hidden, visible 1 maps to 2 and visible 2 to -1.
        /// </summary>
        private int GetIndexFromVisible(int index) {
            int viIndex = 0;
            for(int i = 0; i < fTabs.Count; i++) {
                if(fShowInactiveTabs || ((TabInformation) fTabs[i]).Active) {
                    if(viIndex == index) {
                        return i;
                    }
                    viIndex++;
                }
            }
            return -1;
        }
        /// <summary>
        /// Inverse of GetIndexFromVisible: returns how many shown tabs come before the given
        /// position, or -1 if that tab is hidden or out of range. With the same three tabs, 2 maps
        /// to 1 and 1 to -1.
        /// </summary>
        private int GetVisibleIndex(int index) {
            int viIndex = 0;
            for(int i = 0; i < fTabs.Count; i++) {
                if(fShowInactiveTabs || ((TabInformation) fTabs[i]).Active) {
                    if(i == index) {
                        return viIndex;
                    }
                    viIndex++;
                }
            }
            return -1;
        }
        /// <summary>
        /// Restarting the timer defers the repack to RefreshTimer_Tick 250 ms after the last call,
        /// so adding many tabs in a row costs one layout.
        /// </summary>
        private void RefreshTabPositions() {
            fRefreshTimer.Stop();
            fRefreshTimer.Start();
        }

        /// <summary>
        /// Rebuilds outlines in ascending order, which matters because the layouts with crossed
        /// text place each tab after the previous tab's path bounds.
        /// </summary>
        private void UpdateTabPaths() {
            for(int i = 0; i < fTabs.Count; i++) {
                UpdateTabPath(i);
            }
            Invalidate();
        }
        /// <summary>
        /// Rebuilds the stored outline for one tab from its Start and End, the dock edge, the text
        /// direction, the overlap setting and whether it starts the window. The first step works
        /// out the tab's box; the second traces the outline around it, open toward the content
        /// side.
        /// </summary>
        private void UpdateTabPath(int index) {
            if(index < 0 || index >= fTabs.Count) {
                // do nothing
                return;
            }
            TabInformation ti = (TabInformation) fTabs[index];
            Rectangle rect;

            switch(Dock) {
                case DockStyle.Right:
                    rect = new Rectangle(0, ti.Start, TabHeight, ti.End - ti.Start);
                    if(TextDirection == TextDirection.LeftToRight) {
                        rect.Height = TabWidth;
                    }
                    break;
                case DockStyle.Left:
                    rect = new Rectangle(ClientRectangle.Width - TabHeight, ti.Start, TabHeight, ti.End - ti.Start);
                    if(TextDirection == TextDirection.LeftToRight) {
                        rect.Height = TabWidth;
                    }
                    break;
                case DockStyle.Bottom:
                    rect = new Rectangle(ti.Start, 0, ti.End - ti.Start, TabHeight);
                    break;
                default: // Top
                    rect = new Rectangle(ti.Start, ClientRectangle.Height - TabHeight, ti.End - ti.Start, TabHeight);
                    break;
            }
            // When text runs across the strip the box's width and height are swapped so the label
            // gets a box of the right shape, and each tab after the first is placed one pixel past
            // the previous path's bounds instead of at its Start.
            if((Dock == DockStyle.Top || Dock == DockStyle.None || Dock == DockStyle.Fill) && TextDirection != TextDirection.LeftToRight) {
                // vertical tabs on the top
                if(index > 0) {
                    rect = new Rectangle((int) ((TabInformation) fTabs[index - 1]).Path.GetBounds().Right + 1, rect.Bottom - rect.Width, rect.Height, rect.Width);
                } else {
                    rect = new Rectangle(rect.X, rect.Bottom - rect.Width, rect.Height, rect.Width);
                }
            } else if(Dock == DockStyle.Bottom && TextDirection != TextDirection.LeftToRight) {
                // vertical tabs on the bottom
                if(index > 0) {
                    rect = new Rectangle((int) ((TabInformation) fTabs[index - 1]).Path.GetBounds().Right + 1, rect.Y, rect.Height, rect.Width);
                } else {
                    rect = new Rectangle(rect.X, rect.Y, rect.Height, rect.Width);
                }
            } else if(Dock == DockStyle.Right && TextDirection == TextDirection.LeftToRight) {
                // horizontal tabs on the right
                if(index > 0) {
                    rect = new Rectangle(rect.X, (int) ((TabInformation) fTabs[index - 1]).Path.GetBounds().Bottom + 1, rect.Height, rect.Width);
                } else {
                    rect = new Rectangle(rect.X, rect.Y, rect.Height, rect.Width);
                }
            } else if(Dock == DockStyle.Left && TextDirection == TextDirection.LeftToRight) {
                // horizontal tabs on the left
                if(index > 0) {
                    rect = new Rectangle(rect.Right - rect.Height, (int) ((TabInformation) fTabs[index - 1]).Path.GetBounds().Bottom + 1, rect.Height, rect.Width);
                } else {
                    rect = new Rectangle(rect.Right - rect.Height, rect.Y, rect.Height, rect.Width);
                }
            }
            // Non-overlapping tabs are rounded rectangles with TAB_CORNER arcs at the tip and
            // straight sides down to the base. Overlapping tabs replace the sides with Bezier
            // slopes reaching 15 px beyond the box into their neighbours, except the window's
            // first tab, whose leading side stays rounded; that dependence on fFirstVisible is why
            // paths are rebuilt after scrolling.
            ti.Path.Reset();
            switch(Dock) {
                case DockStyle.Bottom:
                    if(!OverlapTabs) {
                        ti.Path.AddLine(rect.Right - 1, rect.Top - 2, rect.Right - 1, rect.Bottom - TAB_CORNER - 1);
                        ti.Path.AddArc(rect.Right - TAB_ARC - 1, rect.Bottom - TAB_ARC - 1, TAB_ARC, TAB_ARC, 0, 90);
                        ti.Path.AddLine(rect.Right - TAB_CORNER - 1, rect.Bottom - 1, rect.Left + TAB_CORNER, rect.Bottom - 1);
                        ti.Path.AddArc(rect.Left, rect.Bottom - TAB_ARC - 1, TAB_ARC, TAB_ARC, 90, 90);
                        ti.Path.AddLine(rect.Left, rect.Bottom - TAB_CORNER - 1, rect.Left, rect.Top - 2);
                    } else {
                        ti.Path.AddLine(rect.Right + TAB_OVERLAP - TAB_SMALLPAD, rect.Top - 2, rect.Right + TAB_OVERLAP -
                            TAB_SMALLPAD, rect.Top - 1);
                        ti.Path.AddBezier(rect.Right + TAB_OVERLAP - TAB_SMALLPAD, rect.Top - 1, rect.Right +
                            TAB_OVERLAP - TAB_SMALLPAD - BEZIER_OFFSET, rect.Top - 1, rect.Right - TAB_CORNER -
                            TAB_SMALLPAD + BEZIER_OFFSET, rect.Bottom - 1, rect.Right - TAB_CORNER - TAB_SMALLPAD, rect.Bottom - 1);
                        ti.Path.AddLine(rect.Right - TAB_CORNER - TAB_SMALLPAD - 1, rect.Bottom - 1, rect.Left + TAB_CORNER + TAB_SMALLPAD,
                            rect.Bottom - 1);
                        if(index == fFirstVisible) {
                            ti.Path.AddArc(rect.Left, rect.Bottom - TAB_ARC - 1, TAB_ARC, TAB_ARC, 90, 90);
                            ti.Path.AddLine(rect.Left, rect.Bottom - TAB_CORNER - 1, rect.Left, rect.Top - 2);
                        } else {
                            ti.Path.AddBezier(rect.Left + TAB_CORNER + TAB_SMALLPAD, rect.Bottom - 1, rect.Left + TAB_CORNER +
                                TAB_SMALLPAD - BEZIER_OFFSET, rect.Bottom - 1, rect.Left - TAB_OVERLAP + TAB_SMALLPAD + BEZIER_OFFSET, rect.Top - 1,
                                rect.Left - TAB_OVERLAP + TAB_SMALLPAD, rect.Top - 1);
                            ti.Path.AddLine(rect.Left - TAB_OVERLAP + TAB_SMALLPAD, rect.Top - 1, rect.Left - TAB_OVERLAP + TAB_SMALLPAD,
                                rect.Top - 2);
                        }
                    }
                    break;
                case DockStyle.Left:
                    if(index < 0 || !OverlapTabs) {
                        ti.Path.AddLine(rect.Right + 1, rect.Bottom - 1, rect.Left + TAB_CORNER, rect.Bottom - 1);
                        ti.Path.AddArc(rect.Left, rect.Bottom - 1 - TAB_ARC, TAB_ARC, TAB_ARC, 90, 90);
                        ti.Path.AddLine(rect.Left, rect.Bottom - 1 - TAB_CORNER, rect.Left, rect.Top + TAB_CORNER);
                        ti.Path.AddArc(rect.Left, rect.Top, TAB_ARC, TAB_ARC, 180, 90);
                        ti.Path.AddLine(rect.Left + TAB_CORNER, rect.Top, rect.Right + 1, rect.Top);
                    } else {
                        ti.Path.AddLine(rect.Right + 1, rect.Bottom + TAB_OVERLAP - TAB_SMALLPAD, rect.Right, rect.Bottom + TAB_OVERLAP -
                            TAB_SMALLPAD);
                        ti.Path.AddBezier(rect.Right, rect.Bottom + TAB_OVERLAP - TAB_SMALLPAD, rect.Right, rect.Bottom + TAB_OVERLAP -
                            TAB_SMALLPAD - BEZIER_OFFSET, rect.Left, rect.Bottom - TAB_CORNER - TAB_SMALLPAD + BEZIER_OFFSET, rect.Left,
                            rect.Bottom - TAB_CORNER - TAB_SMALLPAD);
                        ti.Path.AddLine(rect.Left, rect.Bottom - 1 - TAB_CORNER - TAB_SMALLPAD, rect.Left, rect.Top + TAB_CORNER + TAB_SMALLPAD);
                        if(index == fFirstVisible) {
                            ti.Path.AddArc(rect.Left, rect.Top, TAB_ARC, TAB_ARC, 180, 90);
                            ti.Path.AddLine(rect.Left + TAB_CORNER, rect.Top, rect.Right + 1, rect.Top);
                        } else {
                            ti.Path.AddBezier(rect.Left, rect.Top + TAB_CORNER + TAB_SMALLPAD, rect.Left, rect.Top + TAB_CORNER +
                                TAB_SMALLPAD - BEZIER_OFFSET, rect.Right, rect.Top - TAB_OVERLAP + TAB_SMALLPAD + BEZIER_OFFSET, rect.Right,
                                rect.Top - TAB_OVERLAP + TAB_SMALLPAD);
                            ti.Path.AddLine(rect.Right, rect.Top - TAB_OVERLAP + TAB_SMALLPAD, rect.Right + 1, rect.Top - TAB_OVERLAP +
                                TAB_SMALLPAD);
                        }
                    }
                    break;
                case DockStyle.Right:
                    if(index < 0 || !OverlapTabs) {
                        ti.Path.AddLine(rect.Left - 1, rect.Top, rect.Right - TAB_CORNER, rect.Top);
                        ti.Path.AddArc(rect.Right - TAB_ARC, rect.Top, TAB_ARC, TAB_ARC, 270, 90);
                        ti.Path.AddLine(rect.Right, rect.Top + TAB_CORNER, rect.Right, rect.Bottom - TAB_CORNER - 1);
                        ti.Path.AddArc(rect.Right - TAB_ARC, rect.Bottom - TAB_ARC - 1, TAB_ARC, TAB_ARC, 0, 90);
                        ti.Path.AddLine(rect.Right - TAB_CORNER, rect.Bottom - 1, rect.Left - 1, rect.Bottom - 1);
                    } else {
                        if(index == fFirstVisible) {
                            ti.Path.AddLine(rect.Left - 1, rect.Top, rect.Right - TAB_CORNER, rect.Top);
                            ti.Path.AddArc(rect.Right - TAB_ARC, rect.Top, TAB_ARC, TAB_ARC, 270, 90);
                        } else {
                            ti.Path.AddLine(rect.Left - 1, rect.Top - TAB_OVERLAP + TAB_SMALLPAD, rect.Left, rect.Top - TAB_OVERLAP + TAB_SMALLPAD);
                            ti.Path.AddBezier(rect.Left, rect.Top - TAB_OVERLAP + TAB_SMALLPAD, rect.Left, rect.Top - TAB_OVERLAP + TAB_SMALLPAD +
                                BEZIER_OFFSET, rect.Right, rect.Top + TAB_CORNER + TAB_SMALLPAD - BEZIER_OFFSET, rect.Right, rect.Top + TAB_CORNER +
                                TAB_SMALLPAD);
                        }
                        ti.Path.AddLine(rect.Right, rect.Top + TAB_CORNER + TAB_SMALLPAD, rect.Right, rect.Bottom - TAB_CORNER - TAB_SMALLPAD - 1);
                        ti.Path.AddBezier(rect.Right, rect.Bottom - TAB_CORNER - TAB_SMALLPAD, rect.Right, rect.Bottom - TAB_CORNER - TAB_SMALLPAD +
                            BEZIER_OFFSET, rect.Left, rect.Bottom + TAB_OVERLAP - TAB_SMALLPAD - BEZIER_OFFSET, rect.Left, rect.Bottom +
                            TAB_OVERLAP - TAB_SMALLPAD);
                        ti.Path.AddLine(rect.Left, rect.Bottom + TAB_OVERLAP - TAB_SMALLPAD, rect.Left - 1, rect.Bottom + TAB_OVERLAP -
                            TAB_SMALLPAD);
                    }
                    break;
                default:// DockStyle.Top:
                    if(index < 0 || !OverlapTabs) {
                        ti.Path.AddLine(rect.Left, rect.Bottom, rect.Left, rect.Top + TAB_CORNER);
                        ti.Path.AddArc(rect.Left, rect.Top, TAB_ARC, TAB_ARC, 180, 90);
                        ti.Path.AddLine(rect.Left + TAB_CORNER, rect.Top, rect.Right - TAB_CORNER - 1, rect.Top);
                        ti.Path.AddArc(rect.Right - TAB_ARC - 1, rect.Top, TAB_ARC, TAB_ARC, 270, 90);
                        ti.Path.AddLine(rect.Right - 1, rect.Top + TAB_CORNER, rect.Right - 1, rect.Bottom);
                    } else {
                        if(index == fFirstVisible) {
                            ti.Path.AddLine(rect.Left, rect.Bottom + 1, rect.Left, rect.Top + TAB_CORNER);
                            ti.Path.AddArc(rect.Left, rect.Top, TAB_ARC, TAB_ARC, 180, 90);
                        } else {
                            ti.Path.AddLine(rect.Left - TAB_OVERLAP + TAB_SMALLPAD, rect.Bottom, rect.Left - TAB_OVERLAP + TAB_SMALLPAD,
                                rect.Bottom - 1);
                            ti.Path.AddBezier(rect.Left - TAB_OVERLAP + TAB_SMALLPAD, rect.Bottom - 1, rect.Left - TAB_OVERLAP + TAB_SMALLPAD +
                                BEZIER_OFFSET, rect.Bottom - 1, rect.Left + TAB_CORNER + TAB_SMALLPAD - BEZIER_OFFSET, rect.Top, rect.Left +
                                TAB_CORNER + TAB_SMALLPAD, rect.Top);
                        }
                        ti.Path.AddLine(rect.Left + TAB_CORNER + TAB_SMALLPAD, rect.Top, rect.Right - TAB_CORNER - TAB_SMALLPAD - 1, rect.Top);
                        ti.Path.AddBezier(rect.Right - TAB_CORNER - TAB_SMALLPAD, rect.Top, rect.Right - TAB_CORNER - TAB_SMALLPAD +
                            BEZIER_OFFSET, rect.Top, rect.Right + TAB_OVERLAP - TAB_SMALLPAD - BEZIER_OFFSET, rect.Bottom - 1, rect.Right +
                            TAB_OVERLAP - TAB_SMALLPAD, rect.Bottom - 1);
                        ti.Path.AddLine(rect.Right + TAB_OVERLAP - TAB_SMALLPAD, rect.Bottom - 1, rect.Right + TAB_OVERLAP - TAB_SMALLPAD,
                            rect.Bottom);
                    }
                    break;
            }
            // Closing the figure joins the two base ends so the path can be filled and hit-tested.
            ti.Path.CloseFigure();
        }
        /// <summary>
        /// Scrolls in batch mode, one shown tab per step, until the last selected tab lies inside
        /// the window, then rebuilds paths once instead of after every step. The loops rely on
        /// LastSelection being below Count.
        /// </summary>
        internal void EnsureSelectionVisible() {
            if(Selection.LastSelection >= 0 && Selection.LastSelection < Count) {
                // Shift until the item is visible
                if(Selection.LastSelection > GetVisibleIndex(fLastVisible)) {
                    while(Selection.LastSelection > GetVisibleIndex(fLastVisible)) {
                        NextTabs(true);
                    }
                } else if(Selection.LastSelection >= 0 && Selection.LastSelection < GetVisibleIndex(fFirstVisible)) {
                    while(Selection.LastSelection < GetVisibleIndex(fFirstVisible)) {
                        PrevTabs(true);
                    }
                }
                UpdateTabPaths();
            }
        }
        /// <summary>
        /// Fits tabs into desiredLength starting at position bookEnd, walking forward when first is
        /// true and backward otherwise, skipping hidden tabs. It returns the summed length,
        /// counting each tab one pixel short because neighbours share an edge, and puts the
        /// farthest fitting position in otherBookEnd. A tab fits only if the sum plus its length
        /// plus slack (10, or 30 with overlap) stays within desiredLength; bookEnd itself is kept
        /// even when nothing fits, and -1 gives 0 and -1.
        /// </summary>
        private int GetVisibleLength(out int otherBookEnd, int bookEnd, int desiredLength, bool first) {
            int visibleLength = 0;
            int newBookEnd = bookEnd;
            if(bookEnd == -1) {
                otherBookEnd = newBookEnd;
                return visibleLength;
            }
            int extraOverlap = TAB_PAD;
            if(OverlapTabs) {
                extraOverlap += TAB_OVERLAP;
            }
            int bookStart;
            if(first) {
                bookStart = -1;
                for(int i = bookEnd; i < fTabs.Count; i++) {
                    TabInformation ti = (TabInformation) fTabs[i];
                    if(!fShowInactiveTabs && !ti.Active) {
                        continue;
                    }
                    int itemLen = ti.End - ti.Start;
                    // Example: desiredLength 268, overlap on, 60-px tabs: the checks 90, 149, 208
                    // and 267 pass as the sum grows to 59, 118, 177 and 236, and the fifth check
                    // at 326 fails, leaving four tabs.
                    if(visibleLength + itemLen + extraOverlap > desiredLength) {
                        // bookStart is the last tab that fitted, or -1 when none did, so Math.Max
                        // falls back to bookEnd.
                        newBookEnd = Math.Max(bookEnd, bookStart);
                        break;
                    }
                    bookStart = i;
                    visibleLength += itemLen - 1;
                    newBookEnd = i;
                }
            } else {
                bookStart = Int32.MaxValue;
                for(int i = bookEnd; i >= 0; i--) {
                    TabInformation ti = (TabInformation) fTabs[i];
                    if(!fShowInactiveTabs && !ti.Active) {
                        continue;
                    }
                    int itemLen = ti.End - ti.Start;
                    if(visibleLength + itemLen + extraOverlap > desiredLength) {
                        newBookEnd = Math.Min(bookEnd, bookStart);
                        break;
                    }
                    bookStart = i;
                    visibleLength += itemLen - 1;
                    newBookEnd = i;
                }
            }
            otherBookEnd = newBookEnd;
            return visibleLength;
        }
        private void NextTabs() {
            NextTabs(false);
        }
        /// <summary>
        /// Moves the window start to the next shown tab and fits forward from there in the strip
        /// length less both arrow buttons. If that reaches the last shown tab, the window is
        /// anchored at that tab and refitted backward so the strip's end is filled, and the next
        /// arrow is disabled. Paths are rebuilt unless batch is set, and focus goes back to the
        /// parent.
        /// </summary>
        private void NextTabs(bool batch) {
            int totalLength = Width;
            if(Dock == DockStyle.Right || Dock == DockStyle.Left) {
                totalLength = Height;
            }
            totalLength -= fNextTabs.Width + fPrevTabs.Width;
            int newStart = -1;
            // GetVisibleIndex returns -1 for hidden tabs, so this finds the first shown tab after
            // the window start; its visible index is turned back into a position below.
            for(int i = fFirstVisible + 1; i < fTabs.Count; i++) {
                newStart = GetVisibleIndex(i);
                if(newStart != -1) {
                    break;
                }
            }
            if(newStart == -1) {
                newStart = fFirstVisible;
            }
            newStart = GetIndexFromVisible(newStart);
            int newEnd;
            int visibleLength = GetVisibleLength(out newEnd, newStart, totalLength, true);
            if(newEnd == GetIndexFromVisible(Count - 1)) {
                fLastVisible = newEnd;
                GetVisibleLength(out fFirstVisible, fLastVisible, totalLength, false);
                fNextTabs.Enabled = false;
            } else {
                fFirstVisible = newStart;
                fLastVisible = newEnd;
            }
            fPrevTabs.Enabled = true;
            if(!batch) {
                UpdateTabPaths();
            }
            Parent.Focus();
        }
        private void PrevTabs() {
            PrevTabs(false);
        }
        /// <summary>
        /// Mirror of NextTabs: steps back one shown tab from the window end and fits backward;
        /// reaching the first shown tab refits forward from it and disables the previous arrow.
        /// </summary>
        private void PrevTabs(bool batch) {
            int totalLength = Width;
            if(Dock == DockStyle.Right || Dock == DockStyle.Left) {
                totalLength = Height;
            }
            totalLength -= fNextTabs.Width + fPrevTabs.Width;
            int newStart = -1;
            for(int i = fLastVisible - 1; i >= 0; i--) {
                newStart = GetVisibleIndex(i);
                if(newStart != -1) {
                    break;
                }
            }
            if(newStart == -1) {
                newStart = fLastVisible;
            }
            newStart = GetIndexFromVisible(newStart);
            int visibleLength = GetVisibleLength(out fFirstVisible, newStart, totalLength, false);
            if(fFirstVisible == GetIndexFromVisible(0)) {
                GetVisibleLength(out fLastVisible, fFirstVisible, totalLength, true);
                fPrevTabs.Enabled = false;
            } else {
                fLastVisible = newStart;
            }
            fNextTabs.Enabled = true;
            if(!batch) {
                UpdateTabPaths();
            }
            Parent.Focus();
        }
        /// <summary>
        /// Keeps focus from staying on an arrow button when it is clicked.
        /// </summary>
        private void ScrollButton_EnterFocus(object sender, EventArgs e) {
            Parent.Focus();
        }
        /// <summary>
        /// Draws the next arrow as a triangle inset 2 px, pointing down for side docking and right
        /// otherwise. An enabled arrow is filled with a vertical BlendColor-to-ArrowColor gradient,
        /// ArrowColor without gradients, or HotColor while the cursor is over it; a disabled one
        /// shows only the black outline. The background is filled only when no background image
        /// supplies it.
        /// </summary>
        private void NextTabs_Paint(object sender, PaintEventArgs e) {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Rectangle rect = fNextTabs.ClientRectangle;
            if(BackgroundImage == null) {
                using(Brush back = new SolidBrush(BackColor)) {
                    e.Graphics.FillRectangle(back, rect);
                }
            }
            rect.Inflate(-2, -2);
            Point[] pts;
            Brush brush;
            Point scrollBtnPoint;
            switch(Dock) {
                case DockStyle.Left:
                case DockStyle.Right:
                    pts = new Point[] {
						new Point(rect.Left, rect.Top),
						new Point(rect.Right, rect.Top),
						new Point(rect.Left + rect.Width / 2, rect.Bottom)
					};
                    break;
                default:
                    pts = new Point[] {
						new Point(rect.Left, rect.Top),
						new Point(rect.Left, rect.Bottom),
						new Point(rect.Right, rect.Top + rect.Width / 2)
					};
                    break;
            }
            if(fNextTabs.Enabled) {
                brush = new LinearGradientBrush(rect, BlendColor, ArrowColor, 90);
                if(!fUseGradients) {
                    brush.Dispose();
                    brush = new SolidBrush(ArrowColor);
                }
                scrollBtnPoint = fNextTabs.PointToClient(Cursor.Position);
                if(fNextTabs.ClientRectangle.Contains(scrollBtnPoint)) {
                    brush.Dispose();
                    brush = new SolidBrush(HotColor);
                }
                e.Graphics.FillPolygon(brush, pts);
                brush.Dispose();
            }
            Pen pen = new Pen(Color.Black);
            e.Graphics.DrawPolygon(pen, pts);
            pen.Dispose();
        }
        /// <summary>
        /// Same as NextTabs_Paint with the triangle pointing up or left.
        /// </summary>
        private void PrevTabs_Paint(object sender, PaintEventArgs e) {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Rectangle rect = fPrevTabs.ClientRectangle;
            if(BackgroundImage == null) {
                using(Brush back = new SolidBrush(BackColor)) {
                    e.Graphics.FillRectangle(back, rect);
                }
            }
            rect.Inflate(-2, -2);
            Point[] pts;
            Brush brush;
            Point scrollBtnPoint;
            switch(Dock) {
                case DockStyle.Left:
                case DockStyle.Right:
                    pts = new Point[] {
						new Point(rect.Left, rect.Bottom),
						new Point(rect.Right, rect.Bottom),
						new Point(rect.Left + rect.Width / 2, rect.Top)
					};
                    break;
                default:
                    pts = new Point[] {
						new Point(rect.Right, rect.Top),
						new Point(rect.Right, rect.Bottom),
						new Point(rect.Left, rect.Top + (rect.Bottom - rect.Top) / 2)
					};
                    break;
            }
            if(fPrevTabs.Enabled) {
                brush = new LinearGradientBrush(rect, BlendColor, ArrowColor, 90);
                if(!fUseGradients) {
                    brush.Dispose();
                    brush = new SolidBrush(ArrowColor);
                }
                scrollBtnPoint = fPrevTabs.PointToClient(Cursor.Position);
                if(fPrevTabs.ClientRectangle.Contains(scrollBtnPoint)) {
                    brush.Dispose();
                    brush = new SolidBrush(HotColor);
                }
                e.Graphics.FillPolygon(brush, pts);
                brush.Dispose();
            }
            Pen pen = new Pen(Color.Black);
            e.Graphics.DrawPolygon(pen, pts);
            pen.Dispose();
        }
        /// <summary>
        /// Pressing scrolls one step at once, captures the mouse so the release comes back to this
        /// button even off it, and starts the repeat timer with the longer first delay.
        /// </summary>
        private void NextTabs_MouseDown(object sender, MouseEventArgs e) {
            NextTabs();
            fScrollNext = true;
            fNextTabs.Capture = true;
            fScrollTimer.Interval = INITIAL_SCROLL_INTERVAL;
            fScrollTimer.Start();
            Focus();
        }
        /// <summary>
        /// Release stops repeating and frees the capture.
        /// </summary>
        private void NextTabs_MouseUp(object sender, MouseEventArgs e) {
            fScrollTimer.Stop();
            fNextTabs.Capture = false;
            Focus();
        }
        private void PrevTabs_MouseDown(object sender, MouseEventArgs e) {
            PrevTabs();
            fScrollNext = false;
            fPrevTabs.Capture = true;
            fScrollTimer.Interval = INITIAL_SCROLL_INTERVAL;
            fScrollTimer.Start();
            Focus();
        }
        private void PrevTabs_MouseUp(object sender, MouseEventArgs e) {
            fScrollTimer.Stop();
            fPrevTabs.Capture = false;
            Focus();
        }
        /// <summary>
        /// Each tick scrolls one step in fScrollNext's direction and restarts at the short
        /// interval, so after the first 500 ms the window moves every 50 ms, until the arrow for
        /// that direction is disabled.
        /// </summary>
        private void ScrollTimer_Tick(object sender, EventArgs e) {
            fScrollTimer.Stop();
            if(fScrollNext) {
                NextTabs();
            } else {
                PrevTabs();
            }
            fScrollTimer.Interval = SCROLL_INTERVAL;
            if(fScrollNext ? fNextTabs.Enabled : fPrevTabs.Enabled) {
                fScrollTimer.Start();
            }
            Focus();
        }
        /// <summary>
        /// Before the menu opens, a pressed tab not yet selected becomes the only selection when
        /// SelectOnContextMenu is set.
        /// </summary>
        private void ContextMenu_Popup(object sender, EventArgs e) {
            if(fMouseDownTab != -1) {
                if(!Selection.Contains(fMouseDownTab)) {
                    if(fSelectOnContextMenu) {
                        SetSelection(fMouseDownTab, false);
                    }
                }
            }
        }
        /// <summary>
        /// Fires once per hover: over an arrow it scrolls one step and starts the repeat timer,
        /// which OnDragOver, OnDragLeave or OnDragDrop stop; over a tab it selects that tab; over
        /// nothing it does nothing.
        /// </summary>
        private void DragHover_Tick(object sender, EventArgs e) {
            fDragHover.Stop();
            if(fLastHotTab != -1) {
                switch(fLastHotTab) {
                    case NEXT_LAST_HOT:
                        NextTabs();
                        fScrollTimer.Interval = INITIAL_SCROLL_INTERVAL;
                        fScrollTimer.Start();
                        break;
                    case PREV_LAST_HOT:
                        PrevTabs();
                        fScrollTimer.Interval = INITIAL_SCROLL_INTERVAL;
                        fScrollTimer.Start();
                        break;
                    default:
                        SetSelection(fLastHotTab);
                        break;
                }
            }
        }
        private void PrevTabs_Enter(object sender, EventArgs e) {
            Focus();
        }
        private void NextTabs_Enter(object sender, EventArgs e) {
            Focus();
        }
        #endregion
        #region Static Methods
        /// <summary>
        /// Returns a shade of clr with the same hue and saturation: dark multiplies lightness by
        /// 0.75, light moves it halfway to white. Example: lightness 0.6 becomes 0.45 dark or 0.8
        /// light. Alpha is dropped, so the result is opaque.
        /// </summary>
        internal static Color GetBloomColor(Color clr, bool dark) {
            float r = (float) (clr.R / 255.0);
            float g = (float) (clr.G / 255.0);
            float b = (float) (clr.B / 255.0);
            float H, L, S;
            RGBtoHLS(r, g, b, out H, out L, out S);
            if(dark) {
                L *= (float) 0.75;
            } else {
                L += (1 - L) / 2;
            }
            HLStoRGB(H, L, S, out r, out g, out b);
            return Color.FromArgb((int) (r * 255), (int) (g * 255), (int) (b * 255));
        }
        #endregion
        #region HLS Color Converter
        /// <summary>Conversion of RGB to HLS</summary>
        private static void RGBtoHLS(float R, float G, float B, out float H, out float L, out float S) {
            // RGB to hue, lightness and saturation on channels in 0..1, with hue in degrees.
            // Lightness is the mean of the largest and smallest channel, and saturation stays zero
            // for black and white. Example: pure red gives L 0.5, S 1 / (2 - 1) = 1, H 0.
            double max = Math.Max(R, Math.Max(G, B));
            double min = Math.Min(R, Math.Min(G, B));
            double delta = max - min;
            L = (float) ((max + min) / 2.0);
            S = 0f;

            if(L > 0 && L < 1)	  // when Luminescence of a color is more than 0 AND less than 1
				S = (float) (delta / (L < 0.5 ? (2.0 * L) : (2.0 - 2.0 * L)));

            H = 0f;

            // The tie guards let only one term add: with R and G equal and largest, only the green
            // term applies, giving 2 + (B - R) / delta = 1, or 60 degrees. Hue comes out negative
            // when red is largest and blue exceeds green; HLStoRGB wraps it.
            if(delta > 0) {
                if(max == R && max != G) H += (float) ((G - B) / delta);
                if(max == G && max != B) H += (float) (2 + (B - R) / delta);
                if(max == B && max != R) H += (float) (4 + (R - G) / delta);
                H *= 60f;
            }
        }

        /// <summary>Conversion of HLS to RGB</summary>
        private static void HLStoRGB(float H, float L, float S, out float R, out float G, out float B) {
            while(H < 0) H += 360f;
            while(H > 360) H -= 360f;

            // Hue becomes three linear ramps, each clamped to 1: below 120 degrees red falls from
            // 2 to 0 while green rises from 0 to 2. Saturation maps a ramp of 0..1 onto 1-S..1+S,
            // and lightness scales toward black below 0.5 or toward white above. Example: grey
            // with S 0 gives factors of 1, so every channel equals L.
            double r, g, b;
            if(H < 120) {
                r = (120f - H) / 60.0;
                g = H / 60.0;
                b = 0;
            } else if(H < 240) {
                r = 0;
                g = (240f - H) / 60.0;
                b = (H - 120f) / 60.0;
            } else {
                r = (H - 240f) / 60.0;
                g = 0;
                b = (360f - H) / 60.0;
            }

            r = Math.Min(r, 1);
            g = Math.Min(g, 1);
            b = Math.Min(b, 1);

            // Example: red at H 0, S 1, L 0.5 has ramps 1, 0, 0, factors 2, 0, 0 and channels 1,
            // 0, 0.
            double mR = 2 * S * r + (1f - S);
            double mG = 2 * S * g + (1f - S);
            double mB = 2 * S * b + (1f - S);

            if(L < 0.5) {
                R = (float) (L * mR);
                G = (float) (L * mG);
                B = (float) (L * mB);
            } else {
                R = (float) ((1f - L) * mR + 2f * L - 1);
                G = (float) ((1f - L) * mG + 2f * L - 1);
                B = (float) ((1f - L) * mB + 2f * L - 1);
            }
        }
        #endregion

        /// <summary>
        /// Repacks shown tabs end to end from 0 using each tab's Length, leaving hidden tabs'
        /// positions as they were, then rebuilds paths and runs the size layout straight away
        /// instead of waiting for its timer.
        /// </summary>
        private void RefreshTimer_Tick(object sender, EventArgs e) {
            fRefreshTimer.Stop();
            int start = 0;
            int end;
            foreach(TabInformation ti in fTabs) {
                if(fShowInactiveTabs || ti.Active) {
                    end = ti.Length;
                    ti.Start = start;
                    ti.End = start + end;
                    start = ti.End;
                }
            }
            UpdateTabPaths();
            SizeTimer_Tick(this, new EventArgs());
        }
        /// <summary>
        /// Fits the scrolled window to the current size and places the arrow buttons. Room for the
        /// buttons is reserved only when the tabs overflow; the window is fitted forward from its
        /// start, and if it reaches the last tab with room to spare it is refitted backward to pull
        /// earlier tabs in. The arrows show while anything lies outside the window, and each is
        /// enabled only when there is more in its direction.
        /// </summary>
        private void SizeTimer_Tick(object sender, EventArgs e) {
            fSizeTimer.Stop();
            if(Count > 0) {
                int totalLength = Width;
                if(Dock == DockStyle.Right || Dock == DockStyle.Left) {
                    totalLength = Height;
                }
                // Example: a width of 300 with eight 60-px tabs ending at 480 overflows, so with
                // 16-px buttons 268 px remain for tabs.
                if(((TabInformation) fTabs[GetIndexFromVisible(Count - 1)]).End > totalLength) {
                    totalLength -= fNextTabs.Width + fPrevTabs.Width;
                }
                if(Count > 0 && fFirstVisible == -1) {
                    fFirstVisible = GetVisibleIndex(0);
                }
                int vlen = GetVisibleLength(out fLastVisible, fFirstVisible, totalLength, true);
                // When the window does not reach the last tab, totalLength becomes the fitted
                // length, so the overflow test below sees tabs left over.
                if(fLastVisible == GetIndexFromVisible(Count - 1) && vlen < totalLength) {
                    GetVisibleLength(out fFirstVisible, fLastVisible, totalLength, false);
                } else {
                    totalLength = vlen;
                }
                // The second condition catches a window scrolled past the first tab, whose End
                // then lies at or before Offset.
                if(((TabInformation) fTabs[GetIndexFromVisible(Count - 1)]).End > totalLength ||
                    ((TabInformation) fTabs[GetIndexFromVisible(0)]).End <= Offset) {
                    // The buttons sit at the far end of the strip, next after previous, centred
                    // across TabHeight and 1 px apart.
                    switch(Dock) {
                        case DockStyle.Left:
                            fNextTabs.Location = new Point(ClientRectangle.Right - (fNextTabs.Width + (TabHeight - fNextTabs.Width) / 2), Height - fNextTabs.Height);
                            fPrevTabs.Location = new Point(fNextTabs.Left, fNextTabs.Top - (fPrevTabs.Height + 1));
                            break;
                        case DockStyle.Right:
                            fNextTabs.Location = new Point((TabHeight - fNextTabs.Width) / 2, Height - fNextTabs.Height);
                            fPrevTabs.Location = new Point(fNextTabs.Left, fNextTabs.Top - (fPrevTabs.Height + 1));
                            break;
                        case DockStyle.Bottom:
                            fNextTabs.Location = new Point(Width - fNextTabs.Width, (TabHeight - fNextTabs.Height) / 2);
                            fPrevTabs.Location = new Point(fNextTabs.Left - (fPrevTabs.Width + 1), fNextTabs.Top);
                            break;
                        default:
                            fNextTabs.Location = new Point(Width - fNextTabs.Width, ClientRectangle.Bottom - (fNextTabs.Height + (TabHeight - fNextTabs.Height) / 2));
                            fPrevTabs.Location = new Point(fNextTabs.Left - (fPrevTabs.Width + 1), fNextTabs.Top);
                            break;
                    }
                    fNextTabs.Visible = true;
                    fPrevTabs.Visible = true;
                } else {
                    fNextTabs.Visible = false;
                    fPrevTabs.Visible = false;
                }
                if(fFirstVisible > GetIndexFromVisible(0)) {
                    fPrevTabs.Enabled = true;
                } else {
                    fPrevTabs.Enabled = false;
                }
                if(fLastVisible < GetIndexFromVisible(Count - 1)) {
                    fNextTabs.Enabled = true;
                } else {
                    fNextTabs.Enabled = false;
                }
                UpdateTabPaths();
            }
        }
    }
}
