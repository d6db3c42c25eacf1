/*
 * Message with one settable downloading flag, which is false unless set.
 */
namespace Common.Events.Messages
{
    public class ToggleTaskOverlayMessage
    {
        public bool Downloading { get; set; }
    }
}
