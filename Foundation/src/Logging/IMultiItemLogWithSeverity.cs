/*
 * Logging contract that records messages against an item identifier with a LogSeverity.
 */
namespace Foundation.Logging
{
    public interface IMultiItemLogWithSeverity
    {
        void AddMessage(string itemId, LogSeverity severity, string message);
    }
}
