/*
 * Drives license activation, reactivation, upgrade, transfer and destruction by chaining a local
 * key object (KeyCheck) with the service methods inherited from ActivationService. Each public
 * method first calls the inherited InitResProp, then runs a fixed sequence in which a step runs
 * only when the one before it returned true. The method returns true only when the last step
 * succeeds. When a KeyCheck step fails, its ErrCode and ErrStr are copied into m_nErrCode and
 * m_strErrStr so callers read errors in one place; when an inherited service call fails, those
 * fields keep whatever that call left. Exceptions are logged through the PrivacyCore logger and
 * end in false.
 */
namespace Ekc
{
    using Ekasrv;
    using System;
    using System.Security.Cryptography;

    /// <summary>
    /// AutoActivation.cs : AutoActivation API-Wrapper
    /// </summary>
    public class AutoActivation : ActivationService
    {
        /// <summary>
        /// Returns the inherited GetStatus result for the key, so false can mean either a negative
        /// status or a caught exception.
        /// </summary>
        public Boolean GetActivationStatus(String strActivationKey)
        {
            try
            {
                InitResProp();

                return GetStatus(strActivationKey);
            }
            catch (Exception e)
            {
                // Logger may be null; the ?. operator then skips the log call and the method still
                // returns false.
                var logHelper = PrivacyCore.PrivacyCore.Instance.LogHelper;
                logHelper.Logger?.Error(e, "AutoActivation => GetActivationStatus");
                return false;
            }
        }

        /// <summary>
        /// Fresh activation: Kc.InitLicKey, then ActivateLicense with the key's RegistrationID,
        /// then Kc.PutLicKey with the inherited LicenseKey and LicUpgradeID, which are read only
        /// after ActivateLicense returned true.
        /// </summary>
        public Boolean AutoActivate(KeyCheck Kc, String strActivationKey)
        {
            try
            {
                InitResProp();

                if (Kc.InitLicKey() == true)
                {
                    // A false here copies nothing from Kc, so the error fields keep what
                    // ActivateLicense left.
                    if (ActivateLicense(strActivationKey, Kc.RegistrationID))
                    {
                        if (Kc.PutLicKey(LicenseKey, LicUpgradeID))
                            return true;
                        else
                        {
                            m_nErrCode = Kc.ErrCode;
                            m_strErrStr = Kc.ErrStr;
                        }
                    }
                }
                else
                {
                    m_nErrCode = Kc.ErrCode;
                    m_strErrStr = Kc.ErrStr;
                }
            }
            catch (Exception e)
            {
                var logHelper = PrivacyCore.PrivacyCore.Instance.LogHelper;
                logHelper.Logger?.Error(e, "AutoActivation => AutoActivate");
            }

            // Reached on every failure path and after a logged exception; exceptions do not set
            // the error fields here.
            return false;
        }

