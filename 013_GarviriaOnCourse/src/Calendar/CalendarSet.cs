/*
 * The calendar's data set: an Appointments table (Id, Text, Location, Description, StartTime,
 * EndTime, Category) that the schedule shows, and a Tasks table (Id, Text, Description,
 * StartDate, DueDate, Priority, Completed, Tag, Category) that the task list shows. Both are
 * typed the way the calendar code reads them: rows with properties per column read, Is/SetXNull for
 * the columns that may be empty, NewXRow, AddXRow and FindById, and a typed row-changed event.
 * Id counts up by itself, and Text, Location and Description default to empty text so that a
 * row the schedule adds can be read at once. Priority is 0 (high), 1 (medium) or 2 (low).
 */
using System;
using System.Collections;
using System.Data;

namespace Garviria.OnCourse.Calendar
{
    /// <summary>
    /// Builds two typed tables on one generic base: CalendarTable&lt;TRow&gt; keeps a factory
    /// delegate that DataTable calls through NewRowFromBuilder, so every row a table creates is an
    /// AppointmentsRow or a TasksRow. Each table's constructor adds its columns through the static
    /// helpers, and each row keeps its own table so its properties can reach the column objects.
    /// Typed getters cast the stored value directly, so a column holding DBNull must be tested with
    /// its IsXNull method before it is read. Only the appointments table raises a typed change
    /// event, after the plain RowChanged event.
    /// </summary>
    public class CalendarSet : DataSet
    {
        private AppointmentsDataTable fAppointments;
        private TasksDataTable fTasks;

        public CalendarSet()
        {
            // WriteXml writes DataSetName as the root element and each table's name as its row
            // elements, and ReadXml with IgnoreSchema skips elements it cannot match, so renaming
            // either leaves rows in existing files unread.
            DataSetName = "CalendarSet";
            fAppointments = new AppointmentsDataTable();
            fTasks = new TasksDataTable();
            Tables.Add(fAppointments);
            Tables.Add(fTasks);
        }

        public AppointmentsDataTable Appointments
        {
            get { return fAppointments; }
        }

        public TasksDataTable Tasks
        {
            get { return fTasks; }
        }

        /// <summary>
        /// Adds the Id key column, counting up from 1, to a table.
        /// </summary>
        private static DataColumn AddIdColumn(DataTable table)
        {
            // Seed 1 with the default step of 1 gives the first new row Id 1, the next 2, and so
            // on; the primary key is what Rows.Find searches and makes a duplicate Id a
            // ConstraintException.
            DataColumn column = table.Columns.Add("Id", typeof(int));
            column.AutoIncrement = true;
            column.AutoIncrementSeed = 1;
            column.AllowDBNull = false;
            table.PrimaryKey = new DataColumn[] { column };
            return column;
        }

        private static DataColumn AddTextColumn(DataTable table, string name)
        {
            DataColumn column = table.Columns.Add(name, typeof(string));
            // With an empty-text default, a row just made by NewRow reads this column as an empty
            // string instead of failing on a DBNull cast.
            column.DefaultValue = string.Empty;
            return column;
        }

        /// <summary>
        /// What both tables share: their rows are of one type, found by Id and enumerated as the
        /// table's rows, and a copy of the table is a new table of the same type.
        /// </summary>
        public abstract class CalendarTable<TRow> : DataTable, IEnumerable where TRow : DataRow
        {
            /// <summary>
            /// Builds the typed row for a builder; each derived table passes an anonymous delegate
            /// that calls its row type's internal constructor.
            /// </summary>
            private Func<DataRowBuilder, TRow> fNewRow;

            protected CalendarTable(string tableName, Func<DataRowBuilder, TRow> newRow)
                : base(tableName)
            {
                fNewRow = newRow;
            }

            public TRow FindById(int id)
            {
                // When no row has that Id, Find returns null and the cast lets it through, so
                // callers get null rather than an exception.
                return (TRow)Rows.Find(id);
            }

            public IEnumerator GetEnumerator()
            {
                // Enumerates Rows as it stands, which can still hold rows marked Deleted until
                // changes are accepted; reading a field of such a row throws
                // DeletedRowInaccessibleException.
                return Rows.GetEnumerator();
            }

            protected override DataTable CreateInstance()
            {
                // Activator.CreateInstance(Type) needs a public parameterless constructor, which
                // both derived tables have; a derived table without one would fail here when the
                // table is copied or cloned.
                return (DataTable)Activator.CreateInstance(GetType());
            }

            protected override Type GetRowType()
            {
                // Tells DataTable which element type to use for the row arrays it creates.
                return typeof(TRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                // DataTable calls this for NewRow and for the rows it builds itself, so those rows
                // are typed too.
                return fNewRow(builder);
            }
        }

        public delegate void AppointmentsRowChangeEventHandler(object sender, AppointmentsRowChangeEvent e);

