/*
 * Domain change event kinds: thirteen members valued 0 to 12, so GroupUpdated is 0 and the
 * default.
 */
namespace Common
{
    public enum DomainEventType
    {
        GroupUpdated,
        ShareDeleted,
        UserUpdated,
        UserUpdateAcls,
        UserRemovedFromShare,
        UserRemovedFromGroup,
        UserDeleted,
        UserAddToGroup,
        ShareUpdated,
        GroupUpdatedAcls,
        GroupRemovedFromShare,
        GroupDeleted,
        DevicesChanged
    }
}
