/*
 * Wraps one process-wide licence logic object and one cross-product licensing object behind static
 * methods. These methods read the current licence and mirror its state into per-user registry
 * values. Initialize must run first, because it fills the static fields that the licence methods
 * read. Until it has run, methods that use licLogic without a null check fall into their catch
 * block and return a default. GetCurrentLicense is the central step: it classifies the licence,
 * writes the derived values to the registry and returns a License code. ActivateAttendedTrial,
 * ActivateUnattendedTrial and ActivateWalletKey each call it last, so the stored values match the
 * new licence. AlphaMigrated and AlphaPreAuth are static flags shared by every caller and kept in
 * step with registry values and the licence type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using lilNET;
using PrivacyCore;
using Newtonsoft.Json;
using PrivacySDK.Models;
using PrivacyCore.Models;
using IPM.Lic.LicMigDataModels;
using PrivacyCore.Helper;
using PrivacyCore.Models.Enum;

namespace PrivacySDK.Lic.Alpha
{
    public class AlphaHelper
    {
        /// <summary>
        /// Created once in Initialize and handed to both the licence logic and the account, so both
        /// are built over the same instance.
        /// </summary>
        private static LicenseLogicAndAccountSettings settings;
        /// <summary>
        /// One instance fills both callback parameters of LicenseLogic and is also given to
        /// Account.
        /// </summary>
        private static LicenseLogicAndAccountCallbacks callbacks;
        private static CrossProductLicensingSettingsImpl cplSettings;
        private static CrossProductLicensingCallbacks cplCallbacks;
        /// <summary>
        /// Null until Initialize assigns it. Getters differ on null: some use ?. and return null or
        /// false, others throw and return their catch default.
        /// </summary>
        private static ILicenseLogic licLogic;
        private static ICrossProductLicensing crossProductLicensing;
        private static IAccount account;
        /// <summary>
        /// Internal so other code in the assembly can reach the routing instance given to
        /// Initialize.
        /// </summary>
        internal static IEventRouting eRouting;

        /// <summary>
        /// Set true by RefreshIfActivatedBefore and by the activation methods, false by
        /// ResetAlphaMigratedFlag, and reloaded from the atalphmgr registry value by
        /// UpdateAlphaMigratedFlag. A new process starts with false until one of these runs.
        /// </summary>
        public static bool AlphaMigrated { get; set; }
        /// <summary>
        /// Meant to mirror a Prepaid licence. UpdateAlphaPreAuth can set it either way, while
        /// GetCurrentLicense only ever sets it true.
        /// </summary>
        public static bool AlphaPreAuth { get; set; }

        /// <summary>
        /// Start of Unix time. EpochToLocal adds a seconds count to it, so 86400 gives exactly one
        /// day after this instant.
        /// </summary>
        private static readonly DateTime epoch = new DateTime(1970, 1, 1);

        /// <summary>
        /// Creates the licence logic, cross-product licensing and account from the settings and
        /// callbacks in AlphaStructs; requests go through the given event routing. Once done, later
        /// calls change nothing.
        /// </summary>
        public static bool Initialize(IEventRouting routing)
        {
            try
            {
                if (licLogic != null)
                {
                    return true;
                }
                // The same routing instance is given to all three objects built below and kept in
                // eRouting.
                eRouting = routing;
                settings = new LicenseLogicAndAccountSettings();
                callbacks = new LicenseLogicAndAccountCallbacks();
                cplSettings = new CrossProductLicensingSettingsImpl();
                cplCallbacks = new CrossProductLicensingCallbacks();
                // LicenseLogic receives callbacks for two parameters, and Account below reuses
                // both settings and callbacks.
                licLogic = new LicenseLogic(settings, callbacks, callbacks, eRouting);
                crossProductLicensing = new CrossProductLicensing(cplSettings, cplCallbacks, eRouting);
                account = new Account(settings, callbacks, eRouting);
                return true;
            }
            catch (Exception ex)
            {
                // Fields assigned before the exception keep their values, and the caller only sees
                // false.
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "Initialize");
                return false;
            }
        }

        /// <summary>
        /// Current UTC time as whole seconds since the Unix epoch. The long cast drops the
        /// fraction, so 1000.9 seconds becomes 1000; any failure yields 0.
        /// </summary>
        private static long GetEpoch()
        {
            try
            {
                TimeSpan nowTS = DateTime.UtcNow - new DateTime(1970, 1, 1);
                return (long)nowTS.TotalSeconds;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "GetEpoch");
                return 0L;
            }            
        }

        /// <summary>
        /// Adds unixTime seconds to epoch. AddSeconds throws when the result leaves DateTime's
        /// range, for example a 13-digit value read as seconds lands far past year 9999, and the
        /// catch turns that into DateTime.MinValue.
        /// </summary>
        private static DateTime EpochToLocal(long unixTime)
        {
            try
            {
                DateTime dt = epoch;
                return dt.AddSeconds(unixTime);
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "EpochToLocal");
                return DateTime.MinValue;
            }
        }

        public static void ResetAlphaMigratedFlag()
        {
            try
            {
                // Writes "false" under the same key UpdateAlphaMigratedFlag parses, so a later
                // reload also yields false. The in-memory flag is cleared only after the write
                // succeeds.
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.atalphmgr, "false");
                AlphaMigrated = false;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "ResetAlphaMigratedFlag");
            }
        }

        public static void UpdateAlphaMigratedFlag()
        {
            try
            {
                bool isAlphaMigrated;
                // bool.TryParse ignores case and surrounding whitespace. An unparsable value
                // leaves isAlphaMigrated false, so the flag becomes false rather than keeping its
                // previous value.
                bool.TryParse(PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(AlphaConstants.atalphmgr).String(), out isAlphaMigrated);
                AlphaMigrated = isAlphaMigrated;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "UpdateAlphaMigratedFlag");
            }
        }

        public static bool CheckKeyForAlphaTrial(string walletKey)
        {
            try
            {
                // When Initialize has not run, licLogic is null and the method returns false
                // instead of throwing.
                ILicense license = licLogic?.GetCurrentLicense();
                if (license != null)
                {                    
                    // Only an ActivatedTrial licence counts, so AvailableTrial returns false even
                    // with a matching key. Both keys pass through LTString before the comparison.
                    return (license.LicenseType == LicenseTypeAlpha.ActivatedTrial &&
                        license.WalletKey.LTString() == walletKey.LTString());
                }
                return false;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "CheckKeyForAlphaTrial");
                return false;
            }
        }

        public static string GetLicenseString()
        {
            try
            {
                // Convert.ToString on the enum yields the member name, e.g. Prepaid gives
                // "Prepaid". A null licLogic throws here and the catch returns an empty string.
                return Convert.ToString(licLogic.GetCurrentLicense().LicenseType);
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "GetLicenseString");
                return string.Empty;
            }
        }

        /// <summary>
        /// Classifies the current licence by its type and Expired flag, writes the derived state to
        /// per-user registry values and returns a License code. licCode starts as Message, and that
        /// value is returned if anything throws before classification, including when licLogic is
        /// null. It may also set AlphaPreAuth to true and store the wallet key in configuration.
        /// </summary>
        public static License GetCurrentLicense()
        {
            License licCode = License.Message;

            try
            {
                try
                {
                    // When the debug value atalphmgrucl reads "1", the licence logic first updates
                    // its current licence. A failure here is logged by its own catch, so the reads
                    // below still run.
                    if (PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetDebugKeyValue("atalphmgrucl").LTString() == "1")
                    {
                        licLogic?.UpdateCurrentLicense();
                    }
                }
                catch (Exception ex)
                {
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "AlphaHelper - atalphmgrucl");
                }

                LicenseTypeAlpha lic = licLogic.GetCurrentLicense().LicenseType;
                bool isLicenseExpired = licLogic.GetCurrentLicense().Expired;
                DateTime alpLicExpDate = EpochToLocal(licLogic.GetCurrentLicense().ExpirationDate);
                // Defaults kept by any path that does not override them: next step EnterSerialKey
                // and state Active.
                int licNextStep = (int)Pkeyresult.EnterSerialKey;
                int licState = (int)AlpLicStatus.Active;
                int daysExpired = 0;
                int licTypeOption = 0;
                string licensePurchaseURL = licLogic.GetCurrentLicense().SchemaId;
                string alpContainerId = string.Empty;
                string alpActivationKey = licLogic.GetCurrentLicense().WalletKey;
                TimeSpan timeDiff = (alpLicExpDate - DateTime.Now);
                // Days to expiry, rounded with Math.Round's default to-even rule: 2.5 days gives 2
                // and 3.5 gives 4. The result is negative once the expiry has passed, e.g. -3
                // three days after.
                daysExpired = Convert.ToInt32(Math.Round(Convert.ToDouble(timeDiff.TotalDays)));
                // 1 for automatic billing, 0 for any other billing mode.
                licTypeOption = licLogic.GetCurrentLicense().BillingMode == BillingModeEnum.Automatic ? 1 : 0;
                // An expired licence of type Invalid is routed to the else branch and treated as
                // not expired.
                if (isLicenseExpired && !(lic == LicenseTypeAlpha.Invalid))
                {
                    // An expired licence clears the activation epoch and records its
                    // ExpirationDate as the disabled epoch.
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseActivate, "0");
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseDisabled, $"{licLogic.GetCurrentLicense().ExpirationDate}");

                    licCode = License.Inactive;
                    // Renewal maps to a lapsed subscription that leads to payment. Prepaid does
                    // the same and also sets AlphaPreAuth. Every other type, expired trials
                    // included, asks for a serial key.
                    switch (lic)
                    {
                        case LicenseTypeAlpha.Renewal:
                            licState = (int)AlpLicStatus.SubscriptionExpired;
                            licNextStep = (int)Pkeyresult.GoToPayment;
                            break;
                        case LicenseTypeAlpha.Prepaid:
                            AlphaPreAuth = true;
                            licState = (int)AlpLicStatus.ActivationKeyExpired;
                            licNextStep = (int)Pkeyresult.GoToPayment;
                            break;
                        case LicenseTypeAlpha.Invalid:
                        case LicenseTypeAlpha.Unknown:
                        default:
                            licState = (int)AlpLicStatus.ActivationKeyExpired;
                            licNextStep = (int)Pkeyresult.EnterSerialKey;
                            break;
                    }
                }
                else
                {
                    // Paid types store CreationDate as the activation epoch and clear the disabled
                    // epoch. Trials and unrecognised types zero both values.
                    switch (lic)
                    {
                        case LicenseTypeAlpha.Renewal:
                            PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseActivate, $"{licLogic.GetCurrentLicense().CreationDate}");
                            PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseDisabled, "0");
                            licCode = License.Activated;
                            licState = (int)AlpLicStatus.Renew;
                            licNextStep = (int)Pkeyresult.IAT;
                            break;
                        case LicenseTypeAlpha.Prepaid:
                            PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseActivate, $"{licLogic.GetCurrentLicense().CreationDate}");
                            PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseDisabled, "0");
                            AlphaPreAuth = true;
                            licCode = License.Activated;
                            licState = (int)AlpLicStatus.Active;
                            licNextStep = (int)Pkeyresult.IAT;
                            break;
                        case LicenseTypeAlpha.ActivatedTrial:
                        case LicenseTypeAlpha.AvailableTrial:
                            PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseActivate, "0");
                            PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseDisabled, "0");
                            // Both trial types map to License.Trial in state Active, with the
                            // serial-key step next.
                            licCode = License.Trial;
                            licState = (int)AlpLicStatus.Active;
                            licNextStep = (int)Pkeyresult.EnterSerialKey;
                            break;
                        case LicenseTypeAlpha.Invalid:
                        case LicenseTypeAlpha.Unknown:
                        default:
                            PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseActivate, "0");
                            PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(IPMConfig.epochAtLicenseDisabled, "0");
                            // Invalid, Unknown and unlisted types return Message, the same as the
                            // starting value, with state NoKey.
                            licCode = License.Message;
                            licState = (int)AlpLicStatus.NoKey;
                            licNextStep = (int)Pkeyresult.EnterSerialKey;
                            break;
                    }
                }
                // Prefers the container id and falls back to the wallet key when the id is null,
                // empty or whitespace.
                alpContainerId = !string.IsNullOrWhiteSpace(GetContainerID()) ? GetContainerID() : GetActivationCode();
                // Values below are stored as strings, with null written as "". For example
                // daysExpired -3 is written as "-3", and licState and licNextStep as their integer
                // enum values.
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_atlic", alpContainerId ?? "");
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_atlex", $"{daysExpired}");
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_atlst", $"{licState}");
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_tos", $"{licNextStep}");
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_atlt", $"{licTypeOption}");
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("p_acp", licensePurchaseURL ?? "");
                // Stores the licence type text under the same key the activation methods write.
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_atalt, lic.String());

                // Writes the key to both the registry and the configuration only when it is
                // present, so an empty key leaves the earlier stored value in place.
                if (!string.IsNullOrWhiteSpace(alpActivationKey))
                {
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue("ActivationKey", alpActivationKey ?? "");
                    PrivacyCore.PrivacyCore.Instance.ConfigHelper.UpdateValueByKey(PrivacyCore.Models.Constants.ConfigKey.ActivationKey, alpActivationKey);
                }
            }
            catch (Exception ex)
            {
                // licCode keeps whatever it held when the failure occurred. An exception in the
                // later registry writes therefore still returns the classified code.
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "GetCurrentLicense");
            }

            return licCode;
        }

        /// <summary>
        /// Unlike GetCurrentLicense, this can clear AlphaPreAuth: any non-Prepaid type, or a null
        /// licLogic, sets it false. An expired Prepaid licence still sets it true.
        /// </summary>
        public static void UpdateAlphaPreAuth()
        {
            try
            {
                ILicense license = licLogic?.GetCurrentLicense();
                if (license != null)
                {
                    AlphaPreAuth = (license.LicenseType == LicenseTypeAlpha.Prepaid);
                }
                else
                {
                    AlphaPreAuth = false;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "UpdateAlphaPreAuth");
            }
        }

        /// <summary>
        /// Parses the string form of GetActiveLicenses as JSON and collects each element's
        /// lic_schema as a string, skipping null elements and elements without that field. On any
        /// failure, including a null crossProductLicensing, it returns the names gathered so far,
        /// so the result is never null.
        /// </summary>
        public static string[] GetAllProductSchema()
        {
            List<string> prodNames = new List<string>();
            try
            {
                dynamic response = JsonConvert.DeserializeObject(crossProductLicensing.GetActiveLicenses().ToString());
                if (response != null)
                {
                    foreach (var data in response)
                    {
                        if (data != null && data["lic_schema"] != null)
                        {
                            prodNames.Add(Convert.ToString(data["lic_schema"]));
                        }
                    }
                }
                return prodNames.ToArray();
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "GetAllProductSchema");
                return prodNames.ToArray();
            }
        }

        /// <summary>
        /// Marks migration as done for an unexpired Renewal or Prepaid licence. When that fails and
        /// elecKeyPremiumActivated is false, it also marks migration for either trial type,
        /// whatever its expiry. Marking sets atalphmgr to "true", p_alp to "1" and AlphaMigrated,
        /// and nothing here clears them. For example, an expired Prepaid licence changes nothing
        /// whatever the argument, because Prepaid is not a trial type.
        /// </summary>
        public static void RefreshIfActivatedBefore(bool elecKeyPremiumActivated)
        {
            try
            {
                LicenseTypeAlpha lic = licLogic.GetCurrentLicense().LicenseType;
                // Activated from Activation Key
                bool isAlphaStateActive = (lic == LicenseTypeAlpha.Renewal || lic == LicenseTypeAlpha.Prepaid) && !licLogic.GetCurrentLicense().Expired;
                if (!isAlphaStateActive && !elecKeyPremiumActivated)
                {
                    // Activated from Trial
                    if (lic == LicenseTypeAlpha.ActivatedTrial || lic == LicenseTypeAlpha.AvailableTrial)
                    {
                        isAlphaStateActive = true;
                        PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_alp, "1");
                    }
                }

                if (isAlphaStateActive)
                {
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.atalphmgr, "true");
                    PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_alp, "1");
                    AlphaMigrated = true;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "RefreshIfActivatedBefore");
            }
        }

        /// <summary>
        /// The same rounded day count that GetCurrentLicense stores as p_atlex, computed for any
        /// licence type. 0 signals a failure but is also a valid result on the last day.
        /// </summary>
        public static int GetTrialDaysLeft()
        {
            try
            {
                TimeSpan timeDiff = (EpochToLocal(licLogic.GetCurrentLicense().ExpirationDate) - DateTime.Now);
                return Convert.ToInt32(Math.Round(Convert.ToDouble(timeDiff.TotalDays)));
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "GetTrialDaysLeft");
                return 0;
            }
        }

        /// <summary>
        /// True only for an expired Renewal or Prepaid licence. Trials, Invalid, Unknown and a null
        /// licLogic all give false.
        /// </summary>
        public static bool PaidExpired()
        {
            try
            {
                LicenseTypeAlpha lic = licLogic.GetCurrentLicense().LicenseType;
                if (lic == LicenseTypeAlpha.Renewal || lic == LicenseTypeAlpha.Prepaid)
                {
                    if (licLogic.GetCurrentLicense().Expired)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "GetTrialDaysLeft");
                return false;
            }
        }

        public static string GetProductTitle()
        {
            try
            {
                // Returns SchemaId, the value GetCurrentLicense stores as p_acp. The ?. chain
                // yields null, not an empty string, when licLogic or the licence is null.
                return licLogic?.GetCurrentLicense()?.SchemaId;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "GetProductTitle");
                return string.Empty;
            }
        }

        public static DateTime GetActivationDate()
        {
            try
            {
                // EpochToLocal already returns DateTime.MinValue on an out-of-range value, so that
                // result can mean either a failed conversion or a null licLogic.
                return EpochToLocal(licLogic.GetCurrentLicense().CreationDate);
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "GetActivationDate");
                return DateTime.MinValue;
            }
        }

        public static string GetContainerID()
        {
            try
            {
                // The ?. chain returns null without throwing, so the catch only handles exceptions
                // raised inside the licence logic.
                return licLogic?.GetCurrentLicense()?.ContainerId;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "GetContainerID");
                return string.Empty;
            }
        }

        public static string GetActivationCode()
        {
            try
            {
                return licLogic?.GetCurrentLicense()?.WalletKey;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "GetActivationCode");
                return string.Empty;
            }
        }

        public static bool IsLicenseExpired()
        {
            try
            {
                // With licLogic null both sides compare against null: null != Invalid is true but
                // null == true is false, so the result is false.
                return (licLogic?.GetCurrentLicense()?.LicenseType != LicenseTypeAlpha.Invalid &&
                        licLogic?.GetCurrentLicense()?.Expired == true);
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "IsLicenseExpired");
                return false;
            }
        }

        public static long GetAlphaExpiryInMs()
        {
            try
            {
                long expiration = licLogic.GetCurrentLicense().ExpirationDate;
                // A value whose String() text has 10 characters is treated as seconds and scaled,
                // e.g. 1700000000 becomes 1700000000000. Any other length, such as 13 digits, is
                // returned unchanged.
                if (expiration.String().Length == 10)
                {
                    return expiration * 1000;
                }
                return expiration;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "GetAlphaExpiryInMs");
                return 0L;
            }
        }

        public static DateTime GetLicenseExpiryDate()
        {
            try
            {
                return EpochToLocal(licLogic.GetCurrentLicense().ExpirationDate);
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "GetLicenseExpiryDate");
                return DateTime.MinValue;
            }
        }

        public static bool IsLicenseAutoRenewal()
        {
            try
            {
                // Same test that GetCurrentLicense stores as p_atlt, returned here as a bool.
                return licLogic.GetCurrentLicense().BillingMode == BillingModeEnum.Automatic;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "IsLicenseAutoRenewal");
                return false;
            }
        }

        public static List<string> GetAttendedTrialAvailable()
        {
            try
            {
                // The debugTrial debug value overrides the list: "empty_alpha" yields no trials
                // and "dummy_alpha" a fixed test list.
                switch (PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetDebugKeyValue("debugTrial").LTString())
                {
                    case "empty_alpha":
                        return new List<string>();
                    case "dummy_alpha":
                        return new List<string>()
                        {
                            "velraren_antivirus1",
                            "midalin_antivirus1",
                            "velraren_antivirus2",
                            "midalin_antivirus2",
                            "antitrack1",
                            "velraren_antitrack1",
                            "midalin_antitrack1",
                            "midalin_antitrack2",
                            "velraren_antitrack2",
                            "antitrack2"
                        };
                    // Returns the licence logic's list, or null when Initialize has not run, since
                    // the ?. call does not throw.
                    default: return licLogic?.GetAvailableTrials();
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "GetAttendedTrialAvailable");
                return new List<string>();
            }
        }

        /// <summary>
        /// If AcceptTrial throws, nothing is written and false is returned. Otherwise the migration
        /// markers, container id and type are stored, and GetCurrentLicense runs last so every
        /// registry value matches the new licence.
        /// </summary>
        public static bool ActivateAttendedTrial(string attendedTrial)
        {
            try
            {
                licLogic.AcceptTrial(attendedTrial);
                AlphaMigrated = true;
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.atalphmgr, "true");
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_alp, "1");
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_atlic, GetContainerID());
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_atalt, licLogic?.GetCurrentLicense()?.LicenseType.String());
                GetCurrentLicense();
                return true;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "ActivateAttendedTrial");
                return false;
            }
        }

        public static bool ActivateUnattendedTrial()
        {
            try
            {
                // Same sequence as ActivateAttendedTrial, but the licence logic picks the trial
                // itself with no name given.
                licLogic.SwitchToTrial();
                AlphaMigrated = true;
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.atalphmgr, "true");
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_alp, "1");
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_atlic, GetContainerID());
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_atalt, licLogic?.GetCurrentLicense()?.LicenseType.String());
                GetCurrentLicense();
                return true;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "ActivateUnattendedTrial");
                return false;
            }
        }

        /// <summary>
        /// errorCode stays 0 unless the licence logic throws LilException, whose ErrorCode is then
        /// assigned to it. Any other exception returns false with 0.
        /// </summary>
        public static bool ActivateWalletKey(string walletKey, string containerID, string correlationID, out uint errorCode)
        {
            errorCode = 0;
            try
            {
                licLogic.InsertActivationCode(walletKey, containerID, correlationID, null);
                AlphaMigrated = true;
                // Runs right after insertion, so AlphaPreAuth can drop to false for a non-Prepaid
                // key before GetCurrentLicense refreshes the stored values.
                UpdateAlphaPreAuth();
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.atalphmgr, "true");
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_alp, "1");
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_atlic, GetContainerID());
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_atalt, licLogic?.GetCurrentLicense()?.LicenseType.String());
                GetCurrentLicense();
                return true;
            }
            catch (LilException err)
            {
                errorCode = err.ErrorCode;
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(err, "ActivateWalletKey - LilException");
                return false;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "ActivateWalletKey");
                return false;
            }
        }

        public static bool InstallAndActivate(string walletKey, string containerID, string correlationID, string requestId)
        {
            try
            {
                // Activation goes through cross-product licensing instead of the licence logic.
                crossProductLicensing.InstallAndActivate(walletKey, correlationID, containerID, requestId);
                // Afterwards only the container id and type are written here. GetCurrentLicense is
                // not called, so the other stored licence values change only on its next call.
                LicenseHelper.RefreshAlphaIfActivatedBefore();
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_atlic, GetContainerID());
                PrivacyCore.PrivacyCore.Instance.RegistryHelper.SaveHKCUKeyValue(AlphaConstants.p_atalt, licLogic?.GetCurrentLicense()?.LicenseType.String());
                return true;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex, "InstallAndActivate");
                return false;
            }
        }
    }
}
