/*
 * Edits one calendar appointment row in a form. Navigate reads the row id from the URI path, or
 * builds a new default time slot from query values, then fills the controls and records a baseline
 * that IsModified compares against. The four date and time handlers share fDuration and the
 * fInUpdateDate guard: moving the start carries the end along, while editing the end resets the
 * duration. Save validates the times, takes the calendar lock, writes or creates the row and
 * resets the baseline; delete marks the row deleted and closes the screen. Initialize must run
 * before Navigate, because filling the subject raises SetTitle, which reports to the nav host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Web;
using System.Collections.Specialized;

using Garviria.Win32;
using mshtml;

namespace Garviria.OnCourse.Calendar
{
    public partial class AppointmentDetail : UserControl, INavTarget, ICommandTarget
    {
        /// <summary>
        /// Base address of this screen; an appointment's address adds its id as the path, as Save
        /// builds it and Navigate parses it.
        /// </summary>
        static private Uri sUri = new Uri(TabbedBrowser.Scheme + "://AppointmentDetail");

        static public Uri Uri
        {
            get { return sUri; }
        }

        private INavHost fNavHost;
        private Uri fUri;
        private bool fNewAppointment;
        private CalendarSet.AppointmentsRow fRow;
        /// <summary>
        /// Set by any date or time handler; Navigate clears it after filling the controls, because
        /// those assignments raise the same handlers.
        /// </summary>
        private bool fDateTimeModified;
        /// <summary>
        /// Category selected at load or at the last save; IsModified compares the current selection
        /// with it by reference.
        /// </summary>
        private Category fOriginalCategory;
        /// <summary>
        /// Description HTML at load or at the last save, empty rather than null, used as the
        /// baseline for change detection.
        /// </summary>
        private string fInnerHtml;
        /// <summary>
        /// Gap kept between start and end, so that moving the start moves the end by the same
        /// amount; whole days in all-day mode.
        /// </summary>
        private TimeSpan fDuration;
        private string fTarget;
        private Image fImage;
        private object[] fControlsForCommands;
        /// <summary>
        /// Set by delete so that closing afterwards does not ask to save.
        /// </summary>
        private bool fIgnoreChange = false;
        /// <summary>
        /// Guards the date handlers against each other: each one sets the end controls, which would
        /// otherwise raise the end handlers and recompute fDuration mid-update.
        /// </summary>
        private bool fInUpdateDate = false;
        /// <summary>
        /// Id parsed from the URI or assigned on first save; it stays -1 until either happens and
        /// is passed to Calendar.OnCloseAppointment.
        /// </summary>
        private int fId = -1;

        public AppointmentDetail()
        {
            InitializeComponent();
            I18N.LocalizeControl(this);

            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                // Magical value used to determine how big the text box should be.
                // This will try to show all text possible regardless of region
                DateTime magicalDate = new DateTime(2999, 12, 12);
                string dateString = magicalDate.ToShortDateString() + "0000";

                fStartDate.Width = (int) graphics.MeasureString(dateString, fStartDate.Font).Width;
                // The end field copies the start width so the two date fields line up; the time
                // fields below do the same.
                fEndDate.Width = fStartDate.Width;

                DateTime magicalTime = new DateTime(2999, 12, 12, 12, 59, 59);
                string timeString = magicalTime.ToShortTimeString() + "0000";

                fStartTime.Width = (int) graphics.MeasureString(timeString, fStartTime.Font).Width;
                fEndTime.Width = fStartTime.Width;
            }

            fStartTime.DateFormat = Janus.Windows.CalendarCombo.DateFormat.CustomShortTime;
            // Time fields show the current culture's short time pattern, so 12- or 24-hour display
            // follows the user's settings.
            fStartTime.CustomFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
            fEndTime.DateFormat = Janus.Windows.CalendarCombo.DateFormat.CustomShortTime;
            fEndTime.CustomFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;

            fImage = Garviria.OnCourse.Properties.Resources.Appointment;

            const HostFlags flags = HostFlags.DOCHOSTUIFLAG_NO3DBORDER | HostFlags.DOCHOSTUIFLAG_NO3DOUTERBORDER;
            fDescription.HostFlags |= flags;
            fDescription.UserMode = false;
            fControlsForCommands = new object[] { fSubject, fLocation, fDescription };

            if (Calendar.AllowCategories)
            {
                fCategory.Items.Add(Category.None);
                fCategory.Items.AddRange(Categories.List.ToArray());
            }
            else
            {
                fCategoryLabel.Visible = false;
                fCategory.Visible = false;
                // fBorder keeps its bottom edge but moves its top up to where the category list
                // was, so the description fills the freed row.
                fBorder.SetBounds(fBorder.Left, fCategory.Top, fBorder.Width, fBorder.Bottom - fCategory.Top);
            }
        }

        public string Title
        {
            get { return Text; }
        }

        public Image Image
        {
            get { return fImage; }
        }

        public Uri LocationUri
        {
            get { return fUri; }
        }

        public void Initialize(INavHost navHost)
        {
            fNavHost = navHost;
        }

        /// <summary>
        /// Yes saves and lets navigation go on, No drops the edits, and Cancel keeps the screen
        /// open.
        /// </summary>
        public bool CanNavigateAway()
        {
            if (IsModified())
            {
                DialogResult result = MessageBox.Show(this, Properties.Resources.SaveAppointment, Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    Save();
                }
                else if (result == DialogResult.Cancel)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Any path after the leading slash is read as a decimal id, so /42 loads row 42; an empty
        /// path, an unknown id or a row already deleted or detached falls through to a new
        /// appointment with default times.
        /// </summary>
        public void Navigate(Uri uri, NavigationArgs args)
        {
            fUri = uri;
            fNewAppointment = true;

            string path = uri.LocalPath.Substring(1);

            if (path.Length > 0)
            {
                fId = int.Parse(path, CultureInfo.InvariantCulture);
                fRow = Calendar.CalendarSet.Appointments.FindById(fId);

                if (fRow != null 
                    && fRow.RowState != DataRowState.Deleted
                    && fRow.RowState != DataRowState.Detached)
                {
                    fNewAppointment = false;

                    fSubject.Text = fRow.Text;
                    fLocation.Text = fRow.Location;

                    // Each assignment raises the matching ValueChanged handler; the end values are
                    // set after the start values, so the row's own end wins over the end the start
                    // handler derives from the old duration.
                    fStartDate.Value = fRow.StartTime;
                    fStartTime.Value = fRow.StartTime;

                    fEndDate.Value = fRow.EndTime;
                    fEndTime.Value = fRow.EndTime;

                    fDateTimeModified = false;
                    fInnerHtml = fRow.Description;

                    if (Calendar.AllowCategories)
                    {
                        if (!fRow.IsCategoryNull()
                            && Categories.List.Contains(fRow.Category))
                        {
                            fCategory.SelectedItem = Categories.List[fRow.Category];
                            fOriginalCategory = fCategory.SelectedItem as Category;
                        }
                        else
                        {
                            fOriginalCategory = null;
                        }
                    }

                    // A row whose start and end both sit at midnight is shown as all-day. For
                    // example, a stored start of Monday 00:00 and end of Tuesday 00:00 displays as
                    // Monday to Monday.
                    if (fRow.StartTime.Hour == 0 && fRow.StartTime.Minute == 0
                        && fRow.EndTime.Hour == 0 && fRow.EndTime.Minute == 0 )
                    {
                        fAllDay.Checked = true;

                        // End dates are exclusive
                        fEndDate.Value = fEndDate.Value.AddDays(-1);
                    }

                    // Taken from the displayed values after the all-day shift, so a one-day event
                    // gets zero and the start handlers keep its end on the same day.
                    fDuration = fEndDate.Value - fStartDate.Value;
                    fDateTimeModified = false;
                }
            }

            if (fNewAppointment)
            {
                // Start is the half-hour slot that holds now plus 30 minutes, with seconds
                // dropped. At 10:10 this gives 10:40 and then 10:30; at 10:45 it gives 11:15 and
                // then 11:00.
                DateTime dateTime = DateTime.Now.AddMinutes(30);

                if (dateTime.Minute < 30)
                    dateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0);
                else
                    dateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 30, 0);

                // Default length is half an hour, replaced only by a positive duration from the
                // query.
                fDuration = new TimeSpan(0, 30, 0);

                // Query keys are category (a Guid, used only if that category still exists), start
                // (parsed with the current culture) and duration (a TimeSpan such as 01:30:00 that
                // must be above zero). An unparsable start or duration keeps its default.
                NameValueCollection qString = HttpUtility.ParseQueryString(uri.Query);
                if (Calendar.AllowCategories)
                {
                    if (qString["category"] != null)
                    {
                        Guid categoryId = new Guid(qString["category"]);
                        if (Categories.List.Contains(categoryId))
                        {
                            fCategory.SelectedItem = Categories.List[categoryId];
                            fOriginalCategory = fCategory.SelectedItem as Category;
                        }
                    }
                }
                // parse params out of query string
                if (qString["start"] != null)
                {
                    DateTime tmpStartTime;

                    if (DateTime.TryParse(qString["start"], out tmpStartTime))
                    {
                        dateTime = tmpStartTime;
                    }
                }
                if (qString["duration"] != null)
                {
                    TimeSpan tmpDuration;

                    if (TimeSpan.TryParse(qString["duration"], out tmpDuration)
                        && tmpDuration.TotalMinutes > 0)
                    {
                        fDuration = tmpDuration;
                    }
                }


                // For example, a start of 14:00 with duration=01:30:00 gives an end of 15:30; the
                // start values are set first so the end assignments have the last word.
                DateTime endTime = dateTime + fDuration;

                fStartTime.Value = dateTime;
                fStartDate.Value = dateTime;
                fEndTime.Value = endTime;
                fEndDate.Value = endTime;

                // A new appointment's description baseline is empty, matching the empty body that
                // IsModified normalizes to.
                fInnerHtml = string.Empty;
            }

            fTarget = args.Target;
            fDescription.Immediate(fInnerHtml);
            SetTitle();
        }

        /// <summary>
        /// This screen has no refresh, find target or saved state; Find and GetState return null.
        /// </summary>
        public void PerformRefresh()
        {
        }

        public string Find(string targetName)
        {
            return null;
        }

        public object GetState()
        {
            return null;
        }

        private void Subject_TextChanged(object sender, EventArgs e)
        {
            SetTitle();
        }

        /// <summary>
        /// The title has the form "subject - kind", for example "Lunch - Event" when all-day is
        /// checked; an empty subject shows the Untitled resource. The title is also pushed to the
        /// nav host, so fNavHost must already be set.
        /// </summary>
        private void SetTitle()
        {
            Text = string.Format(
                CultureInfo.CurrentCulture,
                "{0} - {1}",
                fSubject.Text.Length > 0 ?
                    fSubject.Text :
                    Properties.Resources.Untitled,
                fAllDay.Checked ?
                    Properties.Resources.Event :
                    Properties.Resources.AppointmentTitle
            );

            fNavHost.TitleChange(Text);
        }

        private void AllDay_CheckedChanged(object sender, EventArgs e)
        {
            SetTitle();

            // Time fields are disabled for all-day items, and GetCompleteStartDate and
            // GetCompleteEndDate ignore them in that mode.
            fStartTime.Enabled = !fAllDay.Checked;
            fEndTime.Enabled = !fAllDay.Checked;
        }

        /// <summary>
        /// Checks run in this order: a pending delete counts as unchanged, a new appointment always
        /// counts as changed, and a deleted or detached row counts as unchanged. After that,
        /// subject, location, dates, description HTML and category are compared with the baseline.
        /// </summary>
        private bool IsModified()
        {
            if (fIgnoreChange)
            {
                return false;
            }

            if (fNewAppointment)
            {
                return true;
            }

            if (fRow.RowState == DataRowState.Deleted)
            {
                return false;
            }

            if (fRow.RowState == DataRowState.Detached)
            {
                return false;
            }

            if (fSubject.Modified)
            {
                return true;
            }

            if (fLocation.Modified)
            {
                return true;
            }

            if (fDateTimeModified)
            {
                return true;
            }

            string innerHtml = ((IHTMLDocument2)fDescription.Document).body.innerHTML;

            // A null body is treated as empty so that it matches the empty baseline.
            if (innerHtml == null)
            {
                innerHtml = string.Empty;
            }

            if (innerHtml != fInnerHtml)
            {
                return true;
            }

            if (Calendar.AllowCategories)
            {
                Category selectedCategory = fCategory.SelectedItem as Category;
                // This is a reference comparison: the selection must be the very object captured
                // as fOriginalCategory, and null on both sides counts as unchanged.
                if (!object.ReferenceEquals(selectedCategory, fOriginalCategory))
                {
                    return true;
                }
            }

            return false;
        }

        private void Save_Click(object sender, EventArgs e)
        {
            Save();
        }

        private void Close_Click(object sender, EventArgs e)
        {
            CloseWindow();
        }

        /// <summary>
        /// If Calendar.OnCloseAppointment returns true it has handled the close, and the nav host
        /// is left alone.
        /// </summary>
        private void CloseWindow()
        {
            if (Calendar.OnCloseAppointment(this, fNavHost, fId))
            {
                return;
            }

            fNavHost.CloseTarget();
        }

        /// <summary>
        /// The end-before-start check runs before the lock is taken, so a rejected save changes
        /// nothing and creates no row.
        /// </summary>
        private void Save()
        {
            DateTime newStart = GetCompleteStartDate();
            DateTime newEnd = GetCompleteEndDate();
            if (newEnd < newStart)
            {
                MessageBox.Show(this, Properties.Resources.EndBeforeStartError, Properties.Resources.InvalidEndTimeTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return; 
            }

            try
            {
                bool complete = false;
                // Release sits in finally, so the calendar lock is freed even if writing the row
                // throws.
                Calendar.Lock();

                // A row deleted or detached since loading is replaced by a fresh row, so saving
                // re-creates the appointment instead of writing to a dead row.
                if (fNewAppointment || fRow.RowState == DataRowState.Deleted || fRow.RowState == DataRowState.Detached)
                {
                    fRow = Calendar.CalendarSet.Appointments.NewAppointmentsRow();
                    fNewAppointment = true;
                }

                fRow.BeginEdit();

                fRow.Text = fSubject.Text;
                fRow.Location = fLocation.Text;
                fRow.Description = ((IHTMLDocument2)fDescription.Document).body.innerHTML;
                fRow.StartTime = newStart;
                fRow.EndTime = newEnd;

                // With categories off, the row's category is left untouched.
                if (Calendar.AllowCategories)
                {
                    if (fCategory.SelectedItem is Category)
                    {
                        fRow.Category = (fCategory.SelectedItem as Category).Id;
                    }
                    else
                    {
                        fRow.SetCategoryNull();
                    }
                }

                if (fNewAppointment)
                {
                    try
                    {

                        // After adding, the row's Id becomes fId and the address becomes Uri plus
                        // that id; id 42 gives the path /42, which Navigate can parse back.
                        Calendar.CalendarSet.Appointments.AddAppointmentsRow(fRow);

                        fNewAppointment = false;
                        fId = fRow.Id;
                        fUri = new Uri(Uri, fId.ToString(CultureInfo.InvariantCulture));
                    }
                    catch (NullReferenceException)
                    {
                        // If adding throws NullReferenceException, the screen stays new, the error
                        // message is shown and EndEdit is skipped.
                        fNewAppointment = true;
                        complete = true;
                    }
                }

                if (complete)
                {
                    MessageBox.Show(this, Properties.Resources.AppointmentSaveErrorMessage,
                        Properties.Resources.AppointmentSaveErrorTitle,
                        MessageBoxButtons.OK, MessageBoxIcon.Error,
                        MessageBoxDefaultButton.Button1, 0);
                }
                else
                {
                    // On success the edit is committed, the row's changes are accepted, and every
                    // baseline is reset so IsModified reports false until the next edit.
                    fRow.EndEdit();

                    fRow.AcceptChanges();

                    fNewAppointment = false;
                    fSubject.Modified = false;
                    fLocation.Modified = false;
                    fDateTimeModified = false;
                    fInnerHtml = ((IHTMLDocument2)fDescription.Document).body.innerHTML;

                    if (fInnerHtml == null)
                    {
                        fInnerHtml = string.Empty;
                    }

                    if (Calendar.AllowCategories)
                    {
                        fOriginalCategory = fCategory.SelectedItem as Category;
                    }
                }
            }
            finally
            {
                Calendar.Release();
            }
        }

        private void Delete_Click(object sender, EventArgs e)
        {
            // A new appointment is dropped without confirmation; an existing one needs the user to
            // confirm, with its subject shown.
            if (!fNewAppointment && !Dialogs.ConfirmDelete.Confirm(this, fSubject.Text))
            {
                return;
            }

            // Set before closing so that CanNavigateAway finds no changes and does not ask to save
            // the deleted item.
            fIgnoreChange = true;

            if (fRow != null)
            {
                fRow.Delete();
            }

            // Clearing the address makes LocationUri report null after a delete.
            fUri = null;

            CloseWindow();
        }

        /// <summary>
        /// In all-day mode the time field is ignored and midnight of the start day is used.
        /// </summary>
        private DateTime GetCompleteStartDate()
        {
            DateTime dateValue = fStartDate.Value.Date;

            if (!fAllDay.Checked)
            {
                dateValue = dateValue.Add(fStartTime.Value.TimeOfDay);
            }

            return dateValue;
        }

        /// <summary>
        /// All-day ends move to the next midnight, so an end date of Friday gives Saturday 00:00.
        /// </summary>
        private DateTime GetCompleteEndDate()
        {
            DateTime dateValue = fEndDate.Value.Date;

            if (!fAllDay.Checked)
            {
                dateValue = dateValue.Add(fEndTime.Value.TimeOfDay);
            }
            else
            {
                // End dates are exclusive
                dateValue = dateValue.AddDays(1);
            }

            return dateValue;
        }

        /// <summary>
        /// Moving the start keeps fDuration and drags the end along: with start 09:00 and end
        /// 10:00, moving the start to 11:00 gives an end of 12:00. The guard stops the end handlers
        /// from reworking the duration while the end controls are set.
        /// </summary>
        private void StartDate_ValueChanged(object sender, EventArgs e)
        {
            if (fInUpdateDate)
            {
                return;
            }

            fInUpdateDate = true;
            DateTime completeStart = GetCompleteStartDate();
            DateTime completeEnd = completeStart.Add(fDuration);
            fEndDate.Value = completeEnd;
            fEndTime.Value = completeEnd;
            fDateTimeModified = true;
            fInUpdateDate = false;
        }

        /// <summary>
        /// Works like the start date handler: the combined start plus the kept duration sets both
        /// end fields.
        /// </summary>
        private void StartTime_ValueChanged(object sender, EventArgs e)
        {
            if (fInUpdateDate)
            {
                return;
            }

            fInUpdateDate = true;
            DateTime completeStart = GetCompleteStartDate();
            DateTime completeEnd = completeStart.Add(fDuration);
            fEndDate.Value = completeEnd;
            fEndTime.Value = completeEnd;
            fDateTimeModified = true;
            fInUpdateDate = false;
        }

        /// <summary>
        /// Editing the end changes the duration rather than the start. In all-day mode only dates
        /// are compared: an end day before the start day snaps back to the start day, otherwise the
        /// duration becomes the whole-day gap.
        /// </summary>
        private void EndDate_ValueChanged(object sender, EventArgs e)
        {
            if (fInUpdateDate)
            {
                return;
            }

            fInUpdateDate = true;
            
            if(fAllDay.Checked)
            {
                if (fEndDate.Value.Date < fStartDate.Value.Date)
                {
                    fEndDate.Value = fStartDate.Value.Date;
                }
                else
                {
                    fDuration = fEndDate.Value.Date - fStartDate.Value.Date;
                }
            }
            else
            {
                // Timed items compare full values. An end of 08:00 against a start of 09:00 snaps
                // the end to 09:00 and leaves fDuration as it was; an end of 10:30 gives a
                // duration of 01:30:00.
                DateTime completeStart = GetCompleteStartDate();
                DateTime completeEnd = GetCompleteEndDate();

                if (completeEnd < completeStart)
                {
                    // Two scenarios: we moved start, but the end stays the same
                    // or we moved the end, the start updates it
                    fEndDate.Value = completeStart;
                    fEndTime.Value = completeStart;
                }
                else
                {
                    fDuration = completeEnd - completeStart;
                }
            }

            fDateTimeModified = true;
            fInUpdateDate = false;
        }

        /// <summary>
        /// There is no all-day branch here; in all-day mode the end time field is disabled and
        /// GetCompleteEndDate ignores it.
        /// </summary>
        private void EndTime_ValueChanged(object sender, EventArgs e)
        {
            if (fInUpdateDate)
            {
                return;
            }

            fInUpdateDate = true;
            DateTime completeStart = GetCompleteStartDate();
            DateTime completeEnd = GetCompleteEndDate();

            if (completeEnd < completeStart)
            {
                fEndDate.Value = completeStart;
                fEndTime.Value = completeStart;
            }
            else
            {
                fDuration = completeEnd - completeStart;
            }

            fDateTimeModified = true;
            fInUpdateDate = false;
        }

        /// <summary>
        /// Whenever focus enters the screen, it is passed to the subject box.
        /// </summary>
        private void AppointmentDetail_Enter(object sender, EventArgs e)
        {
            fSubject.Focus();
        }

        /// <summary>
        /// Save runs only when something has changed; other commands go to whichever of the
        /// subject, location or description holds focus, taking the first one found.
        /// </summary>
        public void ExecuteCommand(Command command)
        {
            if (command is SaveCommand)
            {
                if (IsModified())
                {
                    Save();
                }

                return;
            }

            if (command is DeleteItemCommand)
            {
                Delete_Click(this, EventArgs.Empty);
            }


            foreach (Control control in fControlsForCommands)
            {
                if (control.ContainsFocus)
                {
                    ControlCommandTarget.ExecuteCommand(control, command);
                    break;
                }
            }
        }

        /// <summary>
        /// Querying Save also enables or disables the save toolbar button, so polling the status
        /// keeps that button in step with IsModified. Delete is always available with its own menu
        /// text; any other command is disabled unless one of the command controls has focus.
        /// </summary>
        public bool GetCommandStatus(Command command)
        {
            if (command is SaveCommand)
            {
                bool enabled = IsModified();
                fSaveAndClose.Enabled = enabled;

                return enabled;
            }

            if (command is DeleteItemCommand)
            {
                (command as DeleteItemCommand).DisplayText = Properties.Resources.DeleteAppointmentMenu;
                return true;
            }

            foreach (Control control in fControlsForCommands)
            {
                if (control.ContainsFocus)
                {
                    return ControlCommandTarget.GetCommandStatus( control, command );
                }
            }

            return false;
        }
    }
}
