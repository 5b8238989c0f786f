/*
 * Works out which license tier the application holds by combining a local key check, a remote
 * product-status query, and values kept in the HKCU registry and in config, then publishes the
 * result through static fields. The static constructor reads cached keys and flags and sets up the
 * key-check objects, which every later call depends on. GetLicense and the two anti-track
 * resolvers recompute tier, days left and product title on each call. The activation methods
 * validate input, activate, save the key and timestamps to registry and config, then classify
 * through a resolver or LicenseWorkflow. The resolvers write p_tos, p_atlst and p_atlex, and they
 * read those values back on later calls when the status query fails.
 */
using Ekasrv.Server;
using System;

using System.Linq;
using System.Runtime.InteropServices;

using Ekc;
using NLog.LayoutRenderers;

using System.Reflection;
using NLog;
using Newtonsoft.Json;
using System.Collections.Generic;

using System.Threading.Tasks;
using PrivacyCore.Helper;
using PrivacyCore.Models;
using PrivacyCore.Models.Enum;
using PrivacySDK.Lic.Alpha;

namespace PrivacySDK.Lic
{
    /// <summary>
    /// Every member is static, so the class acts as one process-wide license context that all
    /// callers read and overwrite.
    /// </summary>
    public class LicenseHelper
    {
        /// <summary>
        /// Assigned in the static constructor; if construction throws before this runs, it stays
        /// null and OpenKeySrvInitialized and LicenseInitialized stay false.
        /// </summary>
        public static Ekc.KeyCheck Kc = null;
        public static Ekc.AutoActivation Aa = null;
        public static Upd.UpdateCheck Uc = null;
        public static Upd.ReturnStatus rstatus;
        /// <summary>
        /// Holds the last failure body parsed by IsElite, with its message lower-cased and trimmed.
        /// If that body cannot be parsed either, it holds a synthetic entry with status
        /// "unexpected".
        /// </summary>
        public static PrivacyCore.Models.VPNLocationFailure vpnEndpointError;
        /// <summary>
        /// Last product-status response. GetLicense, the activation paths, both anti-track
        /// resolvers and the background title update all overwrite it, so its value reflects
        /// whichever of them ran last.
        /// </summary>
        private static Ekasrv.Server.GetProductStatusRes ProductStatus;
        /// <summary>
        /// GetLicense classifies only when both flags are true; if either is false it returns
        /// Unknown at once.
        /// </summary>
        public static bool OpenKeySrvInitialized;
        public static bool LicenseInitialized;
        /// <summary>
        /// Read from IsFreemiumAvailable at startup and refreshed from AlphaHelper by the
        /// anti-track paths. TrialActivate refuses to run while it is false.
        /// </summary>
        public static bool TrialAvailable;
        /// <summary>
        /// Gates every elite check: IsElite returns false at once, and LicenseWorkflow skips
        /// IsElite entirely, while this is false.
        /// </summary>
        public static bool EliteAvailable;
        /// <summary>
        /// True when the last status query returned error code 121. The detailed anti-track
        /// resolver can also set it from a recorded disabled time while offline.
        /// </summary>
        public static bool LicenseDisabled;
        /// <summary>
        /// Remaining days as last computed. GetLicense's trial branch does not clamp it, so it goes
        /// negative after expiry; for example, an install 35 days ago gives 30 − 35 = −5.
        /// </summary>
        public static int DaysLeft;

        public static string ProductTitle;

        /// <summary>
        /// After a successful upgrade, the previously stored registry key moves into
        /// BasicActivationKey and the new key becomes ActivationKey. A fresh activation clears
        /// BasicActivationKey.
        /// </summary>
        public static string ActivationKey;
        public static string BasicActivationKey;
        /// <summary>
        /// Refreshed from config on each evaluation. In the anti-track resolvers, false can keep an
        /// unlicensed user at License.None instead of Trial or Unknown.
        /// </summary>
        public static bool HasSeenHowTo;

        /// <summary>
        /// Runs once, before any member is first used. Every failure inside is logged and
        /// swallowed, so the type always loads but may be left uninitialized.
        /// </summary>
        static LicenseHelper()
        {
            // Defaults are assigned before the try, so a failure partway through still leaves
            // every field with a defined value.
            OpenKeySrvInitialized = false;
            LicenseInitialized = false;
            LicenseDisabled = false;
            DaysLeft = 0;
            ProductTitle = "";
            ActivationKey = string.Empty;
            BasicActivationKey = string.Empty;
            HasSeenHowTo = false;

            try
            {
                // Keys saved by earlier activations are read back from HKCU, so later status
                // queries can use them without the user entering them again.
                ActivationKey = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("ActivationKey").String();
                BasicActivationKey = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("BasicActivationKey").String();

                // A missing or non-boolean registry value parses to false, so both availability
                // flags default to off.
                var _TrialAvailable = false;
                bool.TryParse(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("IsFreemiumAvailable").String(), out _TrialAvailable);
                TrialAvailable = _TrialAvailable;
                _TrialAvailable = false;
                bool.TryParse(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("IsEliteAvailable").String(), out _TrialAvailable);
                EliteAvailable = _TrialAvailable;

                Kc = new Ekc.KeyCheck(
                    1308174433,
                    0,
                    0,
                    0,
                    "YOUR_PRODUCT_KEY",
                    System.Reflection.Assembly.GetExecutingAssembly().Location);
                Aa = new Ekc.AutoActivation();
                Uc = new Upd.UpdateCheck(1308174433, 0, 290419062);

                // OpenKeySrv and InitLicKey are always called as a pair and in this order, both
                // here and on the retry below.
                OpenKeySrvInitialized = Kc.OpenKeySrv(0);
                LicenseInitialized = Kc.InitLicKey();
                // A single retry after a two-second pause. If it still fails, the flags keep the
                // values returned, and GetLicense will report Unknown.
                if (!LicenseInitialized)
                {
                    System.Threading.Thread.Sleep(2000);
                    OpenKeySrvInitialized = Kc.OpenKeySrv(0);
                    LicenseInitialized = Kc.InitLicKey();
                }
            }
            catch (System.Exception ex)
            {
                // Logging is skipped if LogHelper is null. The exception is not rethrown, so a
                // failure here never surfaces as a type-initialization exception.
                PrivacyCore.PrivacyCore.Instance.LogHelper?.Logger.Error(ex, nameof(LicenseHelper));
            }
        }
        /// <summary>
        /// Resolves the tier for the main product. A registered, active key yields Elite, Basic or
        /// Premium, depending on remote checks or, offline, on the cached LicenseType. Otherwise a
        /// trial is granted only while a stored email exists and 30 days since install have not
        /// passed. Any exception yields Unknown.
        /// </summary>
        public static License GetLicense()
        {
            try
            {
                if (!OpenKeySrvInitialized || !LicenseInitialized)
                    return License.Unknown;

                // After the status call this is true only for error code 0. A null response
                // compares as not equal and makes it false.
                bool licenseActive = true;
                #region Validate Product Status
                try
                {
                    ProductStatus = Aa.GetProductStatus(ActivationKey);
                    licenseActive = ProductStatus?.ErrorCode == 0;
                }
                catch (Exception ex)
                {
                    // When the status call throws, ProductStatus is replaced with a new empty
                    // response so the ErrorCode reads below do not fail. Activity then falls back
                    // to the cached LicenseType: any value except "freelimited" counts as active.
                    ProductStatus = new GetProductStatusRes();
                    PrivacyCore.PrivacyCore.Instance.LogHelper?.Logger.Warn(ex);
                    licenseActive = (PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("LicenseType")?.ToString()?.ToLower()?.Trim() != "freelimited");
                }

                // 121 is the only status code treated as disabled. Both LicenseDisabled and the
                // paid-branch test below use it.
                LicenseDisabled = (ProductStatus?.ErrorCode == 121);
                ProductTitle = ProductStatus?.ProductTitle;

                #endregion

                // Paid path: the key check must report registration, the status must not be 121,
                // and the key must be active. Otherwise control falls through to the trial check.
                if (Kc.IsRegistered() && ProductStatus.ErrorCode != 121 && licenseActive)
                {
                    License lcn = License.Premium;
                    // The cached LicenseType is the offline answer. If it does not parse as a
                    // License name, TryParse sets lcn to the enum's zero value rather than keeping
                    // Premium.
                    Enum.TryParse(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(Constants.ConfigKey.LicenseType).String(), out lcn);

                    // Without internet the cached tier is returned as is, and the remote elite and
                    // plus checks are skipped.
                    if (!PrivacyCore.PrivacyCore.Instance.CommonHelper.CheckForInternetConnection())
                        return lcn;

                    // Elite if the VPN endpoint lists locations now, or if the cached tier is
                    // Elite and no downgrade message came back. For example, a cached Elite with
                    // an unparseable reply keeps Elite, while a cached Elite with "inactive
                    // account" goes on to the plus check.
                    if (IsElite(ActivationKey, out bool downgrade) || ((lcn == License.Elite) && !downgrade))
                        return License.Elite;
                    else if (IsPlus(ActivationKey))
                        return License.Basic;

                    // Registered and active but neither elite nor plus: the base paid tier.
                    return License.Premium;
                }

                // The registry flag is read again here instead of using TrialAvailable, so a
                // change made after startup takes effect.
                bool isFreemiumParsed = bool.TryParse(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("IsFreemiumAvailable").String(), out bool _TrialAvailable);
                bool.TryParse(PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(Constants.ConfigKey.HasSeenHowTo), out bool _hasSeenHowTo);
                HasSeenHowTo = _hasSeenHowTo;

                if (isFreemiumParsed && _TrialAvailable)
                {
                    string _user = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(Constants.ConfigKey.UserEmail).String();
                    var _currentUTC = PrivacyCore.PrivacyCore.Instance.CommonHelper.GetNetworkTime();
                    // If the epoch conversion returns null, DateTime.MinValue is used, which puts
                    // the trial end in the past and leads to Unknown below.
                    var _expiryDate = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("epochAtInstall").String().EpochToLocal() ?? DateTime.MinValue;
                    // Example: an install 20.4 days before network time gives 30 − 20.4 = 9.6,
                    // rounded to 10. Math.Round uses banker's rounding by default, so 2.5 becomes
                    // 2.
                    DaysLeft = (int)Math.Round((_expiryDate.AddDays(30) - _currentUTC).TotalDays);
                    // A trial needs a stored email and a trial-end date strictly after today's
                    // date. On the last day, where the two dates are equal, the result is already
                    // Unknown.
                    return (string.IsNullOrWhiteSpace(_user) || _expiryDate.AddDays(30).Date <= (_currentUTC.Date)) ? License.Unknown : License.Trial;
                }

                // Neither paid nor trial-eligible: the day count is reset so a stale trial figure
                // does not remain.
                DaysLeft = 0;
                return License.Unknown;
            }
            catch (System.Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper?.Logger.Error(ex, nameof(GetLicense));
                return License.Unknown;
            }
        }

