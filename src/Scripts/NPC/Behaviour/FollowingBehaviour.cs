/*
 * Serializable NPC behaviour that adds no members to NPCBehaviour.
 */
using System;
using UnityEngine;

namespace DraroZo.Avatar
{
    [Serializable]
    public class FollowingBehaviour : NPCBehaviour
    {
        
    }
}
