/*
 * Declares VPNResponse as a class with no members.
 */
namespace PrivacyCore.Models
{
    public class VPNResponse
    {
    }
}
