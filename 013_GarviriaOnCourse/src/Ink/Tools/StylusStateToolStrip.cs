/*
 * Builds the ink tool strip in this order: an optional save button and separator, then mouse, pen,
 * second writing-instrument, eraser, lasso and optional shapes buttons. The strip holds no editor
 * state of its own. Update hands the active command target to every item that is an
 * ICommandSource, so each button refreshes its own checked and enabled look. The two Show
 * properties add or remove their buttons after construction.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace Garviria.OnCourse.Ink.Tools
{
	public class StylusStateToolStrip : ToolStrip, ICommandSource
	{
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			//
			// StylusStateToolStrip
			//
			this.ResumeLayout(false);

		}

		private System.ComponentModel.IContainer components = null;



		/// <summary>
		/// Both flags start true and are read in the constructor before anything can change them,
		/// so the save and shapes buttons are always built first; the properties remove them later.
		/// </summary>
		private bool fShowSaveButton = true;
		private CommandButton fSaveButton = null;

		private bool fShowShapeButton = true;
		private StylusStateButton fShapeButton = null;

		public StylusStateToolStrip()
		{
			InitializeComponent();
			I18N.LocalizeControl(this);

			if (fShowSaveButton)
			{
				fSaveButton = new CommandButton();
				fSaveButton.CommandButtonType = CommandButtonType.Save;
				fSaveButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
				Items.Add(fSaveButton);
				Items.Add(new ToolStripSeparator());
			}
			StylusStateButton stylusButton = null;
			WritingInstrumentSplitButton writeButton = null;

			stylusButton = new StylusStateButton();
			stylusButton.StylusStateButtonType = StylusStateButtonType.Mouse;
			Items.Add(stylusButton);
			// The two WritingInstrumentSplitButton items differ only by Pen: true for the first,
			// false for the second.
			writeButton = new WritingInstrumentSplitButton();
			writeButton.Pen = true;
			Items.Add(writeButton);
			writeButton = new WritingInstrumentSplitButton();
			writeButton.Pen = false;
			Items.Add(writeButton);
			Items.Add(new EraserSplitButton());
			stylusButton = new StylusStateButton();
			stylusButton.StylusStateButtonType = StylusStateButtonType.Lasso;
			Items.Add(stylusButton);
			if (fShowShapeButton)
			{
				stylusButton = new StylusStateButton();
				stylusButton.StylusStateButtonType = StylusStateButtonType.Shapes;
				Items.Add(stylusButton);
				fShapeButton = stylusButton;
			}
		}

		[DefaultValue(true)]
		public bool ShowSaveButton
		{
			get
			{
				return fShowSaveButton;
			}
			set
			{
				if (fShowSaveButton != value)
				{
					fShowSaveButton = value;
					// A re-enabled save button and its separator are put back at the front,
					// ahead of the existing items.
					if (value && Items.Count > 0)
					{
						fSaveButton = new CommandButton();
						fSaveButton.CommandButtonType = CommandButtonType.Save;
						fSaveButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
						Items.Insert(0, fSaveButton);
						Items.Insert(1, new ToolStripSeparator());
					}
					else if (fSaveButton != null)
					{
						// RemoveAt(0) drops whatever item now sits first; in the constructor's
						// order that is the separator that followed the save button.
						Items.Remove(fSaveButton);
						Items.RemoveAt(0);
					}
				}
			}
		}

		[DefaultValue(true)]
		public bool ShowShapeButton
		{
			get
			{
				return fShowShapeButton;
			}
			set
			{
				if (fShowShapeButton != value)
				{
					fShowShapeButton = value;
					if (value && Items.Count > 0)
					{
						fShapeButton = new StylusStateButton();
						fShapeButton.StylusStateButtonType = StylusStateButtonType.Shapes;
						Items.Add(fShapeButton);
					}
					else if (fShapeButton != null)
					{
						Items.Remove(fShapeButton);
					}
				}
			}
		}

		#region ICommandSource Members

		public void Update(ICommandTarget target)
		{
			foreach (ToolStripItem item in Items)
			{
				// Separators and other items without ICommandSource are skipped.
				if (item is ICommandSource)
				{
					(item as ICommandSource).Update(target);
				}
			}
		}

		#endregion
	}
}
