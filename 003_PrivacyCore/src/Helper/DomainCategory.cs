using System.Runtime.InteropServices;

namespace PrivacyCore.Helper
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("C5D7A3E9-2B64-4F18-9E0D-81B4F6C27A35")]
    public class DomainCategory
    {
        public DomainCategory()
        {
        }
    }
}
