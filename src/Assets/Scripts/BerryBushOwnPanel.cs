/*
 * Shows a berry bush owner's panel in one of two views: a growing view with a progress bar, or a
 * harvest view with a button. SetBuildingInfo stores the bush and subscribes to the building's
 * progress event. Each progress update fills the bar, writes the time left and picks the view by
 * whether progress has reached 1. The harvest button raises the static BerryBushHarvested event
 * with the stored bush. Close unsubscribes from progress and drops the bush reference.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
    public class BerryBushOwnPanel : BaseProductionBuildingPanel
    {
        [Header("Header text labels")]
        [SerializeField]
        private TextMeshProUGUI _headerLabel = null;
        [SerializeField]
        private string _operatingHeader = "The berries are growing";
        [SerializeField]
        private string _operatingSubheader = "Invite a friend to water your berry bush and speed up gardening!";
        [SerializeField]
        private string _collectionHeader = "Berries are ready to be harvested!";
        /// <summary>
        /// Empty by default, so the harvest view shows a blank subheader unless this is set in the
        /// inspector.
        /// </summary>
        [SerializeField]
        private string _collectionSubheader = string.Empty;
        [SerializeField]
        private TextMeshProUGUI _subheaderLabel = null;

        [Header("Progress bar")]
        [SerializeField]
        private GameObject _progressBarGroup = null;
        [SerializeField]
        private TextMeshProUGUI _timeRemainingLabel = null;
        [SerializeField]
        private Image _progressBar = null;
        [Header("Harvest button")]

        [SerializeField]
        private Button _harvestBerryBushButton = null;

        /// <summary>
        /// Taken from the building in SetBuildingInfo; null if that building lacks a
        /// BerryBushBuilding component, and harvest handlers would then receive null.
        /// </summary>
        private BerryBushBuilding _berryBush = null;

        public delegate void BerryBushEventHandler(BerryBushBuilding bush);
        /// <summary>
        /// Static, so subscribers hear harvests from every panel instance and are not tied to one
        /// panel's lifetime.
        /// </summary>
        public static event BerryBushEventHandler BerryBushHarvested;

        public override void Setup()
        {
            // Clearing first keeps repeated Setup calls from stacking HarvestBerryBush on the
            // button.
            _harvestBerryBushButton.RemoveAllActions();
            _harvestBerryBushButton.AddAction(HarvestBerryBush);
            base.Setup();
        }

        public override void Close()
        {
            if (bar != null)
            {
                // Detaching the progress handler keeps a closed panel from redrawing on later
                // updates.
                bar.BuildingProgressUpdate -= OnBuildingProgressUpdate;
            }

            base.Close();

            if(_berryBush != null)
            {
                _berryBush = null;
            }
        }

        public void ShowOperatingState()
        {
            _headerLabel.SetText(_operatingHeader);
            _subheaderLabel.SetText(_operatingSubheader);
            _progressBarGroup.SetGameObjectActive(true);
            _harvestBerryBushButton.SetGameObjectActive(false);
        }

        public void ShowCollectionState()
        {
            _headerLabel.SetText(_collectionHeader);
            _subheaderLabel.SetText(_collectionSubheader);
            _progressBarGroup.SetGameObjectActive(false);
            _harvestBerryBushButton.SetGameObjectActive(true);
        }

        public override void SetBuildingInfo(ProductionBuilding building)
        {
            base.SetBuildingInfo(building);
            _berryBush = building.GetComponent<BerryBushBuilding>();
            // Every call adds a handler, so each call here needs a matching removal on close.
            building.BuildingProgressUpdate += OnBuildingProgressUpdate;
        }

        private void HarvestBerryBush()
        {
            // Without this check, raising the event with no subscribers would throw.
            if (BerryBushHarvested != null)
            {
                BerryBushHarvested(_berryBush);
            }
        }

        /// <summary>
        /// Empty override, so collecting products changes nothing on this panel; harvesting goes
        /// through the button event instead.
        /// </summary>
        protected override void OnProductsCollected()
        {
            //Do nothing for Berry Bushes when products are collected
        }

        private void OnBuildingProgressUpdate(float productionProgress, TimeSpan timeElapsed, TimeSpan timeRemaining)
        {
            _timeRemainingLabel.SetGameObjectActive(true);
            _progressBar.SetFill(productionProgress);
            _timeRemainingLabel.SetText(string.Format("{0} Left", UIUtils.GetTimeStringFromTimeSpan(timeRemaining, false)));
            // The view is reapplied on every update: progress 0.4 keeps the growing view, while
            // 1.0 or above switches to the harvest view.
            if(productionProgress >= 1f)
            {
                ShowCollectionState();
            }
            else
            {
                ShowOperatingState();
            }
        }
    }
}
