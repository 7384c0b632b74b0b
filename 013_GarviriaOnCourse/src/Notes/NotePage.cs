/*
 * Hosts one handwritten and typed note inside a navigation host and ties the note's file on disk
 * to the editor control that holds it. Navigate turns a note URI into a file or folder path and
 * loads the file or starts a blank page. Save, Save As, Rename and Delete keep the full path, the
 * path relative to the notes root and the fallback save folder in step, and report title and
 * location changes back to the host. Commands, keys and menu items all end in the same save,
 * go-to, stationery and print methods. Printing splits each page into physical strips and prints
 * one strip for each PrintPage event.
 */
namespace Garviria.OnCourse.Notes
{
    using Garviria.OnCourse;
    using Garviria.OnCourse.Dialogs;
    using Garviria.OnCourse.Ink;
    using Garviria.OnCourse.Ink.Converters;
    using Garviria.OnCourse.Web;
    using Garviria.OnCourse.Properties;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Printing;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Web;
    using System.Windows.Forms;

    /// <summary>
    /// Serves as a navigation target, which the host initializes, navigates and queries for state,
    /// and as a command target, to which the host routes toolbar and menu commands and their
    /// enabled status.
    /// </summary>
    public class NotePage : UserControl, INavTarget, ICommandTarget
    {
        private IContainer components = null;
        /// <summary>
        /// Set by Initialize; Navigate, Rename, the save dialog and Close all call it without a
        /// null check, so Initialize must run first.
        /// </summary>
        private INavHost fHost = null;
        /// <summary>
        /// Records whether the Idle handler is attached, so that either Dispose or the handler
        /// itself removes it exactly once.
        /// </summary>
        private bool fIdleRegistered = false;
        /// <summary>
        /// Cleared after the default zoom has been applied once, or by Navigate when a saved state
        /// brings its own zoom, so the default doesn't overwrite that state.
        /// </summary>
        private bool fFirstVisible = true;
        private string fFileFullPath = string.Empty;
        private string fFileRelativePath = string.Empty;
        /// <summary>
        /// Folder where a new note should be saved. It is filled when the URI names a folder or an
        /// existing file, and emptied once the user picks a real file name.
        /// </summary>
        private string fSaveDirectory = string.Empty;
        /// <summary>
        /// Set when the last Save As dialog exported a copy instead of choosing the native file.
        /// </summary>
        private bool fExported = false;
        /// <summary>
        /// The next four fields hold the progress of one print job across PrintPage events: whether
        /// the next event is the first, which document page is printing, which strip of that page
        /// is next, and the strip rectangles for every page.
        /// </summary>
        private bool fFirstPage = true;
        private int fCurrentPageNumber = 0;
        private int fPrintRectangle = 0;
        private ArrayList fPrintPhysicalRectangles = new ArrayList();
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private ScribbleContainer fScribble;

