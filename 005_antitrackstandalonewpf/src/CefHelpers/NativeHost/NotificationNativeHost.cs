/*
 * Answers calls from the page shown inside an AppNotification: status, connectivity and
 * module-list queries, plus toaster operations for loading, initial data, closing and navigation.
 * asyncCall lowercases the call name, reads any parameters from the tArgs ExpandoObject, and
 * usually replies by running the page's callback with one JSON string. Sizing and placement go
 * through UpdateNotificationSize, which runs on the notification's dispatcher and anchors the
 * window near the bottom-right of the work area. Any exception in a call is logged, and the call
 * then returns whatever response was set so far, by default an empty JavascriptResponse.
 */
using CefSharp;
using Newtonsoft.Json;
using PrivacyCore;
using PrivacyCore.Helper;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace antitrack_standalone_wpf.CefHelpers.NativeHost
{
    public class NotificationNativeHost
    {
        /// <summary>
        /// Set once in the constructor; every toaster operation and UpdateNotificationSize depend
        /// on it.
        /// </summary>
        private AppNotification appNotification = null;

        public NotificationNativeHost(AppNotification _appNotification)
        {
            try
            {
                appNotification = _appNotification;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        public async Task<JavascriptResponse> asyncCall(string inValue, object tCallback, object tArgs)
        {
            var response = new JavascriptResponse();

            try
            {
                var eCallback = (IJavascriptCallback)tCallback;
                // Matching below is exact against the lowercased name; an unmatched name leaves
                // the empty response.
                string _subUrl = inValue.String().ToLower();

                switch (_subUrl)
                {
                    case "app.utils.getmoduleslist":
                        {
                            // Surrounding double quotes are trimmed from the registry value before
                            // the folder name is appended. If updatefile.json is missing,
                            // ReadAllText throws, the outer catch logs it, and the page gets the
                            // empty response.
                            string directory = $"{PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("InstallLocation").String().Trim(new char[] { '"' })}\\nitroresources";
                            var jsonValue = System.IO.File.ReadAllText($"{directory}\\updatefile.json");
                            // The file text is passed to the callback as its single argument,
                            // without being parsed.
                            response = await eCallback.ExecuteAsync(new List<string>() { jsonValue }).ConfigureAwait(false);
                        }
                        break;
                    case "app.product.getstatus":
                        {
                            // The name and version sent back are fixed literals.
                            var jsonRetVal = JsonConvert.SerializeObject(new { PName = "MIDALIN AntiTrack", PVersion = "1.3.0.0" });

                            response = await eCallback.ExecuteAsync(new List<string>() { jsonRetVal }).ConfigureAwait(false);
                        }
                        break;
                    case "av.service.getstatus":
                        {
                            // isSuccess is reported as true without checking anything.
                            bool isRunning = true;
                            var jsonRetVal = JsonConvert.SerializeObject(new { isSuccess = isRunning });
                            response = await eCallback.ExecuteAsync(new List<string>() { jsonRetVal }).ConfigureAwait(false);
                        }
                        break;
                    case "app.anen.global.get_connectivity":
                        response = await eCallback.ExecuteAsync(new List<string>() { JsonConvert.SerializeObject(new { isSuccess = true }) }).ConfigureAwait(false);
                        break;
                    case "window.onload":
                        {
                            double w = 360;
                            double h = 265;

                            // The cast throws if tArgs is not an ExpandoObject; the outer catch
                            // logs it and no callback is run.
                            var argsData = (ExpandoObject)tArgs;

                            // The key is trimmed and lowercased before comparison, so a key of
                            // "Width " still matches.
                            var widthData = argsData.FirstOrDefault(f => f.Key.String().ToLower().Trim() == "width");
                            w = Convert.ToDouble(widthData.Value);
                            var heightData = argsData.FirstOrDefault(f => f.Key.String().ToLower().Trim() == "height");
                            h = Convert.ToDouble(heightData.Value);

                            w = (w == 0) ? 360 : w;
                            h = (h == 0) ? 265 : h;

                            this.UpdateNotificationSize(w, h);

                            response = await eCallback.ExecuteAsync(new List<string>() { JsonConvert.SerializeObject(new { isSuccess = true }) }).ConfigureAwait(false);
                        }
                        break;
                    case "app.antitrack.toaster":
                        {
                            var argsData = (ExpandoObject)tArgs;

                            // These keys are compared case-sensitively, unlike width and height,
                            // so "Operation" would not match.
                            var operationData = argsData.FirstOrDefault(f => f.Key == "operation");
                            var operation = operationData.Value.String();
                            operation = operation.ToLower().Trim();

                            // click handlers
                            var clickOperationData = argsData.FirstOrDefault(f => f.Key == "clickOperation");
                            var clickOperation = clickOperationData.Value.String();
                            clickOperation = clickOperation.ToLower().Trim();


                            switch (operation)
                            {
                                case "load":
                                    double w = 360;
                                    double h = 265;

                                    var widthData = argsData.FirstOrDefault(f => f.Key.String().ToLower().Trim() == "width");
                                    w = Convert.ToDouble(widthData.Value);
                                    var heightData = argsData.FirstOrDefault(f => f.Key.String().ToLower().Trim() == "height");
                                    h = Convert.ToDouble(heightData.Value);

                                    w = (w == 0) ? 360 : w;
                                    h = (h == 0) ? 265 : h;

                                    UpdateNotificationSize(w, h);

                                    // Invoke is synchronous, so the resize has finished before
                                    // opacity changes, and both happen before RestartCloser.
                                    appNotification.CustDispatcher.Invoke(() =>
                                    {
                                        appNotification.AppOpacity = 100;
                                    });
                                    appNotification.RestartCloser();
                                    response = await eCallback.ExecuteAsync(new List<string>() { JsonConvert.SerializeObject(new { isSuccess = true }) }).ConfigureAwait(false);
                                    break;
                                case "getinitdata":
                                    // toasterData is handed to the page unchanged.
                                    response = await eCallback.ExecuteAsync(new List<string>() { appNotification.toasterData }).ConfigureAwait(false);
                                    break;
                                // This case and the two after it never run the callback, so the
                                // page receives the empty response.
                                case "closetoaster":
                                    appNotification.CloseSelf();
                                    break;
                                case "navigateto":
                                    // The screen value is passed through as read, without
                                    // lowercasing. The redirect is issued before the notification
                                    // closes.
                                    appNotification.RedirectTo(argsData.FirstOrDefault(f => f.Key == "screen").Value.String());
                                    appNotification.CloseSelf();
                                    break;
                                case "clickhandler":
                                    // Only this case uses clickOperation; values other than the
                                    // three below do nothing.
                                    switch (clickOperation)
                                    {
                                        case "closeself":
                                            appNotification.CloseSelf();
                                            break;
                                        case "settingsload":
                                            appNotification.RedirectTo("settings");
                                            appNotification.CloseSelf();
                                            break;
                                        case "reportsload":
                                            appNotification.RedirectTo("reports");
                                            appNotification.CloseSelf();
                                            break;

                                    }
                                    break;
                            }
                        }
                        break;
                }


            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }

            return response;
        }

        /// <summary>
        /// Places and sizes the notification inside one dispatcher Invoke, so position, size and
        /// XAML all change together. For example, with a work area whose right edge is 1920 and
        /// bottom is 1040, a 360 by 265 window gets Left 1920-360-25=1535 and Top 1040-265-3=772.
        /// Exceptions are logged rather than rethrown, so the caller carries on and still replies
        /// to the page.
        /// </summary>
        private void UpdateNotificationSize(double w, double h)
        {
            try
            {
                appNotification.CustDispatcher.Invoke(() =>
                {
                    var workingRect = SystemParameters.WorkArea;

                    appNotification.Left = workingRect.Right - w - 25;
                    appNotification.Top = workingRect.Bottom - h - 3;

                    appNotification.AppWidth = w;
                    appNotification.AppHeight = h;

                    appNotification.UpdateNotificationXaml(w, h);
                });
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }
    }
}
