/*
 * A chat payload carrying a gifted item tuple, the recipient's profile and whether the gift was
 * opened.
 */
using Newtonsoft.Json;


namespace DraroZo.Avatar
{
	public class ChatGiftPayloadData : ChatMessagePayloadData
	{
		public PlayerProfile RecipientsProfile;
		public ItemTuple Gift;
		public bool HasBeenOpened;
    }
}