        /// <summary>
        /// Designer-built layout; the constructor overrides several of these colors afterwards with
        /// values from NoteSettings.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(NotePage));
            this.fScribble = new ScribbleContainer();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.SuspendLayout();
            this.fScribble.ActionButtonColor = SystemColors.Control;
            this.fScribble.BackColor = SystemColors.AppWorkspace;
            resources.ApplyResources(this.fScribble, "fScribble");
            this.fScribble.FontSwapLevel = FontSwapLevel.None;
            this.fScribble.ForceSwapFont = new Font("Times New Roman", 10f);
            this.fScribble.HighlightElementColor = Color.FromArgb(189, 208, 220);
            this.fScribble.Name = "fScribble";
            this.fScribble.TabArrowColor = SystemColors.ControlDark;
            this.fScribble.TabColor = SystemColors.ControlDark;
            this.fScribble.TabHighlightColor = Color.White;
            this.fScribble.TabHighlightForeColor = Color.Empty;
            this.fScribble.TabHotColor = Color.LightYellow;
            this.fScribble.TabHotForeColor = Color.Empty;
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.fScribble);
            this.Name = "NotePage";
            this.ResumeLayout(false);
        }

        public NotePage()
        {
            this.InitializeComponent();
            I18N.LocalizeControl(this);
            // These user settings replace the designer colors, so changes to the colors belong in
            // NoteSettings.
            this.fScribble.ActionButtonColor = NoteSettings.ButtonColor;
            this.fScribble.TabColor = NoteSettings.ButtonColor;
            this.fScribble.TabArrowColor = NoteSettings.ButtonColor;
            this.fScribble.TabHighlightColor = NoteSettings.TabHighlightColor;
            this.fScribble.TabHotColor = NoteSettings.TabHotColor;
            this.fScribble.TabHighlightForeColor = NoteSettings.TabHighlightForeColor;
            this.fScribble.TabHotForeColor = NoteSettings.TabHotForeColor;
            this.fScribble.TabsUseGradients = false;
            this.fScribble.Scribble.KeyDown += new KeyEventHandler(this.Scribble_KeyDown);
            this.fScribble.Scribble.LaunchingHyperlink += new HyperlinkCancelEventHandler(this.Scribble_LaunchingHyperlink);
            this.fScribble.StylusState = NoteSettings.StylusState;
            // Application.Idle is a static event, so the handler keeps this control reachable
            // until it is removed in Dispose or in the handler itself.
            Application.Idle += new EventHandler(this.Application_Idle);
            this.fIdleRegistered = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            if (this.fIdleRegistered)
            {
                Application.Idle -= new EventHandler(this.Application_Idle);
                this.fIdleRegistered = false;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Links that use the in-app browser's schemes are routed through the host and the default
        /// launch is cancelled. Any other link, or a URL that isn't absolute, goes on to the normal
        /// launch.
        /// </summary>
        private void Scribble_LaunchingHyperlink(object sender, HyperlinkCancelEventArgs e)
        {
            Uri uri;
            if (Uri.TryCreate(e.Url, UriKind.Absolute, out uri))
            {
                if ((uri.Scheme == TabbedBrowser.Scheme) || (uri.Scheme == TabbedBrowser.TargetScheme))
                {
                    e.Cancel = true;
                    this.fHost.Navigate(uri, NavigationArgs.Empty);
                }
            }
        }

        public event EventHandler UpdateToolbars;

        /// <summary>
        /// Raised from every Idle pass, so listeners refresh their toolbar state whenever the
        /// message queue empties.
        /// </summary>
        protected void OnUpdateToolbars()
        {
            if (UpdateToolbars != null)
            {
                UpdateToolbars(this, EventArgs.Empty);
            }
        }

        public ScribbleContainer Scribble
        {
            get { return this.fScribble; }
        }

        public string FileFullPath
        {
            get { return this.fFileFullPath; }
            set { this.fFileFullPath = value; }
        }

        public string FileRelativePath
        {
            get { return this.fFileRelativePath; }
            set { this.fFileRelativePath = value; }
        }

        /// <summary>
        /// Shows the note's file name without folder or extension, for example "Algebra" for
        /// "Math\Algebra.ant", or the resource default name while the note has no file.
        /// </summary>
        public string Title
        {
            get
            {
                if ((this.fFileRelativePath != null) && (this.fFileRelativePath.Length > 0))
                {
                    return Path.GetFileNameWithoutExtension(this.fFileRelativePath);
                }
                return Resources.Note;
            }
        }

        public System.Drawing.Image Image
        {
            get { return Resources.document; }
        }

        /// <summary>
        /// A note with no file, or whose path is the root itself, reports its save folder instead.
        /// The folder is made relative when it lies under the root, so a folder "&lt;root&gt;\Math"
        /// yields a note URI for "\Math".
        /// </summary>
        public Uri LocationUri
        {
            get
            {
                if (((this.fFileFullPath == null) || (this.fFileFullPath.Length == 0)) || (this.fFileFullPath == NoteSettings.RootFilePath))
                {
                    if ((this.fSaveDirectory != null) && (this.fSaveDirectory.Length > 0))
                    {
                        if (this.fSaveDirectory.StartsWith(NoteSettings.RootFilePath))
                        {
                            return NoteSettings.CreateNoteUri(this.fSaveDirectory.Substring(NoteSettings.RootFilePath.Length));
                        }
                        return NoteSettings.CreateNoteUri(this.fSaveDirectory);
                    }
                }
                return NoteSettings.CreateNoteUri(this.fFileRelativePath);
            }
        }

        public void Initialize(INavHost navHost)
        {
            this.fHost = navHost;
        }

        /// <summary>
        /// Returns false only when the user cancels or a save fails. Answering No lets the page be
        /// left and drops the unsaved changes.
        /// </summary>
        public bool CanNavigateAway()
        {
            if (this.fScribble.Modified)
            {
                if (NoteSettings.AutoSaveOnNavigate)
                {
                    return this.Save();
                }
                DialogResult result = MessageBox.Show(this, string.Format(CultureInfo.CurrentCulture, Resources.SaveNote, new object[] { this.Title }), Resources.Save, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button3, 0);
                if (result == DialogResult.Yes)
                {
                    return this.Save();
                }
                if (result == DialogResult.Cancel)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Always builds a one-page blank document first, using the default stationery when one is
        /// configured and college-ruled otherwise, so every failure path still has a document to
        /// show.
        /// </summary>
        public void Navigate(Uri uri, NavigationArgs args)
        {
            bool loaded = false;
            Document document = new Document();
            Stationery stationery = NoteSettings.Stationeries[Resources.CollegeRuledStationery];
            if (NoteSettings.Stationeries.ContainsKey(NoteSettings.DefaultStationeryName))
            {
                stationery = NoteSettings.Stationeries[NoteSettings.DefaultStationeryName];
            }
            document.Pages.Add(new Garviria.OnCourse.Ink.Page(document, stationery));
            this.fSaveDirectory = string.Empty;
            if (uri.AbsolutePath.Length > 0)
            {
                try
                {
                    // Decodes the URI path into a Windows path: slashes become backslashes and '|'
                    // becomes ':'. For example "/C|/Notes/a.ant" becomes "C:\Notes\a.ant", which
                    // is rooted, while "/Math/a.ant" becomes "Math\a.ant" and is joined to the
                    // notes root.
                    this.fFileRelativePath = Uri.UnescapeDataString(uri.AbsolutePath).Replace('/', '\\').Replace('|', ':').Trim(new char[] { '/', '\\' });
                    // Where paths start at '/', a path that names an existing file from the root is that file.
                    if ((Path.DirectorySeparatorChar == '/') && File.Exists(Uri.UnescapeDataString(uri.AbsolutePath)))
                    {
                        this.fFileRelativePath = Uri.UnescapeDataString(uri.AbsolutePath);
                    }
                    if (Path.IsPathRooted(this.fFileRelativePath))
                    {
                        this.fFileFullPath = this.fFileRelativePath;
                    }
                    else
                    {
                        this.fFileFullPath = Path.Combine(NoteSettings.RootFilePath, this.fFileRelativePath);
                    }
                    // An existing file is loaded, and its folder becomes the save folder. A folder
                    // path keeps the blank document and becomes the save folder with both file
                    // paths cleared. Any other path keeps the blank document but keeps the path,
                    // so the first save writes there.
                    if (File.Exists(this.fFileFullPath))
                    {
                        Document loadedDocument = new Document();
                        loadedDocument.Load(this.fFileFullPath);
                        this.fScribble.Document = loadedDocument;
                        this.fSaveDirectory = Path.GetDirectoryName(this.fFileFullPath);
                    }
                    else
                    {
                        if (Directory.Exists(this.fFileFullPath))
                        {
                            this.fSaveDirectory = this.fFileFullPath;
                            this.fFileFullPath = string.Empty;
                            this.fFileRelativePath = string.Empty;
                        }
                        this.fScribble.Document = document;
                    }
                    // Set before the saved state is restored, so an exception while restoring
                    // still keeps the loaded document, whereas a load failure falls through to the
                    // blank-document reset below.
                    loaded = true;
                    if (args.State is NotePageState)
                    {
                        NotePageState state = (NotePageState)args.State;
                        this.fScribble.PageIndex = state.PageIndex;
                        this.fScribble.Zoom = state.Zoom;
                        // GetState stores ScrollPosition as read, and the value is negated here
                        // when it is assigned back, so the two places must change together.
                        this.fScribble.Scribble.ScrollPosition = new Point(-state.ScrollPosition.X, -state.ScrollPosition.Y);
                        this.fScribble.Selection = ScribbleSelection.CreateSelection(this.fScribble.Page, state.CaretLocation);
                        this.fFirstVisible = false;
                    }
                }
                catch (Exception exception)
                {
                    MessageBox.Show(this, this.fFileFullPath, Resources.ErrorLoadingNote, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, 0);
                    Debug.WriteLine(exception.ToString());
                }
            }
            // Reached when the URI path is empty or loading threw; the page then shows an untitled
            // blank note.
            if (!loaded)
            {
                this.fFileFullPath = string.Empty;
                this.fFileRelativePath = string.Empty;
                this.fScribble.Document = document;
            }
            this.fHost.TitleChange(this.Title);
            this.fScribble.Scribble.Font = NoteSettings.DefaultNoteFont;
            this.fScribble.Scribble.ForeColor = NoteSettings.DefaultNoteFontColor;
        }

        public void PerformRefresh()
        {
        }

        public string Find(string targetName)
        {
            return null;
        }

        /// <summary>
        /// Returns null once the editor is gone, so the host keeps no state for a page that has
        /// already been disposed.
        /// </summary>
        public object GetState()
        {
            if ((this.fScribble != null) && !this.fScribble.IsDisposed)
            {
                return new NotePageState(this.fScribble.Scribble.ScrollPosition, this.fScribble.PageIndex, this.fScribble.Zoom, this.fScribble.Selection as ScribbleSelection);
            }
            return null;
        }

        /// <summary>
        /// Works only on a note that already exists on disk. Returns true only after the file has
        /// moved and been reloaded from its new name.
        /// </summary>
        public bool Rename()
        {
            if (File.Exists(this.fFileFullPath))
            {
                using (SaveFileDialog dialog = new SaveFileDialog())
                {
                    dialog.FileName = Path.GetFileName(this.fFileFullPath);
                    dialog.DefaultExt = ".ant";
                    dialog.Filter = string.Format(CultureInfo.InvariantCulture, Resources.RenameNoteFilter, new object[] { dialog.DefaultExt });
                    dialog.FilterIndex = 0;
                    dialog.InitialDirectory = Path.GetDirectoryName(this.fFileFullPath);
                    dialog.FileOk += new CancelEventHandler(this.SaveDialog_FileOk);
                    if (DialogResult.OK == dialog.ShowDialog(this))
                    {
                        Document document = new Document();
                        // The note is saved and the editor gets an empty document before the move,
                        // so the file on disk holds every edit when it is moved.
                        if (!this.Save())
                        {
                            return false;
                        }
                        this.fScribble.Document = new Document();
                        try
                        {
                            File.Move(this.fFileFullPath, dialog.FileName);
                        }
                        catch (Exception exception)
                        {
                            MessageBox.Show(this, dialog.FileName + Environment.NewLine + exception.Message, Resources.ErrorSavingNote, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, 0);
                            document.Load(this.fFileFullPath);
                            this.fScribble.Document = document;
                            return false;
                        }
                        this.fFileFullPath = dialog.FileName;
                        // Strips the root prefix and any leading or trailing separators; a target
                        // outside the root keeps its full path as the relative path.
                        this.fFileRelativePath = this.fFileFullPath;
                        if (this.fFileRelativePath.StartsWith(NoteSettings.RootFilePath))
                        {
                            this.fFileRelativePath = this.fFileRelativePath.Substring(NoteSettings.RootFilePath.Length);
                        }
                        this.fFileRelativePath = this.fFileRelativePath.Trim(new char[] { '/', '\\' });
                        document.Load(this.fFileFullPath);
                        this.fScribble.Document = document;
                        this.fHost.TitleChange(this.Title);
                        this.fHost.LocationUriChange(this.LocationUri);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Handles the file-level commands here and passes every other command to the editor
        /// control.
        /// </summary>
        public void ExecuteCommand(Command command)
        {
            if (command is SaveCommand)
            {
                this.Save();
            }
            else if (command is SaveAsCommand)
            {
                this.SaveAs();
            }
            else if (command is RenameCommand)
            {
                this.Rename();
            }
            else if (command is ShowChangeStationeryCommand)
            {
                this.ChangeStationery_Click(this, EventArgs.Empty);
            }
            else if (command is ShowGoToCommand)
            {
                this.ShowGoTo();
            }
            else if (command is PrintCommand)
            {
                this.Print();
            }
            else if (command is DeleteItemCommand)
            {
                this.Delete();
            }
            else
            {
                this.fScribble.ExecuteCommand(command);
            }
        }

        /// <summary>
        /// Besides returning the enabled state, some branches fill in fields on the command object:
        /// the pickle source and the delete menu text. Callers rely on these side effects.
        /// </summary>
        public bool GetCommandStatus(Command command)
        {
            if (command is SaveCommand)
            {
                // Reads the inner Scribble's Modified flag, whereas CanNavigateAway and Save use
                // the container's flag.
                return this.fScribble.Scribble.Modified;
            }
            if (command is SaveAsCommand)
            {
                return true;
            }
            if (command is RenameCommand)
            {
                return File.Exists(this.fFileFullPath);
            }
            if (command is GetPickleSourceCommand)
            {
                if ((this.fScribble != null) && (this.fScribble.Document != null))
                {
                    ((GetPickleSourceCommand)command).Source = this.fScribble.Document.Source;
                }
                return true;
            }
            if (command is ShowChangeStationeryCommand)
            {
                return true;
            }
            if (command is ShowGoToCommand)
            {
                // Go To is offered only when there is more than one page to jump between.
                return (this.fScribble.Document.Pages.Count > 1);
            }
            if (command is PrintCommand)
            {
                return true;
            }
            if (command is DeleteItemCommand)
            {
                ((DeleteItemCommand)command).DisplayText = Resources.DeleteNoteMenu;
                return File.Exists(this.fFileFullPath);
            }
            return this.fScribble.GetCommandStatus(command);
        }

        private void Application_Idle(object sender, EventArgs e)
        {
            // A disposed or design-time control detaches itself here, because Dispose may never
            // run for it.
            if (this.DesignMode || this.IsDisposed)
            {
                Application.Idle -= new EventHandler(this.Application_Idle);
                this.fIdleRegistered = false;
            }
            else
            {
                // Applies the default zoom on the first idle pass, once the control has a size
                // that the fit-to-page, width or height commands can measure against.
                if (!this.DesignMode && this.fFirstVisible)
                {
                    this.fFirstVisible = false;
                    switch (NoteSettings.DefaultZoomOption)
                    {
                        case ZoomOption.FitToPage:
                            this.fScribble.ExecuteCommand(new FitToPageCommand());
                            break;

                        case ZoomOption.FitToWidth:
                            this.fScribble.ExecuteCommand(new FitToWidthCommand());
                            break;

                        case ZoomOption.FitToHeight:
                            this.fScribble.ExecuteCommand(new FitToHeightCommand());
                            break;

                        case ZoomOption.ActualSize:
                        default:
                            this.fScribble.Zoom = 1f;
                            break;
                    }
                }
                this.OnUpdateToolbars();
            }
        }

        /// <summary>
        /// Builds a suggested file name from whatever is written in the first page's title area.
        /// Returns an empty string when the page has a binder or web parts, when the stationery has
        /// no title area, or when nothing readable is found there.
        /// </summary>
        private string GetFilenameFromDocument()
        {
            string filename = string.Empty;
            if (this.fScribble.Document.Pages.Count > 0)
            {
                Garviria.OnCourse.Ink.Page page = this.fScribble.Document.Pages[0];
                if ((page.IBinder == null) && ((page.WebParts == null) || (page.WebParts.Count <= 0)))
                {
                    Cursor.Current = Cursors.WaitCursor;
                    // Waits for background analysis so that handwriting has already been grouped
                    // into lines and words before it is read.
                    this.fScribble.Document.WaitForBackgroundAnalysis();
                    Stationery stationery = page.Stationery;
                    if ((stationery.TitleRectangleStyle != StationeryRectangleStyle.None) && !stationery.TitleRectangle.IsEmpty)
                    {
                        StringBuilder builder = new StringBuilder();
                        ArrayList list = new ArrayList();
                        Rectangle titleRectangle = stationery.TitleRectangle;
                        list.AddRange(page.DrawElementsInRectangle(titleRectangle, 1E-20f));
                        list.AddRange(page.InkElementsInRectangle(titleRectangle, 25f));
                        // Sorting the mixed typed and ink elements gives the order in which their
                        // text is joined; each piece is followed by a single space.
                        list.Sort();
                        ArrayList children = new ArrayList();
                        foreach (Element element in list)
                        {
                            if (element is TextElement)
                            {
                                string plainText = (element as TextElement).GetPlainText();
                                // Only the first line of a typed block is used, so "Week
                                // 3\r\nNotes" gives "Week 3". A text that starts with a line break
                                // has index 0 and keeps its whole text.
                                int index = plainText.IndexOf("\r\n");
                                if (index > 0)
                                {
                                    plainText = plainText.Substring(0, index);
                                }
                                children.Add(plainText);
                                children.Add(" ");
                            }
                            else if (element is InkParagraphElement)
                            {
                                // Only the first ink line of a paragraph counts; its words are
                                // added one by one so the ink can be recognized together with the
                                // typed text.
                                if (element.Elements.Count > 0)
                                {
                                    InkLineElement firstLine = element.Elements[0] as InkLineElement;
                                    foreach (InkWordElement word in firstLine.Elements)
                                    {
                                        children.Add(word);
                                        children.Add(" ");
                                    }
                                    if ((children.Count > 0) && (children[children.Count - 1].ToString() != " "))
                                    {
                                        children.Add(" ");
                                    }
                                }
                            }
                            else
                            {
                                if (element is InkLineElement)
                                {
                                    foreach (InkWordElement word in element.Elements)
                                    {
                                        children.Add(word);
                                        children.Add(" ");
                                    }
                                    // A bare ink line contributes its words and then ends the
                                    // scan, so elements that sort after it are ignored.
                                    break;
                                }
                                if (element is InkWordElement)
                                {
                                    children.Add(element);
                                    children.Add(" ");
                                }
                            }
                        }
                        // Drops the trailing separator spaces so the suggested name doesn't end in
                        // blanks.
                        while ((children.Count > 0) && (children[children.Count - 1].ToString() == " "))
                        {
                            children.RemoveAt(children.Count - 1);
                        }
                        // The baseline sits TitleBaselineSpaceAfter above the bottom of the title
                        // rectangle, and InkString uses it to place the words when turning them
                        // into text.
                        int lineBaseline = titleRectangle.Bottom - this.fScribble.Stationery.TitleBaselineSpaceAfter;
                        InkString str = InkString.FromTextAndInk(children.ToArray(), titleRectangle, lineBaseline);
                        if (str.ToString().Length > 0)
                        {
                            filename = str.ToPlainText();
                        }
                    }
                    Cursor.Current = Cursors.Default;
                }
            }
            // The name is cut to 0xff (255) characters, so a long title still fits in the dialog's
            // file name box.
            if ((filename != null) && (filename.Length > 0xff))
            {
                filename = filename.Substring(0, 0xff);
            }
            return filename;
        }

        /// <summary>
        /// With allowFilters true, export formats are offered too. Returns true when a file was
        /// chosen, or when an export succeeded.
        /// </summary>
        private bool ShowSaveDialog(bool allowFilters)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.FileOk += new CancelEventHandler(this.SaveDialog_FileOk);
                dialog.RestoreDirectory = true;
                // A new note gets a name suggested from its title area and passed through
                // Crawler.GetSafeFileName; a note with a file keeps its current name.
                if (((this.fFileFullPath == null) || (this.fFileFullPath.Length == 0)) || (this.fFileFullPath == NoteSettings.RootFilePath))
                {
                    string fileName = this.GetFilenameFromDocument();
                    fileName = Crawler.GetSafeFileName(fileName);
                    dialog.FileName = fileName;
                }
                else
                {
                    dialog.FileName = Path.GetFileNameWithoutExtension(this.fFileFullPath);
                }
                dialog.DefaultExt = ".ant";
                if (allowFilters)
                {
                    dialog.Filter = Resources.SaveAsFilter;
                }
                else
                {
                    dialog.Filter = Resources.SaveFilter;
                }
                dialog.FilterIndex = 0;
                // Opens in the save folder when it still exists, otherwise in the notes root.
                if ((this.fSaveDirectory.Length > 0) && Directory.Exists(this.fSaveDirectory))
                {
                    dialog.InitialDirectory = this.fSaveDirectory;
                }
                else
                {
                    dialog.InitialDirectory = NoteSettings.RootFilePath;
                }
                if (DialogResult.OK == dialog.ShowDialog(this))
                {
                    // Filter 1 is the native note format. Higher indexes export a copy and leave
                    // the note's own path, title and location unchanged.
                    if (dialog.FilterIndex > 1)
                    {
                        this.fExported = true;
                        return this.Export(dialog.FileName, dialog.FilterIndex);
                    }
                    this.fFileFullPath = dialog.FileName;
                    this.fFileRelativePath = this.fFileFullPath;
                    this.fSaveDirectory = string.Empty;
                    // The relative path loses the root prefix and one leading separator, for
                    // example "<root>\Math\a.ant" becomes "Math\a.ant".
                    if (this.fFileRelativePath.StartsWith(NoteSettings.RootFilePath))
                    {
                        this.fFileRelativePath = this.fFileRelativePath.Substring(NoteSettings.RootFilePath.Length);
                    }
                    if (this.fFileRelativePath.StartsWith("/") || this.fFileRelativePath.StartsWith(@"\"))
                    {
                        this.fFileRelativePath = this.fFileRelativePath.Substring(1);
                    }
                    this.fHost.TitleChange(this.Title);
                    this.fHost.LocationUriChange(this.LocationUri);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// When saving is restricted to the root, a path outside it, compared without case, cancels
        /// the OK so the dialog stays open and the user can choose again.
        /// </summary>
        private void SaveDialog_FileOk(object sender, CancelEventArgs e)
        {
            SaveFileDialog dialog = sender as SaveFileDialog;
            if ((dialog != null) && NoteSettings.LimitSaveToRoot)
            {
                string root = NoteSettings.RootFilePath.TrimEnd(new char[] { '/', '\\' }).ToLowerInvariant() + Path.DirectorySeparatorChar;
                if (!dialog.FileName.ToLowerInvariant().StartsWith(root))
                {
                    e.Cancel = true;
                    MessageBox.Show(this, string.Format(CultureInfo.CurrentCulture, Resources.SaveNotesRestrictionText, new object[] { NoteSettings.RootFilePath }), Resources.SaveNotesRestrictionCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1, 0);
                }
            }
        }

        /// <summary>
        /// The type is the filter index chosen in the Save As dialog: 2 is web archive, 3 rich
        /// text, 4 plain text, 5 ink of the current page only and 6 an image of the current page
        /// only. FileMode.Create replaces any existing file with that name.
        /// </summary>
        private bool Export(string filename, int type)
        {
            try
            {
                using (FileStream stream = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite))
                {
                    switch (type)
                    {
                        case 2:
                        {
                            MhtmlInformation information = new MhtmlInformation();
                            information.BottomText = string.Empty;
                            information.TopText = string.Empty;
                            Mhtml.ExportScribble(this.fScribble.Document, stream, information);
                            break;
                        }
                        case 3:
                            RichText.ExportScribble(this.fScribble.Document, stream);
                            break;

                        case 4:
                            PlainText.ExportScribble(this.fScribble.Document, stream);
                            break;

                        case 5:
                            Isf.ExportPage(this.fScribble.Document, this.fScribble.PageIndex, stream);
                            break;

                        case 6:
                            Garviria.OnCourse.Ink.Converters.Image.ExportPage(this.fScribble.Document, this.fScribble.PageIndex, stream);
                            break;
                    }
                    stream.Close();
                }
                return true;
            }
            catch (Exception exception)
            {
                MessageBox.Show(this, Resources.SaveAsErrorMessage + filename + Environment.NewLine + exception.Message, Resources.SaveAsErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, 0);
            }
            return false;
        }

        /// <summary>
        /// Once the dialog has chosen the native file, Save writes it to the path set at that point;
        /// an export writes only the exported copy.
        /// </summary>
        public bool SaveAs()
        {
            this.fExported = false;
            if (!this.ShowSaveDialog(true))
            {
                return false;
            }
            if (this.fExported)
            {
                return true;
            }
            return this.Save();
        }

        /// <summary>
        /// A note with no path, or whose path is the root itself, asks for a name first; cancelling
        /// that dialog returns false and writes nothing.
        /// </summary>
        public bool Save()
        {
            if ((((this.fFileFullPath == null) || (this.fFileFullPath.Length == 0)) || (this.fFileFullPath == NoteSettings.RootFilePath)) && !this.ShowSaveDialog(false))
            {
                return false;
            }
            bool saved = true;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Creates missing folders, so a name typed into a new subfolder still saves.
                if (!Directory.Exists(Path.GetDirectoryName(this.fFileFullPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(this.fFileFullPath));
                }
            }
            catch (PathTooLongException)
            {
                MessageBox.Show(this, Resources.PathTooLongErrorText, Resources.PathTooLongErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1, 0);
                return false;
            }
            try
            {
                this.fScribble.Document.Save(this.fFileFullPath, true);
                // Modified is cleared only after a successful write, so after a failure the note
                // still counts as unsaved and prompts again on navigation.
                this.fScribble.Modified = false;
            }
            catch
            {
                MessageBox.Show(this, this.fFileFullPath, Resources.ErrorSavingNote, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, 0);
                saved = false;
            }
            Cursor.Current = Cursors.Default;
            return saved;
        }

        /// <summary>
        /// Closes only if there is nothing to save or the save succeeded; a cancelled or failed
        /// save keeps the page open.
        /// </summary>
        public void SaveAndClose()
        {
            if (!this.fScribble.Modified || this.Save())
            {
                this.Close();
            }
        }

        /// <summary>
        /// Handlers of NoteSettings.OnCloseNote can take over the close. Otherwise the host goes
        /// back one step in its history, or closes this target when there is no history.
        /// </summary>
        public void Close()
        {
            PathHandledEventArgs args = new PathHandledEventArgs(this.fHost, this.FileFullPath, this.FileRelativePath);
            NoteSettings.OnCloseNote(args);
            if (!args.Handled)
            {
                if (this.fHost.GetBackTitles().Length > 0)
                {
                    this.fHost.Back(0);
                }
                else
                {
                    this.fHost.CloseTarget();
                }
            }
        }

        /// <summary>
        /// Deleting needs an existing file, no veto from NoteDeleting handlers, and the user's
        /// confirmation.
        /// </summary>
        public void Delete()
        {
            if (File.Exists(this.FileFullPath))
            {
                PathCancelEventArgs args = new PathCancelEventArgs(this.FileFullPath, this.FileRelativePath);
                NoteSettings.OnNoteDeleting(args);
                if (!args.Cancel && ConfirmDelete.Confirm(this, Path.GetFileName(this.FileRelativePath)))
                {
                    try
                    {
                        // The editor gets an empty document before the file is recycled, and the
                        // paths are cleared before Close, so the close handlers see an untitled
                        // note.
                        this.Scribble.Document = new Document();
                        DataFile.RecycleFileOrFolder(this.FileFullPath);
                        this.FileFullPath = string.Empty;
                        this.FileRelativePath = string.Empty;
                        this.Close();
                    }
                    catch
                    {
                        MessageBox.Show(this, this.FileFullPath, Resources.ErrorDeleteFile, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a separator and a Change Stationery item to the editor's context menu.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            this.fScribble.Scribble.ContextMenu.MenuItems.Add(new MenuItem("-"));
            this.fScribble.Scribble.ContextMenu.MenuItems.Add(new MenuItem(Resources.ChangeStationeryMenu, new EventHandler(this.ChangeStationery_Click)));
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            this.fScribble.Focus();
        }

        /// <summary>
        /// KeyData includes the modifiers, so only exactly Ctrl+S and Ctrl+G match; Ctrl+Shift+S
        /// does nothing here.
        /// </summary>
        private void Scribble_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyData)
            {
                case (Keys.Control | Keys.S):
                    this.Save();
                    break;

                case (Keys.Control | Keys.G):
                    this.ShowGoTo();
                    break;
            }
        }

        private void ShowGoTo()
        {
            if (this.fScribble.Document.Pages.Count > 1)
            {
                using (GoToPage page = new GoToPage())
                {
                    page.NumberOfPages = this.fScribble.Document.Pages.Count;
                    // The dialog counts pages from 1 and PageIndex counts from 0, so page 3 in the
                    // dialog is index 2.
                    page.Page = this.fScribble.PageIndex + 1;
                    if (DialogResult.OK == page.ShowDialog(this))
                    {
                        this.fScribble.PageIndex = page.Page - 1;
                    }
                }
            }
        }

        private void ChangeStationery_Click(object sender, EventArgs e)
        {
            // Calling GetCommandStatus fills the command with the current page's stationery, which
            // is then used to preselect that stationery in the chooser.
            ChangeStationeryCommand command = new ChangeStationeryCommand(new Stationery());
            this.fScribble.GetCommandStatus(command);
            ChooseStationery stationery = new ChooseStationery();
            stationery.ShowSetAsDefault = true;
            if (((command.Stationery != null) && (command.Stationery.DisplayName != null)) && (command.Stationery.DisplayName.Length > 0))
            {
                stationery.SelectedDisplayName = command.Stationery.DisplayName;
            }
            else
            {
                stationery.SelectedDisplayName = NoteSettings.DefaultStationeryName;
            }
            if (DialogResult.OK == stationery.ShowDialog(this))
            {
                command.Stationery = stationery.Stationery;
                // With Set As Default ticked, the choice also becomes the stationery for new notes
                // created by Navigate.
                if (stationery.SetAsDefault)
                {
                    NoteSettings.DefaultStationeryName = stationery.SelectedDisplayName;
                }
                this.fScribble.ExecuteCommand(command);
            }
        }

        /// <summary>
        /// Background analysis finishes before printing, and the dialog starts with the full page
        /// range.
        /// </summary>
        public void Print()
        {
            PrintDocument document = new PrintDocument();
            document.PrintPage += new PrintPageEventHandler(this.PrintPage);
            this.fScribble.Document.WaitForBackgroundAnalysis();
            document.DocumentName = this.Title;
            document.PrinterSettings.FromPage = 1;
            document.PrinterSettings.ToPage = this.fScribble.Document.Pages.Count;
            document.PrinterSettings.MaximumPage = this.fScribble.Document.Pages.Count;
            PrintDialog dialog = new PrintDialog();
            dialog.AllowSelection = false;
            dialog.AllowSomePages = true;
            dialog.ShowNetwork = true;
            dialog.Document = document;
            document.OriginAtMargins = true;
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                this.fPrintPhysicalRectangles.Clear();
                // PrintPage receives first as true on its first call and resets the page from the
                // chosen range anyway, so these values are only a starting point.
                this.fCurrentPageNumber = dialog.PrinterSettings.FromPage - 1;
                this.fPrintRectangle = 0;
                this.fFirstPage = true;
                try
                {
                    document.Print();
                }
                catch (Exception exception)
                {
                    MessageBox.Show(this, exception.Message, Resources.PrintErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, 0);
                }
            }
        }

        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            this.PrintPage(e, 0, this.fFirstPage);
            this.fFirstPage = false;
        }

        /// <summary>
        /// Turns the dialog's 1-based range into clamped 0-based indexes. For example, From 2 To 9
        /// on a 5-page note gives from 1 and to 4.
        /// </summary>
        public void PrintPage(PrintPageEventArgs e, int header, bool first)
        {
            this.PrintPage(e, header, first, Math.Max(0, e.PageSettings.PrinterSettings.FromPage - 1), Math.Min(this.fScribble.Document.Pages.Count - 1, e.PageSettings.PrinterSettings.ToPage - 1));
        }

        /// <summary>
        /// Prints one physical strip per call and sets HasMorePages until every strip of pages from
        /// through to is done. The header, in the same hundredths-of-an-inch units as MarginBounds,
        /// reserves space at the top of page 0.
        /// </summary>
        public void PrintPage(PrintPageEventArgs e, int header, bool first, int from, int to)
        {
            if (first)
            {
                this.fCurrentPageNumber = from;
                this.fPrintRectangle = 0;
            }
            Renderer renderer = new Renderer(this.fScribble.Document);
            renderer.RenderStationeryTitle = this.fScribble.RenderStationeryTitle;
            // MarginBounds is in hundredths of an inch; multiplying by 2540/100 converts it to
            // hundredths of a millimetre, for example 650 by 900 becomes 16510 by 22860.
            Rectangle originalSize = new Rectangle(0, 0, e.MarginBounds.Width * 2540 / 100, e.MarginBounds.Height * 2540 / 100);
            // On the first strip of the job, each page's strips are computed once. The list is
            // filled from page 0, so its indexes match document page numbers even when printing
            // starts later.
            if ((this.fCurrentPageNumber == from) && (this.fPrintRectangle == 0))
            {
                this.fPrintPhysicalRectangles.Clear();
                for (int i = 0; i < Math.Min(to + 1, this.fScribble.Document.Pages.Count); i++)
                {
                    Rectangle adjustedSize = this.GetAdjustedSize(this.fScribble.Document.Pages[i], originalSize);
                    Size size = adjustedSize.Size;
                    if ((i == 0) && (header > 0))
                    {
                        // Page 0 loses the header height from its first strip, so the strips
                        // continue below the header.
                        size.Height -= (header * 2540) / 100;
                    }
                    this.fScribble.Document.WaitForBackgroundAnalysis();
                    this.fPrintPhysicalRectangles.Add(renderer.GetPhysicalPages(i, size, adjustedSize.Size));
                }
            }
            Rectangle[] pageStrips = (Rectangle[])this.fPrintPhysicalRectangles[this.fCurrentPageNumber];
            Rectangle strip = pageStrips[this.fPrintRectangle];
            Rectangle pageBounds = this.GetAdjustedSize(this.fScribble.Document.Pages[this.fCurrentPageNumber], originalSize);
            GraphicsState gstate = e.Graphics.Save();
            // Scale that stretches the strip to the width of the adjusted page: an adjusted width
            // of 16510 and a strip 20000 wide give 0.8255.
            float scale = ((float)pageBounds.Width) / ((float)strip.Width);
            // With OriginAtMargins the graphics come already offset by the margins. That offset is
            // removed and then applied again inside the scaled space, times 25.4, so margins and
            // drawing share one unit.
            SizeF marginOffset = new SizeF(e.Graphics.Transform.OffsetX, e.Graphics.Transform.OffsetY);
            e.Graphics.TranslateTransform(-marginOffset.Width, -marginOffset.Height);
            if (((header > 0) && (this.fCurrentPageNumber == 0)) && (this.fPrintRectangle == 0))
            {
                marginOffset.Height += header;
            }
            e.Graphics.PageUnit = GraphicsUnit.Pixel;
            // One hundredth of a millimetre is Dpi/2540 pixels, so the drawing units print at
            // their physical size before the strip scale is applied.
            e.Graphics.ScaleTransform((e.Graphics.DpiX / 2540f) * scale, (e.Graphics.DpiY / 2540f) * scale);
            e.Graphics.TranslateTransform(((marginOffset.Width * 25.4f) + pageBounds.X) / scale, ((marginOffset.Height * 25.4f) + pageBounds.Y) / scale, MatrixOrder.Prepend);
            // Shifts the strip's top to the printable origin, so the second strip of a tall page
            // starts at the top of the next sheet.
            e.Graphics.TranslateTransform(0f, -strip.Top);
            renderer.Draw(e.Graphics, this.fCurrentPageNumber, strip, this.fScribble.Document.Pages[this.fCurrentPageNumber].Size);
            e.Graphics.Restore(gstate);
            // Moves to the next strip, or to the first strip of the next page once the current
            // page's strips are used up.
            if (++this.fPrintRectangle >= pageStrips.Length)
            {
                this.fPrintRectangle = 0;
                this.fCurrentPageNumber++;
            }
            // Ends the job once the page index passes the last computed page, that is, to plus 1.
            e.HasMorePages = this.fCurrentPageNumber < this.fPrintPhysicalRectangles.Count;
        }

        /// <summary>
        /// Changes the print area only for a printable area of exactly 16510 by 22860, in either
        /// orientation, and only when the page is wider than it; in every other case the margin
        /// area is returned unchanged.
        /// </summary>
        private Rectangle GetAdjustedSize(Garviria.OnCourse.Ink.Page page, Rectangle originalSize)
        {
            if ((originalSize == new Rectangle(0, 0, 16510, 22860)) || (originalSize == new Rectangle(0, 0, 22860, 16510)))
            {
                if (page.Width > originalSize.Width)
                {
                    if (page.IBinder != null)
                    {
                        return new Rectangle(-1905, -1905, page.IBinder.Width, page.IBinder.Height);
                    }
                    // Width is capped at 0x4f60 and centred. A page 20000 wide gives x = (16510 -
                    // 20000) / 2 = -1745, so it runs past both margins by the same amount.
                    int width = Math.Min(page.Width, 0x4f60);
                    int x = (originalSize.Width - width) / 2;
                    return new Rectangle(x, originalSize.Y, width, originalSize.Height);
                }
            }
            return originalSize;
        }
    }
}
