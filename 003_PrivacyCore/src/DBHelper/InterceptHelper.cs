using PrivacyCore.Helper;
using PrivacyCore.Models.Enum;
using System;
using System.Runtime.InteropServices;

namespace PrivacyCore.DBHelper
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("8C2D6E4F-1B37-4A90-B5D2-6E9F03A7C514")]
    public class InterceptHelper
    {
        private Generic Generic;

        public InterceptHelper(Generic generic)
        {
            Generic = generic;
        }

        public bool Save(string uaToken, string pluginIds, bool restoreDefault, bool flag2, bool flag3, Browsers browser) { throw new NotImplementedException(); }

        public bool ResetUAInterceptForBrowsers() { throw new NotImplementedException(); }
    }
}
