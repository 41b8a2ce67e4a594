/*
 * Abstract service that holds game configuration tables in id-keyed dictionaries and answers
 * lookups against them. Initialize loads only the bundled audio and customization data from Unity
 * Resources, and it creates an empty harvestable table. The other protected tables, the public
 * config properties and ConfigAvailable are not filled in this class. ParseConfiguration is a
 * virtual hook whose base body resets the two caches used by
 * GetMinimumRequiredBuildingLevelForItemProduction. That method fills those caches lazily by
 * scanning buildings, their levels and their production types. Most single-entry getters return
 * null for a missing table or key, and most list getters return a fresh list, which is empty when
 * the table is null.
 */
using System.Collections.Generic;
using System.Linq;
using DraroZo.Avatar;
using UnityEngine;
using Newtonsoft.Json;
using System;

using EconomyIdConfig = System.Collections.Generic.Dictionary<
	DraroZo.Avatar.EconomyIdentifier,
	DraroZo.Avatar.EconomyConfigData
>;

using System.Diagnostics.CodeAnalysis;

namespace DraroZo.Services.Shared
{
	[SuppressMessage("ReSharper", "UnusedMember.Global")]
	public abstract class BaseGameConfigurationService : BaseService, IGameService
	{
		/// <summary>
		/// One logger is shared by every instance and subclass, so the warnings and errors from all
		/// getters go through the same channel.
		/// </summary>
		private static LanroraLogger _logger = new LanroraLogger(typeof(BaseGameConfigurationService));

		public const int MAX_LAST_ITEM_WARNING_AMOUNT = 99999;

		public List<RewardItemTuple> GoldenEggRewards { get; protected set; }

		public float CluckerEggInitialSpawnInterval { get; protected set; }

		public float CluckerEggDefaultSpawnInterval { get; protected set; }

		/// <summary>
		/// The BonFire and CluckerEgg values, like every property here with a protected setter, are
		/// assigned only by subclasses.
		/// </summary>
		public DateTime BonFireRotationStartTime { get; protected set; }

		public int BonFireSingleRotationLength { get; protected set; }

		public int BonFireActiveTime { get; protected set; }

		public int DefaultCustomizationId { get; protected set; }

		/// <summary>
		/// Event: Called after the game configuration has been updated.
		/// </summary>
		public System.Action ConfigurationUpdated;

		/// <summary>
		/// GetMinionWave and GetHarvestableRewardTable read this, and both handle a null
		/// GlobalConfig by returning null.
		/// </summary>
		public GlobalConfigData GlobalConfig { get; protected set; }

		public DailyOfferConfigData DailyOfferConfig { get; protected set; }

		public List<ProfileAnimationConfigData> ProfileAnimationData { get; protected set; }

		public List<ProfileBackgroundConfigData> ProfileBackgroundData { get; protected set; }

		public NPCFleaMarketConfigData NPCFleaMarketConfig { get; protected set; }

		public CommonAreaConfigData CommonAreaConfig { get; protected set; }

		public DefaultPlayerDataWrapper DefaultPlayerData { get; protected set; }

		public List<string> RandomPlayerNames { get; protected set; }

		public List<ProductConfigData> StoreData { get; protected set; }

		public const int FLEA_MARKET_AUTO_PURCHASE_THRESHOLD_HOURS = 12;

