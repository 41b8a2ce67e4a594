/*
 * Move-to behaviour that declares its own FakePlayerNPC field named _npc.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
    public class BaseFakePlayerNPCBehaviour : MoveToBehaviour
    {
        protected FakePlayerNPC _npc;
    }
}
