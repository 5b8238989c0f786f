using antitrack_standalone_wpf.Models;
using CefSharp;
using Newtonsoft.Json;
using PrivacyCore.Helper;
using PrivacyCore.Models;
using static PrivacyCore.Models.Constants;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;


namespace antitrack_standalone_wpf.CefHelpers.NativeHost
{
    public class ReportsNativeHost
    {
        AppNativeHost appNativeHost;
        Index mainApp;
        public int initialDataCount = 30;
        public int nextDataCount = 10;
        /// <summary>
        /// selectedRange and selectedType are set by "load" and "trackingActivityData". "load"
        /// echoes them back, and clearing tracking history reuses them to rebuild the list.
        /// </summary>
        public int selectedRange = 0;
        public int selectedType = 0;
        /// <summary>
        /// Offsets last received from the client. Each request sets them again before they are
        /// used, so no paging position carries over between calls.
        /// </summary>
        public int trackingSkip = 0;
        public int fingerprintSkip = 0;

        public ReportsNativeHost(Index _mainApp, AppNativeHost _appNativeHost)
        {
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
        /// The casts throw unless tCallback is an IJavascriptCallback and tArgs an ExpandoObject.
        /// That exception is caught and logged, and the method returns an empty JavascriptResponse.
        /// inValue is used only in the "method not found" message.
        /// </summary>
        public async Task<JavascriptResponse> asyncCall(string inValue, object tCallback, object tArgs)
        {
            JavascriptResponse result = new JavascriptResponse();
            try
            {
                IJavascriptCallback cbk = (IJavascriptCallback)tCallback;
                ExpandoObject args = (ExpandoObject)tArgs;

                // When no key matches, FirstOrDefault yields a default pair whose Value is null.
                KeyValuePair<string, object> op = args.FirstOrDefault(f => f.Key == "operation");
                string operation = op.Value.String();
                switch (operation)
                {
                    case "load":
                        // "load" stores its range and type, so the echoed tracker and personalInfo
                        // values and later clears use the filter just applied.
                        int loadRange = args.FirstOrDefault(f => f.Key == "range").Value.ToInt();
                        int loadType = args.FirstOrDefault(f => f.Key == "type").Value.ToInt();
                        selectedRange = loadRange;
                        selectedType = loadType;

                        // First page of 30 tracking records, plus the seven most-tracked domains
                        // for the top-sites list.
                        List<PrivacyCore.Models.Helpers.Trackings> trackerData = UpdateTrackingTabDetails(0, initialDataCount, loadRange, loadType);
                        var topSites = GetTopTrackingWebsites(7);

                        // obfuscations
                        var obfusecations = UpdateObfuscationRecords(0, initialDataCount);

                        bool trackingToggleState = true;
                        // The toggle is true only when at least one tracker exists. It is false
                        // when the helper chain is null, because null == true is false.
                        trackingToggleState = (PrivacyCore.PrivacyCore.Instance?.TrackingHelper?.GetNTrackers(1)?.Any() == true);

                        result = await cbk.ExecuteAsync(new List<string>
                        {
                            JsonConvert.SerializeObject(
                              new
                              {
                                  blockedData = GetBlockedDetails(),
                                  trackerData = trackerData,
                                  obfuscations = obfusecations,
                                  topSites = topSites,
                                  trackingToggleState = trackingToggleState,
                                  tracker = selectedRange,
                                  personalInfo = selectedType,
                              }
                           )
                       });
                        break;

                    case "getTrackersReport":
                        // Same blocked totals and toggle as "load", but only the top three domains
                        // and no record lists.
                        List<TopTrackingWebsites> updatedList = GetTopTrackingWebsites(3);
                        bool toggleState = true;
                        toggleState = (PrivacyCore.PrivacyCore.Instance?.TrackingHelper?.GetNTrackers(1)?.Any() == true);
                        result = await cbk.ExecuteAsync(new List<string>
                        {
                            JsonConvert.SerializeObject(
                              new{blockedData = GetBlockedDetails(),updatedList = updatedList,toggleState = toggleState})
                       });
                        break;

                    case "fingerprintChangesData":
                        
                        // A scroll request takes a page of 10 from the client's skip. A non-scroll
                        // request reloads the first page from 0.
                        var scroll = Convert.ToBoolean(args.FirstOrDefault(f => f.Key == "scroll").Value);
                        int count = initialDataCount;
                        fingerprintSkip = 0;
                        if (scroll)
                        {
                            fingerprintSkip = Convert.ToInt32(args.FirstOrDefault(f => f.Key == "skip").Value);
                            count = 10;
                        }

                        var FChangeObfuscationRecord = UpdateObfuscationRecords(fingerprintSkip, count);
                        result = await cbk.ExecuteAsync(new List<string>
                        {
                            JsonConvert.SerializeObject(
                                FChangeObfuscationRecord
                            )
                        });
                        break;

                    case "trackingActivityData":
                        // The filter is stored even on a scroll request, so a later clear rebuilds
                        // with whatever the page last asked for.
                        selectedRange = Convert.ToInt32(args.FirstOrDefault(f => f.Key == "range").Value);
                        selectedType = Convert.ToInt32(args.FirstOrDefault(f => f.Key == "type").Value);

                        bool scrollInfo = Convert.ToBoolean(args.FirstOrDefault(f => f.Key == "scroll").Value);

                        // Unlike the fingerprint case, skip is always honoured here. A non-scroll
                        // request with skip 20 returns records 21 to 50, and a scroll request with
                        // skip 20 returns records 21 to 30.
                        trackingSkip = Convert.ToInt32(args.FirstOrDefault(f => f.Key == "skip").Value);
                        int dataCountToTake = initialDataCount;
                        if (scrollInfo)
                        {
                            dataCountToTake = 10;
                        }

                        List<PrivacyCore.Models.Helpers.Trackings> allTrackersData = UpdateTrackingTabDetails(trackingSkip, dataCountToTake, selectedRange, selectedType);

                        result = await cbk.ExecuteAsync(new List<string>
                        {
                            JsonConvert.SerializeObject(
                                allTrackersData
                            )
                        });
                        break;

                    case "clearTrackingData":
                    case "clearFingerprintData":
                        int nRowsAffected = 0;
                        // Both operation names share this code, so the "field" value, not the
                        // operation, picks which history DeleteHistoryRecords clears and which
                        // response branch runs.
                        string tabName = args.FirstOrDefault(f => f.Key == "field").Value.String();
                        PrivacyCore.PrivacyCore.Instance?.TrackingHelper?.DeleteHistoryRecords(100000, tabName, out nRowsAffected);

                        if (tabName == "potentialtracking")
                        {
                            // Rebuilds the first page with the stored range and type, so the page
                            // keeps its current filter after the clear.
                            var trackingData = UpdateTrackingTabDetails(0, initialDataCount, selectedRange, selectedType);
                            bool trackingToggleState2 = true;
                            trackingToggleState2 = (PrivacyCore.PrivacyCore.Instance?.TrackingHelper?.GetNTrackers(1)?.Any() == true);
                            result = await cbk.ExecuteAsync(new List<string>
                            {
                                JsonConvert.SerializeObject(
                                  new{ blockedData = GetBlockedDetails(), trackerData = trackingData, topSites = GetTopTrackingWebsites(7),trackingToggleState = trackingToggleState2})
                            });
                        }
                        else if (tabName == "fingerprintchange")
                        {
                            UpdateObfuscationRecords(0, initialDataCount);
                            // The callback runs with an empty argument list, so the page gets no
                            // data back for this tab. A field matching neither name invokes no
                            // callback, and result stays empty.
                            result = await cbk.ExecuteAsync(new List<string>());
                        }
                        break;
                    default:
                        // Unknown operations still answer through the callback, with success false
                        // and the raw inValue in the message.
                        result = await cbk.ExecuteAsync(new List<string> { JsonConvert.SerializeObject(new { success = false, response = "method not found - " + inValue }) });
                        break;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }

            // Holds the callback's response, or an empty JavascriptResponse if a cast, lookup or
            // callback threw first.
            return result;
        }

        public List<PrivacyCore.Models.Helpers.Trackings> UpdateTrackingTabDetails(int skip, int take, int range, int type)
        {
            try
            {
                // The ints are cast to the enums without range checks. GetTrackingFilterData
                // returns the whole filtered set, and paging happens here in memory. Any
                // exception, including a null PrivacyCore instance, returns null.
                var filterType = (PrivacyCore.Models.Enum.TrackingType)type;
                var filterDate = (PrivacyCore.Models.Enum.TrackingRange)range;
                var result = PrivacyCore.PrivacyCore.Instance.TrackingHelper.GetTrackingFilterData(filterDate, filterType).Skip(skip).Take(take).ToList();
                return result;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return null;
            }
        }

        public List<PrivacyCore.Models.Helpers.Obfuscations> UpdateObfuscationRecords(int skip, int take)
        {
            try
            {
                // Asks for the skip + take newest entries, then drops the first skip of them; for
                // example, skip 10 and take 10 reads 20 and keeps the last 10. If the instance or
                // TrackingHelper is null, the null-conditional chain short-circuits and null is
                // returned without an exception.
                return PrivacyCore.PrivacyCore.Instance?.TrackingHelper?.GetLastNObfuscationHistory(skip + take).Skip(skip).Take(take).ToList();
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return null;
            }

        }

        public List<TopTrackingWebsites> GetTopTrackingWebsites(int count)
        {
            try
            {
                // Window for the ranking runs from midnight on the 1st of the current month.
                // Example: the 3rd at 06:00 gives 2 days 6 hours, or 3240 minutes.
                DateTime now = DateTime.Now;
                DateTime startOfMonth = new DateTime(now.Year, now.Month, 1);
                int minutesSinceStartOfMonth = (int)(now - startOfMonth).TotalMinutes;
                var data = PrivacyCore.PrivacyCore.Instance.TrackingHelper.GetTrackersMinutesBefore(minutesSinceStartOfMonth);
                int lastIndex = 0;
                var allHosts = new List<string>();
                foreach (var tracker in data)
                {
                    try
                    {
                        var site = tracker?.Source;
                        site = !site.ToLower().Contains("http") && !site.Contains("https") ? "http://" + site : site;
                        Uri myUri = new Uri(site);
                        // Each tracker's Source is overwritten in place with the domain, and that
                        // domain is the grouping key below.
                        tracker.Source = PrivacyCore.Helper.GetDomain.GetDomainFromUrl(myUri);
                    }
                    catch (Exception ex)
                    {
                        PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Warn(ex);
                        tracker.Source = (string.IsNullOrEmpty(tracker?.Source) ? string.Empty : tracker?.Source?.ToLower())?.Replace("https://", "").Replace("http://", "").Replace("www.", "");
                        tracker.Source = (tracker?.Source?.IndexOf("/") > 0) ? tracker?.Source?.Substring(0, tracker.Source.IndexOf("/")) : tracker?.Source;// basically split to get domain from any api call
                        tracker.Source = (tracker?.Source?.IndexOf("?") > 0) ? tracker?.Source?.Substring(0, tracker.Source.IndexOf("?")) : tracker?.Source;
                        // Keeps only the last two dot-separated labels, so "cdn.tracker.net"
                        // becomes "tracker.net". A name with no dot is left as it is.
                        if (tracker?.Source?.Split(new[] { '.' })?.Length > 1)// www.google.com --> google.com
                        {
                            lastIndex = Convert.ToInt32(tracker.Source.Split(new[] { '.' })?.Length);
                            var url1 = tracker.Source.Split(new[] { '.' });
                            tracker.Source = string.Concat(url1[lastIndex - 2], ".", url1[lastIndex - 1]);
                        }
                    }

                    // Every tracker adds exactly one entry, even an empty string, so the group
                    // size is the number of tracking events per domain.
                    allHosts?.Add(tracker.Source);
                }

                // Ranks domains by event count, highest first, with ties broken alphabetically,
                // then keeps the first count domains.
                var result = allHosts?.GroupBy(site => site).Select(group => new TopTrackingWebsites()
                {
                    TrackingCount = group.Count(),
                    SiteName = group.Key
                })?.OrderByDescending(o => o.TrackingCount)?.ThenBy(o => o.SiteName)?.Take(count)?.ToList();

                // Percentages are relative to the top domain, not to the total, and integer
                // division truncates. Example: top count 40 and second 25 gives 2500 / 40 = 62. An
                // empty list skips the loop.
                for (int i = 0; i < result.Count; i++)
                {
                    if (i == 0)
                    {
                        result[i].TrackingPercentage = 100;
                    }
                    else
                    {
                        result[i].TrackingPercentage = ((result[i].TrackingCount * 100) / result[0].TrackingCount);
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Builds an anonymous object with blocked-attempt counters read from config and two graph
        /// series. If any step throws, the whole object is null, and "load" then sends blockedData
        /// as null.
        /// </summary>
        public object GetBlockedDetails()
        {
            try
            {
                //--------------------------------------------monthly details-------------------------
                var sixMonthsJson = PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(ConfigKey.LastSixMonthsData).String();
                var monthlyTotal = PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(ConfigKey.TrackingAttemptsBlocked_Month).ToInt();
                GraphData sixMonths = new GraphData();

                // When no six-month JSON is stored yet, UpdateLastSixMonthsData is asked to build
                // it from the monthly total, and config is read again. If it is still empty,
                // sixMonths stays a new, empty GraphData.
                if (sixMonthsJson.NullOrWhitespace())
                {
                    PrivacyCore.PrivacyCore.Instance.TrackingHelper.UpdateLastSixMonthsData(monthlyTotal, false);
                    sixMonthsJson = PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(ConfigKey.LastSixMonthsData).String();
                    if (!sixMonthsJson.NullOrWhitespace())
                    {
                        sixMonths = JsonConvert.DeserializeObject<GraphData>(sixMonthsJson);
                    }
                }
                else
                {
                    sixMonths = JsonConvert.DeserializeObject<GraphData>(sixMonthsJson);

                }

                //--------------------------------------------daily details-------------------------
                var sixDaysJson = PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(ConfigKey.LastSixDaysData).String();
                var todayTotal = PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(ConfigKey.TrackingAttemptsBlocked_Today).ToInt();
                GraphData sixDays = new GraphData();

                // Same build-then-reread sequence as the monthly series, using today's total and
                // the six-day key.
                if (sixDaysJson.NullOrWhitespace())
                {
                    PrivacyCore.PrivacyCore.Instance.TrackingHelper.UpdateLastSixDaysData(todayTotal, false);
                    sixDaysJson = PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(ConfigKey.LastSixDaysData).String();
                    if (!sixDaysJson.NullOrWhitespace())
                    {
                        sixDays = JsonConvert.DeserializeObject<GraphData>(sixDaysJson);
                    }
                }
                else
                {
                    sixDays = JsonConvert.DeserializeObject<GraphData>(sixDaysJson);
                    // Only stored data is relabelled. A seventh label stored as "today" is
                    // replaced by the lowercase en-US weekday abbreviation, such as "mon". Fewer
                    // than seven labels throws here, so the method returns null.
                    if (sixDays.Label[6].ToLower() == "today")
                    {
                        sixDays.Label[6] = DateTime.Now.ToString("ddd", new CultureInfo("en-us")).ToLower();
                    }
                }

                return new
                {
                    today = todayTotal,
                    month = monthlyTotal,
                    total = PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(ConfigKey.TrackingAttemptsBlocked_Total).ToInt(),
                    week = PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(ConfigKey.TrackingAttemptsBlocked_Week).ToInt(),
                    year = PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(ConfigKey.TrackingAttemptsBlocked_Year).ToInt(),
                    yesterday = PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(ConfigKey.TrackingAttemptsBlocked_Yesterday).ToInt(),

                    monthlyData = sixMonths?.ScoreDetails.Select(x => x.Score).ToArray(),
                    monthlyDataLabel = sixMonths?.Label,
                    dailyData = sixDays?.ScoreDetails?.Select(x => x.Score)?.ToArray(),
                    dailyDataLabel = sixDays?.Label,
                };
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return null;
            }
        }
    }
}
