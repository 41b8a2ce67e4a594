/*
 * Friend-side panel for a berry bush. SetBuildingInfo stores the bush and subscribes to the
 * building's progress event. The progress handler switches the labels and the water button between
 * an operating state and a collection state. Clicking the button raises the static
 * BerryBushWatered event with the bush and the viewing player's profile. Close detaches the
 * handler from bar before running the base close and dropping the bush.
 */
using System;
using DraroZo.Avatar.MapElements.Buildings;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    public class BerryBushFriendPanel : BaseProductionBuildingPanel
    {
        [SerializeField, Header("Header text labels")]
        private TextMeshProUGUI _headerLabel;
        [SerializeField] private TextMeshProUGUI _subheaderLabel;

        [SerializeField, Header("Water button")]
        private TextMeshProUGUI _happinessPointLabel;
        [SerializeField] private Button _waterBerryBushButton;

        private BerryBushBuilding _berryBush;

        [SerializeField, Header("Header text labels")]
        private string _operatingHeader = "Water {0} berry bush";
        [SerializeField] private string _operatingSubheader = "Help a friend out! Water this bush to help it grow again!";
        [SerializeField] private string _collectionHeader = "Berry bush revived!";
        [SerializeField] private string _collectionSubheader = "Your friend can now collect a fresh batch of delicious berries.";

        public static event BerryBushFriendEventHandler BerryBushWatered;

        private void Awake()
        {
        }

        public override void Setup()
        {
            // Existing actions are removed before WaterBush is added, so repeated Setup calls
            // leave one click handler.
            _waterBerryBushButton.RemoveAllActions();
            _waterBerryBushButton.AddAction(WaterBush);

            base.Setup();
        }

        public override void Close()
        {
            // bar may be unset, so the handler is only removed when it exists.
            if (bar != null)
            {
                bar.BuildingProgressUpdate -= OnBuildingProgressUpdate;
            }

            base.Close();

            if (_berryBush != null)
            {
                _berryBush = null;                
            }
        }

        private void WaterBush()
        {
            // The event fires only when the data service exists and there are subscribers;
            // otherwise a click does nothing.
            if (_playerDataService != null && BerryBushWatered != null)
            {
                BerryBushWatered(_berryBush, _playerDataService.Profile);
            }
        }

        public void ShowOperatingState()
        {
            if (_levelInstanceService != null && _levelInstanceService.OwnerProfile != null)
            {
                UIUtils.SetText(_headerLabel, string.Format(_operatingHeader, _levelInstanceService.OwnerProfile.Name + "'s"));
            }
            else
            {
                UIUtils.SetText(_headerLabel, string.Format(_operatingHeader, string.Empty));
            }
            
            UIUtils.SetText(_subheaderLabel, _operatingSubheader);

            _waterBerryBushButton.SetInteractable(true);
        }

        public void ShowCollectionState()
        {
            UIUtils.SetText(_headerLabel, _collectionHeader);
            UIUtils.SetText(_subheaderLabel, _collectionSubheader);
            _waterBerryBushButton.SetInteractable(false);
        }

        public override void SetBuildingInfo(ProductionBuilding building)
        {
            base.SetBuildingInfo(building);
            // GetComponent yields null when the building lacks a BerryBushBuilding, and WaterBush
            // would then pass null.
            _berryBush = building.GetComponent<BerryBushBuilding>();
            building.BuildingProgressUpdate += OnBuildingProgressUpdate;
        }

        protected override void OnProductsCollected()
        {
        }

        private void OnBuildingProgressUpdate(float productionProgress, TimeSpan timeElapsed, TimeSpan timeRemaining)
        {
            // Progress 1.0 or more means production is done: 0.75 shows the operating state, 1.0
            // the collection state.
            if (productionProgress >= 1.0f)
            {
                ShowCollectionState();
            }
            else
            {
                ShowOperatingState();
            }
        }

        #region Data Structs
        public delegate void BerryBushFriendEventHandler(BerryBushBuilding bush, PlayerProfile friend);
        #endregion
    }
}
