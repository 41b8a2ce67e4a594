/*
 * Drives a battle overlay with a timed info message and a coin counter. DisplayMessage shows a
 * message and starts a countdown that Update runs each frame, hiding the info group when the
 * countdown reaches zero. Show, Hide and UpdateCoinCount toggle the groups and format the count.
 */
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;

namespace DraroZo.Avatar
{
	public class BattleOverlayHandler : AvatarMonoBehaviour
	{
		[SerializeField]
		private GameObject _battleInfoGroup;

		[SerializeField]
		private TextMeshProUGUI _battleInfoText;

		[SerializeField]
		private GameObject _coinCounterGroup;

		[SerializeField]
		private TextMeshProUGUI _coinCounterText;

		[SerializeField]
		private string _coinCounterTextFormat = "x{0}";

		/// <summary>
		/// Seconds left for the current message; the countdown stops once this is negative. Its
		/// default of zero hides the info group on the first frame.
		/// </summary>
		private float _messageDisplayTime;

		public void Hide()
		{
			GameObjectUtils.SetGameObjectActive(_battleInfoGroup, activeState: false);
			GameObjectUtils.SetGameObjectActive(_coinCounterGroup, activeState: false);
		}

		public void Show()
		{
			GameObjectUtils.SetGameObjectActive(_battleInfoGroup, activeState: true);
			GameObjectUtils.SetGameObjectActive(_coinCounterGroup, activeState: true);
			_coinCounterText.text = string.Format(_coinCounterTextFormat, 0);
		}

		public void DisplayMessage(string message, float duration)
		{
			GameObjectUtils.SetGameObjectActive(_battleInfoGroup, activeState: true);
			_battleInfoText.text = message;
			_messageDisplayTime = duration;
		}

		public void UpdateCoinCount(int coinCount)
		{
			GameObjectUtils.SetGameObjectActive(_coinCounterGroup, activeState: true);
			_coinCounterText.text = string.Format(_coinCounterTextFormat, coinCount);
		}

		private void Update()
		{
			// A negative duration passed to DisplayMessage skips the countdown, so that message
			// stays until Hide.
			if (!(_messageDisplayTime < 0f))
			{
				_messageDisplayTime -= Time.deltaTime;
				if (!(_messageDisplayTime > 0f))
				{
					GameObjectUtils.SetGameObjectActive(_battleInfoGroup, activeState: false);
				}
			}
		}
	}
}
