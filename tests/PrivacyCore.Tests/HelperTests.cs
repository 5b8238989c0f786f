using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PrivacyCore.Helper;
using PrivacyCore.Models.Enum;
using Xunit;

namespace PrivacyCore.Tests
{
    [Collection("PrivacyCore")]
    public class HelperTests
    {
        private static PrivacyCore Core => PrivacyCore.Instance;

        [Fact]
        public void CookieWhitelistAddListDelete()
        {
            var wl = Core.WhitelistHelper;
            Assert.True(File.Exists(wl.GetCookieWhitelistPath().Replace('\\', '/')));

            wl.AddCookieWhitelistEntry("https://www.Example.com/path?q=1", out bool added);
            wl.AddCookieWhitelistEntry("example.com", out bool duplicate);
            wl.AddCookieWhitelistEntry("not a domain", out bool bad);
            Assert.True(added);
            Assert.False(duplicate);
            Assert.False(bad);
            string line = Assert.Single(wl.GetCookieWhitelistFromFile());
            Assert.StartsWith("example.com|", line);
            Assert.InRange(long.Parse(line.Split('|')[1]), (long)DateTime.Now.LocalToEpochNoNull() - 60, (long)DateTime.Now.LocalToEpochNoNull() + 1);

            wl.DeleteCookieWhitelistEntry("Example.com", out bool deleted);
            Assert.True(deleted);
            Assert.Empty(wl.GetCookieWhitelistFromFile());
        }

        [Fact]
        public void ConversionsUseEpochSecondsAndEmptyStringForNull()
        {
            DateTime local = new DateTime(2024, 1, 15, 0, 0, 0, DateTimeKind.Utc).ToLocalTime();
            Assert.Equal(1705276800d, local.LocalToEpochNoNull());
            Assert.Equal(1705276800d, local.LocalToEpoch());
            Assert.Equal(local, "1705276800".EpochToLocalNoNull());
            Assert.Equal(local, 1705276800L.EpochToLocal());
            Assert.Null("not a number".EpochToLocal());
            Assert.Equal(DateTime.MinValue, ((object)null).EpochToLocalNoNull());
            Assert.Equal(1705276800, 1705276800.9d.ToInt());
            Assert.Equal(local, new DateTime(2024, 1, 15, 0, 0, 0, DateTimeKind.Unspecified).ToLocalDateTime());
            Assert.Equal("", Extensions.String(null));
            Assert.Equal("GoogleChrome", ((Browsers?)Browsers.GoogleChrome).String());
            Assert.Equal("true", " True ".LTString());
            Assert.False(((string)null).LTContains("_pa"));
        }

        [Fact]
        public void RunFileStartsAScriptAndWaits()
        {
            string dir = Path.Combine(CoreFixture.DataRoot, "run");
            Directory.CreateDirectory(dir);
            string script = Path.Combine(dir, "install.sh");
            File.WriteAllText(script, "#!/bin/sh\nsleep 1\necho \"$1\" > \"$(dirname \"$0\")/marker.txt\"\n");
            Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();

            Assert.True(Core.CommonHelper.RunFile(script, string.Empty, string.Empty, "ran"));
            Assert.Equal("ran", File.ReadAllText(Path.Combine(dir, "marker.txt")).Trim());
            Assert.False(Core.CommonHelper.RunFile(Path.Combine(dir, "missing.sh"), null, null, null));
        }

        [Fact]
        public void IsApplicationRunningAndKillProcessOnAStartedProcess()
        {
            string name = "atk" + new Random().Next(100000, 999999);
            string exe = Path.Combine(CoreFixture.DataRoot, name + ".exe");
            File.Copy("/bin/sleep", exe);
            using (Process process = Process.Start(exe, "60"))
            {
                // The new process carries its own name only once exec has run.
                Assert.True(SpinWait.SpinUntil(() => Core.CommonHelper.IsApplicationRunning(name + ".exe"), 5000));
                Assert.Contains(name + ".exe", Core.ProcessFileNameFinder.GetAllRunningProcessFilePaths(), StringComparer.OrdinalIgnoreCase);

                Core.CommonHelper.KillProcess(name);
                Assert.True(process.WaitForExit(5000));
                Assert.False(Core.CommonHelper.IsApplicationRunning(name + ".exe"));
            }
        }

        [Fact]
        public void LoggerWritesUnderTheErrorLogLocation()
        {
            string marker = Guid.NewGuid().ToString("N");
            Core.LogHelper.Logger.Error(marker);
            NLog.LogManager.Flush();
            string log = Path.Combine(CoreFixture.AppRoot, "Log");
            Assert.Contains(Directory.GetFiles(log), f => File.ReadAllText(f).Contains(marker));
        }
    }
}
