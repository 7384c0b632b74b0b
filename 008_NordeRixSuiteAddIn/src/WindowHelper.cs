/*
 * Finds Outlook's main window by walking the desktop's top-level child windows in order. It
 * returns the first window that has no parent and a non-empty title containing the localized
 * Outlook title resource, and IntPtr.Zero when no window matches.
 */
using System;
using System.Text;

namespace NordeRixSuiteAddIn
{
  internal class WindowHelper
  {
    public static IntPtr GetOutlookWindow()
    {
      IntPtr desktopHWND = NordeRixSuiteAddIn.Win32.GetDesktopWindow();
      IntPtr childHWND = NordeRixSuiteAddIn.Win32.GetWindow(desktopHWND, Win32.GW_CHILD);
      IntPtr parentHWND = IntPtr.Zero;
      StringBuilder windowName;
      int iter = 0;

      for (; childHWND != IntPtr.Zero; childHWND = Win32.GetWindow(childHWND, Win32.GW_HWNDNEXT))
      {
        iter++;

        int length = Win32.GetWindowTextLength(childHWND);
        // One extra character leaves room for the terminating null that GetWindowText writes, so
        // the whole title fits.
        windowName = new StringBuilder(length + 1);
        Win32.GetWindowText(childHWND, windowName, windowName.Capacity);
        parentHWND = Win32.GetParent(childHWND);


        //check for text length greater than zero
        if ((windowName.Length > 0) && parentHWND == IntPtr.Zero)
        {
          //and then check for the localized Outlook main window title to confirm it is main window
          if (windowName.ToString().Contains(NordeRixSuiteAddIn.Properties.Resources.LocalizedOutlookWindowTitle))
          {
            return childHWND;
          }
        }
      }

      return IntPtr.Zero;
    }
  }
}
