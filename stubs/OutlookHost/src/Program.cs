/*
 * The stand-in Outlook program. It plays Outlook's part for the suite's add-in and no more:
 * opens the store, loads and connects the add-in named in its settings (or on the command line:
 * /addin:<type, assembly> /addinpath:<file> /store:<folder>) and shows one explorer window.
 */
using System;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace OutlookHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            string addIn = ConfigurationManager.AppSettings["AddIn"];
            string addInPath = ConfigurationManager.AppSettings["AddInPath"];
            string store = ConfigurationManager.AppSettings["StorePath"];
            foreach (string arg in args)
            {
                if (arg.StartsWith("/addin:", StringComparison.OrdinalIgnoreCase)) addIn = arg.Substring(7);
                else if (arg.StartsWith("/addinpath:", StringComparison.OrdinalIgnoreCase)) addInPath = arg.Substring(11);
                else if (arg.StartsWith("/store:", StringComparison.OrdinalIgnoreCase)) store = arg.Substring(7);
            }
            if (string.IsNullOrEmpty(store))
            {
                store = MapiStore.Profiles.GetStorePath(MapiStore.Profiles.DefaultProfile);
            }
            if (!string.IsNullOrEmpty(addInPath) && !Path.IsPathRooted(addInPath))
            {
                addInPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, addInPath);
            }
            Application.EnableVisualStyles();
            Application.AddMessageFilter(new ClickFocus());
            // The add-in runs on the window thread, as in Outlook: item events it subscribes to reach it there.
            System.Threading.SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Host host = new Host(store);
            try
            {
                host.Start(addIn, addInPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show("The add-in " + addIn + " could not be loaded:\n" + ex, "Outlook");
                if (host.Explorer == null)
                {
                    host.Start(null, null);
                }
            }
            Application.Run(new ExplorerForm(host));
            return 0;
        }

        /// <summary>
        /// A mouse press gives the focus to the control pressed, as on Windows. Mono moves the focus on a click
        /// only within a window that holds it, and leaves a window with none when its focused control goes (a
        /// folder's view replaced) or another window of the program closes; without a window manager (Xvfb)
        /// nothing gives it back, so keys typed after the click went nowhere. A press on a part Mono builds a
        /// control of, outside its Controls (a list view's items), is one on that control, as on Windows: the
        /// part keeps the focus it hands on to the control in its own Focused, and its Focus() did nothing after
        /// the first press (the home page's calendar took no Delete key once another page had the focus).
        /// The press also makes its form the X input focus, as a window manager's click-to-focus does (under one,
        /// this repeats it): where no window manager names the active window, Mono takes the X focus for it, and
        /// Xvfb's is the pointer root, so SendKeys had no window to send to (the pages' Enter, sent on as Down).
        /// </summary>
        private sealed class ClickFocus : IMessageFilter
        {
            [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(IntPtr name);
            [DllImport("libX11.so.6")] private static extern int XSetInputFocus(IntPtr display, IntPtr window, int revertTo, IntPtr time);
            [DllImport("libX11.so.6")] private static extern int XSync(IntPtr display, bool discard);

            private static readonly IntPtr s_display = XOpenDisplay(IntPtr.Zero);

            public bool PreFilterMessage(ref Message m)
            {
                // WM_LBUTTONDOWN, WM_RBUTTONDOWN
                if (m.Msg == 0x201 || m.Msg == 0x204)
                {
                    Control control = Control.FromHandle(m.HWnd);
                    while (control != null && (!control.CanSelect || control.Parent != null && !control.Parent.Controls.Contains(control)))
                    {
                        control = control.Parent;
                    }
                    Form form = control == null ? null : control.FindForm();
                    if (form != null)
                    {
                        // RevertToPointerRoot, CurrentTime; synced, so that the focus is set before Mono next asks.
                        XSetInputFocus(s_display, form.Handle, 1, IntPtr.Zero);
                        XSync(s_display, false);
                        if (!form.ContainsFocus)
                        {
                            control.Focus();
                        }
                    }
                }
                return false;
            }
        }
    }
}
