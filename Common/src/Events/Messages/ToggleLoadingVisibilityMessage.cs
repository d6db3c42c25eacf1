/*
 * Message with a settable visibility flag, first given in the constructor.
 */
namespace Common.Events.Messages
{
    public class ToggleLoadingVisibilityMessage
    {
        public bool Visible { get; set; }

        public ToggleLoadingVisibilityMessage(bool visible)
        {
            Visible = visible;
        }
    }
}
