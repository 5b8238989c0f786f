using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using PrivacyCore.Models;
using PrivacyCore.Models.Enum;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using static PrivacyCore.Models.Constants;

namespace PrivacyCore.Helper
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("F1A6D392-7C0E-4B85-A4D1-5E2B9C83F067")]
    public class BrowserHelper
    {
        #region PRIVATE MEMBERS
        private Generic Generic;

        private const string AppPathsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\";
        private const string StartMenuInternetKey = @"SOFTWARE\Clients\StartMenuInternet";

        /// <summary>
        /// Image names per browser, the first one also names the App Paths entry.
        /// </summary>
        private static readonly Dictionary<Browsers, string[]> ProcessNames = new Dictionary<Browsers, string[]>
        {
            { Browsers.GoogleChrome, new[] { "chrome" } },
            { Browsers.MozillaFirefox, new[] { "firefox" } },
            { Browsers.Opera, new[] { "opera" } },
            { Browsers.InternetExplorer, new[] { "iexplore" } },
            { Browsers.MicrosoftEdge, new[] { "msedge", "MicrosoftEdge" } },
        };
        #endregion

        public BrowserHelper(Generic generic)
        {
            Generic = generic;
        }

        #region Installed browsers

        /// <summary>
        /// Installed Chrome, Firefox, Opera, Internet Explorer and Edge (an executable found through
        /// App Paths or StartMenuInternet), and the one the user chose for http links.
        /// </summary>
        public List<BrowserDetails> GetBrowsers(out BrowserDetails defaultBrowser)
        {
            defaultBrowser = null;
            List<BrowserDetails> browsers = new List<BrowserDetails>();
            try
            {
                foreach (Browsers browser in ProcessNames.Keys)
                {
                    string exePath = FindExePath(browser);
                    if (string.IsNullOrEmpty(exePath))
                        continue;
                    browsers.Add(new BrowserDetails
                    {
                        Browser = browser,
                        BrowserStr = browser.String(),
                        ExePath = exePath,
                        Version = FileVersionInfo.GetVersionInfo(exePath).FileVersion.String(),
                        IsInstalled = true
                    });
                }

                Browsers? chosen = GetDefaultBrowser();
                defaultBrowser = browsers.FirstOrDefault(b => b.Browser == chosen);
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
            return browsers;
        }

        private string FindExePath(Browsers browser)
        {
            foreach (RegistryKey hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                using (RegistryKey key = hive.OpenSubKey(AppPathsKey + ProcessNames[browser][0] + ".exe"))
                {
                    string path = key?.GetValue(null).String().Trim('"');
                    if (!string.IsNullOrEmpty(path) && File.Exists(path))
                        return path;
                }

                using (RegistryKey clients = hive.OpenSubKey(StartMenuInternetKey))
                {
                    foreach (string name in clients?.GetSubKeyNames() ?? new string[0])
                    {
                        using (RegistryKey command = clients.OpenSubKey(name + @"\shell\open\command"))
                        {
                            string path = Regex.Match(command?.GetValue(null).String() ?? "", "^\"?([^\"]+\\.exe)").Groups[1].Value;
                            if (File.Exists(path) && ProcessNames[browser].Contains(Path.GetFileNameWithoutExtension(path), StringComparer.OrdinalIgnoreCase))
                                return path;
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The browser of the user's http ProgId, null when it is none of the five.
        /// </summary>
        private Browsers? GetDefaultBrowser()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPath.DefaultBrowserPath))
            {
                string progId = key?.GetValue("ProgId").String().ToLower() ?? string.Empty;
                if (progId.StartsWith("chromehtml")) return Browsers.GoogleChrome;
                if (progId.StartsWith("firefox")) return Browsers.MozillaFirefox;
                if (progId.StartsWith("opera")) return Browsers.Opera;
                if (progId.StartsWith("ie.")) return Browsers.InternetExplorer;
                if (progId.StartsWith("msedge") || progId.StartsWith("appx")) return Browsers.MicrosoftEdge;
            }
            return null;
        }

        #endregion

        #region Extension

        /// <summary>
        /// The product's extension id as named in the browser's native-messaging manifest: the
        /// Chrome/Opera extension id, or the Firefox XPI file name ("id.xpi"). Empty when unknown.
        /// </summary>
        public string GetBrowserExtensionId(Browsers browser)
        {
            try
            {
                string manifest;
                switch (browser)
                {
                    case Browsers.GoogleChrome:
                        manifest = BrowserNativeMessagingLocations.ChromeNativeMessagingFilePath;
                        break;
                    case Browsers.Opera:
                        manifest = BrowserNativeMessagingLocations.OperaNativeMessagingFilePath;
                        break;
                    case Browsers.MozillaFirefox:
                        manifest = BrowserNativeMessagingLocations.FFNativeMessagingFilePath;
                        break;
                    default:
                        return string.Empty;
                }

                string path = Generic.GetAppPath() + "\\" + manifest;
                if (!File.Exists(path))
                    path = Generic.GetLocalAppDataPath() + "\\" + manifest;
                if (!File.Exists(path))
                    return string.Empty;

                JObject json = JObject.Parse(File.ReadAllText(path));
                if (browser == Browsers.MozillaFirefox)
                {
                    string id = json["allowed_extensions"]?.First.String();
                    return string.IsNullOrEmpty(id) ? string.Empty : id + ".xpi";
                }
                return Regex.Match(json["allowed_origins"]?.First.String() ?? "", "^chrome-extension://([^/]+)").Groups[1].Value;
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return string.Empty;
            }
        }

        public string GetChromeExtensionPath()
        {
            return "https://chrome.google.com/webstore/detail/" + GetBrowserExtensionId(Browsers.GoogleChrome);
        }

        public string GetOperaExtensionPath()
        {
            return "https://addons.opera.com/extensions/details/app_id/" + GetBrowserExtensionId(Browsers.Opera);
        }

        public string GetFirefoxExtensionPath()
        {
            return "https://addons.mozilla.org/firefox/addon/" + Path.GetFileNameWithoutExtension(GetBrowserExtensionId(Browsers.MozillaFirefox)) + "/";
        }

        #endregion

        #region Processes

        /// <summary>
        /// Opens url in the default browser, or in the installed browser whose display name
        /// (Constants.BrowserNames) is given.
        /// </summary>
        public bool LaunchBrowserForSearch(bool useDefaultBrowser, string url, string browserName = "")
        {
            try
            {
                if (useDefaultBrowser || string.IsNullOrWhiteSpace(browserName))
                {
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                    return true;
                }

                Browsers? browser = null;
                if (browserName == BrowserNames.GoogleChrome) browser = Browsers.GoogleChrome;
                else if (browserName == BrowserNames.MozillaFirefox) browser = Browsers.MozillaFirefox;
                else if (browserName == BrowserNames.OperaStable) browser = Browsers.Opera;
                else if (browserName == BrowserNames.InternetExplorer) browser = Browsers.InternetExplorer;
                else if (browserName == BrowserNames.MicrosoftEdgeChromium) browser = Browsers.MicrosoftEdge;

                string exePath = browser == null ? string.Empty : FindExePath(browser.Value);
                if (string.IsNullOrEmpty(exePath))
                    return false;
                Process.Start(new ProcessStartInfo(exePath, "\"" + url + "\"") { UseShellExecute = false });
                return true;
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// True when a process of the browser runs; processName is its name, else empty.
        /// </summary>
        public bool IsBrowserAlreadyRunning(Browsers browser, out string processName)
        {
            processName = string.Empty;
            try
            {
                foreach (string name in ProcessNames[browser])
                {
                    if (Process.GetProcessesByName(name).Any())
                    {
                        processName = name;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
            return false;
        }

        /// <summary>
        /// Ends every process with this image name ("chrome.exe"), through CommonHelper.KillProcess.
        /// </summary>
        public void ShutdownBrowserProcess(string exeName)
        {
            PrivacyCore.Instance.CommonHelper.KillProcess(exeName);
        }

        #endregion

        #region Chrome profile

        /// <summary>
        /// profile.last_used from Chrome's "Local State"; "Default" when it names none.
        /// </summary>
        public string GetChromeLastUsedProfileName()
        {
            try
            {
                string localState = GetChromeUserDataPath() + "\\Local State";
                if (File.Exists(localState))
                {
                    string name = JObject.Parse(File.ReadAllText(localState)).SelectToken("profile.last_used").String();
                    if (!string.IsNullOrWhiteSpace(name))
                        return name;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
            return "Default";
        }

        public string GetChromeLastUsedProfilePath()
        {
            return GetChromeUserDataPath() + "\\" + GetChromeLastUsedProfileName();
        }

        private string GetChromeUserDataPath()
        {
            return PrivacyCore.Instance.CommonHelper.GetLocalAppDataPath() + "\\Google\\Chrome\\User Data";
        }

        #endregion
    }
}
