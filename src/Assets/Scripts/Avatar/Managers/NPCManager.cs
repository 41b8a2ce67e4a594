using DraroZo.Avatar.Events;
using System.Linq;
using System.Collections.Generic;
using DraroZo.Services.Client;
using UnityEngine;

namespace DraroZo.Avatar
{
    /// <summary>
    /// A manager for managing NPC interactions with the world and the player
    /// </summary>
    public class NPCManager : NetworkedAvatarMonoBehaviour
    {
        #region properties

        private static LanroraLogger _logger = new LanroraLogger(typeof(NPCManager));

        private Dictionary<int, List<NPCTrackingData>> _npcLookup; //<NPC ID, list of all spawned NPCs with that ID>
        private Dictionary<long, AnimalTrackingData> _animalLookup;

        [SerializeField]
        private float _maxNpcStandDistance = 3f;

        public float MaxNpcStandDistance
        {
            get { return _maxNpcStandDistance; }
        }

        private List<NPCSpawnOnboardingStageTuple> _spawnStagesReference;

        private List<NPCSpawnOnboardingStageTuple> _spawnStages
        {
            get
            {
                if (_spawnStagesReference == null && _config != null && _config.GlobalConfig != null)
                {
                    _spawnStagesReference = _config.GlobalConfig.NpcSpawnStages;
                }

                return _spawnStagesReference;
            }
        }

        #endregion

        #region setup

        protected override void SetupAsClient(bool localClientReady)
        {
        }

        protected override void SetupAsLocalClient()
        {
        }

        #endregion

        #region mono

        protected override void OnClientUpdate()
        {
        }

        #endregion

        #region functions

        /// <summary>
        /// This function registers a spawned NPC with its prefab id and unique id
        /// </summary>
        /// <param name="npcId">The NPC's prefab id</param>
        /// <param name="uniqueId">The NPC's private id</param>
        /// <param name="npc">A reference to the NPC</param>
        public void RegisterTrackedNPC(int npcId, long uniqueId, NPC npc)
        {
            _logger.InfoFormat("NPCManager -- Registering Tracking Data for NPC {0} (UID {1})", npcId, uniqueId);
            if (_npcLookup == null)
            {
                _npcLookup = new Dictionary<int, List<NPCTrackingData>>();
            }

            if (!_npcLookup.ContainsKey(npcId))
            {
                _npcLookup[npcId] = new List<NPCTrackingData>();
            }

            NPCTrackingData npcData = _npcLookup[npcId].FirstOrDefault((ntd) => { return ntd.UniqueId == uniqueId; });

            if (npcData != null)
            {
                _logger.WarnFormat("NPCManager -- NPC with UID {0} (ID {1}) is already being tracked", uniqueId, npcId);
                return;
            }

            npcData = _npcLookup[npcId].FirstOrDefault((ntd) => { return ntd.Id == npcId; });

            if (npcData != null && npcData.BeingSpawned)
            {
                _logger.InfoFormat("NPCManager -- NPC Tracking Data for NPC {0} being spawned was found, updating data with UID {1}", npcId, uniqueId);
                npcData.BeingRemoved = false;
                npcData.BeingSpawned = false;
                npcData.UniqueId = uniqueId;
                npcData.TrackedNPC = npc;
                return;
            }

            _npcLookup[npcId].Add(new NPCTrackingData() { TrackedNPC = npc, Id = npcId, UniqueId = uniqueId, BeingRemoved = false, BeingSpawned = false });
        }

        /// <summary>
        /// This function unregisters a spawned NPC with its prefab id and unique id
        /// </summary>
        /// <param name="npcId">The NPC's prefab id</param>
        /// <param name="uniqueId">The NPC's private id</param>
        public void UnregisterTrackedNPC(int npcId, long uniqueId)
        {
            if (_npcLookup == null || !_npcLookup.ContainsKey(npcId))
            {
                return;
            }

            int idx = _npcLookup[npcId].FindIndex((ntd) => { return ntd.UniqueId == uniqueId; });
            if (idx != -1)
            {
                _npcLookup[npcId].RemoveAt(idx);
            }
        }

