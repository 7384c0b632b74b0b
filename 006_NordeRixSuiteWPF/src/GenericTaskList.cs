/*
 * Observable task list that disposes each TaskItem as it leaves, whether it is removed on its own
 * or all items are cleared, and clears and disposes everything when the list itself is disposed.
 */
using System;
using System.Collections.ObjectModel;

namespace NordeRixSuiteWPF
{
    public class GenericTaskList : ObservableCollection<NordeRixSuiteWPF.TaskItem>, IDisposable
    {

        public GenericTaskList()
            : base()
        {

        }

        protected override void ClearItems()
        {
            foreach (TaskItem taskItem in Items)
            {
                taskItem.Dispose();

            }

            base.ClearItems();

        }

        protected override void RemoveItem(int index)
        {
            // Fetched and disposed before the base removal, while the index still points at it.
            TaskItem taskItem = Items[index];
            taskItem.Dispose();

            base.RemoveItem(index);

        }

        public virtual void Dispose()
        {
            try
            {
                ClearItems();
            }
            catch { }

        }
    }
}
