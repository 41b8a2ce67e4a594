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
    public class FleaMarketSaleSlot : AvatarMonoBehaviour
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
        /// Handles actions when this slot is selected or deselected
        /// </summary>
        /// <param name="isSelected">True if the slot was selected, false if it was deselected</param>
        public void HandleSlotSelection(bool isSelected)
        {
        }

        /// <summary>
        /// Sets an Item on this Slot up for sale
        /// </summary>
        /// <param name="itemId">ID of the item to put up for sale</param>
        /// <param name="itemAmount">Amount of the item to put up for sale</param>
        /// <param name="totalPrice">Total price in Meteor Stones of that amount of the item to put up for sale</param>
        public void SetItemOnSale(int itemId, int itemAmount, int totalPrice)
        {
        }

        /// <summary>
        /// Mark the item on this shop as sold to a player with a certain profile
        /// </summary>
        /// <param name="purchasingPlayer">PlayerProfile of the purchasing player</param>
        public virtual void MarkItemAsSold(PlayerProfile purchasingPlayer)
        {
        }

        /// <summary>
        /// Removes the item from sale and shows no item in the sale slot at all
        /// </summary>
        public void RemoveItem()
        {
        }
    }
}
