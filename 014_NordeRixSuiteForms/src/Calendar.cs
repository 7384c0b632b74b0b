/*
 * Hosts a view control in a home-page panel and runs it as a day, week or month calendar of the
 * Calendar folder. Initialize or DeferViewCtl attaches the folder and a named view.
 * SetCalendarModeAndDate then writes the display mode into the view XML, moves to the chosen date
 * and reruns Calendar_Layout. Calendar_Layout sizes the hosted control against the inner calendar
 * window, which it finds by walking child windows. Static HomePageHelper events link instances:
 * the one under the idle mouse becomes active and answers drag-selection requests, and a date
 * change reaches only the instance whose home page id matches.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteForms.AxViewCtl;
using Garviria.Data;
using Garviria.Mapi;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace NordeRixSuiteForms
{
  public class Calendar : UserControl, IAxViewCtlHostParent, IRegisteredHomePageControl
  {
    #region Private Variables

    /// <summary>
    /// Fallback view definition, used when the hosted control returns empty view XML or XML that
    /// SetViewXML cannot process. It must contain view/mode and view/splitterwidth, because
    /// SetViewXML overwrites those two nodes.
    /// </summary>
    private const string DefaultXML =
      "<?xml version=\"1.0\"?><view type=\"calendar\"><viewname>Day/Week/Month</viewname><viewstyle>table-layout:fixed;width:100%;font-family:Tahoma;font-style:normal;" +
      "font-weight:normal;font-size:8pt;color:Black;font-charset:0</viewstyle><viewtime>0</viewtime><mode>0</mode><daymode>5</daymode><splitterwidth>-1</splitterwidth><splitterheight>-1</splitterheight>" +
      "<displaytimeunits>30</displaytimeunits><taskfilter>1</taskfilter><includenodue>1</includenodue><lunarinfotype>0</lunarinfotype><rokuyou>0</rokuyou><startfield>urn:schemas:calendar:dtstart</startfield><endfield>urn:schemas:calendar:dtend</endfield>" +
      "<daystyle></daystyle><weekstyle></weekstyle><monthstyle></monthstyle><calendarstyle>font-size:16pt</calendarstyle><previewpane><markasread>0</markasread></previewpane>" +
      "<embeddedview type=\"table\"><viewstyle>table-layout:fixed;width:100%;font-family:Tahoma;font-style:normal;font-weight:normal;" +
      "font-size:8pt;color:Black;font-charset:0</viewstyle><viewtime>0</viewtime><linecolor>8421504</linecolor><linestyle>3</linestyle><gridlines>1</gridlines>" +
      "<newitemrow>1</newitemrow><incelledit>1</incelledit><usequickflags>0</usequickflags><collapsestate></collapsestate><rowstyle>background-color:#FFFFFF</rowstyle>" +
      "<headerstyle>background-color:#D3D3D3</headerstyle><previewstyle>color:Blue</previewstyle><arrangement><autogroup>0</autogroup><collapseclient></collapseclient></arrangement>" +
      "<column><name>HREF</name><prop>DAV:href</prop><checkbox>1</checkbox></column><column><heading>Icon</heading><prop>http://schemas.microsoft.com/mapi/proptag/0x0fff0102</prop>" +
      "<bitmap>1</bitmap><maxrows>2090729472</maxrows><width>18</width><style>padding-left:3px;;text-align:center</style></column><column>" +
      "<format>boolicon</format><heading>Complete</heading><prop>http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/811c000b</prop><type>boolean</type>" +
      "<bitmap>1</bitmap><maxrows>288096256</maxrows><width>35</width><style>padding-left:3px;;text-align:center</style>" +
      "<displayformat>3</displayformat></column><column><heading>TaskPad</heading><prop>urn:schemas:httpmail:subject</prop>" +
      "<type>string</type><maxrows>805896192</maxrows><width>15</width><style>padding-left:3px;;text-align:left</style><userheading>TaskPad</userheading></column>" +
      "<groupbydefault>0</groupbydefault><previewpane><markasread>0</markasread></previewpane></embeddedview></view>";

    /// <summary>
    /// Passed to Win32.GetWindow to step from a window to its next sibling while walking the hosted
    /// control's window tree.
    /// </summary>
    private const uint GW_HWNDNEXT = 2;

    /// <summary>
    /// Window layouts told apart by GetOutlookCalendarVersion. Calendar_Layout picks its width and
    /// height corrections from the result, and Unknown gets no correction.
    /// </summary>
    enum OutlookCalendarVersion
    {
      OutlookXPOr2003,
      Outlook2003Updated,
      Outlook2007,
      Unknown
    }

    private AxViewCtlHost ApptList;

    private IContainer components;
    private TransparentPanel m_transparentPanel;
    private UserActivityHook m_userActivityHook;
    /// <summary>
    /// Identifies this instance to HomePageHelper, which records the active view control by this id
    /// when several calendars share the home page.
    /// </summary>
    private Guid m_instanceId;

    /// <summary>
    /// Display mode to show; it stays -1 until Initialize reads it from the registry.
    /// </summary>
    private int m_mode;

    /// <summary>
    /// Mode last written into the view XML. The value -1 means none yet, so the next
    /// SetCalendarModeAndDate always rewrites the XML.
    /// </summary>
    private int m_lastsetmode;
    private DateTime m_date;
    /// <summary>
    /// Date last navigated to. SetCalendarModeAndDate calls GoToDate only when m_date differs from
    /// it, and DateTime equality compares the time of day as well.
    /// </summary>
    private DateTime m_lastsetdate;

    /// <summary>
    /// Keeps the delegate installed as the window procedure reachable, so the garbage collector
    /// cannot free it while native code still calls it.
    /// </summary>
    private Win32.Callback m_KeystrokeCallback;
    private bool m_usingKeyboardHooks;
    /// <summary>
    /// Window procedure that EnableKeyboardHooks replaced. HandleKeystrokes forwards to it, and
    /// DisableKeyboardHooks puts it back.
    /// </summary>
    private Win32.Callback glKBWinRet;

    /// <summary>
    /// View XML saved when the view is deferred and written back when it is resumed.
    /// </summary>
    private string fSaveXML;
    /// <summary>
    /// Set by SetHomePageId; only home-page date changes that carry this id reach this control.
    /// </summary>
    private Guid m_homePageId = Guid.Empty;

    #endregion

    #region Constructor
    
    public Calendar()
    {
      //
      // Required for Windows.Forms Class Composition Designer support
      //

      m_instanceId = Guid.NewGuid();
      InitializeComponent();
            
      m_mode = -1;
      m_lastsetmode = -1;

      m_date = DateTime.Now;
      m_lastsetdate = DateTime.Now;

      // Pressing Delete in the hosted control deletes the selected items.
      ApptList.PreviewKeyDown += new PreviewKeyDownEventHandler(ApptList_PreviewKeyDown);

      // Drop target laid over the control; drops on it arrive in HandleTransparentPanelDrop.
      this.m_transparentPanel = new TransparentPanel();
      this.Controls.Add(this.m_transparentPanel);

      // Mouse hook whose events may mark this instance active (see
      // m_userActivityHook_OnMouseActivity).
      this.m_userActivityHook = new UserActivityHook(true, false);
      this.m_userActivityHook.OnMouseActivity += new MouseEventHandler(m_userActivityHook_OnMouseActivity);

      // Every instance subscribes to this static event, so the handler must filter by the active
      // id. Cleanup removes the subscription so the static event no longer refers to this control.
      HomePageHelper.AxViewCtlDragSelectionRequested += new HomePageHelper.EmptyDelegate(HomePageHelper_AxViewCtlDragSelectionRequested);
    }

    #endregion Constructor

    /// <summary>
    /// Must run before the control is used. The mode comes from the registry value
    /// HomePageCalendarMode, with WorkWeek as the default. Because that mode differs from the
    /// initial m_lastsetmode of -1, the final SetCalendarModeAndDate always writes the view XML. If
    /// SetCalendarView rethrows, the hooks and the mode are never applied.
    /// </summary>
    public void Initialize()
    {
      m_mode = RegistryHelper.GetIntUserValue("HomePageCalendarMode", (int)OutlookCalendarDisplayOption.WorkWeek);
      this.m_date = DateTime.Now;
      this.ApptList.Folder = "Calendar";

      SetCalendarView();
      // Subclasses the control's window only when Connect.OutlookVersion is at least 11. Cleanup
      // reads the same flag to decide whether to restore the window procedure.
      m_usingKeyboardHooks = (Connect.OutlookVersion >= 11);
      if (m_usingKeyboardHooks)
      {
        this.EnableKeyboardHooks();
      }

      SetCalendarModeAndDate();
    }

    private void HomePageHelper_AxViewCtlDragSelectionRequested()
    {
      // Only the instance last marked active answers, so one selection is handed over even though
      // every calendar is subscribed.
      if (HomePageHelper.ActiveAxViewCtlId.Equals(m_instanceId))
      {
        HomePageHelper.SetAxViewCtlDragSelection((Outlook.Selection)ApptList.Selection);
      }
    }

    private void m_userActivityHook_OnMouseActivity(object sender, MouseEventArgs e)
    {
      // Skips events while any button is held. The active instance therefore stays the one chosen
      // before a drag begins, and dragging over another calendar does not switch it.
      if (Control.MouseButtons == MouseButtons.None)
      {
        // Converts the hooked point with PointToClient and tests it against ClientRectangle before
        // marking this instance active.
        if (this.ClientRectangle.Contains(this.PointToClient(e.Location)))
        {
          HomePageHelper.ActiveAxViewCtlId = m_instanceId;
        }
      }
    }

    /// <summary>
    /// Creates and opens one appointment for each dropped entry id, copying its subject and body; a
    /// missing property becomes an empty string. The appointment is shown non-modally, and no Save
    /// call is made here.
    /// </summary>
    public void HandleTransparentPanelDrop(string[] entryIds)
    {
      foreach (string entryId in entryIds)
      {
        Row r = OutlookHelper.GetItemProperties(entryId, new FieldId[] { MapiFields.Field_PR_SUBJECT, MapiFields.Field_PR_BODY });
        Outlook.AppointmentItem appointmentItem = (Outlook.AppointmentItem)Connect.ApplicationObject.CreateItem(Outlook.OlItemType.olAppointmentItem);
        appointmentItem.Subject = r.GetField(MapiFields.Field_PR_SUBJECT, "");
        appointmentItem.Body = r.GetField(MapiFields.Field_PR_BODY, "");
        DateTime dt = DateTime.Now;
        // Drops minutes and seconds, then rounds up to the next full hour when minutes remain. At
        // 14:20 the start is 15:00 and the end is 16:00; at 14:00:40 the start is 14:00 and the
        // end is 15:00.
        DateTime start = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0, 0);
        if (dt.Minute > 0)
        {
          start = start.AddHours(1);
        }
        appointmentItem.Start = start;
        appointmentItem.End = start + new TimeSpan(0, 1, 0, 0, 0);
        appointmentItem.Display(false);
      }
    }

    private void ApptList_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
    {
      if ((e.KeyData & Keys.KeyCode) == Keys.Delete)
      {
        DeleteCurrentListItem();
      }
    }

    /// <summary>
    /// Cleanup runs here when the window is destroyed, and Dispose calls it again. The keyboard-hook
    /// flag is cleared and the activity hook set to null after it stops, so those steps run once,
    /// and the other steps are wrapped in try/catch.
    /// </summary>
    protected override void WndProc(ref System.Windows.Forms.Message m)
    {
      if (m.Msg == Win32.WM_DESTROY)
      {
        Cleanup();
      }

      base.WndProc(ref m);
    }

    /// <summary>
    /// Undoes the setup from the constructor and Initialize. Each later step has its own try/catch,
    /// so one failure does not skip the rest.
    /// </summary>
    private void Cleanup()
    {
      // Runs before ApptList is disposed, because DisableKeyboardHooks reads ApptList.Handle to
      // restore the original window procedure.
      if (m_usingKeyboardHooks)
      {
        m_usingKeyboardHooks = false;
        this.DisableKeyboardHooks();
      }

      try
      {
        if (this.ApptList != null)
        {
          ApptList.PreviewKeyDown -=new PreviewKeyDownEventHandler(ApptList_PreviewKeyDown);
          ApptList.Dispose();
        }
      }
      catch {}
      
      try
      {
        if (m_userActivityHook != null)
        {
          m_userActivityHook.OnMouseActivity -= new MouseEventHandler(m_userActivityHook_OnMouseActivity);
          m_userActivityHook.Stop();
          m_userActivityHook = null;
        }
      }
      catch {}
      
      try
      {
        // Removing a handler that SetHomePageId never added has no effect.
        HomePageHelper.HomePageDateChange -= new HomePageHelper.HomePageDateChangeDelegate(HomePageHelper_HomePageDateChange);
      }
      catch {}

      try
      {
        HomePageHelper.AxViewCtlDragSelectionRequested -= new HomePageHelper.EmptyDelegate(HomePageHelper_AxViewCtlDragSelectionRequested);
      }
      catch {}
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        Cleanup();

        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code
        
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Calendar));

      this.ApptList = new NordeRixSuiteForms.AxViewCtl.AxViewCtlHost();
      ((System.ComponentModel.ISupportInitialize)(this.ApptList)).BeginInit();
      this.SuspendLayout();

      this.ApptList.Enabled = true;
      this.ApptList.Location = new System.Drawing.Point(0, 40);
      this.ApptList.Name = "ApptList";
      this.ApptList.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("ApptList.OcxState")));
      this.ApptList.Size = new System.Drawing.Size(288, 448);
      this.ApptList.TabIndex = 13;

      this.Controls.Add(this.ApptList);
      this.Name = "Calendar";
      this.Size = new System.Drawing.Size(408, 504);
      this.Layout += new System.Windows.Forms.LayoutEventHandler(Calendar_Layout);
      ((System.ComponentModel.ISupportInitialize)(this.ApptList)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion

    public void SetHomePageId(Guid homePageId)
    {
      m_homePageId = homePageId;
      HomePageHelper.HomePageDateChange += new HomePageHelper.HomePageDateChangeDelegate(HomePageHelper_HomePageDateChange);
    }

    private void HomePageHelper_HomePageDateChange(Guid homePageId, DateTime date)
    {
      // A matching id sets the date property, which navigates the view and lays it out again
      // immediately.
      if (homePageId.Equals(m_homePageId))
      {
        this.date = date;
      }
    }

    #region IAxViewCtlHostParent Members

    public void Delete()
    {
      DeleteCurrentListItem();
    }

    #endregion IAxViewCtlHostParent Members
   
    /// <summary>
    /// Adds an appointment to whichever folder the hosted control shows and opens it non-modally.
    /// It then releases the three COM references, the newest first.
    /// </summary>
    public void NewItem()
    {
      Outlook.MAPIFolder active = (Outlook.MAPIFolder)ApptList.ActiveFolder;
      Outlook.Items items = active.Items;
      Outlook.AppointmentItem appointment = (Outlook.AppointmentItem)items.Add("IPM.Appointment");
      appointment.Display(false);
      Connect.CleanlyReleaseComObject(appointment);
      Connect.CleanlyReleaseComObject(items);
      Connect.CleanlyReleaseComObject(active);
    }

    /// <summary>
    /// Tries the named view first, then the second name, and finally an empty name. If all three
    /// fail, it tells the user and rethrows, so Initialize and DeferViewCtl stop at that point.
    /// </summary>
    private void SetCalendarView()
    {
      try
      {
        ApptList.View = "Day/Week/Month";
      }
      catch (Exception)
      {
        try
        {
          ApptList.View = "QuadeLin Daily Tasks";
        }
        catch (Exception)
        {
          try
          {
            ApptList.View = "";
          }
          catch (Exception)
          {
            MessageBox.Show("Your NordeRix calendar views are missing. Choose Options from the Tools menu and press [Reset Views] in the NordeRix tab to correct this problem.", "Missing Calendar View", MessageBoxButtons.OK, MessageBoxIcon.Error);
            throw;
          }
        }
      }
    }

    /// <summary>
    /// Window procedure installed by EnableKeyboardHooks. It answers WM_GETDLGCODE with 1
    /// (DLGC_WANTARROWS) when lParam is zero, so the control claims arrow keys; every other message
    /// goes to the saved original procedure.
    /// </summary>
    private int HandleKeystrokes(IntPtr wHwnd, int wmsg, IntPtr wp_id, IntPtr lp_id)
    {
      if ((wmsg == Win32.WM_GETDLGCODE) && (lp_id == IntPtr.Zero))
      {
        return Win32.DLGC_WANTARROWS;
      }
      //  Handle all other keystrokes and mouse commands in the standard way

      return Win32.CallWindowProc(glKBWinRet, wHwnd, wmsg, wp_id, lp_id);
    }

    private delegate void LayoutDelegate(object sender, LayoutEventArgs e);

    /// <summary>
    /// With true, it saves the view XML (only when Connect.OutlookVersion is above 9), defers
    /// updates and detaches the folder. With false, it reattaches the folder, reapplies the view,
    /// ends the deferral and restores the saved XML. The restore comes after SetCalendarView so the
    /// named view does not overwrite it.
    /// </summary>
    public void DeferViewCtl(bool bDefer)
    {
      if (bDefer)
      {
        //NEW for Outlook 2002+ in DefferViewCtl(Save XML)
        if (Connect.OutlookVersion > 9)
        {
          try 
          {
            fSaveXML = this.ApptList.ViewXML;
          }
          catch
          {
          }
        }
        //END
        this.ApptList.DeferUpdate = bDefer;
        this.ApptList.Folder = "";
      }
      else
      {
        this.ApptList.Folder = "Calendar";
        SetCalendarView();
        this.ApptList.DeferUpdate = bDefer;

        //NEW for Outlook 2002+ in DefferViewCtl(Restore XML)
        if ((Connect.OutlookVersion > 9) && (fSaveXML != null) && (fSaveXML.Length > 0))
        {
          try
          {
            this.ApptList.ViewXML = fSaveXML;
          }
          catch
          {
          }
        }
        //END

        m_lastsetmode = -1;
        SetCalendarModeAndDate();
        this.ApptList.ForceUpdate();
      }
    }



    private void Calendar_Layout(object sender, LayoutEventArgs e)
    {
      // Layout may be raised off the UI thread, so the call is re-run there through Invoke.
      if (InvokeRequired == true)
      {
        LayoutDelegate layoutDelegate = new LayoutDelegate(Calendar_Layout);
        object[] args = { sender, e };
        Invoke(layoutDelegate, args);
        return;
      }

      // The hosted control is moved one pixel up and left, and the sizes below are worked out from
      // that offset.
      ApptList.Left = -1;
      ApptList.Top = -1;


      OutlookCalendarVersion version = GetOutlookCalendarVersion();
      IntPtr calendarActiveWindow = FindCurrentActiveCalendarWindow();
      bool hasStatusBar = false;
      int statusBarHeight = 0;
      bool adjustWidth = false;
      int desiredWidthOffset = 0;
      if (version == OutlookCalendarVersion.OutlookXPOr2003)
      {
        adjustWidth = true;
      }
      else if (version == OutlookCalendarVersion.Outlook2003Updated)
      {
        adjustWidth = true;
        desiredWidthOffset = 18;
      }
      else if (version == OutlookCalendarVersion.Outlook2007)
      {
        adjustWidth = true;
        desiredWidthOffset = 18;
        hasStatusBar = true;

        statusBarHeight = 0;
      }

      // With Top at -1 this equals this.Height; a 500-pixel control gives 500.
      int rectBottom = this.Height - ApptList.Top - 1;
      if (hasStatusBar && (calendarActiveWindow != IntPtr.Zero))
      {
        ApptList.Height = Parent.Height;

        Win32.RECT r = new Win32.RECT();

        // Makes up to five passes. Each pass measures the inner calendar window and grows ApptList
        // by the shortfall. For example, an inner window of 480 against a rectBottom of 500 gives
        // dx 20, so ApptList.Height increases by 20. The loop stops once the heights match.
        for (int i = 0; i < 5; i++)
        {
          Win32.GetWindowRect(calendarActiveWindow, ref r);

          if (r.Height() + statusBarHeight == rectBottom)
          {
            break;
          }

          int dx = rectBottom - (r.Height() + statusBarHeight);
          int newHeight = ApptList.Height + dx;
          ApptList.Height = newHeight;
        }
      }
      else
      {
        // With Top at -1 this gives this.Height + 3, reaching past the lower edge.
        ApptList.Height = this.Height - ApptList.Top + 2;
      }
      
      if (adjustWidth && (calendarActiveWindow != IntPtr.Zero))
      {
        // The offset becomes 1 or 19. With this.Width 400, an inner width of 370 and offset 19,
        // ApptList.Width grows by 11. The method returns once inner width plus offset equals
        // this.Width, after at most five passes.
        desiredWidthOffset++;
        Win32.RECT r = new Win32.RECT();

        for (int i = 0; i < 5; i++)
        {
          Win32.GetWindowRect(calendarActiveWindow, ref r);

          if (r.Width() + desiredWidthOffset == this.Width)
          {
            return;
          }

          ApptList.Width = (ApptList.Width + (this.Width - (r.Width() + desiredWidthOffset)));
        }
      }
      else
      {
        ApptList.Width = this.Width;
      }
    }

    /// <summary>
    /// Probes the hosted control's window tree in three passes. A visible day, week or month window
    /// as the next sibling of the first grandchild means OutlookXPOr2003. Otherwise, a
    /// grandchild-level window with class scrollbar (any case) means Outlook2003Updated, and then
    /// nuiscrollbar means Outlook2007. Earlier passes win; with no match it writes a trace line and
    /// returns Unknown.
    /// </summary>
    private OutlookCalendarVersion GetOutlookCalendarVersion()
    {
      IntPtr viewCtlWindow = ApptList.Handle;
      IntPtr tempWindow = Win32.GetWindow(viewCtlWindow, Win32.GW_CHILD);
      tempWindow = Win32.GetWindow(tempWindow, Win32.GW_CHILD);
      tempWindow = Win32.GetWindow(tempWindow, GW_HWNDNEXT);
      if (IsCurrentActiveCalendar(tempWindow))
      {
        return OutlookCalendarVersion.OutlookXPOr2003;
      }

      tempWindow = Win32.GetWindow(viewCtlWindow, Win32.GW_CHILD);
      tempWindow = Win32.GetWindow(tempWindow, Win32.GW_CHILD);
      string className = null;
      for (; tempWindow != IntPtr.Zero; tempWindow = Win32.GetWindow(tempWindow, GW_HWNDNEXT))
      {
        className = Win32.GetClassName(tempWindow);
        if (className != null && className.ToLower().Equals("scrollbar"))
        {
          return OutlookCalendarVersion.Outlook2003Updated;
        }
      }

      tempWindow = Win32.GetWindow(viewCtlWindow, Win32.GW_CHILD);
      tempWindow = Win32.GetWindow(tempWindow, Win32.GW_CHILD);
      className = null;
      for (; tempWindow != IntPtr.Zero; tempWindow = Win32.GetWindow(tempWindow, GW_HWNDNEXT))
      {
        className = Win32.GetClassName(tempWindow);
        if (className != null && className.ToLower().Equals("nuiscrollbar"))
        {
          return OutlookCalendarVersion.Outlook2007;
        }
      }

      Trace.WriteLine("Unable to detect version of Outlook Calendar");
      return OutlookCalendarVersion.Unknown;
    }

    private IntPtr FindCurrentActiveCalendarWindow()
    {
      IntPtr viewCtlWindow = ApptList.Handle;
      return CheckWindowAndChildren(viewCtlWindow);
    }

    /// <summary>
    /// Depth-first search that tests the window itself, then each child subtree in sibling order.
    /// It returns the first visible calendar window found, or IntPtr.Zero.
    /// </summary>
    private IntPtr CheckWindowAndChildren(IntPtr window)
    {
      if (IsCurrentActiveCalendar(window))
      {
        return window;
      }

      IntPtr tempWindow;
      for (tempWindow = Win32.GetWindow(window, Win32.GW_CHILD); tempWindow != IntPtr.Zero; tempWindow = Win32.GetWindow(tempWindow, GW_HWNDNEXT))
      {
        IntPtr result = CheckWindowAndChildren(tempWindow);
        if (result != IntPtr.Zero)
        {
          return result;
        }
      }
      return IntPtr.Zero;
    }

    private bool IsCurrentActiveCalendar(IntPtr window)
    {
      string windowText = Win32.GetWindowText(window);
      // Captions must match exactly, including case, and the window must also be visible.
      if (windowText.Equals("Day View") || windowText.Equals("Week View") || windowText.Equals("Month View"))
      {
        if (Win32.IsWindowVisible(window))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Replaces the hosted control's window procedure with HandleKeystrokes and keeps the previous
    /// one. Reading ApptList.Handle creates the handle if it does not yet exist.
    /// </summary>
    private void EnableKeyboardHooks()
    {
      m_KeystrokeCallback = new Win32.Callback(this.HandleKeystrokes);
      IntPtr viewCtlWindow = ApptList.Handle;
      glKBWinRet = Win32.SetWindowLongPtr(viewCtlWindow, Win32.GWL_WNDPROC, m_KeystrokeCallback);
    }

    /// <summary>
    /// Puts the saved procedure back and drops both delegates; it assumes EnableKeyboardHooks ran
    /// on the same handle.
    /// </summary>
    private void DisableKeyboardHooks()
    {
      IntPtr viewCtlWindow = ApptList.Handle;
      Win32.SetWindowLongPtr(viewCtlWindow, Win32.GWL_WNDPROC, glKBWinRet);
      m_KeystrokeCallback = null;
      glKBWinRet = null;
    }

    #region properties

    public int Mode
    {
      get { return m_mode; }
      // Setting the mode applies it immediately, but the view XML is rewritten only when the mode
      // differs from the one last written.
      set
      {
        m_mode = value;
        SetCalendarModeAndDate();
      }
    }

    public DateTime date
    {
      get { return m_date; }
      // Setting the date navigates and lays out immediately.
      set
      {
        m_date = value;
        SetCalendarModeAndDate();
      }
    }

    public AxViewCtlHost List
    {
      get { return ApptList; }
    }

    #endregion properties

    #region private functions

    /// <summary>
    /// Deletes every item in the hosted control's selection, walking the 1-based collection from
    /// Count down to 1. Each item is released after deletion, then the selection itself. With no
    /// selection, it does nothing.
    /// </summary>
    private void DeleteCurrentListItem()
    {
      object selectionObject = this.ApptList.Selection;

      if (selectionObject != null)
      {
        Outlook.Selection selection = (Outlook.Selection)selectionObject;

        if (selection != null)
        {
          for (int i = selection.Count; i > 0; i--)
          {
            object item = selection[i];
            OutlookHelper.DeleteOutlookObject(item);
            Connect.CleanlyReleaseComObject(item);
          }
          Connect.CleanlyReleaseComObject(selection);
        }

        Connect.CleanlyReleaseComObject(selectionObject);
      }
    }

    /// <summary>
    /// Throws when xml is malformed or lacks view/mode or view/splitterwidth, because
    /// SelectSingleNode then returns null. The mode is written as its integer text, and the
    /// splitter width is forced to 0.
    /// </summary>
    private void SetViewXML(string xml)
    {
      XmlDocument doc = new XmlDocument();
      doc.LoadXml(xml);

      XmlNode mode = doc.SelectSingleNode("view/mode");
      mode.InnerXml = m_mode.ToString();

      XmlNode splt = doc.SelectSingleNode("view/splitterwidth");
      splt.InnerXml = "0";

      this.ApptList.ViewXML = doc.OuterXml;
    }


    /// <summary>
    /// Applies pending state in a fixed order. First, when m_mode differs from m_lastsetmode, it
    /// rewrites the view XML. Next, it navigates when m_date differs from m_lastsetdate. Last, it
    /// always runs the layout.
    /// </summary>
    private void SetCalendarModeAndDate()
    {
      if (m_mode != m_lastsetmode)
      {
        string viewXml = this.ApptList.ViewXML;

        if ((viewXml != null) && (viewXml.Length > 0))
        {
          try
          {
            // If the control's own XML cannot be processed, the catch falls back to DefaultXML,
            // which then replaces the whole view definition.
            SetViewXML(this.ApptList.ViewXML);
          }
          catch
          {
            SetViewXML(DefaultXML);
          }
        }
        else
        {
          SetViewXML(DefaultXML);
        }
        m_lastsetmode = m_mode;
        // After a mode change, m_lastsetdate becomes the current time. The comparison below
        // therefore runs GoToDate unless m_date holds exactly that tick value.
        m_lastsetdate = DateTime.Now;
      }

      if (m_date != m_lastsetdate)
      {
        // The date is passed as a short date string in the current culture; the time of day is
        // dropped.
        ApptList.GoToDate(m_date.ToShortDateString());
        m_lastsetdate = m_date;
      }

      // Passes null arguments; Calendar_Layout does not read them.
      Calendar_Layout(null, null);
    }

    #endregion
  }
}
