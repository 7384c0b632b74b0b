/*
 * Hosts a folder item list on the left and a preview pane on the right, and keeps the two in step
 * through a one-shot timer. Window messages, key presses, deletes and folder switches all just
 * re-enable PreviewTimer. When it fires, _OnPossibleSelectionChange reads the list's selection,
 * updates m_currentEntryID, raises SelectionChangedEvent and repaints the RTF header and body
 * unless the preview is hidden. SetFolder is the main path for switching folders: it saves the old
 * folder's split and view XML to the registry under its folder path, points the list at the new
 * path and view, then loads the new folder's saved settings. Handwritten notes stored in a MAPI
 * property are loaded into an ink document and printed one page slice per sheet.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Timers;
using Microsoft.Office.Interop;
using Microsoft.Office.Interop.Outlook;

using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteForms.AxViewCtl;
using Garviria.Data;
using Garviria.Mapi;
using NordeRixSuiteAddIn;
using Garviria.OnCourse.Ink;
using System.Drawing.Imaging;

using ObjInfo = NordeRixSuiteAddIn.Connect;

namespace NordeRixSuiteForms
{
    /// <summary>
    /// All state below is per instance; m_instanceId tells instances apart when several of them
    /// share HomePageHelper's static active id and drag-selection event.
    /// </summary>
    public class ListAndPreview : System.Windows.Forms.UserControl, IAxViewCtlHostParent
	{
        /// <summary>
        /// Hosted view control that lists the folder's items; it is docked left, and its width
        /// alone sets the list/preview split, with the preview panel filling whatever remains.
        /// </summary>
        private AxViewCtlHost FolderItemList;
        private Splitter PreviewSplitter;
        private Panel PreviewPanel;
        /// <summary>
        /// One-shot timer (AutoReset false, 500 ms) marshalled onto this control's thread. Setting
        /// Enabled to true is how every path here asks for the selection and preview to be read
        /// again.
        /// </summary>
        private System.Timers.Timer PreviewTimer;
        /// <summary>
        /// Summary header above the preview body; its height is fitted to its text and set to 0
        /// when cleared, so it takes no room for item types without a summary.
        /// </summary>
        private RichTextBox PreviewHeader;
        private Preview ItemPreview;
        private Container components = null;
        private string m_strFolderPath = null;
        /// <summary>
        /// Percent of the control's width given to the preview, clamped to 0..100. A value of 0
        /// means the preview is hidden, and selection changes are then reported without painting.
        /// </summary>
        private int m_nPercentPreview = 0;
        /// <summary>
        /// Holds the last nonzero split while the preview is toggled off so TogglePreview can
        /// restore it; 0 means nothing is saved, and showing then falls back to 50.
        /// </summary>
        private int m_nPercentPreviewSave = 0;
        /// <summary>
        /// When true, the list's ViewXML is saved and restored per folder along with the split
        /// percentages.
        /// </summary>
        private bool m_bSaveViewXML = false;
        /// <summary>
        /// Entry ID of the item last reported by NotifySelectionChanged; used to skip repaints of
        /// an unchanged selection and to fetch the item again for printing and repainting.
        /// </summary>
        private string m_currentEntryID;
        /// <summary>
        /// Number of items in the list selection at the last check; 0 when nothing is selected.
        /// </summary>
        private int m_nCurSelectionCount = 0;
        /// <summary>
        /// Folder the list shows; its StoreID is used to resolve entry IDs, and its EntryID is
        /// written to the registry setting on each change.
        /// </summary>
        private MAPIFolder m_pCurrentFolder = null;
        /// <summary>
        /// Folder path and view name last applied by SetFolder, kept so DeferViewCtl can apply them
        /// again after the list was blanked.
        /// </summary>
        private string m_strDeferredFolder;
        private string m_strDeferredView;
        /// <summary>
        /// Makes the next selection check repaint even when the selected entry ID has not changed;
        /// cleared as soon as that repaint starts.
        /// </summary>
        private bool m_forceRefresh = false;
        private bool m_usingKeyboardHooks = false;
        private TransparentPanel m_transparentPanel;
        /// <summary>
        /// Global input hook whose mouse events decide which instance becomes HomePageHelper's
        /// active view control; detached and stopped in Cleanup.
        /// </summary>
        private UserActivityHook m_userActivityHook = null;
        /// <summary>
        /// New for each instance; compared with HomePageHelper.ActiveAxViewCtlId so only the
        /// control the user last clicked answers drag-selection requests.
        /// </summary>
        private System.Guid m_instanceId;

        // Callbacks for global keys.
        private Win32.Callback m_existingCallbackForViewControl = null, m_newCallbackForViewControl = null;
        /// <summary>
        /// Window procedures for the list's child window: the original one to chain to and the
        /// delegate installed in its place. Delegates handed to native code are kept in fields so
        /// they stay reachable while the window can still call them.
        /// </summary>
        private Win32.Callback m_existingCallbackForViewControlSubwindow = null, m_newCallbackForViewControlSubwindow = null;
        /// <summary>
        /// Handle of the list's child window, captured from its create notification and reset to
        /// zero when its destroy notification arrives.
        /// </summary>
        private System.IntPtr m_viewControlChildWindowHandle = System.IntPtr.Zero;

        /// <summary>
        /// Ink document loaded by PrintInfinote and read by the PrintPage overloads during a print
        /// job.
        /// </summary>
        private Garviria.OnCourse.Ink.Document fScribbleDocument;
        /// <summary>
        /// Entry ID of the note last rendered in the preview; PrintInfinote prints this note, so
        /// printing depends on _PaintPreview having run for the selected note.
        /// </summary>
        private string fInfinoteEntryID = "";
        /// <summary>
        /// Temporary file name taken from the note's blob and loaded into fScribbleDocument.
        /// </summary>
        private string fFileName = "";

        public delegate void FolderChangedDelegate(MAPIFolder newfolder);
        private delegate void PreviewDelegate();
        public delegate void SelectionChangedDelegate(object newselection);

        /// <summary>
        /// Only schedules a check; the preview updates when PreviewTimer fires about 500 ms later
        /// on the UI thread.
        /// </summary>
        public void RefreshSelection()
        {
            PreviewTimer.Enabled = true;
        }
        /// <summary>
        /// These commands forward straight to the hosted view control, which acts on its own
        /// selection.
        /// </summary>
        public void MoveItem()
        {
            this.FolderItemList.MoveItem();
        }
        /// <summary>
        /// Delete goes through DeleteCurrentListItem instead, so the preview is cleared and a
        /// selection check is scheduled afterwards.
        /// </summary>
        public void Delete()
        {
            this.DeleteCurrentListItem();
        }
        public void Reply()
        {
            this.FolderItemList.Reply();
        }
        public void Forward()
        {
            this.FolderItemList.Forward();
        }
        public void ReplyAll()
        {
            this.FolderItemList.ReplyAll();
        }
        public void SendAndReceive()
        {
            this.FolderItemList.SendAndReceive();
        }
        /// <summary>
        /// Resolves the item last reported as selected. Mail in a folder that OutlookHelper reports
        /// as an Infinotes folder is printed as ink through PrintInfinote; everything else prints
        /// through the view control. If the entry no longer resolves, nothing is printed.
        /// </summary>
        public void PrintItem()
        {
            object itemObj = this.GetItemThatMustBeReleased(this.m_currentEntryID);
            if (itemObj == null) { return; }

            try
            {
                // item is the same COM object as itemObj seen as MailItem, and both references are
                // passed to CleanlyReleaseComObject; an exception skips the first release, but the
                // release after the catch still runs.
                MailItem item = itemObj as Microsoft.Office.Interop.Outlook.MailItem;
                if (item == null)
                {
                    this.FolderItemList.PrintItem();
                }
                else if (OutlookHelper.IsInfinotesFolder(this.m_pCurrentFolder.EntryID))
                {
                    this.PrintInfinote();
                }
                else
                {
                    this.FolderItemList.PrintItem();
                }
                ObjInfo.CleanlyReleaseComObject(item);
            }
            catch (System.Exception x)
            {
                // The failure is reported rather than thrown, so a print command does not
                // propagate an exception out of the control.
                ErrorReporting.ReportErrorToGarviria(x, "An unexpected error occurred while printing the item.");
            }
            ObjInfo.CleanlyReleaseComObject(itemObj);
        }
        /// <summary>
        /// Returns the folder's default message class, except that a note-class folder that is also
        /// an Infinotes folder yields the sentinel string NewItem checks for. Example: IPM.Note in
        /// an Infinotes folder gives THIS_IS_AN_INFINOTE; IPM.Note elsewhere, or IPM.Task anywhere,
        /// passes through unchanged.
        /// </summary>
        private string _FolderMessageClass(MAPIFolder folder)
        {
            string retVal = folder.DefaultMessageClass;
            // Matches IPM.Note itself and its dotted subclasses, but not a class such as
            // IPM.Notes.
            if (retVal.StartsWith("IPM.Note.") || retVal.Equals("IPM.Note"))
            {
                bool isInfinote = OutlookHelper.IsInfinotesFolder(folder.EntryID);
                if (isInfinote)
                {
                    retVal = "THIS_IS_AN_INFINOTE";
                }
            }
            return retVal;
        }
        /// <summary>
        /// Creates an item of the kind the current folder holds and opens it for editing.
        /// </summary>
        public void NewItem()
        {
            this.NewItem(m_pCurrentFolder, this._FolderMessageClass(m_pCurrentFolder));
        }

        public void PopupFind()
        {
            this.FolderItemList.AdvancedFind();
        }

        /// <summary>
        /// Two paths. The sentinel class creates an empty message directly in the MAPI store and
        /// opens it in NordeRixNoteForm; any other class is created through the folder's Outlook
        /// Items collection and displayed without blocking.
        /// </summary>
        private void NewItem(MAPIFolder folder, string strMessageClass)
        {
            
            if (strMessageClass == "THIS_IS_AN_INFINOTE")
            {
                string global_entryID = "";
                using (Garviria.Mapi.MapiFolder mFolder = (Garviria.Mapi.MapiFolder)(ObjInfo.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(folder.EntryID), Garviria.Mapi.AccessFlags.BestAccess)))
                {
                    using (Garviria.Mapi.Message m = mFolder.CreateMessage())
                    {
                        // Saving gives the message its entry ID, and KeepOpenReadOnly leaves the
                        // object open so PR_ENTRYID can be read back before the using blocks
                        // dispose it.
                        m.SaveChanges(Garviria.Mapi.SaveChangesFlags.KeepOpenReadOnly);
                        Row IdRow = m.GetProps(new ColumnMap(true, new FieldId[] { MapiFields.Field_PR_ENTRYID }));
                        // The entry ID is converted to the string form NordeRixNoteForm takes
                        // before the MAPI objects are disposed.
                        global_entryID = OutlookHelper.GetGlobalStringEntryID(IdRow);
                    }
                }
                NordeRixNoteForm noteform = new NordeRixNoteForm(global_entryID);
                noteform.Show(); 
            }
            else
            {
                Items mailItems = folder.Items;
                // Items.Add creates the item from the message class without saving it; the
                // collection is released at once because only newItem is used afterwards.
                object newItem = mailItems.Add(strMessageClass);

                ObjInfo.CleanlyReleaseComObject(mailItems);
                
                // Ordered most specific first: each known class family is cast to its interop
                // type, any other IPM. class is treated as mail, a class starting with IPM but no
                // dot as a document item, and anything else as mail. Example: IPM.Post.Custom
                // reaches the mail branch and IPM.Foo the IPM. fallback; a cast that does not fit
                // the created object throws InvalidCastException.
                if (strMessageClass.StartsWith("IPM.Appointment.") || strMessageClass.Equals("IPM.Appointment"))
                {
                    AppointmentItem item = (AppointmentItem)newItem;
                    item.Display(false);
                }
                else if (strMessageClass.StartsWith("IPM.Contact.") || strMessageClass.Equals("IPM.Contact"))
                {
                    ContactItem item = (ContactItem)newItem;
                    item.Display(false);
                }
                else if (strMessageClass.StartsWith("IPM.Activity.") || strMessageClass.Equals("IPM.Activity"))
                {
                    JournalItem item = (JournalItem)newItem;
                    item.Display(false);
                }
                else if (strMessageClass.StartsWith("IPM.Note.") || strMessageClass.Equals("IPM.Note") ||
                    strMessageClass.StartsWith("IPM.Post.") || strMessageClass.Equals("IPM.Post") ||
                    strMessageClass.StartsWith("IPM.Report.") || strMessageClass.Equals("IPM.Report"))
                {
                    MailItem item = (MailItem)newItem;
                    item.Display(false);
                }
                else if (strMessageClass.StartsWith("IPM.StickyNote.") || strMessageClass.Equals("IPM.StickyNote"))
                {
                    NoteItem item = (NoteItem)newItem;
                    item.Display(false);
                }
                else if (strMessageClass.StartsWith("IPM.Task.") || strMessageClass.Equals("IPM.Task"))
                {
                    TaskItem item = (TaskItem)newItem;
                    item.Display(false);
                }
                else if (strMessageClass.StartsWith("IPM."))
                {
                    MailItem item = (MailItem)newItem;
                    item.Display(false);
                }
                else if (strMessageClass.StartsWith("IPM"))
                {
                    DocumentItem item = (DocumentItem)newItem;
                    item.Display(false);
                }
                else
                {
                    MailItem item = (MailItem)newItem;
                    item.Display(false);
                }
                ObjInfo.CleanlyReleaseComObject(newItem);
            }
        }

        /// <summary>
        /// Creates and saves an item of the current folder's default class with the given subject
        /// and body, without opening it. Unlike NewItem it uses the raw default class, so no
        /// Infinotes sentinel is involved and an Infinotes folder gets an ordinary note-class item.
        /// </summary>
        public void DropNewItem(string strSubject, string strBody)
        {
            Items mailItems = m_pCurrentFolder.Items;
            string strMessageClass = m_pCurrentFolder.DefaultMessageClass;
            object newItem = mailItems.Add(strMessageClass);

            ObjInfo.CleanlyReleaseComObject(mailItems);

            if (strMessageClass.StartsWith("IPM.Appointment.") || strMessageClass.Equals("IPM.Appointment"))
            {
                AppointmentItem item = (AppointmentItem)newItem;
                item.Subject = strSubject;
                item.Body = strBody;
                item.Save();
            }
            else if (strMessageClass.StartsWith("IPM.Contact.") || strMessageClass.Equals("IPM.Contact"))
            {
                ContactItem item = (ContactItem)newItem;
                item.Subject = strSubject;
                item.Body = strBody;
                item.Save();
            }
            else if (strMessageClass.StartsWith("IPM.Activity.") || strMessageClass.Equals("IPM.Activity"))
            {
                JournalItem item = (JournalItem)newItem;
                item.Subject = strSubject;
                item.Body = strBody;
                item.Save();
            }
            else if (strMessageClass.StartsWith("IPM.Note.") || strMessageClass.Equals("IPM.Note") ||
                strMessageClass.StartsWith("IPM.Post.") || strMessageClass.Equals("IPM.Post") ||
                strMessageClass.StartsWith("IPM.Report.") || strMessageClass.Equals("IPM.Report"))
            {
                MailItem item = (MailItem)newItem;
                item.Subject = strSubject;
                item.Body = strBody;
                item.Save();
                // After saving, the mail item is moved into m_pCurrentFolder explicitly; the other
                // kinds rely on having been added through that folder's Items.
                item.Move(m_pCurrentFolder);
            }
            else if (strMessageClass.StartsWith("IPM.StickyNote.") || strMessageClass.Equals("IPM.StickyNote"))
            {
                // Sticky notes receive only the body; strSubject is not used for them.
                NoteItem item = (NoteItem)newItem;
                item.Body = strBody;
                item.Save();
            }
            else if (strMessageClass.StartsWith("IPM.Task.") || strMessageClass.Equals("IPM.Task"))
            {
                TaskItem item = (TaskItem)newItem;
                item.Subject = strSubject;
                item.Body = strBody;
                item.Save();
            }
            else if (strMessageClass.StartsWith("IPM."))
            {
                MailItem item = (MailItem)newItem;
                item.Subject = strSubject;
                item.Body = strBody;
                item.Save();
            }
            else if (strMessageClass.StartsWith("IPM"))
            {
                DocumentItem item = (DocumentItem)newItem;
                item.Subject = strSubject;
                item.Body = strBody;
                item.Save();
            }
            else
            {
                MailItem item = (MailItem)newItem;
                item.Subject = strSubject;
                item.Body = strBody;
                item.Save();
            }
            ObjInfo.CleanlyReleaseComObject(newItem);
        }

        /// <summary>
        /// Raised from NotifySelectionChanged with the newly selected COM object, or null when the
        /// selection becomes empty. The caller releases that object once painting is done, so a
        /// handler should take what it needs during the call.
        /// </summary>
        public event SelectionChangedDelegate SelectionChangedEvent;
        /// <summary>
        /// Raised at the end of each effective SetFolder with the new folder, after the list, view
        /// and settings are applied.
        /// </summary>
        public event FolderChangedDelegate FolderChanged;
        #region Constructors

        /// <summary>
        /// Shared by both constructors: builds the child controls, sets the view-XML flag from the
        /// Outlook version, and wires the global mouse hook and HomePageHelper's drag-selection
        /// event. Cleanup removes both subscriptions.
        /// </summary>
        public void CommonInitialization()
        {
            m_instanceId = System.Guid.NewGuid();

            InitializeComponent();

            m_nPercentPreviewSave = 0;
            m_nPercentPreview = 0;
            m_bSaveViewXML = Connect.OutlookVersion >= 10;       // I would guess that 9 works, but I only have 8 and 10
            m_transparentPanel = new TransparentPanel();
            this.Controls.Add(m_transparentPanel);

            this.m_userActivityHook = new NordeRixSuiteAddIn.HelperClasses.UserActivityHook(true, false); // raises an event when you move the mouse or click a mouse button, or press a key
            m_userActivityHook.OnMouseActivity += new System.Windows.Forms.MouseEventHandler(this.m_userActivityHook_OnMouseActivity);

            // Static event shared by every instance; the handler filters on m_instanceId.
            HomePageHelper.AxViewCtlDragSelectionRequested += new NordeRixSuiteAddIn.HelperClasses.HomePageHelper.EmptyDelegate(HomePageHelper_AxViewCtlDragSelectionRequested);
            Connect.InfinoteSaved += new Connect.InfinoteSavedDelegate(this.InfinoteSaved);

            // Turn on raw keystroke processing for Delete.
            if (Connect.OutlookVersion >= 11)
            {
                // Subclasses the view control's window so Delete and key navigation can be caught;
                // below version 11 these keystrokes are not intercepted here.
                EnableWin32Callbacks();
            }
        }

        /// <summary>
        /// True until the constructor finishes; WndProc and _OnPossibleSelectionChange ignore
        /// activity while it is set.
        /// </summary>
        bool m_bInitializing = true;

        /// <summary>
        /// Registry value name under which this control's folder entry ID is stored; empty means
        /// the folder choice is not persisted.
        /// </summary>
        string m_registrySetting = "";

        /// <summary>
        /// Restores the folder saved under setting and remembers the name, so every later SetFolder
        /// writes the new folder's entry ID back. If the stored ID cannot be opened, the default
        /// Inbox is used; forceRefresh makes the next selection check repaint even if the same
        /// entry stays selected. A null or empty setting is ignored.
        /// </summary>
        public void SetRegistrySetting(string setting)
        {
            if (!String.IsNullOrEmpty(setting))
            {
                this.m_registrySetting = setting;
                string value = RegistryHelper.GetStringUserValue(setting, "");
                Microsoft.Office.Interop.Outlook.MAPIFolder folder = null;
                try
                {
                    folder = Connect.OutlookNamespace.GetFolderFromID(value, null);
                }
                catch
                {
                    folder = Connect.OutlookNamespace.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderInbox) as MAPIFolder;
                }
                this.SetFolder(folder, true, false);
            }
        }

        /// <summary>
        /// Only the instance whose id is active hands its current selection to HomePageHelper, then
        /// points the list at the current folder again through RefreshFolderHack without saving or
        /// loading settings.
        /// </summary>
        private void HomePageHelper_AxViewCtlDragSelectionRequested()
        {
            // Only need to set the selection for this AxViewCtl.
            if (HomePageHelper.ActiveAxViewCtlId.Equals(m_instanceId))
            {
                HomePageHelper.SetAxViewCtlDragSelection((Microsoft.Office.Interop.Outlook.Selection)this.FolderItemList.Selection);
                RefreshFolderHack(m_pCurrentFolder);
            }
        }

        /// <summary>
        /// Called for global mouse activity. When no button is held and the location, converted to
        /// client coordinates, lies inside this control's ClientRectangle, this instance becomes the active
        /// one that answers drag-selection requests.
        /// </summary>
        private void m_userActivityHook_OnMouseActivity(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only interested if a button is not pressed.
            if (MouseButtons == System.Windows.Forms.MouseButtons.None)
            {
                // Check if mouse clicked within the bounds of this control.
                if (this.ClientRectangle.Contains(this.PointToClient(e.Location)))
                {
                    // Set this instance as the active id.
                    HomePageHelper.ActiveAxViewCtlId = m_instanceId;
                }
            }
        }

        /// <summary>
        /// Copies each dropped task into the current folder. Every entry ID is resolved in the
        /// store of the default Tasks folder, so its store ID is read once and the folder released
        /// before the loop.
        /// </summary>
        public void HandleTransparentPanelDrop(string[] entryIds)
        {
            string tasksStoreID = "";

            Microsoft.Office.Interop.Outlook.MAPIFolder tasksFolder = null;
            try
            {
                tasksFolder = Connect.OutlookNamespace.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderTasks);
                tasksStoreID = tasksFolder.StoreID;
            }
            finally
            {
                ObjInfo.CleanlyReleaseComObject(tasksFolder);
            }

            foreach (string entryId in entryIds)
            {
                Microsoft.Office.Interop.Outlook.TaskItem taskItem = null;
                try
                {
                    // The cast throws if an entry is not a task; the finally still releases what
                    // was obtained, and the exception ends the loop for the remaining IDs.
                    taskItem = (TaskItem)Connect.OutlookNamespace.GetItemFromID(entryId, tasksStoreID);
                    // The new item gets the task's subject and the body text built by
                    // HomePageHelper.BodyHeaderOfTask, and DropNewItem saves it with the folder's
                    // default class.
                    DropNewItem(taskItem.Subject, HomePageHelper.BodyHeaderOfTask(taskItem));
                }
                finally
                {
                    ObjInfo.CleanlyReleaseComObject(taskItem);
                }
            }
        }

        /// <summary>
        /// Loads the active explorer's current folder at once; m_bInitializing is cleared only
        /// afterwards, so construction does not trigger selection checks.
        /// </summary>
        public ListAndPreview()
        {
            this.CommonInitialization();
            SetFolder(null);
            m_bInitializing = false;
        }

        /// <summary>
        /// With bLoadFolder false no folder is set, and m_pCurrentFolder stays null until SetFolder
        /// or SetRegistrySetting runs.
        /// </summary>
        public ListAndPreview(bool bLoadFolder)
        {
            this.CommonInitialization();
            if (bLoadFolder) SetFolder(null);
            m_bInitializing = false;
        }
        #endregion

        /// <summary>
        /// Repaints the preview only when the saved note is the one currently selected; saves of
        /// other notes are ignored.
        /// </summary>
        private void InfinoteSaved(string entryID)
        {
            if (entryID.Equals(m_currentEntryID))
            {
                object itemObj = this.GetItemThatMustBeReleased(entryID);
                _PaintPreview(itemObj);
                ObjInfo.CleanlyReleaseComObject(itemObj);
            }
        }

        /// <summary>
        /// Returns the Outlook item for entryID, or null when it cannot be resolved in the current
        /// folder's store. Callers release a non-null result with CleanlyReleaseComObject when
        /// done.
        /// </summary>
        private object GetItemThatMustBeReleased(string entryID)
        {
            object itemObj = null;
            try
            {
                // the folder must be the correct one for this entry id
                itemObj = Connect.OutlookNamespace.GetItemFromID(entryID, m_pCurrentFolder.StoreID);
            }
            catch { }//this catch allows us to handle selectionchanges on all types of items that we don't necessirly manipulate or paint 

            return itemObj;
        }

        /// <summary>
        /// With bDefer true the list stops updating and is pointed at an empty folder. With false,
        /// the folder and view SetFolder last chose are applied while updates are still deferred,
        /// and only then is deferral lifted and an update forced, so the list redraws once with
        /// both.
        /// </summary>
        public void DeferViewCtl(bool bDefer)
        {
            if (bDefer)
            {
                this.FolderItemList.DeferUpdate = bDefer;
                this.FolderItemList.Folder = ""; // turn off the sticky selection
            }
            else
            {
                this.FolderItemList.Folder = m_strDeferredFolder;
                this.FolderItemList.View = m_strDeferredView;
                this.FolderItemList.DeferUpdate = bDefer;                   // the deferred operations will kick in here
                this.FolderItemList.ForceUpdate();
            }
        }

        /// <summary>
        /// Hides or shows the preview. Example: at 30 percent, hiding saves 30, sets 0 and clears
        /// the pane, so the list takes the full width; showing restores 30 and repaints the current
        /// item. If nothing was saved, showing uses 50.
        /// </summary>
        public void TogglePreview()
        {
            bool bFill = false;
            if (m_nPercentPreview != 0)
            {
                m_nPercentPreviewSave = m_nPercentPreview;
                m_nPercentPreview = 0;
                ItemPreview.Clear();
            }
            else
            {
                m_nPercentPreview = (m_nPercentPreviewSave == 0 ? 50 : m_nPercentPreviewSave);
                m_nPercentPreviewSave = 0;
                bFill = true;
            }
            // Example: width 936 at 30 percent gives the list 936 * 70 / 100 = 655, with integer
            // division rounding down.
            FolderItemList.Width = this.Width * (100 - m_nPercentPreview) / 100;
            if (bFill)
            {
                object itemObj = this.GetItemThatMustBeReleased(this.m_currentEntryID);
                _PaintPreview(itemObj);
                ObjInfo.CleanlyReleaseComObject(itemObj);
            }
        }

        #region FolderSelection

        /// <summary>
        /// Switches folders without forceRefresh; a failure to open the folder is shown in a
        /// message box instead of thrown.
        /// </summary>
        public void SetFolder(MAPIFolder folder)
        {
            this.SetFolder(folder, false);
        }

        /// <summary>
        /// The flag is stored first, and stays set even when the folder is unchanged and SetFolder
        /// returns early.
        /// </summary>
        public void SetFolder(MAPIFolder folder, bool throwErrors, bool forceRefresh)
        {
            this.m_forceRefresh = forceRefresh;
            this.SetFolder(folder, throwErrors);
            
        }

        /// <summary>
        /// Switches the list to folder, or to the active explorer's current folder when null. Order
        /// matters: the old folder's settings are saved while m_strFolderPath still names it, the
        /// list's folder and view are set, and only then does LoadSettings read the new folder's
        /// values under the new path. Passing the COM reference that is already current does
        /// nothing.
        /// </summary>
        public void SetFolder(MAPIFolder folder, bool throwErrors)
        {
            if (object.ReferenceEquals(folder, m_pCurrentFolder))
                return;

            // Clearing first keeps the old item's preview from showing against the new folder.
            _ClearPreview();
            SaveSettings();

            if (folder == null)
            {
                Microsoft.Office.Interop.Outlook.Explorer explorer =
                    Connect.ApplicationObject.ActiveExplorer();
                folder = explorer.CurrentFolder;
                ObjInfo.CleanlyReleaseComObject(explorer);
            }

            m_pCurrentFolder = folder;

            // The folder path is the key for the list control, the registry settings and
            // DeferViewCtl.
            string strFolderPath = folder.FolderPath;
            m_strFolderPath = strFolderPath;
            m_strDeferredFolder = strFolderPath;
            // Default view for the item type; a saved view XML may replace it in LoadSettings.
            m_strDeferredView = GetDefaultView(folder);
            try
            {
                FolderItemList.Folder = strFolderPath;         
            }
            catch (System.Exception ex)
            {
                // With throwErrors set the caller receives the failure and nothing after this
                // runs; m_pCurrentFolder has already been switched by then.
                if (throwErrors) throw ex;

                MessageBox.Show(System.String.Format("NordeRix was unable to open the folder '{0}'. NordeRix is continuing with the default folder.\r\n\r\nProblem details: {1}", strFolderPath, ex.Message), @"Failed Opening Folder", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Otherwise the list is emptied, and the deferred folder cleared so DeferViewCtl
                // does not apply the failing path again.
                m_strDeferredFolder = "";
                FolderItemList.Folder = "";
            }
            // The view falls back in steps: the type's default view, then a fixed mail view, then,
            // if a folder is set, the control's current view through an empty name; a final
            // failure is ignored.
            try
            {
                FolderItemList.View = m_strDeferredView;        
            }
            catch
            {
                try
                {
                    m_strDeferredView = @"Messages with AutoPreview";
                    FolderItemList.View = m_strDeferredView;    // Attempt to just display with a different view
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(System.String.Format("NordeRix was unable to set the view for the folder '{0}' to '{1}'. NordeRix is continuing with the default view.\r\n\r\nProblem details: {2}", strFolderPath, m_strDeferredView, ex.Message), @"Failed Setting Folder View", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    try
                    {
                        if (FolderItemList.Folder != "")
                        {
                            m_strDeferredView = "";
                            FolderItemList.View = m_strDeferredView;    // Attempt to just display with the current view
                        }
                    }
                    catch { }
                }
            }

            // Loads the split and view XML saved for the new path, or the 50 percent default.
            LoadSettings();

            FolderItemList.Width = this.Width * (100 - m_nPercentPreview) / 100;

            // Only controls given a registry setting name persist the chosen folder's entry ID.
            if (m_registrySetting != "")
            {
                RegistryHelper.SetStringUserValue(m_registrySetting, m_pCurrentFolder.EntryID);
            }

            // Notify folder change
            if(FolderChanged != null)
                FolderChanged(m_pCurrentFolder);

            // Schedules a selection check so the new folder's selection gets previewed.
            PreviewTimer.Enabled = true;
        }

        /// <summary>
        /// Points the list at folder, or at the active explorer's folder when null, and updates the
        /// stored path. It does not clear the preview, save or load settings, set the view or raise
        /// FolderChanged.
        /// </summary>
        public void RefreshFolderHack(MAPIFolder folder)
        {
            if (folder == null)
            {
                Microsoft.Office.Interop.Outlook.Explorer explorer =
                    Connect.ApplicationObject.ActiveExplorer();
                folder = explorer.CurrentFolder;
                ObjInfo.CleanlyReleaseComObject(explorer);
            }

            m_pCurrentFolder = folder;

            string strFolderPath = folder.FolderPath;
            m_strFolderPath = strFolderPath;
            FolderItemList.Folder = strFolderPath;
        }

        /// <summary>
        /// Maps the folder's default item type to a built-in view name; any other type, such as
        /// posts, gets Messages. Example: a contacts folder yields Phone List.
        /// </summary>
        private string GetDefaultView(MAPIFolder folder)
        {
            string strReturn = "Messages";
            switch (folder.DefaultItemType)
            {
                case Microsoft.Office.Interop.Outlook.OlItemType.olAppointmentItem:
                    strReturn = "Active Appointments";
                    break;
                case Microsoft.Office.Interop.Outlook.OlItemType.olContactItem:
                    strReturn = "Phone List";
                    break;
                case Microsoft.Office.Interop.Outlook.OlItemType.olJournalItem:
                    strReturn = "Entry List";
                    break;
                case Microsoft.Office.Interop.Outlook.OlItemType.olMailItem:
                    strReturn = "Messages";
                    break;
                case Microsoft.Office.Interop.Outlook.OlItemType.olNoteItem:
                    strReturn = "Notes List";
                    break;
                case Microsoft.Office.Interop.Outlook.OlItemType.olTaskItem:
                    strReturn = "Active Tasks";
                    break;
            }
            return strReturn;
        }

        #endregion

        #region Delete (List)

        /// <summary>
        /// Deletes every item in the list selection. Selection indexes run from 1 to Count, and
        /// walking down from Count keeps the lower indexes valid if the collection shrinks as items
        /// go. The preview is cleared before each delete so it never shows a removed item, and a
        /// selection check is scheduled at the end.
        /// </summary>
        private void DeleteCurrentListItem()
        {
            object o = FolderItemList.Selection;
            if (o != null)
            {
                Microsoft.Office.Interop.Outlook.Selection selection = (Microsoft.Office.Interop.Outlook.Selection)o;
                if (selection != null)
                {
                    for (int i = selection.Count; i > 0; i--)
                    {
                        _ClearPreview();
                        object oItem = selection[i];
                        OutlookHelper.DeleteOutlookObject(oItem);
                        ObjInfo.CleanlyReleaseComObject(oItem);
                    }
                    ObjInfo.CleanlyReleaseComObject(selection);
                }
                ObjInfo.CleanlyReleaseComObject(o);
            }
            RefreshSelection();
        }
        #endregion

        #region Win32Callbacks

        /// <summary>
        /// Replaces the view control's window procedure with CallbackForViewControl and keeps the
        /// previous one for chaining and for restoring in DisableWin32Callbacks.
        /// </summary>
        private void EnableWin32Callbacks()
        {
            m_newCallbackForViewControl = new Win32.Callback(this.CallbackForViewControl);
            m_existingCallbackForViewControl = Win32.SetWindowLongPtr(FolderItemList.Handle, Win32.GWLP_WNDPROC, m_newCallbackForViewControl);
        }

        /// <summary>
        /// Restores the original procedures, child window first and then the view control, the
        /// reverse of the order in which they were installed.
        /// </summary>
        private void DisableWin32Callbacks()
        {
            // Presently cannot count on the handle to be nonzero, so this can
            // throw an access exception.
            try { 
                Win32.SetWindowLongPtr(m_viewControlChildWindowHandle, Win32.GWLP_WNDPROC, m_existingCallbackForViewControlSubwindow);
                m_existingCallbackForViewControlSubwindow = null;
            } catch {/* no-op */}
            // Presently cannot count on the handle to be valid, so this can
            // throw an access exception.
            try { 
                Win32.SetWindowLongPtr(FolderItemList.Handle, Win32.GWLP_WNDPROC, m_existingCallbackForViewControl);
                m_existingCallbackForViewControl = null;
            } catch {/* no-op */}
        }

        /// <summary>
        /// Message numbers for child notifications and the dialog-code query; WndProc treats all
        /// three as signs that the selection may have changed.
        /// </summary>
        const int WM_NOTIFY = 0x004E;
        const int WM_PARENTNOTIFY = 0x0210;
        const int WM_GETDLGCODE = 0x0087;

        /// <summary>
        /// Installed on the list's child window. Every key-down schedules a selection check, which
        /// covers arrow-key navigation, and Delete also deletes the selection at once. The message
        /// always goes on to the original procedure, so the list still handles the key itself.
        /// </summary>
        private int CallbackForViewControlSubwindow(System.IntPtr wHwnd, int wmsg, System.IntPtr wParam, System.IntPtr lParam)
        {
            if (wmsg == Win32.WM_KEYDOWN)
            {
                if (wParam.ToInt64() == Win32.VK_DELETE)
                {
                    DeleteCurrentListItem();
                }
                PreviewTimer.Enabled = true;
            }
            return Win32.CallWindowProc(m_existingCallbackForViewControlSubwindow, wHwnd, wmsg, wParam, lParam);
        }

        /// <summary>
        /// Window procedure for the view control itself: it follows its child window's lifetime to
        /// subclass and restore it, answers one form of the dialog-code query directly, and chains
        /// everything else to the original procedure.
        /// </summary>
        private int CallbackForViewControl(System.IntPtr wHwnd, int wmsg, System.IntPtr wParam, System.IntPtr lParam)
        {
            // Hook the AxViewCtl's child window when it is created and
            // unhook it when it is destroyed.
            if (wmsg == WM_PARENTNOTIFY)
            {
                // In a parent notification the low word of wParam names the child event and lParam
                // carries the child window's handle.
                if ((wParam.ToInt64() & 0xFFFF) == Win32.WM_CREATE)
                {
                    m_viewControlChildWindowHandle = lParam;

                    // The comparison keeps a repeated create notification from wrapping this
                    // callback around itself as its own original procedure.
                    System.IntPtr wHwndCtx = Win32.GetWindowLongPtr(m_viewControlChildWindowHandle, Win32.GWLP_WNDPROC);
                    Win32.Callback cb = new Win32.Callback(this.CallbackForViewControlSubwindow);

                    // Only set if the delegate's func handle doesn't match the subwindow's function ptr.
                    if (wHwndCtx != cb.Method.MethodHandle.GetFunctionPointer())
                    {
                        m_newCallbackForViewControlSubwindow = cb;
                        m_existingCallbackForViewControlSubwindow = Win32.SetWindowLongPtr(m_viewControlChildWindowHandle, Win32.GWLP_WNDPROC, m_newCallbackForViewControlSubwindow);
                    }
                }
                // Only the child recorded above is restored; destroy notices from other children
                // pass straight through.
                if ((wParam.ToInt64() & 0xFFFF) == Win32.WM_DESTROY && m_viewControlChildWindowHandle == lParam)
                {
                    // Close, return to default.
                    Win32.SetWindowLongPtr(m_viewControlChildWindowHandle, Win32.GWLP_WNDPROC, m_existingCallbackForViewControlSubwindow);
                    m_viewControlChildWindowHandle = System.IntPtr.Zero;
                    m_existingCallbackForViewControlSubwindow = null;
                }
            }
            // A dialog-code query that carries no message is answered with 1 here; queries for a
            // specific message still reach the original procedure.
            if (wmsg == WM_GETDLGCODE && lParam == System.IntPtr.Zero)
            {
                return 1;
            }

            return Win32.CallWindowProc(m_existingCallbackForViewControl, wHwnd, wmsg, wParam, lParam);
        }
        #endregion

        #region Registry

        /// <summary>
        /// Applies the host's colours to the splitter and the header background only; the list and
        /// preview body keep their own.
        /// </summary>
        public void InitToolbarColor(Color color, Color splitterColor)
        {
            this.PreviewSplitter.BackColor = splitterColor;
            this.PreviewHeader.BackColor = color;
        }

        /// <summary>
        /// Starts from 50 percent and no saved value, then reads the settings stored under
        /// m_strFolderPath. Any failure while reading or applying them is swallowed, keeping
        /// whatever values were reached, and both percentages are then clamped to 0..100.
        /// </summary>
        private void LoadSettings()
        {
            m_nPercentPreview = 50;
            m_nPercentPreviewSave = 0;
            String view = default(string);
            if (m_strFolderPath != null && m_strFolderPath.Length > 0)
            {
                try
                {
                    RegistryHelper.GetListAndPreviewSettings(m_strFolderPath, ref m_nPercentPreview, ref m_nPercentPreviewSave, ref view);

                    // On Outlook 14 and later with the Messages view, the saved XML is not
                    // applied; the list's current view XML has its upgradetoconv value changed
                    // from 1 to 0 and is written back.
                    if (Connect.OutlookVersion >= 14 && FolderItemList.View == "Messages")
                    {
                        view = FolderItemList.ViewXML;
                        view = view.Replace("<upgradetoconv>1</upgradetoconv>", "<upgradetoconv>0</upgradetoconv>"); 
                        FolderItemList.ViewXML = view;
                    }
                    else if (m_bSaveViewXML && view.Length > 0)
                    {
                        FolderItemList.ViewXML = view ;
                    }
                }
                catch { }
            }
            // make sure the settings are extactly what they should be for the calculations we have written
            m_nPercentPreview = m_nPercentPreview < 0 ? 0 : m_nPercentPreview;
            m_nPercentPreview = m_nPercentPreview > 100 ? 100 : m_nPercentPreview;
            m_nPercentPreviewSave = m_nPercentPreviewSave < 0 ? 0 : m_nPercentPreviewSave;
            m_nPercentPreviewSave = m_nPercentPreviewSave > 100 ? 100 : m_nPercentPreviewSave;
        }

        /// <summary>
        /// Writes the split percentages and, when enabled, the list's view XML under the current
        /// folder path. With no path nothing is written, and errors are ignored so SetFolder and
        /// Cleanup carry on.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                if (m_strFolderPath != null && m_strFolderPath.Length > 0)
                {
                    String view = "";
                    if (m_bSaveViewXML)
                    {
                        view = FolderItemList.ViewXML;
                    }
                    RegistryHelper.SetListAndPreviewSettings(m_strFolderPath, m_nPercentPreview, m_nPercentPreviewSave, m_bSaveViewXML, view);
                }
            }
            catch (System.Exception) { }
        }
        #endregion

        #region Resizing

        /// <summary>
        /// Recomputes the preview share from the list width after a drag. Example: width 936 and
        /// list 600 gives 100 - 60000 / 936 = 100 - 64 = 36. Shares of 2 or less snap to 0 and 98
        /// or more to 100, so a list of 920 gives 2, which hides the preview. Any saved toggle
        /// value is dropped, and a preview going from hidden to shown is refilled.
        /// </summary>
        private void PreviewSplitter_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
        {
            bool bFill = (m_nPercentPreview == 0);
            m_nPercentPreview = 100 - (FolderItemList.Width * 100 / this.Width);
            if (m_nPercentPreview <= 2) m_nPercentPreview = 0;
            if (m_nPercentPreview >= 98) m_nPercentPreview = 100;
            m_nPercentPreviewSave = 0;
            if (m_nPercentPreview > 0)
            {
                if (bFill)
                {
                    PreviewTimer.Enabled = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Collapses the header to zero height and empties both its text and its RTF.
        /// </summary>
        private void _ClearPreviewHeader()
        {
            PreviewHeader.Height = 0;
            PreviewHeader.Text = "";
            PreviewHeader.Rtf = "";
        }
        /// <summary>
        /// Formats a date as short date and time in the current culture; a value equal to
        /// OutlookHelper.NULL_DATE becomes None.
        /// </summary>
        private string DateTimeToString(DateTime dt)
        {
            if (dt.Equals(OutlookHelper.NULL_DATE))
                return (@"None");
            return (dt.ToShortDateString() + @" " + dt.ToShortTimeString());
        }
        /// <summary>
        /// Fills the header with a short RTF summary. All type tests run, but the if/else order
        /// below decides what is shown: appointment, contact, journal, meeting, mail, report, task.
        /// Each branch takes an RTF template, replaces its FC placeholder words with the item's
        /// values and clears UnRead, so previewing marks the item as read. Unknown types leave the
        /// header cleared, as does any exception.
        /// </summary>
        private void _PopulatePreviewHeader(object itemObj)
        {
            try
            {
                AppointmentItem apptItem = null;
                ContactItem contactItem = null;
                JournalItem journalItem = null;
                MailItem mailItem = null;
                MeetingItem meetingItem = null;
                ReportItem reportItem = null;
                TaskItem taskItem = null;

                if (itemObj is AppointmentItem)
                {
                    apptItem = itemObj as AppointmentItem;
                }
                if (itemObj is ContactItem)
                {
                    contactItem = itemObj as ContactItem;
                }
                if (itemObj is JournalItem)
                {
                    journalItem = itemObj as JournalItem;
                }
                if (itemObj is MailItem)
                {
                    mailItem = itemObj as MailItem;
                }
                if (itemObj is MeetingItem)
                {
                    meetingItem = itemObj as MeetingItem;
                }
                if (itemObj is ReportItem)
                {
                    reportItem = itemObj as ReportItem;
                }
                if (itemObj is TaskItem)
                {
                    taskItem = itemObj as TaskItem;
                }

                string preview = @"";
                if (apptItem != null)
                {
                    preview = @"{\rtf1\ansi\ansicpg1252\deff0\deflang1033{\fonttbl{\f0\fswiss\fprq2\fcharset0 Arial;}{\f1\fswiss\fcharset0 Arial;}}{\*\generator Msftedit 5.41.15.1503;}\viewkind4\uc1\pard\nowidctlpar\tx2160\tx3240\b\f0\fs24 FCSubject\par\b0\fs22 FCLocation\fs20\par\pard\f1\par}";
                    string strSubject = apptItem.Subject;
                    string strLocation = apptItem.Location;
                    preview = preview.Replace(@"FCSubject", strSubject);
                    preview = preview.Replace(@"FCLocation", strLocation);
                    apptItem.UnRead = false;
                }
                else
                {
                    if (contactItem != null)
                    {
                        preview = @"{\rtf1\ansi\ansicpg1252\deff0\deflang1033{\fonttbl{\f0\fswiss\fprq2\fcharset0 Arial;}{\f1\fswiss\fcharset0 Arial;}}{\colortbl ;\red128\green128\blue128;\red0\green0\blue0;}{\*\generator Msftedit 5.41.15.1503;}\viewkind4\uc1\pard\nowidctlpar\tx2160\tx3240\b\f0\fs24 FCName\par\b0\fs22 FCCompany\fs18\par\cf1\b Email:\b0  \cf2\tab\ul FCEmail\ulnone\b\par\cf1 Business:\cf2   \b0\tab FCBusiness\b\par\cf1 Home: \cf2\tab\b0 FCHome\b\par\cf1 Mobile: \b0  \cf2\tab FCMobile\b\fs20\par\pard\cf0\b0\f1\par}";
                        string strEmail = "";
                        using (Garviria.Mapi.MapiProp mProp = OutlookHelper.GetMapiPropFromOutlookObject(contactItem))
                        {
                            // The first e-mail display string is read through MAPI; a missing
                            // value becomes an empty string.
                            Row mailRow = mProp.GetProps(new ColumnMap(true, MapiFields.Field_Contact_EMail1_Display));
                            strEmail = mailRow.GetField(MapiFields.Field_Contact_EMail1_Display, @"");
                        }

                        string strName = contactItem.FullName;
                        string strCompany = contactItem.CompanyName;
                        string strBiz = contactItem.BusinessTelephoneNumber;
                        string strHome = contactItem.HomeTelephoneNumber;
                        string strMobile = contactItem.MobileTelephoneNumber;
                        preview = preview.Replace(@"FCName", strName);
                        preview = preview.Replace(@"FCCompany", strCompany);
                        preview = preview.Replace(@"FCEmail", strEmail);
                        preview = preview.Replace(@"FCBusiness", strBiz);
                        preview = preview.Replace(@"FCHome", strHome);
                        preview = preview.Replace(@"FCMobile", strMobile);
                        contactItem.UnRead = false;
                    }
                    else if (journalItem != null)
                    {
                        preview = @"{\rtf1\ansi\ansicpg1252\deff0\deflang1033{\fonttbl{\f0\fswiss\fprq2\fcharset0 Arial;}{\f1\fswiss\fcharset0 Arial;}}{\colortbl ;\red128\green128\blue128;}{\*\generator Msftedit 5.41.15.1503;}\viewkind4\uc1\pard\nowidctlpar\tx2160\tx3240\b\f0\fs24 FCSubject\b0\par\fs22 FCEntryType\fs24\par\cf1\b\fs18 Start:\cf0\b0\tab FCStart\par\cf1\b Duration:\cf0\b0\tab FCDuration\par\pard\f1\fs20\par}";
                        string strSubject = journalItem.Subject;
                        string strEntryType = journalItem.Type;
                        DateTime dt = journalItem.Start;
                        // Unset start dates show as None, others as a long date.
                        string strStart = (!dt.Equals(OutlookHelper.NULL_DATE)) ? journalItem.Start.ToLongDateString() : "None";
                        // Duration is taken as minutes; 90 becomes a TimeSpan shown as 01:30:00.
                        TimeSpan ts = new TimeSpan(0, 0, journalItem.Duration, 0, 0);
                        string strDuration = ts.ToString();
                        preview = preview.Replace(@"FCSubject", strSubject);
                        preview = preview.Replace(@"FCEntryType", strEntryType);
                        preview = preview.Replace(@"FCStart", strStart);
                        preview = preview.Replace(@"FCDuration", strDuration);
                        journalItem.UnRead = false;
                    }
                    else if (meetingItem != null)
                    {
                        string strSubject = meetingItem.Subject;
                        string strFrom = "";
                        string strWhen = "";
                        string strLocation = "";
                        string strAttach = "";
                        // Sender, start time and location come from MAPI properties, each
                        // defaulting to empty. Attachment names are joined with trailing spaces
                        // unless the paperclip-suppression property is set, and the props object
                        // is disposed in the finally.
                        MapiProp props = OutlookHelper.GetMapiPropFromOutlookObject(meetingItem);
                        try
                        {
                            Row cols = props.GetProps(new ColumnMap(true, MapiFields.Field_PR_SENDER_NAME, MapiFields.Field_Appointment_StartTime, MapiFields.Field_Appointment_Location, MapiFields.Field_Suppress_Attachment_Paperclip));
                            strFrom = cols.GetField(MapiFields.Field_PR_SENDER_NAME, @"");
                            strWhen = cols.GetField(MapiFields.Field_Appointment_StartTime, @"");
                            strLocation = cols.GetField(MapiFields.Field_Appointment_Location, @"");
                            bool suppressAttachmentPaperClip = cols.GetField(MapiFields.Field_Suppress_Attachment_Paperclip, false);
                            if (meetingItem.Attachments.Count > 0 && !suppressAttachmentPaperClip)
                            {
                                for (int index = 1; index <= meetingItem.Attachments.Count; index++)
                                {
                                    strAttach += meetingItem.Attachments[index].DisplayName + " ";
                                }
                            }
                        }
                        finally
                        {
                            if (props != null) props.Dispose();
                        }

                        // The two templates differ only in their tab stops and the extra
                        // Attachments line.
                        if (strAttach.Length > 0)
                        {
                            preview = @"{\rtf1\ansi\ansicpg1252\deff0\deflang1033{\fonttbl{\f0\fswiss\fprq2\fcharset0 Arial;}{\f1\fswiss\fcharset0 Arial;}}{\colortbl ;\red128\green128\blue128;}{\*\generator Msftedit 5.41.15.1503;}\viewkind4\uc1\pard\nowidctlpar\tx1350\tx2160\tx3240\b\f0\fs24 FCSubject\par\b0\fs22 FCFrom\par\cf1\b\fs18 When:\cf0\b0\tab FCWhen\fs24\par\cf1\b\fs18 Location:\cf0\b0\tab FCLocation\par\cf1\b Attachments:\cf0\b0\tab\i FCAttachments\i0\par\pard\f1\fs20\par}";
                            preview = preview.Replace(@"FCAttachments", strAttach);
                        }
                        else
                        {
                            preview = @"{\rtf1\ansi\ansicpg1252\deff0\deflang1033{\fonttbl{\f0\fswiss\fprq2\fcharset0 Arial;}{\f1\fswiss\fcharset0 Arial;}}{\colortbl ;\red128\green128\blue128;}{\*\generator Msftedit 5.41.15.1503;}\viewkind4\uc1\pard\nowidctlpar\tx990\tx1080\tx2160\tx3240\b\f0\fs24 FCSubject\par\b0\fs22 FCFrom\par\cf1\b\fs18 When:\cf0\b0\tab FCWhen\fs24\par\cf1\b\fs18 Location:\cf0\b0\tab FCLocation\par\pard\f1\fs20\par}";
                        }
                        preview = preview.Replace(@"FCSubject", strSubject);
                        preview = preview.Replace(@"FCFrom", strFrom);
                        preview = preview.Replace(@"FCWhen", strWhen);
                        preview = preview.Replace(@"FCLocation", strLocation);
                        meetingItem.UnRead = false;
                    }
                    else if (mailItem != null)
                    {
                        string strSubject = mailItem.Subject;
                        string strSender = "";
                        string strTo = "";
                        string strCc = "";
                        string strAttach = "";
                        // Same pattern as for meetings, with the To and Cc display strings in
                        // place of time and location.
                        MapiProp props = OutlookHelper.GetMapiPropFromOutlookObject(mailItem);
                        try
                        {
                            Row cols = props.GetProps(new ColumnMap(true, MapiFields.Field_PR_SENDER_NAME, MapiFields.Field_PR_DISPLAY_TO, MapiFields.Field_PR_DISPLAY_CC, MapiFields.Field_Suppress_Attachment_Paperclip));
                            strSender = cols.GetField(MapiFields.Field_PR_SENDER_NAME, @"");
                            strTo = cols.GetField(MapiFields.Field_PR_DISPLAY_TO, @"");
                            strCc = cols.GetField(MapiFields.Field_PR_DISPLAY_CC, @"");
                            bool suppressAttachmentPaperClip = cols.GetField(MapiFields.Field_Suppress_Attachment_Paperclip, false);
                            if (mailItem.Attachments.Count > 0 && !suppressAttachmentPaperClip)
                            {
                                for (int index = 1; index <= mailItem.Attachments.Count; index++)
                                {
                                    strAttach += mailItem.Attachments[index].DisplayName + " ";
                                }
                            }
                        }
                        finally
                        {
                            if (props != null) props.Dispose();
                        }

                        if (strAttach.Length > 0)
                        {
                            preview = @"{\rtf1\ansi\ansicpg1252\deff0\deflang1033{\fonttbl{\f0\fswiss\fprq2\fcharset0 Arial;}{\f1\fswiss\fcharset0 Arial;}}{\colortbl ;\red128\green128\blue128;}{\*\generator Msftedit 5.41.15.1503;}\viewkind4\uc1\pard\nowidctlpar\tx1350\tx2160\tx3240\b\f0\fs24 FCSubject\par\b0\fs22 FCSender\par\cf1\b\fs18 To:\cf0\b0\tab FCTo\fs24\par\cf1\b\fs18 Cc:\cf0\b0\tab FCCc\par\cf1\b Attachments:\cf0\b0\tab\i FCAttachments\i0\par\pard\f1\fs20\par}";
                            preview = preview.Replace(@"FCAttachments", strAttach);
                        }
                        else
                        {
                            preview = @"{\rtf1\ansi\ansicpg1252\deff0\deflang1033{\fonttbl{\f0\fswiss\fprq2\fcharset0 Arial;}{\f1\fswiss\fcharset0 Arial;}}{\colortbl ;\red128\green128\blue128;}{\*\generator Msftedit 5.41.15.1503;}\viewkind4\uc1\pard\nowidctlpar\tx540\tx1350\tx2160\tx3240\b\f0\fs24 FCSubject\par\b0\fs22 FCSender\par\cf1\b\fs18 To:\cf0\b0\tab FCTo\fs24\par\cf1\b\fs18 Cc:\cf0\b0\tab FCCc\par\pard\f1\fs20\par}";
                        }
                        preview = preview.Replace(@"FCSubject", strSubject);
                        preview = preview.Replace(@"FCSender", strSender);
                        preview = preview.Replace(@"FCTo", strTo);
                        preview = preview.Replace(@"FCCc", strCc);
                        mailItem.UnRead = false;
                    }
                    else if (reportItem != null)
                    {
                        preview = @"{\rtf1\ansi\ansicpg1252\deff0\deflang1033{\fonttbl{\f0\fswiss\fprq2\fcharset0 Arial;}{\f1\fswiss\fcharset0 Arial;}}{\colortbl ;\red128\green128\blue128;}{\*\generator Msftedit 5.41.15.1503;}\viewkind4\uc1\pard\nowidctlpar\tx630\tx720\tx3240\b\f0\fs24 FCSubject\b0\par\fs22 FCFrom\fs24\par\cf1\b\fs18 To:\cf0\b0\tab FCTo\par\cf1\b Sent: \cf0\b0\tab FCSent\par\pard\f1\fs20\par}";
                        MapiProp props = OutlookHelper.GetMapiPropFromOutlookObject(reportItem);
                        try
                        {
                            // Only read notices, not-read notices, delivery and non-delivery
                            // reports get a summary; other report classes leave preview empty, so
                            // the header stays cleared.
                            Row cols = props.GetProps(new ColumnMap(true, MapiFields.Field_PR_MESSAGE_CLASS, MapiFields.Field_PR_SENDER_NAME, MapiFields.Field_PR_CLIENT_SUBMIT_TIME, MapiFields.Field_PR_DISPLAY_TO, MapiFields.Field_PR_DELIVERYREPORT_DISPLAY_TO));
                            string messageClass = cols.GetField(MapiFields.Field_PR_MESSAGE_CLASS, @"");
                            if (messageClass == @"REPORT.IPM.Note.IPNNRN" || messageClass == @"REPORT.IPM.Note.IPNRN" ||
                                messageClass == @"REPORT.IPM.Note.DR" || messageClass == @"REPORT.IPM.Note.NDR")
                            {
                                string strSubject = reportItem.Subject;
                                string strSender = cols.GetField(MapiFields.Field_PR_SENDER_NAME, @"");
                                // A missing submit time falls back to the current time. The
                                // weekday uses invariant three-letter names, while date and time
                                // follow the current culture.
                                DateTime utcSent = cols.GetField(MapiFields.Field_PR_CLIENT_SUBMIT_TIME, DateTime.UtcNow);
                                DateTime sent = utcSent.ToLocalTime();
                                string strDate = sent.ToString("ddd", System.Globalization.DateTimeFormatInfo.InvariantInfo) +
                                                 " " + sent.ToShortDateString() + " " + sent.ToShortTimeString();
                                string strTo = "";
                                // EndsWith DR matches both .DR and .NDR, so both report kinds show
                                // the delivery-report recipients, while the two read notices use
                                // the plain display-to.
                                if (messageClass.EndsWith(@"DR"))
                                {
                                    strTo = cols.GetField(MapiFields.Field_PR_DELIVERYREPORT_DISPLAY_TO, @"");
                                }
                                else
                                {
                                    strTo = cols.GetField(MapiFields.Field_PR_DISPLAY_TO, @"");
                                }
                                preview = preview.Replace(@"FCSubject", strSubject);
                                preview = preview.Replace(@"FCFrom", strSender);
                                preview = preview.Replace(@"FCTo", strTo);
                                preview = preview.Replace(@"FCSent", strDate);
                            }
                            else
                            {
                                preview = "";
                            }
                        }
                        finally
                        {
                            if (props != null) props.Dispose();
                        }
                        reportItem.UnRead = false;
                    }
                    else if (taskItem != null)
                    {
                        preview = @"{\rtf1\ansi\ansicpg1252\deff0\deflang1033{\fonttbl{\f0\fswiss\fprq2\fcharset0 Arial;}{\f1\fswiss\fcharset0 Arial;}}{\colortbl ;\red128\green128\blue128;\red0\green0\blue0;}{\*\generator Msftedit 5.41.15.1503;}\viewkind4\uc1\pard\nowidctlpar\tx900\tx3240\b\f0\fs24 FCSubject\b0\par\fs22 FCStatus\fs24\par\cf1\b\fs18 % Comp:\cf0\b0\tab\cf2 FCPercComplete\cf0\par\cf1\b Due:\cf0\b0\tab\cf2 FCDue\cf0\par\cf1\b Started: \cf0\b0\tab\cf2 FCStart\cf0\par\pard\f1\fs20\par}";
                        string strSubject = taskItem.Subject;
                        string strStatus = "";
                        // Each task status maps to a fixed word; an unlisted status shows blank.
                        switch (taskItem.Status)
                        {
                            case OlTaskStatus.olTaskComplete:
                                strStatus = @"Complete";
                                break;
                            case OlTaskStatus.olTaskDeferred:
                                strStatus = @"Deferred";
                                break;
                            case OlTaskStatus.olTaskInProgress:
                                strStatus = @"Progress";
                                break;
                            case OlTaskStatus.olTaskNotStarted:
                                strStatus = @"Not Started";
                                break;
                            case OlTaskStatus.olTaskWaiting:
                                strStatus = @"Waiting";
                                break;
                            default:
                                strStatus = "";
                                break;
                        }
                        // Percent complete and the due and start dates fill the remaining lines,
                        // with None for dates equal to NULL_DATE.
                        string strPerc = taskItem.PercentComplete.ToString();

                        DateTime dt = taskItem.DueDate;
                        string strDue = (!dt.Equals(OutlookHelper.NULL_DATE)) ? taskItem.DueDate.ToLongDateString() : "None";
                        dt = taskItem.StartDate;
                        string strStart = (!dt.Equals(OutlookHelper.NULL_DATE)) ? taskItem.StartDate.ToLongDateString() : "None";
                        preview = preview.Replace(@"FCSubject", strSubject);
                        preview = preview.Replace(@"FCStatus", strStatus);
                        preview = preview.Replace(@"FCPercComplete", strPerc);
                        preview = preview.Replace(@"FCDue", strDue);
                        preview = preview.Replace(@"FCStart", strStart);
                        taskItem.UnRead = false;
                    }
                    else
                    {
                        preview = "";
                        _ClearPreviewHeader();
                    }
                }
                // An empty result leaves the header cleared. Otherwise the header is sized to its
                // content: the y position of the character just past the end, plus 5 pixels.
                if (preview.Length > 0)
                {
                    PreviewHeader.Rtf = preview;
                    this.PreviewHeader.Height = PreviewHeader.GetPositionFromCharIndex(PreviewHeader.Text.Length).Y + 5;
                }
            }
            catch
            {
                _ClearPreviewHeader();
            }
        }

        /// <summary>
        /// True when the list selection holds at least one item; both COM references are released
        /// before returning.
        /// </summary>
        public bool ItemsAreSelected()
        {
            bool bSelected = false;
            object o = FolderItemList.Selection;
            if (o != null)
            {
                Microsoft.Office.Interop.Outlook.Selection selection = (Microsoft.Office.Interop.Outlook.Selection)o;
                if (selection != null)
                {
                    if (selection.Count >= 1)
                        bSelected = true;
                    ObjInfo.CleanlyReleaseComObject(selection);
                }
                ObjInfo.CleanlyReleaseComObject(o);
            }

            return bSelected;
        }

        /// <summary>
        /// Returns the list's selection object as is; releasing it is left to the caller.
        /// </summary>
        public object Selection()
        {
            return FolderItemList.Selection;
        }

        /// <summary>
        /// The entry ID is recorded before the event is raised, so IsCurrentlySelected and
        /// PrintItem already see the new selection when handlers run.
        /// </summary>
        private void NotifySelectionChanged(object selectedobject)
        {
            this.m_currentEntryID = OutlookHelper.GetOutlookObjectEntryID(selectedobject);
            if (this.SelectionChangedEvent != null)
                this.SelectionChangedEvent(selectedobject);
        }

        #region Preview (Support)
        /// <summary>
        /// Empties both body and header; runs before every repaint, folder switch and delete.
        /// </summary>
        private void _ClearPreview()
        {
            ItemPreview.BodyRTF = "";
            _ClearPreviewHeader();
        }

        /// <summary>
        /// Paints header and body for one item, clearing both first. Non-mail items get the header;
        /// report items also get a plain-text body built from MAPI report properties, and
        /// everything else is handed to the preview as an object. Mail in an Infinotes folder is
        /// shown as ink through a renderer; other mail shows the body, then the header. Any
        /// exception replaces the body with the error message.
        /// </summary>
        private void _PaintPreview(object itemObj)
        {
            try
            {
                _ClearPreview();
				
                MailItem mailItem = itemObj as MailItem;
                if (mailItem == null)
                {
                    this._PopulatePreviewHeader(itemObj);
                    ReportItem reportItem = itemObj as ReportItem;
                    if (reportItem != null)
                    {
                        using (MapiProp mProp = OutlookHelper.GetMapiPropFromOutlookObject(reportItem))
                        {
                            Row mailRow = mProp.GetProps(new ColumnMap(true, MapiFields.Field_PR_MESSAGE_CLASS,
                                    MapiFields.Field_PR_ORIGINAL_SUBJECT,
                                    MapiFields.Field_PR_ORIGINAL_DISPLAY_TO,
                                    MapiFields.Field_PR_ORIGINAL_SUBMIT_TIME,
                                    MapiFields.Field_PR_REPORT_TIME,
                                    MapiFields.Field_PR_DELIVER_TIME,
                                    MapiFields.Field_PR_ORIGINAL_DELIVERY_TIME,
                                    MapiFields.Field_PR_DISPLAY_TO));

                            String szMsgClass = mailRow.GetField(MapiFields.Field_PR_MESSAGE_CLASS, @"");
                            // Read notice: the report time falls back to the delivery time, which
                            // itself falls back to the current time.
                            if (szMsgClass == @"REPORT.IPM.Note.IPNRN")
                            {
                                DateTime utcSubmit = mailRow.GetField(MapiFields.Field_PR_ORIGINAL_SUBMIT_TIME, DateTime.UtcNow);
                                string strOriginalSubmit = DateTimeToString(utcSubmit.ToLocalTime());
                                string strSubject = mailRow.GetField(MapiFields.Field_PR_ORIGINAL_SUBJECT, @"");
                                string strDisplayTo = mailRow.GetField(MapiFields.Field_PR_ORIGINAL_DISPLAY_TO, @"");
                                DateTime utcDeliver = mailRow.GetField(MapiFields.Field_PR_DELIVER_TIME, DateTime.UtcNow);
                                DateTime utcReport = mailRow.GetField(MapiFields.Field_PR_REPORT_TIME, utcDeliver);
                                string strReport = DateTimeToString(utcReport.ToLocalTime());
                                if (strDisplayTo == null) strDisplayTo = "";
                                ItemPreview.BodyRTF = "Your message\n\n\tTo:\t" + strDisplayTo +
                                    "\n\tSubject:\t" + strSubject +
                                    "\n\tSent:\t" + strOriginalSubmit +
                                    "\n\nwas read on " + strReport + ".\n";
                            }
                            else if (szMsgClass == @"REPORT.IPM.Note.IPNNRN")
                            {
                                DateTime utcSubmit = mailRow.GetField(MapiFields.Field_PR_ORIGINAL_SUBMIT_TIME, DateTime.UtcNow);
                                string strOriginalSubmit = DateTimeToString(utcSubmit.ToLocalTime());
                                string strSubject = mailRow.GetField(MapiFields.Field_PR_ORIGINAL_SUBJECT, @"");
                                string strDisplayTo = mailRow.GetField(MapiFields.Field_PR_ORIGINAL_DISPLAY_TO, @"");
                                DateTime utcDeliver = mailRow.GetField(MapiFields.Field_PR_DELIVER_TIME, DateTime.UtcNow);
                                DateTime utcReport = mailRow.GetField(MapiFields.Field_PR_ORIGINAL_DELIVERY_TIME, utcDeliver);
                                string strReport = DateTimeToString(utcReport.ToLocalTime());
                                if (strDisplayTo == null) strDisplayTo = "";
                                ItemPreview.BodyRTF = "Your message\n\n\tTo:\t" + strDisplayTo +
                                    "\n\tSubject:\t" + strSubject +
                                    "\n\tSent:\t" + strOriginalSubmit +
                                    "\n\nwas deleted without being read on " + strReport + ".\n";
                            }
                            else if (szMsgClass == @"REPORT.IPM.Note.DR")
                            {
                                DateTime utcSubmit = mailRow.GetField(MapiFields.Field_PR_ORIGINAL_SUBMIT_TIME, DateTime.UtcNow);
                                string strOriginalSubmit = DateTimeToString(utcSubmit.ToLocalTime());
                                string strSubject = mailRow.GetField(MapiFields.Field_PR_ORIGINAL_SUBJECT, @"");
                                string strOriginalTo = mailRow.GetField(MapiFields.Field_PR_ORIGINAL_DISPLAY_TO, @"");
                                DateTime utcDeliver = mailRow.GetField(MapiFields.Field_PR_DELIVER_TIME, DateTime.UtcNow);
                                string strDelivered = DateTimeToString(utcDeliver.ToLocalTime());
                                string strDeliverTo = mailRow.GetField(MapiFields.Field_PR_DISPLAY_TO, @"");
                                if (strDeliverTo == null) strDeliverTo = "";
                                if (strOriginalTo == null) strOriginalTo = "";
                                ItemPreview.BodyRTF = "Your message\n\n\tTo:\t" + strOriginalTo +
                                    "\n\tSubject:\t" + strSubject +
                                    "\n\tSent:\t" + strOriginalSubmit +
                                    "\n\nwas delivered to the following recipient(s):\n\n\t" + strDeliverTo + " on " + strDelivered + "\n";
                            }
                            else if (szMsgClass == @"REPORT.IPM.Note.NDR")
                            {
                                DateTime utcSubmit = mailRow.GetField(MapiFields.Field_PR_ORIGINAL_SUBMIT_TIME, DateTime.UtcNow);
                                string strOriginalSubmit = DateTimeToString(utcSubmit.ToLocalTime());
                                string strSubject = mailRow.GetField(MapiFields.Field_PR_ORIGINAL_SUBJECT, @"");
                                string strTo = mailRow.GetField(MapiFields.Field_PR_DISPLAY_TO, @"");
                                if (strTo == null) strTo = "";
                                ItemPreview.BodyRTF = "Your message did not reach some or all of the intended recipients.\n\n\tSubject:\t" + strSubject +
                                    "\n\tSent:\t" + strOriginalSubmit +
                                    "\n\nThe following recipient(s) could not be reached:\n\n\t'" + strTo + "' on " + strOriginalSubmit +
                                    "\n\nThere was an SMTP communication problem with the recipient's e-mail server.  Check the e-mail address or contact your system administrator.\n";

                            }
                            else
                            {
                                ItemPreview.BodyRTF = "Unknown report type: " + szMsgClass + "\n";
                            }
                        }
                    }
                    else
                    {
                        ItemPreview.BodyObject = itemObj;
                    }
                }
                else if (OutlookHelper.IsInfinotesFolder(this.m_pCurrentFolder.EntryID))
                {
                    // The placeholder shows until the renderer draws. fInfinoteEntryID is set here
                    // and is the note PrintInfinote later prints; no header is filled for notes.
                    ItemPreview.BodyRTF = @"Loading Infinote Preview...";
                    NordeRixNoteControl note = new NordeRixNoteControl();
                    this.fInfinoteEntryID = OutlookHelper.GetOutlookObjectEntryID(itemObj);
                    note.EntryID = this.fInfinoteEntryID;
                    Renderer m_renderer = new Renderer(note.ScribbleContainer.Document);
                    ItemPreview.InfinoteRenderer = m_renderer;
                }
                else
                {
                    ItemPreview.BodyRTF = @"Loading Preview...";
                    ItemPreview.BodyObject = itemObj;
                    this._PopulatePreviewHeader(itemObj);
                }
            }
            catch (System.Exception exc)
            {
                ItemPreview.BodyRTF = @"Unable to display preview for this item. Details: " + exc.Message;
            }
        }

        /// <summary>
        /// Compares entry IDs as strings, so a newly fetched COM object for the same item counts as
        /// already selected.
        /// </summary>
        private bool IsCurrentlySelected(object newSelection)
        {
            string strMessageID = OutlookHelper.GetOutlookObjectEntryID(newSelection);
            if (strMessageID.Equals(m_currentEntryID))
                return true;
            return false;
        }

        /// <summary>
        /// Runs on each PreviewTimer tick and skips while constructing, while hidden, or once
        /// Cleanup has nulled the list. Of a multiple selection only the last item, at index Count,
        /// is previewed and reported.
        /// </summary>
        private void _OnPossibleSelectionChange()
        {
            if ((m_bInitializing) || (!Visible) || (FolderItemList == null))
                return;

            object newSelection = null;
            object o = FolderItemList.Selection;
            if (o != null)
            {
                Microsoft.Office.Interop.Outlook.Selection selection = (Microsoft.Office.Interop.Outlook.Selection)o;
                if (selection != null && selection.Count >= 1)
                {
                    m_nCurSelectionCount = selection.Count;
                    newSelection = selection[m_nCurSelectionCount];
                }
                else
                {
                    m_nCurSelectionCount = 0;
                    newSelection = null;
                }
                ObjInfo.CleanlyReleaseComObject(selection);
            }
            else
            {
                m_nCurSelectionCount = 0;
                newSelection = null;
            }
            ObjInfo.CleanlyReleaseComObject(o);

            // Empty selection: the pane is cleared and null is reported.
            if (newSelection == null)
            {
                m_nCurSelectionCount = 0;
                _ClearPreview();
                NotifySelectionChanged(null);   // tell subscribers selection was cleared
                return;
            }
            else if (IsCurrentlySelected(newSelection) && !m_forceRefresh)
            {
                ObjInfo.CleanlyReleaseComObject(newSelection);
                return; // nothing to do
            }
            else
            {
                m_forceRefresh = false;
                NotifySelectionChanged(newSelection);
                // With the preview hidden, the change is still reported and m_currentEntryID
                // updated, but nothing is painted.
                if (m_nPercentPreview <= 0)
                {
                    ObjInfo.CleanlyReleaseComObject(newSelection);
                    return;                                             // leave early, tell caller selection changed
                }
                _PaintPreview(newSelection);
            }
            ObjInfo.CleanlyReleaseComObject(newSelection);
        }

        /// <summary>
        /// Runs on the control's thread because PreviewTimer's SynchronizingObject is this control.
        /// </summary>
        private void PreviewTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this._OnPossibleSelectionChange();
        }
        #endregion

        /// <summary>
        /// Keeps the split proportional on resize: a width of 1000 at 50 percent gives the list
        /// 500.
        /// </summary>
        private void ListAndPreview_SizeChanged(object sender, System.EventArgs e)
        {
            FolderItemList.Width = this.Width * (100 - m_nPercentPreview) / 100;
        }

        /// <summary>
        /// On WM_DESTROY, Cleanup runs before the base handler. Notification and dialog-code
        /// messages schedule a selection check once construction is done.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            if (m.Msg == Win32.WM_DESTROY)
                Cleanup();
            if (m.Msg == WM_NOTIFY || m.Msg == WM_PARENTNOTIFY || m.Msg == WM_GETDLGCODE)
            {
                if (!m_bInitializing)
                {
                    PreviewTimer.Enabled = true;
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Tears down in a fixed order: settings are saved while the list can still give its view
        /// XML, window procedures are restored before the list is disposed, then the events, hook
        /// and timer are detached. Each step has its own try, so a failing step does not stop the
        /// later ones.
        /// </summary>
        private void Cleanup()
        {
            SaveSettings();
            DisableWin32Callbacks(); // must be called before FolderItemList disposal
            try
            {
                Connect.InfinoteSaved -= new Connect.InfinoteSavedDelegate(this.InfinoteSaved);
            }
            catch { }

            try
            {
                FolderItemList.Dispose();
                FolderItemList = null;
            }
            catch { }
            try
            {
                ItemPreview.Clear();
                ItemPreview = null;
            }
            catch { }
            try
            {
                m_userActivityHook.OnMouseActivity -= new System.Windows.Forms.MouseEventHandler(this.m_userActivityHook_OnMouseActivity);
                m_userActivityHook.Stop();
                m_userActivityHook = null;
            }
            catch { }

            try
            {
                PreviewTimer.Enabled = false;
                PreviewTimer.Elapsed -= new System.Timers.ElapsedEventHandler(PreviewTimer_Elapsed);
                PreviewTimer.Dispose();
                PreviewTimer = null;
            }
            catch { }

            try
            {
                NordeRixSuiteAddIn.HelperClasses.HomePageHelper.AxViewCtlDragSelectionRequested -= new NordeRixSuiteAddIn.HelperClasses.HomePageHelper.EmptyDelegate(HomePageHelper_AxViewCtlDragSelectionRequested);
            }
            catch { }
            ObjInfo.CleanlyReleaseComObject(m_pCurrentFolder);
        }

        /// <summary>
        /// Cleanup nulls ItemPreview after clearing it, so the dispose below runs only if that
        /// clearing threw.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Cleanup();

                if (ItemPreview != null)
                {
                    ItemPreview.Dispose();
                    ItemPreview = null;
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Print

        /// <summary>
        /// Prints the note whose entry ID _PaintPreview last stored. Subject and ink blob are read
        /// through MAPI: an empty blob gives a blank document, otherwise the blob is copied into a
        /// TempBlob if needed and detached to a file that the ink document loads. The dialog offers
        /// pages 1 to the page count, and paging state is reset only when it returns OK.
        /// </summary>
        public void PrintInfinote()
        {
            string infinoteTitle = "";
            using (Garviria.Mapi.Message mMessage = (Garviria.Mapi.Message)ObjInfo.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(this.fInfinoteEntryID), Garviria.Mapi.AccessFlags.BestAccess))
            {
                Row propsRow = mMessage.GetProps(new ColumnMap(true, MapiFields.Field_QuadeLin_Infinote, MapiFields.Field_PR_SUBJECT));
                {
                    infinoteTitle = propsRow.GetField(MapiFields.Field_PR_SUBJECT, "");
                    // A missing property defaults to a new empty TempBlob, which the length test
                    // then treats as a blank note.
                    Blob outBlob = (Blob)propsRow.GetField(MapiFields.Field_QuadeLin_Infinote, (object)new TempBlob());
                    if (outBlob.Length == 0L)
                        this.fScribbleDocument = new Garviria.OnCourse.Ink.Document();
                    else
                    {
                        TempBlob tempBlob = outBlob as TempBlob;
                        if (tempBlob == null)
                        {
                            tempBlob = new TempBlob();
                            outBlob.CopyTo(tempBlob);
                        }
                        fFileName = tempBlob.Detach();
                        this.fScribbleDocument = new Garviria.OnCourse.Ink.Document();
                        this.fScribbleDocument.Load(fFileName);
                    }
                }
            }//end of using statement
            {
                PrintDocument printDocument1 = new PrintDocument();
                printDocument1.PrintPage += new PrintPageEventHandler(this.PrintPage);
                // Background analysis is awaited before the page count is used to set the range.
                this.fScribbleDocument.WaitForBackgroundAnalysis();

                printDocument1.DocumentName = infinoteTitle;
                printDocument1.PrinterSettings.FromPage = 1;
                printDocument1.PrinterSettings.ToPage = this.fScribbleDocument.Pages.Count;
                printDocument1.PrinterSettings.MaximumPage = this.fScribbleDocument.Pages.Count;
                {
                    System.Windows.Forms.PrintDialog printDialog1 = new PrintDialog();
                    printDialog1.AllowSelection = false;
                    printDialog1.AllowSomePages = true;
                    printDialog1.ShowNetwork = true;
                    printDialog1.Document = printDocument1;
                    // Margins become the graphics origin; PrintPage removes that offset and
                    // applies it again in its own units.
                    printDocument1.OriginAtMargins = true;
                    if (printDialog1.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                    {
                        this.fPrintPhysicalRectangles.Clear();
                        // FromPage is 1-based and the page index 0-based, so printing pages 2 to 4
                        // starts at index 1.
                        this.fCurrentPageNumber = printDialog1.PrinterSettings.FromPage - 1;
                        this.fPrintRectangle = 0;
                        this.fFirstPage = true;
                        try
                        {
                            printDocument1.Print();
                        }
                        catch (System.Exception ex)
                        {
                            MessageBox.Show(this, ex.Message, "Error Printing Infinote", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Event handler for each sheet: passes no header and the first-page flag, then clears the
        /// flag so later sheets continue from the stored position.
        /// </summary>
        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            this.PrintPage(e, 0, this.fFirstPage);
            this.fFirstPage = false;
        }

        /// <summary>
        /// True before the first PrintPage call of a job; PrintInfinote sets it and the handler
        /// clears it.
        /// </summary>
        private bool fFirstPage = true;

        /// <summary>
        /// Converts the dialog's 1-based range to 0-based indexes clamped to the document. Example:
        /// a 5-page note printed as pages 2 to 9 gives from 1 and to 4.
        /// </summary>
        public void PrintPage(PrintPageEventArgs e, int header, bool first)
        {
            this.PrintPage(e, header, first, Math.Max(0, e.PageSettings.PrinterSettings.FromPage - 1), Math.Min(this.fScribbleDocument.Pages.Count - 1, e.PageSettings.PrinterSettings.ToPage - 1));
        }

        /// <summary>
        /// One array per page index, holding the slices the renderer split that page into; each
        /// slice prints as one sheet.
        /// </summary>
        private ArrayList fPrintPhysicalRectangles = new ArrayList();
        /// <summary>
        /// Page index and slice index that the next PrintPage call prints.
        /// </summary>
        private int fCurrentPageNumber;
        private int fPrintRectangle;

        /// <summary>
        /// Prints one sheet per call and sets HasMorePages until every slice of the pages up to to
        /// is done. header, in the same units as MarginBounds, shortens the first page's layout and
        /// pushes its first slice down.
        /// </summary>
        public void PrintPage(PrintPageEventArgs e, int header, bool first, int from, int to)
        {
            if (first)
            {
                this.fCurrentPageNumber = from;
                this.fPrintRectangle = 0;
            }
            Renderer renderer = new Renderer(this.fScribbleDocument);
            if (this.fScribbleDocument.Pages.Count > 0)
                renderer.RenderStationeryTitle = this.fScribbleDocument.Pages[0].IBinder != null;
            else
                renderer.RenderStationeryTitle = true;
            // MarginBounds is in hundredths of an inch; multiplying by 2540 / 100 moves it into
            // the units that the DpiX / 2540 scale below maps back to pixels. Example: a margin
            // width of 650 becomes 16510.
            Rectangle bounds = new Rectangle(0, 0, e.MarginBounds.Width * 2540 / 100, e.MarginBounds.Height * 2540 / 100);
            // On the job's first sheet, every page from index 0 up to to is sliced, so list
            // positions match page numbers; the first page loses the header height.
            if (this.fCurrentPageNumber == from && this.fPrintRectangle == 0)
            {
                this.fPrintPhysicalRectangles.Clear();
                for (int index = 0; index < Math.Min(to + 1, this.fScribbleDocument.Pages.Count); ++index)
                {
                    Rectangle adjustedSize = this.GetAdjustedSize(this.fScribbleDocument.Pages[index], bounds);
                    Size size = adjustedSize.Size;
                    if (index == 0 && header > 0)
                        size.Height -= header * 2540 / 100;
                    this.fScribbleDocument.WaitForBackgroundAnalysis();
                    this.fPrintPhysicalRectangles.Add(renderer.GetPhysicalPages(index, size, adjustedSize.Size));
                }
            }
            // Picks the current slice and scales it to fill the adjusted page width: scale is the
            // adjusted width divided by the slice width.
            Rectangle[] physicalRectangle = (Rectangle[])this.fPrintPhysicalRectangles[this.fCurrentPageNumber];
            Rectangle rectangle = physicalRectangle[this.fPrintRectangle];
            Rectangle pageBounds = this.GetAdjustedSize(this.fScribbleDocument.Pages[this.fCurrentPageNumber], bounds);
            System.Drawing.Drawing2D.GraphicsState gstate = e.Graphics.Save();
            float scale = (float)pageBounds.Width / rectangle.Width;
            // The existing offset is removed, then applied again after switching to pixels and
            // scaling, converted by 25.4 and combined with the adjusted origin; dividing by scale
            // offsets the scale that the prepended translation passes through.
            SizeF sizeF = new SizeF(e.Graphics.Transform.OffsetX, e.Graphics.Transform.OffsetY);
            e.Graphics.TranslateTransform(-sizeF.Width, -sizeF.Height);
            if (header > 0 && this.fCurrentPageNumber == 0 && this.fPrintRectangle == 0)
                sizeF.Height += header;
            e.Graphics.PageUnit = GraphicsUnit.Pixel;
            e.Graphics.ScaleTransform(e.Graphics.DpiX / 2540f * scale, e.Graphics.DpiY / 2540f * scale);
            e.Graphics.TranslateTransform((sizeF.Width * 25.4f + pageBounds.X) / scale, (sizeF.Height * 25.4f + pageBounds.Y) / scale, System.Drawing.Drawing2D.MatrixOrder.Prepend);
            // Shifts up by the slice's top so the slice starts at the top of the sheet.
            e.Graphics.TranslateTransform(0f, -rectangle.Top);
            renderer.Draw(e.Graphics, this.fCurrentPageNumber, rectangle, this.fScribbleDocument.Pages[this.fCurrentPageNumber].Size);
            e.Graphics.Restore(gstate);
            // Moves to the next slice; past the last one, moves to the first slice of the next
            // page.
            if ((this.fPrintRectangle = this.fPrintRectangle + 1) >= physicalRectangle.Length)
            {
                this.fPrintRectangle = 0;
                ++this.fCurrentPageNumber;
            }
            // Stops once every page in fPrintPhysicalRectangles has been printed.
            e.HasMorePages = this.fCurrentPageNumber < this.fPrintPhysicalRectangles.Count;
        }

        /// <summary>
        /// Returns the layout area for page. It changes only when the bounds equal one of two fixed
        /// sizes, the same dimensions swapped, and the page is wider than them: pages with IBinder
        /// use its size at offset -1905, others are capped at width 20320 and centred. Example:
        /// bounds width 16510 and page width 25000 give width 20320 and x = (16510 - 20320) / 2 =
        /// -1905.
        /// </summary>
        private Rectangle GetAdjustedSize(Garviria.OnCourse.Ink.Page page, Rectangle originalSize)
        {
            if (originalSize != new Rectangle(0, 0, 16510, 22860) && originalSize != new Rectangle(0, 0, 22860, 16510) || page.Width <= originalSize.Width)
                return originalSize;
            if (page.IBinder != null)
                return new Rectangle(-1905, -1905, page.IBinder.Width, page.IBinder.Height);
            int width = Math.Min(page.Width, 20320);
            int x = (originalSize.Width - width) / 2;
            return new Rectangle(x, originalSize.Y, width, originalSize.Height);
        }
        #endregion

        #region Generated Code

		/// <summary>
		/// Designer layout: the list docks left, the splitter next to it, and the panel fills the
		/// rest with the header on top and the preview below. The panel is added first, so it is
		/// docked last and takes the leftover space. PreviewTimer is one-shot at 500 ms and
		/// synchronised to this control, so its Elapsed handler runs on the UI thread.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ListAndPreview));
			this.FolderItemList = new NordeRixSuiteForms.AxViewCtl.AxViewCtlHost();
			this.PreviewSplitter = new System.Windows.Forms.Splitter();
			this.PreviewPanel = new System.Windows.Forms.Panel();
			this.ItemPreview = new NordeRixSuiteForms.Preview();
			this.PreviewHeader = new System.Windows.Forms.RichTextBox();
			this.PreviewTimer = new System.Timers.Timer();
			((System.ComponentModel.ISupportInitialize)(this.FolderItemList)).BeginInit();
			this.PreviewPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.PreviewTimer)).BeginInit();
			this.SuspendLayout();
			// 
			// FolderItemList
			// 
			this.FolderItemList.Dock = System.Windows.Forms.DockStyle.Left;
			this.FolderItemList.Enabled = true;
			this.FolderItemList.Location = new System.Drawing.Point(0, 0);
			this.FolderItemList.Name = "FolderItemList";
			this.FolderItemList.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("FolderItemList.OcxState")));
			this.FolderItemList.Size = new System.Drawing.Size(480, 520);
			this.FolderItemList.TabIndex = 0;
			// 
			// PreviewSplitter
			// 
			this.PreviewSplitter.BackColor = System.Drawing.SystemColors.InactiveCaption;
			this.PreviewSplitter.Location = new System.Drawing.Point(480, 0);
			this.PreviewSplitter.MinExtra = 0;
			this.PreviewSplitter.MinSize = 0;
			this.PreviewSplitter.Name = "PreviewSplitter";
			this.PreviewSplitter.Size = new System.Drawing.Size(3, 520);
			this.PreviewSplitter.TabIndex = 1;
			this.PreviewSplitter.TabStop = false;
			this.PreviewSplitter.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.PreviewSplitter_SplitterMoved);
			// 
			// PreviewPanel
			// 
			this.PreviewPanel.Controls.Add(this.ItemPreview);
			this.PreviewPanel.Controls.Add(this.PreviewHeader);
			this.PreviewPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PreviewPanel.Location = new System.Drawing.Point(483, 0);
			this.PreviewPanel.Name = "PreviewPanel";
			this.PreviewPanel.Size = new System.Drawing.Size(453, 520);
			this.PreviewPanel.TabIndex = 2;
			// 
			// ItemPreview
			// 
			this.ItemPreview.BackColor = System.Drawing.SystemColors.Window;
			this.ItemPreview.BodyObject = null;
			this.ItemPreview.BodyRTF = "";
			this.ItemPreview.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ItemPreview.InfinoteRenderer = null;
			this.ItemPreview.Location = new System.Drawing.Point(0, 96);
			this.ItemPreview.Name = "ItemPreview";
			this.ItemPreview.Size = new System.Drawing.Size(453, 424);
			this.ItemPreview.TabIndex = 4;
			// 
			// PreviewHeader
			// 
			this.PreviewHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.PreviewHeader.Font = new System.Drawing.Font("Arial", 8.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.PreviewHeader.Location = new System.Drawing.Point(0, 0);
			this.PreviewHeader.Name = "PreviewHeader";
			this.PreviewHeader.ReadOnly = true;
			this.PreviewHeader.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
			this.PreviewHeader.Size = new System.Drawing.Size(453, 96);
			this.PreviewHeader.TabIndex = 3;
			this.PreviewHeader.TabStop = false;
			this.PreviewHeader.Text = "";
			this.PreviewHeader.WordWrap = false;
			// 
			// PreviewTimer
			// 
			this.PreviewTimer.AutoReset = false;
			this.PreviewTimer.Interval = 500;
			this.PreviewTimer.SynchronizingObject = this;
			this.PreviewTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.PreviewTimer_Elapsed);
			// 
			// ListAndPreview
			// 
			this.Controls.Add(this.PreviewPanel);
			this.Controls.Add(this.PreviewSplitter);
			this.Controls.Add(this.FolderItemList);
			this.Name = "ListAndPreview";
			this.Size = new System.Drawing.Size(936, 520);
			this.SizeChanged += new System.EventHandler(this.ListAndPreview_SizeChanged);
			((System.ComponentModel.ISupportInitialize)(this.FolderItemList)).EndInit();
			this.PreviewPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.PreviewTimer)).EndInit();
			this.ResumeLayout(false);

		}
        #endregion
    }
}
