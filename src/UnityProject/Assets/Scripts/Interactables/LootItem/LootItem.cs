using AWSLambda4Unity.Lambda.PlayerData;
using DraroZo.Avatar.Data.Services;
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using DraroZo.Avatar.VFX;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Loot Item Class.
    /// </summary>
    public class LootItem : NetworkedAvatarMonoBehaviour, INetworkInteractable, IRequireServerOperation, IInteractable
    {
        /// <summary>
        /// _interactablePriority.
        /// </summary>
        [SerializeField] private int _interactablePriority;

        /// <summary>
        /// Fly time for dropped item.
        /// </summary>
        [SerializeField] private float _flyTime = 0.5f;

        /// <summary>
        /// AnimationCurve to move dropping item.
        /// </summary>
        [SerializeField] private AnimationCurve _positionCurve;

        /// <summary>
        /// _isDropping.
        /// </summary>
        [SyncVar] private bool _isDropping;

        /// <summary>
        /// _startPosition.
        /// </summary>
        [SyncVar] private Vector3 _startPosition;

        /// <summary>
        /// _targetPosition.
        /// </summary>
        [SyncVar] private Vector3 _targetPosition;

        /// <summary>
        /// _midPoint.
        /// </summary>
        [SyncVar] private Vector3 _midPoint;

        /// <summary>
        /// _timer.
        /// </summary>
        [SyncVar] private float _timer;

        /// <summary>
        /// Offset of the collection indicator from the item.
        /// </summary>
        private Vector3 _floatingIndicatorOffset = Vector3.up;

        /// <summary>
        /// Loot State Data Object.
        /// </summary>
        private LootStateData _stateData;

        /// <summary>
        /// Priority.
        /// </summary>
        public int Priority
        {
            get { return _interactablePriority; }
        }

        /// <summary>
        /// AllowChainedInteractions.
        /// </summary>
        public bool AllowChainedInteractions
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// EndPreviousInteractionOnChainedInteractions.
        /// </summary>
        public bool EndPreviousInteractionOnChainedInteractions
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Network Identity.
        /// </summary>
        public NetworkIdentity NetworkIdentity
        {
            get { return _networkIdentity; }
        }

        /// <summary>
        /// Do not require movement
        /// </summary>
        public bool RequireMovement
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Setup As Client.
        /// </summary>
        protected override void SetupAsClient(bool localClientReady)
        {
        }

        /// <summary>
        /// Setup As Local Client.
        /// </summary>
        protected override void SetupAsLocalClient()
        {
        }

        /// <summary>
        /// Setup As Server.
        /// </summary>
        protected override void SetupAsServer()
        {
        }

        /// <summary>
        /// On Update.
        /// </summary>
        protected override void OnClientUpdate()
        {
            if (!_isDropping)
            {
                return;
            }

            transform.position = CalculatePosition(_positionCurve.Evaluate(Mathf.Clamp01(_timer / _flyTime)));
        }

        /// <summary>
        /// On Server Update();
        /// </summary>
        protected override void OnServerUpdate()
        {
            if (!_isDropping)
            {
                return;
            }

            _timer += Time.deltaTime;

            transform.position = CalculatePosition(_positionCurve.Evaluate(Mathf.Clamp01(_timer / _flyTime)));
            if (_timer >= _flyTime)
            {
                _isDropping = false;
            }
        }

        /// <summary>
        /// Init
        /// </summary>
        /// <param name="stateData">LootStateData.</param>
        public void Init(LootStateData stateData)
        {
            _stateData = stateData;
        }

        /// <summary>
        /// DropItem.
        /// </summary>
        /// <param name="startPosition">startPosition.</param>
        /// <param name="targetPosition">targetPosition.</param>
        /// <param name="midPoint">midPoint.</param>
        public void DropItem(Vector3 startPosition, Vector3 targetPosition, Vector3 midPoint)
        {
            _timer = 0;
            transform.position = startPosition;
            _startPosition = startPosition;
            _targetPosition = targetPosition;
            _midPoint = midPoint;

            _isDropping = true;
        }

        /// <summary>
        /// Interact.
        /// </summary>
        /// <param name="permissions"> Permission.</param>
        public void Interact(PermissionsType permissions)
        {

        }

        /// <summary>
        /// Interact.
        /// </summary>
        /// <param name="permissions"> Permission.</param>
        /// <param name="sender"> Sender.</param>
        public void Interact(PermissionsType permissions, NetworkIdentity sender)
        {

        }

        /// <summary>
        /// Target Collect Loot.
        /// </summary>
        /// <param name="connection">NetworkConnection.</param>
        /// <param name="lootId">lootId.</param>
        /// <param name="lootAmount">lootAmount.</param>
        [TargetRpc]
        private void TargetCollectLoot(NetworkConnection connection, int lootId, int lootAmount)
        {
            if (_floatingUIManager != null)
            {
                _floatingUIManager.SpawnItemCollectionIndicator(transform.position + _floatingIndicatorOffset,
                    new ItemTuple
                    {
                        Id = lootId,
                        Value = lootAmount
                    });
            }
        }

        /// <summary>
        /// EndInteraction.
        /// </summary>
        /// <param name="sender">Sender.</param>
        public void EndInteraction(NetworkIdentity sender)
        {
        }

        /// <summary>
        /// EndInteraction.
        /// </summary>
        public void EndInteraction()
        {
        }

        /// <summary>
        /// Get Interaction Point.
        /// </summary>
        /// <returns>Interaction Point.</returns>
        public Vector3 GetInteractionPoint()
        {
            return transform.position;
        }

        /// <summary>
        /// Get Panning Point.
        /// </summary>
        /// <returns>Interaction Point.</returns>
        public Vector3 GetPanningPoint()
        {
            return transform.position;
        }

        /// <summary>
        /// CalculatePosition.
        /// </summary>
        /// <param name="t">Time.</param>
        /// <returns>Position.</returns>
        private Vector3 CalculatePosition(float t)
        {
            t = Mathf.Clamp01(t);
            var oneMinusT = 1f - t;
            return oneMinusT * oneMinusT * _startPosition +
                   2f * oneMinusT * t * _midPoint +
                   t * t * _targetPosition;
        }
    }
}
