/*
 * Hosts a NotePage inside a ToolStripContainer with one toolbar on top, and passes every
 * navigation and command call straight to that page. The toolbar items do not hold the note state
 * themselves. When the page raises UpdateToolbars, the handler asks each command-aware item to
 * refresh itself against the page. Initialize must run before a source link is followed, because
 * that is where the navigation host is stored.
 */
#region Using Directives and License

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using Garviria.Win32;
using Garviria.OnCourse.Ink;
using Garviria.OnCourse.Web;

#endregion

namespace Garviria.OnCourse.Notes
{
	#region NotePageStandardToolbar

	public class NotePageStandardToolbar : UserControl, INavTarget, ICommandTarget
	{
		#region Construction

		/// <summary>
		/// InitializeComponent must run first, because LocalizeControl assigns hot keys to controls
		/// that already exist.
		/// </summary>
		public NotePageStandardToolbar()
		{
			InitializeComponent();
			I18N.LocalizeControl( this );
		}
		
		/// <summary>
		/// Every INavTarget member below hands the call to fNotes unchanged, so this control adds
		/// no navigation state of its own.
		/// </summary>
		public bool CanNavigateAway()
		{
			return fNotes.CanNavigateAway();
		}
		public string Find( string targetName )
		{
			return fNotes.Find( targetName );
		}
		public object GetState()
		{
			return fNotes.GetState();
		}
		public Image Image
		{
			get { return fNotes.Image; }
		}
		/// <summary>
		/// The same host is kept here for link navigation and also passed to the page.
		/// </summary>
		public void Initialize( INavHost navHost )
		{
			fHost = navHost;
			fNotes.Initialize( navHost );
		}
		public Uri LocationUri
		{
			get { return fNotes.LocationUri; }
		}
		public void Navigate( Uri uri, NavigationArgs args )
		{
			fNotes.Navigate( uri, args );
		}
		public void PerformRefresh()
		{
			fNotes.PerformRefresh();
		}
		public string Title
		{
			get { return fNotes.Title; }
		}

		#endregion

		#region Properties

		public NotePage NotePage
		{
			get { return fNotes; }
		}

		#endregion

		#region ICommandTarget Interface Implementation

		public void ExecuteCommand( Command command )
		{
			fNotes.ExecuteCommand( command );
		}
		public bool GetCommandStatus( Command command )
		{
			return fNotes.GetCommandStatus( command );
		}

		#endregion

		#region Handlers

		/// <summary>
		/// Searches only two levels: controls in the top panel, and the items of any ToolStrip
		/// there. Items that are not ICommandSource, such as separators and fClose, are skipped.
		/// </summary>
		private void Notes_UpdateToolbars( object sender, EventArgs e )
		{
			foreach( Control control in fToolStripContainer.TopToolStripPanel.Controls )
			{
				if ( control is ICommandSource )
				{
					( control as ICommandSource ).Update( fNotes );
				}
				else if ( control is ToolStrip )
				{
					foreach( ToolStripItem tsi in ( control as ToolStrip ).Items ) 
					{
						if ( tsi is ICommandSource ) 
						{
							( tsi as ICommandSource ).Update( fNotes );
						}
					}
				}
			}
		}
		private void LinkBar_LinkClicked( object sender, EventArgs e )
		{
			// Guards against a click that arrives after the control has been disposed.
			if( IsDisposed )
				return;
			string url = fNotes.Scribble.Document.Source;
			// A null or empty source does nothing.
			if( url != null && url.Length > 0 )
			{
				if( url.StartsWith("/") )
					url = string.Format( CultureInfo.InvariantCulture, "http://{0}{1}", WebServer.DefaultWebServer.LocalEndPoint, url );
				if( url.StartsWith("Blackboard://") )
					url = "x-page://course/" + url.Substring("Blackboard://".Length);
				// fHost is set only by Initialize, so that must have run first. The Uri
				// constructor throws UriFormatException on a string it cannot parse.
				fHost.Navigate( new Uri( url ), new NavigationArgs( "_TOP" ) );
			}
		}
		/// <summary>
		/// Wired to fClose's Click event in InitializeComponent.
		/// </summary>
		private void Close_Click( object sender, EventArgs e )
		{
			fNotes.Close();
		}

		#endregion
		/// <summary>
		/// Navigation host given to Initialize. It is null until then.
		/// </summary>
		private INavHost fHost = null;

