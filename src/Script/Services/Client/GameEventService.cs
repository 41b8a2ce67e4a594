/*
 * Turns gameplay, purchase, quest, item and attribution happenings into named analytics events,
 * each carried as a dictionary of string parameters. Each public Record method builds its
 * parameters and hands them to one of the private LogEvent overloads, which drop the event with an
 * error log when no analytics service has been linked. Quest and item details are looked up in the
 * linked configuration service through GetQuestParams and GetItemParams, whose true result decides
 * whether the event is sent. The three collaborating services arrive through the LinkService
 * overloads, so every field stays null until its matching link call has run.
 */
using System;
using System.Collections.Generic;
using DraroZo.Avatar;
using DraroZo.Services.Client.Internal;
using DraroZo.Services.Shared;
using EventUtils = DraroZo.Services.Shared.EventUtils;
using UnityEngine;

namespace DraroZo.Services.Client
{
    /// <summary>
    /// Declares through IRequireService that it depends on the analytics, configuration and friends
    /// services, each received by the matching LinkService overload below.
    /// </summary>
    public class GameEventService : BaseService, IGameService, IRequireService<IAnalyticsService>, IRequireService<BaseGameConfigurationService>, IRequireService<IFriendsService>
    {
        /// <summary>
        /// Null until LinkService(IAnalyticsService) runs; the LogEvent overloads, LogPurchase and
        /// RecordVirtualTransaction test it before each use.
        /// </summary>
        private IAnalyticsService _analyticsService;
        /// <summary>
        /// Null until LinkService(BaseGameConfigurationService) runs; the source of item, quest and
        /// onboarding quest data for event parameters.
        /// </summary>
        private BaseGameConfigurationService _config;
        private IFriendsService _friendsService;

        /// <summary>
        /// Passes the purchase straight through to the analytics service, building no parameter
        /// dictionary; with no service linked nothing happens and, unlike the LogEvent path, no
        /// error is logged.
        /// </summary>
        public void LogPurchase(string storeItemId, decimal price, string currency, string receipt, string signature, string status)
        {
            if (_analyticsService != null) {
                _analyticsService.LogPurchase(storeItemId, price, currency, receipt, signature, status);
            }
        }

        /// <summary>
        /// Converts product key/amount pairs into ProductDataTuple lists before logging; null input
        /// lists give empty lists rather than stopping the call.
        /// </summary>
        public void RecordVirtualTransaction(TransactionSource source, TransactionTarget target, List<KeyValueTuple> receivedProducts, List<KeyValueTuple> spentProducts)
        {
            if (_analyticsService == null)
            {
                Debug.LogError("Unable to log Game Event -- No access to Analytics Service");
                return;
            }
            List<ProductDataTuple> receivedTuples = new List<ProductDataTuple>();
            if (receivedProducts != null)
            {
                ItemConfigData item = null;
                foreach (KeyValueTuple product in receivedProducts)
                {
                    // For any target other than NONE or PRODUCTION, received products skip the
                    // configuration lookup and carry the literal string "null" as their type, so
                    // unknown ids still appear in the log.
                    if (target != TransactionTarget.NONE && target != TransactionTarget.PRODUCTION)
                    {
                        receivedTuples.Add(new ProductDataTuple
                        {
                            ProductName = product.Key.ToString(),
                            ProductAmount = product.Value,
                            ProductType = "null"
                        });
                        continue;
                    }
                    // For NONE and PRODUCTION targets, a received product whose id has no
                    // configuration entry is dropped from the list without a log line.
                    item = _config.GetItem(product.Key);
                    if (item == null) {
                        continue;
                    }
                    receivedTuples.Add(new ProductDataTuple
                    {
                        ProductName = product.Key.ToString(),
                        ProductAmount = product.Value,
                        ProductType = item.Type.ToString()
                    });
                }
            }
            List<ProductDataTuple> spentTuples = new List<ProductDataTuple>();
            if (spentProducts != null)
            {
                ItemConfigData item2 = null;
                foreach (KeyValueTuple product in spentProducts)
                {
                    // Spent products always go through the configuration lookup, whatever the
                    // target, and unknown ids are skipped.
                    item2 = _config.GetItem(product.Key);
                    if (item2 == null) {
                        continue;
                    }
                    spentTuples.Add(new ProductDataTuple
                    {
                        ProductName = product.Key.ToString(),
                        ProductAmount = product.Value,
                        ProductType = item2.Type.ToString()
                    });
                }
            }
            // Source and target enums are sent by name through ToString.
            _analyticsService.LogVirtualTransaction(source.ToString(), target.ToString(), receivedTuples, spentTuples);
        }

