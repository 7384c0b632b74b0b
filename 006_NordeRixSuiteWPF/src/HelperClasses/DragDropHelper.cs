/*
 * Packs task entry IDs into a comma-separated drag payload and unpacks them again. The payload is
 * the tag, then Cut or Copy, then the store ID, then one entry ID per field, all stored under the
 * comma-separated-value format. Reading succeeds only when every header field matches, including
 * the caller's store ID, so a drop from another store is refused.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;


namespace NordeRixSuiteWPF.HelperClasses
{
    class DragDropHelper
    {
        /// <summary>
        /// String at start of task drag drop data object.
        /// </summary>
        public const string FCTASKDATAOBJECT = "FCTaskDataObject";

        ///<summary>
        /// Check to see if event was raised by ARE. 
        /// </summary>
        public static bool IsAxViewCtlDragDrop(DragEventArgs e)
        {
            // Passing false asks only for data stored in exactly this format, with no conversion
            // from other formats.
            if (e.Data.GetDataPresent("RenPrivateMessages", false))
            {
                return true;
            }
            return false;
        }
        
        public static bool GetFCTaskDataObject(System.Windows.IDataObject data, 
            ref string[] astrEntryIDs,
            string storeID)
        {
            // Serves callers that don't need to know whether the drag was a cut or a copy; the
            // flag is filled in and then discarded.
            bool blCopy = false;
            return GetFCTaskDataObject(data, ref astrEntryIDs, ref blCopy, storeID);
        }
        /// <summary>
        /// Get data for a task.
        /// </summary>
        public static bool GetFCTaskDataObject(System.Windows.IDataObject data,
            ref string[] astrEntryIDs,
            ref bool bCopy,
            string storeID)
        {
            if (data.GetDataPresent(DataFormats.CommaSeparatedValue))
            {
                try
                {
                    String strTaskData = (string)data.GetData(DataFormats.CommaSeparatedValue);
                    string[] strSubStrings = strTaskData.Split(new char[] { ',' });
                    // Fewer than four fields means no entry ID follows the three header fields.
                    if (strSubStrings.Length < 4)
                    {
                        return false;
                    }

                    if (strSubStrings[0] != FCTASKDATAOBJECT)
                    {
                        return false;
                    }

                    if (strSubStrings[1] != "Cut" && strSubStrings[1] != "Copy")
                    {
                        return false;
                    }

                    if (strSubStrings[2] != storeID)
                    {
                        return false;
                    }

                    // The ref parameters change only here, on success, so every false return
                    // leaves astrEntryIDs and bCopy as the caller passed them.
                    bCopy = (strSubStrings[1] == "Copy");
                    // calc numer of items
                    int nItems = strSubStrings.Length - 3;
                    // For "FCTaskDataObject,Copy,S1,A,B" there are five fields, so two IDs, A and
                    // B, are copied starting at index 3.
                    astrEntryIDs = new string[nItems];
                    Array.Copy(strSubStrings, 3, astrEntryIDs, 0, nItems);
                    return true;
                }
                catch
                {
                    // Any exception while reading, such as data that is not a string, is reported
                    // the same way as no task data.
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Get ready to drag task(s).
        /// </summary>
        public static DataObject CreateFCTaskDataObject(string[] aEntryID, string storeID, bool bCopy)
        {
            string strData = FCTASKDATAOBJECT + ",";
            if (bCopy)
            {
                strData += "Copy,";
            }
            else
            {
                strData += "Cut,";
            }
            strData += storeID + ",";

            // Commas go between IDs but not after the last one. An empty array leaves only the
            // comma after the store ID, which parses back as a single empty entry ID.
            for (int i = 0; i < aEntryID.Length; i++)
            {
                strData += aEntryID[i];
                if (i != aEntryID.Length - 1)
                {
                    strData += ",";
                }
            }
            DataObject data = new DataObject();
            data.SetData(DataFormats.CommaSeparatedValue, strData);
            return data;
        }
    }
}