		// Data references
		private Dictionary<int, AudioConfigData> _audioData;
		/// <summary>
		/// Private and filled only by LoadBundledData, so subclasses cannot replace this table
		/// directly.
		/// </summary>
		private Dictionary<int, CustomizationData> _customizationData;
		/// <summary>
		/// The protected tables are left unassigned by this class; until a subclass sets them,
		/// their getters fall back to null or to empty lists.
		/// </summary>
		protected Dictionary<int, BuildingConfigData> _buildings;
		protected Dictionary<int, ItemConfigData> _items;
		protected EconomyIdConfig _economy;
		protected Dictionary<int, NPCConfigData> _npcs;
		protected Dictionary<int, NPCChatConfigData> _npcChatEntries;
		protected Dictionary<int, QuestConfigData> _quests;
		protected Dictionary<int, OnboardingQuestConfigData> _onboardingQuests;
		protected Dictionary<int, ProductionConfigData> _productionData;
		protected Dictionary<int, PlayerLevelConfigData> _playerLevelData;
		protected Dictionary<int, ItemConversionTuple> _itemConversionData;
		protected Dictionary<int, EmojiConfigData> _emojiData;
		protected Dictionary<CharacterIdentifier, AvatarConfigData> _avatarData;
		protected Dictionary<int, AreaConfigData> _areaData;
		protected Dictionary<int, GachaBoxConfigData> _gachaBoxData;
		protected Dictionary<int, RewardBoxDataTuple> _rewardBoxData;
		protected Dictionary<int, RewardBoxContentTuple> _rewardBoxContents;
		protected Dictionary<int, MilestoneConfigData> _milestoneData;
		protected Dictionary<int, ExperienceSourceTuple> _experienceSourceData;
		protected Dictionary<int, FeatureUnlockInfoTuple> _featureUnlockData;
		protected Dictionary<int, MinionConfigData> _minionData;
		protected Dictionary<int, List<MinionWaveConfigData>> _minionWaveData;
		protected Dictionary<int, HarvestableConfigData> _harvestableData;
		protected Dictionary<int, MarketShopConfigData> _marketShopData;
		/// <summary>
		/// Memo from item id to the level of the first matching building level found by the
		/// production scan; it is paired with _buildingProducingItemLookup.
		/// </summary>
		private Dictionary<int, int> _minimumBuildingLevelForItemProductionLookup;
		private Dictionary<int, BuildingConfigData> _buildingProducingItemLookup;



		// Config Data
		public string ConfigVersion;

		protected readonly ServiceManager _serviceManager;
		protected GameConfigurationWrapper _currentConfiguration;

		/// <summary>
		/// Backing flag for ConfigAvailable; this class only exposes it, and subclasses set it.
		/// </summary>
		protected bool _configAvailable;
		public bool ConfigAvailable
		{
			get { return _configAvailable; }
		}

		/// <summary>
		/// Fixed table of prefab resource paths for loot, which GetLootItemPath reads; it holds an
		/// entry only for id 1.
		/// </summary>
		private readonly Dictionary<int, string> _lootItemPaths = new Dictionary<int, string>
		{
			{1, "NetworkedPrefabs/Loot/Loot_Coin"}
		};

		/// <summary>
		/// Only stores the manager; no configuration is loaded until Initialize runs.
		/// </summary>
		public BaseGameConfigurationService(ServiceManager serviceManager)
		{
			_serviceManager = serviceManager;
		}

		// Public methods
		public BuildingConfigData GetBuilding(BuildingIdentifier buildingId)
		{
			return GetBuilding((int)buildingId);
		}

		/// <summary>
		/// Typical lookup pattern: a null table or an unknown key logs a warning and returns null,
		/// so callers must null-check the result.
		/// </summary>
		public BuildingConfigData GetBuilding(int buildingId)
		{
			if(_buildings == null || !_buildings.ContainsKey(buildingId))
			{
				_logger.WarnFormat("No config data found for building {0}", buildingId);
			
				return null;
			}

			return _buildings[buildingId];
		}

		/// <summary>
		/// Call only after _buildings has been assigned; unlike the other list getters, this one
		/// has no null guard.
		/// </summary>
		public List<BuildingConfigData> GetAllBuildings()
		{
			return _buildings.Values.ToList();
		}

		public ItemConfigData GetItem(ItemIdentifier itemId)
		{
			return GetItem((int)itemId);
		}

		public ItemConfigData GetItem(int itemId)
		{
			if(_items == null || !_items.ContainsKey(itemId))
			{
				_logger.WarnFormat("No config data found for item {0}", itemId);
			
				return null;
			}

			return _items[itemId];
		}

		public List<ItemConfigData> GetItemsFromCategory(ItemCategoryIdentifier categoryId)
		{
			return GetItemsFromCategory((int)categoryId);
		}

		/// <summary>
		/// Linear scan over every item, because the table is keyed by item id rather than by
		/// category; the result is a new list.
		/// </summary>
		public List<ItemConfigData> GetItemsFromCategory(int categoryId)
		{
			List<ItemConfigData> list = new List<ItemConfigData>();

			if (_items == null || _items.Count == 0)
				return list;

			foreach (var item in _items.Values)
			{
				if (item.Category == categoryId)
					list.Add(item);
			}

			return list;
		}

