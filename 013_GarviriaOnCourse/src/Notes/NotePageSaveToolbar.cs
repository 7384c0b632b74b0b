/*
 * Puts a NotePage under a toolbar with Save and Close, Save, Delete and Rename buttons. Every
 * navigation and command call is passed straight to the NotePage, so this control acts as the page
 * for its host. The buttons call the page's own methods, and their enabled states are refreshed
 * whenever the page raises UpdateToolbars.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace Garviria.OnCourse.Notes {
  /// <summary>
  /// A <see cref="UserControl"/> that has a tool bar to save notes.
  /// </summary>
  public class NotePageSaveToolbar : UserControl, INavTarget, ICommandTarget {
    private IContainer components = null;
    private INavHost fHost = null;

    private ToolStripContainer fToolContainer;
    private NotePage fNotes;
    private ToolStrip fToolStrip;
    private ToolStripButton fSave;
    private ToolStripButton fSaveAndClose;
    private ToolStripButton fDelete;
    private ToolStripButton fRename;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing ) {
        if( disposing && components != null ) {
            components.Dispose();
        }
        base.Dispose( disposing );
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotePageSaveToolbar));
      this.fToolContainer = new System.Windows.Forms.ToolStripContainer();
      this.fNotes = new Garviria.OnCourse.Notes.NotePage();
      this.fToolStrip = new System.Windows.Forms.ToolStrip();
      this.fSaveAndClose = new System.Windows.Forms.ToolStripButton();
      this.fSave = new System.Windows.Forms.ToolStripButton();
      this.fDelete = new System.Windows.Forms.ToolStripButton();
      this.fRename = new System.Windows.Forms.ToolStripButton();
      this.fToolContainer.ContentPanel.SuspendLayout();
      this.fToolContainer.TopToolStripPanel.SuspendLayout();
      this.fToolContainer.SuspendLayout();
      this.fToolStrip.SuspendLayout();
      this.SuspendLayout();
      // 
      // fToolContainer
      // 
      this.fToolContainer.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
      this.fToolContainer.BottomToolStripPanelVisible = false;
      // 
      // fToolContainer.ContentPanel
      // 
      this.fToolContainer.ContentPanel.Controls.Add(this.fNotes);
      resources.ApplyResources(this.fToolContainer.ContentPanel, "fToolContainer.ContentPanel");
      resources.ApplyResources(this.fToolContainer, "fToolContainer");
      this.fToolContainer.LeftToolStripPanelVisible = false;
      this.fToolContainer.Name = "fToolContainer";
      this.fToolContainer.RightToolStripPanelVisible = false;
      // 
      // fToolContainer.TopToolStripPanel
      // 
      this.fToolContainer.TopToolStripPanel.Controls.Add(this.fToolStrip);
      // 
      // fNotes
      // 
      this.fNotes.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
      resources.ApplyResources(this.fNotes, "fNotes");
      this.fNotes.FileFullPath = "";
      this.fNotes.FileRelativePath = "";
      this.fNotes.Name = "fNotes";
      // 
      // fToolStrip
      // 
      resources.ApplyResources(this.fToolStrip, "fToolStrip");
      this.fToolStrip.AccessibleRole = System.Windows.Forms.AccessibleRole.ToolBar;
      this.fToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.fToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fSaveAndClose,
            this.fSave,
            this.fDelete,
            this.fRename});
      this.fToolStrip.Name = "fToolStrip";
      this.fToolStrip.Stretch = true;
      // 
      // fSaveAndClose
      // 
      resources.ApplyResources(this.fSaveAndClose, "fSaveAndClose");
      this.fSaveAndClose.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      this.fSaveAndClose.Image = global::Garviria.OnCourse.Properties.Resources.disk_blue_error;
      this.fSaveAndClose.Name = "fSaveAndClose";
      this.fSaveAndClose.Click += new System.EventHandler(this.SaveAndCloseClick);
      // 
      // fSave
      // 
      resources.ApplyResources(this.fSave, "fSave");
      this.fSave.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      this.fSave.Image = global::Garviria.OnCourse.Properties.Resources.disk_blue;
      this.fSave.Name = "fSave";
      this.fSave.Click += new System.EventHandler(this.Save_Click);
      // 
      // fDelete
      // 
      resources.ApplyResources(this.fDelete, "fDelete");
      this.fDelete.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      this.fDelete.Image = global::Garviria.OnCourse.Properties.Resources.delete2;
      this.fDelete.Name = "fDelete";
      this.fDelete.Click += new System.EventHandler(this.Delete_Click);
      // 
      // fRename
      // 
      resources.ApplyResources(this.fRename, "fRename");
      this.fRename.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      this.fRename.Image = global::Garviria.OnCourse.Properties.Resources.document_refresh;
      this.fRename.Name = "fRename";
      this.fRename.Click += new System.EventHandler(this.Rename_Click);
      // 
      // NotePageSaveToolbar
      // 
      this.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.fToolContainer);
      this.Name = "NotePageSaveToolbar";
      this.fToolContainer.ContentPanel.ResumeLayout(false);
      this.fToolContainer.TopToolStripPanel.ResumeLayout(false);
      this.fToolContainer.TopToolStripPanel.PerformLayout();
      this.fToolContainer.ResumeLayout(false);
      this.fToolContainer.PerformLayout();
      this.fToolStrip.ResumeLayout(false);
      this.fToolStrip.PerformLayout();
      this.ResumeLayout(false);
    }
    #endregion

    /// <summary>
    /// Creates a new instance of the <see cref="NotePageSaveToolbar"/> class.
    /// </summary>
    public NotePageSaveToolbar() {
      InitializeComponent();
      I18N.LocalizeControl(this);
      // The handler is attached after InitializeComponent, because fNotes is created there.
      fNotes.UpdateToolbars += new EventHandler(Notes_UpdateToolbars);
    }

    private void Notes_UpdateToolbars(object sender, EventArgs e) {
      // Save is enabled only while the ink has unsaved changes. Delete is enabled only when the
      // note's file exists on disk, so a note that was never saved cannot be deleted.
      fSave.Enabled = fNotes.Scribble.Modified;
      fDelete.Enabled = File.Exists(fNotes.FileFullPath);
      // Rename uses the same command status path as any other command caller.
      fRename.Enabled = GetCommandStatus(new RenameCommand());
    }

    /// <summary>
    /// Gets the title text.
    /// </summary>
    /// <returns>Returns the title text.</returns>
    public string Title {
      get { return fNotes.Title; }
    }

    /// <summary>
    /// Gets an image.
    /// </summary>
    public System.Drawing.Image Image {
      get { return fNotes.Image; }
    }

    /// <summary>
    /// Gets a URI to represent the current state of the content.
    /// </summary>
    public Uri LocationUri {
      get { return fNotes.LocationUri; }
    }

    /// <summary>
    /// Initializes the user interface to work with the provided nav host.
    /// </summary>
    /// <param name="navHost">The nav host to work with.</param>
    public void Initialize(INavHost navHost) {
      fHost = navHost;
      // The host is passed on so the inner page can work with it directly.
      fNotes.Initialize(navHost);
    }

    /// <summary>
    /// Indicates whether or not the host can navigate away.
    /// </summary>
    /// <returns>Returns true if navigation is okay.</returns>
    public bool CanNavigateAway() {
      // Whether navigation may leave is decided entirely by the inner page.
      return fNotes.CanNavigateAway();
    }

    /// <summary>
    /// Navigates to the provided URI.
    /// </summary>
    /// <param name="uri">The URI to navigate to.</param>
    /// <param name="args">The arguements to gudie the navigation.</param>
    public void Navigate(Uri uri, NavigationArgs args) {
      fNotes.Navigate(uri, args);
    }

    /// <summary>
    /// Performs a refresh route.
    /// </summary>
    public void PerformRefresh() {
      fNotes.PerformRefresh();
    }

    /// <summary>
    /// Finds the current value of the named event target.
    /// </summary>
    /// <param name="targetName">The event target name to search for.</param>
    /// <returns>Returns the current value of the event target.</returns>
    public string Find(string targetName) {
      return fNotes.Find(targetName);
    }

    /// <summary>
    /// Gets a storable state object.
    /// </summary>
    /// <returns>Returns a storable state object that represents the current location.</returns>
    public object GetState() {
      return fNotes.GetState();
    }

    /// <summary>
    /// Executes the provided command.
    /// </summary>
    /// <param name="command">The command to execute.</param>
    public void ExecuteCommand(Command command) {
      fNotes.ExecuteCommand(command);
    }

    /// <summary>
    /// Determines whether or not this can execute the provided command.
    /// </summary>
    /// <param name="command">The command to perform the status check on.</param>
    /// <returns>Returns true if the command is executable.</returns>
    public bool GetCommandStatus(Command command) {
      return fNotes.GetCommandStatus(command);
    }

    private void Save_Click(object sender, EventArgs e) {
      fNotes.Save();
    }

    private void SaveAndCloseClick(object sender, EventArgs e) {
      fNotes.SaveAndClose();
    }

    private void Delete_Click(object sender, EventArgs e) {
      fNotes.Delete();
    }

    private void Rename_Click(object sender, EventArgs e) {
      // Rename goes through ExecuteCommand, which passes it to the page like any other command.
      ExecuteCommand(new RenameCommand());
    }
  }
}
