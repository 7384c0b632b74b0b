/*
 * Hosts one NotePage in the content panel of a ToolStripContainer, with the colour strip on the
 * left and the stylus-state, edit, zoom, format and flag strips on top. Navigation, command, focus
 * and printing calls are forwarded unchanged to that page. Whenever the page raises
 * UpdateToolbars, every command source in the top and left panels is updated against the page.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;

using Garviria.OnCourse.Ink;
using Garviria.OnCourse.Ink.Tools;

namespace Garviria.OnCourse.Notes
{
	/// <summary>
	/// A note page hosted together with its tool strips.
	/// </summary>
	public class NotePageFullToolbars : UserControl, INavTarget, ICommandTarget
	{
		private ToolStripContainer fToolContainer;
        private ToolStripSeparator toolStripSeparator1;
		private NotePage fNotes;
		private ColorToolStrip fColorStrip;
		private FlagsToolStrip fFlagStrip;
		private EditToolStrip fEditStrip;
		private ZoomToolStrip fZoomStrip;
		private FormatToolStrip fFormatStrip;
		private StylusStateToolStrip fStylusStateStrip;

		private System.ComponentModel.IContainer components = null;

		public NotePageFullToolbars()
		{
			InitializeComponent();
			I18N.LocalizeControl(this);
			// Without this handler, the shown code never updates the strips from the page.
			fNotes.UpdateToolbars += new System.EventHandler(this.Notes_UpdateToolbars);
		}

		/// <summary>
		/// A strip that is itself a command source handles its own items, as EditToolStrip does.
		/// Other strips have their command-source items updated one by one. Controls that are
		/// neither are ignored.
		/// </summary>
		private void UpdateToolStripPanelControls(ControlCollection controls)
		{
			foreach (Control control in controls)
			{
				if (control is ICommandSource)
				{
					(control as ICommandSource).Update(fNotes);
				}
				else if (control is ToolStrip)
				{
					foreach (ToolStripItem item in (control as ToolStrip).Items)
					{
						if (item is ICommandSource)
						{
							(item as ICommandSource).Update(fNotes);
						}
					}
				}
			}
		}

		private void Notes_UpdateToolbars(object sender, System.EventArgs e)
		{
			// Only the top and left panels are scanned, where InitializeComponent places every
			// strip; a strip moved to the right or bottom panel would not be updated.
			UpdateToolStripPanelControls(fToolContainer.TopToolStripPanel.Controls);
			UpdateToolStripPanelControls(fToolContainer.LeftToolStripPanel.Controls);
		}

		#region Cleanup
		
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion

		#region INavTarget Members

		/// <summary>
		/// The navigation members all forward to the hosted page, so this host can stand in for it.
		/// </summary>
		public string Title
		{
			get
			{
				return fNotes.Title;
			}
		}

		public Image Image
		{
			get 
			{ 
				return fNotes.Image;
			}
		}

		public Uri LocationUri
		{
			get 
			{ 
				return fNotes.LocationUri;
			}
		}

		public void Initialize(INavHost navHost)
		{
			fNotes.Initialize(navHost);
		}

		public bool CanNavigateAway()
		{
			return fNotes.CanNavigateAway();
		}

		public void Navigate(Uri uri, NavigationArgs args)
		{
			fNotes.Navigate(uri, args);
		}

		public void PerformRefresh()
		{
			fNotes.PerformRefresh();
		}

		public string Find(string targetName)
		{
			return fNotes.Find(targetName);
		}

		public object GetState()
		{
			return fNotes.GetState();
		}

		#endregion

		#region ICommandTarget Members

		public void ExecuteCommand(Command command)
		{
			fNotes.ExecuteCommand(command);
		}

		public bool GetCommandStatus(Command command)
		{
			return fNotes.GetCommandStatus(command);
		}

		#endregion

		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter (e);
			// Entering the host hands focus to the note page, so input goes to the page rather
			// than to the container.
			fNotes.Focus();
		}

		public void PrintPage(System.Drawing.Printing.PrintPageEventArgs e, int header, bool first)
		{
			fNotes.PrintPage(e, header, first);
		}

		/// <summary>
		/// This overload also forwards the from and to range unchanged.
		/// </summary>
		public void PrintPage(System.Drawing.Printing.PrintPageEventArgs e, int header, bool first, int from, int to)
		{
			fNotes.PrintPage(e, header, first, from, to);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotePageFullToolbars));
			this.fToolContainer = new System.Windows.Forms.ToolStripContainer();
this.fNotes = new Garviria.OnCourse.Notes.NotePage();
this.fColorStrip = new Garviria.OnCourse.Ink.Tools.ColorToolStrip();
this.fStylusStateStrip = new Garviria.OnCourse.Ink.Tools.StylusStateToolStrip();
this.fEditStrip = new Garviria.OnCourse.Ink.Tools.EditToolStrip();
this.fZoomStrip = new Garviria.OnCourse.Ink.Tools.ZoomToolStrip();
this.fFormatStrip = new Garviria.OnCourse.Ink.Tools.FormatToolStrip();
this.fFlagStrip = new Garviria.OnCourse.Ink.Tools.FlagsToolStrip();
this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
this.fToolContainer.ContentPanel.SuspendLayout();
this.fToolContainer.LeftToolStripPanel.SuspendLayout();
this.fToolContainer.TopToolStripPanel.SuspendLayout();
this.fToolContainer.SuspendLayout();
this.SuspendLayout();
// 
// fToolContainer.ContentPanel
// 
this.fToolContainer.ContentPanel.Controls.Add(this.fNotes);
resources.ApplyResources(this.fToolContainer.ContentPanel, "fToolContainer.ContentPanel");
// 
// fToolContainer
// 
resources.ApplyResources(this.fToolContainer, "fToolContainer");
// 
// fToolContainer.LeftToolStripPanel
// 
this.fToolContainer.LeftToolStripPanel.Controls.Add(this.fColorStrip);
this.fToolContainer.Name = "fToolContainer";
// 
// fToolContainer.TopToolStripPanel
// 
this.fToolContainer.TopToolStripPanel.Controls.Add(this.fStylusStateStrip);
this.fToolContainer.TopToolStripPanel.Controls.Add(this.fEditStrip);
this.fToolContainer.TopToolStripPanel.Controls.Add(this.fZoomStrip);
this.fToolContainer.TopToolStripPanel.Controls.Add(this.fFormatStrip);
this.fToolContainer.TopToolStripPanel.Controls.Add(this.fFlagStrip);
// 
// fNotes
// 
resources.ApplyResources(this.fNotes, "fNotes");
this.fNotes.FileFullPath = "";
this.fNotes.FileRelativePath = "";
this.fNotes.Name = "fNotes";
// 
// fColorStrip
// 
resources.ApplyResources(this.fColorStrip, "fColorStrip");
this.fColorStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
this.fColorStrip.Name = "fColorStrip";
// 
// fStylusStateStrip
// 
resources.ApplyResources(this.fStylusStateStrip, "fStylusStateStrip");
this.fStylusStateStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
this.fStylusStateStrip.Name = "fStylusStateStrip";
// 
// fEditStrip
// 
resources.ApplyResources(this.fEditStrip, "fEditStrip");
this.fEditStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
this.fEditStrip.Name = "fEditStrip";
// 
// fZoomStrip
// 
resources.ApplyResources(this.fZoomStrip, "fZoomStrip");
this.fZoomStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
this.fZoomStrip.Name = "fZoomStrip";
// 
// fFormatStrip
// 
resources.ApplyResources(this.fFormatStrip, "fFormatStrip");
this.fFormatStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
this.fFormatStrip.Name = "fFormatStrip";
// 
// fFlagStrip
// 
resources.ApplyResources(this.fFlagStrip, "fFlagStrip");
this.fFlagStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
this.fFlagStrip.Name = "fFlagStrip";
// 
// toolStripSeparator1
// 
this.toolStripSeparator1.Name = "toolStripSeparator1";
resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
// 
// NotePageFullToolbars
// 
resources.ApplyResources(this, "$this");
this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
this.Controls.Add(this.fToolContainer);
this.Name = "NotePageFullToolbars";
this.fToolContainer.ContentPanel.ResumeLayout(false);
this.fToolContainer.LeftToolStripPanel.ResumeLayout(false);
this.fToolContainer.LeftToolStripPanel.PerformLayout();
this.fToolContainer.TopToolStripPanel.ResumeLayout(false);
this.fToolContainer.TopToolStripPanel.PerformLayout();
this.fToolContainer.ResumeLayout(false);
this.fToolContainer.PerformLayout();
this.ResumeLayout(false);

		}
		#endregion
	}
}
