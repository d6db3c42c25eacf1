/*
 * Message with a read-only success flag, fixed at construction.
 */
namespace Common.Events.Messages
{
    public class OldLoginFinishedMessage
    {
        public OldLoginFinishedMessage(bool success)
        {
            Success = success;
        }

        public bool Success { get; }
    }
}
