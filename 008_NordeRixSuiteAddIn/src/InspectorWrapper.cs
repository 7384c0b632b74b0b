/*
 * Wraps one Outlook Inspector window the way ExplorerWrapper wraps an explorer: it hooks the
 * inspector's Close event and raises Item_Closed with the wrapper's Guid, so Connect can stop
 * tracking the window. When the inspector showed a task, Connect's TaskInspectorClosed event is
 * raised with the task's entry ID first, so open task lists can reload it.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace NordeRixSuiteAddIn
{
    /// <summary>
    /// Hooks the close event of one Inspector and reports it back to Connect.
    /// </summary>
    internal class InspectorWrapper
    {
        private Guid m_inspectorId;
        private Inspector m_inspector;
        private InspectorEvents_Event m_inspectorEvents;
        /// <summary>
        /// True when the inspector shows a note of the notes folder.
        /// </summary>
        private bool m_isInfinote;

        /// <summary>
        /// Occurs when the Inspector is closing.
        /// </summary>
        public event InspectorCloseEventHandler Item_Closed;

        /// <summary>
        /// Wraps an Inspector and hooks its Close event.
        /// </summary>
        /// <param name="inspector">The Inspector window to wrap.</param>
        /// <param name="isInfinote">True when the inspector shows a note.</param>
        public InspectorWrapper(Inspector inspector, bool isInfinote)
        {
            m_inspectorId = Guid.NewGuid();
            m_inspector = inspector;
            m_isInfinote = isInfinote;

            m_inspectorEvents = (InspectorEvents_Event)inspector;
            m_inspectorEvents.Close += new InspectorEvents_CloseEventHandler(InspectorEvents_Close);
        }

        /// <summary>
        /// Identifies this wrapper in Connect's table of open inspectors.
        /// </summary>
        public Guid InspectorId
        {
            get { return m_inspectorId; }
        }

        public bool IsInfinote
        {
            get { return m_isInfinote; }
        }

        private void InspectorEvents_Close()
        {
            try
            {
                m_inspectorEvents.Close -= new InspectorEvents_CloseEventHandler(InspectorEvents_Close);
            }
            catch
            {
            }

            try
            {
                TaskItem task = m_inspector.CurrentItem as TaskItem;
                if (task != null && task.EntryID != null && task.EntryID.Length > 0)
                {
                    Connect.TriggerTaskInspectorClosedEvent(task.EntryID);
                }
            }
            catch
            {
                // The item may already be gone.
            }

            if (Item_Closed != null)
            {
                Item_Closed(this, new InspectorCloseEventArgs(m_inspectorId));
            }

            m_inspectorEvents = null;
            m_inspector = null;
        }

        /// <summary>
        /// Represents the method that will handle the Item_Closed event.
        /// </summary>
        public delegate void InspectorCloseEventHandler(object sender, InspectorCloseEventArgs e);

        /// <summary>
        /// Provides data for InspectorWrapper's Item_Closed event.
        /// </summary>
        internal class InspectorCloseEventArgs : EventArgs
        {
            readonly Guid m_inspectorId;

            public InspectorCloseEventArgs(Guid inspectorId)
            {
                m_inspectorId = inspectorId;
            }

            /// <summary>
            /// Gets the ID of the closed Inspector window.
            /// </summary>
            public Guid InspectorId
            {
                get { return m_inspectorId; }
            }
        }
    }
}
