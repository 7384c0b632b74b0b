/*
 * Captures the whole screen after an optional wait and, unless the source is the full screen, lets
 * the user select part of it on a maximized borderless preview. Capture waits while pumping
 * messages and grabs the desktop through GDI into a managed Bitmap. It then sets that image as the
 * preview's background and returns the preview's selection after OK, or null on Cancel or Esc.
 * Preview keeps one mode from construction: dragged rectangle, window under the pointer, or
 * pen-stroke cut-out. CaptureConfiguration holds the settings and reports real changes through
 * Changed and Modified.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garviria.OnCourse
{
    public class ScreenCapture
    {
        #region Private variables
        /// <summary>
        /// fTimer and fSavedConfig carry the pending configuration from Capture1 to Timer_Tick;
        /// both are cleared once the tick fires.
        /// </summary>
        private Timer fTimer;
        private CaptureConfiguration fSavedConfig;
        #endregion
        #region Public Methods
        /// <summary>
        /// Blocks the caller until the capture is done; returns the full screen, the user's
        /// selection, or null when the preview is cancelled or nothing was selected.
        /// </summary>
        public Bitmap Capture(CaptureConfiguration configuration)
        {
            // Delay seconds are waited in 100 ms steps, e.g. Delay 3 gives 30 iterations, about 3
            // seconds; DoEvents between steps lets pending window messages run, so the application
            // does not freeze during the wait.
            for (int i = 0; i < configuration.Delay * 10; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(100);
            }

            Bitmap screen = CaptureScreen();
            Bitmap image = null;

            if (configuration.Source != CaptureSource.Screen)
            {
                // The preview is modal and disposed once the using block ends, so its selection
                // must be read inside the block.
                using (Preview preview = new Preview(configuration.Source))
                {
                    preview.BackgroundImage = screen;
                    if (preview.ShowDialog() == DialogResult.OK)
                    {
                        image = preview.GetSelection();
                    }
                }
                screen.Dispose();
            }
            else
            {
                image = screen;
            }
            return image;
        }
        /// <summary>
        /// Starts a one-shot Windows Forms timer, so the capture runs later from the UI thread's
        /// message loop instead of inside this call.
        /// </summary>
        private void Capture1(CaptureConfiguration config)
        {
            fSavedConfig = config;
            fTimer = new Timer();
            fTimer.Interval = (1000 * config.Delay) + 1; // the '+ 1' keeps the interval above zero when Delay = 0
            fTimer.Tick += new EventHandler(Timer_Tick);
            fTimer.Start();
        }
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the tick fire only once; the saved configuration is read before
            // it is cleared.
            fTimer.Stop();
            fTimer = null;
            Capture2(fSavedConfig);

            fSavedConfig = null;
        }
        private void Capture2(CaptureConfiguration config)
        {
            // Unlike Capture, this waits with a plain Sleep, so no messages are processed during
            // the delay (Delay 2 blocks for 2000 ms).
            System.Threading.Thread.Sleep(config.Delay * 1000);

            Bitmap screen = CaptureScreen();
            Bitmap image = null;

            if (config.Source != CaptureSource.Screen)
            {
                using (Preview preview = new Preview(config.Source))
                {
                    preview.BackgroundImage = screen;
                    if (preview.ShowDialog() == DialogResult.OK)
                    {
                        image = preview.GetSelection();
                    }
                }
            }
            else
            {
                image = screen;
            }
        }

        /// <summary>
        /// Copies the desktop into an offscreen GDI bitmap and returns it as a managed Bitmap;
        /// every GDI handle it creates is freed before returning.
        /// </summary>
        public Bitmap CaptureScreen()
        {
            int handle = User32.GetWindowDC(User32.GetDesktopWindow().ToInt32());

            int hdcDest = GDI32.CreateCompatibleDC(handle);
            // The bitmap is sized by the same two GetDeviceCaps results that BitBlt later uses as
            // the copy width and height, so the whole copied area fits.
            int hbDesktop = GDI32.CreateCompatibleBitmap(handle, GDI32.GetDeviceCaps(handle, 8), GDI32.GetDeviceCaps(handle, 10));

            // The bitmap must be selected into the memory DC before BitBlt, otherwise the copy
            // would not land in hbDesktop.
            GDI32.SelectObject(hdcDest, hbDesktop);
            GDI32.BitBlt(hdcDest, 0, 0, GDI32.GetDeviceCaps(handle, 8), GDI32.GetDeviceCaps(handle, 10), handle, 0, 0, Convert.ToInt32(13369376));

            // Image.FromHbitmap copies the GDI bitmap, and the Bitmap constructor makes a further
            // managed copy, so snapshot stays valid after hbDesktop is deleted below.
            Bitmap snapshot;
            using (Image desktop = Image.FromHbitmap(new IntPtr(hbDesktop)))
            {
                snapshot = new Bitmap(desktop, desktop.Width, desktop.Height);
            }

            // Each release matches its acquisition: ReleaseDC for GetWindowDC, DeleteDC for
            // CreateCompatibleDC, DeleteObject for the bitmap. Deleting the DC first means the
            // bitmap is no longer selected into it when it is deleted.
            User32.ReleaseDC(User32.GetDesktopWindow().ToInt32(), handle);
            GDI32.DeleteDC(hdcDest);
            GDI32.DeleteObject(hbDesktop);

            return snapshot;
        }
        #endregion
        #region CaptureConfiguration
        /// <summary>
        /// Capture settings; every setter compares before assigning, so Changed fires and Modified
        /// turns true only on a real change.
        /// </summary>
        public class CaptureConfiguration
        {
            #region Properties
            public event EventHandler Changed;

            public CaptureSource Source
            {
                get { return this.fSource; }
                set
                {
                    if (this.fSource != value)
                    {
                        this.fSource = value;
                        this.SetModified();
                    }
                }
            }

            public int Delay
            {
                get { return this.fDelay; }
                set
                {
                    // Both ends are inclusive: 0 and 10 are accepted, while -1 or 11 throws before
                    // any state changes.
                    if (value < 0 || value > 10) throw new ArgumentOutOfRangeException("value", value, "Delay must be between 0 and 10 seconds");

                    if (value != this.fDelay)
                    {
                        this.fDelay = value;
                        this.SetModified();
                    }
                }
            }
            public bool MinimizeApplication
            {
                get { return fMinimizeApplication; }
                set
                {
                    if (this.fMinimizeApplication != value)
                    {
                        this.fMinimizeApplication = value;
                        this.SetModified();
                    }

                }
            }
            public bool PasteAfterCapture
            {
                get { return fPasteAfterCapture; }
                set
                {
                    if (this.fPasteAfterCapture != value)
                    {
                        this.fPasteAfterCapture = value;
                        this.SetModified();
                    }
                }
            }
            public bool PromptForOptions
            {
                get { return fPromptForOptions; }
                set
                {
                    if (this.fPromptForOptions != value)
                    {
                        this.fPromptForOptions = value;
                        this.SetModified();
                    }
                }
            }

            /// <summary>
            /// Setting Modified directly raises no Changed event; MakeSame relies on this to clear
            /// the flag quietly.
            /// </summary>
            public bool Modified { get { return fModified; } set { fModified = value; } }

            /// <summary>
            /// Public, so callers can mark the configuration dirty and notify listeners without
            /// changing a property.
            /// </summary>
            public void SetModified()
            {
                this.fModified = true;
                if (Changed != null) Changed(this, EventArgs.Empty);
            }
            #endregion
            #region Public methods
            /// <summary>
            /// The copy starts from the field defaults and takes every value through MakeSame, so
            /// it ends with Modified false; its Changed event has no subscribers yet, so the setter
            /// notifications reach nobody.
            /// </summary>
            public CaptureConfiguration Clone()
            {
                CaptureConfiguration config = new CaptureConfiguration();
                config.MakeSame(this);
                return config;
            }
            /// <summary>
            /// Copies through the property setters, so listeners on this instance get one Changed
            /// event per differing property, e.g. copying Delay 5 onto Delay 0 raises one event;
            /// Modified is then cleared regardless. A null source throws NullReferenceException.
            /// </summary>
            public void MakeSame(CaptureConfiguration source)
            {
                this.Source = source.Source;
                this.Delay = source.Delay;
                this.MinimizeApplication = source.MinimizeApplication;
                this.PasteAfterCapture = source.PasteAfterCapture;
                this.PromptForOptions = source.PromptForOptions;
                this.Modified = false;
            }
            #endregion
            #region Private variables
            /// <summary>
            /// Defaults: full-screen source, no delay, options prompt on, not modified.
            /// </summary>
            private CaptureSource fSource = CaptureSource.Screen;
            private int fDelay = 0;
            private bool fMinimizeApplication = false;
            private bool fPasteAfterCapture = false;
            private bool fPromptForOptions = true;
            private bool fModified = false;

            #endregion Private variables
        }

        #endregion
    }

    /// <summary>
    /// Maximized, borderless, topmost form that shows the captured screen as its background and
    /// turns mouse or pen input into a selection; client coordinates are used directly as image
    /// coordinates.
    /// </summary>
    class Preview : System.Windows.Forms.Form
	{
        /// <summary>
        /// fBounds is the current selection in client pixels; fInvalidate collects the area needing
        /// repaint between InvalidateTimer ticks in rectangle mode.
        /// </summary>
        private Rectangle fBounds = Rectangle.Empty;
        private Rectangle fInvalidate = Rectangle.Empty;

        private Timer fInvalidateTimer = new Timer();

        private System.Windows.Forms.Button fCancel;
        private CaptureSource fSource;
		private System.ComponentModel.IContainer components;

		private Timer fCloseTimer;
		/// <summary>
		/// Point.Empty marks that no drag has started yet.
		/// </summary>
		private Point fStart = Point.Empty;
		/// <summary>
		/// Screen rectangles of visible top-level windows, in the order GetWindow returned them.
		/// </summary>
		private System.Collections.ArrayList fWindowRectangles;
		private Pen fPen;
		/// <summary>
		/// Result of stroke mode; stays null until a stroke is added.
		/// </summary>
		private Bitmap fStrokeImage = null;
		private Garviria.OnCourse.Ink.RtsOverlay fRtsOverlay;
		private ToolTip fToolTip;


        /// <summary>
        /// The source decides the mode for the form's lifetime; each case sets up only the state
        /// its own handlers read.
        /// </summary>
        public Preview(CaptureSource source)
		{
			InitializeComponent();
            I18N.LocalizeControl(this);

            fSource = source;
            switch (fSource)
            {
                case CaptureSource.Rectangle:
                    {
                        this.Cursor = Cursors.Cross;
                        this.fPen = new Pen(Color.Red, 2);
                        // In rectangle mode repaints are batched: mouse moves only grow
                        // fInvalidate, and this 100 ms timer flushes it.
                        this.fInvalidateTimer.Tick += new EventHandler(InvalidateTimer_Tick);
                        this.fInvalidateTimer.Interval = 100;
                        this.fInvalidateTimer.Start();
                    }
                    break;

                case CaptureSource.Window:
                    {
                        this.Cursor = Cursors.Arrow;
                        this.fPen = new Pen(Color.Red, 3);
                        // Window rectangles are taken once here, before the dialog is shown, so
                        // the preview form itself is not yet visible and is not among them.
                        GetWindowRectangles();
                    }
                    break;

                case CaptureSource.Stroke:
                    {
                        // Stroke mode hands input to the overlay; the form's own mouse handlers
                        // ignore this source, and the dialog ends through RtsOverlay_StrokeAdded.
                        this.fRtsOverlay = new Garviria.OnCourse.Ink.RtsOverlay(this, true);
                        this.fRtsOverlay.DefaultDrawingAttributes.IgnorePressure = false;
                        this.fRtsOverlay.DefaultDrawingAttributes.Color = Color.Black;
                        this.fRtsOverlay.DefaultDrawingAttributes.Width = 100;
                        this.fRtsOverlay.DefaultDrawingAttributes.Height = 100;
                        this.fRtsOverlay.StrokeAdded += new Garviria.OnCourse.Ink.StrokeEventHandler(RtsOverlay_StrokeAdded);
                        this.Cursor = this.fRtsOverlay.Cursor;
                    }
                    break;
            }
		}

		/// <summary>
		/// Rectangle and window modes cut fBounds out of the background image, and stroke mode
		/// returns the prebuilt stroke image; any other source, or an empty selection, gives null.
		/// </summary>
		public Bitmap GetSelection()
		{
            if (fSource == CaptureSource.Rectangle || fSource == CaptureSource.Window)
            {
                if (!fBounds.IsEmpty)
                {
                    Bitmap b = this.BackgroundImage as Bitmap;
                    // Bitmap.Clone requires the rectangle to lie inside the bitmap, so the
                    // selection is clipped first, e.g. a window at (-8,-8,1936,1096) on a
                    // 1920x1080 image becomes (0,0,1920,1080).
                    fBounds.Intersect(new Rectangle(0, 0, b.Width, b.Height));
                    return (fBounds.Width > 0 && fBounds.Height > 0) ? b.Clone(fBounds, b.PixelFormat) : null;
                }
            }
            else if (fSource == CaptureSource.Stroke)
            {
                return fStrokeImage;
            }
			return null;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
				fInvalidateTimer.Dispose();
				if (fCloseTimer != null) fCloseTimer.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            this.fCancel = new System.Windows.Forms.Button();
			this.fToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// fCancel
			// 
			this.fCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.fCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.fCancel.Location = new System.Drawing.Point(560, 4);
            this.fCancel.Name = "fCancel";
			this.fCancel.Text = OnCourse.Properties.Resources.Cancel;
            this.fCancel.Size = new System.Drawing.Size(50, 23);
            this.fCancel.TabIndex = 0;
			this.fToolTip.SetToolTip(this.fCancel, OnCourse.Properties.Resources.Cancel);
			// 
			// Preview
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.fCancel;
			this.ClientSize = new System.Drawing.Size(616, 424);
            this.Controls.Add(this.fCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "Preview";
			this.ShowInTaskbar = false;
			this.Text = OnCourse.Properties.Resources.Preview;
			this.TopMost = true;
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Preview_MouseDown);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Preview_MouseUp);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.Preview_Paint);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Preview_MouseMove);
			this.MouseLeave += new System.EventHandler(this.Preview_MouseLeave);
			this.ResumeLayout(false);

		}

		private void Preview_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
            // Only rectangle mode tracks a drag anchor; window mode selects by hovering.
            if (fSource == CaptureSource.Rectangle)
            {
                this.fStart = new Point(e.X, e.Y);
            }
		}

		private void Preview_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
            if (fSource == CaptureSource.Rectangle && !this.fStart.IsEmpty)
            {
                Point end = new Point(e.X, e.Y);
                // A union of two zero-size rectangles gives the normalized box between the points
                // whatever the drag direction, e.g. start (300,200) and end (100,50) give X 100, Y
                // 50, width 200, height 150.
                Rectangle newBounds = Rectangle.Union(new Rectangle(fStart, Size.Empty), new Rectangle(end, Size.Empty));

                if (newBounds != this.fBounds)
                {
                    Rectangle invalidate = newBounds;
                    // A union with an empty rectangle would stretch the area to the origin, so the
                    // old bounds are added only once they exist; including them erases the
                    // previous outline.
                    if (!fBounds.IsEmpty)
                    {
                        invalidate = Rectangle.Union(newBounds, fBounds);
                    }
                    if (fInvalidate.IsEmpty)
                    {
                        fInvalidate = invalidate;
                    }
                    else
                    {
                        // Moves between timer ticks merge into one area, so the form repaints at
                        // most once per tick.
                        fInvalidate = Rectangle.Union(fInvalidate, invalidate);
                    }
                    fBounds = newBounds;
                }
            }
            else if (fSource == CaptureSource.Window)
            {
                Rectangle newBounds  = Rectangle.Empty;
                Point end = new Point(e.X, e.Y);
                
                // The first containing rectangle wins; the list runs from the top of the z-order,
                // so the frontmost window under the pointer is chosen, and no match leaves the
                // selection empty.
                foreach (Rectangle rect in fWindowRectangles)
				{
                    if (rect.Contains(end))
                    {
                        newBounds = rect;
                        break;
                    }
                }
                if (newBounds != this.fBounds)
                {
                    Rectangle invalidate = Rectangle.Union(newBounds, fBounds);
                    // Inflating by 2 covers outline pixels that the 3-pixel pen draws outside the
                    // rectangle, which would otherwise stay on screen.
                    invalidate.Inflate(2, 2);
                    this.Invalidate(invalidate);
                    fBounds = newBounds;
                }
            }
		}

        /// <summary>
        /// Releasing the mouse ends the dialog with OK; in rectangle mode a click without movement
        /// leaves fBounds empty, so GetSelection returns null.
        /// </summary>
        private void Preview_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (fSource == CaptureSource.Rectangle || fSource == CaptureSource.Window)
            {
                this.fInvalidateTimer.Stop();
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

		private void Preview_MouseLeave(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// Only the outline is drawn here; the background image is painted by the form itself.
		/// </summary>
		private void Preview_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if(this.fSource == CaptureSource.Rectangle || this.fSource == CaptureSource.Window)
			{
				if (!fBounds.IsEmpty)
				{
					e.Graphics.DrawRectangle(fPen, fBounds);
				}
			}
		}
		/// <summary>
		/// Walks the desktop's top-level windows from its first child through successive siblings
		/// until GetWindow returns zero, recording the visible ones.
		/// </summary>
		private void GetWindowRectangles()
		{
			fWindowRectangles = new System.Collections.ArrayList();

			IntPtr hWnd = User32.GetDesktopWindow();

			hWnd = User32.GetWindow(hWnd, User32.GW_CHILD);
			while (hWnd != IntPtr.Zero)
			{
                if (User32.IsWindowVisible(hWnd))
                {

                    User32.RECT rect = new User32.RECT();
                    User32.GetWindowRect(hWnd, ref rect);

                    System.Diagnostics.Debug.WriteLine(hWnd.ToString() + " " + Rectangle.FromLTRB(rect.left, rect.top, rect.right, rect.bottom).ToString());
                    // GetWindowRect yields screen coordinates, converted from left, top, right and
                    // bottom into a Rectangle.
                    fWindowRectangles.Add(Rectangle.FromLTRB(rect.left, rect.top, rect.right, rect.bottom));
                }
				hWnd = User32.GetWindow(hWnd, User32.GW_HWNDNEXT);
			}
        }

		/// <summary>
		/// Turns the finished stroke into a closed outline and copies the screen inside it onto a
		/// white bitmap, with the stroke drawn on top. It then schedules the dialog to close.
		/// </summary>
		private void RtsOverlay_StrokeAdded(object sender, Garviria.OnCourse.Ink.StrokeEventArgs e)
		{
            System.Diagnostics.Debug.WriteLine("Stroke Added");
			Cursor = Cursors.WaitCursor;

			Rectangle rect = e.Stroke.GetBoundingBox();

            // The ink-space bounding box is converted to pixels and clipped to the form, so the
            // result bitmap never extends past the client area.
            this.fBounds = fRtsOverlay.InkSpaceToPixel(rect);
            this.fBounds = Rectangle.Intersect(fBounds, this.ClientRectangle);

			Bitmap b = this.BackgroundImage as Bitmap;
			Point[] points = e.Stroke.GetFlattenedBezierPoints(100);
			for (int i = 0; i < points.Length; i++)
			{
                points[i] = fRtsOverlay.InkSpaceToPixel(points[i]);
                // Points are shifted to be relative to fBounds, which is the origin of the result
                // bitmap.
                points[i].Offset(-fBounds.Left, -fBounds.Top);
			}
			System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
			// GraphicsPath.AddBeziers needs 3n+1 points, so extras are dropped, e.g. 11 points
			// give 3 segments and the first 10 are kept.
			int segments = Math.Max(1, (points.Length - 1) / 3);
			if (points.Length != (segments * 3) + 1)
			{
				Point[] temp = new Point[(segments * 3) + 1];
				for (int i = 0; i < temp.Length; i++)
				{
					temp[i] = points[Math.Min(i, points.Length - 1)];
				}
				points = temp;
			}
			path.AddBeziers(points);
			// Closing the figure joins the last point to the first, so the path encloses a region
			// usable as a clip.
			path.CloseFigure();

			fStrokeImage = new Bitmap(fBounds.Width, fBounds.Height, b.PixelFormat);
			using (Graphics g = Graphics.FromImage(fStrokeImage))
			{
				// Outside the outline the result stays white; the clipped DrawImage copies only
				// the part of fBounds that lies inside the path.
				g.FillRectangle(Brushes.White, 0, 0, fStrokeImage.Width, fStrokeImage.Height);
				g.Clip = new Region(path);
				g.DrawImage(b, 0, 0, fBounds, GraphicsUnit.Pixel);
				g.ResetClip();

				Microsoft.Ink.Renderer r = new Microsoft.Ink.Renderer();
				// The renderer is offset by the ink-space bounding-box origin, so the stroke is
				// drawn in the result bitmap's coordinates.
				r.Move(-rect.X, -rect.Y);
				r.Draw(g, e.Stroke);
			}

			// Closing runs on a later timer tick, after this handler has returned to the overlay.
			fCloseTimer = new Timer();
			fCloseTimer.Interval = 10; // wait 10 milliseconds to let the Enabled property
			fCloseTimer.Tick += new EventHandler(fCloseTimer_Tick);
			fCloseTimer.Start();
		}
        private void InvalidateTimer_Tick(object sender, EventArgs e)
        {
            // The area is inflated by 2 so pen pixels outside the rectangle are repainted, then
            // cleared so nothing is invalidated again until the mouse moves.
            if (!fInvalidate.IsEmpty)
            {
                fInvalidate.Inflate(2, 2);
                this.Invalidate(fInvalidate);
                fInvalidate = Rectangle.Empty;
            }
        }
		private void fCloseTimer_Tick(object sender, EventArgs e)
		{
			fCloseTimer.Stop();
			// The overlay is disabled before the dialog closes, so no further strokes arrive.
			fRtsOverlay.Enabled = false;
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}

    /// <summary>
    /// P/Invoke declarations for the GDI calls used by CaptureScreen; handles travel as int.
    /// </summary>
    class GDI32
    {

        [System.Runtime.InteropServices.DllImport("GDI32.dll")]
        public static extern bool BitBlt(int hdcDest, int nXDest, int nYDest,
        int nWidth, int nHeight, int hdcSrc,
        int nXSrc, int nYSrc, int dwRop);

        [System.Runtime.InteropServices.DllImport("GDI32.dll")]
        public static extern int CreateCompatibleBitmap(int hdc, int nWidth, int nHeight);

        [System.Runtime.InteropServices.DllImport("GDI32.dll")]
        public static extern int CreateCompatibleDC(int hdc);

        [System.Runtime.InteropServices.DllImport("GDI32.dll")]
        public static extern bool DeleteDC(int hdc);

        [System.Runtime.InteropServices.DllImport("GDI32.dll")]
        public static extern bool DeleteObject(int hObject);

        [System.Runtime.InteropServices.DllImport("GDI32.dll")]
        public static extern int GetDeviceCaps(int hdc, int nIndex);

        [System.Runtime.InteropServices.DllImport("GDI32.dll")]
        public static extern int SelectObject(int hdc, int hgdiobj);
    }

    /// <summary>
    /// User32 calls and GetWindow command values used to get the desktop DC and to walk the
    /// windows.
    /// </summary>
    class User32
    {
        public const uint GW_HWNDFIRST = 0;
        public const uint GW_HWNDLAST = 1;
        public const uint GW_HWNDNEXT = 2;
        public const uint GW_HWNDPREV = 3;
        public const uint GW_OWNER = 4;
        public const uint GW_CHILD = 5;
        public const uint GW_ENABLEDPOPUP = 6;

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        public static extern IntPtr GetDesktopWindow();

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        public static extern int GetWindowDC(int hWnd);

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        public static extern int ReleaseDC(int hWnd, int hDC);

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref RECT rect);

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        /// <summary>
        /// Field order matches the native RECT that GetWindowRect fills; Width and Height are right
        /// minus left and bottom minus top, e.g. left 10 and right 110 give 100.
        /// </summary>
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
            public int Width()
            {
                return this.right - this.left;
            }
            public int Height()
            {
                return this.bottom - this.top;
            }
        }
    }
}
