/*
 * Describes one flea market entry for a slot: the item, its unit price, and an amount range from
 * MinItemAmount to MaxItemAmount.
 */
using DraroZo.Avatar;


namespace DraroZo.Avatar
{
	public class NPCFleaMarketItemTuple
	{
		public int SlotId;
		public int ItemId;
		public int UnitPrice;
		public int MinItemAmount;
		public int MaxItemAmount;
	}
}
