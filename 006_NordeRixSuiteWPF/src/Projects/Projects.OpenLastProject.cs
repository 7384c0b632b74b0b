/*
 * The rest of the Projects control: OpenLastProject fills the control with the forms project box,
 * which opens the project last used (registry LastProjectGuid) when it refreshes.
 */
using System.Windows.Forms.Integration;

namespace NordeRixSuiteWPF.Projects
{
    public partial class Projects
    {
        public void OpenLastProject()
        {
            if (this.Content is System.Windows.Controls.Grid grid && grid.Children.Count == 0)
            {
                WindowsFormsHost host = new WindowsFormsHost();
                host.Child = new NordeRixSuiteForms.Outliner.IxdedorProjectBox();
                grid.Children.Add(host);
            }
        }
    }
}
