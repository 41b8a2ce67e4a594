/*
 * Building panel that shows an info item for the selected building and wires a button that opens
 * the building info panel for it. It covers itself with an interaction blocker while a
 * drag-and-drop ghost is active. The info item can be assigned in the scene or created from a
 * prefab on first use, and is reused after that.
 */
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    public class BaseBuildingPanel : BuildingRepositionPanel, IBuildingPanel
    {
        [SerializeField]
        [Header("Building Info")]
        private Transform _buildingInfoParent;
        [SerializeField]
        private BuildingInfoItem _buildingInfoPrefab;

        [SerializeField]
        private Button _showBuildingInfoButton;
        
        [SerializeField]
        private BuildingInfoItem _buildingInfoItem;

        [SerializeField]
        protected GameObject _interactionBlockGroup;

        [SerializeField]
        private bool _showDestroyButton = true;

        public BuildingIdentifier TargetBuildingId { get; protected set; }
        
        public override void Setup()
        {
            base.Setup();

            _interactionBlockGroup.SetGameObjectActive(false);
        }

        public virtual void SetBuildingInfo(BaseBuilding building)
        {
            // Old listeners are removed first so that repeated calls do not stack click actions; a
            // null building leaves the button with none and keeps the previous target id.
            _showBuildingInfoButton.RemoveAllActions();

            if (building != null)
            {
                TargetBuildingId = (BuildingIdentifier)building.BuildingId;

                SetupBuildingInfoItem(building);

                // The closure captures the building, so its id is read when the button is clicked
                // rather than now.
                _showBuildingInfoButton.AddAction(() => { ShowBuildingInfo(building.BuildingId); });
            }

            _buildingInfoItem.SetGameObjectActive(true);
        }

        protected void SetCustomBuildingName(string customName)
        {
            if (_buildingInfoItem != null)
            {
                _buildingInfoItem.SetBuildingName(customName);
            }
        }

        private void SetupBuildingInfoItem(BaseBuilding building)
        {
            if (_buildingInfoItem == null)
            {
                if (_buildingInfoPrefab == null)
                {
                    return;
                }

                // Created only when no item is assigned and a prefab exists, then parented without
                // keeping its world position and anchored at zero.
                _buildingInfoItem = Instantiate(_buildingInfoPrefab);
                if (_buildingInfoItem == null)
                {
                    return;
                }

                _buildingInfoItem.SetParent(_buildingInfoParent, false);
                RectTransform buildingInfoRect = _buildingInfoItem.transform as RectTransform;
                if (buildingInfoRect != null)
                {
                    buildingInfoRect.anchoredPosition = Vector2.zero;
                }
            }

            _buildingInfoItem.SetBuildingInfo(building, _showDestroyButton);
        }

        private void ShowBuildingInfo(int buildingId)
        {
            if (_panelManager == null)
            {
                return;
            }

            _panelManager.ShowInfoPanel(PanelViewIdentifier.BUILDING_INFO, buildingId);
        }

        protected override void HandleGhostStateChange(DragAndDropGhostStateIdentifier oldState, DragAndDropGhostStateIdentifier newState)
        {
            base.HandleGhostStateChange(oldState, newState);
            // The blocker stays up for every ghost state other than UNINITIALIZED_GHOST and is
            // hidden again when that state returns.
            _interactionBlockGroup.SetGameObjectActive(newState != DragAndDropGhostStateIdentifier.UNINITIALIZED_GHOST);
        }
    }
}
