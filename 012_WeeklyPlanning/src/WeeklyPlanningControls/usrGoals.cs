/*
 * Shows the goals folder of the mail store as a tree of goals (root nodes) and their steps, with a
 * notes box for the focused item, and writes every edit straight back to the store. Loading runs
 * through fnFetchNewData, or through fnFetchOlData when no order is stored yet. Either path reads
 * the folder into a DataTable and appends nodes whose ParentID, LinkType and Order properties
 * rebuild the hierarchy, and fnSetOrder then renumbers every item in visible order. Cell edits,
 * the notes box, menus and toolbar all save through UpdateGoalItem or direct MAPI property
 * updates, keyed by each row's EntryID cell. Scheduling turns a step into an appointment or task
 * and records the link type. The host page supplies drag data through public properties and gets
 * toolbar state back through events.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NordeRixSuiteAddIn;
using Outlook = Microsoft.Office.Interop.Outlook;
using NordeRixSuiteAddIn.HelperClasses;
using Garviria.Data;
using Garviria.Common.Controls.CommandBar;
using Garviria.Mapi;
using Message = Garviria.Mapi.Message;
using System.Drawing;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace WeeklyPlanning.WeeklyPlanningControls
{
    public partial class usrGoals : UserControl
    {
        public const uint WM_KEYDOWN = 0x0100;
        public const uint WM_KEYUP = 0x0101;
        /// <summary>
        /// Message class stamped on every item created here and written again on every
        /// UpdateGoalItem save, so items keep this class after any edit made in this control.
        /// </summary>
        const string GOALS_CLASS = "IPM.Task.Goals";
        /// <summary>
        /// True until the first SplitterMoved event; that first event restores the stored width
        /// instead of saving it.
        /// </summary>
        bool start = true;
        /// <summary>
        /// Deadline put back into the editor and the focused row when the user refuses a past date
        /// in repositoryItemDateEdit1_DateTimeChanged; it is taken from the focused row's Deadline
        /// cell just before it is put back.
        /// </summary>
        DateTime m_dtOriginal = DateTime.Now;
        /// <summary>
        /// Raised on a left click over a node, only when blnLoad is set, with that node's subject
        /// (empty when the cell is null).
        /// </summary>
        public event GoalsDragItem GoalsDragItemEvent;
        /// <summary>
        /// These three are raised with false by _DeleteGoal, only when blnLoad is set, once the
        /// last root node is gone, so the host can disable its own matching buttons.
        /// </summary>
        public event GoalsEnableToolbar GoalsEnableToolbarEventCutCopy;
        public event GoalsEnableToolbar GoalsToolbarEventPaste;
        public event GoalsEnableToolbar GoalsEnableToolbarEventDelete_Steps;
        /// <summary>
        /// Raised after an appointment (false) or a task (true) has been linked to a step.
        /// </summary>
        public event RefreshDailyTask RefreshDailyTaskEventGoals;
        /// <summary>
        /// On the weekly planning page this is raised with an enable flag and a direction name
        /// ("Left", "Right", "Up", "Down") instead of changing tsbLeft, tsbRight, tsbUp and tsbDown
        /// directly.
        /// </summary>
        public event Indentation IndentationRules;
        /// <summary>
        /// Last hit test of the tree; it stays null until Load runs, and until then
        /// treeListGoals_MouseMove returns early.
        /// </summary>
        TreeListHitInfo m_HitInfo;
        /// <summary>
        /// Helper over the goals folder, built in the constructor from its EntryID and name; item
        /// lookups, item creation and the load query all go through it.
        /// </summary>
        OutlookFolderHelper m_folderHelper;
        /// <summary>
        /// Set in Load from a one-shot flag; chooses between driving this control's own arrow
        /// buttons and raising IndentationRules.
        /// </summary>
        bool m_bIsWeeklyPlanningGoalPage = false;
        /// <summary>
        /// Node Id of the last left-clicked or drop-target node; ChangeGoalsScheduleIcon and
        /// ChangeGoalsTaskIcon read it back and pass it to FindNodeByID.
        /// </summary>
        int iNode = 0;
        /// <summary>
        /// InitMenus builds these two fresh before each step menu is shown, and fGestureMenu_Popup
        /// fills the menu from fCommands.
        /// </summary>
        CommandBarItemCollection fCommands;
        CommandBarContextMenu fGestureMenu;
        /// <summary>
        /// True only when Load found the weekly planner flag; gates the host notification events.
        /// </summary>
        bool blnLoad;
        /// <summary>
        /// Deadline for an item dropped from the host, set through DeadLine before the drop.
        /// </summary>
        DateTime dtDeadLine;
        /// <summary>
        /// Subject of the item the host is dragging in; a non-blank value is what makes
        /// treeListGoals_DragDrop add a step, and that drop clears it again.
        /// </summary>
        string strDragItem = "";
        /// <summary>
        /// "Task" selects the task path in treeListGoals_DragDrop; any other value is handled as an
        /// appointment.
        /// </summary>
        string strDragType = "";
        string strDragFrom = "";
        /// <summary>
        /// Opens the goals folder only long enough to copy its EntryID and name into the helper.
        /// The finally block releases the COM folder whether or not that worked, and a failure is
        /// reported but does not stop the control from being built.
        /// </summary>
        public usrGoals()
        {
            Outlook.MAPIFolder goalsFolder = null;
            try
            {
                goalsFolder = Connect.GetFolderThatMustBeReleased(Connect.Folder.Goals);
                m_folderHelper = new OutlookFolderHelper(goalsFolder.EntryID, goalsFolder.Name);
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "An error occured while initializing the Goals folder helper.");
            }
            finally
            {
                Connect.CleanlyReleaseComObject(goalsFolder);
            }
            InitializeComponent();
            // The arrow buttons take their images from the shared toolbar image list by index.
            toolStrip1.ImageList = NordeRixSuiteAddIn.Images.ToolbarImages.SmallImages;
            tsbLeft.ImageIndex = 13;
            tsbRight.ImageIndex = 14;
            tsbUp.ImageIndex = 15;
            tsbDown.ImageIndex = 16;
            // Button states are polled on every idle pass rather than pushed from each edit; the
            // handler detaches itself once the control is disposing.
            Application.Idle += new EventHandler(Application_Idle);
        }

        /// <summary>
        /// Compares each toolbar button's Enabled state with its Can* check and flips the first one
        /// that differs, then stops, so one call changes at most one button. Buttons without a Can*
        /// check keep whatever state they have.
        /// </summary>
        private void Application_Idle(object sender, EventArgs e)
        {
            // Exit if user control is disposing or disposed
            if (Disposing || IsDisposed)
            {
                // Removing a new delegate works because delegate equality compares target and
                // method, so this detaches the handler that was added in the constructor.
                Application.Idle -= new EventHandler(Application_Idle);
                return;
            }

            // Loop through all of the items in the tool strip
            for (int i = 0; i < toolStrip1.Items.Count; i++)
            {
                ToolStripButton button = toolStrip1.Items[i] as ToolStripButton;

                // Found a button that is a ToolStripButton
                if (button != null)
                {
                    // Get the current state of the button
                    bool enabled = button.Enabled;
                    bool newEnabled = enabled;

                    // Check each button against known values
                    if (button == tsbCopy)
                        newEnabled = CanCopy();
                    else if (button == tsbCut)
                        newEnabled = CanCut();
                    else if (button == tsbDelete)
                        newEnabled = CanDelete();
                    else if (button == tsbPaste)
                        newEnabled = CanPaste();
                    else if (button == tsbAddStep)
                        newEnabled = CanAddStep();

                    // Check to see if the state of the button has changed
                    if (enabled != newEnabled)
                    {
                        // Change the state of the button
                        button.Enabled = newEnabled;
                        // Leaves the loop after the first change; any other mismatched buttons
                        // wait for a later idle pass.
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Copy needs at least one root node and a text selection, either in the notes box while it
        /// has focus or in the in-cell text editor of the focused row.
        /// </summary>
        public bool CanCopy()
        {
            bool canCopy = false;

            if (treeListGoals.Nodes.Count > 0)
            {
                if (txtBody.Focused && txtBody.SelectionLength > 0)
                    canCopy = true;
                else
                {
                    if (treeListGoals.FocusedNode.Id >= 0)
                    {
                        // ActiveEditor is null when no cell is being edited, and the as-cast then
                        // yields null, so the check fails.
                        DevExpress.XtraEditors.TextEdit textEdit = treeListGoals.ActiveEditor as DevExpress.XtraEditors.TextEdit;
                        if (textEdit != null && textEdit.SelectionLength > 0)
                            canCopy = true;
                    }
                }
            }
            return canCopy;
        }
        public bool CanCut()
        {
            // Cut uses exactly the same conditions as copy.
            return CanCopy();
        }
        /// <summary>
        /// Delete is allowed whenever a root node exists and the focused node has a non-negative
        /// Id.
        /// </summary>
        public bool CanDelete()
        {
            if (treeListGoals.Nodes.Count > 0)
            {
                if (treeListGoals.FocusedNode.Id >= 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Paste needs nodes, text on the clipboard and a target: either the enabled, focused notes
        /// box or an active in-cell text editor.
        /// </summary>
        public bool CanPaste()
        {
            bool canPaste = false;
            if (treeListGoals.Nodes.Count > 0)
            {
                if (Clipboard.ContainsText())
                {
                    if (txtBody.Focused && txtBody.Enabled)
                        canPaste = true;
                    else
                    {
                        if (treeListGoals.FocusedNode.Id >= 0)
                        {
                            DevExpress.XtraEditors.TextEdit textEdit = treeListGoals.ActiveEditor as DevExpress.XtraEditors.TextEdit;
                            if (textEdit != null)
                                canPaste = true;
                        }
                    }
                }
            }
            return canPaste;
        }
        /// <summary>
        /// A step needs at least one root node to attach to.
        /// </summary>
        public bool CanAddStep()
        {
            if (treeListGoals.Nodes.Count > 0)
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// Write-only input from the host, read when an item is dropped.
        /// </summary>
        public DateTime DeadLine
        {
            set { dtDeadLine = value; }
        }

        /// <summary>
        /// The host sets this before dragging an item onto the tree; treeListGoals_DragDrop reads
        /// it and clears it.
        /// </summary>
        public string GoalsDragData
        {
            get { return strDragItem; }
            set { strDragItem = value; }
        }

        public string GoalsDragItemType
        {
            get { return strDragType; }
            set { strDragType = value; }
        }

        public string DragFrom
        {
            get { return strDragFrom; }
            set { strDragFrom = value; }
        }

        /// <summary>
        /// The new step's parent is the focused node when that node is a root, and otherwise the
        /// focused node's parent. The store item is created first so that its EntryID can go into
        /// the new row. Errors are swallowed.
        /// </summary>
        private void _AddIntermediateStep()
        {
            try
            {
                int parentID = 0;
                string parentEntryID = null;

                if (treeListGoals.FocusedNode.ParentNode == null)           // If Goal Step is Focused
                {
                    parentID = treeListGoals.FocusedNode.Id;
                    parentEntryID = (treeListGoals.FocusedNode).GetValue(EntryID).ToString();
                }
                else                                                        // If Intermediate Step is Focused
                {
                    parentID = (treeListGoals.FocusedNode.ParentNode).Id;
                    parentEntryID = (treeListGoals.FocusedNode.ParentNode).GetValue(EntryID).ToString();
                }
                // Commits any open cell edit before the tree changes, so a pending edit is applied
                // to the row it was made in.
                treeListGoals.PostEditor();
                // Values fill the columns in designer order: Subject empty, EntryID, Body empty,
                // Deadline "None". Image 1 is the one the load code gives to steps without a link.
                treeListGoals.AppendNode(new object[] { "", AddInterMediateStep(parentEntryID, null), "", "None" }, parentID, 1, 1, -1);
                treeListGoals.Update();
                // Puts focus on the Subject column so the user can type the new name straight
                // away.
                treeListGoals.FocusedColumn = Subject;
            }
            catch { }

        }
        /// <summary>
        /// A one-shot flag set elsewhere decides the layout. When it is set, the flag is consumed
        /// and the control's contents are replaced by the tree alone, docked to fill, with drops
        /// allowed. Otherwise the full layout stays and drops are off. Data loads in both cases,
        /// and the first row's notes are shown with its editor opened.
        /// </summary>
        private void usrGoals_Load(object sender, EventArgs e)
        {
            try
            {
                if (OutlookClassLibraries.Constants.bShowWeeklyPlanner)
                {
                    m_bIsWeeklyPlanningGoalPage = true;
                    blnLoad = true;
                    OutlookClassLibraries.Constants.bShowWeeklyPlanner = false;
                    toolStrip1.Visible = true;
                    // Clearing removes the split containers, notes box and toolbar from this
                    // control, leaving only the tree.
                    this.Controls.Clear();
                    this.Controls.Add(treeListGoals);
                    treeListGoals.Dock = DockStyle.Fill;
                    treeListGoals.AllowDrop = true;
                }
                else
                {
                    m_bIsWeeklyPlanningGoalPage = false;
                    treeListGoals.AllowDrop = false;
                }
                LoadGoalsData();
                // Creating the hit info here is what lets treeListGoals_MouseMove begin doing
                // work.
                m_HitInfo = new TreeListHitInfo();
                if (treeListGoals.Nodes.Count > 0)
                {
                    // Shows the notes of the row at visible index 0.
                    _SetSubject(0);
                    treeListGoals.Focus();
                    treeListGoals.ShowEditor();
                    treeListGoals.FocusedColumn = treeListGoals.Columns["Subject"];
                }
                // Replaces the null date set in the designer with null.
                repDateDeadline.NullDate = null;
                // Restores the per-user notes split position, or 630 when none is stored. The
                // handler is attached only afterwards, so this assignment does not reach it.
                splitContainer1.SplitterDistance = RegistryHelper.GetIntUserValue("WeeklyPlanningGoalsNotesSplit", 630);
                splitContainer1.SplitterMoved += new SplitterEventHandler(splitContainer1_SplitterMoved);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Shows the given subject in the notes header and the body in the notes box without
        /// touching the tree.
        /// </summary>
        private void _SetSubject(string subject, string body)
        {
            try
            {
                lblNotes.Text = "Notes : " + subject;
                txtBody.Text = body;
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in _SetSubject");
            }
        }
        /// <summary>
        /// Reads subject and body from the row at visible index iRow; a null subject shows just the
        /// label, and a null body clears the box.
        /// </summary>
        private void _SetSubject(int iRow)
        {
            try
            {
                if (treeListGoals.GetNodeByVisibleIndex(iRow).GetValue(Subject) == null)
                    lblNotes.Text = "Notes : ";
                else
                    lblNotes.Text = "Notes : " + treeListGoals.GetNodeByVisibleIndex(iRow).GetValue(Subject).ToString();
                txtBody.Text = treeListGoals.GetNodeByVisibleIndex(iRow).GetValue(Body) != null ? treeListGoals.GetNodeByVisibleIndex(iRow).GetValue(Body).ToString() : "";
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in _SetSubject");
            }
        }

        #region GoalsFromOutlook

        /// <summary>
        /// Column order matters, because both fetch methods fill rows by position (0 = IsCompleted
        /// through 9 = Order). EntryID is required and unique, so adding a second row with the same
        /// EntryID throws a ConstraintException and ends that load.
        /// </summary>
        private void CreateGoalTable(System.Data.DataTable dt)
        {
            dt.Columns.Add("IsCompleted", typeof(bool));
            dt.Columns.Add("ParentImg", typeof(string));
            dt.Columns.Add("StepImg", typeof(string));
            dt.Columns.Add("Subject", typeof(string));
            dt.Columns.Add("Deadline", typeof(string));
            dt.Columns.Add("EntryID", typeof(string));
            dt.Columns["EntryID"].AllowDBNull = false;
            dt.Columns["EntryID"].Unique = true;
            dt.Columns.Add("Body", typeof(string));
            dt.Columns.Add("ParentID", typeof(string));
            dt.Columns.Add("LinkType", typeof(string));
            dt.Columns.Add("Order", typeof(double));
        }

        /// <summary>
        /// Wraps the fetch in BeginUpdate and EndUpdate. The catch reports and swallows errors, so
        /// EndUpdate always runs and the tree repaints with whatever nodes were added before a
        /// failure.
        /// </summary>
        private void LoadGoalsData()
        {
            treeListGoals.BeginUpdate();

            try
            {
                fnFetchNewData();
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in LoadGoalsData");
            }
            treeListGoals.EndUpdate();
        }
        #endregion

        #region ContextMenu


        /// <summary>
        /// Built fresh on every right click. An empty tree offers only New Goal. A focused root
        /// gets New Goal, Add Intermediate Step and a delete entry naming the whole goal, while a
        /// focused step gets only Add Intermediate Step and Delete Intermediate Step.
        /// </summary>
        private void _ContextMenu_Goals(Point p)
        {
            ContextMenu menu = new ContextMenu();
            MenuItem menuItem = null;

            if (treeListGoals.Nodes.Count == 0)
            {
                menuItem = new MenuItem();
                menu.MenuItems.Add(menuItem);
                menuItem.Text = "New Goal";
                menuItem.Click += new EventHandler(menuItem_Click);
            }
            else
            {
                if (treeListGoals.FocusedNode.ParentNode == null)
                {
                    menuItem = new MenuItem();
                    menu.MenuItems.Add(menuItem);
                    menuItem.Text = "New Goal";
                    menuItem.Click += new EventHandler(menuItem_Click);
                }
                menuItem = new MenuItem();
                menu.MenuItems.Add(menuItem);
                menuItem.Text = "Add Intermediate Step";
                menuItem.Click += new EventHandler(menuItem_Click);
                menuItem = new MenuItem();
                menu.MenuItems.Add(menuItem);
                menuItem.Text = treeListGoals.FocusedNode.ParentNode == null ? "Delete Goal and its Intermediate Steps" : "Delete Intermediate Step";
                menuItem.Click += new EventHandler(menuItem_Click);
            }
            menu.Show(this.treeListGoals, p);
        }
        /// <summary>
        /// Dispatches on the menu text, so any wording change in _ContextMenu_Goals must be made
        /// here too; both delete captions run the same _DeleteGoal.
        /// </summary>
        private void menuItem_Click(object sender, EventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            if (item.Text.Equals("New Goal"))
            {
                _AddNewGoal();
                fnSetOrder();
            }
            else if (item.Text.Equals("Add Intermediate Step"))
            {
                _AddIntermediateStep();
                fnSetOrder();
            }
            else if (item.Text.Equals("Delete Goal and its Intermediate Steps") || item.Text.Equals("Delete Intermediate Step"))
            {
                _DeleteGoal();
            }
        }
        #endregion


        #region Goals

        /// <summary>
        /// A goal is stored as the same item type as a step, only with a null parent id; returns
        /// null when creation fails.
        /// </summary>
        private string AddNewGoal()
        {
            string entryID = null;
            try
            {
                entryID = AddInterMediateStep(null, null);
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in OutlookClassLibraries/OutLook/AddNewGoal");
            }
            return entryID;
        }

        /// <summary>
        /// Creates and saves a goals item whose ParentID user property holds sParentID (null for a
        /// root goal), and returns its EntryID, or null after reporting an error. The item is saved
        /// before EntryID is read, since the store assigns the id on save.
        /// </summary>
        private string AddInterMediateStep(string sParentID, string sLinkType)
        {
            string entryID = null;
            try
            {
                Outlook.TaskItem goal = null;
                
                SqlQueryWithParameters sqlQuery;
                string sqlString;
                // The same goals query that loading uses runs through the helper before the item
                // is created.
                QueryHelper.GetGoalsQueries(out sqlQuery, out sqlString);
                m_folderHelper.GetItems(sqlQuery, sqlString);
                goal = (Outlook.TaskItem)m_folderHelper.CreateItem(GOALS_CLASS);
                goal.MessageClass = GOALS_CLASS;
                // The parent's EntryID is the only link between a step and its goal; loading
                // rebuilds the tree from it.
                OutlookHelper.SetTextUserProperty(goal, MapiFields.Field_QuadeLin_ParentID, sParentID);
                goal.Save();
                entryID = goal.EntryID.ToString();
                // Released after use; only the EntryID string leaves this method.
                Connect.CleanlyReleaseComObject(goal);
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in OutlookClassLibraries/OutLook/AddNewGoal");
            }
            return entryID;
        }

        /// <summary>
        /// Appends a root node (parent -1, no image) for a freshly stored goal and focuses its
        /// Subject column for typing.
        /// </summary>
        private void _AddNewGoal()
        {
            try
            {
                treeListGoals.PostEditor();
                treeListGoals.AppendNode(new object[] { "", AddNewGoal(), "", "None" }, -1, -1, -1, -1);
                treeListGoals.Update();
                treeListGoals.FocusedColumn = Subject;
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in usrGoals/_AddNewGoal");
            }
        }
        /// <summary>
        /// Renumbering after the append gives the new goal the next order value, so it loads in the
        /// same place next time.
        /// </summary>
        public void tsbAddGoal_Click(object sender, EventArgs e)
        {

            _AddNewGoal();
            fnSetOrder();

        }
        /// <summary>
        /// Deletes the store items of the focused node and of every step below it. It then
        /// removes the focused node, and with it its
        /// subtree, from the tree. Afterwards it clears and refreshes the notes, and disables
        /// editing buttons (or notifies the host) when nothing is left.
        /// </summary>
        private void _DeleteGoal()
        {
            try
            {
                DeleteGoalItems(treeListGoals.FocusedNode);

                // Removing a node from Nodes also removes its child nodes from the tree.
                treeListGoals.Nodes.Remove(treeListGoals.FocusedNode);

                lblNotes.Text = "Notes : ";
                txtBody.Text = "";
                if (treeListGoals.FocusedNode != null)
                {
                    _SetSubject(treeListGoals.GetVisibleIndexByNode(treeListGoals.FocusedNode));
                }
                // When no root node is left, the delete, add-step, cut, copy and paste buttons are
                // disabled, and on the weekly page the host is told to do the same.
                if (treeListGoals.Nodes.Count == 0)
                {
                    tsbDelete.Enabled = false;
                    tsbAddStep.Enabled = false;
                    tsbCut.Enabled = false;
                    tsbCopy.Enabled = false;
                    tsbPaste.Enabled = false;
                    if (blnLoad)
                    {
                        GoalsEnableToolbarEventDelete_Steps(false);
                        GoalsEnableToolbarEventCutCopy(false);
                        GoalsToolbarEventPaste(false);
                    }
                }
                // Moves focus to the next visible row, which raises FocusedNodeChanged and the
                // button updates done there.
                treeListGoals.MoveNextVisible();

                // With no nodes at all, the four move and indent controls are disabled here,
                // either directly or through IndentationRules.
                if (treeListGoals.AllNodesCount == 0)
                {
                    if (!m_bIsWeeklyPlanningGoalPage)
                    {
                        tsbUp.Enabled = false;
                        tsbDown.Enabled = false;
                        tsbLeft.Enabled = false;
                        tsbRight.Enabled = false;
                    }
                    else
                    {
                        IndentationRules(false, "Left");
                        IndentationRules(false, "Right");
                        IndentationRules(false, "Up");
                        IndentationRules(false, "Down");
                    }
                }
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in usrGoals/_DeleteGoal");
            }
        }
        /// <summary>
        /// Deletes the store items of a node and of every step below it, at any depth.
        /// </summary>
        private void DeleteGoalItems(TreeListNode treeListNode)
        {
            foreach (TreeListNode child in treeListNode.Nodes)
                DeleteGoalItems(child);

            // Each item is looked up in the goals folder by the EntryID held in its row.
            Outlook.TaskItem taskToDelete = m_folderHelper.GetItemByID(treeListNode.GetValue(EntryID).ToString()) as Outlook.TaskItem;
            taskToDelete.Delete();
            Connect.CleanlyReleaseComObject(taskToDelete);
        }
        /// <summary>
        /// fnSetOrder indexes Nodes[0], so renumbering runs only while some node remains.
        /// </summary>
        public void tsbDelete_Click(object sender, System.EventArgs e)
        {
            _DeleteGoal();

            if (treeListGoals.AllNodesCount > 0)
            {
                fnSetOrder();
            }
        }
        /// <summary>
        /// Cuts from the notes box when it has a selection, otherwise from the active cell editor.
        /// The text is removed by joining the parts before and after the selection: "abcdef" with
        /// selection start 2 and length 3 becomes "ab" + "f" = "abf". The clipboard is cleared
        /// first, so a cut with no selection anywhere leaves it empty.
        /// </summary>
        public void tsbCut_Click(object sender, EventArgs e)
        {
            Clipboard.Clear();
            if (txtBody.SelectionLength > 0)
            {
                Clipboard.SetText(txtBody.SelectedText);
                txtBody.Text = txtBody.Text.Substring(0, txtBody.SelectionStart) + txtBody.Text.Substring(txtBody.SelectionStart + txtBody.SelectionLength);
                txtBody.Modified = true;
            }
            else
            {
                tsbCut.Enabled = true;
                // tsbCut stays enabled only while the cell editor has selected text.
                if (treeListGoals.ActiveEditor != null && (!(((DevExpress.XtraEditors.TextEdit)(treeListGoals.ActiveEditor)).SelectedText).Equals("")))
                {
                    Clipboard.SetText(((DevExpress.XtraEditors.TextEdit)(treeListGoals.ActiveEditor)).SelectedText);
                    ((DevExpress.XtraEditors.TextEdit)(treeListGoals.ActiveEditor)).Text = ((DevExpress.XtraEditors.TextEdit)(treeListGoals.ActiveEditor)).Text.Substring(0, ((DevExpress.XtraEditors.TextEdit)(treeListGoals.ActiveEditor)).SelectionStart) + ((DevExpress.XtraEditors.TextEdit)(treeListGoals.ActiveEditor)).Text.Substring(((DevExpress.XtraEditors.TextEdit)(treeListGoals.ActiveEditor)).SelectionStart + ((DevExpress.XtraEditors.TextEdit)(treeListGoals.ActiveEditor)).SelectionLength);
                }
                else
                    tsbCut.Enabled = false;
            }
        }
        /// <summary>
        /// Copies the notes selection and then the cell editor's selection; when both exist, the
        /// second SetText wins. Unlike cut, the clipboard is cleared only in the notes branch.
        /// </summary>
        public void tsbCopy_Click(object sender, EventArgs e)
        {
            if (txtBody.SelectionLength > 0)
            {
                string CopiedText = txtBody.SelectedText;
                Clipboard.Clear();
                Clipboard.SetText(CopiedText);
            }
            if (treeListGoals.ActiveEditor != null && ((DevExpress.XtraEditors.TextEdit)(treeListGoals.ActiveEditor)).SelectedText != "")
            {
                Clipboard.SetText(((DevExpress.XtraEditors.TextEdit)(treeListGoals.ActiveEditor)).SelectedText);
            }
        }
        /// <summary>
        /// Pastes into the focused notes box and also into any active cell editor, so both can
        /// receive the text in one click.
        /// </summary>
        public void tsbPaste_Click(object sender, EventArgs e)
        {
            if (txtBody.Focused)
                txtBody.Paste();
            if (treeListGoals.ActiveEditor != null)
            {
                ((DevExpress.XtraEditors.TextEdit)(treeListGoals.ActiveEditor)).Paste();
            }
        }
        /// <summary>
        /// Notes are read-only while the tree is empty, since there is no item for them to be saved
        /// to.
        /// </summary>
        private void txtBody_Enter(object sender, EventArgs e)
        {
            if (treeListGoals.Nodes.Count < 1)
                txtBody.ReadOnly = true;
            else
                txtBody.ReadOnly = false;

        }

        #endregion


        #region Events
        /// <summary>
        /// Draws a completed or open check image in place of the node image: index 7 when
        /// IsCompleted reads "True", otherwise 6, with null counting as open. The image sits at x =
        /// 4 and is centred vertically; bounds Y 40, height 20 and image height 16 give y = 40 +
        /// (20 − 16) / 2 = 42. Both branches of the SelectImageIndex test draw the same way.
        /// </summary>
        private void treeListGoals_CustomDrawNodeImages(object sender, CustomDrawNodeImagesEventArgs e)
        {
            try
            {
                string strIsCompleted = null;

                if (e.Node.GetValue(IsCompleted) == null)
                    strIsCompleted = "False";
                else
                    strIsCompleted = e.Node.GetValue(IsCompleted).ToString();

                Image image = null;

                if (strIsCompleted.Equals("True"))
                    image = imageCollection1.Images[7];
                else
                    image = imageCollection1.Images[6];

                if (e.SelectImageIndex.Equals(-1))
                {
                    e.Graphics.DrawImage(image, new Point(4, e.Bounds.Y + (e.Bounds.Height - imageCollection1.ImageSize.Height) / 2));
                }
                else
                    e.Graphics.DrawImage(image, new Point(4, e.Bounds.Y + (e.Bounds.Height - imageCollection1.ImageSize.Height) / 2));
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in usrGoals/treeListGoals_CustomDrawNodeImages");
            }

        }

        /// <summary>
        /// Hit-tests the click, focuses that node and then acts on the button. A left click on a
        /// node informs the host, opens the step command menu over a step's cell and toggles
        /// completion inside the check area. A right click opens the goals context menu. Errors are
        /// swallowed.
        /// </summary>
        private void treeListGoals_MouseDown(object sender, MouseEventArgs e)
        {
            // Clears a shared clipboard flag on every click in the tree.
            OutlookClassLibraries.Constants.bClipBoard = false;
            try
            {
                Point p = new Point(e.X, e.Y);

                m_HitInfo = treeListGoals.CalcHitInfo(p);
                // Focus follows the mouse for either button; HitInfo.Node is null over empty
                // space.
                treeListGoals.FocusedNode = m_HitInfo.Node;
                if (e.Button.Equals(MouseButtons.Left) && treeListGoals.CalcHitInfo(p).Node != null)
                {
                    if (blnLoad)
                    {
                        if (!treeListGoals.Nodes.Count.Equals(0))
                        {
                            string subject = "";
                            if (treeListGoals.CalcHitInfo(p).Node.GetValue(Subject) != null)
                            {
                                subject = treeListGoals.CalcHitInfo(p).Node.GetValue(Subject).ToString();
                            }
                            GoalsDragItemEvent(subject);
                            // Remembers the clicked node for a later ChangeGoalsScheduleIcon or
                            // ChangeGoalsTaskIcon call from the host.
                            iNode = treeListGoals.CalcHitInfo(p).Node.Id;
                        }
                    }
                    // Only steps (nodes with a parent) get the command menu; a click on a goal's
                    // cell does not open it.
                    if (m_HitInfo.HitInfoType.Equals(DevExpress.XtraTreeList.HitInfoType.Cell) && treeListGoals.CalcHitInfo(p).Node.ParentNode != null)
                    {
                        InitMenus();
                        fGestureMenu.Show(treeListGoals, p);
                    }
                    // X from 6 to 21 is the band over the check image drawn at x = 4. A click
                    // there first saves the negated state to the store and then updates the cell,
                    // so the image redraws.
                    if (p.X >= 6 && p.X < 22)
                    {
                        bool isCompleted = false;
                        if (treeListGoals.CalcHitInfo(p).Node.GetValue(IsCompleted) != null && bool.Parse(treeListGoals.CalcHitInfo(p).Node.GetValue(IsCompleted).ToString()))
                        {
                            isCompleted = true;
                        }
                        string subject = treeListGoals.CalcHitInfo(p).Node.GetValue(Subject).ToString();
                        string notes = "";
                        if (treeListGoals.CalcHitInfo(p).Node.GetValue(Body) != null)
                        {
                            notes = treeListGoals.CalcHitInfo(p).Node.GetValue(Body).ToString();
                        }
                        string goalsEntryID = treeListGoals.CalcHitInfo(p).Node.GetValue(EntryID).ToString();
                        // ManageDate converts the Deadline cell text, which may be "None", into a
                        // date for the save.
                        DateTime deadLine = OutlookClassLibraries.Common.ManageDate(treeListGoals.CalcHitInfo(p).Node.GetValue(Deadline).ToString());
                        // UpdateGoalItem rewrites subject, body and deadline along with the flag,
                        // which is why they are read from the row first.
                        UpdateGoalItem(subject, notes, goalsEntryID, deadLine, !isCompleted, false, null);
                        treeListGoals.CalcHitInfo(p).Node.SetValue(IsCompleted, !isCompleted);
                        treeListGoals.LayoutChanged();
                    }
                }
                else if (e.Button.Equals(MouseButtons.Right))
                {
                    // A right click below the rows targets the last visible row, so the context
                    // menu has a focused node whenever rows exist.
                    if (m_HitInfo.HitInfoType.Equals(DevExpress.XtraTreeList.HitInfoType.Empty))
                    {
                        treeListGoals.FocusedNode = treeListGoals.MoveLastVisible();
                    }
                    else
                    {
                        treeListGoals.FocusedNode = treeListGoals.CalcHitInfo(p).Node;
                    }

                    _ContextMenu_Goals(new Point(e.X, e.Y));
                }
                // Any click over empty space ends with the last visible row focused.
                if (m_HitInfo.HitInfoType.Equals(DevExpress.XtraTreeList.HitInfoType.Empty))
                    treeListGoals.FocusedNode = treeListGoals.MoveLastVisible();
            }
            catch (Exception ex)
            {
                ex.Message.ToString();
            }
        }

        /// <summary>
        /// Builds the step command list. A null IsCompleted is first written as false so that
        /// bool.Parse has a value. The first entry is the reverse of the current state, e.g. a
        /// completed step gets "Mark Incomplete". A new CommandBarContextMenu is created each time
        /// and filled on its first Popup.
        /// </summary>
        private void InitMenus()
        {
            fCommands = new CommandBarItemCollection();

            if (treeListGoals.FocusedNode.GetValue(IsCompleted) == null)
                treeListGoals.FocusedNode.SetValue(IsCompleted, false);
            if (bool.Parse(treeListGoals.FocusedNode.GetValue(IsCompleted).ToString()))
                fCommands.AddButton(imageCollection1.Images[6], "Mark Incomplete", new EventHandler(PopupMenu_Click));
            else
                fCommands.AddButton(imageCollection1.Images[7], "Mark Completed", new EventHandler(PopupMenu_Click));

            fCommands.AddButton(imageCollection1.Images[8], "Schedule Appointment", new EventHandler(PopupMenu_Click));
            fCommands.AddButton(imageCollection1.Images[4], "Schedule Task", new EventHandler(PopupMenu_Click));
            fCommands.AddButton(imageCollection1.Images[9], "Delete Intermediate Step", new EventHandler(PopupMenu_Click));

            fGestureMenu = new CommandBarContextMenu();
            fGestureMenu.Popup += new EventHandler(fGestureMenu_Popup);
        }

        /// <summary>
        /// Fills the menu only while it is empty, taking the items at positions 0 to 3 of
        /// fCommands.
        /// </summary>
        private void fGestureMenu_Popup(object sender, EventArgs e)
        {
            if (fGestureMenu.Items.Count == 0)
            {
                fGestureMenu.Items.Add(fCommands[0]);
                fGestureMenu.Items.Add(fCommands[1]);
                fGestureMenu.Items.Add(fCommands[2]);
                fGestureMenu.Items.Add(fCommands[3]);
            }
        }
        /// <summary>
        /// Runs a step command on the focused node, dispatching on the button text set in
        /// InitMenus. Scheduling uses today as the deadline and shows the new item for editing;
        /// afterwards the row is refreshed from the goals item the scheduler returns. Every path
        /// ends by redrawing the tree and reloading the notes.
        /// </summary>
        private void PopupMenu_Click(object sender, EventArgs e)
        {
            try
            {
                CommandBarButtonBase item = sender as CommandBarButtonBase;

                if (item != null)
                {
                    string parentGoals_Steps_EntryId = "";
                    string subject = treeListGoals.FocusedNode.GetValue(Subject).ToString();
                    string notes = "";
                    if (treeListGoals.FocusedNode.GetValue(Body) != null)
                    {
                        notes = treeListGoals.FocusedNode.GetValue(Body).ToString();
                    }
                    string goalsEntryID = treeListGoals.FocusedNode.GetValue(EntryID).ToString();

                    DateTime deadLine = OutlookClassLibraries.Common.ManageDate(treeListGoals.FocusedNode.GetValue(Deadline).ToString());
                    if (treeListGoals.FocusedNode.GetValue(IsCompleted) != null)
                        bool.Parse(treeListGoals.FocusedNode.GetValue(IsCompleted).ToString());
                    if (treeListGoals.FocusedNode.ParentNode != null)
                    {
                        parentGoals_Steps_EntryId = treeListGoals.FocusedNode.ParentNode.GetValue(EntryID).ToString();
                    }
                    bool blnIsChange = true;

                    // The case labels must match the captions given in InitMenus exactly.
                    switch (item.Text)
                    {
                        case "Mark Incomplete":
                            UpdateGoalItem(subject, notes, goalsEntryID, deadLine, false, false, null);
                            treeListGoals.FocusedNode.SetValue(IsCompleted, false);
                            break;
                        case "Mark Completed":
                            UpdateGoalItem(subject, notes, goalsEntryID, deadLine, true, false, null);
                            treeListGoals.FocusedNode.SetValue(IsCompleted, true);
                            break;
                        case "Schedule Appointment":
                            {
                                subject = treeListGoals.FocusedNode.GetValue(Subject).ToString();
                                blnIsChange = true;
                                // isDate is false here, so the stored due date is not overwritten.
                                // blnIsChange comes back false when the appointment shown was not
                                // saved, and then the link type and icon stay as they were.
                                Outlook.TaskItem TaskItemAppointment = ScheduleGoalsAppointment(goalsEntryID, parentGoals_Steps_EntryId, true, System.DateTime.Now.Date, false, ref subject, ref blnIsChange, true);

                                if (blnIsChange)
                                {
                                    treeListGoals.FocusedNode.SetValue(LinkType, "Appointment");
                                    // Image 8 is the one loading uses for rows whose LinkType is
                                    // "Appointment".
                                    treeListGoals.FocusedNode.ImageIndex = 8;
                                    treeListGoals.FocusedNode.SelectImageIndex = 8;
                                    treeListGoals.Update();
                                }
                                treeListGoals.FocusedNode.SetValue(Subject, subject);
                                treeListGoals.FocusedNode.SetValue(Body, TaskItemAppointment.Body);
                                treeListGoals.FocusedNode.SetValue(IsCompleted, TaskItemAppointment.Complete);
                                DateTime deadlineapp = TaskItemAppointment.DueDate;
                                // A due date that falls on the NULL_DATE constant's date is shown
                                // as "None" rather than as a date.
                                if (deadlineapp.Date.Equals(OutlookClassLibraries.Constants.NULL_DATE.Date))
                                    treeListGoals.FocusedNode.SetValue(Deadline, "None");
                                else
                                    treeListGoals.FocusedNode.SetValue(Deadline, TaskItemAppointment.DueDate);

                                treeListGoals.Update();
                                Connect.CleanlyReleaseComObject(TaskItemAppointment);
                                break;
                            }
                        case "Schedule Task":
                            {
                                subject = treeListGoals.FocusedNode.GetValue(Subject).ToString();
                                blnIsChange = true;
                                // Same flow as the appointment case, with image 4, which loading
                                // uses for "Task" rows.
                                Outlook.TaskItem TaskItemTask = ScheduleGoalsTask(goalsEntryID, true, System.DateTime.Now.Date, false, ref subject, ref blnIsChange, true);

                                if (blnIsChange)
                                {
                                    treeListGoals.FocusedNode.SetValue(LinkType, "Task");
                                    treeListGoals.FocusedNode.ImageIndex = 4;
                                    treeListGoals.FocusedNode.SelectImageIndex = 4;
                                    treeListGoals.Update();
                                }
                                treeListGoals.FocusedNode.SetValue(Subject, subject);
                                treeListGoals.FocusedNode.SetValue(Body, TaskItemTask.Body);
                                treeListGoals.FocusedNode.SetValue(IsCompleted, TaskItemTask.Complete);
                                DateTime deadlineTask = TaskItemTask.DueDate;
                                if (deadlineTask.Date.Equals(OutlookClassLibraries.Constants.NULL_DATE.Date))
                                    treeListGoals.FocusedNode.SetValue(Deadline, "None");
                                else
                                    treeListGoals.FocusedNode.SetValue(Deadline, TaskItemTask.DueDate);

                                treeListGoals.Update();
                                Connect.CleanlyReleaseComObject(TaskItemTask);
                                break;
                            }
                        case "Delete Intermediate Step":
                            {
                                // Same store deletion as _DeleteGoal, followed by removing
                                // the node and clearing the notes.
                                DeleteGoalItems(treeListGoals.FocusedNode);

                                treeListGoals.Nodes.Remove(treeListGoals.FocusedNode);

                                lblNotes.Text = "Notes : ";
                                txtBody.Text = "";
                                break;
                            }
                    }
                }

                treeListGoals.LayoutChanged();
                _SetSubject(treeListGoals.GetVisibleIndexByNode(treeListGoals.FocusedNode));
            }
            catch (Exception ex)
            {
                ex.Message.ToString();
            }

        }

        /// <summary>
        /// Links a step to a new appointment on behalf of the host, starting from the row found
        /// with iNode. goalsEntryID comes from the last child of that row, or of its parent when
        /// the row is a step. With blnCallFromGoal, iNode moves to that last child and that row's
        /// cells are refreshed from the goals item. Otherwise the row at iNode itself is scheduled
        /// and always marked "Appointment".
        /// </summary>
        public void ChangeGoalsScheduleIcon(bool blnDisplay, DateTime dtDeadline, bool blnCallFromGoal)
        {

            if (iNode >= 0)
            {
                string goalsEntryID = "";
                int rowCountOfNode = 0;
                goalsEntryID = treeListGoals.FindNodeByID(iNode).ParentNode == null ? treeListGoals.FindNodeByID(iNode).Nodes[treeListGoals.FindNodeByID(iNode).Nodes.Count - 1].GetValue(EntryID).ToString() : treeListGoals.FindNodeByID(iNode).ParentNode.Nodes[treeListGoals.FindNodeByID(iNode).ParentNode.Nodes.Count - 1].GetValue(EntryID).ToString();
                if (blnCallFromGoal)
                {
                    if (treeListGoals.FindNodeByID(iNode).ParentNode == null)
                    {
                        // AppendNode adds at the end of the child list, so after a drop the last
                        // child is the step just appended.
                        iNode = treeListGoals.FindNodeByID(iNode).Nodes[treeListGoals.FindNodeByID(iNode).Nodes.Count - 1].Id;
                    }
                    else
                    {
                        rowCountOfNode = treeListGoals.FindNodeByID(treeListGoals.FindNodeByID(iNode).ParentNode.Id).Nodes.Count;
                        if (rowCountOfNode != 0)
                        {
                            iNode = treeListGoals.FindNodeByID(treeListGoals.FindNodeByID(iNode).ParentNode.Id).Nodes[treeListGoals.FindNodeByID(treeListGoals.FindNodeByID(iNode).ParentNode.Id).Nodes.Count - 1].Id;
                        }
                        else
                        {
                            iNode = treeListGoals.GetNodeByVisibleIndex(rowCountOfNode).Id;
                        }
                    }
                    string goalsappEntryID = treeListGoals.FindNodeByID(iNode).GetValue(EntryID).ToString();
                    string goalsappsubject = treeListGoals.FindNodeByID(iNode).GetValue(Subject).ToString();
                    bool blnIsChange = true;
                    // isDate is true, so dtDeadline is written as the step's due date in the
                    // store, and the Deadline cell below gets the same value.
                    Outlook.TaskItem TaskItemapp = ScheduleGoalsAppointment(goalsappEntryID, goalsEntryID, blnDisplay, dtDeadline, true, ref goalsappsubject, ref blnIsChange, blnCallFromGoal);
                    if (blnIsChange)
                    {
                        treeListGoals.FindNodeByID(iNode).SetValue(LinkType, "Appointment");
                        treeListGoals.FindNodeByID(iNode).ImageIndex = 8;
                        treeListGoals.FindNodeByID(iNode).SelectImageIndex = 8;
                    }
                    treeListGoals.FindNodeByID(iNode).SetValue(Subject, TaskItemapp.Subject);
                    treeListGoals.FindNodeByID(iNode).SetValue(Body, TaskItemapp.Body);
                    treeListGoals.FindNodeByID(iNode).SetValue(IsCompleted, TaskItemapp.Complete);
                    treeListGoals.FindNodeByID(iNode).SetValue(Deadline, dtDeadline);
                    Connect.CleanlyReleaseComObject(TaskItemapp);
                }
                else
                {
                    string goalsEntryIDs = treeListGoals.FindNodeByID(iNode).GetValue(EntryID).ToString();
                    string goalssubject = null;
                    bool blnIsChange = true;
                    Outlook.TaskItem TaskItem = ScheduleGoalsAppointment(goalsEntryIDs, goalsEntryID, blnDisplay, dtDeadline, true, ref goalssubject, ref blnIsChange, blnCallFromGoal);
                    treeListGoals.FindNodeByID(iNode).SetValue(LinkType, "Appointment");
                    if (treeListGoals.FindNodeByID(iNode).ParentNode != null)
                    {
                        treeListGoals.FindNodeByID(iNode).ImageIndex = 8;
                        treeListGoals.FindNodeByID(iNode).SelectImageIndex = 8;
                    }
                    treeListGoals.FindNodeByID(iNode).SetValue(Subject, TaskItem.Subject);
                    treeListGoals.FindNodeByID(iNode).SetValue(Body, TaskItem.Body);
                    treeListGoals.FindNodeByID(iNode).SetValue(IsCompleted, TaskItem.Complete);
                    treeListGoals.FindNodeByID(iNode).SetValue(Deadline, dtDeadline);
                    Connect.CleanlyReleaseComObject(TaskItem);
                }
                treeListGoals.Update();
            }
        }
        #region Schedule

        /// <summary>
        /// Creates an appointment with the subject and body of the goals item sEntryID and
        /// optionally shows it. When the appointment was saved, or whenever the call does not come
        /// from a goal, it writes the link type, subject, body and optional due date back to that
        /// item. isChange ends false when a goal call's appointment was not saved, or on any error
        /// other than the store's changed-message error. Returns the goals TaskItem for the caller
        /// to release.
        /// </summary>
        private Outlook.TaskItem ScheduleGoalsAppointment(string sEntryID, string sParentID, bool blnDisplay, DateTime dtDeadline, bool isDate, ref string subject, ref bool isChange, bool blnCallFromGoal)
        {
            Outlook.TaskItem taskItem = null;
            try
            {
                // The appointment is added to the goals folder, and the folder reference is
                // released at the end of the method.
                Outlook.MAPIFolder defaultFolder = Connect.GetFolderThatMustBeReleased(Connect.Folder.Goals);

                taskItem = m_folderHelper.GetItemByID(sEntryID) as Outlook.TaskItem;

                Outlook.AppointmentItem appItem = defaultFolder.Items.Add(Outlook.OlItemType.olAppointmentItem) as Outlook.AppointmentItem;
                // Time calculation for the start of the appointment
                DateTime dtStartTime = DateTime.Now;
                // Minutes 1 to 30 move to minute 29 and minutes 31 to 59 move to the next full
                // hour; minute 0 stays. For example, 10:10 becomes 10:29 and 10:45 becomes 10:45 +
                // 15 = 11:00. Seconds are kept.
                if (dtStartTime.Minute > 0 && dtStartTime.Minute <= 30)
                {
                    dtStartTime = dtStartTime.AddMinutes(29 - dtStartTime.Minute);
                }
                else if (dtStartTime.Minute > 30 && dtStartTime.Minute <= 59)
                {
                    dtStartTime = dtStartTime.AddMinutes(60 - dtStartTime.Minute);
                }
                appItem.Subject = taskItem.Subject;
                appItem.Start = dtStartTime;
                appItem.ReminderSet = true;
                // Schedule for 30 minutes
                appItem.End = dtStartTime.AddMinutes(30);
                if (taskItem.Body != null)
                {
                    appItem.Body = taskItem.Body;
                }
                // Display the appointment
                if (blnDisplay)
                {
                    // Display(1) opens the inspector modally, so the code goes on only after the
                    // user closes it; EntryID is non-null afterwards only if the appointment was
                    // saved.
                    appItem.Display(1);
                }

                if (appItem.EntryID != null || !blnCallFromGoal)
                {
                    // The goals item is updated through extended MAPI with ForceSave, and LinkType
                    // is always set to "Appointment" here.
                    using (Message message = (Message)Connect.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(sEntryID), AccessFlags.Modify))
                    {
                        Row row = new Row(new ColumnMap(true, MapiFields.Field_QuadeLin_LinkType, MapiFields.Field_PR_SUBJECT, MapiFields.Field_PR_BODY, MapiFields.Field_Task_DateDue));
                        if (isDate)
                        {
                            row[MapiFields.Field_Task_DateDue] = dtDeadline;
                        }
                        // Subject and body come from the saved appointment, so edits made in the
                        // inspector reach the goal step.
                        if (appItem.EntryID != null)
                        {
                            row[MapiFields.Field_PR_SUBJECT] = appItem.Subject;
                            row[MapiFields.Field_PR_BODY] = appItem.Body;
                        }
                        row[MapiFields.Field_QuadeLin_LinkType] = "Appointment";
                        message.UpdateProps(row, SaveChangesFlags.ForceSave);
                    }
                    subject = appItem.Subject;
                    // The host hears false here, which marks an appointment rather than a task.
                    if (RefreshDailyTaskEventGoals != null)
                        RefreshDailyTaskEventGoals(false);
                }
                else
                {
                    isChange = false;
                }

                // The object-model copy is saved after the MAPI write; a failure with the store's
                // changed-message error leaves isChange as it was.
                taskItem.Save();
                Connect.CleanlyReleaseComObject(appItem);
                Connect.CleanlyReleaseComObject(defaultFolder);
            }
            catch (Exception ex)
            {
                // Only that one error message keeps isChange; every other exception marks the
                // scheduling as not applied.
                if (!ex.Message.ToString().Equals("The operation cannot be performed because the message has been changed."))
                {
                    isChange = false;
                }
                ex.Message.ToString();
            }
            return taskItem;
        }

        /// <summary>
        /// Links the row at iNode to a new task. ScheduleGoalsTask writes the store, and then the
        /// row's subject, body, completion and the given deadline are copied into the cells. The
        /// link type is set when the task was kept or the call did not come from a goal, and the
        /// task image is given only to steps. The returned item is released at the end.
        /// </summary>
        public void ChangeGoalsTaskIcon(DateTime dtDeadLine, bool blnDisplay, bool bCallFromGoal)
        {
            if (iNode >= 0)
            {
                string Goals_Steps_EntryId = "";

                if (treeListGoals.FindNodeByID(iNode).ParentNode != null)
                {
                    Goals_Steps_EntryId = treeListGoals.FindNodeByID(iNode).ParentNode.GetValue(EntryID).ToString();
                }
                string entryID = treeListGoals.FindNodeByID(iNode).GetValue(EntryID).ToString();
                string subject = null;
                bool blnIsChange = true;
                Outlook.TaskItem taskItem = ScheduleGoalsTask(entryID, blnDisplay, dtDeadLine, true, ref subject, ref blnIsChange, bCallFromGoal);
                treeListGoals.FindNodeByID(iNode).SetValue(Subject, taskItem.Subject);
                treeListGoals.FindNodeByID(iNode).SetValue(Body, taskItem.Body);
                treeListGoals.FindNodeByID(iNode).SetValue(IsCompleted, taskItem.Complete);
                treeListGoals.FindNodeByID(iNode).SetValue(Deadline, dtDeadLine);
                if (blnIsChange || !bCallFromGoal)
                {
                    treeListGoals.FindNodeByID(iNode).SetValue(LinkType, "Task");
                    if (treeListGoals.FindNodeByID(iNode).ParentNode != null)
                    {
                        treeListGoals.FindNodeByID(iNode).ImageIndex = 4;
                        treeListGoals.FindNodeByID(iNode).SelectImageIndex = 4;
                    }
                }
                treeListGoals.Update();
                treeListGoals.LayoutChanged();
                Connect.CleanlyReleaseComObject(taskItem);
            }
        }

        /// <summary>
        /// Creates a task in the default Tasks folder with the goals item's due date and subject,
        /// and shows it when blnDisplay is set. If the task has no EntryID in a goal call, nothing
        /// is written and isChange becomes false. Otherwise the host is told to refresh, and the
        /// goals item gets LinkType "Task", the task's subject and, with isDate, its due date.
        /// Returns the goals item for the caller to release.
        /// </summary>
        public Outlook.TaskItem ScheduleGoalsTask(string sEntryID, bool blnDisplay, DateTime dtDeadline, bool isDate, ref string subject, ref bool isChange, bool bCallFromGoal)
        {
            Outlook.TaskItem taskItem = null;
            try
            {
                taskItem = m_folderHelper.GetItemByID(sEntryID) as Outlook.TaskItem;
                // Tasks go to the default Tasks folder, not to the goals folder.
                OutlookFolderHelper taskFolderHelper = new OutlookFolderHelper(Outlook.OlDefaultFolders.olFolderTasks);

                SqlQueryWithParameters sqlQuery;
                string sqlString;
                // Runs the task list query for today through the task folder helper before
                // creating the item, as AddInterMediateStep does for goals.
                QueryHelper.GetTaskListQueries(false, DateTime.Now.Date, true, "", out sqlQuery, out sqlString);

                taskFolderHelper.GetItems(sqlQuery, sqlString);
                Outlook.TaskItem newTaskItem = (Outlook.TaskItem)taskFolderHelper.CreateItem("IPM.Task");
                newTaskItem.DueDate = taskItem.DueDate;
                newTaskItem.Subject = taskItem.Subject;
                if (blnDisplay)
                {
                    newTaskItem.Display(1);
                }
                // A task that was never saved has no EntryID, so a goal call with blnDisplay false
                // always ends in this branch.
                if ((newTaskItem.EntryID == null && bCallFromGoal) != false)
                {
                    isChange = false;
                }
                else
                {
                    if (RefreshDailyTaskEventGoals != null)
                        RefreshDailyTaskEventGoals(true);
                    using (Message message = (Message)Connect.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(sEntryID), AccessFlags.Modify))
                    {
                        Row row = new Row(new ColumnMap(true, MapiFields.Field_QuadeLin_LinkType, MapiFields.Field_Task_DateDue, MapiFields.Field_PR_SUBJECT));
                        if (isDate)
                        {
                            row[MapiFields.Field_Task_DateDue] = newTaskItem.DueDate;
                        }
                        row[MapiFields.Field_PR_SUBJECT] = newTaskItem.Subject;
                        row[MapiFields.Field_QuadeLin_LinkType] = "Task";
                        message.UpdateProps(row, SaveChangesFlags.ForceSave);
                    }
                    subject = newTaskItem.Subject;
                }
                Connect.CleanlyReleaseComObject(newTaskItem);
            }
            catch (Exception ex)
            {
                isChange = false;
                ex.Message.ToString();
            }
            return taskItem;
        }
        /// <summary>
        /// Handles a deadline picked in the editor: the text "None" maps to NULL_DATE, and anything
        /// else goes through ManageDate. A date before today asks for confirmation; No puts
        /// m_dtOriginal back into the editor and cell without saving. Yes, or any date from today
        /// on, saves the whole item and shows "None" for NULL_DATE.
        /// </summary>
        private void repositoryItemDateEdit1_DateTimeChanged(object sender, EventArgs e)
        {
            DateTime dtDate = DateTime.Now;
            if (((DevExpress.XtraEditors.DateEdit)(sender)).Text.Equals("None") || ((DevExpress.XtraEditors.DateEdit)(sender)).Text.Equals(OutlookClassLibraries.Constants.NULL_DATE))
                dtDate = OutlookClassLibraries.Constants.NULL_DATE;
            else
                dtDate = OutlookClassLibraries.Common.ManageDate(((DevExpress.XtraEditors.DateEdit)(sender)).Text);

            // Dates compare by day only, so today is accepted without a prompt.
            if (dtDate.Date < DateTime.Now.Date)
            {
                if (MessageBox.Show("Are you sure you want to assign a deadline that is prior to today", "Deadline", MessageBoxButtons.YesNo).Equals(DialogResult.No))
                {
                    m_dtOriginal = OutlookClassLibraries.Common.ManageDate(treeListGoals.FocusedNode.GetValue(Deadline).ToString());
                    ((DevExpress.XtraEditors.DateEdit)(sender)).Text = m_dtOriginal.ToShortDateString();
                    treeListGoals.FocusedNode.SetValue(treeListGoals.Columns["Deadline"], m_dtOriginal);
                    return;
                }
                else
                {
                    string subject = treeListGoals.FocusedNode.GetValue(Subject).ToString();
                    string notes = "";
                    if (treeListGoals.FocusedNode.GetValue(Body) != null)
                    {
                        notes = treeListGoals.FocusedNode.GetValue(Body).ToString();
                    }
                    string goalsEntryID = treeListGoals.FocusedNode.GetValue(EntryID).ToString();

                    bool isCompleted = false;
                    if (treeListGoals.FocusedNode.GetValue(IsCompleted) != null)
                        isCompleted = bool.Parse(treeListGoals.FocusedNode.GetValue(IsCompleted).ToString());

                    UpdateGoalItem(subject, notes, goalsEntryID, dtDate, isCompleted, false, null);
                    if (dtDate.Date.Equals(OutlookClassLibraries.Constants.NULL_DATE.Date))
                        treeListGoals.FocusedNode.SetValue(Deadline, "None");
                    else
                        treeListGoals.FocusedNode.SetValue(Deadline, dtDate);
                }

            }
            else
            {
                string subject = treeListGoals.FocusedNode.GetValue(Subject).ToString();
                string notes = "";
                if (treeListGoals.FocusedNode.GetValue(Body) != null)
                {
                    notes = treeListGoals.FocusedNode.GetValue(Body).ToString();
                }
                string goalsEntryID = treeListGoals.FocusedNode.GetValue(EntryID).ToString();

                bool isCompleted = false;
                if (treeListGoals.FocusedNode.GetValue(IsCompleted) != null)
                    isCompleted = bool.Parse(treeListGoals.FocusedNode.GetValue(IsCompleted).ToString());

                UpdateGoalItem(subject, notes, goalsEntryID, dtDate, isCompleted, false, null);
                if (dtDate.Date.Equals(OutlookClassLibraries.Constants.NULL_DATE.Date))
                    treeListGoals.FocusedNode.SetValue(Deadline, "None");
                else
                    treeListGoals.FocusedNode.SetValue(Deadline, dtDate);

            }
            treeListGoals.LayoutChanged();
        }
        /// <summary>
        /// Refreshes on every move. With the left button held, it starts a drag of the hit node
        /// once the pointer leaves a drag-size rectangle centred on the last hit point; a 4 by 4
        /// drag size around (100, 50) spans x 98 to 101 and y 48 to 51. The hit info is then
        /// updated for the next move.
        /// </summary>
        private void treeListGoals_MouseMove(object sender, MouseEventArgs e)
        {
            // do not remove row refresh. it is required for cell editor update
            treeListGoals.Refresh();
            try
            {
                if (m_HitInfo == null)
                {
                    return;
                }
                if (e.Button.Equals(MouseButtons.Left))
                {
                    m_HitInfo = treeListGoals.CalcHitInfo(m_HitInfo.MousePoint);
                    Rectangle dragRect = new Rectangle(new Point(m_HitInfo.MousePoint.X - SystemInformation.DragSize.Width / 2, m_HitInfo.MousePoint.Y - SystemInformation.DragSize.Height / 2), SystemInformation.DragSize);

                    if (!dragRect.Contains(new Point(e.X, e.Y)))
                        treeListGoals.DoDragDrop(new object[] { m_HitInfo.Node, treeListGoals }, DragDropEffects.All);
                }
                m_HitInfo = treeListGoals.CalcHitInfo(new Point(e.X, e.Y));
                treeListGoals.Cursor = Cursors.Arrow;
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in WeeklyPlanner/usrGoals/treeListGoals_MouseMove");
            }
        }

        /// <summary>
        /// Returns the node only when the data object holds a TreeListNode itself; any other
        /// payload gives null.
        /// </summary>
        TreeListNode GetDragNode(IDataObject data)
        {
            return data.GetData(typeof(TreeListNode)) as TreeListNode;
        }
        /// <summary>
        /// The drop is refused over a part of the tree whose hit type is None. When the data holds
        /// no TreeListNode, Copy is offered over rows and empty space, and refused over other parts
        /// that have no node; with a node in the data, the effect is left as it was.
        /// </summary>
        private void treeListGoals_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                TreeListHitInfo targetPoint = treeListGoals.CalcHitInfo(treeListGoals.PointToClient(new Point(e.X, e.Y)));

                if (targetPoint.HitInfoType.Equals(DevExpress.XtraTreeList.HitInfoType.None))
                {
                    e.Effect = DragDropEffects.None;
                    return;
                }
                TreeListNode dragNode = GetDragNode(e.Data);
                if (dragNode == null)
                    e.Effect = (targetPoint.HitInfoType != DevExpress.XtraTreeList.HitInfoType.Empty && targetPoint.Node == null) ? DragDropEffects.None : DragDropEffects.Copy;
                treeListGoals.Refresh();
            }

            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in usrGoal/treeListGoals_DragOver");
            }
        }

        #endregion

        public void tsbAddStep_Click(object sender, EventArgs e)
        {
            // Renumbering after the append gives the new step the next order value among the
            // visible rows.
            _AddIntermediateStep();
            fnSetOrder();
        }

        /// <summary>
        /// Saves cell edits while they are typed. A Subject change is written at once together with
        /// the row's other values. A Deadline change saves null as "None", asks before accepting a
        /// past date, and saves any date from today on.
        /// </summary>
        private void treeListGoals_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            try
            {
                if (e.Column.Name.Equals("Subject"))
                {
                    string subject = e.Value.ToString();
                    // Any sort on Subject or Deadline is cleared before the save, so the edited
                    // row keeps its tree position.
                    if (treeListGoals.Columns["Subject"].SortOrder != SortOrder.None)
                        treeListGoals.Columns["Subject"].SortOrder = SortOrder.None;
                    if (treeListGoals.Columns["Deadline"].SortOrder != SortOrder.None)
                        treeListGoals.Columns["Deadline"].SortOrder = SortOrder.None;
                    string notes = "";
                    if (treeListGoals.FocusedNode.GetValue(Body) != null)
                    {
                        notes = treeListGoals.FocusedNode.GetValue(Body).ToString();
                    }
                    string goalsEntryID = treeListGoals.FocusedNode.GetValue(EntryID).ToString();
                    DateTime deadLine = OutlookClassLibraries.Common.ManageDate(treeListGoals.FocusedNode.GetValue(Deadline).ToString());
                    bool isCompleted = false;
                    if (treeListGoals.FocusedNode.GetValue(IsCompleted) != null)
                        isCompleted = bool.Parse(treeListGoals.FocusedNode.GetValue(IsCompleted).ToString());

                    UpdateGoalItem(subject, notes, goalsEntryID, deadLine, isCompleted, false, null);
                    treeListGoals.FocusedNode.SetValue(Subject, subject);
                    _SetSubject(subject, notes);
                }
                else if (e.Column.Name.Equals("Deadline"))
                {
                    if (e.Value == null)
                    {
                        // A cleared deadline is shown as "None" and saved with whatever ManageDate
                        // returns for an empty string.
                        treeListGoals.FocusedNode.SetValue(Deadline, "None");

                        string subject = treeListGoals.FocusedNode.GetValue(Subject).ToString();
                        string notes = "";
                        if (treeListGoals.FocusedNode.GetValue(Body) != null)
                        {
                            notes = treeListGoals.FocusedNode.GetValue(Body).ToString();
                        }
                        string goalsEntryID = treeListGoals.FocusedNode.GetValue(EntryID).ToString();
                        DateTime deadLine = OutlookClassLibraries.Common.ManageDate("");
                        bool isCompleted = false;
                        if (treeListGoals.FocusedNode.GetValue(IsCompleted) != null)
                            isCompleted = bool.Parse(treeListGoals.FocusedNode.GetValue(IsCompleted).ToString());

                        UpdateGoalItem(subject, notes, goalsEntryID, deadLine, isCompleted, false, null);
                        _SetSubject(subject, notes);
                    }
                    else
                    {
                        // Dates compare by day only, so today is saved without a prompt.
                        if (OutlookClassLibraries.Common.ManageDate(e.Value.ToString()).Date < DateTime.Now.Date)
                        {
                            // No restores the cell's earlier date, or "None" when that date falls
                            // on NULL_DATE; Yes puts the new date into the cell.
                            if (MessageBox.Show("Are you sure you want to assign a deadline that is prior to today", "Deadline", MessageBoxButtons.YesNo).Equals(DialogResult.No))
                            {
                                treeListGoals.FocusedNode.SetValue(Deadline, OutlookClassLibraries.Common.ManageDate(treeListGoals.FocusedNode.GetValue(Deadline).ToString()).Date);
                                if (OutlookClassLibraries.Common.ManageDate(treeListGoals.FocusedNode.GetValue(Deadline).ToString()).Date.Equals(OutlookClassLibraries.Constants.NULL_DATE.Date))
                                    treeListGoals.FocusedNode.SetValue(Deadline, "None");
                            }
                            else
                            {
                                treeListGoals.FocusedNode.SetValue(Deadline, OutlookClassLibraries.Common.ManageDate(e.Value.ToString()).Date);

                            }
                        }
                        else
                        {
                            string subject = treeListGoals.FocusedNode.GetValue(Subject).ToString();
                            string notes = "";
                            if (treeListGoals.FocusedNode.GetValue(Body) != null)
                            {
                                notes = treeListGoals.FocusedNode.GetValue(Body).ToString();
                            }
                            string goalsEntryID = treeListGoals.FocusedNode.GetValue(EntryID).ToString();

                            DateTime deadLine = OutlookClassLibraries.Common.ManageDate(e.Value.ToString());
                            bool isCompleted = false;
                            if (treeListGoals.FocusedNode.GetValue(IsCompleted) != null)
                                isCompleted = bool.Parse(treeListGoals.FocusedNode.GetValue(IsCompleted).ToString());

                            UpdateGoalItem(subject, notes, goalsEntryID, deadLine, isCompleted, false, null);
                            _SetSubject(subject, notes);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in usrGoal/treeListGoals_CellValueChanging");
            }
        }

        /// <summary>
        /// Turns a host item dropped on a row into a new step of that row's goal, which is the row
        /// itself or its parent when the row is a step. The store item is created, and a row is
        /// appended with the dropped subject, deadline and link image. The scheduler then runs
        /// without display for that row, and UpdateGoalItem saves subject, deadline, open state and
        /// link type. Order is renumbered after every drop.
        /// </summary>
        private void treeListGoals_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                Point pt = this.PointToClient(new Point(e.X, e.Y));
                if (treeListGoals.CalcHitInfo(pt).Node == null)
                    return;
                // Remembers the target node's Id for the scheduling calls below.
                iNode = treeListGoals.CalcHitInfo(pt).Node.Id;
                

                // Without host drag data nothing is added.
                if (!strDragItem.Trim().Equals(""))
                {
                    int goalsID = 0;
                    string goalsEntryID = null;
                    if (treeListGoals.CalcHitInfo(pt).Node.ParentNode == null)
                    {
                        goalsEntryID = treeListGoals.CalcHitInfo(pt).Node.GetValue(EntryID).ToString();
                    }
                    else
                    {
                        goalsEntryID = treeListGoals.CalcHitInfo(pt).Node.ParentNode.GetValue(EntryID).ToString();
                    }
                    goalsID = treeListGoals.CalcHitInfo(pt).Node.ParentNode == null ? treeListGoals.CalcHitInfo(pt).Node.Id : treeListGoals.CalcHitInfo(pt).Node.ParentNode.Id;
                    treeListGoals.PostEditor();

                    string strEntryID = AddInterMediateStep(goalsEntryID, null);

                    // Any type other than "Task" is handled as an appointment, with image 8.
                    if (strDragType.Equals("Task"))
                    {
                        // Row values in column order: Subject, EntryID, Body, Deadline,
                        // IsCompleted false, LinkType.
                        iNode = treeListGoals.AppendNode(new object[] { strDragItem, strEntryID, "", dtDeadLine, false, strDragType }, goalsID, 4, 4, -1).Id;
                        // Called with blnDisplay false as a goal call, so the scheduler works on
                        // the new last child. The UpdateGoalItem call right after writes the link
                        // type explicitly with ChangeType true.
                        ChangeGoalsTaskIcon(dtDeadLine, false, true);
                        UpdateGoalItem(strDragItem, "", strEntryID, dtDeadLine, false, true, "Task");
                    }
                    else
                    {
                        treeListGoals.AppendNode(new object[] { strDragItem, strEntryID, "", dtDeadLine, false, strDragType }, goalsID, 8, 8, -1);
                        ChangeGoalsScheduleIcon(false, dtDeadLine, true);
                        UpdateGoalItem(strDragItem, "", strEntryID, dtDeadLine, false, true, "Appointment");
                    }
                    _SetSubject(strDragItem, "");
                    treeListGoals.FocusedNode.SetValue("Subject", strDragItem);
                    treeListGoals.FocusedNode.SetValue("Deadline", dtDeadLine);
                    treeListGoals.Update();
                    // Clearing keeps a later drag without new host data from adding the same item
                    // again.
                    strDragItem = "";
                    strDragType = "";
                }
                fnSetOrder();
                treeListGoals.Refresh();
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in usrGoal/treeListGoals_DragDrop");
            }
        }


        /// <summary>
        /// Updates the move-button states for the new node and loads its notes; errors are ignored.
        /// </summary>
        private void treeListGoals_FocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
        {
            try
            {
                SetFocusedNode(e.Node);
                if (e.Node != null)
                {
                    _SetSubject(treeListGoals.GetVisibleIndexByNode(e.Node));
                }
            }
            catch (Exception) { }
        }

        #endregion

        /// <summary>
        /// Writes subject, body, due date, completion and the goals message class onto the store
        /// item in one ForceSave update, plus the link type when ChangeType is set. Every field is
        /// overwritten, so callers read the unchanged values from the row and pass them back in. A
        /// null EntryID is ignored, and errors are reported rather than thrown.
        /// </summary>
        private void UpdateGoalItem(string sSubject, string sBody, string sEntryID, DateTime dtDueDate, bool IsComplete, bool ChangeType, string type)
        {
            try
            {

                if (sEntryID == null)
                {
                    return;
                }
                using (Message message = (Message)Connect.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(sEntryID), AccessFlags.Modify))
                {
                    Row row = new Row(new ColumnMap(true, MapiFields.Field_PR_SUBJECT, MapiFields.Field_PR_BODY, MapiFields.Field_Task_DateDue,
                        MapiFields.Field_Task_Completed, MapiFields.Field_PR_MESSAGE_CLASS));
                    row[MapiFields.Field_PR_SUBJECT] = sSubject;
                    row[MapiFields.Field_PR_BODY] = sBody;
                    row[MapiFields.Field_Task_DateDue] = dtDueDate;
                    row[MapiFields.Field_Task_Completed] = IsComplete;
                    if (ChangeType)
                        row[MapiFields.Field_QuadeLin_LinkType] = type;
                    row[MapiFields.Field_PR_MESSAGE_CLASS] = GOALS_CLASS;
                    message.UpdateProps(row, SaveChangesFlags.ForceSave);
                }
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in usrGoal/SaveGoal");
            }
        }

        /// <summary>
        /// Saves notes on each edit. The event fires when Modified turns true; the text goes into
        /// the Body cell and the store, and Modified is reset so the next keystroke raises the
        /// event again.
        /// </summary>
        private void txtBody_ModifiedChanged(object sender, EventArgs e)
        {
            try
            {

                if (txtBody.Modified && treeListGoals.FocusedNode.Id >= 0)
                {
                    treeListGoals.FocusedNode.SetValue(Body, txtBody.Text);
                    string subject = treeListGoals.FocusedNode.GetValue(Subject).ToString();
                    string goalsEntryID = treeListGoals.FocusedNode.GetValue(EntryID).ToString();
                    DateTime deadLine = OutlookClassLibraries.Common.ManageDate(treeListGoals.FocusedNode.GetValue(Deadline).ToString());
                    bool isCompleted = false;
                    if (treeListGoals.FocusedNode.GetValue(IsCompleted) != null)
                        isCompleted = bool.Parse(treeListGoals.FocusedNode.GetValue(IsCompleted).ToString());
                    UpdateGoalItem(subject, txtBody.Text, goalsEntryID, deadLine, isCompleted, false, null);
                    txtBody.Modified = false;
                }
            }
            catch (Exception ex)
            {
                OutlookClassLibraries.Common.ReportErrorToGarviria(ex, "Exception in usrGoal/txtBody_ModifiedChanged");
            }
        }

        /// <summary>
        /// The first move after Load applies the stored distance again instead of saving it. Later
        /// moves are written to the per-user setting unless the shared stopResizingGoals flag is
        /// set.
        /// </summary>
        private void splitContainer1_SplitterMoved(object sender, SplitterEventArgs e)
        {
            if (start)
            {
                start = false;
                this.splitContainer1.SplitterDistance = RegistryHelper.GetIntUserValue("WeeklyPlanningGoalsNotesSplit", 630);
            }
            else
            {
                if (!OutlookClassLibraries.Constants.stopResizingGoals)
                {
                    RegistryHelper.SetIntUserValue("WeeklyPlanningGoalsNotesSplit", splitContainer1.SplitterDistance);
                }
            }
        }
        #region UpArrow, DownArrow, RightArrow, LeftArrow

        /// <summary>
        /// Outdents the focused node: it moves under its grandparent, or to the root level when
        /// there is none, right after its former parent. Its ParentID is rewritten, and a new root
        /// loses its step image. For example, a step under a goal at root index 2 becomes a root at
        /// index 3. fnSetOrder then renumbers, and focus returns to the moved node by its saved Id.
        /// </summary>
        public void tsbLeft_Click(object sender, EventArgs e)
        {
            if (treeListGoals.FocusedNode.ParentNode == null)
                return;
            int intParentNodeId = treeListGoals.GetNodeIndex(treeListGoals.FocusedNode.ParentNode);
            int iNode = treeListGoals.FocusedNode.Id;
            TreeListNode parentNode = treeListGoals.FocusedNode.ParentNode.ParentNode;
            treeListGoals.MoveNode(treeListGoals.FocusedNode, treeListGoals.FocusedNode.ParentNode.ParentNode);
            treeListGoals.SetNodeIndex(treeListGoals.FocusedNode, intParentNodeId + 1);
            treeListGoals.Update();
            SetFocusedNode(treeListGoals.FocusedNode);
            string ParentID = null;
            if (parentNode != null)
            {
                ParentID = parentNode.GetValue(EntryID).ToString();
            }
            else
            {
                ParentID = null;
            }
            UpdateParentID(treeListGoals.FocusedNode, ParentID);
            if (treeListGoals.FocusedNode.ParentNode == null)
            {
                treeListGoals.FocusedNode.ImageIndex = -1;
                treeListGoals.FocusedNode.SelectImageIndex = -1;
                treeListGoals.Update();
            }

            //to update order of nodes in Outlook
            fnSetOrder();

            treeListGoals.BeginUpdate();
            treeListGoals.SetFocusedNode(treeListGoals.FindNodeByID(iNode));
            treeListGoals.EndUpdate();
        }
        /// <summary>
        /// Indents the focused node under its previous sibling, writes the new ParentID, and gives
        /// the node the plain step image when the new parent is a root. If the previous node has a
        /// different parent, the code climbs to that node's root, uses the root as the new parent
        /// and keeps in iNode the Id of the node just below it. Nothing happens without a previous
        /// node.
        /// </summary>
        public void tsbRight_Click(object sender, EventArgs e)
        {
            int iNode = treeListGoals.FocusedNode.Id;
            TreeListNode parentNode = treeListGoals.FocusedNode.PrevNode;
            if (parentNode == null)
            {
                return;
            }

            if ((treeListGoals.FocusedNode.ParentNode) != (parentNode.ParentNode))
            {
                while ((parentNode.ParentNode) != null)
                {
                    iNode = parentNode.Id;
                    parentNode = parentNode.ParentNode;
                }
            }
            treeListGoals.MoveNode(treeListGoals.FocusedNode, parentNode);
            treeListGoals.Update();
            SetFocusedNode(treeListGoals.FocusedNode);
            string ParentID = null;
            if (parentNode != null)
            {
                ParentID = parentNode.GetValue(EntryID).ToString();
                UpdateParentID(treeListGoals.FocusedNode, ParentID);
            }
            if (parentNode.ParentNode == null)
            {
                treeListGoals.FocusedNode.ImageIndex = 1;
                treeListGoals.FocusedNode.SelectImageIndex = 1;
                treeListGoals.Update();
            }

            //to update order of nodes in Outlook
            fnSetOrder();

            treeListGoals.BeginUpdate();
            treeListGoals.SetFocusedNode(treeListGoals.FindNodeByID(iNode));
            treeListGoals.EndUpdate();
        }
        /// <summary>
        /// Swaps the focused node with its previous sibling by placing that sibling at the focused
        /// node's index, swaps their stored Order values, and then renumbers. fnSetOrder moves
        /// focus through the tree, so the swap and focus are applied again afterwards and the
        /// button states refreshed.
        /// </summary>
        public void tsbUp_Click(object sender, EventArgs e)
        {
            if (treeListGoals.FocusedNode.PrevNode == null)
                return;
            int intFindNode = treeListGoals.GetNodeIndex(treeListGoals.FocusedNode);
            TreeListNode tr = treeListGoals.FocusedNode.PrevNode;

            treeListGoals.BeginUpdate();
            // SetNodeIndex puts the previous sibling where the focused node was, so the focused
            // node is now that sibling's PrevNode.
            treeListGoals.SetNodeIndex(tr, intFindNode);
            treeListGoals.SetFocusedNode(tr.PrevNode);
            treeListGoals.EndUpdate();
            UpdateParentID(treeListGoals.FocusedNode, tr);

            //to update order of nodes in Outlook
            fnSetOrder();

            treeListGoals.BeginUpdate();
            treeListGoals.SetNodeIndex(tr, intFindNode);
            treeListGoals.SetFocusedNode(tr.PrevNode);
            treeListGoals.EndUpdate();
            SetFocusedNode(treeListGoals.FocusedNode);
        }

        /// <summary>
        /// Mirror of tsbUp: the Order values are swapped, the next sibling is moved to the focused
        /// node's index, then the orders are renumbered and focus goes to the node that now
        /// follows it.
        /// </summary>
        public void tsbDown_Click(object sender, EventArgs e)
        {
            if (treeListGoals.FocusedNode.NextNode == null)
                return;
            int intFindNode = treeListGoals.GetNodeIndex(treeListGoals.FocusedNode);
            TreeListNode tr = treeListGoals.FocusedNode.NextNode;

            treeListGoals.BeginUpdate();
            UpdateParentID(treeListGoals.FocusedNode, tr);
            treeListGoals.SetNodeIndex(tr, intFindNode);

            //to update order of nodes in Outlook
            fnSetOrder();

            treeListGoals.SetFocusedNode(tr.NextNode);
            treeListGoals.EndUpdate();
            SetFocusedNode(treeListGoals.FocusedNode);
        }
        /// <summary>
        /// update outlook nodes
        /// to swap the order of the focused node with the previous or next node
        /// </summary>
        /// <param name="oTreeListFocusedNode">focused TreeListNode</param>
        /// <param name="oTreeListPreNextNode">previous or next TreeListNode</param>
        private void UpdateParentID(TreeListNode oTreeListFocusedNode, TreeListNode oTreeListPreNextNode)
        {
            #region
            // update Order for focused node
            string strChildEntryID = null;
            // Swaps the Order property of the two items in the store: the focused item gets the
            // neighbour's order and the neighbour gets the focused item's old one, so 3 and 4
            // become 4 and 3. fnSetOrder, which both callers run next, then rewrites every order
            // from tree positions.
            double dOrder = Convert.ToDouble(oTreeListFocusedNode.GetValue(Order));


            strChildEntryID = oTreeListFocusedNode.GetValue(EntryID).ToString();

            string strBody = "";
            if (oTreeListFocusedNode.GetValue(Body) == null)
            { strBody = ""; }
            else
            {
                strBody = oTreeListFocusedNode.GetValue(Body).ToString();
            }

            // The focused node's Body cell is set to the neighbour's body here and set back to its
            // own saved text below, so it ends unchanged.
            treeListGoals.FindNodeByID(oTreeListFocusedNode.Id).SetValue(Body, oTreeListPreNextNode.GetValue(Body));

            using (Message message = (Message)Connect.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(strChildEntryID), AccessFlags.Modify))
            {

                Row row = new Row(new ColumnMap(true, MapiFields.Field_QuadeLin_Order));
                row[MapiFields.Field_QuadeLin_Order] = Convert.ToDouble(oTreeListPreNextNode.GetValue(Order).ToString());
                message.UpdateProps(row, SaveChangesFlags.ForceSave);
            }


            // update the prev or Next node
            strChildEntryID = oTreeListPreNextNode.GetValue(EntryID).ToString();
            treeListGoals.FindNodeByID(oTreeListFocusedNode.Id).SetValue(Body, strBody);
            using (Message message = (Message)Connect.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(strChildEntryID), AccessFlags.Modify))
            {
                Row row = new Row(new ColumnMap(true, MapiFields.Field_QuadeLin_Order));
                row[MapiFields.Field_QuadeLin_Order] = dOrder;
                message.UpdateProps(row, SaveChangesFlags.ForceSave);
            }
            #endregion
        }
        /// <summary>
        /// update Outlook node
        /// to update parent id of node to ensure Indendations
        /// </summary>
        /// <param name="oTreeListNode">TreeListNode</param>
        /// <param name="sParentID">parent entry id</param>
        private void UpdateParentID(TreeListNode oTreeListNode, string sParentID)
        {
            #region
            // Writes sParentID, null for a new root, as the item's ParentID property; loading
            // rebuilds the nesting from this value.
            string strChildEntryID = null;
            int iActiveNode = 0;

            if (oTreeListNode != null)
            {
                iActiveNode = oTreeListNode.Id;
                strChildEntryID = oTreeListNode.GetValue(EntryID).ToString();
            }

            using (Message message = (Message)Connect.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(strChildEntryID), AccessFlags.Modify))
            {
                Row row = new Row(new ColumnMap(true, MapiFields.Field_QuadeLin_ParentID));
                row[MapiFields.Field_QuadeLin_ParentID] = sParentID;
                message.UpdateProps(row, SaveChangesFlags.ForceSave);
            }
            #endregion
        }
        /// <summary>
        /// function to manage the state of buttons
        /// </summary>
        /// <param name="tr">TreeListNode</param>
        private void SetFocusedNode(TreeListNode tr)
        {
            // Works out the four move buttons for node tr and applies them either to this toolbar
            // or, on the weekly page, through IndentationRules. Later checks override earlier
            // ones, so for a step, Up and Down depend only on its place among its siblings. For
            // example, the first of two steps gets Up off, Down on, Left on and Right off, since
            // GetNodeIndex returns 0.
            if (!m_bIsWeeklyPlanningGoalPage)
            {
                if (treeListGoals.GetNodeIndex(tr) == 0)
                {
                    tsbUp.Enabled = false;
                }
                else
                {
                    tsbUp.Enabled = true;
                }
                if (treeListGoals.GetNodeIndex(tr) == 0)
                {
                    tsbRight.Enabled = false;
                }
                else
                {
                    tsbRight.Enabled = true;
                }
                if (tr.ParentNode == null)
                {
                    tsbLeft.Enabled = false;
                }
                else
                {
                    tsbLeft.Enabled = true;
                }
                // At this point only the last root node turns Down off; steps are handled by the
                // block below.
                if (tr == treeListGoals.Nodes[treeListGoals.Nodes.Count - 1])
                {
                    tsbDown.Enabled = false;
                }
                else
                {
                    tsbDown.Enabled = true;
                }

                if (tr.ParentNode != null)
                {
                    if (tr.ParentNode.Nodes.Count < 2)
                    {
                        tsbDown.Enabled = false;
                        tsbUp.Enabled = false;
                    }
                    else
                    {
                        tsbDown.Enabled = true;
                        tsbUp.Enabled = true;
                    }
                    if (tr == tr.ParentNode.Nodes[tr.ParentNode.Nodes.Count - 1])
                    {
                        tsbDown.Enabled = false;
                    }
                    else
                    {
                        tsbDown.Enabled = true;
                    }
                    if (tr == tr.ParentNode.Nodes[0])
                    {
                        tsbUp.Enabled = false;
                    }
                    else
                    {
                        tsbUp.Enabled = true;
                    }
                }
            }
            else
            {
                if (treeListGoals.GetNodeIndex(tr) == 0)
                {
                    IndentationRules(false, "Up");
                }
                else
                {
                    IndentationRules(true, "Up");
                }
                if (treeListGoals.GetNodeIndex(tr) == 0)
                {
                    IndentationRules(false, "Right");
                }
                else
                {
                    IndentationRules(true, "Right");
                }
                if (tr.ParentNode == null)
                {
                    IndentationRules(false, "Left");
                }
                else
                {
                    IndentationRules(true, "Left");
                }
                if (tr == treeListGoals.Nodes[treeListGoals.Nodes.Count - 1])
                {
                    IndentationRules(false, "Down");
                }
                else
                {
                    IndentationRules(true, "Down");
                }

                if (tr.ParentNode != null)
                {
                    if (tr.ParentNode.Nodes.Count < 2)
                    {
                        IndentationRules(false, "Down");
                        IndentationRules(false, "Up");
                    }
                    else
                    {
                        IndentationRules(true, "Down");
                        IndentationRules(true, "Up");
                    }
                    if (tr == tr.ParentNode.Nodes[tr.ParentNode.Nodes.Count - 1])
                    {
                        IndentationRules(false, "Down");
                    }
                    else
                    {
                        IndentationRules(true, "Down");
                    }
                    if (tr == tr.ParentNode.Nodes[0])
                    {
                        IndentationRules(false, "Up");
                    }
                    else
                    {
                        IndentationRules(true, "Up");
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Shared counters: iOrder holds the next order value during fnFetchOlData and fnSetOrder,
        /// and each of them resets it before use.
        /// </summary>
        int iRow = 0;
        int iOrder = 0;
        private void treeListGoals_MouseEnter(object sender, EventArgs e)
        {
            // not in use
        }
        /// <summary>
        /// Rebuilds the tree when no order is stored yet. Roots come first in table order, each
        /// followed by its steps, and every item's Order is written to the store as it is appended.
        /// iOrder also equals the Id of the next node, which is how steps find their goal as iOrder
        /// − 1. Example: for goal A with two steps and then goal B, A gets Id and order 0, its
        /// steps get order 1 under parent 0, iOrder becomes 1 + 2 = 3, and B gets Id and order 3.
        /// </summary>
        private void fnFetchOlData()
        {
            System.Data.DataTable dtNoParent = new System.Data.DataTable();
            System.Data.DataTable dtCompleteStep = new System.Data.DataTable();

            CreateGoalTable(dtNoParent);
            CreateGoalTable(dtCompleteStep);

            SqlQueryWithParameters sqlQuery;
            string sqlString;
            QueryHelper.GetGoalsQueries(out sqlQuery, out sqlString);
            RowCollection goalsData = m_folderHelper.GetItems(sqlQuery, sqlString);
            dtNoParent.BeginLoadData();
            dtCompleteStep.BeginLoadData();
            System.Data.DataRow dr = null;
            foreach (Row row in goalsData)
            {
                // Items without a ParentID go to dtNoParent, and all others to dtCompleteStep.
                dr = (row.GetField(MapiFields.Field_QuadeLin_ParentID, "")).Equals("") ? dtNoParent.NewRow() : dtCompleteStep.NewRow();
                dr[0] = row.GetField(MapiFields.Field_Task_Completed, false);
                dr[1] = "";
                dr[2] = "";
                dr[3] = row.GetField(MapiFields.Field_PR_SUBJECT, "");
                // The due date is kept as a short date string, or "None" when it is missing or
                // falls on NULL_DATE's date.
                dr[4] = (row.GetField(MapiFields.Field_Task_DateDue, OutlookClassLibraries.Constants.NULL_DATE) != null && !OutlookClassLibraries.Common.ManageDate((row.GetField(MapiFields.Field_Task_DateDue, OutlookClassLibraries.Constants.NULL_DATE)).ToString()).Date.Equals(OutlookClassLibraries.Constants.NULL_DATE.Date))
                     ? OutlookClassLibraries.Common.ManageDate((row.GetField(MapiFields.Field_Task_DateDue, OutlookClassLibraries.Constants.NULL_DATE) as DateTime?).ToString()).ToShortDateString() : "None";
                string strEntryID = OutlookHelper.GetGlobalStringEntryID(row);
                dr[5] = strEntryID;
                // The body is fetched as plain text for each item separately.
                dr[6] = OutlookHelper.GetPlainTextBody(strEntryID);
                // A root's ParentID column holds its own EntryID.
                dr[7] = (row.GetField(MapiFields.Field_QuadeLin_ParentID, "")).Equals("") ? OutlookHelper.GetGlobalStringEntryID(row) : row.GetField(MapiFields.Field_QuadeLin_ParentID, "");
                dr[8] = (row.GetField(MapiFields.Field_QuadeLin_LinkType, ""));
                dr[9] = (row.GetField(MapiFields.Field_QuadeLin_Order, 0.0));
                if (row.GetField(MapiFields.Field_QuadeLin_ParentID, "").Equals(""))
                {
                    dtNoParent.Rows.Add(dr);
                }
                else
                {
                    dtCompleteStep.Rows.Add(dr);
                }
            }
            dtNoParent.EndLoadData();
            dtCompleteStep.EndLoadData();

            System.Data.DataView dv = dtNoParent.DefaultView;
            dv.Sort = "Order";

            iOrder = 0;
            for (iRow = 0; iRow < dtNoParent.Rows.Count; iRow++)
            {
                treeListGoals.AppendNode(new object[] { dtNoParent.Rows[iRow]["Subject"], dtNoParent.Rows[iRow]["EntryID"],
                    dtNoParent.Rows[iRow]["Body"], dtNoParent.Rows[iRow]["Deadline"],
                    dtNoParent.Rows[iRow]["IsCompleted"], dtNoParent.Rows[iRow]["LinkType"], iOrder }, -1, -1, -1, -1);

                string strEntryID = dtNoParent.Rows[iRow]["EntryID"].ToString();

                using (Message message = (Message)Connect.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(strEntryID), AccessFlags.Modify))
                {
                    Row row = new Row(new ColumnMap(true, MapiFields.Field_QuadeLin_Order));
                    row[MapiFields.Field_QuadeLin_Order] = Convert.ToDouble(iOrder);
                    message.UpdateProps(row, SaveChangesFlags.ForceSave);

                }

                iOrder++;
                // Steps are matched to this goal by comparing their ParentID string with the
                // goal's EntryID.
                System.Data.DataRow[] drCompleteStep = dtCompleteStep.Select("ParentID='" + dtNoParent.Rows[iRow]["EntryID"] + "'");
                int icomplete = 0;
                for (int j = 0; j < drCompleteStep.Length; j++)
                {
                    // The link type picks the image: 4 for "Task", 8 for "Appointment" and 1
                    // otherwise, as in fnFetchNewData.
                    if (drCompleteStep[j]["LinkType"].ToString().Equals("Task"))
                    {
                        treeListGoals.AppendNode(new object[] { drCompleteStep[j]["Subject"], drCompleteStep[j]["EntryID"],
                        drCompleteStep[j]["Body"], drCompleteStep[j]["Deadline"],
                        drCompleteStep[j]["IsCompleted"],  drCompleteStep[j]["LinkType"], iOrder}, iOrder - 1, 4, 4, -1);

                    }
                    else if (drCompleteStep[j]["LinkType"].ToString().Equals("Appointment"))
                    {
                        treeListGoals.AppendNode(new object[] { drCompleteStep[j]["Subject"], drCompleteStep[j]["EntryID"],
                        drCompleteStep[j]["Body"], drCompleteStep[j]["Deadline"],
                        drCompleteStep[j]["IsCompleted"], drCompleteStep[j]["LinkType"], iOrder }, iOrder - 1, 8, 8, -1);

                    }
                    else
                    {
                        treeListGoals.AppendNode(new object[] { drCompleteStep[j]["Subject"], drCompleteStep[j]["EntryID"],
                        drCompleteStep[j]["Body"], drCompleteStep[j]["Deadline"],
                        drCompleteStep[j]["IsCompleted"],  drCompleteStep[j]["LinkType"], iOrder }, iOrder - 1, 1, 1, -1);
                    }
                    icomplete++;
                    strEntryID = drCompleteStep[j]["EntryID"].ToString();

                    using (Message message = (Message)Connect.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(strEntryID), AccessFlags.Modify))
                    {
                        Row row = new Row(new ColumnMap(true, MapiFields.Field_QuadeLin_Order));
                        row[MapiFields.Field_QuadeLin_Order] = Convert.ToDouble(iOrder);
                        message.UpdateProps(row, SaveChangesFlags.ForceSave);
                    }
                }
                // Each step took one node Id, so iOrder moves past them to the next goal's Id.
                iOrder = iOrder + icomplete;
            }
        }

        #region Make Table

        /// <summary>
        /// Clears the tree and loads every goals item into one table. When the highest stored order
        /// is 0, which is also the case when every item still has the default, fnFetchOlData
        /// rebuilds instead. Otherwise rows are taken in Order sequence: roots go to the root
        /// level, and steps go under the node whose EntryID matches their ParentID, found by
        /// fnAddStep; fnSetOrder renumbers at the end. An empty folder leaves the tree empty.
        /// </summary>
        private void fnFetchNewData()
        {
            treeListGoals.ClearNodes();

            System.Data.DataTable dtNodes = new System.Data.DataTable();

            CreateGoalTable(dtNodes);

            SqlQueryWithParameters sqlQuery;
            string sqlString;
            QueryHelper.GetGoalsQueries(out sqlQuery, out sqlString);
            RowCollection goalsData = m_folderHelper.GetItems(sqlQuery, sqlString);
            dtNodes.BeginLoadData();
            System.Data.DataRow dr = null;
            foreach (Row row in goalsData)
            {
                dr = dtNodes.NewRow();
                dr[0] = row.GetField(MapiFields.Field_Task_Completed, false);
                dr[1] = "";
                dr[2] = "";
                dr[3] = row.GetField(MapiFields.Field_PR_SUBJECT, "");
                dr[4] = (row.GetField(MapiFields.Field_Task_DateDue, OutlookClassLibraries.Constants.NULL_DATE) != null && !OutlookClassLibraries.Common.ManageDate((row.GetField(MapiFields.Field_Task_DateDue, OutlookClassLibraries.Constants.NULL_DATE)).ToString()).Date.Equals(OutlookClassLibraries.Constants.NULL_DATE.Date))
                     ? OutlookClassLibraries.Common.ManageDate((row.GetField(MapiFields.Field_Task_DateDue, OutlookClassLibraries.Constants.NULL_DATE) as DateTime?).ToString()).ToShortDateString() : "None";
                string strEntryID = OutlookHelper.GetGlobalStringEntryID(row);
                dr[5] = strEntryID;
                dr[6] = OutlookHelper.GetPlainTextBody(strEntryID);
                dr[7] = (row.GetField(MapiFields.Field_QuadeLin_ParentID, ""));
                dr[8] = (row.GetField(MapiFields.Field_QuadeLin_LinkType, ""));
                // A missing order defaults to 0.0.
                dr[9] = Convert.ToDouble(((row.GetField(MapiFields.Field_QuadeLin_Order, 0.0))).ToString());

                dtNodes.Rows.Add(dr);
            }
            dtNodes.EndLoadData();

            if (dtNodes.Rows.Count > 0)
            {

                // Compute returns the maximum as an object, and its string "0" means no item has a
                // stored order above 0.
                if (dtNodes.Compute("Max(Order)", "").ToString() == "0")
                {
                    fnFetchOlData();
                }
                else
                {
                    System.Data.DataView dv = dtNodes.DefaultView;
                    dv.Sort = "Order";

                    // dv[i] reads rows in Order sequence, so a goal is appended before any step
                    // with a higher order value.
                    for (int i = 0; i < dv.Table.Rows.Count; i++)
                    {
                        if ((dv[i]["ParentID"]).ToString().Equals(""))
                        {

                            treeListGoals.AppendNode(new object[] { dv[i]["Subject"], dv[i]["EntryID"], dv[i]["Body"],
                                                           dv[i]["Deadline"], dv[i]["IsCompleted"], dv[i]["LinkType"], dv[i]["Order"]}, -1, -1, -1, -1);
                        }

                        else
                        {
                            int iParentNode = -1;
                            if (!(dv[i]["ParentID"]).ToString().Equals(""))
                            {
                                // fnAddStep returns one more than the parent's node Id, hence the
                                // - 1 passed to AppendNode.
                                iParentNode = fnAddStep(i, (dv[i]["ParentID"]).ToString());

                                if (dv[i]["LinkType"].ToString().Equals("Task"))
                                {
                                    treeListGoals.AppendNode(new object[] { dv[i]["Subject"], dv[i]["EntryID"], dv[i]["Body"],
                                                           dv[i]["Deadline"], dv[i]["IsCompleted"], dv[i]["LinkType"], dv[i]["Order"]}, iParentNode - 1,
                                        4, 4, -1);
                                }
                                else if (dv[i]["LinkType"].ToString().Equals("Appointment"))
                                {
                                    treeListGoals.AppendNode(new object[] { dv[i]["Subject"], dv[i]["EntryID"], dv[i]["Body"],
                                                           dv[i]["Deadline"], dv[i]["IsCompleted"],dv[i]["LinkType"], dv[i]["Order"]}, iParentNode - 1,
                                        8, 8, -1);
                                }
                                else
                                {
                                    treeListGoals.AppendNode(new object[] { dv[i]["Subject"], dv[i]["EntryID"], dv[i]["Body"],
                                                           dv[i]["Deadline"], dv[i]["IsCompleted"],dv[i]["LinkType"], dv[i]["Order"]}, iParentNode - 1, 1, 1, -1);
                                }
                            }
                        }
                    }
                    fnSetOrder();
                }
            }
        }
        /// <summary>
        /// Searches node Ids downward from iPosition − 1 for the node whose EntryID equals
        /// sParentID and returns that Id plus one. With nodes 0 (goal A) and 1 (a step) and
        /// iPosition 2, it checks Id 1, then Id 0, matches A and returns 1. When nothing matches,
        /// the search reaches Id -1, FindNodeByID gives null and 0 is returned, so the caller
        /// appends at the root level.
        /// </summary>
        private int fnAddStep(int iPosition, string sParentID)
        {
            int iTypeId = 0;
            for (iTypeId = iPosition; iTypeId >= 0; iTypeId--)
            {
                TreeListNode node = treeListGoals.FindNodeByID(iTypeId - 1);
                if (node == null || sParentID == node.GetValue(EntryID).ToString())
                    break;
            }
            return iTypeId;
        }

        /// <summary>
        /// Walks every node in tree order from the first root node, collapsed steps included,
        /// giving each node order 0, 1, 2 and so on both in the store and in its Order cell, while
        /// focus moves with MoveNextVisible. It needs at least one node and leaves focus on the
        /// last row it reached, so callers focus again afterwards.
        /// </summary>
        private void fnSetOrder()
        {
            treeListGoals.BeginUpdate();
            treeListGoals.SetFocusedNode(treeListGoals.Nodes[0]);
            treeListGoals.EndUpdate();
            iOrder = 0;
            TreeListNode node = treeListGoals.Nodes[0];
            for (int i = 0; i < treeListGoals.AllNodesCount; i++)
            {
                string strEntryID = null;
                // Reads the node for this pass, which the loop advances in tree order.
                strEntryID = node.GetValue(EntryID).ToString();

                using (Message message = (Message)Connect.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(strEntryID), AccessFlags.Modify))
                {

                    Row row = new Row(new ColumnMap(true, MapiFields.Field_QuadeLin_Order));
                    row[MapiFields.Field_QuadeLin_Order] = Convert.ToDouble(iOrder);
                    message.UpdateProps(row, SaveChangesFlags.ForceSave);

                    treeListGoals.BeginUpdate();
                    node.SetValue(Order, iOrder);
                    treeListGoals.EndUpdate();
                    iOrder++;
                }
                treeListGoals.BeginUpdate();
                treeListGoals.SetFocusedNode(treeListGoals.MoveNextVisible());
                treeListGoals.EndUpdate();
                node = NextNodeInOrder(node);
            }
        }

        private TreeListNode NextNodeInOrder(TreeListNode node)
        {
            if (node.HasChildren)
                return node.Nodes[0];
            while (node != null && node.NextNode == null)
                node = node.ParentNode;
            return node == null ? null : node.NextNode;
        }
        #endregion

        /// <summary>
        /// Signatures of the events above: GoalsEnableToolbar's bool carries the enable state, and
        /// Indentation's string names the button.
        /// </summary>
        public delegate void GoalsDragItem(string eDragItem);
        public delegate void GoalsEnableToolbar(bool eDragItem);
        public delegate void Indentation(bool bIndent, string sIndentButton);
        public delegate void RefreshDailyTask(bool eGoalItem);
    }
}
