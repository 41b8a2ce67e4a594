/*
 * Renders one market shop sale as a card with two alternate groups: one shows the item, remaining
 * sales, progress and price while the sale is open, and the other shows a restock countdown and
 * progress when it is not. Setup fills the parts the two groups share, wires the purchase button,
 * then hands off to UpdateData and UpdateCurrencyLabel. UpdateData can later be called on its own
 * to refresh stock or restock state from newer sale data without rebinding the button.
 */
using DraroZo.Avatar;
using DraroZo.Avatar.Utils;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
    public class MarketShopItem : AvatarMonoBehaviour
    {
        private static readonly LanroraLogger _logger = new LanroraLogger(typeof(MarketShopItem));

        [Header("Sale Available")]
        [SerializeField] private GameObject _saleAvailableGroup;
        [SerializeField] private TextMeshProUGUI _saleAvailableSoldItemNameLabel;
        [SerializeField] private Image _saleAvailableSoldItemIcon;
        [SerializeField] private TextMeshProUGUI _soldItemAmountLabel;
        [SerializeField] private TextMeshProUGUI _salesRemainingLabel;
        [SerializeField] private Slider _salesRemainingProgressBar;
        [SerializeField] private Button _purchaseItemButton;
        [SerializeField] private Image _currencyIcon;
        [SerializeField] private TextMeshProUGUI _currencyAmountLabel;

        [Space]
        [Header("Sale Unavailable")]
        [SerializeField] private GameObject _saleUnavailableGroup;
        [SerializeField] private TextMeshProUGUI _saleUnavailableSoldItemNameLabel;
        [SerializeField] private Image _saleUnavailableSoldItemIcon;
        [SerializeField] private TextMeshProUGUI _restockTimerLabel;
        [SerializeField] private Slider _restockProgressBar;

        [SerializeField] private string _soldItemAmountFormat = "{0}";
        [SerializeField] private string _salesRemainingFormat = "{0}";

        /// <summary>
        /// The market shop item must be set up when it's created
        /// It sets up the way it displays the data according to the Sale Available state
        /// </summary>
        public void Setup(SyncedSaleData saleData, MarketShopBuilding marketShop, float priceFactor, Action purchaseItemCallback)
        {
            // Interface
            UIUtils.SetSprite(_saleAvailableSoldItemIcon, saleData.SoldItemIconPath);
            // Icon and name are written into both groups because UpdateData only switches which
            // group is visible and never rewrites them.
            UIUtils.SetSprite(_saleUnavailableSoldItemIcon, saleData.SoldItemIconPath);
            UIUtils.SetText(_saleAvailableSoldItemNameLabel, saleData.SoldItemName);
            UIUtils.SetText(_saleUnavailableSoldItemNameLabel, saleData.SoldItemName);

            UIUtils.SetText(_soldItemAmountLabel, string.Format(_soldItemAmountFormat, saleData.SoldItemAmount));

            SetupPurchaseItemButton(purchaseItemCallback);

            // Update available sale data
            UpdateData(saleData);
            // The price is the base currency amount scaled by priceFactor and rounded to the
            // nearest int, e.g. 8 at factor 1.3 gives 10.4, shown as 10. It is computed only here,
            // so a later UpdateData call leaves the price as it is.
            UpdateCurrencyLabel(saleData, Mathf.RoundToInt(saleData.CurrencyItemAmount * priceFactor));
        }

        /// <summary>
        /// Updates the Item Data for this market item.
        /// </summary>
        public void UpdateData(SyncedSaleData saleData)
        {
            // Interface
            GameObjectUtils.SetGameObjectActive(_saleAvailableGroup, saleData.SaleAvailable);
            // Exactly one of the two groups is active at a time, chosen by SaleAvailable.
            GameObjectUtils.SetGameObjectActive(_saleUnavailableGroup, !saleData.SaleAvailable);
            UIUtils.SetSprite(_currencyIcon, saleData.CurrencyItemIconPath);
            if(saleData.SaleAvailable)
            {
                UIUtils.SetText(_salesRemainingLabel, string.Format(_salesRemainingFormat, saleData.SalesRemaining));
                // The fill is the remaining fraction of sales clamped to 0..1, e.g. 3 of 12
                // remaining gives 0.25.
                UIUtils.SetFill(_salesRemainingProgressBar, Mathf.Clamp01((float)saleData.SalesRemaining / (float)saleData.MaxAmountOfSales));
            }
            else
            {
                // RestockTimeRemainingTicks is read as TimeSpan ticks of 100 nanoseconds each, so
                // 600000000 ticks is one minute.
                UIUtils.SetText(_restockTimerLabel, UIUtils.GetTimeStringFromTimeSpan(new TimeSpan(saleData.RestockTimeRemainingTicks), false));
                UIUtils.SetFill(_restockProgressBar, saleData.RestockProgress);
            }
        }

        /// <summary>
        /// Updates the currence label to reflect the new price.
        /// </summary>
        public void UpdateCurrencyLabel(SyncedSaleData saleData, int price)
        {
            UIUtils.SetText(_currencyAmountLabel, price.ToString());
        }

        public void DisablePurchaseButton()
        {
            // Only the click listeners are cleared, so the button stays visible but does nothing
            // until SetupPurchaseItemButton runs again.
            UIUtils.RemoveAllActions(_purchaseItemButton);
        }

        public void SetupPurchaseItemButton(Action purchaseItemCallback)
        {
            // Clearing first keeps repeated setups from stacking several purchase callbacks on one
            // click.
            UIUtils.RemoveAllActions(_purchaseItemButton);
            UIUtils.AddAction(_purchaseItemButton, purchaseItemCallback);
        }

    }
}
