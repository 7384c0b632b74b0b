/*
 * Toolbar button that opens the full colour dialog, seeded with the 16 saved NoteSettings colours,
 * and sends the chosen colour to the current target as a FormatCommand. Each accepted colour is
 * also added to that collection. Update only stores the target.
 */
using System;
using System.Windows.Forms;
using Garviria.OnCourse;
using System.Drawing;
using Garviria.OnCourse.Ink.Tools;
using Garviria.OnCourse.Properties;
using Garviria.OnCourse.Notes;

namespace Garviria.OnCourse.Ink.Tools
{
    public class CustomColorButton : ToolStripButton, ICommandSource
    {
        private ICommandTarget fTarget = null;
		
		public CustomColorButton()
		{
			InitializeComponent();

            Image = Resources.palette;

            ToolTipText = Resources.CustomColor1;
            Text = Resources.CustomColor1;
		}
		
		/// <summary>
		/// Assignments are ignored; the palette image is always kept.
		/// </summary>
		public override Image Image
		{
			get { return base.Image; }
			set
			{
				base.Image = Resources.palette;
			}
		}
		
		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			
			Color result = Color.Empty;
			
			using( ColorDialog dialog = new ColorDialog() )
			{
				dialog.FullOpen = true;
				dialog.AnyColor = true;

                int[] customColors = new int[16];

                // Reads indexes 0 to 15, so ColorCollection must hold at least 16 entries;
                // ColorDialog takes them as Win32 colour values.
                for (int i=0; i < 16; i++)
                {
                    customColors[i] = ColorTranslator.ToWin32(NoteSettings.ColorCollection[i]);
                }
                dialog.CustomColors = customColors;
				if( dialog.ShowDialog( Parent ) == DialogResult.OK )
				{
					result = dialog.Color;
                    NoteSettings.ColorCollection.Add(result);
				}
		    }
			
			// result stays Color.Empty when the dialog is cancelled, so nothing is sent.
			if( fTarget != null && !result.IsEmpty )
			{
				FormatCommand cmdFormat = new FormatCommand();
				
				cmdFormat.State.Color = result;
				
				fTarget.ExecuteCommand( cmdFormat );
			}
		}
		
		public void Update( ICommandTarget target )
		{
			fTarget = target;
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

        protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {components.Dispose();}
			base.Dispose(disposing);
		}
	}
}
