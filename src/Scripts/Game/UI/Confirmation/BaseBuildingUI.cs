/*
 * Base floating panel shown over a selected building. Open records the building, clears old button
 * actions, positions the panel at the building's canvas point and activates it, then calls the
 * overridable OnOpen. It deactivates again if OnOpen returns false, and plays the open animation
 * otherwise. The base OnOpen requires config and state data, fills the name and level labels, and
 * wires the info button to the info popup. When a next level exists, it also wires the upgrade
 * button to the upgrade popup, both shown through the building UI manager.
 */
using DraroZo.Avatar.Buildings;
using DraroZo.Avatar.Configs;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI {
    public class BaseBuildingUI : BaseFloatingUIItem {
        private static readonly LanroraLogger _logger = new LanroraLogger(typeof(BaseBuildingUI));

        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private TextMeshProUGUI _buildingNameLabel = null;
        [SerializeField]
        private TextMeshProUGUI _buildingLevelLabel = null;
        [SerializeField]
        private Button _showBuildingInfoButton = null;
        [SerializeField]
        private Button _upgradeBuildingButton = null;
        [SerializeField]
        private BuildingPopupIdentifier _upgradePopupIdentifier = BuildingPopupIdentifier.UPGRADE_PRODUCTION;
        [SerializeField]
        private Vector3 _offset;

        /// <summary>
        /// Set on every Open, even one that fails its checks. Close clears it only after OnClose
        /// runs, so subclasses can still read it there.
        /// </summary>
        protected BaseBuilding _currentBuilding;
        
        /// <summary>
        /// Lower bound that SetScale applies; subclasses may override it.
        /// </summary>
        protected virtual float _minimumFloatingUIScale {
            get { return 1.0f; }
        }

        public override Vector3 Offset {
            get { return _offset; }
            // Writes are ignored; the offset always comes from the serialized field.
            protected set {}
        }

        #region Public Methods

        public void Open(BaseBuilding building) {
            _currentBuilding = building;
            // Cleared before the null checks so a failed open cannot leave buttons acting on a
            // previous building.
            _showBuildingInfoButton.RemoveAllActions();
            _upgradeBuildingButton.RemoveAllActions();

            if (_buildingUIManager == null) {
                _logger.Error("Congratulations, now do you mind telling me how did you open Building UI without access to Building UI Manager???");
                return;
            }

            if (building == null) {
                _logger.Error("Attempted to Setup Building Info with a null building");
                return;
            }
            
            Setup(building.BuildingCanvasPoint, false);
            gameObject.SetGameObjectActive(true);
            if (OnOpen(building)) {
                _animator.SetTrigger("Open");
                _animator.UpdateAnimator();
            }
            else {
                gameObject.SetGameObjectActive(false);
            }
        }

        protected virtual bool OnOpen(BaseBuilding building) {
            if (building.ConfigData == null) {
                _logger.ErrorFormat("No Config data found for building {0} (UID {1})", building.BuildingId, building.UniqueId);
                return false;
            }
            if (building.StateData == null) {
                _logger.ErrorFormat("No State data found for building {0} (UID {1})", building.BuildingId, building.UniqueId);
                return false;
            }
            
            // Looks up the level after the current one, for example level 2 queries level 3. A
            // null result hides the upgrade button below.
            var nextLevel = building.ConfigData.GetLevel(building.StateData.Level + 1);
            if (nextLevel != null) {
                // Object args are config then state, which is the order BaseUpgradeBuildingPopup
                // reads them in. The callback upgrades the building and closes the current popup
                // only on success.
                var upgradeArgs = new PopupArgs();
                upgradeArgs.ObjectArgs.Add(building.ConfigData);
                upgradeArgs.ObjectArgs.Add(building.StateData);
                upgradeArgs.CallbackArgs.Add(() => {
                    if (_buildingActionHandler != null) {
                        _buildingActionHandler.UpgradeBuilding(building, false, (successful) => {
                            if (successful) {
                                _buildingUIManager.CloseCurrentPopup();
                            }
                        });
                    }
                });
                _upgradeBuildingButton.AddAction(() => _buildingUIManager.ShowBuildingPopup(_upgradePopupIdentifier, upgradeArgs, false));   
            }
            _upgradeBuildingButton.gameObject.SetGameObjectActive(nextLevel != null);
            
            _buildingNameLabel.SetText(building.ConfigData.Name);
            _buildingLevelLabel.SetText(building.StateData.Level.ToString());

            var infoArgs = new PopupArgs();
            infoArgs.StringArgs.Add(building.ConfigData.Name);
            infoArgs.StringArgs.Add(building.ConfigData.Description);
            _showBuildingInfoButton.AddAction(() => _buildingUIManager.ShowBuildingPopup(BuildingPopupIdentifier.INFO, infoArgs, false));
            return true;
        }

        public void Close() {
            gameObject.SetGameObjectActive(false);
            OnClose();
            _currentBuilding = null;
        }

        protected virtual void OnClose() {}

        /// <summary>
        /// Clamps from below, so a requested scale of 0.6 with the default minimum becomes 1.0.
        /// </summary>
        public override void SetScale(float newScale) {
            base.SetScale(Mathf.Max(_minimumFloatingUIScale, newScale));
        }

        #endregion
    }
}
