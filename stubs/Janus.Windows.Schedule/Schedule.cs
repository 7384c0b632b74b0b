/*
 * Stand-in for Janus.Windows.Schedule.Schedule: a Windows Forms control holding appointments and
 * showing them in a day, work-week, week, chosen-days or month view. Appointments come from code
 * (Appointments.Add) or from a bound list (DataSource with the Start/End/Text/Description member
 * names). The user selects a time range or appointments, drags an appointment to another time,
 * deletes the selection with the Delete key and (unless AddNewMode is Manual) adds one by
 * double-clicking a free slot; each raises the schedule's events. Drawing is plain: headers, a time
 * ruler, grid lines and appointment boxes with their text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Janus.Windows.Schedule
{
	public class Schedule : Control, ISupportInitialize
	{
		private const int RulerWidth = 50;
		private const int HeaderHeight = 20;
		private const int AllDayHeight = 22;
		private const int SlotHeight = 18;

		private ScheduleAppointmentCollection fAppointments;
		private SelectedAppointmentCollection fSelected = new SelectedAppointmentCollection();
		private DateCollection fDates;
		private VisualStyleAreas fVisualStyleAreas = new VisualStyleAreas();
		private ScheduleView fView = ScheduleView.Day;
		private DateTime fDate = DateTime.Today;
		private Interval fInterval = Interval.Minutes30;
		private ScheduleDayOfWeek fWorkWeek = ScheduleDayOfWeek.Monday | ScheduleDayOfWeek.Tuesday | ScheduleDayOfWeek.Wednesday | ScheduleDayOfWeek.Thursday | ScheduleDayOfWeek.Friday;
		private TimeSpan fFirstVisibleTime = new TimeSpan(8, 0, 0);
		private DateTime fSelectionStart = DateTime.Today.AddHours(8);
		private DateTime fSelectionEnd = DateTime.Today.AddHours(8.5);
		private object fDataSource;
		private IList fList;
		private bool fReading;
		private VScrollBar fScrollBar = new VScrollBar();
		private ScheduleAppointment fDragAppointment;
		private Point fDragStart;
		private bool fDragging;

		public Schedule()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			BackColor = SystemColors.Window;
			fAppointments = new ScheduleAppointmentCollection(this);
			fDates = new DateCollection(this);
			FirstDayOfWeek = ScheduleDayOfWeek.Sunday;
			WorkStartTime = new TimeSpan(8, 0, 0);
			WorkEndTime = new TimeSpan(17, 0, 0);
			Weeks = 5;
			ShowAllDayArea = true;
			AllowDelete = true;
			AllowEdit = true;
			AddNewMode = AddNewMode.Automatic;
			fScrollBar.Dock = DockStyle.Right;
			fScrollBar.Minimum = 0;
			fScrollBar.ValueChanged += delegate { fFirstVisibleTime = TimeSpan.FromMinutes(fScrollBar.Value * IntervalMinutes); Invalidate(); };
			Controls.Add(fScrollBar);
			UpdateScrollBar();
		}

		public ScheduleAppointmentCollection Appointments { get { return fAppointments; } }
		public SelectedAppointmentCollection SelectedAppointments { get { return fSelected; } }
		public DateCollection Dates { get { return fDates; } }
		public VisualStyleAreas VisualStyleAreas { get { return fVisualStyleAreas; } }

		public ScheduleDayOfWeek FirstDayOfWeek { get; set; }
		public TimeSpan WorkStartTime { get; set; }
		public TimeSpan WorkEndTime { get; set; }
		public TimeFormat TimeFormat { get; set; }
		public int Weeks { get; set; }
		public bool ShowAllDayArea { get; set; }
		public bool AllowDelete { get; set; }
		public bool AllowEdit { get; set; }
		public bool AllowDayResize { get; set; }
		public AddNewMode AddNewMode { get; set; }
		public TriState HighlightCurrentTime { get; set; }
		public string CustomDateFormat { get; set; }
		public string SettingsKey { get; set; }
		public int RecurrenceExceptionImageIndex { get; set; }
		public TimeHintOnAppointments ShowTimeHintOnAppointments { get; set; }
		public ThemedArea ThemedAreas { get; set; }
		public VisualStyle VisualStyle { get; set; }
		public bool UseCompatibleTextRendering { get; set; }
		public string StartTimeMember { get; set; }
		public string EndTimeMember { get; set; }
		public string TextMember { get; set; }
		public string DescriptionMember { get; set; }
		public string AppointmentSettingsMember { get; set; }
		public string AllDayEventMember { get; set; }

		public event EventHandler ViewChanged;
		public event EventHandler DatesChanged;
		public event EventHandler SelectionChanged;
		public event EventHandler SelectedAppointmentsChanged;
		public event AddAppointmentEventHandler AddingAppointment;
		public event AppointmentEventHandler AppointmentAdded;
		public event AppointmentChangeEventHandler AppointmentChanged;
		public event AppointmentDragEventHandler AppointmentDrag;
		public event AppointmentEventHandler AppointmentDropped;
		public event AppointmentEventHandler AppointmentDoubleClick;
		public event AppointmentEventHandler AppointmentRead;
		public event AppointmentCancelEventHandler RemovingAppointment;
		public event RemovingRecurrentAppointmentEventHandler RemovingRecurrentAppointment;

		// ---- view and dates ----

		public ScheduleView View
		{
			get { return fView; }
			set
			{
				if (fView == value) return;
				fView = value;
				OnDatesChanged();
				if (ViewChanged != null) ViewChanged(this, EventArgs.Empty);
			}
		}

		public DateTime Date
		{
			get { return fDate; }
			set
			{
				fDate = value.Date;
				fSelectionStart = fDate + WorkStartTime;
				fSelectionEnd = fSelectionStart.AddMinutes(IntervalMinutes);
				OnDatesChanged();
			}
		}

		public Interval Interval
		{
			get { return fInterval; }
			set { fInterval = value; UpdateScrollBar(); Invalidate(); }
		}

		private int IntervalMinutes
		{
			get { return (int)fInterval; }
		}

		public TimeSpan FirstVisibleTime
		{
			get { return fFirstVisibleTime; }
			set
			{
				fFirstVisibleTime = TimeSpan.FromMinutes(Math.Max(0, Math.Min(value.TotalMinutes, 24 * 60 - IntervalMinutes)));
				UpdateScrollBar();
				Invalidate();
			}
		}

		public ScheduleDayOfWeek WorkWeek
		{
			get { return fWorkWeek; }
			set { fWorkWeek = value; OnDatesChanged(); }
		}

		public SelectedDays SelectedDays
		{
			get { return new SelectedDays(fSelectionStart, fSelectionEnd); }
		}

		internal void OnDatesChanged()
		{
			UpdateScrollBar();
			Invalidate();
			if (DatesChanged != null) DatesChanged(this, EventArgs.Empty);
		}

		private DateTime WeekStart(DateTime date)
		{
			int first = 0;
			for (int i = 0; i < 7; i++)
			{
				if (FirstDayOfWeek == (ScheduleDayOfWeek)(1 << i)) first = i;
			}
			int offset = ((int)date.DayOfWeek - first + 7) % 7;
			return date.Date.AddDays(-offset);
		}

		/// <summary>The days the current view shows, in order.</summary>
		public List<DateTime> VisibleDates
		{
			get
			{
				List<DateTime> days = new List<DateTime>();
				switch (fView)
				{
					case ScheduleView.Day:
						days.Add(fDate);
						break;
					case ScheduleView.WorkWeek:
					case ScheduleView.WorkWeekView:
						DateTime start = WeekStart(fDate);
						for (int i = 0; i < 7; i++)
						{
							if ((fWorkWeek & RecurrencePattern.ToFlag(start.AddDays(i).DayOfWeek)) != 0) days.Add(start.AddDays(i));
						}
						if (days.Count == 0) days.Add(fDate);
						break;
					case ScheduleView.Week:
						DateTime weekStart = WeekStart(fDate);
						for (int i = 0; i < 7; i++) days.Add(weekStart.AddDays(i));
						break;
					case ScheduleView.DayWeekMonthView:
						foreach (DateTime date in fDates) days.Add(date.Date);
						if (days.Count == 0) days.Add(fDate);
						days.Sort();
						break;
					case ScheduleView.Month:
						DateTime monthStart = WeekStart(new DateTime(fDate.Year, fDate.Month, 1));
						for (int i = 0; i < 42; i++) days.Add(monthStart.AddDays(i));
						break;
				}
				return days;
			}
		}

		/// <summary>Moves the view on by its own length (a day, a week or a month).</summary>
		public void MoveNext()
		{
			Move(1);
		}

		public void MovePrevious()
		{
			Move(-1);
		}

		private void Move(int direction)
		{
			switch (fView)
			{
				case ScheduleView.Day:
					Date = fDate.AddDays(direction);
					break;
				case ScheduleView.Month:
					Date = fDate.AddMonths(direction);
					break;
				case ScheduleView.DayWeekMonthView:
					int span = fDates.Count == 0 ? 1 : (int)(VisibleDates[VisibleDates.Count - 1] - VisibleDates[0]).TotalDays + 1;
					for (int i = 0; i < fDates.Count; i++) fDates[i] = fDates[i].AddDays(direction * Math.Max(span, 7));
					Date = fDate.AddDays(direction * Math.Max(span, 7));
					break;
				default:
					Date = fDate.AddDays(7 * direction);
					break;
			}
		}

		// ---- data binding ----

		public object DataSource
		{
			get { return fDataSource; }
			set
			{
				if (fList is IBindingList) ((IBindingList)fList).ListChanged -= List_ListChanged;
				fDataSource = value;
				fList = value is DataTable ? ((DataTable)value).DefaultView : (value is IListSource ? ((IListSource)value).GetList() : value as IList);
				if (fList is IBindingList) ((IBindingList)fList).ListChanged += List_ListChanged;
				ReadAppointments();
			}
		}

		private void List_ListChanged(object sender, ListChangedEventArgs e)
		{
			if (!fReading) ReadAppointments();
		}

		private object GetMember(object item, string member)
		{
			if (item == null || string.IsNullOrEmpty(member)) return null;
			PropertyDescriptor property = TypeDescriptor.GetProperties(item).Find(member, true);
			object value = property == null ? null : property.GetValue(item);
			return value is DBNull ? null : value;
		}

		private void SetMember(object item, string member, object value)
		{
			if (item == null || string.IsNullOrEmpty(member)) return;
			PropertyDescriptor property = TypeDescriptor.GetProperties(item).Find(member, true);
			if (property != null && !property.IsReadOnly) property.SetValue(item, value ?? DBNull.Value);
		}

		/// <summary>Makes one appointment per bound item and raises AppointmentRead for each.</summary>
		private void ReadAppointments()
		{
			if (fList == null) return;
			List<object> selectedRows = new List<object>();
			foreach (ScheduleAppointment appointment in fSelected) selectedRows.Add(RowKey(appointment.DataRow));
			fAppointments.ClearInternal();
			fSelected.List.Clear();
			List<ScheduleAppointment> read = new List<ScheduleAppointment>();
			foreach (object item in fList)
			{
				if (item is DataRowView && ((DataRowView)item).IsNew) continue;
				ScheduleAppointment appointment = new ScheduleAppointment();
				appointment.DataRow = item;
				CopyFromRow(appointment, item);
				fAppointments.AddInternal(appointment);
				if (selectedRows.Contains(RowKey(item))) fSelected.List.Add(appointment);
				read.Add(appointment);
			}
			foreach (ScheduleAppointment appointment in read)
			{
				if (AppointmentRead != null) AppointmentRead(this, new AppointmentEventArgs(appointment));
			}
			Invalidate();
		}

		private static object RowKey(object item)
		{
			return item is DataRowView ? ((DataRowView)item).Row : item;
		}

		private void CopyFromRow(ScheduleAppointment appointment, object item)
		{
			object start = GetMember(item, StartTimeMember);
			object end = GetMember(item, EndTimeMember);
			DateTime startTime = start is DateTime ? (DateTime)start : DateTime.Today;
			DateTime endTime = end is DateTime ? (DateTime)end : startTime;
			appointment.SetTimes(startTime, endTime);
			appointment.Text = Convert.ToString(GetMember(item, TextMember));
			appointment.Description = Convert.ToString(GetMember(item, DescriptionMember));
			object allDay = GetMember(item, AllDayEventMember);
			appointment.AllDayEvent = allDay is bool && (bool)allDay;
		}

		private void CopyToRow(ScheduleAppointment appointment)
		{
			object item = appointment.DataRow;
			if (item == null) return;
			fReading = true;
			try
			{
				SetMember(item, StartTimeMember, appointment.StartTime);
				SetMember(item, EndTimeMember, appointment.EndTime);
				SetMember(item, TextMember, appointment.Text);
				if (item is IEditableObject) ((IEditableObject)item).EndEdit();
			}
			finally
			{
				fReading = false;
			}
		}

		internal void OnAppointmentsChanged()
		{
			fSelected.List.RemoveAll(delegate(ScheduleAppointment a) { return !fAppointments.Contains(a.MasterAppointment ?? a); });
			Invalidate();
		}

		/// <summary>Raises AddingAppointment; false when a handler cancelled the add.</summary>
		internal bool RaiseAddingAppointment(ScheduleAppointment appointment)
		{
			AddAppointmentEventArgs e = new AddAppointmentEventArgs(appointment);
			if (AddingAppointment != null) AddingAppointment(this, e);
			return !e.Cancel;
		}

		internal void RaiseAppointmentAdded(ScheduleAppointment appointment)
		{
			if (AppointmentAdded != null) AppointmentAdded(this, new AppointmentEventArgs(appointment));
		}

		/// <summary>Adds an appointment as the user does: AddingAppointment may cancel; a bound list gets a new row.</summary>
		public ScheduleAppointment AddNewAppointment(DateTime start, DateTime end, string text, bool allDay)
		{
			ScheduleAppointment appointment = new ScheduleAppointment(start, end, text);
			appointment.AllDayEvent = allDay;
			IBindingList list = fList as IBindingList;
			if (list != null && list.AllowNew)
			{
				fReading = true;
				try
				{
					object row = list.AddNew();
					appointment.DataRow = row;
					SetMember(row, StartTimeMember, start);
					SetMember(row, EndTimeMember, end);
					SetMember(row, TextMember, text);
				}
				finally
				{
					fReading = false;
				}
			}
			if (!RaiseAddingAppointment(appointment))
			{
				if (appointment.DataRow is IEditableObject) ((IEditableObject)appointment.DataRow).CancelEdit();
				return null;
			}
			CopyToRow(appointment);
			fAppointments.AddInternal(appointment);
			SelectAppointment(appointment);
			RaiseAppointmentAdded(appointment);
			Invalidate();
			return appointment;
		}

		/// <summary>Removes an appointment; the user's removals go through RemovingAppointment or RemovingRecurrentAppointment first.</summary>
		internal bool DeleteAppointment(ScheduleAppointment appointment, bool byUser)
		{
			ScheduleAppointment master = appointment.MasterAppointment;
			if (master != null || appointment.RecurrencePattern != null)
			{
				RemovingRecurrentAppointmentEventArgs recurrent = new RemovingRecurrentAppointmentEventArgs(appointment, master ?? appointment);
				if (RemovingRecurrentAppointment != null) RemovingRecurrentAppointment(this, recurrent);
				if (recurrent.Cancel) return false;
				if (master != null && !recurrent.DeleteTheSeries)
				{
					master.RecurrencePattern.Exceptions.Add(appointment.StartTime.Date);
					fSelected.List.Remove(appointment);
					Invalidate();
					return true;
				}
				appointment = master ?? appointment;
			}
			else
			{
				AppointmentCancelEventArgs e = new AppointmentCancelEventArgs(appointment);
				if (RemovingAppointment != null) RemovingAppointment(this, e);
				if (e.Cancel) return false;
			}
			fAppointments.Remove(appointment);
			fSelected.List.Remove(appointment);
			if (appointment.DataRow is DataRowView)
			{
				fReading = true;
				try
				{
					((DataRowView)appointment.DataRow).Delete();
				}
				finally
				{
					fReading = false;
				}
			}
			if (SelectedAppointmentsChanged != null) SelectedAppointmentsChanged(this, EventArgs.Empty);
			Invalidate();
			return true;
		}

		/// <summary>Moves an appointment to a new start, keeping its length, as a drag does.</summary>
		public bool MoveAppointment(ScheduleAppointment appointment, DateTime newStart, bool allDay)
		{
			AppointmentChangeEventArgs change = new AppointmentChangeEventArgs(appointment);
			TimeSpan length = appointment.Duration;
			DateTime oldStart = appointment.StartTime;
			bool oldAllDay = appointment.AllDayEvent;
			appointment.SetTimes(newStart, newStart + length);
			appointment.AllDayEvent = allDay;
			if (AppointmentChanged != null) AppointmentChanged(this, change);
			if (change.Cancel)
			{
				appointment.SetTimes(oldStart, oldStart + length);
				appointment.AllDayEvent = oldAllDay;
				Invalidate();
				return false;
			}
			CopyToRow(appointment);
			if (AppointmentDropped != null) AppointmentDropped(this, new AppointmentEventArgs(appointment));
			Invalidate();
			return true;
		}

		// ---- occurrences ----

		/// <summary>The appointments (and occurrences of recurring ones) that fall in a day, earliest first.</summary>
		public List<ScheduleAppointment> GetAppointments(DateTime date)
		{
			DateTime dayStart = date.Date;
			DateTime dayEnd = dayStart.AddDays(1);
			List<ScheduleAppointment> result = new List<ScheduleAppointment>();
			foreach (ScheduleAppointment appointment in fAppointments)
			{
				if (appointment.RecurrencePattern != null)
				{
					if (appointment.RecurrencePattern.OccursOn(dayStart)) result.Add(Occurrence(appointment, dayStart));
				}
				else if (appointment.Overlaps(dayStart, dayEnd))
				{
					result.Add(appointment);
				}
			}
			result.Sort(delegate(ScheduleAppointment a, ScheduleAppointment b) { return a.StartTime.CompareTo(b.StartTime); });
			return result;
		}

		private Dictionary<string, ScheduleAppointment> fOccurrences = new Dictionary<string, ScheduleAppointment>();

		internal ScheduleAppointment Occurrence(ScheduleAppointment master, DateTime date)
		{
			string key = master.GetHashCode() + "@" + date.Ticks;
			ScheduleAppointment occurrence;
			if (!fOccurrences.TryGetValue(key, out occurrence))
			{
				occurrence = new ScheduleAppointment();
				occurrence.MasterAppointment = master;
				fOccurrences[key] = occurrence;
			}
			DateTime start = date + master.StartTime.TimeOfDay;
			occurrence.SetTimes(start, start + master.Duration);
			occurrence.Text = master.Text;
			occurrence.Description = master.Description;
			occurrence.AllDayEvent = master.AllDayEvent;
			occurrence.Key = master.Key;
			occurrence.DataRow = master.DataRow;
			occurrence.RecurrencePattern = null;
			occurrence.FormatStyle.BackColor = master.FormatStyle.BackColor;
			return occurrence;
		}

		// ---- layout and hit testing ----

		private bool IsMonth
		{
			get { return fView == ScheduleView.Month; }
		}

		private int ContentTop
		{
			get { return HeaderHeight + (ShowAllDayArea ? AllDayHeight : 0); }
		}

		private int ContentWidth
		{
			get { return ClientSize.Width - (fScrollBar.Visible ? fScrollBar.Width : 0); }
		}

		private void UpdateScrollBar()
		{
			if (fScrollBar == null) return;
			bool month = IsMonth;
			fScrollBar.Visible = !month;
			if (month) return;
			int slots = 24 * 60 / IntervalMinutes;
			int visible = Math.Max(1, (ClientSize.Height - ContentTop) / SlotHeight);
			fScrollBar.Maximum = Math.Max(0, slots - 1);
			fScrollBar.LargeChange = Math.Max(1, visible);
			int first = (int)(fFirstVisibleTime.TotalMinutes / IntervalMinutes);
			fScrollBar.Value = Math.Max(0, Math.Min(first, Math.Max(0, slots - visible)));
		}

		private Rectangle DayColumn(int index, int count)
		{
			int width = Math.Max(1, (ContentWidth - RulerWidth) / Math.Max(count, 1));
			return new Rectangle(RulerWidth + index * width, 0, width, ClientSize.Height);
		}

		private Rectangle MonthCell(int index)
		{
			int width = Math.Max(1, ContentWidth / 7);
			int height = Math.Max(1, (ClientSize.Height - HeaderHeight) / 6);
			return new Rectangle((index % 7) * width, HeaderHeight + (index / 7) * height, width, height);
		}

		private int DayIndexAt(int x, out List<DateTime> days)
		{
			days = VisibleDates;
			for (int i = 0; i < days.Count; i++)
			{
				Rectangle column = DayColumn(i, days.Count);
				if (x >= column.Left && x < column.Right) return i;
			}
			return -1;
		}

		public HitTest HitTest(int x, int y)
		{
			if (!ClientRectangle.Contains(x, y)) return Janus.Windows.Schedule.HitTest.Nothing;
			if (IsMonth) return y < HeaderHeight ? Janus.Windows.Schedule.HitTest.DayHeaders : Janus.Windows.Schedule.HitTest.ContentArea;
			if (x < RulerWidth) return y < ContentTop ? Janus.Windows.Schedule.HitTest.Nothing : Janus.Windows.Schedule.HitTest.TimeNavigator;
			if (y < HeaderHeight) return Janus.Windows.Schedule.HitTest.DayHeaders;
			if (y < ContentTop) return Janus.Windows.Schedule.HitTest.AllDayArea;
			return Janus.Windows.Schedule.HitTest.ContentArea;
		}

		/// <summary>The date and time under a point (the slot's start; the day's midnight in headers, the all-day area and month cells).</summary>
		public DateTime GetDateTimeAt(Point point)
		{
			if (IsMonth)
			{
				List<DateTime> monthDays = VisibleDates;
				for (int i = 0; i < monthDays.Count; i++)
				{
					if (MonthCell(i).Contains(point)) return monthDays[i];
				}
				return fDate;
			}
			List<DateTime> days;
			int index = DayIndexAt(point.X, out days);
			if (index < 0) index = 0;
			DateTime day = days[Math.Min(index, days.Count - 1)];
			if (point.Y < ContentTop) return day;
			int slot = (point.Y - ContentTop) / SlotHeight;
			return day + fFirstVisibleTime + TimeSpan.FromMinutes(slot * IntervalMinutes);
		}

		public DateTime GetDateTimeAt(int x, int y)
		{
			return GetDateTimeAt(new Point(x, y));
		}

		public ScheduleAppointment GetAppointmentAt(int x, int y)
		{
			foreach (KeyValuePair<ScheduleAppointment, Rectangle> pair in AppointmentBounds())
			{
				if (pair.Value.Contains(x, y)) return pair.Key;
			}
			return null;
		}

		public ScheduleAppointment GetAppointmentAt(Point point)
		{
			return GetAppointmentAt(point.X, point.Y);
		}

		/// <summary>Where each shown appointment is drawn.</summary>
		private List<KeyValuePair<ScheduleAppointment, Rectangle>> AppointmentBounds()
		{
			List<KeyValuePair<ScheduleAppointment, Rectangle>> bounds = new List<KeyValuePair<ScheduleAppointment, Rectangle>>();
			List<DateTime> days = VisibleDates;
			if (IsMonth)
			{
				for (int i = 0; i < days.Count; i++)
				{
					Rectangle cell = MonthCell(i);
					int y = cell.Y + 16;
					foreach (ScheduleAppointment appointment in GetAppointments(days[i]))
					{
						if (y + 15 > cell.Bottom) break;
						bounds.Add(new KeyValuePair<ScheduleAppointment, Rectangle>(appointment, new Rectangle(cell.X + 2, y, cell.Width - 4, 15)));
						y += 16;
					}
				}
				return bounds;
			}
			double minuteHeight = (double)SlotHeight / IntervalMinutes;
			for (int i = 0; i < days.Count; i++)
			{
				Rectangle column = DayColumn(i, days.Count);
				int allDayX = column.X + 2;
				List<ScheduleAppointment> timed = new List<ScheduleAppointment>();
				foreach (ScheduleAppointment appointment in GetAppointments(days[i]))
				{
					bool allDay = appointment.AllDayEvent || appointment.Duration.TotalHours >= 24;
					if (allDay)
					{
						if (ShowAllDayArea)
						{
							bounds.Add(new KeyValuePair<ScheduleAppointment, Rectangle>(appointment, new Rectangle(allDayX, HeaderHeight + 2, Math.Max(10, column.Width - 4), AllDayHeight - 4)));
						}
						continue;
					}
					timed.Add(appointment);
				}
				// Appointments that overlap in time share the day's width side by side.
				List<DateTime> laneEnds = new List<DateTime>();
				int[] lanes = new int[timed.Count];
				for (int j = 0; j < timed.Count; j++)
				{
					int lane = laneEnds.FindIndex(delegate(DateTime end) { return end <= timed[j].StartTime; });
					if (lane < 0)
					{
						lane = laneEnds.Count;
						laneEnds.Add(timed[j].EndTime);
					}
					else
					{
						laneEnds[lane] = timed[j].EndTime;
					}
					lanes[j] = lane;
				}
				for (int j = 0; j < timed.Count; j++)
				{
					ScheduleAppointment appointment = timed[j];
					DateTime start = appointment.StartTime < days[i] ? days[i] : appointment.StartTime;
					DateTime end = appointment.EndTime > days[i].AddDays(1) ? days[i].AddDays(1) : appointment.EndTime;
					double top = ((start - days[i]) - fFirstVisibleTime).TotalMinutes * minuteHeight;
					double height = Math.Max(SlotHeight, (end - start).TotalMinutes * minuteHeight);
					int width = Math.Max(8, (column.Width - 8) / laneEnds.Count);
					Rectangle box = new Rectangle(column.X + 4 + lanes[j] * width, ContentTop + (int)top, width - 2, (int)height - 1);
					if (box.Bottom > ContentTop && box.Top < ClientSize.Height) bounds.Add(new KeyValuePair<ScheduleAppointment, Rectangle>(appointment, box));
				}
			}
			return bounds;
		}

		// ---- drawing ----

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			List<DateTime> days = VisibleDates;
			string format = string.IsNullOrEmpty(CustomDateFormat) ? "ddd d" : CustomDateFormat;
			if (IsMonth)
			{
				for (int i = 0; i < 7; i++)
				{
					Rectangle header = new Rectangle(MonthCell(i).X, 0, MonthCell(i).Width, HeaderHeight);
					ControlPaint.DrawButton(g, header, ButtonState.Flat);
					TextRenderer.DrawText(g, days[i].ToString("dddd"), Font, header, SystemColors.ControlText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
				}
				for (int i = 0; i < days.Count; i++)
				{
					Rectangle cell = MonthCell(i);
					if (days[i] >= fSelectionStart.Date && days[i] < (fSelectionEnd > fSelectionStart.Date ? fSelectionEnd : fSelectionStart.Date.AddDays(1)) && fSelected.Count == 0) g.FillRectangle(SystemBrushes.ControlLight, cell);
					g.DrawRectangle(SystemPens.ControlDark, cell);
					Color dayColor = days[i].Month == fDate.Month ? SystemColors.ControlText : SystemColors.GrayText;
					TextRenderer.DrawText(g, days[i].Day == 1 ? days[i].ToString("MMM d") : days[i].Day.ToString(), Font, new Rectangle(cell.X + 2, cell.Y + 1, cell.Width - 4, 14), dayColor, TextFormatFlags.Left);
				}
			}
			else
			{
				DrawDayViews(g, days, format);
			}
			foreach (KeyValuePair<ScheduleAppointment, Rectangle> pair in AppointmentBounds())
			{
				DrawAppointment(g, pair.Key, pair.Value);
			}
		}

		private void DrawDayViews(Graphics g, List<DateTime> days, string format)
		{
			int slots = Math.Max(1, (ClientSize.Height - ContentTop) / SlotHeight + 1);
			for (int s = 0; s < slots; s++)
			{
				TimeSpan time = fFirstVisibleTime + TimeSpan.FromMinutes(s * IntervalMinutes);
				int y = ContentTop + s * SlotHeight;
				if (time.TotalMinutes % 60 == 0 && time.TotalHours < 24)
				{
					DateTime label = DateTime.Today + time;
					string text = TimeFormat == TimeFormat.Hours24 ? label.ToString("HH:mm") : label.ToString("h tt");
					TextRenderer.DrawText(g, text, Font, new Rectangle(0, y, RulerWidth - 4, SlotHeight), SystemColors.ControlText, TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
				}
			}
			for (int i = 0; i < days.Count; i++)
			{
				Rectangle column = DayColumn(i, days.Count);
				for (int s = 0; s < slots; s++)
				{
					TimeSpan time = fFirstVisibleTime + TimeSpan.FromMinutes(s * IntervalMinutes);
					Rectangle slot = new Rectangle(column.X, ContentTop + s * SlotHeight, column.Width, SlotHeight);
					DateTime slotStart = days[i] + time;
					bool work = time >= WorkStartTime && time < WorkEndTime && (fWorkWeek & RecurrencePattern.ToFlag(days[i].DayOfWeek)) != 0;
					bool selected = fSelected.Count == 0 && slotStart >= fSelectionStart && slotStart < fSelectionEnd;
					Brush brush = selected ? SystemBrushes.Highlight : (work ? Brushes.White : SystemBrushes.Info);
					g.FillRectangle(brush, slot);
					g.DrawLine(SystemPens.ControlLight, slot.Left, slot.Bottom - 1, slot.Right, slot.Bottom - 1);
				}
				g.DrawLine(SystemPens.ControlDark, column.Left, 0, column.Left, ClientSize.Height);
				Rectangle header = new Rectangle(column.X, 0, column.Width, HeaderHeight);
				ControlPaint.DrawButton(g, header, ButtonState.Flat);
				TextRenderer.DrawText(g, days[i].ToString(format), Font, header, days[i] == DateTime.Today ? Color.DarkOrange : SystemColors.ControlText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
				if (ShowAllDayArea)
				{
					g.FillRectangle(SystemBrushes.ControlLight, new Rectangle(column.X, HeaderHeight, column.Width, AllDayHeight));
				}
				if (HighlightCurrentTime == TriState.True && days[i] == DateTime.Today)
				{
					double minutes = (DateTime.Now.TimeOfDay - fFirstVisibleTime).TotalMinutes;
					int y = ContentTop + (int)(minutes * SlotHeight / IntervalMinutes);
					if (y > ContentTop) g.DrawLine(Pens.DarkOrange, column.Left, y, column.Right, y);
				}
			}
		}

		private void DrawAppointment(Graphics g, ScheduleAppointment appointment, Rectangle box)
		{
			bool selected = fSelected.Contains(appointment);
			Color back = appointment.FormatStyle.BackColor.IsEmpty ? Color.White : appointment.FormatStyle.BackColor;
			using (SolidBrush brush = new SolidBrush(back)) g.FillRectangle(brush, box);
			g.DrawRectangle(selected ? Pens.Black : SystemPens.ControlDarkDark, box);
			if (selected) g.DrawRectangle(Pens.Black, Rectangle.Inflate(box, -1, -1));
			string text = appointment.Text;
			if (ShowTimeHintOnAppointments == TimeHintOnAppointments.Always && !appointment.AllDayEvent)
			{
				text = appointment.StartTime.ToString(TimeFormat == TimeFormat.Hours24 ? "HH:mm" : "h:mm tt") + " " + text;
			}
			if (!string.IsNullOrEmpty(appointment.Description)) text += " (" + appointment.Description + ")";
			TextRenderer.DrawText(g, text, Font, Rectangle.Inflate(box, -3, -1), appointment.FormatStyle.ForeColor.IsEmpty ? Color.Black : appointment.FormatStyle.ForeColor, TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
		}

		// ---- input ----

		private void SelectAppointment(ScheduleAppointment appointment)
		{
			if (fSelected.Count == 1 && fSelected[0] == appointment) return;
			fSelected.List.Clear();
			if (appointment != null) fSelected.List.Add(appointment);
			if (SelectedAppointmentsChanged != null) SelectedAppointmentsChanged(this, EventArgs.Empty);
			Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			Focus();
			base.OnMouseDown(e);
			ScheduleAppointment appointment = GetAppointmentAt(e.X, e.Y);
			if (appointment != null)
			{
				if ((Control.ModifierKeys & Keys.Control) != 0 && e.Button == MouseButtons.Left)
				{
					if (!fSelected.List.Remove(appointment)) fSelected.List.Add(appointment);
					if (SelectedAppointmentsChanged != null) SelectedAppointmentsChanged(this, EventArgs.Empty);
					Invalidate();
				}
				else if (!fSelected.Contains(appointment))
				{
					SelectAppointment(appointment);
				}
				if (e.Button == MouseButtons.Left)
				{
					fDragAppointment = appointment;
					fDragStart = e.Location;
				}
				return;
			}
			SelectAppointment(null);
			if (HitTest(e.X, e.Y) == Janus.Windows.Schedule.HitTest.ContentArea || HitTest(e.X, e.Y) == Janus.Windows.Schedule.HitTest.AllDayArea || HitTest(e.X, e.Y) == Janus.Windows.Schedule.HitTest.DayHeaders)
			{
				DateTime at = GetDateTimeAt(e.Location);
				bool wholeDay = IsMonth || e.Y < ContentTop;
				fSelectionStart = at;
				fSelectionEnd = wholeDay ? at.Date.AddDays(1) : at.AddMinutes(IntervalMinutes);
				if (fDate != at.Date && !IsMonth) fDate = at.Date;
				if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
				Invalidate();
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (fDragAppointment == null || e.Button != MouseButtons.Left) return;
			if (!fDragging)
			{
				Size drag = SystemInformation.DragSize;
				if (Math.Abs(e.X - fDragStart.X) < drag.Width && Math.Abs(e.Y - fDragStart.Y) < drag.Height) return;
				AppointmentDragEventArgs start = new AppointmentDragEventArgs(fDragAppointment);
				if (AppointmentDrag != null) AppointmentDrag(this, start);
				if (start.Cancel)
				{
					fDragAppointment = null;
					return;
				}
				fDragging = true;
				Cursor = Cursors.SizeAll;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			ScheduleAppointment appointment = fDragAppointment;
			bool dragging = fDragging;
			fDragAppointment = null;
			fDragging = false;
			Cursor = Cursors.Default;
			if (!dragging || appointment == null || !ClientRectangle.Contains(e.Location)) return;
			DateTime target = GetDateTimeAt(e.Location);
			bool allDay = IsMonth ? appointment.AllDayEvent : e.Y < ContentTop;
			DateTime newStart = IsMonth ? target.Date + appointment.StartTime.TimeOfDay : (allDay ? target.Date : target);
			ScheduleAppointment moved = appointment.MasterAppointment ?? appointment;
			if (appointment.MasterAppointment != null) newStart = moved.StartTime + (newStart - appointment.StartTime);
			MoveAppointment(moved, newStart, allDay);
		}

		protected override void OnDoubleClick(EventArgs e)
		{
			Point point = PointToClient(Control.MousePosition);
			ScheduleAppointment appointment = GetAppointmentAt(point.X, point.Y);
			if (appointment != null)
			{
				if (AppointmentDoubleClick != null) AppointmentDoubleClick(this, new AppointmentEventArgs(appointment));
				return;
			}
			base.OnDoubleClick(e);
			if (AddNewMode == AddNewMode.Automatic && HitTest(point.X, point.Y) != Janus.Windows.Schedule.HitTest.Nothing)
			{
				AddNewAppointment(fSelectionStart, fSelectionEnd, "", IsMonth || point.Y < ContentTop);
			}
		}

		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Handled) return;
			if (e.KeyCode == Keys.Delete && AllowDelete && fSelected.Count > 0)
			{
				foreach (ScheduleAppointment appointment in new List<ScheduleAppointment>(fSelected.List)) DeleteAppointment(appointment, true);
				e.Handled = true;
			}
			else if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
			{
				Date = fDate.AddDays(e.KeyCode == Keys.Left ? -1 : 1);
				e.Handled = true;
			}
			else if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
			{
				FirstVisibleTime = fFirstVisibleTime + TimeSpan.FromMinutes((e.KeyCode == Keys.Up ? -1 : 1) * IntervalMinutes);
				e.Handled = true;
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			if (!IsMonth) FirstVisibleTime = fFirstVisibleTime + TimeSpan.FromMinutes(-Math.Sign(e.Delta) * 3 * IntervalMinutes);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			UpdateScrollBar();
		}

		// ---- layout files ----

		/// <summary>Writes the view settings (view, interval, time format, first visible time, work hours) as text lines.</summary>
		public void SaveLayoutFile(Stream stream)
		{
			StreamWriter writer = new StreamWriter(stream, Encoding.UTF8);
			writer.WriteLine("View=" + fView);
			writer.WriteLine("Interval=" + fInterval);
			writer.WriteLine("TimeFormat=" + TimeFormat);
			writer.WriteLine("FirstVisibleTime=" + fFirstVisibleTime);
			writer.WriteLine("WorkStartTime=" + WorkStartTime);
			writer.WriteLine("WorkEndTime=" + WorkEndTime);
			writer.Flush();
		}

		public void LoadLayoutFile(Stream stream)
		{
			StreamReader reader = new StreamReader(stream, Encoding.UTF8);
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				int equals = line.IndexOf('=');
				if (equals < 0) continue;
				string name = line.Substring(0, equals);
				string value = line.Substring(equals + 1);
				try
				{
					switch (name)
					{
						case "View": View = (ScheduleView)Enum.Parse(typeof(ScheduleView), value); break;
						case "Interval": Interval = (Interval)Enum.Parse(typeof(Interval), value); break;
						case "TimeFormat": TimeFormat = (TimeFormat)Enum.Parse(typeof(TimeFormat), value); break;
						case "FirstVisibleTime": FirstVisibleTime = TimeSpan.Parse(value); break;
						case "WorkStartTime": WorkStartTime = TimeSpan.Parse(value); break;
						case "WorkEndTime": WorkEndTime = TimeSpan.Parse(value); break;
					}
				}
				catch (FormatException)
				{
				}
				catch (ArgumentException)
				{
				}
			}
			Invalidate();
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
			UpdateScrollBar();
		}
	}

	/// <summary>The days a chosen-days view shows; changing them redraws the schedule.</summary>
	public class DateCollection : System.Collections.ObjectModel.Collection<DateTime>
	{
		private Schedule fSchedule;

		internal DateCollection(Schedule schedule)
		{
			fSchedule = schedule;
		}

		protected override void InsertItem(int index, DateTime item)
		{
			base.InsertItem(index, item);
			fSchedule.OnDatesChanged();
		}

		protected override void SetItem(int index, DateTime item)
		{
			base.SetItem(index, item);
			fSchedule.OnDatesChanged();
		}

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			fSchedule.OnDatesChanged();
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			fSchedule.OnDatesChanged();
		}
	}
}
