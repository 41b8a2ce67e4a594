using System;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

using Object = UnityEngine.Object;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Class for Slots on a Flea Market, which represent an item that is up for sale.
    /// </summary>
    public class FleaMarketSaleSlot : AvatarMonoBehaviour, IInteractable
    {
        /// <summary>
        /// The ID of this slot. This is used so each slot has to have a unique ID and knows which marketplace it belongs to.
        /// </summary>
        [SerializeField]
        private int _slotId;

        /// <summary>
        /// The ID of this slot. This is used so each slot has to have a unique ID and knows which marketplace it belongs to.
        /// </summary>
        public int SlotId => _slotId;

        /// <summary>
        /// Up to Date Data of the Slot.
        /// </summary>
        protected SaleSlotStateData _slotData;

        /// <summary>
        /// Up to Date Data of the Slot.
        /// </summary>
        public SaleSlotStateData SlotData => _slotData;

        /// <summary>
        /// Priority of this slot among the interactables that a tap hits (above its market's, which surrounds it).
        /// </summary>
        [SerializeField]
        private int _interactablePriority;

        #region IInteractable Methods

        public int Priority => _interactablePriority;

        public bool RequireMovement => false;

        public bool AllowChainedInteractions => true;

        public bool EndPreviousInteractionOnChainedInteractions => true;

        public Vector3 GetInteractionPoint()
        {
            return transform.position;
        }

        public Vector3 GetPanningPoint()
        {
            return transform.position;
        }

        /// <summary>
        /// A tap on this slot selects it at its market
        /// </summary>
        public void Interact(PermissionsType permissions)
        {
            FleaMarketBuilding fleaMarket = GetComponentInParent<FleaMarketBuilding>();
            if (fleaMarket != null)
            {
                fleaMarket.SelectSlot(this, permissions);
            }
        }

        public void EndInteraction()
        {
        }

        #endregion IInteractable Methods

        private void Start()
        {
            if (_levelInstanceService != null)
            {
                _slotData = _levelInstanceService.GetSaleSlot(_slotId);
            }
        }

        /// <summary>
        /// Handles actions when this slot is selected or deselected
        /// </summary>
        /// <param name="isSelected">True if the slot was selected, false if it was deselected</param>
        public void HandleSlotSelection(bool isSelected)
        {
            if (_cameraManager == null)
            {
                return;
            }

            if (isSelected)
            {
                _cameraManager.SetFocusTarget(transform);
            }
            else
            {
                _cameraManager.ClearFocusTarget();
            }
        }

        /// <summary>
        /// Sets an Item on this Slot up for sale
        /// </summary>
        /// <param name="itemId">ID of the item to put up for sale</param>
        /// <param name="itemAmount">Amount of the item to put up for sale</param>
        /// <param name="totalPrice">Total price in Meteor Stones of that amount of the item to put up for sale</param>
        public void SetItemOnSale(int itemId, int itemAmount, int totalPrice)
        {
            if (_slotData == null)
            {
                FleaMarketBuilding fleaMarket = GetComponentInParent<FleaMarketBuilding>();
                _slotData = new SaleSlotStateData(fleaMarket != null ? fleaMarket.UniqueId : 0, SaleSlotStateIdentifier.EMPTY, _slotId);
            }

            _slotData.ItemId = itemId;
            _slotData.ItemAmount = itemAmount;
            _slotData.Price = totalPrice;
            _slotData.PurchasingPlayer = null;
            _slotData.IsAdvertised = false;
            _slotData.SaleStartTime = DateTime.UtcNow;
            _slotData.SlotState = SaleSlotStateIdentifier.ON_SALE;

            if (_levelInstanceService != null)
            {
                _levelInstanceService.UpdateSaleSlot(_slotData);
            }
        }

        /// <summary>
        /// Mark the item on this shop as sold to a player with a certain profile
        /// </summary>
        /// <param name="purchasingPlayer">PlayerProfile of the purchasing player</param>
        public virtual void MarkItemAsSold(PlayerProfile purchasingPlayer)
        {
            if (_slotData == null)
            {
                return;
            }

            _slotData.PurchasingPlayer = purchasingPlayer;
            _slotData.SlotState = SaleSlotStateIdentifier.WAITING_FOR_COLLECTION;

            if (_levelInstanceService != null)
            {
                _levelInstanceService.UpdateSaleSlot(_slotData);
            }
        }

        /// <summary>
        /// Removes the item from sale and shows no item in the sale slot at all
        /// </summary>
        public void RemoveItem()
        {
            if (_slotData == null)
            {
                return;
            }

            _slotData.ItemId = 0;
            _slotData.ItemAmount = 0;
            _slotData.Price = 0;
            _slotData.PurchasingPlayer = null;
            _slotData.IsAdvertised = false;
            _slotData.SlotState = SaleSlotStateIdentifier.EMPTY;

            if (_levelInstanceService != null)
            {
                _levelInstanceService.RemoveSaleSlot(_slotData.UniqueId);
            }
        }
    }
}
