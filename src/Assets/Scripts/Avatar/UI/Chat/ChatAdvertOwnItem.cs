/*
 * Shows one of the player's own sale slots as a chat advert card with a button to advertise it.
 * Setup stores the slot, the free-advert flag and the callback, wraps the slot in a
 * ChatAdvertPayloadData together with the player's profile, and passes it to the base Setup. The
 * SetupItemDisplay override styles the card according to the slot state. Pressing the advertise
 * button sends the stored slot to the callback.
 */
using System;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
	public class ChatAdvertOwnItem : BaseChatAdvertItem
	{
		[SerializeField]
		private GameObject _isAdvertisedIndicator;

		[Header("Advert button")]
		[SerializeField]
		private Button _advertiseItemButton;

		[SerializeField]
		private TextMeshProUGUI _freeAdvertButtonLabel;

		[SerializeField]
		private RectTransform _paidAdvertButtonObjectGroup;

		[SerializeField]
		private TextMeshProUGUI _paidAdvertButtonLabel;

		[Header("Item icon and labels")]
		[SerializeField]
		private RectTransform _advertContent;

		[SerializeField]
		[Header("Empty slot indicators")]
		private TextMeshProUGUI _emptySlotIndicator;

		[Header("Label formatting templates")]
		[SerializeField]
		private string _paidAdvertTextFormat = "Buy an ad for {0}";

		[Header("State colours")]
		[SerializeField]
		private Color _onSaleStateColour;

		[SerializeField]
		private Color _soldStateColour;

		[Header("Components affected by state colours")]
		[SerializeField]
		private Image _mainBackground;

		[SerializeField]
		private Image _buttonBackground;

		private SaleSlotStateData _saleSlotStateData;

		private bool _freeAdvertAvailable;

		private Action<SaleSlotStateData> _advertiseCallback;

		/// <summary>
		/// Returns false when there is no player data service, with the button already cleared;
		/// otherwise it returns the result of base.Setup. A null slot produces null advert data.
		/// </summary>
		public bool Setup(SaleSlotStateData saleSlotStateData, bool freeAdvertAvailable, Action<SaleSlotStateData> advertiseCallback)
		{
			UIUtils.RemoveAllActions(_advertiseItemButton);
			if (_playerDataService == null)
			{
				return false;
			}
			_saleSlotStateData = saleSlotStateData;
			_freeAdvertAvailable = freeAdvertAvailable;
			_advertiseCallback = advertiseCallback;
			PlayerProfile profile = _playerDataService.Profile;
			// The advert is always built as NOT_SOLD; the sold look comes from the slot state in
			// SetupItemDisplay.
			ChatAdvertPayloadData advertData = ((_saleSlotStateData == null) ? null : new ChatAdvertPayloadData
			{
				SenderProfile = profile,
				AdvertStatus = ChatAdvertStatusIdentifier.NOT_SOLD,
				ItemId = _saleSlotStateData.ItemId,
				ItemAmount = _saleSlotStateData.ItemAmount,
				Price = _saleSlotStateData.Price
			});
			return base.Setup(profile, advertData);
		}

		protected override void SetupItemDisplay()
		{
			// The slot state decides the layout: EMPTY shows the empty indicator,
			// WAITING_FOR_COLLECTION uses the sold colour and sold indicator, and the advertise
			// button appears only for ON_SALE slots that are not yet advertised.
			if (_saleSlotStateData != null)
			{
				if (_saleSlotStateData.SlotState != SaleSlotStateIdentifier.EMPTY)
				{
					base.SetupItemDisplay();
				}
				// Actions are cleared again so that repeated display calls don't add Advertise to
				// the button more than once.
				UIUtils.RemoveAllActions(_advertiseItemButton);
				if (_saleSlotStateData.SlotState != SaleSlotStateIdentifier.WAITING_FOR_COLLECTION)
				{
					if (_freeAdvertAvailable)
					{
						GameObjectUtils.SetGameObjectActive(_freeAdvertButtonLabel, true);
						GameObjectUtils.SetGameObjectActive(_paidAdvertButtonObjectGroup, false);
					}
					else
					{
						// Fixed cost shown in the paid label, giving "Buy an ad for 5" with the
						// default format.
						int paidAdvertCoinCost = 5;
						GameObjectUtils.SetGameObjectActive(_freeAdvertButtonLabel, false);
						GameObjectUtils.SetGameObjectActive(_paidAdvertButtonObjectGroup, true);
						UIUtils.SetText(_paidAdvertButtonLabel, string.Format(_paidAdvertTextFormat, paidAdvertCoinCost.ToString()));
					}
					// Advertise is bound for every state except WAITING_FOR_COLLECTION, but the
					// button itself is hidden below unless the slot is ON_SALE and not advertised.
					UIUtils.AddAction(_advertiseItemButton, Advertise);
				}
				else
				{
					GameObjectUtils.SetGameObjectActive(_freeAdvertButtonLabel, false);
					GameObjectUtils.SetGameObjectActive(_paidAdvertButtonObjectGroup, false);
				}
				UIUtils.SetColor(_mainBackground, (_saleSlotStateData.SlotState != SaleSlotStateIdentifier.WAITING_FOR_COLLECTION) ? _onSaleStateColour : _soldStateColour);
				UIUtils.SetColor(_buttonBackground, (_saleSlotStateData.SlotState != SaleSlotStateIdentifier.WAITING_FOR_COLLECTION) ? _onSaleStateColour : _soldStateColour);
				GameObjectUtils.SetGameObjectActive(_advertContent, _saleSlotStateData.SlotState != SaleSlotStateIdentifier.EMPTY);
				GameObjectUtils.SetGameObjectActive(_emptySlotIndicator, _saleSlotStateData.SlotState == SaleSlotStateIdentifier.EMPTY);
				GameObjectUtils.SetGameObjectActive(_soldIndicatorGroup, _saleSlotStateData.SlotState == SaleSlotStateIdentifier.WAITING_FOR_COLLECTION);
				GameObjectUtils.SetGameObjectActive(_isAdvertisedIndicator, _saleSlotStateData.IsAdvertised && _saleSlotStateData.SlotState == SaleSlotStateIdentifier.ON_SALE);
				GameObjectUtils.SetGameObjectActive(_advertiseItemButton, !_saleSlotStateData.IsAdvertised && _saleSlotStateData.SlotState == SaleSlotStateIdentifier.ON_SALE);
			}
			else
			{
				// Without slot data, the card shows as an empty slot in the on-sale colour; the
				// advertise button and the advertised indicator keep whatever state they already
				// had.
				UIUtils.SetColor(_mainBackground, _onSaleStateColour);
				UIUtils.SetColor(_buttonBackground, _onSaleStateColour);
				GameObjectUtils.SetGameObjectActive(_advertContent, false);
				GameObjectUtils.SetGameObjectActive(_emptySlotIndicator, true);
				GameObjectUtils.SetGameObjectActive(_soldIndicatorGroup, false);
			}
		}

		/// <summary>
		/// Reads the field when the button is clicked, so it sends the slot from the most recent
		/// Setup.
		/// </summary>
		private void Advertise()
		{
			if (_advertiseCallback != null)
			{
				_advertiseCallback(_saleSlotStateData);
			}
		}
	}
}
