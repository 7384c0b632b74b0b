/*
 * Toolbar toggle for one text style (bold, italic or underline), chosen by Style, which sets both
 * the icon and tooltip and which format flag a click flips. The owner calls Update with the
 * current command target; Update stores it and refreshes Enabled and Checked from that target's
 * format. OnClick reads the target's format again, inverts the chosen flag and sends it back
 * through ExecuteCommand. Clicks do nothing until Update has supplied a non-null target.
 */
using Garviria.OnCourse.Ink.Tools;
using System;
using System.Windows.Forms;
using Garviria.OnCourse;
using System.Drawing;
using Garviria.OnCourse.Properties;
using Garviria.OnCourse.Ink;
using System.ComponentModel;
using System.Reflection;

namespace Garviria.OnCourse.Ink.Tools
{
    public class StyleButton : ToolStripButton, ICommandSource
    {
        protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {components.Dispose();}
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
		}
		
		private System.ComponentModel.IContainer components = null;
		#endregion

        private StyleButtonStyle fStyle = StyleButtonStyle.Bold;
		/// <summary>
		/// Set only by Update; while null, clicks have no effect.
		/// </summary>
		private ICommandTarget fTarget = null;
		
		public StyleButton()
		{
			InitializeComponent();
			
			UpdateImage();
		}

        [ DefaultValue( StyleButtonStyle.Bold ) ]
        public StyleButtonStyle Style
		{
            get { return fStyle; }
            set
			{
                if( fStyle != value )
				{
                    fStyle = value;
					UpdateImage();
				}
			}
		}
		
		/// <summary>
		/// The setter discards every assigned value, so the image changes only through Style, via
		/// UpdateImage writing base.Image directly.
		/// </summary>
		[ Localizable( false ) ]
		public override Image Image
		{
			get { return base.Image; }
			set { }
		}
		
		private void UpdateImage()
		{
			switch( fStyle )
			{
			    case StyleButtonStyle.Bold:
					base.Image = I18N.GetLocalizedImage( "Garviria.OnCourse.Resources.bold.png", Assembly.GetCallingAssembly() );
					ToolTipText = Resources.Bold1;
					break;
			    case StyleButtonStyle.Italic:
					base.Image = I18N.GetLocalizedImage( "Garviria.OnCourse.Resources.italic.png", Assembly.GetCallingAssembly() );
					ToolTipText = Resources.Italic1;
					break;
			    case StyleButtonStyle.Underline:
					base.Image = I18N.GetLocalizedImage( "Garviria.OnCourse.Resources.underline.png", Assembly.GetCallingAssembly() );
					ToolTipText = Resources.Underline2;
					break;
			}
		}
		
		protected override void OnClick( EventArgs e )
        {
			base.OnClick( e );
			
			if( fTarget != null )
			{
				FormatCommand cmdFormat = new FormatCommand();
				
				// GetCommandStatus fills cmdFormat.State with the target's current format; a false
				// return means formatting isn't available, and nothing is sent.
				if( fTarget.GetCommandStatus( cmdFormat ) )
				{
					switch( fStyle )
					{
					    // The flag is inverted from the current state, so clicking on bold text
					    // clears bold; Mask names the single property being changed.
					    case StyleButtonStyle.Bold: 
							cmdFormat.State.Bold = !cmdFormat.State.Bold;
							cmdFormat.State.Mask = FormatFlags.Bold;
							break;
					    case StyleButtonStyle.Italic: 
							cmdFormat.State.Italic = !cmdFormat.State.Italic;
							cmdFormat.State.Mask = FormatFlags.Italic;
							break;
					    case StyleButtonStyle.Underline: 
							cmdFormat.State.Underline = !cmdFormat.State.Underline;
							cmdFormat.State.Mask = FormatFlags.Underline;
							break;
					}
					
					fTarget.ExecuteCommand( cmdFormat );
				}
			}
		}
		
		public void Update( ICommandTarget target )
        {
			fTarget = target;
			bool value = false;
			bool enabled = false;
			
			if( fTarget != null )
			{
				FormatCommand cmdFormat = new FormatCommand();
				
				if( fTarget.GetCommandStatus( cmdFormat ) )
				{
					Format state = cmdFormat.State;
					
					switch( fStyle )
					{
					    case StyleButtonStyle.Bold: 
							enabled = cmdFormat.IsPropertyEnabled( FormatFlags.Bold );
							// Checked only when the flag is set, valid and enabled; for example,
							// Bold true with BoldValid false leaves the button unchecked.
							value = ( state.Bold && state.BoldValid ) ? enabled : false;
							break;
					    case StyleButtonStyle.Italic: 
							enabled = cmdFormat.IsPropertyEnabled( FormatFlags.Italic );
							value = ( state.Italic && state.ItalicValid ) ? enabled : false;
							break;
					    case StyleButtonStyle.Underline: 
							enabled = cmdFormat.IsPropertyEnabled( FormatFlags.Underline );
							value = ( state.Underline && state.UnderlineValid ) ? enabled : false;
							break;
					}
				}
			}

			// Assigning only on change avoids setting the properties again on every Update.
			if( enabled != Enabled ) { Enabled = enabled; }
			if( value != Checked ) { Checked = value; }
		}
	}
}
