/*
 * One inventory slot that shows an item's icon, amount and name, opens item details on tap, and
 * acts as a drag source through IDragAndDroppable. Setup fills the slot and allows dragging, while
 * SetupEmpty hides the contents and blocks dragging. While the slot is enabled, the static
 * inventory-changed event keeps the amount label current for the item id it holds. Beginning a
 * drag reports the item id and this slot to the callback given in Setup.
 */
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;

using NShapeUI;

using System;
using System.Collections.Generic;

using TMPro;

using UnityEngine;
using UnityEngine.UI;
using NShapeUI.Core;

namespace DraroZo.Avatar
{
    public class InventoryItem : AvatarMonoBehaviour, IDragAndDroppable
    {
        [SerializeField]
        private Image _itemIcon;

        [SerializeField]
        private TextMeshProUGUI _itemAmountLabel;

        [SerializeField]
        private TextMeshProUGUI _itemNameLabel;

        [SerializeField]
        private Button _showItemDetailsButton;

        [SerializeField]
        private OnboardingClickableObject _clickableObject;

        [SerializeField]
        private GameObject _glowGroup;

        /// <summary>
        /// The id used to filter inventory change events and passed to the drag callback.
        /// </summary>
        private int _currentItemId;

        private Action<int, InventoryItem> _itemDraggedCallback;

        private bool _blockDragAndDrop;

        /// <summary>
        /// Maps the items that onboarding points at to their clickable-object ids. Setup registers
        /// the slot under the matching id, or unregisters it for any other item.
        /// </summary>
        private static readonly Dictionary<ItemIdentifier, OnboardingClickableObjectIdentifier> CLICKABLE_OBJECT_LOOKUP = new Dictionary<ItemIdentifier, OnboardingClickableObjectIdentifier>()
        {
            { ItemIdentifier.GRASS_TILE, OnboardingClickableObjectIdentifier.UI_INVENTORY_TILE_GRASS },
            { ItemIdentifier.TILE_ERASER, OnboardingClickableObjectIdentifier.UI_INVENTORY_TILE_ERASER },
        };

        public int CurrentItemID { get { return _currentItemId; } }
		public event GhostIndicatorDragEvent DragAndDropBegun;
		public event GhostIndicatorDragEvent DragAndDropEnded;
		public event GhostIndicatorDragEvent DragAndDropUpdated;
		/// <summary>
		/// Fixed drag settings reported to the drag-and-drop system; only BlockDragAndDrop varies,
		/// following Setup and SetupEmpty.
		/// </summary>
		public float DragInputHoldTime { get { return -1f; } }
		public bool AllowWorldViewScrolling { get { return false; } }
		public bool BlockDragAndDrop { get { return _blockDragAndDrop; } }
		public Animator DragAndDropAnimator { get { return null; } }
		public Vector2 DragInputDirectionality { get { return Vector2.up; } }

        private void OnEnable()
        {
            // Because it subscribes in OnEnable and unsubscribes in OnDisable, a disabled slot
            // misses changes until Setup sets the amount again.
            PlayerDataService.InventoryChanged += OnInventoryChanged;
        }

        private void OnDisable()
        {
            PlayerDataService.InventoryChanged -= OnInventoryChanged;
        }

        public bool Setup(ItemConfigData itemConfigData, int itemAmount, Action<int> showDetailsCallback, Action<int, InventoryItem> itemDraggedCallback)
        {
            _showItemDetailsButton.RemoveAllActions();

            // Returns false without touching the visuals when the config or item data is missing;
            // the details button has already been cleared by then.
            if (_config == null)
            {
                return false;
            }

            if (itemConfigData == null)
            {
                return false;
            }

            if (_clickableObject != null)
            {
                OnboardingClickableObjectIdentifier clickableObjectIdentifier;
                // When a slot is set up again for a different item, the else branch unregisters
                // it, so it does not stay registered under the previous item's onboarding id.
                if (CLICKABLE_OBJECT_LOOKUP.TryGetValue(itemConfigData.ItemId, out clickableObjectIdentifier) == true)
                {
                    _clickableObject.RegisterObject(clickableObjectIdentifier);
                }
                else
                {
                    _clickableObject.UnregisterObject();
                }
            }

            _currentItemId = itemConfigData.Id;

            _itemIcon.SetSprite(itemConfigData.IconPath);
            _itemAmountLabel.SetText(itemAmount.ToString());
            _itemNameLabel.SetText(itemConfigData.Name);

            if (showDetailsCallback != null)
            {
                _showItemDetailsButton.AddAction(() => 
                {
                    showDetailsCallback(itemConfigData.Id);
                });
            }

            // A null callback keeps the previous callback rather than clearing it.
            if (itemDraggedCallback != null)
            {
                _itemDraggedCallback = itemDraggedCallback;
            }

            // Re-shows the parts that SetupEmpty hid, so a slot can go from empty back to filled.
            _itemIcon.SetGameObjectActive(true);
            _itemAmountLabel.SetGameObjectActive(true);
            _itemNameLabel.SetGameObjectActive(true);
            _showItemDetailsButton.SetInteractable(true);

            _blockDragAndDrop = false;

            return true;
        }

        public void SetupEmpty()
        {
            _itemIcon.SetGameObjectActive(false);
            _itemAmountLabel.SetGameObjectActive(false);
            _itemNameLabel.SetGameObjectActive(false);
            _showItemDetailsButton.SetInteractable(false);
            _blockDragAndDrop = true;
        }

        public void SetGlowGroupActive(bool active)
        {
            _glowGroup.SetGameObjectActive(active);
        }

        private void OnInventoryChanged(int itemId, int amount)
        {
            if (_currentItemId == itemId)
            {
                _itemAmountLabel.SetText(amount.ToString());
            }
        }

		public void BeginDragAndDrop(DragAndDropInput input)
		{
            // Only reports which item and which slot started the drag; the callback decides what
            // dragging does.
            if (_itemDraggedCallback != null)
            {
                _itemDraggedCallback(_currentItemId, this);
            }
        }

		public void UpdateDragAndDrop(DragAndDropInput input)
		{
			
		}

		public void EndDragAndDrop(DragAndDropInput input)
		{
			
		}
    }
}
