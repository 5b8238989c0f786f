using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace UninstallTrackOfDriversAndFiles.Helper
{
    public class WindowsSecurityDialog
    {
        [Flags]
        public enum CREDUI_FLAGS : int
        {
            /// <summary>The password is incorrect</summary>
            INCORRECT_PASSWORD = 0x1,
            /// <summary>The credentials should not be saved</summary>
            DO_NOT_PERSIST = 0x2,
            /// <summary>
            /// The dialog only displays administrator accounts
            /// </summary>
            REQUEST_ADMINISTRATOR = 0x4,
            /// <summary>
            /// Certificates are not included in the dialog
            /// </summary>
            EXCLUDE_CERTIFICATES = 0x8,
            /// <summary>
            /// Only certificates are displayed in the dialog
            /// </summary>
            REQUIRE_CERTIFICATE = 0x10,
            /// <summary>
            /// Shows the "save" check box in the dialog
            /// </summary>
            SHOW_SAVE_CHECK_BOX = 0x40,
            /// <summary>
            /// Always display the prompt, even if the credentials
            /// being requested were already saved
            /// </summary>
            ALWAYS_SHOW_UI = 0x80,
            /// <summary>
            /// Only smart card certificates are displayed
            /// </summary>
            REQUIRE_SMARTCARD = 0x100,
            /// <summary>
            /// Password is the only type of credential accepted
            /// </summary>
            PASSWORD_ONLY_OK = 0x200,
            /// <summary>
            /// Validates the format of the user name entered into the dialog
            /// </summary>
            VALIDATE_USERNAME = 0x400,
            /// <summary>
            /// Completes the user name with the target domain
            /// </summary>
            COMPLETE_USERNAME = 0x800,
            /// <summary>
            /// Saves the credentials without displaying the "save" check box
            /// </summary>
            PERSIST = 0x1000,
            /// <summary>
            /// The credential is a server credential
            /// </summary>
            SERVER_CREDENTIAL = 0x4000,
            /// <summary>
            /// The caller confirms the credentials before they are stored
            /// </summary>
            EXPECT_CONFIRMATION = 0x20000,
            /// <summary>
            /// The credentials are generic credentials
            /// </summary>
            GENERIC_CREDENTIALS = 0x40000,
            /// <summary>
            /// The target name is a user name
            /// </summary>
            USERNAME_TARGET_CREDENTIALS = 0x80000,
            /// <summary>
            /// The user name cannot be changed in the dialog
            /// </summary>
            KEEP_USERNAME = 0x100000
        }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        struct CREDUI_INFO
        {
            public int cbSize;
            public IntPtr hwndParent;
            public string pszMessageText;
            public string pszCaptionText;
            public IntPtr hbmBanner;
        }

        #region Properties

        public string CaptionText { get; set; }
        public string MessageText { get; set; }

        #endregion

        #region Marshalled Items
        /// <summary>
        /// Deallocates a memory block allocated by the system.
        /// </summary>
        [DllImport("ole32.dll")]
        public extern static void CoTaskMemFree(IntPtr ptr);

        /// <summary>
        /// Unpacks the user name, domain and password from an authentication buffer.
        /// </summary>
        [DllImport("credui.dll", CharSet = CharSet.Auto)]
        private static extern bool CredUnPackAuthenticationBuffer(int dwFlags, IntPtr pAuthBuffer, uint cbAuthBuffer,
            StringBuilder pszUserName, ref int pcchMaxUserName, StringBuilder pszDomainName, ref int pcchMaxDomainame,
            StringBuilder pszPassword, ref int pcchMaxPassword);

        /// <summary>
        /// Create and display a credential prompt with support for groups of
        /// Windows credential - SSPI and SmartCard.
        /// </summary>
        [DllImport("credui.dll", CharSet = CharSet.Auto)]
        private static extern int CredUIPromptForWindowsCredentials(
            ref CREDUI_INFO uiInfo,
            int authError,
            ref uint authPackage,
            IntPtr InAuthBuffer,
            uint InAuthBufferSize,
            out IntPtr refOutAuthBuffer,
            out uint refOutAuthBufferSize,
            ref bool fSave,
            int flags);
        #endregion

        public bool ValidateUser()
        {
            var creduiInfo = new CREDUI_INFO
            {
                pszCaptionText = CaptionText,
                pszMessageText = MessageText
            };
            creduiInfo.cbSize = Marshal.SizeOf(creduiInfo);
            uint authPackage = 0;
            IntPtr outCredBuffer;
            uint outCredSize;
            bool save = false;

            var authError = 0;

            int result;

            do
            {
                result = CredUIPromptForWindowsCredentials(
                    ref creduiInfo,
                    authError,
                    ref authPackage,
                    IntPtr.Zero,
                    0,
                    out outCredBuffer,
                    out outCredSize,
                    ref save,
                    1);

                var usernameBuf = new StringBuilder(100);
                var passwordBuf = new StringBuilder(100);
                var DomainBuf = new StringBuilder(100);

                var maxUserName = 100;
                var maxDomain = 100;
                var maxPassword = 100;
                if (result == 0)
                {
                    if (CredUnPackAuthenticationBuffer(0, outCredBuffer, outCredSize, usernameBuf, ref maxUserName,
                        DomainBuf, ref maxDomain, passwordBuf, ref maxPassword))
                    {
                        //free the buffer
                        CoTaskMemFree(outCredBuffer);

                        NetworkCredential credential = new NetworkCredential
                        {
                            UserName = usernameBuf.ToString(),
                            Password = passwordBuf.ToString(),
                            Domain = DomainBuf.ToString(),
                        };

                        RunBatch runBatch = new RunBatch();
                        runBatch.RunBatchForUser(credential.UserName, credential.Password);

                        return true;
                    }
                    // A failed unpack leads to a fresh prompt, which returns a new buffer.
                    CoTaskMemFree(outCredBuffer);
                }
                else
                {
                    return false;
                }
            } while (true);
        }
    }
}
