/*
 * Version statuses valued 0 to 2; the member Default is 2, while default(VersionInfoStatus) is
 * Active.
 */
namespace Common
{
    public enum VersionInfoStatus
    {
        Active,
        Deprecated,
        Default
    }
}
