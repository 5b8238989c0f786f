namespace PrivacyCore.Models
{
    public class ResellerStatus
    {
        public int status { get; set; }
    }
}
