using System;
using System.Runtime.InteropServices;

namespace PrivacyCore.Models.Helpers
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("B9E1C7A4-5D26-4F83-9A0C-E2F4186D3B75")]
    public class Obfuscations
    {
        #region PROPERTIES
        public int Id { get; set; }
        public DateTime DateTime { get; set; }
        public int AvatarId { get; set; }
        public string AvatarName { get; set; }
        public string BrowserFor { get; set; }
        public int TrackersLost { get; set; }
        #endregion
    }
}
