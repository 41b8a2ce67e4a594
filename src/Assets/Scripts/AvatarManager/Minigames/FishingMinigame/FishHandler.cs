/*
 * Mirrors the server's synced fish list as local Fish objects with spawned prefabs and animates
 * them every client frame. Client setup replays each existing synced entry as an add and then
 * subscribes to the list callback. Later adds, inserts, sets and removals then keep _fishes
 * index-aligned with _syncedFishes and raise FishAdded, FishChanged or FishRemoved. Swimming fish
 * steer toward their target, attacking fish do the same with quadrupled speed and faster turning,
 * and idle or hooked fish stay still. Positions live on a plane mapped to world x and z at a fixed
 * swimming depth.
 */
using System;
using System.Collections.Generic;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar {
    public partial class FishHandler : NetworkedAvatarMonoBehaviour {
        [SerializeField] private FishingMinigame _minigame;
        [SerializeField] private BoxCollider _fishBounds;
        [Tooltip("In units per second")]
        [SerializeField] private float _fishSpeed = 0.4f;

        [Tooltip("In radians per second")]
        [SerializeField] private float _fishTurningSpeed = 0.5f;
        [SerializeField] private float _swimmingDepth = -1.5f;
        /// <summary>
        /// Within this distance a fish moves straight at its target and turns faster.
        /// </summary>
        [SerializeField] private float _distanceThreshold = 0.75f;
        /// <summary>
        /// AddFishClient throws KeyNotFoundException for a type missing from this map.
        /// </summary>
        [SerializeField] private Dictionary<FishType, string> _fishPrefabPaths = new Dictionary<FishType, string> {
            {FishType.COMMON, "NetworkedPrefabs/Characters/Fish_Lubber"},
            {FishType.UNCOMMON, "NetworkedPrefabs/Characters/Fish_Whipper"},
            {FishType.RARE, "NetworkedPrefabs/Characters/Fish_Snapper"},
        };
        /// <summary>
        /// Client mirror of _syncedFishes, kept at matching indices. It is created in SetupAsClient
        /// or Init.
        /// </summary>
        private List<Fish> _fishes;
        [SerializeField] private FishSyncList _syncedFishes = new FishSyncList();

        [SerializeField] private Dictionary<FishType, float> _hookCheckIntervalByFishType = new Dictionary<FishType, float> {
            {FishType.COMMON, 3},
            {FishType.UNCOMMON, 5},
            {FishType.RARE, 10},
        };
        private Dictionary<FishingMinigameSpot, Fish> _hookedFishLookup = new Dictionary<FishingMinigameSpot, Fish>();
        [SerializeField] private float _fishCatchDistance = 3f;

        public delegate void FishEvent(Fish fish);

        public event FishEvent FishChanged;
        public event FishEvent FishAdded;
        public event FishEvent FishRemoved;

        protected override void SetupAsLocalClient() {
        }

        protected override void SetupAsClient(bool localClientReady)
        {
            _fishes = new List<Fish>(_syncedFishes.Count);
            for(int i = 0; i < _syncedFishes.Count; i++) {
                // Replaying with OP_ADD at index i inserts each fish at its synced position, so
                // the order matches the server's list.
                OnFishChangedEvent(SyncList<SyncedFish>.Operation.OP_ADD, i);
            }
            // The subscription comes after the replay, so the existing entries are not added
            // twice.
            _syncedFishes.Callback += OnFishChangedEvent;
        }

        protected override void OnClientUpdate() {
            for(int i = 0; i < _fishes.Count; i++)
            {
                switch(_fishes[i].State) {
                    case FishState.IDLE:
                        break;
                    case FishState.SWIMMING:
                        FishMove(_fishes[i]);
                        UpdateFishObjectPosition(_fishes[i]);
                        break;
                    case FishState.ATTACKING_HOOK:
                        FishAttack(_fishes[i]);
                        UpdateFishObjectPosition(_fishes[i]);
                        break;
                    case FishState.HOOKED:
                        break;
                }
            }
        }

        public void AddFishClient(FishType type, Vector2 position, long uniqueId, int index) {
            // The prefab spawns at the fish's plane position, lifted to swimming depth.
            GameObject fishGameObject = GameObjectUtils.InstantiateResource(_fishPrefabPaths[type], Vector2To3(position), Quaternion.identity);
            Fish fish = new Fish(position, type, fishGameObject, true, uniqueId);
            // Inserting at the given index, rather than appending, keeps the list aligned with the
            // synced list. Passing client true keeps the server's id.
            _fishes.Insert(index, fish);
        }

        public void RemoveFishClient(long uniqueId) {
            // FindIndex gives -1 when no fish has the id, and RemoveFish(int) ignores that.
            RemoveFish(_fishes.FindIndex((Fish x) => {
                return x.UniqueId == uniqueId;
            }));
        }

        // Applies a change of the server's fish list to the client's fishes, which are kept at the same indices.
        private void OnFishChangedEvent(SyncList<SyncedFish>.Operation op, int index) {
            switch(op) {
                case SyncList<SyncedFish>.Operation.OP_ADD:
                case SyncList<SyncedFish>.Operation.OP_INSERT:
                    SyncedFish added = _syncedFishes[index];
                    AddFishClient((FishType)added.Type, added.Position, added.UniqueId, index);
                    // Copied after construction because the client constructor starts in state 0
                    // with the target at the position.
                    _fishes[index].State = (FishState)added.State;
                    _fishes[index].Target = added.Target;
                    FishAdded?.Invoke(_fishes[index]);
                    break;
                case SyncList<SyncedFish>.Operation.OP_SET:
                case SyncList<SyncedFish>.Operation.OP_DIRTY:
                    // Only state and target are synced here. The fish keeps its locally simulated
                    // position.
                    Fish changed = _fishes[index];
                    changed.State = (FishState)_syncedFishes[index].State;
                    changed.Target = _syncedFishes[index].Target;
                    FishChanged?.Invoke(changed);
                    break;
                default:
                    // Removed or cleared: drop the fishes that the server no longer has
                    for(int i = _fishes.Count - 1; i >= 0; i--) {
                        Fish fish = _fishes[i];
                        bool kept = false;
                        foreach(SyncedFish synced in _syncedFishes) {
                            kept |= synced.UniqueId == fish.UniqueId;
                        }
                        if(!kept) {
                            RemoveFish(i);
                            FishRemoved?.Invoke(fish);
                        }
                    }
                    break;
            }
        }

        public event FishEvent FishBites;

        /// <summary>
        /// Makes an empty list and falls back to components on the same object when the inspector
        /// left them unset.
        /// </summary>
        public void Init() {
            _fishes = new List<Fish>();

            if(_minigame == null)
                _minigame = GetComponent<FishingMinigame>();

            if(_fishBounds == null)
                _fishBounds = GetComponent<BoxCollider>();
        }
        
        private void UpdateFishObjectPosition(Fish fish) {
            if(fish.CurrentGameObject != null) {
                fish.CurrentGameObject.transform.position = Vector2To3(fish.Position);
            }
        }

        public void RemoveFish(Fish fish) {
            int fishIndex = _fishes.IndexOf(fish);
            RemoveFish(fishIndex);
        }

        public void RemoveFish(int index) {
            // Out-of-range indexes, including -1 from a failed lookup, do nothing.
            if(index < 0 || index >= _fishes.Count)
                return;

            Fish fish = _fishes[index];

            if(fish != null && _fishes.Contains(fish)) {
                // Removes the entry and destroys its scene object together.
                _fishes.RemoveAt(index);
                Destroy(fish.CurrentGameObject);
            }
        }

        public int FishCount() {
            return _fishes.Count;
        }

        /// <summary>
        /// Return true once the fish has reached its target.
        /// </summary>
        private bool FishMove(Fish fish) {
            if(fish.FishAnimator != null) {
                AnimatorUtils.SetBool(fish.FishAnimator, "FastSwim", false);
            }

            if(fish.CurrentGameObject != null) {
                bool targeting = Vector2.Distance(fish.Target, fish.Position) < _distanceThreshold;
                Vector2 rVector = fish.Target - fish.Position;

                // A max magnitude delta of 0 keeps the forward vector's length, so the point
                // computed below lies one unit ahead along the new facing.
                Vector3 resultVector3 = Vector3.RotateTowards(fish.CurrentGameObject.transform.forward, Vector2To3(rVector, true), 
                                                    (targeting ? _fishTurningSpeed * 4 : _fishTurningSpeed) * Time.deltaTime, 0) ;
                Vector2 resultVector2 = (Vector3To2(resultVector3) + fish.Position);

                fish.CurrentGameObject.transform.rotation = Quaternion.LookRotation(resultVector3);
                if(targeting) {
                    fish.Position = Vector2.MoveTowards(fish.Position, fish.Target,
                                        _fishSpeed * Time.deltaTime);
                } else {
                    fish.Position = Vector2.MoveTowards(fish.Position, resultVector2,
                                            _fishSpeed * Time.deltaTime);
                }
            }
            UpdateFishObjectPosition(fish);
            
            if(fish.Position == fish.Target)
                return true;
            return false;
        }

        private bool FishAttack(Fish fish) {
            if(fish.FishAnimator != null) {
                // FastSwim is true while attacking and false while swimming.
                AnimatorUtils.SetBool(fish.FishAnimator, "FastSwim", true);
            }

            if(fish.CurrentGameObject != null) {
                // Comparing squared lengths against the squared threshold matches a plain distance
                // check.
                bool targeting = (fish.Target - fish.Position).sqrMagnitude < _distanceThreshold * _distanceThreshold;
                Vector2 rVector = fish.Target - fish.Position;

                Vector3 resultVector3 = Vector3.RotateTowards(fish.CurrentGameObject.transform.forward, 
                                                            Vector2To3(rVector, true), 
                                                            (targeting ? _fishTurningSpeed * 8f : _fishTurningSpeed * 4f) * Time.deltaTime, 0);
                Vector2 resultVector2 = Vector3To2(resultVector3) + fish.Position;

                fish.CurrentGameObject.transform.rotation = Quaternion.LookRotation(resultVector3);
                if(targeting) {
                    fish.Position = Vector2.MoveTowards(fish.Position, fish.Target, 
                                                        _fishSpeed * 4 * Time.deltaTime);
                } else {
                    fish.Position = Vector2.MoveTowards(fish.Position, resultVector2, 
                                                        _fishSpeed * 4 * Time.deltaTime);
                }
            }
            UpdateFishObjectPosition(fish);

            // Counts as arrived within 0.1 units, since the squared distance must be under 0.01.
            return ((fish.Target - fish.Position).sqrMagnitude < 0.01f);
        }

        public Vector3 WorldPositionOfFish(Fish fish) {
            return Vector2To3(fish.Position);
        }

        private Vector3 Vector2To3(Vector2 v, bool isRotationVector = false) {
            // Direction vectors get y 0, so LookRotation stays horizontal. Positions get the
            // swimming depth.
            return new Vector3(v.x, isRotationVector ? 0 : _swimmingDepth, v.y);
        }

        private Vector2 Vector3To2(Vector3 v) {
            // Drops the world height and keeps x and z as the plane coordinates.
            return new Vector2(v.x, v.z);
        }

        // *********** SERVER *************
        protected override void SetupAsServer() {
        }

        protected override void OnServerUpdate()
        {
        }
    }
}
