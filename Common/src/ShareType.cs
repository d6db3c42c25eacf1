/*
 * Share kinds: Normal (0, the default) or SubShare (1).
 */
namespace Common
{
    public enum ShareType
    {
        Normal,
        SubShare
    }
}
