using System.Runtime.InteropServices;

namespace PrivacyCore.Helper
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("7B2E9F14-A8C3-4D56-B0E7-3F6D91A4C528")]
    public class FilterHelper
    {
        public FilterHelper()
        {
        }
    }
}
