// Stand-in for ElecKey's KeyCheck class (the local licence key check behind the Ekc DLLs).
// It opens and reads a machine registration, but no licence key is ever installed: it always refuses.
using System;

namespace Ekc
{
    public class KeyCheck
    {
        public KeyCheck(uint keyId, int programId, int reserved1, int reserved2, string productKey, string appPath)
        {
            RegistrationID = Environment.MachineName;
        }

        public int ErrCode { get; private set; }
        public string ErrStr { get; private set; } = "";
        public string RegistrationID { get; private set; }
        public string LicKeyTran { get; private set; } = "";
        public string DestroyCode { get; private set; } = "";
        public int LicUpgradeID { get; private set; }
        public uint UserID { get; private set; }

        public bool OpenKeySrv(int mode) => true;
        public void CloseKeySrv(int mode) { }
        public bool InitLicKey() => true;
        public bool IsRegistered() => false;
        public bool PutLicKey(string licenseKey, int licUpgradeId) => Refuse();
        public bool GetKeyProperties() => Refuse();
        public bool TransferLicense(string regIdTran) => Refuse();
        public bool DestroyLicense() => Refuse();

        private bool Refuse()
        {
            ErrCode = 101;
            ErrStr = "No licence key is installed.";
            return false;
        }
    }
}
