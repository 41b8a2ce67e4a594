/*
 * Turns a configuration delivered with session info into the client's lookup tables.
 * OnSessionInfoReceived stores the received configuration and calls ParseConfiguration.
 * ParseConfiguration runs the base parse, then converts each section list into a dictionary keyed
 * by its id, level, source or feature id, and copies the remaining sections into properties. It
 * then records ConfigVersion, raises ConfigurationUpdated and discards the raw configuration.
 * Every parse starts from new, empty collections, so no entry from an earlier configuration
 * survives. UpdateConfiguration does nothing here, because new configuration arrives only through
 * the session info flow.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DraroZo.Avatar;
using DraroZo.Services.Client.Internal;
using DraroZo.Services.Shared;

namespace DraroZo.Services.Client
{
    /// <summary>
    /// Configuration reaches this service only through OnSessionInfoReceived, which hands it to
    /// ParseConfiguration.
    /// </summary>
    public class ClientGameConfigurationService : BaseGameConfigurationService,
        IRequireService<ServerProxyService>,
        IRequireSessionInfo
    {
        private static readonly LanroraLogger _logger = new LanroraLogger(typeof(ClientGameConfigurationService));

        private ServerProxyService _serverProxy;

        /// <summary>
        /// ConfigVersion stays null until ParseConfiguration reaches its end without an exception.
        /// </summary>
        public ClientGameConfigurationService(ServiceManager serviceManager) : base(serviceManager)
        {
            // set the configVersion to null to ensure latest is picked up from the server
            // this will be enforced on a per session basis when we get our session info
            ConfigVersion = null;
        }

        public void LinkService(ServerProxyService serverProxy)
        {
            _serverProxy = serverProxy;
        }

        /*
         * Configuration Interpretation - Further process provided Configuration into consumable data
         */

        protected override void ParseConfiguration()
        {
            // fall back to the parent and then carry on to generate client specific fields
            base.ParseConfiguration();

            // The base parse has already run; with no stored configuration the current
            // dictionaries are left untouched, since they are only replaced after this return.
            if (_currentConfiguration == null)
            {
                _logger.Error("Unable to parse configuration, no current configuration available");
                return;
            }

            // initialize our building dictionary
            _buildings = new Dictionary<int, BuildingConfigData>();
            // Every table is replaced before filling, so an id missing from a new configuration
            // also disappears here; if parsing throws later, the tables stay partly filled.
            _items = new Dictionary<int, ItemConfigData>();
            _economy = new Dictionary<EconomyIdentifier, EconomyConfigData>();
            _npcs = new Dictionary<int, NPCConfigData>();
            _npcChatEntries = new Dictionary<int, NPCChatConfigData>();
            _quests = new Dictionary<int, QuestConfigData>();
            _onboardingQuests = new Dictionary<int, OnboardingQuestConfigData>();
            _productionData = new Dictionary<int, ProductionConfigData>();
            _playerLevelData = new Dictionary<int, PlayerLevelConfigData>();
            _itemConversionData = new Dictionary<int, ItemConversionTuple>();
            _emojiData = new Dictionary<int, EmojiConfigData>();
            _avatarData = new Dictionary<CharacterIdentifier, AvatarConfigData>();
            // Both lists start empty here and are overwritten later by direct assignment from the
            // configuration.
            ProfileBackgroundData = new List<ProfileBackgroundConfigData>();
            ProfileAnimationData = new List<ProfileAnimationConfigData>();
            _areaData = new Dictionary<int, AreaConfigData>();
            _gachaBoxData = new Dictionary<int, GachaBoxConfigData>();
            _rewardBoxData = new Dictionary<int, RewardBoxDataTuple>();
            _rewardBoxContents = new Dictionary<int, RewardBoxContentTuple>();
            _milestoneData = new Dictionary<int, MilestoneConfigData>();
            _experienceSourceData = new Dictionary<int, ExperienceSourceTuple>();
            _featureUnlockData = new Dictionary<int, FeatureUnlockInfoTuple>();
            _minionData = new Dictionary<int, MinionConfigData>();
            _minionWaveData = new Dictionary<int, List<MinionWaveConfigData>>();
            _harvestableData = new Dictionary<int, HarvestableConfigData>();
            _marketShopData = new Dictionary<int, MarketShopConfigData>();

            // One try covers every table, so an exception skips all remaining steps, including the
            // version update, the ConfigurationUpdated event and the release of
            // _currentConfiguration.
            try
            {
                // Tables are filled by indexer assignment, so the later of two entries with the
                // same id wins; for example, two buildings with Id 5 leave only the second.
                List<BuildingConfigData> buildingList = this._currentConfiguration.BuildingData;
                for (int i = 0; i < buildingList.Count; i++)
                {
                    _buildings[buildingList[i].Id] = buildingList[i];
                }

                // Lists read without a null check throw a NullReferenceException when absent,
                // which the catch logs; only reward boxes, minion waves, harvestables and market
                // shop entries are guarded.
                List<ItemConfigData> ItemList = _currentConfiguration.ItemData;
                for (int i = 0; i < ItemList.Count; i++)
                {
                    _items[ItemList[i].Id] = ItemList[i];
                }

                List<EconomyConfigData> economyList = _currentConfiguration.EconomyData;
                for (int i = 0; i < economyList.Count; i++)
                {
                    _economy[economyList[i].EconomyId] = economyList[i];
                }
                // The economy list is also passed to GemUtils once the economy table is built.
                DraroZo.Avatar.Utils.GemUtils.UpdateConversionData(economyList);

                List<QuestConfigData> questList = _currentConfiguration.QuestData;
                for (int i = 0; i < questList.Count; i++)
                {
                    _quests[questList[i].Id] = questList[i];
                }

                List<OnboardingQuestConfigData> onboardingQuestList = _currentConfiguration.OnboardingQuestData;
                for (int i = 0; i < onboardingQuestList.Count; i++)
                {
                    _onboardingQuests[onboardingQuestList[i].Id] = onboardingQuestList[i];
                }

                List<NPCConfigData> npcList = this._currentConfiguration.NPCData;
                for (int i = 0; i < npcList.Count; i++)
                {
                    _npcs[npcList[i].Id] = npcList[i];
                }

                List<NPCChatConfigData> npcChat = _currentConfiguration.NPCChatData;
                for (int i = 0; i < npcChat.Count; i++)
                {
                    _npcChatEntries[npcChat[i].Id] = npcChat[i];
                }

                List<ProductionConfigData> productionList = this._currentConfiguration.ProductionData;
                for (int i = 0; i < productionList.Count; i++)
                {
                    _productionData[productionList[i].Id] = productionList[i];
                }

                List<PlayerLevelConfigData> levelList = this._currentConfiguration.PlayerLevelData;
                for (int i = 0; i < levelList.Count; i++)
                {
                    // Player levels are keyed by Level rather than by an Id.
                    _playerLevelData[levelList[i].Level] = levelList[i];
                }

                List<ItemConversionTuple> itemConversionList = this._currentConfiguration.ItemConversionData;
                for (int i = 0; i < itemConversionList.Count; i++)
                {
                    // Conversions are keyed by source item, so only one conversion per FromId is
                    // kept.
                    _itemConversionData[itemConversionList[i].FromId] = itemConversionList[i];
                }

                List<EmojiConfigData> emojiList = _currentConfiguration.EmojiData;
                for (int i = 0; i < emojiList.Count; i++)
                {
                    _emojiData[emojiList[i].Id] = emojiList[i];
                }

                GlobalConfig = _currentConfiguration.GlobalConfigurationData;
                DailyOfferConfig = _currentConfiguration.DailyOfferData;
                // The parsed value is discarded; TryParse is used only to validate the string.
                DateTime testNotUsedForAnything;
                if (!DateTime.TryParse(DailyOfferConfig.DailyOfferRotationStartTime, out testNotUsedForAnything))
                {
                    _logger.WarnFormat("Unable to parse Daily Offer Rotation Start Time, using default fallback {0}", FALLBACK_SYNCED_ROTATION_START_TIME);
                    // An unparseable start time is replaced inside the configuration object
                    // itself, so later readers of DailyOfferConfig get the fallback's string form.
                    DailyOfferConfig.DailyOfferRotationStartTime = FALLBACK_SYNCED_ROTATION_START_TIME.ToString();
                }

                List<AvatarConfigData> avatarList = this._currentConfiguration.AvatarData;
                foreach (var avatarData in avatarList)
                {
                    _avatarData[avatarData.CharacterId] = avatarData;
                }

                List<AreaConfigData> areaList = this._currentConfiguration.AreaData;
                foreach (var areaData in areaList)
                {
                    _areaData[areaData.Id] = areaData;
                }

                List<GachaBoxConfigData> gachaList = this._currentConfiguration.GachaBoxData;
                foreach (var gachaData in gachaList)
                {
                    _gachaBoxData[gachaData.Id] = gachaData;
                }

                // A null reward box section leaves both reward dictionaries empty; a present
                // section with a null inner list throws into the catch.
                if (this._currentConfiguration.RewardBoxData != null)
                {
                    List<RewardBoxDataTuple> rewardBoxList = this._currentConfiguration.RewardBoxData.RewardBoxData;
                    foreach (var reward in rewardBoxList)
                    {
                        // Box data is keyed by RewardBoxType, while contents below are keyed by
                        // Id.
                        _rewardBoxData[reward.RewardBoxType] = reward;
                    }

                    List<RewardBoxContentTuple> rewardBoxContentList = this._currentConfiguration.RewardBoxData.RewardBoxContents;
                    foreach (var reward in rewardBoxContentList)
                    {
                        _rewardBoxContents[reward.Id] = reward;
                    }
                }

                List<MilestoneConfigData> milestoneList = this._currentConfiguration.MilestoneData;
                foreach (var milestone in milestoneList)
                {
                    _milestoneData[milestone.Id] = milestone;
                }

                List<ExperienceSourceTuple> experienceSourceList = _currentConfiguration.ExperienceSourceData;
                for (int i = 0; i < experienceSourceList.Count; i++)
                {
                    _experienceSourceData[experienceSourceList[i].SourceId] = experienceSourceList[i];
                }

                List<FeatureUnlockInfoTuple> featureUnlockList = _currentConfiguration.FeatureUnlockData;
                for (int i = 0; i < featureUnlockList.Count; i++)
                {
                    _featureUnlockData[featureUnlockList[i].FeatureId] = featureUnlockList[i];
                }

                List<MinionConfigData> minionDataList = _currentConfiguration.MinionData;
                for (int i = 0; i < minionDataList.Count; i++)
                {
                    _minionData[minionDataList[i].Id] = minionDataList[i];
                }

                List<MinionWaveConfigData> minionWaveDataList = _currentConfiguration.MinionWaveData;
                if (minionWaveDataList != null)
                {
                    // Waves are grouped, not overwritten: entries with levels 1, 1 and 2 give key
                    // 1 a list of two and key 2 a list of one, in configuration order.
                    for (int i = 0, count = minionWaveDataList.Count; i < count; i++)
                    {
                        if (!_minionWaveData.ContainsKey(minionWaveDataList[i].Level))
                            _minionWaveData.Add(minionWaveDataList[i].Level, new List<MinionWaveConfigData>());

                        _minionWaveData[minionWaveDataList[i].Level].Add(minionWaveDataList[i]);
                    }
                }

                List<HarvestableConfigData> harvestableDataList = _currentConfiguration.HarvestableData;
                if (harvestableDataList != null)
                {
                    for (int i = 0; i < harvestableDataList.Count; i++)
                    {
                        _harvestableData[harvestableDataList[i].Id] = harvestableDataList[i];
                    }
                }
                
                List<MarketShopConfigData> marketShopDataList = _currentConfiguration.MarketShopData;
                if (marketShopDataList != null)
                {
                    for (int i = 0; i < marketShopDataList.Count; i++)
                    {
                        _marketShopData[marketShopDataList[i].Id] = marketShopDataList[i];
                    }
                }

                // These sections are assigned as they are, with no conversion; a missing section
                // becomes a null property.
                this.ProfileBackgroundData = this._currentConfiguration.ProfileBackgroundData;

                this.ProfileAnimationData = this._currentConfiguration.ProfileAnimationData;

                this.NPCFleaMarketConfig = this._currentConfiguration.NPCFleaMarketData;

                this.CommonAreaConfig = this._currentConfiguration.CommonAreaData;

                this.DefaultPlayerData = this._currentConfiguration.DefaultPlayerData;

                this.RandomPlayerNames = this._currentConfiguration.RandomPlayernamesData;

                this.StoreData = this._currentConfiguration.StoreProductData;

                // Debug-only report, placed after _buildings is filled because it resolves each
                // unlock's building name through GetBuilding.
                if (GameConfig.DebugAllFlag)
                {
                    StringBuilder buildingUnlockDebug = new StringBuilder();

                    foreach (var level in _playerLevelData.Values)
                    {
                        buildingUnlockDebug.AppendFormat("Player Level {0} Cumulative building amounts:", level.Level);
                        foreach (UnlockTuple tuple in level.CumulativeUnlockData)
                        {
                            // Only unlock category 1 entries are listed; entries of every other
                            // category are skipped.
                            if (tuple.UnlockCategory != 1)
                                continue;

                            buildingUnlockDebug.AppendFormat("\n\t{0}x {1}", tuple.UnlockAmount, GetBuilding(tuple.UnlockId).Name);
                        }

                        buildingUnlockDebug.Append("\n");
                        buildingUnlockDebug.AppendFormat("Player Level {0} Non-Cumulative building amounts:", level.Level);
                        foreach (UnlockTuple tuple in level.UnlockData)
                        {
                            if (tuple.UnlockCategory != 1)
                                continue;

                            buildingUnlockDebug.AppendFormat("\n\t{0}x {1}", tuple.UnlockAmount, GetBuilding(tuple.UnlockId).Name);
                        }

                        buildingUnlockDebug.AppendFormat("\n");
                    }

                    _logger.Info(buildingUnlockDebug.ToString());
                }

                // Recorded only after every table and property above has been filled.
                ConfigVersion = _currentConfiguration.DataVersion.Version;

                // notify our listeners
                if (ConfigurationUpdated != null)
                {
                    // Listeners run with the new tables in place, before the debug summary and
                    // before the raw configuration is cleared.
                    ConfigurationUpdated();
                }

                if (GameConfig.DebugAllFlag) {
                    _logger.InfoFormat("Configuration loaded, data found for {0} buildings, {1} items, {2} economy entries, {3} quests, {4} NPCs, {5} NPC chat entries, {6} productions and {7} emojis", 
                        _buildings.Count, 
                        _items.Count, 
                        _economy.Count, 
                        _quests.Count, 
                        _npcs.Count,
                        _npcChatEntries.Count,
                        _productionData.Count,
                        _emojiData.Count);
                }

                // Cleared so that a later ParseConfiguration call without new session info hits
                // the null check and leaves the tables alone.
                _currentConfiguration = null;
                // we are done we can free up the data at this stage
            }
            catch (Exception e)
            {
                // Only the exception is logged; the raw configuration is kept and ConfigVersion
                // keeps its previous value.
                _logger.ErrorFormat("Unable to load configuration data. Exception: {0}", e.ToString());
            }
        }

        // in the Client version of a configuration service we don't actively handle the notification of a version update
        // as its notified to us as part of the session info flow
        public void UpdateConfiguration()
        {
        }

        /*
         * Session Info behaviour/interfaces
         */

        public void OnSessionInfoReceived(SessionInfo sessionInfo, bool initial)
        {
            // We shouldn't be receiving this information if it's not valid
            if (sessionInfo.IsValid && sessionInfo.Config != null)
            {
                // Reached only for valid session info that carries a configuration; the initial
                // flag plays no part, so every such session update triggers a reparse.
                _currentConfiguration = sessionInfo.Config;
                // set the configuration var
                ParseConfiguration();
                // Set once ParseConfiguration returns, whether or not the parse logged an
                // exception.
                _configAvailable = true;
            }
        }
    }
}
