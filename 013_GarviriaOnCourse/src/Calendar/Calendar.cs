/*
 * Keeps one shared calendar data set for the program, filled on the first read of CalendarSet by
 * the callback given to Initialize, and guarded by a mutex through Lock and Release. Initialize
 * also registers a search provider that, while holding that lock, turns each unchanged or newly
 * added appointment and task into a search document with a detail URL, optionally wrapped for a
 * browser target. PopupInspectors decides which types the tabbed browser maps the appointment and
 * task detail hosts to. Static navigation events let host code take over creating, opening or
 * closing items, and the On helpers report whether a handler claimed the action.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using System.Web;
using Garviria.Win32;
using Janus.Windows.Schedule;
using Garviria.OnCourse.Properties;

using Janus.Windows.Schedule.Event;
using Janus.Windows.Schedule.Painter;

namespace Garviria.OnCourse.Calendar
{
    /// <summary>
    /// Calendar class holds the calendar data and handles library initialization.
    /// </summary>
    public static class Calendar
    {
        /// <summary>
        /// Deferred loader, invoked at most once and only from the CalendarSet getter; it stays
        /// null unless Initialize supplied one.
        /// </summary>
        private static InitializeCalendarDelegate sHandler;
        /// <summary>
        /// Set before the handler runs, so a handler that reads CalendarSet itself gets the same
        /// set instead of recursing, and a handler that throws is not retried.
        /// </summary>
        private static bool sInitializeDataCalled;
        private static CalendarSet sCalendarSet;
        /// <summary>
        /// A Mutex is owned by the thread that acquired it, so Release must run on the same thread
        /// as the matching Lock; nested Lock calls on one thread need as many Release calls.
        /// </summary>
        private static Mutex sMutex;
        /// <summary>
        /// Null or empty leaves search URLs unwrapped; any other value makes them x-target URLs
        /// that name this target.
        /// </summary>
        private static string sDefaultTarget;
        private static bool sAllowCategories;
        private static View fDefaultView;
        private static bool fPopupInspectors;

        static Calendar()
        {
            sHandler = null;
            sInitializeDataCalled = false;
            sCalendarSet = new CalendarSet();
            sMutex = new Mutex();
            sDefaultTarget = null;
            sAllowCategories = true;
            fDefaultView = View.DayView;
            // Going through the property rather than the field runs its setter, so the detail host
            // mappings exist as soon as the class is first touched.
            PopupInspectors = true; // automatically sets TabbedBrowser mappings
        }

        /// <summary>
        /// Gets or sets the default browser target to supply to appointment and task shortcut URLs to the search product.
        /// </summary>
        public static string DefaultTarget
        {
            get { return sDefaultTarget; }
            set { sDefaultTarget = value; }
        }

        /// <summary>
        /// Gets or sets a value which indicates whether the interface should allow users to assign item categories.
        /// </summary>
        public static bool AllowCategories
        {
            get { return sAllowCategories; }
            set { sAllowCategories = value; }
        }

        /// <summary>
        /// Gets or sets the starting calendar view when invoking <see cref="AppointmentForm.Go"/> or <see cref="TaskForm.Go"/>.
        /// </summary>
        /// <value>The default view.</value>
        public static View DefaultView
        {
            get { return fDefaultView; }
            set { fDefaultView = value; }
        }

        /// <summary>
        /// Gets or sets whether appointments and tasks are opened in popups (<see cref="HtmlBrowserForm"/>) or in as
        /// graphical panels within the main browser window (<see cref="TabbedBrowser"/>). The default is true.
        /// </summary>
        /// <value>The popup inspectors.</value>
        public static bool PopupInspectors
        {
            get { return fPopupInspectors; }
            set
            {
                fPopupInspectors = value;

                if (fPopupInspectors)
                {
                    // Popup mode binds both detail host names to the standalone form types.
                    TabbedBrowser.MapHost("appointmentdetail", typeof(AppointmentForm));
                    TabbedBrowser.MapHost("taskdetail", typeof(TaskForm));
                }
                else
                {
                    // Panel mode binds the same two names to the detail panel types, so changing
                    // the property later replaces the earlier choice.
                    TabbedBrowser.MapHost("appointmentdetail", typeof(AppointmentDetail));
                    TabbedBrowser.MapHost("taskdetail", typeof(TaskDetail));
                }
            }
        }

        /// <summary>
        /// Overrides the default deferred initialization mechanism to specified delegate.
        /// </summary>
        /// <param name="handler">Callback function used to initialize calendar data.</param>
        public static void Initialize(InitializeCalendarDelegate handler)
        {
            // Cache handler for deferred initialization (default references null)
            sHandler = handler;
            // The provider is handed to the searcher, which calls Searcher_DocumentProvider
            // whenever it enumerates calendar items.
            Searcher.RegisterDocumentProvider(new DocumentProvider(Searcher_DocumentProvider));
        }

        private static void Searcher_DocumentProvider(Searcher searcher)
        {
            // The lock is held across both loops so rows cannot change mid-scan; the finally block
            // releases it even if the searcher throws.
            Lock();

            try
            {
                // Reading CalendarSet here can run the deferred handler for the first time, and it
                // then runs while the mutex is held.
                foreach (CalendarSet.AppointmentsRow row in CalendarSet.Appointments)
                {
                    // Only Unchanged and Added rows are indexed; Modified, Deleted and Detached
                    // rows are skipped.
                    if (row.RowState == DataRowState.Unchanged
                        || row.RowState == DataRowState.Added)
                    {
                        DocumentFields fields = new DocumentFields();

                        // The row id is resolved as a relative URI against AppointmentDetail.Uri,
                        // so id 42 is resolved as "42" against that base.
                        fields.Url = new Uri(AppointmentDetail.Uri,
                            row.Id.ToString(CultureInfo.InvariantCulture)).AbsoluteUri;

                        if (!String.IsNullOrEmpty(sDefaultTarget))
                        {
                            fields.Url = String.Format(CultureInfo.InvariantCulture,
                                "x-target://{0}/?url={1}",
                                    sDefaultTarget, HttpUtility.UrlEncode(fields.Url));
                        }

                        fields.Title = row.Text;
                        fields.Context = "Appointment";

                        UriBuilder ub = new UriBuilder(TabbedBrowser.CreateUriFromType(typeof(CalendarPage)));
                        // StartTime.Date cuts off the time of day, so a 14:30 start still links to
                        // midnight of that day; DateTime.ToString uses the current culture.
                        ub.Query = "date=" + row.StartTime.Date.ToString();

                        fields.Links = new DocumentLink[] {
                            new DocumentLink(ub.Uri.AbsoluteUri, Resources.ViewDay)
                        };

                        // The description goes in as the HTML body, and the title and location,
                        // joined by a newline, as the extra text.
                        searcher.SearchHtml(fields, row.Description, String.Format(CultureInfo.InvariantCulture,
                            "{0}\n{1}", row.Text, row.Location));
                    }
                }

                foreach (CalendarSet.TasksRow row in CalendarSet.Tasks)
                {
                    if (row.RowState == DataRowState.Unchanged
                        || row.RowState == DataRowState.Added)
                    {
                        DocumentFields fields = new DocumentFields();

                        fields.Url = new Uri(TaskDetail.Uri,
                            row.Id.ToString(CultureInfo.InvariantCulture)).AbsoluteUri;

                        if (!String.IsNullOrEmpty(sDefaultTarget))
                        {
                            fields.Url = String.Format(CultureInfo.InvariantCulture,
                                "x-target://{0}/?url={1}",
                                    sDefaultTarget, HttpUtility.UrlEncode(fields.Url));
                        }

                        fields.Title = row.Text;
                        fields.Context = "Task";

                        // Unlike appointments, task links open the calendar page with no date
                        // query.
                        fields.Links = new DocumentLink[] {
                            new DocumentLink(TabbedBrowser.CreateUriFromType(typeof(CalendarPage)).AbsoluteUri,
                                    Resources.OpenTasks)
                        };

                        searcher.SearchHtml(fields, row.Description, row.Text);
                    }
                }
            }
            finally
            {
                Release();
            }
        }

        /// <summary>
        /// Gets the data and helper methods used by the Calendar.
        /// </summary>
        public static CalendarSet CalendarSet
        {
            get
            {
                // Lazy first-use load; after this, every read returns the same set without calling
                // the handler again.
                if (!sInitializeDataCalled)
                {
                    sInitializeDataCalled = true;
                    if (sHandler != null)
                        sHandler();
                }

                return sCalendarSet;
            }
        }

        /// <summary>
        /// Provides safe access to the DataSet by locking. Make sure you use the matching <see cref="Release"/> function after usage.
        /// </summary>
        public static void Lock()
        {
            // Blocks with no timeout until the mutex is free.
            sMutex.WaitOne();
        }

        /// <summary>
        /// Releases the lock set up by <see cref="Lock"/>.
        /// </summary>
        public static void Release()
        {
            // ReleaseMutex throws if the calling thread does not own the mutex, so Release without
            // a prior Lock on this thread fails.
            sMutex.ReleaseMutex();
        }

        // ----------------------------------

        public delegate void ItemNavigateEventHandler(object sender, ItemNavigateEventArgs args);

        /// <summary>
        /// Handled starts false; a subscriber sets it to true to take over the navigation instead
        /// of the caller's default.
        /// </summary>
        public class ItemNavigateEventArgs : HandledEventArgs
        {
            private int fId;
            private INavHost fNavHost;
            private Uri fDefaultUri;

            /// <summary>
            /// An id of -1 marks navigation that has no existing item, as used for the New events.
            /// </summary>
            public ItemNavigateEventArgs(INavHost navHost, Uri defaultUri)
                : this(navHost, defaultUri, -1)
            {
            }

            public ItemNavigateEventArgs(INavHost navHost, Uri defaultUri, int id)
            {
                fNavHost = navHost;
                fDefaultUri = defaultUri;
                fId = id;
            }

            public INavHost NavHost
            {
                get { return fNavHost; }
                set { fNavHost = value; }
            }

            public int Id
            {
                get { return fId; }
                set { fId = value; }
            }

            /// <summary>
            /// Read-only for subscribers; the Close helpers pass null here.
            /// </summary>
            public Uri DefaultUri
            {
                get { return fDefaultUri; }
            }
        }

        // ----------------------------------

        public static event ItemNavigateEventHandler NewAppointment;
        public static event ItemNavigateEventHandler NewTask;
        public static event ItemNavigateEventHandler OpenAppointment;
        public static event ItemNavigateEventHandler OpenTask;
        public static event ItemNavigateEventHandler CloseAppointment;
        public static event ItemNavigateEventHandler CloseTask;

        /// <summary>
        /// Returns true only when a subscriber set Handled; with no subscribers it returns false so
        /// the caller goes ahead with its default. All subscribers share one args object, so a
        /// later one can clear Handled.
        /// </summary>
        internal static bool OnNewAppointment(object sender, INavHost navHost, Uri defaultUri)
        {
            if (NewAppointment != null)
            {
                ItemNavigateEventArgs e = new ItemNavigateEventArgs(navHost, defaultUri);
                NewAppointment(sender, e);
                if (e.Handled)
                    return true;
            }
            return false;
        }

        internal static bool OnNewTask(object sender, INavHost navHost, Uri defaultUri)
        {
            if (NewTask != null)
            {
                ItemNavigateEventArgs e = new ItemNavigateEventArgs(navHost, defaultUri);
                NewTask(sender, e);
                if (e.Handled)
                    return true;
            }
            return false;
        }

        internal static bool OnOpenAppointment(object sender, INavHost navHost, Uri defaultUri, int id)
        {
            if (OpenAppointment != null)
            {
                ItemNavigateEventArgs e = new ItemNavigateEventArgs(navHost, defaultUri, id);
                OpenAppointment(sender, e);
                if (e.Handled)
                    return true;
            }
            return false;
        }

        internal static bool OnOpenTask(object sender, INavHost navHost, Uri defaultUri, int id)
        {
            if (OpenTask != null)
            {
                ItemNavigateEventArgs e = new ItemNavigateEventArgs(navHost, defaultUri, id);
                OpenTask(sender, e);
                if (e.Handled)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Close events carry only the host and item id, with no default URI.
        /// </summary>
        internal static bool OnCloseAppointment(object sender, INavHost navHost, int id)
        {
            if (CloseAppointment != null)
            {
                ItemNavigateEventArgs e = new ItemNavigateEventArgs(navHost, null, id);
                CloseAppointment(sender, e);
                if (e.Handled)
                    return true;
            }
            return false;
        }

        internal static bool OnCloseTask(object sender, INavHost navHost, int id)
        {
            if (CloseTask != null)
            {
                ItemNavigateEventArgs e = new ItemNavigateEventArgs(navHost, null, id);
                CloseTask(sender, e);
                if (e.Handled)
                    return true;
            }
            return false;
        }

        // ----------------------------------

        public enum View
        {
            DayView,
            MonthView,
            WeekView,
            WorkWeek,
        }
    }
}
