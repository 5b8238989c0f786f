namespace IPM.Lic.LicMigDataModels
{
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
