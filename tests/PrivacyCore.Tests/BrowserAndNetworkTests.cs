using System;
using System.IO;
using PrivacyCore.Models.Enum;
using Xunit;

namespace PrivacyCore.Tests
{
    [Collection("PrivacyCore")]
    public class BrowserAndNetworkTests
    {
        private static PrivacyCore Core => PrivacyCore.Instance;

        [Fact]
        public void ChromeProfileComesFromLocalStateOrDefault()
        {
            string userData = Path.Combine(CoreFixture.DataRoot, "Google", "Chrome", "User Data");
            Directory.CreateDirectory(userData);
            Assert.Equal("Default", Core.BrowserHelper.GetChromeLastUsedProfileName());

            File.WriteAllText(Path.Combine(userData, "Local State"), "{\"profile\":{\"last_used\":\"Profile 2\"}}");
            Assert.Equal("Profile 2", Core.BrowserHelper.GetChromeLastUsedProfileName());
            Assert.Equal(Path.Combine(userData, "Profile 2"), Core.BrowserHelper.GetChromeLastUsedProfilePath().Replace('\\', '/'));
        }

        [Fact]
        public void ExtensionIdsComeFromTheNativeMessagingManifests()
        {
            string dir = Path.Combine(CoreFixture.AppRoot, "Support", "NativeHelper");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "com.midalin.antitrack.chrome.json"), "{\"allowed_origins\":[\"chrome-extension://abcdefghijklmnopabcdefghijklmnop/\"]}");
            File.WriteAllText(Path.Combine(dir, "messanger.json"), "{\"allowed_extensions\":[\"tracker-guard@example.org\"]}");

            Assert.Equal("abcdefghijklmnopabcdefghijklmnop", Core.BrowserHelper.GetBrowserExtensionId(Browsers.GoogleChrome));
            Assert.Equal("tracker-guard@example.org.xpi", Core.BrowserHelper.GetBrowserExtensionId(Browsers.MozillaFirefox));
            Assert.Equal("", Core.BrowserHelper.GetBrowserExtensionId(Browsers.Opera));
        }

        [Fact]
        public void NetworkTimeIsLocalNowWhenNoServerAnswers()
        {
            DateTime time = Core.CommonHelper.GetNetworkTime();
            Assert.Equal(DateTimeKind.Local, time.Kind);
            Assert.InRange(time, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));
        }
    }
}
