/*
 * Serializable share status codes valued 0 to 4, so Offline is the default.
 */
using System;

namespace Common
{
    [Serializable]
    public enum ManagedShareStatusCodes
    {
        Offline,
        CatchUp,
        Conflict,
        Online,
        Failed
    }
}
