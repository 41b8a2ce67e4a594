/*
 * A chat message carrying a payload string and a payload type number. It orders by Timestamp and
 * treats a null other as equal.
 */
using UnityEngine;
using System;

namespace DraroZo.Avatar
{
	public class ChatMessageData : BaseMessageData, IComparable<ChatMessageData>
    {
		public int PayloadType { get; set; }
		public string Payload {	get; set; }

		public int CompareTo(ChatMessageData other)
		{
			if (other == null)
			{
				return 0;
			}

			return Timestamp.CompareTo(other.Timestamp);
		}
    }
}
