/*
 * Drives a loading screen with a fill bar that eases toward the last reported progress, a label, a
 * fade group, and update, reconnect and store controls. Awake wires the buttons, picks a random
 * starting flavor line, and resets both the bar and the fade to zero. Update eases the bar every
 * frame and, in LIVE builds only, rotates the flavor lines on a timer. In LIVE builds
 * UpdateLoadingScreen records progress but leaves the label to the flavor lines; other builds show
 * the loading text passed in.
 */
using System;

using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

using DraroZo.Avatar.Utils;
using DraroZo.Services.Client.Internal;

namespace DraroZo.Avatar
{
    public class LoadingScreenHandler : MonoBehaviour
	{
		[SerializeField]
		private CanvasGroup _fadeGroup = null;
		[SerializeField]
		private Image _loadingBar = null;
		[SerializeField]
		private TextMeshProUGUI _loadingLabel = null;
		[SerializeField]
		private GameObject _updateGameDialog = null;
		[SerializeField]
		private GameObject _reconnectDialog = null;
		[SerializeField]
		private Button _reconnectButton = null;
		[SerializeField]
		private float _fadeDuration = 0.5f;
		[SerializeField]
		private float _fillSpeed = 5f;
		/// <summary>
		/// Not serialized, so the two-second rotation interval is fixed in code.
		/// </summary>
		private float _flavorTextChangeInterval = 2f;
		[SerializeField]
		private Button _openStoreButton = null;

		public float FadeDuration { get { return _fadeDuration; } }
		
		private int _currentFlavorTextIndex;
		private int _flavorTextCount;
		private float _flavorTextTimer;
		private string[] _flavorsTexts = { "Adding numbers...", "Chasing Pricklers", "Chatting with Kiyu", "Cutting trees",
		"Substracting numbers...", "Watering the fountain", "Flipping coins"};
		private float _currentProgress;
		private ServerProxyService _serverProxy;

		private void Awake()
		{
			_reconnectButton.RemoveAllActions();
			_reconnectButton.AddAction(delegate { Reconnect(); });
			_flavorTextCount = _flavorsTexts.Length;
			// With int arguments, Random.Range excludes the upper bound, so the index is always
			// valid.
			_currentFlavorTextIndex = UnityEngine.Random.Range(0, _flavorTextCount);
			_currentProgress = 0f;
			_loadingBar.SetFill(0f);
			SetFlavorText();
			// Starts fully transparent until a caller raises alpha through UpdateFade.
			UpdateFade(0);
			SetupStoreButton();
		}

		private void Update()
		{
			{
				if (_loadingBar != null) {
					_loadingBar.SetFill(Mathf.Lerp (_loadingBar.fillAmount, _currentProgress, _fillSpeed * Time.deltaTime));
				}
				if (GameConfig.BuildType == BuildTypeIdentifier.LIVE) {
					_flavorTextTimer -= Time.deltaTime;
					if (_flavorTextTimer <= 0) {
						// Wraps around: with 7 lines, index 6 goes back to 0.
						_currentFlavorTextIndex = (_currentFlavorTextIndex + 1) % _flavorTextCount;
						SetFlavorText ();
					}
				}
			}
		}

		public void SetProxyService(ServerProxyService serverProxy)
		{
			_serverProxy = serverProxy;
		}

		public void UpdateFade(float fadeAmount)
		{
			_fadeGroup.SetAlpha(fadeAmount);
		}

		public void UpdateLoadingScreen(float progress, string loadingText)
		{
			_currentProgress = progress;
			if (GameConfig.BuildType == BuildTypeIdentifier.LIVE) {
				return;
			}
			UIUtils.SetText(_loadingLabel, loadingText);
		}

        public void ToggleUpdateGameDialog(bool showDialog)
        {
            _updateGameDialog.SetGameObjectActive(showDialog);
        }

		public void ToggleReconnectDialog(bool showDialog)
		{
			_reconnectDialog.SetGameObjectActive(showDialog);
		}

		private void SetFlavorText()
		{
			UIUtils.SetText(_loadingLabel, _flavorsTexts[_currentFlavorTextIndex]);
			// Restarts the countdown that Update decrements.
			_flavorTextTimer = _flavorTextChangeInterval;
		}

		private void Reconnect()
		{
			if (_serverProxy != null)
			{
				// Does nothing until SetProxyService has supplied a proxy.
				_serverProxy.JoinSession(string.Empty);
			}
		}

		private void SetupStoreButton()
		{
			_openStoreButton.RemoveAllActions();
			_openStoreButton.AddAction( delegate 
			{
				Application.OpenURL(string.Format("market://details?id={0}&referrer=utm_source%3Dupdate", GameConfig.AppId));
			});
			// Shown unconditionally; a click opens the store listing for GameConfig.AppId through
			// Application.OpenURL.
			_openStoreButton.SetGameObjectActive(true);
		}
	}
}
