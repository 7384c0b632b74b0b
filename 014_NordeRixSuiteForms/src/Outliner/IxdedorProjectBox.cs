/*
 * Hosts the Projects view: a tab strip of projects, an outline pad of tasks for the selected
 * project, and a side preview pane that shows either the focused task's notes or its progress. The
 * constructor builds the child controls, wires their events and restores layout, preview mode and
 * last project from per-user registry values, then calls RefreshAll to rebuild the tabs. Selecting
 * a tab opens that project in the pad. Focusing a task saves the previous task's preview edits
 * through SavePreviewInformation and reloads the pane through UpdatePreviewBody. The fields
 * currentTaskEntryID, currentNodeType and currentMode are shared state that most methods read, so
 * the order in which they are updated matters.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.IO;

using Outlook = Microsoft.Office.Interop.Outlook;
using AddIn = NordeRixSuiteAddIn;
using Mapi = Garviria.Mapi;
using Command = Garviria.Common.Command.Command;

using NordeRixSuiteForms.Properties;
using NordeRixSuiteAddIn.HelperClasses;
using Garviria.Data;
using OLXLib;




namespace NordeRixSuiteForms.Outliner
{
	/// <summary>
	/// User control that coordinates the project tabs, the outline pad, the preview panels and the
	/// project menus. It persists the last project, the splitter percentage, the preview mode and
	/// visibility, and the hidden-project filter as per-user registry values.
	/// </summary>
	public class IxdedorProjectBox : System.Windows.Forms.UserControl
	{
        #region Nested classes
        /// <summary>
        /// Pairs an outline command with the toolbar button that runs it, so that Application_Idle
        /// can poll each command's availability and enable or disable the matching button.
        /// </summary>
        private class ToolbarCmd
        {
            public Command	        fCommand;
            public ToolBarButton    fButton;

            public ToolbarCmd(Command command, ToolBarButton button)
            {
                fCommand = command;
                fButton = button;
            }
        }

        #region NotesHashTracker class
        /// <summary>
        /// A class used to keep track of a task item's Notes (ie. Body) field
        /// along with its EntryID.  When a taskItem triggers the Write event,
        /// it may not be modified and thus no reason to update the preview 
        /// panel.
        /// </summary>
        private class NotesHashTracker
        {
            string fEntryID;      // The task's EntryID (item.EntryID)
            byte[] fNotesHash;    // The task's notes are stored in MD5 form.

            /// <summary>
            /// Hashes a string with MD5.
            /// </summary>
            /// <param name="str">The string to be hashed.</param>
            /// <returns>The hashed string as a byte array.</returns>
            public static byte[] HashString(string str)
            {
                //First we need to convert the string into char array.
                char[] temp1 = str.ToCharArray();
            
                //To get byte formate we have to copy each element of char array.
                //in to byte array.But one more main thing to do is that .NET  
                //supports unicode. And every char can take two bytes of memory. 
                //Thats why we r initializing the byte array by double the size  
                //of char array i.e. temp1.Length * 2
                int totbytes = temp1.Length * 2;
                byte[] tempbytes = new byte[totbytes];
                // Copies the raw UTF-16 code units as bytes. For example, "ab" has 2 chars and
                // yields 4 bytes. A null string fails earlier, at ToCharArray, with a
                // NullReferenceException.
                System.Buffer.BlockCopy(temp1, 0, tempbytes,0,totbytes);
                temp1 = null;
            
                // MD5 always returns 16 bytes, so two trackers compare a fixed-size digest instead
                // of whole RTF bodies.
                MD5 encoder = new MD5CryptoServiceProvider();
                byte[] data = encoder.ComputeHash(tempbytes);
                return data;
            }

            /// <summary>
            /// Checks to see if all bytes are equal in the two arrays.
            /// </summary>
            /// <param name="hash1">Hash #1 to check</param>
            /// <param name="hash2">Hash #2 to check</param>
            /// <returns>True if all equal, else false.</returns>
            public static bool NoteHashesEqual(byte[] hash1, byte[] hash2)
            {
                // Arrays of different lengths can never match. A null array throws here rather
                // than comparing as unequal.
                if (hash1.Length != hash2.Length)
                    return false;

                for (int i=0; i<hash1.Length; i++)
                    if (hash1[i]!=hash2[i]) return false;
                return true;
            }

            /// <summary>
            /// Only the digest of the notes is kept, not the text, so each tracker stays small
            /// however long the notes are.
            /// </summary>
            public NotesHashTracker(string entryID, string notes)
            {
                fEntryID = entryID;
                fNotesHash = HashString(notes);
            }

            public string EntryID
            {
                get { return fEntryID; }
            }

            public byte[] NotesHash
            {
                get { return fNotesHash; }
            }

            /// <summary>
            /// ArrayList.Contains on fNotesHashTrackerList depends on this override. Two trackers
            /// are equal only when both the EntryID and every byte of the notes digest match.
            /// </summary>
            public override bool Equals(object obj)
            {
                NotesHashTracker hashTracker = obj as NotesHashTracker;
                if (hashTracker != null)
                {
                    if (this.fEntryID == hashTracker.EntryID &&
                        NoteHashesEqual(this.fNotesHash, hashTracker.NotesHash))
                            return true;
                    else
                        return false;
                }

                // For any object that is not a tracker, this falls back to the default reference
                // comparison.
                return base.Equals(obj);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }
        #endregion

        #endregion
        #region Constants
        private const string APPNAME = "NordeRix Suite - Projects";

	    /// <summary>
	    /// WndProc compares each incoming message id against this value to answer the testing
	    /// request.
	    /// </summary>
	    const uint s_msgNordeRixTesting		= 0;
		#endregion
        #region Statics
        /// <summary>
        /// Leaf and Internal decide which progress panel is shown and whether progress edits are
        /// written back. None is ignored when fProjectPad_TaskSelectionChanged decides whether to
        /// swap panels.
        /// </summary>
        public enum NodeType { None, Internal, Leaf };
        /// <summary>
        /// Stored in the registry as an int under "PreviewModeInProjects". Notes is 0, which is
        /// also the registry default, and Progress is 1.
        /// </summary>
        public enum PreviewMode { Notes, Progress };
        #endregion
		#region Member Variables
		/// <summary>
		/// Width of the project panel as a whole percentage of panelProjectParent. It is reapplied
		/// on resize and recomputed whenever the splitter moves.
		/// </summary>
		int					fPercentProject;

		private System.Windows.Forms.Panel		panelProjectParent;
		private System.Windows.Forms.Panel		panelProject;
		private ArrayList  fNotesHashTrackerList = new ArrayList(); // Array of NotesHashTracker

        private System.Windows.Forms.ToolBarButton btnLeft;
        private System.Windows.Forms.ToolBarButton btnRight;
        private System.Windows.Forms.ToolBarButton btnUp;
        private System.Windows.Forms.ToolBarButton btnDown;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolBarButton btnSep5;
        private System.Windows.Forms.ToolBar toolbarTaskSpecific;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabControl fTabs;
        private IxdedorProject fProjectPad;
        private ContextMenu mnuPopup;
        private MenuItem mnuDelete;
        private MenuItem mnuRename;
        private MenuItem mnuHide;
        private MenuItem mnuShowHidden;
        private MenuItem mnuUnhide;
        private MenuItem menuItem2;
        private MenuItem mnuAddTasks;
        private MenuItem menuItem1;
        private Label lblClickHere;
        /// <summary>
        /// Client point of the last right-click on the tabs, captured in fTabs_MouseDown.
        /// mnuPopup_Popup has no position of its own, so it reads this point to find the clicked
        /// tab.
        /// </summary>
        private Point fRightClickPoint;
        private MenuItem mnuCreate;
        /// <summary>
        /// Fires every 1000 ms while a drag hovers over a tab, and switches the selection to the
        /// hovered tab.
        /// </summary>
        private Timer timerDragHover;
        /// <summary>
        /// EntryID of the focused outline task. An empty string means nothing is focused, and
        /// SavePreviewInformation returns early in that case.
        /// </summary>
        private string currentTaskEntryID = "";
        /// <summary>
        /// While true, Tabs_SelectedIndexChanged does nothing. It stays true during construction
        /// and while RefreshAll clears and refills the tabs, because clearing the tabs raises index
        /// changes that must not open projects.
        /// </summary>
        private bool fIgnoreIndexChange = true;
        /// <summary>
        /// Node type of the task the preview currently shows. SavePreviewInformation reads it to
        /// decide whether progress values are written back, so it must still describe the old task
        /// when a save runs.
        /// </summary>
        private NodeType currentNodeType = NodeType.None;
        private PreviewMode currentMode;                // Current preview mode (notes, progress)
        private ProjectPreviewNotes fPreviewNotes;
        private ProjectPreviewProgressLeaf fPreviewProgressLeaf;
        private ProjectPreviewProgressInternalNode fPreviewProgressInternal;
        /// <summary>
        /// Built by InitializeToolbarEventHandlers. Only Application_Idle reads it, to refresh
        /// button enabled states; button clicks build their own commands.
        /// </summary>
        private ToolbarCmd[] fProjectCommands;
		private ProjectList	fProjectList;
		/// <summary>
		/// Tab under the cursor during the current drag. It is null when the cursor is over no tab.
		/// </summary>
		private TabPage hoverPage;
		/// <summary>
		/// Whether hidden projects get tabs. It is loaded from and saved to "ShowHiddenProjects".
		/// </summary>
		private bool fShowHidden;
        private Panel panelProjectSelection;
        private Label labelCurrentProject;
        private ProjectCombo comboProject;
        private ToolBarButton btnSep6;
        private ToolBarButton btnShowHidePreview;
        private Splitter splitter1;
        private Panel panelPreview;
        private Button btnNotes;
        private Button btnProgress;
        private Panel panelPreviewHeader;
        private Panel panelPreviewBody;
        private MenuItem menuItem6;
        private MenuItem menuItem9;
        private MenuItem menuItem11;
        private MenuItem menuItem13;
        private Label labelProjectTools;
        private ContextMenu cmProjectTools;
        private MenuItem miCreate;
        private MenuItem miRename;
        private MenuItem miDelete;
        private MenuItem miShowHidden;
        private MenuItem miHide;
        private MenuItem miSaveTemplate;
        private MenuItem miFieldChooser;
        private MenuItem miAddExisting;
        private MenuItem miShow;
        private MenuItem menuItem3;
        private MenuItem miExportToExcel;
        private Panel panel1;
        #endregion

		/// <summary>
		/// If the license check fails, the constructor returns before InitializeComponent, so none
		/// of the child controls or fields are created. Otherwise the order below matters: the pad
		/// and previews must exist before RefreshAll and ResetPreview use them.
		/// </summary>
		public IxdedorProjectBox()
		{
		    try
		    {
                // License check - ensure the user has access to this part of the application
                AddIn.HelperClasses.ProductHelper.Product[] products = { AddIn.HelperClasses.ProductHelper.Product.NordeRixOutlook, AddIn.HelperClasses.ProductHelper.Product.ProjectsPlus };
                // Switches Outlook back to the Tasks folder and leaves this control empty when the
                // user has neither product.
                if (!AddIn.HelperClasses.ProductHelper.CheckAccessRights(products))
                {
                    AddIn.Connect.SwitchFolders(AddIn.Connect.Folder.Inbox);
                    return;
                }
                
                // Mark that we are not ready to receive index changed events yet since we are not initializing.
                fIgnoreIndexChange = true;

                //
                // Required for Windows Form Designer support
                //
                InitializeComponent();
			
                // The outline pad is built in code rather than in the designer and is docked to
                // fill panelProject.
                fProjectPad = new IxdedorProject	();
                fProjectPad.BackColor	= SystemColors.InactiveCaptionText;
                fProjectPad.Dock		= DockStyle.Fill;
                fProjectPad.Location	= new Point(0, 0);
                fProjectPad.Name		= "fProjectPad";
                fProjectPad.Size		= new Size(600, 438);
                fProjectPad.TabIndex	= 2;
                // Selection, opening and external-change events from the pad drive the preview
                // pane through the handlers in the Project Event Handling region.
                fProjectPad.TaskSelectionChanged += new IxdedorProject.TaskSelectionChangedDelegate(fProjectPad_TaskSelectionChanged);
                fProjectPad.OpeningTask += new IxdedorProject.OpeningTaskDelegate(fProjectPad_OpeningTask);
                fProjectPad.TaskChangedOutsideOfProjects += new IxdedorProject.TaskChangedOutsideOfProjectsDelegate(fProjectPad_TaskChangedOutsideOfProjects);
                panelProject.Controls.Add(fProjectPad);

                comboProject = new ProjectCombo();
                comboProject.Location = new Point(100, 10);
                comboProject.Name = "comboProject";
                comboProject.ShowHidden = false;
                comboProject.Size = new Size(200, 40);
                comboProject.TabIndex = 8;
                panelProjectSelection.Controls.Add(comboProject);

                // Both preview panels receive this control, so they can call back into members
                // such as SetCurrentTaskPercentCompleteProperty and the work timer methods.
                fPreviewNotes = new ProjectPreviewNotes(this);
                fPreviewNotes.Dock = DockStyle.Fill;

                fPreviewProgressLeaf = new ProjectPreviewProgressLeaf(this);
                fPreviewProgressLeaf.Dock = DockStyle.Fill;
                // The leaf and internal progress panels both route their email-report request to
                // the same EmailReport method.
                fPreviewProgressLeaf.EmailReportEvent += new ProjectPreviewProgressLeaf.EmailReportDelegate(EmailReport);

                fPreviewProgressInternal = new ProjectPreviewProgressInternalNode();
                fPreviewProgressInternal.Dock = DockStyle.Fill;
                fPreviewProgressInternal.EmailReportEvent += new ProjectPreviewProgressInternalNode.EmailReportDelegate(EmailReport);

                // Adding, changing or deleting a project all map to one handler that rebuilds
                // every tab.
                fProjectList = new ProjectList();
                fProjectList.ProjectAdded += new ProjectList.ProjectAddedDelegate(fProjectList_ListChanged);
                fProjectList.ProjectChanged += new ProjectList.ProjectChangedDelegate(fProjectList_ListChanged);
                fProjectList.ProjectDeleted += new ProjectList.ProjectDeletedDelegate(fProjectList_ListChanged);

                // Get ready for initial setup
                comboProject.Initialize();
                // Subscribed after Initialize, so that initializing the combo does not trigger a
                // project switch.
                comboProject.ProjectChanged += new ProjectCombo.ProjectChangedEventHandler(comboProject_ProjectChanged);
                fProjectPad.Initialize(false);

                fTabs.ImageList = NordeRixSuiteAddIn.Images.ToolbarImages.SmallImages;
                // Application_Idle runs on every idle cycle to keep the toolbar buttons' enabled
                // states current. Cleanup and Application_Idle itself unsubscribe it.
                Application.Idle += new EventHandler(Application_Idle);
			
                InitializeToolbar();

                // We're finished so go ahead and resume index changed events
                fIgnoreIndexChange = false;

                // Get the splitter setting from the registry.  Make sure that this is called after the InitializeComponent() above
                fPercentProject = NordeRixSuiteAddIn.HelperClasses.RegistryHelper.GetIntUserValue("SplitterInProjects", 75);
                // For example, a stored value of 75 and a parent 800 pixels wide give a project
                // panel 600 pixels wide.
                panelProject.Width = fPercentProject * panelProjectParent.Width / 100;

                // No mode is active yet
                currentMode = (PreviewMode)(-1);
                // currentMode was just set to -1, which matches neither case in ChangePreviewMode,
                // so no button color is reset on this first call. The stored mode defaults to 0,
                // which is Notes.
                this.ResetPreview((PreviewMode)AddIn.HelperClasses.RegistryHelper.GetIntUserValue("PreviewModeInProjects", 0));

                // Builds the tabs and selects the last-used project, which in turn loads it into
                // the pad.
                RefreshAll();

		    }
		    catch(Exception ex)
		    {
                ShowUnhandledException(ex, "An unexpected error occurred creating the Projects view. Please shutdown Outlook and restart.");
		        // The error is reported and then rethrown, so whoever is creating the view also
		        // sees the failure.
		        throw;
		    }
		}

        #region public methods acting on current project
        /// <summary>
        /// Called by the preview panels to push a new percent-complete value onto the focused
        /// outline node.
        /// </summary>
        public void SetCurrentTaskPercentCompleteProperty(int percentComplete)
        {
            fProjectPad.SetPercentCompleteForFocusedNode(percentComplete);
        }

	    /// <summary>
	    /// The pending preview edits are saved first, so the item is reopened with them already
	    /// applied. The start time is stored in UTC and read back by StopActualWorkTimer.
	    /// </summary>
	    public void StartActualWorkTimer()
	    {
            // Update the preview panel
            this.SavePreviewInformation();

	        Outlook.TaskItem taskItem = null;
	        try
            {
                // Set the start date/time when the timer is started
                taskItem = fProjectPad.GetTaskFromEntryID(currentTaskEntryID);
	            // A non-null start stamp is what UpdatePreviewBody uses to show Stop as enabled
	            // and Start as disabled.
	            AddIn.HelperClasses.OutlookHelper.SetDateTimeUserProperty(taskItem, Mapi.MapiFields.Field_QuadeLin_ActualWorkStartTime, DateTime.UtcNow);
                taskItem.Save();
	        }
	        finally
	        {
	            AddIn.Connect.CleanlyReleaseComObject(taskItem);
	        }
            // Refreshing the pane makes the Start and Stop buttons reflect the new stamp.
            this.UpdatePreviewBody();
	    }

        /// <summary>
        /// Adds the whole minutes elapsed since StartActualWorkTimer to the task's ActualWork, then
        /// clears the stamp. When no start stamp exists, nothing is changed or saved.
        /// </summary>
        public void StopActualWorkTimer()
        {
            // Update the preview panel
            this.SavePreviewInformation();

            Outlook.TaskItem taskItem = null;
            try
            {
                // Get the amount of minutes this item was worked on
                taskItem = fProjectPad.GetTaskFromEntryID(currentTaskEntryID);
                DateTime startTime = AddIn.HelperClasses.OutlookHelper.GetDateTimeUserProperty(taskItem, Mapi.MapiFields.Field_QuadeLin_ActualWorkStartTime, AddIn.HelperClasses.OutlookHelper.NULL_DATE);
                if (!startTime.Equals(AddIn.HelperClasses.OutlookHelper.NULL_DATE))
                {
                    DateTime stopTime = DateTime.UtcNow;

                    TimeSpan elapsedTime = stopTime.Subtract(startTime);

                    // The cast truncates. For example, a start at 10:00:00 and a stop at 11:30:40
                    // give 90.67 minutes, so 90 minutes are added.
                    int minutes = (int)elapsedTime.TotalMinutes;

                    // Update the completion time adding the new completion minutes.  Invalidate the date so that the parent will query for a 
                    // new start time when querying for actual work start time
                    taskItem.ActualWork = taskItem.ActualWork + minutes;
                    AddIn.HelperClasses.OutlookHelper.SetDateTimeUserProperty(taskItem, Mapi.MapiFields.Field_QuadeLin_ActualWorkStartTime, AddIn.HelperClasses.OutlookHelper.NULL_DATE);
                    taskItem.Save();
                }
            }
            finally
            {
                AddIn.Connect.CleanlyReleaseComObject(taskItem);
            }
            // With the stamp reset to NULL_DATE, the refreshed pane enables Start again and
            // disables Stop.
            this.UpdatePreviewBody();
        }
        #endregion

        /// <summary>
        /// Same roll-up as the full overload, but the red, yellow and green flag counts are
        /// discarded.
        /// </summary>
        public void GetRollUpInformation(ArrayList entryIDs, ArrayList notStartedLeafIDs, ArrayList inProgressLeafIDs, ArrayList completeLeafIDs,
            out int actualWork, out int estimatedWork)
        {
            int redCount = 0;
            int yellowCount = 0;
            int greenCount = 0;
            GetRollUpInformation(entryIDs, notStartedLeafIDs, inProgressLeafIDs, completeLeafIDs,
                out actualWork, out estimatedWork, out redCount, out yellowCount, out greenCount);
        }

        /// <summary>
        /// Sums actual and estimated work over the tasks in entryIDs and counts their red, yellow
        /// and green flags. As a side effect, it adds each task that appears in one of the three
        /// status lists to fPreviewProgressInternal's task tree, so callers clear that tree first
        /// when they want a fresh view.
        /// </summary>
        public void GetRollUpInformation(ArrayList entryIDs, ArrayList notStartedLeafIDs, ArrayList inProgressLeafIDs, ArrayList completeLeafIDs,
            out int actualWork, out int estimatedWork, out int redCount, out int yellowCount, out int greenCount)
        {
            actualWork = 0;
            estimatedWork = 0;
            redCount = 0;
            yellowCount = 0;
            greenCount = 0;

            try
            {
                // Use an SQL query to retrieve all the appropriate tasks based on entry ID
                // Since SQL 2000 has a 1024 parameter limit, split up into multiple queries if necessary
                SqlQueryWithParameters query = new SqlQueryWithParameters();
                // IDs go to the query in batches of at most 10. For example, 23 IDs make batches
                // of 10, 10 and 3, because the last GetRange takes only Count - i items.
                for (int i = 0; i < entryIDs.Count; i = i + 10)
                {
                    ArrayList params1;
                    if ((i + 10) > entryIDs.Count)
                        params1 = entryIDs.GetRange(i, entryIDs.Count - i);
                    else
                        params1 = entryIDs.GetRange(i, 10);
                    AddIn.HelperClasses.QueryHelper.GetProjectTasksWhereEntryIDs((string[])params1.ToArray(typeof(string)), out query);

                    // Each batch's result set is summed into the running totals before the next
                    // batch is queried.
                    RowCollection rowCollection = fProjectPad.GetResultsetFromQuery(query);

                    foreach (Row row in rowCollection)
                    {
                        // A missing field reads as 0, so a task without work values adds nothing
                        // to either total.
                        actualWork = actualWork + row.GetField(Mapi.MapiFields.Field_Task_ActualWork, 0);
                        estimatedWork = estimatedWork + row.GetField(Mapi.MapiFields.Field_Task_TotalWork, 0);
                        string subject = row.GetField(Mapi.MapiFields.Field_PR_SUBJECT, "");
                        string senderName = row.GetField(Mapi.MapiFields.Field_PR_SENDER_NAME, "");
                        string entryID = AddIn.HelperClasses.OutlookHelper.GetGlobalStringEntryID(row);
                        string assignee = row.GetField(Mapi.MapiFields.Field_PR_DISPLAY_TO, "");
                        Outlook.OlTaskStatus status = (Outlook.OlTaskStatus)row.GetField(Mapi.MapiFields.Field_Task_Status, 0);
                        // The flag field is read as a double and converted to int before the enum
                        // cast. A missing value becomes 0.
                        AddIn.HelperClasses.TaskHelper.FlagType flag = (AddIn.HelperClasses.TaskHelper.FlagType)(int)(double)row.GetField(Mapi.MapiFields.Field_QuadeLin_FLAG, 0d);
                        // An empty display-to field is treated as the user's own task, and
                        // anything else as a delegated task. The result feeds the status icon
                        // choice.
                        Outlook.OlTaskOwnership ownership = (assignee == "") ? Outlook.OlTaskOwnership.olOwnTask : Outlook.OlTaskOwnership.olDelegatedTask;
                        AddIn.Images.ToolbarImages.ImageIndex imageIndex = AddIn.HelperClasses.TaskHelper.StatusImage(status, ownership);
                        // Each row goes into at most one section, checked in the order not
                        // started, in progress, complete. The first list that contains the EntryID
                        // wins.
                        if (notStartedLeafIDs.Contains(entryID))
                        {
                            DateTime date = row.GetField(Mapi.MapiFields.Field_Task_DateDue, AddIn.HelperClasses.OutlookHelper.NULL_DATE);
                            fPreviewProgressInternal.AddNotStartedTask(imageIndex, subject, date, senderName);
                        }
                        else if (inProgressLeafIDs.Contains(entryID))
                        {
                            DateTime date = row.GetField(Mapi.MapiFields.Field_Task_DateDue, AddIn.HelperClasses.OutlookHelper.NULL_DATE);
                            fPreviewProgressInternal.AddInProgressTask(imageIndex, subject, date, senderName);
                        }
                        else if (completeLeafIDs.Contains(entryID))
                        {
                            // Completed tasks are listed with their completion date, while the
                            // other two sections use the due date.
                            DateTime date = AddIn.HelperClasses.OutlookHelper.GetTaskDateCompleted(row);
                            fPreviewProgressInternal.AddCompleteTask(imageIndex, subject, date, senderName);
                        }
                        // Flags are counted for every returned row, whether or not it belongs to
                        // any status list.
                        if (flag == AddIn.HelperClasses.TaskHelper.FlagType.Red)
                            redCount += 1;
                        else if (flag == AddIn.HelperClasses.TaskHelper.FlagType.Yellow)
                            yellowCount += 1;
                        else if (flag == AddIn.HelperClasses.TaskHelper.FlagType.Green)
                            greenCount += 1;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is reported and not rethrown, so the out values keep whatever totals
                // had been summed before the failure.
                ShowUnhandledException(ex, "An unexpected error occured while calculating the rolled-up task information");
            }
        }

        /// <summary>
        /// Called when a new task is selected and its preview is pushed. Also called when the Form is closed.
        /// </summary>
        public void SavePreviewInformation()
        {
            // With no focused task there is nothing to save. This is the case during construction,
            // when currentTaskEntryID is still empty.
            if (this.currentTaskEntryID == null || this.currentTaskEntryID == "")
                return;

            Outlook.TaskItem item = null;
            try
            {
                // A task that can no longer be resolved leaves item null, and the save is skipped
                // silently.
                try { item = fProjectPad.GetTaskFromEntryID(currentTaskEntryID); }
                catch { }		// do nothing if the task item no longer exists
                if (item != null)
                {
                    switch (this.currentMode)
                    {
                        case PreviewMode.Notes:
                            // Notes are written only if the editor reports a change, so just
                            // viewing a task never rewrites its body.
                            if (fPreviewNotes.RichTextChanged)
                            {
                                string entryID = item.EntryID;
                                // Trailing NUL characters are stripped before writing.
                                // UpdatePreviewBody applies the same trim when it compares, so the
                                // saved text and the editor text match.
                                string curNotes = fPreviewNotes.RichText.TrimEnd('\0');

                                // The body is written by EntryID through the helper, not through
                                // the TaskItem resolved above.
                                OutlookHelper.SetRTFBody(entryID, curNotes);
                                
                                // Add this task to our hash tracker list, in order to have our OnWriteHookedTaskItem event ignore it.
                                this.fNotesHashTrackerList.Add(new NotesHashTracker(entryID, curNotes));
                            }
                            break;
                        case PreviewMode.Progress:
                            // Only leaf tasks have editable progress. Internal nodes show
                            // rolled-up figures that are not written back.
                            if (this.currentNodeType == NodeType.Leaf)
                            {
                                // Out-of-range values are skipped and the item keeps its stored
                                // value. For example, 150 or -1 for percent complete leaves
                                // PercentComplete unchanged.
                                if (fPreviewProgressLeaf.PercentComplete >= 0 && fPreviewProgressLeaf.PercentComplete <= 100)
                                    item.PercentComplete = fPreviewProgressLeaf.PercentComplete;
                                if (fPreviewProgressLeaf.ActualWork >= 0)
                                    item.ActualWork = fPreviewProgressLeaf.ActualWork;
                                if (fPreviewProgressLeaf.EstimatedWork >= 0)
                                    item.TotalWork = fPreviewProgressLeaf.EstimatedWork;
                                // The item is saved for every leaf in Progress mode, even when all
                                // three values were skipped.
                                item.Save();
                            }
                            break;
                    }					
                }
            }
            catch(Exception ex)
            {
            	ShowUnhandledException(ex, "An unexpected error occured while saving the preview information.");
            }
            finally
            {
                // The COM reference is released on every path, including after an exception.
                if (item != null)
                {
                    AddIn.Connect.CleanlyReleaseComObject(item);
                    item = null;				
                }
            }
        }
		#region Cleanup
		/// <summary>
		/// Each step has its own try, so a failure in one step does not stop the others. This
		/// method can run from both Dispose and the WM_DESTROY branch of WndProc.
		/// </summary>
		void Cleanup()
		{
			try
			{
				// Saving first keeps in-progress notes or progress edits when the view closes.
				SavePreviewInformation();
			}
			catch
			{}

			try
			{		
				Application.Idle -= new EventHandler(Application_Idle);
			}
			catch
			{}
			
			try
			{
                // Releases the project list's resources.
                fProjectList.Close();
			}
			catch
			{}
		}

		/// <summary>
		/// Cleanup runs only on the disposing path, after the designer components are disposed, and
		/// any exception it throws is swallowed so base.Dispose always runs.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
			
				try
				{		
					Cleanup();
				}
				catch
				{}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region WndProc --- TESTING ONLY --- UI Spy support
		/// <summary>
		/// Handles one private testing message and otherwise passes every message on to the base
		/// class.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			// For the testing message, the control writes a text description of its layout into
			// the window whose handle arrives in WParam, returns 1, and does not call
			// base.WndProc.
			if ((uint)m.Msg == s_msgNordeRixTesting)
			{
				string s = this.GetXml ();
				// The receiving window's text becomes the layout string built by GetXml.
				Win32.SetWindowText(m.WParam, s); 
				m.Result =  (IntPtr)1;
				return;
			}  
			else if (m.Msg == Win32.WM_DESTROY)
			{
				try
				{		
					// Cleanup runs when the window is destroyed, and then the message still falls
					// through to base.WndProc.
					Cleanup();
				}
				catch
				{}
			}

			base.WndProc(ref m);
		}

		/// <summary>
		/// Builds an XML-like listing of each toolbar button and each project tab with its position
		/// and size, writes it to the trace output and returns it.
		/// </summary>
		string GetXml()
		{
			string s = "<NordeRix WindowID=\"ProjectPage\" > \r\n";
			s += string.Format("\t<Buttons Count={0} > \r\n", toolbarTaskSpecific.Buttons.Count.ToString());
			for(int j = 0; j < toolbarTaskSpecific.Buttons.Count; j++)
			{
				// Button rectangles are converted to screen coordinates here.
				Rectangle r = toolbarTaskSpecific.RectangleToScreen(toolbarTaskSpecific.Buttons[j].Rectangle);
				s += string.Format("\t\t<{0} X=\"{1}\" Y=\"{2}\" Width=\"{3}\" Height=\"{4}\"/>\r\n", r.ToString(), r.X, r.Y, r.Width, r.Height);
			}
			s += "<\t/Buttons>\r\n";

			s += string.Format("\t<Tabs Count={0} >\r\n", this.fTabs.TabPages.Count.ToString());
			for (int k = 0; k < this.fTabs.TabPages.Count; k++)
			{
				// Tab rectangles come from GetTabRect and are not converted, so they stay relative
				// to the tab control.
				Rectangle r = fTabs.GetTabRect(k);
				s += string.Format("\t\t<{0} X=\"{1}\" Y=\"{2}\" Width=\"{3}\" Height=\"{4}\"/>\r\n", r.ToString(), r.X, r.Y, r.Width, r.Height);
			}
			s += "<\t/Tabs>\r\n";
			s += "</NordeRix>";

			Trace.WriteLine(s);
			return s;
		}
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.toolbarTaskSpecific = new System.Windows.Forms.ToolBar();
            this.btnSep5 = new System.Windows.Forms.ToolBarButton();
            this.btnLeft = new System.Windows.Forms.ToolBarButton();
            this.btnRight = new System.Windows.Forms.ToolBarButton();
            this.btnUp = new System.Windows.Forms.ToolBarButton();
            this.btnDown = new System.Windows.Forms.ToolBarButton();
            this.btnSep6 = new System.Windows.Forms.ToolBarButton();
            this.btnShowHidePreview = new System.Windows.Forms.ToolBarButton();
            this.panelProjectParent = new System.Windows.Forms.Panel();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.panelProject = new System.Windows.Forms.Panel();
            this.lblClickHere = new System.Windows.Forms.Label();
            this.fTabs = new System.Windows.Forms.TabControl();
            this.mnuPopup = new System.Windows.Forms.ContextMenu();
            this.mnuCreate = new System.Windows.Forms.MenuItem();
            this.mnuAddTasks = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.mnuDelete = new System.Windows.Forms.MenuItem();
            this.mnuRename = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.mnuHide = new System.Windows.Forms.MenuItem();
            this.mnuUnhide = new System.Windows.Forms.MenuItem();
            this.mnuShowHidden = new System.Windows.Forms.MenuItem();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.panelPreview = new System.Windows.Forms.Panel();
            this.panelPreviewBody = new System.Windows.Forms.Panel();
            this.panelPreviewHeader = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnNotes = new System.Windows.Forms.Button();
            this.btnProgress = new System.Windows.Forms.Button();
            this.labelCurrentProject = new System.Windows.Forms.Label();
            this.timerDragHover = new System.Windows.Forms.Timer(this.components);
            this.panelProjectSelection = new System.Windows.Forms.Panel();
            this.labelProjectTools = new System.Windows.Forms.Label();
            this.cmProjectTools = new System.Windows.Forms.ContextMenu();
            this.miCreate = new System.Windows.Forms.MenuItem();
            this.miRename = new System.Windows.Forms.MenuItem();
            this.miDelete = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.miShowHidden = new System.Windows.Forms.MenuItem();
            this.miShow = new System.Windows.Forms.MenuItem();
            this.miHide = new System.Windows.Forms.MenuItem();
            this.menuItem9 = new System.Windows.Forms.MenuItem();
            this.miSaveTemplate = new System.Windows.Forms.MenuItem();
            this.menuItem11 = new System.Windows.Forms.MenuItem();
            this.miFieldChooser = new System.Windows.Forms.MenuItem();
            this.menuItem13 = new System.Windows.Forms.MenuItem();
            this.miAddExisting = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.miExportToExcel = new System.Windows.Forms.MenuItem();
            this.panelProjectParent.SuspendLayout();
            this.panelProject.SuspendLayout();
            this.fTabs.SuspendLayout();
            this.panelPreview.SuspendLayout();
            this.panelPreviewHeader.SuspendLayout();
            this.panelProjectSelection.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolbarTaskSpecific
            // 
            this.toolbarTaskSpecific.AccessibleName = "IxdedorProjectBoxToolbar";
            this.toolbarTaskSpecific.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.toolbarTaskSpecific.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.btnSep5,
            this.btnLeft,
            this.btnRight,
            this.btnUp,
            this.btnDown,
            this.btnSep6,
            this.btnShowHidePreview});
            this.toolbarTaskSpecific.Divider = false;
            this.toolbarTaskSpecific.Dock = System.Windows.Forms.DockStyle.None;
            this.toolbarTaskSpecific.DropDownArrows = true;
            this.toolbarTaskSpecific.Location = new System.Drawing.Point(384, 8);
            this.toolbarTaskSpecific.Name = "toolbarTaskSpecific";
            this.toolbarTaskSpecific.ShowToolTips = true;
            this.toolbarTaskSpecific.Size = new System.Drawing.Size(176, 26);
            this.toolbarTaskSpecific.TabIndex = 1;
            this.toolbarTaskSpecific.TabStop = true;
            this.toolbarTaskSpecific.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
            this.toolbarTaskSpecific.Wrappable = false;
            this.toolbarTaskSpecific.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.ToolbarTaskSpecific_ButtonClick);
            // 
            // btnSep5
            // 
            this.btnSep5.Name = "btnSep5";
            this.btnSep5.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // btnLeft
            // 
            this.btnLeft.ImageIndex = 15;
            this.btnLeft.Name = "btnLeft";
            this.btnLeft.ToolTipText = "Outdent Branch";
            // 
            // btnRight
            // 
            this.btnRight.ImageIndex = 16;
            this.btnRight.Name = "btnRight";
            this.btnRight.ToolTipText = "Indent Branch";
            // 
            // btnUp
            // 
            this.btnUp.ImageIndex = 19;
            this.btnUp.Name = "btnUp";
            this.btnUp.ToolTipText = "Move Branch Up";
            // 
            // btnDown
            // 
            this.btnDown.ImageIndex = 20;
            this.btnDown.Name = "btnDown";
            this.btnDown.ToolTipText = "Move Branch Down";
            // 
            // btnSep6
            // 
            this.btnSep6.Name = "btnSep6";
            this.btnSep6.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // btnShowHidePreview
            // 
            this.btnShowHidePreview.Name = "btnShowHidePreview";
            this.btnShowHidePreview.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.btnShowHidePreview.ToolTipText = "Show/Hide Preview";
            // 
            // panelProjectParent
            // 
            this.panelProjectParent.AutoScroll = true;
            this.panelProjectParent.Controls.Add(this.splitter1);
            this.panelProjectParent.Controls.Add(this.panelProject);
            this.panelProjectParent.Controls.Add(this.panelPreview);
            this.panelProjectParent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelProjectParent.Location = new System.Drawing.Point(1, 41);
            this.panelProjectParent.Name = "panelProjectParent";
            this.panelProjectParent.Size = new System.Drawing.Size(830, 470);
            this.panelProjectParent.TabIndex = 0;
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(600, 0);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 470);
            this.splitter1.TabIndex = 6;
            this.splitter1.TabStop = false;
            this.splitter1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitter1_SplitterMoved);
            // 
            // panelProject
            // 
            this.panelProject.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panelProject.Controls.Add(this.lblClickHere);
            this.panelProject.Controls.Add(this.fTabs);
            this.panelProject.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelProject.Location = new System.Drawing.Point(0, 0);
            this.panelProject.Name = "panelProject";
            this.panelProject.Size = new System.Drawing.Size(600, 470);
            this.panelProject.TabIndex = 5;
            // 
            // lblClickHere
            // 
            this.lblClickHere.BackColor = System.Drawing.SystemColors.Window;
            this.lblClickHere.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblClickHere.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.lblClickHere.Location = new System.Drawing.Point(0, 0);
            this.lblClickHere.Name = "lblClickHere";
            this.lblClickHere.Size = new System.Drawing.Size(596, 442);
            this.lblClickHere.TabIndex = 3;
            this.lblClickHere.Text = "Click here to create a new project";
            this.lblClickHere.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblClickHere.Click += new System.EventHandler(this.lblClickHere_Click);
            // 
            // fTabs
            // 
            this.fTabs.AccessibleName = "ProjectTabs";
            this.fTabs.Alignment = System.Windows.Forms.TabAlignment.Bottom;
            this.fTabs.AllowDrop = true;
            this.fTabs.ContextMenu = this.mnuPopup;
            this.fTabs.Controls.Add(this.tabPage1);
            this.fTabs.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.fTabs.HotTrack = true;
            this.fTabs.Location = new System.Drawing.Point(0, 442);
            this.fTabs.Name = "fTabs";
            this.fTabs.SelectedIndex = 0;
            this.fTabs.ShowToolTips = true;
            this.fTabs.Size = new System.Drawing.Size(596, 24);
            this.fTabs.TabIndex = 6;
            this.fTabs.DragOver += new System.Windows.Forms.DragEventHandler(this.fTabs_DragOver);
            this.fTabs.DragDrop += new System.Windows.Forms.DragEventHandler(this.fTabs_DragDrop);
            this.fTabs.MouseDown += new System.Windows.Forms.MouseEventHandler(this.fTabs_MouseDown);
            this.fTabs.DragLeave += new System.EventHandler(this.fTabs_DragLeave);
            this.fTabs.DragEnter += new System.Windows.Forms.DragEventHandler(this.fTabs_DragEnter);
            this.fTabs.SelectedIndexChanged += new System.EventHandler(this.Tabs_SelectedIndexChanged);
            // 
            // mnuPopup
            // 
            this.mnuPopup.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuCreate,
            this.mnuAddTasks,
            this.menuItem2,
            this.mnuDelete,
            this.mnuRename,
            this.menuItem1,
            this.mnuHide,
            this.mnuUnhide,
            this.mnuShowHidden});
            this.mnuPopup.Popup += new System.EventHandler(this.mnuPopup_Popup);
            // 
            // mnuCreate
            // 
            this.mnuCreate.Index = 0;
            this.mnuCreate.Text = "&Create New Project";
            this.mnuCreate.Click += new System.EventHandler(this.mnuCreate_Click);
            // 
            // mnuAddTasks
            // 
            this.mnuAddTasks.Index = 1;
            this.mnuAddTasks.Text = "&Add Existing Tasks to Project";
            this.mnuAddTasks.Click += new System.EventHandler(this.mnuAddTasks_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 2;
            this.menuItem2.Text = "-";
            // 
            // mnuDelete
            // 
            this.mnuDelete.Index = 3;
            this.mnuDelete.Text = "&Delete Project";
            this.mnuDelete.Click += new System.EventHandler(this.mnuDelete_Click);
            // 
            // mnuRename
            // 
            this.mnuRename.Index = 4;
            this.mnuRename.Text = "&Rename Project";
            this.mnuRename.Click += new System.EventHandler(this.mnuRename_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 5;
            this.menuItem1.Text = "-";
            // 
            // mnuHide
            // 
            this.mnuHide.Index = 6;
            this.mnuHide.Text = "&Hide Project";
            this.mnuHide.Click += new System.EventHandler(this.mnuHide_Click);
            // 
            // mnuUnhide
            // 
            this.mnuUnhide.Index = 7;
            this.mnuUnhide.Text = "&Unhide Project";
            this.mnuUnhide.Click += new System.EventHandler(this.mnuUnhide_Click);
            // 
            // mnuShowHidden
            // 
            this.mnuShowHidden.Index = 8;
            this.mnuShowHidden.Text = "&Show Hidden Projects";
            this.mnuShowHidden.Click += new System.EventHandler(this.mnuShowHidden_Click);
            // 
            // tabPage1
            // 
            this.tabPage1.Location = new System.Drawing.Point(4, 4);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(588, 0);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Small Projects";
            // 
            // panelPreview
            // 
            this.panelPreview.AutoScroll = true;
            this.panelPreview.AutoScrollMinSize = new System.Drawing.Size(228, 0);
            this.panelPreview.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(233)))), ((int)(((byte)(233)))));
            this.panelPreview.Controls.Add(this.panelPreviewBody);
            this.panelPreview.Controls.Add(this.panelPreviewHeader);
            this.panelPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelPreview.Location = new System.Drawing.Point(0, 0);
            this.panelPreview.Name = "panelPreview";
            this.panelPreview.Padding = new System.Windows.Forms.Padding(12, 0, 8, 12);
            this.panelPreview.Size = new System.Drawing.Size(830, 470);
            this.panelPreview.TabIndex = 7;
            // 
            // panelPreviewBody
            // 
            this.panelPreviewBody.AutoScroll = true;
            this.panelPreviewBody.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(233)))), ((int)(((byte)(233)))));
            this.panelPreviewBody.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelPreviewBody.Location = new System.Drawing.Point(12, 40);
            this.panelPreviewBody.Name = "panelPreviewBody";
            this.panelPreviewBody.Size = new System.Drawing.Size(810, 418);
            this.panelPreviewBody.TabIndex = 4;
            // 
            // panelPreviewHeader
            // 
            this.panelPreviewHeader.Controls.Add(this.panel1);
            this.panelPreviewHeader.Controls.Add(this.btnNotes);
            this.panelPreviewHeader.Controls.Add(this.btnProgress);
            this.panelPreviewHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelPreviewHeader.Location = new System.Drawing.Point(12, 0);
            this.panelPreviewHeader.Name = "panelPreviewHeader";
            this.panelPreviewHeader.Size = new System.Drawing.Size(810, 40);
            this.panelPreviewHeader.TabIndex = 3;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(155)))), ((int)(((byte)(0)))));
            this.panel1.Location = new System.Drawing.Point(0, 31);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(810, 3);
            this.panel1.TabIndex = 7;
            // 
            // btnNotes
            // 
            this.btnNotes.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(203)))), ((int)(((byte)(203)))), ((int)(((byte)(203)))));
            this.btnNotes.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnNotes.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnNotes.ForeColor = System.Drawing.Color.White;
            this.btnNotes.Location = new System.Drawing.Point(8, 8);
            this.btnNotes.Name = "btnNotes";
            this.btnNotes.Size = new System.Drawing.Size(56, 24);
            this.btnNotes.TabIndex = 0;
            this.btnNotes.Text = "Notes";
            this.btnNotes.UseVisualStyleBackColor = false;
            this.btnNotes.Click += new System.EventHandler(this.btnNotes_Click);
            // 
            // btnProgress
            // 
            this.btnProgress.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(203)))), ((int)(((byte)(203)))), ((int)(((byte)(203)))));
            this.btnProgress.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnProgress.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnProgress.ForeColor = System.Drawing.Color.White;
            this.btnProgress.Location = new System.Drawing.Point(64, 8);
            this.btnProgress.Name = "btnProgress";
            this.btnProgress.Size = new System.Drawing.Size(64, 24);
            this.btnProgress.TabIndex = 1;
            this.btnProgress.Text = "Progress";
            this.btnProgress.UseVisualStyleBackColor = false;
            this.btnProgress.Click += new System.EventHandler(this.btnProgress_Click);
            // 
            // labelCurrentProject
            // 
            this.labelCurrentProject.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelCurrentProject.Location = new System.Drawing.Point(0, 0);
            this.labelCurrentProject.Name = "labelCurrentProject";
            this.labelCurrentProject.Size = new System.Drawing.Size(100, 40);
            this.labelCurrentProject.TabIndex = 7;
            this.labelCurrentProject.Text = "Current Project:";
            this.labelCurrentProject.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // timerDragHover
            // 
            this.timerDragHover.Interval = 1000;
            this.timerDragHover.Tick += new System.EventHandler(this.timerDragHover_Tick);
            // 
            // panelProjectSelection
            // 
            this.panelProjectSelection.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(203)))), ((int)(((byte)(203)))), ((int)(((byte)(203)))));
            this.panelProjectSelection.Controls.Add(this.labelProjectTools);
            this.panelProjectSelection.Controls.Add(this.labelCurrentProject);
            this.panelProjectSelection.Controls.Add(this.toolbarTaskSpecific);
            this.panelProjectSelection.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelProjectSelection.Location = new System.Drawing.Point(1, 1);
            this.panelProjectSelection.Name = "panelProjectSelection";
            this.panelProjectSelection.Size = new System.Drawing.Size(830, 40);
            this.panelProjectSelection.TabIndex = 0;
            // 
            // labelProjectTools
            // 
            this.labelProjectTools.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelProjectTools.Location = new System.Drawing.Point(305, 8);
            this.labelProjectTools.Name = "labelProjectTools";
            this.labelProjectTools.Size = new System.Drawing.Size(72, 24);
            this.labelProjectTools.TabIndex = 10;
            this.labelProjectTools.Text = "Project Tools";
            this.labelProjectTools.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelProjectTools.Click += new System.EventHandler(this.labelProjectTools_Click);
            // 
            // cmProjectTools
            // 
            this.cmProjectTools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miCreate,
            this.miRename,
            this.miDelete,
            this.menuItem6,
            this.miShowHidden,
            this.miShow,
            this.miHide,
            this.menuItem9,
            this.miSaveTemplate,
            this.menuItem11,
            this.miFieldChooser,
            this.menuItem13,
            this.miAddExisting,
            this.menuItem3,
            this.miExportToExcel});
            // 
            // miCreate
            // 
            this.miCreate.Index = 0;
            this.miCreate.Text = "Create New Project";
            this.miCreate.Click += new System.EventHandler(this.miCreate_Click);
            // 
            // miRename
            // 
            this.miRename.Index = 1;
            this.miRename.Text = "Rename Project";
            this.miRename.Click += new System.EventHandler(this.miRename_Click);
            // 
            // miDelete
            // 
            this.miDelete.Index = 2;
            this.miDelete.Text = "Delete Project";
            this.miDelete.Click += new System.EventHandler(this.miDelete_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 3;
            this.menuItem6.Text = "-";
            // 
            // miShowHidden
            // 
            this.miShowHidden.Index = 4;
            this.miShowHidden.Text = "Show Hidden Projects";
            this.miShowHidden.Click += new System.EventHandler(this.miShowHidden_Click);
            // 
            // miShow
            // 
            this.miShow.Index = 5;
            this.miShow.Text = "Show Project";
            this.miShow.Click += new System.EventHandler(this.miShow_Click);
            // 
            // miHide
            // 
            this.miHide.Index = 6;
            this.miHide.Text = "Hide Project";
            this.miHide.Click += new System.EventHandler(this.miHide_Click);
            // 
            // menuItem9
            // 
            this.menuItem9.Index = 7;
            this.menuItem9.Text = "-";
            // 
            // miSaveTemplate
            // 
            this.miSaveTemplate.Index = 8;
            this.miSaveTemplate.Text = "Save Project To Template";
            this.miSaveTemplate.Click += new System.EventHandler(this.miSaveTemplate_Click);
            // 
            // menuItem11
            // 
            this.menuItem11.Index = 9;
            this.menuItem11.Text = "-";
            // 
            // miFieldChooser
            // 
            this.miFieldChooser.Index = 10;
            this.miFieldChooser.Text = "Field Chooser";
            this.miFieldChooser.Click += new System.EventHandler(this.miFieldChooser_Click);
            // 
            // menuItem13
            // 
            this.menuItem13.Index = 11;
            this.menuItem13.Text = "-";
            // 
            // miAddExisting
            // 
            this.miAddExisting.Index = 12;
            this.miAddExisting.Text = "Add Existing Tasks to Project";
            this.miAddExisting.Click += new System.EventHandler(this.miAddExisting_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 13;
            this.menuItem3.Text = "-";
            // 
            // miExportToExcel
            // 
            this.miExportToExcel.Index = 14;
            this.miExportToExcel.Text = "Export to Excel...";
            this.miExportToExcel.Click += new System.EventHandler(this.miExportToExcel_Click);
            // 
            // IxdedorProjectBox
            // 
            this.AccessibleName = "GarviriaProjectBox";
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.panelProjectParent);
            this.Controls.Add(this.panelProjectSelection);
            this.Name = "IxdedorProjectBox";
            this.Padding = new System.Windows.Forms.Padding(1);
            this.Size = new System.Drawing.Size(832, 512);
            this.panelProjectParent.ResumeLayout(false);
            this.panelProject.ResumeLayout(false);
            this.fTabs.ResumeLayout(false);
            this.panelPreview.ResumeLayout(false);
            this.panelPreviewHeader.ResumeLayout(false);
            this.panelProjectSelection.ResumeLayout(false);
            this.panelProjectSelection.PerformLayout();
            this.ResumeLayout(false);

        }

		#endregion

		#region Misc Controller Functions

		/// <summary>
		/// Every handler in this control routes its errors through this one method, which passes
		/// the exception and summary to the add-in's error reporting.
		/// </summary>
		private void ShowUnhandledException(Exception e, string summary)
		{
			AddIn.ErrorReporting.ReportErrorToGarviria(e, summary);
		}

        /// <summary>
        /// Wires the toolbar and then restores the hidden-project filter and preview visibility
        /// from the registry. Preview visibility defaults to shown.
        /// </summary>
        private void InitializeToolbar()
        {
            InitializeToolbarImages();
            InitializeToolbarEventHandlers();

            // Only the Project Tools item is checked here. mnuShowHidden is synced from
            // fShowHidden each time its popup opens.
            fShowHidden = NordeRixSuiteAddIn.HelperClasses.RegistryHelper.GetBooleanUserValue("ShowHiddenProjects", false);
            miShowHidden.Checked = fShowHidden;
            // This sets the toggle's pushed state. RefreshAll's ShowHidePreview call actually
            // shows or hides the pane.
            this.btnShowHidePreview.Pushed = NordeRixSuiteAddIn.HelperClasses.RegistryHelper.GetBooleanUserValue("ShowPreviewInProjects", true);
        }

        /// <summary>
        /// Replaces the designer's image indexes with indexes into the shared toolbar image list
        /// assigned on the first line.
        /// </summary>
        private void InitializeToolbarImages()
        {
            toolbarTaskSpecific.ImageList = NordeRixSuiteAddIn.Images.ToolbarImages.SmallImages;
            btnLeft.ImageIndex = 13;
            btnRight.ImageIndex = 14;
            btnUp.ImageIndex = 15;
            btnDown.ImageIndex = 16;
            btnShowHidePreview.ImageIndex = 77;
        }

        private void InitializeToolbarEventHandlers()
        {
            // The Show/Hide Preview entry has no command. Application_Idle enables it only when
            // the pad has content.
            fProjectCommands = new ToolbarCmd[]
            {
                new ToolbarCmd(new IxdedorProject.MoveBranchDown(), btnDown),
                new ToolbarCmd(new IxdedorProject.MoveBranchUp(), btnUp),
                new ToolbarCmd(new IxdedorProject.MoveBranchLeft(), btnLeft),
                new ToolbarCmd(new IxdedorProject.MoveBranchRight(), btnRight),
                new ToolbarCmd(null, btnShowHidePreview)
            };
        }

        /// <summary>
        /// Resets the highlighted button of the previous mode, empties the preview body, then adds
        /// the panel for the new mode and highlights its button. The Progress mode uses the leaf or
        /// internal panel according to currentNodeType. The chosen mode is saved to the registry.
        /// </summary>
        private void ChangePreviewMode(PreviewMode mode)
        {
            // When currentMode is the initial -1, neither case matches and no button is reset.
            switch (currentMode)
            {
                case PreviewMode.Notes: btnNotes.BackColor = System.Drawing.Color.FromArgb(203, 203, 203); break;
                case PreviewMode.Progress: btnProgress.BackColor = System.Drawing.Color.FromArgb(203, 203, 203); break;
            }
            // Only one preview panel is ever hosted at a time. The three panels are created once
            // in the constructor and are reused.
            panelPreviewBody.Controls.Clear();
            switch (mode)
            {
                case PreviewMode.Notes:
                    btnNotes.BackColor = System.Drawing.Color.FromArgb(240, 155, 0);
                    panelPreviewBody.Controls.Add(fPreviewNotes);
                    break;
                case PreviewMode.Progress:
                    btnProgress.BackColor = System.Drawing.Color.FromArgb(240, 155, 0);
                    // currentNodeType must already hold the new node's type when this runs, which
                    // fProjectPad_TaskSelectionChanged guarantees by setting it before the call.
                    if (currentNodeType == NodeType.Leaf)
                        panelPreviewBody.Controls.Add(fPreviewProgressLeaf);
                    else
                        panelPreviewBody.Controls.Add(fPreviewProgressInternal);
                    break;
            }
            this.currentMode = mode;
            // Persisted so that the constructor restores the same mode next time.
            NordeRixSuiteAddIn.HelperClasses.RegistryHelper.SetIntUserValue("PreviewModeInProjects", (int)mode);
        }

        /// <summary>
        /// Refresh requested by this control, as opposed to one triggered by a change made outside
        /// the Projects view.
        /// </summary>
        private void UpdatePreviewBody()
        {
            this.UpdatePreviewBody(false);
        }
        /// <summary>
        /// Fills the active preview panel from the focused task. When fromItemChangeEvent is true,
        /// the notes editor is reloaded only if the task's current notes digest is not already in
        /// fNotesHashTrackerList. This keeps a notification about a write this control already
        /// tracks from resetting the editor.
        /// </summary>
        private void UpdatePreviewBody(bool fromItemChangeEvent)
        {
            Outlook.TaskItem projectTaskItem = null;

            // A task that cannot be resolved leaves projectTaskItem null, which selects the empty,
            // disabled preview states below.
            try { projectTaskItem = fProjectPad.GetTaskFromEntryID(this.currentTaskEntryID); }
            catch { }	// do nothing if it doesn't exist

            try
            { 
                switch (currentMode)
                {
                    case PreviewMode.Notes:
                        if (projectTaskItem != null)
                        {
                            string entryID = projectTaskItem.EntryID;
                            string rtfBody = OutlookHelper.GetRTFBody(entryID);
                            NotesHashTracker notesHashTracker = new NotesHashTracker(entryID, rtfBody);

                            // A match means this exact EntryID and notes combination was already
                            // saved or shown by this control. For example, after
                            // SavePreviewInformation stores notes "X", a later change notification
                            // carrying "X" finds its tracker and leaves the editor untouched.
                            bool notesAlreadyUpdated = this.fNotesHashTrackerList.Contains(notesHashTracker);

                            // Set this on the first time or if there's been a definitive update
                            if (!fromItemChangeEvent || (fromItemChangeEvent && !notesAlreadyUpdated))
                            {
                                // Make sure a change in the property settings doesn't trigger an update
                                if (rtfBody != fPreviewNotes.RichText.TrimEnd('\0'))
                                {
                                    fPreviewNotes.RichText = rtfBody;
                                }
                                fPreviewNotes.RichTextBoxEnabled = true;
                            }

                            // Each new combination is recorded once, so a repeat notification with
                            // the same notes is recognised next time.
                            if (!notesAlreadyUpdated) this.fNotesHashTrackerList.Add(notesHashTracker);
                        }
                        else
                        {
                            fPreviewNotes.RichText = "";
                            fPreviewNotes.RichTextBoxEnabled = false;
                        }
                        break;
                    case PreviewMode.Progress:
                    // Leaf tasks show their own editable figures, while internal nodes show totals
                    // rolled up from their leaf descendants.
                    if (this.currentNodeType == NodeType.Leaf)
                    {
                        if (projectTaskItem != null)
                        {
                            fPreviewProgressLeaf.PercentComplete = projectTaskItem.PercentComplete;
                            fPreviewProgressLeaf.ActualWork = projectTaskItem.ActualWork;
                            fPreviewProgressLeaf.EstimatedWork = projectTaskItem.TotalWork;
                            fPreviewProgressLeaf.Enabled = true;
                            DateTime actualWorkStartDate = AddIn.HelperClasses.OutlookHelper.GetDateTimeUserProperty(projectTaskItem, Mapi.MapiFields.Field_QuadeLin_ActualWorkStartTime, AddIn.HelperClasses.OutlookHelper.NULL_DATE);
                            // No stored start time means no timer is running, so only Start is
                            // enabled. Any stored time means a timer is running, so only Stop is
                            // enabled.
                            if (actualWorkStartDate.Equals(AddIn.HelperClasses.OutlookHelper.NULL_DATE))
                            {
                                fPreviewProgressLeaf.StartWorkButtonEnabled = true;
                                fPreviewProgressLeaf.StopWorkButtonEnabled = false;
                            }
                            else
                            {
                                fPreviewProgressLeaf.StartWorkButtonEnabled = false;
                                fPreviewProgressLeaf.StopWorkButtonEnabled = true;
                            }
                        }
                        else
                        {
                            // With no resolvable task, the leaf panel is zeroed and disabled,
                            // including both timer buttons.
                            fPreviewProgressLeaf.PercentComplete = 0;
                            fPreviewProgressLeaf.ActualWork = 0;
                            fPreviewProgressLeaf.EstimatedWork = 0;
                            fPreviewProgressLeaf.Enabled = false;
                            fPreviewProgressLeaf.StartWorkButtonEnabled = false;
                            fPreviewProgressLeaf.StopWorkButtonEnabled = false;
                        }
                    }
                    else
                    {
                        // The tree is cleared before GetRollUpInformation runs, because that
                        // method appends rows to it.
                        fPreviewProgressInternal.ClearTasksTree();
                        if (projectTaskItem != null)
                        {
                            ArrayList allEntryIDs = fProjectPad.GetLeafEntryIDsFromFocusedNodeTraverse(IxdedorProject.NodeCompletionStatus.All);
                            ArrayList notStartedStatusEntryIDs = fProjectPad.GetLeafEntryIDsFromFocusedNodeTraverse(IxdedorProject.NodeCompletionStatus.NotStarted);
                            ArrayList inProgressStatusEntryIDs = fProjectPad.GetLeafEntryIDsFromFocusedNodeTraverse(IxdedorProject.NodeCompletionStatus.InProgress);
                            ArrayList completeStatusEntryIDs = fProjectPad.GetLeafEntryIDsFromFocusedNodeTraverse(IxdedorProject.NodeCompletionStatus.Completed);
                            int actualWork, estimatedWork;
                            // The four status lists come from traversing the focused node's
                            // leaves, and the roll-up both sums their work and fills the panel's
                            // task tree.
                            this.GetRollUpInformation(allEntryIDs, notStartedStatusEntryIDs, inProgressStatusEntryIDs, completeStatusEntryIDs, out actualWork, out estimatedWork);
                            fPreviewProgressInternal.SetTaskSummaryNumbers(notStartedStatusEntryIDs.Count,
                                inProgressStatusEntryIDs.Count, completeStatusEntryIDs.Count);

                            fPreviewProgressInternal.PercentComplete = projectTaskItem.PercentComplete;
                            // Remaining work never goes below zero. For example, 120 estimated
                            // minus 150 actual shows 0, not -30.
                            fPreviewProgressInternal.RemainingWork = (estimatedWork - actualWork) >= 0 ? (estimatedWork - actualWork) : 0;
                            fPreviewProgressInternal.ScheduledWork = estimatedWork;

                            fPreviewProgressInternal.StartDate = projectTaskItem.StartDate;
                            fPreviewProgressInternal.DueDate = projectTaskItem.DueDate;
                            // The duration from today to the due date is reduced by one, then
                            // capped at the total scheduled duration. For example, a computed 12
                            // against a total of 10 shows 10.
                            decimal remainingDuration = TaskHelper.CalculateDuration(DateTime.Now.Date, projectTaskItem.DueDate) - 1;
                            decimal totalDuration = TaskHelper.CalculateDuration(projectTaskItem.StartDate, projectTaskItem.DueDate);
                            fPreviewProgressInternal.RemainingDuration = remainingDuration <= totalDuration ? remainingDuration : totalDuration;
                            fPreviewProgressInternal.ScheduledDuration = totalDuration;
                        }
                        else
                        {
                            fPreviewProgressInternal.SetTaskSummaryNumbers(0, 0, 0);
                            fPreviewProgressInternal.PercentComplete = 0;
                            fPreviewProgressInternal.RemainingWork = 0;
                            fPreviewProgressInternal.ScheduledWork = 0;
                            fPreviewProgressInternal.StartDate = AddIn.HelperClasses.OutlookHelper.NULL_DATE;
                            fPreviewProgressInternal.DueDate = AddIn.HelperClasses.OutlookHelper.NULL_DATE;
                            fPreviewProgressInternal.RemainingDuration = 0;
                            fPreviewProgressInternal.ScheduledDuration = 0;
                        }
                    }
                break;
                }
            }
            catch(Exception ex)
            {
                ShowUnhandledException(ex, "An unexpected error occured while updating the Preview body");
            }
            finally
            {
                if (projectTaskItem != null)
                {
                    AddIn.Connect.CleanlyReleaseComObject(projectTaskItem);
                    projectTaskItem = null;				
                }
            }
        }

		/// <summary>
		/// Reset the Preview Pane (as in when changing Projects).
		/// </summary>
		/// <param name="mode">The mode to default to, notes or progress.</param>
		private void ResetPreview(PreviewMode mode)
		{
            // Save notes info as we are switching to a new project in the preview pane
            this.SavePreviewInformation();

            // Switch to the given mode, and update the text shown in the preview pane
            this.ChangePreviewMode(mode);
			// This refresh runs after the mode switch, so it fills the panel that
			// ChangePreviewMode just installed. The save above runs first, while currentMode still
			// names the old mode.
			this.UpdatePreviewBody();
		}

        /// <summary>
        /// Refreshes all projects based on current filtering, and current project focus.
        /// </summary>
        private void RefreshAll()
        {
            // Ignore index changes while the tabs are rebuilt
            this.fIgnoreIndexChange = true;

            // Get the project id last opened in the Projects view
            string oldProjectID = AddIn.HelperClasses.RegistryHelper.GetStringUserValue("LastProjectGuid", "");

            // Clear all the project tabs
            this.fTabs.TabPages.Clear();

            // Load the current list of projects
            ArrayList projects = fProjectList.GetProjects(fShowHidden);

            // With at least one project, tabs are added for each one and the last-used project is
            // selected. Otherwise the pad is cleared and the click-here label is shown.
            if (projects.Count>0)
            {
				// Point to the first tab (ie. project) as the default, in case the oldProjectGuid isn't found.
				int tabSelectionIndex=0;

                for (int i=0;i<projects.Count;i++)
                {
                    // Get the name and entryID of the project
                    string projectDisplayString=projects[i].ToString();
                    // The ID is compared with the registry value to find which tab to reselect.
                    string iCurrentProjectID=((Project)projects[i]).ProjectID;

                    // If the current iteration is the same as the last loaded project, then set 
                    // the last working project to the proper tab index and BringToFront() it.
                    if (iCurrentProjectID==oldProjectID)
                    {
                        // The Show and Hide items are set only when the saved project is found.
                        // Otherwise they keep their previous visibility.
                        tabSelectionIndex=i;
                        this.miShow.Visible= ((Project)projects[i]).Hidden;
                        this.miHide.Visible = !this.miShow.Visible;
                    }

                    this.AddTab((Project)projects[i]);
                }

                // Brings the pad above the click-here label, which shares the same panel.
                fProjectPad.BringToFront();
                lblClickHere.Enabled = false;

                // Mark that we're ready to receive index changes through the clicking on tabs
                this.fIgnoreIndexChange = false;

                // Set the selected tab -- we must clear the selection since setting the SelectedIndex
                // property to the same value doesn't trigger index changed event
                this.fTabs.SelectedIndex = -1;
                // The tab control raises no event when SelectedIndex is set to its current value,
                // so it is set to -1 first. Before the tab control has a window (the constructor's
                // call) Mono's only stores the index and raises none at all, so the handler, which
                // opens the project unless it is already open, is called here as well.
                this.fTabs.SelectedIndex = tabSelectionIndex;
                this.Tabs_SelectedIndexChanged(this.fTabs, EventArgs.Empty);

            }
            else
            {
				// Clear the project, and show the 'Click Here' label, enable it
                fProjectPad.Clear();		
				// With no projects, the label covers the pad and is enabled, so clicking it starts
				// project creation.
				lblClickHere.BringToFront();	
                lblClickHere.Enabled = true;

                // Mark that we're ready to receive index changes through the clicking on tabs
                this.fIgnoreIndexChange = false;
            }

            // The combo is refreshed with the same hidden filter, so it lists the same projects as
            // the tabs.
            this.comboProject.ShowHidden = this.fShowHidden;
            this.comboProject.RefreshCombo();
            // Reapplies the saved preview visibility after every rebuild.
            this.ShowHidePreview(NordeRixSuiteAddIn.HelperClasses.RegistryHelper.GetBooleanUserValue("ShowPreviewInProjects", true));
        }

        /// <summary>
        /// Shows or hides the preview by adding or removing the splitter and preview panel from
        /// panelProjectParent. The project panel is docked left while the preview is shown and
        /// fills the parent while it is hidden. The choice is saved to the registry.
        /// </summary>
        private void ShowHidePreview(bool show)
        {
            if (show)
            {
                // Layout is suspended while controls are added and reordered, because docking
                // depends on their z-order.
                this.panelProjectParent.SuspendLayout();
                panelProjectParent.Controls.Add(splitter1);
                panelProjectParent.Controls.Add(panelPreview);
                panelPreview.BringToFront();
                splitter1.BringToFront();
                panelProject.Dock = DockStyle.Left;
                panelProjectParent.ResumeLayout();
                UpdatePreviewBody();
            }
            else
            {
                // Pending edits are saved before the preview panel is removed from the layout.
                this.SavePreviewInformation();
                this.panelProjectParent.SuspendLayout();
                panelPreview.SendToBack();
                splitter1.SendToBack();
                panelProjectParent.Controls.Remove(splitter1);
                panelProjectParent.Controls.Remove(panelPreview);
                panelProject.Dock = DockStyle.Fill;
                panelProjectParent.ResumeLayout();
            }
            NordeRixSuiteAddIn.HelperClasses.RegistryHelper.SetBooleanUserValue("ShowPreviewInProjects", show);
        }

		/// <summary>
		/// Creates one tab per project. The tab's Tag holds the Project object, and every menu
		/// handler reads it back from SelectedTab.Tag.
		/// </summary>
		private void AddTab(Project project)
		{
			TabPage fProjectTab= new TabPage(project.Name);
			// Image index 32 marks a hidden project and 31 a visible one, the same pair that
			// OnHideProject switches between.
			fProjectTab.Tag=project;

			// Set Tab Tool Tip
			fProjectTab.ToolTipText=project.Name;
	
			// Customize each tab's image
			fProjectTab.ImageIndex = project.Hidden ? 32 : 31;

			// Add the tab to the Project tab control
			this.fTabs.TabPages.Add(fProjectTab);
		}

		// Trigger the events based on button clicked
		private void ToolbarTaskSpecific_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			try
			{
				// Each click builds a new command instance rather than reusing the ones in
				// fProjectCommands. The preview toggle passes the button's Pushed state to
				// ShowHidePreview.
				if (e.Button == btnLeft)
					fProjectPad.Execute(new IxdedorProject.MoveBranchLeft	());
				else if (e.Button == btnRight)
					fProjectPad.Execute(new IxdedorProject.MoveBranchRight	());
				else if (e.Button == btnUp)
					fProjectPad.Execute(new IxdedorProject.MoveBranchUp	());
				else if (e.Button == btnDown)
					fProjectPad.Execute(new IxdedorProject.MoveBranchDown());
                else if (e.Button == this.btnShowHidePreview)
                    this.ShowHidePreview(this.btnShowHidePreview.Pushed);
			}
			catch(Exception ex)
			{
				ShowUnhandledException(ex, "An unexpected error occurred handling the project toolbar button.");
			}
		}

        /// <summary>
        /// Creates a new project through the common dialog and adds it to the list of projects.
        /// </summary>
        private void OnCreateProject()
        {
            // Creates a project through the project list. A null task means nothing was created
            // and the view is left unchanged.
            Outlook.TaskItem task=null;
            try
            {
                string id;
                // The new project's ID comes back through the out parameter.
                task = fProjectList.CreateProject(out id);
                if (task != null)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    // Stores the new project as last-used and rebuilds the tabs, so the new
                    // project's tab ends up selected.
                    this.SetCurrentProject(task.Subject, id);
                    Cursor.Current = Cursors.Default;
                }
            }
            finally
            {
                // Release the task
                AddIn.Connect.CleanlyReleaseComObject(task);
            }
        }

        /// <summary>
        /// Show/Hide the hidden tabs
        /// </summary>
        /// <param name="show"></param>
        private void OnShowHidden(bool show)
        {
            // Saves the filter and rebuilds every tab under it. The last-used project stays
            // selected if it is still listed.
            Cursor.Current = Cursors.WaitCursor;
			fShowHidden=show;
			this.miShowHidden.Checked = show;
            NordeRixSuiteAddIn.HelperClasses.RegistryHelper.SetBooleanUserValue("ShowHiddenProjects", fShowHidden);
			this.RefreshAll();
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Acts on the selected tab and expects its Tag to hold a Project. Both menus call this
        /// only after a project tab has been selected.
        /// </summary>
        private void OnRenameProject()
        {
            TabPage curTabPage = fTabs.SelectedTab;
            Project project = (Project)curTabPage.Tag;
            RenameProject dialog = new RenameProject();
            dialog.CurrentName = curTabPage.Text;

            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                Cursor.Current = Cursors.WaitCursor;

                this.fProjectList.RenameProject(project.ProjectID, dialog.NewName);
                // The project list is renamed first, and then the tabs are rebuilt around the same
                // project ID, so the renamed tab stays selected.
                this.SetCurrentProject(dialog.NewName, project.ProjectID);
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Deletes the selected project only on an explicit Yes. Both No and Cancel leave it alone.
        /// </summary>
        private void OnDeleteProject()
        {
            TabPage curTabPage = fTabs.SelectedTab;
            Project project = (Project)curTabPage.Tag;

            if (MessageBox.Show(string.Format("You are about to delete '{0}' and all of its associated tasks.\r\n\r\nAre you sure you want to delete?", project.Name),
                    "Confirm Delete", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                Cursor.Current = Cursors.WaitCursor;

                // The pad's tasks are deleted first, then the project record, and then the tabs
                // are rebuilt. LastProjectGuid still holds the deleted ID, so RefreshAll finds no
                // match and selects the first remaining tab.
                this.fProjectPad.DeleteAll();
                this.fProjectList.DeleteProject(project.ProjectID);
                this.RefreshAll();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Updates the tab icon, the stored hidden flag, the Project object in the tab's Tag and
        /// the Show and Hide items.
        /// </summary>
        private void OnHideProject(bool hide)
        {
            TabPage curTabPage = fTabs.SelectedTab;

            curTabPage.ImageIndex = hide ? 32 : 31;
            Project project = (Project)curTabPage.Tag;
            Cursor.Current = Cursors.WaitCursor;
            this.fProjectList.HideProject(project.ProjectID, hide);
            project.Hidden = hide;

			this.miHide.Visible = !hide;
			this.miShow.Visible = hide;

            // A tab disappears only when it is hidden while hidden projects are filtered out. In
            // that case the tabs are rebuilt. When hidden projects are shown, only the icon
            // changes.
            if (hide && !this.fShowHidden)
            {
                Cursor.Current = Cursors.WaitCursor;
                this.RefreshAll();
                Cursor.Current = Cursors.Default;
            }

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Saves the current project to a template file, .xml format.
        /// </summary>
        private void OnCreateTemplate()
        {
            // Offers the project's name as the template file name and passes the chosen path to
            // the pad, which writes the template.
            TabPage curTabPage = fTabs.SelectedTab;
            Project project = (Project)curTabPage.Tag;
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.AddExtension = true;
            dialog.DefaultExt = ".xml";
            dialog.InitialDirectory = "\\My Documents\\My Project Templates\\";
            dialog.Title = "Save Project Template As...";
            dialog.Filter = "Project Template Files (*.xml)|*.xml";
            dialog.FileName = project.Name;
            // Check for any bad characters in the file name, which Windows doesn't allow
            foreach(char invalidFileNameChar in Path.GetInvalidFileNameChars())
            {
                // A single invalid character blanks the whole suggested name. For example, "Q1/Q2"
                // becomes an empty file name.
                if (dialog.FileName.IndexOf(invalidFileNameChar) >= 0)
                {
                    dialog.FileName = "";
                    break;
                }
            }
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                Cursor.Current = Cursors.WaitCursor;
                fProjectPad.CreateTemplate(dialog.FileName);
                Cursor.Current = Cursors.Default;
            }
        }

		/// <summary>
		/// Opens the selected tab's project in the pad, saves it as last-used, and syncs the combo
		/// and the Show and Hide items.
		/// </summary>
		private void Tabs_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				// Index changes raised during construction or while RefreshAll clears the tabs are
				// ignored here.
				if (fTabs.SelectedIndex == -1 || fTabs.SelectedTab == null || fIgnoreIndexChange)
					return;

				if (fTabs.SelectedTab.Tag != null)
				{
					Cursor.Current = Cursors.WaitCursor;
					Project project = (Project)fTabs.SelectedTab.Tag;
                    // Reselecting the project already open in the pad does nothing, so a rebuild
                    // that selects the same project does not reopen it.
                    if (fProjectPad.ProjectID != project.ProjectID)
                    {
                        this.fProjectPad.OpenProject(project.ProjectID, project.Name);
                        NordeRixSuiteAddIn.HelperClasses.RegistryHelper.SetStringUserValue("LastProjectGuid", project.ProjectID);
                        this.comboProject.RefreshCombo();
                        this.miShow.Visible = project.Hidden;
                        this.miHide.Visible = !this.miShow.Visible;
                    }
					Cursor.Current = Cursors.Default;
				}
			}
			catch(Exception ex)
			{
				ShowUnhandledException(ex, "An unexpected error occurred switching project tabs.");
			}
		}

		/// <summary>
		/// Runs on every application idle. It unsubscribes itself once the control is in design
		/// mode or being disposed.
		/// </summary>
		private void Application_Idle(object sender, EventArgs e)
		{
			if (this.DesignMode || this.Disposing)
			{
				Application.Idle -= new EventHandler(Application_Idle);
				return;
			}

			for (int i=0; i < fProjectCommands.Length; i++)
			{
				bool was = fProjectCommands[i].fButton.Enabled; 
                // The Show/Hide Preview button has no command and follows whether the pad has
                // content. Every other button asks the pad whether its command can run.
                bool should = ((fProjectCommands[i].fButton == btnShowHidePreview) 
                    ? (!fProjectPad.IsClear())
                    : (fProjectPad.Update(fProjectCommands[i].fCommand)));

				if (was != should)
				{
					fProjectCommands[i].fButton.Enabled = should;
					// At most one button changes per idle cycle. For example, if three buttons
					// need to change, they are updated over three successive idle events.
					break;
				}
			}
		}

		private void mnuCreate_Click(object sender, System.EventArgs e)
		{
			try
			{
				OnCreateProject();
			}
			catch(Exception ex)
			{
				ShowUnhandledException(ex, "An unexpected error occurred while creating a new project.");
			}
		}

		private void mnuAddTasks_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Asks the pad to run its add-existing-tasks command. The Project Tools menu item
				// does the same.
				fProjectPad.Execute(new IxdedorProject.AddTasksCommand());
			}
			catch(Exception ex)
			{
				ShowUnhandledException(ex, "An unexpected error occurred while adding tasks to the project.");
			}
		}

		private void mnuDelete_Click(object sender, System.EventArgs e)
		{
			try
			{
				OnDeleteProject();
			}
			catch(Exception ex)
			{
				ShowUnhandledException(ex, "An unexpected error occurred while deleting project items.");
			}
		}

		private void mnuRename_Click(object sender, System.EventArgs e)
		{
			try
			{
				OnRenameProject();
			}
			catch(Exception ex)
			{
				ShowUnhandledException(ex, "An unexpected error occurred while renaming the project.");
			}
		}

		private void mnuHide_Click(object sender, System.EventArgs e)
		{
			try
			{
				OnHideProject(true);
			}
			catch(Exception ex)
			{
				ShowUnhandledException(ex, "An unexpected error occurred while hiding the project.");
			}
		}

		private void mnuUnhide_Click(object sender, System.EventArgs e)
		{
			try
			{
				OnHideProject(false);
			}
			catch(Exception ex)
			{
				ShowUnhandledException(ex, "An unexpected error occurred while unhiding the project.");
			}
		}

		private void mnuShowHidden_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Flips the current filter. The menu's check mark was synced to fShowHidden when
				// the popup opened.
				OnShowHidden(!mnuShowHidden.Checked);
			}
			catch(Exception ex)
			{
				ShowUnhandledException(ex, "An unexpected error occurred while showing (un)hidden projects.");
			}
		}

		/// <summary>
		/// Returns the tab whose header contains the point, which must be in the tab control's
		/// client coordinates, or null if the point is over no tab.
		/// </summary>
		private TabPage FindClickedTab(Point pt)
		{
			for (int i=0; i<fTabs.TabPages.Count; i++)
			{
				Rectangle rect = fTabs.GetTabRect(i);
				if (rect.Contains(pt))
					return fTabs.TabPages[i];
			}
			return null;
		}

		/// <summary>
		/// Sets up the tab context menu for the tab that was right-clicked, using the point saved
		/// in fTabs_MouseDown.
		/// </summary>
		private void mnuPopup_Popup(object sender, System.EventArgs e)
		{
			try
			{
				mnuShowHidden.Checked = fShowHidden;
			
				TabPage page = FindClickedTab(fRightClickPoint);
				// A click that is not on a project tab disables every project action and shows
				// Hide instead of Unhide.
				if (page == null || page.Tag  == null || page.Tag.GetType() != typeof(Project))
				{
					mnuDelete.Enabled = false;
					mnuRename.Enabled = false;
					mnuHide.Enabled = false;
					mnuUnhide.Enabled = false;

					mnuHide.Visible = true;
					mnuUnhide.Visible = false;
					return;
				}
				Project project = (Project)page.Tag;
				// The clicked tab is selected before the menu opens, because Delete, Rename, Hide
				// and Unhide all act on SelectedTab.
				if (fTabs.SelectedTab != page)
                    fTabs.SelectedTab = page;
				mnuDelete.Enabled = true;
				mnuRename.Enabled = true;
				mnuHide.Enabled = true;
				mnuUnhide.Enabled = true;

				mnuHide.Visible = !project.Hidden;
				mnuUnhide.Visible = project.Hidden;
			}
			catch(Exception ex)
			{
				ShowUnhandledException(ex, "An unexpected error occurred while popping up the menu.");
			}
		}

		/// <summary>
		/// Only right clicks are recorded, in client coordinates, for the next context-menu popup.
		/// </summary>
		private void fTabs_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
				fRightClickPoint = new Point(e.X, e.Y);
		}

		/// <summary>
		/// The click-here label only shows when there are no projects, and clicking it starts
		/// project creation.
		/// </summary>
		private void lblClickHere_Click(object sender, System.EventArgs e)
		{
			try
			{
				OnCreateProject();
			}
			catch(Exception ex)
			{
				ShowUnhandledException(ex, "An unexpected error occurred while creating a new project.");
			}
		}
        #region Drag/Drop support
        /// <summary>
        /// Finds the tab under the dragged cursor. Drag coordinates are in screen space, so they
        /// are converted to the tab control's client space first. Moving onto a different tab
        /// restarts the one-second timer, and moving off all tabs stops it.
        /// </summary>
        private void DragHelper(object sender, DragEventArgs e)
		{
			Point pt = new Point(e.X, e.Y);
			TabPage page = FindClickedTab(fTabs.PointToClient(pt));
			if (hoverPage != page)
			{
				timerDragHover.Enabled = false;
				if (page != null)
					timerDragHover.Enabled = true;
				hoverPage = page;
			}
		}

		/// <summary>
		/// Resetting hoverPage makes the first DragOver over any tab start the timer.
		/// </summary>
		private void fTabs_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			hoverPage = null;
		}
        private void fTabs_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            DragHelper(sender, e);
        }

        private void fTabs_DragLeave(object sender, System.EventArgs e)
		{
			timerDragHover.Enabled = false;
		}

		/// <summary>
		/// The drop itself is not handled here. Dropping or leaving only stops the hover timer.
		/// </summary>
		private void fTabs_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			timerDragHover.Enabled = false;
		}
        #endregion
        /// <summary>
        /// After a second on the same tab, that tab is selected, which opens its project. The timer
        /// keeps running, but once the tab is selected later ticks change nothing.
        /// </summary>
        private void timerDragHover_Tick(object sender, System.EventArgs e)
		{
			if (hoverPage != null && fTabs.SelectedTab != hoverPage)
				fTabs.SelectedTab = hoverPage;
		}

        /// <summary>
        /// Choosing a project in the combo goes through the same path as creating or renaming one:
        /// save it as last-used, then rebuild the tabs.
        /// </summary>
        private void comboProject_ProjectChanged(object sender, ProjectCombo.ProjectChangedEventArgs e)
        {
            this.SetCurrentProject(e.Name, e.ProjectID);
        }

        // Sets the current project within the Project View
        private void SetCurrentProject(string projectName, string projectId)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // RefreshAll reads this registry value back to pick the tab to select, so it must
                // be written before the rebuild.
                NordeRixSuiteAddIn.HelperClasses.RegistryHelper.SetStringUserValue("LastProjectGuid", projectId);
                this.RefreshAll();
                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                NordeRixSuiteAddIn.ErrorReporting.ReportErrorToGarviria(ex, string.Format("Failed to open project '{0}'", projectName));
            }
        }
        #endregion
        #region Form events
        /// <summary>
        /// Keeps the project panel at the same percentage of the parent's width when the control is
        /// resized. panelProjectParent is null when InitializeComponent never ran, as after a
        /// failed license check.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged (e);
			if (panelProjectParent != null)
			    panelProject.Width = fPercentProject * panelProjectParent.Width / 100;
		}

        private void splitter1_SplitterMoved(object sender, SplitterEventArgs e)
        {
            // Integer division truncates. For example, a 500-pixel panel in an 800-pixel parent
            // stores 62, not 62.5.
            fPercentProject = panelProject.Width * 100 / panelProjectParent.Width;
            AddIn.HelperClasses.RegistryHelper.SetIntUserValue("SplitterInProjects", fPercentProject);
        }
        /// <summary>
        /// Clicking the mode that is already active does nothing, so the editor's unsaved text is
        /// not reloaded.
        /// </summary>
        private void btnNotes_Click(object sender, EventArgs e)
        {
            if (currentMode != PreviewMode.Notes)
            this.ResetPreview(PreviewMode.Notes);
        }

        private void btnProgress_Click(object sender, EventArgs e)
        {
            if (currentMode != PreviewMode.Progress)
                this.ResetPreview(PreviewMode.Progress);
        }
        #endregion
        #region Project Event Handling
        /// <summary>
        /// Handles the event when the Project control changes the focus to a new node.
        /// </summary>
        private void fProjectPad_TaskSelectionChanged()
        {
            // Get the EntryID of the task that was selected.
            string entryID = fProjectPad.GetFocusedNodeEntryID();

            // Just to be sure we aren't doing this twice (since this event fires three times)
            if (entryID != this.currentTaskEntryID)
            {
                // Save notes for the prior node
                this.SavePreviewInformation();

                // The save above still used the previous node type and EntryID. The new type is
                // stored only after that save.
                NodeType taskNodeType = fProjectPad.GetFocusedNodeType();
                // The panel is swapped only in Progress mode, and only when a real node type
                // differs from the one shown. For example, moving from a leaf to an internal node
                // swaps the leaf panel for the rolled-up one, while in Notes mode nothing changes.
                bool needsPreviewModeChange = (this.currentMode == PreviewMode.Progress) && (taskNodeType != NodeType.None) && !(this.currentNodeType == taskNodeType);
                this.currentNodeType = taskNodeType;
                if (needsPreviewModeChange)
                    ChangePreviewMode(PreviewMode.Progress);

                // The new EntryID is set before the refresh, because UpdatePreviewBody resolves
                // the task from this field.
                this.currentTaskEntryID = entryID;
                
                this.UpdatePreviewBody();

            }
        }
        /// <summary>
        /// When the focused task is opened in its own window, pending preview edits are saved to it
        /// first.
        /// </summary>
        private void fProjectPad_OpeningTask(string entryID)
        {
            if (entryID == this.currentTaskEntryID)
                this.SavePreviewInformation();
        }
        /// <summary>
        /// An outside change to the focused task refreshes the preview in change-event mode, where
        /// already-tracked notes do not reset the editor.
        /// </summary>
        private void fProjectPad_TaskChangedOutsideOfProjects(string entryID)
        {
            if (entryID == this.currentTaskEntryID)
                this.UpdatePreviewBody(true);
        }
        /// <summary>
        /// Asks the user for scope (selected task or entire project) and report type (detail or
        /// summary), builds the HTML body, and opens it as a new draft email. It returns at once
        /// when the pad is empty or has no top-level nodes.
        /// </summary>
        private void EmailReport()
        {
            // Do not generate a report if the projects window has no tasks / tabs
            if (fProjectPad.IsClear() || fProjectPad.GetTopLevelNodes().Count == 0)
                return;

            // Get the current task name
            Outlook.TaskItem focusedTask = null;
            // If the focused task cannot be read, the error is reported and the dialog opens with
            // an empty task name.
            string taskName = "";
            try
            {
                focusedTask = this.fProjectPad.GetTaskFromEntryID(this.currentTaskEntryID);
                taskName = focusedTask.Subject;
            }
            catch (Exception ex)
            {
                ShowUnhandledException(ex, "An unexpected error occured while finding the current task for the email report dialog");
            }
            finally  // Cleanup 
            {
                if (focusedTask != null)
                    try { AddIn.Connect.CleanlyReleaseComObject(focusedTask); }
                    catch { }
            }

            // Get options from the user
            EmailReportPopup reportOptionPopup = new EmailReportPopup(taskName, this.fProjectPad.ProjectName);
            // Nothing is sent or created unless the user confirms the dialog.
            if(reportOptionPopup.ShowDialog()==DialogResult.OK)
            {
                string body="";
                // Generate a detail report of the single task
                if (reportOptionPopup.SelectedTaskChecked == true && reportOptionPopup.DetailReportChecked == true)
                    body = fProjectPad.GenerateDetailHtml(true);
                else
                {
                    // Generate a summary report of the single task
                    if (reportOptionPopup.SelectedTaskChecked == true && reportOptionPopup.SummaryReportChecked == true)
                    {
                        Outlook.TaskItem taskItem = null;
                        try
                        {
                            taskItem = fProjectPad.GetTaskFromEntryID(this.currentTaskEntryID);

                            ArrayList allEntryIDs = fProjectPad.GetLeafEntryIDsFromFocusedNodeTraverse(IxdedorProject.NodeCompletionStatus.All);
                            ArrayList notStartedStatusEntryIDs = fProjectPad.GetLeafEntryIDsFromFocusedNodeTraverse(IxdedorProject.NodeCompletionStatus.NotStarted);
                            ArrayList inProgressStatusEntryIDs = fProjectPad.GetLeafEntryIDsFromFocusedNodeTraverse(IxdedorProject.NodeCompletionStatus.InProgress);
                            ArrayList completeStatusEntryIDs = fProjectPad.GetLeafEntryIDsFromFocusedNodeTraverse(IxdedorProject.NodeCompletionStatus.Completed);
                            int actualWork, estimatedWork, redCount, yellowCount, greenCount;
                            this.GetRollUpInformation(allEntryIDs, notStartedStatusEntryIDs, inProgressStatusEntryIDs, 
                                completeStatusEntryIDs, out actualWork, out estimatedWork, out redCount, out yellowCount, out greenCount);
                            // As in the preview, remaining work is clamped at zero and remaining
                            // duration is capped at the total duration.
                            int remainingWork = (estimatedWork - actualWork) >= 0 ? (estimatedWork - actualWork) : 0;

                            decimal remainingDuration = TaskHelper.CalculateDuration(DateTime.Now.Date, taskItem.DueDate) - 1;
                            decimal totalDuration = TaskHelper.CalculateDuration(taskItem.StartDate, taskItem.DueDate);
                            // Verify that the remaining duration is not greater than the total duration to 
                            // compensate for rounding
                            remainingDuration = remainingDuration <= totalDuration ? remainingDuration : totalDuration;

                            // Work
                            body = fProjectPad.GenerateSummaryHtml(false, taskItem.PercentComplete, taskItem.StartDate, taskItem.DueDate,
                                totalDuration, remainingDuration, estimatedWork, remainingWork, actualWork,
                                notStartedStatusEntryIDs.Count, inProgressStatusEntryIDs.Count, completeStatusEntryIDs.Count,
                                redCount, yellowCount, greenCount);
                        }
                        catch (Exception ex)
                        {
                            ShowUnhandledException(ex, "An unexpected error occured while creating the summary email report");
                        }
                        finally
                        {
                            #region Cleanup
                            if (taskItem != null)
                                try { AddIn.Connect.CleanlyReleaseComObject(taskItem); }
                                catch { }
                            #endregion
                        }
                    }
                    else
                    {
                        // Generate a detail report of the entire project
                        if (reportOptionPopup.EntireProjectChecked == true && reportOptionPopup.DetailReportChecked == true)
                            body = fProjectPad.GenerateDetailHtml(false);
		
                        // Generate a summary report of the entire project
                        else if (reportOptionPopup.EntireProjectChecked == true && reportOptionPopup.SummaryReportChecked == true)
                        {
                            // Generate report of project based on project node (NOT task / subtask)
                            int percentComplete = 0;
                            // The project start begins at the maximum date and the due date at the
                            // minimum, so the first non-null value on any top-level node replaces
                            // each one.
                            DateTime startDate = DateTime.MaxValue, dueDate = DateTime.MinValue;
                            decimal totalDuration = 0, remainingDuration = 0;
                            int estimatedWork = 0, remainingWork = 0, actualWork = 0, totalTasks = 0, notStarted = 0, inProgress = 0, complete = 0;
							int redCount = 0, yellowCount = 0, greenCount = 0;
                            ArrayList projectNodes = fProjectPad.GetTopLevelNodes();
                            foreach (DevExpress.XtraTreeList.Nodes.TreeListNode projectNode in projectNodes)
                            {
                                try
                                {
                                    IxdedorProject.ProjectTaskData data = (IxdedorProject.ProjectTaskData)projectNode.Tag;

                                    // Percent complete is summed here and averaged after the loop.
                                    // For example, top-level nodes at 40 and 90 give 130 / 2 = 65.
                                    percentComplete += (int)data.GetValue(IxdedorProject.TaskField.PercentComplete);
                                    // NULL_DATE values are skipped, so the report spans the
                                    // earliest real start and the latest real due date across the
                                    // top-level nodes.
                                    if ((DateTime)data.GetValue(IxdedorProject.TaskField.StartDate) != AddIn.HelperClasses.OutlookHelper.NULL_DATE &&
                                        (DateTime)data.GetValue(IxdedorProject.TaskField.StartDate) < startDate)
                                        startDate = (DateTime)data.GetValue(IxdedorProject.TaskField.StartDate);
                                    if ((DateTime)data.GetValue(IxdedorProject.TaskField.DueDate) != AddIn.HelperClasses.OutlookHelper.NULL_DATE &&
                                        (DateTime)data.GetValue(IxdedorProject.TaskField.DueDate) > dueDate)
                                        dueDate = (DateTime)data.GetValue(IxdedorProject.TaskField.DueDate);

                                    ArrayList allEntryIDs = fProjectPad.GetLeafEntryIDsFromNodeTraverse(projectNode, IxdedorProject.NodeCompletionStatus.All);
                                    ArrayList notStartedStatusEntryIDs = fProjectPad.GetLeafEntryIDsFromNodeTraverse(projectNode, IxdedorProject.NodeCompletionStatus.NotStarted);
                                    ArrayList inProgressStatusEntryIDs = fProjectPad.GetLeafEntryIDsFromNodeTraverse(projectNode, IxdedorProject.NodeCompletionStatus.InProgress);
                                    ArrayList completeStatusEntryIDs = fProjectPad.GetLeafEntryIDsFromNodeTraverse(projectNode, IxdedorProject.NodeCompletionStatus.Completed);

                                    notStarted += notStartedStatusEntryIDs.Count;
									inProgress += inProgressStatusEntryIDs.Count;
									complete += completeStatusEntryIDs.Count;

                                    int currentActual, currentEstimated;
									int currentRed, currentYellow, currentGreen;
                                    this.GetRollUpInformation(allEntryIDs, notStartedStatusEntryIDs, inProgressStatusEntryIDs, 
										completeStatusEntryIDs, out currentActual, out currentEstimated, out currentRed, out currentYellow, out currentGreen);
                                    estimatedWork += currentEstimated;

                                    actualWork += currentActual;

									redCount += currentRed;
									yellowCount += currentYellow;
									greenCount += currentGreen;
                                }
                                catch (Exception ex)
                                {
                                    ShowUnhandledException(ex, "An unexpected error occured while creating the project summary email report");
                                }
                            }
                            // The early return at the top of this method requires at least one
                            // top-level node, so the divisor here is never zero.
                            percentComplete = percentComplete / projectNodes.Count;
                            remainingWork = (estimatedWork - actualWork) >= 0 ? (estimatedWork - actualWork) : 0;

                            remainingDuration = TaskHelper.CalculateDuration(DateTime.Now.Date, dueDate) - 1;
                            totalDuration = TaskHelper.CalculateDuration(startDate, dueDate);
                            // Verify that the remaining duration is not greater than the total duration to 
                            // compensate for rounding
                            remainingDuration = remainingDuration <= totalDuration ? remainingDuration : totalDuration;

                            body = fProjectPad.GenerateSummaryHtml(true, percentComplete, startDate, dueDate,
                                totalDuration, remainingDuration, estimatedWork, remainingWork, actualWork,
                                notStarted, inProgress, complete, redCount, yellowCount, greenCount);
                        }
                    }
                }
                // A summary's roll-up added its tasks to the progress preview's tree as well: the
                // preview is filled again, so that it lists them once.
                this.UpdatePreviewBody();
                // Get a new email message and append the body w/ our EntryList.
                {
                    Outlook.MAPIFolder	drafts	= null;
                    Outlook.MailItem	email	= null;

                    try 
                    {
                        // The report is created as a new item in the default Drafts folder with
                        // the HTML body. If no option combination matched, the body is still
                        // empty.
                        drafts=(AddIn.Connect.OutlookNamespace).GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDrafts);
                        email=(Outlook.MailItem)drafts.Items.Add(Outlook.OlItemType.olMailItem);
                        email.HTMLBody=body;
                        // Display(false) opens the message without blocking, leaving the user to
                        // review and send it.
                        email.Display(false);
                    } 
                    catch (Exception ex) 
                    { 
                        ShowUnhandledException(ex, "An unexpected error occurred while creating the email report.");
                    }
                    finally
                    {
                        #region Cleanup
                        AddIn.Connect.CleanlyReleaseComObject(drafts);
                        AddIn.Connect.CleanlyReleaseComObject(email);
                        #endregion
                    }
                }
            }		
        }
        #endregion
        #region Project Tools Context Menu
        /// <summary>
        /// Shows the Project Tools menu under its label. Project-specific items are enabled only
        /// when the selected tab holds a Project, and Show or Hide is offered according to that
        /// project's hidden state.
        /// </summary>
        private void labelProjectTools_Click(object sender, System.EventArgs e)
        {
            // True here means no project is selected, so the project actions are disabled and both
            // Show and Hide are turned off.
            bool showHide = true;
            if (this.fTabs != null && this.fTabs.SelectedTab != null)
                if (this.fTabs.SelectedTab.Tag is Project)
                    showHide = false;
            this.miRename.Enabled = !showHide;
			this.miDelete.Enabled = !showHide;
			this.miSaveTemplate.Enabled = !showHide;
			this.miFieldChooser.Enabled = !showHide;
			this.miAddExisting.Enabled = !showHide;
			this.miExportToExcel.Enabled = !showHide;
            if (showHide)
            {
                this.miShow.Visible = false;
                this.miHide.Visible = true;
                this.miShow.Enabled = false;
                this.miHide.Enabled = false;
            }
            else
            {
                this.miShow.Enabled = true;
                this.miHide.Enabled = true;
                this.miShow.Visible = ((Project)this.fTabs.SelectedTab.Tag).Hidden;
                this.miHide.Visible = !this.miShow.Visible;
            }

            // Opens the menu 22 pixels below the label's top-left corner, just under the label.
            Point location = new Point(0, 22);
            this.cmProjectTools.Show(this.labelProjectTools, location);
        }

		private void miCreate_Click(object sender, System.EventArgs e)
		{
			try
			{
				OnCreateProject();
			}
			catch(Exception ex)
			{
				ShowUnhandledException(ex, "An unexpected error occurred while creating a new project.");
			}		
		}

		private void miRename_Click(object sender, System.EventArgs e)
		{
			try
			{
				OnRenameProject();
			}
			catch(Exception ex)
			{
				ShowUnhandledException(ex, "An unexpected error occurred while renaming the project.");
			}
		}

		private void miDelete_Click(object sender, System.EventArgs e)
		{
			try
			{
				OnDeleteProject();
			}
			catch(Exception ex)
			{
				ShowUnhandledException(ex, "An unexpected error occurred while deleting project items.");
			}
		}

		private void miShowHidden_Click(object sender, System.EventArgs e)
		{
			try
			{
				OnShowHidden(!miShowHidden.Checked);
			}
			catch(Exception ex)
			{
				ShowUnhandledException(ex, "An unexpected error occurred while showing (un)hidden projects.");
			}
		}

		private void miShow_Click(object sender, System.EventArgs e)
		{
			try
			{
				OnHideProject(false);
			}
			catch(Exception ex)
			{
				ShowUnhandledException(ex, "An unexpected error occurred while showing the project.");
			}
		}

		private void miHide_Click(object sender, System.EventArgs e)
		{
			try
			{
				OnHideProject(true);
			}
			catch(Exception ex)
			{
				ShowUnhandledException(ex, "An unexpected error occurred while hiding the project.");
			}
		}

		private void miSaveTemplate_Click(object sender, System.EventArgs e)
		{
			this.OnCreateTemplate();
		}

		private void miFieldChooser_Click(object sender, System.EventArgs e)
		{
			this.fProjectPad.OnFieldChooser();
		}

		private void miAddExisting_Click(object sender, System.EventArgs e)
		{
			try
			{
				fProjectPad.Execute(new IxdedorProject.AddTasksCommand());
			}
			catch(Exception ex)
			{
				ShowUnhandledException(ex, "An unexpected error occurred while adding tasks to the project.");
			}
		}

        /// <summary>
        /// Every add, change or delete event from the project list rebuilds all the tabs.
        /// </summary>
        private void fProjectList_ListChanged()
        {
            this.RefreshAll();
        }

		/// <summary>
		/// Suggests the current project's name as the file name in the user's Personal folder and
		/// passes the chosen path to the pad, which writes the export.
		/// </summary>
		private void miExportToExcel_Click(object sender, System.EventArgs e)
		{
            try
            {
                // The dialog is disposed when the using block ends, whether or not the user
                // confirmed.
                using (SaveFileDialog dialog = new SaveFileDialog())
                {
                    dialog.AddExtension = true;
                    dialog.DefaultExt = ".xls";
                    dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    dialog.Title = "Export Project to Excel...";
                    dialog.Filter = "Excel (*.xls)|*.xls";
                    dialog.FileName = this.fProjectPad.ProjectName;
                    // Check for any bad characters in the file name, which Windows doesn't allow
                    foreach (char invalidFileNameChar in Path.GetInvalidFileNameChars())
                    {
                        // As in OnCreateTemplate, a single invalid character blanks the whole
                        // suggested name, leaving the user to type one.
                        if (dialog.FileName.IndexOf(invalidFileNameChar) >= 0)
                        {
                            dialog.FileName = "";
                            break;
                        }
                    }

                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        this.fProjectPad.ExportToExcel(dialog.FileName);
                        Cursor.Current = Cursors.Default;
                    }
                }
            }
            catch (Exception ex)
            {
                this.ShowUnhandledException(ex, "An error occured while exporting the project to Excel");
            }
        }
        #endregion    
    }
}
