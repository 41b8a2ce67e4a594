/*
 * Base class for chat bubble contents. Subclasses implement Setup, which returns false when a
 * message can't be shown, and parse payload JSON with DeserializePayload, which turns any
 * exception, including one caused by a null message, into null.
 */
using System;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;

namespace DraroZo.Avatar
{
	public abstract class BaseBubbleContentItem : AvatarMonoBehaviour
	{
		[SerializeField]
		protected TextMeshProUGUI _messageLabel;

		protected T DeserializePayload<T>(ChatMessageData chatMessage) where T : ChatMessagePayloadData
		{
			try
			{
				string payload = chatMessage.Payload;
				return JsonConvert.DeserializeObject<T>(payload);
			}
			catch
			{
				return null;
			}
		}

		public abstract bool Setup(ChatMessageData messageData, Action<BaseBubbleContentItem, ChatMessageData, ChatMessagePayloadData> onBubbleItemPressedCallback);
	}
}
