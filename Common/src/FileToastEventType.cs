/*
 * File toast event kinds with fixed values 0, 1, 3 and 5.
 */
namespace Common
{
    public enum FileToastEventType
    {
        TransmitStatus,
        Download,

        Upload = 3,

        CancelDownload = 5
    }
}
