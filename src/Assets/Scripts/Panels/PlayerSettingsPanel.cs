/*
 * Settings screen that wires its buttons once in Awake and fills its labels in Setup. The sound
 * toggle flips the audio controller's mute state, and the graphics toggle swaps the stored quality
 * setting. Each toggle then refreshes its button label from that same source, so the label follows
 * the stored state rather than the click. The audio, quality, panel and data services come from
 * the base panel and are null-checked before use.
 */
using UnityEngine;
using UnityEngine.UI;

using DraroZo.Avatar.Utils;

using TMPro;

namespace DraroZo.Avatar
{
	public class PlayerSettingsPanel : BasePanel
	{
		[SerializeField]
		private Button _backButton;

		[Header("System Info")]
		[Space]
		[SerializeField]
		private TextMeshProUGUI _userIdLabel;

		[SerializeField]
		private TextMeshProUGUI _buildInfoLabel;

		[Header("Sounds")]
		[Space]
		[SerializeField]
		private Button _toggleSoundsButton;

		[SerializeField]
		private TextMeshProUGUI _toggleSoundsButtonLabel;

		[Header("Graphics")]
		[Space]
		[SerializeField]
		private Button _toggleGraphicsQualityButton;

		[SerializeField]
		private TextMeshProUGUI _toggleGraphicsQualityButtonLabel;

		[Header("Social Media")]
		[Space]
		[SerializeField]
		private ConnectSocialPlatformButton[] _connectSocialPlatformButtons;

		[SerializeField]
		private string _soundsOnText	= "Sounds On";

		[SerializeField]
		private string _soundsOffText	= "Sounds Off";

		[SerializeField]
		private string _graphicsQualityNormalText	= "Graphics Low";

		[SerializeField]
		private string _graphicsQualityHighText		= "Graphics High";

		private void Awake()
		{
			_backButton.RemoveAllActions();
			_backButton.AddAction(HandleBack);

			// A null slot is skipped. Otherwise the button's Setup result decides whether its
			// GameObject is shown, so a button whose Setup returns false is hidden.
			foreach(ConnectSocialPlatformButton button in _connectSocialPlatformButtons)
			{
				if(button == null) continue;

				button.SetGameObjectActive(button.Setup());
			}

			_toggleSoundsButton.RemoveAllActions();
			_toggleSoundsButton.AddAction(ToggleSounds);

			_toggleGraphicsQualityButton.RemoveAllActions();
			_toggleGraphicsQualityButton.AddAction(ToggleGraphicsQuality);
		}

		public override void Setup()
		{
			base.Setup();

			// Without player data every label keeps its previous text, including the build info
			// and both toggle labels.
			if(_playerDataService == null) return;

			// Null and empty tags both show Unavailable.
			if(string.IsNullOrEmpty(_playerDataService.LanroraTag))
				_userIdLabel.SetText("User ID: Unavailable");
			else
				_userIdLabel.SetText(string.Format("User ID: {0}", _playerDataService.LanroraTag));

			_buildInfoLabel.SetText(string.Format("Version: {0} (Build n:o {1})", GameConfig.Version, _nativeService.BuildNumber));

			SetSoundsButtonLabel();

			SetGraphicsQualityButtonLabel();
		}

		private void ToggleSounds()
		{
			if(_audioController == null)
			{
				Debug.LogError("PlayerSettingsPanel -- Unable to access Audio Controller");
				return;
			}

			if(_audioController != null)
				_audioController.SetMute(!_audioController.IsMuted);

			SetSoundsButtonLabel();
		}

		private void SetSoundsButtonLabel()
		{
			if(_audioController == null)
			{
				Debug.LogError("PlayerSettingsPanel -- Unable to access Audio Controller");
				return;
			}

			// Muted shows the off text and unmuted shows the on text.
			_toggleSoundsButtonLabel.SetText(_audioController.IsMuted ? _soundsOffText : _soundsOnText);
		}

		private void ToggleGraphicsQuality()
		{
			// A missing key reads as 0. LOW_SPEC toggles to HIGH_SPEC, and any other stored value
			// toggles to LOW_SPEC.
			QualitySettingIdentifier currentQualityEnum = (QualitySettingIdentifier)PlayerPrefs.GetInt("GraphicsQuality", 0);
			QualitySettingIdentifier newQualityEnum = (currentQualityEnum == QualitySettingIdentifier.LOW_SPEC ? QualitySettingIdentifier.HIGH_SPEC : QualitySettingIdentifier.LOW_SPEC);

			if(_qualitySettingsController != null)
				_qualitySettingsController.SetQualitySetting(newQualityEnum);

			// The label rereads PlayerPrefs instead of using newQualityEnum, so with no controller
			// it keeps showing the unchanged setting.
			SetGraphicsQualityButtonLabel();
		}

		private void SetGraphicsQualityButtonLabel()
		{
			// Only HIGH_SPEC shows the high text; every other stored value, including a missing
			// key, shows the normal text.
			bool isHighSpec = PlayerPrefs.GetInt("GraphicsQuality", 0) == (int)QualitySettingIdentifier.HIGH_SPEC;

			_toggleGraphicsQualityButtonLabel.SetText(isHighSpec ? _graphicsQualityHighText : _graphicsQualityNormalText);
		}

		private void HandleBack()
		{
			if(_panelManager != null)
				_panelManager.ShowPreviousPanel();
		}
	}

}
