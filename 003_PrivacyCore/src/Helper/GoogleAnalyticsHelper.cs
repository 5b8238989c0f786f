using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using static PrivacyCore.Models.Constants;

namespace PrivacyCore.Helper
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("3E8B1F57-D6A2-4C09-B7E4-0A9C26D51F83")]
    public class GoogleAnalyticsHelper
    {
        private Generic Generic;

        public GoogleAnalyticsHelper(Generic generic)
        {
            Generic = generic;
        }

        /// <summary>
        /// Sends one event hit (Measurement Protocol v1) in the background. Editions without a
        /// tracking id send nothing. Empty arguments are left out of the hit.
        /// </summary>
        public void EventActionCallout(string screenName, string eventCategory, string eventAction, string eventValue, string eventLabel,
            Dictionary<string, string> customParams, string campaignName, string campaignSource, string campaignMedium, string campaignContent)
        {
            try
            {
                string trackingId = Generic.GetTrackingID();
                if (string.IsNullOrWhiteSpace(trackingId))
                    return;

                var hit = new Dictionary<string, string>
                {
                    { "v", Generic.GetProtocolVersion() }, { "tid", trackingId }, { "t", "event" },
                    { "cid", PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue(ConfigKey.GUID).String() },
                    { "an", Generic.GetGA_AppName() }, { "av", PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("app_version").String() },
                    { "cd", screenName }, { "ec", eventCategory }, { "ea", eventAction }, { "ev", eventValue }, { "el", eventLabel },
                    { "cn", campaignName }, { "cs", campaignSource }, { "cm", campaignMedium }, { "cc", campaignContent }
                };
                foreach (var param in customParams ?? new Dictionary<string, string>())
                    hit[param.Key] = param.Value;
                string body = string.Join("&", hit.Where(p => !string.IsNullOrEmpty(p.Value)).Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));

                Task.Run(() =>
                {
                    try
                    {
                        using (WebClient client = new WebClient())
                        {
                            client.UploadString(GAConfig.EndUri + "/collect", "POST", body);
                        }
                    }
                    catch (Exception ex)
                    {
                        PrivacyCore.Instance?.LogHelper?.Logger?.Warn(ex, "EventActionCallout");
                    }
                });
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }
    }
}
