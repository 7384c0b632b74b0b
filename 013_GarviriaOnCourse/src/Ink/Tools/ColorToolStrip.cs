/*
 * Colour palette strip with one ColorButton per entry in the note colour collection, plus an
 * optional custom-colour button at the end. Buttons are created when the control is created.
 * fButtons keeps them at the same indices as the collection, so a ColorChanged event can repaint
 * one button by index. Clicking a button sends its colour to the current target as a
 * FormatCommand, and Update records that target and checks the button matching its current colour.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace Garviria.OnCourse.Ink.Tools
{
	public class ColorToolStrip : ToolStrip, ICommandSource
	{
		private ICommandTarget fTarget = null;
		private List<ColorButton> fButtons = new List<ColorButton>();
		private CustomColorButton fCustomButton = null;
		private bool fShowCustomButton = true;

		private System.ComponentModel.IContainer components = null;

		public ColorToolStrip()
		{
			InitializeComponent();
			I18N.LocalizeControl(this);
		}

		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			for (int i = 0; i < Notes.NoteSettings.ColorCollection.Count; i++)
			{
				Color color = Notes.NoteSettings.ColorCollection[i];
				// Separators go before entries 8 and 12, giving groups of 8, 4 and the rest.
				if ((i == 8) || (i == 12))
				{
					Items.Add(new ToolStripSeparator());
				}
				ColorButton button = new ColorButton();
				button.Color = color;
				button.DisplayStyle = ToolStripItemDisplayStyle.Image;
				button.Click += ColorButton_Click;
				Items.Add(button);
				fButtons.Add(button);
			}
			if (fShowCustomButton)
			{
				fCustomButton = new CustomColorButton();
				fCustomButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
				Items.Add(fCustomButton);
			}
			// Sized to its new buttons: Mono's tool strip panel lays a strip out again only when
			// its size changes, not when buttons are added after it was placed.
			Size = GetPreferredSize(Size.Empty);
			// This subscription is removed again by PerformDispose, which Dispose calls.
			Notes.NoteSettings.ColorCollection.ColorChanged += ColorCollection_ColorChanged;
		}

		private void PerformDispose()
		{
			Notes.NoteSettings.ColorCollection.ColorChanged -= ColorCollection_ColorChanged;
		}

		[DefaultValue(true)]
		public bool ShowCustomButton
		{
			get
			{
				return fShowCustomButton;
			}
			set
			{
				if (fShowCustomButton != value)
				{
					fShowCustomButton = value;
					if (value && Items.Count > 0)
					{
						fCustomButton = new CustomColorButton();
						Items.Add(fCustomButton);
					}
					else if (fCustomButton != null)
					{
						Items.Remove(fCustomButton);
						fCustomButton.Dispose();
						fCustomButton = null;
					}
				}
			}
		}

		private void ColorCollection_ColorChanged(object sender, ColorChangedEventArgs e)
		{
			// Indices beyond the created buttons are ignored.
			if ((e.Index >= 0) && (e.Index < fButtons.Count))
			{
				ColorButton button = fButtons[e.Index];
				button.Color = Notes.NoteSettings.ColorCollection[e.Index];
			}
		}

		private void ColorButton_Click(object sender, EventArgs e)
		{
			ColorButton button = sender as ColorButton;
			// A button whose colour is empty sends nothing.
			if (fTarget != null && button != null && !button.Color.IsEmpty)
			{
				FormatCommand command = new FormatCommand();
				command.State.Color = button.Color;
				fTarget.ExecuteCommand(command);
			}
		}

		#region ICommandSource Members

		public void Update(ICommandTarget target)
		{
			fTarget = target;
			if (fCustomButton != null)
			{
				fCustomButton.Update(target);
			}
			FormatCommand command = new FormatCommand();
			// The colour stays empty when there is no target, when the target reports no status,
			// or when its colour is not valid; in those cases no button is checked.
			Color color = Color.Empty;
			if (fTarget != null && fTarget.GetCommandStatus(command))
			{
				if (command.State.ColorValid)
				{
					color = command.State.Color;
				}
				else
				{
					color = Color.Empty;
				}
			}
			foreach (ColorButton button in fButtons)
			{
				Color buttonColor = button.Color;
				// Colours compare by ARGB, so a named colour matches an equal unnamed one; buttons
				// with an empty colour are disabled.
				button.Checked = buttonColor.ToArgb() == color.ToArgb() && !color.IsEmpty;
				button.Enabled = (!buttonColor.IsEmpty);
			}
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			PerformDispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ColorToolStrip
			// 
			this.ResumeLayout(false);
		}
	}
}
