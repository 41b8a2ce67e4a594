/*
 * Shows a connect or disconnect control for one social platform and wires its click to the
 * matching social service call. Setup has to be called to draw the initial state. It returns false
 * when the social service is missing or the platform is unavailable. Awake subscribes to platform
 * status changes and OnDestroy unsubscribes. Each change for this platform redraws the button, so
 * it follows connection changes made anywhere.
 */
using DraroZo.Avatar.Utils;
using DraroZo.Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
	/// <summary>
	/// Button used to connect/disconnect social services
	/// </summary>
	public class ConnectSocialPlatformButton : AvatarMonoBehaviour
	{
		[SerializeField]
		private SocialPlatformIdentifier _platform;

		[SerializeField]
		private Button _connectionButton;

		[SerializeField]
		private Image _connectionButtonIcon;

		[SerializeField]
		private TextMeshProUGUI _connectionButtonLabel;
		
		[SerializeField]
		private Sprite _connectPlatformSprite;
		
		[SerializeField]
		private Sprite _disconnectPlatformSprite;
		
		[SerializeField]
		private string _connectPlatformTextFormat = "Connect";
		
		[SerializeField]
		private string _disconnectPlatformTextFormat = "Disconnect";

		#region public methods
		/// <summary>
		/// Initializes button object
		/// Returns false if platform is unavailable 
		/// </summary>
		public bool Setup()
		{
			if (_socialService == null)
			{
				Debug.LogError("No SocialService available");
				return false;
			}

			if (!_socialService.IsSocialPlatformAvailable(_platform))
			{
				return false;
			}

			UpdateButton(_socialService.IsSocialPlatformConnected(_platform));
			return true;
		}
		#endregion public methods

		//---------------------------------------------------------------------

		#region private methods
		private void Awake()
		{
			// Subscribes in Awake whether or not Setup later succeeds; without a social service
			// the button gets no status updates.
			if (_socialService != null)
			{
				_socialService.SocialPlatformStatusChanged += OnSocialPlatformStatusChanged;
			}
		}
		
		private void OnDestroy()
		{
			if (_socialService != null)
			{
				_socialService.SocialPlatformStatusChanged -= OnSocialPlatformStatusChanged;
			}
		}

		private void OnSocialPlatformStatusChanged(SocialPlatformIdentifier platform, SocialPlatformStatus status)
		{
			// Events for other platforms are ignored, so several of these buttons can share one
			// service.
			if (platform == _platform)
			{
				// Any status other than CONNECTED draws the connect variant.
				UpdateButton(status == SocialPlatformStatus.CONNECTED);
			}
		}

		private void UpdateButton(bool isConnected)
		{
			_connectionButtonIcon.SetSprite(isConnected ? _disconnectPlatformSprite : _connectPlatformSprite);
			_connectionButtonLabel.SetText(isConnected ? _disconnectPlatformTextFormat : _connectPlatformTextFormat);
			// Clears earlier handlers so repeated updates don't stack, which would let one click
			// call both Connect and Disconnect.
			_connectionButton.RemoveAllActions();

			if (isConnected)
			{
				_connectionButton.AddAction(Disconnect);
			}
			else
			{
				_connectionButton.AddAction(Connect);
			}
		}

		private void Connect()
		{
			_socialService.Connect(_platform);
		}

		private void Disconnect()
		{
			_socialService.Disconnect(_platform);
		}
		#endregion private methods
	}
}
