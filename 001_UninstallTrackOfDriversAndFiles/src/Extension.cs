using System;
using System.Runtime.InteropServices;
using System.Security;

namespace  UninstallTrackOfDriversAndFiles
{
    public static class Extension
    {
        public static SecureString ToSecureString(this string s)
        {
            SecureString secureString = new SecureString();

            foreach (char c in s)
                secureString.AppendChar(c);

            secureString.MakeReadOnly();

            return secureString;
        }
        public static string ToInsecureString(this SecureString s)
        {
            var ptr = IntPtr.Zero;

            try
            {
                ptr = Marshal.SecureStringToCoTaskMemUnicode(s);

                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                    Marshal.ZeroFreeCoTaskMemUnicode(ptr);
            }
        }

        public static SecureString PtrToSecureString(IntPtr p)
        {
            SecureString secureString = new SecureString();

            int offset = 0;

            while (true)
            {
                char c = (char)Marshal.ReadInt16(p, offset++ * 2);

                if (c == '\0')
                    break;

                secureString.AppendChar(c);
            }

            secureString.MakeReadOnly();

            return secureString;
        }

        public static SecureString PtrToSecureString(IntPtr p, int length)
        {
            SecureString secureString = new SecureString();

            for (int i = 0; i < length; i++)
                secureString.AppendChar((char)Marshal.ReadInt16(p, i * 2));

            secureString.MakeReadOnly();

            return secureString;
        }
    }
}