        public void RecordTownVisit(string townName, string townOwnerId)
        {
            // Both null and empty owner ids are replaced with "unknown", so this parameter is
            // never empty.
            if (string.IsNullOrEmpty(townOwnerId))
            {
                townOwnerId = "unknown";
            }
            Dictionary<string, string> eventParameters = new Dictionary<string, string>();
            eventParameters.Add("townName", townName);
            eventParameters.Add("townOwnerId", townOwnerId);
            LogEvent("visitTown", eventParameters, false);
        }

        public void RecordProductionStart(int buildingLevel, int productionId)
        {
            Dictionary<string, string> eventParameters = new Dictionary<string, string>();
            eventParameters.Add("buildingLevel", buildingLevel.ToString());
            eventParameters.Add("productionID", productionId.ToString());
            LogEvent("productionStart", eventParameters, false);
        }

        public void RecordUpgradeComplete(int buildingId, int buildingLevel, bool speedUp)
        {
            Dictionary<string, string> eventParameters = new Dictionary<string, string>();
            eventParameters.Add("buildingID", buildingId.ToString());
            eventParameters.Add("buildingLevel", buildingLevel.ToString());
            // bool.ToString yields "True" or "False", the same form every boolean parameter in
            // this class uses.
            eventParameters.Add("speedUp", speedUp.ToString());
            LogEvent("upgradeComplete", eventParameters, false);
        }

        public void RecordQuestStart(int questId)
        {
            // The configuration guard comes first because GetQuestParams reads _config without
            // checking it.
            if (_config == null)
            {
                Debug.LogError("GameEventService -- Unable to record Quest Start, no access to config");
                return;
            }
            Dictionary<string, string> eventParameters;
            // Sent only when GetQuestParams returns true, meaning the quest exists and its
            // category is neither 0 nor 1.
            if (GetQuestParams(questId, out eventParameters)) {
                LogEvent("questStart", eventParameters, false);
            }
        }

        public void RecordQuestComplete(int questId)
        {
            if (_config == null)
            {
                Debug.LogError("GameEventService -- Unable to record Quest Complete, no access to config");
                return;
            }
            QuestConfigData quest = _config.GetQuest(questId);
            if (quest == null)
            {
                Debug.LogError($"GameEventService -- Unable to record Quest Complete, no Quest Config Data found for ID {questId}");
                return;
            }
            // Quests of category 0 or 1 return silently with no error, matching the filter that
            // GetQuestParams applies as well.
            if (quest.Category == 1 || quest.Category == 0) {
                return;
            }
            Dictionary<string, string> eventParameters = new Dictionary<string, string>();
            // The out argument replaces the dictionary created just above, so the parameters sent
            // are the ones GetQuestParams builds.
            if (GetQuestParams(questId, out eventParameters)) {
                LogEvent("questComplete", eventParameters, false);
            }
        }

