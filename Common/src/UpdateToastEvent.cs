/*
 * Carries a message id, an integer timer and a version string as plain settable properties, with
 * no logic.
 */
namespace Common
{
    public class UpdateToastEvent
    {
        public string MessageId { get; set; }
        public int Timer { get; set; }
        public string Version { get; set; }
    }
}
