/*
 * COM-visible summary of a certificate: issuer and subject as CertificateSubject objects, the
 * validity window from NotBefore to NotAfter, the friendly name and whether a private key is
 * present.
 */
using System;
using System.Runtime.InteropServices;

namespace PrivacyCore.Models
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("A1F54637-2A6C-481B-A496-D35C559031DA")]
    public class DigitalCertificateInfo
    {
        public CertificateSubject Issuer { get; set; }
        public CertificateSubject Subject { get; set; }
        public DateTime NotBefore { get; set; }
        public DateTime NotAfter { get; set; }
        public string FriendlyName { get; set; }
        public bool HasPrivateKey { get; set; }        
    }
}
