/*
 * Reads and writes the suite's settings in the current user's registry. Options of the user live
 * under the Options key, values of the whole suite (such as the day a licence form was last shown)
 * under the suite key, and version-specific values under a subkey named after this assembly's
 * version. A value that is missing or of the wrong kind reads as the caller's default. Corporate
 * installations are marked by a key given in the machine's registry.
 */
using System;
using System.Reflection;
using Microsoft.Win32;

namespace NordeRixSuiteAddIn.HelperClasses
{
    public sealed class RegistryHelper
    {
        private const string cSuiteKey = @"Software\QuadeLin\NordeRixSuite";
        private const string cOptionsKey = cSuiteKey + @"\Options";
        private const string cLayoutsKey = cSuiteKey + @"\Layouts";
        private const string cDefaultLayoutsKey = cSuiteKey + @"\DefaultLayouts";
        private const string cListAndPreviewKey = cSuiteKey + @"\ListAndPreview";
        private const string cCorporateKey = cSuiteKey + @"\Corporate";

        private static object GetValue(string keyName, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        private static void SetValue(string keyName, string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyName))
            {
                key.SetValue(name, value);
            }
        }

        private static string VersionSpecificKey
        {
            get
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                return cOptionsKey + @"\" + version.Major + "." + version.Minor;
            }
        }

        public static string GetStringUserValue(string name, string defaultValue)
        {
            string value = GetValue(cOptionsKey, name) as string;
            return value ?? defaultValue;
        }

        /// <summary>
        /// No string (the task pad's filter of all categories) is kept as an empty one.
        /// </summary>
        public static void SetStringUserValue(string name, string value)
        {
            SetValue(cOptionsKey, name, value ?? "");
        }

        public static int GetIntUserValue(string name, int defaultValue)
        {
            object value = GetValue(cOptionsKey, name);
            return value is int ? (int)value : defaultValue;
        }

        public static void SetIntUserValue(string name, int value)
        {
            SetValue(cOptionsKey, name, value);
        }

        public static bool GetBooleanUserValue(string name, bool defaultValue)
        {
            object value = GetValue(cOptionsKey, name);
            return value is int ? (int)value != 0 : defaultValue;
        }

        public static void SetBooleanUserValue(string name, bool value)
        {
            SetValue(cOptionsKey, name, value ? 1 : 0);
        }

        public static string GetVersionSpecificStringUserValue(string name, string defaultValue)
        {
            string value = GetValue(VersionSpecificKey, name) as string;
            return value ?? defaultValue;
        }

        public static void SetVersionSpecificStringUserValue(string name, string value)
        {
            SetValue(VersionSpecificKey, name, value);
        }

        public static int GetVersionSpecificIntUserValue(string name, int defaultValue)
        {
            object value = GetValue(VersionSpecificKey, name);
            return value is int ? (int)value : defaultValue;
        }

        public static void SetVersionSpecificIntUserValue(string name, int value)
        {
            SetValue(VersionSpecificKey, name, value);
        }

        public static string GetStringNordeRixSuiteValue(string name, string defaultValue)
        {
            string value = GetValue(cSuiteKey, name) as string;
            return value ?? defaultValue;
        }

        public static void SetStringNordeRixSuiteValue(string name, string value)
        {
            SetValue(cSuiteKey, name, value);
        }

        /// <summary>
        /// The registry path under which a grid keeps its layout.
        /// </summary>
        public static string GetDevExpressLayoutKey(string layoutName)
        {
            return @"HKEY_CURRENT_USER\" + cLayoutsKey + @"\" + layoutName;
        }

        /// <summary>
        /// The registry path under which a grid keeps its layout as first shown, for resetting.
        /// </summary>
        public static string GetDevExpressDefaultLayoutKey(string layoutName)
        {
            return @"HKEY_CURRENT_USER\" + cDefaultLayoutsKey + @"\" + layoutName;
        }

        public static void GetListAndPreviewSettings(string folderPath, ref int percentPreview, ref int percentPreviewSave, ref string view)
        {
            string keyName = cListAndPreviewKey + @"\" + folderPath.Replace('\\', '/');
            object value = GetValue(keyName, "PercentPreview");
            if (value is int) percentPreview = (int)value;
            value = GetValue(keyName, "PercentPreviewSave");
            if (value is int) percentPreviewSave = (int)value;
            value = GetValue(keyName, "View");
            if (value is string) view = (string)value;
        }

        public static void SetListAndPreviewSettings(string folderPath, int percentPreview, int percentPreviewSave, bool saveView, string view)
        {
            string keyName = cListAndPreviewKey + @"\" + folderPath.Replace('\\', '/');
            SetValue(keyName, "PercentPreview", percentPreview);
            SetValue(keyName, "PercentPreviewSave", percentPreviewSave);
            if (saveView && view != null)
            {
                SetValue(keyName, "View", view);
            }
        }

        /// <summary>
        /// The suite value that holds the day the licence form was last shown for the product.
        /// </summary>
        public static string GetLastCheckedRegistryName(ProductHelper.Product product)
        {
            return ProductHelper.GetProductNameForSystemUse(product) + "LastChecked";
        }

        /// <summary>
        /// True when the machine carries a corporate licence key for the product.
        /// </summary>
        public static bool IsCorporateInstallation(ProductHelper.Product product)
        {
            string key = GetCorporateInstallationKey(product);
            return key != null && key.Length > 0;
        }

        public static string GetCorporateInstallationKey(ProductHelper.Product product)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(cCorporateKey))
            {
                return key == null ? null : key.GetValue(ProductHelper.GetProductNameForSystemUse(product)) as string;
            }
        }
    }
}
