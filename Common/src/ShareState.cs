/*
 * Share activity states valued 0 to 4, so Normal is the default.
 */
namespace Common
{
    public enum ShareState
    {
        Normal,
        Editing,
        Uploading,
        Downloading,
        Syncing
    }
}
