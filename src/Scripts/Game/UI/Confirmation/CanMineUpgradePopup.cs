/*
 * Upgrade popup for the can mine that adds per-batch output and hourly rate comparisons to the
 * base upgrade view. Each level stores a production type as a float stat, which is cast to int to
 * look up production data. Any missing stat or data fails setup.
 */
using DraroZo.Avatar.Configs;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;


namespace DraroZo.Avatar.UI {
    public class CanMineUpgradePopup : BaseUpgradeBuildingPopup {
        [SerializeField]
        private TextMeshProUGUI _currentStorageAmountLabel = null;
        [SerializeField]
        private TextMeshProUGUI _storageAmountIncreaseLabel = null;
        [SerializeField]
        private TextMeshProUGUI _currentRateLabel = null;
        [SerializeField]
        private TextMeshProUGUI _rateIncreaseLabel = null;
        [SerializeField]
        private string _storageAmountIncreaseFormat = "+{0}";
        [SerializeField]
        private string _currentRateFormat = "{0:0}/h";
        [SerializeField]
        private string _rateIncreaseFormat = "+{0:0}/h";

        protected override bool Setup(PopupArgs args) {
            if (!base.Setup(args)) {
                return false;
            }

            float currentProductionTypeStat;
            if (!_currentLevelData.GetStat(BuildingStatIdentifier.PRODUCTION_TYPE, out currentProductionTypeStat)) {
                return false;
            }
            
            float nextProductionTypeStat;
            if (!_nextLevelData.GetStat(BuildingStatIdentifier.PRODUCTION_TYPE, out nextProductionTypeStat)) {
                return false;
            }

            var currentData = _config.GetProductionData((int)currentProductionTypeStat);
            if (currentData == null) {
                return false;
            }
            
            var nextData = _config.GetProductionData((int)nextProductionTypeStat);
            if (nextData == null) {
                return false;
            }

            _currentStorageAmountLabel.SetText(currentData.ProducedItem.Value.ToString());
            _storageAmountIncreaseLabel.SetText(string.Format(_storageAmountIncreaseFormat, nextData.ProducedItem.Value - currentData.ProducedItem.Value));

            // Items per hour: production time is divided by 3600 to get hours, so 10 items every
            // 1800 seconds gives 10 / 0.5 = 20.
            var currentRateProductionQuantity = currentData.ProducedItem.Value / (currentData.ProductionTime / 3600f);
            var nextRateProductionQuantity = nextData.ProducedItem.Value / (nextData.ProductionTime / 3600f);

            _currentRateLabel.SetText(string.Format(_currentRateFormat, currentRateProductionQuantity));
            // The difference of the two rates, shown with no decimals by the default format, so
            // going from 20/h to 30/h shows "+10/h".
            _rateIncreaseLabel.SetText(string.Format(_rateIncreaseFormat, nextRateProductionQuantity - currentRateProductionQuantity));
            
            return true;
        }
    }
}
