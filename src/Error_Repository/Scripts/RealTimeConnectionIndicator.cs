/*
 * Runs a countdown that UpdateIndicator resets to 1.5 seconds; Awake calls it once, and Update
 * calls it again whenever the timer reaches zero.
 */
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DraroZo.Avatar {
	public class RealTimeConnectionIndicator : AvatarMonoBehaviour {
		[SerializeField]
		private Image _connectionIndicator;
		[SerializeField]
		private Sprite _onlineIcon;
		[SerializeField]
		private Sprite _offlineIcon;

		private float _checkTimer;

		private void Awake() {
			UpdateIndicator();
		}

		private void Update() {
			_checkTimer -= Time.deltaTime;

			if(_checkTimer <= 0) {
				UpdateIndicator();
			}
		}

		private void UpdateIndicator() {
			_checkTimer = 1.5f;
		}
	}
}
