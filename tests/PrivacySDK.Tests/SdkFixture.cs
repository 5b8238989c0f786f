using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using PrivacyCore.Models.Enum;
using Xunit;

namespace PrivacySDK.Tests
{
    /// <summary>
    /// Once per test process: a fresh data root (LOCALAPPDATA, and its Roaming folder as Mono's
    /// ApplicationData), HKLM kept under it, the product's HKCU key cleared, Chrome and Firefox
    /// registered in App Paths, the database from Schema.sql, then PrivacyCore.Instance.InitializeProduct(MIDALINAntiTrack).
    /// </summary>
    public class SdkFixture : IDisposable
    {
        public static readonly string DataRoot = Path.Combine(Path.GetTempPath(), "privacysdk-" + Guid.NewGuid().ToString("N"));
        public static string AppRoot => Path.Combine(DataRoot, "MIDALINAntiTrack");
        public static string Roaming => Path.Combine(DataRoot, "Roaming");
        public static string Bin => Path.Combine(DataRoot, "bin");
        public const string HklmProduct = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\MIDALINAntiTrack";
        public const string HkcuProduct = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\MIDALINTimenVersion";

        public SdkFixture()
        {
            Environment.SetEnvironmentVariable("LOCALAPPDATA", DataRoot);
            Environment.SetEnvironmentVariable("localappdata", DataRoot);
            Environment.SetEnvironmentVariable("appdata", Roaming);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Roaming);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(DataRoot, "registry"));
            Registry.CurrentUser.DeleteSubKeyTree(HkcuProduct, false);
            Directory.CreateDirectory(Path.Combine(AppRoot, "MIDALINAntiTrackFiles"));
            Directory.CreateDirectory(Path.Combine(AppRoot, "Data"));
            Directory.CreateDirectory(Bin);

            foreach (string browser in new[] { "chrome", "firefox" })
            {
                string exe = Path.Combine(Bin, browser + ".exe");
                File.Copy(typeof(SdkFixture).Assembly.Location, exe);
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + browser + ".exe").SetValue("", exe);
            }
            // Network time and the internet probe point at this machine, where nothing answers.
            RegistryKey config = Registry.LocalMachine.CreateSubKey(HklmProduct + @"\Config");
            config.SetValue("TimeServer", "127.0.0.1");
            config.SetValue("InternetProbeUri", "http://127.0.0.1:9/");

            CreateDatabase();
            var core = PrivacyCore.PrivacyCore.Instance;
            core.InitializeProduct(Products.MIDALINAntiTrack);
            var cfg = core.ConfigHelper;
            // The columns the installer helper adds to the new database.
            cfg.CreateFieldIfNotExists("UA_Intercept", "BrowserFor", "NVARCHAR(32)", true, string.Empty);
            cfg.CreateFieldIfNotExists("EllaLioEntries", "IsBlocked", "BIT", false, "1");
            cfg.CreateFieldIfNotExists("EllaLioEntries", "Category", "NVARCHAR(64)", false, "'generic'");
            cfg.CreateFieldIfNotExists("EllaLioEntries", "BrowserFor", "NVARCHAR(32)", true, string.Empty);
            cfg.CreateFieldIfNotExists("EllaLioEntries", "TrackingScore", "NVARCHAR(32)", true, string.Empty);
            cfg.CreateFieldIfNotExists("EllaLioEntries", "AvatarId", "INT", false, "-1");
            cfg.CreateFieldIfNotExists("EllaLioEntries", "AvatarName", "nvarchar(256)", false, "-999");
            cfg.CreateFieldIfNotExists("EllaLioEntries", "TrackersLost", "INT", false, "-1");
        }

        public void Dispose()
        {
            try { Directory.Delete(DataRoot, true); } catch (IOException) { }
        }

        private static void CreateDatabase()
        {
            string db = Path.Combine(AppRoot, "Data", "MyTestSQLCompactDB.sdf");
            string schema = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", "Schema.sql");
            using (var sqlite = Process.Start(new ProcessStartInfo("sqlite3", $"\"{db}\" \".read '{schema}'\"") { UseShellExecute = false }))
            {
                sqlite.WaitForExit();
                if (sqlite.ExitCode != 0)
                    throw new InvalidOperationException("sqlite3 could not create " + db);
            }
        }
    }

    [CollectionDefinition("PrivacySDK")]
    public class SdkCollection : ICollectionFixture<SdkFixture>
    {
    }
}
