// Stand-in for lilNET's licence logic, cross-product licensing and account objects. There is no
// licence backend: no licence is held, no trial is offered, every activation fails with a LilException.
using System.Collections.Generic;

namespace lilNET
{
    public class LicenseLogic : ILicenseLogic
    {
        private const uint KeyNotFound = 101;

        private readonly ILicense none = new NoLicense();

        public LicenseLogic(ILicenseLogicSettings settings, ILicenseLogicCallbacks callbacks, IValueStorageCallbacks storage, IEventRouting routing)
        {
        }

        public ILicense GetCurrentLicense() => none;
        public void UpdateCurrentLicense() { }
        public List<string> GetAvailableTrials() => new List<string>();
        public void AcceptTrial(string trial) => throw Refused();
        public void SwitchToTrial() => throw Refused();
        public void InsertActivationCode(string walletKey, string containerId, string correlationId, string requestId) => throw Refused();

        internal static LilException Refused() => new LilException(KeyNotFound, "The licence server knows no such key or trial.");

        private class NoLicense : ILicense
        {
            public LicenseTypeAlpha LicenseType => LicenseTypeAlpha.Invalid;
            public bool Expired => false;
            public long ExpirationDate => 0;
            public long CreationDate => 0;
            public string SchemaId => "";
            public string WalletKey => "";
            public string ContainerId => "";
            public BillingModeEnum BillingMode => BillingModeEnum.None;
        }
    }

    public class CrossProductLicensing : ICrossProductLicensing
    {
        public CrossProductLicensing(CrossProductLicensingSettings settings, CrossProductLicensingCallbacks callbacks, IEventRouting routing)
        {
        }

        public void InstallAndActivate(string walletKey, string correlationId, string containerId, string requestId) => throw LicenseLogic.Refused();
        public object GetActiveLicenses() => "[]";
    }

    public class Account : IAccount
    {
        public Account(IAccountSettings settings, IAccountCallbacks callbacks, IEventRouting routing)
        {
        }
    }
}
