/*
 * Keeps one rich-text note per day in the default Journal folder. The note is loaded into a
 * RichTextBox whenever the date changes, and it is written back as RTF on every text change. The
 * date is two-way bound to the toolbar. Once a home page id is set, the date also follows that
 * home page's date-change notifications. Each save raises a shared saved event tagged with this
 * instance's Guid, so other instances showing the same day reload while the instance that saved
 * ignores its own event. Load sets a guard flag so that filling the text box is not saved back.
 */
namespace NordeRixSuiteWPF
{
    using NordeRixSuiteAddIn;
    using NordeRixSuiteAddIn.HelperClasses;
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Markup;

    public class DailyNotes : UserControl, IComponentConnector
    {
        /// <summary>
        /// Defaults to today. Every change, whether it comes from the toolbar binding, the home
        /// page or code, runs OnDateChanged and so reloads the note.
        /// </summary>
        public static readonly DependencyProperty DateProperty = DependencyProperty.Register("Date", typeof(DateTime), typeof(NordeRixSuiteWPF.DailyNotes), new UIPropertyMetadata(DateTime.Today, new PropertyChangedCallback(NordeRixSuiteWPF.DailyNotes.OnDateChanged)));
        /// <summary>
        /// Created lazily, closed and nulled on Unloaded, and built again by
        /// InitializeFolderHelperIfNecessary on the next Loaded.
        /// </summary>
        private OutlookFolderHelper m_folderHelper;
        /// <summary>
        /// Stays empty unless SetHomePageId is called, in which case the control follows only its
        /// own toolbar date.
        /// </summary>
        private Guid m_homePageId = Guid.Empty;
        /// <summary>
        /// True between Loaded and Unloaded. Load returns without doing anything while it is false,
        /// so date changes made before the control is shown read nothing.
        /// </summary>
        private bool m_isLoaded;
        /// <summary>
        /// Set while Load fills the text box, so that fNotes_TextChanged does not save the text
        /// being loaded or cleared.
        /// </summary>
        private bool m_loadingNote;
        /// <summary>
        /// Entry id of the journal item for the current date. It is empty when none exists, which
        /// makes Save fail to open it and create a new item.
        /// </summary>
        private string m_currentEntryID = "";
        /// <summary>
        /// Sent with each save so Connect_DailyNoteSaved can tell this instance's own saves from
        /// those of other instances.
        /// </summary>
        private Guid m_myInstanceGuid = Guid.NewGuid();
        internal DailyNotesToolBar fToolbar;
        internal RichTextBox fNotes;
        private bool _contentLoaded;

        public DailyNotes()
        {
            this.InitializeComponent();
            this.InitializeFolderHelperIfNecessary();
            base.Loaded += new RoutedEventHandler(this.DailyNotes_Loaded);
            base.Unloaded += new RoutedEventHandler(this.DailyNotes_Unloaded);
            // The binding needs fToolbar, which exists only after InitializeComponent has
            // connected the XAML elements. Because it is two-way, picking a date in the toolbar
            // reloads the note, and setting Date in code moves the toolbar.
            Binding binding = new Binding();
            binding.Source = this.fToolbar;
            binding.Path = new PropertyPath("Date", new object[0]);
            binding.Mode = BindingMode.TwoWay;
            base.SetBinding(DateProperty, binding);
        }

        private void Connect_DailyNoteSaved(Guid guid, DateTime date)
        {
            // Reloads only when another instance (a different Guid) saved a note for the day shown
            // here. Two open views of the same date therefore stay in step, while this instance's
            // own save does not reset the text being typed.
            if (!(guid.Equals(this.m_myInstanceGuid) || !date.Date.Equals(this.Date)))
            {
                this.Load();
            }
        }

