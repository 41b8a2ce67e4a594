/*
 * Describes one daily offer: an item id, an item amount and the offer category it belongs to.
 */
using Newtonsoft.Json;


namespace DraroZo.Avatar
{
	public class DailyOfferTuple
	{
		public int OfferId;
		public int ItemId;
		public int ItemAmount;
		public int OfferCategory;
	}
}
