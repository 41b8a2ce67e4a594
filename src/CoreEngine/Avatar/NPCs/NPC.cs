/*
 * A networked NPC component that, on each client, finds its roaming area, loads its config and its
 * state data by synced unique id, and builds a lookup of behaviour components keyed by behaviour
 * identifier. The server drives clients through client RPCs (behaviour change, player reference,
 * animator parameters, teleport effect) and one target RPC for interaction. Each Call method
 * writes an RPC id, this object's netId and the arguments, and the matching static Invoke handler
 * reads them back in the same order on the client. Five synced fields travel under dirty bits 2
 * through 32, and the two chat-bubble fields pass through hooks that update the label and the
 * bubble animator. A local override can pin the chat bubble and block synced chat updates until it
 * is disabled.
 */
using System.Runtime.InteropServices;

using DraroZo.Services.Client;
using DraroZo.Avatar.Utils;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Audio;

using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;

using TMPro;

namespace DraroZo.Avatar {
    /// <summary>
    /// Unity adds NPCMotor and NPCTracker whenever this component is added, so Setup normally finds
    /// a motor on this object.
    /// </summary>
    [RequireComponent(typeof(NPCMotor))]
    [RequireComponent(typeof(NPCTracker))]
    public class NPC : NetworkedAvatarMonoBehaviour, INetworkInteractable, IRequireServerOperation, IInteractable {
        /// <summary>
        /// Signature of the static interaction event; it receives the character identifier of the
        /// NPC on which a target interaction was handled.
        /// </summary>
        public delegate void NPCEventHandler(CharacterIdentifier characterId);

        /// <summary>
        /// Static, so one subscriber list is shared by every NPC instance; HandleTargetInteract
        /// raises it only when it has subscribers.
        /// </summary>
        public static NPCEventHandler InteractedWithNPC;

        [Header("Component References")]
        [SerializeField]
        protected NavMeshAgent _agent;
        [SerializeField]
        protected Animator _animator;

        /// <summary>
        /// Read from the same GameObject in Awake, not from children and not serialized, so it
        /// stays null when no InteractableAudioHandler sits on the NPC root, and PlayInteractSound
        /// then does nothing.
        /// </summary>
        protected InteractableAudioHandler _audioHandler;
        [SerializeField]
        protected NPCMotor _motor;
        [SerializeField]
        protected NPCEmotionController _emotionController;
        [SerializeField]
        BaseFloatingUIItem _npcCanvas;
        [SerializeField]
        protected GameObject _selectionCircleGroup;

        #region Network Vars
        /// <summary>
        /// Synced through dirty bit 2 with no hook, so clients receive the value without any
        /// callback; behaviour changes on clients reach the state data through RpcChangeBehaviour
        /// instead.
        /// </summary>
        [SyncVar]
        NPCBehaviourIdentifier _currentBehaviourId;
        #endregion

        #region NPC Parameters
        [Header("NPC Parameters")]
        [SerializeField]
        CharacterIdentifier _characterIdentifier;
        [SerializeField]
        protected bool _affectedByMinions;
        #endregion

        #region Chat Controllers
        [Header("Chat UI")]
        [SerializeField]
        RectTransform _chatBubbleGroup;
        [SerializeField]
        Animator _chatBubbleAnimator;
        [SerializeField]
        TextMeshProUGUI _chatBubbleLabel;
        [SerializeField]
        TextMeshProUGUI _chatNameLabel;
        [SerializeField]
        float _chatBubbleVisibilityDuration = 5f;

        /// <summary>
        /// Both chat fields reach clients through their hooks: OnDeserialize hands the new value to
        /// the hook, and the hook stores it through the matching Network_ property.
        /// </summary>
        [SyncVar(hook = "OnChatBubbleMessageUpdated")]
        string _chatBubbleMessage;
        [SyncVar(hook = "OnChatBubbleVisibilityUpdated")]
        bool _chatBubbleVisible;
        protected float _chatBubbleTimer;
        bool _chatBubbleIsTimed;
        /// <summary>
        /// True while a local override pins the chat bubble; both chat hooks return early while it
        /// is set, so synced message and visibility updates are dropped, not queued, and the fields
        /// keep their old values.
        /// </summary>
        bool _blockChatBubbleUpdates;

        #endregion

