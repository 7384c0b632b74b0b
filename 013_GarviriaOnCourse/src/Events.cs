/*
 * Event argument classes that carry data to handlers for navigation-target changes, new-window
 * creation, custom tab and background drawing, text changes, and navigation that is about to
 * happen. The classes derived from HandledEventArgs let a handler report, through Handled, that it
 * has dealt with the event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Garviria.OnCourse
{
  /// <summary>
  /// NavTargetChangeEventArgs contains information about the INavTarget being changed.
  /// </summary>
  public class NavTargetChangeEventArgs : EventArgs
  {
    private string      fTarget;
    private INavTarget  fNavTarget;
    /// <summary>
    /// Starts as true, so closing is allowed unless a handler clears it.
    /// </summary>
    private bool        fAllowClose = true;

    /// <summary>
    /// Constructor for NavTargetChangeEventArgs. This class keeps the pertinent info about the 
    /// INavTarget being changed.
    /// </summary>
    public NavTargetChangeEventArgs(string target, INavTarget navTarget)
    {
      fTarget = target;
      fNavTarget = navTarget;
    }

    public string Target
    {
      get { return fTarget; }
      set { fTarget = value; }
    }
    
    public INavTarget NavTarget
    {
      get { return fNavTarget; }
      set { fNavTarget = value; }
    }
    
    public bool AllowClose
    {
      get { return fAllowClose; }
      set { fAllowClose = value; }
    }   
  }

  /// <summary>
  /// The NewNavWindowEventArgs object is used as an argument when a new TabForm or 
  /// NavWindow is about to be created.
  /// </summary>
  public class NewNavWindowEventArgs : HandledEventArgs
  {
    private Uri fUri = null;
    /// <summary>
    /// The constructor always overwrites this value, even with null.
    /// </summary>
    private string fTarget = string.Empty;
    
    public NewNavWindowEventArgs(Uri uri, string target)
    {
      fUri = uri;
      fTarget = target;
    }

    /// <summary>
    /// The new window's initial Uri.
    /// </summary>
    public Uri Uri
    {
      get { return fUri; }
      set { fUri = value; }
    }

    /// <summary>
    /// The target of the new window.
    /// </summary>
    public string Target
    {
      get { return fTarget; }
      set { fTarget = value; }
    }
  }

  /// <summary>
  /// The CustomDrawTabEventArgs object is used as an argument to event handlers during 
  /// custom drawing within a TabControl. This class contains the TabPage being drawn 
  /// and inherits from the DrawItemEventArgs class.
  /// </summary>
  public class CustomDrawTabEventArgs : DrawItemEventArgs
  {
    private TabPage fTabPage = null;

    /// <summary>
    /// Constructor for CustomDrawTabEventArgs. 
    /// </summary>
    /// <param name="page">The TabPage being drawn.</param>
    /// <param name="e">The object containing drawing info.</param>
    public CustomDrawTabEventArgs(TabPage page, DrawItemEventArgs e)
      : base(e.Graphics, e.Font, e.Bounds, e.Index, e.State, e.ForeColor, e.BackColor)
    {
      fTabPage = page;
    }

    /// <summary>
    /// The TabPage being drawn.
    /// </summary>
    public TabPage TabPage
    {
      get { return fTabPage; }
      set { fTabPage = value; }      
    }
  }

  public class CustomDrawBackgroundEventArgs : EventArgs
  {
    private Graphics fGraphics;
    private Rectangle fBounds;

    public CustomDrawBackgroundEventArgs(Graphics g, Rectangle bounds)
    {
      fGraphics = g;
      fBounds = bounds;
    }

    public Graphics Graphics
    {
      get { return fGraphics; }
    }

    public Rectangle Bounds
    {
      get { return fBounds; }
    }
  }

  public class TextChangeEventArgs : EventArgs
  {
    private string    fText;
    private string    fTarget;

    /// <summary>
    /// Handlers may replace Text, but Target is fixed at construction.
    /// </summary>
    public TextChangeEventArgs(string text, string target)
    {
      fText = text;
      fTarget = target;
    }

    public string Text
    {
      get { return fText; }
      set { fText = value; }
    }

    public string Target
    {
      get { return fTarget; }
    }
  }

  /// <summary>
  /// This class passes information pertaining to a INavTarget navigating to a new url 
  /// to the event handler.
  /// </summary>
  public class BeforeNavigateEventArgs : HandledEventArgs
  {
    private Uri fUri;
    private NavigationArgs fArgs;

    /// <summary>
    /// Constructor for BeforeNavigateEventArgs.
    /// </summary>
    /// <param name="uri">The new url.</param>
    /// <param name="args">Additional arguments.</param>
    public BeforeNavigateEventArgs(Uri uri, NavigationArgs args)
    {
      // The URI and navigation arguments are read-only. A handler's only output is the inherited
      // Handled flag.
      fUri = uri;
      fArgs = args;
    }

    public Uri Uri 
    {
      get { return fUri; }
    }
    
    public NavigationArgs NavigationArgs 
    {
      get { return fArgs; }
    }
  }
}