        /// <summary>
        /// This function starts a particular behaviour on a list of NPCs
        /// </summary>
        /// <param name="npcs">A list of NPCs</param>
        /// <param name="behaviour">The behaviour to start on the npcs</param>
        private void StartBehaviourOnNPCs(List<NPC> npcs, NPCBehaviourIdentifier behaviour)
        {
            if (npcs == null || _npcActionHandler == null)
            {
                return;
            }

            for (int i = 0; i < npcs.Count; i++)
            {
                if (npcs[i] != null)
                {
                    _npcActionHandler.ChangeBehaviour(npcs[i], behaviour, false, null);
                }
            }
        }

        /// <summary>
        /// This function restores the previous behaviour on a list of NPCs
        /// </summary>
        /// <param name="npcs">A list of NPCs to restore</param>
        private void RestorePreviousBehaviourOnNPCs(List<NPC> npcs)
        {
            if (npcs == null || _npcActionHandler == null)
            {
                return;
            }

            for (int i = 0; i < npcs.Count; i++)
            {
                if (npcs[i] != null && npcs[i].StateData != null)
                {
                    _npcActionHandler.ChangeBehaviour(npcs[i], npcs[i].StateData.PreviousBehaviourId, false, null);
                }
            }
        }

        /// <summary>
        /// This function registers an animal for tracking
        /// </summary>
        /// <param name="uniqueId">The animal's unique id</param>
        /// <param name="npc">A reference to the animal</param>
        public void RegisterTrackedAnimal(long uniqueId, BaseAnimalBehaviour npc)
        {
            if (_animalLookup == null)
            {
                _animalLookup = new Dictionary<long, AnimalTrackingData>();
            }

            if (!_animalLookup.ContainsKey(uniqueId))
            {
                _animalLookup[uniqueId] = new AnimalTrackingData() { TrackedAnimal = npc, UniqueId = uniqueId, BeingRemoved = false };
            }
        }

        /// <summary>
        /// This function unregisters a tracked animal
        /// </summary>
        /// <param name="uniqueId">The animal's unique id</param>
        public void UnregisterTrackedAnimal(long uniqueId)
        {
            if (_animalLookup == null)
            {
                return;
            }

            _animalLookup.Remove(uniqueId);
        }

        /// <summary>
        /// This function checks if an NPC is in the process of being spawned
        /// NOTE: this function only checks the client manager's data
        /// </summary>
        /// <param name="npcId">The NPC's id</param>
        /// <returns>Whether or not the NPC is being spawned</returns>
        private bool IsNPCBeingSpawned(int npcId)
        {
            if (_npcLookup == null || !_npcLookup.ContainsKey(npcId))
            {
                return false;
            }

            return _npcLookup[npcId] != null && _npcLookup[npcId].FirstOrDefault((ntd) => { return ntd.Id == npcId && ntd.BeingSpawned; }) != null;
        }

        /// <summary>
        /// This function gets a reference to an NPC by its prefab id
        /// Note: this function only checks the client manager's data
        /// </summary>
        /// <param name="npcId">The NPC's id</param>
        /// <returns>A reference to the NPC</returns>
        public NPC GetNPC(int npcId)
        {
            if (_npcLookup == null || !_npcLookup.ContainsKey(npcId) || _npcLookup[npcId].Count == 0)
            {
                return null;
            }

            return _npcLookup[npcId][0].TrackedNPC;
        }

        /// <summary>
        /// This function gets a reference to an NPC by its prefab id
        /// Note: this function only checks the client manager's data
        /// </summary>
        /// <param name="npcId">The NPC's id</param>
        /// <returns>A reference to the NPC</returns>
        public NPC GetNPC(CharacterIdentifier npcId)
        {
            return GetNPC((int)npcId);
        }

        protected override void SetupAsServer()
        {
        }

        #endregion
        #region server

        protected override void OnServerUpdate()
        {
        }

        #endregion
        #region private classes

        /// <summary>
        /// A simple class for tracking NPC data
        /// </summary>
        private class NPCTrackingData
        {
            public NPC TrackedNPC;
            public int Id;
            public long UniqueId;
            public bool BeingRemoved;
            public bool BeingSpawned;
        }

        /// <summary>
        /// A simple class for tracking animal data
        /// </summary>
        private class AnimalTrackingData
        {
            public BaseAnimalBehaviour TrackedAnimal;
            public long UniqueId;
            public bool BeingRemoved;
        }

        #endregion
        #region UNET

        void UNetVersion()
        {
        }
        public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll)
        {
            bool isDirtyRet = false;
            bool isDirteVar1 = base.OnSerialize(writer, forceAll);
            return isDirtyRet | isDirteVar1;
        }

        public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }

        #endregion
    }
}
