/*
 * Credential payload built by the AD SSO check: account name in A, raw pwdLastSet in B.
 */
namespace Common
{
    public class AdSsoToken
    {
        public string A { get; set; }
        public long B { get; set; }
    }
}
