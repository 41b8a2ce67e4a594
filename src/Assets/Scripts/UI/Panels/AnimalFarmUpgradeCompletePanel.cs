/*
 * Adds the accepted animal's name and icon to the upgrade-complete panel once the base has filled
 * in the building. If the building is not an animal farm, or its animal item is not found in the
 * config, those two elements keep whatever they showed before.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
    public class AnimalFarmUpgradeCompletePanel : ProductionBuildingUpgradeCompletePanel
    {
        [SerializeField]
        private TextMeshProUGUI _animalNameLabel;
        [SerializeField]
        private Image _animalIcon;

        public override void SetBuildingInfo(ProductionBuilding building)
        {
            base.SetBuildingInfo(building);

            AnimalFarmBuilding afb = _currentBuilding as AnimalFarmBuilding;
            if (afb != null)
            {
                ItemConfigData item = _config.GetItem(afb.AcceptedAnimalItem);
                if (item != null)
                {
                    _animalNameLabel.SetText(item.Name);
                    _animalIcon.SetSprite(item.IconPath);
                }
            }
        }
    }
}
