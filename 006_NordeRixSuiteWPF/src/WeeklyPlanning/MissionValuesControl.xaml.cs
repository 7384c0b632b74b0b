/*
 * Toolbar and grid panel for mission and values entries. The grid and the New button use the same
 * MissionValuesList created by the ObjectDataProvider resource: New appends through that list, and
 * Delete deletes the selected TaskItem from the store and removes it from that list.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NordeRixSuiteAddIn.Images;
using NordeRixSuiteWPF.HelperClasses;

namespace NordeRixSuiteWPF.WeeklyPlanning
{
	/// <summary>
	/// Interaction logic for MissionValuesControl.xaml
	/// </summary>
    public partial class MissionValuesControl : UserControl
	{
		public MissionValuesControl()
		{
			this.InitializeComponent();
            // Set in code after InitializeComponent, because the image element exists only once
            // the markup has loaded.
            DeleteButtonImage.Source =
                    NordeRixSuiteWPF.HelperClasses.ImageHelper.GetImage(ToolbarImages.ImageIndex.ImgDeleteBlack);

		}

        private void NewItemButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Takes the list from the same provider the grid binds to, so a new entry shows in
                // the grid; any failure is swallowed and the click does nothing.
                ObjectDataProvider provider = (ObjectDataProvider)FindResource("MissionValuesList");
                MissionValuesList list = (MissionValuesList)provider.Data;
                list.AddNewMissionValue();
            }
            catch { }
        }

        private void CutButton_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void PasteButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            //MissionValuesList doesn't respond to taskItem.delete because it doesn't expect
            //outside events on its task list, so the element is removed from it here too.
            TaskItem missionItem = m_missionValuesDataGrid.SelectedItem as TaskItem;
            // Nothing happens when no row is selected or the selected row is not a TaskItem.
            if (missionItem != null )
            {
                missionItem.Delete();
                ((MissionValuesList)((ObjectDataProvider)FindResource("MissionValuesList")).Data).Remove(missionItem);
            }

        }
	}
}
