/*
 * Shows the first page of an ink document in a small tool window that closes on Escape, scaled so
 * that the page width fills the preview panel. The caller assigns Document, and from then on the
 * form owns that document and disposes it along with itself. The panel's Paint handler builds a
 * renderer on every paint and sets up a two-step scale transform, first from pixels to page units
 * and then to fit the page width. Closed listeners are kept in a private delegate and are called
 * after the form's own close processing.
 */
namespace Garviria.OnCourse.Dialogs
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Runtime.CompilerServices;
	using System.Windows.Forms;

	using Garviria.OnCourse.Ink;

	/// <summary>
	/// Summary description for DocumentPreview.
	/// </summary>
	public class DocumentPreview : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// The document being previewed. While it is null the panel shows only its background.
		/// Disposer disposes it, so a document assigned here must stay alive for as long as the
		/// form holds it.
		/// </summary>
		private Garviria.OnCourse.Ink.Document fDocument = null;

		private System.Windows.Forms.Panel fPreview;

		// Closed event handlers
		private System.EventHandler Closing = null;

		/// <summary>
		/// Constructor.
		/// </summary>
		public DocumentPreview()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			I18N.LocalizeControl(this);
		}

		// Disposer
		private void Disposer()
		{
			// Runs whether or not disposing is true, because Dispose calls it outside that check.
			// Clearing the field makes a second Dispose do nothing here.
			if (fDocument != null)
			{
				fDocument.Dispose();
				fDocument = null;
			}
		}

		/// <summary>
		/// Disposer.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			Disposer();
			base.Dispose( disposing );
		}

		#region Events

		/// <summary>
		/// Event raised when the view is closed.
		/// </summary>
		public event EventHandler Closed
		{
			// Thread safe add/remove for explicit event implementaton
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				// Synchronized locks on this form instance, so concurrent add and remove calls
				// cannot lose a handler while the delegate is recombined.
				Closing += value;
			}

			// Thread safe add/remove for explicit event implementaton
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				Closing -= value;
			}
		}

		#endregion

		#region Properties

		// Document tab read/write properties
		/// <summary>
		/// Document
		/// </summary>
		public Garviria.OnCourse.Ink.Document Document
		{
			// Getter
			get
			{
				return fDocument;
			}

			// Setter
			set
			{
				if (fDocument != null && fDocument != value)
				{
					fDocument.Dispose();
				}
				fDocument = value;
				fPreview.Invalidate();
			}
		}

		#endregion

		#region Methods

		private void Preview_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (fDocument != null)
			{
				// Pages is checked for null and for being empty so that Pages[0] below cannot
				// fail. With no pages, nothing is drawn.
				if (fDocument.Pages != null && fDocument.Pages.Count > 0)
				{
					Graphics g = e.Graphics;
					// A fresh renderer is built on each paint, so no renderer state carries over
					// between paints.
					Garviria.OnCourse.Ink.Renderer renderer = new Garviria.OnCourse.Ink.Renderer(fDocument);
					renderer.RenderStationeryTitle = false;

					// Converts the panel size from pixels to units of 1/2540 inch. Example: 480 by
					// 360 pixels at 96 dpi gives 12700 by 9525.
					Size size = new Size((int)(fPreview.Width / g.DpiX * 2540f), (int)(fPreview.Height / g.DpiY * 2540f));

					// Scale to display dpi
					g.ScaleTransform(g.DpiX / 2540f, g.DpiY / 2540f);

					// Get the page width of the target page
					int width = fDocument.Pages[0].Width;
					// A zero page width falls back to 19050 units, so the scale below never
					// divides by zero.
					if (width == 0)
					{
						width = 19050;
					}

					// Scale to target device
					float scale = (float) size.Width / (float) width;
					// This transform multiplies onto the dpi transform, so drawing in page units
					// comes out fitted to the panel. Example: 12700 / 19050 gives about 0.667, so
					// the full page width spans the panel.
					g.ScaleTransform(scale, scale);
				
					// Calculate a zoomed clip rectangle for use as the current printable region
					size.Width = (int) (size.Width / scale);
					// Dividing back by the scale gives the panel's extent in page units. In the
					// example that is about 19050 by 14287, used both as the clip rectangle and as
					// the size for page 0.
					size.Height = (int) (size.Height / scale);

					// Render
					renderer.Draw(g, 0, new Rectangle(0, 0, size.Width, size.Height), size);
				}
			}
		}

		#endregion

		#region Protected

		/// <summary>
		/// Process an event the form is closed.
		/// </summary>
		/// <param name="e">Event parameters</param>
		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// Raised after base.OnClosed, so subscribers run once the form's own close handling is
			// done.
			if (Closing != null)
			{
				Closing(this, e);
			}
		}

		#endregion

		private void Preview_SizeChanged(object sender, System.EventArgs e)
		{
			Invalidate();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			// Escape closes the form only if an earlier KeyDown handler did not mark the key as
			// handled.
			if (!e.Handled && e.KeyData == Keys.Escape)
			{
				Close();
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocumentPreview));

			this.fPreview = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// fPreview
			// 
			resources.ApplyResources(this.fPreview, "fPreview");
			this.fPreview.AccessibleRole = System.Windows.Forms.AccessibleRole.Pane;
			this.fPreview.BackColor = System.Drawing.SystemColors.Window;
			this.fPreview.Name = "fPreview";
			this.fPreview.Paint += new System.Windows.Forms.PaintEventHandler(this.Preview_Paint);
			this.fPreview.SizeChanged += new System.EventHandler(this.Preview_SizeChanged);
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.fPreview);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DocumentPreview";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);

		}
		#endregion
	}
}
