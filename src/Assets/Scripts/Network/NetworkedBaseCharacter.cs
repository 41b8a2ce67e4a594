using DraroZo.Avatar.Audio;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;

namespace DraroZo.Avatar {
    [RequireComponent(typeof(NavMeshAgent))]
    public abstract class NetworkedBaseCharacter : NetworkedAvatarMonoBehaviour {
        #region Fields

        [SerializeField]
        protected NavMeshAgent _agent;
        [SerializeField]
        protected Animator _animator;

        protected InteractableAudioHandler _audioHandler;
        protected float _minDistanceFromDestination;
        [SyncVar(hook = "OnDestinationSet")]
        protected Vector3 _currentDestination;

        #endregion

        #region Properties

        public NavMeshAgent Agent {
            get { return _agent; }
        }

        public Animator Animator {
            get { return _animator; }
        }

        #endregion

        #region Protected Methods

        protected virtual void Awake() {
            if (_animator == null) {
                _animator = GetComponentInChildren<Animator>();
            }
            if (_agent == null) {
                _agent = GetComponentInChildren<NavMeshAgent>();
            }

            _audioHandler = GetComponent<InteractableAudioHandler>();
        }

        protected virtual void Start() {

        }

        protected virtual void OnEnable() {

        }

        protected override void SetupAsClient(bool localClientReady) {
            if (localClientReady) {
                // Skip any movement so that charactesr appear where they should be in the clients that spawn late
                if (_agent != null) {
                    _agent.Warp(_currentDestination);
                }
                OnDestinationSet(_currentDestination);
            }
        }

        protected override void OnClientUpdate() {
            AnimatorUtils.SetBool(_animator, "walk", _agent != null && _agent.velocity.sqrMagnitude > 0.3f);
        }

        protected virtual void OnDisable() {

        }

        protected virtual void OnDestroy() {

        }

        public virtual void MoveTo(Vector3 destination, float minDistance = 0) {
            CallCmdMoveTo(destination, minDistance);
        }

        public virtual void StopMovement() {
            CallCmdStopMovement();
        }

        protected virtual void OnDestinationSet(Vector3 destination) {
            if (_agent != null) {
                _agent.SetDestination(destination);
            }
        }

        #endregion

        #region Network Methods

        [Command]
        protected void CmdMoveTo(Vector3 destination, float minDistance) {
            HandleCmdMoveTo(destination, minDistance);
        }

        [Command]
        protected void CmdStopMovement() {
            HandleCmdStopMovement();
        }

        [ServerCallback]
        protected virtual void HandleCmdMoveTo(Vector3 destination, float minDistance = 0) {
            if (!NetworkServer.active) return;
            if (_currentDestination == destination) return;

            _minDistanceFromDestination = minDistance;
            Network_currentDestination = destination;
            OnDestinationSet(_currentDestination);
        }

        [ServerCallback]
        protected virtual void HandleCmdStopMovement() {
            if (!NetworkServer.active) return;

            RpcStopMovement();
            if (_agent != null) {
                _agent.ResetPath();
            }
        }

        [ClientRpc]
        private void RpcStopMovement() {
            HandleRpcStopMovement();
        }

        [ClientCallback]
        protected virtual void HandleRpcStopMovement() {
            if (!NetworkClient.active) return;

            if (_agent != null) {
                _agent.ResetPath();
            }
        }

        #endregion
    }
}
