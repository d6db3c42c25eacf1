namespace Common.Events.Messages
{
    /// <summary>
    /// Has no fields; publishing it is the whole signal.
    /// </summary>
    public class RequestLogoutMessage
    {
        public RequestLogoutMessage()
        {
        }
    }

    /// <summary>
    /// Used to indicate that a warning should be shown for the action that needs to be taken.
    /// </summary>
    public class ShowOfflineToastMessage
    {
        public ShowOfflineToastMessage()
        {
        }
    }
}
