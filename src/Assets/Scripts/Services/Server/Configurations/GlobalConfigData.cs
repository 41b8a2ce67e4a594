/*
 * Groups game-wide tuning values that exist once per configuration rather than per entry, such as
 * refund factors, inventory filters, boost defaults and reward tables. It does not derive from
 * BaseConfigData and has no behaviour.
 */
using System.Collections.Generic;


namespace DraroZo.Avatar
{
	public class GlobalConfigData
	{
		public float BuildingDestructionRefundFactor;
		public List<int> NonDestroyableBuildings;
		public int FleaMarketSlotAdvertiseCooldown;
		public List<InventoryFilterTuple> InventoryFilters;
		public List<InventoryFilterTuple> BuildingFilters;
		public string CommonAreaPrefix;
		public int MinionWaveLoopThreshold;
		public float BombExplosionDelay;
		public List<NPCSpawnOnboardingStageTuple> NpcSpawnStages;
		public int DefaultCanMineBoostPrice;
		public float DefaultCanMineBoostDuration;
		public List<ItemRarityTupleList> HarvestableRewardTables;
	}
}
