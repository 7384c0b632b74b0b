/*
 * Keeps a toolbar zoom box in step with a command target and sends zoom changes back to it. Update
 * is called with the current target. It fills the preset list once, moves a Ctrl+Shift+Z focus
 * shortcut onto the target's Scribble, and copies the target's zoom scale and enabled state into
 * the box. When the user picks or types a percentage, OnSelectedIndexChanged turns it into a
 * ZoomCommand for that target.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Garviria.OnCourse.Ink.Tools {
  /// <summary>
  /// Provides selection and input box for changing zoom level.
  /// </summary>
  public class ZoomCombo : ToolStripComboBox, ICommandSource {
    private IContainer components = null;
    /// <summary>
    /// Target whose zoom is read and changed; only Update assigns it.
    /// </summary>
    private ICommandTarget fTarget = null;
    /// <summary>
    /// Set once the preset percentages are added, so later Update calls never add them twice.
    /// </summary>
    private bool fInitialized = false;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing && fTarget is Control) {
        Scribble scribble = FindScribble(fTarget as Control);
        if (scribble != null) {
          scribble.KeyDown -= new KeyEventHandler(Scribble_KeyDown);
        }
      }
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      components = new Container();
    }

    /// <summary>
    /// Creates a new instance of the <see cref="ZoomCombo"/> class.
    /// </summary>
    public ZoomCombo() {
      InitializeComponent();
      // AutoSize is off because SetSize alone controls the width.
      AutoSize = false;

      // Typed text is completed from the entries already in the list.
      AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
      AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;

    }

    protected override void OnVisibleChanged(EventArgs e) {
      base.OnVisibleChanged(e);
    }

    /// <summary>
    /// Gets or sets the size.
    /// </summary>
    public override Size Size {
      get { return base.Size; }
      // The assigned value is ignored; the width is always recomputed by SetSize.
      set { SetSize(); }
    }

    protected override void OnKeyDown(KeyEventArgs e) {
      base.OnKeyDown(e);
      if (!e.Handled && e.KeyData == Keys.Enter) {
        // Enter accepts typed text. Typing "120" becomes "120%", and if it parses and is new it is
        // added and selected, which raises OnSelectedIndexChanged with a scale of 1.2.
        if (!Text.EndsWith("%")) {
          Text += "%";
        }
        float result;
        if (!Items.Contains(Text) && float.TryParse(Text.Replace("%", ""), out result)) {
          Items.Add(Text);
        }
        // Unparsable text such as "abc%" is never added, so the index is -1 and the selection
        // stays as it was.
        int index = Items.IndexOf(Text);
        if (index >= 0) {
          SelectedIndex = index;
        }
        if (fTarget is Control) {
          (fTarget as Control).Focus();
        }
      }
    }

    protected override void OnSelectedIndexChanged(EventArgs e) {
      base.OnSelectedIndexChanged(e);
      if (fTarget != null) {
        // Turns a percentage item into a scale, e.g. "150%" gives 150 and then 1.5.
        string text = SelectedItem.ToString().Replace("%", "");
        float zoomScale;
        if (float.TryParse(text, out zoomScale)) {
          zoomScale = zoomScale / 100;
          ZoomCommand command = new ZoomCommand();
          command.ZoomTo(zoomScale);
          fTarget.ExecuteCommand(command);
        }
        // Focus goes back to the target only while the list is closed.
        if (!DroppedDown && fTarget is Control) {
          (fTarget as Control).Focus();
        }
      }
    }

    /// <summary>
    /// Depth-first search of the child controls that returns the first Scribble found, or null.
    /// </summary>
    private Scribble FindScribble(Control control) {
      foreach (Control item in control.Controls) {
        if (item is Scribble) {
          return item as Scribble;
        } else {
          if (item.Controls.Count > 0) {
            Scribble result = FindScribble(item);
            if (result != null) {
              return result;
            }
          }
        }
      }
      return null;
    }

    protected override void OnParentChanged(ToolStrip oldParent, ToolStrip newParent) {
      base.OnParentChanged(oldParent, newParent);
      SetSize();
    }

    private void SetSize() {
      if (Parent != null) {
        // The width fits the sample text "8000%" in the current font plus room for the drop-down
        // button.
        int width;
        using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero)) {
          width = (int)(graphics.MeasureString("8000%", Font).Width + SystemInformation.VerticalScrollBarWidth);
        }
        base.Size = new Size(width, Height);
      }
    }

    /// <summary>
    /// Loads settings from the provided target.
    /// </summary>
    /// <param name="target">The target to load settings from.</param>
    public void Update(ICommandTarget target) {
      if (!DesignMode && !fInitialized) {
        Items.AddRange(new string[] { "33%", "50%", "67%", "75%", "100%", "125%", "150%", "200%", "400%", "800%" });
        fInitialized = true;
      }
      // The shortcut handler is moved from the old target's Scribble to the new one, so only one
      // Scribble is hooked.
      if (fTarget != target) {
        Scribble scribble;
        if (fTarget is Control) {
          scribble = FindScribble(fTarget as Control);
          if (scribble != null) {
            scribble.KeyDown -= new KeyEventHandler(Scribble_KeyDown);
          }
        }
        fTarget = target;
        if (fTarget is Control) {
          scribble = FindScribble(fTarget as Control);
          if (scribble != null) {
            scribble.KeyDown += new KeyEventHandler(Scribble_KeyDown);
          }
        }
      }
      // The box is not updated while it has focus or its list is open, so it does not overwrite
      // what the user is typing.
      if (fTarget != null && !Focused && !DroppedDown) {
        ZoomCommand command = new ZoomCommand();
        fTarget.GetCommandStatus(command);
        if (command.CanZoom != Enabled) {
          Enabled = command.CanZoom;
        }
        // Shows the scale as a whole percentage, e.g. 0.666 rounds to "67%". Enabled and Text are
        // assigned only when they differ.
        string itemText = ((int)Math.Round(command.Scale * 100)).ToString(CultureInfo.CurrentCulture) + "%";
        if (Text != itemText) {
          Text = itemText;
        }
      }
    }

    private void Scribble_KeyDown(object sender, KeyEventArgs e) {
      // Ctrl+Shift+Z in the Scribble moves focus to this box.
      if (!e.Handled && e.KeyData == (Keys.Z | Keys.Control | Keys.Shift)) {
        Focus();
      }
    }
  }
}
