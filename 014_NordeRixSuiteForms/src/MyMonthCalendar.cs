/*
 * Extends the month calendar to select one date at a time, to keep that date in step with the
 * other home-page controls that share its id, and to accept drops on a date. Choosing a date
 * publishes it through HomePageHelper.SetHomePageDate, and date-change events for the same id move
 * the selection back. DragEnter, DragOver and DragDrop all go through MyMonthCalendar_Drag, which
 * finds the date under the mouse with MyHitTest and returns the drop effect. Only a drop changes
 * Outlook items: appointments move, mail and notes become tasks, dragged tasks are rescheduled and
 * text becomes a task.
 */
using System;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;
using Microsoft.Office.Interop.Outlook;

namespace NordeRixSuiteForms
{
	/// <summary>
	/// Summary description for MyMonthCalendar.
	/// </summary>
	public class MyMonthCalendar : System.Windows.Forms.MonthCalendar, IRegisteredHomePageControl
	{
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Guid.Empty until SetHomePageId is called; while it is empty, choosing a date publishes
        /// nothing.
        /// </summary>
        private Guid m_homePageId = Guid.Empty;

		public MyMonthCalendar()
		{
            this.FirstDayOfWeek = System.Windows.Forms.Day.Default;
            this.SelectionStart = DateTime.Today;
            this.SelectionEnd = DateTime.Today;
            this.BackColor = System.Drawing.Color.White;
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.MaxSelectionCount = 1;
            this.Name = "NavCalendar";
            this.ScrollChange = 1;
            this.ShowToday = false;
            this.TitleBackColor = System.Drawing.Color.FromArgb(180, 180, 180);
            this.TitleForeColor = System.Drawing.Color.Black;

            this.AllowDrop = true;

            this.DragEnter += new DragEventHandler( MyMonthCalendar_DragEnter );
            this.DragOver += new DragEventHandler( MyMonthCalendar_DragOver );
            this.DragDrop += new DragEventHandler( MyMonthCalendar_DragDrop );
            this.DateSelected += new DateRangeEventHandler(MyMonthCalendar_DateSelected);
        }

        /// <summary>
        /// Mono sizes the calendar to its months only when its bounds are set, so they are set
        /// again: the height read next is that of the new number of months, as on Windows.
        /// </summary>
        public new System.Drawing.Size CalendarDimensions
        {
            get { return base.CalendarDimensions; }
            set { base.CalendarDimensions = value; this.Size = this.Size; }
        }

        public void SetHomePageId(Guid homePageId)
        {
            m_homePageId = homePageId;

            // Each call adds one more subscription to the static event.
            HomePageHelper.HomePageDateChange += new HomePageHelper.HomePageDateChangeDelegate(HomePageHelper_HomePageDateChange);
        }

        private void HomePageHelper_HomePageDateChange(Guid homePageId, DateTime date)
        {
            if (homePageId.Equals(m_homePageId))
            {
                // Setting the selection in code does not raise DateSelected, which fires on user
                // selection, so the date is not published again.
                this.SelectionStart = date;
                this.SelectionEnd = date;
            }
        }

        private void MyMonthCalendar_DateSelected(object sender, DateRangeEventArgs e)
        {
            if (!m_homePageId.Equals(Guid.Empty))
            {
                // Only the start is sent; with a one-day selection it is the chosen date.
                HomePageHelper.SetHomePageDate(m_homePageId, e.Start);
            }
        }

        private void MyMonthCalendar_DragDrop(object sender, DragEventArgs e)
        {
            // One routine decides the effect for enter, over and drop; only this caller passes
            // true, so only a drop changes items.
            e.Effect = MyMonthCalendar_Drag( sender, true, e );
        }

        private void MyMonthCalendar_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = MyMonthCalendar_Drag( sender, false, e );
        }