        public void RecordOnboardingQuestComplete(int questId)
        {
            if (_config == null)
            {
                Debug.LogError("GameEventService -- Unable to record Onboarding Quest complete, no access to config");
                return;
            }
            OnboardingQuestConfigData quest = _config.GetOnboardingQuest(questId);
            if (quest == null)
            {
                // Unlike the quest events, onboarding quests have no category filter; any quest
                // found in the configuration is logged with its id and internal name.
                Debug.LogErrorFormat("GameEventService -- No Onboarding Quest Data found for ID {0}", questId);
                return;
            }
            Dictionary<string, string> eventParameters = new Dictionary<string, string>();
            eventParameters.Add("questID", questId.ToString());
            eventParameters.Add("questName", quest.InternalName);
            LogEvent("onboardingQuestComplete", eventParameters, false);
        }

        public void RecordFleaMarketSale(SaleSlotStateData saleData, string recipientType)
        {
            Dictionary<string, string> eventParameters = new Dictionary<string, string>();
            // Falls back to "coins" and is replaced by the COINS item's internal name when the
            // configuration has that item.
            string currencyName = "coins";
            if (_config == null)
            {
                // Only a warning is logged here, but GetItemParams then returns false for the same
                // null configuration, so no sale event is sent.
                Debug.LogWarning("Unable to get Item data -- No access to Config");
            }
            else
            {
                ItemConfigData coins = _config.GetItem(ItemIdentifier.COINS);
                if (coins != null) {
                    currencyName = coins.InternalName;
                }
            }
            eventParameters.Add("saleStatus", EventUtils.GetSaleStatus(saleData.SlotState));
            eventParameters.Add("recipientType", recipientType);
            eventParameters.Add("fleaMarketAd", saleData.IsAdvertised.ToString());
            eventParameters.Add("virtualCurrencyName", currencyName);
            // The currency id is a fixed value and does not come from the configuration lookup
            // above.
            eventParameters.Add("virtualCurrencyID", 1.ToString());
            eventParameters.Add("virtualCurrencyAmount", saleData.Price.ToString());
            // GetItemParams appends itemID, itemName, itemTypeInt and itemAmount; Dictionary.Add
            // throws on a duplicate key, so none of those four names may be added before this
            // call.
            if (GetItemParams(saleData.ItemId, saleData.ItemAmount, ref eventParameters)) {
                LogEvent("fleaMarketSale", eventParameters, false);
            }
        }

        public void RecordRewardBoxReceived(int rewardBoxId, string rewardSource)
        {
            Dictionary<string, string> eventParameters = new Dictionary<string, string>();
            eventParameters.Add("boxID", rewardBoxId.ToString());
            eventParameters.Add("rewardSource", rewardSource);
            LogEvent("rewardBoxReceived", eventParameters, false);
        }

        public void RecordUnlock(int unlockId, string unlockType)
        {
            Dictionary<string, string> eventParameters = new Dictionary<string, string>();
            eventParameters.Add("unlockID", unlockId.ToString());
            eventParameters.Add("unlockType", unlockType);
            LogEvent("unlocked", eventParameters, false);
        }

        public void RecordItemDecorate(int itemId, int itemAmount)
        {
            Dictionary<string, string> eventParameters = new Dictionary<string, string>();
            // An empty dictionary is passed, so the event carries only the four item parameters
            // GetItemParams adds.
            if (GetItemParams(itemId, itemAmount, ref eventParameters)) {
                LogEvent("itemDecorate", eventParameters, false);
            }
        }

        public void RecordItemGifting(int itemId, int itemAmount, string giftType, string recipientType)
        {
            Dictionary<string, string> eventParameters = new Dictionary<string, string>();
            eventParameters.Add("giftType", giftType);
            eventParameters.Add("recipientType", recipientType);
            // Gift and recipient keys are added first; the item keys are appended by GetItemParams
            // and must not clash with them.
            if (GetItemParams(itemId, itemAmount, ref eventParameters)) {
                LogEvent("itemGifting", eventParameters, false);
            }
        }

        public void RecordItemCollect(int itemId, int itemAmount, string collectType)
        {
            Dictionary<string, string> eventParameters = new Dictionary<string, string>();
            eventParameters.Add("collectType", collectType);
            if (GetItemParams(itemId, itemAmount, ref eventParameters)) {
                LogEvent("itemCollect", eventParameters, false);
            }
        }

