/*
 * The COM face of HWndSourceGenerator: the folder home page creates it, hands it the parent window
 * and a control index, and asks for the handle of the child window made.
 */
using System;
using System.Runtime.InteropServices;

namespace NordeRixSuiteWPF
{
    [ComVisible(true)]
    public interface IHWndSourceGenerator
    {
        void Initialize(IntPtr parentWindow, int userControlIndex);
        IntPtr GetHwnd();
    }
}
