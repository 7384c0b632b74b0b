/*
 * The Windows calls of the add-in: the window functions WindowHelper uses to find Outlook's main
 * window, and PrintPress, the native routine that prints the planner forms for a date.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace NordeRixSuiteAddIn
{
    public sealed class Win32
    {
        public const uint GW_HWNDNEXT = 2;
        public const uint GW_CHILD = 5;

        [Flags]
        public enum WindowStyles : uint
        {
            WS_VISIBLE = 0x10000000,
            WS_CHILD = 0x40000000,
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);

        /// <summary>
        /// Prints the named planner form for the date over the Outlook window; the three flags tell
        /// which products may run.
        /// </summary>
        [DllImport("PrintPress.dll", CharSet = CharSet.Ansi)]
        public static extern int PrintPress(string formName, DateTime date, IntPtr hwnd, IntPtr pDispatch,
            [MarshalAs(UnmanagedType.Bool)] bool plusPlusLicensed,
            [MarshalAs(UnmanagedType.Bool)] bool projectsPlusLicensed,
            [MarshalAs(UnmanagedType.Bool)] bool tasksPlusLicensed);
    }
}
