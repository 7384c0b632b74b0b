/*
 * Font-family combo box on a tool strip that shows the active editor's font and applies a picked
 * font to it. Update loads the installed font names once, swaps the command target, and reads the
 * target's format to show its font and enabled state. While Update runs, fIgnoreChange is set so
 * that its own Text change is not sent back as a command. A user choice, by list or by Enter,
 * becomes a FormatCommand carrying the name, and Ctrl+Shift+F in the target's nested Scribble
 * moves focus here.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Text;

namespace Garviria.OnCourse.Ink.Tools
{
	public class FontNameCombo : ToolStripComboBox, ICommandSource
	{
		protected override void Dispose(bool disposing)
		{
			if (disposing && fTarget is Control)
			{
				Scribble scribble = FindScribble(fTarget as Control);
				if (scribble != null)
				{
					scribble.KeyDown -= Scribble_KeyDown;
				}
			}
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

		private System.ComponentModel.IContainer components = null;

		private ICommandTarget fTarget = null;
		private bool fLoadedFonts = false;
		private bool fIgnoreChange = false;

		public FontNameCombo()
		{
			InitializeComponent();
			this.AutoSize = false;
			this.AutoCompleteMode = AutoCompleteMode.Append;
			this.AutoCompleteSource = AutoCompleteSource.ListItems;
		}

		/// <summary>
		/// The requested size is ignored: the width always comes from SetSize and the height stays
		/// as it is.
		/// </summary>
		public override Size Size
		{
			get
			{
				return base.Size;
			}
			set
			{
				SetSize();
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (!e.Handled && (e.KeyData == Keys.Return))
			{
				// Only an exact item match is selected, which sends the font through
				// OnSelectedIndexChanged; focus then returns to the target either way.
				int index = Items.IndexOf(Text);
				if (index >= 0)
				{
					SelectedIndex = index;
				}
				if (fTarget is Control)
				{
					(fTarget as Control).Focus();
				}
			}
		}

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged(e);
			// No command goes out before the fonts are loaded or while Update is writing Text.
			if (fTarget != null && fLoadedFonts && !fIgnoreChange)
			{
				FormatCommand command = new FormatCommand();
				command.State.FontName = Text;
				fTarget.ExecuteCommand(command);
				// Focus stays here while the list is open, so the user can keep browsing.
				if (!DroppedDown && fTarget is Control)
				{
					(fTarget as Control).Focus();
				}
			}
		}

		private void LoadFonts()
		{
			if (!fLoadedFonts)
			{
				System.Drawing.Text.InstalledFontCollection col = new System.Drawing.Text.InstalledFontCollection();
				foreach (FontFamily family in col.Families)
				{
					Items.Add(family.Name);
				}
				fLoadedFonts = true;
			}
		}

		private Scribble FindScribble(Control control)
		{
			// Depth-first search that returns the first Scribble found in child order, or null.
			foreach (Control child in control.Controls)
			{
				if (child is Scribble)
				{
					return child as Scribble;
				}
				else if (child.Controls.Count > 0)
				{
					Scribble childScribble = FindScribble(child);
					if (childScribble != null)
					{
						return childScribble;
					}
				}
			}
			return null;
		}

		protected override void OnParentChanged(ToolStrip oldParent, ToolStrip newParent)
		{
			base.OnParentChanged(oldParent, newParent);
			SetSize();
		}

		private void SetSize()
		{
			if (Parent != null)
			{
				// The width fits the sample text "Times New Roman" in this control's font plus one
				// vertical scroll bar, and is only set once a parent exists.
				using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
				{
					int width = (int)(graphics.MeasureString("Times New Roman", this.Font).Width + SystemInformation.VerticalScrollBarWidth);
					base.Size = new Size(width, Height);
				}
			}
		}

		#region ICommandSource Members

		public void Update(ICommandTarget target)
		{
			if (!fLoadedFonts)
			{
				LoadFonts();
			}
			fIgnoreChange = true;

			// The KeyDown hook moves from the old target's Scribble to the new one, so only the
			// current editor's shortcut reaches this combo.
			if (fTarget != target)
			{
				if (fTarget is Control)
				{
					Scribble scribble = FindScribble(fTarget as Control);
					if (scribble != null)
					{
						scribble.KeyDown -= Scribble_KeyDown;
					}
				}
				fTarget = target;
				if (fTarget is Control)
				{
					Scribble scribble = FindScribble(fTarget as Control);
					if (scribble != null)
					{
						scribble.KeyDown += Scribble_KeyDown;
					}
				}
			}

			// While the user is typing or the list is open, the shown name is not overwritten.
			if (fTarget != null && !Focused && !DroppedDown)
			{
				FormatCommand command = new FormatCommand();
				fTarget.GetCommandStatus(command);

				Format format = command.State;
				// When the target reports no valid font name, the box shows empty text.
				string fontName = "";
				if (format.FontNameValid)
				{
					fontName = format.FontName;
				}
				if (fontName != Text)
				{
					Text = fontName;
				}

				bool enabled = command.IsPropertyEnabled(FormatFlags.FontName);
				if (enabled != Enabled)
				{
					Enabled = enabled;
				}
			}

			fIgnoreChange = false;
		}

		private void Scribble_KeyDown(object sender, KeyEventArgs e)
		{
			if (!e.Handled && (e.KeyData == (Keys.F | Keys.Control | Keys.Shift)))
			{
				Focus();
			}
		}

		#endregion
	}
}
