/*
 * A chat bubble that lets each of its content items try to display a message and shows only the
 * ones that accept it. It also fills in optional sender info and dims the bubble while the message
 * is pending. Setup returns false when no content item accepts the message.
 */
using System;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
	public class ChatBubbleItem : AvatarMonoBehaviour
	{
		[SerializeField]
		private CanvasGroup _canvasGroup = null;
		[SerializeField]
		private BaseBubbleContentItem[] _contentItems = null;

		[SerializeField]
		private GameObject _toggleablePlayerInfoGroup = null;
		[SerializeField]
		private Image _playerAvatarIcon = null;
		[SerializeField]
		private TextMeshProUGUI _playerNameLabel = null;

		private Action<ChatMessageData, ChatMessagePayloadData> _showAdvertiseInfoCallback;

		[SerializeField, Range(0.0f, 1.0f)]
		private float _alphaWhenPending = 0.5f;

		public bool Setup(ChatMessageData messageData, bool showPlayerInfo, bool pending, Action<BaseBubbleContentItem, ChatMessageData, ChatMessagePayloadData> onChatBubblePressedCallback)
		{
			if (messageData == null)
			{
				Debug.LogError("Received null message data");
				return false;
			}

			// Pending messages use the configured alpha, 0.5 by default. Sent messages are fully
			// opaque.
			_canvasGroup.SetAlpha(pending ? _alphaWhenPending : 1.0f);

			// True once any content item accepts the message. The caller can use it to hide
			// bubbles that have nothing to show.
			bool hasAtLeastOneContentActive = false;
			foreach (var item in _contentItems)
			{
				if (item != null)
				{
					// Each content item checks the message itself and returns whether it applies.
					// Items that return false are deactivated.
					bool itemVisible = item.Setup(messageData, onChatBubblePressedCallback);
					if (itemVisible)
					{
						hasAtLeastOneContentActive = true;
					}

					item.SetGameObjectActive(itemVisible);
				}
			}

			// Sender info is toggled independently of whether a profile exists, so the group can
			// show stale text when the profile is null.
			_toggleablePlayerInfoGroup.SetGameObjectActive(showPlayerInfo);
			// Without a profile, or without a matching avatar entry, the name and icon from
			// earlier use are left as they were.
			if (messageData.PlayerProfile != null)
			{
				_playerNameLabel.SetText(messageData.PlayerProfile.Name);
				if (_config != null)
				{
					AvatarTuple avatarTuple = _config.GetPlayerAvatarData(messageData.PlayerProfile.AvatarId);
					if (avatarTuple != null)
					{
						_playerAvatarIcon.SetSprite(avatarTuple.SmallAvatarIconPath);
					}
				}
			}

			return hasAtLeastOneContentActive;
		}
	}
}
