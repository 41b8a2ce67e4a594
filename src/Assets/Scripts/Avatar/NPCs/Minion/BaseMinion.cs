/*
 * Base for networked minion NPCs. It keeps fallback tuning values editable in the inspector, plus
 * SyncVar copies of speed, ranges, health, action delays and action counts that other code reads
 * through the public properties. On client setup it raises the static MinionAdded event and seeds
 * the animator's health ratio. On each client update it marks the floating UI dirty when the
 * minion has moved. Server setup, server update and damage handling do nothing here.
 */
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
    public abstract partial class BaseMinion : NPC, IAttackable, INetworkInteractable, IRequireServerOperation
    {
        /// <summary>
        /// Signature shared by the static minion events: the minion's unique ID and the minion
        /// itself.
        /// </summary>
        public delegate void MinionEventHandler(long uniqueId, BaseMinion minion);

        [SerializeField]
        [Header("Fallback values")]
        protected float _fallbackSpeed = 3f;

        [SerializeField]
        protected float _fallbackHealth = 3f;

        [SerializeField]
        protected float _fallbackHealthRegenerationTime = 5f;

        [SerializeField]
        protected float _fallbackInitialActionDelay = 15f;

        [SerializeField]
        protected float _fallbackDefaultActionDelay = 120f;

        [SerializeField]
        protected int _fallbackMaxActions = 1;
        [SerializeField]
        protected float _fallbackDetectionRange = 5f;

        [SerializeField]
        protected float _fallbackForgetRange = 7.5f;

        [SerializeField]
        private float _fallbackAttackRange = 1f;

        [SerializeField]
        private float _maxDeathDelay = 1.5f;

        [SerializeField]
        protected BaseHealth _health;

        [SerializeField]
        protected AnimationEventHandler _animationEventHandler;

        [SyncVar]
        protected int _totalActionsTaken;

        [SyncVar]
        protected int _currentActions;

        [SyncVar]
        protected float _defaultSpeed;

        [SyncVar]
        protected float _detectionRange;

        [SyncVar]
        protected float _forgetRange;

        [SyncVar]
        protected float _attackRange;

        [SyncVar]
        protected float _maxHealth;

        [SyncVar]
        protected float _healthRegenerationTime;

        [SyncVar]
        protected float _initialActionDelay;

        [SyncVar]
        protected float _defaultActionDelay;

        [SyncVar]
        protected float _regenerationTimer;

        [SyncVar]
        private bool _minionDestroyed;

        /// <summary>
        /// Position recorded at the last client update. Each update compares against it to detect
        /// movement.
        /// </summary>
        private Vector3 _lastPosition;

        protected MinionConfigData _minionConfig { get; private set; }

        public int CurrentActions => _currentActions;

        public float DefaultSpeed => _defaultSpeed;

        public float DetectionRange => _detectionRange;

        public float ForgetRange => _forgetRange;

        public float AttackRange => _attackRange;

        public virtual Transform AttackTarget => transform;

        /// <summary>
        /// Reinterprets the base state data as MinionStateData. It yields null when the stored
        /// object is of another type.
        /// </summary>
        protected new MinionStateData _stateData
        {
            get
            {
                return base._stateData as MinionStateData;
            }
            set
            {
                base._stateData = value;
            }
        }

        public MinionStateData StateData => _stateData;

        /// <summary>
        /// These events are static, so one subscription hears about every minion rather than a
        /// single instance.
        /// </summary>
        public static event MinionEventHandler MinionAdded;
        public static event MinionEventHandler MinionDied;

        protected override void Awake()
        {
            base.Awake();
            _lastPosition = transform.position;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        protected override void SetupAsClient(bool localClientReady)
        {
            base.SetupAsClient(localClientReady);
            if (MinionAdded != null)
            {
                MinionAdded.Invoke(UniqueId, this);
            }

            if (_health != null)
            {
                // The float cast keeps the ratio fractional; for example, 2 of 3 health gives
                // about 0.67.
                AnimatorUtils.SetFloat(_animator, "CurrentHealth", (float)_health.CurrentHealth / _health.MaxHealth);
            }
        }

        protected override void SetupAsServer()
        {
        }

        protected override void OnClientUpdate()
        {
            base.OnClientUpdate();
            // Inactive minions skip the movement check.
            if (!_npcActive) return;

            if (_lastPosition != transform.position)
            {
                _lastPosition = transform.position;
                // Only a position change marks the floating UI dirty, so a minion standing still
                // triggers no UI refresh.
                if (_floatingUIManager != null)
                {
                    _floatingUIManager.SetDirty();
                }
            }
        }

        protected override void OnServerUpdate()
        {
        }

        public virtual void ReceiveDamage(int damage, NetworkIdentity sender)
        {
        }

        [ClientRpc]
        private void RpcMinionDied()
        {
            // This runs on each client, so every client raises MinionDied locally. The
            // null-conditional call skips the event when nothing has subscribed.
            MinionDied?.Invoke(UniqueId, this);
        }
    }
}
