/*
 * Kind of a LogEntry: informational or error, stored as 0 and 1.
 */
namespace Foundation
{
    public enum LogEntryType
    {
        Info = 0,
        Error = 1
    }
}
