/*
 * Decides whether a file carries an acceptable Authenticode signature by asking wintrust.dll to
 * verify each of the file's signatures. It then reads the leaf certificate of every signer, keeps
 * only certificates that pass X509Certificate2.Verify, and matches their parsed issuer and subject
 * names against configured allow lists. CheckDigitalCertificateValidity is the public entry point
 * and calls GetDigitalCertificates. That method builds the native WINTRUST structures in unmanaged
 * memory, drives the WinVerifyTrust verify and close calls, and hands each distinguished name to
 * GetSubjectAttributes. GetSubjectAttributes splits a name with SplitDistinguishedName and picks
 * single attributes with GetAttributeValue. Errors are logged and turn into an empty list or a
 * false result rather than being thrown.
 */
using PrivacyCore.Models;
using static PrivacyCore.Models.Constants;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography.X509Certificates;

namespace PrivacyCore.Helper
{
    /// <summary>
    /// Holds the Generic instance only to ask whether signature checking is switched on; all native
    /// state is allocated and released inside a single GetDigitalCertificates call, so nothing is
    /// shared between calls.
    /// </summary>
    public class DigitalCertificateHelper
    {
        /// <summary>
        /// Supplied by the constructor; CheckDigitalCertificateValidity dereferences it without a
        /// null check, so it must be set before validation is called.
        /// </summary>
        private Generic Generic;
        /// <summary>
        /// Managed mirrors of native wintrust and crypt structures. Sequential layout keeps fields
        /// in declaration order so StructureToPtr and PtrToStructure match the native memory
        /// layout, and a field added, removed or reordered would shift every later offset. This one
        /// names the file that WinVerifyTrust checks.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_FILE_INFO
        {
            internal Int32 cbStruct;
            internal IntPtr pcwszFilePath;
            internal IntPtr hFile;
            internal IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Main WinVerifyTrust argument; dwStateAction and hWVTStateData carry the state handle
        /// between the verify call and the close call, and pSignatureSettings selects which
        /// signature of the file is checked.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            internal Int32 cbStruct;
            internal IntPtr pPolicyCallbackData;
            internal IntPtr pSIPClientData;
            internal Int32 dwUIChoice;
            internal Int32 fdwRevocationChecks;
            internal Int32 dwUnionChoice;
            internal IntPtr pFile;
            internal Int32 dwStateAction;
            internal IntPtr hWVTStateData;
            internal IntPtr pwszURLReference;
            internal Int32 dwProvFlags;
            internal Int32 dwUIContext;
            internal IntPtr pSignatureSettings;
        }

        /// <summary>
        /// Used twice: once with WSS_GET_SECONDARY_SIG_COUNT so the native call writes
        /// cSecondarySigs back, then with WSS_VERIFY_SPECIFIC and dwIndex to pick one signature per
        /// call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_SIGNATURE_SETTINGS
        {
            internal int cbStruct;
            internal int dwIndex;
            internal int dwFlags;
            internal int cSecondarySigs;
            internal int dwVerifiedSigIndex;

            internal IntPtr pCryptoPolicy;
        }

