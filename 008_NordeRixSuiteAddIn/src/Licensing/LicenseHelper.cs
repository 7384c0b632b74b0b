#region Header
/// <summary>
/// Class: Licensing.LicenseHelper, Part of the NordeRixSuiteAddIn
/// 
/// Helper class for license functions
/// 
/// </summary>
#endregion Header

using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using NordeRixSuiteAddIn.HelperClasses;

namespace NordeRixSuiteAddIn.Licensing
{
    /// <summary>
    /// Helper class for license functions
    /// </summary>
    public sealed class LicenseHelper
    {
        /// <summary>
        /// Earlier codes are listed newest first; every search below stops at the first match.
        /// </summary>
        private static readonly string[] PROJECTSPLUS_PREVIOUS_PRODUCT_CODES = new string[] {
            "ProjectsPlus for Microsoft Outlook 6.0",
            "ProjectsPlus for Microsoft Outlook 5.0"
        };

        private static readonly string[] TASKSPLUS_PREVIOUS_PRODUCT_CODES = new string[] {
            "TasksPlus for Microsoft Outlook 6.0",
            "TasksPlus for Microsoft Outlook 5.0"
        };

        private static readonly string[] PPO_PREVIOUS_PRODUCT_CODES = new string[] {
            "NordeRix for Microsoft Outlook 6.0",
            "NordeRix for Microsoft Outlook 5.0",
            "NordeRix for Microsoft Outlook 4.0"
        };

        /// <summary>
        /// IsValidOldLicenseKey checks these codes with TestOldStyleKey rather than TestKey.
        /// </summary>
        private static readonly string[] PPO_PREVIOUS_OLD_STYLE_PRODUCT_CODES = new string[] {
            "NordeRix for Microsoft Outlook 3.0",
            "NordeRix 2.0"
        };

        /// <summary>
        /// Every key, trial and activation lookup for a product goes through one of these three
        /// strings, chosen by GetProductCode.
        /// </summary>
        private const string CURRENT_PROJECTSPLUS_CODE = "ProjectsPlus for Microsoft Outlook 7.0";
        private const string CURRENT_TASKSPLUS_CODE = "TasksPlus for Microsoft Outlook 7.0";
        private const string CURRENT_PPO_PRODUCT_CODE = "NordeRix for Microsoft Outlook 7.0";

        /// <summary>
        /// Passed to ProductKey as the trial length everywhere except GetDaysLeftInTrial, which
        /// passes 0.
        /// </summary>
        private const int TRIAL_DAYS = 30;
        /// <summary>
        /// Also the exact key length IsValidPPO1Key requires: 6 leading characters plus 8 checked
        /// ones.
        /// </summary>
        private const int MAC_LENGTH = 14;

        /// <summary>
        /// Maps IsActivated in up to two passes: -1 gives Licensed, 0 or -2 gives Expired, and any
        /// other value, such as 12, gives ShowDialog. IsActivated(true) is consulted only when the
        /// first pass gives Expired, and it uses the same mapping.
        /// </summary>
        internal static LicenseStatus GetLicenseStatus(ProductHelper.Product product) {
            LicenseStatus status = LicenseStatus.Expired;
            //Check the current product.
            ProductKey currentProductKey = new ProductKey(GetProductCode(product), MAC_LENGTH, TRIAL_DAYS);

            //Activated products get -1 and expired products get 0 or -2
            int returnValue = currentProductKey.IsActivated(false);

            switch (returnValue) {
                case -1:
                    return LicenseStatus.Licensed;
                case 0:
                case -2:
                    break;
                // Any value other than -1, 0 and -2 lands here, including negatives below -2.
                default:
                    //Time remaining in Trial so let's output a dialog
                    status = LicenseStatus.ShowDialog;
                    break;
            }

            if (status == LicenseStatus.Expired) {
                // Current product is expired so check for activation keys, return licensed is we get a good one
                // Top off the trial if we get a reset key
                switch (currentProductKey.IsActivated(true)) {
                    case -2:
                    case 0:
                        break;
                    case -1:
                        return LicenseStatus.Licensed;
                    default:
                        status = LicenseStatus.ShowDialog;
                        break;
                }
            }
            return status;
        }

