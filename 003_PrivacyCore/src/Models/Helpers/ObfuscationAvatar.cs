namespace PrivacyCore.Models.Helpers
{
    public class ObfuscationAvatar
    {
        public int AvatarId { get; set; }
        public string AvatarName { get; set; }
    }
}
