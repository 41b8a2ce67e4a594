/*
 * Fills one store entry from a product config and shows at most one purchase button, chosen by
 * purchase type: in-app purchase, virtual currency or ad. Setup hides all three buttons and clears
 * their listeners, sets the shared name, icon and amount, then dispatches to a per-type helper
 * that shows and binds its button. Each helper gets a wrapper that passes the product to the
 * caller's purchase callback. Setup returns the helper's result, or false when data is missing.
 */
using DraroZo.Avatar.Utils;
using DraroZo.Services;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
	public class StoreItem : AvatarMonoBehaviour
	{
		[SerializeField]
		private Image _icon;

		[SerializeField]
		private TextMeshProUGUI _nameLabel;

		[SerializeField]
		private TextMeshProUGUI _amountLabel;

		[Header("IAP")]
		[SerializeField]
		private Button _iapPurchaseButton;

		[SerializeField]
		private TextMeshProUGUI _iapPurchaseButtonLabel;

		[SerializeField]
		[Header("Virtual")]
		private Button _virtualPurchaseButton;

		[SerializeField]
		private TextMeshProUGUI _virtualPurchaseButtonLabel;

		[SerializeField]
		private Image _virtualPurchaseButtonIcon;

		[Header("Ad")]
		[SerializeField]
		private Button _adPurchaseButton;

		[SerializeField]
		private string _amountLabelFormat = "x{0}";

		[SerializeField]
		private string _virtualPurchaseButtonLabelFormat = "{0}";

		public bool Setup(ProductConfigData product, Action<ProductConfigData> purchaseCallback)
		{
			// Resetting first stops a reused item from keeping a previous product's button visible
			// or bound.
			ResetButtons();
			if (product == null || product.Product == null)
			{
				Debug.LogError("StoreItem -- Unable to setup, product data is null");
				return false;
			}
			// These labels are set before the callback check, so a missing callback still shows
			// name, icon and amount but no button.
			UIUtils.SetText(_nameLabel, product.Name);
			UIUtils.SetSprite(_icon, product.IconPath);
			// With the default format "x{0}" and a product value of 5 this shows "x5".
			UIUtils.SetText(_amountLabel, string.Format(_amountLabelFormat, product.Product.Value));
			if (purchaseCallback == null)
			{
				Debug.LogError("StoreItem -- No Purchase Callback has been provided");
				return false;
			}
			switch (product.PurchaseType)
			{
			case PurchaseTypeIdentifier.IAP:
				// If the inherited store service has no IAP data for the product's IAP id,
				// SetupAsIAP returns false and the button stays hidden.
				return SetupAsIAP(_storeService.GetIAPData(product.IAPProductId), delegate
				{
					purchaseCallback(product);
				});
			case PurchaseTypeIdentifier.VIRTUAL:
				return SetupAsVirtualPurchase(product.Currency, delegate
				{
					purchaseCallback(product);
				});
			case PurchaseTypeIdentifier.AD:
				return SetupAsAdPurchase(delegate
				{
					purchaseCallback(product);
				});
			default:
				Debug.LogError($"StoreItem -- Trying to setup with purchase type {product.PurchaseType} which has no handling setup");
				return false;
			}
		}

		private void ResetButtons()
		{
			UIUtils.RemoveAllActions(_iapPurchaseButton);
			UIUtils.RemoveAllActions(_virtualPurchaseButton);
			UIUtils.RemoveAllActions(_adPurchaseButton);
			GameObjectUtils.SetGameObjectActive(_iapPurchaseButton, activeState: false);
			GameObjectUtils.SetGameObjectActive(_virtualPurchaseButton, activeState: false);
			GameObjectUtils.SetGameObjectActive(_adPurchaseButton, activeState: false);
		}

		private bool SetupAsIAP(IAPData iapData, Action purchaseCallback)
		{
			if (iapData == null)
			{
				return false;
			}
			GameObjectUtils.SetGameObjectActive(_iapPurchaseButton, activeState: true);
			UIUtils.SetText(_iapPurchaseButtonLabel, iapData.LocalizedPriceString);
			UIUtils.AddAction(_iapPurchaseButton, purchaseCallback);
			return true;
		}

		private bool SetupAsVirtualPurchase(KeyValueTuple currencyData, Action purchaseCallback)
		{
			if (currencyData == null)
			{
				Debug.LogError("StoreItem -- No Currency Data available");
				return false;
			}
			if (_config == null)
			{
				Debug.LogError("StoreItem -- Unable to Setup Virtual Purchase, no access to Config");
				return false;
			}
			// The currency's Key is an item id used for the button icon, and its Value is the
			// price put into the label; Value 100 shows "100" with the default format.
			ItemConfigData item = _config.GetItem(currencyData.Key);
			if (item == null)
			{
				Debug.LogError($"StoreItem -- Unable to Setup Virtual Purchase, no Item data found with ID {currencyData.Key}");
				return false;
			}
			GameObjectUtils.SetGameObjectActive(_virtualPurchaseButton, activeState: true);
			UIUtils.SetSprite(_virtualPurchaseButtonIcon, item.IconPath);
			UIUtils.SetText(_virtualPurchaseButtonLabel, string.Format(_virtualPurchaseButtonLabelFormat, currencyData.Value));
			UIUtils.AddAction(_virtualPurchaseButton, purchaseCallback);
			return true;
		}

		private bool SetupAsAdPurchase(Action purchaseCallback)
		{
			// Needs no data, so this type always succeeds once a callback was given.
			GameObjectUtils.SetGameObjectActive(_adPurchaseButton, activeState: true);
			UIUtils.AddAction(_adPurchaseButton, purchaseCallback);
			return true;
		}
	}
}
