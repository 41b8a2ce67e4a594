/*
 * Turns game enum values and quest objects into the strings used as event fields, and groups other
 * fixed event strings in nested constant structs. Each Get method looks its input up in a static
 * dictionary or a switch. A miss never throws: it logs a warning through the shared logger and
 * returns a fallback, either "unknown" or "UNKNOWN" depending on the method, so callers must
 * compare against the matching casing. The dictionaries are filled once when the type is
 * initialized and are only read afterwards.
 */
using System.Collections.Generic;
using DraroZo.Avatar;

namespace DraroZo.Services.Shared {
    public static class EventUtils {

        /// <summary>
        /// The nested structs are never instantiated; they only group const strings, read as
        /// EventUtils.AdReward.SpeedUp, and const values are compiled into every calling assembly.
        /// </summary>
        public struct AdReward {
            public const string SpeedUp = "speedup";
            public const string CoinPack = "coinpack";
        }

        public struct AdEntryPoint {
            public const string KeyMaker = "keymaker";
            public const string Store = "store";
        }

        /// <summary>
        /// GetCommonTownHarvestableSource returns these values, so renaming one also changes that
        /// method's output.
        /// </summary>
        public struct CollectSource {
            public const string Decoration = "decoration";
            public const string Gift = "gift";
            public const string Fruit = "fruit";
            public const string TundraHarvestable = "tundraHarvestable";
            public const string BrokenCityHarvestable = "brokenCityHarvestable";
        }

        public struct GiftType {
            public const string Chat = "chat";
            public const string Town = "town";
        }

        public struct RecipientType {
            public const string None = "none";
            public const string Sarah = "sarah";
            public const string Player = "player";
            public const string Friend = "friend";
        }

        public struct RewardSource {
            public const string Milestone = "milestone";
            public const string CommonAreaGacha = "commonAreaGacha";
        }

        public struct TownName {
            public const string Home = "home";
            public const string CommonTown = "commonTown";
            public const string SarahTown = "sarahTown";
            public const string FriendsTown = "friendsTown";
            public const string PlayersTown = "playersTown";
        }

        public struct UnlockType {
            public const string Area = "area";
            public const string Pet = "pet";
        }
        /// <summary>
        /// One logger serves the whole static class, and every lookup miss below writes its warning
        /// here.
        /// </summary>
        private static readonly LanroraLogger _logger = new LanroraLogger( typeof( EventUtils ) );

        private const string SHORT_QUEST_LENGTH = "SHORT";
        private const string MEDIUM_QUEST_LENGTH = "MEDIUM";
        private const string LONG_QUEST_LENGTH = "LONG";

        /// <summary>
        /// Only two categories are mapped here; any other category takes the warning path in
        /// GetQuestType and yields "unknown".
        /// </summary>
        private static Dictionary<QuestCategoryIdentifier, string> _questTypeLookup = new Dictionary<QuestCategoryIdentifier, string>() {
            { QuestCategoryIdentifier.TRADING, "trade" },
            { QuestCategoryIdentifier.CUSTOMIZATION, "customize" },
        };

        private static Dictionary<SaleSlotStateIdentifier, string> _saleStatusLookup = new Dictionary<SaleSlotStateIdentifier, string>() {
            { SaleSlotStateIdentifier.ON_SALE, "putOnSale" },
            { SaleSlotStateIdentifier.WAITING_FOR_COLLECTION, "sold" },
        };

        private static Dictionary<SocialPlatformIdentifier, string> _socialPlatformNameLookup = new Dictionary<SocialPlatformIdentifier, string>() {
            { SocialPlatformIdentifier.FACEBOOK, "FACEBOOK" },
            { SocialPlatformIdentifier.LINE, "LINE" },
            { SocialPlatformIdentifier.WE_CHAT, "WE_CHAT" },
        };

        private static Dictionary<PurchaseTypeIdentifier, string> _purchaseTypeLookup = new Dictionary<PurchaseTypeIdentifier, string>() {
            { PurchaseTypeIdentifier.VIRTUAL, "VIRTUAL" },
            { PurchaseTypeIdentifier.IAP, "IAP" },
            { PurchaseTypeIdentifier.AD, "AD" },
        };

        /// <summary>
        /// Many sizes collapse onto three buckets: QUEST_BUILDING_MEDIUM3 and COMMON_TUNDRA both
        /// give "MEDIUM", and SHORT2 gives "SHORT". A size added to QuestSize without an entry here
        /// comes out as "UNKNOWN".
        /// </summary>
        private static Dictionary<QuestSize, string> _questLengthLookup = new Dictionary<QuestSize, string>() {
            { QuestSize.SHORT, "SHORT" },
            { QuestSize.MEDIUM, "MEDIUM" },
            { QuestSize.LONG, "LONG" },
            { QuestSize.SHORT2, "SHORT" },
            { QuestSize.MEDIUM2, "MEDIUM" },

            { QuestSize.COMMON_MARKET, "SHORT" },
            { QuestSize.COMMON_TUNDRA, "MEDIUM" },
            { QuestSize.COMMON_CITY, "MEDIUM" },

            { QuestSize.QUEST_BUILDING_SHORT, "SHORT" },
            { QuestSize.QUEST_BUILDING_MEDIUM, "MEDIUM" },
            { QuestSize.QUEST_BUILDING_LONG, "LONG" },
            { QuestSize.QUEST_BUILDING_SHORT2, "SHORT" },
            { QuestSize.QUEST_BUILDING_MEDIUM2, "MEDIUM" },
            { QuestSize.QUEST_BUILDING_MEDIUM3, "MEDIUM" },
            { QuestSize.QUEST_BUILDING_MEDIUM4, "MEDIUM" },
            { QuestSize.QUEST_BUILDING_LONG2, "LONG" },
            { QuestSize.QUEST_BUILDING_LONG3, "LONG" },
        };

