/*
 * Fills a panel with one reusable slot item per quest slot of a quest giver building and keeps it
 * in step with that building's events. SetupQuestInfo is the central step: it unsubscribes from
 * the previously stored building, rebinds pooled slot items with complete, discard and info
 * callbacks, hides leftovers, wires the upgrade button and subscribes again. A whole-list event
 * rebuilds everything, while a single-slot event refreshes just the matching item. Close drops the
 * subscriptions, and Setup rebuilds from the last stored building.
 */
using DraroZo.Avatar.Utils;
using DraroZo.Services.Shared;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;


namespace DraroZo.Avatar.UI
{
    public class QuestGiverBuildingPanel : BasePanel
    {
        private static readonly LanroraLogger _logger = new LanroraLogger(typeof(QuestGiverBuildingPanel));

        [SerializeField]
        private QuestSlotItem _slotItemPrefab = null;

        [SerializeField]
        private Transform _slotItemParent = null;

        [SerializeField]
        private Button _showUpgradePopupButton = null;

        private QuestGiverBuilding _questGiverBuilding = null;

        /// <summary>
        /// Pool of instantiated slot items, reused across rebuilds in index order; it only grows,
        /// and entries beyond the active count are hidden instead of destroyed.
        /// </summary>
        private List<QuestSlotItem> _cachedSlotItems = null;
        /// <summary>
        /// Maps a SlotId to the item currently showing it; it is rebuilt on every SetupQuestInfo so
        /// single-slot updates can find their item without a full rebuild.
        /// </summary>
        private Dictionary<int, QuestSlotItem> _questSlotItemLookup = null;

        public override void Setup()
        {
            base.Setup();

            // Rebuilds only when a building was set earlier, e.g. when reopening the panel after
            // Close removed the event subscriptions.
            if (_questGiverBuilding != null)
            {
                SetupQuestInfo(_questGiverBuilding);
            }
        }

        public override void Close()
        {
            base.Close();
            // Unsubscribes so a closed panel no longer rebuilds on building events; the stored
            // building is kept for the next Setup.
            ClearEventListeners();
        }

        public void SetupQuestInfo(QuestGiverBuilding questGiverBuilding)
        {
            UIUtils.RemoveAllActions(_showUpgradePopupButton);
            // Must run before the field is replaced, since it unsubscribes from whatever building
            // is currently stored; otherwise the old building would keep calling into this panel.
            ClearEventListeners();

            // Stored even when null, so a later Setup or ClearEventListeners acts on the new
            // value.
            _questGiverBuilding = questGiverBuilding;

            if (questGiverBuilding == null)
            {
                _logger.Error("Quest Giver Building is null");
                return;
            }

            if (_slotItemPrefab == null ||
                _slotItemParent == null)
            {
                _logger.Error("Missing references for Setup");
                return;
            }

            if (_cachedSlotItems == null)
            {
                _cachedSlotItems = new List<QuestSlotItem>();
            }

            if (_questSlotItemLookup == null)
            {
                _questSlotItemLookup = new Dictionary<int, QuestSlotItem>();
            }

            _questSlotItemLookup.Clear();

            // Counts items that set up successfully and also indexes the pool, so an item whose
            // Setup fails is reused for the next slot instead of leaving a gap.
            int activeSlotItemIndex = 0;

            // Setup info for each Quest Slot
            for (int i = 0; i < questGiverBuilding.QuestSlotList.Count; i++)
            {
                QuestGiverBuilding.SyncedQuestSlot slot = questGiverBuilding.QuestSlotList[i];

                QuestSlotItem slotItem = null;

                if (activeSlotItemIndex < _cachedSlotItems.Count)
                {
                    slotItem = _cachedSlotItems[activeSlotItemIndex];
                }
                else
                {
                    // Create new Quest Slot Item and cache it
                    slotItem = GameObject.Instantiate(_slotItemPrefab);
                    if (slotItem != null)
                    {
                        slotItem.SetParent(_slotItemParent, false);
                        _cachedSlotItems.Add(slotItem);
                    }
                }

                // A failed Instantiate leaves the index unchanged, so the next slot tries to
                // create an item again.
                if (slotItem == null)
                {
                    continue;
                }

                // slot and slotItem are declared inside the loop, so each callback captures this
                // iteration's slot and item rather than the last ones.
                bool result = slotItem.Setup(slot,
                    () => {
                        CompleteQuest(slotItem, questGiverBuilding, slot.SlotId, slot.Quest.GoldReward);
                    }, () => {
                        DiscardQuest(questGiverBuilding, slot.SlotId);
                    }, () => {
                        ShowQuestInfo(slot);
                    });

                // Only successfully set up items are registered and shown; e.g. with 4 slots where
                // the second fails, the third reuses pool index 1 and the count ends at 3.
                if (result)
                {
                    _questSlotItemLookup[slot.SlotId] = slotItem;
                    slotItem.SetGameObjectActive(true);
                    activeSlotItemIndex++;
                }
            }

            // Hides pool items beyond this rebuild's count, e.g. a pool of 5 with 3 active hides
            // indexes 3 and 4.
            for (int i = activeSlotItemIndex; i < _cachedSlotItems.Count; i++)
            {
                _cachedSlotItems[i].SetGameObjectActive(false);
            }

            // Runs after the slot loop so the button is reparented among items that already exist.
            SetupShowUpgradePopupButton(questGiverBuilding);
            SetupEventListeners();
        }