        #region NPC Gameplay
        /// <summary>
        /// Looked up from _config by CharacterIdentifier in Setup and handed to every behaviour in
        /// InitBehaviours; it stays null if _config was missing.
        /// </summary>
        NPCConfigData _configData;
        /// <summary>
        /// Synced through dirty bit 16; SetupAsClient uses it to fetch this NPC's state data from
        /// the level instance service, so its value must already have arrived when client setup
        /// runs.
        /// </summary>
        [SyncVar]
        long _uniqueId;
        [SyncVar]
        protected bool _npcActive;
        #endregion

        #region Interaction
        [Header("Interaction")]
        [SerializeField]
        int _interactablePriority;
        [SerializeField]
        Transform _interactionPoint;
        #endregion

        #region Effects
        [Header("Effects")]
        [SerializeField]
        GameObject _teleportEffectPrefab;
        #endregion

        /// <summary>
        /// Maps each behaviour identifier to the component that implements it; created lazily by
        /// the first TryAddBehaviour call and null until then, which HasBehaviour treats as empty.
        /// </summary>
        protected System.Collections.Generic.Dictionary<NPCBehaviourIdentifier, NPCBehaviour> _behaviourLookup;

        /// <summary>
        /// Message ids for the seven client RPCs and the one target RPC; the static constructor
        /// assigns them and registers each with its Invoke handler, and each Call method writes its
        /// id into the message so the receiver can route it.
        /// </summary>
        static int kRpcRpcChangeBehaviour;
        static int kRpcRpcUpdatePlayerReference;
        static int kRpcRpcSetAnimatorInt;
        static int kRpcRpcSetAnimatorFloat;
        static int kRpcRpcSetAnimatorBool;
        static int kRpcRpcSetAnimatorTrigger;
        static int kRpcRpcSpawnTeleportEffect;
        static int kTargetRpcTargetInteract;

        public NPCMotor Motor {
            get {
                return _motor;
            }
        }

        public NetworkIdentity NetworkIdentity {
            get {
                return _networkIdentity;
            }
        }

        public NPCBehaviourIdentifier CurrentBehaviourId {
            get {
                return _currentBehaviourId;
            }
        }

        public CharacterIdentifier CharacterIdentifier {
            get {
                return _characterIdentifier;
            }
        }

        public bool ChatBubbleVisible {
            get {
                return _chatBubbleVisible;
            }
        }

        public int Priority {
            get {
                return _interactablePriority;
            }
        }

        public bool RequireMovement {
            get {
                return false;
            }
        }

        public bool AllowChainedInteractions {
            get {
                return false;
            }
        }

        public bool EndPreviousInteractionOnChainedInteractions {
            get {
                return true;
            }
        }

        protected virtual NPCStateData _stateData { get; set; }

        public virtual NPCStateData StateData {
            get {
                return _stateData;
            }
        }

        public long UniqueId {
            get {
                return _uniqueId;
            }
        }

        /// <summary>
        /// Set only by RpcUpdatePlayerReference on clients; it becomes null when the server sends
        /// no player or an object without IPlayer, and a netId with no local object leaves the
        /// previous value in place.
        /// </summary>
        public IPlayer Player { get; private set; }

        #region Collider Controls
        /// <summary>
        /// Fills serialized references left empty in the inspector by searching this object and its
        /// children, so a prefab may leave them unassigned; the chat bubble animator is not
        /// searched for.
        /// </summary>
        protected virtual void Awake() {
            if (_animator == null) {
                _animator = GetComponentInChildren<Animator>();
            }

            if (_agent == null) {
                _agent = GetComponentInChildren<NavMeshAgent>();
            }

            if (_emotionController == null) {
                _emotionController = gameObject.GetComponentInChildren<NPCEmotionController>();
            }

            _audioHandler = GetComponent<InteractableAudioHandler>();

            AnimatorUtils.UpdateAnimator(_chatBubbleAnimator, 0);
        }

        protected virtual void Start() {

        }

        protected virtual void OnEnable() {

        }

        /// <summary>
        /// The floating canvas is destroyed as a separate GameObject whenever this NPC is
        /// destroyed.
        /// </summary>
        protected virtual void OnDestroy() {
            if(_npcCanvas != null) {
                Destroy(_npcCanvas.gameObject);
            }
        }
        #endregion

        #region Common Update
        /// <summary>
        /// Runs on clients and ties the selection circle to chat bubble visibility, so it replaces
        /// the circle state set in Setup or HandleTargetInteract on its next call.
        /// </summary>
        protected override void OnClientUpdate() {
            GameObjectUtils.SetGameObjectActive(_selectionCircleGroup, ChatBubbleVisible);
        }
        #endregion

