/*
 * A toolbar button that turns a list format (bullets or numbering) on or off for the paragraphs
 * of the ink command target it is bound to, and shows that target's current list format as its
 * checked state. The host calls Update with the current command target; Update stores it, queries
 * a FormatCommand for status, and sets Checked and Enabled. A click sets the button's format, or
 * None when the paragraphs already have it. The ListStyleButtonType property picks the image and
 * tooltip from resources.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Garviria.OnCourse.Ink.Tools
{
    public class ListStyleButton : ToolStripButton, ICommandSource
    {
        private ICommandTarget fTarget = null;
        private ListStyleButtonType fType = ListStyleButtonType.None;

        public ListStyleButton()
        {
            UpdateImage();
        }

        [DefaultValue(ListStyleButtonType.None)]
        public ListStyleButtonType ListStyleButtonType
        {
            get
            {
                return fType;
            }
            set
            {
                if (!(fType == value))
                {
                    fType = value;
                    UpdateImage();
                }
            }
        }

        private ListFormat ListFormat
        {
            get
            {
                switch (fType)
                {
                    case ListStyleButtonType.Bullets:
                        return ListFormat.Bullet;
                    case ListStyleButtonType.Numbering:
                        return ListFormat.Numbered;
                    default:
                        return ListFormat.None;
                }
            }
        }

        private void UpdateImage()
        {
            switch (fType)
            {
                case ListStyleButtonType.Bullets:
                    Image = Properties.Resources.bullets;
                    ToolTipText = Properties.Resources.Bullets1;
                    break;
                case ListStyleButtonType.Numbering:
                    Image = Properties.Resources.numbering;
                    ToolTipText = Properties.Resources.NumberedList;
                    break;
                default:
                    Image = null;
                    break;
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);

            if (fTarget != null && fType != ListStyleButtonType.None)
            {
                FormatCommand command = new FormatCommand();
                if (fTarget.GetCommandStatus(command))
                {
                    // A second click on a list that already has this format removes it.
                    bool on = command.State.ListFormat == ListFormat && command.State.ListFormatValid;
                    command.State.ListFormat = on ? ListFormat.None : ListFormat;
                    command.State.Mask = FormatFlags.ListFormat;
                    fTarget.ExecuteCommand(command);
                }
            }
        }

        #region ICommandSource Members

        public void Update(ICommandTarget target)
        {
            fTarget = target;

            bool check = false;
            bool enabled = false;

            FormatCommand command = new FormatCommand();
            if (fTarget != null && fTarget.GetCommandStatus(command))
            {
                Format format = command.State;
                enabled = command.IsPropertyEnabled(FormatFlags.ListFormat);
                check = fType != ListStyleButtonType.None && format.ListFormat == ListFormat && format.ListFormatValid && enabled;
            }
            if (check != Checked)
            {
                Checked = check;
            }
            if (enabled != Enabled)
            {
                Enabled = enabled;
            }
        }

        #endregion
    }
}
