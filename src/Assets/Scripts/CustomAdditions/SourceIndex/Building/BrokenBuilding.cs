/*
 * Models a building that begins broken and must be repaired, reusing the base building's
 * construction flow for the repair. The repair cost comes from the level data's required items,
 * and speed-ups while under construction are tagged as repairs. Each state change also shows or
 * hides the canvas timer.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;
using System.Collections.Generic;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Building that has to be repaired before it can be used.
    /// </summary>

    public class BrokenBuilding : BaseBuilding
    {

        /// <summary>
        /// The SyncVar attribute makes server-side changes propagate to clients; outside code reads
        /// it only through RepairId.
        /// </summary>
        [SyncVar] private int _repairId;
        [SerializeField] private BuildingStateIdentifier _initialRepairedBuildingState = BuildingStateIdentifier.IDLE;
        [SerializeField] private OnboardingQuestStageTuple _repairUnlockOnboardingRequirement = null;
        [SerializeField] private FeatureUnlockIdentifier _featureUnlockId;
        public static BuildingEventHandler BuildingRepairBegan;
        public static BuildingEventHandler BuildingRepairComplete;

        public int RepairId
        {
            get
            {
                return _repairId;
            }
        }

        /// <summary>
        /// Quick accessor for all items needed to repair building
        /// </summary>
        public List<ItemTuple> RequiredRepairItems
        {
            get
            {
                // Returns null rather than an empty list when no level data is set, so callers
                // must check for null.
                if (_levelData == null)
                {
                    return null;
                }

                return _levelData.RequiredItems;
            }
        }

        public OnboardingQuestStageTuple RepairUnlockOnboardingRequirement
        {
            get
            {
                return _repairUnlockOnboardingRequirement;
            }
        }

        public FeatureUnlockIdentifier FeatureUnlockId
        {
            get
            {
                return _featureUnlockId;
            }
        }

        protected override TransactionTarget _speedUpTransactionTargetWhenConstructing
        {
            get
            {
                return TransactionTarget.BUILDING_REPAIRING;
            }
        }

        /// <summary>
        /// Needs no extra setup, so isNewBuilding is ignored.
        /// </summary>
        protected override void HandleAdditionalInitialization(bool isNewBuilding)
        {
        }

        protected override void HandleBuildingStateChange(BuildingStateIdentifier oldState, BuildingStateIdentifier newState, TimeSpan timeElapsed)
        {
            // The base handling runs first. The timer then shows only in UNDER_CONSTRUCTION and is
            // hidden in every other state, and this step is skipped when there is no canvas.
            base.HandleBuildingStateChange(oldState, newState, timeElapsed);

            if (_buildingCanvas != null)
            {
                _buildingCanvas.ToggleTimer(newState == BuildingStateIdentifier.UNDER_CONSTRUCTION);
            }
        }
    }
}
