/*
 * Immutable message with a transmitting flag and a journal count. The count is 0 when the caller
 * omits it.
 */
namespace Common.Events.Messages
{
    public class NetworkTransmitMessage
    {
        public bool Transmitting { get; }

        public int JournalCount { get; }

        public NetworkTransmitMessage(bool transmitting, int journalCount = 0)
        {
            Transmitting = transmitting;
            JournalCount = journalCount;
        }
    }
}
