/*
 * Hosts a single AppointmentDetail control in a top-level window and passes every INavTarget
 * member straight to it, so the window can serve as a navigation target while the control does the
 * work. The window's icon comes from the control's image, and its title follows the control's text
 * through the TextChanged handler.
 */
using System;
using System.Globalization;
using System.Drawing;
using System.Windows.Forms;

namespace Garviria.OnCourse.Calendar
{
    /// <summary>
    /// This form contains the UI for creating and modifying appointments.
    /// </summary>
    public class AppointmentForm : Form, INavTarget
    {
        /// <summary>
        /// Standard control.
        /// </summary>
        private INavDetail fDetail;
        /// <summary>
        /// Required designer variable.
        /// </summary>
		private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        public AppointmentForm()
        {
            InitializeComponent();
            I18N.LocalizeControl(this);
            //We need an icon for the taskbar
            IntPtr hIcon = (fDetail.Image as Bitmap).GetHicon();
            using (Icon icon = Icon.FromHandle(hIcon))
            {
                this.Icon = (Icon)icon.Clone();
            }
            Win32.DestroyIcon(hIcon);
            // The title is set once here because Detail_TextChanged runs only on later changes.
            this.Text = fDetail.Text;
        }

        /// <summary>
        /// Whenever the text changes in the detail control we update our title.
        /// </summary>
        private void Detail_TextChanged(object sender, EventArgs e)
        {
            // Keeps the window title equal to the detail control's text whenever that text
            // changes.
            this.Text = fDetail.Text;
        }

		#region INavTarget Members

        /// <summary>
        /// Pass to detail control.
        /// </summary>
		public string Title
		{
			get
			{
				return fDetail.Title;
			}
		}

        /// <summary>
        /// Pass to detail control.
        /// </summary>
        public System.Drawing.Image Image
		{
			get
			{
				return fDetail.Image;
			}
		}

        /// <summary>
        /// Pass to detail control.
        /// </summary>
		public Uri LocationUri
		{
			get
			{
				return fDetail.LocationUri;
			}
		}

		public void Initialize(INavHost navHost)
		{
			// The host goes only to the detail control, which is the part that navigates.
			fDetail.Initialize(navHost);
		}

        /// <summary>
        /// Pass to detail control.
        /// </summary>
		public bool CanNavigateAway()
		{
			// A false result from the detail control keeps navigation on this appointment.
			return fDetail.CanNavigateAway();
		}

        /// <summary>
        /// Pass to detail control.
        /// </summary>
		public void Navigate(Uri uri, NavigationArgs args)
		{
			fDetail.Navigate(uri, args);
		}

        /// <summary>
        /// Pass to detail control.
        /// </summary>
		public void PerformRefresh()
		{
			fDetail.PerformRefresh();
		}

        /// <summary>
        /// Pass to detail control.
        /// </summary>
		public string Find(string targetName)
		{
			return fDetail.Find(targetName);
		}

        /// <summary>
        /// Pass to detail control.
        /// </summary>
		public object GetState()
		{
			return fDetail.GetState();
		}

		#endregion


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; false otherwise.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// components is never created in this form's InitializeComponent, so it stays null
				// and this block is skipped.
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

        /// <summary>
        /// Creates the detail control this form hosts; TaskForm hosts a TaskDetail instead.
        /// </summary>
        internal virtual INavDetail CreateDetail()
        {
            return new AppointmentDetail();
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AppointmentForm));
			this.fDetail = CreateDetail();
			this.SuspendLayout();
			// 
			// fDetail
			// 
			this.fDetail.AccessibleRole = AccessibleRole.None;
			resources.ApplyResources(this.fDetail, "fDetail");
			this.fDetail.MinimumSize = new Size(400, 300);
			this.fDetail.Name = "fDetail";
			this.fDetail.TextChanged += new EventHandler(Detail_TextChanged);
			// 
			// AppointmentForm
			// 
			this.AccessibleRole = AccessibleRole.Dialog;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add((Control)this.fDetail);
			this.Name = "AppointmentForm";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
        #endregion
    }
}
