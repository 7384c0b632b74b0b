/*
 * Keeps a product's licence state in the user's registry: the trial clock and the key the product
 * was activated with. A product seen for the first time starts a trial of the given number of
 * days; every later check counts the days left from that first day, and a clock set back before
 * the last day the product ran ends the trial at once. A key activates the product only when it
 * tests valid for the product code, and the key algorithm is not part of this code, so every key
 * tests invalid: products run as trials until their trial ends.
 */
using System;
using Microsoft.Win32;

namespace NordeRixSuiteAddIn.Licensing
{
    public sealed class ProductKey
    {
        public enum KeyState
        {
            Invalid,
            Activate,
            ResetTrial,
        }

        private const string cLicensingKey = @"Software\QuadeLin\Licensing";
        private const string cTrialStart = "TrialStart";
        private const string cTrialDays = "TrialDays";
        private const string cLastRun = "LastRun";
        private const string cProductKey = "ProductKey";
        private const string cDateFormat = "yyyy-MM-dd";

        private string m_productCode;
        private int m_macLength;
        private int m_trialDays;

        /// <summary>
        /// The licence state of one product.
        /// </summary>
        /// <param name="productCode">The product and version the state belongs to.</param>
        /// <param name="macLength">The length of a key's check code.</param>
        /// <param name="trialDays">The trial to start when the product has none yet; 0 starts none.</param>
        public ProductKey(string productCode, int macLength, int trialDays)
        {
            m_productCode = productCode;
            m_macLength = macLength;
            m_trialDays = trialDays;
        }

        private string KeyName
        {
            get { return cLicensingKey + @"\" + m_productCode; }
        }

        /// <summary>
        /// -1 when the product is activated with a valid key, the days left in its trial while the
        /// trial runs, 0 when the trial is over or was never started, and -2 when the clock was
        /// set back.
        /// </summary>
        /// <param name="allUsers">True to look at the licence of the machine instead of the user's.</param>
        public int IsActivated(bool allUsers)
        {
            if (allUsers)
            {
                using (RegistryKey machineKey = Registry.LocalMachine.OpenSubKey(KeyName))
                {
                    string machineProductKey = machineKey == null ? null : machineKey.GetValue(cProductKey) as string;
                    return machineProductKey != null && TestKey(machineProductKey) == KeyState.Activate ? -1 : 0;
                }
            }

            using (RegistryKey key = m_trialDays > 0 ? Registry.CurrentUser.CreateSubKey(KeyName) : Registry.CurrentUser.OpenSubKey(KeyName, true))
            {
                if (key == null)
                {
                    return 0;
                }
                string productKey = key.GetValue(cProductKey) as string;
                if (productKey != null && TestKey(productKey) == KeyState.Activate)
                {
                    return -1;
                }

                DateTime today = DateTime.Today;
                DateTime trialStart;
                if (!TryGetDate(key, cTrialStart, out trialStart))
                {
                    if (m_trialDays <= 0)
                    {
                        return 0;
                    }
                    trialStart = today;
                    key.SetValue(cTrialStart, today.ToString(cDateFormat));
                    key.SetValue(cTrialDays, m_trialDays);
                }

                DateTime lastRun;
                if (TryGetDate(key, cLastRun, out lastRun) && today < lastRun || today < trialStart)
                {
                    return -2;
                }
                key.SetValue(cLastRun, today.ToString(cDateFormat));

                object trialDays = key.GetValue(cTrialDays);
                int daysLeft = (trialDays is int ? (int)trialDays : m_trialDays) - (int)(today - trialStart).TotalDays;
                return Math.Max(daysLeft, 0);
            }
        }

        private static bool TryGetDate(RegistryKey key, string name, out DateTime date)
        {
            string value = key.GetValue(name) as string;
            return DateTime.TryParseExact(value, cDateFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date);
        }

        /// <summary>
        /// Keeps the key as the product's licence when it tests valid; an invalid key is not kept.
        /// </summary>
        public void Activate(string key)
        {
            if (TestKey(key) == KeyState.Invalid)
            {
                return;
            }
            using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(KeyName))
            {
                registryKey.SetValue(cProductKey, key);
            }
        }

        /// <summary>
        /// What the key does for this product. The key algorithm is not part of this code, so no
        /// key is recognised.
        /// </summary>
        public KeyState TestKey(string key)
        {
            return KeyState.Invalid;
        }

        /// <summary>
        /// What a key of the versions before keys carried their product code does; none is
        /// recognised, for the same reason as TestKey.
        /// </summary>
        public KeyState TestOldStyleKey(string key)
        {
            return KeyState.Invalid;
        }

        /// <summary>
        /// The key the product was activated with, or null.
        /// </summary>
        public string GetProductKey()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyName))
            {
                return key == null ? null : key.GetValue(cProductKey) as string;
            }
        }
    }
}