        private void DailyNotes_Loaded(object sender, RoutedEventArgs e)
        {
            this.InitializeFolderHelperIfNecessary();
            // Subscriptions are made only when the control was not already loaded, so a repeated
            // Loaded without an Unloaded does not attach handlers twice.
            if (!this.m_isLoaded)
            {
                Connect.DailyNoteSaved += new Connect.DailyNoteSavedDelegate(this.Connect_DailyNoteSaved);
                if (!this.m_homePageId.Equals(Guid.Empty))
                {
                    HomePageHelper.HomePageDateChange += new HomePageHelper.HomePageDateChangeDelegate(this.HomePageHelper_HomePageDateChange);
                    // Setting Date here runs OnDateChanged, but m_isLoaded is still false, so that
                    // Load returns at once and the explicit Load below is the one that reads the
                    // note.
                    this.Date = HomePageHelper.CurrentDateOnHomePage(this.m_homePageId);
                }
            }
            this.m_isLoaded = true;
            // Runs on every Loaded, which picks up changes made while the control was hidden.
            this.Load();
        }

        private void DailyNotes_Unloaded(object sender, RoutedEventArgs e)
        {
            this.m_isLoaded = false;
            // Each detach sits in its own try so that one failure does not stop the rest. Removing
            // a handler that was never added leaves the event unchanged.
            try
            {
                HomePageHelper.HomePageDateChange -= new HomePageHelper.HomePageDateChangeDelegate(this.HomePageHelper_HomePageDateChange);
            }
            catch {
            }
            try
            {
                Connect.DailyNoteSaved -= new Connect.DailyNoteSavedDelegate(this.Connect_DailyNoteSaved);
            }
            catch {
            }
            try
            {
                // The next Loaded builds a new helper through InitializeFolderHelperIfNecessary.
                this.m_folderHelper.Close();
                this.m_folderHelper = null;
            }
            catch {
            }
        }

