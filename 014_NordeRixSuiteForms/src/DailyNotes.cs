/*
 * Shows and edits one rich-text note per calendar day, stored as a journal item in the default
 * journal folder and saved on every edit. Every date change goes through SetNoteDate, which loads
 * the day's note through _Load; this covers the picker, the day buttons, the hosting home page and
 * the constructor. Edits flip the box's Modified flag, whose handler calls _Save and then clears
 * the flag. Each save is broadcast with this instance's Guid, so other panels showing the same day
 * can reload while this one ignores its own broadcasts. When several notes exist for a day, a
 * message label replaces the editor and editing is disabled, which also stops saves.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteForms.Outliner;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace NordeRixSuiteForms
{
	public class DailyNotes : System.Windows.Forms.UserControl, IRegisteredHomePageControl
	{
		private System.Windows.Forms.ToolBar tb2;
		private System.Windows.Forms.ToolBarButton tbbBold;
		private System.Windows.Forms.ToolBarButton tbbItalic;
		private System.Windows.Forms.ToolBarButton tbbUnderline;
		private System.Windows.Forms.ToolBarButton tbbSeparator2;
		private System.Windows.Forms.ToolBarButton tbbBullet;
		private System.Windows.Forms.ToolBarButton tbbIncreaseIndent;
		private System.Windows.Forms.ToolBarButton tbbDecreaseIndent;
		private System.Windows.Forms.ToolBarButton tbbSeparator3;
		private System.Windows.Forms.RichTextBox EditBox;

		/// <summary>
		/// Pixel step added to or removed from SelectionIndent per indent button click; decreasing
		/// never goes below zero.
		/// </summary>
		private const int INDENT_UNIT = 10;

		/// <summary>
		/// True only while DoDragDrop runs for a drag started in this box; the drag handlers use it
		/// to refuse dropping the text back onto itself.
		/// </summary>
		private bool m_bDraggingFromHere;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Date part of the day being shown; DateTime.MinValue means no day is loaded yet, and both
		/// _Load and _Save do nothing in that state.
		/// </summary>
		private System.DateTime NoteDateTime;
		private System.Windows.Forms.Panel TopPanel;
		private System.Windows.Forms.DateTimePicker DatePicker;
		private System.Windows.Forms.Label lblClickHere;

		/// <summary>
		/// Area of SystemInformation.DragSize centred on a mouse-down point inside the selection;
		/// Empty when the press was outside the selection, so no drag can start.
		/// </summary>
		private System.Drawing.Rectangle m_rcDragBoxFromMouseDown;
		private Point m_ptDragStart;
		private System.Windows.Forms.ComboBox fNameCombo;
		private System.Windows.Forms.ComboBox fSizeCombo;
		/// <summary>
		/// Off-screen scratch box that holds a copy of the selected RTF while font changes are
		/// applied one character at a time.
		/// </summary>
		private RichTextBox rtbTemp = new RichTextBox();
		private FontStyle[] fontStyles = new FontStyle[] {FontStyle.Regular, FontStyle.Italic, FontStyle.Bold, FontStyle.Bold | FontStyle.Italic};
		private System.Drawing.Text.InstalledFontCollection fInstalledFonts = new System.Drawing.Text.InstalledFontCollection();
		/// <summary>
		/// Entry ID of the journal item behind the shown day; empty when the day has no note yet,
		/// in which case the next save creates one.
		/// </summary>
		private string m_currentEntryID = "";
		private System.Windows.Forms.ToolBarButton PrevDay;
		private System.Windows.Forms.ToolBarButton NextDay;
		private System.Windows.Forms.ToolBar PrevDayToolbar;
		private System.Windows.Forms.ToolBar NextDayToolbar;
		private System.Windows.Forms.ToolBarButton tbbStamp;
		/// <summary>
		/// Identifies this panel in DailyNoteSaved broadcasts so it can skip reloads caused by its
		/// own saves.
		/// </summary>
		private System.Guid m_myInstanceGuid = System.Guid.NewGuid();
		private System.Windows.Forms.ToolBarButton tbbColor;
		private System.Windows.Forms.ToolBarButton tbbSeparator0;
        private System.Windows.Forms.ContextMenu DailyNotesContextMenu;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.MenuItem menuItem5;
        private System.Windows.Forms.MenuItem menuItem6;
        /// <summary>
        /// Stays null if the journal folder could not be opened in the constructor.
        /// </summary>
        private OutlookFolderHelper m_folderHelper;

        public DailyNotes()
        {

            Outlook.MAPIFolder dailyNotesFolder = null;
            try
            {
                // The folder is released in finally once its EntryID and Name are copied into the
                // helper; a failure is reported and leaves m_folderHelper null.
                dailyNotesFolder = Connect.OutlookNamespace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderJournal);
                m_folderHelper = new OutlookFolderHelper(dailyNotesFolder.EntryID, dailyNotesFolder.Name);
            }
            catch (Exception ex)
            {
                ErrorReporting.ReportErrorToGarviria(ex, "An error occured while trying to access the DailyNotes folder");
            }
            finally
            {
                Connect.CleanlyReleaseComObject(dailyNotesFolder);
            }

            // InitializeComponent must run first because InitializeEditBox attaches the context
            // menu it creates and UpdateToolbar reads the buttons and combos it creates.
            InitializeComponent();
			DailyNotesContextMenu.Popup += new EventHandler(EditBox_ContextMenuOnPopup);

			InitializeEditBox();
			InitializeToolbar();

			UpdateToolbar();

			// Starting at MinValue makes SetNoteDate(DateTime.Today) below see a different date
			// and so perform the first _Load.
			NoteDateTime = DateTime.MinValue;
			m_bDraggingFromHere = false;
			m_rcDragBoxFromMouseDown = System.Drawing.Rectangle.Empty;
			m_ptDragStart = Point.Empty;

			foreach (FontFamily f in fInstalledFonts.Families)
			{
				fNameCombo.Items.Add(f.Name);
			}
			fNameCombo.SelectionChangeCommitted += new EventHandler(fNameCombo_SelectionChangeCommitted);

			fSizeCombo.Items.AddRange(new object[]{"8", "9", "10", "11", "12", "14", "16", "18", "20", "22", "24", "26", "28", "36", "48", "72"});
			fSizeCombo.SelectionChangeCommitted += new EventHandler(fSizeCombo_SelectionChangeCommitted);

			// Setting Font to null makes the box take its parent's font.
			EditBox.Font = null;

			Connect.DailyNoteSaved += new Connect.DailyNoteSavedDelegate(Connect_DailyNoteSaved);

			TopPanel.BackColor = System.Drawing.Color.FromArgb(233, 233, 233);

// automatically load the daily note, synchronously
			SetNoteDate(DateTime.Today);
		}
        
		#region Drag/Drop Notes
		/// <summary>
		/// Called by the hosting home page; from then on the note follows that page's date, and the
		/// page's current date is loaded right away.
		/// </summary>
		public void SetHomePageId(System.Guid homePageId)
		{
			m_homePageId = homePageId;

			HomePageHelper.HomePageDateChange += new HomePageHelper.HomePageDateChangeDelegate(HomePageHelper_HomePageDateChange);
			SetNoteDate(HomePageHelper.CurrentDateOnHomePage(homePageId));
		}

		private System.Guid m_homePageId = System.Guid.Empty;

		private void HomePageHelper_HomePageDateChange(System.Guid homePageId, System.DateTime date)
		{
			// Date changes from other home pages are ignored, so several pages can each host a
			// panel on a different day.
			if (homePageId.Equals(m_homePageId))
			{
				SetNoteDate(date);
			}
		}

		/// <summary>
		/// Handles saves broadcast by any panel. A broadcast from another instance for the day
		/// shown here reloads the note when the box has no pending user edits; otherwise the user
		/// is told the note changed elsewhere.
		/// </summary>
		private void Connect_DailyNoteSaved(System.Guid guid, System.DateTime date)
		{
			// If someone else is calling this, then they must have saved a note...
			if(!guid.Equals(this.m_myInstanceGuid))
			{
				// Compares only the date part, matching the date that _Save broadcasts.
				if (date.Equals(NoteDateTime.Date))
				{
					if (this.EditBox != null && !EditBox.Modified)                    // only reload it if it was NOT modified by the user
					{
						_Load();
					}
					else
					{
						MessageBox.Show("The DailyNote has been changed outside the current editor.  Do you want to load the modified version?");
					}
				}
			}
		}
		#endregion

		#region RTF Box

		/// <summary>
		/// Also called by UpdatePage to rebuild the box after SaveSettings disposed it, so
		/// everything the editor needs is wired here rather than in InitializeComponent.
		/// </summary>
		private void InitializeEditBox()
		{
			EditBox = new System.Windows.Forms.RichTextBox();
			//
			// EditBox
			//
			this.EditBox.AccessibleDescription = "NordeRix daily notes edit box";
			this.EditBox.AccessibleName = "DailyNotes_EditBox";
			this.EditBox.AccessibleRole = System.Windows.Forms.AccessibleRole.Text;
			// AllowDrop together with the four drag handlers lets tasks, items and text be dropped
			// into the note.
			this.EditBox.AllowDrop = true;
			this.EditBox.BackColor = System.Drawing.SystemColors.Window;
			this.EditBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.EditBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.EditBox.HideSelection = false;
			this.EditBox.Location = new System.Drawing.Point(0, 81);
			this.EditBox.Name = "EditBox";
			this.EditBox.Size = new System.Drawing.Size(250, 279);
			this.EditBox.TabIndex = 2;
			// Placeholder shown until _Load replaces the content.
			this.EditBox.Text = "Loading...";
			this.EditBox.MouseDown += new System.Windows.Forms.MouseEventHandler(EditBox_MouseDown);
			this.EditBox.MouseMove += new System.Windows.Forms.MouseEventHandler(EditBox_MouseMove);
			this.EditBox.MouseUp += new System.Windows.Forms.MouseEventHandler(EditBox_MouseUp);
			this.EditBox.SelectionChanged += new System.EventHandler(this.EditBox_SelectionChanged);
			this.EditBox.Modified = false;
			// ModifiedChanged drives autosave; ManuallySetEditBoxRtf and ManuallySetEditBoxText
			// detach this handler while loading content, so a load is not written back as an edit.
			this.EditBox.ModifiedChanged += new System.EventHandler(this.EditBox_ModifiedChanged);
			this.EditBox.DragEnter += new DragEventHandler(DailyNote_DragEnter);
			this.EditBox.DragOver += new DragEventHandler(DailyNote_DragOver);
			this.EditBox.DragDrop += new DragEventHandler(DailyNote_DragDrop);
			this.EditBox.DragLeave += new EventHandler(this.DailyNote_DragLeave);


			// the default context menu does not seem to work with our dockable window control
			// nor even, sometimes within outlook??? Make our own context menu then
			this.EditBox.ContextMenu = this.DailyNotesContextMenu;

			EditBox.ContextMenu.Popup += new EventHandler(EditBox_ContextMenuOnPopup);

			this.EditBox.PreviewKeyDown += new PreviewKeyDownEventHandler(EditBox_PreviewKeyDown);

			this.Controls.Add(EditBox);
		}
        private void EditBox_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {            
        }
        /// <summary>
        /// Detaching with a new delegate works because delegates for the same method on the same
        /// instance compare equal.
        /// </summary>
        public void RemovePreviewKeyDownListener()
        {
            EditBox.PreviewKeyDown -= new PreviewKeyDownEventHandler(EditBox_PreviewKeyDown);
        }
		/// <summary>
		/// Autosave: the first change after Modified was cleared raises this handler, which saves
		/// and clears the flag. Clearing raises ModifiedChanged again, but Modified is then false,
		/// so no second save happens. The next keystroke sets the flag and saves again.
		/// </summary>
		private void EditBox_ModifiedChanged(object sender, System.EventArgs e)
		{
			if (EditBox.Modified)
			{
				_Save();
				EditBox.Modified = false;
			}
		}

		#endregion

		#region Toolbar
		/// <summary>
		/// The image indices pick pictures from the shared toolbar image list. All three toolbars
		/// report clicks to tb_ButtonClick, which dispatches on each button's Tag.
		/// </summary>
		private void InitializeToolbar()
		{
			PrevDayToolbar.ImageList = NordeRixSuiteAddIn.Images.ToolbarImages.SmallImages;
			PrevDay.ImageIndex = 13;
			PrevDayToolbar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tb_ButtonClick);

			NextDayToolbar.ImageList = NordeRixSuiteAddIn.Images.ToolbarImages.SmallImages;
			NextDay.ImageIndex = 14;
			NextDayToolbar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tb_ButtonClick);


			tb2.ImageList = NordeRixSuiteAddIn.Images.ToolbarImages.SmallImages;

			tbbColor.ImageIndex = 56;
			tbbBold.ImageIndex = 51;
			tbbItalic.ImageIndex = 52;
			tbbUnderline.ImageIndex = 53;
			tbbBullet.ImageIndex = 50;
			tbbIncreaseIndent.ImageIndex = 54;
			tbbDecreaseIndent.ImageIndex = 55;
			tbbStamp.ImageIndex = 49;

			tb2.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tb_ButtonClick);
            
		}

        /// <summary>
        /// Each cleanup step sits in its own try block so one failure does not skip the rest. The
        /// handlers on the static events are detached so those events no longer keep this control
        /// reachable.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                try
                {
                    NordeRixSuiteAddIn.HelperClasses.HomePageHelper.HomePageDateChange -= new NordeRixSuiteAddIn.HelperClasses.HomePageHelper.HomePageDateChangeDelegate(this.HomePageHelper_HomePageDateChange);
                }
                catch
                {
                }

                try
                {
                    NordeRixSuiteAddIn.Connect.DailyNoteSaved -= new NordeRixSuiteAddIn.Connect.DailyNoteSavedDelegate(this.Connect_DailyNoteSaved);
                }
                catch
                {
                }

                try
                {
                    // Detaches the shared image list from the toolbars before they go away.
                    PrevDayToolbar.ImageList = null;
                    tb2.ImageList = null;
                    NextDayToolbar.ImageList = null; 
                }
                catch
                {
                }

                try
                {
                    // If the constructor's folder lookup failed, the helper is null and this lands
                    // in the catch.
                    m_folderHelper.Close();
                    m_folderHelper = null;
                }
                catch
                {
                }

                try
                {
                    fInstalledFonts.Dispose();
                    fInstalledFonts = null;
                }
                catch                
                {
                }

                try
                {
                    EditBox.Enabled = false;
                    EditBox.Dispose();
                    EditBox = null;
                }
                catch
                {
                }
            }
            base.Dispose(disposing);
        }
		#endregion

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tb2 = new System.Windows.Forms.ToolBar();
			this.tbbColor = new System.Windows.Forms.ToolBarButton();
			this.tbbSeparator0 = new System.Windows.Forms.ToolBarButton();
			this.tbbBold = new System.Windows.Forms.ToolBarButton();
			this.tbbItalic = new System.Windows.Forms.ToolBarButton();
			this.tbbUnderline = new System.Windows.Forms.ToolBarButton();
			this.tbbSeparator2 = new System.Windows.Forms.ToolBarButton();
			this.tbbBullet = new System.Windows.Forms.ToolBarButton();
			this.tbbIncreaseIndent = new System.Windows.Forms.ToolBarButton();
			this.tbbDecreaseIndent = new System.Windows.Forms.ToolBarButton();
			this.tbbSeparator3 = new System.Windows.Forms.ToolBarButton();
			this.tbbStamp = new System.Windows.Forms.ToolBarButton();
            this.TopPanel = new System.Windows.Forms.Panel();
            this.NextDayToolbar = new System.Windows.Forms.ToolBar();
            this.NextDay = new System.Windows.Forms.ToolBarButton();
            this.PrevDayToolbar = new System.Windows.Forms.ToolBar();
            this.PrevDay = new System.Windows.Forms.ToolBarButton();
            this.DatePicker = new System.Windows.Forms.DateTimePicker();
            this.fNameCombo = new System.Windows.Forms.ComboBox();
            this.fSizeCombo = new System.Windows.Forms.ComboBox();
            this.lblClickHere = new System.Windows.Forms.Label();
            this.DailyNotesContextMenu = new System.Windows.Forms.ContextMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.TopPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // tb2
            // 
            this.tb2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.tb2.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.tb2.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.tbbColor,
            this.tbbSeparator0,
            this.tbbBold,
            this.tbbItalic,
            this.tbbUnderline,
            this.tbbSeparator2,
            this.tbbBullet,
            this.tbbIncreaseIndent,
            this.tbbDecreaseIndent,
            this.tbbSeparator3,
            this.tbbStamp});
            this.tb2.ButtonSize = new System.Drawing.Size(16, 16);
            this.tb2.Divider = false;
            this.tb2.Dock = System.Windows.Forms.DockStyle.None;
            this.tb2.DropDownArrows = true;
            this.tb2.Location = new System.Drawing.Point(320, 4);
            this.tb2.Name = "tb2";
            this.tb2.ShowToolTips = true;
            this.tb2.Size = new System.Drawing.Size(230, 26);
            this.tb2.TabIndex = 0;
            // 
            // tbbColor
            // 
            this.tbbColor.Name = "tbbColor";
            this.tbbColor.Tag = "color";
            this.tbbColor.ToolTipText = "Text Color";
            // 
            // tbbSeparator0
            // 
            this.tbbSeparator0.Name = "tbbSeparator0";
            this.tbbSeparator0.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // tbbBold
            // 
            this.tbbBold.Name = "tbbBold";
            this.tbbBold.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.tbbBold.Tag = "bold";
            this.tbbBold.ToolTipText = "Bold";
            // 
            // tbbItalic
            // 
            this.tbbItalic.Name = "tbbItalic";
            this.tbbItalic.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.tbbItalic.Tag = "italic";
            this.tbbItalic.ToolTipText = "Italic";
            // 
            // tbbUnderline
            // 
            this.tbbUnderline.Name = "tbbUnderline";
            this.tbbUnderline.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.tbbUnderline.Tag = "underline";
            this.tbbUnderline.ToolTipText = "Underline";
            // 
            // tbbSeparator2
            // 
            this.tbbSeparator2.Name = "tbbSeparator2";
            this.tbbSeparator2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // tbbBullet
            // 
            this.tbbBullet.Name = "tbbBullet";
            this.tbbBullet.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.tbbBullet.Tag = "bullet";
            this.tbbBullet.ToolTipText = "Bullet";
            // 
            // tbbIncreaseIndent
            // 
            this.tbbIncreaseIndent.Name = "tbbIncreaseIndent";
            this.tbbIncreaseIndent.Tag = "increaseindent";
            this.tbbIncreaseIndent.ToolTipText = "Increase Indent";
            // 
            // tbbDecreaseIndent
            // 
            this.tbbDecreaseIndent.Name = "tbbDecreaseIndent";
            this.tbbDecreaseIndent.Tag = "decreaseindent";
            this.tbbDecreaseIndent.ToolTipText = "Decrease Indent";
            // 
            // tbbSeparator3
            // 
            this.tbbSeparator3.Name = "tbbSeparator3";
            this.tbbSeparator3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // tbbStamp
            // 
            this.tbbStamp.Name = "tbbStamp";
            this.tbbStamp.Tag = "edit stamp";
            this.tbbStamp.ToolTipText = "Insert Timestamp";
            // 
            // TopPanel
            // 
            this.TopPanel.BackColor = System.Drawing.SystemColors.Control;
            this.TopPanel.Controls.Add(this.NextDayToolbar);
            this.TopPanel.Controls.Add(this.PrevDayToolbar);
            this.TopPanel.Controls.Add(this.DatePicker);
            this.TopPanel.Controls.Add(this.tb2);
            this.TopPanel.Controls.Add(this.fNameCombo);
            this.TopPanel.Controls.Add(this.fSizeCombo);
            this.TopPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.TopPanel.Location = new System.Drawing.Point(0, 0);
            this.TopPanel.Name = "TopPanel";
            this.TopPanel.Size = new System.Drawing.Size(560, 32);
            this.TopPanel.TabIndex = 1;
            // 
            // NextDayToolbar
            // 
            this.NextDayToolbar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.NextDayToolbar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.NextDay});
            this.NextDayToolbar.ButtonSize = new System.Drawing.Size(16, 16);
            this.NextDayToolbar.Divider = false;
            this.NextDayToolbar.Dock = System.Windows.Forms.DockStyle.None;
            this.NextDayToolbar.DropDownArrows = true;
            this.NextDayToolbar.Location = new System.Drawing.Point(113, 4);
            this.NextDayToolbar.Name = "NextDayToolbar";
            this.NextDayToolbar.ShowToolTips = true;
            this.NextDayToolbar.Size = new System.Drawing.Size(23, 26);
            this.NextDayToolbar.TabIndex = 5;
            // 
            // NextDay
            // 
            this.NextDay.Name = "NextDay";
            this.NextDay.Tag = "nextday";
            this.NextDay.ToolTipText = "Next Day";
            // 
            // PrevDayToolbar
            // 
            this.PrevDayToolbar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.PrevDayToolbar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.PrevDay});
            this.PrevDayToolbar.ButtonSize = new System.Drawing.Size(16, 16);
            this.PrevDayToolbar.Divider = false;
            this.PrevDayToolbar.Dock = System.Windows.Forms.DockStyle.None;
            this.PrevDayToolbar.DropDownArrows = true;
            this.PrevDayToolbar.Location = new System.Drawing.Point(0, 4);
            this.PrevDayToolbar.Name = "PrevDayToolbar";
            this.PrevDayToolbar.ShowToolTips = true;
            this.PrevDayToolbar.Size = new System.Drawing.Size(23, 26);
            this.PrevDayToolbar.TabIndex = 4;
            // 
            // PrevDay
            // 
            this.PrevDay.Name = "PrevDay";
            this.PrevDay.Tag = "prevday";
            this.PrevDay.ToolTipText = "Previous Day";
            // 
            // DatePicker
            // 
            this.DatePicker.CalendarTitleBackColor = System.Drawing.SystemColors.Control;
            this.DatePicker.CalendarTitleForeColor = System.Drawing.SystemColors.ControlText;
            this.DatePicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.DatePicker.Location = new System.Drawing.Point(23, 4);
            this.DatePicker.Name = "DatePicker";
            this.DatePicker.Size = new System.Drawing.Size(90, 20);
            this.DatePicker.TabIndex = 0;
            this.DatePicker.ValueChanged += new System.EventHandler(this.NotesDateTime_ValueChanged);
            // 
            // fNameCombo
            // 
            this.fNameCombo.DropDownWidth = 230;
            this.fNameCombo.ItemHeight = 13;
            this.fNameCombo.Location = new System.Drawing.Point(136, 4);
            this.fNameCombo.MaxDropDownItems = 12;
            this.fNameCombo.Name = "fNameCombo";
            this.fNameCombo.Size = new System.Drawing.Size(130, 21);
            this.fNameCombo.TabIndex = 2;
            // 
            // fSizeCombo
            // 
            this.fSizeCombo.Location = new System.Drawing.Point(264, 4);
            this.fSizeCombo.Name = "fSizeCombo";
            this.fSizeCombo.Size = new System.Drawing.Size(50, 21);
            this.fSizeCombo.TabIndex = 3;
            // 
            // lblClickHere
            // 
            this.lblClickHere.BackColor = System.Drawing.SystemColors.Window;
            this.lblClickHere.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblClickHere.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.lblClickHere.Location = new System.Drawing.Point(0, 32);
            this.lblClickHere.Name = "lblClickHere";
            this.lblClickHere.Size = new System.Drawing.Size(560, 328);
            this.lblClickHere.TabIndex = 3;
            this.lblClickHere.Text = "...";
            this.lblClickHere.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // DailyNotesContextMenu
            // 
            this.DailyNotesContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem1,
            this.menuItem2,
            this.menuItem6,
            this.menuItem3,
            this.menuItem4,
            this.menuItem5});
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 0;
            this.menuItem1.Shortcut = System.Windows.Forms.Shortcut.CtrlZ;
            this.menuItem1.Text = "&Undo";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 1;
            this.menuItem2.Shortcut = System.Windows.Forms.Shortcut.CtrlY;
            this.menuItem2.Text = "&Redo";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 2;
            this.menuItem6.Text = "-";
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 3;
            this.menuItem3.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
            this.menuItem3.Text = "Cu&t";
            this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 4;
            this.menuItem4.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
            this.menuItem4.Text = "&Copy";
            this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 5;
            this.menuItem5.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
            this.menuItem5.Text = "&Paste";
            this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
            // 
            // DailyNotes
            // 
            this.AllowDrop = true;
            this.Controls.Add(this.lblClickHere);
            this.Controls.Add(this.TopPanel);
            this.Name = "DailyNotes";
            this.Size = new System.Drawing.Size(560, 360);
            this.TopPanel.ResumeLayout(false);
            this.TopPanel.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion
		#region Context Menu

		/// <summary>
		/// Enables each entry from the box's state; the indices follow the menu order: 0 Undo, 1
		/// Redo, 2 separator, 3 Cut, 4 Copy, 5 Paste. Cut and Copy need a non-empty selection, and
		/// Paste needs text on the clipboard.
		/// </summary>
		private void EditBox_ContextMenuOnPopup(object obj, System.EventArgs ea)
		{
			EditBox.ContextMenu.MenuItems[0].Enabled = EditBox.CanUndo;
			EditBox.ContextMenu.MenuItems[1].Enabled = EditBox.CanRedo;

			EditBox.ContextMenu.MenuItems[3].Enabled = EditBox.SelectionLength > 0;
			EditBox.ContextMenu.MenuItems[4].Enabled = EditBox.SelectionLength > 0;
			// Mono's Clipboard.GetDataObject() gives null for an empty clipboard, where Windows gives an empty data object.
			System.Windows.Forms.IDataObject clipboard = Clipboard.GetDataObject();
			EditBox.ContextMenu.MenuItems[5].Enabled = clipboard != null && clipboard.GetDataPresent(DataFormats.Text);
		}

		#endregion

		#region Context & Tool Commands

		/// <summary>
		/// The public commands act only while the box is enabled, so they do nothing while a
		/// duplicate-note conflict is shown.
		/// </summary>
		public void Copy()
		{
			if (EditBox.Enabled)
			{
				EditBox.Copy();
			}
		}

		public void Cut()
		{
			if (EditBox.Enabled)
			{
				EditBox.Cut();
			}
		}

		public void Paste()
		{
			if (EditBox.Enabled)
			{
				EditBox.Paste();
			}
		}

		/// <summary>
		/// Replaces the selection, or inserts at the caret, with the current short time and a
		/// space; the change sets Modified and therefore saves.
		/// </summary>
		public void TimeStamp()
		{
			if (EditBox.Enabled)
			{
				string s = DateTime.Now.ToShortTimeString() + " ";
				EditBox.SelectedText = s;
				EditBox.Focus();
			}
		}



		#endregion

		/// <summary>
		/// Setting goes through SetNoteDate, so assigning a date loads that day's note.
		/// </summary>
		public DateTime NoteDate
        {
            get { return NoteDateTime; }
            set { SetNoteDate(value); }
        }

        /// <summary>
        /// Does nothing while the editor is disposed between SaveSettings and UpdatePage. Setting
        /// the picker raises ValueChanged, which calls back here before NoteDateTime changes.
        /// Moving from the 1st to the 2nd, the inner call finds the picker already on the 2nd,
        /// stores the 2nd and loads. The outer call then finds the dates equal and skips a second
        /// load.
        /// </summary>
        private void SetNoteDate(DateTime newDate)
		{
			if (EditBox == null)
            {
				return;
            }

            // MinValue is never pushed into the picker.
            if (newDate != DateTime.MinValue)
			{
				DatePicker.Value = newDate;
			}
            // Only the date part is kept and compared, so a new time on the same day does not
            // reload.
            if (NoteDateTime.Equals(newDate.Date) == false)
            {
                NoteDateTime = newDate.Date;
                _Load();
            }
		}

		/// <summary>
		/// The getter returns the whole note as RTF, but the setter inserts plain text at the
		/// selection, moves the caret to the start and saves at once; drops use it for each
		/// inserted piece.
		/// </summary>
		public string BodyText
		{
			get { return EditBox.Rtf; }
			set 
			{
				 EditBox.SelectedText = value;
				// make sure no text is left highlighted
				EditBox.Select(0, 0);
                _Save();
			}
		}

        private string MAPIDateString(DateTime d)
        {
            return d.ToShortDateString();
        }

		/// <summary>
		/// Looks up the day's journal items with the query from QueryHelper and picks one of three
		/// outcomes. No item gives an empty, enabled note. One item that opens gives its RTF body.
		/// Anything else shows a conflict message in place of the editor.
		/// </summary>
		private void _Load()
		{
            if (NoteDateTime == DateTime.MinValue)
            {
                return;
            }
            try
            {
                // Cleared first, so a load that fails before finding this day's note leaves no
                // other day's ID for the next save to write into.
                m_currentEntryID = "";
                Garviria.Data.SqlQueryWithParameters query;
                string filter;
                QueryHelper.GetDailyNotesQueries(this.NoteDateTime, out query, out filter);

                Garviria.Data.RowCollection col = m_folderHelper.GetItems(query,filter);
                if (col.Count > 0)
                {
                    string globalId = OutlookHelper.GetGlobalStringEntryID(col[0]);
                    Outlook.JournalItem j = null;
                    bool success = false;
                    try
                    {
                        // The item is opened only to check that its ID resolves; it is released at
                        // once, and the body is read through OutlookHelper by ID.
                        j = (Outlook.JournalItem)m_folderHelper.GetItemByID(globalId);
                        success = true;
                    }
                    catch{}
                    finally
                    {
                        Connect.CleanlyReleaseComObject(j);
                    }

                    // A single match is loaded from the first row. So is any match for a day
                    // before a fixed cutoff date, even when duplicates exist.
                    if (col.Count < 2 || NoteDateTime < DateTime.Parse("5AUG2004"))
                    {
                        if (success)
                        {
                            m_currentEntryID = globalId;

                            EditBox.Text = "";
                            // Loaded through ManuallySetEditBoxRtf so filling the box does not
                            // count as an edit and is not saved back.
                            ManuallySetEditBoxRtf(OutlookHelper.GetRTFBody(globalId));

                            EditBox.Select(0, 0);
                            EditBox.BringToFront();
                            EditBox.Enabled = true;
                            return;
                        }
                    }

                    // Reached with duplicates after the cutoff, or when the first item would not
                    // open; which message is shown depends on whether it opened.
                    if (success)
                    {
                        this.lblClickHere.Text = "A daily note has been modified on this computer and the handheld device. Outlook requires that you manually resolve the conflict by following these steps: 1) Open this Daily Record item from the Journal folder, 2) Copy and paste the information to the duplicate record, 3) Delete the incomplete duplicate, 4) Set the FC Daily Notes conduit in your HotSync manager to 'Desktop overwrites handheld', 5) Synchronize the handheld with Outlook. For more information please visit: www.vendor.example/support";
                    }
                    else
                    {
                        this.lblClickHere.Text = "This daily note was changed on more than one computer. Outlook requires that you manually resolve the conflict by opening this Daily Record item from the Journal folder. Also ensure that there is only one Daily Record entry for this date in that folder.";
                    }
                    this.lblClickHere.BringToFront();
                    // Disabling the box also makes _Save return early, so the conflicting items
                    // are not overwritten.
                    this.EditBox.Enabled = false;
                }
                else
                {
                    // No note for this day yet: the empty ID makes the next save create the
                    // journal item.
                    m_currentEntryID = "";
                    EditBox.Text = "";
                    EditBox.Select(0, 0);
                    EditBox.BringToFront();
                    EditBox.Enabled = true;
                }
            }
            catch (Exception exc)
            {
                // On any failure the user is told and the box is emptied.
                MessageBox.Show(
                    string.Format("NordeRix encountered a problem trying to load today's Daily Notes. NordeRix is clearing today's notes and continuing.\r\n\r\nProblem details: '{0}'",exc.Message),
                    "Error Loading Daily Notes",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
                
                EditBox.Text = "";
            }
		}

		/// <summary>
		/// Writes the box's RTF into the day's journal item, creating the item first when
		/// m_currentEntryID does not resolve. It then broadcasts the save with this instance's
		/// Guid.
		/// </summary>
		private void _Save()
		{
			if (NoteDateTime == DateTime.MinValue || !EditBox.Enabled)
			{
				return;
			}

			Outlook.JournalItem j = null;
			bool foundit = false;
            try
            {
                // Opened only to check that the ID resolves; any failure, including an empty ID,
                // leads to creating a new item below.
                j = (Outlook.JournalItem)m_folderHelper.GetItemByID(m_currentEntryID);
                foundit = true;
            }
            catch { }
            finally
            {
                Connect.CleanlyReleaseComObject(j);
            }

            if (foundit == false)
            {
                j = null;
                try
                {
                    // The new item is saved before the body is written, so it has an EntryID that
                    // SetRTFBody can address.
                    j = (Outlook.JournalItem)m_folderHelper.CreateItem("IPM.Activity");
                    
                    j.MessageClass = "IPM.Activity.Daily Record";
                    // Start holds the note's day with no time of day.
                    j.Start = NoteDateTime.Date;
                    j.Type = "Daily Record";
                    j.Subject = OutlookHelper.GetDailyNoteSubject(NoteDateTime.Date);
                    j.Save();
                    m_currentEntryID = j.EntryID;                                        
                }
                catch (Exception exc)
                {
                    ErrorReporting.ReportErrorToGarviria(exc, "An error occured while creating a new DailyNote");                    
                    return;
                }
                finally
                {
                    Connect.CleanlyReleaseComObject(j);
                }
            }
			OutlookHelper.SetRTFBody(m_currentEntryID, EditBox.Rtf);

			// Other panels showing this day reload from this event; this instance skips it because
			// of its own Guid.
			Connect.TriggerDailyNoteSavedEvent(m_myInstanceGuid, NoteDateTime.Date);
		}

		private void NotesDateTime_ValueChanged(object sender, System.EventArgs e)
		{
			SetNoteDate(DatePicker.Value);
		}

		/// <summary>
		/// True when the point falls on a character from start through start+len inclusive; for
		/// start 5 and len 3, indices 5 to 8 qualify. An empty selection always gives false.
		/// </summary>
		private bool EditBoxIsInSelection(Point pt, int start, int len)
		{
			bool retVal = false;
			if (len > 0)
			{
				int charIndex = EditBox.GetCharIndexFromPosition(pt);
				int segmentEnd = start + len;
				if (charIndex >= start && charIndex <= segmentEnd)
				{
					retVal = true;
				}
			}
			return (retVal);
		}

		#region Handling Drags and Drops

		/// <summary>
		/// Arms a drag only for a left press inside the current selection by recording a DragSize
		/// box centred on the point. With a 4 by 4 drag size, a press at (100, 50) gives a box from
		/// (98, 48) to (102, 52). Any other press clears the drag state.
		/// </summary>
		private void EditBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			m_ptDragStart = new System.Drawing.Point(e.X,e.Y);
			if ((e.Button & MouseButtons.Left) == MouseButtons.Left && EditBoxIsInSelection(m_ptDragStart, EditBox.SelectionStart, EditBox.SelectionLength))
			{
				Size dragSize = SystemInformation.DragSize;
				m_rcDragBoxFromMouseDown = new Rectangle(new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);
			}
			else
			{
				m_rcDragBoxFromMouseDown = Rectangle.Empty;
				m_ptDragStart = Point.Empty;
			}
		}

		/// <summary>
		/// Starts dragging the selected text once the mouse leaves the armed box with the left
		/// button still down. DoDragDrop blocks until the drop ends; meanwhile the flag is set and
		/// AllowDrop is off, so the box cannot take its own text. The finally block restores both
		/// even if the drag throws.
		/// </summary>
		private void EditBox_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if ((e.Button & MouseButtons.Left) == MouseButtons.Left && m_rcDragBoxFromMouseDown != Rectangle.Empty && !(m_rcDragBoxFromMouseDown.Contains(new Point(e.X,e.Y))) && EditBoxIsInSelection(m_ptDragStart, EditBox.SelectionStart, EditBox.SelectionLength))
			{
				string dragString = EditBox.SelectedText.ToString();
				try
				{
					m_bDraggingFromHere = true;
					EditBox.AllowDrop = false;
					DoDragDrop(dragString, DragDropEffects.All);
				}
				finally
				{
					EditBox.AllowDrop = true;
					m_bDraggingFromHere = false;
				}
			}
		}

		/// <summary>
		/// Releasing the button disarms any pending drag.
		/// </summary>
		private void EditBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			m_rcDragBoxFromMouseDown = Rectangle.Empty;
			m_ptDragStart = Point.Empty;
		}
		#endregion

		#region DnD
		/// <summary>
		/// Drags that began in this box are refused; others are judged by DailyNoteHelper_Drag
		/// without inserting anything.
		/// </summary>
		private void DailyNote_DragEnter(object sender, DragEventArgs e)
		{
            if (m_bDraggingFromHere)
			{
				e.Effect = DragDropEffects.None;
			} 
			else
			{
				e.Effect = DailyNoteHelper_Drag(sender, false, ref e);
			}
		}

		private void DailyNote_DragOver(object sender, DragEventArgs e)
		{
			if (m_bDraggingFromHere)
			{
				e.Effect = DragDropEffects.None;
			} 
			else
			{
				e.Effect = DailyNoteHelper_Drag(sender, false, ref e);
			}
		}

		/// <summary>
		/// Inserts the data, then reports no effect back to the drag source.
		/// </summary>
		private void DailyNote_DragDrop(object sender, DragEventArgs e)
		{
			if (m_bDraggingFromHere)
			{
				e.Effect = DragDropEffects.None;
			}
			else
			{
				DailyNoteHelper_Drag(sender, true, ref e);
				e.Effect = DragDropEffects.None;
			}
		}

		private void DailyNote_DragLeave(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Checks the dragged data in this order: tasks from the default tasks folder, then a
		/// selection from the view control, then plain text; anything else is refused. With bDrop
		/// false it only returns the effect to show. With bDrop true it inserts a header for each
		/// task, appointment, mail or note, or the text itself, through BodyText, so every piece is
		/// saved.
		/// </summary>
		public DragDropEffects DailyNoteHelper_Drag(object sender, bool bDrop, ref DragEventArgs e)
		{
			string[] TaskIDs = null;
            Outlook.MAPIFolder defaultTasksFolder = Connect.OutlookNamespace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderTasks);
			if (NordeRixSuiteAddIn.HelperClasses.HomePageHelper.GetFCTaskDataObject(e.Data, ref TaskIDs, defaultTasksFolder.StoreID))
			{
				if (bDrop)
				{
					// Each insert moves the caret to the start, so when several items are dropped
					// each later header lands before the earlier ones.
					foreach(string TaskID in TaskIDs)
					{
                        Outlook.TaskItem t = (Outlook.TaskItem)Connect.OutlookNamespace.GetItemFromID(TaskID,defaultTasksFolder.StoreID);
						BodyText = NordeRixSuiteAddIn.HelperClasses.HomePageHelper.BodyHeaderOfTask(t);
					}
					return DragDropEffects.Copy;
				}
				else
				{
					return DragDropEffects.Move;
				}
			}
			else if (HomePageHelper.IsAxViewCtlDragDrop(e))
			{
				if (bDrop)
				{
					object[] objs = HomePageHelper.GetAxViewCtlDragSelection();
					foreach (object obj in objs)
					{
						if (obj is Outlook.AppointmentItem)
						{
							BodyText = HomePageHelper.BodyHeaderOfAppt((Outlook.AppointmentItem)obj);
						}
						else if (obj is Outlook.MailItem)
						{
							BodyText = HomePageHelper.BodyHeaderOfMail((Outlook.MailItem)obj);
						}
						else if (obj is Outlook.NoteItem)
						{
							BodyText = HomePageHelper.BodyHeaderOfNote((Outlook.NoteItem)obj);
						}
					}
				}
					
				// Copy is reported for view-control drags whether or not this is the drop; item
				// kinds other than the three handled are skipped.
				return DragDropEffects.Copy;
			}
			else
			{
				if (e.Data.GetDataPresent(DataFormats.Text))
				{
					string dragString = e.Data.GetData(DataFormats.Text).ToString();
					if (bDrop)
					{
						BodyText = dragString;
						return DragDropEffects.Copy;
					}
					else
					{
						return DragDropEffects.Move;
					}
				}
				else
				{
					return DragDropEffects.None;
				}
			}
		}
		#endregion

		/// <summary>
		/// Keeps the toolbar showing the font of the new selection.
		/// </summary>
		private void EditBox_SelectionChanged(System.Object sender, System.EventArgs e)
		{
			UpdateToolbar();
		}

		private void fNameCombo_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			ChangeFont((string)fNameCombo.SelectedItem);
            EditBox.Focus();
		}

		private void fSizeCombo_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			// The size list holds only numeric strings, so parsing succeeds for any picked entry.
			ChangeFontSize(Single.Parse((string)fSizeCombo.SelectedItem));
            EditBox.Focus();
		}

		/// <summary>
		/// A caret or one-character selection gets the new family directly, keeping its size and
		/// style. A longer selection may mix fonts, so its RTF is copied into rtbTemp and each
		/// character gets the family with its own size and style. The result then replaces the
		/// selection, which is selected again. For example, "A" in bold 10 pt and "b" in italic 12
		/// pt stay bold 10 and italic 12.
		/// </summary>
		public void ChangeFont(string fontFamily)
		{
			// rtbTemp holds only the selection, so its characters are counted from zero.
			const int beginS = 0;
            int selStart = this.EditBox.SelectionStart;
            int selLen = this.EditBox.SelectionLength;
			if (selLen <= 1 && FontHelper.GetFontDetails(this.EditBox) != null)
			{
				this.EditBox.SelectionFont = FontHelper.CreateFont(fontFamily, FontHelper.GetFontDetails(this.EditBox).Size, FontHelper.GetFontDetails(this.EditBox).Style);
				return;
			}
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor; 
			rtbTemp.Rtf = this.EditBox.SelectedRtf;
			for (int i = 0; i < selLen; ++i)
			{
				this.rtbTemp.Select(beginS + i, 1);
				Font curFont = FontHelper.GetFontDetails(this.rtbTemp);
				this.rtbTemp.SelectionFont = FontHelper.CreateFont(fontFamily, curFont.Size, curFont.Style);
			}
			this.rtbTemp.Select(beginS, selLen);
			this.EditBox.SelectedRtf = this.rtbTemp.SelectedRtf;
			this.EditBox.Select(selStart, selLen);
            System.Windows.Forms.Cursor.Current = Cursors.Default; 
		}

		/// <summary>
		/// Only a single Bold, Italic or Underline flag is accepted; combined flags throw. Adding
		/// ORs the flag into each character's style and removing masks it out, so Bold|Italic with
		/// Bold removed becomes Italic. Longer selections go through rtbTemp character by
		/// character, as in ChangeFont.
		/// </summary>
		public void ChangeFontStyle(FontStyle style, bool add)
		{
			if (style != FontStyle.Bold && style != FontStyle.Italic && style != FontStyle.Underline )
			{
				throw(new InvalidProgramException("Invalid style parameter to ChangeFontStyle"));
			}

			const int beginS = 0;
			int selStart = this.EditBox.SelectionStart;
			int selLen = this.EditBox.SelectionLength;
			if (selLen <= 1 && FontHelper.GetFontDetails(this.EditBox) != null)
			{
				if (add)
				{
					this.EditBox.SelectionFont = FontHelper.CreateFont(FontHelper.GetFontDetails(this.EditBox), FontHelper.GetFontDetails(this.EditBox).Style|style);
				}
				else
				{
					this.EditBox.SelectionFont = FontHelper.CreateFont(FontHelper.GetFontDetails(this.EditBox), FontHelper.GetFontDetails(this.EditBox).Style&~style);
				}
				return;
			}
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor; 
			rtbTemp.Rtf = this.EditBox.SelectedRtf;
			for (int i = 0; i < selLen; ++i)
			{
				this.rtbTemp.Select(beginS + i, 1);
				Font curFont = FontHelper.GetFontDetails(this.rtbTemp);
				if (add)
				{
					this.rtbTemp.SelectionFont = FontHelper.CreateFont(curFont, curFont.Style|style);
				}
				else
				{
					this.rtbTemp.SelectionFont = FontHelper.CreateFont(curFont, curFont.Style&~style);
				}
			}
			this.rtbTemp.Select(beginS, selLen);
			this.EditBox.SelectedRtf = this.rtbTemp.SelectedRtf;
			this.EditBox.Select(selStart, selLen);
            System.Windows.Forms.Cursor.Current = Cursors.Default; 
		}

		/// <summary>
		/// Sizes of zero or less throw. Otherwise it uses the same caret and per-character paths as
		/// ChangeFont, setting the size while keeping each character's family and style.
		/// </summary>
		public void ChangeFontSize(float fontSize)
		{
			if (fontSize <= 0)
			{
				throw(new InvalidProgramException("Invalid font size parameter to ChangeFontSize"));
			}

			const int beginS = 0;
			int selStart = this.EditBox.SelectionStart;
			int selLen = this.EditBox.SelectionLength;
			if (selLen <= 1 && FontHelper.GetFontDetails(this.EditBox) != null)
			{
				this.EditBox.SelectionFont = FontHelper.CreateFont(FontHelper.GetFontDetails(this.EditBox).FontFamily.Name, fontSize, FontHelper.GetFontDetails(this.EditBox).Style);
				return;
			}
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor; 
			rtbTemp.Rtf = this.EditBox.SelectedRtf;
			for (int i = 0; i < selLen; ++i)
			{
				this.rtbTemp.Select(beginS + i, 1);
				Font curFont = FontHelper.GetFontDetails(this.rtbTemp);
				this.rtbTemp.SelectionFont = FontHelper.CreateFont(curFont.FontFamily.Name, fontSize, curFont.Style);
			}
			this.rtbTemp.Select(beginS, selLen);
			this.EditBox.SelectedRtf = this.rtbTemp.SelectedRtf;
			this.EditBox.Select(selStart, selLen);
            System.Windows.Forms.Cursor.Current = Cursors.Default; 
		}

		public void ChangeFontColor(System.Drawing.Color newColor)
		{
			// preserve the current selection and restore it afterwards. The .net core selection logic
			// changes the selection when the point size changes, e.g., the range such as "{Hello}" where
			// {,} are the bounds of the selection will be changed to "{Hell}o" where the rest of the
			// text is assigned some new size.
			//
			int selStart = this.EditBox.SelectionStart;
			int selLen = this.EditBox.SelectionLength;
			this.EditBox.SelectionColor = newColor;
			// Restores the selection saved above.
			this.EditBox.Select(selStart, selLen);
		}

		/// <summary>
		/// Mirrors the selection's font into the style toggles, the bullet toggle and both combos;
		/// it runs on every selection change.
		/// </summary>
		public void UpdateToolbar()
		{
			Font curFont = FontHelper.GetFontDetails(this.EditBox);
			if (curFont == null)
			{
				return;
			}
			FontStyle curStyle = curFont.Style;
			this.tbbBold.Pushed = curFont.Bold;
			this.tbbItalic.Pushed = curFont.Italic;
			this.tbbUnderline.Pushed = curFont.Underline;
			this.tbbBullet.Pushed = this.EditBox.SelectionBullet;
			this.fNameCombo.Text = curFont.FontFamily.Name;
			this.fSizeCombo.Text = curFont.Size.ToString();
		}

		/// <summary>
		/// Dispatches on the lower-cased Tag of the clicked button from any of the three toolbars.
		/// For the style toggles the button's Pushed state is passed as add, so the button's state
		/// decides whether the style is set or cleared.
		/// </summary>
		private void tb_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			bool pushed = e.Button.Pushed;
			//
			// based on the button's tag property, do the appropriate actions
			//
			switch (e.Button.Tag.ToString().ToLower())
			{
				case "prevday":
					DateTime dateTime;
					// One day back from the shown date; SetNoteDate loads it and the picker
					// follows.
					dateTime = this.NoteDate.AddDays(-1);
					SetNoteDate(dateTime);
					this.DatePicker.Value = dateTime;
					break;
				case "nextday":
					dateTime = this.NoteDate.AddDays(1);
					SetNoteDate(dateTime);
					this.DatePicker.Value = dateTime;
					break;
				case "color":
					ColorDialog cd = new ColorDialog();
					cd.Color = this.EditBox.SelectionColor;
					// The dialog offers only basic solid colours, with no custom colour editor.
					cd.AnyColor = false;
					cd.AllowFullOpen = false;
					cd.SolidColorOnly = true;
					if (cd.ShowDialog() == DialogResult.OK)
					{
						this.EditBox.SelectionColor = cd.Color;
					}
				break;
				case "bold":
					this.ChangeFontStyle(FontStyle.Bold, pushed);	
					break;
				case "italic":
					this.ChangeFontStyle(FontStyle.Italic, pushed);	
					break;
				case "underline":
					this.ChangeFontStyle(FontStyle.Underline, pushed);	
					break;
				case "bullet":
					this.EditBox.SelectionBullet = this.EditBox.SelectionBullet ? false : true;
					break;
				case "increaseindent":
					// Each click indents by INDENT_UNIT pixels.
					this.EditBox.SelectionIndent = this.EditBox.SelectionIndent + INDENT_UNIT;
					break;
				case "decreaseindent":
					int indent = this.EditBox.SelectionIndent;
					indent -= INDENT_UNIT;
					// Clamped at zero: an indent of 5 would become -5 and is stored as 0.
					if (indent < 0)
					{
						indent = 0;
					}
					this.EditBox.SelectionIndent = indent;
					break;
				case "edit stamp":
					if (EditBox.Enabled)
					{
						string s = DateTime.Now.ToShortTimeString() + " ";
						this.EditBox.SelectedText = s;
						this.EditBox.Focus();
					}
					break;
				case "undo":
					EditBox.Undo();
					break;
				case "redo":
					EditBox.Redo();
					break;
				case "cut":
					if (this.EditBox.SelectedText.Length > 0)
					{
						this.EditBox.Cut();
					}
					break;
				case "copy":
					if (this.EditBox.SelectedText.Length > 0)
					{
						this.EditBox.Copy();
					}
					break;
				case "paste":
					try
					{
						this.EditBox.Paste();
					}
					catch
					{
						MessageBox.Show("Paste Failed");
					}
					break;			
				default:
					break;
			}
			
		}
		#region Saving and Reverting

		/// <summary>
		/// Tears the editor down by disabling, removing and disposing it, and detaches the save
		/// broadcast. SetNoteDate does nothing until UpdatePage rebuilds the box.
		/// </summary>
		public void SaveSettings()
		{
			if (this.EditBox != null)
			{
				this.EditBox.SelectionChanged -= new System.EventHandler(this.EditBox_SelectionChanged);
				this.EditBox.Enabled = false;
				this.Controls.Remove(this.EditBox);
				this.EditBox.Dispose();
				this.EditBox = null;
			}
			NordeRixSuiteAddIn.Connect.DailyNoteSaved -= new NordeRixSuiteAddIn.Connect.DailyNoteSavedDelegate(this.Connect_DailyNoteSaved);
		}

		/// <summary>
		/// Rebuilds the editor after SaveSettings and empties it without triggering a save. It then
		/// loads the stored date's note again, which brings the new editor to the front, and
		/// resubscribes to save broadcasts.
		/// </summary>
		public void UpdatePage()
		{
            InitializeEditBox();
			this.ManuallySetEditBoxRtf("");
			this.ManuallySetEditBoxText("");
			this._Load();
			this.EditBox.Enabled = true;

			NordeRixSuiteAddIn.Connect.DailyNoteSaved += new NordeRixSuiteAddIn.Connect.DailyNoteSavedDelegate(Connect_DailyNoteSaved);

		}
		#endregion

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			this.EditBox.Undo();
		}

		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			this.EditBox.Redo();
		}

		private void menuItem3_Click(object sender, System.EventArgs e)
		{
			this.EditBox.Cut();
		}

		private void menuItem4_Click(object sender, System.EventArgs e)
		{
			this.EditBox.Copy();
		}

		private void menuItem5_Click(object sender, System.EventArgs e)
		{
			this.EditBox.Paste();
		}

		private bool[] menuItemClicked = new bool[5];
		/// <summary>
		/// Replaces the content with the autosave handler detached and Modified cleared, so
		/// programmatic loads are never written back to the journal item.
		/// </summary>
		void ManuallySetEditBoxRtf(string rtf)
		{
			this.EditBox.ModifiedChanged -= new System.EventHandler(this.EditBox_ModifiedChanged);
			this.EditBox.Rtf = rtf;
			this.EditBox.Modified = false;
			this.EditBox.ModifiedChanged += new System.EventHandler(this.EditBox_ModifiedChanged);
		}
		/// <summary>
		/// Plain-text counterpart of ManuallySetEditBoxRtf, with the same detach and clear steps.
		/// </summary>
		void ManuallySetEditBoxText(string text)
		{
			this.EditBox.ModifiedChanged -= new System.EventHandler(this.EditBox_ModifiedChanged);
			this.EditBox.Text = text;
			this.EditBox.Modified = false;
			this.EditBox.ModifiedChanged += new System.EventHandler(this.EditBox_ModifiedChanged);
		}
	}
}
