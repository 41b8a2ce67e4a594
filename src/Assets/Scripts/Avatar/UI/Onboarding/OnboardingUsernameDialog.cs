/*
 * Shows an onboarding dialog where the player picks a username, suggests a random name as the
 * input's placeholder, and sends the typed or suggested name to the player data service. Activate
 * must run first: it shows the dialog, stores the callback, caps input at ten characters and
 * blocks world input. ChangeUsername subscribes to the static PlayerNameUpdated event and then
 * sends the request. OnPlayerNameUpdated unsubscribes, unblocks input, and then either shows an
 * error or returns to the previous panel and invokes the callback.
 */
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DraroZo.Avatar {
	public class OnboardingUsernameDialog : BasePanel {
		
		[SerializeField]
		private GameObject _dialog;
		[SerializeField]
		private InputField _inputTextField;
		[SerializeField]
		private TextMeshProUGUI _invalidPlayerNameLabel;
		[SerializeField]
		private TextMeshProUGUI _playerNameLengthLabel;
		/// <summary>
		/// Filled with the typed length and the limit; with four characters typed, the default
		/// format gives "4/10".
		/// </summary>
		[SerializeField]
		private string _playerNameLengthTextFormat= "{0}/{1}";

		private Action _callback;

		/// <summary>
		/// Set while a rename request is pending, so repeated presses send only one request;
		/// cleared when the result event arrives.
		/// </summary>
		private bool _waitingForResult;

		#region methods
		
		private void Awake() {
			_waitingForResult = false;
		}
		
		private void Update() {
			// Runs every frame; the literal 10 matches the characterLimit set in Activate.
			UIUtils.SetText(_playerNameLengthLabel, string.Format(_playerNameLengthTextFormat, _inputTextField.text.Length, 10));
		}

		private void OnDestroy() {
			// The event is static, so a dialog destroyed while awaiting a result would otherwise
			// stay subscribed.
			PlayerDataService.PlayerNameUpdated -= OnPlayerNameUpdated;
		}

		public void Activate(Action callback ) {

			GameObjectUtils.SetGameObjectActive(_dialog, true);

			if( callback != null ) {
				_callback = callback;
			} else {
				_callback = null;
			}

			if( _inputTextField == null ) return;

			GameObjectUtils.SetGameObjectActive(_invalidPlayerNameLabel, false);

			Text placeholderText = _inputTextField.placeholder as Text;
			if( placeholderText != null && _playerDataService != null ) {
				string placeholderName = _playerDataService.GetRandomName(true);
				placeholderText.text = placeholderName;
			}

			_inputTextField.characterLimit = 10;

			if( _inputController != null ) {
				_inputController.BlockWorldInput( this );
			}
		}
		
		public void ChangeUsername() {

			if( _waitingForResult ) return;
			_waitingForResult = true;

			GameObjectUtils.SetGameObjectActive(_invalidPlayerNameLabel, false);

			if( _inputTextField != null ) {

				// An empty field means the player kept the suggested name, so the placeholder text
				// is submitted instead.
				if( _inputTextField.text == string.Empty ) {
					Text placeholderText = _inputTextField.placeholder as Text;
					if( placeholderText != null ) {
						_inputTextField.text = placeholderText.text;
					}
				}

				// Subscribed before the request is sent, so a result raised during the
				// ChangeUsername call is still handled.
				PlayerDataService.PlayerNameUpdated += OnPlayerNameUpdated;
				
				if( _playerDataService != null ) {
					_playerDataService.ChangePlayername( _inputTextField.text );
				}
			}
		}
		
		void OnPlayerNameUpdated( PlayerNameUpdateResultTuple result ) {

			if( _inputController != null ) {
				_inputController.UnblockWorldInput( this );
			}
			
			PlayerDataService.PlayerNameUpdated -= OnPlayerNameUpdated;

			_waitingForResult = false;

			// The field shows the name from the result, whether or not the change succeeded.
			_inputTextField.text = result.PlayerName;

			if( result.Result != PlayerNameChangeResultIdentifier.SUCCESSFUL ) {
				GameObjectUtils.SetGameObjectActive(_invalidPlayerNameLabel, true);
				UIUtils.SetText(_invalidPlayerNameLabel, UIUtils.GetPlayerNameErrorMessage(result.Result));
			} else {
				_panelManager.ShowPreviousPanel();

				if( _callback != null ) {
					_callback.Invoke();
				}
			}
		}
		#endregion
	}
}
