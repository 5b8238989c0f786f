using System;
using System.IO;
using Microsoft.Win32;
using PrivacyCore.Models.Enum;
using Program.Tests;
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
            Directory.CreateDirectory(Bin);

            foreach (string browser in new[] { "chrome", "firefox" })
            {
                string exe = Path.Combine(Bin, browser + ".exe");
                File.Copy(typeof(SdkFixture).Assembly.Location, exe);
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + browser + ".exe").SetValue("", exe);
            }
            TestData.PointNetworkAtThisMachine();
            TestData.CreateDatabase(Path.Combine(AppRoot, "Data", "MyTestSQLCompactDB.sdf"));
            PrivacyCore.PrivacyCore.Instance.InitializeProduct(Products.MIDALINAntiTrack);
            TestData.AddInstallerColumns();
        }

        public void Dispose()
        {
            try { Directory.Delete(DataRoot, true); } catch (IOException) { }
        }

    }

    [CollectionDefinition("PrivacySDK")]
    public class SdkCollection : ICollectionFixture<SdkFixture>
    {
    }
}
