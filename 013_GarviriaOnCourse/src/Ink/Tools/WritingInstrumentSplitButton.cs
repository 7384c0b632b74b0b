/*
 * Provides a toolbar split button that serves either the pen or the highlighter family of stylus
 * modes, chosen by Pen. Initialize sets fMode, the instrument the main button applies when
 * clicked. It keeps the active global mode if that mode is in this family; otherwise it takes the
 * family's first defined instrument. The drop-down is rebuilt each time it opens, with one item
 * per instrument plus an optional item that opens the definition dialog. The constructor
 * subscribes to two static NoteSettings events, and Dispose removes those subscriptions. Painting
 * records the stripe colour in fColor, and Update compares against it to decide whether to
 * repaint.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Garviria.OnCourse;
using Garviria.OnCourse.Dialogs;
using Garviria.OnCourse.Notes;
using Garviria.OnCourse.Properties;
using Pen = System.Drawing.Pen;

namespace Garviria.OnCourse.Ink.Tools
{
    public class WritingInstrumentSplitButton : ToolStripSplitButton, ICommandSource
    {
        private IContainer components = null;
        /// <summary>
        /// True means the button serves pens; false means highlighters.
        /// </summary>
        private bool fPen = true;
        private bool fShowDefineInstruments = true;
        /// <summary>
        /// The instrument the main button applies, which also supplies the stripe colour.
        /// </summary>
        private StylusMode fMode;
        /// <summary>
        /// The colour of the last painted stripe, which Update compares against.
        /// </summary>
        private Color fColor = Color.Empty;

        public WritingInstrumentSplitButton()
        {
            this.InitializeComponent();
            this.Initialize();
            // These are static events, so they hold a reference to this control until
            // PerformDispose removes the handlers.
            NoteSettings.StylusState.ModeChanged += new EventHandler(this.StylusState_ModeChanged);
            NoteSettings.WritingInstrumentsChanged += new EventHandler(this.NoteSettings_WritingInstrumentsChanged);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            // Runs whether or not disposing is true, so the static events always lose their
            // handlers.
            this.PerformDispose();
            base.Dispose(disposing);
        }

        private void PerformDispose()
        {
            // A new delegate instance still removes the handler, because delegate equality
            // compares the target and the method.
            NoteSettings.StylusState.ModeChanged -= new EventHandler(this.StylusState_ModeChanged);
            NoteSettings.WritingInstrumentsChanged -= new EventHandler(this.NoteSettings_WritingInstrumentsChanged);
        }

        [DefaultValue(true)]
        public bool Pen
        {
            get
            {
                return this.fPen;
            }
            set
            {
                if (this.fPen == value)
                    return;
                this.fPen = value;
                // Switching family resets the icon, the tooltip and fMode.
                this.Initialize();
            }
        }

        [DefaultValue(true)]
        public bool ShowDefineInstruments
        {
            get
            {
                return this.fShowDefineInstruments;
            }
            set
            {
                if (this.fShowDefineInstruments == value)
                    return;
                this.fShowDefineInstruments = value;
                // The flag is read only when the drop-down opens, so the change shows at the next
                // open.
                this.Initialize();
            }
        }

        public override Image Image
        {
            get
            {
                return base.Image;
            }
            set
            {
                // The assigned value is discarded, and Initialize restores the family icon, so the
                // image always follows Pen.
                this.Initialize();
            }
        }

        private void Initialize()
        {
            base.Image = !this.fPen ? Resources.highlighter : Resources.Pen;
            if (this.fPen)
            {
                // Falls back to Pens[0], so at least one pen must be defined or the indexer fails.
                this.fMode = !(NoteSettings.StylusState.StylusMode is PenMode) ? NoteSettings.WritingInstruments.Pens[0] : NoteSettings.StylusState.StylusMode;
                this.ToolTipText = Resources.Pen1;
            }
            else
            {
                this.fMode = !(NoteSettings.StylusState.StylusMode is HighlighterMode) ? NoteSettings.WritingInstruments.Highlighters[0] : NoteSettings.StylusState.StylusMode;
                this.ToolTipText = Resources.Highlighter1;
            }
        }

        protected override void OnDropDownShow(EventArgs e)
        {
            // The list is rebuilt on every open, so it reflects instruments edited through the
            // definition dialog.
            ToolStripItem[] oldItems = new ToolStripItem[this.DropDownItems.Count];
            this.DropDownItems.CopyTo(oldItems, 0);
            this.DropDownItems.Clear();
            foreach (ToolStripItem oldItem in oldItems)
            {
                Image oldImage = oldItem.Image;
                oldItem.Dispose();
                if (oldImage != null)
                    oldImage.Dispose();
            }
            if (this.fPen)
            {
                foreach (PenMode pen in NoteSettings.WritingInstruments.Pens)
                {
                    ToolStripItem toolStripItem = this.DropDownItems.Add(pen.GetDisplayName());
                    toolStripItem.Tag = pen;
                    // The instrument's height is mapped to a menu-sized width, which is used as
                    // the sample's stroke width.
                    toolStripItem.Image = this.GetPenImage(PenWidth.GetInfoByHeight(pen.Size.Height).MenuSize, pen.Attributes.Color);
                }
            }
            else
            {
                foreach (HighlighterMode highlighter in NoteSettings.WritingInstruments.Highlighters)
                {
                    ToolStripItem toolStripItem = this.DropDownItems.Add(highlighter.GetDisplayName());
                    toolStripItem.Tag = highlighter;
                    toolStripItem.Image = this.GetPenImage(PenWidth.GetInfoByHeight(highlighter.Size.Height).MenuSize, highlighter.Attributes.Color);
                }
            }
            if (this.fShowDefineInstruments)
            {
                this.DropDownItems.Add(new ToolStripSeparator());
                ToolStripItem toolStripItem = this.DropDownItems.Add(this.fPen ? Resources.DefinePens : Resources.DefineHighlighters);
                // The string tag marks this item apart from the StylusMode tags handled in
                // OnDropDownItemClicked.
                toolStripItem.Tag = "Define";
            }
            // Tag is typed as object, so the comparison is by reference; only the item holding the
            // active mode object gets checked, and the "Define" item never does.
            foreach (object obj in this.DropDownItems)
            {
                ToolStripItem toolStripItem = (ToolStripItem) obj;
                if (toolStripItem is ToolStripMenuItem)
                    (toolStripItem as ToolStripMenuItem).Checked = NoteSettings.StylusState.StylusMode == toolStripItem.Tag;
            }
            base.OnDropDownShow(e);
        }

        private Image GetPenImage(int width, Color color)
        {
            // The caller owns the returned 16x16 bitmap.
            Bitmap bitmap = new Bitmap(16, 16);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                using (Pen pen = new Pen(color, width))
                {
                    // Widths up to 6 draw a wavy Bézier whose ends lie outside the bitmap (-2 and 17)
                    // and are clipped. Wider strokes draw a straight line through the middle row.
                    if (width <= 6)
                        graphics.DrawBezier(pen, -2f, 8f, 10f, 20f, 5f, -10f, 17f, 8f);
                    else
                        graphics.DrawLine(pen, 0, 8, 16, 8);
                }
            }
            return bitmap;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The flag is true when the active global mode belongs to this button's family. A
            // temporary ToolStripButton then makes the renderer draw the checked background.
            bool active = false;
            if (this.fPen && NoteSettings.StylusState.StylusMode is PenMode || !this.fPen && NoteSettings.StylusState.StylusMode is HighlighterMode)
                active = true;
            ToolStripButton button = new ToolStripButton();
            button.Checked = active;
            button.Size = this.ButtonBounds.Size;
            ToolStripManager.Renderer.DrawButtonBackground(new ToolStripItemRenderEventArgs(e.Graphics, button));
            Image image = this.fPen ? Resources.Pen : Resources.highlighter;
            GraphicsUnit pageUnit = GraphicsUnit.Pixel;
            RectangleF bounds = image.GetBounds(ref pageUnit);
            Rectangle destRect = new Rectangle((int) bounds.X, (int) bounds.Y, (int) bounds.Width, (int) bounds.Height);
            // Centres the icon using integer division; for example, a 23x22 button with a 16x16
            // image gives an offset of (3, 3).
            destRect.Offset(button.Bounds.Width / 2 - image.Width / 2, button.Bounds.Height / 2 - image.Height / 2);
            ToolStripManager.Renderer.DrawItemImage(new ToolStripItemImageRenderEventArgs(e.Graphics, button, image, destRect));
            WritingInstrumentMode writingInstrumentMode = this.fMode as WritingInstrumentMode;
            if (writingInstrumentMode == null)
                return;
            // Records the colour drawn so that Update can later detect a change.
            this.fColor = writingInstrumentMode.Attributes.Color;
            // The stripe runs along row 15 of the icon area, 1 pixel thick for pens and 3 for
            // highlighters.
            using (Pen pen = new Pen(this.fColor, this.fPen ? 1 : 3))
                e.Graphics.DrawLine(pen, destRect.X, destRect.Y + 15, destRect.X + 15, destRect.Y + 15);
        }

        protected override void OnButtonClick(EventArgs e)
        {
            base.OnButtonClick(e);
            if (this.fMode == null)
                return;
            // Setting the global mode raises ModeChanged, which repaints every subscribed button.
            NoteSettings.StylusState.StylusMode = this.fMode;
        }

        protected override void OnDropDownItemClicked(ToolStripItemClickedEventArgs e)
        {
            base.OnDropDownItemClicked(e);
            if (e.ClickedItem.Tag == null)
                return;
            // Mode items switch the global mode directly. The "Define" item opens the dialog owned
            // by the parent tool strip.
            if (e.ClickedItem.Tag is StylusMode)
                NoteSettings.StylusState.StylusMode = e.ClickedItem.Tag as StylusMode;
            else if (e.ClickedItem.Tag.ToString() == "Define")
            {
                using (DefinePen definePen = new DefinePen())
                {
                    definePen.WritingInstruments = NoteSettings.WritingInstruments;
                    definePen.ShowHighlighter = !this.fPen;
                    if (DialogResult.OK != definePen.ShowDialog((IWin32Window) this.Parent))
                        return;
                    // Raised only on OK. Every subscribed button re-runs Initialize, including
                    // this one.
                    NoteSettings.OnWritingInstrumentsChanged();
                }
            }
        }

        private void StylusState_ModeChanged(object sender, EventArgs e)
        {
            // Only a mode from this button's family is adopted, so a pen button keeps its last pen
            // while a highlighter is active. The button always repaints because its checked state
            // may have changed.
            if (this.fPen && NoteSettings.StylusState.StylusMode is PenMode || !this.fPen && NoteSettings.StylusState.StylusMode is HighlighterMode)
                this.fMode = NoteSettings.StylusState.StylusMode;
            this.Invalidate();
        }

        private void NoteSettings_WritingInstrumentsChanged(object sender, EventArgs e)
        {
            this.Initialize();
        }

        public void Update(ICommandTarget target)
        {
            // If fMode's colour differs from the last painted colour, the button repaints. For
            // example, an instrument edited in place keeps the same object but gets a new colour.
            // A mode that is not a WritingInstrumentMode never triggers a repaint.
            bool unchanged;
            if (this.fMode is WritingInstrumentMode)
            {
                Color color = (this.fMode as WritingInstrumentMode).Attributes.Color;
                unchanged = color.ToArgb() == this.fColor.ToArgb();
            }
            else
                unchanged = true;
            if (unchanged)
                return;
            this.fColor = (this.fMode as WritingInstrumentMode).Attributes.Color;
            this.Invalidate();
        }
    }
}
