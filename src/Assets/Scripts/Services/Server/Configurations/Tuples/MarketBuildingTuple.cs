/*
 * Names a market building and lists the item tuples it sells.
 */
using System.Collections.Generic;
using DraroZo.Avatar;
using UnityEngine;

namespace DraroZo.Avatar
{

	public class MarketBuildingTuple
	{
		public int Id;
		public string Name;
		public List<ItemTuple> SoldItems;
	}
}
