/*
 * Keeps, for one project, a map from outline item ID to an expanded flag. The map is stored as an
 * XML file under a fixed subdirectory of the user's application-data folder, with one file per
 * project named from the project ID. The constructor loads the file, and the indexer reads and
 * writes the map in memory. Save rewrites the whole file, Remove drops one entry and saves at
 * once, and Delete removes the file. File errors never propagate; they are only traced when the
 * trace switch is verbose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Garviria.Mapi;
using Garviria.Data;

using System.IO;
using System.Data;

namespace NordeRixSuiteWPF.Projects
{
    public class ExpandedStateTracker
    {
        const string m_projectExpandedStateDirectory = "QuadeLin\\NordeRix for Microsoft Outlook\\ProjectExpandedState\\";

        static System.Diagnostics.TraceSwitch TraceSwitch = new System.Diagnostics.TraceSwitch("ExpandedStateTracker", "A trace switch for the Projects Expanded State Tracker");
        Hashtable m_guidToState;
        string m_projectID;

        public ExpandedStateTracker(string projectID)
        {
            m_projectID = projectID;

            try
            {
                // The file name is the project ID with hyphens removed and letters upper-cased, so
                // "ab-cd" becomes "ABCD.xml".
                string filename = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), m_projectExpandedStateDirectory + m_projectID.Replace("-", "").ToUpper() + ".xml");
                m_guidToState = new Hashtable();

                DataSet ds = new DataSet();
                ds.ReadXml(filename);

                // Each row needs string "guid" and "expanded" columns. A bad value throws, and the
                // catch resets the map to empty, discarding rows already read.
                foreach (DataRow row in ds.Tables[0].Rows)
                    m_guidToState[(string)row["guid"]] = bool.Parse((string)row["expanded"]);
            }
            catch (Exception e)
            {
                // A missing or unreadable file is not an error for callers; the tracker simply
                // starts empty.
                m_guidToState = new Hashtable();

                ExpandedStateTrackerTrace("OPENING THE EXPANDED STATE HASH TABLE FAILED: " + e.Message);
            }
        }

        public void Save()
        {
            try
            {
                string filePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), m_projectExpandedStateDirectory);

                // The directory is created only here, so the constructor and Delete never create
                // folders.
                if (!Directory.Exists(filePath))
                    Directory.CreateDirectory(filePath);

                // Plain concatenation works because the directory constant ends with a backslash.
                string filename = filePath + m_projectID.Replace("-", "").ToUpper() + ".xml";

                DataTable dt = new DataTable();
                dt.Columns.Add("guid", typeof(string));
                dt.Columns.Add("expanded", typeof(bool));

                DataSet ds = new DataSet();
                ds.Tables.Add(dt);

                foreach (DictionaryEntry entry in m_guidToState)
                {
                    DataRow row = ds.Tables[0].NewRow();

                    row["guid"] = (string)entry.Key;
                    row["expanded"] = (bool)entry.Value;

                    ds.Tables[0].Rows.Add(row);
                }

                // WriteXml overwrites any previous file for this project, so the file always
                // mirrors the whole in-memory map.
                ds.WriteXml(filename);
            }
            catch (Exception e)
            {
                ExpandedStateTrackerTrace("SAVING THE EXPANDED STATE HASH TABLE FAILED: " + e.Message);
            }
        }

        public void Delete()
        {
            try
            {
                string filePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), m_projectExpandedStateDirectory);
                string filename = filePath + m_projectID.Replace("-", "").ToUpper() + ".xml";

                // File.Delete does not throw when the file is absent. The in-memory map is left as
                // it was.
                File.Delete(filename);
            }
            catch (Exception e)
            {
                ExpandedStateTrackerTrace("DELETING THE EXPANDED STATE HASH TABLE FAILED: " + e.Message);
            }
        }

        /// <summary>
        /// IDs with no entry, or with a non-bool value, read as false, meaning collapsed.
        /// </summary>
        public bool this[string index]
        {
            get
            {
                bool rc = false;
                if (m_guidToState[index] != null && m_guidToState[index] is bool)
                    rc = (bool)m_guidToState[index];
                return rc;
            }

            set
            {
                m_guidToState[index] = value;
            }
        }

        public string ProjectID
        {
            get
            {
                return m_projectID;
            }
        }

        /// <summary>
        /// The file is rewritten only when an entry was actually removed.
        /// </summary>
        public void Remove(string myID)
        {
            if (m_guidToState.Contains(myID))
            {
                m_guidToState.Remove(myID);

                Save();
            }
        }

        private static void ExpandedStateTrackerTrace(string message)
        {
            // Messages are written only when the switch is set to verbose.
            if (TraceSwitch.TraceVerbose)
                System.Diagnostics.Trace.WriteLine(message);
        }
    }
}
