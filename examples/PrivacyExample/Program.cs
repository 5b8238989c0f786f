using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using PrivacyCore.Models;
using PrivacyCore.Models.Enum;
using PrivacySDK.Lic;
using PrivacySDK.Lic.Alpha;
using PrivacySDK.Models.Enum;

namespace PrivacyExample
{
    /// <summary>
    /// Initializes PrivacyCore for the MIDALIN edition on a data root (the first argument, else
    /// LOCALAPPDATA) and runs the PrivacySDK jobs, printing each result.
    /// </summary>
    internal static class Program
    {
        private static void Print(string job, object result)
        {
            Console.WriteLine($"{job,-34} {(result is string ? result : JsonConvert.SerializeObject(result))}");
        }

        private static int Main(string[] args)
        {
            if (args.Length > 0)
            {
                // The code reads the data root under both names (Mono's are case-sensitive).
                Environment.SetEnvironmentVariable("LOCALAPPDATA", Path.GetFullPath(args[0]));
                Environment.SetEnvironmentVariable("localappdata", Path.GetFullPath(args[0]));
            }
            Console.WriteLine("data root: " + Environment.GetEnvironmentVariable("LOCALAPPDATA"));

            var core = PrivacyCore.PrivacyCore.Instance;
            core.InitializeProduct(Products.MIDALINAntiTrack);
            var sdk = PrivacySDK.PrivacySDK.Instance;

            // Browsers
            Print("installed browsers", string.Join(", ", PrivacySDK.PrivacySDK.BrowserDetails.Select(b => b.BrowserStr)));

            // Cookies (clearing only touches Chrome, whose profile is under the data root)
            Print("cookie counts", sdk.BrowserCookieHelper.GetCookieCount());
            Print("Chrome cookies cleared", sdk.BrowserCookieHelper.ClearSelectedContent(new List<BrowserAttribute> { BrowserAttribute.HTTPCookies },
                Browsers.GoogleChrome, new CookieClearingSettings { IsHttpCookies = true }, false));
            Print("Chrome scheduled clearing", sdk.BrowserCookieHelper.ClearCookiesOnScheduler("chrome.exe"));

            // Fingerprint
            Print("Chrome fingerprint obfuscated", sdk.BrowserExtensionHelper.ObfuscateChromeFingerprint());
            Print("obfuscation avatar", core.ConfigHelper.GetValue("TrackignDetailsGoogleChrome"));
            Print("Chrome fingerprint restored", sdk.BrowserExtensionHelper.ChromeRestoreToDefault());

            // Extensions
            string chromeId = core.BrowserHelper.GetBrowserExtensionId(Browsers.GoogleChrome);
            string firefoxId = core.BrowserHelper.GetBrowserExtensionId(Browsers.MozillaFirefox);
            Print("Chrome extension installed/enabled", new[] { sdk.BrowserExtensionHelper.IsChromeExtensionInstalled(chromeId), sdk.BrowserExtensionHelper.IsChromeExtensionEnabled(chromeId) });
            Print("Firefox extension installed/enabled", new[] { sdk.BrowserExtensionHelper.IsFirefoxExtensionInstalled(firefoxId), sdk.BrowserExtensionHelper.IsFirefoxExtensionEnabled(firefoxId) });

            // Filter process
            Print("filter started", sdk.ProcessHelper.StartFilter());
            Print("filter asked to stop", sdk.ProcessHelper.StopFilter());

            // Privacy score
            Print("privacy score", sdk.GetPrivacyScore(false));

            // Licence
            Print("Alpha licence client", AlphaHelper.Initialize(new lilNET.EventRouting()));
            License license = LicenseHelper.GetAVGAntiTrackLicense();
            Print("licence", $"{license}, {LicenseHelper.DaysLeft} days left");
            License updated = license;
            Print("activation (ElecKey)", LicenseHelper.ActivateAntiTrackLicense("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY", license, ref updated));
            Print("activation (Alpha wallet key)", $"{AlphaHelper.ActivateWalletKey("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY", "", "", out uint error)}, error {error}");

            // Update check
            int mode = -1;
            var done = new ManualResetEventSlim();
            var status = LicenseHelper.Uc.OpenUpdateSrv((type, m, parameter) => { if (m != 0) { mode = m; done.Set(); } });
            done.Wait(5000);
            LicenseHelper.Uc.CloseUpdateSrv();
            Print("update check", $"opened {status.ErrorStatus} ({status.ErrorMessage}), result mode {mode} (1 = up to date)");
            return 0;
        }
    }
}
