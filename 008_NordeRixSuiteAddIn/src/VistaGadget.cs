/*
 * Mirrors the Outlook task folder into a separate spitfile database that the gadget reads, one
 * file per task, and mirrors outside edits to that database back into Outlook. Initialize finds or
 * assigns the database for the current profile using a database of per-profile records. It then
 * wires change events on both sides and starts InitialSync on a low-priority background thread,
 * which reconciles anything that changed while either side was not running. Two hashtables map
 * Outlook global entry IDs to spitfile filenames and back, and every handler reads and updates
 * them. The Convert methods translate between TaskItem properties and the nested Task dictionary
 * each file holds. UnInitialize runs last: it stops the startup thread, stamps the access time,
 * flushes, detaches events and disposes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.IO;
using System.Runtime.InteropServices;

using Garviria.Data;
using Garviria.Spitfile;
using Garviria.Mapi;

using Microsoft.Office.Interop.Outlook;

using NordeRixSuiteAddIn.HelperClasses;

namespace NordeRixSuiteAddIn
{
    /// <summary>
    /// Summary description for VistaGadget.
    /// </summary>
    class VistaGadget
    {
        /// <summary>
        /// cNordeRixOutlookDatabase is opened in Initialize as the store of per-profile records.
        /// When FindIndependentSpitfileDatabase picks a task store, it skips both of these names
        /// and every ID listed as a file inside either database.
        /// </summary>
        private const string cNordeRixOutlookDatabase = "NordeRixOutlook";
        private const string cNordeRixWindowsDatabase = "NordeRixWindows";
        
        private const string DatabaseInfoFilename = "database.info.xml";
        /// <summary>
        /// DatabaseElementKey, cAttributes and DatabasePathKey are the three levels of a database
        /// record: record[Database][attributes][DatabasePath] holds the profile name, in the shape
        /// built by CreateDatabaseDictionary.
        /// </summary>
        private const string DatabasePathKey = "DatabasePath";
        private const string DatabaseElementKey = "Database";

        //tasks
        private const string cTask = "Task";

        //hashtable "keys"
        private const string cValue = "value";
        /// <summary>
        /// Besides naming the attributes node of a database record, this key is skipped by
        /// GetPropList, so it never takes part in task comparisons.
        /// </summary>
        private const string cAttributes = "attributes";

        //database property keys
        private const string cDateModified = "DateModified";
        private const string cDateCreated = "DateCreated";
        /// <summary>
        /// This property links a store file to its Outlook item. InitialSync treats files without
        /// it as tasks created in the gadget, and fOutlookHelper_ItemRemove clears any file whose
        /// value is not among the folder's current entry IDs.
        /// </summary>
        private const string cOutlookEntryID = "OutlookEntryID";

        //our outlook folder helper
        private OutlookFolderHelper m_folderHelper;

        //common
        private Database m_databaseDatabase;
        
        //spitfile stuff
        private Database m_spitfile;
        /// <summary>
        /// Record for this profile in the database of records. It is found or created in
        /// Initialize, then stamped with a fresh access time and written back at the end of
        /// InitialSync and again in UnInitialize.
        /// </summary>
        private System.Collections.IDictionary m_databaseInfo;
        /// <summary>
        /// Filename of that record, ending in .xml; the same name without the extension is the name
        /// of the task store opened as m_spitfile.
        /// </summary>
        private string m_databaseId;

        //our lovely startup thread
        private Thread m_initialSyncThread;
        /// <summary>
        /// True when no record matched the current profile; InitialSync then exports unmatched
        /// Outlook tasks to the store instead of deleting them.
        /// </summary>
        private bool m_firstSync;

        //Outlook filter stuff
        private SqlQueryWithParameters m_sqlQueryWithParameters;
        /// <summary>
        /// Together with m_sqlQueryWithParameters, this is the filter passed to every GetItems
        /// call, so the startup scan and the removal scan see the same set of items.
        /// </summary>
        private string m_outlookQuery;

        //entry id / filename mappings
        private Hashtable m_entryIdToFilename = new Hashtable();
        /// <summary>
        /// Two-way map between an Outlook global entry ID string and a full store filename such as
        /// a GUID followed by .xml. Every branch that adds a pairing writes both tables, so lookups
        /// in either direction agree.
        /// </summary>
        private Hashtable m_filenameToEntryId = new Hashtable();

        /// <summary>
        /// Fetches the pair of queries once; all later folder reads reuse them.
        /// </summary>
        public VistaGadget()
        {
            QueryHelper.GetVistaGadgetQueries(out m_sqlQueryWithParameters, out m_outlookQuery);
        }

        /// <summary>
        /// This function is called when the startup event is signaled and we need to
        /// create all of the GUI elements for the plugin.
        /// </summary>
        public void Initialize()
        {
            // Any failure is reported and rethrown, so the caller sees initialization fail as a
            // whole.
            try
            {
                TracingHelper.WriteInfo("Initializing PPO VistaGadget", TracingHelper.s_VistaGadget);

                //init spitfile stuff
                m_databaseId = null;
                // Opens the database of records, whose files are per-profile records named by the
                // ID of the task store each one describes.
                m_databaseDatabase = new Database(cNordeRixOutlookDatabase);
                m_databaseInfo = null;
                m_firstSync = false;

                //loop through all of the "database.info.xml" files, looking for one
                //that matches our current profile name
                lock (m_databaseDatabase)
                {
                    // Walks every record and keeps the first whose DatabasePath equals the current
                    // profile name ignoring case, so a stored 'Work' matches profile 'WORK'. The
                    // lock is held only while enumerating.
                    foreach (string filename in m_databaseDatabase.Files)
                    {
                        string profile = GetDatabasePath(m_databaseDatabase[filename]);

                        if (String.CompareOrdinal(profile.ToLower(), Connect.CurrentProfileName.ToLower()) == 0)
                        {
                            m_databaseId = filename;
                            m_databaseInfo = m_databaseDatabase[filename];
                            break;
                        }
                    }
                }

                //if we didn't find our profile, use the first one that doesn't exist, and create
                //a new spitfile database
                if (m_databaseId == null || m_databaseInfo == null)
                {
                    //this is our first sync with this computer
                    m_firstSync = true;

                    //look through all of our spitfile databases to find one that
                    //is separate from NordeRixOutlook and NordeRixWindows
                    m_databaseId = FindIndependentSpitfileDatabase();

                    //if all of our other databases were dependent ones...create a new
                    //id for this...first time through?  probably never happens
                    if (m_databaseId == null)
                        m_databaseId = Guid.NewGuid().ToString() + ".xml";

                    TracingHelper.WriteInfo(
                        String.Format(System.Globalization.CultureInfo.InvariantCulture, "First vista gadget sync with profile '{0}'.  Assigning new id: {1}",
                            Connect.CurrentProfileName, Path.GetFileNameWithoutExtension(m_databaseId)),
                        TracingHelper.s_VistaGadget);

                    // The new record exists only in memory at this point; it reaches the database
                    // of records when InitialSync finishes or in UnInitialize.
                    m_databaseInfo = CreateDatabaseDictionary(Connect.CurrentProfileName);
                }

                //attach to the new database file
                Database spitfile = new Database(Path.GetFileNameWithoutExtension(m_databaseId));
                // The store is opened by the record filename without its extension, so an ID of
                // abc.xml opens the database named abc.
                m_spitfile = spitfile;

                //attach event handlers for create/update/delete               
                spitfile.Created += new DatabaseFileChangedEvent(Spitfile_Created);
                spitfile.Deleted += new DatabaseFileChangedEvent(Spitfile_Deleted);
                spitfile.Updated += new DatabaseFileChangedEvent(Spitfile_Updated);

                // The helper is bound to the default Tasks folder. Its add, change and remove
                // events drive the Outlook-to-gadget direction and are wired before the startup
                // thread begins.
                m_folderHelper = new OutlookFolderHelper(OlDefaultFolders.olFolderTasks);
                m_folderHelper.GetItems(m_sqlQueryWithParameters, m_outlookQuery);
                m_folderHelper.ItemAdd += new ItemAddEventHandler(fOutlookHelper_ItemAddOrChange);
                m_folderHelper.ItemChange += new ItemChangeEventHandler(fOutlookHelper_ItemAddOrChange);
                m_folderHelper.ItemRemove += new ItemRemoveEventHandler(fOutlookHelper_ItemRemove);

                //fire off the thread to get the initial synchronization going
                m_initialSyncThread = new Thread(new ThreadStart(InitialSync));
                // As a background thread it does not keep the process alive on exit.
                m_initialSyncThread.IsBackground = true;
                m_initialSyncThread.Priority = ThreadPriority.Lowest;
                m_initialSyncThread.Name = "Vista Gadget Startup Synchronization";
                m_initialSyncThread.Start();
            }
            catch (System.Exception e)
            {
                ErrorReporting.ReportErrorToGarviria(e, "An unexpected error occurred while initializing the Vista Gadget.");
                throw e;
            }
        }

        /// <summary>
        /// For association with NordeRixOutlook and NordeRixWindows...we don't want
        /// to use one of these two databases *and* we don't want to use one that belongs
        /// to another install of the NordeRixSuite
        /// </summary>
        private string FindIndependentSpitfileDatabase()
        {
            // Collects the names, without extension, of every file in both named databases and
            // treats them as IDs of task stores already claimed. It then returns the first store
            // from Database.GetAllDatabases that is neither named database nor claimed. Example:
            // stores NordeRixOutlook, NordeRixWindows, X and Y with X.xml recorded yield Y.xml.
            // The .xml suffix makes the result usable as a record filename, and null comes back
            // when every store is taken.
            Database ppo = new Database(cNordeRixOutlookDatabase);
            Database ppw = new Database(cNordeRixWindowsDatabase);
            Hashtable filenames = new Hashtable();

            lock (ppo)
            {
                foreach (string filename in ppo.Files)
                    filenames[Path.GetFileNameWithoutExtension(filename)] = true;
            }

            lock (ppw)
            {
                foreach (string filename in ppw.Files)
                    filenames[Path.GetFileNameWithoutExtension(filename)] = true;
            }

            ppo.Dispose();
            ppw.Dispose();

            string[] allDatabases = Database.GetAllDatabases();
            foreach (string database in allDatabases)
            {
                if (database != cNordeRixOutlookDatabase && 
                    database != cNordeRixWindowsDatabase &&
                    filenames[database] == null)
                {
                    return database + ".xml";
                }
            }

            return null;
        }

        /// <summary>
        /// This function is called when the plugin is signaled to close down.  At this
        /// point, the plugin should destroy any GUI elements it was using.
        /// </summary>
        public void UnInitialize()
        {
            // The order matters: the startup thread is aborted first so it stops using the store
            // and folder helper, then the record is stamped and written, then the store is
            // flushed. Only after the handlers are detached are the objects disposed. Detaching
            // with new delegate instances works because delegates compare equal when their target
            // and method match.
            TracingHelper.WriteInfo(
                String.Format(System.Globalization.CultureInfo.InvariantCulture, "Vista Gadget plugin closing for {0}",
                    Connect.CurrentProfileName),
                TracingHelper.s_VistaGadget);

            //kill our initial sync thread
            m_initialSyncThread.Abort();
            m_initialSyncThread.Join();

            //get our spitfile and database database objects
            Database spitfile = m_spitfile;
            Database databaseDatabase = m_databaseDatabase;

            //database information is stored in a "database.info.xml" file
            System.Collections.IDictionary info = databaseDatabase[m_databaseId];
            if (info == null)
                info = m_databaseInfo;

            //update the time stamp in the database information
            UpdateLastAccessTime(info);

            //write out the database information back to the file
            databaseDatabase[m_databaseId] = info;

            //flush the spitfile database
            if (spitfile != null)
                spitfile.Flush();

            //disconnect our event handlers for the OutlookFolderHelper
            if (m_folderHelper != null)
            {
                m_folderHelper.ItemAdd -= new ItemAddEventHandler(fOutlookHelper_ItemAddOrChange);
                m_folderHelper.ItemChange -= new ItemChangeEventHandler(fOutlookHelper_ItemAddOrChange);
                m_folderHelper.ItemRemove -= new ItemRemoveEventHandler(fOutlookHelper_ItemRemove);
            }


            //destroy our scheduler and form objects...
            if (spitfile != null)
            {
                spitfile.Created -= new DatabaseFileChangedEvent(Spitfile_Created);
                spitfile.Deleted -= new DatabaseFileChangedEvent(Spitfile_Deleted);
                spitfile.Updated -= new DatabaseFileChangedEvent(Spitfile_Updated);

                // The field is cleared after Dispose, so no later read of m_spitfile reaches the
                // disposed store.
                spitfile.Dispose();
                m_spitfile = null;
            }

            //destroy our database stuff
            if (databaseDatabase != null)
            {
                databaseDatabase.Dispose();
                m_databaseDatabase = null;
            }


            //destroy our outlook helper
            if (m_folderHelper != null)
            {
                // Errors while closing the helper are swallowed so the closing trace still runs.
                try
                {
                    m_folderHelper.Close();
                }
                catch { }

                m_folderHelper = null;
            }

            TracingHelper.WriteInfo(
                String.Format(System.Globalization.CultureInfo.InvariantCulture, "Vista Gadget plugin closed for {0}",
                    Connect.CurrentProfileName),
                TracingHelper.s_VistaGadget);
        }

        /// <summary>
        /// Reconciles at startup in two passes. The first pass walks every store file: files with
        /// an Outlook entry ID are looked up to rebuild the maps, and files without one become new
        /// Outlook tasks. The second pass walks the Outlook folder and, for each task item, either
        /// resolves a matched pair by modification time or handles an unmatched item. An unmatched
        /// item is exported on a first sync and deleted otherwise. The pass ends by writing the
        /// refreshed record, which also persists a newly created one.
        /// </summary>
        private void InitialSync()
        {
            Database spitfile = m_spitfile;
            System.Collections.IDictionary taskData;
            string entryID;

            foreach (string filename in spitfile.Files)
            {
                //read the dictionary
                taskData = spitfile[filename];

                //if we have data in the data dictionary for the outlook entry id, we need to ensure
                //that the item still exists in PPO
                entryID = GetProp(taskData, cOutlookEntryID);
                // GetProp returns an empty string, never null, so a missing or non-string ID falls
                // to the else branch.
                if (entryID.Length > 0)
                {
                    TaskItem task = null;
                    try
                    {
                        // The maps use task.EntryID as Outlook reports it rather than the stored
                        // text. If the lookup throws, the error is logged and, unless this is the
                        // first sync, the task is taken as deleted while the add-in was not
                        // running and the file is cleared, as fOutlookHelper_ItemRemove does.
                        task = (TaskItem)m_folderHelper.GetItemByID(entryID);
                        lock (m_entryIdToFilename)
                        {
                            m_entryIdToFilename[task.EntryID] = filename;
                            m_filenameToEntryId[filename] = task.EntryID;
                        }
                    }
                    catch (System.Exception e)
                    {
                        TracingHelper.WriteError(
                            String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "Exception making sure spitfile task exists in PPO: {0}", e),
                            TracingHelper.s_VistaGadget);
                        if (!m_firstSync)
                            spitfile[filename] = null;
                    }
                    finally
                    {
                        if (task != null)
                        {
                            Connect.CleanlyReleaseComObject(task);
                            task = null;
                        }
                    }
                }

                //we don't have an entry id...this is a new "task" and we need to create it in PPO
                else
                {
                    TaskItem task = null;
                    try
                    {
                        task = ConvertDictionaryToTask(taskData);
                        // Save assigns the EntryID of a newly created task, so the maps are
                        // written only after Save. This runs under the same lock that
                        // Spitfile_Created and Spitfile_Updated hold around their own Save and map
                        // writes.
                        lock (m_entryIdToFilename)
                        {
                            task.Save();
     
                            m_entryIdToFilename[task.EntryID] = filename;
                            m_filenameToEntryId[filename] = task.EntryID;
                        }
                    }
                    catch (System.Exception e)
                    {
                        //we don't want to handle this exception...the user would get a message,
                        //only one task would load, then the sync operation would terminate.
                        //Instead, we should log it and continue on.
                        TracingHelper.WriteError(
                            String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "Exception converting new task from spitfile: {0}", e),
                            TracingHelper.s_VistaGadget);
                    }
                    finally
                    {
                        if (task != null)
                        {
                            Connect.CleanlyReleaseComObject(task);
                            task = null;
                        }
                    }
                }
            }

            //now get a list of all objects in Outlook...if we find anything in Outlook that isn't
            //in the gadget database, we need to add it to the database because we must have missed
            //the addition events while the gadget was not running
            Garviria.Data.RowCollection outlookItems = m_folderHelper.GetItems(
                m_sqlQueryWithParameters, m_outlookQuery);
            // Rereads the folder through the shared query; a TaskItem is opened from a row only
            // when a change must be applied.
            foreach (Garviria.Data.Row r in outlookItems)
            {
                String messageClass = r.GetField(MapiFields.Field_PR_MESSAGE_CLASS, "");

                //must be a task item, we can't yet handle other outliner items
                if (messageClass.ToUpper().StartsWith("IPM.TASK"))
                {
                    // Only message classes beginning with IPM.TASK, in any case, are handled; the
                    // global entry ID taken from the row is the key used in the maps.
                    string globalEntryID = NordeRixSuiteAddIn.HelperClasses.OutlookHelper.GetGlobalStringEntryID(r);

                    //get some other info from the task
                    string task_subject = r.GetField(MapiFields.Field_PR_SUBJECT, "");
                    DateTime task_DateModified = r.GetField(MapiFields.Field_PR_LAST_MODIFICATION_TIME, DateTime.MinValue);

                    //lookup the filename
                    string filename = m_entryIdToFilename[globalEntryID] as string;

                    // A match needs both a mapped filename and a file still present; a mapped
                    // filename whose file is gone counts as unmatched.
                    if (filename != null && spitfile[filename] != null)
                    {
                        //get the spitfile...it should already be in dictionary form
                        System.Collections.IDictionary outlookData = spitfile[filename];

                        //read in other properties...
                        //we should look for changes in the dictionary compared to the outlook
                        //item and resolve these changes

                        DateTime spitfileTaskDateModified = DateTime.MinValue;
                        // A missing or unparsable DateModified leaves MinValue, so the Outlook
                        // side wins unless its own time is also MinValue.
                        try
                        {
                            spitfileTaskDateModified = DateTime.Parse(
                                GetProp(outlookData, cDateModified), System.Globalization.CultureInfo.InvariantCulture);
                        }
                        catch (System.Exception e)
                        {
                            TracingHelper.WriteError(
                            String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                "DateTime parse failed on DateTouched for task {0}, filename {1} with error {2}",
                                task_subject, filename, e),
                            TracingHelper.s_VistaGadget);
                        }

                        TracingHelper.WriteInfo("spitfileTaskDateModified: " + spitfileTaskDateModified.ToString() +
                            ", existingDateModified: " + task_DateModified.ToString(), TracingHelper.s_VistaGadget);

                        //if the spitfileTask is more recent, we update the task in the outlook folder
                        if (spitfileTaskDateModified > task_DateModified)
                        {
                            // The gadget copy is newer: the stored dictionary is applied to the
                            // item found by its stored entry ID and saved, and any failure is
                            // logged. When both times are equal, neither branch runs and nothing
                            // is copied.
                            TracingHelper.WriteInfo(
                                String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                    "Updating task '{0}' modified by gadget", task_subject),
                            TracingHelper.s_VistaGadget);

                            TaskItem task = null;
                            try
                            {
                                task = ConvertDictionaryToTask(outlookData);
                                task.Save();
                            }
                            catch (System.Exception e)
                            {
                                TracingHelper.WriteError(
                                    String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                    "Exception updating task '{0}' from spitfile: {1}", task_subject, e),
                                    TracingHelper.s_VistaGadget);
                            }
                            finally
                            {
                                if (task != null)
                                {
                                    Connect.CleanlyReleaseComObject(task);
                                    task = null;
                                }
                            }
                        }

                        //the outlook task is more recent, we update the gadget database
                        else if (spitfileTaskDateModified < task_DateModified)
                        {
                            TaskItem task = null;
                            try
                            {
                                // The Outlook copy is newer: the file is rebuilt from the live
                                // item, keeping the filename stem as GlobalItemId, and replaces
                                // the stored dictionary.
                                task = (TaskItem)m_folderHelper.GetItemByID(globalEntryID);
                                IDictionary dict = ConvertTaskToDictionary(Path.GetFileNameWithoutExtension(filename), task);
                                spitfile[filename] = dict;
                            }
                            catch (System.Exception e)
                            {
                                TracingHelper.WriteError(
                                    String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                    "Exception updating spitfile from task '{0}': {1}", task_subject, e),
                                    TracingHelper.s_VistaGadget);
                            }
                            finally
                            {
                                if (task != null)
                                {
                                    Connect.CleanlyReleaseComObject(task);
                                    task = null;
                                }
                            }
                        }
                    }

                    //we didn't match this item on the gadget end
                    else
                    {
                        TaskItem task = null;
                        try
                        {
                            // Handles an unmatched Outlook task. On the first sync with this
                            // profile it is exported under a fresh GUID filename and both maps are
                            // updated. Otherwise its absence from the store is read as a deletion
                            // made in the gadget.
                            task = (TaskItem)m_folderHelper.GetItemByID(globalEntryID);

                            //if we are on our first sync with the vista gadget, we should assume
                            //all of these tasks are "new" and add them to the database
                            if (m_firstSync)
                            {
                                //the guid gets converted to a filename
                                string guid = Guid.NewGuid().ToString();

                                //convert the task properly to the data dictionary to write to spitfile
                                System.Collections.IDictionary newTaskData = ConvertTaskToDictionary(guid, task);

                                //generate the filename
                                filename = String.Format(
                                    System.Globalization.CultureInfo.InvariantCulture, "{0}{1}", guid, ".xml");

                                //write the new task to the spitfile database
                                spitfile[filename] = newTaskData;

                                //update our mapping data
                                lock (m_entryIdToFilename)
                                {
                                    m_entryIdToFilename[globalEntryID] = filename;
                                    m_filenameToEntryId[filename] = globalEntryID;
                                }
                            }

                            //if this isn't our initial sync, then the missing item in our spitfile database
                            //must have been a deletion, during which we missed the even because the gadget
                            //was not running
                            else
                            {
                                // Errors here are logged like those of the export, and the loop
                                // moves on to the next row.
                                task.Delete();
                            }
                        }
                        catch (System.Exception e)
                        {
                            TracingHelper.WriteError(
                                String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                "Exception handling unmatched PPO task '{0}': {1}", task_subject, e),
                                TracingHelper.s_VistaGadget);
                        }
                        finally
                        {
                            if (task != null)
                            {
                                Connect.CleanlyReleaseComObject(task);
                                task = null;
                            }
                        }
                    }
                }
            }

            //store the last access time in our database database!
            UpdateLastAccessTime(m_databaseInfo);
            // Writing the record back saves the new access time and, on a first sync, the record
            // that links this profile to its store.
            m_databaseDatabase[m_databaseId] = m_databaseInfo;
        }

        #region Dictionary utility methods

        /// <summary>
        /// Walks record[Database][attributes][DatabasePath] and returns the string found there, or
        /// null when any level is missing or of another type.
        /// </summary>
        private static string GetDatabasePath(System.Collections.IDictionary dictionary)
        {
            if (dictionary[DatabaseElementKey] != null && dictionary[DatabaseElementKey] is System.Collections.IDictionary)
            {
                System.Collections.IDictionary database = (System.Collections.IDictionary)dictionary[DatabaseElementKey];
                if (database[cAttributes] != null && database[cAttributes] is System.Collections.IDictionary)
                {
                    System.Collections.IDictionary attributes = (System.Collections.IDictionary)database[cAttributes];
                    if (attributes[DatabasePathKey] != null && attributes[DatabasePathKey] is string)
                    {
                        return (string)attributes[DatabasePathKey];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Writes UtcLastAccessTime as invariant-culture text into the same attributes node; a
        /// record without that shape is left untouched and no error is raised.
        /// </summary>
        private static void UpdateLastAccessTime(System.Collections.IDictionary dictionary)
        {
            if (dictionary[DatabaseElementKey] != null && dictionary[DatabaseElementKey] is System.Collections.IDictionary)
            {
                System.Collections.IDictionary database = (System.Collections.IDictionary)dictionary[DatabaseElementKey];
                if (database[cAttributes] != null && database[cAttributes] is System.Collections.IDictionary)
                {
                    System.Collections.IDictionary attributes = (System.Collections.IDictionary)database[cAttributes];
                    attributes["UtcLastAccessTime"] = DateTime.UtcNow.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Builds the nested shape the two methods above read: a Hashtable whose Database entry
        /// holds an attributes table with the profile name as DatabasePath and the current UTC
        /// time.
        /// </summary>
        private static System.Collections.IDictionary CreateDatabaseDictionary(string databasePath)
        {
            System.Collections.Hashtable attributes = new System.Collections.Hashtable();
            attributes[DatabasePathKey] = databasePath;
            attributes["UtcLastAccessTime"] = DateTime.UtcNow.ToString(System.Globalization.CultureInfo.InvariantCulture);

            System.Collections.Hashtable database = new System.Collections.Hashtable();
            database[cAttributes] = attributes;

            System.Collections.Hashtable dictionary = new System.Collections.Hashtable();
            dictionary[DatabaseElementKey] = database;

            return dictionary;
        }

        /// <summary>
        /// Reads one string property from the Task node of a file's dictionary. Null data, a
        /// missing or non-dictionary Task node, and a missing or non-string value all yield an
        /// empty string, so callers can compare values and test Length without null checks.
        /// </summary>
        private static string GetProp(System.Collections.IDictionary taskData, string prop)
        {
            string ret = "";
            if (taskData != null && taskData[cTask] != null && taskData[cTask] is System.Collections.IDictionary)
            {
                System.Collections.IDictionary task = (System.Collections.IDictionary)taskData[cTask];
                ret = task[prop] as string;
                if (ret == null)
                    ret = "";
            }
            return ret;
        }

        /// <summary>
        /// Requires a Task node holding an IDictionary; otherwise the cast or the indexer throws.
        /// Values are stored as given, null included.
        /// </summary>
        private static void SetProp(ref System.Collections.IDictionary taskData, string prop, string propValue)
        {
            System.Collections.IDictionary taskDict = (System.Collections.IDictionary)taskData[cTask];
            taskDict[prop] = propValue;
            taskData[cTask] = taskDict;
        }

        /// <summary>
        /// Builds the {Task: props} dictionary a store file holds, with every value a string or
        /// null. Creation and modification times keep their time of day in UTC, while start, due
        /// and completion dates go through the noon-anchored day conversion below. The guid
        /// argument is stored as GlobalItemId; callers pass the filename stem, so the two agree.
        /// </summary>
        private IDictionary ConvertTaskToDictionary(string guid, TaskItem task)
        {
            Hashtable props = new Hashtable();

            props[cOutlookEntryID] = task.EntryID;
            props[cDateCreated] = ConvertToUtcSpitfileDateTime(task.CreationTime);
            props[cDateModified] = ConvertToUtcSpitfileDateTime(task.LastModificationTime);
            props["StartUtcDateTimeNullable"] = ConvertToUtcSpitfileDate(task.StartDate);
            props["EndUtcDateTimeNullable"] = ConvertToUtcSpitfileDate(task.DueDate);
            props["CompletedUtcDateTimeNullable"] = ConvertToUtcSpitfileDate(task.DateCompleted);
            props["CompletionStatus"] = MapOutlookStatusToSpitfileStatus(task.Status);

            // The user property holds a combined code such as A3, which is split into
            // PriorityLevel High and PriorityRank 3. PriorityAndRankSet records whether any code
            // was present, so the reverse conversion can tell an empty code from a default Normal.
            string priorityAndRank = OutlookHelper.GetTextUserProperty(task, MapiFields.Field_QuadeLin_A1, "");
            props["PriorityLevel"] = GetPriorityLevelFromPriorityAndRank(priorityAndRank);
            props["PriorityRank"] = GetPriorityRankFromPriorityAndRank(priorityAndRank);
            props["PriorityAndRankSet"] = (priorityAndRank != null && priorityAndRank.Length > 0 ? "True" : "False");

            props["Name"] = task.Subject;
            props["Notes"] = task.Body;
            props["CategoriesList"] = task.Categories;
            props["GlobalItemId"] = guid;

            // ProjectHeaderTask is True for every outliner type other than FCTask. A missing
            // property reads as 0 and is compared like any other value.
            OutlookHelper.OutlinerType taskType = (OutlookHelper.OutlinerType)OutlookHelper.GetIntUserProperty(task, MapiFields.Field_QuadeLin_TYPE, 0);
            props["ProjectHeaderTask"] = (taskType != OutlookHelper.OutlinerType.FCTask).ToString();

            Hashtable ret = new Hashtable();
            ret[cTask] = props;

            return ret;
        }

        /// <summary>
        /// Uses the entry ID stored in the file, so a file without one is looked up with an empty
        /// ID.
        /// </summary>
        private TaskItem ConvertDictionaryToTask(IDictionary data)
        {
            string entryID = GetProp(data, cOutlookEntryID);
            return ConvertDictionaryToTask(data, entryID);
        }

        /// <summary>
        /// Finds the task by entry ID. When the lookup throws or returns null and data is present,
        /// it creates a new unsaved IPM.Task, which the caller must Save. Null data instead deletes
        /// the found task and returns that reference. Each group of fields is copied in its own
        /// try, so one bad value is logged and the rest still apply.
        /// </summary>
        private TaskItem ConvertDictionaryToTask(IDictionary data, string entryID)
        {
            TaskItem task = null;
            try
            {
                task = (TaskItem)m_folderHelper.GetItemByID(entryID);
            }
            catch { }

            if (task == null && data != null)
            {
                task = (TaskItem)m_folderHelper.CreateItem("IPM.Task");
                TracingHelper.WriteInfo("Could not find entryID " + entryID + " in ConvertDictionaryToTask...created task: " + task.EntryID,
                    TracingHelper.s_VistaGadget);
            }

            try
            {
                if (data == null)
                {
                    if (task != null)
                        task.Delete();
                }

                else
                {
                    //set the subject
                    try
                    {
                        // Subject and body are assigned only when they differ by ordinal
                        // comparison, so an unchanged value is not rewritten.
                        if (String.CompareOrdinal(task.Subject, GetProp(data, "Name")) != 0)
                            task.Subject = GetProp(data, "Name");
                    }
                    catch (System.Exception e)
                    {
                        TracingHelper.WriteError(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "Exception reading task subject from spitfile: {0}", e),
                            TracingHelper.s_VistaGadget);
                    }

                    //set the notes
                    try
                    {
                        String notes = task.Body;
                        if (String.CompareOrdinal(notes, GetProp(data, "Notes")) != 0)
                            task.Body = GetProp(data, "Notes");
                    }
                    catch (System.Exception e)
                    {
                        TracingHelper.WriteError(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "Exception reading task notes from spitfile: {0}", e),
                            TracingHelper.s_VistaGadget);
                    }

                    //set the date information
                    //start and due
                    try
                    {
                        // Both dates start as NULL_DATE and are then assigned. A value that fails
                        // to parse, including the empty string GetProp gives for a missing date,
                        // therefore clears that date on the task.
                        DateTime task_StartDate = OutlookHelper.NULL_DATE;
                        DateTime task_DueDate = OutlookHelper.NULL_DATE;

                        //set the dates
                        try
                        {
                            task_StartDate = ConvertFromUtcSpitfileDate(ParseDateTime(GetProp(data, "StartUtcDateTimeNullable")));
                        }
                        catch { }
                        try
                        {
                            task_DueDate = ConvertFromUtcSpitfileDate(ParseDateTime(GetProp(data, "EndUtcDateTimeNullable")));
                        }
                        catch { }

                        task.StartDate = task_StartDate;
                        task.DueDate = task_DueDate;
                    }
                    catch (System.Exception e)
                    {
                        TracingHelper.WriteError(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "Exception reading task start and due dates from spitfile: {0}", e),
                            TracingHelper.s_VistaGadget);
                    }

                    //set the completion status
                    try
                    {
                        // Unknown status text maps to not started, as
                        // MapSpitfileStatusToOutlookStatus shows.
                        task.Status = MapSpitfileStatusToOutlookStatus(GetProp(data, "CompletionStatus"));
                    }
                    catch (System.Exception e)
                    {
                        TracingHelper.WriteError(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "Exception reading task status from spitfile: {0}", e),
                            TracingHelper.s_VistaGadget);
                    }

                    //set the importance
                    try
                    {
                        string priorityLevel = GetProp(data, "PriorityLevel");
                        string priorityRank = GetProp(data, "PriorityRank");
                        string prioritySet = GetProp(data, "PriorityAndRankSet");

                        // When PriorityAndRankSet is not exactly True, the user property is
                        // written empty, clearing any code, and importance is derived from that
                        // empty code. Otherwise High with rank 3 produces A3.
                        string priorityAndRank = "";
                        if (prioritySet == "True")
                            priorityAndRank = GetPriorityAndRankFromPriorityLevelPriorityRank(priorityLevel, priorityRank);

                        //set the value in our user property
                        OutlookHelper.SetTextUserProperty(task, MapiFields.Field_QuadeLin_A1, priorityAndRank);

                        //set the importance
                        task.Importance = TaskHelper.GetImportanceFromPriorityAndRank(priorityAndRank);
                    }
                    catch (System.Exception e)
                    {
                        TracingHelper.WriteError(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "Exception reading task priority and rank from spitfile: {0}", e),
                            TracingHelper.s_VistaGadget);
                    }
                }
            }
            catch
            {
                // On a failure outside the per-field guards, the COM reference is released here
                // because the caller never receives it, and then the exception is rethrown.
                if (task != null)
                {
                    Connect.CleanlyReleaseComObject(task);
                    task = null;
                }

                throw;
            }

            return task;
        }


        /// <summary>
        /// Null yields NULL_DATE, while any other text, the empty string included, goes to
        /// DateTime.Parse, which throws on text it cannot read; callers catch that.
        /// </summary>
        private static DateTime ParseDateTime(string dateTime)
        {
            if (dateTime == null)
                return OutlookHelper.NULL_DATE;

            return DateTime.Parse(dateTime,
                System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
        }

        /// <summary>
        /// Maps the leading letter of a code, in any case, to a level name: A3 gives High, b gives
        /// Normal and c12 gives Low, while empty or other text gives Normal.
        /// </summary>
        private static string GetPriorityLevelFromPriorityAndRank(string priorityAndRank)
        {
            if (priorityAndRank.ToLower().StartsWith("a"))
                return "High";
            if (priorityAndRank.ToLower().StartsWith("b"))
                return "Normal";
            if (priorityAndRank.ToLower().StartsWith("c"))
                return "Low";

            return "Normal";
        }

        /// <summary>
        /// Takes everything after the first character as the rank. A3 gives 3, but B100 gives empty
        /// text because only 1 to 99 is kept. An empty or one-character code makes Substring or
        /// Parse throw, which leaves 0 and also gives empty text.
        /// </summary>
        private static string GetPriorityRankFromPriorityAndRank(string priorityAndRank)
        {
            int priorityRank = 0;

            try
            {
                priorityRank = int.Parse(priorityAndRank.Substring(1));
            }
            catch { }

            if (priorityRank < 1 || priorityRank > 99)
                return "";

            return priorityRank.ToString();
        }

        /// <summary>
        /// The first argument, named priorityRank, is matched case-insensitively against High,
        /// Normal and Low to pick the letter A, B or C. The second, named priorityLevel, is parsed
        /// as the number to append. High with 3 gives A3, Normal with empty text gives B, and an
        /// unrecognized first argument gives an empty code whatever the number.
        /// </summary>
        private static string GetPriorityAndRankFromPriorityLevelPriorityRank(string priorityRank, string priorityLevel)
        {
            string ret = "";

            if (priorityRank.ToLower().Equals("high"))
                ret = "A";
            if (priorityRank.ToLower().Equals("normal"))
                ret = "B";
            if (priorityRank.ToLower().Equals("low"))
                ret = "C";

            if (ret != "")
            {
                int rank = 0;
                try
                {
                    rank = int.Parse(priorityLevel);
                }
                catch { }

                if (rank != 0)
                    ret += rank.ToString();
            }

            return ret;
        }

        /// <summary>
        /// Outlook has five states and the gadget four. Deferred and not started both become
        /// NotStarted and waiting becomes Delegated, so a deferred task comes back from the gadget
        /// as not started.
        /// </summary>
        private static string MapOutlookStatusToSpitfileStatus(OlTaskStatus status)
        {
            if (status == OlTaskStatus.olTaskComplete)
                return "Completed";
            if (status == OlTaskStatus.olTaskDeferred)
                return "NotStarted";
            if (status == OlTaskStatus.olTaskInProgress)
                return "InProgress";
            if (status == OlTaskStatus.olTaskNotStarted)
                return "NotStarted";
            if (status == OlTaskStatus.olTaskWaiting)
                return "Delegated";

            return "NotStarted";
        }

        /// <summary>
        /// Matching is exact and case-sensitive; empty or unknown text gives not started.
        /// </summary>
        private static OlTaskStatus MapSpitfileStatusToOutlookStatus(string status)
        {
            if (status == "Completed")
                return OlTaskStatus.olTaskComplete;
            if (status == "Delegated")
                return OlTaskStatus.olTaskWaiting;
            if (status == "InProgress")
                return OlTaskStatus.olTaskInProgress;
            if (status == "NotStarted")
                return OlTaskStatus.olTaskNotStarted;

            return OlTaskStatus.olTaskNotStarted;
        }

        /// <summary>
        /// Stores a date as noon of its local day, in UTC: the hour is removed, 12 is added, and
        /// the result is converted. Local 00:00 becomes 12:00, which is 10:00 UTC in a zone two
        /// hours ahead. Anchoring at noon keeps the UTC value on the same calendar day for offsets
        /// up to 12 hours either way. NULL_DATE maps to null.
        /// </summary>
        private static string ConvertToUtcSpitfileDate(DateTime date)
        {
            if (date == OutlookHelper.NULL_DATE)
                return null;

            int hour = date.Hour;
            date = date.AddHours(-hour);
            date = date.AddHours(12);
            return date.ToUniversalTime().ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Keeps the full time and converts it to UTC; NULL_DATE maps to null, which GetProp later
        /// reads back as an empty string.
        /// </summary>
        private static string ConvertToUtcSpitfileDateTime(DateTime datetime)
        {
            if (datetime == OutlookHelper.NULL_DATE)
                return null;

            return datetime.ToUniversalTime().ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reverses the day conversion. The stored UTC text parses with unspecified kind, which
        /// ToLocalTime treats as UTC, and removing the hour then gives local midnight. For example,
        /// 10:00 UTC becomes 12:00 in a zone two hours ahead and then 00:00 of that day.
        /// </summary>
        private static DateTime ConvertFromUtcSpitfileDate(DateTime date)
        {
            if (date != OutlookHelper.NULL_DATE)
            {
                date = date.ToLocalTime();
                int hour = date.Hour;
                date = date.AddHours(-hour);
            }
            return date;
        }

        /// <summary>
        /// Same conversion without dropping the time of day; NULL_DATE passes through unchanged.
        /// </summary>
        private static DateTime ConvertFromUtcSpitfileDateTime(DateTime datetime)
        {
            if (datetime != OutlookHelper.NULL_DATE)
            {
                datetime = datetime.ToLocalTime();
            }
            return datetime;
        }

        /// <summary>
        /// Lists the string keys of the Task node, skipping attributes, DateModified and
        /// DateCreated so timestamps never make two versions of a task differ. Only a Hashtable
        /// node is read; any other node type gives an empty list.
        /// </summary>
        private static string[] GetPropList(System.Collections.IDictionary data)
        {
            ArrayList arr = new ArrayList();
            if (data != null && data[cTask] != null && data[cTask] is Hashtable)
            {
                System.Collections.ICollection keyCollection = ((Hashtable)data[cTask]).Keys;

                string keyString;
                foreach (object key in keyCollection)
                {
                    keyString = key as string;
                    if (keyString != null && !keyString.Equals(cAttributes) &&
                        !keyString.Equals(cDateModified) && !keyString.Equals(cDateCreated))
                        arr.Add(keyString);
                }
            }

            return (string[])arr.ToArray(typeof(String));
        }

        /// <summary>
        /// Compares every listed property in both directions, so a key present on only one side is
        /// still checked. Values go through GetProp, so a key holding null on one side and absent
        /// on the other compares empty text to empty text and counts as equal. The first difference
        /// is logged and ends the check.
        /// </summary>
        private static bool IdenticalDictionariesForItemChange(System.Collections.IDictionary data1,
            System.Collections.IDictionary data2)
        {
            string[] props = GetPropList(data1);
            foreach (string s in props)
            {
                if (s != cDateModified && !GetProp(data1, s).Equals(GetProp(data2, s)))
                {
                    TracingHelper.WriteInfo("Property different in IdenticalDictionaries: " + s, TracingHelper.s_VistaGadget);
                    TracingHelper.WriteInfo("data1: " + GetProp(data1, s) + ", data2: " + GetProp(data2, s), TracingHelper.s_VistaGadget);
                    return false;
                }
            }

            props = GetPropList(data2);
            foreach (string s in props)
            {
                if (s != cDateModified && !GetProp(data1, s).Equals(GetProp(data2, s)))
                {
                    TracingHelper.WriteInfo("Property different in IdenticalDictionaries: " + s, TracingHelper.s_VistaGadget);
                    TracingHelper.WriteInfo("data1: " + GetProp(data1, s) + ", data2: " + GetProp(data2, s), TracingHelper.s_VistaGadget);
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Spitfile event handlers

        /// <summary>
        /// A file created outside this add-in is copied to Outlook. ConvertDictionaryToTask opens
        /// the item for a stored entry ID if one is found and otherwise creates one. Save then
        /// settles the EntryID, and both maps are keyed by the full filename including .xml rather
        /// than the stem used in the log.
        /// </summary>
        void Spitfile_Created(object sender, DatabaseFileChangedEventArgs args)
        {
            //we are only interested in external events
            if (args.InternalChange == false)
            {
                string filename = Path.GetFileNameWithoutExtension(args.Filename);

                TracingHelper.WriteInfo(
                    String.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "Vista gadget task {0} added...synchronizing PPO", filename),
                    TracingHelper.s_VistaGadget);

                //we should create the task in PPO
                TaskItem task = null;
                try
                {
                    task = ConvertDictionaryToTask(args.Data);
                    lock (m_entryIdToFilename)
                    {
                        task.Save();
                        filename = args.Filename;

                        m_entryIdToFilename[task.EntryID] = filename;
                        m_filenameToEntryId[filename] = task.EntryID;
                    }
                }
                catch (System.Exception e)
                {
                    TracingHelper.WriteError(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "Error occurred while processing file {0} during Spitfile_Created: {1}", filename, e),
                        TracingHelper.s_VistaGadget);
                }
                finally
                {
                    if (task != null)
                    {
                        Connect.CleanlyReleaseComObject(task);
                        task = null;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the Outlook item for a file deleted outside this add-in, preferring the map over
        /// the ID stored in the file's data. GetProp never returns null, so the removals below
        /// always get a key.
        /// </summary>
        void Spitfile_Deleted(object sender, DatabaseFileChangedEventArgs args)
        {
            //we are only interested in external events
            if (args.InternalChange == false)
            {
                string filename = Path.GetFileNameWithoutExtension(args.Filename);

                TracingHelper.WriteInfo(
                    String.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "Vista gadget task {0} deleted...synchronizing PPO", filename),
                    TracingHelper.s_VistaGadget);

                TaskItem task = null;
                try
                {
                    filename = args.Filename;
                    string entryID = m_filenameToEntryId[filename] as string;
                    if (entryID == null)
                        entryID = GetProp(args.Data, cOutlookEntryID);

                    // Both map entries are removed before the Outlook delete, so a failed lookup
                    // or delete still leaves the file unmapped; the failure is only logged.
                    lock (m_entryIdToFilename)
                    {
                        m_entryIdToFilename.Remove(entryID);
                        m_filenameToEntryId.Remove(filename);
                    }
                    
                    task = (TaskItem)m_folderHelper.GetItemByID(entryID);
                    task.Delete();                   
                }
                catch (System.Exception e)
                {
                    TracingHelper.WriteError(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "Error occurred while processing file {0} during Spitfile_Deleted: {1}", filename, e),
                        TracingHelper.s_VistaGadget);
                }
                finally
                {
                    if (task != null)
                    {
                        Connect.CleanlyReleaseComObject(task);
                        task = null;
                    }
                }
            }
        }

        /// <summary>
        /// Applies an outside edit to the mapped Outlook item. The entry ID from the map is used
        /// over the one stored in the file, and a mismatch is only logged. A file with no mapping
        /// passes null as the ID, so a new task is created when that lookup finds nothing. After
        /// Save, both maps are rewritten with the saved EntryID under the full filename.
        /// </summary>
        void Spitfile_Updated(object sender, DatabaseFileChangedEventArgs args)
        {
            //we are only interested in external events
            if (args.InternalChange == false)
            {
                string filename = Path.GetFileNameWithoutExtension(args.Filename);

                TracingHelper.WriteInfo(
                    String.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "Vista gadget task {0} updated...synchronizing PPO", filename),
                    TracingHelper.s_VistaGadget);

                TaskItem task = null;
                try
                {
                    filename = args.Filename;
                    string entryID = m_filenameToEntryId[filename] as string;
                    string entryIDFromSpitfile = GetProp(args.Data, cOutlookEntryID);

                    if (entryID != entryIDFromSpitfile)
                        TracingHelper.WriteInfo(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "EntryIDs did not match in Spitfile_Updated, entryID: {0}, entryIDFromSpitfile: {1}", entryID, entryIDFromSpitfile),
                            TracingHelper.s_VistaGadget);
                    
                    task = ConvertDictionaryToTask(args.Data, entryID);
                    lock (m_entryIdToFilename)
                    {
                        task.Save();

                        m_entryIdToFilename[task.EntryID] = filename;
                        m_filenameToEntryId[filename] = task.EntryID;
                    }
                }
                catch (System.Exception e)
                {
                    TracingHelper.WriteError(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "Error occurred while processing file {0} during Spitfile_Created: {1}", filename, e),
                        TracingHelper.s_VistaGadget);
                }
                finally
                {
                    if (task != null)
                    {
                        Connect.CleanlyReleaseComObject(task);
                        task = null;
                    }
                }
            }
        }

        #endregion

        #region Outlook event handlers

        /// <summary>
        /// Mirrors an Outlook add or change into the store. A mapped task whose file still exists
        /// is rebuilt and written only when its properties, timestamps aside, differ. So a task
        /// that was just filled from the store writes nothing back when the rebuilt values match. A
        /// mapped task whose file is gone is left alone. An unmapped task gets a new GUID filename,
        /// is written, and is added to both maps. Non-task items are ignored.
        /// </summary>
        void fOutlookHelper_ItemAddOrChange(object sender, ItemChangeOrAddEventArgs e)
        {
            if (e.ChangedOrAddedObject is TaskItem)
            {
                Database spitfile = m_spitfile;

                TaskItem task = (TaskItem)e.ChangedOrAddedObject;

                // Under the lock that Spitfile_Created and InitialSync hold from Save to their map
                // writes, so the add event of a task they just saved finds it mapped.
                string filename;
                lock (m_entryIdToFilename)
                {
                    filename = m_entryIdToFilename[task.EntryID] as string;
                }

                if (filename != null && spitfile[filename] != null)
                {
                    string taskFilename = Path.GetFileNameWithoutExtension(filename);

                    // The filename stem is passed as GlobalItemId so the rebuilt dictionary
                    // matches what is stored.
                    IDictionary taskDictionary = ConvertTaskToDictionary(taskFilename, task);

                    //if we are updating an existing task, and it is not identical to
                    //our data, write out the update to the vista gadget
                    if (!IdenticalDictionariesForItemChange(spitfile[filename], taskDictionary))
                    {
                        TracingHelper.WriteInfo(
                            String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "PPO task '{0}' updated... synchronizing vista gadget", task.Subject),
                            TracingHelper.s_VistaGadget);

                        spitfile[filename] = taskDictionary;
                    }
                }

                else if (filename == null)
                {
                    //generate a guid for this task so that vista gadget can read it automatically
                    TracingHelper.WriteInfo(
                        String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "PPO task '{0}' created... synchronizing vista gadget", task.Subject),
                        TracingHelper.s_VistaGadget);

                    // The GUID text plus .xml becomes the filename, and the bare GUID becomes
                    // GlobalItemId, following the same stem rule as above.
                    string taskGuid = Guid.NewGuid().ToString();
                    filename = String.Format(
                        System.Globalization.CultureInfo.InvariantCulture, "{0}{1}", taskGuid, ".xml");

                    IDictionary taskDictionary = ConvertTaskToDictionary(taskGuid, task);
                    spitfile[filename] = taskDictionary;

                    lock (m_entryIdToFilename)
                    {
                        m_entryIdToFilename[task.EntryID] = filename;
                        m_filenameToEntryId[filename] = task.EntryID;
                    }
                }
            }
        }

        /// <summary>
        /// The remove event identifies no item, so the handler rebuilds the set of entry IDs
        /// currently in the folder. It then clears every store file whose stored OutlookEntryID is
        /// not in that set. A file with no stored ID reads as empty text, which is never in the
        /// set, so it is cleared too.
        /// </summary>
        void fOutlookHelper_ItemRemove(object sender)
        {
            Database Database = m_spitfile;

            //get our list of current tasks
            RowCollection tasks = m_folderHelper.GetItems(m_sqlQueryWithParameters, m_outlookQuery);
            Hashtable entryIds = new Hashtable();
            
            //add the list of entryIds to our hashtable
            foreach (Garviria.Data.Row r in tasks)
            {
                String messageClass = r.GetField(MapiFields.Field_PR_MESSAGE_CLASS, "");

                //must be a task item, we can't yet handle other outliner items
                if (messageClass.ToUpper().StartsWith("IPM.TASK"))
                {
                    string entryId = NordeRixSuiteAddIn.HelperClasses.OutlookHelper.GetGlobalStringEntryID(r);                               
                    // Hashtable.Add throws on a repeated key, so two rows with the same global
                    // entry ID end this handler with an exception.
                    entryIds.Add(entryId, true);
                }
            }

            //loop through all of our spitfile objects, and if they don't exist in PPO anymore, delete them
            string[] files = Database.Files;
            for (int i = 0; i < files.Length; ++i)
            {
                IDictionary data = Database[files[i]];

                if (!entryIds.Contains(GetProp(data, cOutlookEntryID)))
                {
                    TracingHelper.WriteInfo(
                        String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "PPO task deleted, removing {0} from spitfile", files[i]),
                        TracingHelper.s_VistaGadget);

                    // Clears the entry by assigning null through the same indexer used for every
                    // write to the store.
                    Database[files[i]] = null;
                }
            }
        }

        #endregion
    }
}
