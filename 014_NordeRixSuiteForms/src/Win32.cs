/*
 * Declares User32 constants, a RECT layout and P/Invoke signatures for walking window hierarchies,
 * reading class names and captions, and sending, posting or intercepting window messages. Callers
 * hold windows as IntPtr handles and pass the constant groups as command or message arguments: GW_
 * values to GetWindow, GA_ values to GetAncestor, and WM_, VK_ and MK_ values to SendMessage or
 * PostMessage. Subclassing runs through SetWindowLongPtr with GWLP_WNDPROC, which returns the
 * previous procedure; a replacement Callback forwards unhandled messages to it with
 * CallWindowProc.
 */
namespace NordeRixSuiteForms
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Text;

    public class Win32
    {
        public const uint GW_HWNDFIRST = 0;										//The retrieved handle identifies the window of the same type that is highest in the Z order.
        public const uint GW_HWNDLAST = 1;										//The retrieved handle identifies the window of the same type that is lowest in the Z order.
        public const uint GW_HWNDNEXT = 2;										//The retrieved handle identifies the window below the specified window in the Z order.
        public const uint GW_HWNDPREV = 3;										//The retrieved handle identifies the window above the specified window in the Z order.
        public const uint GW_OWNER = 4;											//The retrieved handle identifies the specified window's owner window, if any.
        public const uint GW_CHILD = 5;											//The retrieved handle identifies the child window at the top of the Z order, if the specified window is a parent window; otherwise, the retrieved handle is NULL.
        public const uint GW_ENABLEDPOPUP = 6;									//The retrieved handle identifies the enabled popup window owned by the specified window (the search uses the first such window found using GW_HWNDNEXT); otherwise, if there are no enabled popup windows, the retrieved handle is that of the specified window.

        /// <summary>
        /// Sound selectors for MessageBeep; each icon value picks the sound of the matching message
        /// box icon, and MB_DEFAULT has all 32 bits set.
        /// </summary>
        public const uint MB_DEFAULT = 0xffffffff;
        public const uint MB_ICONHAND = 0x00000010;
        public const uint MB_ICONQUESTION = 0x00000020;
        public const uint MB_ICONEXCLAMATION = 0x00000030;
        public const uint MB_ICONASTERISK = 0x00000040;

        public const uint GA_PARENT = 1;										// Retrieves the parent window. This does not include the owner, as it does with the GetParent function.
        public const uint GA_ROOT = 2;											// Retrieves the root window by walking the chain of parent windows.
        public const uint GA_ROOTOWNER = 3;										// Retrieves the owned root window by walking the chain of parent and owner windows returned by GetParent.

        /// <summary>
        /// A window returns this flag from WM_GETDLGCODE so the dialog manager hands arrow keys to
        /// it instead of using them to move focus.
        /// </summary>
        public const int DLGC_WANTARROWS = 0x0001;

        public const uint WM_CREATE = 0x0001;
        public const uint WM_DESTROY = 0x0002;
        public const uint WM_SETTEXT = 0x000C;
        public const uint WM_NOTIFY = 0x004E;
        public const uint WM_CONTEXTMENU = 0x007b;
        public const uint WM_GETDLGCODE = 0x0087;
        public const uint EM_SETSEL = 0x00B1;
        public const int WM_KEYDOWN = 0x0100;
        public const uint WM_KEYUP = 0x0101;
        public const uint WM_CHAR = 0x0102;
        public const uint WM_SYSKEYDOWN = 0x0104;
        public const uint WM_SYSKEYUP = 0x0105;
        public const uint WM_COMMAND = 0x0111;
        public const uint CB_SETCURSEL = 0x014E;
        public const uint WM_LBUTTONUP = 0x0202;
        public const uint WM_RBUTTONDOWN = 0x0204;
        public const uint WM_RBUTTONUP = 0x0205;
        public const uint WM_PARENTNOTIFY = 0x0210;
        public const uint WM_USER = 0x0400;

        public const int VK_RETURN = 0x0D;
        public const int VK_ESCAPE = 0x1B;
        public const int VK_LEFT = 0x25;
        public const int VK_UP = 0x26;
        public const int VK_RIGHT = 0x27;
        public const int VK_DOWN = 0x28;
        public const int VK_INSERT = 0x2D;
        public const int VK_DELETE = 0x2E;
        public const int VK_D = 0x44;
        public const int VK_I = 0x49;
        public const int VK_N = 0x4E;
        public const int VK_T = 0x54;
        public const int VK_CONTROL = 0x11;

        public const uint MK_LBUTTON = 0x0001;
        public const uint MK_RBUTTON = 0x0002;

        public const uint IDOK = 1;
        public const uint IDCANCEL = 2;
        public const uint IDYES = 6;

        /// <summary>
        /// Index that makes GetWindowLongPtr and SetWindowLongPtr read or replace a window's
        /// procedure.
        /// </summary>
        public const int GWLP_WNDPROC = -4;
        public const int GWL_WNDPROC = GWLP_WNDPROC;

        #region Structures

        /// <summary>
        /// Fields keep the native order left, top, right, bottom so the struct marshals directly
        /// into GetWindowRect; Width and Height subtract edges, so left 10 and right 110 give 100.
        /// </summary>
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;

            public int Width() { return this.right-this.left; }
            public int Height() { return this.bottom-this.top; }
        }
        #endregion

        #region Imports

        [DllImport("User32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref RECT rect);

        [DllImport("User32.Dll")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("User32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("User32.Dll")]
        public static extern void GetClassName(IntPtr hWnd, StringBuilder s, int nMaxCount);

        [DllImport("User32.Dll")]
        public static extern UInt32 GetWindowText(IntPtr hWnd, StringBuilder s, Int32 nMaxCount);

        [DllImport("User32.Dll")]
        public static extern void SetWindowText(IntPtr hWnd, string s);

        [DllImport("User32.Dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("User32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("User32.dll")]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Sends synchronously and returns the target's result; the StringBuilder overload passes a
        /// writable buffer for messages whose lParam points to text, while PostMessage only queues
        /// the message.
        /// </summary>
        [DllImport("User32.Dll")]
        public static extern UInt32 SendMessage(IntPtr hWnd, UInt32 msg, UInt32 wParam, UInt32 lParam);

        [DllImport("User32.Dll")]
        public static extern UInt32 SendMessage(IntPtr hWnd, UInt32 msg, UInt32 wParam, StringBuilder lParam);

        [DllImport("User32.Dll")]
        public static extern UInt32 PostMessage(IntPtr hWnd, UInt32 msg, UInt32 wParam, UInt32 lParam);

        [DllImport("User32.Dll")]
        public static extern bool MessageBeep(uint unBeep);

        [DllImport("User32.dll")]
        public static extern IntPtr GetAncestor(IntPtr hWnd, uint uCmd);

        /// <summary>
        /// The handle is the window found and parameter is the last argument given to
        /// EnumDesktopWindows or EnumChildWindows; returning false stops the walk.
        /// </summary>
        public delegate bool EnumWindowProc(IntPtr hWnd, IntPtr parameter);

        [DllImport("User32.dll")]
        public static extern bool EnumDesktopWindows(IntPtr desktop, EnumWindowProc callback, IntPtr i);

        [DllImport("User32.dll")]
        public static extern bool EnumChildWindows(IntPtr window, EnumWindowProc callback, IntPtr i);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr")]
        private static extern IntPtr GetWindowLongPtr64(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern IntPtr GetWindowLong32(IntPtr hWnd, int nIndex);

        /// <summary>
        /// A 32-bit process has no pointer-sized export, so GetWindowLong is called there.
        /// </summary>
        public static IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex)
        {
            return IntPtr.Size == 8 ? GetWindowLongPtr64(hWnd, nIndex) : GetWindowLong32(hWnd, nIndex);
        }

        /// <summary>
        /// Replacement window procedure; while it is installed the caller must hold a reference to
        /// the delegate so the garbage collector does not reclaim it.
        /// </summary>
        public delegate int Callback(IntPtr wHwnd, int wmsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// With GWLP_WNDPROC, installs the delegate as the window procedure and returns the
        /// previous one, which the new procedure needs for CallWindowProc. A 32-bit process has no
        /// pointer-sized export, so SetWindowLong is called there.
        /// </summary>
        public static Callback SetWindowLongPtr(IntPtr hwnd, int nIndex, Callback dwNewLong)
        {
            return IntPtr.Size == 8 ? SetWindowLongPtr64(hwnd, nIndex, dwNewLong) : SetWindowLong32(hwnd, nIndex, dwNewLong);
        }

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", CharSet=CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        private static extern Callback SetWindowLongPtr64(IntPtr hwnd, int nIndex, Callback dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong", CharSet=CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        private static extern Callback SetWindowLong32(IntPtr hwnd, int nIndex, Callback dwNewLong);

        [DllImport("user32.dll", CharSet=CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int CallWindowProc(Callback lpPrevWndFunc, IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern uint RegisterWindowMessage(string lpString);

        /// <summary>
        /// A handle stops drawing in that window until the call is repeated with IntPtr.Zero; only
        /// one window can be locked at a time.
        /// </summary>
        [DllImport("user32.Dll")]
        public static extern bool LockWindowUpdate(IntPtr hWnd);
        #endregion

        #region Safer Methods

        /// <summary>
        /// The 256-character buffer caps the result, so a longer name comes back cut to 255
        /// characters plus the terminator.
        /// </summary>
        public static string GetClassName(IntPtr handle)
        {
            StringBuilder c = new StringBuilder(256);
            GetClassName(handle, c, c.Capacity);
            return c.ToString();
        }

        public static string GetWindowText(IntPtr handle)
        {
            StringBuilder c=new StringBuilder(256);
            GetWindowText(handle, c, c.Capacity);
            return c.ToString();
        }

        /// <summary>
        /// Packs two 16-bit halves: low 10 and high 20 give 0x0014000A, and bits above 16 are
        /// dropped, so low 0x12345 keeps only 0x2345.
        /// </summary>
        public static uint MakeLParam(uint low, uint high)
        {
            return ((low & 0xffff) | ((high & 0xffff) << 16));
        }
        #endregion
    }
}
