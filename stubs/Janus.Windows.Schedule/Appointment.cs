/*
 * Stand-in for the Janus schedule's appointments: start, end, text, description, all-day flag,
 * key, the data row it was read from, its reminder, format style and recurrence pattern. A
 * recurring appointment yields occurrences (ScheduleAppointment with MasterAppointment set) for
 * the dates its pattern covers.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Janus.Windows.Schedule
{
	/// <summary>
	/// Appointments keep start no later than end: the public setters throw when a time would cross
	/// the other, and SetTimes moves the end up to the start. An occurrence takes its Schedule and
	/// RecurrencePattern from its master. OccursOn accepts a date on or after the pattern start
	/// that is no later than the end date (in EndsAfterDate mode), is not listed in Exceptions and
	/// matches the type with an interval of at least 1. Weekly weeks count from the Sunday of the
	/// start week, and with no days set the pattern uses the start's weekday. Monthly types compare
	/// the month difference and the day, and any other type compares month, day and year
	/// difference. In EndsAfterOccurrences mode, CountBefore counts earlier matching or excepted
	/// days one by one, switching the end mode to EndsNever while it counts. Add can return null
	/// when AddingAppointment refuses, Remove and Clear detach appointments from the schedule, and
	/// enumerators walk a copy of the list.
	/// </summary>
	public class Reminder
	{
		public bool Enabled { get; set; }
		public TimeSpan TimeBeforeStart { get; set; }
	}

	public class ScheduleAppointment
	{
		private DateTime fStartTime = DateTime.Today;
		private DateTime fEndTime = DateTime.Today.AddMinutes(30);
		private Reminder fReminder = new Reminder();
		private FormatStyle fFormatStyle = new FormatStyle();
		private RecurrencePattern fRecurrencePattern;
		internal Schedule fSchedule;

		public ScheduleAppointment()
		{
			Text = "";
			Description = "";
		}

		public ScheduleAppointment(DateTime startTime, DateTime endTime, string text)
			: this()
		{
			fStartTime = startTime;
			fEndTime = endTime;
			Text = text;
		}

		public string Text { get; set; }
		public string Description { get; set; }
		public bool AllDayEvent { get; set; }
		public string Key { get; set; }
		public object Tag { get; set; }
		public object DataRow { get; internal set; }
		public object Owner { get; set; }

		public DateTime StartTime
		{
			get { return fStartTime; }
			set
			{
				if (value > fEndTime) throw new ArgumentOutOfRangeException("StartTime", "The start of an appointment cannot be later than its end.");
				fStartTime = value;
			}
		}

		public DateTime EndTime
		{
			get { return fEndTime; }
			set
			{
				if (value < fStartTime) throw new ArgumentOutOfRangeException("EndTime", "The end of an appointment cannot be earlier than its start.");
				fEndTime = value;
			}
		}

		internal void SetTimes(DateTime start, DateTime end)
		{
			fStartTime = start;
			fEndTime = end < start ? start : end;
		}

		public TimeSpan Duration
		{
			get { return fEndTime - fStartTime; }
		}

		public Reminder Reminder
		{
			get { return fReminder; }
		}

		public FormatStyle FormatStyle
		{
			get { return fFormatStyle; }
		}

		/// <summary>The series pattern; an occurrence answers its master's pattern.</summary>
		public RecurrencePattern RecurrencePattern
		{
			get { return fRecurrencePattern ?? (MasterAppointment != null ? MasterAppointment.RecurrencePattern : null); }
			set
			{
				fRecurrencePattern = value;
				if (value != null) value.Master = this;
			}
		}

		public bool IsRecurring
		{
			get { return fRecurrencePattern != null || MasterAppointment != null; }
		}

		/// <summary>For an occurrence of a recurring appointment, the appointment that holds the pattern.</summary>
		public ScheduleAppointment MasterAppointment { get; internal set; }

		public Schedule Schedule
		{
			get { return MasterAppointment != null ? MasterAppointment.fSchedule : fSchedule; }
		}

		/// <summary>Removes the appointment from its schedule (and its row from the bound data).</summary>
		public void Delete()
		{
			Schedule schedule = Schedule;
			if (schedule != null) schedule.DeleteAppointment(this, false);
		}

		internal bool Overlaps(DateTime start, DateTime end)
		{
			if (fEndTime == fStartTime) return fStartTime >= start && fStartTime < end;
			return fStartTime < end && fEndTime > start;
		}

		public override string ToString()
		{
			return Text;
		}
	}

	public class RecurrencePattern
	{
		private List<DateTime> fExceptions = new List<DateTime>();

		public RecurrencePattern()
		{
			Interval = 1;
			PatternStartDate = DateTime.Today;
			PatternEndDate = DateTime.MaxValue.Date;
			RecurrenceEndMode = RecurrenceEndMode.EndsNever;
		}

		internal ScheduleAppointment Master { get; set; }

		public RecurrenceType RecurrenceType { get; set; }
		public RecurrenceEndMode RecurrenceEndMode { get; set; }
		public int Interval { get; set; }
		public int DayOfMonth { get; set; }
		public int MonthOfYear { get; set; }
		public int Instance { get; set; }
		public int Occurrences { get; set; }
		public ScheduleDayOfWeek DayOfWeek { get; set; }
		public DateTime PatternStartDate { get; set; }
		public DateTime PatternEndDate { get; set; }

		/// <summary>Dates whose occurrence was deleted from the series.</summary>
		public List<DateTime> Exceptions
		{
			get { return fExceptions; }
		}

		/// <summary>The occurrences of the series that start on the given date.</summary>
		public ScheduleAppointment[] GetOccurrence(DateTime date)
		{
			if (Master == null || !OccursOn(date)) return new ScheduleAppointment[0];
			if (Master.Schedule != null) return new ScheduleAppointment[] { Master.Schedule.Occurrence(Master, date.Date) };
			ScheduleAppointment occurrence = new ScheduleAppointment(date.Date + Master.StartTime.TimeOfDay, date.Date + Master.StartTime.TimeOfDay + Master.Duration, Master.Text);
			occurrence.MasterAppointment = Master;
			occurrence.AllDayEvent = Master.AllDayEvent;
			return new ScheduleAppointment[] { occurrence };
		}

		/// <summary>Whether the series has an occurrence starting on the given date.</summary>
		public bool OccursOn(DateTime date)
		{
			date = date.Date;
			DateTime start = PatternStartDate.Date;
			if (date < start) return false;
			if (RecurrenceEndMode == RecurrenceEndMode.EndsAfterDate && date > PatternEndDate.Date) return false;
			if (fExceptions.Contains(date)) return false;
			int interval = Math.Max(Interval, 1);
			bool matches;
			switch (RecurrenceType)
			{
				case RecurrenceType.Daily:
					matches = (date - start).Days % interval == 0;
					break;
				case RecurrenceType.Weekly:
					ScheduleDayOfWeek days = DayOfWeek == ScheduleDayOfWeek.None ? ToFlag(start.DayOfWeek) : DayOfWeek;
					int weeks = (int)((date - start.AddDays(-(int)start.DayOfWeek)).Days / 7);
					matches = (days & ToFlag(date.DayOfWeek)) != 0 && weeks % interval == 0;
					break;
				case RecurrenceType.Monthly:
				case RecurrenceType.MonthNth:
					int months = (date.Year - start.Year) * 12 + date.Month - start.Month;
					matches = months % interval == 0 && date.Day == (DayOfMonth > 0 ? DayOfMonth : start.Day);
					break;
				default:
					matches = date.Month == (MonthOfYear > 0 ? MonthOfYear : start.Month) && date.Day == (DayOfMonth > 0 ? DayOfMonth : start.Day) && (date.Year - start.Year) % interval == 0;
					break;
			}
			if (!matches) return false;
			if (RecurrenceEndMode == RecurrenceEndMode.EndsAfterOccurrences && Occurrences > 0) return CountBefore(date) < Occurrences;
			return true;
		}

		private int CountBefore(DateTime date)
		{
			int count = 0;
			RecurrenceEndMode mode = RecurrenceEndMode;
			RecurrenceEndMode = RecurrenceEndMode.EndsNever;
			for (DateTime day = PatternStartDate.Date; day < date && count <= Occurrences; day = day.AddDays(1))
			{
				if (OccursOn(day) || fExceptions.Contains(day)) count++;
			}
			RecurrenceEndMode = mode;
			return count;
		}

		internal static ScheduleDayOfWeek ToFlag(DayOfWeek day)
		{
			return (ScheduleDayOfWeek)(1 << (int)day);
		}
	}

	public class ScheduleAppointmentCollection : IEnumerable
	{
		private List<ScheduleAppointment> fList = new List<ScheduleAppointment>();
		private Schedule fSchedule;

		internal ScheduleAppointmentCollection(Schedule schedule)
		{
			fSchedule = schedule;
		}

		public ScheduleAppointment this[int index]
		{
			get { return fList[index]; }
		}

		public int Count
		{
			get { return fList.Count; }
		}

		/// <summary>Adds an appointment made in code: AddingAppointment first (it may fill in or cancel it), then AppointmentAdded.</summary>
		public ScheduleAppointment Add(ScheduleAppointment appointment)
		{
			if (!fSchedule.RaiseAddingAppointment(appointment)) return null;
			AddInternal(appointment);
			fSchedule.OnAppointmentsChanged();
			fSchedule.RaiseAppointmentAdded(appointment);
			return appointment;
		}

		public ScheduleAppointment Add(DateTime startTime, DateTime endTime, string text)
		{
			return Add(new ScheduleAppointment(startTime, endTime, text));
		}

		/// <summary>Adds an appointment of one interval of the schedule from the start time.</summary>
		public ScheduleAppointment Add(DateTime startTime, string text)
		{
			return Add(startTime, startTime.AddMinutes((int)fSchedule.Interval), text);
		}

		public void Remove(ScheduleAppointment appointment)
		{
			if (fList.Remove(appointment))
			{
				appointment.fSchedule = null;
				fSchedule.OnAppointmentsChanged();
			}
		}

		public void Clear()
		{
			foreach (ScheduleAppointment appointment in fList) appointment.fSchedule = null;
			fList.Clear();
			fSchedule.OnAppointmentsChanged();
		}

		public bool Contains(ScheduleAppointment appointment)
		{
			return fList.Contains(appointment);
		}

		public int IndexOf(ScheduleAppointment appointment)
		{
			return fList.IndexOf(appointment);
		}

		internal void AddInternal(ScheduleAppointment appointment)
		{
			appointment.fSchedule = fSchedule;
			fList.Add(appointment);
		}

		internal void ClearInternal()
		{
			fList.Clear();
		}

		public IEnumerator GetEnumerator()
		{
			return fList.ToArray().GetEnumerator();
		}
	}

	public class SelectedAppointmentCollection : IEnumerable, ICollection
	{
		private List<ScheduleAppointment> fList = new List<ScheduleAppointment>();

		public ScheduleAppointment this[int index]
		{
			get { return fList[index]; }
		}

		public int Count
		{
			get { return fList.Count; }
		}

		public bool Contains(ScheduleAppointment appointment)
		{
			return fList.Contains(appointment);
		}

		internal List<ScheduleAppointment> List
		{
			get { return fList; }
		}

		public IEnumerator GetEnumerator()
		{
			return fList.ToArray().GetEnumerator();
		}

		public void CopyTo(Array array, int index)
		{
			((ICollection)fList).CopyTo(array, index);
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return this; }
		}
	}
}
