/*
 * Hosts a Windows Forms MyMonthCalendar on the home page, creating it only once and setting it to
 * today before base creation.
 */
using System;
using System.Windows.Forms;
using NordeRixSuiteForms;
using NordeRixSuiteWPF.Appointments;

namespace NordeRixSuiteWPF.HomePageControls
{
	class MonthCalendar : HomePageRegisteredWindowsFormsHostWrapper
	{

		protected override void CreateControl()
		{
			if (m_control == null)
			{
				m_control = new MyMonthCalendar();
				((MyMonthCalendar)m_control).SetDate(DateTime.Today);
				base.CreateControl();
			}
		}
	}
}
