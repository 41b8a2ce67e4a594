/*
 * Configures one market stall card that sells a fixed quantity of an item for coins. Setup clears
 * both buttons, looks up the sold item and coin configs, fills labels and icons, and works out the
 * total coin cost from the item's coin conversion rate. It enables purchase only when the player
 * holds enough coins, then binds the hint and purchase actions. It logs an error and returns false
 * when the config, the player data service or either item config is missing.
 */
using System;
using DraroZo.Avatar;
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    public class MarketStallItem : AvatarMonoBehaviour
    {
        /// <summary>
        /// Per-unit coin price used when the item has no COINS conversion category; it is
        /// multiplied by the sold quantity just as a found rate would be.
        /// </summary>
        private const int COIN_COST_FALLBACK_VALUE = 25;

        [SerializeField] private TextMeshProUGUI _itemNameLabel;
        [SerializeField] private Image _itemIcon;
        [SerializeField] private Button _showHintsButton;
        [SerializeField] private TextMeshProUGUI _itemAmountLabel;
        [SerializeField] private Image _currencyIcon;
        [SerializeField] private TextMeshProUGUI _currencyAmountLabel;
        [SerializeField] private Button _purchaseButton;
        [SerializeField] private string _itemAmountTextFormat = "Buy x{0}";

        public bool Setup(ItemTuple soldItem, Action<ItemTuple,ItemTuple> purchaseCallback)
        {
            // Listeners are cleared before any check, so a failed Setup leaves both buttons with
            // no actions instead of ones from an earlier setup.
            UIUtils.RemoveAllActions(_purchaseButton);
            UIUtils.RemoveAllActions(_showHintsButton);

            if (_config == null || _playerDataService == null)
            {
                Debug.LogError(string.Format("MarketStallItem -- Unable to Setup. Config null? {0}, PDS null? {1}", _config == null, _playerDataService == null));
                return false;
            }

            ItemConfigData soldItemData = _config.GetItem(soldItem.Id);
            if (soldItemData == null)
            {
                Debug.LogError(string.Format("MarketStallItem -- Unable to Setup, no sold item config data found with ID {0}", soldItem.Id));
                return false;
            }

            // The closure captures soldItemData, so the popup shows the config as it was read at
            // setup time.
            UIUtils.AddAction(_showHintsButton, () =>
            {
                HintsPopup popup = _panelManager.ShowPopup(PopupIdentifier.HINT_ITEM) as HintsPopup;
                if (popup != null)
                {
                    popup.SetupHintData(new HintDataTuple() { HintHeader = soldItemData.Name, HintDescription = soldItemData.Description, HintIconPath = soldItemData.IconPath, HintItemIds = soldItemData.BuildingHints });
                }
            });

            ItemConfigData coinItemData = _config.GetItem(ItemIdentifier.COINS);

            if (coinItemData == null)
            {
                Debug.LogError("MarketStallItem -- Unable to setup, not config data found for Curency");
                return false;
            }

            UIUtils.SetSprite(_itemIcon, soldItemData.IconPath);
            UIUtils.SetSprite(_currencyIcon, coinItemData.IconPath);

            UIUtils.SetText(_itemNameLabel, soldItemData.Name);
            UIUtils.SetText(_itemAmountLabel, string.Format(_itemAmountTextFormat, soldItem.Value));

            int singleItemCoinCost = COIN_COST_FALLBACK_VALUE;
            bool coinCostFound = false;
            ItemConversionTuple itemConversionData = _config.GetItemConversionData(soldItem.Id);
            // The first COINS category wins, and its rate is truncated to int, so a rate of 3.7
            // becomes 3 coins per unit.
            if (itemConversionData != null && itemConversionData.ConversionCategories != null && itemConversionData.ConversionCategories.Count > 0)
            {
                foreach (ItemConversionCategoryTuple category in itemConversionData.ConversionCategories)
                {
                    if (category.Category == ConversionCategory.COINS)
                    {
                        coinCostFound = true;
                        singleItemCoinCost = (int)category.ConversionRate;
                        break;
                    }
                }
            }

            if (!coinCostFound)
            {
                Debug.LogWarning(string.Format("No correct Coin Cost found for item {0}, using fallback", soldItem.Id));
            }

            // The total cost is the per-unit cost times the quantity, e.g. 3 coins x 4 units is
            // 12, or 25 x 4 is 100 with the fallback.
            singleItemCoinCost *= soldItem.Value;

            UIUtils.SetText(_currencyAmountLabel, singleItemCoinCost.ToString());

            ItemTuple currencyItemTuple = new ItemTuple() { Id = (int)ItemIdentifier.COINS, Value = singleItemCoinCost };
            // Affordability is checked once, at setup; the button state does not follow later
            // changes to the coin balance unless Setup runs again.
            UIUtils.SetInteractable(_purchaseButton, _playerDataService.GetItemCount(currencyItemTuple.Id) >= currencyItemTuple.Value);

            if (purchaseCallback != null)
            {
                UIUtils.AddAction(_purchaseButton, () =>
                {
                    // The callback receives the sold item and its quantity, plus the coin id and
                    // the total cost computed above.
                    purchaseCallback.Invoke(soldItem, currencyItemTuple);
                });
            }
            return true;
        }
    }
}
