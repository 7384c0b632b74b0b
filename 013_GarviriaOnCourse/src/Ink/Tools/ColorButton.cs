/*
 * Toolbar button that shows a swatch of its color and, when clicked, sends a format command with
 * that color to the current command target. Update records the target, enables the button only
 * when a color is set, and checks it when the target's current color has the same ARGB value.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Garviria.OnCourse.Ink.Tools
{
	public class ColorButton : ToolStripButton, ICommandSource
	{
		private System.ComponentModel.IContainer components = null;

		public ColorButton()
		{
			InitializeComponent();
			UpdateImage();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

		public ICommandTarget fTarget = null;
		public Color fColor = Color.Empty;

		[ DefaultValue("Empty") ]
		public Color Color {
			get {
				return fColor;
			}
			set {
				// Compares ARGB values, so Color.Red and a custom color of the same value count as
				// equal and cause no redraw.
				if( value.ToArgb() != fColor.ToArgb() )
				{
					fColor = value;
					UpdateImage();
				}
			}
		}

		public override Image Image {
			get {
				return base.Image;
			}
			set {
				// Any assigned image is ignored; the swatch is always rebuilt from Color.
				UpdateImage();
			}
		}

		private void UpdateImage()
		{
			Image b = new Bitmap( 16, 16 );

			using( Graphics g = Graphics.FromImage( b ) )
			{
				// A 12x12 fill at (2,2) inside a 16x16 bitmap.
				Rectangle r = new Rectangle( 2, 2, 12, 12 );
				using( SolidBrush brush = new SolidBrush( fColor ) )
					g.FillRectangle( brush, r );
				r.Inflate( 1, 1 );
				// Inflated to (1,1,14,14) and then shrunk to 13x13, because DrawRectangle covers
				// width + 1 pixels; the border therefore lands on pixels 1 to 14 around the fill.
				r.Width -= 1;
				r.Height -= 1;
				g.DrawRectangle( Pens.DarkGray, r );
			}

			if( fColor.IsNamedColor )
			{
				// Named colors show their name, custom colors a resource string, and an empty
				// color shows no text.
				Text = fColor.IsEmpty ? String.Empty : fColor.Name;
			}
			else
			{
				Text = fColor.IsEmpty ? String.Empty : OnCourse.Properties.Resources.CustomColor;
			}

			ToolTipText = Text;

			ImageTransparentColor = Color.Transparent;
			Image old = base.Image;
			base.Image = b;
			// The previous bitmap is disposed only after the new one is in place.
			if( old != null )
				old.Dispose();
		}

		protected override void OnClick( EventArgs e )
		{
			base.OnClick( e );

			// With no target or an empty color the click does nothing beyond the base behavior.
			if( fTarget != null && !fColor.IsEmpty )
			{
				FormatCommand s = new FormatCommand();
				s.State.Color = fColor;
				fTarget.ExecuteCommand( s );
			}
		}


		#region ICommandSource Members

		public void Update( ICommandTarget target )
		{
			fTarget = target;

			FormatCommand cmd = new FormatCommand();
			System.Drawing.Color live = Color.Empty;

			if( fTarget != null
				&& fTarget.GetCommandStatus( cmd ) )
			{
				if( cmd.State.ColorValid )
				{
					live = cmd.State.Color;
				}
			}

			// Assigned only when the value changes.
			if( Enabled != !fColor.IsEmpty )
			{
				Enabled = !fColor.IsEmpty;
			}

			// When the target reports no valid color, live stays empty and the button is never
			// checked.
			bool check = ( fColor.ToArgb() == live.ToArgb() ) && !live.IsEmpty;

			if( check != this.Checked )
			{
				this.Checked = check;
			}
		}

		#endregion
	}
}
