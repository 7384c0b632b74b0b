/*
 * Draws a help popup as a rounded speech bubble whose pointer touches a given rectangle, sized to
 * fit its measured text. ShowBubble attaches the control to a parent. GenerateRegion then measures
 * the heading and help text, picks which corner the pointer sits on, positions the control and
 * builds its outline path and window region. OnPaint draws into that same path and the close box
 * it recorded, so DisplayText and Technique must be set before ShowBubble. Any mouse release, or
 * Escape, hides the bubble and writes a setting if the check box is ticked.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

namespace Garviria.OnCourse.Dialogs
{
    /// <summary>
    /// Popup bubble for online help.
    /// </summary>
    public class PickleHelp : Control
    {
        /// <summary>
        /// Check box created in InitializeComponent; its state is read only when the bubble closes.
        /// </summary>
        private CheckBox fDontShow;

        #region Win32 interop
        /// <summary>
        /// Win32 API function we need to hide the window without flashing it.
        /// </summary>
        [DllImport("user32", CharSet=CharSet.Auto, ExactSpelling=true )]
        extern static bool ShowWindow(IntPtr hWnd,int nCmdShow);
        #endregion        

        #region Fields

        /// <summary>
        /// Heading drawn bold and centred above the help text, measured with fBoldFont and
        /// fTechFormat.
        /// </summary>
        string fTechnique = string.Empty;
        string fText = string.Empty;

        /// <summary>
        /// Stays the control's own Font when the family has no bold variant, so it may be the very
        /// same object as Font.
        /// </summary>
        Font fBoldFont = null;
        /// <summary>
        /// Outline built by GenerateRegion and drawn by OnPaint; it stays null until GenerateRegion
        /// has run.
        /// </summary>
        GraphicsPath fPath = null;
        /// <summary>
        /// Close box in client coordinates, computed alongside the outline so OnPaint draws it
        /// inside the body.
        /// </summary>
        Rectangle fCloseRect = Rectangle.Empty;
        StringFormat fFormat = null;
        StringFormat fTechFormat = null;
        /// <summary>
        /// Pointer side as Top or Bottom combined with Left or Right; GenerateRegion overwrites
        /// this default on every call.
        /// </summary>
        AnchorStyles fAnchor = (AnchorStyles.Bottom|AnchorStyles.Left);

        #endregion

        #region Constructor etc

        public PickleHelp()
        {
            // Runs first so the check box exists and is already in Controls when the localization
            // call is made.
            InitializeComponent();

            I18N.LocalizeControl(this);

            // Help text is laid out from the top left, while the heading format centres
            // horizontally and sits at the bottom of its box.
            fFormat = new StringFormat();
            fFormat.Alignment = StringAlignment.Near;
            fFormat.LineAlignment = StringAlignment.Near;

            fTechFormat = new StringFormat();
            fTechFormat.Alignment = StringAlignment.Center;
            fTechFormat.LineAlignment = StringAlignment.Far;

            fBoldFont = this.Font;
            // Builds a bold variant only when the family supports that style combination, so the
            // Font constructor is not asked for an unavailable style.
            if(this.Font.FontFamily.IsStyleAvailable(this.Font.Style|FontStyle.Bold))
            {
                fBoldFont = new Font(this.Font.FontFamily,this.Font.Size,this.Font.Style|FontStyle.Bold);
            }
        }

        #endregion

        #region Overrides
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
                if (fBoldFont != null && fBoldFont.Bold) fBoldFont.Dispose();
                if (fFormat != null) fFormat.Dispose();
                if (fTechFormat != null) fTechFormat.Dispose();
            }
            base.Dispose( disposing );
        }


        #endregion

        #region Code disguised as graffiti
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PickleHelp));
            this.fDontShow = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // fDontShow
            // 
            resources.ApplyResources(this.fDontShow, "fDontShow");
            this.fDontShow.AccessibleRole = System.Windows.Forms.AccessibleRole.CheckButton;
            this.fDontShow.Name = "fDontShow";
            // 
            // PickleHelp
            // 
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
            this.BackColor = System.Drawing.SystemColors.Info;
            this.Controls.Add(this.fDontShow);
            this.ForeColor = System.Drawing.SystemColors.InfoText;
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// The main help content
        /// </summary>
        public string DisplayText
        {
            get { return fText; }
            set { fText = value; }
        }

        /// <summary>
        /// The 'technique' of the day - eveything before the first ':'
        /// </summary>
        public string Technique
        {
            get { return fTechnique; }
            set { fTechnique = value; }
        }

        /// <summary>
        /// Make it pop up from a rectangle - usually the UnitEditor control.
        /// </summary>
        public void ShowBubble(Control parent,Rectangle location)
        {
            //  Attach to the parent so we are positioned relative to it.
            this.Parent = parent;

            //  Generate the region path first; size and location depend on it.
            this.GenerateRegion(location);

            //  Bring it to the front and show it so it is shown over whatever the user has clicked.
            this.BringToFront();
            // Shown only after GenerateRegion has set Size, Location and Region, so the first
            // paint already has the bubble shape.
            this.Show();
        }

        /// <summary>
        /// Make a path that describes a rounded rectangle with arrows pointing to a certain rectangles as 'walls'
        /// </summary>
        GraphicsPath GetRoundedRectPath(Rectangle rect)
        {
            // Traces clockwise from the bottom-left corner using four 20-pixel corner arcs. A
            // 10-pixel triangular pointer is inserted either on the top edge after the top-left
            // arc or on the bottom edge after the bottom-right arc, as fAnchor says.
            GraphicsPath gp = new GraphicsPath();

            //  If we need to make 'stalactites', keep track of where this was
            Rectangle rectBase = rect;

            //  Ensure some space for stalactites/stalagmites
            rect.Height -= 10;

            // A top pointer needs the 10 freed pixels above the body, so the body moves down; for
            // a bottom pointer they stay below it.
            if((this.fAnchor&AnchorStyles.Top)==AnchorStyles.Top)
            {
                rect.Y += 10;
            }

            //  Size of rounded corners
            int dim = 20;

            // bottom left arc  
            gp.AddArc(rect.X, rect.Bottom-dim, dim, dim, 90, 90);

            gp.AddArc(rect.X, rect.Y, dim, dim, 180, 90);

            if((this.fAnchor&AnchorStyles.Top)==AnchorStyles.Top)
            {
                if((this.fAnchor&AnchorStyles.Left)==AnchorStyles.Left)
                {
                    // Top-left pointer: a vertical edge 10 pixels in from the body's left rises to
                    // the outer top, then slants back down 10 pixels further right. With rect.X 1,
                    // body top 11 and outer top 1, it goes from (11,11) up to (11,1), then to
                    // (21,11).
                    gp.AddLine(rect.X + dim/2,rect.Top,rect.X + dim/2,rectBase.Top);
                    gp.AddLine(rect.X + dim/2,rectBase.Top,rect.X + dim/2+10,rect.Top);
                }
                else
                {
                    // Top-right pointer mirrors this, slanting up from 20 pixels inside the right
                    // edge to a vertical edge 10 pixels inside it.
                    gp.AddLine(rect.Right - dim/2-10,rect.Top,rect.Right - dim/2,rectBase.Top);
                    gp.AddLine(rect.Right - dim/2,rectBase.Top,rect.Right - dim/2,rect.Top);
                }
            }

            gp.AddArc(rect.Right-dim, rect.Y, dim, dim, 270, 90);

            gp.AddArc(rect.Right - dim, rect.Bottom - dim, dim, dim, 0, 90);
            
            if((this.fAnchor&AnchorStyles.Bottom)==AnchorStyles.Bottom)
            {
                if((this.fAnchor&AnchorStyles.Left)==AnchorStyles.Left)
                {
                    // Bottom-left pointer: slants down from x+20 to the tip at x+10, then climbs
                    // straight back up to the body's bottom edge.
                    gp.AddLine(rect.X + dim/2+10,rect.Bottom,rect.X + dim/2,rectBase.Bottom);
                    gp.AddLine(rect.X + dim/2,rectBase.Bottom,rect.X + dim/2,rect.Bottom);
                }
                else
                {
                    // Bottom-right pointer: drops straight down 10 pixels inside the right edge,
                    // then slants back to 20 pixels inside it.
                    gp.AddLine(rect.Right - dim/2,rect.Bottom,rect.Right - dim/2,rectBase.Bottom);
                    gp.AddLine(rect.Right - dim/2,rectBase.Bottom,rect.Right - dim/2-10,rect.Bottom);
                }
            }

            // Closing joins the last point back to the start of the bottom-left arc, which also
            // supplies the bottom edge.
            gp.CloseFigure();

            return gp;
        }

        /// <summary>
        /// Generate our rounded rectangle region.
        /// </summary>
        void GenerateRegion(Rectangle location)
        {
            // Measuring comes first because the control's size is derived from the measured text.
            using(Graphics g = this.CreateGraphics())
            {
                //  Make some size and position adjustments.

                //  See how much space we need for the help text
                SizeF contentSize = new SizeF(300,150);
                // Help text wraps within 300 pixels of width and at most 150 of height; the
                // heading gets 300 by 50.
                SizeF textSize = g.MeasureString(fText,this.Font,contentSize,fFormat);

                //  Add some space so we can show the technique of the day
                contentSize = new SizeF(300,50);
                // Width is the wider of text and heading+10, plus 20; height sums text, heading,
                // check box and 35. For example, text 280x90, heading 120x16 and a 17-pixel check
                // box give 300x158.
                SizeF techSize = g.MeasureString(fTechnique,fBoldFont,contentSize,fTechFormat);

                //  Make us this big!
                this.Size = new System.Drawing.Size(
                    (int)Math.Max(textSize.Width,techSize.Width+10)+20,
                    (int)(textSize.Height+techSize.Height+fDontShow.Height+35));

                //  Figure out our anchor position based on where having arrows 
                //  pointing up or right would force the popup off the control.
                Rectangle parentRect = this.Parent.ClientRectangle;

                // Cleared so that exactly one vertical flag and one horizontal flag are chosen on
                // each call.
                this.fAnchor = AnchorStyles.None;

                // Bottom places the bubble above the target with the pointer on its lower edge.
                // Top is chosen only when there is no room above: location.Top 40 with Height 158
                // gives -118.
                if(location.Top-this.Height<0)
                {
                    this.fAnchor |= AnchorStyles.Top;
                }
                else 
                {
                    this.fAnchor |= AnchorStyles.Bottom;
                }
                
                // Right is chosen when the bubble placed for a left pointer would pass the parent's
                // right edge; the bubble then lines up its right edge with the target's.
                if(location.Left + location.Width/2-10 + this.Width>parentRect.Right)
                {
                    this.fAnchor |= AnchorStyles.Right;
                }
                else
                {
                    this.fAnchor |= AnchorStyles.Left;
                }

                //  Position ourselves off that anchor point.
                Rectangle rect = location;

                if((this.fAnchor & AnchorStyles.Bottom)==AnchorStyles.Bottom)
                {
                    // A bottom pointer puts the whole bubble, pointer included, directly above the
                    // target's top.
                    rect.Y -= this.Height;
                }
                else
                {
                    // A top pointer starts 6 pixels above the target's bottom, so the pointer
                    // overlaps the target slightly.
                    rect.Y += rect.Height-6;
                }

                if((this.fAnchor & AnchorStyles.Right)==AnchorStyles.Right)
                {
                    rect.X = location.Right-this.Width;
                }
                else
                {
                    // Shifts the bubble so the pointer tip, 11 pixels into the client area, lands
                    // near the target's centre. For example, location.X 100 and Width 60 give X
                    // 120 and a tip at 131.
                    rect.X += location.Width/2-10;
                }

                this.Location = rect.Location;

                //  Generate our region path so we don't have corners.
                rect = this.ClientRectangle;
                // The one-pixel inset keeps the 1.5-pixel border stroke inside the client area.
                rect.Inflate(-1,-1);
                if(fPath != null) fPath.Dispose();
                fPath = this.GetRoundedRectPath(rect);

                //  Keep track of where the 'close' box is so we can 
                //  see if the user clicks on it later.
                this.fCloseRect = new Rectangle(rect.Right-18,rect.Y+8,10,10);

                // The close box moves down with the body when the pointer is on top.
                if((this.fAnchor&AnchorStyles.Top)==AnchorStyles.Top)
                {
                    this.fCloseRect.Y += 10;
                }

                //  Now combine paths always works, even if the opaqueness looks like a bug.
                GraphicsPath gp = (GraphicsPath)fPath.Clone();
                // Widening by the border pen width and adding the original path makes the region
                // cover the full stroke as well as the interior, so the border OnPaint draws is
                // not clipped by the region.
                using(Pen widenPen = new Pen(ForeColor,1.5f)) gp.Widen(widenPen); //fake aliasing otherwise we get jaggies
                gp.AddPath(fPath,false);

                //  Set us to have the rounded corners rectangle and a bit of extra for the pointer attached
                Region oldRegion = this.Region;
                this.Region = new Region(gp);
                if(oldRegion != null) oldRegion.Dispose();
                gp.Dispose();
            }
        }

        /// <summary>
        /// Paint us!
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint( e );

            // Antialiasing applies to the border, text and close box drawn below.
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            //  Border
            using(Pen borderPen = new Pen(this.ForeColor,1.5f)) e.Graphics.DrawPath(borderPen,fPath);

            //  Get us to paint text inside the ... uh ... text box
            Rectangle rect = this.ClientRectangle;
            // Uses the same 10-pixel pointer allowance and top offset as GetRoundedRectPath, so
            // the text lands inside the body.
            rect.Height -= 10; //uh ... canvas area inside pointy thing.

            //  Centre the shape in the canvas area
            if((this.fAnchor&AnchorStyles.Top)==AnchorStyles.Top)
            {
                rect.Y += 10;
            }

            // A 5-pixel margin on every side, then 8 pixels come off the right for the close box.
            rect.Inflate(-5,-5);

            //  Reduce size to allow for the 'close' rectangle on the right
            rect.Width -= 8;

            //  Show the technique of the day
            SizeF techSize = e.Graphics.MeasureString(fTechnique,fBoldFont,rect.Width,fTechFormat);

            Rectangle rectTech = rect;
            // The heading gets at least 18 pixels even when it is empty; the help text takes the
            // remaining height below it.
            rectTech.Height = Math.Max((int)techSize.Height,18);

            using(SolidBrush techBrush = new SolidBrush(this.ForeColor)) e.Graphics.DrawString(fTechnique,fBoldFont,techBrush,rectTech,fTechFormat);

            rect.Height -= rectTech.Height;
            rect.Y += rectTech.Height;

            //  Show the main 'how to use the X component' help.
            using(SolidBrush textBrush = new SolidBrush(this.ForeColor)) e.Graphics.DrawString(fText,this.Font,textBrush,rect,fFormat);

            //  Draw us a close widget
            e.Graphics.DrawRectangle(SystemPens.ControlDarkDark,fCloseRect);

            // The close cross is two diagonals inset 2 pixels from the corners of the box.
            e.Graphics.DrawLine(SystemPens.ControlDarkDark,fCloseRect.X+2,fCloseRect.Y+2,
                fCloseRect.Right-2,fCloseRect.Bottom-2);

            e.Graphics.DrawLine(SystemPens.ControlDarkDark,fCloseRect.X+2,fCloseRect.Bottom-2,
                fCloseRect.Right-2,fCloseRect.Y+2);
        }

        /// <summary>
        /// Mouse is always a 'close it and exit' event.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Closes on any release, wherever it lands, including on the close box.
            base.OnMouseUp (e);

            //  Close us!
            this.Close();
        }

        /// <summary>
        /// Hide it.
        /// </summary>
        void Close()
        {
            // Only a ticked box writes the setting; leaving it unticked never writes a value.
            if(this.fDontShow.Checked)
            {
                UserSettings.Write("Help","ShowCaptureHelp",false);
            }

            // Hidden and detached rather than disposed, so ShowBubble can attach and show the same
            // instance again.
            this.Visible = false;
            this.Parent = null;
        }

        /// <summary>
        /// If we have the keyboard focus, close on 'escape'
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown (e);

            // Ignores keys a base handler already handled, and marks Escape as handled once it has
            // closed the bubble.
            if(!e.Handled && e.KeyData==Keys.Escape)
            {
                this.Close();

                e.Handled = true;
            }
        }
    }
}
