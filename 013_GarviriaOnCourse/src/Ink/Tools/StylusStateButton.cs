/*
 * A toolbar button whose configured type picks its image, tooltip and a stylus mode object.
 * Clicking the button stores that mode object in the shared NoteSettings.StylusState. Update
 * checks the button only when the shared mode belongs to the class that matches its type, so one
 * click on any button re-checks every button of this kind on the next update pass.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Drawing.Design;

using Garviria.OnCourse.Notes;

namespace Garviria.OnCourse.Ink.Tools {
    public class StylusStateButton : ToolStripButton, ICommandSource {
        public StylusStateButton() {
            InitializeComponent();
            UpdateButton();
        }

        private IContainer components = null;

        /// <summary>
        /// This flag is shared by all buttons and is read only when UpdateButton handles the Mouse
        /// type. Set it before assigning the type, because changing it later does not refresh
        /// existing buttons.
        /// </summary>
        private static bool sDarkBackground = false;

        /// <summary>
        /// Built once by UpdateButton. Every click hands this same instance to the shared settings.
        /// </summary>
        private StylusMode fMode = null;
        private StylusStateButtonType fType = StylusStateButtonType.None;

        public static bool DarkBackground {
            get { return sDarkBackground; }
            set { sDarkBackground = value; }
        }

        public StylusStateButtonType StylusStateButtonType {
            get { return fType; }
            set {
                // Assigning the current type again does nothing, so reassigning it will not pick
                // up a later DarkBackground change.
                if (fType != value) {
                    fType = value;
                    UpdateButton();
                }
            }
        }

        /// <summary>
        /// The constructor calls this while the type is None, which leaves Image and the mode null
        /// until a type is assigned.
        /// </summary>
        void UpdateButton() {
            switch (fType) {
                case StylusStateButtonType.Mouse:
                    if (sDarkBackground)
                        this.Image = Properties.Resources.text_white;
                    else
                        this.Image = Properties.Resources.text;

                    this.ToolTipText = Properties.Resources.Mouse;
                    fMode = new MouseMode();
                    break;
                case StylusStateButtonType.Lasso:
                    this.Image = Properties.Resources.lasso;
                    this.ToolTipText = Properties.Resources.Lasso1;
                    fMode = new LassoMode();
                    break;
                case StylusStateButtonType.Shapes:
                    this.Image = Properties.Resources.shapes;
                    this.ToolTipText = Properties.Resources.Shape1;
                    fMode = new ShapeMode();
                    break;
                case StylusStateButtonType.Ink:
                    this.Image = Properties.Resources.Pen;
                    this.ToolTipText = Properties.Resources.Pen1;
                    fMode = NoteSettings.WritingInstruments.Pens[0];
                    break;
                case StylusStateButtonType.Eraser:
                    this.Image = Properties.Resources.eraser;
                    this.ToolTipText = Properties.Resources.Eraser1;
                    fMode = NoteSettings.StylusState.EraserMode;
                    break;
                // For None or any unlisted type, the tooltip text is left as it was.
                default:
                    this.Image = null;
                    fMode = null;
                    break;
            }
        }

        protected override void OnClick(EventArgs e) {
            base.OnClick(e);

            // A button with no mode only raises the normal click.
            if (fMode != null) {
                NoteSettings.StylusState.StylusMode = fMode;
            }
        }

        #region ICommandSource Members

        /// <summary>
        /// The target is ignored; the state comes from the shared settings. Because the test uses
        /// "is", a subclass of a mode also counts. For example, if the mode is a LassoMode, the
        /// Lasso button is checked and the Mouse and Shapes buttons are cleared.
        /// </summary>
        public void Update(ICommandTarget target) {
            StylusMode mode = NoteSettings.StylusState.StylusMode;
            bool isChecked = Checked;

            switch (fType) {
                case StylusStateButtonType.Mouse:
                    isChecked = mode is MouseMode;
                    break;
                case StylusStateButtonType.Lasso:
                    isChecked = mode is LassoMode;
                    break;
                case StylusStateButtonType.Shapes:
                    isChecked = mode is ShapeMode;
                    break;
                case StylusStateButtonType.Ink:
                    isChecked = mode is PenMode;
                    break;
                case StylusStateButtonType.Eraser:
                    isChecked = mode is EraserMode;
                    break;
                default:
                    isChecked = false;
                    break;
            }

            // Checked is assigned only when it differs, so repeated update passes leave an
            // unchanged button alone.
            if (isChecked != Checked)
                Checked = isChecked;
        }

        #endregion

        #region Method: Code generated by VS.NET

        /// <summary>
        /// This disposes the container created in InitializeComponent.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent() {
            components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
