/*
 * Hosts a Janus Schedule bound to an appointments binding source, with a toolstrip for moving
 * between dates, creating and deleting appointments, jumping to today and switching views. The
 * chosen view is stored in user settings under a key derived from the category filter ("View", or
 * "View_" plus the filter Guid). GetViewOption reads that key and Schedule_ViewChanged writes it
 * back, so the two must build it the same way. Requests to create or open an appointment are
 * posted with BeginInvoke, offered to Calendar's hooks first, and otherwise sent to the nav host,
 * which Initialize must supply beforehand. Appointments are recoloured by category when the
 * schedule reads or adds them and when a row in the shared appointments table changes.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Web;
using Janus.Windows.Schedule;
using System.IO;
using Garviria.OnCourse.Dialogs;
using Garviria.OnCourse.Properties;

namespace Garviria.OnCourse.Calendar
{
    /// <summary>
    /// As an ICommandTarget, the host queries GetCommandStatus to enable or relabel menu commands,
    /// then calls ExecuteCommand for the one the user picks.
    /// </summary>
    public class AppointmentSchedule : UserControl, ICommandTarget
    {
        private IContainer components = null;

        private ToolStrip fToolStrip;
        /// <summary>
        /// Stays null until Initialize runs; NewAppointment and OpenAppointment use it whenever
        /// Calendar's hooks do not handle the request.
        /// </summary>
        private INavHost fNavHost = null;
        private ToolStripButton fPreviousDate;
        private ToolStripButton fNextDate;
        private ToolStripButton fNewAppointment;
        private ToolStripButton fDeleteAppointment;
        private ToolStripSeparator fSeparator1;
        private ToolStripButton fToday;
        private ToolStripSeparator fSeparator2;
        private ToolStripButton fDay;
        private ToolStripButton fWorkWeek;
        private ToolStripButton fWeek;
        private ToolStripButton fMonth;
        private BindingSource appointmentsBindingSource;

        private Schedule fSchedule;

        /// <summary>
        /// True only while DeleteAppointment_Click deletes a confirmed selection, so
        /// Schedule_RemovingAppointment does not ask again for each appointment.
        /// </summary>
        private bool fDeletingAppointments = false;
        /// <summary>
        /// Guid.Empty means no filter. Otherwise the value sets the data view's row filter, selects
        /// the settings key for the view, and is stamped onto newly added appointments.
        /// </summary>
        private System.Guid fCategoryFilter = System.Guid.Empty;

        public AppointmentSchedule()
        {
            this.InitializeComponent();
            Garviria.OnCourse.I18N.LocalizeControl(this);

            // The filter is still empty here, so this reads the plain "View" setting.
            Janus.Windows.Schedule.ScheduleView view = GetViewOption();

            // Assigning the value the control already has is not relied on to raise ViewChanged,
            // so the handler is called directly to set the toolbar checks.
            if (view == fSchedule.View)
            {
                Schedule_ViewChanged(fSchedule, EventArgs.Empty);
            }
            else
            {
                fSchedule.View = view;
            }

            // A long time pattern such as "HH:mm:ss" contains "H:" and switches to 24-hour
            // display, while "h:mm:ss tt" has only lowercase h and keeps the default.
            if (System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern.Contains("H:"))
            {
                fSchedule.TimeFormat = TimeFormat.TwentyFourHour;
            }

            // Subscribes to the shared appointments table so that category edits made anywhere
            // recolour the matching appointment here.
            Calendar.CalendarSet.Appointments.AppointmentsRowChanged += new Garviria.OnCourse.Calendar.CalendarSet.AppointmentsRowChangeEventHandler(Appointments_AppointmentsRowChanged);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Calendar.CalendarSet.Appointments.AppointmentsRowChanged -= new Garviria.OnCourse.Calendar.CalendarSet.AppointmentsRowChangeEventHandler(Appointments_AppointmentsRowChanged);
            }
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AppointmentSchedule));
            this.fToolStrip = new ToolStrip();
            this.fPreviousDate = new ToolStripButton();
            this.fNextDate = new ToolStripButton();
            this.fNewAppointment = new ToolStripButton();
            this.fDeleteAppointment = new ToolStripButton();
            this.fSeparator1 = new ToolStripSeparator();
            this.fToday = new ToolStripButton();
            this.fSeparator2 = new ToolStripSeparator();
            this.fDay = new ToolStripButton();
            this.fWorkWeek = new ToolStripButton();
            this.fWeek = new ToolStripButton();
            this.fMonth = new ToolStripButton();
            this.appointmentsBindingSource = new BindingSource(this.components);
            this.fSchedule = new Schedule();
            this.fToolStrip.SuspendLayout();
            ((ISupportInitialize)(this.appointmentsBindingSource)).BeginInit();
            ((ISupportInitialize)(this.fSchedule)).BeginInit();
            this.SuspendLayout();
            // 
            // fToolStrip
            // 
            resources.ApplyResources(this.fToolStrip, "fToolStrip");
            this.fToolStrip.AccessibleRole = AccessibleRole.ToolBar;
            this.fToolStrip.GripStyle = ToolStripGripStyle.Hidden;
            this.fToolStrip.Items.AddRange(new ToolStripItem[] {
                this.fPreviousDate,
                this.fNextDate,
                this.fNewAppointment,
                this.fDeleteAppointment,
                this.fSeparator1,
                this.fToday,
                this.fSeparator2,
                this.fDay,
                this.fWorkWeek,
                this.fWeek,
                this.fMonth});
            this.fToolStrip.LayoutStyle = ToolStripLayoutStyle.Flow;
            this.fToolStrip.Name = "fToolStrip";
            // 
            // fPreviousDate
            // 
            resources.ApplyResources(this.fPreviousDate, "fPreviousDate");
            this.fPreviousDate.AccessibleRole = AccessibleRole.PushButton;
            this.fPreviousDate.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.fPreviousDate.Image = Resources.arrow_left_green;
            this.fPreviousDate.Name = "fPreviousDate";
            this.fPreviousDate.Click += new EventHandler(this.PreviousDate_Click);
            // 
            // fNextDate
            // 
            resources.ApplyResources(this.fNextDate, "fNextDate");
            this.fNextDate.AccessibleRole = AccessibleRole.PushButton;
            this.fNextDate.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.fNextDate.Image = Resources.arrow_right_green;
            this.fNextDate.Name = "fNextDate";
            this.fNextDate.Click += new EventHandler(this.NextDate_Click);
            // 
            // fNewAppointment
            // 
            resources.ApplyResources(this.fNewAppointment, "fNewAppointment");
            this.fNewAppointment.AccessibleRole = AccessibleRole.PushButton;
            this.fNewAppointment.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.fNewAppointment.Image = Resources.NewAppointment;
            this.fNewAppointment.Name = "fNewAppointment";
            this.fNewAppointment.Click += new EventHandler(this.NewAppointment_Click);
            // 
            // fDeleteAppointment
            // 
            resources.ApplyResources(this.fDeleteAppointment, "fDeleteAppointment");
            this.fDeleteAppointment.AccessibleRole = AccessibleRole.PushButton;
            this.fDeleteAppointment.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.fDeleteAppointment.Image = Resources.delete2;
            this.fDeleteAppointment.Name = "fDeleteAppointment";
            this.fDeleteAppointment.Click += new EventHandler(this.DeleteAppointment_Click);
            // 
            // fSeparator1
            // 
            this.fSeparator1.Name = "fSeparator1";
            resources.ApplyResources(this.fSeparator1, "fSeparator1");
            // 
            // fToday
            // 
            resources.ApplyResources(this.fToday, "fToday");
            this.fToday.AccessibleRole = AccessibleRole.PushButton;
            this.fToday.Image = Resources.Today;
            this.fToday.Name = "fToday";
            this.fToday.Click += new EventHandler(this.Today_Click);
            // 
            // fSeparator2
            // 
            this.fSeparator2.Name = "fSeparator2";
            resources.ApplyResources(this.fSeparator2, "fSeparator2");
            // 
            // fDay
            // 
            resources.ApplyResources(this.fDay, "fDay");
            this.fDay.AccessibleRole = AccessibleRole.PushButton;
            this.fDay.Image = Resources.Day;
            this.fDay.Name = "fDay";
            this.fDay.Click += new EventHandler(this.Day_Click);
            // 
            // fWorkWeek
            // 
            resources.ApplyResources(this.fWorkWeek, "fWorkWeek");
            this.fWorkWeek.AccessibleRole = AccessibleRole.PushButton;
            this.fWorkWeek.Image = Resources.WorkWeek;
            this.fWorkWeek.Name = "fWorkWeek";
            this.fWorkWeek.Click += new EventHandler(this.WorkWeek_Click);
            // 
            // fWeek
            // 
            resources.ApplyResources(this.fWeek, "fWeek");
            this.fWeek.AccessibleRole = AccessibleRole.PushButton;
            this.fWeek.Image = Resources.Week;
            this.fWeek.Name = "fWeek";
            this.fWeek.Click += new EventHandler(this.Week_Click);
            // 
            // fMonth
            // 
            resources.ApplyResources(this.fMonth, "fMonth");
            this.fMonth.AccessibleRole = AccessibleRole.PushButton;
            this.fMonth.Image = Resources.Month;
            this.fMonth.Name = "fMonth";
            this.fMonth.Click += new EventHandler(this.Month_Click);
            // 
            // appointmentsBindingSource
            // 
            this.appointmentsBindingSource.DataMember = "Appointments";
            // 
            // fSchedule
            // 
            resources.ApplyResources(this.fSchedule, "fSchedule");
            this.fSchedule.AccessibleRole = AccessibleRole.Pane;
            this.fSchedule.AppointmentSettingsMember = "Format";
            this.fSchedule.DataSource = this.appointmentsBindingSource;
            this.fSchedule.DescriptionMember = "Location";
            this.fSchedule.EndTimeMember = "EndTime";
            this.fSchedule.HighlightCurrentTime = TriState.True;
            this.fSchedule.Name = "fSchedule";
            this.fSchedule.StartTimeMember = "StartTime";
            this.fSchedule.TextMember = "Text";
            this.fSchedule.ViewChanged += new EventHandler(this.Schedule_ViewChanged);
            this.fSchedule.RemovingAppointment += new AppointmentCancelEventHandler(this.Schedule_RemovingAppointment);
            this.fSchedule.AddingAppointment += new AddAppointmentEventHandler(this.Schedule_AddingAppointment);
            this.fSchedule.AppointmentRead += new AppointmentEventHandler(this.Schedule_AppointmentRead);
            this.fSchedule.SelectedAppointmentsChanged += new EventHandler(this.Schedule_SelectedAppointmentsChanged);
            this.fSchedule.AppointmentDoubleClick += new AppointmentEventHandler(this.Schedule_AppointmentDoubleClick);
            // 
            // AppointmentSchedule
            // 
            this.AccessibleRole = AccessibleRole.None;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.fSchedule);
            this.Controls.Add(this.fToolStrip);
            this.Name = "AppointmentSchedule";
            this.fToolStrip.ResumeLayout(false);
            this.fToolStrip.PerformLayout();
            ((ISupportInitialize)(this.appointmentsBindingSource)).EndInit();
            ((ISupportInitialize)(this.fSchedule)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public void Initialize(INavHost navHost)
        {
            fNavHost = navHost;
        }

        /// <summary>
        /// Direct access to the schedule control for customization
        /// </summary>
        public Schedule Schedule
        {
            get { return fSchedule; }
        }

        public object DataSource
        {
            get { return fSchedule.DataSource; }
            set { fSchedule.DataSource = value; }
        }

        /// <summary>
        /// Setting a different, non-empty Guid filters the view to rows whose Category text equals
        /// that Guid; Empty clears the filter. DataSource must be a DataView when the value
        /// changes.
        /// </summary>
        public System.Guid CategoryFilter
        {
            get { return fCategoryFilter; }
            set
            {
                if (value != fCategoryFilter)
                {
                    fCategoryFilter = value;

                    if (fCategoryFilter == System.Guid.Empty)
                    {
                        (fSchedule.DataSource as DataView).RowFilter = null;
                    }
                    else
                    {
                        (fSchedule.DataSource as DataView).RowFilter = "Category='" + fCategoryFilter.ToString() + "'";
                    }

                    // Loads the view stored for the new filter's key. Assigning a different view
                    // raises ViewChanged, which rewrites the same key.
                    Janus.Windows.Schedule.ScheduleView view = GetViewOption();

                    if (view != fSchedule.View)
                    {
                        fSchedule.View = view;
                    }
                }
            }
        }


        /// <summary>
        /// These delegates let work be marshalled onto the control's thread with Invoke and
        /// BeginInvoke.
        /// </summary>
        private delegate void ColorAppointmentDelegate(ScheduleAppointment appointment);
        private delegate void NewAppointmentDelegate();
        private delegate void OpenAppointmentDelegate(int id);

        private void PreviousDate_Click(object sender, EventArgs e)
        {
            fSchedule.MovePrevious();
        }

        private void NextDate_Click(object sender, EventArgs e)
        {
            fSchedule.MoveNext();
        }

        private void NewAppointment_Click(object sender, EventArgs e)
        {
            OnNewAppointment();
        }

        private void DeleteAppointment_Click(object sender, EventArgs e)
        {
            // With nothing selected there is nothing to confirm or delete.
            if (fSchedule.SelectedAppointments.Count == 0)
            {
                return;
            }

            // A single appointment is confirmed by its text, and several are confirmed by their
            // count.
            if (fSchedule.SelectedAppointments.Count == 1)
            {
                if (!ConfirmDelete.Confirm(this, fSchedule.SelectedAppointments[0].Text)) return;
            }
            else
            {
                if (!ConfirmDelete.Confirm(this, fSchedule.SelectedAppointments.Count)) return;
            }

            fDeletingAppointments = true;

            // Copies the selection first, because deleting appointments changes
            // SelectedAppointments while the loop would still be enumerating it.
            ArrayList selectedAppointments = new ArrayList(fSchedule.SelectedAppointments);

            foreach (Janus.Windows.Schedule.ScheduleAppointment appointment in selectedAppointments)
            {
                appointment.Delete();
            }

            fDeletingAppointments = false;
        }


        private void Today_Click(object sender, EventArgs e)
        {
            fSchedule.Date = DateTime.Today;
        }

        private void Day_Click(object sender, EventArgs e)
        {
            fSchedule.View = Janus.Windows.Schedule.ScheduleView.Day;
        }

        private void WorkWeek_Click(object sender, EventArgs e)
        {
            fSchedule.View = Janus.Windows.Schedule.ScheduleView.WorkWeek;
        }

        private void Week_Click(object sender, EventArgs e)
        {
            fSchedule.View = Janus.Windows.Schedule.ScheduleView.Week;
        }

        private void Month_Click(object sender, EventArgs e)
        {
            fSchedule.View = Janus.Windows.Schedule.ScheduleView.Month;
        }

        /// <summary>
        /// Posting the call lets the click or command that triggered it finish before navigation
        /// starts.
        /// </summary>
        private void OnNewAppointment()
        {
            this.BeginInvoke(new NewAppointmentDelegate(NewAppointment));
        }

        private void NewAppointment()
        {
            System.Uri uri = AppointmentDetail.Uri;
            string query = String.Empty;

            DateTime start = DateTime.Now;

            // Rounds the current time down to the half hour: 14:47 becomes 14:30, and 14:12
            // becomes 14:00.
            if (start.Minute < 30)
                start = new DateTime(start.Year, start.Month, start.Day, start.Hour, 0, 0);
            else
                start = new DateTime(start.Year, start.Month, start.Day, start.Hour, 30, 0);
                
            // When a day other than today is selected, the start moves to noon on that day, and
            // the rounded current time is discarded.
            if (fSchedule.SelectedDays.Start.Date != DateTime.Today)
            {
                start = fSchedule.SelectedDays.Start.Date + new TimeSpan(12,0,0); ;
            }

            if (fCategoryFilter != System.Guid.Empty)
            {
                // The "u" format gives a sortable text such as "yyyy-MM-dd HH:mm:ssZ" without
                // converting the time zone. It is URL-encoded because it contains a space and
                // colons.
                query = String.Format(CultureInfo.InvariantCulture, "?category={0}&start={1}", fCategoryFilter, HttpUtility.UrlEncode(start.ToString("u", CultureInfo.CurrentCulture)));
            }
            else
            {
                query = String.Format(CultureInfo.InvariantCulture, "?start={0}", HttpUtility.UrlEncode(start.ToString("u", CultureInfo.CurrentCulture)));
            }

            uri = new System.Uri(uri, query);

            // The Calendar hook gets first chance. Returning true means it handled the request, so
            // no navigation happens.
            if (Calendar.OnNewAppointment(this, fNavHost, uri)) { return; }

            fNavHost.Navigate(uri, NavigationArgs.Empty);
        }

        private void OnOpenAppointment(int id)
        {
            this.BeginInvoke(new OpenAppointmentDelegate(OpenAppointment), new object[] { id });
        }

        private void OpenAppointment(int id)
        {
            string _id = id.ToString(CultureInfo.InvariantCulture);
            // The numeric id, for example 42, is resolved as a relative URI against the detail
            // page URI, and the navigation args carry the key "Appointment_42".
            System.Uri uri = new System.Uri(AppointmentDetail.Uri, _id);

            if (Calendar.OnOpenAppointment(this, fNavHost, uri, id)) { return; }

            fNavHost.Navigate(uri, new Garviria.OnCourse.NavigationArgs("Appointment_" + _id));
        }

        private void ColorAppointment(ScheduleAppointment appointment)
        {
            // Colouring applies only when categories are enabled and the row behind the
            // appointment is a typed appointments row.
            if (Calendar.AllowCategories && ((DataRowView)appointment.DataRow).Row is CalendarSet.AppointmentsRow)
            {
                if (InvokeRequired)
                {
                    // Called from another thread, for example through a table row event, the
                    // method re-runs itself synchronously on the control's thread.
                    Invoke(new ColorAppointmentDelegate(ColorAppointment), new object[] { appointment });
                }
                else
                {
                    CalendarSet.AppointmentsRow row = ((DataRowView)appointment.DataRow).Row as CalendarSet.AppointmentsRow;

                    // Deleted and detached rows are skipped, because their current Category value
                    // cannot be read.
                    if (row != null && row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
                    {
                        // A null category, or one missing from Categories.List, falls back to the
                        // window background colour.
                        if (!row.IsCategoryNull() && Categories.List.Contains(row.Category))
                        {
                            appointment.FormatStyle.BackColor = Categories.List[row.Category].Color;
                        }
                        else
                        {
                            appointment.FormatStyle.BackColor = SystemColors.Window;
                        }
                    }
                }
            }
        }

        private Janus.Windows.Schedule.ScheduleView GetViewOption()
        {
            // Day is the fallback when the stored or default text is not a ScheduleView name.
            Janus.Windows.Schedule.ScheduleView result = Janus.Windows.Schedule.ScheduleView.Day;

            try
            {
                string settingName = "View";

                if (fCategoryFilter != Guid.Empty)
                {
                    settingName = string.Format(CultureInfo.InvariantCulture, "View_{0}", fCategoryFilter);
                }

                // Calendar.DefaultView, converted to text, is used when no value has been stored
                // under the key yet.
                string defaultView = Convert.ToString(Calendar.DefaultView);

				string text = UserSettings.ReadString("Calendar", settingName, defaultView);
                // Enum.Parse turns text such as "Month" into ScheduleView.Month and throws
                // ArgumentException for unknown text, which is caught below.
                result = (Janus.Windows.Schedule.ScheduleView)Enum.Parse(typeof(Janus.Windows.Schedule.ScheduleView), text);
            }
            catch (ArgumentException)
            {
                // invalid value stored in settings.
            }

            return result;
        }

        public void LoadLayoutFile(Stream stream)
        {
            fSchedule.LoadLayoutFile(stream);
        }

        public void SaveLayoutFile(Stream stream)
        {
            fSchedule.SaveLayoutFile(stream);
        }

        private void Schedule_AddingAppointment(object sender, AddAppointmentEventArgs e)
        {
            try
            {
                // With a filter active, a new row is stamped with the filter's category so that it
                // still matches the data view's row filter.
                if (fCategoryFilter != System.Guid.Empty && e.Appointment.DataRow is DataRowView)
                {
                    CalendarSet.AppointmentsRow row = (e.Appointment.DataRow as DataRowView).Row as CalendarSet.AppointmentsRow;

                    // IsCategoryNull is tested first, because reading a null Category through the
                    // typed row would throw.
                    if (row != null && row.RowState != DataRowState.Deleted && (row.IsCategoryNull() || row.Category != fCategoryFilter))
                    {
                        row.Category = fCategoryFilter;
                    }
                }
            }
            catch (System.NullReferenceException)
            {
                System.Diagnostics.Trace.WriteLine("Unable to set category on new appointment.");
            }

            // Runs even if setting the category failed, so the new appointment always gets a
            // background colour.
            ColorAppointment(e.Appointment);
        }

        private void Schedule_AppointmentDoubleClick(object sender, Janus.Windows.Schedule.AppointmentEventArgs e)
        {
            OnOpenAppointment((((DataRowView)e.Appointment.DataRow).Row as CalendarSet.AppointmentsRow).Id);
        }

        private void Schedule_AppointmentRead(object sender, Janus.Windows.Schedule.AppointmentEventArgs e)
        {
            ColorAppointment(e.Appointment);
        }

        /// <summary>
        /// Removals started by the schedule itself are confirmed one by one, and declining cancels
        /// the removal.
        /// </summary>
        private void Schedule_RemovingAppointment(object sender, Janus.Windows.Schedule.AppointmentCancelEventArgs e)
        {
            if (!fDeletingAppointments)
            {
                e.Cancel = !ConfirmDelete.Confirm(this, e.Appointment.Text);
            }
        }

        private void Schedule_SelectedAppointmentsChanged(object sender, EventArgs e)
        {
            // Keeps the delete button in step with the selection; GetCommandStatus applies the
            // same rule to menu commands.
            fDeleteAppointment.Enabled = fSchedule.SelectedAppointments.Count > 0;
        }

        private void Schedule_ViewChanged(object sender, EventArgs e)
        {
            fDay.Checked = fSchedule.View == Janus.Windows.Schedule.ScheduleView.Day;
            fWorkWeek.Checked = fSchedule.View == Janus.Windows.Schedule.ScheduleView.WorkWeek;
            fWeek.Checked = fSchedule.View == Janus.Windows.Schedule.ScheduleView.Week;
            fMonth.Checked = fSchedule.View == Janus.Windows.Schedule.ScheduleView.Month;

            // Builds the key the same way as GetViewOption, so the view is remembered per
            // category.
            string settingName = "View";

            if (fCategoryFilter != Guid.Empty)
            {
                settingName = string.Format(CultureInfo.InvariantCulture, "View_{0}", fCategoryFilter);
            }

			UserSettings.Write("Calendar", settingName, fSchedule.View.ToString());
        }

        private void Appointments_AppointmentsRowChanged(object sender, Garviria.OnCourse.Calendar.CalendarSet.AppointmentsRowChangeEvent e)
        {
            // Only live rows are considered; deleted or detached rows no longer have an
            // appointment to recolour.
            if (Calendar.AllowCategories && e.Row.RowState != DataRowState.Deleted && e.Row.RowState != DataRowState.Detached)
            {
                foreach (ScheduleAppointment appointment in fSchedule.Appointments)
                {
                    if (((DataRowView)appointment.DataRow).Row is CalendarSet.AppointmentsRow)
                    {
                        if ((((DataRowView)appointment.DataRow).Row as CalendarSet.AppointmentsRow).Id == e.Row.Id)
                        {
                            this.ColorAppointment(appointment);
                            // Ids identify a single row, so the search stops at the first match.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Delete and open commands are enabled only when something is selected, and the item
        /// variants also get appointment-specific menu text. The go-to command is always enabled,
        /// and every other command is reported disabled.
        /// </summary>
        public bool GetCommandStatus(Command command)
        {
            if (command is Garviria.OnCourse.DeleteItemCommand)
            {
                (command as Garviria.OnCourse.DeleteItemCommand).DisplayText = Resources.DeleteAppointmentMenu;
                return fSchedule.SelectedAppointments.Count > 0;
            }
            else if (command is Garviria.OnCourse.DeleteCommand)
            {
                return fSchedule.SelectedAppointments.Count > 0;
            }
            else if (command is Garviria.OnCourse.OpenItemCommand)
            {
                (command as Garviria.OnCourse.OpenItemCommand).DisplayText = Resources.OpenAppointmentMenu;
                return fSchedule.SelectedAppointments.Count > 0;
            }
            else if (command is Garviria.OnCourse.ShowGoToCommand)
            {
                return true;
            }

            return false;
        }

        public void ExecuteCommand(Command command)
        {
            if (command is Garviria.OnCourse.DeleteItemCommand ||
                command is Garviria.OnCourse.DeleteCommand)
            {
                DeleteAppointment_Click(this, EventArgs.Empty);
            }
            else if (command is Garviria.OnCourse.OpenItemCommand)
            {
                // Relies on the selection being non-empty, which GetCommandStatus reports before
                // this command is enabled.
                Janus.Windows.Schedule.ScheduleAppointment appointment = fSchedule.SelectedAppointments[0];

                OnOpenAppointment((((DataRowView)appointment.DataRow).Row as CalendarSet.AppointmentsRow).Id);
            }
            else if (command is Garviria.OnCourse.ShowGoToCommand)
            {
                using (GoToDate dlg = new GoToDate())
                {
                    // The dialog starts at the schedule's current date and changes it only when
                    // the user confirms with OK.
                    dlg.Date = fSchedule.Date;
                    
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        fSchedule.Date = dlg.Date;
                    }
                }
            }
        }
    }
}
