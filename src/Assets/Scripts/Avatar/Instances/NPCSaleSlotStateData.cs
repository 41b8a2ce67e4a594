using System;

namespace DraroZo.Avatar
{
    /// <summary>
    /// NPCShops are smaller, isolated inventories, much like the player's own inventory, but only for buying.
    /// They contain many NPCSaleSlots, but only a few of them are active at any given time.NPCSaleSlotStateData represents.
    /// one of those inactive slots as it is being transitioned into an active one, and it plays a transition animation.
    /// when it is opened. The NPCSaleSlotStateData controls whether the NPCSaleSlot is active, and if so, what Entity it is
    /// representing for sale.
    /// </summary>
    public class NPCSaleSlotStateData : SaleSlotStateData
    {
        public DateTime LastPurchaseTime; //for cooldowns and logic
        public int CurrentRotationIndex; //the index to use to find a replacment item id in the shoprotation for this shop.

        public NPCSaleSlotStateData(long buildingId, SaleSlotStateIdentifier stateId, long uniqueId) : base(buildingId, stateId, uniqueId)
        {
            CurrentRotationIndex = -1;
            ItemId = 0;
            LastPurchaseTime = DateTime.MinValue;
            SaleStartTime = DateTime.UtcNow;
        }
    }
}
