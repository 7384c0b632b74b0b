/*
 * Stand-in for Janus.Windows.CalendarCombo: a date (or time) box that drops down a month calendar.
 * Picking a day sets Value (keeping the time of day), closes the drop-down and raises CloseUp; the
 * null button makes the date empty (IsNullDate) where Nullable allows it. Up/down buttons step the
 * value by a day, or by half an hour in the time formats. Text shows the value in DateFormat and,
 * when set, is parsed back into Value.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Janus.Windows.CalendarCombo
{
	/// <summary>
	/// Date formats, plus a date box whose drop-down month calendar allows one selected day.
	/// Setting Value clears the null state, refreshes the box and raises ValueChanged when the date
	/// differed or was empty; IsNullDate raises it only when it changes. The box text goes back
	/// through Text on Enter or on leaving the box, and fUpdatingText keeps the control's own
	/// refresh from being parsed. Empty text empties a Nullable date and otherwise restores the
	/// shown value, as text that fails to parse always does. The up-down bar rests at 1: moving it
	/// to 0 steps forward and to 2 steps back. Each drop-down is a new ToolStripDropDown, and
	/// closing it clears fPopup and raises CloseUp.
	/// </summary>
	public enum DateFormat
	{
		Short,
		Long,
		Time,
		Custom,
		CustomShortTime
	}

	/// <summary>The month calendar that a CalendarCombo drops down.</summary>
	public class DropDownCalendar : MonthCalendar
	{
		public DropDownCalendar()
		{
			MaxSelectionCount = 1;
		}

		public DateTime FirstMonth { get; set; }
	}

	public class CalendarCombo : UserControl, ISupportInitialize
	{
		private TextBox fBox = new TextBox();
		private Button fDropButton = new Button();
		private Button fNullButton = new Button();
		private VScrollBar fUpDown = new VScrollBar();
		private DropDownCalendar fCalendar = new DropDownCalendar();
		private ToolStripDropDown fPopup;
		private DateTime fValue = DateTime.Today;
		private bool fIsNullDate;
		private DateFormat fDateFormat = DateFormat.Short;
		private string fCustomFormat = "";
		private bool fShowDropDown = true;
		private bool fShowUpDown;
		private bool fUpdatingText;

		public CalendarCombo()
		{
			Size = new Size(120, 20);
			fBox.BorderStyle = BorderStyle.FixedSingle;
			fBox.Dock = DockStyle.Fill;
			fBox.Leave += delegate { ParseText(); };
			fBox.KeyDown += delegate(object s, KeyEventArgs e)
			{
				if (e.KeyCode == Keys.Enter) ParseText();
				else if (e.KeyCode == Keys.Down && e.Alt) DroppedDown = true;
				OnKeyDown(e);
			};
			fDropButton.Text = "v";
			fDropButton.Width = 18;
			fDropButton.Dock = DockStyle.Right;
			fDropButton.FlatStyle = FlatStyle.Flat;
			fDropButton.Click += delegate { DroppedDown = !DroppedDown; };
			fNullButton.Text = "x";
			fNullButton.Width = 16;
			fNullButton.Dock = DockStyle.Right;
			fNullButton.FlatStyle = FlatStyle.Flat;
			fNullButton.Visible = false;
			fNullButton.Click += delegate { if (Nullable) IsNullDate = true; };
			fUpDown.Width = 16;
			fUpDown.Dock = DockStyle.Right;
			fUpDown.Minimum = 0;
			fUpDown.Maximum = 2;
			fUpDown.LargeChange = 1;
			fUpDown.Value = 1;
			fUpDown.Visible = false;
			fUpDown.Scroll += UpDown_Scroll;
			fCalendar.DateSelected += delegate(object s, DateRangeEventArgs e) { PickDate(e.Start); };
			Controls.Add(fBox);
			Controls.Add(fNullButton);
			Controls.Add(fDropButton);
			Controls.Add(fUpDown);
			ShowText();
		}

		public event EventHandler ValueChanged;
		public event EventHandler CloseUp;
		public event EventHandler DropDown;

		public DropDownCalendar DropDownCalendar
		{
			get { return fCalendar; }
		}

		public bool Nullable { get; set; }

		public DateTime Value
		{
			get { return fValue; }
			set
			{
				bool changed = value != fValue || fIsNullDate;
				fValue = value;
				fIsNullDate = false;
				ShowText();
				if (changed && ValueChanged != null) ValueChanged(this, EventArgs.Empty);
			}
		}

		public bool IsNullDate
		{
			get { return fIsNullDate; }
			set
			{
				if (fIsNullDate == value) return;
				fIsNullDate = value;
				ShowText();
				if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
			}
		}

		public DateFormat DateFormat
		{
			get { return fDateFormat; }
			set { fDateFormat = value; ShowText(); }
		}

		public string CustomFormat
		{
			get { return fCustomFormat; }
			set { fCustomFormat = value ?? ""; ShowText(); }
		}

		public bool ShowDropDown
		{
			get { return fShowDropDown; }
			set { fShowDropDown = value; fDropButton.Visible = value; }
		}

		public bool ShowNullButton
		{
			get { return fNullButton.Visible; }
			set { fNullButton.Visible = value; }
		}

		public bool ShowUpDown
		{
			get { return fShowUpDown; }
			set { fShowUpDown = value; fUpDown.Visible = value; }
		}

		public bool ReadOnly
		{
			get { return fBox.ReadOnly; }
			set { fBox.ReadOnly = value; }
		}

		private bool IsTimeFormat
		{
			get { return fDateFormat == DateFormat.Time || fDateFormat == DateFormat.CustomShortTime; }
		}

		private string FormatString
		{
			get
			{
				switch (fDateFormat)
				{
					case DateFormat.Long:
						return CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern;
					case DateFormat.Time:
						return CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
					case DateFormat.Custom:
					case DateFormat.CustomShortTime:
						if (fCustomFormat.Length > 0) return fCustomFormat;
						return fDateFormat == DateFormat.CustomShortTime ? CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern : CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
					default:
						return CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
				}
			}
		}

		private void ShowText()
		{
			fUpdatingText = true;
			fBox.Text = fIsNullDate ? "" : fValue.ToString(FormatString);
			fUpdatingText = false;
		}

		public override string Text
		{
			get { return fBox.Text; }
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					if (Nullable) IsNullDate = true;
					else ShowText();
					return;
				}
				DateTime parsed;
				if (DateTime.TryParse(value, out parsed)) Value = parsed;
				else ShowText();
			}
		}

		private void ParseText()
		{
			if (fUpdatingText) return;
			Text = fBox.Text;
		}

		private void UpDown_Scroll(object sender, ScrollEventArgs e)
		{
			int step = fUpDown.Value < 1 ? 1 : (fUpDown.Value > 1 ? -1 : 0);
			fUpDown.Value = 1;
			if (step == 0) return;
			Value = IsTimeFormat ? fValue.AddMinutes(30 * step) : fValue.AddDays(step);
		}

		public bool DroppedDown
		{
			get { return fPopup != null && fPopup.Visible; }
			set
			{
				if (value == DroppedDown) return;
				if (!value)
				{
					ClosePopup();
					return;
				}
				fCalendar.SetDate(fIsNullDate ? (fCalendar.FirstMonth == DateTime.MinValue ? DateTime.Today : DateTime.Today) : fValue);
				fPopup = new ToolStripDropDown();
				ToolStripControlHost host = new ToolStripControlHost(fCalendar);
				fPopup.Items.Add(host);
				fPopup.Closed += delegate
				{
					fPopup = null;
					if (CloseUp != null) CloseUp(this, EventArgs.Empty);
				};
				if (DropDown != null) DropDown(this, EventArgs.Empty);
				fPopup.Show(this, new Point(0, Height));
			}
		}

		/// <summary>Takes a day picked in the drop-down, as a click on it does.</summary>
		public void PickDate(DateTime date)
		{
			Value = date.Date + (fIsNullDate ? TimeSpan.Zero : fValue.TimeOfDay);
			ClosePopup();
		}

		/// <summary>Closes the drop-down; its Closed event raises CloseUp.</summary>
		private void ClosePopup()
		{
			if (fPopup != null) fPopup.Close();
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}
	}
}
