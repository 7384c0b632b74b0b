/*
 * Defines an empty Projects user control that only loads its XAML, a grid with no children.
 */
#region

using System.Windows.Controls;
using Microsoft.Office.Interop.Outlook;
using NordeRixSuiteAddIn.HelperClasses;

#endregion

namespace NordeRixSuiteWPF.Projects
{
    /// <summary>
    /// Interaction logic for Projects.xaml
    /// </summary>
    public partial class Projects : UserControl
    {
        public Projects()
        {
            InitializeComponent();
        }
    }
}
