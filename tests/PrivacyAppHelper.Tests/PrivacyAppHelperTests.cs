using Microsoft.Win32;
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace PrivacyAppHelper.Tests
{
    // Runs PrivacyAppHelper.exe under Mono the way the installer does, one process per job, on a
    // temporary data root, home and registry store (Mono keeps HKLM under MONO_REGISTRY_PATH).
    public class PrivacyAppHelperTests : IDisposable, IClassFixture<PrivacyAppHelperTests.Store>
    {
        private const string ChromeHost = @"SOFTWARE\Google\Chrome\NativeMessagingHosts\com.midalin.antitrack.chrome";
        private const string FirefoxHost = @"SOFTWARE\Mozilla\NativeMessagingHosts\MIDALINAntiTrackNativeMessaging";
        private static readonly string RegistryStore = NewDir();
        private static readonly string Install = Path.Combine(RegistryStore, "install");

        private readonly string root = NewDir();

        // Mono reads MONO_REGISTRY_PATH once a process. On a 64-bit system PrivacyCore reads
        // InstallLocation from the Wow6432Node key first, so the installer's value goes there.
        public sealed class Store : IDisposable
        {
            public Store()
            {
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", RegistryStore);
                Directory.CreateDirectory(Install);
                using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\MIDALINAntiTrack"))
                {
                    key.SetValue("InstallLocation", "\"" + Install + "\"");
                }
            }

            public void Dispose()
            {
                Directory.Delete(RegistryStore, true);
            }
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pah-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private string Local => Path.Combine(root, "local");
        private string Product => Path.Combine(Local, "MIDALINAntiTrack");

        private static void Script(string path, string body)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }

        private void Run(params string[] args)
        {
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(repo, "stubs", "cmd")))
            {
                repo = Path.GetDirectoryName(repo.TrimEnd('/'));
            }
            var psi = new ProcessStartInfo("mono", "PrivacyAppHelper.exe " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = RegistryStore;
            psi.EnvironmentVariables["HOME"] = root;
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(root, "roaming");
            psi.EnvironmentVariables["LOCALAPPDATA"] = Local;
            psi.EnvironmentVariables["PATH"] = Path.Combine(repo, "stubs", "cmd") + ":" + Environment.GetEnvironmentVariable("PATH");
            using (var p = Process.Start(psi))
            {
                Assert.True(p.WaitForExit(120000), "the program did not end");
                Assert.Equal(0, p.ExitCode);
            }
        }

        [Fact]
        public void NativeMessagingKeysAreWrittenThenDeleted()
        {
            string chromeManifest = Path.Combine(Install, @"Support\NativeHelper\com.midalin.antitrack.chrome.json");
            Directory.CreateDirectory(Path.Combine(Install, "Support", "NativeHelper"));
            File.WriteAllText(Path.Combine(Install, "Support", "NativeHelper", "com.midalin.antitrack.chrome.json"), "");

            Run("installdriver", "extensionnativebat");
            Assert.Equal(chromeManifest, Manifest(ChromeHost));
            Assert.NotNull(Manifest(FirefoxHost));
            Assert.NotNull(Manifest(FirefoxHost.Replace(@"SOFTWARE\", @"SOFTWARE\Wow6432Node\")));

            Run("uninstalldriver", "extensionnativebat");
            Assert.Null(Manifest(ChromeHost));
            Assert.Null(Manifest(FirefoxHost));
            Assert.Null(Manifest(FirefoxHost.Replace(@"SOFTWARE\", @"SOFTWARE\Wow6432Node\")));
        }

        // The manifest path a native-messaging host key holds, or null without the key.
        private static object Manifest(string host)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(host))
            {
                return key?.GetValue("");
            }
        }

        [Fact]
        public void DriverInstallRunsTheInstallersDriverProgramThroughCmd()
        {
            Script(Path.Combine(Install, "NetFilter", "BatchFiles", "InstallMIDALINAntiTrackSupportDrivers_x64.exe"),
                "echo ran > \"" + Path.Combine(root, "marker.txt") + "\"");

            Run("installdriver", "--param=NetFilter");
            Assert.Equal("ran", File.ReadAllText(Path.Combine(root, "marker.txt")).Trim());
        }

        [Fact]
        public void InstallAppRunsTheAppInstallerWithTheForwardedArguments()
        {
            string source = Path.Combine(root, "source");
            Script(Path.Combine(source, "AppInstaller_452.exe"), "printf '%s\\n' \"$@\" > \"" + Path.Combine(root, "args.txt") + "\"");

            Run("installapp", "--pn=Ipso", "--source=" + source, "--destination=/opt/dest", "--lang=1033");
            Assert.Equal(new[] { "--pn=Ipso", "--source=" + source, "--destination=/opt/dest", "--lang=1033" },
                File.ReadAllLines(Path.Combine(root, "args.txt")));
        }

        [Fact]
        public void InstallAppWithoutSourceRunsNothingAndEndsNormally()
        {
            string source = Path.Combine(root, "source");
            Script(Path.Combine(source, "AppInstaller_452.exe"), "touch \"" + Path.Combine(root, "ran.txt") + "\"");

            Run("installapp", "--destination=" + source, "--lang=1033");
            Assert.False(File.Exists(Path.Combine(root, "ran.txt")));
            Assert.Contains("InstallApp.InstallApplication System.NullReferenceException",
                File.ReadAllText(Directory.GetFiles(Path.Combine(Product, "Log")).Single()));
        }

        [Fact]
        public void EnsureDBEntriesFillsTheDatabaseKeepsValuesAndConvertsDateText()
        {
            string db = Path.Combine(Product, "Data", "MyTestSQLCompactDB.sdf");
            Program.Tests.TestData.CreateDatabase(db);
            Config(db, "HasSeenHowTo", "False");
            Config(db, "InstallDate", "12/01/2020 10:00:00");

            Run("ensuredbentries");
            Assert.Equal("30", Config(db, "NextTrackingIDChangeIn"));
            Assert.Equal("False", Config(db, "HasSeenHowTo"));
            long installDate = long.Parse(Config(db, "InstallDate"));
            Assert.InRange(installDate, DateTimeOffset.UtcNow.AddDays(-1).ToUnixTimeSeconds(), DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeSeconds());
        }

        // Stores the value when one is given; returns the stored value.
        private static string Config(string db, string key, string value = null)
        {
            using (var connection = new SQLiteConnection("Data Source=" + db))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = value == null ? "SELECT [Value] FROM Config WHERE [Key] = @key" : "INSERT INTO Config ([Key], [Value]) VALUES (@key, @value)";
                command.Parameters.AddWithValue("@key", key);
                command.Parameters.AddWithValue("@value", value);
                return command.ExecuteScalar() as string;
            }
        }

        [Fact]
        public void UninstallExtensionsRemovesTheGivenExtensionsOnly()
        {
            string chrome = Path.Combine(Local, "Google", "Chrome", "User Data", "Default", "Extensions");
            string firefox = Path.Combine(root, "roaming", "Mozilla", "firefox", "Profiles", "ab12.default", "extensions");
            Directory.CreateDirectory(Path.Combine(chrome, "gone", "1.0"));
            Directory.CreateDirectory(Path.Combine(chrome, "kept"));
            Directory.CreateDirectory(firefox);
            File.WriteAllText(Path.Combine(firefox, "gone@x.xpi"), "");
            File.WriteAllText(Path.Combine(firefox, "kept@x.xpi"), "");

            Run("uninstallextensions", "--pn=Ipso", "--ui=false", "--chrome=gone", "--firefox=gone@x");
            Assert.Equal(new[] { "kept" }, Directory.GetDirectories(chrome).Select(Path.GetFileName));
            Assert.Equal(new[] { "kept@x.xpi" }, Directory.GetFiles(firefox).Select(Path.GetFileName));
        }

        [Fact]
        public void DataCleanUpWithoutUIKeepsTheProductFolderButClearsItsLog()
        {
            Directory.CreateDirectory(Path.Combine(Product, "Log"));
            File.WriteAllText(Path.Combine(Product, "Log", "old.log"), "x");
            Directory.CreateDirectory(Path.Combine(Product, "Data"));
            File.WriteAllText(Path.Combine(Product, "Data", "keep.txt"), "x");

            Run("uninstallextensions", "--pn=Ucredit");
            Assert.False(File.Exists(Path.Combine(Product, "Log", "old.log")));
            Assert.True(File.Exists(Path.Combine(Product, "Data", "keep.txt")));
        }
    }
}
