/*
 * Managed share event kinds, LocalJournal through ShareEvent, valued 0 to 3.
 */
namespace Common
{
    public enum ManagedShareEventType
    {
        LocalJournal,
        Download,
        Upload,
        ShareEvent,
    }
}
