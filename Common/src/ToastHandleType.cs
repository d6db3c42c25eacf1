/*
 * Toast handling modes valued 0 to 2, so AlwaysHandle is the default.
 */
namespace Common
{
    public enum ToastHandleType
    {
        AlwaysHandle,
        IsForIncomingFileOperation,
        IsForOutgoingFileOperation
    }
}
