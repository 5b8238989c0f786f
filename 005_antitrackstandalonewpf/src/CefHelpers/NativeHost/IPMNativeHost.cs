/*
 * Takes string-named calls from page script in the embedded browser, runs them through the main
 * app's dispatcher as window or activation actions, and answers through a JavaScript callback.
 * asyncCall first tries to read the arguments as a string-keyed dictionary and, if that cast
 * throws, as an object array, and this result decides how unknown names are answered. The name is
 * lower-cased and trimmed, then matched against fixed names. Each branch either answers the
 * callback itself and sets callbackSending, or leaves ipmCallback for the shared reply after the
 * switch. The constructor's notification windows decide what window.onload, window.close and
 * activation can act on.
 */
using antitrack_standalone_wpf.AppHelper;
using CefSharp;
using Newtonsoft.Json;
using PrivacyCore;
using PrivacyCore.Helper;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace antitrack_standalone_wpf.CefHelpers.NativeHost
{
    public class IPMNativeHost
    {
        /// <summary>
        /// When false, window.onload sizes, shows and positions ipmNotification; when true that
        /// step is skipped.
        /// </summary>
        bool elem234;
        Index mainApp;
        IPMNotification ipmNotification;
        /// <summary>
        /// Activation results are emitted as script on this window's browser, and window.close
        /// falls back to closing it when ipmNotification is null.
        /// </summary>
        IPMNotificationHeader ipmNotificationHeader;
        /// <summary>
        /// Only stores the arguments; any of the windows may be null, and the branches below check
        /// for that where they use them.
        /// </summary>
        public IPMNativeHost(bool _elem234, Index _mainApp, IPMNotification _ipmNotification, IPMNotificationHeader _ipmNotificationHeader)
        {
            try
            {
                elem234 = _elem234;
                mainApp = _mainApp;
                ipmNotification = _ipmNotification;
                ipmNotificationHeader = _ipmNotificationHeader;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }// end of method IPMNativeHost

        /// <summary>
        /// tCallback is cast to IJavascriptCallback wherever it is answered, and tArgs is expected
        /// to be either a Dictionary&lt;string, object&gt; or an object array. noArgs is declared
        /// outside the try so the catch below can see whether the failing branch wanted a reply
        /// with no arguments.
        /// </summary>
        public void asyncCall(string inValue, object tCallback, object tArgs)
        {
            var noArgs = false;

            try
            {
                #region TestCode
                var newAsyncCall = false;
                // Used only in log text; a blank name is logged as EMPTY_EN.
                var tInValue = string.IsNullOrWhiteSpace(inValue) ? "EMPTY_EN" : inValue;

                try
                {
                    // The cast below throws when tArgs is an object array, which sends control to
                    // the catch. A null tArgs casts without error and logs NO T1.
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("First Try With Dictionary - " + tInValue, "asyncCall-TestCode");

                    // Try Dictionary Type
                    Dictionary<string, object> testArgs = (Dictionary<string, object>)tArgs;
                    string concateStr = string.Empty;

                    if (testArgs != null)
                    {
                        foreach (var dict in testArgs)
                        {
                            // Values are joined with a trailing comma that is trimmed afterwards,
                            // so {url:"a", width:5} logs "a,5".
                            concateStr += (dict.Value + ",");
                        }
                    }

                    concateStr = string.IsNullOrWhiteSpace(concateStr) ? "NO T1" : concateStr.Trim(new char[] { ',' });
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("T1 - " + concateStr, "asyncCall-TestCode");

                    // false marks the dictionary form; under default it means an unknown name gets
                    // a "not implemented" result instead of a failure event.
                    newAsyncCall = false;

                }
                catch (Exception ex)
                {
                    // Try Object Array Type
                    newAsyncCall = true;
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Exception Try With Object Array - " + tInValue, "asyncCall-TestCode");

                    // If tArgs is neither a dictionary nor an array, this cast throws out of the
                    // catch and reaches the outer handler, which logs the error and answers the
                    // callback.
                    object[] argParams = (object[])tArgs;
                    string concateStr = string.Empty;

                    if (argParams != null)
                    {
                        foreach (var arg in argParams)
                        {
                            concateStr += (Convert.ToString(arg) == null ? "" : Convert.ToString(arg)) + ",";
                        }
                    }

                    concateStr = string.IsNullOrWhiteSpace(concateStr) ? "NO T2" : concateStr.Trim(new char[] { ',' });
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("T2 - " + concateStr, "asyncCall-TestCode");

                    // The cast exception is logged at Info level with its stack trace; it is not
                    // treated as an error.
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info(ex, "asyncCall-TestCode");
                    var stackTrace = Convert.ToString(ex.StackTrace);
                    stackTrace = string.IsNullOrWhiteSpace(stackTrace) ? "TestCode - No StackTrace" : stackTrace;
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("TestCode StackTrace - " + stackTrace, "asyncCall-TestCode");
                }
                #endregion

                // The whole dispatch runs inside CustDispatcher.Invoke, so window objects are
                // touched through the main app's dispatcher.
                mainApp.CustDispatcher.Invoke(() =>
                {
                    Dictionary<string, object> dictionaryArgs = null;
                    object[] objectArrayArgs = null;
                    var callbackSending = false;

                    // Starts as an empty result. Branches with nothing to report set it to null,
                    // which makes the shared reply send "" and "{}".
                    IPMCallback ipmCallback = new IPMCallback();
                    // Normalises the name so " OpenURL " matches "openurl". This reassigns the
                    // captured parameter, and every comparison below uses the normalised value.
                    inValue = string.IsNullOrWhiteSpace(inValue) ? string.Empty : inValue.ToLower().Trim();
                    switch (inValue)
                    {
                        case "app.windowmanager.showmodaless":
                            dictionaryArgs = null;
                            // The url, width and height keys are cast directly, so a missing key
                            // or a value of another type throws.
                            dictionaryArgs = (Dictionary<string, object>)tArgs;

                            // url height width
                            var url = (string)dictionaryArgs["url"];
                            var width = (int)dictionaryArgs["width"];
                            var height = (int)dictionaryArgs["height"];

                            // The size passed to the window is the fixed 670 by 400.
                            mainApp.ipmHelper.ShowModalLessWindow(url, 670, 400);
                            ipmCallback = null;
                            break;
                        case "app.windowmanager.showstorewindow":
                            dictionaryArgs = null;
                            dictionaryArgs = (Dictionary<string, object>)tArgs;

                            url = (string)dictionaryArgs["url"];
                            mainApp.ipmHelper.ShowModalWindow(url);
                            ipmCallback = null;
                            break;
                        case "openurl":
                            dictionaryArgs = null;
                            dictionaryArgs = (Dictionary<string, object>)tArgs;

                            // A blank url is answered with code ATP-001 and a description through
                            // the shared reply.
                            url = (string)dictionaryArgs["url"];

                            if (!string.IsNullOrWhiteSpace(url))
                            {
                                PrivacyCore.PrivacyCore.Instance.BrowserHelper.LaunchBrowserForSearch(true, url, "");
                                ipmCallback = null;
                            }
                            else
                                ipmCallback = new IPMCallback() { code = "ATP-001", description = "url not found to open" };

                            break;
                        case "window.onload":
                            dictionaryArgs = null;
                            dictionaryArgs = (Dictionary<string, object>)tArgs;

                            if (!elem234)
                            {
                                // Width and height are read twice: cast to int for the
                                // notification's size, and parsed as double for positioning, where
                                // a failed parse leaves 0.
                                ipmNotification.NWidth = (int)dictionaryArgs["width"];
                                ipmNotification.NHeight = (int)dictionaryArgs["height"];
                                ipmNotification.Visibility = Visibility.Visible;
                                ipmNotification.Opacity = 100;
                                double tWidth, tHeight;
                                double.TryParse(Extensions.String(dictionaryArgs["width"]), out tWidth);
                                double.TryParse(Extensions.String(dictionaryArgs["height"]), out tHeight);
                                ipmNotification.DoBottonRight(tWidth, tHeight);
                            }

                            ipmCallback = null;
                            break;
                        case "window.close":
                            // no args so in that case throw back to callback

                            noArgs = true;
                            // ipmNotificationHeader is closed only when ipmNotification is null.
                            // The callback is then called with no arguments.
                            if (ipmNotification != null)
                                ipmNotification.Close();
                            else if (ipmNotificationHeader != null)
                                ipmNotificationHeader.Close();

                            ipmCallback = null;
                            break;
                        case "app.antitrack.lis.open.ui":
                        // Both names bring the main app to the foreground and answer the callback
                        // with no arguments.
                        case "app.midalin.lis.open.ui":
                            noArgs = true;
                            mainApp.ipmHelper.GetAppInForefront();
                            ipmCallback = null;
                            break;
                        case "insertwalletkey":
                        case "activateproduct":

                            // Used By Setup Broker
                            // Wallet Insert Key - 'insertWalletKey'
                            // ActivateProduct - 'activateproduct'

                            try
                            {
                                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Inside ActivateProduct", "asyncCall - ActivateProduct");
                                objectArrayArgs = null;
                                // The arguments are positional: [0] key, [1] product code (or
                                // correlation id for insertwalletkey), [2] event name, [4]
                                // correlation id for activateproduct. A dictionary here makes the
                                // cast throw into this case's catch.
                                objectArrayArgs = (object[])tArgs;
                                ipmCallback = null;

                                /* TestCode: To Print the Component Method Call Arguments */
                                var concateArg = string.Empty;
                                if (tArgs != null)
                                {
                                    objectArrayArgs = (object[])tArgs;
                                    int i = 0;
                                    if (objectArrayArgs != null)
                                    {
                                        foreach (var arg in objectArrayArgs)
                                        {
                                            // Index 0 is always written as *** so the key value
                                            // never reaches the log, e.g. [k, "ANW1", "evt"] logs
                                            // "0 - ***,1 - ANW1,2 - evt".
                                            concateArg += string.Format("{0} - {1},", i, i == 0 ? "***" : Convert.ToString(arg));
                                            i++;
                                        }
                                    }
                                    concateArg = string.IsNullOrWhiteSpace(concateArg) ? "no argument found" : concateArg.Trim(new char[] { ',' });

                                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info(concateArg, "asyncCall - ActivateProduct-Args");
                                }
                                else
                                {
                                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("tArgs is null", "asyncCall - ActivateProduct-Args");
                                }


                                // With no header window, nothing is activated and the shared reply
                                // after the switch answers with "" and "{}", because ipmCallback
                                // is null.
                                if (ipmNotificationHeader != null)
                                {
                                    // At least three elements are required because [2] holds the
                                    // event name used to report the result.
                                    if (objectArrayArgs != null && objectArrayArgs.Length > 2)
                                    {
                                        // execute callback
                                        var callBackType = Convert.ToString(objectArrayArgs[1]);
                                        callBackType = string.IsNullOrWhiteSpace(callBackType) ? string.Empty : callBackType.ToLower().Trim();
                                        // executes callback with blank string as per IPM setup integration instruction
                                        ((IJavascriptCallback)tCallback).ExecuteAsync(new List<string>() { "", "" });
                                        callbackSending = true;
                                        PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("callback executed", "asyncCall - ActivateProduct");

                                        PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("product code - " + callBackType, "asyncCall - ActivateProduct");

                                        string initKey = string.Empty;
                                        string corelationId = string.Empty;

                                        // After lower-casing, "ANW-x" and "ana-y" pass for
                                        // activateproduct, while any product code passes for
                                        // insertwalletkey.
                                        if ((inValue == "activateproduct" && (callBackType.StartsWith("ana") || callBackType.StartsWith("anw"))) || (inValue == "insertwalletkey"))
                                        {
                                            initKey = Convert.ToString(objectArrayArgs[0]);

                                            // For activateproduct with fewer than five elements,
                                            // the correlation id stays empty.
                                            if (inValue == "insertwalletkey")
                                                corelationId = Convert.ToString(objectArrayArgs[1]);
                                            else if (inValue == "activateproduct" && objectArrayArgs.Length >= 5)
                                                corelationId = Convert.ToString(objectArrayArgs[4]);

                                            var vbNewLine = Environment.NewLine;
                                            PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Before Activation - " + vbNewLine + "MethodName - " + inValue + vbNewLine + "ActivationKey - " + (string.IsNullOrEmpty(initKey) ? "<empty>" : "***") + vbNewLine + "CorellationId - " + corelationId + vbNewLine, "asyncCall - ActivateProduct");

                                            // true becomes "0" in both result fields and false
                                            // becomes "1".
                                            bool activateResult = AppHelper.AppHelper.ProcessActivationKeyFromIPM(inValue, mainApp, initKey, corelationId);
                                            var jsonSerializedEmitableValue = JsonConvert.SerializeObject(new Dictionary<string, object>
                                            {
                                                ["activationCodeState"] = activateResult ? "0" : "1",
                                                ["resultCode"] = activateResult ? "0" : "1"
                                            });

                                            // The event name is JSON-serialized into a quoted
                                            // script string, and the payload JSON sits inside
                                            // single quotes, so the page receives it as a string,
                                            // e.g.
                                            // app.avEvents.emitEvent("evt",'{"activationCodeState":"0","resultCode":"0"}');
                                            string javascriptEmitable = $"app.avEvents.emitEvent({JsonConvert.SerializeObject(Convert.ToString(objectArrayArgs[2]))},'{jsonSerializedEmitableValue}');";
                                            ipmNotificationHeader?.Browser?.ExecuteScriptAsync(javascriptEmitable);
                                        }
                                        else
                                        {
                                            PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Invalid Product Code - " + callBackType, "asyncCall - ActivateProduct");
                                            // Sleeps one second on the thread running the delegate
                                            // before emitting the failure result.
                                            System.Threading.Thread.Sleep(1000);
                                            var jsonSerializedEmitableValue = JsonConvert.SerializeObject(new Dictionary<string, object>
                                            {
                                                ["activationCodeState"] = "1",
                                                ["resultCode"] = "1"
                                            });

                                            string javascriptEmitable = $"app.avEvents.emitEvent({JsonConvert.SerializeObject(Convert.ToString(objectArrayArgs[2]))},'{jsonSerializedEmitableValue}');";
                                            ipmNotificationHeader.Browser.ExecuteScriptAsync(javascriptEmitable);
                                        }
                                    }
                                    else
                                    {
                                        // Fewer than three arguments get the message as the
                                        // callback's second value, and no event is emitted.
                                        PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("invalid or less input parameter", "asyncCall - ActivateProduct");
                                        // executes callback with blank string as per IPM setup integration instruction
                                        ((IJavascriptCallback)tCallback).ExecuteAsync(new List<string>() { "", "invalid or less input parameter" });
                                        callbackSending = true;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Inside the catch, the callback is answered only if no earlier
                                // step already answered it.
                                var jsCallback = (IJavascriptCallback)tCallback;

                                // executes callback with blank string as per IPM setup integration instruction
                                if (objectArrayArgs != null && objectArrayArgs.Length > 2)
                                {
                                    if (!callbackSending)
                                    {
                                        jsCallback.ExecuteAsync(new List<string>() { "", ex.Message });
                                        callbackSending = true;

                                        // Waits one second after answering the callback before
                                        // emitting the failure event.
                                        Thread.Sleep(1000);
                                    }

                                    if (ipmNotificationHeader?.Browser != null)
                                    {
                                        // The failure event is emitted only when the header's main
                                        // frame can run script.
                                        if (ipmNotificationHeader?.Browser.CanExecuteJavascriptInMainFrame == true)
                                        {
                                            // executes the javascript: app.avEvents.emitEvent("callback id","");
                                            var jsonSerializedEmitableValue = JsonConvert.SerializeObject(new Dictionary<string, object>
                                            {
                                                ["activationCodeState"] = "1",
                                                ["resultCode"] = "1"
                                            });

                                            string javascriptEmitable = $"app.avEvents.emitEvent({JsonConvert.SerializeObject(Convert.ToString(objectArrayArgs[2]))},'{jsonSerializedEmitableValue}');";
                                            ipmNotificationHeader.Browser.ExecuteScriptAsync(javascriptEmitable);
                                        }
                                    }
                                }

                                // This covers null or short argument arrays, which skip the block
                                // above but still need an error reply.
                                if (!callbackSending && jsCallback != null && jsCallback.CanExecute)
                                {
                                    jsCallback.ExecuteAsync(new List<string>() { "", ex.Message });
                                }


                                // Set so the shared reply after the switch does not answer the
                                // callback a second time.
                                callbackSending = true;
                                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info(ex, "asyncCall - ActivateProduct");
                                var stackTrace = Convert.ToString(ex.StackTrace);
                                stackTrace = string.IsNullOrWhiteSpace(stackTrace) ? "no stacktrace" : stackTrace;

                                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("StackTrace - " + stackTrace, "asyncCall - ActivateProduct");
                            }

                            break;
                        default:
                            // For the dictionary form, ipmCallback carries code "1" and "<name>
                            // not implemented". Because noArgs is true, though, the callback gets
                            // no arguments, and the text only reaches the log below.
                            if (!newAsyncCall)
                            {
                                noArgs = true;
                                ipmCallback.code = "1";
                                ipmCallback.description = inValue + " not implemented";
                            }
                            else
                            {
                                #region TestCode
                                // executed callback with blank string as per IPM setup integration instruction
                                ((IJavascriptCallback)tCallback).ExecuteAsync(new List<string>() { "", "" });
                                callbackSending = true;

                                objectArrayArgs = null;
                                objectArrayArgs = (object[])tArgs;

                                // Falls back to an empty event name when the array has fewer than
                                // three elements or is null.
                                var tAssEvtName = (objectArrayArgs != null && objectArrayArgs.Length > 2) ? Convert.ToString(objectArrayArgs[2]) : "";
                                tAssEvtName = string.IsNullOrWhiteSpace(tAssEvtName) ? string.Empty : tAssEvtName;

                                // executes the javascript: app.avEvents.emitEvent("callback id","");
                                var jsonSerializedEmitableValue = JsonConvert.SerializeObject(new Dictionary<string, object>
                                {
                                    ["activationCodeState"] = "1",
                                    ["resultCode"] = "1"
                                });

                                string javascriptEmitable = "app.avEvents.emitEvent(" + JsonConvert.SerializeObject(tAssEvtName) + ",'" + jsonSerializedEmitableValue + "');";
                                ipmNotificationHeader?.Browser?.ExecuteScriptAsync(javascriptEmitable);
                                #endregion
                            }

                            PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info(new Exception(ipmCallback.description), "IPMNotification - asyncCall");

                            break;
                    }


                    // The shared reply runs only when no branch answered. It sends no arguments
                    // when noArgs is set, and otherwise sends the description and the serialized
                    // result, or "" and "{}" when ipmCallback is null.
                    if (!callbackSending)
                    {
                        var callback = (IJavascriptCallback)tCallback;

                        // tCallback is checked for null before CanExecute; casting a null
                        // reference does not throw.
                        if (tCallback != null && callback.CanExecute)
                        {
                            if (noArgs)
                                callback.ExecuteAsync();
                            else
                                callback.ExecuteAsync(new List<string>() { ipmCallback == null ? "" : ipmCallback.description, ipmCallback == null ? "{}" : JsonConvert.SerializeObject(ipmCallback) });
                        }
                    }

                });
            }
            catch (Exception ex)
            {
                // Errors reaching this point are answered with the message and an IPMCallback
                // whose code is "0", or with no arguments if the failing branch had set noArgs.
                var callback = (IJavascriptCallback)tCallback;
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "IPMNativeHost => asyncCall");
                if (tCallback != null && callback.CanExecute)
                {
                    if (noArgs)
                        callback.ExecuteAsync();
                    else
                        callback.ExecuteAsync(new List<string>() { ex.Message, JsonConvert.SerializeObject(new IPMCallback() { code = "0", description = ex.Message }) });
                }
            }
        }
    }// end of class IPMNativeHost
}
