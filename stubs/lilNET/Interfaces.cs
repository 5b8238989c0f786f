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
    }

    public interface IAccountSettings
    {
    }

    public interface ILicenseLogicCallbacks
    {
    }

    public interface IValueStorageCallbacks
    {
    }

    public interface IAccountCallbacks
    {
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
        void InsertActivationCode(string walletKey, string containerId, string correlationId, string requestId);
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
