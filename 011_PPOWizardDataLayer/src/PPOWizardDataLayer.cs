/*
 * Writes planner items for a COM or script client into a MAPI message store and into the Outlook
 * calendar. The constructor logs on, opens the default store and caches the entry ID of a
 * top-level folder named QuadeLin. AddMission, AddCompass and AddGoal reopen that folder on each
 * call, look up a named child folder and create one message in it from a Row of MAPI properties.
 * AddAppointment and AddRecurringAppointment use the Outlook object model instead, with
 * TranslateRecurrencePattern turning bit masks and rate codes into an Outlook recurrence. Close
 * must be called last to dispose the store and session, and the COM register and unregister hooks
 * add and remove component category keys for the class ID.
 */
using System;
using System.Text;
using System.Reflection;
using Garviria.Mapi;
using Garviria.Data;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using Row = Garviria.Data.Row;

namespace PPOWizardDataLayer
{
	// IObjectSafety: marks this component as safe for scripting and initialization
	// so that script hosts can create and call it
	[ComImport, GuidAttribute("CB5BDC81-93C1-11CF-8F20-00805F2CD064")]
	[InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IObjectSafety
	{
		/// <summary>
		/// PreserveSig keeps the int result as the raw HRESULT instead of mapping failures to
		/// exceptions; the method order defines the COM vtable layout, so the members must stay in
		/// this order.
		/// </summary>
		[PreserveSig]
		int GetInterfaceSafetyOptions(
			ref Guid riid,
			out int pdwSupportedOptions, 
			out int pdwEnabledOptions );

		[PreserveSig]
		int SetInterfaceSafetyOptions(
			ref Guid riid,
			int dwOptionSetMask, 
			int dwEnabledOptions );
	}

	// PPOWizardDataLayer contains the public interface for adding items
	// to the underlying message store. It is exposed to COM clients
	[ProgId("PPOWizardDataLayer.PPOWizardDataLayer"), ComVisible(true),
	GuidAttribute("B74E9E91-BE99-401c-B499-8E88AB9EA02C")]
	public class PPOWizardDataLayer : IObjectSafety
	{
		/// <summary>
		/// Option bits reported by GetInterfaceSafetyOptions; together they give 0x3.
		/// </summary>
		private const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001;
		private const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;

		private const int S_OK = 0;

		/// <summary>
		/// Ignores riid and reports both option bits as supported and enabled for any interface
		/// asked about, returning S_OK (0).
		/// </summary>
		public int GetInterfaceSafetyOptions(ref Guid riid, out int pdwSupportedOptions, 
			out int pdwEnabledOptions)
		{
			pdwSupportedOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER | INTERFACESAFE_FOR_UNTRUSTED_DATA;
			pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER | INTERFACESAFE_FOR_UNTRUSTED_DATA;
			return S_OK;
		}

		public int SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask,
			int dwEnabledOptions)
		{
			// Accepts any requested mask and stores nothing, so later GetInterfaceSafetyOptions
			// calls still report the same fixed bits.
			return S_OK;
		}
		/// <summary>
		/// Bits of the weekMask argument, one per week of the month; TranslateRecurrencePattern
		/// tests them from the lowest bit up, and NLASTWEEK is never tested by name.
		/// </summary>
		private const int N1STWEEK = 0x0001;
		private const int N2NDWEEK = 0x0002;
		private const int N3RDWEEK = 0x0004;
		private const int N4THWEEK = 0x0008;
		private const int N5THWEEK = 0x0010;
		private const int NLASTWEEK = 0x0020;
		/// <summary>
		/// Message classes written to PR_MESSAGE_CLASS of the new items so each kind of item can be
		/// told apart in the store.
		/// </summary>
		private const string MISSIONVALUES_CLASS = "IPM.Task.Mission";
		private const string COMPASS_CLASS = "IPM.Task.Compass";
		private const string GOALS_CLASS = "IPM.Task.Goals";
		private const string APPOINTMENT_CLASS = "IPM.Appointment";

		/// <summary>
		/// Marker passed to SetTaskDateCompleted meaning no completion date; it is written as
		/// DBNull rather than as a date.
		/// </summary>
		private readonly static DateTime NULL_DATE = new DateTime(4501, 1, 1);

		/// <summary>
		/// Set once by the constructor and shared by every MAPI-based Add method; the folder ID
		/// comes from GetGlobalByteEntryID so it can be reopened on later calls.
		/// </summary>
		private MapiSession m_mapiSession;
		private MsgStore m_messageStore;
		private byte[] m_quadeLinFolderEntryID;

		// Constructor opens a mapi session on the shared profile and locates the QuadeLin folder
		public PPOWizardDataLayer()
		{
			// The session and store stay open for the life of the object and are released only by
			// Close.
			m_mapiSession = MapiSession.MapiLogonEx("@SHARED", null, LogonFlags.None);
			m_messageStore = m_mapiSession.OpenDefaultMsgStore(OpenMsgStoreFlags.BestAccess);

			//open the QuadeLin subfolder under the root entry ID
			using (MapiFolder parentFolder = (MapiFolder)m_messageStore.OpenEntry(m_messageStore.GetFolderId(
				"@IPM_SUBTREE"), AccessFlags.BestAccess))
			{
				// Searches only the immediate children of the IPM subtree for a display name of
				// exactly QuadeLin and takes the first row, so the folder must exist before the
				// object is created.
				using (MapiTable folderTable = parentFolder.GetHierarchyTable(false))
				{
					SqlQueryWithParameters query = new SqlQueryWithParameters(
						new SqlQuery(new SqlSelect(MapiFields.Field_PR_ENTRYID),
						SqlWhere.Parse(string.Format("{0}='QuadeLin'", MapiFields.Field_PR_DISPLAY_NAME)),
						null));

					RowCollection array = folderTable.Query(query.Query, query.Parameters);
					m_quadeLinFolderEntryID = GetGlobalByteEntryID(array[0]);
				}
			}
		}

		// Close does nothing but close off the mapi session
		public void Close()
		{
			// Close the OpenDefaultMsgStore and the MapiLogonEx
			m_messageStore.Dispose();
			// The store is disposed before the session it was opened from; after Close, the Add
			// methods that use m_messageStore can no longer be called.
			m_mapiSession.Dispose();
		}

		/// <summary>
		/// Creates one message in the Mission child of the QuadeLin folder; order is stored as a
		/// double in Field_QuadeLin_Order.
		/// </summary>
		public void AddMission(string subject, string body, int order)
		{
			// A null, empty or whitespace-only subject creates nothing and returns silently.
			if (subject == null || subject.Trim().Length == 0)
			{
				return;
			}

			using (MapiFolder parentFolder = (MapiFolder)m_messageStore.OpenEntry(m_quadeLinFolderEntryID, AccessFlags.BestAccess))
			{
				using (MapiTable folderTable = parentFolder.GetHierarchyTable(false))
				{
					// The Mission folder ID is looked up by display name on every call; only the
					// QuadeLin parent ID is cached.
					SqlQueryWithParameters query = new SqlQueryWithParameters(
						new SqlQuery(new SqlSelect(MapiFields.Field_PR_ENTRYID),
						SqlWhere.Parse(string.Format("{0}='Mission'", MapiFields.Field_PR_DISPLAY_NAME)), null));

					RowCollection array = folderTable.Query(query.Query, query.Parameters);
					byte[] missionFolderEntryID = GetGlobalByteEntryID(array[0]);

					using (MapiFolder missionFolder = (MapiFolder)m_messageStore.OpenEntry(missionFolderEntryID, AccessFlags.BestAccess))
					{
						using (Message message = missionFolder.CreateMessage())
						{
							// The ColumnMap lists exactly the properties set below, and
							// UpdateProps writes them with ForceSave before the message is
							// disposed.
							Row row = new Row(new ColumnMap(true, MapiFields.Field_PR_SUBJECT,
								MapiFields.Field_PR_BODY,
								MapiFields.Field_QuadeLin_Order,
								MapiFields.Field_PR_MESSAGE_CLASS));
							row[MapiFields.Field_PR_SUBJECT] = subject;
							row[MapiFields.Field_PR_BODY] = body;
							row[MapiFields.Field_QuadeLin_Order] = (double)order;
							row[MapiFields.Field_PR_MESSAGE_CLASS] = MISSIONVALUES_CLASS;

							message.UpdateProps(row,
								SaveChangesFlags.ForceSave);
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates one Outlook appointment through the Outlook object model rather than through the
		/// MAPI session held by this object.
		/// </summary>
		public void AddAppointment(string title, string body, System.DateTime utcStartTime, System.DateTime utcEndTime,
			int duration, bool hasReminder, int reminderMinutes, string creator, string members)
		{

			// A blank title returns before Outlook is started.
			if (title == null || title.Trim().Length == 0)
			{
				return;
			}

			// Inputs are treated as UTC whatever their Kind and converted to the machine's local
			// time; for example 14:00 UTC becomes 16:00 on a machine two hours ahead of UTC.
			DateTime startTime = DateTime.SpecifyKind(utcStartTime, DateTimeKind.Utc).ToLocalTime();
			DateTime endTime = DateTime.SpecifyKind(utcEndTime, DateTimeKind.Utc).ToLocalTime();
			// Declared null outside the try so the finally block can release whichever objects
			// were created before a failure.
			Application outlookApplication = null;
			NameSpace outlookNameSpace = null;
			AppointmentItem eventCalendar = null;

			try
			{
				outlookApplication = new Microsoft.Office.Interop.Outlook.ApplicationClass();
				outlookNameSpace = outlookApplication.GetNamespace("MAPI");
				try
				{
					// First logs on without a dialog and without forcing a new session; any
					// exception leads to a second attempt that lets Outlook show its profile
					// dialog.
					outlookNameSpace.Logon(System.Reflection.Missing.Value, System.Reflection.Missing.Value, false, false);
				}
				catch
				{
					outlookNameSpace.Logon(System.Reflection.Missing.Value, System.Reflection.Missing.Value, true, false);
				}

				eventCalendar = (AppointmentItem)outlookApplication.CreateItem(OlItemType.olAppointmentItem);
				eventCalendar.Subject = title;
				eventCalendar.Body = body;
				eventCalendar.Start = startTime;
				// End is assigned only when strictly later than Start; an equal or earlier end
				// leaves End unassigned here.
				if (endTime.CompareTo(startTime) > 0)
				{
					eventCalendar.End = endTime;
				}
				eventCalendar.Duration = duration;
				eventCalendar.ReminderSet = hasReminder;
				eventCalendar.ReminderMinutesBeforeStart = reminderMinutes;
				// members is stored as the RequiredAttendees string as given, and Save stores the
				// item without sending it.
				eventCalendar.RequiredAttendees = members;
				eventCalendar.Save();
			}
			finally
			{
				// Released in reverse order of creation; CleanlyReleaseComObject skips nulls, so
				// objects not yet created when a failure occurred are ignored.
				CleanlyReleaseComObject(eventCalendar);
				CleanlyReleaseComObject(outlookNameSpace);
				CleanlyReleaseComObject(outlookApplication);
			}
		}

		/// <summary>
		/// Same steps as AddAppointment plus a recurrence built from the last six arguments; if
		/// TranslateRecurrencePattern returns false the item is saved as a single appointment.
		/// </summary>
		public void AddRecurringAppointment(string title, string body, System.DateTime utcStartTime, System.DateTime utcEndTime,
			int duration, bool hasReminder, int reminderMinutes, string creator, string members,
			int rate, int rateCode, int weekMask, int weekdayMask, int dayOfMonth, int monthOfYear)
		{
			if (title == null || title.Trim().Length == 0)
			{
				return;
			}

			DateTime startTime = DateTime.SpecifyKind(utcStartTime, DateTimeKind.Utc).ToLocalTime();
			DateTime endTime = DateTime.SpecifyKind(utcEndTime, DateTimeKind.Utc).ToLocalTime();
			Application outlookApplication = null;
			NameSpace outlookNameSpace = null;
			AppointmentItem eventCalendar = null;
			RecurrencePattern recurrencePattern = null;

			try
			{
				outlookApplication = new Microsoft.Office.Interop.Outlook.ApplicationClass();
				outlookNameSpace = outlookApplication.GetNamespace("MAPI");
				try
				{
					outlookNameSpace.Logon(System.Reflection.Missing.Value, System.Reflection.Missing.Value, false, false);
				}
				catch
				{
					outlookNameSpace.Logon(System.Reflection.Missing.Value, System.Reflection.Missing.Value, true, false);
				}

				eventCalendar = (AppointmentItem)outlookApplication.CreateItem(OlItemType.olAppointmentItem);
				eventCalendar.Subject = title;
				eventCalendar.Body = body;
				eventCalendar.Start = startTime;
				if (endTime.CompareTo(startTime) > 0)
				{
					eventCalendar.End = endTime;
				}
				eventCalendar.Duration = duration;
				eventCalendar.ReminderSet = hasReminder;
				eventCalendar.ReminderMinutesBeforeStart = reminderMinutes;
				eventCalendar.RequiredAttendees = members;

				// GetRecurrencePattern makes the item recurring, and the pattern object is filled
				// in place by TranslateRecurrencePattern.
				recurrencePattern = eventCalendar.GetRecurrencePattern();

				bool recurring = this.TranslateRecurrencePattern(startTime,
					endTime, dayOfMonth, monthOfYear, rate, rateCode,
					weekdayMask, weekMask, ref recurrencePattern);

				if (!recurring)
				{
					// Undoes the recurrence that GetRecurrencePattern introduced, leaving a
					// one-off appointment.
					eventCalendar.ClearRecurrencePattern();
				}
				eventCalendar.Save();
			}
			finally
			{
				// The pattern is released first because it was obtained from eventCalendar.
				CleanlyReleaseComObject(recurrencePattern);
				CleanlyReleaseComObject(eventCalendar);
				CleanlyReleaseComObject(outlookNameSpace);
				CleanlyReleaseComObject(outlookApplication);
			}
		}

		// TranslateRecurrencePattern maps the recurrence definition onto the Outlook recurrence pattern.
		// Returns false if no pattern could be applied
		private bool TranslateRecurrencePattern(System.DateTime startTime, System.DateTime endTime,
			int dayOfMonth, int monthOfYear, int rate, int rateCode, int weekdayMask, int weekMask,
			ref RecurrencePattern recurrencePattern)
		{
			// Defaults that the branches below overwrite; nWeekInstance and nWeekdayOfWeek only
			// matter for the Nth-weekday types.
			OlRecurrenceType rappRecurType = Microsoft.Office.Interop.Outlook.OlRecurrenceType.olRecursWeekly;
			int nWeekInstance = 0;
			OlDaysOfWeek nWeekdayOfWeek = OlDaysOfWeek.olSunday;

			// Takes the lowest set week bit as the instance: weekMask 0x0006 gives 2, and a mask
			// with none of the first four bits, including 0 or NLASTWEEK alone, gives 5.
			if ((weekMask & N1STWEEK) != 0)
			{
				nWeekInstance = 1;
			}
			else if ((weekMask & N2NDWEEK) != 0)
			{
				nWeekInstance = 2;
			}
			else if ((weekMask & N3RDWEEK) != 0)
			{
				nWeekInstance = 3;
			}
			else if ((weekMask & N4THWEEK) != 0)
			{
				nWeekInstance = 4;
			}
			else
			{
				nWeekInstance = 5;
			}

			// Takes the lowest set weekday bit; the input bits follow the OlDaysOfWeek layout,
			// Sunday 0x01 through Saturday 0x40, so 0x0028 gives Wednesday and 0 falls through to
			// Saturday.
			if ((weekdayMask & 0x0001) != 0)
			{
				nWeekdayOfWeek = OlDaysOfWeek.olSunday;
			}
			else if ((weekdayMask & 0x0002) != 0)
			{
				nWeekdayOfWeek = OlDaysOfWeek.olMonday;
			}
			else if ((weekdayMask & 0x0004) != 0)
			{
				nWeekdayOfWeek = OlDaysOfWeek.olTuesday;
			}
			else if ((weekdayMask & 0x0008) != 0)
			{
				nWeekdayOfWeek = OlDaysOfWeek.olWednesday;
			}
			else if ((weekdayMask & 0x0010) != 0)
			{
				nWeekdayOfWeek = OlDaysOfWeek.olThursday;
			}
			else if ((weekdayMask & 0x0020) != 0)
			{
				nWeekdayOfWeek = OlDaysOfWeek.olFriday;
			}
			else
			{
				nWeekdayOfWeek = OlDaysOfWeek.olSaturday;
			}


			//
			// if a rate and a rate code are given, they define the pattern
			//
			if (rate > 0 && rateCode > 0)
			{
				// A rate overrides the masks and the weekday becomes the start date's own day as
				// one OlDaysOfWeek bit, since DayOfWeek runs Sunday 0 to Saturday 6; a Tuesday
				// start gives 1 << 2 = 4, olTuesday. A rateCode other than 1 to 3 keeps the weekly
				// default.
				weekdayMask = 1 << (int)startTime.DayOfWeek;
				if (rateCode == 1)/* days */
				{
					rappRecurType = Microsoft.Office.Interop.Outlook.OlRecurrenceType.olRecursDaily;
				}
				else if (rateCode == 2)/* weeks */
				{
					rappRecurType = Microsoft.Office.Interop.Outlook.OlRecurrenceType.olRecursWeekly;
				}
				else if (rateCode == 3)/* months */
				{
					rappRecurType = Microsoft.Office.Interop.Outlook.OlRecurrenceType.olRecursMonthly;
				}
			}
			else if (monthOfYear > 0)
			{
				// A month without a day means the Nth weekday of that month every year, using the
				// instance and weekday picked above; with a day it is a fixed yearly date.
				rappRecurType = Microsoft.Office.Interop.Outlook.OlRecurrenceType.olRecursYearly;
				if (dayOfMonth <= 0)
				{
					rappRecurType = Microsoft.Office.Interop.Outlook.OlRecurrenceType.olRecursYearNth;
					weekdayMask = (int)nWeekdayOfWeek;
				}
			}
			else if (dayOfMonth > 0)
			{
				// A day without a month repeats on that day every month.
				rappRecurType = Microsoft.Office.Interop.Outlook.OlRecurrenceType.olRecursMonthly;
			}
			// if it occurs in every week of the month, weekly
			else if ((weekMask & N1STWEEK) != 0 &&
				(weekMask & N2NDWEEK) != 0 &&
				(weekMask & N3RDWEEK) != 0 &&
				(weekMask & N4THWEEK) != 0 &&
				(weekMask & N5THWEEK) != 0)
			{
				// weekdayMask is kept as passed here, so several days can be set, for example
				// 0x0022 for Monday and Friday.
				rappRecurType = Microsoft.Office.Interop.Outlook.OlRecurrenceType.olRecursWeekly;
			}
			else // otherwise, the nth weekday of the month
			{
				// The remaining cases, such as weekMask 0x0004 with weekdayMask 0x0002, become the
				// third Monday of every month; rate is forced to 1 and only the single picked
				// weekday is kept.
				rappRecurType = Microsoft.Office.Interop.Outlook.OlRecurrenceType.olRecursMonthNth;
				rate = 1;
				weekdayMask = (int)nWeekdayOfWeek;
			}

			// Only zero is replaced, meaning every period.
			rate = rate == 0 ? 1 : rate;

			//
			// determine those cases where the recur object has not been "fully" specified
			//
			if (weekdayMask == 0 || dayOfMonth == 0 || monthOfYear == 0)
			{
				// Missing parts are filled from the start date so each case below has a value; for
				// example dayOfMonth 0 with a start on the 15th gives 15.
				if (weekdayMask == 0)
				{
					weekdayMask = 1 << (int)startTime.DayOfWeek;
				}
				if (dayOfMonth == 0)
				{
					dayOfMonth = startTime.Day;
				}
				if (monthOfYear == 0)
				{
					monthOfYear = startTime.Month;
				}
			}

			recurrencePattern.RecurrenceType = rappRecurType;
			recurrencePattern.PatternStartDate = startTime;

			// Each type sets only the properties it uses; the yearly types do not assign Interval.
			switch (rappRecurType)
			{
				case Microsoft.Office.Interop.Outlook.OlRecurrenceType.olRecursDaily:
					recurrencePattern.Interval = rate;
					break;
				case Microsoft.Office.Interop.Outlook.OlRecurrenceType.olRecursWeekly:
					recurrencePattern.Interval = rate;
					recurrencePattern.DayOfWeekMask = (OlDaysOfWeek)weekdayMask;
					break;
				case Microsoft.Office.Interop.Outlook.OlRecurrenceType.olRecursMonthly:
					recurrencePattern.Interval = rate;
					recurrencePattern.DayOfMonth = dayOfMonth;
					break;
				case Microsoft.Office.Interop.Outlook.OlRecurrenceType.olRecursMonthNth:
					recurrencePattern.Interval = rate;
					recurrencePattern.Instance = nWeekInstance;
					recurrencePattern.DayOfWeekMask = (OlDaysOfWeek)weekdayMask;
					break;

				case Microsoft.Office.Interop.Outlook.OlRecurrenceType.olRecursYearly:
					recurrencePattern.DayOfMonth = dayOfMonth;
					recurrencePattern.MonthOfYear = monthOfYear;
					break;
				case Microsoft.Office.Interop.Outlook.OlRecurrenceType.olRecursYearNth:
					recurrencePattern.Instance = nWeekInstance;
					recurrencePattern.DayOfWeekMask = (OlDaysOfWeek)weekdayMask;
					recurrencePattern.MonthOfYear = monthOfYear;
					break;
				default:
					// Returning false makes AddRecurringAppointment clear the recurrence instead
					// of saving a partly set pattern.
					return false;
			}

			// Without a later end date the pattern end is left unset, matching how End is handled
			// on the appointment.
			if (endTime.CompareTo(startTime) > 0)
			{
				recurrencePattern.PatternEndDate = endTime;
			}
			return true;
		}

		/// <summary>
		/// Creates a task message in the Compass child of QuadeLin and returns its entry ID as a
		/// hex string, or an empty string for a blank title.
		/// </summary>
		public string AddCompass(string title, bool complete, bool isRole, bool isSaw, System.DateTime weekDateTime,
			int order, string body, string saw, string parentID, string LinkType)
		{

			if (title == null || title.Trim().Length == 0)
			{
				return "";
			}

			// Only the calendar date of weekDateTime is kept; the time of day is dropped and the
			// value is labelled Local without any conversion.
			DateTime weekDate = DateTime.SpecifyKind(weekDateTime, DateTimeKind.Local).Date;
			String compassID = "";

			//open the QuadeLin subfolder under the root entry ID
			using (MapiFolder quadeLinFolder = (MapiFolder)m_messageStore.OpenEntry(m_quadeLinFolderEntryID, AccessFlags.BestAccess))
			{
				using (MapiTable compassFolderTable = quadeLinFolder.GetHierarchyTable(false))
				{
					SqlQueryWithParameters query = new SqlQueryWithParameters(
						new SqlQuery(new SqlSelect(MapiFields.Field_PR_ENTRYID),
						SqlWhere.Parse(string.Format("{0}='Compass'", MapiFields.Field_PR_DISPLAY_NAME)), null));

					RowCollection array = compassFolderTable.Query(query.Query, query.Parameters);

					byte[] compassFolderEntryID = GetGlobalByteEntryID(array[0]);

					using (MapiFolder compassFolder = (MapiFolder)m_messageStore.OpenEntry(compassFolderEntryID, AccessFlags.BestAccess))
					{
						using (Message message = compassFolder.CreateMessage())
						{
							Row row = new Row(new ColumnMap(true,
								MapiFields.Field_QuadeLin_IsRole,
								MapiFields.Field_QuadeLin_IsSaw,
								MapiFields.Field_QuadeLin_SortOrder,
								MapiFields.Field_QuadeLin_WeekOf,
								MapiFields.Field_QuadeLin_WeekOfRestriction,
								MapiFields.Field_QuadeLin_SawItem,
								MapiFields.Field_QuadeLin_LinkType,
								MapiFields.Field_QuadeLin_ParentID,
								MapiFields.Field_PR_SUBJECT,
								MapiFields.Field_Task_Completed,
								MapiFields.Field_PR_BODY,
								MapiFields.Field_PR_MESSAGE_CLASS));

							row[MapiFields.Field_QuadeLin_IsRole] = isRole;
							row[MapiFields.Field_QuadeLin_IsSaw] = isSaw;
							row[MapiFields.Field_QuadeLin_SortOrder] = (double)order;
							row[MapiFields.Field_QuadeLin_WeekOf] = weekDate;
							row[MapiFields.Field_Task_Completed] = complete;
							// Completion sets fraction 1, status 2 and today's date as completion
							// date; otherwise fraction 0, status 0 and no completion date.
							if (complete)
							{
								row[MapiFields.Field_Task_FractionComplete] = 1d;
								this.SetTaskDateCompleted(ref row, DateTime.Today);
								row[MapiFields.Field_Task_Status] = 2;
							}
							else
							{
								row[MapiFields.Field_Task_FractionComplete] = 0d;
								this.SetTaskDateCompleted(ref row, NULL_DATE);
								row[MapiFields.Field_Task_Status] = 0;
							}
							// The week date is also stored as an eight-digit MMddyyyy string:
							// two-digit month, two-digit day, four-digit year.
							row[MapiFields.Field_QuadeLin_WeekOfRestriction] = weekDate.ToString("MMddyyyy");
							if (isSaw)
							{
								row[MapiFields.Field_QuadeLin_LinkType] = saw;
								row[MapiFields.Field_QuadeLin_SawItem] = LinkType;
							}
							else
							{
								row[MapiFields.Field_QuadeLin_SawItem] = saw;
								row[MapiFields.Field_QuadeLin_LinkType] = LinkType;
							}
							row[MapiFields.Field_QuadeLin_ParentID] = parentID;
							row[MapiFields.Field_PR_SUBJECT] = title;
							row[MapiFields.Field_PR_BODY] = body;
							row[MapiFields.Field_PR_MESSAGE_CLASS] = COMPASS_CLASS;

							message.UpdateProps(row,
								SaveChangesFlags.ForceSave);

							// The entry ID is read back only after UpdateProps has saved the
							// message; a missing value yields an empty array and so an empty
							// string.
							Row read = message.GetProps(new ColumnMap(true, MapiFields.Field_PR_ENTRYID));
							compassID = this.GetStringEntryID((byte[])read.GetField(MapiFields.Field_PR_ENTRYID, new byte[0]));
						}
					}
				}
			}
			return compassID;
		}

		/// <summary>
		/// Same flow as AddCompass for the Goals folder: the deadline's date becomes
		/// Field_Task_DateDue and the new entry ID is returned as hex.
		/// </summary>
		public string AddGoal(string title, string body, System.DateTime deadlineDateTime,
			bool complete, string parentID)
		{
			if (title == null || title.Trim().Length == 0)
			{
				return "";
			}

			// The time of day is dropped here as well, without any time zone conversion.
			DateTime deadlineDate = DateTime.SpecifyKind(deadlineDateTime, DateTimeKind.Local).Date;
			String goalID = "";

			//open the QuadeLin subfolder under the root entry ID
			using (MapiFolder quadeLinFolder = (MapiFolder)m_messageStore.OpenEntry(m_quadeLinFolderEntryID, AccessFlags.BestAccess))
			{
				using (MapiTable goalFolderTable = quadeLinFolder.GetHierarchyTable(false))
				{
					SqlQueryWithParameters query = new SqlQueryWithParameters(
						new SqlQuery(new SqlSelect(MapiFields.Field_PR_ENTRYID),
						SqlWhere.Parse(string.Format("{0}='Goals'", MapiFields.Field_PR_DISPLAY_NAME)), null));

					RowCollection array = goalFolderTable.Query(query.Query, query.Parameters);

					byte[] goalFolderEntryID = GetGlobalByteEntryID(array[0]);
					using (MapiFolder goalFolder = (MapiFolder)m_messageStore.OpenEntry(goalFolderEntryID, AccessFlags.BestAccess))
					{
						using (Message message = goalFolder.CreateMessage())
						{
							Row row = new Row(new ColumnMap(true, MapiFields.Field_QuadeLin_ParentID,
								MapiFields.Field_PR_SUBJECT,
								MapiFields.Field_Task_Completed,
								MapiFields.Field_PR_BODY,
								MapiFields.Field_PR_MESSAGE_CLASS,
								MapiFields.Field_Task_DateDue));
							row[MapiFields.Field_Task_Completed] = complete;
							if (complete)
							{
								row[MapiFields.Field_Task_FractionComplete] = 1d;
								this.SetTaskDateCompleted(ref row, DateTime.Today);
								row[MapiFields.Field_Task_Status] = 2;
							}
							else
							{
								row[MapiFields.Field_Task_FractionComplete] = 0d;
								this.SetTaskDateCompleted(ref row, NULL_DATE);
								row[MapiFields.Field_Task_Status] = 0;
							}
							row[MapiFields.Field_Task_DateDue] = deadlineDate;
							row[MapiFields.Field_QuadeLin_ParentID] = parentID;
							row[MapiFields.Field_PR_SUBJECT] = title;
							row[MapiFields.Field_PR_BODY] = body;
							row[MapiFields.Field_PR_MESSAGE_CLASS] = GOALS_CLASS;
							message.UpdateProps(row,
								SaveChangesFlags.ForceSave);
							Row read = message.GetProps(new ColumnMap(true, MapiFields.Field_PR_ENTRYID));
							goalID = this.GetStringEntryID((byte[])read.GetField(MapiFields.Field_PR_ENTRYID, new byte[0]));
						}
					}
				}
			}
			return goalID;
		}

		/// <summary>
		/// Returns the entry ID from a hierarchy row in the form kept in m_quadeLinFolderEntryID
		/// and used to reopen folders.
		/// </summary>
		private byte[] GetGlobalByteEntryID(Row row)
		{
			// A row without PR_ENTRYID yields an empty array, and reading entryID[0] then throws
			// IndexOutOfRangeException.
			byte[] entryID = (byte[])row.GetField(MapiFields.Field_PR_ENTRYID, new byte[0]);

			// If this is a global entryID, don't bother converting it
			if (entryID[0].Equals(Convert.ToByte(0)))
			{
				return entryID;
			}

			// This is a local entryID, we should convert it to global for persistent storage
			Row entryProps;
			byte[] globalEntryID;
			// Otherwise the object is opened and its PR_ENTRYID is read from the object itself
			// rather than from the table row.
			using (MapiProp entry = (MapiProp)m_messageStore.OpenEntry(entryID, AccessFlags.BestAccess))
			{
				entryProps = entry.GetProps(new ColumnMap(true, MapiFields.Field_PR_ENTRYID));
				globalEntryID = (byte[])entryProps[MapiFields.Field_PR_ENTRYID];
			}

			return globalEntryID;
		}

		/// <summary>
		/// Turns each byte into two uppercase hex digits in order, so {0x00, 0xAB, 0x1F} becomes
		/// "00AB1F" and an empty array becomes an empty string.
		/// </summary>
		private string GetStringEntryID(byte[] entryID)
		{
			StringBuilder entryIDString = new StringBuilder();
			foreach (byte entryIDByte in entryID)
			{
				entryIDString.Append(entryIDByte.ToString("X2"));
			}
			return entryIDString.ToString();
	}

		// Releases a COM object; null and objects that are not COM objects are left alone
		private static void CleanlyReleaseComObject(object obj)
		{
			// Only runtime-callable wrappers are released; ReleaseComObject lowers the wrapper's
			// reference count by one.
			if (obj != null && System.Runtime.InteropServices.Marshal.IsComObject(obj))
			{
				System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
			}
		}

		private void SetTaskDateCompleted(ref Row row, DateTime date)
		{
			object dateObject;
			// The date is compared exactly with NULL_DATE, so only that marker value stores
			// DBNull.
			if (date.Equals(NULL_DATE))
			{
				dateObject = System.DBNull.Value;
			}
			else
			{
				// Completed dates are treated as local times and stored in UTC
				date = DateTime.SpecifyKind(date, DateTimeKind.Local);
				// For example, local midnight on a machine two hours ahead of UTC is stored as
				// 22:00 UTC on the previous day.
				dateObject = date.ToUniversalTime();
			}
			row[MapiFields.Field_Task_DateTimeCompleted] = dateObject;
		}

		/// <summary>
		/// Runs during COM registration of the assembly; the class ID in the key path must match
		/// the GuidAttribute on this class.
		/// </summary>
		[ComRegisterFunction]
		public static void AddMakeSafeKeys(Type t)
		{
			// Any failure, such as lacking write access to HKEY_CLASSES_ROOT, is discarded so
			// registration still completes.
			try
			{
				RegistryKey keyRoot = Registry.ClassesRoot.OpenSubKey("CLSID", true);
				RegistryKey keyClassID = keyRoot.CreateSubKey("{B74E9E91-BE99-401c-B499-8E88AB9EA02C}");
				RegistryKey keyCategories = keyClassID.CreateSubKey("Implemented Categories");
				// Two category subkeys are added under Implemented Categories of the class key.
				keyCategories.CreateSubKey("{7DD95801-9882-11CF-9FA9-00AA006C42C4}");
				keyCategories.CreateSubKey("{7DD95802-9882-11CF-9FA9-00AA006C42C4}");
			}
			catch {}
		}

		/// <summary>
		/// Runs during unregistration and deletes the same two subkeys; the class key and the
		/// Implemented Categories key remain.
		/// </summary>
		[ComUnregisterFunction]
		public static void RemoveMakeSafeKeys(Type t)
		{
			try
			{
				RegistryKey keyRoot = Registry.ClassesRoot.OpenSubKey("CLSID", true);
				RegistryKey keyClassID = keyRoot.OpenSubKey("{B74E9E91-BE99-401c-B499-8E88AB9EA02C}", true);
				RegistryKey keyCategories = keyClassID.OpenSubKey("Implemented Categories", true);
				// DeleteSubKey throws if a key is missing; the empty catch swallows that, and the
				// second delete is then skipped.
				keyCategories.DeleteSubKey("{7DD95801-9882-11CF-9FA9-00AA006C42C4}");
				keyCategories.DeleteSubKey("{7DD95802-9882-11CF-9FA9-00AA006C42C4}");
			}
			catch {}
		}
	}
}
