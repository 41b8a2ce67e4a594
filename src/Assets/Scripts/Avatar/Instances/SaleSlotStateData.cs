using System;

namespace DraroZo.Avatar
{
	/// <summary>
	/// NOTE: This class is not thread safe. It operates with the assumption that no outside object will ever access any methods
	/// unless it is on the main thread. Ideally, one should always assume that these methods are not thread safe. If you fail to make
	/// these methods thread safe, you may cause unexpected crash errors/bugs/race conditions in the future, when those future programmers modifying the method
	/// assume it will ALWAYS be accessed from the main thread.
    /// 
    /// Bottom line: If a new method starts having multithreading issues, we should make it thread safe. If not, do not waste company time adding thread safety features.
    /// IT IS OUR RESPONSIBILITY TO ALWAYS RESTRICT ACCESS TO METHODS THAT ARE NOT THREAD SAFE IN THE FIRST PLACE.
	/// </summary>
    public class SaleSlotStateData : BaseStateData
    {
	    public int ItemId;
	    public int ItemAmount;
	    public int Price;
	    public PlayerProfile PurchasingPlayer; // a reference to the player doing the buying (NPC Shop Owners will not have a player reference in purchasing player field)
	    public DateTime SaleStartTime;

	    private long _buildingId;
	    public SaleSlotStateIdentifier SlotState;
		public bool IsAdvertised;

		public SaleSlotStateData(long buildingId, SaleSlotStateIdentifier slotState, long uniqueId) : base(uniqueId)
		{
			_buildingId = buildingId;
            SlotState = slotState;
		}

		public override string InternalName => string.Empty;

		public long BuildingId => _buildingId;
    }
}
