/*
 * COM-visible set of boolean switches, one per kind of browsing data to clear, such as history,
 * temporary files, cache, Flash and Silverlight storage, HTTP cookies and autocomplete, plus
 * IsSaveMySetting. A new instance has every flag false.
 */
using System;
using System.Runtime.InteropServices;

namespace PrivacyCore.Models
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("2013D212-3963-4082-8887-3532368059D0")]
    public class CookieClearingSettings
    {
        public bool IsAddressBarHistory { get; set; }
        public bool IsWebsiteHistory { get; set; }
        public bool IsTemporaryInternetFiles { get; set; }
        public bool IsBrowserCache { get; set; }
        public bool IsFlashCookies { get; set; }
        public bool IsMicrosoftSilverlight { get; set; }
        public bool IsHttpCookies { get; set; }
        public bool IsAutocomplete { get; set; }
        public bool IsSaveMySetting { get; set; }
    }
}
