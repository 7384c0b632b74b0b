/*
 * Wraps one Outlook task so WPF views can bind to it. Plain fields such as subject, body, dates
 * and status read and write the interop item directly. Priority, links, ordering, expansion and
 * project are kept in named user properties reached through OutlookHelper. Nearly every setter
 * compares first, writes only on a difference, then saves the item at once, so each change is
 * persisted on its own. Bindings learn of changes through OnPropertyChanged, which is fed by the
 * item's property events and by the inspector-closed callback. HierarchicalTaskItem adds a child
 * list that is deleted and disposed along with its parent.
 */
using System;
using System.ComponentModel;
using NordeRixSuiteAddIn.HelperClasses;
using Garviria.Mapi;
using Garviria.Data;
using System.Windows.Forms;
using NordeRixSuiteAddIn;

namespace NordeRixSuiteWPF
{
    public partial class TaskItem : System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The interop task behind every member; reads and writes go straight to it and no value is
        /// cached in a field here, so a read always reflects the stored item.
        /// </summary>
        protected Microsoft.Office.Interop.Outlook.TaskItem m_taskItem;

        /// <summary>
        /// Raised through OnPropertyChanged with the name of a bound property, so WPF bindings
        /// refresh after changes made outside the binding.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        //used to convert RTF to plain text
        private static System.Windows.Forms.RichTextBox s_windowsFormsRichTextBox = new RichTextBox();

        #region Overrides
        /// <summary>
        /// Both constructors end in CommonInitialization with an entry id and a store id, so the
        /// two ways of building a TaskItem differ only in where those ids come from.
        /// </summary>
        public TaskItem(string entryId, string storeId)
        {
            CommonInitialization(entryId, storeId);
        }
        public TaskItem(Garviria.Data.Row row)
        {
            string entryId = OutlookHelper.GetGlobalStringEntryID(row);
            // The store id comes from the row's PR_STORE_ENTRYID bytes; an empty byte array is the
            // fallback when the row lacks that field.
            string storeId = OutlookHelper.GetStringEntryID((byte[])row.GetField(MapiFields.Field_PR_STORE_ENTRYID, new byte[] { })); ;
            CommonInitialization(entryId, storeId);

        }

        /// <summary>
        /// The body may have been edited in the inspector that just closed, so HasRtfBody is
        /// announced again, but only when the closed item's entry id matches this one.
        /// </summary>
        void Connect_TaskInspectorClosed(string entryId)
        {
            if (m_taskItem.EntryID == entryId)
            {
                OnPropertyChanged("HasRtfBody");
            }

        }




        #region Public Properties

        public string Subject
        {
            get
            {
                return m_taskItem.Subject;
            }
            set
            {
                // Like most setters here, this writes only when the value differs and then saves
                // at once, so an unchanged value pushed back by a binding causes no save.
                if (m_taskItem.Subject != value)
                {
                    m_taskItem.Subject = value;
                    m_taskItem.Save();

                }
            }
        }

        public string PlainTextBody
        {
            get
            {
                // Reads and writes the item's Body directly, unlike RtfBody, which goes through
                // OutlookHelper by entry id.
                return m_taskItem.Body;
            }
            set
            {
                if (m_taskItem.Body != value)
                {
                    m_taskItem.Body = value;
                    m_taskItem.Save();

                }

            }
        }

        public string RtfBody
        {
            get
            {
                return OutlookHelper.GetRTFBody(m_taskItem.EntryID);
            }
            set
            {
                // The comparison fetches the stored RTF again through the getter, so an identical
                // value skips the write; no Save is called here, because the write goes through
                // OutlookHelper.
                if (!string.Equals(RtfBody, value) )
                {
                    OutlookHelper.SetRTFBody(m_taskItem.EntryID, value);

                }
            }
        }