        /// <summary>
        /// Reactivation chain: InitLicKey, GetStatus, an activation mode check, GetKeyProperties,
        /// user ID check, TransferLicense, a second InitLicKey, ReactivateLicense and finally
        /// PutLicKey.
        /// </summary>
        public Boolean AutoReactivate(KeyCheck Kc, String strActivationKey)
        {
            try
            {
                InitResProp();

                if (Kc.InitLicKey() == true)
                {
                    if (GetStatus(strActivationKey))
                    {
                        // Only activation modes 4, 5 and 7 pass. Any other value ends in the
                        // message below and false. The mode is read only after GetStatus returned
                        // true.
                        if ((ActivationMode == 4) ||
                            (ActivationMode == 5) ||
                            (ActivationMode == 7))
                        {
                            if (Kc.GetKeyProperties())
                            {
                                // Kc.UserID is turned into text for the comparison. A mismatch
                                // here, like a false from GetStatus, returns false without setting
                                // any message in this method.
                                if (CheckUserID(strActivationKey, Kc.UserID.ToString()))
                                {
                                    // TransferLicense receives the inherited RegIDTran. The key is
                                    // then initialised again before its LicKeyTran and
                                    // RegistrationID are passed to ReactivateLicense.
                                    if (Kc.TransferLicense(RegIDTran))
                                    {
                                        if (Kc.InitLicKey())
                                        {
                                            if (ReactivateLicense(strActivationKey, Kc.LicKeyTran, Kc.RegistrationID))
                                            {
                                                if (Kc.PutLicKey(LicenseKey, LicUpgradeID))
                                                    return true;
                                                else
                                                {
                                                    m_nErrCode = Kc.ErrCode;
                                                    m_strErrStr = Kc.ErrStr;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            m_nErrCode = Kc.ErrCode;
                                            m_strErrStr = Kc.ErrStr;
                                        }
                                    }
                                    else
                                    {
                                        m_nErrCode = Kc.ErrCode;
                                        m_strErrStr = Kc.ErrStr;
                                    }
                                }
                            }
                            else
                            {
                                m_nErrCode = Kc.ErrCode;
                                m_strErrStr = Kc.ErrStr;
                            }
                        }
                        else
                        {
                            // Only the message is set; m_nErrCode is not written in this branch.
                            m_strErrStr = "Reactivation not allowed";
                        }
                    }
                }
                else
                {
                    m_nErrCode = Kc.ErrCode;
                    m_strErrStr = Kc.ErrStr;
                }
            }
            catch (Exception e)
            {
                var logHelper = PrivacyCore.PrivacyCore.Instance.LogHelper;
                logHelper.Logger?.Error(e, "AutoActivation => AutoReactivate");
            }

            return false;
        }

        /// <summary>
        /// After the key and status checks there are three outcomes. An unregistered key gets a
        /// fresh activation ending in "Activation Complete". A registered key in mode 7, or one
        /// whose upgrade ID differs, gets transfer plus reactivation ending in "Upgrade Complete".
        /// A registered key with a matching upgrade ID returns true with "License Complete" and
        /// makes no further calls.
        /// </summary>
        public Boolean AutoActivateUpgrade(KeyCheck Kc, String strActivationKey)
        {
            try
            {
                InitResProp();

                if (Kc.InitLicKey() == true)
                {
                    if (GetStatus(strActivationKey))
                    {
                        // IsRegistered picks the branch: true leads to the user ID and upgrade
                        // checks, false to the ActivateLicense call in the else-if below.
                        if (Kc.IsRegistered())
                        {
                            // A user ID mismatch falls through to the final false with no message
                            // set here.
                            if (CheckUserID(strActivationKey, Kc.UserID.ToString()))
                            {
                                // LicUpgradeID is the service value and Kc.LicUpgradeID the key's.
                                // Example: service 3, key 2, mode 4 takes the upgrade path;
                                // service 2, key 2, mode 4 goes to "License Complete"; mode 7
                                // always takes the upgrade path.
                                if (ActivationMode == 7 || LicUpgradeID != Kc.LicUpgradeID)
                                {
                                    if (Kc.TransferLicense(RegIDTran))
                                    {
                                        if (Kc.InitLicKey())
                                        {
                                            // A false from ReactivateLicense returns false with
                                            // the error fields as ReactivateLicense left them.
                                            if (ReactivateLicense(strActivationKey, Kc.LicKeyTran, Kc.RegistrationID))
                                            {
                                                if (Kc.PutLicKey(LicenseKey, LicUpgradeID))
                                                {
                                                    m_strErrStr = "Upgrade Complete";
                                                    return true;
                                                }
                                                else
                                                {
                                                    m_nErrCode = Kc.ErrCode;
                                                    m_strErrStr = Kc.ErrStr;

                                                    return (false);
                                                }
                                            }
                                            else
                                                return (false);
                                        }
                                        else
                                        {
                                            m_nErrCode = Kc.ErrCode;
                                            m_strErrStr = Kc.ErrStr;

                                            return (false);
                                        }
                                    }
                                    else
                                    {
                                        m_nErrCode = Kc.ErrCode;
                                        m_strErrStr = Kc.ErrStr;

                                        return (false);
                                    }
                                }
                                else
                                {
                                    // Nothing is transferred or reactivated; the code is cleared
                                    // and the call counts as success.
                                    m_nErrCode = 0;
                                    m_strErrStr = "License Complete";

                                    return (true);
                                }
                            }
                        }
                        else if (ActivateLicense(strActivationKey, Kc.RegistrationID))
                        {
                            if (Kc.PutLicKey(LicenseKey, LicUpgradeID))
                            {
                                m_strErrStr = "Activation Complete";
                                return true;
                            }
                            else
                            {
                                m_nErrCode = Kc.ErrCode;
                                m_strErrStr = Kc.ErrStr;
                            }
                        }
                    }
                }
                else
                {
                    m_nErrCode = Kc.ErrCode;
                    m_strErrStr = Kc.ErrStr;
                }
            }
            catch (Exception e)
            {
                var logHelper = PrivacyCore.PrivacyCore.Instance.LogHelper;
                logHelper.Logger?.Error(e, "AutoActivation => AutoActivateUpgrade");
            }

            return false;
        }

        /// <summary>
        /// Transfer out: only modes 4 and 5 pass, so mode 7, which AutoReactivate accepts, is
        /// refused here. After TransferLicense, the key's LicKeyTran goes to DeactivateLicense, and
        /// no InitLicKey or PutLicKey follows.
        /// </summary>
        public Boolean AutoTransfer(KeyCheck Kc, String strActivationKey)
        {
            try
            {
                InitResProp();

                if (Kc.InitLicKey() == true)
                {
                    if (GetStatus(strActivationKey))
                    {
                        if (ActivationMode == 4 || ActivationMode == 5)
                        {
                            if (Kc.GetKeyProperties())
                            {
                                if (CheckUserID(strActivationKey, Kc.UserID.ToString()))
                                {
                                    if (Kc.TransferLicense(RegIDTran))
                                    {
                                        // A false from DeactivateLicense returns false with the
                                        // fields as DeactivateLicense left them.
                                        if (DeactivateLicense(strActivationKey, Kc.LicKeyTran))
                                            return true;
                                    }
                                    else
                                    {
                                        m_nErrCode = Kc.ErrCode;
                                        m_strErrStr = Kc.ErrStr;
                                    }
                                }
                                else
                                {
                                    // Unlike AutoReactivate, a user ID mismatch sets a message
                                    // here.
                                    m_strErrStr = "User ID mismatch";
                                }
                            }
                            else
                            {
                                m_nErrCode = Kc.ErrCode;
                                m_strErrStr = Kc.ErrStr;
                            }
                        }
                        else
                        {
                            m_strErrStr = "Transfer not allowed";
                        }
                    }
                }
                else
                {
                    m_nErrCode = Kc.ErrCode;
                    m_strErrStr = Kc.ErrStr;
                }
            }
            catch (Exception e)
            {
                var logHelper = PrivacyCore.PrivacyCore.Instance.LogHelper;
                logHelper.Logger?.Error(e, "AutoActivation => AutoTransfer");
            }

            return false;
        }

        /// <summary>
        /// Skips InitLicKey and GetStatus and starts from the key's properties and user ID.
        /// Kc.DestroyLicense runs before ConfirmDestroyCode, and Kc.DestroyCode is read only after
        /// it returned true. A false confirmation still returns false.
        /// </summary>
        public Boolean AutoDestroy(KeyCheck Kc, String strActivationKey)
        {
            try
            {
                InitResProp();

                if (Kc.GetKeyProperties())
                {
                    if (CheckUserID(strActivationKey, Kc.UserID.ToString()))
                    {
                        if (Kc.DestroyLicense())
                        {
                            if (ConfirmDestroyCode(strActivationKey, Kc.DestroyCode))
                                return true;
                        }
                        else
                        {
                            m_nErrCode = Kc.ErrCode;
                            m_strErrStr = Kc.ErrStr;
                        }
                    }
                    else
                    {
                        m_strErrStr = "User ID mismatch";
                    }
                }
                else
                {
                    m_nErrCode = Kc.ErrCode;
                    m_strErrStr = Kc.ErrStr;
                }
            }
            catch (Exception e)
            {
                var logHelper = PrivacyCore.PrivacyCore.Instance.LogHelper;
                logHelper.Logger?.Error(e, "AutoActivation => AutoDestroy");
            }

            return false;
        }
    }
}
