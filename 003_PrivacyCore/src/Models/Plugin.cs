using System;
using System.Runtime.InteropServices;

namespace PrivacyCore.Models
{
    /// <summary>
    /// MD, MS and MT are strings. Comparing them as plain text puts "10.0" before "9.0", so parse
    /// them before comparing versions.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("6D65324E-9FCD-4BE9-ADF3-2E688FF33293")]
    public class Plugin
    {
        /// <summary>
        /// ID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Plugin Name
        /// </summary>
        public string PN { get; set; }

        /// <summary>
        /// Plugin File Name
        /// </summary>
        public string PFN { get; set; }

        /// <summary>
        /// Plugin Description
        /// </summary>
        public string PD { get; set; }

        /// <summary>
        /// Minumum Desktop Version
        /// </summary>
        public string MD { get; set; }

        /// <summary>
        /// Minumum Server Version
        /// </summary>
        public string MS { get; set; }

        /// <summary>
        /// Minumum Ellalio Version
        /// </summary>
        public string MT { get; set; }
    }
}
