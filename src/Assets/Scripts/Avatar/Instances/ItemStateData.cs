using System.Collections.Generic;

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
    public class ItemStateData : BaseStateData
    {
	    private string _id;
	    private int _itemId;
        private string _placerId; //the id of the player who originally placed the object

        // DATA
        public SerializableVector2i TileCoordinate;

	    public List<SerializableVector2i> OccupiedTiles;

        public CardinalRotationIdentifier Rotation;

        public ItemStateData(int itemId, long uniqueId, string placerId, SerializableVector2i tileCoordinate, List<SerializableVector2i> occupiedTiles, CardinalRotationIdentifier rotation) : base(uniqueId)
        {
            _itemId = itemId;
            _placerId = placerId;
            TileCoordinate = tileCoordinate;
            Rotation = rotation;
            OccupiedTiles = occupiedTiles;
        }

		public override string InternalName => _id;

	    public int ItemId => _itemId;

	    public string PlacerId => _placerId;
    }
}
