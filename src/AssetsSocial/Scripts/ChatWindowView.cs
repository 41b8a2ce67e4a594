/*
 * Serializable pairing of a chat content id with its height.
 */
using System;

namespace DraroZo.Avatar
{
	[Serializable]
	public class ChatContentInfo
	{
		public ChatContentIdentifier ContentId;
		public float ContentHeight;
	}
}
