/*
 * Provides a tab whose content is a ListAndPreviewWithToolbar, and passes the tab's
 * RegistrySetting on to it through a one-way binding. A value set on the tab, in code or XAML,
 * reaches the hosted list. Changes made inside the list never flow back to the tab.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace NordeRixSuiteWPF.HomePageControls
{
    class ListAndPreviewTabItem : TabItem
    {
        public static readonly DependencyProperty RegistrySettingProperty = DependencyProperty.Register("RegistrySetting", typeof(string), typeof(ListAndPreviewTabItem));

        private ListAndPreviewWithToolbar m_listAndPreviewWithToolbar;

        public ListAndPreviewTabItem()
        {
            m_listAndPreviewWithToolbar = new ListAndPreviewWithToolbar();

            // Pass the registry setting on to the hosted list
            Binding binding = new Binding();
            binding.Source = this;
            binding.Path = new PropertyPath("RegistrySetting");
            binding.Mode = BindingMode.OneWay;
            // Because the binding is one-way and its source is this tab, later changes to the
            // tab's RegistrySetting keep updating the hosted control.
            m_listAndPreviewWithToolbar.SetBinding(ListAndPreviewWithToolbar.RegistrySettingProperty, binding);

            Content = m_listAndPreviewWithToolbar;
        }

        public string RegistrySetting
        {
            get
            {
                return (string)GetValue(RegistrySettingProperty);
            }
            set
            {
                SetValue(RegistrySettingProperty, value);
            }
        }
    }
}
