using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using PrivacyCore.Helper;
using PrivacyCore.Models;
using PrivacyCore.Models.Enum;
using PrivacySDK.Lic;
using PrivacySDK.Lic.Alpha;
using PrivacySDK.Models.Enum;
using Program.Tests;
using Xunit;
using License = PrivacyCore.Models.Enum.License;

namespace PrivacySDK.Tests
{
    [Collection("PrivacySDK")]
    public class SdkJobTests
    {
        private static PrivacyCore.PrivacyCore Core => PrivacyCore.PrivacyCore.Instance;
        private static PrivacySDK Sdk => PrivacySDK.Instance;

        private static string ChromeCookies => Path.Combine(SdkFixture.DataRoot, "Google", "Chrome", "User Data", "Default", "Cookies");
        private static string FirefoxProfile => Path.Combine(SdkFixture.Roaming, "Mozilla", "firefox", "Profiles", "abc.default");

        private static object Sql(string db, string sql)
        {
            using (var conn = new SQLiteConnection("Data Source=" + db))
            {
                conn.Open();
                return new SQLiteCommand(sql, conn).ExecuteScalar();
            }
        }

        private static void CookieDb(string path, string table, string column, params string[] hosts)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Delete(path);
            Sql(path, $"CREATE TABLE {table} ({column} TEXT)");
            foreach (string host in hosts)
                Sql(path, $"INSERT INTO {table} VALUES ('{host}')");
        }

        private static void FirefoxProfiles()
        {
            Directory.CreateDirectory(FirefoxProfile);
            File.WriteAllText(Path.Combine(SdkFixture.Roaming, "Mozilla", "firefox", "profiles.ini"),
                "[General]\nStartWithLastProfile=1\n\n[Profile0]\nName=default\nIsRelative=1\nPath=Profiles/abc.default\nDefault=1\n");
        }

        [Fact]
        public void CookieCountsSkipTheDefaultWhitelist()
        {
            File.WriteAllText(Core.GetDefaultCookieWhitelistPath(), "google.com\n");
            CookieDb(ChromeCookies, "cookies", "host_key", ".ads.example.com", ".google.com", "tracker.example.net");
            FirefoxProfiles();
            CookieDb(Path.Combine(FirefoxProfile, "cookies.sqlite"), "moz_cookies", "host", ".ads.example.com", "accounts.google.com");

            var counts = Sdk.BrowserCookieHelper.GetCookieCount();

            Assert.Equal((2, 1, 3), (counts.GoogleChrome, counts.MozillaFirefox, counts.TotalCookies));
        }

        [Fact]
        public void ClearingChromeCookiesKeepsAWhitelistedDomain()
        {
            File.WriteAllText(Core.GetDefaultCookieWhitelistPath(), "");
            CookieDb(ChromeCookies, "cookies", "host_key", ".keep.example.org", ".ads.example.com", "tracker.example.net");
            Core.WhitelistHelper.AddCookieWhitelistEntry("keep.example.org", out bool added);

            int cleared = Sdk.BrowserCookieHelper.ClearSelectedContent(new List<BrowserAttribute> { BrowserAttribute.HTTPCookies },
                Browsers.GoogleChrome, new CookieClearingSettings { IsHttpCookies = true }, false);

            Assert.True(added);
            Assert.Equal(2, cleared);
            Assert.Equal(".keep.example.org", Sql(ChromeCookies, "SELECT group_concat(host_key) FROM cookies"));
        }

