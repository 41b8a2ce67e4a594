/*
 * Gates a production speed-up behind an ad: SpeedUp subscribes to AdWatched and shows the ad, then
 * OnAdWatched unsubscribes and speeds up only on WATCHED; without an ads service the speed-up is
 * immediate.
 */
using UnityEngine;
using UnityEngine.UI;
using DraroZo.Avatar.Utils;
using DraroZo.Avatar.UI;


namespace DraroZo.Avatar
{
	public class KeyBuildingOperating : ProductionBuildingPanel
	{
		[SerializeField]
		private Button _openAppButton;

		private void Awake()
		{
			_openAppButton.RemoveAllActions();
			_openAppButton.AddAction(OpenMessageApp);
		}

		public override void Close()
		{
			base.Close();

			if (_adsService != null)
			{
				// Drops any pending ad subscription, so an ad result arriving after closing cannot
				// speed up production.
				_adsService.AdWatched -= OnAdWatched;
			}
		}

		private void OpenMessageApp()
		{
			if (_thirdPartyMessageService == null)
			{
				return;
			}

			_thirdPartyMessageService.OpenMessengerApp();
		}

		protected override void SpeedUp()
		{
			if (_adsService == null)
			{
				Debug.LogError("KeyBuildingOperating -- Unable to access Ads Service, allowing immediate speed up");
				if (_productionOptionItem != null)
				{
					_productionOptionItem.HandleSpeedUp();
				}
				return;
			}

			_adsService.AdWatched += OnAdWatched;
			_adsService.ShowAd("keymaker", "speedup");
		}

		private void OnAdWatched(DraroZo.Services.Client.AdViewStatus status)
		{
			// Unsubscribing before checking the status means later ad events never reach this
			// handler.
			_adsService.AdWatched -= OnAdWatched;

			if (status == DraroZo.Services.Client.AdViewStatus.WATCHED && _productionOptionItem != null)
			{
				_productionOptionItem.HandleSpeedUp();
			}
		}
	}
}
