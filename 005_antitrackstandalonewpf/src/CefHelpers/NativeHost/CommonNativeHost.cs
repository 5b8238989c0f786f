/*
 * Routes string-keyed requests from the embedded Chromium page to native handlers and answers most
 * of them through a JavaScript callback with a JSON string. asyncCall first unwraps requests sent
 * under the "app.antitrack.commonlayout" envelope by swapping the request key for the lowercased,
 * trimmed "operation" argument, so wrapped operations and direct keys meet in one switch. Handlers
 * read ExpandoObject arguments, act on the Index window through its dispatcher, read or write
 * registry and config values, and serialize replies. The free-trial and license-activation paths
 * write the same trio of HKCU values, then refresh license details on the window before replying.
 */
using antitrack_standalone_wpf.Models;
using CefSharp;
using Newtonsoft.Json;
using lilNET;
using PrivacyCore;
using PrivacyCore.Helper;
using static PrivacyCore.Models.Constants;
using PrivacyCore.Models.Enum;
using PrivacySDK.Lic;
using PrivacySDK.Lic.Alpha;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Index = antitrack_standalone_wpf.Index;

namespace antitrack_standalone_wpf.CefHelpers.NativeHost
{
    /// <summary>
    /// Holds the main window and the app-level native host passed in at construction; asyncCall
    /// uses both to reach UI and browser-extension state.
    /// </summary>
    public class CommonNativeHost
    {
        /// <summary>
        /// Used only to reach browsersNativeHost, whose Firefox extension status goes into the
        /// success replies of startantitrack, startfreetrial and activatelicense.
        /// </summary>
        AppNativeHost appNativeHost = null;
        /// <summary>
        /// All window changes are marshalled onto this window's CustDispatcher, and page events are
        /// raised through its RootBrowser.
        /// </summary>
        Index mainApp = null;
        public CommonNativeHost(Index _mainApp, AppNativeHost _appNativeHost)
        {
            // Only plain assignments sit inside this try; if anything were thrown, it is logged
            // and the fields keep their null defaults.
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
        /// inValue is the request key, tCallback must be an IJavascriptCallback and tArgs is
        /// normally an ExpandoObject. The result is the JavascriptResponse from the last
        /// ExecuteAsync call, or a new empty one when a case sends no reply or the outer catch
        /// runs. The casts before the try propagate to the caller rather than being logged.
        /// </summary>
        public async Task<JavascriptResponse> asyncCall(string inValue, object tCallback, object tArgs)
        {
            var response = new JavascriptResponse();
            IJavascriptCallback callback = (IJavascriptCallback)tCallback;
            // obj is set only when the envelope key is used. Cases that read obj (loadurl,
            // activatelicense, showtoaster, clickhandler) therefore expect the envelope, and only
            // updateselectedtab checks for null.
            ExpandoObject obj = null;
            if (inValue == "app.antitrack.commonlayout")
            {
                obj = (ExpandoObject)tArgs;
                // If "operation" is absent, FirstOrDefault yields a default pair whose Value is
                // null.
                var kv = obj.FirstOrDefault(f => f.Key == "operation");
                // Example: an operation of " StartFreeTrial " becomes "startfreetrial" and matches
                // that case below.
                inValue = Extensions.String(kv.Value).ToLower().Trim();
            }
            try
            {
                // Declared outside the switch so that the clickhandler lambda can capture it.
                string clickOperation = string.Empty;

                // Every case label is lowercase. Direct keys are not lowered, so a mixed-case
                // direct key matches nothing and returns the empty response without invoking the
                // callback.
                switch (inValue)
                {
                    case "app.utils.getmoduleslist":
                        // Takes HKLM InstallLocation, trims surrounding double quotes and appends
                        // a subfolder. Example: a stored value "C:\App" with quotes becomes
                        // C:\App\nitroresources.
                        var updatefile = Extensions.String(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("InstallLocation")).Trim('"') + "\\nitroresources";
                        // If the JSON file is missing, ReadAllText throws. The outer catch logs
                        // it, the callback is never invoked, and the empty response is returned.
                        response = await callback.ExecuteAsync(new List<string> { File.ReadAllText(updatefile + "\\updatefile.json") });
                        break;

                    case "app.product.getstatus":
                        // Replies with a fixed product name and version string rather than reading
                        // them from the installation.
                        response = await callback.ExecuteAsync(new List<string>() { JsonConvert.SerializeObject(new { productName = "MIDALIN AntiTrack", versionNumber = "1.3.0.0" }) });
                        break;

                    case "av.service.getstatus":
                        // Always reports status true without checking any service.
                        response = await callback.ExecuteAsync(new List<string>() { JsonConvert.SerializeObject(new { status = true }) });
                        break;

                    case "app.windowmanager.showstorewindow":
                        // Reads tArgs directly, unlike the obj-based cases, so this works with or
                        // without the envelope. A blank url opens nothing, and no reply is sent
                        // either way.
                        var kvPair = ((ExpandoObject)tArgs).FirstOrDefault(f => f.Key == "url");
                        string storeUrl = Extensions.String(kvPair.Value);
                        if (!string.IsNullOrWhiteSpace(storeUrl))
                        {
                            mainApp.ipmHelper.ShowModalWindow(storeUrl);
                        }
                        break;
                    case "window.onload":
                        var windowArgs = (ExpandoObject)tArgs;
                        double w = Convert.ToDouble(windowArgs.FirstOrDefault(f => f.Key == "width").Value), h = Convert.ToDouble(windowArgs.FirstOrDefault(f => f.Key == "height").Value);
                        // Invoke is synchronous, so the resize or the page event has taken effect
                        // before the callback reply is sent.
                        mainApp.CustDispatcher.Invoke(new Action(() =>
                        {
                            // The window is resized only when both sizes reach the minimum.
                            // Example: 1200x700 resizes the window, while 1200x600 sends both
                            // numbers to the page event instead.
                            if (w >= 1008 && h >= 672)
                            {
                                mainApp.Width = w;
                                mainApp.Height = h;
                            }
                            else
                            {
                                // w and h are formatted into single-quoted string arguments of the
                                // emitted JavaScript event.
                                mainApp.RootBrowser.ExecuteScriptAsync($"app.avEvents.emitEvent('app.antitrack.updateElem234Size', '{w}', '{h}');");
                            }
                        }));
                        response = await callback.ExecuteAsync(new List<string>() { JsonConvert.SerializeObject(new { status = true }) });
                        break;
                    case "load":
                        // Polls every 500 ms until the static license-update task finishes, so the
                        // payload below reflects its results. The calling thread is blocked while
                        // it waits.
                        while (Index.tskUpdateLicenseDetails != null && !Index.tskUpdateLicenseDetails.IsCompleted)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                        // The object array here is the params array itself, so the page receives
                        // one argument, the list, just as in the cases that pass a list directly.
                        response = await callback.ExecuteAsync(new object[]
                        {
                         new List<string>()
                         {
                          // hasLicense is the lowercased license value. The two missing-connection
                          // flags are true only when alpha migration has not happened and the
                          // matching server failed to initialize. productType is true if any of
                          // three pre-auth signals is present.
                          JsonConvert.SerializeObject(new
                          {
                           activationKey = Index.ActivationKey,
                           isToBlockApplication = Index.IsToBlockApplication,
                           hasMissingRegistry = !Index.RegistryValid,
                           hasMissingProductFilesInLocalAppData = !Index.LocalAppDataValid,
                           hasMissingProductFilesInStorage = !Index.LocalAppDataValid,
                           hasMissingLicenseServerConnection = !AlphaHelper.AlphaMigrated && !Index.OpenKeySrvInitialized,
                           hasMissingAccountsServerConnection = !AlphaHelper.AlphaMigrated && !Index.LicenseServerInitialized,
                           hasLicense = Index.License.String().ToLower(),
                           daysLeft = Index.DaysLeft,
                           productType = AlphaHelper.AlphaPreAuth || Index.ProductTitle.LTContains("_pa") || PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("avgpa").String().LTContains("1"),
                           installerLanguage = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKLMKeyValue("InstallerLanguage").String(),
                           isFreeAvailable = Index.FreeAvailable,
                           hasSeenHowTo = Index.HasSeenHowTo,
                           isLicenseDisabled = Index.LicenseDisabled,
                           destinationScreen = Index.DestinationScreen
                          })
                         }
                        });
                        // The update check starts only after the load reply has been sent.
                        mainApp.InitializeCheckForUpdates();
                        break;
                    case "loadurl":
                        // A failure here is logged and no reply is sent, so the page's callback
                        // stays unanswered.
                        try
                        {
                            var kv = obj.FirstOrDefault(f => f.Key == "url");
                            // In the page-supplied template, {0} receives the language code and
                            // {1} the build version. A template with a higher placeholder index
                            // throws FormatException, which is caught below.
                            string url = string.Format(Extensions.String(kv.Value), PrivacyCore.PrivacyCore.Instance.CommonHelper.GetAntiTrackLanguageCodeBaseOnScienceStandard(), Index.BuildVersion);
                            response = await callback.ExecuteAsync(new List<string>() { JsonConvert.SerializeObject(PrivacyCore.PrivacyCore.Instance?.BrowserHelper?.LaunchBrowserForSearch(true, url)) });
                        }
                        catch (Exception ex)
                        {
                            PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                        }
                        break;
                    case "startantitrack":
                        try
                        {
                            // Marks the how-to as seen and refreshes license details without
                            // waiting, then replies with the Firefox extension status.
                            PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(ConfigKey.HasSeenHowTo, "true");
                            mainApp?.UpdateLicenseDetails(enableWait: false, isClosed: false);
                            response = await callback.ExecuteAsync(new List<string>() { JsonConvert.SerializeObject(new
                            {
                                status = true,
                                uninstalledExtensions = appNativeHost.browsersNativeHost.GetFirefoxExtensionStatus(),
                            })
                            });
                        }
                        catch (Exception ex)
                        {
                            // Even on failure the reply reports status true, but without extension
                            // status.
                            PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, inValue);
                            response = await callback.ExecuteAsync(new List<string>() { JsonConvert.SerializeObject(new { status = true }) });
                        }
                        break;
                    case "startfreetrial":
                        try
                        {
                            // Without internet the reply carries errMsg "no_internet". The break
                            // inside the try leaves the switch directly.
                            if (!PrivacyCore.PrivacyCore.Instance.CommonHelper.CheckForInternetConnection())
                            {
                                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Warn("No internet connection available - " + inValue);
                                response = await callback.ExecuteAsync(new List<string>() { JsonConvert.SerializeObject(new { status = false, errMsg = "no_internet" }) });
                                break;
                            }
                            // The trial is activated only when alpha is migrated or there is no
                            // paid license. Any other license skips activation, resets the alpha
                            // registry values and still replies with success.
                            if (AlphaHelper.AlphaMigrated || Index.License == License.free_only || Index.License == License.None)
                            {
                                var atList = AlphaHelper.GetAttendedTrialAvailable();
                                // Picks the first available trial entry containing "antitrack" in
                                // any case. When none matches, null is passed to
                                // ActivateAttendedTrial.
                                if (AlphaHelper.ActivateAttendedTrial(atList?.FirstOrDefault(f => f != null && f.ToLower().Contains("antitrack"))))
                                {
                                    PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(ConfigKey.HasSeenHowTo, "true");
                                    mainApp?.UpdateLicenseDetails(enableWait: false, isClosed: false);
                                    // These three HKCU values mark alpha management as on and
                                    // store the container ID as the license. The activatelicense
                                    // alpha branch writes the same trio.
                                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.atalphmgr, "true");
                                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_alp, "1");
                                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_atlic, AlphaHelper.GetContainerID());
                                    PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(ConfigKey.HasSeenHowTo, "true");
                                    response = await callback.ExecuteAsync(new List<string>() { JsonConvert.SerializeObject(new
                                    {
                                        status = true,
                                        uninstalledExtensions = appNativeHost.browsersNativeHost.GetFirefoxExtensionStatus(),
                                    })
                                    });
                                }
                                else
                                {
                                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Warn("startfreetrial with alpha fails to activate");
                                    response = await callback.ExecuteAsync(new List<string>() { JsonConvert.SerializeObject(new { status = false }) });
                                }
                            }
                            else
                            {
                                // This mirrors the alpha trio with off values: "false", "0" and an
                                // empty license entry.
                                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.atalphmgr, "false");
                                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_alp, "0");
                                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_atlic, "");
                                PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(ConfigKey.HasSeenHowTo, "true");
                                response = await callback.ExecuteAsync(new List<string>() { JsonConvert.SerializeObject(new
                                {
                                    status = true,
                                    uninstalledExtensions = appNativeHost.browsersNativeHost.GetFirefoxExtensionStatus(),
                                })
                                });
                            }

                        }
                        catch (Exception ex)
                        {
                            PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, inValue);
                            // Any exception in the trial flow is logged and answered with status
                            // false.
                            response = await callback.ExecuteAsync(new List<string>() { JsonConvert.SerializeObject(new { status = false }) });
                        }
                        break;
                    case "checkforupdates":
                        // No reply is sent for this request; the empty response is returned.
                        mainApp.AppCheckForUpdates();
                        break;
                    case "installupdatesavailable":
                        // No reply is sent for this request either.
                        mainApp.InstallUpdatesAvailable();
                        break;
                    case "activatelicense":
                        try
                        {
                            // Activation requires internet. It tries the key as a wallet key
                            // first, then as a legacy key if its pattern matches, and reports
                            // failure only when both fail.
                            if (PrivacyCore.PrivacyCore.Instance.CommonHelper.CheckForInternetConnection())
                            {
                                var kv = obj.FirstOrDefault(f => f.Key == "activationCode");
                                string activationCode = Extensions.String(kv.Value);
                                kv = obj.FirstOrDefault(f => f.Key == "source");
                                string source = Extensions.String(kv.Value).ToLower().Trim();
                                bool alphaRet = false, licenseRet = false;
                                uint alpRetCode = 0;
                                License adjusted = default(License);
                                string licenseRetMessage = string.Empty, logMsg = string.Empty;
                                // alpRetCode is used only in the failure log text.
                                alphaRet = AlphaHelper.ActivateWalletKey(activationCode, string.Empty, string.Empty, out alpRetCode);
                                // Legacy activation succeeds only if it returns an empty message
                                // and the adjusted license differs from the current one. Example:
                                // current free_only, adjusted still free_only with an empty
                                // message gives licenseRet false.
                                if (!alphaRet && PrivacyCore.PrivacyCore.Instance.CommonHelper.ElecKeyPatternMatch(activationCode))
                                {
                                    logMsg += string.Format("AlphaHelper fail to activate with code {0}", alpRetCode);
                                    licenseRetMessage = LicenseHelper.ActivateAntiTrackLicense(activationCode, Index.License, ref adjusted);
                                    licenseRet = string.IsNullOrWhiteSpace(licenseRetMessage) && Index.License != adjusted;
                                    if (!licenseRet)
                                        logMsg += (Environment.NewLine + ", ElecKey License fail to activate with message = " + licenseRetMessage);
                                }
                                else if (!alphaRet)
                                {
                                    // A key that fails as a wallet key and has no legacy pattern
                                    // gets the fixed error key "activation_key_not_found".
                                    logMsg += string.Format("AlphaHelper fail to activate with code {0}", alpRetCode);
                                    licenseRetMessage = "activation_key_not_found";
                                }
                                // The log message is nested as the inner exception so both the
                                // returned message and the detail text are recorded.
                                if (!alphaRet && !licenseRet)
                                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(new Exception(licenseRetMessage, new Exception(logMsg)), inValue + "-local");
                                if (!alphaRet && !licenseRet)
                                {
                                    // errMsg can be empty here when legacy activation returned no
                                    // message but the license did not change. errDetails carries
                                    // the accumulated log text.
                                    response = await callback.ExecuteAsync(new List<string>() { JsonConvert.SerializeObject(new { status = false, errMsg = licenseRetMessage, errDetails = logMsg }) });
                                    break;
                                }
                                PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(ConfigKey.HasSeenHowTo, "true");
                                // licenseRet can be true only when the wallet activation failed.
                                // The raw activation code is then stored as the license value.
                                if (licenseRet)
                                {
                                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.atalphmgr, "false");
                                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_alp, "0");
                                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_atlic, activationCode);
                                }
                                else
                                {
                                    // A successful wallet key that also matches the legacy pattern
                                    // is additionally kept as LegacyActivationKey in both the
                                    // registry and config.
                                    if (PrivacyCore.PrivacyCore.Instance.CommonHelper.ElecKeyPatternMatch(activationCode))
                                    {
                                        PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("LegacyActivationKey", activationCode);
                                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey("LegacyActivationKey", activationCode);
                                    }
                                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.atalphmgr, "true");
                                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_alp, "1");
                                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_atlic, AlphaHelper.GetContainerID());
                                }
                                // A "reactivate" source skips setting the per-browser flags, and
                                // its reply omits extension status.
                                if (source != "reactivate")
                                {
                                    UpdateGlobalFGChanges();
                                }
                                mainApp?.UpdateLicenseDetails(enableWait: false, isClosed: false);

                                // After the license refresh, the current IPM 234 URL is pushed to
                                // the page, concatenated into a single-quoted JavaScript string.
                                mainApp.CustDispatcher.Invoke(new Action(() =>
                                {
                                    mainApp.RootBrowser.ExecuteScriptAsync("app.avEvents.emitEvent('app.antitrack.updateIPM234Url', '" + mainApp.ipmHelper.GetCustomElemUrl(234) + "')");
                                }));
                                if (source != "reactivate")
                                {
                                    response = await callback.ExecuteAsync(new List<string>() { JsonConvert.SerializeObject(new
                                    {
                                        status = true,
                                        uninstalledExtensions = appNativeHost.browsersNativeHost.GetFirefoxExtensionStatus(),
                                    })
                                    });
                                }
                                else
                                    response = await callback.ExecuteAsync(new List<string>() { JsonConvert.SerializeObject(new { status = true }) });
                            }
                            else
                            {
                                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Warn("No internet connection available - actiavtelicense");
                                // Without internet the reply matches the startfreetrial one:
                                // status false with errMsg "no_internet".
                                response = await callback.ExecuteAsync(new List<string>() { JsonConvert.SerializeObject(new { status = false, errMsg = "no_internet" }) });
                            }
                        }
                        catch (Exception e)
                        {
                            PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e, "actiavtelicense");
                            // Exceptions reply with the generic errMsg "exception" rather than the
                            // exception text.
                            response = await callback.ExecuteAsync(new List<string>() { JsonConvert.SerializeObject(new { status = false, errMsg = "exception" }) });
                        }
                        break;
                    case "getipm234url":
                        // The reply is the raw URL string, not a JSON object.
                        response = await callback.ExecuteAsync(new List<string>() { mainApp.ipmHelper.GetCustomElemUrl(234) });
                        break;
                    case "closeapp":
                        // No reply is sent; closing runs synchronously on the window's dispatcher.
                        mainApp.CustDispatcher.Invoke(new Action(() =>
                        {
                            mainApp.CloseAntiTrack(false);
                        }));
                        break;
                    case "minimizeapp":
                        mainApp.CustDispatcher.Invoke(new Action(() =>
                        {
                            mainApp.WindowState = WindowState.Minimized;

                        }));
                        break;
                    case "hideapp":
                        // Minimizing first, then removing the window from the taskbar and hiding
                        // it, leaves it reachable only through other entry points.
                        mainApp.CustDispatcher.Invoke(new Action(() =>
                        {
                            mainApp.WindowState = WindowState.Minimized;
                            mainApp.ShowInTaskbar = false;
                            mainApp.Hide();
                        }));
                        break;
                    case "showapptofront":
                        // The window is raised only when startup arguments exist, none is a
                        // taskbar or systray action, and the app was not started minimized. With
                        // null App.Args nothing happens.
                        if (App.Args != null && !App.Args.Any(a => a.LTString().Equals("-action=taskbar") || a.LTString().Equals("-action=systray")) && !Index.isMinimizedAtStart)
                            mainApp.CustDispatcher.Invoke(new Action(() =>
                            {
                                mainApp.ShowApplicationInFront();
                            }));
                        break;
                    case "updateselectedtab":
                        // Without the envelope, ScreenSelected becomes null. The screen data is
                        // reloaded in every case.
                        mainApp.ScreenSelected = obj == null ? null : Extensions.String(obj.FirstOrDefault(f => f.Key == "screen").Value).ToLower();
                        mainApp.ScreenDataReload(false);
                        break;
                    case "showtoaster":
                        // Convert.ToBoolean turns a missing value into false. A string that is not
                        // a boolean throws, and the outer catch logs it.
                        bool showClose = Convert.ToBoolean(obj.FirstOrDefault(f => f.Key == "showClose").Value);
                        string toasterType = Extensions.String(obj.FirstOrDefault(f => f.Key == "type").Value);
                        string titleKey = Extensions.String(obj.FirstOrDefault(f => f.Key == "titleKey").Value);
                        string subtitleKey = Extensions.String(obj.FirstOrDefault(f => f.Key == "subtitleKey").Value);
                        string primaryCtaCaptionKey = Extensions.String(obj.FirstOrDefault(f => f.Key == "primaryCtaCaptionKey").Value);
                        string secondaryCtaCaptionKey = Extensions.String(obj.FirstOrDefault(f => f.Key == "secondaryCtaCaptionKey").Value);
                        string linkCaptionKey = Extensions.String(obj.FirstOrDefault(f => f.Key == "linkCaptionKey").Value);
                        string primaryCtaOperation = Extensions.String(obj.FirstOrDefault(f => f.Key == "primaryCtaOperation").Value);
                        string secondaryCtaOperation = Extensions.String(obj.FirstOrDefault(f => f.Key == "secondaryCtaOperation").Value);
                        string linkOperation = Extensions.String(obj.FirstOrDefault(f => f.Key == "linkOperation").Value);
                        mainApp.ShowToaster(showClose, toasterType, titleKey, subtitleKey, primaryCtaCaptionKey, secondaryCtaCaptionKey, linkCaptionKey,
                                       primaryCtaOperation, secondaryCtaOperation, linkOperation);
                        break;
                    case "clickhandler":

                        // The operation is JSON-serialized into the script, so it arrives as a
                        // quoted, escaped JavaScript string literal.
                        clickOperation = Extensions.String(obj.FirstOrDefault(f => f.Key == "clickOperation").Value);
                        mainApp.CustDispatcher.Invoke(new Action(() =>
                        {
                            mainApp.RootBrowser.ExecuteScriptAsync("app.avEvents.emitEvent('app.antitrack.redirectTo', " + JsonConvert.SerializeObject(clickOperation) + ")");
                        }));
                        break;
                    case "app.anen.global.get_connectivity":
                        // Always reports connectivity as true without testing it.
                        response = await callback.ExecuteAsync(new List<string>() { JsonConvert.SerializeObject(new { status = true }) });
                        break;
                }
                // Reached only when no exception escaped the switch.
                callback = null;
            }
            catch (Exception ex)
            {
                // Exceptions escaping a case are logged here, the page's callback is not invoked,
                // and the empty response is returned.
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "CommonNativeHost-asyncCall");
            }
            return response;

        }
        /// <summary>
        /// Sets five per-browser config flags to "true". activatelicense calls this unless the
        /// source is "reactivate". If one update throws, the flags already written stay set and the
        /// error is only logged.
        /// </summary>
        public void UpdateGlobalFGChanges()
        {
            try
            {
                PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(ConfigKey.GlobalFGChangesEDGE, "true");
                PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(ConfigKey.GlobalFGChangesCH, "true");
                PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(ConfigKey.GlobalFGChangesFF, "true");
                PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(ConfigKey.GlobalFGChangesOPERA, "true");
                PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(ConfigKey.GlobalFGChangesIE, "true");
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
            }
        }
    }
}
