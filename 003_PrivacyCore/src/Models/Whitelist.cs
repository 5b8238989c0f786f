namespace PrivacyCore.Models
{
    public class Whitelist
    {
        public string domain { get; set; }
        public string action { get; set; }
    }
}
