/*
 * Carries the Outlook item from an item change or add notification. Dispose releases that COM
 * object and clears the field, so ChangedOrAddedObject returns null afterwards and a second
 * Dispose does nothing.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace NordeRixSuiteAddIn.HelperClasses
{
  public class ItemChangeOrAddEventArgs : EventArgs, IDisposable
  {
    private Object fObject;

    public ItemChangeOrAddEventArgs(Object changedObject)
    {
      this.fObject = changedObject;
    }

    public Object ChangedOrAddedObject
    {
      get
      {
        return this.fObject;
      }
    }

    #region IDisposable Members

    public void Dispose()
    {
      if (this.fObject != null)
      {
        Connect.CleanlyReleaseComObject(this.fObject);
        this.fObject = null;
      }
    }

    #endregion
  }
}
