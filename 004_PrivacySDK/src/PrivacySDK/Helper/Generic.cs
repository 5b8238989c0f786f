/*
 * Computes a privacy score from the installed browsers and the stored configuration, saves it to
 * the current user's registry and returns it. The method first resets the per-browser settings of
 * browsers that are not installed, then reads all per-browser settings in one batch, so those
 * reads already see the resets. From a base of up to 100 points it subtracts penalties for missing
 * access-tag changes, cookie-clear schedules and whitelisted cookies, raises anything below zero
 * to zero, and stores the result. Any exception is logged and gives 0 without writing to the
 * registry.
 */
using PrivacyCore;
using PrivacyCore.Helper;
using PrivacyCore.Models;
using PrivacyCore.Models.Enum;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace PrivacySDK.Helper
{
    [ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
    [Guid("235E3B3C-2AE3-4A43-9A04-5244A6F5DE4A")]
    public class Generic
    {
        Products Product;
        public Generic(Products product)
        {
            Product = product;
        }

        public int? GetPrivacyScore(bool isElite)
        {
            try
            {
                // Points are added and then subtracted as penalties; with NetFilter changes on, at
                // least one browser found and no deductions, the total is 100.
                int? score = 0;

                // A missing config helper converts to false, so there is no bonus and no exception.
                // The setting's row comes with the database (Schema.sql).
                if (Convert.ToBoolean(PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(Constants.ConfigKey.GlobalFGChangesNetFilter)))
                {
                    score += 20;
                }

                var browsers = PrivacyCore.PrivacyCore.Instance.BrowserHelper.GetBrowsers(out BrowserDetails defaultBrowser);
                // Each flag is true only when the list is non-null and contains that browser, so a
                // null list makes all five flags false.
                var isChrome = browsers?.Any(a => a.Browser == Browsers.GoogleChrome) == true;
                var isFirefox = browsers?.Any(a => a.Browser == Browsers.MozillaFirefox) == true;
                var isOpera = browsers?.Any(a => a.Browser == Browsers.Opera) == true;
                var isIE = browsers?.Any(a => a.Browser == Browsers.InternetExplorer) == true;
                var isEdge = browsers?.Any(a => a.Browser == Browsers.MicrosoftEdge) == true;

                // Reset pref cache-clear interval & access-tag changes
                if(isChrome == false)
                {
                    // Resetting before the batch read below means an absent browser always reads
                    // as having no access-tag changes and a zero interval. As a result, the later
                    // checks that combine all five browsers depend only on the installed ones.
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(Constants.ConfigKey.GlobalFGChangesCH, "false");
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(Constants.ConfigKey.CookieClearIntervalCH, "0");
                }
                if(isFirefox == false)
                {
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(Constants.ConfigKey.GlobalFGChangesFF, "false");
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(Constants.ConfigKey.CookieClearIntervalFF, "0");
                }
                if(isOpera == false)
                {
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(Constants.ConfigKey.GlobalFGChangesOPERA, "false");
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(Constants.ConfigKey.CookieClearIntervalOpera, "0");
                }
                if(isIE == false)
                {
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(Constants.ConfigKey.GlobalFGChangesIE, "false");
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(Constants.ConfigKey.CookieClearIntervalIE, "0");
                }
                if(isEdge == false)
                {
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(Constants.ConfigKey.GlobalFGChangesEDGE, "false");
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(Constants.ConfigKey.CookieClearIntervalEdge, "0");
                }

                var configKeys = new[] { Constants.ConfigKey.GlobalFGChangesIE, Constants.ConfigKey.GlobalFGChangesFF, Constants.ConfigKey.GlobalFGChangesCH, Constants.ConfigKey.GlobalFGChangesOPERA, Constants.ConfigKey.GlobalFGChangesEDGE, Constants.ConfigKey.CookieClearIntervalCH, Constants.ConfigKey.CookieClearIntervalOpera, Constants.ConfigKey.CookieClearIntervalFF, Constants.ConfigKey.CookieClearIntervalIE, Constants.ConfigKey.CookieClearIntervalEdge };
                // Unlike the calls above, this line has no null-conditionals, so a missing core or
                // config helper throws here and the method returns 0 through the catch. A stored
                // value that cannot be converted later on also ends up in the catch.
                var configValues = PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValues(configKeys);


                // Score - Global - Cache/Cookie/Privacy-Tags
                if (browsers?.Any() == true) { score = score + 80; }
                // Each installed browser without its access-tag changes costs 10 points.
                if (isChrome == true && Convert.ToBoolean(configValues[Constants.ConfigKey.GlobalFGChangesCH]) == false)
                {
                    score = score - 10;
                }
                if (isFirefox == true && Convert.ToBoolean(configValues[Constants.ConfigKey.GlobalFGChangesFF]) == false)
                {
                    score = score - 10;
                }
                if (isOpera == true && Convert.ToBoolean(configValues[Constants.ConfigKey.GlobalFGChangesOPERA]) == false)
                {
                    score = score - 10;
                }
                if (isIE == true && Convert.ToBoolean(configValues[Constants.ConfigKey.GlobalFGChangesIE]) == false)
                {
                    score = score - 10;
                }
                if (isEdge == true && Convert.ToBoolean(configValues[Constants.ConfigKey.GlobalFGChangesEDGE]) == false)
                {
                    score = score - 10;
                }

                // Clear mechanism - access tags
                bool isAnyAccessTagUsed = Convert.ToBoolean(configValues[Constants.ConfigKey.GlobalFGChangesCH])
                || Convert.ToBoolean(configValues[Constants.ConfigKey.GlobalFGChangesFF])
                || Convert.ToBoolean(configValues[Constants.ConfigKey.GlobalFGChangesOPERA])
                || Convert.ToBoolean(configValues[Constants.ConfigKey.GlobalFGChangesIE])
                || Convert.ToBoolean(configValues[Constants.ConfigKey.GlobalFGChangesEDGE]);
                // Because absent browsers were reset to false, this holds only when no installed
                // browser has access-tag changes; each absent browser then also costs 10, so all
                // five browsers are penalised. Example: with only Chrome installed and its flag
                // off, the score is 80 - 10 - 40 = 30, plus 20 if NetFilter changes are on.
                if (isAnyAccessTagUsed == false)
                {
                    if (isChrome == false) { score = score - 10; }
                    if (isFirefox == false) { score = score - 10; }
                    if (isOpera == false) { score = score - 10; }
                    if (isIE == false) { score = score - 10; }
                    if (isEdge == false) { score = score - 10; }
                }

                // Score - Scheduler - Auto-clear
                if (isChrome == true) { score = score - PrivacyCore.PrivacyCore.Instance.GetCookieSchedulerScore(configValues[Constants.ConfigKey.CookieClearIntervalCH]); }
                // Each installed browser loses whatever the core's scheduler scoring returns for
                // its cookie-clear interval; that scoring decides how an interval maps to points.
                if (isOpera == true) { score = score - PrivacyCore.PrivacyCore.Instance.GetCookieSchedulerScore(configValues[Constants.ConfigKey.CookieClearIntervalOpera]); }
                if (isFirefox == true) { score = score - PrivacyCore.PrivacyCore.Instance.GetCookieSchedulerScore(configValues[Constants.ConfigKey.CookieClearIntervalFF]); }
                if (isIE == true) { score = score - PrivacyCore.PrivacyCore.Instance.GetCookieSchedulerScore(configValues[Constants.ConfigKey.CookieClearIntervalIE]); }
                if (isEdge == true) { score = score - PrivacyCore.PrivacyCore.Instance.GetCookieSchedulerScore(configValues[Constants.ConfigKey.CookieClearIntervalEdge]); }

                // Clear mechanism - Auto-clear
                bool isAllTimeZero = Convert.ToInt32(configValues[Constants.ConfigKey.CookieClearIntervalCH]) == 0
                    && Convert.ToInt32(configValues[Constants.ConfigKey.CookieClearIntervalOpera]) == 0
                    && Convert.ToInt32(configValues[Constants.ConfigKey.CookieClearIntervalFF]) == 0
                    && Convert.ToInt32(configValues[Constants.ConfigKey.CookieClearIntervalIE]) == 0
                    && Convert.ToInt32(configValues[Constants.ConfigKey.CookieClearIntervalEdge]) == 0;
                // As with the flags, absent browsers read 0, so this holds only when no installed
                // browser has a nonzero interval; each absent browser then costs 6 points.
                if (isAllTimeZero == true)
                {
                    if (isChrome == false) { score = score - 6; }
                    if (isOpera == false) { score = score - 6; }
                    if (isFirefox == false) { score = score - 6; }
                    if (isIE == false) { score = score - 6; }
                    if (isEdge == false) { score = score - 6; }
                }

                var cookies = PrivacyCore.PrivacyCore.Instance?.WhitelistHelper?.GetCookieWhitelistFromFile();
                // More than five whitelisted cookies cost a flat 10 points, so the whitelist
                // penalty never exceeds 10.
                if(cookies != null && cookies.Length > 5)
                {
                    score = score - 10;
                }
                else
                {
                    // Zero to five entries cost 2 points each, so three entries cost 6, and a
                    // missing helper or a null list costs nothing.
                    score = score - ((cookies?.Length ?? 0) * 2);
                }

                // Only a floor is applied here, with no upper clamp, so the registry and the
                // caller see exactly the same value.
                if (score < 0) { score = 0; }

                // The score is stored as a string under the current user's hive before the method
                // returns. The catch path returns 0 without this write, so the stored value keeps
                // the last successful score.
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(key: "PrivacyScore", value: score.String());

                return score;
            }
            catch (Exception ex)
            {
                // Logging uses null-conditionals, so a missing core, log helper or logger does not
                // throw a second exception from inside the catch.
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return 0;
            }
        }
    }
}
