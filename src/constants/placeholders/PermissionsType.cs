/*
 * Combinable permission bits; for example, VISIT | BUILD gives 3, and all four give 15.
 */
using System;

namespace DraroZo.Avatar
{
    [Flags]
    public enum PermissionsType : int
    {
        NONE = 0,
        VISIT = 1,
        BUILD = 2,
        REMOVE = 4,
        OWN = 8,
    }
}
