/*
 * Serves the settings tab of the embedded Chromium UI. asyncCall reads an "operation" field from
 * the script's argument object and routes it to one of the public methods. It replies through the
 * JavaScript callback only for load, tracking-interval and unknown operations. Toggles and the
 * tracking interval are stored through the core config helper, while language and install data
 * live in the registry. LoadSettingTab gathers both, plus static state on Index, into one JSON
 * object, and a language change either closes the main window or reloads its string dictionary in
 * place. Each method logs and swallows its own exceptions, returning an empty or default value.
 */
using CefSharp;
using Newtonsoft.Json;
using PrivacyCore;
using PrivacyCore.Helper;
using static PrivacyCore.Models.Constants;
using PrivacySDK.Lic.Alpha;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using antitrack_standalone_wpf.AppHelper;
using PrivacyCore.Models.Enum;

namespace antitrack_standalone_wpf.CefHelpers.NativeHost
{
    public class SettingsNativeHost
    {
        private AppNativeHost appNativeHost = null;
        /// <summary>
        /// Main window; used for reloading the language dictionary, closing the app and applying
        /// tracking-frequency changes, so those operations depend on it being set here.
        /// </summary>
        private Index mainApp = null;
        private bool CheckForUpdatesClicked = false;
        private PrivacyCore.Models.Enum.Language LanguageName;
        public SettingsNativeHost(Index _mainApp, AppNativeHost _appNativeHost)
        {
            try
            {
                this.mainApp = _mainApp;
                this.appNativeHost = _appNativeHost;

            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }
        #region Application vault

        /// <summary>
        /// inValue is only echoed in the not-found reply; the operation name comes from tArgs. For
        /// updateSettings and updateLanguage no callback runs, so the caller gets the empty
        /// JavascriptResponse created here, which is also what it gets when any step throws.
        /// </summary>
        public async Task<JavascriptResponse> asyncCall(string inValue, object tCallback, object tArgs)
        {
            var result = new JavascriptResponse();
            try
            {

                var executeScriptCallback = tCallback as IJavascriptCallback;
                var args = tArgs as ExpandoObject;
                // FirstOrDefault on a missing key yields a default pair whose Value is null rather
                // than throwing.
                var operation = args.FirstOrDefault(f => f.Key.Equals("operation"));
                switch (Extensions.String(operation.Value))
                {
                    case "updateSettings":
                        var key = args.FirstOrDefault(f => f.Key.Equals("key"));
                        var keyValue = Extensions.String(key.Value);
                        var val = args.FirstOrDefault(f => f.Key.Equals("val"));
                        // Convert.ToBoolean on a null object returns false, so an absent val turns
                        // the setting off.
                        var valueToBool = Convert.ToBoolean(val.Value);
                        UpdateSetting(keyValue, valueToBool);
                        break;
                    case "updateTrackingInterval":
                        var interval = args.FirstOrDefault(f => f.Key.Equals("interval"));
                        var intervalVal = Extensions.String(interval.Value);
                        var updatedInverval = UpdateTrackingFrequency(intervalVal);
                        // The frequency name is JSON-serialized, so the script receives a quoted
                        // string rather than bare text.
                        result = await executeScriptCallback.ExecuteAsync(new List<string>() { JsonConvert.SerializeObject(updatedInverval) });
                        break;
                    case "updateLanguage":
                        var langCode = args.FirstOrDefault(f => f.Key.Equals("langCode"));
                        var langCodeVal = Extensions.ToInt(langCode.Value);
                        var restart = args.FirstOrDefault(f => f.Key.Equals("restart"));
                        var restartVal = Convert.ToBoolean(Extensions.String(restart.Value));
                        UpdateChangedLanguage(langCodeVal, restartVal);
                        break;
                    case "load":
                        // If LoadSettingTab caught an exception, the callback receives an empty
                        // string instead of JSON.
                        result = await executeScriptCallback.ExecuteAsync(new List<string>() { LoadSettingTab() });
                        break;
                    default:
                        result = await executeScriptCallback.ExecuteAsync(new List<string>() { JsonConvert.SerializeObject(new { success = false, message = $"method not found - {inValue}" }) });
                        break;
                }

            }

            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }


            return result;
        }
        /// <summary>
        /// isFirstLaunch is not read. The result is one JSON object mixing config values, registry
        /// values and static Index state, or an empty string if anything throws.
        /// </summary>
        public string LoadSettingTab(bool isFirstLaunch = false)
        {
            try
            {
                var interval = PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(ConfigKey.TrackingAttemptInterval);

                bool startMIDALINAtBoot = false;
                // TryParse leaves the flag false when the key is absent or not a boolean string.
                bool.TryParse(PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(ConfigKey.StartMIDALINAtBoot), out startMIDALINAtBoot);
                bool minimizedAtStart = false;
                bool.TryParse(PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(ConfigKey.MinimizedAtStart), out minimizedAtStart);
                bool notifyfingerprintchanges = false;
                bool.TryParse(PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(ConfigKey.IsFingerprintNotify), out notifyfingerprintchanges);
                var license = PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue(ConfigKey.ActivationKey).String();
                var version = PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("DisplayVersion");
                string date = Extensions.String(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKLMKeyValue("InstallDate"));
                // An eight-character yyyyMMdd value is converted to epoch form, while a value of
                // ten or more characters is sent as is. If parsing fails, a warning is logged and
                // the raw string is sent unchanged.
                if (date.Length < 10)
                {
                    try
                    {
                        DateTime installedDate = DateTime.ParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None);
                        date = installedDate.LocalToEpochNoNull().String();
                    }
                    catch (Exception ex)
                    {
                        PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Warn(ex, "lastUpdated - parse");
                    }
                }
                int setLanguageCode;
                // A missing or non-numeric registry value leaves the code at 0.
                int.TryParse(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKLMKeyValue("InstallerLanguage")?.String(), out setLanguageCode);
                // Enum.Parse accepts any numeric string, so a code with no named Language member
                // still parses and its ToString gives the number itself. This local hides the
                // field of the same name.
                string LanguageName = Convert.ToString((Language)Enum.Parse(typeof(Language), setLanguageCode.ToString(), true));

                bool isAlphaEnabled = AlphaHelper.AlphaMigrated;
                long alphaTimeLeft = AlphaHelper.GetAlphaExpiryInMs();

                // Empty when the product title carries no term.
                var validTill = UpdateValidTillProp();
                // appLicenseFound combines a check of the product title for _pa with a check of
                // the HKCU avgpa value for 1. installerLang is the enum name, while appLanguage is
                // the raw numeric code.
                return JsonConvert.SerializeObject(new
                {
                    appLicenseKey = Index.License.String().ToLower(),
                    daysLeft = Index.DaysLeft,
                    isLicenseDisabled = Index.LicenseDisabled,
                    appLicenseFound = Index.ProductTitle.LTContains("_pa") || PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("avgpa").String().LTContains("1"),
                    trackingAttemptInterval = interval,
                    notifyFingerPrintChanges = notifyfingerprintchanges,
                    isStartMIDALINAtBoot = startMIDALINAtBoot,
                    isMinimizedAtStart = minimizedAtStart,
                    licenseKey = license,
                    appVersion = version,
                    installedDate = date,
                    installerLang = LanguageName,
                    appLanguage = setLanguageCode,
                    latestAppVersion = Index.latestVersion,
                    latestAppVersionAt = Index.latestVersionAt,
                    validTill = validTill,
                    isAlphaEnabled = isAlphaEnabled,
                    alphaTimeLeft = alphaTimeLeft
                });

            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(e);
            }
            return string.Empty;
        }
        /// <summary>
        /// Expiry is the activation epoch from HKCU plus a year count taken from the leading digits
        /// of the last '_'-separated segment of the product title. For example, a last segment of
        /// 3yr gives 3, so the result is activation plus three years, formatted MM/dd/yyyy. A
        /// segment with no leading digits yields an empty string, as does any exception.
        /// </summary>
        private string UpdateValidTillProp()
        {
            try
            {
                //reads the epoch time stored at license activation
                var installedDate = Extensions.String(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("epochAtLicenseActivate")).ToInt().EpochToLocalNoNull();
                //check for named/personalized keys next
                if (!Index.ProductTitle.NullOrWhitespace())
                {
                    // Split always returns at least one element, so a title without '_' is used
                    // whole as the segment.
                    var pType = Index.ProductTitle.Split('_');
                    if (pType != null && pType.Length > 0)
                    {
                        string personalType = pType[pType.Length - 1];
                        if (!string.IsNullOrWhiteSpace(personalType))
                        {
                            // Only leading digits count: 12x gives 12, while x12 gives an empty
                            // string.
                            personalType = new string((personalType).ToArray().TakeWhile(char.IsDigit).ToArray());
                            if (!string.IsNullOrWhiteSpace(personalType))
                            {
                                var expiryDate = installedDate.AddYears(Convert.ToInt32(personalType));
                                var updatedDate = expiryDate.ToLocalDateTime();
                                return updatedDate.ToString("MM/dd/yyyy");
                            }
                        }
                    }
                }
                //no term found, so valid till is not displayed on the settings screen
                return string.Empty;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e, "UpdateValidTillProp");
                return string.Empty;
            }
        }

        /// <summary>
        /// type is lower-cased and trimmed before matching, so case and surrounding spaces don't
        /// matter, and unknown keys are ignored. Values are stored as the True or False text from
        /// Convert.ToString, which bool.TryParse in LoadSettingTab reads back.
        /// </summary>
        public void UpdateSetting(string type, bool isChecked)
        {
            try
            {
                switch (type?.ToLower()?.Trim())
                {
                    case "startavg":
                        PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.StartMIDALINAtBoot, Convert.ToString(isChecked));
                        // Besides storing the flag, the boot-start behaviour itself is applied
                        // through the SDK process helper.
                        PrivacySDK.PrivacySDK.Instance.ProcessHelper.ExecuteAppStartAtSystemBootSettingFunctionality(isChecked);
                        break;
                    case "notifyfingerprintchanges":
                        PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.IsFingerprintNotify, Convert.ToString(isChecked));
                        break;
                    case "minimizeatstart":
                        // The static flag is updated too, so the running session sees the change
                        // without rereading config.
                        Index.isMinimizedAtStart = isChecked;
                        PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.MinimizedAtStart, Convert.ToString(isChecked));
                        break;
                }

            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// The code is written to the same InstallerLanguage registry value that LoadSettingTab
        /// reads and to the static Index.AppLanguage. With restart the main window is hidden and
        /// closed; otherwise its language dictionary is reloaded in place.
        /// </summary>
        public void UpdateChangedLanguage(int langCode, bool restart)
        {
            try
            {
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKLMKeyValue("InstallerLanguage", langCode.String());
                Index.AppLanguage = langCode;

                if (restart)
                {
                    RestartOnLanguageChange();
                }
                else
                {
                    mainApp.ResetLanguageDictionary(langCode);
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
            }
        }
        public void RestartOnLanguageChange()
        {
            try
            {
                // BeginInvoke only queues the hide on the window's dispatcher, so CloseAntiTrack
                // below is called without waiting for the window to disappear.
                mainApp?.Dispatcher.BeginInvoke((Action)(() =>
                {
                    mainApp.Opacity = 0;
                    mainApp.ShowInTaskbar = false;
                    mainApp?.Hide();
                }));
                mainApp?.CloseAntiTrack(true);
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(e);
            }
        }

        /// <summary>
        /// A non-empty value is stored in config exactly as received, then parsed into
        /// TrackingAttemptFrequency and passed to the main window. The return value is the parsed
        /// member's name, so it can differ from the stored text; for example, a numeric string
        /// comes back as a member name.
        /// </summary>
        public string UpdateTrackingFrequency(string selectedValue)
        {
            try
            {
                if (!string.IsNullOrEmpty(selectedValue))
                {
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.TrackingAttemptInterval, selectedValue);
                    TrackingAttemptFrequency _frequency = TrackingAttemptFrequency.Medium;
                    // This overload is case-sensitive and also accepts numeric strings.
                    Enum.TryParse<TrackingAttemptFrequency>(selectedValue, out _frequency);
                    mainApp.TrackingAttemptFrequencyChanged(_frequency);
                    return _frequency.String();
                }
                // Null or empty input resets the stored interval to Medium, and Medium is also
                // returned when an exception is caught.
                PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.TrackingAttemptInterval, TrackingAttemptFrequency.Medium.String());
                return TrackingAttemptFrequency.Medium.String();
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(e);
                return TrackingAttemptFrequency.Medium.String();
            }
        }
        #endregion
    }
}
