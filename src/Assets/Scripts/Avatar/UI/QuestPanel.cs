/*
 * Shows an NPC quest dialog: the NPC's portrait and dialogue line, one pooled progress row per
 * required item, a reward icon with its amount and experience, and buttons that turn a press into
 * an answer for the NPC. SetupQuestInfo rebuilds the whole view on each call: it clears earlier
 * button actions, reuses or instantiates progress rows from a per-category pool, sets scrolling
 * and the reward display, and picks which of the accept, accept-offer or travel buttons is
 * visible. Decline, Accept and AcceptOffer all end in HandleAnswer, which sends the answer for the
 * NPC stored during setup. Hint rows open a hint popup and dim the background until it closes.
 */
using DraroZo.Avatar.Utils;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
    public class QuestPanel : BasePanel
    {
        #region ProgressViewSetup
        [System.Serializable]
        public class QuestProgressView
        {
            public QuestCategoryIdentifier Category;
            public BaseQuestProgressItem ProgressItemPrefab;
        }
        #endregion

        #region Information
        [SerializeField]
        [Header("NPC")]
        private Image _npcAvatarIcon = null;

        [SerializeField]
        private TextMeshProUGUI _npcDialogueLabel = null;

        [SerializeField]
        private Transform _questProgressItemParent = null;

        /// <summary>
        /// Maps a quest category to its row prefab; the lookup uses List.Find, so the first entry
        /// with a matching category wins.
        /// </summary>
        [SerializeField]
        private List<QuestProgressView> _questProgressItemPrefabs = null;

        [SerializeField]
        private ScrollRect _scrollRect = null;

        [SerializeField]
        private Scrollbar _scrollbar = null;

        [SerializeField]
        private Button _declineButton = null;

        [SerializeField]
        private Button _acceptButton = null;

        [SerializeField]
        private Button _acceptOfferButton = null;

        [SerializeField]
        private Button _travelButton = null;

        [SerializeField]
        private Image _acceptButtonIcon = null;

        [SerializeField]
        private Sprite _acceptButtonActiveSprite = null;

        [SerializeField]
        private Sprite _acceptButtonInactiveSprite = null;

        [SerializeField]
        private Image _rewardIcon = null;

        [SerializeField]
        private TextMeshProUGUI _rewardAmountLabel = null;

        [SerializeField]
        private TextMeshProUGUI _experienceAmountLabel = null;

        [SerializeField]
        [Header("Hints")]
        private GameObject _hintsBackgroundGroup = null;
        #endregion

        #region Cached
        /// <summary>
        /// Pool of instantiated rows per category. Rows are only hidden, never destroyed, and list
        /// order decides which row is reused for which required item.
        /// </summary>
        private Dictionary<QuestCategoryIdentifier, List<BaseQuestProgressItem>> _cachedQuestProgressItems = null;
        /// <summary>
        /// Rows shown by the latest setup; they are hidden at the start of the next setup.
        /// </summary>
        private List<BaseQuestProgressItem> _activeProgressItems = null;

        /// <summary>
        /// Set by SetupQuestInfo; while it is null, HandleAnswer sends nothing.
        /// </summary>
        private NPC _currentNPC = null;

        /// <summary>
        /// Per-panel copy of the reward icon material, so changing saturation does not affect other
        /// Images that share the original material; destroyed in OnDestroy.
        /// </summary>
        private Material _rewardIconMaterial = null;
        #endregion

        #region Texts
        [SerializeField]
        private string _warningPopupHeaderFormat = "You're about to use your last {0}";

        [SerializeField]
        private string _warningPopupInfoFormat = "Are you sure you want to continue?";

        [SerializeField]
        private string _warningPopupConfirmLabelFormat = "Confirm";

        [SerializeField]
        private string _warningPopupCancelLabelFormat = "Cancel";

        /// <summary>
        /// With the default of 2, three active rows turn on vertical scrolling and the scrollbar,
        /// while two or fewer leave both off.
        /// </summary>
        [SerializeField]
        [Header("Progression")]
        private int _maxProgressItemAmountWithoutScrolling = 2;

        [Header("Rewards")]
        [SerializeField]
        private string _rewardScreenHeader = "Quest Complete";

        [SerializeField]
        private string _rewardAmountTextFormat = "{0}";

        [SerializeField]
        private string _experienceAmountTextFormat = "+{0} XP";

        /// <summary>
        /// Loaded lazily from reward box entry 0 the first time a non-single reward is shown, then
        /// reused.
        /// </summary>
        private RewardBoxDataTuple _genericRewardBoxData = null;
        #endregion

        #region MonoBehaviour
        private void Awake()
        {
            // Existing actions are cleared first so that Decline is bound only once.
            _declineButton.RemoveAllActions();
            _declineButton.AddAction(Decline);

            if (_rewardIcon != null)
            {
                _rewardIconMaterial = new Material(_rewardIcon.material);
                _rewardIcon.material = _rewardIconMaterial;
            }
        }

        private void OnDestroy()
        {
            Destroy(_rewardIconMaterial);
        }
        #endregion

        #region BasePanel
        public override void Close()
        {
            base.Close();
        }
        #endregion

        #region Setup

        public void SetupQuestInfo(CharacterIdentifier npcIdentifier, List<ItemTuple> requiredItems, List<ItemTuple> itemProgression, List<ItemTuple> rewards, int expReward, string dialogue, bool canBeCompleted, bool offer = false)
        {
            // Every setup adds a new accept action, so old ones must be cleared here or presses
            // would run the actions of earlier quests as well.
            _acceptButton.RemoveAllActions();

            // Resets any hint state left over from a hint popup opened during an earlier setup.
            _hintsBackgroundGroup.SetGameObjectActive(false);
            if (_uifxManager != null)
            {
                _uifxManager.ToggleVignette(false);
            }

            _currentNPC = _npcManager.GetNPC(npcIdentifier);

            if (_questProgressItemPrefabs == null)
            {
                Debug.LogError("No Quest Progress Item Prefabs available -- Unable to setup Quest Info");
                return;
            }

            if (_playerDataService == null)
            {
                Debug.LogError("QuestPanel -- No PDS Available");
                return;
            }

            // The category is fixed to TRADING here, so only that pool and prefab entry are used.
            QuestCategoryIdentifier questCategory = QuestCategoryIdentifier.TRADING;

            if (_cachedQuestProgressItems == null)
            {
                _cachedQuestProgressItems = new Dictionary<QuestCategoryIdentifier, List<BaseQuestProgressItem>>();
            }

            if (!_cachedQuestProgressItems.ContainsKey(questCategory))
            {
                _cachedQuestProgressItems.Add(questCategory, new List<BaseQuestProgressItem>());
            }

            if (_activeProgressItems == null)
            {
                _activeProgressItems = new List<BaseQuestProgressItem>();
            }

            // Hides the rows of the previous setup before the pool is walked again.
            for (int i = 0; i < _activeProgressItems.Count; i++)
            {
                _activeProgressItems[i].SetGameObjectActive(false);
            }

            _activeProgressItems.Clear();

            QuestProgressView progressView = _questProgressItemPrefabs.Find((QuestProgressView questProgressView) => {
                return questProgressView.Category == questCategory;
            });

            if (progressView == null || progressView.ProgressItemPrefab == null)
            {
                Debug.LogError(string.Format("No Quest Progress Item Prefab available for Category {0} -- Unable to setup Quest Info", questCategory));
                return;
            }

            List<BaseQuestProgressItem> cachedProgressItems = _cachedQuestProgressItems[questCategory];

            BaseQuestProgressItem questProgressItemPrefab = progressView.ProgressItemPrefab;

            int activeProgressItemIndex = 0;

            // Setup required requiredItems and progressItems
            List<BaseQuestProgressItem> incompleteRequirementsItems = new List<BaseQuestProgressItem>();
            // activeProgressItemIndex both counts accepted rows and indexes the pool, so a row
            // whose Setup returns false is handed to the next required item. Example with three
            // items where the second is rejected: item 0 uses slot 0 (index becomes 1), item 1
            // uses slot 1 and fails (index stays 1), item 2 reuses slot 1 (index becomes 2).
            for (int i = 0; i < requiredItems.Count; i++)
            {
                BaseQuestProgressItem progressItem;

                if (activeProgressItemIndex < cachedProgressItems.Count)
                {
                    // Retrieve from pool
                    progressItem = cachedProgressItems[activeProgressItemIndex];
                }
                else
                {
                    // Not enough items in the pool, add new instances
                    progressItem = GameObject.Instantiate(questProgressItemPrefab);
                    progressItem.SetParent(_questProgressItemParent, false);
                    cachedProgressItems.Add(progressItem);
                }

                // Setup Progress Item
                progressItem.SetGameObjectActive(true);

                bool requirementsFulfilled;

                // itemProgression is read with the same index as requiredItems, so it must hold at
                // least as many entries. The hint callback opens the hint popup for that row.
                if (progressItem.Setup(requiredItems[i].Id, requiredItems[i].Value, itemProgression[i].Value, out requirementsFulfilled, (hintData) => { ShowHints(hintData); }))
                {
                    // Only the first accepted row registers its clickable object.
                    if (activeProgressItemIndex == 0 && progressItem.ClickableObject != null)
                    {
                        progressItem.ClickableObject.RegisterObject();
                    }

                    activeProgressItemIndex++;
                    _activeProgressItems.Add(progressItem);
                    if (!requirementsFulfilled)
                    {
                        incompleteRequirementsItems.Add(progressItem);
                    }
                }
            }

            //Deactivate progress items
            for (int i = activeProgressItemIndex; i < cachedProgressItems.Count; i++)
            {
                cachedProgressItems[i].SetGameObjectActive(false);
            }

            if (_scrollRect != null)
            {
                // Forces a layout pass so the new rows are measured before the scroll resets to
                // the top (1 is the top).
                Canvas.ForceUpdateCanvases();
                _scrollRect.verticalNormalizedPosition = 1f;
                _scrollRect.vertical = _activeProgressItems.Count > _maxProgressItemAmountWithoutScrolling;
            }

            _scrollbar.SetGameObjectActive(_activeProgressItems.Count > _maxProgressItemAmountWithoutScrolling);

            // Setup Reward
            List<ItemTuple> itemProgressionDifference = new List<ItemTuple>();

            SetupReward(rewards, expReward, canBeCompleted);

            if (!offer)
            {
                _acceptOfferButton.SetGameObjectActive(false);
                _acceptButton.SetGameObjectActive(true);
                _travelButton.SetGameObjectActive(false);

                // When the quest cannot be completed, the accept button is non-interactable but
                // still bound to an action that plays the incomplete-requirements animation on the
                // rows that are not yet fulfilled.
                if (canBeCompleted)
                {
                    _acceptButton.AddAction(Accept);
                }
                else
                {
                    // The closure captures the list created in this call, so it animates only this
                    // setup's rows.
                    _acceptButton.AddAction(() =>
                    {
                        foreach (BaseQuestProgressItem item in incompleteRequirementsItems)
                        {
                            if (item != null)
                            {
                                item.TriggerIncompleteRequirementsAnimation();
                            }
                        }
                    });
                }

                _acceptButton.SetInteractable(canBeCompleted);

                SetupDialogue(npcIdentifier, dialogue);
            }
            else
            {
                _acceptOfferButton.SetGameObjectActive(true);
                _acceptButton.SetGameObjectActive(false);
                _travelButton.SetGameObjectActive(false);

                // Cleared before binding so repeated offer setups do not stack AcceptOffer calls.
                _acceptOfferButton.RemoveAllActions();
                _acceptOfferButton.AddAction(AcceptOffer);

                // You cannot complete the quest immediately when you received an offer
                _acceptOfferButton.SetInteractable(true);

                SetupDialogue(npcIdentifier, dialogue);
            }
        }

        /// <summary>
        /// Hides the accept and accept-offer buttons and binds callback as the only action of the
        /// travel button.
        /// </summary>
        public void ActivateTravelButtonWithCallback(System.Action callback)
        {
            _acceptOfferButton.SetGameObjectActive(false);
            _acceptButton.SetGameObjectActive(false);
            _travelButton.SetGameObjectActive(true);

            _travelButton.RemoveAllActions();
            _travelButton.AddAction(callback);

            _acceptOfferButton.SetInteractable(true);
        }

        /// <summary>
        /// Fires whatever action the last SetupQuestInfo bound to the accept button: Accept, or the
        /// incomplete-requirements animation.
        /// </summary>
        public void InvokeAcceptButton()
        {
            _acceptButton.onClick.Invoke();
        }

        private void ShowHints(HintDataTuple hintData)
        {
            _hintsBackgroundGroup.SetGameObjectActive(true);

            if (_uifxManager != null)
            {
                _uifxManager.ToggleVignette(true);
            }

            // The close callback undoes the hint background and vignette set just above. If the
            // popup is not a HintsPopup, the cast yields null and no hint data is set.
            HintsPopup hintScrollPanel = _panelManager.ShowPopup(PopupIdentifier.HINT_ITEM, () => {
                _hintsBackgroundGroup.SetGameObjectActive(false);

                if (_uifxManager != null)
                {
                    _uifxManager.ToggleVignette(false);
                }
            }, null, true) as HintsPopup;

            if (hintScrollPanel != null)
            {
                hintScrollPanel.SetupHintData(hintData);
            }
        }
        #endregion

        #region InputHandling
        /// <summary>
        /// Decline and Accept return to the default panel before answering; AcceptOffer only sends
        /// the answer and leaves the panel as it is.
        /// </summary>
        private void Decline()
        {
            ShowDefaultPanel();
            HandleAnswer(NPCAnswerIdentifier.DECLINE);
        }

        private void Accept()
        {
            ShowDefaultPanel();
            HandleAnswer(NPCAnswerIdentifier.ACCEPT);
        }

        private void AcceptOffer()
        {
            HandleAnswer(NPCAnswerIdentifier.ACCEPT_OFFER);
        }
        #endregion

        #region GUIHandling
        /// <summary>
        /// Closes the hint popup and clears its background and vignette before showing the default
        /// panel; all of this is skipped when there is no panel manager.
        /// </summary>
        private void ShowDefaultPanel()
        {
            if (_panelManager != null)
            {
                _hintsBackgroundGroup.SetGameObjectActive(false);

                if (_uifxManager != null)
                {
                    _uifxManager.ToggleVignette(false);
                }

                _panelManager.ClosePopup(PopupIdentifier.HINT_ITEM);
                _panelManager.ShowDefaultPanel(true);
            }

            // Remove the highlighted interactable
            if (_inputController != null)
            {
                _inputController.HandleInteraction(null);
            }
        }

        private void SetupReward(List<ItemTuple> rewards, int experience, bool rewardAvailable)
        {
            // A single reward shows its own amount. Any other count, including zero, shows 1 with
            // the generic reward box icon. Example: [{COINS, 50}] gives "50" with experience
            // hidden, while two rewards give "1" with experience shown.
            int rewardLabelAmount = (rewards.Count == 1) ? rewards[0].Value : 1;

            string iconPath = string.Empty;
            bool showExperience;

            if (rewards.Count == 1)
            {
                // Experience is hidden only when the single reward is coins.
                showExperience = rewards[0].Id != (int)ItemIdentifier.COINS;

                ItemConfigData item = _config.GetItem(rewards[0].Id);
                if (item != null)
                {
                    iconPath = item.IconPath;
                }
            }
            else
            {
                showExperience = true;

                if (_genericRewardBoxData == null)
                {
                    _genericRewardBoxData = _config.GetRewardBoxData(0);
                }

                if (_genericRewardBoxData != null)
                {
                    iconPath = _genericRewardBoxData.IconPath;
                }
            }

            // iconPath stays empty when no item config or reward box data is found.
            _rewardIcon.SetSprite(iconPath);
            _rewardAmountLabel.SetText(string.Format(_rewardAmountTextFormat, rewardLabelAmount));

            // Zero or negative experience hides the label whatever showExperience says.
            if (experience <= 0)
            {
                _experienceAmountLabel.SetGameObjectActive(false);
            }
            else
            {
                _experienceAmountLabel.SetText(string.Format(_experienceAmountTextFormat, experience));
                _experienceAmountLabel.SetGameObjectActive(showExperience);
            }

            if (_rewardIcon != null && _rewardIcon.material != null)
            {
                // Saturation 0 greys the icon out when the reward is not yet available; this
                // changes only the per-panel material copy made in Awake.
                _rewardIcon.material.SetFloat("_Saturation", (rewardAvailable) ? 1 : 0);
            }
        }

        private void SetupDialogue(CharacterIdentifier npcId, string dialogue)
        {
            AvatarTuple avatarData = _config.GetAvatarForCharacter(npcId);
            // If no avatar data is found, the previous portrait stays on screen.
            if (avatarData != null)
            {
                _npcAvatarIcon.SetSprite(avatarData.SmallAvatarIconPath);
            }

            _npcDialogueLabel.SetText(dialogue);
        }
        #endregion

        #region QuestHandling

        private void HandleAnswer(NPCAnswerIdentifier answerId)
        {
            // Does nothing until SetupQuestInfo has set the current NPC, or when no action handler
            // is available.
            if (_currentNPC != null && _npcActionHandler != null)
            {
                _npcActionHandler.HandleAnswer(_currentNPC, answerId, true);
            }
        }
        #endregion
    }
}