        public void RecordIntroVideo(bool skipped)
        {
            Dictionary<string, string> eventParameters = new Dictionary<string, string>();
            eventParameters.Add("skipped", skipped.ToString());
            LogEvent("introVideo", eventParameters, false);
        }

        public void RecordBonfire(int timesTapped)
        {
            Dictionary<string, string> eventParameters = new Dictionary<string, string>();
            eventParameters.Add("timesTapped", timesTapped.ToString());
            LogEvent("bonfire", eventParameters, false);
        }

        public void RecordSocialPlatformConnected(SocialPlatformIdentifier platformId)
        {
            Dictionary<string, string> eventParameters = new Dictionary<string, string>();
            eventParameters.Add("socialPlatform", EventUtils.GetSocialPlatformName(platformId));
            LogEvent("socialConnect", eventParameters, false);
        }

        public void RecordTownLevelUp(int townLevel)
        {
            Dictionary<string, string> eventParameters = new Dictionary<string, string>();
            eventParameters.Add("townLevel", townLevel.ToString());
            LogEvent("townLevelUp", eventParameters, false);
        }

        public void RecordPlayerLevelUp(int playerLevel)
        {
            Dictionary<string, string> eventParameters = new Dictionary<string, string>();
            eventParameters.Add("playerLevel", playerLevel.ToString());
            LogEvent("playerLevelUp", eventParameters, false);
        }

        public void RecordItemHarvested(int receivedItemId, int receivedItemAmount, int toolId, int toolAmount, string townName)
        {
            Dictionary<string, string> eventParameters = new Dictionary<string, string>();
            // Item and tool ids are sent as raw numbers with no configuration lookup, unlike the
            // item events that use GetItemParams.
            eventParameters.Add("itemID", receivedItemId.ToString());
            eventParameters.Add("itemAmount", receivedItemAmount.ToString());
            eventParameters.Add("toolID", toolId.ToString());
            eventParameters.Add("toolAmount", toolAmount.ToString());
            eventParameters.Add("townName", townName);
            LogEvent("itemHarvested", eventParameters, false);
        }

        public void RecordCommonTownBattleEnd(float duration, bool victory, int killCount, int rewardId, int rewardAmount)
        {
            Dictionary<string, string> eventParameters = new Dictionary<string, string>();
            // The custom "0" format rounds the duration to a whole number, so 12.6 seconds is sent
            // as "13".
            eventParameters.Add("duration", string.Format("{0:0}", duration));
            eventParameters.Add("victory", victory.ToString());
            eventParameters.Add("killCount", killCount.ToString());
            eventParameters.Add("itemID", rewardId.ToString());
            eventParameters.Add("itemAmount", rewardAmount.ToString());
            LogEvent("commonTownBattleEnd", eventParameters, false);
        }

        public void RecordPlayerTownBattleEnd(int waveId, int penaltyAmount, DateTime eventStartTime, DateTime playerEntryTime, DateTime eventEndTime)
        {
            Dictionary<string, string> eventParameters = new Dictionary<string, string>();
            eventParameters.Add("waveID", waveId.ToString());
            eventParameters.Add("penaltyAmount", penaltyAmount.ToString());
            // DateTime.ToString with no format uses the current culture's pattern, so these three
            // strings can differ between devices.
            eventParameters.Add("eventStartTime", eventStartTime.ToString());
            eventParameters.Add("playerEntryTime", playerEntryTime.ToString());
            eventParameters.Add("eventEndTime", eventEndTime.ToString());
            LogEvent("playerTownBattleEnd", eventParameters, false);
        }

        /// <summary>
        /// Sends a name-only event with no parameters, under the same null guard as the overload
        /// that takes parameters.
        /// </summary>
        private void LogEvent(string eventName)
        {
            if (_analyticsService == null)
            {
                Debug.LogError("Unable to log Game Event -- No access to Analytics Service");
                return;
            }
            _analyticsService.Log(eventName);
        }

