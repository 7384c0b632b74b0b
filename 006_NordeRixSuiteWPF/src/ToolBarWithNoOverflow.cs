/*
 * Toolbar that collapses its overflow toggle once loaded, so no overflow button is shown.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;

namespace NordeRixSuiteWPF
{
    public class ToolBarWithNoOverflow : ToolBar
    {
        public ToolBarWithNoOverflow()
            : base()
        {
            this.Loaded += new RoutedEventHandler(ToolbarWithNoOverflow_Loaded);
        }

        private void ToolbarWithNoOverflow_Loaded(object sender, RoutedEventArgs e)
        {
            // The part is looked up on Loaded because the template is applied by then; templates
            // without this part are left unchanged.
            ToggleButton overflowButton = Template.FindName("OverflowButton", this) as ToggleButton;
            if (overflowButton != null)
            {
                overflowButton.Visibility = Visibility.Collapsed;
            }
        }
    }
}; // end of namespace NordeRixSuiteWPF
