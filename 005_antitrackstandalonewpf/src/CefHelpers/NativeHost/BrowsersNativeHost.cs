using antitrack_standalone_wpf.AppHelper;
using antitrack_standalone_wpf.Models;
using CefSharp;
using Newtonsoft.Json;
using PrivacyCore;
using PrivacyCore.Helper;
using PrivacyCore.Models;
using static PrivacyCore.Models.Constants;
using PrivacyCore.Models.Enum;
using PrivacySDK;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SDK = PrivacySDK.PrivacySDK;

namespace antitrack_standalone_wpf.CefHelpers.NativeHost
{
    /// <summary>
    /// One instance keeps two pieces of state between calls: the browser list from the most recent
    /// load and the process name found when a MozillaFirefox enable fails.
    /// </summary>
    public class BrowsersNativeHost
    {
        private AppNativeHost appNativeHost;
        private Index mainApp;
        /// <summary>
        /// Null until LoadBrowsersTabData first runs, then replaced on every load. Each add is
        /// guarded by an Any check on Browsers, so the list holds at most one entry per browser.
        /// </summary>
        private List<BrowserDetails> browserList;
        private string processName;
        /// <summary>
        /// Only stores the two references; no browser detection runs here.
        /// </summary>
        public BrowsersNativeHost(Index _mainApp, AppNativeHost _appNativeHost)
        {
            processName = string.Empty;
            try
            {
                mainApp = _mainApp;
                appNativeHost = _appNativeHost;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// tCallback must be a CefSharp IJavascriptCallback and tArgs an ExpandoObject. A wrong
        /// type throws InvalidCastException, which is logged, and the empty JavascriptResponse is
        /// returned without calling back. inValue appears only in the default reply's message.
        /// </summary>
        public async Task<JavascriptResponse> asyncCall(string inValue, Object tCallback, Object tArgs)
        {
            var result = new JavascriptResponse();
            try
            {
                var cb = (IJavascriptCallback)tCallback;
                var args = (ExpandoObject)tArgs;
                // When no "operation" key exists, FirstOrDefault yields a default pair whose Value
                // is null.
                var operation = args.FirstOrDefault(f => f.Key == "operation");
                switch (operation.Value.String())
                {
                    case "updateBrowserData":
                        var _browser = args.FirstOrDefault(f => f.Key == "browserName").Value.String();
                        // Convert.ToBoolean accepts a bool or the strings "True"/"False" in any
                        // case, and a null value gives false. Any other string throws
                        // FormatException, which the outer catch logs, and the page then gets no
                        // callback.
                        var status = Convert.ToBoolean(args.FirstOrDefault(f => f.Key == "value").Value);
                        var isTimer = Convert.ToBoolean(args.FirstOrDefault(f => f.Key == "timer").Value);
                        var updateTrackingDetails = ObfuscateTrackingID(_browser, status, isTimer);
                        result = await cb.ExecuteAsync(new List<string>() { updateTrackingDetails });
                        break;

                    case "openExtensionPage":
                        var _extensionBrowser = args.FirstOrDefault(f => f.Key == "browserName").Value.String();
                        // processName is either empty or the name stored by the last failed
                        // MozillaFirefox enable.
                        var statusExtensionOpen = OpenBrowserWithExtensionPage(_extensionBrowser, processName);
                        result = await cb.ExecuteAsync(new List<string>
                        {
                            JsonConvert.SerializeObject(statusExtensionOpen)
                        });
                        break;

                    case "load":
                        // Besides returning the data, this rebuilds browserList, which later
                        // toggles and GetUnProtectedCount rely on.
                        var data = LoadBrowsersTabData();
                        result = await cb.ExecuteAsync(new List<string>
                        {
                            JsonConvert.SerializeObject(data)
                        });
                        break;

                    // Unknown operations still answer, with status false and inValue in the
                    // message, so the page is not left waiting.
                    default:
                        result = await cb.ExecuteAsync(new List<string>()
                        {
                            JsonConvert.SerializeObject(new
                            {
                                status = false,
                                message = "method not found - " + inValue
                            })
                        });
                        break;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
            // If an exception was caught, the callback never ran and this returns the empty
            // response created above.
            return result;
        }

        public List<BrowserDetails> LoadBrowsersTabData()
        {
            List<BrowserDetails> browserStatus = null;
            browserList = new List<BrowserDetails>();
            Dictionary<string, string> configStatus = null;
            try
            {
                browserStatus = PrivacyCore.PrivacyCore.Instance.BrowserHelper.GetBrowsers(out BrowserDetails defaultBrowser);
                // Publishes the detected list to the SDK before the flags below are set.
                PrivacySDK.PrivacySDK.BrowserDetails = browserStatus;
                browserList = new List<BrowserDetails>();
                var keys = new string[] { ConfigKey.GlobalFGChangesCH, ConfigKey.GlobalFGChangesFF, ConfigKey.GlobalFGChangesIE, ConfigKey.GlobalFGChangesEDGE, ConfigKey.GlobalFGChangesOPERA };
                // The config is read once for all five browsers. If Instance or ConfigHelper is
                // null, configStatus is null, every TryGetValue below is skipped, and each
                // browser's protection reads as false.
                configStatus = PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValues(keys);

                string configValue = string.Empty;
                bool status_bool = false;
                var browser = browserStatus?.FirstOrDefault(br => br.Browser == Browsers.InternetExplorer);
                if (browser != null)
                {
                    configStatus?.TryGetValue(ConfigKey.GlobalFGChangesIE, out configValue);
                    // A missing key yields null and an unparsable value fails TryParse, so either
                    // way status_bool stays false. For example, " True " trims and lowercases to
                    // "true" and gives true, while "yes" gives false.
                    Boolean.TryParse(configValue?.Trim()?.ToLower(), out status_bool);

                    // For a detected InternetExplorer the extension and installed flags are fixed
                    // to true, and only the config decides protection.
                    browser.IsProtectionEnabled = status_bool;
                    browser.IsExtensionEnabled = true;
                    browser.IsInstalled = true;
                    if (browserList?.Any(x => x.Browser == browser.Browser) == false)
                    {
                        browserList.Add(browser);
                    }
                }
                else
                {
                    browser = new BrowserDetails();
                    browser.Browser = Browsers.InternetExplorer;
                    browser.BrowserStr = Browsers.InternetExplorer.String();
                    browser.IsExtensionEnabled = false;
                    browser.IsProtectionEnabled = false;
                    browser.IsInstalled = false;

                    if (browserList?.Any(x => x.Browser == browser.Browser) == false)
                    {
                        browserList.Add(browser);
                    }
                }

                // These values are reset before each browser block. When configStatus is null,
                // TryGetValue is skipped, so without the reset the previous browser's value would
                // carry over.
                browser = null;
                status_bool = false;
                configValue = string.Empty;
                browser = browserStatus?.FirstOrDefault(br => br.Browser == Browsers.GoogleChrome);
                if (browser != null)
                {
                    configStatus?.TryGetValue(ConfigKey.GlobalFGChangesCH, out configValue);
                    Boolean.TryParse(configValue?.Trim()?.ToLower(), out status_bool);

                    browser.IsExtensionEnabled = true;
                    browser.IsProtectionEnabled = status_bool;
                    browser.IsInstalled = true;
                    if (browserList?.Any(x => x.Browser == browser.Browser) == false)
                    {
                        browserList.Add(browser);
                    }
                    if (status_bool && !browser.IsExtensionEnabled)
                    {
                        ObfuscateTrackingID(browser.BrowserStr, !status_bool, false, false);
                    }
                }
                else
                {
                    browser = new BrowserDetails();
                    browser.Browser = Browsers.GoogleChrome;
                    browser.BrowserStr = Browsers.GoogleChrome.String();
                    browser.IsExtensionEnabled = false;
                    browser.IsProtectionEnabled = false;
                    browser.IsInstalled = false;

                    if (browserList?.Any(x => x.Browser == browser.Browser) == false)
                    {
                        browserList.Add(browser);
                    }
                    // Writes GlobalFGChangesCH as "False", runs ChromeRestoreToDefault, sets the
                    // just-added entry's protection to false and pushes a new privacy score, all
                    // without a toaster.
                    ObfuscateTrackingID(browser.BrowserStr, false, false, false);
                }

                browser = null;
                status_bool = false;
                configValue = string.Empty;
                browser = browserStatus?.FirstOrDefault(br => br.Browser == Browsers.MozillaFirefox);
                if (browser != null)
                {
                    configStatus?.TryGetValue(ConfigKey.GlobalFGChangesFF, out configValue);
                    Boolean.TryParse(configValue?.Trim()?.ToLower(), out status_bool);

                    // Only MozillaFirefox asks the SDK whether its extension is enabled, using the
                    // extension id from BrowserHelper.
                    browser.IsExtensionEnabled = SDK.Instance.BrowserExtensionHelper.IsFirefoxExtensionEnabled(PrivacyCore.PrivacyCore.Instance.BrowserHelper.GetBrowserExtensionId(browser.Browser));
                    // Protection shows as on only when both the config and the extension agree.
                    // For example, config "true" with the extension disabled gives false, and
                    // config "false" gives false whatever the extension state.
                    browser.IsProtectionEnabled = status_bool ? browser.IsExtensionEnabled : status_bool;
                    browser.IsInstalled = true;
                    if (browserList?.Any(x => x.Browser == browser.Browser) == false)
                    {
                        browserList.Add(browser);
                    }
                    if (status_bool && !browser.IsExtensionEnabled)
                    {
                        ObfuscateTrackingID(browser.BrowserStr, !status_bool, false, false);
                    }
                }
                else
                {
                    browser = new BrowserDetails();
                    browser.Browser = Browsers.MozillaFirefox;
                    browser.BrowserStr = Browsers.MozillaFirefox.String();
                    browser.IsExtensionEnabled = false;
                    browser.IsProtectionEnabled = false;
                    browser.IsInstalled = false;
                    if (browserList?.Any(x => x.Browser == browser.Browser) == false)
                    {
                        browserList.Add(browser);
                    }
                    ObfuscateTrackingID(browser.BrowserStr, false, false, false);
                }

                browser = null;
                status_bool = false;
                configValue = string.Empty;
                browser = browserStatus?.FirstOrDefault(br => br.Browser == Browsers.MicrosoftEdge);
                if (browser != null)
                {
                    configStatus?.TryGetValue(ConfigKey.GlobalFGChangesEDGE, out configValue);
                    Boolean.TryParse(configValue?.Trim()?.ToLower(), out status_bool);

                    // A detected MicrosoftEdge is handled like InternetExplorer, with the flags
                    // fixed and protection taken only from config.
                    browser.IsProtectionEnabled = status_bool;
                    browser.IsExtensionEnabled = true;
                    browser.IsInstalled = true;
                    if (browserList?.Any(x => x.Browser == browser.Browser) == false)
                    {
                        browserList.Add(browser);
                    }
                }
                else
                {
                    // A missing MicrosoftEdge gets a placeholder only, and its config value is
                    // left untouched.
                    browser = new BrowserDetails();
                    browser.Browser = Browsers.MicrosoftEdge;
                    browser.BrowserStr = Browsers.MicrosoftEdge.String();
                    browser.IsExtensionEnabled = false;
                    browser.IsProtectionEnabled = false;
                    browser.IsInstalled = false;
                    if (browserList?.Any(x => x.Browser == browser.Browser) == false)
                    {
                        browserList.Add(browser);
                    }
                }

                browser = null;
                status_bool = false;
                configValue = string.Empty;
                browser = browserStatus?.FirstOrDefault(br => br.Browser == Browsers.Opera);
                if (browser != null)
                {
                    configStatus?.TryGetValue(ConfigKey.GlobalFGChangesOPERA, out configValue);
                    Boolean.TryParse(configValue?.Trim()?.ToLower(), out status_bool);

                    browser.IsExtensionEnabled = true;
                    browser.IsProtectionEnabled = status_bool;
                    browser.IsInstalled = true;
                    if (browserList?.Any(x => x.Browser == browser.Browser) == false)
                    {
                        browserList.Add(browser);
                    }
                    if (status_bool && !browser.IsExtensionEnabled)
                    {
                        ObfuscateTrackingID(browser.BrowserStr, !status_bool, false, false);
                    }
                }
                else
                {
                    browser = new BrowserDetails();
                    browser.Browser = Browsers.Opera;
                    browser.BrowserStr = Browsers.Opera.String();
                    browser.IsExtensionEnabled = false;
                    browser.IsProtectionEnabled = false;
                    browser.IsInstalled = false;
                    if (browserList?.Any(x => x.Browser == browser.Browser) == false)
                    {
                        browserList.Add(browser);
                    }
                    // A missing Opera has its setting written off and OperaRestoreToDefault run,
                    // the same as GoogleChrome.
                    ObfuscateTrackingID(browser.BrowserStr, false, false, false);
                }
            }
            catch (Exception ex)
            {
                // The list built so far is still returned, so after an exception it may hold fewer
                // than five entries.
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "LoadBrowsersTabData");
            }
            // OrderBy uses the Browsers enum values, so the output order follows the enum rather
            // than the order of the blocks above.
            return browserList?.OrderBy(x => x.Browser)?.ToList();
        }

        /// <summary>
        /// _browser must match a Browsers name exactly, since the switch is case-sensitive; any
        /// other name returns {status:false} and changes nothing. On success the result is {status:
        /// enable}, so a successful disable also reports false. Exceptions are logged and also give
        /// {status:false}.
        /// </summary>
        public string ObfuscateTrackingID(string _browser, bool enable, bool isTimer = false, bool showToaster = true)
        {
            string result = string.Empty;
            // This read sits outside the try, so an exception here reaches the caller. A missing
            // or unparsable value leaves notifications off.
            var configStatusToaster = PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(ConfigKey.IsFingerprintNotify);
            bool isFingerprintNotify;
            Boolean.TryParse(configStatusToaster, out isFingerprintNotify);
            try
            {
                switch (_browser)
                {
                    case "InternetExplorer":
                        // $"{enable}" stores "True" or "False"; readers trim and lowercase before
                        // comparing. The SDK calls for InternetExplorer return nothing checked
                        // here, so the stored value always stays as requested.
                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(ConfigKey.GlobalFGChangesIE, $"{enable}");

                        if (enable)
                        {
                            SDK.Instance.BrowserExtensionHelper.ObfuscateIEFingerprint();
                        }
                        else
                        {
                            SDK.Instance.BrowserExtensionHelper.IERestoreToDefault();
                        }

                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(ConfigKey.TrackignDetailsAutomatic);
                        break;
                    case "GoogleChrome":
                        // The setting is written before the browser call; a failed enable below
                        // sets it back to false before returning.
                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(ConfigKey.GlobalFGChangesCH, $"{enable}");
                        // When isTimer is set, the calling thread blocks for 5000 ms after the
                        // setting is written and before the browser routine runs.
                        if (isTimer)
                        {
                            Thread.Sleep(5000);
                        }
                        // Only a failed enable counts as failure; the result of a restore is not
                        // acted on.
                        bool result_ch = enable ? SDK.Instance.BrowserExtensionHelper.ObfuscateChromeFingerprint("") : SDK.Instance.BrowserExtensionHelper.ChromeRestoreToDefault();
                        if (enable && !result_ch)
                        {
                            PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(ConfigKey.GlobalFGChangesCH, "false");
                            return JsonConvert.SerializeObject(new { status = false });
                        }
                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(ConfigKey.TrackignDetailsChrome);
                        break;
                    case "MozillaFirefox":
                        // If the enable below fails, GlobalFGChangesFF keeps "True". The next
                        // LoadBrowsersTabData then shows protection off when the extension is
                        // disabled and writes the setting back to false.
                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(ConfigKey.GlobalFGChangesFF, $"{enable}");
                        if (isTimer)
                        {
                            Thread.Sleep(5000);
                        }
                        bool result_ff = enable ? SDK.Instance.BrowserExtensionHelper.ObfuscateFirefoxFingerprint(PrivacyCore.PrivacyCore.Instance.BrowserHelper?.GetBrowserExtensionId(Browsers.MozillaFirefox)) : SDK.Instance.BrowserExtensionHelper.FirefoxRestoreToDefault();
                        if (enable && !result_ff)
                        {
                            // The running process name is stored for a later openExtensionPage
                            // call, and isbrowserrunning is true when that name is not empty or
                            // whitespace. data reports the extension's install and enable state so
                            // the page can guide the user.
                            processName = AppHelper.AppHelper.IsBrowserRunning(_browser);
                            // This early return skips the toaster, the tracker-count reset, the
                            // score update and the browserList update.
                            return JsonConvert.SerializeObject(new { status = false, isbrowserrunning = !processName.NullOrWhitespace(), data = GetFirefoxExtensionStatus() });
                        }
                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(ConfigKey.TrackignDetailsFirefox);
                        break;
                    case "MicrosoftEdge":
                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(ConfigKey.GlobalFGChangesEDGE, $"{enable}");
                        // As with InternetExplorer, MicrosoftEdge has no success check, so the
                        // written setting stands.
                        if (enable)
                        {
                            SDK.Instance.BrowserExtensionHelper.ObfuscateEdgeFingerprint();
                        }
                        else
                        {
                            SDK.Instance.BrowserExtensionHelper.EdgeRestoreToDefault();
                        }
                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(ConfigKey.TrackignDetailsAutomatic);
                        break;
                    case "Opera":
                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(ConfigKey.GlobalFGChangesOPERA, $"{enable}");
                        if (isTimer)
                        {
                            Thread.Sleep(5000);
                        }
                        // Opera follows the same flow as GoogleChrome, including the rollback to
                        // "false" when an enable fails.
                        bool result_op = enable ? SDK.Instance.BrowserExtensionHelper.ObfuscateOperaFingerprint("") : SDK.Instance.BrowserExtensionHelper.OperaRestoreToDefault();
                        if (enable && !result_op)
                        {
                            PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(ConfigKey.GlobalFGChangesOPERA, "false");
                            return JsonConvert.SerializeObject(new { status = false });
                        }
                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(ConfigKey.TrackignDetailsOpera);
                        break;
                    default:
                        return JsonConvert.SerializeObject(new { status = false });
                }

                // Load-time calls pass showToaster false, so only user toggles can show the
                // toaster.
                if (isFingerprintNotify && showToaster)
                {
                    mainApp.ShowFingerprintChangedToaster(enable);
                }

                string[] fingerKeys = new string[] { ConfigKey.GlobalFGChangesCH, ConfigKey.GlobalFGChangesEDGE, ConfigKey.GlobalFGChangesFF, ConfigKey.GlobalFGChangesIE, ConfigKey.GlobalFGChangesOPERA };
                var fingerObjects = PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValues(fingerKeys);
                // This is true if any of the five keys holds "true" after lowercase and trim, so
                // the "True" written above counts. For example, disabling GoogleChrome while the
                // other four hold "False" gives false.
                bool anyProtectionOn = fingerObjects?.Any(a => a.Value?.ToLower()?.Trim() == "true") == true;
                int blockedTrackerCount = 0;
                // A missing or non-numeric value leaves blockedTrackerCount at 0.
                Int32.TryParse(PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(ConfigKey.TrackingAttemptsBlocked_CurrentID), out blockedTrackerCount);

                // When no browser is protected, the current blocked count is saved as the last
                // count and the current counter is reset to "0".
                if (!anyProtectionOn)
                {
                    PrivacyCore.PrivacyCore.Instance.TrackingHelper.UpdateLastTrackerCount(blockedTrackerCount);
                    PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(ConfigKey.TrackingAttemptsBlocked_CurrentID, "0");
                }

                // Runs on the thread pool without being awaited, and pushes the recalculated
                // privacy score to the page through an app event. Exceptions from the script call
                // are not observed here.
                Task.Factory.StartNew(() => mainApp.RootBrowser.ExecuteScriptAsync($"app.avEvents.emitEvent('app.antitrack.updateprivacyscrore', '{AppHelper.AppHelper.GetPrivacyScore()}')"));

                if (browserList != null && browserList.Count > 0)
                {
                    // Updates the cached entry so that GetUnProtectedCount reflects the toggle
                    // without another load.
                    browserList.Where(a => a.BrowserStr == _browser).FirstOrDefault().IsProtectionEnabled = enable;
                }

                result = JsonConvert.SerializeObject(new { status = enable });
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "ObfuscateTrackingID");
                result = JsonConvert.SerializeObject(new { status = false });
            }
            return result;
        }

        /// <summary>
        /// Counts installed entries whose protection is off, using the list from the last load. For
        /// example, GoogleChrome installed and off, MozillaFirefox installed and on, and Opera not
        /// installed gives 1. It returns 0 before the first load.
        /// </summary>
        public int GetUnProtectedCount()
        {
            int count = 0;
            try
            {
                count = (browserList != null && browserList.Count() > 0) ? browserList.Where(x => x.IsInstalled == true && x.IsProtectionEnabled == false).Count() : 0;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger.Error(ex);
            }
            return count;
        }

        /// <summary>
        /// Only GoogleChrome, MozillaFirefox and Opera are handled; any other name returns false
        /// without calling the SDK. SDK exceptions are logged and also give false.
        /// </summary>
        public bool OpenBrowserWithExtensionPage(string browser, string processToKill = "")
        {
            bool result = false;
            try
            {
                switch (browser)
                {
                    case "GoogleChrome":
                        result = SDK.Instance.BrowserExtensionHelper.OpenChromeWithExtensionPage();
                        break;
                    case "MozillaFirefox":
                        result = SDK.Instance.BrowserExtensionHelper.OpenFirefoxWithExtensionPage();
                        break;
                    case "Opera":
                        result = SDK.Instance.BrowserExtensionHelper.OpenOperaWithExtensionPage();
                        break;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// Returns null when MozillaFirefox is not detected, and an empty list when its extension
        /// is both installed and enabled. Otherwise it returns one entry carrying both checks. An
        /// exception gives an empty list.
        /// </summary>
        public List<UninstalledExtension> GetFirefoxExtensionStatus()
        {
            List<UninstalledExtension> result = null;
            try
            {
                // Runs browser detection again instead of reading browserList, so it works even
                // before any load.
                var firefox = PrivacyCore.PrivacyCore.Instance.BrowserHelper.GetBrowsers(out BrowserDetails defaultBrowser).FirstOrDefault(b => b.Browser == Browsers.MozillaFirefox);
                if (firefox != null)
                {
                    result = new List<UninstalledExtension>();
                    var isFirefoxExtensionInstalled = SDK.Instance.BrowserExtensionHelper.IsFirefoxExtensionInstalled(PrivacyCore.PrivacyCore.Instance.BrowserHelper.GetBrowserExtensionId(Browsers.MozillaFirefox));
                    var isFirefoxExtensionEnabled = SDK.Instance.BrowserExtensionHelper.IsFirefoxExtensionEnabled(PrivacyCore.PrivacyCore.Instance.BrowserHelper.GetBrowserExtensionId(Browsers.MozillaFirefox));
                    if (!isFirefoxExtensionInstalled || !isFirefoxExtensionEnabled)
                    {
                        // index, value and isDone are fixed; only isInstalled and isEnabled vary,
                        // so the page can tell a missing extension from a disabled one.
                        result.Add(new UninstalledExtension() { index = 1, browserName = Browsers.MozillaFirefox.String(), value = true, isDone = true, isInstalled = isFirefoxExtensionInstalled, isEnabled = isFirefoxExtensionEnabled });
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                result = new List<UninstalledExtension>();
            }
            return result;
        }
    }
}
