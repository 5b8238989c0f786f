using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrivacyCore;
using PrivacyCore.Models;
using static PrivacyCore.Models.Constants;
using PrivacyCore.Models.Enum;
using PrivacyCore.Models.Helpers;
using PrivacySDK.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Convert = System.Convert;
using Extension = PrivacyCore.Helper.Extensions;

namespace PrivacySDK.Helper
{
    /// <summary>
    /// Exposes the class to COM under a fixed GUID with a dual class interface, so COM clients can
    /// call its public methods and the constructor.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("D588B16C-BA03-4DC5-9735-E37B604261F2")]
    [ComVisible(true)]
    public class BrowserExtension
    {
        /// <summary>
        /// Set once by the constructor and used only by the Firefox methods to read the profile
        /// string. If construction failed it stays null, and those methods then throw inside their
        /// own try blocks and return false or an empty string.
        /// </summary>
        private FirefoxHelper ffHelper;

        #region COM Imports

        /// <summary>
        /// GDI call that adds a font file to the system font table for the current session. It
        /// returns the number of fonts added, zero on failure, and SetLastError lets
        /// Marshal.GetLastWin32Error read the failure code afterwards.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "AddFontResourceW", SetLastError = true)]
        public static extern int AddFontResource([In][MarshalAs(UnmanagedType.LPWStr)] string lpFileName);

        /// <summary>
        /// GDI counterpart that removes a font file added by AddFontResource. It returns nonzero on
        /// success, and SetLastError makes the Win32 error code readable right after the call.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "RemoveFontResourceW", SetLastError = true)]
        public static extern int RemoveFontResource([In][MarshalAs(UnmanagedType.LPWStr)] string lpFileName);

        #endregion COM Imports

        #region Constructor

        /// <summary>
        /// Contains methods regarding browser such browser extension install, state check
        /// </summary>
        public BrowserExtension()
        {
            // A failure to build the Firefox helper is only logged, so the object is still created
            // and the Chrome, Opera, Edge and IE methods stay usable.
            try
            {
                ffHelper = new FirefoxHelper();
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
            }
        }

        #endregion Constructor

        #region Extension Installation methods

