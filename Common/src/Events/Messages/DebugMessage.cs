/*
 * Message wrapping one DebugMessageType, fixed at construction and read-only afterwards.
 */
namespace Common.Events.Messages
{
    public class DebugMessage
    {
        public DebugMessage(DebugMessageType messageType)
        {
            MessageType = messageType;
        }

        public DebugMessageType MessageType { get; }
    }
}
