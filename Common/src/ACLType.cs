/*
 * Access levels Read, Modify and Owner, valued 0 to 2 in declaration order.
 */
using System;

namespace Common
{
    [Serializable()]
    public enum ACLType
    {
        Read,
        Modify,
        Owner,
    }
}
