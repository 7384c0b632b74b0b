/*
 * Hosts the calendar page: a month calendar and a task list on one side of a splitter, and an
 * appointment schedule on the other, bound to the Appointments table. The month calendar shares
 * the appointment schedule's Schedule, so both show the same appointments. Navigation can restore
 * a saved schedule layout from the state stream and jump to a date given in the "date" query
 * value. Commands go to the task list only while it has focus, and everything else goes to the
 * appointment schedule.
 */
using System;
using System.Windows.Forms;
using Garviria.OnCourse.Calendar;
using Garviria.OnCourse.Dialogs;
using Garviria.OnCourse.Properties;
using Garviria.Win32;
using System.Web;
using System.IO;

namespace Garviria.OnCourse.Calendar {
    public partial class CalendarPage : UserControl, INavTarget, ICommandTarget {

        public String Title {
            get { return Resources.CalendarTitle; }
        }

        public System.Drawing.Image Image {
            get { return Resources.calendar; }
        }

        public Uri LocationUri {
            get { return fUri; }
        }

        public CalendarPage() {
            InitializeComponent();
            I18N.LocalizeControl(this);
            // Binding the default view shows every appointment row and follows later changes to
            // the table.
            fAppointmentSchedule.DataSource = Calendar.CalendarSet.Appointments.DefaultView;
            fCalendar.Schedule = fAppointmentSchedule.Schedule;
            fCalendar.CurrentDate = DateTime.Today;
        }

        protected override void OnLoad( EventArgs e ) {
            base.OnLoad( e );
            //Force a last-minute refresh of the calendar to
            //hopefully calculate the column sizes correctly
            Int32 oldHeight = fCalendar.Height;
            fCalendar.Height = oldHeight - 1;
            fCalendar.Height = oldHeight;
        }

        /// <summary>
        /// Both child views receive the same host, so they can navigate on their own.
        /// </summary>
        public void
        Initialize(INavHost navHost) {
            fNavHost = navHost;
            fTaskView.Initialize( navHost );
            fAppointmentSchedule.Initialize( navHost );
        }

        /// <summary>
        /// This page holds no unsaved edits, so it never blocks navigation.
        /// </summary>
        public Boolean
        CanNavigateAway() {
            return true;
        }

        public void Navigate(Uri uri, NavigationArgs args) {
            fUri = uri;

            MemoryStream stream;
            // The state is the layout stream made by GetState; it is rewound because an earlier
            // load may have read it to the end.
            if( args.State is MemoryStream ) {
                stream = args.State as MemoryStream;
                stream.Position = 0;
                fAppointmentSchedule.LoadLayoutFile( stream );
            }

            // A missing or unparsable date makes TryParse return false, and the schedule keeps its
            // current date.
            String strDate = HttpUtility.ParseQueryString( uri.Query )["date"];
            DateTime date;
            if( DateTime.TryParse( strDate, out date ) ) {
                fAppointmentSchedule.Schedule.Date = date;
            }
        }

        public void
        PerformRefresh() {
        }

        public String
        Find( String targetName ) {
            return String.Empty;
        }

        /// <summary>
        /// Returns a new stream holding the current schedule layout, already rewound so that
        /// Navigate can read it.
        /// </summary>
        public Object
        GetState() {
            MemoryStream stream = new MemoryStream();
            fAppointmentSchedule.SaveLayoutFile( stream );
            stream.Position = 0;
            return stream;
        }

        public Boolean
        GetCommandStatus( Command command ) {
            // The go-to command always goes to the appointment schedule, whichever view has focus.
            if( command is ShowGoToCommand || !fTaskView.ContainsFocus ) {
                return fAppointmentSchedule.GetCommandStatus( command );
            }
            else {
                return fTaskView.GetCommandStatus( command );
            }
        }

        public void
        ExecuteCommand( Command command ) {
            if( command is ShowGoToCommand || !fTaskView.ContainsFocus ) {
                fAppointmentSchedule.ExecuteCommand( command );
            }
            else {
                fTaskView.ExecuteCommand( command );
            }
        }

        private Uri fUri;
        private INavHost fNavHost;
    }
}
