/*
 * Bundles the game configuration sets into one object with a public field per set. Lists hold
 * per-entry data such as items, levels and products. Single objects hold configuration that exists
 * once, such as GlobalConfigurationData, NPCFleaMarketData and RewardBoxData.
 */
using DraroZo.Avatar;

using System.Collections.Generic;

namespace DraroZo.Services.Shared
{
	public class GameConfigurationWrapper
	{
		public List<BuildingConfigData> BuildingData;
		public List<ItemConfigData> ItemData;
		public List<EconomyConfigData> EconomyData;
		public List<NPCConfigData> NPCData;
		public List<NPCChatConfigData> NPCChatData;
		public List<QuestConfigData> QuestData;
		public List<OnboardingQuestConfigData> OnboardingQuestData;
		public List<ProductionConfigData> ProductionData;
		/// <summary>
		/// PlayerLevelConfigData implements IComparable by Level, so List.Sort on this list orders
		/// it by level.
		/// </summary>
		public List<PlayerLevelConfigData> PlayerLevelData;
		public List<ItemConversionTuple> ItemConversionData;
		public List<EmojiConfigData> EmojiData;
		public GlobalConfigData GlobalConfigurationData;
		public DailyOfferConfigData DailyOfferData;
		public List<AvatarConfigData> AvatarData;
		public List<ProfileAnimationConfigData> ProfileAnimationData;
		public List<ProfileBackgroundConfigData> ProfileBackgroundData;
		/// <summary>
		/// A single object whose GetNextItem picks each slot's item per rotation from its ItemList.
		/// </summary>
		public NPCFleaMarketConfigData NPCFleaMarketData;
		public CommonAreaConfigData CommonAreaData;
		public DefaultPlayerDataWrapper DefaultPlayerData;
		/// <summary>
		/// Plain strings rather than config entries.
		/// </summary>
		public List<string> RandomPlayernamesData;
		/// <summary>
		/// ProductConfigData compares by Id, so sorting this list orders products by Id with any
		/// nulls first.
		/// </summary>
		public List<ProductConfigData> StoreProductData;
		public List<AreaConfigData> AreaData;
		public List<GachaBoxConfigData> GachaBoxData;
		public RewardBoxConfigData RewardBoxData;
		public List<MilestoneConfigData> MilestoneData;
		public List<ExperienceSourceTuple> ExperienceSourceData;
		public List<FeatureUnlockInfoTuple> FeatureUnlockData;
		public List<MinionConfigData> MinionData;
		public List<MinionWaveConfigData> MinionWaveData;
		public List<Quest> PredefinedQuests;
		public List<HarvestableConfigData> HarvestableData;
		public List<MarketShopConfigData> MarketShopData;
		public DataVersionTuple DataVersion;
	}
}