        /// <summary>
        /// Every Record method except LogPurchase and RecordVirtualTransaction ends here; when no
        /// analytics service is linked the event is lost with only an error log.
        /// </summary>
        private void LogEvent(string eventName, Dictionary<string, string> eventParameters, bool forceString = false)
        {
            if (_analyticsService == null)
            {
                Debug.LogError("Unable to log Game Event -- No access to Analytics Service");
                return;
            }
            _analyticsService.Log(eventName, eventParameters, forceString);
        }

        public void RecordAppsFlyerCustomAppAttributionData(string validateResultData)
        {
            Dictionary<string, string> eventParameters = new Dictionary<string, string>();
            // A null result is sent as an empty string so the parameter is always present.
            eventParameters.Add("afValidateResult", validateResultData ?? string.Empty);
            LogEvent("appsFlyerCustomAttributionDataReceived", eventParameters, false);
        }

        public void RecordAppsFlyerConversionData(AppsFlyerConversionData conversionData)
        {
            Dictionary<string, string> eventParameters = new Dictionary<string, string>();
            // The status is uppercased before sending, and every null field becomes an empty
            // string, so all sixteen keys are always present.
            eventParameters.Add("afAttrStatus", conversionData.af_status?.ToUpper() ?? string.Empty);
            eventParameters.Add("afAttrMessage", conversionData.af_message ?? string.Empty);
            eventParameters.Add("afAttrMediaSource", conversionData.media_source ?? string.Empty);
            eventParameters.Add("afAttrCampaign", conversionData.campaign ?? string.Empty);
            eventParameters.Add("afAttrAgency", conversionData.agency ?? string.Empty);
            eventParameters.Add("afAttrSiteID", conversionData.af_siteid ?? string.Empty);
            eventParameters.Add("afAttrSub1", conversionData.af_sub1 ?? string.Empty);
            eventParameters.Add("afAttrSub2", conversionData.af_sub2 ?? string.Empty);
            eventParameters.Add("afAttrSub3", conversionData.af_sub3 ?? string.Empty);
            eventParameters.Add("afAttrSub4", conversionData.af_sub4 ?? string.Empty);
            eventParameters.Add("afAttrSub5", conversionData.af_sub5 ?? string.Empty);
            eventParameters.Add("afAttrAdgroupName", conversionData.adgroup ?? string.Empty);
            eventParameters.Add("afAttrAdgroupID", conversionData.adgroup_id ?? string.Empty);
            eventParameters.Add("afAttrCampaignID", conversionData.campaign_id ?? string.Empty);
            eventParameters.Add("afAttrAdsetName", conversionData.adset ?? string.Empty);
            eventParameters.Add("afAttrAdsetID", conversionData.adset_id ?? string.Empty);
            eventParameters.Add("afAttrAdID", conversionData.ad_id ?? string.Empty);
            // The attribution events pass forceString as true, while every other event in this
            // class passes false.
            LogEvent("appsFlyerCustomConversionDataReceived", eventParameters, true);
        }

        public void RecordAppsFlyerConversionDataError(string errorMessage, string payload = "")
        {
            Dictionary<string, string> eventParameters = new Dictionary<string, string>();
            eventParameters.Add("errorMessage", errorMessage ?? string.Empty);
            // The payload is stored under afAttrMessage, the same key the conversion-data event
            // uses for its message field.
            eventParameters.Add("afAttrMessage", payload ?? string.Empty);
            LogEvent("appsFlyerConversionDataError", eventParameters, true);
        }

        /// <summary>
        /// Plain setter; calling it again replaces the service used by every later event.
        /// </summary>
        public void LinkService(IAnalyticsService analyticsService)
        {
            _analyticsService = analyticsService;
        }

        public void LinkService(BaseGameConfigurationService config)
        {
            _config = config;
        }

