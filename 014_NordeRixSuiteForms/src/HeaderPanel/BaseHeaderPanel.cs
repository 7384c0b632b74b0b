/*
 * Shows the header for one date: a large day number, a two-letter weekday, month and year, the day
 * of the year with its ordinal suffix, the days left in the year and a week number. The
 * constructor shows today. SetHomePageId subscribes to HomePageHelper's date-change event and
 * pulls the page's current date. From then on SetDate redraws the labels whenever the event names
 * this panel's id, and Dispose removes the subscription.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using NordeRixSuiteAddIn.HelperClasses;

namespace NordeRixSuiteForms.HeaderPanel
{
	/// <summary>
	/// Summary description for BasicHeaderPanel.
	/// </summary>
	public class BaseHeaderPanel : System.Windows.Forms.UserControl, IRegisteredHomePageControl
	{
        private System.Windows.Forms.Label dayHeaderLabel;
        private System.Windows.Forms.Label daysLeftHeaderLabel;
        private System.Windows.Forms.Label weekHeaderLabel;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label MonthYearLabel;
        private System.Windows.Forms.Label DOWLabel;
        private System.Windows.Forms.Label DayLabel;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label9;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Guid.Empty until SetHomePageId is called; events for other ids are ignored.
        /// </summary>
        private Guid m_homePageId = Guid.Empty;

		public BaseHeaderPanel()
		{
            InitializeComponent();
            SetDate(System.DateTime.Today);
        }

        public void SetHomePageId(Guid homePageId)
        {
            m_homePageId = homePageId;

            // Each call adds a subscription, while Dispose removes only one.
            HomePageHelper.HomePageDateChange += new HomePageHelper.HomePageDateChangeDelegate(HomePageHelper_HomePageDateChange);

            if (m_homePageId != Guid.Empty)
            {
                SetDate(HomePageHelper.CurrentDateOnHomePage(m_homePageId));
            }
        }

        private void HomePageHelper_HomePageDateChange(Guid homePageId, DateTime date)
        {
            if (homePageId.Equals(m_homePageId))
            {
                SetDate(date);
            }
        }

        private void SetDate(System.DateTime dtCurDate)
        {
            // dtCurDate is the date!
            int weekNum = 0;

            // DayOfWeek.ToString returns the fixed English enum names, so these cases match under
            // any culture.
            switch (dtCurDate.DayOfWeek.ToString())
            {
                case "Sunday":
                    // Each case subtracts the days since Monday to get the day of the year of that
                    // week's Monday, then divides by 7 with truncation toward zero. A Wednesday on
                    // day 45 has its Monday on day 43, and 43 / 7 + 1 = 7. A Monday that falls in
                    // the previous year gives a value from -5 to 0, which truncates to 0, so the
                    // result is week 1.
                    weekNum = (dtCurDate.DayOfYear - 6) / 7 + 1;
                    break;
                case "Monday":
                    weekNum = (dtCurDate.DayOfYear) / 7 + 1;
                    break;
                case "Tuesday":
                    weekNum = (dtCurDate.DayOfYear - 1) / 7 + 1;
                    break;
                case "Wednesday":
                    weekNum = (dtCurDate.DayOfYear - 2) / 7 + 1;
                    break;
                case "Thursday":
                    weekNum = (dtCurDate.DayOfYear - 3) / 7 + 1;
                    break;
                case "Friday":
                    weekNum = (dtCurDate.DayOfYear - 4) / 7 + 1;
                    break;
                case "Saturday":
                    weekNum = (dtCurDate.DayOfYear - 5) / 7 + 1;
                    break;
            }
            
            this.weekHeaderLabel.Text = "Week " + weekNum.ToString();

          
			int iNumDays = dtCurDate.DayOfYear;
			// For example, day 152 shows "152nd day".
			this.dayHeaderLabel.Text = iNumDays.ToString() + GetDateSuffix(iNumDays) + " day";
			
			int iPageDay = 365;
			// A year divisible by 4 counts 366 days unless its number ends in 00 and it is not
			// divisible by 400. For example, day
			// 60 of 2024 leaves 306, and the last day of a 365-day year leaves 0.
			if ( (dtCurDate.Year % 4)==0 ) //then it's a leap year
			{
				if ( !dtCurDate.Year.ToString().EndsWith("00") || (dtCurDate.Year % 400)==0 )
					iPageDay = 366;
			}

            int iDaysLeft = iPageDay - dtCurDate.DayOfYear;
			this.daysLeftHeaderLabel.Text = iDaysLeft.ToString() + " Days Left";

			this.DayLabel.Text = dtCurDate.Day.ToString();
			// The invariant English weekday name is cut to its first two letters, such as "We".
			// Month and year use the invariant abbreviation and a four-digit year, such as "Mar"
			// followed by the year.
			this.DOWLabel.Text = dtCurDate.ToString("dddd", System.Globalization.DateTimeFormatInfo.InvariantInfo).Substring(0,2); 
			this.MonthYearLabel.Text = dtCurDate.ToString("MMM yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);

            // Today's number uses the same colour as the divider panel; any other date uses a
            // different colour.
            if ( dtCurDate.Date != System.DateTime.Today )
                this.DayLabel.ForeColor = System.Drawing.Color.FromArgb(203, 203, 203);
            else
                this.DayLabel.ForeColor = System.Drawing.Color.FromArgb(240, 155, 0);
        }

        
        /// <summary>
        /// Examples: 112 becomes 12 and returns "th"; 121 becomes 21, then 1, and returns "st"; 3
        /// returns "rd".
        /// </summary>
        private string GetDateSuffix(int day)
        {
            //We only care about 0-99
            //and this prevents a switch for days 11-19 all with 'th' endings
            day %= 100;

            if (day > 10 && day < 20)
            {
                return "th";
            } 
            else 
            {
                //This removes the tens component from our number
                day %= 10;

                //Common cases are taken care of:
                switch (day)
                {
                    case 1:
                        return "st";
                    case 2:
                        return "nd";
                    case 3:
                        return "rd";
                    default:
                        return "th";
                }
            }
        }

        private void Connect_HeaderPanelDateChange(DateTime date)
        {
            SetDate(date);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // A new delegate with the same target and method removes the subscription
                    // added in SetHomePageId; any failure is ignored so that disposal goes on.
                    HomePageHelper.HomePageDateChange -= new HomePageHelper.HomePageDateChangeDelegate(this.HomePageHelper_HomePageDateChange);
                }
                catch
                {
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose (disposing);
        }

		/// <summary>
		/// The label texts set here are overwritten by SetDate in the constructor right after this
		/// call.
		/// </summary>
		private void InitializeComponent()
		{
            this.dayHeaderLabel = new System.Windows.Forms.Label();
            this.daysLeftHeaderLabel = new System.Windows.Forms.Label();
            this.weekHeaderLabel = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.MonthYearLabel = new System.Windows.Forms.Label();
            this.DOWLabel = new System.Windows.Forms.Label();
            this.DayLabel = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // dayHeaderLabel
            // 
            this.dayHeaderLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.dayHeaderLabel.Font = new System.Drawing.Font("Times New Roman", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.dayHeaderLabel.ForeColor = System.Drawing.Color.Gray;
            this.dayHeaderLabel.Location = new System.Drawing.Point(608, 22);
            this.dayHeaderLabel.Name = "dayHeaderLabel";
            this.dayHeaderLabel.Size = new System.Drawing.Size(64, 16);
            this.dayHeaderLabel.TabIndex = 45;
            this.dayHeaderLabel.Text = "152nd Day";
            this.dayHeaderLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // daysLeftHeaderLabel
            // 
            this.daysLeftHeaderLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.daysLeftHeaderLabel.Font = new System.Drawing.Font("Times New Roman", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.daysLeftHeaderLabel.ForeColor = System.Drawing.Color.Gray;
            this.daysLeftHeaderLabel.Location = new System.Drawing.Point(680, 22);
            this.daysLeftHeaderLabel.Name = "daysLeftHeaderLabel";
            this.daysLeftHeaderLabel.Size = new System.Drawing.Size(80, 16);
            this.daysLeftHeaderLabel.TabIndex = 44;
            this.daysLeftHeaderLabel.Text = "365 Days Left";
            this.daysLeftHeaderLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // weekHeaderLabel
            // 
            this.weekHeaderLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.weekHeaderLabel.BackColor = System.Drawing.Color.Transparent;
            this.weekHeaderLabel.Font = new System.Drawing.Font("Times New Roman", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.weekHeaderLabel.ForeColor = System.Drawing.Color.Gray;
            this.weekHeaderLabel.Location = new System.Drawing.Point(768, 22);
            this.weekHeaderLabel.Name = "weekHeaderLabel";
            this.weekHeaderLabel.Size = new System.Drawing.Size(50, 16);
            this.weekHeaderLabel.TabIndex = 43;
            this.weekHeaderLabel.Text = "Week 53";
            this.weekHeaderLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(155)), ((System.Byte)(0)));
            this.panel1.Location = new System.Drawing.Point(11, 40);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(915, 3);
            this.panel1.TabIndex = 42;
            // 
            // MonthYearLabel
            // 
            this.MonthYearLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.MonthYearLabel.BackColor = System.Drawing.SystemColors.Window;
            this.MonthYearLabel.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.MonthYearLabel.ForeColor = System.Drawing.Color.Gray;
            this.MonthYearLabel.Location = new System.Drawing.Point(624, 6);
            this.MonthYearLabel.Name = "MonthYearLabel";
            this.MonthYearLabel.Size = new System.Drawing.Size(192, 16);
            this.MonthYearLabel.TabIndex = 41;
            this.MonthYearLabel.Text = "Sep 2003";
            this.MonthYearLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // DOWLabel
            // 
            this.DOWLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.DOWLabel.BackColor = System.Drawing.SystemColors.Window;
            this.DOWLabel.Font = new System.Drawing.Font("Times New Roman", 27.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.DOWLabel.ForeColor = System.Drawing.Color.Gray;
            this.DOWLabel.Location = new System.Drawing.Point(808, 0);
            this.DOWLabel.Name = "DOWLabel";
            this.DOWLabel.Size = new System.Drawing.Size(72, 48);
            this.DOWLabel.TabIndex = 40;
            this.DOWLabel.Text = "Wednesday";
            this.DOWLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // DayLabel
            // 
            this.DayLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.DayLabel.BackColor = System.Drawing.SystemColors.Window;
            this.DayLabel.Font = new System.Drawing.Font("Times New Roman", 27.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.DayLabel.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(155)), ((System.Byte)(0)));
            this.DayLabel.Location = new System.Drawing.Point(880, 0);
            this.DayLabel.Name = "DayLabel";
            this.DayLabel.Size = new System.Drawing.Size(56, 48);
            this.DayLabel.TabIndex = 39;
            this.DayLabel.Text = "28";
            this.DayLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label11
            // 
            this.label11.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label11.Font = new System.Drawing.Font("Times New Roman", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label11.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(155)), ((System.Byte)(0)));
            this.label11.Location = new System.Drawing.Point(672, 22);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(7, 16);
            this.label11.TabIndex = 47;
            this.label11.Text = "|";
            // 
            // label9
            // 
            this.label9.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label9.Font = new System.Drawing.Font("Times New Roman", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label9.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(155)), ((System.Byte)(0)));
            this.label9.Location = new System.Drawing.Point(760, 22);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(7, 16);
            this.label9.TabIndex = 46;
            this.label9.Text = "|";
            // 
            // BaseHeaderPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.label11);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.dayHeaderLabel);
            this.Controls.Add(this.daysLeftHeaderLabel);
            this.Controls.Add(this.weekHeaderLabel);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.MonthYearLabel);
            this.Controls.Add(this.DOWLabel);
            this.Controls.Add(this.DayLabel);
            this.MinimumSize = new System.Drawing.Size(0, 48);
            this.Name = "BaseHeaderPanel";
            this.Size = new System.Drawing.Size(936, 48);
            this.ResumeLayout(false);

        }
	}
}