		/// <summary>
		/// Returns a copy, so callers can change the list without affecting the table.
		/// </summary>
		public List<ItemConfigData> GetAllItems()
		{
			if (_items == null || _items.Count == 0)
				return new List<ItemConfigData>();
			
			return new List<ItemConfigData>(_items.Values);
		}

		public NPCChatConfigData GetNPCChatEntry(int entryId)
		{
			if(_npcChatEntries == null || !_npcChatEntries.ContainsKey(entryId))
			{
				_logger.WarnFormat("No data found for NPC chat entry {0}", entryId);
			
				return null;
			}

			return _npcChatEntries[entryId];
		}

		public NPCConfigData GetNPC(CharacterIdentifier npcId)
		{
			return GetNPC((int)npcId);
		}

		/// <summary>
		/// A null table yields an empty list and no log entry, unlike GetNPC, which warns.
		/// </summary>
		public List<NPCConfigData> GetAllNPCs()
		{
			if (_npcs == null)
				return new List<NPCConfigData>();
			
			return new List<NPCConfigData>(_npcs.Values);
		}

		public NPCConfigData GetNPC(int npcId)
		{
			if(_npcs == null || !_npcs.ContainsKey(npcId))
			{
				_logger.WarnFormat("No config data found for NPC {0}", npcId);
			
				return null;
			}

			return _npcs[npcId];
		}

		public QuestConfigData GetQuest(int questId)
		{
			if(_quests == null || !_quests.ContainsKey(questId))
			{
				_logger.WarnFormat("No config data found for quest {0}", questId);

				return null;
			}

			return _quests[questId];
		}

		/// <summary>
		/// Returns a new list built from the values, or an empty one when there is no table.
		/// </summary>
		public List<OnboardingQuestConfigData> GetAllOnboardingQuests()
		{
			if (_onboardingQuests != null)
			{
				return _onboardingQuests.Values.ToList();
			}
			
			return new List<OnboardingQuestConfigData>();
		}
		
		public OnboardingQuestConfigData GetOnboardingQuest(int questId)
		{
			if(_onboardingQuests == null || !_onboardingQuests.ContainsKey(questId))
			{
				_logger.WarnFormat("No config data found for quest {0}", questId);
			
				return null;
			}

			return _onboardingQuests[questId];
		}

		public List<QuestConfigData> GetQuestsOfCategory(QuestCategoryIdentifier category)
		{
			return GetQuestsOfCategory((int)category);
		}

		/// <summary>
		/// A null table gives an empty list rather than null, so callers can iterate the result
		/// directly.
		/// </summary>
		public List<QuestConfigData> GetQuestsOfCategory(int category)
		{
			List<QuestConfigData> questsOfCategory = new List<QuestConfigData>();

			if (_quests != null)
			{
				foreach (var quest in _quests.Values)
				{
					if (quest.Category == category)
					{
						questsOfCategory.Add(quest);
					}
				}
			}
			return questsOfCategory;
		}

		public ProductionConfigData GetProductionData(int productionId)
		{
			if (_productionData == null || !_productionData.ContainsKey(productionId))
			{
				_logger.WarnFormat("No config data found for production {0}", productionId);

				return null;
			}

			return _productionData[productionId];
		}

		/// <summary>
		/// Requires _productionData to be non-null. Null entries are skipped, and when several
		/// productions make the same item, the first one in dictionary value order is returned; no
		/// match gives null.
		/// </summary>
		public ProductionConfigData GetProductionConfigDataForItemId(int itemId)
		{
			return _productionData.Values.ToList().Find(p => p != null && p.ProducedItem.Id == itemId);
		}

		/// <summary>
		/// This getter logs nothing when the id is missing, unlike the building and item getters.
		/// </summary>
		public AudioConfigData GetAudioData(int id)
		{
			AudioConfigData audioData;
			if (_audioData == null || !_audioData.TryGetValue(id, out audioData))
			{
				return null;
			}
			return audioData;
		}

		public List<AudioConfigData> GetAllAudio()
		{
			if (_audioData == null)
				return new List<AudioConfigData>();
			
			return new List<AudioConfigData>(_audioData.Values);
		}

