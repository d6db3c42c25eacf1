/*
 * A log record whose UTC creation time and creating thread are fixed by property initializers at
 * construction. Type, subsystem and message are set afterwards.
 */
using System;
using System.Threading;

namespace Foundation
{
    public class LogEntry
    {
        public LogEntry()
        {
        }

        public DateTime Created { get; } = DateTime.UtcNow;
        public int ThreadId { get; } = Thread.CurrentThread.ManagedThreadId;
        public LogEntryType LogEntryType { get; set; }
        public SubSystem SubSystem { get; set; }
        public string Message { get; set; }
    }
}
