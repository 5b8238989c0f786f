// Stand-in for the lilNET licence client ("Alpha" licensing): the interfaces, enums and exception
// that PrivacySDK's AlphaHelper and AlphaStructs use. No licence backend exists behind them.
using System;
using System.Collections.Generic;

namespace lilNET
{
    public enum LicenseTypeAlpha { Unknown, Invalid, AvailableTrial, ActivatedTrial, Renewal, Prepaid }

    public enum BillingModeEnum { None, Automatic }

    public class LilException : Exception
    {
        public LilException(uint errorCode, string message) : base(message) { ErrorCode = errorCode; }

        public uint ErrorCode { get; }
    }

    public interface ILicense
    {
        LicenseTypeAlpha LicenseType { get; }
        bool Expired { get; }
        long ExpirationDate { get; }
        long CreationDate { get; }
        string SchemaId { get; }
        string WalletKey { get; }
        string ContainerId { get; }
        BillingModeEnum BillingMode { get; }
    }

    public interface ILicenseLogicSettings
    {
        int GetInterfaceVersion();
        bool UseStageServers();
        string GetProductId();
        string GetSetupGuid();
        string GetSetupCookie();
        string GetAppVersion();
        string GetLicenseFilePath();
        string GetActiveProductRegistryKey();
        bool GetActiveProductUse32bitRegistry();
        string GetCountryCode();
    }

    public interface IAccountSettings
    {
        int GetInterfaceVersion();
        bool EnablePushNotifications();
    }

    public interface ILicenseLogicCallbacks
    {
        int GetInterfaceVersion();
        void LicenseChanged(ILicense oldLicense, ILicense newLicense);
    }

    public interface IValueStorageCallbacks
    {
        void StoreValue(string key, string val);
        string LoadValue(string key);
    }

    public interface IAccountCallbacks
    {
        void AccountChanged();
    }

    public abstract class CrossProductLicensingSettings
    {
        public abstract string GetProductId();
    }

    public class CrossProductLicensingCallbacks
    {
    }

    public interface ILicenseLogic
    {
        ILicense GetCurrentLicense();
        void UpdateCurrentLicense();
        List<string> GetAvailableTrials();
        void AcceptTrial(string trial);
        void SwitchToTrial();
        void InsertActivationCode(string walletKey, string containerId, string correlationId, string requestId = null);
    }

    public interface ICrossProductLicensing
    {
        void InstallAndActivate(string walletKey, string correlationId, string containerId, string requestId);
        object GetActiveLicenses();
    }

    public interface IAccount
    {
    }
}
