using System.Runtime.InteropServices;

namespace PrivacySDK.Models.Helper
{
    /// <summary>
    /// Cookie count per browser and in total; 0 for a browser that is not installed.
    /// </summary>
    [ComVisible(true)]
    public class BrowserCookieCount
    {
        public int GoogleChrome { get; set; }
        public int Opera { get; set; }
        public int MozillaFirefox { get; set; }
        public int InternetExplorer { get; set; }
        public int MicrosoftEdge { get; set; }
        public int TotalCookies { get; set; }
    }
}
