/*
 * COM-visible data holder for one browser: its enum identity and display string, executable path,
 * version, extension, protection and install flags, cookie count and cookie scheduling status. It
 * has no behavior; callers fill and read it.
 */
using PrivacyCore.Models.Enum;
using System;
using System.Runtime.InteropServices;

namespace PrivacyCore.Models
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("323D4374-3621-4B59-B68F-1AB8B0D08FA3")]
    public class BrowserDetails
    {
        public Browsers Browser { get; set; }
        public string BrowserStr { get; set; }
        public string ExePath { get; set; }
        public string Version { get; set; }
        public bool IsExtensionEnabled { get; set; }
        public bool IsProtectionEnabled { get; set; }
        public bool IsInstalled { get; set; }
        public int CookieCount { get; set; }
        public int CookieSchedulingStatus { get; set; }
    }
}
