/*
 * Moves a NavMeshAgent-driven character over a UNet session, where any client asks for a move or
 * stop and the server decides. MoveTo and StopMovement either run the command directly on a host
 * or send it to the server. The server stores the destination in a synced field, and clients
 * receive it through OnDestinationSet, which sets a new path on their agent. Stops are sent to
 * clients as an RPC that clears each client's path. Clients that join late warp straight to the
 * stored destination.
 */
using DraroZo.Avatar.Audio;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;

namespace DraroZo.Avatar {
    /// <summary>
    /// Awake still searches children when the serialized agent field is empty, so the agent may sit
    /// on a child object.
    /// </summary>
    [RequireComponent(typeof(NavMeshAgent))]
    public abstract class NetworkedBaseCharacter : NetworkedAvatarMonoBehaviour {
        #region Fields

        [SerializeField]
        protected NavMeshAgent _agent;
        [SerializeField]
        protected Animator _animator;

        protected InteractableAudioHandler _audioHandler;
        protected float _minDistanceFromDestination;
        /// <summary>
        /// Changes reach clients through OnDestinationSet, not by direct assignment. Dirty bit 2
        /// marks this field in the setter, in OnSerialize and in OnDeserialize, so all three must
        /// keep the same bit.
        /// </summary>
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

        /// <summary>
        /// Components are looked up only when the inspector fields are unset. The audio handler is
        /// read from this object only and may be null.
        /// </summary>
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

        /// <summary>
        /// The initial state has already written _currentDestination without calling the hook.
        /// Warping puts the agent there at once, and the hook call then sets the path.
        /// </summary>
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
            // The threshold applies to squared speed, so "walk" turns on above about 0.55 units
            // per second, since the square root of 0.3 is about 0.548.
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

        /// <summary>
        /// Runs on the server directly and on clients as the sync hook. Writing the property stores
        /// the value and marks it dirty. On a host the setter's guard blocks a second call into
        /// this method.
        /// </summary>
        protected virtual void OnDestinationSet(Vector3 destination) {
            Network_currentDestination = destination;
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
            // A repeated request for the same point is ignored, so the current path is not
            // restarted and no sync is sent.
            if (_currentDestination == destination) return;

            _minDistanceFromDestination = minDistance;
            Network_currentDestination = destination;
            OnDestinationSet(_currentDestination);
        }

        [ServerCallback]
        protected virtual void HandleCmdStopMovement() {
            if (!NetworkServer.active) return;

            // Clears the path on clients, then on the server's own agent. The synced destination
            // is left as it was, so a later MoveTo to that same point is dropped by the equality
            // check in HandleCmdMoveTo.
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

        /// <summary>
        /// Command ids used to route messages; both are set in the static constructor.
        /// </summary>
        static int kCmdCmdMoveTo;
        static int kCmdCmdStopMovement;

        public Vector3 Network_currentDestination
        {
            get { return _currentDestination; }
            set
            {
                // A host's local client never deserializes its own changes, so the hook is run
                // here. The guard is needed because OnDestinationSet writes this property again.
                if (NetworkServer.localClientActive && !syncVarHookGuard)
                {
                    syncVarHookGuard = true;
                    OnDestinationSet(value);
                    syncVarHookGuard = false;
                }
                SetSyncVar(value, ref _currentDestination, 2u);
            }
        }

        /// <summary>
        /// Server entry point for a received message. It reads the Vector3 and then the float, in
        /// the same order CallCmdMoveTo wrote them.
        /// </summary>
        protected static void InvokeCmdCmdMoveTo(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdMoveTo called on client.");
                return;
            }
            ((NetworkedBaseCharacter)obj).CmdMoveTo(reader.ReadVector3(), reader.ReadSingle());
        }

        protected static void InvokeCmdCmdStopMovement(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdStopMovement called on client.");
                return;
            }
            ((NetworkedBaseCharacter)obj).CmdStopMovement();
        }

        /// <summary>
        /// A host calls the command at once. A remote client writes the command id, this object's
        /// netId and the arguments, then sends them on channel 0.
        /// </summary>
        public void CallCmdMoveTo(Vector3 destination, float minDistance)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdMoveTo called on server.");
                return;
            }
            if (base.isServer)
            {
                CmdMoveTo(destination, minDistance);
                return;
            }
            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)5);
            writer.WritePackedUInt32((uint)kCmdCmdMoveTo);
            writer.Write(GetComponent<NetworkIdentity>().netId);
            writer.Write(destination);
            writer.Write(minDistance);
            SendCommandInternal(writer, 0, "CmdMoveTo");
        }

        public void CallCmdStopMovement()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdStopMovement called on server.");
                return;
            }
            if (base.isServer)
            {
                CmdStopMovement();
                return;
            }
            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)5);
            writer.WritePackedUInt32((uint)kCmdCmdStopMovement);
            writer.Write(GetComponent<NetworkIdentity>().netId);
            SendCommandInternal(writer, 0, "CmdStopMovement");
        }

        /// <summary>
        /// Links each command id to its invoker so the server can dispatch incoming messages to
        /// this type.
        /// </summary>
        static NetworkedBaseCharacter()
        {
            kCmdCmdMoveTo = -1743723145;
            NetworkBehaviour.RegisterCommandDelegate(typeof(NetworkedBaseCharacter), kCmdCmdMoveTo, InvokeCmdCmdMoveTo);
            kCmdCmdStopMovement = -1784891940;
            NetworkBehaviour.RegisterCommandDelegate(typeof(NetworkedBaseCharacter), kCmdCmdStopMovement, InvokeCmdCmdStopMovement);
            NetworkCRC.RegisterBehaviour("NetworkedBaseCharacter", 0);
        }

        /// <summary>
        /// A full write, used for initial state, sends the destination with no mask. Otherwise it
        /// writes the dirty mask and adds the destination only when bit 2 is set, returning true
        /// because data was written.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool flag = base.OnSerialize(writer, forceAll);
            if (forceAll)
            {
                writer.Write(_currentDestination);
                return true;
            }
            writer.WritePackedUInt32(base.syncVarDirtyBits);
            if ((base.syncVarDirtyBits & 2u) != 0u)
            {
                writer.Write(_currentDestination);
                return true;
            }
            return flag;
        }

        /// <summary>
        /// Reads in the same layout OnSerialize writes. The initial state is stored without the
        /// hook, and SetupAsClient applies it later. An update with bit 2 set goes through
        /// OnDestinationSet so the agent takes a new path.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
            if (initialState)
            {
                _currentDestination = reader.ReadVector3();
                return;
            }
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 2) != 0)
            {
                OnDestinationSet(reader.ReadVector3());
            }
        }
    }
}
