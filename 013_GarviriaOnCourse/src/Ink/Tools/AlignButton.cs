/*
 * A toolbar button that applies one text alignment (left, right or center) to the ink command
 * target it is bound to, and shows that target's current alignment as its checked state. The host
 * calls Update with the current command target; Update stores it, queries a FormatCommand for
 * status, and sets Checked and Enabled. OnClick later acts on that stored target. It reads the
 * current format and executes the command only when the alignment differs or is not valid. The
 * AlignButtonType property picks the image and tooltip from resources.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


namespace Garviria.OnCourse.Ink.Tools
{
    public class AlignButton : ToolStripButton, ICommandSource
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support- do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

        /// <summary>
        /// Target last passed to Update; OnClick acts only on it, so a click before the first
        /// Update does nothing.
        /// </summary>
        private ICommandTarget fTarget = null;
        /// <summary>
        /// Which alignment this button stands for; None leaves it without an image and makes clicks
        /// do nothing.
        /// </summary>
        private AlignButtonType fType = AlignButtonType.None;

        public AlignButton()
        {
            InitializeComponent();
            // The type is still None here, so this clears the image until AlignButtonType is
            // assigned.
            UpdateImage();
        }

        [DefaultValue(AlignButtonType.None)]
        public AlignButtonType AlignButtonType
        {
            get
            {
                return fType;
            }
            set
            {
                // Only a real change reloads the image and tooltip resources.
                if (!(fType == value))
                {
                    fType = value;
                    UpdateImage();
                }
            }
        }

        private void UpdateImage()
        {
            switch (fType)
            {
                case AlignButtonType.Left:
                    Image = Properties.Resources.text_align_left;
                    ToolTipText = Properties.Resources.AlignLeft;
                    break;
                case AlignButtonType.Right:
                    Image = Properties.Resources.text_align_right;
                    ToolTipText = Properties.Resources.AlignRight;
                    break;
                case AlignButtonType.Center:
                    Image = Properties.Resources.text_align_center;
                    ToolTipText = Properties.Resources.AlignCenter;
                    break;
                default:
                    // For None only the image is cleared; the tooltip keeps whatever text it had.
                    Image = null;
                    break;
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);

            if (fTarget != null)
            {
                if (fType != AlignButtonType.None)
                {
                    // For Left, Right or Center the switch below replaces this default value.
                    Alignment alignment = new Alignment();
                    switch (fType)
                    {
                        case AlignButtonType.Left:
                            alignment = Garviria.OnCourse.Ink.Alignment.Left;
                            break;
                        case AlignButtonType.Right:
                            alignment = Garviria.OnCourse.Ink.Alignment.Right;
                            break;
                        case AlignButtonType.Center:
                            alignment = Garviria.OnCourse.Ink.Alignment.Center;
                            break;
                    }
                    FormatCommand command = new FormatCommand();
                    // GetCommandStatus fills command.State with the target's current format; a
                    // false result means formatting is unavailable and the click is ignored.
                    if (fTarget.GetCommandStatus(command))
                    {
                        // Skips the command when the target already reports this alignment as
                        // valid; an invalid alignment state forces the alignment to be applied
                        // even if the stored value matches.
                        if (command.State.Alignment != alignment ||
                            !command.State.AlignmentValid)
                        {
                            command.State.Alignment = alignment;
                            // The mask names alignment as the only format property this command
                            // carries.
                            command.State.Mask = FormatFlags.Alignment;
                            fTarget.ExecuteCommand(command);
                        }
                    }
                }
            }
        }

        #region ICommandSource Members

        /// <summary>
        /// Rebinds the button to a new target; a null target leaves both flags false, so the button
        /// ends unchecked and disabled.
        /// </summary>
        public void Update(ICommandTarget target)
        {
            fTarget = target;

            bool check = false;
            bool enabled = false;

            FormatCommand command = new FormatCommand();
            if (fTarget != null && fTarget.GetCommandStatus(command))
            {
                Format format = command.State;
                // Every check below also requires enabled, so a disabled button is never shown
                // checked.
                enabled = command.IsPropertyEnabled(FormatFlags.Alignment);
                switch (fType)
                {
                    case AlignButtonType.Left:
                        check = format.Alignment == Garviria.OnCourse.Ink.Alignment.Left && format.AlignmentValid && enabled;
                        break;
                    case AlignButtonType.Right:
                        check = format.Alignment == Garviria.OnCourse.Ink.Alignment.Right && format.AlignmentValid && enabled;
                        break;
                    case AlignButtonType.Center:
                        check = format.Alignment == Garviria.OnCourse.Ink.Alignment.Center && format.AlignmentValid && enabled;
                        break;
                    default:
                        check = false;
                        break;
                }
            }
            // Assigns only on change, so unchanged state causes no redundant property sets.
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
