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

    /// <summary>
    /// Next step offered to the user, stored as p_tos (the codes the legacy licence path writes).
    /// </summary>
    public enum Pkeyresult
    {
        EnterSerialKey = 1,
        IAT = 2,
        GoToPayment = 3
    }

    /// <summary>
    /// Licence state, stored as p_atlst (the codes the legacy licence path writes).
    /// </summary>
    public enum AlpLicStatus
    {
        NoKey = 0,
        Active = 1,
        ActivationKeyExpired = 2,
        Renew = 3,
        SubscriptionExpired = 4
    }
}