        [Fact]
        public void ChromeIsNotClearedWhileItRuns()
        {
            CookieDb(ChromeCookies, "cookies", "host_key", ".ads.example.com");
            string chrome = Path.Combine(SdkFixture.Bin, "running", "chrome.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(chrome));
            File.Copy("/bin/sleep", chrome, true);
            Process.Start("chmod", $"+x \"{chrome}\"").WaitForExit();
            Process running = Process.Start(chrome, "30");
            try
            {
                Thread.Sleep(200);
                Assert.False(Sdk.BrowserCookieHelper.ClearBrowserHistoryAndStoredData(new List<BrowserAttribute> { BrowserAttribute.HTTPCookies }, "chrome.exe"));
                Assert.Equal(1L, Sql(ChromeCookies, "SELECT COUNT(*) FROM cookies"));
            }
            finally
            {
                running.Kill();
            }
        }

        [Fact]
        public void ChromeFingerprintIsObfuscatedThenRestored()
        {
            string db = Core.GetDBPath().Replace('\\', '/');
            Sql(db, "DELETE FROM UA_Intercept");

            Assert.True(Sdk.BrowserExtensionHelper.ObfuscateChromeFingerprint());
            Assert.Matches("^[A-Za-z0-9]{8}-[0-9]+$", (string)Sql(db, "SELECT UAToken FROM UA_Intercept WHERE BrowserFor = 'GoogleChrome' AND RestoreDefault = 0"));
            Assert.Matches("^[1-9](,[1-9])*$", (string)Sql(db, "SELECT PluginIds FROM UA_Intercept WHERE BrowserFor = 'GoogleChrome'"));
            var record = Core.TrackingHelper.GetLastNObfuscationHistory(1).Single();
            Assert.Equal("GoogleChrome", record.BrowserFor);
            Assert.Contains($"\"AvatarName\":\"{record.AvatarName}\"", Core.ConfigHelper.GetValue("TrackignDetailsGoogleChrome"));

            Assert.True(Sdk.BrowserExtensionHelper.ChromeRestoreToDefault());
            Assert.Equal("", Sql(db, "SELECT UAToken || PluginIds FROM UA_Intercept WHERE BrowserFor = 'GoogleChrome' AND RestoreDefault = 1"));
        }

        [Fact]
        public void FirefoxExtensionIsInstalledByCopyAndReadAsEnabled()
        {
            const string id = "tracker-guard@example.org.xpi";
            FirefoxProfiles();
            string xpi = Path.Combine(SdkFixture.Bin, id);
            File.WriteAllText(xpi, "xpi");
            var ext = Sdk.BrowserExtensionHelper;

            Assert.False(ext.IsFirefoxExtensionInstalled(id));
            Assert.True(ext.InstallFirefoxExtensionByCopyXPI(xpi));
            Assert.True(ext.IsFirefoxExtensionInstalled(id));

            string json = Path.Combine(FirefoxProfile, "extensions.json");
            File.WriteAllText(json, "{\"addons\":[{\"id\":\"tracker-guard@example.org\",\"active\":false}]}");
            Assert.False(ext.IsFirefoxExtensionEnabled(id));
            File.WriteAllText(json, "{\"addons\":[{\"id\":\"tracker-guard@example.org\",\"active\":true}]}");
            Assert.True(ext.IsFirefoxExtensionEnabled(id));
        }

        [Fact]
        public void FilterProgramIsStartedAndAskedToStop()
        {
            string filter = Path.Combine(SdkFixture.Bin, "filter.sh");
            string started = Path.Combine(SdkFixture.Bin, "filter.started");
            File.WriteAllText(filter, $"#!/bin/sh\necho \"$$ $*\" > '{started}'\nexec sleep 60\n");
            Process.Start("chmod", $"+x \"{filter}\"").WaitForExit();
            Core.RegistryHelper.SaveHKLMKeyValue("MIDALINAntiTrackFilter", "\"" + filter + "\"");
            var stopEvent = new EventWaitHandle(false, EventResetMode.ManualReset, Core.GetEventWaitForNFClose());
            stopEvent.Reset();

            Assert.True(Sdk.ProcessHelper.StartFilter());
            for (int i = 0; i < 50 && !File.Exists(started); i++) Thread.Sleep(100);
            string[] line = File.ReadAllText(started).Trim().Split(new[] { ' ' }, 2);
            try
            {
                Assert.Equal("--pn=MIDALINAntiTrack --test=false", line[1]);
                Assert.True(Sdk.ProcessHelper.StopFilter());
                // The stop request is the named event the filter waits on.
                Assert.True(stopEvent.WaitOne(0));
            }
            finally
            {
                Process.GetProcessById(int.Parse(line[0])).Kill();
            }
        }

        [Fact]
        public void PrivacyScoreRisesWhenChromeIsProtected()
        {
            // A fresh install's database as Schema.sql makes it, with Internet Explorer installed too.
            string db = Core.GetDBPath().Replace('\\', '/');
            File.Delete(db);
            TestData.CreateDatabase(db);
            TestData.AddInstallerColumns();
            const string ie = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\iexplore.exe";
            Registry.LocalMachine.CreateSubKey(ie).SetValue("", typeof(SdkJobTests).Assembly.Location);
            try
            {
                var cfg = Core.ConfigHelper;
                foreach (string key in new[] { Constants.ConfigKey.CookieClearIntervalCH, Constants.ConfigKey.CookieClearIntervalFF, Constants.ConfigKey.CookieClearIntervalIE })
                    cfg.UpdateValueByKey(key, "1");
                Core.RegistryHelper.SaveHKCUKeyValue("PrivacyScore", "");
                int? unprotected = Sdk.GetPrivacyScore(false);
                Assert.Equal(unprotected.String(), Core.RegistryHelper.GetHKCUKeyValue("PrivacyScore").String());

                cfg.UpdateValueByKey(Constants.ConfigKey.GlobalFGChangesCH, "true");
                int? protectedChrome = Sdk.GetPrivacyScore(false);

                // Chrome's own 10 points, and 10 for each of the two browsers not installed.
                Assert.Equal(unprotected + 30, protectedChrome);
                Assert.Equal(protectedChrome.String(), Core.RegistryHelper.GetHKCUKeyValue("PrivacyScore").String());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(ie, false);
            }
        }

        [Fact]
        public void LicenceIsTrialForAMonthFromInstallThenUnlicensed()
        {
            var reg = Core.RegistryHelper;
            reg.SaveHKCUKeyValue("isFreemiumAvailable", "true");
            Core.ConfigHelper.UpdateValueByKey(Constants.ConfigKey.HasSeenHowTo, "true");

            reg.SaveHKCUKeyValue(IPMConfig.epochAtInstall, $"{(long)DateTime.Now.AddDays(-10).LocalToEpochNoNull()}");
            Assert.Equal(License.Trial, LicenseHelper.GetAVGAntiTrackLicense());
            Assert.InRange(LicenseHelper.DaysLeft, 18, 22);

            reg.SaveHKCUKeyValue(IPMConfig.epochAtInstall, $"{(long)DateTime.Now.AddDays(-40).LocalToEpochNoNull()}");
            Assert.Equal(License.Unknown, LicenseHelper.GetAVGAntiTrackLicense());
            Assert.Equal("2", reg.GetHKCUKeyValue("p_atlst").String());
        }

        [Fact]
        public void ActivationIsRefusedByTheLicenceServers()
        {
            License updated = License.Trial;
            Assert.Equal("activation_key_not_found", LicenseHelper.ActivateAntiTrackLicense("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY", License.Trial, ref updated));

            AlphaHelper.Initialize(new lilNET.EventRouting());
            Assert.False(AlphaHelper.ActivateWalletKey("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY", "", "", out uint error));
            Assert.Equal(101u, error);
            Assert.False(AlphaHelper.AlphaMigrated);
        }
    }
}
