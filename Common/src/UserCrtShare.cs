/*
 * Allowed or NotAllowed, valued 0 and 1, so Allowed is the default.
 */
namespace Common
{
    public enum UserCrtShare
    {
        Allowed,
        NotAllowed
    }
}
