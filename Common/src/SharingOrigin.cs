/*
 * Serializable sharing origins Direct, Group and Both, valued 0 to 2.
 */
using System;

namespace Common
{
    [Serializable]
    public enum SharingOrigin
    {
        Direct,
        Group,
        Both
    }
}
