/*
 * Builds a fixed tool strip for character and paragraph format: font name and size boxes, bold,
 * italic and underline, the text colour, then left, center and right alignment and bullets and
 * numbering. As a command source, it passes Update(target) on to each item that is itself a
 * command source, so every item refreshes against the same target.
 */
using System.Windows.Forms;

namespace Garviria.OnCourse.Ink.Tools
{
	public class FormatToolStrip : ToolStrip, ICommandSource
	{
		public FormatToolStrip()
		{
			I18N.LocalizeControl(this);
			this.Items.Add(new FontNameCombo());
			this.Items.Add(new FontSizeCombo());
			this.Items.Add(new ToolStripSeparator());
			foreach (StyleButtonStyle style in new StyleButtonStyle[] { StyleButtonStyle.Bold, StyleButtonStyle.Italic, StyleButtonStyle.Underline })
			{
				StyleButton button = new StyleButton();
				button.Style = style;
				button.DisplayStyle = ToolStripItemDisplayStyle.Image;
				this.Items.Add(button);
			}
			ColorSplitButton color = new ColorSplitButton();
			color.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.Items.Add(color);
			this.Items.Add(new ToolStripSeparator());
			foreach (AlignButtonType type in new AlignButtonType[] { AlignButtonType.Left, AlignButtonType.Center, AlignButtonType.Right })
			{
				AlignButton button = new AlignButton();
				button.AlignButtonType = type;
				button.DisplayStyle = ToolStripItemDisplayStyle.Image;
				this.Items.Add(button);
			}
			foreach (ListStyleButtonType type in new ListStyleButtonType[] { ListStyleButtonType.Bullets, ListStyleButtonType.Numbering })
			{
				ListStyleButton button = new ListStyleButton();
				button.ListStyleButtonType = type;
				button.DisplayStyle = ToolStripItemDisplayStyle.Image;
				this.Items.Add(button);
			}
		}

		#region ICommandSource Members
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
