/*
 * Shows one resource the player lacks: the missing amount, the item's icon, and a button that
 * opens the item hint popup filled from the item config. Setup logs an error and returns false if
 * the item data or the panel manager is absent.
 */
using DraroZo.Avatar.Utils;
using DraroZo.Avatar.UI;
using DraroZo.Services.Client;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    public class MissingResourceItem : AvatarMonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _missingAmountLabel;
        [SerializeField] private Image _itemIcon;

        [SerializeField] private Button _showHintsButton;

        public bool Setup(ItemConfigData itemData, int missingAmount)
        {
            // The listener is cleared before the checks, so a failed setup leaves the hint button
            // with no action from a previous item.
            UIUtils.RemoveAllActions(_showHintsButton);

            if (itemData == null)
            {
                Debug.LogError("MissingResourceItem -- Null Item data provided");
                return false;
            }
            if (_panelManager == null)
            {
                Debug.LogError("MissingResourceItem -- Unable to access Panel Manager");
                return false;
            }

            UIUtils.SetText(_missingAmountLabel, missingAmount.ToString());
            UIUtils.SetSprite(_itemIcon, itemData.IconPath);

            UIUtils.AddAction(_showHintsButton, () =>
            {
                // Nothing is filled in if the opened popup is not a HintsPopup.
                HintsPopup popup = _panelManager.ShowPopup(PopupIdentifier.HINT_ITEM) as HintsPopup;
                if (popup != null)
                    popup.SetupHintData(new HintDataTuple() { HintHeader = itemData.Name, HintDescription = itemData.Description, HintIconPath = itemData.IconPath, HintItemIds = itemData.BuildingHints });
            });

            return true;
        }
    }
}
