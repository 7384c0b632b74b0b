#region Header
/// <summary>
/// Class: HelperClasses.MonthPopup, Part of the NordeRixSuiteAddIn
/// 
/// Allows the user to select a calendar date for forwarding tasks.
/// 
/// </summary>
#endregion Header

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace NordeRixSuiteAddIn.HelperClasses
{
	/// <summary>
	/// Summary description for MonthPopup.
	/// </summary>
	public class MonthPopup : Form
	{
		/// <summary>
		/// The designer gives this calendar no size, so its size at runtime comes from
		/// MonthCalendar itself, and ShowProperlyResizedDialog measures it.
		/// </summary>
		private MonthCalendar monthCalendar1;
		private System.Windows.Forms.Button buttonTomorrow;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label labelSelectDate;
		/// <summary>
		/// Sits at (14,6), two pixels up and left of the calendar at (16,8). It is added last to
		/// Controls, so it is lowest in z-order and shows as a frame behind the calendar.
		/// </summary>
		private System.Windows.Forms.Panel panelMonthBorder;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public MonthPopup()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Override the start location since we are not going to be a parent to a form
			StartPosition = FormStartPosition.Manual;
			// MousePosition is in screen coordinates, so the popup's top-left corner opens at the
			// cursor.
			this.Location = MousePosition;
		}

        /// <summary>
        /// Shrinks the form by the gap between the border panel and the calendar's real size, then
        /// makes the panel 4 pixels larger than the calendar to leave a 2-pixel frame on each side.
        /// Example: a 191x155 calendar gives dw=12 and dh=4, the form loses 12 by 4, and the panel
        /// and label become 195 wide. A larger calendar makes dw negative and grows the form
        /// instead.
        /// </summary>
        public DialogResult ShowProperlyResizedDialog() {
            int w = monthCalendar1.Width;
            int h = monthCalendar1.Height;
            int dw = panelMonthBorder.Width - w;
            int dh = panelMonthBorder.Height - h;
            Width = Width - dw;
            Height = Height - dh;
            panelMonthBorder.Width = panelMonthBorder.Width - dw + 4;
            panelMonthBorder.Height = panelMonthBorder.Height - dh + 4;
            labelSelectDate.Width = panelMonthBorder.Width;
            return ShowDialog();
        }

        /// <summary>
        /// On Cancel this still holds whatever the calendar last selected, so check the dialog
        /// result first.
        /// </summary>
        public DateTime SelectedDate
        {
            get { return monthCalendar1.SelectionStart; }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MonthPopup));
            this.monthCalendar1 = new System.Windows.Forms.MonthCalendar();
            this.buttonTomorrow = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelSelectDate = new System.Windows.Forms.Label();
            this.panelMonthBorder = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // monthCalendar1
            // 
            this.monthCalendar1.BackColor = System.Drawing.SystemColors.Window;
            this.monthCalendar1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.monthCalendar1.Location = new System.Drawing.Point(16, 8);
            this.monthCalendar1.Name = "monthCalendar1";
            this.monthCalendar1.TabIndex = 0;
            this.monthCalendar1.TitleBackColor = System.Drawing.Color.FromArgb(((System.Byte)(203)), ((System.Byte)(203)), ((System.Byte)(203)));
            this.monthCalendar1.TitleForeColor = System.Drawing.SystemColors.ControlText;
            this.monthCalendar1.DateSelected += new System.Windows.Forms.DateRangeEventHandler(this.monthCalendar1_DateSelected);
            // 
            // buttonTomorrow
            // 
            this.buttonTomorrow.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
            this.buttonTomorrow.Location = new System.Drawing.Point(16, 216);
            this.buttonTomorrow.Name = "buttonTomorrow";
            this.buttonTomorrow.Size = new System.Drawing.Size(75, 23);
            this.buttonTomorrow.TabIndex = 1;
            this.buttonTomorrow.Text = "Tomorrow";
            this.buttonTomorrow.Click += new System.EventHandler(this.buttonTomorrow_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.buttonCancel.Location = new System.Drawing.Point(144, 216);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // labelSelectDate
            // 
            this.labelSelectDate.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
            this.labelSelectDate.Location = new System.Drawing.Point(16, 179);
            this.labelSelectDate.Name = "labelSelectDate";
            this.labelSelectDate.Size = new System.Drawing.Size(203, 34);
            this.labelSelectDate.TabIndex = 3;
            this.labelSelectDate.Text = "Select a date above to \"Forward\" the task.";
            // 
            // panelMonthBorder
            // 
            this.panelMonthBorder.BackColor = System.Drawing.SystemColors.InactiveCaptionText;
            this.panelMonthBorder.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panelMonthBorder.Location = new System.Drawing.Point(14, 6);
            this.panelMonthBorder.Name = "panelMonthBorder";
            this.panelMonthBorder.Size = new System.Drawing.Size(203, 159);
            this.panelMonthBorder.TabIndex = 4;
            // 
            // MonthPopup
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(234, 248);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.labelSelectDate,
                                                                          this.buttonCancel,
                                                                          this.buttonTomorrow,
                                                                          this.monthCalendar1,
                                                                          this.panelMonthBorder});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MonthPopup";
            this.ShowInTaskbar = false;
            this.Text = "Forward Task";
            this.TopMost = true;
            this.ResumeLayout(false);

        }
        #endregion

        private void monthCalendar1_DateSelected(object sender, DateRangeEventArgs e) {
            // Setting DialogResult closes the modal form, so one click on a date accepts it.
            this.DialogResult = DialogResult.OK;
        }

        private void buttonTomorrow_Click(object sender, System.EventArgs e) {
            // The selection is set before closing so that SelectedDate then reports tomorrow.
            monthCalendar1.SelectionStart = DateTime.Today.AddDays(1);
            this.DialogResult = DialogResult.OK;
        }

        private void buttonCancel_Click(object sender, System.EventArgs e) {
            this.DialogResult = DialogResult.Cancel;
        }
	}
}
