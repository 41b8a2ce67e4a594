using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DraroZo.Services.Client;

namespace DraroZo.Avatar.UI
{
    /// <summary>
    /// Panel for object info, repositioning, and collection.
    /// Showing info and allowing player to pick up the item and report.
    /// Allowing repositioning an item on the friends page.
    /// Allowing repositioning an item on the player's town.
    /// </summary>
    public class ItemInfoPanel : BaseRepositionableInfoPanel
    {
        #region Fields
        [Header("Item Info")]
        [SerializeField]
        private Material _ghostMaterial = null;
        [SerializeField]
        private Button _purchaseItemButton = null;
        [SerializeField]
        private TextMeshProUGUI _purchaseCurrencyLabel = null;
        [SerializeField]
        private Image _purchaseCurrencyIcon = null;

        private BaseItem _draggedItem = null;
        private GameObject _ghostItemObject = null;
        private System.Collections.Generic.List<TileData> _initialItemGrid;
        #endregion

        #region Abstract + Virtual + Override Methods
        /// <summary>
        /// ANivasive override -- Setup this panel for the provided dragged object, and turn on the lock on the affected tiles.
        /// </summary>
        public override void SetupObject(IDragAndDroppable draggedObject)
        {
            // The previously dragged item is shown again before the reference is replaced, so
            // switching items does not leave the old one hidden.
            GameObjectUtils.SetGameObjectActive(_draggedItem, true);
            _draggedItem = draggedObject as BaseItem;

            if (_draggedItem == null || _draggedItem.ConfigData == null || _draggedItem.ItemStateData == null)
            {
                Debug.Log("Attempting to reposition an item whose data is invalid.");

                if (_panelManager != null)
                    _panelManager.ShowPreviousPanel();
                return;
            }

            // This runs only after validation, because SpawnGhostItem reads
            // _draggedItem.ConfigData without a null check.
            GameObjectUtils.SetGameObjectActive(_draggedItem, false);
            SpawnGhostItem();
            _ghostRotation = (int)_draggedItem.ItemStateData.Rotation;
            UpdateGhostRotation();

            _dragAndDropIndicator.Setup(_draggedItem.ConfigData.IconPath);

            // A non-positive dimension makes the whole footprint 1x1. For example, a size of (0,
            // 3) gives 1x1, not 1x3.
            if (_draggedItem.ConfigData.ItemSize.x <= 0 || _draggedItem.ConfigData.ItemSize.y <= 0)
            {
                _ghostTileSize = Vector2.one;
            }
            else
            {
                _ghostTileSize = new Vector2(_draggedItem.ConfigData.ItemSize.x, _draggedItem.ConfigData.ItemSize.y);
            }

            _ghostObject.SetSize(Mathf.RoundToInt(_ghostTileSize.x), Mathf.RoundToInt(_ghostTileSize.y));
            var currentTile = _tileMapController.GetTileAt(_draggedItem.transform.position);
            // The footprint is taken at the item's current tile and stored rotation before any
            // dragging, so CheckTileValidity can treat the item's own original tiles as free.
            _initialItemGrid = _tileMapController.GetConstructionGridAt(currentTile, Mathf.RoundToInt(_ghostTileSize.x), Mathf.RoundToInt(_ghostTileSize.y), _ghostRotation);

            //base.SetupObject should be at the end, so that it can enable/disable certain UI based on the state set.
            base.SetupObject(draggedObject);
        }

        /// <summary>
        /// ANivasive override -- Allow placement, if the center point tile is a valid construction tile. (Also consider the original construction site)
        /// </summary>
        protected override bool CheckTileValidity(TileData tileData)
        {
            if (_draggedItem == null || _draggedItem.ConfigData == null)
                return false;

            // Bridges are checked only against water, so occupancy and obstruction are not
            // considered for them.
            if (_draggedItem.ConfigData.ItemId == ItemIdentifier.BRIDGE)
            {
                return tileData.TileType == TileType.WATER;
            }

            // Note: tileData.TilePolluted was determined to not affect if an item could be placed in it.
            return (!tileData.TileOccupied || _initialItemGrid.Contains(tileData)) && !tileData.TileObstructed;
        }

        /// <summary>
        /// ANivasive override -- Show dragged item object when not in a valid dragging/ghost state, hide it when repositioning.
        /// </summary>
        protected override void HandleGhostStateChange(DragAndDropGhostStateIdentifier oldState, DragAndDropGhostStateIdentifier newState)
        {
            // The real item is visible only in the uninitialized state and is hidden while a ghost
            // is being dragged.
            GameObjectUtils.SetGameObjectActive(_draggedItem, newState == DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST);
        }

        /// <summary>
        /// ANivasive override -- Re-position the draggable item to the last dragged configuration.
        /// </summary>
        protected override void RepositionObject()
        {
            if (_draggedItem != null)
            {
                _draggedItem.transform.position = _ghostTilePosition;
                _draggedItem.transform.rotation =_ghostObject.transform.rotation;
                // Item exemption.
                if (_levelInstanceService == null || _draggedItem.ItemStateData == null)
                {
                    Debug.LogError("ItemInfoPanel -- Unable to fetch UID for Item");
                    return;
                }
                // The stored int rotation is cast back to a cardinal rotation for persistence.
                _levelInstanceService.UpdateItem(_draggedItem.ItemStateData.UniqueId, _ghostTileRef, _ghostPlacementGrid, (CardinalRotationIdentifier)_ghostRotation);
            }
        }

