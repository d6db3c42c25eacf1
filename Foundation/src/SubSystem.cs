/*
 * Area a LogEntry comes from, stored as 0 for In and 1 for Admin.
 */
namespace Foundation
{
    public enum SubSystem
    {
        In = 0,
        Admin = 1
    }
}
