/*
 * Hosts the add-in's home page and keeps one NordeRixHomeCached instance alive across visits. On
 * construction it takes the cached instance out of the HomeSaver form held by Connect, or builds a
 * new one if there is none or the transfer fails. On dispose, SaveHomePage moves the instance into
 * a new off-screen HomeSaver and stores that form back in Connect, so the next construction can
 * reuse it. While no instance is hosted, the control paints an error message with the reason given
 * to DestroyControl.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;

namespace NordeRixSuiteForms
{
	/// <summary>
	/// Summary description for NordeRixHome.
	/// </summary>
	public class NordeRixHome : System.Windows.Forms.UserControl
	{
        public enum PrintDialogDefaultPage
        {
            DailyPages,
            MasterTasks,
            WeeklyCompass,
            Contacts,
            WeeklyCalendarPortrait,
            WeeklyCalendarLandscape,
            MontlyCalendarPortrait,
            MontlyCalendarLandscape,
            MissionValues,
            Goals,
            Infinotes,
            Projects
        }

        /// <summary>
        /// The hosted page. It is null after a failed access check, a WM_DESTROY, DestroyControl or
        /// Cleanup, which turns on OnPaint's message and makes SaveHomePage skip the caching.
        /// </summary>
        private NordeRixHomeCached control = null;
        private string fDestroyReason = "";
        /// <summary>
        /// Set on the first SaveHomePage call, so the hand-off to the cache happens at most once
        /// per instance.
        /// </summary>
        private bool m_bSaved;

		public NordeRixHome()
		{
            try
            {
                //Check for valid access rights
                ProductHelper.Product[] prdctAry = new ProductHelper.Product[] { ProductHelper.Product.NordeRixOutlook };
                // Without access rights the constructor returns with control still null, so
                // OnPaint shows the message with an empty reason.
                if( !ProductHelper.CheckAccessRights(prdctAry) )
                {
                    //switch to default page 
                    Connect.SwitchFolders( Connect.Folder.Inbox);
                    return;
                }

                m_bSaved = false;

                object obj = Connect.CachedNordeRixHomePage;
                if (obj != null)
                {
                    try
                    {
                        HomeSaver homeSaver = (HomeSaver)obj;
                        // The cache holds a HomeSaver whose first child is the saved page; the
                        // page is detached before the form is closed, so closing the form does not
                        // dispose the page with it.
                        control = (NordeRixHomeCached)homeSaver.Controls[0];
                        homeSaver.Controls.Remove(control);

                        Controls.Add(control);
                        homeSaver.Close();

                        // Clearing the cache right after the transfer means the next home page
                        // finds no form to reuse until this one is saved again.
                        Connect.ClearCachedNordeRixHomePage();
                        control.DeferViewCtl(false);
                        control.Visible = true;

                        control.UpdatePage();
                    }
                    catch
                    {
                        // Any failure while reusing the cache falls through to building a new page
                        // below.
                        obj = null;
                        control = null;
                    }
                }

                if (obj == null)
                {
                    control = new NordeRixHomeCached();
                    Controls.Add(control);
                    // Dock is set only here; a reused page keeps the Dock value it was given when
                    // first created.
                    control.Dock = System.Windows.Forms.DockStyle.Fill;
                }

                //Add registry key that will be read by ActivePages printing routine to 
                //determine which Active Page should be selected by default in print dialog
                RegistryHelper.SetIntUserValue("PrintDefault", 0);
            }
            catch (Exception ex)
            {
                ErrorReporting.ReportErrorToGarviria(ex, "An unexpected error occurred while initializing NordeRix Home.");

                throw ex;
            }
        }

        protected void Cleanup()
        {
            control = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // SaveHomePage must run before Cleanup, because Cleanup clears the reference the
                // save needs.
                SaveHomePage();
                Cleanup();
            }
            base.Dispose(disposing);
        }

        protected override void WndProc(ref Message m)
        {
            // Dropping the reference here means a later Dispose does not move a destroyed page
            // into the cache.
            if (m.Msg == Win32.WM_DESTROY)
                control = null;

            base.WndProc (ref m);
        }

        public void DestroyControl(string reason)
        {
            // The reason is shown by OnPaint, and clearing control also stops the later save from
            // caching anything.
            fDestroyReason = reason;
            Controls.Remove(control);
            control = null;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Only the fallback message is painted here; when a page is hosted it draws itself.
            if (control == null)
            {
                e.Graphics.FillRectangle(new SolidBrush(SystemColors.Control), ClientRectangle);
                Font font = new Font( "Arial", 12);
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                e.Graphics.DrawString("Unable to load NordeRix Home:\r\n" + fDestroyReason, font, Brushes.Black, ClientRectangle, format);
            }
        }

        private void SaveHomePage()
        {
            if (!m_bSaved)
            {
                m_bSaved = true;
                // A page that reports isDestroyed is not cached.
                if (control != null && !control.isDestroyed)
                {
                    // Settings are saved and DeferViewCtl(true) is called before the move; the
                    // constructor makes the matching DeferViewCtl(false) call when it takes the
                    // page back.
                    control.SaveSettings();
                    control.DeferViewCtl(true);
                    HomeSaver hs = new HomeSaver();
                    // The saver is moved off screen and then shown, so it can hold the page
                    // without appearing in the client area or on the taskbar.
                    hs.HideWindow();
                    hs.Visible = true;

                    Controls.Remove(control);

                    hs.Controls.Add(control);
                    control.Visible = false;

                    object obj = hs;
                    Connect.CachedNordeRixHomePage = obj;
                }
            }
        }
	}
}
