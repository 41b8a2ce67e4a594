/*
 * NPC behaviour that adds no members to NPCBehaviour.
 */
using UnityEngine;
using Pathfinding;

namespace DraroZo.Avatar
{
    public class MoveToBehaviour : NPCBehaviour
    {
    }
}
