/*
 * Grants and displays the refund for a destroyed building. The first required item of the
 * building's first level is refunded at the global refund factor and credited to the player. The
 * refund is animated toward the coin label, and the collect button is wired to return to the
 * default panel.
 */
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    public class BuildingDestroyedPanel : BasePanel
    {
        [SerializeField]
        private Image _refundedItemIcon = null;
        [SerializeField]
        private TextMeshProUGUI _refundedItemAmount = null;
        [SerializeField]
        private Button _collectButton = null;

        public void ShowRefundInfo(BuildingLevelConfigData firstLevelConfigData, Vector3 buildingPosition)
        {
            // Cleared before any early return, so a failed call leaves the button with no action
            // rather than one from an earlier building.
            _collectButton.RemoveAllActions();

            if (firstLevelConfigData == null || firstLevelConfigData.RequiredItems == null || firstLevelConfigData.RequiredItems.Count == 0 || _config == null || _config.GlobalConfig == null || _playerDataService == null || _panelManager == null)
            {
                return;
            }

            // Only the first required item is refunded; further entries in RequiredItems are
            // ignored.
            ItemConfigData requiredItemData = _config.GetItem(firstLevelConfigData.RequiredItems[0].Id);

            if (requiredItemData == null)
            {
                return;
            }

            _refundedItemIcon.SetSprite(requiredItemData.IconPath);
            // The cast truncates toward zero. A cost of 150 with factor 0.5 gives 75, while 5 with
            // factor 0.25 gives 1 (1.25 truncated).
            int refundAmount = (int)(firstLevelConfigData.RequiredItems[0].Value * _config.GlobalConfig.BuildingDestructionRefundFactor);
            _refundedItemAmount.SetText(refundAmount.ToString());
            // The item is credited when the info is shown, not when Collect is pressed; the button
            // only navigates.
            _playerDataService.AddItem(requiredItemData.Id, refundAmount, true);

            if(_uifxManager != null)
            {
                _uifxManager.InitiateItemFlyFX(buildingPosition, new ItemTuple { Id = requiredItemData.Id, Value = refundAmount }, ItemFlyTargetIdentifier.COIN_LABEL, true);
            }

            _collectButton.AddAction(() =>
            {
                _panelManager.ShowDefaultPanel(true, true);
            });
        }
    }
}
