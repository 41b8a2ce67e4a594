/*
 * Shows an unlocked building by id: the icon from its config, and a label reading "New" for a
 * fresh unlock or "+amount" otherwise.
 */
using DraroZo.Avatar.Utils;
using UnityEngine;

namespace DraroZo.Avatar
{
    public class BuildingUnlockItem : BaseUnlockItem
    {
        #region Base Overrides

        public override void Setup(int upgradeId, int amount, bool isNew)
        {
            if (_config == null)
            {
                return;
            }

            BuildingConfigData building = _config.GetBuilding(upgradeId);
            if (building == null)
            {
                return;
            }

            _icon.SetSprite(building.IconPath);
            // For example, amount 3 on a building that is not new gives "+3". A missing config
            // leaves the view untouched.
            string amountText = isNew ? "New" : string.Format("+{0}", amount);
            UIUtils.SetText(_amountLabel, amountText);
        }

        #endregion
    }
}
