/*
 * Shows weekly goals and their steps as a tree whose items come from a GoalsList created by an
 * ObjectDataProvider. Each row holds a completion check box, a due-date picker and a subject box.
 * New Goal and New Step call the provider's GoalsList, and Delete acts on the selected item. When
 * an editor inside a row takes focus, that row is selected through the reflected
 * TreeViewItem.Select method. This keeps the tree's selection, and the SelectedItem property bound
 * to it, on the row being edited, so New Step and Delete act on it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using Garviria.Data.DTOs;
using Microsoft.Office.Interop.Outlook;
using TaskItem = NordeRixSuiteWPF.TaskItem;
using System.Xml.XPath;

// Other
using NordeRixSuiteAddIn.Images;
using NordeRixSuiteWPF.HelperClasses;


namespace NordeRixSuiteWPF.WeeklyPlanning
{
    /// <summary>
    /// Interaction logic for GoalsControl.xaml
    /// </summary>
    public partial class GoalsControl : UserControl
    {
        /// <summary>
        /// Reflects the tree's selection through a one-way binding set up in the constructor; a
        /// value set here does not change the tree.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(GoalsControl));

        public GoalsControl()
        {
            InitializeComponent();

            DeleteButtonImage.Source = HelperClasses.ImageHelper.GetImage(ToolbarImages.ImageIndex.ImgDeleteBlack);

            // Create binding SelectedItem to m_goalsTreeView SelectedItem
            Binding binding = new Binding();
            binding.Source = m_goalsTreeView;
            binding.Path = new PropertyPath("SelectedItem");
            binding.Mode = BindingMode.OneWay;
            this.SetBinding(GoalsControl.SelectedItemProperty, binding);
        }

        public object SelectedItem
        {
            get
            {
                return GetValue(SelectedItemProperty);
            }

            set
            {
                SetValue(SelectedItemProperty, value);
            }
        }
                
        private void NewGoalButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The provider's Data holds the GoalsList instance the tree is bound to; any
                // failure in adding a goal is swallowed, so the click does nothing.
                ObjectDataProvider odp = (ObjectDataProvider)FindResource("GoalsList");
                ((GoalsList)odp.Data).AddNewGoal();
            }
            catch
            {
            }
        }

        private void NewStepButton_Click(object sender, RoutedEventArgs e)
        {
            // A step can only be added when the selection is a HierarchicalTaskItem; any other
            // selection, or none, does nothing.
            HierarchicalTaskItem selectedItem = m_goalsTreeView.SelectedItem as HierarchicalTaskItem;
            if (selectedItem != null)
            {
                // Create new step
                try
                {
                    ObjectDataProvider odp = (ObjectDataProvider)FindResource("GoalsList");
                    ((GoalsList)odp.Data).AddNewStepToGoal(selectedItem);
                }
                catch
                {
                }
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Any selected TaskItem, whether goal or step, is deleted and then disposed; with
            // nothing selected the click does nothing.
            TaskItem selectedItem = m_goalsTreeView.SelectedItem as TaskItem;
            if (selectedItem != null)
            {
                // Delete Goal/Step
                selectedItem.Delete();

                selectedItem.Dispose();
            }
        }

        private void DataTemplateControlGotFocus(object sender, RoutedEventArgs e)
        {
            // Work around for when tree is not selected and control has focus. Don't see controls.
            // Select TreeViewItem.
            TreeViewItem itemSelected = UIHelper.FindVisualParent<TreeViewItem>((FrameworkElement)e.Source);
            if (itemSelected != null)
            {
                UIHelper.s_treeViewItemSelectMethodInfo.Invoke(itemSelected, new object[] { true });
            }
        }

        private void DataTemplateControLostFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}
