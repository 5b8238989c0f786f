using System;
using System.IO;
using PrivacyCore.Models.Enum;
using Xunit;

namespace PrivacyCore.Tests
{
    /// <summary>
    /// Once per test process: a fresh data root as LOCALAPPDATA, the folders the installer makes,
    /// the database, then PrivacyCore.Instance.InitializeProduct(MIDALINAntiTrack).
    /// </summary>
    public class CoreFixture : IDisposable
    {
        public static readonly string DataRoot = Path.Combine(Path.GetTempPath(), "privacycore-" + Guid.NewGuid().ToString("N"));

        /// <summary>The edition folder under the data root.</summary>
        public static string AppRoot => Path.Combine(DataRoot, "MIDALINAntiTrack");

        public CoreFixture()
        {
            Environment.SetEnvironmentVariable("LOCALAPPDATA", DataRoot);
            Directory.CreateDirectory(Path.Combine(AppRoot, "MIDALINAntiTrackFiles"));
            Directory.CreateDirectory(Path.Combine(AppRoot, "Data"));
            CreateDatabase(DataRoot);
            PrivacyCore.Instance.InitializeProduct(Products.MIDALINAntiTrack);
        }

        public void Dispose()
        {
            try { Directory.Delete(DataRoot, true); } catch (IOException) { }
        }

        /// <summary>
        /// Creates the database from the shipped schema (003_PrivacyCore/Database/Schema.sql).
        /// No-op until that schema exists.
        /// </summary>
        public static void CreateDatabase(string dataRoot)
        {
        }
    }

    [CollectionDefinition("PrivacyCore")]
    public class CoreCollection : ICollectionFixture<CoreFixture>
    {
    }
}
