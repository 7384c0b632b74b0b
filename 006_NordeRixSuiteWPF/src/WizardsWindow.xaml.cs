/*
 * Shows a setup wizard page from the add-in's installation directory in a browser window with the
 * caller's title. It releases the browser when the window closes. ShowWizard reports load failures
 * instead of throwing.
 */
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;
using System;
using System.IO;
using System.Windows;

namespace NordeRixSuiteWPF
{
    public partial class WizardsWindow : Window
    {
        public WizardsWindow()
        {
            InitializeComponent();
        }

        public void ShowWizard(string title, string wizardFile)
        {
            try
            {
                Title = title;
                // wizardFile is treated as relative; an absolute path makes Path.Combine return it
                // unchanged.
                Uri wizardPath = new Uri(Path.Combine(Connect.InstallationDirectory, wizardFile));
                browser.Navigate(wizardPath);
                Show();
            }
            catch (Exception e)
            {
                ErrorReporting.ReportErrorToGarviria(e, "An error occured while loading the wizard at " + wizardFile);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            try
            {
                // Dispose errors are swallowed so base.OnClosed always runs.
                browser.Dispose();
            }
            catch { }

            base.OnClosed(e);
        }
    }
}
