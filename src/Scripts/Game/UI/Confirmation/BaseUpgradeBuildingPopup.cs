/*
 * Upgrade confirmation popup. It reads building config and state from the first two object
 * arguments, resolves the current and next level data, and shows both level numbers, the required
 * player level, the construction time and one icon per required item. The upgrade button is shown
 * only when the player's level meets the requirement, and it invokes every non-null callback
 * argument. Required-item widgets are instantiated on demand and cached so later setups reuse
 * them, hiding any surplus. Subclasses call this Setup first and then read the protected level
 * fields to add their own stats.
 */
using System;
using System.Collections.Generic;
using DraroZo.Avatar.Configs;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DraroZo.Avatar.UI {
    public class BaseUpgradeBuildingPopup : BaseBuildingPopup {
        private static readonly LanroraLogger _logger = new LanroraLogger(typeof(BaseUpgradeBuildingPopup));
        
        [SerializeField]
        private TextMeshProUGUI _currentLevelLabel = null;
        [SerializeField]
        private TextMeshProUGUI _nextLevelLabel = null;
        [SerializeField]
        private IconWithText _requiredItemPrefab = null;
        [SerializeField]
        private Transform _requiredItemParent = null;
        [SerializeField]
        private TextMeshProUGUI _upgradeTimeLabel = null;
        [SerializeField]
        private Button _upgradeButton = null;
        [SerializeField]
        private TextMeshProUGUI _playerLevelLabel = null;
        [SerializeField]
        private GameObject _playerLevelGroup = null;
        
        /// <summary>
        /// Pooled item widgets. Entries past the last one used are hidden rather than destroyed.
        /// </summary>
        private List<IconWithText> _cachedRequiredItems;
        
        /// <summary>
        /// Set by Setup, and read by subclasses only after base.Setup returned true, since a failed
        /// setup may leave them stale or null.
        /// </summary>
        protected BuildingConfigData _buildingConfigData;
        protected BuildingLevelConfigData _currentLevelData;
        protected BuildingLevelConfigData _nextLevelData;

        #region Abstract Methods

        protected override bool Setup(PopupArgs args) {
            // Cleared first so that even a rejected setup leaves no upgrade action from an earlier
            // popup.
            _upgradeButton.RemoveAllActions();
            
            if (_config == null) {
                _logger.Error("Unable to access Game Config");
                return false;
            }

            if (_playerDataService == null) {
                _logger.Error("Unable to access Player Data");
                return false;
            }

            if (args.ObjectArgs.Count < 2 || args.CallbackArgs.Count == 0) {
                _logger.Error("Invalid Popup Args");
                return false;
            }
            
            _buildingConfigData = args.ObjectArgs[0] as BuildingConfigData;
            if (_buildingConfigData == null) {
                _logger.Error("Missing Building Config Data");
                return false;
            }
            
            var buildingStateData = args.ObjectArgs[1] as BuildingStateData;
            if (buildingStateData == null) {
                _logger.Error("Missing Building State Data");
                return false;
            }
            
            _currentLevelData = _buildingConfigData.GetLevel(buildingStateData.Level);
            _nextLevelData = _buildingConfigData.GetLevel(buildingStateData.Level + 1);

            if (_currentLevelData == null) {
                _logger.Error("No Current Level Data available");
                return false;
            }

            // Without a next level there is nothing to upgrade to, so this is logged as a warning
            // and the popup stays hidden.
            if (_nextLevelData == null) {
                _logger.Warn("No Next Level Data available, building maxed out?");
                return false;
            }

            if (_nextLevelData.RequiredItems == null || _nextLevelData.RequiredItems.Count == 0) {
                _logger.ErrorFormat("Building {0} is missing required items for level {1}", _buildingConfigData.Id, _nextLevelData.Level);
                return false;
            }

            _currentLevelLabel.SetText(_currentLevelData.Level.ToString());
            _nextLevelLabel.SetText(_nextLevelData.Level.ToString());

            _playerLevelLabel.SetText(_nextLevelData.RequiredLevel.ToString());
            // The two objects are mutually exclusive. With player level 4 and required level 5,
            // the requirement group shows and the upgrade button hides; at level 5 or above it is
            // the reverse.
            _playerLevelGroup.SetGameObjectActive(_playerDataService.PlayerLevel < _nextLevelData.RequiredLevel);
            _upgradeButton.gameObject.SetGameObjectActive(_playerDataService.PlayerLevel >= _nextLevelData.RequiredLevel);
            
            if (_cachedRequiredItems == null) {
                _cachedRequiredItems = new List<IconWithText>();
            }

            if (_requiredItemPrefab == null || _requiredItemParent == null) {
                _logger.Error("Missing references to level requirements");
                return false;
            }

            float constructionTimeInSeconds;
            if (!_nextLevelData.GetStat(BuildingStatIdentifier.CONSTRUCTION_TIME, out constructionTimeInSeconds)) {
                return false;
            }
            // Seconds are truncated to a whole number, so 90.7 becomes 90, before formatting as a
            // time span.
            _upgradeTimeLabel.SetText(UIUtils.GetTimeStringFromTimeSpan(new TimeSpan(0, 0, (int)constructionTimeInSeconds), true));
            
            // itemIndex counts only the items actually shown, so requirements with no item data
            // leave no gap in the widget list.
            var itemIndex = 0;
            for (var i = 0; i < _nextLevelData.RequiredItems.Count; i++) {
                var itemData = _config.GetItem(_nextLevelData.RequiredItems[i].Id);
                if (itemData == null) {
                    continue;
                }
                IconWithText item;
                // Reuses the cached widget at this position when one exists; otherwise it
                // instantiates one under the requirement parent and caches it.
                if (itemIndex < _cachedRequiredItems.Count) {
                    item = _cachedRequiredItems[itemIndex];
                }
                else {
                    item = Object.Instantiate(_requiredItemPrefab);
                    if (item != null) {
                        item.SetParent(_requiredItemParent, false);
                        _cachedRequiredItems.Add(item);
                    }
                }
                item.gameObject.SetGameObjectActive(true);
                item.SetTextAndIcon(itemData.IconPath, _nextLevelData.RequiredItems[i].Value.ToString());
                itemIndex++;
            }

            // Hides leftover widgets; for example, with three cached and two requirements shown,
            // the third is hidden.
            for (; itemIndex < _cachedRequiredItems.Count; itemIndex++) {
                _cachedRequiredItems[itemIndex].gameObject.SetGameObjectActive(false);
            }
            
            // The lambda captures args, so the callbacks that run are those passed to the most
            // recent successful setup.
            _upgradeButton.AddAction(() => {
                for (var i = 0; i < args.CallbackArgs.Count; i++) {
                    if (args.CallbackArgs[i] != null) {
                        args.CallbackArgs[i]();
                    }
                }
            });
            return true;
        }

        #endregion
    }
}
