/*
 * COM-visible integer codes for two kinds of interval; COM clients see these numbers, so each
 * member must keep its value.
 */
using System.Runtime.InteropServices;

namespace PrivacyCore.Helper
{
    [ComVisible(true)]
    public enum TrackingAttemptFrequency
    {
        Never = 0,
        EveryHour = 1,
        EveryFourHours = 4,
        EverySixHours = 6,
        /// <summary>
        /// Attempt-based values equal the attempt count times 1000, e.g. EveryTwentyAttempts is
        /// 20000, which keeps them apart from the hour values 1, 4 and 6.
        /// </summary>
        EveryOneAttempt = 1000,
        EveryTenAttempts = 10000,
        EveryTwentyAttempts = 20000,
        EveryThirtyAttempts = 30000,
        EveryFiftyAttempts = 50000,
        EveryHundredAttempts = 100000,
        /// <summary>
        /// The default interval: every five attempts, between EveryOneAttempt and EveryTenAttempts.
        /// </summary>
        Medium = 5000
    }

    [ComVisible(true)]
    public enum SchedulerOptions
    {
        /// <summary>
        /// Each value is its name's hour count, e.g. 24 * 7 = 168.
        /// </summary>
        EveryWeek = 24 * 7,
        EveryDay = 24,
        EveryTwelveHours = 12,
        EverySixHours = 6,
        Every3Hours = 3,
        EveryHour = 1,
        Never = 0
    }
}
