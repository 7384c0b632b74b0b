/*
 * Fills a row of labels with one date's calendar figures and colors the day number by whether that
 * date is today. Load shows today, and callers push other dates through the write-only
 * ChangeDateAndColor, which relabels and then recolors.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WeeklyPlanning
{
    public partial class usrCalendar : UserControl
	{
		public usrCalendar()
		{
			InitializeComponent();
		}

		public System.DateTime ChangeDateAndColor
		{
			set
			{
                LabelsChangeDate(value);
                // Follows LabelsChangeDate, which always paints the day orange, so this choice
                // wins; any value with a time of day turns gray.
                if (value != DateTime.Now.Date)
                {
                    lblPresentDateDay.ForeColor = System.Drawing.Color.DarkGray;
                }
                else
                {
                    lblPresentDateDay.ForeColor = System.Drawing.Color.DarkOrange;
                }
			}
		}

        private void usrCalendar_Load(object sender, System.EventArgs e)
		{
            LabelsChangeDate(DateTime.Now);
            ChangeDateAndColor = DateTime.Now.Date;
		}

		private void LabelsChangeDate(System.DateTime dtCurrentDate)
		{
			lblDateDay.Text = dtCurrentDate.DayOfYear.ToString() + this._DateSuffix(dtCurrentDate.DayOfYear) + " day";

			if (System.DateTime.IsLeapYear(dtCurrentDate.Year))
			{
				// Day 149 of a common year leaves 365 - 149 = 216.
				lblRemDays.Text = (366 - dtCurrentDate.DayOfYear).ToString() + " Days Left";
			}
			else
			{
				lblRemDays.Text = (365 - dtCurrentDate.DayOfYear).ToString() + " Days Left";
			}
			// Day 149 gives 148 / 7 = 21, plus 1, week 22.
			lblWeek.Text = "Week " + (((dtCurrentDate.DayOfYear - 1) / 7) + 1).ToString();
			// Tuesday becomes "Tu".
			lblPresentDateMonth.Text = dtCurrentDate.DayOfWeek.ToString().Substring(0, 2);
			lblPresentDateDay.Text = dtCurrentDate.Day.ToString();
			lblMonth.Text = dtCurrentDate.ToString("MMM yyyy");
			lblPresentDateDay.ForeColor = System.Drawing.Color.FromArgb(247, 144, 30);
		}


		/// <summary>
		/// Suffix follows the last digit, except numbers ending 11 to 13: 22 gives "nd", 112 gives
		/// "th", 123 gives "rd".
		/// </summary>
		private string _DateSuffix(int Day)
		{
			object Digits;
			object LastDigit;

			if (Day.Equals(11) || Day.Equals(12) || Day.Equals(13))
			{
				return "th";
			}
			else
			{
				Digits = Day.ToString().Length;
				if (Digits.Equals(2))
				{
					Day = Day % 10;
				}
				else
				{
					Digits = Day.ToString().Length;
					if (Digits.Equals(3))
					{
						if (Day.ToString().EndsWith("11") || Day.ToString().EndsWith("12") || Day.ToString().EndsWith("13"))
						{
							return "th";
						}
						else
						{
							Day = Day % 10;
						}
					}
				}
			}
			LastDigit = Day;
			if (LastDigit.Equals(1)) 
			return "st";
			if (LastDigit.Equals(2)) 
			return "nd";
			if (LastDigit.Equals(3)) 
			return "rd";
			return "th";
		}
	}
}
