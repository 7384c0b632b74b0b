/*
 * Shows a small window of check boxes that show or hide four task-list columns. Each box's
 * IsChecked is bound two-way to one column's Visibility through a VisibilityToBooleanConverter.
 * The window therefore shows the current state when it opens and changes the grid column as soon
 * as a box is toggled; nothing is saved here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using System.Windows.Interop;
using NordeRixSuiteWPF.HelperClasses;

namespace NordeRixSuiteWPF.Tasks
{
    /// <summary>
    /// Interaction logic for ColumnChooserWindow.xaml
    /// </summary>
    public partial class ColumnChooserWindow : Window
    {
        /// <summary>
        /// The columns are passed in, so the window edits exactly the columns it was given; the
        /// four bindings are built the same way and differ only in source and target.
        /// </summary>
        public ColumnChooserWindow(System.Windows.Controls.DataGridColumn ownerColumn, System.Windows.Controls.DataGridColumn dueDateColumn, System.Windows.Controls.DataGridColumn projectColumn, System.Windows.Controls.DataGridColumn categoriesColumn)
        {
            InitializeComponent();

            // This binding connects ownerColumn to m_ownerCheckbox, and each binding gets its own
            // converter instance.
            Binding dueBinding = new Binding();
            dueBinding.Source = ownerColumn;
            dueBinding.Path = new PropertyPath("Visibility");
            dueBinding.Mode = BindingMode.TwoWay;
            dueBinding.Converter = new VisibilityToBooleanConverter();
            this.m_ownerCheckbox.SetBinding(CheckBox.IsCheckedProperty, dueBinding);

            Binding dueDateBinding = new Binding();
            dueDateBinding.Source = dueDateColumn;
            dueDateBinding.Path = new PropertyPath("Visibility");
            dueDateBinding.Mode = BindingMode.TwoWay;
            dueDateBinding.Converter = new VisibilityToBooleanConverter();
            this.m_dueDateCheckbox.SetBinding(CheckBox.IsCheckedProperty, dueDateBinding);

            Binding projectsBinding = new Binding();
            projectsBinding.Source = projectColumn;
            projectsBinding.Path = new PropertyPath("Visibility");
            projectsBinding.Mode = BindingMode.TwoWay;
            projectsBinding.Converter = new VisibilityToBooleanConverter();
            this.m_projectCheckbox.SetBinding(CheckBox.IsCheckedProperty, projectsBinding);

            Binding categoryBinding = new Binding();
            categoryBinding.Source = categoriesColumn;
            categoryBinding.Path = new PropertyPath("Visibility");
            categoryBinding.Mode = BindingMode.TwoWay;
            categoryBinding.Converter = new VisibilityToBooleanConverter();
            this.m_categoriesCheckbox.SetBinding(CheckBox.IsCheckedProperty, categoryBinding);

        }
    }
}