		/// <summary>
		/// Lookup with no log entry; returns null when the table or the id is missing.
		/// </summary>
		public CustomizationData GetCustomizationData(int customizationId)
		{
			if (_customizationData == null || !_customizationData.ContainsKey(customizationId))
			{
				return null;
			}

			return _customizationData[customizationId];
		}

		public List<CustomizationData> GetAllCustomizations()
		{
			if (_customizationData == null)
				return new List<CustomizationData>();
			
			return new List<CustomizationData>(_customizationData.Values);
		}

		public PlayerLevelConfigData GetPlayerLevelData(int playerLevel)
		{
			if (_playerLevelData == null || _playerLevelData.Count == 0 || !_playerLevelData.ContainsKey(playerLevel))
				return null;

			return _playerLevelData[playerLevel];
		}

		public List<PlayerLevelConfigData> GetAllPlayerLevels()
		{
			if (_playerLevelData == null || _playerLevelData.Count == 0)
				return new List<PlayerLevelConfigData>();

			return new List<PlayerLevelConfigData>(_playerLevelData.Values);
		}

		/// <summary>
		/// The table is keyed by the source item id, so each source item has at most one
		/// conversion.
		/// </summary>
		public ItemConversionTuple GetItemConversionData(int fromId)
		{
			if (_itemConversionData == null || _itemConversionData.Count == 0 || !_itemConversionData.ContainsKey(fromId))
				return null;

			return _itemConversionData[fromId];
		}

		public List<EmojiConfigData> GetAllEmojis()
		{
			if (_emojiData == null)
				return new List<EmojiConfigData>();
			
			return new List<EmojiConfigData>(_emojiData.Values);
		}

		public EmojiConfigData GetEmojiData(int emojiId)
		{
			if (_emojiData == null || _emojiData.Count == 0 || !_emojiData.ContainsKey(emojiId))
				return null;

			return _emojiData[emojiId];
		}

		/// <summary>
		/// Takes the first avatar option for the character. It returns null when there is none, and
		/// GetAllAvatarsForCharacter has already logged the error.
		/// </summary>
		public AvatarTuple GetAvatarForCharacter(CharacterIdentifier characterId)
		{
			List<AvatarTuple> filteredAvatarList = GetAllAvatarsForCharacter(characterId);

			return filteredAvatarList.Count > 0 ? filteredAvatarList[0] : null;
		}

		/// <summary>
		/// When data exists, this returns the stored AvatarOptions list itself, not a copy, so
		/// changing the result changes the configuration.
		/// </summary>
		public List<AvatarTuple> GetAllAvatarsForCharacter(CharacterIdentifier characterId)
		{
			if (_avatarData == null || !_avatarData.ContainsKey(characterId))
			{
				_logger.ErrorFormat("No Avatar Data available for Character {0}", characterId);

				return new List<AvatarTuple>();
			}

			List<AvatarTuple> filteredAvatarList = _avatarData[characterId].AvatarOptions;
			if (filteredAvatarList == null || filteredAvatarList.Count == 0)
			{
				_logger.ErrorFormat("No Avatar Tuples available for Character {0}", characterId);

				return new List<AvatarTuple>();
			}

			return filteredAvatarList;
		}

		/// <summary>
		/// Searches the player's avatar options; returns null when no AvatarId matches or when no
		/// player avatar data exists.
		/// </summary>
		public AvatarTuple GetPlayerAvatarData(int avatarId)
		{
			return GetAllPlayerAvatars().FirstOrDefault(playerAvatar => playerAvatar.AvatarId == avatarId);
		}

		public List<AvatarTuple> GetAllPlayerAvatars()
		{
			return GetAllAvatarsForCharacter(CharacterIdentifier.PLAYER);
		}

		/// <summary>
		/// Missing areas are logged as errors, not warnings, and the getter returns null.
		/// </summary>
		public AreaConfigData GetAreaData(int areaId)
		{
			if (_areaData == null || !_areaData.ContainsKey(areaId))
			{
				_logger.ErrorFormat("No Area Data found for ID {0}", areaId);
				return null;
			}

			return _areaData[areaId];
		}

