/*
 * Debug actions EndSession, ClearCache, OpenMessageBox and Catchup, valued 0 to 3.
 */
namespace Common.Events.Messages
{
    public enum DebugMessageType
    {
        EndSession,
        ClearCache,
        OpenMessageBox,
        Catchup
    }
}
