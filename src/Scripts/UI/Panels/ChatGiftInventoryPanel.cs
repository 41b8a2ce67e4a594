using UnityEngine;
using Button = UnityEngine.UI.Button;

namespace DraroZo.Avatar
{
    /// <summary>
    /// This panel is used to allow the user to select an item in their inventory to gift. <para>
    /// This panel is event driven and meant to be used with the ChatController to know which object it was called by. </para>
    /// </summary>
    public class ChatGiftInventoryPanel : BasePanel
    {
        [SerializeField] private InventoryContainer _inventoryContainer;

        /// <summary>
        /// Invoked when a item in the inventory is pressed, sending the ID of the item pressed.
        /// </summary>
        public static event ItemEventHandler GiftItemPressed;
        
        /// <summary>
        /// Description: Setups up the UI elements in the panel to their default states.
        /// </summary>
        public override void Setup()
        {
            base.Setup();

            // Setup the inventory container to display the player's inventory.
            if (_inventoryContainer != null)
            {
                // Only the item-pressed callback is given. The other two are passed as null.
                _inventoryContainer.Setup(null, OnInventoryItemPressed, null);
            }
        }

        /// <summary>
        /// When a item in the inventory is pressed, this fires.
        /// </summary>
        /// <param name="itemId"></param>
        private void OnInventoryItemPressed(int itemId)
        {
            // Do nothing if the user has 0 in their inventory as there is nothing to interact with.
            if (_playerDataService == null || _playerDataService.GetItemCount(itemId) <= 0)
            {
                return;
            }

            // Fire off the item pressed event to whomever wanted to listen.
            if (GiftItemPressed != null)
            {
                GiftItemPressed.Invoke(itemId);
            }
        }

        public delegate void ItemEventHandler(int itemId);
    }
}
