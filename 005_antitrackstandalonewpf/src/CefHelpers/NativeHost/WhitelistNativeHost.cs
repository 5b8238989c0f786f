/*
 * Serves cookie-whitelist requests that come from browser-side JavaScript through a CefSharp
 * callback. asyncCall reads the "operation" entry of the argument object. It routes "load" to
 * LoadCookieWhitelistTab and "addRemoveWhitelists" to UpdateCookieWhitelist, and passes each
 * result back to the page as one JSON string given to the callback. Loading first stamps each
 * unstamped line of the whitelist file with the install date, then reads the file back and returns
 * domain/stamp pairs. Updating adds or removes entries through the core whitelist helper, then
 * pushes the recomputed privacy score into the root browser as a script event on a background
 * task. Errors are logged and become empty results rather than being thrown.
 */
using CefSharp;
using lilNET;
using PrivacyCore;
using PrivacyCore.Helper;
using static PrivacyCore.Models.Constants;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace antitrack_standalone_wpf.CefHelpers.NativeHost
{
    public class WhitelistNativeHost
    {
        private AppNativeHost appNativeHost;
        /// <summary>
        /// Supplies RootBrowser, into which the privacy-score event is pushed after whitelist
        /// changes.
        /// </summary>
        private Index mainApp;
        public WhitelistNativeHost(Index _mainApp, AppNativeHost _appNativeHost)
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
        /// Returns the response of the callback call; if anything throws, including the casts when
        /// the arguments are not a JavaScript callback and an ExpandoObject, the error is logged
        /// and an empty JavascriptResponse is returned.
        /// </summary>
        public async Task<JavascriptResponse> asyncCall(string inValue, object tCallback, object tArgs)
        {
            JavascriptResponse response = new JavascriptResponse();

            try
            {
                IJavascriptCallback tempCallback = (IJavascriptCallback)tCallback;
                ExpandoObject expandoObject = (ExpandoObject)tArgs;

                // A missing key yields a default pair whose Value is null.
                KeyValuePair<string, object> operationEntry = expandoObject.FirstOrDefault(f => f.Key == "operation");

                switch (operationEntry.Value.String())
                {
                    case "load":
                        response = await tempCallback.ExecuteAsync(new List<string> { Newtonsoft.Json.JsonConvert.SerializeObject(LoadCookieWhitelistTab()) });
                        break;

                    case "addRemoveWhitelists":
                        KeyValuePair<string, object> dataEntry = expandoObject.FirstOrDefault(f => f.Key == "data");
                        // The "data" entry must hold a JSON array of Whitelist objects as a
                        // string.
                        List<PrivacyCore.Models.Whitelist> whitelist = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PrivacyCore.Models.Whitelist>>(dataEntry.Value.String());
                        response = await tempCallback.ExecuteAsync(new List<string> { Newtonsoft.Json.JsonConvert.SerializeObject(UpdateCookieWhitelist(whitelist)) });
                        break;

                    default:
                        // Unknown operations still answer the callback, with success false and the
                        // inValue text.
                        response = await tempCallback.ExecuteAsync(new List<string> { Newtonsoft.Json.JsonConvert.SerializeObject(new { success = false, data = $"method not found - {inValue}" }) });
                        break;
                }
            }
            catch(Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }

            return response;
        }

        public List<Tuple<string, string>> LoadCookieWhitelistTab()
        {
            List<Tuple<string, string>> whitelistTuples = new List<Tuple<string, string>>();
            try
            {
                int i = 0;
                // Picks lines not yet stamped: those with no "|" after trimming and longer than
                // one character.
                string[] lines = PrivacyCore.PrivacyCore.Instance?.WhitelistHelper?.GetCookieWhitelistFromFile()?.
                    Where(s => !s.Trim().Contains("|") && !string.IsNullOrEmpty(s) && s.Length > 1)?.ToArray();

                string filePath = PrivacyCore.PrivacyCore.Instance?.WhitelistHelper?.GetCookieWhitelistPath();
                string text = File.ReadAllText(filePath);
                foreach (string line in lines)
                {
                    // If the install date is missing or not a number, installDate stays 0 and
                    // lines are stamped with 0; Convert.ToInt32 rounds, so 12345.6 gives 12346.
                    Double.TryParse(PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(ConfigKey.InstallDate), out double installDate);
                    // Example: line a.test with install date 12346 becomes a.test|12346; the regex
                    // escapes the domain so its dots match literally, and the replacement is
                    // passed as a lambda so a "$" in it is not read as a group reference.
                    string update = $"{line}|{Convert.ToInt32(installDate).String()}";
                    // Only whole lines equal to the domain are stamped, so a domain that is a
                    // substring of another line leaves that line alone; the file is rewritten
                    // after each line.
                    text = Regex.Replace(text, "(?m)^" + Regex.Escape(line) + "(?=\r?$)", m => update.Trim());
                    File.WriteAllText(filePath, text);
                }

                // Reads the file again so the stamps just written are included; only lines with
                // exactly one "|" and non-blank text on both sides become tuples, e.g.
                // "a.test|12346" gives (a.test, 12346).
                foreach (string line in PrivacyCore.PrivacyCore.Instance?.WhitelistHelper?.GetCookieWhitelistFromFile())
                {
                    if (line?.IndexOf('|') != -1)
                    {
                        if (line?.LastIndexOf('|') == line?.IndexOf('|'))
                        {
                            string[] parts = line?.Split('|');
                            // i is always 0, so parts[0] is the domain and parts[1] the stamp.
                            if (!string.IsNullOrEmpty(parts[i]?.Trim()))
                            {
                                if (!string.IsNullOrEmpty(parts[i + 1]?.Trim()))
                                {
                                    whitelistTuples?.Add(Tuple.Create(parts[i], parts[i + 1]));
                                }
                            }
                        }
                    }
                }

                // Ordered descending by the stamp compared as text, not as a number.
                return whitelistTuples.OrderByDescending(d => d.Item2).ToList();
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                // On failure, returns whatever tuples were gathered before the error.
                return whitelistTuples;
            }

        }
        public List<Tuple<string, string, string, bool>> UpdateCookieWhitelist(List<PrivacyCore.Models.Whitelist> data)
        {
            List<Tuple<string, string, string, bool>> response = new List<Tuple<string, string, string, bool>>();
            try
            {
                // A null or empty list returns an empty response and emits no score event.
                if (data?.Count > 0)
                {
                    foreach (PrivacyCore.Models.Whitelist item in data)
                    {
                        // Domains and actions are trimmed and lowercased, so " ADD " counts as
                        // add; items with either value blank, or with any action other than add or
                        // remove, are skipped and leave no entry in the response.
                        string domain = item?.domain?.Trim()?.ToLower();
                        string action = item?.action?.Trim()?.ToLower();

                        if (!string.IsNullOrEmpty(domain) && domain?.Length > 0 && !string.IsNullOrEmpty(action) && action?.Length > 0)
                        {
                            switch (action)
                            {
                                case "add":
                                    PrivacyCore.PrivacyCore.Instance.WhitelistHelper.AddCookieWhitelistEntry(domain, out bool wasAdded);
                                    // Each tuple is (domain, date or empty, action, whether the
                                    // helper reported success); the "/" in the format becomes the
                                    // current culture's date separator.
                                    response.Add(Tuple.Create(domain, DateTime.Now.ToString("MM/dd/yyyy"), action, wasAdded));
                                    break;
                                case "remove":
                                    PrivacyCore.PrivacyCore.Instance.WhitelistHelper.DeleteCookieWhitelistEntry(domain, out bool wasDeleted);
                                    response.Add(Tuple.Create(domain, string.Empty, action, wasDeleted));
                                    break;
                            }
                        }
                    }

                    // Started without awaiting, so the response returns before the score is
                    // pushed; the score is read only after every item has been applied and is
                    // placed inside single quotes in the script.
                    Task.Factory.StartNew(delegate
                    {
                        this.mainApp.RootBrowser.ExecuteScriptAsync($"app.avEvents.emitEvent('app.antitrack.updateprivacyscrore', '{ AppHelper.AppHelper.GetPrivacyScore() }')");
                    });
                }

                return response;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                // Any failure discards the partial response and returns an empty list.
                return new List<Tuple<string, string, string, bool>>();
            }
        }

        private void UpdatePrivacyScore()
        {
            this.mainApp.RootBrowser.ExecuteScriptAsync($"app.avEvents.emitEvent('app.antitrack.updateprivacyscrore', '{ AppHelper.AppHelper.GetPrivacyScore() }')");
        }
    }
}
