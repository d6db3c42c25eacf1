/*
 * Message carrying one online flag, given in the constructor and settable later.
 */
namespace Common.Events.Messages
{
    public class DriveMountedMessage
    {
        public DriveMountedMessage(bool online)
        {
            Online = online;
        }

        public bool Online { get; set; }
    }
}
