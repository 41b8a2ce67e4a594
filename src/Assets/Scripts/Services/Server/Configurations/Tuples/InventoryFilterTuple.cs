/*
 * Names an inventory filter and lists the item categories it covers.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace DraroZo.Avatar
{
	public class InventoryFilterTuple
	{
		public int FilterId;
		public string FilterName;
		public List<int> ItemCategories;
	}
}
