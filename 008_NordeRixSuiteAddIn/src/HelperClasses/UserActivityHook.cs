/*
 * Reports mouse activity anywhere in the program's windows, so that a page can tell which of its
 * controls the user last worked in. It watches the messages of the thread that creates it through
 * a message filter; Stop removes the filter. No caller asks for the keyboard.
 */
using System;
using System.Windows.Forms;

namespace NordeRixSuiteAddIn.HelperClasses
{
	public class UserActivityHook : IMessageFilter
	{
		private const int WM_MOUSEMOVE = 0x0200;
		private const int WM_LBUTTONDOWN = 0x0201;
		private const int WM_LBUTTONUP = 0x0202;
		private const int WM_RBUTTONDOWN = 0x0204;
		private const int WM_RBUTTONUP = 0x0205;
		private const int WM_MBUTTONDOWN = 0x0207;
		private const int WM_MBUTTONUP = 0x0208;
		private const int WM_MOUSEWHEEL = 0x020A;

		private bool fMouse;
		private bool fStarted;

		/// <summary>
		/// Raised with the pointer's screen position and the button that changed.
		/// </summary>
		public event MouseEventHandler OnMouseActivity;

		public UserActivityHook(bool installMouseHook, bool installKeyboardHook)
		{
			fMouse = installMouseHook;
			if (fMouse)
			{
				Application.AddMessageFilter(this);
				fStarted = true;
			}
		}

		public void Stop()
		{
			if (fStarted)
			{
				Application.RemoveMessageFilter(this);
				fStarted = false;
			}
		}

		/// <summary>
		/// Never consumes a message: the program sees every one as before.
		/// </summary>
		public bool PreFilterMessage(ref Message m)
		{
			if (fMouse && OnMouseActivity != null && m.Msg >= WM_MOUSEMOVE && m.Msg <= WM_MOUSEWHEEL)
			{
				MouseButtons button = MouseButtons.None;
				int clicks = 0;
				switch (m.Msg)
				{
					case WM_LBUTTONDOWN: case WM_LBUTTONUP: button = MouseButtons.Left; clicks = 1; break;
					case WM_RBUTTONDOWN: case WM_RBUTTONUP: button = MouseButtons.Right; clicks = 1; break;
					case WM_MBUTTONDOWN: case WM_MBUTTONUP: button = MouseButtons.Middle; clicks = 1; break;
				}
				int delta = m.Msg == WM_MOUSEWHEEL ? (short)((m.WParam.ToInt64() >> 16) & 0xffff) : 0;
				System.Drawing.Point p = Control.MousePosition;
				OnMouseActivity(this, new MouseEventArgs(button, clicks, p.X, p.Y, delta));
			}
			return false;
		}
	}
}
