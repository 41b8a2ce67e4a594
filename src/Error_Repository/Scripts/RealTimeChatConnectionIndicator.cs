/*
 * Shows an online or offline sprite on an Image. It starts offline in Awake and changes only when
 * another component calls UpdateIndicator.
 */
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DraroZo.Avatar {
    public class RealTimeChatConnectionIndicator : MonoBehaviour {
        [SerializeField]
        private Image _connectionIndicator;
        [SerializeField]
        private Sprite _onlineIcon;
        [SerializeField]
        private Sprite _offlineIcon;

        public MessageChannel<ChatMessageData> ChannelReference;

        private float _checkTimer;

		private void Awake() {
            _connectionIndicator.SetSprite(_offlineIcon);
		}

		public void UpdateIndicator(bool isOnline) {
            _connectionIndicator.SetSprite(isOnline ? _onlineIcon : _offlineIcon);
		}
	}
}
