namespace WeeklyPlanning
{
    partial class usrCalendar
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblDateDay = new System.Windows.Forms.Label();
            this.lblPresentDateMonth = new System.Windows.Forms.Label();
            this.lblMonth = new System.Windows.Forms.Label();
            this.lblPresentDateDay = new System.Windows.Forms.Label();
            this.lblRemDays = new System.Windows.Forms.Label();
            this.lblSpliter1 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lblWeek = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblDateDay
            // 
            this.lblDateDay.AutoSize = true;
            this.lblDateDay.Font = new System.Drawing.Font("Times New Roman", 9.25F);
            this.lblDateDay.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.lblDateDay.Location = new System.Drawing.Point(11, 23);
            this.lblDateDay.Name = "lblDateDay";
            this.lblDateDay.Size = new System.Drawing.Size(61, 15);
            this.lblDateDay.TabIndex = 0;
            this.lblDateDay.Text = "149th Day";
            // 
            // lblPresentDateMonth
            // 
            this.lblPresentDateMonth.AutoSize = true;
            this.lblPresentDateMonth.Font = new System.Drawing.Font("Times New Roman", 27.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPresentDateMonth.ForeColor = System.Drawing.Color.FromArgb(100, 100, 100);
            this.lblPresentDateMonth.Location = new System.Drawing.Point(244, -2);
            this.lblPresentDateMonth.Name = "lblPresentDateMonth";
            this.lblPresentDateMonth.Size = new System.Drawing.Size(60, 42);
            this.lblPresentDateMonth.TabIndex = 1;
            this.lblPresentDateMonth.Text = "Tu";
            // 
            // lblMonth
            // 
            this.lblMonth.AutoSize = true;
            this.lblMonth.Font = new System.Drawing.Font("Times New Roman", 11.5F);
            this.lblMonth.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.lblMonth.Location = new System.Drawing.Point(155, 2);
            this.lblMonth.Name = "lblMonth";
            this.lblMonth.Size = new System.Drawing.Size(73, 19);
            this.lblMonth.TabIndex = 2;
            this.lblMonth.Text = "May 2007";
            // 
            // lblPresentDateDay
            // 
            this.lblPresentDateDay.AutoSize = true;
            this.lblPresentDateDay.Font = new System.Drawing.Font("Times New Roman", 27.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPresentDateDay.ForeColor = System.Drawing.Color.FromArgb(255, 128, 0);
            this.lblPresentDateDay.Location = new System.Drawing.Point(302, -2);
            this.lblPresentDateDay.Name = "lblPresentDateDay";
            this.lblPresentDateDay.Size = new System.Drawing.Size(56, 42);
            this.lblPresentDateDay.TabIndex = 3;
            this.lblPresentDateDay.Text = "29";
            // 
            // lblRemDays
            // 
            this.lblRemDays.AutoSize = true;
            this.lblRemDays.Font = new System.Drawing.Font("Times New Roman", 9.25F);
            this.lblRemDays.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.lblRemDays.Location = new System.Drawing.Point(89, 23);
            this.lblRemDays.Name = "lblRemDays";
            this.lblRemDays.Size = new System.Drawing.Size(80, 15);
            this.lblRemDays.TabIndex = 4;
            this.lblRemDays.Text = "216 Days Left";
            // 
            // lblSpliter1
            // 
            this.lblSpliter1.AutoSize = true;
            this.lblSpliter1.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSpliter1.ForeColor = System.Drawing.Color.FromArgb(255, 192, 128);
            this.lblSpliter1.Location = new System.Drawing.Point(75, 19);
            this.lblSpliter1.Name = "lblSpliter1";
            this.lblSpliter1.Size = new System.Drawing.Size(13, 19);
            this.lblSpliter1.TabIndex = 5;
            this.lblSpliter1.Text = "|";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.FromArgb(255, 192, 128);
            this.label1.Location = new System.Drawing.Point(170, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(13, 19);
            this.label1.TabIndex = 6;
            this.label1.Text = "|";
            // 
            // lblWeek
            // 
            this.lblWeek.AutoSize = true;
            this.lblWeek.Font = new System.Drawing.Font("Times New Roman", 9.25F);
            this.lblWeek.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.lblWeek.Location = new System.Drawing.Point(187, 23);
            this.lblWeek.Name = "lblWeek";
            this.lblWeek.Size = new System.Drawing.Size(53, 15);
            this.lblWeek.TabIndex = 7;
            this.lblWeek.Text = "Week 22";
            // 
            // usrCalendar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblPresentDateMonth);
            this.Controls.Add(this.lblWeek);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblSpliter1);
            this.Controls.Add(this.lblRemDays);
            this.Controls.Add(this.lblPresentDateDay);
            this.Controls.Add(this.lblMonth);
            this.Controls.Add(this.lblDateDay);
            this.Font = new System.Drawing.Font("Times New Roman", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "usrCalendar";
            this.Size = new System.Drawing.Size(400, 41);
            this.Load += new System.EventHandler(this.usrCalendar_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblDateDay;
        private System.Windows.Forms.Label lblPresentDateMonth;
        private System.Windows.Forms.Label lblMonth;
        private System.Windows.Forms.Label lblPresentDateDay;
        private System.Windows.Forms.Label lblRemDays;
        private System.Windows.Forms.Label lblSpliter1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblWeek;
    }
}