		public List<AreaConfigData> GetAllAreas()
		{
			if (_areaData == null)
			{
				_logger.Error("No Area Data available");
				
				return new List<AreaConfigData>();
			}
			
			return new List<AreaConfigData>(_areaData.Values);
		}

		public GachaBoxConfigData GetGachaBoxData(int gachaBoxId)
		{
			if (_gachaBoxData == null || !_gachaBoxData.ContainsKey(gachaBoxId))
			{
				_logger.ErrorFormat("No Gacha Box Data found for ID {0}", gachaBoxId);
				return null;
			}

			return _gachaBoxData[gachaBoxId];
		}

		public RewardBoxDataTuple GetRewardBoxData(int rewardBoxType)
		{
			if (_rewardBoxData == null || !_rewardBoxData.ContainsKey(rewardBoxType))
			{
				_logger.ErrorFormat("No Reward Box Data found for Type {0}", rewardBoxType);
				return null;
			}

			return _rewardBoxData[rewardBoxType];
		}

		public RewardBoxContentTuple GetRewardBoxContents(int rewardBoxId)
		{
			if (_rewardBoxContents == null || !_rewardBoxContents.ContainsKey(rewardBoxId))
			{
				_logger.ErrorFormat("No Reward Box Content found with ID {0}", rewardBoxId);
				return null;
			}

			return _rewardBoxContents[rewardBoxId];
		}

		public MilestoneConfigData GetMilestoneData(int milestoneId)
		{
			if (_milestoneData == null || !_milestoneData.ContainsKey(milestoneId))
			{
				_logger.ErrorFormat("No Milestone found with ID {0}", milestoneId);
				return null;
			}

			return _milestoneData[milestoneId];
		}

		public List<MilestoneConfigData> GetAllMilestones()
		{
			if (_milestoneData == null)
				return new List<MilestoneConfigData>();
			
			return new List<MilestoneConfigData>(_milestoneData.Values);
		}

		/// <summary>
		/// Get All Milestones of the Given MilestoneType
		/// </summary>
		/// <param name="milestoneType"></param>
		/// <returns></returns>
		public List<MilestoneConfigData> GetAllMilestonesOfType(int milestoneType)
		{
			if (_milestoneData == null)
				return new List<MilestoneConfigData>();
			
			List<MilestoneConfigData> allMilestonesOfType = new List<MilestoneConfigData>();
			
			foreach (var milestone in _milestoneData.Values)
			{
				if (milestone != null && milestone.Type == milestoneType)
					allMilestonesOfType.Add(milestone);
			}
			
			return allMilestonesOfType;
		}

		/// <summary>
		/// Instead of null, this returns a placeholder with zero experience, so callers can always
		/// read ExperienceAmount.
		/// </summary>
		public ExperienceSourceTuple GetExperienceSource(int sourceId)
		{
			if(_experienceSourceData == null || !_experienceSourceData.ContainsKey(sourceId))
			{
				_logger.WarnFormat("GameConfigurationService -- No Experience Source Data found with Source ID {0}, returning a source with 0 experience", sourceId);
				return new ExperienceSourceTuple() { SourceId = sourceId, ExperienceAmount = 0};
			}

			return _experienceSourceData[sourceId];
		}

		public FeatureUnlockInfoTuple GetFeatureUnlockData(FeatureUnlockIdentifier featureId)
		{
			return GetFeatureUnlockData((int)featureId);
		}

		/// <summary>
		/// Returns a placeholder with empty strings in place of null, so UI code can read every
		/// text field safely.
		/// </summary>
		public FeatureUnlockInfoTuple GetFeatureUnlockData(int featureId)
		{
			if(_featureUnlockData == null || !_featureUnlockData.ContainsKey(featureId))
			{
				_logger.WarnFormat("GameConfigurationService -- No Feature Unlock Data found with Source ID {0}, returning an empty dataset", featureId);
				return new FeatureUnlockInfoTuple() { FeatureId = featureId, FeatureName = string.Empty, FeatureDescription = string.Empty, IconPath = string.Empty};
			}

			return _featureUnlockData[featureId];
		}

		public MinionConfigData GetMinionData(int id)
		{
			if (_minionData == null || !_minionData.ContainsKey(id))
			{
				_logger.WarnFormat("GameConfigurationService -- No Minion Data found with ID {0}", id);
				return null;
			}

			return _minionData[id];
		}

