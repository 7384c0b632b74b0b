/*
 * Keeps the entry ID and store ID that identify an Outlook folder, either read from a live
 * MAPIFolder or passed in directly; the folder object itself is not kept.
 */
using Microsoft.Office.Interop.Outlook;

namespace NordeRixSuiteAddIn
{
  internal sealed class MAPIFolderInfo
  {
    private string m_entryId;
    private string m_storeId;

    public MAPIFolderInfo(MAPIFolder folder)
    {
      this.m_entryId = folder.EntryID;
      this.m_storeId = folder.StoreID;
    }

    public MAPIFolderInfo(string entryId, string storeId)
    {
      this.m_entryId = entryId;
      this.m_storeId = storeId;
    }

    public string EntryId
    {
      get { return this.m_entryId; }
    }

    public string StoreId
    {
      get { return this.m_storeId; }
    }
  }
}
