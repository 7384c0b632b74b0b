/*
 * Shows a C1Scheduler filled from an AppointmentList and keeps its dates, view style and work week
 * in step with the Outlook calendar settings and with the SelectedDateTime and Mode properties.
 * Building the control or changing either property runs SetDateAndMode, which moves the visible
 * range. That range change then reaches the list through VisibleDates_CollectionChanged. Loaded
 * binds a fresh list and subscribes to static HomePageHelper events, and Unloaded undoes both, so
 * the two must stay paired. Edits, deletes and context-menu actions reach the list through the
 * Guid held in each appointment key, and drops create or reschedule Outlook items at the slot
 * under the pointer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Microsoft.Office.Interop.Outlook;
using C1.C1Schedule;
using C1.WPF.Schedule;
using C1.WPF.Navigator;
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteWPF.HelperClasses;
using C1.WPF;
using Exception = System.Exception;

namespace NordeRixSuiteWPF.Appointments {
	public partial class Scheduler : UserControl
	{
		#region --- Dependency Property and CLR Wrapper ---

		/// <summary>
		/// View choices that SetDateAndMode turns into a C1Scheduler style and a visible date
		/// range.
		/// </summary>
		public enum ScheduleMode
		{
			Day,
			WorkWeek,
			Week,
			Month
		}

		/// <summary>
		/// Date the view is built around; defaults to today, and every change reruns SetDateAndMode
		/// through OnSelectedDateTimeChange.
		/// </summary>
		public static readonly DependencyProperty SelectedDateTimeProperty =
			DependencyProperty.Register("SelectedDateTime", typeof(DateTime), typeof(Scheduler), new PropertyMetadata(DateTime.Today, new PropertyChangedCallback(OnSelectedDateTimeChange)));

		public DateTime SelectedDateTime
		{
			get
			{
				return (DateTime)GetValue(SelectedDateTimeProperty);
			}
			set
			{
				SetValue(SelectedDateTimeProperty, value);
			}
		}

		/// <summary>
		/// Current view; defaults to Day, and every change reruns SetDateAndMode through
		/// OnModeChange.
		/// </summary>
		public static readonly DependencyProperty ModeProperty =
			DependencyProperty.Register("Mode", typeof(ScheduleMode), typeof(Scheduler), new PropertyMetadata(ScheduleMode.Day, new PropertyChangedCallback(OnModeChange)));

		public ScheduleMode Mode
		{
			get
			{
				return (ScheduleMode)GetValue(ModeProperty);
			}
			set
			{
				SetValue(ModeProperty, value);
			}
		}

		#endregion --- Dependency Property and CLR Wrapper ---

		#region --- Member Variables ---

		/// <summary>
		/// Bound in Scheduler_Loaded and disposed in Scheduler_Unloaded; null while unloaded, which
		/// the home page and VisibleDates handlers check before using it.
		/// </summary>
		private AppointmentList m_appointmentList;
		private Guid m_homePageId = Guid.Empty;
		/// <summary>
		/// Window brought to the front by the timer ticks; while null,
		/// ActivateInspectorForAddedAppointment does nothing.
		/// </summary>
		private Microsoft.Office.Interop.Outlook.InspectorClass m_inspector;
		/// <summary>
		/// Interval of one tick (100 ns), so it fires almost at once for a first activation and
		/// then hands over to timerOneSecond.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer timerInstantaneous = new System.Windows.Threading.DispatcherTimer();
		private System.Windows.Threading.DispatcherTimer timerOneSecond = new System.Windows.Threading.DispatcherTimer();
		/// <summary>
		/// Counts one-second ticks; timerOneSecond stops on the tick that sees it above 2.
		/// </summary>
		private int timerOneSecondCount;
		/// <summary>
		/// Appointment under the pointer when the context menu last opened; the Open, Delete and
		/// Forward click handlers read it later.
		/// </summary>
		private C1.WPF.Schedule.IntervalAppointment m_contextMenuIntervalAppointment;

		#endregion --- Member Variables ---

		public Scheduler()
		{
			InitializeComponent();
			// The theme is set first because the status brushes below are looked up from it by
			// key.
			m_scheduler.Theme = UIHelper.GetCurrentTheme();
			// Gives the four built-in status types the theme's brushes; any other status keeps its
			// own brush.
			foreach (C1.C1Schedule.Status status in m_scheduler.DataStorage.StatusStorage.Statuses)
			{
				switch (status.StatusType)
				{
					case C1.C1Schedule.StatusTypeEnum.Free:
						status.Brush = (C1.C1Schedule.C1Brush)m_scheduler.Theme["C1Scheduler_FreeStatus_C1Brush"];
						break;
					case C1.C1Schedule.StatusTypeEnum.Busy:
						status.Brush = (C1.C1Schedule.C1Brush)m_scheduler.Theme["C1Scheduler_BusyStatus_C1Brush"];
						break;
					case C1.C1Schedule.StatusTypeEnum.Tentative:
						status.Brush = (C1.C1Schedule.C1Brush)m_scheduler.Theme["C1Scheduler_TentativeStatus_C1Brush"];
						break;
					case C1.C1Schedule.StatusTypeEnum.OutOfOffice:
						status.Brush = (C1.C1Schedule.C1Brush)m_scheduler.Theme["C1Scheduler_OutOfOfficeStatus_C1Brush"];
						break;
				}

			}

			// Set the appropriate mappings
			m_scheduler.DataStorage.AppointmentStorage.Mappings.IdMapping.MappingName = "Id";
			// These names must match property names on the items that AppointmentList supplies.
			m_scheduler.DataStorage.AppointmentStorage.Mappings.Subject.MappingName = "Subject";
			m_scheduler.DataStorage.AppointmentStorage.Mappings.Start.MappingName = "Start";
			m_scheduler.DataStorage.AppointmentStorage.Mappings.End.MappingName = "End";
			m_scheduler.DataStorage.AppointmentStorage.Mappings.Body.MappingName = "BodyPropertyForC1SchedulerBinding";
			m_scheduler.DataStorage.AppointmentStorage.Mappings.Location.MappingName = "Location";
			m_scheduler.DataStorage.AppointmentStorage.Mappings.AppointmentProperties.MappingName = "AppointmentProperties";

			// Any change of the visible dates, including those made by SetDateAndMode, reloads the
			// list for the new range.
			m_scheduler.VisibleDates.CollectionChanged +=new System.Collections.Specialized.NotifyCollectionChangedEventHandler(VisibleDates_CollectionChanged);
			this.Loaded += new RoutedEventHandler(Scheduler_Loaded);
			this.Unloaded += new RoutedEventHandler(Scheduler_Unloaded);
			// Called directly because the property callbacks fire only on a change, and the
			// defaults (today, Day) never trigger them.
			SetDateAndMode();

			// Setup timers
			timerInstantaneous.Interval = new TimeSpan(1);
			timerInstantaneous.Tick += new EventHandler(timerInstantaneous_Tick);
			// Drives the repeated activations started by timerInstantaneous_Tick.
			timerOneSecond.Interval = new TimeSpan(0, 0 ,1);
			timerOneSecond.Tick += new EventHandler(timerOneSecond_Tick);
		}

		/// <summary>
		/// Id used to filter HomePageHelper date events and to read the home page's date on load;
		/// while it is Guid.Empty, the load skips that read.
		/// </summary>
		public void SetHomePageId(Guid homePageId)
		{
			m_homePageId = homePageId;
		}

		public void SetDateAndMode()
		{
			try
			{
				// Setup work days to mirror those in the Outlook settings
				List<DayOfWeek> workDays = OutlookHelper.GetWorkWeek();
				// Syncs both ways: days in Outlook's work week are added and all others removed,
				// so WorkDays ends up equal to that set whatever it held before.
				foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
				{
					if (workDays.Contains(day))
					{
						if (!m_scheduler.CalendarHelper.WorkDays.Contains(day))
						{
							m_scheduler.CalendarHelper.WorkDays.Add(day);
						}
					}
					else
					{
						if (m_scheduler.CalendarHelper.WorkDays.Contains(day))
						{
							m_scheduler.CalendarHelper.WorkDays.Remove(day);
						}
					}
				}

				m_scheduler.CalendarHelper.WeekStart = OutlookHelper.GetFirstDayOfWeek();

				// Setup starting time to mirror the time specified for the day in the Outlook settings
				m_scheduler.Settings.FirstVisibleTime = OutlookHelper.GetCalendarStartTime();

				// Every branch sets Start and End before changing the style, and the style changes
				// only when it differs from the current one.
				switch (Mode)
				{
					case ScheduleMode.Day:
						// Start and End on the same date give a single day.
						m_scheduler.Start = SelectedDateTime;
						m_scheduler.End = SelectedDateTime;
						// Only change the style if this would change the newly selected mode
						if (m_scheduler.Style != m_scheduler.OneDayStyle)
						{
							m_scheduler.ChangeStyle(m_scheduler.OneDayStyle);
							// The interval scale is reset only together with a style change, so a
							// plain date change leaves the scale alone.
							m_scheduler.VisualIntervalScale = new TimeSpan(0, 30, 0);
						}
						break;
					case ScheduleMode.WorkWeek:
						// Work week and week both run Sunday to Saturday because DayOfWeek.Sunday
						// is 0: for a Wednesday the 10th (value 3), Start is Sunday the 7th and
						// End is Saturday the 13th.
						m_scheduler.Start = SelectedDateTime.AddDays(-(int)(SelectedDateTime.DayOfWeek));
						m_scheduler.End = SelectedDateTime.AddDays(6 - (int)(SelectedDateTime.DayOfWeek));
						// Only change the style if this would change the newly selected mode
						if (m_scheduler.Style != m_scheduler.WorkingWeekStyle)
						{
							m_scheduler.ChangeStyle(m_scheduler.WorkingWeekStyle);
							m_scheduler.VisualIntervalScale = new TimeSpan(0, 30, 0);
						}
						break;
					case ScheduleMode.Week:
						m_scheduler.Start = SelectedDateTime.AddDays(-(int)(SelectedDateTime.DayOfWeek));
						m_scheduler.End = SelectedDateTime.AddDays(6 - (int)(SelectedDateTime.DayOfWeek));
						// Only change the style if this would change the newly selected mode
						if (m_scheduler.Style != m_scheduler.WeekStyle)
						{
							m_scheduler.ChangeStyle(m_scheduler.WeekStyle);
							m_scheduler.VisualIntervalScale = new TimeSpan(0, 30, 0);
						}
						break;
					case ScheduleMode.Month:
						// For a month whose 1st is a Friday (5), dt first steps back to the 1st,
						// then five more days to the Sunday before; End is dt plus 41 days, 42
						// days in all, six full weeks.
						DateTime dt = SelectedDateTime.AddDays(-(SelectedDateTime.Day - 1)); // Sets to the first day of the month
						dt = dt.AddDays(-(int)dt.DayOfWeek); // Sets to the start of the week that the first day of the month is in
						m_scheduler.Start = dt;
						m_scheduler.End = dt.AddDays(6 * 6 + 5); // Show 6 weeks - a month will always fit in 6 weeks
						// Only change the style if this would change the newly selected mode
						if (m_scheduler.Style != m_scheduler.MonthStyle)
						{
							// The month style keeps its own interval scale; only the day-based
							// styles set 30 minutes.
							m_scheduler.ChangeStyle(m_scheduler.MonthStyle);
						}
						break;
				}
				// Passes the selected date on to the control once its range and style are in
				// place.
				m_scheduler.SelectedDateTime = SelectedDateTime;
			}
			catch (Exception err)
			{
				// Errors are reported and swallowed, so a failure part way through leaves the
				// steps that already ran in effect.
				ErrorReporting.ReportErrorToGarviria(err, "An error occured while setting the date and mode in the Scheduler");
			}
		}

		/// <summary>
		/// Both callbacks just rerun SetDateAndMode, which reads both properties, so a change to
		/// either rebuilds the whole view.
		/// </summary>
		private static void OnSelectedDateTimeChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d as Scheduler != null)
			{
				(d as Scheduler).SetDateAndMode();
			}
		}

		private static void OnModeChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d as Scheduler != null)
			{
				(d as Scheduler).SetDateAndMode();
			}
		}

		#region --- Control Events ---

		private void Scheduler_Loaded(object sender, RoutedEventArgs e)
		{
			// Only a visible control builds its list and subscribes; otherwise this handler does
			// nothing.
			if (this.IsVisible)
			{
				try
				{
					m_appointmentList = new AppointmentList();
					m_scheduler.DataStorage.AppointmentStorage.DataSource = m_appointmentList;
					// VisibleDates changes were ignored while the list was null, so the range
					// already shown is loaded here.
					m_appointmentList.UpdateSelectedDates(m_scheduler.VisualStartTime, m_scheduler.VisualEndTime);
					if (m_homePageId != Guid.Empty)
					{
						// Setting SelectedDateTime runs SetDateAndMode, which may move the range
						// and so reload the list through VisibleDates_CollectionChanged.
						this.SelectedDateTime = HomePageHelper.CurrentDateOnHomePage(m_homePageId);
					}

					// These static events keep a reference to this control; Scheduler_Unloaded
					// removes all three handlers, so each load adds them only once.
					HomePageHelper.HomePageDateChange += new HomePageHelper.HomePageDateChangeDelegate(HomePageHelper_HomePageDateChange);
					HomePageHelper.ComponentOneAppointmentEntryIdRequest += new HomePageHelper.SimpleNotificationDelegate(HomePageHelper_ComponentOneAppointmentEntryIdRequest);
					HomePageHelper.DeleteComponentOneAppointmentRequest += new HomePageHelper.SimpleNotificationDelegate(HomePageHelper_DeleteComponentOneAppointmentRequest);
				}
				catch (Exception err)
				{
					ErrorReporting.ReportErrorToGarviria(err, "An error occured in the Scheduler_Loaded handler");
				}
			}
		}

		/// <summary>
		/// Undoes Scheduler_Loaded, each step in its own try so one failure never stops the later
		/// ones. The drop handling also calls it directly, with null arguments, to rebuild the
		/// list.
		/// </summary>
		private void Scheduler_Unloaded(object sender, RoutedEventArgs e)
		{
			try
			{
				timerInstantaneous.Stop();
			}
			catch
			{
				// It's ok if the timer wasn't running
			}
			try
			{
				timerOneSecond.Stop();
			}
			catch
			{
				// It's ok if the timer wasn't running
			}
			try
			{
				HomePageHelper.HomePageDateChange -= new HomePageHelper.HomePageDateChangeDelegate(HomePageHelper_HomePageDateChange);
			}
			catch
			{
				// It's ok if there were no event handlers
			}
			try
			{
				HomePageHelper.ComponentOneAppointmentEntryIdRequest -= new HomePageHelper.SimpleNotificationDelegate(HomePageHelper_ComponentOneAppointmentEntryIdRequest);
			}
			catch
			{
				// It's ok if there were no event handlers
			}
			try
			{
				HomePageHelper.DeleteComponentOneAppointmentRequest -= new HomePageHelper.SimpleNotificationDelegate(HomePageHelper_DeleteComponentOneAppointmentRequest);
			}
			catch
			{
				// It's ok if there were no event handlers
			}
			try
			{
				// Unbinds before disposing so the scheduler no longer reads from a list that is
				// being disposed.
				m_scheduler.DataStorage.AppointmentStorage.DataSource = null;
			}
			catch
			{
				// Its ok if the appointments got deleted while this was open first
			}
			try
			{
				m_appointmentList.Dispose();
				// Null marks the control as unloaded for the home page and VisibleDates handlers.
				m_appointmentList = null;
			}
			catch
			{
				// Its ok if the appointments got deleted while this was open first
			}
		}

		/// <summary>
		/// The event is static and shared by all home pages, so only events for this control's home
		/// page id are acted on.
		/// </summary>
		private void HomePageHelper_HomePageDateChange(Guid homePageId, DateTime date)
		{
			if (homePageId == m_homePageId)
			{
				this.SelectedDateTime = date;
			}
		}

		/// <summary>
		/// Replies through SetComponentOneAppointmentEntryId only when the list returns a non-empty
		/// entry id; otherwise no reply is sent.
		/// </summary>
		private void HomePageHelper_ComponentOneAppointmentEntryIdRequest(Guid appointmentId)
		{
			if (m_appointmentList != null)
			{
				string entryId = m_appointmentList.GetAppointmentEntryId(appointmentId);
				if (!string.IsNullOrEmpty(entryId))
				{
					HomePageHelper.SetComponentOneAppointmentEntryId(entryId);
				}
			}
		}

		private void HomePageHelper_DeleteComponentOneAppointmentRequest(Guid appointmentId)
		{
			if (m_appointmentList != null)
			{
				m_appointmentList.DeleteAppointment(appointmentId);
				// Then prunes deleted appointments from the list so the view stops showing this
				// one.
				m_appointmentList.RemoveAnyDeletedAppointmentsFromAppointmentList();
			}
		}

		private void VisibleDates_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (m_appointmentList != null)
			{
				// Reloads for the visual start and end the scheduler now shows.
				m_appointmentList.UpdateSelectedDates(m_scheduler.VisualStartTime, m_scheduler.VisualEndTime);
			}
		}

		// Needed to work around an Outlook bug in that the inspected
		// items do not get the focus when the inspector is shown
		private void ActivateInspectorForAddedAppointment()
		{
			if (m_inspector != null)
			{
				try
				{
					// Any failure from Activate is ignored so a timer tick never throws.
					m_inspector.Activate();
				}
				catch (Exception)
				{ }
			}
		}

		/// <summary>
		/// Stops itself first so the one-tick timer fires only once, then lets timerOneSecond
		/// repeat the activation.
		/// </summary>
		private void timerInstantaneous_Tick(object sender, EventArgs e)
		{
			timerInstantaneous.Stop();
			ActivateInspectorForAddedAppointment();
			timerOneSecond.Start();
		}

		private void timerOneSecond_Tick(object sender, EventArgs e)
		{
			// Stops on the tick where the count is above 2 but still activates on that tick:
			// starting from zero, ticks see 0, 1, 2 and 3, giving four activations a second apart.
			if (timerOneSecondCount > 2)
			{
				timerOneSecond.Stop();
			}
			timerOneSecondCount++;
			ActivateInspectorForAddedAppointment();
		}

		private void m_scheduler_UserEditingAppointment(object sender, C1.WPF.Schedule.AppointmentActionEventArgs e)
		{
			// Don't want editing, so cancel the standard editing and open the Outlook appointment
			Guid appointmentId = (Guid)(e.Appointment.Key as Object[])[0];
			// Needs a loaded list; the key is an object array whose first element is the Guid the
			// list uses to find the appointment.
			m_appointmentList.OpenAppointment(appointmentId);
			e.Handled = true;
		}

		private void m_scheduler_UserAddingAppointment(object sender, C1.WPF.Schedule.AppointmentActionEventArgs e)
		{
			// Don't want the scheduler's own dialog: open a new Outlook appointment for the same
			// time instead, and bring its inspector to the front with the timers
			Microsoft.Office.Interop.Outlook.AppointmentItem appt = (Microsoft.Office.Interop.Outlook.AppointmentItem)(Connect.ApplicationObject.CreateItem(OlItemType.olAppointmentItem));
			appt.Start = e.Appointment.Start;
			appt.End = e.Appointment.End;
			appt.AllDayEvent = e.Appointment.AllDayEvent;
			appt.Display(false);
			m_inspector = appt.GetInspector as Microsoft.Office.Interop.Outlook.InspectorClass;
			timerOneSecondCount = 0;
			timerInstantaneous.Start();
			e.Handled = true;
		}

		private void m_scheduler_UserDeletingAppointment(object sender, C1.WPF.Schedule.AppointmentActionEventArgs e)
		{
			// Handle the deleting of the appointment manually
			Guid appointmentId = (Guid)(e.Appointment.Key as Object[])[0];
			// The list deletes the appointment; unlike the home page delete request, no prune of
			// deleted entries follows here.
			m_appointmentList.DeleteAppointment(appointmentId);
			e.Handled = true;
		}

		#endregion --- Control Events ---

		/// <summary>
		/// Enter and over only test the data (bDrop false) to pick an effect; Drop passes true to
		/// create or change items.
		/// </summary>
		private void m_scheduler_DragEnter(object sender, DragEventArgs e)
		{
			e.Effects = Scheduler_Drag(sender, false, e);
		}

		private void m_scheduler_DragOver(object sender, DragEventArgs e)
		{
			e.Effects = Scheduler_Drag(sender, false, e);
		}

		private void m_scheduler_Drop(object sender, DragEventArgs e)
		{
			Scheduler_Drag(sender, true, e);
		}

		/// <summary>
		/// Tests formats in a fixed order and the first match wins: home page appointment drag,
		/// AxViewCtl selection, FCTask files, then plain text; anything else gives None.
		/// </summary>
		private DragDropEffects Scheduler_Drag(object sender, bool bDrop, DragEventArgs e)
		{
			// Check for drop of Appointment from Garviria Homepage
			if (HomePageHelper.IsComponentOneAppointmentDragDrop(e))
			{
				// Home page appointment drags are accepted as Move, but nothing is changed here.
				return DragDropEffects.Move;
			}

			if (DragDropHelper.IsAxViewCtlDragDrop(e))
			{
				if (bDrop)
				{
					// If the pointer is not over a VisualIntervalPresenter, these stay
					// OutlookHelper.NULL_DATE and nothing is dropped.
					DateTime startTime = OutlookHelper.NULL_DATE;
					DateTime endTime = OutlookHelper.NULL_DATE;

					DependencyObject originalSource = e.OriginalSource as DependencyObject;
					// The drop slot is found by walking up from the element under the pointer to
					// its VisualIntervalPresenter, whose interval supplies the start and end.
					DependencyObject intervalPresenter = originalSource.GetParentOfType(typeof(VisualIntervalPresenter));
					if (intervalPresenter != null)
					{
						startTime = ((VisualIntervalPresenter)intervalPresenter).Interval.StartTime;
						endTime = ((VisualIntervalPresenter)intervalPresenter).Interval.EndTime;
					}
					else
					{
						return DragDropEffects.None;
					}

					object[] objects = HomePageHelper.GetAxViewCtlDragSelection();
					foreach (object obj in objects)
					{
						// Dropped appointments are moved to the slot; mail and notes become new
						// appointments with the item's subject and a body built by HomePageHelper;
						// other item types are skipped.
						if (obj is Microsoft.Office.Interop.Outlook.AppointmentItem)
						{
							Microsoft.Office.Interop.Outlook.AppointmentItem appt = (Microsoft.Office.Interop.Outlook.AppointmentItem)obj;
							appt.Start = startTime;
							appt.End = endTime;
							appt.Save();
						}
						else if (obj is MailItem)
						{
							Microsoft.Office.Interop.Outlook.AppointmentItem appt = (Microsoft.Office.Interop.Outlook.AppointmentItem)(Connect.ApplicationObject.CreateItem(OlItemType.olAppointmentItem));
							appt.Start = startTime;
							appt.End = endTime;
							appt.Subject = ((MailItem)obj).Subject;
							appt.Body = HomePageHelper.BodyHeaderOfMail((MailItem)obj);
							appt.Save();
						}
						else if (obj is NoteItem)
						{
							Microsoft.Office.Interop.Outlook.AppointmentItem appt = (Microsoft.Office.Interop.Outlook.AppointmentItem)(Connect.ApplicationObject.CreateItem(OlItemType.olAppointmentItem));
							appt.Start = startTime;
							appt.End = endTime;
							appt.Subject = ((NoteItem)obj).Subject;
							appt.Body = HomePageHelper.BodyHeaderOfNote((NoteItem)obj);
							appt.Save();
						}
					}
					// Rebuilds the list so the change shows; Scheduler_Loaded rebinds only while
					// the control is visible.
					this.Scheduler_Unloaded(null, null);
					this.Scheduler_Loaded(null, null); // Make sure the newly added appointment shows
				}
				return DragDropEffects.Copy;
			}

			// Check for drop of FCTask
			string[] strFileList = null;
			// Looked up on every call, including each DragOver, because GetFCTaskDataObject is
			// given the default calendar's store id along with the data.
			MAPIFolder defaultCalendarFolder = Connect.OutlookNamespace.GetDefaultFolder(OlDefaultFolders.olFolderCalendar);
			if (DragDropHelper.GetFCTaskDataObject(e.Data, ref strFileList, defaultCalendarFolder.StoreID))
			{
				if (bDrop)
				{
					foreach (string fileName in strFileList)
					{
						// Reads the subject and body of each dropped file, passing "" as the
						// default for a missing field.
						Garviria.Data.Row processItemProps = OutlookHelper.GetItemProperties(fileName, Garviria.Mapi.MapiFields.Field_PR_SUBJECT, Garviria.Mapi.MapiFields.Field_PR_BODY);
						Microsoft.Office.Interop.Outlook.AppointmentItem newAppointmentForFile = (Microsoft.Office.Interop.Outlook.AppointmentItem)(Connect.ApplicationObject.CreateItem(OlItemType.olAppointmentItem));
						newAppointmentForFile.Subject = (string)processItemProps.GetField(Garviria.Mapi.MapiFields.Field_PR_SUBJECT, "");
						newAppointmentForFile.Body = (string)processItemProps.GetField(Garviria.Mapi.MapiFields.Field_PR_BODY, "");
						DependencyObject originalSource = e.OriginalSource as DependencyObject;
						DependencyObject intervalPresenter = originalSource.GetParentOfType(typeof(VisualIntervalPresenter));
						if (intervalPresenter != null)
						{
							newAppointmentForFile.Start = ((VisualIntervalPresenter)intervalPresenter).Interval.StartTime;
							newAppointmentForFile.End = ((VisualIntervalPresenter)intervalPresenter).Interval.EndTime;
						}
						// With no interval under the pointer, Start and End are left as created;
						// unlike the AxViewCtl path, the list is not rebuilt after saving.
						newAppointmentForFile.Save();
					}
				}
				return DragDropEffects.Copy;
			}
			// Check for drop of text
			else
			{
				if (e.Data.GetDataPresent(DataFormats.Text))
				{
					string text = e.Data.GetData(DataFormats.Text).ToString();
					if (bDrop)
					{
						Microsoft.Office.Interop.Outlook.AppointmentItem newAppointment = (Microsoft.Office.Interop.Outlook.AppointmentItem)(Connect.ApplicationObject.CreateItem(OlItemType.olAppointmentItem));
						// The first line becomes the subject: "Call\r\nAgenda" splits into "Call",
						// "" and "Agenda", so the subject is "Call" and the body keeps the whole
						// text.
						string[] subject = text.Split('\n', '\r');
						newAppointment.Subject = subject[0];
						newAppointment.Body = text;
						DependencyObject originalSource = e.OriginalSource as DependencyObject;
						DependencyObject intervalPresenter = originalSource.GetParentOfType(typeof(VisualIntervalPresenter));
						if (intervalPresenter != null)
						{
							newAppointment.Start = ((VisualIntervalPresenter)intervalPresenter).Interval.StartTime;
							newAppointment.End = ((VisualIntervalPresenter)intervalPresenter).Interval.EndTime;
						}
						newAppointment.Save();
					}
					return DragDropEffects.Copy;
				}
				else
				{
					return DragDropEffects.None;
				}
			}
		}

		/// <summary>
		/// The menu is rebuilt on every opening: an appointment under the pointer gets Open and
		/// Delete, empty space with a selected interval gets one New item, and otherwise the menu
		/// stays empty.
		/// </summary>
		private void m_scheduler_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			// Main menu
			if (m_scheduler.ContextMenu == null)
			{
				m_scheduler.ContextMenu = new ContextMenu();
			}
			m_scheduler.ContextMenu.Items.Clear();

			FrameworkElement fr = e.OriginalSource as FrameworkElement;
			// The clicked element's DataContext identifies the appointment; it is kept in a field
			// because the click handlers run after this method returns.
			m_contextMenuIntervalAppointment = fr.DataContext as IntervalAppointment;
			if (m_contextMenuIntervalAppointment != null) // The right-click is over an interval appointment
			{
				// Open
				MenuItem openMenuItem = new MenuItem();
				openMenuItem.Header = "_Open";
				openMenuItem.Click += new RoutedEventHandler(Open_Appointment_Click);
				m_scheduler.ContextMenu.Items.Add(openMenuItem);

				// Separator
				m_scheduler.ContextMenu.Items.Add(new System.Windows.Controls.Separator());

				// Delete
				MenuItem deleteMenuItem = new MenuItem();
				deleteMenuItem.Header = "_Delete";
				deleteMenuItem.Click += new RoutedEventHandler(Delete_Appointment_Click);
				m_scheduler.ContextMenu.Items.Add(deleteMenuItem);
			}
			else
			{
				DateTimeInterval interval = m_scheduler.SelectedDateTimeInterval;
				if (interval != null)
				{
					MenuItem newEventMenuItem = new MenuItem();
					// A 30-minute slot is about 0.02 days and gives New Appointment; a selection
					// of a whole day or more gives New All Day Event. Both items run the same
					// dialog.
					if (interval.End.Subtract(interval.Start).TotalDays < 1)
					{
						newEventMenuItem.Header = "_New Appointment";
					}
					else
					{
						newEventMenuItem.Header = "_New All Day Event";
					}
					newEventMenuItem.Click += new RoutedEventHandler(New_Appointment_Click);
					m_scheduler.ContextMenu.Items.Add(newEventMenuItem);
				}
			}
		}

		private void New_Appointment_Click(object sender, RoutedEventArgs e)
		{
			// Opens the C1Scheduler's own dialog rather than an Outlook window.
			m_scheduler.NewAppointmentDialog();
		}

		private void Open_Appointment_Click(object sender, RoutedEventArgs e)
		{
			if (m_contextMenuIntervalAppointment != null)
			{
				if (m_contextMenuIntervalAppointment.Appointment != null)
				{
					// Same key layout as in the editing handler: the first element is the
					// appointment's Guid.
					Guid appointmentId = (Guid)(m_contextMenuIntervalAppointment.Appointment.Key as Object[])[0];
					m_appointmentList.OpenAppointment(appointmentId);
				}
			}
		}

		private void Delete_Appointment_Click(object sender, RoutedEventArgs e)
		{
			if (m_contextMenuIntervalAppointment != null)
			{
				if (m_contextMenuIntervalAppointment.Appointment != null)
				{
					Guid appointmentId = (Guid)(m_contextMenuIntervalAppointment.Appointment.Key as Object[])[0];
					m_appointmentList.DeleteAppointment(appointmentId);
				}
			}
		}

		/// <summary>
		/// Reports errors instead of letting them escape, unlike Open and Delete, whose failures
		/// reach the click event.
		/// </summary>
		private void Forward_Appointment_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (m_contextMenuIntervalAppointment != null)
				{
					if (m_contextMenuIntervalAppointment.Appointment != null)
					{
						Guid appointmentId = (Guid)(m_contextMenuIntervalAppointment.Appointment.Key as Object[])[0];
						m_appointmentList.ForwardAppointment(appointmentId);
					}
				}
			}
			catch (Exception err)
			{
				ErrorReporting.ReportErrorToGarviria(err, "An error occured while forwarding the appointment");
			}
		}
	}
}
