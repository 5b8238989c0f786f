namespace PrivacySDK.Lic
{
    /// <summary>
    /// Names of the licence dates and flags shared with in-product messaging (HKCU and config).
    /// </summary>
    public static class IPMConfig
    {
        public static readonly string epochAtInstall = "epochAtInstall";
        public static readonly string epochAtLicenseActivate = "epochAtLicenseActivate";
        public static readonly string epochAtPreAuthActivate = "epochAtPreAuthActivate";
        public static readonly string epochAtLicenseDisabled = "epochAtLicenseDisabled";
        public static readonly string avgpa = "avgpa";
    }
}
