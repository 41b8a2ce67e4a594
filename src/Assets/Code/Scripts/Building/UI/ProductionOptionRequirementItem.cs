/*
 * Shows one production requirement: the icon of the required item and how many the player owns
 * against how many are needed. Setup returns false without changing anything if the config or
 * player data service is missing, or if the item id has no config entry. Otherwise it fills the
 * row and returns true.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

using DraroZo.Services.Client;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
    public class ProductionOptionRequirementItem : AvatarMonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI _amountLabel;
        [SerializeField]
        Image _requiredItemIcon;
        [SerializeField]
        GameObject _insufficientResourcesIndicator;
        [SerializeField]
        Color _insufficientResourcesColor;
        
        [SerializeField]
        string _amountLabelTextFormat = "{0}/{1}";

        public bool Setup(ItemTuple requirement)
        {
            if(_config == null || _playerDataService == null)
            {
                Debug.LogError("Null services when setting up ProductionOptionRequirementItem.");
                return false;
            }

            ItemConfigData itemConfigData = _config.GetItem(requirement.Id);
            if(itemConfigData == null) { return false; }

            int currentAmount = _playerDataService.GetItemCount(requirement.Id);
            // Owning exactly the required amount counts as enough.
            bool enoughResources = currentAmount >= requirement.Value;
            
            GameObjectUtils.SetGameObjectActive(_insufficientResourcesIndicator, !enoughResources);
            // A literal backslash-n in the serialized format becomes a real line break. With 3
            // owned and 5 required, the default format gives "3/5", with the 3 wrapped in the
            // insufficient color.
            UIUtils.SetText(_amountLabel, string.Format(_amountLabelTextFormat.Replace(@"\n", "\n"),  enoughResources ? currentAmount.ToString() : UIUtils.GetColoredText(currentAmount.ToString(), _insufficientResourcesColor), requirement.Value));
            UIUtils.SetSprite(_requiredItemIcon, itemConfigData.IconPath);
            
            return true;
        }
    }
}
