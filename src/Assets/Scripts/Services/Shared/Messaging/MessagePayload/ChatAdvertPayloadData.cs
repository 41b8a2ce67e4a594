/*
 * A chat payload advertising an item amount at a price, along with the advert's status.
 */
namespace DraroZo.Avatar
{
	public class ChatAdvertPayloadData : ChatMessagePayloadData
	{
		public ChatAdvertStatusIdentifier AdvertStatus;
		public int ItemId;
		public int ItemAmount;
		public int Price;
	}
}
