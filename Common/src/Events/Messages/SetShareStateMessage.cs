/*
 * Immutable message naming a share by id, with a ShareState and a boolean value, all fixed by the
 * constructor.
 */
namespace Common.Events.Messages
{
    public class SetShareStateMessage
    {
        public string ShareId { get; }

        public bool Value { get; }

        public ShareState State { get; }

        public SetShareStateMessage(string shareId, bool value, ShareState state)
        {
            ShareId = shareId;
            Value = value;
            State = state;
        }
    }
}