        public class AppointmentsDataTable : CalendarTable<AppointmentsRow>
        {
            private DataColumn fId;
            private DataColumn fText;
            private DataColumn fLocation;
            private DataColumn fDescription;
            private DataColumn fStartTime;
            private DataColumn fEndTime;
            private DataColumn fCategory;

            public AppointmentsDataTable()
                : base("Appointments", delegate(DataRowBuilder builder) { return new AppointmentsRow(builder); })
            {
                fId = AddIdColumn(this);
                fText = AddTextColumn(this, "Text");
                fLocation = AddTextColumn(this, "Location");
                fDescription = AddTextColumn(this, "Description");
                // StartTime and EndTime have no default, and the row has no null test for them, so
                // both must be set before a new row's properties are read.
                fStartTime = Columns.Add("StartTime", typeof(DateTime));
                fEndTime = Columns.Add("EndTime", typeof(DateTime));
                fCategory = Columns.Add("Category", typeof(Guid));
            }

            public event AppointmentsRowChangeEventHandler AppointmentsRowChanged;

            public DataColumn IdColumn { get { return fId; } }
            public DataColumn TextColumn { get { return fText; } }
            public DataColumn LocationColumn { get { return fLocation; } }
            public DataColumn DescriptionColumn { get { return fDescription; } }
            public DataColumn StartTimeColumn { get { return fStartTime; } }
            public DataColumn EndTimeColumn { get { return fEndTime; } }
            public DataColumn CategoryColumn { get { return fCategory; } }

            public AppointmentsRow NewAppointmentsRow()
            {
                // The cast holds because NewRow goes through NewRowFromBuilder; the row stays
                // detached, with its Id already taken from the auto-increment counter, until it is
                // added.
                return (AppointmentsRow)NewRow();
            }

            public void AddAppointmentsRow(AppointmentsRow row)
            {
                // Rows.Add rejects a row from another table, or one already added, with an
                // exception; on success it raises RowChanged with action Add, which CalendarFile
                // answers with a save.
                Rows.Add(row);
            }

            protected override void OnRowChanged(DataRowChangeEventArgs e)
            {
                // The base call raises the plain RowChanged event first, so its handlers, such as
                // CalendarFile's save, run before any typed handler; the cast holds because this
                // table builds only AppointmentsRow.
                base.OnRowChanged(e);
                if (AppointmentsRowChanged != null)
                {
                    AppointmentsRowChanged(this, new AppointmentsRowChangeEvent((AppointmentsRow)e.Row, e.Action));
                }
            }
        }

        public class TasksDataTable : CalendarTable<TasksRow>
        {
            private DataColumn fId;
            private DataColumn fText;
            private DataColumn fDescription;
            private DataColumn fStartDate;
            private DataColumn fDueDate;
            private DataColumn fPriority;
            private DataColumn fCompleted;
            private DataColumn fCategory;

            public TasksDataTable()
                : base("Tasks", delegate(DataRowBuilder builder) { return new TasksRow(builder); })
            {
                fId = AddIdColumn(this);
                fText = AddTextColumn(this, "Text");
                fDescription = AddTextColumn(this, "Description");
                fStartDate = Columns.Add("StartDate", typeof(DateTime));
                fDueDate = Columns.Add("DueDate", typeof(DateTime));
                fPriority = Columns.Add("Priority", typeof(int));
                // Priority cannot hold DBNull and defaults to 1, so the typed getter never meets a
                // null; Completed below works the same way with false.
                fPriority.DefaultValue = 1;
                fPriority.AllowDBNull = false;
                fCompleted = Columns.Add("Completed", typeof(bool));
                fCompleted.DefaultValue = false;
                fCompleted.AllowDBNull = false;
                // Tag is kept in the table, and so written by WriteXml, but has no column property
                // or row property here.
                Columns.Add("Tag", typeof(string));
                fCategory = Columns.Add("Category", typeof(Guid));
            }

            public DataColumn IdColumn { get { return fId; } }
            public DataColumn TextColumn { get { return fText; } }
            public DataColumn DescriptionColumn { get { return fDescription; } }
            public DataColumn StartDateColumn { get { return fStartDate; } }
            public DataColumn DueDateColumn { get { return fDueDate; } }
            public DataColumn PriorityColumn { get { return fPriority; } }
            public DataColumn CompletedColumn { get { return fCompleted; } }
            public DataColumn CategoryColumn { get { return fCategory; } }

            public TasksRow NewTasksRow()
            {
                return (TasksRow)NewRow();
            }

            public void AddTasksRow(TasksRow row)
            {
                Rows.Add(row);
            }

        }

        public class AppointmentsRow : DataRow
        {
            private AppointmentsDataTable fTable;

