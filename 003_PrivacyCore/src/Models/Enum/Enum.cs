/*
 * Shared enums for browsers, interface languages, notification kinds, products, tracking filters
 * and license states. The COM-visible ones give each member an explicit number, and COM clients
 * see those numbers, so a member's value must stay fixed even if members are reordered.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace PrivacyCore.Models.Enum
{
    [ComVisible(true)]
    public enum Browsers
    {
        GoogleChrome = 0,
        MozillaFirefox = 1,
        MicrosoftEdge = 2,
        InternetExplorer = 3,
        Opera = 4,
    }

    /// <summary>
    /// Values are Windows locale identifiers, e.g. 1033 for English (United States) and 2052 for
    /// Chinese (Simplified). The display text comes from DescriptionAttribute. Source order is not
    /// value order, since Spanish 1034 follows Finnish 1035.
    /// </summary>
    [ComVisible(true)]
    public enum Language
    {
        [Description("Arabic")]
        Arabic = 1025,
        [Description("Chinese (Traditional)")]
        ChineseTraditional = 1028,
        [Description("Czech")]
        Czech = 1029,
        [Description("Danish")]
        Danish = 1030,
        [Description("German")]
        German = 1031,
        [Description("English")]
        English = 1033,
        [Description("Finnish")]
        Finnish = 1035,
        [Description("Spanish")]
        Spanish = 1034,
        [Description("French")]
        French = 1036,
        [Description("Hungarian")]
        Hungarian = 1038,
        [Description("Italian")]
        Italian = 1040,
        [Description("Japanese")]
        Japanese = 1041,
        [Description("Korean")]
        Korean = 1042,
        [Description("Dutch")]
        Dutch = 1043,
        [Description("Norwegian")]
        Norwegian = 1044,
        [Description("Polish")]
        Polish = 1045,
        [Description("Portuguese (Brazil)")]
        Portuguese = 1046,
        [Description("Russian")]
        Russian = 1049,
        [Description("Slovak")]
        Slovak = 1051,
        [Description("Swedish")]
        Swedish = 1053,
        [Description("Turkish")]
        Turkish = 1055,
        [Description("Chinese")]
        Chinese = 2052
    }

    /// <summary>
    /// None is 6, not 0, so default(NotificationType), such as an unset field, is TrackingID.
    /// </summary>
    public enum NotificationType
    {
        TrackingID = 0,
        TrackingAttempt = 1,
        TrackingAttemptRisk = 2,
        ScheduleCookieClear = 3,
        FeedbackIPM = 4,
        FreeTrialIPM = 5,
        None = 6,
        Fingerprint = 7,
        CookieCleaning = 8,
        Toaster = 9
    }

    /// <summary>
    /// default(Products) is VelrarenAntiTrack, the one value that narrows AvatarConst.MaxAvatarId
    /// to 30.
    /// </summary>
    [ComVisible(true)]
    public enum Products
    {
        VelrarenAntiTrack = 0,
        MIDALINAntiTrack = 1,
        EllaLio = 2,
        Ucredit = 3,
        Ipso = 4,
        ExellaBG = 5,
        TextSecureFree = 6,
        Mssplprotect = 7
    }

    /// <summary>
    /// There are no explicit values, so All is 0 and the default; the same holds for TrackingType.
    /// </summary>
    public enum TrackingRange
    {
        All,
        Today,
        ThisWeek,
        ThisMonth
    }

    public enum TrackingType
    {
        All,
        Blocked,
        Detected
    }

    /// <summary>
    /// Twenty members numbered 0 to 19; default(License) is FreeLimited, not None (9) or Unknown
    /// (6).
    /// </summary>
    [ComVisible(true)]
    public enum License
    {
        FreeLimited = 0,
        FreeUnlimited = 1,
        Basic = 2,
        Plus = 3,
        Elite = 4,
        Unlicensed = 5,
        Unknown = 6,
        Premium = 7,
        Trial = 8,
        None = 9,
        Free = 10,
        ABTest = 11,
        Expire = 12,
        Alpha = 13,
        AntiTrack = 14,
        CommunityEdition = 15,
        Activated = 16,
        Inactive = 17,
        Message = 18,
        free_only = 19
    }
}
