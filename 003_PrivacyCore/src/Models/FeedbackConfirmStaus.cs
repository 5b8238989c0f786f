namespace PrivacyCore.Models
{
    public class FeedbackConfirmStaus
    {
        public string next_ipm { get; set; }
    }
}
