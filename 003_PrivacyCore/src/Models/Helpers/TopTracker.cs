/*
 * Pairs a site name with the number of tracking attempts counted for it.
 */
namespace PrivacyCore.Models.Helpers
{
    public class TopTracker
    {
        public int TrackingCount { get; set; }
        public string SiteName { get; set; } 
    }
}