        /// <summary>
        /// ANivasive Override - Setup this Panel
        /// </summary>
        public override void Setup()
        {
            base.Setup();

            // The purchase button starts hidden and without actions; SetupPurchaseButton must be
            // called after this to show it.
            UIUtils.RemoveAllActions(_purchaseItemButton);
            GameObjectUtils.SetGameObjectActive(_purchaseItemButton, false);
        }

        /// <summary>
        /// ANivasive override -- Unlock any locked tile data, and re-enable the dragged object.
        /// </summary>
        public override void Close()
        {
            base.Close();

            GameObjectUtils.SetGameObjectActive(_draggedItem, true);

            // Clearing the reference stops the next SetupObject from re-showing an item that has
            // already been restored here.
            _draggedItem = null;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Do the necessary setup to show the Purchase Common Area Item button.
        /// </summary>
        public void SetupPurchaseButton(Transform itemTransform, int itemId, ItemTuple requiredCurrency)
        {
            // Old listeners are cleared so repeated calls do not stack purchase actions.
            UIUtils.RemoveAllActions(_purchaseItemButton);

            // An early return leaves the button's visibility unchanged, with no action attached.
            if (_config == null)
                return;

            ItemConfigData currencyItem = _config.GetItem(requiredCurrency.Id);

            if (currencyItem == null)
                return;

            UIUtils.SetSprite(_purchaseCurrencyIcon, currencyItem.IconPath);
            UIUtils.SetText(_purchaseCurrencyLabel, requiredCurrency.Value.ToString());
            UIUtils.AddAction(_purchaseItemButton, () =>
            {
                if (_gameStateActionHandler == null)
                    return;

                // Removing the actions keeps repeat clicks from sending more purchases while one
                // is pending. The callback rebuilds the button whether or not the purchase
                // succeeded.
                UIUtils.RemoveAllActions(_purchaseItemButton);
                _gameStateActionHandler.PurchaseCommonAreItem(itemId, false, (successful) =>
                {
                    //Restore the disabled button.
                    SetupPurchaseButton(itemTransform, itemId, requiredCurrency);

                    //Trigger buyFX
                    if (successful && _uifxManager != null)
                    {
                        // One unit of the purchased item flies to the inventory button.
                        _uifxManager.InitiateItemFlyFX(itemTransform, new ItemTuple() { Id = itemId, Value = 1 }, ItemFlyTargetIdentifier.INVENTORY_BUTTON, true);
                    }
                });
            });

            GameObjectUtils.SetGameObjectActive(_purchaseItemButton, true);
        }

        /// <summary>
        /// Disable the Purchase button, and ensure its actions are removed.
        /// </summary>
        public void DisablePurchaseButton()
        {
            UIUtils.RemoveAllActions(_purchaseItemButton);
            GameObjectUtils.SetGameObjectActive(_purchaseItemButton, false);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Spawn the Ghost Item Object, and instantiate with proper configuration.
        /// </summary>
        private void SpawnGhostItem()
        {
            if (_ghostObject == null)
            {
                Debug.LogError("Null ghost object.");
                return;
            }

            //Clean up the previous ghost object
            if (_ghostItemObject != null)
            {
                // The ghost from an earlier SetupObject call is destroyed so repeated setups do
                // not pile up instances.
                Destroy(_ghostItemObject);
            }

            GameObject prefab = GameObjectUtils.GetCachedResource<GameObject>(_draggedItem.ConfigData.PrefabPath);
            _ghostItemObject = Instantiate(prefab, _ghostObject.transform.position, _ghostObject.transform.rotation);

            if (_ghostItemObject != null)
            {
                _ghostItemTintHandler = _ghostItemObject.GetComponent<TintHandler>();

                //Disable all colliders while repositioning.
                Collider[] colliders = _ghostItemObject.GetComponentsInChildren<Collider>();
                foreach (var c in colliders)
                {
                    c.enabled = false;
                }

                //Disable all nav mesh obstacles while repositioning.
                UnityEngine.AI.NavMeshObstacle[] obstacles = _ghostItemObject.GetComponentsInChildren<UnityEngine.AI.NavMeshObstacle>();
                foreach (var nmoc in obstacles)
                {
                    nmoc.enabled = false;
                }

                //Disable all animators while repositioning.
                Animator[] animators = _ghostItemObject.GetComponentsInChildren<Animator>();
                foreach (var a in animators)
                {
                    a.enabled = false;
                }

                // Without both a ghost material and a tint handler, the ghost keeps the prefab's
                // own materials.
                if (_ghostMaterial != null && _ghostItemTintHandler != null)
                {
                    _ghostItemTintHandler.SetRenderers(_ghostItemObject.GetComponentsInChildren<Renderer>());
                    _ghostItemTintHandler.SetMaterial(_ghostMaterial);
                }

                // Parenting to the ghost makes the preview follow its moves and rotations.
                GameObjectUtils.SetParent(_ghostItemObject.transform, _ghostObject.transform);
                _ghostObject.GhostVisuals = _ghostItemObject.transform;
            }
            else
            {
                Debug.LogError("Could not instantiate the prefab of the currently dragged item.");
            }
        }
        #endregion
    }
}
