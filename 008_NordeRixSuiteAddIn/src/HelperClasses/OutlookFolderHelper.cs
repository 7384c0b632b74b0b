/*
 * Wraps one Outlook folder, found as a default folder, by entry ID, or by name under the QuadeLin
 * folder, and works on its planner tasks. Reads go straight to the folder's MAPI contents table
 * through parameterized queries. Writes, display, print, assign and delete reopen single items
 * through the Outlook namespace by entry ID and release each COM object afterwards. Change, add
 * and remove notifications on fItems are raised again as this class's events, and the item is
 * released once the handlers return. Close releases the folder, and a suspend count and a
 * five-second timer govern when events resume.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using Garviria.Data;
using Garviria.Mapi;
using System.Windows.Forms;
using NordeRixSuiteAddIn.HelperClasses;
namespace NordeRixSuiteAddIn.HelperClasses
{
  public partial class OutlookFolderHelper
  {
    public event ItemChangeEventHandler ItemChange;
    public event ItemRemoveEventHandler ItemRemove;
    public event ItemAddEventHandler ItemAdd;

    /// <summary>
    /// Owned by this instance from the constructor until Close releases it; every item lookup by
    /// entry ID uses its StoreID.
    /// </summary>
    private MAPIFolder fFolder;
    /// <summary>
    /// The filtered Items collection that item events, CreateItem and GetAllItemEntryIds work on;
    /// Initialize leaves it null.
    /// </summary>
    private Items fItems;
    /// <summary>
    /// Nesting count for event suspension; ResumeEvents lowers it, and the resume timer can start
    /// only when it reaches zero.
    /// </summary>
    private int fSuspendLock = 0;
    private bool fAddedHandlers = false;
    /// <summary>
    /// Windows Forms timer that ticks on the UI thread and delays the resumption of events by five
    /// seconds after the last ResumeEvents.
    /// </summary>
    private Timer fResumeTimer;

    public string DefaultMessageClass
    {
      get { return fFolder.DefaultMessageClass; }
    }

    public OutlookFolderHelper(OlDefaultFolders defaultFolderType)
    {
      Initialize();

      fFolder = Connect.OutlookNamespace.GetDefaultFolder(defaultFolderType);
      // The null check makes a missing default folder fail here with its type named, instead of
      // failing later on first use.
      if (fFolder == null) throw new Exception(string.Format("The folder of type '{0}' was not found.", defaultFolderType.ToString()));
    }

    public OutlookFolderHelper(string entryID, string FCFolderName)
    {
      Initialize();

      try
      {
        // A null entryID throws here and is caught like a failed lookup, so null, empty and
        // unknown IDs all fall through to the search by name.
        if (entryID.Length > 0)
          fFolder = Connect.OutlookNamespace.GetFolderFromID(entryID, null);
      }
      catch
      {
        fFolder = null;
      }

      if (fFolder == null)
      {
        // Couldn't find folder using EntryID.  Try to get folder by name. 
        //
        MAPIFolder folderToMatch = null;
        Folders foldersToMatch = null;

        try
        {
          // Looks for FCFolderName among the direct subfolders of the QuadeLin folder; any failure,
          // including a name that does not exist, becomes an exception telling the user to reset
          // views.
          folderToMatch = Connect.GetFolderThatMustBeReleased(Connect.Folder.FranklinCovey);
          foldersToMatch = folderToMatch.Folders;
          fFolder = foldersToMatch[FCFolderName];
        }
        catch (Exception ex)
        {
          throw new Exception(string.Format("The folder '{0}' was not found. Press [Reset Views] in the NordeRix Options screen and try again.\r\n\r\nDetails: {1}", FCFolderName, ex.Message), ex);
        }
        finally
        {
          // Only the parent folder and its Folders collection are released here; the matched
          // subfolder stays in fFolder for the life of this instance.
          Connect.CleanlyReleaseComObject(folderToMatch);
          Connect.CleanlyReleaseComObject(foldersToMatch);
        }
      }
    }

    /// <summary>
    /// Both constructors call this first, so the timer exists and the COM fields start null before
    /// any folder lookup.
    /// </summary>
    private void Initialize()
    {
      fFolder = null;
      fItems = null;

      // initialize timer
      fResumeTimer = new Timer();
      fResumeTimer.Interval = 5000;
      fResumeTimer.Tick += new EventHandler(ResumeTimer_Tick);
      // The timer stays off until ResumeEvents brings the suspend count back to zero.
      fResumeTimer.Enabled = false;
    }

    public void Close()
    {
      // Errors from CleanupItems are swallowed so that the folder release below always runs.
      try
      {
        CleanupItems();
      }
      catch
      { }

      Connect.CleanlyReleaseComObject(fFolder);
    }


    public void CancelQuery()
    {
      CleanupItems();
    }

    public RowCollection GetItems(SqlQueryWithParameters sqlQueryWithParameters)
    {
      // Opens the folder through the MAPI message store by the byte form of its entry ID,
      // bypassing the Outlook object model; the folder and its contents table are both disposed as
      // soon as Query returns the rows.
      using (MapiFolder mapiFolder = (MapiFolder)Connect.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(this.fFolder.EntryID), AccessFlags.BestAccess))
      {
        using (MapiTable mapiTable = mapiFolder.GetContentsTable())
        {
          return mapiTable.Query(sqlQueryWithParameters.Query, sqlQueryWithParameters.Parameters);
        }
      }
    }

    public RowCollection GetItems(SqlQueryWithParameters sqlQueryWithParameters, string outlookQuery)
    {
      // The Outlook query is applied before the MAPI rows are read; the returned rows come from
      // the MAPI query alone.
      this.ApplyQueryToOutlook(outlookQuery);
      return this.GetItems(sqlQueryWithParameters);
    }

    public void ResumeEvents()
    {
      // Example: with a count of 2, the first call leaves 1 and does nothing; the second reaches 0
      // and, if fItems is set, starts the five-second timer.
      fSuspendLock--;

      if (fSuspendLock == 0 && fItems != null)
      {
        fResumeTimer.Enabled = true;
      }
    }

    public object CreateItem(string itemClass)
    {
      // Adds through fItems, which must be non-null; Initialize does not guarantee that. The
      // caller owns the returned COM item.
      return fItems.Add(itemClass);
    }

    /// <summary>
    /// Creates and saves a planner task with its reminder off and the planner's custom fields set,
    /// and returns its new EntryID through entryID. If anything fails before Save, entryID stays
    /// empty and the exception propagates after the task is released.
    /// </summary>
    public void CreateOutlinerTask(string subject, OlImportance importance, DateTime startDate, DateTime dueDate, string fullpath, string projectID, string sequence, OutlookHelper.OutlinerType type, string priorityAndRank, TaskHelper.FlagType flag, out string entryID)
    {
      TaskItem taskItem = null;
      entryID = "";
      try
      {
        taskItem = (TaskItem)fItems.Add(Microsoft.Office.Interop.Outlook.OlItemType.olTaskItem);
        taskItem.Subject = subject;
        taskItem.Importance = importance;
        taskItem.StartDate = startDate;
        taskItem.DueDate = dueDate;
        taskItem.MessageClass = "IPM.Task";
        taskItem.ReminderSet = false;
        taskItem.ReminderTime = DateTime.Now;
        OutlookHelper.SetTextUserProperty(taskItem, MapiFields.Field_QuadeLin_FULLPATH, fullpath);
        OutlookHelper.SetTextUserProperty(taskItem, MapiFields.Field_QuadeLin_PROJECTID, projectID);
        OutlookHelper.SetTextUserProperty(taskItem, MapiFields.Field_QuadeLin_SEQUENCE, sequence);
        // The type and flag enums are stored as integer user properties.
        OutlookHelper.SetIntUserProperty(taskItem, MapiFields.Field_QuadeLin_TYPE, (int)type);
        OutlookHelper.SetIntUserProperty(taskItem, MapiFields.Field_QuadeLin_FLAG, (int)flag);
        OutlookHelper.SetTextUserProperty(taskItem, MapiFields.Field_QuadeLin_A1, priorityAndRank);
        taskItem.Save();
        // The EntryID exists only after the first Save, so the extra write below must come after
        // it.
        entryID = taskItem.EntryID;
        // Paths longer than 255 characters are written a second time through UpdateMAPIProperty,
        // which reopens the saved task by EntryID, sets the path and saves again; failures there
        // are reported, not thrown.
        if (fullpath.Length > 255)
        {
          this.UpdateMAPIProperty(entryID, MapiFields.Field_QuadeLin_FULLPATH, fullpath);
        }
      }
      
      finally
      {
        if (taskItem != null) Connect.CleanlyReleaseComObject(taskItem);
      }
    }

    public Object GetItemByID(string entryID)
    {
      return this.GetItem(entryID);
    }
    public string StoreID   
    {
      get { return fFolder.StoreID; }
    }

    public List<string> GetAllItemEntryIds()
    {
      List<string> ids = new List<string>();
      // use fItems rather than fFolder because we want the collection to be filtered down to just what was returned by the query - not the entire folder contents
      foreach (Object item in fItems)
      {
        // Entry IDs are collected in enumeration order; an empty fItems gives an empty list.
        try
        {
          ids.Add(OutlookHelper.GetOutlookObjectEntryID(item));
        }
        finally
        {
          Connect.CleanlyReleaseComObject(item);
        }
      }
      return ids;
    }

    public object GetItemByProperty(FieldId fieldId, string propertyValue)
    {
      // The call to Find works for items and folders separately, but not together. 
      // Outlook obtains an item by examining the Items collection of the specified folder in the given store.
      // Outlook obtains a folder by examining the Folders collection in the MAPI folder hierarchy table.
      string escapedValue = propertyValue == null ? null : propertyValue.Replace("\"", "\"\"");
      // Searches the whole folder through fFolder.Items, not the filtered fItems. Quotes are
      // doubled so the value stays inside the filter: a"b becomes [prop] = "a""b", and a null
      // value gives an empty pair of quotes. Find returns the first match or null, and the caller
      // owns the result.
      return this.fFolder.Items.Find(string.Format("[{0}] = \"{1}\"", OutlookHelper.GetOutlookObjectModelPropertyName(fieldId), escapedValue));
    }

    public object GetPropertyByName(string entryID, Garviria.Data.FieldId fieldId, object vtDefault)
    {
      // vtDefault is returned when no row matches entryID or when the matched row holds null for
      // the field; only the first row is read.
      object vt = vtDefault;
      using (MapiFolder mapiFolder = (MapiFolder)Connect.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(this.fFolder.EntryID), AccessFlags.BestAccess))
      {
        using (MapiTable mapiTable = mapiFolder.GetContentsTable())
        {
          SqlQueryWithParameters query = QueryHelper.GetPropertiesWhereEntryId(entryID, new FieldId[] { fieldId });
          RowCollection rows = mapiTable.Query(query.Query, query.Parameters);
          if (rows.Count > 0 && rows[0][fieldId] != null)
            vt = rows[0][fieldId];
        }
      }
      return vt;
    }

    public void DeleteItem(string entryID)
    {
      // A null or empty entryID is ignored; lookup or delete failures propagate after the item is
      // released.
      if (entryID != null && entryID.Length > 0)
      {
        Object item = null;
        try
        {
          // Confirmed must use Namespace.GetItemFromID, not folder.GetItemFromID
          item = Connect.OutlookNamespace.GetItemFromID(entryID, this.fFolder.StoreID);
          OutlookHelper.DeleteOutlookObject(item);
        }
        finally
        {
          Connect.CleanlyReleaseComObject(item);
        }
      }
    }

    public void UpdateMAPIProperty(string entryID, FieldId fieldId, object newValue)
    {
      // Opens the task by entryID, sets the single field chosen by fieldId, and saves once. Every
      // failure, including an unknown field, a wrong value type or a missing item, is reported
      // through ErrorReporting and not rethrown.
      TaskItem item = null;
      try
      {
        // The cast requires a task item. Values must be boxed as the exact type each branch casts
        // to: flag and type expect a double that is cut to an int, so 2.0 becomes 2, while a boxed
        // int throws. A fraction of 0.456 becomes PercentComplete 45.
        item = (TaskItem)GetItemByID(entryID);

        // NordeRix-specific
        if (fieldId == Garviria.Mapi.MapiFields.Field_QuadeLin_A1)
          OutlookHelper.SetTextUserProperty(item, Garviria.Mapi.MapiFields.Field_QuadeLin_A1, (string)newValue);

        // Task
        else if (fieldId == Garviria.Mapi.MapiFields.Field_Task_ActualWork)
          item.ActualWork = (int)newValue;

        else if (fieldId == Garviria.Mapi.MapiFields.Field_Categories)
          item.Categories = (string)newValue;

        else if (fieldId == Garviria.Mapi.MapiFields.Field_Task_Completed)
          item.Complete = (bool)newValue;

        else if (fieldId == Garviria.Mapi.MapiFields.Field_Task_DateTimeCompleted)
          item.DateCompleted = (DateTime)newValue;

        else if (fieldId == Garviria.Mapi.MapiFields.Field_PR_DISPLAY_TO)
          OutlookHelper.SetTextUserProperty(item, Garviria.Mapi.MapiFields.Field_PR_DISPLAY_TO, (string)newValue);

        else if (fieldId == Garviria.Mapi.MapiFields.Field_Task_DateDue)
          item.DueDate = (DateTime)newValue;

        else if (fieldId == Garviria.Mapi.MapiFields.Field_QuadeLin_FLAG)
          OutlookHelper.SetIntUserProperty(item, Garviria.Mapi.MapiFields.Field_QuadeLin_FLAG, (int)(double)newValue);

        else if (fieldId == Garviria.Mapi.MapiFields.Field_Task_FractionComplete)
          item.PercentComplete = (int)(100d * (double)newValue);

        else if (fieldId == Garviria.Mapi.MapiFields.Field_QuadeLin_FULLPATH)
        {
          OutlookHelper.SetTextUserProperty(item, Garviria.Mapi.MapiFields.Field_QuadeLin_FULLPATH, (string)newValue);
        }

        else if (fieldId == Garviria.Mapi.MapiFields.Field_PR_IMPORTANCE)
          item.Importance = (OlImportance)newValue;

        else if (fieldId == Garviria.Mapi.MapiFields.Field_PR_MESSAGE_CLASS)
          item.MessageClass = (string)newValue;

        else if (fieldId == Garviria.Mapi.MapiFields.Field_PR_SENDER_NAME)
          item.Owner = (string)newValue;

        else if (fieldId == Garviria.Mapi.MapiFields.Field_QuadeLin_PROJECTID)
          OutlookHelper.SetTextUserProperty(item, Garviria.Mapi.MapiFields.Field_QuadeLin_PROJECTID, (string)newValue);

        else if (fieldId == Garviria.Mapi.MapiFields.Field_QuadeLin_SEQUENCE)
          OutlookHelper.SetTextUserProperty(item, Garviria.Mapi.MapiFields.Field_QuadeLin_SEQUENCE, (string)newValue);

        else if (fieldId == Garviria.Mapi.MapiFields.Field_Task_DateStart)
          item.StartDate = (DateTime)newValue;

        else if (fieldId == Garviria.Mapi.MapiFields.Field_Task_Status)
          item.Status = (OlTaskStatus)newValue;

        else if (fieldId == Garviria.Mapi.MapiFields.Field_PR_SUBJECT)
          item.Subject = (string)newValue;

        else if (fieldId == Garviria.Mapi.MapiFields.Field_Task_TotalWork)
          item.TotalWork = (int)newValue;

        else if (fieldId == Garviria.Mapi.MapiFields.Field_QuadeLin_TYPE)
          OutlookHelper.SetIntUserProperty(item, MapiFields.Field_QuadeLin_TYPE, (int)(double)newValue);

        else
          throw new Exception("Property Name not recognized in UpdateMAPIProperty");

        item.Save();
      }
      catch (Exception ex)
      {
        // The report includes the field name and the value, or "null" when no value was given.
        ErrorReporting.ReportErrorToGarviria(ex, String.Format(NordeRixSuiteAddIn.Properties.Resources.ErrorMessageUpdateMAPIProperty, fieldId.Name, newValue == null ? "null" : newValue.ToString()));
      }
      finally
      {
        // Runs even when the lookup failed, in which case item is still null.
        Connect.CleanlyReleaseComObject(item);
        item = null;
      }
    }

    public void UpdateMAPIProperties(string entryID, FieldId fieldId1, object newValue1, FieldId fieldId2, object newValue2)
    {
      // Each call reopens and saves the item separately; because failures are reported instead of
      // thrown, a failed first update does not stop the second.
      this.UpdateMAPIProperty(entryID, fieldId1, newValue1);
      this.UpdateMAPIProperty(entryID, fieldId2, newValue2);
    }

    // Open the NordeRix assignment in a separate window.
    // Release the COM object to avoid a memory leak when closing the task.
    public void DisplayItem(string entryID)
    {
      TaskItem item = null;
      try
      {
        item = (TaskItem)GetItem(entryID);
        // Display(false) opens the item without blocking; errors, including a non-task item
        // failing the cast, go to a message box instead of being thrown.
        item.Display(false);
      }
      catch (Exception e)
      {
        String message = NordeRixSuiteAddIn.Properties.Resources.ErrorMessageDisplayItem + " " + e.Message;
        MessageBox.Show(message);
      }
      finally
      {
        Connect.CleanlyReleaseComObject(item);
      }
    }

    public void PrintItem(string entryID)
    {
      TaskItem item = null;
      try
      {
        item = (TaskItem)GetItem(entryID);
        // Failures are shown to the user and not rethrown, as in DisplayItem.
        item.PrintOut();
      }
      catch (Exception e)
      {
        String message = NordeRixSuiteAddIn.Properties.Resources.ErrorMessagePrintItem + " " + e.Message;
        MessageBox.Show(message);
      }
      finally
      {
        Connect.CleanlyReleaseComObject(item);
      }
    }

    // Assign this task to someone else
    //  1) item retrieved from GetItem must be of type olTaskItem 
    //  2) Call item.Assign
    //  3) item.Send has been left out
    // Release the COM object to avoid a memory leak when closing the task.
    public void AssignTask(string entryID)
    {
      TaskItem item = null;
      TaskItem assignment = null;
      try
      {
        item = (TaskItem)GetItem(entryID);
        // Assign returns a separate assignment item, which is displayed without blocking and
        // released together with the original in the finally block.
        assignment = item.Assign();
        assignment.Display(false);
      }
      catch (Exception e)
      {
        String message = NordeRixSuiteAddIn.Properties.Resources.ErrorMessageAssignTask + " " + e.Message;
        MessageBox.Show(message);
      }
      finally
      {
        Connect.CleanlyReleaseComObject(item);
        Connect.CleanlyReleaseComObject(assignment);
      }
    }

    // Pull the Object out of the Outlook folder and return it to the caller
    private Object GetItem(string entryID)
    {
      // 9JA00AQ0SD - NO release of COM item.  
      try
      {
        // Confirmed must use Namespace.GetItemFromID, not folder.GetItemFromID
        return Connect.OutlookNamespace.GetItemFromID(entryID, fFolder.StoreID);
      }
      catch (Exception e)
      {
        // Any lookup failure, such as an unknown or malformed ID, is rethrown as
        // IndexOutOfRangeException with the ID in the message and the original error as the inner
        // exception. A successful lookup returns an object that the caller must release.
        throw new IndexOutOfRangeException(String.Format("Failed to find item '{0}'.", entryID), e);
      }
    }

    private void CleanupTimers()
    {
      // Stops the resume timer so that no pending tick resumes events.
      fResumeTimer.Stop();
    }

    private void fItems_ItemChange(object item)
    {
      // The args are disposed when the handlers return, which releases the Outlook item, so
      // subscribers must not keep ChangedOrAddedObject beyond the handler call.
      using (ItemChangeOrAddEventArgs e = new ItemChangeOrAddEventArgs(item))
      {
        this.OnItemChange(e);
      }
    }

    public virtual void OnItemChange(ItemChangeOrAddEventArgs e)
    {
      if (ItemChange != null)
      {
        ItemChange(this, e);
      }
    }

    private void fItems_ItemRemove()
    {
      // The remove notification carries no item, so ItemRemove passes only the sender.
      this.OnItemRemove();
    }

    public virtual void OnItemRemove()
    {
      if (ItemRemove != null)
      {
        ItemRemove(this);
      }
    }

    private void fItems_ItemAdd(object item)
    {
      // As with changes, the added item is released when the using block ends.
      using(ItemChangeOrAddEventArgs e = new ItemChangeOrAddEventArgs(item))
      {
        this.OnItemAdd(e);
      }
    }

    public virtual void OnItemAdd(ItemChangeOrAddEventArgs e)
    {
      if(this.ItemAdd != null)
      {
        this.ItemAdd(this, e);
      }
    }
  }
}