        /// <summary>
        /// This method to check whether chrome extension is installed or not.
        /// And this method will only work for chrome extension id
        /// </summary>
        /// <param name="ExtensionID">Chrome extension ID</param>
        /// <returns>If current user created profile dir exits
        /// then it will check extension manifest file existence. If exists return true else false
        /// </returns>
        public bool IsChromeExtensionInstalled(string ExtensionID)
        {
            string extensionSearchPath = string.Empty;
            // The trailing backslash matters because profile folder names are later appended with
            // string.Format and no separator.
            string origDir = "\\AppData\\Local\\Google\\Chrome\\User Data\\";
            extensionSearchPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + origDir;
            string chromeExtensionDir = string.Empty;
            try
            {
                // An empty id, or a browser missing from PrivacySDK.BrowserDetails, returns false
                // before any file is read.
                if (string.IsNullOrEmpty(ExtensionID))
                    return false;

                if (!PrivacySDK.BrowserDetails.Any(br => br.Browser == Browsers.GoogleChrome))
                    return false;

                // A missing or malformed "Local State" file throws here, and the catch below turns
                // that into false.
                dynamic localStateJson = JsonConvert.DeserializeObject(File.ReadAllText(Path.Combine(extensionSearchPath, "Local State")));

                // Each level is re-parsed from its own text, so every property is a root property
                // and its Path equals its bare name, which makes the "profile" comparison work.
                foreach (JProperty level1 in localStateJson)
                {
                    if (level1?.Path?.ToLower() == "profile")
                    {
                        dynamic level2 = JsonConvert.DeserializeObject(level1.Value.ToString());
                        foreach (JProperty level3 in level2)
                        {
                            if (level3?.Name?.ToLower() == "info_cache")
                            {
                                // Each property name under info_cache is a profile folder name.
                                // For example, "Default" becomes "...\User Data\Default", and
                                // profiles listed but missing on disk are skipped.
                                foreach (JProperty level4 in level3.Value)
                                {
                                    chromeExtensionDir = string.Empty;
                                    chromeExtensionDir = string.Format("{0}{1}", extensionSearchPath, level4?.Name);

                                    if (Directory.Exists(chromeExtensionDir))
                                    {
                                        string chromeExtensionKeyPath = chromeExtensionDir + "\\Extensions\\" + ExtensionID;
                                        // Searches the extension folder and all subfolders for
                                        // .json files; a missing folder gives null so the next
                                        // test fails quietly.
                                        string[] extensionFiles = Directory.Exists(chromeExtensionKeyPath) ? Directory.GetFiles(chromeExtensionKeyPath, "*.json", SearchOption.AllDirectories) : null;
                                        // The test runs on the full lower-cased path, so a file
                                        // such as "<id>\<version>\manifest.json" anywhere below
                                        // the extension folder counts as installed.
                                        if (extensionFiles != null && extensionFiles.Any(i => i?.ToLower()?.Trim()?.Contains("manifest") == true))
                                        {
                                            // The first profile that holds the manifest ends the
                                            // search; later profiles are not checked.
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                // Any read or parse failure is logged and reported as not installed.
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Checks whether firefox extension installed
        /// </summary>
        /// <param name="ExtensionID">firefox extension ID</param>
        /// <returns></returns>
        public bool IsFirefoxExtensionInstalled(string ExtensionID)
        {
            try
            {
                if (string.IsNullOrEmpty(ExtensionID))
                    return false;

                if (!PrivacySDK.BrowserDetails.Any(br => br.Browser == Browsers.MozillaFirefox))
                    return false;

                // The profile string is split on '/' and its second segment is the profile folder
                // name. For example, "Profiles/x.default" gives "x.default".
                string firefoxProfilesStr = ffHelper.ReadFirefoxProfile();
                // A string without a '/' returns false here, before the [1] index below could
                // throw.
                if (string.IsNullOrEmpty(firefoxProfilesStr) || firefoxProfilesStr.Split('/').Length <= 1)
                {
                    return false;
                }

                string firefoxExtensionDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Mozilla\firefox\Profiles", firefoxProfilesStr.Split('/')[1], "extensions");
                // The pendingUninstall value comes from the profile's extensions.json and is empty
                // when the file or the entry is missing.
                string pendingUninstallValue = GetFirefoxExtensionKeyStatus(ExtensionID, "pendingUninstall");
                // ExtensionID is treated as a file name inside the profile's extensions folder.
                // The extension counts as installed when that file exists and pendingUninstall is
                // not "true", so an empty status also counts as installed.
                if (Directory.Exists(firefoxExtensionDir) && File.Exists(Path.Combine(firefoxExtensionDir, ExtensionID)))
                    return pendingUninstallValue != "true";


                return false;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// This method to check whether opera extension is installed or not.
        /// And this method will only work for opera extension id
        /// </summary>
        /// <param name="ExtensionID">Opera extension ID</param>
        /// <returns>If current user created profile dir exits
        /// then it will check extension manifest file existence. If exists return true else false
        /// </returns>
        public bool IsOperaExtensionInstalled(string ExtensionID)
        {
            try
            {
                if (string.IsNullOrEmpty(ExtensionID))
                    return false;

                if (!PrivacySDK.BrowserDetails.Any(br => br.Browser == Browsers.Opera))
                    return false;

                // Built from the %APPDATA% environment variable, with the id as the final folder
                // under the Opera Stable Extensions folder.
                string operaExtensionDir = Environment.GetEnvironmentVariable("appdata") + "\\Opera Software\\Opera Stable\\Extensions\\" + ExtensionID;
                string[] extensionFiles = Directory.Exists(operaExtensionDir) ? Directory.GetFiles(operaExtensionDir, "*.json", SearchOption.AllDirectories) : null;
                // Uses the same rule as the Chrome check: any .json file whose full path contains
                // "manifest" marks the extension as installed.
                if (extensionFiles != null && extensionFiles.Any(i => i?.ToLower()?.Trim()?.Contains("manifest") == true))
                {
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// This method to check whether edge extension is installed or not.
        /// And this method will only work for edge extension id
        /// </summary>
        /// <param name="ExtensionID">Edge extension ID</param>
        /// <returns>If the extension's registry key exists return true else false
        /// </returns>
        public bool IsEdgeExtensionInstalled(string ExtensionID)
        {
            try
            {
                if (string.IsNullOrEmpty(ExtensionID))
                    return false;

                if (!PrivacySDK.BrowserDetails.Any(br => br.Browser == Browsers.MicrosoftEdge))
                    return false;

                // The only signal is whether the per-extension key exists under the Edge package's
                // AppContainer storage; no value inside it is read. The key is disposed straight
                // away.
                using (var regValue = Registry.CurrentUser.OpenSubKey(@"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppContainer\Storage\microsoft.microsoftedge_8wekyb3d8bbwe\MicrosoftEdge\ExtensionsStore\datastore\Config\" + ExtensionID))
                {
                    if (regValue == null)
                    {
                        return false;
                    }
                }

                // Reached only when the key opened, meaning it exists.
                return true;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Installs firefox extension
        /// </summary>
        /// <param name="ExtensionPath">Extension path</param>
        /// <returns></returns>
        public bool InstallFirefoxExtensionByCopyXPI(string ExtensionPath)
        {
            try
            {
                // Rejects null or empty paths, paths whose extension is not ".xpi"
                // (case-insensitive, including paths with no extension), and files that do not
                // exist. None of these cases is logged.
                if (string.IsNullOrEmpty(ExtensionPath))
                    return false;

                //If Extension path is not .xpi file
                if (Path.GetExtension(ExtensionPath) != null && Path.GetExtension(ExtensionPath).ToLower() != ".xpi")
                {
                    return false;
                }

                //If Extension path not exits
                if (!File.Exists(ExtensionPath))
                {
                    return false;
                }

                string extensionNameToInstall = Path.GetFileName(ExtensionPath);

                string firefoxProfilesStr = ffHelper.ReadFirefoxProfile();
                string[] firefoxProfileSplit = firefoxProfilesStr.Split('/');
                // If the Profiles root is missing the method returns false without creating
                // anything.
                string firefoxDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Mozilla\firefox\Profiles");

                //Check dir for not exits
                if (!Directory.Exists(firefoxDir))
                {
                    return false;
                }

                // Every subfolder of Profiles is treated as a profile and gets a copy, whichever
                // profile ReadFirefoxProfile reports.
                string[] profilesDirs = Directory.GetDirectories(firefoxDir);

                foreach (string profileDir in profilesDirs)
                {
                    //Incase of extensions dirs not exists then create and move on
                    if (!Directory.Exists(profileDir + @"\extensions"))
                    {
                        // Creates the extensions folder so the copy below has a target.
                        Directory.CreateDirectory(profileDir + @"\extensions");

                    }


                    //Incase the extension id already exists then continue
                    if (File.Exists(profileDir + @"\extensions\" + extensionNameToInstall))
                    {
                        // A profile that already holds a file of the same name is left untouched;
                        // the file is not overwritten there.
                        continue;
                    }

                    // Removes "staged" and "trashed" folders named after the file without its
                    // extension (for example "foo@bar") recursively. A failure here is only
                    // logged, so the copy is still attempted.
                    try
                    {
                        //Delete existing Extension files
                        if (Directory.Exists(profileDir + @"\extensions\staged\" + Path.GetFileNameWithoutExtension(ExtensionPath)))
                        {
                            Directory.Delete(profileDir + @"\extensions\staged\" + Path.GetFileNameWithoutExtension(ExtensionPath), true);
                        }

                        //Delete existing Extension files
                        if (Directory.Exists(profileDir + @"\extensions\trashed\" + Path.GetFileNameWithoutExtension(ExtensionPath)))
                        {
                            Directory.Delete(profileDir + @"\extensions\trashed\" + Path.GetFileNameWithoutExtension(ExtensionPath), true);
                        }
                    }
                    catch (Exception ex)
                    {
                        PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                    }

                    //Copy extension files to the profile dirs
                    File.Copy(ExtensionPath, profileDir + @"\extensions\" + extensionNameToInstall, true);
                }


                // Returns true once every profile has been handled, including when there are no
                // profiles. A copy failure throws out of the loop to the outer catch and returns
                // false, while profiles handled earlier keep their copies.
                return true;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return false;
            }

        }

        #endregion Extension Installation methods

        #region Extension Active Check methods

        /// <summary>
        /// This method to check whether chrome extension is eanbled or not.
        /// And this method will only work for chrome extension id
        /// </summary>
        /// <param name="ExtensionID">Chrome extension ID</param>
        /// <returns>If current user created profile dirs any dir contains preference fle 
        /// then it will check state node contains value 1. If yes return true else false
        /// </returns>
        public bool IsChromeExtensionEnabled(string ExtensionID)
        {
            string extensionSearchPath = string.Empty;
            string origDir = @"AppData\Local\Google\Chrome\User Data\";
            extensionSearchPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), origDir);
            string preferencesPath = string.Empty;
            try
            {


                if (string.IsNullOrEmpty(ExtensionID))
                    return false;

                // The installed check reads "Local State" once more, and no enabled state is read
                // unless a manifest was found first.
                if (!PrivacySDK.BrowserDetails.Any(br => br.Browser == Browsers.GoogleChrome) || !IsChromeExtensionInstalled(ExtensionID))
                    return false;

                string origDir1 = @"\AppData\Local\Google\Chrome\User Data\";
                extensionSearchPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + origDir1;
                dynamic localStateJson = JsonConvert.DeserializeObject(File.ReadAllText(Path.Combine(extensionSearchPath, "Local State")));

                preferencesPath = string.Empty;

                foreach (JProperty level1 in localStateJson)
                {
                    if (level1?.Path?.ToLower() == "profile")
                    {
                        dynamic level2 = JsonConvert.DeserializeObject(level1?.Value?.ToString());
                        foreach (JProperty level3 in level2)
                        {
                            if (level3?.Name?.ToLower() == "info_cache")
                            {
                                // Each property under info_cache is a profile folder, handled the
                                // same way as in IsChromeExtensionInstalled.
                                foreach (JProperty level4 in level3?.Value)
                                {
                                    preferencesPath = string.Empty;
                                    if (Directory.Exists(string.Format("{0}{1}", extensionSearchPath, level4?.Name)))
                                    {
                                        // "Preferences" is checked first; if it lacks an enabled
                                        // entry, "Secure Preferences" in the same profile is tried
                                        // before moving on to the next profile.
                                        preferencesPath = string.Format(@"{0}\Preferences", Path.Combine(extensionSearchPath, level4?.Name));
                                        if (ChromeCheckForTheExtensionState(ExtensionID, preferencesPath))
                                        {
                                            return true;
                                        }
                                        // A missing file throws inside
                                        // ChromeCheckForTheExtensionState and is logged there as
                                        // false, so the search goes on.
                                        preferencesPath = string.Format(@"{0}\Secure Preferences", Path.Combine(extensionSearchPath, level4?.Name));
                                        if (ChromeCheckForTheExtensionState(ExtensionID, preferencesPath))
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // No profile had state "1" for this id in either preferences file.
                return false;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// This method to check whether opera extension is eanbled or not.
        /// And this method will only work for opera extension id
        /// </summary>
        /// <param name="ExtensionID">Opera extension ID</param>
        /// <returns>If the preference file contains the extension with state 1 and
        /// is_pending_third_party_install false, returns true else false
        /// </returns>
        private bool OperaExtensionStateCheck(string ExtensionID, string prefFilePath)
        {
            try
            {
                // A blank or missing path returns false without logging, so the caller can try the
                // other preferences file.
                if (string.IsNullOrWhiteSpace(prefFilePath) || !File.Exists(prefFilePath))
                    return false;

                dynamic preferencesJson = JsonConvert.DeserializeObject(File.ReadAllText(prefFilePath));
                // The two flags are only ever set together, when a matching entry qualifies.
                bool foundExtension = false, states = false;

                foreach (JProperty level1 in preferencesJson)
                {
                    // Each level is re-parsed from its own text, so Path holds only the property
                    // name and can be compared directly.
                    if (level1.Path.ToLower() == "extensions")
                    {
                        dynamic level2 = JsonConvert.DeserializeObject(level1.Value.ToString());
                        foreach (JProperty level3 in level2)
                        {
                            // Both the "settings" and the "opsettings" sections are searched, in
                            // the order they appear in the file.
                            if (level3.Path.ToLower() == "settings" || level3.Path.ToLower() == "opsettings")
                            {
                                dynamic level4 = JsonConvert.DeserializeObject(level3.Value.ToString());
                                foreach (JProperty level5 in level4)
                                {
                                    // The id is matched case-insensitively against each entry name
                                    // in the section.
                                    if (level5.Path.ToLower() == ExtensionID.ToLower())
                                    {
                                        dynamic level6 = JsonConvert.DeserializeObject(level5.Value.ToString());
                                        // A missing key gives null, which Convert.ToString turns
                                        // into an empty string. A JSON false gives "False", which
                                        // is lower-cased, so only an explicit false passes.
                                        string isManifest = Convert.ToString(level6["is_pending_third_party_install"]);
                                        isManifest = string.IsNullOrWhiteSpace(isManifest) ? string.Empty : isManifest.ToLower();
                                        // The state is compared as text, so only "1" counts. A
                                        // matching id with another state does not stop the search,
                                        // and a later section can still qualify.
                                        string state = Convert.ToString(level6["state"]);

                                        if (isManifest == "false" && state == "1")
                                        {
                                            states = true;
                                            foundExtension = true;
                                            break;
                                        }
                                    }
                                    // Breaks stop every loop level once a qualifying entry is
                                    // found.
                                    if (foundExtension)
                                    {
                                        break;
                                    }
                                }
                            }
                            if (foundExtension)
                            {
                                break;
                            }
                        }
                    }
                }

                // Still false when the id is missing or never had pending-install false together
                // with state "1".
                return states;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// This method to check whether Opera extension is eanbled or not.
        /// </summary>
        /// <param name="ExtensionID">Opera extension ID</param>
        /// <returns>If eanbled, returns true. Else, returns false.</returns>
        public bool IsOperaExtensionEnabled(string ExtensionID)
        {
            try
            {
                if (string.IsNullOrEmpty(ExtensionID))
                    return false;

                if (!PrivacySDK.BrowserDetails.Any(br => br.Browser == Browsers.Opera))
                    return false;

                // An extension with no manifest under the Extensions folder is never reported as
                // enabled, whatever the preferences say.
                if (!IsOperaExtensionInstalled(ExtensionID))
                    return false;

                // Both files sit under the roaming app-data Opera Stable folder; the same folder
                // is reached through %APPDATA% in the installed check.
                string prefFilePathAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Opera Software\Opera Stable\Preferences");
                string securePrefFilePathAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Opera Software\Opera Stable\Secure Preferences");

                // "Secure Preferences" is read only when "Preferences" does not show the extension
                // as enabled.
                bool isESet = OperaExtensionStateCheck(ExtensionID, prefFilePathAppData);
                if (!isESet)
                    isESet = OperaExtensionStateCheck(ExtensionID, securePrefFilePathAppData);

                return isESet;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// This method to check whether firefox extension is eanbled or not.
        /// And this method will only work for firefox extension id
        /// </summary>
        /// <param name="ExtensionID">Firefox extension ID</param>
        /// <returns>If eanbled, returns true. Else, returns false.</returns>
        public bool IsFirefoxExtensionEnabled(string ExtensionID)
        {
            try
            {
                if (string.IsNullOrEmpty(ExtensionID))
                    return false;

                if (!PrivacySDK.BrowserDetails.Any(br => br.Browser == Browsers.MozillaFirefox))
                    return false;

                // Only the "active" entry in extensions.json is read. There is no installed check,
                // so a missing file or entry gives an empty string and therefore false.
                string activeStatus = GetFirefoxExtensionKeyStatus(ExtensionID, "active");

                return activeStatus == "true";
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return false;
            }
        }

        #endregion Extension Active Check methods

        #region Fingerprint methods

        /// <summary>
        /// Obfuscate the font fingerprint of the browsers even if no extension installed
        /// </summary>
        /// <returns></returns>
        public bool ObfuscateFonts()
        {
            try
            {
                // Starts font loading on a background task and returns true once it is scheduled,
                // before any font is loaded. Failures inside InstallFonts are logged there and do
                // not change this result.
                Task.Factory.StartNew(() =>
                {
                    Random rand1 = new Random();
                    // Next(2, 6) gives between 2 and 5 load attempts.
                    InstallFonts(rand1.Next(2, 6));
                });

                return true;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// ObfuscateChromeFingerprint() method changes Chrome browser fingerprint based on ExtensionID.
        /// </summary>
        /// <param name="extensionId">Chrome ExtensionID</param>
        /// <returns>Fingerprinting is done, returns true. Else, returns false.</returns>
        public bool ObfuscateChromeFingerprint(string extensionId = "")
        {
            try
            {
                bool isObfuscated;

                // Passes true so fonts are changed too. The tracking record is written only when
                // the change reports success.
                isObfuscated = ObfuscateChromeFingerprint(extensionId, true);

                if (isObfuscated)
                {
                    InsertFingerprintChangeRecordToDB(Browsers.GoogleChrome);
                }

                return isObfuscated;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// ObfuscateChromeFingerprint() method changes Chrome browser fingerprint based on ExtensionID.
        /// </summary>
        /// <param name="ExtensionID">Chrome ExtensionID.</param>
        /// <returns>Fingerprinting is done, returns true. Else, returns false.</returns>
        private bool ObfuscateChromeFingerprint(string ExtensionID, bool isFontsToObfuscate)
        {
            try
            {
                if (!PrivacySDK.BrowserDetails.Any(br => br.Browser == Browsers.GoogleChrome))
                    return false;

                // The extension checks apply only when the core says Chrome needs the extension;
                // otherwise the change goes ahead without any extension.
                if (PrivacyCore.PrivacyCore.Instance.IsExtensionRequiredForObfuscation(Browsers.GoogleChrome))
                {
                    if (string.IsNullOrEmpty(ExtensionID))
                        return false;

                    if (!IsChromeExtensionInstalled(ExtensionID))
                        return false;

                    // IsChromeExtensionEnabled also repeats the installed check, so an installed
                    // but disabled extension fails here.
                    if (!IsChromeExtensionEnabled(ExtensionID))
                        return false;
                }

                string dBPath = PrivacyCore.PrivacyCore.Instance.GetDBPath();
                // Surrounding quotes are trimmed, so a stored value like "\"C:\data\x.db\""
                // becomes C:\data\x.db. If that file is missing, nothing is saved.
                dBPath = string.IsNullOrEmpty(dBPath) ? string.Empty : dBPath.Trim('\"');

                if (!File.Exists(dBPath))
                {
                    return false;
                }
                Random rand = new Random();
                // The saved string has the form "aB3xQ9Lm-42": eight random alphanumerics, a dash,
                // and the current minute (0 to 59). The plugin list holds 1 to 3 numbers from 1 to
                // 9, such as "3,8". The restore methods call Save with empty strings and true as
                // the first flag instead.
                var result = PrivacyCore.PrivacyCore.Instance.InterceptHelper.Save(
                       GenerateRandomUACustomString() + "-" + System.DateTime.Now.Minute.ToString(),
                       GetRandomPluginIDBetween(rand.Next(1, 4), 1, 10), false, false, false, Browsers.GoogleChrome);

                // Fonts are changed whatever Save returned, but the method's result is Save's
                // result alone.
                if (isFontsToObfuscate)
                {
                    ObfuscateFonts();
                }

                return result;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// ObfuscateOperaFingerprint() method changes Opera browser fingerprint based on ExtensionID.
        /// </summary>
        /// <param name="extensionId">Opera ExtensionID.</param>
        /// <returns>Fingerprinting is done, returns true. Else, returns false.</returns>
        public bool ObfuscateOperaFingerprint(string extensionId = "")
        {
            try
            {
                bool isObfuscated;

                // Passes true so fonts are changed too. The tracking record is written only when
                // the change reports success.
                isObfuscated = ObfuscateOperaFingerprint(extensionId, true);

                if (isObfuscated)
                {
                    InsertFingerprintChangeRecordToDB(Browsers.Opera);
                }

                return isObfuscated;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// ObfuscateOperaFingerprint() method changes Opera browser fingerprint based on ExtensionID.
        /// </summary>
        /// <param name="ExtensionID">Opera ExtensionID.</param>
        /// <returns>Fingerprinting is done, returns true. Else, returns false.</returns>
        private bool ObfuscateOperaFingerprint(string ExtensionID, bool isFontsToObfuscate)
        {
            try
            {
                if (!PrivacySDK.BrowserDetails.Any(br => br.Browser == Browsers.Opera))
                    return false;

                // When the core requires the extension for Opera, an empty id, a missing manifest
                // or a disabled entry stops the change before the database path is read.
                if (PrivacyCore.PrivacyCore.Instance.IsExtensionRequiredForObfuscation(Browsers.Opera))
                {
                    if (string.IsNullOrEmpty(ExtensionID))
                        return false;

                    if (!IsOperaExtensionInstalled(ExtensionID))
                        return false;

                    if (!IsOperaExtensionEnabled(ExtensionID))
                        return false;
                }
                string dBPath = PrivacyCore.PrivacyCore.Instance.GetDBPath();
                // Same database path rule as Chrome: quotes are trimmed and the file must exist
                // before anything is saved.
                dBPath = string.IsNullOrEmpty(dBPath) ? string.Empty : dBPath.Trim('\"');

                if (!File.Exists(dBPath))
                {
                    return false;
                }
                Random rand = new Random();
                // Saves a fresh random string and plugin list for Opera, built the same way as for
                // Chrome.
                var result = PrivacyCore.PrivacyCore.Instance.InterceptHelper.Save(
                       GenerateRandomUACustomString() + "-" + System.DateTime.Now.Minute.ToString(),
                       GetRandomPluginIDBetween(rand.Next(1, 4), 1, 10), false, false, false, Browsers.Opera);

                if (isFontsToObfuscate)
                {
                    ObfuscateFonts();
                }

                return result;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// ObfuscateFirefoxFingerprint() method changes Firefox browser fingerprint based on ExtensionID.
        /// </summary>
        /// <param name="extensionId">Firefox ExtensionID.</param>
        /// <returns>Fingerprinting is done, returns true. Else, returns false.</returns>
        public bool ObfuscateFirefoxFingerprint(string extensionId = "")
        {
            try
            {
                bool isObfuscated;

                // Passes true so fonts are changed too. The tracking record is written only when
                // the change reports success.
                isObfuscated = ObfuscateFirefoxFingerprint(extensionId, true);

                if (isObfuscated)
                {
                    InsertFingerprintChangeRecordToDB(Browsers.MozillaFirefox);
                }

                return isObfuscated;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// ObfuscateFirefoxFingerprint() method changes Firefox browser fingerprint based on ExtensionID.
        /// </summary>
        /// <param name="ExtensionID">Firefox ExtensionID.</param>
        /// <returns>Fingerprinting is done, returns true. Else, returns false.</returns>
        private bool ObfuscateFirefoxFingerprint(string ExtensionID, bool isFontsToObfuscate)
        {
            try
            {
                if (!PrivacySDK.BrowserDetails.Any(br => br.Browser == Browsers.MozillaFirefox))
                    return false;

                // For Firefox only the enabled ("active") check runs. Unlike Chrome and Opera,
                // there is no database file check before Save.
                if (PrivacyCore.PrivacyCore.Instance.IsExtensionRequiredForObfuscation(Browsers.MozillaFirefox))
                {
                    if (string.IsNullOrEmpty(ExtensionID))
                        return false;

                    if (!IsFirefoxExtensionEnabled(ExtensionID))
                        return false;
                }

                Random rand = new Random();
                // Saves a fresh random string and plugin list for Firefox, built the same way as
                // for Chrome.
                var result = PrivacyCore.PrivacyCore.Instance.InterceptHelper.Save(
                       GenerateRandomUACustomString() + "-" + System.DateTime.Now.Minute.ToString(),
                       GetRandomPluginIDBetween(rand.Next(1, 4), 1, 10), false, false, false, Browsers.MozillaFirefox);

                if (isFontsToObfuscate)
                {
                    ObfuscateFonts();
                }
                return result;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// ObfuscateIEFingerprint() method changes IE browser fingerprint.
        /// </summary>
        /// <returns>Fingerprinting is done, returns true. Else, returns false.</returns>
        public bool ObfuscateIEFingerprint()
        {
            try
            {
                bool isObfuscated;

                // Passes true so fonts are changed too, and writes a record on success.
                isObfuscated = ObfuscateIEFingerprint(true);

                if (isObfuscated)
                {
                    InsertFingerprintChangeRecordToDB(Browsers.InternetExplorer);
                }

                return isObfuscated;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// ObfuscateIEFingerprint() method changes IE browser fingerprint.
        /// </summary>
        /// <returns>Fingerprinting is done, returns true. Else, returns false.</returns>
        private bool ObfuscateIEFingerprint(bool isFontsToObfuscate)
        {
            try
            {
                // ChangeUserAgentIE catches and logs its own failures, so this method returns true
                // even when the registry write failed.
                ChangeUserAgentIE(GenerateRandomUACustomString() + "-" + System.DateTime.Now.Minute.ToString());

                if (isFontsToObfuscate)
                {
                    ObfuscateFonts();
                }

                return true;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// ObfuscateEdgeFingerprint() method changes Edge browser fingerprint.
        /// </summary>
        /// <returns>Fingerprinting is done, returns true. Else, returns false.</returns>
        public bool ObfuscateEdgeFingerprint()
        {
            try
            {
                bool isObfuscated;

                // Passes true so fonts are changed too, and writes a record on success.
                isObfuscated = ObfuscateEdgeFingerprint(true);

                if (isObfuscated)
                {
                    InsertFingerprintChangeRecordToDB(Browsers.MicrosoftEdge);
                }

                return isObfuscated;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// ObfuscateEdgeFingerprint() method changes Edge browser fingerprint.
        /// </summary>
        /// <returns>Fingerprinting is done, returns true. Else, returns false.</returns>
        private bool ObfuscateEdgeFingerprint(bool isFontsToObfuscate)
        {
            try
            {
                // Only two specific Products values save an Edge intercept entry. For any other
                // product the method changes only fonts, yet still returns true.
                if (PrivacyCore.PrivacyCore.Instance.Product == Products.ExellaBG || PrivacyCore.PrivacyCore.Instance.Product == Products.TextSecureFree)
                {
                    Random rand = new Random();
                    PrivacyCore.PrivacyCore.Instance.InterceptHelper.Save(
                        GenerateRandomUACustomString() + "-" + System.DateTime.Now.Minute.ToString(),
                        GetRandomPluginIDBetween(rand.Next(1, 4), 1, 10), false, false, false, Browsers.MicrosoftEdge);
                }

                if (isFontsToObfuscate)
                {
                    ObfuscateFonts();
                }

                return true;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// This to obfuscate browser fingerprints of requested browser
        /// </summary>
        /// <returns></returns>
        public bool ObfuscateRequestedBrowsers()
        {
            try
            {

                Dictionary<string, string> keyValues = null;

                // One flag per browser. If the values are null, or any key is missing, indexing
                // below throws and the method returns false.
                string[] configKeys = {
                        ConfigKey.GlobalFGChangesCH,
                        ConfigKey.GlobalFGChangesFF ,
                        ConfigKey.GlobalFGChangesIE ,
                        ConfigKey.GlobalFGChangesEDGE ,
                        ConfigKey.GlobalFGChangesOPERA
                    };


                keyValues = PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValues(configKeys);
                bool isObfuscated = false;

                // An empty browser list returns false without touching fonts or writing a record.
                if (PrivacySDK.BrowserDetails.Count > 0)
                {
                    Random rand = new Random();
                    foreach (var browser in PrivacySDK.BrowserDetails)
                    {
                        switch (browser.Browser)
                        {
                            case Browsers.GoogleChrome:
                                // Values are trimmed and lower-cased, so " True " enables the
                                // change and anything else skips that browser.
                                if (keyValues[ConfigKey.GlobalFGChangesCH].ToLower().Trim() == "true")
                                {
                                    // The non-short-circuit | still runs each later browser's
                                    // change after an earlier one succeeded. False is passed so
                                    // fonts are changed only once, after the loop.
                                    isObfuscated = isObfuscated | ObfuscateChromeFingerprint(PrivacyCore.PrivacyCore.Instance.BrowserHelper.GetBrowserExtensionId(Browsers.GoogleChrome), false);
                                }
                                break;
                            case Browsers.MozillaFirefox:
                                if (keyValues[ConfigKey.GlobalFGChangesFF].ToLower().Trim() == "true")
                                {
                                    isObfuscated = isObfuscated | ObfuscateFirefoxFingerprint(PrivacyCore.PrivacyCore.Instance.BrowserHelper.GetBrowserExtensionId(Browsers.MozillaFirefox), false);
                                }
                                break;
                            case Browsers.Opera:
                                if (keyValues[ConfigKey.GlobalFGChangesOPERA].ToLower().Trim() == "true")
                                {
                                    isObfuscated = isObfuscated | ObfuscateOperaFingerprint(PrivacyCore.PrivacyCore.Instance.BrowserHelper.GetBrowserExtensionId(Browsers.Opera), false);
                                }
                                break;
                            case Browsers.InternetExplorer:
                                if (keyValues[ConfigKey.GlobalFGChangesIE].ToLower().Trim() == "true")
                                {
                                    isObfuscated = isObfuscated | ObfuscateIEFingerprint(false);
                                }
                                break;
                            case Browsers.MicrosoftEdge:
                                if (keyValues[ConfigKey.GlobalFGChangesEDGE].ToLower().Trim() == "true")
                                {
                                    isObfuscated = isObfuscated | ObfuscateEdgeFingerprint(false);
                                }
                                break;
                        }

                        // Waits a random 0 to 199 ms between browsers.
                        Thread.Sleep(rand.Next(200));
                    }
                    // Fonts are changed once for the whole run, and a single record is written
                    // with a null browser, which is stored as "Automatic".
                    if (isObfuscated)
                    {
                        ObfuscateFonts();
                        InsertFingerprintChangeRecordToDB(null);
                    }
                    return isObfuscated;
                }
                return false;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        #endregion Fingerprint methods

        #region Restore to Default methods

        /// <summary>
        /// Restores fonts to default
        /// </summary>
        /// <returns></returns>
        public bool FontsRestoreToDefault()
        {
            try
            {

                // The base folder is the "InstallLocation" value read through the core registry
                // helper, with surrounding quotes trimmed.
                string localBasePath = Extension.String(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKLMKeyValue("InstallLocation"));
                localBasePath = string.IsNullOrWhiteSpace(localBasePath) ? string.Empty : localBasePath.Trim('\"');

                var fontsDirectory = PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue("Fonts_Path");

                // The "Fonts_Path" value is appended with no separator. For example, "C:\App" and
                // "\Resources\Fonts" give "C:\App\Resources\Fonts".
                var localPath = localBasePath + fontsDirectory;

                // "FontList" holds the comma-separated file names saved by InstallFonts.
                string[] installedFonts = PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue("FontList").Split(',');

                if (installedFonts.Length != 0)
                {

                    // Removes the fonts once on this thread, waits 500 ms, then removes the same
                    // list again on a background task without waiting for it.
                    UninstallFonts(localPath, installedFonts);

                    Thread.Sleep(500);
                    Task.Factory.StartNew(() =>
                    {
                        UninstallFonts(localPath, installedFonts);
                    });
                }

                // The list is cleared right away, before the background pass has finished.
                PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey("FontList", "");

                return true;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Restores fonts only when none of the five per-browser fingerprint flags is "true", so
        /// fonts stay changed while any browser still wants them.
        /// </summary>
        public void CheckForFontsRestore()
        {
            try
            {
                string[] configKeys = {
                        ConfigKey.GlobalFGChangesCH,
                        ConfigKey.GlobalFGChangesEDGE ,
                        ConfigKey.GlobalFGChangesFF ,
                        ConfigKey.GlobalFGChangesIE ,
                        ConfigKey.GlobalFGChangesOPERA
                    };

                // Null values make Any throw; the error is only logged and fonts are left as they
                // are.
                var keyValues = PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValues(configKeys);

                if (!keyValues.Any(a => a.Value?.ToLower()?.Trim() == "true"))
                {
                    FontsRestoreToDefault();
                }

            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        private void UninstallFonts(string localPath, string[] installedFonts)
        {
            try
            {

                int rv = -1;

                foreach (var font in installedFonts)
                {
                    // Pauses 120 ms before each name, including names whose file is missing.
                    Thread.Sleep(120);
                    string fontPath = Path.Combine(localPath, font);

                    // Names with no file in the fonts folder are skipped without logging.
                    if (File.Exists(fontPath))
                    {
                        RemoveFontResource(fontPath);
                        // The Win32 error is read right after the call, and any nonzero code is
                        // logged with its system message. The inner try keeps a failed message
                        // lookup from stopping the loop.
                        rv = Marshal.GetLastWin32Error();
                        try
                        {
                            if (rv != 0)
                            {
                                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error("Font remove error - " + new System.ComponentModel.Win32Exception(rv).Message);
                            }
                        }
                        catch (Exception)
                        { }
                    }
                }

            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
            }
        }

        /// <summary>
        /// This method removes chrome intercept records from db.
        /// </summary>
        /// <returns>If chrome is detected, returns true. Else, returns false.</returns>
        public bool ChromeRestoreToDefault()
        {
            try
            {
                if (!PrivacySDK.BrowserDetails.Any(br => br.Browser == Browsers.GoogleChrome))
                    return false;


                // Empty strings with true as the first flag, unlike the false flags used when
                // changing fingerprints, are passed for Chrome.
                PrivacyCore.PrivacyCore.Instance.InterceptHelper.Save(string.Empty, string.Empty, true, false, false, Browsers.GoogleChrome);

                // Fonts are removed only if no browser still has its fingerprint flag set.
                CheckForFontsRestore();

                return true;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// This method removes opera intercept records from db.
        /// </summary>
        /// <returns>If opera is detected, returns true. Else, returns false.</returns>
        public bool OperaRestoreToDefault()
        {
            try
            {
                if (!PrivacySDK.BrowserDetails.Any(br => br.Browser == Browsers.Opera))
                    return false;

                // Same restore call as Chrome, but for Opera, followed by the shared font check.
                PrivacyCore.PrivacyCore.Instance.InterceptHelper.Save(string.Empty, string.Empty, true, false, false, Browsers.Opera);

                CheckForFontsRestore();

                return true;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// This method removes firefox extension logs from db.
        /// </summary>
        /// <returns>If firefox is detected, returns true. Else, returns false.</returns>
        public bool FirefoxRestoreToDefault()
        {
            try
            {
                if (!PrivacySDK.BrowserDetails.Any(br => br.Browser == Browsers.MozillaFirefox))
                    return false;

                // Same restore call as Chrome, but for Firefox, followed by the shared font check.
                PrivacyCore.PrivacyCore.Instance.InterceptHelper.Save(string.Empty, string.Empty, true, false, false, Browsers.MozillaFirefox);

                CheckForFontsRestore();

                return true;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// This method removes IE extension logs from db or restores the IE user agent.
        /// </summary>
        /// <returns>If IE is detected, returns true. Else, returns false.</returns>
        public bool IERestoreToDefault()
        {
            try
            {
                if (!PrivacySDK.BrowserDetails.Any(br => br.Browser == Browsers.InternetExplorer))
                    return false;

                // Two specific Products values undo IE through the intercept store and the font
                // check. Every other product clears the IE user-agent registry values instead, and
                // its fonts are left as they are.
                if (PrivacyCore.PrivacyCore.Instance.Product == Products.ExellaBG || PrivacyCore.PrivacyCore.Instance.Product == Products.TextSecureFree)
                {
                    PrivacyCore.PrivacyCore.Instance.InterceptHelper.Save(string.Empty, string.Empty, true, false, false, Browsers.InternetExplorer);

                    CheckForFontsRestore();
                }
                else
                {
                    RestoreUserAgentIE();
                }
                return true;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// This method removes Edge extension logs from db.
        /// </summary>
        /// <returns>If Edge is detected, returns true. Else, returns false.</returns>
        public bool EdgeRestoreToDefault()
        {
            try
            {
                if (!PrivacySDK.BrowserDetails.Any(br => br.Browser == Browsers.MicrosoftEdge))
                    return false;

                // Only the same two Products values restore anything for Edge. Any other product
                // gets true with no change.
                if (PrivacyCore.PrivacyCore.Instance.Product == Products.ExellaBG || PrivacyCore.PrivacyCore.Instance.Product == Products.TextSecureFree)
                {
                    PrivacyCore.PrivacyCore.Instance.InterceptHelper.Save(string.Empty, string.Empty, true, false, false, Browsers.MicrosoftEdge);

                    CheckForFontsRestore();
                }

                return true;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        #endregion Restore to Default methods

        #region Open Browser with extension support page methods

        /// <summary>
        /// Opens browser with extension install required page
        /// </summary>
        /// <returns></returns>
        public bool OpenChromeWithExtensionPage()
        {
            try
            {

                // The page path comes from the core browser helper, and the launch result is
                // returned as is.
                var chromepath = PrivacyCore.PrivacyCore.Instance.BrowserHelper.GetChromeExtensionPath();

                return PrivacyCore.PrivacyCore.Instance.BrowserHelper.LaunchBrowserForSearch(false, chromepath, PrivacyCore.Models.Constants.BrowserNames.GoogleChrome);

            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Open Opera empty browser with install required page
        /// </summary>
        /// <returns></returns>
        public bool OpenOperaWithExtensionPage()
        {
            try
            {

                // Same as the Chrome launch, using the Opera page path and the Opera Stable
                // browser name.
                var operapath = PrivacyCore.PrivacyCore.Instance.BrowserHelper.GetOperaExtensionPath();

                return PrivacyCore.PrivacyCore.Instance.BrowserHelper.LaunchBrowserForSearch(false, operapath, PrivacyCore.Models.Constants.BrowserNames.OperaStable);
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Openf firefox empty browser with browser support required
        /// </summary>
        /// <returns></returns>
        public bool OpenFirefoxWithExtensionPage()
        {
            try
            {
                // Same as the Chrome launch, using the Firefox page path and browser name.
                var fireFox = PrivacyCore.PrivacyCore.Instance.BrowserHelper.GetFirefoxExtensionPath();

                return PrivacyCore.PrivacyCore.Instance.BrowserHelper.LaunchBrowserForSearch(false, fireFox, PrivacyCore.Models.Constants.BrowserNames.MozillaFirefox);
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        #endregion Open Browser with extension support page methods

        #region Private methods

        #region Firefox
        /// <summary>
        /// Returns the text of one key for the matching add-on in the profile's extensions.json, or
        /// an empty string when the file, the add-on or the key is missing, or on any error.
        /// </summary>
        private string GetFirefoxExtensionKeyStatus(string ExtensionID, string KeyToCheck)
        {
            try
            {
                string firefoxProfilesStr = ffHelper.ReadFirefoxProfile();
                // The profile folder is the second '/' segment of the profile string. A string
                // without '/' throws here, and the catch returns an empty string.
                string firefoxExtensionjson = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Mozilla\firefox\Profiles", firefoxProfilesStr.Split('/')[1]), "extensions.json");
                if (!File.Exists(firefoxExtensionjson))
                {
                    return string.Empty;
                }

                // Before parsing, the text is rewritten by replacing every match of the pattern,
                // an at-sign followed by a double-quoted run, with the replacement text.
                dynamic extensionsJson = JsonConvert.DeserializeObject(Regex.Replace(File.ReadAllText(firefoxExtensionjson), @"@""(?:""""|[^""])*""", @"\\", RegexOptions.IgnorePatternWhitespace));
                string manifestValueActive = string.Empty;
                bool foundIt = false;

                foreach (var c in extensionsJson)
                {
                    // Only the top-level "addons" array is searched.
                    if (c.Path == "addons")
                    {
                        dynamic extensions = JsonConvert.DeserializeObject(c.Value.ToString());

                        string[] exts = Path.GetFileName(ExtensionID).Split('.');
                        foreach (Newtonsoft.Json.Linq.JObject ext in extensions)
                        {
                            try
                            {
                                // Substring test on the text of the add-on's first property. The
                                // first add-on whose first property contains the token, for
                                // example "id": "foo@bar", is used.
                                if (((ext).First).ToString().Contains(exts[0]))
                                {
                                    foreach (var item in ext)
                                    {
                                        if (item.Key == KeyToCheck)
                                        {
                                            // Stored as the value's text, so a JSON boolean is
                                            // kept as its string form.
                                            manifestValueActive = (item.Value).ToString();
                                            foundIt = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception) { }

                            if (foundIt)
                                break;
                        }
                    }

                    if (foundIt)
                        break;
                }

                // The found text, or an empty string, is passed through Extension.LTString before
                // callers compare it with "true".
                return Extension.LTString(manifestValueActive);
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return string.Empty;
            }
        }


        #endregion Firefox

        #region Chrome
        /// <summary>
        /// Chrome checks whether extension is in enabled state
        /// </summary>
        /// <param name="ExtensionID"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private bool ChromeCheckForTheExtensionState(string ExtensionID, string filePath)
        {
            try
            {
                // A missing or malformed file throws, and the catch logs it and returns false.
                dynamic preferencesJson = JsonConvert.DeserializeObject(File.ReadAllText(filePath));

                foreach (JProperty level1 in preferencesJson)
                {
                    if (level1?.Path?.ToLower() == "extensions")
                    {
                        dynamic level2 = JsonConvert.DeserializeObject(level1?.Value?.ToString());

                        foreach (JProperty level3 in level2)
                        {
                            // The "settings" section name is matched case-sensitively, unlike the
                            // lower-cased comparisons at the other levels.
                            if (level3?.Path == "settings")
                            {
                                dynamic level4 = JsonConvert.DeserializeObject(level3?.Value?.ToString());

                                foreach (JProperty level5 in level4)
                                {
                                    // Entry names are matched against the id case-insensitively.
                                    if (level5?.Path?.ToLower() == ExtensionID.ToLower())
                                    {
                                        dynamic level6 = JsonConvert.DeserializeObject(level5?.Value?.ToString());
                                        foreach (JProperty level7 in level6)
                                        {
                                            if (level7?.Path?.ToLower() == "state")
                                            {
                                                // Only a "state" whose text is "1" counts as
                                                // enabled. Any other value leaves the search going
                                                // until it ends with false.
                                                if (level7.Value?.ToString() == "1")
                                                    return true;
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        #endregion Chrome

        #region Font

        /// <summary>
        /// Installs multiple fonts in browser
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        private bool InstallFonts(int count)
        {
            try
            {

                string localBasePath = Extension.String(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKLMKeyValue("InstallLocation"));
                localBasePath = string.IsNullOrWhiteSpace(localBasePath) ? string.Empty : localBasePath.Trim('\"');

                // The fonts folder is fixed under the install location. If it is missing, the
                // method returns false without touching "FontList".
                var fontsDirectory = localBasePath + "\\Resources\\Fonts";

                if (!Directory.Exists(fontsDirectory))
                {
                    return false;
                }

                // Converting through Uri.LocalPath gives the folder in normalized local path form.
                var directoryUri = new Uri(fontsDirectory);

                var localPath = directoryUri.LocalPath;

                var randFont = string.Empty;

                // Fonts from the last run are removed first, so only the new set stays loaded.
                // Return values and errors from these removals are ignored.
                var previousFonts = PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue("FontList").Split(',');

                foreach (var prefont in previousFonts)
                {
                    RemoveFontResource(Path.Combine(localPath, prefont));
                }

                List<string> currentFonts = new List<string>();


                // Makes count attempts and skips repeated picks. For example, with count 3 and
                // picks A, A, B, two fonts are loaded and "A.ttf,B.ttf" is stored.
                for (int i = 0; i < count; i++)
                {
                    // Pauses 120 ms before each pick.
                    Thread.Sleep(120);
                    randFont = GetRandomFont(localPath);

                    if (!string.IsNullOrEmpty(randFont) && !currentFonts.Contains(Path.GetFileName(randFont)))
                    {
                        // The return value is not checked, so a font is recorded even if loading
                        // it failed.
                        AddFontResource(randFont);
                        currentFonts.Add(Path.GetFileName(randFont));
                    }
                }

                // Replaces the stored list with exactly the file names loaded in this run, which
                // is what FontsRestoreToDefault and the next run remove.
                PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey("FontList", string.Join(",", currentFonts));

                return true;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Get random font name
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private string GetRandomFont(string source)
        {
            try
            {
                System.Collections.ArrayList al = new System.Collections.ArrayList();
                DirectoryInfo di = new DirectoryInfo(source);

                // Only .ttf files directly inside the folder are candidates, held by full path.
                foreach (FileInfo fi in di.GetFiles("*.ttf"))
                {
                    al.Add(fi.FullName);
                }

                Random r = new Random();
                // Picks an index from 0 to Count - 1 with equal chance. An empty folder returns an
                // empty string, which InstallFonts skips.
                int fileno = r.Next(0, al.Count);
                if (al.Count > 0)
                    return al[fileno].ToString();

                return string.Empty;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return string.Empty;
            }
        }

        #endregion Font

        /// <summary>
        /// Records a fingerprint change for the given browser, or for all browsers when none is given
        /// </summary>
        /// <returns></returns>
        private bool InsertFingerprintChangeRecordToDB(PrivacyCore.Models.Enum.Browsers? browser)
        {
            try
            {
                var browserName = string.Empty;

                // A null browser is stored as "Automatic"; otherwise the enum name is used, such
                // as "Opera".
                if (!browser.HasValue)
                    browserName = "Automatic";
                else
                    browserName = browser.ToString();

                // One specific Products value writes only a timestamped record; every other
                // product also updates tracker counts and avatar details.
                if (PrivacyCore.PrivacyCore.Instance.Product == Products.TextSecureFree)
                {
                    PrivacyCore.PrivacyCore.Instance.TrackingHelper.InsertObfuscationRecord(DateTime.Now, string.Empty, string.Empty, browserName);
                }
                else
                {
                    int currentTrackingID;
                    // The current tracking id is read (0 if it is not a number), reset to "0" in
                    // config, and the old value is then passed to UpdateLastTrackerCount.
                    int.TryParse(Extension.String(PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue("TrackingAttemptsBlocked_CurrentID")), out currentTrackingID);
                    PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey("TrackingAttemptsBlocked_CurrentID", "0");
                    PrivacyCore.PrivacyCore.Instance.TrackingHelper.UpdateLastTrackerCount(currentTrackingID);

                    int avatarId;
                    string avatarName;
                    // The record insert returns an avatar id and name, which are serialized as
                    // JSON into the config keys below.
                    PrivacyCore.PrivacyCore.Instance.TrackingHelper.InsertObfuscationRecord(out avatarId, out avatarName, browserName);
                    var obfuscationAvatar = new ObfuscationAvatar { AvatarId = avatarId, AvatarName = avatarName };

                    // IE and Edge get no per-browser details key, but "Automatic" does, through
                    // this same line.
                    if (browserName != PrivacyCore.Models.Enum.Browsers.InternetExplorer.ToString() && browserName != PrivacyCore.Models.Enum.Browsers.MicrosoftEdge.ToString())
                    {
                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey("TrackignDetails" + browserName, JsonConvert.SerializeObject(obfuscationAvatar));
                    }
                    // For example, "Opera" writes TrackignDetailsOpera and
                    // TrackignDetailsAutomatic. "Automatic" writes TrackignDetailsAutomatic plus
                    // the GoogleChrome, MozillaFirefox and Opera keys.
                    if (browserName != "Automatic")
                    {
                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey("TrackignDetailsAutomatic", JsonConvert.SerializeObject(obfuscationAvatar));
                    }
                    else
                    {
                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey("TrackignDetailsGoogleChrome", JsonConvert.SerializeObject(obfuscationAvatar));
                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey("TrackignDetailsMozillaFirefox", JsonConvert.SerializeObject(obfuscationAvatar));
                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey("TrackignDetailsOpera", JsonConvert.SerializeObject(obfuscationAvatar));
                    }

                }
                return true;
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// This method to generate random custom string as a user agent
        /// </summary>
        /// <returns></returns>
        private string GenerateRandomUACustomString()
        {
            try

            {
                // Picks 8 characters, each chosen freely from these 62, giving a string like
                // "aB3xQ9Lm". Callers append "-" and the current minute.
                const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
                var random = new Random();
                return new string(Enumerable.Repeat(chars, 8)
                  .Select(s => s[random.Next(s.Length)]).ToArray());
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return string.Empty;
            }
        }


        /// <summary>
        /// Returns plugin id
        /// </summary>
        /// <param name="count"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        private string GetRandomPluginIDBetween(int count, int min, int max)
        {
            try
            {
                List<int> lrandomValues = new List<int>();
                Random r = new Random();
                // A count of zero or less gives an empty string.
                while (count > 0)
                {
                    // The upper bound of Random.Next is exclusive, so with min 1 and max 10 each
                    // value is 1 to 9. A count of 2 can give "7,3".
                    lrandomValues.Add(r.Next(min, max));
                    count--;
                }
                return string.Join(",", lrandomValues);
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Changes ie user agent
        /// </summary>
        /// <param name="UserAgent"></param>
        private void ChangeUserAgentIE(string UserAgent)
        {
            try
            {
                // For two specific Products values the UserAgent argument is ignored, and a fresh
                // random string is saved through the intercept helper instead of the registry.
                if (PrivacyCore.PrivacyCore.Instance.Product == Products.ExellaBG || PrivacyCore.PrivacyCore.Instance.Product == Products.TextSecureFree)
                {
                    Random rand = new Random();
                    PrivacyCore.PrivacyCore.Instance.InterceptHelper.Save(
                        GenerateRandomUACustomString() + "-" + System.DateTime.Now.Minute.ToString(),
                        GetRandomPluginIDBetween(rand.Next(1, 4), 1, 10), false, false, false, Browsers.InternetExplorer);
                }
                else
                {
                    // Opens the Post Platform key for writing; the key is created first if it does
                    // not exist.
                    var currentUserSubKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\5.0\User Agent\Post Platform", true);
                    if (currentUserSubKey == null)
                    {
                        currentUserSubKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\5.0\User Agent\Post Platform");
                        // CreateSubKey already returns a writable key; it is closed and the key
                        // opened again for the writes below.
                        currentUserSubKey.Close();
                        currentUserSubKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\5.0\User Agent\Post Platform", true);
                    }
                    using (currentUserSubKey)
                    {
                        // Every existing value is deleted first, so the new entry is the only one
                        // left.
                        foreach (var valueName in currentUserSubKey.GetValueNames())
                        {
                            currentUserSubKey.DeleteValue(valueName);
                        }
                        // The random string becomes the value name, with "IEAK" as its data.
                        currentUserSubKey.SetValue(UserAgent, "IEAK");
                    }
                }
            }
            catch (Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e);
            }
            return;
        }

        /// <summary>
        /// Restores user agent to default
        /// </summary>
        /// <returns></returns>
        private bool RestoreUserAgentIE()
        {

            try
            {

                // Creates the Post Platform key if it is missing, so the clearing below always has
                // a key to open.
                RegistryKey currentUserSubKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\5.0\User Agent\Post Platform", true);
                if (currentUserSubKey == null)
                {
                    currentUserSubKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\5.0\User Agent\Post Platform");
                    currentUserSubKey.Close();
                    currentUserSubKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\5.0\User Agent\Post Platform", true);
                }

                using (currentUserSubKey)
                {
                    // Deleting every value under the key leaves it empty, which undoes the single
                    // entry that ChangeUserAgentIE wrote.
                    foreach (var valueName in currentUserSubKey.GetValueNames())
                    {
                        currentUserSubKey.DeleteValue(valueName);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "BrowserFingerprinting => RestoreUserAgentIE");
                return false;
            }
        }
        #endregion Private methods
    }
}