        private void SetupEventListeners()
        {
            if (_questGiverBuilding == null)
            {
                return;
            }

            // Pairs with ClearEventListeners; SetupQuestInfo clears first, so these handlers are
            // not added twice.
            _questGiverBuilding.QuestSlotListUpdated += OnQuestSlotListUpdated;
            _questGiverBuilding.QuestSlotUpdated += OnQuestSlotUpdated;
        }
        private void ClearEventListeners()
        {
            if (_questGiverBuilding == null)
            {
                return;
            }

            _questGiverBuilding.QuestSlotListUpdated -= OnQuestSlotListUpdated;
            _questGiverBuilding.QuestSlotUpdated -= OnQuestSlotUpdated;
        }

        /// <summary>
        /// Asks the action handler to complete the quest; the slot's completion handling and the
        /// coin fly effect from the building to the coin label only run if the handler reports
        /// success.
        /// </summary>
        private void CompleteQuest(QuestSlotItem slotItem, QuestGiverBuilding questGiverBuilding, int slotId, int goldReward)
        {
            if (questGiverBuilding == null)
            {
                _logger.Error("Unable to Complete Quest with a null building");
                return;
            }

            if (_buildingActionHandler == null)
            {
                _logger.Error("Unable to access Building Action Handler");
                return;
            }

            Vector3 startPosition = questGiverBuilding.transform.position;

            _buildingActionHandler.CompleteQuest(questGiverBuilding, slotId, (successful) => {
                //Play Fly animation
                if (successful)
                {
                    slotItem.HandleQuestComplete();

                    if (_uifxManager != null)
                    {
                        _uifxManager.InitiateItemFlyFX(
                            questGiverBuilding.transform,
                            new ItemTuple { Id = (int)ItemIdentifier.COINS, Value = goldReward },
                            ItemFlyTargetIdentifier.COIN_LABEL, true);

                    }
                }
            });
        }

        /// <summary>
        /// Nothing is discarded here directly: a confirmation popup is opened, and its callback
        /// closes that popup and then asks the action handler to discard the slot.
        /// </summary>
        private void DiscardQuest(QuestGiverBuilding questGiverBuilding, int slotId)
        {
            if (_buildingActionHandler == null)
            {
                _logger.Error("Unable to access Building Action Handler");
                return;
            }

            if (_panelManager == null)
            {
                _logger.Error("Unable to Show Discard Confirm Popup, no access to Panel Manager");
                return;
            }

            PopupArgs popupArgs = new PopupArgs();
            popupArgs.CallbackArgs.Add(() =>
            {
                _panelManager.ClosePopup(PopupIdentifier.DISCARD_QUEST);

                // Handle Y action
                _buildingActionHandler.DiscardQuest(questGiverBuilding, slotId);
            });

            _panelManager.ShowPopup(PopupIdentifier.DISCARD_QUEST, null, popupArgs);
        }

