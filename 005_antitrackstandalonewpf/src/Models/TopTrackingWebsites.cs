/*
 * Holds a site's name, tracking count and tracking percentage, with no logic.
 */
namespace antitrack_standalone_wpf.Models
{
    public class TopTrackingWebsites
    {
        public int TrackingCount { get; set; }
        public string SiteName { get; set; }
        public int TrackingPercentage { get; set; }
    }
}
