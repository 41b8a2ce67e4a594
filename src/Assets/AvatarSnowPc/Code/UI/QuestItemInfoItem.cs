/*
 * Fills a quest info card with the required item's name and icon, the producing building's name
 * and icon, and the required building level.
 */
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace DraroZo.Avatar.UI
{
    public class QuestItemInfoItem :  AvatarMonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _requiredItemNameLabel;
        [SerializeField] private Image _requiredItemIcon;
        [SerializeField] private TextMeshProUGUI _producingBuildingNameLabel;
        [SerializeField] private Image _producingBuildingIcon;
        [SerializeField] private TextMeshProUGUI _requiredBuildingLevelLabel;

        /// <summary>
        /// The level is shown as a plain integer string, for example 4 reads "4", with no prefix or
        /// format string.
        /// </summary>
        public void Setup(string itemName, string itemIconPath, string buildingName, string buildingIconPath, int requiredBuildingLevel)
        {
            _requiredItemNameLabel.SetText(itemName);
            _requiredItemIcon.SetSprite(itemIconPath);

            _producingBuildingNameLabel.SetText(buildingName);
            _producingBuildingIcon.SetSprite(buildingIconPath);
            _requiredBuildingLevelLabel.SetText(requiredBuildingLevel.ToString());
        }
    }
}
