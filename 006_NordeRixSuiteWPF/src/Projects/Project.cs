/*
 * Represents a project with a display name, an entry ID, a hidden flag, a project ID and a
 * sequence string; only the name and the hidden flag can change after construction. Projects sort
 * by name, and ToString gives the name for display. PutItemInProject tags a task item with a new
 * plan position and this project's ID through OutlookHelper, and returns that position as a
 * string. Trace output is written only when the "Project" trace switch is set to verbose.
 */
using System;
using NordeRixSuiteAddIn.HelperClasses;
using Trace = System.Diagnostics.Trace;
using TraceSwitch = System.Diagnostics.TraceSwitch;

namespace NordeRixSuiteWPF.Projects
{
    /// <summary>
    /// A class to represent projects
    /// </summary>
    public class Project : IComparable
    {
        /// <summary>
        /// Text for the "&lt;No Project&gt;" choice.
        /// </summary>
        public const string NO_PROJECT = @"<No Project>";

        private static TraceSwitch TraceSwitch =
            new TraceSwitch("Project",
            "A trace switch for the Project class");


        private string fName;

        private string fEntryID;
        private string fProjectID;

        private bool fHidden;

        private string fSequence;
        #region Constructors

        public Project( string name, string entryID, bool hidden, string projectID, string sequence )
        {
            this.fName = name;
            this.fEntryID = entryID;
            this.fHidden = hidden;
            this.fProjectID = projectID;
            this.fSequence = sequence;
        }
        #endregion

        #region Properties

        public string Name
        {
            get { return this.fName; }
            set { this.fName = value; }
        }

        public string EntryID
        {
            get { return this.fEntryID; }
        }

        public bool Hidden
        {
            get { return this.fHidden; }
            set { this.fHidden = value; }
        }
        public string ProjectID
        {
            get { return this.fProjectID; }
        }
        public string Sequence
        {
            get { return this.fSequence; }
        }
        #endregion

        #region IComparable Members

        public int CompareTo(object obj)
        {
            if (obj is Project)
            {
                Project proj = (Project)obj;
                // Uses the culture-aware string comparison; a null or non-Project argument gets
                // the ArgumentException below.
                return this.fName.CompareTo(proj.fName);
            }

            throw new ArgumentException("Cannot compare Projects to other objects");
        }
        #endregion

        #region Overrides

        override public string ToString()
        {
            return this.Name;
        }

        #endregion
        #region Utility methods


        /// <summary>
        /// Each call makes a new GUID as the plan position, so tagging the same item twice gives it
        /// two different positions; the item also gets this project's ID, the sort key, the
        /// outliner type and no flag.
        /// </summary>
        public string PutItemInProject(Microsoft.Office.Interop.Outlook.TaskItem item, String sortkey, OutlookHelper.OutlinerType type)
        {
            Guid planPos = Guid.NewGuid();
            OutlookHelper.SetOutlinerUserProperties(item,
                                                 planPos.ToString(),
                                                 this.fProjectID,
                                                 sortkey,
                                                 type,
                                                 TaskHelper.FlagType.None);
            return planPos.ToString();
        }

        #endregion

        #region Trace methods
        /// <summary>
        /// Writes only when the switch level is verbose, so normal runs produce no output.
        /// </summary>
        private static void ProjectTrace(string message)
        {
            if (TraceSwitch.TraceVerbose)
            {
                Trace.WriteLine(message);
            }
        }

        private static void ProjectTrace(string message, string category)
        {
            if (TraceSwitch.TraceVerbose)
            {
                Trace.WriteLine(message, category);
            }
        }
        #endregion

    }
}
