/*
 * Provides the zero-size, off-screen form that holds the cached home page between visits, and a
 * Shutdown that disposes that page and closes the form. The constructor reads the form's handle,
 * which creates the window. It then replaces the app-window extended style with the tool-window
 * style, so the form gets no taskbar button.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace NordeRixSuiteForms
{
	/// <summary>
	/// Summary description for homesaver.
	/// </summary>
	public class HomeSaver : System.Windows.Forms.Form
	{
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TOOLWINDOW = 0x80;
        private const int WS_EX_APPWINDOW = 0x40000;

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
        public static extern int SetWindowLongPtr(IntPtr window, int index, int value);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr")]
        public static extern int GetWindowLongPtr(IntPtr window, int index);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong32(IntPtr window, int index, int value);

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLong32(IntPtr window, int index);

		public HomeSaver()
		{
            MakeToolWindow();
        }

        private void MakeToolWindow()
        {
            int exStyle = IntPtr.Size == 8 ? GetWindowLongPtr(this.Handle, GWL_EXSTYLE) : GetWindowLong32(this.Handle, GWL_EXSTYLE);
            int newStyle = (exStyle & ~WS_EX_APPWINDOW) | WS_EX_TOOLWINDOW;
            if (IntPtr.Size == 8)
                SetWindowLongPtr(this.Handle, GWL_EXSTYLE, newStyle);
            else
                SetWindowLong32(this.Handle, GWL_EXSTYLE, newStyle);
            this.Width = 0;
            this.Height = 0;
        }

        public void Shutdown()
        {
            if (this.Controls != null && this.Controls.Count > 0)
            {
                NordeRixHomeCached cached = this.Controls[0] as NordeRixHomeCached;
                if (cached != null)
                {
                    this.Controls.Remove(cached);
                    // Shutdown disposes the first child only if it is a NordeRixHomeCached; Close
                    // handles anything else.
                    cached.Dispose();
                }
            }

            Close();
            GC.Collect();
        }

        public void HideWindow()
        {
            // Moves the form left by its own width, so its right edge sits at screen x 0.
            this.Left = -this.Width;
        }
    }
}
