/*
 * The checklist's data set: one Task table of checklist items (Id, Completed, Text, Tag) that the
 * Checklist control shows and ticks off. Id counts up by itself; an item starts not completed.
 */
using System;
using System.Data;

namespace Garviria.OnCourse.Calendar
{
    public class ChecklistSet : DataSet
    {
        private DataTable fTask;

        public ChecklistSet()
        {
            DataSetName = "ChecklistSet";
            fTask = Tables.Add("Task");

            DataColumn id = fTask.Columns.Add("Id", typeof(int));
            id.AutoIncrement = true;
            id.AutoIncrementSeed = 1;
            id.AllowDBNull = false;
            fTask.PrimaryKey = new DataColumn[] { id };

            DataColumn completed = fTask.Columns.Add("Completed", typeof(bool));
            completed.DefaultValue = false;
            completed.AllowDBNull = false;
            fTask.Columns.Add("Text", typeof(string));
            fTask.Columns.Add("Tag", typeof(string));
        }

        public DataTable Task
        {
            get { return fTask; }
        }
    }
}
