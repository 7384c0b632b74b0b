/*
 * A toolbar split button that shows a command target's current colour as a small swatch and label,
 * and applies colours to that target through FormatCommand. The owner calls Update with the active
 * target to sync the swatch and the enabled state. Clicking the button face reapplies the shown
 * colour, and opening the drop-down shows a ChooseColor popup whose choice is applied directly.
 * The button subscribes to the shared colour collection's ColorChanged event when constructed and
 * unsubscribes in Dispose.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;
using Garviria.OnCourse.Properties;
using Garviria.OnCourse.Dialogs;
using Garviria.OnCourse.Notes;

namespace Garviria.OnCourse.Ink.Tools
{
    public class ColorSplitButton : ToolStripSplitButton, ICommandSource
    {

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Last target passed to Update; clicks and popup choices send no command while it is null.
        /// </summary>
        public ICommandTarget fTarget = null;
        /// <summary>
        /// Empty means the target reported no single valid colour; Update then disables the button
        /// and a click does nothing.
        /// </summary>
        public Color fColor = Color.Empty;

        public ColorSplitButton()
        {
            InitializeComponent();
            UpdateImage();
            NoteSettings.ColorCollection.ColorChanged += new ColorChangedEventHandler( ColorCollection_ColorChanged );
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if( components != null )
                    components.Dispose();
            }
            PerformDispose();
            base.Dispose( disposing );
        }

        /// <summary>
        /// Runs whether or not disposing is true. Removing a new delegate instance works because
        /// delegates compare equal by target and method.
        /// </summary>
        void PerformDispose()
        {
            NoteSettings.ColorCollection.ColorChanged -= new ColorChangedEventHandler( ColorCollection_ColorChanged );
        }


        void ColorCollection_ColorChanged( object sender, ColorChangedEventArgs e )
        {
        }



        [System.ComponentModel.DefaultValue( "Empty" )]
        public System.Drawing.Color Color
        {
            get
            {
                return fColor;
            }
            set
            {
                // Compares by ARGB value, so Color.Red and Color.FromArgb(255, 0, 0) count as
                // equal and cause no redraw.
                if( value.ToArgb() != fColor.ToArgb() )
                {
                    fColor = value;
                    UpdateImage();
                }
            }
        }

        public override System.Drawing.Image Image
        {
            get
            {
                return base.Image;
            }
            // Ignores the assigned image; the button always shows the swatch built by UpdateImage.
            set
            {
                UpdateImage();
            }
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }



        /// <summary>
        /// Fills a 12x12 square at (2,2) on a 16x16 bitmap. The rectangle then grows to (1,1) 14x14
        /// and shrinks to 13x13, because DrawRectangle covers width + 1 pixels, so the outline runs
        /// from 1 to 14 around the fill. The label is the Color resource followed, in brackets, by
        /// the colour's name, the CustomColor resource, or nothing.
        /// </summary>
        void UpdateImage()
        {
            Image image = new Bitmap( 16, 16 );
            using( Graphics g = Graphics.FromImage( image ) )
            {
                Rectangle area = new Rectangle( 2, 2, 12, 12 );
                using( Brush brush = new SolidBrush( fColor ) )
                    g.FillRectangle( brush, area );
                area.Inflate( 1, 1 );
                area.Width -= 1;
                area.Height -= 1;
                g.DrawRectangle( Pens.DarkGray, area );
            }
            if( fColor.IsNamedColor )
            {
                Text = fColor.IsEmpty ? string.Empty : fColor.Name;
            }
            else
            {
                Text = fColor.IsEmpty ? string.Empty : Resources.CustomColor;
            }
            Text = string.Format( CultureInfo.InvariantCulture, "{0} ({1})", Resources.Color, Text );
            ToolTipText = Text;
            ImageTransparentColor = Color.Transparent;
            Image previous = base.Image;
            base.Image = image;
            if( previous != null )
                previous.Dispose();
        }

        protected override void OnButtonClick( EventArgs e )
        {
            base.OnButtonClick( e );
            if( fTarget != null && !fColor.IsEmpty )
            {
                FormatCommand command = new FormatCommand();
                command.State.Color = fColor;
                fTarget.ExecuteCommand( command );
            }
        }

        protected override void OnDropDownShow( EventArgs e )
        {
            using( ChooseColor dlg = new ChooseColor() )
            {
                // The popup opens under the button's left edge. If it would pass the right side of
                // the screen's working area, it is aligned to the button's right edge instead.
                Point location = Parent.PointToScreen( new Point( Bounds.X, Bounds.Bottom ) );

                if( location.X + dlg.Width > Screen.GetWorkingArea( location ).Right )
                {
                    location = Parent.PointToScreen( new Point( Bounds.Right - dlg.Width, Bounds.Bottom ) );
                }
                dlg.Colors = NoteSettings.ColorCollection;
                if( DialogResult.OK == dlg.ShowPopup( location ) )
                {
                    // The choice goes to the target only; fColor changes only through Update or
                    // the Color setter.
                    if( dlg.Color != Color.Empty && fTarget != null )
                    {
                        FormatCommand command = new FormatCommand();
                        command.State.Color = dlg.Color;
                        fTarget.ExecuteCommand( command );
                    }
                }
            }
        }

        /// <summary>
        /// Queries the target with a fresh FormatCommand. No target, a failed query or an invalid
        /// colour state all produce Color.Empty.
        /// </summary>
        public void Update( ICommandTarget target )
        {
            fTarget = target;

            Color color = Color.Empty;
            FormatCommand command = new FormatCommand();
            if( fTarget != null && fTarget.GetCommandStatus( command ) )
            {
                if( command.State.ColorValid )
                {
                    color = command.State.Color;
                }
            }
            if( color.ToArgb() != fColor.ToArgb() )
            {
                fColor = color;
                UpdateImage();
            }
            bool enabled = !fColor.IsEmpty;
            if( enabled != Enabled )
            {
                Enabled = enabled;
            }
        }
    }

}
