namespace NordeRixSuiteForms {
    using System;
    using System.Diagnostics;
    using Microsoft.Office.Interop.Outlook;
    using Outlook = Microsoft.Office.Interop.Outlook;
    using System.Drawing;
    using System.Collections;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Garviria.Data;
    using Garviria.Mapi;
    using NordeRixSuiteAddIn;
    using NordeRixSuiteAddIn.HelperClasses;

	#region NordeRixHome

	/// <summary>
	/// Summary description for NordeRixHomeCached.
	/// </summary>
    public class NordeRixHomeCached : System.Windows.Forms.UserControl {
        #region Constants and member variables

        /// <summary>
        /// NordeRixHomeTrace writes through this switch only when it is set to Verbose in the
        /// application configuration.
        /// </summary>
        private static readonly System.Diagnostics.TraceSwitch TraceSwitch = new System.Diagnostics.TraceSwitch("NordeRixHome", "A trace switch for NordeRix Home Page");
        /// <summary>
        /// Id of the registered testing message; zero means it is not registered yet. It is static
        /// so every instance and the nested Panel_* classes compare against the same id.
        /// </summary>
        private static uint s_msgNordeRixTesting = 0;

        public static string APPNAME = "NordeRix for Outlook";
        private const string FCTASKDATAOBJECT = "FCTaskDataObject";

        /// <summary>
        /// The panel colour is used for the toolbar strips and the calendar; the splitter colour is
        /// used for the three splitters. InitToolbarColor and InitToolbarColorOnLoad apply them.
        /// </summary>
        private readonly Color m_panelColor = Color.FromArgb(233, 233, 233);
        private readonly Color m_splitterColor = Color.FromArgb(203, 203, 203);

        private System.Windows.Forms.ImageList IconImageList;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Pixel distance for splitContainer1 that fits exactly m_nCalendars months. LoadTimer_Tick
        /// computes it, splitContainer1_SplitterMoved updates it, and Minimize/Restore put the
        /// splitter back to it.
        /// </summary>
        private int m_nNavCalendarSplitterDistance;
        /// <summary>
        /// Set when WM_DESTROY arrives and exposed through isDestroyed, so callers can tell that
        /// the native window is gone while the object still exists.
        /// </summary>
        private bool m_bDestroyed;
        /// <summary>
        /// Number of months stacked in NavCalendar, stored under HomePageCalendars. LoadTimer_Tick
        /// raises anything below 1 to 1.
        /// </summary>
        private int m_nCalendars;
        /// <summary>
        /// Share of panelMain height, in percent, given to the top area. 0 means the bottom list
        /// fills the page (maximized). 100 or more means the list shrinks to its 35-pixel floor
        /// (minimized).
        /// </summary>
        private int m_nPercentTop;
        /// <summary>
        /// Share of panelTaskAndCalendar width, in percent, given to CalendarPanel.
        /// </summary>
        private int m_nPercentCalendar;
        /// <summary>
        /// One-shot timer. The constructor enables it and the first tick disables it, so the
        /// deferred load runs once, after the constructor has returned.
        /// </summary>
        private System.Windows.Forms.Timer LoadTimer;
        /// <summary>
        /// Invisible drop target laid over CalendarPanel only while a task is being dragged;
        /// dropping a task on it opens a new appointment.
        /// </summary>
        private TransparentPanel DragApptPanel;
        /// <summary>
        /// Invisible drop target laid over BottomPanel during a task drag while the folder list is
        /// showing; dropping a task on it creates a new list item.
        /// </summary>
        private TransparentPanel DragEmailNotePanel;
        /// <summary>
        /// 1 and 2 select the two folder buttons, 3 selects Daily Notes. LoadTimer_Tick resets any
        /// other stored value to 1.
        /// </summary>
        private int m_nActiveFolderButton;
        /// <summary>
        /// Outlook entry IDs of the folders behind the two folder buttons. An ID that cannot be
        /// resolved is replaced through GetFolder's fallback, and the resolved folder's EntryID is
        /// written back here.
        /// </summary>
        private string m_strFolderID1;
        private string m_strFolderID2;
        /// <summary>
        /// Message class of the active folder as returned by _FolderMessageClass. It drives the New
        /// button and IsOVCMailNote. Daily-notes mode clears it, so mail and note drops are refused
        /// while the notes show.
        /// </summary>
        private string m_strDefaultMessageClass;
        /// <summary>
        /// Percent to return to after a minimize or maximize; 0 means no restore is pending. User
        /// drags on TopBottomSplitter set it back to 0.
        /// </summary>
        private int m_nRestoredPercentTop;
        /// <summary>
        /// Set before a resize made in code, so TopBottomSplitter_SplitterMoved keeps the pending
        /// restore percent and the button icons. That handler always clears it again.
        /// </summary>
        private bool m_bResizeNotByUser;

        /// <summary>
        /// Created in LoadTimer_Tick, not by the designer, so it is null until the first tick;
        /// BottomPanel_SizeChanged checks for that.
        /// </summary>
        private ListAndPreview ListAndPreview;
        /// <summary>
        /// Also created in LoadTimer_Tick. DeferViewCtl and GetOVCAppt use it and so need the tick
        /// to have run.
        /// </summary>
        private Calendar Calendar;
        private NordeRixSuiteForms.Outliner.IxdedorProject ProjectPad;
        private Panel_Calendar CalendarPanel;
        private System.Windows.Forms.Splitter TaskApptSplitter;
        private System.Windows.Forms.Panel TaskPanel;
        private NordeRixSuiteForms.Outliner.IxdedorTaskList TaskPad;
        private Panel_TaskToolBar TaskToolBarPanel;
        private System.Windows.Forms.ComboBox TaskCategory;
        private NordeRixSuiteForms.Outliner.ProjectCombo comboProjects;
        private System.Windows.Forms.ToolBar TaskToolbar;
        private System.Windows.Forms.ToolBar TaskToolbar2;
        private System.Windows.Forms.ToolBarButton DailyButton;
        private System.Windows.Forms.ToolBarButton MasterButton;
        private System.Windows.Forms.ToolBarButton ProjectButton;
        private System.Windows.Forms.ToolBarButton OverdueButton;
        private System.Windows.Forms.ToolBarButton QPButton;
        private System.Windows.Forms.ToolBarButton CatSpacer;
        private System.Windows.Forms.Panel panelMain;
        private Panel_Note NotePanel;
        private DailyNotes DailyNote;
        private System.Windows.Forms.Panel BottomToolbarPanel;
        private System.Windows.Forms.ToolBar MinMaxToolbar;
        private System.Windows.Forms.ToolBarButton MinimizeButton;
        private System.Windows.Forms.ToolBarButton MaximizeButton;
        private System.Windows.Forms.ToolBarButton NewButton;
        private System.Windows.Forms.ToolBarButton Sep4;
        private System.Windows.Forms.ToolBarButton FindButton;
        private System.Windows.Forms.ToolBarButton Sep8;
        private System.Windows.Forms.ToolBarButton MoveItemButton;
        private System.Windows.Forms.ToolBarButton DeleteItemButton;
        private System.Windows.Forms.ToolBarButton Sep5;
        private System.Windows.Forms.ToolBarButton PrintButton;
        private System.Windows.Forms.ToolBarButton Sep6;
        private System.Windows.Forms.ToolBarButton ReplyButton;
        private System.Windows.Forms.ToolBarButton ReplyAllButton;
        private System.Windows.Forms.ToolBarButton ForwardButton;
        private System.Windows.Forms.ToolBarButton SendReceiveButton;
        private System.Windows.Forms.ToolBarButton Sep7;
        private System.Windows.Forms.ToolBarButton PreviewButton;
        private System.Windows.Forms.Panel BottomPanel;
        private System.Windows.Forms.Splitter TopBottomSplitter;
        private System.Windows.Forms.Panel panelTaskAndCalendar;
        private System.Windows.Forms.Panel panelTopPanel;
        private System.Windows.Forms.Panel panelHeader;
        private System.Windows.Forms.Panel panelNavCalendarAndQuote;
        private MyMonthCalendar NavCalendar;
        private System.Windows.Forms.Panel panelNavCalendar;
        private System.Windows.Forms.Panel panelQuote;
        private System.Windows.Forms.Label labelQuote;
        private System.Windows.Forms.ToolBar BottomToolbar;
        private System.Windows.Forms.ToolBarButton FolderButton1;
        private System.Windows.Forms.ToolBarButton FolderButton2;
        private System.Windows.Forms.ToolBarButton DailyNotesButton;
        private System.Windows.Forms.ToolBarButton Sep3;
        private System.Windows.Forms.Splitter DisabledSplitter;
        private NordeRixSuiteForms.HeaderPanel.NordeRixOutlookHeaderPanel Header;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private Label NavCalendarToday;

        /// <summary>
        /// The integer values are stored under CurrentTasksAndProjectsAreaViewMode. Unknown is only
        /// the starting value: because it never matches a requested mode, the first
        /// ChangeTaskPadDisplay call always applies its mode.
        /// </summary>
        private enum TasksAndProjectsAreaViewMode { Daily_Tasks = 0, Master_Tasks = 1, Projects = 2, Unknown = 999 };
        private TasksAndProjectsAreaViewMode fCurrentTasksAndProjectsAreaViewMode = TasksAndProjectsAreaViewMode.Unknown;
        
        /// <summary>
        /// Pixel height one more stacked month adds to NavCalendar, measured in LoadTimer_Tick.
        /// splitContainer1_SplitterMoved divides by it, so it must be set before the user can move
        /// that splitter.
        /// </summary>
        private static int s_nOneNavCalendarHeight;

        #endregion Constants and member variables

        /// <summary>
        /// Only layout, saved settings and the drag overlays are set up here; folders, the list,
        /// the calendar and the task data wait for LoadTimer. Any exception is reported and then
        /// thrown on to the creator.
        /// </summary>
        public NordeRixHomeCached() {
            try {
                //
                // This call is required by the Windows.Forms Designer.
                //
                this.InitializeComponent();

				Header.SetPage(1);

				this.InitToolbarColor();

                // these need to be done in code and not the designer (they're not backed by COM interops)
                this.ProjectPad = new NordeRixSuiteForms.Outliner.IxdedorProject();
                this.ProjectPad.BackColor = System.Drawing.SystemColors.ControlLightLight;
                this.ProjectPad.Dock = System.Windows.Forms.DockStyle.Fill;
                this.ProjectPad.Location = new System.Drawing.Point(0, 188);
                this.ProjectPad.Name = "ProjectPad";
                this.ProjectPad.Size = new System.Drawing.Size(400, 153);
                this.ProjectPad.TabIndex = 9;
                this.TaskPanel.Controls.Add(this.ProjectPad);

                // RegisterWindowMessage returns the same id for the same string in every process,
                // so an outside tool that registers "NordeRixTesting" can send this message.
                // Registering once per process is enough.
                if (NordeRixHomeCached.s_msgNordeRixTesting == 0) {
                    NordeRixHomeCached.s_msgNordeRixTesting = Win32.RegisterWindowMessage("NordeRixTesting");
                }
                // Gives both toolbars window captions equal to their AccessibleName values.
                // Reading Handle creates the native window first if it does not exist yet.
                Win32.SetWindowText(MinMaxToolbar.Handle, "MinMax_Toolbar");
                Win32.SetWindowText(BottomToolbar.Handle, "Bottom_Toolbar");

                // This must run before the NordeRixHome_SizeChanged call below, which turns the
                // loaded percentages into panel sizes.
                LoadSettings();

                // The overlay shares panelTaskAndCalendar with CalendarPanel, so copying
                // CalendarPanel's Location puts it exactly on top. BringToFront lets it receive
                // drag events ahead of the calendar whenever it is visible.
                this.DragApptPanel = new TransparentPanel();
                this.DragApptPanel.Parent = this.panelTaskAndCalendar;
                this.DragApptPanel.AllowDrop = true;
                this.DragApptPanel.DragEnter += new System.Windows.Forms.DragEventHandler(this.DragApptPanel_DragEnter);
                this.DragApptPanel.DragLeave += new System.EventHandler(this.DragApptPanel_DragLeave);
                this.DragApptPanel.DragDrop += new System.Windows.Forms.DragEventHandler(this.DragApptPanel_DragDrop);
                this.DragApptPanel.DragOver += new System.Windows.Forms.DragEventHandler(this.DragApptPanel_DragOver);
                this.DragApptPanel.Visible = false;
                this.DragApptPanel.BringToFront();

                // Parented to panelMain, the same parent as BottomPanel, so
                // DragEmailNotePanel_ToggleDrag can copy BottomPanel's bounds directly.
                this.DragEmailNotePanel = new TransparentPanel();
                this.DragEmailNotePanel.Parent = this.panelMain;
                this.DragEmailNotePanel.AllowDrop = true;
                this.DragEmailNotePanel.DragEnter += new System.Windows.Forms.DragEventHandler(this.DragEmailNotePanel_DragEnter);
                this.DragEmailNotePanel.DragLeave += new System.EventHandler(this.DragEmailNotePanel_DragLeave);
                this.DragEmailNotePanel.DragDrop += new System.Windows.Forms.DragEventHandler(this.DragEmailNotePanel_DragDrop);
                this.DragEmailNotePanel.DragOver += new System.Windows.Forms.DragEventHandler(this.DragEmailNotePanel_DragOver);
                this.DragEmailNotePanel.Visible = false;
                this.DragEmailNotePanel.BringToFront();

                // Applies the loaded percentages once now. Later the SizeChanged event repeats
                // this on every resize.
                NordeRixHome_SizeChanged(null, null);

                // Defers the heavy loading to the first tick. A Windows Forms timer ticks on the
                // UI thread through the message loop, at its default interval of 100 ms.
                LoadTimer.Enabled = true;
            } catch (System.Exception ex) {
                NordeRixSuiteAddIn.ErrorReporting.ReportErrorToGarviria(ex, "An unexpected error occurred creating NordeRix Home.");
                throw ex;
            }
        }

        #region listeners for calendars

        /// <summary>
        /// Not called anywhere in the code shown.
        /// </summary>
        private static void NordeRixHomeTrace(string message) {
            if (NordeRixHomeCached.TraceSwitch.TraceVerbose) {
                Trace.WriteLine(message);
            }
        }
        
        /// <summary>
        /// Subscribed to ListAndPreview.SelectionChangedEvent in LoadTimer_Tick, so the item
        /// buttons follow the list selection.
        /// </summary>
        public void ListSelectionChanged(object newselection) {
            this.SetToolbarItemButtons(newselection);
        }