        /// <summary>
        /// Every edit is written straight to the journal item; there is no separate save step.
        /// </summary>
        private void fNotes_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!this.m_loadingNote)
            {
                this.Save();
            }
        }

        internal void Load()
        {
            // Does nothing without a date, before the XAML has supplied fNotes, or while the
            // control is not loaded.
            if (!(this.Date == DateTime.MinValue || this.fNotes == null || !this.m_isLoaded))
            {
                this.m_loadingNote = true;
                try
                {
                    Garviria.Data.SqlQueryWithParameters parms;
                    string index;
                    // QueryHelper supplies the query and the index used to find this date's
                    // daily-note rows in the journal folder.
                    QueryHelper.GetDailyNotesQueries(this.Date, out parms, out index);
                    Garviria.Data.RowCollection items = this.m_folderHelper.GetItems(parms, index);
                    if (items.Count > 0)
                    {
                        // Only the first row is used. Its entry id becomes the current note if the
                        // checks below pass.
                        string globalStringEntryID = OutlookHelper.GetGlobalStringEntryID(items[0]);
                        Microsoft.Office.Interop.Outlook.JournalItem item = null;
                        bool itemOpened = false;
                        // The item is opened only to prove that the entry id resolves. It is
                        // released straight away, and itemOpened records whether the open succeeded.
                        try
                        {
                            item = (Microsoft.Office.Interop.Outlook.JournalItem)this.m_folderHelper.GetItemByID(globalStringEntryID);
                            itemOpened = true;
                        }
                        catch
                        {
                        }
                        finally
                        {
                            Connect.CleanlyReleaseComObject(item);
                        }
                        // Loads the note when the item opened and there is exactly one row, or
                        // when the date is before the fixed cutoff, where the first row is used
                        // even if duplicates exist. For example, two rows for a later date show
                        // the conflict text instead.
                        if (itemOpened && ((items.Count < 2) || (this.Date < new DateTime(2004, 8, 5))))
                        {
                            this.m_currentEntryID = globalStringEntryID;
                            this.fNotes.IsReadOnly = false;
                            string rtfBody = OutlookHelper.GetRTFBody(globalStringEntryID);
                            // The RTF string is converted to bytes as ASCII and loaded into a
                            // range spanning the whole document, which replaces the previous day's
                            // content.
                            using (MemoryStream stream = new MemoryStream(Encoding.ASCII.GetBytes(rtfBody)))
                            {
                                new TextRange(this.fNotes.Document.ContentStart, this.fNotes.Document.ContentEnd).Load(stream, DataFormats.Rtf);
                            }
                        }
                        else
                        {
                            // The first message covers duplicate rows whose first item opened; the
                            // second covers an entry id that could not be opened. Making the box
                            // read-only stops Save from writing this message over the stored note.
                            string text = itemOpened ? "A daily note has been modified on this computer and the handheld device. Outlook requires that you manually resolve the conflict by following these steps: 1) Open this Daily Record item from the Journal folder, 2) Copy and paste the information to the duplicate record, 3) Delete the incomplete duplicate, 4) Set the FC Daily Notes conduit in your HotSync manager to 'Desktop overwrites handheld', 5) Synchronize the handheld with Outlook. For more information please visit: www.quadelin.com/support" : "This daily note was changed on more than one computer. Outlook requires that you manually resolve the conflict by opening this Daily Record item from the Journal folder. Also ensure that there is only one Daily Record entry for this date in that folder.";
                            new TextRange(this.fNotes.Document.ContentStart, this.fNotes.Document.ContentEnd).Text = text;
                            this.fNotes.IsReadOnly = true;
                        }
                    }
                    else
                    {
                        // No item exists for the date, so the box is cleared and made editable.
                        // The empty id makes the first edit create a new item.
                        this.m_currentEntryID = "";
                        new TextRange(this.fNotes.Document.ContentStart, this.fNotes.Document.ContentEnd).Text = "";
                        this.fNotes.IsReadOnly = false;
                    }
                }
                catch (Exception exception)
                {
                    // Clearing the text here raises TextChanged while m_loadingNote is still true,
                    // so the blank text is not saved.
                    System.Windows.MessageBox.Show(string.Format("NordeRix encountered a problem trying to load today's Daily Notes. NordeRix is clearing today's notes and continuing.\r\n\r\nProblem details: '{0}'", exception.Message), "Error Loading Daily Notes", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    TextRange range = new TextRange(this.fNotes.Document.ContentStart, this.fNotes.Document.ContentEnd);
                    range.Text = "";
                }
                // Reached on every path, including after an error, so that later edits are saved
                // again.
                this.m_loadingNote = false;
            }
        }

        private static void OnDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Static callback for DateProperty that forwards to the instance's Load.
            DailyNotes notes = d as DailyNotes;
            if (notes != null)
            {
                notes.Load();
            }
        }

        private void Save()
        {
            Microsoft.Office.Interop.Outlook.JournalItem item;
            // Skips saving without a date, or while the box shows a conflict message and is
            // therefore read-only.
            if (!(this.Date == DateTime.MinValue || this.fNotes.IsReadOnly))
            {
                item = null;
                bool itemOpened = false;
                // Tests whether the current entry id still opens. An empty id, or an item deleted
                // meanwhile, sends control to the creation branch below.
                try
                {
                    item = (Microsoft.Office.Interop.Outlook.JournalItem)this.m_folderHelper.GetItemByID(this.m_currentEntryID);
                    itemOpened = true;
                }
                catch
                {
                }
                finally
                {
                    Connect.CleanlyReleaseComObject(item);
                }
                if (!itemOpened)
                {
                    item = null;
                    try
                    {
                        // The new item gets the daily-record message class, the start date, the
                        // type and the subject. It is then saved so that it has an EntryID, which
                        // is kept for every later save.
                        item = (Microsoft.Office.Interop.Outlook.JournalItem)this.m_folderHelper.CreateItem("IPM.Activity");
                        item.MessageClass = "IPM.Activity.Daily Record";
                        item.Start = this.Date;
                        item.Type = "Daily Record";
                        item.Subject = OutlookHelper.GetDailyNoteSubject(this.Date);
                        item.Save();
                        this.m_currentEntryID = item.EntryID;
                    }
                    catch (Exception exception)
                    {
                        ErrorReporting.ReportErrorToGarviria(exception, "An error occured while creating a new DailyNote");
                        return;
                    }
                    finally
                    {
                        Connect.CleanlyReleaseComObject(item);
                    }
                }
                // The body is written through MAPI. The message is opened for property creation, a
                // row is fetched for the RTF body field, the whole document is streamed as RTF
                // into a temporary blob, and the blob is force-saved into that field.
                using (Garviria.Mapi.Message message = (Garviria.Mapi.Message)Connect.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(this.m_currentEntryID), Garviria.Mapi.AccessFlags.CreateProps))
                {
                    Garviria.Data.Row row = message.GetProps(new Garviria.Data.ColumnMap(true, new Garviria.Data.FieldId[] { Garviria.Mapi.MapiFields.FieldBody_Rtf }));
                    Garviria.Data.Blob blob = new Garviria.Data.TempBlob();
                    using (Stream stream = blob.Open(Garviria.Data.BlobAccess.Write, FileShare.None))
                    {
                        new TextRange(this.fNotes.Document.ContentStart, this.fNotes.Document.ContentEnd).Save(stream, DataFormats.Rtf);
                    }
                    row[Garviria.Mapi.MapiFields.FieldBody_Rtf] = blob;
                    message.UpdateProps(row, Garviria.Mapi.SaveChangesFlags.ForceSave);
                }
                // Other instances showing the same date reload on this event, while
                // Connect_DailyNoteSaved makes this instance skip it.
                Connect.TriggerDailyNoteSavedEvent(this.m_myInstanceGuid, this.Date);
            }
        }

        private void HomePageHelper_HomePageDateChange(Guid homePageId, DateTime date)
        {
            // Follows only the home page whose id was passed to SetHomePageId.
            if (homePageId.Equals(this.m_homePageId))
            {
                this.Date = date;
            }
        }

        private void InitializeFolderHelperIfNecessary()
        {
                // Opens the default Journal folder only when no helper exists. A failure is
                // reported and leaves the helper null. The folder COM object is released either
                // way.
                Microsoft.Office.Interop.Outlook.MAPIFolder defaultFolder = null;
                if (this.m_folderHelper == null)
                {
                    try
                    {
                        defaultFolder = Connect.OutlookNamespace.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderJournal);
                        this.m_folderHelper = new OutlookFolderHelper(defaultFolder.EntryID, defaultFolder.Name);
                    }
                    catch (Exception exception)
                    {
                        ErrorReporting.ReportErrorToGarviria(exception, "An error occured while trying to access the DailyNotes folder");
                    }
                    finally
                    {
                        Connect.CleanlyReleaseComObject(defaultFolder);
                    }
                }
        }

        /// <summary>
        /// Must be called before Loaded for the home page date to be followed, because the
        /// subscription and the initial date are taken there.
        /// </summary>
        public void SetHomePageId(Guid homePageId)
        {
            this.m_homePageId = homePageId;
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (!this._contentLoaded)
            {
                this._contentLoaded = true;
                Uri resourceLocator = new Uri("/NordeRixSuiteWPF;component/dailynotes.xaml", UriKind.Relative);
                Application.LoadComponent(this, resourceLocator);
            }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        internal Delegate _CreateDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            // Ids follow the order of the named XAML elements. Id 2 also wires the text box's
            // TextChanged to saving.
            switch (connectionId)
            {
                case 1:
                    this.fToolbar = (DailyNotesToolBar)target;
                    return;

                case 2:
                    this.fNotes = (RichTextBox)target;
                    this.fNotes.TextChanged += new TextChangedEventHandler(this.fNotes_TextChanged);
                    return;
            }
            this._contentLoaded = true;
        }

        /// <summary>
        /// CLR wrapper over DateProperty. Setting it runs OnDateChanged.
        /// </summary>
        public DateTime Date
        {
            get
            {
                return (DateTime)base.GetValue(DateProperty);
            }
            set
            {
                base.SetValue(DateProperty, value);
            }
        }
    }
}
