/*
 * Holds settable index, browser name and state flags for one extension entry, with no behaviour.
 */
namespace antitrack_standalone_wpf.Models
{
    public class UninstalledExtension
    {
        public int index { get; set; }
        public string browserName { get; set; }
        public bool value { get; set; }
        public bool isDone { get; set; }
        public bool isInstalled { get; set; }
        public bool isEnabled { get; set; }
    }
}
