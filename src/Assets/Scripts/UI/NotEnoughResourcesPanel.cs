using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DraroZo.Avatar.Utils;
using DraroZo.Avatar.UI;

namespace DraroZo.Avatar
{
    public class NotEnoughResourcesPanel : BasePanel
    {
        [SerializeField]
        private Transform _missingResourceItemParent;
        [SerializeField]
        private MissingResourceItem _missingResourceItemPrefab;

        [SerializeField]
        private Button _cancelButton;

        [SerializeField]
        private TextMeshProUGUI _purchaseCostLabel;
        [SerializeField]
        private Button _purchaseButton;
        [SerializeField]
        private Image _purchaseCurrencyIcon;

        private List<MissingResourceItem> _cachedMissingResourceItems;

        #region BASE PANEL INTERFACE

        public override void Close()
        {
            base.Close();
        }
        #endregion // BASE PANEL INTERFACE

        ///<summary> Displays the panel with the account of resources that are missing </summary>
        ///<param name="requiredItems"> Missing resources</param>
        ///<param name="onPurchaseCompleteCallback"> An event handler to be notified about the completion of the purchase process. </param>
        public void ShowNotEnoughResources(List<ItemTuple> requiredItems, Action onPurchaseCompleteCallback)
        {
            UIUtils.RemoveAllActions(_purchaseButton);
            UIUtils.RemoveAllActions(_cancelButton);

            UIUtils.AddAction(_cancelButton, Cancel);

            // Safeguard
            if (_config == null || _playerDataService == null)
            {
                return;
            }

            if (requiredItems == null || requiredItems.Count == 0)
            {
                return;
            }

            int coinsIndex = requiredItems.FindIndex(item => item.Id == (int)ItemIdentifier.COINS || item.Id == (int)ItemIdentifier.GEMS);
            if (coinsIndex >= 0)
            {
                if (_playerDataService.GetItemCount(requiredItems[coinsIndex].Id) < requiredItems[coinsIndex].Value)
                {
                    // We're attempting to purchase coins using an item (product orb or original currency), switch over to the appropriate store screen
                    StorePanel storePanel = _panelManager.ShowPanel(PanelViewIdentifier.STORE, false, true, true) as StorePanel;
                    if (storePanel != null)
                    {
                        ProductCategoryIdentifier category = requiredItems[coinsIndex].Id == (int)ItemIdentifier.COINS ? ProductCategoryIdentifier.COINS : ProductCategoryIdentifier.GEMS;
                        storePanel.ChangeCategory((int)category);
                    }
                    return;
                }
            }

            // Prepare Missing Items
            if (_cachedMissingResourceItems == null)
            {
                _cachedMissingResourceItems = new List<MissingResourceItem>();
            }

            // Prepare Purchase Information
            List<ItemTuple> purchaseTargets = new List<ItemTuple>(); // List of all the items that need to be purchased
            ItemTuple purchaseCurrency = new ItemTuple() { Id = (int)ItemIdentifier.COINS, Value = 1 };

            // Repurpose inactive objects to minimize Instantiation overhead
            int i = 0;
            MissingResourceItem currentItem = null;
            for (int j = 0; j < requiredItems.Count; j++)
            {
                ItemTuple item = requiredItems[j];
                ItemConfigData config = _config.GetItem(item.Id);
                if (config == null)
                {
                    continue;
                }
                
                // Update Purchase Information w/ this specific item
                ItemTuple purchaseTarget;
                if (!UpdatePurchaseData(item, ref purchaseTargets, out purchaseTarget, ref purchaseCurrency))
                {
                    continue;
                }

                if (i < _cachedMissingResourceItems.Count)
                {
                    currentItem = _cachedMissingResourceItems[i];
                }
                else
                {
                    currentItem = Instantiate(_missingResourceItemPrefab);
                    if (currentItem != null)
                    {
                        currentItem.SetParent(_missingResourceItemParent, false);

                        _cachedMissingResourceItems.Add(currentItem);
                    }
                }

                currentItem?.SetGameObjectActive(true);
                if (currentItem != null && currentItem.Setup(config, purchaseTarget.Value))
                {
                    i++;
                }
            }

            // Hide remaining Missing Item Objects
            for (; i < _cachedMissingResourceItems.Count; i++)
            {
                _cachedMissingResourceItems[i].SetGameObjectActive(false);
            }

            // Setup purchase button:
            // Based on the prepared data, setup the currency and purchase button - it should only be visible and functional when the player can actually afford it.
            ItemConfigData currencyConfigData = _config.GetItem(purchaseCurrency.Id);
            if (currencyConfigData != null)
            {
                UIUtils.SetSprite(_purchaseCurrencyIcon, currencyConfigData.IconPath);
            }
            UIUtils.SetText(_purchaseCostLabel, purchaseCurrency.Value.ToString());

            bool isCurrencyEnough = (_playerDataService.GetItemCount(purchaseCurrency.Id) >= purchaseCurrency.Value);
            if (!isCurrencyEnough || onPurchaseCompleteCallback == null)
            {
                UIUtils.SetInteractable(_purchaseButton, false);
            }
            else
            {
                UIUtils.SetInteractable(_purchaseButton, true);

                UIUtils.AddAction(_purchaseButton, () => 
                {
                    // Close Hint Popup (as it's usually the one opening this panel)
                    if (_panelManager != null)
                    {
                        _panelManager.ClosePopup(PopupIdentifier.HINT_ITEM);
                    }
                    
                    // Clear button actions from use and reuse the interactable
                    UIUtils.RemoveAllActions(_purchaseButton);
                    UIUtils.RemoveAllActions(_cancelButton);

                    // Block world input
                    if (_inputController != null)
                    {
                        _inputController.BlockWorldInput(this);
                    }
                    
                    // Carry out purchase
                    StartCoroutine(TryPurchase(purchaseCurrency, purchaseTargets, requiredItems, onPurchaseCompleteCallback));
                });
            }
        }

