/*
 * Lets the player cycle the input controller's default interaction mask through a configured list
 * of camera modes, and shows the sprite of the active mode. Start hides the object when there is
 * no input controller or the current level instance type is COMMON. Otherwise it matches the
 * current interaction mask against the configured modes, shows that mode's sprite and hooks up the
 * click handler. Each click moves to the next mode, wrapping around, and pushes that mode's mask
 * to the input controller.
 */
using UnityEngine;
using UnityEngine.UI;
using DraroZo.Avatar.Utils;
using DraroZo.Avatar.SocialFeatures.ViewFriendFarm;
using Random = UnityEngine.Random;
using UnityEngine.Advertisements;
using Facebook.Unity;
using TMPro;
using DraroZo.Services.Client;

namespace DraroZo.Avatar
{
	public class CameraModeSwitchIndicator : AvatarMonoBehaviour
	{
		[SerializeField]
		private Button _cameraModeSwitchButton;

		[SerializeField]
		private Image _cameraModeImage;

		[SerializeField]
		private CameraModeUI[] _cameraModes;

		private int _cameraModeIndex = 0;

		#region public methods
		private void Start()
		{
			if ((_inputController == null) || ((_levelInstanceService != null) 
				&& (_levelInstanceService.CurrentInstanceType == InstanceType.COMMON)))
			{
				GameObjectUtils.SetGameObjectActive(gameObject, false);
				return;
			}

			// -1 marks that no configured mode matches the current mask, so the first click
			// selects entry 0 instead of skipping it.
			_cameraModeIndex = -1;
			for (int i = 0; i < _cameraModes.Length; ++i)
			{
				if (_cameraModes[i].InputMode == _inputController.CurrentInteractionMask)
				{
					_cameraModeIndex = i;
					_cameraModeImage.SetSprite(_cameraModes[_cameraModeIndex].Sprite);
					break;
				}
			}

			_cameraModeSwitchButton.AddAction(HandleCameraModeSwitchButtonClicked);
		}
		#endregion public methods

		//---------------------------------------------------------------------

		#region private methods
		private void HandleCameraModeSwitchButtonClicked()
		{
			// With no modes configured, a click changes nothing, which avoids the modulo by zero
			// below.
			if (_cameraModes.Length == 0)
			{
				return;
			}

			if (_cameraModeIndex < 0)
			{
				_cameraModeIndex = 0;
			}
			else
			{
				// Wraps around the list, e.g. with 3 modes the index goes 0→1→2→0.
				_cameraModeIndex = (_cameraModeIndex + 1) % _cameraModes.Length;
			}
			
			_cameraModeImage.SetSprite(_cameraModes[_cameraModeIndex].Sprite);
			_inputController.SetDefaultInputMask(_cameraModes[_cameraModeIndex].InputMode);
		}
		#endregion private methods

		//---------------------------------------------------------------------

		#region private classes
		[System.Serializable]
		private class CameraModeUI
		{
			public Sprite Sprite;
			public InteractionMaskIdentifier InputMode;
		}
		#endregion private classes
	}
}
