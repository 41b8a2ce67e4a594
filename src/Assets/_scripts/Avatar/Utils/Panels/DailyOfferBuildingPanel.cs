/*
 * Drives the daily offer stand panel: one discounted item offer priced in coins, a countdown to
 * the next offer, and a lock that appears once the daily claim is used and can be lifted by paying
 * gems. SetupBuilding subscribes to the building's progress and offer-changed events, and Setup
 * subscribes to the static claims-reset event. Close unsubscribes all three, so each SetupBuilding
 * needs a matching Close before the next one, or handlers stack up. UpdateOfferUI handles the
 * offer contents and the claim button, and UpdatePanelState handles the locked or unlocked view
 * and the unlock button. Both claiming and unlocking end by refreshing the panel state.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;

namespace DraroZo.Avatar
{
	public class DailyOfferBuildingPanel : BasePanel
	{
		[Header("Object references")]
		[SerializeField] private BuildingInfoItem _buildingInfoPrefab;
		[SerializeField] private Transform _buildingInfoParent;
		[SerializeField] private TextMeshProUGUI _headerLabel;
		[SerializeField] private TextMeshProUGUI _timerLabel;
		[SerializeField] private Image _offerItemIcon;
		[SerializeField] private TextMeshProUGUI _offerItemAmountLabel;
		[SerializeField] private Image _offerLockedIcon;
		[SerializeField] private Button _claimOfferButton;
		[SerializeField] private Button _unlockOfferButton;
		[SerializeField] private TextMeshProUGUI _claimOfferButtonLabel;
		[SerializeField] private TextMeshProUGUI _unlockOfferButtonLabel;
		[SerializeField] private TextMeshProUGUI _offersClaimedLabel;

		[Header("Text Formats")]
		[SerializeField] private string _buildingNameFormat = "Daily Offer Stand";
		[SerializeField] private string _timerTextFormat = "{0} until next  offer";
		[SerializeField] private string _headerFormatUnlocked = "Current hot deal!";
		[SerializeField] private string _headerFormatLocked = "Offer locked";
		[SerializeField] private string _offersClaimedTextFormat = "{0}/1 Daily offer claim used";
		[SerializeField] private string _unlockOfferButtonTextFormat = "Unlock with {0}";

		private DailyOfferBuilding _dailyOfferBuilding;



		private void Awake()
		{
			// The building info item is created once per panel instance and labelled with the
			// fixed stand name. It is then pinned at the parent's anchor.
			var buildingInfoObject = Instantiate(_buildingInfoPrefab);
			buildingInfoObject.SetParent(_buildingInfoParent, false);
			if (buildingInfoObject != null) {
				buildingInfoObject.SetBuildingInfo(_buildingNameFormat, 0);
				var rectTransform = buildingInfoObject.transform as RectTransform;
				if (rectTransform != null) {
					rectTransform.anchoredPosition = Vector2.zero;
				}
			}
		}


		public override void Setup()
		{
			base.Setup();
			// DailyOffersClaimedReset is a static event, so this subscription outlives any single
			// building and is only removed in Close.
			PlayerDataService.DailyOffersClaimedReset += OnDailyOffersClaimedReset;
		}

		public override void Close()
		{
			base.Close();

			if (_dailyOfferBuilding != null) {
				_dailyOfferBuilding.BuildingProgressUpdate -= OnBuildingProgressUpdate;
				_dailyOfferBuilding.EventOfferChanged -= OnOfferChanged;
			}
			PlayerDataService.DailyOffersClaimedReset -= OnDailyOffersClaimedReset;
		}


		public void SetupBuilding(DailyOfferBuilding dailyOfferBuilding, int itemId, int itemAmount, float offerFactor)
		{
			_dailyOfferBuilding = dailyOfferBuilding;

			if (_dailyOfferBuilding != null) {
				_dailyOfferBuilding.BuildingProgressUpdate += OnBuildingProgressUpdate;
				_dailyOfferBuilding.EventOfferChanged += OnOfferChanged;
			}

			// The offer UI binds the claim button first; UpdatePanelState then decides whether
			// that button or the unlock button is visible.
			UpdateOfferUI(itemId, itemAmount, offerFactor);
			UpdatePanelState();
		}


		private void OnBuildingProgressUpdate(float currentProgress, System.TimeSpan timeElapsed, System.TimeSpan timeRemaining)
		{
			// The label shows the remaining time formatted by GetTimeStringFromTimeSpan inside the
			// timer format, and is refreshed on every progress update of the building.
			UIUtils.SetText(_timerLabel, string.Format(_timerTextFormat, UIUtils.GetTimeStringFromTimeSpan(timeRemaining, true)));
		}

		private void OnOfferChanged(int itemId, int itemAmount, float offerFactor)
		{
			UpdateOfferUI(itemId, itemAmount, offerFactor);
		}

		/// <summary>
		/// When the service resets the claims, the panel re-reads DailyOfferClaimAllowed and
		/// switches back to the claim view if it is allowed again.
		/// </summary>
		private void OnDailyOffersClaimedReset()
		{
			UpdatePanelState();
		}


		private void UpdateOfferUI(int itemId, int itemAmount, float offerFactor)
		{
			// The claim listener is cleared first, so an unknown item or missing conversion data
			// leaves the claim button without any action.
			UIUtils.RemoveAllActions(_claimOfferButton);
			var itemConfigData = _config.GetItem(itemId);
			var itemConversionTuple = _config.GetItemConversionData(itemId);
			if (itemConfigData == null || itemConversionTuple == null) {
				return;
			}
			// The price base is the rate of the first PREMIUM_SHOP category; when none exists, 25
			// is used.
			float conversionRatePremium = 25f; // Default Fallback value
			foreach (var categoryTuple in itemConversionTuple.ConversionCategories) {
				if (categoryTuple.Category == ItemConversionCategoryIdentifier.PREMIUM_SHOP) {
					conversionRatePremium = categoryTuple.ConversionRate;
					break;
				}
			}

			UIUtils.SetSprite(_offerItemIcon, itemConfigData.IconPath);
			UIUtils.SetText(_offerItemAmountLabel, itemAmount.ToString());
			// The cast truncates the product. A rate of 40 with factor 0.5 gives 20, and the
			// fallback rate of 25 with factor 0.7 gives 17, not 18.
			var currentOfferPrice = (int)(conversionRatePremium * offerFactor);
			UIUtils.SetText(_claimOfferButtonLabel, currentOfferPrice.ToString());
			// The closure captures this price, so a claim charges what the label shows until the
			// next UpdateOfferUI.
			UIUtils.AddAction(_claimOfferButton, () => ClaimOffer(itemId, itemAmount, currentOfferPrice));
		}

		private void UpdatePanelState()
		{
			// The unlock listener is removed on every refresh and rebound only while the offer is
			// locked.
			UIUtils.RemoveAllActions(_unlockOfferButton);
			if (_playerDataService == null || _config == null || _config.DailyOfferConfig == null) {
				return;
			}

			var claimAllowed = _playerDataService.DailyOfferClaimAllowed;
			_offerItemAmountLabel.SetGameObjectActive(claimAllowed);
			_claimOfferButton.SetGameObjectActive(claimAllowed);
			_offerLockedIcon.SetGameObjectActive(!claimAllowed);
			_unlockOfferButton.SetGameObjectActive(!claimAllowed);

			UIUtils.SetText(_headerLabel, claimAllowed ? _headerFormatUnlocked : _headerFormatLocked);
			// Mathf.Min caps the count at 1, so after extra unlocked claims, for example 3 claims,
			// the label still reads "1/1 Daily offer claim used".
			UIUtils.SetText(_offersClaimedLabel, string.Format(_offersClaimedTextFormat, Mathf.Min(_playerDataService.DailyOffersClaimed, 1)));

			if (!claimAllowed) {
				// Cost is base × factor^(claims − 1), truncated to an int. With base 10 and factor
				// 2, one claim costs 10 and three claims cost 40. With zero claims the exponent is
				// −1, giving 5.
				var offerUnlockCost = (int)(_config.DailyOfferConfig.AdditionalOfferClaimBaseCost *
				                            Mathf.Pow(_config.DailyOfferConfig.AdditionalOfferClaimIncrementFactor, _playerDataService.DailyOffersClaimed - 1));
				UIUtils.SetText(_unlockOfferButtonLabel, string.Format(_unlockOfferButtonTextFormat, offerUnlockCost));
				UIUtils.AddAction(_unlockOfferButton, () => UnlockOffer(offerUnlockCost));
			}
		}

		private void ClaimOffer(int itemId, int itemAmount, int price)
		{
			if (_playerDataService == null) {
				return;
			}

			// Only after the coins are taken is the item granted, the count raised and the claim
			// disallowed. UpdatePanelState then shows the locked view with an unlock cost based on
			// the new count.
			if (_playerDataService.RemoveItem(ItemIdentifier.COINS, price)) {
				_playerDataService.AddItem(itemId, itemAmount);
				_playerDataService.DailyOffersClaimed++;
				_playerDataService.DailyOfferClaimAllowed = false;
				UpdatePanelState();

				if (_floatingUIManager != null && _dailyOfferBuilding != null) {
					// The collection indicator appears at the building's position whether or not
					// the events service exists.
					_floatingUIManager.SpawnItemCollectionIndicator(_dailyOfferBuilding.transform.position, new ItemTuple{ Id = itemId, Value = itemAmount});
				}

				if (_events == null) {
					Debug.LogWarning("Unable to Log Daily Offer claim event -- No access to Game Event Service");
				}
				else {
					var soldItems = new List<KeyValueTuple>(){new KeyValueTuple{Key = (int)ItemIdentifier.COINS, Value = price}};
					var purchasedItems = new List<KeyValueTuple>(){new KeyValueTuple{Key = itemId, Value = itemAmount}};
					_events.RecordVirtualTransaction(TransactionSource.DAILY_OFFER_STAND, TransactionTarget.ITEM, purchasedItems, soldItems);
					if (_dailyOfferBuilding != null) {
						// The fly effect starts only in the branch where the events service exists
						// and a building is set.
						_uifxManager.InitiateItemFlyFX(_dailyOfferBuilding.transform, new ItemTuple{ Id = itemId, Value = itemAmount}, ItemFlyTargetIdentifier.COIN_LABEL);
					}
				}
			}
		}

		private void UnlockOffer(int unlockCost)
		{
			if (_playerDataService == null) {
				return;
			}

			// Paying gems allows one more claim but leaves DailyOffersClaimed unchanged, so the
			// next unlock price rises only after that claim is made.
			if (_playerDataService.RemoveItem(ItemIdentifier.GEMS, unlockCost)) {
				_playerDataService.DailyOfferClaimAllowed = true;
				UpdatePanelState();
			}
		}
	}
}
