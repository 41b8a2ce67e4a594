/*
 * Runs the flea-market screen where the player picks an inventory item, then sets how many to sell
 * and the price per item. Setup shows the selection group and routes inventory presses to
 * OnInventoryItemPressed, which works out the item's price range and hands off to
 * SetupConfirmSaleGroup to switch to the confirm group. Each amount and price button clamps one
 * field and calls UpdateUIElements, which redraws the labels and enables or disables the buttons
 * from the same limits. ConfirmSale takes the items from the player, puts them on the current sale
 * slot, records an event and moves to the own-item-on-sale panel.
 */
using DraroZo.Avatar.Config;
using DraroZo.Avatar.Data.Config;
using DraroZo.Avatar.Data.Runtime;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    public class FleaMarketSetupSalePanel : FleaMarketPanel
    {
        [Header("Select Item")]
        [SerializeField] private GameObject _selectItemGroup = null;
        [SerializeField] private InventoryContainer _inventoryContainer = null;

        [Header("Confirm Sale")]
        [SerializeField] private GameObject _confirmSaleGroup = null;
        [SerializeField] private Button _backButton = null;
        [SerializeField] private Button _increaseItemAmountButton = null;
        [SerializeField] private Button _decreaseItemAmountButton = null;
        [SerializeField] private Button _increasePricePerItemButton = null;
        [SerializeField] private Button _decreasePricePerItemButton = null;
        [SerializeField] private Image _itemIcon = null;
        [SerializeField] private TextMeshProUGUI _totalAmountLabel = null;
        [SerializeField] private TextMeshProUGUI _totalPriceLabel = null;
        [SerializeField] private TextMeshProUGUI _selectedAmountLabel = null;
        [SerializeField] private TextMeshProUGUI _selecetedPricePerItemLabel = null;
        [SerializeField] private Button _confirmSaleButton = null;

        /// <summary>
        /// These factors scale the item's conversion rate into the allowed price range. A rate of
        /// 20 gives (int)15 to (int)25.
        /// </summary>
        [SerializeField] private float _minPricePerItemFactor = 0.75f;
        [SerializeField] private float _maxPricePerItemFactor = 1.25f;
        /// <summary>
        /// This is the share of the owned count that is preselected when an item is first shown.
        /// Owning 7 gives (int)3.5 = 3.
        /// </summary>
        [SerializeField] private float _originalSelectedAmountFactor = 0.5f;

        private ItemConfigData _selectedItemData;
        private int _selectedItemAmount;
        private int _selectedPricePerItem;
        private int _currentMinPricePerItem;
        private int _currentMaxPricePerItem;
        private int _playerItemAmount;

        /// <summary>
        /// When true, the next SetupConfirmSaleGroup call reloads the owned count and resets the
        /// selected amount. Setup sets it, and so does a press on a different item.
        /// </summary>
        private bool _newItemSelected;

        private void Awake()
        {
            // Each button is cleared before its handler is added, so it ends up with just the one
            // listener registered here.
            UIUtils.RemoveAllActions(_backButton);
            UIUtils.RemoveAllActions(_increaseItemAmountButton);
            UIUtils.RemoveAllActions(_decreaseItemAmountButton);
            UIUtils.RemoveAllActions(_increasePricePerItemButton);
            UIUtils.RemoveAllActions(_decreasePricePerItemButton);
            UIUtils.RemoveAllActions(_confirmSaleButton);

            UIUtils.AddAction(_backButton, HandleBack);
            UIUtils.AddAction(_increaseItemAmountButton, IncreaseSelectedItemAmount);
            UIUtils.AddAction(_decreaseItemAmountButton, DecreaseSelectedItemAmount);
            UIUtils.AddAction(_increasePricePerItemButton, IncreasePricePerItem);
            UIUtils.AddAction(_decreasePricePerItemButton, DecreasePricePerItem);
            UIUtils.AddAction(_confirmSaleButton, ConfirmSale);
        }

        public override void Setup()
        {
            base.Setup();

            if(_inventoryContainer != null)
            {
                // Only the item-pressed callback is passed. The other two slots are left null.
                _inventoryContainer.Setup(null, OnInventoryItemPressed, null);
            }

            // Setting this on every Setup means that reopening the panel recomputes the amount
            // even if the same item is pressed again.
            _newItemSelected = true;
            GameObjectUtils.SetGameObjectActive(_selectItemGroup, true);
            GameObjectUtils.SetGameObjectActive(_confirmSaleGroup, false);
        }

        private void IncreaseSelectedItemAmount()
        {
            // The amount stays between 1 and the owned count. UpdateUIElements disables the button
            // at those same bounds.
            _selectedItemAmount = Mathf.Min(_selectedItemAmount + 1, _playerItemAmount);
            UpdateUIElements();
        }

        private void DecreaseSelectedItemAmount()
        {
            _selectedItemAmount = Mathf.Max(_selectedItemAmount - 1, 1);
            UpdateUIElements();
        }
        
        private void IncreasePricePerItem()
        {
            // The price is clamped to the range set in OnInventoryItemPressed.
            _selectedPricePerItem = Mathf.Min(_selectedPricePerItem + 1, _currentMaxPricePerItem);
            UpdateUIElements();
        }

        private void DecreasePricePerItem()
        {
            _selectedPricePerItem = Mathf.Max(_selectedPricePerItem - 1, _currentMinPricePerItem);
            UpdateUIElements();
        }


        private void OnInventoryItemPressed(int itemId)
        {
            if(_config == null)
            {
                return;
            }

            var itemData = _config.GetItem(itemId);

            if(itemData == null)
            {
                return;
            }

            // Prices are only recomputed for a different item. Pressing the same item again, for
            // example after Back, keeps the price the player adjusted.
            if(_selectedItemData == null || _selectedItemData.Id != itemData.Id)
            {
                _selectedItemData = itemData;
                _newItemSelected = true;

                var itemConversionData = _config.GetItemConversionData(itemId);

                // With no conversion data the fixed range is 0 to 30, starting at 15.
                if(itemConversionData == null || itemConversionData.ConversionCategories == null || itemConversionData.ConversionCategories.Count == 0)
                {
                    _currentMinPricePerItem = 0;
                    _currentMaxPricePerItem = 30;
                    _selectedPricePerItem = 15;
                }
                else
                {
                    foreach(var category in itemConversionData.ConversionCategories)
                    {
                        // Only the first category whose value is 2 sets the range. The loop stops
                        // there.
                        if(category.Category == 2)
                        {
                            _currentMinPricePerItem = (int)(category.ConversionRate * _minPricePerItemFactor);
                            _currentMaxPricePerItem = (int)(category.ConversionRate * _maxPricePerItemFactor);
                            // The starting price is the truncated rate, so 20.9 becomes 20. It
                            // normally lies inside the truncated range.
                            _selectedPricePerItem = (int)category.ConversionRate;
                            break;
                        }
                    }
                }
            }

            SetupConfirmSaleGroup();
        }

        private void SetupConfirmSaleGroup()
        {
            if(_selectedItemData == null || _playerDataService == null)
            {
                return;
            }

            GameObjectUtils.SetGameObjectActive(_selectItemGroup, false);
            GameObjectUtils.SetGameObjectActive(_confirmSaleGroup, true);

            UIUtils.SetSprite(_itemIcon, _selectedItemData.IconPath);

            // The flag is cleared here, so returning to this group for the same item keeps the
            // amount the player chose.
            if (_newItemSelected)
            {
                _newItemSelected = false;
                _playerItemAmount = _playerDataService.GetItemCount(_selectedItemData.Id);
                // The starting amount is never below 1. Owning 1 gives (int)0.5 = 0, which is
                // raised to 1.
                _selectedItemAmount = Mathf.Max((int)(_playerItemAmount * _originalSelectedAmountFactor), 1);
            }

            UpdateUIElements();
        }

        /// <summary>
        /// Back only swaps the groups. The selected item, amount and price stay as they were.
        /// </summary>
        private void HandleBack()
        {
            GameObjectUtils.SetGameObjectActive(_selectItemGroup, true);
            GameObjectUtils.SetGameObjectActive(_confirmSaleGroup, false);
        }

        private void ConfirmSale()
        {
            // Short-circuit evaluation means RemoveItem runs only after the null checks pass. If
            // it returns false, nothing is listed.
            if(_currentSaleSlot == null || _selectedItemData == null || _playerDataService == null || !_playerDataService.RemoveItem(_selectedItemData.Id, _selectedItemAmount))
            {
                return;
            }

            // The slot receives the total price, not the per-item price. For example, 3 items at
            // 20 gives 60.
            _currentSaleSlot.SetItemOnSale(_selectedItemData.Id, _selectedItemAmount, _selectedItemAmount * _selectedPricePerItem);
            
            if(_events == null)
            {
                Debug.LogWarning("Unable to log Flea Market Sale event -- Unable to access Game Event Service");
            }
            else
            {
                _events.RecordFleaMarketSale(_currentSaleSlot.SlotData, "none");
            }

            ShowNextFleaMarketPanel(PanelViewIdentifier.FLEA_MARKET_ITEM_ON_SALE_OWN);
        }

        /// <summary>
        /// Every control change ends here, so the labels and button states always reflect the
        /// current amount, price and limits.
        /// </summary>
        private void UpdateUIElements()
        {
            UIUtils.SetText(_selectedAmountLabel, _selectedItemAmount.ToString());
            UIUtils.SetText(_selecetedPricePerItemLabel, _selectedPricePerItem.ToString());

            // This shows the selected amount against the owned count, for example "3/7".
            UIUtils.SetText(_totalAmountLabel, $"{_selectedItemAmount}/{_playerItemAmount}");
            UIUtils.SetText(_totalPriceLabel, (_selectedPricePerItem * _selectedItemAmount).ToString());

            // Each button is disabled exactly when its clamp would leave the value unchanged.
            UIUtils.SetInteractable(_increaseItemAmountButton, _selectedItemAmount < _playerItemAmount);
            UIUtils.SetInteractable(_decreaseItemAmountButton, _selectedItemAmount > 1);

            UIUtils.SetInteractable(_increasePricePerItemButton, _selectedPricePerItem < _currentMaxPricePerItem);
            UIUtils.SetInteractable(_decreasePricePerItemButton, _selectedPricePerItem > _currentMinPricePerItem);
        }
    }
}
