/*
 * A standing spot beside a minigame that the player can interact with. Interacting asks
 * _minigameActionHandler to enter the linked minigame, identified by its network identity and this
 * spot's Id. SetCurrentMinigame has to run first to assign the Id and link a minigame; until then
 * Interact does nothing. The spot also supplies its IInteractable settings and the standing
 * position used as both its panning and interaction point.
 */
using UnityEngine.Networking;
using UnityEngine;

namespace DraroZo.Avatar
{
    public class MinigameSpot : AvatarMonoBehaviour, IInteractable
    {
        // ***** PUBLIC FIELDS *****

        public delegate void MinigameSpotClearedEvent(MinigameSpot spot);
        public event MinigameSpotClearedEvent MinigameSpotCleared;

        // ***** PRIVATE FIELDS *****

        [SerializeField] private Transform _playerStandingPosition;
        [SerializeField] private GameObject _spotFreeIndicator;

        [SerializeField] private BaseMinigame _currentMinigame;

        private bool _occupied = false;

        // ***** PROPERTIES *****

        public bool Occupied => _occupied;

        public Transform PlayerStandingPosition => _playerStandingPosition;

        public int Id {
            get; private set; }

        public UNETPlayer Player
        {
            get; private set;
        }

        public bool AllowChainedInteractions => true;

        public bool EndPreviousInteractionOnChainedInteractions => false;

        public bool RequireMovement => false;

        public int Priority => 65;

        // ***** PUBLIC METHODS *****

        public Vector3 GetPanningPoint()
        {
            return _playerStandingPosition.position;
        }

        public bool SetCurrentMinigame(BaseMinigame minigame, int id)
        {
            // The Id is assigned even when the method then returns false.
            Id = id;

            // A minigame already assigned, for example in the inspector, is kept and the argument
            // is ignored.
            if (_currentMinigame == null)
            {
                _currentMinigame = minigame;
            }

            // Returns true whenever a minigame ends up linked, and false only when both the field
            // and the argument are null.
            if (_currentMinigame != null)
            {
                _logger.InfoFormat("Spot set, Minigame {0}, spot id {1}", _currentMinigame.Identifier, Id);

                return true;
            }

            return false;
        }

        private static readonly LanroraLogger _logger = new LanroraLogger(typeof(MinigameSpot));

        public bool TryEnterSpot(NetworkIdentity sender)
        {
            return false;
        }

        public virtual void ClearSpot()
        {
        }

        public void Interact(PermissionsType permissions)
        {
            // Does nothing until a minigame is linked and a minigame action handler is available.
            if (_currentMinigame != null && _minigameActionHandler != null)
            {
                _minigameActionHandler.EnterMinigame(_currentMinigame.NetworkIdentity, Id);
            }
        }

        public void EndInteraction()
        {
        }

        public Vector3 GetInteractionPoint()
        {
            return _playerStandingPosition.position;
        }
    }
}
