/*
 * Toolbar split button that switches handwritten-note input to erasing and offers preset eraser
 * modes in its drop-down. Each menu item carries an EraserMode in its Tag: point erasers of sizes
 * 212, 400 and 800, plus a stroke eraser. Clicking the button face reapplies the eraser mode
 * stored in NoteSettings, and picking an item applies that item's mode. Update then ticks the item
 * that matches the stored mode and repaints the button when its checked look is out of date.
 */
using Garviria.OnCourse.Notes;
using Microsoft.Ink;
using System.Drawing;
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace Garviria.OnCourse.Ink.Tools
{
  public class EraserSplitButton : ToolStripSplitButton, ICommandSource
  {
    private IContainer components = null;
    private bool fCheck = false;
    private ToolStripMenuItem fEraserSmall = null;
    private ToolStripMenuItem fEraserMedium = null;
    private ToolStripMenuItem fEraserLarge = null;
    private ToolStripMenuItem fEraserStroke = null;

    /// <summary>
    /// Constructor.
    /// </summary>
    public EraserSplitButton()
    {
      InitializeComponent();
      Image = Properties.Resources.eraser;

      ToolStripMenuItem item = null;
      item = new ToolStripMenuItem();
      item.Text = Properties.Resources.SmallEraser;
      item.Image = Properties.Resources.eraser_small;
      // These sizes must match the ones tested in Update, or no item shows as ticked for that
      // mode.
      item.Tag = new EraserMode(InkOverlayEraserMode.PointErase, 212);
      this.DropDownItems.Add(item);
      fEraserSmall = item;

      item = new ToolStripMenuItem();
      item.Text = Properties.Resources.MediumEraser;
      item.Image = Properties.Resources.eraser_medium;
      item.Tag = new EraserMode(InkOverlayEraserMode.PointErase, 400);
      this.DropDownItems.Add(item);
      fEraserMedium = item;

      item = new ToolStripMenuItem();
      item.Text = Properties.Resources.LargeEraser;
      item.Image = Properties.Resources.eraser_large;
      item.Tag = new EraserMode(InkOverlayEraserMode.PointErase, 800);
      this.DropDownItems.Add(item);
      fEraserLarge = item;

      this.DropDownItems.Add(new ToolStripSeparator());

      item = new ToolStripMenuItem();
      item.Text = Properties.Resources.StrokeEraser;
      item.Image = Properties.Resources.eraser_stroke;
      item.Tag = new EraserMode(InkOverlayEraserMode.StrokeErase);
      this.DropDownItems.Add(item);
      fEraserStroke = item;
    }

    /// <summary>
    /// The setter ignores the assigned value and always restores the eraser icon.
    /// </summary>
    public override System.Drawing.Image Image
    {
      get { return base.Image; }
      set { base.Image = Properties.Resources.eraser; }
    }

    public override string Text
    {
      get { return base.Text; }
      // Likewise, the text always stays the resource string whatever is assigned.
      set { base.Text = Properties.Resources.Eraser1; }
    }

    protected override void OnButtonClick(EventArgs e)
    {
      base.OnButtonClick(e);
      // Set the stylus mode to the current eraser mode.
      NoteSettings.StylusState.StylusMode = NoteSettings.StylusState.EraserMode;
    }

    protected override void OnDropDownItemClicked(ToolStripItemClickedEventArgs e)
    {
      base.OnDropDownItemClicked(e);
      // Only items whose Tag is an EraserMode change the stylus mode; any other item is ignored.
      if (e.ClickedItem.Tag is EraserMode) {
        NoteSettings.StylusState.StylusMode = e.ClickedItem.Tag as EraserMode;
      }
    }

    /// <summary>
    /// Paints a checked background whenever the stylus is in any eraser mode. A temporary
    /// ToolStripButton sized to the button part lets the renderer draw that look, and the icon is
    /// then redrawn on top. fCheck records what was painted, so Update can tell when a repaint is
    /// needed.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      ToolStripButton button = new ToolStripButton();
      fCheck = false;
      if (NoteSettings.StylusState.StylusMode is EraserMode) {
        fCheck = true;
      }
      button.Checked = fCheck;
      button.Size = ButtonBounds.Size;
      // draw the checked state, since the menu item overlays the checked state
      ToolStripManager.Renderer.DrawButtonBackground(
        new ToolStripItemRenderEventArgs(e.Graphics, button));
      // And draw the correct icon, because it is covered by the checked state
      Image image = Properties.Resources.eraser;
      GraphicsUnit units = GraphicsUnit.Pixel;
      RectangleF imageRect = image.GetBounds(ref units);
      Rectangle newRect = new Rectangle((int)imageRect.X, (int)imageRect.Y,
        (int)imageRect.Width, (int)imageRect.Height);
      // Centres the icon in the button area; e.g. a 16-pixel icon in a 22-pixel-wide area is
      // offset by 3.
      newRect.Offset(button.Bounds.Width / 2 - image.Width / 2,
        button.Bounds.Height / 2 - image.Height / 2);
      ToolStripManager.Renderer.DrawItemImage(
        new ToolStripItemImageRenderEventArgs(e.Graphics, button, image, newRect));
    }

    /// <summary>
    /// Update the state of the button based on state of the command source
    /// </summary>
    public void Update(ICommandTarget target)
    {
      // Update the ink eraser modes
      EraserMode settings = NoteSettings.StylusState.EraserMode;

      bool mode = false;

      // Ticks at most one item: the point eraser whose size matches a preset, or the stroke
      // eraser. A point size outside the presets leaves every item unticked. Checked is written
      // only when it differs.
      mode = (settings.Mode == InkOverlayEraserMode.PointErase
            && settings.Size == 212);
      if (fEraserSmall.Checked != mode) { fEraserSmall.Checked = mode; }

      mode = (settings.Mode == InkOverlayEraserMode.PointErase
            && settings.Size == 400);
      if (fEraserMedium.Checked != mode) { fEraserMedium.Checked = mode; }

      mode = (settings.Mode == InkOverlayEraserMode.PointErase
            && settings.Size == 800);
      if (fEraserLarge.Checked != mode) { fEraserLarge.Checked = mode; }

      mode = (settings.Mode == InkOverlayEraserMode.StrokeErase);
      if (fEraserStroke.Checked != mode) { fEraserStroke.Checked = mode; }

      mode = false; // false until proven otherwise
      if (NoteSettings.StylusState.StylusMode is EraserMode) {
        mode = true;
      }
      // Compares the current eraser state with what OnPaint last drew and invalidates only when
      // the two differ.
      if (fCheck != mode) {
        // if the mode has changed, then repaint the button
        Invalidate();
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
    }
  }
}
