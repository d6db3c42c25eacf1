/*
 * Plain record of a company's default share settings and limits, carried by SharingCompany; it
 * holds values only and checks none of them.
 */
namespace Common
{
    public class CompanyDefault
    {
        public int UserShareMax { get; set; }
        public UserCrtShare UserCrtShare { get; set; }
        public CrtPrivateShare CrtPrivateShare { get; set; }
        public string PrivateShareName { get; set; }
        public int PrivateShareMax { get; set; }
        public int PublicLinkExpireDefault { get; set; }
        public bool EnforceDefault { get; set; }
        public bool HardLimitPrivateShare { get; set; }
    }
}
