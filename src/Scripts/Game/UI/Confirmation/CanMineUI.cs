/*
 * Progress panel for the can mine that replaces the base progress label with an estimated produced
 * amount. Progress 0.4 of a 10-item batch shows "4/10", rounded to the nearest whole item.
 */
using DraroZo.Avatar.Buildings;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;

namespace DraroZo.Avatar.UI {
    public class CanMineUI : InProgressBuildingUI {
        protected override void UpdateUI(float currentProgress, System.TimeSpan timeRemaining) {
            base.UpdateUI(currentProgress, timeRemaining);
            var canMine = _currentBuilding as CanMineBuilding;
            if (canMine != null) {
                _progressBarLabel.SetText(string.Format("{0}/{1}", Mathf.RoundToInt(Mathf.Lerp(0, canMine.CurrentProductData.ProducedItemAmount, currentProgress)), canMine.CurrentProductData.ProducedItemAmount));
            }
        }
    }
}
