/*
 * Upgrade popup for the can inventory that adds storage figures to the base upgrade view. After
 * the base Setup succeeds, it reads item capacity from the current and next levels and shows the
 * current value plus the increase, so 50 and 80 give "+30".
 */
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;

namespace DraroZo.Avatar.UI {
    public class CanInventoryUpgradePopup : BaseUpgradeBuildingPopup {
        [SerializeField]
        private TextMeshProUGUI _currentStorageAmountLabel = null;
        [SerializeField]
        private TextMeshProUGUI _storageAmountIncreaseLabel = null;
        [SerializeField]
        private string _storageAmountIncreaseFormat = "+{0}";

        protected override bool Setup(PopupArgs args) {
            if (!base.Setup(args)) {
                return false;
            }

            float currentCapacity;
            // If either level lacks the capacity stat, the whole setup fails and the popup stays
            // hidden.
            if (!_currentLevelData.GetStat(BuildingStatIdentifier.ITEM_CAPACITY, out currentCapacity)) {
                return false;
            }

            float nextCapacity;
            if (!_nextLevelData.GetStat(BuildingStatIdentifier.ITEM_CAPACITY, out nextCapacity)) {
                return false;
            }

            _currentStorageAmountLabel.SetText(string.Format("{0}", currentCapacity));
            _storageAmountIncreaseLabel.SetText(string.Format(_storageAmountIncreaseFormat, nextCapacity - currentCapacity));
            
            return true;
        }
    }
}
