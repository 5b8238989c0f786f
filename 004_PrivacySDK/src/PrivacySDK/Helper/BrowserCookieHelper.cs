/*
 * Counts and clears cookies, history and cached browser data for five browsers in the current
 * Windows user's profile, and exposes this to COM. SQLite cookie stores are counted on a temporary
 * copy, leaving out rows that match the default whitelist. Folder stores are counted by files
 * whose text contains no whitelist entry. ClearBrowserHistoryAndStoredData refuses to run while
 * the named browser is open; otherwise it hands the BrowserAttribute list to a per-browser routine
 * that deletes files, folders and cookie rows, sparing matches of the merged user and default
 * whitelist. ClearSelectedContent and ClearCookiesOnScheduler count before and after a clear. The
 * class has no fields, and whitelists are reread on each use.
 */
using Newtonsoft.Json;
using PrivacyCore;
using PrivacyCore.Helper;
using PrivacyCore.Models;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using PrivacyCore.Models.Enum;
using Extension = PrivacyCore.Helper.Extensions;
using BrowserAttribute = PrivacySDK.Models.Enum.BrowserAttribute;

namespace PrivacySDK.Helper
{
    /// <summary>
    /// The fixed Guid gives COM clients a stable class identifier, and ComVisible exposes the type.
    /// ClassInterfaceType.AutoDual generates a dual class interface from the public members, so
    /// early-bound clients depend on the order and signatures of the public methods below. Adding,
    /// removing or reordering them changes that interface.
    /// </summary>
    [Guid("BCCD2DB7-4A62-494F-B1B0-DB1BF15BC99B")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class BrowserCookieHelper
    {

        #region Contructor
        /// <summary>
        /// COM activation needs a public parameterless constructor. Nothing is initialised here,
        /// because every method fetches its collaborators from PrivacyCore.PrivacyCore.Instance and
        /// its data from disk at call time.
        /// </summary>
        public BrowserCookieHelper()
        {

        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Builds one BrowserCookieCount with a field per browser plus their sum. A browser is
        /// counted only when PrivacySDK.BrowserDetails has an entry with the matching Browsers
        /// value; otherwise its field is set to 0 without touching disk. Each per-browser counter
        /// catches its own errors and returns 0, so one unreadable store does not zero the others.
        /// </summary>
        public global::PrivacySDK.Models.Helper.BrowserCookieCount GetCookieCount()
        {
            try
            {
                global::PrivacySDK.Models.Helper.BrowserCookieCount cookies;
                cookies = new global::PrivacySDK.Models.Helper.BrowserCookieCount();

                //get count only for those browser which are installed. 
                // count - 0 if not installed.

                cookies.GoogleChrome = (PrivacySDK.BrowserDetails.FirstOrDefault(br => br.Browser == Browsers.GoogleChrome) != null) ? GetGoogleChromeCookieCount() : 0;
                // Each lookup only tests whether FirstOrDefault found an entry; the entry itself
                // is not used, so two entries for the same browser still produce a single count.
                cookies.Opera = (PrivacySDK.BrowserDetails.FirstOrDefault(br => br.Browser == Browsers.Opera) != null) ? GetOperaCookieCount() : 0;
                cookies.MozillaFirefox = (PrivacySDK.BrowserDetails.FirstOrDefault(br => br.Browser == Browsers.MozillaFirefox) != null) ? GetMozillaFirefoxCookieCount() : 0;
                cookies.InternetExplorer = (PrivacySDK.BrowserDetails.FirstOrDefault(br => br.Browser == Browsers.InternetExplorer) != null) ? GetIECookieCount() : 0;
                cookies.MicrosoftEdge = (PrivacySDK.BrowserDetails.FirstOrDefault(br => br.Browser == Browsers.MicrosoftEdge) != null) ? GetEdgeCookieCount() : 0;

                // GetEdgeCookieCount already includes GetIECookieCount, so when both browsers are
                // listed the IE folder count appears in two fields and twice in the sum. Example:
                // GoogleChrome 120, MozillaFirefox 30, Opera 0, InternetExplorer 15 and
                // MicrosoftEdge 15 + 25 = 40 give TotalCookies 120 + 30 + 0 + 15 + 40 = 205.
                cookies.TotalCookies = cookies.GoogleChrome + cookies.MozillaFirefox + cookies.Opera + cookies.InternetExplorer + cookies.MicrosoftEdge;

                return cookies;
            }
            catch (Exception ex)
            {
                // Reached only for errors outside the per-browser counters, such as BrowserDetails
                // being null. The caller then gets a fresh BrowserCookieCount rather than
                // partially filled counts.
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return new global::PrivacySDK.Models.Helper.BrowserCookieCount();
            }
        }

        /// <summary>
        /// Counts rows of the last-used profile's Cookies database through GetCookieCountFromDb
        /// with its defaults, table COOKIES and column host_key. If BrowserHelper or CommonHelper
        /// is unavailable, Path.Combine receives null and throws ArgumentNullException, which the
        /// catch turns into 0.
        /// </summary>
        public int GetGoogleChromeCookieCount()
        {
            try
            {
                string cookiesFilePath = Path.Combine(PrivacyCore.PrivacyCore.Instance?.BrowserHelper?.GetChromeLastUsedProfilePath(), "Cookies");
                // The test is a plain substring check on the whole profile path. When it hits, the
                // profile path is dropped and the fixed ChromeUserCookiePath under the local app
                // data folder is used instead, whatever profile was last used.
                if (cookiesFilePath.Contains("Local Settings")) //win Xp computer.
                {
                    cookiesFilePath = Path.Combine(PrivacyCore.PrivacyCore.Instance?.CommonHelper?.GetLocalAppDataPath(), Constants.CookieLocations.ChromeUserCookiePath);
                }
                return GetCookieCountFromDb(cookiesFilePath);
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return 0;
            }

        }

        /// <summary>
        /// This store has a fixed location: the roaming ApplicationData folder joined with
        /// Constants.CookieLocations.OperaCookiePath, with no profile selection. Counting uses the
        /// same COOKIES/host_key defaults as GetGoogleChromeCookieCount, and a missing file or
        /// table ends in 0 from one of the catches.
        /// </summary>
        public int GetOperaCookieCount()
        {
            try
            {
                string CookiesFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.CookieLocations.OperaCookiePath);
                return GetCookieCountFromDb(CookiesFilePath);
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return 0;
            }
        }

        /// <summary>
        /// Returns the relative profile directory recorded in profiles.ini under the roaming
        /// Mozilla\firefox folder. It returns an empty string when none is found or any step
        /// throws. FirefoxHelper reads the ini file named by ffProfile, so ffProfile must be set
        /// before GetSectionNames and the entry calls. Callers join the result onto
        /// Mozilla\firefox, and ClearFirefoxHistory also splits it on '/'.
        /// </summary>
        private string ReadFirefoxProfile()
        {
            string xDir = "";
            try
            {
                FirefoxHelper firefoxhelper = new FirefoxHelper();
                string fireFoxInstallPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mozilla", "firefox");
                firefoxhelper.ffProfile = Path.Combine(fireFoxInstallPath, "profiles.ini");

                // The empty array is replaced straight away. The null check below covers
                // GetSectionNames returning null, in which case the method returns the empty
                // string.
                string[] ArrProfileName = { };
                ArrProfileName = firefoxhelper.GetSectionNames();
                if (ArrProfileName != null)
                {
                    // The number of sections picks the lookup rule. With more than two sections,
                    // the Default entry of any section whose name contains Install is used. With
                    // two or fewer, the Path entry of a section whose name contains Profile is
                    // used, but only when that section also has a Default entry. Example: sections
                    // General, Install-A and Profile0 (three) take the Install route; General and
                    // Profile0 alone take the Profile route.
                    if (ArrProfileName.Count() > 2)
                    {
                        foreach (string i in ArrProfileName)
                        {
                            // Every matching section overwrites xDir, so when several Install
                            // sections have a Default entry, the last one in GetSectionNames order
                            // wins.
                            if (i.Contains("Install"))
                            {
                                string[] name = firefoxhelper.GetEntryNames(i);
                                if (name != null)
                                {
                                    // string[].Contains here is LINQ's Enumerable.Contains, an
                                    // exact element comparison, unlike the substring test on the
                                    // section name above. An entry named DefaultX does not
                                    // qualify.
                                    if (name.Contains("Default"))
                                        foreach (string j in name)
                                        {
                                            if (j == "Default")
                                            { xDir = Convert.ToString(firefoxhelper.GetEntryValue(i, j)); }
                                        }
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (string i in ArrProfileName)
                        {
                            // The substring test matches any section name that merely contains
                            // Profile. As in the Install branch, a later matching section
                            // overwrites an earlier result.
                            if (i.Contains("Profile")) //Location is Profiles but not profiles
                            {
                                string[] name = firefoxhelper.GetEntryNames(i);
                                if (name != null)
                                {
                                    // In this branch the Default entry only admits the section;
                                    // the value actually taken is the Path entry.
                                    if (name.Contains("Default"))
                                        foreach (string j in name)
                                        {
                                            if (j == "Path")
                                            { xDir = Convert.ToString(firefoxhelper.GetEntryValue(i, j)); }
                                        }
                                }
                            }
                        }
                    }
                }

                // xDir stays empty when no section qualifies. Callers then pass the empty string
                // on to Path.Combine or Split.
                return xDir;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return "";
            }

        }

        /// <summary>
        /// Builds roaming ApplicationData\Mozilla\firefox\{profile}\cookies.sqlite and counts
        /// moz_cookies rows by their host column. Path.Combine skips an empty profile segment, so
        /// when ReadFirefoxProfile finds nothing the path points at cookies.sqlite directly under
        /// Mozilla\firefox. Because the path contains firefox, GetCookieCountFromDb checks that the
        /// table exists first and yields 0 when it does not.
        /// </summary>
        public int GetMozillaFirefoxCookieCount()
        {
            try
            {
                //Assuming Win 7 or later.
                string CookiesFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mozilla\\firefox", ReadFirefoxProfile(), "cookies.sqlite");
                return GetCookieCountFromDb(CookiesFilePath, "moz_cookies", "host");
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return 0;
            }
        }

        /// <summary>
        /// Counts files under folderPath and all its subfolders whose text contains none of the
        /// default whitelist entries, compared in lower case. An empty whitelist returns 0 before
        /// any file is read, so folder-based counts stay 0 until the default whitelist file has
        /// entries. An error while enumerating or reading stops the scan and returns the count
        /// reached so far.
        /// </summary>
        private int GetFileCountWithoutWhitelist(string folderPath)
        {
            int fileCOunt = 0;
            bool isCookieToDelete = true;
            List<string> lstCookieWhiteList = ReadDefaultCookieWhiteListEntry();
            if (!lstCookieWhiteList.Any())
            {
                return fileCOunt;
            }
            try
            {
                // Directory.GetFiles with AllDirectories builds the full recursive list before the
                // loop starts. A missing folder or an unreadable subfolder therefore throws here,
                // and the method returns 0.
                foreach (string file in Directory.GetFiles(folderPath, "*", SearchOption.AllDirectories))
                {
                    if (File.Exists(file))
                    {
                        foreach (string cookie in lstCookieWhiteList)
                        {
                            // Each file's text is read again for every whitelist entry it is
                            // tested against. An empty file never matches and is counted. A blank
                            // whitelist line, stored as an empty string, matches every non-empty
                            // file, because Contains of an empty string is true. Example:
                            // whitelist [example.org] and files holding EXAMPLE.ORG, other and
                            // nothing give a count of 2.
                            if (!String.IsNullOrEmpty(File.ReadAllText(file)) && File.ReadAllText(file).ToLower().Contains(cookie.ToLower()))
                            {
                                isCookieToDelete = false;
                                break;
                            }
                        }

                        if (isCookieToDelete)
                        {
                            fileCOunt++;
                        }
                        // The flag is reset per file, so one whitelisted file does not shield the
                        // files after it.
                        isCookieToDelete = true;
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }

            return fileCOunt;
        }

        /// <summary>
        /// Adds GetFileCountWithoutWhitelist over each listed folder that exists; missing folders
        /// add nothing. Folders listed twice, or nested inside one another, are counted once per
        /// listing.
        /// </summary>
        private int SearchCookieDirectories(List<string> possiblePaths)
        {
            int cookieCount = 0;
            try
            {
                // An empty list returns 0. A null list throws on Any, and the catch also yields 0.
                if (!possiblePaths.Any()) { return cookieCount; }
                foreach (string path in possiblePaths)
                {
                    if (Directory.Exists(path))
                    {
                        cookieCount += GetFileCountWithoutWhitelist(path);
                    }

                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }

            return cookieCount;
        }

        /// <summary>
        /// Counts non-whitelisted files across three folders. Two are the IEFlashSharedPath and
        /// IEMacromediaFlashPath locations under roaming ApplicationData. The third is the system
        /// Cookies special folder when it exists, or else IECookiePath under roaming
        /// ApplicationData.
        /// </summary>
        public int GetIECookieCount()
        {
            try
            {

                //Assuming it is not in the documents\settings folder.
                string iecookieFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Cookies);
                List<string> possibleCookie = new List<string>()
                {
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.CookieLocations.IEFlashSharedPath),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.CookieLocations.IEMacromediaFlashPath)
                };

                // The fallback keeps the list at three entries, so a profile without the Cookies
                // special folder is still searched in the IECookiePath location.
                if (Directory.Exists(iecookieFilePath))
                {
                    possibleCookie.Add(iecookieFilePath);
                }
                else
                {
                    possibleCookie.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.CookieLocations.IECookiePath));
                }
                return SearchCookieDirectories(possibleCookie);
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return 0;
            }
        }

        /// <summary>
        /// Returns the IE count plus non-whitelisted files in five folders under the local app data
        /// path joined with EdgeCookiePath. The pieces are joined by string interpolation rather
        /// than Path.Combine, so the constants must carry their own separators. A null
        /// GetLocalAppDataPath becomes an empty prefix instead of an exception.
        /// </summary>
        public int GetEdgeCookieCount()
        {
            try
            {
                int iecookie = GetIECookieCount();
                var folderEdge = $"{PrivacyCore.PrivacyCore.Instance?.CommonHelper?.GetLocalAppDataPath()}{Constants.CookieLocations.EdgeCookiePath}";
                List<string> possibleCookie = new List<string>()
                {
                    $"{folderEdge}{Constants.CookieLocations.EdgeOneCookiePath}",
                    $"{folderEdge}{Constants.CookieLocations.EdgeTwoCookiePath}",
                    $"{folderEdge}{Constants.CookieLocations.EdgeBaseCookiePath}",
                    $"{folderEdge}{Constants.CookieLocations.EdgeOneUserStore}",
                    $"{folderEdge}{Constants.CookieLocations.EdgeTwoUserStore}"
                };

                // Example: IE folders holding 15 non-whitelisted files and Edge folders holding 25
                // give 40 here, while GetIECookieCount alone returns 15. If GetIECookieCount
                // returned 0 from its own catch, the Edge folders are still counted.
                return iecookie + SearchCookieDirectories(possibleCookie);
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return 0;
            }
        }

        #endregion

        #region Privacy 2.0 Methods

        /// <summary>
        /// Reads a whitelist file into lower-cased, trimmed lines. A missing file, a null path or a
        /// read error gives an empty list. Blank lines survive as empty strings. In
        /// GetFileCountWithoutWhitelist and GetDefaultCookieWhereClause an empty entry matches
        /// everything: Contains of an empty string is true, and its %% LIKE pattern matches every
        /// non-null host.
        /// </summary>
        private List<string> ReadWhiteListFile(string filePath)
        {
            List<string> whiteList = new List<string>();
            try
            {
                if (File.Exists(filePath))
                {
                    var lines = File.ReadAllLines(filePath).ToList();
                    whiteList = lines.Where(c => c != null).Select(c => c.ToLower().Trim()).ToList();   // change to lower before storing
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
            return whiteList;
        }


        /// <summary>
        /// Reads the entries of the default cookie whitelist.
        /// </summary>

        private List<string> ReadDefaultCookieWhiteListEntry()
        {
            try
            {
                // When PrivacyCore.PrivacyCore.Instance is null the path is null, File.Exists
                // returns false, and ReadWhiteListFile returns an empty list. That means no
                // filtering in the count queries and a zero result from folder counts.
                var whiteListFiles = PrivacyCore.PrivacyCore.Instance?.GetDefaultCookieWhitelistPath();
                return ReadWhiteListFile(whiteListFiles);
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return new List<string>();
            }
        }

        #endregion
        #region Private Methods
        /// <summary>
        /// Counts the cookies in the given db that are not covered by the default whitelist.
        /// </summary>
        /// <param name="dataSource"> db file path</param>
        /// <param name="tableName"> table Name</param>
        /// <param name="columnName"> host column name</param>
        /// <returns> count</returns>
        private int GetCookieCountFromDb(string dataSource, string tableName = "COOKIES", string columnName = "host_key")
        {
            #region method Declaration

            // An empty or null dataSource returns 0 before the temp folder is touched. Callers use
            // the COOKIES/host_key defaults or pass the moz_cookies/host pair.
            if (string.IsNullOrEmpty(dataSource))
            {
                return 0;
            }

            #endregion
            #region try
            try
            {
                #region Declaration

                string dbname = Path.GetFileNameWithoutExtension(dataSource);
                string exetension = Path.GetExtension(dataSource);
                string copyPath = string.Empty;
                string tempDBName = string.Empty;
                string strWhereClause;
                List<string> whereClauseValues = new List<string>();
                int cookieCount = 0;
                // tableCount starts at 1, so sources not tagged TOF skip the existence check and
                // go straight to the count query.
                int tableCount = 1;

                #endregion
                #region Make temp copy of actual DB

                try
                {
                    // TempBrowserDB sits under the folder from GetLocalAppProductFolderPath and is
                    // created on first use. Only the copy inside it is removed later; the folder
                    // stays.
                    if (!Directory.Exists(PrivacyCore.PrivacyCore.Instance.GetLocalAppProductFolderPath() + "\\TempBrowserDB"))
                    {
                        Directory.CreateDirectory(PrivacyCore.PrivacyCore.Instance.GetLocalAppProductFolderPath() + "\\TempBrowserDB");
                    }
                    // The tag comes from the first of google, opera and firefox found anywhere in
                    // the lower-cased path; no match leaves it empty. Example: a path ending in
                    // \Mozilla\firefox\Profiles\abc.default\cookies.sqlite is tagged TOF and
                    // copied to TempBrowserDB\cookies-TOF.sqlite. A path ending in
                    // \Google\Chrome\User Data\Default\Cookies is tagged TOG and copied to
                    // TempBrowserDB\Cookies-TOG, with no extension.
                    if (dataSource.String().ToLower().Contains("google"))
                        tempDBName = "TOG";
                    else if (dataSource.String().ToLower().Contains("opera"))
                        tempDBName = "TOO";
                    else if (dataSource.String().ToLower().Contains("firefox"))
                        tempDBName = "TOF";
                    copyPath = PrivacyCore.PrivacyCore.Instance.GetLocalAppProductFolderPath() + "\\TempBrowserDB\\" + dbname + "-" + tempDBName + exetension;

                    // A leftover copy from an earlier run is removed first. File.Copy then writes
                    // the fresh copy with overwrite allowed.
                    if (File.Exists(copyPath))
                    {
                        File.Delete(copyPath);
                    }
                    File.Copy(dataSource, copyPath, true);
                }
                catch (Exception ex)
                {
                    // Clearing copyPath makes both queries below open the original database
                    // instead, and turns the cleanup step into a no-op.
                    copyPath = string.Empty; //if file in use etc.
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Warn(ex);
                }


                #endregion

                #region Use temp file to Read Data

                // The clause and its parameter values are built together. Each whitelist entry
                // becomes @domainN in the text and %entry% at index N of whereClauseValues, and
                // the parameter loop below relies on that index pairing.
                strWhereClause = GetDefaultCookieWhereClause(columnName, whereClauseValues);

                // Only TOF-tagged sources are probed for the table, by counting sqlite_master
                // entries of type table whose name equals tableName. Any result other than 1 skips
                // the count, and the method returns 0.
                if (tempDBName == "TOF")
                {
                    // The temp copy is preferred; the original path is used only when copying
                    // failed.
                    using (SQLiteConnection m_dbConnection = new SQLiteConnection($"Data Source={(string.IsNullOrWhiteSpace(copyPath) ? dataSource : copyPath)}"))
                    {
                        using (SQLiteCommand command = new SQLiteCommand($"SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND tbl_name = @tableName;", m_dbConnection))
                        {
                            m_dbConnection.Open();
                            // The table name is bound as a value here because sqlite_master
                            // compares it as data. In the count query below it is part of the SQL
                            // text, since identifiers cannot be parameters.
                            command.Parameters.AddWithValue("@tableName", tableName);
                            tableCount = Convert.ToInt32(command.ExecuteScalar());
                            m_dbConnection.Close();
                        }
                    }
                }

                // Example: default entries example.org and example.net give the command text
                // SELECT COUNT(*) FROM COOKIES WHERE (host_key not like @domain0 and host_key not
                // like @domain1); with @domain0 = %example.org% and @domain1 = %example.net%.
                // SQLite's LIKE ignores ASCII case, so stored hosts need not be lower-case. With
                // an empty whitelist the clause is empty and every row is counted.
                if (tableCount == 1)
                {
                    using (SQLiteConnection m_dbConnection = new SQLiteConnection($"Data Source={(string.IsNullOrWhiteSpace(copyPath) ? dataSource : copyPath)}"))
                    {
                        using (SQLiteCommand command = new SQLiteCommand($"SELECT COUNT(*) FROM {tableName} {strWhereClause} ", m_dbConnection))
                        {
                            for (int i = 0; i < whereClauseValues.Count; i++)
                            {
                                command.Parameters.AddWithValue($"@domain{i}", whereClauseValues[i]);
                            }
                            m_dbConnection.Open();
                            cookieCount = Convert.ToInt32(command.ExecuteScalar());
                            m_dbConnection.Close();
                        }
                    }
                }

                #endregion

                #region Delete Temp copy used

                // Removes the temp copy after counting. File.Exists on an empty copyPath is false,
                // so nothing is deleted when the copy was skipped. A delete failure is only logged
                // as a warning, and the next call deletes or overwrites the leftover.
                try
                {
                    if (File.Exists(copyPath))
                    {
                        File.Delete(copyPath);
                    }
                }
                catch (Exception ex)
                {
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Warn(ex);

                }

                #endregion

                return cookieCount;
            }
            catch (Exception ex)
            {
                // Errors opening or querying the database, such as a missing table for sources
                // that skip the existence check, end here with 0. The temp copy then stays in
                // TempBrowserDB until the next call replaces it.
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return 0;
            }
            #endregion

        }

        /// <summary>
        /// Gets the where clause string to filter cookies in the given sqlite db against the pre-defined default whitelist "domains".
        /// The clause keeps every row whose column is NOT like any of the whitelisted domains, for use in "SELECT ..." or "DELETE ..." queries.
        /// The domain patterns are returned in parameterValues and referenced as @domain0, @domain1, ... in the clause.
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        private string GetDefaultCookieWhereClause(string columnName, List<string> parameterValues)
        {
            // Reads only the default whitelist; GetCookieWhereClause builds the same shape from
            // the merged user and default lists for deletes. Numbering starts at
            // parameterValues.Count, so names match list positions even for a list that already
            // holds values. On any error the list is cleared and an empty clause returned, so
            // leftover parameters never pair with a missing clause.
            try
            {
                string strWhereClause = string.Empty;
                var whitelist = ReadDefaultCookieWhiteListEntry();
                if (whitelist != null && whitelist.Any())
                {
                    foreach (string domain in whitelist)
                    {
                        string parameterName = $"@domain{parameterValues.Count}";
                        parameterValues.Add($"%{domain}%");
                        // Each entry is wrapped in % on both sides, so it matches as a substring
                        // of the host. For example, %example.org% matches sub.example.org and also
                        // notexample.org.
                        strWhereClause = string.IsNullOrEmpty(strWhereClause) ? $"({columnName} not like {parameterName}" : $"{strWhereClause} and {columnName} not like {parameterName}";
                    }
                    // The clause gets the leading " WHERE " and is closed with ");" — the
                    // parenthesis opened before the first condition, plus a statement terminator.
                    // The result is appended directly after the table name in the count query.
                    strWhereClause = string.IsNullOrEmpty(strWhereClause) ? strWhereClause : $" WHERE {strWhereClause});";
                }

                return strWhereClause;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                parameterValues.Clear();
                return string.Empty;
            }
        }
        /// <summary>
        /// Stores the caller's selection object as JSON under a per-browser config key. It also
        /// stores IsSaveMySetting as True or False, unless the product is Products.Mssplprotect. A
        /// Browsers value outside the five cases leaves the key empty, and the update is still
        /// issued with it. ClearSelectedContent calls this before any clearing, so settings are
        /// saved even when the clear is refused.
        /// </summary>
        private void SaveSettingsStatusToDB(object SettingsStatusEntity, bool IsSaveMySetting, Browsers browser)
        {
            try
            {
                string client_details_key = string.Empty;
                switch (browser)
                {
                    case Browsers.InternetExplorer:
                        client_details_key = Constants.ConfigKey.ClearDataSelectionSettingIE;
                        break;
                    case Browsers.GoogleChrome:
                        client_details_key = Constants.ConfigKey.ClearDataSelectionSettingCH;
                        break;
                    case Browsers.Opera:
                        client_details_key = Constants.ConfigKey.ClearDataSelectionSettingOpera;
                        break;
                    case Browsers.MicrosoftEdge:
                        client_details_key = Constants.ConfigKey.ClearDataSelectionSettingEdge;
                        break;
                    case Browsers.MozillaFirefox:
                        client_details_key = Constants.ConfigKey.ClearDataSelectionSettingFF;
                        break;
                }
                PrivacyCore.PrivacyCore.Instance?.ConfigHelper.UpdateValueByKey(client_details_key, JsonConvert.SerializeObject(SettingsStatusEntity));
                if (PrivacyCore.PrivacyCore.Instance.Product != Products.Mssplprotect)
                {
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper.UpdateValueByKey(Constants.ConfigKey.IsSaveMySetting, Convert.ToString(IsSaveMySetting));
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Returns true only when some entry from GetAllRunningProcessFilePaths equals
        /// browserInstanceName, ignoring case. There is no substring or file-name extraction, so
        /// entries must be in the same form as the names passed by
        /// ClearBrowserHistoryAndStoredData. A null list or any error returns false, which lets
        /// clearing go ahead.
        /// </summary>
        private bool IsBrowserOpen(string browserInstanceName)
        {
            try
            {
                var listofProcess = PrivacyCore.PrivacyCore.Instance.ProcessFileNameFinder.GetAllRunningProcessFilePaths();
                if (listofProcess != null && listofProcess.Contains(browserInstanceName, StringComparer.OrdinalIgnoreCase)) { return true; }
                return false;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return false;
            }
        }
        /// <summary>
        /// Merges the user whitelist, keeping the text before the first '|' on each line, with the
        /// default whitelist, then lower-cases and trims every entry. The default list is merged
        /// only when the user file exists; without it the result is empty, so every file and cookie
        /// row becomes eligible for deletion. Union drops exact duplicates before lower-casing, so
        /// user line Example.org|x and default line example.org give [example.org, example.org].
        /// </summary>
        private List<string> ReadCookieWhiteListEntries()
        {
            List<string> listWhiteList = new List<string>();
            try
            {
                string whiteListPath = PrivacyCore.PrivacyCore.Instance?.WhitelistHelper.GetCookieWhitelistPath();
                var defaultWhiteList = PrivacyCore.PrivacyCore.Instance?.GetDefaultCookieWhitelistPath();

                if (File.Exists(whiteListPath))
                {
                    var lines = File.ReadAllLines(whiteListPath).ToList();
                    // Split always returns at least one element, so each line keeps its text up to
                    // the first '|', or the whole line when there is none.
                    listWhiteList = lines.Where(c => c != null).Select(c => c.Split('|').FirstOrDefault()).ToList();

                    if (File.Exists(defaultWhiteList))
                    {
                        var linesdefaultWhitelist = File.ReadAllLines(defaultWhiteList).ToList();
                        listWhiteList = listWhiteList.Union(linesdefaultWhitelist).ToList();
                    }
                }
                listWhiteList = listWhiteList.Where(c => c != null).Select(c => c.ToLower().Trim()).ToList();
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
            return listWhiteList;

        }

        /// <summary>
        /// IsCookieFilePresentInWhitelist
        /// </summary>
        /// <param name="CookieWhitelist"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        private bool IsCookieFilePresentInWhitelist(List<string> CookieWhitelist, FileInfo file)
        {
            // Decides whether a file is protected. For each non-empty entry it strips the part
            // after the last dot, tests the file name against a regex built from the rest, or
            // checks whether the file's text contains the whole entry. Entries arrive lower-cased
            // while the text is compared as read, so text matching is case-sensitive. A read
            // failure returns false, which lets the caller try to delete the file.
            try
            {
                string xchkcookiefile = File.ReadAllText(file.FullName);
                bool IsFilePresent = false;
                foreach (string xentry in CookieWhitelist)
                {
                    if (string.IsNullOrEmpty(xentry)) { continue; }
                    int dotIndex = xentry.LastIndexOf(".");
                    string xentryname = dotIndex < 0 ? xentry : xentry.Substring(0, dotIndex);
                    // The entry is inserted into the pattern unescaped, so dots or brackets in it
                    // act as regex syntax. Example: entry example.org gives name example and
                    // pattern w*(example[[0-9]*].xml)$. That pattern matches a file named
                    // user@example[1].xml: example, then [ and 1 from the character class, the
                    // literal ], any character, and xml at the end.
                    string xregexpattern = @"w*(" + xentryname + @"[[0-9]*].xml)$";
                    if (Regex.IsMatch(Path.GetFileName(file.FullName), xregexpattern) || xchkcookiefile.Contains(xentry) == true)
                    {
                        IsFilePresent = true;
                        break;
                    }
                }
                return IsFilePresent;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes every file that IsCookieFilePresentInWhitelist does not protect, then recurses
        /// into subfolders. Folders themselves are left in place, so a cleared tree keeps its empty
        /// directory structure. The whitelist is read once at the top call and handed down. A
        /// failed file delete is logged and the loop moves on. A listing error ends work in that
        /// folder only, since each recursive call has its own catch.
        /// </summary>
        private void ClearFolder(DirectoryInfo folder, List<String> cookieWhiteList = null)
        {
            // A missing folder returns before the whitelist is read, so paths that point at files
            // or at nothing cost no disk reads.
            if (!folder.Exists) return;
            var lstCookieWhiteList = cookieWhiteList == null ? ReadCookieWhiteListEntries() : cookieWhiteList;
            try
            {
                foreach (var file in folder.GetFiles())
                {
                    if (!IsCookieFilePresentInWhitelist(lstCookieWhiteList, file))
                    {
                        try
                        {
                            file.Delete();
                        }
                        catch (Exception ex)
                        {
                            PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger.Error(ex);
                        }
                    }
                }
                foreach (var subFolder in folder.GetDirectories())
                {
                    ClearFolder(subFolder, lstCookieWhiteList);
                }
            }

            catch (Exception ex1)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger.Error(ex1);
            }

        }

        /// <summary>
        /// Sends a path to ClearFolder when IsFolder is true. Otherwise it deletes one existing
        /// file: after a whitelist check when isToRead is true, unconditionally when it is false.
        /// Callers pass false for database files such as History, Web Data and formhistory.sqlite.
        /// A file path with IsFolder true, or a folder path with IsFolder false, does nothing
        /// because the existence checks fail.
        /// </summary>
        private void DeleteFolderAndFile(string path, bool IsFolder, bool isToRead = true)
        {
            try
            {
                if (IsFolder)
                {
                    ClearFolder(new DirectoryInfo(path));
                }
                else
                {
                    if (File.Exists(path))
                    {
                        if (isToRead)
                        {

                            FileInfo file = new FileInfo(path);
                            // The merged whitelist is read from disk on every single-file call,
                            // unlike ClearFolder, which reads it once per tree.
                            var lstCookieWhiteList = ReadCookieWhiteListEntries();
                            if (!IsCookieFilePresentInWhitelist(lstCookieWhiteList, file))
                            {
                                File.Delete(path);
                            }
                        }
                        else
                        {
                            File.Delete(path);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Same construction as GetDefaultCookieWhereClause, but over the merged list from
        /// ReadCookieWhiteListEntries and without the trailing semicolon. DeleteCookiesFromDb uses
        /// it so that rows for whitelisted hosts survive. An empty merged list gives an empty
        /// clause.
        /// </summary>
        private string GetCookieWhereClause(string columnName, List<string> parameterValues)
        {
            try
            {
                string strWhereClause = string.Empty;
                var lstCookieWhiteList = ReadCookieWhiteListEntries();
                if (lstCookieWhiteList != null && lstCookieWhiteList.Any())
                {
                    foreach (string domain in lstCookieWhiteList)
                    {
                        string parameterName = $"@domain{parameterValues.Count}";
                        parameterValues.Add($"%{domain}%");
                        strWhereClause = string.IsNullOrEmpty(strWhereClause) ? $"({columnName} not like {parameterName}" : $"{strWhereClause} and {columnName} not like {parameterName}";
                    }
                    strWhereClause = string.IsNullOrEmpty(strWhereClause) ? strWhereClause : $" WHERE {strWhereClause})";
                }
                return strWhereClause;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger.Error(ex);
                parameterValues.Clear();
                return string.Empty;
            }

        }

        private void DeleteCookiesFromDb(string dataSource, string tableName, string columName = "host_key")
        {
            if (string.IsNullOrEmpty(dataSource) || string.IsNullOrEmpty(tableName) || !File.Exists(dataSource))
            {
                return;
            }
            try
            {
                List<string> whereClauseValues = new List<string>();
                string strWhereClause = GetCookieWhereClause(columName, whereClauseValues); //columnname Assumption that only google store based uses host_key and parti.

                using (SQLiteConnection m_dbConnection = new SQLiteConnection($"Data Source={dataSource}"))
                {
                    using (SQLiteCommand command = new SQLiteCommand($"DELETE FROM {tableName} {strWhereClause} ", m_dbConnection))
                    {
                        for (int i = 0; i < whereClauseValues.Count; i++)
                        {
                            command.Parameters.AddWithValue($"@domain{i}", whereClauseValues[i]);
                        }
                        m_dbConnection.Open();
                        // Errors such as a locked file or a missing table are logged by the catch.
                        // A failed single DELETE statement leaves the table as it was.
                        command.ExecuteNonQuery();
                        command.Dispose();
                        m_dbConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger.Error(ex);
            }
        }
        /// <summary>
        /// Deletes non-whitelisted rows from the last-used profile's Cookies database under the
        /// local app data path. SQLite table names are case-insensitive, so Cookies here names the
        /// same table that GetCookieCountFromDb counts as COOKIES.
        /// </summary>
        private void ChomeHTTPCookieClear()
        {
            try
            {
                var lastUsedProfile = PrivacyCore.PrivacyCore.Instance.BrowserHelper.GetChromeLastUsedProfileName();
                string Cookies = $@"{PrivacyCore.PrivacyCore.Instance?.CommonHelper?.GetLocalAppDataPath()}\Google\Chrome\User Data\{lastUsedProfile}\Cookies";

                // The substring test is on the assembled cookie path. The fallback inserts
                // Application Data in front of the User Data folder.
                if (Cookies.Contains("Local Settings")) //win Xp computer.
                { Cookies = Path.Combine(PrivacyCore.PrivacyCore.Instance?.CommonHelper?.GetLocalAppDataPath(), @"Application Data\Google\Chrome\User Data" + @"\" + lastUsedProfile + @"\Cookies"); }
                DeleteCookiesFromDb(Cookies, "Cookies");
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Removes history-type rows from a places.sqlite file in place: visits, hosts, input
        /// history and keywords, then moz_places rows whose foreign_count is 0. Each statement has
        /// its own try, so a missing table only skips that statement. Errors are logged only when
        /// Constants.AppSettingsConfig.debugLogging is set. A missing file returns before any
        /// connection is opened.
        /// </summary>
        private void DeleteFFPlacesDB(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return;
                }
                using (var connection = new SQLiteConnection($"Data Source={path}"))
                {
                    connection.Open();

                    try
                    {
                        using (var cmd = new SQLiteCommand("DELETE FROM moz_historyvisits;", connection))
                        {
                            cmd.ExecuteNonQuery();
                            cmd.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        if (Constants.AppSettingsConfig.debugLogging)
                        {
                            PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                        }
                    }
                    try
                    {
                        using (var cmd = new SQLiteCommand("DELETE FROM moz_hosts;", connection))
                        {
                            cmd.ExecuteNonQuery();
                            cmd.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        if (Constants.AppSettingsConfig.debugLogging)
                        {
                            PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                        }
                    }
                    try
                    {
                        using (var cmd = new SQLiteCommand("DELETE FROM moz_inputhistory;", connection))
                        {
                            cmd.ExecuteNonQuery();
                            cmd.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        if (Constants.AppSettingsConfig.debugLogging)
                        {
                            PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                        }
                    }
                    try
                    {
                        using (var cmd = new SQLiteCommand("DELETE FROM moz_keywords;", connection))
                        {
                            cmd.ExecuteNonQuery();
                            cmd.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        if (Constants.AppSettingsConfig.debugLogging)
                        {
                            PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                        }
                    }
                    try
                    {
                        using (var cmd = new SQLiteCommand("DELETE FROM moz_places WHERE foreign_count=0;", connection))
                        {
                            cmd.ExecuteNonQuery();
                            cmd.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        if (Constants.AppSettingsConfig.debugLogging)
                        {
                            PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                        }
                    }
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                if (Constants.AppSettingsConfig.debugLogging)
                {
                    PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                }
            }
        }

        /// <summary>
        /// Uses the moz_cookies table with a host column instead of the defaults. Rows are kept
        /// when the host matches the merged whitelist.
        /// </summary>
        private void DeleteFFCookiesDB(string path)
        {
            try
            {
                DeleteCookiesFromDb(path, "moz_cookies", "host");
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }


        /// <summary>
        /// Clears the last-used profile's data for each requested attribute, each inside its own
        /// try so one failing attribute does not stop the rest. varDir is shared across iterations
        /// and starts at the profile's Cache folder, built before the XP adjustment below. After
        /// the loop, the History file is handled once more, and the TotalCookieClears registry
        /// counter is raised when cookie attributes were requested.
        /// </summary>
        private void ClearChromeHistory(List<BrowserAttribute> Attributes)
        {
            try
            {
                var lastUsedProfile = PrivacyCore.PrivacyCore.Instance.BrowserHelper.GetChromeLastUsedProfileName();
                var localAppData = PrivacyCore.PrivacyCore.Instance?.CommonHelper?.GetLocalAppDataPath();
                var varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Cache";
                // Here the test is on the local app data path itself. The adjustment applies to
                // every path built from localAppData after this point.
                if (localAppData.Contains("Local Settings")) //win Xp computer.
                { localAppData = Path.Combine(localAppData, @"Application Data\"); }
                foreach (BrowserAttribute Attribute in Attributes)
                {
                    try
                    {
                        switch (Attribute)
                        {
                            // History is deleted without scanning its contents (isToRead false).
                            // The other history files go through the whitelist check first.
                            case BrowserAttribute.AddressBarHistory:
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\History Provider Cache";
                                DeleteFolderAndFile(varDir, false);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\History";
                                DeleteFolderAndFile(varDir, false, false);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\History-journal";
                                DeleteFolderAndFile(varDir, false);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Top Sites";
                                DeleteFolderAndFile(varDir, false);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\TopSites.json";
                                DeleteFolderAndFile(varDir, false);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Top Sites-journal";
                                DeleteFolderAndFile(varDir, false);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Current Session";
                                DeleteFolderAndFile(varDir, false);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Current Tabs";
                                DeleteFolderAndFile(varDir, false);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Shortcuts";
                                DeleteFolderAndFile(varDir, false);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Shortcuts-journal";
                                DeleteFolderAndFile(varDir, false);
                                break;
                            // Both Web Data files are deleted without a whitelist check.
                            case BrowserAttribute.Autocomplete:
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Web Data";
                                DeleteFolderAndFile(varDir, false, false);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Web Data-journal";
                                DeleteFolderAndFile(varDir, false, false);
                                break;
                            // The first two calls act on varDir as it stands. That is the initial
                            // Cache folder when BrowserCache is the first attribute, or otherwise
                            // the last path a previous case assigned. When that path is a file,
                            // ClearFolder finds no directory and returns, so those calls do
                            // nothing.
                            case BrowserAttribute.BrowserCache:
                                DeleteFolderAndFile(varDir, true);
                                DeleteFolderAndFile(varDir, true);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Cache";
                                DeleteFolderAndFile(varDir, true);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Application Cache\Cache";
                                DeleteFolderAndFile(varDir, true);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\History Provider Cache";
                                DeleteFolderAndFile(varDir, true);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\IndexedDB";
                                DeleteFolderAndFile(varDir, true);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Local Storage";
                                DeleteFolderAndFile(varDir, true);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Pepper Data";
                                DeleteFolderAndFile(varDir, true);
                                break;
                            // Directory.GetParent(localAppData) steps from the Local folder up to
                            // its parent so that Roaming can be appended. Example: X\AppData\Local
                            // gives X\AppData\Roaming\Macromedia\Flash Player\#SharedObjects.
                            case BrowserAttribute.FlashCookies:
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Pepper Data\Shockwave Flash\WritableRoot\#SharedObjects";
                                DeleteFolderAndFile(varDir, true);
                                varDir = $@"{Directory.GetParent(localAppData).FullName}\Roaming\Macromedia\Flash Player\#SharedObjects";
                                DeleteFolderAndFile(varDir, true);
                                varDir = $@"{Directory.GetParent(localAppData).FullName}\Roaming\Macromedia\Flash Player\macromedia.com";
                                DeleteFolderAndFile(varDir, true);
                                break;
                            // The first journal sits in User Data itself, not in the profile
                            // folder. Rows go through ChomeHTTPCookieClear before the profile's
                            // Cookies-journal is removed. CookiesLastCleared is then set to
                            // LocalToEpochNoNull of the current local time.
                            case BrowserAttribute.HTTPCookies:
                                varDir = $@"{localAppData}\Google\Chrome\User Data\Safe Browsing Cookies-journal";
                                DeleteFolderAndFile(varDir, false);
                                ChomeHTTPCookieClear();
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Cookies-journal";
                                DeleteFolderAndFile(varDir, false);
                                PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey("CookiesLastCleared", Convert.ToString(Extension.LocalToEpochNoNull(DateTime.Now)));

                                break;
                            // This path comes from the localappdata environment variable rather
                            // than CommonHelper. The same LocalLow Silverlight folder is cleared
                            // by each per-browser routine; the Edge routine builds it from
                            // GetLocalAppDataPath instead.
                            case BrowserAttribute.MicrosoftSilverlight:
                                string path = Directory.GetParent(Environment.GetEnvironmentVariable("localappdata")).FullName + @"\LocalLow\Microsoft\Silverlight\is";
                                DeleteFolderAndFile(path, true);
                                break;
                            case BrowserAttribute.TemporaryInternetFiles:
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Local Storage";
                                DeleteFolderAndFile(varDir, true);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Session Storage";
                                DeleteFolderAndFile(varDir, true);
                                break;
                            // WebsiteHistory repeats most AddressBarHistory targets and adds Login
                            // Data-journal and Favicons-journal. Both the Top Sites.json and
                            // TopSites.json spellings are tried. History-journal is passed twice,
                            // and the second call finds nothing to delete.
                            case BrowserAttribute.WebsiteHistory:
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Current Session";
                                DeleteFolderAndFile(varDir, false);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Current Tabs";
                                DeleteFolderAndFile(varDir, false);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Login Data-journal";
                                DeleteFolderAndFile(varDir, false);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\History-journal";
                                DeleteFolderAndFile(varDir, false);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Favicons-journal";
                                DeleteFolderAndFile(varDir, false);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Top Sites.json";
                                DeleteFolderAndFile(varDir, false);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\TopSites.json";
                                DeleteFolderAndFile(varDir, false);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Top Sites-journal";
                                DeleteFolderAndFile(varDir, false);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\History-journal";
                                DeleteFolderAndFile(varDir, false);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\History";
                                DeleteFolderAndFile(varDir, false, false);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\History Provider Cache";
                                DeleteFolderAndFile(varDir, false);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Shortcuts";
                                DeleteFolderAndFile(varDir, false);
                                varDir = $@"{localAppData}\Google\Chrome\User Data\{lastUsedProfile}\Shortcuts-journal";
                                DeleteFolderAndFile(varDir, false);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                    }
                }

                try
                {
                    // The History file is revisited here through Environment's
                    // LocalApplicationData, not CommonHelper and without the XP adjustment.
                    // isToRead is left at its default, so a History file still present is deleted
                    // only if its contents match no whitelist entry.
                    if (Attributes.Contains(BrowserAttribute.WebsiteHistory) || Attributes.Contains(BrowserAttribute.Autocomplete))
                    {
                        string v_strEntireFile = $@"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}\Google\Chrome\User Data\{lastUsedProfile}\History";
                        DeleteFolderAndFile(v_strEntireFile, false);
                    }

                    if (Attributes.Contains(BrowserAttribute.HTTPCookies) || Attributes.Contains(BrowserAttribute.FlashCookies))
                    {
                        // Convert.ToInt32 turns a null value into 0, so a missing registry value
                        // starts the counter at 1. A non-numeric value throws, and the catch
                        // leaves the counter unchanged. The increment happens once per call,
                        // however many cookie attributes were requested. Example: stored 4 becomes
                        // 5.
                        int TotalCookieClears = Convert.ToInt32(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("TotalCookieClears"));
                        if (TotalCookieClears >= 0)
                        {
                            TotalCookieClears = TotalCookieClears + 1;
                            PrivacyCore.PrivacyCore.Instance?.RegistryHelper.SaveHKCUKeyValue("TotalCookieClears", TotalCookieClears.ToString());
                        }
                    }


                }
                catch (Exception ex)
                {
                    PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Clears the profile named by ReadFirefoxProfile, split on '/' with the second part used
        /// as the folder name under Profiles. Two bases are built: varDir under the local app data
        /// path for cache folders, and dirFirefoxAppData under roaming ApplicationData for
        /// databases and session files. A profile value without a '/' makes xpath[1] throw; the
        /// outer catch logs it and nothing is cleared.
        /// </summary>
        private void ClearFirefoxHistory(List<BrowserAttribute> Attributes)
        {
            try
            {
                var xDir = ReadFirefoxProfile();
                var varAppData = PrivacyCore.PrivacyCore.Instance?.CommonHelper?.GetLocalAppDataPath();

                string[] xpath = xDir.Split('/');
                // Example: the profile value Profiles/abc.default splits into [Profiles,
                // abc.default], giving Mozilla\firefox\Profiles\abc.default under both the local
                // and the roaming root.
                var varDir = Path.Combine(Path.Combine(Path.Combine(Path.Combine(varAppData, "Mozilla"), "firefox"), "Profiles"), xpath[1]);
                string strEntireFile = string.Empty;
                string dirFirefoxAppData = Path.Combine(Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mozilla"), "firefox"), "Profiles"), xpath[1]);

                strEntireFile = dirFirefoxAppData;
                foreach (BrowserAttribute attribute in Attributes)
                {
                    try
                    {
                        switch (attribute)
                        {
                            case BrowserAttribute.AddressBarHistory:

                                // places.sqlite is cleaned in place by DeleteFFPlacesDB rather
                                // than deleted. formhistory.sqlite is removed as a file without a
                                // whitelist check.
                                DeleteFFPlacesDB(dirFirefoxAppData + @"\places.sqlite");
                                strEntireFile = $@"{dirFirefoxAppData}\sessionstore-backups";
                                DeleteFolderAndFile(strEntireFile, true);
                                strEntireFile = $@"{dirFirefoxAppData}\formhistory.sqlite";
                                DeleteFolderAndFile(strEntireFile, false, false);
                                break;
                            case BrowserAttribute.Autocomplete:
                                // Autocomplete clears the same cache folders as BrowserCache,
                                // except safebrowsing. It then cleans places.sqlite and removes
                                // the search and form-history files; only search.json goes through
                                // the whitelist check.
                                strEntireFile = $@"{varDir}\cache2\";
                                DeleteFolderAndFile(strEntireFile, true);
                                strEntireFile = $@"{varDir}\OfflineCache\";
                                DeleteFolderAndFile(strEntireFile, true);
                                strEntireFile = $@"{varDir}\startupCache";
                                DeleteFolderAndFile(strEntireFile, true);
                                strEntireFile = $@"{varDir}\thumbnails";
                                DeleteFolderAndFile(strEntireFile, true);
                                DeleteFFPlacesDB(dirFirefoxAppData + @"\places.sqlite");
                                DeleteFolderAndFile(dirFirefoxAppData + @"\search.sqlite", false, false);
                                DeleteFolderAndFile(dirFirefoxAppData + @"\search.json", false);
                                DeleteFolderAndFile(dirFirefoxAppData + @"\formhistory.sqlite", false, false);
                                break;
                            case BrowserAttribute.BrowserCache:
                                strEntireFile = $@"{varDir}\cache2\";
                                DeleteFolderAndFile(strEntireFile, true);
                                strEntireFile = $@"{varDir}\OfflineCache\";
                                DeleteFolderAndFile(strEntireFile, true);
                                strEntireFile = $@"{varDir}\startupCache\";
                                DeleteFolderAndFile(strEntireFile, true);
                                strEntireFile = $@"{varDir}\thumbnails\";
                                DeleteFolderAndFile(strEntireFile, true);
                                strEntireFile = $@"{varDir}\safebrowsing\";
                                DeleteFolderAndFile(strEntireFile, true);
                                break;
                            case BrowserAttribute.FlashCookies:
                                // As in ClearChromeHistory, the parent of the local app data
                                // folder plus Roaming locates the shared-object folders.
                                strEntireFile = $@"{Directory.GetParent(varAppData).FullName}\Roaming\Macromedia\Flash Player\#SharedObjects";
                                DeleteFolderAndFile(strEntireFile, true);
                                strEntireFile = $@"{Directory.GetParent(varAppData).FullName}\Roaming\Macromedia\Flash Player\macromedia.com";
                                DeleteFolderAndFile(strEntireFile, true);
                                break;
                            case BrowserAttribute.HTTPCookies:
                                strEntireFile = dirFirefoxAppData;
                                // Only moz_cookies rows whose host matches no merged whitelist
                                // entry are removed; the database file itself stays.
                                DeleteFFCookiesDB(strEntireFile + @"\cookies.sqlite");
                                PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey("CookiesLastCleared", Convert.ToString(Extension.LocalToEpochNoNull(DateTime.Now)));
                                break;
                            case BrowserAttribute.MicrosoftSilverlight:
                                string path = Directory.GetParent(Environment.GetEnvironmentVariable("localappdata")).FullName + @"\LocalLow\Microsoft\Silverlight\is";
                                DeleteFolderAndFile(path, true);
                                break;
                            case BrowserAttribute.TemporaryInternetFiles:
                                strEntireFile = $@"{varDir}\thumbnails";
                                DeleteFolderAndFile(strEntireFile, true);
                                strEntireFile = $@"{dirFirefoxAppData}\sessionstore-backups";
                                DeleteFolderAndFile(strEntireFile, true);
                                strEntireFile = $@"{varDir}\cache2\";
                                DeleteFolderAndFile(strEntireFile, true);
                                strEntireFile = $@"{varDir}\startupCache\";
                                DeleteFolderAndFile(strEntireFile, true);
                                strEntireFile = $@"{varDir}\thumbnails\";
                                DeleteFolderAndFile(strEntireFile, true);
                                break;
                            case BrowserAttribute.WebsiteHistory:
                                // WebsiteHistory performs the same three steps as
                                // AddressBarHistory, with the form-history file handled before the
                                // sessionstore-backups folder.
                                DeleteFFPlacesDB(dirFirefoxAppData + @"\places.sqlite");
                                strEntireFile = dirFirefoxAppData + @"\formhistory.sqlite";
                                DeleteFolderAndFile(strEntireFile, false, false);
                                strEntireFile = $@"{dirFirefoxAppData}\sessionstore-backups";
                                DeleteFolderAndFile(strEntireFile, true);
                                break;

                        }
                    }
                    catch (Exception ex)
                    {
                        PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                    }
                }

                try
                {
                    // formhistory.sqlite was already deleted in the Autocomplete case.
                    // DeleteFolderAndFile finds no file and does nothing, unless the earlier
                    // delete failed.
                    if (Attributes.Contains(BrowserAttribute.Autocomplete))
                    {
                        strEntireFile = dirFirefoxAppData + @"\formhistory.sqlite";
                        DeleteFolderAndFile(strEntireFile, false, false);
                    }

                    // Same counter rule as in ClearChromeHistory: one increment per call when
                    // HTTPCookies or FlashCookies is requested.
                    if (Attributes.Contains(BrowserAttribute.HTTPCookies) || Attributes.Contains(BrowserAttribute.FlashCookies))
                    {
                        int TotalCookieClears = Convert.ToInt32(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("TotalCookieClears"));
                        if (TotalCookieClears >= 0)
                        {
                            TotalCookieClears++;
                            PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKCUKeyValue("TotalCookieClears", TotalCookieClears.ToString());
                        }
                    }

                }
                catch (Exception ex)
                {
                    PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Clears data from two roots. varAppData, the local app data path, serves Cache and Media
        /// Cache. xDir, the roaming appdata environment variable, serves profile files such as
        /// History, Web Data and Cookies. varDir and strEntireFile are reused across attributes, as
        /// in ClearChromeHistory, and Opera Stable is the only profile folder used.
        /// </summary>
        private void ClearOperaHistory(List<BrowserAttribute> Attributes)
        {
            try
            {
                var varAppData = PrivacyCore.PrivacyCore.Instance?.CommonHelper?.GetLocalAppDataPath();
                var xDir = Environment.GetEnvironmentVariable("appdata");
                var varDir = $@"{varAppData}\Opera Software\Opera Stable\Cache";
                string strEntireFile = $@"{varAppData}\Opera Software\Opera Stable\";

                foreach (BrowserAttribute Attribute in Attributes)
                {
                    try
                    {
                        switch (Attribute)
                        {
                            case BrowserAttribute.AddressBarHistory:
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\History";
                                DeleteFolderAndFile(strEntireFile, false, false);
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\History-journal";
                                DeleteFolderAndFile(strEntireFile, false);
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\History Provider Cache";
                                DeleteFolderAndFile(strEntireFile, false);
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\Current Session";
                                DeleteFolderAndFile(strEntireFile, false);
                                break;
                            case BrowserAttribute.Autocomplete:
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\Web Data";
                                DeleteFolderAndFile(strEntireFile, false, false);
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\Web Data-journal";
                                DeleteFolderAndFile(strEntireFile, false, false);
                                break;
                            case BrowserAttribute.BrowserCache:
                                // The first call uses varDir as it stands: the initial Cache
                                // folder on the first BrowserCache pass, or an earlier assignment
                                // otherwise. Cache is cleared again two lines later.
                                DeleteFolderAndFile(varDir, true);
                                varDir = $@"{varAppData}\Opera Software\Opera Stable\Media Cache";
                                DeleteFolderAndFile(varDir, true);
                                varDir = $@"{varAppData}\Opera Software\Opera Stable\Cache";
                                DeleteFolderAndFile(varDir, true);
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\Local Storage";
                                DeleteFolderAndFile(strEntireFile, true);
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\History Provider Cache";
                                DeleteFolderAndFile(strEntireFile, false);
                                break;
                            case BrowserAttribute.FlashCookies:
                                // FlashCookies here also clears the shared-object folder inside
                                // the Google\Chrome\User Data profile named by
                                // GetChromeLastUsedProfileName, alongside the roaming Macromedia
                                // folders.
                                var lastUsedProfile = PrivacyCore.PrivacyCore.Instance.BrowserHelper.GetChromeLastUsedProfileName();
                                strEntireFile = $@"{varAppData}\Google\Chrome\User Data\{lastUsedProfile}\Pepper Data\Shockwave Flash\WritableRoot\#SharedObjects";
                                DeleteFolderAndFile(strEntireFile, true);
                                strEntireFile = $@"{xDir}\Macromedia\Flash Player\#SharedObjects";
                                DeleteFolderAndFile(strEntireFile, true);
                                strEntireFile = $@"{xDir}\Macromedia\Flash Player\macromedia.com";
                                DeleteFolderAndFile(strEntireFile, true);
                                break;
                            case BrowserAttribute.HTTPCookies:
                                // HTTPCookies removes the session and login files and the cookie
                                // journal files outright. It then deletes non-whitelisted rows
                                // from the Cookies database through OperaHTTPCookieClear and
                                // updates CookiesLastCleared.
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\Current Session";
                                DeleteFolderAndFile(strEntireFile, false);
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\Login Data";
                                DeleteFolderAndFile(strEntireFile, false, false);
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\Login Data-journal";
                                DeleteFolderAndFile(strEntireFile, false, false);
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\Cookies-journal";
                                DeleteFolderAndFile(strEntireFile, false, false);
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\Extension Cookies";
                                DeleteFolderAndFile(strEntireFile, false, false);
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\Extension Cookies-journal";
                                DeleteFolderAndFile(strEntireFile, false, false);
                                OperaHTTPCookieClear();
                                PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey("CookiesLastCleared", Convert.ToString(Extension.LocalToEpochNoNull(DateTime.Now)));
                                break;
                            case BrowserAttribute.MicrosoftSilverlight:
                                string path = Directory.GetParent(Environment.GetEnvironmentVariable("localappdata")).FullName + $@"\LocalLow\Microsoft\Silverlight\is";
                                DeleteFolderAndFile(path, true);
                                break;
                            case BrowserAttribute.TemporaryInternetFiles:
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\Local Storage";
                                DeleteFolderAndFile(strEntireFile, true);
                                // Session Storage is cleared as a folder, then passed again as a
                                // file. File.Exists is false for a directory, so the second call
                                // does nothing.
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\Session Storage";
                                DeleteFolderAndFile(strEntireFile, true);
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\Session Storage";
                                DeleteFolderAndFile(strEntireFile, false);
                                break;
                            case BrowserAttribute.WebsiteHistory:
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\Current Session";
                                DeleteFolderAndFile(strEntireFile, false);
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\Login Data";
                                DeleteFolderAndFile(strEntireFile, false, false);
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\Login Data-journal";
                                DeleteFolderAndFile(strEntireFile, false, false);
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\History";
                                DeleteFolderAndFile(strEntireFile, false, false);

                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\History-journal";
                                DeleteFolderAndFile(strEntireFile, false);
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\History Provider Cache";
                                DeleteFolderAndFile(strEntireFile, false);
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\Favicons-journal";
                                DeleteFolderAndFile(strEntireFile, false);

                                // WebsiteHistory also removes Last Session, Local State and
                                // default_partner_content, each after a whitelist check on its
                                // contents.
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\Last Session";
                                DeleteFolderAndFile(strEntireFile, false);
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\Local State";
                                DeleteFolderAndFile(strEntireFile, false);
                                strEntireFile = $@"{xDir}\Opera Software\Opera Stable\default_partner_content";
                                DeleteFolderAndFile(strEntireFile, false);
                                break;

                        }
                    }
                    catch (Exception ex)
                    {
                        PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                    }
                }

                try
                {
                    if (Attributes.Contains(BrowserAttribute.HTTPCookies) || Attributes.Contains(BrowserAttribute.FlashCookies))
                    {
                        int TotalCookieClears = Convert.ToInt32(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("TotalCookieClears"));
                        if (TotalCookieClears >= 0)
                        {
                            TotalCookieClears++;
                            PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKCUKeyValue("TotalCookieClears", TotalCookieClears.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                }


            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Deletes non-whitelisted rows from the roaming Opera Stable Cookies database. The path
        /// uses the appdata environment variable, matching the xDir paths in ClearOperaHistory,
        /// while GetOperaCookieCount builds its path from OperaCookiePath.
        /// </summary>
        private void OperaHTTPCookieClear()
        {
            try
            {
                var appPath = Environment.GetEnvironmentVariable("appdata");
                string Cookies = $@"{appPath}\Opera Software\Opera Stable\{"Cookies"}";
                DeleteCookiesFromDb(Cookies, "Cookies");
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Clears data using system special folders, the local app data path and a rundll32 call.
        /// isDone makes the history group run once when AddressBarHistory, WebsiteHistory and
        /// Autocomplete are requested together; whichever appears first in the list triggers it.
        /// </summary>
        private void ClearIEHistory(List<BrowserAttribute> Attributes)
        {
            try
            {
                var varAppData = PrivacyCore.PrivacyCore.Instance?.CommonHelper?.GetLocalAppDataPath();
                string varDir = string.Empty;
                bool isDone = false;
                foreach (BrowserAttribute Attribute in Attributes)
                {
                    try
                    {
                        switch (Attribute)
                        {
                            case BrowserAttribute.AddressBarHistory:
                            case BrowserAttribute.WebsiteHistory:
                            case BrowserAttribute.Autocomplete:
                                if (!isDone)
                                {
                                    DeleteFolderAndFile(Environment.GetFolderPath(Environment.SpecialFolder.History), true);
                                    // Starts rundll32.exe with InetCpl.cpl and the shown argument
                                    // string, then blocks until that process exits, with no
                                    // timeout. The same call appears in the HTTPCookies and
                                    // TemporaryInternetFiles cases, so a list with all three
                                    // groups runs it three times.
                                    ProcessStartInfo startInfo = new ProcessStartInfo("rundll32.exe", "InetCpl.cpl,ClearMyTracksByProcess –s –v –qn");
                                    using (Process p = Process.Start(startInfo))
                                        p.WaitForExit();
                                    varDir = $@"{varAppData}\Microsoft\WebsiteCache";
                                    DeleteFolderAndFile(varDir, true);
                                    varDir = $@"{varAppData}\Microsoft\Windows\History\history.ie5";
                                    DeleteFolderAndFile(varDir, true);
                                    isDone = true;
                                }
                                break;
                            case BrowserAttribute.BrowserCache:
                                varDir = $@"{varAppData}\Microsoft\Windows\WebCache";
                                DeleteFolderAndFile(varDir, true);
                                // WebCacheV24.dat is handled as a single file with a whitelist
                                // check, after its WebCache folder has been cleared.
                                varDir = $@"{varAppData}\Microsoft\Windows\WebCache\WebCacheV24.dat";
                                DeleteFolderAndFile(varDir, false);
                                varDir = $@"{varAppData}\Microsoft\CryptnetUrlCache\Content";
                                DeleteFolderAndFile(varDir, true);
                                varDir = $@"{varAppData}\Microsoft\CryptnetUrlCache\MetaData";
                                DeleteFolderAndFile(varDir, true);
                                varDir = $@"{varAppData}\Microsoft\Windows\Temporary Internet Files";
                                DeleteFolderAndFile(varDir, true);
                                DeleteFolderAndFile(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), true);
                                break;
                            case BrowserAttribute.FlashCookies:
                                varDir = $@"{Directory.GetParent(varAppData).FullName}\Roaming\Macromedia\Flash Player\#SharedObjects";
                                DeleteFolderAndFile(varDir, true);
                                varDir = $@"{Directory.GetParent(varAppData).FullName}\Roaming\Macromedia\Flash Player\macromedia.com";
                                DeleteFolderAndFile(varDir, true);
                                break;
                            case BrowserAttribute.HTTPCookies:
                                // Cookies are cleared from the Cookies special folder and from the
                                // roaming Microsoft\Windows\Cookies folder, keeping whitelisted
                                // files, before rundll32 runs.
                                DeleteFolderAndFile(Environment.GetFolderPath(Environment.SpecialFolder.Cookies), true);
                                varDir = $@"{Directory.GetParent(varAppData).FullName}\Roaming\Microsoft\Windows\Cookies";
                                DeleteFolderAndFile(varDir, true);
                                ProcessStartInfo startInfo1 = new ProcessStartInfo("rundll32.exe", "InetCpl.cpl,ClearMyTracksByProcess –s –v –qn");
                                using (Process p1 = Process.Start(startInfo1))
                                    p1.WaitForExit();
                                PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey("CookiesLastCleared", Convert.ToString(Extension.LocalToEpochNoNull(DateTime.Now)));
                                break;
                            case BrowserAttribute.MicrosoftSilverlight:
                                string path = Directory.GetParent(Environment.GetEnvironmentVariable("localappdata")).FullName + $@"\LocalLow\Microsoft\Silverlight\is";
                                DeleteFolderAndFile(path, true);
                                break;
                            case BrowserAttribute.TemporaryInternetFiles:
                                varDir = $@"{varAppData}\Microsoft\Windows\Temporary Internet Files";
                                DeleteFolderAndFile(varDir, true);
                                // TemporaryInternetFiles also clears the roaming Microsoft\Recent
                                // folder.
                                varDir = $@"{Directory.GetParent(varAppData).FullName}\Roaming\Microsoft\Recent";
                                DeleteFolderAndFile(varDir, true);
                                ProcessStartInfo startInfo2 = new ProcessStartInfo("rundll32.exe", "InetCpl.cpl,ClearMyTracksByProcess –s –v –qn");
                                using (Process p2 = Process.Start(startInfo2))
                                    p2.WaitForExit();
                                break;

                        }
                    }
                    catch (Exception ex)
                    {
                        PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                    }
                }

                try
                {
                    // WebsiteHistory adds more folders after the loop, including the whole History
                    // folder, whose history.ie5 subfolder may already have been cleared in the
                    // loop. ClearFolder keeps whitelisted files throughout.
                    if (Attributes.Contains(BrowserAttribute.WebsiteHistory))
                    {
                        varDir = $@"{varAppData}\Microsoft\Windows\History\history.ie5";
                        DeleteFolderAndFile(varDir, true);
                        varDir = $@"{varAppData}\Microsoft\Windows\History";
                        DeleteFolderAndFile(varDir, true);
                        varDir = $@"{varAppData}\Microsoft\Internet Explorer\Recovery\High\Last Active";
                        DeleteFolderAndFile(varDir, true);
                        varDir = $@"{varAppData}\Microsoft\Internet Explorer\DOMStore";
                        DeleteFolderAndFile(varDir, true);
                        varDir = $@"{varAppData}\Microsoft\Internet Explorer\imagestore";
                        DeleteFolderAndFile(varDir, true);
                        varDir = $@"{varAppData}\Microsoft\Internet Explorer\Recovery";
                        DeleteFolderAndFile(varDir, true);
                        varDir = $@"{varAppData}\Microsoft\Windows\IEDownloadHistory";
                        DeleteFolderAndFile(varDir, true);
                    }
                    if (Attributes.Contains(BrowserAttribute.HTTPCookies) || Attributes.Contains(BrowserAttribute.FlashCookies))
                    {
                        int TotalCookieClears = Convert.ToInt32(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("TotalCookieClears"));
                        if (TotalCookieClears >= 0)
                        {
                            TotalCookieClears++;
                            PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKCUKeyValue("TotalCookieClears", TotalCookieClears.ToString());
                        }
                    }

                }
                catch (Exception ex)
                {
                    PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Follows ClearIEHistory: the same isDone rule for the history group, the same rundll32
        /// call and a try per attribute. Most paths hang off varbaseDir, a folder under Packages in
        /// the local app data path, with variants under AC, AC\#!001 and AC\#!002. xDir, the
        /// roaming appdata variable, serves FlashCookies.
        /// </summary>
        private void ClearEdgeHistory(List<BrowserAttribute> Attributes)
        {
            try
            {
                var varAppData = PrivacyCore.PrivacyCore.Instance?.CommonHelper?.GetLocalAppDataPath();
                var xDir = Environment.GetEnvironmentVariable("appdata");
                var varbaseDir = $@"{varAppData}\Packages\Microsoft.MicrosoftEdge_8wekyb3d8bbwe";
                string varDir = string.Empty;
                bool isDone = false;
                foreach (BrowserAttribute Attribute in Attributes)
                {
                    try
                    {
                        switch (Attribute)
                        {
                            case BrowserAttribute.AddressBarHistory:
                            case BrowserAttribute.WebsiteHistory:
                            case BrowserAttribute.Autocomplete:
                                if (!isDone)
                                {
                                    DeleteFolderAndFile(Environment.GetFolderPath(Environment.SpecialFolder.History), true);
                                    ProcessStartInfo startInfo = new ProcessStartInfo("rundll32.exe", "InetCpl.cpl,ClearMyTracksByProcess –s –v –qn");
                                    using (Process p = Process.Start(startInfo))
                                        p.WaitForExit();
                                    varDir = $@"{varAppData}\Microsoft\Windows\History\history.ie5";
                                    DeleteFolderAndFile(varDir, true);
                                    varDir = $@"{varbaseDir}\AppData\User\Default\Indexed DB\";
                                    DeleteFolderAndFile(varDir, true);
                                    varDir = $@"{varbaseDir}\AC\MicrosoftEdge\User\Default\Recovery\Active";
                                    DeleteFolderAndFile(varDir, true);
                                    varDir = $@"{varbaseDir}\AC\MicrosoftEdge\User\Default\ImageStore";
                                    DeleteFolderAndFile(varDir, true);
                                    varDir = $@"{varbaseDir}\AC\#!001\MicrosoftEdge\User\Default\DOMStore";
                                    DeleteFolderAndFile(varDir, true);
                                    varDir = $@"{varbaseDir}\AC\#!002\MicrosoftEdge\User\Default\DOMStore";
                                    DeleteFolderAndFile(varDir, true);
                                    varDir = $@"{varbaseDir}\AC\#!001\MicrosoftEdge\History";
                                    DeleteFolderAndFile(varDir, true);
                                    varDir = $@"{varbaseDir}\AC\#!002\MicrosoftEdge\History";
                                    DeleteFolderAndFile(varDir, true);
                                    varDir = $@"{varbaseDir}\AC\MicrosoftEdge\History";
                                    DeleteFolderAndFile(varDir, true);
                                    varDir = $@"{varbaseDir}\AC\MicrosoftEdge\User\Default\Recovery\Active";
                                    DeleteFolderAndFile(varDir, true);
                                    varDir = $@"{varAppData}\Microsoft\WebsiteCache";
                                    DeleteFolderAndFile(varDir, true);
                                    isDone = true;
                                }
                                break;
                            case BrowserAttribute.BrowserCache:
                                varDir = $@"{varbaseDir}\AC\#!001\MicrosoftEdge\Cache";
                                DeleteFolderAndFile(varDir, true);
                                varDir = $@"{varbaseDir}\AC\#!002\MicrosoftEdge\Cache";
                                DeleteFolderAndFile(varDir, true);
                                varDir = $@"{varbaseDir}\AC\#!001\MicrosoftEdge\User\Default\AppCache";
                                DeleteFolderAndFile(varDir, true);
                                varDir = $@"{varbaseDir}\AC\#!002\MicrosoftEdge\User\Default\AppCache";
                                DeleteFolderAndFile(varDir, true);
                                varDir = $@"{varbaseDir}\AC\MicrosoftEdge\Cache";
                                DeleteFolderAndFile(varDir, true);
                                varDir = $@"{varbaseDir}\AC\MicrosoftEdge\User\Default\DOMStore";
                                DeleteFolderAndFile(varDir, true);
                                varDir = $@"{varAppData}\Microsoft\Windows\WebCache";
                                DeleteFolderAndFile(varDir, true);
                                DeleteFolderAndFile(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), true);

                                break;
                            case BrowserAttribute.FlashCookies:
                                varDir = $@"{xDir}\Macromedia\Flash Player\#SharedObjects";
                                DeleteFolderAndFile(varDir, true);
                                varDir = $@"{xDir}\Macromedia\Flash Player\macromedia.com";
                                DeleteFolderAndFile(varDir, true);
                                break;
                            case BrowserAttribute.HTTPCookies:
                                DeleteFolderAndFile(Environment.GetFolderPath(Environment.SpecialFolder.Cookies), true);
                                varDir = $@"{varbaseDir}\AC\#!001\MicrosoftEdge\Cookies";
                                DeleteFolderAndFile(varDir, true);
                                varDir = $@"{varbaseDir}\AC\#!002\MicrosoftEdge\Cookies";
                                DeleteFolderAndFile(varDir, true);
                                varDir = $@"{varbaseDir}\AC\MicrosoftEdge\Cookies";
                                DeleteFolderAndFile(varDir, true);
                                PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey("CookiesLastCleared", Convert.ToString(Extension.LocalToEpochNoNull(DateTime.Now)));
                                break;
                            case BrowserAttribute.MicrosoftSilverlight:
                                // Here the Silverlight folder comes from GetLocalAppDataPath
                                // rather than from the localappdata environment variable used by
                                // the other routines.
                                string path = $@"{Directory.GetParent(varAppData).FullName}\LocalLow\Microsoft\Silverlight\is";
                                DeleteFolderAndFile(path, true);
                                break;
                            case BrowserAttribute.TemporaryInternetFiles:
                                // This path is built on the package folder, while ClearIEHistory
                                // uses the local Microsoft\Windows folder for the same attribute.
                                varDir = $@"{varbaseDir}\Microsoft\Windows\Temporary Internet Files";
                                DeleteFolderAndFile(varDir, true);
                                varDir = $@"{Directory.GetParent(varAppData).FullName}\Roaming\Microsoft\Recent";
                                DeleteFolderAndFile(varDir, true);
                                ProcessStartInfo startInfo2 = new ProcessStartInfo("rundll32.exe", "InetCpl.cpl,ClearMyTracksByProcess –s –v –qn");
                                using (Process p2 = Process.Start(startInfo2))
                                    p2.WaitForExit();
                                break;

                        }
                    }
                    catch (Exception ex)
                    {
                        PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                    }
                }

                try
                {
                    if (Attributes.Contains(BrowserAttribute.HTTPCookies) || Attributes.Contains(BrowserAttribute.FlashCookies))
                    {
                        int TotalCookieClears = Convert.ToInt32(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("TotalCookieClears"));
                        if (TotalCookieClears >= 0)
                        {
                            TotalCookieClears++;
                            PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKCUKeyValue("TotalCookieClears", TotalCookieClears.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Entry point for clearing. Returns false for a null or empty attribute list, when the
        /// named browser is running, or on an unexpected error. Otherwise it returns true, even
        /// when individual deletions failed, since those are logged and swallowed. The executable
        /// name must match one of the five literals exactly, including case; any other name clears
        /// nothing and still returns true.
        /// </summary>
        public bool ClearBrowserHistoryAndStoredData(List<BrowserAttribute> Attributes, string browserexe)
        {
            try
            {
                if (Attributes == null || Attributes.Count < 1)
                { return false; }

                if (browserexe == "chrome.exe")
                {
                    // The running check is made inside each branch, right before clearing, so only
                    // the named browser has to be closed.
                    if (IsBrowserOpen(browserexe)) { return false; }
                    ClearChromeHistory(Attributes);
                }
                else if (browserexe == "firefox.exe")
                {
                    if (IsBrowserOpen(browserexe)) { return false; }
                    ClearFirefoxHistory(Attributes);
                }
                else if (browserexe == "opera.exe")
                {
                    if (IsBrowserOpen(browserexe)) { return false; }
                    ClearOperaHistory(Attributes);
                }
                else if (browserexe == "iexplore.exe")
                {
                    if (IsBrowserOpen(browserexe)) { return false; }
                    ClearIEHistory(Attributes);
                }
                else if (browserexe == "microsoftedge.exe")
                {
                    if (IsBrowserOpen(browserexe)) { return false; }
                    ClearEdgeHistory(Attributes);
                }
                return true;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Adds cookieclearedcount to three stored counters: total, today and by week. A missing or
        /// non-numeric value parses as 0, so that counter restarts from the cleared count. Example:
        /// stored 10, 2 and 5 with 3 cleared become 13, 5 and 8. Nothing here resets the daily or
        /// weekly counters.
        /// </summary>
        public void UpdateCookieDataAfterClearing(int cookieclearedcount)
        {
            try
            {
                int.TryParse(PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(Constants.ConfigKey.TotalCookiesCleared), out int TotalCookie);
                int.TryParse(PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(Constants.ConfigKey.CookieClearedToday), out int CookieClearedToday);
                int.TryParse(PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(Constants.ConfigKey.CookieClearedByWeek), out int CookieClearedByWeek);

                TotalCookie = TotalCookie + cookieclearedcount;
                CookieClearedToday = CookieClearedToday + cookieclearedcount;
                CookieClearedByWeek = CookieClearedByWeek + cookieclearedcount;

                PrivacyCore.PrivacyCore.Instance?.ConfigHelper.UpdateValueByKey(Constants.ConfigKey.TotalCookiesCleared, Convert.ToString(TotalCookie));
                PrivacyCore.PrivacyCore.Instance?.ConfigHelper.UpdateValueByKey(Constants.ConfigKey.CookieClearedToday, Convert.ToString(CookieClearedToday));
                PrivacyCore.PrivacyCore.Instance?.ConfigHelper.UpdateValueByKey(Constants.ConfigKey.CookieClearedByWeek, Convert.ToString(CookieClearedByWeek));

            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Saves the settings, counts the browser's cookies, clears, and counts again, returning
        /// the drop clamped at zero. The bool from ClearBrowserHistoryAndStoredData is ignored;
        /// when the browser is running nothing is cleared, both counts match and the result is 0. A
        /// Browsers value outside the five cases saves the settings and returns 0.
        /// </summary>
        public int ClearSelectedContent(List<BrowserAttribute> attributes, Browsers browser, object settingsstatusentity, bool issavemysetting)
        {
            try
            {
                SaveSettingsStatusToDB(settingsstatusentity, issavemysetting, browser);
                int afterClear = 0;
                int beforeClear = 0;
                switch (browser)
                {
                    case Browsers.GoogleChrome:
                        beforeClear = GetGoogleChromeCookieCount();
                        ClearBrowserHistoryAndStoredData(attributes, "chrome.exe");
                        afterClear = GetGoogleChromeCookieCount();
                        break;
                    case Browsers.MozillaFirefox:
                        beforeClear = GetMozillaFirefoxCookieCount();
                        ClearBrowserHistoryAndStoredData(attributes, "firefox.exe");
                        afterClear = GetMozillaFirefoxCookieCount();
                        break;
                    case Browsers.Opera:
                        beforeClear = GetOperaCookieCount();
                        ClearBrowserHistoryAndStoredData(attributes, "opera.exe");
                        afterClear = GetOperaCookieCount();
                        break;
                    case Browsers.InternetExplorer:
                        beforeClear = GetIECookieCount();
                        ClearBrowserHistoryAndStoredData(attributes, "iexplore.exe");
                        afterClear = GetIECookieCount();
                        break;
                    case Browsers.MicrosoftEdge:
                        beforeClear = GetEdgeCookieCount();
                        ClearBrowserHistoryAndStoredData(attributes, "microsoftedge.exe");
                        afterClear = GetEdgeCookieCount();
                        break;
                }

                // Example: 50 before and 12 after return 38, while 12 before and 15 after return 0
                // instead of -3.
                return (beforeClear - afterClear) <= 0 ? 0 : (beforeClear - afterClear);
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return 0;
            }
        }



        /// <summary>
        /// Runs a scheduled clear for one executable name and returns the clamped drop in its
        /// cookie count. The counter is chosen by name, and any name other than chrome.exe,
        /// firefox.exe, iexplore.exe and opera.exe falls through to GetEdgeCookieCount.
        /// ClearBrowserHistoryAndStoredData clears nothing for unknown names. Errors are logged and
        /// leave the result at 0.
        /// </summary>
        public int ClearCookiesOnScheduler(string browserexe)
        {
            int cookiediff = 0;
            try
            {
                int currentcookie = browserexe == "chrome.exe" ? GetGoogleChromeCookieCount() : browserexe == "firefox.exe" ? GetMozillaFirefoxCookieCount() : browserexe == "iexplore.exe" ? GetIECookieCount() : browserexe == "opera.exe" ? GetOperaCookieCount() : GetEdgeCookieCount();
                int actualcount = 0;
                // The fixed list leaves out HTTPCookies and Autocomplete, so no cookie database
                // rows are deleted on this path. Any drop comes from files that the listed
                // attributes remove from folders the count also scans.
                List<BrowserAttribute> Attributes = new List<BrowserAttribute>() { BrowserAttribute.AddressBarHistory, BrowserAttribute.BrowserCache, BrowserAttribute.FlashCookies, BrowserAttribute.MicrosoftSilverlight, BrowserAttribute.TemporaryInternetFiles, BrowserAttribute.WebsiteHistory };
                ClearBrowserHistoryAndStoredData(Attributes, browserexe);

                actualcount = browserexe == "chrome.exe" ? GetGoogleChromeCookieCount() : browserexe == "firefox.exe" ? GetMozillaFirefoxCookieCount() : browserexe == "iexplore.exe" ? GetIECookieCount() : browserexe == "opera.exe" ? GetOperaCookieCount() : GetEdgeCookieCount();

                // Example: 30 before and 24 after give 6. Starting from zero, the += behaves as a
                // plain assignment.
                cookiediff += ((currentcookie - actualcount) <= 0 ? 0 : (currentcookie - actualcount));
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
            return cookiediff;
        }


        #endregion
    }
}
