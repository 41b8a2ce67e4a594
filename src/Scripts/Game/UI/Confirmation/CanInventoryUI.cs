/*
 * Panel for the can inventory building. After the base checks, it reads the current level's item
 * capacity and shows the player's can count against it. A partly filled bar is shown while below
 * capacity, and a permanently full bar at or above it.
 */
using DraroZo.Avatar.Buildings;
using DraroZo.Avatar.Configs;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI {
    public class CanInventoryUI : BaseBuildingUI {
        private static readonly LanroraLogger _logger = new LanroraLogger(typeof(CanInventoryUI));

        [SerializeField]
        private Slider _progressBarNotFull = null;
        [SerializeField]
        private Slider _progressBarFull = null;
        [SerializeField]
        protected TextMeshProUGUI _progressBarLabel = null;

        protected override bool OnOpen(BaseBuilding building) {
            if (!base.OnOpen(building)) {
                return false;
            }

            float currentCapacity;
            var currentLevelData = building.ConfigData.GetLevel(building.StateData.Level);
            if (currentLevelData == null || !currentLevelData.GetStat(BuildingStatIdentifier.ITEM_CAPACITY, out currentCapacity)) {
                _logger.Error("Unable to get Current Capacity");
                return false;
            }
            
            if (_playerDataService == null) {
                _logger.Error("Unable to access Player Data");
                return false;
            }

            var currentCanCount = _playerDataService.GetItemCount(ItemIdentifier.CAN);
            // Float division: 30 cans with capacity 50 gives 0.6. A count above capacity gives a
            // value over 1, which is clamped for the bar, while the label still shows the raw
            // count, such as "60/50".
            var fill = currentCanCount / currentCapacity;
            _progressBarNotFull.SetFill(Mathf.Clamp01(fill));
            _progressBarLabel.SetText(string.Format("{0}/{1}", currentCanCount, Mathf.RoundToInt(currentCapacity)));
            _progressBarFull.SetFill(1f);

            _progressBarNotFull.gameObject.SetGameObjectActive(currentCanCount < currentCapacity);
            _progressBarFull.gameObject.SetGameObjectActive(currentCanCount >= currentCapacity);
            
            return true;
        }
    }
}
