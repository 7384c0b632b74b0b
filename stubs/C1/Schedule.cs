/*
 * Stand-in for the ComponentOne WPF scheduler (C1.WPF.Schedule), a library that is not served: compile only, with
 * the types and members its callers name. The add-in names an appointment as the data a scheduler drags; the WPF
 * part shows the scheduler and a month calendar and fills appointments from Outlook's.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;

namespace C1.C1Schedule
{
    public enum StatusTypeEnum { Free, Busy, Tentative, OutOfOffice }

    public enum RecurrenceTypeEnum { Daily, Weekly, Monthly, MonthlyNth, Yearly, YearlyNth, Workdays }

    [Flags]
    public enum WeekDaysEnum { None = 0, Sunday = 1, Monday = 2, Tuesday = 4, Wednesday = 8, Thursday = 16, Friday = 32, Saturday = 64 }

    /// <summary>A brush of the scheduler's themes.</summary>
    public class C1Brush
    {
    }

    public class Status
    {
        public StatusTypeEnum StatusType { get; set; }
        public C1Brush Brush { get; set; }
    }

    /// <summary>An appointment of the scheduler.</summary>
    public class Appointment
    {
        private RecurrencePattern fPattern;

        public Appointment()
        {
        }

        public Appointment(DateTime start, DateTime end, string subject)
        {
            Start = start;
            End = end;
            Subject = subject;
        }

        public object Key { get; set; }
        public string Subject { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool AllDayEvent { get; set; }
        public string Body { get; set; }
        public string Location { get; set; }

        public RecurrencePattern GetRecurrencePattern()
        {
            if (fPattern == null) { fPattern = new RecurrencePattern(); }
            return fPattern;
        }

        public void ToXml(XmlWriter writer)
        {
        }
    }

    public class RecurrencePattern
    {
        private readonly List<Appointment> fExceptions = new List<Appointment>();
        private readonly List<Appointment> fRemovedOccurrences = new List<Appointment>();

        public int DayOfMonth { get; set; }
        public WeekDaysEnum DayOfWeekMask { get; set; }
        public TimeSpan Duration { get; set; }
        public bool NoEndDate { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int Interval { get; set; }
        public int MonthOfYear { get; set; }
        public int Occurrences { get; set; }
        public DateTime PatternStartDate { get; set; }
        public DateTime PatternEndDate { get; set; }
        public RecurrenceTypeEnum RecurrenceType { get; set; }
        public IList<Appointment> Exceptions { get { return fExceptions; } }
        public IList<Appointment> RemovedOccurrences { get { return fRemovedOccurrences; } }
    }
}

namespace C1.WPF
{
    public class C1BrushBuilder : DependencyObject
    {
    }

    public static class DependencyObjectExtensions
    {
        /// <summary>The nearest visual ancestor of the given type, or null.</summary>
        public static DependencyObject GetParentOfType(this DependencyObject element, Type type)
        {
            for (DependencyObject parent = VisualTreeHelper.GetParent(element); parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                if (type.IsInstanceOfType(parent)) { return parent; }
            }
            return null;
        }
    }
}

namespace C1.WPF.Navigator
{
    internal static class NavigatorNamespace
    {
    }
}

namespace C1.WPF.Schedule
{
    public class DateTimeInterval
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    public class MappingInfo
    {
        public string MappingName { get; set; }
    }

    public class AppointmentMappings
    {
        public MappingInfo IdMapping = new MappingInfo();
        public MappingInfo Subject = new MappingInfo();
        public MappingInfo Start = new MappingInfo();
        public MappingInfo End = new MappingInfo();
        public MappingInfo Body = new MappingInfo();
        public MappingInfo Location = new MappingInfo();
        public MappingInfo AppointmentProperties = new MappingInfo();
    }

    public class AppointmentStorage
    {
        private readonly AppointmentMappings fMappings = new AppointmentMappings();
        public object DataSource { get; set; }
        public AppointmentMappings Mappings { get { return fMappings; } }
    }

    public class StatusStorage
    {
        private readonly List<C1.C1Schedule.Status> fStatuses = new List<C1.C1Schedule.Status>();
        public IList<C1.C1Schedule.Status> Statuses { get { return fStatuses; } }
    }

    public class DataStorage
    {
        private readonly AppointmentStorage fAppointmentStorage = new AppointmentStorage();
        private readonly StatusStorage fStatusStorage = new StatusStorage();
        public AppointmentStorage AppointmentStorage { get { return fAppointmentStorage; } }
        public StatusStorage StatusStorage { get { return fStatusStorage; } }
    }

    public class CalendarHelper
    {
        private readonly List<DayOfWeek> fWorkDays = new List<DayOfWeek>();
        public IList<DayOfWeek> WorkDays { get { return fWorkDays; } }
        public DayOfWeek WeekStart { get; set; }
    }

    public class SchedulerSettings
    {
        public TimeSpan FirstVisibleTime { get; set; }
    }

    public class AppointmentActionEventArgs : EventArgs
    {
        public C1.C1Schedule.Appointment Appointment { get; set; }
        public bool Handled { get; set; }
    }

    public class IntervalAppointment
    {
        public C1.C1Schedule.Appointment Appointment { get; set; }
    }

    public class VisualIntervalPresenter : ContentControl
    {
        public DateTimeInterval Interval { get; set; }
    }

    public class DaySlotPresenter : ContentControl
    {
        public DateTime Date { get; set; }
    }

    /// <summary>The scheduler control.</summary>
    public class C1Scheduler : Control
    {
        private readonly DataStorage fDataStorage = new DataStorage();
        private readonly CalendarHelper fCalendarHelper = new CalendarHelper();
        private readonly SchedulerSettings fSettings = new SchedulerSettings();
        private readonly ObservableCollection<DateTime> fVisibleDates = new ObservableCollection<DateTime>();

        public event EventHandler<AppointmentActionEventArgs> UserAddingAppointment;
        public event EventHandler<AppointmentActionEventArgs> UserEditingAppointment;
        public event EventHandler<AppointmentActionEventArgs> UserDeletingAppointment;

        public DataStorage DataStorage { get { return fDataStorage; } }
        public CalendarHelper CalendarHelper { get { return fCalendarHelper; } }
        public SchedulerSettings Settings { get { return fSettings; } }
        public ObservableCollection<DateTime> VisibleDates { get { return fVisibleDates; } }
        public ResourceDictionary Theme { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public Style OneDayStyle { get; set; }
        public Style WorkingWeekStyle { get; set; }
        public Style WeekStyle { get; set; }
        public Style MonthStyle { get; set; }
        public TimeSpan VisualIntervalScale { get; set; }
        public DateTime VisualStartTime { get; set; }
        public DateTime VisualEndTime { get; set; }
        public DateTime SelectedDateTime { get; set; }
        public DateTimeInterval SelectedDateTimeInterval { get; set; }

        public void ChangeStyle(Style style)
        {
            Style = style;
        }

        public void NewAppointmentDialog()
        {
        }
    }

    /// <summary>The month calendar control.</summary>
    public class C1Calendar : Control
    {
        public ResourceDictionary Theme { get; set; }
    }
}
