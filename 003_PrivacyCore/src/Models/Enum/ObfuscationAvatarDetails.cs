/*
 * Pairs a numeric avatar ID with its display name; it is a class, not an enum.
 */
using System;
using System.Runtime.InteropServices;

namespace PrivacyCore.Models.Enum
{
    [ComVisible(true)]
    public class ObfuscationAvatarDetails
    {
        public int AvatarID { get; set; }
        public string AvatarName { get; set; }
    }
}
