/*
 * Shows info for a broken building and lets the player pay items to repair it. ShowInfo stores the
 * building and picks which repair group to show from an onboarding quest stage and whether the
 * building is linked. It also fills a reusable pool of cost rows from the required items and binds
 * the repair button. Pressing repair runs at most one coroutine at a time, which removes the items
 * from player data or opens a not-enough-resources panel whose callback retries. It then asks the
 * action handler to repair, and waits for its callback before handing the building to the input
 * controller, with StateSyncPending true meanwhile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
    public class BrokenBuildingInfoPanel : BuildingInfoPanel
    {
        [SerializeField]
        [Header("Broken Building Group")]
        RectTransform _repairAvailableGroup = null;
        [SerializeField]
        RectTransform _repairUnavailableGroup = null;
        [SerializeField]
        Button _repairButton = null;
        [SerializeField]
        Transform _costInfoParent = null;
        [SerializeField]
        CostInfoItem _costInfoItemPrefab = null;
        [SerializeField]
        Color _enoughResourcesColor = Color.white;
        [SerializeField]
        Color _notEnoughResourcesColor;
        [SerializeField]
        OnboardingQuestStageTuple _repairUnlockOnboardingRequirement;

        BrokenBuilding _buildingReference = null;

        /// <summary>
        /// Cost rows are created once and reused across ShowInfo calls. Rows beyond the current
        /// item count are hidden rather than destroyed.
        /// </summary>
        List<CostInfoItem> _cachedCostInfoItems = null;

        /// <summary>
        /// Non-null while a repair attempt is running, which turns further button presses into
        /// no-ops.
        /// </summary>
        Coroutine _repairBuildingCoroutine = null;

        public void ShowInfo(BrokenBuilding building)
        {
            // Actions are removed before the null check, so a null building leaves the button with
            // no repair handler.
            _repairButton.RemoveAllActions();

            _buildingReference = building;

            if(building == null)
            {
                Debug.LogError("Setting up broken building panel with null building.");
                return;
            }

            base.ShowInfo(building.BuildingId);

            bool isLinked = building is LinkedBrokenBuilding;
            bool isRepairUnlocked = _onboardingManager != null && _onboardingManager.IsQuestStageValid(_repairUnlockOnboardingRequirement);
            // Linked buildings show neither group. Otherwise exactly one shows, chosen by whether
            // the quest stage is valid, and a missing onboarding manager counts as locked.
            _repairAvailableGroup.SetGameObjectActive(isRepairUnlocked && !isLinked);
            _repairUnavailableGroup.SetGameObjectActive(!isRepairUnlocked && !isLinked);

            SetupCostInfoItems(building.RequiredRepairItems);

            _repairButton.AddAction(HandleRepairBuilding);
        }

        private void SetupCostInfoItems(List<ItemTuple> requiredItems)
        {
            if(requiredItems == null)
            {
                Debug.LogError("Attempting to setup null cost info items for broken building.");
                // Passing zero hides every pooled row, so costs from an earlier building do not
                // stay visible.
                DisableCostInfoItems(0);
                return;
            }

            if(_costInfoItemPrefab == null)
            {
                Debug.LogError("Cost info item prefab is null for Broken Building Info Panel.");
                DisableCostInfoItems(0);
                return;
            }

            if(_cachedCostInfoItems == null)
            {
                _cachedCostInfoItems = new List<CostInfoItem>(requiredItems.Count);
            }

            CostInfoItem cachedItem;
            int i = 0;
            for(; i < requiredItems.Count; ++i)
            {
                // With three cached rows and five required items, rows 0 to 2 are reused and two
                // new ones are instantiated, and DisableCostInfoItems(5) then hides nothing. With
                // two items, row 2 is hidden.
                if (i >= _cachedCostInfoItems.Count)
                {
                    cachedItem = Instantiate<CostInfoItem>(_costInfoItemPrefab);
                    cachedItem.SetParent(_costInfoParent, false);
                    _cachedCostInfoItems.Add(cachedItem);
                }
                else
                {
                    cachedItem = _cachedCostInfoItems[i];
                }

                _cachedCostInfoItems[i].SetGameObjectActive(true);

                cachedItem.SetCostInfo(requiredItems[i], _enoughResourcesColor, _notEnoughResourcesColor);
            }

            DisableCostInfoItems(i);
        }

        private void DisableCostInfoItems(int startIndex = 0)
        {
            if(_cachedCostInfoItems == null)
            {
                return;
            }

            for(int i = startIndex; i < _cachedCostInfoItems.Count; ++i)
            {
                _cachedCostInfoItems[i].SetGameObjectActive(false);
            }
        }

        private void HandleRepairBuilding()
        {
            if(_repairBuildingCoroutine == null)
            {
                _repairBuildingCoroutine = StartCoroutine(RepairBuildingCoroutine());
            }
        }

        private IEnumerator RepairBuildingCoroutine()
        {
            // Let HandleRepairBuilding keep this coroutine first, so that a refusal below can clear it for the next press
            yield return null;

            if(_buildingActionHandler == null)
            {
                _repairBuildingCoroutine = null;
                yield break;
            }

            if (!_playerDataService.RemoveItems(_buildingReference.RequiredRepairItems))
            {
                _repairBuildingCoroutine = null;
                NotEnoughResourcesPanel notEnoughResourcesPanel = _panelManager.ShowPanel(PanelViewIdentifier.NOT_ENOUGH_RESOURCES, true, true, true) as NotEnoughResourcesPanel;
                if(notEnoughResourcesPanel != null)
                {
                    // The coroutine field was already cleared, so the retry from this callback can
                    // start a fresh attempt.
                    notEnoughResourcesPanel.ShowNotEnoughResources(_buildingReference.RequiredRepairItems, delegate {
                        _panelManager.ShowPreviousPanel();
                        HandleRepairBuilding(); // Starting repair again in case they acquired the required resourcese.
                    });
                }

                yield break;
            }

            StateSyncPending = true;
            bool repairConfirmed = false;
            // The success flag is ignored, and any callback ends the wait below.
            _buildingActionHandler.RepairBuilding(_buildingReference, delegate (bool successful) {
                repairConfirmed = true;
            });

            while(!repairConfirmed)
            {
                yield return null;
            }

            _inputController.HandleInteraction(_buildingReference);
            _repairBuildingCoroutine = null;
            StateSyncPending = false;
        }
    }
}
