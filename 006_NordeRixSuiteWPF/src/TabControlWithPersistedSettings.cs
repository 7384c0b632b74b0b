/*
 * Tab control that remembers its selected tab per user. On Loaded it reads the index from a
 * registry value keyed by its place in the element tree; on Unloaded it saves the index and then
 * clears its tabs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NordeRixSuiteAddIn.HelperClasses;

namespace NordeRixSuiteWPF
{
    class TabControlWithPersistedSettings : TabControl
    {
        public TabControlWithPersistedSettings()
        {
            this.Loaded += new RoutedEventHandler(TabControlWithPersistedSettings_Loaded);
            this.Unloaded += new RoutedEventHandler(TabControlWithPersistedSettings_Unloaded);
        }

        /// <summary>
        /// Builds the key from the names of this control and its logical ancestors, outermost
        /// first, using ToString for unnamed ones. For example, m_row1TabControl inside row1Grid
        /// inside m_HomePage3 gives a key ending in
        /// m_HomePage3.row1Grid.m_row1TabControl:SelectedIndex. A control with no name or no parent
        /// gets an empty key, and then nothing is read or saved.
        /// </summary>
        private string GetRegistrySetting()
        {
            string settingName = "";
            if (this.Name != null && this.Name.Length > 0 && this.Parent != null)
            {
                settingName = this.Name;
                FrameworkElement parent = this.Parent as FrameworkElement;
                while (parent != null)
                {
                    if (parent.Name != null && parent.Name.Length > 0)
                        settingName = settingName.Insert(0, parent.Name + ".");
                    else
                        settingName = settingName.Insert(0, parent.ToString() + ".");

                    parent = parent.Parent as FrameworkElement;
                }

                settingName += ":SelectedIndex";
            }
            return settingName;
        }

        void TabControlWithPersistedSettings_Loaded(object sender, RoutedEventArgs e)
        {
            string settingName = GetRegistrySetting();

            //  Get select tab setting same as pp64pro...
            if (settingName != null && settingName.Length > 0)
            {
                // Defaults to the first tab when nothing is stored or the stored value is
                // negative.
                int selectedIndex = RegistryHelper.GetVersionSpecificIntUserValue(settingName, 0);
                selectedIndex = (selectedIndex < 0 || selectedIndex >= Items.Count) ? 0 : selectedIndex;
                this.SelectedIndex = selectedIndex;
            }            
        }

        void TabControlWithPersistedSettings_Unloaded(object sender, RoutedEventArgs e)
        {
            //  Save the setting like pp64pro does...
            string settingName = GetRegistrySetting();
            if (settingName != null && settingName.Length > 0)
            {
                // Saved before Items.Clear, which would otherwise leave no selected tab to save.
                RegistryHelper.SetVersionSpecificIntUserValue(settingName, this.SelectedIndex);
            }

            //  Clear the items, since items are reloaded on Loaded.
            //  This clearing prevents duplicate loading when the home page is changed
            //  which should be rare anyway.  Also, Loaded maybe firing multiple times
            //  currently.
            Items.Clear();
        }
    }
}
