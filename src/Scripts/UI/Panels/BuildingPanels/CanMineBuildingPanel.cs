/*
 * Drives the panel for a can mine building, read from the building's current product data and the
 * level configs. SetBuildingInfo first lets the base class set up, completes any upgrade left in
 * the UPGRADE_COMPLETE state, and then casts the building to CanMineBuilding. If the cast fails,
 * it logs and falls back to the default panel. Otherwise it fills the labels and subscribes to the
 * building's progress and boost events, which Close removes again. LateUpdate refreshes the boost
 * countdown every frame while a boost is running, and the upgrade tab sets the current level's
 * rate and storage beside the next level's.
 */
using DraroZo.Avatar.Utils;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    public class CanMineBuildingPanel : BaseProductionBuildingPanel
    {
        /// <summary>
        /// The format strings are filled with the numbers computed below, so an edited format must
        /// keep its {0} (and {1} where used) placeholders.
        /// </summary>
        [Header("Can Production")]
        [SerializeField] private TextMeshProUGUI _storageLabel;

        [SerializeField] private string _productionRateLabelFormat = "{0}/min";
        [SerializeField] private TextMeshProUGUI _productionRateLabel;
        [SerializeField] private Image _productionProgressBar;
        [SerializeField] private string _productionAmountLabelFormat = "{0}/{1}";
        [SerializeField] private TextMeshProUGUI _productionAmountLabel;
        [Header("Boost")]
        [SerializeField] private RectTransform _boostInactiveGroup;

        [SerializeField] private Button _boostActivateButton;
        [SerializeField] private RectTransform _boostActiveGroup;
        [SerializeField] private string _boostDurationLabelFormat = "{0}min";
        [SerializeField] private TextMeshProUGUI _boostDurationLabel;
        [Header("Can Upgrade")]
        [SerializeField] private TextMeshProUGUI _storageUpgradeLabel;

        [SerializeField] private TextMeshProUGUI _productionRateUpgradeLabel;
        [SerializeField] private TextMeshProUGUI _nextLevelStorageLabel;
        [SerializeField] private TextMeshProUGUI _nextLevelProductionRateLabel;

        private CanMineBuilding _canMineBuilding;

        /// <summary>
        /// Runs every frame only while a boost is active and rounds the remaining time up to whole
        /// minutes, so 2.1 minutes left shows "3min" and 20 seconds left shows "1min" rather than
        /// "0min".
        /// </summary>
        protected void LateUpdate()
        {
            // Boost Duration
            if (_canMineBuilding != null && _canMineBuilding.BoostActive)
            {
                UIUtils.SetText(_boostDurationLabel, string.Format(_boostDurationLabelFormat, Mathf.CeilToInt((float)_canMineBuilding.BoostTimeLeft.TotalMinutes)));
            }
        }

        public override void SetBuildingInfo(ProductionBuilding building)
        {
            base.SetBuildingInfo(building);

            if(building == null)
            {
                return;
            }

            // Remove previous listeners.
            UIUtils.RemoveAllActions(_boostActivateButton);

            // Complete a building's ongoing upgrade if its state is such.
            if (_buildingActionHandler != null
                && building != null
                && building.StateData != null
                && building.StateData.IsStateActive(BuildingStateIdentifier.UPGRADE_COMPLETE))
            {
                _buildingActionHandler.CompleteBuildingUpgrade(building);
            }

            // A null result here means the building is not a can mine; the panel then logs and
            // switches to the default panel instead of filling its labels.
            _canMineBuilding = building as CanMineBuilding;
            if (_canMineBuilding == null)
            {
                Debug.LogErrorFormat("Attempting to open Can Mine Building Panel on an invalid building with ID {0}", building.BuildingId);
                if (_panelManager != null)
                {
                    _panelManager.ShowDefaultPanel(false, true);
                }
                return;
            }

            // The UI is filled once from the current state; the event handlers subscribed next
            // keep the progress and boost parts up to date afterwards.
            UpdateCanMineUI();

            // These subscriptions hold until Close removes them, so each SetBuildingInfo call is
            // expected to be paired with a Close.
            _canMineBuilding.BuildingProgressUpdate += OnBuildingProgressUpdate;
            _canMineBuilding.BoostStateUpdated += OnBoostStateUpdated;
        }

        /// <summary>
        /// Unsubscribes before the base close so the building stops calling back into this panel
        /// once it is shut.
        /// </summary>
        public override void Close()
        {
            if (_canMineBuilding != null)
            {
                _canMineBuilding.BuildingProgressUpdate -= OnBuildingProgressUpdate;
                _canMineBuilding.BoostStateUpdated -= OnBoostStateUpdated;
            }

            base.Close();
        }
        
        /// <summary>
        /// Updates the UI to reflect everything about the can mine.
        /// </summary>
        private void UpdateCanMineUI()
        {
            // Boost Activate Button
            UIUtils.AddAction(_boostActivateButton, HandleBoostActivateButtonPressed);

            // Storage
            UIUtils.SetText(_storageLabel, string.Format("{0}", _canMineBuilding.CurrentProductData.ProducedItemAmount));

            // Production Rate
            int productionRate = Mathf.CeilToInt(_canMineBuilding.CurrentProductData.ProducedItemAmount * 60f / _canMineBuilding.CurrentProductData.ProductionTime);
            // The rate is items × 60 / ProductionTime, rounded up: for example, 5 items every 120
            // gives 2.5, which shows as "3/min".
            UIUtils.SetText(_productionRateLabel, string.Format(_productionRateLabelFormat, productionRate));

            // Progress
            HandleBuildingProgressUpdate(_canMineBuilding.CurrentProgress);

            // Boost State
            OnBoostStateUpdated(_canMineBuilding.BoostActive);
        }

        #region Override Methods

        /// <summary>
        /// Fills the upgrade tab with the current and next level's rate and storage; if the next
        /// level has no production type or config, those labels are left as they were.
        /// </summary>
        protected override void SetupUpgradeTab(BuildingConfigData buildingConfig)
        {
            base.SetupUpgradeTab(buildingConfig);

            // Should've already been calculated in Setup.
            if (_canMineBuilding == null || _nextBuildingLevelConfigData == null)
            {
                return;
            }

            // Get the production data for the upgraded level
            _nextBuildingLevelConfigData.GetStats(BuildingStatIdentifier.PRODUCTION_TYPE, out List<float> nextLevelProductionTypeIds);
            // The next level's production is looked up through its PRODUCTION_TYPE stats; only the
            // first id in that list is used.
            if (nextLevelProductionTypeIds.Count == 0)
            {
                return;
            }

            ProductionConfigData nextLevelProductionData = _config.GetProductionData((int)nextLevelProductionTypeIds[0]);
            if (nextLevelProductionData == null)
            {
                return;
            }

            // Production Rate Current
            int productionRate = Mathf.CeilToInt(_canMineBuilding.CurrentProductData.ProducedItemAmount * 60f / _canMineBuilding.CurrentProductData.ProductionTime);
            UIUtils.SetText(_productionRateUpgradeLabel, string.Format(_productionRateLabelFormat, productionRate));

            // Production Rate Next
            productionRate = Mathf.CeilToInt(nextLevelProductionData.ProducedItem.Value * 60f / nextLevelProductionData.ProductionTime);
            // The next level's rate uses the same items × 60 / time rounding as the current one,
            // so the two labels can be compared directly.
            UIUtils.SetText(_nextLevelProductionRateLabel, string.Format(_productionRateLabelFormat, productionRate));

            // Storage Current
            UIUtils.SetText(_storageUpgradeLabel, string.Format("{0}", _canMineBuilding.CurrentProductData.ProducedItemAmount));

            // Storage Next
            UIUtils.SetText(_nextLevelStorageLabel, string.Format("{0}", nextLevelProductionData.ProducedItem.Value));
        }

        /// <summary>
        /// Exactly one of the two groups is visible at a time: the active group while boosting, the
        /// inactive group (which holds the activate button) otherwise.
        /// </summary>
        private void OnBoostStateUpdated(bool boostActive)
        {
            DraroZo.Avatar.Utils.GameObjectUtils.SetGameObjectActive(_boostActiveGroup, boostActive);
            DraroZo.Avatar.Utils.GameObjectUtils.SetGameObjectActive(_boostInactiveGroup, !boostActive);
        }

        /// <summary>
        /// Does nothing without a building or a player data service; the boost itself is requested
        /// from the action handler, and the panel updates through the BoostStateUpdated event.
        /// </summary>
        private void HandleBoostActivateButtonPressed()
        {
            if (_canMineBuilding == null)
            {
                return;
            }

            if(_playerDataService == null)
            {
                Debug.LogError("PDS null, could not handle Boost on CanMineBuildingPanel.");
                return;
            }

            // Activate Boost
            if (_buildingActionHandler != null)
            {
                _buildingActionHandler.BoostBuilding(_canMineBuilding);
            }
        }

        /// <summary>
        /// Returns false while either upgrade state is reported active, so a second upgrade cannot
        /// start before the first has been completed.
        /// </summary>
        protected override bool IsUpgradeAllowed(BaseBuilding building)
        {
            return building != null
                && building.StateData != null
                && !building.StateData.IsStateActive(BuildingStateIdentifier.UPGRADING, BuildingStateIdentifier.UPGRADE_COMPLETE);
        }

        /// <summary>
        /// Collecting the products empties the mine's output, so the display resets to zero
        /// progress.
        /// </summary>
        protected override void OnProductsCollected()
        {
            HandleBuildingProgressUpdate(0);
        }

        private void OnBuildingProgressUpdate(float currentProgress, TimeSpan timeElapsed, TimeSpan timeRemaining)
        {
            HandleBuildingProgressUpdate(currentProgress);
        }

        /// <summary>
        /// The count is floor(amount × progress) over the full amount: with 10 items and progress
        /// 0.37 the label reads "3/10" and the bar is filled to 0.37.
        /// </summary>
        private void HandleBuildingProgressUpdate(float progress)
        {
            // (Int value @ Label) / (Input amount from mine)
            UIUtils.SetText(_productionAmountLabel, string.Format(_productionAmountLabelFormat, Mathf.FloorToInt(_canMineBuilding.CurrentProductData.ProducedItemAmount * progress), _canMineBuilding.CurrentProductData.ProducedItemAmount));

            // Fill Amount
            UIUtils.SetFill(_productionProgressBar, progress);
        }

        #endregion
    }
}
