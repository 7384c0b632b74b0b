/*
 * Relays requests between home pages and the add-in through static events, and parses drag data,
 * builds plain-text item headers and opens a notes popup. For request-and-answer pairs, such as
 * the drag selection and the ComponentOne appointment entry id, a getter raises an event. A
 * subscriber then calls the matching setter during that event, and the getter returns the static
 * value stored by that call. All state is static and shared by every home page: the drag selection
 * array, the per-page date table and the last answered entry id. Task drag data arrives as
 * comma-separated text from either a Windows Forms or a WPF data object, and both parsers apply
 * the same checks.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;

using Microsoft.Office.Interop.Outlook;

using Garviria.Data;
using Garviria.Mapi;
using System.Reflection;

namespace NordeRixSuiteAddIn.HelperClasses
{
	public class HomePageHelper
	{
        #region MomentarySelectionData
        /// <summary>
        /// The id of the current active axViewCtl object.
        /// </summary>
        public static Guid ActiveAxViewCtlId
        {
            set { s_activeAxViewCtlId = value; }
            get { return s_activeAxViewCtlId; }
        }
        /// <summary>
        /// Holds whatever was last assigned through ActiveAxViewCtlId; it is Guid.Empty until the
        /// first assignment and is never validated here.
        /// </summary>
        private static Guid s_activeAxViewCtlId;

        /// <summary>
        /// An event triggered when HomePage wants to update the last selection
        /// of its figurative axViewCtl.
        /// </summary>
        public static event EmptyDelegate AxViewCtlDragSelectionRequested;

        /// <summary>
        /// Gets the last drag selection from the figurative axViewCtl
        /// triggering the event.
        /// </summary>
        public static object[] GetAxViewCtlDragSelection()
        {
            // Clear the internal state before the event is invoked.
            ClearAxViewCtlDragSelection();

            // With no subscribers the selection stays null, because it was cleared just above, so
            // the caller gets null rather than a stale array.
            if (AxViewCtlDragSelectionRequested != null)
            {
                // Only a subscriber that calls SetAxViewCtlDragSelection during this invocation
                // changes the result, and the array from the last such call is the one returned.
                AxViewCtlDragSelectionRequested();
            }

            // Return the set drag selection.
            return s_AxViewCtlDragSelection;
        }
        /// <summary>
        /// The array owns the COM items copied out of the last Selection. The next Get or Set call
        /// releases every element, so a caller must not keep using returned items after asking
        /// again.
        /// </summary>
        private static object[] s_AxViewCtlDragSelection = null;

        /// <summary>
        /// Sets the current axViewCtl drag selection, updating the selection
        /// stored internally.
        /// </summary>
        /// <param name="selection">
        /// The new, active, drag-drop selection.
        /// </param>
        public static void SetAxViewCtlDragSelection(Selection selection)
        {
            // Clear the internal state before anything else happens.
            ClearAxViewCtlDragSelection();

            // Outlook's Selection is 1-based, so the loop runs from 1 to Count and stores at i -
            // 1. For example, Count 3 fills indexes 0, 1 and 2. An empty selection gives a
            // zero-length array, not null.
            int numItems = selection.Count;

            // Set up an array in which to store items.
            s_AxViewCtlDragSelection = new object[numItems];

            // Set the s_AxViewCtlDragSelection array's values
            for (int i = 1; i <= numItems; i++)
            {
                // Each indexer access yields a COM object that ClearAxViewCtlDragSelection will
                // later release.
                s_AxViewCtlDragSelection[i - 1] = selection[i];
            }
        }

        /// <summary>
        /// Nulls the values stored in s_AxViewCtlDragSelection after
        /// properly, cleanly releasing any unmanaged COM objects in said
        /// array.
        /// If s_AxViewCtlDragSelection is null, this method does nothing.
        /// </summary>
        private static void ClearAxViewCtlDragSelection()
        {
            // Does nothing when nothing is stored, so both Get and Set can call it
            // unconditionally.
            if (s_AxViewCtlDragSelection != null)
            {
                // Release all unmanaged COM objects.
                foreach (object selectedItem in s_AxViewCtlDragSelection)
                {
                    // Each element goes through Connect.CleanlyReleaseComObject before the array
                    // is dropped.
                    Connect.CleanlyReleaseComObject(selectedItem);
                }
                // Nulling after release keeps already-released objects from being handed out
                // again.
                s_AxViewCtlDragSelection = null;
            }
        }

        /// <summary>
        /// A convenience method. Returns true if what is being
        /// dragged is a message, task, appointment, or contact from Outlook.
        /// Cannot discriminate between a 
        /// message, a task, an appointment, or a contact from Outlook.
        /// </summary>
        public static bool IsAxViewCtlDragDrop(DragEventArgs e)
        {
            // Tests only for the "RenPrivateMessages" format, with autoconversion off, so every
            // kind of dragged Outlook item looks the same here.
            if (e.Data.GetDataPresent("RenPrivateMessages", false)) return true;

            return false;
        }
        #endregion

        #region TaskDragData
        /// <summary>
        /// Overload for callers that don't need the cut or copy flag; the flag is read into a local
        /// and discarded.
        /// </summary>
        public static bool GetFCTaskDataObject(IDataObject data, ref string[] astrEntryIDs, string storeID)
        {
            bool bCopy = false;
            return GetFCTaskDataObject(data, ref astrEntryIDs, ref bCopy, storeID);
        }
        /// <summary>
        /// Expects text of the form "FCTaskDataObject,Cut|Copy,storeID,entryId,...". For example,
        /// "FCTaskDataObject,Copy,S1,E1,E2" gives bCopy true and entry ids {E1, E2}. On any
        /// rejection, astrEntryIDs and bCopy keep their incoming values.
        /// </summary>
        public static bool GetFCTaskDataObject(IDataObject data, ref string[] astrEntryIDs, ref bool bCopy, string storeID)
        {
            // Mono's Clipboard.GetDataObject() gives null for an empty clipboard, where Windows gives an empty data object.
            if (data != null && data.GetDataPresent(DataFormats.CommaSeparatedValue))
            {
                try
                {
                    // The cast throws if the data is not a string, and that exception is caught
                    // below and turns into false.
                    string strTaskDataObj = (string)data.GetData(DataFormats.CommaSeparatedValue);
                    string[] arrToken = strTaskDataObj.Split(',');
                    // Fewer than four tokens means no entry id follows the header, so the data is
                    // rejected. A trailing comma, however, yields an empty final token that is
                    // kept as an entry id.
                    if (arrToken.Length < 4) return false;
                    if (arrToken[0] != "FCTaskDataObject") return false;
                    if (arrToken[1] != "Cut" && arrToken[1] != "Copy") return false;
                    // The comparison is ordinal and case-sensitive, so task data from a different
                    // store is refused.
                    if (arrToken[2] != storeID) return false;
                    // bCopy is only assigned once every header check has passed.
                    bCopy = (arrToken[1] == "Copy");
                    // Every token after the first three is an entry id, so five tokens give two
                    // ids.
                    int nEntryIDs = arrToken.Length - 3;
                    astrEntryIDs = new string[nEntryIDs];
                    Array.Copy(arrToken, 3, astrEntryIDs, 0, nEntryIDs);
                }
                catch
                {
                    // Any failure while reading or parsing reports false instead of propagating.
                    return false;
                }
                return true;
            }
            return false;
        }
        #endregion

        #region ComponentOneData
        /// <summary>
        /// A convenience method. Returns true if what is being
        /// dragged is a C1Schedule appointment.
        /// </summary>
        public static bool IsComponentOneAppointmentDragDrop(System.Windows.DragEventArgs e)
        {
            // This is the WPF counterpart of the Windows Forms checks and keys on the ComponentOne
            // appointment format name.
            if (e.Data.GetDataPresent("C1.C1Schedule.Appointment", false)) return true;

            return false;
        }

        /// <summary>
        /// Returns the C1Schedule appointment associated with
        /// the data object passed in, or null if no such 
        /// association exists.
        /// </summary>
        /// <param name="data">
        /// IDataObject object retrieved, e.g., from a drag-drop
        /// event.
        /// </param>
        public static C1.C1Schedule.Appointment GetComponentOneAppointmentFromDataObject(System.Windows.IDataObject data)
        {
            if (data.GetDataPresent("C1.C1Schedule.Appointment", false))
            {
                // The as cast yields null when the stored object is not an appointment, so null
                // means either absent or of another type.
                return data.GetData("C1.C1Schedule.Appointment", false) as C1.C1Schedule.Appointment;
            }
            return null;
        }
        #endregion

        #region AxViewControlData
        /// <summary>
        /// A convenience method. Returns true if what is being
        /// dragged is an AxViewControl item.
        /// </summary>
        public static bool IsAxViewControlDragDrop(System.Windows.DragEventArgs e)
        {
            // Same "RenPrivateMessages" test as IsAxViewCtlDragDrop, but for WPF drag arguments.
            if (e.Data.GetDataPresent("RenPrivateMessages", false))
            {
                return true;
            }

            return false;
        }
        #endregion

        #region CrossPlatformHelperFunctions
        /// <summary>
        /// A convenience method. Gathers the entry ids corresponding to the
        /// data object passed in, if possible. Will return false if there is an error
        /// or gathering the entry ids or data.
        /// </summary>
        /// <param name="data">
        /// IDataObject object retrieved, e.g., from a drag-drop
        /// event.
        /// </param>
        /// <returns>
        /// True if the entry ids were gathered.
        /// </returns>
        public static bool GetFCTaskDataFromDataObject(System.Windows.IDataObject data, ref List<string> entryIds, string storeId)
        {
            // The cut or copy flag is read into a local and discarded.
            bool copy = false;
            return GetFCTaskDataFromDataObject(data, ref entryIds, ref copy, storeId);
        }

        /// <summary>
        /// A convenience method. Gathers the entry ids corresponding to the
        /// data object passed in, if possible. Will return false if there is an error
        /// or gathering the entry ids or data. There is also a ref bool to state
        /// whether or not the initiated drop request was a copy or cut action.
        /// </summary>
        /// <param name="data">
        /// IDataObject object retrieved, e.g., from a drag-drop
        /// event.
        /// </param>
        /// <param name="entryIds">
        /// String of entry ids that passed the correct data key.
        /// </param>
        /// <param name="copy">
        /// Whether or not the drop action is moving or copying files.
        /// </param>
        /// <param name="storeId">
        /// Entry id string to the store object.
        /// </param>
        /// <returns>
        /// True if the entry ids were gathered.
        /// </returns>
        public static bool GetFCTaskDataFromDataObject(System.Windows.IDataObject data, ref List<string> entryIds, ref bool copy, string storeId)
        {
            // Applies the same format and checks as GetFCTaskDataObject but fills a List. On
            // failure, entryIds and copy are untouched, and any exception is swallowed so the
            // result stays false.
            bool gotData = false;

            if (data.GetDataPresent(System.Windows.DataFormats.CommaSeparatedValue))
            {
                try
                {
                    string dataText = (string)data.GetData(System.Windows.DataFormats.CommaSeparatedValue);
                    string[] splitText = dataText.Split(',');
                    if (splitText.Length >= 4 && splitText[0] == "FCTaskDataObject")
                    {
                        if (splitText[1] == "Cut" || splitText[1] == "Copy")
                        {
                            if (splitText[2] == storeId)
                            {
                                copy = (splitText[1] == "Copy");
                                // The caller's list reference is replaced, not appended to.
                                entryIds = new List<string>();
                                for (int i = 3; i < splitText.Length; ++i)
                                {
                                    entryIds.Add(splitText[i]);
                                }
                                gotData = true;
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            return gotData;
        }
        #endregion

        #region BodyHeaderStrings
        /// <summary>
        /// Produces a separator line, then tab-separated From, Sent, To and Subject lines, a blank
        /// line and the plain body. The "f" format is the current culture's long date with short
        /// time.
        /// </summary>
        public static string BodyHeaderOfMail(MailItem mailItem)
        {
            string plainBody = "";

            string senderName = mailItem.SenderName;
            string to = mailItem.To;
            string body = mailItem.Body;

            plainBody = "\r\n---------------\r\n";
            plainBody += "From: \t" + senderName + "\r\n";
            plainBody += "Sent: \t" + mailItem.SentOn.ToString("f") + "\r\n";
            plainBody += "To: \t" + to + "\r\n";
            plainBody += "Subject: \t" + mailItem.Subject + "\r\n";
            plainBody += "\r\n" + body;

            return plainBody;
        }

        public static string BodyHeaderOfTask(TaskItem taskItem)
        {
            string plainBody = "";

            // The owner name and body are read through OutlookHelper.GetItemProperties by entry
            // id, with an empty string as the fallback for each field.
            Row iItemDescription = OutlookHelper.GetItemProperties(taskItem.EntryID, new FieldId[] { MapiFields.Field_PR_SENDER_NAME, MapiFields.Field_PR_BODY });
            string senderName = iItemDescription.GetField(MapiFields.Field_PR_SENDER_NAME, "");
            string body = iItemDescription.GetField(MapiFields.Field_PR_BODY, "");
            string importance = "";
            string status = "";

            // An importance value not matched here leaves the Priority line empty.
            switch (taskItem.Importance)
            {
                case OlImportance.olImportanceHigh:
                    importance = "High"; break;
                case OlImportance.olImportanceLow:
                    importance = "Low"; break;
                case OlImportance.olImportanceNormal:
                    importance = "Normal"; break;
            }

            // Status values map to the words shown; an unmatched value leaves the line empty.
            switch (taskItem.Status)
            {
                case OlTaskStatus.olTaskComplete:
                    status = "Complete"; break;
                case OlTaskStatus.olTaskDeferred:
                    status = "Deferred"; break;
                case OlTaskStatus.olTaskInProgress:
                    status = "Progress"; break;
                case OlTaskStatus.olTaskNotStarted:
                    status = "Not Started"; break;
                case OlTaskStatus.olTaskWaiting:
                    status = "Waiting"; break;
            }

            // TotalWork and ActualWork are minutes, and TimeSpan turns them into days and hours.
            // For example, 150 prints as 02:30:00 and 1560 prints as 1.02:00:00.
            TimeSpan totalWork = new TimeSpan(0, 0, taskItem.TotalWork, 0, 0); // To save us from having to mess with date math.
            TimeSpan actualWork = new TimeSpan(0, 0, taskItem.ActualWork, 0, 0);

            // Outlook stores 1 January 4501 at midnight for a task date that is not set, and these
            // comparisons need an exact match to print None.
            DateTime noDate = OutlookHelper.NULL_DATE;

            plainBody = "\r\n---------------\r\n";
            plainBody += "Subject: \t" + taskItem.Subject + "\r\n";
            // Real dates use the "D" long date pattern, so no time is shown.
            if (taskItem.StartDate == noDate)
                plainBody += "Start Date: \tNone\r\n";
            else
                plainBody += "Start Date: \t" + taskItem.StartDate.ToString("D") + "\r\n";
            if (taskItem.DueDate == noDate)
                plainBody += "Due Date: \tNone\r\n";
            else
                plainBody += "Due Date: \t" + taskItem.DueDate.ToString("D") + "\r\n";
            plainBody += "Priority: \t" + importance + "\r\n";
            plainBody += "\r\n";
            plainBody += "Status: \t" + status + "\r\n";
            plainBody += "Percent Complete: \t" + taskItem.PercentComplete.ToString() + "%\r\n";
            plainBody += "\r\n";
            plainBody += "Total Work: \t" + totalWork.ToString() + "\r\n";
            plainBody += "Actual Work: \t" + actualWork.ToString() + "\r\n";
            plainBody += "\r\n";
            plainBody += "Owner: \t" + senderName + "\r\n";
            plainBody += "\r\n" + body;

            return plainBody;
        }

        public static string BodyHeaderOfNote(NoteItem noteItem)
        {
            // Only the modification time and the plain-text body fetched by entry id make up a
            // note header.
            string noteContent = OutlookHelper.GetPlainTextBody(noteItem.EntryID);
            string plainBody = "\r\n---------------\r\n";
            plainBody += "Modified: \t" + noteItem.LastModificationTime.ToString("f") + "\r\n";
            plainBody += "\r\n" + noteContent;

            return plainBody;
        }

        public static string BodyHeaderOfAppt(AppointmentItem apptItem)
        {
            // The appointment body is fetched by entry id, and the header shows subject, location,
            // and start and end in the "f" format.
            string apptBody = OutlookHelper.GetPlainTextBody(apptItem.EntryID);
            string plainBody = "\r\n---------------\r\n";
            plainBody += "Subject: \t" + apptItem.Subject + "\r\n";
            plainBody += "Location: \t" + apptItem.Location + "\r\n";
            plainBody += "Start: \t" + apptItem.Start.ToString("f") + "\r\n";
            plainBody += "End: \t" + apptItem.End.ToString("f") + "\r\n";
            plainBody += "\r\n" + apptBody;

            return plainBody;
        }
        #endregion

        #region HomeExtenderNotifications
        /// <summary>
        /// A delegate used to implement HomePageDateChange.
        /// </summary>
        public delegate void HomePageDateChangeDelegate(Guid homePageId, DateTime date);

        /// <summary>
        /// An event triggered when a HomePage wants to change the date displayed at
        /// the top of its HomeExtender. This may not appear on certain types of HomeExtenders
        /// depending on their implementation.
        /// </summary>
        public static event HomePageDateChangeDelegate HomePageDateChange;

        /// <summary>
        /// The event fires before the table is updated, so a handler that calls
        /// CurrentDateOnHomePage still sees the previous date.
        /// </summary>
        public static void SetHomePageDate(Guid homePageId, DateTime date)
        {
            if (HomePageDateChange != null)
            {
                HomePageDateChange(homePageId, date);
            }
            // The indexer adds a new entry or overwrites an existing one, so repeated calls keep
            // only the latest date.
            s_lastSetDateOnHomePage[homePageId] = date;
        }

        public static DateTime CurrentDateOnHomePage(Guid homePageId)
        {
            // Hashtable returns null for an unknown key instead of throwing, so a page that never
            // set a date gets DateTime.Today.
            object o = s_lastSetDateOnHomePage[homePageId];
            if ((o is DateTime)) return (DateTime)o;
            else return DateTime.Today;
        }
        /// <summary>
        /// Maps a home page Guid to its last set DateTime. Entries are never removed here.
        /// </summary>
        private static Hashtable s_lastSetDateOnHomePage = new Hashtable();

        public delegate void SimpleNotificationDelegate(Guid homePageId);

        /// <summary>
        /// Carries only the page id; handlers decide which home page reloads.
        /// </summary>
        public static event SimpleNotificationDelegate HomePageTaskListReload;

        public static void ReloadHomePageTaskList(Guid homePageId)
        {
            if (HomePageTaskListReload != null)
            {
                HomePageTaskListReload(homePageId);
            }
        }

        /// <summary>
        /// An event triggered when a HomePage wants to change the state
        /// of its DropPanels to "active".
        /// </summary>
        public static event EmptyDelegate DropPanelActivation;

        /// <summary>
        /// Shared signature for every argument-free notification in this class.
        /// </summary>
        public delegate void EmptyDelegate();

        /// <summary>
        /// Triggers an event to activate a HomePage's DropPanels.
        /// </summary>
        public static void ActivateDropPanels()
        {
            if (DropPanelActivation != null)
            {
                DropPanelActivation();
            }
        }

        /// <summary>
        /// An event triggered when a HomePage wants to change the state
        /// of its DropPanels to "inactive".
        /// </summary>
        public static event EmptyDelegate DropPanelDeactivation;

        /// <summary>
        /// Triggers an event to deactivate a HomePage's DropPanels.
        /// </summary>
        public static void DeactivateDropPanels()
        {
            if (DropPanelDeactivation != null)
            {
                DropPanelDeactivation();
            }
        }
        #endregion

        #region Component One Appointments
        /// <summary>
        /// Returns the entry id of the component one appointment that
        /// was provided to the component one appointment factory after
        /// the giving event has fired. Subscribers to that event should 
        /// include a call to this method within their definition to the 
        /// "set" the appropriate entry id.
        /// </summary>
        public static event SimpleNotificationDelegate ComponentOneAppointmentEntryIdRequest;

        /// <summary>
        /// The appointment id travels through SimpleNotificationDelegate's single Guid. Unlike
        /// GetAxViewCtlDragSelection, the stored id is not reset before the event, so with no
        /// answering subscriber the id from the previous request, or "" initially, is returned.
        /// </summary>
        public static string GetComponentOneAppointmentEntryId(Guid appointmentId)
        {
            if (ComponentOneAppointmentEntryIdRequest != null)
            {
                ComponentOneAppointmentEntryIdRequest(appointmentId);
            }
            return s_componentOneAppointmentEntryId;
        }

        /// <summary>
        /// Sets the appointment entry id for a component one
        /// appointment.
        /// </summary>
        /// <param name="entryId">
        /// Entry Id for the Outlook component one appointment
        /// associated with the giving Component One appointment
        /// in the requesting event.
        /// </param>
        public static void SetComponentOneAppointmentEntryId(string entryId)
        {
            // Overwrites the single shared slot, so only the latest answer survives.
            s_componentOneAppointmentEntryId = entryId;
        }
        private static string s_componentOneAppointmentEntryId = "";

        /// <summary>
        /// Event for deleting appointments in home pages.
        /// </summary>
        public static event SimpleNotificationDelegate DeleteComponentOneAppointmentRequest;

        /// <summary>
        /// Deletes  the c1 appointment by sending a notification to all subscribers of the
        /// DeleteComponentOneAppointmentRequest event.
        /// </summary>
        /// <param name="appointmentId">
        /// ID of the appointment needing to be deleted
        /// </param>
        public static void DeleteComponentOneAppointment(Guid appointmentId)
        {
            // Every subscriber receives the id; nothing here confirms whether a deletion happened.
            if (DeleteComponentOneAppointmentRequest != null)
            {
                DeleteComponentOneAppointmentRequest(appointmentId);
            }
        }
        #endregion

        #region Notes Popup Hack
        /// <summary>
        /// Weak typed version of the ShowNotes method contained in the NotesPopup class
        /// in NordeRixSuiteWPF.dll. NotesPopup and any supporting classes for it
        /// were put in NordeRixSuiteWPF.dll. This weak reference method allows the invocation
        /// of said method from within this dll by way of .NET's reflection.
        /// Returns the created NotesPopup object.
        /// </summary>
        /// <param name="xScreenCoordinate">
        /// The horizontal screen coordinate of the popup.
        /// </param>
        /// <param name="yScreenCoordinate">
        /// The vertical screen coordinate of the popup.
        /// </param>
        /// <param name="subject">
        /// The subject line of the note. This will be the title of the window.
        /// </param>
        /// <param name="body">
        /// The body of the received outlook item.
        /// </param>
        public static object OpenNotesPopup(int xScreenCoordinate, int yScreenCoordinate, string subject, string body)
        {
            // The type is loaded by its assembly-qualified name with throwOnError true, so a
            // missing assembly or type throws to the caller. CreateInstance needs a public
            // parameterless constructor.
            Type t = Type.GetType("NordeRixSuiteWPF.HomePageControls.NotesPopup, NordeRixSuiteWPF", true, false);
            object obj = Activator.CreateInstance(t);

            // The method is matched by the exact parameter types int, int, string, string, in the
            // order of the arguments passed below.
            MethodInfo mi = t.GetMethod("ShowNotes", 
                new Type[] { typeof(int), typeof(int), typeof(string), typeof(string) });
            // Exceptions thrown inside ShowNotes surface wrapped in TargetInvocationException.
            // ShowNotes' return value is dropped and the instance itself is returned.
            mi.Invoke(obj, new object[] { xScreenCoordinate, yScreenCoordinate, subject, body });
            
            return obj;
        }

        /// <summary>
        /// Weak typed version of the GetHandle method contained in the NotesPopup class
        /// in NordeRixSuiteWPF.dll. Gets the window handle of the NotesPopup object. The
        /// parameter is weak typed because a passed object could just as easily have been
        /// a window that was completely unassociated with NotesPopup (e.g., a test window).
        /// Returns a zero handle if the handle cannot be retrieved.
        /// </summary>
        public static IntPtr GetNotesPopupHandle(object notesPopup)
        {
            try
            {
                // Same type lookup as OpenNotesPopup, but inside a try, so load failures fall
                // through to the zero handle.
                Type t = Type.GetType("NordeRixSuiteWPF.HomePageControls.NotesPopup, NordeRixSuiteWPF", true, false);

                MethodInfo mi = t.GetMethod("GetHandle", new Type[] { });
                // If notesPopup is not a NotesPopup, Invoke throws and the catch below absorbs it.
                return (IntPtr)mi.Invoke(notesPopup, null);
            }
            catch { }
            // IntPtr.Zero is the single result for every failure path.
            return new IntPtr(0);
        }
        #endregion

        #region Changes that require Plan+ reload
        /// <summary>
        /// Argument-free broadcast; each subscribed home page handles its own reload.
        /// </summary>
        public static event EmptyDelegate HomePageReloadNeeded;

        public static void ReloadAllOpenHomePages()
        {
            if (HomePageReloadNeeded != null)
                HomePageReloadNeeded();
        }
        #endregion
    }
}
