using System.Collections.Generic;

namespace DraroZo.Avatar
{
    /// <summary>
    /// State data of a level-up reward box, holding its level, rewards and progress flags.
    /// </summary>
    public class RewardBoxStateData : ItemStateData
    {
        private int _playerLevel;
        public bool Spawned;
        public bool Claimed;
        public bool ItemsClaimed;
        public bool ItemsPopulated;

        public List<ItemTuple> Rewards = new List<ItemTuple>();
        public string PrefabPath = "NetworkedPrefabs/Loot/Loot_LevelUpRewardBox";

        public string RTBoxPrefabPath = "Prefabs/RewardBoxes/Item_LevelUpRewardBox";

        /// <summary>
        /// Initializes a new instance of the <see cref="DraroZo.Avatar.RewardBoxStateData"/> class.
        /// </summary>
    /// <param name="playerLevel">Player level the box rewards.</param>
    public RewardBoxStateData(int playerLevel, int itemId, long uniqueId, string placerId, SerializableVector2i tileCoordinate, List<SerializableVector2i> occupiedTiles, CardinalRotationIdentifier rotation)
        : base(itemId, uniqueId, placerId, tileCoordinate, occupiedTiles, rotation)
    {
      _playerLevel = playerLevel;
    }

        /// <summary>
        /// Player level the box rewards; only positive values are accepted.
        /// </summary>
        /// <value>The player level.</value>
        public int PlayerLevel
        {
            get
            {
        return _playerLevel;
            }
            set
            {
                if(value > 0) {
              _playerLevel = value;
                }
            }
        }
    }
}
