/*
 * Update kinds valued 0 to 2, so CriticalUpdate, not NormalUpdate, is the default.
 */
namespace Common
{
    public enum VersionType
    {
        CriticalUpdate,
        NormalUpdate,
        MajorUpdate
    }
}
