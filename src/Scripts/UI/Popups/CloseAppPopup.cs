/*
 * Confirmation popup with two buttons: confirm quits the application, cancel asks the panel
 * manager to close this popup.
 */
using UnityEngine;
using UnityEngine.UI;

using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
	public class CloseAppPopup : BasePopup 
	{
		[SerializeField]
		private Button _confirmCloseButton;
		
		[SerializeField]
		private Button _cancelCloseButton;

		private void Awake()
		{
			// Clearing first keeps repeated Awake wiring from stacking handlers.
			_confirmCloseButton.RemoveAllActions();
			_cancelCloseButton.RemoveAllActions();

			_confirmCloseButton.AddAction(CloseApp);
			_cancelCloseButton.AddAction(ClosePopup);
		}

		private void CloseApp()
		{
			Application.Quit();
		}
		
		private void ClosePopup()
		{
			if (_panelManager != null)
			{
				_panelManager.ClosePopup(PopupIdentifier.CLOSE_APP, true);
			}
		}
	}
}
