/*
 * Sends form-encoded HTTP POST requests to several remote services for VPN endpoint lookup,
 * dark-web service authentication, activation reporting, reseller registration and feedback
 * confirmation. Each public method collects its inputs from arguments and registry values, opens a
 * WebClient for one request and disposes it, then turns the reply into a string, a bool or a
 * parsed number. Exceptions, including WebException from error statuses, are caught and logged, so
 * callers get an empty string or false instead. Several methods reach PrivacyCore.Instance helpers
 * directly, so the singleton must have run InitializeProduct first.
 */
using Newtonsoft.Json;
using PrivacyCore.Models;
using PrivacyCore.Models.Enum;
using System;
using System.Runtime.InteropServices;
using System.Collections.Specialized;
using System.Text;
using System.Net;

namespace PrivacyCore.Helper
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("E4357335-B0B4-4FEB-B874-E95F5399E4EA")]
    public class APIHelper
    {
        #region PRIVATE MEMBERS 
        /// <summary>
        /// Both fields are static, so each new APIHelper replaces the values seen by every
        /// instance; only VPNEndpoint and DWSAuthentication read RegHelper, while the other methods
        /// use the singleton's RegistryHelper.
        /// </summary>
        static Generic Generic;
        static RegistryHelper RegHelper;
        #endregion

        #region URIs
        /// <summary>
        /// Base addresses: methods append a path to each of these except ReportActivateUri, which
        /// is posted to as it stands.
        /// </summary>
        static string OCEllaLioUri = "https://oc.service.example";
        static string ApiEllaLioUri = "https://api.service.example:443";
        static string DarkWebUri = "https://dw.service.example";
        static string ResellerUri = "https://reseller.service.example";
        static string ReportActivateUri = "http://203.0.113.61/reportactivate.php";
        #endregion

        //Constructor
        public APIHelper(Generic generic)
        {
            Generic = generic;
            RegHelper = new RegistryHelper(Generic);
        }
     
        /// <summary>
        /// Returns the raw UTF-8 reply of get_endpoints without parsing it; an empty string means
        /// offline or a failed request, because both paths return the untouched initial value.
        /// </summary>
        public string VPNEndpoint(string activationKey)
        {
            string Endpoint = string.Empty;
            try
            {
                // A blank argument falls back to the ActivationKey value stored under the current
                // user.
                if (string.IsNullOrWhiteSpace(activationKey))
                    activationKey = RegHelper.GetHKCUKeyValue("ActivationKey").String();

                if (!PrivacyCore.Instance.CommonHelper.CheckForInternetConnection())
                    return Endpoint;

                using (WebClient wb = new WebClient())
                {
                    byte[] response = wb.UploadValues(ApiEllaLioUri + "/get_endpoints", "POST", new NameValueCollection()
                    {
                        { "activation_key", activationKey },
                    });

                    Endpoint = Encoding.UTF8.GetString(response);
                }

                return Endpoint;

            }
            catch (Exception ex)
            {
                PrivacyCore.Instance.LogHelper?.Logger.Error(ex, $"{nameof(VPNEndpoint)}");
            }

            return Endpoint;
        }

        /// <summary>
        /// True only means the POST finished without an exception; the decoded reply is not
        /// examined, while an error status raises WebException and ends in false.
        /// </summary>
        public bool DWSAuthentication(string activationKey)
        {
            bool result = false;

            try
            {
                if (string.IsNullOrWhiteSpace(activationKey))
                    activationKey = RegHelper.GetHKCUKeyValue("ActivationKey").String();

                if (!PrivacyCore.Instance.CommonHelper.CheckForInternetConnection())
                    return result;

                using (WebClient wb = new WebClient())
                {
                    // This endpoint gets the field ActivationKey, whereas VPNEndpoint sends
                    // activation_key; keep each name as it is.
                    byte[] response = wb.UploadValues(DarkWebUri + "/api/v1/activationkey/auth", "POST", new NameValueCollection()
                    {
                        { "ActivationKey", activationKey },
                    });

                    Encoding.UTF8.GetString(response);

                    return true;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance.LogHelper?.Logger.Error(ex, $"{nameof(DWSAuthentication)}");
            }

            return result;
        }

        /// <summary>
        /// Rejects input before any network use: both values must be non-blank, the email must pass
        /// EmailValid, and ActivationKeyValid must return blank, since any text it returns counts
        /// as a failure. The key itself is not sent; the body carries the activation time, the
        /// email and the stored GUID.
        /// </summary>
        public bool ActivateCallout(string email, string activationKey)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(activationKey)
                    || !PrivacyCore.Instance.CommonHelper.EmailValid(email) ||
                    !string.IsNullOrWhiteSpace(PrivacyCore.Instance.CommonHelper.ActivationKeyValid(activationKey)))
                    return false;

                var guid = PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("GUID").String();
                // Local time as month/day/year and 24-hour clock, with the UTC offset appended
                // after a colon.
                var activateDate = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss:zzz");

                var postData = $"ActivateDate={activateDate}&Email={email}&GUID={guid}";

                using (WebClient wb = new WebClient())
                {
                    wb.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    wb.UploadString(ReportActivateUri, postData);
                    return true;
                }

            }
            catch (Exception e)
            {
                PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }
        /// <summary>
        /// Tests connectivity before blank arguments, then returns true only when the JSON reply's
        /// status equals 200; a JSON error or a null result, which throws on .status, gives false.
        /// </summary>
        public bool ResellerCallout(string key, string email)
        {
            try
            {
                if (!PrivacyCore.Instance.CommonHelper.CheckForInternetConnection())
                    return false;

                if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(email))
                    return false;

                var postData = $"ActivationKey={key}&Email={email}";

                using (WebClient wb = new WebClient())
                {
                    wb.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    var str = wb.UploadString(ResellerUri + "/api/v1/app", postData);

                    ResellerStatus jsonres = JsonConvert.DeserializeObject<ResellerStatus>(str);
                    return jsonres.status == 200;
                }
            }
            catch (Exception e)
            {
                PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Reads the GUID, app_version and three counters from HKCU and DisplayVersion from HKLM,
        /// posts them with LicenseType, and parses next_ipm from the reply. nextIPMEpoch is zeroed
        /// first so the out value stays 0 whenever false is returned.
        /// </summary>
        public bool ConfirmFeedbackIPM(string LicenseType, out double nextIPMEpoch)
        {
            nextIPMEpoch = 0;

            try
            {
                string guid = PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("GUID").String();
                string version = PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("app_version").String();
                string build_version = PrivacyCore.Instance.RegistryHelper.GetHKLMKeyValue("DisplayVersion").String();
                string TotalCookies = PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("TotalCookies").String();
                string PrivacyScore = PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("PrivacyScore").String();
                string TrackingAttemptsBlocked = PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("TrackingAttemptsBlocked").String();

                string postData = $"guid={guid}&LicenseType={LicenseType}&app_version={version}&build_version={build_version}&TotalCookies={TotalCookies}&PrivacyScore={PrivacyScore}&TrackingAttemptsBlocked={TrackingAttemptsBlocked}";

                using (WebClient wb = new WebClient())
                {
                    wb.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    var str = wb.UploadString(OCEllaLioUri + "/api/v1/feedback/confirm-ipm", postData);
                    FeedbackConfirmStaus jsonres = JsonConvert.DeserializeObject<FeedbackConfirmStaus>(str);

                    if (string.IsNullOrWhiteSpace(jsonres.next_ipm))
                        return false;

                    double epoch;
                    // For example next_ipm "12345" yields 12345 and true; "abc" fails TryParse and
                    // returns false with nextIPMEpoch still 0.
                    if (!double.TryParse(jsonres.next_ipm, out epoch))
                        return false;

                    nextIPMEpoch = epoch;

                    return true;
                }
            }

            catch (Exception e)
            {
                PrivacyCore.Instance.LogHelper.Logger.Error(e);
                return false;
            }
        }
    }
}