        #region Setup
        /// <summary>
        /// Skipped entirely when no level instance service is present, leaving state data, config
        /// and behaviours unset; GetNPC is keyed by the synced _uniqueId.
        /// </summary>
        protected override void SetupAsClient(bool localClientReady) {
            if (_levelInstanceService != null) {
                Setup(_levelInstanceService.GetNPC(_uniqueId, false));

                if(_npcCanvas != null) {
                    _npcCanvas.Setup(transform, true);
                }
            }
        }

        protected override void SetupAsLocalClient() {

        }

        /// <summary>
        /// The motor and roaming area are resolved first and do not depend on config; a missing
        /// _config then stops setup before state data is stored or behaviours are built, so
        /// StateData stays null and HasBehaviour returns false in that case.
        /// </summary>
        protected void Setup(NPCStateData stateData) {
            if (_motor == null) {
                _motor = GetComponentInChildren<NPCMotor>();
            }

            if (_motor != null && _motor.roamingArea == null) { //Try to find roaming area associated with this character ID by default
                // FindObjectsOfType scans the loaded scene; the first area whose AffectsCharacter
                // accepts the character id, cast to int, wins, so with two matching areas the
                // choice follows whatever order Unity returns.
                Object[] roamingAreas = FindObjectsOfType(typeof(NPCRoamingArea));

                foreach (NPCRoamingArea roamingArea in roamingAreas) {
                    if (roamingArea.AffectsCharacter((int)CharacterIdentifier)) {
                        _motor.roamingArea = roamingArea;
                        break;
                    }
                }

                if (_motor.roamingArea == null) {
                    Debug.LogWarning("NPC Awake -- RoamingArea for NPC not found");
                }
            }

            if(_config == null) {
                return;
            }

            // May be null for a character with no config entry; behaviours are still set up with
            // it, and only the name label is skipped.
            _configData = _config.GetNPC(CharacterIdentifier);

            _stateData = stateData;

            // Behaviours must be collected before InitBehaviours runs, since it iterates the
            // lookup; each one then receives this NPC, the config data and the state data.
            SetupBehaviours();
            InitBehaviours();

            // Hidden at setup; later OnClientUpdate calls set it from chat bubble visibility.
            GameObjectUtils.SetGameObjectActive(_selectionCircleGroup, false);

            if (_configData != null) {
                UIUtils.SetText(_chatNameLabel, _configData.Name);
            }
        }

        /// <summary>
        /// A COMMON instance registers only the town behaviour; any other instance type registers
        /// eight behaviours plus minion avoidance when _affectedByMinions is set. Each component
        /// must already be attached to this GameObject, otherwise TryAddBehaviour logs an error and
        /// skips it. Subclasses can override this to register a different set.
        /// </summary>
        protected virtual void SetupBehaviours() {
            if (_levelInstanceService.CurrentInstanceType == InstanceType.COMMON) {
                TryAddBehaviour<CommonTownBehaviour>(NPCBehaviourIdentifier.COMMON_TOWN);
            } else {
                TryAddBehaviour<IdleBehaviour>(NPCBehaviourIdentifier.IDLE);
                TryAddBehaviour<FollowingBehaviour>(NPCBehaviourIdentifier.FOLLOWING);
                TryAddBehaviour<QuestPrewarmBehaviour>(NPCBehaviourIdentifier.QUEST_PREWARM);
                TryAddBehaviour<QuestPrologueBehaviour>(NPCBehaviourIdentifier.QUEST_PROLOGUE);
                TryAddBehaviour<QuestActiveBehaviour>(NPCBehaviourIdentifier.QUEST_ACTIVE);
                TryAddBehaviour<PatrolBehaviour>(NPCBehaviourIdentifier.PATROLLING);
                TryAddBehaviour<MoveToBehaviour>(NPCBehaviourIdentifier.MOVING_TO_TARGET);
                TryAddBehaviour<OnboardingBehaviour>(NPCBehaviourIdentifier.ONBOARDING);

                if (_affectedByMinions == true) {
                    TryAddBehaviour<AvoidMinionsBehaviour>(NPCBehaviourIdentifier.AVOID_MINIONS);
                }
            }

        }
        #endregion        

        public virtual void Interact(PermissionsType permissions) {

        }

        public void EndInteraction() {

        }

