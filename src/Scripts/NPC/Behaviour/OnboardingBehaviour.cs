/*
 * Serializable NPC behaviour that adds no members to NPCBehaviour.
 */
using System;
using UnityEngine.Networking;
using DraroZo.Avatar.UI;

namespace DraroZo.Avatar
{
    [Serializable]
    public class OnboardingBehaviour : NPCBehaviour
    {
        
    }
}
