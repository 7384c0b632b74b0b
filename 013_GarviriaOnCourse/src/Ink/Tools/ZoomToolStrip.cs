/*
 * Tool strip that builds zoom in and zoom out buttons, a ZoomCombo, and fit-to-page, fit-to-width
 * and fit-to-height buttons, in that order. It passes each Update call on to those items so they
 * can reflect the given command target.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Garviria.OnCourse;

namespace Garviria.OnCourse.Ink.Tools
{
    public class ZoomToolStrip : ToolStrip, ICommandSource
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
            this.ResumeLayout(false);

        }
        private System.ComponentModel.IContainer components = null;

		public ZoomToolStrip()
		{
			InitializeComponent();
            I18N.LocalizeControl(this);

            // One variable is reused for every button, and each new instance is added before the
            // variable is pointed at the next one.
            CommandButton zoomIn = null;

			zoomIn = new CommandButton();
			zoomIn.CommandButtonType = CommandButtonType.ZoomIn;
			zoomIn.DisplayStyle = ToolStripItemDisplayStyle.Image;
			Items.Add(zoomIn);

            zoomIn = new CommandButton();
            zoomIn.CommandButtonType = CommandButtonType.ZoomOut;
            zoomIn.DisplayStyle = ToolStripItemDisplayStyle.Image;
            Items.Add(zoomIn);

            Items.Add(new ZoomCombo());

            zoomIn = new CommandButton();
            zoomIn.CommandButtonType = CommandButtonType.FitToPage;
            zoomIn.DisplayStyle = ToolStripItemDisplayStyle.Image;
            Items.Add(zoomIn);

            zoomIn = new CommandButton();
            zoomIn.CommandButtonType = CommandButtonType.FitToWidth;
            zoomIn.DisplayStyle = ToolStripItemDisplayStyle.Image;
            Items.Add(zoomIn);

            zoomIn = new CommandButton();
            zoomIn.CommandButtonType = CommandButtonType.FitToHeight;
            zoomIn.DisplayStyle = ToolStripItemDisplayStyle.Image;
            Items.Add(zoomIn);
        }

        /// <summary>
        /// Items that do not implement ICommandSource are skipped; the rest are updated in strip
        /// order with the same target.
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
    }
}
