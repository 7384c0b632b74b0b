/*
 * OutlookHelper gathers static helpers that move task and mail data between the Outlook object
 * model, the Garviria MAPI wrappers, the registry and the Windows clipboard. Most MAPI helpers take
 * a hex entry-ID string and turn it into bytes with GetByteEntryID. They then open the message
 * through the shared Connect.MessageStore, read or write a Row of properties, and dispose the
 * message before returning. Object-model helpers instead resolve a FieldId to its named-property
 * name and work through UserProperties, releasing every COM object they fetch in a finally block.
 * Calendar settings come from the registry and fall back to fixed defaults on any failure. The
 * task-creation and clipboard helpers build new items or a comma-separated string that later paste
 * code can parse.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Reflection;

using NordeRixSuiteAddIn.Properties;

using Outlook = Microsoft.Office.Interop.Outlook;

using Microsoft.Win32;

using Garviria.Data;
using Garviria.Mapi;

#endregion

namespace NordeRixSuiteAddIn.HelperClasses
{
    /// <summary>
    /// This class encapsulates all the interactions with the outlook Interop DLL.
    /// </summary>
    public class OutlookHelper
    {
        /// <summary> Message Class for the Task Folder </summary>
        public const string TASK_CLASS = "IPM.Task";
        /// <summary> Message Class for the Project Folder </summary>
        public const string FCPROJECTSUMMARY_CLASS = "IPM.Task.FCSummary";
        /// <summary> Message Class for the Mission Values Folder </summary>
        public const string MISSIONVALUES_CLASS = "IPM.Task.Mission";
        /// <summary> Message Class for the Compass Folder </summary>
        public const string COMPASS_CLASS = "IPM.Task.Compass";
        /// <summary> Message Class for the Goals Folder </summary>
        public const string GOALS_CLASS = "IPM.Task.Goals";
        /// <summary> Message Class for the Daily Record </summary>
        public const string DAILYNOTES_CLASS = "IPM.Activity.Daily Record";
        /// <summary> Custom Clipboard Format </summary>
        public const string FCTASKDATAOBJECT = "FCTaskDataObject";

        /// <summary>
        /// Sentinel meaning "no date": GetTaskDateCompleted returns it when the completed-date
        /// column is absent, and SetTaskDateCompleted turns it into DBNull so the column is cleared
        /// instead of written.
        /// </summary>
        public static readonly DateTime NULL_DATE = new DateTime(4501, 1, 1);

        #region Enums

        /// <summary>
        /// This enum is used as the type of the outliner
        /// </summary>
        public enum OutlinerType
        {
            /// <summary>
            /// A Flagged Task
            /// </summary>
            FCTask = 0,

            /// <summary>
            /// A Project
            /// </summary>
            FCProject = 1,

            /// <summary>
            /// A Goal (on the compass screen)
            /// </summary>
            FCGauge = 2,

            /// <summary>
            /// A Heading Item
            /// </summary>
            FCHeading = 3,
        }

        #endregion

        #region Methods

        /// <summary>
        /// Takes a string entryID and returns it as a byte array.
        /// </summary>
        /// <param name="entryID">The string</param>
        /// <returns>The byte array</returns>
        public static byte[] GetByteEntryID(string entryID)
        {
            // Two hex characters make one byte, so the array is half the string length; with an
            // odd length the last character is ignored because of integer division.
            byte[] effectiveEntryId = new byte[entryID.Length / 2];
            // Each pair is parsed as base 16, e.g. "0A1F" gives { 0x0A, 0x1F }; a non-hex pair
            // makes Convert.ToByte throw a FormatException, which is not caught here.
            for (int index = 0; index < effectiveEntryId.Length; index++)
                effectiveEntryId[index] = Convert.ToByte(entryID.Substring(index * 2, 2), 16);
            return effectiveEntryId;
        }

        /// <summary>
        /// Takes a byte array entryID and returns it as a string.
        /// </summary>
        /// <param name="entryID">The byte array</param>
        /// <returns>The string</returns>
        public static string GetStringEntryID(byte[] entryID)
        {
            // Inverse of GetByteEntryID: each byte becomes two uppercase hex digits, so { 0x0A,
            // 0xFF } gives "0AFF" and the two methods round-trip.
            StringBuilder sb = new StringBuilder();
            foreach (byte bite in entryID)
                sb.Append(bite.ToString("X2"));
            return sb.ToString();
        }

        /// <summary>
        /// Convenience overload that converts the hex entry ID to bytes and delegates to the
        /// byte-array overload.
        /// </summary>
        public static Garviria.Data.Row GetItemProperties(string entryID, params Garviria.Data.FieldId[] @params)
        {
            return GetItemProperties(GetByteEntryID(entryID), @params);
        }

        /// <summary>
        /// Opens the message in the shared message store and returns a Row with only the requested
        /// fields; the message is disposed when the using block ends, so only the Row outlives this
        /// call.
        /// </summary>
        public static Garviria.Data.Row GetItemProperties(byte[] entryID, params Garviria.Data.FieldId[] @params)
        {
            using (Garviria.Mapi.Message message = (Garviria.Mapi.Message)Connect.MessageStore.OpenEntry(entryID, Garviria.Mapi.AccessFlags.BestAccess))
                return message.GetProps(new Garviria.Data.ColumnMap(true, @params));
        }

        /// <summary>
        /// Builds the category names as a sorted list, taking them from the registry for versions
        /// below 12 and from the calendar's hidden category-list message otherwise; a resource
        /// default is used whenever reading fails.
        /// </summary>
        public static ArrayList GetSortedMasterCategoryList()
        {
            string value = "";

            // Connect.OutlookVersion is compared as a major version number; 12 and above switch to
            // the MAPI path below.
            if (Connect.OutlookVersion < 12)
            {
                // The key path embeds the major version followed by ".0", e.g. version 11 reads
                // "Software\Microsoft\Office\11.0\Outlook\Categories".
                string s = @"Software\Microsoft\Office\" + Connect.OutlookVersion + @".0\Outlook\Categories";
                try
                {
                    // OpenSubKey returns null for a missing key, so the following GetValue throws
                    // and the catch below supplies the default list.
                    RegistryKey key = Registry.CurrentUser.OpenSubKey(s);

                    // Version 9 stores MasterList as a plain string; other versions below 12 store
                    // a binary value that is decoded as UTF-16 below.
                    using (key)
                    if (Connect.OutlookVersion == 9)
                    {
                        //Outlook 2000
                        value = key.GetValue("MasterList") as string;
                    }
                    else
                    {
                        //Outlook 2002, 2003
                        byte[] blob = key.GetValue("MasterList") as byte[];
                        // The binary value is read as UTF-16 text; if the value is absent the blob
                        // is null, GetString throws, and the default list is used.
                        System.Text.Encoding enc = System.Text.Encoding.Unicode;
                        value = enc.GetString(blob);
                        //there should be a trailing null, causes problems if left in value
                        if (value.EndsWith("\0"))
                        {
                            value = value.Substring(0, value.Length - 1);
                        }
                    }
                }
                catch
                {
                    // Any exception on the registry path, including a missing key or value,
                    // replaces the whole list with the resource default.
                    value = Resources.DefaultMasterCategoryListBefore2007;
                }
            }
            else
            {
                //outlook 2007+
                string xmlString = "";
                // Set by the catch so the default list replaces whatever partial value was built
                // before the exception.
                bool fail = false;

                try
                {
                    // The query selects only PR_ENTRYID for rows whose message class equals
                    // IPM.Configuration.CategoryList.
                    SqlQueryWithParameters squery = new SqlQueryWithParameters(
                        new SqlQuery(
                            new SqlSelect(new FieldId[] { MapiFields.Field_PR_ENTRYID }),
                            SqlWhere.Parse(String.Format("{0} = AsType(System.String, \'IPM.Configuration.CategoryList\')", MapiFields.Field_PR_MESSAGE_CLASS)),
                            null),
                        new object[] { });

                    // The category list lives in the calendar folder's associated (hidden)
                    // contents table, so both the folder and that table are opened and disposed
                    // together.
                    using (MapiFolder calendarFolder = (MapiFolder)Connect.MessageStore.OpenEntry(Connect.MessageStore.GetFolderId("@CALENDAR"), AccessFlags.BestAccess))
                    using (MapiTable mapiAssociatedContentsTable = calendarFolder.GetAssociatedContentsTable())
                    {
                        RowCollection entryIds = mapiAssociatedContentsTable.Query(squery.Query, squery.Parameters);
                        // Stays null when no row matches, which skips opening a message and leaves
                        // xmlString empty.
                        byte[] id = null;

                        // Every match overwrites id, so when several rows match only the last one
                        // is opened.
                        foreach (Row row in entryIds)
                        {
                            // A row without an entry ID yields an empty array rather than null, so
                            // the message open below is still attempted.
                            id = row.GetField(MapiFields.Field_PR_ENTRYID, new byte[] { });
                        }

                        if (id != null)
                        {
                            // Open a Message wrapper
                            using (Message messageCatList = (Message)Connect.MessageStore.OpenEntry(id, AccessFlags.BestAccess))
                            {
                                // Get the table row of the properties we want from the message
                                Row propsCatList = messageCatList.GetProps(new ColumnMap(true, new FieldId[] { MapiFields.Field_PR_OUTLOOK_2007_MASTER_CATEGORY_LIST }));

                                // get the column we are concerned with
                                object objXmlDataStream = propsCatList.GetField(MapiFields.Field_PR_OUTLOOK_2007_MASTER_CATEGORY_LIST, null);

                                // Only a Blob value is read; any other type or a missing property
                                // leaves xmlString empty.
                                if (objXmlDataStream != null && objXmlDataStream is Blob)
                                {
                                    // open a stream on the blob data
                                    Blob blobXmlDataStream = (Blob)objXmlDataStream;
                                    // The XML stream is decoded as UTF-8, or as its byte-order
                                    // mark says, and read whole into memory.
                                    using (StreamReader oXmlDataStream = new StreamReader(blobXmlDataStream.Open(BlobAccess.Read, System.IO.FileShare.Read), Encoding.UTF8, true))
                                    {
                                        // The stream is closed right after reading, before the XML
                                        // is parsed.
                                        xmlString = oXmlDataStream.ReadToEnd();
                                    }
                                }
                            }
                        }
                    }

                    //now read through the xml
                    System.Data.DataSet xmlDS = new System.Data.DataSet();
                    // An empty or malformed XML string ends in an exception here or at the table
                    // lookup, which sets fail and selects the default list.
                    xmlDS.ReadXml(new System.IO.StringReader(xmlString));
                    // Each element of the "category" table contributes its "name" attribute,
                    // joined with ";" so both branches produce the same semicolon-separated
                    // format.
                    foreach (System.Data.DataRow DRow in xmlDS.Tables["category"].Rows)
                    {
                        string CategoryName = (string)DRow["name"];
                        // A trailing ";" is left after the last name and removed after the
                        // branches.
                        value += CategoryName + ";";
                    }
                }
                catch
                {
                    // The exception is swallowed; the caller always gets a list, never an error.
                    fail = true;
                }
                if (fail == true)
                    value = Resources.DefaultMasterCategoryListAfter2007;
            }

            // Removing the trailing separator stops Split from producing an empty last entry, e.g.
            // "Work;Home;" becomes "Work;Home".
            if (value.EndsWith(";"))
                value = value.Remove(value.Length - 1, 1);

            // An empty value still splits into one empty string, so the list is never empty.
            ArrayList ret = new ArrayList(value.Split(';'));
            // ArrayList.Sort uses the default comparer, so "Work;Home" comes back as ["Home",
            // "Work"].
            ret.Sort();
            return ret;
        }

        /// <summary>
        /// Takes the needed parameters and sets the outliner user properties on the task
        /// </summary>
        public static void SetOutlinerUserProperties(Outlook.TaskItem item, string fullpath, string projectID, string sequence, OutlinerType type, TaskHelper.FlagType flag)
        {
            // The five values are written as user properties on the item only; nothing here saves
            // it, so the caller must call Save.
            SetTextUserProperty(item, Garviria.Mapi.MapiFields.Field_QuadeLin_FULLPATH, fullpath);
            SetTextUserProperty(item, Garviria.Mapi.MapiFields.Field_QuadeLin_PROJECTID, projectID);
            SetTextUserProperty(item, Garviria.Mapi.MapiFields.Field_QuadeLin_SEQUENCE, sequence);
            // Writing TYPE also sets the message class as a side effect in SetIntUserProperty,
            // e.g. FCHeading makes the item FCPROJECTSUMMARY_CLASS.
            SetIntUserProperty(item, Garviria.Mapi.MapiFields.Field_QuadeLin_TYPE, (int)type);
            SetIntUserProperty(item, Garviria.Mapi.MapiFields.Field_QuadeLin_FLAG, (int)flag);
        }

        /// <summary>
        /// Gets the name of the user that owns this folder
        /// </summary>
        /// <param name="task">The task</param>
        /// <returns>the name of the user</returns>
        public static string GetOwner(Outlook.TaskItem task)
        {
            // The owner is read through MAPI from the task's own message, not through the object
            // model.
            string userName;

            //Open the message
            using (Garviria.Mapi.Message message = (Garviria.Mapi.Message)Connect.MessageStore.OpenEntry(GetByteEntryID(task.EntryID), AccessFlags.BestAccess))
            {
                //Get the sender name for the message
                Garviria.Data.Row props = message.GetProps(new Garviria.Data.ColumnMap(true, new FieldId[] { MapiFields.Field_PR_SENDER_NAME }));
                // A message without a sender name yields an empty string rather than null.
                userName = props.GetField(MapiFields.Field_PR_SENDER_NAME, "");
            }

            return userName;
        }

        /// <summary>
        /// Derives the mailbox user's name from the name of the top-level folder that holds the
        /// inbox, or returns the Unknown resource when the name does not follow the expected form.
        /// </summary>
        public static string GetDefaultUser()
        {
            // Despite its name this variable holds the default inbox folder.
            Outlook.MAPIFolder calFolder = null;
            Outlook.MAPIFolder topFolder = null;
            // Returned unchanged when the folder name does not start with the localized prefix.
            string user = NordeRixSuiteAddIn.Properties.Resources.Unknown;

            // There is no catch, so COM errors reach the caller, but the finally still releases
            // both folders.
            try
            {
                calFolder = Connect.OutlookNamespace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox);
                // The inbox's parent is the store's top-level folder, whose display name carries
                // the user name.
                topFolder = (Outlook.MAPIFolder)calFolder.Parent;

                string name = topFolder.Name;
                // Only a prefix at index 0 counts; a prefix found later in the name leaves the
                // default.
                int index = name.IndexOf(NordeRixSuiteAddIn.Properties.Resources.LocalizedStartOfTopLevelFolder);
                // E.g. with a prefix of 10 characters at the start, everything from index 10 on is
                // taken as the user name.
                if (index == 0)
                    user = name.Substring(index + NordeRixSuiteAddIn.Properties.Resources.LocalizedStartOfTopLevelFolder.Length);
            }
            finally
            {
                // The parent is released before the child folder; both calls run even when the
                // lookup threw.
                Connect.CleanlyReleaseComObject(topFolder);
                Connect.CleanlyReleaseComObject(calFolder);
            }
            return user;
        }

        #region typesafe Get/SetMAPIUserProperty functions

        /// <summary>
        /// Reads a text from an user property
        /// </summary>
        /// <param name="item">The Outlook object</param>
        /// <param name="fieldId">FieldId wrapper around a property name</param>
        /// <param name="defaultValue">Default value if the value isn't found</param>
        /// <returns>The object</returns>
        public static string GetTextUserProperty(Outlook.TaskItem item, Garviria.Data.FieldId fieldId, string defaultValue)
        {
            // The four Get*UserProperty readers share one pattern: resolve the name, look it up,
            // cast it or fall back to the default, and release COM objects in finally.
            string ret;

            Outlook.UserProperties props = null;
            Outlook.UserProperty prop = null;
            try
            {
                // Throws if the FieldId lacks a MapiNamedPropertyAttribute; the finally still runs
                // with both references null.
                string name = GetOutlookObjectModelPropertyName(fieldId);

                props = item.UserProperties;
                // The code relies on the indexer returning null for a missing property, which
                // selects defaultValue.
                prop = props[name];

                // A property of another type makes the cast throw InvalidCastException, which
                // reaches the caller.
                if (prop != null)
                    ret = (string)prop.Value;
                else
                    ret = defaultValue;
            }
            finally
            {
                // Each COM reference is released only if it was obtained, the property before its
                // collection.
                if (prop != null) Connect.CleanlyReleaseComObject(prop);
                if (props != null) Connect.CleanlyReleaseComObject(props);
            }
            return ret;
        }

        /// <summary>
        /// Reads a flag from an user property
        /// </summary>
        /// <param name="item">The Outlook object</param>
        /// <param name="fieldId">FieldId wrapper around a property name</param>
        /// <param name="defaultValue">Default value if the value isn't found</param>
        /// <returns>The object</returns>
        public static bool GetBoolUserProperty(Outlook.TaskItem item, Garviria.Data.FieldId fieldId, bool defaultValue)
        {
            // Same pattern as GetTextUserProperty, reading a yes/no property.
            bool ret;

            Outlook.UserProperties props = null;
            Outlook.UserProperty prop = null;
            try
            {
                string name = GetOutlookObjectModelPropertyName(fieldId);

                props = item.UserProperties;
                prop = props[name];

                if (prop != null)
                    ret = (bool)prop.Value;
                else
                    ret = defaultValue;
            }
            finally
            {
                if (prop != null) Connect.CleanlyReleaseComObject(prop);
                if (props != null) Connect.CleanlyReleaseComObject(props);
            }
            return ret;
        }

        /// <summary>
        /// Reads an integer from an user property
        /// </summary>
        /// <param name="item">The Outlook object</param>
        /// <param name="fieldId">FieldId wrapper around a property name</param>
        /// <param name="defaultValue">Default value if the value isn't found</param>
        /// <returns>The object</returns>
        public static int GetIntUserProperty(Outlook.TaskItem item, Garviria.Data.FieldId fieldId, int defaultValue)
        {
            // Same pattern as GetTextUserProperty, reading a number property.
            int ret;

            Outlook.UserProperties props = null;
            Outlook.UserProperty prop = null;
            try
            {
                string name = GetOutlookObjectModelPropertyName(fieldId);

                props = item.UserProperties;
                prop = props[name];

                if (prop != null)
                    ret = (int)((double)prop.Value);
                else
                    ret = defaultValue;
            }
            finally
            {
                if (prop != null) Connect.CleanlyReleaseComObject(prop);
                if (props != null) Connect.CleanlyReleaseComObject(props);
            }
            return ret;
        }

        /// <summary>
        /// Reads a time from an user property
        /// </summary>
        /// <param name="item">The Outlook object</param>
        /// <param name="fieldId">FieldId wrapper around a property name</param>
        /// <param name="defaultValue">Default value if the value isn't found</param>
        /// <returns>The object</returns>
        public static DateTime GetDateTimeUserProperty(Outlook.TaskItem item, Garviria.Data.FieldId fieldId, DateTime defaultValue)
        {
            // Same pattern as GetTextUserProperty, reading a date/time property.
            DateTime ret;

            Outlook.UserProperties props = null;
            Outlook.UserProperty prop = null;
            try
            {
                string name = GetOutlookObjectModelPropertyName(fieldId);

                props = item.UserProperties;
                prop = props[name];

                if (prop != null)
                    ret = (DateTime)prop.Value;
                else
                    ret = defaultValue;
            }
            finally
            {
                if (prop != null) Connect.CleanlyReleaseComObject(prop);
                if (props != null) Connect.CleanlyReleaseComObject(props);
            }
            return ret;
        }

        /// <summary>
        /// Replaces a text user property, overwriting the old one or creating a new one
        /// </summary>
        /// <param name="item">The Outlook object</param>
        /// <param name="fieldId">FieldId wrapper around a property name</param>
        /// <param name="newValue">New value to replace</param>
        public static void SetTextUserProperty(Outlook.TaskItem item, Garviria.Data.FieldId fieldId, string newValue)
        {
            // The Set*UserProperty writers share one pattern: look the property up, add it with
            // the matching Outlook type when missing, assign the value and release COM objects;
            // none of them saves the item.
            Outlook.UserProperties props = null;
            Outlook.UserProperty prop = null;
            try
            {
                string name = GetOutlookObjectModelPropertyName(fieldId);

                props = item.UserProperties;
                prop = props[name];
                // A missing property is created with the third argument true and the display
                // format given; an existing one is overwritten whatever its type.
                if (prop == null)
                    prop = props.Add(name, Outlook.OlUserPropertyType.olText, true, 1);

                prop.Value = newValue;
            }
            finally
            {
                if (prop != null) Connect.CleanlyReleaseComObject(prop);
                if (props != null) Connect.CleanlyReleaseComObject(props);
            }
        }

        /// <summary>
        /// Replaces an integer user property, overwriting the old one or creating a new one
        /// </summary>
        /// <param name="item">The Outlook object</param>
        /// <param name="fieldId">FieldId wrapper around a property name</param>
        /// <param name="newValue">New value to replace</param>
        public static void SetIntUserProperty(Outlook.TaskItem item, Garviria.Data.FieldId fieldId, int newValue)
        {
            // Same pattern as SetTextUserProperty, writing a number property.
            Outlook.UserProperties props = null;
            Outlook.UserProperty prop = null;
            try
            {
                string name = GetOutlookObjectModelPropertyName(fieldId);

                props = item.UserProperties;
                prop = props[name];
                if (prop == null)
                    prop = props.Add(name, Outlook.OlUserPropertyType.olNumber, true, 2);

                // Stored as double because Outlook number properties hold doubles;
                // GetIntUserProperty reverses this.
                prop.Value = (double)newValue;

                // Only the TYPE field switches the message class, keeping the class in step with
                // the outliner type.
                if (fieldId == MapiFields.Field_QuadeLin_TYPE)
                {
                    // Gauges and headings become FCPROJECTSUMMARY_CLASS, e.g. newValue 2 (FCGauge)
                    // or 3 (FCHeading); 0 (FCTask) and 1 (FCProject) fall to IPM.Task.
                    if (newValue == (int)OutlookHelper.OutlinerType.FCGauge ||
                        newValue == (int)OutlookHelper.OutlinerType.FCHeading)
                    {
                        item.MessageClass = FCPROJECTSUMMARY_CLASS;
                    }
                    else
                    {
                        item.MessageClass = TASK_CLASS;
                    }
                }
            }
            finally
            {
                if (prop != null) Connect.CleanlyReleaseComObject(prop);
                if (props != null) Connect.CleanlyReleaseComObject(props);
            }
        }

        /// <summary>
        /// Replaces a yes/no user property, overwriting the old one or creating a new one
        /// </summary>
        /// <param name="item">The Outlook object</param>
        /// <param name="fieldId">FieldId wrapper around a property name</param>
        /// <param name="newValue">New value to replace</param>
        public static void SetBoolUserProperty(Outlook.TaskItem item, Garviria.Data.FieldId fieldId, bool newValue)
        {
            // Same pattern as SetTextUserProperty, writing a yes/no property.
            Outlook.UserProperties props = null;
            Outlook.UserProperty prop = null;
            try
            {
                string name = GetOutlookObjectModelPropertyName(fieldId);

                props = item.UserProperties;
                prop = props[name];
                if (prop == null)
                    prop = props.Add(name, Outlook.OlUserPropertyType.olYesNo, true, 3);

                prop.Value = newValue;
            }
            finally
            {
                if (prop != null) Connect.CleanlyReleaseComObject(prop);
                if (props != null) Connect.CleanlyReleaseComObject(props);
            }
        }

        /// <summary>
        /// Replaces a date/time user property, overwriting the old one or creating a new one
        /// </summary>
        /// <param name="item">The Outlook object</param>
        /// <param name="fieldId">FieldId wrapper around a property name</param>
        /// <param name="newValue">New value to replace</param>
        public static void SetDateTimeUserProperty(Outlook.TaskItem item, Garviria.Data.FieldId fieldId, DateTime newValue)
        {
            // Same pattern as SetTextUserProperty, writing a date/time property; the value is
            // assigned as given, with no time-zone conversion here.
            Outlook.UserProperties props = null;
            Outlook.UserProperty prop = null;
            try
            {
                string name = GetOutlookObjectModelPropertyName(fieldId);

                props = item.UserProperties;
                prop = props[name];
                if (prop == null)
                    prop = props.Add(name, Outlook.OlUserPropertyType.olDateTime, true, 1);

                prop.Value = newValue;
            }
            finally
            {
                if (prop != null) Connect.CleanlyReleaseComObject(prop);
                if (props != null) Connect.CleanlyReleaseComObject(props);
            }
        }

        /// <summary>
        /// Takes a Fieldid and gives you the Outlook Object Model wrapper for it
        /// </summary>
        /// <param name="fieldId">The fieldid</param>
        /// <returns>the property name</returns>
        public static string GetOutlookObjectModelPropertyName(Garviria.Data.FieldId fieldId)
        {
            // The as-cast yields null when the attribute is absent, so the next line then throws
            // NullReferenceException.
            MapiNamedPropertyAttribute attribute = fieldId.Attributes[typeof(MapiNamedPropertyAttribute)] as MapiNamedPropertyAttribute;
            return attribute.Name;
        }

        #endregion

        #region category string helpers

        /// <summary>
        /// Joins an array of category names with commas, e.g. { "A", "B" } gives "A,B"; any failure
        /// gives "".
        /// </summary>
        public static string TurnObjectIntoCategoriesString(object obj)
        {
            try
            {
                //this will fail if it's not an array of categories
                object[] categories = (object[])obj;

                // Built by string concatenation, so each category adds one comma that is trimmed
                // after the loop.
                string categoryString = "";
                foreach (object category in categories)
                {
                    // Each element is cast to string; a non-string element throws and the whole
                    // result becomes "".
                    categoryString += (string)category + ",";
                }
                //Remove the last ','
                return categoryString.Remove(categoryString.Length - 1, 1);
            }
            catch
            {
                // Also reached for an empty array, where removing at index -1 throws, and for
                // null, where the foreach throws.
                return "";
            }
        }

        #endregion

        /// <summary>
        /// This function sets the rtf body of a task item.
        /// </summary>
        /// <param name="entryID">The entry id of the task item</param>
        /// <param name="body">The rtf body to write</param>
        public static void SetRTFBody(string entryID, string body)
        {
            //Start Using "using" Block
            using (Garviria.Mapi.Message message = (Garviria.Mapi.Message)Connect.MessageStore.OpenEntry(GetByteEntryID(entryID), AccessFlags.BestAccess))
            {
                // The row read here carries the RTF column and is the same row later passed to
                // UpdateProps.
                Garviria.Data.Row row = message.GetProps(new Garviria.Data.ColumnMap(true, new FieldId[] { MapiFields.FieldBody_Rtf }));

                // The new body is staged in a TempBlob that replaces the RTF column value.
                Garviria.Data.Blob blob = new Garviria.Data.TempBlob();
                // The text is written with the ASCII encoder, so any character outside 7-bit ASCII
                // is stored as '?'; the body must already be escaped RTF text.
                using (StreamWriter oStream = new StreamWriter(blob.Open(Garviria.Data.BlobAccess.Write, System.IO.FileShare.None), Encoding.ASCII))
                    oStream.Write(body);
                // The writer is closed before the blob is assigned, so all text is flushed into
                // it.
                row[MapiFields.FieldBody_Rtf] = blob;

                //Save the changes
                message.UpdateProps(row, SaveChangesFlags.ForceSave);
            }//End Using "using" Block
        }

        /// <summary>
        /// This function gets the rtf body of a task item and returns it for you.
        /// </summary>
        /// <param name="entryID">The entry id of the task item</param>
        /// <returns>the body of the item</returns>
        public static string GetRTFBody(string entryID)
        {
            // Any failure, such as a missing entry or RTF column, is swallowed and "" is returned.
            try
            {
                //Start Using "using" Block
                using (Garviria.Mapi.Message message = (Garviria.Mapi.Message)Connect.MessageStore.OpenEntry(GetByteEntryID(entryID), AccessFlags.BestAccess))
                {
                    // get the message table to pull the data from
                    Garviria.Data.Row row = message.GetProps(new Garviria.Data.ColumnMap(true, new FieldId[] { MapiFields.FieldBody_Rtf }));

                    // The cast throws when the column is absent, which leads to the empty-string
                    // fallback.
                    Garviria.Data.Blob blob = (Blob)row[MapiFields.FieldBody_Rtf];
                    using (StreamReader oStream = new StreamReader(blob.Open(BlobAccess.Read, System.IO.FileShare.Read), Encoding.ASCII))
                        return oStream.ReadToEnd();
                }//End Using "using" Block
            }
            catch { }
            // Reached only when opening, reading or casting failed.
            return "";
        }

        /// <summary>
        /// This function gets the html body of a task item and returns it for you.
        /// </summary>
        /// <param name="entryID">The entry id of the task item</param>
        /// <returns>the body of the item</returns>
        public static string GetHTMLBody(string entryID)
        {
            // Same flow as GetRTFBody but for PR_BODY_HTML, also decoded as ASCII and also
            // returning "" on any failure.
            try
            {
                //Start Using "using" Block
                using (Garviria.Mapi.Message message = (Garviria.Mapi.Message)Connect.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(entryID), AccessFlags.BestAccess))
                {
                    // get the message table to pull the data from
                    Garviria.Data.Row row = message.GetProps(new Garviria.Data.ColumnMap(true, new FieldId[] { MapiFields.Field_PR_BODY_HTML }));

                    // A missing HTML body makes this cast throw and the method return "".
                    Garviria.Data.Blob blob = (Blob)row[MapiFields.Field_PR_BODY_HTML];
                    using (StreamReader oStream = new StreamReader(blob.Open(BlobAccess.Read, System.IO.FileShare.Read), Encoding.ASCII))
                        return oStream.ReadToEnd();
                }//End Using "using" Block
            }
            catch { }
            // Reached only when opening, reading or casting failed.
            return "";
        }

        /// <summary>
        /// This function gets the plain text body of a task item and returns it for you.
        /// </summary>
        /// <param name="entryID">The entry id of the task item</param>
        /// <returns>the body of the item</returns>
        public static string GetPlainTextBody(string entryID)
        {
            //Start Using "using" Block
            using (Garviria.Mapi.Message message = (Garviria.Mapi.Message)Connect.MessageStore.OpenEntry(GetByteEntryID(entryID), AccessFlags.BestAccess))
            {
                // Unlike the RTF and HTML readers there is no try here, so a failure to open the
                // message reaches the caller.
                Garviria.Data.Row row = message.GetProps(new Garviria.Data.ColumnMap(true, new FieldId[] { MapiFields.Field_PR_BODY }));
                // A missing plain-text body yields "" through the GetField default instead of an
                // exception.
                return row.GetField(MapiFields.Field_PR_BODY, "");
            }//End Using "using" Block
        }

        public static bool IsInfinotesFolder(string entryID)
        {
            return false;
        }

        #region Generic Outlook Object Functions

        /// <summary>
        /// Calls the parameterless Delete method through reflection on the interface chosen by
        /// GetOutlookInvokeType, so any supported Outlook item kind can be deleted with one call.
        /// </summary>
        public static void DeleteOutlookObject(object obj)
        {
            // Declared outside the try so the catch can name the type when it was resolved.
            System.Type type = null;
            try
            {
                type = GetOutlookInvokeType(obj);

                // Reflection on the interface type finds Delete even though the runtime object is
                // a COM wrapper.
                MethodInfo info = type.GetMethod("Delete", new System.Type[] { });
                info.Invoke(obj, null);
            }
            catch (Exception e)
            {
                // When GetOutlookInvokeType threw, type is still null and the report uses the
                // Unknown resource as the name.
                string name = NordeRixSuiteAddIn.Properties.Resources.Unknown;
                if (type != null)
                    name = type.Name;
                // Errors are reported and not rethrown, so the caller cannot tell whether the
                // delete succeeded.
                ErrorReporting.ReportErrorToGarviria(e, String.Format(NordeRixSuiteAddIn.Properties.Resources.ErrorMessageDeleteOutlookObject, name));
            }
        }

        /// <summary>
        /// Reads EntryID through reflection on the resolved interface; an unrecognized type or any
        /// other failure returns "".
        /// </summary>
        public static string GetOutlookObjectEntryID(object obj)
        {
            try
            {
                System.Type type = GetOutlookInvokeType(obj);

                // Asks for an EntryID property of type string on the interface.
                PropertyInfo info = type.GetProperty("EntryID", typeof(string));

                return (string)info.GetValue(obj, null);
            }
            catch { }
            // Reached on any exception.
            return "";
        }

        /// <summary>
        /// Turns an object-model item into a MAPI object by combining its store ID, found by
        /// walking up Parent, with its own entry ID.
        /// </summary>
        public static MapiProp GetMapiPropFromOutlookObject(object obj)
        {
            string storeID = GetStoreIDFromOutlookObject(obj);
            string entryID = GetOutlookObjectEntryID(obj);

            MapiProp ret = null;

            // The store is opened through the session and disposed at the end of the block.
            using (MsgStore store = Connect.MapiSession.OpenMsgStore(GetByteEntryID(storeID), OpenMsgStoreFlags.BestAccess))
            {
                // The returned MapiProp is not disposed here; the caller owns it and must dispose
                // it.
                ret = (MapiProp)store.OpenEntry(GetByteEntryID(entryID), AccessFlags.BestAccess);
            }

            return ret;
        }

        /// <summary>
        /// Gets the StoreID for the outlook object
        /// </summary>
        /// <param name="obj">The outlook obj</param>
        /// <returns>The store id as a string</returns>
        public static string GetStoreIDFromOutlookObject(object obj)
        {
            // Recursion ends at a folder, whose StoreID is returned directly.
            if (obj is Microsoft.Office.Interop.Outlook.MAPIFolder)
            {
                Microsoft.Office.Interop.Outlook.MAPIFolder folder = (Microsoft.Office.Interop.Outlook.MAPIFolder)obj;
                string ret = folder.StoreID;
                // Clearing the local reference does not release the COM object.
                folder = null;
                return ret;
            }
            else
            {
                // Any other object must be one of the item types known to GetOutlookInvokeType,
                // otherwise an ArgumentException is thrown.
                System.Type type = GetOutlookInvokeType(obj);

                // Parent is read through reflection as an object, e.g. a mail item's Parent is its
                // folder, which ends the recursion on the next call.
                PropertyInfo info = type.GetProperty("Parent", typeof(System.Object));

                // Recurses once per level until a MAPIFolder is reached.
                return GetStoreIDFromOutlookObject(info.GetValue(obj, null));
            }
        }

        /// <summary>
        /// Maps an Outlook item to the interface type whose members reflection can find; the checks
        /// run in this order and the first interface the object supports is returned.
        /// </summary>
        public static System.Type GetOutlookInvokeType(object obj)
        {
            if (obj is Microsoft.Office.Interop.Outlook._AppointmentItem)
                return typeof(Microsoft.Office.Interop.Outlook._AppointmentItem);
            if (obj is Microsoft.Office.Interop.Outlook._ContactItem)
                return typeof(Microsoft.Office.Interop.Outlook._ContactItem);
            if (obj is Microsoft.Office.Interop.Outlook._DistListItem)
                return typeof(Microsoft.Office.Interop.Outlook._DistListItem);
            if (obj is Microsoft.Office.Interop.Outlook._DocumentItem)
                return typeof(Microsoft.Office.Interop.Outlook._DocumentItem);
            if (obj is Microsoft.Office.Interop.Outlook._JournalItem)
                return typeof(Microsoft.Office.Interop.Outlook._JournalItem);
            if (obj is Microsoft.Office.Interop.Outlook._MailItem)
                return typeof(Microsoft.Office.Interop.Outlook._MailItem);
            if (obj is Microsoft.Office.Interop.Outlook._MeetingItem)
                return typeof(Microsoft.Office.Interop.Outlook._MeetingItem);
            if (obj is Microsoft.Office.Interop.Outlook._NoteItem)
                return typeof(Microsoft.Office.Interop.Outlook._NoteItem);
            if (obj is Microsoft.Office.Interop.Outlook._PostItem)
                return typeof(Microsoft.Office.Interop.Outlook._PostItem);
            if (obj is Microsoft.Office.Interop.Outlook._RemoteItem)
                return typeof(Microsoft.Office.Interop.Outlook._RemoteItem);
            if (obj is Microsoft.Office.Interop.Outlook._ReportItem)
                return typeof(Microsoft.Office.Interop.Outlook._ReportItem);
            if (obj is Microsoft.Office.Interop.Outlook._TaskItem)
                return typeof(Microsoft.Office.Interop.Outlook._TaskItem);
            if (obj is Microsoft.Office.Interop.Outlook._TaskRequestAcceptItem)
                return typeof(Microsoft.Office.Interop.Outlook._TaskRequestAcceptItem);
            if (obj is Microsoft.Office.Interop.Outlook._TaskRequestDeclineItem)
                return typeof(Microsoft.Office.Interop.Outlook._TaskRequestDeclineItem);
            if (obj is Microsoft.Office.Interop.Outlook._TaskRequestItem)
                return typeof(Microsoft.Office.Interop.Outlook._TaskRequestItem);
            if (obj is Microsoft.Office.Interop.Outlook._TaskRequestUpdateItem)
                return typeof(Microsoft.Office.Interop.Outlook._TaskRequestUpdateItem);
            // Thrown for folders and every other object not listed above; the callers above either
            // catch it or pass it on.
            throw new ArgumentException("Object type not recognized");
        }

        #endregion

        /// <summary>
        /// Given a date, this will give you an infinotes subject for it
        /// </summary>
        /// <param name="date">The Date</param>
        /// <returns>Infinotes Subject</returns>
        public static string GetDailyNoteSubject(DateTime date)
        {
            // The date text follows the current culture's short date pattern, so the subject
            // differs between locales.
            return "Daily Record - " + date.ToShortDateString();
        }

        /// <summary>
        /// Converts the row into a global entry id for a MAPI item
        /// </summary>
        /// <param name="row">The database row</param>
        /// <returns>The entry id</returns>
        public static string GetGlobalStringEntryID(Garviria.Data.Row row)
        {
            // Hex form of GetGlobalByteEntryID, produced with GetStringEntryID.
            return OutlookHelper.GetStringEntryID(GetGlobalByteEntryID(row));
        }

        /// <summary>
        /// Converts the row into a global entry id for a MAPI item
        /// </summary>
        /// <param name="row">The database row</param>
        /// <returns>The entry id</returns>
        public static byte[] GetGlobalByteEntryID(Garviria.Data.Row row)
        {
            // A row without PR_ENTRYID gives an empty array, and indexing it below throws
            // IndexOutOfRangeException.
            byte[] entryIdContainer = row.GetField(MapiFields.Field_PR_ENTRYID, new byte[] { });

            //already a valid global entry id
            if (entryIdContainer[0].Equals(Convert.ToByte(0)))
                return entryIdContainer;

            // Otherwise the entry is opened and its own PR_ENTRYID is read back, replacing the ID
            // from the row.
            using (MapiProp obj = (MapiProp)Connect.MessageStore.OpenEntry(entryIdContainer, AccessFlags.BestAccess))
            {
                Row propRow = obj.GetProps(new Garviria.Data.ColumnMap(true, new FieldId[] { MapiFields.Field_PR_ENTRYID }));
                // The indexer is used here, so a missing property on the opened object is not
                // replaced by a default.
                return (byte[])propRow[MapiFields.Field_PR_ENTRYID];
            }
        }

        /// <summary>
        /// Opens the message, reads only the completed-date column, and applies the same
        /// normalization as the Row overload.
        /// </summary>
        public static DateTime GetTaskDateCompleted(string entryID)
        {
            using (Garviria.Mapi.Message message = (Garviria.Mapi.Message)Connect.MessageStore.OpenEntry(GetByteEntryID(entryID), AccessFlags.BestAccess))
            {
                Garviria.Data.Row row = message.GetProps(new Garviria.Data.ColumnMap(true, new FieldId[] { MapiFields.Field_Task_DateTimeCompleted }));
                return GetTaskDateCompleted(row);
            }
        }

        /// <summary>
        /// Returns the completion day as a local date with no time, or NULL_DATE when the column is
        /// absent.
        /// </summary>
        public static DateTime GetTaskDateCompleted(Garviria.Data.Row row)
        {
            // A missing column yields NULL_DATE as the default.
            DateTime date = row.GetField(MapiFields.Field_Task_DateTimeCompleted, NULL_DATE);

            if (date.Equals(NULL_DATE))
                return NULL_DATE;

            // The stored value is relabeled as local without shifting its clock time.
            date = DateTime.SpecifyKind(date, DateTimeKind.Local);
            // Adding 12 hours before truncating rounds to the nearest day: a value at 20:00
            // becomes 08:00 next day and so the next date, while 06:00 stays on its own date.
            return date.AddHours(12).Date;
        }

        /// <summary>
        /// Writes only the completed-date column through a fresh Row and force-saves the message.
        /// </summary>
        public static void SetTaskDateCompleted(string entryID, DateTime date)
        {
            using (Garviria.Mapi.Message message = (Garviria.Mapi.Message)Connect.MessageStore.OpenEntry(GetByteEntryID(entryID), AccessFlags.BestAccess))
            {
                // An empty Row means only the column set by the overload below is updated.
                Row row = new Row();
                SetTaskDateCompleted(ref row, date);
                message.UpdateProps(row, SaveChangesFlags.ForceSave);
            }
        }

        /// <summary>
        /// Fills the completed-date column of the given row without saving; the
        /// SetTaskDateCompleted(string, DateTime) overload does the save.
        /// </summary>
        public static void SetTaskDateCompleted(ref Garviria.Data.Row row, DateTime date)
        {
            object dateValue;

            // NULL_DATE becomes DBNull.Value.
            if (date.Equals(NULL_DATE))
                dateValue = DBNull.Value;
            else
            {
                // The input is relabeled as local first so ToUniversalTime shifts it by the local
                // offset instead of treating it as already UTC.
                date = DateTime.SpecifyKind(date, DateTimeKind.Local);
                //outlook's OM change the local time to UTC time for you, convert it now to not lose precision
                dateValue = date.ToUniversalTime();
            }

            // The column is set in every case, either to DBNull or to the UTC time.
            row[MapiFields.Field_Task_DateTimeCompleted] = dateValue;
        }

        /// <summary>
        /// Gets a list of the work days from the outlook registry settings
        /// </summary>
        /// <returns>list of days</returns>
        public static List<DayOfWeek> GetWorkWeek()
        {
            // Work days are read from a bitmask in the calendar options; Monday to Friday is the
            // fallback.
            List<DayOfWeek> days = new List<DayOfWeek>();
            try
            {
                //Read from registry before creation.
                string prefix = Connect.ApplicationObject.Version.Substring(0, 4);
                // A missing key makes OpenSubKey return null and GetValue throw, which the empty
                // catch turns into the fallback.
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\" + prefix + @"\Outlook\Options\Calendar");
                // Parsed through ToString, so a value stored as a number or as a numeric string
                // both work.
                int workWeek;
                using (key)
                    workWeek = Int32.Parse(key.GetValue("WorkDay").ToString());

                // Zero or a negative value adds no days and leads to the fallback.
                if(workWeek>0)
                {
                    // Bits run from 0x80 for Sunday down to 0x2 for Saturday, so the list is
                    // always ordered Sunday first; e.g. 124 (0x7C) sets 0x40 through 0x4 and gives
                    // Monday to Friday.
                    if((workWeek & 0x80)>0)
                    {
                        days.Add(DayOfWeek.Sunday);
                    }
                    if((workWeek & 0x40)>0)
                    {
                        days.Add(DayOfWeek.Monday);
                    }
                    if((workWeek & 0x20)>0)
                    {
                        days.Add(DayOfWeek.Tuesday);
                    }
                    if((workWeek & 0x10)>0)
                    {
                        days.Add(DayOfWeek.Wednesday);
                    }
                    if((workWeek & 0x8)>0)
                    {
                        days.Add(DayOfWeek.Thursday);
                    }
                    if((workWeek & 0x4)>0)
                    {
                        days.Add(DayOfWeek.Friday);
                    }
                    if((workWeek & 0x2)>0)
                    {
                        days.Add(DayOfWeek.Saturday);
                    }
                }
            }
            catch { }

            // An empty list, from failure or a mask with no day bits, becomes Monday to Friday.
            if (days.Count == 0)
            {
                days.Add(DayOfWeek.Monday);
                days.Add(DayOfWeek.Tuesday);
                days.Add(DayOfWeek.Wednesday);
                days.Add(DayOfWeek.Thursday);
                days.Add(DayOfWeek.Friday);
            }

            // Never empty.
            return days;
        }


        /// <summary>
        /// Get start time from outlook options
        /// </summary>
        /// <returns>Start time</returns>
        public static TimeSpan GetCalendarStartTime()
        {
            // Reads the default day start from the calendar options; any failure returns 08:00.
            try
            {
                //Read from registry before creation.
                string prefix = Connect.ApplicationObject.Version.Substring(0, 4);
                // The first four characters of the application version form the Office version
                // segment of the key path.
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\" + prefix + @"\Outlook\Options\Calendar");
                // The value is taken as minutes after midnight, e.g. 480 gives a TimeSpan of 8:00.
                int start;
                using (key)
                    start = Int32.Parse(key.GetValue("CalDefStart").ToString());
                return new TimeSpan(0, start, 0);
            }
            catch
            {
            }
            // Default when the key, value or parse fails.
            return new TimeSpan(8, 0, 0);
        }

        /// <summary>
        /// Gets the end time from outlook options
        /// </summary>
        /// <returns>The end time span</returns>
        public static TimeSpan GetCalendarEndTime()
        {
            // Reads the default day end in the same way as GetCalendarStartTime; any failure
            // returns 17:00.
            try
            {
                //Read from registry before creation.
                string prefix = Connect.ApplicationObject.Version.Substring(0, 4);
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\" + prefix + @"\Outlook\Options\Calendar");
                // Minutes after midnight, e.g. 1020 gives 17:00.
                int end;
                using (key)
                    end = Int32.Parse(key.GetValue("CalDefEnd").ToString());
                return new TimeSpan(0, end, 0);
            }
            catch
            {
            }
            // Default when the key, value or parse fails.
            return new TimeSpan(17, 0, 0);
        }

        /// <summary>
        /// Gets the first day of the week from outlook options
        /// </summary>
        /// <returns>the first day of the week</returns>
        public static DayOfWeek GetFirstDayOfWeek()
        {
            // Reads the first day of the week from the calendar options; Monday is returned on
            // failure or for an unmapped value.
            try
            {
                //Read from registry before creation.
                string prefix = Connect.ApplicationObject.Version.Substring(0, 4);
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\" + prefix + @"\Outlook\Options\Calendar");
                // Parsed as an integer where 0 means Sunday and 6 means Saturday, as the switch
                // below maps it.
                int iFirstDayOfWeek;
                using (key)
                    iFirstDayOfWeek = Int32.Parse(key.GetValue("FirstDOW").ToString());
                // The cases mirror DayOfWeek's numbering, so each number maps to the day with the
                // same value.
                switch (iFirstDayOfWeek)
                {
                    case 0:
                        return DayOfWeek.Sunday;
                    case 1:
                        return DayOfWeek.Monday;
                    case 2:
                        return DayOfWeek.Tuesday;
                    case 3:
                        return DayOfWeek.Wednesday;
                    case 4:
                        return DayOfWeek.Thursday;
                    case 5:
                        return DayOfWeek.Friday;
                    case 6:
                        return DayOfWeek.Saturday;
                }
            }
            catch
            {
            }
            // Reached for values outside 0–6 as well as on exceptions.
            return DayOfWeek.Monday;
        }

        /// <summary>
        /// Creates a task item and sets the appropriate information
        /// </summary>
        /// <param name="mailItem">Given mail item</param>
        /// <param name="tmTaskDate">The Date this task is added to</param>
        public static void CreateTaskFromMail(Outlook.MailItem mailItem, DateTime tmTaskDate)
        {
            // The new task takes the given date as both start and due date, the mail's subject,
            // and a body built by HomePageHelper, then is saved at once.
            Outlook.TaskItem newTaskItem = (Outlook.TaskItem)Connect.ApplicationObject.CreateItem(Outlook.OlItemType.olTaskItem);
            newTaskItem.StartDate = tmTaskDate;
            newTaskItem.DueDate = tmTaskDate;
            newTaskItem.Subject = mailItem.Subject;
            // The body text comes from HomePageHelper.BodyHeaderOfMail, not from the mail's Body
            // directly.
            newTaskItem.Body = HomePageHelper.BodyHeaderOfMail(mailItem);
            // Saving writes the task to the default task folder used by CreateItem.
            newTaskItem.Save();
        }

        /// <summary>
        /// Creates a task item and sets the appropriate information
        /// </summary>
        /// <param name="noteItem">Given note item</param>
        /// <param name="tmTaskDate">The Date this task is added to</param>
        public static void CreateTaskFromNote(Outlook.NoteItem noteItem, DateTime tmTaskDate)
        {
            // Same steps as CreateTaskFromMail, with the body built from the note by
            // HomePageHelper.BodyHeaderOfNote.
            Outlook.TaskItem newTaskItem = (Outlook.TaskItem)Connect.ApplicationObject.CreateItem(Outlook.OlItemType.olTaskItem);
            newTaskItem.StartDate = tmTaskDate;
            newTaskItem.DueDate = tmTaskDate;
            newTaskItem.Subject = noteItem.Subject;
            newTaskItem.Body = HomePageHelper.BodyHeaderOfNote(noteItem);
            // Saves the new task immediately.
            newTaskItem.Save();
        }

        /// <summary>
        /// Creates a task item and sets the appropriate information
        /// </summary>
        /// <param name="strText">Given text</param>
        /// <param name="tmTaskDate">The Date this task is added to</param>
        public static void CreateTaskFromText(string strText, DateTime tmTaskDate)
        {
            // Same steps as CreateTaskFromMail, but subject and body come from free text.
            Outlook.TaskItem newTaskItem = (Outlook.TaskItem)Connect.ApplicationObject.CreateItem(Outlook.OlItemType.olTaskItem);
            newTaskItem.StartDate = tmTaskDate;
            newTaskItem.DueDate = tmTaskDate;
            // Splitting on both '\n' and '\r' makes the subject the first line for either line
            // ending, e.g. "Call\r\nDetails" gives the subject "Call".
            string[] words = strText.Split(new char[] { '\n', '\r' });
            // Empty text still yields one element, so the subject is "" rather than an exception.
            newTaskItem.Subject = words[0];
            // The full text, including the first line, becomes the body.
            newTaskItem.Body = strText;
            newTaskItem.Save();
        }

        /// <summary>
        /// Creates a custom clipboard data object used for copy/paste services.
        /// </summary>
        /// <param name="aEntryID">Array of entryIds</param>
        /// <param name="storeID">The store id of the tasks</param>
        /// <param name="bCopy">Is this a cut or copy</param>
        /// <returns>A clipboard data object</returns>
        public static System.Windows.Forms.DataObject CreateFCTaskDataObject(string[] aEntryID, string storeID, bool bCopy)
        {
            // Builds "FCTaskDataObject,<Copy|Cut>,<storeID>,<id1>,...", e.g. a cut of E1 and E2
            // from store S gives "FCTaskDataObject,Cut,S,E1,E2".
            string sDataObject = FCTASKDATAOBJECT + ",";

            // Operation
            if (bCopy)
                sDataObject += "Copy" + ",";
            else
                sDataObject += "Cut" + ",";

            // Source StoreID
            sDataObject += storeID + ",";

            // source EntryIDs
            int i;
            // IDs are joined with commas and no comma follows the last one; with no IDs the string
            // ends in the comma after the store ID.
            for (i = 0; i < aEntryID.Length; i++)
            {
                // Entry IDs and the store ID are added as given; hex IDs from GetStringEntryID
                // contain no commas.
                sDataObject += aEntryID[i];
                if (i != aEntryID.Length - 1)
                    sDataObject += ",";
            }

            // The string is stored only under the comma-separated-value format, so readers must
            // ask for that format.
            System.Windows.Forms.DataObject oDataObject = new System.Windows.Forms.DataObject();
            // The leading FCTASKDATAOBJECT token lets paste code tell this data apart from other
            // CSV content.
            oDataObject.SetData(System.Windows.Forms.DataFormats.CommaSeparatedValue, sDataObject);

            // The caller places the object on the clipboard; it is not placed there here.
            return oDataObject;
        }

        /// <summary>
        /// Copies the plain text and rtf body from one item to another.
        /// </summary>
        /// <param name="sourceEntryId">The entry id of the item to copy from</param>
        /// <param name="destinationEntryId">The entry id of the item to copy to</param>
        public static void CopyRichTextBody(string sourceEntryId, string destinationEntryId)
        {
            // Source and destination are both open at once and disposed in reverse order when the
            // block ends.
            using (Garviria.Mapi.Message source = (Garviria.Mapi.Message)Connect.MessageStore.OpenEntry(GetByteEntryID(sourceEntryId), AccessFlags.BestAccess))
            using (Garviria.Mapi.Message destination = (Garviria.Mapi.Message)Connect.MessageStore.OpenEntry(GetByteEntryID(destinationEntryId), AccessFlags.BestAccess))
            {
                // Only plain text and RTF are read; other body formats are not copied.
                Garviria.Data.Row row = source.GetProps(new Garviria.Data.ColumnMap(true, new FieldId[] { MapiFields.Field_PR_BODY, MapiFields.FieldBody_Rtf }));

                // Each read value is assigned into the Current instance of its column, so the row
                // carries the source body as the values to write.
                row[MapiFields.FieldBody_Rtf, ValueInstance.Current] = row[MapiFields.FieldBody_Rtf, ValueInstance.Original];
                // The plain-text body is copied in the same way, keeping both body formats
                // together.
                row[MapiFields.Field_PR_BODY, ValueInstance.Current] = row[MapiFields.Field_PR_BODY, ValueInstance.Original];

                // The source's row is written to the destination and force-saved.
                destination.UpdateProps(row, SaveChangesFlags.ForceSave);
            }
        }
        #endregion
    }
}
