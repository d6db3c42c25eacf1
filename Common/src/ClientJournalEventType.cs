/*
 * Serializable client journal event kinds: fifteen members, valued 0 to 14 in declaration order.
 */
using System;

namespace Common
{
    [Serializable]
    public enum ClientJournalEventType
    {
        Create, Delete, Rename, Update, FileAttributes, CatchUp, Duplicate,
        ConflictNewVersion, FileNotPressent, IgnoreDelete, RenameConflict, Recover, Restore, LockFile, UnlockFile
    }
}