        /// <summary>
        /// Length-plus-pointer blob; cbData is the byte count behind pbData.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CRYPT_INTEGER_BLOB
        {
            internal Int32 cbData;
            internal IntPtr pbData;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CRYPT_ALGORITHM_IDENTIFIER
        {
            internal IntPtr pszObjId;
            internal CRYPT_INTEGER_BLOB Parameters;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CRYPT_ATTRIBUTES
        {
            internal Int32 cAttr;
            internal IntPtr rgAttr;
        }

        /// <summary>
        /// Native signer description, read from CRYPT_PROVIDER_SGNR.psSigner; it nests the blob,
        /// algorithm and attribute structs above by value, so their layouts must match as well.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CMSG_SIGNER_INFO
        {
            internal Int32 dwVersion;
            internal CRYPT_INTEGER_BLOB Issuer;
            internal CRYPT_INTEGER_BLOB SerialNumber;
            internal CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;
            internal CRYPT_ALGORITHM_IDENTIFIER HashEncryptionAlgorithm;
            internal CRYPT_INTEGER_BLOB EncryptedHash;
            internal CRYPT_ATTRIBUTES AuthAttrs;
            internal CRYPT_ATTRIBUTES UnauthAttrs;
        }

        /// <summary>
        /// Provider state returned by WTHelperProvDataFromStateData; only csSigners is read, but
        /// every preceding field must keep its native size for that offset to be right. Boolean
        /// fields marshal as 4-byte Win32 BOOL by default, which matches the native type.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CRYPT_PROVIDER_DATA
        {
            public Int32 cbStruct;
            public IntPtr pWintrustData;
            public Boolean fOpenedFile;
            public IntPtr hWndParent;
            public IntPtr pgActionID;
            public IntPtr hProv;
            public Int32 dwError;
            public Int32 dwRegSecuritySettings;
            public Int32 dwRegPolicySettings;
            public IntPtr psPfns;
            public Int32 cdwTrustStepErrors;
            public IntPtr padwTrustStepErrors;
            public Int32 chStores;
            public IntPtr pahStores;
            public Int32 dwEncoding;
            public IntPtr hMsg;
            public Int32 csSigners;
            public IntPtr pasSigners;
            public Int32 csProvPrivData;
            public IntPtr pasProvPrivData;
            public Int32 dwSubjectChoice;
            public IntPtr pPDSip;
            public IntPtr pszUsageOID;
            public Boolean fRecallWithState;
            public System.Runtime.InteropServices.ComTypes.FILETIME sftSystemTime;
            public IntPtr pszCTLSignerUsageOID;
            public Int32 dwProvFlags;
            public Int32 dwFinalError;
            public IntPtr pRequestUsage;
            public Int32 dwTrustPubSettings;
            public Int32 dwUIStateFlags;
        }

        /// <summary>
        /// One signer from the provider state; its psSigner points at a CMSG_SIGNER_INFO and its
        /// chain is read through WTHelperGetProvCertFromChain.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CRYPT_PROVIDER_SGNR
        {
            public Int32 cbStruct;
            public System.Runtime.InteropServices.ComTypes.FILETIME sftVerifyAsOf;
            public Int32 csCertChain;
            public IntPtr pasCertChain;
            public Int32 dwSignerType;
            public IntPtr psSigner;
            public Int32 dwError;
            public Int32 csCounterSigners;
            public IntPtr pasCounterSigners;
            public IntPtr pChainContext;
        }

        /// <summary>
        /// One certificate in a signer's chain; pCert is the native certificate context handed to
        /// X509Certificate2, and cbStruct is checked before the entry is used.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CRYPT_PROVIDER_CERT
        {
            public Int32 cbStruct;
            public IntPtr pCert;
            public Boolean fCommercial;
            public Boolean fTrustedRoot;
            public Boolean fSelfSigned;
            public Boolean fTestCert;
            public Int32 dwRevokedReason;
            public Int32 dwConfidence;
            public Int32 dwError;
            public IntPtr pTrustListContext;
            public Boolean fTrustListSignerCert;
            public IntPtr pCtlContext;
            public Int32 dwCtlError;
            public Boolean fIsCyclic;
            public IntPtr pChainElement;
        }

        /// <summary>
        /// Returns 0 on success and an error code otherwise; with a state action it also opens or
        /// closes the state behind hWVTStateData.
        /// </summary>
        [DllImport("wintrust.dll", PreserveSig = true, SetLastError = false)]
        private static extern int WinVerifyTrust(
            IntPtr hWind,
            IntPtr pgActionID,
            IntPtr pWVTData
        );

        /// <summary>
        /// Turns the hWVTStateData handle from a successful verify call into a pointer to
        /// CRYPT_PROVIDER_DATA, which stays valid only until the close call.
        /// </summary>
        [DllImport("wintrust.dll", PreserveSig = true, SetLastError = false)]
        private static extern IntPtr WTHelperProvDataFromStateData(
            IntPtr hStateData);

        /// <summary>
        /// Returns the signer at idxSigner; the counter-signer arguments are passed as false and 0,
        /// so only primary signers are read.
        /// </summary>
        [DllImport("wintrust.dll", PreserveSig = true, SetLastError = false)]
        private static extern IntPtr WTHelperGetProvSignerFromChain(
            IntPtr pProvData,
            Int32 idxSigner,
            bool fCounterSigner,
            Int32 idxCounterSigner);

        /// <summary>
        /// Index 0 of a signer's chain is the signing certificate itself.
        /// </summary>
        [DllImport("wintrust.dll", PreserveSig = true, SetLastError = false)]
        private static extern IntPtr WTHelperGetProvCertFromChain(
            IntPtr pSgnr,
            Int32 idxCert);

        private const int SGNR_TYPE_TIMESTAMP = 0x00000010;

        private const int WTD_UI_NONE = 2;
        private const int WTD_CHOICE_FILE = 1;

        /// <summary>
        /// Revocation is not checked, because fdwRevocationChecks is set to WTD_REVOKE_NONE below.
        /// </summary>
        private const int WTD_REVOKE_NONE = 0x00000000;
        private const int WTD_REVOKE_WHOLECHAIN = 0x00000001;

        /// <summary>
        /// IGNORE makes a one-shot call that keeps no state; VERIFY keeps state in hWVTStateData,
        /// and it must be released by a later call with CLOSE.
        /// </summary>
        private const int WTD_STATEACTION_IGNORE = 0x00000000;
        private const int WTD_STATEACTION_VERIFY = 0x00000001;
        private const int WTD_STATEACTION_CLOSE = 0x00000002;

        private const Int32 WTD_REVOCATION_CHECK_NONE = 0x00000010;
        private const Int32 WTD_REVOCATION_CHECK_CHAIN = 0x00000040;
        private const Int32 WTD_UICONTEXT_EXECUTE = 0x00000000;

        /// <summary>
        /// Signature-settings flags: VERIFY_SPECIFIC checks the signature at dwIndex, and
        /// GET_SECONDARY_SIG_COUNT asks for the number of extra signatures.
        /// </summary>
        private const int WSS_VERIFY_SPECIFIC = 0x1;

        private const int WSS_GET_SECONDARY_SIG_COUNT = 0x2;


        /// <summary>
        /// The generic instance is kept and later queried for whether certificate verification is
        /// required.
        /// </summary>
        public DigitalCertificateHelper(Generic generic)
        {
            Generic = generic;
        }

        /// <summary>
        /// Returns false for a missing file, a file without matching signatures, or any exception.
        /// It returns true without inspecting signatures when verification is switched off, and
        /// true as soon as one certificate matches.
        /// </summary>
        public Boolean CheckDigitalCertificateValidity(String filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    // The verification switch is tested only after the existence check, so a
                    // missing file yields false even when verification is off.
                    if (!Generic.IsDigitalCertificateVerificationRequired())
                        return true;
                    var result = GetDigitalCertificates(filePath);
                    // The null-conditional compare is false for both a null list and an empty
                    // list, so neither reaches the loop.
                    if (result?.Count >= 1)
                    {
                        foreach (var cert in result)
                        {
                            try
                            {
                                // Issuer and Subject are the parsed name objects from
                                // GetSubjectAttributes; their CN or O values may still be null
                                // when the name lacks that attribute.
                                if (cert.Issuer != null && cert.Subject != null)
                                {
                                    var Isn = DigitalCertificateConfig.ValidIssuerCommonNames.Contains(cert.Issuer.CN, StringComparer.OrdinalIgnoreCase);
                                    var Ssn = DigitalCertificateConfig.ValidSubjectCommonNames.Contains(cert.Subject.CN, StringComparer.OrdinalIgnoreCase);
                                    var Io = DigitalCertificateConfig.ValidIssuerOrganizations.Contains(cert.Issuer.O, StringComparer.OrdinalIgnoreCase);
                                    var So = DigitalCertificateConfig.ValidSubjectOrganizations.Contains(cert.Subject.O, StringComparer.OrdinalIgnoreCase);
                                    // A certificate passes when both common names are listed or
                                    // when both organizations are listed; for example, issuer CN
                                    // and subject CN allowed but the subject O unlisted still
                                    // passes, while an allowed issuer CN alone with an allowed
                                    // subject O does not.
                                    if ((Isn && Ssn) ||
                                        (Io && So))
                                        return true;
                                }
                            }
                            catch (Exception ex)
                            {
                                PrivacyCore.Instance.LogHelper?.Logger?.Error(ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance.LogHelper?.Logger?.Error(ex);
            }
            // Reached for every path that found no match, including logged exceptions.
            return false;
        }

        /// <summary>
        /// Returns the verified leaf certificates of all signers across all signatures of the file,
        /// or an empty list when the file is unsigned, fails verification or an error occurs. Each
        /// AllocHGlobal is paired with a FreeHGlobal in a nested finally, so unmanaged memory is
        /// released on every exit path.
        /// </summary>
        private List<DigitalCertificateInfo> GetDigitalCertificates(String filePath)
        {
            List<DigitalCertificateInfo> result = new List<DigitalCertificateInfo>();
            try
            {
                var hWnd = IntPtr.Zero;
                // Action GUID for WinVerifyTrust, passed as a pointer to its 16 raw bytes in
                // unmanaged memory.
                var actionGUID = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
                var actionGUIDArray = actionGUID.ToByteArray();
                // On Windows, StringToHGlobalAuto produces a UTF-16 string, which matches the
                // wide-character path the native file info expects; it is freed in the outermost
                // finally.
                var SrcFilePtr = Marshal.StringToHGlobalAuto(filePath);
                try
                {
                    // cbStruct carries the marshalled size, as the native API expects each struct
                    // to state its own size.
                    var FileInfo = new WINTRUST_FILE_INFO
                    {
                        cbStruct = Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)),
                        pcwszFilePath = SrcFilePtr,
                        hFile = IntPtr.Zero,
                        pgKnownSubject = IntPtr.Zero
                    };

                    var FileInfoPtr = Marshal.AllocHGlobal(FileInfo.cbStruct);
                    try
                    {
                        // The last argument is false because the freshly allocated block holds no
                        // earlier structure that would need freeing.
                        Marshal.StructureToPtr(FileInfo, FileInfoPtr, false);

                        // First pass uses STATEACTION_IGNORE with no UI and no revocation check;
                        // it serves to test the whole file and, with signature settings, to learn
                        // the secondary signature count.
                        var trustData = new WINTRUST_DATA
                        {
                            cbStruct = Marshal.SizeOf(typeof(WINTRUST_DATA)),
                            pPolicyCallbackData = IntPtr.Zero,
                            pSIPClientData = IntPtr.Zero,
                            dwUIChoice = WTD_UI_NONE,
                            fdwRevocationChecks = WTD_REVOKE_NONE,
                            dwUnionChoice = WTD_CHOICE_FILE,
                            pFile = FileInfoPtr,
                            dwStateAction = WTD_STATEACTION_IGNORE,
                            hWVTStateData = IntPtr.Zero,
                            pwszURLReference = IntPtr.Zero,
                            dwProvFlags = SGNR_TYPE_TIMESTAMP,
                            dwUIContext = WTD_UICONTEXT_EXECUTE,
                            pSignatureSettings = IntPtr.Zero
                        };

                        var trustSignatureSettings = new WINTRUST_SIGNATURE_SETTINGS();
                        var IsWindows8_2OrGreater = Environment.OSVersion.Version > new Version(6, 2, 0, 0);
                        var trustSignatureSettingsPtr = IntPtr.Zero;
                        if (IsWindows8_2OrGreater)
                        {
                            trustSignatureSettings = new WINTRUST_SIGNATURE_SETTINGS
                            {
                                cbStruct = Marshal.SizeOf(typeof(WINTRUST_SIGNATURE_SETTINGS)),
                                dwIndex = 0,
                                dwFlags = WSS_GET_SECONDARY_SIG_COUNT,
                                cSecondarySigs = 0,
                                dwVerifiedSigIndex = 0,
                                pCryptoPolicy = IntPtr.Zero,
                            };
                            // The block is filled only after the null check below, and the same
                            // block is rewritten for every signature index.
                            trustSignatureSettingsPtr = Marshal.AllocHGlobal(trustSignatureSettings.cbStruct);
                        }
                        try
                        {
                            // Copies the settings into unmanaged memory and points trustData at
                            // them before trustData itself is marshalled, so the native call sees
                            // the settings.
                            if (trustSignatureSettingsPtr != IntPtr.Zero)
                            {
                                Marshal.StructureToPtr(trustSignatureSettings, trustSignatureSettingsPtr, false);
                                trustData.pSignatureSettings = trustSignatureSettingsPtr;
                            }

                            // The GUID bytes are copied once and reused for every WinVerifyTrust
                            // call, including the close calls.
                            var WVTActionvGUIDPtr = Marshal.AllocHGlobal(actionGUIDArray.Length);
                            try
                            {
                                Marshal.Copy(actionGUIDArray, 0, WVTActionvGUIDPtr, actionGUIDArray.Length);

                                // trustData is marshalled into this block before each call,
                                // because the native side reads and writes only the unmanaged
                                // copy.
                                var trustDataPtr = Marshal.AllocHGlobal(trustData.cbStruct);
                                try
                                {
                                    Marshal.StructureToPtr(trustData, trustDataPtr, false);

                                    // A nonzero status skips all per-signature work, leaving the
                                    // result list empty.
                                    var status = WinVerifyTrust(hWnd, WVTActionvGUIDPtr, trustDataPtr);

                                    if (status == 0)
                                    {
                                        // Reads back the settings so that cSecondarySigs reflects
                                        // what the first call wrote; without settings the default
                                        // struct keeps it at 0.
                                        if (trustSignatureSettingsPtr != IntPtr.Zero)
                                        {
                                            trustSignatureSettings = (WINTRUST_SIGNATURE_SETTINGS)Marshal.PtrToStructure(trustSignatureSettingsPtr, typeof(WINTRUST_SIGNATURE_SETTINGS));
                                        }

                                        // The primary signature plus the secondary ones: for
                                        // example, cSecondarySigs of 2 gives three passes, with
                                        // indexes 0, 1 and 2.
                                        var countSigs = trustSignatureSettings.cSecondarySigs + 1;

                                        for (var i = 0; i < countSigs; i++)
                                        {
                                            if (trustSignatureSettingsPtr != IntPtr.Zero)
                                            {
                                                // Selects signature i for this pass; the struct must
                                                // be re-marshalled because the native call reads
                                                // only the unmanaged copy.
                                                trustSignatureSettings.dwIndex = i;
                                                trustSignatureSettings.dwFlags = WSS_VERIFY_SPECIFIC;
                                                Marshal.StructureToPtr(trustSignatureSettings, trustSignatureSettingsPtr, false);
                                            }

                                            // VERIFY keeps provider state alive so signers and
                                            // certificates can be read after the call;
                                            // hWVTStateData is cleared so each pass starts with a
                                            // fresh handle.
                                            trustData.dwStateAction = WTD_STATEACTION_VERIFY;
                                            trustData.hWVTStateData = IntPtr.Zero;
                                            Marshal.StructureToPtr(trustData, trustDataPtr, false);
                                            // Every pass is followed by a close call in the
                                            // finally below, whether or not this verify call
                                            // succeeded.
                                            status = WinVerifyTrust(hWnd, WVTActionvGUIDPtr, trustDataPtr);

                                            try
                                            {
                                                if (status == 0)
                                                {
                                                    // Reading the block back picks up the hWVTStateData
                                                    // handle written by the native call; the finally
                                                    // below marshals this copy again, so the close call
                                                    // receives that handle.
                                                    trustData = (WINTRUST_DATA)Marshal.PtrToStructure(
                            trustDataPtr,
                                                        typeof(WINTRUST_DATA));

                                                    // Provider data is owned by the state handle and is
                                                    // read only before the close call.
                                                    IntPtr providerData = WTHelperProvDataFromStateData(trustData.hWVTStateData);

                                                    CRYPT_PROVIDER_DATA d = (CRYPT_PROVIDER_DATA)Marshal.PtrToStructure(providerData, typeof(CRYPT_PROVIDER_DATA));


                                                    IntPtr signerPtr;
                                                    CMSG_SIGNER_INFO signerInfo = new CMSG_SIGNER_INFO();
                                                    CRYPT_PROVIDER_SGNR signer = new CRYPT_PROVIDER_SGNR();

                                                    CRYPT_PROVIDER_CERT cert = new CRYPT_PROVIDER_CERT();

                                                    // Walks every primary signer recorded for the
                                                    // current signature, using csSigners from the
                                                    // provider data.
                                                    for (int signerIndex = 0;
                                                            signerIndex < d.csSigners;
                                                            signerIndex++)
                                                    {
                                                        // Index and counter-signer arguments select primary
                                                        // signer signerIndex and ignore counter-signatures.
                                                        signerPtr = WTHelperGetProvSignerFromChain(providerData, signerIndex, false, 0);
                                                        signer = (CRYPT_PROVIDER_SGNR)Marshal.PtrToStructure(
                                                            signerPtr,
                                                            typeof(CRYPT_PROVIDER_SGNR));

                                                        signerInfo = (CMSG_SIGNER_INFO)Marshal.PtrToStructure(
                                                            signer.psSigner,
                                                            typeof(CMSG_SIGNER_INFO));

                                                        // Takes the first certificate of the signer's chain,
                                                        // the signing certificate; a zero cbStruct marks an
                                                        // entry that is not read.
                                                        cert = (CRYPT_PROVIDER_CERT)Marshal.PtrToStructure(
                                                            WTHelperGetProvCertFromChain(signerPtr, 0),
                                                            typeof(CRYPT_PROVIDER_CERT));

                                                        if (cert.cbStruct > 0)
                                                        {
                                                            try
                                                            {
                                                                // X509Certificate2 is built from the native
                                                                // certificate context pointer, so it must be created
                                                                // before the close call releases the provider state.
                                                                var X509Certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(cert.pCert);
                                                                // Verify runs .NET chain validation on the
                                                                // certificate; certificates that fail are left out
                                                                // of the result, and errors for one certificate are
                                                                // logged without stopping the loop.
                                                                if (X509Certificate.Verify())
                                                                {
                                                                    DigitalCertificateInfo info = new DigitalCertificateInfo
                                                                    {
                                                                        NotBefore = X509Certificate.NotBefore,
                                                                        NotAfter = X509Certificate.NotAfter,
                                                                        FriendlyName = X509Certificate.FriendlyName,
                                                                        HasPrivateKey = X509Certificate.HasPrivateKey,
                                                                        Issuer = GetSubjectAttributes(X509Certificate.Issuer),
                                                                        Subject = GetSubjectAttributes(X509Certificate.Subject)
                                                                    };
                                                                    result.Add(info);
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            finally
                                            {
                                                // Closes the state opened by the verify call,
                                                // releasing the provider data and the certificate
                                                // contexts read from it.
                                                trustData.dwStateAction = WTD_STATEACTION_CLOSE;
                                                Marshal.StructureToPtr(trustData, trustDataPtr, false);
                                                status = WinVerifyTrust(hWnd, WVTActionvGUIDPtr, trustDataPtr);
                                            }

                                        }
                                    }
                                    else
                                    {

                                    }
                                }
                                finally
                                {
                                    // Freed after all verify and close calls are done, since each
                                    // call reads this block.
                                    Marshal.FreeHGlobal(trustDataPtr);
                                }
                            }
                            finally
                            {
                                Marshal.FreeHGlobal(WVTActionvGUIDPtr);
                            }
                        }
                        finally
                        {
                            if (trustSignatureSettingsPtr != IntPtr.Zero)
                            {
                                Marshal.FreeHGlobal(trustSignatureSettingsPtr);
                            }
                        }
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(FileInfoPtr);
                    }
                }
                catch (Exception ex)
                {
                    PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                }
                finally
                {
                    // The path string is freed last because the file info block, freed earlier,
                    // points into it.
                    Marshal.FreeHGlobal(SrcFilePtr);
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
            // Partial results gathered before an exception are still returned.
            return result;
        }

        /// <summary>
        /// Parses a distinguished name string into its CN, OU, C, L, O and S values. An empty or
        /// null name, or a parsing error, returns an empty CertificateSubject whose values are
        /// null.
        /// </summary>
        private CertificateSubject GetSubjectAttributes(String subject)
        {
            CertificateSubject result = new CertificateSubject();
            if (!string.IsNullOrEmpty(subject))
            {
                try
                {
                    // The split honours double quotes, so a quoted value such as O="A, B" stays in
                    // one part.
                    var parts = SplitDistinguishedName(subject);
                    try
                    {
                        // Joins fragments without '=' onto the part before them, so an unquoted
                        // comma inside a value is restored. For example, ["CN=A", " B", " O=C"]:
                        // at i=0 the check on " B" finds no '=' and parts[0] becomes "CN=A, B"; "
                        // O=C" has '=' and stops the scan.
                        for (int i = 0; i < parts.Length - 1; i++)
                        {
                            for (int j = i; j < parts.Length - 1; j++)
                            {
                                try
                                {
                                    // A fragment keeps its own slot after being appended; since it
                                    // has no '=', GetAttributeValue never matches it.
                                    if (!parts[j + 1].Contains("="))
                                    {
                                        parts[i] += "," + parts[j + 1];
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                    }
                    // Each attribute is the first part with that key; an attribute absent from the
                    // name is null.
                    result = new CertificateSubject
                    {
                        CN = GetAttributeValue(parts, "CN"),
                        OU = GetAttributeValue(parts, "OU"),
                        C = GetAttributeValue(parts, "C"),
                        L = GetAttributeValue(parts, "L"),
                        O = GetAttributeValue(parts, "O"),
                        S = GetAttributeValue(parts, "S")
                    };
                }
                catch (Exception ex)
                {
                    PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                }
            }
            return result;
        }

        /// <summary>
        /// Splits on commas outside double quotes and keeps the quotes and surrounding spaces in
        /// the parts; an input without commas yields one part, and a trailing comma yields an empty
        /// last part.
        /// </summary>
        private static String[] SplitDistinguishedName(String name)
        {
            var parts = new List<String>();
            var current = new System.Text.StringBuilder();
            var quoted = false;
            foreach (var c in name)
            {
                // The quote character is toggled and then still appended, because it falls through
                // to the else branch.
                if (c == '"')
                    quoted = !quoted;
                if (c == ',' && !quoted)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }
            // Adds the text after the last comma, so the result always has at least one element.
            parts.Add(current.ToString());
            return parts.ToArray();
        }

        /// <summary>
        /// Returns the value of the first part whose key matches exactly and case-sensitively, or
        /// null when no part matches or parts is null.
        /// </summary>
        private static String GetAttributeValue(String[] parts, String key)
        {
            // Including '=' in the prefix keeps keys that begin alike apart: "C=" does not match
            // "CN=US", and "O=" does not match "OU=Dev".
            var prefix = key + "=";
            // Leading spaces are trimmed because the split leaves the space after each comma, as
            // in " O=C".
            var part = parts?.Select(p => p.TrimStart()).FirstOrDefault(p => p.StartsWith(prefix, StringComparison.Ordinal));
            // Surrounding spaces and quotes are stripped, so O="A, B" gives A, B.
            return part?.Substring(prefix.Length).Trim(new[] { ' ', '"' });
        }
    }
}
