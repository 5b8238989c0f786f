/*
 * Connects the WPF front end to the privacy core and SDK singletons: it reads and writes config
 * and HKCU/HKLM registry values, builds strings and JSON for the embedded browser UI, and manages
 * the Updshlc.xml update index. It also checks the update server, hashes files, processes
 * activation keys and closes browser processes. The class keeps no state of its own apart from
 * MagicWord, and it reads the static Index.License to decide which licensing steps apply. Most
 * methods catch every exception, log it, and return a neutral value (null, empty string or false)
 * instead of throwing. IsUpdatesUrlHasCertificateValid depends on GetUpdateIndexUrl. The two
 * activation methods write the same three registry values, and the IPM path stores the key and
 * correlation ID that the registry path reads back later.
 */
using CefSharp;
using Newtonsoft.Json;
using PrivacyCore;
using PrivacyCore.Helper;
using PrivacyCore.Models;
using static PrivacyCore.Models.Constants;
using PrivacyCore.Models.Enum;
using PrivacySDK.Lic;
using PrivacySDK.Lic.Alpha;
using System;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace antitrack_standalone_wpf.AppHelper
{
    /// <summary>
    /// Stateless static helpers: every call goes through PrivacyCore.PrivacyCore.Instance, so that
    /// singleton must be initialised before any method here is used.
    /// </summary>
    public static class AppHelper
    {
        /// <summary>
        /// Substring that IsUpdatesUrlHasCertificateValid looks for in the DownloadURL value of the
        /// update index response. It is public, static and not readonly, so any caller can change
        /// it at run time.
        /// </summary>
        public static string MagicWord = "gLs3101To";
        /// <summary>
        /// Fetches the score from the SDK, then caches its string form in Index.PrivacyScoreValue
        /// and persists it to HKCU "p_atps", in that order. A throw after the cache update leaves
        /// the registry value stale, and any failure returns null.
        /// </summary>
        public static int? GetPrivacyScore()
        {
            try
            {
                // The SDK is told whether the current license is Alpha, so the same machine can
                // get different scores depending on Index.License.
                var score = PrivacySDK.PrivacySDK.Instance.GetPrivacyScore(Index.License == License.Alpha);
                Index.PrivacyScoreValue = score.String();
                //Update privacy score in Registry
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_atps", $"{score}");
                return score;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Builds the JSON payload {Browser, IsSaveMySetting, DataToDelete} for the UI and returns
        /// an empty string on any exception. The Browser field echoes the argument exactly as
        /// passed, untrimmed and with its original casing.
        /// </summary>
        public static string UpdateClearTracksData(string browser, CookieClearingSettings mySettings = null)
        {
            string ccSettingKey = string.Empty, jsonString;
            try
            {
                // Only five lowercase, trimmed names are recognised. For an unknown or null
                // browser, ccSettingKey stays empty and the lookup below is attempted with that
                // empty key.
                switch (browser?.Trim()?.ToLower())
                {
                    case "internetexplorer":
                        ccSettingKey = ConfigKey.ClearDataSelectionSettingIE;
                        break;
                    case "googlechrome":
                        ccSettingKey = ConfigKey.ClearDataSelectionSettingCH;
                        break;
                    case "opera":
                        ccSettingKey = ConfigKey.ClearDataSelectionSettingOpera;
                        break;
                    case "microsoftedge":
                        ccSettingKey = ConfigKey.ClearDataSelectionSettingEdge;
                        break;
                    case "mozillafirefox":
                        ccSettingKey = ConfigKey.ClearDataSelectionSettingFF;
                        break;
                }

                // Both values are fetched in one config call. If the core or ConfigHelper is
                // missing, dict is null and both values stay empty, so saveMySetting ends up
                // false.
                string[] keys = { ConfigKey.IsSaveMySetting, ccSettingKey };
                var dict = PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValues(keys);

                string isSaveMySetting = string.Empty;
                // A missing key makes TryGetValue reset the out variable to null. bool.TryParse
                // then yields false, and it accepts "True" or "true" in any case.
                dict?.TryGetValue(ConfigKey.IsSaveMySetting, out isSaveMySetting);
                bool.TryParse(isSaveMySetting, out var saveMySetting);

                object dataToDelete = null;
                string ccSetting = string.Empty;
                dict?.TryGetValue(ccSettingKey, out ccSetting);
                // Precedence: explicit mySettings wins, then the saved per-browser JSON (only when
                // saving is enabled and the stored text is neither empty nor the literal "null"),
                // otherwise DataToDelete serialises as null.
                if (mySettings != null)
                {
                    dataToDelete = mySettings;
                }
                else if (saveMySetting && !string.IsNullOrEmpty(ccSetting) && ccSetting != "null")
                {
                    // Untyped deserialisation gives a Newtonsoft token tree, which SerializeObject
                    // writes back with the same JSON shape. For example, a stored {"x":1} appears
                    // nested as "DataToDelete":{"x":1}.
                    dataToDelete = JsonConvert.DeserializeObject(ccSetting);
                }

                jsonString = JsonConvert.SerializeObject(new
                {
                    Browser = browser,
                    IsSaveMySetting = saveMySetting,
                    DataToDelete = dataToDelete
                });
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                jsonString = string.Empty;
            }

            return jsonString;
        }

        /// <summary>
        /// Reports protection as on when any of the five per-browser config flags equals "true"
        /// (case-insensitive, trimmed). It returns false when none do, when config is unavailable,
        /// or on error.
        /// </summary>
        public static bool GetProtectionStatus()
        {
            try
            {
                string[] arrKeys = new string[]
                {
                    ConfigKey.GlobalFGChangesCH,
                    ConfigKey.GlobalFGChangesEDGE,
                    ConfigKey.GlobalFGChangesFF,
                    ConfigKey.GlobalFGChangesIE,
                    ConfigKey.GlobalFGChangesOPERA
                };

                var configVals = PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValues(arrKeys);
                // A null value or a null dictionary counts as not protected because of the ?.
                // chain and the ?? false.
                return configVals?.Any(a => a.Value?.ToLower()?.Trim() == "true") ?? false;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Turns a stored date into the display string. Input longer than 8 characters is treated
        /// as an epoch value. Null or empty input gives "". Anything up to 8 characters must be
        /// exactly eight digits in year-month-day order, and other input is logged and gives "".
        /// </summary>
        public static string GetFormattedDate(string date)
        {
            // This epoch branch runs before the try block, so anything EpochToLocal throws reaches
            // the caller unlogged.
            if (date?.Length > 8) return date.EpochToLocal().String();
            string returnDate = "";
            DateTime? outputDate = null;
            try
            {
                DateTime dt;
                if (!string.IsNullOrEmpty(date))
                {
                    // ParseExact with the invariant culture throws on any length or format
                    // mismatch. For example, "2024" (length 4) throws, is logged, and returnDate
                    // stays "".
                    dt = DateTime.ParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None);

                    if (dt != DateTime.MinValue)
                    {
                        outputDate = dt;
                    }
                }

                returnDate = (outputDate == null || outputDate == DateTime.MinValue) ? "" : outputDate.String();
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }

            return returnDate;
        }

        /// <summary>
        /// Returns the executable name of the browser when it is running, otherwise an empty
        /// string. The argument must parse to a Browsers member (case-sensitive here, and numeric
        /// strings are also accepted by Enum.TryParse), or the result is empty.
        /// </summary>
        public static string IsBrowserRunning(string _browser)
        {
            try
            {
                if (Enum.TryParse<Browsers>(_browser, out var _tbrowser))
                {
                    string browserExeName = string.Empty;
                    if (PrivacyCore.PrivacyCore.Instance.BrowserHelper.IsBrowserAlreadyRunning
                        (_tbrowser, out browserExeName))
                    {
                        return browserExeName;
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return string.Empty;
            }
        }

        public static void UpdateShieldUrlCheck()
        {
            try
            {
                // Read install path from Registry
                var installLocation = Convert.ToString(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKLMKeyValue("InstallLocation")).String().Trim('\"');

                if (!string.IsNullOrWhiteSpace(installLocation))
                {
                    // Check directory and Updshlc.xml files
                    if (Directory.Exists(installLocation) && File.Exists(installLocation + "\\Updshlc.xml"))
                    {
                        XDocument xdoc = XDocument.Load(installLocation + "\\Updshlc.xml");
                        var indexUrl = xdoc.Descendants("IndexURL").FirstOrDefault();
                        string ShieldRegion = indexUrl?.Value;

                        ShieldRegion = string.IsNullOrWhiteSpace(ShieldRegion) ? string.Empty : ShieldRegion;
                        if (ShieldRegion.IndexOf("http://") != -1)
                        {
                            ShieldRegion = ShieldRegion.Replace("http://", "https://");
                            indexUrl.Value = ShieldRegion;
                            xdoc.Save(installLocation + "\\Updshlc.xml");
                        }
                    }
                }

                // Update xml file in executable directory
                string currentExecutionPath = AppDomain.CurrentDomain.BaseDirectory;

                // This is an exact string comparison, so the same folder written with a different
                // case or trailing separator is processed twice. The second pass finds nothing to
                // replace and does not save.
                if (currentExecutionPath != installLocation)
                {
                    // Check directory and Updshlc.xml files
                    if (Directory.Exists(currentExecutionPath) && File.Exists(currentExecutionPath + "\\Updshlc.xml"))
                    {
                        XDocument xdoc = XDocument.Load(currentExecutionPath + "\\Updshlc.xml");
                        var indexUrl = xdoc.Descendants("IndexURL").FirstOrDefault();
                        string ShieldRegion = indexUrl?.Value;

                        ShieldRegion = string.IsNullOrWhiteSpace(ShieldRegion) ? string.Empty : ShieldRegion;
                        if (ShieldRegion.IndexOf("http://") != -1)
                        {
                            ShieldRegion = ShieldRegion.Replace("http://", "https://");
                            indexUrl.Value = ShieldRegion;
                            xdoc.Save(currentExecutionPath + "\\Updshlc.xml");
                        }
                    }
                }
            }
            catch (Exception ex)
            { PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "UpdateShieldUrlCheck"); }
        }

        /// <summary>
        /// Reads IndexURL from the install folder's Updshlc.xml. Unlike UpdateShieldUrlCheck,
        /// Element only looks at direct children of the root, so a deeper IndexURL gives null. A
        /// missing file or any error also gives null.
        /// </summary>
        public static string GetUpdateIndexUrl() 
        {
            try
            {
                var installLocation = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKLMKeyValue("InstallLocation").String();
                installLocation = string.IsNullOrWhiteSpace(installLocation) ? string.Empty : installLocation.Trim('\"');

                if (Directory.Exists(installLocation) && File.Exists(installLocation + "\\Updshlc.xml"))
                {
                    XElement xdoc = XElement.Load(installLocation + "\\Updshlc.xml");
                    var indexUrl = xdoc.Element("IndexURL");
                    return indexUrl?.Value;
                }
                return null;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "MIDALINHelper => GetUpdateIndexUrl");
                return null;
            }
        }

        /// <summary>
        /// Performs a blocking GET on uri and returns the DownloadURL child of the XML root, or
        /// null if it is absent. GetResponse throws for non-success HTTP statuses, so those also
        /// end in the catch and return null.
        /// </summary>
        public static string GetUpdateDownloadUrl(string uri)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                string url = string.Empty;

                // The body is decoded as ASCII, so non-ASCII characters in the XML do not survive
                // decoding.
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), ASCIIEncoding.ASCII))
                {
                    XElement xdoc = XElement.Load(reader);
                    var downloadUrlElement = xdoc.Element("DownloadURL");
                    url = downloadUrlElement?.Value;
                }
                response.Close();
                return url;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "MIDALINHelper => GetUpdateDownloadUrl");
                return null;
            }
        }

        /// <summary>
        /// Returns true when either of two checks passes on the update index URL. The first
        /// requires that the final response URI (after redirects) is https and that the first
        /// DownloadURL anywhere in the XML contains MagicWord. The second requires that the server
        /// certificate cached on the request's ServicePoint passes X509Certificate2.Verify. It
        /// returns false when no index URL is configured or on error.
        /// </summary>
        public static bool IsUpdatesUrlHasCertificateValid()
        {
            try
            {
                bool validCertOrMagicWord = false;
                bool isCertValid = false;

                var uri = GetUpdateIndexUrl();

                if (!string.IsNullOrWhiteSpace(uri))
                {
                    var request = (HttpWebRequest)WebRequest.Create(uri);
                    // The response is read and closed before the certificate is inspected.
                    // ServicePoint.Certificate is only populated once an HTTPS connection has been
                    // made.
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                    try
                    {
                        string responseText = string.Empty;
                        using (StreamReader reader = new StreamReader(response.GetResponseStream(), ASCIIEncoding.ASCII))
                        {
                            responseText = reader.ReadToEnd();
                            try
                            {
                                var resultData = XDocument.Parse(responseText);
                                // The comparison is lifted over int?, so a missing DownloadURL
                                // gives null > -1, which is false rather than an exception.
                                validCertOrMagicWord = string.Equals(response.ResponseUri?.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)
                                    && resultData?.Descendants("DownloadURL").FirstOrDefault()?.Value?.IndexOf(MagicWord) > -1;
                            }
                            catch (Exception ex)
                            {
                                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "IsUpdatesUrlHasCertificateValid - ResponseText Check");
                                validCertOrMagicWord = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Read failures are logged here so execution still reaches the certificate
                        // check below.
                        PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "IsUpdatesUrlHasCertificateValid - ResponseText Read");
                    }
                    
                    response.Close();

                    // This is null for plain http connections, in which case isCertValid stays
                    // false and only the magic-word check can succeed.
                    var cert = request?.ServicePoint?.Certificate;
                    if (cert != null)
                    {
                        var x509 = new X509Certificate2(cert);
                        if (x509 != null)
                        {
                            // Verify certificate on https is valid or not
                            isCertValid = x509.Verify();
                        }
                    }
                }
                return (validCertOrMagicWord || isCertValid);
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "MIDALINHelper => IsUpdatesUrlCertificateValid");
                return false;
            }
        }

        /// <summary>
        /// Returns the SHA-256 of the file's bytes as 64 uppercase hex characters. BitConverter
        /// gives "AB-CD..." and the dashes are removed. It returns an empty string if the file
        /// cannot be opened or read.
        /// </summary>
        public static string GetChecksum(string file)
        {
            try
            {
                using (var stream = File.OpenRead(file))
                {
                    var sha = new SHA256Managed();

                    return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "MIDALINHelper => GetChecksum");
                return string.Empty;
            }
        }

        /// <summary>
        /// Retries activation with the key and correlation ID stored in HKCU. It proceeds only when
        /// the key is non-blank, ActivationKeyValid returns blank (treated as acceptable), the key
        /// is not an Alpha trial key, and Index.License is one of the three listed types.
        /// </summary>
        public static bool ProcessActivationKeyFromRegistry()
        {
            License licenseType = default(License);
            try
            {
                var regActivationKey = PrivacyCore.PrivacyCore.Instance.RegistryHelper
                    .GetHKCUKeyValue(ConfigKey.ActivationKey).String().Trim();
                var regCorId = PrivacyCore.PrivacyCore.Instance.RegistryHelper
                    .GetHKCUKeyValue(AlphaConstants.at_corrId).String().Trim();
                // A blank stored correlation ID is normalised to an empty string before it is
                // passed to the wallet activation.
                regCorId = string.IsNullOrWhiteSpace(regCorId) ? string.Empty : regCorId;

                var isAlphaWalletKey = AlphaHelper.CheckKeyForAlphaTrial(regActivationKey);
                if (!string.IsNullOrWhiteSpace(regActivationKey) && 
                    string.IsNullOrWhiteSpace(PrivacyCore.PrivacyCore.Instance.CommonHelper.ActivationKeyValid(regActivationKey)) && !isAlphaWalletKey)
                {
                    if (Index.License == License.AntiTrack || Index.License == License.CommunityEdition || Index.License == License.Premium)
                    {
                        uint apcInLimitValue = 0;
                        // Wallet activation is tried first. The license-key route below is used
                        // only when it fails and the key matches the electronic key pattern.
                        var response = AlphaHelper.ActivateWalletKey(regActivationKey,
                            string.Empty, regCorId, out apcInLimitValue);
                        bool setLicense = false;
                        if (!response && PrivacyCore.PrivacyCore.Instance.CommonHelper.ElecKeyPatternMatch(regActivationKey))
                        {
                            // ActivateAntiTrackLicense signals success with a blank message, so
                            // the license is set only when the trimmed result is empty.
                            setLicense = string.IsNullOrWhiteSpace(LicenseHelper
                                .ActivateAntiTrackLicense(regActivationKey,
                                Index.License, ref licenseType).String().Trim().ToLower());
                            if (setLicense)
                            {
                                //used to remove alpha related flags
                                AlphaHelper.ResetAlphaMigratedFlag();
                            }
                        }

                        var response2 = (response || setLicense);
                        if (response2)
                        {
                            // On the license-key route, the flags are set to "false"/"0" and the
                            // key itself is stored. On the wallet route, they are set to
                            // "true"/"1" and the container ID is stored. Nothing is written when
                            // both routes fail.
                            if (setLicense)
                            {
                                PrivacyCore.PrivacyCore.Instance.RegistryHelper
                                    .SaveHKCUKeyValue(AlphaConstants.atalphmgr, "false");
                                PrivacyCore.PrivacyCore.Instance.RegistryHelper
                                    .SaveHKCUKeyValue(AlphaConstants.p_alp, "0");
                                PrivacyCore.PrivacyCore.Instance.RegistryHelper
                                    .SaveHKCUKeyValue(AlphaConstants.p_atlic, regActivationKey);
                            }
                            else
                            {
                                PrivacyCore.PrivacyCore.Instance.RegistryHelper
                                    .SaveHKCUKeyValue(AlphaConstants.atalphmgr, "true");
                                PrivacyCore.PrivacyCore.Instance.RegistryHelper
                                    .SaveHKCUKeyValue(AlphaConstants.p_alp, "1");
                                PrivacyCore.PrivacyCore.Instance.RegistryHelper
                                    .SaveHKCUKeyValue(AlphaConstants.p_atlic,
                                    AlphaHelper.GetContainerID());
                            }
                        }

                        return (response || setLicense);
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(ProcessActivationKeyFromRegistry));
                return false;
            }
        }

        /// <summary>
        /// Handles an activation key delivered by an IPM call. "insertwalletkey" requires a
        /// correlation ID and uses InstallAndActivate, while other calls use ActivateWalletKey.
        /// Either way, the license-key activation is the fallback when the wallet step fails.
        /// </summary>
        public static bool ProcessActivationKeyFromIPM(string ipmMethodCall, Index mainApp, string activationKey,
            string correlationID)
        {
            bool licUpdate = false;
            bool response = false;
            License licenseType = default(License);

            try
            {
                if (!string.IsNullOrWhiteSpace(activationKey) &&
                string.IsNullOrWhiteSpace(PrivacyCore.PrivacyCore.Instance.CommonHelper.ActivationKeyValid(activationKey)))
                {
                    if (Index.License == License.AntiTrack || Index.License == License.CommunityEdition || Index.License == License.Premium)
                    {
                        uint apcInLimitValue = 0;
                        //Alpha Wallet Key License Calls
                        if (ipmMethodCall == "insertwalletkey")
                        {
                            //Continue Only if Correlation ID is available
                            if (string.IsNullOrWhiteSpace(correlationID))
                            {
                                // This early return also skips the registry writes at the end of
                                // the method.
                                return false;
                            }
                            response = AlphaHelper.InstallAndActivate(activationKey, string.Empty, correlationID, string.Empty);
                        }
                        else
                        {
                            response = AlphaHelper.ActivateWalletKey(activationKey, string.Empty, correlationID, out apcInLimitValue);
                            if (response)
                            {
                                //update anytime upgrade value from AlphaHelper
                                mainApp?.UpdateLicenseDetails(false, false, false);
                                // Invoke is synchronous, so this method waits until the UI thread
                                // has queued the script. The script tells the page the new URL of
                                // custom element 234.
                                mainApp.CustDispatcher.Invoke(() =>
                                {
                                    mainApp.RootBrowser.ExecuteScriptAsync("app.avEvents.emitEvent('app.antitrack.updateIPM234Url', '" + mainApp.ipmHelper.GetCustomElemUrl(234) + "')");//phase2
                                });
                            }
                            else
                            {
                                //Alpha phase2, save the commandID globally, so that, confirmation is made, only when this is stored.
                                PrivacyCore.PrivacyCore.Instance.RegistryHelper
                                    .SaveHKCUKeyValue(ConfigKey.ActivationKey, activationKey);
                                PrivacyCore.PrivacyCore.Instance.RegistryHelper
                                    .SaveHKCUKeyValue(AlphaConstants.at_corrId, correlationID);
                            }
                        }

                        if (!response && PrivacyCore.PrivacyCore.Instance.CommonHelper.ElecKeyPatternMatch(activationKey))
                        {
                            var ret = LicenseHelper.ActivateAntiTrackLicense(activationKey, Index.License, ref licenseType);
                            ret = ret.String().Trim().ToLower();
                            if (!string.IsNullOrWhiteSpace(ret))
                            {
                                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(new Exception(ret),
                                    "activatelicense-ProcessActivationKeyFromIPM");
                            }
                            // licUpdate needs both a blank result and a license type different
                            // from the current one. A successful call that leaves the type
                            // unchanged takes the else branch and stores the key for a retry.
                            if (string.IsNullOrWhiteSpace(ret) && Index.License != licenseType)
                            {
                                licUpdate = true;
                                mainApp?.UpdateLicenseDetails(false, false, false);
                                mainApp.CustDispatcher.Invoke(() =>
                                {
                                    mainApp.RootBrowser.ExecuteScriptAsync("app.avEvents.emitEvent('app.antitrack.updateIPM234Url', '" + mainApp.ipmHelper.GetCustomElemUrl(234) + "')");//phase2
                                });
                            }
                            else
                            {
                                //Alpha phase2, save the commandID globally, so that, confirmation is made, only when this is stored.
                                PrivacyCore.PrivacyCore.Instance.RegistryHelper
                                    .SaveHKCUKeyValue(ConfigKey.ActivationKey, activationKey);
                                PrivacyCore.PrivacyCore.Instance.RegistryHelper
                                    .SaveHKCUKeyValue(AlphaConstants.at_corrId, correlationID);
                            }
                        }
                    }
                }

                // These writes run whatever the outcome, except for the early return. A call that
                // activated nothing, or whose key failed validation, still writes the
                // "true"/"1"/container-ID values.
                if (licUpdate)
                {
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper
                        .SaveHKCUKeyValue(AlphaConstants.atalphmgr, "false");
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper
                        .SaveHKCUKeyValue(AlphaConstants.p_alp, "0");
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper
                        .SaveHKCUKeyValue(AlphaConstants.p_atlic, activationKey);
                }
                else
                {
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper
                        .SaveHKCUKeyValue(AlphaConstants.atalphmgr, "true");
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper
                        .SaveHKCUKeyValue(AlphaConstants.p_alp, "1");
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper
                        .SaveHKCUKeyValue(AlphaConstants.p_atlic,
                        AlphaHelper.GetContainerID());
                }

                return (response || licUpdate);
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(ProcessActivationKeyFromIPM));
                return false;
            }
        }

        /// <summary>
        /// Kills the named browser process on a thread-pool task and waits at most two seconds. If
        /// the kill takes longer, the method returns while the task keeps running, and errors
        /// inside the task are logged there. A blank name does nothing.
        /// </summary>
        public static void CloseRunningBrowser(string _browser)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(_browser))
                {
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            PrivacyCore.PrivacyCore.Instance?.CommonHelper?.KillProcess(_browser);
                        }
                        catch (Exception ex)
                        {
                            PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                        }
                    }).Wait(TimeSpan.FromSeconds(2));
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }
    }
}