        public void LinkService(IFriendsService friendsService)
        {
            _friendsService = friendsService;
        }

        /// <summary>
        /// Does no setup; the linked services are the only state the methods need.
        /// </summary>
        public override void Initialize()
        {
        }

        /// <summary>
        /// Only changes the service status; logging does not check that status, so events can still
        /// be sent while offline.
        /// </summary>
        public override void GoOnline()
        {
            ChangeStatus(ServiceStatus.ONLINE);
        }

        public override void GoOffline()
        {
            ChangeStatus(ServiceStatus.OFFLINE);
        }

        /// <summary>
        /// Returns the concrete class rather than an interface type.
        /// </summary>
        public override Type GetIType()
        {
            return typeof(GameEventService);
        }

        /// <summary>
        /// Always assigns a fresh dictionary to the out parameter first, so callers get a non-null
        /// dictionary even when the result is false.
        /// </summary>
        private bool GetQuestParams(int questId, out Dictionary<string, string> eventParameters)
        {
            eventParameters = new Dictionary<string, string>();
            // Reads _config without a null check; both public callers test it before calling.
            QuestConfigData quest = _config.GetQuest(questId);
            if (quest == null)
            {
                // The message names Quest Start even when called from RecordQuestComplete.
                Debug.LogError($"GameEventService -- Unable to record Quest Start, no Quest Config Data found for ID {questId}");
                return false;
            }
            // Categories 0 and 1 are filtered here as well, so any caller that skips its own check
            // still leaves them unlogged.
            if (quest.Category == 1 || quest.Category == 0) {
                return false;
            }
            eventParameters.Add("questID", questId.ToString());
            eventParameters.Add("questName", quest.InternalName);
            // Starts at -1, which stays as the NPC id whenever the lookup below does not complete.
            int questNpc = -1;
            try
            {
                // Takes the first quest parameter of type 1, then the value of its first key equal
                // to 1; if anything in this chain throws, the catch keeps -1.
                questNpc = quest.Parameters.Find((QuestParameterTuple config) => config.Type == 1).Keys.Find((KeyValueTuple parameter) => parameter.Key == 1).Value;
            }
            catch
            {
                Debug.LogError("GameEventService -- Failed to retrieve NPC ID, quest will be logged with NPC ID -1");
            }
            eventParameters.Add("npcID", questNpc.ToString());
            // The integer category is cast to QuestCategoryIdentifier, and EventUtils supplies the
            // name that is sent.
            eventParameters.Add("questType", EventUtils.GetQuestType((QuestCategoryIdentifier) quest.Category));
            return true;
        }

        /// <summary>
        /// Returns false only when the configuration service is missing; an unknown item still
        /// returns true so the event is sent with placeholder values.
        /// </summary>
        private bool GetItemParams(int itemId, int itemAmount, ref Dictionary<string, string> eventParameters)
        {
            // The ref parameter lets this method create the dictionary when the caller passes null
            // and hand that new instance back.
            if (eventParameters == null) {
                eventParameters = new Dictionary<string, string>();
            }
            if (_config == null)
            {
                Debug.LogError("GameEventService -- Unable to access GCS");
                return false;
            }
            string itemName;
            string itemType;
            ItemConfigData config = _config.GetItem(itemId);
            if (config == null)
            {
                Debug.LogWarning("Unable to get Item data -- No Item data found");
                // An item missing from the configuration is sent as name "unknown" and type "-1",
                // so analytics still receives the id and amount.
                itemName = "unknown";
                itemType = "-1";
            }
            else
            {
                itemName = config.InternalName;
                itemType = config.Type.ToString();
            }
            // These four keys are added with Add, so a caller that already set any of them causes
            // an exception.
            eventParameters.Add("itemID", itemId.ToString());
            eventParameters.Add("itemName", itemName);
            eventParameters.Add("itemTypeInt", itemType);
            eventParameters.Add("itemAmount", itemAmount.ToString());
            return true;
        }
    }
}
