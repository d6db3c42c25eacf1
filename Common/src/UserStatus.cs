/*
 * User statuses valued 0 to 3, so Unconfirmed is the default.
 */
namespace Common
{
    public enum UserStatus
    {
        Unconfirmed,
        Deleted,
        Actived,
        Deactived
    }
}
