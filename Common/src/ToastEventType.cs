/*
 * Toast event kinds: thirteen members valued 0 to 12, so FileOperations is the default.
 */
namespace Common
{
    public enum ToastEventType
    {
        FileOperations,
        Error,
        Admin,
        Warning,
        Info,
        ShareUpdate,
        Ok,
        Conflict,
        Link,
        Text,
        FileMoving,
        DeniedAccess,
        FileLocking
    }
}
