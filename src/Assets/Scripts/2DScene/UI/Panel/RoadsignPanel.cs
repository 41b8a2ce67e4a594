/*
 * Offers a single travel button on a road sign. Its label, target and visible group depend on
 * whether the player is currently in the common area. Awake creates one building info entry
 * labelled with the sign's name. Setup rewires the button each time it runs: from the common area
 * it sends the player home, and from anywhere else it sends them to the common area.
 */
using UnityEngine;
using UnityEngine.UI;
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;
using TMPro;

namespace DraroZo.Avatar
{
    public class RoadsignPanel : BasePanel
    {
        [SerializeField]
        [Header("Building Info")]
        private Transform                   _buildingInfoParent;

        [SerializeField]
        private BuildingInfoItem            _buildingInfoPrefab;

        [SerializeField]
        [Header("Groups")]
        private GameObject                  _goToCommonAreaGroup;

        [SerializeField]
        private GameObject                  _goToHomeGroup;

        [SerializeField]
        [Header("Button")]
        private Button                      _goToButton;

        [SerializeField]
        private TextMeshProUGUI             _goToButtonLabel;

        [SerializeField]
        private string                      _roadsignName               = "Roadsign";

        [SerializeField]
        private string                      _goToHomeButtonText         = "Return Home";

        [SerializeField]
        private string                      _goToCommonAreaText         = "Go To Common Area";
    
        private void Awake()
        {
            // Created once per panel instance in Awake rather than in Setup, so repeated showings
            // do not add more entries.
            BuildingInfoItem spawnedItem = Instantiate(_buildingInfoPrefab);
            if (spawnedItem != null)
            {
                GameObjectUtils.SetParent(spawnedItem, _buildingInfoParent, false);
                RectTransform t = spawnedItem.transform as RectTransform;
                if (t != null)
                {
                    // Resets the anchored position so the entry sits exactly at its parent's
                    // anchor.
                    t.anchoredPosition = Vector3.zero;
                }
                spawnedItem.SetBuildingInfo(_roadsignName, 0);
            }
        }

        public override void Setup()
        {
            base.Setup();

            // Actions are cleared first; without the level service the method returns here,
            // leaving the button with no action and the groups as they were.
            UIUtils.RemoveAllActions(_goToButton);
            if (_levelInstanceService == null)
            {
                return;
            }
            
            bool inCommon = (_levelInstanceService.CurrentInstanceType == InstanceType.COMMON);
            GameObjectUtils.SetGameObjectActive(_goToCommonAreaGroup, !inCommon);
            GameObjectUtils.SetGameObjectActive(_goToHomeGroup, inCommon);
            
            if (!inCommon)
            {
                UIUtils.SetText(_goToButtonLabel, _goToCommonAreaText);
                UIUtils.AddAction(_goToButton, _levelInstanceService.ChangeToCommonArea);
            }
            else
            {
                UIUtils.SetText(_goToButtonLabel, _goToHomeButtonText);
                UIUtils.AddAction(_goToButton, _levelInstanceService.ChangeToHomeInstance);
            }
        }
    }
}