        /// <summary>
        /// This uses the same QuestSize key as the length table, but only the three common-town
        /// sizes have a location, and every other size is a miss.
        /// </summary>
        private static Dictionary<QuestSize, string> _commonTownQuestLocationLookup = new Dictionary<QuestSize, string>() {
            { QuestSize.COMMON_MARKET, "COMMON_TOWN_MARKET" },
            { QuestSize.COMMON_TUNDRA, "COMMON_TOWN_TUNDRA" },
            { QuestSize.COMMON_CITY, "COMMON_TOWN_BROKEN_CITY" },
        };
        
        public static string GetQuestType( QuestCategoryIdentifier category ) {

            // ContainsKey runs before the indexer so that an absent key falls through to the
            // fallback instead of throwing KeyNotFoundException.
            if( _questTypeLookup.ContainsKey( category ) ) {
                return _questTypeLookup[category];
            }

            _logger.WarnFormat( "No Quest Type found for quest category {0}", category);
            return "unknown";
            
        }

        /// <summary>
        /// The quest is classified by its first reward only. No reward list, an empty list, or a
        /// first reward whose Id is 1 gives "XP_QUEST"; a first reward with any other Id gives
        /// "ITEM_QUEST", whatever the later rewards are. The null and count checks short-circuit,
        /// so RewardItems[0] is never read on an empty list, but a null quest throws.
        /// </summary>
        public static string GetQuestType( Quest quest ) {
            if( quest.RewardItems == null || quest.RewardItems.Count == 0 || quest.RewardItems[0].Id == 1 ) {
                return "XP_QUEST";
            }
            else {
                return "ITEM_QUEST";
            }
        }

        /// <summary>
        /// The result comes from the bucket table above, so a QUEST_BUILDING_LONG3 quest gives
        /// "LONG". The fallback here is uppercase "UNKNOWN", unlike GetQuestType's lowercase one.
        /// </summary>
        public static string GetQuestLength( Quest quest ) {
            if( _questLengthLookup.ContainsKey( quest.Size ) ) {
                return _questLengthLookup[quest.Size];
            }

            _logger.WarnFormat("No Quest Length found for Quest Size {0}", quest.Size);
            return "UNKNOWN";
        }

        /// <summary>
        /// Only COMMON_MARKET, COMMON_TUNDRA and COMMON_CITY give a location; any other quest logs
        /// a warning and returns "UNKNOWN".
        /// </summary>
        public static string GetCommonTownQuestLocation( Quest quest ) {
            if( _commonTownQuestLocationLookup.ContainsKey( quest.Size ) ) {
                return _commonTownQuestLocationLookup[quest.Size];
            }

            _logger.WarnFormat( "No Common Town Quest Location found for Quest Size {0}", quest.Size );
            return "UNKNOWN";
        }

        /// <summary>
        /// Only ON_SALE ("putOnSale") and WAITING_FOR_COLLECTION ("sold") are mapped, and any other
        /// slot state gives lowercase "unknown".
        /// </summary>
        public static string GetSaleStatus( SaleSlotStateIdentifier slotState ) {

            if( _saleStatusLookup.ContainsKey( slotState ) ) {
                return _saleStatusLookup[slotState];
            }

            _logger.WarnFormat( "No Sale Status found for slot state {0}", slotState );
            return "unknown";

        }

        /// <summary>
        /// The three mapped platforms return uppercase names, and the fallback is uppercase as
        /// well.
        /// </summary>
        public static string GetSocialPlatformName( SocialPlatformIdentifier platformId ) {

            if( _socialPlatformNameLookup.ContainsKey( platformId ) ) {
                return _socialPlatformNameLookup[platformId];
            }

            _logger.WarnFormat( "No Social Platform Name found for ID {0}", platformId );
            return "UNKNOWN";

        }

        /// <summary>
        /// The mapped names are uppercase, but the fallback is lowercase "unknown".
        /// </summary>
        public static string GetPurchaseType( PurchaseTypeIdentifier purchaseTypeId ) {

            if( _purchaseTypeLookup.ContainsKey( purchaseTypeId ) ) {
                return _purchaseTypeLookup[purchaseTypeId];
            }

            _logger.WarnFormat( "No Purchase Type found for ID {0}", purchaseTypeId );
            return "unknown";
        }

        /// <summary>
        /// A switch returns the CollectSource constants. Decoration and Gift are never produced
        /// here, and any other id logs a warning and returns "unknown".
        /// </summary>
        public static string GetCommonTownHarvestableSource( HarvestableAnalyticsIdentifier id ) {

            switch( id ) {
                case HarvestableAnalyticsIdentifier.FRUIT_TREE:
                    return CollectSource.Fruit;
                case HarvestableAnalyticsIdentifier.TUNDRA_HARVESTABLE:
                    return CollectSource.TundraHarvestable;
                case HarvestableAnalyticsIdentifier.BROKEN_CITY_HARVESTABLE:
                    return CollectSource.BrokenCityHarvestable;
                default:
                    _logger.WarnFormat( "No Collect Source found for Harvestable Analytics ID {0}", id );
                    return "unknown";
            }
        }
    }
}
