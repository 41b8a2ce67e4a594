/*
 * Mining node that, on the server, takes tap and reward settings from its config stats, looks up a
 * reward table, and rolls whether a weighted-random item sits inside it. The chosen item id is
 * synced to clients in _insideItemID, and server and clients each build a stripped display copy of
 * the item under _insideItemParent. Tool hits on the server decrement the synced collectable count
 * and send animation RPCs; at zero they run harvesting completion everywhere, and every hit then
 * saves. The static RPC registration, the call and invoke methods and the custom
 * OnSerialize/OnDeserialize carry the three animation RPCs and the item id over the network.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;

using System.Collections.Generic;

using DraroZo;
using DraroZo.Avatar;
using DraroZo.Avatar.Animations;
using DraroZo.Avatar.Utils;
using DraroZo.Avatar.UI;
using DraroZo.Services.Client;

using System.Linq;
using System;

using UnityEngine.AI;

namespace DraroZo.Avatar
{
    public class MiningHarvestable : BaseReplenishableHarvestable
    {
        /// <summary>
        /// Fallback completion reward, replaced in SetupAsServer when the config has a
        /// COMPLETION_REWARD_AMOUNT stat.
        /// </summary>
        [SerializeField]
        private int _completionRewardAmount;

        /// <summary>
        /// Fallback for how much an instant tap removes; overwritten by the CLICK_TAP_EFFECT_AMOUNT
        /// stat when present.
        /// </summary>
        [SerializeField]
        private int _instantTapValueDecrease;

        [SerializeField]
        [Tooltip("Acts as a fallback if Sterling data is not found")]
        private List<ItemRarityTuple> _possibleRewards;

        /// <summary>
        /// Sum of all Rarity weights in _possibleRewards and the upper bound of the weighted draw
        /// in CheckForItemSpawn; it is accumulated in SetupAsServer, starting from the field's
        /// default of zero.
        /// </summary>
        private int _calculatedRewardAmount;

        [SerializeField]
        [Tooltip("Value between 0.0 - 1.0 [inclusive], acts as a fallback if Sterling data is not found")]
        private float _specialChance = 0.2f;

        /// <summary>
        /// Per-item overrides for the display copy, matched by ItemId: local position, Euler
        /// rotation, scale and an optional replacement prefab.
        /// </summary>
        [SerializeField]
        private List<ItemPlaceholderData> _itemPlaceholderData = new List<ItemPlaceholderData>();

        [SerializeField]
        private Transform _insideItemParent;

        private ItemTuple _currentItemReward;

        /// <summary>
        /// Display copy currently parented under _insideItemParent, or null when the node holds
        /// nothing.
        /// </summary>
        private GameObject _currentItemInside;

        private ItemConfigData _itemConfigData;

        /// <summary>
        /// Seconds remaining after the last tool hit; OnToolHit sets it to 4 and OnServerUpdate
        /// runs it down to 0.
        /// </summary>
        private float _deadlockTimer;

        /// <summary>
        /// Synced id of the item inside the node, 0 for none; changes reach clients through
        /// OnSerialize/OnDeserialize and run OnInsideItemIDChanged.
        /// </summary>
        [SyncVar(hook = "OnInsideItemIDChanged")]
        protected int _insideItemID;

        /// <summary>
        /// Component types stripped from the display copy and its children so that only its visuals
        /// remain.
        /// </summary>
        private static readonly List<Type> _componentsToRemove = new List<Type>() { 
            typeof(NavMeshObstacle),
            typeof(BaseItem), 
            typeof(NetworkIdentity), 
            typeof(Collider), 
            typeof(DraroZo.Avatar.Audio.InteractableAudioHandler),
            typeof(TintHandler)
        };

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Steps run in order: read stats, resolve the reward table, sum the weights, then roll the
        /// item. The roll needs the weight sum, so CheckForItemSpawn must stay last.
        /// </summary>
        protected override void SetupAsServer()
        {
            base.SetupAsServer();

            if (_configData.GetStat(HarvestableStatIdentifier.CLICK_TAP_EFFECT_AMOUNT, out int tapValue))
            {
                _instantTapValueDecrease = tapValue;
            }
            else
            {
                Debug.LogWarningFormat("MiningHarvestable -- No Tap Effect Amount found for Harvestable ID {0}, using fallback", _configData.Id);
            }

            if (_configData.GetStat(HarvestableStatIdentifier.COMPLETION_REWARD_AMOUNT, out int completionReward))
            {
                _completionRewardAmount = completionReward;
            }
            else
            {
                Debug.LogWarningFormat("MiningHarvestable -- No Completion Reward Amount found for Harvestable ID {0}, using fallback", _configData.Id);
            }

            // try to find reward table
            if (_configData.GetStat(HarvestableStatIdentifier.ITEM_REWARD_TABLE_IDENTIFIER, out int rewardTableIdentifier))
            {
                // A table id with no matching table, or no global table list, keeps the serialized
                // fallbacks.
                if (_config.GlobalConfig != null && _config.GlobalConfig.HarvestableRewardTables != null)
                {
                    ItemRarityTupleList rewardTable = _config.GlobalConfig.HarvestableRewardTables.Find(x => x.RewardTableId == rewardTableIdentifier);
                    if (rewardTable != null)
                    {
                        _specialChance = rewardTable.RewardDropChance;
                        _possibleRewards = rewardTable.RewardList;
                    }
                }
            }

            // Example: rarities 5, 3 and 2 give a total of 10.
            foreach (ItemRarityTuple reward in _possibleRewards)
            {
                _calculatedRewardAmount += reward.Rarity;
            }

            CheckForItemSpawn();
        }

        /// <summary>
        /// The initial-state branch of OnDeserialize sets _insideItemID without running the hook,
        /// so the client builds the display copy here from the spawned value.
        /// </summary>
        protected override void SetupAsClient(bool localClientReady)
        {
            base.SetupAsClient(localClientReady);

            // If we are spawning in, this should generate the right one
            SpawnItemInsideIceBlock(_insideItemID);
        }

        protected override void OnServerUpdate()
        {
            base.OnServerUpdate();

            // Adding a deadlock timer to prevent overdone hits with animations
            if (_deadlockTimer > 0.0f)
            {
                _deadlockTimer -= Time.deltaTime;
            }
            else
            {
                _deadlockTimer = 0.0f;
            }
        }

        public override void Interact(PermissionsType permissions, NetworkIdentity sender)
        {
        }

        protected override void HandleRegrowth()
        {
            base.HandleRegrowth();
        }

        private void CheckForItemSpawn()
        {
            // Roll against _specialChance: with 0.2, about one node in five gets an item inside.
            float percent = UnityEngine.Random.Range(0.0f, 1.0f);

            if (percent < _specialChance)
            {
                // Weighted draw: weights are subtracted in list order until the remainder reaches
                // 0 or below. Example with weights 5, 3, 2: rand 6 becomes 1 after the first and
                // -2 after the second, so the second item is chosen.
                int rand = UnityEngine.Random.Range(0, _calculatedRewardAmount);

                foreach (ItemRarityTuple reward in _possibleRewards)
                {
                    rand -= reward.Rarity;
                    if (rand <= 0)
                    {
                        _currentItemReward = reward.Item;
                        break;
                    }
                }

                // if item id 0 we didn't pass any checks and are toast
                if (_currentItemReward.Id == 0)
                {
                    GameObjectUtils.SetGameObjectActive(_currentItemInside, false);
                    _currentItemInside = null;
                    return;
                }

                // got something? maybe
                _itemConfigData = _config.GetItem(_currentItemReward.Id);
                // An item id without config data cannot be shown, so 0 is synced instead and any
                // current copy is destroyed.
                if (_itemConfigData == null)
                {
                    Network_insideItemID = 0;
                    Destroy(_currentItemInside);
                    _currentItemInside = null;
                }
                else
                {
                    // Setting the property marks the dirty bit so clients receive the new id; on a
                    // host it also runs the hook immediately.
                    Network_insideItemID = _currentItemReward.Id;
                }
            }
            else
            {
                Network_insideItemID = 0;
                _currentItemInside = null;
            }

            SpawnItemInsideIceBlock(_currentItemReward.Id);
        }

        private void SpawnItemInsideIceBlock(int itemId)
        {
            // FirstOrDefault yields null when no placeholder lists this id, which leaves the
            // identity transform defaults below.
            ItemPlaceholderData placeholderData = _itemPlaceholderData.FirstOrDefault(placeholder => placeholder.ItemId == itemId);

            // the transformation data for our instantiated version
            Vector3 localPosition       = Vector3.zero;
            Quaternion localRotation    = Quaternion.identity;
            Vector3 localScale          = Vector3.one;

            if (placeholderData != null)
            {
                localPosition   = placeholderData.LocalPosition;
                localRotation   = Quaternion.Euler(placeholderData.LocalRotation);
                localScale      = placeholderData.LocalScale;

                if (placeholderData.ReplacementPrefab != null)
                {
                    _currentItemInside = Instantiate(placeholderData.ReplacementPrefab);
                }
            }

            // With no replacement prefab, the item's own prefab is loaded from its config
            // PrefabPath. A copy already held in _currentItemInside is kept instead of loading
            // another.
            if (_currentItemInside == null)
            {
                _itemConfigData = _config.GetItem(itemId);

                if (_itemConfigData == null)
                {
                    Destroy(_currentItemInside);
                    _currentItemInside = null;
                    return;
                }

                _currentItemInside = GameObjectUtils.InstantiateResource(_itemConfigData.PrefabPath, false);
            }

            if (_currentItemInside != null)
            {
                // The copy is parented before its local transform is set, so the placeholder
                // values are relative to _insideItemParent.
                _currentItemInside.SetParent(_insideItemParent, true);

                _currentItemInside.transform.localPosition = localPosition;
                _currentItemInside.transform.localRotation = localRotation;
                _currentItemInside.transform.localScale = localScale;

                // Removes every listed component type from the copy and all its children, for
                // example its NetworkIdentity and colliders.
                for (int i = 0; i < _componentsToRemove.Count; i++)
                {
                    Component[] comps = _currentItemInside.GetComponentsInChildren(_componentsToRemove[i]);
                    if (comps != null)
                    {
                        foreach (Component comp in comps)
                        {
                            Destroy(comp);
                        }
                    }
                }
            }

            _currentItemInside.SetGameObjectActive(true);
        }

        /// <summary>
        /// Sync hook: stores the value through the property, whose guard stops the hook from
        /// re-entering, then rebuilds the display copy for the new id.
        /// </summary>
        private void OnInsideItemIDChanged(int itemID)
        {
            Network_insideItemID = itemID;

            SpawnItemInsideIceBlock(_insideItemID);
        }

        public override void OnHarvestBegan()
        {
            base.OnHarvestBegan();
        }

        /// <summary>
        /// The replenish indicator is shown exactly when the floating UI is hidden, and hidden when
        /// it is shown.
        /// </summary>
        protected override void SetFloatingUIVisibility(bool isVisible)
        {
            base.SetFloatingUIVisibility(isVisible);

            if (_replenishableFloatingIndicator != null)
            {
                _replenishableFloatingIndicator.SetUIVisibility(!isVisible);
            }
        }

        /// <summary>
        /// Server-side hit: each call removes one collectable. The hit that brings the count to 0
        /// triggers completion on all clients, on the hitting client's connection and on the server
        /// itself.
        /// </summary>
        public override void OnToolHit(NetworkIdentity sender)
        {
            CallRpcHandleToolHit();

            Utils.AnimatorUtils.SetTrigger(_animator, "ToolHit");

            // Resetting this timer to prevent animation overlap
            _deadlockTimer = 4.0f;

            if (_currentAmountOfCollectables > 0)
            {
                // Example: 3 collectables become 2 and the new amount is pushed through
                // UpdateCollectableAmount; from 1 the count reaches 0 and completion runs instead.
                Network_currentAmountOfCollectables = _currentAmountOfCollectables - 1;

                if (_currentAmountOfCollectables > 0)
                {
                    UpdateCollectableAmount(_currentAmountOfCollectables);
                }
                else if (_currentAmountOfCollectables <= 0)
                {
                    Network_currentAmountOfCollectables = 0;

                    CallRpcHandleHarvestingComplete();
                    CallTargetHandleHarvestingComplete(sender.connectionToClient);

                    HandleHarvestingComplete();
                }
            }

            // Saves after every hit, including hits on an already empty node.
            Save();
        }

        /// <summary>
        /// Removes _instantTapValueDecrease - 1 collectables but never goes below 1. Example: 10
        /// with a tap value of 4 becomes 7, while 2 becomes -1 and is raised to 1.
        /// </summary>
        private void HandleInstantToolHit()
        {
            if (_currentAmountOfCollectables > 0)
            {
                Network_currentAmountOfCollectables = _currentAmountOfCollectables - (_instantTapValueDecrease - 1);

                if (_currentAmountOfCollectables < 1)
                {
                    Network_currentAmountOfCollectables = 1;
                }

                if (_player == null)
                {
                    Debug.LogError("MiningHarvestable -- No Access to player");
                    return;
                }

                CallRpcHandleInstantToolHit();
                Utils.AnimatorUtils.SetTrigger(_player.Animator, "InstantToolHit");
            }
        }

        protected override void UpdateCollectableAmount(int amount)
        {
            base.UpdateCollectableAmount(amount);

            // Forcing this to disappear once we are updating it
            if (!base.isServer)
            {
                SetFloatingUIVisibility(false);
            }
        }

        /// <summary>
        /// Runs on the server from OnToolHit and on clients through RpcHandleHarvestingComplete,
        /// and drives only the Harvested bool and the Harvest trigger.
        /// </summary>
        protected override void HandleHarvestingComplete()
        {
            Utils.AnimatorUtils.SetBool(_animator, "Harvested", true);
            Utils.AnimatorUtils.SetTrigger(_animator, "Harvest");
        }

        // This RPC is only for the animation of the tool hit
        [ClientRpc]
        private void RpcHandleToolHit()
        {
            Utils.AnimatorUtils.SetTrigger(_animator, "ToolHit");
        }

        [ClientRpc]
        private void RpcHandleInstantToolHit()
        {
            Utils.AnimatorUtils.SetTrigger(_player.Animator, "InstantToolHit");
        }

        // This RPC is solely for the animation purposes
        [ClientRpc]
        private void RpcHandleHarvestingComplete()
        {
            HandleHarvestingComplete();
        }

        /// <summary>
        /// RPC hashes, assigned and registered in the static constructor and written into each
        /// outgoing RPC.
        /// </summary>
        static int kRpcRpcHandleToolHit;
        static int kRpcRpcHandleInstantToolHit;
        static int kRpcRpcHandleHarvestingComplete;

        /// <summary>
        /// SyncVar setter: on a host (local client active) it runs OnInsideItemIDChanged first,
        /// guarded by syncVarHookGuard so the hook's own assignment does not recurse. It then
        /// stores the value and sets dirty bit 32768, which OnSerialize checks.
        /// </summary>
        public int Network_insideItemID
        {
            get { return _insideItemID; }
            set
            {
                if (NetworkServer.localClientActive && !syncVarHookGuard)
                {
                    syncVarHookGuard = true;
                    OnInsideItemIDChanged(value);
                    syncVarHookGuard = false;
                }
                SetSyncVar(value, ref _insideItemID, 32768u);
            }
        }

        /// <summary>
        /// Client-side dispatchers registered against the hashes; each refuses to run without an
        /// active client, then casts the target and calls the RPC body.
        /// </summary>
        protected static void InvokeRpcRpcHandleToolHit(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcHandleToolHit called on server.");
                return;
            }
            ((MiningHarvestable)obj).RpcHandleToolHit();
        }

        protected static void InvokeRpcRpcHandleInstantToolHit(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcHandleInstantToolHit called on server.");
                return;
            }
            ((MiningHarvestable)obj).RpcHandleInstantToolHit();
        }

        protected static void InvokeRpcRpcHandleHarvestingComplete(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcHandleHarvestingComplete called on server.");
                return;
            }
            ((MiningHarvestable)obj).RpcHandleHarvestingComplete();
        }

        /// <summary>
        /// Server-only sender: writes a header, the registered hash and this object's netId, then
        /// sends on channel 0 under the RPC's name. Called from a client, it only logs an error.
        /// </summary>
        public void CallRpcHandleToolHit()
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcHandleToolHit called on client.");
                return;
            }
            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)2);
            writer.WritePackedUInt32((uint)kRpcRpcHandleToolHit);
            writer.Write(GetComponent<NetworkIdentity>().netId);
            SendRPCInternal(writer, 0, "RpcHandleToolHit");
        }

        public void CallRpcHandleInstantToolHit()
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcHandleInstantToolHit called on client.");
                return;
            }
            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)2);
            writer.WritePackedUInt32((uint)kRpcRpcHandleInstantToolHit);
            writer.Write(GetComponent<NetworkIdentity>().netId);
            SendRPCInternal(writer, 0, "RpcHandleInstantToolHit");
        }

        public void CallRpcHandleHarvestingComplete()
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcHandleHarvestingComplete called on client.");
                return;
            }
            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)2);
            writer.WritePackedUInt32((uint)kRpcRpcHandleHarvestingComplete);
            writer.Write(GetComponent<NetworkIdentity>().netId);
            SendRPCInternal(writer, 0, "RpcHandleHarvestingComplete");
        }

        /// <summary>
        /// Maps each hash to its dispatcher for this type; the senders write the same hash values,
        /// so both must stay in step.
        /// </summary>
        static MiningHarvestable()
        {
            kRpcRpcHandleToolHit = -1088055734;
            NetworkBehaviour.RegisterRpcDelegate(typeof(MiningHarvestable), kRpcRpcHandleToolHit, InvokeRpcRpcHandleToolHit);
            kRpcRpcHandleInstantToolHit = -683403413;
            NetworkBehaviour.RegisterRpcDelegate(typeof(MiningHarvestable), kRpcRpcHandleInstantToolHit, InvokeRpcRpcHandleInstantToolHit);
            kRpcRpcHandleHarvestingComplete = 392412515;
            NetworkBehaviour.RegisterRpcDelegate(typeof(MiningHarvestable), kRpcRpcHandleHarvestingComplete, InvokeRpcRpcHandleHarvestingComplete);
            NetworkCRC.RegisterBehaviour("MiningHarvestable", 0);
        }

        /// <summary>
        /// Full writes (forceAll) write the id unconditionally. Delta writes first write the dirty
        /// mask and add the id only when bit 32768 is set, returning true when they wrote it.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool flag = base.OnSerialize(writer, forceAll);
            if (forceAll)
            {
                writer.WritePackedUInt32((uint)_insideItemID);
                return true;
            }
            writer.WritePackedUInt32(base.syncVarDirtyBits);
            if ((base.syncVarDirtyBits & 32768u) != 0u)
            {
                writer.WritePackedUInt32((uint)_insideItemID);
                return true;
            }
            return flag;
        }

        /// <summary>
        /// Mirrors OnSerialize: the initial state reads the id directly with no hook, while updates
        /// read the mask and pass a new id to OnInsideItemIDChanged so the display copy is rebuilt.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
            if (initialState)
            {
                _insideItemID = (int)reader.ReadPackedUInt32();
                return;
            }
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 32768) != 0)
            {
                OnInsideItemIDChanged((int)reader.ReadPackedUInt32());
            }
        }
    }
}
