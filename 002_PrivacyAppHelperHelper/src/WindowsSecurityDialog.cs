using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PrivacyAppHelper.Helper
{
    // Wrapper class for the Windows Security Dialog.

    public class WindowsSecurityDialog
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct CREDUI_INFO
        {
            public int cbSize;
            public IntPtr hwndParent;
            public string pszMessageText;
            public string pszCaptionText;
            public IntPtr hbmBanner;
        }

        [Flags]
        public enum CREDUI_FLAGS : int
        {
            INCORRECT_PASSWORD = 0x1,
            DO_NOT_PERSIST = 0x2,
            REQUEST_ADMINISTRATOR = 0x4,
            EXCLUDE_CERTIFICATES = 0x8,
            REQUIRE_CERTIFICATE = 0x10,
            SHOW_SAVE_CHECK_BOX = 0x40,
            ALWAYS_SHOW_UI = 0x80,
            REQUIRE_SMARTCARD = 0x100,
            PASSWORD_ONLY_OK = 0x200,
            VALIDATE_USERNAME = 0x400,
            COMPLETE_USERNAME = 0x800,
            PERSIST = 0x1000,
            SERVER_CREDENTIAL = 0x4000,
            EXPECT_CONFIRMATION = 0x20000,
            GENERIC_CREDENTIALS = 0x40000,
            USERNAME_TARGET_CREDENTIALS = 0x80000,
            KEEP_USERNAME = 0x100000,
        }

        [DllImport("ole32.dll", EntryPoint = "CoTaskMemFree")]
        public static extern void CoTaskMemFree(IntPtr ptr);

        [DllImport("credui.dll", CharSet = CharSet.Auto)]
        private static extern bool CredUnPackAuthenticationBuffer(int dwFlags, IntPtr pAuthBuffer, uint cbAuthBuffer, StringBuilder pszUserName, ref int pcchMaxUserName, StringBuilder pszDomainName, ref int pcchMaxDomainame, StringBuilder pszPassword, ref int pcchMaxPassword);

        [DllImport("credui.dll", CharSet = CharSet.Auto)]
        private static extern int CredUIPromptForWindowsCredentials(ref CREDUI_INFO uiInfo, int authError, ref uint authPackage, IntPtr InAuthBuffer, uint InAuthBufferSize, out IntPtr refOutAuthBuffer, out uint refOutAuthBufferSize, ref bool fSave, int flags);

        public string CaptionText { get; set; }

        public string MessageText { get; set; }

        public bool ValidateUser()
        {
            int authError = 0;
            uint authPackage = 0;
            IntPtr authBuffer;
            uint authBufferSize;
            bool save = false;
            CREDUI_INFO info = new CREDUI_INFO();
            info.pszCaptionText = CaptionText;
            info.pszMessageText = MessageText;
            // cbSize must be set after the strings are assigned and before the call, since the API
            // checks the structure size.
            info.cbSize = Marshal.SizeOf(info);
            // The flags value 1 is passed straight to the prompt. A nonzero result such as cancel
            // ends the loop and returns false; each success that fails to unpack prompts again.
            while (CredUIPromptForWindowsCredentials(
                ref info,
                authError,
                ref authPackage,
                IntPtr.Zero,
                0,
                out authBuffer,
                out authBufferSize,
                ref save,
                1) == 0)
            {
                // Each field has room for 100 characters; longer values make the unpack fail,
                // which leads to a fresh prompt.
                StringBuilder userName = new StringBuilder(100);
                StringBuilder password = new StringBuilder(100);
                StringBuilder domain = new StringBuilder(100);
                int maxUserName = 100;
                int maxPassword = 100;
                int maxDomain = 100;
                if (CredUnPackAuthenticationBuffer(0, authBuffer, authBufferSize, userName, ref maxUserName, domain, ref maxDomain, password, ref maxPassword))
                {
                    // The buffer is freed just before the values are copied into Generic.
                    CoTaskMemFree(authBuffer);
                    // The plain password is kept in a static string on Generic for later use by
                    // other code.
                    Generic.UserName = userName.ToString();
                    Generic.Password = password.ToString();
                    Generic.Domain = domain.ToString();
                    return true;
                }
                // A failed unpack leads to a fresh prompt, which returns a new buffer.
                CoTaskMemFree(authBuffer);
            }
            return false;
        }
    }
}
