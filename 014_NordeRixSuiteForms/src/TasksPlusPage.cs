/*
 * Lays out a task page: a month navigator, a "Go to Today" label and a daily quote on the left,
 * and a task list beside an appointment calendar on the right. The constructor builds the controls
 * and starts a timer whose single tick reads per-user registry values to size the navigator,
 * choose daily or master mode, restore the category filter, and load the tasks and the quote.
 * Navigator date changes go through SetDate to both the task list and the calendar. Drops on the
 * navigator or the Today label reschedule appointments or tasks, or turn text into a task. Drops
 * on an overlay panel turn tasks into new appointments. Layout and filter choices are written back
 * to the registry as they change, and the calendar's width share is saved when the window is
 * destroyed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Garviria.Data;
using NordeRixSuiteAddIn;
using Garviria.Mapi;
using NordeRixSuiteAddIn.HelperClasses;
using Exception = System.Exception;

namespace NordeRixSuiteForms {
	public class TasksPlusPage : UserControl {
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.SplitContainer splitContainerBase;
		private System.Windows.Forms.SplitContainer splitContainerTasksCalendar;
		private System.Windows.Forms.SplitContainer splitContainerNavCalendarAndQuote;
		private System.Windows.Forms.Panel NavCalendarPanel;
		private MyMonthCalendar NavCalendar;
		private System.Windows.Forms.SplitContainer splitContainerGoToTodayAndQuote;
		private System.Windows.Forms.Label NavCalendarToday;
		private System.Windows.Forms.Panel panelQuote;
		private System.Windows.Forms.Label labelQuote;
		private NordeRixSuiteForms.Outliner.IxdedorTaskList TaskPad;
		private System.Windows.Forms.ComboBox TaskCategory;
		private System.Windows.Forms.Panel TaskToolBarPanel;
		private System.Windows.Forms.ToolBar TaskToolbar;
		private System.Windows.Forms.ToolBarButton DailyButton;
		private System.Windows.Forms.ToolBarButton MasterButton;
		private System.Windows.Forms.ToolBarButton OverdueButton;
		private Calendar Calendar;
		private System.Windows.Forms.ToolBarButton QuickPrioritizeButton;
		/// <summary>
		/// Invisible overlay on the calendar pane that receives task drops; it is created in the
		/// constructor, not the designer.
		/// </summary>
		private TransparentPanel DragApptPanel;

		/// <summary>
		/// Fires once after construction so the heavy loading runs after the control has a handle
		/// and has been laid out.
		/// </summary>
		private Timer LoadTimer = new Timer();
		/// <summary>
		/// Share of the task/calendar split, in percent, taken by the calendar pane; it is restored
		/// in LoadTimer_Tick and persisted by SaveSettings.
		/// </summary>
		private int m_calendarPercent = 0;
		private int m_nNavCalendarSplitterDistance = 0;
		/// <summary>
		/// Height that one extra month adds to the navigator; it is used as the splitter increment
		/// and as the divisor when the splitter is moved. It is static, so all instances share the
		/// last measured value.
		/// </summary>
		private static int s_nOneNavCalendarHeight = 0;
		private bool bFoundPopup = false;

		#region Component Designer generated code
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The designer sets only starting values; the constructor replaces the toolbar image
		/// indexes, and LoadTimer_Tick replaces the splitter distances and navigator size.
		/// </summary>
		private void InitializeComponent() {
			this.splitContainerBase = new System.Windows.Forms.SplitContainer();
			this.splitContainerNavCalendarAndQuote = new System.Windows.Forms.SplitContainer();
			this.NavCalendarPanel = new System.Windows.Forms.Panel();
			this.NavCalendar = new MyMonthCalendar();
			this.splitContainerGoToTodayAndQuote = new System.Windows.Forms.SplitContainer();
			this.NavCalendarToday = new System.Windows.Forms.Label();
			this.panelQuote = new System.Windows.Forms.Panel();
			this.labelQuote = new System.Windows.Forms.Label();
			this.splitContainerTasksCalendar = new System.Windows.Forms.SplitContainer();
			this.TaskPad = new NordeRixSuiteForms.Outliner.IxdedorTaskList();
			this.TaskToolBarPanel = new System.Windows.Forms.Panel();
			this.TaskCategory = new System.Windows.Forms.ComboBox();
			this.TaskToolbar = new System.Windows.Forms.ToolBar();
			this.DailyButton = new System.Windows.Forms.ToolBarButton();
			this.MasterButton = new System.Windows.Forms.ToolBarButton();
			this.OverdueButton = new System.Windows.Forms.ToolBarButton();
			this.Calendar = new Calendar();
			this.QuickPrioritizeButton = new System.Windows.Forms.ToolBarButton();
			this.splitContainerBase.Panel1.SuspendLayout();
			this.splitContainerBase.Panel2.SuspendLayout();
			this.splitContainerBase.SuspendLayout();
			this.splitContainerNavCalendarAndQuote.Panel1.SuspendLayout();
			this.splitContainerNavCalendarAndQuote.Panel2.SuspendLayout();
			this.splitContainerNavCalendarAndQuote.SuspendLayout();
			this.NavCalendarPanel.SuspendLayout();
			this.splitContainerGoToTodayAndQuote.Panel1.SuspendLayout();
			this.splitContainerGoToTodayAndQuote.Panel2.SuspendLayout();
			this.splitContainerGoToTodayAndQuote.SuspendLayout();
			this.panelQuote.SuspendLayout();
			this.splitContainerTasksCalendar.Panel1.SuspendLayout();
			this.splitContainerTasksCalendar.Panel2.SuspendLayout();
			this.splitContainerTasksCalendar.SuspendLayout();
			this.TaskToolBarPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainerBase
			// 
			this.splitContainerBase.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainerBase.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.splitContainerBase.IsSplitterFixed = true;
			this.splitContainerBase.Location = new System.Drawing.Point(0, 0);
			this.splitContainerBase.Name = "splitContainerBase";
			this.splitContainerBase.Panel1.Controls.Add(this.splitContainerNavCalendarAndQuote);
			this.splitContainerBase.Panel2.Controls.Add(this.splitContainerTasksCalendar);
			this.splitContainerBase.Size = new System.Drawing.Size(730, 499);
			this.splitContainerBase.SplitterDistance = 171;
			this.splitContainerBase.TabIndex = 0;
			// 
			// splitContainerNavCalendarAndQuote
			// 
			this.splitContainerNavCalendarAndQuote.BackColor = System.Drawing.Color.FromArgb(240, 155, 0);
			this.splitContainerNavCalendarAndQuote.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitContainerNavCalendarAndQuote.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.splitContainerNavCalendarAndQuote.Location = new System.Drawing.Point(0, 0);
			this.splitContainerNavCalendarAndQuote.Name = "splitContainerNavCalendarAndQuote";
			this.splitContainerNavCalendarAndQuote.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.splitContainerNavCalendarAndQuote.Panel1.Controls.Add(this.NavCalendarPanel);
			this.splitContainerNavCalendarAndQuote.Panel2.Controls.Add(this.splitContainerGoToTodayAndQuote);
			this.splitContainerNavCalendarAndQuote.Size = new System.Drawing.Size(171, 5000);
			this.splitContainerNavCalendarAndQuote.SplitterDistance = 183;
			this.splitContainerNavCalendarAndQuote.TabIndex = 0;
			this.splitContainerNavCalendarAndQuote.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainerNavCalendarAndQuote_SplitterMoved);
			// 
			// NavCalendarPanel
			// 
			this.NavCalendarPanel.BackColor = System.Drawing.SystemColors.Window;
			this.NavCalendarPanel.Controls.Add(this.NavCalendar);
			this.NavCalendarPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.NavCalendarPanel.Location = new System.Drawing.Point(0, 0);
			this.NavCalendarPanel.Name = "NavCalendarPanel";
			this.NavCalendarPanel.Size = new System.Drawing.Size(171, 183);
			this.NavCalendarPanel.TabIndex = 0;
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
			this.NavCalendar.TabIndex = 0;
			this.NavCalendar.TitleBackColor = System.Drawing.Color.FromArgb(180, 180, 180);
			this.NavCalendar.TitleForeColor = System.Drawing.Color.Black;
			this.NavCalendar.DragOver += new System.Windows.Forms.DragEventHandler(this.NavCalendar_DragOver);
			this.NavCalendar.DragDrop += new System.Windows.Forms.DragEventHandler(this.NavCalendar_DragDrop);
			this.NavCalendar.DragEnter += new System.Windows.Forms.DragEventHandler(this.NavCalendar_DragEnter);
			// 
			// splitContainerGoToTodayAndQuote
			// 
			this.splitContainerGoToTodayAndQuote.BackColor = System.Drawing.SystemColors.Window;
			this.splitContainerGoToTodayAndQuote.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainerGoToTodayAndQuote.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.splitContainerGoToTodayAndQuote.IsSplitterFixed = true;
			this.splitContainerGoToTodayAndQuote.Location = new System.Drawing.Point(0, 0);
			this.splitContainerGoToTodayAndQuote.Name = "splitContainerGoToTodayAndQuote";
			this.splitContainerGoToTodayAndQuote.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.splitContainerGoToTodayAndQuote.Panel1.Controls.Add(this.NavCalendarToday);
			this.splitContainerGoToTodayAndQuote.Panel1MinSize = 20;
			this.splitContainerGoToTodayAndQuote.Panel2.Controls.Add(this.panelQuote);
			this.splitContainerGoToTodayAndQuote.Size = new System.Drawing.Size(171, 4813);
			this.splitContainerGoToTodayAndQuote.SplitterDistance = 20;
			this.splitContainerGoToTodayAndQuote.TabIndex = 7;
			// 
			// NavCalendarToday
			// 
			this.NavCalendarToday.AllowDrop = true;
			this.NavCalendarToday.BackColor = System.Drawing.Color.FromArgb(233, 233, 233);
			this.NavCalendarToday.Cursor = System.Windows.Forms.Cursors.Hand;
			this.NavCalendarToday.Dock = System.Windows.Forms.DockStyle.Fill;
			this.NavCalendarToday.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.NavCalendarToday.Location = new System.Drawing.Point(0, 0);
			this.NavCalendarToday.Name = "NavCalendarToday";
			this.NavCalendarToday.Size = new System.Drawing.Size(171, 20);
			this.NavCalendarToday.TabIndex = 0;
			this.NavCalendarToday.Text = "Go to Today";
			this.NavCalendarToday.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.NavCalendarToday.DragOver += new System.Windows.Forms.DragEventHandler(this.NavCalendarToday_DragOver);
			this.NavCalendarToday.Click += new System.EventHandler(this.NavCalendarToday_Click);
			this.NavCalendarToday.DragDrop += new System.Windows.Forms.DragEventHandler(this.NavCalendarToday_DragDrop);
			this.NavCalendarToday.DragEnter += new System.Windows.Forms.DragEventHandler(this.NavCalendarToday_DragEnter);
			// 
			// panelQuote
			// 
			this.panelQuote.Controls.Add(this.labelQuote);
			this.panelQuote.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelQuote.Location = new System.Drawing.Point(0, 0);
			this.panelQuote.Name = "panelQuote";
			this.panelQuote.Padding = new System.Windows.Forms.Padding(1);
			this.panelQuote.Size = new System.Drawing.Size(171, 4789);
			this.panelQuote.TabIndex = 5;
			// 
			// labelQuote
			// 
			this.labelQuote.BackColor = System.Drawing.SystemColors.Window;
			this.labelQuote.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labelQuote.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelQuote.Location = new System.Drawing.Point(1, 1);
			this.labelQuote.Name = "labelQuote";
			this.labelQuote.Size = new System.Drawing.Size(169, 4787);
			this.labelQuote.TabIndex = 0;
			this.labelQuote.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// splitContainerTasksCalendar
			// 
			this.splitContainerTasksCalendar.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainerTasksCalendar.Location = new System.Drawing.Point(0, 0);
			this.splitContainerTasksCalendar.Name = "splitContainerTasksCalendar";
			this.splitContainerTasksCalendar.Panel1.Controls.Add(this.TaskPad);
			this.splitContainerTasksCalendar.Panel1.Controls.Add(this.TaskToolBarPanel);
			this.splitContainerTasksCalendar.Panel2.Controls.Add(this.Calendar);
			this.splitContainerTasksCalendar.Size = new System.Drawing.Size(555, 499);
			this.splitContainerTasksCalendar.SplitterDistance = 291;
			this.splitContainerTasksCalendar.TabIndex = 0;
			this.splitContainerTasksCalendar.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainerTasksCalendar_SplitterMoved);
			// 
			// TaskPad
			// 
			this.TaskPad.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.TaskPad.Category = null;
			this.TaskPad.CurrentDate = new System.DateTime(((long)(0)));
			this.TaskPad.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TaskPad.Location = new System.Drawing.Point(0, 28);
			this.TaskPad.Name = "TaskPad";
			this.TaskPad.Size = new System.Drawing.Size(291, 471);
			this.TaskPad.TabIndex = 6;
			// 
			// TaskToolBarPanel
			// 
			this.TaskToolBarPanel.BackColor = System.Drawing.SystemColors.Window;
			this.TaskToolBarPanel.Controls.Add(this.TaskCategory);
			this.TaskToolBarPanel.Controls.Add(this.TaskToolbar);
			this.TaskToolBarPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.TaskToolBarPanel.Location = new System.Drawing.Point(0, 0);
			this.TaskToolBarPanel.Name = "TaskToolBarPanel";
			this.TaskToolBarPanel.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
			this.TaskToolBarPanel.Size = new System.Drawing.Size(291, 28);
			this.TaskToolBarPanel.TabIndex = 5;
			// 
			// TaskCategory
			// 
			this.TaskCategory.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.TaskCategory.DropDownWidth = 200;
			this.TaskCategory.Items.AddRange(new object[] {
				"<All Categories>"});
			this.TaskCategory.Location = new System.Drawing.Point(100, 4);
			this.TaskCategory.Name = "TaskCategory";
			this.TaskCategory.Size = new System.Drawing.Size(126, 21);
			this.TaskCategory.TabIndex = 7;
			this.TaskCategory.SelectionChangeCommitted += new System.EventHandler(this.TaskCategory_SelectionChangeCommitted);
			this.TaskCategory.DropDown += new System.EventHandler(this.TaskCategory_DropDown);
			// 
			// TaskToolbar
			// 
			this.TaskToolbar.AllowDrop = true;
			this.TaskToolbar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.TaskToolbar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
				this.DailyButton,
				this.MasterButton,
				this.OverdueButton,
				this.QuickPrioritizeButton});
			this.TaskToolbar.Divider = false;
			this.TaskToolbar.Dock = System.Windows.Forms.DockStyle.None;
			this.TaskToolbar.DropDownArrows = true;
			this.TaskToolbar.Location = new System.Drawing.Point(0, 0);
			this.TaskToolbar.Name = "TaskToolbar";
			this.TaskToolbar.ShowToolTips = true;
			this.TaskToolbar.Size = new System.Drawing.Size(100, 26);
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
			// OverdueButton
			// 
			this.OverdueButton.ImageIndex = 17;
			this.OverdueButton.Name = "OverdueButton";
			this.OverdueButton.ToolTipText = "Change due dates for overdue daily tasks to today";
			// 
			// Calendar
			// 
			this.Calendar.date = new System.DateTime(2007, 12, 12, 14, 42, 49, 754);
			this.Calendar.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Calendar.Location = new System.Drawing.Point(0, 0);
			this.Calendar.Mode = -1;
			this.Calendar.Name = "Calendar";
			this.Calendar.Size = new System.Drawing.Size(260, 499);
			this.Calendar.TabIndex = 0;
			// 
			// QuickPrioritizeButton
			// 
			this.QuickPrioritizeButton.Name = "QuickPrioritizeButton";
			// 
			// TasksPlusPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.splitContainerBase);
			this.Name = "TasksPlusPage";
			this.Size = new System.Drawing.Size(730, 499);
			this.splitContainerBase.Panel1.ResumeLayout(false);
			this.splitContainerBase.Panel2.ResumeLayout(false);
			this.splitContainerBase.ResumeLayout(false);
			this.splitContainerNavCalendarAndQuote.Panel1.ResumeLayout(false);
			this.splitContainerNavCalendarAndQuote.Panel2.ResumeLayout(false);
			this.splitContainerNavCalendarAndQuote.ResumeLayout(false);
			this.NavCalendarPanel.ResumeLayout(false);
			this.splitContainerGoToTodayAndQuote.Panel1.ResumeLayout(false);
			this.splitContainerGoToTodayAndQuote.Panel2.ResumeLayout(false);
			this.splitContainerGoToTodayAndQuote.ResumeLayout(false);
			this.panelQuote.ResumeLayout(false);
			this.splitContainerTasksCalendar.Panel1.ResumeLayout(false);
			this.splitContainerTasksCalendar.Panel2.ResumeLayout(false);
			this.splitContainerTasksCalendar.ResumeLayout(false);
			this.TaskToolBarPanel.ResumeLayout(false);
			this.TaskToolBarPanel.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		#region Constructors and Destructors
		public TasksPlusPage() {
			// If the access check fails, the page switches folders and returns before
			// InitializeComponent, so no child controls are created and the load timer is never
			// started.
			if (! ProductHelper.CheckAccessRights(ProductHelper.Product.TasksPlus)) {
				Connect.SwitchFolders(Connect.Folder.NordeRixHome);
				return;
			}

			this.InitializeComponent();

			// create our panel object & hook up events
			DragApptPanel = new TransparentPanel();
			// Parented to the calendar pane and brought to front, so while it is visible it sits
			// over the calendar and takes drag events instead of it.
			DragApptPanel.Parent = this.splitContainerTasksCalendar.Panel2;
			DragApptPanel.AllowDrop = true;
			DragApptPanel.DragEnter	+= new DragEventHandler(DragApptPanel_DragEnter);
			DragApptPanel.DragLeave	+= new EventHandler(DragApptPanel_DragLeave);
			DragApptPanel.DragDrop	+= new DragEventHandler(DragApptPanel_DragDrop);
			DragApptPanel.DragOver	+= new DragEventHandler(DragApptPanel_DragOver);
			DragApptPanel.Visible = false;
			DragApptPanel.BringToFront();
			this.SizeChanged += new EventHandler(TasksPlusPage_SizeChanged);

			// Set up the toolbar images
			this.TaskToolbar.ImageList = NordeRixSuiteAddIn.Images.ToolbarImages.SmallImages;
			// These indexes refer to the shared toolbar image list assigned just above, not the
			// designer values.
			this.DailyButton.ImageIndex = 33;
			this.MasterButton.ImageIndex = 34;
			this.OverdueButton.ImageIndex = 62;
			this.QuickPrioritizeButton.ImageIndex = 10;

			// TaskPad already holds today's date before the handler is hooked, so the SetDate
			// guard makes the DateChanged raised by SetDate(Today) do no reload.
			this.TaskPad.CurrentDate = System.DateTime.Today;
			this.NavCalendar.DateChanged += new DateRangeEventHandler(NavCalendar_DateChanged);
			this.NavCalendar.SetDate(DateTime.Today);

			LoadTimer.Tick += new EventHandler(LoadTimer_Tick);
			LoadTimer.Enabled = true;
		}

		void TasksPlusPage_SizeChanged(object sender, EventArgs e) {

		}
		#endregion

		#region Event Handlers
		void LoadTimer_Tick(object sender, EventArgs e) {
			// Disabled first so the tick runs only once, even if loading takes longer than the
			// interval.
			LoadTimer.Enabled = false;
			bool bLockWindowUpdateSet = true;

			// Screen updates stay locked during the resizing below to avoid flicker; every path
			// must unlock, which the flag tracks.
			Win32.LockWindowUpdate(this.Handle);

			try {
				// cache our settings so that we only get them once
				int NavCalendarsCnt = RegistryHelper.GetIntUserValue("HomePageCalendars", 2);
				// Zero or negative saved counts are raised to one month.
				NavCalendarsCnt = (NavCalendarsCnt > 0) ? NavCalendarsCnt : 1;

				// find the appropriate size for one calendar
				NavCalendar.FirstDayOfWeek = System.Windows.Forms.Day.Default;

				// Set the visibility of the nav calendar to true to make sure that you calculate
				// the correct width and height for the nav calendar.
				NavCalendar.Visible = true;
				// Measures one month and then two; the difference is the height of one extra
				// month, and the remainder is the fixed title and border part. Example: 160 and
				// 300 give 140 per month and a buffer of 20, so with two months the splitter
				// distance becomes 300 - 20 = 280.
				NavCalendar.CalendarDimensions = new Size(1, 1);
				int nHeight = NavCalendar.Height;
				NavCalendar.CalendarDimensions = new Size(1, 2);
				int nTotalHeight = NavCalendar.Height;
				s_nOneNavCalendarHeight = nTotalHeight - nHeight;

				int nOneCalendarBuffer = nHeight - s_nOneNavCalendarHeight;

				NavCalendar.CalendarDimensions = new Size(1, NavCalendarsCnt);
				NavCalendarPanel.Height = NavCalendar.Height;
				splitContainerBase.SplitterDistance = NavCalendar.Width;
				m_nNavCalendarSplitterDistance = (NavCalendar.Height - nOneCalendarBuffer);
				splitContainerNavCalendarAndQuote.SplitterDistance = m_nNavCalendarSplitterDistance;
				splitContainerNavCalendarAndQuote.SplitterIncrement = s_nOneNavCalendarHeight;

				// initialize the task pad
				int mode = RegistryHelper.GetIntUserValue("CurrentTasksAndProjectsAreaViewMode", 0);
				// Only 0 (daily) and 1 (master) are accepted; any other saved value falls back to
				// daily.
				mode = (mode == 0 || mode == 1) ? mode : 0;

				ChangeTaskPadDisplay((TaskPadMode)mode);
				UpdateCategoryDropdown(true);
				TaskPad.LoadTaskList();
				this.Calendar.Initialize();

				// A failing quote source only greys out the label with an error text; it does not
				// abort the load.
				try {
					this.labelQuote.Text = QuoteHelper.GetQuote();
				} catch {
					this.labelQuote.ForeColor = Color.FromArgb(203, 203, 203);
					this.labelQuote.Text = "Error: quote database failed to load";
				}

				m_calendarPercent = RegistryHelper.GetIntUserValue("HomePageSplitterCalendar", 50);
				// The saved percent is the calendar's share, so the task pane gets the rest.
				// Example: width 555 at 50 percent gives 555 * 50 / 100 = 277 after integer
				// division.
				splitContainerTasksCalendar.SplitterDistance = splitContainerTasksCalendar.Width * (100 - m_calendarPercent) / 100;
			}
			catch (Exception ex) {
				// Unlocks here before reporting, and clears the flag so the unlock after the catch
				// is not repeated.
				if (bLockWindowUpdateSet) {
					Win32.LockWindowUpdate(System.IntPtr.Zero);
					bLockWindowUpdateSet = false;
				}

				ErrorReporting.ReportErrorToGarviria(ex, "An unexpected error occurred loading NordeRix Home.");

				if (this.Parent != null) {
					((NordeRixHome)(object)this.Parent).DestroyControl(ex.Message);
				}
			}

			if (bLockWindowUpdateSet)
				Win32.LockWindowUpdate(System.IntPtr.Zero);
		}

		private void SetDate() {
			// Reloading happens only when the date actually changes and the list is in daily mode,
			// so repeated calls for the same date do nothing.
			if (this.TaskPad.CurrentDate != NavCalendar.SelectionStart.Date) {
				this.Calendar.date = NavCalendar.SelectionStart.Date;
				this.TaskPad.CurrentDate = NavCalendar.SelectionStart.Date;
				if (TaskPad.IsDaily())
					this.TaskPad.LoadTaskList();
			}
		}

		private void NavCalendar_DateChanged(object sender, DateRangeEventArgs e) {
			SetDate();
		}
		#endregion

		#region Protected and Public methods
		protected override void WndProc(ref System.Windows.Forms.Message m) {
			// Settings are saved when the window is destroyed.
			if (m.Msg == Win32.WM_DESTROY && this.TaskPad != null) {
				SaveSettings();
			}
			base.WndProc(ref m);
		}

		public void SaveSettings() {
			// Only the calendar width share is saved here; the navigator count, view mode and
			// category filter are saved as they change.
			RegistryHelper.SetIntUserValue("HomePageSplitterCalendar", this.m_calendarPercent);
			this.TaskPad.Clear();
		}
		#endregion


		#region TaskPad Methods
		/// <summary>
		/// Master mode clears the task date to OutlookHelper.NULL_DATE and disables the overdue
		/// button. Daily mode resets the date to today, not to the navigator's selection. Each mode
		/// reloads only when it differs from the current one, and the chosen mode is always
		/// persisted.
		/// </summary>
		void ChangeTaskPadDisplay(TaskPadMode mode) {
			switch (mode) {
				case TaskPadMode.Master_Tasks:
					DailyButton.Pushed = false;
					MasterButton.Pushed = true;
					OverdueButton.Enabled = false;

					if (this.TaskPad.IsDaily()) {
						this.TaskPad.CurrentDate = OutlookHelper.NULL_DATE;
						this.TaskPad.LoadTaskList();
					}
					break;


				case TaskPadMode.Daily_Tasks:
				default:
					DailyButton.Pushed = true;
					MasterButton.Pushed = false;
					OverdueButton.Enabled = true;

					if (!this.TaskPad.IsDaily()) {
						this.TaskPad.CurrentDate = System.DateTime.Today;
						this.TaskPad.LoadTaskList();
					}
					break;
			}
			RegistryHelper.SetIntUserValue("CurrentTasksAndProjectsAreaViewMode", (int)mode);
		}

		enum TaskPadMode { Daily_Tasks = 0, Master_Tasks = 1 };

		/// <summary>
		/// Rebuilds the list with "&lt;All Categories&gt;" at index 0 and restores the saved
		/// filter. When called from the dropdown event, bUpdateTaskPad is false, so refreshing the
		/// list never changes the active filter.
		/// </summary>
		void UpdateCategoryDropdown(bool bUpdateTaskPad) {
			System.Collections.ArrayList cats = OutlookHelper.GetSortedMasterCategoryList();

			TaskCategory.Items.Clear();
			TaskCategory.Items.Add("<All Categories>");
			TaskCategory.Items.AddRange(cats.ToArray());

			string filter = RegistryHelper.GetStringUserValue("TaskPadCategoryFilter", "");
			if ((filter != null) && (filter != "")) {
				if (bUpdateTaskPad)
					this.TaskPad.Category = filter;
				this.TaskCategory.Text = filter;
			} else {
				this.TaskCategory.SelectedIndex = 0;
			}
		}

		private void TaskCategory_SelectionChangeCommitted(object sender, EventArgs e) {
			string cat = this.TaskPad.Category;

			// Index 0 means no filter, stored as a null category.
			if (this.TaskCategory.SelectedIndex == 0) {
				this.TaskPad.Category = null;
			} else {
				this.TaskPad.Category = this.TaskCategory.SelectedItem.ToString();
			}

			// Reloads and persists only when the filter really changed, so choosing the same
			// category again costs nothing.
			if (this.TaskPad.Category != cat) {
				TaskPad.LoadTaskList();
				RegistryHelper.SetStringUserValue("TaskPadCategoryFilter", TaskPad.Category);
			}
		}
		#endregion

		#region Drag/Drop
		/// <summary>
		/// Accepts only tasks from the default Tasks folder's store. While hovering it reports
		/// Move; on drop it opens an unsaved, non-modal appointment for each task, carrying over
		/// the subject and body, and returns Copy.
		/// </summary>
		private DragDropEffects DragApptPanelHelper_Drag(object sender, bool bDrop, DragEventArgs e) {
			string[] sourceIdsAsSingleObject = null;

			MAPIFolder folder = Connect.OutlookNamespace.GetDefaultFolder(OlDefaultFolders.olFolderTasks);
			if (HomePageHelper.GetFCTaskDataObject(e.Data, ref sourceIdsAsSingleObject, folder.StoreID)) {
				if (!bDrop)
					return DragDropEffects.Move;

				foreach (string id in sourceIdsAsSingleObject) {
					Row properties = OutlookHelper.GetItemProperties(
						id,
						MapiFields.Field_PR_SUBJECT,
						MapiFields.Field_PR_BODY);

					AppointmentItem item = (AppointmentItem)Connect.ApplicationObject.CreateItem(OlItemType.olAppointmentItem);
					item.Subject = properties.GetField(MapiFields.Field_PR_SUBJECT, "");
					item.Body = properties.GetField(MapiFields.Field_PR_BODY, "");

					System.DateTime now = System.DateTime.Now;
					System.DateTime nowAnHourBetter = new System.DateTime(
						now.Year,
						now.Month,
						now.Day,
						now.Hour,
						0,
						0,
						0);
					// Rounds up to the next whole hour and books one hour. Example: 14:20 gives
					// 15:00 to 16:00, while exactly 14:00 gives 14:00 to 15:00.
					if (now.Minute > 0)
						nowAnHourBetter = nowAnHourBetter.AddHours(1);

					item.Start = nowAnHourBetter;
					item.End = nowAnHourBetter + new System.TimeSpan(0, 1, 0, 0, 0);
					item.Display(false);
				}
				return DragDropEffects.Copy;
			}
			return DragDropEffects.None;
		}

		private void DragApptPanel_DragEnter(object sender, DragEventArgs e) {
			e.Effect = DragApptPanelHelper_Drag(sender, false, e);
		}

		private void DragApptPanel_DragOver(object sender, DragEventArgs e) {
			e.Effect = DragApptPanelHelper_Drag(sender, false, e);
		}

		private void DragApptPanel_DragDrop(object sender, DragEventArgs e) {
			e.Effect = DragApptPanelHelper_Drag(sender, true, e);
		}

		private void DragApptPanel_DragLeave(object sender, EventArgs e) {
		}

		private void TaskCategory_DropDown(object sender, EventArgs e) {
			UpdateCategoryDropdown(false);
		}

		/*
		 * Check to see if the data object represents one of our OVC objects.
		 * 
		 * This check supports whatever cut-and-paste we support.
		 */
		public bool IsOVCAppt(DragEventArgs e) {
			// Both custom clipboard formats must be present for the drag to count as an
			// appointment.
			if (e.Data.GetDataPresent("RenPrivateMessages", false) && e.Data.GetDataPresent("RenPrivateAppointment"))
				return true;
			else
				return false;
		}

		public AppointmentItem[] GetOVCAppt(DragEventArgs e) {
			if (!IsOVCAppt(e))
				return null;

			AppointmentItem[] result = null;

			// The appointments come from the calendar's current selection, not from the drag data.
			// Outlook collections start at 1, hence i - 1 for the array.
			Selection sel = (Selection)Calendar.List.Selection;
			int i;
			result = new AppointmentItem[sel.Count];
			for (i = 1; i <= sel.Count; i++) {
				AppointmentItem item = (AppointmentItem)sel[i];
				result[i - 1] = item;
				string subject = item.Subject.ToString();

				if (e.Data.GetDataPresent(DataFormats.Text))
					e.Data.GetData(DataFormats.Text).ToString();
			}

			return result;
		}

		public bool IsOVCMailNote(DragEventArgs e) {
			return false;
		}

		public object[] GetOVCMailNote(DragEventArgs e) {
			return null;
		}


		bool FindPopupWindow(IntPtr hWnd, uint lParam) {
			if (Win32.IsWindowVisible(hWnd)) {
				string strClassName = Win32.GetClassName(hWnd);
				if (strClassName == "MsoCommandBarPopup") {
					bFoundPopup = true;
					return false;
				}
			}
			return true;
		}
		#endregion

		private void splitContainerNavCalendarAndQuote_SplitterMoved(object sender, SplitterEventArgs e) {
			m_nNavCalendarSplitterDistance = this.splitContainerNavCalendarAndQuote.SplitterDistance;
			// Rounds the splitter position to the nearest whole number of months, with at least
			// one. Example: with 140 per month, a distance of 280 gives (280 + 70) / 140 = 2 and
			// 350 gives 3. The count is saved for LoadTimer_Tick to read.
			int nNumAdditionalCalendars = (m_nNavCalendarSplitterDistance + (s_nOneNavCalendarHeight / 2)) / s_nOneNavCalendarHeight;
			nNumAdditionalCalendars = (nNumAdditionalCalendars == 0) ? 1 : nNumAdditionalCalendars;
			NavCalendar.CalendarDimensions = new Size(1, nNumAdditionalCalendars);
			this.NavCalendarPanel.Height = NavCalendar.Height;

			RegistryHelper.SetIntUserValue("HomePageCalendars", nNumAdditionalCalendars);
		}

		private void splitContainerTasksCalendar_SplitterMoved(object sender, SplitterEventArgs e) {
			// Example: a calendar pane 260 wide in a 555-wide container gives 100 * 260 / 555 = 46
			// percent.
			m_calendarPercent = 100 * splitContainerTasksCalendar.Panel2.Width / splitContainerTasksCalendar.Width;
		}

		private void NavCalendarToday_Click(object sender, EventArgs e) {
			this.NavCalendar.SetDate(DateTime.Today);
			// Called explicitly as well, because SetDate(Today) raises DateChanged only when the
			// selection changes; the guard in SetDate keeps the second call from reloading twice.
			SetDate();
		}

		private void TaskToolbar_ButtonClick(object sender, ToolBarButtonClickEventArgs e) {
			if (e.Button == DailyButton) {
				this.ChangeTaskPadDisplay(TaskPadMode.Daily_Tasks);

			} else if (e.Button == MasterButton) {
				this.ChangeTaskPadDisplay(TaskPadMode.Master_Tasks);

			} else if (e.Button == OverdueButton) {
				Cursor.Current = Cursors.WaitCursor;
				TaskPad.MoveOverdueTasksToToday();
				Cursor.Current = Cursors.Default;

			} else if (e.Button == QuickPrioritizeButton) {
				Connect.LaunchQuickPrioritize();
			}
		}

		private void NavCalendar_CreateTaskFromText(string strText, System.DateTime tmTaskDate) {
			TaskItem task = (TaskItem)Connect.ApplicationObject.CreateItem(OlItemType.olTaskItem);
			task.StartDate = tmTaskDate;
			task.DueDate = tmTaskDate;
			// The subject is the text up to the first line break. For example, "Call back\r\nabout
			// invoice" gives the subject "Call back", and the full text becomes the body. The task
			// starts and is due on the drop date.
			string [] astrTemp = strText.Split(new char[2] { '\n', '\r' });
			task.Subject = astrTemp[0];
			task.Body = strText;
			task.Save();
		}

		/// <summary>
		/// The Today label always targets today; the navigator hit-tests the mouse position and
		/// yields None outside a day. Appointment formats are checked first, then task IDs, then
		/// plain text. The hover events pass bDrop false, so they only report the effect.
		/// </summary>
		private DragDropEffects NavCalendarHelper_Drag(object sender, bool bDrop, bool overToday, DragEventArgs e) {
			bool found;
			System.DateTime tmTime;

			if (overToday) {
				tmTime = System.DateTime.Today;
				found = true;
			} else {
				found = NavCalendar.MyHitTest(NavCalendar.PointToClient(Control.MousePosition), out tmTime);
			}

			if (found) {
				if (IsOVCAppt(e)) {
					if (bDrop) {
						AppointmentItem[] apts = GetOVCAppt(e);
						foreach (AppointmentItem apt in apts) {
							// Only the date moves; the appointment keeps its time of day.
							apt.Start = new System.DateTime(tmTime.Year, tmTime.Month, tmTime.Day, apt.Start.Hour, apt.Start.Minute, apt.Start.Second);
							apt.Save();
						}
					}
					return DragDropEffects.Copy;
				} else {
					string[] sourceIdsAsSingleObject = null;

					MAPIFolder folder = Connect.OutlookNamespace.GetDefaultFolder(OlDefaultFolders.olFolderTasks);
					if (HomePageHelper.GetFCTaskDataObject(e.Data, ref sourceIdsAsSingleObject, folder.StoreID)) {
						if (bDrop) {
							foreach (string id in sourceIdsAsSingleObject) {
								TaskItem task = (TaskItem)(Connect.OutlookNamespace.GetItemFromID(id, folder.StoreID));
								// The new due date takes the start's time of day, and a set start
								// shifts by the same amount so the duration is kept. Example:
								// start on day 3, due on day 5, dropped on day 10 gives start day
								// 8 and due day 10.
								System.DateTime tmNewDueDue = new System.DateTime(tmTime.Year, tmTime.Month, tmTime.Day,
									task.StartDate.Hour, task.StartDate.Minute, task.StartDate.Second);
								if (task.StartDate != OutlookHelper.NULL_DATE) {
									System.TimeSpan diff = task.DueDate - task.StartDate;
									task.StartDate = tmNewDueDue - diff;
								}
								task.DueDate = tmNewDueDue;
								// A completed task's completion date moves with it.
								if (task.Complete == true)
									task.DateCompleted = tmNewDueDue;
								task.Save();
							}
							TaskPad.LoadTaskList();
						}
						return DragDropEffects.Move;
					} else if (e.Data.GetDataPresent(DataFormats.Text)) {
						string strText = e.Data.GetData(DataFormats.Text).ToString();
						if (bDrop) {
							NavCalendar_CreateTaskFromText(strText, tmTime);
							TaskPad.LoadTaskList();
						}
						return DragDropEffects.Copy;
					}
				}
			}

			return DragDropEffects.None;
		}

		private void NavCalendar_DragEnter(object sender, DragEventArgs e) {
			e.Effect = NavCalendarHelper_Drag(sender, false, false, e);
		}

		private void NavCalendar_DragOver(object sender, DragEventArgs e) {
			e.Effect = NavCalendarHelper_Drag(sender, false, false, e);
		}

		private void NavCalendar_DragDrop(object sender, DragEventArgs e) {
			e.Effect = NavCalendarHelper_Drag(sender, true, false, e);
		}

		private void NavCalendarToday_DragDrop(object sender, DragEventArgs e) {
			e.Effect = NavCalendarHelper_Drag(sender, true, true, e);
		}

		private void NavCalendarToday_DragEnter(object sender, DragEventArgs e) {
			e.Effect = NavCalendarHelper_Drag(sender, false, true, e);
		}

		private void NavCalendarToday_DragOver(object sender, DragEventArgs e) {
			e.Effect = NavCalendarHelper_Drag(sender, false, true, e);
		}

		/// <summary>
		/// Paints nothing at all, so the controls beneath stay visible while the panel still
		/// receives mouse and drag events.
		/// </summary>
		class TransparentPanel : System.Windows.Forms.Panel {
			public TransparentPanel()
				: base() {
				SetStyle(ControlStyles.UserPaint, true);
			}

			protected override void OnPaint(PaintEventArgs pea) {
			}

			protected override void OnPaintBackground(PaintEventArgs pea) {
			}
		}
	}
}
