/*
 * Origin with a single member, VShare, which is 0 and the default.
 */
namespace Common
{
    public enum Origin
    {
        VShare
    }
}