            internal AppointmentsRow(DataRowBuilder builder)
                : base(builder)
            {
                // Rows are only built by the table's factory, so Table is already set and is an
                // AppointmentsDataTable; every property reaches its column through this reference.
                fTable = (AppointmentsDataTable)Table;
            }

            public int Id
            {
                // Setting Id on a row in the table changes its primary key; a value another row
                // holds throws ConstraintException.
                get { return (int)this[fTable.IdColumn]; }
                set { this[fTable.IdColumn] = value; }
            }

            public string Text
            {
                get { return (string)this[fTable.TextColumn]; }
                set { this[fTable.TextColumn] = value; }
            }

            public string Location
            {
                get { return (string)this[fTable.LocationColumn]; }
                set { this[fTable.LocationColumn] = value; }
            }

            public string Description
            {
                get { return (string)this[fTable.DescriptionColumn]; }
                set { this[fTable.DescriptionColumn] = value; }
            }

            public DateTime StartTime
            {
                // The cast throws InvalidCastException while the value is DBNull, which a new row
                // holds here until it is set.
                get { return (DateTime)this[fTable.StartTimeColumn]; }
                set { this[fTable.StartTimeColumn] = value; }
            }

            public DateTime EndTime
            {
                get { return (DateTime)this[fTable.EndTimeColumn]; }
                set { this[fTable.EndTimeColumn] = value; }
            }

            public Guid Category
            {
                // Throws while the category is DBNull; check IsCategoryNull first, and use
                // SetCategoryNull to clear it.
                get { return (Guid)this[fTable.CategoryColumn]; }
                set { this[fTable.CategoryColumn] = value; }
            }

            public bool IsCategoryNull()
            {
                return IsNull(fTable.CategoryColumn);
            }

            public void SetCategoryNull()
            {
                // A Guid property cannot take null, so the column is cleared by writing
                // DBNull.Value.
                this[fTable.CategoryColumn] = DBNull.Value;
            }
        }

        public class TasksRow : DataRow
        {
            private TasksDataTable fTable;

            internal TasksRow(DataRowBuilder builder)
                : base(builder)
            {
                fTable = (TasksDataTable)Table;
            }

            public int Id
            {
                get { return (int)this[fTable.IdColumn]; }
                set { this[fTable.IdColumn] = value; }
            }

            public string Text
            {
                get { return (string)this[fTable.TextColumn]; }
                set { this[fTable.TextColumn] = value; }
            }

            public string Description
            {
                get { return (string)this[fTable.DescriptionColumn]; }
                set { this[fTable.DescriptionColumn] = value; }
            }

            public DateTime StartDate
            {
                // StartDate and DueDate may be empty; test IsStartDateNull or IsDueDateNull before
                // reading, since the cast throws on DBNull.
                get { return (DateTime)this[fTable.StartDateColumn]; }
                set { this[fTable.StartDateColumn] = value; }
            }

            public DateTime DueDate
            {
                get { return (DateTime)this[fTable.DueDateColumn]; }
                set { this[fTable.DueDateColumn] = value; }
            }

            public int Priority
            {
                // 0 means high, 1 medium and 2 low; nothing here rejects other integers.
                get { return (int)this[fTable.PriorityColumn]; }
                set { this[fTable.PriorityColumn] = value; }
            }

            public bool Completed
            {
                get { return (bool)this[fTable.CompletedColumn]; }
                set { this[fTable.CompletedColumn] = value; }
            }

            public Guid Category
            {
                get { return (Guid)this[fTable.CategoryColumn]; }
                set { this[fTable.CategoryColumn] = value; }
            }

            public bool IsStartDateNull()
            {
                return IsNull(fTable.StartDateColumn);
            }

            public void SetStartDateNull()
            {
                this[fTable.StartDateColumn] = DBNull.Value;
            }

            public bool IsDueDateNull()
            {
                return IsNull(fTable.DueDateColumn);
            }

            public void SetDueDateNull()
            {
                this[fTable.DueDateColumn] = DBNull.Value;
            }

            public bool IsCategoryNull()
            {
                return IsNull(fTable.CategoryColumn);
            }

            public void SetCategoryNull()
            {
                this[fTable.CategoryColumn] = DBNull.Value;
            }
        }

        /// <summary>
        /// Carries the row and the DataRowAction of the underlying event, e.g. Add after
        /// AddAppointmentsRow, Change after an edit, Commit after AcceptChanges.
        /// </summary>
        public class AppointmentsRowChangeEvent : EventArgs
        {
            private AppointmentsRow fRow;
            private DataRowAction fAction;

            public AppointmentsRowChangeEvent(AppointmentsRow row, DataRowAction action)
            {
                fRow = row;
                fAction = action;
            }

            public AppointmentsRow Row
            {
                get { return fRow; }
            }

            public DataRowAction Action
            {
                get { return fAction; }
            }
        }
    }
}