        /// <summary>
        /// Falls back to the NPC's own position when no interaction point transform is assigned.
        /// </summary>
        public Vector3 GetInteractionPoint() {
            return _interactionPoint != null ? _interactionPoint.position : transform.position;
        }

        public Vector3 GetPanningPoint() {
            return transform.position;
        }

        #region Behaviours
        /// <summary>
        /// Returns false both when no behaviour has been added yet and when the identifier was
        /// never registered.
        /// </summary>
        public bool HasBehaviour(NPCBehaviourIdentifier behaviourId) {
            if (_behaviourLookup == null || _behaviourLookup.ContainsKey(behaviourId) == false) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A duplicate identifier keeps the first component and logs an error; a missing component
        /// logs an error and adds nothing. Only this GameObject is searched, not its children. For
        /// example, calling it twice with IDLE leaves a single IDLE entry, the first one.
        /// </summary>
        protected void TryAddBehaviour<T>(NPCBehaviourIdentifier behaviourIdentifier) where T : NPCBehaviour {
            if (_behaviourLookup == null) {
                _behaviourLookup = new System.Collections.Generic.Dictionary<NPCBehaviourIdentifier, NPCBehaviour>();
            }

            if (_behaviourLookup.ContainsKey(behaviourIdentifier)) {
                Debug.LogErrorFormat("NPC -- Failed to Add Behaviour {0} with ID {1} (Duplicate behaviour found with same ID", typeof(T).Name, behaviourIdentifier);
                return;
            }

            T behaviour = GetComponent<T>();

            if (behaviour == null) {
                Debug.LogErrorFormat("NPC -- Failed to Add Behaviour {0} for ID {1} (Behaviour's not attached to Gameobject {2}", typeof(T).Name, behaviourIdentifier, name);
                return;
            }

            _behaviourLookup.Add(behaviourIdentifier, behaviour);
        }
        #endregion

        #region Chat Bubble UI
        /// <summary>
        /// Opens the chat bubble with a local message, then blocks the hooks so later synced chat
        /// updates cannot replace it. The block is cleared first because the hooks would otherwise
        /// ignore this call too when an override is already active.
        /// </summary>
        public void OverrideLocalChatBubble(string message) {
            _blockChatBubbleUpdates = false;

            OnChatBubbleVisibilityUpdated(true);
            OnChatBubbleMessageUpdated(message);

            _blockChatBubbleUpdates = true;
        }

        /// <summary>
        /// Lifts the override and hides the bubble; synced updates apply again from the next one
        /// received, but values dropped while blocked are not replayed.
        /// </summary>
        public void DisableLocalChatBubble() {
            _blockChatBubbleUpdates = false;

            OnChatBubbleVisibilityUpdated(false);
        }
        #endregion

        #region Common RPC
        /// <summary>
        /// Forwards the behaviour change to this client's state data; it does nothing when Setup
        /// never stored state data.
        /// </summary>
        [ClientRpc]
        void RpcChangeBehaviour(int behaviourId) {
            if (_stateData != null) {
                _stateData.ChangeBehaviour((NPCBehaviourIdentifier)behaviourId, false);
            }
        }

        /// <summary>
        /// A null identity clears Player; otherwise the identity is resolved to a local object and
        /// its IPlayer component.
        /// </summary>
        [ClientRpc]
        void RpcUpdatePlayerReference(NetworkIdentity playerIdentity) {
            if (playerIdentity == null) {
                Player = null;
                return;
            }

            // FindLocalObject looks up the client scene by netId; if nothing matches, the error is
            // logged and Player keeps its previous value.
            GameObject playerObject = ClientScene.FindLocalObject(playerIdentity.netId);

            if (playerObject == null) {
                Debug.LogErrorFormat("NPC -- RpcUpdatePlayerReference failed, got a Player Identity with Network ID {0} from Server but no matching object was found", playerIdentity.netId);
                return;
            }

            Player = playerObject.GetComponent<IPlayer>();

            if (Player == null) {
                Debug.LogErrorFormat("NPC -- RpcUpdatePlayerReference failed, got a Player Identity with Network ID {0} from Server but the object found is not a Player", playerIdentity.netId);
            }
        }

        /// <summary>
        /// The four animator RPCs pass straight through AnimatorUtils to this NPC's animator, so
        /// parameter names are resolved on each client.
        /// </summary>
        [ClientRpc]
        void RpcSetAnimatorInt(string parameterName, int value) {
            AnimatorUtils.SetInt(_animator, parameterName, value);
        }

        [ClientRpc]
        void RpcSetAnimatorFloat(string parameterName, float value) {
            AnimatorUtils.SetFloat(_animator, parameterName, value);
        }

        [ClientRpc]
        void RpcSetAnimatorBool(string parameterName, bool value) {
            AnimatorUtils.SetBool(_animator, parameterName, value);
        }

        [ClientRpc]
        void RpcSetAnimatorTrigger(string parameterName) {
            AnimatorUtils.SetTrigger(_animator, parameterName);
        }

        /// <summary>
        /// Spawns the effect at the NPC's current position with no rotation; the instance is
        /// neither parented nor tracked here.
        /// </summary>
        [ClientRpc]
        void RpcSpawnTeleportEffect() {
            if (_teleportEffectPrefab != null) {
                Instantiate(_teleportEffectPrefab, transform.position, Quaternion.identity);
            }
        }

        [TargetRpc]
        void TargetInteract(NetworkConnection connection) {
            HandleTargetInteract();
        }

        /// <summary>
        /// Shows the selection circle, raises the static InteractedWithNPC event with this NPC's
        /// character id and plays the interact sound; subclasses can override this to add or
        /// replace steps.
        /// </summary>
        protected virtual void HandleTargetInteract() {
            GameObjectUtils.SetGameObjectActive(_selectionCircleGroup, true);

            if (InteractedWithNPC != null) {
                InteractedWithNPC(_characterIdentifier);
            }

            PlayInteractSound();
        }

        /// <summary>
        /// Public so other code can play the interaction sound without the rest of the interaction
        /// handling.
        /// </summary>
        public void PlayInteractSound() {
            if (_audioHandler != null) {
                _audioHandler.PlayInteractAction();
            }
        }

        /// <summary>
        /// Hook for the synced message, also called by OverrideLocalChatBubble; storing through
        /// Network_chatBubbleMessage keeps the field in step with the displayed text.
        /// </summary>
        void OnChatBubbleMessageUpdated(string message) {
            if (_blockChatBubbleUpdates) { //Override Chat display is active, no need to update text
                return;
            }

            Network_chatBubbleMessage = message;

            UIUtils.SetText(_chatBubbleLabel, message);
        }

        /// <summary>
        /// Drives the bubble through the Visible bool on its animator and stores the value through
        /// Network_chatBubbleVisible.
        /// </summary>
        void OnChatBubbleVisibilityUpdated(bool visible) {
            if (_blockChatBubbleUpdates) { //Override Chat display is active, no need to update visibility
                return;
            }

            Network_chatBubbleVisible = visible;

            AnimatorUtils.SetBool(_chatBubbleAnimator, "Visible", visible);
        }
        #endregion

        #region Common Server
        protected override void SetupAsServer() {

        }

        protected override void OnServerUpdate() {

        }

        /// <summary>
        /// Requires _behaviourLookup to exist; the base SetupBehaviours creates it through its
        /// first TryAddBehaviour call.
        /// </summary>
        void InitBehaviours() {
            foreach (NPCBehaviour behaviour in _behaviourLookup.Values) {
                behaviour.SetupBehaviour(this, _configData, _stateData);
            }
        }
        #endregion

        #region Common Networking

        public void Interact(PermissionsType permissions, NetworkIdentity sender) {
        }

        public void EndInteraction(NetworkIdentity sender) {

        }

        public void HandleAnswer(NPCAnswerIdentifier answerId, bool handleOnHandleAnswerCallback, NetworkIdentity sender) {

        }
        #endregion

        /// <summary>
        /// Stores through SetSyncVar with dirty bit 2, the same bit that OnSerialize and
        /// OnDeserialize test for this field.
        /// </summary>
        public NPCBehaviourIdentifier Network_currentBehaviourId
        {
            get { return _currentBehaviourId; }
            [param: In]
            set { SetSyncVar(value, ref _currentBehaviourId, 2u); }
        }

        public string Network_chatBubbleMessage
        {
            get { return _chatBubbleMessage; }
            [param: In]
            set
            {
                var newValue = value;
                ref var local = ref _chatBubbleMessage;
                const uint dirtyBit = 4;
                // Trace on a host: OnChatBubbleMessageUpdated calls this setter, which raises the
                // guard and calls the hook again; that inner hook call reaches this setter with
                // the guard up, so it only stores the value, and the outer setter then stores it
                // as well.
                if (NetworkServer.localClientActive && !syncVarHookGuard)
                {
                    syncVarHookGuard = true;
                    OnChatBubbleMessageUpdated(value);
                    syncVarHookGuard = false;
                }
                SetSyncVar(newValue, ref local, dirtyBit);
            }
        }

        /// <summary>
        /// Same pattern as the message property, using bit 8 and the visibility hook.
        /// </summary>
        public bool Network_chatBubbleVisible
        {
            get { return _chatBubbleVisible; }
            [param: In]
            set
            {
                var newValue = value;
                ref var local = ref _chatBubbleVisible;
                const uint dirtyBit = 8;
                if (NetworkServer.localClientActive && !syncVarHookGuard)
                {
                    syncVarHookGuard = true;
                    OnChatBubbleVisibilityUpdated(value);
                    syncVarHookGuard = false;
                }
                SetSyncVar(newValue, ref local, dirtyBit);
            }
        }

        /// <summary>
        /// Bits 16 and 32 hold the unique id and the active flag; neither has a hook.
        /// </summary>
        public long Network_uniqueId
        {
            get { return _uniqueId; }
            [param: In]
            set { SetSyncVar(value, ref _uniqueId, 16u); }
        }

        public bool Network_npcActive
        {
            get { return _npcActive; }
            [param: In]
            set { SetSyncVar(value, ref _npcActive, 32u); }
        }

        /// <summary>
        /// Each Invoke handler runs on the receiving client, refuses to run when no client is
        /// active, and reads the arguments in exactly the order the matching Call method wrote
        /// them.
        /// </summary>
        protected static void InvokeRpcRpcChangeBehaviour(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcChangeBehaviour called on server.");
                return;
            }
            ((NPC)obj).RpcChangeBehaviour((int)reader.ReadPackedUInt32());
        }

