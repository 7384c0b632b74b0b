/*
 * Hosts a set of dockable panels inside a docking manager and keeps each user's arrangement of
 * them. The default arrangement comes from the markup. Once the docking manager loads, a layout
 * file saved earlier replaces that default if the file exists. Every time the page is hidden, the
 * current arrangement is written back to the same file. After the page itself loads, it passes its
 * host's instance id to the scheduler, the month calendar and both task lists.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using Microsoft.Office.Interop.Outlook;
using NordeRixSuiteWPF.HelperClasses;

namespace NordeRixSuiteWPF.NordeRixHome
{
    /// <summary>
    /// Interaction logic for CustomizableHomePage.xaml
    /// </summary>
    [HomePageInformation(
            "Customizable Home View",
            "The Customizable Home View allows you to reposition the items on the Home Page to "
            + "create your own customized view.")]
    public partial class CustomizableHomePage : UserControl
    {
        /// <summary>
        /// Initialize the object and register to various events.
        /// </summary>
        public CustomizableHomePage()
        {
            this.InitializeComponent();
            
            this.Loaded += new RoutedEventHandler(CustomizableHomePage_Loaded);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(CustomizableHomePage_IsVisibleChanged);
            m_dockingManager.Loaded += new RoutedEventHandler(m_dockingManager_Loaded);
        }

        public void SetOwnerHwnd(IntPtr ownerHwnd)
        {
            m_dockingManager.OwnerHwnd = ownerHwnd;
        }

        /// <summary>
        /// Continue initializing the object - this method runs after the view is finally 
        /// loaded onto the screen.
        /// </summary>
        void CustomizableHomePage_Loaded(object sender, RoutedEventArgs e)
        {
            // Parent must be the NordeRixHomeLoader itself, because any other parent makes this
            // cast throw before any panel receives its id.
            m_schedulerLoader.SetHomePageId(((NordeRixHomeLoader)Parent).InstanceId);
            m_monthCalendar.SetHomePageId(((NordeRixHomeLoader)Parent).InstanceId);
            m_dailyTaskList.SetHomePageId(((NordeRixHomeLoader)Parent).InstanceId);
            m_masterTaskList.SetHomePageId(((NordeRixHomeLoader)Parent).InstanceId);
        }

        /// <summary>
        /// Obtain the full path (directory and filename) where the layout information
        /// for the DockingManager is persisted.
        /// </summary>
        /// <returns>The path and file name to the XML file that stores the DockingManager's layout.</returns>
        private string GetLayoutFilePath()
        {
            // if the layout structure changes, we don't want older clients attepting to
            // load an incompatible structure that they don't know how to read so we
            // write the build number into the file name and if we change the layout
            // structure, we'll update the build number.  this way older clients will
            // load the default layout and won't attempt to read the structure that
            // they don't understand, while newer clients will read the new layout.
            string filename = string.Format(@"QuadeLin\NordeRix for Microsoft Outlook\" +
                "CustomizableHomePageLayout{0}.xml", Assembly.GetExecutingAssembly().GetName().Version.Build);

            return System.IO.Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData), filename);
        }

        /// <summary>
        /// Load the saved docking manager layout.
        /// </summary>
        void m_dockingManager_Loaded(object sender, RoutedEventArgs e)
        {
            string filename = GetLayoutFilePath();

            // With no saved file, the arrangement from the markup stays in place, which is what a
            // first run or a new build sees.
            if (File.Exists(filename))
            {
                /// load the saved layout XML file.
                m_dockingManager.RestoreLayout(filename);
            }
        }

        /// <summary>
        /// Save the docking manager layout information when the view is hidden.
        /// </summary>
        void CustomizableHomePage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The event also fires when the page is shown, but only the change to hidden saves,
            // and it overwrites the previous file.
            if (!this.IsVisible)
            {
                // save the layout file whenever this view is hidden.
                m_dockingManager.SaveLayout(GetLayoutFilePath());
            }
        }

        void m_projectCombo_ProjectChanged(object sender, RoutedEventArgs e)
        {
            // Nothing from the combo or the event arguments is passed to m_projects; a change only
            // triggers the reopen.
            m_projects.OpenLastProject();
        }

    }
}
