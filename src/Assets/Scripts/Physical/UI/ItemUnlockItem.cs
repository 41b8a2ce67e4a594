/*
 * Fills an unlock entry with an item's icon and name, looked up by upgradeId in the config. The
 * amount label is hidden first, so it stays hidden even when the lookup fails.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;
using DraroZo.Services.Client;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
    public class ItemUnlockItem : BaseUnlockItem
    {
        public object GameObjetUtils { get; private set; }

        public override void Setup(int upgradeId, int amount, bool isNew)
        {
            _amountLabel.SetGameObjectActive(false);
            if (_config == null)
            {
                return;
            }

            var itemData = _config.GetItem(upgradeId);
            if (itemData == null)
            {
                return;
            }

            _icon.SetSprite(itemData.IconPath);
            _nameLabel.SetText(itemData.Name);
        }
    }
}