        protected static void InvokeRpcRpcUpdatePlayerReference(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcUpdatePlayerReference called on server.");
                return;
            }
            ((NPC)obj).RpcUpdatePlayerReference(reader.ReadNetworkIdentity());
        }

        /// <summary>
        /// The int value travels as a packed unsigned integer; for example, -1 is written as
        /// 4294967295, and the cast back to int restores -1.
        /// </summary>
        protected static void InvokeRpcRpcSetAnimatorInt(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcSetAnimatorInt called on server.");
                return;
            }
            ((NPC)obj).RpcSetAnimatorInt(reader.ReadString(), (int)reader.ReadPackedUInt32());
        }

        protected static void InvokeRpcRpcSetAnimatorFloat(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcSetAnimatorFloat called on server.");
                return;
            }
            ((NPC)obj).RpcSetAnimatorFloat(reader.ReadString(), reader.ReadSingle());
        }

        protected static void InvokeRpcRpcSetAnimatorBool(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcSetAnimatorBool called on server.");
                return;
            }
            ((NPC)obj).RpcSetAnimatorBool(reader.ReadString(), reader.ReadBoolean());
        }

        protected static void InvokeRpcRpcSetAnimatorTrigger(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcSetAnimatorTrigger called on server.");
                return;
            }
            ((NPC)obj).RpcSetAnimatorTrigger(reader.ReadString());
        }

        protected static void InvokeRpcRpcSpawnTeleportEffect(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcSpawnTeleportEffect called on server.");
                return;
            }
            ((NPC)obj).RpcSpawnTeleportEffect();
        }

        /// <summary>
        /// The connection handed to TargetInteract is this client's own ready connection, not
        /// anything read from the message.
        /// </summary>
        protected static void InvokeRpcTargetInteract(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("TargetRPC TargetInteract called on server.");
                return;
            }
            ((NPC)obj).TargetInteract(ClientScene.readyConnection);
        }

        /// <summary>
        /// Server-only sender: it writes a header of two shorts, the RPC id, this object's netId
        /// and then the arguments, and sends on channel 0. Any change to the argument order here
        /// needs the same change in the matching Invoke handler.
        /// </summary>
        public void CallRpcChangeBehaviour(int behaviourId)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcChangeBehaviour called on client.");
                return;
            }
            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)2);
            writer.WritePackedUInt32((uint)kRpcRpcChangeBehaviour);
            writer.Write(GetComponent<NetworkIdentity>().netId);
            // Written as a packed uint; InvokeRpcRpcChangeBehaviour casts it back to int before
            // RpcChangeBehaviour casts it to the enum.
            writer.WritePackedUInt32((uint)behaviourId);
            SendRPCInternal(writer, 0, "RpcChangeBehaviour");
        }

        public void CallRpcUpdatePlayerReference(NetworkIdentity playerIdentity)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcUpdatePlayerReference called on client.");
                return;
            }
            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)2);
            writer.WritePackedUInt32((uint)kRpcRpcUpdatePlayerReference);
            writer.Write(GetComponent<NetworkIdentity>().netId);
            // Written as a network identity so the client can read it back with
            // ReadNetworkIdentity; RpcUpdatePlayerReference handles a null result by clearing
            // Player.
            writer.Write(playerIdentity);
            SendRPCInternal(writer, 0, "RpcUpdatePlayerReference");
        }

        public void CallRpcSetAnimatorInt(string parameterName, int value)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcSetAnimatorInt called on client.");
                return;
            }
            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)2);
            writer.WritePackedUInt32((uint)kRpcRpcSetAnimatorInt);
            writer.Write(GetComponent<NetworkIdentity>().netId);
            writer.Write(parameterName);
            writer.WritePackedUInt32((uint)value);
            SendRPCInternal(writer, 0, "RpcSetAnimatorInt");
        }

        public void CallRpcSetAnimatorFloat(string parameterName, float value)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcSetAnimatorFloat called on client.");
                return;
            }
            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)2);
            writer.WritePackedUInt32((uint)kRpcRpcSetAnimatorFloat);
            writer.Write(GetComponent<NetworkIdentity>().netId);
            writer.Write(parameterName);
            writer.Write(value);
            SendRPCInternal(writer, 0, "RpcSetAnimatorFloat");
        }

        public void CallRpcSetAnimatorBool(string parameterName, bool value)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcSetAnimatorBool called on client.");
                return;
            }
            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)2);
            writer.WritePackedUInt32((uint)kRpcRpcSetAnimatorBool);
            writer.Write(GetComponent<NetworkIdentity>().netId);
            writer.Write(parameterName);
            writer.Write(value);
            SendRPCInternal(writer, 0, "RpcSetAnimatorBool");
        }

        public void CallRpcSetAnimatorTrigger(string parameterName)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcSetAnimatorTrigger called on client.");
                return;
            }
            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)2);
            writer.WritePackedUInt32((uint)kRpcRpcSetAnimatorTrigger);
            writer.Write(GetComponent<NetworkIdentity>().netId);
            writer.Write(parameterName);
            SendRPCInternal(writer, 0, "RpcSetAnimatorTrigger");
        }

        public void CallRpcSpawnTeleportEffect()
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcSpawnTeleportEffect called on client.");
                return;
            }
            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)2);
            writer.WritePackedUInt32((uint)kRpcRpcSpawnTeleportEffect);
            writer.Write(GetComponent<NetworkIdentity>().netId);
            SendRPCInternal(writer, 0, "RpcSpawnTeleportEffect");
        }

        /// <summary>
        /// Sends to the single given connection instead of to all clients; a
        /// ULocalConnectionToServer connection is refused with an error.
        /// </summary>
        public void CallTargetInteract(NetworkConnection connection)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("TargetRPC Function TargetInteract called on client.");
                return;
            }
            if (connection is ULocalConnectionToServer)
            {
                Debug.LogError("TargetRPC Function TargetInteract called on connection to server");
                return;
            }
            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)2);
            writer.WritePackedUInt32((uint)kTargetRpcTargetInteract);
            writer.Write(GetComponent<NetworkIdentity>().netId);
            SendTargetRPCInternal(connection, writer, 0, "TargetInteract");
        }

        /// <summary>
        /// Runs once before NPC is first used: it stores each RPC id and registers its Invoke
        /// handler with NetworkBehaviour, so incoming messages carrying that id for an NPC reach
        /// the handler, then registers the behaviour with NetworkCRC under the name NPC.
        /// </summary>
        static NPC()
        {
            kRpcRpcChangeBehaviour = -2112709866;
            NetworkBehaviour.RegisterRpcDelegate(typeof(NPC), kRpcRpcChangeBehaviour, InvokeRpcRpcChangeBehaviour);
            kRpcRpcUpdatePlayerReference = -1342475574;
            NetworkBehaviour.RegisterRpcDelegate(typeof(NPC), kRpcRpcUpdatePlayerReference, InvokeRpcRpcUpdatePlayerReference);
            kRpcRpcSetAnimatorInt = 494368893;
            NetworkBehaviour.RegisterRpcDelegate(typeof(NPC), kRpcRpcSetAnimatorInt, InvokeRpcRpcSetAnimatorInt);
            kRpcRpcSetAnimatorFloat = -1655695510;
            NetworkBehaviour.RegisterRpcDelegate(typeof(NPC), kRpcRpcSetAnimatorFloat, InvokeRpcRpcSetAnimatorFloat);
            kRpcRpcSetAnimatorBool = -1854641124;
            NetworkBehaviour.RegisterRpcDelegate(typeof(NPC), kRpcRpcSetAnimatorBool, InvokeRpcRpcSetAnimatorBool);
            kRpcRpcSetAnimatorTrigger = 2016034630;
            NetworkBehaviour.RegisterRpcDelegate(typeof(NPC), kRpcRpcSetAnimatorTrigger, InvokeRpcRpcSetAnimatorTrigger);
            kRpcRpcSpawnTeleportEffect = -945000288;
            NetworkBehaviour.RegisterRpcDelegate(typeof(NPC), kRpcRpcSpawnTeleportEffect, InvokeRpcRpcSpawnTeleportEffect);
            kTargetRpcTargetInteract = 1909909350;
            NetworkBehaviour.RegisterRpcDelegate(typeof(NPC), kTargetRpcTargetInteract, InvokeRpcTargetInteract);
            NetworkCRC.RegisterBehaviour("NPC", 0);
        }

        /// <summary>
        /// Writes all five synced fields when forceAll is set; otherwise it writes the dirty mask
        /// followed by only the dirty fields in ascending bit order. Returns true when this class
        /// wrote a field or the base reported changes.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool flag;
            bool flag2 = base.OnSerialize(writer, forceAll);
            // Full state is written in the fixed order behaviour id, message, visibility, unique
            // id, active flag, which the initialState branch of OnDeserialize reads back in the
            // same order.
            if (forceAll)
            {
                writer.Write((int)_currentBehaviourId);
                writer.Write(_chatBubbleMessage);
                writer.Write(_chatBubbleVisible);
                writer.WritePackedUInt64((ulong)_uniqueId);
                writer.Write(_npcActive);
                return true;
            }
            // Example: with bits 4 and 16 dirty, the mask 20 is written, then the chat message,
            // then the unique id as a packed ulong; the other fields are left out.
            writer.WritePackedUInt32(base.syncVarDirtyBits);
            flag = false;
            if ((base.syncVarDirtyBits & 2u) != 0u)
            {
                writer.Write((int)_currentBehaviourId);
                flag = true;
            }
            if ((base.syncVarDirtyBits & 4u) != 0u)
            {
                writer.Write(_chatBubbleMessage);
                flag = true;
            }
            if ((base.syncVarDirtyBits & 8u) != 0u)
            {
                writer.Write(_chatBubbleVisible);
                flag = true;
            }
            if ((base.syncVarDirtyBits & 16u) != 0u)
            {
                writer.WritePackedUInt64((ulong)_uniqueId);
                flag = true;
            }
            if ((base.syncVarDirtyBits & 32u) != 0u)
            {
                writer.Write(_npcActive);
                flag = true;
            }
            return flag | flag2;
        }

        /// <summary>
        /// Mirrors OnSerialize: the base reads first, then either the full state or a mask followed
        /// by the fields whose bits are set.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
            if (initialState)
            {
                // The initial state assigns fields directly, so the hooks do not run and the chat
                // label and bubble animator are not updated here.
                _currentBehaviourId = (NPCBehaviourIdentifier)reader.ReadInt32();
                _chatBubbleMessage = reader.ReadString();
                _chatBubbleVisible = reader.ReadBoolean();
                _uniqueId = (long)reader.ReadPackedUInt64();
                _npcActive = reader.ReadBoolean();
                return;
            }
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 2) != 0)
            {
                _currentBehaviourId = (NPCBehaviourIdentifier)reader.ReadInt32();
            }
            if ((num & 4) != 0)
            {
                // Delta chat values go through the hooks; while a local override is active, the
                // value is still read from the stream, which keeps later fields aligned, but the
                // hook discards it.
                OnChatBubbleMessageUpdated(reader.ReadString());
            }
            if ((num & 8) != 0)
            {
                OnChatBubbleVisibilityUpdated(reader.ReadBoolean());
            }
            if ((num & 16) != 0)
            {
                _uniqueId = (long)reader.ReadPackedUInt64();
            }
            if ((num & 32) != 0)
            {
                _npcActive = reader.ReadBoolean();
            }
        }
    }
}
