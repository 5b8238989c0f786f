/*
 * Maps a product edition to the names, registry paths, folders, file paths and settings that
 * edition uses, and reads a few values from the registry, environment and current culture. A
 * Generic is built with one Products value. Every getter switches on that Product field at call
 * time, so changing the public field later changes every answer. The path getters build on each
 * other: GetLocalAppDataPath gives the data root, and GetDBPath, GetApplicationFolder,
 * GetErrorLogLocation and LocalAppDataValid extend or check it. Most getters catch exceptions, log
 * them through the shared PrivacyCore instance using null-conditional calls, and return an empty
 * or neutral value instead of throwing.
 */
namespace PrivacyCore.Helper
{
    #region Namespace

    using Microsoft.Win32;
    using NLog;
    using global::PrivacyCore.Models.Enum;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using global::PrivacyCore.Models;

    #endregion

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("9786AABC-241A-4FD8-9388-A5A9D867F108")]
    public class Generic
    {
        #region Porperty members

        /// <summary>
        /// Gets or sets the Products
        /// </summary>
        public Products Product = global::PrivacyCore.Models.Enum.Products.MIDALINAntiTrack;

        #endregion

        /// <summary>
        /// Stores the edition that every getter switches on and replaces the field's initial value.
        /// Product stays a public field, so code that reassigns it after construction changes the
        /// result of every later call on this object.
        /// </summary>
        public Generic(Models.Enum.Products product)
        {
            this.Product = product;;
        }

        #region Protocol methods

        /// <summary>
        /// Each edition maps to its own executable. Unlisted values fall back to the MIDALIN one.
        /// </summary>
        public string GetMainAppName()
        {
            // The try/catch shape here is repeated across the class: any exception is logged
            // through the shared instance, with every step null-conditional so a missing logger
            // adds no second exception, and the caller gets an empty string instead of an
            // exception.
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        return "VelrarenAntiTrackPremium.exe";
                    case Products.MIDALINAntiTrack:
                        return "MIDALINAntiTrack.exe";
                    // Unlisted enum values get the same executable as the second edition, as the
                    // summary states, rather than an empty string.
                    default:
                        return "MIDALINAntiTrack.exe";
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns a per-edition event name. Only the text of the name depends on Product; any code
        /// that pairs on this name must use exactly the same string for the pairing to work.
        /// </summary>
        public string GetEventWaitForNFClose()
        {
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        return "AVATP_NF-GLOBAL_CloseApplication";
                    case Products.MIDALINAntiTrack:
                        return "AVGATP_NF-GLOBAL_CloseApplication";
                    default:
                        return "AVGATP_NF-GLOBAL_CloseApplication";
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Get Systray app close ID
        /// </summary>
        /// <returns></returns>
        public string GetEventwaithandleName()
        {
            // Same shape as GetEventWaitForNFClose, with a different set of names. Unknown
            // editions share the second edition's name.
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        return "AV-GLOBAL_CloseApplication";
                    case Products.MIDALINAntiTrack:
                        return "MIDALIN-GLOBAL_CloseApplication";
                    default:
                        return "MIDALIN-GLOBAL_CloseApplication";
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Has no try/catch, unlike most getters, and unknown editions get an empty string rather
        /// than the second edition's value. Callers should check for empty before using the code.
        /// </summary>
        public string GetAlphaProductCode()
        {
            switch (Product)
            {
                case Products.VelrarenAntiTrack:
                    return "1903B83E-4CBD-48A9-A624-3F15414F8EF1";
                case Products.MIDALINAntiTrack:
                    return "1993E2B4-0E56-49FC-B10D-72FD8825F850";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The path begins with a backslash so it can be appended directly to a base folder without
        /// adding a separator. Unknown editions get an empty string, which leaves a bare base
        /// folder when appended.
        /// </summary>
        public string GetAlphaLicenseRelativePath()
        {
            switch (Product)
            {
                case Products.VelrarenAntiTrack:
                    return "\\VELRAREN Software\\AntiTrack\\Subscription\\license.avgat.lic";
                case Products.MIDALINAntiTrack:
                    return "\\MIDALIN\\AntiTrack\\Subscription\\license.avgat.lic";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The path is relative to a registry hive and has no hive prefix, so the caller chooses
        /// which hive root to open it under. Unknown editions get an empty string.
        /// </summary>
        public string GetAlphaRegistryPath()
        {
            switch (Product)
            {
                case Products.VelrarenAntiTrack:
                    return "SOFTWARE\\VELRAREN Software\\Subscriptions\\ActiveProducts";
                case Products.MIDALINAntiTrack:
                    return "SOFTWARE\\MIDALIN\\Subscriptions\\ActiveProducts";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The path is relative to HKEY_CURRENT_USER, where GetHKCUAppRegistryKey opens it. Unknown
        /// editions share the second edition's path.
        /// </summary>
        public string GetHKCUPath()
        {
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        return "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\APTimenVersion";
                    case Products.MIDALINAntiTrack:
                        return "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\MIDALINTimenVersion";
                    default:
                        return "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\MIDALINTimenVersion";
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// This path names the WOW6432Node view explicitly. GetHKLMAppRegistryKey tries it before
        /// the path from GetHKLMPath.
        /// </summary>
        public string GetHKLMWow64Path()
        {
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        return "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\VelrarenAntiTrackPremium";
                    case Products.MIDALINAntiTrack:
                        return "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\MIDALINAntiTrack";
                    default:
                        return "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\MIDALINAntiTrack";
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Same key name as GetHKLMWow64Path without the WOW6432Node segment; GetHKLMAppRegistryKey
        /// uses it only when the WOW6432Node key is absent.
        /// </summary>
        public string GetHKLMPath()
        {
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        return "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\VelrarenAntiTrackPremium";
                    case Products.MIDALINAntiTrack:
                        return "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\MIDALINAntiTrack";
                    default:
                        return "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\MIDALINAntiTrack";
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds the per-edition data root as a base folder plus a backslash and the edition
        /// folder name. This folder name must stay in step with GetAppFolderName, which returns the
        /// same strings for the same editions.
        /// </summary>
        public string GetLocalAppDataPath()
        {
            try
            {
                var appFolderName = string.Empty;

                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        appFolderName = "VelrarenAntiTrackPremium";
                        break;
                    case Products.MIDALINAntiTrack:
                        appFolderName = "MIDALINAntiTrack";
                        break;
                    default:
                        appFolderName = "MIDALINAntiTrack";
                        break;
                }

                // The variable is read again when building the result, so a non-empty value is
                // needed only to pick this branch over the TEMP fallback.
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LOCALAPPDATA")))
                {
                    return Environment.GetEnvironmentVariable("LOCALAPPDATA") + "\\" + appFolderName;
                }

                return Directory.GetParent(Environment.GetEnvironmentVariable("TEMP")).FullName + "\\" + appFolderName;
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// All three branches return the same value, so the key does not vary by edition or fall
        /// back differently for unknown editions.
        /// </summary>
        public string GetDBKey()
        {
            switch (this.Product)
            {
                case Products.VelrarenAntiTrack:
                    return "DB_PASSWORD_PLACEHOLDER";
                case Products.MIDALINAntiTrack:
                    return "DB_PASSWORD_PLACEHOLDER";
                default:
                    return "DB_PASSWORD_PLACEHOLDER";
            }
        }

        public string GetDBPath()
        {
            switch (Product)
            {
                case Products.VelrarenAntiTrack:
                    return this.GetLocalAppDataPath() + "\\Data\\MyTestSQLCompactDB.sdf";
                case Products.MIDALINAntiTrack:
                    return this.GetLocalAppDataPath() + "\\Data\\MyTestSQLCompactDB.sdf";
                default:
                    return this.GetLocalAppDataPath() + "\\Data\\MyTestSQLCompactDB.sdf";
            }
        }

        /// <summary>
        /// The edition folder name is repeated inside the data root. For example, a root of
        /// ...\Local\MIDALINAntiTrack gives ...\Local\MIDALINAntiTrack\MIDALINAntiTrackFiles.
        /// </summary>
        public string GetApplicationFolder()
        {
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        return this.GetLocalAppDataPath() + "\\VelrarenAntiTrackPremiumFiles";
                    case Products.MIDALINAntiTrack:
                        return this.GetLocalAppDataPath() + "\\MIDALINAntiTrackFiles";
                    default:
                        return this.GetLocalAppDataPath() + "\\MIDALINAntiTrackFiles";
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// The Velraren edition uses a differently named whitelist file, so the two editions do not
        /// read each other's whitelist.
        /// </summary>
        public string GetCookieWhitelistPath()
        {
            switch (Product)
            {
                case Products.VelrarenAntiTrack:
                    return GetApplicationFolder() + "\\CookieWhitelistV5.txt";
                case Products.MIDALINAntiTrack:
                    return GetApplicationFolder() + "\\CookieWhitelist.txt";
                default:
                    return GetApplicationFolder() + "\\CookieWhitelist.txt";
            }
        }

        /// <summary>
        /// Unlike GetCookieWhitelistPath, the file name of the default list is the same for every
        /// edition; only the application folder around it differs.
        /// </summary>
        public string GetDefaultCookieWhitelistPath()
        {
            return this.GetApplicationFolder() + "\\DefaultCookieWhitelist.txt";
        }

        /// <summary>
        /// The log folder sits directly under the data root, beside Data, and not inside the folder
        /// from GetApplicationFolder.
        /// </summary>
        public string GetErrorLogLocation()
        {
            return GetLocalAppDataPath() + "\\Log";
        }

        /// <summary>
        /// Returns a threshold per category name. Every edition currently gets identical values,
        /// and a new dictionary is built on each call, so a caller can change its copy without
        /// affecting other callers.
        /// </summary>
        public Dictionary<string, int> GetCategoryThreshold()
        {
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        // Keys use the default string comparer, so a lookup must match the key's
                        // exact case, for example "socialMedia" and not "socialmedia".
                        return new Dictionary<string, int>
                        {
                            { "generic", 50 },
                            { "news", 45 },
                            { "socialMedia", 45 },
                            { "finance", 45 },
                            { "government", 45 },
                            { "EllaLioTestTracker", 50 }
                        };
                    case Products.MIDALINAntiTrack:
                        return new Dictionary<string, int>
                        {
                            { "generic", 50 },
                            { "news", 45 },
                            { "socialMedia", 45 },
                            { "finance", 45 },
                            { "government", 45 },
                            { "EllaLioTestTracker", 50 }
                        };
                    default:
                        return new Dictionary<string, int>
                        {
                            { "generic", 50 },
                            { "news", 45 },
                            { "socialMedia", 45 },
                            { "finance", 45 },
                            { "government", 45 },
                            { "EllaLioTestTracker", 50 }
                        };
                }
            }
            catch (Exception ex)
            {
                // This method returns null on error, unlike the list getters, which return empty
                // arrays, so callers must check the result before indexing it.
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Process names of browsers allowed for HTTP handling. The array is the same for every
        /// edition and is newly allocated on each call.
        /// </summary>
        public string[] GetHttpAllowedBrowsers()
        {
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        return new string[] { "chrome.exe", "firefox.exe", "opera.exe", "microsoftedgecp.exe", "iexplore.exe" };
                    case Products.MIDALINAntiTrack:
                        return new string[] { "chrome.exe", "firefox.exe", "opera.exe", "microsoftedgecp.exe", "iexplore.exe" };
                    default:
                        return new string[] { "chrome.exe", "firefox.exe", "opera.exe", "microsoftedgecp.exe", "iexplore.exe" };
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return new string[] { };
            }
        }

        /// <summary>
        /// The HTTPS list is the HTTP list from GetHttpAllowedBrowsers without its second entry, so
        /// that process is allowed for HTTP but not for HTTPS.
        /// </summary>
        public string[] GetHttpsAllowedBrowsers()
        {
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        return new string[] { "chrome.exe", "opera.exe", "microsoftedgecp.exe", "iexplore.exe" };
                    case Products.MIDALINAntiTrack:
                        return new string[] { "chrome.exe", "opera.exe", "microsoftedgecp.exe", "iexplore.exe" };
                    default:
                        return new string[] { "chrome.exe", "opera.exe", "microsoftedgecp.exe", "iexplore.exe" };
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return new string[] { };
            }
        }

        /// <summary>
        /// Returns the same folder names that GetLocalAppDataPath appends, so the two must change
        /// together or paths built from each will disagree.
        /// </summary>
        public string GetAppFolderName()
        {
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        return "VelrarenAntiTrackPremium";
                    case Products.MIDALINAntiTrack:
                        return "MIDALINAntiTrack";
                    default:
                        return "MIDALINAntiTrack";
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Currently returns exactly the same strings as GetAppFolderName for every edition.
        /// </summary>
        public string GetAppName()
        {
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        return "VelrarenAntiTrackPremium";
                    case Products.MIDALINAntiTrack:
                        return "MIDALINAntiTrack";
                    default:
                        return "MIDALINAntiTrack";
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// License types accepted per edition. Both known editions accept the same two types.
        /// </summary>
        public string[] GetAllowedLicense()
        {
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        return new string[] { "basic", "freeunlimited" };
                    case Products.MIDALINAntiTrack:
                        return new string[] { "basic", "freeunlimited" };
                    // Unknown editions get an empty array, so no license type matches for them,
                    // while most other getters fall back to the second edition.
                    default:
                        return new string[] { };
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return new string[] { };
            }
        }

        /// <summary>
        /// The data root is valid only if both the folder and the database file exist.
        /// </summary>
        public bool LocalAppDataValid()
        {
            try
            {
                // The || stops at the first missing item, so the database file is not checked when
                // the folder is absent. An empty path from GetLocalAppDataPath makes
                // Directory.Exists return false, so the result is false.
                if (!System.IO.Directory.Exists(GetLocalAppDataPath())
                    || !System.IO.File.Exists(GetDBPath()))
                    return false;
                else
                    return true;
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return false;
            }
        }

        #endregion


        /// <summary>
        /// Combines the shared instance's data root with this object's folder name.
        /// </summary>
        public string GetLocalAppFolderName()
        {
            try
            {
                // When PrivacyCore.Instance is null, the null-conditional call yields null, which
                // concatenates as empty, so the result is a backslash followed by the folder name.
                // A null CommonHelper throws, and the catch returns an empty string.
                return PrivacyCore.Instance?.CommonHelper.GetLocalAppDataPath() + "\\" + this.GetAppFolderName();
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Get language code.
        /// </summary>
        /// <returns></returns>
        public int GetLanguageCode()
        {
            // Reads the installer language from the registry through the shared RegistryHelper.
            // Any integer that parses is returned as is, with no check that it matches a defined
            // Language value.
            try
            {
                int language = (int)Language.English; //English - United states

                // TryParse always writes its out argument, so the default is kept only when the
                // value is missing, empty or not a number.
                return int.TryParse(Convert.ToString(PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("InstallerLanguage")), out int parsed) ? parsed : language;
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return (int)Language.English;
            }
        }

        /// <summary>
        /// Maps the current culture's two-letter ISO language name to a Language value. The
        /// branches are tested in order and the first Contains match wins. For example, the culture
        /// de-DE gives "de", which returns German. Any name matching no branch returns English.
        /// </summary>
        public int CheckMachineLanguage()
        {
            try
            {
                string systemLanguage = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                // An empty or whitespace name is treated as "en", and any other name is lowercased
                // and trimmed before matching.
                systemLanguage = string.IsNullOrWhiteSpace(systemLanguage) ? "en" : systemLanguage.ToLower().Trim();
                if (systemLanguage.Contains("en"))
                {
                    return (int)Language.English;
                }
                else if (systemLanguage.Contains("de"))
                {
                    return (int)Language.German;
                }
                else if (systemLanguage.Contains("es"))
                {
                    return (int)Language.Spanish;
                }
                else if (systemLanguage.Contains("fr"))
                {
                    return (int)Language.French;
                }
                else if (systemLanguage.Contains("it"))
                {
                    return (int)Language.Italian;
                }
                else if (systemLanguage.Contains("ja"))
                {
                    return (int)Language.Japanese;
                }
                else if (systemLanguage.Contains("nl"))
                {
                    return (int)Language.Dutch;
                }
                else if (systemLanguage.Contains("pl"))
                {
                    return (int)Language.Polish;
                }
                else if (systemLanguage.Contains("ru"))
                {
                    return (int)Language.Russian;
                }
                else if (systemLanguage.Contains("zh"))
                {
                    return (int)Language.Chinese;
                }
                else if (systemLanguage.Contains("ar"))
                {
                    return (int)Language.Arabic;
                }
                else if (systemLanguage.Contains("zh-CHT"))
                {
                    return (int)Language.ChineseTraditional;
                }
                else if (systemLanguage.Contains("cs"))
                {
                    return (int)Language.Czech;
                }
                else if (systemLanguage.Contains("da"))
                {
                    return (int)Language.Danish;
                }
                else if (systemLanguage.Contains("fi"))
                {
                    return (int)Language.Finnish;
                }
                else if (systemLanguage.Contains("hu"))
                {
                    return (int)Language.Hungarian;
                }
                else if (systemLanguage.Contains("ko"))
                {
                    return (int)Language.Korean;
                }
                else if (systemLanguage.Contains("no") || systemLanguage.Contains("nb"))
                {
                    // Both "no" and "nb" return Norwegian, so either form of the culture name
                    // selects the same language.
                    return (int)Language.Norwegian;
                }
                else if (systemLanguage.Contains("pt"))
                {
                    return (int)Language.Portuguese;
                }
                else if (systemLanguage.Contains("sk"))
                {
                    return (int)Language.Slovak;
                }
                else if (systemLanguage.Contains("sv"))
                {
                    return (int)Language.Swedish;
                }
                else if (systemLanguage.Contains("tr"))
                {
                    return (int)Language.Turkish;
                }
                else
                {
                    // Any language without its own branch falls back to English.
                    return (int)Language.English;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }

            // Reached only after the catch has logged an exception, because every branch of the
            // try returns.
            return (int)Language.English;
        }

        /// <summary>
        /// Unknown editions get an empty string, unlike most name getters here, which fall back to
        /// the MIDALIN value.
        /// </summary>
        public string GetFileNameForSystemStart()
        {
            try
            {
                switch (this.Product)
                {
                    case Products.VelrarenAntiTrack:
                        return "VelrarenAntiTrackPremiumStart";
                    case Products.MIDALINAntiTrack:
                        return "MIDALINAntiTrackStart";
                    default:
                        return string.Empty;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Counts items rather than measuring bytes. With isFile true it counts every file in the
        /// folder and all its subfolders; with isFile false it counts only the folder's immediate
        /// subfolders.
        /// </summary>
        public int GetFolderTotalSize(string path, bool isFile)
        {
            int count = 0;
            try
            {
                // Surrounding double quotes are stripped, so "C:\x" in quotes becomes C:\x. Null
                // or whitespace becomes an empty string, which fails the Exists check.
                path = string.IsNullOrWhiteSpace(path) ? string.Empty : path.Trim(new char[] { '"' });
                // A path that does not exist, or is a file, returns 0 without logging anything.
                if (System.IO.Directory.Exists(path))
                {
                    if (isFile)
                    {
                        // Count runs the enumeration to its end, so an error partway through, such
                        // as a folder that cannot be read, leaves count at 0 instead of a partial
                        // total, and the exception is logged.
                        count = System.IO.Directory.EnumerateFiles(path, "*", System.IO.SearchOption.AllDirectories).Count();
                    }
                    else
                    {
                        count = System.IO.Directory.EnumerateDirectories(path, "*", System.IO.SearchOption.TopDirectoryOnly).Count();
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance.LogHelper.Logger.Error(ex);
            }
            return count;
        }

        /// <summary>
        /// Get product name.
        /// </summary>
        /// <returns></returns>
        public string GetProductName()
        {
            // Display name with a space between words. Unknown editions share the second edition's
            // name.
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        return "Velraren AntiTrack";
                    case Products.MIDALINAntiTrack:
                        return "MIDALIN AntiTrack";
                    default:
                        return "MIDALIN AntiTrack";
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Tries the WOW6432Node uninstall key first and the native-view key only when that one is
        /// absent, both read-only. The caller owns the returned RegistryKey and must dispose it. The
        /// result is null when neither key exists or on error.
        /// </summary>
        public RegistryKey GetHKLMAppRegistryKey()
        {
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(this.GetHKLMWow64Path(), false);
                if (key == null)
                {
                    // The fallback key is opened read-only too, so no write access to HKLM is needed.
                    key = Registry.LocalMachine.OpenSubKey(this.GetHKLMPath(), false);
                }
                return key;
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Opens the HKCU key from GetHKCUPath with write access. The caller owns the returned
        /// RegistryKey and must dispose it. The result is null when the key does not exist or when
        /// opening it fails.
        /// </summary>
        public RegistryKey GetHKCUAppRegistryKey()
        {
            try
            {
                return Registry.CurrentUser.OpenSubKey(this.GetHKCUPath(), true);
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Every branch returns an empty string, so the result is the same for every edition.
        /// </summary>
        public string GetShortcutAppName()
        {
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        return "";
                    case Products.MIDALINAntiTrack:
                        return "";
                    default:
                        return "";
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Only the Velraren edition has a value; the others get an empty string.
        /// </summary>
        public string GetTrackingID()
        {
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        return "TRACKING_ID_PLACEHOLDER";
                    case Products.MIDALINAntiTrack:
                        return "";
                    default:
                        return string.Empty;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// The version is returned as the string "1" for every edition, not as a number.
        /// </summary>
        public string GetProtocolVersion()
        {
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        return "1";
                    case Products.MIDALINAntiTrack:
                        return "1";
                    default:
                        return "1";
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Number of months of data kept before old records are deleted: 3 for Velraren and 12 for
        /// MIDALIN. 0 is returned for unknown editions or on error.
        /// </summary>
        public int GetMonthCountToDeleteOldData()
        {
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        return 3;
                    case Products.MIDALINAntiTrack:
                        return 12;
                    default:
                        return 0;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return 0;
            }
        }

        /// <summary>
        /// Builds the supported language list for the edition. Both known editions get the same 21
        /// languages in the same order, unknown editions get an empty list, and a new list is built
        /// on each call.
        /// </summary>
        public List<Language> GetLanguages()
        {
            List<Language> languages = new List<Language>();
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        languages.Add(Language.ChineseTraditional);
                        languages.Add(Language.Czech);
                        languages.Add(Language.Danish);
                        languages.Add(Language.German);
                        languages.Add(Language.English);
                        languages.Add(Language.Finnish);
                        languages.Add(Language.Spanish);
                        languages.Add(Language.French);
                        languages.Add(Language.Hungarian);
                        languages.Add(Language.Italian);
                        languages.Add(Language.Japanese);
                        languages.Add(Language.Korean);
                        languages.Add(Language.Dutch);
                        languages.Add(Language.Norwegian);
                        languages.Add(Language.Polish);
                        languages.Add(Language.Portuguese);
                        languages.Add(Language.Russian);
                        languages.Add(Language.Slovak);
                        languages.Add(Language.Swedish);
                        languages.Add(Language.Turkish);
                        languages.Add(Language.Chinese);
                        break;
                    case Products.MIDALINAntiTrack:
                        languages.Add(Language.ChineseTraditional);
                        languages.Add(Language.Czech);
                        languages.Add(Language.Danish);
                        languages.Add(Language.German);
                        languages.Add(Language.English);
                        languages.Add(Language.Finnish);
                        languages.Add(Language.Spanish);
                        languages.Add(Language.French);
                        languages.Add(Language.Hungarian);
                        languages.Add(Language.Italian);
                        languages.Add(Language.Japanese);
                        languages.Add(Language.Korean);
                        languages.Add(Language.Dutch);
                        languages.Add(Language.Norwegian);
                        languages.Add(Language.Polish);
                        languages.Add(Language.Portuguese);
                        languages.Add(Language.Russian);
                        languages.Add(Language.Slovak);
                        languages.Add(Language.Swedish);
                        languages.Add(Language.Turkish);
                        languages.Add(Language.Chinese);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance.LogHelper.Logger.Error(ex);
            }

            return languages;
        }

        /// <summary>
        /// These names are the same strings that GetFilterPath reads as registry value names.
        /// Unknown editions leave the switch and get an empty string.
        /// </summary>
        public string GetNetFilterAppName()
        {
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        return "VelrarenAntiTrackPremiumFilter";
                    case Products.MIDALINAntiTrack:
                        return "MIDALINAntiTrackFilter";
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance.LogHelper.Logger.Error(ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads the registry value named for the edition through the shared RegistryHelper.
        /// Unknown editions read the second edition's value, even though GetNetFilterAppName
        /// returns empty for them. If Instance or RegistryHelper is null, the whole
        /// null-conditional chain short-circuits and the method returns null, not an empty string.
        /// </summary>
        public string GetFilterPath()
        {
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        return PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("VelrarenAntiTrackPremiumFilter").String();
                    case Products.MIDALINAntiTrack:
                        return PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("MIDALINAntiTrackFilter").String();
                    default:
                        return PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("MIDALINAntiTrackFilter").String();
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Maps a Language to the code used for it. English gives "en-us", which is longer than two
        /// letters. Both Chinese values give "zh", so the mapping cannot be reversed. Unlisted
        /// values give "en-us".
        /// </summary>
        public string GetTwoLetterLanguageCode(Language language)
        {
            try
            {
                switch (language)
                {
                    case Language.German:
                        return "de";
                    case Language.English:
                        return "en-us";
                    case Language.Spanish:
                        return "es";
                    case Language.French:
                        return "fr";
                    case Language.Italian:
                        return "it";
                    case Language.Japanese:
                        return "ja";
                    case Language.Dutch:
                        return "nl";
                    case Language.Russian:
                        return "ru";
                    case Language.ChineseTraditional:
                    case Language.Chinese:
                        return "zh";
                    case Language.Czech:
                        return "cs";
                    case Language.Danish:
                        return "da";
                    case Language.Finnish:
                        return "fi";
                    case Language.Hungarian:
                        return "hu";
                    case Language.Korean:
                        return "ko";
                    case Language.Norwegian:
                        // Norwegian maps to "nb" here; CheckMachineLanguage detects it from "no"
                        // or "nb".
                        return "nb";
                    case Language.Polish:
                        return "pl";
                    case Language.Portuguese:
                        return "pt";
                    case Language.Slovak:
                        return "sk";
                    case Language.Swedish:
                        return "sv";
                    case Language.Turkish:
                        return "tr";
                    default:
                        return "en-us";
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return "en-us";
            }
        }

        /// <summary>
        /// Turns a cleanup interval in hours, given as a string, into a score that grows with the
        /// interval: for example "24" gives 4 and "168" gives 5. The cases compare bare numbers,
        /// not the H-prefixed names in the note. Null, "NONE" and any other text give 6.
        /// </summary>
        public int GetCookieSchedulerScore(string scheduler)
        {
            try
            {
                switch (scheduler)   //NONE, H3, H6, H12, H24, H168
                {
                    case "168":
                        return 5;
                    case "24":
                        return 4;
                    case "12":
                        return 3;
                    case "6":
                        return 2;
                    case "3":
                        return 1;
                    case "1":
                        return 0;
                    default:
                        return 6;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                // The error result of 0 is the same score that "1" gets, so callers cannot tell an
                // error from a one-hour interval.
                return 0;
            }
        }

        /// <summary>
        /// Only the Velraren edition installs the VC++ runtime.
        /// </summary>
        public bool IsToInstallVCPlus()
        {
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        return true;
                    case Products.MIDALINAntiTrack:
                        return false;
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Both known editions return true only for the one browser value tested and false for all
        /// others.
        /// </summary>
        public bool IsExtensionRequiredForObfuscation(Browsers browser)
        {
            try
            {
                switch (this.Product)
                {
                    case Products.VelrarenAntiTrack:
                        return (browser == Browsers.MozillaFirefox ? true : false);
                    case Products.MIDALINAntiTrack:
                        return (browser == Browsers.MozillaFirefox ? true : false);
                    default:
                        // Unknown editions leave the switch and reach the final return false.
                        break;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }

            return false;
        }

        /// <summary>
        /// Reads the InstallLocation value through the shared RegistryHelper and strips surrounding
        /// double quotes. For example, a stored value of "C:\Program Files\App" in quotes gives
        /// C:\Program Files\App. If Instance or RegistryHelper is null, the chain short-circuits to
        /// null.
        /// </summary>
        public string GetAppPath()
        {
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        return PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("InstallLocation").String().Trim(new char[] { '"' });
                    case Products.MIDALINAntiTrack:
                        return PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("InstallLocation").String().Trim(new char[] { '"' });
                    default:
                        return PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("InstallLocation").String().Trim(new char[] { '"' });
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Only the Velraren value contains spaces.
        /// </summary>
        public string GetGA_AppName()
        {
            try
            {
                switch (Product)
                {
                    case Products.VelrarenAntiTrack:
                        return "Velraren AntiTrack Premium";
                    case Products.MIDALINAntiTrack:
                        return "MIDALINAntiTrack";
                    default:
                        return "MIDALINAntiTrack";
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the HKLM native-messaging registry key for a browser. The Velraren edition
        /// always gets an empty string, and any browser not listed also gets an empty string.
        /// </summary>
        public string GetNativeMessagingKey(Browsers browsers)
        {
            try
            {
                // The browser is matched first and the edition second, so any browser without a
                // case returns empty whatever the edition.
                switch (browsers)
                {
                    case Browsers.GoogleChrome:
                        if (this.Product == Products.VelrarenAntiTrack)
                        {
                            return string.Empty;
                        }
                        else
                        {
                            return global::PrivacyCore.Models.Constants.HKLMRegistryKey.MIDALINChromeNativeMessaging;
                        }
                    case Browsers.MozillaFirefox:
                        if (this.Product == Products.VelrarenAntiTrack)
                        {
                            return string.Empty;
                        }
                        else
                        {
                            return global::PrivacyCore.Models.Constants.HKLMRegistryKey.AVGFFNativeMessaging;
                        }
                    case Browsers.Opera:
                        if (this.Product == Products.VelrarenAntiTrack)
                        {
                            return string.Empty;
                        }
                        else
                        {
                            return global::PrivacyCore.Models.Constants.HKLMRegistryKey.MIDALINOperaNativeMessaging;
                        }
                    // Browsers not listed break out of the switch and get the empty string
                    // returned at the end.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance.LogHelper.Logger.Error(ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Only the MIDALIN edition requires certificate verification. Unknown editions and errors
        /// return false.
        /// </summary>
        public bool IsDigitalCertificateVerificationRequired()
        {
            try
            {
                switch (this.Product)
                {
                    case Products.VelrarenAntiTrack:
                        return false;
                    case Products.MIDALINAntiTrack:
                        return true;
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }

            // Reached only after the catch has logged an exception, because every branch of the
            // switch returns.
            return false;
        }
    }
}
