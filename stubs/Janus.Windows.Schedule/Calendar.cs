/*
 * Stand-in for Janus.Windows.Schedule.Calendar: a month calendar drawn plainly. It shows the month
 * of FirstMonth as six weeks starting on FirstDayOfWeek, with arrows to page months. Clicking a day
 * sets CurrentDate (raising CurrentDateChanged) and, when a Schedule is linked, shows that day (or
 * its week with the Week selection style) in the schedule; paging raises DatesChanged. A linked
 * schedule's own moves (its Date set, MoveNext, MovePrevious) move the calendar to its date too.
 * MinDate and MaxDate are the first and last dates shown.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Janus.Windows.Schedule
{
	public class Calendar : Control, ISupportInitialize
	{
		private const int HeaderHeight = 20;
		private const int DayHeaderHeight = 16;

		private DateTime fCurrentDate = DateTime.Today;
		private DateTime fFirstMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
		private CalendarDayOfWeek fFirstDayOfWeek = CalendarDayOfWeek.Sunday;
		private FormatStyle fHeadersFormatStyle = new FormatStyle();
		private FormatStyle fDaysHeadersFormatStyle = new FormatStyle();
		private FormatStyle fSelectedFormatStyle = new FormatStyle();
		private FormatStyle fDaysFormatStyle = new FormatStyle();
		private Schedule fSchedule;

		public Calendar()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			BackColor = SystemColors.Window;
			Size = new Size(180, 150);
			ShowTrailingDays = true;
			UseThemes = true;
		}

		public FormatStyle HeadersFormatStyle { get { return fHeadersFormatStyle; } }
		public FormatStyle DaysHeadersFormatStyle { get { return fDaysHeadersFormatStyle; } }
		public FormatStyle SelectedFormatStyle { get { return fSelectedFormatStyle; } }
		public FormatStyle DaysFormatStyle { get { return fDaysFormatStyle; } }
		public bool UseThemes { get; set; }
		public Appearance HeaderAppearance { get; set; }
		public bool UseMonthSelector { get; set; }
		public bool ShowTrailingDays { get; set; }
		public CalendarSelectionStyle SelectionStyle { get; set; }
		public VisualStyle VisualStyle { get; set; }

		public event EventHandler CurrentDateChanged;
		public event EventHandler DatesChanged;

		public DateTime CurrentDate
		{
			get { return fCurrentDate; }
			set { SetCurrentDate(value, true); }
		}

		private void SetCurrentDate(DateTime value, bool showInSchedule)
		{
			DateTime date = value.Date;
			if (date < MinDate || date > MaxDate) SetFirstMonth(date);
			if (date == fCurrentDate) return;
			fCurrentDate = date;
			if (showInSchedule) ShowInSchedule();
			Invalidate();
			if (CurrentDateChanged != null) CurrentDateChanged(this, EventArgs.Empty);
		}

		public DateTime FirstMonth
		{
			get { return fFirstMonth; }
			set { SetFirstMonth(value); }
		}

		private void SetFirstMonth(DateTime value)
		{
			DateTime month = new DateTime(value.Year, value.Month, 1);
			if (month == fFirstMonth) return;
			fFirstMonth = month;
			Invalidate();
			if (DatesChanged != null) DatesChanged(this, EventArgs.Empty);
		}

		public CalendarDayOfWeek FirstDayOfWeek
		{
			get { return fFirstDayOfWeek; }
			set { fFirstDayOfWeek = value; Invalidate(); }
		}

		/// <summary>The schedule that shows the day (or week) picked here.</summary>
		public Schedule Schedule
		{
			get { return fSchedule; }
			set
			{
				if (fSchedule != null) fSchedule.DatesChanged -= new EventHandler(Schedule_DatesChanged);
				fSchedule = value;
				ShowInSchedule();
				if (fSchedule != null) fSchedule.DatesChanged += new EventHandler(Schedule_DatesChanged);
			}
		}

		/// <summary>The schedule went to another date itself: the calendar shows it, leaving the schedule's view as it is.</summary>
		private void Schedule_DatesChanged(object sender, EventArgs e)
		{
			SetCurrentDate(fSchedule.Date, false);
		}

		private void ShowInSchedule()
		{
			if (fSchedule == null) return;
			// The date first: the schedule reports each change back (Schedule_DatesChanged).
			fSchedule.Date = fCurrentDate;
			if (SelectionStyle == CalendarSelectionStyle.Week && fSchedule.View == ScheduleView.Day) fSchedule.View = ScheduleView.Week;
		}

		/// <summary>The first date shown (the start of the week holding the 1st of FirstMonth).</summary>
		public DateTime MinDate
		{
			get
			{
				int offset = ((int)fFirstMonth.DayOfWeek - (int)fFirstDayOfWeek + 7) % 7;
				return fFirstMonth.AddDays(-offset);
			}
		}

		public DateTime MaxDate
		{
			get { return MinDate.AddDays(41); }
		}

		private Rectangle DayCell(int index)
		{
			int width = Math.Max(1, ClientSize.Width / 7);
			int height = Math.Max(1, (ClientSize.Height - HeaderHeight - DayHeaderHeight) / 6);
			return new Rectangle((index % 7) * width, HeaderHeight + DayHeaderHeight + (index / 7) * height, width, height);
		}

		/// <summary>The date under a point, or DateTime.MinValue where there is none.</summary>
		public DateTime GetDateAt(int x, int y)
		{
			for (int i = 0; i < 42; i++)
			{
				if (DayCell(i).Contains(x, y)) return MinDate.AddDays(i);
			}
			return DateTime.MinValue;
		}

		public DateTime GetDateAt(Point point)
		{
			return GetDateAt(point.X, point.Y);
		}

		private static Color Or(Color color, Color fallback)
		{
			return color.IsEmpty ? fallback : color;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			Rectangle header = new Rectangle(0, 0, ClientSize.Width, HeaderHeight);
			using (SolidBrush brush = new SolidBrush(Or(fHeadersFormatStyle.BackColor, SystemColors.Control))) g.FillRectangle(brush, header);
			Color headerText = Or(fHeadersFormatStyle.ForeColor, SystemColors.ControlText);
			TextRenderer.DrawText(g, fFirstMonth.ToString("MMMM yyyy"), Font, header, headerText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
			TextRenderer.DrawText(g, "<", Font, new Rectangle(0, 0, 20, HeaderHeight), headerText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
			TextRenderer.DrawText(g, ">", Font, new Rectangle(ClientSize.Width - 20, 0, 20, HeaderHeight), headerText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
			DateTime first = MinDate;
			for (int i = 0; i < 7; i++)
			{
				Rectangle cell = DayCell(i);
				Rectangle dayHeader = new Rectangle(cell.X, HeaderHeight, cell.Width, DayHeaderHeight);
				TextRenderer.DrawText(g, first.AddDays(i).ToString("ddd").Substring(0, 2), Font, dayHeader, Or(fDaysHeadersFormatStyle.ForeColor, SystemColors.ControlText), TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
			}
			DateTime weekStart = fCurrentDate.AddDays(-(((int)fCurrentDate.DayOfWeek - (int)fFirstDayOfWeek + 7) % 7));
			for (int i = 0; i < 42; i++)
			{
				DateTime day = first.AddDays(i);
				bool trailing = day.Month != fFirstMonth.Month;
				if (trailing && !ShowTrailingDays) continue;
				Rectangle cell = DayCell(i);
				bool selected = SelectionStyle == CalendarSelectionStyle.Week ? day >= weekStart && day < weekStart.AddDays(7) : day == fCurrentDate;
				if (selected)
				{
					using (SolidBrush brush = new SolidBrush(Or(fSelectedFormatStyle.BackColor, SystemColors.Highlight))) g.FillRectangle(brush, cell);
				}
				Color fore = trailing ? SystemColors.GrayText : (selected ? Or(fSelectedFormatStyle.ForeColor, SystemColors.HighlightText) : Or(fDaysFormatStyle.ForeColor, SystemColors.ControlText));
				TextRenderer.DrawText(g, day.Day.ToString(), Font, cell, fore, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
				if (day == DateTime.Today) g.DrawRectangle(Pens.DarkOrange, cell.X, cell.Y, cell.Width - 1, cell.Height - 1);
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button != MouseButtons.Left) return;
			if (e.Y < HeaderHeight)
			{
				if (e.X < 20) FirstMonth = fFirstMonth.AddMonths(-1);
				else if (e.X > ClientSize.Width - 20) FirstMonth = fFirstMonth.AddMonths(1);
				return;
			}
			DateTime date = GetDateAt(e.X, e.Y);
			if (date != DateTime.MinValue) CurrentDate = date;
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}
	}
}
