/*
 * Serializable pair of an NPC character and a comment number for that NPC.
 */
using System;

namespace DraroZo.Avatar
{
    [Serializable]
    public struct NPCCommentTuple
    {
        public CharacterIdentifier NpcId;
        public int commentId;
    }
}
