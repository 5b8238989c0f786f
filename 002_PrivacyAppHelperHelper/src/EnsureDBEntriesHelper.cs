/*
 * Makes sure the settings database holds the columns and configuration entries the app needs,
 * filling in defaults. Create_and_Update_DBEntries runs the common set first and then the set for
 * the given edition. Every entry goes through Create_or_Update_ConfigKey, which writes the default
 * when a key is empty. For a fixed list of date keys, it also replaces a stored value that
 * Generic.ValidateValueToDateFormat accepts. The common step fills the static dateKeys collection
 * that this check reads, so it must run before any edition step. Errors are logged per step and
 * never reach the caller.
 */
#region Common
using PrivacyCore;
using PrivacyCore.Helper;
using PrivacyCore.Models.Enum;
#endregion

using Newtonsoft.Json;
using static PrivacyCore.Models.Constants;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace PrivacyAppHelper.Helper
{
    public static class EnsureDBEntriesHelper
    {
        #region Members

        /// <summary>
        /// Holds the edition defaults; each edition method replaces it with a new dictionary.
        /// </summary>
        private static Dictionary<string, string> configKeys;
        /// <summary>
        /// The six keys whose stored values are checked as dates even when they are not empty.
        /// </summary>
        private static string[] dateKeyNames = { ConfigKey.TrackingAttemptsCleared_Month, ConfigKey.TrackingAttemptsCleared_Today, ConfigKey.TrackingAttemptsCleared_Week,
            ConfigKey.TrackingAttemptsCleared_Year, ConfigKey.InstallDate, ConfigKey.ActivatedLastUpdatedOn };
        /// <summary>
        /// Filled from dateKeyNames by EnsureCommonDBEntries. It is appended on every call, and
        /// repeated names do not change what Contains returns.
        /// </summary>
        private static StringCollection dateKeys = new StringCollection();
        /// <summary>
        /// Holds the value read back in Create_or_Update_ConfigKey.
        /// </summary>
        private static string keyValue;

        #endregion

        #region Public Method

        /// <summary>
        /// Common entries always come first. MIDALINAntiTrack maps to EnsureAVGDBEntries, and any
        /// product other than the two named gets only the common entries.
        /// </summary>
        public static void Create_and_Update_DBEntries(Products products)
        {
            EnsureCommonDBEntries();
            switch (products)
            {
                case Products.VelrarenAntiTrack:
                    EnsureVelrarenDBEntries();
                    break;
                case Products.MIDALINAntiTrack:
                    EnsureAVGDBEntries();
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Private Methods

        private static void EnsureCommonDBEntries()
        {
            try
            {
                // Adds the BrowserFor column to UA_Intercept before the reset and the per-browser
                // saves below.
                PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.CreateFieldIfNotExists("UA_Intercept", "BrowserFor", "NVARCHAR(32)", true, string.Empty);
                // When the reset reports true, blank intercept rows are saved for each browser.
                // Edge and IE are added only for MIDALIN.
                if (PrivacyCore.PrivacyCore.Instance.InterceptHelper.ResetUAInterceptForBrowsers())
                {
                    PrivacyCore.PrivacyCore.Instance?.InterceptHelper?.Save(string.Empty, string.Empty, false, false, false, Browsers.GoogleChrome);
                    PrivacyCore.PrivacyCore.Instance?.InterceptHelper?.Save(string.Empty, string.Empty, false, false, false, Browsers.Opera);
                    PrivacyCore.PrivacyCore.Instance?.InterceptHelper?.Save(string.Empty, string.Empty, false, false, false, Browsers.MozillaFirefox);
                    // Program.AppName, not the products argument given to
                    // Create_and_Update_DBEntries, decides whether the extra browsers are saved.
                    if (Program.AppName == Products.MIDALINAntiTrack)
                    {
                        PrivacyCore.PrivacyCore.Instance?.InterceptHelper?.Save(string.Empty, string.Empty, false, false, false, Browsers.MicrosoftEdge);
                        PrivacyCore.PrivacyCore.Instance?.InterceptHelper?.Save(string.Empty, string.Empty, false, false, false, Browsers.InternetExplorer);
                    }
                }
                
                PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.CreateFieldIfNotExists("EllaLioEntries", "IsBlocked", "BIT", false, "1");
                // The Category default carries its own SQL quotes, while the numeric defaults are
                // passed bare.
                PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.CreateFieldIfNotExists("EllaLioEntries", "Category", "NVARCHAR(64)", false, "'generic'");
                PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.CreateFieldIfNotExists("EllaLioEntries", "BrowserFor", "NVARCHAR(32)", true, string.Empty);
                PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.CreateFieldIfNotExists("EllaLioEntries", "TrackingScore", "NVARCHAR(32)", true, string.Empty);
                PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.CreateFieldIfNotExists("EllaLioEntries", "AvatarId", "INT", false, "-1");
                PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.CreateFieldIfNotExists("EllaLioEntries", "AvatarName", "nvarchar(256)", false, "-999");
                PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.CreateFieldIfNotExists("EllaLioEntries", "TrackersLost", "INT", false, "-1");

                // The last four values are timestamps built from Program.currentDateTime, so a
                // fresh database gets the same time for all four cleared periods.
                Dictionary<string, string> commonConfigKeys = new Dictionary<string, string>
                {
                    { ConfigKey.FontPath, "\\Resources\\Fonts" },
                    { ConfigKey.ActivationKey, "null" },
                    { ConfigKey.CookiesLastCleared, "Never" },
                    { ConfigKey.EnabledSchedCookieClearing, "false" },
                    { ConfigKey.GlobalFGChangesEDGE, "false" },
                    { ConfigKey.GlobalFGChangesOPERA, "false" },
                    { ConfigKey.HasSeenHowTo, "True" },
                    { ConfigKey.LastShownTrackingActivityID, "0" },
                    { ConfigKey.MinimizedAtStart, "False" },
                    { ConfigKey.TotalCookiesCleared, "0" },
                    { ConfigKey.TrackingAttemptInterval, TrackingAttemptFrequency.Medium.String() },
                    { ConfigKey.TrackingAttemptsBlocked_Month, "0" },
                    { ConfigKey.TrackingAttemptsBlocked_Today, "0" },
                    { ConfigKey.TrackingAttemptsBlocked_Total, "0" },
                    { ConfigKey.TrackingAttemptsBlocked_Week, "0" },
                    { ConfigKey.TrackingAttemptsBlocked_Year, "0" },
                    { ConfigKey.TrackingAttemptsCleared_Month, Convert.ToString(Program.currentDateTime.LocalToEpochNoNull()) },
                    { ConfigKey.TrackingAttemptsCleared_Today, Convert.ToString(Program.currentDateTime.LocalToEpochNoNull()) },
                    { ConfigKey.TrackingAttemptsCleared_Week, Convert.ToString(Program.currentDateTime.LocalToEpochNoNull()) },
                    { ConfigKey.TrackingAttemptsCleared_Year, Convert.ToString(Program.currentDateTime.LocalToEpochNoNull()) }
                };

                // Must run before the loop so that the cleared-period keys count as date keys in
                // Create_or_Update_ConfigKey.
                dateKeys.AddRange(dateKeyNames);
                foreach (var item in commonConfigKeys)
                {
                    Create_or_Update_ConfigKey(item.Key, item.Value);
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// An empty or missing stored value gets the default. A non-empty value is kept unless the
        /// key is in dateKeys and Generic.ValidateValueToDateFormat returns a value for it; then
        /// the default overwrites it. For example, a FontPath that is already set stays untouched,
        /// while a TrackingAttemptsCleared_Week value accepted by that check becomes the timestamp
        /// string passed in.
        /// </summary>
        private static void Create_or_Update_ConfigKey(string key, string value)
        {
            try
            {
                if (string.IsNullOrEmpty(PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(key)))
                {
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(key, value);
                }
                else
                {
                    if (dateKeys.Contains(key))
                    {
                        // The stored text is read again for the date check, and an empty result
                        // leaves the key unchanged.
                        keyValue = PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(key);
                        if (!string.IsNullOrEmpty(keyValue))
                        {
                            var result = Generic.ValidateValueToDateFormat(keyValue);
                            if (result.HasValue)
                            {
                                PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(key, value);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// The Velraren edition defaults. Keys shared with the common set are not repeated here.
        /// </summary>
        private static void EnsureVelrarenDBEntries()
        {
            try
            {
                configKeys = new Dictionary<string, string>
                {
                    { ConfigKey.FFPluginPath, "\\Resources\\Plugins" },
                    { ConfigKey.AllowHttpsTracking, "null" },
                    { ConfigKey.BasicCalloutSuccess, "false" },
                    { ConfigKey.ClearDataSelectionSetting, "null" },
                    { ConfigKey.CommandArgs, "-action=getappinfront" },
                    { ConfigKey.CookieClearedByWeek, "0" },
                    { ConfigKey.CookieClearIntervalCH, "0" },
                    { ConfigKey.CookieClearIntervalEdge, "0" },
                    { ConfigKey.CookieClearIntervalFF, "0" },
                    { ConfigKey.CookieClearIntervalIE, "0" },
                    { ConfigKey.CookieClearIntervalOpera, "0" },
                    { ConfigKey.EliteCalloutSuccess, "false" },
                    { ConfigKey.epochAtLicenseActivate, "0"},
                    { ConfigKey.epochAtLicenseDisabled, "0"},
                    { ConfigKey.FreeCalloutSuccess, "false" },
                    { ConfigKey.InstallDate, Program.currentDateTime.LocalToEpochNoNull().ToInt().String() },
                    { ConfigKey.IsSaveMySetting, "false" },
                    { ConfigKey.StartVelrarenAtBoot, "True" },
                    { ConfigKey.TrackingAttemptsBlocked_CurrentID, "0" },
                    { ConfigKey.TrackignDetailsAutomatic, JsonConvert.SerializeObject(new ObfuscationAvatarDetails()) },
                    { ConfigKey.TrackignDetailsChrome, JsonConvert.SerializeObject(new ObfuscationAvatarDetails()) },
                    { ConfigKey.TrackignDetailsFirefox, JsonConvert.SerializeObject(new ObfuscationAvatarDetails()) },
                    { ConfigKey.TrackignDetailsOpera, JsonConvert.SerializeObject(new ObfuscationAvatarDetails()) }
                };
                // Each key is handled on its own. Create_or_Update_ConfigKey logs its own
                // exceptions, so one failing key does not stop the loop.
                foreach (var item in configKeys)
                {
                    Create_or_Update_ConfigKey(item.Key, item.Value);
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        private static void EnsureAVGDBEntries()
        {
            try
            {
                // The MIDALIN edition defaults. ActivatedLastUpdatedOn and InstallDate are epoch
                // seconds truncated to int, and both are date keys subject to conversion.
                configKeys = new Dictionary<string, string>
                {
                    { ConfigKey.FFPluginPath, "\\Resources\\Plugins" },
                    { ConfigKey.ActivatedLastUpdatedOn, Program.currentDateTime.LocalToEpochNoNull().ToInt().String() },
                    { ConfigKey.AllowHttpsTracking, "null" },
                    { ConfigKey.BasicCalloutSuccess, "false" },
                    { ConfigKey.ClearDataSelectionSettingAll, "null" },
                    { ConfigKey.ClearDataSelectionSettingCH, "null" },
                    { ConfigKey.ClearDataSelectionSettingFF, "null" },
                    { ConfigKey.ClearDataSelectionSettingIE, "null" },
                    { ConfigKey.ClearDataSelectionSettingEdge, "null" },
                    { ConfigKey.ClearDataSelectionSettingOpera, "null" },
                    { ConfigKey.CookieClearedByWeek, "0" },
                    { ConfigKey.CookieClearedToday, "0" },
                    { ConfigKey.CookieClearIntervalCH, "0" },
                    { ConfigKey.CookieClearIntervalEdge, "0" },
                    { ConfigKey.CookieClearIntervalFF, "0" },
                    { ConfigKey.CookieClearIntervalIE, "0" },
                    { ConfigKey.CookieClearIntervalOpera, "0" },
                    { ConfigKey.EliteCalloutSuccess, "false" },
                    { ConfigKey.EnableDigitalFingerprintObfuscation, "true"},
                    { ConfigKey.FreeCalloutSuccess, "false" },
                    { ConfigKey.InstallDate, Program.currentDateTime.LocalToEpochNoNull().ToInt().String() },
                    { ConfigKey.IsSaveMySetting, "false" },
                    { ConfigKey.LastProtectionTime, "0" },
                    { ConfigKey.LastSixDaysData, "null" },
                    { ConfigKey.LastSixMonthsData, "null" },
                    { ConfigKey.NextTrackingIDChangeIn, "30" },
                    { ConfigKey.StartMIDALINAtBoot, "True" },
                    { ConfigKey.TrackingAttemptsBlocked_Yesterday, "0" },
                    { ConfigKey.TrackingAttemptsBlocked_CurrentID, "0" },
                    { ConfigKey.TrackignDetailsAutomatic, JsonConvert.SerializeObject(new ObfuscationAvatarDetails()) },
                    { ConfigKey.TrackignDetailsChrome, JsonConvert.SerializeObject(new ObfuscationAvatarDetails()) },
                    { ConfigKey.TrackignDetailsFirefox, JsonConvert.SerializeObject(new ObfuscationAvatarDetails()) },
                    { ConfigKey.TrackignDetailsOpera, JsonConvert.SerializeObject(new ObfuscationAvatarDetails()) }
                };
                // Uses the same create-or-update rule as the other sets, so values already stored
                // for non-date keys survive. ActivatedLastUpdatedOn and InstallDate can be
                // replaced when their stored text passes the date check.
                foreach (var item in configKeys)
                {
                    Create_or_Update_ConfigKey(item.Key, item.Value);
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }
        #endregion
    }
}
