using System;
using System.Linq;
using System.Net;

namespace PrivacyCore.Helper
{
    public static class GetDomain
    {
        /// <summary>
        /// Second-level labels that sit under a country code, e.g. "co" in "example.co.uk".
        /// </summary>
        private static readonly string[] SecondLevels = { "co", "com", "net", "org", "gov", "edu", "ac", "or", "ne", "go", "gob", "mil" };

        /// <summary>
        /// Registrable domain of the URL's host: "a.b.example.com" gives "example.com" and
        /// "www.example.co.uk" gives "example.co.uk". IP addresses and one-label hosts stay whole.
        /// </summary>
        public static string GetDomainFromUrl(Uri uri)
        {
            string host = uri.Host.ToLower().TrimEnd('.');
            if (IPAddress.TryParse(host.Trim('[', ']'), out _))
                return host;
            string[] labels = host.Split('.');
            if (labels.Length < 3)
                return host;
            int take = labels[labels.Length - 1].Length == 2 && SecondLevels.Contains(labels[labels.Length - 2]) ? 3 : 2;
            return string.Join(".", labels.Skip(labels.Length - take));
        }
    }
}
