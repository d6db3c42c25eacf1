/*
 * Serializable sync modes valued 0 to 3, so None is the default.
 */
using System;

namespace Common
{
    [Serializable]
    public enum SyncType
    {
        None,
        Sync,
        Parent,
        OneTime
    }
}
