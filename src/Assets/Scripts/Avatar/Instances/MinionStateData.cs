/*
 * Adds to NPC state a list of long target ids, created empty so callers can add to it without a
 * null check.
 */
using System;
using System.Collections.Generic;

namespace DraroZo.Avatar
{
    public class MinionStateData : NPCStateData
    {
        public List<Int64> ActionTargets; // buildings that the minion is acting on

        public MinionStateData(int characterId, SerializableVector3 position, Int64 uniqueId) : base(characterId, position, uniqueId)
        {
            ActionTargets = new List<Int64>();
        }
    }
}
