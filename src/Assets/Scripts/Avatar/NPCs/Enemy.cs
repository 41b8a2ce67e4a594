/*
 * Declares an NPC subtype that adds no members of its own.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
    public class Enemy : NPC
    {
    }
}
