/*
 * Email view home page: the code-behind themes the control, builds the XAML layout and, once
 * loaded, hands its host's instance ID to the task, notes and calendar children.
 */
using System.Windows;
using System.Windows.Controls;
using NordeRixSuiteWPF.HomePageControls;
using NordeRixSuiteWPF.HelperClasses;
using NordeRixSuiteAddIn.Images;
using Microsoft.Office.Interop.Outlook;
using System.Windows.Interop;
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;
using System.Windows.Threading;
using Garviria.Data;

namespace NordeRixSuiteWPF.NordeRixHome
{
    [HomePageInformation("Email View", "Email View provides large inbox views plus enhanced Task and Notes views to keep you on track while staying completely connected with your email.")]
    public partial class HomePage3 : UserControl
    {
        public HomePage3()
        {
            UIHelper.AddCurrentThemeToControl(this);
            InitializeComponent();
        }

        private void m_HomePage3_Loaded(object sender, RoutedEventArgs e)
        {
            // Parent must be the NordeRixHomeLoader, and any other host makes this cast throw. All
            // three children receive the same InstanceId, which ties them to this page instance.
            m_taskListAndProjectsTabControl.SetHomePageId(((NordeRixHomeLoader)this.Parent).InstanceId);
            m_dailyNotes.SetHomePageId(((NordeRixHomeLoader)this.Parent).InstanceId);
            m_monthCalendar.SetHomePageId(((NordeRixHomeLoader)this.Parent).InstanceId);
        }
    }
}; // end of namespace NordeRixSuiteWPF.NordeRixHome
