/*
 * Serves the tracking tab of the embedded Chromium UI. asyncCall reads the "operation" field from
 * the script's argument object and either stores the global fingerprint-changes network filter
 * flag or reports its current value. Both branches start the network filter process, found by its
 * executable name, when it is not already running; load also requires Index.IsToBlockApplication
 * to be false. After storing the flag, the toggle branch pushes the current privacy score to the
 * root browser as a script event. Exceptions are logged and the response stays empty.
 */
using CefSharp;
using Newtonsoft.Json;
using PrivacyCore;
using PrivacyCore.Helper;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace antitrack_standalone_wpf.CefHelpers.NativeHost
{
    public class TrackingNativeHost
    {
        private AppNativeHost appNativeHost = null;
        /// <summary>
        /// Main window whose RootBrowser receives the privacy-score event.
        /// </summary>
        private Index mainApp = null;
        public TrackingNativeHost(Index _mainApp, AppNativeHost _appNativeHost)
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
        /// <summary>
        /// Only load and unknown operations reply through the callback. updateTrackingDetection
        /// instead emits an event to the page, so its returned result is the empty response created
        /// here.
        /// </summary>
        public async Task<JavascriptResponse> asyncCall(string inValue, object tCallback, object tArgs)
        {
            var result = new JavascriptResponse();
            try
            {

                var executeScriptCallback = tCallback as IJavascriptCallback;
                var args = tArgs as ExpandoObject;
                var operation = args.FirstOrDefault(f => f.Key.Equals("operation"));
                switch (Extensions.String(operation.Value))
                {
                    case "updateTrackingDetection":
                        var isCheckedResult = args.FirstOrDefault(f => f.Key.Equals("isChecked"));
                        // Convert.ToBoolean on a missing value, which is null, gives false.
                        var isCheckedValue = Convert.ToBoolean(isCheckedResult.Value);
                        //updating config with new value either the antitrack is running or stopped
                        PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(PrivacyCore.Models.Constants.ConfigKey.GlobalFGChangesNetFilter, PrivacyCore.Helper.Extensions.String(isCheckedValue));
                        //start the filter if it is not running
                        if (!PrivacyCore.PrivacyCore.Instance.CommonHelper.IsApplicationRunning(PrivacyCore.PrivacyCore.Instance.GetNetFilterAppName() + ".exe"))
                        {
                            PrivacySDK.PrivacySDK.Instance.ProcessHelper.StartFilter();
                            Thread.Sleep(1000); // added wait before emitting process name because we need to wait till process starts and gets displayed in UI
                        }
                        // The score is computed and the script sent on a thread-pool task. The
                        // await waits only for that task, not for the script to finish in the
                        // browser, since ExecuteScriptAsync returns no result to wait on.
                        await Task.Factory.StartNew(() =>
                        {
                            CefSharp.WebBrowserExtensions.ExecuteScriptAsync(mainApp.RootBrowser, $"app.avEvents.emitEvent('app.antitrack.updateprivacyscrore', '{antitrack_standalone_wpf.AppHelper.AppHelper.GetPrivacyScore()}')");
                        });
                        break;
                    case "load":
                        var getVal = PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(PrivacyCore.Models.Constants.ConfigKey.GlobalFGChangesNetFilter); // UI flag to auto enable privacy
                        // A missing or unparsable flag reads as false.
                        bool.TryParse(getVal, out bool enableGlobalFgStatus);
                        //give another chance to start filter for network privacy if UI loads and filter was not working here
                        if (!Index.IsToBlockApplication && !PrivacyCore.PrivacyCore.Instance.CommonHelper.IsApplicationRunning(PrivacyCore.PrivacyCore.Instance.GetNetFilterAppName() + ".exe"))
                        {
                            PrivacySDK.PrivacySDK.Instance.ProcessHelper.StartFilter();
                        }
                        // The reply is the JSON literal true or false.
                        result = await executeScriptCallback.ExecuteAsync(new List<string>() { JsonConvert.SerializeObject(enableGlobalFgStatus) });
                        break;
                    default:
                        result = await executeScriptCallback.ExecuteAsync(new List<string>() { JsonConvert.SerializeObject(new { success = false, message = $"method not found - {inValue}" })}); ;
                        break;
                }

            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }

            return result;
        }
    }
}
