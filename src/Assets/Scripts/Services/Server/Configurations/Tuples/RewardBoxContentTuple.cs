/*
 * Lists the item tuples contained in a reward box entry of a given type.
 */
using System.Collections.Generic;

namespace DraroZo.Avatar
{
	public class RewardBoxContentTuple
	{
		public int Id;
		public int RewardBoxType;
		public List<ItemTuple> Contents;
	}
}
