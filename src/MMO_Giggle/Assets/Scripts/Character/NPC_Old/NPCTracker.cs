using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Tracks the npc id and unique id of an NPC
    /// Since NPC ids can be shared between different NPCs in your town, you can use
    /// the uniqueId to differentiate instances from each other
    /// 
    /// This component registers the instance on start and unregisters the instance on destroy
    /// </summary>
    [RequireComponent(typeof(NPC))]
    public class NPCTracker : NetworkedAvatarMonoBehaviour
    {
        [SyncVar]
        private int _npcId;
        [SyncVar]
        private long _uniqueId;

        #region NetworkedAvatarMonoBehaviour

        protected override void OnClientUpdate()
        {
        }

        protected override void OnServerUpdate()
        {
        }

        protected override void SetupAsClient(bool localClientReady)
        {
            StartCoroutine(RegisterNPCRoutine());
        }

        protected override void SetupAsLocalClient()
        {
        }

        protected override void SetupAsServer()
        {
            StartCoroutine(RegisterNPCRoutine()); ;
        }

        #endregion

        private void OnDestroy()
        {
            if (_npcManager != null)
            {
                _npcManager.UnregisterTrackedNPC(_npcId, _uniqueId);
            }
        }

        /// <summary>
        /// Sets the Npc id and the unique id of this NPC
        /// </summary>
        public void SetInfo(int npcId, long uniqueId)
        {
            _npcId = npcId;
            _uniqueId = uniqueId;
        }

        /// <summary>
        /// Waits for the NPCManager to be in the scene and then registers itself with the NPCManager
        /// </summary>
        private IEnumerator RegisterNPCRoutine()
        {
            yield return new WaitUntil(() => _npcManager != null);

            if (_npcManager != null)
            {
                _npcManager.RegisterTrackedNPC(_npcId, _uniqueId, this.GetComponent<NPC>());
            }
        }
    }
}
