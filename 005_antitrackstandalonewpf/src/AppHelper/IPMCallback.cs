/*
 * Plain data holder with a code and a description string.
 */
namespace antitrack_standalone_wpf.AppHelper
{
    public class IPMCallback
    {
        public string code { get; set; }
        public string description { get; set; }
    }
}
