/*
 * Hosts two navigation targets side by side in a split container and presents them to the outer
 * host as one target. Navigate takes a both/first|second path, as built by CreateUriFromTwo, and
 * routes each part to its own panel through NavigatePanel. It then applies query options such as
 * orientation and split position. Targets that begin with Target1Name or Target2Name go to one
 * panel only. Each panel gets its own PanelNavHost, which rewrites a child's link targets with the
 * panel prefix and forwards titles, locations and history to the outer host. Commands, titles,
 * state and Find are combined or dispatched across both children, and a button drawn on the
 * splitter collapses and restores Panel1.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Globalization;
using System.Collections.Specialized;

namespace Garviria.OnCourse
{
  public class SplitNavTarget : SplitContainer, INavTarget, ICommandTarget
  {
    /// <summary>
    /// Prefixes that mark a target name as addressed to Panel1 or Panel2. Both have the same
    /// length, which Navigate relies on when it strips either one using Target1Name.Length.
    /// </summary>
    public const string Target1Name = "_xa";
    public const string Target2Name = "_xb";
    /// <summary>
    /// Custom target name a child uses to reach the containing page; PanelNavHost compares it
    /// upper-cased and turns it into _SELF.
    /// </summary>
    public const string TargetTopName = "_PARENT";

    private IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // Panel1
      // 
      this.Panel1.Enter += new System.EventHandler(this.Panel1_Enter);
      // 
      // Panel2
      // 
      this.Panel2.Enter += new System.EventHandler(this.Panel2_Enter);
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Outer host set by Initialize. Every PanelNavHost forwards to it, so Initialize must run
    /// before any child navigates or reports a change.
    /// </summary>
    private INavHost fHost = null;
    /// <summary>
    /// Per-panel hosts created once in the constructor and reused for every child target placed in
    /// that panel.
    /// </summary>
    private PanelNavHost fHost1 = null, fHost2 = null;
    /// <summary>
    /// Current child of each panel. It is null until the panel is first navigated and after its
    /// child closes itself, and NavigatePanel replaces it when a URI of another type arrives.
    /// </summary>
    private INavTarget fTarget1 = null, fTarget2 = null;
    private string fTitleFormat = "{0} - {1}";
    /// <summary>
    /// Splitter distance to restore when Panel1 is shown again; it is -1 while Panel1 is visible.
    /// </summary>
    private int fUncollapsedDistance = -1;
    private bool fAllowClickHide = true;
    private Color fClickHideButtonColor = SystemColors.ControlDark;
    /// <summary>
    /// Panel that should regain focus after splitter clicks and navigation; it is set by
    /// SaveFocusedPanel and by the panel Enter handlers.
    /// </summary>
    private Control fFocusedPanel = null;
    /// <summary>
    /// True while Navigate runs. The panel Enter handlers then send focus back to the saved panel
    /// instead of adopting the panel a new child was added to.
    /// </summary>
    private bool fNavigating = false;

    public SplitNavTarget()
    {
      InitializeComponent();
      Width = 1024;
      Height = 768;
      // A minimum of 0 lets the splitter reach distance 1, the position that Panel1Hidden counts
      // as hidden.
      Panel1MinSize = 0;
      SplitterWidth = 8;
      TabStop = false;
      // The flag selects which panel and which prefix each host serves.
      fHost1 = new PanelNavHost(this, true);
      fHost2 = new PanelNavHost(this, false);
    }

    private delegate void VoidDelegate();

    /// <summary>
    /// Toggles Panel1. Collapsing stores the current distance and moves the splitter to 1.
    /// Restoring reuses the stored distance, or 200 when no value above 1 was stored, and then
    /// resets the store to -1. Focus moves to the visible panel only if it was already inside the
    /// container. E.g. a distance of 350 collapses to 1 with 350 kept, and the next call returns to
    /// 350.
    /// </summary>
    private void HideShowPanel1()
    {
      if (SplitterDistance > 1) {
        fUncollapsedDistance = SplitterDistance;
        SplitterDistance = 1;
        if (ContainsFocus) { Panel2.Focus(); }
      } else {
        if (fUncollapsedDistance <= 1) {
          fUncollapsedDistance = 200;
        }
        SplitterDistance = fUncollapsedDistance;
        fUncollapsedDistance = -1;
        if (ContainsFocus) { Panel1.Focus(); }
      }
    }

    /// <summary>
    /// Position Panel1 has when shown. While Panel1 is collapsed, this reads and writes the stored
    /// distance, so setting it does not reopen the panel.
    /// </summary>
    [Browsable(false)]
    public int SplitterVisibleDistance
    {
      get { return (Panel1Hidden) ? fUncollapsedDistance : SplitterDistance; }
      set {
        if (Panel1Hidden) {
          fUncollapsedDistance = value;
        } else {
          SplitterDistance = value;
        }
      }
    }
    /// <summary>
    /// Records the focused panel, but only when focus is inside the container; otherwise the
    /// previous value stays. If focus sits on the splitter itself, it picks Panel2 when Panel1 is
    /// collapsed and Panel1 otherwise.
    /// </summary>
    private void SaveFocusedPanel()
    {
      if (ContainsFocus) {
        if (Panel1.ContainsFocus) {
          fFocusedPanel = Panel1;
        } else if (Panel2.ContainsFocus) {
          fFocusedPanel = Panel2;
        } else if (Panel1Hidden) {
          fFocusedPanel = Panel2;
        } else {
          fFocusedPanel = Panel1;
        }
      }
    }
    /// <summary>
    /// Clicking the splitter takes focus from the panels, so the owning panel is recorded on press
    /// and refocused on release.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      SaveFocusedPanel();
    }
    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      if (fFocusedPanel != null) { fFocusedPanel.Focus(); }
    }
    /// <summary>
    /// Entering the container forwards focus to the last recorded panel rather than leaving it on
    /// the splitter.
    /// </summary>
    protected override void OnEnter(EventArgs e)
    {
      base.OnEnter(e);
      if (fFocusedPanel != null) { fFocusedPanel.Focus(); }
    }
    protected override void OnClick(EventArgs e)
    {
      base.OnClick(e);
      if (fAllowClickHide) {
        // Posted with BeginInvoke, so the toggle runs after the current click handling has
        // returned.
        BeginInvoke(new VoidDelegate(HideShowPanel1));
      }
    }
    /// <summary>
    /// The collapse button is drawn centred on the splitter, so the whole control is repainted
    /// whenever its size changes.
    /// </summary>
    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);
      Invalidate();
    }
    /// <summary>
    /// Draws a 20-pixel button centred along the splitter, with a two-line arrow showing which way
    /// a click moves it. In horizontal orientation the arrow points down while Panel1 is hidden and
    /// up while it is shown. In vertical orientation it points right when hidden and left when
    /// shown. E.g. a splitter 600 wide places the button at x = 290.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      if (fAllowClickHide) {
        Brush b = new SolidBrush(fClickHideButtonColor);
        Pen p = new Pen(ForeColor);
        if (Orientation == Orientation.Horizontal) {
          e.Graphics.FillRectangle(b,
            SplitterRectangle.Width / 2 - 10, SplitterRectangle.Y - 1,
            20, SplitterRectangle.Height + 1);
          e.Graphics.DrawRectangle(p,
            SplitterRectangle.Width / 2 - 10, SplitterRectangle.Y - 1,
            20, SplitterRectangle.Height + 1);
          if (Panel1Hidden) {
            e.Graphics.DrawLine(p,
              SplitterRectangle.Width / 2 - 4, SplitterRectangle.Y + 2,
              SplitterRectangle.Width / 2, SplitterRectangle.Y + SplitterRectangle.Height - 2);
            e.Graphics.DrawLine(p,
              SplitterRectangle.Width / 2 + 4, SplitterRectangle.Y + 2,
              SplitterRectangle.Width / 2, SplitterRectangle.Y + SplitterRectangle.Height - 2);
          } else {
            e.Graphics.DrawLine(p,
              SplitterRectangle.Width / 2 - 4, SplitterRectangle.Y + SplitterRectangle.Height - 2,
              SplitterRectangle.Width / 2, SplitterRectangle.Y + 2);
            e.Graphics.DrawLine(p,
              SplitterRectangle.Width / 2 + 4, SplitterRectangle.Y + SplitterRectangle.Height - 2,
              SplitterRectangle.Width / 2, SplitterRectangle.Y + 2);
          }
        } else {
          e.Graphics.FillRectangle(b,
            SplitterRectangle.X - 1, SplitterRectangle.Height / 2 - 10,
            SplitterRectangle.Width + 1, 20);
          e.Graphics.DrawRectangle(p,
            SplitterRectangle.X - 1, SplitterRectangle.Height / 2 - 10,
            SplitterRectangle.Width + 1, 20);
          if (Panel1Hidden) {
            e.Graphics.DrawLine(p,
              SplitterRectangle.X + 2, SplitterRectangle.Height / 2 - 4,
              SplitterRectangle.X + SplitterRectangle.Width - 2, SplitterRectangle.Height / 2);
            e.Graphics.DrawLine(p,
              SplitterRectangle.X + 2, SplitterRectangle.Height / 2 + 4,
              SplitterRectangle.X + SplitterRectangle.Width - 2, SplitterRectangle.Height / 2);
          } else {
            e.Graphics.DrawLine(p,
              SplitterRectangle.X + SplitterRectangle.Width - 2, SplitterRectangle.Height / 2 - 4,
              SplitterRectangle.X + 2, SplitterRectangle.Height / 2);
            e.Graphics.DrawLine(p,
              SplitterRectangle.X + SplitterRectangle.Width - 2, SplitterRectangle.Height / 2 + 4,
              SplitterRectangle.X + 2, SplitterRectangle.Height / 2);
          }
        }
      }
    }

    /// <summary>
    /// Composite format for Title, where {0} is Panel1's title and {1} is Panel2's. It is used only
    /// when both titles are non-empty, and the titleformat query option in Navigate can replace it.
    /// </summary>
    [DefaultValue("{0} - {1}")]
    public virtual string TitleFormat
    {
      get { return fTitleFormat; }
      set { fTitleFormat = value; }
    }

    [DefaultValue(true)]
    public bool AllowClickHide
    {
      get { return fAllowClickHide; }
      set { fAllowClickHide = value; }
    }
    [DefaultValue("ControlDark")]
    public Color ClickHideButtonColor
    {
      get { return fClickHideButtonColor; }
      set { fClickHideButtonColor = value; }
    }

    /// <summary>
    /// Derived from the splitter position rather than stored: a distance of 1 or less counts as
    /// hidden. Setting it toggles only when the state differs, so assigning the current value does
    /// nothing.
    /// </summary>
    [DefaultValue(false)]
    public bool Panel1Hidden
    {
      get { return (SplitterDistance <= 1); }
      set {
        if (Panel1Hidden != value) {
          HideShowPanel1();
        }
      }
    }

    protected INavHost Host { get { return fHost; } }

    /// <summary>
    /// Sends the command to exactly one child. A focused child control that accepts commands comes
    /// first, with Panel2 checked before Panel1. Failing that, any child that accepts commands is
    /// used, again Panel2 first. Nothing happens when neither child implements ICommandTarget.
    /// </summary>
    public void ExecuteCommand(Command command)
    {
      if ((fTarget2 is Control)
       && (fTarget2 as Control).ContainsFocus
       && (fTarget2 is ICommandTarget)) {
        (fTarget2 as ICommandTarget).ExecuteCommand(command);
      } else if ((fTarget1 is Control)
              && (fTarget1 as Control).ContainsFocus
              && (fTarget1 is ICommandTarget)) {
        (fTarget1 as ICommandTarget).ExecuteCommand(command);
      } else if (fTarget2 is ICommandTarget) {
        (fTarget2 as ICommandTarget).ExecuteCommand(command);
      } else if (fTarget1 is ICommandTarget) {
        (fTarget1 as ICommandTarget).ExecuteCommand(command);
      }
    }
    /// <summary>
    /// Uses the same priority as ExecuteCommand, so the reported status matches the child that
    /// would run the command; returns false when no child accepts commands.
    /// </summary>
    public bool GetCommandStatus(Command command)
    {
      if ((fTarget2 is Control)
       && (fTarget2 as Control).ContainsFocus
       && (fTarget2 is ICommandTarget)) {
        return (fTarget2 as ICommandTarget).GetCommandStatus(command);
      } else if ((fTarget1 is Control)
              && (fTarget1 as Control).ContainsFocus
              && (fTarget1 is ICommandTarget)) {
        return (fTarget1 as ICommandTarget).GetCommandStatus(command);
      }else if (fTarget2 is ICommandTarget) {
        return (fTarget2 as ICommandTarget).GetCommandStatus(command);
      } else if (fTarget1 is ICommandTarget) {
        return (fTarget1 as ICommandTarget).GetCommandStatus(command);
      }
      return false;
    }

    /// <summary>
    /// When one title is null or empty, the other is returned unformatted, so a one-sided page
    /// shows no separator. E.g. "Notes" and "Lecture" give "Notes - Lecture" with the default
    /// format.
    /// </summary>
    public virtual string Title
    {
      get
      {
        string t1 = string.Empty, t2 = string.Empty;
        if (fTarget1 != null) { t1 = fTarget1.Title; }
        if (fTarget2 != null) { t2 = fTarget2.Title; }

        if ((t1 == null) || (t1.Length == 0)) { return t2; }
        if ((t2 == null) || (t2.Length == 0)) { return t1; }

        return String.Format(CultureInfo.CurrentCulture, fTitleFormat, t1, t2);
      }
    }

    /// <summary>
    /// Returns null here, so PanelNavHost.ImageChange forwards null to the outer host.
    /// </summary>
    public virtual Image Image { get { return null; } }

    /// <summary>
    /// Bundles both children's states into a NavState, and Navigate splits it back so each panel
    /// regains its own state; a missing child leaves its slot null.
    /// </summary>
    public virtual object GetState()
    {
      NavState state = new NavState();
      if (fTarget1 != null) { state.State1 = fTarget1.GetState(); }
      if (fTarget2 != null) { state.State2 = fTarget2.GetState(); }
      return state;
    }

    /// <summary>
    /// Describes both panels in one both/first|second URI, so navigating to it later re-creates
    /// both children.
    /// </summary>
    public virtual Uri LocationUri
    {
      get {
        UriBuilder builder = new UriBuilder(
          TabbedBrowser.CreateUriFromType(GetType()));
        Uri fst = (fTarget1 == null) ? null : fTarget1.LocationUri;
        Uri snd = (fTarget2 == null) ? null : fTarget2.LocationUri;

        return CreateUriFromTwo(fst, snd);
      }
    }

    /// <summary>
    /// Builds the base URI for this type and sets its path to both/ followed by the two URIs joined
    /// by a bar. Each URI is escaped with EscapeDataString, so its own slashes stay inside one path
    /// segment. A null side becomes empty, e.g. a null first URI gives both/| followed by the
    /// escaped second. Any exception yields null.
    /// </summary>
    public static Uri CreateUriFromTwo(Uri first, Uri second)
    {
      try
      {
        UriBuilder builder = new UriBuilder(
          TabbedBrowser.CreateUriFromType(typeof(SplitNavTarget)));

        // Target 1
        string fst = string.Empty;
        if (first != null) {
          fst = Uri.EscapeDataString(first.ToString());
        }

        // Target 2
        string snd = string.Empty;
        if (second != null) {
          snd = Uri.EscapeDataString(second.ToString());
        }

        builder.Path = String.Format(CultureInfo.InvariantCulture,
          "both/{0}|{1}", fst, snd);

        return builder.Uri;
      } catch {
        return null;
      }
    }
    public virtual void Initialize(INavHost navHost) { fHost = navHost; }

    /// <summary>
    /// Either child can veto leaving the page; an empty panel never blocks it.
    /// </summary>
    public virtual bool CanNavigateAway()
    {
      if ((fTarget1 != null) && (!fTarget1.CanNavigateAway())) { return false; }
      if ((fTarget2 != null) && (!fTarget2.CanNavigateAway())) { return false; }
      return true;
    }

    /// <summary>
    /// Handles two URI forms. A both/ path fills each side whose part is non-empty, leaves the
    /// other panel untouched, and then applies query options. Any other URI goes to a single panel
    /// chosen from the target. Focus is saved before the children change and put back afterwards.
    /// </summary>
    public virtual void Navigate(Uri uri, NavigationArgs args)
    {
      fNavigating = true;
      SaveFocusedPanel();
      Control oldFocusedPanel = fFocusedPanel;

      string target = args.Target;
      string originalTarget = target;
      if (target.StartsWith(Target1Name)
       || target.StartsWith(Target2Name)) {
        // Strips the prefix for either panel. E.g. "_xb_xa" becomes "_xa", which the child is left
        // to route in turn.
        originalTarget = target.Substring(Target1Name.Length);
      }

      // A NavState from GetState is split so each panel gets its own half; any other state object
      // is passed whole to both panels.
      object state = args.State;
      object state1 = state;
      object state2 = state;
      if (state is NavState) {
        state1 = (state as NavState).State1;
        state2 = (state as NavState).State2;
      }

      NavigationFlags flags = args.Flags;

      string path = uri.AbsolutePath;

      if (path.ToLowerInvariant().StartsWith("/both/")) {
        path = path.Substring("/both/".Length);
        // AbsolutePath can hold the separator escaped as %7C, so it is turned back into a bar
        // before splitting. An empty side, as in "|x", leaves that panel as it was.
        path = path.Replace("%7C", "|");
        string[] both = path.Split('|');
        if (both.Length > 0 && both[0].Length > 0) {
          Uri first = new Uri(Uri.UnescapeDataString(both[0]));
          NavigatePanel(Panel1, ref fTarget1, first,
            new NavigationArgs(originalTarget, flags, state1,
              args.PostData, args.Headers));
        }
        if (both.Length > 1 && both[1].Length > 0) {
          Uri second = new Uri(Uri.UnescapeDataString(both[1]));
          NavigatePanel(Panel2, ref fTarget2, second,
            new NavigationArgs(originalTarget, flags, state2,
              args.PostData, args.Headers));
        }
        // Options in the query string
        NameValueCollection queryParams
          = HttpUtility.ParseQueryString(uri.Query);
        // Unknown keys are ignored, and unparsable values leave the current setting. E.g.
        // ?orientation=horizontal&splitposition=300 stacks the panels with Panel1 300 pixels high.
        foreach (string paramName in queryParams.Keys) {
          string paramValue = queryParams[paramName];
          switch (paramName) {
            case "orientation":
              try { Orientation = (Orientation)Enum.Parse(
                typeof(Orientation), paramValue, true); }
              catch (ArgumentException) { }
              break;

            case "fixed":
              bool fixedTemp;
              if (bool.TryParse(paramValue, out fixedTemp)) {
                IsSplitterFixed = fixedTemp;
              }
              break;

            case "splitposition":
              int distance;
              if (int.TryParse(paramValue, out distance)) {
                // Clears the fixed flag while the splitter moves, then restores the flag's earlier
                // value, so a fixed option in the same query keeps its effect.
                bool wasFixed = IsSplitterFixed;
                IsSplitterFixed = false;
                SplitterDistance = distance;
                IsSplitterFixed = wasFixed;
              }
              break;

            case "titleformat":
              TitleFormat = HttpUtility.UrlDecode(paramValue);
              break;
          }
        }
      } else {
        // An absolute target carries a panel prefix and keeps the rest for the child. The bare
        // names "a" and "b", the prefixes without "_x", address a panel directly and pass an empty
        // target, so the child handles the URI itself.
        TargetType tt = TabbedBrowser.GetTargetType(target);
        if (tt == TargetType.AbsolutePath) {
          if (target.StartsWith(Target1Name)) {
            NavigatePanel(Panel1, ref fTarget1, uri,
              new NavigationArgs(originalTarget, flags, state1,
                args.PostData, args.Headers));
          } else if (target.StartsWith(Target2Name)) {
            NavigatePanel(Panel2, ref fTarget2, uri,
              new NavigationArgs(originalTarget, flags, state2,
                args.PostData, args.Headers));
          }
        } else if (target == Target1Name.Substring("_x".Length)) {
          NavigatePanel(Panel1, ref fTarget1, uri,
            new NavigationArgs(string.Empty, flags, state,
              args.PostData, args.Headers));
        } else if (target == Target2Name.Substring("_x".Length)) {
          NavigatePanel(Panel2, ref fTarget2, uri,
            new NavigationArgs(string.Empty, flags, state,
              args.PostData, args.Headers));
        }
      }
      // Focus is put back only when it is still inside the container, so navigation never pulls
      // focus in from elsewhere.
      if (ContainsFocus && oldFocusedPanel != null) {
        fFocusedPanel = oldFocusedPanel;
        oldFocusedPanel.Focus();
      }
      fNavigating = false;
    }

    public INavTarget Target1 { get { return fTarget1; } }
    public INavTarget Target2 { get { return fTarget2; } }

    /// <summary>
    /// Selects the panel by flag and passes the matching target field by reference, so replacing
    /// the child updates that field.
    /// </summary>
    private void NavigatePanel(Uri uri, NavigationArgs args, bool panel1)
    {
      if (panel1) {
        NavigatePanel(Panel1, ref fTarget1, uri, args);
      } else {
        NavigatePanel(Panel2, ref fTarget2, uri, args);
      }
    }

    /// <summary>
    /// Reuses the panel's current child when the new URI is of the same type as the child's
    /// location, or when the target is an absolute path aimed inside it. Otherwise the child is
    /// removed, disposed and replaced by a target created from the URI. A new child is given the
    /// panel's host before its first navigation and is then docked to fill the panel. If no target
    /// can be created, the panel stays empty and the field stays null.
    /// </summary>
    private void NavigatePanel(SplitterPanel panel, ref INavTarget navTarget,
      Uri uri, NavigationArgs args)
    {
      PanelNavHost host = (panel == Panel1) ? fHost1 : fHost2;

      if (navTarget != null) {
        TargetType targetType = TabbedBrowser.GetTargetType(args.Target);
        if (TabbedBrowser.AreUrisSameType(uri, navTarget.LocationUri)
         || (targetType == TargetType.AbsolutePath)) {
          navTarget.Navigate(uri, args);
          return;
        } else {
          panel.Controls.Clear();
          if (navTarget is Control) {
            (navTarget as Control).Dispose();
          }
          navTarget = null;
        }
      }
      navTarget = TabbedBrowser.CreateNavTargetFromUri(uri);
      if (navTarget != null) {
        navTarget.Initialize(host);
        navTarget.Navigate(uri, args);
        Control control = navTarget as Control;
        if (control != null) {
          control.Dock = DockStyle.Fill;
          panel.Controls.Add(control);
        }
      }
      if (ParentForm != null) { ParentForm.Activate(); }
    }

    public virtual void PerformRefresh()
    {
      if (fTarget1 != null) { fTarget1.PerformRefresh(); }
      if (fTarget2 != null) { fTarget2.PerformRefresh(); }
    }

    /// <summary>
    /// A prefixed absolute name goes to the matching child with the prefix stripped, and the prefix
    /// is put back on the answer. If that child is absent, or the name is not absolute, each child
    /// is searched, Panel1 first. A hit is returned with that panel host's TargetName, the panel's
    /// prefix, in front; the result is null when neither child knows the name.
    /// </summary>
    public virtual string Find(string targetName)
    {
      if (TabbedBrowser.GetTargetType(targetName) == TargetType.AbsolutePath) {
        if (targetName.StartsWith(Target1Name) && fTarget1 != null) {
          return Target1Name + fTarget1.Find(targetName.Substring(Target1Name.Length));
        } else if (targetName.StartsWith(Target2Name) && fTarget2 != null) {
          return Target2Name + fTarget2.Find(targetName.Substring(Target2Name.Length));
        }
      }
      string result;
      if (fTarget1 != null && fHost1 != null) {
        result = fTarget1.Find(targetName);
        if ((result != null) && (result.Length > 0)) {
          return fHost1.TargetName + result;
        }
      }
      if (fTarget2 != null && fHost2 != null) {
        result = fTarget2.Find(targetName);
        if ((result != null) && (result.Length > 0)) {
          return fHost2.TargetName + result;
        }
      }
      return null;
    }

    /// <summary>
    /// While Navigate runs, entering this panel when another one is saved sends focus back to the
    /// saved panel. Otherwise this panel becomes the saved one, and focus moves on to its first
    /// control, so the bare panel does not keep focus.
    /// </summary>
    private void Panel1_Enter(object sender, EventArgs e)
    {
      if (fNavigating && (fFocusedPanel != null) && (fFocusedPanel != Panel1)) {
        fFocusedPanel.Focus();
      } else {
        fFocusedPanel = Panel1;
        if (Panel1.Controls.Count > 0) { Panel1.Controls[0].Focus(); }
      }
    }

    /// <summary>
    /// Same handling as Panel1_Enter, applied to Panel2.
    /// </summary>
    private void Panel2_Enter(object sender, EventArgs e)
    {
      if (fNavigating && (fFocusedPanel != null) && (fFocusedPanel != Panel2)) {
        fFocusedPanel.Focus();
      } else {
        fFocusedPanel = Panel2;
        if (Panel2.Controls.Count > 0) { Panel2.Controls[0].Focus(); }
      }
    }

    #region Class PanelNavHost

    /// <summary>
    /// Host handed to the child in one panel. It rewrites the child's link targets before passing
    /// them to the outer host, and reports the container's combined title, image and location
    /// instead of the child's own.
    /// </summary>
    private class PanelNavHost : INavHost
    {
      private bool fIsPanel1;
      private SplitNavTarget fContainer = null;
      private Panel fPanel = null;
      private string fTargetName = string.Empty;

      public PanelNavHost(SplitNavTarget container, bool isPanel1)
      {
        fIsPanel1 = isPanel1;
        fContainer = container;
        // Starts as the panel's prefix. TargetChange can replace it, which changes the prefix
        // added to every target rewritten afterwards.
        fTargetName = isPanel1 ? Target1Name : Target2Name;
        fPanel = isPanel1 ? container.Panel1 : container.Panel2;
      }

      public string TargetName { get { return fTargetName; } }

      /// <summary>
      /// A URI in the TabbedBrowser target scheme names its target in the host part. Absolute
      /// targets get this panel's prefix, and self becomes the prefix alone so the link stays in
      /// this panel. _PARENT, in any case, becomes _SELF for the outer host. Other custom names are
      /// looked up in this panel's child, then in the other child, and prefixed with the name of
      /// the panel whose child found it. An unknown name passes through unchanged.
      /// </summary>
      public void Navigate(Uri uri, NavigationArgs args)
      {
        if (uri == null) return;

        string target = args.Target;
        if (uri.Scheme == TabbedBrowser.TargetScheme) {
          target = uri.Host;
        }
        string actualTarget = target;
        switch (TabbedBrowser.GetTargetType(target))
        {
          case TargetType.AbsolutePath:
            actualTarget = fTargetName + target;
            break;
          case TargetType.Self:
            actualTarget = fTargetName;
            break;
          case TargetType.Custom:
            {
              if (target.ToUpperInvariant() == TargetTopName) {
                actualTarget = "_SELF";
                break;
              }

              // Target custom name, so find it.
              INavTarget ss = fIsPanel1 ? fContainer.fTarget1 : fContainer.fTarget2;
              string found;
              if (ss != null)
              {
                found = ss.Find(target);
                if ((found != null) && (found.Length > 0))
                {
                  actualTarget = fTargetName + found;
                  break;
                }
              }

              ss = (!fIsPanel1) ? fContainer.fTarget1 : fContainer.fTarget2;
              if (ss != null)
              {
                found = ss.Find(target);
                if ((found != null) && (found.Length > 0))
                {
                  actualTarget = ((!fIsPanel1) ? fContainer.fHost1 : fContainer.fHost2).TargetName + found;
                  break;
                }
              }
            }
            break;
        }

        // For target-scheme links with a url query value, the real address is unescaped and
        // rebuilt with the resolved target.
        if (uri.Scheme == TabbedBrowser.TargetScheme) {
          if (uri.Query.Length > 1) {
            string rawUri = HttpUtility.ParseQueryString(uri.Query)["url"];
            if (!string.IsNullOrEmpty(rawUri)) {
              uri = TabbedBrowser.CreateUriFromTarget(actualTarget,
                Uri.UnescapeDataString(rawUri));
            }
          }
        }

        // Every link is passed up to the outer host with the rewritten target rather than being
        // navigated here directly.
        fContainer.fHost.Navigate(uri, new NavigationArgs(
          actualTarget, args.Flags, args.State,
          args.PostData, args.Headers));
      }

      /// <summary>
      /// Ignores the child's own title and reports the container's combined Title, so both sides
      /// appear upstream.
      /// </summary>
      public void TitleChange(string title)
      {
        fContainer.fHost.TitleChange(fContainer.Title);
      }

      public void ImageChange(Image image)
      {
        fContainer.fHost.ImageChange(fContainer.Image);
      }

      public void TargetChange(string targetName)
      {
        fTargetName = targetName;
      }

      public void StatusTextChange(string statusText)
      {
        fContainer.fHost.StatusTextChange(statusText);
      }

      /// <summary>
      /// Reports the container's combined URI upward, then raises LocationUriChanged with the
      /// child's own URI.
      /// </summary>
      public void LocationUriChange(Uri locationUri)
      {
        fContainer.fHost.LocationUriChange(fContainer.LocationUri);
        OnLocationUriChanged(locationUri);
      }

      /// <summary>
      /// Disposes and removes only the controls of this panel and forgets its child, so the panel's
      /// next page creates a new one; the container and the other panel are left open.
      /// </summary>
      public void CloseTarget()
      {
        foreach (Control control in fPanel.Controls) {
          control.Dispose();
        }
        fPanel.Controls.Clear();
        if (fIsPanel1) { fContainer.fTarget1 = null; } else { fContainer.fTarget2 = null; }
      }

      public void RefreshTarget()
      {
        fContainer.fHost.RefreshTarget();
      }


      /// <summary>
      /// History calls go straight to the outer host; the panel keeps no history of its own.
      /// </summary>
      public void Back(int index) { fContainer.fHost.Back(index); }
      public void Forward(int index) { fContainer.fHost.Forward(index); }

      public string[] GetBackTitles() { return fContainer.fHost.GetBackTitles(); }
      public string[] GetForwardTitles() { return fContainer.fHost.GetForwardTitles(); }

      public event UriEventHandler LocationUriChanged;
      protected void OnLocationUriChanged(Uri uri)
      {
        if (LocationUriChanged != null) {
          LocationUriChanged(this, new UriEventArgs(uri));
        }
      }
    }
    #endregion

    /// <summary>
    /// Pair of child states produced by GetState and consumed by Navigate; either slot may be null.
    /// </summary>
    private class NavState
    {
      public object State1 = null;
      public object State2 = null;
    }
  }
}
