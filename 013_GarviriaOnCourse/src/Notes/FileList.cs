/*
 * Shows one folder under NoteSettings.RootFilePath as a single-column list, with folders first,
 * and acts on it: opening items, renaming them in place, recycling them, creating folders and
 * notes, and copying or moving by drag and drop. Navigate sets fSubFolder and fFolder, starts a
 * watcher on the folder's contents and calls PerformRefresh. PerformRefresh rebuilds the items and
 * starts a second watcher on the parent folder. Watcher events arrive off the UI thread and are
 * marshalled with BeginInvoke; they either restart fRefreshTimer, so a burst of changes causes one
 * refresh, or patch a renamed item in place. Edits made through the list change the disk only, and
 * the list catches up through those watchers, while host code can veto or take over opening and
 * deleting through the public events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Web;
using System.Text;
using System.Security.Policy;
using System.Runtime.InteropServices;
using Garviria.OnCourse.Properties;

namespace Garviria.OnCourse.Notes
{
    /// <summary>
    /// A control displaying the file list of a note book.
    /// </summary>
    public class FileList : UserControl, INavTarget, ICommandTarget
    {
        /// <summary>
        /// Backing delegates for the public events below; each On method checks for null first, so
        /// with no subscriber the built-in open and delete behaviour runs unchanged.
        /// </summary>
        private PathHandledEventHandler ItemDoubleClickedEvent;
        private CancelEventHandler ItemsDeletingEvent;
        private PathCancelEventHandler ItemDeletingEvent;
        private PathEventHandler ItemDeletedEvent;
        private EventHandler ItemsDeletedEvent;

        #region NativeMethods
        /// <summary>
        /// Fills lpsfs with the shell view settings selected by dwMask; only
        /// GetDefaultShowExtension calls it.
        /// </summary>
        [DllImport("shell32.dll")]
        private static extern void SHGetSettings(
            out Int16 lpsfs,
            UInt32 dwMask);

        /// <summary>
        /// Returns shell information about a path into psfi; PerformRefresh uses only hIcon from
        /// it, asking for one small icon per file extension.
        /// </summary>
        [DllImport("shell32.dll")]
        static extern IntPtr SHGetFileInfo(
            string pszPath,
            UInt32 dwFileAttributes,
            ref SHFILEINFO psfi,
            UInt32 cbSizeFileInfo,
            UInt32 uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);
        private delegate void VoidDelegate();
        private const UInt32 SHGFI_ICON = 0x100;
        private const UInt32 SHGFI_LARGEICON = 0x0; // 'Large icon
        private const UInt32 SHGFI_SMALLICON = 0x1; // 'Small icon
        private const UInt32 SHGFI_USEFILEATTRIBUTES = 0x10;

        /// <summary>
        /// The two strings are fixed-size inline buffers of 260 and 80 characters, so
        /// Marshal.SizeOf(shinfo) counts them as part of the record size passed as cbSizeFileInfo.
        /// </summary>
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public IntPtr iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };
        #endregion

        #region Statics
        /// <summary>
        /// Builds the address that Navigate reads back: the relative folder goes in the path, where
        /// the Uri percent-encodes characters such as spaces, and Navigate reverses this with
        /// Uri.UnescapeDataString and strips the leading slash. An empty relativePath addresses the root folder.
        /// </summary>
        public static Uri CreateListUri(string relativePath)
        {
            UriBuilder builder = new UriBuilder();

            builder.Scheme = TabbedBrowser.Scheme;
            builder.Host = "filelist";
            builder.Path = relativePath;
            return builder.Uri;
        }
        /// <summary>
        /// Runs once, to seed sShowExtension; the code reads the value-2 bit of the returned
        /// settings as the show-extensions choice.
        /// </summary>
        private static bool GetDefaultShowExtension()
        {
            Int16 dw;
            SHGetSettings(out dw, 0xFFFF);
            Boolean showExtension = ((dw & 2) != 0);

            return showExtension;
        }
        #endregion

        #region Element Management
        /// <summary>
        /// Sorts folders before files, then by name.
        /// </summary>
        private class ItemComparer : System.Collections.IComparer
        {
            /// <summary>
            /// Used to resolve each item to its full path on disk, so folder versus file is decided
            /// by what exists now, not by the item's image.
            /// </summary>
            private FileList fFileList = null;

            public ItemComparer(FileList list)
            {
                fFileList = list;
            }

            /// <summary>
            /// Each call reaches the disk twice through Directory.Exists, and an item whose path no
            /// longer exists counts as a file. Example: folder Zeta against file alpha.ant gives
            /// -1, so Zeta sorts first despite its name; two folders or two files fall through to
            /// Win32.StrCmpLogicalW on their displayed labels.
            /// </summary>
            public int Compare(object x, object y)
            {
                if ((!(x is ListViewItem)) || (!(y is ListViewItem)))
                {
                    throw new Exception("Tried to compare non-ListViewItem.");
                }
                string fullItem1 = fFileList.GetFullPath(x as ListViewItem);
                string fullItem2 = fFileList.GetFullPath(y as ListViewItem);

                Boolean item1isDirectory = Directory.Exists(fullItem1);
                Boolean item2isDirectory = Directory.Exists(fullItem2);

                if (item1isDirectory && !item2isDirectory)
                {
                    // Folders above files
                    return -1;
                }
                else if (item2isDirectory && !item1isDirectory)
                {
                    // Files after Folders
                    return 1;
                }
                else
                {
                    return Win32.StrCmpLogicalW(
                        (x as ListViewItem).Text,
                        (y as ListViewItem).Text);
                }
            }
        }

        /// <summary>
        /// Raised before an item is opened; a subscriber that sets Handled stops the built-in open
        /// in ListView_DoubleClick.
        /// </summary>
        public event PathHandledEventHandler ItemDoubleClicked
        {
            add
            {
                ItemDoubleClickedEvent += value;
            }
            remove
            {
                ItemDoubleClickedEvent -= value;
            }
        }

        /// <summary>
        /// Raised once before the delete confirmation; setting Cancel abandons the whole delete.
        /// </summary>
        public event CancelEventHandler ItemsDeleting
        {
            add
            {
                ItemsDeletingEvent += value;
            }
            remove
            {
                ItemsDeletingEvent -= value;
            }
        }

        /// <summary>
        /// Raised for each selected item just before it is recycled; setting Cancel skips that item
        /// only.
        /// </summary>
        public event PathCancelEventHandler ItemDeleting
        {
            add
            {
                ItemDeletingEvent += value;
            }
            remove
            {
                ItemDeletingEvent -= value;
            }
        }

        /// <summary>
        /// Raised after each item has been passed to DataFile.RecycleFileOrFolder.
        /// </summary>
        public event PathEventHandler ItemDeleted
        {
            add
            {
                ItemDeletedEvent += value;
            }
            remove
            {
                ItemDeletedEvent -= value;
            }
        }

        /// <summary>
        /// Raised once after the delete loop, even when every item was skipped.
        /// </summary>
        public event EventHandler ItemsDeleted
        {
            add
            {
                ItemsDeletedEvent += value;
            }
            remove
            {
                ItemsDeletedEvent -= value;
            }
        }

        /// <summary>
        /// The arguments carry the host plus both the absolute and the root-relative path; returns
        /// whether any subscriber marked the event handled, which is false when there are none.
        /// </summary>
        protected bool OnItemDoubleClicked(ListViewItem item)
        {
            PathHandledEventArgs e = new PathHandledEventArgs(fHost, GetFullPath(item), GetPath(item));

            if (ItemDoubleClickedEvent != null)
            {
                ItemDoubleClickedEvent(this, e);
            }
            return e.Handled;
        }

        /// <summary>
        /// Returns true to go ahead; with no subscribers Cancel stays false, so deletion proceeds.
        /// </summary>
        protected bool OnItemsDeleting()
        {
            CancelEventArgs e = new CancelEventArgs();

            if (ItemsDeletingEvent != null)
            {
                ItemsDeletingEvent(this, e);
            }
            return (!e.Cancel);
        }

        protected bool OnItemDeleting(ListViewItem item)
        {
            PathCancelEventArgs e = new PathCancelEventArgs(GetFullPath(item), GetPath(item));

            if (ItemDeletingEvent != null)
            {
                ItemDeletingEvent(this, e);
            }
            return (!e.Cancel);
        }

        /// <summary>
        /// The paths are computed after recycling from the item's Name, so they describe where the
        /// entry used to be.
        /// </summary>
        protected void OnItemDeleted(ListViewItem item)
        {
            if (ItemDeletedEvent != null)
            {
                ItemDeletedEvent(this, new PathEventArgs(GetFullPath(item), GetPath(item)));
            }
        }

        protected void OnItemsDeleted()
        {
            if (ItemsDeletedEvent != null)
            {
                ItemsDeletedEvent(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Members
        /// <summary>
        /// Set by Initialize; Navigate's followers, RenameItem and the open and create handlers
        /// call through it without a null check, so Initialize has to come first.
        /// </summary>
        private INavHost fHost = null;
        /// <summary>
        /// Absolute path of the shown folder, recomputed from fSubFolder and the root whenever
        /// fSubFolder changes.
        /// </summary>
        private string fFolder = string.Empty;
        /// <summary>
        /// Shown folder relative to NoteSettings.RootFilePath, without a leading slash; empty means
        /// the root. Item paths, the title and the location Uri are all built from it.
        /// </summary>
        private string fSubFolder = string.Empty;
        /// <summary>
        /// Watches the shown folder's direct entries; replaced on every Navigate.
        /// </summary>
        private FileSystemWatcher fWatcher = null;
        /// <summary>
        /// Watches the parent of the shown folder so that a rename of the folder itself is seen;
        /// rebuilt on every PerformRefresh.
        /// </summary>
        private FileSystemWatcher fFolderWatcher = null;
        /// <summary>
        /// Name of the single selected item, carried across PerformRefresh so the same entry is
        /// reselected after the list is rebuilt.
        /// </summary>
        private string fSelectedName = string.Empty;
        /// <summary>
        /// Extension of the item when in-place editing began; ListView_AfterLabelEdit uses it to
        /// restore or compare the extension.
        /// </summary>
        private string fPreviousExtension = string.Empty;
        /// <summary>
        /// True while a label edit is open; CanDelete refuses deletion during that time.
        /// </summary>
        private bool fIsEditing = false;
        /// <summary>
        /// Target folder and drag data saved when a right-button drop shows fDragContext; the Move
        /// and Copy handlers consume them, and all three menu handlers clear them.
        /// </summary>
        private string fDropItemPath = string.Empty;
        private DragEventArgs fDropEventArgs = null;
        /// <summary>
        /// Whether the right mouse button was down at the last DragOver; it decides whether a drop
        /// asks Move, Copy or Cancel.
        /// </summary>
        private bool fContextDrop = false;

        /// <summary>
        /// Maps a lowercase extension to its index in fImageList, so the shell is asked for an icon
        /// only once per extension for the life of the control.
        /// </summary>
        private Dictionary<string, int> fNativeImageHash = new Dictionary<string, int>();
        #endregion

        #region Control Management
        /// <summary>
        /// Setting the sorter here makes every Sort use ItemComparer. AllowDrop goes through the
        /// override below so the inner list view accepts drops as well.
        /// </summary>
        public FileList()
        {
            InitializeComponent();
            I18N.LocalizeControl(this);
            fListView.ListViewItemSorter = new ItemComparer(this);
            this.AllowDrop = true;
            this.fContextMenu.Renderer = ToolStripManager.Renderer;
        }

        /// <summary>
        /// Stops both watchers from raising events and unhooks their handlers, so a folder left
        /// behind can no longer restart the timer or rename items. Navigate calls it before
        /// watching a new folder, and Dispose calls it on teardown.
        /// </summary>
        private void PerformDispose()
        {
            if (fWatcher != null)
            {
                fWatcher.EnableRaisingEvents = false;
                fWatcher.Renamed -= new RenamedEventHandler(Watcher_Renamed);
                fWatcher.Created -= new FileSystemEventHandler(Watcher_Created);
                fWatcher.Deleted -= new FileSystemEventHandler(Watcher_Deleted);
                fWatcher = null;
            }
            DisposeFolderWatcher();
        }

        /// <summary>
        /// Shared by every FileList in the process and read on each GetLabel call; it starts as the
        /// shell's own setting.
        /// </summary>
        private static bool sShowExtension
            = GetDefaultShowExtension();

        /// <summary>
        /// Runs at the start of each PerformRefresh, because the parent watcher is recreated at its
        /// end.
        /// </summary>
        private void DisposeFolderWatcher()
        {
            if (fFolderWatcher != null)
            {
                fFolderWatcher.EnableRaisingEvents = false;
                fFolderWatcher.Renamed -= new RenamedEventHandler(Watcher_Renamed);
                fFolderWatcher.Created -= new FileSystemEventHandler(Watcher_Created);
                fFolderWatcher.Deleted -= new FileSystemEventHandler(Watcher_Deleted);
                fFolderWatcher = null;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Forwarding keeps the inner fListView, which raises the drag events handled here, in step
        /// with the outer setting.
        /// </summary>
        public override bool AllowDrop
        {
            get
            {
                return base.AllowDrop;
            }
            set
            {
                base.AllowDrop = value;
                fListView.AllowDrop = value;
            }
        }

        public string DisplayedFolder
        {
            get
            {
                return fSubFolder;
            }
        }

        /// <summary>
        /// Changing this affects labels only when each list next runs PerformRefresh; existing
        /// items keep their text until then.
        /// </summary>
        public static bool ShowExtension
        {
            get
            {
                return sShowExtension;
            }
            set
            {
                sShowExtension = value;
            }
        }
        #endregion

        #region INavTarget Members
        /// <summary>
        /// Validates the user really wants to leave.
        /// </summary>
        /// <returns>Returns false if the edited item was not saved.</returns>
        public virtual bool CanNavigateAway()
        {
            return true;
        }

        /// <summary>
        /// Attempts to select the item that matches the targetname.
        /// </summary>
        /// <param name="targetName">The name that we want to find.</param>
        /// <returns>Returns the location uri for this Find.</returns>
        /// <remarks>
        /// This will always return null and will will never return the targetname.
        /// </remarks>
        public virtual string Find(string targetName)
        {
            return null;
        }

        /// <summary>
        /// Gets the current state of the desired target object as a string or object state.
        /// </summary>
        /// <returns>The object state.</returns>
        public virtual object GetState()
        {
            return null;
        }

        /// <summary>
        /// Last segment of the relative folder; at the root fSubFolder is empty, so the title is
        /// empty too.
        /// </summary>
        public virtual string Title
        {
            get
            {
                return Path.GetFileName(fSubFolder);
            }
        }

        public virtual Image Image
        {
            get
            {
                return null;
            }
        }

        public virtual void Initialize(INavHost navHost)
        {
            fHost = navHost;
        }

        /// <summary>
        /// Rebuilt from fSubFolder on each read, so after RenameItem follows a renamed folder, the
        /// address follows as well.
        /// </summary>
        public virtual Uri LocationUri
        {
            get
            {
                return CreateListUri(fSubFolder);
            }
        }

        /// <summary>
        /// Decodes the Uri path back to a root-relative folder. The leading slash is removed
        /// because Path.Combine returns a rooted second argument unchanged, which would drop the
        /// notes root.
        /// </summary>
        public virtual void Navigate(Uri uri, NavigationArgs args)
        {
            PerformDispose();
            fSubFolder = Uri.UnescapeDataString(uri.AbsolutePath);
            if (fSubFolder.StartsWith("/"))
            {
                fSubFolder = fSubFolder.Substring(1);
            }
            fFolder = Path.GetFullPath(Path.Combine(NoteSettings.RootFilePath, fSubFolder));
            // Walks up to the nearest existing ancestor. Example: with only root\A on disk, A/B/C
            // becomes A\B and then A, and the list shows A.
            while (!Directory.Exists(fFolder) && fFolder.Length >= NoteSettings.RootFilePath.Length)
            {
                fSubFolder = Path.GetDirectoryName(fSubFolder);
                fFolder = Path.GetFullPath(Path.Combine(NoteSettings.RootFilePath, fSubFolder));
            }
            // Reached when no existing folder was found on the way up; the old watcher has already
            // been stopped by then.
            if (!Directory.Exists(fFolder))
            {
                throw new Exception("Tried to navigate to non-existent folder");
            }
            fSelectedName = string.Empty;
            // Watches only the folder's direct entries: creations and deletions restart the
            // refresh timer, and renames are patched by RenameItem.
            fWatcher = new FileSystemWatcher(fFolder);
            fWatcher.Filter = "";
            fWatcher.IncludeSubdirectories = false;
            fWatcher.NotifyFilter = (NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite);
            fWatcher.Renamed += new RenamedEventHandler(Watcher_Renamed);
            fWatcher.Created += new FileSystemEventHandler(Watcher_Created);
            fWatcher.Deleted += new FileSystemEventHandler(Watcher_Deleted);
            try
            {
                fWatcher.EnableRaisingEvents = true;
            }
            catch
            { // This doesn't work very well in Vista sometimes - usually recoverable by setting the EnableRaisingEvents attribute
            }

            PerformRefresh();
        }
        #endregion

        /// <summary>
        /// Text shown for a path: the full file name when extensions are shown, otherwise the name
        /// without its last extension. Example: with extensions hidden, report.final.pdf shows as
        /// report.final, and a folder named v1.2 shows as v1 in the same way.
        /// </summary>
        protected string GetLabel(string path)
        {
            if (sShowExtension)
            {
                return Path.GetFileName(path);
            }
            else
            {
                return Path.GetFileNameWithoutExtension(path);
            }
        }

        /// <summary>
        /// Sets the file list to the current folder.
        /// </summary>
        /// <remarks>
        /// Called by navigate.
        /// </remarks>
        public virtual void PerformRefresh()
        {
            // Remembers the selection so the same entry can be reselected after the rebuild; with
            // several or no items selected, the previously remembered name is kept.
            if (fListView.SelectedItems.Count == 1)
            {
                fSelectedName = fListView.SelectedItems[0].Name;
            }
            DisposeFolderWatcher();
            fListView.Items.Clear();
            if (Directory.Exists(fFolder))
            {
                try
                {
                    // Folders are added first and files after, but Sort below sets the final
                    // order.
                    String[] subDirs = Directory.GetDirectories(fFolder);
                    foreach (String subDir in subDirs)
                    {
                        ListViewItem item = fListView.Items.Add(GetLabel(subDir),
                            (int)ListItemTypes.Directory);
                        item.Name = Path.GetFileName(subDir);
                    }
                    String[] files = Directory.GetFiles(fFolder);
                    foreach (String file in files)
                    {
                        ListViewItem item = fListView.Items.Add(GetLabel(file),
                            (int)ListItemTypes.File);
                        item.Name = Path.GetFileName(file);

                        // Notes (.ant) keep the generic file image; other files take the shell's
                        // small icon for their extension, fetched once and cached in
                        // fNativeImageHash. Example: three .pdf files cause one shell call, and
                        // the second and third reuse its index.
                        String ext = Path.GetExtension(file).ToLowerInvariant();
                        if (ext != ".ant")
                        {
                            // Get the image from the shell
                            if (fNativeImageHash.ContainsKey(ext))
                            {
                                item.ImageIndex = fNativeImageHash[ext];
                            }
                            else
                            {
                                SHFILEINFO shinfo = new SHFILEINFO();
                                // With SHGFI_USEFILEATTRIBUTES the shell picks the icon from the
                                // name and the attributes passed, zero here, instead of opening
                                // the file.
                                UInt32 uFlags = SHGFI_ICON | SHGFI_SMALLICON | SHGFI_USEFILEATTRIBUTES;
                                IntPtr ImgList = SHGetFileInfo(file,
                                       0,
                                       ref shinfo,
                                       (uint)Marshal.SizeOf(shinfo),
                                       uFlags);

                                Bitmap bitmap = null;
                                // When the shell returns no icon, the item keeps the generic file
                                // image and nothing is cached, so the next file with that
                                // extension asks again.
                                if (shinfo.hIcon != IntPtr.Zero)
                                {
                                    bitmap = Icon.FromHandle(shinfo.hIcon).ToBitmap();
                                    DestroyIcon(shinfo.hIcon);
                                    // The new image's index is the image count before adding it;
                                    // the cache entry and the item both use that index.
                                    int index = fImageList.Images.Count;
                                    fNativeImageHash.Add(ext, index);
                                    fImageList.Images.Add(bitmap);
                                    item.ImageIndex = index;
                                }
                            }
                        }
                    }
                }
                catch (PathTooLongException)
                {
                    // On an over-long path the refresh stops after this warning: the list keeps
                    // only the items added so far, is not sorted, and gets no parent-folder
                    // watcher until the next refresh.
                    MessageBox.Show(Resources.PathTooLongErrorText, Resources.PathTooLongErrorCaption,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return;
                }
            }
            Sort();
            // Restores the selection by item Name, which is the file name on disk.
            if (fListView.Items.ContainsKey(fSelectedName))
            {
                fListView.Items[fSelectedName].Selected = true;
            }
            // Watches the parent so that renaming the shown folder arrives as a Renamed event
            // whose OldFullPath equals fFolder. The empty Filter replaces the name given to the
            // constructor, and the framework treats an empty filter as all names, so changes among
            // the folder's siblings also restart the refresh timer.
            fFolderWatcher = new FileSystemWatcher(Path.GetDirectoryName(fFolder), Path.GetFileName(fFolder));
            fFolderWatcher.Filter = "";
            fFolderWatcher.IncludeSubdirectories = false;
            fFolderWatcher.NotifyFilter = (NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite);
            fFolderWatcher.Renamed += new RenamedEventHandler(Watcher_Renamed);
            fFolderWatcher.Created += new FileSystemEventHandler(Watcher_Created);
            fFolderWatcher.Deleted += new FileSystemEventHandler(Watcher_Deleted);
            try
            {
                fFolderWatcher.EnableRaisingEvents = true;
            }
            catch
            { // This doesn't work very well in Vista sometimes - usually recoverable by setting the EnableRaisingEvents attribute
            }
        }

        /// <summary>
        /// Sets the listview to an alpha-numeic order. <see cref="ItemComparer"/>
        /// </summary>
        /// <remarks>
        /// Code from <see href="http://support.microsoft.com/kb/319401">Microsoft Knowledge Base</see>.
        /// </remarks>
        private void Sort()
        {
            // Reorders with the ItemComparer set in the constructor.
            fListView.Sort();
        }

        /// <summary>
        /// Restarting the timer pushes the refresh back by its full interval, so a burst of watcher
        /// events yields one PerformRefresh about 500 ms after the last of them.
        /// </summary>
        private void ResetTimer()
        {
            fRefreshTimer.Stop();
            fRefreshTimer.Start();
        }

        private delegate void RenamedDelegate(RenamedEventArgs e);

        /// <summary>
        /// Called if a file or folder is renamed by means of a RenamedEvent on this folder.
        /// </summary>
        /// <param name="e">A FileSystemWatcher Event that contains the old and new names.</param>
        /// <remarks>
        /// Manually updates the item if is in our folder.
        /// </remarks>
        private void RenameItem(RenamedEventArgs e)
        {
            // Only the parent watcher reports the shown folder itself, so this branch means the
            // displayed folder was renamed or moved. Example: root C:\Notes and new path
            // C:\Notes\Work2 give fSubFolder Work2; the host is told the new address and the timer
            // rebuilds the list. A new path outside the root leaves fSubFolder unchanged.
            if (e.OldFullPath == Path.GetFullPath(Path.Combine(NoteSettings.RootFilePath, fSubFolder)))
            {
                if (e.FullPath.StartsWith(NoteSettings.RootFilePath))
                {
                    fSubFolder = e.FullPath.Substring(
                        NoteSettings.RootFilePath.Length).Trim(new char[] { '\\', '/' });
                    fFolder = Path.GetFullPath(Path.Combine(NoteSettings.RootFilePath, fSubFolder));
                    fHost.LocationUriChange(this.LocationUri);
                }
                ResetTimer();
            }
            else
            {
                // Any other rename is patched in place: the item is found by its old file name and
                // gets the new label and key without a full refresh. A rename the list has no item
                // for changes nothing but still resorts.
                if (fListView.Items.ContainsKey(e.OldName))
                {
                    fListView.Items[e.OldName].Text = GetLabel(e.Name);
                    fListView.Items[e.OldName].Name = e.Name;
                }
                Sort();
            }
        }

        /// <summary>
        /// Watcher events are raised on a worker thread, and BeginInvoke queues the work on the UI
        /// thread. The handle check keeps it from being called before the control has a window or
        /// after it is gone.
        /// </summary>
        private void Watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            if (IsHandleCreated && !IsDisposed)
            {
                BeginInvoke(new VoidDelegate(ResetTimer));
            }
        }

        private void Watcher_Created(object sender, FileSystemEventArgs e)
        {
            if (IsHandleCreated && !IsDisposed)
            {
                BeginInvoke(new VoidDelegate(ResetTimer));
            }
        }

        /// <summary>
        /// Renames are applied directly rather than through the timer; the event arguments travel
        /// with the queued call.
        /// </summary>
        private void Watcher_Renamed(object sender, RenamedEventArgs e)
        {
            if (IsHandleCreated && !IsDisposed)
            {
                BeginInvoke(new RenamedDelegate(RenameItem), e);
            }
        }

        #region Get Helpers
        private string GetFullPath(ListViewItem item)
        {
            return Path.Combine(NoteSettings.RootFilePath, GetPath(item));
        }

        /// <summary>
        /// Root-relative path built from item.Name, the on-disk name, not from the displayed text,
        /// which may lack its extension; a null item gives an empty string.
        /// </summary>
        private string GetPath(ListViewItem item)
        {
            if (item == null)
            {
                return string.Empty;
            }
            return Path.Combine(fSubFolder, item.Name);
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Only the first selected item is opened, and ItemDoubleClicked subscribers go first. If
        /// none sets Handled, a .ant note opens in the _TOP target, a folder replaces this list's
        /// location, and anything else opens through its media URL.
        /// </summary>
        private void ListView_DoubleClick(object sender, EventArgs e)
        {
            if (fListView.SelectedItems.Count > 0)
            {
                if (!OnItemDoubleClicked(fListView.SelectedItems[0]))
                {
                    string item = GetPath(fListView.SelectedItems[0]);
                    string itemPath = GetFullPath(fListView.SelectedItems[0]);
                    if (Path.GetExtension(item).ToLowerInvariant() == ".ant")
                    {
                        fHost.Navigate(NoteSettings.CreateNoteUri(item), new NavigationArgs("_TOP"));
                    }
                    else if (Directory.Exists(itemPath))
                    {
                        fHost.Navigate(CreateListUri(item), NavigationArgs.Empty);
                    }
                    else
                    {
                        fHost.Navigate(new Uri(MediaHandler.GetMediaFileUrl(itemPath)), new NavigationArgs("_TOP"));
                    }
                }
            }
        }

        /// <summary>
        /// An entry counts as read-only when its ReadOnly attribute is set; a path that no longer
        /// exists counts as writable.
        /// </summary>
        private bool IsReadOnly(ListViewItem item)
        {//can adapt to change the behavior of "read-only" folders/files
            string itemPath = GetFullPath(item);
            if (Directory.Exists(itemPath))
            {
                DirectoryInfo inf = new DirectoryInfo(itemPath);
                if ((inf.Attributes & FileAttributes.ReadOnly)
                        == FileAttributes.ReadOnly)
                {
                    return true;
                }
            }
            else if (File.Exists(itemPath))
            {
                FileInfo inf = new FileInfo(itemPath);
                if ((inf.Attributes & FileAttributes.ReadOnly)
                        == FileAttributes.ReadOnly)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Edits are refused for read-only entries and for items whose file or folder has vanished;
        /// otherwise the extension is remembered so the rename can keep it.
        /// </summary>
        private void ListView_BeforeLabelEdit(object sender, LabelEditEventArgs e)
        {
            ListViewItem item = fListView.Items[e.Item];
            string itemPath = GetFullPath(item);
            if (IsReadOnly(item) || ((!Directory.Exists(itemPath)) &&
                (!File.Exists(itemPath))))
            {
                e.CancelEdit = true;
            }
            else
            {
                fIsEditing = true;
                fPreviousExtension = Path.GetExtension(itemPath);
            }
        }

        /// <summary>
        /// Renames on disk only. The list picks up the new name through the watcher's Renamed event
        /// and RenameItem, which replaces the edited text with the label of the real new name.
        /// </summary>
        private void ListView_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            fIsEditing = false;
            // A null label means the edit was cancelled or left unchanged: there is nothing to
            // rename. When a refresh of the list cancels the edit, Mono raises this once more with
            // the item already removed (index -1).
            if ((e.Label == null) || (e.Label.Length == 0))
            {
                e.CancelEdit = true;
                return;
            }
            ListViewItem item = fListView.Items[e.Item];
            string itemPath = GetFullPath(item);
            if (IsReadOnly(item) || ((!Directory.Exists(itemPath)) &&
                (!File.Exists(itemPath))))
            {
                e.CancelEdit = true;
            }
            if ((!e.CancelEdit) && (-1 != e.Label.IndexOfAny(Path.GetInvalidFileNameChars())))
            {
                e.CancelEdit = true;
                MessageBox.Show(Resources.IllegalFileCharactersText, Resources.IllegalFileCharactersCaption,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
            if (!e.CancelEdit)
            {
                string newItemName = e.Label;
                string ext = Path.GetExtension(newItemName);
                // A name typed without an extension gets the old one back. Example: renaming
                // report.pdf to summary gives summary.pdf with no question, while summary.txt asks
                // first, with No as the default.
                if (ext.Trim().Length == 0)
                {
                    newItemName = e.Label + fPreviousExtension;
                    ext = Path.GetExtension(newItemName);
                }
                // The comparison ignores case, so changing .PDF to .pdf asks nothing.
                if (ext.ToLowerInvariant() != fPreviousExtension.ToLowerInvariant())
                {
                    if (DialogResult.No == MessageBox.Show(this, Resources.ChangeExtensionText,
                        Resources.ChangeExtensionTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button2))
                    {
                        e.CancelEdit = true;
                        return;
                    }
                }
                // Stays in the same parent folder; DataFile.MoveFileOrFolder performs the rename.
                string newPath = Path.Combine(Path.GetDirectoryName(itemPath), newItemName);
                DataFile.MoveFileOrFolder(itemPath, newPath);
            }
        }

        /// <summary>
        /// F2 renames, Delete and Shift+Delete both run the same delete command, which recycles,
        /// and Enter opens the selection.
        /// </summary>
        private void ListView_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyData)
            {
                case Keys.F2:
                    ExecuteCommand(new RenameCommand());
                    break;
                case Keys.Delete:
                case Keys.Delete | Keys.Shift:
                    ExecuteCommand(new DeleteCommand());
                    break;
                case Keys.Enter:
                    OpenMenu_Click(this, EventArgs.Empty);
                    break;
            }
        }

        #region Commands
        /// <summary>
        /// True when no label edit is open and at least one selected item exists on disk and is not
        /// read-only; the delete loop later skips the read-only ones.
        /// </summary>
        private bool CanDelete()
        {
            if (fListView.SelectedItems.Count > 0 && (!fIsEditing))
            {
                foreach (ListViewItem item in fListView.SelectedItems)
                {
                    if ((!IsReadOnly(item)) && ((Directory.Exists(GetFullPath(item))) || (File.Exists(GetFullPath(item)))))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Answers whether a command can run now, and for the item-menu commands also sets their
        /// display text; commands this list does not know return false.
        /// </summary>
        public virtual bool GetCommandStatus(Command command)
        {
            if (command is OpenItemCommand)
            {
                (command as OpenItemCommand).DisplayText = Resources.OpenFilesMenu;
                return fListView.SelectedItems.Count > 0;
            }
            else if (command is DeleteItemCommand)
            {
                (command as DeleteItemCommand).DisplayText = Resources.DeleteFilesMenu;
                return CanDelete();
            }
            else if (command is DeleteCommand)
            {
                return CanDelete();
            }
            else if (command is NewFolderCommand)
            {
                return true;
            }
            else if (command is RenameCommand)
            {
                return fListView.SelectedItems.Count > 0 && !IsReadOnly(
                    fListView.SelectedItems[0]);
            }
            return false;
        }

        /// <summary>
        /// Open and delete re-check GetCommandStatus, rename repeats its own check, and New Folder
        /// always runs.
        /// </summary>
        public virtual void ExecuteCommand(Command command)
        {
            if (command is OpenItemCommand && GetCommandStatus(command))
            {
                OpenMenu_Click(this, EventArgs.Empty);
            }
            else if ((command is DeleteCommand || command is DeleteItemCommand ) && GetCommandStatus(command))
            {
                // Order of steps: ItemsDeleting may cancel everything, then one confirmation
                // naming the item or giving the count, then ItemDeleting, the recycle and
                // ItemDeleted for each item, and finally ItemsDeleted once.
                if (OnItemsDeleting())
                {
                    bool OK = false;
                    if (fListView.SelectedItems.Count == 1)
                    {
                        OK = Dialogs.ConfirmDelete.Confirm(this,
                            fListView.SelectedItems[0].Text);
                    }
                    else if (fListView.SelectedItems.Count > 1)
                    {
                        OK = Dialogs.ConfirmDelete.Confirm(this,
                            fListView.SelectedItems.Count);
                    }
                    if (OK)
                    {
                        foreach (ListViewItem item in fListView.SelectedItems)
                        {
                            // Read-only items are skipped silently, without raising ItemDeleting.
                            if (!IsReadOnly(item) && OnItemDeleting(item))
                            {
                                string path = GetFullPath(item);
                                DataFile.RecycleFileOrFolder(path);
                                OnItemDeleted(item);
                            }
                        }
                        OnItemsDeleted();
                    }
                }
            }
            else if (command is NewFolderCommand)
            {
                NewFolder_Click(this, EventArgs.Empty);
            }
            else if (command is RenameCommand)
            {
                if (fListView.SelectedItems.Count > 0 &&
                        !IsReadOnly(fListView.SelectedItems[0]))
                {
                        // BeginEdit triggers ListView_BeforeLabelEdit, which applies the same
                        // checks again.
                        fListView.SelectedItems[0].BeginEdit();
                }
            }
        }
        #endregion

        #region Drag Event Handlers
        /// <summary>
        /// Starts a file drag of the selected, writable items as full paths, so they can be dropped
        /// into this list or into any program that accepts files; DoDragDrop returns when the drop
        /// ends.
        /// </summary>
        private void ListView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            if (fListView.SelectedItems.Count > 0)
            {
                List<string> files = new List<string>();
                foreach (ListViewItem item in fListView.SelectedItems)
                {
                    if (!IsReadOnly(item))
                    {
                        files.Add(GetFullPath(item));
                    }
                }
                if (files.Count > 0)
                {
                    DataObject o = new DataObject(DataFormats.FileDrop, files.ToArray());
                    this.DoDragDrop(o, DragDropEffects.All);
                    // The drag loop keeps the button's release from Mono's list, which so still took the
                    // dragged item as pressed: the next click away from an item's text focused that item
                    // by its old place, out of range once it had moved away. As in Windows' list, the
                    // press ends with the drag.
                    object items = typeof(ListView).GetField("item_control", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(fListView);
                    items?.GetType().GetMethod("ResetMouseState", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(items, null);
                }
            }
        }

        /// <summary>
        /// Sets the drop effect and returns whether a drop is allowed. The effect starts as None,
        /// so every failed check means no drop. The target is the folder under the cursor, the
        /// folder holding the file under the cursor, or the shown folder when the cursor is over
        /// empty space.
        /// </summary>
        private bool CanDropIt(DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                Point p = fListView.PointToClient(new Point(e.X, e.Y));
                ListViewItem item = fListView.GetItemAt(p.X, p.Y);
                string itemPath = Path.Combine(NoteSettings.RootFilePath, fSubFolder);
                if (item != null)
                {
                    itemPath = Path.GetFullPath(GetFullPath(item));
                    if (File.Exists(itemPath))
                    {
                        itemPath = Path.GetDirectoryName(itemPath);
                    }
                }

                // Normalizes separators and trims a trailing separator so the comparisons below
                // see none.
                itemPath = itemPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar);
                if (Directory.Exists(itemPath))
                {
                    bool ok = true;
                    string[] items = (string[])e.Data.GetData(DataFormats.FileDrop);
                    foreach (string it in items)
                    {
                        string fullItemPath = Path.GetFullPath(it);
                        // Refuses the whole drop if any dragged entry is the target itself,
                        // already sits directly in the target, or is an ancestor of it. Example:
                        // dragging C:\Notes\A onto C:\Notes\A\B is refused because the target
                        // starts with the source.
                        if ((itemPath == fullItemPath) ||
                            (Path.GetDirectoryName(fullItemPath) == itemPath) ||
                            itemPath.StartsWith(fullItemPath))
                        {
                            ok = false;
                            break;
                        }
                    }
                    if (ok)
                    {
                        // KeyState bit 8 is the Ctrl key: Ctrl copies, otherwise the drop moves.
                        if ((e.KeyState & 8) == 8)
                        {
                            e.Effect = DragDropEffects.Copy;
                        }
                        else
                        {
                            e.Effect = DragDropEffects.Move;
                        }
                    }
                }
            }
            else if (HasDropFileInfo(e))
            {
                // Non-file data that carries a file descriptor and a contents stream can only be
                // copied in.
                e.Effect = DragDropEffects.Copy;
            }
            return (e.Effect != DragDropEffects.None);
        }

        /// <summary>
        /// Handles both DragEnter and DragOver. KeyState bit 2 is the right mouse button; it is
        /// recorded here because ListView_DragDrop decides from this saved value whether to show
        /// the Move/Copy menu.
        /// </summary>
        private void ListView_DragOver(object sender, DragEventArgs e)
        {
            CanDropIt(e);
            this.fContextDrop = ((e.KeyState & 2) == 2);
        }

        private void ListView_DragDrop(object sender, DragEventArgs e)
        {
            // Recomputes the target the same way CanDropIt does, then moves or copies. A
            // right-button drag instead saves the target and the event data and shows fDragContext
            // at the drop point in screen coordinates, leaving the work to its menu handlers.
            Point p = fListView.PointToClient(new Point(e.X, e.Y));
            if (CanDropIt(e))
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    string itemPath = Path.Combine(NoteSettings.RootFilePath, fSubFolder);
                    ListViewItem item = fListView.GetItemAt(p.X, p.Y);
                    if (item != null)
                    {
                        itemPath = Path.GetFullPath(GetFullPath(item));
                        if (File.Exists(itemPath))
                        {
                            itemPath = Path.GetDirectoryName(itemPath);
                        }
                    }
                    if (Directory.Exists(itemPath))
                    {
                        bool copy = false;
                        if((fContextDrop))
                        {
                            fDropItemPath = itemPath;
                            fDropEventArgs = e;
                            fDragContext.Show(new Point(e.X, e.Y));
                            return;
                        }
                        if ((e.KeyState & 8) == 8)
                        {
                            copy = true;
                        }
                        DropFiles(e, itemPath, copy);
                    }
                }
                else if (HasDropFileInfo(e))
                {
                    // Virtual-file data always lands in the shown folder, whatever item is under
                    // the cursor.
                    DropFileInfo(Path.Combine(NoteSettings.RootFilePath, fSubFolder), e);
                }
            }
        }

        /// <summary>
        /// Moves or copies each dropped path into itemPath under its own name. An entry whose name
        /// already exists in the target is skipped without a message, so nothing is overwritten.
        /// Example: C:\Other\a.txt dropped on C:\Notes\Work becomes C:\Notes\Work\a.txt unless that
        /// path exists.
        /// </summary>
        private void DropFiles(DragEventArgs e, string itemPath, bool copy)
        {
            string[] items = (string[])e.Data.GetData(DataFormats.FileDrop);
            foreach (string it in items)
            {
                string fullPath = Path.GetFullPath(it);
                string newPath = Path.Combine(itemPath, Path.GetFileName(fullPath));
                if (Directory.Exists(newPath) || File.Exists(newPath))
                {
                    continue;
                }
                if (copy)
                {
                    DataFile.CopyFileOrFolder(fullPath, newPath);
                }
                else
                {
                    DataFile.MoveFileOrFolder(fullPath, newPath);
                }
            }
        }
        #endregion

        #region ListView Event Handling
        private void ListView_Resize(object sender, EventArgs e)
        {
            // Keeps the single name column as wide as the visible area.
            fNameColumn.Width = fListView.ClientSize.Width - 1;
        }
        #endregion

        #region Timer Event Handling
        /// <summary>
        /// Stops the refresh timer and refreshes the display.
        /// </summary>
        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer one-shot: it fires once per burst and stays idle
            // until a watcher event restarts it.
            fRefreshTimer.Stop();
            PerformRefresh();
        }
        #endregion

        #region Menu Event Handlers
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
            // Opens the first selected item through ListView_DoubleClick, which raises
            // ItemDoubleClicked once before opening the item.
            if (fListView.SelectedItems.Count > 0)
            {
                ListView_DoubleClick(this, e);
            }
        }

        private void ContextMenu_Opening(object sender, CancelEventArgs e)
        {
            // Rename and delete are judged only by the first selected item's read-only state; both
            // short-circuit on an empty selection, so SelectedItems[0] is never read then.
            bool selected = fListView.SelectedItems.Count > 0;
            fOpenMenu.Enabled = selected;
            fRenameMenu.Enabled = selected && !IsReadOnly(
                fListView.SelectedItems[0]);
            fDeleteMenu.Enabled = selected && !IsReadOnly(
                fListView.SelectedItems[0]);
        }

        private void NewFolder_Click(object sender, EventArgs e)
        {
            // Creates the folder inside the selected folder, or in the shown folder when the
            // selection is a file or empty. The name from the dialog goes through
            // NoteExplorer.GetUniqueName, then the host refreshes and navigates into the new
            // folder.
            string currentFolder = Path.Combine(NoteSettings.RootFilePath, fSubFolder);
            if (fListView.SelectedItems.Count > 0)
            {
                if (Directory.Exists(GetFullPath(fListView.SelectedItems[0])))
                {
                    currentFolder = GetFullPath(fListView.SelectedItems[0]);
                }
            }
            if (Directory.Exists(currentFolder))
            {
                string name = Resources.NewFolder;
                using (Dialogs.RenameDialog dialog = new Dialogs.RenameDialog())
                {
                    dialog.Text = Resources.NewFolder;
                    dialog.Value = name;
                    if (DialogResult.OK == dialog.ShowDialog(this))
                    {
                        name = dialog.Value;
                        string path = NoteExplorer.GetUniqueName(currentFolder, name, "");
                        try
                        {
                            Directory.CreateDirectory(path);
                            fHost.RefreshTarget();
                            // Turns the absolute path back into a root-relative one. Example: root
                            // C:\Notes and C:\Notes\Work\New Folder give Work\New Folder.
                            fHost.Navigate(CreateListUri(path.Substring(
                                NoteSettings.RootFilePath.Length).Trim(
                                new char[] { '/', '\\' })), NavigationArgs.Empty);
                        }
                        catch (PathTooLongException)
                        {
                            MessageBox.Show(this, Resources.PathTooLongErrorText, Resources.PathTooLongErrorCaption,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                        }
                    }
                }
            }
        }

        private void NewNote_Click(object sender, EventArgs e)
        {
            // Opens a new note in the _TOP target for the selected folder, or for the shown folder
            // otherwise; the folder is passed root-relative.
            string folder = fSubFolder;
            if (fListView.SelectedItems.Count > 0)
            {
                if (Directory.Exists(GetFullPath(fListView.SelectedItems[0])))
                {
                    folder = GetPath(fListView.SelectedItems[0]);
                }
            }
            fHost.Navigate(NoteSettings.CreateNoteUri(folder), new NavigationArgs("_TOP"));
        }


        private void DropMove_Click(object sender, EventArgs e)
        {
            // Completes a right-button drop saved by ListView_DragDrop as a move, then clears the
            // saved fields.
            DropFiles(this.fDropEventArgs, this.fDropItemPath, false);
            this.fDropEventArgs = null;
            this.fDropItemPath = string.Empty;
        }

        private void DropCopy_Click(object sender, EventArgs e)
        {
            // Completes the saved right-button drop as a copy, then clears the saved fields.
            DropFiles(this.fDropEventArgs, this.fDropItemPath, true);
            this.fDropEventArgs = null;
            this.fDropItemPath = string.Empty;
        }

        private void DropCancel_Click(object sender, EventArgs e)
        {
            // Abandons a saved right-button drop.
            this.fDropEventArgs = null;
            this.fDropItemPath = string.Empty;
        }
        #endregion
        #endregion

        #region Static Helpers
        /// <summary>
        /// Gets value of the drag event... calling this must coincide with an actual drop event.
        /// </summary>
        /// <param name="e">A <seealso cref="DragEventArgs"/> to check how files should be dropped.</param>
        /// <returns>True if the event represents a dragdrop event and a file descriptor is present.</returns>
        internal static bool HasDropFileInfo(DragEventArgs e)
        {
            // Both formats must be present and delivered as streams; anything else is not treated
            // as a virtual-file drop.
            if (e.Data.GetDataPresent("FileGroupDescriptor") &&
                e.Data.GetDataPresent("FileContents") &&
                (e.Data.GetData("FileGroupDescriptor") is Stream) &&
                (e.Data.GetData("FileContents") is Stream))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the dropped file contents to the indicated folder based on the indicated drag event.
        /// </summary>
        /// <param name="folder">The folder to drop into.</param>
        /// <param name="e">The drag event being processed.</param>
        internal static void DropFileInfo(String folder, DragEventArgs e)
        {
            // Writes the first described file into folder. After the leading count, the code skips
            // 72 bytes and reads the next 260 bytes as the name, one byte per character, keeping
            // the text before the first zero byte. Only that first name is read, even when count
            // is larger.
            if (!HasDropFileInfo(e))
            {
                return;
            }
            // The try covers the whole read and write, and any exception is swallowed, so a failed
            // drop ends without a message.
            try
            {
                using (BinaryReader reader = new BinaryReader((Stream)e.Data.GetData("FileGroupDescriptor")))
                {
                    UInt32 count = reader.ReadUInt32();
                    if (count > 0)
                    {
                        reader.Read(new byte[72], 0, 72);
                        StringBuilder sb = new StringBuilder();
                        bool term = false;
                        for (int x = 0; x < 260; x++)
                        {
                            char c = (char)(reader.ReadByte());
                            if (!term)
                            {
                                if (c == 0)
                                {
                                    term = true;
                                }
                                else
                                {
                                    sb.Append(c);
                                }
                            }
                        }
                        String name = sb.ToString();
                        Stream stream = e.Data.GetData("FileContents") as Stream;
                        if (stream != null)
                        {
                            // The name is passed through NoteExplorer.GetUniqueName for folder,
                            // then the contents stream is copied in 4096-byte blocks until Read
                            // returns zero.
                            string newPath = NoteExplorer.GetUniqueName(folder,
                                Path.GetFileNameWithoutExtension(name), Path.GetExtension(name));
                            using (FileStream output = new FileStream(newPath, FileMode.Create, FileAccess.Write))
                            {
                                Byte[] buffer = new Byte[4096];
                                while (true)
                                {
                                    int res = stream.Read(buffer, 0, buffer.Length);
                                    if (res == 0)
                                    {
                                        break;
                                    }
                                    output.Write(buffer, 0, res);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Holds the timer, image lists and menus so Dispose can release them together.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListView fListView;
        /// <summary>
        /// Small images for the details view: the first two come from resources, and shell icons
        /// cached by fNativeImageHash are appended after them.
        /// </summary>
        private System.Windows.Forms.ImageList fImageList;
        private System.Windows.Forms.ColumnHeader fNameColumn;
        private System.Windows.Forms.ImageList fLargeImageList;
        /// <summary>
        /// Debounce timer for watcher events; InitializeComponent sets its interval to 500 ms.
        /// </summary>
        private System.Windows.Forms.Timer fRefreshTimer;
        private System.Windows.Forms.ContextMenuStrip fContextMenu;
        private System.Windows.Forms.ToolStripMenuItem fOpenMenu;
        private System.Windows.Forms.ToolStripMenuItem fDeleteMenu;
        private System.Windows.Forms.ToolStripMenuItem fRenameMenu;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem fNewFolder;
        private System.Windows.Forms.ToolStripMenuItem fNewNote;
        /// <summary>
        /// Menu shown after a right-button drop, offering Copy, Move and Cancel.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip fDragContext;
        private System.Windows.Forms.ToolStripMenuItem moveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;

        /// <summary>
        /// Releases the designer components when disposing, and in every case stops the folder
        /// watchers through PerformDispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            PerformDispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// DragEnter and DragOver both go to ListView_DragOver, and any list items loaded from
        /// resources here are cleared by the first PerformRefresh.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileList));
            this.fListView = new System.Windows.Forms.ListView();
            this.fNameColumn = new System.Windows.Forms.ColumnHeader();
            this.fContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.fOpenMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.fDeleteMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.fRenameMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.fNewFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.fNewNote = new System.Windows.Forms.ToolStripMenuItem();
            this.fLargeImageList = new System.Windows.Forms.ImageList(this.components);
            this.fImageList = new System.Windows.Forms.ImageList(this.components);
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
            // fListView
            // 
            resources.ApplyResources(this.fListView, "fListView");
            this.fListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.fListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[1] {
            this.fNameColumn});
            this.fListView.ContextMenuStrip = this.fContextMenu;
            this.fListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.fListView.HideSelection = false;
            this.fListView.Items.AddRange(new System.Windows.Forms.ListViewItem[3] {
            ((System.Windows.Forms.ListViewItem)(resources.GetObject("fListView.Items"))),
            ((System.Windows.Forms.ListViewItem)(resources.GetObject("fListView.Items1"))),
            ((System.Windows.Forms.ListViewItem)(resources.GetObject("fListView.Items2")))});
            this.fListView.LabelEdit = true;
            this.fListView.LargeImageList = this.fLargeImageList;
            this.fListView.Name = "fListView";
            this.fListView.SmallImageList = this.fImageList;
            this.fListView.UseCompatibleStateImageBehavior = false;
            this.fListView.View = System.Windows.Forms.View.Details;
            this.fListView.DragEnter += new System.Windows.Forms.DragEventHandler(this.ListView_DragOver);
            this.fListView.DragDrop += new System.Windows.Forms.DragEventHandler(this.ListView_DragDrop);
            this.fListView.DoubleClick += new System.EventHandler(this.ListView_DoubleClick);
            this.fListView.Resize += new System.EventHandler(this.ListView_Resize);
            this.fListView.DragOver += new System.Windows.Forms.DragEventHandler(this.ListView_DragOver);
            this.fListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ListView_KeyDown);
            this.fListView.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.ListView_AfterLabelEdit);
            this.fListView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.ListView_ItemDrag);
            this.fListView.BeforeLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.ListView_BeforeLabelEdit);
            // 
            // fNameColumn
            // 
            resources.ApplyResources(this.fNameColumn, "fNameColumn");
            // 
            // fContextMenu
            // 
            this.fContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[6] {
            this.fOpenMenu,
            this.fDeleteMenu,
            this.fRenameMenu,
            this.toolStripSeparator1,
            this.fNewFolder,
            this.fNewNote});
            this.fContextMenu.Name = "fContextMenu";
            resources.ApplyResources(this.fContextMenu, "fContextMenu");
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
            // fNewNote
            // 
            this.fNewNote.Image = global::Garviria.OnCourse.Properties.Resources.document_add;
            this.fNewNote.Name = "fNewNote";
            resources.ApplyResources(this.fNewNote, "fNewNote");
            this.fNewNote.Click += new System.EventHandler(this.NewNote_Click);
            // 
            // fLargeImageList
            // 
            this.fLargeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("fLargeImageList.ImageStream")));
            this.fLargeImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.fLargeImageList.Images.SetKeyName(0, "folder.png");
            this.fLargeImageList.Images.SetKeyName(1, "document.png");
            // 
            // fImageList
            // 
            this.fImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("fImageList.ImageStream")));
            this.fImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.fImageList.Images.SetKeyName(0, "folder.png");
            this.fImageList.Images.SetKeyName(1, "document.png");
            // 
            // fRefreshTimer
            // 
            this.fRefreshTimer.Interval = 500;
            this.fRefreshTimer.Tick += new System.EventHandler(this.RefreshTimer_Tick);
            // 
            // fDragContext
            // 
            this.fDragContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[4] {
            this.copyToolStripMenuItem,
            this.moveToolStripMenuItem,
            this.toolStripSeparator2,
            this.toolStripMenuItem1});
            this.fDragContext.Name = "fDragContext";
            resources.ApplyResources(this.fDragContext, "fDragContext");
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
            // FileList
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.fListView);
            this.Name = "FileList";
            this.fContextMenu.ResumeLayout(false);
            this.fDragContext.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
