/*
 * Holds the NPC flea market configuration and picks the item a slot offers in a given rotation. It
 * does this by filtering ItemList down to the slot's entries and cycling through the matches.
 */
using System.Collections.Generic;
using UnityEngine;


namespace DraroZo.Avatar
{
	public class NPCFleaMarketConfigData : BaseConfigData
	{
		public List<DailyOfferCategoryTuple> Categories;
		public List<NPCFleaMarketItemTuple> ItemList;
		public float Rotation;
		public float Cooldown;

		public override string InternalName					{ get { return string.Empty; } }	// Won't be referenced by anything

		public NPCFleaMarketItemTuple GetNextItem(int slotId, int rotationId)
		{
			List<NPCFleaMarketItemTuple> itemList = new List<NPCFleaMarketItemTuple>();
			foreach (var item in ItemList)
			{
				if (item.SlotId == slotId)
				{
					itemList.Add(item);
				}
			}

			if (itemList.Count == 0)
			{
				Debug.LogError(string.Format("No NPC Flea Market Item found with slot ID {0}", slotId));
				return null;
			}

			// Cycles through the slot's entries in list order. For example, 3 matching entries
			// with rotationId 7 give index 7 % 3 = 1.
			return itemList[rotationId % itemList.Count];
		}
	}
}
