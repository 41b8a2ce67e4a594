/*
 * Bit-flag relationship states that can combine, for example FOLLOWING | FRIEND = 3.
 */
using System;

namespace DraroZo.Server.Model
{
    [Flags]
    public enum RelationshipStatus
    {
        NONE = 0,
        FOLLOWING = 1,
        FRIEND = 2,
        BLOCKED = 4
    }
}
