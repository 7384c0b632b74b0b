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
      IntPtr currentHWND = NordeRixSuiteAddIn.Win32.GetDesktopWindow();
      IntPtr firstHWND = NordeRixSuiteAddIn.Win32.GetWindow(currentHWND, Win32.GW_CHILD);
      IntPtr nextHWND = IntPtr.Zero;
      StringBuilder windowName;
      int iter = 0;

      for (; firstHWND != IntPtr.Zero; firstHWND = Win32.GetWindow(firstHWND, Win32.GW_HWNDNEXT))
      {
        iter++;

        int length = Win32.GetWindowTextLength(firstHWND);
        // One extra character leaves room for the terminating null that GetWindowText writes, so
        // the whole title fits.
        windowName = new StringBuilder(length + 1);
        Win32.GetWindowText(firstHWND, windowName, windowName.Capacity);
        nextHWND = Win32.GetParent(firstHWND);


        //check for text length greater than zero
        if ((windowName.Length > 0) && nextHWND == IntPtr.Zero)
        {
          //and then check for the localized Outlook main window title to confirm it is main window
          if (windowName.ToString().Contains(NordeRixSuiteAddIn.Properties.Resources.LocalizedOutlookWindowTitle))
          {
            return firstHWND;
          }
        }
      }

      return IntPtr.Zero;
    }
  }
}
