/*
 * Builds a fixed tool strip of image-only command buttons: cut, copy, paste, delete, undo and
 * redo, then a separator, then find and convert-to-text. As a command source, it passes
 * Update(target) on to each item that is itself a command source, so every button refreshes
 * against the same target.
 */
using System.Windows.Forms;

namespace Garviria.OnCourse.Ink.Tools
{
	public class EditToolStrip : ToolStrip, ICommandSource
	{
		private System.ComponentModel.IContainer components = null;

		public EditToolStrip()
		{
			InitializeComponent();
			I18N.LocalizeControl(this);
			CommandButton item = null;

			// Each button's command comes from CommandButtonType, and the Image display style
			// shows the button without text.
			item                       = new CommandButton();
			item.CommandButtonType     = CommandButtonType.Cut;
			item.DisplayStyle          = ToolStripItemDisplayStyle.Image;
			this.Items.Add(item);

			item                       = new CommandButton();
			item.CommandButtonType     = CommandButtonType.Copy;
			item.DisplayStyle          = ToolStripItemDisplayStyle.Image;
			this.Items.Add(item);

			item                       = new CommandButton();
			item.CommandButtonType     = CommandButtonType.Paste;
			item.DisplayStyle          = ToolStripItemDisplayStyle.Image;
			this.Items.Add(item);

			item                       = new CommandButton();
			item.CommandButtonType     = CommandButtonType.Delete;
			item.DisplayStyle          = ToolStripItemDisplayStyle.Image;
			this.Items.Add(item);

			item                       = new CommandButton();
			item.CommandButtonType     = CommandButtonType.Undo;
			item.DisplayStyle          = ToolStripItemDisplayStyle.Image;
			this.Items.Add(item);

			item                       = new CommandButton();
			item.CommandButtonType     = CommandButtonType.Redo;
			item.DisplayStyle          = ToolStripItemDisplayStyle.Image;
			this.Items.Add(item);

			// Separates the clipboard and history commands from find and convert-to-text. The
			// separator is not a command source, so Update skips it.
			this.Items.Add(new ToolStripSeparator());

			item                       = new CommandButton();
			item.CommandButtonType     = CommandButtonType.Find;
			item.DisplayStyle          = ToolStripItemDisplayStyle.Image;
			this.Items.Add(item);

			item                       = new CommandButton();
			item.CommandButtonType     = CommandButtonType.ConvertToText;
			item.DisplayStyle          = ToolStripItemDisplayStyle.Image;
			this.Items.Add(item);
		}

		#region Cleanup
		
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// EditToolStrip
			// 
			this.ResumeLayout( false );
		}
		#endregion

		#region ICommandSource Members

		/// <summary>
		/// Takes the current command target and lets each button refresh itself; the strip never
		/// checks command status directly.
		/// </summary>
		public void Update(ICommandTarget target)
		{
			foreach (ToolStripItem item in this.Items)
			{
				if (item is ICommandSource)
				{
					(item as ICommandSource).Update(target);
				}
			}
		}

		#endregion
	}
}