        private IEnumerator TryPurchase(ItemTuple purchaseCurrency, List<ItemTuple> purchaseTargets, List<ItemTuple> requiredFinalAmounts, Action onPurchaseCompleteCallback)
        {
            // Remove purchase currency first
            if (!_playerDataService.RemoveItem(purchaseCurrency.Id, purchaseCurrency.Value))
            {
                yield break;
            }
            
            // Add items to player data
            foreach (ItemTuple purchaseTarget in purchaseTargets)
            {
                _playerDataService.AddItem(purchaseTarget.Id, purchaseTarget.Value);
            }

            // Wait until player data has finished syncing to the server -- indicated by the inventory matching the required amount
            WaitForSeconds wfs = new WaitForSeconds(0.1f);
            bool inventorySynced = false;
            while (!inventorySynced)
            {
                inventorySynced = true;
                foreach (ItemTuple finalAmounts in requiredFinalAmounts)
                {
                    if (_playerDataService.GetItemCount(finalAmounts.Id) < finalAmounts.Value)
                    {
                        inventorySynced = false;
                        break;
                    }
                }
                yield return wfs;
            }

            // Unblock World input
            if (_inputController != null)
            {
                _inputController.UnblockWorldInput(this);
            }

            // Trigger Callback
            if (onPurchaseCompleteCallback != null)
            {
                onPurchaseCompleteCallback();
            }
        }

        #region EVENT HANDLING

        private void Cancel()
        {
            if (_panelManager == null)
            {
                return;
            }

            _panelManager.ClosePopup(PopupIdentifier.HINT_ITEM);
            _panelManager.ShowPreviousPanel();
        }

        #endregion // EVENT HANDLING

        private bool UpdatePurchaseData(ItemTuple requiredItem, ref List<ItemTuple> purchaseTargets, out ItemTuple purchaseTarget, ref ItemTuple purchaseCurrency)
        {
            // Figure out what additional items we'll need to obtain the required item
            purchaseTarget = new ItemTuple() { Id = requiredItem.Id, Value = requiredItem.Value - _playerDataService.GetItemCount(requiredItem.Id) };

            if (purchaseTarget.Value <= 0)
            {
                return false;
            }

            ItemConversionTuple conversionTuple = _config.GetItemConversionData(requiredItem.Id);
            if (conversionTuple == null || conversionTuple.ConversionCategories == null || conversionTuple.ConversionCategories.Count == 0)
            {
                // No Conversion available
                return false;
            }

            ItemConversionCategoryTuple conversionCategory = null;
            foreach (ItemConversionCategoryTuple category in conversionTuple.ConversionCategories)
            {
                if (category.Category == (int)ItemConversionCategoryIdentifier.DEFAULT)
                {
                    conversionCategory = category;
                    break;
                }
            }
            if (conversionCategory == null)
            {
                // Couldn't find applicable conversion category
                return false;
            }

            // Save out individual item purchase requirement
            if (purchaseTargets == null)
            {
                purchaseTargets = new List<ItemTuple>();
            }
            purchaseTargets.Add(purchaseTarget);

            // Keep track of total currency required to purchase
            if (purchaseTargets.Count == 1)
            {
                // First run. We need to update the currency identifier to the up to date one we discovered in this individual item currency requirement
                // and count its amount from nothing
                purchaseCurrency = new ItemTuple()
                {
                    Id = conversionCategory.ToId,
                    Value = 0,
                };
            }
            // Keep track of cumulative purchase currency
            purchaseCurrency = new ItemTuple()
            {
                Id = purchaseCurrency.Id,
                Value = purchaseCurrency.Value + (int)(conversionCategory.ConversionRate * purchaseTarget.Value),
            };

            return true;
        }
    }
}
