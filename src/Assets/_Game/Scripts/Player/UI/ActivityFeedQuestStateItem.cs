/*
 * Builds an activity-feed entry for the quest found by the entry's owner id. It tints the
 * background and labels the action button by whether the quest belongs to the common town and
 * where the player currently is. It fills in the reward icon and amount, and shows either the
 * giver's avatar or the quest-giver building icon. It lays out one requirement row per accepted
 * required item, using rows pooled in _cachedQuestRequirementItems. Setup, OnEnable when data is
 * present, and outside callers all go through HandleItemUpdated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using DraroZo.Avatar.Utils;
using DraroZo.Services.Shared;
using TMPro;
using DraroZo.Services.Client;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Handles setting up a Quest state item for the Activity Feed
    /// </summary>
    public class ActivityFeedQuestStateItem : BaseActivityFeedItem
    {
        #region Private Members

        private Quest _questReference;
        /// <summary>
        /// Reward box config for quests with several reward items. It is fetched once and kept
        /// across updates; HandleItemCached does not clear it.
        /// </summary>
        private RewardBoxDataTuple _rewardBoxData;

        #endregion

        #region Serialized Fields

        [Header("Quest Data")]
        [SerializeField] private Image _rewardIcon;
        [FormerlySerializedAs("_coinRewardLabel")][SerializeField] private TextMeshProUGUI _rewardLabel;

        /// <summary>
        /// Composite format for the reward amount; e.g. "{0}" with 250 gives "250".
        /// FormerlySerializedAs keeps inspector values that were saved under the older field name.
        /// </summary>
        [FormerlySerializedAs("_coinRewardLabelFormat")][SerializeField] private string _rewardLabelFormat = "{0}";

        [SerializeField] private GameObject _experienceGroup;
        [SerializeField] private TextMeshProUGUI _experienceRewardLabel;
        [SerializeField] private string _experienceRewardLabelFormat = "{0}";

        [SerializeField] private RectTransform _questRequirementItemParent;
        [SerializeField] private QuestRequirementItem _questRequirementItemPrefab;
        /// <summary>
        /// Pool of instantiated requirement rows. It only grows; surplus rows are deactivated, not
        /// destroyed.
        /// </summary>
        private List<QuestRequirementItem> _cachedQuestRequirementItems;

        [SerializeField] private TextMeshProUGUI _actionButtonLabel;
        [SerializeField] private Image _backgroundImage;
        [SerializeField] private Color _commonTownQuestBackground = Color.white;
        [SerializeField] private Color _defaultBackground = Color.white;

        #endregion

        #region Mapping Lookups

        /// <summary>
        /// Maps quest givers to onboarding targets. Givers not listed here register no clickable
        /// object.
        /// </summary>
        private static readonly Dictionary<CharacterIdentifier, OnboardingClickableObjectIdentifier> CLICKABLE_OBJECT_LOOKUP = new Dictionary<CharacterIdentifier, OnboardingClickableObjectIdentifier>()
        {
            { CharacterIdentifier.LEIFNARDO, OnboardingClickableObjectIdentifier.UI_JOURNAL_QUEST_LEIFNARDO},
            { CharacterIdentifier.OLD_BAGU, OnboardingClickableObjectIdentifier.UI_JOURNAL_QUEST_BAGU},
            { CharacterIdentifier.JUNIOR, OnboardingClickableObjectIdentifier.UI_JOURNAL_QUEST_JUNIOR},
        };

        #endregion

        #region Unity Methods

        private void OnEnable()
        {
            // Skips an enable that happens before Setup, when there is no owner id to look up.
            if (ItemData != null)
            {
                HandleItemUpdated();
            }
        }

        #endregion
        
        #region Base Overrides

        public override void HandleItemCached()
        {
            _questReference = null;
        }

        public override void HandleItemUpdated()
        {
            // Null when the manager has no quest for this owner id. The error is logged and the
            // rest of the view is left as it was.
            _questReference = _activityFeedManager.GetFeedQuestWithUniqueId(ItemData.OwnerId);
            if (_questReference == null)
            {
                Debug.LogErrorFormat("Attempting to update activity feed item with invalid quest (Owner UID: {0})", ItemData.OwnerId);
                return;
            }

            OnboardingClickableObjectIdentifier clickableObjectIdentifier;
            if (_clickableObject != null && CLICKABLE_OBJECT_LOOKUP.TryGetValue((CharacterIdentifier)_questReference.Giver, out clickableObjectIdentifier))
            {
                _clickableObject.RegisterObject(clickableObjectIdentifier);
            }

            // The action button reads View when the player is already in the instance where the
            // quest is handled, and Travel otherwise. Common-town quests need the COMMON instance;
            // all other quests need the HOME instance.
            if (QuestManager.IsCommonTownQuest(_questReference))
            {
                if (_backgroundImage != null)
                {
                    _backgroundImage.SetColor(_commonTownQuestBackground);
                }

                if (_actionButtonLabel != null)
                {
                    UIUtils.SetText(_actionButtonLabel, _levelInstanceService.CurrentInstanceType == InstanceType.COMMON ? "View" : "Travel");
                }
            }
            else
            {
                if (_backgroundImage != null)
                {
                    _backgroundImage.SetColor(_defaultBackground);
                }

                if (_actionButtonLabel != null)
                {
                    UIUtils.SetText(_actionButtonLabel, _levelInstanceService.CurrentInstanceType == InstanceType.HOME ? "View" : "Travel");
                }
            }

            string iconPath;
            int rewardAmount;
            // True when the reward uses an item or reward-box icon. The experience group is then
            // hidden, so experience only shows alongside a plain gold reward.
            bool isCustomIcon = GetRewardData(out iconPath, out rewardAmount);

            GameObjectUtils.SetGameObjectActive(_experienceGroup, !isCustomIcon);

            UIUtils.SetText(_rewardLabel, string.Format(_rewardLabelFormat, rewardAmount));
            _rewardIcon.SetSprite(iconPath);

            UIUtils.SetText(_experienceRewardLabel, string.Format(_experienceRewardLabelFormat, _questReference.ExpReward));

            if (_config == null)
            {
                Debug.LogError("ActivityFeedQuestStateItem -- Null config when setting giver avatar");
            }

            // Quests from the quest-giver building show that building's icon instead of a
            // character avatar.
            if (QuestManager.IsQuestFromQuestGiverBuilding(_questReference))
            {
                BuildingConfigData buildingConfig = _config.GetBuilding(BuildingIdentifier.QUEST_GIVER_BUILDING);
                if (buildingConfig != null)
                {
                    _icon.SetSprite(buildingConfig.IconPath);
                }
            }
            else
            {
                AvatarTuple avatarData = _config.GetAvatarForCharacter((CharacterIdentifier)_questReference.Giver);
                if (avatarData != null)
                {
                    _icon.SetSprite(avatarData.SmallAvatarIconPath);
                }
            }

            if( _questRequirementItemPrefab == null)
            {
                Debug.LogError("ActivityFeedQuestStateItem -- Null quest requirement group dependencies.");
                return;
            }

            if( _cachedQuestRequirementItems == null)
            {
                _cachedQuestRequirementItems = new List<QuestRequirementItem>();
            }

            // Counts the rows actually used. It advances only when Setup accepts a requirement, so
            // a rejected requirement leaves no gap and its row is reused for the next one.
            int instanceIndex = 0;

            for( int i = 0; i < _questReference.RequiredItems.Count; i++)
            {
                QuestRequirementItem requirementInstance = null;

                // The pool is exhausted, so a new row is created under the parent and added to the
                // pool.
                if (instanceIndex >= _cachedQuestRequirementItems.Count)
                {
                    requirementInstance = Instantiate(_questRequirementItemPrefab);
                    requirementInstance.SetParent(_questRequirementItemParent, false);
                    _cachedQuestRequirementItems.Add(requirementInstance);
                }
                else
                {
                    requirementInstance = _cachedQuestRequirementItems[instanceIndex];
                }

                // Example: with 3 required items where the second fails Setup, instanceIndex ends
                // at 2. Rows 0 and 1 then hold items 1 and 3, and any extra pooled rows are hidden
                // below.
                if (requirementInstance.Setup(_questReference.RequiredItems[i], QuestCategoryIdentifier.TRADING))
                {
                    _cachedQuestRequirementItems[instanceIndex].SetGameObjectActive(true);
                    ++instanceIndex;
                }
            }

            // Hides rows left over from an earlier quest that had more requirements.
            for( int i = instanceIndex; i < _cachedQuestRequirementItems.Count; i++)
            {
                _cachedQuestRequirementItems[i].SetGameObjectActive(false);
            }
        }

        protected override void HandleSetup()
        {
            HandleItemUpdated();
        }
        
        #endregion

        #region Private Methods

        /// <summary>
        /// Handles three cases. With no reward items, it returns the gold amount with item 1's icon
        /// and returns false. With exactly one item, it returns that item's count and icon. With
        /// two or more, it returns amount 1 with the icon of reward box 0, or an empty path if that
        /// box has no data.
        /// </summary>
        private bool GetRewardData(out string iconPath, out int amount)
        {
            if (_questReference.RewardItems == null || _questReference.RewardItems.Count == 0)
            {
                amount = _questReference.GoldReward;
                iconPath = GetIconPath(1);
                return false;
            }

            if (_questReference.RewardItems.Count == 1)
            {
                amount = _questReference.RewardItems[0].Value;
                iconPath = GetIconPath(_questReference.RewardItems[0].Id);
                return true;
            }

            amount = 1;
            if (_rewardBoxData == null)
            {
                _rewardBoxData = _config.GetRewardBoxData(0);
            }

            if (_rewardBoxData != null)
            {
                iconPath = _rewardBoxData.IconPath;
            }
            else
            {
                iconPath = string.Empty;
            }

            return true;
        }
        
        /// <summary>
        /// Returns an empty string when the item id has no config.
        /// </summary>
        private string GetIconPath(int itemId)
        {
            ItemConfigData itemConfigData = _config.GetItem(itemId);
            if (itemConfigData != null)
            {
                return itemConfigData.IconPath;
            }

            return string.Empty;
        }
        
        #endregion
    }
}
