/*
 * Marks whether a line records a process starting or finishing.
 */
namespace Installer.AdminWaitManagement
{
    public enum StartEndStatus
    {
        Start,
        End
    }
}
