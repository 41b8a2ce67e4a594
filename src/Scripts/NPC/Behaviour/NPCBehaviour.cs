/*
 * Networked base for NPC behaviours. It gives empty client, local-client and server setup and
 * update hooks, and stores the NPC, its config and its state through SetupBehaviour.
 */
using UnityEngine;
using UnityEngine.Networking;
using Pathfinding;

namespace DraroZo.Avatar
{
    public abstract class NPCBehaviour : NetworkedAvatarMonoBehaviour
    {
        protected NPCConfigData _npcConfigData;

        /// <summary>
        /// Virtual so subclasses can narrow the stored type.
        /// </summary>
        protected virtual NPCStateData _npcStateData { get; set; }
        protected virtual NPC _npc { get; set; }

        protected override void SetupAsClient(bool localClientReady)
        {
        }
        protected override void SetupAsLocalClient()
        {
        }

        protected override void SetupAsServer()
        {
        }

        protected override void OnClientUpdate()
        {
        }

        protected override void OnServerUpdate()
        {
        }

        /// <summary>
        /// Assigns through the virtual properties, so an override such as the minion one receives
        /// these values.
        /// </summary>
        public virtual void SetupBehaviour(NPC npc, NPCConfigData npcData, NPCStateData stateData)
        {
            _npcConfigData = npcData;
            _npcStateData = stateData;
            _npc = npc;
        }
    }
}
