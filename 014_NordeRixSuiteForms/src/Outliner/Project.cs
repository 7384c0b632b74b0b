/*
 * Holds one project's name, entry and project identifiers, hidden flag and sequence, and orders
 * projects by name for sorted lists. PutItemInProject files an Outlook task under the project by
 * writing Outliner user properties that carry a fresh GUID, this project's ID and a
 * caller-supplied sort key. Tracing goes through a static switch and is written only at verbose
 * level.
 */
using System;
using System.Diagnostics;
using Microsoft.Office.Interop.Outlook;

namespace NordeRixSuiteForms.Outliner
{
	/// <summary>
	/// Defines the Project class
	/// </summary>
	public class Project : IComparable
	{
		/// <summary>String for no project</summary>
		public const string NO_PROJECT = "<No Project>";

        #region Fields
		private String fName;
		private String fEntryID;
        /// <summary>
        /// Written onto tasks by PutItemInProject. Like the entry ID and sequence it cannot change
        /// after construction.
        /// </summary>
        private String fProjectID;
		private Boolean fHidden;
        private String fSequence;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public Project(String name, String entryID, Boolean hidden, String projectID, string sequence)
		{
			this.fName = name;
			this.fEntryID = entryID;
			this.fHidden = hidden;
            this.fProjectID = projectID;
            this.fSequence = sequence;
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Gets or sets the name of the Project
		/// </summary>
		public String Name
		{
			get { return fName; }
			set { fName = value; }
		}

		/// <summary>
		/// Gets the entry identifier of the Project
        /// READ ONLY
		/// </summary>
		public String EntryID
		{
			get { return fEntryID; }
		}
		
		/// <summary>
		/// Gets or sets the hidden status of the Project
		/// </summary>
		public Boolean Hidden
		{
			get { return fHidden; }
			set { fHidden = value; }
		}

        /// <summary>
        /// Gets the projectID of the Project
        /// READ ONLY
        /// </summary>
        public String ProjectID
        {
            get { return this.fProjectID; }
        }

        public string Sequence
        {
            get { return fSequence; }
        }

		#endregion Properties

		#region Public Methods

		public int CompareTo(object obj)
		{
			// A null argument also fails this test and therefore throws ArgumentException.
			if (obj is Project)
			{
				Project p = (Project)obj;
				// we sort by name
				return fName.CompareTo(p.fName);
			}
			else
				throw new ArgumentException("Cannot compare Projects to other objects");
		}

		public override string ToString()
		{
			// Lets list controls display the project by its name.
			return Name;
		}

		/// <summary>
		/// Associates a task with the parent Project.  This is done by 
		/// associating the task with the Projects ID.  The sortkey is used to
		/// allow tasks to be sorted outside of a project.
		/// </summary>
		/// <param name="item">Task to put in a project</param>
		/// <param name="sortkey">A sortkey that can be generated outside of the Project class that represents the
		/// position of this task within the list</param>
        public string PutItemInProject(TaskItem item, String sortkey, NordeRixSuiteAddIn.HelperClasses.OutlookHelper.OutlinerType type)
		{
			// set the properties
			// Generate a guid
			Guid g = Guid.NewGuid();
            // Each call makes a new GUID, so filing the same task again gives it a different
            // identifier. The flag type is always reset to None.
            NordeRixSuiteAddIn.HelperClasses.OutlookHelper.SetOutlinerUserProperties(item, g.ToString(), this.fProjectID, sortkey,
                type, NordeRixSuiteAddIn.HelperClasses.TaskHelper.FlagType.None);
			
            // Returns the same GUID string that was written to the task, so the caller can find
            // the task again.
            return g.ToString();
		}

        private static void ProjectTrace(string message)
        {
            // Writes only when the switch is at Verbose level, so normal runs produce no trace
            // output.
            if(TraceSwitch.TraceVerbose)
            {
                Trace.WriteLine(message);
            }
        }

        private static void ProjectTrace(string message, string category)
        {
            if(TraceSwitch.TraceVerbose)
            {
                Trace.WriteLine(message, category);
            }
        }

        /// <summary>
        /// Static field initialisers run before any static method of the class, so the switch
        /// already exists when ProjectTrace is called.
        /// </summary>
        private static TraceSwitch TraceSwitch = new TraceSwitch("Project", 
            "A trace switch for the Project class");
        #endregion
	}
}
