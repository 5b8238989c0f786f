/*
 * Supplies the settings, callbacks and constants that a licensing and account library reads
 * through its interfaces, with most values taken from the PrivacyCore singleton and the registry.
 * The settings struct computes each answer when asked, and registry reads that throw fall back to
 * an empty string or false. The callbacks class keeps an in-memory key-value store. On a license
 * change it waits six seconds on a background task, then reloads the license and sends a
 * "license_changed" request through AlphaHelper.
 */
using System;
using System.Collections.Generic;
using lilNET;
using PrivacyCore;
using PrivacyCore.Helper;
using Ekasrv;
using System.Threading;
using System.Threading.Tasks;

namespace PrivacySDK.Lic.Alpha
{
    public struct LicenseLogicAndAccountSettings : ILicenseLogicSettings, IAccountSettings
    {
        public int GetInterfaceVersion()
        {
            return 1;
        }

        /// <summary>
        /// Stage servers are chosen only when the "alphastage" debug value, after
        /// Extensions.LTString, equals "true"; any exception while reading it gives false.
        /// </summary>
        public bool UseStageServers()
        {
            try
            {
                return Extensions.LTString(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetDebugKeyValue("alphastage")) == "true";
            }
            catch (Exception)
            { 
                return false;
            }
        }

        public string GetProductId()
        {
            return PrivacyCore.PrivacyCore.Instance.GetAlphaProductCode();
        }

        /// <summary>
        /// If the HKCU "GUID" read throws, the exception is swallowed and an empty string is
        /// returned.
        /// </summary>
        public string GetSetupGuid()
        {
            string ret = string.Empty;
            try
            {
                ret = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("GUID").String();
            }
            catch (Exception)
            { 
            }
            return ret;
        }

        public string GetSetupCookie()
        {
            return "";
        }

        /// <summary>
        /// Same pattern as the GUID read: a failed read of the HKLM "DisplayVersion" value yields
        /// an empty string.
        /// </summary>
        public string GetAppVersion()
        {
            string ret = string.Empty;
            try
            {
                ret = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKLMKeyValue("DisplayVersion").String();
            }
            catch (Exception)
            { }

            return ret;
        }

        /// <summary>
        /// Joins the common application data folder and the relative path with a backslash, so
        /// folder "X" and relative path "Y" give "X\Y".
        /// </summary>
        public string GetLicenseFilePath()
        {
            return string.Format(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), PrivacyCore.PrivacyCore.Instance.GetAlphaLicenseRelativePath());
        }

        public string GetActiveProductRegistryKey()
        {
            return PrivacyCore.PrivacyCore.Instance.GetAlphaRegistryPath();
        }

        public bool GetActiveProductUse32bitRegistry()
        {
            return false;
        }

        /// <summary>
        /// Prefers the full culture name, such as "en-US". The invariant culture has an empty name,
        /// so it falls back to the two-letter code, which is "iv".
        /// </summary>
        public string GetCountryCode()
        {
            if (!string.IsNullOrWhiteSpace(System.Globalization.CultureInfo.CurrentCulture.Name))
                return System.Globalization.CultureInfo.CurrentCulture.Name;
            return System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

        }

        public bool EnablePushNotifications()
        {
            return true;
        }
    }

    public class LicenseLogicAndAccountCallbacks : ILicenseLogicCallbacks, IValueStorageCallbacks, IAccountCallbacks
    {
        public int GetInterfaceVersion()
        {
            return 1;
        }

        /// <summary>
        /// Values live only in this instance's memory and are lost when it is discarded.
        /// </summary>
        protected Dictionary<string, string> dict = new Dictionary<string, string>();

        public void StoreValue(string key, string val)
        {
            dict[key] = val;
        }

        /// <summary>
        /// A missing key gives an empty string rather than throwing a KeyNotFoundException.
        /// </summary>
        public string LoadValue(string key)
        {
            if (!dict.ContainsKey(key))
                return "";
            return dict[key];
        }

        public void LicenseChanged(ILicense oldLicense, ILicense newLicense)
        {
            try
            {
                // The sleep runs on a task so this callback returns at once, and the continuation
                // runs after the delay.
                var sleepwaiter = Task.Factory.StartNew(() => Thread.Sleep(6000));

                sleepwaiter.ContinueWith(p => 
                {
                    // The license is reloaded first, then the activation code goes out with the
                    // request. An empty error string counts as success and only chooses between
                    // the info and warning log.
                    AlphaHelper.GetCurrentLicense();

                    string ans, err;
                    AlphaHelper.eRouting.SendStringRequest("app.antitrack.license_changed", AlphaHelper.GetActivationCode(), out ans, out err);
                    if (0 == err.Length)
                        PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("AlphaHelper -> LicenseChanged -> 'app.antitrack.license_changed' request processed succesfully");
                    else
                        PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Warn("AlphaHelper -> LicenseChanged -> 'app.antitrack.license_changed' error occurred while processing request");
                });
            }
            catch (Exception ex) { PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "AlphaHelper - LicenseChanged"); }
        }

        public void AccountChanged()
        {
        }

    }

    /// <summary>
    /// Reports the same product code as the settings struct above.
    /// </summary>
    public class CrossProductLicensingSettingsImpl : CrossProductLicensingSettings
    {
        public override string GetProductId()
        {
            return PrivacyCore.PrivacyCore.Instance.GetAlphaProductCode();
        }
    }

    public static class AlphaConstants
    {
        #region names

        public static readonly string atalphmgr = "atalphmgr";

        #endregion

        #region parameters

        public static readonly string p_alp = "p_alp";
        public static readonly string p_atlic = "p_atlic";
        public static readonly string p_atalt = "p_atalt";
        public static readonly string at_corrId = "at_corrId";

        #endregion
    }
}
