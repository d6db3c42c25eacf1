/*
 * Serializable share rights valued 0 to 2, so the default is ShareInternal, not None.
 */
using System;

namespace Common
{
    [Serializable]
    public enum ShareShareRights
    {
        ShareInternal,
        ShareExternal,
        None
    }
}
