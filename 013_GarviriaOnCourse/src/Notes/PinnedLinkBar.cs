/*
 * A thin info-coloured bar with a link, an optional second link and a pin check box. When pinned,
 * it is docked to the top of its parent. When unpinned, it floats over the parent, and a timer
 * polls the cursor: the bar slides down when the pointer rests near the parent's top edge and
 * slides back up when it leaves. The pin state is read from and written to user settings, and link
 * clicks are raised again as LinkClicked and MoreLinkClicked.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Garviria.OnCourse.Properties;

namespace Garviria.OnCourse.Notes
{
	public class PinnedLinkBar : UserControl
	{
		private System.Windows.Forms.CheckBox fPin;
		private System.Windows.Forms.Timer fShowHideTimer;
		private System.Windows.Forms.LinkLabel fLink;
		private System.Windows.Forms.LinkLabel fMoreLink;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// True while the cursor was inside the top hit area on the previous tick; this makes the
		/// bar wait one tick before it appears.
		/// </summary>
		private bool fInHitArea = false;
		/// <summary>
		/// Stays false until the saved pin state is loaded, so loading that state does not write it
		/// straight back.
		/// </summary>
		private bool fInitialized = false;

		public PinnedLinkBar()
		{
			InitializeComponent();
			I18N.LocalizeControl(this);
		}

		protected override void OnCreateControl()
		{
			base.OnCreateControl();

			fPin.Checked = UserSettings.ReadBool("Notes", "PinPickleLink", true);
			// Starts above the parent's top edge, so an unpinned bar is out of sight until the
			// timer slides it in.
			Top = -Width;
			fInitialized = true;
		}

		protected override void Dispose(bool disposing)
		{
			// Stops polling so that no further tick runs against a control that is being disposed.
			if (fShowHideTimer != null && !IsDisposed)
			{
				fShowHideTimer.Stop();
			}

			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PinnedLinkBar));
			this.fPin = new System.Windows.Forms.CheckBox();
this.fShowHideTimer = new System.Windows.Forms.Timer(this.components);
this.fLink = new System.Windows.Forms.LinkLabel();
this.fMoreLink = new System.Windows.Forms.LinkLabel();
this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
this.tableLayoutPanel1.SuspendLayout();
this.SuspendLayout();
// 
// fPin
// 
resources.ApplyResources(this.fPin, "fPin");
this.fPin.AccessibleRole = System.Windows.Forms.AccessibleRole.CheckButton;
this.fPin.Checked = true;
this.fPin.CheckState = System.Windows.Forms.CheckState.Checked;
this.fPin.Image = Resources.pin_grey;
this.fPin.Name = "fPin";
this.fPin.TabStop = false;
this.fPin.CheckedChanged += new System.EventHandler(this.Pin_CheckedChanged);
// 
// fShowHideTimer
// 
this.fShowHideTimer.Interval = 500;
this.fShowHideTimer.Tick += new System.EventHandler(this.ShowHideTimer_Tick);
// 
// fLink
// 
resources.ApplyResources(this.fLink, "fLink");
this.fLink.AccessibleRole = System.Windows.Forms.AccessibleRole.Link;
this.fLink.BackColor = System.Drawing.Color.Transparent;
this.fLink.Name = "fLink";
this.fLink.TabStop = true;
this.fLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.Link_LinkClicked);
// 
// fMoreLink
// 
this.fMoreLink.AccessibleRole = System.Windows.Forms.AccessibleRole.Link;
resources.ApplyResources(this.fMoreLink, "fMoreLink");
this.fMoreLink.BackColor = System.Drawing.Color.Transparent;
this.fMoreLink.Name = "fMoreLink";
this.fMoreLink.TabStop = true;
this.fMoreLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.MoreLink_LinkClicked);
// 
// tableLayoutPanel1
// 
resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
this.tableLayoutPanel1.Controls.Add(this.fLink, 0, 0);
this.tableLayoutPanel1.Controls.Add(this.fPin, 2, 0);
this.tableLayoutPanel1.Controls.Add(this.fMoreLink, 1, 0);
this.tableLayoutPanel1.Name = "tableLayoutPanel1";
// 
// PinnedLinkBar
// 
this.BackColor = System.Drawing.SystemColors.Info;
this.Controls.Add(this.tableLayoutPanel1);
this.ForeColor = System.Drawing.SystemColors.InfoText;
resources.ApplyResources(this, "$this");
this.Name = "PinnedLinkBar";
this.tableLayoutPanel1.ResumeLayout(false);
this.tableLayoutPanel1.PerformLayout();
this.ResumeLayout(false);

		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			// Draws a one-pixel rule along the bottom edge.
			e.Graphics.DrawLine(SystemPens.InfoText, 0, Height - 1, Width, Height - 1);
		}

		#region Properties

		public bool Pinned
		{
			get
			{
				return fPin.Checked;
			}
		}

		[DefaultValue(false)]
		public bool MoreVisible
		{
			get
			{
				return fMoreLink.Visible;
			}
			set
			{
				if (value != fMoreLink.Visible)
				{
					fMoreLink.Visible = value;
				}
			}
		}

		[Localizable(true)]
		[DefaultValue("")]
		public string LinkText
		{
			get
			{
				return fLink.Text;
			}
			set
			{
				fLink.Text = value;
			}
		}
		#endregion

		#region Events

		public event System.EventHandler LinkClicked;
		protected void OnLinkClicked()
		{
			var clicked = LinkClicked;
			if (clicked != null)
				clicked.Invoke(this, System.EventArgs.Empty);
		}

		private delegate void VoidDelegate();
		private void Link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// The event is raised through BeginInvoke so that handlers run after
			// the click has been fully processed.
			BeginInvoke(new VoidDelegate(OnLinkClicked));
		}

		public event System.EventHandler MoreLinkClicked;
		protected void OnMoreLinkClicked()
		{
			var clicked = MoreLinkClicked;
			if (clicked != null)
				clicked.Invoke(this, System.EventArgs.Empty);
		}
		private void MoreLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// The event is raised through BeginInvoke so that handlers run after
			// the click has been fully processed.
			BeginInvoke(new VoidDelegate(OnMoreLinkClicked));
		}

		private void Pin_CheckedChanged(object sender, System.EventArgs e)
		{
			fLink.Focus();

			if (Parent != null)
			{
				Parent.SuspendLayout();
			}
			if (fPin.Checked)
			{
				fShowHideTimer.Stop();
				fInHitArea = false;
				// Sending the bar to the back makes it the first docked control, so it takes the
				// very top strip above any other top-docked siblings.
				SendToBack();
				Dock = DockStyle.Top;
			}
			else
			{
				// When unpinned, the bar floats at full width in front of the other controls, and
				// the timer starts polling every 100 ms.
				BringToFront();
				Dock = DockStyle.None;
				Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				Location = new Point(0, 0);
				Width = Parent.Width;
				fShowHideTimer.Interval = 100;
				fShowHideTimer.Start();
			}
			if (Parent != null)
			{
				Parent.Invalidate(true);
				Parent.ResumeLayout(true);
			}
			if (fInitialized)
			{
				UserSettings.Write("Notes", "PinPickleLink", fPin.Checked);
			}
		}

		private void ShowHideTimer_Tick(object sender, System.EventArgs e)
		{
			Point point = Cursor.Position;
			// The hit area is the top 24 pixels of the parent's client area, in screen coordinates
			// to match Cursor.Position.
			Rectangle rect = Parent.RectangleToScreen(Parent.ClientRectangle);
			rect.Height = 24;
			if (rect.Contains(point))
			{
				if (!Visible)
				{
					if (!fInHitArea)
					{
						// The first tick inside the area only sets a 750 ms delay; if the cursor
						// is still there on the next tick, the bar appears.
						fShowHideTimer.Interval = 750;
					}
					else
					{
						// The bar appears at Top -23 and then moves down 2 pixels every 25 ms
						// (-23, -21, …, -1, 1). After about 12 ticks it stops at Top 1 and polls
						// every 100 ms.
						Visible = true;
						Width = Parent.Width;
						Height = 25;
						Top = -23;
						fShowHideTimer.Interval = 25;
					}
				}
				else if (Top < 0)
				{
					Top += 2;
				}
				else
				{
					fShowHideTimer.Interval = 100;
				}
				fInHitArea = true;
			}
			else
			{
				// Outside the area the bar slides up 2 pixels per 25 ms tick until Bottom is no
				// longer positive, then hides. If it sits exactly at Top 0, it first waits one 100
				// ms tick.
				if (Top == 0 && fInHitArea)
				{
					fShowHideTimer.Interval = 100;
				}
				else if (Bottom > 0)
				{
					fShowHideTimer.Interval = 25;
					Top -= 2;
				}
				else if (Visible)
				{
					Visible = false;
					fShowHideTimer.Interval = 100;
				}
				fInHitArea = false;
			}
		}
		#endregion
	}
}
