/*
 * Serializable association kinds, valued 0 to 2 in declaration order.
 */
using System;

namespace Common
{
    [Serializable]
    public enum AssociationType
    {
        Extrenal,
        Internal,
        Admin
    }
}
