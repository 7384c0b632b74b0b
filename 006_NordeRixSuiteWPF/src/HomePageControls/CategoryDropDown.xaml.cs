/*
 * Keeps a combo box of the client's master categories, plus a leading "<All Categories>" entry,
 * and remembers the chosen filter under the per-user registry value "TaskPadCategoryFilter". The
 * list is rebuilt when the control loads and each time the drop-down opens, so categories added
 * elsewhere show up. A user pick flows from SelectionChanged into the Category dependency
 * property, whose change callback writes it back to the registry. A flag stops the rebuild itself
 * from being taken as a user pick.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NordeRixSuiteWPF.HomePageControls
{
    /// <summary>
    /// Interaction logic for CategoryDropDown.xaml
    /// </summary>
    public partial class CategoryDropDown : ComboBox
    {
        /// <summary>
        /// Read-only from outside: only the selection handler sets it, and its change callback
        /// saves the value to the registry.
        /// </summary>
        public static readonly DependencyProperty CategoryProperty = DependencyProperty.Register("Category", typeof(string), typeof(CategoryDropDown), new PropertyMetadata(new PropertyChangedCallback(OnCategoryChanged)));

        /// <summary>
        /// True while the items are being rebuilt, so the selection changes raised by Items.Clear
        /// and Items.Add are not saved as the user's choice.
        /// </summary>
        private bool m_updatingCategoryDropdown = false;

        public CategoryDropDown()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(CategoryDropDown_Loaded);
        }

        void CategoryDropDown_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateCategoryDropdown();
        }

        public string Category
        {
            get
            {
                return (string)GetValue(CategoryProperty);
            }
        }

        /// <summary>
        /// Update the contents of the category dropdown
        /// </summary>
        public void UpdateCategoryDropdown()
        {
            m_updatingCategoryDropdown = true;

            System.Collections.ArrayList categoryList = NordeRixSuiteAddIn.HelperClasses.OutlookHelper.GetSortedMasterCategoryList();

            Items.Clear();

            // Index 0 is always this entry; the selection handler maps it to a null Category.
            Items.Add("<All Categories>");

            foreach (string category in categoryList)
            {
                Items.Add(category);
            }

            string filter = NordeRixSuiteAddIn.HelperClasses.RegistryHelper.GetStringUserValue("TaskPadCategoryFilter", string.Empty);
            // IndexOf gives -1 when the saved filter is no longer a category, and the next line
            // then falls back to 0; a saved "Work" found at position 3 stays 3.
            int index = Items.IndexOf(filter);
            index = (index > 0) ? index : 0;

            // The flag is cleared before SelectedIndex is set, so that setting passes through the
            // selection handler and reaches Category and the registry; the registry is written
            // only when the value actually differs.
            m_updatingCategoryDropdown = false;
            SelectedIndex = index;
        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            UpdateCategoryDropdown();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!m_updatingCategoryDropdown)
            {
                string category = SelectedItem as string;
                if (SelectedIndex == 0)
                {
                    category = null;
                }

                SetValue(CategoryProperty, category);
            }
        }

        private static void OnCategoryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NordeRixSuiteAddIn.HelperClasses.RegistryHelper.SetStringUserValue("TaskPadCategoryFilter", e.NewValue as string);
        }
    }
}