        #endregion
        
        /// <summary>
        /// Dispose calls this with false and WM_DESTROY calls it with true, each inside a catch
        /// that discards any exception.
        /// </summary>
        private void Cleanup(bool disposeTaskPad) {
        }
		
        protected override void Dispose(bool disposing){
            if (disposing) {
                try {
                    this.Cleanup(false);
                } catch (System.Exception) {
                }
                
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Reply text for the testing message; it names only the window and has no content.
        /// </summary>
        private string getState(){
            return "<NordeRix WindowID=\"HomePage\"> </NordeRix>";
        }

        /// <summary>
        /// When the testing message arrives, WParam carries the handle of a window that should
        /// receive the state. The XML is written into that window's text and the result is set to 1
        /// to report that the message was handled.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m) {
            if ((uint)m.Msg == NordeRixHomeCached.s_msgNordeRixTesting) {
                string strstate = getState();
                Win32.SetWindowText(m.WParam, strstate);
                m.Result = (System.IntPtr)1;
                return;
            }

            //need to save on WM_DESTROY.  Dispose will not be called if controls are added
            // at runtime.  DestroyControl() does not force a Dispose.
            if (m.Msg == Win32.WM_DESTROY) {
                // The flag is set before SaveSettings, so isDestroyed already returns true while
                // the settings are written.
                this.m_bDestroyed = true;
                this.SaveSettings();
                try {
                    this.Cleanup(true);
                } catch (System.Exception ) {
                }
            }

            // Every message, including WM_DESTROY, still reaches the base class, so normal
            // destruction goes on after the settings are saved.
            base.WndProc(ref m);
        }

        public bool isDestroyed { get { return this.m_bDestroyed; } }

        #region load and save settings

        /// <summary>
        /// Writes the layout percents, the first folder's ID, the active button and the pending
        /// restore percent, then lets the list and the daily notes save their own state. Finally
        /// both pads are cleared, so after WM_DESTROY they hold no loaded items.
        /// </summary>
        public void SaveSettings() {
            RegistryHelper.SetIntUserValue("HomePageSplitterTop", this.m_nPercentTop);
            RegistryHelper.SetIntUserValue("HomePageSplitterCalendar", this.m_nPercentCalendar);
            RegistryHelper.SetStringUserValue("HomePageFolderID1", this.m_strFolderID1);
            RegistryHelper.SetIntUserValue("HomePageActiveFolderButton", this.m_nActiveFolderButton);
            RegistryHelper.SetIntUserValue("HomePageRestoreSplitterPercent", this.m_nRestoredPercentTop);

            try {
                // if this is called during a dispose, we don't really care if we get an error
                this.ListAndPreview.SaveSettings();
            } catch (System.Exception ) {
            }

            this.DailyNote.SaveSettings();
            this.TaskPad.Clear();
            this.ProjectPad.Clear();
        }

        /// <summary>
        /// Three icon states follow from m_nPercentTop. At 100 or more (minimized) Minimize shows
        /// the restore image. At 0 (maximized) Maximize shows it. Anything in between shows plain
        /// Minimize and Maximize.
        /// </summary>
        private void SetMinimizeMaximizeButtons() {
            if (this.m_nPercentTop >= 100) {
                this.MinimizeButton.ImageIndex = 21;
                this.MinimizeButton.ToolTipText = "Restore";
                this.MaximizeButton.ImageIndex = 19;
                this.MaximizeButton.ToolTipText = "Maximize";
            } else if (this.m_nPercentTop == 0) {
                this.MinimizeButton.ImageIndex = 20;
                this.MinimizeButton.ToolTipText = "Minimize";
                this.MaximizeButton.ImageIndex = 21;
                this.MaximizeButton.ToolTipText = "Restore";
            } else {
                this.MinimizeButton.ImageIndex = 20;
                this.MinimizeButton.ToolTipText = "Minimize";
                this.MaximizeButton.ImageIndex = 19;
                this.MaximizeButton.ToolTipText = "Maximize";
            }
        }

        /// <summary>
        /// Defaults when nothing is stored: 2 calendars, 65% top, 50% calendar, folder button 1,
        /// restore percent 50.
        /// </summary>
        private void LoadSettings() {
            this.m_nCalendars = RegistryHelper.GetIntUserValue("HomePageCalendars", 2);
            this.m_nPercentTop = RegistryHelper.GetIntUserValue("HomePageSplitterTop", 65);
            this.m_nPercentCalendar = RegistryHelper.GetIntUserValue("HomePageSplitterCalendar", 50);
            this.m_strFolderID1 = RegistryHelper.GetStringUserValue("HomePageFolderID1", "");
            this.m_nActiveFolderButton = RegistryHelper.GetIntUserValue("HomePageActiveFolderButton", 1);
            this.m_nRestoredPercentTop = RegistryHelper.GetIntUserValue("HomePageRestoreSplitterPercent", 50);

            // A restore percent survives only when the stored top percent is at an extreme. For
            // example, top 100 with restore 50 comes back minimized, and Minimize then returns to
            // 50. Top 65 drops the restore value to 0.
            if (this.m_nPercentTop > 0 && this.m_nPercentTop < 100) {
                // don't have a restored pos the one they already have is as good as they get
                this.m_nRestoredPercentTop = 0;
            }
        }

        /// <summary>
        /// Colours controls the designer creates. Controls built in LoadTimer_Tick get theirs later
        /// from InitToolbarColorOnLoad.
        /// </summary>
        private void InitToolbarColor() {
            this.TaskToolBarPanel.BackColor = this.m_panelColor;
            this.BottomToolbarPanel.BackColor = this.m_panelColor;
            this.DisabledSplitter.BackColor = this.m_splitterColor;

            this.TaskApptSplitter.BackColor = this.m_splitterColor;
            this.TopBottomSplitter.BackColor = this.m_splitterColor;
        }
        /// <summary>
        /// Must run after LoadTimer_Tick has created Calendar and ListAndPreview.
        /// </summary>
        private void InitToolbarColorOnLoad() {
            this.Calendar.BackColor = this.m_panelColor;

            this.ListAndPreview.InitToolbarColor(this.m_panelColor, this.m_splitterColor);
        }

        #endregion

        #region page/pane 1 - the master calendar

        // first, the top half

        private MAPIFolder GetFolder(string EntryID, int nButton) {
            // Resolves an entry ID, and on any failure falls back: button 1 gets the default
            // Inbox, any other button gets a folder with the given name under the Inbox's parent.
            // Failures inside the fallback are not caught here; LoadTimer_Tick catches them and
            // uses the Inbox instead.
            MAPIFolder folder = null;

            try {
                folder = Connect.OutlookNamespace.GetFolderFromID(EntryID, null);
                return folder;
            } catch {
                if (nButton == 1) {
                    folder = Connect.OutlookNamespace.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
                } else {
                    folder = Connect.OutlookNamespace.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
                    folder = (MAPIFolder)folder.Parent;
                    folder = folder.Folders["QuadeLin"];
                }
                return folder;
            }
        }

        private void SetHomePageDate(){
            // Acts only when the navigator date differs from the task pad's date, and then pushes
            // the date to the daily note, the calendar and the task pad. The task list is reloaded
            // only when the pad reports a daily view.
            if (this.TaskPad.CurrentDate != NavCalendar.SelectionStart.Date){
                this.DailyNote.NoteDate = this.NavCalendar.SelectionStart.Date;
                this.Calendar.date = NavCalendar.SelectionStart.Date;
                this.TaskPad.CurrentDate = NavCalendar.SelectionStart.Date;
                if (this.TaskPad.IsDaily()) {
                    this.RefreshTaskPad();
                }
            }
        }

        /// <summary>
        /// Reset this to false before each enumeration; FindPopupWindow only ever sets it to true.
        /// </summary>
        private bool bFoundPopup = false;
        /// <summary>
        /// Has the shape of a Win32 window-enumeration callback. Returning false stops the
        /// enumeration, so the first visible window of class MsoCommandBarPopup sets bFoundPopup
        /// and ends the search.
        /// </summary>
        private bool FindPopupWindow(IntPtr hWnd, uint lParam){
            if (Win32.IsWindowVisible(hWnd)){
                string strClassName = Win32.GetClassName(hWnd);
                if (strClassName == "MsoCommandBarPopup"){
                    this.bFoundPopup = true;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// DateSelected fires when the user picks a day; the page then follows through
        /// SetHomePageDate.
        /// </summary>
        private void NavCalendar_DateSelected(object sender, System.Windows.Forms.DateRangeEventArgs e){
            this.SetHomePageDate();
        }

        /// <summary>
        /// Each class matches either exactly or with a dot suffix. For example, "IPM.Task.Custom"
        /// gets the task image 29, while "IPM.Taskx" falls through to the general "IPM." branch and
        /// gets 30. Mail, post, report, other IPM and non-IPM classes all share image 30.
        /// </summary>
        private void SetFolderIcon(System.Windows.Forms.ToolBarButton folderbutton, string strDefaultMessageClass) {
            if (strDefaultMessageClass.StartsWith("IPM.Appointment.") || strDefaultMessageClass == "IPM.Appointment") {
                folderbutton.ImageIndex = 23;
            } else if(strDefaultMessageClass.StartsWith("IPM.Contact.") || strDefaultMessageClass == "IPM.Contact") {
                folderbutton.ImageIndex = 24;
            } else if(strDefaultMessageClass.StartsWith("IPM.Activity.") || strDefaultMessageClass == "IPM.Activity") {
                folderbutton.ImageIndex = 25;
            } else if(strDefaultMessageClass.Equals("THIS_IS_AN_INFINOTE")) {
                folderbutton.ImageIndex = 28;
            } else if(strDefaultMessageClass.StartsWith("IPM.Note.") || strDefaultMessageClass == "IPM.Note" || strDefaultMessageClass.StartsWith("IPM.Post.") || strDefaultMessageClass == "IPM.Post" || strDefaultMessageClass.StartsWith("IPM.Report.") || strDefaultMessageClass == "IPM.Report") {
                folderbutton.ImageIndex = 30;
            } else if(strDefaultMessageClass.StartsWith("IPM.StickyNote.") || strDefaultMessageClass == "IPM.StickyNote") {
                folderbutton.ImageIndex = 27;
            } else if(strDefaultMessageClass.StartsWith("IPM.Task.") || strDefaultMessageClass == "IPM.Task") {
                folderbutton.ImageIndex = 29;
            } else if(strDefaultMessageClass.StartsWith("IPM.")) {
                folderbutton.ImageIndex = 30;
            } else {
                folderbutton.ImageIndex = 30;
            }
        }

        /// <summary>
        /// Uses the same class rules as SetFolderIcon but also sets the tooltip. For example,
        /// "IPM.Contact" gives image 24 and "New Contact". A class outside IPM gets image 10 and
        /// "New Item".
        /// </summary>
        private void SetNewIcon(string strDefaultMessageClass) {
            if (strDefaultMessageClass.StartsWith("IPM.Appointment.") || strDefaultMessageClass == "IPM.Appointment") {
                this.NewButton.ImageIndex = 23;
                this.NewButton.ToolTipText = "New Appointment";
            } else if(strDefaultMessageClass.StartsWith("IPM.Contact.") || strDefaultMessageClass == "IPM.Contact") {
                this.NewButton.ImageIndex = 24;
                this.NewButton.ToolTipText = "New Contact";
            } else if(strDefaultMessageClass.StartsWith("IPM.Activity.") || strDefaultMessageClass == "IPM.Activity") {
                this.NewButton.ImageIndex = 25;
                this.NewButton.ToolTipText = "New Journal Entry";
            } else if(strDefaultMessageClass.StartsWith("IPM.Note.") || strDefaultMessageClass == "IPM.Note" || strDefaultMessageClass.StartsWith("IPM.Post.") || strDefaultMessageClass == "IPM.Post" || strDefaultMessageClass.StartsWith("IPM.Report.") || strDefaultMessageClass == "IPM.Report") {
                this.NewButton.ImageIndex = 10;
                this.NewButton.ToolTipText = "New Mail Message";
            } else if(strDefaultMessageClass.StartsWith("IPM.StickyNote.") || strDefaultMessageClass == "IPM.StickyNote") {
                this.NewButton.ImageIndex = 27;
                this.NewButton.ToolTipText = "New Note";
            } else if(strDefaultMessageClass.StartsWith("IPM.Task.") || strDefaultMessageClass == "IPM.Task") {
                this.NewButton.ImageIndex = 29;
                this.NewButton.ToolTipText = "New Task";
            } else if(strDefaultMessageClass.StartsWith("IPM.")) {
                this.NewButton.ImageIndex = 10;
                this.NewButton.ToolTipText = "New Message";
            } else {
                this.NewButton.ImageIndex = 10;
                this.NewButton.ToolTipText = "New Item";
            }
        }

        /// <summary>
        /// With DailyNotesButton the folder argument is ignored and may be null. With a folder
        /// button, the caption and icon are always updated; only when activate is true does the
        /// list switch to that folder and the item buttons turn on. throwErrors is passed on to
        /// ListAndPreview.SetFolder.
        /// </summary>
        private void SetFolder(MAPIFolder folder, System.Windows.Forms.ToolBarButton button, bool activate, bool throwErrors) {
            if (button == this.DailyNotesButton) {
                if (activate) {
                    this.m_strDefaultMessageClass = "";
                    this.FolderButton1.Pushed = false;
                    this.FolderButton2.Pushed = false;
                    this.ListAndPreview.SendToBack();
                    this.NotePanel.Show();
                    this.NotePanel.BringToFront();
                    this.NotePanel.Enabled = true;
                    this.DailyNotesButton.Pushed = true;
                    // Passing a null folder lets the list give up its current folder while the
                    // notes are in front.
                    this.ListAndPreview.SetFolder(null, throwErrors);
                    this.NewButton.Enabled = false;
                    this.FindButton.Enabled = false;
                    this.MoveItemButton.Enabled = false;
                    this.DeleteItemButton.Enabled = false;
                    this.PrintButton.Enabled = false;
                    this.ReplyButton.Enabled = false;
                    this.ReplyAllButton.Enabled = false;
                    this.ForwardButton.Enabled = false;
                    this.SendReceiveButton.Enabled = false;
                    this.PreviewButton.Enabled = false;
                }
            } else {
                // Updated even when not activating, so after load both folder buttons show their
                // own folder names and icons.
                button.Text = folder.Name;
                string strDefaultMessageClass = _FolderMessageClass(folder);
                this.SetFolderIcon(button, strDefaultMessageClass);

                if (activate) {
                    // NotePanel.Enabled is the marker that the notes are showing;
                    // TaskPad_BeginDragDropEvent reads it too.
                    if (this.NotePanel.Enabled) {
                        this.DailyNotesButton.Pushed = false;
                        this.NotePanel.SendToBack();
                        this.NotePanel.Hide();
                        this.NotePanel.Enabled = false;
                        this.ListAndPreview.BringToFront();
                    }
                    // Stored before the list switches folders, so SetNewIcon and IsOVCMailNote see
                    // the new folder's class.
                    this.m_strDefaultMessageClass = strDefaultMessageClass;
                    this.ListAndPreview.SetFolder(folder, throwErrors, true);
                    this.FolderButton1.Pushed = false;
                    this.FolderButton2.Pushed = false;
                    button.Pushed = true;

                    this.SetNewIcon(this.m_strDefaultMessageClass);

                    this.NewButton.Enabled = true;
                    this.FindButton.Enabled = true;
                    this.MoveItemButton.Enabled = true;
                    this.DeleteItemButton.Enabled = true;
                    this.PrintButton.Enabled = true;
                    this.ReplyButton.Enabled = true;
                    this.ReplyAllButton.Enabled = true;
                    this.ForwardButton.Enabled = true;
                    this.SendReceiveButton.Enabled = true;
                    this.PreviewButton.Enabled = true;
                }
            }
        }

        /// <summary>
        /// No selection or daily-notes mode turns off every item action. Only a MailItem enables
        /// Reply and Reply All; any other item type gets Forward, Move, Delete and Print only. New,
        /// Find, Send/Receive and Preview are not changed here.
        /// </summary>
        private void SetToolbarItemButtons(object selecteditem) {
            if (selecteditem == null || this.m_nActiveFolderButton == 3) {
                this.ReplyButton.Enabled = false;
                this.ReplyAllButton.Enabled = false;
                this.ForwardButton.Enabled = false;
                this.MoveItemButton.Enabled = false;
                this.DeleteItemButton.Enabled = false;
                this.PrintButton.Enabled = false;
            } else {
                bool isMailItem = selecteditem is MailItem;
                bool isNoteItem = selecteditem is NoteItem;
                if (isMailItem) {
                    this.ReplyButton.Enabled = true;
                    this.ReplyAllButton.Enabled = true;
                    this.ForwardButton.Enabled = true;
                    this.MoveItemButton.Enabled = true;
                    this.DeleteItemButton.Enabled = true;
                    this.PrintButton.Enabled = true;
                } else if (isNoteItem) {
                    this.ReplyButton.Enabled = false;
                    this.ReplyAllButton.Enabled = false;
                    this.ForwardButton.Enabled = true;
                    this.MoveItemButton.Enabled = true;
                    this.DeleteItemButton.Enabled = true;
                    this.PrintButton.Enabled = true;
                } else {
                    this.ReplyButton.Enabled = false;
                    this.ReplyAllButton.Enabled = false;
                    this.ForwardButton.Enabled = true;
                    this.MoveItemButton.Enabled = true;
                    this.DeleteItemButton.Enabled = true;
                    this.PrintButton.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Sets the flag first so the splitter handler keeps the state, puts the saved percent
        /// back, clears the pending value and puts the navigator split back to its whole-month
        /// distance.
        /// </summary>
        private void RestoreList() {
            this.m_bResizeNotByUser = true;
            this.m_nPercentTop = this.m_nRestoredPercentTop;
            this.m_nRestoredPercentTop = 0;
            this.NordeRixHome_SizeChanged(null, null);
            this.splitContainer1.SplitterDistance = m_nNavCalendarSplitterDistance;
        }

        /// <summary>
        /// Works as a toggle. From a normal layout, for example 65 with no pending restore, it
        /// saves 65 and goes to 100; clicking again restores 65. From maximized (0) it goes
        /// straight to 100 and keeps the percent already saved.
        /// </summary>
        private void MinimizeList() {
            if (this.m_nRestoredPercentTop == 0 || this.m_nPercentTop == 0) {
                this.m_bResizeNotByUser = true;
                if (this.m_nRestoredPercentTop == 0) {
                    this.m_nRestoredPercentTop = this.m_nPercentTop;
                }
                this.m_nPercentTop = 100;
                this.NordeRixHome_SizeChanged(null, null);
                this.splitContainer1.SplitterDistance = m_nNavCalendarSplitterDistance;
            } else {
                this.RestoreList();
            }
        }

        /// <summary>
        /// Mirror of MinimizeList with 0 as the target. For example, from 65 it saves 65 and goes
        /// to 0; clicking again restores 65. From minimized it goes to 0 and keeps the saved
        /// percent.
        /// </summary>
        private void MaximizeList() {
            if (this.m_nRestoredPercentTop == 0 || this.m_nPercentTop >= 100) {
                this.m_bResizeNotByUser = true;
                if (this.m_nRestoredPercentTop == 0) {
                    this.m_nRestoredPercentTop = this.m_nPercentTop;
                }
                this.m_nPercentTop = 0;
                this.NordeRixHome_SizeChanged(null, null);
            } else {
                this.RestoreList();
            }
        }

        /// <summary>
        /// Any value other than 2, including 3 for daily notes, resolves the first folder.
        /// </summary>
        private MAPIFolder GetCurrentFolder() {
            if (this.m_nActiveFolderButton == 2) {
                return this.GetFolder(this.m_strFolderID2, 2);
            } else {
                return this.GetFolder(this.m_strFolderID1, 1);
            }
        }

        /// <summary>
        /// Only note-class folders are checked with OutlookHelper.IsInfinotesFolder; any other
        /// class is returned unchanged.
        /// </summary>
        private string _FolderMessageClass(MAPIFolder folder) {
            string s = folder.DefaultMessageClass;

            if (s.StartsWith("IPM.Note.") || s == "IPM.Note") {
                try {
                    if (OutlookHelper.IsInfinotesFolder(folder.EntryID)) {
                        s = "IPM.Note.Infinotes";	// it may or may not be, but the match will always work.
                    }
                } catch {}
            }

            return s;
        }

        #endregion

        #region event handlers

        /// <summary>
        /// The folder buttons resolve the stored ID again. A fallback may pick a different folder,
        /// and its EntryID replaces the stored one. The other buttons act on the current list.
        /// </summary>
        private void BottomToolbar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e) {
            if (e.Button == this.FolderButton1) {
                MAPIFolder folder = this.GetFolder(this.m_strFolderID1, 1);
                this.m_strFolderID1 = folder.EntryID;
                this.m_nActiveFolderButton = 1;
                this.SetFolder(folder, this.FolderButton1, true, false);
            } else if (e.Button == this.FolderButton2) {
                MAPIFolder folder = this.GetFolder(this.m_strFolderID2, 2);
                this.m_strFolderID2 = folder.EntryID;
                this.m_nActiveFolderButton = 2;
                this.SetFolder(folder, this.FolderButton2, true, false);
            } else if (e.Button == this.DailyNotesButton) {
                this.m_nActiveFolderButton = 3;
                this.SetFolder(null, this.DailyNotesButton, true, false);
            } else if (e.Button == this.NewButton) {
                this.ListAndPreview.NewItem();
            } else if (e.Button == this.MoveItemButton) {
                this.ListAndPreview.MoveItem();
            } else if (e.Button == this.DeleteItemButton) {
                this.ListAndPreview.Delete();
            } else if (e.Button == this.FindButton) {
                this.ListAndPreview.PopupFind();
            } else if (e.Button == this.PrintButton) {
                this.ListAndPreview.PrintItem();
            } else if (e.Button == this.ReplyButton) {
                this.ListAndPreview.Reply();
            } else if (e.Button == this.ReplyAllButton) {
                this.ListAndPreview.ReplyAll();
            } else if (e.Button == this.ForwardButton) {
                this.ListAndPreview.Forward();
            } else if (e.Button == this.SendReceiveButton) {
                this.ListAndPreview.SendAndReceive();
            } else if (e.Button == this.PreviewButton) {
                this.ListAndPreview.TogglePreview();
            }
        }

        /// <summary>
        /// Keeps the list as wide as its panel. It does nothing before LoadTimer_Tick has created
        /// the list.
        /// </summary>
        private void BottomPanel_SizeChanged(object sender, System.EventArgs e){
            if (this.ListAndPreview != null) {
                this.ListAndPreview.Width = this.BottomPanel.Width;
            }
        }

        private void RefreshTaskPad() {
            this.TaskPad.LoadTaskList();
        }

        /// <summary>
        /// Changes the date only when the pad's view differs from the request. A daily view is set
        /// to today, and the master view is set to OutlookHelper.NULL_DATE. So going back to daily
        /// shows today, not the navigator's date.
        /// </summary>
        private void ChangeDailyMasterView(bool bDaily) {
            if (this.TaskPad.IsDaily() != bDaily) {
                if (bDaily) {
                    this.TaskPad.CurrentDate = System.DateTime.Today;
                } else {
                    this.TaskPad.CurrentDate = OutlookHelper.NULL_DATE;
                }
            }
        }

        /// <summary>
        /// Clicking a toggle button that is already pushed would release it, so a repeat request
        /// pushes it again and stops. LoadTimer_Tick passes a null e; that call always finds a mode
        /// different from Unknown, so e is never read. The default branch handles Daily and any
        /// other stored value, turning the mode into Daily_Tasks.
        /// </summary>
        private void ChangeTaskPadDisplay(TasksAndProjectsAreaViewMode mode, System.Windows.Forms.ToolBarButtonClickEventArgs e) {
            if (fCurrentTasksAndProjectsAreaViewMode == mode) {
                e.Button.Pushed = true;
                return;
            }

            fCurrentTasksAndProjectsAreaViewMode = mode;
            // Both pads are emptied before either is shown, so the hidden pad holds no stale data.
            ProjectPad.Clear();
            TaskPad.Clear();

            switch (mode) {
                case TasksAndProjectsAreaViewMode.Master_Tasks:
                    DailyButton.Pushed = false;
                    MasterButton.Pushed = true;
                    ProjectButton.Pushed = false;
                    // Moving overdue tasks to today is offered only in the daily view.
                    OverdueButton.Enabled = false;
                    TaskCategory.BringToFront();
                    TaskPad.BringToFront();
                    ChangeDailyMasterView(false);
                    RefreshTaskPad();
                    break;
                case TasksAndProjectsAreaViewMode.Projects:
                    DailyButton.Pushed = false;
                    MasterButton.Pushed = false;
                    ProjectButton.Pushed = true;
                    OverdueButton.Enabled = false;
                    // TaskCategory and comboProjects sit at the same spot (150, 4); whichever is
                    // brought to front is the one visible.
                    comboProjects.BringToFront();
                    ProjectPad.BringToFront();
                    ProjectPad.OpenProject(comboProjects.CurrentProjectID, comboProjects.CurrentName);
                    break;
                default:
                    fCurrentTasksAndProjectsAreaViewMode = TasksAndProjectsAreaViewMode.Daily_Tasks;
                    DailyButton.Pushed = true;
                    MasterButton.Pushed = false;
                    ProjectButton.Pushed = false;
                    OverdueButton.Enabled = true;
                    TaskCategory.BringToFront();
                    TaskPad.BringToFront();
                    ChangeDailyMasterView(true);
                    RefreshTaskPad();
                    break;
            }
                              

            // Stores the mode actually applied, so an unknown stored value is saved back as
            // Daily_Tasks.
            RegistryHelper.SetIntUserValue("CurrentTasksAndProjectsAreaViewMode", (int)fCurrentTasksAndProjectsAreaViewMode);
        }


        /// <summary>
        /// Failures are reported and not thrown on, so a project that will not open leaves the pad
        /// as it was.
        /// </summary>
        private void comboProjects_ProjectChanged(object sender, NordeRixSuiteForms.Outliner.ProjectCombo.ProjectChangedEventArgs e) {
            try {
                Cursor.Current = Cursors.WaitCursor;
                this.ProjectPad.OpenProject(e.ProjectID, e.Name);
                Cursor.Current = Cursors.Default;
            } catch (System.Exception ex) {
                NordeRixSuiteAddIn.ErrorReporting.ReportErrorToGarviria(ex, String.Format("Failed to open project '{0}'", e.Name));
            }
        }

        private void TaskCategory_SelectionChangeCommitted(object sender, System.EventArgs e) {
            string oldCategory = this.TaskPad.Category;

            // Entry 0 is "<All Categories>", which removes the filter. The reload and the registry
            // write happen only when the category actually changes.
            if (this.TaskCategory.SelectedIndex == 0) {
                this.TaskPad.Category = null;
            } else {
                this.TaskPad.Category = this.TaskCategory.SelectedItem.ToString();
            }
            if (this.TaskPad.Category != oldCategory) {
                this.RefreshTaskPad();
                RegistryHelper.SetStringUserValue("TaskPadCategoryFilter", TaskPad.Category);
            }
        }

        /// <summary>
        /// Rebuilt on each drop-down so new master categories appear. false keeps the pad's current
        /// filter.
        /// </summary>
        private void TaskCategory_DropDown(object sender, System.EventArgs e) {
            this.UpdateCategoryDropdown(false);
        }

        private void TaskToolbar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e) {
            if (e.Button == this.DailyButton) {
                ChangeTaskPadDisplay(TasksAndProjectsAreaViewMode.Daily_Tasks, e);
            } else if (e.Button == this.MasterButton) {
                ChangeTaskPadDisplay(TasksAndProjectsAreaViewMode.Master_Tasks, e);
            } else if (e.Button == this.ProjectButton) {
                ChangeTaskPadDisplay(TasksAndProjectsAreaViewMode.Projects, e);
            } else if (e.Button == this.QPButton) {
                // Quick Prioritize may change tasks, so the pad is reloaded afterwards.
                Connect.LaunchQuickPrioritize();
                this.RefreshTaskPad();
            } else if (e.Button == this.OverdueButton) {
                Cursor.Current = Cursors.WaitCursor;
                this.TaskPad.MoveOverdueTasksToToday();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// The drop-down arrow opens Outlook's folder picker. Cancelling returns null, which leaves
        /// the button, ID and list unchanged.
        /// </summary>
        private void BottomToolbar_ButtonDropDown(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e) {
            if (e.Button == this.FolderButton1) {
                Microsoft.Office.Interop.Outlook.MAPIFolder folder = Connect.OutlookNamespace.PickFolder();
                if (folder != null) {
                    this.m_strFolderID1 = folder.EntryID;
                    this.m_nActiveFolderButton = 1;
                    this.SetFolder(folder, FolderButton1, true, false);
                }
            } else if (e.Button == this.FolderButton2) {
                Microsoft.Office.Interop.Outlook.MAPIFolder folder = Connect.OutlookNamespace.PickFolder();
                if (folder != null) {
                    this.m_strFolderID2 = folder.EntryID;
                    this.m_nActiveFolderButton = 2;
                    this.SetFolder(folder, this.FolderButton2, true, false);
                }
            }
        }

        private void NordeRixHome_SizeChanged(object sender, System.EventArgs e){
            // Integer math, multiplied before divided. For example, a 656-pixel panelMain at 65%
            // gives 656 × 35 / 100 = 229 pixels for the bottom. At 100% it gives 0, which is
            // raised to 35 so the toolbar stays visible.
            this.BottomPanel.Height = this.panelMain.Height * (100 - this.m_nPercentTop) / 100;
            if (this.BottomPanel.Height < 35) {
                this.BottomPanel.Height = 35;
            }

            // For example, a width of 756 at 50% gives CalendarPanel 378 pixels; the task panel
            // fills the rest.
            this.CalendarPanel.Width = this.panelTaskAndCalendar.Width * this.m_nPercentCalendar / 100;

            this.SetMinimizeMaximizeButtons();
        }

        private void TopBottomSplitter_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e){
            // Inverse of NordeRix Home_SizeChanged, with integer rounding. For example, bottom 229
            // of 656 gives 22900 / 656 = 34, so the top becomes 66, not the 65 that was set.
            this.m_nPercentTop = 100 - this.BottomPanel.Height * 100 / this.panelMain.Height;
            // Only a user drag drops the pending restore and updates the icons. A move made in
            // code keeps them.
            if (!this.m_bResizeNotByUser) {
                this.m_nRestoredPercentTop = 0;
                this.SetMinimizeMaximizeButtons();
            }
            this.m_bResizeNotByUser = false;
        }

        /// <summary>
        /// Rebuilds the list from the master categories with "&lt;All Categories&gt;" first, then
        /// selects the saved filter by name. Only with bUpdateTaskPad is that filter also applied
        /// to the pad, which LoadTimer_Tick asks for once.
        /// </summary>
        private void UpdateCategoryDropdown(bool bUpdateTaskPad) {
            ArrayList categories = OutlookHelper.GetSortedMasterCategoryList();
            
            // the first entry is the all categories option
            this.TaskCategory.Items.Clear();
            this.TaskCategory.Items.Add("<All Categories>");
            this.TaskCategory.Items.AddRange(categories.ToArray());
            string CategoryName = RegistryHelper.GetStringUserValue("TaskPadCategoryFilter", "");
            if (CategoryName != null && CategoryName != "") {
                if (bUpdateTaskPad) {
                    this.TaskPad.Category = CategoryName;
                }
                this.TaskCategory.Text = CategoryName;
            } else {
                this.TaskCategory.SelectedIndex = 0;
            }
        }

        private void LoadTimer_Tick(object sender, System.EventArgs e) {
            // Disabled first so the load never runs twice. LockWindowUpdate stops painting while
            // the controls are rebuilt, and bLocked makes sure it is released once on both the
            // normal path and the error path.
            this.LoadTimer.Enabled = false;
            bool bLocked = true;
            Win32.LockWindowUpdate(this.Handle);
            try {
                if (this.m_nCalendars < 1){
                    this.m_nCalendars = 1;
                }
                this.NavCalendar.FirstDayOfWeek = Day.Default;
                this.NavCalendar.Visible = true;

                // Measures one month and then two. The difference is the height one extra month
                // adds, and nDecrement is the fixed part (title and borders) that is not repeated.
                // With n months the height is nDecrement + n × month, so the splitter distance
                // below is exactly n months. For example, a 142-pixel month with 2 calendars gives
                // 284.
                this.NavCalendar.CalendarDimensions = new Size(1, 1);
                int HeightOne = this.NavCalendar.Height;

                this.NavCalendar.CalendarDimensions = new Size(1, 2);
                int HeightTwo = this.NavCalendar.Height;

                s_nOneNavCalendarHeight = HeightTwo - HeightOne;
                int nDecrement = HeightOne - s_nOneNavCalendarHeight;

                this.NavCalendar.CalendarDimensions = new Size(1, this.m_nCalendars);
                panelNavCalendar.Height = this.NavCalendar.Height;
                this.panelNavCalendarAndQuote.Width = this.NavCalendar.Width;

                this.m_nNavCalendarSplitterDistance = this.NavCalendar.Height - nDecrement;

                // The distance is not set when the top area is collapsed at 0%. SplitterIncrement
                // makes drags move in whole months.
                if (this.m_nPercentTop > 0){
                    this.splitContainer1.SplitterDistance = m_nNavCalendarSplitterDistance;
                }
                this.splitContainer1.SplitterIncrement = s_nOneNavCalendarHeight;
                
                this.ListAndPreview = new ListAndPreview(false);
                this.BottomPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
                    this.ListAndPreview});
                // Index 0 is the front of the z-order. A docked control at the front is laid out
                // last, so the Fill list takes only the space the top-docked toolbar strip leaves.
                this.BottomPanel.Controls.SetChildIndex(this.ListAndPreview, 0);
                this.ListAndPreview.Dock = System.Windows.Forms.DockStyle.Fill;
                this.ListAndPreview.Location = new System.Drawing.Point(0, 27);
                this.ListAndPreview.Name = "ListAndPreview";
                this.ListAndPreview.Size = new System.Drawing.Size(928, 237);
                this.ListAndPreview.TabIndex = 17;
                this.ListAndPreview.SelectionChangedEvent += new ListAndPreview.SelectionChangedDelegate(ListSelectionChanged);

                // A stored value outside 1 to 3 falls back to the first folder button.
                if (this.m_nActiveFolderButton < 1 || this.m_nActiveFolderButton > 3) {
                    this.m_nActiveFolderButton = 1;
                }

                // The first attempt lets the list raise errors. If resolving or showing the folder
                // fails, the Inbox is used with errors suppressed, and its ID replaces the stored
                // one. Both buttons are set up, but only the active one is activated.
                try {
                    MAPIFolder folder1 = this.GetFolder(this.m_strFolderID1, 1);
                    this.m_strFolderID1 = folder1.EntryID;
                    this.SetFolder(folder1, this.FolderButton1, this.m_nActiveFolderButton == 1, true);
                } catch {
                    MAPIFolder folder = Connect.OutlookNamespace.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
                    this.m_strFolderID1 = folder.EntryID;
                    this.SetFolder(folder, this.FolderButton1, this.m_nActiveFolderButton == 1, false);
                }

                try {
                    MAPIFolder folder2 = this.GetFolder(this.m_strFolderID2, 2);
                    this.m_strFolderID2 = folder2.EntryID;
                    this.SetFolder(folder2, this.FolderButton2, this.m_nActiveFolderButton == 2, true);
                } catch {
                    MAPIFolder folder = Connect.OutlookNamespace.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
                    this.m_strFolderID2 = folder.EntryID;
                    this.SetFolder(folder, this.FolderButton2, this.m_nActiveFolderButton == 2, false);
                }

                this.SetFolder(null, this.DailyNotesButton, this.m_nActiveFolderButton == 3, false);

                // The pad starts on today before the project controls and the saved mode are
                // applied.
                this.TaskPad.CurrentDate = System.DateTime.Now.Date;
                this.comboProjects.Initialize();
                this.ProjectPad.Initialize(true);
                // The stored integer is cast without checking; ChangeTaskPadDisplay's default
                // branch turns any unknown value into Daily_Tasks.
                TasksAndProjectsAreaViewMode CurrentTasksAndProjectsAreaViewMode = (TasksAndProjectsAreaViewMode)RegistryHelper.GetIntUserValue("CurrentTasksAndProjectsAreaViewMode", 0);
                ChangeTaskPadDisplay(CurrentTasksAndProjectsAreaViewMode, null);
                UpdateCategoryDropdown(true);
                // ChangeTaskPadDisplay has already loaded the tasks before UpdateCategoryDropdown
                // set the saved category, so this second load applies the filter. The projects
                // view has no category filter.
                if (this.fCurrentTasksAndProjectsAreaViewMode != TasksAndProjectsAreaViewMode.Projects) {
                    this.RefreshTaskPad();
                }

                this.DailyNote.NoteDate = System.DateTime.Now;

                this.Calendar = new Calendar();
                this.CalendarPanel.Controls.Add(this.Calendar);
                this.Calendar.Dock = DockStyle.Fill;
                this.Calendar.Initialize();
                this.InitToolbarColorOnLoad();

                // If the quote cannot be loaded, the label shows an error text in the splitter
                // grey instead of failing the whole load.
                try {
                    this.labelQuote.Text = QuoteHelper.GetQuote();
                } catch {
                    this.labelQuote.ForeColor = Color.FromArgb(203, 203, 203);
                    this.labelQuote.Text = "Error: quote database failed to load";
                }

                // Sizes are applied again now that the list and calendar exist inside their
                // panels.
                NordeRixHome_SizeChanged(null, null);
            } catch (System.Exception ex) {
                // The window is unlocked before the error is reported so the report can be
                // painted. The parent is then asked to destroy this control; the cast requires the
                // parent to be a NordeRixHome.
                if (bLocked) {
                    Win32.LockWindowUpdate(System.IntPtr.Zero);
                    bLocked = false;
                }
                NordeRixSuiteAddIn.ErrorReporting.ReportErrorToGarviria(ex, "An unexpected error occurred loading NordeRix Home.");
                if (this.Parent != null) {
                    ((NordeRixHome)this.Parent).DestroyControl(ex.Message);
                }
            }
            if (bLocked) {
                Win32.LockWindowUpdate(System.IntPtr.Zero);
            }
        }

        /// <summary>
        /// Called from outside to refresh everything: the list selection, the pad for the current
        /// mode and the daily note.
        /// </summary>
        public void UpdatePage() {
            this.ListAndPreview.RefreshSelection();
            if (fCurrentTasksAndProjectsAreaViewMode == TasksAndProjectsAreaViewMode.Projects) {
                this.comboProjects.UpdatePage();
                this.ProjectPad.OpenProject(comboProjects.CurrentProjectID, comboProjects.CurrentName);
            } else {
                this.RefreshTaskPad();
            }
            this.DailyNote.UpdatePage();
            this.MinMaxToolbar.Divider = true; this.MinMaxToolbar.Divider = false;
        }

        /// <summary>
        /// Passes the request on to both view hosts. It needs LoadTimer_Tick to have created them.
        /// </summary>
        public void DeferViewCtl(bool bDefer) {
            this.ListAndPreview.DeferViewCtl(bDefer);
            this.Calendar.DeferViewCtl(bDefer);
        }

        #endregion event handlers

        #region drag and drop

        /// <summary>
        /// A drag counts as appointments only when both private formats RenPrivateMessages and
        /// RenPrivateAppointment are present.
        /// </summary>
        public bool IsOVCAppt(System.Windows.Forms.DragEventArgs e) {
            if (e.Data.GetDataPresent("RenPrivateMessages", false) && e.Data.GetDataPresent("RenPrivateAppointment")) {
                return(true);
            }
            return(false);
        }

        /// <summary>
        /// The items are not read from the drag data. The current selection of the calendar's view
        /// list is taken to be the dragged appointments and is copied from the 1-based Outlook
        /// collection into a 0-based array.
        /// </summary>
        public Microsoft.Office.Interop.Outlook.AppointmentItem[] GetOVCAppt(System.Windows.Forms.DragEventArgs e) {
            AppointmentItem[] appts = null;

            if (!this.IsOVCAppt(e)) {
                return(null);
            }
            Microsoft.Office.Interop.Outlook.Selection oSelection = (Microsoft.Office.Interop.Outlook.Selection)this.Calendar.List.Selection;
            int count = oSelection.Count;
            appts = new AppointmentItem[count];
            for (int i=1;i<=count;i++) {
                Microsoft.Office.Interop.Outlook.AppointmentItem appt = (Microsoft.Office.Interop.Outlook.AppointmentItem)oSelection[i];
                appts[i-1] = appt;
                string s = appt.Subject.ToString();

                if (e.Data.GetDataPresent(System.Windows.Forms.DataFormats.Text)){
                    string s2 = e.Data.GetData(System.Windows.Forms.DataFormats.Text).ToString();
                }
            }
            return(appts);
        }

        /// <summary>
        /// Refused unless the active folder's class starts with "IPM.". A drag counts as mail or
        /// notes when it has RenPrivateMessages but not the appointment format.
        /// </summary>
        public bool IsOVCMailNote(System.Windows.Forms.DragEventArgs e) {
            if (!this.m_strDefaultMessageClass.StartsWith("IPM.") && this.m_strDefaultMessageClass != "IPM.*") {
                return(false);
            }
            if (e.Data.GetDataPresent("RenPrivateMessages", false) && !e.Data.GetDataPresent("RenPrivateAppointment")) {
                return(true);
            }
            return(false);
        }

        /// <summary>
        /// Like GetOVCAppt, this takes the list's current selection instead of the drag data. The
        /// Selection object is released after copying; the items themselves are left for the caller
        /// to release.
        /// </summary>
        public object[] GetOVCMailNote(System.Windows.Forms.DragEventArgs e) {
            object[] objs = null;

            if (!this.IsOVCMailNote(e)) {
                return(null);
            }
            Microsoft.Office.Interop.Outlook.Selection oSelection = (Microsoft.Office.Interop.Outlook.Selection)this.ListAndPreview.Selection();
            int count = oSelection.Count;
            objs = new object[count];
            for (int i=1;i<=count;i++) {
                objs[i-1] = oSelection[i];
            }
            Connect.CleanlyReleaseComObject(oSelection);
            return(objs);
        }

        /// <summary>
        /// Shared by enter, over and drop. Without bDrop it only reports an effect. The target day
        /// is today for the "Go to Today" label, or the day under the mouse on the navigator.
        /// Formats are tried in order (appointments, mail or notes, task IDs, plain text), and the
        /// first match wins.
        /// </summary>
        private System.Windows.Forms.DragDropEffects NavCalendarHelper_Drag(object sender, bool bDrop, bool overToday, System.Windows.Forms.DragEventArgs e) {
            bool bSuccess = false;
            System.DateTime thedate;

            if (overToday) {
                thedate = System.DateTime.Today;
                bSuccess = true;
            } else {
                bSuccess = NavCalendar.MyHitTest(this.NavCalendar.PointToClient(Control.MousePosition), out thedate);
            }

            if (bSuccess) {
                if (this.IsOVCAppt(e)) {
                    if (bDrop) {
                        Microsoft.Office.Interop.Outlook.AppointmentItem[] apptarray = this.GetOVCAppt(e);
                        foreach (AppointmentItem appt in apptarray) {
                            // Only the date changes; the start's time of day is kept. For example,
                            // an appointment at 09:30 lands at 09:30 on the dropped day.
                            appt.Start = new System.DateTime(thedate.Year, thedate.Month, thedate.Day, appt.Start.Hour, appt.Start.Minute, appt.Start.Second);
                            appt.Save();
                        }
                    }
                    return(System.Windows.Forms.DragDropEffects.Copy);
                }
                if (this.IsOVCMailNote(e)) {
                    if (bDrop) {
                        object[] notearray = this.GetOVCMailNote(e);
                        foreach (object note in notearray) {
                            bool ismail = note is Microsoft.Office.Interop.Outlook.MailItem;
                            bool isnote = note is Microsoft.Office.Interop.Outlook.NoteItem;
                            if (ismail) {
                                // Only mail and notes become tasks on the target day. Every item,
                                // including ones of other types, is released after its turn.
                                OutlookHelper.CreateTaskFromMail((Microsoft.Office.Interop.Outlook.MailItem)note, thedate);
                            } else if (isnote) {
                                OutlookHelper.CreateTaskFromNote((Microsoft.Office.Interop.Outlook.NoteItem)note, thedate);
                            }
                            Connect.CleanlyReleaseComObject(note);
                        }
                        this.RefreshTaskPad();
                    }
                    return(System.Windows.Forms.DragDropEffects.Copy);
                }

                // check for dragged tasks
                string[] itemArray = null;
                MAPIFolder folder = Connect.OutlookNamespace.GetDefaultFolder(OlDefaultFolders.olFolderTasks);
                // GetFCTaskDataObject fills itemArray with task entry IDs when the drag carries
                // them for the default task store.
                if (HomePageHelper.GetFCTaskDataObject(e.Data, ref itemArray, folder.StoreID)) {
                    if (bDrop) {
                        foreach (string strItemId in itemArray) {
                            TaskItem pOneTask = (TaskItem)Connect.OutlookNamespace.GetItemFromID(strItemId, folder.StoreID);
                            // The new due date is the dropped day at the task's start time. When a
                            // start is set, the start-to-due span is kept. For example, a start 2
                            // days before the due date becomes 2 days before the new due date.
                            System.DateTime tempdate = new System.DateTime(thedate.Year, thedate.Month, thedate.Day, pOneTask.StartDate.Hour, pOneTask.StartDate.Minute, pOneTask.StartDate.Second);
                            if (pOneTask.StartDate != OutlookHelper.NULL_DATE) {
                                TimeSpan diff = pOneTask.DueDate - pOneTask.StartDate;
                                pOneTask.StartDate = tempdate - diff;
                            }
                            pOneTask.DueDate = tempdate;
                            // Completed tasks also get their completion date moved to the new day.
                            if (pOneTask.Complete) {
                                pOneTask.DateCompleted = tempdate;
                            }
                            pOneTask.Save();
                        }
                        this.RefreshTaskPad();

                    }
                    // Tasks report Move; every other accepted source reports Copy.
                    return System.Windows.Forms.DragDropEffects.Move;
                }

                // check for text
                if (e.Data.GetDataPresent(System.Windows.Forms.DataFormats.Text)) {
                    string txt = e.Data.GetData(System.Windows.Forms.DataFormats.Text).ToString();
                    if (bDrop) {
                        OutlookHelper.CreateTaskFromText(txt, thedate);
                        this.RefreshTaskPad();
                    }
                    return(System.Windows.Forms.DragDropEffects.Copy);
                }
            }
            // Returned when the hit test finds no day or no known format is present, which refuses
            // the drop.
            return(System.Windows.Forms.DragDropEffects.None);
        }

        /// <summary>
        /// Enter and over only compute the effect; changes happen in the DragDrop handlers.
        /// </summary>
        private void NavCalendar_DragEnter(object sender, System.Windows.Forms.DragEventArgs e) {
            e.Effect = this.NavCalendarHelper_Drag(sender, false, false, e);
        }

        private void NavCalendar_DragOver(object sender, System.Windows.Forms.DragEventArgs e) {
            e.Effect = this.NavCalendarHelper_Drag(sender, false, false, e);
        }

        private void NavCalendar_DragDrop(object sender, System.Windows.Forms.DragEventArgs e) {
            e.Effect = this.NavCalendarHelper_Drag(sender, true, false, e);
        }

        private void NavCalendar_DragLeave(object sender, System.EventArgs e) {
        }

        /// <summary>
        /// The "Go to Today" label uses the same logic with today as the target day.
        /// </summary>
        private void NavCalendarToday_DragDrop(object sender, System.Windows.Forms.DragEventArgs e) {
            e.Effect = this.NavCalendarHelper_Drag(sender, true, true, e);
        }

        private void NavCalendarToday_DragEnter(object sender, System.Windows.Forms.DragEventArgs e) {
            e.Effect = this.NavCalendarHelper_Drag(sender, false, true, e);
        }

        private void NavCalendarToday_DragLeave(object sender, System.EventArgs e) {
        }

        private void NavCalendarToday_DragOver(object sender, System.Windows.Forms.DragEventArgs e) {
            e.Effect = this.NavCalendarHelper_Drag(sender, false, true, e);
        }

        /// <summary>
        /// Moving the navigator in code does not raise DateSelected, so the page date is
        /// synchronised explicitly.
        /// </summary>
        private void NavCalendarToday_Click(object sender, System.EventArgs e) {
            this.NavCalendar.SetDate(System.DateTime.Today);

            SetHomePageDate();
        }

        /// <summary>
        /// Skips the element at index 0. For example, four values give three strings taken from
        /// indexes 1 to 3.
        /// </summary>
        private string[] ConvertToStringArray(System.Array values) {
            string[] theArray = new string[values.Length - 1];
            for (int i=1;i<values.Length;i++) {
                theArray[i-1] = values.GetValue(i).ToString();
            }
            return theArray;
        }

        /// <summary>
        /// Paints neither background nor foreground, so it covers other controls without drawing
        /// over them while it takes their drag events.
        /// </summary>
        private class TransparentPanel : System.Windows.Forms.Panel {
            public TransparentPanel() : base() {
                this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);
            }

            protected override void OnPaint(System.Windows.Forms.PaintEventArgs pea) {
            }

            protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs pea) {
            }
        }

        /// <summary>
        /// Matches CalendarPanel's bounds at the moment the drag starts; later layout changes are
        /// not followed.
        /// </summary>
        private void DragApptPanel_ToggleDrag(bool bDragging) {
            if (bDragging) {
                this.DragApptPanel.Visible = true;
                this.DragApptPanel.Invalidate();
                this.DragApptPanel.Location = this.CalendarPanel.Location;
                this.DragApptPanel.Size = this.CalendarPanel.Size;
                this.DragApptPanel.Width = this.CalendarPanel.Width;
            } else {
                this.DragApptPanel.Visible = false;
            }
        }
        /// <summary>
        /// BottomPanel is invalidated as well, so it repaints under the overlay that draws nothing
        /// itself.
        /// </summary>
        private void DragEmailNotePanel_ToggleDrag(bool bDragging) {
            if (bDragging) {
                this.DragEmailNotePanel.Visible = true;
                this.BottomPanel.Invalidate();
                this.DragEmailNotePanel.Invalidate();
                this.DragEmailNotePanel.Location = this.BottomPanel.Location;
                this.DragEmailNotePanel.Size = this.BottomPanel.Size;
            } else {
                this.DragEmailNotePanel.Visible = false;
            }
        }


        // extra drop container
        private System.Windows.Forms.DragDropEffects DragApptPanelHelper_Drag(object sender, bool bDrop, System.Windows.Forms.DragEventArgs e) {
            string[] itemArray = null;
            MAPIFolder folder = Connect.OutlookNamespace.GetDefaultFolder(OlDefaultFolders.olFolderTasks);

            if (HomePageHelper.GetFCTaskDataObject(e.Data, ref itemArray, folder.StoreID)) {
                if (bDrop) {
                    foreach (string strItemId in itemArray) {
                        Garviria.Data.Row row = OutlookHelper.GetItemProperties(strItemId, new FieldId[] {MapiFields.Field_PR_SUBJECT, MapiFields.Field_PR_BODY});
                        AppointmentItem pOneAppt = (AppointmentItem)Connect.ApplicationObject.CreateItem(OlItemType.olAppointmentItem);
                        pOneAppt.Subject = row.GetField(MapiFields.Field_PR_SUBJECT, "");
                        pOneAppt.Body = row.GetField(MapiFields.Field_PR_BODY, "");
                        System.DateTime thedate = System.DateTime.Now;
                        System.DateTime newTime = new System.DateTime(thedate.Year, thedate.Month, thedate.Day, thedate.Hour, 0, 0, 0);
                        if (thedate.Minute > 0) newTime = newTime.AddHours(1);
                        pOneAppt.Start = newTime;
                        pOneAppt.End = newTime + new System.TimeSpan(0, 1, 0, 0, 0);
                        pOneAppt.Display(false);
                    }
                    return System.Windows.Forms.DragDropEffects.Copy;
                }
                // While hovering, task drags report Move; the drop reports Copy.
                return System.Windows.Forms.DragDropEffects.Move;
            }
            return System.Windows.Forms.DragDropEffects.None;
        }

        private void DragApptPanel_DragEnter(object sender, System.Windows.Forms.DragEventArgs e){
            e.Effect = this.DragApptPanelHelper_Drag(sender, false, e);
        }
        private void DragApptPanel_DragOver(object sender, System.Windows.Forms.DragEventArgs e){
            e.Effect = this.DragApptPanelHelper_Drag(sender, false, e);
        }
        private void DragApptPanel_DragDrop(object sender, System.Windows.Forms.DragEventArgs e){
            e.Effect = this.DragApptPanelHelper_Drag(sender, true, e);
        }
        private void DragApptPanel_DragLeave(object sender, System.EventArgs e){
        }

        /// <summary>
        /// Each dropped task becomes a new list item through ListAndPreview.DropNewItem, with the
        /// task's subject and a body header built from the task.
        /// </summary>
        private System.Windows.Forms.DragDropEffects DragEmailPanelHelper_Drag(object sender, bool bDrop, System.Windows.Forms.DragEventArgs e) {
            string[] itemArray = null;
            MAPIFolder folder = Connect.OutlookNamespace.GetDefaultFolder(OlDefaultFolders.olFolderTasks);

            if (HomePageHelper.GetFCTaskDataObject(e.Data, ref itemArray, folder.StoreID)) {
                if (bDrop) {
                    foreach (string strItemId in itemArray) {
                        TaskItem pOneTask = (TaskItem)Connect.OutlookNamespace.GetItemFromID(strItemId, folder.StoreID);
                        this.ListAndPreview.DropNewItem(pOneTask.Subject, HomePageHelper.BodyHeaderOfTask(pOneTask));
                    }
                    return System.Windows.Forms.DragDropEffects.Copy;
                }
                return System.Windows.Forms.DragDropEffects.Move;
            }
            return System.Windows.Forms.DragDropEffects.None;
        }

        private void DragEmailNotePanel_DragEnter(object sender, System.Windows.Forms.DragEventArgs e){
            e.Effect = this.DragEmailPanelHelper_Drag(sender, false, e);
        }
        private void DragEmailNotePanel_DragOver(object sender, System.Windows.Forms.DragEventArgs e){
            e.Effect = this.DragEmailPanelHelper_Drag(sender, false, e);
        }
        private void DragEmailNotePanel_DragDrop(object sender, System.Windows.Forms.DragEventArgs e){
            e.Effect = this.DragEmailPanelHelper_Drag(sender, true, e);
        }
        private void DragEmailNotePanel_DragLeave(object sender, System.EventArgs e){
        }

        /// <summary>
        /// Public, with the same shape as the other helpers. The sources are tried in order (task
        /// IDs, appointments, mail or notes, text), and each dropped item is written to
        /// DailyNote.BodyText. Hovering reports Move and a drop reports Copy.
        /// </summary>
        public System.Windows.Forms.DragDropEffects DailyNoteHelper_Drag(object sender, bool bDrop, ref System.Windows.Forms.DragEventArgs e) {
            string[] itemArray = null;
            MAPIFolder folder = Connect.OutlookNamespace.GetDefaultFolder(OlDefaultFolders.olFolderTasks);

            if (HomePageHelper.GetFCTaskDataObject(e.Data, ref itemArray, folder.StoreID)) {
                if (bDrop) {
                    foreach (string strItemId in itemArray) {
                        TaskItem pOneTask = (TaskItem)Connect.OutlookNamespace.GetItemFromID(strItemId, folder.StoreID);
                        this.DailyNote.BodyText = HomePageHelper.BodyHeaderOfTask(pOneTask);
                    }
                    return System.Windows.Forms.DragDropEffects.Copy;
                }
                return System.Windows.Forms.DragDropEffects.Move;
            }
            // Appointments come from the calendar's current selection, as in GetOVCAppt.
            if (this.IsOVCAppt(e)) {
                if (bDrop) {
                    Microsoft.Office.Interop.Outlook.AppointmentItem[] apptarray = this.GetOVCAppt(e);
                    foreach (AppointmentItem appt in apptarray) {
                        this.DailyNote.BodyText = HomePageHelper.BodyHeaderOfAppt(appt);
                    }
                    return(System.Windows.Forms.DragDropEffects.Copy);
                }
                return(System.Windows.Forms.DragDropEffects.Move);
            }

            // Refused while the notes themselves are active, because IsOVCMailNote needs an IPM
            // folder class.
            if (this.IsOVCMailNote(e)) {
                if (bDrop) {
                    object[] notearray = this.GetOVCMailNote(e);
                    foreach (object note in notearray) {
                        bool ismail = note is Microsoft.Office.Interop.Outlook.MailItem;
                        bool isnote = note is Microsoft.Office.Interop.Outlook.NoteItem;
                        if (ismail) {
                            this.DailyNote.BodyText = HomePageHelper.BodyHeaderOfMail((Microsoft.Office.Interop.Outlook.MailItem)note);
                        } else if (isnote) {
                            this.DailyNote.BodyText = HomePageHelper.BodyHeaderOfNote((Microsoft.Office.Interop.Outlook.NoteItem)note);
                        }
                        Connect.CleanlyReleaseComObject(note);
                    }
                    return(System.Windows.Forms.DragDropEffects.Copy);
                }
                return(System.Windows.Forms.DragDropEffects.Move);
            }
            if (e.Data.GetDataPresent(System.Windows.Forms.DataFormats.Text)) {
                string txt = e.Data.GetData(System.Windows.Forms.DataFormats.Text).ToString();
                if (bDrop) {
                    this.DailyNote.BodyText = txt;
                    return(System.Windows.Forms.DragDropEffects.Copy);
                }
                return(System.Windows.Forms.DragDropEffects.Move);
            }
            return(System.Windows.Forms.DragDropEffects.None);
        }

        #endregion drag and drop

        #region Min/Max buttons
        /// <summary>
        /// Each button toggles through MinimizeList or MaximizeList, which handle the restore
        /// state.
        /// </summary>
        private void MinMaxToolbar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e) {
            if (e.Button == this.MinimizeButton) {
                this.MinimizeList();
            } else if (e.Button == this.MaximizeButton) {
                this.MaximizeList();
            }
        }
        #endregion
        
        #region testing XML
        /// <summary>
        /// Answers the testing message like the page's own WndProc, writing a fixed XML description
        /// into the window given in WParam.
        /// </summary>
        private class Panel_NavCalendar : System.Windows.Forms.Panel {
            protected override void WndProc(ref System.Windows.Forms.Message m) {
                if ((uint)m.Msg == NordeRixHomeCached.s_msgNordeRixTesting) {
                    string strstate = this.GetXml();
                    Win32.SetWindowText(m.WParam, strstate);
                    m.Result = (System.IntPtr)1;
                    return;
                }
                base.WndProc(ref m);
            }
            public string GetXml() {
                string xml;
                xml =  "<NordeRix WindowID=\"Panel_NavCalendar\" ";

                xml += "> \n";

                xml += "</NordeRix>";
                return xml;
            }
        }

        /// <summary>
        /// Same testing reply as the other panels, with the window id "Calendar".
        /// </summary>
        private class Panel_Calendar : System.Windows.Forms.Panel {
            protected override void WndProc(ref System.Windows.Forms.Message m) {
                if ((uint)m.Msg == NordeRixHomeCached.s_msgNordeRixTesting) {
                    string strstate = this.GetXml();
                    Win32.SetWindowText(m.WParam, strstate);
                    m.Result = (System.IntPtr)1;
                    return;
                }
                base.WndProc(ref m);
            }
            public string GetXml() {
                string xml;
                xml =  "<NordeRix WindowID=\"Calendar\" ";

                xml += "> </NordeRix>";
                return xml;
            }
        }

        /// <summary>
        /// Same testing reply, with the window id "Note".
        /// </summary>
        private class Panel_Note : System.Windows.Forms.Panel {
            protected override void WndProc(ref System.Windows.Forms.Message m) {
                if ((uint)m.Msg == NordeRixHomeCached.s_msgNordeRixTesting) {
                    string strstate = this.GetXml();
                    Win32.SetWindowText(m.WParam, strstate);
                    m.Result = (System.IntPtr)1;
                    return;
                }
                base.WndProc(ref m);
            }
            public string GetXml() {
                string xml;
                xml =  "<NordeRix WindowID=\"Note\" ";

                xml += "> </NordeRix>";
                return xml;
            }
        }
        
        /// <summary>
        /// Same testing reply, but its XML carries the screen rectangles of the task toolbar
        /// buttons and the project combo.
        /// </summary>
        private class Panel_TaskToolBar : System.Windows.Forms.Panel {
             protected override void WndProc(ref System.Windows.Forms.Message m) {
                if ((uint)m.Msg == NordeRixHomeCached.s_msgNordeRixTesting) {
                    string strstate = this.GetXml();
                    Win32.SetWindowText(m.WParam, strstate);
                    m.Result = (System.IntPtr)1;
                    return;
                }
                base.WndProc(ref m);
            }
            public string GetXml() {
                // Finds the toolbar and the combo by their index in Controls, so the z-order of
                // the children decides which controls are read. Each button rectangle is converted
                // to screen coordinates.
                System.Windows.Forms.ToolBar tbAppts = (System.Windows.Forms.ToolBar)this.Controls[2];
                Rectangle rectDaily = tbAppts.RectangleToScreen(tbAppts.Buttons[0].Rectangle);
                Rectangle rectMaster = tbAppts.RectangleToScreen(tbAppts.Buttons[1].Rectangle);
                Rectangle rectProject = tbAppts.RectangleToScreen(tbAppts.Buttons[2].Rectangle);
                Rectangle rectChangeDue = tbAppts.RectangleToScreen(tbAppts.Buttons[3].Rectangle);
                Rectangle rectQuickPrioritize = tbAppts.RectangleToScreen(tbAppts.Buttons[4].Rectangle);

                NordeRixSuiteForms.Outliner.ProjectCombo comboControl = (this.Controls[0] as NordeRixSuiteForms.Outliner.ProjectCombo) ?? (NordeRixSuiteForms.Outliner.ProjectCombo)this.Controls[1];
                Rectangle rectProjectCombo = comboControl.RectangleToScreen(comboControl.ClientRectangle);

                string xml;
                xml =  "<NordeRix WindowID=\"TaskToolBar\" ";
                xml += "> \r\n";
                xml += String.Format("\t<rcDaily X=\"{0}\" Y=\"{1}\" Width=\"{2}\" Height=\"{3}\"/>\r\n",
                    rectDaily.X, rectDaily.Y, rectDaily.Width, rectDaily.Height);
                xml += String.Format("\t<rcMaster X=\"{0}\" Y=\"{1}\" Width=\"{2}\" Height=\"{3}\"/>\r\n",
                    rectMaster.X, rectMaster.Y, rectMaster.Width, rectMaster.Height);
                xml += String.Format("\t<rcProject X=\"{0}\" Y=\"{1}\" Width=\"{2}\" Height=\"{3}\"/>\r\n",
                    rectProject.X, rectProject.Y, rectProject.Width, rectProject.Height);
                xml += String.Format("\t<rcChangeDue X=\"{0}\" Y=\"{1}\" Width=\"{2}\" Height=\"{3}\"/>\r\n",
                    rectChangeDue.X, rectChangeDue.Y, rectChangeDue.Width, rectChangeDue.Height);
                xml += String.Format("\t<rcProjectCombo X=\"{0}\" Y=\"{1}\" Width=\"{2}\" Height=\"{3}\"/>\r\n",
                    rectProjectCombo.X, rectProjectCombo.Y, rectProjectCombo.Width, rectProjectCombo.Height);
                xml += String.Format("\t<rcQuickPrioritize X=\"{0}\" Y=\"{1}\" Width=\"{2}\" Height=\"{3}\"/>\r\n",
                    rectQuickPrioritize.X, rectQuickPrioritize.Y, rectQuickPrioritize.Width, rectQuickPrioritize.Height);
                xml += "</NordeRix>";
                return xml;
            }
        }
        #endregion testing XML

        #region Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        #region IDE Generated Code

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NordeRixHomeCached));
            this.IconImageList = new System.Windows.Forms.ImageList(this.components);
            this.panelHeader = new System.Windows.Forms.Panel();
            this.Header = new NordeRixSuiteForms.HeaderPanel.NordeRixOutlookHeaderPanel();
            this.LoadTimer = new System.Windows.Forms.Timer(this.components);
            this.panelTopPanel = new System.Windows.Forms.Panel();
            this.DisabledSplitter = new System.Windows.Forms.Splitter();
            this.panelTaskAndCalendar = new System.Windows.Forms.Panel();
            this.TaskPanel = new System.Windows.Forms.Panel();
            this.TaskPad = new NordeRixSuiteForms.Outliner.IxdedorTaskList();
            this.TaskToolBarPanel = new NordeRixHomeCached.Panel_TaskToolBar();
            this.TaskCategory = new System.Windows.Forms.ComboBox();
            this.comboProjects = new NordeRixSuiteForms.Outliner.ProjectCombo();
            this.TaskToolbar = new System.Windows.Forms.ToolBar();
            this.DailyButton = new System.Windows.Forms.ToolBarButton();
            this.MasterButton = new System.Windows.Forms.ToolBarButton();
            this.ProjectButton = new System.Windows.Forms.ToolBarButton();
            this.OverdueButton = new System.Windows.Forms.ToolBarButton();
            this.QPButton = new System.Windows.Forms.ToolBarButton();
            this.TaskToolbar2 = new System.Windows.Forms.ToolBar();
            this.CatSpacer = new System.Windows.Forms.ToolBarButton();
            this.TaskApptSplitter = new System.Windows.Forms.Splitter();
            this.CalendarPanel = new NordeRixHomeCached.Panel_Calendar();
            this.panelNavCalendarAndQuote = new System.Windows.Forms.Panel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.panelNavCalendar = new System.Windows.Forms.Panel();
            this.NavCalendar = new MyMonthCalendar();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.NavCalendarToday = new System.Windows.Forms.Label();
            this.panelQuote = new System.Windows.Forms.Panel();
            this.labelQuote = new System.Windows.Forms.Label();
            this.panelMain = new System.Windows.Forms.Panel();
            this.TopBottomSplitter = new System.Windows.Forms.Splitter();
            this.BottomPanel = new System.Windows.Forms.Panel();
            this.BottomToolbarPanel = new System.Windows.Forms.Panel();
            this.MinMaxToolbar = new System.Windows.Forms.ToolBar();
            this.MinimizeButton = new System.Windows.Forms.ToolBarButton();
            this.MaximizeButton = new System.Windows.Forms.ToolBarButton();
            this.BottomToolbar = new System.Windows.Forms.ToolBar();
            this.FolderButton1 = new System.Windows.Forms.ToolBarButton();
            this.FolderButton2 = new System.Windows.Forms.ToolBarButton();
            this.DailyNotesButton = new System.Windows.Forms.ToolBarButton();
            this.Sep3 = new System.Windows.Forms.ToolBarButton();
            this.NewButton = new System.Windows.Forms.ToolBarButton();
            this.Sep4 = new System.Windows.Forms.ToolBarButton();
            this.FindButton = new System.Windows.Forms.ToolBarButton();
            this.Sep8 = new System.Windows.Forms.ToolBarButton();
            this.MoveItemButton = new System.Windows.Forms.ToolBarButton();
            this.DeleteItemButton = new System.Windows.Forms.ToolBarButton();
            this.Sep5 = new System.Windows.Forms.ToolBarButton();
            this.PrintButton = new System.Windows.Forms.ToolBarButton();
            this.Sep6 = new System.Windows.Forms.ToolBarButton();
            this.ReplyButton = new System.Windows.Forms.ToolBarButton();
            this.ReplyAllButton = new System.Windows.Forms.ToolBarButton();
            this.ForwardButton = new System.Windows.Forms.ToolBarButton();
            this.SendReceiveButton = new System.Windows.Forms.ToolBarButton();
            this.Sep7 = new System.Windows.Forms.ToolBarButton();
            this.PreviewButton = new System.Windows.Forms.ToolBarButton();
            this.NotePanel = new NordeRixHomeCached.Panel_Note();
            this.DailyNote = new DailyNotes();
            this.panelHeader.SuspendLayout();
            this.panelTopPanel.SuspendLayout();
            this.panelTaskAndCalendar.SuspendLayout();
            this.TaskPanel.SuspendLayout();
            this.TaskToolBarPanel.SuspendLayout();
            this.panelNavCalendarAndQuote.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panelNavCalendar.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.panelQuote.SuspendLayout();
            this.panelMain.SuspendLayout();
            this.BottomPanel.SuspendLayout();
            this.BottomToolbarPanel.SuspendLayout();
            this.NotePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // IconImageList
            // 
            this.IconImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("IconImageList.ImageStream")));
            this.IconImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.IconImageList.Images.SetKeyName(0, "");
            this.IconImageList.Images.SetKeyName(1, "");
            this.IconImageList.Images.SetKeyName(2, "");
            this.IconImageList.Images.SetKeyName(3, "");
            this.IconImageList.Images.SetKeyName(4, "");
            this.IconImageList.Images.SetKeyName(5, "");
            this.IconImageList.Images.SetKeyName(6, "");
            this.IconImageList.Images.SetKeyName(7, "");
            this.IconImageList.Images.SetKeyName(8, "");
            this.IconImageList.Images.SetKeyName(9, "");
            this.IconImageList.Images.SetKeyName(10, "");
            this.IconImageList.Images.SetKeyName(11, "");
            this.IconImageList.Images.SetKeyName(12, "");
            this.IconImageList.Images.SetKeyName(13, "");
            this.IconImageList.Images.SetKeyName(14, "");
            this.IconImageList.Images.SetKeyName(15, "");
            this.IconImageList.Images.SetKeyName(16, "");
            this.IconImageList.Images.SetKeyName(17, "");
            this.IconImageList.Images.SetKeyName(18, "");
            this.IconImageList.Images.SetKeyName(19, "");
            this.IconImageList.Images.SetKeyName(20, "");
            this.IconImageList.Images.SetKeyName(21, "");
            this.IconImageList.Images.SetKeyName(22, "");
            this.IconImageList.Images.SetKeyName(23, "");
            this.IconImageList.Images.SetKeyName(24, "");
            this.IconImageList.Images.SetKeyName(25, "");
            this.IconImageList.Images.SetKeyName(26, "");
            this.IconImageList.Images.SetKeyName(27, "");
            this.IconImageList.Images.SetKeyName(28, "");
            this.IconImageList.Images.SetKeyName(29, "");
            this.IconImageList.Images.SetKeyName(30, "");
            this.IconImageList.Images.SetKeyName(31, "");
            this.IconImageList.Images.SetKeyName(32, "");
            this.IconImageList.Images.SetKeyName(33, "");
            this.IconImageList.Images.SetKeyName(34, "");
            this.IconImageList.Images.SetKeyName(35, "");
            this.IconImageList.Images.SetKeyName(36, "");
            this.IconImageList.Images.SetKeyName(37, "");
            // 
            // panelHeader
            // 
            this.panelHeader.Controls.Add(this.Header);
            this.panelHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelHeader.Location = new System.Drawing.Point(0, 0);
            this.panelHeader.Name = "panelHeader";
            this.panelHeader.Size = new System.Drawing.Size(936, 48);
            this.panelHeader.TabIndex = 0;
            // 
            // Header
            // 
            this.Header.AutoScroll = true;
            this.Header.AutoScrollMinSize = new System.Drawing.Size(670, 0);
            this.Header.BackColor = System.Drawing.SystemColors.Window;
            this.Header.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Header.Location = new System.Drawing.Point(0, 0);
            this.Header.Name = "Header";
            this.Header.Size = new System.Drawing.Size(936, 48);
            this.Header.TabIndex = 1;
            // 
            // LoadTimer
            // 
            this.LoadTimer.Tick += new System.EventHandler(this.LoadTimer_Tick);
            // 
            // panelTopPanel
            // 
            this.panelTopPanel.Controls.Add(this.DisabledSplitter);
            this.panelTopPanel.Controls.Add(this.panelTaskAndCalendar);
            this.panelTopPanel.Controls.Add(this.panelNavCalendarAndQuote);
            this.panelTopPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelTopPanel.Location = new System.Drawing.Point(0, 0);
            this.panelTopPanel.Name = "panelTopPanel";
            this.panelTopPanel.Size = new System.Drawing.Size(936, 389);
            this.panelTopPanel.TabIndex = 23;
            // 
            // DisabledSplitter
            // 
            this.DisabledSplitter.BackColor = System.Drawing.SystemColors.Control;
            this.DisabledSplitter.Cursor = System.Windows.Forms.Cursors.VSplit;
            this.DisabledSplitter.Enabled = false;
            this.DisabledSplitter.Location = new System.Drawing.Point(180, 0);
            this.DisabledSplitter.MinExtra = 0;
            this.DisabledSplitter.MinSize = 0;
            this.DisabledSplitter.Name = "DisabledSplitter";
            this.DisabledSplitter.Size = new System.Drawing.Size(3, 389);
            this.DisabledSplitter.TabIndex = 50;
            this.DisabledSplitter.TabStop = false;
            // 
            // panelTaskAndCalendar
            // 
            this.panelTaskAndCalendar.Controls.Add(this.TaskPanel);
            this.panelTaskAndCalendar.Controls.Add(this.TaskApptSplitter);
            this.panelTaskAndCalendar.Controls.Add(this.CalendarPanel);
            this.panelTaskAndCalendar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelTaskAndCalendar.Location = new System.Drawing.Point(180, 0);
            this.panelTaskAndCalendar.Name = "panelTaskAndCalendar";
            this.panelTaskAndCalendar.Size = new System.Drawing.Size(756, 389);
            this.panelTaskAndCalendar.TabIndex = 1;
            // 
            // TaskPanel
            // 
            this.TaskPanel.AllowDrop = true;
            this.TaskPanel.BackColor = System.Drawing.SystemColors.Window;
            this.TaskPanel.Controls.Add(this.TaskPad);
            this.TaskPanel.Controls.Add(this.TaskToolBarPanel);
            this.TaskPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TaskPanel.Location = new System.Drawing.Point(0, 0);
            this.TaskPanel.Name = "TaskPanel";
            this.TaskPanel.Padding = new System.Windows.Forms.Padding(1);
            this.TaskPanel.Size = new System.Drawing.Size(553, 389);
            this.TaskPanel.TabIndex = 22;
            // 
            // TaskPad
            // 
            this.TaskPad.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.TaskPad.Category = null;
            this.TaskPad.CurrentDate = new System.DateTime(((long)(0)));
            this.TaskPad.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TaskPad.Location = new System.Drawing.Point(1, 29);
            this.TaskPad.Name = "TaskPad";
            this.TaskPad.Size = new System.Drawing.Size(551, 359);
            this.TaskPad.TabIndex = 8;
            // 
            // TaskToolBarPanel
            // 
            this.TaskToolBarPanel.BackColor = System.Drawing.SystemColors.Window;
            this.TaskToolBarPanel.Controls.Add(this.TaskCategory);
            this.TaskToolBarPanel.Controls.Add(this.comboProjects);
            this.TaskToolBarPanel.Controls.Add(this.TaskToolbar);
            this.TaskToolBarPanel.Controls.Add(this.TaskToolbar2);
            this.TaskToolBarPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.TaskToolBarPanel.Location = new System.Drawing.Point(1, 1);
            this.TaskToolBarPanel.Name = "TaskToolBarPanel";
            this.TaskToolBarPanel.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.TaskToolBarPanel.Size = new System.Drawing.Size(551, 28);
            this.TaskToolBarPanel.TabIndex = 4;
            // 
            // TaskCategory
            // 
            this.TaskCategory.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.TaskCategory.DropDownWidth = 200;
            this.TaskCategory.Items.AddRange(new object[] {
            "<All Categories>"});
            this.TaskCategory.Location = new System.Drawing.Point(150, 4);
            this.TaskCategory.Name = "TaskCategory";
            this.TaskCategory.Size = new System.Drawing.Size(126, 21);
            this.TaskCategory.TabIndex = 7;
            this.TaskCategory.SelectionChangeCommitted += new System.EventHandler(this.TaskCategory_SelectionChangeCommitted);
            this.TaskCategory.DropDown += new System.EventHandler(this.TaskCategory_DropDown);
            // 
            // comboProjects
            // 
            this.comboProjects.Location = new System.Drawing.Point(150, 4);
            this.comboProjects.Name = "comboProjects";
            this.comboProjects.ShowHidden = false;
            this.comboProjects.Size = new System.Drawing.Size(126, 21);
            this.comboProjects.TabIndex = 7;
            this.comboProjects.ProjectChanged += new NordeRixSuiteForms.Outliner.ProjectCombo.ProjectChangedEventHandler(this.comboProjects_ProjectChanged);
            // 
            // TaskToolbar
            // 
            this.TaskToolbar.AllowDrop = true;
            this.TaskToolbar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.TaskToolbar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.DailyButton,
            this.MasterButton,
            this.ProjectButton,
            this.OverdueButton,
            this.QPButton});
            this.TaskToolbar.Divider = false;
            this.TaskToolbar.Dock = System.Windows.Forms.DockStyle.None;
            this.TaskToolbar.DropDownArrows = true;
            this.TaskToolbar.ImageList = this.IconImageList;
            this.TaskToolbar.Location = new System.Drawing.Point(0, 0);
            this.TaskToolbar.Name = "TaskToolbar";
            this.TaskToolbar.ShowToolTips = true;
            this.TaskToolbar.Size = new System.Drawing.Size(150, 30);
            this.TaskToolbar.TabIndex = 5;
            this.TaskToolbar.TabStop = true;
            this.TaskToolbar.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
            this.TaskToolbar.Wrappable = false;
            this.TaskToolbar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.TaskToolbar_ButtonClick);
            // 
            // DailyButton
            // 
            this.DailyButton.ImageIndex = 14;
            this.DailyButton.Name = "DailyButton";
            this.DailyButton.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.DailyButton.ToolTipText = "View Daily Tasks";
            // 
            // MasterButton
            // 
            this.MasterButton.ImageIndex = 5;
            this.MasterButton.Name = "MasterButton";
            this.MasterButton.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.MasterButton.ToolTipText = "View Master Tasks";
            // 
            // ProjectButton
            // 
            this.ProjectButton.ImageIndex = 36;
            this.ProjectButton.Name = "ProjectButton";
            this.ProjectButton.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.ProjectButton.ToolTipText = "View Active Projects";
            // 
            // OverdueButton
            // 
            this.OverdueButton.ImageIndex = 17;
            this.OverdueButton.Name = "OverdueButton";
            this.OverdueButton.ToolTipText = "Change due dates for overdue daily tasks to today";
            // 
            // QPButton
            // 
            this.QPButton.ImageIndex = 4;
            this.QPButton.Name = "QPButton";
            this.QPButton.ToolTipText = "Quick Prioritize";
            // 
            // TaskToolbar2
            // 
            this.TaskToolbar2.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.TaskToolbar2.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.CatSpacer});
            this.TaskToolbar2.Divider = false;
            this.TaskToolbar2.Dock = System.Windows.Forms.DockStyle.None;
            this.TaskToolbar2.DropDownArrows = true;
            this.TaskToolbar2.ImageList = this.IconImageList;
            this.TaskToolbar2.Location = new System.Drawing.Point(218, 0);
            this.TaskToolbar2.Name = "TaskToolbar2";
            this.TaskToolbar2.ShowToolTips = true;
            this.TaskToolbar2.Size = new System.Drawing.Size(62, 30);
            this.TaskToolbar2.TabIndex = 6;
            this.TaskToolbar2.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
            // 
            // CatSpacer
            // 
            this.CatSpacer.Enabled = false;
            this.CatSpacer.Name = "CatSpacer";
            this.CatSpacer.Text = "WW";
            // 
            // TaskApptSplitter
            // 
            this.TaskApptSplitter.BackColor = System.Drawing.SystemColors.Control;
            this.TaskApptSplitter.Dock = System.Windows.Forms.DockStyle.Right;
            this.TaskApptSplitter.Location = new System.Drawing.Point(553, 0);
            this.TaskApptSplitter.MinExtra = 0;
            this.TaskApptSplitter.MinSize = 0;
            this.TaskApptSplitter.Name = "TaskApptSplitter";
            this.TaskApptSplitter.Size = new System.Drawing.Size(3, 389);
            this.TaskApptSplitter.TabIndex = 21;
            this.TaskApptSplitter.TabStop = false;
            this.TaskApptSplitter.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.TaskApptSplitter_SplitterMoved);
            // 
            // CalendarPanel
            // 
            this.CalendarPanel.BackColor = System.Drawing.SystemColors.Window;
            this.CalendarPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.CalendarPanel.Location = new System.Drawing.Point(556, 0);
            this.CalendarPanel.Name = "CalendarPanel";
            this.CalendarPanel.Padding = new System.Windows.Forms.Padding(1);
            this.CalendarPanel.Size = new System.Drawing.Size(200, 389);
            this.CalendarPanel.TabIndex = 10;
            // 
            // panelNavCalendarAndQuote
            // 
            this.panelNavCalendarAndQuote.BackColor = System.Drawing.SystemColors.Window;
            this.panelNavCalendarAndQuote.Controls.Add(this.splitContainer1);
            this.panelNavCalendarAndQuote.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelNavCalendarAndQuote.Location = new System.Drawing.Point(0, 0);
            this.panelNavCalendarAndQuote.Name = "panelNavCalendarAndQuote";
            this.panelNavCalendarAndQuote.Padding = new System.Windows.Forms.Padding(1);
            this.panelNavCalendarAndQuote.Size = new System.Drawing.Size(180, 389);
            this.panelNavCalendarAndQuote.TabIndex = 0;
            // 
            // splitContainer1
            // 
            this.splitContainer1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(155)))), ((int)(((byte)(0)))));
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(1, 1);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.BackColor = System.Drawing.SystemColors.Window;
            this.splitContainer1.Panel1.Controls.Add(this.panelNavCalendar);
            this.splitContainer1.Panel1MinSize = 50;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.BackColor = System.Drawing.SystemColors.Window;
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Panel2MinSize = 0;
            this.splitContainer1.Size = new System.Drawing.Size(178, 5000);
            this.splitContainer1.SplitterDistance = 193;
            this.splitContainer1.SplitterWidth = 3;
            this.splitContainer1.TabIndex = 6;
            this.splitContainer1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer1_SplitterMoved);
            // 
            // panelNavCalendar
            // 
            this.panelNavCalendar.Controls.Add(this.NavCalendar);
            this.panelNavCalendar.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelNavCalendar.Location = new System.Drawing.Point(0, 0);
            this.panelNavCalendar.Name = "panelNavCalendar";
            this.panelNavCalendar.Size = new System.Drawing.Size(178, 172);
            this.panelNavCalendar.TabIndex = 4;
            // 
            // NavCalendar
            // 
            this.NavCalendar.AllowDrop = true;
            this.NavCalendar.BackColor = System.Drawing.Color.White;
            this.NavCalendar.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.NavCalendar.Location = new System.Drawing.Point(0, 0);
            this.NavCalendar.MaxSelectionCount = 1;
            this.NavCalendar.Name = "NavCalendar";
            this.NavCalendar.ScrollChange = 1;
            this.NavCalendar.ShowToday = false;
            this.NavCalendar.TabIndex = 3;
            this.NavCalendar.TitleBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(180)))), ((int)(((byte)(180)))), ((int)(((byte)(180)))));
            this.NavCalendar.TitleForeColor = System.Drawing.Color.Black;
            this.NavCalendar.Visible = false;
            this.NavCalendar.DragOver += new System.Windows.Forms.DragEventHandler(this.NavCalendar_DragOver);
            this.NavCalendar.DateSelected += new System.Windows.Forms.DateRangeEventHandler(this.NavCalendar_DateSelected);
            this.NavCalendar.DragDrop += new System.Windows.Forms.DragEventHandler(this.NavCalendar_DragDrop);
            this.NavCalendar.DragEnter += new System.Windows.Forms.DragEventHandler(this.NavCalendar_DragEnter);
            this.NavCalendar.DragLeave += new System.EventHandler(this.NavCalendar_DragLeave);
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer2.IsSplitterFixed = true;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.NavCalendarToday);
            this.splitContainer2.Panel1MinSize = 20;
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.panelQuote);
            this.splitContainer2.Size = new System.Drawing.Size(178, 4804);
            this.splitContainer2.SplitterDistance = 20;
            this.splitContainer2.TabIndex = 6;
            // 
            // NavCalendarToday
            // 
            this.NavCalendarToday.AllowDrop = true;
            this.NavCalendarToday.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(233)))), ((int)(((byte)(233)))));
            this.NavCalendarToday.Cursor = System.Windows.Forms.Cursors.Hand;
            this.NavCalendarToday.Dock = System.Windows.Forms.DockStyle.Fill;
            this.NavCalendarToday.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.NavCalendarToday.Location = new System.Drawing.Point(0, 0);
            this.NavCalendarToday.Name = "NavCalendarToday";
            this.NavCalendarToday.Size = new System.Drawing.Size(178, 20);
            this.NavCalendarToday.TabIndex = 0;
            this.NavCalendarToday.Text = "Go to Today";
            this.NavCalendarToday.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.NavCalendarToday.DragOver += new System.Windows.Forms.DragEventHandler(this.NavCalendarToday_DragOver);
            this.NavCalendarToday.Click += new System.EventHandler(this.NavCalendarToday_Click);
            this.NavCalendarToday.DragDrop += new System.Windows.Forms.DragEventHandler(this.NavCalendarToday_DragDrop);
            this.NavCalendarToday.DragEnter += new System.Windows.Forms.DragEventHandler(this.NavCalendarToday_DragEnter);
            this.NavCalendarToday.DragLeave += new System.EventHandler(this.NavCalendarToday_DragLeave);
            // 
            // panelQuote
            // 
            this.panelQuote.Controls.Add(this.labelQuote);
            this.panelQuote.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelQuote.Location = new System.Drawing.Point(0, 0);
            this.panelQuote.Name = "panelQuote";
            this.panelQuote.Padding = new System.Windows.Forms.Padding(1);
            this.panelQuote.Size = new System.Drawing.Size(178, 4780);
            this.panelQuote.TabIndex = 5;
            // 
            // labelQuote
            // 
            this.labelQuote.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelQuote.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelQuote.Location = new System.Drawing.Point(1, 1);
            this.labelQuote.Name = "labelQuote";
            this.labelQuote.Size = new System.Drawing.Size(176, 4778);
            this.labelQuote.TabIndex = 0;
            this.labelQuote.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // panelMain
            // 
            this.panelMain.Controls.Add(this.panelTopPanel);
            this.panelMain.Controls.Add(this.TopBottomSplitter);
            this.panelMain.Controls.Add(this.BottomPanel);
            this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMain.Location = new System.Drawing.Point(0, 48);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(936, 656);
            this.panelMain.TabIndex = 24;
            // 
            // TopBottomSplitter
            // 
            this.TopBottomSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.TopBottomSplitter.Location = new System.Drawing.Point(0, 389);
            this.TopBottomSplitter.Name = "TopBottomSplitter";
            this.TopBottomSplitter.Size = new System.Drawing.Size(936, 3);
            this.TopBottomSplitter.TabIndex = 27;
            this.TopBottomSplitter.TabStop = false;
            this.TopBottomSplitter.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.TopBottomSplitter_SplitterMoved);
            // 
            // BottomPanel
            // 
            this.BottomPanel.BackColor = System.Drawing.SystemColors.Window;
            this.BottomPanel.Controls.Add(this.BottomToolbarPanel);
            this.BottomPanel.Controls.Add(this.NotePanel);
            this.BottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.BottomPanel.Location = new System.Drawing.Point(0, 392);
            this.BottomPanel.Name = "BottomPanel";
            this.BottomPanel.Padding = new System.Windows.Forms.Padding(1);
            this.BottomPanel.Size = new System.Drawing.Size(936, 264);
            this.BottomPanel.TabIndex = 26;
            this.BottomPanel.SizeChanged += new System.EventHandler(this.BottomPanel_SizeChanged);
            // 
            // BottomToolbarPanel
            // 
            this.BottomToolbarPanel.Controls.Add(this.MinMaxToolbar);
            this.BottomToolbarPanel.Controls.Add(this.BottomToolbar);
            this.BottomToolbarPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.BottomToolbarPanel.Location = new System.Drawing.Point(1, 1);
            this.BottomToolbarPanel.Name = "BottomToolbarPanel";
            this.BottomToolbarPanel.Size = new System.Drawing.Size(934, 32);
            this.BottomToolbarPanel.TabIndex = 17;
            // 
            // MinMaxToolbar
            // 
            this.MinMaxToolbar.AccessibleDescription = "NordeRix min/max toolbar";
            this.MinMaxToolbar.AccessibleName = "MinMax_Toolbar";
            this.MinMaxToolbar.AccessibleRole = System.Windows.Forms.AccessibleRole.ToolBar;
            this.MinMaxToolbar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.MinMaxToolbar.AutoSize = false;
            this.MinMaxToolbar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.MinimizeButton,
            this.MaximizeButton});
            this.MinMaxToolbar.ButtonSize = new System.Drawing.Size(26, 26);
            this.MinMaxToolbar.Divider = false;
            this.MinMaxToolbar.Dock = System.Windows.Forms.DockStyle.Right;
            this.MinMaxToolbar.DropDownArrows = true;
            this.MinMaxToolbar.ImageList = this.IconImageList;
            this.MinMaxToolbar.Location = new System.Drawing.Point(876, 0);
            this.MinMaxToolbar.Name = "MinMaxToolbar";
            this.MinMaxToolbar.ShowToolTips = true;
            this.MinMaxToolbar.Size = new System.Drawing.Size(58, 32);
            this.MinMaxToolbar.TabIndex = 18;
            this.MinMaxToolbar.TabStop = true;
            this.MinMaxToolbar.Wrappable = false;
            this.MinMaxToolbar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.MinMaxToolbar_ButtonClick);
            // 
            // MinimizeButton
            // 
            this.MinimizeButton.ImageIndex = 20;
            this.MinimizeButton.Name = "MinimizeButton";
            this.MinimizeButton.ToolTipText = "Minimize";
            // 
            // MaximizeButton
            // 
            this.MaximizeButton.ImageIndex = 19;
            this.MaximizeButton.Name = "MaximizeButton";
            this.MaximizeButton.ToolTipText = "Maximize";
            // 
            // BottomToolbar
            // 
            this.BottomToolbar.AccessibleDescription = "NordeRix bottom toolbar";
            this.BottomToolbar.AccessibleName = "Bottom_Toolbar";
            this.BottomToolbar.AccessibleRole = System.Windows.Forms.AccessibleRole.ToolBar;
            this.BottomToolbar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.BottomToolbar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.FolderButton1,
            this.FolderButton2,
            this.DailyNotesButton,
            this.Sep3,
            this.NewButton,
            this.Sep4,
            this.FindButton,
            this.Sep8,
            this.MoveItemButton,
            this.DeleteItemButton,
            this.Sep5,
            this.PrintButton,
            this.Sep6,
            this.ReplyButton,
            this.ReplyAllButton,
            this.ForwardButton,
            this.SendReceiveButton,
            this.Sep7,
            this.PreviewButton});
            this.BottomToolbar.Divider = false;
            this.BottomToolbar.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.BottomToolbar.DropDownArrows = true;
            this.BottomToolbar.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BottomToolbar.ImageList = this.IconImageList;
            this.BottomToolbar.Location = new System.Drawing.Point(0, 0);
            this.BottomToolbar.Name = "BottomToolbar";
            this.BottomToolbar.ShowToolTips = true;
            this.BottomToolbar.Size = new System.Drawing.Size(934, 38);
            this.BottomToolbar.TabIndex = 17;
            this.BottomToolbar.TabStop = true;
            this.BottomToolbar.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
            this.BottomToolbar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.BottomToolbar_ButtonClick);
            this.BottomToolbar.ButtonDropDown += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.BottomToolbar_ButtonDropDown);
            // 
            // FolderButton1
            // 
            this.FolderButton1.Name = "FolderButton1";
            this.FolderButton1.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
            // Mono raises ButtonDropDown only for a drop-down button with a menu (Windows for every one): an empty
            // menu, which Mono does not show, lets the arrow open the folder picker.
            this.FolderButton1.DropDownMenu = new System.Windows.Forms.ContextMenu();
            this.FolderButton1.Text = "Inbox";
            // 
            // DailyNotesButton
            // 
            this.DailyNotesButton.ImageIndex = 37;
            this.DailyNotesButton.Name = "DailyNotesButton";
            this.DailyNotesButton.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.DailyNotesButton.Text = "Daily Notes";
            // 
            // Sep3
            // 
            this.Sep3.Name = "Sep3";
            this.Sep3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // NewButton
            // 
            this.NewButton.Enabled = false;
            this.NewButton.ImageIndex = 10;
            this.NewButton.Name = "NewButton";
            this.NewButton.ToolTipText = "New Item";
            // 
            // Sep4
            // 
            this.Sep4.Name = "Sep4";
            this.Sep4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // FindButton
            // 
            this.FindButton.Enabled = false;
            this.FindButton.ImageIndex = 35;
            this.FindButton.Name = "FindButton";
            this.FindButton.ToolTipText = "Advanced Find";
            // 
            // Sep8
            // 
            this.Sep8.Name = "Sep8";
            this.Sep8.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // MoveItemButton
            // 
            this.MoveItemButton.Enabled = false;
            this.MoveItemButton.ImageIndex = 9;
            this.MoveItemButton.Name = "MoveItemButton";
            this.MoveItemButton.ToolTipText = "Move Item";
            // 
            // DeleteItemButton
            // 
            this.DeleteItemButton.Enabled = false;
            this.DeleteItemButton.ImageIndex = 7;
            this.DeleteItemButton.Name = "DeleteItemButton";
            this.DeleteItemButton.ToolTipText = "Delete Item";
            // 
            // Sep5
            // 
            this.Sep5.Name = "Sep5";
            this.Sep5.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // PrintButton
            // 
            this.PrintButton.Enabled = false;
            this.PrintButton.ImageIndex = 22;
            this.PrintButton.Name = "PrintButton";
            this.PrintButton.ToolTipText = "Print Item";
            // 
            // Sep6
            // 
            this.Sep6.Name = "Sep6";
            this.Sep6.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // ReplyButton
            // 
            this.ReplyButton.Enabled = false;
            this.ReplyButton.ImageIndex = 11;
            this.ReplyButton.Name = "ReplyButton";
            this.ReplyButton.ToolTipText = "Reply";
            // 
            // ReplyAllButton
            // 
            this.ReplyAllButton.Enabled = false;
            this.ReplyAllButton.ImageIndex = 12;
            this.ReplyAllButton.Name = "ReplyAllButton";
            this.ReplyAllButton.ToolTipText = "Reply to All";
            // 
            // ForwardButton
            // 
            this.ForwardButton.Enabled = false;
            this.ForwardButton.ImageIndex = 8;
            this.ForwardButton.Name = "ForwardButton";
            this.ForwardButton.ToolTipText = "Forward";
            // 
            // SendReceiveButton
            // 
            this.SendReceiveButton.ImageIndex = 13;
            this.SendReceiveButton.Name = "SendReceiveButton";
            this.SendReceiveButton.ToolTipText = "Send/Receive";
            // 
            // Sep7
            // 
            this.Sep7.Name = "Sep7";
            this.Sep7.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // PreviewButton
            // 
            this.PreviewButton.ImageIndex = 6;
            this.PreviewButton.Name = "PreviewButton";
            this.PreviewButton.ToolTipText = "Toggle Preview Pane";
            // 
            // NotePanel
            // 
            this.NotePanel.Controls.Add(this.DailyNote);
            this.NotePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.NotePanel.Location = new System.Drawing.Point(1, 1);
            this.NotePanel.Name = "NotePanel";
            this.NotePanel.Size = new System.Drawing.Size(934, 262);
            this.NotePanel.TabIndex = 13;
            // 
            // DailyNote
            // 
            this.DailyNote.AllowDrop = true;
            this.DailyNote.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DailyNote.Location = new System.Drawing.Point(0, 0);
            this.DailyNote.Name = "DailyNote";
            this.DailyNote.NoteDate = new System.DateTime(((long)(0)));
            this.DailyNote.Size = new System.Drawing.Size(934, 262);
            this.DailyNote.TabIndex = 14;
            // 
            // NordeRixHomeCached
            // 
            this.Controls.Add(this.panelMain);
            this.Controls.Add(this.panelHeader);
            this.Name = "NordeRixHomeCached";
            this.Size = new System.Drawing.Size(936, 704);
            this.SizeChanged += new System.EventHandler(this.NordeRixHome_SizeChanged);
            this.panelHeader.ResumeLayout(false);
            this.panelTopPanel.ResumeLayout(false);
            this.panelTaskAndCalendar.ResumeLayout(false);
            this.TaskPanel.ResumeLayout(false);
            this.TaskToolBarPanel.ResumeLayout(false);
            this.TaskToolBarPanel.PerformLayout();
            this.panelNavCalendarAndQuote.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.panelNavCalendar.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            this.panelQuote.ResumeLayout(false);
            this.panelMain.ResumeLayout(false);
            this.BottomPanel.ResumeLayout(false);
            this.BottomToolbarPanel.ResumeLayout(false);
            this.BottomToolbarPanel.PerformLayout();
            this.NotePanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// The calendar overlay appears for every task drag. The bottom overlay appears only while
        /// the folder list is in front, so drops on the daily notes reach DailyNote itself.
        /// </summary>
        private void TaskPad_BeginDragDropEvent() {
            this.DragApptPanel_ToggleDrag(true);
            if (!this.NotePanel.Enabled) {
                this.DragEmailNotePanel_ToggleDrag(true);
            }
        }

        /// <summary>
        /// Both overlays are hidden when the drag ends, so normal clicks reach the controls under
        /// them again.
        /// </summary>
        private void TaskPad_EndDragDropEvent() {
            this.DragEmailNotePanel_ToggleDrag(false);
            this.DragApptPanel_ToggleDrag(false);
        }

        private void TaskApptSplitter_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e) {
            // For example, a 378-pixel calendar in a 756-pixel row stores 50, which
            // NordeRixHome_SizeChanged applies on the next resize.
            this.m_nPercentCalendar = this.CalendarPanel.Width * 100 / this.panelTaskAndCalendar.Width;
        }

        private void splitContainer1_SplitterMoved(object sender, SplitterEventArgs e) {
            this.m_nNavCalendarSplitterDistance = this.splitContainer1.SplitterDistance;
            // Rounds the new distance to the nearest whole number of months, with at least one.
            // With 142-pixel months, 220 gives (220 + 71) / 142 = 2, and 60 gives 0, which is
            // raised to 1. The count is saved at once.
            int NewCalendarHeight = this.m_nNavCalendarSplitterDistance + (NordeRixHomeCached.s_nOneNavCalendarHeight / 2);
            int NewModCalendars = NewCalendarHeight / NordeRixHomeCached.s_nOneNavCalendarHeight;
            NewModCalendars = (NewModCalendars == 0) ? 1 : NewModCalendars;
            this.m_nCalendars = NewModCalendars;
            this.NavCalendar.CalendarDimensions = new Size(1, NewModCalendars);
            this.panelNavCalendar.Height = this.NavCalendar.Height;
            RegistryHelper.SetIntUserValue("HomePageCalendars", this.m_nCalendars);
        }
        #endregion
    }

    #endregion NordeRixHome
}