        /// <summary>
        /// Opens the info popup only for an available quest with required items. Each item whose
        /// producing building and item config are both found adds building data and item data to
        /// ObjectArgs and the minimum level to IntArgs. With two usable items ObjectArgs is
        /// [building0, item0, building1, item1] and IntArgs is [level0, level1], so entry i pairs
        /// with objects 2i and 2i+1.
        /// </summary>
        private void ShowQuestInfo(QuestGiverBuilding.SyncedQuestSlot slot)
        {
            if (!slot.QuestAvailable)
            {
                return;
            }

            Quest quest = (Quest)slot.Quest;

            if (quest.RequiredItems == null ||
                quest.RequiredItems.Count == 0)
            {
                return;
            }

            if (_config == null)
            {
                _logger.Error("Unable to Show Quest Info, no access to Configuration");
                return;
            }

            if (_panelManager == null)
            {
                _logger.Error("Unable to Show Quest Info, no access to Panel Manager");
                return;
            }

            PopupArgs popupArgs = new PopupArgs();

            foreach (var item in quest.RequiredItems)
            {
                int minimumBuildingLevel;
                BuildingConfigData buildingData;

                if (!_config.GetMinimumRequiredBuildingLevelForItemProduction(item.Id, out buildingData, out minimumBuildingLevel))
                {
                    // Items with no known producing building are left out entirely, which keeps
                    // ObjectArgs and IntArgs aligned.
                    continue;
                }

                ItemConfigData itemData = _config.GetItem(item.Id);

                if (itemData == null)
                {
                    continue;
                }

                popupArgs.ObjectArgs.Add(buildingData);
                popupArgs.ObjectArgs.Add(itemData);
                popupArgs.IntArgs.Add(minimumBuildingLevel);
            }

            // The popup is still shown if every item was skipped, with empty argument lists.
            _panelManager.ShowPopup(PopupIdentifier.QUEST_INFO, null, popupArgs, true);
        }

        private void SetupShowUpgradePopupButton(QuestGiverBuilding building)
        {
            // Looks up the configuration for the next level, e.g. level 2 asks for level 3; a null
            // result means no further upgrade exists, which hides the button.
            BuildingLevelConfigData levelData = building.ConfigData.GetLevel(building.StateData.Level + 1);

            bool hasUpgradesAvailable = levelData != null;

            _showUpgradePopupButton.SetGameObjectActive(hasUpgradesAvailable);
            _showUpgradePopupButton.SetParent(_slotItemParent, false);
            _showUpgradePopupButton.SetSiblingIndex(-1);

            if (!hasUpgradesAvailable)
            {
                return;
            }

            if (levelData != null)
            {
                PopupArgs upgradeArgs = new PopupArgs();
                upgradeArgs.ObjectArgs.Add(building.ConfigData);
                upgradeArgs.ObjectArgs.Add(building.StateData);
                // On confirm the upgrade is requested with the flag false, and the building popup
                // is closed only after the handler reports success.
                upgradeArgs.CallbackArgs.Add(() => {
                    if (_buildingActionHandler != null)
                    {
                        _buildingActionHandler.UpgradeBuilding(building, false, successful => {
                            if (successful)
                            {
                                _buildingUIManager.CloseCurrentPopup();
                            }
                        });
                    }
                });

                // Earlier button actions were removed at the start of SetupQuestInfo, so only this
                // one action stays bound.
                UIUtils.AddAction(_showUpgradePopupButton, () => {
                    _buildingUIManager.ShowBuildingPopup(BuildingPopupIdentifier.UPGRADE_QUEST_GIVER, upgradeArgs);
                });
            }
        }

        #region EventManagement
        /// <summary>
        /// Any change to the slot list triggers a full rebuild, which also resubscribes to the
        /// building.
        /// </summary>
        private void OnQuestSlotListUpdated(QuestGiverBuilding questGiverBuilding, QuestGiverBuilding.QuestSlotSyncList updatedList)
        {
            SetupQuestInfo(questGiverBuilding);
        }

        private void OnQuestSlotUpdated(QuestGiverBuilding questGiverBuilding, QuestGiverBuilding.SyncedQuestSlot slot)
        {
            QuestSlotItem slotItem;

            // A slot with no registered item, such as a new slot or one whose setup failed, falls
            // back to a full rebuild.
            if (_questSlotItemLookup == null || !_questSlotItemLookup.TryGetValue(slot.SlotId, out slotItem))
            {
                SetupQuestInfo(questGiverBuilding);
                return;
            }

            // These callbacks use the stored _questGiverBuilding instead of the event's building
            // argument.
            slotItem.UpdateData(slot,
                () => {
                    CompleteQuest(slotItem, _questGiverBuilding, slot.SlotId, slot.Quest.GoldReward);
                },
                () => {
                    DiscardQuest(_questGiverBuilding, slot.SlotId);
                },
                () => {
                    ShowQuestInfo(slot);
                }
            );
        }
        #endregion
    }
}
