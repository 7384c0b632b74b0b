/*
 * Shows a bordered panel with a title, status text, a close-when-done check box and a Cancel
 * button while a capture runs. The control only changes its own texts and flags. Whoever shows it
 * reads Closed and Cancel to decide when to remove it and whether the user cancelled. The check
 * box starts from the saved AutoCloseCaptureWindow setting, and its value is written back whenever
 * Closed is set, unless code has set CloseWhenDone directly.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Garviria.OnCourse.Notes {
  /// <summary>
  /// Provides a simple wait window.
  /// </summary>
  public class PickleWaitWindow : UserControl {
    private Label fTitle;
    private Button fCancel;
    private Panel fBorder;
    private Label fText;
    private CheckBox fCloseWhenDone;
    /// <summary>
    /// Becomes true in SetDone and keeps a later click from showing the cancelling text.
    /// </summary>
    private bool fDone = false;
    private bool fClosed = false;
    private bool fCancelClicked = false;
    /// <summary>
    /// Becomes false once CloseWhenDone is set in code, so a value chosen by code is never saved as
    /// the user's preference.
    /// </summary>
    private bool fStoreCloseWhenDone = true;
    private System.ComponentModel.Container components = null;

    /// <summary>
    /// Creates a new instance of the <see cref="PickleWaitWindow"/> class.
    /// </summary>
    public PickleWaitWindow() {
      InitializeComponent();
      I18N.LocalizeControl(this);
      // The saved preference is applied after localization so the check box starts in the last
      // state the user chose.
      fCloseWhenDone.Checked = NoteSettings.AutoCloseCaptureWindow;
    }

    /// <summary>
    /// Indicates whether or not the pickle should be closed and removed.
    /// </summary>
    public bool Closed {
      get { return fClosed; }
      set {
        // Each time Closed is set, the current check box state is saved as the preference, unless
        // storing was turned off.
        if (fStoreCloseWhenDone) {
          NoteSettings.AutoCloseCaptureWindow = fCloseWhenDone.Checked;
        }
        fClosed = value;
      }
    }

    /// <summary>
    /// Indicates whether or not the Close when done should be shown.
    /// </summary>
    public bool ShowCloseWhenDone {
      get { return fCloseWhenDone.Visible; }
      set {
        fCloseWhenDone.Visible = value;
        if (!value) {
          // When the check box is hidden the window always closes when done, and storing of the
          // preference stops.
          CloseWhenDone = true;
        }
      }
    }

    /// <summary>
    /// Indicates whether or not the pickle should be closed when done text is displayed.
    /// </summary>
    public bool CloseWhenDone {
      get { return fCloseWhenDone.Checked; }
      set {
        fCloseWhenDone.Checked = value;
        fStoreCloseWhenDone = false;
      }
    }

    /// <summary>
    /// Gets or sets the local text for the CloseWhen Done
    /// </summary>
    public string CloseWhenDoneText {
      get { return fCloseWhenDone.Text; }
      set { fCloseWhenDone.Text = value; }
    }

    /// <summary>
    /// Indicates whether or not the close operation was by cancelling.
    /// </summary>
    public bool Cancel {
      // This is also true when the button is clicked after SetDone, while it reads as a close
      // button.
      get { return fCancelClicked; }
    }

    /// <summary>
    /// Gets or sets the status text.
    /// </summary>
    public string StatusText {
      get { return fText.Text; }
      set { fText.Text = value; }
    }

    /// <summary>
    /// Gets or sets the title text.
    /// </summary>
    public string Title {
      get { return fTitle.Text; }
      set { fTitle.Text = value; }
    }

    /// <summary>
    /// Indicates that the operation is completed.
    /// </summary>
    public void SetDone() {
      // The window closes itself only if close-when-done is checked. Otherwise the button text
      // changes so the user can close it.
      if (fCloseWhenDone.Checked) {
        Closed = true;
      }
      fCancel.Text = Properties.Resources.PickleCloseText;
      fDone = true;
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing) {
        if (components != null) {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PickleWaitWindow));
      this.fTitle = new System.Windows.Forms.Label();
      this.fCancel = new System.Windows.Forms.Button();
      this.fBorder = new System.Windows.Forms.Panel();
      this.fCloseWhenDone = new System.Windows.Forms.CheckBox();
      this.fText = new System.Windows.Forms.Label();
      this.fBorder.SuspendLayout();
      this.SuspendLayout();
      // 
      // fTitle
      // 
      this.fTitle.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
      resources.ApplyResources(this.fTitle, "fTitle");
      this.fTitle.Name = "fTitle";
      // 
      // fCancel
      // 
      this.fCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      resources.ApplyResources(this.fCancel, "fCancel");
      this.fCancel.Name = "fCancel";
      this.fCancel.Click += new System.EventHandler(this.fCancel_Click);
      // 
      // fBorder
      // 
      this.fBorder.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.fBorder.Controls.Add(this.fCancel);
      this.fBorder.Controls.Add(this.fCloseWhenDone);
      this.fBorder.Controls.Add(this.fText);
      this.fBorder.Controls.Add(this.fTitle);
      resources.ApplyResources(this.fBorder, "fBorder");
      this.fBorder.Name = "fBorder";
      // 
      // fCloseWhenDone
      // 
      resources.ApplyResources(this.fCloseWhenDone, "fCloseWhenDone");
      this.fCloseWhenDone.AccessibleRole = System.Windows.Forms.AccessibleRole.CheckButton;
      this.fCloseWhenDone.Name = "fCloseWhenDone";
      // 
      // fText
      // 
      this.fText.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
      resources.ApplyResources(this.fText, "fText");
      this.fText.Name = "fText";
      // 
      // PickleWaitWindow
      // 
      this.BackColor = System.Drawing.SystemColors.Info;
      this.Controls.Add(this.fBorder);
      this.Cursor = System.Windows.Forms.Cursors.Arrow;
      this.Name = "PickleWaitWindow";
      resources.ApplyResources(this, "$this");
      this.fBorder.ResumeLayout(false);
      this.fBorder.PerformLayout();
      this.ResumeLayout(false);
    }
    #endregion

    private void fCancel_Click(object sender, EventArgs e) {
      // Both Closed and Cancel become true. The cancelling text appears only if the operation is
      // still running.
      Closed = true;
      fCancelClicked = true;
      if (!fDone) {
        fCancel.Text = Garviria.OnCourse.Properties.Resources.PickleCancellingText;
      }
    }
  }
}