        /// <summary>
        /// Clamps IsActivated(false) at zero, so -1 and -2 both report 0 days, while a result of 12
        /// reports 12.
        /// </summary>
        internal static int GetDaysLeftInTrial(ProductHelper.Product product) {
            //Check the current product.
            int trialDaysRemaining = 0;
            ProductKey currentProductKey = new ProductKey(GetProductCode(product), MAC_LENGTH, 0);

            trialDaysRemaining = Math.Max(trialDaysRemaining, currentProductKey.IsActivated(false));

            return trialDaysRemaining;
        }

        /// <summary>
        /// Accepts any key IsValidLicenseKey passes, reset keys included. It returns true once
        /// Activate has been called, without reading the status again.
        /// </summary>
        private static bool ApplyLicenseKey(ProductHelper.Product product, string licenseKey) {
            if (IsValidLicenseKey(product, licenseKey)) {
                ProductKey currentProductKey = new ProductKey(GetProductCode(product), MAC_LENGTH, TRIAL_DAYS);
                currentProductKey.Activate(licenseKey);
                return true;
            }
            return false;
        }

        /// <summary>
        /// An unlisted enum value throws ArgumentException, and that exception propagates out of
        /// every public method here.
        /// </summary>
        private static string GetProductCode(ProductHelper.Product product) {
            switch (product) {
                case ProductHelper.Product.NordeRixOutlook:
                    return CURRENT_PPO_PRODUCT_CODE;
                case ProductHelper.Product.ProjectsPlus:
                    return CURRENT_PROJECTSPLUS_CODE;
                case ProductHelper.Product.TasksPlus:
                    return CURRENT_TASKSPLUS_CODE;
                default:
                    throw new ArgumentException("Invalid product");
            }
        }

        /// <summary>
        /// Any state but Invalid counts, so both Activate and ResetTrial keys pass.
        /// </summary>
        private static bool IsValidLicenseKey(ProductHelper.Product product, string licenseKey) {
            ProductKey productKey = new ProductKey(GetProductCode(product), MAC_LENGTH, TRIAL_DAYS);
            if (productKey.TestKey(licenseKey) != ProductKey.KeyState.Invalid) {
                return true;
            }
            return false;
        }

        private static bool IsResetKey(ProductHelper.Product product, string licenseKey) {
            ProductKey productKey = new ProductKey(GetProductCode(product), MAC_LENGTH, TRIAL_DAYS);
            if (productKey.TestKey(licenseKey) == ProductKey.KeyState.ResetTrial) {
                return true;
            }
            return false;
        }

