/*
 * A toolbar button that maps a CommandButtonType to an icon, tooltip and Command, runs that
 * command on the ICommandTarget it was last given, and enables itself from that target's status
 * (Paste always).
 * The owner calls Update with the current target, which both stores the target and refreshes
 * Enabled; clicks do nothing until Update has supplied a non-null target. Zoom types build a new
 * ZoomCommand for every click and status check instead of reusing the stored one.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Garviria.OnCourse.Properties;

namespace Garviria.OnCourse.Ink.Tools
{
	/// <summary>
	/// This control represents a button that executes a specified command on a target.  
	/// The target will eventually be a tool set, i.e. the notes editor, text control, etc.
	/// The CommandButton should display an image that indicates its function and then do
	/// what it can do to avoid having to do any special functionality based on its location
	/// in the Expression.  
	/// 
	/// By using this style for creating buttons, you can easily change the image in the case
	/// of color changes that may need to occur in the software, or to accomodate different
	/// languages.
	/// </summary>
	public class CommandButton : ToolStripButton, ICommandSource
	{
		/// <summary>
		/// Set only by Update; while null the button stays disabled and clicks are ignored.
		/// </summary>
		private ICommandTarget fTarget = null;
		private CommandButtonType fType = CommandButtonType.None;
		/// <summary>
		/// Kept in step with fType by UpdateType; null for None and any unmapped value.
		/// </summary>
		private Command fCommand = null;
		private System.ComponentModel.IContainer components = null;

		public CommandButton() : base()
		{
			InitializeComponent();
			// Applies the None defaults: no image, an empty tooltip and no command.
			UpdateType();
		}

		public Command Command
		{
			get { return fCommand; }
		}

		[DefaultValue(CommandButtonType.None)]
		public CommandButtonType CommandButtonType
		{
			get { return fType; }
			set 
			{
				// Only a changed value rebuilds the image, tooltip and command.
				if (value != fType)
				{
					fType = value;
					UpdateType();
				}
			}
		}

		private void UpdateType()
		{
			switch (fType)
			{
				case CommandButtonType.Cut:
					Image = Resources.cut;
					ToolTipText = Resources.Cut1;
					fCommand = new CutCommand();
					break;

				case CommandButtonType.Copy:
					Image = Resources.copy;
					ToolTipText = Resources.Copy1;
					fCommand = new CopyCommand();
					break;

				case CommandButtonType.Paste:
					Image = Resources.paste;
					ToolTipText = Resources.Paste1;
					fCommand = new PasteCommand();
					break;

				case CommandButtonType.Delete:
					Image = Resources.delete2;
					ToolTipText = Resources.Delete;
					fCommand = new DeleteCommand();
					break;

				case CommandButtonType.Undo:
					Image = Resources.undo;
					ToolTipText = Resources.Undo1;
					fCommand = new UndoCommand();
					break;

				case CommandButtonType.Redo:
					Image = Resources.redo;
					ToolTipText = Resources.Redo1;
					fCommand = new RedoCommand();
					break;

				case CommandButtonType.Find:
					Image = Resources.find_selection;
					ToolTipText = Resources.Find;
					fCommand = new FindCommand();
					break;

				case CommandButtonType.ConvertToText:
					Image = Resources.converttotext;
					ToolTipText = Resources.ConvertToText2;
					fCommand = new ConvertToTextCommand();
					break;

				case CommandButtonType.FitToPage:
					Image = Resources.fit_to_size;
					ToolTipText = Resources.FitToPage;
					fCommand = new FitToPageCommand();
					break;

				case CommandButtonType.FitToWidth:
					Image = Resources.layout_horizontal;
					ToolTipText = Resources.FitToWidth;
					fCommand = new FitToWidthCommand();
					break;

				case CommandButtonType.FitToHeight:
					Image = Resources.layout_vertical;
					ToolTipText = Resources.FitToHeight;
					fCommand = new FitToHeightCommand();
					break;

				case CommandButtonType.Save:
					Image = Resources.disk_blue;
					ToolTipText = Resources.Save;
					fCommand = new SaveCommand();
					break;

				case CommandButtonType.ZoomIn:
					Image = Resources.zoom_in;
					ToolTipText = Resources.ZoomIn1;
					// Both zoom types use the same command class, and the direction is set by
					// calling ZoomIn or ZoomOut on it.
					ZoomCommand zoomIn = new ZoomCommand();
					zoomIn.ZoomIn();
					fCommand = zoomIn;
					break;

				case CommandButtonType.ZoomOut:
					Image = Resources.zoom_out;
					ToolTipText = Resources.ZoomOut1;
					ZoomCommand zoomOut = new ZoomCommand();
					zoomOut.ZoomOut();
					fCommand = zoomOut;
					break;
				// None and any value without a case clear the image, tooltip and command, which
				// keeps the button disabled in Update.
				default:
					Image = null;
					ToolTipText = string.Empty;
					fCommand = null;
					break;
			}
		}

		protected override void OnClick(EventArgs e)
		{
			// Base first, so Click subscribers run before the command is sent.
			base.OnClick (e);
			if (fTarget != null && fCommand != null)
			{
				// A new zoom command with its direction set is sent on each click rather than the
				// stored fCommand.
				if (fType == CommandButtonType.ZoomIn)
				{
					ZoomCommand zoom = new ZoomCommand();
					zoom.ZoomIn();
					fTarget.ExecuteCommand(zoom);
				}
				else if (fType == CommandButtonType.ZoomOut)
				{
					ZoomCommand zoom = new ZoomCommand();
					zoom.ZoomOut();
					fTarget.ExecuteCommand(zoom);
				}
				else
				{
					fTarget.ExecuteCommand(fCommand);
				}
			}
		}

		#region ICommandSource Members

		public void Update (ICommandTarget target)
		{
			fTarget = target;
			// Starts from the current state so Enabled is written only when it actually changes.
			bool enabled = Enabled;
			if (fTarget != null && fCommand != null)
			{
				if (fType == CommandButtonType.ZoomIn)
				{
					ZoomCommand zoomIn = new ZoomCommand();
					zoomIn.ZoomIn();
					// A zoom direction is enabled only when the target accepts the command and the
					// command reports it can still zoom that way.
					enabled = fTarget.GetCommandStatus(zoomIn) && zoomIn.CanZoomIn;
				}
				else if (fType == CommandButtonType.ZoomOut)
				{
					ZoomCommand zoomOut = new ZoomCommand();
					zoomOut.ZoomOut();
					enabled = fTarget.GetCommandStatus(zoomOut) && zoomOut.CanZoomOut;
				}
				else
				{
					// Paste stays enabled without asking the clipboard, which Mono reads through an
					// X event loop of its own that took a Ctrl chord's keys ahead on each idle pass;
					// the paste itself looks for something to paste.
					enabled = fType == CommandButtonType.Paste || fTarget.GetCommandStatus(fCommand);
				}
			}
			else
			{
				// No target or no command always leaves the button disabled.
				enabled = false;
			}

			// Enabled is set only when the computed state differs from the current one.
			if (enabled != Enabled)
				Enabled = enabled;
		}

		#endregion

		#region Component Designer generated code
		protected override void Dispose(bool disposing)
		{

			if ( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support</summary>
		///<remarks>do not modify this method with the code editor.
		///</remarks>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
