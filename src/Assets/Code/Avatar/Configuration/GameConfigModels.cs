/*
 * Defines the classes that game configuration JSON is deserialized into: areas, audio events,
 * avatars, buildings and their levels, the common area, daily offers, economy values, emojis, the
 * fishing minigame and gacha boxes. All but FishingMinigameConfigData derive from BaseConfigData,
 * and several expose its integer Id as a typed identifier by casting. A building owns a list of
 * level entries, and each level owns item requirements and stats. The lookup helpers walk these
 * lists linearly. They report a missing list or missing entry through Debug.LogError, and some of
 * those messages appear only when GameConfig.DebugAllFlag is set.
 */
using System;
using System.Collections.Generic;
using DraroZo.Services;
using DraroZo.Services.Shared;
using Newtonsoft.Json;
using UnityEngine;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Holds an area's unlock rules (unlocked at start, required level, unlock cost) and the ids of
    /// the buildings that belong to it.
    /// </summary>
    public class AreaConfigData : BaseConfigData
    {
        /// <summary>
        /// Returns an empty string for every instance; the config classes here repeat this
        /// override, except EconomyConfigData, which has none.
        /// </summary>
        public override string InternalName
        {
            get
            {
                return string.Empty;
            }
        }

        public string         Name;
        public string         IconPath;
        public bool           UnlockAtStart;
        public int            RequiredLevel;
        public ItemTuple      UnlockCost;
        public List<int>      BuildingsInArea;
    }

    public class AudioConfigData : BaseConfigData
    {
        public override string InternalName
        {
            get
            {
                return string.Empty;
            }
        }

        [AudioEventId]
        public string                         Name;
        public string                         EventPath;
    }

    public class AvatarConfigData : BaseConfigData
    {
        public override string InternalName
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Each entry is one avatar choice for the character whose identifier is this config's Id.
        /// </summary>
        public List<AvatarTuple>             AvatarOptions;

        /// <summary>
        /// Casts the inherited Id to CharacterIdentifier. An Id with no matching enum member still
        /// casts and yields an unnamed enum value.
        /// </summary>
        public CharacterIdentifier           CharacterId
        {
            get
            {
                return (CharacterIdentifier)Id;
            }
        }
    }

    /// <summary>
    /// Id is the key that the typed identifier properties cast and that the list lookups compare
    /// against.
    /// </summary>
    public abstract class BaseConfigData : BaseData
    {
        public int Id;
    }

    [Serializable]
    public class BuildingConfigData : BaseConfigData
    {
        public override string InternalName
        {
            get
            {
                return string.Empty;
            }
        }

        public string                      Name;
        public string                      Description;
        public string                      IconPath;
        public int                         RequiredLevel;
        public int                         OrderID;
        /// <summary>
        /// Searched by GetLevel on each entry's Level field, not by list position.
        /// </summary>
        public List<BuildingLevelConfigData> BuildingLevels;

        public SerializableVector2         BuildingSize;

        public BuildingIdentifier           BuildingId
        {
            get
            {
                return (BuildingIdentifier)Id;
            }
        }

        /// <summary>
        /// Returns the first entry whose Level equals the argument. For example, with entries for
        /// levels 1, 2 and 3, GetLevel(2) returns the second entry. A null list is always logged. A
        /// missing level is logged only under DebugAllFlag, so callers get null quietly in normal
        /// runs.
        /// </summary>
        public BuildingLevelConfigData GetLevel(int level)
        {
            if (BuildingLevels == null)
            {
                Debug.LogError(string.Format("No Building Levels have been defined for Building with ID {0}", Id));
                return null;
            }

            for (int i = 0; i < BuildingLevels.Count; i++)
            {
                if (BuildingLevels[i].Level == level)
                {
                    return BuildingLevels[i];
                }
            }

            if (GameConfig.DebugAllFlag)
            {
                Debug.LogError(string.Format("No Building Level {0} found for Building with ID {1}", level, Id));
            }

            return null;
        }
    }

    public class BuildingLevelConfigData : BaseConfigData
    {
        public override string InternalName
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The value GetLevel matches against; levels need not be stored in order or be contiguous.
        /// </summary>
        public int                         Level;
        /// <summary>
        /// Ignored by Json.NET so the field itself is never written out; RequiredLevelSetter below
        /// fills it when JSON is read.
        /// </summary>
        [JsonIgnore]
        public int                         RequiredLevel;
        public string                      PrefabPath;
        public List<ItemTuple>             RequiredItems;
        public List<BuildingStatTuple>     BuildingStats;
        public int                         ExperienceSourceId;

        /// <summary>
        /// Set-only, so Json.NET reads the "RequiredLevel" key into the field through it but has no
        /// getter to serialize, which keeps the value read-only on the JSON side.
        /// </summary>
        [JsonProperty("RequiredLevel")]
        public int                         RequiredLevelSetter
        {
            set
            {
                RequiredLevel = value;
            }
        }

        /// <summary>
        /// Returns the Value of the first entry for itemId, or 0 when there is no list or no entry.
        /// An unlisted item therefore reads the same as one requiring zero.
        /// </summary>
        public int GetItemRequirement(ItemIdentifier itemId)
        {
            if(RequiredItems == null)
            {
                return 0;
            }

            for(int i = 0; i < RequiredItems.Count; i++)
            {
                if(RequiredItems[i].ItemId == itemId)
                {
                    return RequiredItems[i].Value;
                }
            }

            return 0;
        }

        /// <summary>
        /// On failure value is -1 and false is returned, so callers must check the result before
        /// using value. Only the first entry with statId is used, and both failure cases always
        /// log.
        /// </summary>
        public bool GetStat(BuildingStatIdentifier statId, out float value)
        {
            value = -1;
            if (BuildingStats == null)
            {
                Debug.LogError(string.Format("No Building Stats have been defined for Building ID {0}", Id));
                return false;
            }

            for (int i = 0; i < BuildingStats.Count; i++)
            {
                if (BuildingStats[i].StatId == statId)
                {
                    value = BuildingStats[i].Value;
                    return true;
                }
            }

            Debug.LogError(string.Format("No Building Stat {0} was found for Building ID {1}", statId, Id));
            return false;
        }

        /// <summary>
        /// Collects the Value of every entry with statId, in list order. For example, entries A:2,
        /// B:5, A:7 give [2, 7] for A. The returned list is never null. An empty stat list is
        /// logged like a null one, but a stat with no match logs only under DebugAllFlag.
        /// </summary>
        public bool GetStats(BuildingStatIdentifier statId, out List<float> values)
        {
            values = new List<float>();
            if (BuildingStats == null || BuildingStats.Count == 0)
            {
                Debug.LogError(string.Format("No Building Stats have been defined for Building ID {0}", Id));
                return false;
            }

            for (int i = 0; i < BuildingStats.Count; i++)
            {
                if (BuildingStats[i].StatId == statId)
                {
                    values.Add(BuildingStats[i].Value);
                }
            }

            if (values.Count == 0 && GameConfig.DebugAllFlag)
            {
                Debug.LogError(string.Format("No Building Stat {0} was found for Building ID {1}", statId, Id));
            }
            return values.Count > 0;
        }
    }

    public class CommonAreaConfigData : BaseConfigData
    {
        public override string InternalName
        {
            get
            {
                return string.Empty;
            }
        }

        public List<MarketBuildingTuple>      MarketBuildings;
        public PlayerBattleConfigTuple        PlayerBattleConfig;
        public List<EnemyConfigTuple>         BattleEnemyConfigs;
        public List<BattleWaveTuple>          BattleWaves;
        public int                            MarketShopRestockInterval;
        public FishingMinigameConfigData      FishingMinigameConfig;

        /// <summary>
        /// Returns the first market building whose Id matches. A null or empty list and a missing
        /// id both log and return null.
        /// </summary>
        public MarketBuildingTuple GetMarketBuildingData(int buildingId)
        {
            if (MarketBuildings == null || MarketBuildings.Count == 0)
            {
                Debug.LogError("CommonAreaConfigData -- No Market Building has been defined");
                return null;
            }

            foreach(var building in MarketBuildings)
            {
                if(building.Id == buildingId)
                {
                    return building;
                }
            }

            Debug.LogError(string.Format("CommonAreaConfigData -- No Market Building found with ID {0}", buildingId));
            return null;
        }

        /// <summary>
        /// Follows the same first-match pattern as GetMarketBuildingData over the enemy configs.
        /// </summary>
        public EnemyConfigTuple GetEnemyConfig(int configId)
        {
            if (BattleEnemyConfigs == null || BattleEnemyConfigs.Count == 0)
            {
                Debug.LogError("CommonAreaConfigData -- No Enemy Config has been defined");
                return null;
            }

            foreach(var enemy in BattleEnemyConfigs)
            {
                if(enemy.Id == configId)
                {
                    return enemy;
                }
            }

            Debug.LogError(string.Format("CommonAreaConfigData -- No Enemy Config found with ID {0}", configId));
            return null;
        }

        /// <summary>
        /// Indexes past the end fall back to the last wave. For example, with 3 waves, index 5
        /// returns BattleWaves[2]. The index is expected to be non-negative.
        /// </summary>
        public BattleWaveTuple GetBattleWave(int index)
        {
            if(BattleWaves == null || BattleWaves.Count == 0)
            {
                Debug.LogError("CommonAreaConfigData -- No Battle Waves have been defined");
                return null;
            }

            if(BattleWaves.Count > index)
            {
                return BattleWaves[index];
            }

            return BattleWaves[BattleWaves.Count - 1];
        }
    }

    public class DailyOfferConfigData : BaseConfigData
    {
        public override string InternalName
        {
            get
            {
                return string.Empty;
            }
        }

        public string DailyOfferRotationStartTime;
        public int DailyOfferResetHour;
        public int DailyOfferChangeInterval;
        public int AdditionalOfferClaimBaseCost;
        public float AdditionalOfferClaimIncrementFactor;
        public List<DailyOfferCategoryTuple> DailyOfferCategories;
        public List<DailyOfferTuple> DailyOffers;

        /// <summary>
        /// Wraps the rolling index around the list with modulo. For example, with 5 offers, index
        /// 12 gives DailyOffers[2], so offers repeat in a fixed cycle.
        /// </summary>
        public DailyOfferTuple GetDailyOffer(int rollingIndex)
        {
            if(DailyOffers == null || DailyOffers.Count == 0)
            {
                Debug.LogError("No Daily Offers have been defined");
                return null;
            }

            return DailyOffers[rollingIndex % DailyOffers.Count];
        }

        /// <summary>
        /// Returns the first category with a matching CategoryId, logging and returning null when
        /// there is no list or no match.
        /// </summary>
        public DailyOfferCategoryTuple GetDailyOfferCategory(int categoryId)
        {
            if(DailyOfferCategories == null || DailyOfferCategories.Count == 0)
            {
                Debug.LogError("No Daily Offer Categories have been defined");
                return null;
            }

            foreach(var cat in DailyOfferCategories)
            {
                if(cat.CategoryId == categoryId)
                {
                    return cat;
                }
            }

            Debug.LogError(string.Format("No Daily Offer Category was found with ID {0}", categoryId));
            return null;
        }
    }

    /// <summary>
    /// Has no InternalName override, unlike the other config classes here.
    /// </summary>
    public class EconomyConfigData : BaseConfigData
    {
        public string  Description;
        public int     Value;

        /// <summary>
        /// Kept out of JSON because it is only a cast view of Id; Id carries the stored value.
        /// </summary>
        [JsonIgnore]
        public EconomyIdentifier            EconomyId
        {
            get
            {
                return (EconomyIdentifier)Id;
            }
        }
    }

    public class EmojiConfigData : BaseConfigData
    {
        public override string InternalName
        {
            get
            {
                return string.Empty;
            }
        }

        public int OrderId;
        public bool AvailalbleInChat;
        public bool AvailableInTownChat;
        public string EmojiId;
        public List<string> Keywords;
        public string IconPath;
        public string AnimationParameter;
    }

    /// <summary>
    /// A plain class embedded in CommonAreaConfigData.FishingMinigameConfig rather than a
    /// BaseConfigData with its own Id.
    /// </summary>
    public class FishingMinigameConfigData
    {
        public string Identifier;
        public int MaxFishesInThePond;
        public int PassiveFishSpawnIncrement;
        public float MinFishCatchTime;
        public float MaxFishCatchTime;
        public float PassiveFishSpawnInterval;
        public float LureMaxDuration;
        public float ForceWaitDurationOnLineCast;
        public int RandomDropTableIdentifier;
    }

    public class GachaBoxConfigData : BaseConfigData
    {
        public override string InternalName
        {
            get
            {
                return string.Empty;
            }
        }

        public int BoxType;
        public List<GachaContentTuple> ContentOptions;
    }
}
