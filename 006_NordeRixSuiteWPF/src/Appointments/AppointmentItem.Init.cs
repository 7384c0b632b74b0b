/*
 * The rest of AppointmentItem: opening the Outlook appointment behind the wrapper, showing it in
 * an inspector that the timers bring to the front, and letting it go again.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using NordeRixSuiteAddIn;

namespace NordeRixSuiteWPF.Appointments
{
    public partial class AppointmentItem
    {
        private void CommonInitialization(string entryId, string storeId)
        {
            m_appointmentItem = (Microsoft.Office.Interop.Outlook.AppointmentItem)Connect.OutlookNamespace.GetItemFromID(entryId, storeId);
            m_id = Guid.NewGuid();
            m_appointmentProperties = GenerateAppointmentPropertiesXml(m_appointmentItem);
            timerInstantaneous.Interval = new TimeSpan(1);
            timerInstantaneous.Tick += new EventHandler(timerInstantaneous_Tick);
            timerOneSecond.Interval = new TimeSpan(0, 0, 1);
            timerOneSecond.Tick += new EventHandler(timerOneSecond_Tick);
        }

        public void Open()
        {
            m_appointmentItem.Display(false);
            m_inspector = m_appointmentItem.GetInspector as InspectorClass;
            timerOneSecondCount = 0;
            timerInstantaneous.Start();
        }

        public void Dispose()
        {
            timerInstantaneous.Stop();
            timerOneSecond.Stop();
            m_inspector = null;
            m_appointmentItem = null;
        }
    }
}