        /// <summary>
        /// True only when elite is enabled, the key passes local validation, and the VPN endpoint
        /// reply parses as a non-empty location list. Otherwise it tries to read a failure body and
        /// sets downgrade for three exact messages. Every path that does not return true returns
        /// false.
        /// </summary>
        private static bool IsElite(string activationKey, out bool downgrade)
        {
            downgrade = false;
            try
            {
                // ActivationKeyValid returns an error string, so any non-blank result means the
                // key is rejected.
                if (!EliteAvailable || string.IsNullOrWhiteSpace(activationKey) || !string.IsNullOrWhiteSpace(PrivacyCore.PrivacyCore.Instance.CommonHelper.ActivationKeyValid(activationKey)))
                {
                    return false;
                }
                // If APIHelper is null, vpnEndpoint is null. Newtonsoft then throws on
                // deserializing null, and the second parse throws too, which leads to the
                // synthetic failure entry.
                string vpnEndpoint = PrivacyCore.PrivacyCore.Instance.APIHelper?.VPNEndpoint(activationKey);

                try
                {
                    // An empty JSON array gives false. A literal JSON null deserializes to null
                    // and also gives false. A body that is not an array throws and moves on to the
                    // failure parse.
                    return JsonConvert.DeserializeObject<List<VPNLocation>>(vpnEndpoint)?.Any() ?? false;
                }
                catch (Exception ex)
                {
                    PrivacyCore.PrivacyCore.Instance.LogHelper?.Logger.Warn(ex, "IsElite - Parse Raw Response");

                    try
                    {
                        // The same body is read again as a failure object; this is the only place
                        // a server error message is recovered.
                        vpnEndpointError = JsonConvert.DeserializeObject<VPNLocationFailure>(vpnEndpoint);
                        if (vpnEndpointError != null && !string.IsNullOrWhiteSpace(vpnEndpointError.message))
                        {
                            vpnEndpointError.message = vpnEndpointError.message.ToLower().Trim();
                            // downgrade is set only for these three exact messages after
                            // lower-casing and trimming. Any other message leaves it false, so
                            // GetLicense keeps a cached Elite tier.
                            downgrade = (vpnEndpointError.message == "vpn subscription expired"
                             || vpnEndpointError.message == "no activation_key found"
                             || vpnEndpointError.message == "inactive account");
                        }
                        // The raw body is logged at Info level together with the first parse
                        // exception.
                        PrivacyCore.PrivacyCore.Instance.LogHelper?.Logger.Info(ex, vpnEndpoint);
                    }
                    catch (Exception InnerEx)
                    {
                        PrivacyCore.PrivacyCore.Instance.LogHelper?.Logger.Warn(InnerEx, "IsElite - Parse Fail Response");
                        // When the body is neither a list nor a failure object, the synthetic
                        // failure is recorded and downgrade stays false.
                        vpnEndpointError = new VPNLocationFailure()
                        {
                            status = "unexpected",
                            message = "Unexpected error occurred"
                        };
                    }

                    // The failure path always reports not-elite, whatever the message said.
                    // downgrade only changes how GetLicense treats a cached Elite tier.
                    return false;
                }


            }
            catch (System.Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper?.Logger.Error(ex, nameof(LicenseHelper.IsElite));
                return false;
            }
        }

