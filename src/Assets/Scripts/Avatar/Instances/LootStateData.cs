/*
 * Records one dropped loot pickup: which loot and how much, the tile it belongs to, and two 3D
 * positions, the spawn point and the loot position. Every field is private and set only in the
 * constructor, so the record is read-only once created.
 */
namespace DraroZo.Avatar
{
    public class LootStateData : BaseStateData
    {
        // SERIALIZATION
        private int _lootId;
        private int _lootAmount;
	    private SerializableVector2i _tileCoordinates;
	    private SerializableVector3 _spawnPosition;
	    private SerializableVector3 _lootPosition;

        public LootStateData(long uniqueId, int lootId, int lootAmount, SerializableVector3 spawnPosition, SerializableVector3 lootPosition, SerializableVector2i tileCoordinates)
            : base(uniqueId)
        {
            _lootId = lootId;
            _lootAmount = lootAmount;
            _tileCoordinates = tileCoordinates;
            _spawnPosition = spawnPosition;
            _lootPosition = lootPosition;
        }

        public int LootId => _lootId;
	    public int LootAmount => _lootAmount;
	    public SerializableVector2i TileCoordinates => _tileCoordinates;
	    public SerializableVector3 SpawnPosition => _spawnPosition;
	    public SerializableVector3 LootPosition => _lootPosition;
    }
}