		/// <summary>
		/// An index inside the level's wave list returns that wave directly. Past the end, the list
		/// wraps around only when playerLevel is at least GlobalConfig.MinionWaveLoopThreshold; for
		/// example, with 3 waves index 4 gives 4 % 3 = 1, the second wave. Below the threshold it
		/// returns null. A negative index reaches the list indexer, which throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public MinionWaveConfigData GetMinionWave(int playerLevel, int index)
		{
			if (_minionWaveData == null || !_minionWaveData.ContainsKey(playerLevel) || _minionWaveData[playerLevel] == null || _minionWaveData[playerLevel].Count == 0)
				return null;

			int minions = _minionWaveData[playerLevel].Count;
			if (index >= minions)
			{
				if (GlobalConfig != null && playerLevel >= GlobalConfig.MinionWaveLoopThreshold)
				{
					return _minionWaveData[playerLevel][index % minions];
				}

				return null;
			}
			else
				return _minionWaveData[playerLevel][index];
		}

		/// <summary>
		/// Unknown loot ids give an empty string rather than null.
		/// </summary>
		public string GetLootItemPath(int lootItemId)
		{
			if (_lootItemPaths.ContainsKey(lootItemId))
			{
				return _lootItemPaths[lootItemId];
			}
			return string.Empty;
		}

		public HarvestableConfigData GetHarvestableData(int harvestableId)
		{
			if (_harvestableData == null || !_harvestableData.ContainsKey(harvestableId))
			{
				_logger.WarnFormat("GameConfigurationService -- No Harvestable Data found with ID {0}", harvestableId);
				return null;
			}

			return _harvestableData[harvestableId];
		}

		public MarketShopConfigData GetMarketShopData(int marketShopId)
		{
			if (_marketShopData == null || !_marketShopData.ContainsKey(marketShopId))
			{
				_logger.WarnFormat("No Market Shop Data found with ID {0}", marketShopId);
				return null;
			}

			return _marketShopData[marketShopId];
		}

		/// <summary>
		/// Returns null when GlobalConfig or its tables are absent, and when no table has the given
		/// RewardTableId.
		/// </summary>
		public ItemRarityTupleList GetHarvestableRewardTable(int harvestableRewardTableId)
		{
			ItemRarityTupleList rarityTableData = null;
			if (GlobalConfig != null && GlobalConfig.HarvestableRewardTables != null)
			{
				rarityTableData = GlobalConfig.HarvestableRewardTables.Find(x => x.RewardTableId == harvestableRewardTableId);
			}

			return rarityTableData;
		}

		/// <summary>
		/// Gets the minimum required building level to produce the item with the given id
		/// </summary>
		/// <returns><c>true</c>, if minimum building level for item production was found, <c>false</c> otherwise.</returns>
		/// <param name="itemId">Item identifier.</param>
		/// <param name="producingBuildingData">Producing building's data.</param>
		public bool GetMinimumRequiredBuildingLevelForItemProduction(int itemId, out BuildingConfigData producingBuildingData, out int minimumRequiredLevel)
		{
			// The caches are created lazily so the method also works before ParseConfiguration has
			// run.
			if(_minimumBuildingLevelForItemProductionLookup == null)
			{
				_minimumBuildingLevelForItemProductionLookup = new Dictionary<int, int> ();
			}

			if(_buildingProducingItemLookup == null)
			{
				_buildingProducingItemLookup = new Dictionary<int, BuildingConfigData> ();
			}

			// Both caches are written together below, so a hit in one should mean a hit in the
			// other; checking both still guards against a partial entry.
			if(_minimumBuildingLevelForItemProductionLookup.TryGetValue(itemId, out minimumRequiredLevel)
				&& _buildingProducingItemLookup.TryGetValue(itemId, out producingBuildingData))
			{
				return true;
			}
			else
			{
				if(_buildings == null)
				{
					producingBuildingData = null;
					minimumRequiredLevel = -1;
					return false;
				}

				foreach(var building in _buildings.Values)
				{
					if(building.BuildingLevels == null)
					{
						continue;
					}

					foreach(var buildingLevel in building.BuildingLevels)
					{
						List<float> productionTypes;
						// Levels without a production-type stat cannot produce anything, so they
						// are skipped.
						if (!buildingLevel.GetStats(BuildingStatIdentifier.PRODUCTION_TYPE, out productionTypes))
							continue;

						foreach(var productionType in productionTypes)
						{
							// GetProductionData logs a warning for each unknown production id met
							// during the scan.
							var data = GetProductionData((int)productionType);
							if(data == null || data.ProducedItem.Id != itemId)
							{
								continue;
							}

							// The result is stored before returning, so later calls for this item
							// skip the scan until ParseConfiguration clears the caches.
							_buildingProducingItemLookup[itemId] = building;
							_minimumBuildingLevelForItemProductionLookup[itemId] = buildingLevel.Level;

							producingBuildingData = building;
							minimumRequiredLevel = buildingLevel.Level;
							return true;
						}
					}
				}
			}

			producingBuildingData = null;
			minimumRequiredLevel = -1;
			return false;
		}

