/*
 * A window that a page opens for itself (window.open): a plain form around a browser control.
 * Its browser object is handed back to the engine as the new window's browser.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garviria.OnCourse
{
	public class BrowserPopup : Form
	{
		private Garviria.Win32.WebBrowser fBrowser;

		public BrowserPopup()
		{
			fBrowser = new Garviria.Win32.WebBrowser();
			fBrowser.Dock = DockStyle.Fill;
			fBrowser.TitleChanged += new Garviria.Win32.TitleChangedEventHandler(Browser_TitleChanged);
			fBrowser.Closed += new EventHandler(Browser_Closed);
			Size = new Size(640, 480);
			Controls.Add(fBrowser);
		}

		/// <summary>
		/// The browser of this window, in the form the engine takes for a new window.
		/// </summary>
		public IntPtr GetIDispatch()
		{
			return fBrowser.WebBrowserHandle;
		}

		private void Browser_TitleChanged(object sender, Garviria.Win32.TitleChangedEventArgs e)
		{
			Text = e.Text;
		}

		private void Browser_Closed(object sender, EventArgs e)
		{
			Close();
		}
	}

	/// <summary>
	/// Node types of the document object model.
	/// </summary>
	internal static class NodeTypeConstant
	{
		public const int ELEMENT_NODE = 1;
		public const int TEXT_NODE = 3;
	}
}
