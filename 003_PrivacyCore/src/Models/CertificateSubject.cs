using System.Runtime.InteropServices;

namespace PrivacyCore.Models
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("6F3B2A91-C4D8-4E57-A1B0-93D7E2F5C168")]
    public class CertificateSubject
    {
        public string CN { get; set; }
        public string OU { get; set; }
        public string C { get; set; }
        public string L { get; set; }
        public string O { get; set; }
        public string S { get; set; }
    }
}
