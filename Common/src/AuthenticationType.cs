/*
 * Two authentication modes, valued 0 and 1 in declaration order.
 */
namespace Common
{
    public enum AuthenticationType
    {
        NormalAuthentication,
        TwoFactorAuthentication
    }
}
