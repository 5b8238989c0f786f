namespace PrivacyCore.Models
{
    public class VPNLocation
    {
    }

    public class VPNLocationFailure
    {
        public string status { get; set; }
        public string message { get; set; }
    }
}
