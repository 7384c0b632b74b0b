/*
 * Hosts the Windows Forms header panel as the home page control, creating it only once before the
 * base setup runs.
 */
using System.Windows;

namespace NordeRixSuiteWPF.HomePageControls
{
    class HeaderPanel : HomePageRegisteredWindowsFormsHostWrapper
    {
        protected override void CreateControl()
        {
            if (m_control == null)
            {
                m_control = new NordeRixSuiteForms.HeaderPanel.NordeRixOutlookHeaderPanel();
                base.CreateControl();
            }
        }  
    }
}
