using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Program.Tests
{
    /// <summary>
    /// Test set-up shared by the test projects: the database made from the shipped schema as
    /// README's install step makes it, the columns the installer helper adds, and network
    /// settings that point at this machine.
    /// </summary>
    public static class TestData
    {
        /// <summary>
        /// Creates the database file from Database/Schema.sql (beside PrivacyCore.dll) with sqlite3.
        /// </summary>
        public static void CreateDatabase(string db)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(db));
            string schema = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", "Schema.sql");
            using (var sqlite = Process.Start(new ProcessStartInfo("sqlite3", $"\"{db}\" \".read '{schema}'\"") { UseShellExecute = false }))
            {
                sqlite.WaitForExit();
                if (sqlite.ExitCode != 0)
                    throw new InvalidOperationException("sqlite3 could not create " + db);
            }
        }

        /// <summary>
        /// Network time and the internet probe point at this machine, where nothing answers.
        /// </summary>
        public static void PointNetworkAtThisMachine()
        {
            RegistryKey config = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\MIDALINAntiTrack\Config");
            config.SetValue("TimeServer", "127.0.0.1");
            config.SetValue("InternetProbeUri", "http://127.0.0.1:9/");
        }

        /// <summary>
        /// The columns the installer helper (EnsureDBEntriesHelper) adds to the new database.
        /// </summary>
        public static void AddInstallerColumns()
        {
            var config = PrivacyCore.PrivacyCore.Instance.ConfigHelper;
            config.CreateFieldIfNotExists("UA_Intercept", "BrowserFor", "NVARCHAR(32)", true, string.Empty);
            config.CreateFieldIfNotExists("EllaLioEntries", "IsBlocked", "BIT", false, "1");
            config.CreateFieldIfNotExists("EllaLioEntries", "Category", "NVARCHAR(64)", false, "'generic'");
            config.CreateFieldIfNotExists("EllaLioEntries", "BrowserFor", "NVARCHAR(32)", true, string.Empty);
            config.CreateFieldIfNotExists("EllaLioEntries", "TrackingScore", "NVARCHAR(32)", true, string.Empty);
            config.CreateFieldIfNotExists("EllaLioEntries", "AvatarId", "INT", false, "-1");
            config.CreateFieldIfNotExists("EllaLioEntries", "AvatarName", "nvarchar(256)", false, "-999");
            config.CreateFieldIfNotExists("EllaLioEntries", "TrackersLost", "INT", false, "-1");
        }
    }
}