        private void MyMonthCalendar_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = MyMonthCalendar_Drag( sender, false, e );
        }

        private DragDropEffects MyMonthCalendar_Drag(object sender, bool bDrop, DragEventArgs e)
        {
            System.DateTime dtDate;
            // The current mouse position is converted from screen to client coordinates; if no
            // date lies under it, the effect is None.
            bool bDateHit = MyHitTest(this.PointToClient(System.Windows.Forms.Control.MousePosition), out dtDate);

            if (bDateHit)
            {
                // Items dragged from the view control are read from its current selection, not
                // from e.Data.
                if (HomePageHelper.IsAxViewCtlDragDrop(e))
                {
                    if (bDrop)
                    {
                        bool bTasksAdded = false;
                        object[] olxDragDropObjects = HomePageHelper.GetAxViewCtlDragSelection();
                        foreach (object obj in olxDragDropObjects)
                        {
                            if (obj is AppointmentItem)
                            {
                                AppointmentItem item = (AppointmentItem)obj;
                                // The appointment keeps its time of day on the new date. For
                                // example, a start at 14:30 on 3 March dropped on 10 March becomes
                                // 10 March 14:30:00, and any fraction of a second is dropped.
                                item.Start = new System.DateTime(dtDate.Year, dtDate.Month, dtDate.Day, item.Start.Hour, item.Start.Minute, item.Start.Second);
                                item.Save();
                            }
                            else if (obj is MailItem)
                            {
                                // Mail and notes become tasks on the dropped date; other item
                                // types in the selection are ignored.
                                OutlookHelper.CreateTaskFromMail((MailItem)obj, dtDate);
                                bTasksAdded = true;
                            }
                            else if (obj is NoteItem)
                            {
                                OutlookHelper.CreateTaskFromNote((NoteItem)obj, dtDate);
                                bTasksAdded = true;
                            }
                        }

                        // The task list is reloaded only when tasks were created; moving
                        // appointments alone does not reload it.
                        if (bTasksAdded)
                        {
                            HomePageHelper.ReloadHomePageTaskList(m_homePageId);
                        }
                    }

                    // Copy is also returned while hovering, without checking what the selection
                    // holds.
                    return DragDropEffects.Copy;
                }
                else
                {
                   MAPIFolder outlookTaskFolder = null;

                    try
                    {
                        // The default tasks folder supplies the store id, which is used both to
                        // read the task data and to open each task.
                        outlookTaskFolder = Connect.OutlookNamespace.GetDefaultFolder(OlDefaultFolders.olFolderTasks);
                        string[] taskIds = null;

                        // Fills taskIds from e.Data when task data is present; otherwise the text
                        // check below is tried.
                        if (HomePageHelper.GetFCTaskDataObject(e.Data, ref taskIds, outlookTaskFolder.StoreID))
                        {
                            if (bDrop)
                            {
                                foreach (string taskId in taskIds)
                                {
                                    TaskItem item = (TaskItem)Connect.OutlookNamespace.GetItemFromID(taskId, outlookTaskFolder.StoreID);
                                    // The new due date is the dropped day at the task's start time
                                    // of day, even when the start date is unset.
                                    System.DateTime newDateTime = new System.DateTime(dtDate.Year, dtDate.Month, dtDate.Day, item.StartDate.Hour, item.StartDate.Minute, item.StartDate.Second);

                                    if (item.StartDate != OutlookHelper.NULL_DATE)
                                    {
                                        // The start moves back by the old start-to-due span, so
                                        // the task keeps its length. For example, start 1 March
                                        // and due 4 March dropped on 10 March gives due 10 March
                                        // and start 7 March.
                                        System.TimeSpan ts = (item.DueDate - item.StartDate);
                                        item.StartDate = newDateTime - ts;
                                    }

                                    item.DueDate = newDateTime;
                                    if (item.Complete)
                                    {
                                        // Completed tasks get their completion date moved along
                                        // with the due date.
                                        item.DateCompleted = newDateTime;
                                    }

                                    item.Save();
                                }

                                HomePageHelper.ReloadHomePageTaskList(m_homePageId);
                            }

                            // Move is returned for task data whether or not this call is the drop.
                            return DragDropEffects.Move;
                        }
						else if (e.Data.GetDataPresent ( DataFormats.Text ) )
						{
                            string theValue = e.Data.GetData ( DataFormats.Text ).ToString () ;
                            if ( bDrop )
                            {
                                // The text becomes a new task dated on the dropped day, and then
                                // the task list is reloaded.
                                OutlookHelper.CreateTaskFromText( theValue, dtDate );
                                HomePageHelper.ReloadHomePageTaskList(m_homePageId);
                            }

                            return DragDropEffects.Copy;
						}
                    }
                    finally
                    {
                        // Runs on every exit from the try, so the folder is released whether task
                        // data, text or nothing matched.
                        Connect.CleanlyReleaseComObject(outlookTaskFolder);
                    }
                }
            }

            // Reached when no date is under the mouse, or when a drop that is not from the view
            // control holds neither task data nor text.
            return DragDropEffects.None;
        }

        /// <summary>
        /// Maps a client point to a calendar date. Leading and trailing days of the neighbouring
        /// months are reported by HitTest only by area, so they are resolved here through a
        /// current-month cell in the same column.
        /// </summary>
        public bool MyHitTest( Point pt, out System.DateTime date )
        {
            System.Windows.Forms.MonthCalendar.HitTestInfo hti = HitTest( pt );

            if ( hti.HitArea == System.Windows.Forms.MonthCalendar.HitArea.Date )
            {
                date = hti.Time;
                return true;
            }
            else if ( hti.HitArea == System.Windows.Forms.MonthCalendar.HitArea.PrevMonthDate )
            {
                // Scans down one pixel at a time in the same column until a current-month date is
                // hit or the point leaves ClientRectangle.
                int xx = pt.X;
                int yy = pt.Y;

                while ( HitTest(xx, yy).HitArea != System.Windows.Forms.MonthCalendar.HitArea.Date &&
                        this.ClientRectangle.Contains( xx, yy ) )
                    yy += 1;

                if ( HitTest(xx, yy).HitArea == System.Windows.Forms.MonthCalendar.HitArea.Date )
                {
                    // The first current-month cell found below is taken as one row down, so one
                    // week later. For example, in a March grid the cell under 26 February is 5
                    // March, and 5 March minus 7 days gives 26 February.
                    date = HitTest(xx, yy).Time.AddDays( -7 );
                    return true;
                }
            }
            else if ( hti.HitArea == System.Windows.Forms.MonthCalendar.HitArea.NextMonthDate )
            {
                int xx = pt.X;
                int yy = pt.Y;

                // Same search upward for trailing next-month days. For example, the cell above 2
                // April in a March grid is 26 March, and adding 7 days gives 2 April.
                while ( HitTest(xx, yy).HitArea != System.Windows.Forms.MonthCalendar.HitArea.Date &&
                        this.ClientRectangle.Contains( xx, yy ) )
                    yy -= 1;

                if ( HitTest(xx, yy).HitArea == System.Windows.Forms.MonthCalendar.HitArea.Date )
                {
                    date = HitTest(xx, yy).Time.AddDays( 7 );
                    return true;
                }
            }

            // When no date is found, date is DateTime's default value and the result is false.
            date = new System.DateTime();
            return false;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                HomePageHelper.HomePageDateChange -= new HomePageHelper.HomePageDateChangeDelegate(HomePageHelper_HomePageDateChange);
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
	}
}
