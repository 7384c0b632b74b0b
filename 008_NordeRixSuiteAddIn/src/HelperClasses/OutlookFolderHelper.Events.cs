/*
 * The event half of OutlookFolderHelper: ApplyQueryToOutlook keeps the folder's items, restricted
 * to the Outlook filter when one is given, and hooks their add, change and remove events.
 * SuspendEvents unhooks them for as long as a caller changes items itself; after the last
 * ResumeEvents the resume timer hooks them again once its interval has passed, so the events of
 * the caller's own changes are not raised back to it.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace NordeRixSuiteAddIn.HelperClasses
{
  public partial class OutlookFolderHelper
  {
    /// <summary>
    /// Follows the folder's items that match the Outlook filter (all items for an empty one).
    /// </summary>
    private void ApplyQueryToOutlook(string outlookQuery)
    {
      CleanupItems();

      Items items = fFolder.Items;
      if (outlookQuery != null && outlookQuery.Length > 0)
      {
        fItems = items.Restrict(outlookQuery);
        Connect.CleanlyReleaseComObject(items);
      }
      else
      {
        fItems = items;
      }

      if (fSuspendLock == 0)
      {
        AddHandlers();
      }
    }

    /// <summary>
    /// Stops raising item events until the matching ResumeEvents.
    /// </summary>
    public void SuspendEvents()
    {
      fSuspendLock++;
      fResumeTimer.Enabled = false;
      RemoveHandlers();
    }

    private void ResumeTimer_Tick(object sender, EventArgs e)
    {
      fResumeTimer.Enabled = false;
      if (fSuspendLock == 0 && fItems != null)
      {
        AddHandlers();
      }
    }

    private void AddHandlers()
    {
      if (!fAddedHandlers)
      {
        fItems.ItemAdd += new ItemsEvents_ItemAddEventHandler(fItems_ItemAdd);
        fItems.ItemChange += new ItemsEvents_ItemChangeEventHandler(fItems_ItemChange);
        fItems.ItemRemove += new ItemsEvents_ItemRemoveEventHandler(fItems_ItemRemove);
        fAddedHandlers = true;
      }
    }

    private void RemoveHandlers()
    {
      if (fAddedHandlers && fItems != null)
      {
        fItems.ItemAdd -= new ItemsEvents_ItemAddEventHandler(fItems_ItemAdd);
        fItems.ItemChange -= new ItemsEvents_ItemChangeEventHandler(fItems_ItemChange);
        fItems.ItemRemove -= new ItemsEvents_ItemRemoveEventHandler(fItems_ItemRemove);
      }
      fAddedHandlers = false;
    }

    /// <summary>
    /// Stops following the items and releases them.
    /// </summary>
    private void CleanupItems()
    {
      CleanupTimers();
      RemoveHandlers();
      Connect.CleanlyReleaseComObject(fItems);
      fItems = null;
    }
  }
}
