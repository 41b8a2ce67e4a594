/*
 * Keeps the client's copy of the player's saved state and profile, turns player actions into
 * server requests and applies the server's replies back onto that copy. Change methods such as
 * ChangePlayername, CompleteMilestone or AddItem do not edit the cache themselves. They build a
 * parameter dictionary or item tuple and send it through the server proxy. Replies arrive through
 * HandleMessage, which routes GameState and Inventory messages to handlers that deserialize the
 * JSON payload, update the cache or profile and raise the matching static event. The cache and
 * profile are first set by OnSessionInfoReceived, or reset by OnMergeGameVersions, and most
 * readers assume one of these has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.Networking;

using DraroZo.Avatar;
using DraroZo.Services;
using DraroZo.Services.Client.Internal;
using DraroZo.Server;
using DraroZo.Services.Shared;
using DraroZo.Services.Shared.Identifiers;

namespace DraroZo.Services.Client
{
    /// <summary>
    /// Implements the service lifecycle (Initialize, GoOnline, GoOffline), LinkService injection
    /// for its required services, version merging, session info handling and message handling for
    /// its two codes.
    /// </summary>
    public class PlayerDataService : BaseService, IDependencyLinkedGameService, IRequireService<GameEventService>, IRequireService<BaseGameConfigurationService>, IRequireService<INotificationService>, IRequireGameVersionMerge, IRequireServerAccess, IRequireService<ServerProxyService>, IRequireSessionInfo, IGameService, IService
    {
        #region Constants

        /// <summary>
        /// Name length bounds. GetRandomName keeps drawing until the result, including any appended
        /// number, is between 2 and 10 characters inclusive.
        /// </summary>
        public const int MIN_PLAYER_NAME_LENGTH = 2;
        public const int MAX_PLAYER_NAME_LENGTH = 10;

        private const int DEFAULT_INVENTORY_CAN_CAPACITY = 100;

        #endregion

        #region Fields

        private INotificationService _notificationService;
        private GameEventService _events;
        private ServerProxyService _serverProxy;
        private string[] _randomPlayerNames;
        /// <summary>
        /// Copy of the player state as the server last reported it. It is replaced wholesale on
        /// valid session info and on an old-version merge, so references to it go stale after those
        /// calls. Most members below dereference it without a null check.
        /// </summary>
        private PlayerStateData _gameStateCache;
        /// <summary>
        /// Profile with the same lifetime as the state cache. Handlers change it in place, so
        /// listeners that receive it in events see the live object.
        /// </summary>
        private PlayerProfile _profile;
        private BaseGameConfigurationService _config;
        /// <summary>
        /// The two message codes this service handles, exposed through MessageCodes. They match the
        /// cases in HandleMessage.
        /// </summary>
        private readonly AvatarMessageCode[] _messageCodes = new AvatarMessageCode[] { AvatarMessageCode.GameState, AvatarMessageCode.Inventory };

        #endregion

        #region Event Declerations

        public delegate void GachaBoxEventHandler(GachaBoxConfigData gachaBox, List<ItemTuple> receivedItems);
        /// <summary>
        /// All events are static, so listeners subscribe without a reference to the service and
        /// stay referenced until they unsubscribe.
        /// </summary>
        public static event GachaBoxEventHandler GachaBoxReceived;

        public delegate void MilestoneEventHandler(int milestoneId);
        public static event MilestoneEventHandler MilestoneCompleted;

        public delegate void ItemCountHandler(int itemId, int itemAmount);
        public static event ItemCountHandler InventoryChanged;

        public delegate void PlayerNameChangeEvent(PlayerNameUpdateResultTuple result);
        public static event PlayerNameChangeEvent PlayerNameUpdated;

        public delegate void PlayerProfileEventHandler(PlayerProfile profile);
        public static event PlayerProfileEventHandler CustomizationUpdated;
        public static event PlayerProfileEventHandler PlayerLevelUpdated;
        public static event PlayerProfileEventHandler PersonalQuoteUpdated;
        public static event PlayerProfileEventHandler LanroraTagUpdated;
        public static event PlayerProfileEventHandler AvatarUpdated;

        public delegate void ExperienceEventHandler(int previousXp, int currentXp, int previousLevel, int currentLevel);
        public static event ExperienceEventHandler ExperienceGained;

        public delegate void DailyOfferResetHandler();
        public static event DailyOfferResetHandler DailyOffersClaimedReset;

        public delegate void OnboardingQuestEventHandler(OnboardingQuestStateData stateData);
        public static event OnboardingQuestEventHandler OnboardingQuestAdded;
        public static event OnboardingQuestEventHandler OnboardingQuestUpdated;
        public static event OnboardingQuestEventHandler OnboardingQuestCompleted;

        public delegate void QuestEventHandler(int questId, int totalCompletedQuests);
        public static event QuestEventHandler QuestComplete;

        public delegate void OngoingSingleQuestEventHandler(Quest quest);
        public static event OngoingSingleQuestEventHandler OngoingQuestAdded;
        public static event OngoingSingleQuestEventHandler OngoingQuestUpdated;
        public static event OngoingSingleQuestEventHandler OngoingQuestRemoved;

        public delegate void OngoingMultiQuestEventHandler(List<Quest> quest);
        public static event OngoingMultiQuestEventHandler OngoingQuestsReceived;

        #endregion

        #region Properties

        /// <summary>
        /// Private alias of the cache, used by the null-checking readers.
        /// </summary>
        private PlayerStateData PlayerData { get { return _gameStateCache; } }

        public PlayerProfile Profile { get { return _profile; } }

        /// <summary>
        /// Throws if the state cache has not been set yet. The other pass-through properties behave
        /// the same way, except LanroraTag, which returns an empty string when there is no profile.
        /// </summary>
        public int CurrentExperience { get { return _gameStateCache.CurrentExperience; } }
        public int PlayerLevel { get { return _profile.PlayerLevel; } }

        public string PlayerName { get { return _profile.Name; } }
        public string LanroraTag { get { return _profile != null ? _profile.LanroraTag : string.Empty; } }
        public int AvatarId { get { return _profile.AvatarId; } }
        public int CustomizationId { get { return _profile.CustomizationId; } }
        public string PersonalQuote { get { return _profile.PersonalQuote; } }
        /// <summary>
        /// These setters write straight into the local cache. Nothing here sends the values to the
        /// server.
        /// </summary>
        public int CurrentProfileBackgroundId
        {
            get { return _gameStateCache.CurrentProfileBackgroundId; }
            set { _gameStateCache.CurrentProfileBackgroundId = value; }
        }

        public int CurrentWaveIndex
        {
            get { return _gameStateCache.CurrentWaveIndex;}
            set { _gameStateCache.CurrentWaveIndex = value;}
        }

        public int DailyOffersClaimed
        {
            get { return _gameStateCache.DailyOffersClaimed;}
            set { _gameStateCache.DailyOffersClaimed = value;}
        }

        public bool DailyOfferClaimAllowed
        {
            get { return _gameStateCache.DailyOfferClaimAllowed;}
            set { _gameStateCache.DailyOfferClaimAllowed = value;}
        }

        public DateTime LastSlotAdvertiseTimeStamp
        {
            get { return _gameStateCache.LastSlotAdvertiseTimeStamp; }
            set { _gameStateCache.LastSlotAdvertiseTimeStamp = value; }
        }

        /// <summary>
        /// Returns a fresh list copied from the cached quests, or an empty list when none exist.
        /// Changing the returned list leaves the cache alone, though the Quest objects themselves
        /// are shared.
        /// </summary>
        public List<Quest> OngoingQuests
        {
            get
            {
                if(_gameStateCache.OngoingQuests == null)
                    return new List<Quest>();

                return new List<Quest>(_gameStateCache.OngoingQuests.Values);
            }
        }

        /// <summary>
        /// Quests are keyed by the giver's id (see HandleAddOngoingQuest), so this looks up by NPC
        /// rather than by quest id and returns null when that NPC has no quest.
        /// </summary>
        public Quest GetOngoingQuest(int npcid)
        {
            Quest q;
            if(!_gameStateCache.OngoingQuests.TryGetValue(npcid, out q))
                return null;

            return q;
        }

        /// <summary>
        /// Null-safe: returns false when the state, its completed list or the id is missing.
        /// </summary>
        public bool IsQuestComplete(int questId)
        {
            if( PlayerData != null && PlayerData.CompletedQuests != null && PlayerData.CompletedQuests.Contains(questId) )
                return true;

            return false;
        }

        public bool IsQuestComplete(QuestConfigData quest)
        {
            return IsQuestComplete(quest.Id);
        }

        /// <summary>
        /// NON_TRACKABLE counts as complete without consulting the state. Other ids are looked up
        /// by their integer value in the completed onboarding list, with the same null checks as
        /// IsQuestComplete.
        /// </summary>
        public bool IsOnboardingQuestComplete(OnboardingQuestIdentifier questId)
        {
            if(questId == OnboardingQuestIdentifier.NON_TRACKABLE)
                return true;

            if( PlayerData != null && PlayerData.CompletedOnboardingQuests != null && PlayerData.CompletedOnboardingQuests.Contains((int)questId) )
                return true;

            return false;
        }

        /// <summary>
        /// Sends the request only. The milestone reaches the cache when the server answers with a
        /// MILESTONE message handled by UpdateMilestone.
        /// </summary>
        public void CompleteMilestone(int milestoneId)
        {
            Dictionary<GameStateParameterIdentifier, object> parameters = new Dictionary<GameStateParameterIdentifier, object>
                {
                    { GameStateParameterIdentifier.ID, milestoneId}
                };

            SendGameStateUpdateRequest(GameStateUpdateIdentifiers.MILESTONE, parameters);
        }

        /// <summary>
        /// Lazily creates the milestone list, so even a read mutates the cache.
        /// </summary>
        public bool IsMilestoneComplete(int milestoneId)
        {
            if(_gameStateCache.Milestones == null)
                _gameStateCache.Milestones = new List<int>();

            return _gameStateCache.Milestones.Contains(milestoneId);
        }

        /// <summary>
        /// All-of check that stops at the first incomplete id; an empty list returns true.
        /// </summary>
        public bool IsMilestoneComplete(List<int> milestoneIds)
        {
            int count = milestoneIds.Count;
            for(int i=0; i<count; ++i)
            {
                if(!IsMilestoneComplete(milestoneIds[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the live cached list, so callers that add to it change the cache directly.
        /// </summary>
        public List<int> GetCompletedMilestones()
        {
            if(_gameStateCache.Milestones == null)
                _gameStateCache.Milestones = new List<int>();

            return _gameStateCache.Milestones;
        }

        /// <summary>
        /// Draws random names until one fits the length bounds. With concatWithNumber a number from
        /// 0 to 99 is appended before the check: a three-letter name plus 42 gives five characters
        /// and is accepted, while a nine-letter name plus 17 reaches eleven and is drawn again.
        /// </summary>
        public string GetRandomName(bool concatWithNumber = true)
        {
            if(_randomPlayerNames == null)
                PopulateRandomNames();

            string returnedName = string.Empty;

            //get a name that's at least of minimal length
            while(returnedName.Length < MIN_PLAYER_NAME_LENGTH || returnedName.Length > MAX_PLAYER_NAME_LENGTH)
            {
                returnedName = _randomPlayerNames[new System.Random().Next(0, _randomPlayerNames.Length)];

                if(concatWithNumber)
                    returnedName += new System.Random().Next(0, 100).ToString();
            }

            return returnedName;
        }

        /// <summary>
        /// Copies the configured name list into an array. A missing or empty list, or any exception
        /// while reading config (including a null _config), leaves a single fallback name, so
        /// GetRandomName always has something to draw from.
        /// </summary>
        private void PopulateRandomNames()
        {
            try
            {
                List<string> names = _config.RandomPlayerNames;
                if( names != null && names.Count > 0)
                {
                    _randomPlayerNames = new string[names.Count];
                    for( int i=0; i<names.Count; ++i)
                        _randomPlayerNames[i] = names[i];
                }
                else
                {
                    _randomPlayerNames = new string[]{ "John"};
                }
            }
            catch
            {
                _randomPlayerNames = new string[]{ "John"};
            }
        }

        /// <summary>
        /// Request only. The name and tag come back in a PLAYER_NAME reply, which may also bring
        /// the service online and raises PlayerNameUpdated.
        /// </summary>
        public void ChangePlayername(string newPlayername)
        {
            Dictionary<GameStateParameterIdentifier, object> parameters = new Dictionary<GameStateParameterIdentifier, object>
                {
                    { GameStateParameterIdentifier.VALUE, newPlayername }
                };

            SendGameStateUpdateRequest(GameStateUpdateIdentifiers.PLAYER_NAME, parameters);
        }

        /// <summary>
        /// Request only. The PERSONAL_QUOTE reply updates the profile and raises
        /// PersonalQuoteUpdated.
        /// </summary>
        public void ChangePersonalQuote(string newQuote)
        {
            Dictionary<GameStateParameterIdentifier, object> parameters = new Dictionary<GameStateParameterIdentifier, object>
                {
                    { GameStateParameterIdentifier.VALUE, newQuote }
                };

            SendGameStateUpdateRequest(GameStateUpdateIdentifiers.PERSONAL_QUOTE, parameters);
        }

        /// <summary>
        /// Request only. The AVATAR_ID reply sets the profile field and raises AvatarUpdated.
        /// </summary>
        public void ChangeAvatarId(int avatarId)
        {
            Dictionary<GameStateParameterIdentifier, object> parameters = new Dictionary<GameStateParameterIdentifier, object>
                {
                    { GameStateParameterIdentifier.ID, avatarId}
                };

            SendGameStateUpdateRequest(GameStateUpdateIdentifiers.AVATAR_ID, parameters);
        }

        /// <summary>
        /// Request only. The CUSTOMIZATION_ID reply sets the profile field and raises
        /// CustomizationUpdated.
        /// </summary>
        public void ChangeCustomization(int customizationId)
        {
            Dictionary<GameStateParameterIdentifier, object> parameters = new Dictionary<GameStateParameterIdentifier, object>
                {
                    { GameStateParameterIdentifier.ID, customizationId}
                };

            SendGameStateUpdateRequest(GameStateUpdateIdentifiers.CUSTOMIZATION_ID, parameters);
        }

        /// <summary>
        /// Used when old saved data is discarded. Takes the customization id from config, or 1 when
        /// no config is linked.
        /// </summary>
        private PlayerProfile CreateDefaultPlayerProfile()
        {   
            int defaultCustomization = _config != null ? _config.DefaultCustomizationId : 1;
            return new PlayerProfile(null, 1, defaultCustomization, "Alea iacta est");
        }

        /// <summary>
        /// Converts the id-to-step dictionary into state objects, creating the dictionary first if
        /// needed. The returned list is a new copy on each call.
        /// </summary>
        public List<OnboardingQuestStateData> GetAllOngoingOnboardingQuests()
        {
            if(_gameStateCache.OngoingOnboardingQuests == null)
                _gameStateCache.OngoingOnboardingQuests = new Dictionary<int, int>();

            List<OnboardingQuestStateData> stateDataList = new List<OnboardingQuestStateData>();
            foreach(KeyValuePair<int, int> kvPair in _gameStateCache.OngoingOnboardingQuests)
            {
                stateDataList.Add(new OnboardingQuestStateData(kvPair.Key, kvPair.Value));
            }

            return stateDataList;
        }

        /// <summary>
        /// Returns the current step of an ongoing onboarding quest, or 0 when the id is not
        /// ongoing, so a quest stored at step 0 and one that is not ongoing give the same result.
        /// </summary>
        public int GetOngoingOnboardingQuestStage(int id)
        {            
            var questDatas = GetAllOngoingOnboardingQuests();
            for(int i=0; i<questDatas.Count; ++i)
            {
                if(questDatas[i].Id == id)
                    return questDatas[i].CurrentStep;
            }

            return 0;
        }

        /// <summary>
        /// Only sends the request and returns null. The added quest arrives later through
        /// ONBOARDING_QUEST_ADD and the OnboardingQuestAdded event.
        /// </summary>
        public OnboardingQuestStateData AddOngoingOnboardingQuest(int id)
        {
            Dictionary<GameStateParameterIdentifier, object> parameters = new Dictionary<GameStateParameterIdentifier, object>
                {
                    { GameStateParameterIdentifier.ID, id}
                };

            SendGameStateUpdateRequest(GameStateUpdateIdentifiers.ONBOARDING_QUEST_ADD, parameters);
            return null;
        }

        /// <summary>
        /// Sends the quest id under ID and the new step under VALUE. The reply is applied by
        /// HandleUpdateOngoingOnboardingQuest.
        /// </summary>
        public void UpdateOngoingOnboardingQuest(int questId, int step)
        {
            Dictionary<GameStateParameterIdentifier, object> parameters = new Dictionary<GameStateParameterIdentifier, object>
                {
                    { GameStateParameterIdentifier.ID, questId},
                    { GameStateParameterIdentifier.VALUE, step}
                };

            SendGameStateUpdateRequest(GameStateUpdateIdentifiers.ONBOARDING_QUEST_UPDATE, parameters);
        }

        /// <summary>
        /// Completion is confirmed by ONBOARDING_QUEST_COMPLETE. Its handler records the event and
        /// may register notifications or bring the service online.
        /// </summary>
        public void CompleteOnboardingQuest(int id)
        {
            Dictionary<GameStateParameterIdentifier, object> parameters = new Dictionary<GameStateParameterIdentifier, object>
                {
                    { GameStateParameterIdentifier.ID, id}
                };

            SendGameStateUpdateRequest(GameStateUpdateIdentifiers.ONBOARDING_QUEST_COMPLETE, parameters);
        }

        /// <summary>
        /// The reply removes the id from the ongoing dictionary without raising any event.
        /// </summary>
        public void RemoveOngoingOnboardingQuest(int questId)
        {
            Dictionary<GameStateParameterIdentifier, object> parameters = new Dictionary<GameStateParameterIdentifier, object>
                {
                    { GameStateParameterIdentifier.ID,questId}
                };

            SendGameStateUpdateRequest(GameStateUpdateIdentifiers.ONBOARDING_QUEST_REMOVE, parameters);
        }

        public bool IsEmojiUnlocked(int emojiId)
        {
            return true;
        }

        /// <summary>
        /// Local-only change with no server request; an id already in the list is not added again.
        /// </summary>
        public void UnlockEmoji(int emojiId)
        {
            if(_gameStateCache.UnlockedEmojis == null)
                _gameStateCache.UnlockedEmojis = new List<int>();

            if(!_gameStateCache.UnlockedEmojis.Contains(emojiId))
                _gameStateCache.UnlockedEmojis.Add(emojiId);
        }
         
        /// <summary>
        /// Zeroes the claim count, allows claiming again and schedules the next reset before
        /// notifying, so listeners see the new state.
        /// </summary>
        private void ResetDailyOfferClaims()
        {
            _gameStateCache.DailyOffersClaimed = 0;
            _gameStateCache.DailyOfferClaimAllowed = true;

            SetNextDailyOfferResetTime();

            if(DailyOffersClaimedReset != null)
                DailyOffersClaimedReset();
        }

        /// <summary>
        /// Computes the next reset as the configured hour in UTC. Without config or daily offer
        /// config it does nothing.
        /// </summary>
        private void SetNextDailyOfferResetTime()
        {
            if(_config == null || _config.DailyOfferConfig == null)
                return;

            // An unset time (DateTime.MinValue) becomes the next occurrence of the reset hour.
            // With reset hour 4, at 10:00 UTC the hour check pushes it to tomorrow 04:00, while at
            // 02:00 it stays today 04:00.
            if(_gameStateCache.NextDailyOfferResetTime == DateTime.MinValue)
            {
                _gameStateCache.NextDailyOfferResetTime = DateTime.UtcNow; //session information sets this value to UTC, so we maintain it as UTC with the players local computer time

                if(_gameStateCache.NextDailyOfferResetTime.Hour >= _config.DailyOfferConfig.DailyOfferResetHour)
                    _gameStateCache.NextDailyOfferResetTime = _gameStateCache.NextDailyOfferResetTime.AddDays(1.0f);

                _gameStateCache.NextDailyOfferResetTime = _gameStateCache.NextDailyOfferResetTime.Date + new TimeSpan(_config.DailyOfferConfig.DailyOfferResetHour, 0, 0);
            }

            // A stored time that has already passed, such as one carried over from an earlier
            // session, moves to tomorrow at the reset hour.
            if((_gameStateCache.NextDailyOfferResetTime - DateTime.UtcNow).TotalHours < 0.0f)
            {
                _gameStateCache.NextDailyOfferResetTime = DateTime.UtcNow.AddDays(1.0f).Date + new TimeSpan(_config.DailyOfferConfig.DailyOfferResetHour, 0, 0);
            }
        }

        /// <summary>
        /// A missing slot is created in the EMPTY state and stored, so repeated calls return the
        /// same object.
        /// </summary>
        public NPCSaleSlotStateData GetNPCFleaMarketSlot(int slotId)
        {
            if(_gameStateCache.NPCFleaMarketSlots == null)
                _gameStateCache.NPCFleaMarketSlots = new Dictionary<int, NPCSaleSlotStateData>();

            if(!_gameStateCache.NPCFleaMarketSlots.ContainsKey(slotId))
            {
                NPCSaleSlotStateData stateData = new NPCSaleSlotStateData(0, SaleSlotStateIdentifier.EMPTY, slotId);
                _gameStateCache.NPCFleaMarketSlots.Add(slotId, stateData);
            }

            return _gameStateCache.NPCFleaMarketSlots[slotId];
        }

        /// <summary>
        /// Overwrites the local slot entry; no server request is sent.
        /// </summary>
        public void UpdateNPCFleaMarketSlot(int slotId, NPCSaleSlotStateData slotData)
        {
            if(_gameStateCache.NPCFleaMarketSlots == null)
                _gameStateCache.NPCFleaMarketSlots = new Dictionary<int, NPCSaleSlotStateData>();

            _gameStateCache.NPCFleaMarketSlots[slotId] = slotData;
        }

        /// <summary>
        /// Sends the target level under the ID parameter. The EXPERIENCE_AND_LEVEL reply updates
        /// experience and level and raises ExperienceGained.
        /// </summary>
        public void SkipToLevel(int level)
        {
            Dictionary<GameStateParameterIdentifier, object> parameters = new Dictionary<GameStateParameterIdentifier, object>
                {
                    { GameStateParameterIdentifier.ID, level}
                };

            SendGameStateUpdateRequest(GameStateUpdateIdentifiers.EXPERIENCE_AND_LEVEL, parameters);
        }

        /// <summary>
        /// Removes a batch, judged against the cached counts. Null or empty succeeds. When one item
        /// fails, the earlier items are added back by sending positive amounts. Example: items A×2
        /// and B×5 with only 3 B owned sends −2 for A, then B fails, so +2 for A is sent and false
        /// is returned.
        /// </summary>
        public bool RemoveItems(List<ItemTuple> items)
        {
            if(items == null || items.Count == 0) //nothing is needed
                return true;

            for(int i=0; i<items.Count; ++i)
            {
                //could not remove one of the items, reverse changes and return false
                if(!RemoveItem(items[i].Id, items[i].Value)) 
                {
                    for(int a=0; a<i; ++a)
                    {
                        AddItem(items[a].Id, items[a].Value);
                    }

                    return false;
                }
            }

            return true;
        }

        public bool RemoveItem(ItemIdentifier type, int amount)
        {
            return RemoveItem((int)type, amount);
        }

        /// <summary>
        /// Checks the cached count, then sends a negative change. The cache is not decremented
        /// here; it changes when the server's inventory reply arrives.
        /// </summary>
        public bool RemoveItem(int type, int amount)
        {
            if(!_gameStateCache.Inventory.ContainsKey(type))
                return false;

            // Too few owned returns false without sending anything.
            if(_gameStateCache.Inventory[type] < amount)
                return false;

            AddItem(type, -amount);
            return true;
        }

        public void AddItem(ItemIdentifier type, int amount, bool updateStats = true)
        {
            AddItem((int)type, amount, updateStats);
        }

        /// <summary>
        /// Forwards the signed change to the server. The cached count updates when the
        /// SINGLE_ITEM_AMOUNT reply comes back.
        /// </summary>
        public void AddItem(int type, int amount, bool updateStats = true)
        {
            SendInventoryUpdate(type, amount);
        } 

        public int GetItemCount(ItemIdentifier type)
        {
            return GetItemCount((int)type);
        }

        /// <summary>
        /// Null-safe count: a missing state, inventory or id all give 0.
        /// </summary>
        public int GetItemCount(int type)
        {
            return (_gameStateCache != null && _gameStateCache.Inventory != null && _gameStateCache.Inventory.ContainsKey(type)) ? 
                _gameStateCache.Inventory[type] : 
                0;
        }

        /// <summary>
        /// Returns the live inventory dictionary when present, otherwise a new empty one that is
        /// not stored.
        /// </summary>
        public Dictionary<int, int> GetInventory()
        {
            return _gameStateCache.Inventory != null ? _gameStateCache.Inventory : new Dictionary<int, int>();
        }

        /// <summary>
        /// Rolls a gacha box locally from config and sends each rolled item to the server as an
        /// inventory change. Returns null when config, the box or its content options are missing.
        /// </summary>
        public List<ItemTuple> AddGachaBox(int gachaBoxId)
        {
            if(_config == null)
            {
                Debug.LogError("PlayerDataService -- Unable to add Gacha Box, no access to Config Service");
                return null;
            }

            GachaBoxConfigData gachaBoxData = _config.GetGachaBoxData(gachaBoxId);
            if(gachaBoxData == null)
                return null;

            if(gachaBoxData.ContentOptions == null || gachaBoxData.ContentOptions.Count == 0)
            {
                Debug.LogError(string.Format("PlayerDataService -- No Content Options has been provided for Gacha Box with ID {0}", gachaBoxId));
                return null;
            }

            List<ItemTuple> rewardedItems = new List<ItemTuple>();

            //split permanent and non-permanent into separate lists, we process all permanent ones, then pick one at random from non-permanent
            List<GachaContentTuple> permanentContent = new List<GachaContentTuple>();
            List<GachaContentTuple> rareContent = new List<GachaContentTuple>();
            foreach(GachaContentTuple content in gachaBoxData.ContentOptions)
            {
                // Entries with a chance of at least 1 are always granted. The rest compete in the
                // single weighted roll below.
                if(content.Chance >= 1.0f) //note - shortened to disregarding the part that checks for almost equal to because floating point representation of .9999 won't equal 1
                {
                    permanentContent.Add(content);
                }
                else
                {
                    rareContent.Add(content);
                }
            }

            foreach(GachaContentTuple content in permanentContent)
            {
                rewardedItems.AddRange( ProcessGachaContent( content) );
            }

            // One roll picks at most one rare entry by accumulated chance. With chances 0.2 and
            // 0.3 and a roll of 0.35, the total is 0.2 after the first entry (not picked) and 0.5
            // after the second (picked). A roll above the sum of all rare chances, such as 0.7
            // here, grants no rare entry.
            float randomChance = UnityEngine.Random.Range(0.0f, 1.0f);
            float accumulatedChance = 0.0f;
            foreach(GachaContentTuple content in rareContent)
            {
                accumulatedChance += content.Chance;

                if( randomChance <= accumulatedChance)
                {
                    rewardedItems.AddRange( ProcessGachaContent( content) );
                    break;
                }
            }

            // apply the items resulted from the gacha box
            foreach (ItemTuple item in rewardedItems)
            {
                // Each reward goes out as a separate inventory request. GachaBoxReceived below
                // fires before the server confirms any of them.
                AddItem(item.Id, item.Value);// Add item to the inventory
            }

            if(GachaBoxReceived != null)
                GachaBoxReceived(gachaBoxData, rewardedItems);

            return rewardedItems;
        }

        /// <summary>
        /// Applies the same split inside one content entry: every option with a chance of 1 or more
        /// yields a reward, then a single roll picks at most one rare option. Content with no
        /// options logs an error and yields nothing.
        /// </summary>
        private List<ItemTuple> ProcessGachaContent(GachaContentTuple content)
        {
            if(content.Options == null || content.Options.Count == 0)
            {
                Debug.LogError("Empty Gacha Box Content Options");
                return new List<ItemTuple>();
            }

            List<ItemTuple> rewardOptions = new List<ItemTuple>();
            // Rolled before the split; only the rare loop uses it.
            float randomChance = UnityEngine.Random.Range(0.0f, 1.0f);
            float accumulatedChance = 0.0f;

            //permanent rewards may exist, go through all of them
            List<RewardItemTuple> permanentRewards = new List<RewardItemTuple>();
            List<RewardItemTuple> rareRewards = new List<RewardItemTuple>();
            foreach(RewardItemTuple option in content.Options)
            {
                if(option.Chance >= 1.0f) //note - shortened to disregarding the part that checks for almost equal to because floating point representation of .9999 won't equal 1
                {
                    permanentRewards.Add(option);

                }
                else
                {
                    rareRewards.Add(option);
                }
            }

            foreach(RewardItemTuple option in permanentRewards)
            {
                rewardOptions.Add( GetGachaReward(option, content.TargetItems) );
            }

            foreach(RewardItemTuple option in rareRewards)
            {
                accumulatedChance += option.Chance;

                if(randomChance <= accumulatedChance)
                {
                    rewardOptions.Add( GetGachaReward(option, content.TargetItems) );
                    break;
                }
            }

            return rewardOptions;
        }

        private ItemTuple GetGachaReward(RewardItemTuple reward, bool isItem)
        {
            // Unity's integer Random.Range excludes its upper bound, so MaxValue + 1 makes the
            // range inclusive: 1 and 3 give 1, 2 or 3.
            int amount = UnityEngine.Random.Range(reward.MinValue, reward.MaxValue + 1);
            // With TargetItems set, the reward id is an item id. Otherwise it names a category,
            // and a random item from that category is chosen.
            if(isItem)
                return new ItemTuple(){ Id = reward.Id, Value = amount};

            //requested a random item from category
            List<ItemConfigData> itemsInCategory = _config.GetItemsFromCategory(reward.Id);

            // An empty category falls back to coins with the rolled amount.
            if(itemsInCategory.Count == 0)
            {
                Debug.LogError( string.Format("PlayerDataService -- No items found from category {0}, rewarding coins", reward.Id) );
                return new ItemTuple(){ Id = (int)ItemIdentifier.COINS, Value = amount};
            }

            int returnedItemId =  itemsInCategory[UnityEngine.Random.Range(0, itemsInCategory.Count)].Id;
            return new ItemTuple(){ Id = returnedItemId, Value = amount};
        }

        #endregion

        #region IService implementation

        public override void Initialize()
        {
            
        }

        /// <summary>
        /// Does nothing if already online. Otherwise it registers for notifications once the
        /// NOTIFICATIONS onboarding quest is done, and goes online only when the profile has a tag.
        /// Without a tag the status stays as it was until a PLAYER_NAME reply supplies one.
        /// </summary>
        public override void GoOnline()
        {
            if(_status == ServiceStatus.ONLINE)
                return;

            if( IsOnboardingQuestComplete(OnboardingQuestIdentifier.NOTIFICATIONS) && _notificationService != null)
            {
                _notificationService.RegisterForNotifications();
            }
            
            if(_profile != null && !string.IsNullOrEmpty(_profile.LanroraTag))
                ChangeStatus(ServiceStatus.ONLINE);
        }

        /// <summary>
        /// Dependencies are injected through these LinkService overloads and may be absent. Their
        /// call sites check for null before use, or log and skip.
        /// </summary>
        public void LinkService(BaseGameConfigurationService config)
        {
            _config = config;
        }

        public void LinkService(INotificationService notificationService)
        {
            _notificationService = notificationService;
        }

        public void LinkService(GameEventService events)
        {
            _events = events;
        }

        public void LinkService(ServerProxyService serverProxy)
        {
            _serverProxy = serverProxy;
        }

        public override void GoOffline()
        {
            // Goes offline unconditionally; GoOnline or the message handlers may bring it back
            // online later.
            ChangeStatus(ServiceStatus.OFFLINE);
        }

        public override Type GetIType()
        {
            return typeof(PlayerDataService);
        }

        #endregion

        #region IGameVersionMerge

        /// <summary>
        /// Reads the middle number of the previous version string: "1.16.1" splits into "1", "16",
        /// "1" and gives 16. Versions below 14 discard the local state and profile.
        /// </summary>
        public void OnMergeGameVersions(string previousVersion, string currentVersion)
        {
            //a convoluted way to obtain the previous game version as a number (first part is product, second is major, third is minor, e.g. 1.16.1)
            //so we want the version as 16
            try
            {
                int version = int.Parse( previousVersion.Split('.')[1]);

                //we've decided to reset player level and all progress on releases earlier than 14 as there was too much data and reconstructing it was becoming impossible
                if(version < 14)
                {
                    // Replaces the cache and profile outright, then sets the ShowRefundInfo
                    // PlayerPrefs key to 1. Anything holding the old objects keeps stale data.
                    _gameStateCache = new PlayerStateData();
                    _gameStateCache.ResetData();

                    _profile = CreateDefaultPlayerProfile();

                    //set the warning icon on
                    PlayerPrefs.SetInt("ShowRefundInfo", 1);
                }
            }
            catch(Exception ex)
            {
                // A version with fewer than two parts, a non-numeric middle part or a null string
                // throws above and is only logged, leaving the state untouched.
                Debug.LogErrorFormat("PlayerDataService OnMergeGameVersions -- Failed to merge game versions from {0} to {1}, exception: {2}", previousVersion, currentVersion, ex.ToString());
            }
        }

        #endregion

        #region IRequireSessionInformation

        /// <summary>
        /// True when config lists at least one non-null, non-hidden unlock for that level; false
        /// without config or level data.
        /// </summary>
        public bool HasLevelUpUnlocks(int playerLevel)
        {
            if(_config == null)
                return false;

            PlayerLevelConfigData levelData = _config.GetPlayerLevelData(playerLevel);
            if( levelData == null || levelData.UnlockData == null || levelData.UnlockData.Count == 0)
                return false;

            foreach(UnlockTuple unlock in levelData.UnlockData)
            {
                if( unlock != null && unlock.IsHidden == false)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Invalid session info is ignored entirely. A valid one replaces both cache and profile
        /// even when they are null, and a null value is logged.
        /// </summary>
        public void OnSessionInfoReceived(SessionInfo sessionInfo, bool initial)
        {
            if(sessionInfo.IsValid)
            {
                _gameStateCache = sessionInfo.PlayerState;
                _profile = sessionInfo.Profile;

                if(_gameStateCache == null)
                    Debug.LogError("PDS -- Received null Game State Cache from Session info");
                else
                    Debug.LogFormat("Received gamestate {0}", JsonConvert.SerializeObject( _gameStateCache) );
                
                if(_profile == null)
                    Debug.LogError("pds -- Received null Profile from Session Info");
                else
                    Debug.LogFormat("Received profile {0}", JsonConvert.SerializeObject(_profile) );

                // Status follows the SAVE_KIYU onboarding quest. IsOnboardingQuestComplete
                // tolerates a null cache, which gives OFFLINE.
                ChangeStatus( IsOnboardingQuestComplete(OnboardingQuestIdentifier.SAVE_KIYU) ? ServiceStatus.ONLINE : ServiceStatus.OFFLINE );

                // OngoingQuests hands listeners a copy of the current quests, or an empty list.
                if(OngoingQuestsReceived != null)
                    OngoingQuestsReceived(OngoingQuests);
            }
        }

        #endregion

        #region Networking

        /// <summary>
        /// Sends a signed item change as JSON inside an action-payload message tagged
        /// SINGLE_ITEM_AMOUNT. Without a proxy it logs and drops the change.
        /// </summary>
        private void SendInventoryUpdate(int itemId, int amount)
        {
            if(_serverProxy == null)
            {
                Debug.LogError("PlayerDataService - Failed to send Inventory Update, no Proxy Service");
                return;
            }

            ItemTuple itemTuple = new ItemTuple()
            {
                Id = itemId,
                Value = amount
            };
            
            string itemTupleString = JsonConvert.SerializeObject(itemTuple);
            _serverProxy.SendMessage(QosType.ReliableFragmented, AvatarMessageCode.Inventory, new ActionPayloadRequestMessage((int)InventoryUpdateIdentifier.SINGLE_ITEM_AMOUNT ,itemTupleString));
        }

        /// <summary>
        /// Game state requests go out under GameStateUpdateReadStatic, while replies come back as
        /// GameState and are routed by HandleMessage.
        /// </summary>
        private void SendGameStateUpdateRequest(GameStateUpdateIdentifiers actionId, Dictionary<GameStateParameterIdentifier, object> parameters)
        {
            if(_serverProxy == null)
            {
                Debug.LogError("PlayerDataService -- Failed to Send Game State Update Request, no access to Server Proxy");
                return;
            }

            _serverProxy.SendMessage(QosType.ReliableFragmented, AvatarMessageCode.GameStateUpdateReadStatic, new GameStateUpdateRequestMessage((int)actionId, parameters));
        }
        #endregion

        #region Message Coder

        public AvatarMessageCode[] MessageCodes
        {
            get {return _messageCodes; }
        }

        /// <summary>
        /// The string overload does nothing; only the NetworkMessage overload processes data.
        /// </summary>
        public void HandleMessage(AvatarMessageCode messageCode, string serializedData) { }

        /// <summary>
        /// Reads an action-payload message and dispatches on its action id. Codes other than
        /// Inventory and GameState are ignored.
        /// </summary>
        public void HandleMessage(AvatarMessageCode messageCode, NetworkMessage msg)
        {
            switch(messageCode)
            {
                case AvatarMessageCode.Inventory:
                    ActionPayloadEventMessage data = msg.ReadMessage<ActionPayloadEventMessage>();
                    HandleInventoryMessage((InventoryUpdateIdentifier)data.ActionId, data.Payload);
                    break;

                case AvatarMessageCode.GameState:
                    ActionPayloadEventMessage data2 = msg.ReadMessage<ActionPayloadEventMessage>();
                    HandleGameStateMessage((GameStateUpdateIdentifiers)data2.ActionId, data2.Payload);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Each case deserializes the JSON payload into the type the server sends for that action,
        /// then applies it. A payload that fails to deserialize yields null or 0 from
        /// DeserializePayloadData.
        /// </summary>
        private void HandleGameStateMessage(GameStateUpdateIdentifiers action, string payload)
        {
            
            switch(action)
            {
                case GameStateUpdateIdentifiers.EXPERIENCE_AND_LEVEL:
                    PlayerExperienceAndLevelTuple data = DeserializePayloadData<PlayerExperienceAndLevelTuple>(payload);

                    // Previous values are captured before updating so ExperienceGained can report
                    // the change. For example, 90 XP at level 2 becoming 120 at level 3 raises
                    // (90, 120, 2, 3).
                    int prevXp = _gameStateCache.CurrentExperience;
                    int prevLevel = _profile.PlayerLevel;

                    UpdateExperience(data.Experience);
                    UpdatePlayerLevel(data.Level);

                    if(ExperienceGained != null)
                        ExperienceGained(prevXp, _gameStateCache.CurrentExperience, prevLevel, _profile.PlayerLevel);
                    
                    break;
                case GameStateUpdateIdentifiers.AVATAR_ID:
                    int aid = DeserializePayloadData<int>(payload);
                    UpdateAvatarId(aid); 
                    break;

                case GameStateUpdateIdentifiers.CUSTOMIZATION_ID:
                    int uid = DeserializePayloadData<int>(payload);
                    UpdateCustomizationId(uid); 
                    break;

                case GameStateUpdateIdentifiers.MILESTONE:
                    int mid = DeserializePayloadData<int>(payload);
                    UpdateMilestone(mid);
                    break;

                case GameStateUpdateIdentifiers.PERSONAL_QUOTE:
                    string q = DeserializePayloadData<string>(payload);
                    UpdateQuote(q); 
                    break;

                case GameStateUpdateIdentifiers.PLAYER_NAME:
                    PlayerNameUpdateResultTuple result = DeserializePayloadData<PlayerNameUpdateResultTuple>(payload);
                    UpdatePlayerName(result.PlayerName);
                    UpdateLanroraTag(result.LanroraTag);

                    // The first reply carrying a non-empty tag brings an offline service online,
                    // matching the tag check in GoOnline.
                    if(_status == ServiceStatus.OFFLINE && !string.IsNullOrEmpty(result.LanroraTag))
                        ChangeStatus(ServiceStatus.ONLINE);

                    if(PlayerNameUpdated != null)
                        PlayerNameUpdated(result);
                    break;

                case GameStateUpdateIdentifiers.PROFILE_BACKGROUND:
                    int b = DeserializePayloadData<int>(payload);
                    UpdateProfileBackground(b);
                    break;

                case GameStateUpdateIdentifiers.STATUS:
                    int stus = DeserializePayloadData<int>(payload);
                    UpdateStatus(stus); 
                    break;

                case GameStateUpdateIdentifiers.UNLOCKED_AREAS:
                    break;
                
                case GameStateUpdateIdentifiers.ONBOARDING_QUEST_ADD:
                    OnboardingQuestStateData questStateData = DeserializePayloadData<OnboardingQuestStateData>(payload);
                    HandleAddOnboardingQuest(questStateData);
                    break; 
                
                case GameStateUpdateIdentifiers.ONBOARDING_QUEST_UPDATE:
                    OnboardingQuestStateData questStateData2 = DeserializePayloadData<OnboardingQuestStateData>(payload);
                    HandleUpdateOngoingOnboardingQuest(questStateData2);
                    break; 
                
                case GameStateUpdateIdentifiers.ONBOARDING_QUEST_REMOVE:
                    int questId = DeserializePayloadData<int>(payload);
                    HandleRemoveOnboardingQuest(questId);
                    break; 
                
                case GameStateUpdateIdentifiers.ONBOARDING_QUEST_COMPLETE:
                    int questId2 = DeserializePayloadData<int>(payload);
                    HandleCompleteOnboardingQuest(questId2);
                    break; 

                case GameStateUpdateIdentifiers.ONGOING_QUEST_ADD:
                    Quest q2 = DeserializePayloadData<Quest>(payload);
                    HandleAddOngoingQuest(q2);
                    break; 

                case GameStateUpdateIdentifiers.ONGOING_QUEST_REMOVE:
                    int npcId = DeserializePayloadData<int>(payload);
                    HandleRemoveOngoingQuest(npcId);
                    break; 

                case GameStateUpdateIdentifiers.QUEST_COMPLETE:
                    // The payload is the full completed list, not a delta, and QuestComplete fires
                    // for each id missing from the previous list. Previous [1, 2] and new [1, 2,
                    // 5] raise QuestComplete(5, 3).
                    List<int> prevQuests = _gameStateCache.CompletedQuests ?? new List<int>();
                    _gameStateCache.CompletedQuests = DeserializePayloadData<List<int>>(payload);

                    foreach(int completedQuestId in _gameStateCache.CompletedQuests)
                    {
                        if(!prevQuests.Contains(completedQuestId) && QuestComplete != null)
                            QuestComplete(completedQuestId, _gameStateCache.CompletedQuests.Count);
                    }
                    break;
            }
        }

        /// <summary>
        /// Three payload shapes: a full replacement, a batch of id-to-count pairs, or a single
        /// tuple.
        /// </summary>
        private void HandleInventoryMessage(InventoryUpdateIdentifier action, string payload)
        {
            switch(action)
            {
                //inventory is being received in full
                case InventoryUpdateIdentifier.ENTIRE_INVENTORY:
                    UpdateInventory(payload);
                break;

                case InventoryUpdateIdentifier.MULTIPLE_ITEM_AMOUNTS:
                    UpdateMultipleItems(payload);
                break;

                case InventoryUpdateIdentifier.SINGLE_ITEM_AMOUNT:
                    UpdateItemAmount(payload);
                break;
            }
        }

        /// <summary>
        /// Replaces the whole inventory and raises InventoryChanged once per entry. Items dropped
        /// by the replacement raise nothing.
        /// </summary>
        private void UpdateInventory(string payload)
        {
            Dictionary<int,int> inventory =  DeserializePayloadData<Dictionary<int,int>>(payload);
            _gameStateCache.Inventory = inventory;

            foreach(KeyValuePair<int, int> kvpair in inventory)
            {
                if(InventoryChanged != null)
                    InventoryChanged(kvpair.Key, kvpair.Value);
            }
        }

        /// <summary>
        /// Counts are absolute and overwrite each listed entry. A listed count of 0 is stored as a
        /// zero entry, unlike the single-item path.
        /// </summary>
        private void UpdateMultipleItems(string payload)
        {
            Dictionary<int,int> items =  DeserializePayloadData<Dictionary<int,int>>(payload);

            foreach(KeyValuePair<int, int> kvpair in items)
            {
                _gameStateCache.Inventory[kvpair.Key] = kvpair.Value;

                if(InventoryChanged != null)
                    InventoryChanged(kvpair.Key, kvpair.Value);
            }
        }

        /// <summary>
        /// The incoming value is the new count: 0 removes the entry and anything else overwrites
        /// it. The event fires in both cases with the reported value.
        /// </summary>
        private void UpdateItemAmount(string payload)
        {
            ItemTuple singleItem =  DeserializePayloadData<ItemTuple>(payload);

            if(_gameStateCache.Inventory == null)
                _gameStateCache.Inventory = new Dictionary<int,int>();

            if(singleItem.Value == 0)
            {
                _gameStateCache.Inventory.Remove(singleItem.Id);   
            }
            else
            {
                _gameStateCache.Inventory[singleItem.Id] = singleItem.Value;
            }

            if(InventoryChanged != null)
                InventoryChanged(singleItem.Id, singleItem.Value);
        }

        /// <summary>
        /// Raises LanroraTagUpdated only when the tag actually changes.
        /// </summary>
        private void UpdateLanroraTag(string tag)
        {
            if(_profile.LanroraTag == tag)
                return;

            _profile.LanroraTag = tag;

            if(LanroraTagUpdated != null)
                LanroraTagUpdated(_profile);
        }

        /// <summary>
        /// Raises no event here; PlayerNameUpdated is raised by the caller after the tag is applied
        /// as well.
        /// </summary>
        private void UpdatePlayerName(string name)
        {
            _profile.Name = name;
        }

        private void UpdateAvatarId(int avatarId)
        {
            _profile.AvatarId = avatarId;

            if( AvatarUpdated != null)
                AvatarUpdated(_profile);
        }

        private void UpdateCustomizationId(int customId)
        {
            _profile.CustomizationId = customId;

            if( CustomizationUpdated != null)
                CustomizationUpdated(_profile);
        }

        private void UpdateStatus(int status)
        {
        }

        private void UpdateQuote(string quote)
        {
            _profile.PersonalQuote = quote;

            if(PersonalQuoteUpdated != null)
                PersonalQuoteUpdated(_profile);
        }

        private void UpdateExperience(int experience)
        {
            _gameStateCache.CurrentExperience = experience;
        }

        /// <summary>
        /// Raises PlayerLevelUpdated only on a real change.
        /// </summary>
        private void UpdatePlayerLevel(int level)
        {
            if(_profile.PlayerLevel == level)
                return;

            _profile.PlayerLevel = level;

            if(PlayerLevelUpdated != null)
                PlayerLevelUpdated(_profile);
        }

        /// <summary>
        /// Local only; raises no event.
        /// </summary>
        private void UpdateProfileBackground(int bgId)
        {
            if(_gameStateCache.CurrentProfileBackgroundId == bgId)
                return;

            _gameStateCache.CurrentProfileBackgroundId = bgId;
        }

        /// <summary>
        /// Appends the id and raises MilestoneCompleted for every reply received.
        /// </summary>
        private void UpdateMilestone(int milestoneId)
        {
            if(_gameStateCache.Milestones == null)
                _gameStateCache.Milestones = new List<int>();

            _gameStateCache.Milestones.Add(milestoneId);

            if(MilestoneCompleted != null)
                MilestoneCompleted(milestoneId);
        }

        /// <summary>
        /// Add and update store the same way, setting the step for the id; they differ only in
        /// which event they raise.
        /// </summary>
        private void HandleAddOnboardingQuest(OnboardingQuestStateData stateData)
        {
            if(_gameStateCache.OngoingOnboardingQuests == null)
                _gameStateCache.OngoingOnboardingQuests = new Dictionary<int, int>();

            _gameStateCache.OngoingOnboardingQuests[stateData.Id] = stateData.CurrentStep;

            if(OnboardingQuestAdded != null)
                OnboardingQuestAdded(stateData);
        }

        private void HandleUpdateOngoingOnboardingQuest(OnboardingQuestStateData stateData)
        {
            if(_gameStateCache.OngoingOnboardingQuests == null)
                _gameStateCache.OngoingOnboardingQuests = new Dictionary<int, int>();

            _gameStateCache.OngoingOnboardingQuests[stateData.Id] = stateData.CurrentStep;

            if(OnboardingQuestUpdated != null)
                OnboardingQuestUpdated(stateData);
        }

        /// <summary>
        /// Removes the id silently, with no event.
        /// </summary>
        private void HandleRemoveOnboardingQuest(int questId)
        {
            if(_gameStateCache.OngoingOnboardingQuests == null)
                return;

            _gameStateCache.OngoingOnboardingQuests.Remove(questId);
        }

        /// <summary>
        /// Adds the id to the completed list and reports it to the game event service when one is
        /// linked. It then runs the per-quest side effects below and finally raises
        /// OnboardingQuestCompleted with step 0.
        /// </summary>
        private void HandleCompleteOnboardingQuest(int questId)
        {
            if(_gameStateCache.CompletedOnboardingQuests == null)
                _gameStateCache.CompletedOnboardingQuests = new List<int>();

            _gameStateCache.CompletedOnboardingQuests.Add(questId);

            if(_events == null)
                Debug.LogWarning("PDS -- Unable to Log Onboarding quest complete, no access to events");
            else
                _events.RecordOnboardingQuestComplete(questId);

            switch((OnboardingQuestIdentifier)questId)
            {
                // Completing NOTIFICATIONS registers for notifications, as GoOnline does for
                // players who completed it earlier.
                case OnboardingQuestIdentifier.NOTIFICATIONS:
                {
                    if(_notificationService != null)
                        _notificationService.RegisterForNotifications();
                }
                break;

                // Completing SAVE_KIYU brings an offline service online, the same rule
                // OnSessionInfoReceived applies.
                case OnboardingQuestIdentifier.SAVE_KIYU:
                {
                    if(_status == ServiceStatus.OFFLINE)
                        ChangeStatus(ServiceStatus.ONLINE);
                }
                break;
            }

            if(OnboardingQuestCompleted != null)
                OnboardingQuestCompleted(new OnboardingQuestStateData(questId, 0)); //NOTE - what to do with the value here since we dont' know what to assume it will be
        }

        /// <summary>
        /// A null dictionary is created empty and nothing else happens, and an unknown giver is
        /// ignored. Otherwise the quest is removed and OngoingQuestRemoved receives the removed
        /// object.
        /// </summary>
        private void HandleRemoveOngoingQuest(int questGiver)
        {
            if(_gameStateCache.OngoingQuests == null)
            {
                _gameStateCache.OngoingQuests = new Dictionary<int, Quest>();
                return;
            }

            Quest q;
            if(_gameStateCache.OngoingQuests.TryGetValue(questGiver, out q) == false)
                return;

            _gameStateCache.OngoingQuests.Remove(questGiver);

            if(OngoingQuestRemoved != null)
                OngoingQuestRemoved(q);
        }

        /// <summary>
        /// Keyed by giver, so a new quest from the same NPC replaces the old one. OngoingQuestAdded
        /// fires either way.
        /// </summary>
        private void HandleAddOngoingQuest(Quest quest)
        {
            if(_gameStateCache.OngoingQuests == null)
                _gameStateCache.OngoingQuests = new Dictionary<int, Quest>();

            _gameStateCache.OngoingQuests[quest.Giver] = quest;

            if(OngoingQuestAdded != null)
                OngoingQuestAdded(quest);
        }

        /// <summary>
        /// Catches any deserialization exception, logs the raw payload and returns default(T),
        /// which is null for reference types and 0 for int.
        /// </summary>
        private T DeserializePayloadData<T>(string payload)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(payload);
            }
            catch
            {
                Debug.LogErrorFormat("Unable to deserialize payload: {0}", payload);
                return default(T);
            }
        }
        #endregion
    }
}
