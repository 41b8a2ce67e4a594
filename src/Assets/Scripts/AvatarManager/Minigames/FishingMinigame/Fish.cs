/*
 * Holds one fish of the fishing minigame: its 2D position and target, type, state, timers and
 * scene object. The int constructor builds a fish from synced values. The GameObject constructor
 * chains to it, wraps a spawned object, picks a random wait time and starts the timers. Converting
 * to SyncedFish hands the fish to SyncedFish's constructor.
 */
using System;
using UnityEngine;

namespace DraroZo.Avatar {
    public partial class Fish {
        private Animator _fishAnimator;
        private float _waitTime;

        public long UniqueId;
        public FishingMinigameSpot TargetSpot;
        public GameObject CurrentGameObject;
        public FishType Type;
        public FishState State;
        public DateTime StateStartTime;
        public DateTime NextHookCheckTime;
        public Vector2 Position;
        public Vector2 Target;

        public Fish(Vector2 position, int type, int state, long id) {
            _waitTime = 2;
            UniqueId = id;
            // Target starts equal to Position, so a new fish has no pending movement.
            Target = Position = position;
            Type = (FishType)type;
            State = (FishState)state;
        }

        public Fish(Vector2 position, FishType type, GameObject gameObject, bool client, long id) : this(position, (int)type, 0, id) {
                CurrentGameObject = gameObject;
                _fishAnimator = CurrentGameObject.GetComponent<Animator>();
                SetNewWaitTime();
                StateStartTime = DateTime.UtcNow;
                // The first hook check falls 15 seconds after creation.
                NextHookCheckTime = DateTime.UtcNow.AddSeconds(15);
                TargetSpot = null;

                if(!client) {
                    // Off the client, the id is the current UTC file time plus the given id. For
                    // example, id 7 adds 7 ticks, so fish made in the same tick with different ids
                    // stay distinct.
                    UniqueId = DateTime.UtcNow.ToFileTimeUtc() + id;
                }
        }

        public Animator FishAnimator {
            get {
                // Fetched lazily because the int constructor never sets the animator.
                if(_fishAnimator == null) {
                    _fishAnimator = CurrentGameObject.GetComponent<Animator>();
                }
                return _fishAnimator;
            }
        }

        public float WaitTime { get { return _waitTime; } }
        public void SetNewWaitTime() {
            // Picks a random float from 1.5 to 6.5.
            _waitTime = UnityEngine.Random.Range(1.5f, 6.5f);
        }

        public int FishItemID {
            get {
                switch(Type) {
                    case FishType.COMMON:
                        return 331;
                    case FishType.UNCOMMON:
                        return 357;
                    case FishType.RARE:
                        return 358;
                    // Types not listed here get the same item id as COMMON.
                    default:
                        return 331;
                }
            }
        }

        public static explicit operator SyncedFish(Fish fish) {
            SyncedFish syncedFish = new SyncedFish(fish);

            return syncedFish;
        }
    }
}
