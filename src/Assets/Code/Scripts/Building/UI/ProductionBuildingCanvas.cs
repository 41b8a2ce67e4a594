/*
 * Extends the building canvas with two calls, one that toggles the group showing a produced item
 * and one that sets that item's icon from a path, both handed to the shared UI helpers.
 */
using UnityEngine;
using UnityEngine.UI;

using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
    public class ProductionBuildingCanvas : BaseBuildingCanvas
    {
        [SerializeField]
        GameObject _producedItemGroup;

        [SerializeField]
        Image _producedItemIcon;

        public void ToggleProductedItem(bool active)
        {
            GameObjectUtils.SetGameObjectActive(_producedItemGroup, active);
        }

        public void SetProducedItemIcon(string iconPath)
        {
            UIUtils.SetSprite(_producedItemIcon, iconPath);
        }
    }
}
