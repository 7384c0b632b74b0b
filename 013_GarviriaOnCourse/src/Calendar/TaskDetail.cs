/*
 * Edits one to-do task, either a new one or a row of Calendar.CalendarSet.Tasks found by the
 * numeric id in the navigation URI, and saves or deletes it back to that table. Navigate loads the
 * row's values into the controls and records baselines (fInnerHtml, fOriginalCategory,
 * fDateChanged, the subject's Modified flag), and IsModified compares the controls against those
 * baselines and the row. Save writes the controls into the row inside Calendar.Lock/Release and
 * then resets the baselines. Initialize must run before Navigate, because SetTitle reports every
 * title change through fNavHost.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Garviria.OnCourse.Calendar;
using Garviria.Win32;
using System.Drawing;
using System.Globalization;
using System.Web;

namespace Garviria.OnCourse.Calendar {
    public partial class TaskDetail : UserControl, INavTarget, ICommandTarget {
        /// <summary>
        /// Base address of every task page; a saved task's address is this URI with its id appended
        /// as the path.
        /// </summary>
        private static Uri sUri = new Uri( TabbedBrowser.Scheme + "://taskdetail" );

        public static Uri Uri {
            get { return sUri; }
        }

        public String Title {
            get { return this.Text; }
        }

        public Image Image {
            get { return fImage; }
        }

        public Uri LocationUri {
            get { return fUri; }
        }

        private int fId = -1;//-1 is a new task being created
        /// <summary>
        /// Set only by Delete_Click so that IsModified reports no changes and closing a deleted
        /// task never asks to save it.
        /// </summary>
        private bool fIgnoreChange = false;

        /// <summary>
        /// Sizes the date and priority boxes alike, hides the category row when categories are off,
        /// and fills the category list with Category.None first.
        /// </summary>
        public TaskDetail() {
            InitializeComponent();
            I18N.LocalizeControl( this );

            // The start date box gets the wider of a formatted sample date and the longest
            // priority text, each padded with four extra characters of room.
            using( Graphics g = Graphics.FromHwnd( IntPtr.Zero ) ) {
                String lng = new DateTime( 2999, 12, 12 ).ToShortDateString()
                             + "0000";
                String prt = fPriority.Items[0].ToString();
                for( int i = 1; i < fPriority.Items.Count; i++ ) {
                    if( fPriority.Items[i].ToString().Length > prt.Length ) {
                        prt = fPriority.Items[i].ToString();
                    }
                }
                prt += "0000";

                fStartDate.Width = (int)Math.Max( g.MeasureString( lng, fStartDate.Font ).Width,
                                                 g.MeasureString( prt, fPriority.Font ).Width );
                // Giving all three boxes the same width keeps the date and priority columns
                // aligned.
                fDueDate.Width = fStartDate.Width;
                fPriority.Width = fStartDate.Width;
            }
            fImage = global::Garviria.OnCourse.Properties.Resources.Task;

            // The surrounding fBorder panel draws the description's frame, so the browser's own 3D
            // borders are turned off.
            fDescription.HostFlags |= HostFlags.DOCHOSTUIFLAG_NO3DBORDER |
                                      HostFlags.DOCHOSTUIFLAG_NO3DOUTERBORDER;
            fDescription.UserMode = false;

            // Editing commands are forwarded to whichever of these controls has focus; see
            // ExecuteCommand and GetCommandStatus.
            fControlsForCommands = new Object[] { fSubject, fDescription };

            if( Calendar.AllowCategories ) {
                fCategory.Items.Add( Category.None );
                fCategory.Items.AddRange( Categories.List.ToArray() );
            }
            else {
                fCategoryLabel.Visible = false;
                fCategory.Visible = false;
                // Moves the description panel's top up to the hidden category row while keeping
                // its bottom edge fixed, so it takes the freed space.
                fBorder.SetBounds( fBorder.Left, fCategory.Top, fBorder.Width, fBorder.Bottom - fCategory.Top );
            }
        }

        public void
        Initialize( INavHost navHost ) {
            fNavHost = navHost;
        }

        /// <summary>
        /// Asks Yes/No/Cancel only when IsModified is true; Yes saves and leaves, No leaves without
        /// saving, and Cancel keeps the page open.
        /// </summary>
        public Boolean
        CanNavigateAway() {
            if( IsModified() ) {
                DialogResult res = MessageBox.Show( this, Properties.Resources.SaveTask,
                                                    Text, MessageBoxButtons.YesNoCancel,
                                                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button1 );
                if( res == DialogResult.Yes ) {
                    Save();
                }
                else if( res == DialogResult.Cancel ) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Loads the task named by the URI path, or sets up a blank task when the path is empty or
        /// no usable row is found.
        /// </summary>
        public void
        Navigate( Uri uri, NavigationArgs args ) {
            fUri = uri;

            // Drops the leading slash of the path; for a path of "/42" this gives "42" and so fId
            // 42, while a non-numeric path makes Int32.Parse throw.
            String subPath = uri.LocalPath.Substring( 1 );
            if( subPath.Length > 0 ) {
                fNewTask = false;
                fId = Int32.Parse( subPath, CultureInfo.InvariantCulture );
                fRow = Calendar.CalendarSet.Tasks.FindById( fId );
            }

            // A row that was deleted or detached since it was listed is treated like a missing one
            // and opens as a new task.
            if( fRow != null &&
                fRow.RowState != System.Data.DataRowState.Deleted &&
                fRow.RowState != System.Data.DataRowState.Detached ) {

                if( Calendar.AllowCategories ) {
                    // A category id that is no longer in Categories.List leaves no original
                    // category, so the task loads as uncategorized.
                    if( !fRow.IsCategoryNull() &&
                        Categories.List.Contains( fRow.Category ) ) {

                        fCategory.SelectedItem = Categories.List[fRow.Category];
                        fOriginalCategory = (fCategory.SelectedItem as Category);
                    }
                    else {
                        fOriginalCategory = null;
                    }
                }

                fSubject.Text = fRow.Text;

                // The stored HTML is kept as the baseline that IsModified compares the browser's
                // current body against.
                fInnerHtml = fRow.Description;

                if( fRow.IsStartDateNull() ) {
                    fStartDate.IsNullDate = true;
                }
                else {
                    fStartDate.Value = fRow.StartDate;
                }
                if( fRow.IsDueDateNull() ) {
                    fDueDate.IsNullDate = true;
                }
                else {
                    fDueDate.Value = fRow.DueDate;
                }
                // Setting the date values above can raise the ValueChanged handlers, which set
                // fDateChanged; clearing it here keeps a freshly loaded task from counting as
                // modified.
                fDateChanged = false;
                fPriority.SelectedIndex = fRow.Priority;
                fCompleted.Checked = fRow.Completed;
            }
            else {
                fRow = null;
                fId = -1;
                fNewTask = true;
                // A new task starts on the second priority item and with both dates empty.
                fPriority.SelectedIndex = 1;
                fStartDate.IsNullDate = true;
                fDueDate.IsNullDate = true;
                fDateChanged = false;
                fInnerHtml = String.Empty;

                if( Calendar.AllowCategories ) {
                    // A "category" query value preselects that category for the new task; a value
                    // that is not a valid Guid makes the Guid constructor throw.
                    String id = HttpUtility.ParseQueryString( uri.Query )["category"];
                    if( id != null && id.Length > 0 ) {
                        Guid guid = new Guid( id );
                        fCategory.SelectedItem = Categories.List[guid];
                        fOriginalCategory = (fCategory.SelectedItem as Category);
                    }
                }
            }

            fTarget = args.Target;
            // The description is loaded after the other fields, from the saved HTML or an empty
            // string.
            fDescription.Immediate( fInnerHtml );

            SetTitle();
        }

        public void
        PerformRefresh() {

        }

        public String
        Find( String targetName ) {
            return null;
        }

        public Object
        GetState() {
            return null;
        }

        /// <summary>
        /// Builds "subject - task title" and uses the untitled text when the subject is empty; it
        /// runs on every subject keystroke as well.
        /// </summary>
        private void
        SetTitle() {
            Text = String.Format( CultureInfo.InvariantCulture, "{0} - {1}",
                                  fSubject.Text.Length > 0 ? fSubject.Text : Properties.Resources.Untitled,
                                  Properties.Resources.TaskTitle );
            fNavHost.TitleChange( Title );
        }

        private void
        Subject_TextChanged( object sender, EventArgs e ) {
            SetTitle();
        }

        /// <summary>
        /// Keeps the start date no later than the due date: moving the start past the due date
        /// moves the due date along with it. If that assignment raises DueDate_ValueChanged, its
        /// check finds the two dates equal and changes nothing.
        /// </summary>
        private void
        StartDate_ValueChanged( object sender, EventArgs e ) {
            if( !fDueDate.IsNullDate &&
                !fStartDate.IsNullDate &&
                fStartDate.Value > fDueDate.Value ) {
                fDueDate.Value = fStartDate.Value;
            }
            fDateChanged = true;
        }

        /// <summary>
        /// The mirror rule: a due date set before the start date pulls the start date back to match
        /// it.
        /// </summary>
        private void
        DueDate_ValueChanged( object sender, EventArgs e ) {
            if( !fDueDate.IsNullDate &&
                !fStartDate.IsNullDate &&
                fDueDate.Value < fStartDate.Value ) {
                fStartDate.Value = fDueDate.Value;
            }
            fDateChanged = true;
        }

        private void
        Save_Click( object sender, EventArgs e ) {
            Save();
        }

        private void
        Close_Click( object sender, EventArgs e ) {
            CloseWindow();
        }

        /// <summary>
        /// When Calendar.OnCloseTask returns true, nothing more is done here; otherwise the host
        /// closes this page.
        /// </summary>
        private void
        CloseWindow() {
            if( Calendar.OnCloseTask( this, fNavHost, fId ) ) {
            }
            else
                fNavHost.CloseTarget();
        }

        /// <summary>
        /// Only existing tasks ask for confirmation; a new, unsaved task is discarded at once.
        /// </summary>
        private void
        Delete_Click( object sender, EventArgs e ) {
            if( !fNewTask ) {
                if( !Dialogs.ConfirmDelete.Confirm( this, fSubject.Text ) ) {
                    return;
                }
            }

            // Set before closing so that the save prompt in CanNavigateAway, reached through
            // IsModified, is skipped.
            fIgnoreChange = true;
            if( fRow != null ) {
                fRow.Delete();
            }

            // Clearing the location leaves LocationUri null for a task that no longer exists.
            fUri = null;
            CloseWindow();
        }

        /// <summary>
        /// Checks run from cheapest to costliest, and the first one that finds a difference
        /// decides.
        /// </summary>
        private Boolean
        IsModified() {
            if( fIgnoreChange ) {
                return false;
            }

            // A new task always counts as modified, so leaving one always prompts, even if every
            // field is still blank.
            if( fNewTask ) {
                return true;
            }

            // The row may have been deleted elsewhere while this page was open; there is then
            // nothing to compare it with.
            if( fRow.RowState == System.Data.DataRowState.Deleted ) {
                return false;
            }

            if( fRow.RowState == System.Data.DataRowState.Detached ) {
                return false;
            }

            if( fSubject.Modified ) {
                return true;
            }

            // A null body HTML is treated as an empty string so that it equals an empty baseline.
            String innerHtml = ((mshtml.IHTMLDocument2)fDescription.Document).body.innerHTML;
            if( innerHtml == null ) innerHtml = String.Empty;
            if( innerHtml != fInnerHtml ) {
                return true;
            }
            // Completion and priority are compared directly with the row, since Save writes them
            // there.
            if( fCompleted.Checked != fRow.Completed ) {
                return true;
            }
            if( fPriority.SelectedIndex != fRow.Priority ) {
                return true;
            }
            if( fDateChanged ) {
                return true;
            }

            // The selected category is compared with the one captured at load or at the last save.
            if( Calendar.AllowCategories ) {
                Category cat = fCategory.SelectedItem as Category;
                if( cat != fOriginalCategory ) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes every field into the task row while holding the calendar lock, which is released
        /// even if a step throws.
        /// </summary>
        private void
        Save() {
            try {
                Calendar.Lock();
                // A row deleted or detached while the page was open is saved as a new row rather
                // than written to the dead one.
                if( fNewTask ||
                    fRow.RowState == System.Data.DataRowState.Deleted ||
                    fRow.RowState == System.Data.DataRowState.Detached ) {

                    fRow = Calendar.CalendarSet.Tasks.NewTasksRow();
                    fNewTask = true;
                }
                // BeginEdit, the assignments below and EndEdit apply all the field changes to the
                // row as a single edit.
                fRow.BeginEdit();

                fRow.Text = fSubject.Text;
                // The raw body HTML is stored as is; only the baseline below turns null into an
                // empty string.
                fRow.Description = ((mshtml.IHTMLDocument2)fDescription.Document).body.innerHTML;
                fRow.Priority = fPriority.SelectedIndex;
                fRow.Completed = fCompleted.Checked;
                if( fStartDate.IsNullDate ) {
                    fRow.SetStartDateNull();
                }
                else {
                    // Only the date part is kept, so any time of day in the picker is dropped.
                    fRow.StartDate = fStartDate.Value.Date;
                }
                if( fDueDate.IsNullDate ) {
                    fRow.SetDueDateNull();
                }
                else {
                    fRow.DueDate = fDueDate.Value.Date;
                }

                if( Calendar.AllowCategories ) {
                    if( fCategory.SelectedItem is Category ) {
                        fRow.Category = (fCategory.SelectedItem as Category).Id;
                    }
                    else {
                        fRow.SetCategoryNull();
                    }
                }

                // Adding the row gives it its Id, which becomes this page's address, for example
                // the task URI followed by "/42" when the Id is 42.
                if( fNewTask ) {
                    fNewTask = false;
                    Calendar.CalendarSet.Tasks.AddTasksRow( fRow );
                    fId = fRow.Id;
                    fUri = new Uri( Uri, fId.ToString( CultureInfo.InvariantCulture ) );
                }

                fRow.EndEdit();
                // AcceptChanges marks the row unchanged, so later RowState checks see neither
                // Added nor Modified.
                fRow.AcceptChanges();

                // Resets every baseline to the values just saved, so IsModified returns false
                // until the next edit.
                fSubject.Modified = false;
                fDateChanged = false;

                String innerHtml = ((mshtml.IHTMLDocument2)fDescription.Document).body.innerHTML;
                if( innerHtml == null ) {
                    innerHtml = String.Empty;
                }
                fInnerHtml = innerHtml;

                if( Calendar.AllowCategories ) {
                    fOriginalCategory = fCategory.SelectedItem as Category;
                }
            }
            finally {
                Calendar.Release();
            }
        }

        private void
        TaskDetail_Enter( object sender, EventArgs e ) {
            fSubject.Focus();
        }

        /// <summary>
        /// Save runs only when there are changes and consumes the command; other commands go to the
        /// focused subject or description control.
        /// </summary>
        public void
        ExecuteCommand( Command command ) {
            if( command is SaveCommand )
            {
                if( IsModified() )
                {
                    Save();
                }
                return;
            }
            else if( command is DeleteItemCommand ) {
                Delete_Click( this, EventArgs.Empty );
            }

            foreach( Control c in fControlsForCommands ) {
                if( c.ContainsFocus ) {
                    ControlCommandTarget.ExecuteCommand( c, command );
                    break;
                }
            }
        }

        /// <summary>
        /// Polling the save status also enables or disables the toolbar save button, so the button
        /// follows IsModified.
        /// </summary>
        public Boolean
        GetCommandStatus( Command command ) {
            if( command is SaveCommand ) {
                Boolean status = IsModified();
                fSaveAndClose.Enabled = status;
                return status;
            }
            else if( command is DeleteItemCommand ) {
                (command as DeleteItemCommand).DisplayText = Properties.Resources.DeleteTaskMenu;
                // Delete is always available for this page.
                return true;
            }
            else {
                foreach( Control c in fControlsForCommands ) {
                    if( c.ContainsFocus ) {
                        return ControlCommandTarget.GetCommandStatus( c, command );
                    }
                }
            }

            return false;
        }

        private INavHost fNavHost;
        private Uri fUri;
        private Boolean fNewTask;
        /// <summary>
        /// Null while a new task has not yet been saved.
        /// </summary>
        private CalendarSet.TasksRow fRow;
        private Boolean fDateChanged;
        private String fInnerHtml;
        private String fTarget;
        private Image fImage;
        /// <summary>
        /// The category selected at load or at the last save; null means none.
        /// </summary>
        private Category fOriginalCategory;
        private Object[] fControlsForCommands;
    }
}
