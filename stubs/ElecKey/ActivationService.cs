// Stand-in for ElecKey's activation web-service client (Ekasrv.ActivationService and its
// GetProductStatus answer). No licence server is reached: every key is "not found" (error 101).
namespace Ekasrv
{
    public class ActivationService
    {
        private const int KeyNotFound = 101;

        protected int m_nErrCode;
        protected string m_strErrStr = "";

        public int ErrCode => m_nErrCode;
        public string ErrStr => m_strErrStr;
        public int ActivationMode { get; protected set; }
        public string RegIDTran { get; protected set; } = "";
        public string LicenseKey { get; protected set; } = "";
        public int LicUpgradeID { get; protected set; }

        protected void InitResProp()
        {
            m_nErrCode = 0;
            m_strErrStr = "";
        }

        public bool GetStatus(string activationKey) => NotFound();
        public bool ActivateLicense(string activationKey, string registrationId) => NotFound();
        public bool ReactivateLicense(string activationKey, string licKeyTran, string registrationId) => NotFound();
        public bool DeactivateLicense(string activationKey, string licKeyTran) => NotFound();
        public bool ConfirmDestroyCode(string activationKey, string destroyCode) => NotFound();
        public bool CheckUserID(string activationKey, string userId) => NotFound();

        public Server.GetProductStatusRes GetProductStatus(string activationKey)
        {
            NotFound();
            return new Server.GetProductStatusRes { ErrorCode = KeyNotFound };
        }

        private bool NotFound()
        {
            m_nErrCode = KeyNotFound;
            m_strErrStr = "Activation key not found.";
            return false;
        }
    }
}

namespace Ekasrv.Server
{
    public class GetProductStatusRes
    {
        public int ErrorCode { get; set; }
        public string ProductTitle { get; set; } = "";
    }
}
