/*
 * Offers static WPF helpers: walking the visual tree up or down to a control of a given type,
 * loading the theme chosen in the per-user registry as a resource dictionary, and listing every
 * theme compiled into this assembly. Theme listing opens each compiled ".g.resources" resource,
 * picks the BAML entries under "themes/", and loads each one as a dictionary to read its
 * ThemeTitle and ThemeDescription. It also caches reflection access to TreeViewItem's non-public
 * Select method so that callers can select a row in code.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Reflection;
using System.Windows;
using NordeRixSuiteAddIn.HelperClasses;
using System.IO;
using System.Resources;
using System.Collections;

namespace NordeRixSuiteWPF.HelperClasses
{
    class UIHelper
    {
       /// <summary>
       /// Checks obj itself before its ancestors, so an element that already is a T is returned as
       /// is; returns null when the root is reached without a match.
       /// </summary>
       public static T FindVisualParent<T>(DependencyObject obj) where T : DependencyObject
        {
            while (obj != null)
            {
                T parent = obj as T;
                if (parent != null)
                {
                    return parent;
                }
                obj = VisualTreeHelper.GetParent(obj);
            }
            return null;
        }

        /// <summary>
        /// Depth-first, pre-order search: each child is tested before its own subtree is searched,
        /// so the first match in visual order wins; returns null if nothing matches.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                {
                    return (T)child;
                }

                T value = FindVisualChild<T>(child);
                if (value != null)
                {
                    return value;
                }
            }
            return null;
        }

        public static void AddCurrentThemeToControl(FrameworkElement element)
        {
            // Adds a new dictionary on every call, so calling this twice on the same element
            // merges the theme twice.
            element.Resources.MergedDictionaries.Add(GetCurrentTheme());
        }

        public static ResourceDictionary GetCurrentTheme()
        {
            ResourceDictionary dict = new ResourceDictionary();
            try
            {
                // If the stored theme path cannot be loaded as a dictionary, the catch below loads
                // the default theme instead.
                dict.Source = new Uri(RegistryHelper.GetStringUserValue("Theme", ThemeInfo.s_defaultTheme), UriKind.Relative);
            }
            catch
            {
                dict.Source = new Uri(ThemeInfo.s_defaultTheme, UriKind.Relative);
            }

            return dict;
        }

        public static List<NordeRixSuiteAddIn.HelperClasses.ThemeInfo> GetThemeInfoForAllThemes()
        {
            List<NordeRixSuiteAddIn.HelperClasses.ThemeInfo> themeInfoList = new List<NordeRixSuiteAddIn.HelperClasses.ThemeInfo>();

            // Find embedded themes
            Assembly assembly = Assembly.GetExecutingAssembly();

            string[] resourceNames = assembly.GetManifestResourceNames();

            foreach (string resourceName in resourceNames)
            {
                if (resourceName.ToLower().EndsWith(".g.resources"))
                {
                    using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                    using (var reader = new ResourceReader(stream))
                    {
                        foreach (DictionaryEntry entry in reader)
                        {
                            // The suffix test ignores case, but the "themes/" prefix test is
                            // case-sensitive.
                            if (entry.Key.ToString().ToLower().EndsWith(".baml") &&
                                entry.Key.ToString().StartsWith("themes/"))
                            {
                                // For example, the entry "themes/blue.baml" becomes the relative
                                // URI "/themes/blue.xaml".
                                string xamlFileName = '/' + Path.ChangeExtension(entry.Key.ToString(), "xaml");
                                Uri uri = new Uri(xamlFileName, UriKind.Relative);

                                try
                                {
                                    ResourceDictionary rd = new ResourceDictionary();
                                    rd.Source = uri;
                                    string title = (string)rd["ThemeTitle"];
                                    string description = (string)rd["ThemeDescription"];

                                    themeInfoList.Add(new NordeRixSuiteAddIn.HelperClasses.ThemeInfo(title,
                                                                                                     description,
                                                                                                     xamlFileName));
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
            }

            return themeInfoList;
        }

        /// <summary>
        /// Handle to TreeViewItem's non-public Select(bool); GoalsControl invokes it with true to
        /// select the row that holds a focused editor.
        /// </summary>
        public static MethodInfo s_treeViewItemSelectMethodInfo = typeof(TreeViewItem).GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic);

    }
}
