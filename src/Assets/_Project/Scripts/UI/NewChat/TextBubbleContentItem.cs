/*
 * Text content for a chat bubble. It accepts only payload type 0 with a non-empty message and
 * reports false otherwise, so the bubble hides it.
 */
using System;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;

namespace DraroZo.Avatar
{
	public class TextBubbleContentItem : BaseBubbleContentItem
	{
		public override bool Setup(ChatMessageData messageData, Action<BaseBubbleContentItem, ChatMessageData, ChatMessagePayloadData> onBubbleItemPressedCallback)
		{
			if (messageData == null
				|| messageData.PayloadType != 0)
			{
				return false;
			}

			var payloadData = DeserializePayload<ChatMessagePayloadData>(messageData);
			// Empty text counts as not displayable, just like a payload that fails to deserialize.
			if (payloadData == null || string.IsNullOrEmpty(payloadData.Message))
			{
				return false;
			}

			_messageLabel.SetText(payloadData.Message);
			return true;
		}
	}
}
