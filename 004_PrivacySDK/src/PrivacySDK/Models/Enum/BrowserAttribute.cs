namespace PrivacySDK.Models.Enum
{
    /// <summary>
    /// Kinds of browsing data to clear; one member per CookieClearingSettings flag.
    /// </summary>
    public enum BrowserAttribute
    {
        AddressBarHistory,
        Autocomplete,
        BrowserCache,
        FlashCookies,
        HTTPCookies,
        MicrosoftSilverlight,
        TemporaryInternetFiles,
        WebsiteHistory
    }
}
