/*
 * Makes a visible Win32 child window under a given parent handle, fills it with a WPF root chosen
 * by an index, and hands out the new window's handle. The parameterless constructor needs a later
 * call to Initialize; until then GetHwnd returns IntPtr.Zero. Index 2 gives a NordeRixHomeLoader
 * that is handed the top-level ancestor of the parent. Index 4 gives GoalsWithNotes and index 5
 * gives MissionValuesControl. Any other index leaves the window with no content.
 */
using System;

// Other
using NordeRixSuiteWPF;
using NordeRixSuiteAddIn;

namespace NordeRixSuiteWPF
{
    /// <summary>
    /// Create hwnd's for given control
    /// </summary>
    public class HWndSourceGenerator : IHWndSourceGenerator
    {
        public HWndSourceGenerator()
        {
        }

        public HWndSourceGenerator(IntPtr parentWindow, int userControlIndex)
        {
            Initialize(parentWindow, userControlIndex);
        }

        public void Initialize(IntPtr parentWindow, int userControlIndex)
        {
            System.Windows.Interop.HwndSourceParameters param = new System.Windows.Interop.HwndSourceParameters("HWndSourceGenerator");
            param.ParentWindow = parentWindow;
            param.WindowStyle = (int)(Win32.WindowStyles.WS_VISIBLE | Win32.WindowStyles.WS_CHILD);
            param.ExtendedWindowStyle = 0;
            param.WindowClassStyle = 0;

            IntPtr topLevelWindow = IntPtr.Zero;
            // Follows GetParent until it returns zero; for a chain A to B to C,
            // topLevelWindow becomes C.
            IntPtr findParent = parentWindow;
            while (findParent != IntPtr.Zero)
            {
                topLevelWindow = findParent;
                findParent = Win32.GetParent(topLevelWindow);
            }

            hwndSource = new System.Windows.Interop.HwndSource(param);
            // Manual sizing means the window does not resize to fit its WPF content.
            hwndSource.SizeToContent = System.Windows.SizeToContent.Manual;

            switch (userControlIndex)
            {
                case 2:
                    hwndSource.RootVisual = new NordeRixHomeLoader(topLevelWindow);
                    break;
                case 4:
                    hwndSource.RootVisual = new NordeRixSuiteWPF.WeeklyPlanning.GoalsWithNotes();
                    break;
                case 5:
                    hwndSource.RootVisual = new NordeRixSuiteWPF.WeeklyPlanning.MissionValuesControl();
                    break;
            }

            this.hwnd = hwndSource.Handle;
        }
        
        public IntPtr GetHwnd()
        {
            return this.hwnd;
        }

        System.Windows.Interop.HwndSource hwndSource;

        private IntPtr hwnd = IntPtr.Zero;        
    }
}
