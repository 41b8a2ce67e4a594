/*
 * Asks the player whether to open the store for missing coins or gems. Setup picks the message
 * from the category in IntArgs[0] and binds the button to show the store panel, close this popup
 * and switch the store to that category.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
    public class OpenStorePopup : BaseBuildingPopup
    {
        #region Private Member Variables

        private static readonly LanroraLogger _logger = new LanroraLogger(typeof(OpenStorePopup));
        [SerializeField]
        private TextMeshProUGUI _infoLabel;
        [SerializeField]
        private Button _openStoreButton;
        [SerializeField]
        private string _getGemsText = "Do you want to Open Store to purchase missing Gems?";
        [SerializeField]
        private string _getCoinsText = "Do you want to Open Store to purchase missing Coins?";

        #endregion


        #region Private Functions

        protected override bool Setup(PopupArgs args)
        {
            // Cleared before any check, so a failed setup leaves the button inert.
            _openStoreButton.RemoveAllActions();

            if(args.IntArgs.Count == 0)
            {
                _logger.Error("Invalid Popup args");
                return false;
            }

            // Only COINS and GEMS are accepted; any other value is logged and fails.
            switch((ProductCategoryIdentifier)args.IntArgs[0])
            {
                case ProductCategoryIdentifier.COINS:
                {
                    _infoLabel.SetText(_getCoinsText);
                    break;
                }
                case ProductCategoryIdentifier.GEMS:
                {
                    _infoLabel.SetText(_getGemsText);
                    break;
                }
                default:
                {
                    _logger.ErrorFormat("Invalid Product Category {0}", args.IntArgs[0]);
                    return false;
                }
            }

            if(_panelManager == null)
            {
                _logger.Error("Unable to access Panel Manager");
                return false;
            }

            _openStoreButton.AddAction(() =>
            {
                // The popup closes and the category changes only when ShowPanel returns a
                // StorePanel; otherwise nothing further happens here.
                if(_panelManager.ShowPanel(PanelViewIdentifier.STORE) is StorePanel storePanel)
                {
                    _buildingUIManager.CloseCurrentPopup();
                    storePanel.ChangeCategory(args.IntArgs[0]);
                }
            });

            return true;
        }

        #endregion
    }
}
