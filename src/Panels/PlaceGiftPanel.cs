/*
 * Lets the player drop an inventory item on a tile as a gift. SetupGiftInfo stores a placement
 * ghost and the target tile position, then loads the item through the base ShowInfo. Pressing the
 * place button checks the tile and removes one of the item from the player's inventory. It then
 * adds a gift to the level instance with the sender's name, avatar, tag and typed message, and
 * records a gifting event. Closing the panel destroys the ghost.
 */
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
    /// <summary>
    /// Panel that allows a player to place in a Gift item to gift to a friend
    /// </summary>
    public class PlaceGiftPanel : BaseRepositionableInfoPanel
    {
        #region Fields
        [SerializeField]
        private InputField _messageLabel = null;
        [SerializeField]
        private Button _placeGiftButton = null;
        private GameObject _itemPlacementGhost = null;
        /// <summary>
        /// Saved by SetupGiftInfo. PlaceGift passes this field by ref, so the tile lookup can write
        /// back into it.
        /// </summary>
        private Vector3 _spawnTilePosition;
        #endregion

        #region Unity Methods
        /// <summary>
        /// Setup GiftInfo for this Gift
        /// </summary>
        public void SetupGiftInfo(GameObject ghostObject, int itemId, Vector3 tilePosition)
        {
            _itemPlacementGhost = ghostObject;
            _spawnTilePosition = tilePosition;
            // The base ShowInfo resets the unique id and sets _currentItem from config. If config
            // or a required service is missing, _currentItem becomes null and PlaceGift logs an
            // error and returns.
            ShowInfo(itemId);
        }

        /// <summary>
        /// Unity Lifecycle - Awake()
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            UIUtils.RemoveAllActions(_placeGiftButton);
            UIUtils.AddAction(_placeGiftButton, PlaceGift);
        }
        #endregion

        #region Abstract + Virtual + Override Methods
        /// <summary>
        /// ANivasive Override - Setup this Panel
        /// </summary>
        public override void Setup()
        {
            base.Setup();

            if (_messageLabel != null)
                _messageLabel.text = string.Empty;
        }

        /// <summary>
        /// ANivasive Override - Close this panel
        /// </summary>
        public override void Close()
        {
            base.Close();

            // The ghost passed to SetupGiftInfo is destroyed on every close, whether or not a gift
            // was placed.
            if (_itemPlacementGhost != null)
                Destroy(_itemPlacementGhost);
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Place the Gift Down and neutralize it so a player can no longer act upon it.
        /// </summary>
        private void PlaceGift()
        {
            if (_currentItem == null)
            {
                Debug.LogError("Attempting to place a null gift item");
                return;
            }

            if (_tileMapController == null || _levelInstanceService == null || _playerDataService == null ||_config == null)
            {
                Debug.LogError("Null dependencies on PlaceGiftPanel.");
                return;
            }

            TileData tileData = _tileMapController.GetTileAt(ref _spawnTilePosition);
            // Because of the && order, RemoveItem is called only after the tile passes its checks,
            // so the inventory is not reduced for an occupied or obstructed tile. A false return
            // from RemoveItem also leads to the else branch.
            if (tileData != null && !tileData.TileOccupied && !tileData.TileObstructed && _playerDataService.RemoveItem(_currentItem.Id, 1))
            {
                int quantity = 1; // giftitems are always quantity of 1
                _levelInstanceService.AddGift(_currentItem.Id, quantity, _playerDataService.PlayerName,
                _playerDataService.AvatarId, _playerDataService.LanroraTag, _messageLabel != null ? _messageLabel.text : string.Empty, tileData);

                if (_events == null || _levelInstanceService == null)
                    Debug.LogWarning("PlaceGiftPanel -- Unable to Log Place Gift event, no access to Game Event Service or LIS");
                else
                {
                    string luckPlayerType;

                    // Common instances always log "player". Other instances log "friend" only when
                    // the instance owner's tag is found in the friends service.
                    if (_levelInstanceService.CurrentInstanceType == InstanceType.COMMON)
                        luckPlayerType = "player";
                    else
                        luckPlayerType = _friendsService != null && _levelInstanceService.OwnerProfile != null && _friendsService.GetFriend(_levelInstanceService.OwnerProfile.LanroraTag) != null ? "friend" : "player";
                    _events.RecordItemGifting(_currentItem.Id, quantity, "town", luckPlayerType);
                }

                // After a successful placement, the previous panel is shown and then the inventory
                // panel is opened.
                _panelManager.ShowPreviousPanel();
                if (_panelManager != null)
                    _panelManager.ShowPanel(PanelViewIdentifier.INVENTORY);
            }
            else
            {
                Debug.LogError("Could not find a tile to place the gift on.");
            }
        }
        #endregion
    }
}
