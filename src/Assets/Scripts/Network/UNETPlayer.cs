/*
 * Carries one player character's actions and their network side. On the owning client, the setup
 * subscribes to local chat and profile events, and the local update runs three small state
 * machines in turn: a pending interaction, an attack and a harvest. Each one waits for the
 * NavMeshAgent to bring the player within range, then does its client-side work and sends a
 * Command. Commands run on the server, and some of them answer with ClientRpcs that every other
 * client replays. The lower region routes each Command and Rpc by a fixed hash through static
 * delegates and writes their arguments in the same order the readers expect.
 */
using System.Collections;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    /// <summary>
    /// The player character ("NetworkedPrefabs/Characters/UNETPlayer"), spawned for each connected client. On the owning
    /// client it is the IPlayer that InputController drives: it walks (NavMeshAgent, through NetworkedBaseCharacter),
    /// interacts with world objects (their client part at once, their server part through CmdInteract), harvests, attacks,
    /// plays and synchronizes its animations and shows the town chat bubbles. The action handlers live on the same object.
    /// </summary>
    public class UNETPlayer : NetworkedBaseCharacter, IPlayer
    {
        /// <summary>
        /// Slack added to every arrival distance in HasArrivedAt. With the default attack range of
        /// 1.5, the player counts as arrived once it is within 1.75 units on the ground plane.
        /// </summary>
        private const float ARRIVAL_TOLERANCE = 0.25f;

        #region Fields

        /// <summary>
        /// Looked up in the children in Awake when left unassigned in the inspector.
        /// </summary>
        [Header("Player Components")]
        [SerializeField]
        private HealthController _healthController;
        [SerializeField]
        private AnimationEventHandler _animationEventHandler;

        /// <summary>
        /// Returned by Priority, for when this player is itself the interactable that another
        /// player taps.
        /// </summary>
        [Header("Interaction")]
        [SerializeField]
        private int _interactablePriority = 50;
        /// <summary>
        /// Degrees per second for the smooth turn in HandleLookTowards. At 60 frames per second
        /// that is 9 degrees a frame.
        /// </summary>
        [SerializeField]
        private float _lookTowardsSpeed = 540f;

        /// <summary>
        /// Seconds between two CmdToolHit calls while harvesting.
        /// </summary>
        [Header("Harvesting and Attacking")]
        [SerializeField]
        private float _toolHitInterval = 1f;
        /// <summary>
        /// Used both as the agent's stopping distance when walking to an attack target and as the
        /// arrival distance that triggers the attack.
        /// </summary>
        [SerializeField]
        private float _attackRange = 1.5f;
        /// <summary>
        /// Damage that the server applies in CmdAttack. It is read on the server instance, not sent
        /// by the client.
        /// </summary>
        [SerializeField]
        private int _attackDamage = 1;

        /// <summary>
        /// Height above the player's position at which the purchase indicator appears.
        /// </summary>
        [Header("Floating UI")]
        [SerializeField]
        private Vector3 _floatingIndicatorOffset = new Vector3(0f, 2f, 0f);
        [SerializeField]
        private RectTransform _chatBubbleGroup;
        [SerializeField]
        private Animator _chatBubbleAnimator;
        [SerializeField]
        private TextMeshProUGUI _chatBubbleLabel;
        [SerializeField]
        private Image _chatBubbleEmojiImage;
        /// <summary>
        /// Seconds a chat bubble stays up. OnClientUpdate counts it down on every client.
        /// </summary>
        [SerializeField]
        private float _chatBubbleVisibilityDuration = 5f;

        /// <summary>
        /// Set on the server through CmdSetProfile and synchronized to every client. Interact reads
        /// it to fill the social popup, and an empty LanroraTag there means nothing has been
        /// received yet.
        /// </summary>
        [SyncVar]
        private SyncedPlayerProfile _profile;

        /// <summary>
        /// Target, permissions and input data held while the player walks to the interaction point.
        /// UpdatePendingInteraction consumes all three together.
        /// </summary>
        private IInteractable _pendingInteractionTarget;
        private PermissionsType _pendingInteractionPermissions;
        private InputInformationData _pendingInputInformation;
        /// <summary>
        /// Non-null only while walking towards an attack. UpdateAttack clears it once the attack is
        /// made or the agent gives up.
        /// </summary>
        private IAttackable _attackTarget;
        private BaseHarvestable _targetHarvestable;
        /// <summary>
        /// False while the player is still walking to _targetHarvestable, true once the harvest
        /// animation has started and tool hits are being timed.
        /// </summary>
        private bool _harvesting;
        private float _toolHitTimer;
        private bool _movementBlocked;
        /// <summary>
        /// Coroutine that clears the current timed bool parameter. It is kept so that a newer timed
        /// animation can cancel it.
        /// </summary>
        private Coroutine _timedAnimationRoutine;
        private float _chatBubbleTimer;
        /// <summary>
        /// Records whether SetupAsLocalClient subscribed to the static service events, so that
        /// OnDestroy removes exactly those handlers.
        /// </summary>
        private bool _listeningToLocalEvents;

        #endregion

        #region Properties

        public HealthController HealthController
        {
            get { return _healthController; }
        }

        public AnimationEventHandler AnimationEventHandler
        {
            get { return _animationEventHandler; }
        }

        public BaseHarvestable TargetHarvestable
        {
            get { return _targetHarvestable; }
        }

        public bool IsLocalPlayer
        {
            get { return isLocalPlayer; }
        }

        public bool IsMovementBlocked
        {
            get { return _movementBlocked; }
        }

        public NetworkIdentity NetworkIdentity
        {
            get { return _networkIdentity; }
        }

        /// <summary>
        /// The IInteractable answers for this player as a target: no chaining, and no walking
        /// before the social popup opens.
        /// </summary>
        public bool AllowChainedInteractions
        {
            get { return false; }
        }

        public bool EndPreviousInteractionOnChainedInteractions
        {
            get { return true; }
        }

        public bool RequireMovement
        {
            get { return false; }
        }

        public int Priority
        {
            get { return _interactablePriority; }
        }

        #endregion

        #region Setup and Update

        protected override void Awake()
        {
            base.Awake();

            // The inspector reference wins. The child search runs only when the field is empty.
            if (_healthController == null)
            {
                _healthController = GetComponentInChildren<HealthController>();
            }
            if (_animationEventHandler == null)
            {
                _animationEventHandler = GetComponentInChildren<AnimationEventHandler>();
            }

            // The bubble starts hidden. ShowChatBubble turns it on and the countdown in
            // OnClientUpdate turns it off.
            GameObjectUtils.SetGameObjectActive(_chatBubbleGroup, false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The events are static, so a player destroyed without this unsubscription would still
            // be called by later chat and profile events.
            if (_listeningToLocalEvents)
            {
                ChatService.TownChatMessageSent -= OnTownChatMessageSent;
                PlayerDataService.PlayerLevelUpdated -= OnPlayerLevelUpdated;
                PlayerDataService.CustomizationUpdated -= OnPlayerProfileUpdated;
            }
        }

        /// <summary>
        /// Runs only for the owning client. Local chat messages and profile changes become Commands
        /// that the server spreads to the others.
        /// </summary>
        protected override void SetupAsLocalClient()
        {
            ChatService.TownChatMessageSent += OnTownChatMessageSent;
            PlayerDataService.PlayerLevelUpdated += OnPlayerLevelUpdated;
            PlayerDataService.CustomizationUpdated += OnPlayerProfileUpdated;
            _listeningToLocalEvents = true;

            // Pushes the profile that is already loaded, so other clients see it without waiting
            // for the next profile change.
            if (_playerDataService != null && _playerDataService.Profile != null)
            {
                CallCmdSetProfile(_playerDataService.Profile);
            }
        }

        protected override void SetupAsServer()
        {
        }

        protected override void OnServerUpdate()
        {
        }

        protected override void OnClientUpdate()
        {
            base.OnClientUpdate();

            // Runs on every client, owner included, so a bubble shown by either ShowChatBubble
            // path hides after _chatBubbleVisibilityDuration seconds.
            if (_chatBubbleTimer > 0f)
            {
                _chatBubbleTimer -= Time.deltaTime;
                if (_chatBubbleTimer <= 0f)
                {
                    SetChatBubbleVisible(false);
                }
            }
        }

        protected override void OnLocalClientUpdate()
        {
            base.OnLocalClientUpdate();

            // Each of these returns at once when its target is null. Only one of them normally
            // does work, because MoveTo clears the other targets.
            UpdatePendingInteraction();
            UpdateAttack();
            UpdateHarvesting();
        }

        #endregion

        #region Movement

        public override void MoveTo(Vector3 destination, float minDistance = 0)
        {
            // A blocked player ignores move orders. Because of this early return, the targets set
            // before the block are not cleared here either.
            if (_movementBlocked)
            {
                return;
            }

            // A new move order cancels what the player was walking towards; callers set a new goal after moving
            EndHarvesting();
            _attackTarget = null;
            _pendingInteractionTarget = null;

            // Stopping distance and destination go to the agent before the base call. The agent is
            // skipped when it is missing or disabled.
            if (_agent != null && _agent.isActiveAndEnabled)
            {
                _agent.stoppingDistance = minDistance;
                _agent.SetDestination(destination);
            }

            base.MoveTo(destination, minDistance);
        }

        public override void StopMovement()
        {
            if (_agent != null && _agent.isActiveAndEnabled)
            {
                _agent.ResetPath();
            }

            base.StopMovement();
        }

        /// <summary>
        /// Moves at once without pathing. The local copy jumps first, then CmdTeleportTo repeats
        /// the warp on the server. Any walk goal is dropped, as in MoveTo.
        /// </summary>
        public void TeleportTo(Vector3 position)
        {
            EndHarvesting();
            _attackTarget = null;
            _pendingInteractionTarget = null;

            if (_agent != null)
            {
                _agent.Warp(position);
            }
            else
            {
                transform.position = position;
            }

            CallCmdTeleportTo(position);
        }

        /// <summary>
        /// Blocking also stops the current path. Unblocking only lifts the flag and does not
        /// restart movement.
        /// </summary>
        public void SetMovementBlocked(bool isBlocked)
        {
            _movementBlocked = isBlocked;
            if (isBlocked)
            {
                StopMovement();
            }
        }

        public void HandleLookTowards(Vector3 point, bool snap = false)
        {
            // Only the horizontal direction counts, so a target above or below does not tilt the
            // player.
            Vector3 direction = point - transform.position;
            direction.y = 0f;
            // A squared length under 0.0001 means the point is within 0.01 units, where
            // LookRotation has no usable direction, so the rotation is left as it is.
            if (direction.sqrMagnitude < 0.0001f)
            {
                return;
            }

            Quaternion targetRotation = Quaternion.LookRotation(direction);
            // Snap turns at once. Otherwise the rotation moves at most _lookTowardsSpeed times
            // deltaTime degrees towards the target, so repeated calls are needed to finish.
            transform.rotation = snap ? targetRotation : Quaternion.RotateTowards(transform.rotation, targetRotation, _lookTowardsSpeed * Time.deltaTime);
        }

        public void UsePortal()
        {
            TriggerAnimation("UsePortal");

            // The animation always plays, but the instance only switches when the player is
            // outside the common area.
            if (_levelInstanceService != null && _levelInstanceService.CurrentInstanceType != InstanceType.COMMON)
            {
                _levelInstanceService.ChangeToCommonArea();
            }
        }

        /// <summary>
        /// Compares horizontal distance only. HasArrivedAt(p, 0) is true within 0.25 units of p.
        /// </summary>
        private bool HasArrivedAt(Vector3 point, float distance)
        {
            Vector3 offset = point - transform.position;
            offset.y = 0f;
            return offset.magnitude <= distance + ARRIVAL_TOLERANCE;
        }

        #endregion

        #region Interaction

        public void SetInteractionTarget(IInteractable target, PermissionsType permissions)
        {
            SetInteractionTarget(target, permissions, null);
        }

        public void SetInteractionTarget(IInteractable target, PermissionsType permissions, InputInformationData data)
        {
            // Tapping oneself is ignored. Other players are handled through their own Interact.
            if (target == null || ReferenceEquals(target, this))
            {
                return;
            }

            // MoveTo clears _pendingInteractionTarget, so the pending fields must be set after it,
            // not before.
            if (target.RequireMovement)
            {
                // Walk to the interaction point first, the interaction starts on arrival
                MoveTo(target.GetInteractionPoint(), 0f);
                _pendingInteractionTarget = target;
                _pendingInteractionPermissions = permissions;
                _pendingInputInformation = data;
                return;
            }

            BeginInteraction(target, permissions, data);
        }

        /// <summary>
        /// Undoes whichever stage the interaction reached: the pending walk, the harvest, the
        /// client part and then, when the target has one, the server part.
        /// </summary>
        public void StopInteraction(IInteractable target)
        {
            if (target == null)
            {
                return;
            }

            if (ReferenceEquals(target, _pendingInteractionTarget))
            {
                _pendingInteractionTarget = null;
            }

            if (_targetHarvestable != null && ReferenceEquals(target, _targetHarvestable))
            {
                EndHarvesting();
            }

            target.EndInteraction();

            NetworkIdentity targetIdentity = GetServerTarget(target);
            if (targetIdentity != null)
            {
                CallCmdEndInteraction(targetIdentity);
            }
        }

        /// <summary>
        /// Another player tapped this one: show who it is
        /// </summary>
        public void Interact(PermissionsType permissions)
        {
            // The popup is only for other players, and only once their synced profile carries a
            // LanroraTag.
            if (isLocalPlayer || _panelManager == null || string.IsNullOrEmpty(_profile.LanroraTag))
            {
                return;
            }

            PopupArgs popupArgs = new PopupArgs();
            popupArgs.StringArgs.Add(_profile.Name);
            popupArgs.StringArgs.Add(_profile.LanroraTag);
            popupArgs.IntArgs.Add(_profile.PlayerLevel);
            // The popup arguments are read by position: the name and LanroraTag strings, the level
            // and a bool telling whether the local player already follows this one.
            popupArgs.ObjectArgs.Add(_playerRelationshipService != null && _playerRelationshipService.IsFollowingPlayer(_profile.LanroraTag));

            _panelManager.ShowDefaultPanel(true, true);
            _panelManager.ShowPopup(PopupIdentifier.SOCIAL_INTERACTION, null, popupArgs);
        }

        public void EndInteraction()
        {
            if (_panelManager != null)
            {
                _panelManager.ClosePopup(PopupIdentifier.SOCIAL_INTERACTION);
            }
        }

        /// <summary>
        /// A player holds no server state of its own for the interactions of others: the social popup is all on the client
        /// </summary>
        public void Interact(PermissionsType permissions, NetworkIdentity sender)
        {
        }

        public void EndInteraction(NetworkIdentity sender)
        {
        }

        public Vector3 GetInteractionPoint()
        {
            return transform.position;
        }

        public Vector3 GetPanningPoint()
        {
            return transform.position;
        }

        /// <summary>
        /// The client part runs first and immediately. The server part is sent only when
        /// GetServerTarget finds a network identity.
        /// </summary>
        private void BeginInteraction(IInteractable target, PermissionsType permissions, InputInformationData data)
        {
            // Client part of the interaction
            target.Interact(permissions);

            // Server part: INetworkInteractable.Interact(permissions, sender), which answers with its TargetRpcs
            NetworkIdentity targetIdentity = GetServerTarget(target);
            if (targetIdentity != null)
            {
                // The input position is sent before the interact Command, so the server-side
                // receiver can have it when its Interact runs.
                if (data != null && target is IRequireInputInformation)
                {
                    CallCmdSetInputInformation(targetIdentity, data.InputPosition);
                }
                CallCmdInteract(targetIdentity, (int)permissions);
            }
        }

        private void UpdatePendingInteraction()
        {
            if (_pendingInteractionTarget == null)
            {
                return;
            }

            // Starts the interaction on arrival within the stopping distance plus tolerance. It
            // also starts it when the agent has no path left and none pending, for example when
            // the destination was unreachable or MoveTo returned early because movement was
            // blocked.
            if (HasArrivedAt(_pendingInteractionTarget.GetInteractionPoint(), _agent != null ? _agent.stoppingDistance : 0f) || (_agent != null && !_agent.pathPending && !_agent.hasPath))
            {
                // The field is cleared before BeginInteraction, so the interaction starts only
                // once even if the target's client code calls back into this player.
                IInteractable target = _pendingInteractionTarget;
                _pendingInteractionTarget = null;
                BeginInteraction(target, _pendingInteractionPermissions, _pendingInputInformation);
            }
        }

        /// <summary>
        /// Returns an identity only for targets that implement both INetworkInteractable and
        /// IRequireServerOperation. Any other target is purely client-side.
        /// </summary>
        private static NetworkIdentity GetServerTarget(IInteractable target)
        {
            IRequireServerOperation serverOperation = target as IRequireServerOperation;
            if (!(target is INetworkInteractable) || serverOperation == null)
            {
                return null;
            }

            return serverOperation.NetworkIdentity;
        }

        #endregion

        #region Attacking

        /// <summary>
        /// Targets without an AttackTarget transform are ignored. The target is stored after
        /// MoveTo, because MoveTo resets _attackTarget.
        /// </summary>
        public void Attack(IAttackable target)
        {
            if (target == null || target.AttackTarget == null)
            {
                return;
            }

            MoveTo(target.AttackTarget.position, _attackRange);
            _attackTarget = target;
        }

        public void ReceiveHit()
        {
            AnimatorUtils.SetTrigger(_animator, "Hit");
        }

        /// <summary>
        /// Plays the hit reaction even when there is no HealthController to take the damage.
        /// </summary>
        public void ReceiveDamage()
        {
            ReceiveHit();

            if (_healthController != null)
            {
                _healthController.ReceiveDamage();
            }
        }

        private void UpdateAttack()
        {
            if (_attackTarget == null)
            {
                return;
            }

            // The target's transform can disappear while walking, for example when the object is
            // destroyed. The attack is then dropped.
            Transform attackTransform = _attackTarget.AttackTarget;
            if (attackTransform == null)
            {
                _attackTarget = null;
                return;
            }

            if (!HasArrivedAt(attackTransform.position, _attackRange))
            {
                // Still short of range and the agent has stopped with no path pending, so it can
                // get no closer. The attack is abandoned rather than retried.
                if (_agent != null && !_agent.pathPending && !_agent.hasPath)
                {
                    // Could not get there
                    _attackTarget = null;
                }
                return;
            }

            // The target is cleared before acting, so each Attack call gives exactly one swing.
            // Attacking again needs a new Attack call.
            IAttackable target = _attackTarget;
            _attackTarget = null;

            StopMovement();
            // Snaps to face the target, so the attack animation points at it in the same frame.
            HandleLookTowards(attackTransform.position, true);
            TriggerAnimation("Attack");

            if (target.NetworkIdentity != null)
            {
                CallCmdAttack(target.NetworkIdentity);
            }
        }

        #endregion

        #region Harvesting

        /// <summary>
        /// Only selects the target. UpdateHarvesting later does the walk check, the start and the
        /// tool hits. Switching to another harvestable first ends the old one so its animation bool
        /// is reset.
        /// </summary>
        public void BeginHarvesting(BaseHarvestable targetHarvestable)
        {
            if (targetHarvestable == null)
            {
                return;
            }

            if (_targetHarvestable != null && _targetHarvestable != targetHarvestable)
            {
                EndHarvesting();
            }

            _targetHarvestable = targetHarvestable;
            _harvesting = false;
        }

        public void EndHarvesting()
        {
            if (_targetHarvestable == null)
            {
                return;
            }

            // The animation bool is only set once harvesting has actually started, so a harvest
            // still in its walking stage has nothing to reset.
            if (_harvesting)
            {
                AnimationDataTuple animationData = _targetHarvestable.HarvestingAnimationData;
                if (animationData != null && !string.IsNullOrEmpty(animationData.BoolParameterName))
                {
                    AnimatorUtils.SetBool(_animator, animationData.BoolParameterName, false);
                }
            }

            _targetHarvestable = null;
            _harvesting = false;
        }

        private void UpdateHarvesting()
        {
            if (_targetHarvestable == null)
            {
                return;
            }

            // First stage: wait until within HarvestingDistance plus tolerance, then stop, face
            // the harvestable and start the harvest animation.
            if (!_harvesting)
            {
                if (!HasArrivedAt(_targetHarvestable.GetInteractionPoint(), _targetHarvestable.HarvestingDistance))
                {
                    // The agent has stopped short with no path left, so the harvest is cancelled
                    // instead of waiting forever.
                    if (_agent != null && !_agent.pathPending && !_agent.hasPath)
                    {
                        // Stopped short of the harvestable
                        EndHarvesting();
                    }
                    return;
                }

                StopMovement();
                HandleLookTowards(_targetHarvestable.transform.position, true);
                _targetHarvestable.OnHarvestBegan();

                if (_targetHarvestable.HarvestingAnimationData != null)
                {
                    StartTimedAnimation(_targetHarvestable.HarvestingAnimationData, false);
                }

                _harvesting = true;
                // The first tool hit comes one full interval after harvesting starts, not at once.
                _toolHitTimer = _toolHitInterval;
                return;
            }

            // Each swing of the tool is a hit on the server, until it reports the harvest complete (EndHarvesting)
            _toolHitTimer -= Time.deltaTime;
            if (_toolHitTimer <= 0f)
            {
                // The timer is reset to the full interval, not carried over, so any overshoot is
                // dropped. With a 1 s interval at 60 frames per second, about one Command goes out
                // every 60 frames.
                _toolHitTimer = _toolHitInterval;
                if (_targetHarvestable.NetworkIdentity != null)
                {
                    CallCmdToolHit(_targetHarvestable.NetworkIdentity);
                }
            }
        }

        #endregion

        #region Animation

        /// <summary>
        /// serverCall true means the call came from the server, so only the local animator is set
        /// and no trigger Command is sent back.
        /// </summary>
        public void StartTimedAnimation(AnimationDataTuple animationData, bool serverCall)
        {
            if (animationData == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(animationData.BoolParameterName))
            {
                AnimatorUtils.SetBool(_animator, animationData.BoolParameterName, true);

                // Stops an earlier timed clear, so it cannot switch off this newer bool early.
                // Without HasDuration the bool stays true until something sets it false, such as
                // EndHarvesting.
                if (_timedAnimationRoutine != null)
                {
                    StopCoroutine(_timedAnimationRoutine);
                    _timedAnimationRoutine = null;
                }
                if (animationData.HasDuration)
                {
                    _timedAnimationRoutine = StartCoroutine(EndTimedAnimationRoutine(animationData.BoolParameterName, animationData.Duration));
                }
            }

            if (!string.IsNullOrEmpty(animationData.TriggerParameterName))
            {
                // A call that came from the server is already on every client
                TriggerAnimation(animationData.TriggerParameterName, !serverCall);
            }
        }

        /// <summary>
        /// Always sets the trigger locally. Only the local player, with synchronize on, forwards it
        /// through CmdTriggerAnimation, which sets it on the server and sends it on to the other
        /// clients.
        /// </summary>
        public void TriggerAnimation(string parameterName, bool synchronize = true)
        {
            if (string.IsNullOrEmpty(parameterName))
            {
                return;
            }

            AnimatorUtils.SetTrigger(_animator, parameterName);

            if (synchronize && isLocalPlayer)
            {
                CallCmdTriggerAnimation(parameterName);
            }
        }

        /// <summary>
        /// Clears the bool after the given number of seconds, unless StartTimedAnimation stopped
        /// this coroutine first.
        /// </summary>
        private IEnumerator EndTimedAnimationRoutine(string boolParameterName, float duration)
        {
            yield return new WaitForSeconds(duration);

            AnimatorUtils.SetBool(_animator, boolParameterName, false);
            _timedAnimationRoutine = null;
        }

        #endregion

        #region Floating UI

        public void ShowItemPurchasedIndicator(string purchasedItemIconPath)
        {
            if (_floatingUIManager != null)
            {
                _floatingUIManager.SpawnItemCollectionIndicator(transform.position + _floatingIndicatorOffset, 1, purchasedItemIconPath);
            }
        }

        private void ShowChatBubble(int emojiId, string message)
        {
            // A negative emojiId, or one with no config entry, falls back to showing the text
            // message. Only one of the two children is active at a time.
            EmojiConfigData emojiData = emojiId >= 0 && _config != null ? _config.GetEmojiData(emojiId) : null;

            if (emojiData != null)
            {
                UIUtils.SetSprite(_chatBubbleEmojiImage, emojiData.IconPath);
                GameObjectUtils.SetGameObjectActive(_chatBubbleEmojiImage, true);
                GameObjectUtils.SetGameObjectActive(_chatBubbleLabel, false);
            }
            else
            {
                UIUtils.SetText(_chatBubbleLabel, message);
                GameObjectUtils.SetGameObjectActive(_chatBubbleLabel, true);
                GameObjectUtils.SetGameObjectActive(_chatBubbleEmojiImage, false);
            }

            SetChatBubbleVisible(true);
            _chatBubbleTimer = _chatBubbleVisibilityDuration;
        }

        private void SetChatBubbleVisible(bool visible)
        {
            GameObjectUtils.SetGameObjectActive(_chatBubbleGroup, visible);
            AnimatorUtils.SetBool(_chatBubbleAnimator, "Visible", visible);
        }

        /// <summary>
        /// The sender shows its own bubble at once. The Command makes the server send it to the
        /// others, and a null message is sent as an empty string.
        /// </summary>
        private void OnTownChatMessageSent(TownChatData messageData)
        {
            ShowChatBubble(messageData.EmojiId, messageData.Message);
            CallCmdSendTownChatMessage(messageData.EmojiId, messageData.Message ?? string.Empty);
        }

        /// <summary>
        /// Level-ups play the UI effect and then go through the same profile push as customization
        /// changes.
        /// </summary>
        private void OnPlayerLevelUpdated(PlayerProfile profile)
        {
            if (_uifxManager != null)
            {
                _uifxManager.HandlePlayerLevelUp(profile.PlayerLevel);
            }

            OnPlayerProfileUpdated(profile);
        }

        private void OnPlayerProfileUpdated(PlayerProfile profile)
        {
            if (profile != null)
            {
                CallCmdSetProfile(profile);
            }
        }

        #endregion

        #region Network Methods

        [Command]
        private void CmdInteract(NetworkIdentity target, int permissions)
        {
            // A null or missing target is ignored. The Command runs on the server and passes this
            // player's identity as the sender.
            INetworkInteractable interactable = target != null ? target.GetComponent<INetworkInteractable>() : null;
            if (interactable != null)
            {
                interactable.Interact((PermissionsType)permissions, _networkIdentity);
            }
        }

        [Command]
        private void CmdEndInteraction(NetworkIdentity target)
        {
            INetworkInteractable interactable = target != null ? target.GetComponent<INetworkInteractable>() : null;
            if (interactable != null)
            {
                interactable.EndInteraction(_networkIdentity);
            }
        }

        [Command]
        private void CmdSetInputInformation(NetworkIdentity target, Vector3 inputPosition)
        {
            IRequireInputInformation receiver = target != null ? target.GetComponent<IRequireInputInformation>() : null;
            if (receiver != null)
            {
                // Rebuilds the input information on the server from the position alone.
                // InputPosition is the only field that travels.
                receiver.SetInputInformation(_networkIdentity, new InputInformationData { InputPosition = inputPosition });
            }
        }

        [Command]
        private void CmdAttack(NetworkIdentity target)
        {
            // Damage comes from this server instance's _attackDamage field. The client only names
            // the target.
            IAttackable attackable = target != null ? target.GetComponent<IAttackable>() : null;
            if (attackable != null)
            {
                attackable.ReceiveDamage(_attackDamage, _networkIdentity);
            }
        }

        [Command]
        private void CmdToolHit(NetworkIdentity target)
        {
            BaseHarvestable harvestable = target != null ? target.GetComponent<BaseHarvestable>() : null;
            if (harvestable != null)
            {
                harvestable.OnToolHit(_networkIdentity);
            }
        }

        [Command]
        private void CmdTeleportTo(Vector3 position)
        {
            // On the server the agent is warped first, so its position matches the client's
            // teleport before HandleCmdMoveTo runs.
            if (_agent != null)
            {
                _agent.Warp(position);
            }
            HandleCmdMoveTo(position);
        }

        [Command]
        private void CmdTriggerAnimation(string parameterName)
        {
            // Sets the trigger on the server's own animator as well, then relays it to the
            // clients.
            AnimatorUtils.SetTrigger(_animator, parameterName);
            CallRpcTriggerAnimation(parameterName);
        }

        [Command]
        private void CmdSendTownChatMessage(int emojiId, string message)
        {
            // The server adds nothing and only relays the message. RpcShowTownChatMessage then
            // skips the sender's own client.
            CallRpcShowTownChatMessage(emojiId, message);
        }

        [Command]
        private void CmdSetProfile(SyncedPlayerProfile profile)
        {
            _profile = profile;
        }

        [ClientRpc]
        private void RpcTriggerAnimation(string parameterName)
        {
            // The owner played it when it asked for it
            if (!isLocalPlayer)
            {
                AnimatorUtils.SetTrigger(_animator, parameterName);
            }
        }

        [ClientRpc]
        private void RpcShowTownChatMessage(int emojiId, string message)
        {
            // The owner showed its bubble in OnTownChatMessageSent, so only the other clients show
            // it here.
            if (!isLocalPlayer)
            {
                ShowChatBubble(emojiId, message);
            }
        }

        #endregion

        #region Network Generated Code

        /// <summary>
        /// Each hash ties a Call method to its delegate below. The writer and the registration for
        /// one method must use the same constant, or the message reaches the wrong handler or none.
        /// </summary>
        private const int kCmdCmdInteract = 1383040311;
        private const int kCmdCmdEndInteraction = -1829153207;
        private const int kCmdCmdSetInputInformation = 2010345237;
        private const int kCmdCmdAttack = -546329175;
        private const int kCmdCmdToolHit = 778162513;
        private const int kCmdCmdTeleportTo = -1224903561;
        private const int kCmdCmdTriggerAnimation = 1730290953;
        private const int kCmdCmdSendTownChatMessage = -388276147;
        private const int kCmdCmdSetProfile = 1140938707;
        private const int kRpcRpcTriggerAnimation = -1495232867;
        private const int kRpcRpcShowTownChatMessage = 905116839;

        /// <summary>
        /// The static constructor registers each Command and Rpc handler once for the type. Every
        /// delegate reads its arguments in exactly the order the matching Call method wrote them.
        /// </summary>
        static UNETPlayer()
        {
            // permissions travels as a packed uint and is cast back to int. With C#'s default
            // unchecked casts, negative values come back unchanged.
            RegisterCommandDelegate(typeof(UNETPlayer), kCmdCmdInteract, (obj, reader) => AsServerPlayer(obj, "CmdInteract")?.CmdInteract(reader.ReadNetworkIdentity(), (int)reader.ReadPackedUInt32()));
            RegisterCommandDelegate(typeof(UNETPlayer), kCmdCmdEndInteraction, (obj, reader) => AsServerPlayer(obj, "CmdEndInteraction")?.CmdEndInteraction(reader.ReadNetworkIdentity()));
            RegisterCommandDelegate(typeof(UNETPlayer), kCmdCmdSetInputInformation, (obj, reader) => AsServerPlayer(obj, "CmdSetInputInformation")?.CmdSetInputInformation(reader.ReadNetworkIdentity(), reader.ReadVector3()));
            RegisterCommandDelegate(typeof(UNETPlayer), kCmdCmdAttack, (obj, reader) => AsServerPlayer(obj, "CmdAttack")?.CmdAttack(reader.ReadNetworkIdentity()));
            RegisterCommandDelegate(typeof(UNETPlayer), kCmdCmdToolHit, (obj, reader) => AsServerPlayer(obj, "CmdToolHit")?.CmdToolHit(reader.ReadNetworkIdentity()));
            RegisterCommandDelegate(typeof(UNETPlayer), kCmdCmdTeleportTo, (obj, reader) => AsServerPlayer(obj, "CmdTeleportTo")?.CmdTeleportTo(reader.ReadVector3()));
            RegisterCommandDelegate(typeof(UNETPlayer), kCmdCmdTriggerAnimation, (obj, reader) => AsServerPlayer(obj, "CmdTriggerAnimation")?.CmdTriggerAnimation(reader.ReadString()));
            RegisterCommandDelegate(typeof(UNETPlayer), kCmdCmdSendTownChatMessage, (obj, reader) => AsServerPlayer(obj, "CmdSendTownChatMessage")?.CmdSendTownChatMessage((int)reader.ReadPackedUInt32(), reader.ReadString()));
            RegisterCommandDelegate(typeof(UNETPlayer), kCmdCmdSetProfile, (obj, reader) => AsServerPlayer(obj, "CmdSetProfile")?.CmdSetProfile(ReadProfile(reader)));
            RegisterRpcDelegate(typeof(UNETPlayer), kRpcRpcTriggerAnimation, (obj, reader) => AsClientPlayer(obj, "RpcTriggerAnimation")?.RpcTriggerAnimation(reader.ReadString()));
            RegisterRpcDelegate(typeof(UNETPlayer), kRpcRpcShowTownChatMessage, (obj, reader) => AsClientPlayer(obj, "RpcShowTownChatMessage")?.RpcShowTownChatMessage((int)reader.ReadPackedUInt32(), reader.ReadString()));
            // Registers this behaviour's name for the network CRC check, with a count of zero.
            NetworkCRC.RegisterBehaviour("UNETPlayer", 0);
        }

        /// <summary>
        /// Used by the Command delegates. On a process without an active server it logs an error
        /// and returns null, and the caller's ?. then skips the call.
        /// </summary>
        private static UNETPlayer AsServerPlayer(NetworkBehaviour obj, string cmdName)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command " + cmdName + " called on client.");
                return null;
            }
            return (UNETPlayer)obj;
        }

        /// <summary>
        /// The Rpc side of AsServerPlayer: the handler runs only when a client is active.
        /// </summary>
        private static UNETPlayer AsClientPlayer(NetworkBehaviour obj, string rpcName)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC " + rpcName + " called on server.");
                return null;
            }
            return (UNETPlayer)obj;
        }

        // Writes the header of a Command to the server; null when this client cannot send one
        private NetworkWriter BeginCommand(int cmdHash, string cmdName)
        {
            // A process without an active client has no connection to send a Command over, so it
            // logs an error and returns null. Each Call method then returns without sending.
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function " + cmdName + " called on server.");
                return null;
            }

            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)5);
            writer.WritePackedUInt32((uint)cmdHash);
            // The header ends with the object's netId, so the receiving side can find this same
            // player before it reads the arguments.
            writer.Write(GetComponent<NetworkIdentity>().netId);
            return writer;
        }

        private NetworkWriter BeginRpc(int rpcHash, string rpcName)
        {
            // Rpcs are only sent from the server. Elsewhere this logs an error and returns null.
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function " + rpcName + " called on client.");
                return null;
            }

            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)2);
            writer.WritePackedUInt32((uint)rpcHash);
            writer.Write(GetComponent<NetworkIdentity>().netId);
            return writer;
        }

        public void CallCmdInteract(NetworkIdentity target, int permissions)
        {
            // On a host the server is in the same process, so the Command runs directly without
            // being serialized. Every CallCmd method below follows this pattern.
            if (isServer)
            {
                CmdInteract(target, permissions);
                return;
            }
            NetworkWriter writer = BeginCommand(kCmdCmdInteract, "CmdInteract");
            if (writer == null) return;
            writer.Write(target);
            writer.WritePackedUInt32((uint)permissions);
            // Sent on channel 0, the channel used by every Command and Rpc in this class.
            SendCommandInternal(writer, 0, "CmdInteract");
        }

        public void CallCmdEndInteraction(NetworkIdentity target)
        {
            if (isServer)
            {
                CmdEndInteraction(target);
                return;
            }
            NetworkWriter writer = BeginCommand(kCmdCmdEndInteraction, "CmdEndInteraction");
            if (writer == null) return;
            writer.Write(target);
            SendCommandInternal(writer, 0, "CmdEndInteraction");
        }

        public void CallCmdSetInputInformation(NetworkIdentity target, Vector3 inputPosition)
        {
            if (isServer)
            {
                CmdSetInputInformation(target, inputPosition);
                return;
            }
            NetworkWriter writer = BeginCommand(kCmdCmdSetInputInformation, "CmdSetInputInformation");
            if (writer == null) return;
            writer.Write(target);
            writer.Write(inputPosition);
            SendCommandInternal(writer, 0, "CmdSetInputInformation");
        }

        public void CallCmdAttack(NetworkIdentity target)
        {
            if (isServer)
            {
                CmdAttack(target);
                return;
            }
            NetworkWriter writer = BeginCommand(kCmdCmdAttack, "CmdAttack");
            if (writer == null) return;
            writer.Write(target);
            SendCommandInternal(writer, 0, "CmdAttack");
        }

        public void CallCmdToolHit(NetworkIdentity target)
        {
            if (isServer)
            {
                CmdToolHit(target);
                return;
            }
            NetworkWriter writer = BeginCommand(kCmdCmdToolHit, "CmdToolHit");
            if (writer == null) return;
            writer.Write(target);
            SendCommandInternal(writer, 0, "CmdToolHit");
        }

        public void CallCmdTeleportTo(Vector3 position)
        {
            if (isServer)
            {
                CmdTeleportTo(position);
                return;
            }
            NetworkWriter writer = BeginCommand(kCmdCmdTeleportTo, "CmdTeleportTo");
            if (writer == null) return;
            writer.Write(position);
            SendCommandInternal(writer, 0, "CmdTeleportTo");
        }

        public void CallCmdTriggerAnimation(string parameterName)
        {
            if (isServer)
            {
                CmdTriggerAnimation(parameterName);
                return;
            }
            NetworkWriter writer = BeginCommand(kCmdCmdTriggerAnimation, "CmdTriggerAnimation");
            if (writer == null) return;
            writer.Write(parameterName);
            SendCommandInternal(writer, 0, "CmdTriggerAnimation");
        }

        public void CallCmdSendTownChatMessage(int emojiId, string message)
        {
            if (isServer)
            {
                CmdSendTownChatMessage(emojiId, message);
                return;
            }
            NetworkWriter writer = BeginCommand(kCmdCmdSendTownChatMessage, "CmdSendTownChatMessage");
            if (writer == null) return;
            // A negative emojiId round-trips through the uint cast, so the -1-style "no emoji"
            // value reaches ShowChatBubble unchanged.
            writer.WritePackedUInt32((uint)emojiId);
            writer.Write(message);
            SendCommandInternal(writer, 0, "CmdSendTownChatMessage");
        }

        public void CallCmdSetProfile(SyncedPlayerProfile profile)
        {
            if (isServer)
            {
                CmdSetProfile(profile);
                return;
            }
            NetworkWriter writer = BeginCommand(kCmdCmdSetProfile, "CmdSetProfile");
            if (writer == null) return;
            WriteProfile(writer, profile);
            SendCommandInternal(writer, 0, "CmdSetProfile");
        }

        public void CallRpcTriggerAnimation(string parameterName)
        {
            NetworkWriter writer = BeginRpc(kRpcRpcTriggerAnimation, "RpcTriggerAnimation");
            if (writer == null) return;
            writer.Write(parameterName);
            SendRPCInternal(writer, 0, "RpcTriggerAnimation");
        }

        public void CallRpcShowTownChatMessage(int emojiId, string message)
        {
            NetworkWriter writer = BeginRpc(kRpcRpcShowTownChatMessage, "RpcShowTownChatMessage");
            if (writer == null) return;
            writer.WritePackedUInt32((uint)emojiId);
            writer.Write(message);
            SendRPCInternal(writer, 0, "RpcShowTownChatMessage");
        }

        /// <summary>
        /// Strings are written as empty when null, so ReadProfile never yields null strings. Field
        /// order and types must stay in step with ReadProfile, field for field.
        /// </summary>
        private static void WriteProfile(NetworkWriter writer, SyncedPlayerProfile profile)
        {
            writer.Write(profile.Name ?? string.Empty);
            writer.Write(profile.LanroraTag ?? string.Empty);
            writer.Write(profile.PersonalQuote ?? string.Empty);
            // The int ids and level travel as packed uints and are cast back to int in
            // ReadProfile.
            writer.WritePackedUInt32((uint)profile.AvatarId);
            writer.WritePackedUInt32((uint)profile.CustomizationId);
            writer.WritePackedUInt32((uint)profile.PlayerLevel);
            writer.Write(profile.Status ?? string.Empty);
            writer.Write(profile.LocationId ?? string.Empty);
        }

        /// <summary>
        /// Reads the fields in exactly the order WriteProfile wrote them. Adding a field means
        /// changing both methods together.
        /// </summary>
        private static SyncedPlayerProfile ReadProfile(NetworkReader reader)
        {
            return new SyncedPlayerProfile
            {
                Name = reader.ReadString(),
                LanroraTag = reader.ReadString(),
                PersonalQuote = reader.ReadString(),
                AvatarId = (int)reader.ReadPackedUInt32(),
                CustomizationId = (int)reader.ReadPackedUInt32(),
                PlayerLevel = (int)reader.ReadPackedUInt32(),
                Status = reader.ReadString(),
                LocationId = reader.ReadString()
            };
        }

        #endregion
    }
}
