/*
 * Serves the cookie-clearing page of the embedded Chromium view. asyncCall reads an operation and
 * a browser name from the page's arguments, runs the matching method and hands its string or JSON
 * result back through the page's callback. LoadCookieClearTabData builds browserList, which the
 * schedule methods read later, so the tab must be loaded before intervals are changed. Clearing
 * closes a browser's process, removes the chosen kinds of data through the SDK and keeps running
 * totals in HKCU registry values. GetProcessCount takes a snapshot of running processes for the
 * five browsers, and that snapshot drives the close-all and clear-all paths.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using CefSharp;
using Newtonsoft.Json;
using PrivacyCore;
using PrivacyCore.Helper;
using PrivacyCore.Models;
using static PrivacyCore.Models.Constants;
using PrivacySDK.Models.Enum;

namespace antitrack_standalone_wpf.CefHelpers.NativeHost {
    /// <summary>
    /// Bridge object called from the embedded page. It keeps state between calls: listProcessName
    /// is filled by the running-browser check for "all" and read later by the clear-all, so the
    /// page's call order matters.
    /// </summary>
    public class CookiesNativeHost {
        private AppNativeHost appNativeHost;
        /// <summary>
        /// Receives SetBrowsersSchedulingTimer calls when a browser's clearing interval changes.
        /// </summary>
        private Index mainApp;
        /// <summary>
        /// Process name that ClearSelectedContents closes. It is set by browserRunning, by each
        /// clear path and by the clear-all loop, so it holds whatever the most recent of those
        /// steps stored.
        /// </summary>
        private string processName;
        /// <summary>
        /// Starts with an empty process snapshot, so a clear-all before any running check has
        /// nothing to iterate.
        /// </summary>
        public CookiesNativeHost(Index _mainApp, AppNativeHost _appNativeHost) {
            processName = string.Empty;
            listProcessName = new Dictionary<PrivacyCore.Models.Enum.Browsers, string>();
            try {
                mainApp = _mainApp;
                appNativeHost = _appNativeHost;
            } catch (Exception ex) {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error<Exception>(ex);
            }
        }
        /// <summary>
        /// Count returned by the SDK for the most recent ClearSelectedContents. During a clear-all
        /// it ends up holding only the last browser's count.
        /// </summary>
        public int cookiecleared;
        /// <summary>
        /// Built by LoadCookieClearTabData with one entry for each supported browser, installed or
        /// not. It is null until that method runs.
        /// </summary>
        public List<BrowserDetails> browserList { get; set; }
        /// <summary>
        /// The callback and arguments arrive as object and are cast to the CefSharp callback and an
        /// ExpandoObject, so arguments of another shape throw, are logged, and leave the default
        /// response. Every handled operation except closerunningbrowser answers through the
        /// callback. Unknown operations get a status-false JSON message that names inValue.
        /// </summary>
        public async Task<JavascriptResponse> asyncCall(string inValue, object tCallback, object tArgs) {
            var response = new JavascriptResponse();

            try {
                var callback = (IJavascriptCallback)tCallback;
                var args = (ExpandoObject)tArgs;
                // Argument keys are matched by exact, case-sensitive comparison.
                var operation = args.FirstOrDefault(f => f.Key == "operation").Value.String();
                var pBrowser = args.FirstOrDefault(f => f.Key == "browserName").Value.String();
                switch (operation) {
                    case "updateSchedule":
                        var interval = args.FirstOrDefault(f => f.Key == "interval").Value;
                        // A value that is not an integer leaves scheduleInterval at 0, which the
                        // rest of the class treats as no schedule.
                        int.TryParse(interval.ToString(), out int scheduleInterval);
                        response = await callback.ExecuteAsync(new List<string> { UpdateCookieClearingOption(pBrowser, scheduleInterval) });
                        break;
                    case "loadClearDataPrefs":
                        response = await callback.ExecuteAsync(new List<string> { UpdateClearTracksData(pBrowser, null) });
                        break;
                    case "browserRunning":
                        if (pBrowser != "all") {
                            // The returned name is kept in processName. A single-browser clear
                            // looks it up again for the browser it clears.
                            processName = AppHelper.AppHelper.IsBrowserRunning(pBrowser);
                            response = await callback.ExecuteAsync(new List<string> { processName });
                            break;
                        }
                        // For "all", the reply is the number of running browsers as JSON. The
                        // process names stay in listProcessName for a later clear-all or
                        // close-all.
                        response = await callback.ExecuteAsync(new List<string> { JsonConvert.SerializeObject(GetProcessCount()) });
                        break;
                    case "clearCookiesContent":
                        // Settings arrive as a JSON string. Its IsSaveMySetting flag is passed on
                        // as the remember-settings argument.
                        var settings = JsonConvert.DeserializeObject<CookieClearingSettings>(args.FirstOrDefault(f => f.Key == "settings").Value.String());
                        if (pBrowser != "all") {
                            // The process to close is looked up for this browser, not kept from
                            // an earlier check of another one.
                            processName = AppHelper.AppHelper.IsBrowserRunning(pBrowser);
                            response = await callback.ExecuteAsync(new List<string> { JsonConvert.SerializeObject(ClearSelectedContents(pBrowser, settings.IsSaveMySetting, settings)) });
                        }
                        else
                            response = await callback.ExecuteAsync(new List<string> { JsonConvert.SerializeObject(ClearAllBrowsersContents(settings.IsSaveMySetting, settings)) });
                        break;
                    // This operation sends nothing back through the callback, so the default
                    // response is returned.
                    case "closerunningbrowser":
                        if (pBrowser != "all") {
                            processName = AppHelper.AppHelper.IsBrowserRunning(pBrowser);
                            AppHelper.AppHelper.CloseRunningBrowser(processName);
                        }
                        else {
                            // The running check is repeated here, so the names closed are current
                            // rather than those from the page's last browserRunning call. Entries
                            // the check left blank are skipped.
                            var processCount = GetProcessCount();
                            if (listProcessName != null && processCount > 0) {
                                foreach (var item in listProcessName) {
                                    if (!item.Value.String().NullOrWhitespace()) {
                                        AppHelper.AppHelper.CloseRunningBrowser(item.Value.String());
                                    }
                                }
                            }
                        }
                        break;
                    case "load":
                        response = await callback.ExecuteAsync(new List<string> { LoadCookieClearTabData() });
                        break;
                    default:
                        response = await callback.ExecuteAsync(new List<string> { JsonConvert.SerializeObject(new { status = false, message = "method not found - " + inValue }) });
                        break;
                }
            } catch (Exception ex) {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error<Exception>(ex);
            }
            return response;
        }
        /// <summary>
        /// Rebuilds browserList from scratch. Each of the five browsers found by BrowserHelper gets
        /// its saved clearing interval and a fresh cookie count from the SDK and is marked
        /// installed. A browser not found gets a placeholder marked not installed. The list is
        /// returned as JSON, and any exception returns an empty string.
        /// </summary>
        public string LoadCookieClearTabData() {
            var result = string.Empty;
            List<BrowserDetails> details = null;
            Dictionary<string, string> configs = null;
            try {
                details = PrivacyCore.PrivacyCore.Instance.BrowserHelper.GetBrowsers(out var defaultBrowser);
                browserList = new List<BrowserDetails>();
                string[] keys = { ConfigKey.CookieClearIntervalCH ,
                                ConfigKey.CookieClearIntervalEdge ,
                                ConfigKey.CookieClearIntervalFF ,
                                ConfigKey.CookieClearIntervalIE ,
                                ConfigKey.CookieClearIntervalOpera };
                // All five intervals are read in one call. A key missing from the result makes
                // TryGetValue set val to null.
                configs = PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValues(keys);
                string val = string.Empty;
                int interval = 0;
                var browser = details?.FirstOrDefault(br => br.Browser == PrivacyCore.Models.Enum.Browsers.InternetExplorer);
                if (browser != null) {
                    configs?.TryGetValue(ConfigKey.CookieClearIntervalIE, out val);
                    // TryParse leaves interval at 0 when val is null or not a number, so a browser
                    // with no stored interval shows as unscheduled. For example, "7" gives 7 and
                    // "" gives 0.
                    int.TryParse(val?.Trim()?.ToLower(), out interval);
                    browser.CookieSchedulingStatus = interval;
                    browser.CookieCount = PrivacySDK.PrivacySDK.Instance.BrowserCookieHelper.GetIECookieCount();
                    browser.IsInstalled = true;
                    if (browserList?.Any(x => x.Browser == browser.Browser) == false) {
                        browserList.Add(browser);
                    }
                }
                else {
                    // Placeholder entries set only the browser, its name and the installed flag,
                    // so their interval and count keep the model's defaults.
                    browser = new PrivacyCore.Models.BrowserDetails() {
                        Browser = PrivacyCore.Models.Enum.Browsers.InternetExplorer,
                        BrowserStr = PrivacyCore.Models.Enum.Browsers.InternetExplorer.String(),
                        IsInstalled = false
                    };
                    if (browserList?.Any(x => x.Browser == browser.Browser) == false) {
                        browserList.Add(browser);
                    }
                }
                // The same steps repeat for Chrome, Firefox, Edge and Opera, each with its own
                // config key and SDK cookie counter.
                browser = null;
                interval = 0;
                val = string.Empty;
                browser = details?.FirstOrDefault(br => br.Browser == PrivacyCore.Models.Enum.Browsers.GoogleChrome);
                if (browser != null) {
                    configs?.TryGetValue(ConfigKey.CookieClearIntervalCH, out val);
                    int.TryParse(val?.Trim()?.ToLower(), out interval);
                    browser.CookieSchedulingStatus = interval;
                    browser.CookieCount = PrivacySDK.PrivacySDK.Instance.BrowserCookieHelper.GetGoogleChromeCookieCount();
                    browser.IsInstalled = true;
                    if (browserList?.Any(x => x.Browser == browser.Browser) == false) {
                        browserList.Add(browser);
                    }
                }
                else {
                    browser = new PrivacyCore.Models.BrowserDetails() {
                        Browser = PrivacyCore.Models.Enum.Browsers.GoogleChrome,
                        BrowserStr = PrivacyCore.Models.Enum.Browsers.GoogleChrome.String(),
                        IsInstalled = false
                    };
                    if (browserList?.Any(x => x.Browser == browser.Browser) == false) {
                        browserList.Add(browser);
                    }
                }
                browser = null;
                interval = 0;
                val = string.Empty;
                browser = details?.FirstOrDefault(br => br.Browser == PrivacyCore.Models.Enum.Browsers.MozillaFirefox);
                if (browser != null) {
                    configs?.TryGetValue(ConfigKey.CookieClearIntervalFF, out val);
                    int.TryParse(val?.Trim()?.ToLower(), out interval);
                    browser.CookieSchedulingStatus = interval;
                    browser.CookieCount = PrivacySDK.PrivacySDK.Instance.BrowserCookieHelper.GetMozillaFirefoxCookieCount();
                    browser.IsInstalled = true;
                    if (browserList?.Any(x => x.Browser == browser.Browser) == false) {
                        browserList.Add(browser);
                    }
                }
                else {
                    browser = new PrivacyCore.Models.BrowserDetails() {
                        Browser = PrivacyCore.Models.Enum.Browsers.MozillaFirefox,
                        BrowserStr = PrivacyCore.Models.Enum.Browsers.MozillaFirefox.String(),
                        IsInstalled = false
                    };
                    if (browserList?.Any(x => x.Browser == browser.Browser) == false) {
                        browserList.Add(browser);
                    }
                }
                browser = null;
                interval = 0;
                val = string.Empty;
                browser = details?.FirstOrDefault(br => br.Browser == PrivacyCore.Models.Enum.Browsers.MicrosoftEdge);
                if (browser != null) {
                    configs?.TryGetValue(ConfigKey.CookieClearIntervalEdge, out val);
                    int.TryParse(val?.Trim()?.ToLower(), out interval);
                    browser.CookieSchedulingStatus = interval;
                    browser.CookieCount = PrivacySDK.PrivacySDK.Instance.BrowserCookieHelper.GetEdgeCookieCount();
                    browser.IsInstalled = true;
                    if (browserList?.Any(x => x.Browser == browser.Browser) == false) {
                        browserList.Add(browser);
                    }
                }
                else {
                    browser = new PrivacyCore.Models.BrowserDetails() {
                        Browser = PrivacyCore.Models.Enum.Browsers.MicrosoftEdge,
                        BrowserStr = PrivacyCore.Models.Enum.Browsers.MicrosoftEdge.String(),
                        IsInstalled = false
                    };
                    if (browserList?.Any(x => x.Browser == browser.Browser) == false) {
                        browserList.Add(browser);
                    }
                }
                browser = null;
                interval = 0;
                val = string.Empty;
                browser = details?.FirstOrDefault(br => br.Browser == PrivacyCore.Models.Enum.Browsers.Opera);
                if (browser != null) {
                    configs?.TryGetValue(ConfigKey.CookieClearIntervalOpera, out val);
                    int.TryParse(val?.Trim()?.ToLower(), out interval);
                    browser.CookieSchedulingStatus = interval;
                    browser.CookieCount = PrivacySDK.PrivacySDK.Instance.BrowserCookieHelper.GetOperaCookieCount();
                    browser.IsInstalled = true;
                    if (browserList?.Any(x => x.Browser == browser.Browser) == false) {
                        browserList.Add(browser);
                    }
                }
                else {
                    browser = new PrivacyCore.Models.BrowserDetails() {
                        Browser = PrivacyCore.Models.Enum.Browsers.Opera,
                        BrowserStr = PrivacyCore.Models.Enum.Browsers.Opera.String(),
                        IsInstalled = false
                    };
                    if (browserList?.Any(x => x.Browser == browser.Browser) == false) {
                        browserList.Add(browser);
                    }
                }

                // With browserList rebuilt, the p_atacc registry flag is refreshed from the loaded
                // intervals.
                UpdateCookieScheduleStatus();
                // Counts are summed over all entries and the total is saved as p_attcd. For
                // example, counts 40, 0 and 12 are saved as "52".
                var attCookiecount = browserList?.Sum(c => c?.CookieCount);
                if (attCookiecount.HasValue) {
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_attcd", $"{attCookiecount.Value}");
                }
                // Entries are sorted by the Browsers enum value, not by the order in which the
                // blocks above added them.
                result = JsonConvert.SerializeObject(browserList.OrderBy(x => x.Browser).ToList());
            } catch (Exception ex) {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "LoadCookieClearTabData");
            }
            return result;
        }
        /// <summary>
        /// Stores a new clearing interval for one browser and returns JSON with the chosen value
        /// and the number of installed browsers still unscheduled. The previously stored value is
        /// read before the write. Only when the value differs is browserList updated and the main
        /// window's timer reset.
        /// </summary>
        public string UpdateCookieClearingOption(string browser, int? selectedValue) {
            // A null interval is treated as 0, meaning no schedule.
            selectedValue = (selectedValue is null ? 0 : selectedValue) ?? 0;
            int? val = 0;
            var result = string.Empty;
            try {
                // Names are compared trimmed and lowercased. An unrecognized name writes nothing
                // and leaves val at 0.
                switch (browser?.Trim()?.ToLower()) {
                    case "internetexplorer":
                        val = PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(ConfigKey.CookieClearIntervalIE).ToInt();
                        PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.CookieClearIntervalIE, selectedValue.String());
                        break;
                    case "googlechrome":
                        val = PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(ConfigKey.CookieClearIntervalCH).ToInt();
                        PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.CookieClearIntervalCH, selectedValue.String());
                        break;
                    case "opera":
                        val = PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(ConfigKey.CookieClearIntervalOpera).ToInt();
                        PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.CookieClearIntervalOpera, selectedValue.String());
                        break;
                    case "microsoftedge":
                        val = PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(ConfigKey.CookieClearIntervalEdge).ToInt();
                        PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.CookieClearIntervalEdge, selectedValue.String());
                        break;
                    case "mozillafirefox":
                        val = PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(ConfigKey.CookieClearIntervalFF).ToInt();
                        PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(ConfigKey.CookieClearIntervalFF, selectedValue.String());
                        break;
                    default:
                        break;
                }
                if (selectedValue != val) {
                    // Here the entry is matched on BrowserStr against the name exactly as given,
                    // not lowercased as in the switch. browserList must already be filled by
                    // LoadCookieClearTabData. If no entry is found, the exception path below
                    // reports the previous value.
                    browserList.Where(a => a.BrowserStr == browser).FirstOrDefault().CookieSchedulingStatus = (int)selectedValue;
                    mainApp.SetBrowsersSchedulingTimer(browser, Convert.ToInt32(selectedValue));
                }
                UpdateCookieScheduleStatus();
                // Example: Chrome changed from 0 to 7, with Firefox and Edge installed and
                // unscheduled, returns SelectedValue 7 and OtherIntervals 2.
                result = JsonConvert.SerializeObject(new { SelectedValue = selectedValue, OtherIntervals = GetUnScheduledCount() });
            } catch (Exception ex) {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error<Exception>(ex);
                // On failure, the previously stored interval is reported instead of the requested
                // one.
                result = JsonConvert.SerializeObject(new { SelectedValue = val, OtherIntervals = GetUnScheduledCount() });
            }
            return result;
        }
        /// <summary>
        /// Closes the browser's process, clears the kinds of data chosen in settings through the
        /// SDK, and updates the running totals. It returns false only if a step throws. The name is
        /// mapped to the Browsers enum after trimming and lowercasing, and a name that matches no
        /// case falls back to GoogleChrome.
        /// </summary>
        public bool ClearSelectedContents(string browser, bool isremembersettings, CookieClearingSettings settings) {
            try {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info($"Attempt to clear browsing data - {browser}, {processName}, {isremembersettings}");
                var mBrowser = PrivacyCore.Models.Enum.Browsers.GoogleChrome;
                switch (browser?.Trim()?.ToLower()) {
                    case "internetexplorer":
                        mBrowser = PrivacyCore.Models.Enum.Browsers.InternetExplorer;
                        break;
                    case "googlechrome":
                        mBrowser = PrivacyCore.Models.Enum.Browsers.GoogleChrome;
                        break;
                    case "opera":
                        mBrowser = PrivacyCore.Models.Enum.Browsers.Opera;
                        break;
                    case "microsoftedge":
                        mBrowser = PrivacyCore.Models.Enum.Browsers.MicrosoftEdge;
                        break;
                    case "mozillafirefox":
                        mBrowser = PrivacyCore.Models.Enum.Browsers.MozillaFirefox;
                        break;
                    default:
                        break;
                }
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info($"Browser enum conversion - {mBrowser}");
                // The browser is closed before clearing, while its data files may still be open.
                // The process closed is the one stored in processName: looked up for this browser
                // by a single clear, or taken from the snapshot by a clear-all.
                AppHelper.AppHelper.CloseRunningBrowser(processName);
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info($"Browser closed {processName}");
                var cookieData = GetBrowserFingerprintingClearHistoryAttribute(settings);
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info($"Attributes to clear {JsonConvert.SerializeObject(cookieData)}");
                // The SDK returns the number of items cleared, which feeds both its own stored
                // data and the registry total below.
                cookiecleared = PrivacySDK.PrivacySDK.Instance.BrowserCookieHelper.ClearSelectedContent(cookieData, mBrowser, settings, isremembersettings);
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info($"Cookie cleared {cookiecleared}");
                PrivacySDK.PrivacySDK.Instance.BrowserCookieHelper.UpdateCookieDataAfterClearing(cookiecleared);
                // p_atcd keeps a running total, and a missing or non-numeric value counts as 0.
                // For example, stored "120" plus 30 cleared is saved as "150".
                int.TryParse(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("p_atcd").String(), out int currentCount);
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_atcd", (currentCount + cookiecleared).String());
                // The last-cleared time is stored as an epoch value converted to int.
                PrivacyCore.PrivacyCore.Instance?.ConfigHelper.UpdateValueByKey(ConfigKey.CookiesLastCleared, DateTime.Now.LocalToEpochNoNull().ToInt().String());
                // The total cookie count is recomputed on a background task that is not awaited,
                // so this method can return true before p_attcd reflects the clearing.
                System.Threading.Tasks.Task.Factory.StartNew(() => {
                    PrivacySDK.Models.Helper.BrowserCookieCount result = PrivacySDK.PrivacySDK.Instance.BrowserCookieHelper.GetCookieCount();
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_attcd", $"{result?.TotalCookies}");
                });
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info($"Cookie clear DB updated");
                return true;
            } catch (Exception ex) {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error<Exception>(ex);
                return false;
            }
        }
        /// <summary>
        /// Maps each true flag in settings to its BrowserAttribute, in a fixed order. With no flags
        /// set the list is empty, and a null settings object is caught and also gives an empty
        /// list.
        /// </summary>
        private List<BrowserAttribute> GetBrowserFingerprintingClearHistoryAttribute(CookieClearingSettings settings) {
            var list = new List<BrowserAttribute>();
            try {
                if (settings.IsAddressBarHistory)
                    list.Add(BrowserAttribute.AddressBarHistory);
                if (settings.IsAutocomplete)
                    list.Add(BrowserAttribute.Autocomplete);
                if (settings.IsBrowserCache)
                    list.Add(BrowserAttribute.BrowserCache);
                if (settings.IsFlashCookies)
                    list.Add(BrowserAttribute.FlashCookies);
                if (settings.IsHttpCookies)
                    list.Add(BrowserAttribute.HTTPCookies);
                if (settings.IsMicrosoftSilverlight)
                    list.Add(BrowserAttribute.MicrosoftSilverlight);
                if (settings.IsTemporaryInternetFiles)
                    list.Add(BrowserAttribute.TemporaryInternetFiles);
                if (settings.IsWebsiteHistory)
                    list.Add(BrowserAttribute.WebsiteHistory);
            } catch (Exception ex) {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error<Exception>(ex);
            }
            return list;
        }
        /// <summary>
        /// Writes p_atacc as "1" if any browser in browserList has a nonzero interval. It writes
        /// "0" otherwise, including when browserList is null or empty.
        /// </summary>
        public void UpdateCookieScheduleStatus() {
            try {
                if (browserList?.Any(a => a.CookieSchedulingStatus != 0) == true) {
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_atacc", "1");
                }
                else {
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_atacc", "0");
                }
            } catch (Exception ex) {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "UpdateCookieScheduleStatus");
            }
        }
        /// <summary>
        /// Counts installed browsers whose interval is 0, so placeholders for browsers not found
        /// are left out. For example, Chrome at 7, Firefox at 0 and Opera not installed gives 1.
        /// </summary>
        public int GetUnScheduledCount() {
            var result = 0;
            try {
                result = browserList != null && browserList.Count() > 0 ? browserList.Where(x => x.IsInstalled && x.CookieSchedulingStatus == 0).Count() : 0;
            } catch (Exception ex) {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error<Exception>(ex);
            }
            return result;
        }
        /// <summary>
        /// Returns the clear-data preferences to show for one browser or for "all", as JSON.
        /// Settings passed by the caller win. Otherwise the stored settings are used only if they
        /// were saved with IsSaveMySetting set, and a fresh default object is used in every other
        /// case.
        /// </summary>
        public string UpdateClearTracksData(string _browser, CookieClearingSettings mySettings = null) {
            var result = string.Empty;
            try {
                var db = string.Empty;
                switch (_browser?.Trim()?.ToLower()) {
                    case "internetexplorer":
                        db = ConfigKey.ClearDataSelectionSettingIE;
                        break;
                    case "googlechrome":
                        db = ConfigKey.ClearDataSelectionSettingCH;
                        break;
                    case "opera":
                        db = ConfigKey.ClearDataSelectionSettingOpera;
                        break;
                    case "microsoftedge":
                        db = ConfigKey.ClearDataSelectionSettingEdge;
                        break;
                    case "mozillafirefox":
                        db = ConfigKey.ClearDataSelectionSettingFF;
                        break;
                    case "all":
                        db = ConfigKey.ClearDataSelectionSettingAll;
                        break;
                    default:
                        break;
                }

                var keys = new[] {
                  db
                };
                var configs = PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValues(keys);
                var settings = new CookieClearingSettings();
                var existingSettings = string.Empty;
                configs?.TryGetValue(db, out existingSettings);
                // The stored JSON is deserialized before the choice below, but its object is read
                // only when the stored text is neither empty nor the literal "null".
                var existingSettingsObject = JsonConvert.DeserializeObject<CookieClearingSettings>(existingSettings ?? string.Empty);
                if (mySettings != null) {
                    settings = mySettings;
                }
                else if (!string.IsNullOrEmpty(existingSettings) && existingSettings != "null") {
                    settings = existingSettingsObject.IsSaveMySetting ? existingSettingsObject : settings;
                }
                var selectAll = false;
                if (settings != null) {
                    // Autocomplete and HTTP cookies are always turned off in the returned
                    // preferences. When the caller passed mySettings, that same object is changed.
                    settings.IsAutocomplete = false;
                    settings.IsHttpCookies = false;
                    // Both of those flags were just set to false, so this conjunction is false and
                    // selectALL is returned as false.
                    selectAll = settings.IsAddressBarHistory && settings.IsAutocomplete && settings.IsBrowserCache
                                && settings.IsFlashCookies && settings.IsHttpCookies && settings.IsMicrosoftSilverlight
                                && settings.IsTemporaryInternetFiles && settings.IsWebsiteHistory;
                }

                result = JsonConvert.SerializeObject(new { browser = _browser, IsMyPreferenceSelected = settings.IsSaveMySetting, Settings = settings, selectALL = selectAll });
            } catch (Exception ex) {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error<Exception>(ex);
                result = string.Empty;
            }
            return result;
        }
        /// <summary>
        /// Snapshot, keyed by browser, of the process names found by the last GetProcessCount.
        /// Entries with a blank value are not counted as running.
        /// </summary>
        Dictionary<PrivacyCore.Models.Enum.Browsers, string> listProcessName;
        /// <summary>
        /// Replaces listProcessName with a fresh check of all five browsers and returns how many
        /// have a non-blank process name. For example, Chrome and Edge running gives 2. If a check
        /// throws, the entries added before it remain, and only they are counted.
        /// </summary>
        public int GetProcessCount() {
            try {
                listProcessName = new Dictionary<PrivacyCore.Models.Enum.Browsers, string>();
                listProcessName.Add(PrivacyCore.Models.Enum.Browsers.GoogleChrome, AppHelper.AppHelper.IsBrowserRunning(PrivacyCore.Models.Enum.Browsers.GoogleChrome.String()));
                listProcessName.Add(PrivacyCore.Models.Enum.Browsers.MozillaFirefox, AppHelper.AppHelper.IsBrowserRunning(PrivacyCore.Models.Enum.Browsers.MozillaFirefox.String()));
                listProcessName.Add(PrivacyCore.Models.Enum.Browsers.Opera, AppHelper.AppHelper.IsBrowserRunning(PrivacyCore.Models.Enum.Browsers.Opera.String()));
                listProcessName.Add(PrivacyCore.Models.Enum.Browsers.InternetExplorer, AppHelper.AppHelper.IsBrowserRunning(PrivacyCore.Models.Enum.Browsers.InternetExplorer.String()));
                listProcessName.Add(PrivacyCore.Models.Enum.Browsers.MicrosoftEdge, AppHelper.AppHelper.IsBrowserRunning(PrivacyCore.Models.Enum.Browsers.MicrosoftEdge.String()));
            } catch (Exception ex) {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error<Exception>(ex);
            }
            return listProcessName.Where(x => !x.Value.NullOrWhitespace()).Count();
        }

        /// <summary>
        /// Clears every browser in the listProcessName snapshot, setting processName to each stored
        /// name so ClearSelectedContents closes that process. Browsers whose name is blank are
        /// still cleared. The per-browser results are not checked, and the settings are then saved
        /// under the "all" key.
        /// </summary>
        public bool ClearAllBrowsersContents(bool isremembersettings, CookieClearingSettings settings) {
            try {
                foreach (var item in listProcessName) {
                    processName = item.Value;
                    ClearSelectedContents(item.Key.String(), isremembersettings, settings);
                }
                // With an empty snapshot, such as before any running check, nothing is cleared but
                // the settings are still saved here.
                PrivacyCore.PrivacyCore.Instance?.ConfigHelper.UpdateValueByKey(ConfigKey.ClearDataSelectionSettingAll, JsonConvert.SerializeObject(settings));
                return true;
            } catch (Exception ex) {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error<Exception>(ex);
                return false;
            }
        }
    }
}