        /// <summary>
        /// Plus status rests entirely on DWSAuthentication for a locally valid key. A null
        /// APIHelper, a blank or rejected key, or any exception gives false.
        /// </summary>
        private static bool IsPlus(string activationKey)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(activationKey) || !string.IsNullOrWhiteSpace(PrivacyCore.PrivacyCore.Instance.CommonHelper.ActivationKeyValid(activationKey)))
                {
                    return false;
                }
                return PrivacyCore.PrivacyCore.Instance.APIHelper?.DWSAuthentication(activationKey) ?? false;
            }
            catch (System.Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper?.Logger.Error(ex, nameof(LicenseHelper.IsPlus));
                return false;
            }
        }

        /// <summary>
        /// Registers an email for the trial, then runs GetLicense again to classify. It returns
        /// true once the email is saved, even if the resulting tier is Unknown. updated starts as
        /// the caller's current value and is left unchanged on every early false.
        /// </summary>
        public static bool TrialActivate(string _email, string _source, License _current, out License updated)
        {
            updated = _current;
            try
            {
                // Source is lower-cased and trimmed so the "welcome" test below ignores case and
                // surrounding spaces.
                _source = !string.IsNullOrWhiteSpace(_source) ? _source.Trim().ToLower() : string.Empty;
                if (!TrialAvailable || string.IsNullOrWhiteSpace(_email))
                    return false;

                if (!PrivacyCore.PrivacyCore.Instance.CommonHelper.EmailValid(_email))
                    return false;

                // The email is saved to both stores before GetLicense runs, because GetLicense's
                // trial branch reads the registry copy.
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(Constants.ConfigKey.UserEmail, _email);
                PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(Constants.ConfigKey.UserEmail, _email);

                // Runs a full evaluation again, including remote calls and their waits if a key is
                // registered.
                updated = GetLicense();

                // BeginSetup is written only when the tier is known and the source is "welcome";
                // every other outcome marks onboarding Done.
                if (updated != License.Unknown && _source == "welcome")
                {
                    PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(Constants.ConfigKey.OnBoardingSteps, "BeginSetup");
                }
                else
                {
                    PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(Constants.ConfigKey.OnBoardingSteps, "Done");
                }

                // Caches the tier for GetLicense's offline branch.
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("LicenseType", updated.String());

                return true;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string on success or an error-code string on failure; the new tier
        /// comes back through updated. From Unknown or Trial it activates fresh. From Premium it
        /// tries to upgrade through LicenseWorkflow. From Basic, with elite enabled, it tries elite
        /// only. Any other current tier only passes the internet check and has LicenseType
        /// rewritten.
        /// </summary>
        public static string LicenseActivate(string _email, string _activationKey, string _source, License current, out License updated)
        {
            updated = current;
            _source = string.IsNullOrWhiteSpace(_source) ? string.Empty : _source.ToLower().Trim();
            try
            {
                // An email is required only when none is stored; a blank argument passes if an
                // email already exists in the registry.
                if (string.IsNullOrWhiteSpace(_email)
                    && string.IsNullOrWhiteSpace(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(Constants.ConfigKey.UserEmail).String()))
                    return "invalid_email";

                if (!string.IsNullOrWhiteSpace(_email) && !PrivacyCore.PrivacyCore.Instance.CommonHelper.EmailValid(_email))
                    return "invalid_email";

                // A non-blank result is an error code and is returned to the caller unchanged.
                var isValidActivationCode = PrivacyCore.PrivacyCore.Instance.CommonHelper.ActivationKeyValid(_activationKey);
                if (!string.IsNullOrWhiteSpace(isValidActivationCode))
                    return isValidActivationCode;

                if (current == License.Unknown || current == License.Trial)
                {
                    // Fresh activation. On success the activation epoch, key and email go to
                    // registry and config, BasicActivationKey is cleared, and the tier is set to
                    // Premium before LicenseWorkflow may raise it.
                    if (Aa.AutoActivate(Kc, _activationKey))
                    {
                        PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(Constants.ConfigKey.EpochAtActivation, DateTime.Now.LocalToEpoch());
                        PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(Constants.ConfigKey.ActivationKey, _activationKey);
                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(Constants.ConfigKey.ActivationKey, _activationKey);
                        PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(Constants.ConfigKey.BasicActivationKey, "");
                        PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(Constants.ConfigKey.UserEmail, _email);
                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(Constants.ConfigKey.UserEmail, _email);

                        ActivationKey = _activationKey;
                        BasicActivationKey = "";
                        // Status is queried again with the new key so ProductTitle matches it.
                        ProductStatus = Aa.GetProductStatus(_activationKey);
                        ProductTitle = ProductStatus?.ProductTitle;

                        updated = License.Premium;

                        // Fire-and-forget: activation does not wait for this call, and its result
                        // or exceptions are never observed.
                        Task.Factory.StartNew(() =>
                        {
                            PrivacyCore.PrivacyCore.Instance.APIHelper.ActivateCallout(_email, _activationKey);
                        });

                        bool elite = false, basic = false;

                        // May raise updated to Basic or Elite. The two flags are not checked here,
                        // so a plain Premium result still counts as success on this path.
                        LicenseWorkflow(_activationKey, _email, ref updated, ref elite, ref basic);
                    }
                    else if (Aa.ErrCode == 124)
                    {
                        // Error codes map to fixed strings: 124 means already used, 121 disabled
                        // and 101 not found. Any other failure is reported as no_internet when
                        // offline, otherwise as a generic activation error.
                        return "activation_key_already_used";
                    }
                    else if (Aa.ErrCode == 121)
                    {
                        return "activation_key_disabled";
                    }
                    else if (Aa.ErrCode == 101)
                    {
                        return "activation_key_not_found";
                    }
                    else
                    {
                        if (!PrivacyCore.PrivacyCore.Instance.CommonHelper.CheckForInternetConnection())
                            return "no_internet";

                        return "error_activating_app";
                    }
                }
                else
                {
                    // Both upgrade paths need remote checks, so offline is reported before any
                    // call is made.
                    if (!PrivacyCore.PrivacyCore.Instance.CommonHelper.CheckForInternetConnection())
                        return "no_internet";

                    if (current == License.Premium)
                    {
                        bool elite = false, basic = false;

                        // From Premium, the key must come back as elite or plus. Otherwise the
                        // caller gets not-found, and this early return also skips the LicenseType
                        // write.
                        LicenseWorkflow(_activationKey, _email, ref updated, ref elite, ref basic);

                        if (!elite && !basic)
                            return "activation_key_not_found";
                    }
                    else if (current == License.Basic && EliteAvailable)
                    {
                        // The reseller call always comes before the elite check, and the
                        // four-second sleep blocks the calling thread between them.
                        PrivacyCore.PrivacyCore.Instance.APIHelper.ResellerCallout(_activationKey, _email);

                        System.Threading.Thread.Sleep(4000);

                        // downgrade is ignored here; only a positive elite result leads to an
                        // upgrade.
                        if (!IsElite(_activationKey, out bool downgrade))
                            return "activation_key_not_found";

                        PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(Constants.ConfigKey.EpochAtEliteActivation, DateTime.Now.LocalToEpoch());

                        // The old registry key is read into BasicActivationKey and copied to its
                        // registry slot before the new key is saved. Reversing these steps would
                        // copy the new key instead.
                        ActivationKey = _activationKey;
                        BasicActivationKey = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(Constants.ConfigKey.ActivationKey).String();

                        PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(Constants.ConfigKey.BasicActivationKey, PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(Constants.ConfigKey.ActivationKey).String());
                        PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(Constants.ConfigKey.ActivationKey, _activationKey);
                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(Constants.ConfigKey.ActivationKey, _activationKey);

                        updated = License.Elite;
                    }
                }

                // BeginSetup is written only when the tier actually changed to a known value from
                // the welcome source. Unlike TrialActivate, no Done step is written otherwise.
                if (current != updated && updated != License.Unknown && _source == "welcome")
                {
                    PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(Constants.ConfigKey.OnBoardingSteps, "BeginSetup");
                }

                // Written even when the tier is unchanged.
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("LicenseType", updated.String());

                return string.Empty;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                // Any exception becomes the "exception" code, with updated left at whatever it was
                // set to before the throw.
                return "exception";
            }
        }

        /// <summary>
        /// License Workflow
        /// </summary>
        private static void LicenseWorkflow(string _activationKey, string _email, ref License updated, ref bool elite, ref bool plus)
        {
            // Tries elite first, then plus. Only on success does it move the stored key into the
            // basic slot and the new key into the active slot. updated keeps the caller's value
            // when neither check matches. Exceptions are logged and swallowed, so callers may see
            // partial updates.
            try
            {
                // The reseller call and the four-second blocking sleep come before both checks.
                PrivacyCore.PrivacyCore.Instance.APIHelper.ResellerCallout(_activationKey, _email);

                System.Threading.Thread.Sleep(4000);

                // Short-circuit evaluation: IsElite is not called at all when elite is disabled.
                elite = (EliteAvailable && IsElite(_activationKey, out bool downgrade));

                // plus is cleared first, so it reports false whenever the elite branch is taken.
                plus = false;

                if (!elite)
                {
                    plus = IsPlus(_activationKey);

                    if (plus)
                    {
                        PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(Constants.ConfigKey.EpochAtPlusActivation, DateTime.Now.LocalToEpoch());

                        ActivationKey = _activationKey;
                        // The key rotation follows the same order as in LicenseActivate: the old
                        // registry value is read and copied before the new key overwrites it.
                        BasicActivationKey = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(Constants.ConfigKey.ActivationKey).String();

                        PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(Constants.ConfigKey.BasicActivationKey, PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(Constants.ConfigKey.ActivationKey).String());
                        PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(Constants.ConfigKey.ActivationKey, _activationKey);
                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(Constants.ConfigKey.ActivationKey, _activationKey);

                        // A successful plus check maps to License.Basic.
                        updated = License.Basic;
                    }
                }
                else
                {
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(Constants.ConfigKey.EpochAtEliteActivation, DateTime.Now.LocalToEpoch());

                    ActivationKey = _activationKey;
                    BasicActivationKey = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(Constants.ConfigKey.ActivationKey).String();

                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(Constants.ConfigKey.BasicActivationKey, PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(Constants.ConfigKey.ActivationKey).String());
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(Constants.ConfigKey.ActivationKey, _activationKey);
                    PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(Constants.ConfigKey.ActivationKey, _activationKey);

                    updated = License.Elite;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Activates a key for the anti-track products, records the activation data the resolvers
        /// read later, and returns the resolver's tier through updated. Returns an empty string on
        /// success or an error string. For an unmapped error code, that string contains the remote
        /// error text and code.
        /// </summary>
        public static string ActivateAntiTrackLicense(string _activationKey, License current, ref License updated)
        {
            updated = current;
            try
            {
                var isValidActivationCode = PrivacyCore.PrivacyCore.Instance.CommonHelper.ActivationKeyValid(_activationKey);
                if (!string.IsNullOrWhiteSpace(isValidActivationCode))
                    return isValidActivationCode;

                if (Aa.AutoActivate(Kc, _activationKey))
                {
                    // The title drives the "_pa" branch below and is cached as p_acp for the
                    // resolvers' offline fallback.
                    ProductStatus = Aa.GetProductStatus(_activationKey);
                    ProductTitle = ProductStatus?.ProductTitle;
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_acp", ProductTitle);
                    // For this product only, AlphaHelper.ResetAlphaMigratedFlag is called and the
                    // key is written under the AlphaConstants keys.
                    if (PrivacyCore.PrivacyCore.Instance.Product == Products.MIDALINAntiTrack)
                    {
                        AlphaHelper.ResetAlphaMigratedFlag();
                        PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_alp, "0");
                        PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_atlic, _activationKey);
                        PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_atalt, string.Empty);

                        // A "_pa" title starts the pre-auth epoch now and zeroes the
                        // license-activation epoch; any other title does the reverse. Each epoch
                        // goes to both registry and config so the two stores agree.
                        if (ProductTitle.LTContains("_pa"))
                        {
                            PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtPreAuthActivate, $"{Convert.ToInt32(DateTime.Now.LocalToEpochNoNull())}");
                            PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(IPMConfig.epochAtPreAuthActivate, $"{Convert.ToInt32(DateTime.Now.LocalToEpochNoNull())}");
                            PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseActivate, "0");
                            PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(IPMConfig.epochAtLicenseActivate, "0");
                            PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.avgpa, "1");
                            PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_atlt", "1");
                        }
                        else
                        {
                            PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseActivate, $"{Convert.ToInt32(DateTime.Now.LocalToEpochNoNull())}");
                            PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(IPMConfig.epochAtLicenseActivate, $"{Convert.ToInt32(DateTime.Now.LocalToEpochNoNull())}");
                            PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtPreAuthActivate, "0");
                            PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(IPMConfig.epochAtPreAuthActivate, "0");
                            PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.avgpa, "0");
                            PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_atlt", "0");
                        }

                    }
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(Constants.ConfigKey.ActivationKey, _activationKey);
                    PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(Constants.ConfigKey.ActivationKey, _activationKey);
                    // A new activation clears any recorded disabled time, which both resolvers use
                    // to compute a negative day count.
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseDisabled, "0");
                    PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(IPMConfig.epochAtLicenseDisabled, "0");
                    ActivationKey = _activationKey;
                    // Local time formatted as month/day/year with offset, written under a
                    // product-specific registry key.
                    string ipmTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss:zzz");

                    if (PrivacyCore.PrivacyCore.Instance.Product == Products.VelrarenAntiTrack)
                    {
                        PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("AvastIDProtection", ipmTime);
                    }
                    else if (PrivacyCore.PrivacyCore.Instance.Product == Products.MIDALINAntiTrack)
                    {
                        PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("AVGIDProtection", ipmTime);
                    }

                    // A GUID value is generated only when none exists, so repeated activations
                    // keep the first one.
                    if (PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(Constants.ConfigKey.GUID).String().NullOrWhitespace())
                    {
                        PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(Constants.ConfigKey.GUID, PrivacyCore.PrivacyCore.Instance.CommonHelper.GetRandomString());
                    }

                    PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateEpochData();

                    // One product uses GetAntiTrackLicense and every other product the detailed
                    // resolver; both also write the p_tos, p_atlst and p_atlex values.
                    if (PrivacyCore.PrivacyCore.Instance.Product == Products.VelrarenAntiTrack)
                    {
                        updated = GetAntiTrackLicense();
                    }
                    else
                    {
                        updated = GetAVGAntiTrackLicense();
                    }
                }
                else if (Aa.ErrCode == 124)
                {
                    return "activation_key_already_used";
                }
                else if (Aa.ErrCode == 121)
                {
                    return "activation_key_disabled";
                }
                else if (Aa.ErrCode == 101)
                {
                    return "activation_key_not_found";
                }
                else
                {
                    if (!PrivacyCore.PrivacyCore.Instance.CommonHelper.CheckForInternetConnection())
                        return "no_internet";

                    // Unmapped failures put the remote error text and code into one string; for
                    // example, code 130 with text "timeout" gives errStr~timeout_errCode~130.
                    return $"errStr~{Aa.ErrStr}_errCode~{Aa.ErrCode}";
                }

                // Reached only after a successful activation; every failure branch returns before
                // this.
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("LicenseType", updated.String());

                return string.Empty;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(ActivateAntiTrackLicense));
                return "exception";
            }
        }
        /// <summary>
        /// True only when a stored key exists, with the literal string "null" counting as absent,
        /// the status query returns 0, and the key check reports registration. It uses a local
        /// ProductStatus, so the shared field is left alone.
        /// </summary>
        private static bool CheckElecLicenseForBasic()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(ActivationKey)
                    || ActivationKey == "null")
                {
                    return false;
                }
                var ProductStatus = Aa.GetProductStatus(ActivationKey);
                return Kc.IsRegistered() && ProductStatus?.ErrorCode == 0;
            }
            catch (System.Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(CheckElecLicenseForBasic));
                return false;
            }

        }
        /// <summary>
        /// Passes the basic-license check result to AlphaHelper; failures on either side are only
        /// logged.
        /// </summary>
        public static void RefreshAlphaIfActivatedBefore()
        {
            try
            {
                AlphaHelper.RefreshIfActivatedBefore(CheckElecLicenseForBasic());
            }
            catch (System.Exception exc)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(exc, nameof(RefreshAlphaIfActivatedBefore));
            }
        }
        /// <summary>
        /// When AlphaHelper reports migration, the shared fields are filled from it and success is
        /// true. Otherwise it returns License.None with success false, and the resolvers carry on
        /// with their own logic. An exception also gives None with success false.
        /// </summary>
        private static License GetAlphaLicense(out bool success)
        {
            success = false;
            License license = License.None;
            try
            {
                if (AlphaHelper.AlphaMigrated)
                {
                    license = AlphaHelper.GetCurrentLicense();
                    ActivationKey = AlphaHelper.GetActivationCode();
                    // Days are rounded from the expiry difference using banker's rounding; for
                    // example, 9.5 becomes 10 and 10.5 also becomes 10.
                    DaysLeft = Convert.ToInt32(Math.Round(Convert.ToDouble((AlphaHelper.GetLicenseExpiryDate() - DateTime.Now).TotalDays)));

                    ProductTitle = AlphaHelper.GetProductTitle();
                    // Trial counts as available if any listed entry contains "antitrack" after
                    // LTString; a null list means no trial.
                    TrialAvailable = AlphaHelper.GetAttendedTrialAvailable()?.Any(a => a.LTString().Contains("antitrack")) ?? false;
                    LicenseDisabled = AlphaHelper.PaidExpired();
                    // Only the exact string "true" after LTString counts as having seen the
                    // how-to.
                    HasSeenHowTo = (PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(Constants.ConfigKey.HasSeenHowTo).LTString() == "true");
                    success = true;
                    return license;
                }
                return license;
            }
            catch (System.Exception e)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(e, $"{nameof(LicenseHelper)} - {nameof(GetAlphaLicense)}");
                success = false;
                return license;
            }
        }
        /// <summary>
        /// Detailed anti-track resolver. It returns early with the migrated result when available.
        /// Otherwise it classifies Premium, Trial, Unknown or None from the status query, cached
        /// registry states, and the install, pre-auth and activation epochs, all compared against
        /// network time. Titles marked "_pa" get a one-month pre-auth period before the paid term
        /// begins. At the end it writes p_atlex, p_tos and p_atlst, which later calls read back
        /// when offline.
        /// </summary>
        public static License GetAVGAntiTrackLicense()
        {
            License license = GetAlphaLicense(out bool alphaSuccess);
            if (alphaSuccess)
                return license;

            // Reset before the query, so the 121 test after the catch always reads this call's
            // object and never an earlier response.
            ProductStatus = new GetProductStatusRes();
            try
            {
                int expiryDays = 0;
                int ePrelicenseExpDays = 0;
                bool preAuthActive = false;
                string cachedProductTitle = string.Empty;
                // Offline state and network time are read once and reused for every date
                // comparison below.
                bool offline = !PrivacyCore.PrivacyCore.Instance.CommonHelper.CheckForInternetConnection();
                DateTime networkTime = PrivacyCore.PrivacyCore.Instance.CommonHelper.GetNetworkTime();

                bool.TryParse(PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(Constants.ConfigKey.HasSeenHowTo), out bool _hasSeenHowTo);
                HasSeenHowTo = _hasSeenHowTo;

                var reg = PrivacyCore.PrivacyCore.Instance.RegistryHelper;
                // Each epoch is parsed three ways; a blank or non-numeric value yields 0 in every
                // form. The int forms come from decimal.ToInt32, which truncates toward zero and
                // throws for values outside the int range.
                string eInstallStr = reg.GetHKCUKeyValue(IPMConfig.epochAtInstall).LTString();
                string eLicenseActivateStr = Convert.ToString(reg.GetHKCUKeyValue(IPMConfig.epochAtLicenseActivate)).LTString();
                string ePreAuthActivateStr = Convert.ToString(reg.GetHKCUKeyValue(IPMConfig.epochAtPreAuthActivate)).LTString();
                string eLicenseDisabledStr = Convert.ToString(reg.GetHKCUKeyValue(IPMConfig.epochAtLicenseDisabled)).LTString();

                double.TryParse(eInstallStr, out double eInstallDbl);
                double.TryParse(eLicenseActivateStr, out double eLicenseActivateDbl);
                double.TryParse(ePreAuthActivateStr, out double ePreAuthActivateDbl);
                double.TryParse(eLicenseDisabledStr, out double eLicenseDisabledDbl);
                decimal.TryParse(eInstallStr, out decimal eInstallDcml);
                decimal.TryParse(eLicenseActivateStr, out decimal eLicenseActivateDcml);
                decimal.TryParse(ePreAuthActivateStr, out decimal ePreAuthActivateDcml);
                decimal.TryParse(eLicenseDisabledStr, out decimal eLicenseDisabledDcml);
                int eInstallInt = decimal.ToInt32(eInstallDcml);
                int eLicenseActivateInt = decimal.ToInt32(eLicenseActivateDcml);
                int ePreAuthActivateInt = decimal.ToInt32(ePreAuthActivateDcml);
                int eLicenseDisabledInt = decimal.ToInt32(eLicenseDisabledDcml);

                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info($"eInstallStr-{eInstallStr} & eLicenseActivateStr-{eLicenseActivateStr} & ePreAuthActivateStr-{ePreAuthActivateStr} & eLicenseDisabledStr-{eLicenseDisabledStr}");
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info($"eInstallDbl-{eInstallDbl} & eLicenseActivateDbl-{eLicenseActivateDbl} & ePreAuthActivateDbl-{ePreAuthActivateDbl} & eLicenseDisabledDbl-{eLicenseDisabledDbl}");
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info($"eInstallDcml-{eInstallDcml} & eLicenseActivateDcml-{eLicenseActivateDcml} & ePreAuthActivateDcml-{ePreAuthActivateDcml} & eLicenseDisabledDcml-{eLicenseDisabledDcml}");
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info($"eInstallInt-{eInstallInt} & eLicenseActivateInt-{eLicenseActivateInt} & ePreAuthActivateInt-{ePreAuthActivateInt} & eLicenseDisabledInt-{eLicenseDisabledInt}");

                try
                {
                    bool licenseActive = true;
                    try
                    {
                        ProductStatus = Aa.GetProductStatus(ActivationKey);
                        // Here 101 also counts as active, unlike in GetLicense. The paid branch
                        // still requires 0, so a 101 reply cannot reach Premium.
                        licenseActive = ProductStatus?.ErrorCode == 0 || ProductStatus?.ErrorCode == 101;
                        ProductTitle = ProductStatus?.ProductTitle;
                        // Only a non-blank title replaces the cached p_acp.
                        if (!string.IsNullOrWhiteSpace(ProductTitle))
                        {
                            reg.SaveHKCUKeyValue("p_acp", ProductTitle.String());
                        }
                    }
                    catch (Exception ex)
                    {
                        // Offline fallback: the previous run's p_atlst and p_tos decide activity,
                        // where states 2, 4 or 6, or tos 3, mean inactive. The cached title is
                        // kept for the "_pa" test.
                        ProductTitle = string.Empty;
                        PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Warn(ex, "GetLicenseVersion-GetProductStatus");
                        var lic = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("p_atlst")?.ToString()?.ToLower()?.Trim();
                        var tos = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("p_tos")?.ToString()?.ToLower()?.Trim();
                        licenseActive = !(lic == "2" || lic == "4" || lic == "6" || tos == "3");
                        cachedProductTitle = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("p_acp").String();
                    }

                    // ProductStatus is either the reply or the fresh object created above. A null
                    // reply makes this read throw into the inner catch, which gives None.
                    LicenseDisabled = ProductStatus.ErrorCode == 121;
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info($"Kc.IsRegistered() - {Kc.IsRegistered()}");
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info($"ProductStatus?.ErrorCode - {ProductStatus?.ErrorCode}");
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("ActivationKey - " + (string.IsNullOrWhiteSpace(ActivationKey) ? "empty" : "set"));
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("ProductTitle - " + ProductTitle);

                    // Paid path: needs registration, activity, status 0 and a non-blank key.
                    if (Kc.IsRegistered() && licenseActive && ProductStatus?.ErrorCode == 0 && !ActivationKey.NullOrWhitespace())
                    {
                        // Pre-auth if the live title contains "_pa", or, when offline, if the
                        // cached title does.
                        bool isPreAuth = ProductTitle.LTContains("_pa") || (offline && cachedProductTitle.LTContains("_pa"));

                        if (isPreAuth)
                        {
                            PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Checkpoint #1");
                            // First time pre-auth is seen: the pre-auth start is filled in from
                            // the install epoch, and the local double is updated so the date
                            // arithmetic below uses it without reading the registry again.
                            if (string.IsNullOrWhiteSpace(ePreAuthActivateStr) || ePreAuthActivateStr == "0")
                            {
                                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Checkpoint #2");
                                reg.SaveHKCUKeyValue(IPMConfig.epochAtPreAuthActivate, eInstallStr ?? "");
                                ePreAuthActivateDbl = eInstallDbl;
                                reg.SaveHKCUKeyValue(IPMConfig.avgpa, "1");
                                reg.SaveHKCUKeyValue(IPMConfig.epochAtLicenseDisabled, "0");
                                eLicenseDisabledInt = 0;
                            }

                            // Epoch seconds are read as UTC and converted to local time. Once a
                            // month has passed since pre-auth start and the stored activation
                            // epoch is blank, the paid start is set to exactly one month after
                            // pre-auth start.
                            var preAuthDate = new DateTime(1970, 1, 1).AddSeconds(ePreAuthActivateDbl);
                            var preAuthLocal = DateTime.SpecifyKind(preAuthDate, DateTimeKind.Utc).ToLocalTime();
                            if (preAuthLocal.AddMonths(1) < DateTime.Now && string.IsNullOrWhiteSpace(Convert.ToString(reg.GetHKCUKeyValue(IPMConfig.epochAtLicenseActivate))))
                            {
                                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Checkpoint #3");
                                // Example: a pre-auth start at epoch 1,000,000 (Jan 12 1970,
                                // 13:46:40 UTC) plus one month is Feb 12 at the same time, giving
                                // 3,678,400 seconds.
                                double licenseActivateEpoch = (preAuthDate.AddMonths(1) - new DateTime(1970, 1, 1)).TotalSeconds;
                                reg.SaveHKCUKeyValue(IPMConfig.epochAtLicenseActivate, $"{licenseActivateEpoch}");
                                PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(IPMConfig.epochAtLicenseActivate, $"{licenseActivateEpoch}");
                                reg.SaveHKCUKeyValue(IPMConfig.avgpa, "0");
                            }
                        }
                        else
                        {
                            PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Checkpoint #4");
                            // Standard title with no activation epoch: it is filled in from the
                            // install epoch, so the paid term counts from install.
                            if (string.IsNullOrWhiteSpace(eLicenseActivateStr) || eLicenseActivateStr == "0")
                            {
                                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Checkpoint #5");
                                reg.SaveHKCUKeyValue(IPMConfig.epochAtLicenseActivate, eInstallStr ?? "");
                                eLicenseActivateDbl = eInstallDbl;
                                reg.SaveHKCUKeyValue(IPMConfig.avgpa, "0");
                                reg.SaveHKCUKeyValue(IPMConfig.epochAtLicenseDisabled, "0");
                                eLicenseDisabledInt = 0;
                            }
                        }

                        // Premium is set before the term arithmetic, and the disabled epoch is
                        // cleared in both stores.
                        license = License.Premium;
                        PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(Constants.ConfigKey.epochAtLicenseDisabled, "0");
                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(Constants.ConfigKey.epochAtLicenseDisabled, "0");

                        // Pre-auth lasts one month plus one day of grace, measured against network
                        // time. After that the paid term starts at pre-auth start plus one month
                        // and runs for the title's year count.
                        if (isPreAuth)
                        {
                            PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Checkpoint #6");
                            var preAuthDate = new DateTime(1970, 1, 1).AddSeconds(ePreAuthActivateDbl);
                            var preAuthLocal = DateTime.SpecifyKind(preAuthDate, DateTimeKind.Utc).ToLocalTime();
                            if (preAuthLocal.AddMonths(1).AddDays(1) < networkTime)
                            {
                                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Checkpoint #7");
                                var licenseActivateDate = preAuthDate.AddMonths(1);
                                int licenseActivateEpoch = (int)(licenseActivateDate - new DateTime(1970, 1, 1)).TotalSeconds;
                                reg.SaveHKCUKeyValue(IPMConfig.epochAtLicenseActivate, $"{licenseActivateEpoch}");
                                reg.SaveHKCUKeyValue(IPMConfig.avgpa, "0");
                                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_atlt", "0");
                                int years = GetYearCountFromProduct(ProductTitle);
                                // Example: pre-auth started 40 days ago with a "2yr" title, so the
                                // paid start was about 9 to 10 days ago and about 720 days remain.
                                ePrelicenseExpDays = (int)Math.Round((decimal)(licenseActivateDate.AddYears(years) - networkTime).TotalDays);
                            }
                            else
                            {
                                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Checkpoint #8");
                                // Still inside pre-auth: the remainder counts only to the
                                // one-month mark, and preAuthActive later maps Premium to state 1
                                // instead of 3.
                                preAuthActive = true;
                                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_atlt", "1");
                                reg.SaveHKCUKeyValue(IPMConfig.avgpa, "1");
                                // Example: pre-auth started 10 days ago in a 30-day month, so 20
                                // days remain.
                                ePrelicenseExpDays = (int)Math.Round((decimal)(preAuthLocal.AddMonths(1) - networkTime).TotalDays);
                            }
                        }
                        else
                        {
                            PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Checkpoint #9");
                            // Standard paid term: the activation epoch plus the title's year
                            // count. Example: activated 100 days ago with no "yr" segment gives
                            // one year, about 265 days left.
                            int year = GetYearCountFromProduct(ProductTitle);
                            PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info($"year - GetYearCountFromProduct - {year}");
                            var activatedLocal = DateTime.SpecifyKind(new DateTime(1970, 1, 1).AddSeconds(eLicenseActivateDbl), DateTimeKind.Utc).ToLocalTime();
                            ePrelicenseExpDays = (int)Math.Round((decimal)(activatedLocal.AddYears(year) - networkTime).TotalDays);
                            PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info($"p_atlex - GetYearCountFromProduct - {ePrelicenseExpDays}");
                        }
                    }
                    else if (!HasSeenHowTo && ProductStatus?.ErrorCode != 121 && !(eInstallInt.EpochToLocalNoNull().AddMonths(1) < networkTime))
                    {
                        // Not paid, and the user has not seen the how-to, is not disabled, and
                        // installed less than a month ago by network time: the result is None
                        // rather than a trial state.
                        PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Checkpoint #17");
                        license = License.None;
                    }
                    else
                    {
                        PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Checkpoint #10");
                        // A key is present but neither epoch value exists at all (null, not merely
                        // blank). One of them is filled in from the install epoch, chosen as
                        // pre-auth when the cached title contains "_pa".
                        if (!string.IsNullOrWhiteSpace(ActivationKey) && ActivationKey != "null"
                            && reg.GetHKCUKeyValue(IPMConfig.epochAtPreAuthActivate) == null
                            && reg.GetHKCUKeyValue(IPMConfig.epochAtLicenseActivate) == null)
                        {
                            PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Checkpoint #11");
                            bool preAuthTitle = Convert.ToString(reg.GetHKCUKeyValue("p_acp"))?.ToLower()?.Trim()?.Contains("_pa") == true;
                            reg.SaveHKCUKeyValue(preAuthTitle ? IPMConfig.epochAtPreAuthActivate : IPMConfig.epochAtLicenseActivate, eInstallStr ?? "");
                            if (preAuthTitle)
                            {
                                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Checkpoint #12");
                                reg.SaveHKCUKeyValue(IPMConfig.avgpa, "1");
                            }
                            else
                            {
                                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Checkpoint #13");
                            }
                        }

                        // The disabled time is recorded only when the stored value is exactly "0";
                        // a blank value does not trigger it. Network time is converted to an epoch
                        // and truncated to int before saving.
                        if (ProductStatus?.ErrorCode == 121 && eLicenseDisabledStr == "0")
                        {
                            PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Checkpoint #14");
                            double disabledEpoch = networkTime.LocalToEpochNoNull();
                            eLicenseDisabledStr = Convert.ToString(disabledEpoch);
                            decimal.TryParse(eLicenseDisabledStr, out eLicenseDisabledDcml);
                            eLicenseDisabledInt = decimal.ToInt32(eLicenseDisabledDcml);
                            reg.SaveHKCUKeyValue(IPMConfig.epochAtLicenseDisabled, $"{eLicenseDisabledInt}");
                        }

                        // This path is never inside pre-auth, so the p_atlt marker is cleared.
                        reg.SaveHKCUKeyValue("p_atlt", "0");

                        // Pre-auth is inferred from either the stored pre-auth flag being "1" or a
                        // "_pa" cached title.
                        bool isPreAuthLicense = Convert.ToString(reg.GetHKCUKeyValue(IPMConfig.avgpa))?.Trim() == "1"
                            || Convert.ToString(reg.GetHKCUKeyValue("p_acp"))?.ToLower()?.Trim()?.Contains("_pa") == true;

                        if (isPreAuthLicense)
                        {
                            PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Checkpoint #15");
                            // Pre-auth remainder: one month from the stored pre-auth start, set to
                            // 0 when disabled or inactive. A missing start parses to epoch 0
                            // (1970), which would give a hugely negative count unless zeroed.
                            double.TryParse(Convert.ToString(reg.GetHKCUKeyValue(IPMConfig.epochAtPreAuthActivate)), out double preAuthEpoch);
                            var preAuthLocal = DateTime.SpecifyKind(new DateTime(1970, 1, 1).AddSeconds(Convert.ToInt64(preAuthEpoch)), DateTimeKind.Utc).ToLocalTime();
                            expiryDays = (int)Math.Round((decimal)(preAuthLocal.AddMonths(1) - networkTime).TotalDays);
                            expiryDays = LicenseDisabled || !licenseActive ? 0 : expiryDays;
                        }
                        else
                        {
                            PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Checkpoint #16");
                            // Trial remainder: one month from the verified install date, rounded
                            // up, counted only while isFreemiumAvailable is "true" and the key is
                            // active and not disabled. Otherwise it stays 0. Example: an install
                            // 29.2 days ago in a 31-day month gives 1.8, rounded up to 2.
                            var installDate = GetVerifiedInstallDate();
                            if (Convert.ToString(reg.GetHKCUKeyValue("isFreemiumAvailable"))?.ToLower()?.Trim() == "true" && !LicenseDisabled && licenseActive)
                            {
                                expiryDays = (int)Math.Ceiling((installDate.AddMonths(1) - networkTime).TotalDays);
                            }
                        }

                        ePrelicenseExpDays = expiryDays;

                        // Pre-auth users stay on Trial even at zero or negative days unless
                        // disabled or inactive; everyone else needs at least one day left and no
                        // disabled flag.
                        if (isPreAuthLicense)
                            license = (LicenseDisabled || !licenseActive) ? License.Unknown : License.Trial;
                        else
                            license = (expiryDays <= 0 || LicenseDisabled) ? License.Unknown : License.Trial;

                        // DaysLeft is set only on this non-paid branch; the paid branch leaves its
                        // previous value.
                        DaysLeft = expiryDays;
                    }
                }
                catch (System.Exception ex)
                {
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Warn(ex, "AVGHelper -> GetAVGAntiTrackLicense-Inner");
                    // Any failure during classification gives None, but the status-code block
                    // below still runs.
                    license = License.None;
                }

                if (reg != null)
                {
                    // tos and licenseState become p_tos and p_atlst. Both resolvers read these
                    // back as their fallback when the status query fails.
                    int tos = 0;
                    int licenseState = 1;
                    // p_atlex is first written with the computed remainder and may be overwritten
                    // below with a negative disabled count.
                    reg.SaveHKCUKeyValue("p_atlex", $"{ePrelicenseExpDays}");
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info($"Reg != null p_atlex - {ePrelicenseExpDays}");
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Reg != null license - " + license.String());

                    switch (license)
                    {
                        case License.None:
                            tos = 1;
                            licenseState = 0;
                            break;
                        case License.Unknown:
                            // Unknown is split by what is stored. With no key, the state is 2 if a
                            // trial is available, else 0. With a key but no paid start, it is
                            // pre-auth 2/tos 3, else trial 2 or 0. A disabled key gives 6 within
                            // 60 days of activation, else 4. Anything else gives 4 with tos 3.
                            if (string.IsNullOrWhiteSpace(Convert.ToString(reg.GetHKCUKeyValue(Constants.ConfigKey.ActivationKey))))
                            {
                                if (Convert.ToString(reg.GetHKCUKeyValue("isFreemiumAvailable"))?.ToLower() == "true")
                                {
                                    licenseState = 2;
                                    tos = 1;
                                }
                                else
                                {
                                    licenseState = 0;
                                    tos = 1;
                                }
                            }
                            else if (reg.GetHKCUKeyValue(IPMConfig.epochAtLicenseActivate) == null || reg.GetHKCUKeyValue(IPMConfig.epochAtLicenseActivate).String() == "0")
                            {
                                if (Convert.ToString(reg.GetHKCUKeyValue(IPMConfig.avgpa)) == "1"
                                    || Convert.ToString(reg.GetHKCUKeyValue("p_acp"))?.ToLower()?.Trim()?.Contains("_pa") == true)
                                {
                                    licenseState = 2;
                                    tos = 3;
                                }
                                else if (Convert.ToString(reg.GetHKCUKeyValue("isFreemiumAvailable"))?.ToLower() == "true")
                                {
                                    licenseState = 2;
                                    tos = 1;
                                }
                                else
                                {
                                    licenseState = 0;
                                    tos = 1;
                                }
                            }
                            else if (ProductStatus?.ErrorCode == 121 || (offline && eLicenseDisabledInt > 0))
                            {
                                // Offline with a recorded disabled time counts as disabled even
                                // without a live 121 reply.
                                if (!LicenseDisabled && offline && eLicenseDisabledInt > 0)
                                    LicenseDisabled = true;

                                // Convert.ToInt64 of a null value gives 0. A non-numeric string
                                // throws to the outer catch, which skips the p_tos and p_atlst
                                // writes.
                                long activatedEpoch = Convert.ToInt64(reg.GetHKCUKeyValue(IPMConfig.epochAtLicenseActivate));
                                var activatedLocal = DateTime.SpecifyKind(new DateTime(1970, 1, 1).AddSeconds(activatedEpoch), DateTimeKind.Utc).ToLocalTime();
                                // Example: activated 45 days before network time gives state 6
                                // with tos 1; activated 75 days before gives state 4 with tos 3.
                                if (activatedLocal.AddDays(60) > networkTime)
                                {
                                    licenseState = 6;
                                    tos = 1;
                                }
                                else
                                {
                                    tos = 3;
                                    licenseState = 4;
                                }
                            }
                            else
                            {
                                tos = 3;
                                licenseState = 4;
                            }
                            break;
                        case License.Trial:
                            tos = 1;
                            licenseState = 1;
                            break;
                        case License.Premium:
                            tos = 2;
                            // A Premium user still inside pre-auth is reported as state 1, the
                            // same as a trial.
                            licenseState = preAuthActive ? 1 : 3;
                            break;
                    }

                    // For states 2, 4 and 6, p_atlex becomes minus the whole days since the
                    // recorded disabled time, but only when a non-blank value other than "0" is
                    // stored.
                    if (licenseState == 2 || licenseState == 4 || licenseState == 6)
                    {
                        PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Checkpoint #3101-1");
                        double.TryParse(Convert.ToString(reg.GetHKCUKeyValue(IPMConfig.epochAtLicenseDisabled)), out double disabledEpoch);
                        if (!(reg.GetHKCUKeyValue(IPMConfig.epochAtLicenseDisabled).String().NullOrWhitespace() || reg.GetHKCUKeyValue(IPMConfig.epochAtLicenseDisabled)?.ToString() == "0"))
                        {
                            PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Info("Checkpoint #3101-2");
                            var disabledDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(disabledEpoch);
                            // Example: disabled 10.7 days ago gives −10, because the cast
                            // truncates before negation.
                            ePrelicenseExpDays = -(int)(networkTime - disabledDate).TotalDays;
                            reg.SaveHKCUKeyValue("p_atlex", $"{ePrelicenseExpDays}");
                        }
                    }

                    // Without an HKLM InstallDate value, tos is forced to 0 whatever the branches
                    // above chose.
                    if (reg.GetHKLMKeyValue("InstallDate") == null)
                        tos = 0;

                    reg.SaveHKCUKeyValue("p_tos", $"{tos}");
                    reg.SaveHKCUKeyValue("p_atlst", $"{licenseState}");
                }
            }
            catch (System.Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "AVGHelper -> GetAVGAntiTrackLicense");
            }

            // Trial availability is refreshed from AlphaHelper only for unlicensed results,
            // including after the outer catch has run.
            if (license == License.None || license == License.Unknown)
            {
                TrialAvailable = AlphaHelper.GetAttendedTrialAvailable()?.Any(a => a.LTString().Contains("antitrack")) ?? false;
            }
            return license;
        }
        /// <summary>
        /// Simpler anti-track resolver. It uses the local clock, treats only status 0 as active,
        /// and has no pre-auth handling. After the same early migrated-result return, it classifies
        /// the tier and writes p_tos, p_atlst and p_atlex like the detailed resolver, but with
        /// different day thresholds.
        /// </summary>
        public static License GetAntiTrackLicense()
        {
            License license = GetAlphaLicense(out bool alphaSuccess);
            if (alphaSuccess)
                return license;

            ProductStatus = new GetProductStatusRes();

            bool.TryParse(PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(Constants.ConfigKey.HasSeenHowTo), out bool _hasSeenHowTo);
            HasSeenHowTo = _hasSeenHowTo;

            try
            {
                int expiryDays = 0;
                int ePrelicenseExpDays = 0;

                try
                {
                    bool licenseActive = true;
                    #region Validate Product Status
                    try
                    {
                        ProductStatus = Aa.GetProductStatus(ActivationKey);
                        licenseActive = (ProductStatus?.ErrorCode == 0);
                    }
                    catch (Exception)
                    {
                        // Same fallback rule as the detailed resolver: persisted states 2, 4 or 6,
                        // or tos 3, mean inactive.
                        var lic = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("p_atlst")?.ToString()?.ToLower()?.Trim();
                        var tos = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("p_tos")?.ToString()?.ToLower()?.Trim();
                        licenseActive = !(lic == "2" || lic == "4" || lic == "6" || tos == "3");
                    }

                    // Whenever the registry disabled epoch is blank, it is restored from config,
                    // or set to the current time if config is blank too. This happens whether or
                    // not the key is disabled.
                    if (PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(IPMConfig.epochAtLicenseDisabled).String().NullOrWhitespace())
                    {
                        var prevDeac = PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(IPMConfig.epochAtLicenseDisabled).String();
                        if (prevDeac.NullOrWhitespace())
                        {
                            PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseDisabled, $"{DateTime.Now.LocalToEpochNoNull().ToInt()}");
                            PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(IPMConfig.epochAtLicenseDisabled, $"{DateTime.Now.LocalToEpochNoNull().ToInt()}");
                        }
                        else
                        {
                            PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseDisabled, prevDeac ?? "");
                        }
                    }

                    LicenseDisabled = (ProductStatus?.ErrorCode == 121);
                    ProductTitle = ProductStatus?.ProductTitle;

                    #endregion

                    // The paid path also rejects the literal key "null" in any letter case.
                    if (Kc.IsRegistered() && licenseActive
                        && ProductStatus?.ErrorCode == 0 && !string.IsNullOrWhiteSpace(ActivationKey) && ActivationKey.ToLower() != "null")
                    {
                        license = License.Premium;

                        var regLicenseType = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(Constants.ConfigKey.LicenseType).String();
                        // LicenseType is rewritten only when the stored string differs from
                        // "Premium".
                        bool isUpdated = license.ToString() != regLicenseType;

                        if (isUpdated)
                            PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(Constants.ConfigKey.LicenseType, license);

                        // The title and p_atlex refresh runs in the background. This method
                        // returns Premium without waiting, and the task reassigns the shared
                        // ProductStatus and ProductTitle later.
                        Task.Factory.StartNew(() =>
                        {
                            UpdateValidProductTitleStatus(ActivationKey, License.Premium);
                        });
                    }
                    else if (HasSeenHowTo || ProductStatus.ErrorCode == 121)
                    {

                        // Trial path, taken when a trial is available or the key is disabled. A
                        // disabled key records its disabled time once, if the stored value is
                        // exactly "0".
                        if (PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("isFreemiumAvailable")?.ToString()?.ToLower()?.Trim() == "true" || ProductStatus?.ErrorCode == 121)
                        {
                            if (ProductStatus?.ErrorCode == 121 && PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(IPMConfig.epochAtLicenseDisabled).String() == "0")
                            {
                                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseDisabled, DateTime.Now.LocalToEpochNoNull().ToInt().String() ?? string.Empty);
                                PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(IPMConfig.epochAtLicenseDisabled, $"{DateTime.Now.LocalToEpochNoNull().ToInt()}");
                            }

                            var installDate = GetVerifiedInstallDate();
                            // Trial length differs by product: one calendar month for one, 30 days
                            // for the other. Example: an install on Jan 31 of a non-leap year ends
                            // Feb 28 with AddMonths but Mar 2 with 30 days.
                            if (PrivacyCore.PrivacyCore.Instance.Product == Products.MIDALINAntiTrack)
                            {
                                double days = (installDate.AddMonths(1) - PrivacyCore.PrivacyCore.Instance.CommonHelper.GetNetworkTime()).TotalDays;
                                expiryDays = (int)Math.Ceiling(days);
                            }
                            else
                            {
                                double days = (installDate.AddDays(30) - PrivacyCore.PrivacyCore.Instance.CommonHelper.GetNetworkTime()).TotalDays;
                                expiryDays = (int)Math.Ceiling(days);
                            }
                            // An explicit "false" forces zero days, so the result below is
                            // Unknown.
                            if (PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("isFreemiumAvailable")?.ToString()?.ToLower()?.Trim() == "false" && expiryDays > 0)
                                expiryDays = 0;

                            // A trial needs positive days and no disabled status; a disabled key
                            // also has its day count forced to zero.
                            license = (expiryDays > 0 && ProductStatus?.ErrorCode != 121) ? License.Trial : License.Unknown;
                            expiryDays = ((ProductStatus?.ErrorCode == 121) && expiryDays > 0) ? 0 : expiryDays;
                            ePrelicenseExpDays = expiryDays;

                        }
                        else
                        {
                            // No trial available and not disabled: None.
                            license = License.None;
                        }
                    }
                    else
                        license = License.None;

                }
                catch (System.Exception ex)
                {
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                    license = License.None;
                }

                int tosState = 0;
                int licenseState = 1;

                // For Premium, p_atlex and DaysLeft are left to the background title update.
                if (license != License.Premium)
                {
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_atlex", $"{ePrelicenseExpDays}");
                    DaysLeft = expiryDays;
                }

                switch (license)
                {
                    case License.None:
                        tosState = 1;
                        licenseState = 0;
                        break;
                    case License.Unknown:
                        // Unknown is split by stored data. A key but no activation epoch gives
                        // state 4/tos 3. Within 90 days of activation gives 2/tos 3; 90 to 120
                        // days gives 6/tos 1; later gives 4/tos 3 with p_atlex set to the
                        // remaining term. With neither key nor epoch the state is 2/tos 1.
                        if (PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(IPMConfig.epochAtLicenseActivate) != null
                            || PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("ActivationKey") != null)
                        {
                            if (PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(IPMConfig.epochAtLicenseActivate) == null)
                            {
                                licenseState = 4;
                                tosState = 3;
                            }
                            else
                            {
                                // Convert.ToInt32 throws on a non-numeric value, which sends
                                // control to the outer catch before any status is written.
                                int activatedEpoch = Convert.ToInt32(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(IPMConfig.epochAtLicenseActivate));
                                var activatedLocal = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(activatedEpoch).ToLocalTime();
                                if (activatedLocal.AddDays(90) > DateTime.Now)
                                {
                                    tosState = 3;
                                    licenseState = 2;
                                }
                                else if (activatedLocal.AddDays(120) > DateTime.Now && activatedLocal.AddDays(90) <= DateTime.Now)
                                {
                                    tosState = 1;
                                    licenseState = 6;
                                }
                                else
                                {
                                    licenseState = 4;
                                    tosState = 3;
                                    // Example: activated 400 days ago under a "2yr" title leaves
                                    // about 730 − 400 = 330 days, truncated by the cast.
                                    int years = GetYearCountFromProduct(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("p_acp").String());
                                    ePrelicenseExpDays = (int)(activatedLocal.AddYears(years) - DateTime.Now).TotalDays;
                                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_atlex", $"{ePrelicenseExpDays}");
                                }
                            }
                        }
                        else
                        {
                            tosState = 1;
                            licenseState = 2;
                        }
                        break;
                    case License.Trial:
                        tosState = 1;
                        licenseState = 1;
                        break;
                    case License.Premium:
                        tosState = 2;
                        licenseState = 3;
                        break;
                }

                // Any stored value other than the exact string "0" is used here. A blank or
                // missing value parses to 0, the 1970 epoch.
                if (licenseState == 2 || licenseState == 4 || licenseState == 6)
                {
                    double.TryParse(Convert.ToString(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(IPMConfig.epochAtLicenseDisabled)), out double disabledEpoch);
                    if (PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(IPMConfig.epochAtLicenseDisabled)?.ToString() != "0")
                    {
                        var disabledDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(disabledEpoch);
                        // Example: disabled 3.9 days ago gives −3, because the cast truncates
                        // before negation.
                        ePrelicenseExpDays = -(int)(DateTime.Now - disabledDate).TotalDays;
                        PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_atlex", $"{ePrelicenseExpDays}");
                    }
                }

                if (PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKLMKeyValue("InstallDate") == null)
                    tosState = 0;

                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_tos", $"{tosState}");
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_atlst", $"{licenseState}");
            }
            catch (System.Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
            }

            return license;
        }

        /// <summary>
        /// Queries status for the key again and stores the title. For Premium it also writes p_acp,
        /// plus p_atlex computed from the activation epoch and a year count taken from the title's
        /// last underscore segment. Returns the title, or an empty string on failure.
        /// </summary>
        private static string UpdateValidProductTitleStatus(string activationKey, License license)
        {
            try
            {
                ProductStatus = new GetProductStatusRes();
                try
                {
                    // Query failures are ignored, which leaves the new empty response in place.
                    ProductStatus = Aa.GetProductStatus(activationKey);
                }
                catch (Exception)
                {
                }

                ProductTitle = ProductStatus.ProductTitle;

                if (!string.IsNullOrWhiteSpace(ProductTitle)
                    && license == License.Premium)
                {
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_acp", ProductTitle.String());

                    var year = 1;
                    // Years come from the leading digits of the last segment, not from the "yr"
                    // rule in GetYearCountFromProduct. Example: "x_2yr" gives 2. "x_basic" has no
                    // leading digits, so TryParse fails, year becomes 0 and the expiry equals the
                    // activation date.
                    var titleArr = ProductTitle.Split('_');

                    var titleYear = string.Empty;

                    if (titleArr != null && titleArr.Length > 0)
                    {
                        titleYear = titleArr[titleArr.Length - 1];
                        // A blank last segment, as in a title ending with "_", falls back to "1".
                        titleYear = string.IsNullOrWhiteSpace(titleYear) ? "1" : new string(titleYear.TakeWhile(char.IsDigit).ToArray());
                    }

                    int.TryParse(titleYear, out year);
                    var epoch = new System.DateTime(1970, 1, 1);
                    // Convert.ToInt32 of a null registry value gives 0 (1970). A non-numeric value
                    // throws into the catch, which returns an empty string.
                    var epochAtLicenseActivate = Convert.ToInt32(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(IPMConfig.epochAtLicenseActivate));
                    // Measured against UtcNow and rounded. Example: activated 100 days ago with a
                    // one-year term gives about 265.
                    var epExpiry = (int)Math.Round((epoch.AddSeconds(epochAtLicenseActivate).AddYears(year) - System.DateTime.UtcNow).TotalDays);
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_atlex", $"{epExpiry}");
                }

                return ProductTitle;

            }
            catch (System.Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(UpdateValidProductTitleStatus));
                return string.Empty;
            }


        }

        /// <summary>
        /// Prefers the registry install epoch, then the config install date, skipping either when
        /// it is blank or "0". With neither, or on error, it returns 31 days ago. A 30-day or
        /// one-month term from that date ends at or before now, so callers compute zero or fewer
        /// days.
        /// </summary>
        private static System.DateTime GetVerifiedInstallDate()
        {
            try
            {
                var epInDate = PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(IPMConfig.epochAtInstall).String();
                var inDate = PrivacyCore.PrivacyCore.Instance.ConfigHelper.GetValue(Constants.ConfigKey.InstallDate);

                if (!epInDate.NullOrWhitespace() && epInDate != "0")
                {
                    return epInDate.EpochToLocalNoNull();
                }
                else if (!inDate.NullOrWhitespace() && inDate != "0")
                {
                    return inDate.EpochToLocalNoNull();
                }
                else
                {
                    return DateTime.Now.AddDays(-31);
                }

            }
            catch (System.Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(GetVerifiedInstallDate));
                return DateTime.Now.AddDays(-31);
            }

        }
        /// <summary>
        /// Returns the leading digits of the first underscore segment ending in "yr"
        /// (case-insensitive), else 1. Examples: "abc_3yr_x" gives 3, "abc_yr" has no digits and
        /// gives 1, and "abc_pa" gives 1. A digit string too large for Convert.ToInt32 throws, and
        /// the catch returns 1.
        /// </summary>
        private static int GetYearCountFromProduct(string title)
        {
            try
            {
                var defYear = 1;

                if (!string.IsNullOrWhiteSpace(title))
                {
                    var titleArr = title.Split('_');

                    if (titleArr != null && titleArr.Length > 0)
                    {
                        // The null-conditional skips null segments, which count as not matching.
                        var yearString = titleArr.FirstOrDefault(a => a?.ToLower().EndsWith("yr") ?? false);

                        if (!string.IsNullOrWhiteSpace(yearString))
                        {
                            yearString = new string(yearString.TakeWhile(char.IsDigit).ToArray());
                            if (!string.IsNullOrWhiteSpace(yearString))
                                return Convert.ToInt32(yearString);
                        }
                    }
                }

                return defYear;
            }
            catch (System.Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(GetYearCountFromProduct));
                return 1;
            }

        }

        /// <summary>
        /// Activates a key for the simpler resolver's product and returns GetAntiTrackLicense's
        /// tier on success. Activation is attempted only when the ActivationKey field is non-blank
        /// and ActivationKeyValid returns a non-blank string for the argument; otherwise
        /// currentLicense comes back unchanged.
        /// </summary>
        public static License ProcessActivationKeyFromRegistry(string _activationKey, License currentLicense)
        {
            try
            {
                var isValidActivationCode = PrivacyCore.PrivacyCore.Instance.CommonHelper.ActivationKeyValid(_activationKey);

                if (!ActivationKey.NullOrWhitespace() && !isValidActivationCode.NullOrWhitespace())
                {
                    if (Aa.AutoActivate(Kc, _activationKey))
                    {
                        // On success the activation epoch is set to now, the disabled epoch is
                        // cleared, and the key is written to config.
                        PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseActivate, $"{DateTime.Now.LocalToEpochNoNull().ToInt()}");
                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(IPMConfig.epochAtLicenseActivate, $"{DateTime.Now.LocalToEpochNoNull().ToInt()}");
                        PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseDisabled, "0");
                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(IPMConfig.epochAtLicenseDisabled, "0");
                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(Constants.ConfigKey.ActivationKey, _activationKey);

                        var date1 = DateTime.Now;
                        var formatEinDate1 = date1.ToString("MM/dd/yyyy HH:mm:ss:zzz");

                        // The product timestamp key is written only while blank, so the first
                        // activation time is kept.
                        if (PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("AvastIDProtection").String().NullOrWhitespace())
                        {
                            PrivacyCore.PrivacyCore.Instance?.RegistryHelper.SaveHKCUKeyValue("AvastIDProtection", formatEinDate1);
                        }

                        // Creating a GUID for the first time also sends one event callout with the
                        // cm1 payload.
                        if (PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(Constants.ConfigKey.GUID).String().NullOrWhitespace())
                        {
                            PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(Constants.ConfigKey.GUID, PrivacyCore.PrivacyCore.Instance.CommonHelper.GetRandomString());
                            var payload = new Dictionary<string, string>
                            {
                                { "cm1", "1" }
                            };
                            PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout(Constants.GAConfig.Screenview.WelcomeScreen,
                                                                                            Constants.GAConfig.EventCategory.Installation,
                                                                                            PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("app_version").String(),
                                                                                            string.Empty,
                                                                                            string.Empty,
                                                                                            payload,
                                                                                            string.Empty,
                                                                                            string.Empty,
                                                                                            string.Empty,
                                                                                            string.Empty);
                        }

                        PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateEpochData();

                        return GetAntiTrackLicense();
                    }
                    else
                    {
                        // Each failure sends one event callout. Its cd19 value and numeric value
                        // follow the same 124/121/101/other split as the string codes in the other
                        // activation methods.
                        var payload = new Dictionary<string, string>();
                        if (Aa.ErrCode == 124)
                        {
                            payload.Add("cd19", Constants.GAConfig.EventValue.ActivationKeyMaxActivation);
                            PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout(Constants.GAConfig.Screenview.WelcomeScreen,
                                                                                            Constants.GAConfig.EventCategory.Licensing,
                                                                                            Constants.GAConfig.EventAction.ActivationFailure,
                                                                                            Constants.GAConfig.EventValue.ActivationKeyMaxActivationInt,
                                                                                            string.Empty,
                                                                                            payload,
                                                                                            string.Empty,
                                                                                            string.Empty,
                                                                                            string.Empty,
                                                                                            string.Empty);
                        }
                        else if (Aa.ErrCode == 121)
                        {
                            payload.Add("cd19", Constants.GAConfig.EventValue.AccountDisabled);
                            PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout(Constants.GAConfig.Screenview.WelcomeScreen,
                                                                                            Constants.GAConfig.EventCategory.Licensing,
                                                                                            Constants.GAConfig.EventAction.ActivationFailure,
                                                                                            Constants.GAConfig.EventValue.AccountDisabledInt,
                                                                                            string.Empty,
                                                                                            payload,
                                                                                            string.Empty,
                                                                                            string.Empty,
                                                                                            string.Empty,
                                                                                            string.Empty);

                        }
                        else if (Aa.ErrCode == 101)
                        {
                            payload.Add("cd19", Constants.GAConfig.EventValue.ActivationKeyNotFound);
                            PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout(Constants.GAConfig.Screenview.WelcomeScreen,
                                                                                            Constants.GAConfig.EventCategory.Licensing,
                                                                                            Constants.GAConfig.EventAction.ActivationFailure,
                                                                                            Constants.GAConfig.EventValue.ActivationKeyNotFoundInt,
                                                                                            string.Empty,
                                                                                            payload,
                                                                                            string.Empty,
                                                                                            string.Empty,
                                                                                            string.Empty,
                                                                                            string.Empty);
                        }
                        else
                        {
                            payload.Add("cd19", Constants.GAConfig.EventValue.ActivationFailureUnknown);
                            PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout(Constants.GAConfig.Screenview.WelcomeScreen,
                                                                                            Constants.GAConfig.EventCategory.Licensing,
                                                                                            Constants.GAConfig.EventAction.ActivationFailure,
                                                                                            Constants.GAConfig.EventValue.ActivationFailureUnknownInt,
                                                                                            string.Empty,
                                                                                            payload,
                                                                                            string.Empty,
                                                                                            string.Empty,
                                                                                            string.Empty,
                                                                                            string.Empty);
                        }

                    }
                }


                // Reached after a failed activation, or when the guard above skips activation.
                return currentLicense;


            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, nameof(ProcessActivationKeyFromRegistry));
                // On any exception the tier is resolved again instead of returning currentLicense.
                return GetAntiTrackLicense();
            }
        }
    }
}
