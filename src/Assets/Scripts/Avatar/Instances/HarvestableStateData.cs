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
    [Serializable]
    public class HarvestableStateData : BaseStateData
    {
        public int HarvestableId;
		public int AreaId;

        public HarvestableStateIdentifier CurrentState;

        public DateTime CurrentStateStartTime;

	    public SerializableVector2i TileCoordinates;
	    public PermissionsType RequiredPermissions;
	    
        public HarvestableStateData(long uniqueId, int harvestableId, int areaId, PermissionsType requiredPermissions, SerializableVector2i tileCoordinates) : base(uniqueId)
        {
            HarvestableId = harvestableId;
			AreaId = areaId;
	        RequiredPermissions = requiredPermissions;
	        TileCoordinates = tileCoordinates;
        }

		public override string InternalName => string.Empty;

		#region State Management

		public void ChangeState(HarvestableStateIdentifier newState, bool ignoreCurrent = false)
        {
            if (newState == CurrentState && !ignoreCurrent)
            {
                return;
            }

            CurrentState = newState;
            CurrentStateStartTime = DateTime.UtcNow;
        }

        #endregion
    }
}
