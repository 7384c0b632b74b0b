/*
 * Draws a row of coloured tabs along the edge the control is docked to, keeping one TabInformation
 * record per tab in an ArrayList with its label, colour, a Start/End span along the strip and a
 * GraphicsPath outline. Adding or relabelling a tab measures its label to set the span, chained
 * from the previous tab's End, and rebuilds the outline. Size changes pick the contiguous range
 * fFirstVisible..fLastVisible that fits, show the scroll buttons when the last tab's End
 * overflows, and rebuild every outline. Painting and hit testing both shift the stored outlines
 * back by the first visible tab's Start, so what is drawn and what is clicked always agree. Mouse
 * and drag handlers track the hot tab, the pressed tab and a drag threshold box, while two timers
 * drive auto-repeat scrolling and select-on-hover during drag and drop.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;

namespace Garviria.Common.Controls
{
	/// <summary>
	/// This control is used to simulate a tabrow.
	/// </summary>
	public class Tabs : UserControl
	{
		// state information
		private ArrayList fTabs = new ArrayList();
		/// <summary>
		/// Set by OnDockChanged to suit the edge; UpdateTabPath uses it to decide whether to swap a
		/// tab's width and height, and PaintTab uses it to rotate the label.
		/// </summary>
		private TextDirection fTextDirection;
		private bool fBoldText = true;
		private bool fHighlight = true;
		private bool fOverlap = true;
		private bool fHot = true;
		private bool fSelectOnDragHover = true;
		/// <summary>
		/// Any value of zero or below means no limit, because SetTabLabel and PaintTab only
		/// truncate when it is greater than zero and shorter than the label.
		/// </summary>
		private int fMaxLabelLength = -1;
		private int fBorderThickness = 1;
		private int fTabHeight = 20;
		/// <summary>
		/// Inclusive range of tab indices that are painted and scrolled into place; both are -1
		/// only while there are no tabs, and Offset reads the Start of fFirstVisible.
		/// </summary>
		private int fFirstVisible = -1;
		private int fLastVisible = -1;
		private int fSelection = -1;
		/// <summary>
		/// Tab under the mouse, or under the pointer during a drag; it is painted with HotColor and
		/// is the tab DragHover_Tick selects.
		/// </summary>
		private int fLastHotTab = -1;
		/// <summary>
		/// Tab hit by the last mouse press; a click only selects when the release hits the same
		/// tab, and ContextMenu_Popup selects it.
		/// </summary>
		private int fMouseDownTab = -1;
		/// <summary>
		/// A value equal to Count puts the marker after the last tab; see the end of OnPaint.
		/// </summary>
		private	int fInsertionIndicator = -1;
		/// <summary>
		/// A box the size of SystemInformation.DragSize centred on the press point; leaving it
		/// while pressed raises DragStartDetected once, and Empty means no drag is pending.
		/// </summary>
		private Rectangle fDragRectangle = Rectangle.Empty;
		/// <summary>
		/// Direction that ScrollTimer_Tick repeats, set by whichever scroll button was pressed.
		/// </summary>
		private bool fScrollNext = true;

		private System.Windows.Forms.Button fPrevTabs;
		private System.Windows.Forms.Button fNextTabs;
		/// <summary>
		/// Auto-repeat while a scroll button is held; its Interval is exposed as ScrollWait.
		/// </summary>
		private System.Windows.Forms.Timer fScrollTimer;
		/// <summary>
		/// One-shot delay (set to one second in OnDragEnter) before the tab under a drag becomes
		/// the selection.
		/// </summary>
		private System.Windows.Forms.Timer fDragHover;
		private System.ComponentModel.IContainer components;

		// display defaults
		private Color fHighlightColor = Color.Orange;
		private Color fBlendColor = Color.White;
		private Color fOutlineColor = Color.DarkSlateGray;
		private Color fHotColor = Color.LightYellow;
		private Color fArrowColor = Color.FromKnownColor(KnownColor.ControlDark);
		/// <summary>
		/// TAB_CORNER is the radius of rounded corners, so each arc's box is twice that. Overlapped
		/// tabs slant TAB_OVERLAP - TAB_SMALLPAD = 15 pixels past each end of their span, and their
		/// flat edge is inset TAB_PAD + TAB_SMALLPAD = 15 from each end. TAB_MINSIZE is the
		/// smallest label width, and BEZIER_OFFSET is how far the curve control points sit from the
		/// ends.
		/// </summary>
		private const int TAB_CORNER = 6;
		private const int TAB_OVERLAP = 20;
		private const int TAB_PAD = 10;
		private const int TAB_SMALLPAD = 5;
		private const int TAB_MINSIZE = 10;
		private const int BEZIER_OFFSET = 20;

		/// <summary>
		/// Constructor for the Tabs control.
		/// </summary>
		public Tabs()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// All painting happens in OnPaint into a double buffer with no separate background
			// erase, and ResizeRedraw repaints the whole control on every resize because outline
			// positions depend on the client size.
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer |
				ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
			UpdateStyles();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The two timers were created into components, so disposing it releases them; the
			// scroll buttons belong to Controls instead.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.fPrevTabs = new System.Windows.Forms.Button();
			this.fNextTabs = new System.Windows.Forms.Button();
			this.fScrollTimer = new System.Windows.Forms.Timer(this.components);
			this.fDragHover = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// fPrevTabs
			// 
			this.fPrevTabs.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.fPrevTabs.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.fPrevTabs.ForeColor = System.Drawing.SystemColors.Control;
			this.fPrevTabs.Location = new System.Drawing.Point(188, 24);
			this.fPrevTabs.Name = "fPrevTabs";
			this.fPrevTabs.Size = new System.Drawing.Size(16, 16);
			this.fPrevTabs.TabIndex = 0;
			this.fPrevTabs.TabStop = false;
			this.fPrevTabs.Visible = false;
			this.fPrevTabs.Enter += new System.EventHandler(this.ScrollButton_EnterFocus);
			this.fPrevTabs.MouseUp += new System.Windows.Forms.MouseEventHandler(this.PrevTabs_MouseUp);
			this.fPrevTabs.Paint += new System.Windows.Forms.PaintEventHandler(this.PrevTabs_Paint);
			this.fPrevTabs.MouseDown += new System.Windows.Forms.MouseEventHandler(this.PrevTabs_MouseDown);
			// 
			// fNextTabs
			// 
			this.fNextTabs.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.fNextTabs.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.fNextTabs.ForeColor = System.Drawing.SystemColors.Control;
			this.fNextTabs.Location = new System.Drawing.Point(208, 24);
			this.fNextTabs.Name = "fNextTabs";
			this.fNextTabs.Size = new System.Drawing.Size(16, 16);
			this.fNextTabs.TabIndex = 1;
			this.fNextTabs.TabStop = false;
			this.fNextTabs.Visible = false;
			this.fNextTabs.Enter += new System.EventHandler(this.ScrollButton_EnterFocus);
			this.fNextTabs.MouseUp += new System.Windows.Forms.MouseEventHandler(this.NextTabs_MouseUp);
			this.fNextTabs.Paint += new System.Windows.Forms.PaintEventHandler(this.NextTabs_Paint);
			this.fNextTabs.MouseDown += new System.Windows.Forms.MouseEventHandler(this.NextTabs_MouseDown);
			// 
			// fScrollTimer
			// 
			this.fScrollTimer.Interval = 50;
			this.fScrollTimer.Tick += new System.EventHandler(this.ScrollTimer_Tick);
			// 
			// fDragHover
			// 
			this.fDragHover.Tick += new System.EventHandler(this.DragHover_Tick);
			// 
			// Tabs
			// 
			this.Controls.Add(this.fNextTabs);
			this.Controls.Add(this.fPrevTabs);
			this.Name = "Tabs";
			this.Size = new System.Drawing.Size(224, 40);
			this.ResumeLayout(false);
		}
		#endregion

		public override ContextMenu ContextMenu
		{
			get { return base.ContextMenu; }
			set 
			{
				// Every menu assigned here gets its Popup hooked so ContextMenu_Popup can select
				// the pressed tab first; assigning null hooks nothing.
				base.ContextMenu = value; 
				if (ContextMenu != null)
				{
					ContextMenu.Popup += new EventHandler(ContextMenu_Popup);
				}
			}
		}

		#region Properties

		/// <summary>
		/// Gets/sets the index of the selected tab. -1 indicates no selection.
		/// </summary>
		[Browsable(false)]
		public int Selection
		{
			get { return fSelection; }
			set 
			{
				// In-range values select, scroll into view, repaint and raise SelectionChanged,
				// but only when the value differs. Any other value, -1 included, clears the
				// selection. For example, with three tabs and tab 1 selected, setting 5 makes it
				// -1 and raises the event once; setting 5 again does nothing.
				if (value >= 0 && value < fTabs.Count)
				{
					if (fSelection != value)
					{
						fSelection = value;
						EnsureSelectionVisible();
						Invalidate();
						OnSelectionChanged(this, new EventArgs());
					}
				}
				else if (fSelection != -1)
				{
					fSelection = -1;
					Invalidate();
					OnSelectionChanged(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Gets/sets the index of the tab position to indicate an insertion.
		/// -1 indicates no insertion indicator.
		/// </summary>
		[Browsable(false)]
		public int InsertionIndicator
		{
			get { return fInsertionIndicator; }
			set 
			{ 
				// Repaints only on a real change, so callers may set this on every DragOver
				// without extra redraws.
				if (value != fInsertionIndicator)
				{
					fInsertionIndicator = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets the number of tabs added to the control.
		/// </summary>
		[Browsable(false)]
		public int Count
		{
			get { return fTabs.Count; }
		}

		/// <summary>
		/// Gets/sets the thickness in pixels of the tab outline. (Default = 1)
		/// </summary>
		[DefaultValue(1), Category("Appearance"), Description("Thickness of the tab outline.")]
		public int BorderThickness
		{
			get { return fBorderThickness; }
			set { fBorderThickness = value; Invalidate(); }
		}

		/// <summary>
		/// Gets/sets the direction the label on the tab should be drawn in.
		/// </summary>
		[Category("Appearance"), Description("Direction to draw the text.")]
		public TextDirection TextDirection
		{
			get { return fTextDirection; }
			// Orientation decides each outline's shape, so all paths are rebuilt; OnDockChanged
			// overwrites this value whenever Dock changes.
			set { fTextDirection = value; UpdateTabPaths(); }
		}

		/// <summary>
		/// Gets/sets if text on the active tab should be drawn bold. (Default = true)
		/// </summary>
		[DefaultValue(true), Category("Behavior"), Description("Whether or not to draw the tab label bold when it is the active tab.")]
		public bool BoldTextOnSelection
		{
			get { return fBoldText; }
			set { fBoldText = value; Invalidate(); }
		}

		/// <summary>
		/// Gets/sets if the active tab should be drawn with the HighlightColor as the background color. (Default = true)
		/// </summary>
		[DefaultValue(true), Category("Behavior"), Description("Whether or not to draw the tab with the highlight color when it is the active tab.")]
		public bool HighlightOnSelection
		{
			get { return fHighlight; }
			set { fHighlight = value; Invalidate(); }
		}

		/// <summary>
		/// Gets/sets if the hot tab should be drawn with the HotColor as the background color when the mouse is over it. (Default = true)
		/// </summary>
		[DefaultValue(true), Category("Behavior"), Description("Whether or not to highlight the tab on a mouse over.")]
		public bool HighlightHotTab
		{
			get { return fHot; }
			set { fHot = value; Invalidate(); }
		}

		/// <summary>
		/// Gets/sets if the tabs should overlap one another. (Default = true)
		/// </summary>
		[DefaultValue(true), Category("Behavior"), Description("Whether or not to draw the tabs overlapped.")]
		public bool OverlapTabs
		{
			get { return fOverlap; }
			// Rebuilds outlines only; each tab's span keeps the TAB_PAD it got, or lacked, when
			// SetTabLabel last ran for it.
			set { fOverlap = value; UpdateTabPaths(); }
		}

		/// <summary>
		/// Gets/sets the maximum number of characters to draw on a tab. Set to -1 to not limit the number of characters in the label. (Default = -1)
		/// </summary>
		[DefaultValue(-1), Category("Behavior"), Description("Maximum number of characters to display on a tab.")]
		public int MaxLabelLength
		{
			get { return fMaxLabelLength; }
			// As with OverlapTabs, spans are measured in SetTabLabel, so existing spans stay as
			// they are until a label is set again; only outlines are rebuilt here.
			set { fMaxLabelLength = value; UpdateTabPaths(); }
		}

		/// <summary>
		/// Gets/sets the time to wait in milliseconds before scrolling to the next tab. (Default = 50)
		/// </summary>
		[DefaultValue(50), Category("Behavior"), Description("Time in milliseconds to wait before scrolling another tab into view.")]
		public int ScrollWait
		{
			get { return fScrollTimer.Interval; }
			// The same interval also separates each auto-repeat scroll step after the first.
			set { fScrollTimer.Interval = value; }
		}

		/// <summary>
		/// Gets/sets whether or not tabs automatically become the active tab when
		/// you hover over them during drag/drop operations. (Default = true)
		/// </summary>
		[DefaultValue(true), Category("Behavior"), Description("Whether to activate a tab when you hover over it during a drag operation.")]
		public bool SelectOnDragHover
		{
			get { return fSelectOnDragHover; }
			// Read in OnDragEnter and OnDragOver, so a change takes effect on the next drag event.
			set { fSelectOnDragHover = value; }
		}

		/// <summary>
		/// Gets/sets the color to draw the active tab with when HighlightOnSelection is set to true. (Default = Orange)
		/// </summary>
		[DefaultValue("Orange"), Category("Appearance"), Description("Color to paint the tab when it is the active tab and HighlightOnSelection is set to true")]
		public Color HighlightColor
		{
			get { return fHighlightColor; }
			set { fHighlightColor = value; Invalidate(); }
		}

		/// <summary>
		/// Gets/sets the color to use when blending tabs. (Default = White)
		/// </summary>
		[DefaultValue("White"), Category("Appearance"), Description("Color to use for gradient blending.")]
		public Color BlendColor
		{
			get { return fBlendColor; }
			set { fBlendColor = value; Invalidate(); }
		}

		/// <summary>
		/// Gets/sets the color to use for the outline of tabs. (Default = DarkSlateGray)
		/// </summary>
		[DefaultValue("DarkSlateGray"), Category("Appearance"), Description("Color to draw the tab outlines.")]
		public Color OutlineColor
		{
			get { return fOutlineColor; }
			set { fOutlineColor = value; Invalidate(); }
		}

		/// <summary>
		/// Gets/sets the color to draw when on a hover tab when HighlightHotTab is set to true. (Default = LightYellow)
		/// </summary>
		[DefaultValue("LightYellow"), Category("Appearance"), Description("Color to paint the tab on mouse over when HighlightHotTab is set to true.")]
		public Color HotColor
		{
			get { return fHotColor; }
			set { fHotColor = value; Invalidate(); }
		}

		/// <summary>
		/// Gets/sets the colors to paint the arrows when the mouse passes over the buttons. (Default = ControlDark)
		/// </summary>
		[DefaultValue("ControlDark"), Category("Appearance"), Description("Color to paint the arrow buttons on mouse over.")]
		public Color ArrowColor
		{
			get { return fArrowColor; }
			set { fArrowColor = value; Invalidate(); }
		}

		/// <summary>
		/// Gets/sets the height of the tabs (Default = 20)
		/// </summary>
		[DefaultValue(20), Category("Appearance"), Description("Height of the tabs.")]
		public int TabHeight
		{
			get { return fTabHeight; }
			// Depth of the strip across the docked edge; every outline is rebuilt from it.
			set { fTabHeight = value; UpdateTabPaths(); }
		}

		private int Offset
		{
			get
			{
				// Scroll amount: stored spans start at 0, and subtracting the first visible tab's
				// Start lines it up with the strip's start. With spans 0-60, 60-110 and 110-170
				// and fFirstVisible 1, Offset is 60 and tab 1 begins at 0.
				if (fTabs.Count > 0) { return ((TabInformation)fTabs[fFirstVisible]).Start; }
				return 0;
			}
		}

		#endregion

		#region Events

		event EventHandler fTabControl_SelectionChanged;
		public event EventHandler SelectionChanged
		{
			add { fTabControl_SelectionChanged += value; }
			remove { fTabControl_SelectionChanged -= value; }
		}
		/// <summary>
		/// Raises SelectionChanged with the given control as sender; only the Selection setter
		/// calls it.
		/// </summary>
		protected void OnSelectionChanged (Tabs tabControl, EventArgs e)
		{
			if (fTabControl_SelectionChanged != null)
			{
				fTabControl_SelectionChanged (tabControl, e);
			}
		}

		event TabEventHandler fTabs_DragStartDetected;
		/// <summary>
		/// Raised from OnMouseMove with the pressed tab's index; the control itself never calls
		/// DoDragDrop, so the handler decides what is dragged.
		/// </summary>
		public event TabEventHandler DragStartDetected
		{
			add { fTabs_DragStartDetected += value; }
			remove { fTabs_DragStartDetected -= value; }
		}
		protected void OnDragStartDetected (Tabs tabControl, TabEventArgs e)
		{
			if (fTabs_DragStartDetected != null)
			{
				fTabs_DragStartDetected (tabControl, e);
			}
		}

		#endregion

		#region Support Methods

		/// <summary>
		/// Adds a tab to the end of the list of tabs.
		/// </summary>
		/// <param name="label">Text for the tab label.</param>
		/// <param name="color">The color to draw the tab.</param>
		/// <returns>The index of the new tab.</returns>
		public int AddTab (string label, Color color)
		{
			// SetTabLabel measures the label and chains this tab's Start from the previous tab's
			// End, so the tab must be in the list first.
			TabInformation tab = new TabInformation();
			tab.Color = color;
			fTabs.Add(tab);
			SetTabLabel(fTabs.Count -1, label);
			// Provisional; the UpdateVisibleTabs call below recomputes the visible range and scroll
			// buttons.
			fLastVisible = fTabs.Count - 1;
			// The first tab starts the visible range and is selected through the setter, which
			// raises SelectionChanged. Its outline was built before fFirstVisible was set, but
			// UpdateVisibleTabs ends in UpdateTabPaths, which rebuilds it.
			if (fTabs.Count == 1)
			{
				fFirstVisible = 0;
				Selection = 0;
			}
			UpdateVisibleTabs();
			return fTabs.Count-1; 
		}

		/// <summary>
		/// Removes the tab from the control.
		/// </summary>
		public void RemoveTab (int index)
		{
			if (index >= 0 && index < fTabs.Count)
			{
				// Indices are clamped to the new last tab and become -1 once the list is empty.
				// Later tabs are chained on from the removed position, and the selection is adjusted
				// through the field, so no SelectionChanged is raised.
				fTabs.RemoveAt(index);
				ChainTabSpans(index);
				if (fSelection > index) { fSelection--; }
				if (fFirstVisible >= fTabs.Count) { fFirstVisible = fTabs.Count - 1; }
				if (fLastVisible >= fTabs.Count) { fLastVisible = fTabs.Count - 1; }
				if (fSelection >= fTabs.Count) { fSelection = fTabs.Count - 1; }
				UpdateVisibleTabs();
				UpdateTabPaths();
			}
		}

		/// <summary>
		/// Gets the color of the tab at the specific index.
		/// </summary>
		public Color GetTabColor (int index)
		{
			if (index >= 0 && index < Count)
			{
				// Out-of-range indices give Color.Empty rather than throwing.
				return ((TabInformation)fTabs[index]).Color;
			}
			return Color.Empty;
		}

		/// <summary>
		/// Sets the color of the tab at the specific index.
		/// </summary>
		public void SetTabColor (int index, Color color)
		{
			if (index >= 0 && index < Count)
			{
				((TabInformation)fTabs[index]).Color = color;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets the label of the tab at the specified index.
		/// </summary>
		public string GetTabLabel (int index)
		{
			if (index >= 0 && index < Count)
			{
				// Out-of-range indices give an empty string rather than throwing.
				return ((TabInformation)fTabs[index]).Label;
			}
			return "";
		}

		/// <summary>
		/// Sets the label of the tab at the specified index.
		/// </summary>
		public void SetTabLabel (int index, string label)
		{
			if (index >= 0 && index < Count)
			{
				TabInformation tab = fTabs[index] as TabInformation;
				// The full label is stored and PaintTab truncates it again at draw time, so later
				// MaxLabelLength changes apply to the text without losing characters.
				tab.Label = label;

				string newLabel = label;
				if (MaxLabelLength > 0 && MaxLabelLength < label.Length)
				{
					newLabel = label.Substring(0,MaxLabelLength) + "...";
				}

				// Measured in bold so the span also fits the wider text drawn when this tab is
				// selected and BoldTextOnSelection is on.
				SizeF size;
				using (Font font = new Font (Font.FontFamily, Font.Size, Font.Style | FontStyle.Bold))
				using (Graphics graphics = CreateGraphics())
				{
					size = graphics.MeasureString(newLabel, font);
				}

				// update the size of the tab
				int width = Math.Max(TAB_MINSIZE,(int)size.Width);
				// Example: a measured width of 43.7 becomes 43; with overlap it becomes 53, and
				// after a previous End of 60 this tab spans 60-113. Later tabs are then chained
				// on from its End.
				if (OverlapTabs) { width += TAB_PAD; }

				if (index == 0)
				{
					tab.Start = 0; 
					tab.End = width;
				}
				else
				{
					tab.Start = ((TabInformation)fTabs[index-1]).End;
					tab.End = tab.Start + width;
				}
				ChainTabSpans(index + 1);
				UpdateTabPath(index);
				if (fFirstVisible >= 0) { UpdateVisibleTabs(); }
			}
		}

		/// <summary>
		/// Gets the rectangle for the tab at the index.
		/// </summary>
		public Rectangle GetTabRectangle(int index)
		{
			Rectangle rect = Rectangle.Empty;
			if (index >= 0 && index < Count)
			{
				TabInformation tab = fTabs[index] as TabInformation;
				// The strip lies along the side facing away from the docked edge: for Dock Left it
				// sits at the right-hand side, for Dock Bottom at the top. The span runs along the
				// strip and is shifted by Offset. Out-of-range indices return Rectangle.Empty.
				if (Dock == DockStyle.Right || Dock == DockStyle.Left)
				{
					rect.Y = tab.Start;
					rect.Height = tab.End - tab.Start;
					rect.Width = TabHeight;
					if (Dock == DockStyle.Right) { rect.X = 0; }
					else { rect.X = ClientRectangle.Right - TabHeight; }
					rect.Offset(0, -Offset);
				}
				else
				{
					rect.X = tab.Start; 
					rect.Width = tab.End - tab.Start;
					rect.Height = TabHeight;
					if (Dock == DockStyle.Bottom) { rect.Y = 0; }
					else { rect.Y = ClientRectangle.Bottom - TabHeight; }
					rect.Offset(-Offset, 0);
				}
			}
			return rect;
		}

		/// <summary>
		/// Clears the tabs from the control.
		/// </summary>
		public void Clear()
		{
			// Clears state through the fields, so no SelectionChanged is raised, and UpdateVisibleTabs
			// does nothing with zero tabs.
			fTabs.Clear();
			fFirstVisible = -1;
			fLastVisible = -1;
			fSelection = -1;
			Invalidate();
		}

		/// <summary>
		/// Determines if the tab control was hit, and what tab (overlap = tl overlap of tab)
		/// </summary>
		public int HitTestInsert (int x, int y, int insertOverlap)
		{
			Point point = new Point(x,y);
			// Each tab's rectangle gets a strip insertOverlap pixels deep at both ends: the
			// leading one means insert before i, the trailing one after it. With a tab covering x
			// 40-90 and insertOverlap 10, x 45 returns i, x 85 returns i+1, and x 60 keeps
			// searching. The result suits InsertionIndicator, and -1 means no end strip was hit.
			for (int i = 0; i < fTabs.Count; i++)
			{
				Rectangle rect = GetTabRectangle(i), leadingRect = rect, trailingRect = rect;
				if (Dock == DockStyle.Left || Dock == DockStyle.Right)
				{
					leadingRect.Height = insertOverlap;
					trailingRect.Height = insertOverlap;
					trailingRect.Y = rect.Bottom - insertOverlap;
				}
				else
				{
					leadingRect.Width = insertOverlap;
					trailingRect.Width = insertOverlap;
					trailingRect.X = rect.Right - insertOverlap;
				}

				if (leadingRect.Contains(point)) { return i; }
				if (trailingRect.Contains(point)) { return i + 1; }
			}
			return -1;
		}

		/// <summary>
		/// Determines if the tab control was hit, and what tab
		/// </summary>
		public int HitTest (int x, int y)
		{
			Point point = new Point(x,y);
			using (Graphics g = CreateGraphics())
			{
				// Tests the real curved, overlapping outlines. The selected tab, which is painted
				// last, is tried first; then each side is tried nearest-first, matching OnPaint's
				// stacking, so where outlines overlap the tab drawn on top wins. With no selection the
				// second loop tries every tab from index 0 upward.
				if (Selection != -1)
				{
					using (GraphicsPath path = OffsetPath(((TabInformation)fTabs[Selection]).Path))
					{
						if (path.IsVisible(point, g)) { return Selection; }
					}
				}
				for (int i = Selection+1; i < fTabs.Count; i++)
				{
					using (GraphicsPath path = OffsetPath(((TabInformation)fTabs[i]).Path))
					{
						if (path.IsVisible(point, g)) { return i; }
					}
				}
				for (int i = Selection-1; i >= 0; i--)
				{
					using (GraphicsPath path = OffsetPath(((TabInformation)fTabs[i]).Path))
					{
						if (path.IsVisible(point, g)) { return i; }
					}
				}
			}
			return -1;
		}

		#endregion

		#region Event Overrides

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);
			// The strip never keeps keyboard focus; it passes focus to its parent.
			Parent.Focus();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);
			Size sz = SystemInformation.DragSize;
			// Any button records the pressed tab; only a press on a tab arms the drag box. With a
			// 4x4 DragSize, a press at (50,10) gives the box (48,8,4,4), whose Contains covers x
			// 48-51, so moving to x 53 starts a drag.
			fMouseDownTab = HitTest(e.X, e.Y);
			if (fMouseDownTab != -1)
			{
				fDragRectangle = new Rectangle(e.X - (sz.Width / 2), e.Y - (sz.Height / 2), sz.Width, sz.Height);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
			int hit = HitTest(e.X, e.Y);
			// Only a left-button release over the tab that was pressed selects it, so pressing one
			// tab and releasing on another selects nothing. Drag state is always cleared.
			if (e.Button == MouseButtons.Left && hit != -1 && hit == fMouseDownTab)
			{
				Selection = hit;
			}
			fDragRectangle = Rectangle.Empty;
			fMouseDownTab = -1;
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave (e);
			// Leaving the control cancels a pending drag and clears the hot tab, repainting only
			// if one was shown.
			fDragRectangle = Rectangle.Empty;
			fMouseDownTab = -1;
			if (fLastHotTab != -1)
			{
				fLastHotTab = -1;
				Invalidate();
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			int hit = HitTest(e.X, e.Y);
			Point pt = new Point(e.X, e.Y);
			// Raises the event once per press: clearing the box stops further moves from raising
			// it again until the next press on a tab.
			if (!fDragRectangle.IsEmpty && !fDragRectangle.Contains(pt))
			{
				OnDragStartDetected(this, new TabEventArgs(fMouseDownTab));
				fDragRectangle = Rectangle.Empty;
			}
			// fLastHotTab is tracked even when HighlightHotTab is off, because drag hover and
			// painting both read it; only the repaint depends on the setting.
			if (hit != -1)
			{
				if (hit != fLastHotTab)
				{
					fLastHotTab = hit;
					if (HighlightHotTab) { Invalidate(); }
				}
			}
			else if (fLastHotTab != -1)
			{
				fLastHotTab = -1;
				if (HighlightHotTab) { Invalidate(); }
			}
		}

		protected override void OnDragEnter(DragEventArgs drgevent)
		{
			base.OnDragEnter(drgevent);
			if (SelectOnDragHover)
			{
				// Drag coordinates arrive in screen space, so they are converted to client space
				// before hit testing.
				Point clientPoint = PointToClient(new Point(drgevent.X, drgevent.Y));
				fLastHotTab = HitTest(clientPoint.X, clientPoint.Y);
				fDragHover.Interval = 1000;
				fDragHover.Start();
			}

		}

		protected override void OnDragOver(DragEventArgs drgevent)
		{
			base.OnDragOver (drgevent);
			if (SelectOnDragHover)
			{
				Point clientPoint = PointToClient(new Point(drgevent.X, drgevent.Y));
				int tab = HitTest(clientPoint.X, clientPoint.Y);

				// The timer restarts only when the pointer moves to a different tab or into a gap,
				// so a tab is selected only after the pointer has stayed on it for the full
				// interval.
				if (tab != fLastHotTab)
				{
					fLastHotTab = tab;
					fDragHover.Stop();
					fDragHover.Start();
				}
			}
		}

		protected override void OnDragLeave(EventArgs e)
		{
			base.OnDragLeave (e);
			// Stopping the timer here and on drop keeps a pending hover from changing the
			// selection after the drag has ended.
			fDragHover.Stop();
			fLastHotTab = -1;
		}

		protected override void OnDragDrop(DragEventArgs drgevent)
		{
			base.OnDragDrop (drgevent);
			fDragHover.Stop();
			fLastHotTab = -1;
		}
		
		protected override void OnPaint(PaintEventArgs e)
		{
			// Paint order sets the overlap stacking. The first loop paints from the last visible
			// tab down to the selection, and the second from the first visible tab up to it, so
			// tabs nearer the selection lie on top. With tabs 0-5 visible and tab 2 selected, the
			// order is 5, 4, 3, 2, then 0, 1, 2, and the final pass puts 2 on top. With no
			// selection only the first loop runs, from last to first.
			base.OnPaint (e);
			// draw the priors tabs as long we aren't drawing the selection
			for (int i = fLastVisible; i >= Math.Max(fFirstVisible, Math.Max(Selection, 0)); i--)
			{
				PaintTab(i, e.Graphics);
			}
			// draw the next ones, as long as we aren't drawing the selection
			for (int i = fFirstVisible; i <= Math.Min(fLastVisible, Math.Min(Selection, fTabs.Count - 1)) && i >= 0; i++)
			{
				PaintTab(i, e.Graphics);
			}
			// The edge line is drawn after the other tabs but before the selected one, so only the
			// selected tab is painted over it.
			SolidBrush brush = new SolidBrush(OutlineColor);
			switch (Dock)
			{
				case DockStyle.Bottom: e.Graphics.FillRectangle(brush,0,0,ClientRectangle.Right,BorderThickness); break;
				case DockStyle.Left: e.Graphics.FillRectangle(brush, ClientRectangle.Right - 1,0,BorderThickness,ClientRectangle.Bottom); break;
				case DockStyle.Right: e.Graphics.FillRectangle(brush,0,0,BorderThickness,ClientRectangle.Bottom); break;
				default: e.Graphics.FillRectangle(brush,0,ClientRectangle.Bottom - 1,ClientRectangle.Right,BorderThickness); break;
			}
			brush.Dispose();
			// Skipped when the selection is scrolled out of view.
			if (Selection != -1 && Selection >= fFirstVisible && Selection <= fLastVisible)
			{
				PaintTab(Selection, e.Graphics);
			}
			if (fInsertionIndicator != -1)
			{
				int len = 3;
				Rectangle dragRect;
				// A value equal to Count has no tab of its own, so the last tab's rectangle is
				// moved by its own length to its trailing end.
				if (fInsertionIndicator < fTabs.Count)
				{
					dragRect = GetTabRectangle(fInsertionIndicator);
				}
				else
				{
					dragRect = GetTabRectangle(fInsertionIndicator-1);
					if (Dock == DockStyle.Left || Dock == DockStyle.Right) { dragRect.Offset(0, dragRect.Height); }
					else { dragRect.Offset(dragRect.Width, 0); }
				}
				Rectangle shadowRect;
				// Two 2-pixel bars straddle the boundary: for a horizontal strip with the boundary
				// at x 100, len 3 gives dragRect at 101-102 and shadowRect at 96-97, both in
				// orange whatever HighlightColor is.
				if (Dock == DockStyle.Left || Dock == DockStyle.Right)
				{
					dragRect.Height = len - 1; 
					dragRect.Y += 1;
					shadowRect = dragRect;
					shadowRect.Y -= (len + 2);
				}
				else
				{
					dragRect.Width = len - 1; 
					dragRect.X += 1;
					shadowRect = dragRect;
					shadowRect.X -= (len + 2);
				}
				e.Graphics.FillRectangle(Brushes.Orange, shadowRect);
				e.Graphics.FillRectangle(Brushes.Orange, dragRect);
			}
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged (e);
			// Fore colour also matches the background, so nothing the buttons draw in it stands
			// out; the arrows come from the Paint handlers.
			fNextTabs.BackColor = BackColor;
			fPrevTabs.BackColor = BackColor;
			fNextTabs.ForeColor = BackColor;
			fPrevTabs.ForeColor = BackColor;
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			UpdateVisibleTabs();
		}

		/// <summary>
		/// Picks the visible range and the scroll buttons for the current size and tab spans.
		/// </summary>
		private void UpdateVisibleTabs()
		{
			if (fTabs.Count > 0)
			{
				// Available length along the strip: Height when docked at a side. With overlap,
				// the last tab's slant reaches past its End, so TAB_OVERLAP is reserved.
				int width = Width;
				if (Dock == DockStyle.Right || Dock == DockStyle.Left) { width = Height; }
				if (OverlapTabs) { width -= TAB_OVERLAP; }

				// Example: Width 224 with overlap leaves 204. If the last End is 250, both buttons
				// are shown at the far end of the strip, centred across TabHeight, and 32 more
				// pixels are taken for them, leaving 172.
				if (((TabInformation)fTabs[fTabs.Count - 1]).End > width)
				{
					switch (Dock)
					{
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
					width -= fNextTabs.Width + fPrevTabs.Width;
				}
				else
				{
					fNextTabs.Visible = false;
					fPrevTabs.Visible = false;
				}
				// Fills forward from the current first tab. If that reaches the last tab with room
				// to spare, the first tab is pulled back so the row ends exactly at the last tab
				// and no space is left after it.
				int len = GetVisibleLength(out fLastVisible, fFirstVisible, width, true);
				if (fLastVisible == fTabs.Count - 1 && len < width)
				{
					len = GetVisibleLength(out fFirstVisible, fLastVisible, width, false);
				}
				// disable the buttons
				if (fFirstVisible <= 0) { fPrevTabs.Enabled = false; }
				else { fPrevTabs.Enabled = true; }
				// Each button is enabled only when there are tabs beyond that end of the visible
				// range.
				if (fLastVisible >= fTabs.Count - 1) { fNextTabs.Enabled = false; }
				else { fNextTabs.Enabled = true; }
				UpdateTabPaths();
			}
		}

		protected override void OnDockChanged(EventArgs e)
		{
			// Each edge gets a default text direction, overwriting any value set earlier.
			switch (Dock)
			{
				case DockStyle.Right: TextDirection = TextDirection.TopToBottom; break;
				case DockStyle.Left: TextDirection = TextDirection.BottomToTop; break;
				default: TextDirection = TextDirection.LeftToRight; break;
			}
			UpdateTabPaths();
			base.OnDockChanged(e);
		}
		#endregion

		#region Helper Methods

		/// <summary>
		/// Offsets the tab to where it should be drawn on the control.
		/// </summary>
		private GraphicsPath OffsetPath(GraphicsPath oldPath)
		{
			// The stored outline is cloned so it stays in unscrolled coordinates; with Offset 60,
			// a tab spanning 60-110 is moved to 0-50 along the strip axis.
			GraphicsPath newPath = (GraphicsPath)oldPath.Clone();
			Matrix matrix = new Matrix();
			if (Dock == DockStyle.Right || Dock == DockStyle.Left)
			{
				matrix.Translate(0, -Offset);
			}
			else
			{
				matrix.Translate(-Offset, 0);
			}
			newPath.Transform(matrix);
			matrix.Dispose();
			return newPath;
		}

		/// <summary>
		/// Paints a tab on the Graphics paint area.
		/// </summary>
		private void PaintTab(int index, Graphics graphics)
		{
			TabInformation tab = (TabInformation)fTabs[index];
			// Tabs whose outline is null are skipped entirely, label included.
			if (tab.Path != null)
			{
				GraphicsPath path = OffsetPath(tab.Path);
				RectangleF rect = path.GetBounds();
				// draw tab background
				Point start, end;
				PointF offset = new PointF(1,1);
				// The gradient runs across the strip, from the edge the tab hangs from toward its
				// tip; for the default dock it goes from the bottom of the bounds to the top.
				switch (Dock)
				{
					case DockStyle.Bottom:
						start = new Point (tab.Start, (int)rect.Top);
						end = new Point (tab.Start, (int)rect.Bottom);
						break;
					case DockStyle.Left:
						start = new Point ((int)rect.Right, tab.End);
						end = new Point ((int)rect.Left, tab.End);
						break;
					case DockStyle.Right:
						start = new Point ((int)rect.Left, tab.End);
						end = new Point ((int)rect.Right, tab.End);
						offset.X = -1;
						break;
					default:
						start = new Point (tab.Start, (int)rect.Bottom);
						end = new Point (tab.Start, (int)rect.Top);
						break;
				}
				// draw the background of the tab.
				Pen outlinePen = new Pen(OutlineColor);
				Pen blendPen = new Pen (BlendColor);
				Color color = tab.Color;
				// Hover colour wins over the selection highlight; otherwise the tab's own colour
				// is used.
				if (HighlightHotTab && fLastHotTab != -1 && index == fLastHotTab)
				{
					color = HotColor;
				}
				else if (index == Selection && HighlightOnSelection)
				{
					color = HighlightColor;
				}
				LinearGradientBrush brush = new LinearGradientBrush(start, end, color, BlendColor);
				// The factors set how far each position has moved from the tab colour toward
				// BlendColor: 30% at the base, 60% at 35%, 70% at 75%, and pure BlendColor at the
				// tip.
				Blend blend = new Blend(4);
				blend.Factors = new float[] { 0.3f, 0.6f, 0.7f, 1.0f };
				blend.Positions = new float[] { 0f, 0.35f, 0.75f, 1.0f };
				brush.Blend = blend;
				// Saving the state keeps the antialiasing and clip from carrying over to the next
				// tab or the label.
				GraphicsState graphicsState = graphics.Save();
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				graphics.FillPath(brush, path);
				// While clipped to the outline, the BlendColor strokes show only their inner half;
				// after ResetClip the OutlineColor stroke draws the full border on top.
				graphics.SetClip(path);
				graphics.TranslateTransform(offset.X, offset.Y);
				graphics.DrawPath(blendPen, path);
				graphics.TranslateTransform(-2 * offset.X, 0);
				graphics.DrawPath(blendPen, path);
				graphics.ResetClip();
				graphics.TranslateTransform(offset.X, -offset.Y);
				graphics.DrawPath(outlinePen, path);
				graphics.Restore(graphicsState);
				outlinePen.Dispose();
				blendPen.Dispose();
				brush.Dispose();
				
				// The first visible tab's outline has no leading slant, so its bounds start where
				// the others' do not; widening the text area back by TAB_OVERLAP moves its label
				// centre back toward where the other tabs' labels sit.
				if (OverlapTabs && index == fFirstVisible)
				{
					if (Dock == DockStyle.Right || Dock == DockStyle.Left)
					{
						rect.Y -= TAB_OVERLAP;
						rect.Height += TAB_OVERLAP;
					}
					else
					{
						rect.X -= TAB_OVERLAP;
						rect.Width += TAB_OVERLAP;
					}
				}
				StringFormat format = new StringFormat();
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Center;

				graphicsState = graphics.Save();
				// For rotated text the transform moves the origin to a corner of the bounds and
				// turns it. The rectangle is then re-expressed in the rotated frame with width and
				// height swapped, so centred text still lands inside the tab.
				Matrix matrix = new Matrix();
				if (TextDirection == TextDirection.TopToBottom)
				{
					matrix.Translate(rect.X, rect.Y);
					matrix.Rotate(90);
					rect = new RectangleF(0, -rect.Width, rect.Height, rect.Width);
				}
				else if (TextDirection == TextDirection.BottomToTop)
				{
					matrix.Translate(rect.X, rect.Y + rect.Height);
					matrix.Rotate(-90);
					rect = new RectangleF(0, 0, rect.Height, rect.Width);
				}
				graphics.MultiplyTransform(matrix);
				matrix.Dispose();
				Font font = Font;
				// Bold is used only for the selected tab, which is why SetTabLabel measures in
				// bold. The label is truncated here by the same rule as SetTabLabel.
				if (BoldTextOnSelection && index == Selection)
				{
					font = new Font (font.FontFamily, font.Size, font.Style | FontStyle.Bold);
				}
				string label = tab.Label;
				if (MaxLabelLength > 0 && MaxLabelLength < label.Length)
				{
					label = label.Substring(0,MaxLabelLength) + "...";
				}
				using (SolidBrush textBrush = new SolidBrush(ForeColor))
				{
					graphics.DrawString(label, font, textBrush, rect, format);
				}
				graphics.Restore(graphicsState);
				if (BoldTextOnSelection && index == Selection) { font.Dispose(); }
				path.Dispose();
				format.Dispose();
			}
		}

		/// <summary>
		/// Updates the path information for all the tab pages.
		/// </summary>
		private void UpdateTabPaths()
		{
			// Runs in ascending order, which UpdateTabPath relies on when a tab's position is
			// taken from the previous tab's outline.
			for (int i = 0; i < fTabs.Count; i++) { UpdateTabPath(i); }
			Invalidate();
		}

		/// <summary>
		/// Chains the spans of the tabs from the given index on, keeping each tab's length.
		/// </summary>
		private void ChainTabSpans(int from)
		{
			for (int i = Math.Max(from, 0); i < fTabs.Count; i++)
			{
				TabInformation info = (TabInformation)fTabs[i];
				int length = info.End - info.Start;
				info.Start = (i == 0) ? 0 : ((TabInformation)fTabs[i-1]).End;
				info.End = info.Start + length;
			}
		}

		/// <summary>
		/// Updated the path information for the specific tab page (if it exists!).
		/// </summary>
		/// <param name="index"></param>
		private void UpdateTabPath(int index)
		{
			// Builds the outline in unscrolled strip coordinates; OffsetPath applies the scroll at
			// paint and hit-test time.
			if (index < 0 || index >= fTabs.Count) { return; }
			TabInformation tab = (TabInformation)fTabs[index];
			Rectangle rect;
			switch (Dock)
			{
				case DockStyle.Right: rect = new Rectangle(0, tab.Start, TabHeight, tab.End - tab.Start); break;
				case DockStyle.Left: rect = new Rectangle(ClientRectangle.Width - TabHeight, tab.Start, TabHeight, tab.End - tab.Start); break;
				case DockStyle.Bottom: rect = new Rectangle(tab.Start, 0, tab.End - tab.Start, TabHeight); break;
				default: rect = new Rectangle(tab.Start, ClientRectangle.Height - TabHeight, tab.End - tab.Start, TabHeight); break;
			}
			// When the text direction does not match the edge, the rectangle's width and height
			// are swapped. A tab after the first is then placed one pixel past the previous
			// outline's bounds (the bottom of those bounds for side docking), so that outline must
			// already be current.
			if ((Dock == DockStyle.Top || Dock == DockStyle.None || Dock == DockStyle.Fill) && TextDirection != TextDirection.Horizontal)
			{
				if (index > 0)
				{
					RectangleF pathRect = ((TabInformation)fTabs[index-1]).Path.GetBounds();
					rect = new Rectangle((int)(pathRect.Right) + 1, rect.Bottom - rect.Width, rect.Height, rect.Width);
				}
				else
				{
					rect = new Rectangle (rect.X, rect.Bottom - rect.Width, rect.Height, rect.Width);
				}
			}
			else if (Dock == DockStyle.Bottom && TextDirection != TextDirection.Horizontal)
			{
				if (index > 0)
				{
					RectangleF pathRect = ((TabInformation)fTabs[index-1]).Path.GetBounds();
					rect = new Rectangle((int)(pathRect.Right) + 1, rect.Y, rect.Height, rect.Width);
				}
				else
				{
					rect = new Rectangle (rect.X, rect.Y, rect.Height, rect.Width);
				}
			}
			else if (Dock == DockStyle.Right && TextDirection == TextDirection.Horizontal)
			{
				if (index > 0)
				{
					rect = new Rectangle (rect.X, (int)(((TabInformation)fTabs[index-1]).Path.GetBounds().Bottom) + 1, rect.Height, rect.Width);
				}
				else
				{
					rect = new Rectangle (rect.X, rect.Y, rect.Height, rect.Width);
				}
			}
			else if (Dock == DockStyle.Left && TextDirection == TextDirection.Horizontal)
			{
				if (index > 0)
				{
					rect = new Rectangle(rect.Right - rect.Height,(int)(((TabInformation)fTabs[index-1]).Path.GetBounds().Bottom) + 1, rect.Height, rect.Width);
				}
				else
				{
					rect = new Rectangle (rect.Right - rect.Height, rect.Y, rect.Height, rect.Width);
				}
			}
			// Reuses the stored path object, clearing its old figure before the new one is added.
			tab.Path.Reset();
			switch (Dock)
			{
				case DockStyle.Bottom:
					// Without overlap the outline is a rectangle rounded at its two free corners.
					// CloseFigure later runs the last side along the edge the tab hangs from.
					if (!OverlapTabs)
					{
						tab.Path.AddLine(rect.Right - 1, rect.Top - 2, rect.Right - 1, rect.Bottom - TAB_CORNER - 1);
						tab.Path.AddArc(rect.Right - TAB_CORNER*2 - 1, rect.Bottom - TAB_CORNER*2 - 1, TAB_CORNER*2, TAB_CORNER*2, 0, 90);
						tab.Path.AddLine(rect.Right - TAB_CORNER - 1, rect.Bottom - 1, rect.Left + TAB_CORNER, rect.Bottom - 1);
						tab.Path.AddArc(rect.Left, rect.Bottom - TAB_CORNER*2 - 1, TAB_CORNER*2, TAB_CORNER*2, 90, 90);
						tab.Path.AddLine(rect.Left, rect.Bottom - TAB_CORNER - 1, rect.Left, rect.Top - 2);
					}
					else
					{
						// draw outside edge
						tab.Path.AddLine(rect.Right + TAB_OVERLAP - TAB_SMALLPAD, rect.Top - 2, rect.Right + TAB_OVERLAP - TAB_SMALLPAD, rect.Top - 1);
						// The trailing side curves out to 15 pixels beyond rect.Right at the
						// attached edge and meets the flat far edge 15 pixels inside it. A tab
						// after the first visible one gets the mirrored curve at its leading end;
						// the first visible tab gets a rounded corner instead, so nothing sticks
						// out before the strip starts.
						tab.Path.AddBezier(rect.Right + TAB_OVERLAP - TAB_SMALLPAD, rect.Top - 1, rect.Right + TAB_OVERLAP - TAB_SMALLPAD - BEZIER_OFFSET, rect.Top - 1, rect.Right - TAB_PAD - TAB_SMALLPAD + BEZIER_OFFSET, rect.Bottom - 1, rect.Right - TAB_PAD - TAB_SMALLPAD, rect.Bottom - 1);
						// draw inside right
						tab.Path.AddLine(rect.Right - TAB_PAD - TAB_SMALLPAD - 1, rect.Bottom - 1, rect.Left + TAB_PAD + TAB_SMALLPAD, rect.Bottom - 1);
						// draw inside left
						if (index == fFirstVisible)
						{
							tab.Path.AddArc(rect.Left, rect.Bottom - TAB_CORNER*2 - 1, TAB_CORNER*2, TAB_CORNER*2, 90, 90);
							tab.Path.AddLine(rect.Left, rect.Bottom - TAB_CORNER - 1, rect.Left, rect.Top - 2);
						}
						else
						{
							tab.Path.AddBezier(rect.Left + TAB_PAD + TAB_SMALLPAD, rect.Bottom - 1, rect.Left + TAB_PAD + TAB_SMALLPAD - BEZIER_OFFSET, rect.Bottom - 1, rect.Left - TAB_OVERLAP + TAB_SMALLPAD + BEZIER_OFFSET, rect.Top - 1, rect.Left - TAB_OVERLAP + TAB_SMALLPAD, rect.Top - 1);
							tab.Path.AddLine(rect.Left - TAB_OVERLAP + TAB_SMALLPAD, rect.Top - 1, rect.Left - TAB_OVERLAP + TAB_SMALLPAD, rect.Top - 2);
						}
					}
					break;
				case DockStyle.Left:
					// The same shape turned for a strip on the right-hand side of the control:
					// each tab opens toward rect.Right and slants along the vertical axis.
					if (index < 0 || !OverlapTabs)
					{
						tab.Path.AddLine(rect.Right + 1, rect.Bottom - 1, rect.Left + TAB_CORNER, rect.Bottom - 1);
						tab.Path.AddArc(rect.Left, rect.Bottom - 1 - TAB_CORNER*2, TAB_CORNER*2, TAB_CORNER*2, 90, 90);
						tab.Path.AddLine(rect.Left, rect.Bottom - 1 - TAB_CORNER, rect.Left, rect.Top+TAB_CORNER);
						tab.Path.AddArc(rect.Left, rect.Top, TAB_CORNER*2, TAB_CORNER*2, 180, 90);
						tab.Path.AddLine(rect.Left + TAB_CORNER, rect.Top, rect.Right + 1, rect.Top);
					}
					else
					{
						// draw outside edge
						tab.Path.AddLine(rect.Right + 1, rect.Bottom + TAB_OVERLAP - TAB_SMALLPAD, rect.Right, rect.Bottom + TAB_OVERLAP - TAB_SMALLPAD);
						tab.Path.AddBezier(rect.Right, rect.Bottom + TAB_OVERLAP - TAB_SMALLPAD, rect.Right, rect.Bottom + TAB_OVERLAP - TAB_SMALLPAD - BEZIER_OFFSET, rect.Left, rect.Bottom - TAB_PAD - TAB_SMALLPAD + BEZIER_OFFSET, rect.Left, rect.Bottom - TAB_PAD - TAB_SMALLPAD);
						// draw inside bottom
						tab.Path.AddLine(rect.Left, rect.Bottom - 1 - TAB_PAD - TAB_SMALLPAD, rect.Left, rect.Top+TAB_PAD + TAB_SMALLPAD);
						// draw inside top
						if (index == fFirstVisible)
						{
							tab.Path.AddArc(rect.Left, rect.Top, TAB_CORNER*2, TAB_CORNER*2, 180, 90);
							tab.Path.AddLine(rect.Left + TAB_CORNER, rect.Top, rect.Right + 1, rect.Top);
						}
						else
						{
							tab.Path.AddBezier(rect.Left, rect.Top + TAB_PAD + TAB_SMALLPAD, rect.Left, rect.Top + TAB_PAD + TAB_SMALLPAD - BEZIER_OFFSET, rect.Right, rect.Top - TAB_OVERLAP + TAB_SMALLPAD + BEZIER_OFFSET, rect.Right, rect.Top - TAB_OVERLAP + TAB_SMALLPAD);
							tab.Path.AddLine(rect.Right, rect.Top - TAB_OVERLAP + TAB_SMALLPAD, rect.Right + 1, rect.Top - TAB_OVERLAP + TAB_SMALLPAD);
						}
					}
					break;
				case DockStyle.Right:
					// The same shape for a strip at the control's left side, opening toward
					// rect.Left.
					if (index < 0 || !OverlapTabs)
					{
						tab.Path.AddLine(rect.Left - 1, rect.Top, rect.Right - TAB_CORNER, rect.Top);
						tab.Path.AddArc(rect.Right - TAB_CORNER*2, rect.Top, TAB_CORNER*2, TAB_CORNER*2, 270, 90);
						tab.Path.AddLine(rect.Right, rect.Top + TAB_CORNER, rect.Right, rect.Bottom - TAB_CORNER - 1);
						tab.Path.AddArc(rect.Right - TAB_CORNER*2, rect.Bottom - TAB_CORNER*2 - 1, TAB_CORNER*2, TAB_CORNER*2, 0, 90);
						tab.Path.AddLine(rect.Right - TAB_CORNER, rect.Bottom - 1, rect.Left - 1, rect.Bottom - 1);
					}
					else
					{
						if (index == fFirstVisible)
						{
							tab.Path.AddLine(rect.Left - 1, rect.Top, rect.Right - TAB_CORNER, rect.Top);
							tab.Path.AddArc(rect.Right - TAB_CORNER*2, rect.Top, TAB_CORNER*2, TAB_CORNER*2, 270, 90);
						}
						else
						{
							tab.Path.AddLine(rect.Left - 1, rect.Top - TAB_OVERLAP + TAB_SMALLPAD, rect.Left, rect.Top - TAB_OVERLAP + TAB_SMALLPAD);
							tab.Path.AddBezier(rect.Left, rect.Top - TAB_OVERLAP + TAB_SMALLPAD, rect.Left, rect.Top - TAB_OVERLAP + TAB_SMALLPAD + BEZIER_OFFSET, rect.Right, rect.Top + TAB_PAD + TAB_SMALLPAD - BEZIER_OFFSET, rect.Right, rect.Top + TAB_PAD + TAB_SMALLPAD);
						}
						// draw outside
						tab.Path.AddLine(rect.Right, rect.Top + TAB_PAD + TAB_SMALLPAD, rect.Right, rect.Bottom - TAB_PAD - TAB_SMALLPAD - 1);
						// draw inside
						tab.Path.AddBezier(rect.Right, rect.Bottom - TAB_PAD - TAB_SMALLPAD, rect.Right, rect.Bottom - TAB_PAD - TAB_SMALLPAD + BEZIER_OFFSET, rect.Left, rect.Bottom + TAB_OVERLAP - TAB_SMALLPAD - BEZIER_OFFSET, rect.Left, rect.Bottom + TAB_OVERLAP - TAB_SMALLPAD);
						tab.Path.AddLine(rect.Left, rect.Bottom + TAB_OVERLAP - TAB_SMALLPAD, rect.Left - 1, rect.Bottom + TAB_OVERLAP - TAB_SMALLPAD);
					}
					break;
				default:
					if (index < 0 || !OverlapTabs)
					{
						tab.Path.AddLine(rect.Left, rect.Bottom, rect.Left, rect.Top + TAB_CORNER);
						tab.Path.AddArc(rect.Left, rect.Top, TAB_CORNER*2, TAB_CORNER*2, 180, 90);
						tab.Path.AddLine(rect.Left + TAB_CORNER, rect.Top, rect.Right - TAB_CORNER - 1, rect.Top);
						tab.Path.AddArc(rect.Right - TAB_CORNER*2 - 1, rect.Top, TAB_CORNER*2, TAB_CORNER*2, 270, 90);
						tab.Path.AddLine(rect.Right - 1, rect.Top + TAB_CORNER, rect.Right - 1, rect.Bottom);
					}
					else
					{
						// Example for the default dock with a span of 60-110: the base runs from x
						// 45 to 125, while the flat top runs from 75 to 94, so neighbouring tabs
						// overlap at the base by 30 pixels. The first visible tab instead starts
						// square at x 60 with a rounded top-left corner.
						if (index == fFirstVisible)
						{
							tab.Path.AddLine(rect.Left, rect.Bottom, rect.Left, rect.Top + TAB_CORNER);
							tab.Path.AddArc(rect.Left, rect.Top, TAB_CORNER*2, TAB_CORNER*2, 180, 90);
						}
						else
						{
							tab.Path.AddLine(rect.Left - TAB_OVERLAP + TAB_SMALLPAD, rect.Bottom, rect.Left - TAB_OVERLAP + TAB_SMALLPAD, rect.Bottom - 1);
							tab.Path.AddBezier(rect.Left - TAB_OVERLAP + TAB_SMALLPAD, rect.Bottom - 1, rect.Left - TAB_OVERLAP + TAB_SMALLPAD + BEZIER_OFFSET, rect.Bottom - 1, rect.Left + TAB_PAD + TAB_SMALLPAD - BEZIER_OFFSET, rect.Top, rect.Left + TAB_PAD + TAB_SMALLPAD, rect.Top);
						}
						// draw inside left
						tab.Path.AddLine(rect.Left + TAB_PAD + TAB_SMALLPAD, rect.Top, rect.Right - TAB_PAD - TAB_SMALLPAD - 1, rect.Top);
						// draw outside right
						tab.Path.AddBezier(rect.Right - TAB_PAD - TAB_SMALLPAD, rect.Top, rect.Right - TAB_PAD - TAB_SMALLPAD + BEZIER_OFFSET, rect.Top, rect.Right + TAB_OVERLAP - TAB_SMALLPAD - BEZIER_OFFSET, rect.Bottom - 1, rect.Right + TAB_OVERLAP - TAB_SMALLPAD, rect.Bottom - 1);
						tab.Path.AddLine(rect.Right + TAB_OVERLAP - TAB_SMALLPAD, rect.Bottom - 1, rect.Right + TAB_OVERLAP - TAB_SMALLPAD, rect.Bottom);
					}
					break;
			}
			// Closing the figure joins the end back to the start along the attached edge, making a
			// closed region for FillPath, SetClip and IsVisible.
			tab.Path.CloseFigure();
		}

		/// <summary>
		/// Takes the selection and moves the start tab if needed.
		/// </summary>
		private void EnsureSelectionVisible()
		{
			if (Selection >= 0 && Selection < fTabs.Count)
			{
				// Scrolls one step at a time until the selection is inside the range; each step
				// rebuilds every outline and passes focus to the parent.
				if (Selection > fLastVisible)
				{
					while (Selection > fLastVisible) { NextTabs(); }
				}
				else if (Selection >= 0 && Selection < fFirstVisible)
				{
					while (Selection < fFirstVisible) { PrevTabs(); }
				}
			}
		}

		/// <summary>
		/// Calculates the range of visible tabs.
		/// </summary>
		/// <param name="bookEnd"></param>
		/// <param name="desiredLength"></param>
		private int GetVisibleLength(out int otherBookEnd, int bookEnd, int desiredLength, bool first)
		{
			// Walks tabs forward or backward from bookEnd, adding each span minus one while the
			// next span still fits, then reports the length and the last index that fit. With
			// spans 60, 50, 60 and 70, a limit of 172 and bookEnd 0 moving forward, it adds 59, 49
			// and 59 to reach 167; 167 + 70 overflows, so otherBookEnd is 2.
			int len = 0, newBookEnd = bookEnd;
			if (first)
			{
				for (int i = bookEnd; i < fTabs.Count; i++)
				{
					TabInformation tab = (TabInformation)fTabs[i];
					int diff = tab.End - tab.Start;
					if (len + diff > desiredLength)
					{
						// Never moves back past bookEnd, so the starting tab is reported even when
						// it alone is longer than desiredLength.
						newBookEnd = Math.Max(bookEnd,i-1);
						break;
					}
					else
					{
						len += diff - 1;
						newBookEnd = i;
					}
				}
			}
			else
			{
				for (int i = bookEnd; i >= 0; i--)
				{
					TabInformation tab = (TabInformation)fTabs[i];
					int diff = tab.End - tab.Start;
					if (len + diff > desiredLength)
					{
						// The backward walk's mirror: the starting tab is always kept.
						newBookEnd = Math.Min(bookEnd,i+1);
						break;
					}
					else
					{
						len += diff - 1;
						newBookEnd = i;
					}
				}
			}
			otherBookEnd = newBookEnd;
			return len;
		}

		/// <summary>
		/// Shifts the tabs over one notch.
		/// </summary>
		private void NextTabs()
		{
			// Space for the buttons is always reserved here, since scrolling only happens while
			// they are shown.
			int width = Width;
			if (Dock == DockStyle.Right || Dock == DockStyle.Left) { width = Height; }
			width -= fNextTabs.Width + fPrevTabs.Width;
			if (OverlapTabs) { width -= TAB_OVERLAP; }
			int first = fFirstVisible + 1, last;
			GetVisibleLength(out last, first, width, true);
			// Once the row reaches the last tab, the last tab is pinned and the first tab is
			// recomputed backward so the row ends there; Next is then disabled.
			if (last == fTabs.Count - 1)
			{
				fLastVisible = last;
				GetVisibleLength(out fFirstVisible, fLastVisible, width, false);
				fNextTabs.Enabled = false;
			}
			else
			{
				fFirstVisible = first;
				fLastVisible = last;
			}
			fPrevTabs.Enabled = true;
			UpdateTabPaths();
			// Clicking a scroll button would otherwise leave focus on it.
			if (Parent != null) { Parent.Focus(); }
		}

		/// <summary>
		/// Shifts the tabs over back one notch.
		/// </summary>
		private void PrevTabs()
		{
			int width = Width;
			if (Dock == DockStyle.Right || Dock == DockStyle.Left) { width = Height; }
			width -= fNextTabs.Width + fPrevTabs.Width;
			if (OverlapTabs) { width -= TAB_OVERLAP; }
			// Mirrors NextTabs: the last tab moves back one, the first is found backward from it,
			// and reaching tab 0 pins the start, refills forward and disables Prev.
			int last = fLastVisible - 1;
			GetVisibleLength(out fFirstVisible, last, width, false);
			if (fFirstVisible == 0)
			{
				GetVisibleLength(out fLastVisible, fFirstVisible, width, true);
				fPrevTabs.Enabled = false;
			}
			else
			{
				fLastVisible = last;
			}
			fNextTabs.Enabled = true;
			UpdateTabPaths();
			if (Parent != null) { Parent.Focus(); }
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// When a scroll button is focused, pass the focus onto the tabs.
		/// </summary>
		private void ScrollButton_EnterFocus(object sender, EventArgs e)
		{
			// The buttons have TabStop off but can still take focus from a click, so it is handed
			// on at once.
			Parent.Focus();
		}

		/// <summary>
		/// Paints the next tabs button.
		/// </summary>
		private void NextTabs_Paint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			Rectangle rect = fNextTabs.ClientRectangle;
			using (SolidBrush backBrush = new SolidBrush(BackColor))
			{
				g.FillRectangle(backBrush, rect);
			}
			// A 16x16 button insets to (2,2,12,12). The arrow points along the strip: down for
			// side docking, otherwise right, with points (2,2), (2,14) and (14,8).
			rect.Inflate(-2, -2);

			Point[] points;
			switch (Dock)
			{
				case DockStyle.Left:
				case DockStyle.Right:
					points = new Point[] { new Point(rect.Left, rect.Top), new Point(rect.Right, rect.Top), new Point(rect.Left + (rect.Width / 2), rect.Bottom) }; 
					break;
				default:
					points = new Point[] { new Point(rect.Left, rect.Top), new Point(rect.Left, rect.Bottom), new Point(rect.Right, rect.Top + (rect.Width / 2)) };
					break;
			}
			// A disabled button shows only the black outline. An enabled one is filled with a
			// gradient, or with HotColor when the cursor is over it at paint time.
			if (fNextTabs.Enabled)
			{
				Brush brush = new LinearGradientBrush(rect, BlendColor, ArrowColor, 90);
				Point location = fNextTabs.PointToClient(Cursor.Position);
				if (fNextTabs.ClientRectangle.Contains(location)) { brush.Dispose(); brush = new SolidBrush(HotColor); }
				g.FillPolygon(brush, points);
				brush.Dispose();
			}
			using (Pen pen = new Pen(Color.Black))
			{
				g.DrawPolygon(pen, points);
			}
		}

		/// <summary>
		/// Paints the previous tabs button.
		/// </summary>
		private void PrevTabs_Paint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			Rectangle rect = fPrevTabs.ClientRectangle;
			using (SolidBrush backBrush = new SolidBrush(BackColor))
			{
				g.FillRectangle(backBrush, rect);
			}
			// The mirror of the Next arrow: up for side docking, otherwise left, with points
			// (14,2), (14,14) and (2,8) on a 16x16 button.
			rect.Inflate(-2, -2);

			Point[] points;
			switch (Dock)
			{
				case DockStyle.Left:
				case DockStyle.Right:
					points = new Point[] { new Point(rect.Left, rect.Bottom), new Point(rect.Right, rect.Bottom), new Point(rect.Left + (rect.Width / 2), rect.Top) }; 
					break;
				default:
					points = new Point[] { new Point(rect.Right, rect.Top), new Point(rect.Right, rect.Bottom), new Point(rect.Left, rect.Top + ((rect.Bottom - rect.Top) / 2)) };
					break;
			}
			if (fPrevTabs.Enabled)
			{
				Brush brush = new LinearGradientBrush(rect, BlendColor, ArrowColor, 90);
				Point location = fPrevTabs.PointToClient(Cursor.Position);
				if (fPrevTabs.ClientRectangle.Contains(location)) { brush.Dispose(); brush = new SolidBrush(HotColor); }
				g.FillPolygon(brush, points);
				brush.Dispose();
			}
			using (Pen pen = new Pen(Color.Black))
			{
				g.DrawPolygon(pen, points);
			}
		}

		/// <summary>
		/// Next tabs button was pressed.
		/// </summary>
		private void NextTabs_MouseDown(object sender, MouseEventArgs e)
		{
			// One step happens immediately; capturing the mouse makes MouseUp reach this button
			// even if the release is outside it, and the timer then repeats the step.
			NextTabs();
			fScrollNext = true;
			fNextTabs.Capture = true;
			fScrollTimer.Start();
		}

		/// <summary>
		/// Stop scrolling (the mouse was released on the next button).
		/// </summary>
		private void NextTabs_MouseUp(object sender, MouseEventArgs e)
		{
			// Stopping the timer and releasing capture end the auto-repeat started on mouse down.
			fScrollTimer.Stop();
			fNextTabs.Capture = false;
		}

		/// <summary>
		/// Previous tabs button was pressed.
		/// </summary>
		private void PrevTabs_MouseDown(object sender, MouseEventArgs e)
		{
			PrevTabs();
			fScrollNext = false;
			fPrevTabs.Capture = true;
			fScrollTimer.Start();
		}

		/// <summary>
		/// Stop scrolling (the mouse was released on the prev. button).
		/// </summary>
		private void PrevTabs_MouseUp(object sender, MouseEventArgs e)
		{
			fScrollTimer.Stop();
			fPrevTabs.Capture = false;
		}

		/// <summary>
		/// Scroll timer tick, scroll more.
		/// </summary>
		private void ScrollTimer_Tick(object sender, EventArgs e)
		{
			// Stopping before the step and restarting after it means a full ScrollWait interval
			// passes after each step. It is not restarted once the button for that direction
			// has been disabled.
			fScrollTimer.Stop();
			if (fScrollNext) { NextTabs(); }
			else { PrevTabs(); }
			if (fScrollNext ? fNextTabs.Enabled : fPrevTabs.Enabled) { fScrollTimer.Start(); }
		}

		/// <summary>
		/// ContextMenu popup, automatically select the tab that the menu is for.
		/// </summary>
		private void ContextMenu_Popup(object sender, EventArgs e)
		{
			// Selects the tab from the last press before the menu shows; nothing changes if the
			// press was not on a tab.
			if (fMouseDownTab != -1) { Selection = fMouseDownTab; }
		}

		/// <summary>
		/// This is called by the drag/drop operation, we start a timer to select
		/// the tab we are currently dragging over.
		/// </summary>
		private void DragHover_Tick(object sender, EventArgs e)
		{
			// One-shot: the timer stops itself, and OnDragOver starts it again only when the
			// pointer reaches another tab; a drag over a gap leaves the selection alone.
			fDragHover.Stop();
			if (fLastHotTab != -1) { Selection = fLastHotTab; }
		}

		#endregion
	}
}
