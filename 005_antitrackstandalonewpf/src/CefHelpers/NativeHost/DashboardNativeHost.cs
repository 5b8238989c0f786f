/*
 * Answers dashboard requests from the embedded browser page. asyncCall reads the "operation" entry
 * from the script's arguments, and for "load" it may reschedule the protection timer and start the
 * other timers of mainApp before replying through the script callback with the JSON summary built
 * by LoadDashboardTabData. Any other operation gets a JSON reply with status false. The static
 * Index.updateProtectionTimer flag and mainApp.ApplicationLaunched decide how much of that setup
 * runs on each call.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using CefSharp;
using Newtonsoft.Json;
using PrivacyCore;
using antitrack_standalone_wpf.AppHelper;
using PrivacyCore.Helper;

namespace antitrack_standalone_wpf.CefHelpers.NativeHost
{
    public class DashboardNativeHost
    {
        private AppNativeHost appNativeHost;
        private Index mainApp;
        public DashboardNativeHost(Index _mainApp, AppNativeHost _appNativeHost)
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
        /// tCallback must be an IJavascriptCallback and tArgs an ExpandoObject. If a cast or call
        /// throws, the error is logged and the default JavascriptResponse is returned.
        /// </summary>
        public async Task<CefSharp.JavascriptResponse> asyncCall(string inValue, System.Object tCallback, System.Object tArgs)
        {
            var response = new CefSharp.JavascriptResponse();
            try
            {
                var callback = (IJavascriptCallback)tCallback;
                // A missing "operation" key yields a default pair whose Value is null.
                var operation = ((ExpandoObject)tArgs).FirstOrDefault(f => f.Key == "operation");
                var op = operation.Value.String();
                if (op == "load")
                {
                    // Stays 0 unless the timer is rescheduled below, so that LoadDashboardTabData
                    // leaves scheduleProtectionAt out of its JSON.
                    var randomProtectionMinutes = 0;
                    // Runs on every load until the application counts as launched, and afterwards
                    // only when the static flag asks for a reschedule.
                    if (Index.updateProtectionTimer || !this.mainApp.ApplicationLaunched)
                    {
                        // Expire and Free licenses skip UpdateProtection, but the timer is still
                        // rescheduled for them.
                        if (Index.License != PrivacyCore.Models.Enum.License.Expire && Index.License != PrivacyCore.Models.Enum.License.Free) { this.mainApp.UpdateProtection(); }
                        // The timer is stopped before its interval changes and started again
                        // after, so it counts the new interval from now; for example, 30 random
                        // minutes means the next tick comes 30 minutes later.
                        this.mainApp.dtProtectionTimer.Stop();
                        randomProtectionMinutes = PrivacyCore.PrivacyCore.Instance.CommonHelper.GetProtectionRandomMinutes();
                        this.mainApp.dtProtectionTimer.Interval = TimeSpan.FromMinutes(randomProtectionMinutes);
                        // The handler is removed before it is added, so each pass leaves it
                        // subscribed once.
                        this.mainApp.dtProtectionTimer.Tick -= this.mainApp.DtProtectionTimer_Tick;
                        this.mainApp.dtProtectionTimer.Tick += this.mainApp.DtProtectionTimer_Tick;
                        this.mainApp.dtProtectionTimer.Start();
                    }
                    // Clearing the flag keeps later loads from rescheduling again until it is set
                    // once more.
                    if (Index.updateProtectionTimer)
                        Index.updateProtectionTimer = false;

                    // While HasSeenHowTo is false, ApplicationLaunched stays false, so each later
                    // load reschedules the protection timer again and these timers are not yet
                    // created.
                    if (!this.mainApp.ApplicationLaunched && Index.HasSeenHowTo)
                    {
                        this.mainApp.InitializeDataTimer();
                        this.mainApp.InitializeCookieScheduleTimer();
                        this.mainApp.InitializeTrackingAttemptTimer();
                        this.mainApp.InitializeCommonTimer();
                        this.mainApp.ApplicationLaunched = true;
                    }
                    // The page receives the summary as the callback's single string argument.
                    response = await callback.ExecuteAsync(new List<String>() { this.LoadDashboardTabData(randomProtectionMinutes) });
                }
                else
                {
                    // The unknown operation is reported with the inValue argument, not with the
                    // operation name.
                    var data = new { status = false, message = "method not found - " + inValue };
                    response = await callback.ExecuteAsync(new List<String>() { JsonConvert.SerializeObject(data) });
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
            return response;
        }

        /// <summary>
        /// Collects the unprotected-browser count, protection status, unscheduled cookie count,
        /// privacy score and whitelist size, and serializes them into one JSON object.
        /// </summary>
        internal string LoadDashboardTabData(int scheduleProtectionAt = 0)
        {
            string resultsData = string.Empty;
            try
            {
                var unProtectedCount = this.appNativeHost.browsersNativeHost.GetUnProtectedCount();
                var appStatus = AppHelper.AppHelper.GetProtectionStatus();
                var trackingAttemptCount = this.appNativeHost.cookiesNativeHost.GetUnScheduledCount();
                var percent = AppHelper.AppHelper.GetPrivacyScore();
                var whitelistcount = this.appNativeHost.whitelistNativeHost.LoadCookieWhitelistTab().Count();
                // With 25 minutes the JSON gains "scheduleProtectionAt":25; with 0 the key is left
                // out.
                if (scheduleProtectionAt > 0)
                {
                    var data = new { unProtectedCount = unProtectedCount, appStatus = appStatus, trackingAttemptCount = trackingAttemptCount, percent = percent, whitelistcount = whitelistcount, scheduleProtectionAt = scheduleProtectionAt };
                    resultsData = JsonConvert.SerializeObject(data);
                }
                else
                {
                    var data = new { unProtectedCount = unProtectedCount, appStatus = appStatus, trackingAttemptCount = trackingAttemptCount, percent = percent, whitelistcount = whitelistcount };
                    resultsData = JsonConvert.SerializeObject(data);
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                resultsData = JsonConvert.SerializeObject(new { status = false });
            }
            // The result is {"status":false} if any count or score throws.
            return resultsData;
        }

    }
}