		#region Dispose / Initialize Component
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotePageStandardToolbar));
			this.fToolStripContainer = new System.Windows.Forms.ToolStripContainer();
			this.fNotes = new Garviria.OnCourse.Notes.NotePage();
			this.fToolStrip = new System.Windows.Forms.ToolStrip();
			this.commandButton1 = new Garviria.OnCourse.Ink.Tools.CommandButton();
			this.fClose = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.stylusStateButton1 = new Garviria.OnCourse.Ink.Tools.StylusStateButton();
			this.writingInstrumentSplitButton1 = new Garviria.OnCourse.Ink.Tools.WritingInstrumentSplitButton();
			this.writingInstrumentSplitButton2 = new Garviria.OnCourse.Ink.Tools.WritingInstrumentSplitButton();
			this.eraserSplitButton1 = new Garviria.OnCourse.Ink.Tools.EraserSplitButton();
			this.stylusStateButton2 = new Garviria.OnCourse.Ink.Tools.StylusStateButton();
			this.stylusStateButton3 = new Garviria.OnCourse.Ink.Tools.StylusStateButton();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.commandButton2 = new Garviria.OnCourse.Ink.Tools.CommandButton();
			this.commandButton3 = new Garviria.OnCourse.Ink.Tools.CommandButton();
			this.zoomCombo1 = new Garviria.OnCourse.Ink.Tools.ZoomCombo();
			this.commandButton4 = new Garviria.OnCourse.Ink.Tools.CommandButton();
			this.commandButton5 = new Garviria.OnCourse.Ink.Tools.CommandButton();
			this.commandButton6 = new Garviria.OnCourse.Ink.Tools.CommandButton();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.styleButton1 = new Garviria.OnCourse.Ink.Tools.StyleButton();
			this.styleButton2 = new Garviria.OnCourse.Ink.Tools.StyleButton();
			this.styleButton3 = new Garviria.OnCourse.Ink.Tools.StyleButton();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.alignButton1 = new Garviria.OnCourse.Ink.Tools.AlignButton();
			this.alignButton2 = new Garviria.OnCourse.Ink.Tools.AlignButton();
			this.alignButton3 = new Garviria.OnCourse.Ink.Tools.AlignButton();
			this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
			this.listStyleButton1 = new Garviria.OnCourse.Ink.Tools.ListStyleButton();
			this.listStyleButton2 = new Garviria.OnCourse.Ink.Tools.ListStyleButton();
			this.fontNameCombo1 = new Garviria.OnCourse.Ink.Tools.FontNameCombo();
			this.fontSizeCombo1 = new Garviria.OnCourse.Ink.Tools.FontSizeCombo();
			this.colorSplitButton1 = new Garviria.OnCourse.Ink.Tools.ColorSplitButton();
			this.fToolStripContainer.ContentPanel.SuspendLayout();
			this.fToolStripContainer.TopToolStripPanel.SuspendLayout();
			this.fToolStripContainer.SuspendLayout();
			this.fToolStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// fToolStripContainer
			// 
			resources.ApplyResources(this.fToolStripContainer.ContentPanel, "fToolStripContainer.ContentPanel");
			this.fToolStripContainer.ContentPanel.Controls.Add(this.fNotes);
			resources.ApplyResources(this.fToolStripContainer, "fToolStripContainer");
			this.fToolStripContainer.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
			this.fToolStripContainer.BottomToolStripPanelVisible = false;
			this.fToolStripContainer.LeftToolStripPanelVisible = false;
			this.fToolStripContainer.Name = "fToolStripContainer";
			this.fToolStripContainer.RightToolStripPanelVisible = false;
			// 
			// fToolStripContainer.TopToolStripPanel
			// 
			this.fToolStripContainer.TopToolStripPanel.Controls.Add(this.fToolStrip);
			// 
			// fNotes
			// 
			resources.ApplyResources(this.fNotes, "fNotes");
			this.fNotes.FileFullPath = "";
			this.fNotes.FileRelativePath = "";
			this.fNotes.Name = "fNotes";
			this.fNotes.UpdateToolbars += new System.EventHandler(this.Notes_UpdateToolbars);
			// 
			// fToolStrip
			// 
			resources.ApplyResources(this.fToolStrip, "fToolStrip");
			this.fToolStrip.AccessibleRole = System.Windows.Forms.AccessibleRole.ToolBar;
			this.fToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.fToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
												this.commandButton1,
												this.fClose,
												this.toolStripSeparator2,
												this.stylusStateButton1,
												this.writingInstrumentSplitButton1,
												this.writingInstrumentSplitButton2,
												this.eraserSplitButton1,
												this.stylusStateButton2,
												this.stylusStateButton3,
												this.toolStripSeparator3,
												this.commandButton2,
												this.commandButton3,
												this.zoomCombo1,
												this.commandButton4,
												this.commandButton5,
												this.commandButton6,
												this.toolStripSeparator4,
												this.styleButton1,
												this.styleButton2,
												this.styleButton3,
												this.toolStripSeparator5,
												this.alignButton1,
												this.alignButton2,
												this.alignButton3,
												this.toolStripSeparator6,
												this.listStyleButton1,
												this.listStyleButton2,
												this.fontNameCombo1,
												this.fontSizeCombo1,
												this.colorSplitButton1});
			this.fToolStrip.Name = "fToolStrip";
			this.fToolStrip.Stretch = true;
			// 
			// commandButton1
			// 
			resources.ApplyResources(this.commandButton1, "commandButton1");
			this.commandButton1.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.commandButton1.CommandButtonType = Garviria.OnCourse.Ink.Tools.CommandButtonType.Save;
			this.commandButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.commandButton1.Name = "commandButton1";
			// 
			// fClose
			// 
			resources.ApplyResources(this.fClose, "fClose");
			this.fClose.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.fClose.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.fClose.Image = global::Garviria.OnCourse.Properties.Resources.disk_blue_error;
			this.fClose.Name = "fClose";
			this.fClose.Click += new System.EventHandler(this.Close_Click);
			// 
			// toolStripSeparator2
			// 
			resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			// 
			// stylusStateButton1
			// 
			resources.ApplyResources(this.stylusStateButton1, "stylusStateButton1");
			this.stylusStateButton1.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.stylusStateButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.stylusStateButton1.Name = "stylusStateButton1";
			this.stylusStateButton1.StylusStateButtonType = Garviria.OnCourse.Ink.Tools.StylusStateButtonType.Mouse;
			// 
			// writingInstrumentSplitButton1
			// 
			resources.ApplyResources(this.writingInstrumentSplitButton1, "writingInstrumentSplitButton1");
			this.writingInstrumentSplitButton1.AccessibleRole = System.Windows.Forms.AccessibleRole.ButtonMenu;
			this.writingInstrumentSplitButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.writingInstrumentSplitButton1.Name = "writingInstrumentSplitButton1";
			// 
			// writingInstrumentSplitButton2
			// 
			resources.ApplyResources(this.writingInstrumentSplitButton2, "writingInstrumentSplitButton2");
			this.writingInstrumentSplitButton2.AccessibleRole = System.Windows.Forms.AccessibleRole.ButtonMenu;
			this.writingInstrumentSplitButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.writingInstrumentSplitButton2.Name = "writingInstrumentSplitButton2";
			this.writingInstrumentSplitButton2.Pen = false;
			// 
			// eraserSplitButton1
			// 
			resources.ApplyResources(this.eraserSplitButton1, "eraserSplitButton1");
			this.eraserSplitButton1.AccessibleRole = System.Windows.Forms.AccessibleRole.ButtonMenu;
			this.eraserSplitButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.eraserSplitButton1.Name = "eraserSplitButton1";
			// 
			// stylusStateButton2
			// 
			resources.ApplyResources(this.stylusStateButton2, "stylusStateButton2");
			this.stylusStateButton2.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.stylusStateButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.stylusStateButton2.Name = "stylusStateButton2";
			this.stylusStateButton2.StylusStateButtonType = Garviria.OnCourse.Ink.Tools.StylusStateButtonType.Lasso;
			// 
			// stylusStateButton3
			// 
			resources.ApplyResources(this.stylusStateButton3, "stylusStateButton3");
			this.stylusStateButton3.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.stylusStateButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.stylusStateButton3.Name = "stylusStateButton3";
			this.stylusStateButton3.StylusStateButtonType = Garviria.OnCourse.Ink.Tools.StylusStateButtonType.Shapes;
			// 
			// toolStripSeparator3
			// 
			resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			// 
			// commandButton2
			// 
			resources.ApplyResources(this.commandButton2, "commandButton2");
			this.commandButton2.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.commandButton2.CommandButtonType = Garviria.OnCourse.Ink.Tools.CommandButtonType.ZoomIn;
			this.commandButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.commandButton2.Name = "commandButton2";
			// 
			// commandButton3
			// 
			resources.ApplyResources(this.commandButton3, "commandButton3");
			this.commandButton3.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.commandButton3.CommandButtonType = Garviria.OnCourse.Ink.Tools.CommandButtonType.ZoomOut;
			this.commandButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.commandButton3.Name = "commandButton3";
			// 
			// zoomCombo1
			// 
			resources.ApplyResources(this.zoomCombo1, "zoomCombo1");
			this.zoomCombo1.AccessibleRole = System.Windows.Forms.AccessibleRole.DropList;
			this.zoomCombo1.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
			this.zoomCombo1.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.zoomCombo1.Name = "zoomCombo1";
			// 
			// commandButton4
			// 
			resources.ApplyResources(this.commandButton4, "commandButton4");
			this.commandButton4.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.commandButton4.CommandButtonType = Garviria.OnCourse.Ink.Tools.CommandButtonType.FitToPage;
			this.commandButton4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.commandButton4.Name = "commandButton4";
			// 
			// commandButton5
			// 
			resources.ApplyResources(this.commandButton5, "commandButton5");
			this.commandButton5.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.commandButton5.CommandButtonType = Garviria.OnCourse.Ink.Tools.CommandButtonType.FitToWidth;
			this.commandButton5.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.commandButton5.Name = "commandButton5";
			// 
			// commandButton6
			// 
			resources.ApplyResources(this.commandButton6, "commandButton6");
			this.commandButton6.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.commandButton6.CommandButtonType = Garviria.OnCourse.Ink.Tools.CommandButtonType.FitToHeight;
			this.commandButton6.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.commandButton6.Name = "commandButton6";
			// 
			// toolStripSeparator4
			// 
			resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			// 
			// styleButton1
			// 
			resources.ApplyResources(this.styleButton1, "styleButton1");
			this.styleButton1.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.styleButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.styleButton1.Name = "styleButton1";
			// 
			// styleButton2
			// 
			resources.ApplyResources(this.styleButton2, "styleButton2");
			this.styleButton2.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.styleButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.styleButton2.Name = "styleButton2";
			this.styleButton2.Style = Garviria.OnCourse.Ink.Tools.StyleButtonStyle.Italic;
			// 
			// styleButton3
			// 
			resources.ApplyResources(this.styleButton3, "styleButton3");
			this.styleButton3.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.styleButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.styleButton3.Name = "styleButton3";
			this.styleButton3.Style = Garviria.OnCourse.Ink.Tools.StyleButtonStyle.Underline;
			// 
			// toolStripSeparator5
			// 
			resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			// 
			// alignButton1
			// 
			resources.ApplyResources(this.alignButton1, "alignButton1");
			this.alignButton1.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.alignButton1.AlignButtonType = Garviria.OnCourse.Ink.Tools.AlignButtonType.Left;
			this.alignButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.alignButton1.Name = "alignButton1";
			// 
			// alignButton2
			// 
			resources.ApplyResources(this.alignButton2, "alignButton2");
			this.alignButton2.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.alignButton2.AlignButtonType = Garviria.OnCourse.Ink.Tools.AlignButtonType.Center;
			this.alignButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.alignButton2.Name = "alignButton2";
			// 
			// alignButton3
			// 
			resources.ApplyResources(this.alignButton3, "alignButton3");
			this.alignButton3.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.alignButton3.AlignButtonType = Garviria.OnCourse.Ink.Tools.AlignButtonType.Right;
			this.alignButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.alignButton3.Name = "alignButton3";
			// 
			// toolStripSeparator6
			// 
			resources.ApplyResources(this.toolStripSeparator6, "toolStripSeparator6");
			this.toolStripSeparator6.Name = "toolStripSeparator6";
			// 
			// listStyleButton1
			// 
			resources.ApplyResources(this.listStyleButton1, "listStyleButton1");
			this.listStyleButton1.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.listStyleButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.listStyleButton1.ListStyleButtonType = Garviria.OnCourse.Ink.Tools.ListStyleButtonType.Bullets;
			this.listStyleButton1.Name = "listStyleButton1";
			// 
			// listStyleButton2
			// 
			resources.ApplyResources(this.listStyleButton2, "listStyleButton2");
			this.listStyleButton2.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.listStyleButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.listStyleButton2.ListStyleButtonType = Garviria.OnCourse.Ink.Tools.ListStyleButtonType.Numbering;
			this.listStyleButton2.Name = "listStyleButton2";
			// 
			// fontNameCombo1
			// 
			resources.ApplyResources(this.fontNameCombo1, "fontNameCombo1");
			this.fontNameCombo1.AccessibleRole = System.Windows.Forms.AccessibleRole.DropList;
			this.fontNameCombo1.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
			this.fontNameCombo1.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.fontNameCombo1.Name = "fontNameCombo1";
			// 
			// fontSizeCombo1
			// 
			resources.ApplyResources(this.fontSizeCombo1, "fontSizeCombo1");
			this.fontSizeCombo1.AccessibleRole = System.Windows.Forms.AccessibleRole.DropList;
			this.fontSizeCombo1.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
			this.fontSizeCombo1.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.fontSizeCombo1.Name = "fontSizeCombo1";
			// 
			// colorSplitButton1
			// 
			resources.ApplyResources(this.colorSplitButton1, "colorSplitButton1");
			this.colorSplitButton1.AccessibleRole = System.Windows.Forms.AccessibleRole.ButtonDropDownGrid;
			this.colorSplitButton1.Color = System.Drawing.Color.Empty;
			this.colorSplitButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.colorSplitButton1.Name = "colorSplitButton1";
			// 
			// NotePageStandardToolbar
			// 
			resources.ApplyResources(this, "$this");
			this.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.fToolStripContainer);
			this.Name = "NotePageStandardToolbar";
			this.fToolStripContainer.ContentPanel.ResumeLayout(false);
			this.fToolStripContainer.TopToolStripPanel.ResumeLayout(false);
			this.fToolStripContainer.TopToolStripPanel.PerformLayout();
			this.fToolStripContainer.ResumeLayout(false);
			this.fToolStripContainer.PerformLayout();
			this.fToolStrip.ResumeLayout(false);
			this.fToolStrip.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		private System.Windows.Forms.ToolStripContainer fToolStripContainer;
		/// <summary>
		/// The page that all forwarded calls reach. It is created in InitializeComponent, placed in
		/// the container's content panel, and its UpdateToolbars event is hooked there.
		/// </summary>
		private Garviria.OnCourse.Notes.NotePage fNotes;
		private System.Windows.Forms.ToolStrip fToolStrip;
		private Garviria.OnCourse.Ink.Tools.CommandButton commandButton1;
		private System.Windows.Forms.ToolStripButton fClose;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private Garviria.OnCourse.Ink.Tools.StylusStateButton stylusStateButton1;
		private Garviria.OnCourse.Ink.Tools.WritingInstrumentSplitButton writingInstrumentSplitButton1;
		private Garviria.OnCourse.Ink.Tools.WritingInstrumentSplitButton writingInstrumentSplitButton2;
		private Garviria.OnCourse.Ink.Tools.EraserSplitButton eraserSplitButton1;
		private Garviria.OnCourse.Ink.Tools.StylusStateButton stylusStateButton2;
		private Garviria.OnCourse.Ink.Tools.StylusStateButton stylusStateButton3;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private Garviria.OnCourse.Ink.Tools.CommandButton commandButton2;
		private Garviria.OnCourse.Ink.Tools.CommandButton commandButton3;
		private Garviria.OnCourse.Ink.Tools.ZoomCombo zoomCombo1;
		private Garviria.OnCourse.Ink.Tools.CommandButton commandButton4;
		private Garviria.OnCourse.Ink.Tools.CommandButton commandButton5;
		private Garviria.OnCourse.Ink.Tools.CommandButton commandButton6;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
		private Garviria.OnCourse.Ink.Tools.StyleButton styleButton1;
		private Garviria.OnCourse.Ink.Tools.StyleButton styleButton2;
		private Garviria.OnCourse.Ink.Tools.StyleButton styleButton3;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
		private Garviria.OnCourse.Ink.Tools.AlignButton alignButton1;
		private Garviria.OnCourse.Ink.Tools.AlignButton alignButton2;
		private Garviria.OnCourse.Ink.Tools.AlignButton alignButton3;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
		private Garviria.OnCourse.Ink.Tools.ListStyleButton listStyleButton1;
		private Garviria.OnCourse.Ink.Tools.ListStyleButton listStyleButton2;
		private Garviria.OnCourse.Ink.Tools.FontNameCombo fontNameCombo1;
		private Garviria.OnCourse.Ink.Tools.FontSizeCombo fontSizeCombo1;
		private Garviria.OnCourse.Ink.Tools.ColorSplitButton colorSplitButton1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		#endregion
	}
	#endregion
}