        private static bool IsValidFullActivationKey(ProductHelper.Product product, string licenseKey) {
            ProductKey productKey = new ProductKey(GetProductCode(product), MAC_LENGTH, TRIAL_DAYS);
            if (productKey.TestKey(licenseKey) == ProductKey.KeyState.Activate) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tests the earlier-version key typed during an upgrade. For NordeRixOutlook the search
        /// widens to earlier and current TasksPlus and ProjectsPlus codes, then the old-style
        /// codes, then IsValidPPO1Key. The other two products accept only their own earlier codes,
        /// and only in the Activate state.
        /// </summary>
        private static bool IsValidOldLicenseKey(ProductHelper.Product product, string licenseKey) {
            switch (product) {
                case ProductHelper.Product.NordeRixOutlook:
                    // Check current and all previous product codes to see if key is valid
                    // This allows for upgrading at any time
                    List<string> codesOnNewerKeysFirst = new List<string>();
                    codesOnNewerKeysFirst.AddRange(PPO_PREVIOUS_PRODUCT_CODES);
                    codesOnNewerKeysFirst.AddRange(TASKSPLUS_PREVIOUS_PRODUCT_CODES);
                    codesOnNewerKeysFirst.AddRange(PROJECTSPLUS_PREVIOUS_PRODUCT_CODES);
                    codesOnNewerKeysFirst.Add(CURRENT_TASKSPLUS_CODE);
                    codesOnNewerKeysFirst.Add(CURRENT_PROJECTSPLUS_CODE);

                    foreach (string key in codesOnNewerKeysFirst) {
                        ProductKey productKey = new ProductKey(key, MAC_LENGTH, TRIAL_DAYS);
                        if (productKey.TestKey(licenseKey) == ProductKey.KeyState.Activate) {
                            return true;
                        }
                    }
                    // Old-style codes accept any result other than Invalid, unlike the loop above,
                    // which requires Activate.
                    foreach (string key in PPO_PREVIOUS_OLD_STYLE_PRODUCT_CODES) {
                        ProductKey productKey = new ProductKey(key, MAC_LENGTH, TRIAL_DAYS);
                        if (productKey.TestOldStyleKey(licenseKey) != ProductKey.KeyState.Invalid) {
                            return true;
                        }
                    }
                    // Special PPO1 - didn't have registry keycodes...
                    if (IsValidPPO1Key(licenseKey)) {
                        return true;
                    }
                    break;
                case ProductHelper.Product.TasksPlus:
                    foreach (string key in TASKSPLUS_PREVIOUS_PRODUCT_CODES) {
                        ProductKey productKey = new ProductKey(key, MAC_LENGTH, TRIAL_DAYS);
                        if (productKey.TestKey(licenseKey) == ProductKey.KeyState.Activate) {
                            return true;
                        }
                    }
                    break;
                case ProductHelper.Product.ProjectsPlus:
                    foreach (string key in PROJECTSPLUS_PREVIOUS_PRODUCT_CODES) {
                        ProductKey productKey = new ProductKey(key, MAC_LENGTH, TRIAL_DAYS);
                        if (productKey.TestKey(licenseKey) == ProductKey.KeyState.Activate) {
                            return true;
                        }
                    }
                    break;
                default:
                    throw new ArgumentException("Invalid product");
            }
            return false;
        }

        /// <summary>
        /// Accepts only a 14-character key. The last eight characters must avoid the listed
        /// characters and their character codes must sum to 43 modulo 256. The first six matter
        /// only for the one rejected pairing. A null key throws at the length test.
        /// </summary>
        private static bool IsValidPPO1Key(string key) {
            if (key.Length != MAC_LENGTH) {
                return false;
            }

            string str1 = key.Substring(0, 6);
            string str2 = key.Substring(6);

            if (str1.Equals("123456") && str2.Equals("TU6GE9T3")) {
                return false;
            }

            int sum = 0;

            for (int i = 0; i < str2.Length; i++) {
                switch (str2[i]) {
                    case '0':
                    case '1':
                    case '2':
                    case '5':
                    case '7':
                    case '8':
                    case 'B':
                    case 'I':
                    case 'L':
                    case 'O':
                    case 'S':
                    case 'Z':
                        return false;
                }
                // Adds each character's UTF-16 code; a disallowed character has already returned
                // false before it can be added.
                sum += str2[i];
            }

            // Only the low byte of the total is compared, so totals that differ by 256 give the
            // same outcome.
            if (sum % 256 != 43) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Decided by a prefix test on the entered text alone.
        /// </summary>
        private static bool IsUpgradeKey(ProductHelper.Product product, string licenseKey) {
            if (licenseKey.StartsWith("UP")) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks for an earlier version already activated on this machine, meaning a listed code
        /// whose IsActivated(false) returns -1. For NordeRixOutlook the old-style codes are
        /// included here too. If none match, a registration value stored under the current user's
        /// registry is tried.
        /// </summary>
        private static bool PreviousVersionKeyExists(ProductHelper.Product product) {
            switch (product) {
                case ProductHelper.Product.NordeRixOutlook:
                    // Check current and all previous product codes to see if key is valid
                    // This allows for upgrading at any time
                    List<string> codesOnNewerKeysFirst = new List<string>();
                    codesOnNewerKeysFirst.AddRange(PPO_PREVIOUS_PRODUCT_CODES);
                    codesOnNewerKeysFirst.AddRange(PPO_PREVIOUS_OLD_STYLE_PRODUCT_CODES);
                    codesOnNewerKeysFirst.AddRange(TASKSPLUS_PREVIOUS_PRODUCT_CODES);
                    codesOnNewerKeysFirst.AddRange(PROJECTSPLUS_PREVIOUS_PRODUCT_CODES);
                    codesOnNewerKeysFirst.Add(CURRENT_TASKSPLUS_CODE);
                    codesOnNewerKeysFirst.Add(CURRENT_PROJECTSPLUS_CODE);

                    foreach (string key in codesOnNewerKeysFirst) {
                        ProductKey productKey = new ProductKey(key, MAC_LENGTH, TRIAL_DAYS);
                        if (productKey.IsActivated(false) == -1) {
                            return true;
                        }
                    }

                    // Special logic for PPO1
                    RegistryKey reg = Registry.CurrentUser.OpenSubKey("Software\\QuadeLin\\NordeRix\\Options");
                    // A missing key, a missing value or a non-string value all end the search with
                    // false.
                    if (reg != null) {
                        string previousKey = reg.GetValue("RegistrationKey", "") as string;
                        // Hyphens are removed so that a stored grouped key can reach the
                        // 14-character test.
                        if (previousKey != null && previousKey.Length > 0 && IsValidPPO1Key(previousKey.Replace("-", ""))) {
                            return true;
                        }
                    }
                    break;
                case ProductHelper.Product.TasksPlus:
                    foreach (string key in TASKSPLUS_PREVIOUS_PRODUCT_CODES) {
                        ProductKey productKey = new ProductKey(key, MAC_LENGTH, TRIAL_DAYS);
                        if (productKey.IsActivated(false) == -1) {
                            return true;
                        }
                    }
                    break;
                case ProductHelper.Product.ProjectsPlus:
                    foreach (string key in PROJECTSPLUS_PREVIOUS_PRODUCT_CODES) {
                        ProductKey productKey = new ProductKey(key, MAC_LENGTH, TRIAL_DAYS);
                        if (productKey.IsActivated(false) == -1) {
                            return true;
                        }
                    }
                    break;
                default:
                    throw new ArgumentException("Invalid Product");
            }
            return false;
        }

        /// <summary>
        /// Reads the product's last-shown date and, when it is not today, writes today in the same
        /// call. The first call on a given day therefore returns false and later calls that day
        /// return true. Errors are reported and give false, which lets the form show.
        /// </summary>
        private static bool LicenseFormAlreadyShownToday(ProductHelper.Product product) {
            bool shownToday = false;
            try {
                string lastChecked = RegistryHelper.GetStringNordeRixSuiteValue(RegistryHelper.GetLastCheckedRegistryName(product), "");

                // The date is stored as fixed-format text and compared as plain text.
                string today = DateTime.Today.ToString("yyyy-MM-dd");

                if (today.Equals(lastChecked)) {
                    shownToday = true;
                } else {
                    shownToday = false;
                    RegistryHelper.SetStringNordeRixSuiteValue(RegistryHelper.GetLastCheckedRegistryName(product), today);
                }

            } catch (Exception ex) {
                ErrorReporting.ReportErrorToGarviria(ex, Properties.Resources.ErrorMessageLicenseFormAlreadyShownToday);
            }
            return shownToday;
        }

        /// <summary>
        /// Starts NordeRixReg.exe from the installation directory with one argument of the form
        /// WHPR="&lt;system product name&gt;&lt;major version&gt;", taking the major version from
        /// the executing assembly. A failure is reported and a message box names the directory.
        /// Nothing is returned, so the licensing result is unaffected.
        /// </summary>
        private static void RunRegistration(ProductHelper.Product product) {
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            var strGetParameters = string.Format("WHPR=\"{0}{1}\"", ProductHelper.GetProductNameForSystemUse(product), version.Major);
            try {
                var InstallPath = System.IO.Path.Combine(Connect.InstallationDirectory, "NordeRixReg.exe");
                System.Diagnostics.Process.Start(InstallPath, strGetParameters);
            } catch (Exception ex) {
                ErrorReporting.ReportErrorToGarviria(ex, Properties.Resources.ErrorMessageRunRegistration);
                MessageBox.Show(string.Format(Properties.Resources.RunRegistrationMessageBoxMessage, Connect.InstallationDirectory), Properties.Resources.NordeRixRegistration);
            }
        }

        /// <summary>
        /// Gets the NordeRix for Outlook license status for the code
        /// </summary>
        /// <returns></returns>
        public static LicenseStatus GetLicenseStatus() {
            return GetLicenseStatus(ProductHelper.Product.NordeRixOutlook);
        }

        /// <summary>
        /// Returns whether the specified product is not only installed but also properly licensed
        /// 
        /// Used by OC to determine whether to load a product or not
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public static bool InstalledAndFullyLicensed(ProductHelper.Product product) {
            // An uninstalled product is never reported as licensed, whatever its key state.
            if (ProductHelper.IsInstalled(product)) {
                LicenseStatus status = GetLicenseStatus(product);
                return (status == LicenseStatus.Licensed);
            }
            return false;
        }

        /// <summary>
        /// Returns the stored license key of the specified product, or an empty string if there is none
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public static string GetLicenseKey(ProductHelper.Product product) {
            // A null key is turned into an empty string, so callers can test its Length without a
            // null check.
            ProductKey productKey = new ProductKey(GetProductCode(product), MAC_LENGTH, TRIAL_DAYS);
            string licenseKey = productKey.GetProductKey();
            if (licenseKey != null) {
                return licenseKey;
            }
            return "";
        }

        /// <summary>
        /// Performs licensing requirements for all products. Used primarily by the OnCourse code
        /// since that can potentially launch all 3 products.
        /// </summary>
        public static void DoLicensingForAllProducts() {
            // Runs the full flow, dialogs included, for each product in order; uninstalled
            // products return at once.
            foreach (ProductHelper.Product product in ProductHelper.ProductList) {
                DoLicensingForProduct(product);
            }
        }

        /// <summary>
        /// Performs licensing requirements for a specific product. Typically the dialog only
        /// appears on Expired.
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public static bool DoLicensingForProduct(ProductHelper.Product product) {
            return DoLicensingForProduct(product, false, false);
        }

        /// <summary>
        /// Used by Outlook Context Menu / OnCourse - this runs quietly unless the product is expired.
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public static bool AllowProductToRun(ProductHelper.Product product) {
            // With suppressUI set, no dialog ever appears, so this only reports whether the status
            // is Licensed or in trial.
            return DoLicensingForProduct(product, true, false);
        }

        /// <summary>
        /// Stops at the first product allowed to run; later products are not checked.
        /// </summary>
        public static bool AtLeastOneProductIsAllowedToRun() {
            foreach (ProductHelper.Product product in ProductHelper.ProductList) {
                if (AllowProductToRun(product)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Launches the (ShowDialog) licensing dialog box for each product
        /// 
        /// Used by Product control panel
        /// </summary>
        internal static void ShowLicensingDialogs() {
            // forceUI bypasses the once-a-day limit for trial products; expired products show the
            // form anyway and licensed ones never do.
            foreach (ProductHelper.Product product in ProductHelper.ProductList) {
                DoLicensingForProduct(product, false, true);
            }
        }

        /// <summary>
        /// A trial product counts as not fully licensed here.
        /// </summary>
        internal static bool AtLeastOneInstalledProductNotFullyLicensed() {
            foreach (ProductHelper.Product product in ProductHelper.ProductList) {
                if (ProductHelper.IsInstalled(product)) {
                    LicenseStatus status = GetLicenseStatus(product);
                    if (status != LicenseStatus.Licensed) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the product is licensed, in trial, or gets a key applied during this
        /// call; returns false when it is not installed or is still expired. The order is:
        /// corporate key, then the license form until Cancel or a valid key, then proof of an
        /// earlier version for upgrade keys, then applying the key and launching registration.
        /// </summary>
        private static bool DoLicensingForProduct(ProductHelper.Product product, bool suppressUI, bool forceUI) {
            if (!ProductHelper.IsInstalled(product)) {
                return false;
            }

            LicenseStatus status = GetLicenseStatus(product);
            // A trial (ShowDialog) status counts as active, so cancelling the form during a trial
            // still lets the product run.
            bool currentProductActive = status != LicenseStatus.Expired;

            // Don't launch UI if told not to, or if we are already showing the 
            // form once per day and this isn't a forced display
            if (!suppressUI &&
                (status == LicenseStatus.Expired ||
                 (status == LicenseStatus.ShowDialog &&
                  (!LicenseFormAlreadyShownToday(product) || forceUI)))) {

                // By short-circuit evaluation, the daily check, which also records today's date,
                // runs only for a trial status and before forceUI is tested, so a forced display
                // is recorded too.
                string key;

                // Let's see if we can grab the registry installation key
                if (RegistryHelper.IsCorporateInstallation(product)) {
                    // A corporate key is applied silently only when it is a full activation key;
                    // otherwise the normal form follows.
                    key = RegistryHelper.GetCorporateInstallationKey(product);
                    if (IsValidFullActivationKey(product, key) && ApplyLicenseKey(product, key)) {
                        return true;
                    }
                }

                int trialDaysRemaining = GetDaysLeftInTrial(product);

                LicenseForm dialog = new LicenseForm(product, trialDaysRemaining);
                DialogResult result = dialog.ShowDialog();
                // Re-shows the same form after each invalid entry; only Cancel or a valid key,
                // reset keys included, ends the loop.
                while (result == DialogResult.OK && !IsValidLicenseKey(product, dialog.ProductKey)) {
                    MessageBox.Show(String.Format(Properties.Resources.InvalidProductKeyMessage, ProductHelper.GetFullProductName(product)), String.Format(Properties.Resources.InvalidProductKey, ProductHelper.GetProductName(product)), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    result = dialog.ShowDialog();
                }

                // At this point they have either hit Cancel or entered in a valid key
                if (result == DialogResult.OK && IsValidLicenseKey(product, dialog.ProductKey)) {
                    // If it's an upgrade key then verify the old keycode as well
                    bool verifiedKey = false;

                    // After Cancel, everything below is skipped and the starting status is
                    // returned. An upgrade key needs proof of an earlier version: either an
                    // earlier product activated on this machine or an earlier key typed into
                    // OldLicenseForm.
                    if (IsUpgradeKey(product, dialog.ProductKey)) {
                        if (PreviousVersionKeyExists(product)) {
                            // Previous version is installed on the system, automatically might consider not automatically applying this
                            // in case we get negative feedback
                            verifiedKey = true;
                        } else {
                            OldLicenseForm oldDialog = new OldLicenseForm(product, trialDaysRemaining);
                            DialogResult oldResult = oldDialog.ShowDialog();
                            // Loops until a valid earlier key or Cancel; NordeRixOutlook gets its
                            // own message because it accepts keys from several products.
                            while (oldResult == DialogResult.OK && !IsValidOldLicenseKey(product, oldDialog.ProductKey)) {
                                if (product == ProductHelper.Product.NordeRixOutlook) {
                                    MessageBox.Show(Properties.Resources.InvalidPreviousProductKeyMessageNordeRixOutlook, Properties.Resources.InvalidProductKeyNordeRixOutlook, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                } else {
                                    MessageBox.Show(String.Format(Properties.Resources.InvalidPreviousProductKeyMessage, ProductHelper.GetFullProductName(product)), String.Format(Properties.Resources.InvalidProductKey, ProductHelper.GetProductName(product)), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                                oldResult = oldDialog.ShowDialog();
                            }

                            // Cancelling this form leaves verifiedKey false, so the upgrade key is
                            // not applied and the starting status stands.
                            if (oldResult == DialogResult.OK && IsValidOldLicenseKey(product, oldDialog.ProductKey)) {
                                verifiedKey = true;
                            }
                        }
                    } else {
                        verifiedKey = true;
                    }

                    if (verifiedKey) {
                        // Replaces the starting status with the result of applying the key.
                        currentProductActive = ApplyLicenseKey(product, dialog.ProductKey);

                        // Don't show registration dialog if they entered a reset key
                        if (currentProductActive && !IsResetKey(product, dialog.ProductKey)) {
                            RunRegistration(product);
                        }
                    }
                }
            }

            return currentProductActive;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public LicenseHelper() { }
    }
}