        public bool HasRtfBody
        {
            // True only when the RTF holds visible text: it is converted to plain text and
            // trimmed, so a body of only spaces or line breaks counts as empty.
            get
            {
                //PB-1398 cache RtfBody for this function
                string rtfBodyCached = RtfBody ;

                // The RTF is read into a local once before the lock, because each RtfBody read
                // goes back through OutlookHelper. The lock is needed because the RichTextBox is
                // static and shared by every TaskItem, so two callers must not swap its content in
                // the middle of a conversion.
                lock (s_windowsFormsRichTextBox)
                {
                    s_windowsFormsRichTextBox.Rtf = rtfBodyCached;
                    string StrippedText = s_windowsFormsRichTextBox.Text.Trim();
                    if (string.IsNullOrEmpty(StrippedText))
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
        }



        /// <summary>
        /// Read-only here; the start date changes only as a side effect of setting DueDate.
        /// </summary>
        public DateTime StartDate
        {
            get
            {
                return m_taskItem.StartDate;

            }
        }

        public DateTime DueDate
        {
            get
            {
                return m_taskItem.DueDate;

            }
            set
            {
                if (m_taskItem.DueDate != value)
                {
                    // Setting NULL_DATE clears both dates, so clearing the due date does not leave
                    // a start date behind.
                    if (value == OutlookHelper.NULL_DATE)
                    {
                        m_taskItem.StartDate = OutlookHelper.NULL_DATE;
                        m_taskItem.DueDate = OutlookHelper.NULL_DATE;

                    }
                    else
                    {
                        // With a start date present, the start moves by the same amount as the due
                        // date, so the span is kept. For example, start on the 1st and due on the
                        // 3rd, with a new due date of the 10th, gives a new start on the 8th.
                        if (m_taskItem.StartDate != OutlookHelper.NULL_DATE)
                        {

                            TimeSpan durationBetweenStartAndDue;
                            durationBetweenStartAndDue = m_taskItem.DueDate.Subtract(m_taskItem.StartDate);
                            m_taskItem.StartDate = value.Subtract(durationBetweenStartAndDue);
                        }
                        // Assigned only after the span was measured from the old due date. Doing
                        // this first would measure the span from the new date, and the start would
                        // not move.
                        m_taskItem.DueDate = value;


                    }
                    m_taskItem.Save();

                }
            }
        }


        public bool Complete
        {
            get
            {
                return m_taskItem.Complete;

            }
            set
            {
                if (m_taskItem.Complete != value)
                {
                    m_taskItem.Complete = value;
                    m_taskItem.Save();

                }
            }
        }

        /// <summary>
        /// Read-only here; MarkAsComplete is the member that writes it.
        /// </summary>
        public DateTime DateCompleted
        {
            get
            {
                return m_taskItem.DateCompleted;

            }
        }

        public string MessageClass
        {
            get
            {
                return m_taskItem.MessageClass;
            }
        }

        public string EntryId
        {
            get
            {
                return m_taskItem.EntryID;
            }
        }

        /// <summary>
        /// Sets status, percent and completion date together and saves once; unlike the Complete
        /// setter, it saves even when nothing differs.
        /// </summary>
        public void MarkAsComplete(DateTime completedDate)
        {
            m_taskItem.Status = Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskComplete;
            m_taskItem.PercentComplete = 100;
            m_taskItem.DateCompleted = completedDate;
            m_taskItem.Save();

        }


        public TaskDisplayStatus Status
        {
            get
            {
                // Waiting maps to Delegated, and a not-started task whose ownership is delegated
                // also shows as Delegated; any status not listed falls back to NotStarted.
                switch (OutlookStatus)
                {

                    case Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskComplete:
                        return TaskDisplayStatus.Complete;

                    case Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskDeferred:
                        return TaskDisplayStatus.Deferred;

                    case Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskInProgress:
                        return TaskDisplayStatus.InProgress;

                    case Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskWaiting:
                        return TaskDisplayStatus.Delegated;

                    case Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskNotStarted:
                        if (Ownership == Microsoft.Office.Interop.Outlook.OlTaskOwnership.olDelegatedTask)
                        {
                            return TaskDisplayStatus.Delegated;
                        }
                        else
                        {
                            return TaskDisplayStatus.NotStarted;
                        }
                    default:
                        return TaskDisplayStatus.NotStarted;

                }
            }
            set
            {
                int percentComplete;

                // Unlike the other setters, this one always saves, even when the status is
                // unchanged. Complete and Delete have no case, so assigning them only saves the
                // item as it is.
                switch (value)
                {

                    case TaskDisplayStatus.NotStarted:

                        m_taskItem.Status = Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskNotStarted;
                        // A not-started task is forced back to zero percent, whatever progress was
                        // recorded.
                        m_taskItem.PercentComplete = 0;

                        break;

                    case TaskDisplayStatus.InProgress:
                        {
                            percentComplete = m_taskItem.PercentComplete;

                            m_taskItem.Status = Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskInProgress;
                            // A task moved to in progress from 100 percent drops to 75, so it no
                            // longer reads as finished; a lower percent is kept. For example, 40
                            // stays 40.
                            if (percentComplete == 100)
                            {
                                m_taskItem.PercentComplete = 75;
                            }
                        }
                        break;

                    case TaskDisplayStatus.Delegated:
                        m_taskItem.Status = Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskWaiting;

                        // A fully done task made Delegated starts again at zero percent; any
                        // partial percent is kept.
                        if (m_taskItem.PercentComplete == 100)
                        {
                            m_taskItem.PercentComplete = 0;
                        }
                        break;

                    case TaskDisplayStatus.Deferred:
                        // Deferred leaves the percent as it was.
                        m_taskItem.Status = Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskDeferred;
                        break;
                }
                m_taskItem.Save();

            }
        }

        /// <summary>
        /// Raw Outlook status, without the percent adjustments and ownership mapping that Status
        /// applies.
        /// </summary>
        public Microsoft.Office.Interop.Outlook.OlTaskStatus OutlookStatus
        {
            get
            {
                return m_taskItem.Status;
            }
            set
            {
                if (m_taskItem.Status != value)
                {
                    m_taskItem.Status = value;
                    m_taskItem.Save();

                }
            }
        }

        public int PercentComplete
        {
            get
            {
                return m_taskItem.PercentComplete;
            }
            set
            {
                if (m_taskItem.PercentComplete != value)
                {
                    m_taskItem.PercentComplete = value;
                    m_taskItem.Save();

                }
            }
        }

       
        /// <summary>
        /// Kept as text in a user property; an item that has none reads as an empty string.
        /// </summary>
        public string PriorityAndRank
        {
            get
            {
                return OutlookHelper.GetTextUserProperty(m_taskItem, MapiFields.Field_QuadeLin_A1, "");
            }
            set
            {
                if (PriorityAndRank != value)
                {
                    OutlookHelper.SetTextUserProperty(m_taskItem, MapiFields.Field_QuadeLin_A1, value);
                    // Importance is derived from the new text through TaskHelper, so both change
                    // together and are written by one Save.
                    m_taskItem.Importance = TaskHelper.GetImportanceFromPriorityAndRank(value);
                    m_taskItem.Save();

                }
            }
        }

        public Microsoft.Office.Interop.Outlook.OlImportance Importance
        {
            get
            {
                return m_taskItem.Importance;
            }
            set
            {
                // Setting Importance directly does not touch PriorityAndRank; the two are linked
                // only when PriorityAndRank is set.
                if (Importance != value)
                {
                    m_taskItem.Importance = value;
                    m_taskItem.Save();

                }
            }
        }


        public bool IsExpanded
        {
            get
            {
                // Stored with the task as a bool user property, so the expansion state persists
                // with the item; an item that has never stored it reads as false.
                return OutlookHelper.GetBoolUserProperty(m_taskItem, MapiFields.Field_QuadeLin_IsExpanded, false);
            }
            set
            {
                if (IsExpanded != value)
                {
                    OutlookHelper.SetBoolUserProperty(m_taskItem, MapiFields.Field_QuadeLin_IsExpanded, value);
                    m_taskItem.Save();

                }
            }
        }



        public TaskItemLinkType LinkType
        {
            get
            {
                // Kept as the text "Appointment" or "Task"; an empty or unrecognised value reads
                // as None.
                string result = OutlookHelper.GetTextUserProperty(m_taskItem, MapiFields.Field_QuadeLin_LinkType, "");
                switch (result)
                {

                    case "Appointment":
                        return TaskItemLinkType.Appointment;

                    case "Task":
                        return TaskItemLinkType.Task;

                    default:
                        return TaskItemLinkType.None;

                }
            }
            set
            {
                if (LinkType != value)
                {
                    // None matches neither case and is written as the empty string, which the
                    // getter reads back as None.
                    string linkType = "";
                    switch (value)
                    {

                        case TaskItemLinkType.Appointment:
                            linkType = "Appointment";
                            break;


                        case TaskItemLinkType.Task:
                            linkType = "Task";
                            break;
                    }
                    OutlookHelper.SetTextUserProperty(m_taskItem, MapiFields.Field_QuadeLin_LinkType, linkType);
                    m_taskItem.Save();

                }
            }
        }

        public string LinkId
        {
            get
            {
                // Link, parent and saw fields below follow the same pattern: text user properties
                // that read as an empty string when absent and are saved on each change.
                return OutlookHelper.GetTextUserProperty(m_taskItem, MapiFields.Field_QuadeLin_LinkID, "");
            }
            set
            {
                if (LinkId != value)
                {
                    OutlookHelper.SetTextUserProperty(m_taskItem, MapiFields.Field_QuadeLin_LinkID, value);
                    m_taskItem.Save();

                }
            }
        }

        public string ParentId
        {
            get
            {
                return OutlookHelper.GetTextUserProperty(m_taskItem, MapiFields.Field_QuadeLin_ParentID, "");
            }
            set
            {
                if (ParentId != value)
                {
                    OutlookHelper.SetTextUserProperty(m_taskItem, MapiFields.Field_QuadeLin_ParentID, value);
                    m_taskItem.Save();

                }
            }
        }

        public bool IsSaw
        {
            get
            {
                return OutlookHelper.GetBoolUserProperty(m_taskItem, MapiFields.Field_QuadeLin_IsSaw, false);
            }
            set
            {
                if (IsSaw != value)
                {
                    OutlookHelper.SetBoolUserProperty(m_taskItem, MapiFields.Field_QuadeLin_IsSaw, value);
                    m_taskItem.Save();

                }
            }
        }

        public string SawItem
        {
            get
            {
                return OutlookHelper.GetTextUserProperty(m_taskItem, MapiFields.Field_QuadeLin_SawItem, "");
            }
            set
            {
                if (SawItem != value)
                {
                    OutlookHelper.SetTextUserProperty(m_taskItem, MapiFields.Field_QuadeLin_SawItem, value);
                    m_taskItem.Save();

                }
            }
        }

        public int Order
        {
            get
            {
                // Reads -1 when the item has never been given a position, which sets unordered
                // items apart from one at position 0.
                return OutlookHelper.GetIntUserProperty(m_taskItem, MapiFields.Field_QuadeLin_Order, -1);
            }
            set
            {
                if (Order != value)
                {
                    OutlookHelper.SetIntUserProperty(m_taskItem, MapiFields.Field_QuadeLin_Order, value);
                    m_taskItem.Save();

                }
            }
        }


        public string Owner
        {
            get
            {
                return m_taskItem.Owner;
            }
            set
            {
                if (m_taskItem.Owner != value)
                {
                    m_taskItem.Owner = value;
                    m_taskItem.Save();

                }
            }
        }

        public string Categories
        {
            get
            {
                return m_taskItem.Categories;
            }
            set
            {
                if (m_taskItem.Categories != value)
                {
                    m_taskItem.Categories = value;
                    m_taskItem.Save();

                }
            }
        }

        public string ProjectId
        {
            get
            {
                return OutlookHelper.GetTextUserProperty(m_taskItem, MapiFields.Field_QuadeLin_PROJECTID, "");
            }

            set
            {
                if (ProjectId != value)
                {

                    // Clearing writes an empty id, type 0 and an empty full path, so no project
                    // data is left behind.
                    if (string.IsNullOrEmpty(value))
                    {
                        OutlookHelper.SetTextUserProperty(m_taskItem, MapiFields.Field_QuadeLin_PROJECTID, "");
                        OutlookHelper.SetIntUserProperty(m_taskItem, MapiFields.Field_QuadeLin_TYPE, 0);
                        OutlookHelper.SetTextUserProperty(m_taskItem, MapiFields.Field_QuadeLin_FULLPATH, "");

                    }
                    else
                    {
                        OutlookHelper.SetTextUserProperty(m_taskItem, MapiFields.Field_QuadeLin_PROJECTID, value);
                        OutlookHelper.SetIntUserProperty(m_taskItem, MapiFields.Field_QuadeLin_TYPE, 0);
                        // A fresh Guid becomes the full path on every change of project, even when
                        // moving straight from one project to another, so the path value differs
                        // after each assignment.
                        OutlookHelper.SetTextUserProperty(m_taskItem, MapiFields.Field_QuadeLin_FULLPATH, Guid.NewGuid().ToString());
                    }

                    m_taskItem.Save();

                }
            }
        }


        public Microsoft.Office.Interop.Outlook.OlTaskOwnership Ownership
        {
            get
            {
                // Read by the Status getter to show not-started delegated tasks as Delegated.
                return m_taskItem.Ownership;
            }
        }

        #endregion


        public void Display(bool modal)
        {
            // With modal true, the call returns only when the inspector window closes.
            m_taskItem.Display(modal);

        }

        /// <summary>
        /// Assign returns a separate item, which is shown without blocking. Any failure is shown to
        /// the user in a message box instead of being thrown, and the returned reference is
        /// released in finally on every path.
        /// </summary>
        public void AssignTask()
        {
            Microsoft.Office.Interop.Outlook.TaskItem newTaskItem = null;
            try
            {
                newTaskItem = m_taskItem.Assign();
                newTaskItem.Display(false);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Unable to assign task. " + ex.Message);
            }
            finally
            {
                Connect.CleanlyReleaseComObject(newTaskItem);
            }

        }

        public void PrintOut()
        {
            // Errors are reported through ErrorReporting and not rethrown, so callers carry on
            // after a failed print.
            try
            {
                m_taskItem.PrintOut();
            }
            catch (Exception ex)
            {
                ErrorReporting.ReportErrorToGarviria(ex, "An error occured while trying to print the task.");
            }
        }



        /// <summary>
        /// Delete has no mapping in either direction of Status: the getter never returns it, and
        /// the setter only saves when given it.
        /// </summary>
        public enum TaskDisplayStatus
        {
            NotStarted = 0,
            InProgress,
            Complete,
            Delegated,
            Deferred,
            Delete
        }

        /// <summary>
        /// None comes last; any stored text other than the two known names reads back as None.
        /// </summary>
        public enum TaskItemLinkType
        {
            Task = 0,
            Appointment,
            None
        }

        #endregion





        #region Public Methods

        /// <summary>
        /// Forwards the name of a changed field as given, so a binding on a property of that same
        /// name refreshes.
        /// </summary>
        private void m_taskItem_PropertyChange(string Name)
        {
            OnPropertyChanged(Name);
        }

        /// <summary>
        /// Note - outlook is just giving the name of the property as Name; it's not including the whole name space.
        /// We have to keep track of the properties ourselves.
        /// </summary>
        private void m_taskItem_CustomPropertyChange(string Name)
        {

            // Only the two custom fields whose names differ from this class's properties are
            // renamed; any other name passes through as given. For example, a change to A1
            // refreshes bindings on PriorityAndRank.
            if (Name == "A1")
            {
                Name = "PriorityAndRank";
            }

            if (Name == "ixdedorPID")
            {
                Name = "ProjectId";
            }
            OnPropertyChanged(Name);
        }





        protected void OnPropertyChanged(string info)
        {

            // No event is raised when no handler is attached; each raise gets fresh event
            // arguments.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }

        }


        /// <summary>
        /// Virtual so that HierarchicalTaskItem can delete its children before the item itself.
        /// </summary>
        public virtual void Delete()
        {
            m_taskItem.Delete();
        }

        /// <summary>
        /// Looks up the user property by the name OutlookHelper gives for the field id and returns
        /// its text, or the default when the item has none. Both COM references are released in
        /// finally, even when the lookup throws.
        /// </summary>
        public string GetTextUserProperty(FieldId fieldId, string defaultValue)
        {
            string result;
            Microsoft.Office.Interop.Outlook.UserProperties ups = null;
            Microsoft.Office.Interop.Outlook.UserProperty up = null;

            try
            {
                string name = OutlookHelper.GetOutlookObjectModelPropertyName(fieldId);

                ups = m_taskItem.UserProperties;
                up = ups[name];

                if (up != null)
                {
                    result = (string)up.Value;
                }
                else
                {
                    result = defaultValue;
                }

            }
            finally
            {
                // Released innermost first: the property before the collection it came from.
                if (up != null)
                {
                    Connect.CleanlyReleaseComObject(up);
                }
                if (ups != null)
                {
                    Connect.CleanlyReleaseComObject(ups);
                }
            }
            return result;
        }


        public int GetIntUserProperty(FieldId fieldId, int defaultValue)
        {
            int result;
            Microsoft.Office.Interop.Outlook.UserProperties ups = null;
            Microsoft.Office.Interop.Outlook.UserProperty up = null;

            try
            {
                string name = OutlookHelper.GetOutlookObjectModelPropertyName(fieldId);

                ups = m_taskItem.UserProperties;
                up = ups[name];


                if (up != null)
                {
                    // Number user properties come back as a boxed double, so the value is unboxed
                    // to double and then truncated to int; a direct int cast of the boxed value
                    // would throw InvalidCastException. For example, 3.0 gives 3.
                    result = (int)(double)up.Value;
                }
                else
                {
                    result = defaultValue;
                }
            }
            finally
            {
                if (up != null)
                {
                    Connect.CleanlyReleaseComObject(up);
                }
                if (ups != null)
                {
                    Connect.CleanlyReleaseComObject(ups);
                }

            }
            return result;
        }

        /// <summary>
        /// Creates the property as a number when it is missing and writes the int as a double to
        /// match that type. This method does not save, so the caller must save the item afterwards.
        /// </summary>
        public void SetIntUserProperty(FieldId fieldId, int newValue)
        {
            Microsoft.Office.Interop.Outlook.UserProperties ups = null;
            Microsoft.Office.Interop.Outlook.UserProperty up = null;

            try
            {
                string name = OutlookHelper.GetOutlookObjectModelPropertyName(fieldId);

                ups = m_taskItem.UserProperties;
                up = ups[name];

                if (up == null)
                {

                    up = ups.Add(name, Microsoft.Office.Interop.Outlook.OlUserPropertyType.olNumber, true, 2);
                }
                up.Value = (double)newValue;

                //message class determines which fields are stored in which properties.
                //important for compatibility with Pocket GTs
                if (fieldId == MapiFields.Field_QuadeLin_TYPE)
                {
                    // Type 2 or 3 switches the message class to IPM.Task.FCSummary, and any other
                    // value resets it to IPM.Task, so setting the type back also removes the
                    // summary class.
                    if (newValue == 2 || newValue == 3)
                    //if we're setting the type to summary
                    {
                        m_taskItem.MessageClass = "IPM.Task.FCSummary";

                    }
                    else
                    {
                        m_taskItem.MessageClass = "IPM.Task";
                    }
                }


            }
            finally
            {
                if (up != null)
                {
                    Connect.CleanlyReleaseComObject(up);
                }
                if (ups != null)
                {
                    Connect.CleanlyReleaseComObject(ups);
                }



            }
        }

        #endregion
    }

    /// <summary>
    /// Task with an owned child list that starts empty and is deleted and disposed together with
    /// its parent.
    /// </summary>
    public class HierarchicalTaskItem : TaskItem
    {
        #region Constructors
        public HierarchicalTaskItem(Garviria.Data.Row row)
            : base(row)
        {
            // Runs after the base constructor, so the child list exists by the time either
            // constructor returns.
            CommonInitialization();
        }

        public HierarchicalTaskItem(string entryId, string storeId)
            : base(entryId, storeId)
        {
            CommonInitialization();
        }

        private void CommonInitialization()
        {
            m_children = new GenericTaskList();

        }
        #endregion

        GenericTaskList m_children;

        public GenericTaskList Children
        {
            get
            {
                return m_children;
            }
        }


        public override void Delete()
        {
            // Each child is deleted and disposed before this item is deleted, so children go
            // first; because Delete is virtual, a hierarchical child removes its own children in
            // turn.
            foreach (TaskItem taskItem in Children)
            {
                taskItem.Delete();
                taskItem.Dispose();

            }

            base.Delete();
        }

        public override void Dispose()
        {
            // Disposing the list disposes every child through GenericTaskList.ClearItems before
            // this item is disposed.
            m_children.Dispose();
            base.Dispose();
        }
    }
}
