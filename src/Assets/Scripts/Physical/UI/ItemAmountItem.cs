/*
 * Shows an item's icon and its amount formatted through _labelFormat, looking up the icon by item
 * id in the config. With no config or an unknown id, the display is left unchanged.
 */
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    public class ItemAmountItem : IconWithText
    {
        [SerializeField]
        private string _labelFormat = "{0}";

        public void SetData(ItemTuple item)
        {
            if (_config == null)
            {
                return;
            }

            var itemData = _config.GetItem(item.Id);

            if (itemData == null)
            {
                return;
            }

            SetData(itemData.IconPath, string.Format(_labelFormat, item.Value));
        }
    }
}
