/*
 * Shows the folders below a navigated subfolder of the notes root as a tree, and reports
 * selections and delete requests through the NodeSelected and NodeDeleting events. Navigate must
 * run first: it sets fFolder and fSubFolder, starts a FileSystemWatcher and builds the tree with
 * PerformRefresh, which every later rebuild reuses. Watcher events arrive off the UI thread and
 * are marshalled with BeginInvoke. Creates and deletes restart a 500 ms timer, so a burst of
 * changes ends in one rebuild, while renames patch the matching node in place. Keys, menus and
 * host commands all go through ExecuteCommand, and fIgnoreNextSelection lets selection changes
 * made in code skip NodeSelected.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using Garviria.Win32;
using Garviria.OnCourse.Dialogs;
using Garviria.OnCourse.Properties;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;

namespace Garviria.OnCourse.Notes
{
/// <summary>
/// Besides being a UserControl, the panel acts as a navigation target (INavTarget) and a command
/// target (ICommandTarget) for its host.
/// </summary>
public class FileTree : System.Windows.Forms.UserControl, INavTarget, ICommandTarget
{
    private System.Windows.Forms.ImageList fImageList;
    private System.Windows.Forms.TreeView fTree;
    private System.Windows.Forms.Timer fRefreshTimer;
    private System.Windows.Forms.ContextMenuStrip fContextMenu;
    private System.Windows.Forms.ToolStripMenuItem fOpenMenu;
    private System.Windows.Forms.ToolStripMenuItem fDeleteMenu;
    private System.Windows.Forms.ToolStripMenuItem fRenameMenu;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    private System.Windows.Forms.ToolStripMenuItem fNewFolder;
    private System.Windows.Forms.ContextMenuStrip fDragContext;
    private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
    private System.Windows.Forms.ToolStripMenuItem moveToolStripMenuItem;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
    private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;

    private System.ComponentModel.IContainer components = null;
    /// <summary>
    /// Set by Initialize and used during renames and deletes, so Initialize must run before those
    /// happen.
    /// </summary>
    private INavHost fHost = null;

    /// <summary>
    /// fFolder is the absolute folder shown as the top node, and fSubFolder is its path relative to
    /// NoteSettings.RootFilePath; Navigate sets both.
    /// </summary>
    private string fFolder = string.Empty;
    private string fSubFolder = string.Empty;
    /// <summary>
    /// One-shot flag: the next AfterSelect skips NodeSelected and then clears the flag, so it must
    /// only be set just before a selection change that will really fire.
    /// </summary>
    private bool fIgnoreNextSelection = false;
    private System.IO.FileSystemWatcher fWatcher = null;
    /// <summary>
    /// The selection from before the context menu opened, restored when the menu closes without a
    /// click.
    /// </summary>
    private System.Windows.Forms.TreeNode fBeforeContextNode = null;

    // Drag/drop
    private string fDropItemPath = string.Empty;
    /// <summary>
    /// The target folder and event args saved for a right-button drop, kept until an item on the
    /// drop menu is clicked.
    /// </summary>
    private DragEventArgs fDropEventArgs = null;
    /// <summary>
    /// Set on every DragOver from right-button state (KeyState bit 2); at drop time the button is
    /// already up, so this value from the last DragOver decides.
    /// </summary>
    private bool fContextDrop = false;

    // Sorter class to make names sort alphabetically without regard to case
    private class Sorter : IComparer
    {
        /// <summary>
        /// Orders nodes by their labels through Win32.StrCmpLogicalW. Because fTree.Sorted is set,
        /// the tree calls this on every insert; a non-TreeNode argument throws ArgumentException.
        /// </summary>
        public int Compare(object x, object y)
        {
            TreeNode l = x as TreeNode;
            TreeNode r = y as TreeNode;
            if (l == null || r == null)
                throw new ArgumentException();

            return Win32.StrCmpLogicalW(l.Text, r.Text);
        }
    }

    protected override void Dispose( bool disposing )
    {
        if ( disposing && (components != null) )
        {
            components.Dispose();
        }
        // Unhooks the watcher as well as the designer components, so a queued watcher event cannot
        // reach a disposed control.
        PerformDispose(disposing);
        base.Dispose( disposing );
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// DragEnter and DragOver share Tree_DragOver, so the drop effect is worked out as soon as the
    /// cursor enters the tree.
    /// </summary>
    private void InitializeComponent() {
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileTree));
        this.fImageList = new System.Windows.Forms.ImageList(this.components);
        this.fTree = new System.Windows.Forms.TreeView();
        this.fContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.fOpenMenu = new System.Windows.Forms.ToolStripMenuItem();
        this.fDeleteMenu = new System.Windows.Forms.ToolStripMenuItem();
        this.fRenameMenu = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
        this.fNewFolder = new System.Windows.Forms.ToolStripMenuItem();
        this.fRefreshTimer = new System.Windows.Forms.Timer(this.components);
        this.fDragContext = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.moveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
        this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
        this.fContextMenu.SuspendLayout();
        this.fDragContext.SuspendLayout();
        this.SuspendLayout();
        // 
        // fImageList
        // 
        this.fImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("fImageList.ImageStream")));
        this.fImageList.TransparentColor = System.Drawing.Color.Transparent;
        this.fImageList.Images.SetKeyName(0, "folder.png");
        // 
        // fTree
        // 
        resources.ApplyResources(this.fTree, "fTree");
        this.fTree.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.fTree.ContextMenuStrip = this.fContextMenu;
        this.fTree.HideSelection = false;
        this.fTree.ImageList = this.fImageList;
        this.fTree.LabelEdit = true;
        this.fTree.Name = "fTree";
        this.fTree.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
        ((System.Windows.Forms.TreeNode)(resources.GetObject("fTree.Nodes")))});
        this.fTree.ShowRootLines = false;
        this.fTree.DragDrop += new System.Windows.Forms.DragEventHandler(this.Tree_DragDrop);
        this.fTree.DragOver += new System.Windows.Forms.DragEventHandler(this.Tree_DragOver);
        this.fTree.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.Tree_BeforeCollapse);
        this.fTree.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.Tree_AfterLabelEdit);
        this.fTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.Tree_AfterSelect);
        this.fTree.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.Tree_NodeMouseClick);
        this.fTree.DragEnter += new System.Windows.Forms.DragEventHandler(this.Tree_DragOver);
        this.fTree.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.Tree_BeforeLabelEdit);
        this.fTree.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Tree_KeyDown);
        this.fTree.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.Tree_ItemDrag);
        // 
        // fContextMenu
        // 
        resources.ApplyResources(this.fContextMenu, "fContextMenu");
        this.fContextMenu.AccessibleRole = System.Windows.Forms.AccessibleRole.MenuPopup;
        this.fContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.fOpenMenu,
        this.fDeleteMenu,
        this.fRenameMenu,
        this.toolStripSeparator1,
        this.fNewFolder});
        this.fContextMenu.Name = "fContextMenu";
        this.fContextMenu.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.ContextMenu_Closed);
        this.fContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.ContextMenu_Opening);
        // 
        // fOpenMenu
        // 
        this.fOpenMenu.Name = "fOpenMenu";
        resources.ApplyResources(this.fOpenMenu, "fOpenMenu");
        this.fOpenMenu.Click += new System.EventHandler(this.OpenMenu_Click);
        // 
        // fDeleteMenu
        // 
        this.fDeleteMenu.Image = global::Garviria.OnCourse.Properties.Resources.delete2;
        this.fDeleteMenu.Name = "fDeleteMenu";
        resources.ApplyResources(this.fDeleteMenu, "fDeleteMenu");
        this.fDeleteMenu.Click += new System.EventHandler(this.DeleteMenu_Click);
        // 
        // fRenameMenu
        // 
        this.fRenameMenu.Image = global::Garviria.OnCourse.Properties.Resources.document_refresh;
        this.fRenameMenu.Name = "fRenameMenu";
        resources.ApplyResources(this.fRenameMenu, "fRenameMenu");
        this.fRenameMenu.Click += new System.EventHandler(this.RenameMenu_Click);
        // 
        // toolStripSeparator1
        // 
        this.toolStripSeparator1.Name = "toolStripSeparator1";
        resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
        // 
        // fNewFolder
        // 
        this.fNewFolder.Image = global::Garviria.OnCourse.Properties.Resources.folder_add;
        this.fNewFolder.Name = "fNewFolder";
        resources.ApplyResources(this.fNewFolder, "fNewFolder");
        this.fNewFolder.Click += new System.EventHandler(this.NewFolder_Click);
        // 
        // fRefreshTimer
        // 
        this.fRefreshTimer.Interval = 500;
        this.fRefreshTimer.Tick += new System.EventHandler(this.RefreshTimer_Tick);
        // 
        // fDragContext
        // 
        resources.ApplyResources(this.fDragContext, "fDragContext");
        this.fDragContext.AccessibleRole = System.Windows.Forms.AccessibleRole.MenuPopup;
        this.fDragContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.copyToolStripMenuItem,
        this.moveToolStripMenuItem,
        this.toolStripSeparator2,
        this.toolStripMenuItem1});
        this.fDragContext.Name = "fDragContext";
        // 
        // copyToolStripMenuItem
        // 
        this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
        resources.ApplyResources(this.copyToolStripMenuItem, "copyToolStripMenuItem");
        this.copyToolStripMenuItem.Click += new System.EventHandler(this.DropCopy_Click);
        // 
        // moveToolStripMenuItem
        // 
        resources.ApplyResources(this.moveToolStripMenuItem, "moveToolStripMenuItem");
        this.moveToolStripMenuItem.Name = "moveToolStripMenuItem";
        this.moveToolStripMenuItem.Click += new System.EventHandler(this.DropMove_Click);
        // 
        // toolStripSeparator2
        // 
        this.toolStripSeparator2.Name = "toolStripSeparator2";
        resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
        // 
        // toolStripMenuItem1
        // 
        this.toolStripMenuItem1.Name = "toolStripMenuItem1";
        resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
        this.toolStripMenuItem1.Click += new System.EventHandler(this.DropCancel_Click);
        // 
        // FileTree
        // 
        this.BackColor = System.Drawing.SystemColors.Window;
        this.Controls.Add(this.fTree);
        this.Name = "FileTree";
        resources.ApplyResources(this, "$this");
        this.fContextMenu.ResumeLayout(false);
        this.fDragContext.ResumeLayout(false);
        this.ResumeLayout(false);
    }
    #endregion

    public static System.Uri CreateTreeUri(string relativePath)
    {
        UriBuilder builder = new UriBuilder();
        builder.Scheme = TabbedBrowser.Scheme;
        builder.Host = "filetree";
        builder.Path = relativePath;
        return builder.Uri;
    }

    public FileTree()
    {
        InitializeComponent();
        I18N.LocalizeControl(this);

        fTree.Sorted = true;
        fTree.TreeViewNodeSorter = new Sorter();
        // Goes through the AllowDrop override, which also enables drops on the inner TreeView that
        // actually receives them.
        AllowDrop = true;
    }

    private void PerformDispose(bool disposing)
    {
        if (fWatcher != null)
        {
            fWatcher.EnableRaisingEvents = false;
            fWatcher.Renamed -= Watcher_Renamed;
            fWatcher.Created -= Watcher_Created;
            fWatcher.Deleted -= Watcher_Deleted;
            fWatcher = null;
        }
    }

    #region Navigation events
    public event PathEventHandler NodeSelected;
    public event PathCancelEventHandler NodeDeleting;

    protected void OnNodeSelected(TreeNode node)
    {
        // Listeners get both the disk path from GetFullPath and the path below the top node from
        // GetPath.
        if (NodeSelected != null)
            NodeSelected(this, new PathEventArgs(GetFullPath(node), GetPath(node)));
    }

    protected bool OnNodeDeleting(TreeNode node)
    {
        // The args are built even when nobody listens, so a missing handler means deletion goes
        // ahead.
        PathCancelEventArgs e = new PathCancelEventArgs(GetFullPath(node), GetPath(node));
        if (NodeDeleting != null)
            NodeDeleting(this, e);

        return !e.Cancel;
    }
    #endregion

    public override bool AllowDrop
    {
        get
        {
            return base.AllowDrop;
        }
        set
        {
            base.AllowDrop = value;
            fTree.AllowDrop = value;
        }
    }

    #region INavTarget members
    public bool CanNavigateAway()
    {
        return true;
    }

    public string Find(string targetName)
    {
        return null;
    }

    public object GetState()
    {
        // Round-trips with Navigate: a string state passed back in args.State is handed to
        // SelectRelativePath to restore the selection.
        return SelectedRelativePath;
    }

    public string Title
    {
        get
        {
            // Empty while the tree shows the notes root itself.
            return fSubFolder;
        }
    }

    public System.Drawing.Image Image
    {
        get
        {
            return null;
        }
    }

    public void Initialize(INavHost navHost)
    {
        fHost = navHost;
    }

    public System.Uri LocationUri
    {
        get
        {
            return CreateTreeUri(fSubFolder);
        }
    }

    public void Navigate(Uri uri, NavigationArgs args)
    {
        fSubFolder = Uri.UnescapeDataString(uri.AbsolutePath);
        if (fSubFolder.StartsWith("/"))
            fSubFolder = fSubFolder.Substring(1);

        fFolder = System.IO.Path.Combine(NoteSettings.RootFilePath, fSubFolder);
        // Walks up toward the root until a folder exists, e.g. a missing "Math/Week1" falls back
        // to "Math", then to "" (the root), where the loop stops.
        while (!string.IsNullOrEmpty(fSubFolder) && !System.IO.Directory.Exists(fFolder) && fFolder.Length >= NoteSettings.RootFilePath.Length)
        {
            fSubFolder = System.IO.Path.GetDirectoryName(fSubFolder);
            fFolder = System.IO.Path.Combine(NoteSettings.RootFilePath, fSubFolder);
        }

        // Only reached when even the fallback folder is missing, e.g. when the root itself does
        // not exist.
        if (!System.IO.Directory.Exists(fFolder))
            throw new Exception("Tried to navigate to non-existent folder: " + System.Web.HttpUtility.UrlDecode(uri.AbsolutePath));

        fWatcher = new FileSystemWatcher(fFolder);
        fWatcher.Filter = "";
        fWatcher.IncludeSubdirectories = true;
        // Watches folder names and write times in the whole subtree; the Filter is set to an empty
        // string.
        fWatcher.NotifyFilter = NotifyFilters.DirectoryName | NotifyFilters.LastWrite;
        fWatcher.Renamed += Watcher_Renamed;
        fWatcher.Created += Watcher_Created;
        fWatcher.Deleted += Watcher_Deleted;
        try
        {
            // If enabling events throws, the tree still loads but no longer follows changes on
            // disk.
            fWatcher.EnableRaisingEvents = true;
        }
        catch { }

        PerformRefresh();

        if (fTree.Nodes.Count > 0)
        {
            // Marks the default selection of the top node as programmatic so navigating does not
            // raise NodeSelected.
            fIgnoreNextSelection = true;
            fTree.SelectedNode = fTree.Nodes[0];
        }

        if (args.State is string)
            SelectRelativePath(args.State.ToString());
    }

    public void PerformRefresh()
    {
        // The flag stays set for the whole rebuild, so restoring the old selection raises no
        // NodeSelected.
        fIgnoreNextSelection = true;
        string fullPath = null;
        // Selection is kept by label path (TreeNode.FullPath), since the node objects are thrown
        // away by Clear. If that path no longer exists, the top node is selected: Mono's tree,
        // focused with no selection, selects again the node that Navigate selected, which Clear
        // has removed. Mono's tree keeps a removed node as its selection, so one no longer in the
        // tree counts as none; an open label edit is cancelled, as its node goes.
        if (fTree.SelectedNode != null && fTree.SelectedNode.TreeView != null)
            fullPath = fTree.SelectedNode.FullPath;
        if (fTree.SelectedNode != null && fTree.SelectedNode.IsEditing)
            fTree.SelectedNode.EndEdit(true);

        fTree.BeginUpdate();
        fTree.Nodes.Clear();

        if (System.IO.Directory.Exists(fFolder))
        {
            string name = System.IO.Path.GetFileName(fFolder);
            if (fFolder == NoteSettings.RootFilePath)
                name = NoteSettings.sRootFileLabel;

            TreeNode node = fTree.Nodes.Add(name);
            LoadNodes(fFolder, node);
            node.Expand();
        }

        if (fullPath != null)
        {
            fTree.SelectedNode = FindNode(fTree.Nodes, fullPath);
            if (fTree.SelectedNode == null && fTree.Nodes.Count > 0)
                fTree.SelectedNode = fTree.Nodes[0];
            if (fTree.SelectedNode != null)
                fTree.SelectedNode.Expand();
        }
        fTree.EndUpdate();
        fIgnoreNextSelection = false;
    }

    /// <summary>
    /// Select the node in the tree view associated with the specified path
    /// </summary>
    public void SelectRelativePath(string relativePath)
    {
        if (relativePath == null)
        {
            fTree.SelectedNode = null;
            return;
        }

        // Relative paths arrive URL-escaped with forward slashes, while TreeNode.FullPath starts
        // with the top label and uses backslashes. For example, "/Math/Week1" under the top label
        // "Notes" becomes "Notes\Math\Week1".
        string unescapedPath = Uri.UnescapeDataString(relativePath);
        if (unescapedPath.StartsWith("/"))
            unescapedPath = unescapedPath.Substring(1);
        
        if (fTree.Nodes.Count > 0)
        {
            unescapedPath = System.IO.Path.Combine(fTree.Nodes[0].Text, unescapedPath).Replace('/', '\\');
            TreeNode node = FindNode(fTree.Nodes, unescapedPath);
            // The flag is only set when the selection really changes. Setting the node that is
            // already selected raises no AfterSelect, so the flag would linger and swallow the
            // user's next selection.
            if (node != null && node != fTree.SelectedNode)
            {
                fIgnoreNextSelection = true;
                fTree.SelectedNode = node;
            }
        }
    }

    /// <summary>
    /// Gets path for selected item
    /// </summary>
    [Browsable(false)]
    public string SelectedRelativePath
    {
        get
        {
            if (fTree.SelectedNode != null)
                return GetPath(fTree.SelectedNode);

            // GetPath also yields an empty string for the top node, so callers cannot tell "no
            // selection" from "top node selected".
            return string.Empty;
        }
    }

    /// <summary>
    /// Gets path for selected item
    /// </summary>
    [Browsable(false)]
    public string SelectedFullPath
    {
        get
        {
            if (fTree.SelectedNode != null)
                return GetFullPath(fTree.SelectedNode);

            return string.Empty;
        }
    }
    
    #endregion

    #region Refresh: Notifications for file/folder changes on disk
    /// <summary>
    /// Stop followed by Start restarts the 500 ms countdown. Every new create or delete event
    /// pushes the rebuild back, so it runs 500 ms after the last event.
    /// </summary>
    private void ResetTimer()
    {
        fRefreshTimer.Stop();
        fRefreshTimer.Start();
    }

    private void RenameItem(RenamedEventArgs e)
    {
        // e.OldName is relative to the watched folder, which the top node stands for, so prefixing
        // the top label gives the node's FullPath once '/' is turned into '\'. For example, old
        // "Math/Week1" and new "Math/Week 1" find "Notes\Math\Week1" and relabel it "Week 1".
        // Mono reports a move into another folder as one rename, where Windows reports a delete
        // and a create; it rebuilds the tree as those do.
        TreeNode n = FindNode(fTree.Nodes, System.IO.Path.Combine(fTree.Nodes[0].Text, e.OldName).Replace('/', '\\'));
        if (System.IO.Path.GetDirectoryName(e.OldName) != System.IO.Path.GetDirectoryName(e.Name))
            ResetTimer();
        else if (n != null)
        {
            bool select = fTree.SelectedNode == n;
            n.Text = System.IO.Path.GetFileName(e.Name);
            fHost.LocationUriChange(LocationUri);
            // Sorted only places nodes on insert, so a renamed node must be re-sorted by hand
            // before it is selected again. Not between BeginUpdate and EndUpdate: there Mono's
            // tree keeps drawing the rows in their old order.
            fTree.Sort();
            fTree.SelectedNode = n;
        }
    }

    void Watcher_Deleted(object sender, System.IO.FileSystemEventArgs e)
    {
        // Runs on a watcher thread; BeginInvoke needs a window handle, hence the check before
        // queuing work on the UI thread.
        if (IsHandleCreated && !IsDisposed)
            BeginInvoke(new VoidDelegate(ResetTimer));
    }

    void Watcher_Created(object sender, System.IO.FileSystemEventArgs e)
    {
        if (IsHandleCreated && !IsDisposed)
            BeginInvoke(new VoidDelegate(ResetTimer));
    }

    void Watcher_Renamed(object sender, System.IO.RenamedEventArgs e)
    {
        if (IsHandleCreated && !IsDisposed)
            BeginInvoke(new RenamedDelegate(RenameItem), e);
    }
    #endregion

    #region Tree View Display
    private delegate void RenamedDelegate(RenamedEventArgs e);
    private delegate void VoidDelegate();

    /// <summary>
    /// Depth-first load of folders only. If listing a folder fails with IOException or
    /// UnauthorizedAccessException, that folder stays in the tree with no children, while its
    /// siblings still load.
    /// </summary>
    private void LoadNodes(string folder, TreeNode parent)
    {
        if (System.IO.Directory.Exists(folder))
        {
            try
            {
                string[] folders = System.IO.Directory.GetDirectories(folder);
                foreach (string subfolder in folders)
                {
                    string name = System.IO.Path.GetFileName(subfolder);
                    TreeNode child = parent.Nodes.Add(name);
                    LoadNodes(subfolder, child);
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }

    /// <summary>
    /// Depth-first search returning the first node whose FullPath equals fullPath exactly
    /// (case-sensitive), or null.
    /// </summary>
    private TreeNode FindNode(TreeNodeCollection nodes, string fullPath)
    {
        foreach (TreeNode node in nodes)
        {
            if (node.FullPath == fullPath)
                return node;

            if (node.Nodes != null && node.Nodes.Count > 0)
            {
                TreeNode child = FindNode(node.Nodes, fullPath);
                if (child != null)
                    return child;
            }
        }

        return null;
    }

    /// <summary>
    /// Get the full path on disk for the node
    /// </summary>
    private string GetFullPath(TreeNode node)
    {
        // Joins NoteSettings.RootFilePath with GetPath's result, its '\' turned into the system's
        // separator; for the top node that is the root path itself.
        return System.IO.Path.Combine(NoteSettings.RootFilePath, GetPath(node).Replace('\\', System.IO.Path.DirectorySeparatorChar));
    }

    /// <summary>
    /// Gets the full path for the node in the tree - relative to the root folder of the tree
    /// </summary>
    private string GetPath(TreeNode node)
    {
        if (node == null)
            return string.Empty;

        // Drops the top node's label at the first separator, e.g. "Notes\Math\Week1" gives
        // "Math\Week1". The top node alone has no separator and gives "".
        string path = node.FullPath;
        int index = path.IndexOf(fTree.PathSeparator);
        if (index >= 0)
            path = path.Substring(index + 1);
        else
            path = string.Empty;
        return path;
    }
    #endregion

    #region Tree View Events
    private void Tree_AfterSelect(object sender, TreeViewEventArgs e)
    {
        // If the current folder was deleted, then we won't have an equivalent selectedItem in the File list view
        // so don't notify anyone that there was a selection change
        if (!fIgnoreNextSelection)
            OnNodeSelected(e.Node);
        // Cleared after every AfterSelect, whether or not it was set, so one flag covers exactly
        // one selection change.
        fIgnoreNextSelection = false; 
    }

    private void Tree_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
    {
        // Prevent the root node from collapsing
        if (e.Node.Parent == null)
            e.Cancel = true;
    }

    
    private bool IsReadOnly(TreeNode node)
    {
        string path = GetFullPath(node);
        // A path that no longer exists counts as writable; callers check existence separately
        // where it matters.
        if (System.IO.Directory.Exists(path))
        {
            DirectoryInfo info = new DirectoryInfo(path);
            if ((info.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                return true;
        }

        return false;
    }
    private void Tree_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
    {
        if (IsReadOnly(e.Node))
            e.CancelEdit = true;
    }

    private void Tree_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
    {
        // A null label means the user left the text unchanged.
        if (e.Label == null || e.Label.Length == 0)
            e.CancelEdit = true;

        string path = GetFullPath(e.Node);
        if (IsReadOnly(e.Node) || !System.IO.Directory.Exists(path))
            e.CancelEdit = true;


        if (!e.CancelEdit && e.Label.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) != -1)
        {
            e.CancelEdit = true;
            MessageBox.Show(Resources.IllegalFileCharactersText, Resources.IllegalFileCharactersCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        // The edit is always cancelled and the folder is moved on disk instead. The label then
        // changes only when the watcher reports the rename and RenameItem updates it, e.g. "Week1"
        // edited to "Week 1" moves the folder within the same parent.
        if (!e.CancelEdit)
        {
            e.CancelEdit = true;
            DataFile.MoveFileOrFolder(path, System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), e.Label));
            fTree.SelectedNode = e.Node;
        }
    }

    private void Tree_KeyDown(object sender, KeyEventArgs e)
    {
        // Matches exact key combinations, so Delete with or without Shift recycles the folder,
        // while Ctrl+Delete does nothing.
        switch (e.KeyData)
        {
            case Keys.F2:
                ExecuteCommand(new RenameCommand());
                break;

            case Keys.Delete:
            case Keys.Shift | Keys.Delete:
                ExecuteCommand(new DeleteCommand());
                break;
        }
    }
    #endregion

    #region Command Target
    private bool CanDelete()
    {
        // A folder that is being renamed in place cannot be deleted until the edit ends.
        return fTree.SelectedNode != null && !IsReadOnly(fTree.SelectedNode) && System.IO.Directory.Exists(GetFullPath(fTree.SelectedNode)) && !fTree.SelectedNode.IsEditing;
    }
    public bool GetCommandStatus(Command command)
    {
        // Item commands also get their menu text set as a side effect of being queried.
        if (command is DeleteItemCommand)
        {
            ((command as DeleteItemCommand)).DisplayText = Resources.DeleteFolderMenu;
            return CanDelete();
        }
        else if (command is DeleteCommand)
        {
            return CanDelete();
        }
        else if (command is OpenItemCommand)
        {
            ((command as OpenItemCommand)).DisplayText = Resources.OpenFolderMenu;
            return (fTree.SelectedNode != null);
        }
        else if (command is NewFolderCommand)
            return fTree.SelectedNode != null;

        else if (command is RenameCommand)
            return fTree.SelectedNode != null && !IsReadOnly(fTree.SelectedNode);

        return false;
    }

    public void ExecuteCommand(Command command)
    {
        // Deleting takes four gates in turn: command status, a veto from NodeDeleting listeners,
        // user confirmation, then the actual recycle.
        if ((command is DeleteCommand || command is DeleteItemCommand) && GetCommandStatus(command))
        {
            if (OnNodeDeleting(fTree.SelectedNode))
            {
                if (Dialogs.ConfirmDelete.Confirm(this, fTree.SelectedNode.Text)) // Confirm whether folder has to delete or not.
                {
                    TreeNode select = fTree.SelectedNode;
                    string path = GetFullPath(select);
                    // The selection moves to the parent before the folder disappears, and raises
                    // NodeSelected for it. For the top node, Parent is null and the selection is
                    // cleared.
                    fTree.SelectedNode = select.Parent;
                    fHost.RefreshTarget();
                    DataFile.RecycleFileOrFolder(path);
                }
            }

        }
        else if (command is OpenItemCommand)
        {
            OpenMenu_Click(this, EventArgs.Empty);
        }

        else if (command is NewFolderCommand)
        {
            NewFolder_Click(this, EventArgs.Empty);
        }

        else if (command is RenameCommand)
        {
            // Editing the label in place leads to Tree_AfterLabelEdit, which does the real rename
            // on disk.
            if (fTree.SelectedNode != null && !IsReadOnly(fTree.SelectedNode))
                fTree.SelectedNode.BeginEdit();
        }
    }
    #endregion

    #region Drag/Drop
    private void Tree_ItemDrag(object sender, ItemDragEventArgs e)
    {
        if (e.Item is TreeNode && !IsReadOnly(e.Item as TreeNode))
        {
            TreeNode node = e.Item as TreeNode;
            // The node is offered as a FileDrop path list, the same format this tree and the file
            // system accept.
            DataObject data = new DataObject(DataFormats.FileDrop, new string[] { GetFullPath(node) });
            DoDragDrop(data, DragDropEffects.All);
        }
    }

    bool CanDropIt(DragEventArgs e)
    {
        // Sets e.Effect as a side effect and reports whether anything can be dropped.
        e.Effect = DragDropEffects.None;
        TreeNode node = fTree.GetNodeAt(fTree.PointToClient(new Point(e.X, e.Y)));   
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            // Don't move the files into the same directory or subdirectory
            if (node != null && System.IO.Directory.Exists(GetFullPath(node)))
            {
                // Guard against dropping folders into themselves
                string path = System.IO.Path.GetFullPath(GetFullPath(node));
                bool isValid = true;
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                foreach (string sourcePath in files)
                {
                    string full = System.IO.Path.GetFullPath(sourcePath);
                    // Rejects a drop onto the source itself, onto the folder it already sits in,
                    // or onto a folder below it. For example, dragging C:\N\Math onto
                    // C:\N\Math\Week1 fails because the target starts with "C:\N\Math\".
                    if (path == full ||
                        System.IO.Path.GetDirectoryName(full) == path ||
                        path.StartsWith(full + System.IO.Path.DirectorySeparatorChar))
                    {
                        isValid = false;
                        break;
                    }
                }

                if (isValid)
                {
                    // KeyState bit 8 is the Ctrl key.
                    if ((e.KeyState & 8) == 8) // CTRL key, like Windows Explorer - Copy, else Move
                        e.Effect = DragDropEffects.Copy;
                    else
                        e.Effect = DragDropEffects.Move;
                }
            }
        }
        else if (node != null && FileList.HasDropFileInfo(e))
            e.Effect = DragDropEffects.Copy;

        return e.Effect != DragDropEffects.None;
    }

    private void Tree_DragOver(object sender, DragEventArgs e)
    {
        CanDropIt(e);
        fContextDrop = (e.KeyState & 2) == 2; // RButton
    }
    private void Tree_DragDrop(object sender, DragEventArgs e)
    {
        TreeNode node = fTree.GetNodeAt(fTree.PointToClient(new Point(e.X, e.Y)));
        // The drop is checked again because the key state or cursor position may have changed
        // since the last DragOver.
        if (CanDropIt(e) && node != null && System.IO.Directory.Exists(GetFullPath(node)))
        {
            string path = System.IO.Path.GetFullPath(GetFullPath(node));
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                bool copy = false;
                if (fContextDrop)
                {
                    fDropItemPath = path;
                    fDropEventArgs = e;
                    // e.X and e.Y are screen coordinates, which ContextMenuStrip.Show expects. The
                    // copy or move is left to the drop menu's item handlers, which read the saved
                    // fields.
                    fDragContext.Show(new Point(e.X, e.Y));
                    return;
                }
                else if ((e.KeyState & 8) == 8) // CTRL key, like Windows Explorer - Copy, else Move
                    copy = true;

                DropFiles(e, path, copy);
            }
            else if (FileList.HasDropFileInfo(e))
                FileList.DropFileInfo(path, e);
        }
    }

    /// <summary>
    /// Drop the dragged files and folders into the dropNodePath
    /// Copy if copy is specified, otherwise move the items.
    /// </summary>
    private void DropFiles(DragEventArgs e, string nodePath, bool copy)
    {
        string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
        foreach (string sourcePath in files)
        {
            string full = System.IO.Path.GetFullPath(sourcePath);
            // For example, D:\a\x.txt dropped on C:\N\Math goes to C:\N\Math\x.txt.
            string dest = System.IO.Path.Combine(nodePath, System.IO.Path.GetFileName(full));
            // No name changing wizard here to confirm. Skipping instead
            if (System.IO.Directory.Exists(dest) || System.IO.File.Exists(dest))
                continue;

            if (copy)
                DataFile.CopyFileOrFolder(full, dest);
            else
                DataFile.MoveFileOrFolder(full, dest);
        }
    }
    #endregion

    private void RefreshTimer_Tick(object sender, EventArgs e)
    {
        // Stopping first makes each burst of events end in a single rebuild instead of one every
        // 500 ms.
        fRefreshTimer.Stop();
        PerformRefresh();
    }

    #region Context Menu
    private void RenameMenu_Click(object sender, EventArgs e)
    {
        ExecuteCommand(new RenameCommand());
    }

    private void DeleteMenu_Click(object sender, EventArgs e)
    {
        ExecuteCommand(new DeleteCommand());
    }

    private void OpenMenu_Click(object sender, EventArgs e)
    {
        if (fTree.SelectedNode != null)
        {
            // Clearing and reassigning the same node makes the tree raise AfterSelect for it
            // again, so opening reuses the normal selection path to notify listeners.
            TreeNode temp = fTree.SelectedNode;
            fTree.SelectedNode = null;
            fTree.SelectedNode = temp;
        }
    }

    private void ContextMenu_Opening(object sender, CancelEventArgs e)
    {
        fBeforeContextNode = fTree.SelectedNode;
        // A right click does not select a node by itself, so the node under the cursor is selected
        // here without notifying anyone, and the old selection is kept for ContextMenu_Closed.
        TreeNode node = fTree.GetNodeAt(fTree.PointToClient(Cursor.Position));
        if (node != null && fTree.SelectedNode != node)
        {
            fIgnoreNextSelection = true;
            fTree.SelectedNode = node;
        }

        bool enabled = fTree.SelectedNode != null;
        fOpenMenu.Enabled = enabled;
        // The short-circuit on enabled keeps IsReadOnly from being called with a null node.
        fRenameMenu.Enabled = enabled && !IsReadOnly(fTree.SelectedNode);
        fDeleteMenu.Enabled = enabled && !IsReadOnly(fTree.SelectedNode);
    }

    private void ContextMenu_Closed(object sender, ToolStripDropDownClosedEventArgs e)
    {
        // After the context menu closes, revert the selection (unless we are going to navigate away
        if (e.CloseReason != ToolStripDropDownCloseReason.ItemClicked)
        {
            if (fBeforeContextNode != null)
            {
                fIgnoreNextSelection = true;
                fTree.SelectedNode = fBeforeContextNode;
                fBeforeContextNode = null;
            }
        }
    }

    private void Tree_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
    {
        // Fire node selection event to give a chance for the command bar to update
        if (e.Button == MouseButtons.Left)
        {
            // Clicking the node that is already selected raises no AfterSelect, so this sends
            // NodeSelected anyway. Clicks on the expand glyph or on empty row space are ignored.
            TreeViewHitTestInfo hit = fTree.HitTest(e.Location);
            if (hit.Location == TreeViewHitTestLocations.Label || hit.Location == TreeViewHitTestLocations.Image || hit.Location == TreeViewHitTestLocations.StateImage)
                OnNodeSelected(e.Node);
        }
    }
    #endregion
    #region Copy,Clipboard
    private void NewFolder_Click(object sender, EventArgs e)
    {
        string folder = Resources.NewFolder;
        using (RenameDialog dialog = new RenameDialog())
        {
            dialog.Text = Resources.NewFolder;
            dialog.Value = folder;
            if (DialogResult.OK == dialog.ShowDialog(this))
            {
                folder = dialog.Value;
                // The new folder goes under the selected folder, with a name chosen by
                // NoteExplorer.GetUniqueName.
                string unique = NoteExplorer.GetUniqueName(SelectedFullPath, folder, "");
                try
                {
                    System.IO.Directory.CreateDirectory(unique);
                }
                catch (PathTooLongException)
                {
                    MessageBox.Show(this, Resources.PathTooLongErrorText, Resources.PathTooLongErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // Returns without a rebuild, so the tree is unchanged.
                    return;
                }
                PerformRefresh();

                // Try and start editing the label on the new node
                if (fTree.Nodes.Count > 0)
                {
                    string select = unique.Replace('/', '\\');
                    // Turns the new absolute path back into a tree label path. With root C:\N and
                    // fSubFolder "Math", "C:\N\Math\Week1\New folder" becomes "Math\Week1\New
                    // folder", then "Week1\New folder", then, with the top label "Math" added,
                    // "Math\Week1\New folder".
                    string unescapedPath = select.Substring(NoteSettings.RootFilePath.Length).Trim('\\');
                    select = unescapedPath.Substring(fSubFolder.Length).Trim('\\');
                    select = System.IO.Path.Combine(fTree.Nodes[0].Text, select);
                    TreeNode node = FindNode(fTree.Nodes, select);
                    // Selecting it here, not through the flag, raises NodeSelected for the new
                    // folder; if it is not found, the selection is cleared.
                    fTree.SelectedNode = node;
                }
            }
        }
    }
    #endregion

    #region DragDrop Context Menu
    private void DropMove_Click(object sender, EventArgs e)
    {
        // Uses the target and args saved by Tree_DragDrop, then clears them so a stale drop cannot
        // be repeated.
        DropFiles(fDropEventArgs, fDropItemPath, false);
        fDropEventArgs = null;
        fDropItemPath = string.Empty;
    }

    private void DropCopy_Click(object sender, EventArgs e)
    {
        DropFiles(fDropEventArgs, fDropItemPath, true);
        fDropEventArgs = null;
        fDropItemPath = string.Empty;
    }

    private void DropCancel_Click(object sender, EventArgs e)
    {
        // Cancelling only clears the saved drop, and nothing is copied or moved.
        fDropEventArgs = null;
        fDropItemPath = string.Empty;
    }
    #endregion
}
}
