/*
 * Keeps Calendar.CalendarSet in one XML file (in the user's data folder). Load is the
 * InitializeCalendarDelegate that Calendar.Initialize takes: it runs the first time the calendar
 * data is read, fills the set from the file if there is one, and from then on writes the whole set
 * back through DataFile's safe update whenever an appointment or task row is added, changed or
 * deleted. Rows that are deleted are left out of the file.
 */
using System;
using System.Data;
using System.IO;

namespace Garviria.OnCourse.Calendar
{
    public class CalendarFile
    {
        private string fPath;
        private CalendarSet fSet;

        public CalendarFile(string path)
        {
            fPath = path;
        }

        public string Path
        {
            get { return fPath; }
        }

        /// <summary>
        /// Fills the calendar's set from the file, then saves it on every change.
        /// </summary>
        public void Load()
        {
            Load(Calendar.CalendarSet);
        }

        /// <summary>
        /// Fills the given set from the file, then saves it on every change.
        /// </summary>
        public void Load(CalendarSet set)
        {
            fSet = set;

            using (Stream stream = DataFile.OpenForRead(fPath))
            {
                if (stream != null)
                {
                    set.ReadXml(stream, XmlReadMode.IgnoreSchema);
                }
            }
            set.AcceptChanges();

            foreach (DataTable table in new DataTable[] { set.Appointments, set.Tasks })
            {
                table.RowChanged += new DataRowChangeEventHandler(Table_Changed);
                table.RowDeleted += new DataRowChangeEventHandler(Table_Changed);
            }
        }

        /// <summary>
        /// Writes the set's current rows to the file.
        /// </summary>
        public void Save()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                fSet.WriteXml(stream, XmlWriteMode.IgnoreSchema);
                stream.Position = 0;
                DataFile.Update(fPath, stream);
            }
        }

        private void Table_Changed(object sender, DataRowChangeEventArgs e)
        {
            // Accepting a change that was already written leaves the rows as they are.
            if (e.Action != DataRowAction.Commit)
            {
                Save();
            }
        }
    }
}
