/*
 * Renders one activity-feed entry for a building. HandleSetup looks up the building's state and
 * config by the entry's owner id, sets the icon and then calls HandleItemUpdated.
 * HandleItemUpdated fetches a state interpolator from the feed manager and uses its state to
 * toggle the production indicator, the progress bar and the state label. LateUpdate then refreshes
 * the bar and the gem speed-up cost every frame from that interpolator. HandleItemCached clears
 * the state and config data, so later updates return early until Setup runs again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Shows the current state of a building
    /// </summary>
    public class ActivityFeedBuildingStateItem : BaseActivityFeedItem
    {
        #region Assigned SerializedFields     

        [Header("Building State Tracking")]
        [SerializeField] private ItemAmountItem _productionIndicator;
        [SerializeField] private TimedProgressBarItem _progressBarItem;
        [SerializeField] private Transform _fullProgressBarGroup;

        [SerializeField] private TextMeshProUGUI _buildingStateLabel;
        /// <summary>
        /// Inspector list pairing each building state with its label text; Awake copies it into
        /// _stateDescriptionLookup.
        /// </summary>
        [SerializeField] private BuildingStateDescription[] _stateDescriptions;

        [SerializeField] private RectTransform _viewButton;
        [SerializeField] private TextMeshProUGUI _speedupCostLabel;

        #endregion

        #region Private Fields

        /// <summary>
        /// Built once in Awake. If two inspector entries share a State, the later one in the array
        /// wins.
        /// </summary>
        private Dictionary<BuildingStateIdentifier, BuildingStateDescription> _stateDescriptionLookup;

        /// <summary>
        /// Set only by HandleItemUpdated; LateUpdate does nothing while it is null.
        /// </summary>
        private BuildingStateInterpolator _buildingState;
        private BuildingStateData _buildingStateData;
        private BuildingConfigData _buildingConfigData;

        #endregion

        #region Unity Methods

        private void Awake()
        {
            _stateDescriptionLookup = new Dictionary<BuildingStateIdentifier, BuildingStateDescription>();
            for (int i = 0; i < _stateDescriptions.Length; i++)
            {
                // The indexer is used instead of Add, so a duplicate state overwrites the earlier
                // entry instead of throwing.
                _stateDescriptionLookup[_stateDescriptions[i].State] = _stateDescriptions[i];
            }
        }

        private void LateUpdate()
        {
            if (_progressBarItem != null && _buildingState != null)
            {
                // Runs after Update each frame, so the bar and the cost follow the interpolator's
                // live TimeLeft. The gem cost is recomputed from that same remaining time.
                _progressBarItem.SetProgress(_buildingState.TimeLeft, _buildingState.Progress);
                UIUtils.SetText(_speedupCostLabel, GemUtils.ConvertTimeToGems(_buildingState.TimeLeft).ToString());
            }
        }

        #endregion

        #region Protected Methods

        protected override void HandleSetup()
        {
            // If no building is found for the owner id, nothing is shown and both data fields stay
            // null.
            _buildingStateData = _levelInstanceService.GetBuilding(ItemData.OwnerId, true);
            if (_buildingStateData != null)
            {
                _buildingConfigData = _config.GetBuilding(_buildingStateData.BuildingId);
                if (_buildingConfigData != null)
                {                    
                    UIUtils.SetSprite(_icon, _buildingConfigData.IconPath);
                    // Only reached when both lookups succeed, which is the precondition
                    // HandleItemUpdated checks first.
                    HandleItemUpdated();
                }                
            }
        }

        #endregion

        #region Public Methods

        public override void HandleItemUpdated()
        {
            if (_buildingStateData == null || _buildingConfigData == null)
            {
                return;
            }

            if (_activityFeedManager == null)
            {
                return;
            }

            // The interpolator comes from the feed manager by owner id, not from
            // _buildingStateData. It is stored so LateUpdate can read it every frame.
            _buildingState = _activityFeedManager.GetBuildingStateInterpolator(ItemData.OwnerId);
            if (_buildingState == null)
            {
                return;
            }

            // Production is shown while operating and also once production has completed, so a
            // finished batch still shows its produced item.
            bool showProducition = _buildingState.StateId == BuildingStateIdentifier.OPERATING || _buildingState.StateId == BuildingStateIdentifier.PRODUCTION_COMPLETED;
            GameObjectUtils.SetGameObjectActive(_productionIndicator, showProducition);
            // If the CURRENT_PRODUCTION info is missing, the indicator stays active with whatever
            // data it had. If the id has no production config, the indicator is hidden.
            if (showProducition && _productionIndicator != null)
            {
                long productionId;
                if (_buildingStateData.GetStateInfo(StateInfoIdentifier.CURRENT_PRODUCTION, out productionId))
                {
                    ProductionConfigData productionData = _config.GetProductionData((int)productionId);
                    GameObjectUtils.SetGameObjectActive(_productionIndicator, productionData != null);
                    if (productionData != null)
                    {
                        _productionIndicator.SetData(productionData.ProducedItem);
                    }
                }
            }

            // Timed states get a live bar. Every other state shows the full-bar group instead, so
            // exactly one of the two is active.
            bool showProgressBar = _buildingState.StateId == BuildingStateIdentifier.OPERATING
                                    || _buildingState.StateId == BuildingStateIdentifier.UNDER_CONSTRUCTION
                                    || _buildingState.StateId == BuildingStateIdentifier.UPGRADING;
            GameObjectUtils.SetGameObjectActive(_progressBarItem, showProgressBar);
            GameObjectUtils.SetGameObjectActive(_fullProgressBarGroup, !showProgressBar);

            BuildingStateDescription description;
            // A state with no configured description leaves the label's previous text unchanged.
            if (_stateDescriptionLookup.TryGetValue(_buildingState.StateId, out description))
            {
                UIUtils.SetText(_buildingStateLabel, description.Label);
            }
        }

        public override void HandleItemCached()
        {
            _buildingStateData = null;
            _buildingConfigData = null;
        }

        #endregion

        #region Private Nested Classes

        /// <summary>
        /// Serializable so Unity can show and save the entries in the inspector array.
        /// </summary>
        [Serializable]
        private class BuildingStateDescription
        {
            public BuildingStateIdentifier State;
            public string Label;
        }

        #endregion
    }
}
