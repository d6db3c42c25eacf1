/*
 * Message kinds: thirteen members valued 0 to 12, so Journal is 0 and the default.
 */
namespace Common
{
    public enum MessageType
    {
        Journal,
        Responce,
        Online,
        BroadCast,
        ArchiveFile,
        CacheFile,
        ArchiveFileResponce,
        CatchUp,
        ShareAdded,
        ShareRemoved,
        GroupAdded,
        GroupRemoved,
        DomainEvent
    }
}
