/*
 * COM-visible record of one tracking event: its id, time, source and script, whether it was
 * blocked, a score and a category. It holds plain properties only.
 */
using System;
using System.Runtime.InteropServices;

namespace PrivacyCore.Models.Helpers
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("37EA0193-FFB6-4992-8990-70F349C07E75")]
    public class Trackings
    {
        #region PROPERTIES
        public int Id { get; set; }
        public DateTime DateTime { get; set; }
        public string Source { get; set; }
        public string Script { get; set; }
        public bool Blocked { get; set; }
        public int Score { get; set; }
        public string Category { get; set; }
        #endregion
    }
}
