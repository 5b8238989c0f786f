using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using PrivacyCore.Models.Enum;
using Xunit;

namespace PrivacyCore.Tests
{
    /// <summary>
    /// Once per test process: a fresh data root as LOCALAPPDATA, HKLM kept under it, the folders
    /// the installer makes, the database, then PrivacyCore.Instance.InitializeProduct(MIDALINAntiTrack).
    /// </summary>
    public class CoreFixture : IDisposable
    {
        public static readonly string DataRoot = Path.Combine(Path.GetTempPath(), "privacycore-" + Guid.NewGuid().ToString("N"));

        /// <summary>The edition folder under the data root.</summary>
        public static string AppRoot => Path.Combine(DataRoot, "MIDALINAntiTrack");

        public CoreFixture()
        {
            Environment.SetEnvironmentVariable("LOCALAPPDATA", DataRoot);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(DataRoot, "registry"));
            // Network time and the internet probe point at this machine, where nothing answers.
            RegistryKey config = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\MIDALINAntiTrack\Config");
            config.SetValue("TimeServer", "127.0.0.1");
            config.SetValue("InternetProbeUri", "http://127.0.0.1:9/");
            Directory.CreateDirectory(Path.Combine(AppRoot, "MIDALINAntiTrackFiles"));
            Directory.CreateDirectory(Path.Combine(AppRoot, "Data"));
            CreateDatabase(DataRoot);
            PrivacyCore.Instance.InitializeProduct(Products.MIDALINAntiTrack);
            AddInstallerColumns();
        }

        public void Dispose()
        {
            try { Directory.Delete(DataRoot, true); } catch (IOException) { }
        }

        /// <summary>
        /// Creates the database from the shipped schema (Database/Schema.sql beside PrivacyCore.dll)
        /// with the sqlite3 program, as README's install step does.
        /// </summary>
        public static void CreateDatabase(string dataRoot)
        {
            string db = Path.Combine(dataRoot, "MIDALINAntiTrack", "Data", "MyTestSQLCompactDB.sdf");
            string schema = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", "Schema.sql");
            using (var sqlite = Process.Start(new ProcessStartInfo("sqlite3", $"\"{db}\" \".read '{schema}'\"") { UseShellExecute = false }))
            {
                sqlite.WaitForExit();
                if (sqlite.ExitCode != 0)
                    throw new InvalidOperationException("sqlite3 could not create " + db);
            }
        }

        /// <summary>
        /// The columns the installer helper (EnsureDBEntriesHelper) adds to the new database.
        /// </summary>
        private static void AddInstallerColumns()
        {
            var config = PrivacyCore.Instance.ConfigHelper;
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

    [CollectionDefinition("PrivacyCore")]
    public class CoreCollection : ICollectionFixture<CoreFixture>
    {
    }
}
