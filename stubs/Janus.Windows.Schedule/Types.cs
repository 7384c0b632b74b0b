/*
 * Stand-in for the enums, format styles, event arguments and delegates of Janus.Windows.Schedule.
 * ScheduleDayOfWeek is a [Flags] enum named Sunday..Saturday, so a set of days prints as
 * "Monday, Tuesday, ..." and the callers split that text.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace Janus.Windows.Schedule
{
	[Flags]
	public enum ScheduleDayOfWeek
	{
		None = 0,
		Sunday = 1,
		Monday = 2,
		Tuesday = 4,
		Wednesday = 8,
		Thursday = 16,
		Friday = 32,
		Saturday = 64
	}

	public enum CalendarDayOfWeek
	{
		Sunday,
		Monday,
		Tuesday,
		Wednesday,
		Thursday,
		Friday,
		Saturday
	}

	public enum ScheduleView
	{
		Day,
		WorkWeek,
		Week,
		Month,
		WorkWeekView,
		DayWeekMonthView
	}

	public enum Interval
	{
		Minutes5 = 5,
		Minutes6 = 6,
		Minutes10 = 10,
		Minutes15 = 15,
		Minutes30 = 30,
		Minutes60 = 60
	}

	public enum TimeFormat
	{
		Hours12,
		Hours24,
		TwelveHour = Hours12,
		TwentyFourHour = Hours24
	}

	public enum HitTest
	{
		Nothing,
		ContentArea,
		AllDayArea,
		DayHeaders,
		TimeNavigator,
		Appointment
	}

	public enum TriState
	{
		Empty,
		True,
		False
	}

	public enum VisualStyle
	{
		Standard,
		Office2003,
		Office2007,
		VS2005
	}

	[Flags]
	public enum ThemedArea
	{
		None = 0,
		All = 1
	}

	public enum TimeHintOnAppointments
	{
		Never,
		Always,
		WhenNotAligned
	}

	public enum AddNewMode
	{
		Automatic,
		Manual
	}

	public enum Appearance
	{
		Normal,
		Flat,
		Raised
	}

	public enum CalendarSelectionStyle
	{
		Day,
		Week,
		Range
	}

	public enum RecurrenceType
	{
		Daily,
		Weekly,
		Monthly,
		MonthNth,
		Yearly,
		YearNth
	}

	public enum RecurrenceEndMode
	{
		EndsNever,
		EndsAfterOccurrences,
		EndsAfterDate
	}

	public class FormatStyle
	{
		public Color ForeColor { get; set; }
		public Color BackColor { get; set; }
		public Font Font { get; set; }
	}

	public class VisualStyleAreas
	{
		public VisualStyle AllDayAreaStyle { get; set; }
		public VisualStyle AppointmentsBorder { get; set; }
		public VisualStyle ControlBorderStyle { get; set; }
		public VisualStyle GridLineStyle { get; set; }
		public VisualStyle HeadersStyle { get; set; }
		public VisualStyle TimeNavigatorStyle { get; set; }
	}

	/// <summary>The selected time range of a schedule.</summary>
	public class SelectedDays
	{
		public SelectedDays(DateTime start, DateTime end)
		{
			Start = start;
			End = end;
		}

		public DateTime Start { get; private set; }
		public DateTime End { get; private set; }
	}

	public class AppointmentEventArgs : EventArgs
	{
		public AppointmentEventArgs(ScheduleAppointment appointment)
		{
			Appointment = appointment;
		}

		public ScheduleAppointment Appointment { get; private set; }
	}

	public delegate void AppointmentEventHandler(object sender, AppointmentEventArgs e);

	public class AppointmentCancelEventArgs : CancelEventArgs
	{
		public AppointmentCancelEventArgs(ScheduleAppointment appointment)
		{
			Appointment = appointment;
		}

		public ScheduleAppointment Appointment { get; private set; }
	}

	public delegate void AppointmentCancelEventHandler(object sender, AppointmentCancelEventArgs e);

	public class AddAppointmentEventArgs : AppointmentCancelEventArgs
	{
		public AddAppointmentEventArgs(ScheduleAppointment appointment)
			: base(appointment)
		{
		}
	}

	public delegate void AddAppointmentEventHandler(object sender, AddAppointmentEventArgs e);

	public class AppointmentChangeEventArgs : AppointmentCancelEventArgs
	{
		public AppointmentChangeEventArgs(ScheduleAppointment appointment)
			: base(appointment)
		{
		}
	}

	public delegate void AppointmentChangeEventHandler(object sender, AppointmentChangeEventArgs e);

	public class AppointmentDragEventArgs : AppointmentCancelEventArgs
	{
		public AppointmentDragEventArgs(ScheduleAppointment appointment)
			: base(appointment)
		{
		}
	}

	public delegate void AppointmentDragEventHandler(object sender, AppointmentDragEventArgs e);

	public class RemovingRecurrentAppointmentEventArgs : AppointmentCancelEventArgs
	{
		public RemovingRecurrentAppointmentEventArgs(ScheduleAppointment appointment, ScheduleAppointment recurrentAppointment)
			: base(appointment)
		{
			RecurrentAppointment = recurrentAppointment;
		}

		/// <summary>The master appointment whose series the removed occurrence belongs to.</summary>
		public ScheduleAppointment RecurrentAppointment { get; private set; }
		public bool DeleteTheSeries { get; set; }
	}

	public delegate void RemovingRecurrentAppointmentEventHandler(object sender, RemovingRecurrentAppointmentEventArgs e);
}
