using System;
using System.IO;
using PrivacyCore.Models.Enum;
using Program.Tests;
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
            TestData.PointNetworkAtThisMachine();
            Directory.CreateDirectory(Path.Combine(AppRoot, "MIDALINAntiTrackFiles"));
            TestData.CreateDatabase(Path.Combine(AppRoot, "Data", "MyTestSQLCompactDB.sdf"));
            PrivacyCore.Instance.InitializeProduct(Products.MIDALINAntiTrack);
            TestData.AddInstallerColumns();
        }

        public void Dispose()
        {
            try { Directory.Delete(DataRoot, true); } catch (IOException) { }
        }

    }

    [CollectionDefinition("PrivacyCore")]
    public class CoreCollection : ICollectionFixture<CoreFixture>
    {
    }
}
