/*
 * Serializable sharing rights, internal (0) or external (1), by declaration order.
 */
using System;

namespace Common
{
    [Serializable]
    public enum FileShareRights
    {
        ShareInternal,
        ShareExternal
    }
}