		/// <summary>
		/// Only the bundled data is loaded here; GoOnline and GoOffline do nothing in this base
		/// class.
		/// </summary>
		public override void Initialize()
		{
			LoadBundledData();
		}

		public override void GoOnline()
		{

		}

		public override void GoOffline()
		{

		}

		/// <summary>
		/// Returns the base type even for subclass instances.
		/// </summary>
		public override System.Type GetIType()
		{
			return typeof(BaseGameConfigurationService);
		}

		/// <summary>
		/// Parses target json data and populates the respective datasets
		/// </summary>
		protected virtual void ParseConfiguration()
		{
			// clear any dictionaries or caches that might have to be refreshed
			if(_minimumBuildingLevelForItemProductionLookup == null) 
			{
				_minimumBuildingLevelForItemProductionLookup = new Dictionary<int, int> ();
			}

			_minimumBuildingLevelForItemProductionLookup.Clear ();

			if(_buildingProducingItemLookup == null)
			{
				_buildingProducingItemLookup = new Dictionary<int, BuildingConfigData> ();
			}

			_buildingProducingItemLookup.Clear ();
		}

		/// <summary>
		/// Loads bundled config data.
		/// </summary>
		private void LoadBundledData()
		{
			_audioData = new Dictionary<int, AudioConfigData> ();
			_customizationData = new Dictionary<int, CustomizationData> ();
			_harvestableData = new Dictionary<int, HarvestableConfigData>();

			List<AudioConfigData> audioData = LoadConfigurationFromResources<List<AudioConfigData>> ("Data/AudioData");
			if (audioData != null)
			{
				foreach (AudioConfigData audioEntry in audioData)
				{
					// Dictionary.Add throws on a duplicate Id. The catch keeps the first entry and
					// logs the duplicate by its Name.
					try
					{
						_audioData.Add (audioEntry.Id, audioEntry);
					}
					catch
					{
						_logger.WarnFormat ("Duplicate Trade Data found for ID {0}", audioEntry.Name);
					}
				}
			}

			// Resources.Load returns null when the asset is missing, which skips customization
			// loading. Here Add has no catch, so a duplicate CustomizationId throws out of
			// Initialize.
			CustomizationScriptableObject customizationData = Resources.Load<CustomizationScriptableObject> ("Data/customization_data");
			if (customizationData != null)
			{
				DefaultCustomizationId = customizationData.DefaultCustomizationId;
				for(int i = 0; i < customizationData.CustomizationData.Length; i++)
				{
					_customizationData.Add(customizationData.CustomizationData[i].CustomizationId, customizationData.CustomizationData[i]);
				}
			}
		}

		/// <summary>
		/// Gets the configuration from resources.
		/// </summary>
		/// <returns>The configuration from resources.</returns>
		/// <param name="configPath">Config path.</param>
		protected T LoadConfigurationFromResources<T>(string configPath)
		{
			// The asset must exist, because a null TextAsset makes the .text access throw. A JSON
			// "null" text deserializes to null, which LoadBundledData checks for.
			TextAsset textAsset = Resources.Load<TextAsset> (configPath);

			return JsonConvert.DeserializeObject<T> (textAsset.text);
		}

		protected static DateTime FALLBACK_SYNCED_ROTATION_START_TIME = new DateTime (2017, 1, 1, 0, 0, 0);
	}
}
