using UnityEngine;

namespace DraroZo.Avatar
{
	// Text being part of the base class allows us to use payload-less chat messages with little additional complexity
	public class ChatMessagePayloadData
	{
		public PlayerProfile SenderProfile;
		public string Message;
    }
}
