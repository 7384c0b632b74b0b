/*
 * Declares the enums, delegates and interfaces that the browser, notes, tree, web and ruler code
 * share. It holds no state and runs no logic. Navigation uses two matching interfaces: a target
 * gets its host through Initialize, is sent somewhere through Navigate, and reports title, image,
 * status and location changes back through the host. Commands use a similar pair, where a source
 * is given a target to query and execute against. Flag enums here are combined with bitwise OR and
 * tested with AND, and every plain enum defaults to its zero member.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Security;
using System.Security.Permissions;
using System.Web;
using System.Windows.Forms;
using Microsoft.StylusInput;
using Microsoft.Win32;

using Garviria.OnCourse;
using Garviria.OnCourse.Tree;
using Garviria.OnCourse.Ink;
using Garviria.OnCourse.Tree.NodeControls;
using Garviria.OnCourse.Ink.Tools;
using Garviria.OnCourse.Properties;
using Garviria.Common.Controls;
using Telbetec.UtilityLibrary.Controls;

namespace Garviria.OnCourse
{
    /// <summary>
    /// Both equals Vertical | Horizontal (1 | 2 = 3), so a test such as (value &amp; Vertical) != 0
    /// is true for Both as well as for Vertical. None is zero and can only be found by comparing
    /// the whole value with zero.
    /// </summary>
    [Flags]
    public enum ScrollingDirections
    {
        None = 0,
        Vertical = 1,
        Horizontal = 2,
        Both = 3,
    }

    /// <summary>
    /// Bits combine with OR, so LinkOverlay | Selected gives 0x18000. ShellIconStateNormal is zero,
    /// so (value &amp; ShellIconStateNormal) is always zero; Normal can only be detected by
    /// comparing the whole value with zero.
    /// </summary>
    [Flags]
    public enum ShellIconStateConstants
    {
        ShellIconStateNormal = 0x0,
        ShellIconStateLinkOverlay = 0x8000,
        ShellIconStateSelected = 0x10000,
        ShellIconStateOpen = 0x2,
        ShellIconAddOverlays = 0x20,
    }

    /// <summary>
    /// This is a plain enum, so an unset field reads as Screen, the zero member.
    /// </summary>
    public enum CaptureSource
    {
        Screen = 0,
        Window = 1,
        Rectangle = 2,
        Stroke = 3,
    }

    /// <summary>
    /// No member of this interface stores a target. The target arrives with each Update call, so
    /// one source can be refreshed against different targets.
    /// </summary>
    public interface ICommandSource
    {
        void Update(ICommandTarget target);
    }

    /// <summary>
    /// GetCommandStatus and ExecuteCommand take the same Command value, so a caller can ask for the
    /// status and then execute using one value.
    /// </summary>
    public interface ICommandTarget
    {
        bool GetCommandStatus(Command command);
        void ExecuteCommand(Command command);
    }

    /// <summary>
    /// The names and values follow the Win32 image list drawing flags and combine with OR, so
    /// ILD_TRANSPARENT | ILD_PRESERVEALPHA gives 0x1001. ILD_NORMAL is zero: it adds nothing to a
    /// combination and cannot be tested with AND.
    /// </summary>
    [Flags]
    public enum ImageListDrawItemConstants
    {
        ILD_NORMAL = 0x0,
        ILD_TRANSPARENT = 0x1,
        ILD_BLEND25 = 0x2,
        ILD_SELECTED = 0x4,
        ILD_MASK = 0x10,
        ILD_IMAGE = 0x20,
        ILD_ROP = 0x40,
        ILD_PRESERVEALPHA = 0x1000,
        ILD_SCALE = 0x2000,
        ILD_DPISCALE = 0x4000,
    }

    /// <summary>
    /// Each state apart from ILS_NORMAL is its own bit, so ILS_GLOW | ILS_ALPHA gives 0x9.
    /// ILS_NORMAL, being zero, only matches when no other state is set.
    /// </summary>
    [Flags]
    public enum ImageListDrawStateConstants
    {
        ILS_NORMAL = 0x0,
        ILS_GLOW = 0x1,
        ILS_SHADOW = 0x2,
        ILS_SATURATE = 0x4,
        ILS_ALPHA = 0x8,
    }

    /// <summary>
    /// An unset field of this type reads as LargeIcons, the zero member.
    /// </summary>
    public enum SystemImageListSize
    {
        LargeIcons = 0,
        SmallIcons = 1,
        ExtraLargeIcons = 2,
    }

    /// <summary>
    /// Each option is its own bit, so OpenInNewTab | NoActivate gives 6. None is zero and is the
    /// value when no option is set.
    /// </summary>
    [Flags]
    public enum NavigationFlags
    {
        None = 0,
        OpenInNewWindow = 1,
        OpenInNewTab = 2,
        NoActivate = 4,
        OpenInWindow = 8,
    }

    public delegate void BeforeNavigateEventHandler(object sender, BeforeNavigateEventArgs e);

    public delegate void NewNavWindowEventHandler(object sender, NewNavWindowEventArgs e);

    /// <summary>
    /// NewWindow is zero, so an unset default opens blank targets in a new window rather than a new
    /// tab.
    /// </summary>
    public enum BlankTargetDefault
    {
        NewWindow = 0,
        NewTab = 1,
    }

    /// <summary>
    /// This interface and the DocumentProvider delegate both receive a Searcher to fill, but only
    /// the interface carries a Priority. Nothing here states whether higher or lower values come
    /// first.
    /// </summary>
    public interface IDocumentProvider
    {
        void ProvideDocuments(Searcher searcher);
        int Priority { get; }
    }

    /// <summary>
    /// Has the same parameter list as IDocumentProvider.ProvideDocuments, so an implementation's
    /// method can be wrapped in this delegate, although the wrapper carries no Priority.
    /// </summary>
    public delegate void DocumentProvider(Searcher searcher);

    public delegate void NavTargetChangeEventHandler(object sender, NavTargetChangeEventArgs e);

    public delegate void CustomDrawBackgroundEventHandler(object sender, CustomDrawBackgroundEventArgs e);

    public delegate void CustomDrawTabEventHandler(object sender, CustomDrawTabEventArgs e);

    /// <summary>
    /// All is zero, so an unset option applies to every tab rather than only the current one.
    /// </summary>
    public enum TabOperationOption
    {
        All = 0,
        Current = 1,
        AllButCurrent = 2,
    }

    public delegate void TabEventHandler(object sender, TabEventArgs e);

    public delegate void SearchDropDownEventHandler(object sender, SearchDropDownEventArgs e);

    public delegate void TextChangeEventHandler(object sender, TextChangeEventArgs e);
    public delegate void SearchProgressEventHandler(object sender, SearchProgressEventArgs e);
    public delegate void MeasureStringEventHandler(object sender, MeasureStringEventArgs e);
    public delegate void DrawStringEventHandler(object sender, DrawStringEventArgs e);
    /// <summary>
    /// Down is zero, so an unset direction extends a page downward.
    /// </summary>
    public enum ExtendPageDirection
    {
       Down = 0,
       Right = 1
    }

    internal delegate void ControlCanHaveHotKeyEventHandler(object sender, ControlCanHaveHotKeyEventArgs args);

    /// <summary>
    /// Initialize is the only member that hands the target an INavHost, so it must run before any
    /// work that reports back to the host.
    /// </summary>
    public interface INavTarget
    {
        string Title { get; }
        Image Image { get; }
        Uri LocationUri { get; }

        void Initialize(INavHost navHost);
        /// <summary>
        /// Returns a bare bool with no reason attached, so a target that answers false cannot say
        /// why through this interface.
        /// </summary>
        bool CanNavigateAway();
        /// <summary>
        /// Uses the same (Uri, NavigationArgs) signature as INavHost.Navigate, so a request can be
        /// passed between host and target without repackaging.
        /// </summary>
        void Navigate(Uri uri, NavigationArgs args);
        void PerformRefresh();
        string Find(string targetName);
        /// <summary>
        /// The state comes back typed as object, so a caller must cast it to whatever type the
        /// implementation stores.
        /// </summary>
        object GetState();
    }

    /// <summary>
    /// Holds the calls a target makes upward: navigation requests, change reports for title, image,
    /// status text and location, target changes, and moves through history. LocationUriChanged is
    /// the only event this interface exposes.
    /// </summary>
    public interface INavHost
    {
        void Navigate(Uri uri, NavigationArgs args);
        void TitleChange(string title);
        void ImageChange(Image image);
        void StatusTextChange(string statusText);
        void LocationUriChange(Uri locationUri);

        void TargetChange(string targetName);
        void RefreshTarget();
        void CloseTarget();
        /// <summary>
        /// Back and Forward take an int index, while GetBackTitles and GetForwardTitles return
        /// string arrays. How an index relates to those arrays is up to each host.
        /// </summary>
        void Back(int index);
        void Forward(int index);

        string[] GetBackTitles();
        string[] GetForwardTitles();

        event UriEventHandler LocationUriChanged;
    }

    public delegate void UriEventHandler(object sender, UriEventArgs e);

    /// <summary>
    /// Inherits MoveNext, Reset and Current from IEnumerator, so a tokenizer is stepped like any
    /// enumerator. It adds a string Token and a string array from Alternates.
    /// </summary>
    public interface ITokenizer : IEnumerator
    {
        string Token { get; }
        string[] Alternates();
    }

    internal enum NavGlobalSource
    {
        TabbedBrowser = 0,
        TabbedBrowserTab = 1,
        Inspector = 2,
    }

    /// <summary>
    /// Blank is zero, so an unset target type reads as Blank rather than Self.
    /// </summary>
    public enum TargetType
    {
        Blank = 0,
        Self = 1,
        Top = 2,
        Custom = 3,
        AbsolutePath = 4,
    }

    /// <summary>
    /// LeftToRight is zero and is the value of an unset direction.
    /// </summary>
    public enum TextDirection
    {
        LeftToRight = 0,
        TopToBottom = 1,
        BottomToTop = 2,
    }
}

namespace Garviria.OnCourse.Notes
{
    /// <summary>
    /// ActualSize is zero, so an unset zoom option means no fitting to the page.
    /// </summary>
    public enum ZoomOption
    {
        ActualSize = 0,
        FitToPage = 1,
        FitToWidth = 2,
        FitToHeight = 3,
    }

    /// <summary>
    /// A job can report several states at once, so Printing | Paused gives 0x11; test single bits
    /// with AND. Unknown is zero and only matches when no bit is set.
    /// </summary>
    [Flags]
    public enum PrintJobStatus
    {
        Unknown = 0x0,
        Paused = 0x1,
        Error = 0x2,
        Deleting = 0x4,
        Spooling = 0x8,
        Printing = 0x10,
        Offline = 0x20,
        PaperOut = 0x40,
        Printed = 0x80,
        Deleted = 0x100,
        Blocked = 0x200,
        UserIntervetion = 0x400,
        Restart = 0x800,
        Complete = 0x1000,
    }

    public delegate void PrintJobEventHandler(object sender, PrintJobEventArgs e);


    [Flags]
    internal enum DragDropKeyState
    {
        /// <summary>
        /// LeftMouse, RightMouse, Shift, Control, MiddleMouse and Alt are the single bits 1, 2, 4,
        /// 8, 16 and 32.
        /// </summary>
        LeftMouse = 1,
        RightMouse = 2,
        Shift = 4,
        Control = 8,
        MiddleMouse = 16,
        Alt = 32,
    }
}

namespace Garviria.OnCourse.Calendar
{
    /// <summary>
    /// Takes no arguments and returns nothing, so everything a calendar initializer needs must come
    /// from the object the delegate is bound to.
    /// </summary>
    public delegate void InitializeCalendarDelegate();
}

namespace Garviria.OnCourse.Tree
{
    /// <summary>
    /// Inside is zero, so an unset position means inside the target node rather than before or
    /// after it.
    /// </summary>
    public enum NodePosition
    {
        Inside = 0,
        Before = 1,
        After = 2
    }

    /// <summary>
    /// Determines how node is drawn as selected.
    /// </summary>
    public enum DrawSelectionMode
    {
        /// <summary>
        /// Node is not selected
        /// </summary>
        None = 0,
        
        /// <summary>
        /// Full row is selected
        /// </summary>
        FullRowSelect = 3,
        
        /// <summary>
        /// Tree is focused
        /// </summary>
        Active = 1,

        /// <summary>
        /// Tree is not focused
        /// </summary>
        Inactive = 2
    }

    /// <summary>
    /// Receives both the node and the NodeControl, so the tooltip text can depend on which control
    /// of a node is asked about, not only on the node.
    /// </summary>
    public interface IToolTipProvider
    {
        string GetToolTip(TreeNodeAdv node, NodeControl nodeControl);
    }

    /// <summary>
    /// Converts between row numbers and geometry: GetRowBounds goes from an int row to a Rectangle,
    /// and GetRowAt goes from a Point back to an int row. PreferredRowHeight is the only member
    /// with a setter.
    /// </summary>
    internal interface IRowLayout
    {
        int PreferredRowHeight { set; get; }
        int PageRowCount { get; }
        int CurrentPageSize { get; }

        Rectangle GetRowBounds(int rowNo);
        int GetRowAt(Point point);
        int GetFirstRow(int lastPageRow);
        void ClearCache();
    }

    public delegate void MWCancelEventHandler(object sender, MWCancelEventArgs e);

    /// <summary>
    /// GetChildren returns a non-generic IEnumerable, so children arrive as object and must be cast
    /// by the caller. IsLeaf is a separate call, so a caller can ask whether a path can have
    /// children without enumerating it.
    /// </summary>
    public interface ITreeModel
    {
        IEnumerable GetChildren(TreePath treePath);
        bool IsLeaf(TreePath treePath);

        /// <summary>
        /// NodesChanged, NodesInserted and NodesRemoved share TreeModelEventArgs, while
        /// StructureChanged carries TreePathEventArgs instead.
        /// </summary>
        event EventHandler<TreeModelEventArgs> NodesChanged;
        event EventHandler<TreeModelEventArgs> NodesInserted;
        event EventHandler<TreeModelEventArgs> NodesRemoved;
        event EventHandler<TreePathEventArgs> StructureChanged;
    }

    public enum IncrementalSearchMode
    {
        None = 0,
        Standard = 1,
        Continuous = 2,
    }

    /// <summary>
    /// Single is zero, so an unset mode allows one selected node.
    /// </summary>
    public enum TreeSelectionMode
    {
        Single = 0,
        Multi = 1,
        MultiSameParent = 2,
    }

    /// <summary>
    /// Classic is zero and is the value of an unset multi-select setting.
    /// </summary>
    public enum TreeViewMultiSelect
    {
        Classic = 0,
        NoMulti = 1,
        Multi = 2,
        MultiSameBranchAndLevel = 3,
        MultiSameBranch = 4,
        MultiSameLevel = 5,
        MultiPathToParent = 6,
        MultiPathToParents = 7,
        SinglePathToParent = 8,
        SinglePathToParents = 9,
    }

    /// <summary>
    /// Center is 2, after Bottom, so comparing these values numerically does not follow
    /// top-to-bottom order.
    /// </summary>
    public enum VerticalAlignment
    {
        Top = 0,
        Bottom = 1,
        Center = 2,
    }
}

namespace Garviria.OnCourse.Web
{
    public delegate void ElementEventHandler(object sender, ElementEventArgs e);

    /// <summary>
    /// None is zero and is the value of an unset node type.
    /// </summary>
    public enum HtmlNodeType
    {
        None = 0,
        Comment = 1,
        DocumentType = 2,
        Element = 3,
        EndElement = 4,
        Entity = 5,
        Text = 6,
        Script = 7,
        Style = 8,
    }

    /// <summary>
    /// Exists lets a caller check a path before calling Open. What Open does for a path that does
    /// not exist is left to the implementation.
    /// </summary>
    internal interface IAspStreamer
    {
        bool Exists(string path);
        Stream Open(string path);
    }

    /// <summary>
    /// Takes a whole LocalHttpContext, whereas the LocalHttpHandler delegate receives the request
    /// and the response as two separate arguments.
    /// </summary>
    public interface ILocalHttpHandler
    {
        void ProcessRequest(LocalHttpContext context);
    }

    public delegate void LocalHttpContextEventHandler(object sender, LocalHttpContextEventArgs e);

    public delegate void LocalHttpHandler(LocalHttpRequest request, LocalHttpResponse response);

    public delegate void ResourceEventHandler(object sender, ResourceEventArgs e);

    public delegate void StringEventHandler(object sender, StringEventArgs e);
}

namespace Garviria.OnCourse.Ink.Converters.RtfParser
{
	/// <summary>
	/// Members take the default values 0 to 6 in declaration order, so NONE is zero and is the
	/// value of an unset token type.
	/// </summary>
	internal enum TOKEN_TYPE { NONE, KEYWORD, CONTROL, TEXT, EOF, GROUP_START, GROUP_END };
}

namespace Telbetec.UtilityLibrary.Controls
{
    /// <summary>
    /// Values are Win32 window message identifiers. The int Msg field of a Windows Forms Message
    /// can be compared with them after a cast.
    /// </summary>
    internal enum Msg
    {
        WM_MOUSEMOVE = 0x200,
        WM_MOUSELEAVE = 0x2A3,
        WM_NCMOUSELEAVE = 0x2A2,
    }

    /// <summary>
    /// orHorizontal is zero and is the orientation of an unset field.
    /// </summary>
    public enum enumOrientation
    {
        orHorizontal = 0,
        orVertical = 1,
    }

    /// <summary>
    /// raTopOrLeft is zero, so an unset alignment sits at the top or left edge depending on
    /// orientation.
    /// </summary>
    public enum enumRulerAlignment
    {
        raTopOrLeft = 0,
        raMiddle = 1,
        raBottomOrRight = 2,
    }

    /// <summary>
    /// smPoints is zero, so an unset scale mode measures in points.
    /// </summary>
    public enum enumScaleMode
    {
        smPoints = 0,
        smPixels = 1,
        smCentimetres = 2,
        smInches = 3,
        smHimetrics = 4,
    }
}
